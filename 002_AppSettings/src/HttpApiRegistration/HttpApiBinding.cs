/*
 * Gives each client its own local port and registers it with the HTTP service configuration.
 * Register first probes the configured range for a port that can be bound on IPv4 loopback. It
 * then binds the server certificate to that host and port and adds a URL ACL for the client's
 * serial number. Unregister deletes the same two entries. The certificate is looked up lazily,
 * once per instance, and cached in cert.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using AppSettings;
using CertificateLookup;
using HttpServiceConfig;
using StringLookup;

namespace HttpApiRegistration
{
	public class HttpApiBinding : IHttpApiBinding
	{
		private static readonly string serverHost = AppConfig.GetServerHost();
		/// <summary>
		/// Built once per process and combined with the port by the same format string when adding
		/// and deleting, so the deleted ACL URL matches the added one.
		/// </summary>
		private static readonly string urlPrefix = AppConfig.GetServerScheme() + ResourceStrings.GetString2(2536) + serverHost;

		private readonly int startFromPort;
		private readonly string rootPath;
		private readonly int portRange;
		private X509Certificate cert;

		public HttpApiBinding(int startFromPort, int portRange)
		{
			// Uses the running executable's directory rather than the working directory, so the
			// certificate file is found wherever the process is started from.
			rootPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
			this.startFromPort = startFromPort;
			this.portRange = portRange;
		}

		/// <summary>
		/// The first access loads and caches the certificate. If GetCert throws, nothing is cached
		/// and the next access tries again.
		/// </summary>
		private X509Certificate CertificateToUse => cert ?? (cert = GetCert());

		private X509Certificate GetCert()
		{
			var pfxCertFilePath = Path.Combine(rootPath, ResourceStrings.GetString2(2352));
			// Loaded through the constructor: Mono's certificates are immutable, so Import throws there.
			var certActual = new X509Certificate2(pfxCertFilePath);
			// The file's certificate is used only for its thumbprint; the instance returned is the
			// matching one from the local machine's personal store.
			return CertificateFinder.FindCertificate(certActual.Thumbprint, StoreLocation.LocalMachine, StoreName.My);
		}

		public int Register(string clientCertSerialNumber)
		{
			// The port is chosen before configuration. If the SSL or ACL step fails, a
			// ConfigurationException propagates and no port is returned.
			int port = GetAvailablePortAndListen(startFromPort, portRange);
			RegisterHttpServerApiConfiguration(clientCertSerialNumber, port);

			return port;
		}

		public void Unregister(string clientCertSerialNumber, int port)
		{
			// Every failure is swallowed, including one where the SSL binding is deleted but the
			// ACL delete fails, so callers get no sign of a partial cleanup.
			try
			{
				HttpServiceConfigurator.ConfigureSslCert(serverHost, port, CertificateToUse.GetCertHash(), StoreName.My, HttpServerApiConfigurationAction.Delete);
				HttpServiceConfigurator.ConfigureUrlAcl(string.Format(ResourceStrings.GetString2(2378), urlPrefix, port), clientCertSerialNumber, HttpServerApiConfigurationAction.Delete);
			}
			catch (Exception) { }
		}

		private static int GetAvailablePortAndListen(int portFrom, int portRange)
		{
			// With the defaults (start 22001, range 100), this tries 22001 through 22100 in order.
			// A range of 0 goes straight to the exception below.
			foreach (int port in Enumerable.Range(portFrom, portRange))
			{
				IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Loopback, port);

				try
				{
					TcpListener tcpListener = new TcpListener(ipEndPoint);
					// Success of Start is the test for a free port; stopping at once releases it
					// so it can be bound for real later.
					tcpListener.Start();
					tcpListener.Stop();
					return port;
				}
				catch (SocketException)
				{
					// try next port
				}
			}
			throw new ConfigurationException("No free awailable port could be found, or security permissions are insufficent to open any new port. A port was unable to be open for IPv4");
		}

		private void RegisterHttpServerApiConfiguration(string clientCertSerialNumber, int port)
		{
			try
			{
				HttpServiceConfigurator.ConfigureSslCert(serverHost, port, CertificateToUse.GetCertHash(), StoreName.My, HttpServerApiConfigurationAction.AddOrUpdate);
				HttpServiceConfigurator.ConfigureUrlAcl(string.Format(ResourceStrings.GetString2(2378), urlPrefix, port), clientCertSerialNumber, HttpServerApiConfigurationAction.AddOrUpdate);
			}
			catch (Exception e)
			{
				// Any configuration error is wrapped so that callers see a single exception type.
				throw new ConfigurationException($"Unable to bind port {port} to SSL certificate {clientCertSerialNumber}", e);
			}
		}
	}
}
