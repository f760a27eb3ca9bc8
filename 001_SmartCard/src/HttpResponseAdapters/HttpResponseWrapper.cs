using System.IO;
using System.Net;

namespace HttpResponseAdapters
{
    public class HttpResponseWrapper : IHttpResponse
    {
        private readonly HttpListenerResponse response;

        public HttpResponseWrapper(HttpListenerResponse response)
        {
            this.response = response;
        }

        /// <summary>
        /// Headers and status must be set before the first write to OutputStream, since
        /// HttpListener sends them at that point.
        /// </summary>
        public void AddResponseHeader(string name, string value)
        {
            response.AddHeader(name, value);
        }

        public void SetStatusCode(int statusCode)
        {
            response.StatusCode = statusCode;
        }

        public Stream OutputStream()
        {
            return response.OutputStream;
        }
    }
}
