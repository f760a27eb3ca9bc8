using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using ByteConversion;
using DataReferences;
using DocumentContents;
using DocumentFaults;
using JsonSerialization;
using SessionContracts;
using SessionFaults;
using RequestHandlers;
using Xunit;

namespace SmartCard.Tests
{
    [Collection("proxy")]
    public class DocumentTests
    {
        /// <summary>
        /// The content is 100 bytes, 0 to 99, which is not a whole number of 16-byte blocks.
        /// </summary>
        private static readonly byte[] Content = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();

        private static string Store()
        {
            // The document travels as hex, 200 digits for 100 bytes.
            string body = "{\"document\":\"" + BinaryConverter.BytesToHex(Content) + "\",\"contenttype\":\"application/pdf\"}";
            return JsonSerializer.FromJson<SessionRecord>(ProxyFixture.Read(ProxyFixture.Method, "2890", body)).SessionRef;
        }

        [Fact]
        public void StoredDocumentIsKeptEncryptedAndFetchedBack()
        {
            string sessionRef = Store();
            byte[] file = File.ReadAllBytes(RequestHandler.SessionStore.GetDocument(sessionRef).GetTempFilePath());
            // Only the first 100 bytes are compared, since the file may be longer.
            Assert.NotEqual(Content, file.Take(Content.Length).ToArray());

            DocumentContent fetched = JsonSerializer.FromJson<DocumentContent>(ProxyFixture.Read(ProxyFixture.Method, "2826", "{\"sessionref\":\"" + sessionRef + "\"}"));
            Assert.Equal("application/pdf", fetched.ContentType);
            Assert.Equal(Content, fetched.Content);
        }

        [Theory]
        [InlineData("SHA1")]
        [InlineData("SHA")]
        [InlineData("SHA-256")]
        [InlineData("SHA384")]
        [InlineData("sha512")]
        public void StoredDocumentIsHashed(string algorithm)
        {
            string sessionRef = Store();
            DocumentHashFault reply = JsonSerializer.FromJson<DocumentHashFault>(ProxyFixture.Read(ProxyFixture.Method, "2770", "{\"hashalg\":\"" + algorithm + "\",\"sessionref\":\"" + sessionRef + "\"}"));
            // The expected hash uses the name with '-' removed and upper-cased, so "SHA-256" and
            // "sha512" are accepted. "SHA" is a framework name for SHA1.
            Assert.Equal(HashAlgorithm.Create(algorithm.Replace("-", string.Empty).ToUpper()).ComputeHash(Content), reply.GetDocumentHashBytes());
        }

        [Fact]
        public void HashOfAnUnknownAlgorithmOrDocument()
        {
            DocumentHashFault unknownAlgorithm = JsonSerializer.FromJson<DocumentHashFault>(ProxyFixture.Read(ProxyFixture.Method, "2770", "{\"hashalg\":\"MD5\",\"sessionref\":\"" + Store() + "\"}"));
            // An unsupported algorithm is not an error: the reply has category 0 and no hash.
            Assert.Equal(0, (int)unknownAlgorithm.Category);
            Assert.Null(unknownAlgorithm.GetDocumentHashBytes());

            // "1" names no stored document, so the reply carries a nonzero category and a message.
            DocumentHashFault unknownDocument = JsonSerializer.FromJson<DocumentHashFault>(ProxyFixture.Read(ProxyFixture.Method, "2770", "{\"hashalg\":\"SHA1\",\"sessionref\":\"1\"}"));
            Assert.NotEqual(0, (int)unknownDocument.Category);
            Assert.NotNull(unknownDocument.Message);
        }

