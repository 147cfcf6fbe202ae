using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using CALBEREL.Atlas;
using CALBEREL.Atlas.License;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.User;
using CALBEREL.Atlas.Telephony.Config;

namespace CALBEREL.Atlas.Telephony
{
	/// <summary>
	///  XPhone License management
	/// </summary>
	public class LicenseManager
	{
		/// <summary>
		/// Single shared instance; LicInfo routes NeedsUser, NeedsCheck and IsValid through it, so
		/// the key lists set by Init apply to every LicInfo.
		/// </summary>
		public static readonly LicenseManager Instance = new LicenseManager();

        #region [LicInfo (Helper class)]

		/// <summary>
		/// Internal helper structure for license management
		/// </summary>
		/// 
		public class LicInfo
		{
            public LicInfo(string a_key, string a_interface, bool a_internal)
            {
                Key = a_key;
                Interface = a_interface;
                Internal = a_internal;
            }

            public string Key { get; private set; }
            public string Interface { get; private set; }
            public bool Internal { get; private set; }

			/// <summary>
			/// Computed once per LicInfo under a lock on the instance and then cached, so later
			/// changes to the key lists from Init do not affect a LicInfo that has already been
			/// asked.
			/// </summary>
			public bool NeedsUser
            {
                get { lock (this) { if (!m_needsUser.HasValue) { m_needsUser = Instance.NeedsUser(this); } return m_needsUser.HasValue ? m_needsUser.Value : true; } }
            }

            /// <summary>
            /// Same lazy, locked caching as NeedsUser; answers true until a value has been stored.
            /// </summary>
            public bool NeedsCheck
            {
                get { lock (this) { if (!m_needsCheck.HasValue) { m_needsCheck = Instance.NeedsCheck(this); } return m_needsCheck.HasValue ? m_needsCheck.Value : true; } }
            }
            
            /// <summary>
		    /// Check license key for specified objects
		    /// </summary>
		    /// <param name="a_guidVirtualLine">Virtual Line object ID for which a license should be checked (licensed per normal/virtual line)</param>
		    /// <param name="a_guidLine">Line ID for which a license should be checked (licensed per normal/virtual line, set only if a_guidVirtualLine is ACSys)</param>
		    /// <param name="a_guidUser">User ID for which a license should be checked (licensed per user)</param>
            /// <remarks>
            /// Note: this can also be used to load a license
            /// if the license check should NOT be part of the login process.
            /// <para>
		    /// A given line guid is preferred over a user guid and has priority
	        /// since one line can only reference one license
            /// but a user can reference many licenses.
            /// </para>
            /// </remarks>
            /// <returns>True if the license is valid or can be used
            /// </returns>
            public bool IsValid(ATGuid a_guidVirtualLine, ATGuid? a_guidLine, ATGuid? a_guidUser)
			{
				return Instance.IsValid(this, a_guidVirtualLine, a_guidLine, a_guidUser);
			}

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                if (Interface != null)
                    sb.AppendFormat("Interface={0},", Interface);
                sb.AppendFormat("User={0},", NeedsUser);
                sb.AppendFormat("Internal={0},", Internal);
                if (!Internal)
                    sb.AppendFormat("Key={0},", Key);
                return sb.ToString();
            }


            #region members

            private bool? m_needsUser;
            private bool? m_needsCheck;

            #endregion
        }

        #endregion

        #region [LicProxy]

