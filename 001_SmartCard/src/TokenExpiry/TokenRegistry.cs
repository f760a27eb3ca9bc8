/*
 * Maps random numeric token ids to principals and keeps the last access time of each entry.
 * Register draws ids until it gets one that is not in use. Find returns the principal and
 * refreshes its time, and Unregister removes the entry. When the configured lifetime is non-zero,
 * a System.Timers.Timer calls RemoveExpired with a cutoff of now minus that lifetime. Keys found
 * to be expired are passed to TokenStore. Each read or write of entries locks the dictionary.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using Config;
using Identity;
using Maintenance;
using Timer = System.Timers.Timer;
namespace TokenExpiry
{
    public class TokenRegistry
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly RandomNumberGenerator Rng = RandomNumberGenerator.Create();
        private readonly Dictionary<string, TokenEntry> entries;

        public TokenRegistry()
        {
            entries = new Dictionary<string, TokenEntry>();

            var documentLifeTime = TimeSpan.FromSeconds(Settings.TCvHy0jVJ());
            // A zero lifetime starts no timer, so tokens are then never removed by age.
            if (documentLifeTime == TimeSpan.Zero)
            {
                return;
            }

            var timer = new Timer();
            // With a lifetime of 600 seconds, a tick at 12:10 passes a cutoff of 12:00, and
            // entries last touched before 12:00 are collected.
            timer.Elapsed += (object o, ElapsedEventArgs args) => { RemoveExpired(DateTime.Now.Subtract(documentLifeTime)); };

            timer.Interval = Settings.pCigYv3Kh();
            timer.Start();


        }

        public string Register(Principal principal)
        {
            string sc;

            do
            {
                // A collision with an existing id simply draws again; because the check goes
                // through Find, it also refreshes the colliding entry.
                sc = NewTokenId();
            } while (Find(sc) != null);
            
            Log.Debug(string.Format("ultimate-created=[{0}]", sc));

            lock (entries)
            {
                entries.Add(sc, new TokenEntry(principal));
            }

            return sc;
        }

        public void RemoveExpired(DateTime cutoff)
        {
            var now = cutoff;
            var toRemove = new List<string>();
            // Candidates are gathered first, under the lock that every use of entries holds since
            // the timer runs on a pool thread; removal goes through TokenStore instead of editing
            // entries here.
            lock (entries)
            {
                foreach (var t in entries.Keys)
                {
                    TokenEntry cS;
                    if (!entries.TryGetValue(t, out cS))
                    {
                        continue;   
                    }
                    
                    // The comparison is strictly earlier than the cutoff, so an entry touched
                    // exactly at the cutoff is kept.
                    if (cS.GetLastTouched().CompareTo(now) < 0)
                    {
                        toRemove.Add(t);
                    }
                }
            }

            foreach (var key in toRemove)
            {
                TokenStore.MoktD6MAJo(key);
            }
        }

        public bool Contains(string o)
        {
            lock (entries)
            {
                return entries.ContainsKey(o);
            }
        }

        public Principal Find(string o)
        {
            TokenEntry qW;
            lock (entries)
            {
                if (!entries.TryGetValue(o, out qW))
                {
                    return null;
                }
            }

            // Each successful lookup pushes the entry's expiry forward by a full lifetime.
            qW.Touch();
            return qW.GetPayload();
        }

        public void Unregister(string o)
        {
            Log.Debug(string.Format("ultimate-removed=[{0}]", o));
            lock (entries)
            {
                entries.Remove(o);
            }
        }

        /// <summary>
        /// Masks the sign bit off each 32-bit half, shifts the high half up 32 bits and ORs in the
        /// low half, giving a decimal string below 2^63. For example, halves of 1 and 1 give
        /// 4294967297.
        /// </summary>
        private string NewTokenId()
        {
            var bytes = new byte[8];
            Rng.GetBytes(bytes);
            var highPart = (long)(BitConverter.ToInt32(bytes, 0) & int.MaxValue);
            var lowPart = (ulong)(BitConverter.ToInt32(bytes, 4) & int.MaxValue);
            return ((ulong) (highPart << 32) | lowPart).ToString();
        }

        /// <summary>
        /// The constructor touches the entry, so a new token's lifetime starts at registration.
        /// </summary>
        private class TokenEntry
        {
            private readonly Principal payload;
            private DateTime lastTouched;

            internal TokenEntry(Principal principal)
            {
                payload = principal;
                Touch();
            }

            public Principal GetPayload()
            {
                return payload;
            }

            public DateTime GetLastTouched()
            {
                return lastTouched;
            }

            private void SetLastTouched(DateTime value)
            {
                lastTouched = value;
            }

            public void Touch()
            {
                SetLastTouched(DateTime.Now);
            }
        }
    }
}
