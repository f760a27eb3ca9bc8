namespace LocalApi
{
	/// <summary>
	/// HTTP methods, header names, content type and URL actions that ApiServer compares and writes.
	/// </summary>
	public static class HttpRequestConstants
	{
		public const string Options = "OPTIONS";
		public const string Post = "POST";
		public const string Allow = "Allow";
		public const string AccessControlAllowOrigin = "Access-Control-Allow-Origin";
		public const string Asterisk = "*";
		public const string ApplicationJson = "application/json";
		public const string Sign = "sign";
		public const string Activate = "activate";
		public const string Ping = "ping";
		public const string SessionIdHeader = "SessionId";
		public const string SessionId = "SessionId";
	}
}
