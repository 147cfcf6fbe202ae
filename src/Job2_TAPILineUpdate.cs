/*
 * Job that holds one PhoneCmdProxy.TAPIUpdateLineInfo and passes it to the proxy's
 * Job2_TAPILineUpdate when executed, after the base execution step.
 */
namespace CALBEREL.Atlas.Telephony
{
    public class Job2_TAPILineUpdate : Job2
    {
        #region Members

        PhoneCmdProxy.TAPIUpdateLineInfo m_update;

        #endregion

        #region Construction

        public Job2_TAPILineUpdate(PhoneCmdProxy.TAPIUpdateLineInfo a_update)
            : base(Job2ID.TAPILineUpdate)
        {
            m_update = a_update;
        }

        #endregion

        #region Job Execution

        public override void Execute()
        {
            base.Execute();

            // Any root that is not a PhoneCmdProxy makes the job do nothing.
            PhoneCmdProxy cmdProxy = m_root2 as PhoneCmdProxy;
            if (cmdProxy != null)
            {
                cmdProxy.Job2_TAPILineUpdate(m_update);
            }
        }

        #endregion
    }
}
