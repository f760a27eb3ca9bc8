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
        protected override EmptyRecord Parse(byte[] o, Encoding p)
        {
            return JsonSerializer.FromJsonWithEncoding<SessionHashInfo>(p.GetString(o), p);
        }

        protected override RootRecord Process(EmptyRecord o)
        {
            try
            {
                SessionHashInfo m = (SessionHashInfo)o;
                return new DocumentHashFault(SessionStore.GetDocument(m.SessionRef).ComputeFileDigest(m.HashAlgorithm));
            }
            catch (Exception ex)
            {
                return new DocumentHashFault(ErrorCategory.InternalError, ex);
            }
        }
    }
}
