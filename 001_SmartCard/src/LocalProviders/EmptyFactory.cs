/*
 * Supplies an EmptyResponseHandler for each matching request, flagged as not secure, not cacheable
 * and enabled.
 */
#region

using EmptyHandlers;
using ProviderBases;
using RequestHandlers;

#endregion

namespace LocalProviders
{
    public class EmptyFactory : NamedFactoryBase
    {
        public EmptyFactory()
        {
            SetIsSecure(false);
            SetIsCacheable(false);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // Each call builds a new handler instance.
            return new EmptyResponseHandler();
        }
    }
}
