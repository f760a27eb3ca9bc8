using System.Runtime.Serialization;

namespace ApiContracts
{
	/// <summary>
	/// Base of every reply body ApiServer writes as JSON.
	/// </summary>
	[DataContract]
	public class ApiResponse
	{
	}
}
