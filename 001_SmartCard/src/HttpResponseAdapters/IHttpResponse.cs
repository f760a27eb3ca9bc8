using System.IO;

namespace HttpResponseAdapters
{
    /// <summary>
    /// The reply to one request: headers, status code and body stream.
    /// </summary>
    public interface IHttpResponse
    {
        void AddResponseHeader(string name, string value);

        void SetStatusCode(int statusCode);

        Stream OutputStream();
    }
}
