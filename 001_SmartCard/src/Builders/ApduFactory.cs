/*
 * Builds a five-byte ResponseApdu from a fixed hex prefix followed by the given byte as two
 * uppercase hex digits.
 */
using System;
using System.Runtime.CompilerServices;
using Apdu;
using ByteConverter = ByteConversion.BinaryConverter;

namespace Builders {
   public static class ApduFactory
   {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static ResponseApdu CreateFromByte(Byte value)
      { return new ResponseApdu(ByteConverter.HexToBytes($"DF1F0201{value:X2}")); }
   }
}
