/*
 * Tracks each user's main virtual line and the last client request that set it, while the virtual
 * line manager in the configuration does the actual reads and writes of main line and FMC
 * settings. Start stores the module root, which SetFmcDevice and FireOnUserMainLineChanged read
 * later, so Start must run first; Shutdown clears both maps and the root. m_userMainLine caches
 * the current main line per user so that a change notification can report the previous line.
 * m_userMainLineAction remembers which client set a user's main line and with what options, so
 * HandleClientDisconnect can choose a replacement line when that client goes away.
 */
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Fmc;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CALBEREL.Atlas.Telephony
{
    public class UserDataService
    {
        /// <summary>
        /// Null before Start and after Shutdown; SetFmcDevice and FireOnUserMainLineChanged
        /// dereference it.
        /// </summary>
        private TelephonyModuleInfo m_root;

        /// <summary>
        /// Cached main line per user; because it is concurrent, it is read and written without the
        /// lock that guards m_userMainLineAction.
        /// </summary>
        private readonly ConcurrentDictionary<ATGuid, ATGuid/*a_guidUser, a_guidVirtualLine*/> m_userMainLine =
            new ConcurrentDictionary<ATGuid, ATGuid>();

        /// <summary>
        /// Holds at most one pending request per user, and a newer request replaces the older one;
        /// this is a plain Dictionary, so every access locks on the dictionary itself.
        /// </summary>
        private readonly Dictionary<ATGuid/*a_guidUser*/, MainLineAction> m_userMainLineAction =
            new Dictionary<ATGuid, MainLineAction>();

        /// <summary>
        /// singleton instance
        /// </summary>
        public static readonly UserDataService Instance = new UserDataService();

        /// <summary>
        /// private constructor of singleton class
        /// </summary>
        private UserDataService()
        {
        }

        /// <summary>
        /// start the service
        /// </summary>
        /// <param name="a_root"></param>
        public void Start(TelephonyModuleInfo a_root)
        {
            m_root = a_root;
        }

        /// <summary>
        /// shutdonw the service
        /// </summary>
        public void Shutdown()
        {
            m_userMainLine.Clear();

            lock (m_userMainLineAction)
                m_userMainLineAction.Clear();

            m_root = null;
        }

        /// <summary>
        /// initialize virtual line mainline info for user
        /// </summary>
        /// <param name="a_vLine"></param>
        public void InitUserMainLine(VirtualLineProxy a_vLine)
        {
            // Only lines that belong to a user are considered as main lines.
            if (a_vLine == null || !a_vLine.ParentUser)
                return;

            // Any exception from the configuration lookup is swallowed, so a failed lookup leaves
            // the cache unchanged instead of failing the caller.
            try
            {
                // check if the virtual line is the main line
                if (TelephonyConfigManager.Instance.VirtualLineManager.ACSys_GetUserMainLine(a_vLine.ParentGuid, false) != a_vLine.Guid)
                    return;

                // The update delegate returns the value already stored, so this only adds a
                // missing entry and never replaces a main line that FireOnUserMainLineChanged has
                // already cached.
                m_userMainLine.AddOrUpdate(a_vLine.ParentGuid, a_vLine.Guid, (user, vLine) =>
                {
                    return vLine;
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// check if the user has this virtual line configured as main line
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <param name="a_guidVirtualLine"></param>
        /// <returns></returns>
        public bool IsUserMainLine(ATGuid a_guidUser, ATGuid a_guidVirtualLine)
        {
            // Asks the configuration directly instead of the cache, so the answer is correct even
            // for users that InitUserMainLine has not seen.
            return TelephonyConfigManager.Instance.VirtualLineManager.ACSys_GetUserMainLine(a_guidUser, false) == a_guidVirtualLine;
        }

        /// <summary>
        /// set user main line
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <param name="a_guidVirtualLine"></param>
        /// <returns></returns>
        public ATGuid SetUserMainLine(ATGuid a_guidClient, ATGuid a_guidUser, ATGuid a_guidVirtualLine, string a_sOptions)
        {
            // The configuration change happens before the request is recorded, and its result is
            // returned unchanged.
            ATGuid result = TelephonyConfigManager.Instance.VirtualLineManager.SetUserMainLine(a_guidUser, a_guidVirtualLine);

            // Records the requesting client so that its disconnect can trigger
            // HandleClientDisconnect's automatic reselection.
            lock (m_userMainLineAction)
                m_userMainLineAction[a_guidUser] = new MainLineAction(a_guidClient, a_guidUser, a_guidVirtualLine, a_sOptions);

            return result;
        }

        /// <summary>
        /// set user fmc device list
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <returns></returns>
        public void SetFmcDeviceList(ATGuid a_guidUser, ATTFmcDeviceList a_fmcDeviceList, string a_sAsyncDataAtlas, ATClientVersionInfo a_clientVersion)
        {
            TelephonyConfigManager.Instance.VirtualLineManager.SetFmcDeviceList(a_guidUser, a_fmcDeviceList, a_clientVersion);
        }

        /// <summary>
        /// get user fmc device list
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <returns></returns>
        public ATTFmcDeviceList GetFmcDeviceList(ATGuid a_guidUser, ATClientVersionInfo? a_clientVersion = null)
        {
            return TelephonyConfigManager.Instance.VirtualLineManager.GetFmcDeviceList(a_guidUser, false, a_clientVersion);
        }

        /// <summary>
        /// set user fmc device selection
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <returns></returns>
        public Tuple<ATTFmcDeviceSelection, ATGuid?> SetFmcDevice(ATGuid a_guidClient, ATGuid a_guidUser, ATTFmcDeviceSelection a_fmcDevice, string a_sSetUserMainLine, string a_sAsyncDataAtlas, ATClientVersionInfo a_clientVersion)
        {
            ATGuid? guidMainLine = null;

            // a_sSetUserMainLine is an option string; if it has no "UserMainLine" option or that
            // option does not parse as a guid, guidMainLine stays null and no main line change is
            // passed on or recorded.
            if (a_sSetUserMainLine != null && ATGuid.TryParse(ATTCltRoot.GetOptionString(a_sSetUserMainLine, "UserMainLine", null), out var g))
                guidMainLine = g;

            // agent ond service mode
            if ((ConfigServices.AgentONDServiceFlags & 1) != 0)
            {
                // Runs only when bit 1 of AgentONDServiceFlags is set and the client left FollowMe
                // null.
                if (a_fmcDevice.FollowMe == null)
                {
                    // The null-conditional chain gives false when the user has no main line entry
                    // or that entry has no line, but m_root itself must be set by Start.
                    bool isAgentOndEnabled = m_root.FindUserMainLC(a_guidUser)?.Line?.IsAgentONDEnabled == true;

                    // Rebuilds the selection with the same Type and RingingTypes and false as its
                    // second argument.
                    if (isAgentOndEnabled)
                        a_fmcDevice = new ATTFmcDeviceSelection(a_fmcDevice.Type, false, a_fmcDevice.RingingTypes);
                }
            }

            Tuple<ATTFmcDeviceSelection, ATGuid?> result =
                TelephonyConfigManager.Instance.VirtualLineManager.SetFmcDevice(a_guidUser, a_fmcDevice, guidMainLine, a_clientVersion);

            // The whole option string is stored as Options, so HandleClientDisconnect can read its
            // "AutoMainLine" value later.
            if (guidMainLine != null)
            {
                lock (m_userMainLineAction)
                    m_userMainLineAction[a_guidUser] = new MainLineAction(a_guidClient, a_guidUser, guidMainLine.Value, a_sSetUserMainLine);
            }

            return result;
        }

        /// <summary>
        /// get user fmc device selection
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <returns></returns>
        public ATTFmcDeviceSelection GetFmcDevice(ATGuid a_guidUser, ATClientVersionInfo? a_clientVersion = null)
        {
            return TelephonyConfigManager.Instance.VirtualLineManager.GetFmcDevice(a_guidUser, a_clientVersion);
        }

        /// <summary>
        /// set user fmc sip softphone data
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <returns></returns>
        public void SetFmcSipSoftphoneData(ATGuid a_guidClient, ATGuid a_guidUser, ATTFmcSipSoftphoneData a_data, string a_sAsyncDataAtlas)
        {
            TelephonyConfigManager.Instance.VirtualLineManager.SetFmcSipSoftphoneData(a_guidUser, a_data);
        }

        /// <summary>
        /// get user fmc sip softphone data
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <returns></returns>
        public ATTFmcSipSoftphoneData GetFmcSipSoftphoneData(ATGuid a_guidUser)
        {
            return TelephonyConfigManager.Instance.VirtualLineManager.GetFmcSipSoftphoneData(a_guidUser);
        }

        /// <summary>
        /// called when the user main line has changed
        /// </summary>
        /// <param name="a_guidUser"></param>
        public void FireOnUserMainLineChanged(ATGuid a_guidUser)
        {
            // Exceptions are swallowed, so a failed lookup or notification does not propagate to
            // whoever reports the change.
            try
            {
                // get new and old main lines
                ATGuid guidNewMainLine = TelephonyConfigManager.Instance.VirtualLineManager.ACSys_GetUserMainLine(a_guidUser, false);
                // Remains Empty when the user had no cached entry, because then only the add path
                // of AddOrUpdate runs.
                ATGuid guidOldMainLine = ATGuid.Empty;

                // The update delegate captures the previously cached line before replacing it; the
                // notification then receives both the new line and the old one.
                m_userMainLine.AddOrUpdate(a_guidUser, guidNewMainLine, (k, v) =>
                {
                    guidOldMainLine = v;
                    return guidNewMainLine;
                });

                // notify VirtualLineProxy class
                VirtualLineProxy.FireOnMainLineChange(m_root, guidNewMainLine, guidOldMainLine);
            }
            catch
            {
            }
        }

        /// <summary>
        /// handle client disconnect
        /// </summary>
        /// <param name="a_guidClient"></param>
        public void HandleClientDisconnect(ATGuid a_guidClient, ATGuid a_guidUser, ATGuid a_guidVirtualLine)
        {
            // Stays null unless the disconnecting client is the one that last set this user's main
            // line, to this same virtual line.
            MainLineAction action = null;

            lock (m_userMainLineAction)
            {
                if (m_userMainLineAction.TryGetValue(a_guidUser, out action))
                {
                    // A matching request is removed so that it is handled once; a request that
                    // does not match stays stored for its own client.
                    if (action.GuidClient == a_guidClient && action.GuidVirtualLine == a_guidVirtualLine)
                        m_userMainLineAction.Remove(a_guidUser);
                    else
                        action = null;
                }
            }

            // This work runs after the lock is released, so the configuration calls below run
            // without holding it.
            if (action != null)
            {
                // An absent option yields -1, which turns automatic reselection off; for example a
                // value of 0 asks ACSys_FindMainLine for a type-0 candidate.
                int nAutoMainLineType = ATTCltRoot.GetOptionInt(action.Options, "AutoMainLine", -1);

                if (nAutoMainLineType >= 0)
                {
                    ATGuid guidNewMainLine = TelephonyConfigManager.Instance.VirtualLineManager.ACSys_FindMainLine(a_guidUser, nAutoMainLineType);
                    // An empty guid means no candidate was found, and the main line is left as it
                    // is.
                    if (!guidNewMainLine.IsEmptyGuid)
                        SetUserMainLine(a_guidClient, a_guidUser, guidNewMainLine, null);
                }
            }
        }

        /// <summary>
        /// main line change requested by a client
        /// </summary>
        private class MainLineAction
        {
            /// <summary>
            /// Values are set only here, since every property has a private setter.
            /// </summary>
            public MainLineAction(ATGuid a_guidClient, ATGuid a_guidUser, ATGuid a_guidVirtualLine, string a_sOptions)
            {
                GuidClient = a_guidClient;
                GuidUser = a_guidUser;
                GuidVirtualLine = a_guidVirtualLine;
                Options = a_sOptions;
            }

            public ATGuid GuidClient { get; private set; }

            public ATGuid GuidUser { get; private set; }

            public ATGuid GuidVirtualLine { get; private set; }

            /// <summary>
            /// Null when the request came from the automatic reselection in HandleClientDisconnect.
            /// </summary>
            public string Options { get; private set; }
        }
    }
}
