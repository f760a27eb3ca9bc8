using System;
using System.Diagnostics;
using System.Linq;
using ApduResponses;
using JsonSerialization;
using ReaderContracts;
using SessionResponses;
using CardStatusContracts;
using Xunit;

namespace SmartCard.Tests
{
    /// <summary>
    /// The card routes against the winscard stand-in's default readers: "Virtual Reader 0" holds a
    /// card that answers with the command's data and 90 00, "Virtual Reader 1" is empty.
    /// </summary>
    [Collection("proxy")]
    public class CardTests
    {
        private static SessionResponse SendApdus(string reader, string commands)
        {
            // The reader name is escaped into the route, since names hold spaces.
            string body = "{\"apducommands\":[" + commands + "],\"session\":\"s1\",\"timeout\":5}";
            return JsonSerializer.FromJson<SessionResponse>(ProxyFixture.Read(ProxyFixture.Method, "2736/" + Uri.EscapeDataString(reader), body));
        }

        [Fact]
        public void ApdusAreAnsweredInOrderWithTheirStatusWords()
        {
            // The 40 bytes become 80 hex digits, and the "28" in front of them is their length
            // byte, 0x28 = 40.
            string longData = string.Concat(Enumerable.Range(0, 40).Select(i => i.ToString("X2")));
            SessionResponse response = SendApdus("Virtual Reader 0",
                "{\"apdu\":\"00A4040003AABBCC\"},{\"apdu\":\"80CA9F7F00\"},{\"apdu\":\"00010203" + "28" + longData + "\"}");

            Assert.False(response.HasError());
            // The 40 data bytes come back through the chained 9F xx replies, joined.
            Assert.Equal(new[] { "AABBCC9000", "9000", longData + "9000" },
                response.ApduResponses.Select(r => ByteConversion.BinaryConverter.BytesToHex(r.GetBytes())));
        }

        [Fact]
        public void CardErrorsReachTheClientAsErrorCodes()
        {
            // An empty reader is watched for two seconds, in case a card comes, before it fails.
            Stopwatch watch = Stopwatch.StartNew();
            SessionResponse empty = SendApdus("Virtual Reader 1", "{\"apdu\":\"00A4040003AABBCC\"}");
            // The range leaves slack on both sides of the two-second wait.
            Assert.InRange(watch.ElapsedMilliseconds, 1500, 10000);
            Assert.True(empty.HasError());
            // On error the client gets no responses at all, not a partial list.
            Assert.Null(empty.ApduResponses);

            SessionResponse unknown = SendApdus("No Such Reader", "{\"apdu\":\"00A4040003AABBCC\"}");
            Assert.True(unknown.HasError());
            // The native code passes through unchanged. CardRuleTests maps 0x80100009 to
            // ReaderUnavailable.
            Assert.Equal(unchecked((int)0x80100009), unknown.ErrorDetail);
        }

        [Fact]
        public void ReadersAreListedWithTheirCardStatus()
        {
            ReaderList list = JsonSerializer.FromJson<ReaderList>(ProxyFixture.Read(ProxyFixture.Method, "2810"));
            Assert.Equal(0, (int)list.ErrorCode);
            // 302 and 303 are categories from FromFlags: the reader holding a card gives 302, and
            // the empty one gives 303.
            Assert.Equal(new[] { "Virtual Reader 0:302", "Virtual Reader 1:303" }, list.Readers.Select(r => r.Name + ":" + r.CardStatus));
        }

        [Fact]
        public void CardStatusOfTheRoutedReader()
        {
            CardStatusRecord present = JsonSerializer.FromJson<CardStatusRecord>(ProxyFixture.Read(ProxyFixture.Method, "2874/Virtual%20Reader%200"));
            Assert.Equal(302, present.CardStatus);

            CardStatusRecord unknown = JsonSerializer.FromJson<CardStatusRecord>(ProxyFixture.Read(ProxyFixture.Method, "2874/Nope"));
            // A nonzero ErrorCode marks the failure, and ErrorDetail holds the native code.
            Assert.NotEqual(0, (int)unknown.ErrorCode);
            Assert.Equal(unchecked((int)0x80100009), unknown.ErrorDetail);
        }
    }
}
