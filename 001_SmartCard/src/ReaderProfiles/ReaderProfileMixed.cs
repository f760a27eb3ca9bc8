/*
 * Internal factory profile flagged not secure but cacheable and enabled; each CreateHandler call
 * returns a new IOT5y0q7kyC7Gq24Fv built without arguments.
 */
using System.Runtime.CompilerServices;
using ProviderBases;
using eQPXmNYQ0k88xLYdfJ;
using RequestHandlers;

namespace ReaderProfiles
{
    internal class ReaderProfileMixed : NamedFactoryBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReaderProfileMixed()
        {
            SetIsSecure(false);
            SetIsCacheable(true);
            SetIsEnabled(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RequestHandler CreateHandler()
        {
            return new IOT5y0q7kyC7Gq24Fv();
        }
    }
}
