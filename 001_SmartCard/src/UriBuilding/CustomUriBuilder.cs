using System;

namespace UriBuilding
{
    /// <summary>
    /// The proxy's base address; its text is the listener prefix.
    /// </summary>
    public class CustomUriBuilder : UriBuilder
    {
        public CustomUriBuilder(string scheme, string host, int port, string path)
            : base(scheme, host, port, path)
        {
        }
    }
}
