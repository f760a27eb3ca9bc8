/*
 * Data contract that adds a session reference string, serialized as "sessionref", to the Faults
 * ErrorResponse base type.
 */
using System.Runtime.Serialization;
using Faults;

namespace SessionContracts
{
    [DataContract]
    public class SessionRecord : ErrorResponse
    {
        private string sessionRef;

        /// <summary>
        /// The only constructor requires a reference, which it passes through the property setter
        /// and stores as given, null included.
        /// </summary>
        public SessionRecord(string sessionReference)
        {
            SessionRef = sessionReference;
        }

        [DataMember(Name = "sessionref")]
        public string SessionRef
        {
            get
            {
                return sessionRef;
            }

            set
            {
                sessionRef = value;
            }
        }
    }
}
