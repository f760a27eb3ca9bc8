using System;

namespace LocalApi
{
	/// <summary>
	/// No activated session for the caller; ApiServer answers 400.
	/// </summary>
	public class SessionNotFoundException : Exception
	{
		public SessionNotFoundException(string message)
			: base(message)
		{
		}
	}
}
