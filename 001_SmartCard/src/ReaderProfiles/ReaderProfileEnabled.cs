/*
 * Factory profile flagged secure, cacheable and enabled; each CreateHandler call returns a new
 * vCwHgLooRD4duaEOrt that receives this profile as its constructor argument.
 */
using System.Runtime.CompilerServices;
using ProviderBases;
using RequestHandlers;
using pbnNGwLbwVxHiC161H;

namespace ReaderProfiles
{
    public class ReaderProfileEnabled : NamedFactoryBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReaderProfileEnabled()
        {
            SetIsSecure(true);
            SetIsCacheable(true);
            SetIsEnabled(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RequestHandler CreateHandler()
        {
            return new vCwHgLooRD4duaEOrt(this);
        }
    }
}
