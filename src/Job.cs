/*
 * Models a queued unit of work with an optional state change, a start delay, a completion signal
 * and error reporting, plus two exception types carrying a retry delay or a wrapped error. A queue
 * scans jobs with IsJobReady, runs Execute and on failure HandleError, and finally calls SetDone,
 * which releases any WaitDone callers. Completion can be chained so that one job counts as done
 * only after another has also finished. The delay and execute tick fields feed both the ready
 * check and the displayed time text.
 */
using System;
using System.Collections;
using System.Threading;

namespace CALBEREL.Atlas.Telephony
{
	#region Job

	/// <summary>
	/// generic job to execute
	/// </summary>
	public class Job
	{
		private JobID m_id;

		protected CALBEREL.Atlas.Loader.ATModuleState m_state;
		private ManualResetEvent m_eventDone;
		private bool m_bDone;
		private int m_nShareCount;
		protected string m_stateInfo;
		private long m_ticksExecuteDelay;
		private bool m_bBlockPendingJobs;
		private bool m_bOverrideBlocking;
		// declared public since we need it in optimized inner loop, can't do function call there
		public TelephonyModuleInfo m_root;
		private object m_data;
		private int m_retryrount;

		public Job(JobID a_id)
		{
			m_id = a_id;
			m_state = Loader.ATModuleState.STATE_NULL;
			// The field initializer runs first, so this replaces it; the id is formatted in now
			// and the trailing {0} is left for LogContext to fill with a function name.
			m_LogContextFmt = String.Format("CALBEREL.Atlas.Telephony.Job[{0}].", m_id) + "{0}";
		}

		/// <summary>
		/// job that just sets the module state
		/// </summary>
		public Job(CALBEREL.Atlas.Loader.ATModuleState a_state)
		{
			m_id = JobID.SetState;
			m_state = a_state;
			m_LogContextFmt = String.Format("CALBEREL.Atlas.Telephony.Job[{0}].", m_id) + "{0}";
		}

		public string LogContext(string a_func)
		{
			return String.Format(m_LogContextFmt, a_func);
		}

		private string m_LogContextFmt = "CALBEREL.Atlas.Telephony.Job.{0}";

		/// <summary>
		/// log execution of job
		/// </summary>
		public bool EnableLog
		{
			get
			{
				// State-only jobs are frequent and routine, so they are kept out of the debug log.
				if (m_id == JobID.SetState)
					return false;
				return true;
			}
		}

		/// <summary>
		/// set state info
		/// called by the executer of the job
		/// </summary>
		/// <param name="a_info"></param>
		public void SetStateInfo(string a_info)
		{
			m_stateInfo = a_info;
		}

		public void SetErrorInfo(string a_info)
		{
			m_error = new Exception(a_info);
		}

		public void VerifyStateInfo(string a_info)
		{
			// Keeps an earlier SetStateInfo value; only fills in a default when none was set.
			if (m_stateInfo == null)
				m_stateInfo = a_info;
		}

		/// <summary>
		/// set job execution delay
		/// </summary>
		/// <param name="a_milliseconds"></param>
		public bool SetDelay(int a_milliseconds, bool a_bBlockPendingJobs)
		{
			// True when a delay is set, the blocking flag changes, or an existing delay is
			// cleared; e.g. SetDelay(0,false) on an undelayed, non-blocking job returns false,
			// while SetDelay(-5) returns true and clears any delay.
			bool bRetryDue = a_milliseconds != 0 || a_bBlockPendingJobs != m_bBlockPendingJobs || (a_milliseconds == 0 && m_ticksExecuteDelay != 0);

			if (a_milliseconds > 0)
			{
				m_ticksExecuteDelay = Services.TickCount + a_milliseconds;
				if (EnableLog)
					Log.Module.LOG_DEBUGHIGH(LogContext("SetDelay"), "delaying: delay={0}ms, current={1}, execute={2}", a_milliseconds, Services.TickCount, m_ticksExecuteDelay);
			}
			else
				m_ticksExecuteDelay = 0;

			m_bBlockPendingJobs = a_bBlockPendingJobs;

			return bRetryDue;
		}
		public bool SetDelay(int a_milliseconds)
		{
			return SetDelay(a_milliseconds, false);
		}

		/// <summary>
		/// set whether this job should override blocking, see IsJobReady
		/// </summary>
		/// <param name="a_bOverrideBlocking"></param>
		public void SetOverrideBlocking(bool a_bOverrideBlocking)
		{
			m_bOverrideBlocking = a_bOverrideBlocking;
		}


		#region Share Done Support

		private ArrayList m_listSharedDone = new ArrayList();

		/// <summary>
		/// Guards m_bDone and lazy creation of m_eventDone; the share list uses its own SyncRoot.
		/// </summary>
		private object m_csDone = new Object();

		public bool WaitDone(int a_milliseconds, bool a_bCancel)
		{
			return WaitDone(TimeSpan.FromMilliseconds(a_milliseconds), a_bCancel);
		}

