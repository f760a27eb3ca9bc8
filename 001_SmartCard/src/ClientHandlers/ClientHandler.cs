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
        protected override EmptyRecord Parse(byte[] o, Encoding p)
        {
            return JsonSerializer.FromJsonWithEncoding<SessionReference>(p.GetString(o), p);
        }

        protected override RootRecord Process(EmptyRecord o)
        {
            SecureDocument document = SessionStore.GetDocument(((SessionReference)o).SessionRef);
            document.LoadFromTempFile();
            byte[] content = (byte[])document.GetPayload().Clone();
            document.ClearPayload();
            return new DocumentContent(document.GetContentType(), content);
        }
    }
}
