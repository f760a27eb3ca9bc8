/*
 * Gives each derived factory one fixed name from the string table and matches request types
 * against it.
 */
#region

using Routing;

#endregion

namespace ProviderBases
{
    /// <summary>
    ///     <para>处理请求的抽象类（直接继承抽象类FactoryBase）</para>
    /// </summary>
    public abstract class NamedFactoryBase : FactoryBase
    {
        public override bool Matches(string type)
        {
            // The comparison is exact and case-sensitive, and a null type throws
            // NullReferenceException instead of returning false.
            return type.Equals(GetName());
        }

        public override string GetName()
        {
            return StringTable.StringTable.GetString(3424);
        }
    }
}
