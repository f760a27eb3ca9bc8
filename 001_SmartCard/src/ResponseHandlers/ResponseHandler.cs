/*
 * Takes a JSON request carrying a hex-encoded document and a content type, stores the document
 * encrypted in a new session, and returns that session's record. Every exception in processing is
 * logged and turned into an internal-error fault rather than thrown.
 */
#region

using System;
using System.Text;
using log4net;
using BaseContracts;
using Documents;
using EmptyContracts;
using JsonSerialization;
using ByteConversion;
using SessionContracts;
using SessionFaults;
using RequestHandlers;
using ErrorCategories;

#endregion

namespace ResponseHandlers
{
    internal class ResponseHandler : RequestHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ResponseHandler));

        protected override EmptyRecord Parse(byte[] body, Encoding encoding)
        {
            // The same encoding both decodes the body bytes into text and is passed on to the JSON
            // reader.
            return JsonSerializer.FromJsonWithEncoding<DocumentInfo>(encoding.GetString(body), encoding);
        }

        protected override RootRecord Process(EmptyRecord record)
        {
            try
            {
                // Stale sessions are purged before each new one is added, with a cutoff three
                // hours before now, so at 12:00 the cutoff is 09:00.
                SessionStore.RemoveExpired(DateTime.Now.Subtract(TimeSpan.FromHours(3)));
                DocumentInfo request = (DocumentInfo)record;
                SecureDocument document = new SecureDocument();
                document.CreateAesKey();
                // A key is generated on the document before its hex-decoded content is handed over
                // for storage.
                document.StoreEncrypted(BinaryConverter.HexToBytes(request.Document), request.ContentType);
                // The value returned by SessionStore.AddDocument is wrapped as the reply.
                return new SessionRecord(SessionStore.AddDocument(document));
            }
            catch (Exception ex)
            {
                Log.Error(StringTable.StringTable.GetString(4658), ex);
                // A failed cast, hex decode or store all end here as an InternalError fault.
                return new SessionFault(ErrorCategory.InternalError, ex);
            }
        }
    }
}
