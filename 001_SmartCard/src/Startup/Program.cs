using System;
using HttpHosting;
using log4net;
using Settings;
using SingleInstance;
using UriBuilding;

namespace Startup
{
    internal static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

        private static void Main()
        {
            // A second copy would find the port taken, so it stops here.
            if (!SingleInstanceGuard.TryAcquire())
            {
                Log.Error("Another instance is running");
                return;
            }

            CustomUriBuilder builder = new CustomUriBuilder(Uri.UriSchemeHttp, "127.0.0.1", AppSettings2.GetServiceUserHttpPort(), AppSettings2.GetServiceName() + "/");
            new HttpServer(builder).Run();
        }
    }
}
