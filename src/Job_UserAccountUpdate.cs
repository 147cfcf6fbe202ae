/*
 * Queued job that pushes user account changes to PBX proxies. Built with a line, it asks that
 * line's PBX to update the account for that line and its connection. Built with an Action, it
 * first gathers what the action needs and then passes the same values to every PBX proxy. Added or
 * updated users whose login mode uses the line password contribute their account name, password
 * and password hash. A change of authentications contributes the authentication list.
 */
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_UserAccountUpdate : Job
    {
        /// <summary>
        /// Inside this class, Action names this enum rather than the System.Action delegate that
        /// other jobs test Data against.
        /// </summary>
        public enum Action { User_Add, User_Update, User_Remove, Authentications_Changed }

        private LineConnection m_LC = null;

        // ----------------- constructor -----------------------------------------------------------
        public Job_UserAccountUpdate(ATGuid a_guidUser, Action a_action) :
            base(JobID.UserAccountUpdate)
        {
            m_bReportError = false;
            Guid = a_guidUser;
            // Data holds the boxed enum value, which Execute tells apart from a line proxy by its
            // type.
            Data = a_action;
        }

        public Job_UserAccountUpdate(LineProxy a_line, LineConnection a_LC) :
            base(JobID.UserAccountUpdate)
        {
            m_bReportError = false;
            Guid = a_line.Guid;
            Data = a_line;
            m_LC = a_LC;
        }

        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);

            // The line form is checked first and returns before any PBX-wide broadcast.
            if (Data is LineProxy)
            {
                LineProxy line = (LineProxy)Data;
                line.PBX.Job_UserAccountUpdate(line, m_LC, false, false);
                return;
            }

            if (Data is Action)
            {
                string sAccountName = null;
                string sAccountPassword = null;
                byte[] passwordHash = null;
                Action action = (Action)Data;
                Authentication.ATTAuthentication[] auths = null;

                if (action == Action.User_Add || action == Action.User_Update)
                {
                    User.ATUserSerial userSerial = ConfigServices.GetUser(Guid);
                    // A user who is missing, interlocked or without UseLinePassword leaves name,
                    // password and hash null, and the update is still sent. User_Remove likewise
                    // sends all nulls with no authentications.
                    if (userSerial != null && !userSerial.Interlock && ((userSerial.LoginMode & User.ATUserLoginMode.UseLinePassword) != 0))
                    {
                        sAccountName = userSerial.AccountName;
                        sAccountPassword = ConfigServices.UserManager.UserGetPassword(Guid);
                        passwordHash = ConfigServices.UserManager.UserGetPasswordHash(Guid, 0);
                    }
                }
                else if (action == Action.Authentications_Changed)
                {
                    auths = Config.TelephonyConfigManager.Instance.VirtualLineManager.GetAuthentications(Guid);
                }

                // The proxy calls have no try block of their own, so an exception from one proxy
                // ends the loop for the proxies after it.
                foreach (PhoneCmdProxy itm in m_root.PhoneCmdProxys.ValuesDeepCopy)
                    itm.Job_UserAccountUpdate(action, Guid, sAccountName, sAccountPassword, passwordHash, auths);
            }
        }
    }
}