		/// <summary>
		/// wait until job is done executing 
		/// (when it is waiting for completion)
		/// </summary>
		/// <param name="a_milliseconds"></param>
		/// <returns></returns>
		public bool WaitDone(TimeSpan a_wait, bool a_bCancel)
		{
			// can't wait on job thread (would deadlock)
			if (JobQueue.Instance.IsJobThread() && a_wait != TimeSpan.Zero)
			{
				// With a nonzero wait on the JobQueue's job thread this fails instead of blocking;
				// a zero wait is still allowed as a poll.
				Log.Module.Fail(LogContext("WaitDone"), "deadlock detected");
				return false;
			}

			lock (m_csDone)
			{
				if (m_bDone)
					return true;
				if (m_eventDone == null)
				{
					// Polling before anyone waits creates no event; with cancel the job is just
					// marked done, without signalling or touching shared jobs.
					if (a_wait == TimeSpan.Zero)
					{
						if (a_bCancel)
							m_bDone = true;
						return false;
					}
					m_eventDone = new ManualResetEvent(false);
				}
			}
			bool bDone = m_eventDone.WaitOne(a_wait, false);
			// On timeout with cancel the job is finished here, which may only consume one share
			// count.
			if (!bDone & a_bCancel)
				SetDone(a_bCancel);
			return bDone;
		}


		/// <summary>
		/// signal that job completion is done
		/// </summary>
		public virtual void SetDone(bool a_bCancel)
		{
			Job[] sharedJobs;
			lock (m_listSharedDone.SyncRoot)
			{
				// A job registered by another's ShareDone needs one extra SetDone: the first of
				// its own and the sharer's calls only decrements the count.
				if (m_nShareCount > 0)
				{
					m_nShareCount--;
					return;
				}
				sharedJobs = (Job[])m_listSharedDone.ToArray(typeof(Job));
				// Shared jobs are finished outside the list lock so nested SetDone calls don't run
				// while it is held.
				m_listSharedDone.Clear();
			}
			foreach (Job job in sharedJobs)
				job.SetDone(a_bCancel);
			lock (m_csDone)
			{
				m_bDone = true;
				if (m_eventDone != null)
					m_eventDone.Set();
			}
		}

		/// <summary>
		/// wait for other job to complete to be able to announce done to waiters on this job
		/// </summary>
		/// <param name="a_job"></param>
		public bool ShareDone(Job a_job)
		{
			// Locks the other job's list first, then this one's. If the other job is already done
			// nothing is registered and false is returned; otherwise it becomes done only after
			// both its own SetDone and this job's SetDone have run, in either order.
			lock (a_job.m_listSharedDone.SyncRoot)
			{
				if (!a_job.WaitDone(0, false))
				{
					lock (m_listSharedDone.SyncRoot)
					{
						m_listSharedDone.Add(a_job);
						a_job.m_nShareCount++;
					}
					return true;
				}
			}
			return false;
		}

		#endregion


		#region Properties

		public JobID ID { get { return m_id; } }

		public bool GetState(out CALBEREL.Atlas.Loader.ATModuleState a_state)
		{
			a_state = m_state;
			return (Loader.ATModuleState.STATE_NULL != m_state);
		}

		public bool GetStateInfo(out string a_stateInfo)
		{
			a_stateInfo = null;
			if (m_id == JobID.SetState)
				a_stateInfo = m_stateInfo;
			else if (m_id == JobID.PBXIdle)
				// do not report state
				return false;
			else
			{
				if (m_stateInfo != null)
					a_stateInfo = ResX.Ids_State_Job(m_id, TimeExecuteString, m_stateInfo);
				else
					a_stateInfo = ResX.Ids_State_Job(m_id, TimeExecuteString, ResX.Ids_State_JobExecute);
			}
			return true;
		}
		public bool GetErrorInfo(out string a_stateInfo)
		{
			a_stateInfo = null;
			if (m_error == null)
				return false;
			a_stateInfo = ResX.Ids_State_JobError(m_id, TimeExecuteString, m_error.Message);
			return true;
		}

		/// <summary>
		/// true if job is ready to execute at given ticks
		/// if not ready, returns min. time to next ready check
		/// </summary>
		/// <param name="a_ticksCurrent"></param>
		/// <param name="a_ticksMinReady"></param>
		/// <returns></returns>
		public bool IsJobReady(long a_ticksCurrent, ref bool a_bBlockingMode, ref long a_ticksMinReady)
		{
			// Once blocking mode is on, only jobs with override set can run, and blocked jobs do
			// not update a_ticksMinReady.
			if (a_bBlockingMode)
				if (!m_bOverrideBlocking)
				return false;

			if (m_ticksExecuteDelay == 0)
				return true;

			if (m_ticksExecuteDelay <= a_ticksCurrent)
				return true;

			long ticksDiff = m_ticksExecuteDelay - a_ticksCurrent;
			// Zero means no minimum yet; e.g. delays at 1500 and 1200 with current 1000 leave
			// a_ticksMinReady at 200.
			if (a_ticksMinReady == 0 || ticksDiff < a_ticksMinReady)
				a_ticksMinReady = ticksDiff;

			// A delayed job that blocks pending jobs switches the rest of the scan into blocking
			// mode.
			if (m_bBlockPendingJobs)
				a_bBlockingMode = true;

			return false;
		}

