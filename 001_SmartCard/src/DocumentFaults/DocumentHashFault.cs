/*
 * Error response that also reports a document hash. The hash is stored as a string under
 * "documenthash" and converted to and from bytes through BinaryConverter by the get and set
 * methods.
 */
using System;
using System.Runtime.Serialization;

namespace DocumentFaults
{
    [DataContract()]
    public class DocumentHashFault : Faults.ErrorResponse
    {
        [DataMember(Name = "documenthash")]
        protected string DocumentHash { get; set; }
        public byte[] GetDocumentHashBytes() => ByteConversion.BinaryConverter.HexToBytes(DocumentHash);
        public void SetDocumentHashBytes(byte[] o) => DocumentHash = ByteConversion.BinaryConverter.BytesToHex(o);

        public DocumentHashFault()
        {
        }

        /// <summary>
        /// Category and message come from the exception through the base constructor, and the hash
        /// stays unset.
        /// </summary>
        public DocumentHashFault(ErrorCategories.ErrorCategory o, Exception p) : base(o, p)
        {
        }

        /// <summary>
        /// Sets only the hash, so the inherited category, detail and message keep their defaults.
        /// </summary>
        public DocumentHashFault(byte[] o)
        {
            SetDocumentHashBytes(o);
        }
    }
}
