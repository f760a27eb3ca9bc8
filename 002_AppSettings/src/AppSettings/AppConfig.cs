using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using log4net;
using StringLookup;

namespace AppSettings
{
    /// <summary>
    /// All settings are read once, during static initialization, so changes to the config file need
    /// a process restart.
    /// </summary>
    public static class AppConfig
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AppConfig));

        private static readonly string allowedThumbprints = GetStringFromConfig("AllowedThumbprints");
        private static readonly string verifyMode = GetStringFromConfig("VerifyMode", "PublicKey");
        /// <summary>
        /// Thumbprints are split on ';' without trimming, so spaces become part of an entry. When
        /// the key is missing, the list is empty and no thumbprint is trusted.
        /// </summary>
        private static readonly List<string> trustedThumbprints = allowedThumbprints?.Split(';').ToList() ?? new List<string>();
        private static readonly string applicationName = GetStringFromConfig("LocalWebProxyUrlGroupId", "74f62aa9-5e78-4888-8c25-16ba8251e6eb");
        private static readonly string certificateSubject = GetStringFromConfig("LocalWebProxyUrl", "https://127.0.0.1:22001/proxy10/");
        /// <summary>
        /// int.Parse throws inside the static initializer on a non-numeric value, so the first use
        /// of AppConfig fails with TypeInitializationException.
        /// </summary>
        private static readonly int portStart = int.Parse(GetStringFromConfig("LocalWebProxyStartFromPort", "22001"));
        /// <summary>
        /// The config key names do not match the getters that read them. For example, GetServerPath
        /// returns the AuthenticationServiceAccessCertificate value.
        /// </summary>
        private static readonly string serverPath = GetStringFromConfig("AuthenticationServiceAccessCertificate", "BPClientWebAccess.pfx");
        private static readonly string serverHost = GetStringFromConfig("SecurityOfficerPin", ResourceStrings.GetString2(2820));
        /// <summary>
        /// Used by ApiServer as the listener port.
        /// </summary>
        private static readonly int retryCount = int.Parse(GetStringFromConfig("MaxNumberOfRestartPortAttempts", "100"));
        /// <summary>
        /// Used by ApiServer as a port-range length.
        /// </summary>
        private static readonly int portRangeLength = int.Parse(GetStringFromConfig("NumberOfMillisBetweenRestartPortAttempts", "100"));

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
                // Parsing is case-insensitive. An unknown value is logged and rethrown on every
                // call.
                return (Verification.AssemblyVerifier.VerifyMode)Enum.Parse(typeof(Verification.AssemblyVerifier.VerifyMode), verifyMode, true);
            }
            catch (Exception ex)
            {
                Logger.Error("CertificateVerifier can only be PublicKey or Thumbprint", ex);
                throw;
            }
        }

        public static int GetRetryCount()
        {
            return retryCount;
        }

        public static int GetPortRangeLength()
        {
            return portRangeLength;
        }

        public static bool IsTrustedClient(string thumbprint)
        {
            return trustedThumbprints.Contains(thumbprint);
        }

        private static string GetStringFromConfig(string configKey, string defaultValue = null)
        {
            // An empty value in config is returned as empty and does not fall back to the default.
            return ConfigurationManager.AppSettings.Get(configKey) ?? defaultValue;
        }
    }
}
