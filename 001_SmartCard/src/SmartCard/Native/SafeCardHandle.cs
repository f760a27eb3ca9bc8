/*
 * Wraps a native card connection handle so that disposing or finalizing the wrapper disconnects
 * the card through the native disconnect call. Zero and minus one count as invalid handles, and
 * base(true) makes the wrapper own the handle.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using WinScard;

namespace Smartcard.Native
{
    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
    internal class SafeCardHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SafeCardHandle()
            : base(true)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            // The release counts as successful only when the disconnect call returns zero.
            return NativeMethods.SCardDisconnect(handle, 2u) == 0;
        }
    }
}
