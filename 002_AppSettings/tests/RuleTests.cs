using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using HttpApiRegistration;
using Verification;
using Xunit;

namespace AppSettings.Tests
{
    [Collection("service")]
    public class RuleTests
    {
        [Fact]
        public void AssemblyVerifierModes()
        {
            // Directory mode accepts only files directly in the running executable's folder, not
            // in its subfolders.
            string runtimeFolder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            string outside = Path.GetTempFileName();
            // Mode None accepts any path.
            new AssemblyVerifier(outside, AssemblyVerifier.VerifyMode.None, "CN=x").Verify();
            new AssemblyVerifier(Path.Combine(runtimeFolder, "any"), AssemblyVerifier.VerifyMode.Directory, "CN=x").Verify();
            Assert.Throws<AssemblyVerificationException>(() => new AssemblyVerifier(outside, AssemblyVerifier.VerifyMode.Directory, "CN=x").Verify());
            Assert.Throws<AssemblyVerificationException>(() => new AssemblyVerifier(Path.Combine(runtimeFolder, "sub", "any"), AssemblyVerifier.VerifyMode.Directory, "CN=x").Verify());
            // An unsigned file has no signer certificate (Mono hands back an empty one, which the
            // verifier's X509Certificate2 refuses, where .NET Framework throws while reading it).
            Assert.ThrowsAny<Exception>(() => new AssemblyVerifier(outside, AssemblyVerifier.VerifyMode.Signature, "CN=x").Verify());

            // Signed with .ci/https-setup's trusted certificate (CN=127.0.0.1): its own subject
            // passes the name and chain checks and reaches WinVerifyTrust (no wintrust.dll here);
            // a subject the signer text is only part of, or another one, is refused, also after
            // the certificate passed once.
            string signed = outside + ".exe";
            File.Copy(typeof(AssemblyVerifier).Assembly.Location, signed);
            string pfx = Path.Combine(runtimeFolder, "2352");
            // Splits the pfx into a PVK key and a DER certificate, wraps the certificate as an SPC
            // and signs the copy with SHA-1.
            string sign = $"openssl pkcs12 -in {pfx} -nocerts -nodes -passin pass: | openssl rsa -outform PVK -pvk-none -out {outside}.pvk"
                + $" && openssl pkcs12 -in {pfx} -nokeys -passin pass: | openssl x509 -outform der -out {outside}.cer"
                + $" && cert2spc {outside}.cer {outside}.spc && signcode -spc {outside}.spc -v {outside}.pvk -a sha1 {signed}";
            using (Process shell = Process.Start(new ProcessStartInfo("sh", $"-c \"{sign}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Standard output is drained before WaitForExit so a full pipe can't stall the
                // shell.
                shell.StandardOutput.ReadToEnd();
                shell.WaitForExit();
                Assert.Equal(0, shell.ExitCode);
            }
            // A DllNotFoundException shows that every check before WinVerifyTrust passed.
            Assert.IsType<DllNotFoundException>(Record.Exception(() => new AssemblyVerifier(signed, AssemblyVerifier.VerifyMode.Signature, "CN=127.0.0.1").Verify()));
            Assert.Throws<AssemblyVerificationException>(() => new AssemblyVerifier(signed, AssemblyVerifier.VerifyMode.Signature, "CN=127.0.0").Verify());
            Assert.Throws<AssemblyVerificationException>(() => new AssemblyVerifier(signed, AssemblyVerifier.VerifyMode.Signature, "CN=other").Verify());
            // Removes the temp file, the signed copy and the .pvk, .cer and .spc files that share
            // its name.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(outside), Path.GetFileName(outside) + "*"))
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RegisterProbesForTheFirstFreePortInItsRange()
        {
            // Two ports starting at 22150: 22150 and 22151.
            HttpApiBinding binding = new HttpApiBinding(22150, 2);
            TcpListener first = new TcpListener(IPAddress.Loopback, 22150);
            first.Start();
            try
            {
                // 22150 is held, so the first free port is 22151.
                Assert.Equal(22151, binding.Register("S-1-22-1-1"));
                binding.Unregister("S-1-22-1-1", 22151);
                Assert.DoesNotContain("ssl 127.0.0.1:22151 ", File.ReadAllText(ServiceFixture.Store));

                TcpListener second = new TcpListener(IPAddress.Loopback, 22151);
                second.Start();
                // With both ports in the range held, Register throws.
                Assert.Throws<ConfigurationException>(() => binding.Register("S-1-22-1-1"));
                second.Stop();
            }
            finally
            {
                first.Stop();
            }
        }
    }
}
