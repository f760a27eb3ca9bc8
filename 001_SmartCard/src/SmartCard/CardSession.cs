/*
 * Talks to a connected card over WinSCard: hex or byte commands become a ResponseApdu, Exchange
 * sends it and follows up while the card reports more data, and TransmitRaw throws on
 * SCardTransmit error codes. A timer logs the card status every four seconds on a thread-pool
 * thread; Dispose stops it, then releases the handle.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using Apdu;
using Cards;
using Builders;
using SmartCardErrors;
using WinScard;
using CardHandles;
using ByteConverter = ByteConversion.BinaryConverter;

namespace SmartCard {
   public partial class CardSession : IDisposable
   {
      static readonly ILog log = LogManager.GetLogger(typeof(CardSession));
      readonly CardProtocol protocol;
      readonly CardHandle handle;
      readonly Timer statusTimer;
      readonly Byte[] atrBuffer = new Byte[32];
      readonly Byte[] readerNameBuffer = new Byte[512];
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal CardSession(CardHandle handle, CardProtocol protocol) {
         this.handle = handle;
         this.protocol = protocol;
         // Due time zero makes the first status check fire right away; the state argument 0 is
         // ignored by OnStatusTimer.
         statusTimer = new Timer(OnStatusTimer, 0, TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(4)); }
      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Dispose() {
         statusTimer?.Dispose();
         if (handle != null
         && !handle.IsInvalid)
            handle.Dispose(); }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public ResponseData ReadResponse(ResponseApdu command)
      { return Exchange(command); }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public ResponseData ReadResponseBytes(Byte[] command)
      { return ReadResponse(new ResponseApdu(command)); }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public ResponseData ReadResponseHex(String command)
      { return ReadResponseBytes(ByteConverter.HexToBytes(command)); }
      
      [MethodImpl(MethodImplOptions.NoInlining)]
      void LogStatus() {
         try {
         // Capacities are reset each time because SCardStatus writes the returned lengths back
         // through these ref arguments.
         Int32 readerNameLength = readerNameBuffer.Length;
         Int32 atrLength = atrBuffer.Length;
         Int32 state;
         Int32 activeProtocol;
         // A failing status call throws into the catch below, so the timer callback only logs and
         // never propagates an exception.
         SmartCardException.ThrowIfError(NativeMethods.SCardStatus(handle, readerNameBuffer, ref readerNameLength, out state, out activeProtocol, atrBuffer, ref atrLength));
            var statusText = ((CardStatus)state).ToString("X");
            log.Debug($"Status response: {statusText}");
         } 
         catch (Exception ex) { log.Debug("Status error:", ex); }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      ResponseData Exchange(ResponseApdu command) {
         // While SW1 is 9F, SW2 goes into a follow-up command and only the follow-up replies'
         // payloads are collected, not the first reply's. E.g. 9F 10 leads to a command ending 10,
         // a reply of 16 bytes plus 90 00, and a result of those 16 bytes with 90 00 appended
         // last.
         ResponseData result = Transmit(command);
         if (!result.HasMoreData)
            return result;
         List<Byte> list = new List<Byte>();
         while (result.HasMoreData) {
            ResponseApdu next = ApduFactory.CreateFromByte(result.Sw2);
            result = Transmit(next);
            list.AddRange(result.GetPayload()); }
         list.Add(result.Sw1);
         list.Add(result.Sw2);

         return new ResponseData(list, list.Count); }

      [MethodImpl(MethodImplOptions.NoInlining)]
      ResponseData Transmit(ResponseApdu command) {
         Byte[] sendBuffer = command.GetBytes();
         // A received count below two makes the ResponseData constructor throw.
         Byte[] receiveBuffer = new Byte[260];
         Int32 received = TransmitRaw(sendBuffer, sendBuffer.Length, receiveBuffer);
         return new ResponseData(receiveBuffer, received); }

      [MethodImpl(MethodImplOptions.NoInlining)]
      Int32 TransmitRaw(Byte[] sendBuffer, Int32 sendLength, Byte[] receiveBuffer) {
         IoRequest request = default;
         request.dwProtocol = (uint)protocol;
         request.cbPciLength = 8u;
         // Passed in as buffer capacity and overwritten with the number of bytes actually
         // received.
         var pcbRecvLength = receiveBuffer.Length;
         log.Debug("SEND: " + ByteConverter.BytesToHex(sendBuffer) + " (сырые данные)");
         var result = NativeMethods.SCardTransmit(handle, ref request, sendBuffer,
            sendLength, IntPtr.Zero, receiveBuffer, ref pcbRecvLength);
         log.Debug($"GET: {ByteConverter.BytesToHex(receiveBuffer.Take(pcbRecvLength).ToArray())} (сырые данные)");
         SmartCardException.ThrowIfError(result);

         return pcbRecvLength; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      void OnStatusTimer(Object state)
      { LogStatus(); }
   }
}
