/*
 * Serializable record carrying only a session string under the name "session"; a missing value
 * stays null.
 */
using System.Runtime.Serialization;
using EmptyContracts;
namespace SessionInfos
{
    [DataContract]
    public class SessionInfo : EmptyRecord
    {
        private string session;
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
    }
}
