/*
 * Keeps an APDU as a hex string, which is the form serialized under the name apdu. Bytes are
 * produced from it, and turned back into it, on demand through BinaryConverter.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using ByteConversion;

namespace Smartcard.Payloads
{
    [DataContract]
    public class ApduPayload
    {
        [DataMember(Name = "apdu")]
        protected string ApduText { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ApduPayload()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ApduPayload(string apdu)
        {
            ApduText = apdu;
        }

        [SpecialName]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetApduBytes()
        {
            // Decodes the stored text on each call. Nothing is cached, so the text is the only
            // state kept.
            return BinaryConverter.HexToBytes(ApduText);
        }

        [SpecialName]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetApduBytes(byte[] value)
        {
            // The private setter leaves this method and the constructor as the only ways to change
            // the stored text.
            ApduText = BinaryConverter.BytesToHex(value);
        }
    }
}
