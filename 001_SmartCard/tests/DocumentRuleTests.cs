using System;
using System.Linq;
using Documents;
using QueryRoutes;
using Xunit;

namespace SmartCard.Tests
{
    public class DocumentRuleTests
    {
        [Fact]
        public void QueryParametersParse()
        {
            QueryFactory factory = new QueryFactory();
            // Under the stand-in the marker is "5314" and the separators "5320" and "5326"; the
            // text is cut after the first '?' only where the marker is there.
            factory.LoadParameters("5314?a532615320b");
            Assert.Equal("1", factory.GetParameter("a"));
            // A name that is present with no value gives an empty string, and an absent name gives
            // null.
            Assert.Equal(string.Empty, factory.GetParameter("b"));
            Assert.Null(factory.GetParameter("c"));

            // Without the marker, the '?' stays part of the first name.
            factory.LoadParameters("?a53261");
            Assert.Equal("1", factory.GetParameter("?a"));
            // A repeated name keeps its last value.
            factory.LoadParameters("a532615320a53262");
            Assert.Equal("2", factory.GetParameter("a"));
        }

        [Theory]
        [InlineData("AES", "000102030405060708090A0B0C0D0E0F")]
        [InlineData("3DES", "000102030405060708090A0B0C0D0E0F1011121314151617")]
        public void SecureDocumentRoundTrip(string algorithm, string key)
        {
            byte[] data = Enumerable.Range(0, 50).Select(i => (byte)(i * 7)).ToArray();
            SecureDocument document = new SecureDocument();
            document.InitializeCipher(key, algorithm);
            // The clone keeps data as the expected value, whatever StoreEncrypted does with its
            // argument.
            document.StoreEncrypted((byte[])data.Clone(), "text/plain");
            // The file's leading bytes differ from the plaintext, so the content is not written as
            // is.
            Assert.NotEqual(data, System.IO.File.ReadAllBytes(document.GetTempFilePath()).Take(data.Length).ToArray());

            document.LoadFromTempFile();
            Assert.Equal(data, document.GetPayload());
            Assert.Equal("text/plain", document.GetContentType());
            // The test removes the temp file itself.
            System.IO.File.Delete(document.GetTempFilePath());
        }
    }
}
