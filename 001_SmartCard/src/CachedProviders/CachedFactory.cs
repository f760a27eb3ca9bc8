#region

using ProviderBases;
using iiltGMTUxpQHEwY8O8;
using SkYVsIUt77T2KadKEZ;

#endregion

namespace CachedProviders
{
    public class CachedFactory : NamedFactoryBase
    {
        public CachedFactory()
        {
            // Despite the class name, responses are marked not cacheable.
            SetIsSecure(false);
            SetIsCacheable(false);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // A new handler is created per call.
            return new CachedHandler();
        }
    }
}
