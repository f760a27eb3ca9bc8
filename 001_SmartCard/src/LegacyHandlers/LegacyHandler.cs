using System;
using System.Text;
using BaseContracts;
using ByteConversion;
using Documents;
using EmptyContracts;
using ErrorCategories;
using JsonSerialization;
using SessionFaults;
using Signing;
using RequestHandlers;

namespace LegacyHandlers
{
    /// <summary>
    /// Downloads a document (decrypting it when a key is given), stores it and answers with its
    /// reference and hash.
    /// </summary>
    internal class LegacyHandler : RequestHandler
    {
        protected override EmptyRecord Parse(byte[] o, Encoding p)
        {
            return JsonSerializer.FromJsonWithEncoding<SignatureRequest>(p.GetString(o), p);
        }

        protected override RootRecord Process(EmptyRecord o)
        {
            try
            {
                SignatureRequest m = (SignatureRequest)o;
                SecureDocument document = new SecureDocument();
                byte[] key = m.GetKeyBytes();
                if (key != null && key.Length > 0)
                {
                    document.InitializeCipher(BinaryConverter.BytesToHex(key), m.KeyAlgorithm);
                }

                document.DownloadFromUri(new Uri(m.Url), m.Cookie);
                document.SaveToNewTempFile();
                string sessionRef = SessionStore.AddDocument(document);
                return new SessionFault(sessionRef, document.ComputeFileDigest(m.HashAlgorithm));
            }
            catch (Exception ex)
            {
                return new SessionFault(ErrorCategory.InternalError, ex);
            }
        }
    }
}
