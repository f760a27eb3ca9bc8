/*
 * Factory profile flagged not secure and not cacheable but enabled; each CreateHandler call
 * returns a new YRNG1C5OaS8UKsPjy5 built without arguments.
 */
using System.Runtime.CompilerServices;
using ProviderBases;
using Dc25mtE6m5Kuoevcpg;
using RequestHandlers;

namespace ReaderProfiles
{
    public class ReaderProfileDisabled : NamedFactoryBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReaderProfileDisabled()
        {
            SetIsSecure(false);
            SetIsCacheable(false);
            SetIsEnabled(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RequestHandler CreateHandler()
        {
            return new YRNG1C5OaS8UKsPjy5();
        }
    }
}
