/*
 * A data contract for sending several command APDUs together, with the session they belong to and
 * an optional timeout. They are serialized under the names apducommands, session and timeout.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using EmptyContracts;
using Smartcard.Commands;

namespace Smartcard.Requests
{
    [DataContract]
    public class ApduBatchRequest : EmptyRecord
    {
        [DataMember(Name = "apducommands")]
        public ICollection<ApduCommand> ApduCommands { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [DataMember(Name = "session")]
        public string Session { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Nullable, so a request can leave the timeout out altogether.
        /// </summary>
        [DataMember(Name = "timeout")]
        public int? Timeout { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
