using ByteConversion;
using Xunit;

namespace AppSettings.Tests
{
    public class BinaryConverterTests
    {
        [Fact]
        public void HexRoundTripIsPlainUppercase()
        {
            // Mixed-case input is accepted, output is always uppercase with no separators, and
            // null in gives null out.
            byte[] bytes = BinaryConverter.HexToBytes("0a1BFF");
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0xFF }, bytes);
            Assert.Equal("0A1BFF", BinaryConverter.BytesToHex(bytes));
            Assert.Null(BinaryConverter.HexToBytes(null));
        }
    }
}
