/*
 * Reads the telephony settings and hands out the platform services that the telephony module
 * needs, all from one static class. Each service property looks up its object through
 * ATLoaderServices.GetObject on first use and keeps it in a static field. The static constructor
 * fills every setting with a default through ResetConfig. Init then calls LoadConfig, which resets
 * the defaults and overrides them with attributes from the <configuration>/<telephony> element of
 * the loader's config file, including the list of client event connect addresses. Reset drops two
 * of the cached services and reloads the settings, and the read-only properties below expose the
 * values that are currently loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

using Microsoft.Win32;

using CALBEREL.Atlas;
using CALBEREL.Atlas.ClientConfig;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Net;
using CALBEREL.Atlas.Satellite;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Settings;
using CALBEREL.Atlas.Template;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.UMS;
using CALBEREL.Atlas.User;
using CALBEREL.Atlas.User.Language;
using CALBEREL.Atlas.UserService.Search;
using CALBEREL.Atlas.Log;


namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// ConfigServices
    /// </summary>
    internal class ConfigServices
    {
        /// <summary>
        /// Module root passed to Init. Nothing in this class reads it back.
        /// </summary>
        private static TelephonyModuleInfo m_root = null;

        /// <summary>
        /// Service caches filled lazily by the properties below. Reset clears only the user manager
        /// and the net authentication fields; the other caches keep their objects for the life of
        /// the process.
        /// </summary>
        static private IATBranchManager m_branchManager = null;
        static private IATUserManager m_UserManager = null;
        static private IATTemplateManager m_TemplateManager = null;
        static private IATCCSrvManager m_clientConfigSrvManager = null;
        static private IUMSManagerConfig m_umsManager = null;
        static private IATNetAuthentication m_NetAuthentication = null;
        static private IATUserLanguageManager m_languageManager = null;
        static private ATContractWrapper<IUSMUserSearchService> m_userSearchService = null;
		static private Atlas.Satellite.ISatelliteManager m_satelliteManager;

        /// <summary>
        /// init
        /// </summary>
        /// <param name="a_root"></param>
        public static void Init(TelephonyModuleInfo a_root)
        {
            // Stored before LoadConfig runs, so the root is already set if the load fails partway.
            m_root = a_root;
            LoadConfig();
        }

        /// <summary>
        /// Clears cached configuration that may have been retrieved via lazy loading.
        /// </summary>
        public static void Reset()
        {
            // Dispose services
            m_UserManager = null;
            // Clearing these two fields makes the next property access fetch fresh objects from
            // the loader.
            m_NetAuthentication = null;

            // Reset common config
            ResetConfig();

            // Load them
            LoadConfig();
        }

        /// <summary>
        /// BranchManager
        /// </summary>
        public static IATBranchManager BranchManager
        {
            // A failed lookup or a failed cast leaves the field null, so the next access tries the
            // loader again.
            get
            {
                // Any exception from the loader is swallowed, and the getter then returns whatever
                // is cached, which is null on a first failure.
                try
                {
                    if (m_branchManager == null)
                    {
                        m_branchManager = ATLoaderServices.GetObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameUserManager) as IATBranchManager;
                    }
                }
                catch
                {
                }
                return m_branchManager;
            }
        }

        /// <summary>
        /// UserManager
        /// </summary>
        public static IATUserManager UserManager
        {
            get
            {
                // The field is copied to a local, so the getter returns the instance it actually
                // checked even if another thread writes the field at the same moment.
                var manager = m_UserManager;
                if (manager is null)
                    m_UserManager = manager = ATLoaderServices.GetObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameUserManager) as IATUserManager;
                return manager;
            }
        }

        /// <summary>
        /// Get user with ID
        /// </summary>
        /// <param name="a_guid"></param>
        /// <returns></returns>
        public static ATUserSerial GetUser(ATGuid a_guid)
        {
            try
            {
                // Any exception is swallowed, including the one thrown when UserManager resolves
                // to null. Callers therefore only ever see a user or null.
                return UserManager.UserGet(a_guid, ATUserIncludeFlag.User);
            }
            catch
            {
            }
            return null; // not this time
        }

        /// <summary>
        /// TemplateManager
        /// </summary>
        public static IATTemplateManager TemplateManager
        {
            get
            {
                // Same copy-then-check caching as UserManager.
                var manager = m_TemplateManager;
                if (manager is null)
                    m_TemplateManager = manager = ATLoaderServices.GetObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameTemplateManager) as IATTemplateManager;
                return manager;
            }
            // Lets another object be put in place of the loader's instance. Setting null makes the
            // next get load it from the loader again.
            set
            {
                m_TemplateManager = value;
            }
        }

        /// <summary>
        /// Get client config manager.
        /// </summary>
        public static IATCCSrvManager ClientConfigSrvManager
        {
            get
            {
                // Looked up by literal module and object names rather than ATLoaderServices
                // constants. A failed cast leaves the field null, so the next access retries the
                // lookup.
                if (m_clientConfigSrvManager is null)
                    m_clientConfigSrvManager = ATLoaderServices.GetObject("ClientConfig", "ClientConfig.Manager") as IATCCSrvManager;
                return m_clientConfigSrvManager;
            }
        }

        /// <summary>
        /// Get telephony template for given user.
        /// </summary>
        public static ATGuid? GetFirstTurnServerGuidFromTelephonyTemplate(params ATGuid?[] a_users)
        {
            // Users are checked in argument order, and the first one yields the result. Null or
            // empty GUIDs are skipped, as are users whose template is null, has TurnServerEnabled
            // false, or has an empty TurnServer. For example, with (null, A, B), where A's
            // template has TURN disabled and B's is enabled with server X, the result is X.
            // Exceptions from the template lookup are not caught here.
            foreach (var user in a_users)
                if (user.HasValue && !user.Value.IsEmptyGuid)
                    if (ClientConfigSrvManager.GetTelephonyTemplateForUser(user.Value) is { TurnServerEnabled: true } templTph)
                        if (!templTph.TurnServer.IsEmptyGuid)
                            return templTph.TurnServer;

            // Also reached when the array is empty or no user qualifies.
            return null;
        }

        /// <summary>
        /// Get UMSManager
        /// </summary>
        public static IUMSManagerConfig UMSManager
        {
            get
            {
                // Cached only once the cast to IUMSManagerConfig succeeds, so a null result
                // retries on the next access.
                if (m_umsManager is null)
                    m_umsManager = ATLoaderServices.GetObject(
                        "UMSModule", "UMS.UMSManagerServer") as IUMSManagerConfig;
                return m_umsManager;
            }
        }

        /// <summary>
        /// NetAuthentication
        /// </summary>
        public static IATNetAuthentication NetAuthentication
        {
            get
            {
                // Cleared by Reset, so after a reset this fetches a new object.
                var authentication = m_NetAuthentication;
                if (authentication is null)
                    m_NetAuthentication = authentication = ATLoaderServices.GetObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameNetAuthentication) as IATNetAuthentication;
                return authentication;
            }
        }

        /// <summary>
        /// LanguageManager
        /// </summary>
        public static IATUserLanguageManager LanguageManager
        {
            get
            {
                // Same copy-then-check caching as UserManager.
                var manager = m_languageManager;
                if (manager is null)
                    m_languageManager = manager = ATLoaderServices.GetObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameUserLanguageManager) as IATUserLanguageManager;
                return manager;
            }
        }

        /// <summary>
        /// Access user search service 
        /// </summary>
        public static IUSMUserSearchService UserSearchService
        {
            get
            {
                // Unlike the other caches, this wrapper is also rebuilt when it reports that it is
                // no longer connected. A dropped contract is therefore replaced on the next
                // access.
                var contract = m_userSearchService;
                if (contract is null || !contract.IsConnected)
                    m_userSearchService = contract = ATContractWrapper<IUSMUserSearchService>.Create(ATObjectFactory.Instance.ServerObjects);
                // Throws if Create returns null, because Interface is read without a check.
                return contract.Interface;
            }
        }

        /// <summary>
        /// SatelliteManager
        /// </summary>
        public static Atlas.Satellite.ISatelliteManager SatelliteManager
        {
            get
            {
                // Lookup by literal module and object names. The getter returns the field rather
                // than the local.
                var manager = m_satelliteManager;
                if (manager is null)
                    m_satelliteManager = manager = ATLoaderServices.GetObject("SatelliteManagement", "SatelliteManagementManager") as Atlas.Satellite.ISatelliteManager;
                return m_satelliteManager;
            }
        }

        /// <summary>
        /// lock/unlock TSP user
        /// </summary>
        public static void ConfigTSP()
        {
            // Any failure, such as a missing user or a failed save, is logged and does not
            // propagate.
            try
            {
                // -1 is used as the default when reading the setting. A result of -1 therefore
                // means the setting is absent, and the account is left as it is.
                int enableIt = -1;
                int i = ATServices.Config.GetInt("Telephony", "EnableTSP", enableIt);
                if (i == enableIt)
                    return;

                // A value of 0 locks the account, and any other value except -1 unlocks it. For
                // example, EnableTSP=0 gives lockIt true, and EnableTSP=1 gives false.
                bool lockIt = (i == 0);

                ATUserSerial user = UserManager.UserGet(ATServices.UserXSTSPSystemAccessGuid, ATUserIncludeFlag.User);
                // The user is only saved when the interlock state actually changes, so repeated
                // calls with the same setting do not write.
                if (user.Interlock != lockIt)
                {
                    user.Interlock = lockIt;
                    if (lockIt)
                        user.InterlockDescr = "Locked by Telephony";
                    else
                        user.InterlockDescr = "";

                    // save user
                    UserManager.UserSave(user, ATUserSaveFlag.User);
                }
            }
            catch (Exception ex)
            {
                // Logged under the tag "ConfigServices.EnableTSPUser", not the method's own name.
                Log.Module.LOG_ERROR("ConfigServices.EnableTSPUser", ex);
            }
        }

        /// <summary>
        /// Serializes ResetConfig and LoadConfig so that two loads never interleave. The property
        /// getters read the fields without taking this lock.
        /// </summary>
        private static readonly object SyncRoot = new object();

        // Client connect
        private static string[] m_arrClientConnectIPAddresses;
        /// <summary>
        /// Parallel to m_arrClientConnectIPAddresses: the port at index i belongs to the address at
        /// index i. Both arrays are replaced together at the end of LoadConfig.
        /// </summary>
        private static int[] m_arrClientConnectPorts;
        // Client events
        private static int m_nClientEventPort;
        /// <summary>
        /// Stored as text and parsed again on each read of ClientEventIPAddress.
        /// </summary>
        private static string m_ipClientEventIPAddress;
        private static int m_nClientEventSocketPollMode;
        private static int m_nClientListenerQueue;
        private static int m_nClientConnectQueue;
        private static TimeSpan m_spanClientConnectTimeout;
        private static TimeSpan m_spanJobClientConnectTimeout;
        private static TimeSpan m_spanJobClientShutdownTimeout;
        private static TimeSpan m_spanClientAuthenticateTimeout;
        private static TimeSpan m_spanVirtualLineInitTimeout;
        private static TimeSpan m_spanClientKeepAliveTime;
        private static TimeSpan m_spanClientMaxKeepAliveTime;
        private static TimeSpan m_spanClientAutoReconnectTime;
        private static TimeSpan m_spanClientInitialLeaseTime;
        private static TimeSpan m_spanClientRenewOnCallTime;
        private static TimeSpan m_spanClientRenewOnSponsorTime;
        private static TimeSpan m_spanErrorLifeTime;
        private static TimeSpan m_spanPBXErrorRestartTime;
        private static TimeSpan m_spanPBXCrashRestartTime;
        private static TimeSpan m_spanPBXCrashRestartServerTime;
        private static TimeSpan m_spanPBXIdleJobTime;
        private static TimeSpan m_spanLineReopenMaxTime;
        private static TimeSpan m_spanLineReopenMinTime;
        private static int m_nLineReopenMaxCount;
        private static TimeSpan m_spanCallInfoServiceIdleWaitTime;
        private static TimeSpan m_spanTAPILinesAutoResetTime;
        private static int m_nTAPILinesEnumMode;
        private static TimeSpan m_spanLineCloseDelayTime;
        private static TimeSpan m_spanClientEventSocketKeepAliveTime;
        private static int m_nPBXTapiMode;
        private static int m_nNameSearchMode;
        private static string[] m_arrSimulateLicProxyKeys;
        private static int m_licenseMode;
        private static int m_debugMode;
        private static int m_debugModeRegistry;
        private static int m_nCallInfoServiceMask;
        private static int m_nCallTracking;
        private static int m_nPerformanceCounterMode;
        private static int m_nThreadWatchMode;
        private static TimeSpan m_spanThreadWatchTime;
        private static TimeSpan m_spanThreadWatchTimeout1;
        private static TimeSpan m_spanThreadWatchTimeout2;
        private static TimeSpan m_spanThreadWatchTimeout3;
        private static string m_actionThreadWatchTimeout3;
        private static int m_nDynamicLineOwnerMode;
        private static string m_clientStringVersion;
        private static int m_compatibilityFlags;
        private static TimeSpan m_spanCallTrackingTimeout;
        private static int m_nTAPILinesMaxEnum;
        private static int m_nAutoLineOpen;
        private static string m_tspVirtualLineFormat;
        private static string m_TAPIGlobalAdaptAddressNumbers;
        private static string m_fmcDisplayNameFormat;
        private static TimeSpan m_spanAuthenticationStartTimeout;
        private static TimeSpan m_spanAuthenticationFinishTimeout;
        private static TimeSpan m_spanCallInfoServiceGroupCallTime;
        private static TimeSpan m_spanCallInfoServiceAgentOriginatedTime;
        private static TimeSpan m_spanJobQueueShutdownTime;
        private static TimeSpan m_spanJob2QueueShutdownTime;
        private static int m_enableFsGatewayPbxStunTurn;
        /// <summary>
        /// Each entry is four patterns plus a log level, as built by ParseLogDataFilter. Slots
        /// without a configured pattern hold m_matchAll. The whole array can be null when parsing
        /// fails.
        /// </summary>
        private static (Regex, Regex, Regex, Regex, ATLogLevel)[] m_logDataFilterCstaTel;
        private static TimeSpan m_findRecentCallDelayTime;
        /// <summary>
        /// The initializers here run before the static constructor. ResetConfig assigns these
        /// fields again in any case.
        /// </summary>
        private static int m_nTeamPickupFlags = 0;
        private static int m_nAgentONDServiceFlags = 0;
        private static TimeSpan m_SoftphoneAutoDeviceSelectionTimeout;

        /// <summary>
        /// Puts every setting back to its built-in default. LoadConfig calls this first, so an
        /// attribute removed from the file falls back to its default instead of keeping its old
        /// value.
        /// </summary>
        private static void ResetConfig()
        {
            // Takes the same lock as LoadConfig. Monitor locks are re-entrant, so the nested call
            // from inside LoadConfig does not block.
            lock (SyncRoot)
            {
                // The client connect lists start empty and are only filled by LoadConfig.
                m_arrClientConnectIPAddresses = new string[0];
                m_arrClientConnectPorts = new int[0];
                m_nClientEventPort = 2240;
                // Defaults to IPAddress.Any, so the event socket listens on all interfaces unless
                // configured otherwise.
                m_ipClientEventIPAddress = IPAddress.Any.ToString();
                m_nClientEventSocketPollMode = 0;      // Thread 
                m_nClientListenerQueue = 100;
                m_nClientConnectQueue = 0;
                m_spanClientConnectTimeout = new TimeSpan(0, 0, 20);
                m_spanJobClientConnectTimeout = new TimeSpan(0, 0, 25);
                m_spanJobClientShutdownTimeout = new TimeSpan(0, 0, 5);
                m_spanClientAuthenticateTimeout = new TimeSpan(0, 0, 10);
                m_spanVirtualLineInitTimeout = new TimeSpan(0, 0, 10);
                m_spanClientKeepAliveTime = new TimeSpan(0, 0, 60);
                m_spanClientMaxKeepAliveTime = new TimeSpan(0, 0, 200);
                m_spanClientAutoReconnectTime = new TimeSpan(0, 0, 60);
                m_spanClientInitialLeaseTime = new TimeSpan(0, 0, 140);
                m_spanClientRenewOnCallTime = new TimeSpan(0, 0, 140);
                m_spanClientRenewOnSponsorTime = new TimeSpan(0, 0, 140);
                m_spanErrorLifeTime = new TimeSpan(0, 0, 120);
                m_spanPBXErrorRestartTime = new TimeSpan(0, 0, 180);     // retry to init pbx with error
                m_spanPBXCrashRestartTime = new TimeSpan(0, 0, 20);      // retry to init pbx for multiple errors
                m_spanPBXCrashRestartServerTime = new TimeSpan(0, 10, 0);// retry to init pbx after it has been removed due to multiple errors
                m_spanPBXIdleJobTime = new TimeSpan(0, 0, 90); // wait for closing jobs before regrab
                m_debugMode = 0;
                m_debugModeRegistry = 0;
                m_nPerformanceCounterMode = (int)PerformanceCounterFlags.Basic;
                m_nThreadWatchMode = (int)ThreadWatchFlags.Active;
                m_spanThreadWatchTime = new TimeSpan(0, 0, 60);
                m_spanThreadWatchTimeout1 = new TimeSpan(0, 0, 90);
                m_spanThreadWatchTimeout2 = new TimeSpan(0, 2, 00);
                m_spanThreadWatchTimeout3 = new TimeSpan(0, 4, 00);
                m_actionThreadWatchTimeout3 = "kill";
                m_nDynamicLineOwnerMode = 0;
                m_spanLineReopenMaxTime = new TimeSpan(0, 2, 0);
                m_spanLineReopenMinTime = new TimeSpan(0, 1, 0);
                m_nLineReopenMaxCount = 2000;
                // 600 milliseconds, built from ticks because the TimeSpan constructors used
                // elsewhere here have no millisecond-only form.
                m_spanCallInfoServiceIdleWaitTime = new TimeSpan(600 * TimeSpan.TicksPerMillisecond);
                m_spanTAPILinesAutoResetTime = new TimeSpan(0, 20, 0);
                m_nTAPILinesEnumMode = 14;
                m_spanLineCloseDelayTime = new TimeSpan(0, 0, 20);
                // The constructor's arguments are hours, minutes and seconds, so this value is 90
                // minutes.
                m_spanClientEventSocketKeepAliveTime = new TimeSpan(0, 90, 0); // balance default with CTI clients (typical 60 seconds keep-alive)
                m_nPBXTapiMode = 0;
                m_nNameSearchMode = (int)NameSearchModeFlags.PersonalAndInstitutionAllUsers;
                m_arrSimulateLicProxyKeys = new string[0];
                m_licenseMode = 2;
                m_nCallInfoServiceMask = (int)CallInfoFlagsExt.All;
                m_nCallTracking = 1;
                m_clientStringVersion = null;
                m_compatibilityFlags = 1;
                m_spanCallTrackingTimeout = new TimeSpan(0, 0, 40);
                m_nTAPILinesMaxEnum = 100;
                m_nAutoLineOpen = (int)DeviceAutoStartFlags.None;
                m_tspVirtualLineFormat = null;
                m_TAPIGlobalAdaptAddressNumbers = null;
                m_fmcDisplayNameFormat = null;
                m_spanAuthenticationStartTimeout = new TimeSpan(0, 0, 5);
                m_spanAuthenticationFinishTimeout = new TimeSpan(0, 0, 15);
                m_spanCallInfoServiceGroupCallTime = new TimeSpan(0, 0, 6);
                m_spanCallInfoServiceAgentOriginatedTime = new TimeSpan(0, 0, 6);
                m_spanJobQueueShutdownTime = new TimeSpan(0, 1, 0);
                m_spanJob2QueueShutdownTime = new TimeSpan(0, 1, 0);
                m_enableFsGatewayPbxStunTurn = 3;
                // Built from the same default string that LoadConfig falls back to, so the result
                // is the same whether or not a config file is present.
                m_logDataFilterCstaTel = ParseLogDataFilter(m_logDataFilterCstaTelDefault);
                // Target-typed new, equivalent to new TimeSpan(0, 0, 10).
                m_findRecentCallDelayTime = new (0, 0, 10);
                // Zero here is read back as 1 by the TeamPickupFlags property.
                m_nTeamPickupFlags = 0;
                m_nAgentONDServiceFlags = 0;
                m_SoftphoneAutoDeviceSelectionTimeout = new TimeSpan(0, 0, 4);
            }
        }

        /// <summary>
        /// Default filter in the format that ParseLogDataFilter reads: a count first, then groups
        /// of that many patterns each followed by a numeric log level, all separated by "||". The
        /// single "|" inside "(5|c)" does not split, because only the double bar is a separator.
        /// </summary>
        private static readonly string m_logDataFilterCstaTelDefault = "4||ERR||L2||.*OpenLine$||\\(CSTA:80b1000(5|c)\\)||8||ERR||L2||.*DoJobMonitorStart$||\\(CSTA:80b1000(5|c)\\)||8||ERR||L2||.*DoJobGetCaps$||\\(CSTA:80b1000(5|c)\\)||8";
        /// <summary>
        /// Pattern that matches any text. ParseLogDataFilter uses it for pattern slots the filter
        /// does not supply.
        /// </summary>
        private static readonly Regex m_matchAll = new(".*");

        /// <summary>
        /// Runs once before first use of the class, so every getter returns a default even if Init
        /// is never called.
        /// </summary>
        static ConfigServices()
        {
            ResetConfig();
        }

        /// <summary>
        /// Holds the lock for the whole load, so readers outside the lock can see some fields
        /// already updated and others not yet.
        /// </summary>
        private static void LoadConfig()
        {
            lock (SyncRoot)
            {
                // Clears previous values first. Each getter call below then receives the freshly
                // reset default as its fallback.
                ResetConfig();

                // Any exception aborts the remaining steps silently. Fields already assigned keep
                // their new values, while the client connect arrays stay empty from ResetConfig.
                try
                {
                    // load general config
                    XmlTextReader config = FindConfigNode(null);
                    if (config != null)
                    {
                        // The reader is positioned on the <telephony> element, so each call reads
                        // one attribute of that element. Names are matched without regard to case.
                        m_nClientEventPort = GetConfigInt(config, "ClientEventPort", m_nClientEventPort);
                        m_ipClientEventIPAddress = GetConfigString(config, "ClientEventIPAddress", m_ipClientEventIPAddress);
                        m_nClientEventSocketPollMode = GetConfigInt(config, "ClientEventSocketPollMode", m_nClientEventSocketPollMode);
                        m_nClientListenerQueue = GetConfigInt(config, "ClientListenerQueue", m_nClientListenerQueue);
                        m_nClientConnectQueue = GetConfigInt(config, "ClientConnectQueue", m_nClientConnectQueue);
                        m_spanClientConnectTimeout = GetConfigTimeSpan(config, "ClientConnectTimeout", m_spanClientConnectTimeout);
                        m_spanJobClientConnectTimeout = GetConfigTimeSpan(config, "JobClientConnectTimeout", m_spanJobClientConnectTimeout);
                        m_spanJobClientShutdownTimeout = GetConfigTimeSpan(config, "JobClientShutdownTimeout", m_spanJobClientShutdownTimeout);
                        m_spanClientAuthenticateTimeout = GetConfigTimeSpan(config, "ClientAuthenticateTimeout", m_spanClientAuthenticateTimeout);
                        m_spanVirtualLineInitTimeout = GetConfigTimeSpan(config, "VirtualLineInitTimeout", m_spanVirtualLineInitTimeout);
                        m_spanClientKeepAliveTime = GetConfigTimeSpan(config, "ClientKeepAliveTime", m_spanClientKeepAliveTime);
                        m_spanClientMaxKeepAliveTime = GetConfigTimeSpan(config, "ClientMaxKeepAliveTime", m_spanClientMaxKeepAliveTime);
                        m_spanClientAutoReconnectTime = GetConfigTimeSpan(config, "ClientAutoReconnectTime", m_spanClientAutoReconnectTime);
                        m_spanClientInitialLeaseTime = GetConfigTimeSpan(config, "ClientInitialLeaseTime", m_spanClientInitialLeaseTime);
                        m_spanClientRenewOnCallTime = GetConfigTimeSpan(config, "ClientRenewOnCallTime", m_spanClientRenewOnCallTime);
                        m_spanClientRenewOnSponsorTime = GetConfigTimeSpan(config, "ClientRenewOnSponsorTime", m_spanClientRenewOnSponsorTime);
                        m_spanErrorLifeTime = GetConfigTimeSpan(config, "ErrorLifeTime", m_spanErrorLifeTime);
                        m_spanPBXErrorRestartTime = GetConfigTimeSpan(config, "PBXErrorRestartTime", m_spanPBXErrorRestartTime);
                        m_spanPBXCrashRestartTime = GetConfigTimeSpan(config, "PBXCrashRestartTime", m_spanPBXCrashRestartTime);
                        m_spanPBXCrashRestartServerTime = GetConfigTimeSpan(config, "PBXCrashRestartServerTime", m_spanPBXCrashRestartServerTime);
                        m_spanPBXIdleJobTime = GetConfigTimeSpan(config, "PBXIdleJobTime", m_spanPBXIdleJobTime);
                        m_spanLineReopenMaxTime = GetConfigTimeSpan(config, "LineReopenMaxTime", m_spanLineReopenMaxTime);
                        m_spanLineReopenMinTime = GetConfigTimeSpan(config, "LineReopenMinTime", m_spanLineReopenMinTime);
                        m_nLineReopenMaxCount = GetConfigInt(config, "LineReopenMaxCount", m_nLineReopenMaxCount);
                        m_spanCallInfoServiceIdleWaitTime = GetConfigTimeSpan(config, "CallInfoServiceIdleWaitTime", m_spanCallInfoServiceIdleWaitTime);
                        m_spanTAPILinesAutoResetTime = GetConfigTimeSpan(config, "TAPILinesAutoResetTime", m_spanTAPILinesAutoResetTime);
                        // Merging rule: if the configured value has the Init flag, it replaces the
                        // default, with the Init bit itself removed. Otherwise its bits are ORed
                        // onto the default. For example, a value with flag bits F and no Init bit
                        // yields 14 | F.
                        int nTAPILinesEnumMode = GetConfigInt(config, "TAPILinesEnumMode", m_nTAPILinesEnumMode);
                        if ((nTAPILinesEnumMode & (int)TAPILinesEnumFlags.Init) != 0)
                            m_nTAPILinesEnumMode = nTAPILinesEnumMode & ~(int)TAPILinesEnumFlags.Init;
                        else
                            m_nTAPILinesEnumMode = m_nTAPILinesEnumMode | nTAPILinesEnumMode;
                        m_spanLineCloseDelayTime = GetConfigTimeSpan(config, "LineCloseDelayTime", m_spanLineCloseDelayTime);
                        m_spanClientEventSocketKeepAliveTime = GetConfigTimeSpan(config, "ClientEventSocketKeepAliveTime", m_spanClientEventSocketKeepAliveTime);
                        m_nPBXTapiMode = GetConfigInt(config, "PBXTapiMode", m_nPBXTapiMode);

                        m_nNameSearchMode = GetConfigInt(config, "NameSearchMode", m_nNameSearchMode);
                        // The empty default array joins to "", and an absent attribute returns
                        // that "". Splitting "" gives a one-element array holding an empty string,
                        // not an empty array. A value such as "a|b" gives two keys.
                        m_arrSimulateLicProxyKeys = GetConfigString(config, "SimulateLicProxyKeys", string.Join("|", m_arrSimulateLicProxyKeys)).Split('|');
                        m_licenseMode = GetConfigInt(config, "LicenseMode", m_licenseMode);
                        m_debugMode = GetConfigInt(config, "DebugMode", m_debugMode);
                        // Runs right after DebugMode is read, so the registry is consulted only
                        // when the file left DebugMode at 0.
                        GetDebugMode(true);
                        m_nCallInfoServiceMask = GetConfigInt(config, "CallInfoServiceMask", m_nCallInfoServiceMask);
                        m_nPerformanceCounterMode = GetConfigInt(config, "PerformanceCounterMode", m_nPerformanceCounterMode);
                        m_nThreadWatchMode = GetConfigInt(config, "ThreadWatchMode", m_nThreadWatchMode);
                        m_spanThreadWatchTime = GetConfigTimeSpan(config, "ThreadWatchTime", m_spanThreadWatchTime);
                        m_spanThreadWatchTimeout1 = GetConfigTimeSpan(config, "ThreadWatchTimeout1", m_spanThreadWatchTimeout1);
                        m_spanThreadWatchTimeout2 = GetConfigTimeSpan(config, "ThreadWatchTimeout2", m_spanThreadWatchTimeout2);
                        m_spanThreadWatchTimeout3 = GetConfigTimeSpan(config, "ThreadWatchTimeout3", m_spanThreadWatchTimeout3);
                        m_actionThreadWatchTimeout3 = GetConfigString(config, "ThreadWatchTimeout3Action", m_actionThreadWatchTimeout3);
                        m_nDynamicLineOwnerMode = GetConfigInt(config, "DynamicLineOwnerMode", m_nDynamicLineOwnerMode);
                        // null is passed as the fallback, so a missing attribute clears the value
                        // instead of keeping a default.
                        m_clientStringVersion = GetConfigString(config, "ClientStringVersion", null);
                        m_compatibilityFlags = GetConfigInt(config, "CompatibilityFlags", m_compatibilityFlags);
                        m_nCallTracking = GetConfigInt(config, "CallTracking", m_nCallTracking);
                        m_spanCallTrackingTimeout = GetConfigTimeSpan(config, "CallTrackingTimeout", m_spanCallTrackingTimeout);
                        m_nTAPILinesMaxEnum = GetConfigInt(config, "TAPILinesMaxEnum", m_nTAPILinesMaxEnum);
                        m_nAutoLineOpen = GetConfigInt(config, "AutoLineOpen", m_nAutoLineOpen);
                        m_tspVirtualLineFormat = GetConfigString(config, "TSPVirtualLineFormat", null);
                        m_TAPIGlobalAdaptAddressNumbers = GetConfigString(config, "TAPIGlobalAdaptAddressNumbers", null);
                        m_fmcDisplayNameFormat = GetConfigString(config, "AnyDeviceDisplayNameFormat", null);
                        m_spanAuthenticationStartTimeout = GetConfigTimeSpan(config, "AuthenticationStartTimeout", m_spanAuthenticationStartTimeout);
                        m_spanAuthenticationFinishTimeout = GetConfigTimeSpan(config, "AuthenticationFinishTimeout", m_spanAuthenticationFinishTimeout);
                        m_spanCallInfoServiceGroupCallTime = GetConfigTimeSpan(config, "CallInfoServiceGroupCallTime", m_spanCallInfoServiceGroupCallTime);
                        m_spanCallInfoServiceAgentOriginatedTime = GetConfigTimeSpan(config, "CallInfoServiceAgentOriginatedTime", m_spanCallInfoServiceAgentOriginatedTime);
                        m_spanJobQueueShutdownTime = GetConfigTimeSpan(config, "JobQueueShutdownTime", m_spanJobQueueShutdownTime);
                        m_spanJob2QueueShutdownTime = GetConfigTimeSpan(config, "Job2QueueShutdownTime", m_spanJob2QueueShutdownTime);
                        m_enableFsGatewayPbxStunTurn = GetConfigInt(config, "EnableFsGatewayPbxStunTurn", m_enableFsGatewayPbxStunTurn);
                        // A filter string that cannot be parsed makes m_logDataFilterCstaTel null.
                        // It does not fall back to the default.
                        m_logDataFilterCstaTel = ParseLogDataFilter(GetConfigString(config, "LogDataFilterCstaTel", m_logDataFilterCstaTelDefault));
                        m_findRecentCallDelayTime = GetConfigTimeSpan(config, "FindRecentCallDelayTime", m_findRecentCallDelayTime);
                        m_nTeamPickupFlags = GetConfigInt(config, "TeamPickupFlags", m_nTeamPickupFlags);
                        m_nAgentONDServiceFlags = GetConfigInt(config, "AgentONDServiceFlags", m_nAgentONDServiceFlags);
                        m_SoftphoneAutoDeviceSelectionTimeout = GetConfigTimeSpan(config, "SoftphoneAutoDeviceSelectionTimeout", m_SoftphoneAutoDeviceSelectionTimeout);
                    }

                    // Each FindConfigNode call opens its own reader on the file, so this one is
                    // closed before the next search.
                    config?.Close();

                    // load client connects
                    config = FindConfigNode("ClientEventConnects");
                    // The two lists grow in step, with one port added per address, so their
                    // indexes stay aligned.
                    ArrayList listIPAddresses = new ArrayList();
                    ArrayList listPorts = new ArrayList();
                    // Depth 3 selects direct <ClientEventConnect> children of the depth-2 element.
                    // The search ends once the reader leaves that element.
                    while (FindNextChildNode(config, 3, "ClientEventConnect"))
                    {
                        string ipaddress = GetConfigString(config, "IPAddress", "");
                        // An entry without IPAddress adds every local IPv4 address and ends the
                        // scan. Entries read before it stay in the list, and later entries are
                        // ignored.
                        if (ipaddress.Length == 0)
                        {
                            InitClientEventConnect(listIPAddresses, listPorts);
                            break;
                        }
                        listIPAddresses.Add(ipaddress);
                        // Each entry's Port defaults to ClientEventPort, which the general section
                        // has already loaded by this point.
                        listPorts.Add(GetConfigInt(config, "Port", ClientEventPort));
                    }

                    // Null-conditional because the element may not exist.
                    config?.Close();

                    // With no usable entries, which includes a missing section, the local
                    // addresses are used.
                    if (listIPAddresses.Count == 0)
                        InitClientEventConnect(listIPAddresses, listPorts);

                    // The arrays are assigned only here, so readers see either the reset empty
                    // arrays or the complete new pair.
                    m_arrClientConnectIPAddresses = (string[])listIPAddresses.ToArray(typeof(string));
                    m_arrClientConnectPorts = (int[])listPorts.ToArray(typeof(int));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Appends each usable local address paired with ClientEventPort, keeping the two lists
        /// index-aligned. Any exception stops the scan silently and keeps the pairs added so far.
        /// </summary>
        private static void InitClientEventConnect(ArrayList listIPAddresses, ArrayList listPorts)
        {
            try
            {
                IPAddress[] remoteHostAddrs = ATIPServices.LocalIPs;
                for (int i = 0; i < remoteHostAddrs.Length; i++)
                {
                    IPAddress ipHost = remoteHostAddrs[i];
                    // Only IPv4 addresses are kept.
                    if (ipHost.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    // Wildcard, loopback and broadcast addresses are skipped. In .NET,
                    // IPAddress.None has the same value as Broadcast.
                    if (ipHost.Equals(IPAddress.Any) || ipHost.Equals(IPAddress.Loopback) || ipHost.Equals(IPAddress.Broadcast) || ipHost.Equals(IPAddress.None))
                        continue;
                    listIPAddresses.Add(ipHost.ToString());
                    listPorts.Add(ClientEventPort);
                }
            }
            catch
            {
            }
        }

        public static string[] ClientConnectIPAddresses => m_arrClientConnectIPAddresses;
        public static int[] ClientConnectPorts => m_arrClientConnectPorts;
        public static int ClientEventPort => m_nClientEventPort;
        /// <summary>
        /// Parsed again on every read. A configured string that is not a valid IP address throws
        /// FormatException here rather than during LoadConfig.
        /// </summary>
        public static IPAddress ClientEventIPAddress => IPAddress.Parse(m_ipClientEventIPAddress);
        public static int ClientEventSocketPollMode => m_nClientEventSocketPollMode;
        public static int ClientListenerQueue => m_nClientListenerQueue;
        public static int ClientConnectQueue => m_nClientConnectQueue;
        private static int PBXTapiMode => m_nPBXTapiMode;
        public static int NameSearchMode => m_nNameSearchMode;
        public static TimeSpan PBXErrorRestartTime => m_spanPBXErrorRestartTime;
        public static TimeSpan PBXCrashRestartTime => m_spanPBXCrashRestartTime;
        public static TimeSpan PBXCrashRestartServerTime => m_spanPBXCrashRestartServerTime;
        public static TimeSpan PBXIdleJobTime => m_spanPBXIdleJobTime;
        public static TimeSpan LineReopenMaxTime => m_spanLineReopenMaxTime;
        public static TimeSpan LineReopenMinTime => m_spanLineReopenMinTime;
        public static int LineReopenMaxCount => m_nLineReopenMaxCount;
        public static TimeSpan CallInfoServiceIdleWaitTime => m_spanCallInfoServiceIdleWaitTime;
        public static TimeSpan TAPILinesAutoResetTime => m_spanTAPILinesAutoResetTime;
        public static int TAPILinesEnumMode => m_nTAPILinesEnumMode;
        public static string TAPIGlobalAdaptAddressNumbers => m_TAPIGlobalAdaptAddressNumbers;
        public static TimeSpan LineCloseDelayTime => m_spanLineCloseDelayTime;
        public static TimeSpan ClientEventSocketKeepAliveTime => m_spanClientEventSocketKeepAliveTime;
        public static TimeSpan ClientConnectTimeout => m_spanClientConnectTimeout;
        public static TimeSpan JobClientConnectTimeout => m_spanJobClientConnectTimeout;
        public static TimeSpan JobClientShutdownTimeout => m_spanJobClientShutdownTimeout;
        public static TimeSpan ClientAuthenticateTimeout => m_spanClientAuthenticateTimeout;
        public static TimeSpan ErrorLifeTime => m_spanErrorLifeTime;
        public static TimeSpan VirtualLineInitTimeout => m_spanVirtualLineInitTimeout;
        public static TimeSpan ClientKeepAliveTime => m_spanClientKeepAliveTime;
        public static TimeSpan ClientMaxKeepAliveTime => m_spanClientMaxKeepAliveTime;
        public static TimeSpan ClientAutoReconnectTime => m_spanClientAutoReconnectTime;
        public static TimeSpan ClientInitialLeaseTime => m_spanClientInitialLeaseTime;
        public static TimeSpan ClientRenewOnCallTime => m_spanClientRenewOnCallTime;
        public static TimeSpan ClientRenewOnSponsorTime => m_spanClientRenewOnSponsorTime;
        public static string[] SimulateLicProxyKeys => m_arrSimulateLicProxyKeys;
        public static int LicenseMode => m_licenseMode;
        /// <summary>
        /// True for any non-zero value. AutoLineOpenValue exposes the raw flags.
        /// </summary>
        public static bool AutoLineOpen => m_nAutoLineOpen != 0;
        public static int AutoLineOpenValue => m_nAutoLineOpen;

        /// <summary>
        /// Returns the effective debug mode. With a_bUpdate true and no DebugMode from the file, it
        /// first reloads the level from the registry.
        /// </summary>
        public static int GetDebugMode(bool a_bUpdate)
        {
            // A non-zero DebugMode from the file takes priority, so the registry is not read at
            // all in that case.
            if (a_bUpdate && m_debugMode == 0)
            {
                try
                {
                    using RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\CALBEREL\XPhoneServer\Debug", false);
                    if (key != null)
                    {
                        object value = key.GetValue("Telephony");
                        if (value != null)
                        {
                            // Convert.ToInt32 accepts a DWORD or a numeric string. Other values
                            // throw, and the exception is swallowed below.
                            int debugModeRegistry = Convert.ToInt32(value);
                            // TelephonyDebug is notified only when the registry value actually
                            // changes, so repeated polling with the same value does nothing.
                            if (debugModeRegistry != m_debugModeRegistry)
                            {
                                m_debugModeRegistry = debugModeRegistry;
                                TelephonyDebug.Instance.Update();
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            return DebugMode;
        }
        /// <summary>
        /// The file's value wins when it is non-zero; otherwise the last value read from the
        /// registry applies. For example, file 0 and registry 3 give 3, while file 5 and registry 3
        /// give 5.
        /// </summary>
        public static int DebugMode => m_debugMode != 0 ? m_debugMode : m_debugModeRegistry;
        public static CallInfoFlags CallInfoServiceMask => (CallInfoFlags)m_nCallInfoServiceMask;
        public static CallTrackingFlags CallTracking => (CallTrackingFlags)m_nCallTracking;
        public static TimeSpan CallTrackingTimeout => m_spanCallTrackingTimeout;
        public static int PerformanceCounterMode => m_nPerformanceCounterMode;
        public static int ThreadWatchMode => m_nThreadWatchMode;
        public static TimeSpan ThreadWatchTime => m_spanThreadWatchTime;
        public static TimeSpan ThreadWatchTimeout1 => m_spanThreadWatchTimeout1;
        public static TimeSpan ThreadWatchTimeout2 => m_spanThreadWatchTimeout2;
        public static TimeSpan ThreadWatchTimeout3 => m_spanThreadWatchTimeout3;
        public static string ThreadWatchTimeout3Action => m_actionThreadWatchTimeout3;
        public static int DynamicLineOwnerMode => m_nDynamicLineOwnerMode;
        public static string ClientStringVersion => m_clientStringVersion;
        public static int CompatibilityFlags => m_compatibilityFlags;
        public static int TAPILinesMaxEnum => m_nTAPILinesMaxEnum;
        public static string TSPVirtualLineFormat => m_tspVirtualLineFormat;
        public static string FmcDisplayNameFormat => m_fmcDisplayNameFormat;
        public static TimeSpan AuthenticationStartTimeout => m_spanAuthenticationStartTimeout;
        public static TimeSpan AuthenticationFinishTimeout => m_spanAuthenticationFinishTimeout;
        public static TimeSpan CallInfoServiceGroupCallTime => m_spanCallInfoServiceGroupCallTime;
        public static TimeSpan CallInfoServiceAgentOriginatedTime => m_spanCallInfoServiceAgentOriginatedTime;
        public static TimeSpan JobQueueShutdownTime => m_spanJobQueueShutdownTime;
        public static TimeSpan Job2QueueShutdownTime => m_spanJob2QueueShutdownTime;
        public static int EnableFsGatewayPbxStunTurn => m_enableFsGatewayPbxStunTurn;
        public static (Regex, Regex, Regex, Regex, ATLogLevel)[] LogDataFilterCstaTel => m_logDataFilterCstaTel;
        public static TimeSpan FindRecentCallDelayTime => m_findRecentCallDelayTime;
        /// <summary>
        /// A stored 0, which is both the default and the value of an absent attribute, is reported
        /// as 1. Any other value is returned unchanged.
        /// </summary>
        public static int TeamPickupFlags => m_nTeamPickupFlags is 0 ? 1 : m_nTeamPickupFlags;
        public static int AgentONDServiceFlags => m_nAgentONDServiceFlags;
        public static TimeSpan SoftphoneAutoDeviceSelectionTimeout => m_SoftphoneAutoDeviceSelectionTimeout;

        /// <summary>
        /// Parses "count||p1||...||pcount||level" groups repeated after a leading count. Returns
        /// null for blank input, a count below 1, or any parse failure, and logs the failure.
        /// </summary>
        public static (Regex, Regex, Regex, Regex, ATLogLevel)[] ParseLogDataFilter(string a_filter)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(a_filter))
                    return null;
                // StringSplitOptions.None keeps empty tokens, so "||||" still counts as a pattern
                // position. An empty pattern compiles to a regex that matches anything.
                var a_filters = a_filter.Split(new[] { "||" }, StringSplitOptions.None);
                if (a_filters.Length < 1)
                    return null;
                var count = int.Parse(a_filters[0]);
                if (count < 1)
                    return null;
                var list = new List<(Regex, Regex, Regex, Regex, ATLogLevel)>();
                // Steps one group of count patterns plus a level at a time and stops when a whole
                // group no longer fits. A trailing incomplete group is ignored. With the default,
                // 16 tokens and count 4 give three entries, starting at tokens 1, 6 and 11.
                for (int i = 1; i + count < a_filters.Length; i += count + 1)
                {
                    // Room for exactly four patterns. A count above 4 overruns this array, so the
                    // exception path logs the filter and returns null.
                    var regexes = new Regex[4];
                    for (int j = 0; j < count; j++)
                        regexes[j] = new(a_filters[i + j]);
                    // The level token is cast to ATLogLevel without a range check. A non-numeric
                    // token throws and makes the whole filter null.
                    var logLevel = (ATLogLevel)int.Parse(a_filters[i + count]);
                    // Slots not filled because count is below 4 stay null and are replaced by the
                    // match-all pattern.
                    list.Add((regexes[0] ?? m_matchAll, regexes[1] ?? m_matchAll, regexes[2] ?? m_matchAll, regexes[3] ?? m_matchAll, logLevel));
                }
                return list.ToArray();
            }
            catch (Exception ex)
            {
                Log.Module.ERROR(() => $"Parsing filter failed: {a_filter}{Environment.NewLine}Exception: {ex}");
            }
            return null;
        }

        /// <summary>
        /// Both outputs are reset first, so every early return reports conferencing as disabled
        /// with an empty gateway GUID.
        /// </summary>
        public static void ReadConferenceData(ATGuid a_userGuid, out bool a_enabled, out ATGuid a_pbxGuid)
        {
            a_enabled = false;
            a_pbxGuid = ATGuid.EmptyGuid();

            // Get general settings template
            ATTSettingsGeneral settings = null;

            // Validate user GUID
            if (a_userGuid.IsEmptyGuid)
                return;
            // Exceptions from the template or settings lookups are not caught and reach the
            // caller.
            ATTemplate settingsTemplate = TemplateManager.GetTemplateOfCategory(a_userGuid, "Settings.ATTSettingsGeneral");
            if (settingsTemplate == null)
                return;
            // The settings are looked up by the template's GUID, not the user's GUID.
            settings = ATUserSettingsManager.Instance.Query<ATTSettingsGeneral>(settingsTemplate.Guid);
            if (settings == null)
                return;

            a_enabled = settings.ConferencingEnabled;
            a_pbxGuid = settings.ConferencingSIPGateway;
        }

        /// <summary>
        /// Opens a new reader on the loader's config file each time. The caller owns the returned
        /// reader and must close it. With a_name null the reader stops on &lt;telephony&gt;;
        /// otherwise it stops on that named child of &lt;telephony&gt;. Returns null, after closing
        /// its reader, when nothing matches or reading fails.
        /// </summary>
        private static XmlTextReader FindConfigNode(string a_name)
        {
            XmlTextReader config = null;
            try
            {
                // search config node
                config = new XmlTextReader(ATLoaderServices.ConfigFilePath);
                // A null resolver keeps the reader from fetching external DTDs or entities
                // referenced by the file.
                config.XmlResolver = null;
                while (config.Read())
                {
                    // Element names are compared in lower case, so <Configuration> and <TELEPHONY>
                    // match as well.
                    if (config.NodeType == XmlNodeType.Element && config.Depth == 0 && config.Name.ToLower() == "configuration")
                    {
                        while (config.Read() && config.Depth > 0)
                        {
                            if (config.NodeType == XmlNodeType.Element && config.Depth == 1 && config.Name.ToLower() == "telephony")
                            {
                                if (a_name == null)
                                    return config;
                                // Lowered once so that each depth-2 element name can be compared
                                // in lower case.
                                a_name = a_name.ToLower();

                                // Searches only the direct children of this <telephony> element.
                                // If none matches, the outer loop moves on and can find a later
                                // <telephony> element.
                                while (config.Read() && config.Depth > 1)
                                {
                                    if (config.NodeType == XmlNodeType.Element && config.Depth == 2 && config.Name.ToLower() == a_name)
                                    {
                                        return config;
                                    }
                                }
                            }
                        }
                    }
                }
                config.Close();
            }
            catch
            {
                if (config != null)
                    config.Close();
            }
            return null;
        }

        /// <summary>
        /// Moves the reader forward to the next element named a_name at exactly depth a_depht. It
        /// returns false, leaving the reader past the parent, once it reads a node shallower than
        /// a_depht. A null reader or a read error also gives false.
        /// </summary>
        private static bool FindNextChildNode(XmlTextReader a_config, int a_depht, string a_name)
        {
            if (a_config == null)
                return false;
            bool find = false;
            try
            {
                // The name is compared in lower case, the same way as in FindConfigNode.
                a_name = a_name.ToLower();
                // The depth check stops the scan at the end of the parent element, so siblings of
                // the parent are never matched.
                while (a_config.Read() && a_config.Depth >= a_depht)
                {
                    if (a_config.NodeType == XmlNodeType.Element && a_config.Depth == a_depht && a_config.Name.ToLower() == a_name)
                    {
                        find = true;
                        break;
                    }
                }
            }
            catch
            {
            }
            return find;
        }

        /// <summary>
        /// Looks up an attribute of the element the reader is on, matching the name without regard
        /// to case. Returns a_default when the attribute is absent, the reader is null, or reading
        /// fails. Afterwards the reader stays on an attribute; a later MoveToFirstAttribute or Read
        /// still works from there.
        /// </summary>
        private static string GetConfigString(XmlTextReader a_config, string a_name, string a_default)
        {
            a_name = a_name.ToLower();
            try
            {
                if (a_config != null && a_config.MoveToFirstAttribute())
                {
                    // Walks the attributes in document order and returns the first name that
                    // matches.
                    while (!a_config.EOF)
                    {
                        if (a_config.Name.ToLower() == a_name)
                            return a_config.Value;
                        if (!a_config.MoveToNextAttribute())
                            break;
                    }
                }
            }
            catch
            {
            }
            return a_default;
        }

        /// <summary>
        /// An absent or empty attribute gives a_default. Only strings that Convert.ToBoolean
        /// accepts, such as "true" or "False", are parsed; any other string also gives a_default.
        /// </summary>
        private static bool GetConfigBool(XmlTextReader a_config, string a_name, bool a_default)
        {
            try
            {
                // Passing "" as the fallback lets an absent attribute be told apart by its zero
                // length.
                string value = GetConfigString(a_config, a_name, "");
                if (value.Length > 0)
                    return Convert.ToBoolean(value);
            }
            catch
            {
            }
            return a_default;
        }

        /// <summary>
        /// Values starting with "0x" are read as hexadecimal, so "0x1F" gives 31 and "0xFFFFFFFF"
        /// gives -1. Anything else is parsed as decimal. Unparseable text falls back to a_default,
        /// because a failed hex parse falls through to Convert.ToInt32, which throws.
        /// </summary>
        private static int GetConfigInt(XmlTextReader a_config, string a_name, int a_default)
        {
            try
            {
                string value = GetConfigString(a_config, a_name, "");
                if (value.Length > 0)
                {
                    // The prefix check ignores case, so "0X10" also gives 16.
                    if (value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase) && int.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.CurrentCulture, out int intValue))
                        return intValue;
                    return Convert.ToInt32(value);
                }
            }
            catch
            {
            }
            return a_default;
        }

        /// <summary>
        /// Uses TimeSpan.Parse, so values take the form "hh:mm:ss" or "d.hh:mm:ss". For example,
        /// "00:00:30" gives 30 seconds, while a bare number such as "30" is read as 30 days. Text
        /// that cannot be parsed falls back to a_default.
        /// </summary>
        private static TimeSpan GetConfigTimeSpan(XmlTextReader a_config, string a_name, TimeSpan a_default)
        {
            try
            {
                string value = GetConfigString(a_config, a_name, "");
                if (value.Length > 0)
                {
                    return TimeSpan.Parse(value);
                }
            }
            catch
            {
            }
            return a_default;
        }
    }
}
