using System;
using Apdu;
using Cards;
using ErrorCategories;
using ErrorCodes;
using SmartCardErrors;
using StatusMapping;
using Xunit;

namespace SmartCard.Tests
{
    public class CardRuleTests
    {
        [Fact]
        public void ResponseApduNeedsAHeaderAndFindsItsTrailer()
        {
            // Four bytes are the minimum, so three throw. With five bytes, the fifth byte is the
            // trailer.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ResponseApdu(new byte[] { 0, 1, 2 }));
            Assert.Equal(0x7F, new ResponseApdu(new byte[] { 0, 1, 2, 3, 0x7F }).TrailerByte);
            // Byte 4 holds the data length 2, so the data is bytes 5 and 6 and the trailer sits at
            // 4 + 1 + 2 = 7.
            ResponseApdu withData = new ResponseApdu(new byte[] { 0, 1, 2, 3, 2, 0xAA, 0xBB, 0x10 });
            Assert.Equal(2, withData.DataLength);
            Assert.Equal(0x10, withData.TrailerByte);
        }

        [Fact]
        public void ResponseDataSplitsPayloadAndStatusPair()
        {
            // A status word needs two bytes, so a length of 1 throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ResponseData(new byte[] { 0x90 }, 1));
            // Only the first 4 bytes count: the payload is 4 - 2 = 2 bytes, and 0xEE lies past the
            // length and is ignored. A first status byte of 0x9F means more data.
            ResponseData more = new ResponseData(new byte[] { 1, 2, 0x9F, 0x10, 0xEE }, 4);
            Assert.True(more.HasMoreData);
            Assert.Equal(new byte[] { 1, 2 }, more.GetPayload());
            Assert.Equal(0x10, more.Sw2);
            // 90 00 alone is success with an empty payload, while 62 83 is neither success nor
            // more data.
            ResponseData done = new ResponseData(new byte[] { 0x90, 0x00 }, 2);
            Assert.False(done.HasMoreData);
            Assert.True(done.IsSuccessOrMoreData);
            Assert.Empty(done.GetPayload());
            Assert.False(new ResponseData(new byte[] { 0x62, 0x83 }, 2).IsSuccessOrMoreData);
        }

        [Theory]
        [InlineData(0x80100009u, ErrorCode.ReaderUnavailable)]
        [InlineData(0x80100017u, ErrorCode.ReaderUnavailable)]
        [InlineData(0x8010002Eu, ErrorCode.ReaderUnavailable)]
        [InlineData(0x80100069u, ErrorCode.RemovedCard)]
        [InlineData(0x8010000Bu, ErrorCode.SharingViolation)]
        [InlineData(0x8010000Cu, ErrorCode.Unknown)]
        public void NativeCodesMapToKinds(uint code, ErrorCode kind)
        {
            // unchecked carries codes above int.MaxValue as negative ints. A code with no kind
            // maps to Unknown, and 0 throws nothing.
            SmartCardException ex = Assert.Throws<SmartCardException>(() => SmartCardException.ThrowIfError(unchecked((int)code)));
            Assert.Equal(kind, ex.Kind());
            Assert.Equal(unchecked((int)code), ex.NativeErrorCode());
            SmartCardException.ThrowIfError(0);
        }

        [Fact]
        public void StatusCodeMapperRules()
        {
            // These pairs pin the flag-to-category table behind the card-status routes.
            Assert.Equal(ErrorCategory.HttpCode303_SeeOther, StatusCodeMapper.FromFlags(0x10 | 0x20));
            Assert.Equal(ErrorCategory.HttpCode301_MovedPermanently, StatusCodeMapper.FromFlags(0x100 | 0x20));
            Assert.Equal(ErrorCategory.HttpCode302_Found, StatusCodeMapper.FromFlags(0x22));
            Assert.Equal(ErrorCategory.HttpCode300_MultipleChoices, StatusCodeMapper.FromFlags(0x08));
            Assert.Equal(ErrorCategory.HttpCode201_Created, StatusCodeMapper.FromFlags(0x04));
            Assert.Equal(ErrorCategory.HttpCode0, StatusCodeMapper.FromFlags(0x02));
            Assert.Equal(ErrorCategory.HttpCode202_Accepted, StatusCodeMapper.ToHttpStatus(ErrorCode.SENT));
            // No failure kind maps to HttpCode0, so a caught error is never reported as 0, the
            // value clients read as no error.
            foreach (ErrorCode kind in new[] { ErrorCode.Unknown, ErrorCode.ReaderUnavailable, ErrorCode.RemovedCard, ErrorCode.SharingViolation, ErrorCode.Timeout })
            {
                Assert.NotEqual(ErrorCategory.HttpCode0, StatusCodeMapper.ToHttpStatus(kind));
            }
        }

        [Fact]
        public void ErrorMessageTableHoldsTwoRuns()
        {
            // Valid codes form two runs, 0x80100001 to 0x80100031 and 0x80100065 to 0x80100072.
            // The code just outside each end throws.
            Assert.Equal("6434", ErrorMessageTable.GetMessage(0x80100001));
            Assert.Equal("12024", ErrorMessageTable.GetMessage(0x80100031));
            Assert.Equal("12170", ErrorMessageTable.GetMessage(0x80100065));
            Assert.Equal("13866", ErrorMessageTable.GetMessage(0x80100072));
            Assert.Throws<ArgumentOutOfRangeException>(() => ErrorMessageTable.GetMessage(0x80100032));
            Assert.Throws<ArgumentOutOfRangeException>(() => ErrorMessageTable.GetMessage(0x80100000));
            Assert.Throws<ArgumentOutOfRangeException>(() => ErrorMessageTable.GetMessage(0x80100073));
        }
    }
}
