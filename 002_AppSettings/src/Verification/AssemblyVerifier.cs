/*
 * Checks a file path in one of three modes. None accepts any file. Directory requires the file to
 * sit directly in the running executable's folder. Signature requires a signing certificate whose
 * subject matches the signer, a chain that builds and a zero result from WinTrust.VerifyFile.
 * Passing thumbprints and signer-plus-hash keys live in static lists shared by all instances. Any
 * failure throws AssemblyVerificationException.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System;

namespace Verification
{
    public class AssemblyVerifier
    {
        public enum VerifyMode
        {
            None,
            Directory,
            Signature
        }

        private static readonly string s_baseDirectory;

        private static readonly List<string> s_trustedThumbprints;

        private static readonly List<string> s_verifiedHashes;

        private readonly string m_path;

        private readonly string m_signer;

        private readonly VerifyMode m_mode;

        internal AssemblyVerifier(string path, VerifyMode mode, string signer)
        {
            m_mode = mode;
            // Lowercasing here, together with lowercasing the base directory, makes the Directory
            // comparison case-insensitive.
            m_path = path.ToLower();
            m_signer = signer;
        }

        internal void Verify()
        {
            VerifyCore(onlineRevocation: false);
        }

        internal void VerifyCore(bool onlineRevocation)
        {
            switch (m_mode)
            {
                default:
                    return;
                case VerifyMode.None:
                    return;
                case VerifyMode.Directory:
                    // Only the immediate parent folder is compared. With base c:\app, the path
                    // c:\app\x.dll passes and c:\app\lib\x.dll throws.
                    if (!s_baseDirectory.ToLower().Equals(Path.GetDirectoryName(m_path)))
                    {
                        throw new AssemblyVerificationException(StringLookup.ResourceStrings.GetString2(468) + m_path + StringLookup.ResourceStrings.GetString2(542));
                    }

                    return;
                case VerifyMode.Signature:
                    // Files whose SHA-256 already passed for this signer are skipped, so the
                    // certificate and signature check runs once per content and signer, even
                    // under a new path.
                    string hash = m_signer + ComputeFileHash();
                    if (s_verifiedHashes.Contains(hash))
                    {
                        return;
                    }

                    // The key is added only after VerifySignature returns without throwing, so a
                    // file that fails is checked again on the next call.
                    VerifySignature(onlineRevocation);
                    s_verifiedHashes.Add(hash);
                    return;
            }
        }

        private string ComputeFileHash()
        {
            using (FileStream stream = File.OpenRead(m_path))
            {
                // The using block closes the file before the hex string is returned.
                return ByteConversion.BinaryConverter.BytesToHex(new SHA256Managed().ComputeHash(stream));
            }
        }

        private void VerifyCertificate(bool onlineRevocation)
        {
            X509Certificate certificate;
            try
            {
                certificate = X509Certificate.CreateFromSignedFile(m_path);
            }
            catch (Exception ex)
            {
                // Any failure to read a signing certificate, such as an unsigned file, is rethrown
                // with the path and the original exception as inner.
                throw new AssemblyVerificationException(StringLookup.ResourceStrings.GetString2(548) + m_path, ex);
            }

            X509Certificate2 certificate2 = new X509Certificate2(certificate);
            // The whole subject, as a parsed name, has to be the signer's.
            if (!certificate2.SubjectName.Name.Equals(new X500DistinguishedName(m_signer).Name))
            {
                throw new AssemblyVerificationException(StringLookup.ResourceStrings.GetString2(622) + certificate2.Subject + StringLookup.ResourceStrings.GetString2(542));
            }

            // A thumbprint that already passed skips the chain check.
            if (s_trustedThumbprints.Contains(certificate2.Thumbprint))
            {
                return;
            }

            // Revocation is checked for the end certificate only, online only when the caller
            // asks. NoFlag means no chain error is tolerated.
            X509Chain chain = new X509Chain
            {
                ChainPolicy =
                {
                    RevocationMode = (onlineRevocation ? X509RevocationMode.Online : X509RevocationMode.Offline),
                    RevocationFlag = X509RevocationFlag.EndCertificateOnly,
                    VerificationFlags = X509VerificationFlags.NoFlag
                }
            };
            if (!chain.Build(certificate2))
            {
                // Only the first chain status entry goes into the message.
                throw new AssemblyVerificationException(StringLookup.ResourceStrings.GetString2(702) + chain.ChainStatus[0].StatusInformation);
            }

            // The thumbprint is cached only after a successful build.
            s_trustedThumbprints.Add(certificate2.Thumbprint);
        }

        private void VerifySignature(bool onlineRevocation)
        {
            // Subject and chain are checked first. Any nonzero WinTrust result is then reported
            // together with the path.
            VerifyCertificate(onlineRevocation);
            uint result = WinTrust.VerifyFile(m_path);
            if (result != 0)
            {
                throw new AssemblyVerificationException(string.Format(StringLookup.ResourceStrings.GetString2(808), m_path, result));
            }
        }

        static AssemblyVerifier()
        {
            // Fixed once per process as the folder of the host's main module.
            s_baseDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            s_trustedThumbprints = new List<string>();
            s_verifiedHashes = new List<string>();
        }
    }
}
