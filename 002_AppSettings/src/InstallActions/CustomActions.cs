/*
 * Windows Installer custom actions that set up and tear down an HTTPS endpoint for HostName on
 * port 31505. InstallCertificate builds a certificate whose issuer and subject match, through
 * CertificateBuilder, which puts it in the machine personal and root stores. It then writes the
 * certificate's DER bytes to a file in a folder passed through CustomActionData, binds it to the
 * host and port with HttpServiceConfigurator, and reserves ServiceUrl for UrlAclAccount.
 * UninstallCertificate removes the URL reservation, the SSL binding and the stored certificates,
 * in that order. Both actions log to the installer session and turn any exception into
 * ActionResult.Failure after logging it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using HttpServiceConfig;
using CertificateGeneration;
using Microsoft.Deployment.WindowsInstaller;
using Org.BouncyCastle.Asn1.X509;

namespace InstallActions
{
	public class CustomActions
	{
		private static readonly string CertificateFileName = StringLookup.ResourceStrings.GetString2(2352);

		private static readonly string CertificateSubject = StringLookup.ResourceStrings.GetString2(4472);

		private static readonly string CertificateFriendlyName = StringLookup.ResourceStrings.GetString2(4528);

		private static readonly string HostName = StringLookup.ResourceStrings.GetString2(2648);

		private static readonly int Port = 31505;

		/// <summary>
		/// Built once from HostName and Port, so a change to either one also changes the reserved
		/// URL.
		/// </summary>
		private static readonly string ServiceUrl = string.Format(StringLookup.ResourceStrings.GetString2(4578), HostName, Port);

		private static readonly string UrlAclAccount = StringLookup.ResourceStrings.GetString2(4614);

		/// <summary>
		/// The host is covered both as an IP address entry and as a DNS name entry.
		/// </summary>
		private static readonly GeneralName[] SubjectAlternativeNames =
		{
			new GeneralName(GeneralName.IPAddress, StringLookup.ResourceStrings.GetString2(2648)),
			new GeneralName(GeneralName.DnsName, StringLookup.ResourceStrings.GetString2(2648)),
			new GeneralName(GeneralName.DnsName, StringLookup.ResourceStrings.GetString2(4642))
		};

		[MethodImpl(MethodImplOptions.NoInlining)]
		[CustomAction]
		public static ActionResult InstallCertificate(Session session)
		{
			try
			{
				session.Log(StringLookup.ResourceStrings.GetString2(3898));
				// The CustomActionData value is joined directly to the file name with no separator
				// added.
				string fileName = session.CustomActionData[StringLookup.ResourceStrings.GetString2(3952)] + CertificateFileName;
				CertificateBuilder certificateBuilder = new CertificateBuilder();
				CertificateSpec.CertificateRequest certificateRequest = new CertificateSpec.CertificateRequest();
				certificateRequest.IsExportable = false;
				// Issuer and subject are the same name, and the certificate is signed with its own
				// key.
				certificateRequest.Issuer = new X500DistinguishedName(CertificateSubject);
				certificateRequest.Subject = new X500DistinguishedName(CertificateSubject);
				certificateRequest.KeySize = 2048;
				// These replace the constructor defaults with the same offsets, but counted from
				// the current time instead of midnight.
				certificateRequest.NotBefore = DateTime.Now.AddDays(-1.0);
				certificateRequest.NotAfter = DateTime.Now.AddYears(10);
				certificateRequest.FriendlyName = CertificateFriendlyName;
				certificateRequest.AddSubjectAlternativeNames(SubjectAlternativeNames);
				X509Certificate2 x509Certificate = certificateBuilder.CreateCertificate(certificateRequest);
				// FileMode.Create overwrites an existing file of the same name.
				FileStream fileStream = new FileStream(fileName, FileMode.Create);
				byte[] rawCertData = x509Certificate.GetRawCertData();
				fileStream.Write(rawCertData, 0, rawCertData.Length);
				fileStream.Close();
				// The binding names the certificate by its hash in the personal store, so it
				// relies on CreateCertificate having stored the certificate there first.
				HttpServiceConfigurator.ConfigureSslCert(HostName, Port, x509Certificate.GetCertHash(), StoreName.My, HttpServerApiConfigurationAction.AddOrUpdate);
				HttpServiceConfigurator.ConfigureUrlAcl(ServiceUrl, UrlAclAccount, HttpServerApiConfigurationAction.AddOrUpdate);
				session.Log(StringLookup.ResourceStrings.GetString2(3970) + fileName);
			}
			catch (Exception exception)
			{
				// Steps already finished before an exception stay in place; the action only logs
				// the error and reports Failure.
				LogException(session, StringLookup.ResourceStrings.GetString2(4042), exception);
				return ActionResult.Failure;
			}
			return ActionResult.Success;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[CustomAction]
		public static ActionResult UninstallCertificate(Session session)
		{
			try
			{
				session.Log(StringLookup.ResourceStrings.GetString2(4126));
				HttpServiceConfigurator.ConfigureUrlAcl(ServiceUrl, UrlAclAccount, HttpServerApiConfigurationAction.Delete);
				HttpServiceConfigurator.DeleteSslCert(HostName, Port);
				CertificateBuilder certificateBuilder = new CertificateBuilder();
				// Only the count from the personal store is logged; the result of the root store
				// removal is not used.
				int certsRemoved = certificateBuilder.RemoveCertificatesBySubject(StoreLocation.LocalMachine, StoreName.My, CertificateSubject);
				certificateBuilder.RemoveCertificatesBySubject(StoreLocation.LocalMachine, StoreName.Root, CertificateSubject);
				session.Log(StringLookup.ResourceStrings.GetString2(4176), certsRemoved);
			}
			catch (Exception exception)
			{
				LogException(session, StringLookup.ResourceStrings.GetString2(4276), exception);
				return ActionResult.Failure;
			}
			return ActionResult.Success;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ShowErrorMessage()
		{
			MessageBox.Show(StringLookup.ResourceStrings.GetString2(4356), StringLookup.ResourceStrings.GetString2(4442));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void LogException(Session session, string message, Exception exception)
		{
			// Uses the inner exception's message, or an empty string when there is none.
			session.Log(message + StringLookup.ResourceStrings.GetString2(4458) + exception.Message + StringLookup.ResourceStrings.GetString2(4466) + exception.StackTrace + StringLookup.ResourceStrings.GetString2(4466) + (exception.InnerException?.Message ?? string.Empty));
		}
	}
}
