#region

using ProviderBases;
using ps0rcVPviW5cbDS0Fq;
using SkYVsIUt77T2KadKEZ;

#endregion

namespace AnonymousProviders
{
    public class ServiceFactory : NamedFactoryBase
    {
        public ServiceFactory()
        {
            // Neither secure nor cacheable.
            SetIsSecure(false);
            SetIsCacheable(false);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // A new handler is created per call.
            return new ServiceHandler();
        }
    }
}
