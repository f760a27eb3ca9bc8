/*
 * Supplies a fresh ClientHandler for each matching request, flagged as not secure but cacheable
 * and enabled.
 */
#region

using ProviderBases;
using RequestHandlers;
using ClientHandlers;

#endregion

namespace StandardProviders
{
    internal class ClientFactory : NamedFactoryBase
    {
        public ClientFactory()
        {
            SetIsSecure(false);
            SetIsCacheable(true);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // Each call builds a new handler instance.
            return new ClientHandler();
        }
    }
}
