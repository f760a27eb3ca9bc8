/*
 * Data contract pairing an integer index with a byte payload. The payload is kept as a string
 * produced by BinaryConverter.BytesToHex and is turned back into bytes by HexToBytes on each read.
 */
using System;
using System.Runtime.Serialization;

namespace DataReferences
{
    [DataContract()]
    public class DataReference : BaseContracts.RootRecord

    {
        [DataMember(Name = "ref")]
        public int Index { get; set; }
        /// <summary>
        /// Serialized as "data" but protected, so outside code reaches it only through GetDataBytes
        /// and SetDataBytes.
        /// </summary>
        [DataMember(Name = "data")]
        protected string Data { get; set; }
        public byte[] GetDataBytes() => ByteConversion.BinaryConverter.HexToBytes(Data);
        public void SetDataBytes(byte[] o) => Data = ByteConversion.BinaryConverter.BytesToHex(o);

        public DataReference(int o, byte[] p)
        {
            Index = o;
            SetDataBytes(p);
        }
    }
}
