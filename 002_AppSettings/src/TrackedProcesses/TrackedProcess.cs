/*
 * Holds a Process together with an id, the local time the record was created and an optional tag.
 * All four are set only in the constructors and are read-only afterwards.
 */
using System;
using System.Diagnostics;

namespace TrackedProcesses
{
    public class TrackedProcess
    {
        private readonly Process m_process;

        private readonly int m_id;

        private readonly DateTime m_startTime;

        private readonly string m_tag;

        public TrackedProcess(int id, Process process)
        {
            m_id = id;
            // This is when the record is built, not the process's own start time.
            m_startTime = DateTime.Now;
            m_process = process;
        }

        public TrackedProcess(int id, Process process, string tag)
            : this(id, process)
        {
            m_tag = tag;
        }

        public Process Process
        {
            get { return m_process; }
        }

        public int Id
        {
            get { return m_id; }
        }

        public DateTime StartTime
        {
            get { return m_startTime; }
        }

        public string Tag
        {
            get { return m_tag; }
        }
    }
}
