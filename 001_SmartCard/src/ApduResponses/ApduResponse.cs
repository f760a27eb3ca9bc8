/*
 * A serializable APDU reply with no data beyond the inherited hex. As with ApduCommand, equality
 * compares the converted bytes element by element and returns false for null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using ApduBases;
namespace ApduResponses
{
    [DataContract]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class ApduResponse : ApduBase, IEquatable<ApduResponse>
    {
        public ApduResponse()
        {
        }
        public ApduResponse(string apdu)
            : base(apdu)
        {
        }
        /// <summary>
        /// Debugger text: a prefix string followed by the raw hex.
        /// </summary>
        private string DebuggerDisplay
        {
            get
            {
                return StringTable.StringTable.GetString(5338) + Apdu;
            }
        }
        public bool Equals(ApduResponse other)
        {
            return other != null && GetBytes().SequenceEqual(other.GetBytes());
        }
    }
}
