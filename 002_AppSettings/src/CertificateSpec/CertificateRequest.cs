/*
 * Holds the settings for one certificate that CertificateBuilder reads: names, key size, validity
 * window, friendly name and subject alternative names. The constructor sets defaults of a 2048-bit
 * key, validity from the start of yesterday to ten years from today, and an empty name list.
 * Issuer and Subject stay null until set, and building needs both.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;

namespace CertificateSpec
{
	public class CertificateRequest
	{
		private string friendlyName;

		private bool isExportable;

		private X500DistinguishedName issuer;

		private int keySize;

		private readonly Collection<GeneralName> subjectAlternativeNames;

		private X500DistinguishedName subject;

		private DateTime notBefore;

		private DateTime notAfter;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CertificateRequest()
		{
			// DateTime.Today is local midnight, so the default NotBefore is midnight of the
			// previous day.
			DateTime today = DateTime.Today;
			NotBefore = today.AddDays(-1.0);
			NotAfter = today.AddYears(10);
			keySize = 2048;
			subjectAlternativeNames = new Collection<GeneralName>();
		}

		public string FriendlyName
		{
			get { return friendlyName; }
			set { friendlyName = value; }
		}

		public bool IsExportable
		{
			get { return isExportable; }
			set { isExportable = value; }
		}

		public X500DistinguishedName Issuer
		{
			get { return issuer; }
			set { issuer = value; }
		}

		public int KeySize
		{
			get { return keySize; }
			set { keySize = value; }
		}

		/// <summary>
		/// Returns the live collection, so callers can add names directly as well as through the
		/// Add methods, but cannot replace it.
		/// </summary>
		public Collection<GeneralName> SubjectAlternativeNames
		{
			get { return subjectAlternativeNames; }
		}

		public X500DistinguishedName Subject
		{
			get { return subject; }
			set { subject = value; }
		}

		public DateTime NotBefore
		{
			get { return notBefore; }
			set { notBefore = value; }
		}

		public DateTime NotAfter
		{
			get { return notAfter; }
			set { notAfter = value; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddSubjectAlternativeName(GeneralName name)
		{
			SubjectAlternativeNames.Add(name);
		}

		/// <summary>
		/// Adds names in array order and keeps duplicates. A null array throws when the loop
		/// starts.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddSubjectAlternativeNames(GeneralName[] names)
		{
			foreach (GeneralName name in names)
			{
				AddSubjectAlternativeName(name);
			}
		}
	}
}
