using System.Linq;
using System.Net.Http;
using Xunit;

namespace SmartCard.Tests
{
    [Collection("proxy")]
    public class FrontErrorTests
    {
        [Fact]
        public void PortRouteAnswersVersionAndServedPort()
        {
            Assert.Equal("{\"version\":\"1.0.0.0\",\"port\":22431}", ProxyFixture.Read(ProxyFixture.Method, "2844"));
        }

        [Fact]
        public void OriginsAreEchoedOrRefused()
        {
            Assert.Equal(ProxyFixture.AllowedOrigin, ProxyFixture.Send(ProxyFixture.Method, "2910").Result.Headers.GetValues("2534").Single());
            // The known origins are those that start with string 2676 and end with string 2710.
            Assert.Equal("2676a2710", ProxyFixture.Send(ProxyFixture.Method, "2910", origin: "2676a2710").Result.Headers.GetValues("2534").Single());
            // Without an origin header the referer's scheme and authority are taken.
            HttpResponseMessage referred = ProxyFixture.Send(ProxyFixture.Method, "2910", origin: ProxyFixture.AllowedOrigin + "/page?q=1", originHeader: "2592").Result;
            Assert.Equal(ProxyFixture.AllowedOrigin, referred.Headers.GetValues("2534").Single());

            Assert.Equal(403, (int)ProxyFixture.Send(ProxyFixture.Method, "2910", origin: "http://elsewhere.example").Result.StatusCode);
            Assert.Equal(403, (int)ProxyFixture.Send(ProxyFixture.Method, "2910", origin: null).Result.StatusCode);
        }

        [Theory]
        [InlineData("3424", "9999", null, 400)] // unknown route
        [InlineData("3424", "../other/2910", null, 400)] // wrong second segment
        [InlineData("3424", "2736", "{}", 400)] // secure route without its route value
        [InlineData("GET", "2910", null, 400)] // a method the factory doesn't match
        [InlineData("3424", "2890", null, 400)] // cacheable route without a body
        [InlineData("3424", "2890", "{not json", 400)] // a body that doesn't parse
        [InlineData("3424", "2826", "{\"sessionref\":\"1\"}", 500)] // a handler that fails
        public void RequestErrorsAndTheListenerKeepsServing(string method, string route, string body, int status)
        {
            Assert.Equal(status, (int)ProxyFixture.Send(method, route, body).Result.StatusCode);
            Assert.Equal(200, (int)ProxyFixture.Send(ProxyFixture.Method, "2910").Result.StatusCode);
        }
    }
}
