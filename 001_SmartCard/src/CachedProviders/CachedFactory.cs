/*
 * Supplies a fresh CachedHandler for each request whose type matches the inherited name, flagged
 * as not secure, not cacheable and enabled.
 */
#region

using ProviderBases;
using CachedHandlers;
using RequestHandlers;

#endregion

namespace CachedProviders
{
    public class CachedFactory : NamedFactoryBase
    {
        public CachedFactory()
        {
            SetIsSecure(false);
            SetIsCacheable(false);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // Each call builds a new handler instance.
            return new CachedHandler();
        }
    }
}
