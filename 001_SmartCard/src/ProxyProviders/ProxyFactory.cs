/*
 * Supplies ProxyHandler objects for the inherited name, flagged as secure, not cacheable and
 * enabled.
 */
#region

using ProviderBases;
using ProxyHandlers;
using RequestHandlers;

#endregion

namespace ProxyProviders
{
    public class ProxyFactory : NamedFactoryBase
    {
        public ProxyFactory()
        {
            SetIsSecure(true);
            SetIsCacheable(false);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // The handler is given this factory instance.
            return new ProxyHandler(this);
        }
    }
}
