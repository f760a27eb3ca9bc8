/*
 * Adds an optional Pin range to the hex APDU. Equality compares only the converted APDU bytes, so
 * two commands with the same bytes are equal even when their Pin values differ.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using ApduBases;
using Ranges;
namespace ApduCommands
{
    [DataContract]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class ApduCommand : ApduBase, IEquatable<ApduCommand>
    {
        private ByteRange pin;
        public ApduCommand()
        {
        }
        public ApduCommand(string apdu)
            : base(apdu)
        {
        }
        public ApduCommand(string apdu, ByteRange pin)
            : this(apdu)
        {
            Pin = pin;
        }
        [DataMember(Name = "pin")]
        public ByteRange Pin
        {
            get
            {
                return pin;
            }
            set
            {
                pin = value;
            }
        }
        /// <summary>
        /// Text shown in the debugger: the format string gets the hex APDU and whether a Pin is
        /// set.
        /// </summary>
        private string DebuggerDisplay
        {
            get
            {
                return string.Format(StringTable.StringTable.GetString(14020), Apdu, HasPin);
            }
        }
        private bool HasPin
        {
            get
            {
                return Pin != null;
            }
        }
        /// <summary>
        /// Null gives false. Otherwise both sides are converted from hex to bytes and compared
        /// element by element.
        /// </summary>
        public bool Equals(ApduCommand other)
        {
            return other != null && GetBytes().SequenceEqual(other.GetBytes());
        }
    }
}
