/*
 * Supplies a fresh PublicHandler for each matching request, flagged as not secure but cacheable
 * and enabled.
 */
#region

using ProviderBases;
using PublicHandlers;
using RequestHandlers;

#endregion

namespace PlainProviders
{
    public class PublicFactory : NamedFactoryBase
    {
        public PublicFactory()
        {
            SetIsSecure(false);
            SetIsCacheable(true);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // Each call builds a new handler instance.
            return new PublicHandler();
        }
    }
}
