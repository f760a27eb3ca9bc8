using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using Workers;
using Xunit;

namespace AppSettings.Tests
{
    /// <summary>
    /// Starts the service's API as its console mode does (Worker), over HTTPS on the port that
    /// .ci/https-setup gave a certificate. The httpapi stand-in keeps its entries in Store.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public const string Base = "https://127.0.0.1:22000/proxy10/";
        public static readonly string Store = Path.Combine(Path.GetTempPath(), "httpapi-test-store.txt");
        private readonly Worker worker = new Worker();

        public ServiceFixture()
        {
            File.Delete(Store);
            Environment.SetEnvironmentVariable("HTTPAPI_STUB_STORE", Store);
            worker.Start();
            for (int i = 0; i < 100 && Send(HttpMethod.Options, "sign").StatusCode == 0; i++)
            {
                Thread.Sleep(100);
            }
        }

        public static HttpResponseMessage Send(HttpMethod method, string path, string body = "", string sessionId = null)
        {
            // The test certificate is self-signed and names localhost, not 127.0.0.1.
            using (HttpClient client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true }))
            {
                HttpRequestMessage request = new HttpRequestMessage(method, Base + path);
                if (method != HttpMethod.Options)
                {
                    request.Content = new StringContent(body);
                }

                if (sessionId != null)
                {
                    request.Headers.Add("SessionId", sessionId);
                }

                try
                {
                    HttpResponseMessage response = client.SendAsync(request).Result;
                    response.Content.LoadIntoBufferAsync().Wait();
                    return response;
                }
                catch (AggregateException)
                {
                    return new HttpResponseMessage(0);
                }
            }
        }

        /// <summary>
        /// Posts with curl, a process of its own, from the given copy of its executable.
        /// </summary>
        public static string Curl(string executable, string path, string body)
        {
            using (Process curl = Process.Start(new ProcessStartInfo(executable, $"-sk -o - -w \" %{{http_code}}\" -X POST -d \"{body.Replace("\"", "\\\"")}\" {Base}{path}")
                   { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = curl.StandardOutput.ReadToEnd();
                curl.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            worker.Stop();
            Send(HttpMethod.Options, "sign");
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
