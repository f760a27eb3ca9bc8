/*
 * Caches one connection and statement pair per tag, bound to the session id that created it, and
 * runs query items against that statement. ResolveRecords takes the shared lock from SyncRoots for
 * the whole call. It acquires or builds the tag's entry, marks it in use, resolves the items,
 * refreshes its last-used time and releases it in finally. Every change to the dictionary happens
 * under syncRoot. A periodic timer disposes entries that are idle and older than the timeout, and
 * a StaleSessionException drops the tag's entry so the next call builds a fresh one.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Config;
using Exceptions;
using lCTNTpaus0sUljaYDds;
using Results;
using Storage;
using Synchronization;

namespace SessionStore
{
	public class SessionCache : SessionProviderBase
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly int TimerInterval = Settings.pCigYv3Kh();
		/// <summary>
		/// Not readonly, because SetTimeout overwrites it on each resolve and every
		/// CachedSession.IsExpired reads this one shared value.
		/// </summary>
		private static int sessionTimeoutSeconds = Settings.FYKi5MUNX();

		/// <summary>
		/// Holds one entry per tag, so a tag serves only one session id at a time.
		/// </summary>
		private readonly Dictionary<string, CachedSession> sessions;
		private readonly object syncRoot;

		public SessionCache()
		{
			sessions = new Dictionary<string, CachedSession>();
			syncRoot = new Object();

			// The constructor without a state argument passes the timer itself as the callback
			// state, which is what OnCleanupTimer checks for; TimerInterval is both the first
			// delay and the period, in milliseconds.
			Timer tim = new Timer(OnCleanupTimer);
			tim.Change(TimerInterval, TimerInterval);

		}

		public override ICollection<ResultRecord> ResolveRecords(IEnumerable<QueryItem> items, string tag, string sessionId, int? waitInSec)
		{
			Log.Debug(string.Format("Attempting to get gateway and println for tag {0}, session {1}, lock wi {2}", tag, sessionId, (waitInSec.HasValue ? string.Format("of {0} seconds", waitInSec) : "with no timeout")));

			// A null wait falls back to the configured default; for example, a waitInSec of 30
			// makes any idle entry older than 30 seconds eligible at the next cleanup tick.
			SetTimeout(waitInSec);

			lock (SyncRoots.nI3l7SqCqD)
			{
				CachedSession ts = null;

				try
				{
					ts = AcquireSession(tag, sessionId);

					Log.Debug(string.Format("Grabbed version lock for tag {0}, getting connection...", tag));
					var l = zHbDQZUPu(items, ts.GetHandle());
					// Touched only after a successful resolve, so a failing call does not extend
					// the entry's lifetime.
					ts.Touch();
					return l;
				}
				catch (StaleSessionException)
				{
					// RemoveSession takes no lock itself, so callers hold syncRoot around it.
					lock (syncRoot)
					{
						RemoveSession(tag);
					}

					throw;
				}
				finally
				{
					// ts stays null when AcquireSession threw, leaving nothing to release.
					if (ts != null)
					{
						Log.Debug(string.Format("Releasing connection based for session {0} and sessionId {1}", tag, sessionId));
						ReleaseSession(ts);
					}
				}
			}
		}

		internal void EvictSessionsOf(string s)
		{
			// ToArray snapshots the matching keys so that removal does not change the dictionary
			// while it is still being enumerated.
			var inactiveContext = sessions.Where(x => x.Value.MatchesSession(s)).Select(x => x.Key).ToArray();
			foreach (var t in inactiveContext)
			{
				RemoveSession(t);
				Log.Debug(string.Format("Release connection for session {0}, called by session {1}", t, s));
			}
		}

		private CachedSession AcquireSession(string tag, string sessionId)
		{
			Log.Debug(string.Format("Creating new gateway for tag {0}, session {1}", tag, sessionId));

			lock (syncRoot)
			{
				// If tag "A" is cached for session "s1" and requested by "s2", the old entry is
				// disposed and a new connection is built for "s2".
				if (sessions.ContainsKey(tag) && !sessions[tag].MatchesSession(sessionId))
				{
					Log.Debug(string.Format("sessionId mismatched for tag {0}, releasing the wrong one", tag));
					RemoveSession(tag);
				}

				if (!sessions.ContainsKey(tag))
				{
					Connections.Connection sw = null;
					Statements.Statement tuo = null;
					try
					{
						sw = Connections.Connection.cofl8SPFZb();
						tuo = ugplGd7JC(sw, tag);
					}
					catch (Exception)
					{
						if (tuo != null)
						{
							tuo.Dispose();
						}

						if (sw != null)
						{
							sw.Dispose();
						}

						throw;
					}

					sessions.Add(tag, new CachedSession(sw, tuo, sessionId));

					Log.Debug(string.Format("Successfully created gateway '{0}' and connection for tag '{1}'", sessionId, tag));
				}

				// Set inside the lock so that a concurrent cleanup tick never removes an entry
				// that is being handed out.
				sessions[tag].SetInUse(true);
			}

			return sessions[tag];
		}

		private void ReleaseSession(CachedSession tw)
		{
			lock (syncRoot)
			{
				Log.Debug("Connection released.");
				tw.SetInUse(false);
			}
		}

		private void RemoveSession(string o)
		{
			// A missing key is a no-op, so removing the same tag twice is harmless.
			if (!sessions.ContainsKey(o))
			{
				return;
			}

			sessions[o].Dispose();
			sessions.Remove(o);
		}

		private void SetTimeout(int? waitInSec)
		{
			sessionTimeoutSeconds = waitInSec ?? Settings.FYKi5MUNX();
		}

		private void OnCleanupTimer(object o)
		{
			if (!(o is Timer))
			{
				throw new InvalidCastException();
			}

			// TryEnter lets a tick skip its sweep instead of waiting behind a long acquire; the
			// next interval retries it.
			if (!Monitor.TryEnter(syncRoot))
			{
				return;
			}

			try
			{
				// Keys are copied with ToList before any removal, because removing entries while
				// enumerating the dictionary would throw.
				foreach (var t in sessions.Select(t => new { Entry = t, Session = t.Value }).Where(to => !to.Session.IsInUse() && to.Session.IsExpired()).Select(to => to.Entry.Key).ToList())
				{
					Log.Debug(string.Format("Session {0} has passed time out. Releasing...", t));
					RemoveSession(t);
				}
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		private class CachedSession : IDisposable
		{
			private readonly string sessionId;
			private Connections.Connection connection;
			private bool disposed;
			private DateTime lastUsed;
			private Statements.Statement statement;
			private bool inUse;

			public CachedSession(
				Connections.Connection connection,
				Statements.Statement tw,
				string sessionId)
			{
				this.connection = connection;
				SetHandle(tw);
				this.sessionId = sessionId;
				lastUsed = DateTime.Now;
			}

			/// <summary>
			/// With disposing false only the flag is set, so the connection and statement are
			/// released only through Dispose().
			/// </summary>
			~CachedSession()
			{
				Dispose(false);
			}

			public Statements.Statement GetHandle()
			{
				return statement;
			}

			private void SetHandle(Statements.Statement value)
			{
				statement = value;
			}

			public bool IsInUse()
			{
				return inUse;
			}

			public void SetInUse(bool m)
			{
				inUse = m;
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			public bool IsExpired()
			{
				// With a timeout of 60 seconds, an entry last used 61 seconds ago is expired, and
				// one used 60 seconds ago is not.
				return (DateTime.Now - lastUsed).TotalSeconds > sessionTimeoutSeconds;
			}

			public bool MatchesSession(string p)
			{
				return string.Equals(sessionId, p);
			}

			public void Touch()
			{
				lastUsed = DateTime.Now;
			}

			private void Dispose(bool disposing)
			{
				if (disposed)
				{
					return;
				}

				if (disposing)
				{
					// The statement is disposed before the connection it was created on.
					if (GetHandle() != null)
					{
						GetHandle().Dispose();
						SetHandle(null);
					}

					if (connection != null)
					{
						connection.Dispose();
						connection = null;
					}
				}

				disposed = true;
			}
		}

	}
}
