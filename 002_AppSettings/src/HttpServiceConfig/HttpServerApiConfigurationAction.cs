namespace HttpServiceConfig
{
	/// <summary>
	/// What HttpServiceConfigurator does with an SSL binding or URL reservation.
	/// </summary>
	public enum HttpServerApiConfigurationAction
	{
		AddOrUpdate,
		Delete
	}
}
