// Stand-in for Windows Installer's custom-action library (Microsoft.Deployment.WindowsInstaller).
// Windows Installer is a host program these machines lack, and the real library needs msi.dll.
// Only the members the two CustomActions classes call are here. A host creates a Session with
// its properties and CustomActionData and calls an action by name; Log writes to the session's
// log, Message has no user to ask and answers Cancel.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        SkipRemainingActions,
        UserExit,
        Failure,
        NotExecuted
    }

    public enum MessageResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7
    }

    [Flags]
    public enum InstallMessage
    {
        FatalExit = 0x00000000,
        Error = 0x01000000,
        Warning = 0x02000000,
        User = 0x03000000,
        Info = 0x04000000
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public class Record
    {
        public string FormatString { get; set; }
    }

    public class CustomActionData : Dictionary<string, string>
    {
        public CustomActionData()
        {
        }

        // The installer hands the data on as "KEY=value;KEY2=value2".
        public CustomActionData(string data)
        {
            foreach (string pair in (data ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = pair.IndexOf('=');
                this[separator < 0 ? pair : pair.Substring(0, separator)] = separator < 0 ? string.Empty : pair.Substring(separator + 1);
            }
        }
    }

    public class Session
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();
        private readonly TextWriter log;

        public Session(CustomActionData customActionData, TextWriter log)
        {
            CustomActionData = customActionData;
            this.log = log;
        }

        public CustomActionData CustomActionData { get; }

        public string this[string property]
        {
            get { return properties.TryGetValue(property, out string value) ? value : string.Empty; }
            set { properties[property] = value; }
        }

        public void Log(string msg)
        {
            log.WriteLine(msg);
        }

        public void Log(string format, params object[] args)
        {
            log.WriteLine(format, args);
        }

        public MessageResult Message(InstallMessage messageType, Record record)
        {
            log.WriteLine(record.FormatString);
            return MessageResult.Cancel;
        }
    }
}
