using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ProcessPortResolver
{
	/// <summary>
	/// Finds the process behind a local TCP port and the account that runs it.
	/// </summary>
	internal static class PortProcessLookup
	{
		private const int AfInet = 2;
		private const int TcpTableOwnerPidAll = 5;
		private const uint ErrorInsufficientBuffer = 122;
		private const uint ProcessQueryLimitedInformation = 0x1000;
		private const uint TokenQuery = 0x0008;
		private const int TokenUser = 1;

		/// <summary>
		/// Returns the id of the process that owns the IPv4 TCP endpoint whose local port is the
		/// given one, or 0 when no endpoint has it.
		/// </summary>
		internal static int GetProcessIdForPort(int port)
		{
			int size = 0;
			uint result = GetExtendedTcpTable(IntPtr.Zero, ref size, false, AfInet, TcpTableOwnerPidAll, 0);
			IntPtr table = IntPtr.Zero;
			try
			{
				// The table can grow between the two calls, so the size is asked again until it fits.
				while (result == ErrorInsufficientBuffer)
				{
					Marshal.FreeHGlobal(table);
					table = Marshal.AllocHGlobal(size);
					result = GetExtendedTcpTable(table, ref size, false, AfInet, TcpTableOwnerPidAll, 0);
				}

				if (result != 0)
				{
					throw new Win32Exception((int)result);
				}

				int count = Marshal.ReadInt32(table);
				int rowSize = Marshal.SizeOf(typeof(TcpRowOwnerPid));
				for (int i = 0; i < count; i++)
				{
					TcpRowOwnerPid row = (TcpRowOwnerPid)Marshal.PtrToStructure(table + 4 + (i * rowSize), typeof(TcpRowOwnerPid));
					// The port is in network byte order in the low 16 bits.
					int localPort = (int)(((row.dwLocalPort & 0xFF) << 8) | ((row.dwLocalPort >> 8) & 0xFF));
					if (localPort == port)
					{
						return (int)row.dwOwningPid;
					}
				}

				return 0;
			}
			finally
			{
				Marshal.FreeHGlobal(table);
			}
		}

		/// <summary>
		/// The string SID of the account that runs the process, or empty when it can't be read.
		/// </summary>
		internal static string GetSmartCardSerialNumberForProcessId(int processId)
		{
			IntPtr process = OpenProcess(ProcessQueryLimitedInformation, false, processId);
			if (process == IntPtr.Zero)
			{
				return string.Empty;
			}

			IntPtr token = IntPtr.Zero;
			IntPtr tokenUser = IntPtr.Zero;
			try
			{
				if (!OpenProcessToken(process, TokenQuery, out token))
				{
					return string.Empty;
				}

				GetTokenInformation(token, TokenUser, IntPtr.Zero, 0, out int length);
				if (length == 0)
				{
					return string.Empty;
				}

				tokenUser = Marshal.AllocHGlobal(length);
				// TOKEN_USER starts with the SID pointer of its SID_AND_ATTRIBUTES.
				if (!GetTokenInformation(token, TokenUser, tokenUser, length, out length)
				    || !ConvertSidToStringSid(Marshal.ReadIntPtr(tokenUser), out IntPtr sidText))
				{
					return string.Empty;
				}

				string sid = Marshal.PtrToStringUni(sidText);
				LocalFree(sidText);
				return sid ?? string.Empty;
			}
			finally
			{
				Marshal.FreeHGlobal(tokenUser);
				if (token != IntPtr.Zero)
				{
					CloseHandle(token);
				}

				CloseHandle(process);
			}
		}

		[DllImport("iphlpapi.dll", SetLastError = true)]
		private static extern uint GetExtendedTcpTable(IntPtr pTcpTable, ref int pdwSize, bool bOrder, int ulAf, int tableClass, uint reserved);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr LocalFree(IntPtr hMem);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

		[DllImport("advapi32.dll", EntryPoint = "ConvertSidToStringSidW", SetLastError = true)]
		private static extern bool ConvertSidToStringSid(IntPtr sid, out IntPtr stringSid);

		[StructLayout(LayoutKind.Sequential)]
		private struct TcpRowOwnerPid
		{
			public uint dwState;
			public uint dwLocalAddr;
			public uint dwLocalPort;
			public uint dwRemoteAddr;
			public uint dwRemotePort;
			public uint dwOwningPid;
		}
	}
}
