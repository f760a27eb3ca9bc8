using System.Runtime.CompilerServices;
using AcjVXPxd1h1ZegYruZs;
using fxeDhw00tTFEGchHaf;
using pbnNGwLbwVxHiC161H;

namespace TH1aL5xOwlteEIMpMdj
{
    /// <summary>
    /// All three flags are on, unlike the disabled and mixed profiles.
    /// </summary>
    public class ReaderProfileEnabled : OcvhwWx9VQGnI5XnktX
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReaderProfileEnabled()
        {
            eNjcDsXV3b(true);
            gxacvsr0TD(true);
            OyBckAbeqf(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override sDGphf34aSbsI0R6fP CreateReader()
        {
            return new vCwHgLooRD4duaEOrt(this);
        }
    }
}
