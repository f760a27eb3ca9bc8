/*
 * Base fault contract carrying an error category, a numeric detail and a message.
 * DocumentHashFault and SessionFault extend it with their own fields.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Faults
{

    [DataContract()]
    public class ErrorResponse : BaseContracts.RootRecord

    {
        private ErrorCategories.ErrorCategory category;
        private int detail;
        private string message;

        [DataMember(Name = "errorcode")]
        public ErrorCategories.ErrorCategory Category { get => category; set => category = value; }
        [DataMember(Name = "errordetail")]
        public int Detail { get => detail; set => detail = value; }
        [DataMember(Name = "errormessage")]
        public string Message { get => message; set => message = value; }

        public ErrorResponse()
        {
        }

        /// <summary>
        /// The message is copied from the exception, so p must be non-null. Detail is set to
        /// ErrorCode only when the inner exception is an ExternalException. In every other case,
        /// including a null inner exception, detail stays 0.
        /// </summary>
        public ErrorResponse(ErrorCategories.ErrorCategory o, Exception p)
        {
            category = o;
            message = p.Message;
            if (p.InnerException is ExternalException externalException)
            {
                detail = externalException.ErrorCode;
            }
        }
    }
}
