/*
 * Looks up a certificate by thumbprint in one Windows certificate store and returns the first
 * match, throwing CertificateNotFoundException when the search finds none.
 */
using System.Security.Cryptography.X509Certificates;

namespace CertificateLookup
{
    internal static class CertificateFinder
    {
        internal static X509Certificate2 FindCertificate(string thumbprint, StoreLocation location, StoreName name)
        {
            X509Store store = new X509Store(name, location);
            // OpenExistingOnly makes Open throw rather than create a store that does not exist,
            // and MaxAllowed asks for the highest access permitted.
            store.Open(OpenFlags.MaxAllowed | OpenFlags.OpenExistingOnly);
            X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, true);
            if (certificates == null || certificates.Count == 0)
            {
                throw new CertificateNotFoundException();
            }

            return certificates[0];
        }
    }
}
