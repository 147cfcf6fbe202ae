/*
 * Parameterless job that calls PhoneCmdProxy.Job2_PhoneCmdStop when executed, doing nothing if the
 * job's root is some other type.
 */
namespace CALBEREL.Atlas.Telephony
{
    public class Job2_PhoneCmdStop : Job2
    {
        #region Construction
        
        public Job2_PhoneCmdStop()
            : base(Job2ID.PhoneCmdStop)
        {
        }

        #endregion

        #region Job Execution

        public override void Execute()
        {
            base.Execute();

            PhoneCmdProxy cmdProxy = m_root2 as PhoneCmdProxy;
            if (cmdProxy != null)
            {
                cmdProxy.Job2_PhoneCmdStop();
            }
        }

        #endregion
    }
}
