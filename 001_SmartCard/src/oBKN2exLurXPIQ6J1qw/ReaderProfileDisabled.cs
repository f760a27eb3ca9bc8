using System.Runtime.CompilerServices;
using AcjVXPxd1h1ZegYruZs;
using Dc25mtE6m5Kuoevcpg;
using fxeDhw00tTFEGchHaf;

namespace oBKN2exLurXPIQ6J1qw
{
    /// <summary>
    /// Only the third flag stays on here; the reader returned takes no profile argument.
    /// </summary>
    public class ReaderProfileDisabled : OcvhwWx9VQGnI5XnktX
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReaderProfileDisabled()
        {
            eNjcDsXV3b(false);
            gxacvsr0TD(false);
            OyBckAbeqf(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override sDGphf34aSbsI0R6fP CreateReader()
        {
            return new YRNG1C5OaS8UKsPjy5();
        }
    }
}
