/*
 * Job that asks the phone command proxy to close a given line, passing both the line proxy and a
 * separate numeric line ID.
 */
using System;

namespace CALBEREL.Atlas.Telephony
{
    public class Job2_PhoneCmdLineClose : Job2
    {
        #region Members

        LineProxy m_line;
        int m_nLineID;

        #endregion

        #region Construction

        public Job2_PhoneCmdLineClose(LineProxy a_line, int a_nLineID)
            : base(Job2ID.PhoneCmdLineClose)
        {
            m_line = a_line;
            m_nLineID = a_nLineID;

            // The job's Guid is taken from the line, so a_line must not be null, and queue lookups
            // by line Guid can find this job.
            Guid = a_line.Guid;
        }

        #endregion

        #region Job Execution

        public override void Execute()
        {
            base.Execute();

            PhoneCmdProxy cmdProxy = m_root2 as PhoneCmdProxy;
            if (cmdProxy != null)
            {
                cmdProxy.Job2_PhoneCmdLineClose(m_line, m_nLineID);
            }
        }

        #endregion
    }
}
