using System;

namespace JnoAMj93o1pjA7sgjB
{
	/// <summary>
	/// A caller's executable failed AssemblyVerifier's check.
	/// </summary>
	public class lQrZMMdQfDggHK6YZy : Exception
	{
		public lQrZMMdQfDggHK6YZy(string message)
			: base(message)
		{
		}

		public lQrZMMdQfDggHK6YZy(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
