/*
 * Supplies a fresh SessionFileCleaner for each matching request, flagged as not secure but
 * cacheable and enabled.
 */
#region

using ProviderBases;
using SessionFileCleanup;
using RequestHandlers;

#endregion

namespace SecureProviders
{
    internal class SimpleFactory : NamedFactoryBase
    {
        public SimpleFactory()
        {
            SetIsSecure(false);
            SetIsCacheable(true);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // Each call builds a new handler instance.
            return new SessionFileCleaner();
        }
    }
}
