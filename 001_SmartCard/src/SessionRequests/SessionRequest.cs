/*
 * Serializable request bundling APDU commands, a session string and an optional timeout. These are
 * the same values ApduProcessor.TransmitCommands takes, apart from the reader name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ApduCommands;
using EmptyContracts;
namespace SessionRequests
{
    [DataContract]
    public class SessionRequest : EmptyRecord
    {
        /// <summary>
        /// The setter stores the reference it is given and does not copy the collection.
        /// </summary>
        private ICollection<ApduCommand> commands;
        private string session;
        /// <summary>
        /// Nullable: null means no timeout was given, which stays distinct from 0.
        /// </summary>
        private int? timeout;
        [DataMember(Name = "apducommands")]
        public ICollection<ApduCommand> Commands
        {
            get
            {
                return commands;
            }
            set
            {
                commands = value;
            }
        }
        [DataMember(Name = "session")]
        public string Session
        {
            get
            {
                return session;
            }
            set
            {
                session = value;
            }
        }
        [DataMember(Name = "timeout")]
        public int? Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }
        public SessionRequest()
        {
        }
    }
}
