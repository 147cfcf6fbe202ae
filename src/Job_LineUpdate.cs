using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_LineUpdate : Job
    {
        // ----------------- constructor -----------------------------------------------------------
        public Job_LineUpdate(ATGuid a_guid) : base(JobID.LineUpdate)
        {
            Guid = a_guid;
        }


        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_LineUpdate(Guid));

            base.Execute(a_insertJobs);

            // If Data carries a System.Action, that delegate runs instead of the normal line
            // update, and the line lookup is skipped.
            Action jobAsAction = Data as Action;
            if (jobAsAction != null)
            {
                jobAsAction.Invoke();
                return;
            }

            // If Data holds no line, the first PBX that knows the guid supplies it.
            LineProxy line = Data as LineProxy;
            if (line == null)
            {
                foreach (PhoneCmdProxy pbx2 in m_root.PhoneCmdProxys.ValuesDeepCopy)
                {
                    line = pbx2.FindLine(Guid);
                    if (line != null)
                        break;
                }
            }

            if (line != null)
            {
                line.Job_LineUpdate();
                return;                    // program flow ok considering that the line will try to auto open itself
            }

            // make sure the line was properly created by the PBX and is opened as long as there are listeners
            PhoneCmdProxy pbx = (PhoneCmdProxy)m_root.PhoneCmdProxys[TelephonyConfigManager.Instance.PBXLineManager.ACSys_GetPBXGuid(Guid)];
            // If no proxy exists for the line's configured PBX guid, nothing is opened and no
            // error is raised.
            if (pbx != null)
                pbx.AutoLineOpen(Guid);
        }
    }
}
