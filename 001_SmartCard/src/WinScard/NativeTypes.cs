namespace WinScard
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// SCARD_READERSTATEA: the caller sets dwCurrentState, the API reports into dwEventState.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ReaderState
    {
        public string szReader;
        public IntPtr pvUserData;
        public uint dwCurrentState;
        public uint dwEventState;
        public uint cbAtr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] rgbAtr;
    }

    /// <summary>
    /// SCARD_IO_REQUEST: the protocol and the length of this structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IoRequest
    {
        public uint dwProtocol;
        public uint cbPciLength;
    }

    internal enum ContextScope : uint
    {
        User = 0,
        Terminal = 1,
        System = 2
    }

    internal enum ShareMode : uint
    {
        Exclusive = 1,
        Shared = 2,
        Direct = 3
    }

    [Flags]
    internal enum CardProtocol : uint
    {
        Undefined = 0,
        T0 = 1,
        T1 = 2,
        Raw = 0x10000,
        Any = T0 | T1
    }

    /// <summary>
    /// The state SCardStatus reports for a connected card.
    /// </summary>
    internal enum CardStatus
    {
        Unknown = 0,
        Absent = 1,
        Present = 2,
        Swallowed = 3,
        Powered = 4,
        Negotiable = 5,
        Specific = 6
    }
}
