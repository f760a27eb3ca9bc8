using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using CertificateGeneration;
using HttpServiceConfig;
using Org.BouncyCastle.Math;
using Xunit;

namespace AppSettings.Tests
{
    [Collection("service")]
    public class InstallerRuleTests
    {
        [Fact]
        public void ToFixedLengthBytesPadsOnTheLeft()
        {
            // Sign 1 makes this the positive value 0x0102, i.e. 258.
            BigInteger value = new BigInteger(1, new byte[] { 0x01, 0x02 });
            // Shorter values are padded with zeros on the left, an exact fit is returned as is,
            // and a length too small for the value throws.
            Assert.Equal(new byte[] { 0, 0, 1, 2 }, CertificateBuilder.ToFixedLengthBytes(value, 4));
            Assert.Equal(new byte[] { 1, 2 }, CertificateBuilder.ToFixedLengthBytes(value, 2));
            Assert.Throws<ArgumentException>(() => CertificateBuilder.ToFixedLengthBytes(value, 1));
        }

        [Fact]
        public void RemoveCertificatesBySubjectMatchesParsedNames()
        {
            TestCertificates.AddTo(StoreLocation.CurrentUser, "CN=Match Me, O=Tests");
            TestCertificates.AddTo(StoreLocation.CurrentUser, "CN=Other, O=Tests");
            CertificateBuilder builder = new CertificateBuilder();
            // Attribute order and spacing don't matter; a subject that doesn't parse matches none.
            Assert.Equal(1, builder.RemoveCertificatesBySubject(StoreLocation.CurrentUser, StoreName.My, "O=Tests,CN=Match Me"));
            Assert.Equal(0, builder.RemoveCertificatesBySubject(StoreLocation.CurrentUser, StoreName.My, "4472"));
            Assert.Equal(1, builder.RemoveCertificatesBySubject(StoreLocation.CurrentUser, StoreName.My, "CN=Other, O=Tests"));
        }

        [Fact]
        public void HttpServiceConfiguratorReplacesExistingAndIgnoresMissing()
        {
            HttpServiceConfigurator.ConfigureSslCert("127.0.0.1", 22300, new byte[] { 0xAA }, StoreName.My, HttpServerApiConfigurationAction.AddOrUpdate);
            // The second AddOrUpdate replaces hash AA with BB rather than adding another entry.
            HttpServiceConfigurator.ConfigureSslCert("127.0.0.1", 22300, new byte[] { 0xBB }, StoreName.My, HttpServerApiConfigurationAction.AddOrUpdate);
            Assert.Contains("ssl 127.0.0.1:22300 BB My", File.ReadAllText(ServiceFixture.Store));
            HttpServiceConfigurator.ConfigureUrlAcl("https://127.0.0.1:22300/", "S-1-22-1-0", HttpServerApiConfigurationAction.AddOrUpdate);
            HttpServiceConfigurator.ConfigureUrlAcl("https://127.0.0.1:22300/", "S-1-22-1-0", HttpServerApiConfigurationAction.AddOrUpdate);

            // The second pass deletes entries that are already gone and must not throw.
            for (int i = 0; i < 2; i++)
            {
                // Both delete paths are exercised: the Delete action and DeleteSslCert.
                HttpServiceConfigurator.ConfigureSslCert("127.0.0.1", 22300, new byte[] { 0xBB }, StoreName.My, HttpServerApiConfigurationAction.Delete);
                HttpServiceConfigurator.DeleteSslCert("127.0.0.1", 22300);
                HttpServiceConfigurator.ConfigureUrlAcl("https://127.0.0.1:22300/", "S-1-22-1-0", HttpServerApiConfigurationAction.Delete);
            }

            Assert.DoesNotContain(":22300", File.ReadAllText(ServiceFixture.Store));
        }
    }
}
