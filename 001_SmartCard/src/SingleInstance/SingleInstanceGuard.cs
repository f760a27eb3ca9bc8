/*
 * Enforces a single running instance with a named mutex built from the assembly GUID. TryAcquire
 * returns true only in the process that created it and keeps the mutex in a static field.
 */
using System.Threading;
using AppInfo;

namespace SingleInstance
{
    internal static class SingleInstanceGuard
    {
        private static Mutex mutex;

        public static bool TryAcquire()
        {
            var name = AppDetails.GetAssemblyGuid();
            mutex = new Mutex(true, name, out var createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
            }
            return createdNew;
        }
    }
}
