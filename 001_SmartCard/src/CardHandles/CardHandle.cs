/*
 * Wraps a native smart card connection handle so the runtime disconnects the card when the wrapper
 * is disposed or finalized. Zero and minus one count as invalid and are never released.
 */
namespace CardHandles
{
	using System.Runtime.CompilerServices;
	using System.Runtime.ConstrainedExecution;
	using System.Security.Permissions;
	using Microsoft.Win32.SafeHandles;
	using WinScard;

	[SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	internal class CardHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CardHandle()
			: base(true)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
		protected override bool ReleaseHandle()
		{
			// Only a zero status counts as a successful release.
			return NativeMethods.SCardDisconnect(this.handle, 2) == 0;
		}
	}
}
