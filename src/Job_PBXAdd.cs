using CALBEREL.Atlas;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// Creates the PBX proxy from its configuration. If a proxy with that guid already exists, an
    /// update is queued instead.
    /// </summary>
    public class Job_PBXAdd : Job
    {
        // ----------------- constructor -----------------------------------------------------------
        public Job_PBXAdd(ATTPBXObjectSerial a_obj) :
            base(JobID.PBXAdd)
        {
            m_bReportError = true;
            // a_obj must not be null, because its Name and Guid are read here.
            SetStateInfo(ResX.Ids_Job_PBXAdd(a_obj.Name));
            Guid = a_obj.Guid;
            Data = a_obj;
        }


        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);

            // another job may have already created a PBX with this guid (i.e. permission jobs). re-check now before overwriting
            if (m_root.PhoneCmdProxys.Contains(Guid))
            {
                // insert a job that will start the instance
                Job j = new Job_PBXUpdate(Guid);
                // The update gets the same configuration object this add was given.
                j.Data = Data;
                a_insertJobs.Add(j);    // jobs added will be processed first even when a lower taskID is given
            }
            else
            {
                PhoneCmdProxy pbx;

                pbx = new PhoneCmdProxy(m_root, Data as ATTPBXObjectSerial);
                // The proxy is registered only after the Contains check, so an existing entry is
                // never overwritten.
                m_root.PhoneCmdProxys.Add(Guid, pbx);
            }
        }

        public override void HandleError(ArrayList a_insertJobs, Exception ex)
        {
            base.HandleError(a_insertJobs, ex);

            // remove what we should not have created ..
            Job j = new Job_PBXRemove(Guid);
            a_insertJobs.Add(j);
        }
    }
}
