/*
 * Start creates an ApiServer and runs it on a thread-pool task so that Start returns at once. Stop
 * asks that same server to stop.
 */
using System.Threading.Tasks;
using log4net;
using LocalApi;

namespace Workers
{
    public class Worker
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Worker));

        private ApiServer m_server;

        public void Start()
        {
            m_server = new ApiServer();
            log.Info(StringLookup.ResourceStrings.GetString2(172));
            Task.Factory.StartNew(RunServer);
            log.Info(StringLookup.ResourceStrings.GetString2(222));
        }

        public void Stop()
        {
            // This requires a prior Start, because m_server is created only there.
            m_server.Stop();
        }

        private void RunServer()
        {
            m_server.Run();
        }
    }
}
