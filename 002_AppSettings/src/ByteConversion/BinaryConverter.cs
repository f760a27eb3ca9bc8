using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ByteConversion
{
    /// <summary>
    /// Byte conversions that use big-endian order throughout.
    /// </summary>
    public static class BinaryConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Byte[] UShortToBytes(UInt16 value)
        {
            return ToBigEndianBytes(value, 2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Byte[] UIntToBytes(UInt32 value)
        {
            return ToBigEndianBytes(value, 4);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Byte[] HexToBytes(String hex)
        {
            if (hex != null)
            {
                // Reads two hex characters per byte, so "0A1B" gives {0x0A, 0x1B}. With an odd
                // length, the last Substring throws.
                return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0)
                    .Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String BytesToHex(Byte[] buff)
        {
            if (buff != null)
            {
                // BitConverter yields "0A-1B". With the dashes removed this becomes "0A1B", in
                // uppercase.
                return BitConverter.ToString(buff).Replace("-", string.Empty);
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int16 ReadInt16(Byte[] buffer)
        {
            return ReadInt16At(buffer, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int16 ReadInt16At(Byte[] buffer, Int32 startIndex)
        {
            Int16 retVal = 0;

            for (Int32 byteToShift = 0; byteToShift < 2; byteToShift++)
            {
                // Uses the first byte as the high byte. {0x80, 0x01} becomes -32767 through the
                // Int16 cast. startIndex + 1 must be inside the buffer.
                retVal = (Int16)((retVal << 8) | buffer[startIndex + byteToShift]);
            }

            return retVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int32 ReadInt32(Byte[] buffer)
        {
            return ReadInt32At(buffer, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int32 ReadInt32At(Byte[] buffer, Int32 startIndex)
        {
            Int32 retVal = 0;

            for (Int32 byteToShift = 0; byteToShift < 4; byteToShift++)
            {
                // For example, {0, 0, 1, 0} gives 256. startIndex + 3 must be inside the buffer.
                retVal = (retVal << 8) | buffer[startIndex + byteToShift];
            }

            return retVal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Byte[] ToBigEndianBytes(UInt32 value, Int32 bufferLenghForWord)
        {
            var buff = new Byte[bufferLenghForWord];

            UInt32 local = value;

            for (Int32 i = buff.Length - 1; i >= 0; i--)
            {
                buff[i] = (Byte)(local % 256);
                local /= 256;
            }

            return buff;
        }
    }
}
