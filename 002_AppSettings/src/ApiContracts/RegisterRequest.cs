using System.Runtime.Serialization;

namespace ApiContracts
{
	/// <summary>
	/// Body of activate, as the card proxy posts it: {"version": "..."}.
	/// </summary>
	[DataContract]
	public class RegisterRequest
	{
		[DataMember(Name = "version")]
		public string SmartCardSessionValidTimeSeconds { get; set; }
	}
}
