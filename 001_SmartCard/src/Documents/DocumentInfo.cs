/*
 * Data contract naming a document and its content type. It derives from EmptyRecord rather than
 * RootRecord.
 */
using System.Runtime.Serialization;

namespace Documents
{
    [DataContract()]
    public class DocumentInfo : EmptyContracts.EmptyRecord

    {
        [DataMember(Name = "document")]
        public string Document { get; set; }
        [DataMember(Name = "contenttype")]
        public string ContentType { get; set; }
    }
}
