using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace HttpRequestAdapters
{
    /// <summary>
    /// Each member forwards to the wrapped HttpListenerRequest with no change; nulls and defaults
    /// pass straight through.
    /// </summary>
    public class HttpRequestWrapper : IHttpRequest
    {
        private readonly HttpListenerRequest request;

        public HttpRequestWrapper(HttpListenerRequest request)
        {
            this.request = request;
        }

        public Encoding GetContentEncoding() => request.ContentEncoding;

        public string GetHttpMethod() => request.HttpMethod;

        public bool IsSecureConnection() => request.IsSecureConnection;

        public NameValueCollection GetHeaders() => request.Headers;

        public string GetRawUrl() => request.RawUrl;

        /// <summary>
        /// This is the listener's own request stream, not a copy, so the body can be read only
        /// once.
        /// </summary>
        public Stream GetInputStream() => request.InputStream;

        public bool IsAuthenticated() => request.IsAuthenticated;

        public bool IsLocal() => request.IsLocal;

        public Uri GetUrl() => request.Url;

        public bool HasEntityBody() => request.HasEntityBody;
    }
}
