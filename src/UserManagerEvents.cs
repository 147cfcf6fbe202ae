using CALBEREL.Atlas;
using CALBEREL.Atlas.User;
using System;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// Receives user manager events and defers the work to the job queue.
    /// </summary>
    internal class UserManagerEvents : IATUserManagerEvents
    {
        /// <summary>
        /// Singleton instance
        /// </summary>
        public static readonly UserManagerEvents Instance = new UserManagerEvents();

        /// <summary>
        /// Constructor
        /// </summary>
        private UserManagerEvents()
        {
        }

        /// <summary>
        /// called when a user was removed
        /// </summary>
        /// <param name="a_guidUser"></param>
        public void OnUserRemoved(ATGuid a_guidUser)
        {
            try
            {
                // Queued instead of handled inline. Exceptions are swallowed so the caller raising
                // the event is not affected.
                JobQueue.Instance.AddJob(new Job_UserAccountUpdate(a_guidUser, Job_UserAccountUpdate.Action.User_Remove));
            }
            catch
            {
            }
        }

        /// <summary>
        /// handle changes in xmpp account attributes for a user
        /// </summary>
        /// <param name="a_guidUser"></param>
        public void OnUserAtlasLoginChanged(ATGuid a_guidUser, (ATUri, ATUri)? a_xmppAccountChanged, bool a_xmppDomainChanged)
        {
            try
            {
                // The XMPP change details are not inspected; every call queues the same
                // User_Update job.
                JobQueue.Instance.AddJob(new Job_UserAccountUpdate(a_guidUser, Job_UserAccountUpdate.Action.User_Update));
            }
            catch
            {
            }
        }

        public void OnXmppDomainChanged(string a_xmppDomainNew, string a_xmppDomainOld)
        {
        }
    }
}
