/*
 * Queued job that passes a dial parameter identifier to the phone command proxy, which does the
 * actual update work when the job runs.
 */
using CALBEREL;

namespace CALBEREL.Atlas.Telephony
{
    public class Job2_DialParamUpdate : Job2
    {
        #region Members

        ATGuid m_dialParamGuid;

        #endregion

        #region Construction

        public Job2_DialParamUpdate(ATGuid a_guid)
            : base(Job2ID.DialParamUpdate)
        {
            m_dialParamGuid = a_guid;
        }

        #endregion

        #region Job Execution

        public override void Execute()
        {
            base.Execute();

            // Execution does nothing unless the root object set on the job is a PhoneCmdProxy.
            PhoneCmdProxy cmdProxy = m_root2 as PhoneCmdProxy;
            if (cmdProxy != null)
            {
                cmdProxy.Job2_DialParamUpdate(m_dialParamGuid);
            }
        }

        #endregion
    }
}
