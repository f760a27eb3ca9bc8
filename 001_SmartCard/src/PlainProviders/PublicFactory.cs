#region

using ProviderBases;
using JKHUKK63xqayFNl3Cr;
using SkYVsIUt77T2KadKEZ;

#endregion

namespace PlainProviders
{
    public class PublicFactory : NamedFactoryBase
    {
        public PublicFactory()
        {
            // Not secure, but responses may be cached.
            SetIsSecure(false);
            SetIsCacheable(true);
            SetIsEnabled(true);
        }

        public override RequestHandler CreateHandler()
        {
            // A new handler is created per call.
            return new PublicHandler();
        }
    }
}
