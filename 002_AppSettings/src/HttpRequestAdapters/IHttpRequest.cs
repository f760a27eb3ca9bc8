using System.Collections.Specialized;

namespace HttpRequestAdapters
{
    /// <summary>
    /// Abstraction over an incoming HTTP request, giving access to its headers, body stream, URL
    /// and connection properties.
    /// </summary>
    public interface IHttpRequest
    {
        System.Text.Encoding GetContentEncoding();
        string GetHttpMethod();
        bool IsSecureConnection();
        NameValueCollection GetHeaders();
        string GetRawUrl();
        System.IO.Stream GetInputStream();
        bool IsAuthenticated();
        bool IsLocal();
        System.Uri GetUrl();
        bool HasEntityBody();
    }
}
