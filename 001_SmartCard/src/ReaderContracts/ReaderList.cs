/*
 * Data contract that adds a collection of Cards.CardInfo entries, serialized as "readers", to the
 * ErrorResponse base type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ReaderContracts
{
    [DataContract]
    public class ReaderList : ErrorResponses.ErrorResponse
    {
        /// <summary>
        /// Null until assigned; the setter stores the caller's collection reference itself, so
        /// later changes to that collection show through here.
        /// </summary>
        private ICollection<Cards.CardInfo> readers;

        [DataMember(Name = "readers")]
        public ICollection<Cards.CardInfo> Readers
        {
            get
            {
                return readers;
            }

            set
            {
                readers = value;
            }
        }
    }
}