		private CALBEREL.Atlas.ATGuid m_guid = CALBEREL.Atlas.ATGuid.EmptyGuid();
		public CALBEREL.Atlas.ATGuid Guid { get { return m_guid; } set { m_guid = value; } }

		public object Data { get { return m_data; } set { m_data = value; } }

		public int RetryCount { get { return m_retryrount; } set { m_retryrount=value; } }

		private long m_ticksExecute;
		public long TicksExecute { get { return m_ticksExecute; } }

		#endregion

		/// <summary>
		/// execute job
		/// </summary>
		public virtual void Execute(ArrayList a_insertJobs)
		{
			m_ticksExecute = Services.TickCount;
			if (EnableLog)
				Log.Module.LOG_DEBUGHIGH(LogContext("Execute"), "executing");

			CALBEREL.Atlas.Loader.ATModuleState state;
			// m_root must be assigned before Execute when the job carries a state other than
			// STATE_NULL.
			if (GetState(out state))
				m_root.SetState(state);

			string result;
			// A stored error takes priority over state info; an empty string is sent when neither
			// applies, so no earlier text remains shown.
			if (GetErrorInfo(out result))
				JobQueue.Instance.SetStateInfo(result, true);
			else if (GetStateInfo(out result))
				JobQueue.Instance.SetStateInfo(result, false);
			else
				JobQueue.Instance.SetStateInfo("", false);
		}

		/// <summary>
		/// handle job error
		/// </summary>
		public virtual void HandleError(ArrayList a_insertJobs, Exception ex)
		{
			bool bSilentException = ex is JobSilentException;
			if (!bSilentException)
				if (EnableLog)
					Log.Module.LOG_DEBUGHIGH(LogContext("HandleError"), ex);
			// A silent exception records its wrapped error without logging or reporting it now;
			// Execute reports it on the next run.
			if (bSilentException)
				m_error = ((JobSilentException)ex).ExternalException;
			else
				m_error = ex;
			if (!bSilentException)
				if ((m_bReportError) && GetErrorInfo(out string result))
					JobQueue.Instance.SetStateInfo(result, true);
		}

		protected bool m_bReportError;

		private Exception m_error;
		public Exception Error { get { return m_error; } }

		public string FindPBXName()
		{
			// Falls back to the Guid text; otherwise tries the Data object, then the proxy looked
			// up by Guid in m_root.
			if (m_root == null)
				return Guid.ToString();

            if (this.Data is CALBEREL.Atlas.Telephony.Config.ATTPBXObjectSerial ts)
            {
                return ts.Name;
            }
            if (this.Data is PhoneCmdProxy)
            {
                return ((PhoneCmdProxy)this.Data).Name;
            }

            if (m_root.PhoneCmdProxys[Guid] is PhoneCmdProxy p)
			{
				return p.Name;
			}
			return Guid.ToString();

		}

		public string TimeExecuteString
		{
			get
			{
				// Before execution or any delay the job just shows as queued.
				if (m_ticksExecute == 0 && m_ticksExecuteDelay == 0)
					return ResX.Ids_State_JobQueued;
				DateTime exectime = DateTime.Now;
				if (m_ticksExecute != 0)
					exectime = exectime.AddMilliseconds(m_ticksExecute - (Services.TickCount));
				else if (m_ticksExecuteDelay != 0)
					exectime = exectime.AddMilliseconds(m_ticksExecuteDelay - (Services.TickCount));
				return exectime.ToLongTimeString();
			}
		}
	}
	#endregion

	#region JobRetryException

	public class JobRetryException : Exception
	{
		private int m_millisecondsRetryDelay;

		public JobRetryException(int a_millisecondsRetryDelay)
		{
			m_millisecondsRetryDelay = a_millisecondsRetryDelay;
		}


		public JobRetryException(TimeSpan a_RetryDelay)
		{
			// Convert.ToInt32 rounds to the nearest whole millisecond and throws OverflowException
			// beyond the Int32 range.
			m_millisecondsRetryDelay = Convert.ToInt32(a_RetryDelay.TotalMilliseconds);
		}


		public int RetryDelay { get { return m_millisecondsRetryDelay; } }
	}

	#endregion

	#region JobSilentException

	/// <summary>
	/// HandleError keeps ExternalException as the job error without logging or reporting it at that
	/// point.
	/// </summary>
	public class JobSilentException : Exception
	{
		private Exception m_externalExeception;

		public JobSilentException(Exception a_externalExeception)
		{
			m_externalExeception = a_externalExeception;
		}


		public Exception ExternalException { get { return m_externalExeception; } }
	}

	#endregion
}
