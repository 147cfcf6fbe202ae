/*
 * Queued job that carries line reopen options and hands them unchanged to
 * PhoneCmdProxy.Job2_LineReopen when executed; it does nothing if the job's root is not a
 * PhoneCmdProxy.
 */
using CALBEREL;

namespace CALBEREL.Atlas.Telephony
{
    public class Job2_LineReopen : Job2
    {
        #region Members

        bool m_bForceReopen;
        bool m_bCloseOnError;
        bool m_bFirePBXLineChange;
        /// <summary>
        /// Pair of line-state masks handed to the proxy as given; this job applies neither of them
        /// itself.
        /// </summary>
        LineStateFlags m_reopenMask;
        LineStateFlags m_reopenMaskSkip;

        #endregion

        #region Construction

        /// <summary>
        /// Stores all five options as given, with no validation here.
        /// </summary>
        public Job2_LineReopen(bool a_bForceReopen, bool a_bCloseOnError, bool a_bFirePBXLineChange, LineStateFlags a_reopenMask, LineStateFlags a_reopenMaskSkip)
            : base(Job2ID.LineReopen)
        {
            m_bForceReopen = a_bForceReopen;
            m_bCloseOnError = a_bCloseOnError;
            m_bFirePBXLineChange = a_bFirePBXLineChange;
            m_reopenMask = a_reopenMask;
            m_reopenMaskSkip = a_reopenMaskSkip;

            LongRunning = true; // may block
        }

        #endregion

        #region Job Execution

        public override void Execute()
        {
            base.Execute();

            PhoneCmdProxy cmdProxy = m_root2 as PhoneCmdProxy;
            if (cmdProxy != null)
            {
                cmdProxy.Job2_LineReopen(m_bForceReopen, m_bCloseOnError, m_bFirePBXLineChange, m_reopenMask, m_reopenMaskSkip);
            }
        }

        #endregion
    }
}
