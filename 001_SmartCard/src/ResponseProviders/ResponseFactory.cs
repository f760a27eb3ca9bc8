/*
 * Supplies a fresh ResponseHandler for each matching request, flagged as not secure but cacheable
 * and enabled.
 */
#region

using ProviderBases;
using ResponseHandlers;
using RequestHandlers;

#endregion

namespace ResponseProviders
{
    public class ResponseFactory : NamedFactoryBase
    {
        public ResponseFactory()
        {
            SetIsSecure(false);
            SetIsCacheable(true);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // Each call builds a new handler instance.
            return new ResponseHandler();
        }
    }
}
