/*
 * Runs Job objects one at a time on a dedicated background thread, with delayed jobs ordered by
 * their execute tick. AddJob enqueues only after Start has set the module root and started the
 * thread; a running job may return follow-up jobs, which take its place in the queue. Shutdown
 * stops the thread through a helper thread that joins it and aborts it if no new job scan started
 * during a whole wait round. The list's SyncRoot guards the jobs, while separate locks guard the
 * status text and the timing statistics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;

using CALBEREL;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Resource;
                           

namespace CALBEREL.Atlas.Telephony
{
    #region Delegates

    /// <summary>
    /// Called before each job runs; returning false skips Execute, but the job is still removed and
    /// marked done.
    /// </summary>
    public delegate bool OnPreExecuteJobEventHandler(Job a_job);
    /// <summary>
    /// Raised once a shutdown ends; the argument is null on success, otherwise the error or abort
    /// that ended it.
    /// </summary>
    public delegate void OnShutdownFinishedEventHandler(Exception a_exception);

    #endregion
    
    public class JobQueue
    {
        #region Singleton

        public static readonly JobQueue Instance = new JobQueue();

        /// <summary>
        /// Job IDs that AddJob silently drops, while still returning true, when the module root is
        /// Stopping or Terminating.
        /// </summary>
        static readonly HashSet<JobID> s_jobsCancelWhileStopping = new HashSet<JobID>
        {
            JobID.ClientConnect,
            JobID.ClientLineOpen,
            JobID.ClientLineUpdate,
            JobID.ClientVLCUpdate,
            JobID.DialCommand,
            JobID.DialParamUpdate,
            JobID.LineAdd,
            JobID.LineOpen,
            JobID.LineTest,
            JobID.LineUpdate,
            JobID.PBXAdd,
            JobID.PBXStart,
            JobID.PBXUpdate,
            JobID.SecurityGroupChanged,
            JobID.SecurityGroupRemoveVLC,
            JobID.Start,
            JobID.UserAccountUpdate,
            JobID.VirtualLineAdd,
        };

        JobQueue()
        {            
        }

        #endregion

        #region Members

        /// <summary>
        /// Pending jobs in execution order; the running job stays in this list until its run
        /// finishes.
        /// </summary>
        ArrayList m_jobs = new ArrayList();
        Thread m_jobThread;
        /// <summary>
        /// Wakes the job thread; it is set by each insert, by CancelDelay and by shutdown, and the
        /// thread resets it after every wait.
        /// </summary>
        readonly ManualResetEvent m_jobThreadEvent = new ManualResetEvent(false);
        /// <summary>
        /// Signalled by ShutdownThreadProc when it ends, so a waiting Shutdown call can return.
        /// </summary>
        readonly ManualResetEvent m_shutdownThreadEvent = new ManualResetEvent(false);
        /// <summary>
        /// True from the start of Shutdown until the shutdown finishes or is given up; meanwhile
        /// Start and Shutdown return at once and AddJob drops jobs.
        /// </summary>
        bool m_bShutDownPending;
        bool m_bShutDownSuccess = true;

        /// <summary>
        /// Tick at which the job thread last began looking for a job; ShutdownThreadProc compares
        /// it between rounds to tell a stuck thread from a busy one.
        /// </summary>
        long m_ticksExecute;
        bool m_bRun;
        /// <summary>
        /// A job throwing JobRetryException is rescheduled at most this many times, then dropped
        /// with an error log.
        /// </summary>
        const int m_maxRetryCount = 5;

        TelephonyModuleInfo m_root;
        /// <summary>
        /// Job currently running on the job thread, or null; the query methods read it without a
        /// lock.
        /// </summary>
        Job m_activeJob;

        #endregion

        #region Operations

        string m_LogContextFmt = "CALBEREL.Atlas.Telephony.JobQueue.{0}";

        public string LogContext(string a_func)
        {
            return String.Format(m_LogContextFmt, a_func);
        }

        #endregion


        #region Client Connect / Disconnect

        public event OnPreExecuteJobEventHandler OnPreExecuteJob; // not thread-safe
        public event OnShutdownFinishedEventHandler OnShutdownFinished; // not thread-safe

        #endregion

        #region Operations

        /// <summary>
        /// Does nothing while a shutdown is pending. Otherwise clears leftover jobs, statistics and
        /// status text, then starts a new job thread only if none is alive, so a repeated call just
        /// rebinds the root.
        /// </summary>
        public void Start(TelephonyModuleInfo a_root)
        {
            if (m_bShutDownPending)
                return;

            lock (m_jobs.SyncRoot)
            {
                m_jobs.Clear();
                PerformanceCounterServices.Instance.SetModuleTasks(0);
            }

            ResetJobTicks();

            m_stateInfo = null;
            m_bErrorStateInfo = false;

            m_root = a_root;
            m_bRun = true;
            if (m_jobThread == null || !m_jobThread.IsAlive)
            {
                m_jobThread = new Thread(JobThreadProc);
                m_jobThread.TrySetApartmentState(ApartmentState.MTA);
                m_jobThread.IsBackground = true;
                m_jobThread.Priority = ThreadPriority.AboveNormal;
                m_jobThread.Start();
                Log.PBXControl.LOG_INFO(ATLogEventType.General, LogContext("Start"), "Thread ManagedThreadId={0} started", m_jobThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// Returns 1 when the shutdown completed, and 2 when it completed but the job thread had to
        /// be aborted or an error occurred. Returns 0 when another shutdown is pending, the wait
        /// timed out, waiting was not requested, or setup threw. With a_bCancelPendingJobs, every
        /// queued job is marked done and dropped first.
        /// </summary>
        public int Shutdown(bool a_bCancelPendingJobs, bool a_bWait)
        {
            // The check and the set happen under one lock, so only one caller proceeds with a
            // shutdown at a time.
            lock (this)
            {
                if (m_bShutDownPending)
                    return 0;
                m_bShutDownPending = true;
            }

            try
            {
                if (a_bCancelPendingJobs)
                {
                    lock (m_jobs.SyncRoot)
                    {
                        foreach (Job job in m_jobs)
                            job.SetDone(true);
                        m_jobs.Clear();
                        PerformanceCounterServices.Instance.SetModuleTasks(0);
                    }
                }

                // With no running thread there is nothing to stop, and the result reflects the
                // outcome of the last shutdown.
                if (m_jobThread == null || !m_jobThread.IsAlive)
                {
                    m_bShutDownPending = false;
                    return m_bShutDownSuccess ? 1 : 2; // completed
                }

                // The helper thread joins the job thread, so a call made from the job thread
                // itself must not block waiting for it.
                bool bNotFromJobThread = m_jobThread != Thread.CurrentThread;

                m_bShutDownSuccess = false;
                Thread thread = new Thread(ShutdownThreadProc);
                thread.TrySetApartmentState(ApartmentState.MTA);
                thread.IsBackground = true;
                m_shutdownThreadEvent.Reset();
                thread.Start();

                if (a_bWait && bNotFromJobThread)
                {
                    // Waits up to five times the configured shutdown time; for example, 60 seconds
                    // gives 300000 ms.
                    int maxTimeout = 5 * (int)ConfigServices.JobQueueShutdownTime.TotalMilliseconds;

                    if (!m_shutdownThreadEvent.WaitOne(maxTimeout, false))
                    {
                        // On timeout the pending flag is cleared while the helper thread may still
                        // be running.
                        m_bShutDownPending = false;
                        return 0;
                    }
                    return m_bShutDownSuccess ? 1 : 2;
                }
            }
            catch
            {
                m_bShutDownPending = false;
            }

            return 0;
        }

        /// <summary>
        /// Must be within m_jobs.SyncRoot
        /// </summary>
        int InternalAddJob(Job a_job, int a_idxInsert)
        {
            Log.Module.Assert(a_job != null, LogContext("InternalAddJob"));

            if (a_job.EnableLog)
                Log.Module.LOG_DEBUGHIGH(a_job.LogContext("InternalAddJob"), "adding: count={0}", m_jobs.Count);



            // Inserts the job and returns the index used. The job takes the queue's root, which
            // jobs such as Job_ClientConnect read as m_root.
            a_job.m_root = m_root;

            lock (m_jobs.SyncRoot)
            {
                // An out-of-range index, such as the -1 passed by AddJob, means append at the end.
                if (a_idxInsert < 0 || a_idxInsert > m_jobs.Count)
                    a_idxInsert = m_jobs.Count;

                // A job without an execute tick goes exactly at the given index. A job with one
                // goes before the first queued job whose nonzero tick is later, or else at the
                // given index. For example, with queued ticks [0, 500, 900], appending a job with
                // tick 700 places it at index 2, ahead of 900.
                if (a_job.TicksExecute == 0)
                {
                    m_jobs.Insert(a_idxInsert, a_job);
                }
                else
                {
                    for (int i = 0; i < m_jobs.Count; i++)
                    {
                        Job jobcur = (Job)m_jobs[i];
                        if (jobcur.TicksExecute != 0 && jobcur.TicksExecute > a_job.TicksExecute)
                        {
                            a_idxInsert = i;
                            break;
                        }
                    }
                    m_jobs.Insert(a_idxInsert, a_job);
                }

                // Waking the thread on every insert lets it rescan at once instead of sleeping out
                // a longer delay.
                m_jobThreadEvent.Set();
                PerformanceCounterServices.Instance.SetModuleTasks(m_jobs.Count);
            }

            return a_idxInsert;
        }

        /// <summary>
        /// Returns false for a null job, a missing root or a dead job thread. Returns true both
        /// when the job is queued and when it is dropped during a pending shutdown or while the
        /// module is stopping.
        /// </summary>
        public bool AddJob(Job a_job)
        {
            if (a_job == null)
                return false;
            if (m_bShutDownPending)
                return true;
            if (m_root == null)
                return false;

            if (m_root.State == ATModuleState.Stopping
             || m_root.State == ATModuleState.Terminating)
            {
                if (s_jobsCancelWhileStopping.Contains(a_job.ID))
                    return true;
            }

            if (!IsAlive)
                return false;

            InternalAddJob(a_job, -1);
            return true;
        }

        /// <summary>
        /// Only marks matching jobs done, including the running one, which is still in the list;
        /// they stay queued, and the job thread skips a picked job once WaitDone reports it done.
        /// </summary>
        public void CancelJobs(JobID a_id)
        {
            lock (m_jobs.SyncRoot)
                foreach (Job job in m_jobs)
                    if (job.ID == a_id)
                        job.SetDone(true);
        }

        /// <summary>
        /// Same as the overload above, but restricted to jobs whose Guid equals a_guid.
        /// </summary>
        public void CancelJobs(JobID a_id, ATGuid a_guid)
        {
            lock (m_jobs.SyncRoot)
                foreach (Job job in m_jobs)
                    if (job.ID == a_id && job.Guid == a_guid)
                        job.SetDone(true);
        }

        public Job ActiveJob
        {
            get
            {
                return m_activeJob;
            }
        }

        /// <summary>
        /// Checks the running job first, then the queue; jobs run through LocalExecute are never
        /// seen here.
        /// </summary>
        public bool HasJobs(JobID a_id)
        {
            Job job = m_activeJob;
            if (job != null && job.ID == a_id)
                return true;

            lock (m_jobs.SyncRoot)
                foreach (Job j in m_jobs)
                    if (j.ID == a_id)
                        return true;

            return false;
        }

        public bool HasJobs(JobID a_id, ATGuid a_guid)
        {
            Job job = m_activeJob;
            if (job  != null && job.ID == a_id && job.Guid == a_guid)
                return true;

            lock (m_jobs.SyncRoot)
                foreach (Job j in m_jobs)
                    if (j.ID == a_id && j.Guid == a_guid)
                        return true;

            return false;
        }

        /// <summary>
        /// Returns the first match in a_job, preferring the running job; otherwise a_job is null
        /// and the result is false.
        /// </summary>
        public bool HasJobs(JobID a_id, ATGuid a_guid, out Job a_job)
        {
            a_job = null;

            Job job = m_activeJob;
            if (job != null && job.ID == a_id && job.Guid == a_guid)
            {
                a_job = job;
                return true;
            }
            
            lock (m_jobs.SyncRoot)
                foreach (Job j in m_jobs)
                    if (j.ID == a_id && j.Guid == a_guid)
                    {
                        a_job = j;
                        return true;
                    }

            return false;
        }

        public int CountJobs
        {
            get
            {
                lock (m_jobs.SyncRoot)
                    return m_jobs.Count;
            }
        }

        public int GetCountJobs(JobID a_id)
        {
            int nCount = 0;

            Job activeJob = m_activeJob;
            if (activeJob != null && activeJob.ID == a_id)
                nCount++;

            lock (m_jobs.SyncRoot)
                foreach (Job job in m_jobs)
                    if (job.ID == a_id)
                        nCount++;

            return nCount;
        }

        /// <summary>
        /// Clears the delay of a job that is still queued and wakes the thread only if SetDelay
        /// returns true; returns false for null or for a job no longer in the list.
        /// </summary>
        public bool CancelDelay(Job a_job)
        {
            if (a_job == null)
                return false;

            lock (m_jobs.SyncRoot)
            {
                if (!m_jobs.Contains(a_job))
                    return false;

                if (a_job.SetDelay(0))
                    m_jobThreadEvent.Set();
                return true;
            }
        }

        #endregion

        #region StateInfo

        readonly object m_csStateInfo = new object();
        string m_stateInfo;
        long m_ticksStateInfo;
        bool m_bErrorStateInfo;

        /// <summary>
        /// Always clears the display timestamp, so the current text stays visible until the next
        /// job ends; a null text keeps the previous text and error flag.
        /// </summary>
        public void SetStateInfo(string a_stateInfo, bool a_bError)
        {
            lock (m_csStateInfo)
            {
                m_ticksStateInfo = 0;

                if (a_stateInfo == null)
                    return;

                m_bErrorStateInfo = a_bError;
                m_stateInfo = a_stateInfo;
            }
        }

        public string GetStateInfo(out bool a_bError, bool a_bIdleInfo)
        {
            lock (m_csStateInfo)
            {
                a_bError = m_bErrorStateInfo;

                string stateInfo = null;
                // Text is shown while no job has finished since it was set, or for 4000 ms after
                // the last job ended. For example, a job ending at tick 10000 hides the text from
                // tick 14000. An empty result falls back to the idle text when asked for, and null
                // becomes an empty string.
                if (m_ticksStateInfo == 0 || m_ticksStateInfo + 4000 > Services.TickCount)
                    stateInfo = m_stateInfo;

                if (string.IsNullOrEmpty(stateInfo) && a_bIdleInfo)
                    stateInfo = ResX.Ids_State_NoJob;

                return stateInfo ?? string.Empty;
            }
        }

        #endregion

        #region Statistic

        readonly object m_muxJobTicks = (object)1;
        long m_sumJobs;
        long m_sumTicks;
        long m_sumStartTicks;
        long m_maxTicks;

        /// <summary>
        /// Records how long a job took since a_ticksStarted, which for the job thread is the tick
        /// taken before the job was chosen. A zero or negative span is ignored.
        /// </summary>
        void AddJobTicks(Job a_job, long a_ticksStarted)
        {
            lock (m_muxJobTicks)
            {
                try
                {
                    long ticksCur = Services.TickCount;
                    long ticksDiff = ticksCur - a_ticksStarted;
                    if (ticksDiff <= 0)
                        return;

                    // While less than five minutes have passed since m_sumStartTicks, the sum is
                    // folded into its mean with a count of one, and the window start moves to now.
                    // For example, a sum of 900 over 3 jobs becomes 300 over 1; adding a 100 ms
                    // job then gives 400 over 2, a mean of 200 ms.
                    if (m_sumStartTicks + 1000 * 60 * 5 > ticksCur) // 5 minutes
                    {
                        if (m_sumJobs > 0)
                        {
                            m_sumTicks /= m_sumJobs;
                            m_sumJobs = 1;
                        }
                        m_sumStartTicks = ticksCur;
                    }

                    m_sumTicks += ticksDiff;
                    m_sumJobs++;

                    // Jobs over ten seconds are logged when the job allows logging.
                    if (ticksDiff > 1000 * 10 && a_job.EnableLog)
                        Log.Module.LOG_DEBUGHIGH(a_job.LogContext("AddJobTicks"), "job-time: ticks={0}", ticksDiff);

                    if (m_maxTicks < ticksDiff)
                        m_maxTicks = ticksDiff;

                    PerformanceCounterServices.Instance.SetModuleTaskTime(ticksDiff);
                }
                catch
                {
                    ResetJobTicks();
                }
            }
        }

        void ResetJobTicks()
        {
            lock (m_muxJobTicks)
            {
                m_sumJobs = 0;
                m_sumTicks = 0;
                m_sumStartTicks = 0;
                m_maxTicks = 0;
            }
        }

        /// <summary>
        /// Mean job time in milliseconds from the running sum, or zero before any job has been
        /// timed.
        /// </summary>
        public TimeSpan MediumJobTime
        {
            get
            {
                lock (m_muxJobTicks)
                {
                    if (m_sumJobs == 0)
                        return TimeSpan.FromMilliseconds(0);

                    return TimeSpan.FromMilliseconds(m_sumTicks / (double)m_sumJobs);
                }
            }
        }

        public TimeSpan MaxJobTime
        {
            get
            {
                lock (m_muxJobTicks)
                    return TimeSpan.FromMilliseconds(m_maxTicks);
            }
        }

        #endregion

        #region Thread Handling

        public bool IsJobThread()
        {
            try
            {
                return Thread.CurrentThread == m_jobThread;
            }
            catch { }

            return false;
        }

        public bool IsAlive
        {
            get
            {
                return m_jobThread != null && m_jobThread.IsAlive;
            }
        }

        /// <summary>
        /// Runs a job at once on the calling thread, outside the queue and its ordering, and skips
        /// it if it is already done. No inserted-job list is passed, so Execute and HandleError get
        /// null, and a JobRetryException is only logged because there is no queue to retry in.
        /// </summary>
        public void LocalExecute(Job a_job)
        {
            if (a_job == null)
                return;

            ArrayList insertJobs = null;
            a_job.m_root = m_root;

            try
            {
                try
                {
                    if (a_job.WaitDone(0, false))
                        return;

                    ThreadWatch.Instance.ThreadTaskBegin(a_job.LogContext("LocalExecute"));
                    if (OnPreExecuteJob == null || OnPreExecuteJob.Invoke(a_job))
                        a_job.Execute(insertJobs);
                }
                catch (JobRetryException)
                {
                    Log.Module.LOG_ERROR(LogContext("LocalExecute"), ResX.Ids_Log_ExecuteJobObj(a_job.ID, "retry not supported"));
                }
                catch (JobSilentException ex)
                {
                    a_job.HandleError(insertJobs, ex);
                }
                catch (Exception ex)
                {
                    Log.Module.LOG_ERROR(LogContext("LocalExecute"), ResX.Ids_Log_ExecuteJobObj(a_job.ID, ex.ToString()));
                    a_job.HandleError(insertJobs, ex);
                }
                finally
                {
                    // The job is marked done whether it ran, was skipped by OnPreExecuteJob or
                    // failed.
                    a_job.SetDone(false);
                    ThreadWatch.Instance.ThreadTaskEnd();
                }
            }
            catch (ThreadAbortException)
            {
                Log.Module.LOG_WARNING(ATLogEventType.Debug, LogContext("LocalExecute"), "ThreadAbortException");
                // ResetAbort keeps the calling thread alive after an abort reached it during this
                // job.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                Log.Module.LOG_ERROR(LogContext("LocalExecute"), ResX.Ids_Log_ExecuteJobObj(a_job.ID, ex.ToString()));
            }
        }

        [DllImport("kernel32.dll")]
        static extern uint GetCurrentThreadId();

        /// <summary>
        /// Main loop: sleeps until woken or until the time IsJobReady left in ticksWait passes,
        /// then runs ready jobs in queue order until none is ready. Follow-up jobs that a job adds
        /// to insertJobs are put where that job stood. The loop exits once m_bRun is cleared and
        /// the thread is woken.
        /// </summary>
        void JobThreadProc()
        {
            Security.AuthenticationCallContext.DeleteContext();

            Log.Module.Assert(Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA, LogContext("JobThreadProc"));
            Log.Module.Assert(Security.ATAuthenticationServices.SecurityAccessToken.IsSystem, LogContext("JobThreadProc"));

            Log.Module.LOG_INFO(ATLogEventType.General, LogContext("JobThreadProc"), 
                "Thread ManagedThreadId={0}, NativeThreadId=0x{1}, ApartmentState={2} started", 
                Thread.CurrentThread.ManagedThreadId, Environment.CurrentManagedThreadId.ToString("X"), Thread.CurrentThread.GetApartmentState());

            ArrayList insertJobs = new ArrayList();
            long ticksWait = 0;

            while (m_bRun)
            {
                try
                {
                    try
                    {
                        // A zero ticksWait waits with no timeout; otherwise the thread wakes after
                        // ticksWait ms even if nothing is added.
                        if (ticksWait == 0)
                            m_jobThreadEvent.WaitOne();
                        else
                            m_jobThreadEvent.WaitOne((int)ticksWait, false);
                        // Resetting after the wait and before scanning means inserts made during
                        // the scan set the event again and are not lost.
                        m_jobThreadEvent.Reset();

                        while (true)
                        {
                            m_root?.KeepAlive();

                            bool bIsJobWaiting = false;
                            // Each scan restarts the tick used for readiness, for the timing
                            // statistic and for the shutdown progress check.
                            m_ticksExecute = Services.TickCount;
                            ticksWait = 0;

                            Job job = null;

                            // find next job to execute
                            lock (m_jobs.SyncRoot)
                            {
                                foreach (Job j in m_jobs)
                                {
                                    if (j.IsJobReady(m_ticksExecute, ref bIsJobWaiting, ref ticksWait))
                                    {
                                        job = j;
                                        break;
                                    }
                                }

                                // When no job is ready, this burst ends and the thread returns to
                                // waiting.
                                if (job == null)
                                    break;
                            }

                            bool bRetryJob = false;

                            try
                            {
                                // A job whose WaitDone reports done is skipped, but continue still
                                // runs the finally block, so the job is removed and timed like any
                                // other.
                                if (job.WaitDone(0, false) == true)
                                    continue;

                                #region Execute Job

                                m_activeJob = job;

                                bool bExecute = true;
                                ThreadWatch.Instance.ThreadTaskBegin(job.LogContext("JobThreadProc"));

                                if (OnPreExecuteJob != null)
                                    bExecute = OnPreExecuteJob.Invoke(job);

                                if (bExecute)
                                    job.Execute(insertJobs);

                                #endregion
                            }

                            #region Exeption Handling

                            catch (JobRetryException drex)
                            {
                                // A retried job gets the delay from the exception and stays in the
                                // queue without being marked done; after five retries it is logged
                                // and removed like a finished job.
                                if (job.RetryCount < m_maxRetryCount)
                                {
                                    job.SetDelay(drex.RetryDelay);
                                    job.RetryCount++;

                                    bRetryJob = true;
                                }
                                else
                                {
                                    Log.Module.LOG_ERROR(LogContext("JobThreadProc"), ResX.Ids_Log_ExecuteJobObj(job.ID, "retry-limit exceeded"));
                                }
                            }
                            catch (JobSilentException sex)
                            {
                                job.HandleError(insertJobs, sex);
                            }
                            catch (Exception ex)
                            {
                                Log.Module.LOG_ERROR(LogContext("JobThreadProc"), ResX.Ids_Log_ExecuteJobObj(job.ID, ex.ToString()));
                                job.HandleError(insertJobs, ex);
                            }

                            #endregion
                            finally
                            {
                                PerformanceCounterServices.Instance.IncModuleTasks(1);

                                if (!bRetryJob)
                                {
                                    lock (m_jobs.SyncRoot)
                                    {
                                        // Follow-ups start at the finished job's old index, which
                                        // advances whenever a job lands at or before it, so the
                                        // children keep their order. For example, with the job at
                                        // index 2, two undelayed children go to indexes 2 and 3.
                                        int idx = m_jobs.IndexOf(job);
                                        m_jobs.Remove(job);

                                        if (insertJobs.Count > 0)
                                        {
                                            foreach (Job newJob in insertJobs)
                                            {
                                                newJob.ShareDone(job);

                                                int idxInserted = InternalAddJob(newJob, idx);
                                                if (idxInserted <= idx)
                                                    idx++;
                                            }
                                            insertJobs.Clear();
                                        }

                                        PerformanceCounterServices.Instance.SetModuleTasks(m_jobs.Count);
                                    }

                                    // The job is marked done only after its children are queued.
                                    job.SetDone(false);
                                }

                                m_activeJob = null;
                                // Starts the 4000 ms window during which GetStateInfo still shows
                                // the last status text.
                                m_ticksStateInfo = Services.TickCount;
                                AddJobTicks(job, m_ticksExecute);
                                ThreadWatch.Instance.ThreadTaskEnd();
                            }
                        }
                    }
                    catch { }
                }
                catch (ThreadAbortException)
                {
                    // An abort, such as the one ShutdownThreadProc issues, is rethrown by the
                    // runtime past the inner catch-all and handled here; ResetAbort keeps the loop
                    // alive.
                    Log.Module.LOG_WARNING(ATLogEventType.Debug, LogContext("JobThreadProc"), "ThreadAbortException");
                    Thread.ResetAbort();
                    ThreadWatch.Instance.ThreadTaskEnd();

                    // The next wait is only 1 ms. The last SetState job among any unqueued
                    // follow-ups is run directly, or nothing runs if there is none, and the rest
                    // are dropped.
                    ticksWait = 1;
                    LocalExecute(insertJobs.Cast<Job>().LastOrDefault(x => x.ID == JobID.SetState));
                    insertJobs.Clear();
                }
            }
        }

        /// <summary>
        /// Runs on a helper thread: clears m_bRun, wakes the job thread and joins it in rounds.
        /// Each round waits up to JobQueueShutdownTime in 5-second joins, plus one more join. If
        /// m_ticksExecute did not change during the round, the thread is aborted; otherwise another
        /// round starts.
        /// </summary>
        void ShutdownThreadProc()
        {
            Security.AuthenticationCallContext.DeleteContext();
            Log.Module.Assert(Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA, LogContext("ShutdownThreadProc"));
            Exception exOut = null;

            try
            {
                try
                {
                    m_bShutDownSuccess = true;
                    if (m_jobThread != null)
                    {
                        m_bRun = false;
                        m_jobThreadEvent.Set();

                        long ticksExecute = 0;
                        // For example, a 60-second shutdown time gives 12 joins, so about 65
                        // seconds per round; a time under 5 seconds gives no joins here and leaves
                        // only the single extra join.
                        int maxTests = (int)ConfigServices.JobQueueShutdownTime.TotalMilliseconds / 5000;

                        while (true)
                        {
                            ticksExecute = m_ticksExecute;
                            for (int i = 0; i < maxTests; i++)
                            {
                                if (!m_jobThread.IsAlive || m_jobThread.Join(5000))
                                    break;
                                m_root?.KeepAlive();
                            }

                            if (!m_jobThread.IsAlive || m_jobThread.Join(5000))
                                return;
                            m_root?.KeepAlive();

                            lock (m_jobs.SyncRoot)
                            {
                                // An unchanged tick means the job thread started no new scan
                                // during the round.
                                if (ticksExecute == m_ticksExecute)
                                    break;
                            }
                        }
                        Log.Module.Fail(LogContext("ShutdownThreadProc"), "Terminating JobQueueThread");
                        m_jobThread.Abort();
                        m_bShutDownSuccess = false;
                        exOut = new Exception("JobQueueThread terminated");
                    }
                }
                catch (Exception ex)
                {
                    Log.Module.LOG_ERROR(LogContext("ShutdownThreadProc"), ResX.Ids_Log_ShutdownObj(ex));
                    m_bShutDownSuccess = false;
                    exOut = ex;
                }
                finally
                {
                    // Whatever happened, the queue is emptied, the thread reference is dropped and
                    // the pending flag is cleared before waiters and OnShutdownFinished are
                    // notified.
                    lock (m_jobs.SyncRoot)
                    {
                        m_jobs.Clear();
                        PerformanceCounterServices.Instance.SetModuleTasks(0);
                    }
                    m_jobThread = null;
                    m_bShutDownPending = false;
                    m_shutdownThreadEvent.Set();
                    try
                    {
                        if (OnShutdownFinished != null)
                            OnShutdownFinished.Invoke(exOut);
                    }
                    catch { }

                    Log.Module.LOG_DEBUG(LogContext("ShutdownThreadProc"), "shutdown finished");
                }
            }
            catch (ThreadAbortException)
            {
                Log.Module.LOG_WARNING(ATLogEventType.Debug, LogContext("ShutdownThreadProc"), "ThreadAbortException");
                m_bShutDownSuccess = false;
                Thread.ResetAbort();
            }
        }

        #endregion
    }
}
