/*
 * Holds a card reply whose last two bytes are the status pair SW1 SW2, and exposes that pair, the
 * payload before it and checks on the status. The constructor keeps at most length bytes of its
 * input and rejects lengths below two; GetBytes and GetPayload return fresh arrays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Cards {
   [DebuggerDisplay("{DebuggerDisplay}")]
   public class  ResponseData
   {
      readonly Byte[] bytes;
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal ResponseData(IEnumerable<Byte> data, Int32 length)
      { if (length < 2)
            throw new ArgumentOutOfRangeException(nameof(length), $"Ответ не содержит код ответа. Минимальный размер заголовка = {2}");
         // Take stops early if data is shorter than length, so the stored array can be shorter
         // than the length that passed the check.
         bytes = data.Take(length).ToArray(); }
      public Boolean HasMoreData
      { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.Sw1.ToString("X2") == "9F"; } }

      /// <summary>
      /// True for the status pair 90 00 or whenever SW1 is 9F.
      /// </summary>
      public Boolean IsSuccessOrMoreData
      { [MethodImpl(MethodImplOptions.NoInlining)] get { return this.Sw1.ToString("X2") + this.Sw2.ToString("X2") == "9000"
         || this.HasMoreData; } }

      internal byte Sw1
      { [MethodImpl(MethodImplOptions.NoInlining)] get { return bytes[bytes.Length - 2 + 0]; } }

      internal byte Sw2
      { [MethodImpl(MethodImplOptions.NoInlining)] get { return bytes[bytes.Length - 2 + 1]; } }

      String DebuggerDisplay
      { [MethodImpl(MethodImplOptions.NoInlining)] get { return $"Код ответа: {Sw1:X2} {Sw2:X2}"; } }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public Byte[] GetBytes() {
         var r = new Byte[bytes.Length];
         Array.Copy(bytes, r, r.Length);
         return r; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      public IEnumerable<Byte> GetPayload() {
         // For a reply 01 02 90 00 the payload is 01 02; a bare 90 00 gives an empty array.
         var r = new Byte[bytes.Length - 2];
         Array.Copy(bytes, r, r.Length); // Не включать код ответа в выходной массив
         return r; }
   }
}
