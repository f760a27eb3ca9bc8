/*
 * Keeps SecureDocument objects in memory under random numeric string ids and, when a lifetime is
 * configured, sweeps them on a timer. AddDocument draws ids until it finds an unused one.
 * GetDocument refreshes an entry's access time on each read. On each tick the timer hands every
 * entry not read within the lifetime to SessionFileCleaner. All dictionary access shares one lock
 * on the dictionary, and ids come from one shared random number generator.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using log4net;
using System.Security.Cryptography;
using Documents;

namespace Caching
{
    public class DocumentStore
    {

        private static readonly ILog Log;
        private static readonly RandomNumberGenerator Random;
        private readonly Dictionary<string, DocumentEntry> documents;

        public DocumentStore()
        {
            documents = new Dictionary<string, DocumentEntry>();

            // A lifetime of zero seconds skips creating the timer, so entries stay until
            // RemoveDocument is called.
            TimeSpan documentLifeTime = TimeSpan.FromSeconds(Settings.AppSettings2.GetDocumentLifetimeSeconds());
            if (documentLifeTime == TimeSpan.Zero)
            {
                return;
            }
            Timer timer = new Timer();
            timer.Elapsed += delegate (Object sender, ElapsedEventArgs args)
            {
                // The cutoff is now minus the lifetime; with the default 86400 seconds, an entry
                // last read more than a day before the tick counts as expired.
                RemoveExpired(DateTime.Now.Subtract(documentLifeTime));
            };
            // The setting is in seconds while Timer.Interval takes milliseconds, so 60 becomes
            // 60000.
            timer.Interval = Settings.AppSettings2.GetMessageErrorCheckIntervalInSeconds() * 1000;
            timer.Start();

        }
        public string AddDocument(SecureDocument document)
        {
            string documentId;
            // GetDocument returns null only for an unused id, so the loop repeats until a free id
            // is drawn; a collision also refreshes the existing entry's access time.
            do
            {
                documentId = CreateDocumentId();
            } while ((GetDocument(documentId) != null));
            Log.Debug("Adding to document cache with documentId = " + documentId + ".");
            lock (documents)
            {
                documents.Add(documentId, new DocumentEntry(document));
            }
            return documentId;
        }
        public void RemoveExpired(DateTime lastAccessLimit)
        {
            List<string> expired = new List<string>();
            // The timer sweeps on a pool thread, so every use of the dictionary holds its lock.
            lock (documents)
            {
                foreach (string documentId in documents.Keys)
                {
                    DocumentEntry entry;
                    if (documents.TryGetValue(documentId, out entry))
                    {
                        // Entries whose last access is strictly earlier than the limit are
                        // collected; ids are gathered into a list because the dictionary cannot
                        // change while its keys are enumerated.
                        if (entry.GetLastAccessTime().CompareTo(lastAccessLimit) < 0)
                        {
                            expired.Add(documentId);
                        }
                    }
                }
            }
            // Session files are handled after the lock is released, so file work does not block
            // readers and writers of the cache.
            foreach (string documentId in expired)
            {
                SessionFileCleanup.SessionFileCleaner.DeleteSessionFile(documentId);
            }
        }
        public bool ContainsDocument(string documentId)
        {
            lock (documents)
            {
                return documents.ContainsKey(documentId);
            }
        }
        public SecureDocument GetDocument(string documentId)
        {
            DocumentEntry entry;
            lock (documents)
            {
                if (!documents.TryGetValue(documentId, out entry))
                {
                    return null;
                }
            }
            entry.Touch();
            return entry.GetDocument();
        }
        public void RemoveDocument(string documentId)
        {
            Log.Debug("Removing from document cache with documentId = " + documentId + ".");
            lock (documents)
            {
                documents.Remove(documentId);
            }
        }
        private string CreateDocumentId()
        {
            // Each draw is a non-negative 31-bit value; high is shifted into bits 32 to 62 and
            // OR-ed with low, so high 1 and low 5 give "4294967301".
            long high = NextRandom();
            ulong low = (ulong)NextRandom();
            return ((ulong)(high << 32) | low).ToString();
        }
        private static int NextRandom()
        {
            byte[] bytes = new byte[4];
            Random.GetBytes(bytes);
            return BitConverter.ToInt32(bytes, 0) & int.MaxValue;
        }
        static DocumentStore()
        {
            Log = LogManager.GetLogger(typeof(DocumentStore));
            Random = RandomNumberGenerator.Create();
        }

        private class DocumentEntry
        {
            private readonly SecureDocument document;
            private DateTime lastAccessTime;
            internal DocumentEntry(SecureDocument document)
            {
                this.document = document;
                // Touching in the constructor starts the clock at insertion, so a document that is
                // never read expires one lifetime after it was added.
                Touch();
            }
            public SecureDocument GetDocument()
            {
                return document;
            }
            public DateTime GetLastAccessTime()
            {
                return lastAccessTime;
            }
            private void SetLastAccessTime(DateTime value)
            {
                lastAccessTime = value;
            }
            public void Touch()
            {
                SetLastAccessTime(DateTime.Now);
            }
        }
    }
}
