/*
 * Error response tied to a session, carrying a session reference and a document hash. The hash is
 * kept as a string under "documenthash" and reached as bytes through the get and set methods.
 */
using System;
using System.Runtime.Serialization;

namespace SessionFaults
{
    [DataContract()]
    public class SessionFault : Faults.ErrorResponse
    {
        [DataMember(Name = "sessionref")]
        public string SessionRef { get; set; }
        [DataMember(Name = "documenthash")]
        protected string DocumentHash { get; set; }
        public byte[] GetDocumentHashBytes() => ByteConversion.BinaryConverter.HexToBytes(DocumentHash);
        public void SetDocumentHashBytes(byte[] o) => DocumentHash = ByteConversion.BinaryConverter.BytesToHex(o);

        public SessionFault()
        {
        }

        /// <summary>
        /// Category and message come from the exception, while the session reference and hash stay
        /// unset.
        /// </summary>
        public SessionFault(ErrorCategories.ErrorCategory o, Exception p) : base(o, p)
        {
        }

        /// <summary>
        /// Sets only the session reference and hash, leaving the inherited error fields at their
        /// defaults.
        /// </summary>
        public SessionFault(string o, byte[] p)
        {
            SessionRef = o;
            SetDocumentHashBytes(p);
        }
    }
}
