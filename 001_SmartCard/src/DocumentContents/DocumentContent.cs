/*
 * Data contract holding content bytes together with their content type. Unlike the string-backed
 * contracts, Content is a byte array that is serialized directly under "content".
 */
using System.Runtime.Serialization;

namespace DocumentContents
{
    [DataContract()]
    public class DocumentContent : BaseContracts.RootRecord

    {
        [DataMember(Name = "content")]
        public byte[] Content { get; set; }
        [DataMember(Name = "contenttype")]
        public string ContentType { get; set; }

        public DocumentContent(string o, byte[] p)
        {
            ContentType = o;
            Content = p;
        }
    }
}
