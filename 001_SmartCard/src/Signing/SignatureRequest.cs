/*
 * Data contract for a signing request. It carries a cookie, the hash and key algorithm names, a
 * URL, and a key whose bytes are stored as a string under "key".
 */
using System.Runtime.Serialization;

namespace Signing
{
    [DataContract()]
    public class SignatureRequest : EmptyContracts.EmptyRecord

    {
        [DataMember(Name = "cookie")]
        public string Cookie { get; set; }
        [DataMember(Name = "hashalg")]
        public string HashAlgorithm { get; set; }
        [DataMember(Name = "keyalg")]
        public string KeyAlgorithm { get; set; }
        /// <summary>
        /// Protected, so the key is written and read as bytes only through GetKeyBytes and
        /// SetKeyBytes.
        /// </summary>
        [DataMember(Name = "key")]
        protected string Key { get; set; }
        public byte[] GetKeyBytes() => ByteConversion.BinaryConverter.HexToBytes(Key);
        public void SetKeyBytes(byte[] o) => Key = ByteConversion.BinaryConverter.BytesToHex(o);
        [DataMember(Name = "url")]
        public string Url { get; set; }

        public SignatureRequest()
        {
        }
    }
}
