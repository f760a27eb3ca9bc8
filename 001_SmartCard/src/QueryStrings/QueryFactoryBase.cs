#region

using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Routing;

#endregion

namespace QueryStrings
{
    /// <summary>
    ///     <para>SC请求对象基类（抽象类）</para>
    /// </summary>
    public abstract class QueryFactoryBase : FactoryBase
    {
        protected QueryFactoryBase()
        {
            // Query routes are never cacheable by default because their output depends on URL
            // parameters.
            SetIsCacheable(false);
        }

        /// <summary>
        ///     <para>获取用于查对的请求类型</para>
        /// </summary>
        /// <returns></returns>
        public override string GetName()
        {
            return StringTable.StringTable.GetString(5304);
        }

        private Dictionary<string, string> parameters;

        /// <summary>
        ///     <para>搜索Url参数</para>
        /// </summary>
        /// <param name="n">参数名</param>
        /// <returns></returns>
        public string GetParameter(string n)
        {
            // Returns null for an absent name and an empty string for a name given without a
            // value. Throws if LoadParameters has not run yet.
            return !parameters.ContainsKey(n) ? null : parameters[n];
        }

        /// <summary>
        ///     <para>查验请求类型是否与该类匹配（true：匹配可处理，false：不匹配无法处理）</para>
        /// </summary>
        /// <param name="type">请求类型</param>
        /// <returns></returns>
        public override bool Matches(string type)
        {
            // Exact, case-sensitive comparison; a null type throws.
            return type.Equals(GetName());
        }

        /// <summary>
        ///     <para>分析出Url参数，并缓存</para>
        /// </summary>
        /// <param name="url"></param>
        public void LoadParameters(string url)
        {
            // Replaces the cached parameters; the factory instance holds only the last URL loaded.
            parameters = ParseParameters(url);
        }

        /// <summary>
        ///     <para>处理Url参数</para>
        /// </summary>
        private static Dictionary<string, string> ParseParameters(string url)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            // Everything up to and including the first '?' is dropped; without that marker the
            // whole string is parsed as parameters.
            if (url.Contains(StringTable.StringTable.GetString(5314)))
            {
                url = url.Substring(url.IndexOf('?') + 1);
            }
            foreach (string[] pair in Regex.Split(url, StringTable.StringTable.GetString(5320)).Select(
                vp => Regex.Split(vp, StringTable.StringTable.GetString(5326))))
            {
                // A pair without a value maps to an empty string. A repeated name keeps its last
                // value, and a pair with more than one separator keeps only its first value.
                d[pair[0]] = pair.Length == 2 ? pair[1] : string.Empty;
            }
            return d;
        }
    }
}
