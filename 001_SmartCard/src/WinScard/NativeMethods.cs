/*
 * Declares the P/Invoke entry points into winscard.dll, the Windows smart card API. Each one
 * returns the native status as an int, with zero meaning success, and callers hand that value to
 * SmartCardException.ThrowIfError. Live handles travel as the SafeHandle wrappers. The two release
 * functions take a raw IntPtr because the wrappers' ReleaseHandle calls them. CODE_ANALYSIS is
 * defined so the SuppressMessage attributes, which are compiled only under that symbol, are kept.
 */
#define CODE_ANALYSIS

namespace WinScard
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.InteropServices;

	using CardHandles;
	using ContextHandles;

	[SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed. Suppression is OK here.")]
	[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
	internal class NativeMethods
	{
		/// <summary>
		/// The out CardHandle makes the marshaller store the new handle in a wrapper, so the
		/// connection is owned as soon as the call returns.
		/// </summary>
		[DllImport("winscard.dll", EntryPoint = "SCardConnect")]
		public static extern int SCardConnect(ContextHandle hContext, string mszReader, uint dwShareMode, uint dwPreferredProtocols, out CardHandle phCard, out uint pdwActiveProtocol);

		[DllImport("winscard.dll", EntryPoint = "SCardControl")]
		public static extern int SCardControl(CardHandle hCard, uint dwControlCode, byte[] pbSendBuffer, int cbSendLength, byte[] pbRecvBuffer, int cbRecvLength, ref int lpBytesReturned);

		[DllImport("winscard.dll", EntryPoint = "SCardDisconnect")]
		public static extern int SCardDisconnect(IntPtr hCard, uint dwDisposition);

		[DllImport("winscard.dll", EntryPoint = "SCardEstablishContext")]
		[SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1625:ElementDocumentationMustNotBeCopiedAndPasted", Justification = "Reviewed. Suppression is OK here.")]
		public static extern int SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out ContextHandle phContext);

		[DllImport("winscard.dll", EntryPoint = "SCardFreeMemory")]
		public static extern int SCardFreeMemory(ContextHandle hContext, IntPtr memoryBlockPtr);

		/// <summary>
		/// pcbAttrLen carries the buffer size in and the attribute length out.
		/// </summary>
		[DllImport("winscard.dll", EntryPoint = "SCardGetAttrib", SetLastError = true)]
		public static extern int SCardGetAttrib(CardHandle hCard, uint dwAttrId, [Out] byte[] pbAttr, ref int pcbAttrLen);

		/// <summary>
		/// The array is marshalled both ways so the dwEventState written by the API comes back to
		/// the caller; cReaders gives the array's length.
		/// </summary>
		[DllImport("winscard.dll", EntryPoint = "SCardGetStatusChange")]
		public static extern int SCardGetStatusChange(ContextHandle hContext, uint dwTimeout, [In, Out] ReaderState[] rgReaderStates, uint cReaders);

		/// <summary>
		/// A null mszGroups lists the readers of all groups.
		/// </summary>
		[DllImport("winscard.dll", EntryPoint = "SCardListReaders")]
		public static extern int SCardListReaders(ContextHandle hContext, string mszGroups, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] byte[] pbReaders, ref int pcchReaders);

		[DllImport("winscard.dll", EntryPoint = "SCardReconnect")]
		public static extern int SCardReconnect(CardHandle hCard, uint dwShareMode, uint dwPreferredProtocols, uint dwInitialization, out uint pdwActiveProtocol);

		[DllImport("winscard.dll", EntryPoint = "SCardReleaseContext")]
		public static extern int SCardReleaseContext(IntPtr hContext);

		/// <summary>
		/// pcbRecvLength goes in as the receive buffer's size and comes back as the count of bytes
		/// received.
		/// </summary>
		[DllImport("winscard.dll", EntryPoint = "SCardTransmit")]
		public static extern int SCardTransmit(CardHandle hCard, ref IoRequest pioSendPci, byte[] pbSendBuffer, int cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref int pcbRecvLength);

		/// <summary>
		/// Claims the card for this handle until SCardEndTransaction; CardReader calls it right
		/// after connecting.
		/// </summary>
		[DllImport("winscard.dll", EntryPoint = "SCardBeginTransaction", SetLastError = true)]
		internal static extern int SCardBeginTransaction(CardHandle hCard);

		[DllImport("winscard.dll", EntryPoint = "SCardEndTransaction", SetLastError = true)]
		internal static extern int SCardEndTransaction(CardHandle hCard, uint dwDisposition);

		[DllImport("winscard.dll", EntryPoint = "SCardStatus", CharSet = CharSet.Auto)]
		internal static extern int SCardStatus([In] CardHandle hCard, [Out] byte[] mszReaderName, [In, Out] ref int pcchReaderLen, out int pdwState, out int pdwProtocol, [Out] byte[] pbAtr, [In, Out] ref int atrLen);
	}
}
