/*
 * Creates and runs an ApiServer. Start blocks inside Run, so Stop has to be called from another
 * thread.
 */
using LocalApi;

namespace ServiceHost
{
	class ServerController
	{
		private ApiServer httpListenerHost;

		public void Start()
		{
			httpListenerHost = new ApiServer();
			httpListenerHost.Run();
		}

		public void Stop()
		{
			httpListenerHost.Stop();
		}
	}
}
