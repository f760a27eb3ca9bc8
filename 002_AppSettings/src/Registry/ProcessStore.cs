/*
 * Keeps a thread-safe map from name to tracked process. Each lookup first prunes entries whose
 * process has exited and unregisters each pruned name and id from the HTTP binding given at
 * construction.
 */
using TrackedProcesses;
using System.Linq;
using System.Collections.Concurrent;
using log4net;

namespace Registry
{
    public class ProcessStore : ConcurrentDictionary<string, TrackedProcess>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProcessStore));

        private readonly HttpApiRegistration.IHttpApiBinding m_listener;

        public ProcessStore(HttpApiRegistration.IHttpApiBinding listener)
        {
            m_listener = listener;
        }

        internal void AddOrUpdateProcess(string name, TrackedProcess process)
        {
            // The last writer wins, so an existing entry under the same name is replaced by the
            // new process.
            AddOrUpdate(name, process, (oldKey, oldValue) => process);
        }

        internal bool TryGetProcess(string name, out TrackedProcess process)
        {
            RemoveExitedProcesses();
            return TryGetValue(name, out process);
        }

        private void RemoveExitedProcesses()
        {
            // Exited keys are gathered into a list first, so the query completes before any entry
            // is removed.
            foreach (string item in (from kvp in this
                                     where kvp.Value.Process.HasExited
                                     select kvp.Key).ToList())
            {
                // Only the caller whose TryRemove succeeds logs and unregisters, so a name pruned
                // by two concurrent lookups is unregistered once.
                if (TryRemove(item, out var value))
                {
                    log.Debug(string.Format(StringLookup.ResourceStrings.GetString2(358), item, value.Id));
                    m_listener.Unregister(item, value.Id);
                }
            }
        }
    }
}
