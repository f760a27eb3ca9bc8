/*
 * Serializable error part of a reply: a category under "errorcode" and a plain integer detail
 * under "errordetail", added on top of RootRecord.
 */
using System.Runtime.Serialization;
using BaseContracts;
using ErrorCategories;
namespace ErrorResponses
{
    [DataContract]
    public class ErrorResponse : RootRecord
    {
        /// <summary>
        /// SessionResponse.HasError treats a zero value here as no error.
        /// </summary>
        private ErrorCategory errorCode;
        private int errorDetail;
        [DataMember(Name = "errorcode")]
        public ErrorCategory ErrorCode
        {
            get
            {
                return errorCode;
            }
            set
            {
                errorCode = value;
            }
        }
        [DataMember(Name = "errordetail")]
        public int ErrorDetail
        {
            get
            {
                return errorDetail;
            }
            set
            {
                errorDetail = value;
            }
        }
    }
}
