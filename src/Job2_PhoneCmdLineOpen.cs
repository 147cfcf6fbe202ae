/*
 * Job that opens a line through the phone command proxy and, if that fails, passes the error to an
 * optional parent job and reports the line out of service.
 */
using System;

namespace CALBEREL.Atlas.Telephony
{
    public class Job2_PhoneCmdLineOpen : Job2
    {
        #region Members

        LineProxy m_line;
        bool m_bForceReopen;
        Job m_parent;

        #endregion

        #region Construction

        public Job2_PhoneCmdLineOpen(LineProxy a_line, bool a_bForceReopen, Job a_parent)
            : base(Job2ID.PhoneCmdLineOpen)
        {
            m_line = a_line;
            m_bForceReopen = a_bForceReopen;

            Guid = a_line.Guid;

            // The parent may be null and is used only in HandleError.
            m_parent = a_parent;
        }

        #endregion

        #region Job Execution

        public override void Execute()
        {
            base.Execute();

            PhoneCmdProxy cmdProxy = m_root2 as PhoneCmdProxy;
            if (cmdProxy != null)
            {
                cmdProxy.Job2_PhoneCmdLineOpen(m_line, m_bForceReopen);
            }
        }

        public override void HandleError(Exception ex)
        {
            base.HandleError(ex);
            
            // parent may just be a documentation of this job 
            if (m_parent != null)
                m_parent.HandleError(new System.Collections.ArrayList(), ex);

            // Runs after any parent notification and uses the exception message as the
            // out-of-service text, with Initialization as the reason.
            m_line.FireOnOutOfService(ex.Message, enumServiceChangeReason.Initialization, false);
        }

        #endregion
    }
}
