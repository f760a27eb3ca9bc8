using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace DocumentModel
{
    /// <summary>
    /// Serialized with the member names "document" and "contenttype" rather than the property
    /// names.
    /// </summary>
    [DataContract]
    public class DocumentPayload : EmptyContracts.EmptyRecord
    {
        #region Parameters

        /// <summary>
        /// Document
        /// </summary>
        [DataMember(Name = "document")]
        public string Document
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

        #endregion
    }
}
