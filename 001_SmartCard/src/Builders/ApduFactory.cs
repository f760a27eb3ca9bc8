using System;
using System.Runtime.CompilerServices;
using Apdu;
using ByteConverter = ByteUtilities.ByteConverter;

namespace Builders {
   public static class ApduFactory
   {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public static ResponseApdu CreateFromByte(Byte value)
      { return new ResponseApdu(ByteConverter.HexToBytes($"DF1F02 01 {value:X2}")); }
   }
}
