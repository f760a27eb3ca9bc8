using System.Text;
using AppInfo;
using BaseContracts;
using EmptyContracts;
using PortContracts;
using Settings;
using RequestHandlers;

namespace CachedHandlers
{
    /// <summary>
    /// The version and the port the proxy serves on.
    /// </summary>
    internal class CachedHandler : RequestHandler
    {
        /// <summary>
        /// The body is never read and Process ignores its record, so any body, or none, gives the
        /// same reply.
        /// </summary>
        protected override EmptyRecord Parse(byte[] body, Encoding encoding)
        {
            return null;
        }

        protected override RootRecord Process(EmptyRecord record)
        {
            // The port comes from the same setting that Program binds the listener to.
            return new NetworkPortRecord { Version = AppDetails.GetVersion(), Port = AppSettings2.GetServiceUserHttpPort() };
        }
    }
}
