/*
 * Wraps a resource manager context handle, filled in by SCardEstablishContext, so the runtime
 * releases the context when the wrapper is disposed or finalized. Zero and minus one count as
 * invalid.
 */
namespace ContextHandles
{
	using System.Runtime.CompilerServices;
	using System.Runtime.ConstrainedExecution;
	using System.Security.Permissions;
	using Microsoft.Win32.SafeHandles;
	using WinScard;

	[SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
	[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
	internal class ContextHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ContextHandle()
			: base(true)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
		protected override bool ReleaseHandle()
		{
			// Only a zero status counts as a successful release.
			return NativeMethods.SCardReleaseContext(this.handle) == 0;
		}
	}
}
