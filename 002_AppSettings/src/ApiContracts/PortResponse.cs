using System.Runtime.Serialization;

namespace ApiContracts
{
	/// <summary>
	/// Reply to activate; the caller reads it as {"port": N}.
	/// </summary>
	[DataContract]
	public class PortResponse : ApiResponse
	{
		[DataMember(Name = "port")]
		public int HttpListenerPort { get; set; }
	}
}
