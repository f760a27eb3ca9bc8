/*
 * Data contract pairing a session reference with a hash algorithm name, keyed "sessionref" and
 * "hashalg".
 */
using System.Runtime.Serialization;

namespace SessionHashes
{
    [DataContract()]
    public class SessionHashInfo : EmptyContracts.EmptyRecord

    {
        [DataMember(Name = "hashalg")]
        public string HashAlgorithm { get; set; }
        [DataMember(Name = "sessionref")]
        public string SessionRef { get; set; }
    }
}
