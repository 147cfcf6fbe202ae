/*
 * Queued job that closes a line proxy and, when asked to remove it, detaches the line from every
 * virtual line proxy and frees its license. The line comes from Data or, failing that, from the
 * first PBX proxy that knows the Guid. The removal cleanup sits in a finally block, so it runs
 * even when the close throws or no line is found.
 */
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_LineClose : Job
    {
        private bool m_bEnableDelay;                                    // enables a delay before a close is executed
        private enumServiceChangeReason m_nReason;                      // reason that caused an out of service
        private bool m_bRemove;                                         // true = resource gets removed afterwards

        // ----------------- constructor -----------------------------------------------------------
        public Job_LineClose(ATGuid a_guid, enumServiceChangeReason a_nReason, bool a_bEnableDelay) : 
            base(JobID.LineClose)
        {
            Guid = a_guid;
            m_nReason = a_nReason;
            m_bEnableDelay = a_bEnableDelay;
            // The three-argument constructor never removes the resource.
            m_bRemove = false;
        }

        public Job_LineClose(ATGuid a_guid, enumServiceChangeReason a_nReason, bool a_bEnableDelay, bool a_bRemove) :
            base(JobID.LineClose)
        {
            Guid = a_guid;
            m_nReason = a_nReason;
            m_bEnableDelay = a_bEnableDelay;
            m_bRemove = a_bRemove;
        }

        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_LineClose(Guid));

            base.Execute(a_insertJobs);

            LineProxy line = Data as LineProxy;
            // The PBX search covers jobs queued without a line in Data. The loop stops at the
            // first PBX that returns a line.
            if (line == null)
            {
                foreach (PhoneCmdProxy pbx in m_root.PhoneCmdProxys.ValuesDeepCopy)
                {
                    line = pbx.FindLine(Guid);
                    if (line != null)
                        break;
                }
            }

            try
            {
                if (line != null)
                {
                    // When TicksExecute is positive, the close runs with the delay flag forced to
                    // false, whatever m_bEnableDelay says. Only a job whose TicksExecute is zero
                    // or negative passes m_bEnableDelay through.
                    if (TicksExecute > 0L)
                        line.Job_LineClose(m_nReason, false, m_bRemove);
                    else
                        line.Job_LineClose(m_nReason, m_bEnableDelay, m_bRemove);
                }
            }
            finally
            {
                if (m_bRemove)
                {
                    foreach (VirtualLineProxy virtualProxy in m_root.VirtualLineProxys.ValuesDeepCopy)
                    {
                        // Each virtual proxy removal is wrapped on its own, so one failure stops
                        // neither the other removals nor the license release.
                        try { virtualProxy.RemoveLC(Guid); }
                        catch { }
                    }

                    LicenseManager.Instance.FreeLicense(null, Guid, true);
                }
            }
        }
    }
}
