using System;

namespace LocalApi
{
	/// <summary>
	/// A request that ApiServer refuses with 400.
	/// </summary>
	public class RequestValidationException : Exception
	{
		public RequestValidationException(string message)
			: base(message)
		{
		}
	}
}
