/*
 * A queued job that runs the base Job execution first and then shuts down the TelephonySimple
 * instance, giving the module-stopped reason.
 */
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    #region Job_TelephonySimpleShutdown
    // ***********************************************************************
    public class Job_TelephonySimpleShutdown : Job
    {
        // ***********************************************************************
        public Job_TelephonySimpleShutdown()
            : base(JobID.TelephonySimpleShutdown)
        {
        }

        // ***********************************************************************
        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);
            TelephonySimple.Instance.Shutdown(enumServiceChangeReason.TEL_PS_MODULE_STOPPED);
        }
    }
    #endregion Job_TelephonySimpleShutdown
}
