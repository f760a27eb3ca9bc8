/*
 * Serializable record with one string, SessionRef, written as "sessionref"; it adds nothing else
 * to EmptyRecord.
 */
using System.Runtime.Serialization;
using EmptyContracts;
namespace SessionReferences
{
    [DataContract]
    public class SessionReference : EmptyRecord
    {
        private string sessionRef;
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
