/*
 * Parameterless job whose only effect is to call PhoneCmdProxy.Job2_MXPTest, and only when the
 * job's root is a PhoneCmdProxy.
 */
using CALBEREL;            

namespace CALBEREL.Atlas.Telephony
{
    public class Job2_MXPTest : Job2
    {
        #region Construction

        public Job2_MXPTest()
            : base(Job2ID.MXPTest)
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
                cmdProxy.Job2_MXPTest();
            }
        }

        #endregion
    }
}
