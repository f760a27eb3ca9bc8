/*
 * Converts between integers, hex strings and byte arrays, reading and writing integers most
 * significant byte first.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ByteUtilities {
   public static class ByteConverter {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static byte[] UShortToBytes(UInt16 value)
      { return ToBytes(value, sizeof(UInt16)); }
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static byte[] UIntToBytes(UInt32 value)
      { return ToBytes(value, sizeof(UInt32)); }
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static byte[] HexToBytes(String hex) {
         // Each even-indexed character starts a pair parsed in base 16, so "0A1B" gives {0x0A,
         // 0x1B}; null returns null, and an odd length makes the last Substring throw.
         return hex?.Where((x, i) => i % 2 == 0)
            .Select((x, i) => Convert.ToByte(hex.Substring(i * 2, 2), 16))
            .ToArray(); }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public static String BytesToHex(Byte[] bytes)
      { return bytes == null ? null : BitConverter.ToString(bytes).Replace(StringTable.StringTable.Get(5332), String.Empty); }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public static Int16 BytesToInt16(Byte[] bytes)
      { return BytesToInt16At(bytes, 0); }
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static Int16 BytesToInt16At(Byte[] bytes, Int32 offset) {
         Int16 r = 0;
         // Shifts each byte in from the right, so {0x01, 0x02} gives 258 and {0xFF, 0xFE} wraps to
         // -2 after the Int16 cast; offset + 1 must be inside the array.
         for (Int32 i = 0; i < sizeof(Int16); i++)
            r = (Int16)((r << 8) | bytes[offset + i]);
         return r; }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public static Int32 BytesToInt32(Byte[] bytes)
      { return BytesToInt32At(bytes, 0); }
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static Int32 BytesToInt32At(Byte[] bytes, Int32 offset) {
         Int32 r = 0;
         for (Int32 i = 0; i < sizeof(Int32); i++)
            r = (r << 8) | bytes[offset + i];
         return r; }

      [MethodImpl(MethodImplOptions.NoInlining)]
      static Byte[] ToBytes(UInt32 originalValue, Int32 length) {
         var r = new Byte[length];
         var remainder = originalValue;
         // Fills from the last index backwards with value % 256, so UShortToBytes(0x1234) gives
         // {0x12, 0x34}; bits beyond length bytes are dropped.
         for (var i = r.Length - 1; i >= 0; i--) {
            r[i] = (Byte)(remainder % 256);
            remainder = remainder / 256; }
         return r; }
   }
}
