using System;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using BouncyCastleName = Org.BouncyCastle.Asn1.X509.X509Name;

namespace AppSettings.Tests
{
    internal static class TestCertificates
    {
        /// <summary>
        /// A self-signed certificate with the subject, added to the store.
        /// </summary>
        public static X509Certificate2 AddTo(StoreLocation location, string subject)
        {
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            // A 1024-bit key keeps generation quick.
            keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new SecureRandom(), 1024));
            var pair = keys.GenerateKeyPair();
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSubjectDN(new BouncyCastleName(subject));
            generator.SetIssuerDN(new BouncyCastleName(subject));
            // The serial comes from clock ticks, so certificates made at different moments differ.
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            // Valid from a day before to a day after now, so it is in date whenever the test runs.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(pair.Public);
            generator.SetSignatureAlgorithm("SHA256WITHRSA");
            // Only the DER encoding is kept, so the returned certificate has no private key.
            X509Certificate2 certificate = new X509Certificate2(generator.Generate(pair.Private).GetEncoded());
            X509Store store = new X509Store(StoreName.My, location);
            // ReadWrite is needed to add; the certificate always goes to the My store.
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
            return certificate;
        }
    }
}
