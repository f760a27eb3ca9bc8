using System;
using System.Runtime.InteropServices;

namespace Verification
{
	/// <summary>
	/// Authenticode check of a file through WinVerifyTrust; 0 means the signature is trusted.
	/// </summary>
	internal static class WinTrust
	{
		/// <summary>
		/// Action GUID for the generic Authenticode policy provider.
		/// </summary>
		private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

		internal static uint VerifyFile(string path)
		{
			IntPtr fileInfo = IntPtr.Zero;
			try
			{
				WinTrustFileInfo file = new WinTrustFileInfo
				{
					cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)),
					pcwszFilePath = path
				};
				// WinTrustData carries only a pointer to the file info, so the struct must sit in
				// unmanaged memory for the length of the call.
				fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
				Marshal.StructureToPtr(file, fileInfo, false);
				WinTrustData data = new WinTrustData
				{
					cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)),
					dwUIChoice = 2, // WTD_UI_NONE
					fdwRevocationChecks = 0, // WTD_REVOKE_NONE
					dwUnionChoice = 1, // WTD_CHOICE_FILE
					pFile = fileInfo,
					dwStateAction = 0, // WTD_STATEACTION_IGNORE
					dwProvFlags = 0x10 // WTD_CACHE_ONLY_URL_RETRIEVAL
				};
				// A static readonly field can't be passed by ref, so it is copied to a local
				// first.
				Guid action = GenericVerifyV2;
				// Returns 0 when the signature is trusted; any other value is the failure code.
				return WinVerifyTrust(IntPtr.Zero, ref action, ref data);
			}
			finally
			{
				if (fileInfo != IntPtr.Zero)
				{
					// DestroyStructure frees the path string StructureToPtr allocated; FreeHGlobal
					// alone would leak it.
					Marshal.DestroyStructure(fileInfo, typeof(WinTrustFileInfo));
					Marshal.FreeHGlobal(fileInfo);
				}
			}
		}

		[DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
		private static extern uint WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WinTrustData pWVTData);

		/// <summary>
		/// Field order and types must match the native layout, and cbStruct reports its size to the
		/// API.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct WinTrustFileInfo
		{
			public uint cbStruct;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pcwszFilePath;
			public IntPtr hFile;
			public IntPtr pgKnownSubject;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct WinTrustData
		{
			public uint cbStruct;
			public IntPtr pPolicyCallbackData;
			public IntPtr pSIPClientData;
			public uint dwUIChoice;
			public uint fdwRevocationChecks;
			public uint dwUnionChoice;
			public IntPtr pFile;
			public uint dwStateAction;
			public IntPtr hWVTStateData;
			public IntPtr pwszURLReference;
			public uint dwProvFlags;
			public uint dwUIContext;
		}
	}
}
