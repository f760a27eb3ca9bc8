/*
 * A command APDU stored as hex text through ApduPayload. Equality compares the bytes decoded from
 * that text, so two commands are equal when their decoded bytes match, even if their strings
 * differ.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Smartcard.Payloads;

namespace Smartcard.Commands
{
    [DataContract]
    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
    public class ApduCommand : ApduPayload, IEquatable<ApduCommand>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApduCommand()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApduCommand(string rapdu)
            : base(rapdu)
        {
        }

        private string DebuggerDisplay
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return $"NNvUNKuZQiM{ApduText})";
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(ApduCommand o)
        {
            // A null argument gives false. Both sides' text is decoded again on every comparison.
            return o != null && GetApduBytes().SequenceEqual(o.GetApduBytes());
        }
    }
}
