/*
 * Stores an APDU as hex text for serialization and converts it to bytes on each GetBytes call and
 * back on each SetBytes call.
 */
using System.Runtime.Serialization;
using ByteConversion;
namespace ApduBases
{
    [DataContract]
    public class ApduBase
    {
        private string apdu;
        public ApduBase()
        {
        }
        protected ApduBase(string apdu)
        {
            Apdu = apdu;
        }
        public byte[] GetBytes()
        {
            return BinaryConverter.HexToBytes(Apdu);
        }
        public void SetBytes(byte[] bytes)
        {
            Apdu = BinaryConverter.BytesToHex(bytes);
        }
        [DataMember(Name = "apdu")]
        protected string Apdu
        {
            get
            {
                return apdu;
            }
            // Only the constructor and SetBytes can write the hex.
            private set
            {
                apdu = value;
            }
        }
    }
}
