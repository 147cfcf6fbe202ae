/*
 * Queued job that drops the client proxy stored under its Guid from the root's client table. The
 * constructor marks it to override blocking, and HandleError adds nothing beyond the base
 * handling.
 */
using CALBEREL.Atlas;
using CALBEREL.Atlas.Telephony.Config;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_ClientRemove : Job
    {
        // ----------------- constructor -----------------------------------------------------------
        public Job_ClientRemove(ATGuid a_guid) :
            base(JobID.ClientRemove)
        {
            Guid = a_guid;
            SetOverrideBlocking(true);
        }

        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);

            // The Contains check turns the removal of a client that is already absent into a
            // no-op.
            if (m_root.TelephonyClientProxys.Contains(Guid))
                m_root.TelephonyClientProxys.Remove(Guid);
        }

        public override void HandleError(ArrayList a_insertJobs, Exception ex)
        {
            base.HandleError(a_insertJobs, ex);
        }
    }
}
