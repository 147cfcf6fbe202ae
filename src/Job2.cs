using System;
using System.Threading;


namespace CALBEREL.Atlas.Telephony
{
	/// <summary>
	/// job that can be either queued or executed directly
	/// </summary>
	public class Job2
	{
		private Job2ID m_id;

		public TelephonyModuleInfo m_root; // common root
		public object m_root2; // custom root

		private object m_data; // job data

		public Job2(Job2ID a_id)
		{
			m_id = a_id;
			// The log prefix carries the job id, and the trailing {0} is filled with the function
			// name by LogContext. SetLogContext rebuilds it with the queue name.
			m_LogContextFmt = String.Format("CALBEREL.Atlas.Telephony.Job2[{0}].", m_id) + "{0}";
		}

		#region Job Properties

		public Job2ID ID { get { return m_id; } }


		private CALBEREL.Atlas.ATGuid m_guid = CALBEREL.Atlas.ATGuid.EmptyGuid();
		public CALBEREL.Atlas.ATGuid Guid { get { return m_guid; } set { m_guid = value; } }

		public object Data { get { return m_data; } set { m_data = value; } }

		// execute time
		private long m_ticksExecute;
		public long TicksExecute { get { return m_ticksExecute; } }

		// job can run for long time: this will affect the execution priority to either wait for normal jobs or not
		public bool LongRunning { get; protected set; }

		#endregion

		#region Job Done

		private ManualResetEvent m_eventDone;
		/// <summary>
		/// This is 0 while the job is pending and 1 once it is done or cancelled. It is also the
		/// object WaitDone and SetDone lock on.
		/// </summary>
		private object m_flagDone = 0;


		public bool WaitDone(int a_milliseconds, bool a_bCancel)
		{
			return WaitDone(TimeSpan.FromMilliseconds(a_milliseconds), a_bCancel);
		}
		/// <summary>
		/// Returns true once the job is done. A zero wait only polls and never creates the event.
		/// With a_bCancel, a wait that ends without completion marks the job done, so the queue
		/// skips it.
		/// </summary>
		public bool WaitDone(TimeSpan a_wait, bool a_bCancel)
		{
			// can't wait on job thread (would deadlock)
			if (m_root2 is PhoneCmdProxy p && p.PBXControl.IsJobThread() && a_wait != TimeSpan.Zero)
			{
				Log.PBXControl.Fail("CALBEREL.Atlas.Telephony.Job2.WaitDone", "deadlock detected");
				return false;
			}

			lock (m_flagDone)
			{
				if ((int)m_flagDone == 1)
					return true;
				if (m_eventDone == null)
				{
					if (a_wait == TimeSpan.Zero)
					{
						if (a_bCancel)
							m_flagDone = 1;
						return false;
					}
					m_eventDone = new ManualResetEvent(false);
				}
			}
			// Waits outside the lock so SetDone can take it and signal the event.
			bool bDone = m_eventDone.WaitOne(a_wait, false);
			if (!bDone & a_bCancel)
				SetDone(a_bCancel);
			return bDone;
		}

		/// <summary>
		/// signal job execution is done
		/// </summary>
		public virtual void SetDone(bool a_bCancel)
		{
			lock (m_flagDone)
			{
				m_flagDone = 1;
				if (m_eventDone != null)
					m_eventDone.Set();
			}
		}

		#endregion

		#region Job Delay

		private long m_ticksExecuteDelay;

		/// <summary>
		/// true if job is ready to execute at given ticks
		/// if not ready, returns min. time to next ready check
		/// </summary>
		/// <param name="a_ticksCurrent"></param>
		/// <param name="a_ticksMinReady"></param>
		/// <returns></returns>
		public bool IsJobReady(long a_ticksCurrent, ref long a_ticksMinReady)
		{
			if (m_ticksExecuteDelay == 0)
				return true;

			if (m_ticksExecuteDelay <= a_ticksCurrent)
				return true;

			long ticksDiff = m_ticksExecuteDelay - a_ticksCurrent;
			// A value of 0 means no delay has been found yet, and the smallest remaining delay
			// over all checked jobs wins. Example: a deadline of 12000 at tick 11500 gives 500.
			if (a_ticksMinReady == 0 || ticksDiff < a_ticksMinReady)
				a_ticksMinReady = ticksDiff;

			return false;
		}

		/// <summary>
		/// set job execution delay
		/// </summary>
		/// <param name="a_milliseconds"></param>
		public void SetDelay(int a_milliseconds)
		{
			if (a_milliseconds > 0)
			{
				// The deadline is absolute, in TickCount units: a 2000 ms delay set at tick 10000
				// becomes 12000. Zero or negative clears the delay.
				m_ticksExecuteDelay = Services.TickCount + a_milliseconds;
			}
			else
				m_ticksExecuteDelay = 0;
		}

		#endregion

		#region Execute

		/// <summary>
		/// execute job
		/// </summary>
		public virtual void Execute()
		{
			m_ticksExecute = Services.TickCount;

			Log.PBXControl.LOG_DEBUGHIGH(LogContext("Execute"), "executing");
		}

		/// <summary>
		/// handle job error
		/// </summary>
		public virtual void HandleError(Exception ex)
		{
			Log.PBXControl.LOG_DEBUGHIGH(LogContext("HandleError"), "error:{0}", ex);
			m_error = ex;
		}

		// error message on job
		private Exception m_error;
		public Exception Error { get { return m_error; } }

		#endregion

		public void SetLogContext(string a_name)
		{
			m_LogContextFmt = String.Format("CALBEREL.Atlas.Telephony.Job2({0})[{1}].", Services.EscapeFormat(a_name), m_id) + "{0}";
		}

		public string LogContext(string a_func)
		{
			return String.Format(m_LogContextFmt, a_func);
		}
		private string m_LogContextFmt = "CALBEREL.Atlas.Telephony.Job2.{0}";

		public string TimeExecuteString
		{
			get
			{
				DateTime exectime = DateTime.Now;
				if (m_ticksExecute != 0)
					exectime = exectime.AddMilliseconds(m_ticksExecute - (Services.TickCount));
				return exectime.ToLongTimeString();
			}
		}
	}
}
