using System;
using System.Collections.ObjectModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Org.BouncyCastle.Asn1.X509;
using HttpServiceConfig;
using File = System.IO.File;

namespace KRL7AQoo0rvrRL6g3U
{
	/// <summary>
	/// WiX custom action entry points. Each one logs any exception through OperationFailed and
	/// returns Failure instead of letting it escape to the installer.
	/// </summary>
	public class CustomActions
	{
		private const string CertificateFileName = @"\localhost.cert";

		private const string LocalhostSubjectName = "CN=localhost";

		private const string WhfStartScript = @"setup64.bat";

		private const string ProgramDataCertificatesDirectory = @"quasatro\scproxy\sys\certs";

		private const string ExportableCertificateSubjectName = LocalhostSubjectName;

		private const string ProgramFilesRegistrySubKey = @"SOFTWARE\WOW6432Node\Quasatro\SOSYS";

		private const string ServiceIpAddress = "127.0.0.1";

		private const int ProxyPort = 31505;

		private static readonly string ServiceIpAddressAndPortSubsciptionString = string.Format("{0}:{1}", ServiceIpAddress, ProxyPort);

		private const string ServiceGuidSubscriptionString = "4d4f4096-9a78-4c75-8e75-eac03e08a3c1";

		private const string ProxyTcpSubjectAlternativeName = "localhost";

		/// <summary>
		/// The loopback address is listed both as an IP entry and as a DNS entry, next to
		/// "localhost", so clients that reach the proxy by either host form match the certificate.
		/// </summary>
		private static readonly GeneralName[] SubjectAlternativeNames =
			{
				new GeneralName(GeneralName.IPAddress, ServiceIpAddress),
				new GeneralName(GeneralName.DnsName, ServiceIpAddress),
				new GeneralName(GeneralName.DnsName, ProxyTcpSubjectAlternativeName)
			};
		
