/*
 * Abstract base for sending a batch of commands to a reader in a session and returning the
 * responses.
 */
using System.Collections.Generic;
using ApduCommands;
using ApduResponses;
namespace ApduTransport
{
    public abstract class ApduProcessor
    {
        /// <summary>
        /// Static, so every subclass shares this single object.
        /// </summary>
        protected static readonly object syncRoot;
        public abstract ICollection<ApduResponse> TransmitCommands(IEnumerable<ApduCommand> commands, string reader, string session, int? timeout);
        protected ApduProcessor()
        {
        }
        static ApduProcessor()
        {
            syncRoot = new object();
        }
    }
}
