using System;
using System.Runtime.InteropServices;

namespace UrlZoneSecurity
{
	/// <summary>
	/// The COM interface IInternetSecurityManager, its methods in vtable order.
	/// </summary>
	[ComImport]
	[Guid("79eac9ee-baf9-11ce-8c82-00aa004ba90b")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IInternetSecurityManager
	{
		/// <summary>
		/// COM calls members by vtable slot, so these must stay in this order; moving or removing
		/// one shifts every later call. PreserveSig hands back the HRESULT as an int instead of
		/// throwing.
		/// </summary>
		[PreserveSig]
		int SetSecuritySite(IntPtr pSite);

		[PreserveSig]
		int GetSecuritySite(out IntPtr pSite);

		/// <summary>
		/// pdwZone is passed by ref, so the zone comes back in the caller's variable.
		/// </summary>
		[PreserveSig]
		int MapUrlToZone([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, ref uint pdwZone, uint dwFlags);

		[PreserveSig]
		int GetSecurityId([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, [MarshalAs(UnmanagedType.LPArray)] byte[] pbSecurityId, ref uint pcbSecurityId, uint dwReserved);

		[PreserveSig]
		int ProcessUrlAction([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, uint dwAction, IntPtr pPolicy, uint cbPolicy, IntPtr pContext, uint cbContext, uint dwFlags, uint dwReserved);

		[PreserveSig]
		int QueryCustomPolicy([MarshalAs(UnmanagedType.LPWStr)] string pwszUrl, ref Guid guidKey, out IntPtr ppPolicy, out uint pcbPolicy, IntPtr pContext, uint cbContext, uint dwReserved);

		[PreserveSig]
		int SetZoneMapping(uint dwZone, [MarshalAs(UnmanagedType.LPWStr)] string lpszPattern, uint dwFlags);

		[PreserveSig]
		int GetZoneMappings(uint dwZone, out IntPtr ppenumString, uint dwFlags);
	}
}
