/*
 * Turns nonzero status codes from the smart card calls into exceptions that carry a coarse
 * ErrorCode kind and the raw native code. ThrowIfError is the entry point: zero passes through,
 * and any other value goes to MakeScardException. That method maps a few known codes onto kinds
 * and sends every other code to Unknown.
 */
namespace SmartCardErrors
{
	using System;
	using System.Runtime.CompilerServices;

	[Serializable]
	public class SmartCardException : Exception
	{
		private const uint ScardEUnknownReader = 0x80100009;
		private const uint ScardESharingViolation = 0x8010000B;
		private const uint ScardEReaderUnavailable = 0x80100017;
		private const uint ScardENoReadersAvailable = 0x8010002E;
		private const uint ScardWRemovedCard = 0x80100069;

		private readonly int nativeErrorCode;
		private readonly ErrorCode errorCode;

		/// <summary>
		/// Used for errors detected in managed code, such as a timeout; the native code stays zero
		/// here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal SmartCardException(ErrorCode errorCode, string message)
			: base(message)
		{
			this.errorCode = errorCode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private SmartCardException(ErrorCode errorCode, int nativeErrorCode)
		{
			this.nativeErrorCode = nativeErrorCode;
			this.errorCode = errorCode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int NativeErrorCode()
		{
			return this.nativeErrorCode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ErrorCode Kind()
		{
			return this.errorCode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ThrowIfError(int returnValue)
		{
			if (returnValue != 0)
			{
				throw MakeScardException(returnValue);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static SmartCardException MakeScardException(int errorCode)
		{
			// The cast lets the switch compare against the hex constants, which lie above int
			// range; for example -2146435063 becomes 0x80100009.
			uint code = (uint)errorCode;
			switch (code)
			{
				// Three distinct reader codes collapse into the single ReaderUnavailable kind.
				case ScardEUnknownReader:
				case ScardEReaderUnavailable:
				case ScardENoReadersAvailable:
					return new SmartCardException(ErrorCode.ReaderUnavailable, errorCode);

				case ScardWRemovedCard:
					return new SmartCardException(ErrorCode.RemovedCard, errorCode);

				case ScardESharingViolation:
					return new SmartCardException(ErrorCode.SharingViolation, errorCode);

				default:
					return new SmartCardException(ErrorCode.Unknown, errorCode);
			}
		}
	}
}
