/*
 * Queued job that starts the PBX proxy stored under its Guid, or restarts it with new settings
 * when Data holds a PBX object. On any error it queues a fresh start job delayed by the configured
 * PBXErrorRestartTime and logs that, so a failed start is retried again and again.
 */
using CALBEREL.Atlas;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_PBXStart : Job
    {
        // ----------------- constructor -----------------------------------------------------------
        public Job_PBXStart(ATGuid a_guid) : base(JobID.PBXStart)
        {
            m_bReportError = true;
            Guid = a_guid;
        }


        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_PBXStart(FindPBXName()));

            base.Execute(a_insertJobs);

            PhoneCmdProxy pbx = (PhoneCmdProxy)m_root.PhoneCmdProxys[Guid];
            if (pbx == null)             // Precondition not satisfied: PBX does not exist
                return;

            // Job_PBXUpdate sets Data to the new PBX object when the PBX type changes; in that
            // case the proxy restarts with that object.
            ATTPBXObjectSerial obj = Data as ATTPBXObjectSerial;
            if (obj != null)
                pbx.Job_PBXUpdate(obj, PhoneCmdProxy.StartMode.Restart);
            else
            {
                pbx.Job_PBXStart();
                // After a plain start, other queued start jobs for this PBX are cancelled.
                JobQueue.Instance.CancelJobs(JobID.PBXStart, pbx.Guid);
            }
        }

        public override void HandleError(ArrayList a_insertJobs, Exception ex)
        {
            base.HandleError(a_insertJobs, ex);

            Job j = new Job_PBXStart(Guid);
            // The retry is added straight to the job queue rather than to a_insertJobs, so it
            // waits out its delay.
            j.SetDelay(Convert.ToInt32(ConfigServices.PBXErrorRestartTime.TotalMilliseconds));
            JobQueue.Instance.AddJob(j);
            Log.Module.LOG_INFO("CALBEREL.Atlas.Telephony.Job_PBXStart.HandleError", ResX.Ids_Log_PBXRestartObj(Guid, ConfigServices.PBXErrorRestartTime));            
        }
    }
}
