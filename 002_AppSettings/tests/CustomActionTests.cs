using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using HttpServiceConfig;
using KRL7AQoo0rvrRL6g3U;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace AppSettings.Tests
{
    /// <summary>
    /// The installer's custom actions, each called as CustomActionHost calls it.
    /// </summary>
    [Collection("service")]
    public class CustomActionTests
    {
        /// <summary>
        /// Builds a Session from the CustomActionData string and sends its log to the writer.
        /// </summary>
        private static ActionResult Run(Func<Session, ActionResult> action, string data, StringWriter log)
        {
            return action(new Session(new CustomActionData(data), log));
        }

        private static string Constant(string name)
        {
            // The constants are private static fields read by reflection, so renaming one of them
            // breaks these tests.
            return (string)typeof(CustomActions).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void WaitForProcessesToCloseSucceedsWithoutBrowsers()
        {
            StringWriter log = new StringWriter();
            Assert.Equal(ActionResult.Success, Run(CustomActions.WaitForProcessesToClose, string.Empty, log));
            Assert.DoesNotContain("Press Retry", log.ToString());
        }

        [Fact]
        public void UninstallCertificateRemovesBindingReservationAndCertificates()
        {
            // Seeds a binding, a reservation and a certificate on port 31505 so the uninstall has
            // something to remove.
            HttpServiceConfigurator.ConfigureSslCert("127.0.0.1", 31505, new byte[] { 1 }, StoreName.My, HttpServerApiConfigurationAction.AddOrUpdate);
            HttpServiceConfigurator.ConfigureUrlAcl("127.0.0.1:31505", "4d4f4096-9a78-4c75-8e75-eac03e08a3c1", HttpServerApiConfigurationAction.AddOrUpdate);
            TestCertificates.AddTo(StoreLocation.LocalMachine, "CN=localhost");

            StringWriter log = new StringWriter();
            Assert.Equal(ActionResult.Success, Run(CustomActions.UninstallCertificate, string.Empty, log));
            Assert.DoesNotContain("31505", File.ReadAllText(ServiceFixture.Store));
            // At least one certificate must be counted.
            Assert.Matches("Removed [1-9][0-9]* certificates", log.ToString());
        }

        [Fact]
        public void ConfigureAndApplyRunTheInstallFoldersThroughCmd()
        {
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
            // Stub commands come first on PATH, which uses ':' as its separator here.
            Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            // A unique folder per run keeps runs from seeing each other's files.
            string programFiles = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "program-files-" + Guid.NewGuid().ToString("N"))).FullName;
            string installDir = Directory.CreateDirectory(Path.Combine(programFiles, "install")).FullName;
            // On this machine the folder's backslashes are part of its name.
            string installer = Directory.CreateDirectory(Path.Combine(programFiles, Constant("ProgramDataCertificatesDirectory"), "one")).FullName;
            string started = Path.Combine(installer, "setup64.bat");
            // Here setup64.bat is a shell script; chmod lets it run.
            File.WriteAllText(started, "#!/bin/sh\necho started > started.txt\n");
            Process.Start("chmod", "+x \"" + started + "\"").WaitForExit();
            string key = Constant("ProgramFilesRegistrySubKey");
            using (Microsoft.Win32.RegistryKey install = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key + "\\test"))
            {
                install.SetValue("ProgramFilesDir", programFiles);
            }

            try
            {
                StringWriter log = new StringWriter();
                Assert.Equal(ActionResult.Success, Run(CustomActions.ConfigureInstalls, "INSTALL_DIR=" + installDir, log));
                // ConfigureInstalls alone must not start the installer.
                Assert.False(File.Exists(Path.Combine(installDir, "started.txt")));

                Assert.Equal(ActionResult.Success, Run(CustomActions.ApplyConfigToInstallsWithSubfolders, "INSTALL_DIR=" + installDir, log));
                // Applying keeps a .bak copy and runs the script with installDir as its working
                // folder.
                Assert.True(File.Exists(Path.Combine(installer, "setup64.bat.bak")));
                Assert.True(File.Exists(Path.Combine(installDir, "started.txt")));
                Assert.Contains("Service installed from: " + installer, log.ToString());
            }
            finally
            {
                // Deletes the whole subkey, not only "\test".
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(key);
                // Move out of the folder before deleting it, in case the process is still working
                // in it.
                Directory.SetCurrentDirectory(Path.GetTempPath());
                Directory.Delete(programFiles, true);
            }
        }
    }
}