        [Fact]
        public void DocumentFromAUrlIsDecryptedStoredAndHashed()
        {
            byte[] key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            byte[] served;
            using (Aes aes = Aes.Create())
            {
                // 16 zero bytes plus 100 content bytes make 116, which PKCS7 padding rounds up to
                // 128 encrypted bytes.
                aes.Key = key;
                // The first block is dropped after decryption, so it carries no content.
                served = aes.CreateEncryptor().TransformFinalBlock(new byte[16].Concat(Content).ToArray(), 0, 16 + Content.Length);
            }

            using (HttpListener listener = new HttpListener())
            {
                // This port is separate from the proxy's 22431 and serves the one document
                // request.
                listener.Prefixes.Add("http://127.0.0.1:22432/doc/");
                listener.Start();
                string soapAction = null;
                // The thread answers exactly one request and records its SOAPAction header.
                Thread server = new Thread(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    soapAction = context.Request.Headers["SOAPAction"];
                    context.Response.ContentType = "application/pdf";
                    context.Response.OutputStream.Write(served, 0, served.Length);
                    context.Response.Close();
                });
                server.Start();

                string body = "{\"url\":\"http://127.0.0.1:22432/doc/a.pdf\",\"hashalg\":\"SHA256\",\"keyalg\":\"AES\",\"key\":\"" + BinaryConverter.BytesToHex(key) + "\",\"cookie\":\"c1\"}";
                SessionFault reply = JsonSerializer.FromJson<SessionFault>(ProxyFixture.Read(ProxyFixture.Method, "2794", body));
                // Join ensures soapAction has been written before it is checked.
                server.Join();

                Assert.Equal("c1", soapAction);
                Assert.Equal(SHA256.Create().ComputeHash(Content), reply.GetDocumentHashBytes());
                DocumentContent fetched = JsonSerializer.FromJson<DocumentContent>(ProxyFixture.Read(ProxyFixture.Method, "2826", "{\"sessionref\":\"" + reply.SessionRef + "\"}"));
                Assert.Equal(Content, fetched.Content);
                Assert.Equal("application/pdf", fetched.ContentType);
            }
        }

        [Fact]
        public void DeletedDocumentAndItsFileAreGone()
        {
            string sessionRef = Store();
            string path = RequestHandler.SessionStore.GetDocument(sessionRef).GetTempFilePath();
            for (int i = 0; i < 2; i++)
            {
                // A second delete of the same reference still answers 200 with an empty body.
                Assert.Equal(string.Empty, ProxyFixture.Read(ProxyFixture.Method, "2748", "{\"sessionref\":\"" + sessionRef + "\"}"));
            }

            Assert.False(RequestHandler.SessionStore.ContainsDocument(sessionRef));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void QueryAnswersTheDocumentForItsSessionRef()
        {
            // Under the stand-in the query's separators are "5320" (between pairs) and "5326"
            // (name from value), and no "5314" marker is there to drop the leading '?'.
            string query = "?x5326y5320sessionref5326" + Store() + "5320ref53267";
            // The query's first pair, x and y, plays no part; ref 7 comes back as Index.
            DataReference reply = JsonSerializer.FromJson<DataReference>(ProxyFixture.Read("5304", "2856" + query));
            Assert.Equal(7, reply.Index);
            Assert.Equal(Content, reply.GetDataBytes());
        }

        [Fact]
        public void ExpiredDocumentsAreRemovedWithTheirFiles()
        {
            string sessionRef = Store();
            string path = RequestHandler.SessionStore.GetDocument(sessionRef).GetTempFilePath();
            // A cutoff an hour back keeps the new document, while one a second ahead removes it
            // and its file.
            RequestHandler.SessionStore.RemoveExpired(DateTime.Now.AddHours(-1));
            Assert.True(RequestHandler.SessionStore.ContainsDocument(sessionRef));

            RequestHandler.SessionStore.RemoveExpired(DateTime.Now.AddSeconds(1));
            Assert.False(RequestHandler.SessionStore.ContainsDocument(sessionRef));
            Assert.False(File.Exists(path));

            // The store's own sweep, every MessageErrorCheckIntervalInSeconds, removes a document
            // left alone for DocumentLifeTime (the test App.config: one and two seconds).
            string idle = Store();
            // 50 waits of 100 ms allow up to 5 s, more than the one and two seconds configured.
            for (int i = 0; i < 50 && RequestHandler.SessionStore.ContainsDocument(idle); i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(RequestHandler.SessionStore.ContainsDocument(idle));
        }
    }
}
