using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace SmartCard.Tests
{
    /// <summary>
    /// Starts the proxy once, through its own entry point, on the port the test App.config sets.
    /// Routes, methods and header names are the hidden-string stand-in's decimal ids.
    /// </summary>
    public sealed class ProxyFixture
    {
        public const string Base = "http://127.0.0.1:22431/proxy10/";
        public const string Method = "3424";
        public const string OriginHeader = "2518";
        public const string AllowedOrigin = "http://localhost:8080";

        public ProxyFixture()
        {
            // Main runs on a background thread, so it does not keep the test process alive after
            // the tests end.
            Thread server = new Thread(() => typeof(HttpHosting.HttpServer).Assembly.EntryPoint.Invoke(null, new object[0])) { IsBackground = true };
            server.Start();
            // This polls up to 100 times at 100 ms, 10 s in all, until anything answers. Status 0
            // means no connection yet.
            for (int i = 0; i < 100 && Send(Method, "2910").Result.StatusCode == 0; i++)
            {
                Thread.Sleep(100);
            }
        }

        public static async Task<HttpResponseMessage> Send(string method, string route, string body = null, string origin = AllowedOrigin, string originHeader = OriginHeader)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), Base + route);
                if (origin != null)
                {
                    request.Headers.TryAddWithoutValidation(originHeader, origin);
                }

                if (body != null)
                {
                    request.Content = new StringContent(body);
                }

                try
                {
                    HttpResponseMessage response = await client.SendAsync(request);
                    // Buffering lets the content be read after the client is disposed.
                    await response.Content.LoadIntoBufferAsync();
                    return response;
                }
                catch (HttpRequestException)
                {
                    // A refused connection becomes status 0 instead of an exception.
                    return new HttpResponseMessage(0);
                }
            }
        }

        public static string Read(string method, string route, string body = null)
        {
            HttpResponseMessage response = Send(method, route, body).Result;
            // Every Read expects 200, so any other status fails the test here.
            Assert.Equal(200, (int)response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }
    }

    /// <summary>
    /// One fixture is shared by every class in the "proxy" collection, and xUnit runs those classes
    /// one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("proxy")]
    public class ProxyCollection : ICollectionFixture<ProxyFixture>
    {
    }
}
