using System.Text;
using BaseContracts;
using DocumentContents;
using Documents;
using EmptyContracts;
using JsonSerialization;
using SessionReferences;
using RequestHandlers;

namespace ClientHandlers
{
    /// <summary>
    /// The content and content type of a stored document.
    /// </summary>
    internal class ClientHandler : RequestHandler
    {
        protected override EmptyRecord Parse(byte[] body, Encoding encoding)
        {
            return JsonSerializer.FromJsonWithEncoding<SessionReference>(encoding.GetString(body), encoding);
        }

        protected override RootRecord Process(EmptyRecord record)
        {
            // Unlike LegacyHandler and PublicHandler, nothing is caught here, so a failed lookup
            // or load leaves Process as an exception.
            SecureDocument document = SessionStore.GetDocument(((SessionReference)record).SessionRef);
            document.LoadFromTempFile();
            // The bytes are cloned before ClearPayload, so the reply does not share the array that
            // gets cleared.
            byte[] content = (byte[])document.GetPayload().Clone();
            document.ClearPayload();
            return new DocumentContent(document.GetContentType(), content);
        }
    }
}
