/*
 * Data contract that adds an integer card status, serialized under the name "cardstatus", to the
 * ErrorResponse base type.
 */
using System.Runtime.Serialization;

namespace CardStatusContracts
{
    [DataContract]
    public class CardStatusRecord : ErrorResponses.ErrorResponse
    {
        /// <summary>
        /// Holds 0 until the property is set.
        /// </summary>
        private int cardStatus;

        [DataMember(Name = "cardstatus")]
        public int CardStatus
        {
            get
            {
                return cardStatus;
            }

            set
            {
                cardStatus = value;
            }
        }
    }
}
