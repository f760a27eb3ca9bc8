using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace DocumentModel
{
    /// <summary>
    /// Data contract holding binary content and its content type, serialized as "content" and
    /// "contenttype".
    /// </summary>
    [DataContract]
    public class ContentPayload : BaseContracts.RootRecord
    {
        /// <summary>
        /// Stores the given array reference as it is, and null is accepted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ContentPayload(string contenttype, byte[] content)
        {
            ContentType = contenttype;
            Content = content;
        }

        /// <summary>
        /// Content
        /// </summary>
        [DataMember(Name = "content")]
        public byte[] Content
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Content type
        /// </summary>
        [DataMember(Name = "contenttype")]
        public string ContentType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }
}
