/*
 * Self-rescheduling idle job for one PBX proxy. StartIdle replaces any queued idle job for that
 * PBX with a new one. Each run calls the PBX's idle handler and then queues a follow-up with the
 * current idle time, and it does the same after an error. StopIdle cancels the chain, and so does
 * an idle time of None or a PBX that has left the root table.
 */
using CALBEREL.Atlas.Telephony.Config;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_PBXIdle : Job
    {
        private IdleTime m_idleTime;

        // ----------------- constructor -----------------------------------------------------------
        public Job_PBXIdle(IdleTime a_idleTime) : base(JobID.PBXIdle)
        {
            m_idleTime = a_idleTime;

            // Normal uses the configured PBXIdleJobTime, Short uses 10 s (10000 ms) and Urgent
            // uses 1000 ms. Any other value, such as None, sets no delay. Convert.ToInt32 throws
            // if the configured time in milliseconds exceeds Int32.MaxValue.
            switch (a_idleTime)
            {
                case IdleTime.Normal:
                    SetDelay(Convert.ToInt32(ConfigServices.PBXIdleJobTime.TotalMilliseconds));
                    break;
                case IdleTime.Short:
                    SetDelay(Convert.ToInt32(TimeSpan.FromSeconds(10).TotalMilliseconds));
                    break;
                case IdleTime.Urgent:
                    SetDelay(1000);
                    break;
            }
        }


        public static void StartIdle(PhoneCmdProxy a_obj, IdleTime a_idleTime)
        {
            // Cancelling first means StartIdle leaves only its new idle job queued for that PBX
            // Guid.
            JobQueue.Instance.CancelJobs(JobID.PBXIdle, a_obj.Guid);
            Job job = new Job_PBXIdle(a_idleTime);
            job.Guid = a_obj.Guid;
            job.Data = a_obj;
            JobQueue.Instance.AddJob(job);
        }

        public static void StopIdle(PhoneCmdProxy a_obj)
        {
            JobQueue.Instance.CancelJobs(JobID.PBXIdle, a_obj.Guid);
        }

        private void ContinueIdle()
        {
            // An idle time of None ends the chain here.
            if (m_idleTime != IdleTime.None)
            {
                Job job = new Job_PBXIdle(m_idleTime);
                job.Guid = Guid;
                job.Data = Data;
                JobQueue.Instance.AddJob(job);
            }
        }

        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);

            // If the PBX has left the table, the job returns before ContinueIdle, so no follow-up
            // is queued.
            if (!m_root.PhoneCmdProxys.Contains(Guid))         // Precondition not satisfied: PBX does not exist
                return;

            PhoneCmdProxy pbx = Data as PhoneCmdProxy;

            // m_idleTime is passed by ref, so the handler can change the delay of the follow-up
            // job. For example, switching to Urgent makes the next run 1000 ms later, and
            // switching to None ends the chain.
            pbx.Job_PBXIdle(ref m_idleTime);

            ContinueIdle();
        }

        public override void HandleError(ArrayList a_insertJobs, Exception ex)
        {
            base.HandleError(a_insertJobs, ex);

            // Rescheduling here keeps the idle cycle going after a failed run.
            ContinueIdle();
        }
    }
}