        /// <summary>
        /// Holds up to four license clients for one store guid, one slot per line type, and
        /// remembers which slots hold a single license requested by this proxy.
        /// </summary>
        private class LicProxy
        {
            /// <summary>
            /// Slots are FreeLine=0, Fixnet=1, User=2, Conference=3; any other type returns false
            /// without asking the license server.
            /// </summary>
            public bool CheckLicense(ATGuid a_guid, ATTUserLineTypes a_typ, bool a_licUser)
            {
                try
                {
                    int idx;

                    if (a_typ == ATTUserLineTypes.FreeLine)
                        idx = 0;
                    else if (a_typ == ATTUserLineTypes.Fixnet)
                        idx = 1;
                    else if (a_typ == ATTUserLineTypes.User)
                        idx = 2;
                    else if (a_typ == ATTUserLineTypes.Conference)
                        idx = 3;
                    else
                        return false;

                    string type = "";

                    IATLicenseStateClient lc = m_lic[idx];
                    // A client is created only on the first call for a slot; later calls just read
                    // the cached client's LicenseState.
                    if (lc == null)
                    {
                        // A user-bound check requests a feature license per line type; FreeLine
                        // and Fixnet both request the Fixnet feature but fill different slots.
                        if (a_licUser)
                        {
                            // feature license, check available devices per configured line type
                            switch (a_typ)
                            {
                                case ATTUserLineTypes.FreeLine:
                                case ATTUserLineTypes.Fixnet:
                                     lc = ATLicenseServices.CreateFeatureClient(new ATLicenseFeatureRequest(ATFeature.Fixnet, a_guid.ToString()));
                                     type = "Fixnet";
                                     break;
                                case ATTUserLineTypes.Conference:
                                     lc = ATLicenseServices.CreateFeatureClient(new ATLicenseFeatureRequest(ATFeature.Conference, a_guid.ToString()));
                                     type = "Conference";
                                     break;
                                case ATTUserLineTypes.User:
                                    lc = ATLicenseServices.CreateFeatureClient(new ATLicenseFeatureRequest(ATFeature.AnyDevice, a_guid.ToString()));
                                    type = "AnyDevice";
                                    break;
                            }
                        }
                        else
                        {
                            // Without a user, a single license is requested with the guid as
                            // UsedBy and ValidTo taken from the current build date.
                            ATLicenseRequest licRequest = new ATLicenseRequest
                            {
                                ProductCode = 21,
                                Edition = 1,
                                Version = 10,
                                UsedBy = a_guid.ToString(),
                                ValidTo = ATVersionDateResolver.GetCurrentBuildDate()
                            };
                            lc = ATLicenseServices.CreateSingleLicenseClient(licRequest);
                            type = "Tapi";
                        }

                        if (lc == null)
                        {
                            Log.Client.ERROR("LicenseManager: No license for user: a_guid={0}, a_typ={1}, a_licUser={2}, licenseType={3}, SingleLicenseClient is null", a_guid, a_typ, a_licUser, type);
                            return false;
                        }

                        if (lc.LicenseState != ATSingleLicenseClient.enumLicenseState.Available)
                        {
                            Log.Client.ERROR("LicenseManager: No license for user: a_guid={0}, a_typ={1}, a_licUser={2}, licenseState={3}, licenseType={4}", a_guid, a_typ, a_licUser, lc.LicenseState, type);
                        }

                        // The client is cached even when it is not Available, so a failed state is
                        // not requested again until the proxy is freed or dropped.
                        m_lic[idx] = lc;
                        // Owner is true only for the single license, which is the only kind whose
                        // lease FreeLicense may reset.
                        m_licOwner[idx] = !a_licUser;
                    }

                    return lc.LicenseState == ATSingleLicenseClient.enumLicenseState.Available;
                }
                catch (Exception e)
                {
                    Log.Client.ERROR("LicenseManager Exception: ", e);
                    // Rethrown wrapped; the outer CheckLicense catches it, logs it and returns
                    // false.
                    throw new Exception("LicenseManager Exception: ", e);
                }
            }

            /// <summary>
            /// Stops polling before the slot is cleared. The lease is reset only for an Available
            /// license this proxy requested, and only if the caller asks for it. Errors are
            /// swallowed, so freeing never throws.
            /// </summary>
            public void FreeLicense(bool a_resetLeaseTime)
            {
                try
                {
                    for (int i = 0; i < 2; i++)
                    {
                        ATSingleLicenseClient lc = m_lic[i] as ATSingleLicenseClient;
                        if (lc != null)
                        {
                            lc.PollCycleInterval = TimeSpan.Zero;
                            if (lc.LicenseState == ATSingleLicenseClient.enumLicenseState.Available && m_licOwner[i] && a_resetLeaseTime)
                                ATLicenseServices.GetLicenseServer2().ResetAllLicenseLeaseTimeForClient(lc.LicenseOwnerGuid);
                            m_lic[i] = null;
                        }
                    }
                }
                catch
                {
                }
            }

            #region members

            IATLicenseStateClient[] m_lic = new IATLicenseStateClient[4];
            bool []m_licOwner = new bool[4];

            #endregion
        }

        #endregion

        #region [members]
        // Singleton
        private LicenseManager()
		{
		}

