using System.Runtime.CompilerServices;
using AcjVXPxd1h1ZegYruZs;
using eQPXmNYQ0k88xLYdfJ;
using fxeDhw00tTFEGchHaf;

namespace UMIX3QxKwCUrH0OM5Cv
{
    /// <summary>
    /// Differs from the disabled profile only in the second flag.
    /// </summary>
    internal class ReaderProfileMixed : OcvhwWx9VQGnI5XnktX
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ReaderProfileMixed()
        {
            eNjcDsXV3b(false);
            gxacvsr0TD(true);
            OyBckAbeqf(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override sDGphf34aSbsI0R6fP CreateReader()
        {
            return new IOT5y0q7kyC7Gq24Fv();
        }
    }
}
