using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Xunit;

namespace AppSettings.Tests
{
    /// <summary>
    /// The "service" collection runs these tests one at a time, since they share ServiceFixture and
    /// its store file.
    /// </summary>
    [Collection("service")]
    public class ApiServerTests
    {
        [Fact]
        public void PreflightOnSignAnswers204WithCorsHeaders()
        {
            HttpResponseMessage response = ServiceFixture.Send(HttpMethod.Options, "sign");
            Assert.Equal(204, (int)response.StatusCode);
            Assert.Equal("POST", response.Content.Headers.Allow.Single());
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        [Fact]
        public void ActivateReservesAPortSignAnswersItAndExitedCallersArePruned()
        {
            HttpResponseMessage before = ServiceFixture.Send(HttpMethod.Post, "sign", sessionId: "s-1");
            // Before any activation, sign answers 400 and still echoes the SessionId header.
            Assert.Equal(400, (int)before.StatusCode);
            Assert.Equal("s-1", before.Headers.GetValues("SessionId").Single());

            // curl activates and exits; its binding and reservation stay until the next lookup.
            string curl = ServiceFixture.Curl("/usr/bin/curl", "activate", "{\"version\":\"9.9\"}");
            // Curl returns the body followed by the status code.
            Assert.EndsWith(" 200", curl);
            // The port sits between the first ':' and the next '}', e.g. {"port":22005} gives
            // "22005".
            int curlPort = int.Parse(curl.Split(':', '}')[1]);
            Assert.InRange(curlPort, 22001, 22100);
            Assert.Contains($"ssl 127.0.0.1:{curlPort} ", File.ReadAllText(ServiceFixture.Store));
            Assert.Contains("urlacl ", File.ReadAllText(ServiceFixture.Store));

            // With curl's port held, this process's activation prunes curl's session and gets another.
            TcpListener held = new TcpListener(IPAddress.Loopback, curlPort);
            // Holding curl's port makes it unusable, so the next activation has to pick another
            // one.
            held.Start();
            try
            {
                string activated = ServiceFixture.Send(HttpMethod.Post, "activate", "{\"version\":\"1.2.3\"}").Content.ReadAsStringAsync().Result;
                int port = int.Parse(activated.Split(':', '}')[1]);
                Assert.NotEqual(curlPort, port);
                string store = File.ReadAllText(ServiceFixture.Store);
                Assert.DoesNotContain($"ssl 127.0.0.1:{curlPort} ", store);
                Assert.Contains($"ssl 127.0.0.1:{port} ", store);

                // A second activation from the same process returns the same answer.
                Assert.Equal(activated, ServiceFixture.Send(HttpMethod.Post, "activate", "{\"version\":\"1.2.3\"}").Content.ReadAsStringAsync().Result);

                HttpResponseMessage signed = ServiceFixture.Send(HttpMethod.Post, "sign", sessionId: "s-2");
                Assert.Equal(200, (int)signed.StatusCode);
                Assert.Equal("s-2", signed.Headers.GetValues("SessionId").Single());
                // Sign reports the reserved port as "certificate" and the activated version as
                // "commonname".
                Assert.Equal($"{{\"certificate\":{port},\"commonname\":\"1.2.3\"}}", signed.Content.ReadAsStringAsync().Result);
            }
            finally
            {
                held.Stop();
            }
        }

        [Fact]
        public void RequestErrorsAndTheListenerKeepsServing()
        {
            // A path that climbs out of the base is refused.
            Assert.Equal(400, (int)ServiceFixture.Send(HttpMethod.Post, "../PROXY10/sign").StatusCode);
            Assert.Equal(400, (int)ServiceFixture.Send(HttpMethod.Put, "activate").StatusCode);
            Assert.Equal(400, (int)ServiceFixture.Send(HttpMethod.Post, "nope").StatusCode);

            // A caller outside the service's folder fails Directory verification.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "unverified-caller")).FullName;
            File.Copy("/usr/bin/curl", Path.Combine(folder, "curl"), true);
            Assert.EndsWith(" 500", ServiceFixture.Curl(Path.Combine(folder, "curl"), "activate", "{\"version\":\"1\"}"));

            // A POST with no length: the listener answers 411 itself and closes the response.
            using (Process post = Process.Start(new ProcessStartInfo("curl", "-sk -o /dev/null -X POST " + ServiceFixture.Base + "activate") { UseShellExecute = false }))
            {
                post.WaitForExit();
            }

            // A final preflight proves the listener still serves after all the failed requests.
            Assert.Equal(204, (int)ServiceFixture.Send(HttpMethod.Options, "sign").StatusCode);
        }
    }
}
