/*
 * Windows service wrapper. OnStart creates and starts a Worker, OnStop stops that same Worker, and
 * a session logoff only writes a debug entry with the session id. InitializeComponent attaches an
 * event log handler and sets the service name from a resource string.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using log4net;
using Workers;

namespace ServiceHost
{
    public class ProcessMonitorService : ServiceBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProcessMonitorService));

        private Worker m_worker;

        private IContainer components;

        private EventLog eventLog1;

        public ProcessMonitorService()
        {
            InitializeComponent();
        }

        protected override void OnSessionChange(SessionChangeDescription description)
        {
            // Every other session change reason is ignored.
            if (description.Reason == SessionChangeReason.SessionLogoff)
            {
                log.Debug(string.Format(StringLookup.ResourceStrings.GetString2(0), description.SessionId));
            }
        }

        protected override void OnStart(string[] args)
        {
            log.Info(StringLookup.ResourceStrings.GetString2(56));
            // A new Worker is created on each start, and OnStop relies on the instance kept in
            // this field, so Start must have run first.
            m_worker = new Worker();
            m_worker.Start();
        }

        protected override void OnStop()
        {
            log.Info(StringLookup.ResourceStrings.GetString2(104));
            m_worker.Stop();
        }

        private void eventLog1_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            // The base class is always disposed, even when there is no components container.
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            eventLog1 = new EventLog();
            ((ISupportInitialize)eventLog1).BeginInit();
            eventLog1.EntryWritten += new EntryWrittenEventHandler(eventLog1_EntryWritten);
            ServiceName = StringLookup.ResourceStrings.GetString2(152);
            ((ISupportInitialize)eventLog1).EndInit();
        }
    }
}
