/*
 * Supplies a fresh LegacyHandler for each matching request, flagged as not secure but cacheable
 * and enabled.
 */
#region

using ProviderBases;
using LegacyHandlers;
using RequestHandlers;

#endregion

namespace ReadOnlyProviders
{
    internal class LegacyFactory : NamedFactoryBase
    {
        public LegacyFactory()
        {
            SetIsSecure(false);
            SetIsCacheable(true);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // Each call builds a new handler instance.
            return new LegacyHandler();
        }
    }
}
