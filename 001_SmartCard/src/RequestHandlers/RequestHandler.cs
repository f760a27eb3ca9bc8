using System.IO;
using System.Runtime.Serialization;
using System.Text;
using ApduTransport;
using BaseContracts;
using Caching;
using CardQuery;
using EmptyContracts;
using HttpResponseAdapters;
using JsonSerialization;
using RequestRouting;
using HttpRequestAdapters;

namespace RequestHandlers
{
    /// <summary>
    /// Base of every route's handler. ReadRequest parses the body into a record; WriteResponse
    /// processes that record and writes the result as JSON (a null result writes no body).
    /// </summary>
    public abstract class RequestHandler
    {
        /// <summary>
        /// The card path every APDU batch goes through.
        /// </summary>
        public static readonly ApduProcessor Connection = new ReaderCardQuery();

        /// <summary>
        /// The stored documents, shared by every handler.
        /// </summary>
        public static readonly DocumentStore SessionStore = new DocumentStore();

        private EmptyRecord record;

        public void ReadRequest(IHttpRequest request)
        {
            using (MemoryStream body = new MemoryStream())
            {
                request.GetInputStream().CopyTo(body);
                try
                {
                    record = Parse(body.ToArray(), request.GetContentEncoding());
                }
                catch (SerializationException ex)
                {
                    throw new InvalidInputException(ex);
                }
            }
        }

        public void WriteResponse(IHttpResponse response)
        {
            RootRecord result = Process(record);
            if (result == null)
            {
                return;
            }

            byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.ToJson(result));
            response.AddResponseHeader("Content-Type", "application/json; charset=utf-8");
            response.OutputStream().Write(body, 0, body.Length);
        }

        protected abstract EmptyRecord Parse(byte[] body, Encoding encoding);

        protected abstract RootRecord Process(EmptyRecord record);
    }
}
