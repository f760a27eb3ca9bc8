using System.Text;
using BaseContracts;
using DataReferences;
using Documents;
using EmptyContracts;
using QueryRoutes;
using RequestHandlers;

namespace QueryHandlers
{
    /// <summary>
    /// A stored document's content for the URL query's sessionref, tagged with its ref.
    /// </summary>
    internal class QueryHandler : RequestHandler
    {
        private readonly QueryFactory factory;

        public QueryHandler(QueryFactory factory)
        {
            this.factory = factory;
        }

        protected override EmptyRecord Parse(byte[] body, Encoding encoding)
        {
            return null;
        }

        protected override RootRecord Process(EmptyRecord record)
        {
            // Both parameters come from the URL query, and the body is ignored.
            SecureDocument document = SessionStore.GetDocument(factory.GetParameter("sessionref"));
            document.LoadFromTempFile();
            byte[] data = (byte[])document.GetPayload().Clone();
            document.ClearPayload();
            // A missing or non-numeric "ref" makes int.Parse throw, and nothing here catches it.
            // By then the payload has already been cleared.
            return new DataReference(int.Parse(factory.GetParameter("ref")), data);
        }
    }
}