        /// <summary>
        /// Initialize data structure
        /// </summary>
        public void Init(TelephonyModuleInfo a_root)
        {
            m_root = a_root;
            m_keyLine.Clear();
            m_keyLine.Add("Telephony.LicProxyTAPI32");
            m_keyLine.Add("IntraDial");     // no check, SIP, have to find out the device used
            m_keyLine.Add("XDF.CTI");
            m_keyLine.Add("IntraDial.IntraDialLicProxy");
            m_keyNoLicense.Clear();
            if (ConfigServices.SimulateLicProxyKeys != null)
                ConfigServices.SimulateLicProxyKeys.ForEach(k => { m_keyNoLicense.Add(k); });
            // Added explicitly because m_matchNoLicence needs a dot after the prefix:
            // "ATTLicense.Server" matches it, plain "ATTLicense" does not.
            m_keyNoLicense.Add("ATTLicense");      // server lic.
            m_keyNoVirtualLineLicense.Clear();
        }

        /// <summary>
        /// Free license resources
        /// </summary>
        public void Reset()
        {
            // Same lock as CheckLicense and FreeLicense; the dropped proxies are not freed here,
            // so no lease reset is sent.
            lock (m_lic)
            {
                m_lic.Clear();
            }
        }

        /// <summary>
		/// Check license key for specified objects
		/// </summary>
		/// <param name="a_info">LicInfo object containing the license key</param>
		/// <param name="a_guidVirtualLine">Virtual Line object ID for which a license should be checked (licensed per normal/virtual line)</param>
		/// <param name="a_guidLine">Line ID for which a license should be checked (licensed per normal/virtual line, set only if a_guidVirtualLine is ACSys)</param>
		/// <param name="a_guidUser">User ID for which a license should be checked (licensed per user)</param>
        /// <remarks>
        /// Note: this can also be used to load a license if the license check should NOT be part of the login process.
        /// <para>
		/// A given line guid is preferred over a user guid and has priority
	    /// since one line can only reference one license
        /// but a user can reference many licenses.
        /// </para>
        /// </remarks>
        /// <returns>True if the license is valid or can be used
        /// </returns>
        public bool IsValid(LicInfo a_info, ATGuid a_guidVirtualLine, ATGuid? a_guidLine, ATGuid? a_guidUser)
        {
            if (a_info == null)
                return false;

            return CheckLicense(a_info, a_guidVirtualLine, a_guidLine, a_guidUser);
        }

        /// <summary>
        /// Check if the license needs a user
        /// </summary>
        /// <param name="a_info">LicInfo object containing the license key</param>
        public bool NeedsUser(LicInfo a_info)
        {
            // Without a key the answer falls back to requiring a user.
            if (a_info == null || a_info.Key == null)
                return true;

            if (m_keyNoLicense.Contains(a_info.Key) || m_matchNoLicence.IsMatch(a_info.Key))
                return false;

            // Line-licensed keys are checked against a line, not a user.
            if (m_keyLine.Contains(a_info.Key))
                return false;

            return true;
        }

        /// <summary>
        /// Check if the license needs a real check
        /// </summary>
        /// <param name="a_info">LicInfo object containing the license key</param>
        public bool NeedsCheck(LicInfo a_info)
        {
            if (a_info == null || a_info.Key == null)
                return true;

            if (m_keyNoLicense.Contains(a_info.Key) || m_matchNoLicence.IsMatch(a_info.Key))
                return false;

            return true;
        }

        /// <summary>
        /// False for no-license keys, line keys and keys listed in m_keyNoVirtualLineLicense; a
        /// missing key still requires the check.
        /// </summary>
        private bool NeedsVirtualLineCheck(LicInfo a_info)
        {
            if (a_info == null || a_info.Key == null)
                return true;

            if (m_keyNoLicense.Contains(a_info.Key) || m_matchNoLicence.IsMatch(a_info.Key) ||
                m_keyLine.Contains(a_info.Key) || m_keyNoVirtualLineLicense.Contains(a_info.Key))
                return false;

            return true;
        }

