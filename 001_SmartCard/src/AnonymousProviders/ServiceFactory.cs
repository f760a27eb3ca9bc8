/*
 * Supplies a fresh ServiceHandler for each request whose type matches the inherited name, flagged
 * as not secure, not cacheable and enabled.
 */
#region

using ProviderBases;
using ServiceHandlers;
using RequestHandlers;

#endregion

namespace AnonymousProviders
{
    public class ServiceFactory : NamedFactoryBase
    {
        public ServiceFactory()
        {
            SetIsSecure(false);
            SetIsCacheable(false);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // Each call builds a new handler instance.
            return new ServiceHandler();
        }
    }
}
