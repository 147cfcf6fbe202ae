/*
 * Queued job that tests one line of a given PBX by opening it through a temporary virtual line
 * built on the system virtual line object. From the line's open and in-service state it decides
 * whether to force a reopen, and it clears the line's open and service state flags before opening.
 * A LineClose job already queued for the same line is pushed back while the test runs. The
 * temporary virtual line is detached afterwards in every case.
 */
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_LineTest : Job
    {
        private bool m_bReopen;                         // indicates reopen test if not in service
        private bool m_bTest;                           // indicates test if not in service
        private PhoneCmdProxy m_pbx;                    // reference to the related PBX
        private Job2 m_jobTest;                         // the primary job for testing the line
        private LineProxy m_line;                       // the tested line object

        // ----------------- constructor -----------------------------------------------------------
        public Job_LineTest(ATGuid a_guid, PhoneCmdProxy a_pbx, bool a_bReopen, bool a_bTest) : 
            base(JobID.LineTest)
        {
            Guid = a_guid;
            m_pbx = a_pbx;
            m_bReopen = a_bReopen;
            m_bTest = a_bTest;
        }


        public Job2 JobTest
        {
            get
            {
                return m_jobTest;
            }
        }

        public LineProxy Line
        {
            get
            {
                return m_line;
            }
        }


        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);

            LineProxy line = m_pbx.FindLine(Guid);
            ATTVirtualLineObjectSerial system = TelephonyConfigManager.Instance.VirtualLineManager.ACSys_GetSystem();
            // A missing system object throws before any proxy is created, which sends the job to
            // HandleError.
            if (system == null)
            {
                throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.Job_LineTest.Execute"));
            }
            VirtualLineProxy virtualLine = new VirtualLineProxy(m_root, system);
            // The connection returned here supplies the line under test. Everything after it sits
            // inside try, so RemoveLine in finally undoes this AddLine even if the open throws.
            LineConnection lc = virtualLine.AddLine(Guid, -1);
            try
            {
                Job closeJob;
                if (JobQueue.Instance.HasJobs(JobID.LineClose, Guid, out closeJob))
                {
                    // A queued close with a nonzero TicksExecute is given a 20000 ms (20 s) delay.
                    if (closeJob.TicksExecute != 0)
                        closeJob.SetDelay(20000);
                }

                m_line = lc.Line;
                bool bReopen = false;
                // A reopen is forced for an open line when m_bReopen is set, or for a line not in
                // service when m_bTest is set. For example, an open, in-service line with only
                // m_bTest set is neither reopened nor has its flags cleared, and Open gets false.
                if ((m_line.IsOpen && m_bReopen) || (!m_line.IsInService && m_bTest))
                {
                    bReopen = true;
                    // Listeners are told the line is out of service before its flags are cleared.
                    m_line.FireOnOutOfService(ResX.Ids_Ex_LineTest, enumServiceChangeReason.LineConfigChanged, false);
                    m_line.RemoveStateFlags(LineStateFlags.PhoneEventsEnabled | LineStateFlags.OpenSuccess | LineStateFlags.OpenInService | LineStateFlags.CallControlOutOfService | LineStateFlags.PhoneOutOfService | LineStateFlags.PhoneInService);
                }
                else if (!m_line.IsOpen)
                {
                    // A closed line that is not reopened still has the same flags cleared, so no
                    // leftover open or service flag is present when Open runs.
                    m_line.RemoveStateFlags(LineStateFlags.PhoneEventsEnabled | LineStateFlags.OpenSuccess | LineStateFlags.OpenInService | LineStateFlags.CallControlOutOfService | LineStateFlags.PhoneOutOfService | LineStateFlags.PhoneInService);
                }

                lc.Open(bReopen, false);
            }
            finally
            {
                virtualLine.RemoveLine(Guid, false);
            }
        }

        public override void HandleError(ArrayList a_insertJobs, Exception ex)
        {
            base.HandleError(a_insertJobs, ex);
        }
    }
}
