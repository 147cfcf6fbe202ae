/*
 * Runs queued telephony jobs one at a time on a single background worker thread. Jobs go into a
 * locked ArrayList and an event wakes the worker. The worker runs the first job whose IsJobReady
 * reports ready, then removes it, marks it done and records how long it took. Start must run
 * before AddJob accepts anything, because AddJob refuses jobs while the worker is not alive.
 * Shutdown hands the stop to a separate thread, which waits for the worker in 5-second slices and
 * aborts it only when no new job has begun. The state text and the timing statistics each have
 * their own lock, separate from the list lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Resource;
using static CALBEREL.Atlas.Log.ATLogger;


namespace CALBEREL.Atlas.Telephony
{
	public class Job2Queue
	{
		[DllImport("kernel32.dll")]
		private static extern uint GetCurrentThreadId();

		private ManualResetEvent m_jobThreadEvent = new ManualResetEvent(false);
		private Thread           m_jobThread;
		private ArrayList        m_jobs = new ArrayList();
		/// <summary>
		/// Tick count taken at the start of each worker pass; ShutdownThreadProc compares it
		/// between waits to tell whether the worker is still making progress.
		/// </summary>
		private long             m_ticksExecute = 0;

		private bool             m_bShutDownPending;
		private ManualResetEvent m_shutdownThreadEvent = new ManualResetEvent(false);
		private bool             m_bShutDownSuccess     = true;
		private bool             m_bRun;

		private readonly TelephonyModuleInfo m_root;
		private object  m_root2;

		private string        m_LogContextFmt = "CALBEREL.Atlas.Telephony.Job2Queue.{0}";
		private string        m_logContextName = null;
		private Job2          m_activeJob;

		private string        m_stateInfo;
		private long          m_ticksStateInfo;
		private bool          m_bErrorStateInfo;
		private readonly object m_csStateInfo = new object();


		private long m_sumJobs;
		private long m_sumTicks;
		private long m_sumStartTicks;
		private long m_maxTicks;
		private readonly object m_muxJobTicks = 1; // any constant object

		/// <summary>
		/// AddJob drops these job IDs without queuing them, still returning true, while the module
		/// is Stopping or Stopped.
		/// </summary>
		private static readonly HashSet<Job2ID> s_jobsCancelWhileStopping = new HashSet<Job2ID>()
		{
			Job2ID.CreatePBXLines,
			Job2ID.DialParamUpdate,
			Job2ID.LineReopen,
			Job2ID.MXPTest,
			Job2ID.PhoneCmdLineOpen,
			Job2ID.PhoneCmdStart,
			Job2ID.TAPILineUpdate,
		};


		public Job2Queue(TelephonyModuleInfo a_root)
		{
			if (a_root == null)
				throw new ArgumentNullException(nameof(a_root));
			m_root = a_root;
		}


		/// <summary>
		/// Does nothing while a shutdown is pending. Otherwise it clears the list, statistics and
		/// state text, and creates a worker only if none is alive, so a repeated Start
		/// re-initializes state but keeps a running worker.
		/// </summary>
		public void Start(string a_logContextName, object a_root2)
		{
			if (m_bShutDownPending)
				return;

			m_logContextName = a_logContextName;
			// The appended {0} is the slot that LogContext fills with the calling function's name.
			m_LogContextFmt = $"CALBEREL.Atlas.Telephony.Job2Queue({Services.EscapeFormat(m_logContextName)})." + "{0}";
			m_root2         = a_root2;

			lock (m_jobs.SyncRoot)
			{
				m_jobs.Clear();
				PerformanceCounterServices.Instance.SetPBXTasks(m_logContextName, 0);
			}

			ResetJobTicks();

			m_stateInfo = null;
			m_bErrorStateInfo = false;

			m_bRun = true;
			if ((m_jobThread == null) || !m_jobThread.IsAlive)
			{
				m_jobThread = new Thread(JobThreadProc);
				m_jobThread.TrySetApartmentState(ApartmentState.MTA);
				m_jobThread.IsBackground = true;
				m_jobThread.Start();
				Log.PBXControl.LOG_INFO(ATLogEventType.Diagnostic, LogContext(nameof(Start)), "Thread ManagedThreadId={0} started", m_jobThread.ManagedThreadId);
			}
		}


		public string LogContext(string a_func)
		{
			return string.Format(m_LogContextFmt, a_func);
		}


		/// <summary>
		/// Returns 0 when a shutdown is already pending, the wait timed out or an exception
		/// occurred. It returns 1 when the worker stopped cleanly, and 2 when it had to be aborted
		/// or stopping failed.
		/// </summary>
		public int Shutdown(bool a_bCancelPendingJobs, bool a_bWait)
		{
			// The pending flag is tested and set under one lock so that only one of several
			// concurrent callers proceeds.
			lock (this)
			{
				if (m_bShutDownPending)
					return 0;
				m_bShutDownPending = true;
			}

			bool         bWaitFromOtherThread;
			Thread       shutdownThread;

			try
			{
				if (a_bCancelPendingJobs)
				{
					lock (m_jobs.SyncRoot)
					{
						foreach (Job2 job in m_jobs)
							job.SetDone(true);

						m_jobs.Clear();
						PerformanceCounterServices.Instance.SetPBXTasks(m_logContextName, 0);
					}
				}

				// With no live worker there is nothing to stop, so the flag is cleared at once and
				// the previous success result is reported.
				if ((m_jobThread == null) || !m_jobThread.IsAlive)
				{
					m_bShutDownPending = false;
					return m_bShutDownSuccess ? 1 : 2;
				}

				// The shutdown thread joins the worker, so when the worker itself calls Shutdown,
				// waiting for that thread would block both; the long wait is skipped in that case.
				bWaitFromOtherThread = m_jobThread != Thread.CurrentThread;

				m_bShutDownSuccess = false;
				shutdownThread = new Thread(ShutdownThreadProc);
				shutdownThread.TrySetApartmentState(ApartmentState.MTA);
				shutdownThread.IsBackground = true;
				m_shutdownThreadEvent.Reset();
				shutdownThread.Start();

				if (a_bWait && bWaitFromOtherThread)
				{
					// Allows five times the configured shutdown time; a configured 10 s gives a 50
					// s wait.
					if (!m_shutdownThreadEvent.WaitOne(5 * (int) ConfigServices.Job2QueueShutdownTime.TotalMilliseconds, false))
					{
						m_bShutDownPending = false;
						return 0;
					}
					return m_bShutDownSuccess ? 1 : 2;
				}

				// Gives the shutdown thread 3 s; if it has not finished, the pending flag is still
				// set and the result is 0.
				shutdownThread.Join(3 * 1000);
				return m_bShutDownPending ? 0 : (m_bShutDownSuccess ? 1 : 2);
			}
			catch
			{
				m_bShutDownPending = false;
			}
			return 0;
		}


		/// <summary>
		/// Gives the job the module roots and log context before queuing it. An index below 0 or
		/// above Count, such as -1, appends at the end. It returns the index actually used.
		/// </summary>
		private int InternalAddJob(Job2 a_job, int a_idxInsert)
		{
			Log.PBXControl.Assert(a_job != null, LogContext(nameof(InternalAddJob)));
			Log.PBXControl.LOG_DEBUGHIGH(LogContext(nameof(InternalAddJob)), "adding {0}: count={1}", a_job.LogContext(nameof(InternalAddJob)), m_jobs.Count.ToString());

			a_job.m_root  = m_root;
			a_job.m_root2 = m_root2;
			if (m_logContextName != null)
				a_job.SetLogContext(m_logContextName);

			lock (m_jobs.SyncRoot)
			{
				if ((a_idxInsert < 0) || (a_idxInsert > m_jobs.Count))
					a_idxInsert = m_jobs.Count;
				m_jobs.Insert(a_idxInsert, a_job);
				// The event is set inside the lock, so the worker wakes for a job that is already
				// in the list.
				m_jobThreadEvent.Set();
				PerformanceCounterServices.Instance.SetPBXTasks(m_logContextName, m_jobs.Count);
			}
			return a_idxInsert;
		}


		public bool AddJob(Job2 a_job)
		{
			if (a_job == null)
				return false;
			// While a shutdown is pending the job is discarded but reported as accepted.
			if (m_bShutDownPending)
				return true;

			if ((m_root.State == ATModuleState.Stopping) || (m_root.State == ATModuleState.Stopped) )
			{
				// if PBX is shutting down only accept a few specific jobs, because most jobs would fail anyway
				// and otherwise budy signals would be pending for a long time
				if (s_jobsCancelWhileStopping.Contains(a_job.ID))
					return true;
			}

			// With no worker running the job could never run, so it is rejected.
			if (!IsAlive)
				return false;

			InternalAddJob(a_job, -1);
			return true;
		}


		/// <summary>
		/// Jobs are only marked done here and stay in the list; the worker later removes each one
		/// without executing it.
		/// </summary>
		public void CancelAllJobs()
		{
			lock (m_jobs.SyncRoot)
			{
				foreach (Job2 job in m_jobs)
					job.SetDone(true);
			}
		}


		public void CancelJobs(Job2ID a_id)
		{
			lock (m_jobs.SyncRoot)
			{
				foreach (Job2 job in m_jobs)
				{
					if (job.ID == a_id)
						job.SetDone(true);
				}
			}
		}


		public void CancelJobs(Job2ID a_id, CALBEREL.Atlas.ATGuid a_guid)
		{
			lock (m_jobs.SyncRoot)
			{
				foreach (Job2 job in m_jobs)
				{
					if ((job.ID == a_id) && (job.Guid == a_guid))
						job.SetDone(true);
				}
			}
		}


		// exceptional handling, we remove entries for CMD_LINE_OPEN or CMD_LINE_CLOSE if we get a new close
		public void RemoveAlleLinesWithPendingOpenClose(ATMapGuidToObject a_lines)
		{
			lock (m_jobs.SyncRoot)
			{
				foreach (Job2 job in m_jobs)
				{
					if ((job.ID == Job2ID.PhoneCmdLineClose) ||
						(job.ID == Job2ID.PhoneCmdLineOpen))
					{
						a_lines.Remove(job.Guid);
					}
				}
			}
		}


		public Job2 ActiveJob => m_activeJob;


		public bool HasJobs(Job2ID a_id)
		{
			// The field is copied to a local so that the null test and the ID test see the same
			// job even if the worker replaces it.
			Job2 job = m_activeJob;
			if ((job != null) && (job.ID == a_id))
				return true;

			lock (m_jobs.SyncRoot)
			{
				foreach (Job2 listJob in m_jobs)
				{
					if (listJob.ID == a_id)
						return true;
				}
			}
			return false;
		}


		public bool HasJobs(Job2ID a_id, CALBEREL.Atlas.ATGuid a_guid, out Job2 a_job)
		{
			a_job = null;

			Job2 job = m_activeJob;
			if ((job != null) && (job.ID == a_id))
			{
				// An empty GUID matches a job with any GUID.
				if (a_guid.IsEmptyGuid || (job.Guid == a_guid))
				{
					a_job = job;
					return true;
				}
			}

			lock (m_jobs.SyncRoot)
			{
				foreach (Job2 listJob in m_jobs)
				{
					if (listJob.ID == a_id)
					{
						if (a_guid.IsEmptyGuid || (listJob.Guid == a_guid))
						{
							a_job = listJob;
							return true;
						}
					}
				}
			}
			return false;
		}


		public int CountJobs
		{
			get
			{
				lock (m_jobs.SyncRoot)
				{
					return m_jobs.Count;
				}
			}
		}


		public void SetStateInfo(string a_stateInfo, bool a_bError)
		{
			lock (m_csStateInfo)
			{
				// A zero timestamp makes the text show with no time limit. A null text only resets
				// the timestamp and keeps the previous text and error flag.
				m_ticksStateInfo = 0;
				if (a_stateInfo == null)
					return;
				m_bErrorStateInfo = a_bError;
				m_stateInfo       = a_stateInfo;
			}
		}


		public string GetStateInfo(out bool a_bError, bool a_bIdleInfo)
		{
			lock (m_csStateInfo)
			{
				a_bError = m_bErrorStateInfo;
				string stateInfo = null;
				// After a job finishes the worker stamps m_ticksStateInfo, so its text expires 4 s
				// later; a stamp of 10000 keeps it visible until tick 14000.
				if ((m_ticksStateInfo == 0) || ((m_ticksStateInfo + 4 * 1000) > Services.TickCount))
					stateInfo = m_stateInfo;

				// When the text is empty or expired and idle info is requested, the no-job
				// resource string is returned instead.
				if ((((stateInfo == null) || (stateInfo.Length == 0)) && (a_bIdleInfo)))
					stateInfo = ResX.Ids_State_NoJob;
				return stateInfo ?? string.Empty;
			}
		}


		/// <summary>
		/// The elapsed time is measured from the start of the worker pass, so it includes the scan
		/// for a ready job.
		/// </summary>
		private void AddJobTicks(Job2 a_job, long a_ticksStarted)
		{
			lock (m_muxJobTicks)
			{
				try
				{
					long tickCurrent = Services.TickCount;
					long elapsed = tickCurrent - a_ticksStarted;
					if (elapsed <= 0)
						return;

					// If the window began less than five minutes ago, the sum collapses into one
					// averaged sample and the window restarts. For example, 4 jobs totalling 2000
					// ms become a sum of 500 with a count of 1; a new 300 ms job then gives 800/2
					// = 400 ms.
					if ((m_sumStartTicks + 5 * 60 * 1000) > tickCurrent)
					{
						if (m_sumJobs > 0)
						{
							m_sumTicks /= m_sumJobs;
							m_sumJobs   = 1;
						}
						m_sumStartTicks = tickCurrent;
					}
					m_sumTicks += elapsed;
					m_sumJobs++;

					if (elapsed > 10 * 1000)
						Log.PBXControl.LOG_DEBUGHIGH(LogContext(nameof(AddJobTicks)), "job2-time: {0}, ticks={1}", a_job.LogContext(nameof(AddJobTicks)), elapsed);

					if (m_maxTicks < elapsed)
						m_maxTicks = elapsed;

					PerformanceCounterServices.Instance.SetPBXTaskTime(m_logContextName, elapsed);
				}
				catch
				{
					// Any failure while updating discards all statistics rather than keeping a
					// partial update.
					ResetJobTicks();
				}
			}
		}


		private void ResetJobTicks()
		{
			lock (m_muxJobTicks)
			{
				m_sumJobs = 0;
				m_sumTicks = 0;
				m_sumStartTicks = 0;
				m_maxTicks = 0;
			}
		}


		public TimeSpan MediumJobTime
		{
			get
			{
				lock (m_muxJobTicks)
				{
					if (m_sumJobs == 0)
						return TimeSpan.FromMilliseconds(0);

					return TimeSpan.FromMilliseconds((double) m_sumTicks / m_sumJobs);
				}
			}
		}


		public TimeSpan MaxJobTime
		{
			get
			{
				lock (m_muxJobTicks)
				{
					return TimeSpan.FromMilliseconds(m_maxTicks);
				}
			}
		}


		public bool IsJobThread()
		{
			try
			{
				return Thread.CurrentThread == m_jobThread;
			}
			catch
			{
			}
			return false;
		}

		
		public bool IsAlive => (m_jobThread != null) && m_jobThread.IsAlive;


		private void JobThreadProc()
		{
			CALBEREL.Atlas.Security.AuthenticationCallContext.DeleteContext();

			Log.PBXControl.Assert(Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA, LogContext(nameof(JobThreadProc)));

			long timeoutTicks = 0;
			Log.PBXControl.LOG_INFO(ATLogEventType.Diagnostic, LogContext(nameof(JobThreadProc)), "Thread ManagedThreadId={0}, NativeThreadId=0x{1}, ApartmentState={2} started",
								   Thread.CurrentThread.ManagedThreadId, Environment.CurrentManagedThreadId.ToString("X"), Thread.CurrentThread.GetApartmentState());

			while (m_bRun)
			{
				try
				{
					// A timeout of 0 means no job reported a due time, so the worker waits until
					// AddJob or shutdown sets the event. Otherwise it waits the milliseconds
					// collected from IsJobReady in the previous pass.
					if (timeoutTicks == 0)
						m_jobThreadEvent.WaitOne();
					else
						m_jobThreadEvent.WaitOne((int) timeoutTicks, false);
					m_jobThreadEvent.Reset();

					// Each pass runs at most one job and then rescans from the start of the list,
					// so earlier entries take priority. The loop ends when no job is ready.
					do
					{
						m_root.KeepAlive();

						m_ticksExecute = Services.TickCount;
						timeoutTicks = 0;

						Job2 job = null;
						lock (m_jobs.SyncRoot)
						{
							foreach (Job2 j in m_jobs)
							{
								if (j.IsJobReady(m_ticksExecute, ref timeoutTicks))
								{
									job = j;
									break;
								}
							}

							if (job == null)
								break;
						}

						try
						{
							// Jobs already marked done, as by CancelJobs, are skipped. The
							// continue still passes through the finally block, which removes them
							// from the list.
							if (job.WaitDone(0, false))
								continue;

							m_activeJob = job;
							SetStateInfo(ResX.Ids_State_Job(job.ID, job.TimeExecuteString, ResX.Ids_State_JobExecute), false);
							// Long-running jobs are not reported to ThreadWatch and are left out
							// of the timing statistics.
							if (!job.LongRunning)
								ThreadWatch.Instance.ThreadTaskBegin(LogContext(nameof(JobThreadProc)) + ": " + job.LogContext(nameof(JobThreadProc)));
							job.Execute();
						}
						catch (Exception e)
						{
							Log.PBXControl.LOG_ERROR(LogContext(nameof(JobThreadProc)), ResX.Ids_Log_ExecuteJobObj(job.ID, e.ToString()));
							SetStateInfo( ResX.Ids_State_JobError(job.ID, job.TimeExecuteString, e.Message), true);
							job.HandleError(e);
						}
						finally
						{
							PerformanceCounterServices.Instance.IncPBXTasks(m_logContextName, 1);

							lock (m_jobs.SyncRoot)
							{
								m_jobs.Remove(job);
								PerformanceCounterServices.Instance.SetPBXTasks(m_logContextName, m_jobs.Count);
							}

							// The job leaves the list before it is marked done, so a caller woken
							// by the done signal no longer finds it through HasJobs.
							job.SetDone(false);

							m_activeJob = null;
							// Starts the 4-second expiry of the job's state text that GetStateInfo
							// applies.
							m_ticksStateInfo = Services.TickCount;

							if (!job.LongRunning)
							{
								AddJobTicks(job, m_ticksExecute);
								ThreadWatch.Instance.ThreadTaskEnd();
							}
						}
					} while (true);
				}
				catch (ThreadAbortException )
				{
					Log.PBXControl.LOG_WARNING(ATLogEventType.Operational, LogContext(nameof(JobThreadProc)), "ThreadAbortException");
					Thread.ResetAbort();
					ThreadWatch.Instance.ThreadTaskEnd();
					timeoutTicks = 1;
				}
				catch
				{
				}
			}
		}


		private void ShutdownThreadProc()
		{
			CALBEREL.Atlas.Security.AuthenticationCallContext.DeleteContext();

			Log.PBXControl.Assert(Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA, LogContext(nameof(ShutdownThreadProc)));
			try
			{
				try
				{
					m_bShutDownSuccess = true;
					if (m_jobThread != null)
					{
						// Clearing the run flag and setting the event wakes the worker from its
						// wait so it can leave its loop.
						m_bRun = false;
						m_jobThreadEvent.Set();

						long lastTicksExecute;
						int nTicksAbortMax = 0;
						// Sets the number of 5-second join slices per round; a 30 s configured
						// time gives 6 slices, followed by one more 5 s join.
						int nExecuteVeryLong = (int) ConfigServices.Job2QueueShutdownTime.TotalMilliseconds / 5000;
						bool bAbort = false;

						do
						{
							lastTicksExecute = m_ticksExecute;
							for (int i = 0; i < nExecuteVeryLong; i++)
							{
								if (!m_jobThread.IsAlive || m_jobThread.Join(5 * 1000))
									break;
								m_root.KeepAlive();
							}

							if (!m_jobThread.IsAlive || m_jobThread.Join(5 * 1000))
								break;
							m_root.KeepAlive();

							lock (m_jobs.SyncRoot)
							{
								// another job was started meanwhile
								if (lastTicksExecute != m_ticksExecute)
								{
									nTicksAbortMax = 0;
									continue;
								}

								Job2 activeJob = m_activeJob;

								// special handling, a pending stop command gets a few more chances to finish before we ABORT
								if ((activeJob != null) && (activeJob.ID == Job2ID.PhoneCmdStop))
								{
									// The counter allows values 0 through 4, giving a stop command
									// five extra rounds before the abort.
									if (nTicksAbortMax++ < 5)
										continue;
								}
								bAbort = true;
								break;
							}
						} while (true);

						if (bAbort)
						{
							Log.PBXControl.Fail(LogContext(nameof(ShutdownThreadProc)), "Terminating Job2QueueThread");
							m_jobThread.Abort();
							m_bShutDownSuccess = false;
						}
					}
				}
				catch (Exception e)
				{
					Log.PBXControl.LOG_ERROR(LogContext(nameof(ShutdownThreadProc)), ResX.Ids_Log_ShutdownObj(e));
					m_bShutDownSuccess = false;
				}
				finally
				{
					// This block runs on every path out of the try. It empties the list, drops the
					// worker reference and clears the pending flag. It then sets the event so that
					// a waiting Shutdown can read the result.
					lock (m_jobs.SyncRoot)
					{
						m_jobs.Clear();
						PerformanceCounterServices.Instance.SetPBXTasks(m_logContextName, 0);
					}

					m_jobThread = null;
					m_bShutDownPending = false;
					m_shutdownThreadEvent.Set();
					Log.PBXControl.LOG_DEBUG(LogContext(nameof(ShutdownThreadProc)), "shutdown finished");
				}
			}
			catch (ThreadAbortException )
			{
				Log.PBXControl.LOG_WARNING(ATLogEventType.Operational, LogContext(nameof(ShutdownThreadProc)), "ThreadAbortException");
				m_bShutDownSuccess = false;
				Thread.ResetAbort();
			}
		}

	}
}
