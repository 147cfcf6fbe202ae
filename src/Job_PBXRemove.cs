using CALBEREL.Atlas;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// Unregisters a PBX and tells its proxy to remove itself.
    /// </summary>
    public class Job_PBXRemove : Job
    {
        public Job_PBXRemove(ATGuid a_guid) : base(JobID.PBXRemove)
        {
            Guid = a_guid;
        }


        public override void Execute(ArrayList a_insertJobs)
        {
            // The name is looked up while the proxy is still in PhoneCmdProxys.
            VerifyStateInfo(ResX.Ids_Job_PBXRemove(FindPBXName()));

            base.Execute(a_insertJobs);

            // remove PBX from system's trace object list
            PhoneCmdProxy pbx = (PhoneCmdProxy)m_root.PhoneCmdProxys[Guid];
            if (pbx != null)
                m_root.PhoneCmdProxys.Remove(Guid);

            if (pbx == null)
                pbx = Data as PhoneCmdProxy;     // remove may have been called by ThreadPBX on exception
            if (pbx == null)
                return;                     // fine - PBX does not exist
            // This runs after the proxy has left PhoneCmdProxys.
            pbx.Job_PBXRemove();
        }
    }
}
