using System;

namespace Verification
{
	/// <summary>
	/// A caller's executable failed AssemblyVerifier's check.
	/// </summary>
	public class AssemblyVerificationException : Exception
	{
		public AssemblyVerificationException(string message)
			: base(message)
		{
		}

		public AssemblyVerificationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
