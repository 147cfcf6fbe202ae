using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// Stops a PBX. Afterwards it either removes it or hands over to a start job.
    /// </summary>
    public class Job_PBXStop : Job
    {
        private Job_PBXStart m_jobStart;                            // posibility to stop a PBX, then restart it using m_jobStart
        private enumServiceChangeReason m_nReason;                  // indicates the reason to stop
        private bool m_bRestartPending;                             // indicates that this PBX is going to be restarted after the stop

        // ----------------- constructor -----------------------------------------------------------
        public Job_PBXStop(ATGuid a_guid, enumServiceChangeReason a_nReason, bool a_bRestartPending) :
            base(JobID.PBXStop)
        {
            Guid = a_guid;
            m_nReason = a_nReason;
            m_bRestartPending = a_bRestartPending;
        }

        public Job_PBXStop(ATGuid a_guid, enumServiceChangeReason a_nReason, Job_PBXStart a_jobStart) :
            base(JobID.PBXStop)
        {
            Guid = a_guid;
            m_jobStart = a_jobStart;
            m_nReason = a_nReason;
            // A restart is pending exactly when a start job was given.
            m_bRestartPending = (m_jobStart != null);
        }

        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_PBXStop(FindPBXName()));

            base.Execute(a_insertJobs);

            PhoneCmdProxy pbx = (PhoneCmdProxy)m_root.PhoneCmdProxys[Guid];
            if (pbx == null)            // maybe a systemclose already frees the pbx
                pbx = Data as PhoneCmdProxy;
            if (pbx == null)
                return;                     // Precondition not satisfied: PBX does not exist

            pbx.Job_PBXStop(m_nReason, m_bRestartPending);

            // Queued starts are kept only when a restart is pending and no start job was given.
            // Otherwise they are cancelled.
            if (!m_bRestartPending || m_jobStart != null)
                JobQueue.Instance.CancelJobs(JobID.PBXStart, pbx.Guid);

            // The start job is added after the cancel. It goes to a_insertJobs, not to the queue,
            // and runs next.
            if (m_jobStart != null)
                a_insertJobs.Add(m_jobStart);
        }

        public override void HandleError(ArrayList a_insertJobs, Exception ex)
        {
            base.HandleError(a_insertJobs, ex);

            // If the stop fails and no restart is pending, the PBX is removed. With a restart
            // pending it is left in place.
            if (!m_bRestartPending)
            {
                // stop or error on stop: remove the PBX
                Job j = new Job_PBXRemove(Guid);
                a_insertJobs.Add(j);
            }
        }
    }
}
