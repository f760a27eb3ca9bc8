/*
 * Creates an RSA key pair and an X.509 certificate with Bouncy Castle, moves the private key into
 * a persisted Windows machine-level CSP container, and installs the certificate in the local
 * machine stores. BuildCertificate drives the flow in this order: GenerateKeyPair, then
 * CreatePersistedKey (through ToRsaParameters and ToFixedLengthBytes), then GenerateCertificate,
 * then AddToStore for the personal and root stores. RemoveCertificatesBySubject undoes this by
 * matching subjects with SubjectsMatch, deleting the store entries and the key containers behind
 * them. No state is kept between calls, so every call makes fresh keys, containers and store
 * handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CertificateGeneration
{
	public class CertificateBuilder
	{
		/// <summary>
		/// Left-pads to exactly length bytes. Example: the value 255 with length 3 comes back from
		/// the library as [0xFF], is copied at offset 3 - 1 = 2, and yields [0x00, 0x00, 0xFF]. A
		/// value that needs more than length bytes throws ArgumentException instead.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ToFixedLengthBytes(BigInteger value, int length)
		{
			// Bouncy Castle yields a minimal unsigned big-endian bytes, so leading zero bytes are
			// dropped and must be restored by left-padding.
			byte[] bytes = value.ToByteArrayUnsigned();
			if (bytes.Length == length)
			{
				return bytes;
			}
			if (bytes.Length > length)
			{
				throw new ArgumentException(StringLookup.ResourceStrings.GetString2(3722), StringLookup.ResourceStrings.GetString2(3774));
			}
			byte[] padded = new byte[length];
			Array.Copy(bytes, 0, padded, length - bytes.Length, bytes.Length);
			return padded;
		}

		/// <summary>
		/// Passes false, so this path always installs into the stores; BuildCertificate with
		/// skipStores true only builds the certificate.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public X509Certificate2 CreateCertificate(CertificateSpec.CertificateRequest request)
		{
			return BuildCertificate(request, false);
		}

		/// <summary>
		/// The private key goes into a persisted machine container before the skipStores check, so
		/// a container is created even when nothing is stored. In the store path the returned
		/// certificate ends with PrivateKey set back to null, and with skipStores true it is never
		/// set.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public X509Certificate2 BuildCertificate(CertificateSpec.CertificateRequest request, bool skipStores)
		{
			AsymmetricCipherKeyPair keyPair = GenerateKeyPair(request.KeySize);
			RSACryptoServiceProvider rsaProvider = CreatePersistedKey((RsaPrivateCrtKeyParameters)keyPair.Private);
			X509Certificate2 x509Certificate = GenerateCertificate(request, keyPair);
			if (request.FriendlyName != null)
			{
				x509Certificate.FriendlyName = request.FriendlyName;
			}
			if (skipStores)
			{
				return x509Certificate;
			}
			// Attaching the CSP key before adding to the personal store links that entry to the
			// key container, and clearing it before the root store keeps the root entry
			// public-only.
			x509Certificate.PrivateKey = rsaProvider;
			AddToStore(StoreName.My, x509Certificate);
			x509Certificate.PrivateKey = null;
			AddToStore(StoreName.Root, x509Certificate);
			return x509Certificate;
		}

		/// <summary>
		/// Matches are gathered into a separate collection first, so the store's collection is not
		/// changed while it is being enumerated. The result is the number of matched certificates,
		/// 0 when none match. OpenExistingOnly makes a missing store throw rather than be created.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal int RemoveCertificatesBySubject(StoreLocation storeLocation, StoreName storeName, string subject)
		{
			X509Store x509Store = new X509Store(storeName, storeLocation);
			x509Store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed | OpenFlags.OpenExistingOnly);
			X509Certificate2Collection certificates = x509Store.Certificates;
			X509Certificate2Collection matches = new X509Certificate2Collection();
			X509Certificate2Enumerator enumerator = certificates.GetEnumerator();
			while (enumerator.MoveNext())
			{
				X509Certificate2 certificate = enumerator.Current;
				if (SubjectsMatch(subject, certificate.Subject))
				{
					matches.Add(certificate);
				}
			}
			enumerator = matches.GetEnumerator();
			while (enumerator.MoveNext())
			{
				X509Certificate2 certificate = enumerator.Current;
				if (certificate.HasPrivateKey)
				{
					// The cast requires a CSP-backed RSA key. Turning off PersistKeyInCsp and
					// calling Clear deletes the container that CreatePersistedKey persisted, so no
					// key is left behind.
					RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)certificate.PrivateKey;
					rsaProvider.PersistKeyInCsp = false;
					rsaProvider.Clear();
				}
				x509Store.Remove(certificate);
			}
			x509Store.Close();
			return matches.Count;
		}

		/// <summary>
		/// Modulus, exponent, P and Q keep their minimal encodings. D is padded to the modulus
		/// length, and DP, DQ and InverseQ are padded to the prime lengths, because these values
		/// can start with zero bytes that the minimal encoding drops. For example, with a 256-byte
		/// modulus, a D that encodes to 255 bytes is padded to 256.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static RSAParameters ToRsaParameters(RsaPrivateCrtKeyParameters key)
		{
			RSAParameters result = default(RSAParameters);
			result.Modulus = key.Modulus.ToByteArrayUnsigned();
			result.Exponent = key.PublicExponent.ToByteArrayUnsigned();
			result.P = key.P.ToByteArrayUnsigned();
			result.Q = key.Q.ToByteArrayUnsigned();
			result.D = ToFixedLengthBytes(key.Exponent, result.Modulus.Length);
			result.DP = ToFixedLengthBytes(key.DP, result.P.Length);
			result.DQ = ToFixedLengthBytes(key.DQ, result.Q.Length);
			result.InverseQ = ToFixedLengthBytes(key.QInv, result.Q.Length);
			return result;
		}

		/// <summary>
		/// Compares parsed distinguished names instead of raw strings. A parse failure on either
		/// side counts as no match, so such certificates are kept rather than removed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool SubjectsMatch(string expected, string actual)
		{
			try
			{
				X509Name expectedName = new X509Name(expected);
				X509Name actualName = new X509Name(actual);
				return expectedName.Equivalent(actualName);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Fills length random bytes and clears the top bit of the first byte, so the signed
		/// big-endian BigInteger is non-negative. With 16 bytes the serial has at most 127 bits.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private BigInteger CreateSerialNumber(int length)
		{
			byte[] bytes = new byte[length];
			new SecureRandom().NextBytes(bytes);
			bytes[0] &= 127;
			return new BigInteger(bytes);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private AsymmetricCipherKeyPair GenerateKeyPair(int keySize)
		{
			RsaKeyPairGenerator rsaKeyPairGenerator = new RsaKeyPairGenerator();
			rsaKeyPairGenerator.Init(new KeyGenerationParameters(new SecureRandom(), keySize));
			return rsaKeyPairGenerator.GenerateKeyPair();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private X509Certificate2 GenerateCertificate(CertificateSpec.CertificateRequest request, AsymmetricCipherKeyPair keyPair)
		{
			// Issuer and subject are taken straight from the request, and if either is null the
			// Name access throws. Signing uses the key pair's own private key. The
			// X509Certificate2 rebuilt from the DER encoding carries no private key.
			X509V3CertificateGenerator x509V3CertificateGenerator = new X509V3CertificateGenerator();
			x509V3CertificateGenerator.SetIssuerDN(new X509Name(request.Issuer.Name));
			x509V3CertificateGenerator.SetSubjectDN(new X509Name(request.Subject.Name));
			x509V3CertificateGenerator.SetPublicKey(keyPair.Public);
			x509V3CertificateGenerator.SetSerialNumber(CreateSerialNumber(16));
			x509V3CertificateGenerator.SetSignatureAlgorithm(StringLookup.ResourceStrings.GetString2(3786));
			x509V3CertificateGenerator.SetNotBefore(request.NotBefore);
			x509V3CertificateGenerator.SetNotAfter(request.NotAfter);
			KeyPurposeID[] extendedKeyUsage =
			{
				KeyPurposeID.IdKPClientAuth,
				KeyPurposeID.IdKPServerAuth
			};
			// The extension is added only when at least one name was supplied, since GeneralNames
			// must hold at least one entry.
			if (request.SubjectAlternativeNames.Count > 0)
			{
				GeneralNames instance = GeneralNames.GetInstance(new DerSequence(request.SubjectAlternativeNames.ToArray()));
				x509V3CertificateGenerator.AddExtension(X509Extensions.SubjectAlternativeName, critical: false, instance);
			}
			x509V3CertificateGenerator.AddExtension(X509Extensions.ExtendedKeyUsage, critical: false, new ExtendedKeyUsage(extendedKeyUsage));
			// TLS server use of an RSA key requires the digitalSignature and keyEncipherment bits.
			x509V3CertificateGenerator.AddExtension(X509Extensions.KeyUsage, critical: true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
			// Marks the certificate as an end-entity, not a certificate authority.
			x509V3CertificateGenerator.AddExtension(X509Extensions.BasicConstraints, critical: true, new BasicConstraints(cA: false));
			return new X509Certificate2(x509V3CertificateGenerator.Generate(keyPair.Private).GetEncoded());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddToStore(StoreName storeName, X509Certificate2 certificate)
		{
			// Always targets the local machine location, so writing requires rights to the machine
			// stores.
			X509Store x509Store = new X509Store(storeName, StoreLocation.LocalMachine);
			x509Store.Open(OpenFlags.ReadWrite | OpenFlags.MaxAllowed | OpenFlags.OpenExistingOnly);
			x509Store.Add(certificate);
			x509Store.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private RSACryptoServiceProvider CreatePersistedKey(RsaPrivateCrtKeyParameters key)
		{
			// Each call creates a new machine-store container named by a fresh GUID, holding the
			// key as an exchange key.
			CspParameters cspParameters = new CspParameters(1, StringLookup.ResourceStrings.GetString2(3816))
			{
				Flags = CspProviderFlags.UseMachineKeyStore,
				KeyContainerName = Guid.NewGuid().ToString(),
				KeyNumber = (int)KeyNumber.Exchange,
				CryptoKeySecurity = new CryptoKeySecurity()
			};
			RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(cspParameters);
			RSAParameters parameters = ToRsaParameters(key);
			// PersistKeyInCsp is set before the import so the imported key is kept in the
			// container instead of being discarded with the provider.
			rsaProvider.PersistKeyInCsp = true;
			rsaProvider.ImportParameters(parameters);
			// Reopens the same container with UseExistingKey and passes its security descriptor,
			// with an added read rule for the built-in Users group. Supplying CryptoKeySecurity on
			// open is what applies that rule to the container. The reopened provider is returned,
			// not the first one.
			CspParameters existingKeyParameters = new CspParameters(rsaProvider.CspKeyContainerInfo.ProviderType, rsaProvider.CspKeyContainerInfo.ProviderName, rsaProvider.CspKeyContainerInfo.KeyContainerName)
			{
				Flags = (CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey),
				CryptoKeySecurity = rsaProvider.CspKeyContainerInfo.CryptoKeySecurity
			};
			existingKeyParameters.CryptoKeySecurity.AddAccessRule(new CryptoKeyAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), CryptoKeyRights.GenericRead, AccessControlType.Allow));
			return new RSACryptoServiceProvider(existingKeyParameters)
			{
				PersistKeyInCsp = true
			};
		}
	}
}
