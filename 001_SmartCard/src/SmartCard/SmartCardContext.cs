/*
 * Wraps a PC/SC resource manager context for listing readers, reading a reader's state and opening
 * an exclusive card connection. A private constructor establishes the context in the scope chosen
 * by one of three static factory methods, and Dispose releases the handle. ConnectReader polls the
 * reader through WaitForCard for up to two seconds until a card is present. Connect then opens the
 * card with T=0 or T=1 and wraps the handle and the negotiated protocol in a CardSession. Every
 * native result code goes through PcscException.ThrowOnError.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using AX0Y6dcKBsZGHNP3Wvf;
using b8U72hc2uGgRUPfOeyk;
using BTP50Ycu4fIjn6MP2Xk;
using dJ6eFIcOtLRxO7pxJJm;
using G19pZRc8GdZvdjknxRe;
using IIcHlbciT1sime6dMoY;
using JfT1rAcyxQFAkZ4yP3D;
using log4net;
using Rq58DicLcObOxZgOlcL;
using WinScardInterop;
using YWFi6xcNQhiXsZZinMc;

namespace SmartCard
{
    public sealed class SmartCardContext : IDisposable
    {
        /// <summary>
        /// Event-state bit meaning a card is in the reader (SCARD_STATE_PRESENT); WaitForCard tests
        /// it with IsSet.
        /// </summary>
        private const uint StatePresent = 0x20;

        /// <summary>
        /// SCARD_E_NO_READERS_AVAILABLE, the answer to a listing when no reader is attached.
        /// </summary>
        private const uint NoReadersAvailable = 0x8010002E;

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Native context shared by every call on this instance; it is assigned only through the
        /// out parameter of SCardEstablishContext.
        /// </summary>
        private readonly ContextHandle contextHandle;

        private SmartCardContext(ContextScope scope)
        {
            Log.Debug(string.Format(OgOCKQHjAOuQPKo3x1W.qG24sjHCR3y3G5xPaFS.jSCwcgOCKQ(5760), scope));

            // The scope enum is cast to its native uint value, and both reserved arguments are
            // passed as zero pointers, as the PC/SC API requires.
            PcscException.ThrowOnError(WinScardNative.SCardEstablishContext((uint)scope, IntPtr.Zero, IntPtr.Zero, out contextHandle));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SmartCardContext EstablishSystemScope()
        {
            return new SmartCardContext(ContextScope.SCARD_SCOPE_SYSTEM);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SmartCardContext EstablishTerminalScope()
        {
            return new SmartCardContext(ContextScope.SCARD_SCOPE_TERMINAL);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SmartCardContext EstablishUserScope()
        {
            return new SmartCardContext(ContextScope.SCARD_SCOPE_USER);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Only a handle that was obtained and is still valid is disposed.
            if (contextHandle != null && !contextHandle.IsInvalid)
            {
                contextHandle.Dispose();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CardSession ConnectReader(string readerName)
        {
            Log.Debug(string.Format(OgOCKQHjAOuQPKo3x1W.qG24sjHCR3y3G5xPaFS.jSCwcgOCKQ(5832), readerName));

            // Two seconds is the fixed wait for a card before connecting, which gives at most 200
            // polls in WaitForCard.
            return ConnectWhenPresent(readerName, TimeSpan.FromSeconds(2));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<string> ListReaders()
        {
            Log.Debug(OgOCKQHjAOuQPKo3x1W.qG24sjHCR3y3G5xPaFS.jSCwcgOCKQ(5888));

            // First call passes no buffer and only reports the needed size in length; with no
            // reader attached it answers NoReadersAvailable, which is the empty list.
            int length = 0;
            int result = WinScardNative.SCardListReaders(contextHandle, null, null, ref length);
            if ((uint)result == NoReadersAvailable)
            {
                return new string[0];
            }
            PcscException.ThrowOnError(result);

            // The second call fills a buffer of the size that the first call reported in length.
            byte[] buffer = new byte[length];
            PcscException.ThrowOnError(WinScardNative.SCardListReaders(contextHandle, null, buffer, ref length));

            // The native list is NUL-separated and ends with a double NUL; RemoveEmptyEntries
            // drops the trailing empties.
            string[] readers = Encoding.ASCII.GetString(buffer).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);

            // The array is cast to object so that string.Format takes it as one argument instead
            // of expanding it as the params array.
            Log.Debug(string.Format(OgOCKQHjAOuQPKo3x1W.qG24sjHCR3y3G5xPaFS.jSCwcgOCKQ(5924), (object)readers));

            return readers;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint GetReaderState(string readerName)
        {
            Log.Debug(OgOCKQHjAOuQPKo3x1W.qG24sjHCR3y3G5xPaFS.jSCwcgOCKQ(6000));

            // Only szReader is set, so the other fields of the single state entry keep their
            // defaults.
            ReaderState[] states = CreateReaderStates(readerName);
            // A timeout of 0 asks for the current state without waiting, and the native call
            // writes the result back into states[0].
            PcscException.ThrowOnError(WinScardNative.SCardGetStatusChange(contextHandle, 0, states, (uint)states.Length));
            uint eventState = states[0].dwEventState;

            Log.Debug(string.Format(OgOCKQHjAOuQPKo3x1W.qG24sjHCR3y3G5xPaFS.jSCwcgOCKQ(6046), eventState));
            return eventState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsSet(uint value, uint flag)
        {
            // True only when every bit of flag is set. With flag 0x20, value 0x22 gives 0x20 and
            // returns true, while value 0x02 gives 0 and returns false.
            return (value & flag) == flag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ReaderState[] CreateReaderStates(string readerName)
        {
            return new[] {new ReaderState {szReader = readerName}};
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CardSession ConnectWhenPresent(string readerName, TimeSpan timeout)
        {
            WaitForCard(readerName, timeout);

            // Exclusive sharing keeps other applications off the card while this session is open.
            // Offering both T=0 and T=1 lets the reader pick the protocol, which Connect reads
            // back.
            return
                Connect(
                    readerName,
                    ShareMode.SCARD_SHARE_EXCLUSIVE, Protocol.SCARD_PROTOCOL_T0 | Protocol.SCARD_PROTOCOL_T1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CardSession Connect(
            string readerName,
            ShareMode shareMode,
            Protocol preferredProtocols)
        {
            // Starts as null so the catch block can tell whether SCardConnect handed back a handle
            // before the failure.
            CardHandle cardHandle = null;
            try
            {
                uint activeProtocol;
                PcscException.ThrowOnError(WinScardNative.SCardConnect(contextHandle, readerName, (uint)shareMode, (uint)preferredProtocols, out cardHandle, out activeProtocol));
                // The session receives the protocol the card actually negotiated, not the
                // requested mask.
                return new CardSession(cardHandle, (Protocol)activeProtocol);
            }
            catch
            {
                // A handle obtained before the exception is released before rethrowing, so a
                // failed connect leaves no open card, and the bare throw keeps the original
                // exception.
                cardHandle?.Dispose();
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WaitForCard(string readerName, TimeSpan timeout)
        {
            ReaderState[] states = CreateReaderStates(readerName);
            // elapsed advances 10 ms per poll regardless of how long each call took, so with the
            // two-second timeout the loop runs at most 200 times, for elapsed from 0 to 1990.
            for (uint elapsed = 0; elapsed < timeout.TotalMilliseconds; elapsed += 10)
            {
                // Each poll waits up to 0x0A, which is ten milliseconds, matching the step added
                // to elapsed.
                PcscException.ThrowOnError(WinScardNative.SCardGetStatusChange(contextHandle, 0x0A, states, (uint)states.Length));

                if (IsSet(states[0].dwEventState, StatePresent))
                {
                    return;
                }
            }


            // Reached only when no poll saw the present bit, and it reports CardNotPresent.
            throw new PcscException(ErrorCode.CardNotPresent, OgOCKQHjAOuQPKo3x1W.qG24sjHCR3y3G5xPaFS.jSCwcgOCKQ(6120));
        }
    }
}
