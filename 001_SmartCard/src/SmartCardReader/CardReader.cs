namespace SmartCardReader
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using System.Text;

	using CardHandles;
	using ContextHandles;
	using JetBrains.Annotations;
	using log4net;
	using SmartCard;
	using SmartCardErrors;
	using WinScard;

	/// <summary>
	/// Owns one smart-card resource manager context. Every reader query and connection goes through
	/// it, and Dispose releases it.
	/// </summary>
	public sealed class CardReader : IDisposable
	{
		private const uint PollIntervalMilliseconds = 10;
		private const uint StatePresent = 0x20;
		private const int ScardETimeout = unchecked((int)0x8010000A);
		private const int ScardENoReadersAvailable = unchecked((int)0x8010002E);

		private static readonly ILog Log = LogManager.GetLogger(typeof(CardReader));
		private readonly ContextHandle hContext;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private CardReader(ContextScope scope)
		{
			Log.Debug($"Establishing context with protocol {scope}");
			// A nonzero result throws here, so a constructed instance always holds a context the
			// API accepted.
			SmartCardException.ThrowIfError(NativeMethods.SCardEstablishContext((uint)scope, IntPtr.Zero, IntPtr.Zero, out this.hContext));
		}

		[NotNull]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static CardReader ForSystem()
		{
			return new CardReader(ContextScope.System);
		}

		[NotNull]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static CardReader ForTerminal()
		{
			return new CardReader(ContextScope.Terminal);
		}

		[NotNull]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static CardReader ForUser()
		{
			return new CardReader(ContextScope.User);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// This skips handles that were never set or hold zero or minus one. SafeHandle makes a
			// repeated Dispose harmless.
			if (this.hContext != null && !this.hContext.IsInvalid)
			{
				this.hContext.Dispose();
			}
		}

		[NotNull]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CardSession Connect([NotNull] string reader)
		{
			Log.Debug("Getting state for reader " + reader);
			// This waits up to two seconds for a card, then opens a shared session over any
			// protocol.
			return this.WaitForChange(reader, TimeSpan.FromSeconds(2));
		}

		[NotNull]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerable<string> GetReaders()
		{
			Log.Debug("Getting readers");
			int cch = 0;
			// The first call passes no buffer and only reports the needed length in cch. The
			// second call fills a buffer of that length. With no reader attached the first call
			// answers SCARD_E_NO_READERS_AVAILABLE, which is the empty list.
			int result = NativeMethods.SCardListReaders(this.hContext, null, null, ref cch);
			if (result == ScardENoReadersAvailable)
			{
				return new string[0];
			}
			SmartCardException.ThrowIfError(result);
			byte[] buffer = new byte[cch];
			SmartCardException.ThrowIfError(NativeMethods.SCardListReaders(this.hContext, null, buffer, ref cch));

			// The result is a multi-string: names separated by NUL and ended by an extra NUL. new
			// char[1] is a single NUL separator, and RemoveEmptyEntries drops the empty pieces.
			string[] readerNames = Encoding.ASCII.GetString(buffer).Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
			Log.Debug("List of readers: " + string.Join(Environment.NewLine, readerNames));
			return readerNames;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public uint GetReaderStatus([NotNull] string reader)
		{
			Log.Debug("Getting reader type");
			ReaderState[] rgReaderStates = CreateReaderStates(reader);
			// A timeout of 0 makes the call return at once with the current state instead of
			// waiting.
			SmartCardException.ThrowIfError(NativeMethods.SCardGetStatusChange(this.hContext, 0, rgReaderStates, (uint)rgReaderStates.Length));
			uint rdrType = rgReaderStates[0].dwEventState;
			Log.Debug($"Reader type: {rdrType}");
			return rdrType;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool Has(uint a, uint b)
		{
			// This is true only when every bit of b is set in a. A b of 0 is always true.
			return (a & b) == b;
		}

		[NotNull]
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static ReaderState[] CreateReaderStates([NotNull] string reader)
		{
			ReaderState[] rgReaderStates = new ReaderState[1];
			rgReaderStates[0].szReader = reader;
			rgReaderStates[0].dwCurrentState = 0;  // We don't know the current state at the time of
			rgReaderStates[0].dwEventState = 0;    // the call. I.e. we start out in unaware state.
			return rgReaderStates;
		}

		[NotNull]
		[MethodImpl(MethodImplOptions.NoInlining)]
		private CardSession WaitForChange([NotNull] string reader, TimeSpan timeout)
		{
			this.WaitUntilCardPresent(reader, timeout);
			return this.GetCardHandle(reader, ShareMode.Shared, CardProtocol.Any);
		}

		[NotNull]
		[MethodImpl(MethodImplOptions.NoInlining)]
		private CardSession GetCardHandle([NotNull] string reader, ShareMode bShareMode, CardProtocol bPreferredProtocol)
		{
			CardHandle handle = null;
			try
			{
				uint dwActiveProtocol;
				SmartCardException.ThrowIfError(NativeMethods.SCardConnect(this.hContext, reader, (uint)bShareMode, (uint)bPreferredProtocol, out handle, out dwActiveProtocol));
				// The session starts with a transaction already held on the card.
				SmartCardException.ThrowIfError(NativeMethods.SCardBeginTransaction(handle));
				return new CardSession(handle, (CardProtocol)dwActiveProtocol);
			}
			catch
			{
				// If the transaction fails after a successful connect, the card handle is released
				// here before the exception propagates.
				handle?.Dispose();
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WaitUntilCardPresent([NotNull] string reader, TimeSpan timeout)
		{
			ReaderState[] rgReaderStates = CreateReaderStates(reader);
			// A 2 s timeout gives at most 200 polls of 10 ms. The count assumes each call takes
			// the full interval, so real elapsed time can differ.
			for (uint elapsedMillis = 0; elapsedMillis < timeout.TotalMilliseconds; elapsedMillis += PollIntervalMilliseconds)
			{
				// The first poll starts unaware and answers at once with the reader's state in
				// dwEventState; each later one starts from the state the last poll returned, so it
				// waits up to its interval for a change and answers SCARD_E_TIMEOUT if none comes.
				int result = NativeMethods.SCardGetStatusChange(this.hContext, PollIntervalMilliseconds, rgReaderStates, (uint)rgReaderStates.Length);
				if (result != ScardETimeout)
				{
					SmartCardException.ThrowIfError(result);
				}
				if (Has(rgReaderStates[0].dwEventState, StatePresent))
				{
					return;
				}
				rgReaderStates[0].dwCurrentState = rgReaderStates[0].dwEventState;
			}

			// Reached only when no poll saw the present bit within the timeout.
			throw new SmartCardException(ErrorCode.Timeout, "Timeout waiting for state change.");
		}
	}
}
