/*
 * Sends command APDUs to a connected card through the native transmit call and returns the card's
 * responses. When a response reports more data, the session sends follow-up requests built by
 * ApduRequestFactory.CreateGetResponse. Hex strings become bytes, bytes become requests, and
 * requests pass through TransmitWithGetResponse, TransmitSingle and TransmitRaw in that order. A
 * timer started in the constructor logs the card status every four seconds on a thread-pool
 * thread, sharing the card handle with transmissions. Dispose stops the timer and then releases
 * the handle, which disconnects the card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Cw8BykWAsgrlTQB4CYj;
using DvXqsgLRYLPwSGaLjiY;
using g0ar1FLqYUAEbEjA8eN;
using iTVaDALiKACFQCKOIkd;
using log4net;
using LYvSYWL0OyKBAsSVavR;
using RPagYGL1F5oVLQbVwTt;
using Smartcard.Native;
using WU7PSmLUWXXv4UB5x2O;
using XaLrgqLCO7x4epF3xVp;

namespace Smartcard.Session
{
    public partial class SmartCardSession : IDisposable
    {
        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly SessionOptions sessionOptions;
        private readonly SafeCardHandle cardHandle;
        private readonly System.Threading.Timer keepAliveTimer;
        /// <summary>
        /// Reused by every status query, whose length arguments start at these buffers' capacities.
        /// </summary>
        private byte[] readerNameBuffer = new byte[512];
        private byte[] atrBuffer = new byte[32];

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SmartCardSession(SafeCardHandle cardHandle, SessionOptions sessionOptions)
        {
            this.cardHandle = cardHandle;
            this.sessionOptions = sessionOptions;
            // A due time of zero runs the first status check at once, then every four seconds. The
            // state argument 0 is not read by the callback.
            keepAliveTimer = new System.Threading.Timer(OnKeepAliveTimer, 0, TimeSpan.FromSeconds(0d), TimeSpan.FromSeconds(4d));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Stops the timer before the handle is released, so no new status query is scheduled
            // against a closed handle.
            keepAliveTimer?.Dispose();
            if (cardHandle != null && !cardHandle.IsInvalid)
            {
                cardHandle.Dispose();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApduResponse Transmit(ApduRequest apdu)
        {
            return TransmitWithGetResponse(apdu);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApduResponse TransmitBytes(byte[] apdu)
        {
            return Transmit(new ApduRequest(apdu));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApduResponse TransmitString(string apdu)
        {
            return TransmitBytes(HexConverter.HexToBytes(apdu));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogCardStatus()
        {
            try
            {
                int length = readerNameBuffer.Length;
                int length2 = atrBuffer.Length;
                // Both lengths go in as buffer capacities and are passed by reference. Any
                // exception from the call or the check is logged at debug level instead of
                // escaping to the timer thread.
                NativeErrorChecker.Check(NativeCardApi.SCardStatus(cardHandle, readerNameBuffer, ref length, out var state, out _, atrBuffer, ref length2));
                string arg = ((CardState)state).ToString("X");
                Log.Debug("Status: " + arg);
            }
            catch (Exception ex)
            {
                Log.Debug("Error ending session: ", ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnKeepAliveTimer(object sender)
        {
            LogCardStatus();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ApduResponse TransmitWithGetResponse(ApduRequest apdu)
        {
            ApduResponse response = TransmitSingle(apdu);
            // A response that does not report more data is returned unchanged.
            if (!response.HasMoreData())
            {
                return response;
            }
            List<byte> list = new List<byte>();
            // Each round builds its follow-up from the previous reply's SW2 and appends only that
            // reply's data. For example, an SW2 of 0x10 produces a follow-up built from 0x10. The
            // loop repeats while the newest reply still reports more data.
            while (response.HasMoreData())
            {
                ApduRequest getResponse = ApduRequestFactory.CreateGetResponse(response.SW2());
                response = TransmitSingle(getResponse);
                list.AddRange(response.Data());
            }
            // The last reply's status words end the joined buffer, so the result reads like one
            // ordinary response.
            list.Add(response.SW1());
            list.Add(response.SW2());
            return new ApduResponse(list, list.Count);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ApduResponse TransmitSingle(ApduRequest apdu)
        {
            byte[] array = apdu.ToBytes();
            // Room for the expected data plus two status bytes; for example, an expected length of
            // 256 gives a 258-byte buffer.
            byte[] o = new byte[apdu.ExpectedResponseLength() + 2];
            // Returns the count the native call wrote back, which ApduResponse receives along with
            // the possibly larger buffer.
            int p = TransmitRaw(array, array.Length, o);
            return new ApduResponse(o, p);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int TransmitRaw(byte[] o, int p, byte[] v)
        {
            ProtocolHeader sendPci = default(ProtocolHeader);
            // The session options value is cast straight to the protocol number.
            sendPci.Protocol = (uint)sessionOptions;
            sendPci.PciLength = 8u;
            int num = v.Length;
            // Only the first four command bytes are logged, so command data does not appear in the
            // log.
            Log.Debug($"> {HexConverter.BytesToHex(o.Take(4).ToArray())}");
            int num2 = NativeCardApi.SCardTransmit(cardHandle, ref sendPci, o, p, IntPtr.Zero, v, ref num);
            // Logs the whole receive buffer, including bytes past the received length, before the
            // result is checked, so failed transmits are still logged.
            Log.Debug($"< {HexConverter.BytesToHex(v)}");
            NativeErrorChecker.Check(num2);
            // Holds the received length written back by the native call.
            return num;
        }
    }
}
