using System;

namespace CertificateLookup
{
	/// <summary>
	/// No valid certificate with the wanted thumbprint is in the store.
	/// </summary>
	public class CertificateNotFoundException : Exception
	{
	}
}
