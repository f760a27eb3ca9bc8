/*
 * Loads application settings once, when the class is first used, and hands them out through static
 * getters. Each value comes from appSettings, or from a default when the key is absent. Static
 * fields initialize in textual order, so trustedThumbprints can read allowedThumbprints only
 * because it is declared below it. A non-numeric port setting makes int.Parse throw during
 * initialization, which surfaces as a TypeInitializationException on the first access to any
 * member. The verify mode is kept as text and only parsed when GetVerifyMode is called.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using log4net;
using StringLookup;

namespace AppSettings
{
    public static class AppConfig
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AppConfig));

        private static readonly string allowedThumbprints = GetStringFromConfig("AllowedThumbprints");
        private static readonly string verifyMode = GetStringFromConfig("VerifyMode", "Signature");
        /// <summary>
        /// Splits on ';' without trimming, so "A;B" gives ["A","B"] but "A; B" gives " B", which
        /// never matches. An absent key yields an empty list, so IsTrustedClient returns false for
        /// every thumbprint.
        /// </summary>
        private static readonly List<string> trustedThumbprints = allowedThumbprints?.Split(';').ToList() ?? new List<string>();
        private static readonly string applicationName = GetStringFromConfig("LocalWebProxyUrlGroupId", "74f62aa9-5e78-4888-8c25-16ba8251e6eb");
        private static readonly string certificateSubject = GetStringFromConfig("CertificateSubject");
        /// <summary>
        /// The int.Parse calls here and below accept only whole numbers; "22001" parses, while
        /// "22001a" or an empty value throws.
        /// </summary>
        private static readonly int portStart = int.Parse(GetStringFromConfig("LocalWebProxyStartFromPort", "22001"));
        /// <summary>
        /// The listener prefix is serverScheme://serverHost:serverPort/serverPath/.
        /// </summary>
        private static readonly string serverPath = GetStringFromConfig("LocalWebProxyPath", "proxy10");
        private static readonly string serverHost = GetStringFromConfig("LocalWebProxyHost", "127.0.0.1");
        private static readonly string serverScheme = GetStringFromConfig("LocalWebProxyScheme", ResourceStrings.GetString2(2820));
        private static readonly int serverPort = int.Parse(GetStringFromConfig("LocalWebProxyPort", "22000"));
        private static readonly int portRangeLength = int.Parse(GetStringFromConfig("LocalWebProxyPortRange", "100"));

        public static string GetApplicationName()
        {
            return applicationName;
        }

        public static string GetCertificateSubject()
        {
            return certificateSubject;
        }

        public static int GetPortStart()
        {
            return portStart;
        }

        public static string GetServerPath()
        {
            return serverPath;
        }

        public static string GetServerHost()
        {
            return serverHost;
        }

        public static Verification.AssemblyVerifier.VerifyMode GetVerifyMode()
        {
            try
            {
                // The parse ignores case, so "signature" and "Signature" give the same value; text
                // matching no member name throws.
                return (Verification.AssemblyVerifier.VerifyMode)Enum.Parse(typeof(Verification.AssemblyVerifier.VerifyMode), verifyMode, true);
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown with its original stack, so callers still
                // see the parse failure.
                Logger.Error("CertificateVerifier can only be PublicKey or Thumbprint", ex);
                throw;
            }
        }

        public static string GetServerScheme()
        {
            return serverScheme;
        }

        public static int GetServerPort()
        {
            return serverPort;
        }

        public static int GetPortRangeLength()
        {
            return portRangeLength;
        }

        public static bool IsTrustedClient(string thumbprint)
        {
            // List.Contains compares with ordinal, case-sensitive string equality, so "ab12" does
            // not match "AB12".
            return trustedThumbprints.Contains(thumbprint);
        }

        private static string GetStringFromConfig(string configKey, string defaultValue = null)
        {
            // Only a missing key gets the default; a key present with an empty value returns ""
            // rather than the default.
            return ConfigurationManager.AppSettings.Get(configKey) ?? defaultValue;
        }
    }
}
