/*
 * Queued job that spreads a dial parameter change. It sends one change event to every connected
 * client and tells every PBX proxy about the change. When the change includes the active flag, it
 * also queues a line update for each line using this dial parameter set. Each client and PBX call
 * has its own try block, so one failing receiver is logged and the rest are still served.
 */
using CALBEREL.Atlas;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_DialParamUpdate : Job
    {
        private ATTConfigChangeReason m_reason;
        private ATTConfigObjectChange m_change;

        // ----------------- constructor -----------------------------------------------------------
        public Job_DialParamUpdate(ATGuid a_guid, ATTConfigChangeReason a_reason, ATTConfigObjectChange a_change) :
            base(JobID.DialParamUpdate)
        {
            m_bReportError = true;
            Guid = a_guid;
            m_reason = a_reason;
            m_change = a_change;
        }

        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);

            // A None reason ends the job before any notification is sent.
            if (m_reason == ATTConfigChangeReason.None)
                return;

            // Only an Update reason looks up the modify time. Every other reason sends zero, and
            // so does an update whose service is no longer found.
            int nModifyTime = 0;  // a zero is interpreted as 'unknown'

            if (m_reason == ATTConfigChangeReason.Update)
            {
                CnoServiceClass cnoService = TelephonyConfigManager.Instance.DialParamManager.GetCnoService(Guid);
                if (cnoService != null)
                    nModifyTime = cnoService.ModifyTime;
            }

            TelephonyEventBase e = new TelephonyEventOnDialParamChange(Guid, Guid.ToString(), nModifyTime);

            foreach (TelephonyClientProxy client in m_root.TelephonyClientProxys.ValuesDeepCopy)
            {
                try
                {
                    if (client.IsConnected)
                        client.FireOnTelephonyEvent(e);
                }
                catch (Exception ex) { Log.Module.Fail("CALBEREL.Atlas.Telephony.Job_DialParamUpdate.Execute", ex); }
            }

            foreach (PhoneCmdProxy pbx in m_root.PhoneCmdProxys.ValuesDeepCopy)
            {
                try
                {
                    pbx.Job2_DialParamUpdate(Guid);
                }
                catch (Exception ex) { Log.Module.Fail("CALBEREL.Atlas.Telephony.Job_DialParamUpdate.Execute", ex); }
            }

            // Active is tested as a flag bit, so it matches even when other change flags are set
            // with it. The new Job_LineUpdate jobs go into a_insertJobs for the queue to run.
            if ((m_change & ATTConfigObjectChange.Active) == ATTConfigObjectChange.Active)
            {
                // this activeChange causes a line update that recalculates the dial param active state
                foreach (ATGuid lineGuid in TelephonyConfigManager.Instance.PBXLineManager.ACSys_GetGuidsWithActiveDialParam(Guid))
                    a_insertJobs.Add(new Job_LineUpdate(lineGuid));
            }
        }
    }
}
