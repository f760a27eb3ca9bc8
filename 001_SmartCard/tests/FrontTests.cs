using System.Linq;
using System.Net.Http;
using Xunit;

namespace SmartCard.Tests
{
    [Collection("proxy")]
    public class FrontTests
    {
        [Fact]
        public void VersionRouteAnswersTheAssemblyVersion()
        {
            // The version is the AssemblyVersion set in AssemblyInfo.
            Assert.Equal("{\"version\":\"1.0.0.0\"}", ProxyFixture.Read(ProxyFixture.Method, "2910"));
        }

        [Fact]
        public void PreflightAnswers204WithAllowAndOriginHeaders()
        {
            // A preflight gets 204, with the allowed origin echoed and the allowed method listed.
            HttpResponseMessage response = ProxyFixture.Send("3092", "2910").Result;
            Assert.Equal(204, (int)response.StatusCode);
            Assert.Equal(ProxyFixture.AllowedOrigin, response.Headers.GetValues("2534").Single());
            Assert.Equal(ProxyFixture.Method, response.Headers.GetValues("3110").Single());
            Assert.Equal("1050", response.Headers.GetValues("3170").Single());
        }
    }
}
