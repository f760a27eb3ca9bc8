/*
 * Declares P/Invoke bindings to the Windows WinScard.dll smart card API, each returning the native
 * result code as an int for callers to check. Most functions take the ContextHandle or CardHandle
 * wrapper types, while SCardDisconnect and SCardReleaseContext take raw IntPtr handles. Only
 * SCardGetAttrib asks the marshaller to record the last Win32 error.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using CardHandles;
using ContextHandles;
using WinScard;

namespace WinScardInterop
{
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1650:ElementDocumentationMustBeSpelledCorrectly", Justification = "Reviewed. Suppression is OK here.")]
    internal class WinScardNative
    {
        /// <summary>
        /// On success, the card handle and the protocol the card chose come back through the out
        /// parameters.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardConnect")]
        public static extern int SCardConnect(
            ContextHandle context,
            string readerName,
            uint shareMode,
            uint preferredProtocols,
            out CardHandle card,
            out uint activeProtocol);
        /// <summary>
        /// Sends a reader control code; the buffer sizes are passed explicitly, and bytesReturned
        /// receives the number of bytes written into outBuffer.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardControl")]
        public static extern int SCardControl(
            CardHandle card,
            uint controlCode,
            byte[] inBuffer,
            int inBufferSize,
            byte[] outBuffer,
            int outBufferSize,
            ref int bytesReturned);

        /// <summary>
        /// disposition tells the reader what to do with the card on disconnect, such as leaving it
        /// as is or resetting it.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardDisconnect")]
        public static extern int SCardDisconnect(IntPtr card, uint disposition);

        [DllImport("WinScard.dll", EntryPoint = "SCardEstablishContext")]
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1625:ElementDocumentationMustNotBeCopiedAndPasted", Justification = "Reviewed. Suppression is OK here.")]
        public static extern int SCardEstablishContext(uint scope, IntPtr reserved1, IntPtr reserved2, out ContextHandle context);

        [DllImport("WinScard.dll", EntryPoint = "SCardFreeMemory")]
        public static extern int SCardFreeMemory(ContextHandle context, IntPtr memory);
        /// <summary>
        /// attributeLength goes in as the buffer size and comes back as the attribute's length.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardGetAttrib", SetLastError = true)]
        public static extern int SCardGetAttrib(CardHandle card, uint attributeId, [Out] byte[] attribute, ref int attributeLength);

        /// <summary>
        /// [In, Out] copies the updated dwEventState values back into the managed array, and
        /// timeout is in milliseconds.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardGetStatusChange")]
        public static extern int SCardGetStatusChange(ContextHandle context, uint timeout, [In, Out] ReaderState[] readerStates, uint readerCount);
        /// <summary>
        /// A null readers buffer asks only for the required length, which comes back in
        /// readersLength; the list itself is a run of NUL-separated names.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardListReaders")]
        public static extern int SCardListReaders(ContextHandle context, string groups, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] byte[] readers, ref int readersLength);

        /// <summary>
        /// Re-establishes an existing connection; initialization says what to do with the card, and
        /// the new protocol comes back in activeProtocol.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardReconnect")]
        public static extern int SCardReconnect(CardHandle card, uint shareMode, uint preferredProtocols, uint initialization, out uint activeProtocol);

        [DllImport("WinScard.dll", EntryPoint = "SCardReleaseContext")]
        public static extern int SCardReleaseContext(IntPtr context);

        /// <summary>
        /// sendPci is passed by reference and receivePci as a pointer, and receiveLength carries
        /// the buffer size in and the received byte count out.
        /// </summary>
        [DllImport("WinScard.dll", EntryPoint = "SCardTransmit")]
        public static extern int SCardTransmit(CardHandle card, ref IoRequest sendPci, byte[] sendBuffer, int sendLength, IntPtr receivePci, byte[] receiveBuffer, ref int receiveLength);

    }
}
