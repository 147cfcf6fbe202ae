/*
 * Queued job that opens the line proxy held in Data through the stored line connection, optionally
 * forcing a reopen without a minimum time gap. If the open fails, it resends the connection's
 * active snapshot, if one exists, and marks the line out of service with the exception text and
 * LineOpenFailure.
 */
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_LineOpen : Job
    {
        private LineConnection m_LC;                    // reference to line connection
        private bool m_bForceReopen;                    // indicates reopen without a minimum time gap

        // ----------------- constructor -----------------------------------------------------------
        public Job_LineOpen(ATGuid a_guid, LineConnection a_LC, bool a_bForceReopen) : 
            base(JobID.LineOpen)
        {
            m_bReportError = true;
            Guid = a_guid;
            m_LC = a_LC;
            m_bForceReopen = a_bForceReopen;
        }


        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_LineOpen(Guid));

            base.Execute(a_insertJobs);

            LineProxy line = Data as LineProxy;
            if (line == null)               // Precondition not satisfied: line does not exist
                return;

            // This job always passes false as the third argument.
            line.Job_LineOpen(m_LC, m_bForceReopen, false);
        }

        public override void HandleError(ArrayList a_insertJobs, Exception ex)
        {
            base.HandleError(a_insertJobs, ex);

            LineProxy line = Data as LineProxy;
            if (line == null)               // Precondition not satisfied: line does not exist
                return;

            if (m_LC != null)
            {
                // The snapshot is fired before the out-of-service notice, so the connection's
                // listeners receive it first. A null connection or a null snapshot skips this
                // step.
                PhoneSnapShotEvent e = m_LC.GetActiveSnapShot(true);
                if (e != null)
                    m_LC.FireOnPhoneSnapShot(e);
            }

            // Without a line in Data both the snapshot and this notice are skipped.
            line.FireOnOutOfService(ex.Message, enumServiceChangeReason.LineOpenFailure, false);
        }
    }
}
