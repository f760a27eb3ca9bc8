/*
 * Reads the plugin's appSettings once, on first use of the class, into read-only static fields and
 * exposes each one through a getter. A missing key falls back to a built-in default. A value that
 * is present but not a valid number or boolean makes Parse throw, which surfaces as a
 * TypeInitializationException on every later access. Other classes rely on these values, such as
 * DocumentStore for its lifetime and sweep interval and SecureDocument for its request timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Configuration;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;

namespace Settings
{
    internal static class AppSettings2
    {

        private static readonly bool logSoap;

        private static readonly bool validateCertificate;

        private static readonly int documentLifeTime;

        private static readonly int timeOut;

        private static readonly string key;

        private static readonly int servicePointDepth;

        private static readonly string someKeyServiceName;

        private static readonly string configurationDirectory;

        private static readonly int serviceUserHttpPort;

        private static readonly int maxMessageSizeInBytes;

        private static readonly int messageErrorCheckIntervalInSeconds;

        private static readonly List<string> logKeys;

        static AppSettings2()
        {
            logSoap = bool.Parse(GetSetting("PluginConfig.LogSoap", "False"));
            validateCertificate = bool.Parse(GetSetting("PluginConfig.ValidateCertificate", "False"));
            // In seconds; DocumentStore treats 0 as no expiry sweep.
            documentLifeTime = int.Parse(GetSetting("PluginConfig.DocumentLifeTime", "86400"));
            // In seconds; converted to milliseconds for each web request.
            timeOut = int.Parse(GetSetting("PluginConfig.TimeOut", "60"));
            // There is no default, so GetKey returns null when the setting is absent.
            key = GetSetting("PluginConfig.Key", null);
            servicePointDepth = int.Parse(GetSetting("PluginConfig.ServicePointDepth", "50"));
            someKeyServiceName = GetSetting("PluginConfig.SomekeyServiceName", "Quasatro_SMS_Koe");
            configurationDirectory = GetSetting("PluginConfig.ConfigurationDirectory", "c:\\Quasatro\\SOKO\\tjenester\\etc");
            serviceUserHttpPort = int.Parse(GetSetting("PluginConfig.ServiceUserHttpPort", "2243"));
            // 536870912 bytes is 512 MiB.
            maxMessageSizeInBytes = int.Parse(GetSetting("PluginConfig.MaxMessageSizeInBytes", "536870912"));
            messageErrorCheckIntervalInSeconds = int.Parse(GetSetting("PluginConfig.MessageErrorCheckIntervalInSeconds", "60"));
            // The value is split on semicolons without trimming, so "a; b" yields "a" and " b";
            // when the setting is absent the list is empty.
            logKeys = (GetSetting("PluginConfig.LogKeysAsICQData", null) != null) ? GetSetting("PluginConfig.LogKeysAsICQData", null).Split(';').ToList() : new List<String>();
        }
        internal static bool GetLogSoap()
        {
            return logSoap;
        }
        internal static bool GetValidateCertificate()
        {
            return validateCertificate;
        }
        internal static int GetDocumentLifetimeSeconds()
        {
            return documentLifeTime;
        }
        internal static int GetRequestTimeoutSeconds()
        {
            return timeOut;
        }
        internal static string GetKey()
        {
            return key;
        }
        internal static int GetServicePointDepth()
        {
            return servicePointDepth;
        }
        internal static string GetServiceName()
        {
            return someKeyServiceName;
        }
        internal static string GetConfigurationDirectory()
        {
            return configurationDirectory;
        }
        internal static int GetServiceUserHttpPort()
        {
            return serviceUserHttpPort;
        }
        internal static int GetMaxMessageSizeInBytes()
        {
            return maxMessageSizeInBytes;
        }
        internal static int GetMessageErrorCheckIntervalInSeconds()
        {
            return messageErrorCheckIntervalInSeconds;
        }
        private static List<string> GetLogKeys()
        {
            return logKeys;
        }
        internal static bool IsAllowedDomain(string name)
        {
            // This is an exact, case-sensitive match against that list, so every name returns
            // false when the setting is absent.
            return GetLogKeys().Contains(name);
        }
        private static string GetSetting(string name, string defaultValue)
        {
            // Only a missing key uses the default; an empty value is returned as it is.
            return ConfigurationManager.AppSettings.Get(name) ?? defaultValue;
        }
    }
}