        /// <summary>
        /// Free license for line resp. virtual line
        /// </summary>
        /// <param name="a_guidVirtualLine">Virtual line ID</param>
        /// <param name="a_guidLine">Line ID (optional, has priority over virtual line ID)</param>
        /// <param name="a_resetLeaseTime">Reset license lease time on server side</param>
        public void FreeLicense(ATGuid? a_guidVirtualLine, ATGuid? a_guidLine, bool a_resetLeaseTime)
        {
            // The virtual line entry and the line entry are freed independently; each is removed
            // from the map before its clients are released.
            lock (m_lic)
            {
                LicProxy lp;
                if (a_guidVirtualLine.HasValue && m_lic.TryGetValue(a_guidVirtualLine.Value, out lp))
                {
                    m_lic.Remove(a_guidVirtualLine.Value);
                    lp.FreeLicense(a_resetLeaseTime);
                }

                if (a_guidLine.HasValue && m_lic.TryGetValue(a_guidLine.Value, out lp))
                {
                    m_lic.Remove(a_guidLine.Value);
                    lp.FreeLicense(a_resetLeaseTime);
                    try
                    {
                        // Also resets the lease held under the line guid itself, since a line
                        // check without a user requests its license with the line guid as UsedBy.
                        if (a_resetLeaseTime)
                            ATLicenseServices.GetLicenseServer2().ResetAllLicenseLeaseTimeForClient(a_guidLine.Value);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Build license exception (which one is valid depends on options and if a user is present)
        /// </summary>
        /// <param name="a_guidUser">User GUID</param>
        /// <param name="a_info">License info</param>
        /// <returns>Exception object</returns>
        public static Exception LicenseException(ATGuid a_guidUser, LicenseManager.LicInfo a_info)
        {
            // Details go only to the log; callers get the same error code and message whether a
            // user or a line was involved.
            Log.Module.WARNING(() => { return string.Format("{0} (User '{1}'/{2}, {3})", ResX.Ids_Ex_NoLicense, Services.GetUserDisplayName(a_guidUser, a_guidUser), a_guidUser, a_info); });
            return new ATTCommonException(enumTelErrors.ATT_TLS_ERR_DEV_NO_LICENSE, ResX.Ids_Ex_NoLicenseObj);
        }

        /// <summary>
        /// Build license exception (which one is valid depends on options)
        /// </summary>
        /// <param name="a_lineName">Line name</param>
        /// <param name="a_info">License info</param>
        /// <returns>Exception object</returns>
        public static Exception LicenseException(string a_lineName, LicenseManager.LicInfo a_info)
        {
            Log.Module.WARNING(() => { return string.Format("{0} (Line '{1}', {2})", ResX.Ids_Ex_NoLicense, a_lineName ?? "?", a_info); });
            return new ATTCommonException(enumTelErrors.ATT_TLS_ERR_DEV_NO_LICENSE, ResX.Ids_Ex_NoLicenseObj);
        }
		#endregion
        
        #region [CheckLicense]

        /// <summary>
        /// Order matters: no-license keys pass before any user or line test, and every exception
        /// ends as false rather than propagating.
        /// </summary>
        private bool CheckLicense(LicInfo a_info, ATGuid a_guidVirtualLine, ATGuid? a_guidLine, ATGuid? a_guidUser)
        {
            try
            {
                if (a_info.Key != null)
                {
                    // IsMatch is not anchored, so a key with "ATTLicense." anywhere in it also
                    // skips the license check.
                    if (m_keyNoLicense.Contains(a_info.Key) || m_matchNoLicence.IsMatch(a_info.Key))
                        return true;
                }

                ATTUserLineTypes typ;
                ATGuid guidKey;
                ATGuid guidLic;

                // a user is required:
                if (a_info.NeedsUser)
                {
                    // must have a user
                    if (!a_guidUser.HasValue)
                    {
                        string stack = null;
                        if (Log.Client.IsDebugEnabled)
                            stack = Environment.StackTrace;
                        Log.Client.WARNING("LicenseManager.CheckLicense({0}): User missing, Stack={1}", a_info, stack);
                        return false;
                    }
                }
                else
                {
                    // no user is used for this license key
                    a_guidUser = null;
                }

                
                if (a_guidVirtualLine.IsEmptyGuid)
                {
                    // conferences and remote tel (without user) do not have virtual line
                    return true;
                }
                typ = ATTUserLineTypes.None_;
                guidKey = a_guidVirtualLine;
                guidLic = a_guidVirtualLine;
                // For ACSys only the TAPI key is licensed, against the physical line and without a
                // user; every other key passes.
                if (TelephonyConfigManager.Instance.VirtualLineManager.ACSys_IsSystem(a_guidVirtualLine))
                {
                    // VLine is ACSys, identify line type by using the line type:
                    if (!a_guidLine.HasValue || a_guidLine.Value.IsEmptyGuid)
                        return true;

                    typ = TelephonyConfigManager.Instance.PBXLineManager.GetLineType(a_guidLine.Value);
                    // no user needed for ACSys lines
                    a_guidUser = null;

                    if (a_info.Key != null && a_info.Key == "Telephony.LicProxyTAPI32") // this is a TAPI related lic.
                    {
                        guidLic = a_guidLine.Value;
                        guidKey = guidLic;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    typ = TelephonyConfigManager.Instance.VirtualLineManager.GetLineType(a_guidVirtualLine);
                }

                // A line type of None_ fails, except for the TelephonyRemote interface when a user
                // is present or no line was given.
                if (typ == ATTUserLineTypes.None_)
                {
                    // hack for planned new TS: don't need license for remote line with authorized user
                    if (string.Equals(a_info.Interface, "TelephonyRemote"))
                    {
                        if (a_guidUser.HasValue)
                            return true;
                        if (!a_guidLine.HasValue)
                            return true;
                    }

                    string stack = null;
                    if (Log.Client.IsDebugEnabled)
                        stack = Environment.StackTrace;
                    Log.Client.WARNING("LicenseManager.CheckLicense({0}): LineType not found: Store={1}, Lic={2}, Stack={3}", a_info, guidKey, guidLic, stack);
                    return false;
                }

                
                // With a user the license is stored and requested under the user guid, except for
                // system users.
                if (a_guidUser.HasValue)
                {
                    guidLic = a_guidUser.Value;
                    // store license key under the ID of the virtual real line (or under the parent line if this is a conference)
                    //  ATTEL-41036 : Remote service - license count is not correctly decreased
                    if (guidLic.IsEmptyGuid || guidLic == ATServices.UserXSExternalSystemAccessGuid || guidLic == ATServices.UserXSTSPPrivateSystemAccessGuid 
                        || guidLic == ATServices.UserXSTSPSystemAccessGuid || guidLic == ATServices.UserXSSystemGuid)
                    {
                        // With no line and no virtual-line check needed for this key, there is
                        // nothing to license.
                        if (!a_guidLine.HasValue && !NeedsVirtualLineCheck(a_info))
                            return true;

                        // virtual line of a Conference! resp. a conference itself
                        guidLic = TelephonyConfigManager.Instance.VirtualLineManager.GetParent(a_guidVirtualLine);
                        if (guidLic.IsEmptyGuid)
                        {
                            // conference is not assigned yet
                            return true;
                        }
                    }
                    else if (((IATWebUserManager)ConfigServices.UserManager).IsWebUserCreated(a_guidUser.Value))
                    {
                        // for web users we do not need a license
                        // they also have a favourites device, but due to the new version of xca we don't want to check the license for it,
                        // because of the connection protocol with its lack of need for a favourites device and the lack of
                        // a real connections for web users, besides they can't logout or close the connection
                        return true;
                    }
                    guidKey = guidLic;
                }
                else
                {
                    // need a line id to obtain a license
                    if (!a_guidLine.HasValue)
                        return true;

                    guidLic = a_guidLine.Value;
                    guidKey = guidLic;
                }

                // By now guidKey and guidLic are the same guid on every path. The lock makes
                // concurrent checks for one key share a single proxy.
                lock (m_lic)
                {
                    LicProxy lp;
                    if (!m_lic.TryGetValue(guidKey, out lp))
                    {
                        lp = new LicProxy();
                        m_lic.Add(guidKey, lp);
                    }

                    // Whether a user is present picks the kind of license: a feature license with
                    // a user, a single license without one.
                    bool ok = lp.CheckLicense(guidLic, typ, a_guidUser.HasValue);
                    string stack = null;
                    if (Log.Client.IsDebugEnabled)
                        stack = Environment.StackTrace;
                    Log.Client.TRACE("LicenseManager.CheckLicense({0}): {1}: LineType={2} Store={3}, Lic={4}, Stack={5}", a_info, ok, typ, guidKey, guidLic, stack);
                    return ok;
                }
            }
            catch (Exception e)
            {
                string stack = null;
                if (Log.Client.IsDebugEnabled)
                    stack = Environment.StackTrace;
                Log.Client.ERROR("LicenseManager: {0}, Stack={1}", e, stack);
            }
            return false;
        }

        #endregion

        #region [members]

        private TelephonyModuleInfo m_root;
        private readonly ATSearchListString m_keyLine = new ATSearchListString();
        private readonly ATSearchListString m_keyNoLicense = new ATSearchListString();
        private readonly ATSearchListString m_keyNoVirtualLineLicense = new ATSearchListString();
        private readonly Dictionary<ATGuid, LicProxy> m_lic = new Dictionary<ATGuid, LicProxy>();
        private readonly Regex m_matchNoLicence = new Regex(@"ATTLicense\..*");
        #endregion
    }
}
