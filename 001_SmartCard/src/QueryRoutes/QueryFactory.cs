/*
 * Supplies QueryHandler objects for the query-string factory type, but starts disabled, not secure
 * and not cacheable.
 */
#region

using QueryStrings;
using RequestHandlers;
using QueryHandlers;

#endregion

namespace QueryRoutes
{
    // ReSharper disable once InconsistentNaming
    internal class QueryFactory : QueryFactoryBase
    {
        public QueryFactory()
        {
            SetIsSecure(false);
            // QueryFactoryBase already clears this flag, so this call only repeats it.
            SetIsCacheable(false);
            SetIsEnabled(false);
        }

        public override RequestHandler CreateHandler()
        {
            // The handler gets this factory, whose base class offers LoadParameters and
            // GetParameter.
            return new QueryHandler(this);
        }
    }
}
