using System;
using System.Text;
using BaseContracts;
using DocumentFaults;
using EmptyContracts;
using ErrorCategories;
using JsonSerialization;
using SessionHashes;
using RequestHandlers;

namespace PublicHandlers
{
    /// <summary>
    /// The hash of a stored document.
    /// </summary>
    internal class PublicHandler : RequestHandler
    {
        protected override EmptyRecord Parse(byte[] body, Encoding encoding)
        {
            return JsonSerializer.FromJsonWithEncoding<SessionHashInfo>(encoding.GetString(body), encoding);
        }

        protected override RootRecord Process(EmptyRecord record)
        {
            try
            {
                SessionHashInfo request = (SessionHashInfo)record;
                // An unknown reference throws and lands in the catch. An unknown algorithm does
                // not throw: DocumentTests gets category 0 and no hash.
                return new DocumentHashFault(SessionStore.GetDocument(request.SessionRef).ComputeFileDigest(request.HashAlgorithm));
            }
            catch (Exception ex)
            {
                return new DocumentHashFault(ErrorCategory.InternalError, ex);
            }
        }
    }
}
