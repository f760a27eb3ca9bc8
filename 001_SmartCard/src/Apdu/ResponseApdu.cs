/*
 * Wraps a byte array of at least four bytes and reads positional fields from it: byte 4 as a data
 * length once the array exceeds five bytes, and a trailer byte placed after that data. The
 * constructor keeps the passed array itself, while GetBytes returns copies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ByteConverter = ByteConversion.BinaryConverter;

namespace Apdu {
   [DebuggerDisplay("{DebuggerDisplay}")]
   public class ResponseApdu
   {
      readonly Byte[] bytes;
      [MethodImpl(MethodImplOptions.NoInlining)]
      public ResponseApdu(Byte[] responseData) {
         ValidateHeader(responseData);
         bytes = responseData; }
      public Int32 DataLength
      { [MethodImpl(MethodImplOptions.NoInlining)] get { return !HasData
            ? 0
            : bytes[4]; } }

      public Boolean HasData
      { [MethodImpl(MethodImplOptions.NoInlining)] get { return bytes.Length > 5; } }

      public Int32 TrailerByte
      { [MethodImpl(MethodImplOptions.NoInlining)] get {
         // With five bytes DataLength is 0, so index 4 is read; with bytes[4] = 2 the index is 7,
         // and an array of 7 or fewer bytes yields 0.
         Int32 responseCodeIndex = (DataLength > 0
            ? 5 + DataLength
            : 4);
         return responseCodeIndex >= bytes.Length ? 0 : bytes[responseCodeIndex];
      } }

      String DebuggerDisplay
      { [MethodImpl(MethodImplOptions.NoInlining)] get { return "Данные ответа: " + ByteConverter.BytesToHex(this.bytes); } }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public Byte[] GetBytes()
      { return (Byte[])bytes.Clone(); } 

      [MethodImpl(MethodImplOptions.NoInlining)]
      private static void ValidateHeader(IList<Byte> responseData) {
         if (responseData.Count < 4)
            throw new ArgumentOutOfRangeException(nameof(responseData), $"Ответ не содержит заголовок. Минимальный размер заголовка = {4}"); }
   }
}
