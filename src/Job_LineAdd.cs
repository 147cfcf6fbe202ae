/*
 * Queued job that announces a newly configured line. It builds one line-add event tied to the
 * system virtual line and passes it, with the system Guid and the line Guid, to every client
 * proxy. Failures while fetching the system or notifying a client are swallowed, so this part
 * never reports an error.
 */
using CALBEREL.Atlas;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_LineAdd : Job
    {
        // ----------------- constructor -----------------------------------------------------------
        public Job_LineAdd(ATGuid a_guid) : base(JobID.LineAdd)
        {
            Guid = a_guid;
        }


        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_LineUpdate(Guid));

            base.Execute(a_insertJobs);

            try
            {
                // If ACSys_GetSystem returns null, reading Guid throws and the outer catch ends
                // the job quietly.
                ATGuid systemID = ((ATTConfigObjectSerial)TelephonyConfigManager.Instance.VirtualLineManager.ACSys_GetSystem()).Guid;
                TelephonyEventBase e = new TelephonyEventOnLineAdd(systemID, Guid, enumServiceChangeReason.LineConfigChanged);
                foreach (TelephonyClientProxy clientProxy in m_root.TelephonyClientProxys.ValuesDeepCopy)
                {
                    // The per-client catch keeps one failing client from skipping the rest.
                    try { clientProxy.Job_SystemLineAdd(systemID, Guid, e); }
                    catch { }
                }
            }
            catch { }
        }
    }
}
