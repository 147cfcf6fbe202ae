/*
 * Queued job that announces a removed line. One line-remove event tied to the system virtual line
 * goes to every client proxy, together with the system Guid and the line Guid. Errors from
 * fetching the system or from any client are swallowed, so the job itself ends without error.
 */
using CALBEREL.Atlas;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_LineRemove : Job
    {
        // ----------------- constructor -----------------------------------------------------------
        public Job_LineRemove(ATGuid a_guid) : base(JobID.LineRemove)
        {
            Guid = a_guid;
        }


        public override void Execute(ArrayList a_insertJobs)
        {
            // The state text uses the line-update resource string, as Job_LineAdd does.
            VerifyStateInfo(ResX.Ids_Job_LineUpdate(Guid));

            base.Execute(a_insertJobs);

            try
            {
                ATGuid systemID = ((ATTConfigObjectSerial)TelephonyConfigManager.Instance.VirtualLineManager.ACSys_GetSystem()).Guid;
                TelephonyEventBase e = new TelephonyEventOnLineRemove(systemID, Guid, enumServiceChangeReason.LineConfigChanged);
                foreach (TelephonyClientProxy clientProxy in m_root.TelephonyClientProxys.ValuesDeepCopy)
                {
                    // The per-client catch keeps one failing client from skipping the rest.
                    try { clientProxy.Job_SystemLineRemove(systemID, Guid, e); }
                    catch { }
                }
            }
            catch { }
        }
    }
}