		[CustomAction, MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult WaitForProcessesToClose(Session session)
		{
			try
			{
				session.Log("Begin CheckForBrowserProcesses");
				 
				Record message = new Record
					{FormatString = string.Format("The following applications are using SCProxy:{0}{1}{0}Press Retry when the applications have been closed.", Environment.NewLine, session["BROWSER_APPLICATION_NAMES"])};
					
				MessageResult result;
				// The loop ends when no process named "chrome" is running, or when the user picks
				// anything but Retry. Cancel also leaves the loop, and the action still returns
				// Success.
				do
				{
					if (Process.GetProcessesByName("chrome").Length == 0)
					{
						break;
					}

					// The Windows Forms button and icon values are cast into the InstallMessage
					// flags passed to Message.
					result = session.Message(InstallMessage.Warning | (InstallMessage)MessageBoxButtons.RetryCancel | (InstallMessage)MessageBoxIcon.Error, message);
				} while (result == MessageResult.Retry);

				session.Log("End CheckForBrowserProcesses");
			}
			catch (Exception ex)
			{
				OperationFailed(session, "An error occurred while executing CheckForBrowserProcesses", ex);
				return ActionResult.Failure;
			}

			return ActionResult.Success;
		}		

		[CustomAction, MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult InstallCertificate(Session session)
		{
			try
			{
				session.Log("Begin CreateCert");

				// CertificateFileName starts with a backslash, so the directory must not end with
				// one. For example, "C:\Certs" gives "C:\Certs\localhost.cert".
				var fileName = session.CustomActionData["CERTIFICATEDIRECTORY"] + CertificateFileName;

				var certificateBuilder = new CertificateGeneration.CertificateBuilder();

				var certificateRequest = new CertificateSpec.CertificateRequest();
				certificateRequest.Subject = new X500DistinguishedName(LocalhostSubjectName);
				certificateRequest.Issuer = new X500DistinguishedName(LocalhostSubjectName);
				certificateRequest.KeySize = 2048;
				// The start is set a day back so a client whose clock lags still accepts the
				// certificate. It stays valid for ten years.
				certificateRequest.NotBefore = DateTime.Now.AddDays(-1);
				certificateRequest.NotAfter = DateTime.Now.AddYears(10);
				certificateRequest.FriendlyName = ExportableCertificateSubjectName;
				certificateRequest.AddSubjectAlternativeNames(SubjectAlternativeNames);

				var cert = certificateBuilder.CreateCertificate(certificateRequest);

				var fileStream = new FileStream(fileName, FileMode.Create);
				// Only the raw certificate bytes go to the file. The private key is not written.
				var rawCertData = cert.GetRawCertData();
				fileStream.Write(rawCertData, 0, rawCertData.Length);
				fileStream.Close();

				HttpServiceConfigurator.ConfigureSslCert(ServiceIpAddress, ProxyPort, cert.GetCertHash(), StoreName.My,
																		HttpServerApiConfigurationAction.AddOrUpdate);
				HttpServiceConfigurator.ConfigureUrlAcl(ServiceIpAddressAndPortSubsciptionString, ServiceGuidSubscriptionString, HttpServerApiConfigurationAction.AddOrUpdate);

				session.Log("Localhost certificate created and saved to: " + fileName);
			}
			catch (Exception ex)
			{
				OperationFailed(session, "An error occurred while executing CreateCert", ex);
				return ActionResult.Failure;
			}

			return ActionResult.Success;
		}


		[CustomAction, MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult ApplyConfigToInstallsWithSubfolders(Session session)
		{
			try
			{
				session.Log("Begin InstallService");

				var destinationDirectory = session.CustomActionData["INSTALL_DIR"];

				// Scripts run through ExecuteProcess also get this directory as their working
				// directory.
				Directory.SetCurrentDirectory(destinationDirectory);
				session.Log(string.Format("Setting current directory to {0}", destinationDirectory));
				foreach (var installerBaseDir in GetInstallerPaths())
				{
					// For each base directory, the update step runs before the service script.
					DownloadDependentUpdates(installerBaseDir, destinationDirectory, session);
					Install64BitService(installerBaseDir, destinationDirectory, session);
				}
			}
			catch (Exception ex)
			{
				OperationFailed(session, "An error occurred while executing InstallService", ex);
				return ActionResult.Failure;
			}

			session.Log("End InstallService");
			return ActionResult.Success;
		}
		[CustomAction, MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult UninstallCertificate(Session session)
		{

			try
			{
				session.Log("Begin UninstallService");
				// Removal runs in this order: URL reservation, then SSL binding, then every
				// certificate with this subject in My and Root. Only the count removed from My is
				// logged.
				HttpServiceConfigurator.ConfigureUrlAcl(ServiceIpAddressAndPortSubsciptionString, ServiceGuidSubscriptionString, HttpServerApiConfigurationAction.Delete);
				HttpServiceConfigurator.DeleteSslCert(ServiceIpAddress, ProxyPort);
				var certificateBuilder = new CertificateGeneration.CertificateBuilder();
				var certsRemoved = certificateBuilder.RemoveCertificatesBySubject(StoreLocation.LocalMachine, StoreName.My, LocalhostSubjectName);
				certificateBuilder.RemoveCertificatesBySubject(StoreLocation.LocalMachine, StoreName.Root, LocalhostSubjectName);
				session.Log("Removed {0} certificates from Personal store", certsRemoved);
			}
			catch (Exception ex)
			{
				OperationFailed(session, "An error occurred while executing UninstallService", ex);
				return ActionResult.Failure;
			}

			return ActionResult.Success;
		}

		[CustomAction, MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult ConfigureInstalls(Session session)
		{
			try
			{
				session.Log("Begin UninstallServiceOnlyExe");

				var destinationDirectory = session.CustomActionData["INSTALL_DIR"];

				Directory.SetCurrentDirectory(destinationDirectory);
				session.Log(string.Format("Setting current directory to {0}", destinationDirectory));

				// This action runs only the update step, not Install64BitService.
				foreach (var installerBaseDir in GetInstallerPaths())
				{
					DownloadDependentUpdates(installerBaseDir, destinationDirectory, session);
				}
			}
			catch (Exception ex)
			{
				OperationFailed(session, "An error occurred while executing UninstallServiceOnlyExe", ex);
				return ActionResult.Failure;
			}
		
			session.Log("End UninstallServiceOnlyExe");
			return ActionResult.Success;
		}

		
		private static void Install64BitService(string installerBaseDir, string destinationDirectory, Session session)
		{
			try
			{
				foreach (var installerDir in Directory.GetDirectories(installerBaseDir))
				{
					// The backup copy is overwritten on every run.
					File.Copy(Path.Combine(installerDir, WhfStartScript), Path.Combine(installerDir, WhfStartScript + ".bak"), true);
					var arguments = string.Format(@"/C ""{0}""", Path.Combine(installerDir, WhfStartScript));

					var result = ExecuteProcess("cmd.exe", arguments, destinationDirectory);

					session.Log(result == 0
									? string.Format("Service installed from: {0}", installerDir)
									: string.Format("Execution of {0} failed: errorcode {1}", installerBaseDir, result));
				}
			}
			catch (Exception ex)
			{
				OperationFailed(session, string.Format("Error installing service from dir: {0}", installerBaseDir), ex);
				throw;
			}
		}

		/// <summary>
		/// Keeps only registry entries whose ProgramFilesDir contains the certs directory. The
		/// result can be empty, and then callers do nothing.
		/// </summary>
		private static Collection<string> GetInstallerPaths()
{
    var installerPaths = new Collection<string>();
    var programFilesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ProgramFilesRegistrySubKey);

    foreach (var subKeyName in programFilesKey.GetSubKeyNames())
    {
        var programFilesDir = (string) programFilesKey.OpenSubKey(subKeyName).GetValue("ProgramFilesDir");
        var installerDir = Path.Combine(programFilesDir, ProgramDataCertificatesDirectory);

        if (Directory.Exists(installerDir))
        {
            installerPaths.Add(installerDir);
        }
    }

    return installerPaths;
}

		/// <summary>
		/// Helper for logging custom actions errors
		/// </summary>
		private static void OperationFailed(Session session, string message, Exception ex)
		{
			// Only the first inner exception's message is included.
			session.Log(string.Format("{0}. Error: {1}, StackTrace: {2}, InnerException: {3}", 
										message, 
										ex.Message, 
										ex.StackTrace, 
										ex.InnerException != null ? ex.InnerException.Message : string.Empty));
		}

		private static void DownloadDependentUpdates(string installerBaseDir, string destinationDirectory, Session session)
		{
			try
			{
				foreach (var installerDir in Directory.GetDirectories(installerBaseDir))
				{
					var arguments = string.Format("/C \"{0}\"", installerDir);
					// A directory is run up to 10 times while its exit code stays nonzero. The first
					// zero exit code stops the loop.
					for (int i = 0, exitCode = -1; exitCode != 0 && i < 10; i++)
					{
						exitCode = ExecuteProcess("cmd.exe", arguments, destinationDirectory);
					}
				}
			}
			catch (Exception ex)
			{
				session.Log(string.Format("Error downloading dependent updates for file {0}: {1}", installerBaseDir, ex.Message));
			}
		}


		/// <summary>
		/// Blocks until the process exits, with no timeout.
		/// </summary>
		private static int ExecuteProcess(string executableFileName, string arguments, string workingDirectory)
		{
			using (var proc = Process.Start(new ProcessStartInfo
											{
												FileName = executableFileName,
												Arguments = arguments,
												CreateNoWindow = true,
												ErrorDialog = false,
												UseShellExecute = false,
												WorkingDirectory = workingDirectory
											}))
			{
				proc.WaitForExit();
				return proc.ExitCode;
			}
		}
	}
}
