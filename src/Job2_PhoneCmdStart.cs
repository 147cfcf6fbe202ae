/*
 * Job that forwards an untyped options object to PhoneCmdProxy.Job2_PhoneCmdStart on execution;
 * the object is neither checked nor interpreted here.
 */
namespace CALBEREL.Atlas.Telephony
{
    public class Job2_PhoneCmdStart : Job2
    {
        #region Members
        
        object m_options;

        #endregion

        #region Construction

        public Job2_PhoneCmdStart(object a_options)
            : base(Job2ID.PhoneCmdStart)
        {
            m_options = a_options;
        }

        #endregion

        #region Job Execution

        public override void Execute()
        {
            base.Execute();

            PhoneCmdProxy cmdProxy = m_root2 as PhoneCmdProxy;
            if (cmdProxy != null)
            {
                // Skipped silently when the root is not a PhoneCmdProxy.
                cmdProxy.Job2_PhoneCmdStart(m_options);
            }
        }

        #endregion
    }
}
