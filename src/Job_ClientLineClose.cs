/*
 * Job that closes a client's line by calling Job_ClientLineClose on the VirtualLineProxy in Data,
 * with the line Guid and reason it was built with.
 */
using System;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_ClientLineClose : Job
    {
        enumServiceChangeReason m_nReason;

        public Job_ClientLineClose(ATGuid a_guidLine, enumServiceChangeReason a_nReason)
            :base(JobID.ClientLineClose)
        {
            Guid = a_guidLine;
            m_nReason = a_nReason;
        }

        public override void Execute(System.Collections.ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);

            VirtualLineProxy vlproxy = Data as VirtualLineProxy;
            // Any other Data makes the job do nothing.
            if (vlproxy != null)
                vlproxy.Job_ClientLineClose(Guid, m_nReason); // not locked
        }
    }
}
