/*
 * Holds the per-factory flags and route, and declares the three operations a router needs:
 * matching a request type, naming the type, and creating a handler. Subclasses set the secure,
 * cacheable and enabled flags in their constructors through protected setters, while the route has
 * a public setter and stays null until SetRoute is called.
 */
#region

using RequestHandlers;

#endregion

namespace Routing
{
    /// <summary>
    ///     <para>对接口请求进行处理（抽象类）</para>
    /// </summary>
    public abstract class FactoryBase
    {
        /// <summary>
        /// Like the other flags, this stays false unless a subclass constructor sets it.
        /// </summary>
        private bool isSecure;

        public bool GetIsSecure()
        {
            return isSecure;
        }

        protected void SetIsSecure(bool value)
        {
            isSecure = value;
        }

        private bool isCacheable;

        public bool GetIsCacheable()
        {
            return isCacheable;
        }

        protected void SetIsCacheable(bool value)
        {
            isCacheable = value;
        }

        /// <summary>
        /// Unlike the flags, the route can be changed from outside through SetRoute at any time.
        /// </summary>
        private string route;

        public string GetRoute()
        {
            return route;
        }

        public void SetRoute(string value)
        {
            route = value;
        }

        /// <summary>
        /// A factory left disabled keeps the default false, as with QueryFactory.
        /// </summary>
        private bool isEnabled;

        public bool GetIsEnabled()
        {
            return isEnabled;
        }

        protected void SetIsEnabled(bool value)
        {
            isEnabled = value;
        }

        /// <summary>
        ///     <para>查验请求类型是否与该类匹配（true：匹配可处理，false：不匹配无法处理）</para>
        /// </summary>
        /// <param name="type">请求类型</param>
        /// <returns></returns>
        public abstract bool Matches(string type);

        /// <summary>
        ///     <para>获取实际处理代码</para>
        /// </summary>
        /// <returns></returns>
        public abstract RequestHandler CreateHandler();

        /// <summary>
        ///     <para>获取用于查对的请求类型</para>
        /// </summary>
        /// <returns></returns>
        public abstract string GetName();
    }
}
