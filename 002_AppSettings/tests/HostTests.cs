using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.ServiceProcess;
using System.Threading;
using Setup;
using Workers;
using Xunit;

namespace AppSettings.Tests
{
    /// <summary>
    /// The service's two starts, each from a copy of the build whose App.config moves the listener
    /// to port 22200 (which .ci/https-setup also serves), so they don't meet the API tests' 22000.
    /// </summary>
    public class HostTests
    {
        private static string CopyOfTheBuild(string scheme = "https")
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N"))).FullName;
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(typeof(Worker).Assembly.Location)))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            string config = Path.Combine(folder, "AppSettings.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("value=\"22000\"", "value=\"22200\"").Replace("value=\"https\"", $"value=\"{scheme}\""));
            return folder;
        }

        private static int Preflight(string scheme = "https")
        {
            // A short timeout: a plain HTTP request to a TLS listener is never answered.
            using (HttpClient client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (m, c, ch, e) => true }) { Timeout = TimeSpan.FromSeconds(5) })
            {
                try
                {
                    return (int)client.SendAsync(new HttpRequestMessage(HttpMethod.Options, scheme + "://127.0.0.1:22200/proxy10/sign")).Result.StatusCode;
                }
                catch (AggregateException)
                {
                    return 0;
                }
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }

            return condition();
        }

        [Theory]
        [InlineData("https", 204)]
        [InlineData("http", 400)] // plain HTTP is refused
        public void ConsoleModeListensUntilQ(string scheme, int status)
        {
            string folder = CopyOfTheBuild(scheme);
            // ReadKey wants a terminal: script gives the console mode one and passes the keys on.
            using (Process service = Process.Start(new ProcessStartInfo("script", "-qfec \"mono AppSettings.exe 270\" /dev/null") { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true }))
            {
                try
                {
                    Assert.True(WaitFor(() => Preflight(scheme) == status));
                    service.StandardInput.Write("xq");
                    service.StandardInput.Flush();
                    Assert.True(service.WaitForExit(10000));
                }
                finally
                {
                    // A failed case must not leave its listener on the port for the next one.
                    if (!service.HasExited)
                    {
                        service.Kill();
                    }
                }
            }
        }

        [Fact]
        public void ServiceStartsTheWorkerUnderMonoServiceAndStops()
        {
            string folder = CopyOfTheBuild();
            string lockFile = Path.Combine(folder, "service.lock");
            Process.Start(new ProcessStartInfo("mono-service", $"-l:{lockFile} -d:{folder} AppSettings.exe") { UseShellExecute = false }).WaitForExit();
            Assert.True(WaitFor(() => Preflight() == 204));

            Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()).WaitForExit();
            Assert.True(WaitFor(() => !File.Exists(lockFile) && Preflight() == 0));
        }

        [Fact]
        public void ProjectInstallerRegistersTheService()
        {
            // Mono's service installers have no service control manager to write to: they run
            // and do nothing.
            ProjectInstaller installer = new ProjectInstaller { Context = new InstallContext() };
            Assert.Equal(new[] { typeof(ServiceProcessInstaller), typeof(ServiceInstaller) }, installer.Installers.Cast<Installer>().Select(i => i.GetType()));
            Assert.Equal("328", ((ServiceInstaller)installer.Installers[1]).ServiceName);
            Hashtable state = new Hashtable();
            installer.Install(state);
            installer.Uninstall(state);
        }
    }
}
