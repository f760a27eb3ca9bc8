// Stand-in for the program's hidden-string accessors (StringLookup.ResourceStrings,
// StringTable.StringTable and the obfuscated accessor in the joined files). The real tables are
// hidden from a reader and are not decoded here: each accessor returns the id as invariant
// decimal text, so GetString2(270) is "270".
using System.Globalization;

namespace StringLookup
{
    public static class ResourceStrings
    {
        public static string GetString2(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace StringTable
{
    public static class StringTable
    {
        public static string Get(int id)
        {
            return StringLookup.ResourceStrings.GetString2(id);
        }

        public static string GetString(int id)
        {
            return StringLookup.ResourceStrings.GetString2(id);
        }
    }
}

namespace OgOCKQHjAOuQPKo3x1W
{
    public static class qG24sjHCR3y3G5xPaFS
    {
        public static string jSCwcgOCKQ(int id)
        {
            return StringLookup.ResourceStrings.GetString2(id);
        }
    }
}
