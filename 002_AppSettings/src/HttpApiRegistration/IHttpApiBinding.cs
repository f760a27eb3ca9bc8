namespace HttpApiRegistration
{
	/// <summary>
	/// Reserves a port with its SSL binding and URL reservation for a client, and releases them.
	/// </summary>
	public interface IHttpApiBinding
	{
		int Register(string clientCertSerialNumber);

		void Unregister(string clientCertSerialNumber, int port);
	}
}
