/*
 * Reports facts about the running process: the executing assembly's version and GUID attribute,
 * the current Windows user's SID, and whether the OS is a server edition, through a native shell
 * call. The version is read once, when the class is first used. The other values are looked up
 * again on each call.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace AppInfo
{
    public static class AppDetails
    {
        private static readonly string Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetVersion()
        {
            return Version;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetAssemblyGuid()
        {
            // Takes the first GuidAttribute, so an assembly without one throws here. The value is
            // upper-cased so that callers get one fixed spelling of the same GUID.
            var attribute = (GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false)[0];
            return attribute.Value.ToUpper();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetUserSid()
        {
            // Yields null when the current identity has no user SID.
            return WindowsIdentity.GetCurrent().User?.ToString();
        }

        internal static class NativeMethods
        {
            private const int OsAnyServer = 29;

            [DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
            private static extern bool IsOS(int os);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool IsRunningOnServer()
            {
                return IsOS(OsAnyServer);
            }
        }
    }
}
