/*
 * Queued job that hands a virtual line connection change and its reason to the telephony client
 * proxy held in Data. The job's Guid is passed along with them.
 */
using CALBEREL.Atlas.Telephony.Config;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_ClientVLCUpdate : Job
    {
        private enumVirtualLineChange m_vlc;                       // indicates changes in VirtualLineConnection
        private enumServiceChangeReason m_nReason;                 // reason for service changes

        // ----------------- constructor -----------------------------------------------------------
        public Job_ClientVLCUpdate(ATGuid a_guid, enumVirtualLineChange a_vlc, enumServiceChangeReason a_nReason) : 
            base(JobID.ClientVLCUpdate)
        {
            Guid = a_guid;
            m_vlc = a_vlc;
            m_nReason = a_nReason;
        }

        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);

            // Data is not set by the constructor. If it is missing or is not a client proxy, the
            // job does nothing and raises no error.
            TelephonyClientProxy client = Data as TelephonyClientProxy;
            if (client != null)
                client.Job_ClientVLCUpdate(Guid, m_vlc, m_nReason);
        }
    }
}
