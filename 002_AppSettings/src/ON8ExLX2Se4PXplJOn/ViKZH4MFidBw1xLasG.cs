using System;

namespace ON8ExLX2Se4PXplJOn
{
	/// <summary>
	/// No valid certificate with the wanted thumbprint is in the store.
	/// </summary>
	public class ViKZH4MFidBw1xLasG : Exception
	{
	}
}
