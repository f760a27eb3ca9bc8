/*
 * Serializable reply that extends ErrorResponse with the list of APDU responses.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ApduResponses;
using ErrorResponses;
namespace SessionResponses
{
    [DataContract]
    public class SessionResponse : ErrorResponse
    {
        private ICollection<ApduResponse> apduResponses;
        /// <summary>
        /// Any nonzero ErrorCode counts as an error. Because 0 is the enum's default, a freshly
        /// built response reports none.
        /// </summary>
        public bool HasError()
        {
            return ErrorCode != 0;
        }
        [DataMember(Name = "apduresponses")]
        public ICollection<ApduResponse> ApduResponses
        {
            get
            {
                return apduResponses;
            }
            set
            {
                apduResponses = value;
            }
        }
        public SessionResponse()
        {
        }
    }
}
