using System.Runtime.Serialization;

namespace ApiContracts
{
	/// <summary>
	/// Reply to sign: the tracked session's tag and port.
	/// </summary>
	[DataContract]
	public class TokenResponse : ApiResponse
	{
		[DataMember(Name = "commonname")]
		public string CommonName { get; set; }

		[DataMember(Name = "certificate")]
		public int Certificate { get; set; }
	}
}
