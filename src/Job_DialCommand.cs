/*
 * Queued job that runs one dial command, with its single string argument, on the virtual line
 * proxy held in Data.
 */
using CALBEREL.Atlas.Telephony.Config;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_DialCommand : Job
    {
        private ATTDialCommand m_cmd;                                       // command to be executed
        private string m_arg1;                                              // argument of command

        // ----------------- constructor -----------------------------------------------------------
        public Job_DialCommand(ATGuid a_guid, ATTDialCommand a_cmd, string a_arg1) : 
            base(JobID.DialCommand)
        {
            Guid = a_guid;
            m_cmd = a_cmd;
            m_arg1 = a_arg1;
        }

        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);

            // Data is not set by the constructor. If it is not a virtual line proxy, the command
            // is dropped without an error.
            VirtualLineProxy vl = Data as VirtualLineProxy;
            if (vl != null)
                vl.Job_DialCommand(m_cmd, m_arg1);
        }
    }
}
