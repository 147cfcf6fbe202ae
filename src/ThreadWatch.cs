/*
 * Tracks how long each thread has spent in a task, keyed by the thread itself, and logs tasks that
 * run too long. Callers wrap work in ThreadTaskBegin and ThreadTaskEnd, which add and remove a
 * ThreadInfo only while the timer runs. Init stores the root and starts the timer unless watch
 * mode is 0. Each tick, OnTimer works on a copy of the table, calls KeepAlive on the root while
 * any task is open, and logs or acts on tasks older than the first timeout. Deinit stops the timer
 * and clears the table.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Timers;
using CALBEREL.Atlas.Security;

namespace CALBEREL.Atlas.Telephony 
{
	public class ThreadWatch
	{
		/// <summary>
		/// Single shared instance; the constructor is private.
		/// </summary>
		public static readonly ThreadWatch Instance = new ThreadWatch();

		private TelephonyModuleInfo m_root;

		// ---

		private System.Timers.Timer m_timer = new System.Timers.Timer();
		/// <summary>
		/// Synchronized because Begin and End run on worker threads while OnTimer runs on the timer
		/// thread; a thread has at most one entry, so a second Begin replaces the first and
		/// restarts its clock.
		/// </summary>
		private Hashtable m_threads = Hashtable.Synchronized(new Hashtable());

		// ---

		private class ThreadInfo 
		{
			/// <summary>
			/// Services.TickCount at task start; TaskTime treats the difference as milliseconds.
			/// </summary>
			internal long m_ticksTaskBegin;
			internal string m_description;
			/// <summary>
			/// Number of ticks that found this task overdue, raised before logging so the first
			/// report sees 1; it drives the log throttling in OnTimer.
			/// </summary>
			internal int m_watchCount;

			internal readonly StackTrace Stack;

			internal ThreadInfo(string a_description)
			{
				m_description = a_description;
				m_ticksTaskBegin = Services.TickCount;
				m_watchCount = 0;
				// Skipping two frames drops this constructor and ThreadTaskBegin, so the trace
				// starts at the code that began the task.
				Stack = new StackTrace(2, false);
			}

			internal TimeSpan TaskTime { get { return TimeSpan.FromMilliseconds(Services.TickCount - m_ticksTaskBegin); } }
		}

		// ---

		private ThreadWatch() 
		{
		}

		public void Init(TelephonyModuleInfo a_root)
		{
			if(a_root == null) throw new ArgumentNullException("a_root");
			m_root = a_root;

			try {
				// Mode 0 leaves the timer stopped, so Enabled stays false and Begin and End record
				// nothing.
				if(ConfigServices.ThreadWatchMode == 0) return;

				m_timer.Elapsed += new ElapsedEventHandler(this.OnTimer);
				m_timer.Interval = ConfigServices.ThreadWatchTime.TotalMilliseconds;
				m_timer.Start();
			}
			catch(Exception) {
			}
		}

		public void Deinit()
		{
			try {
				m_timer.Stop();
				m_threads.Clear();
			}
			catch(Exception) {
			}
		}

		public void ThreadTaskBegin(string a_description)
		{
			try {
				if(m_timer.Enabled == false) return;
				m_threads[Thread.CurrentThread] = new ThreadWatch.ThreadInfo(a_description);
			}
			catch(Exception) {
			}
		}

		public void ThreadTaskEnd()
		{
			try {
				if(m_timer.Enabled == false) return;
				// Removing an absent key does nothing, so End after OnTimer already dropped the
				// entry is harmless.
				m_threads.Remove(Thread.CurrentThread);
			}
			catch(Exception) {
			}
		}

		#region Auswertung
		private string StackTraceToString(StackTrace a_st)
		{
			return a_st.ToString();
		}

		private string ThreadInfoToString(ThreadInfo a_info, string a_text)
		{
			StringBuilder sb = new StringBuilder(400);
			if(a_info.m_description == null) {
				sb.AppendFormat("ThreadWatch {0} for unknown thread", a_info.m_watchCount);
			} 
			else {
				sb.AppendFormat("ThreadWatch {0} for thread: {1}", a_info.m_watchCount, a_info.m_description);
			}
			sb.Append(Environment.NewLine);
			sb.AppendFormat("WatchTime: {0}", Services.FormatTimeSpan(a_info.TaskTime));
			sb.Append(Environment.NewLine);
			sb.Append(a_text);
			return sb.ToString();
		}
		#endregion

		// ---

		private void OnTimer(object sender, ElapsedEventArgs e)
		{
			AuthenticationCallContext.DeleteContext();

			try {
				// The copy lets the loop remove entries from m_threads, and other threads keep
				// adding and removing, without breaking the enumerator.
				Hashtable ht = (Hashtable)m_threads.Clone();
				if(ht.Count > 0) m_root.KeepAlive();

				IDictionaryEnumerator it = ht.GetEnumerator();
				long ticks = Services.TickCount;
				// Both values become cutoffs. Example: now 100000 ms, timeout1 10 s, timeout2 60
				// s: a task is overdue if begun before 90000 and throttled if begun before 40000.
				long ticksWarnings = ticks - (long)ConfigServices.ThreadWatchTimeout2.TotalMilliseconds;
				ticks -= (long)ConfigServices.ThreadWatchTimeout1.TotalMilliseconds;
				while(it.MoveNext()) {
					ThreadInfo info = (ThreadInfo)it.Value;
					if(info.m_ticksTaskBegin < ticks) {
						try {
							info.m_watchCount++;
							Thread thr = (Thread)it.Key;

							if(thr.IsAlive == false) {
								m_threads.Remove(thr);
								string text = ThreadInfoToString(info, "thread is not alive");
								Log.Module.LOG_ERROR(CALBEREL.Atlas.Log.ATLogEventType.Performance, GetType().FullName + ".OnTimer", text);
							}
							else if(ConfigServices.ThreadWatchTimeout3 != TimeSpan.Zero && info.TaskTime > ConfigServices.ThreadWatchTimeout3) {
								m_threads.Remove(thr);
								string text = ThreadInfoToString(info, "action on thread: " + ConfigServices.ThreadWatchTimeout3Action);
								Log.Module.LOG_ERROR(CALBEREL.Atlas.Log.ATLogEventType.Performance, GetType().FullName + ".OnTimer", text);
								switch(ConfigServices.ThreadWatchTimeout3Action) {
									case "kill":
										thr.Abort();
										break;
									case "fail":
										Environment.FailFast(text);
										break;
									case "":
										break;
									default:
										Process.Start(ConfigServices.ThreadWatchTimeout3Action);
										break;
								}
							}
							else {
								string text = ThreadInfoToString(info, StackTraceToString(info.Stack));
								if(info.m_ticksTaskBegin < ticksWarnings) {
									// Past timeout2 only watch counts 1 to 4 and every tenth count
									// (10, 20, …) are logged; between the two timeouts every tick
									// logs.
									if(info.m_watchCount < 5 || (info.m_watchCount % 10) == 0) {
										Log.Module.LOG_ERROR(CALBEREL.Atlas.Log.ATLogEventType.Performance, GetType().FullName + ".OnTimer", text);
									}
								}
								else {
									Log.Module.LOG_ERROR(CALBEREL.Atlas.Log.ATLogEventType.Performance, GetType().FullName + ".OnTimer", text);
								}
							}
						}
						catch(Exception) {
						}
					}
				}
			}
			catch(Exception) {
			}
		}
	}
}
