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
        protected override EmptyRecord Parse(byte[] body, Encoding encoding)
        {
            return JsonSerializer.FromJsonWithEncoding<SignatureRequest>(encoding.GetString(body), encoding);
        }

        protected override RootRecord Process(EmptyRecord record)
        {
            try
            {
                SignatureRequest request = (SignatureRequest)record;
                SecureDocument document = new SecureDocument();
                byte[] key = request.GetKeyBytes();
                // With a null or empty key no cipher is set up.
                if (key != null && key.Length > 0)
                {
                    // InitializeCipher takes the key as a hex string, as in DocumentRuleTests.
                    document.InitializeCipher(BinaryConverter.BytesToHex(key), request.KeyAlgorithm);
                }

                // A malformed URL makes new Uri throw, which lands in the catch below.
                // DocumentTests checks that the cookie reaches the server as the SOAPAction
                // header.
                document.DownloadFromUri(new Uri(request.Url), request.Cookie);
                document.SaveToNewTempFile();
                // The file is saved before the reference is issued, so every stored reference has
                // a file, and the hash is taken from that file.
                string sessionRef = SessionStore.AddDocument(document);
                return new SessionFault(sessionRef, document.ComputeFileDigest(request.HashAlgorithm));
            }
            catch (Exception ex)
            {
                // Every failure becomes an InternalError reply instead of an exception.
                return new SessionFault(ErrorCategory.InternalError, ex);
            }
        }
    }
}
