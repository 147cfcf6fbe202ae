/*
 * Runs the telephony module for the module loader: it performs the init, start and stop sequence,
 * reports the module state and holds the shared registries of PBX, client, virtual line and
 * user-service proxies that other module code looks up. InitInternal initialises the singleton
 * services and registers the remote interfaces. StartInternal starts the worker services and
 * queues a start job, while StopInternal shuts those services down, queues stop jobs and then
 * shuts the job queue down. Job queue hooks set INITED and subscribe to configuration changes when
 * the start job runs, unsubscribe when a stop job runs, and set STOPPED or ERROR once the queue
 * shutdown finishes. Configuration changes become queued jobs for PBXes, PBX lines and virtual
 * lines, or are handled directly for user changes, and SetState keeps a stopping module from being
 * moved back to a running state.
 */
using CALBEREL.Atlas;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Loader.Management;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Satellite.PackageUpdates;
using CALBEREL.Atlas.StunTurn;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Fmc;
using CALBEREL.Atlas.Telephony.PBX;
using CALBEREL.Atlas.Telephony.Satellite;
using CALBEREL.Atlas.Telephony.ScreenSharing;
using CALBEREL.Atlas.Telephony.WebRTC;
using CALBEREL.Atlas.UMS.Config.User;
using CALBEREL.Atlas.UserPresence;
using Unity;
using Unity.Injection;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// Module object for telephony: the loader calls the Init, Start and Stop overrides, while
    /// other module code reaches the proxy maps and lookup helpers through the internal members. It
    /// passes line, PBX and job work to singletons such as JobQueue and TelephonyConfigManager.
    /// </summary>
    public class TelephonyModuleInfo : ATModuleInfo
    {
        #region Variables
        /// <summary>
        /// Current module state as returned by StateInternal. It is normally written through
        /// SetState, but the catch blocks of StartInternal and StopInternal assign ERROR directly
        /// and so bypass SetState's STOPPING/STOPPED guard.
        /// </summary>
        private ATModuleState m_state;
        /// <summary>
        /// Exception behind an ERROR state; its message becomes the StateInfo text. It is cleared
        /// when the job queue reports a clean shutdown.
        /// </summary>
        private Exception m_stateError;

        private readonly AUPUserPresenceServices m_userPresence;
        /// <summary>
        /// Stays null until StartInternal builds it over the server object factory with well-known
        /// numbers enabled, so NumberTypeService returns null before the first start.
        /// </summary>
        private ATTService m_numberTypeService;
        /// <summary>
        /// Created in InitInternal, initialised and registered with the satellite manager in
        /// StartInternal, and de-initialised in StopInternal.
        /// </summary>
        private XccFirewallRuleProvider _xccFirewallRuleProvider;

        /// <summary>
        /// Heartbeat counter raised by KeepAlive. m_lastIsAlive holds the value seen at the last
        /// IsAlive check, so any difference between the two means at least one heartbeat arrived
        /// since then.
        /// </summary>
        private int m_lastKeepAlive;
        private int m_lastIsAlive;

        /// <summary>
        /// The one conference line currently known. AddConferenceLine sets it, and
        /// RemoveConferenceLine clears it only when it is passed this same instance.
        /// </summary>
        private LineProxy m_conferenceLine;

        /// <summary>
        /// Fixed object id for this module, returned by ObjectGuid and placed in the admin object
        /// state.
        /// </summary>
        private ATGuid m_guidModule = new ATGuid("32D8D1BF-1C54-4816-B549-365194D43C02");
        /// <summary>
        /// PBX proxies keyed by PBX guid. FindLine, FindStaticUserLines, GetFsSipPbx,
        /// GetFsInternalPbx and the state report find lines and special PBX objects here.
        /// </summary>
        private ATMapGuidToObject m_phoneCmdProxys;
        private ATMapGuidToObject m_telephonyClientProxys;
        /// <summary>
        /// Guids of active client proxies, kept in separate server-side and client-side sets. Only
        /// the client-side set feeds ActiveClientCount and the active-client performance counter.
        /// </summary>
        private ATGuidCollection m_activeTelephonyClientProxysSrv;
        private ATGuidCollection m_activeTelephonyClientProxysClt;
        /// <summary>
        /// Virtual line proxies keyed by virtual line guid, resolved by the FindVirtualLineProxys
        /// overloads.
        /// </summary>
        private ATMapGuidToObject m_virtualLineProxys;

        internal readonly LineAddressLookup LineAddressLookup = new LineAddressLookup();
        /// <summary>
        /// User-service proxies per user guid. Each list is replaced as a whole and never changed
        /// in place, so a list read from the dictionary can be enumerated while other threads add
        /// or remove proxies.
        /// </summary>
        private readonly ConcurrentDictionary<ATGuid, IReadOnlyList<TelephonyUserService>> m_userServiceProxys = new ConcurrentDictionary<ATGuid, IReadOnlyList<TelephonyUserService>>();

        /// <summary>
        /// The PBX proxies that last hosted the FsSip and FsInternal PBX objects. Each is only a
        /// hint and is checked against PhoneCmdProxys on every use.
        /// </summary>
        private PhoneCmdProxy m_cachedFsSipPbx;
        private PhoneCmdProxy m_cachedFsInternalPbx;

        /// <summary>
        /// Version of the assembly that holds this class, read once and shown in the extended state
        /// report.
        /// </summary>
        private static readonly Version m_version = Assembly.GetAssembly(typeof(TelephonyModuleInfo)).GetName().Version;

        public ATTService NumberTypeService
        {
            get { return m_numberTypeService; }
        }

        #endregion
        #region Constructor
        /// <summary>
        /// Creates the empty proxy registries and subscribes to the job queue's pre-execute and
        /// shutdown-finished events, which drive the INITED, STOPPED and ERROR transitions. It then
        /// hands this module to ConfigServices.
        /// </summary>
        public TelephonyModuleInfo()
        {
            m_phoneCmdProxys = new ATMapGuidToObject();
            m_telephonyClientProxys = new ATMapGuidToObject();
            m_virtualLineProxys = new ATMapGuidToObject();

            m_activeTelephonyClientProxysSrv = new ATGuidCollection();
            m_activeTelephonyClientProxysClt = new ATGuidCollection();

            m_userPresence = new AUPUserPresenceServices();

            JobQueue.Instance.OnPreExecuteJob += EvtOnPreExecuteJob;
            JobQueue.Instance.OnShutdownFinished += EvtOnShutdownFinished;
            ConfigServices.Init(this);
        }
        #endregion

        #region Internal propperties and methodes

        /// <summary>
        /// Heartbeat from the module's worker code. The interlocked increment keeps concurrent
        /// callers from losing a count.
        /// </summary>
        internal void KeepAlive()
        {
            Interlocked.Increment(ref m_lastKeepAlive);
        }

        /// <summary>
        /// Returns true when KeepAlive has been called since the previous check. The exchange
        /// stores the current heartbeat count and yields the old snapshot. With m_lastKeepAlive at
        /// 5 and m_lastIsAlive at 3, the call returns true and stores 5; a second call with no
        /// heartbeat in between compares 5 with 5 and returns false.
        /// </summary>
        public override bool IsAlive(int a_countdown)
        {
            int lastIsAlive = Interlocked.Exchange(ref m_lastIsAlive, m_lastKeepAlive);
            return (lastIsAlive != m_lastKeepAlive);
        }

        #region State Info
        /// <summary>
        /// Short state text: the job queue's state info, or a text built from the active client
        /// count when that info is empty.
        /// </summary>
        private string GetDefaultStateInfo()
        {
            var stateInfo = JobQueue.Instance.GetStateInfo(out _, false);
            if (stateInfo.Length == 0)
                stateInfo = ResX.Ids_State_Client1(ActiveClientCount);
            return stateInfo;
        }

        /// <summary>
        /// Builds the plain-text report used by GetStateInfoEx and by detailed admin queries. It
        /// holds module version, starts and run time, job queue and call tracking figures, the
        /// client count, event timings, one block per PBX and finally the lines that are out of
        /// service. An error while reading a PBX or a line only drops that entry, so one failing
        /// PBX never aborts the report.
        /// </summary>
        private string GetDefaultStateInfoEx()
        {
            StringBuilder sb = new StringBuilder(400);
            // A row of 80 asterisks that separates the PBX blocks.
            string strSep1 = new string('*', 80);
            string strIndent = "      ";
            string strNewLine = Environment.NewLine;

            //1.---------- Module State
            sb.Append(ResX.Ids_State_Module_Heading);
            sb.Append(strNewLine);
            sb.Append(ResX.Ids_State_Version(m_version, ATOMSC.CurrentVersion.Revision.Current));
            sb.Append(strNewLine);
            sb.Append(ResX.Ids_State_Starts(CountStart));
            sb.Append(strNewLine);
            sb.Append(ResX.Ids_State_StartTime(Services.FormatTime(TimeLastStart, true)));
            sb.Append(strNewLine);
            // Run time is measured from the last start to the current local time.
            sb.Append(ResX.Ids_State_RunTime(Services.FormatTimeSpan(DateTime.Now - TimeLastStart)));
            sb.Append(strNewLine);
            sb.Append(JobQueue.Instance.GetStateInfo(out _, true));
            sb.Append(strNewLine);
            sb.Append(ResX.Ids_State_Module(JobQueue.Instance.CountJobs, Services.FormatTimeSpanShort(JobQueue.Instance.MediumJobTime), Services.FormatTimeSpanShort(JobQueue.Instance.MaxJobTime)));
            sb.Append(strNewLine);
            // Total, valid and queued counts from the call tracking service; unlike the other
            // rows, this label is a fixed literal and not a resource string.
            sb.Append(string.Format("Call-Tracking (Summe/Aktiv/Warteschlange): {0} / {1} / {2}", CallTrackingService.Instance.Count, CallTrackingService.Instance.CountValid, CallTrackingService.Instance.CountQueued));
            sb.Append(strNewLine);
            sb.Append(ResX.Ids_State_ClientThreadPool(ClientThreadPool.Instance.AvailableThreads));

            //2.---------- Client State
            sb.Append(strNewLine + strNewLine);
            sb.Append(ResX.Ids_State_Client2(ActiveClientCount));

            //3.---------- Events
            sb.Append(strNewLine);
            sb.Append(ResX.Ids_State_Events_Heading);
            sb.Append(strNewLine);
            sb.Append(strIndent + ResX.Ids_State_Events1(Services.FormatTimeSpanShort(PhoneSnapShotEvent.MediumEventTime), Services.FormatTimeSpanShort(PhoneSnapShotEvent.MaxEventTime)));
            sb.Append(strNewLine);
            sb.Append(strIndent + ResX.Ids_State_Events2(Services.FormatTimeSpanShort(PhoneSnapShotEvent.MediumEventLoopTime), Services.FormatTimeSpanShort(PhoneSnapShotEvent.MaxEventLoopTime)));

            //4.---------- PBX State
            sb.Append(strNewLine + strNewLine);
            sb.Append(strSep1);
            sb.Append(strNewLine + strNewLine);

            // Gathers the out-of-service lines from every PBX while the PBX blocks are written, so
            // they can be listed together in a section after all PBXes.
            var listOutOfSevice = new ArrayList();
            try
            {
                // Iterates a deep copy of the PBX map, so PBXes added or removed meanwhile cannot
                // break the loop. The outer catch still guards against a failure while taking the
                // copy.
                foreach (PhoneCmdProxy pbx in PhoneCmdProxys.ValuesDeepCopy)
                {
                    try
                    {
                        PhoneCmdProxy.PBXLineInfo outInfo = null;
                        // outInfo is filled when the PBX has line information, and its
                        // out-of-service lines are kept even when no state object comes back.
                        ATTAdminObjectState objectState = pbx.GetObjectState(1, strNewLine, strIndent, ref outInfo);
                        if (outInfo != null)
                            listOutOfSevice.AddRange(outInfo.m_listLinesOutOfService);

                        // A PBX without a state object adds only its out-of-service lines and no
                        // block of its own.
                        if (objectState == null)
                            continue;
                        sb.Append(ResX.Ids_State_PBXHeading(objectState.Name));
                        sb.Append(strNewLine);
                        sb.Append(ResX.Ids_State_PBX(objectState.StateDescription));
                        sb.Append(strNewLine);
                        // Info gets its own line only when it is non-empty, while InfoDetails is
                        // appended in every case.
                        if (objectState.Info.Length > 0)
                        {
                            sb.Append(objectState.Info);
                            sb.Append(strNewLine);
                        }
                        sb.Append(objectState.InfoDetails);
                        sb.Append(strNewLine + strNewLine);
                        sb.Append(strSep1);
                        sb.Append(strNewLine + strNewLine);
                    }
                    catch
                    {
                        // ignore individual PBX information
                    }
                }
            }
            catch
            {
                // ignore all PBX informations
            }

            sb.Append(ResX.Ids_State_PBXLineHeading);
            sb.Append(strNewLine + strNewLine);
            try
            {
                for (var ix = 0; ix < listOutOfSevice.Count; ix++)
                {
                    try
                    {
                        var line = (LineProxy)listOutOfSevice[ix];
                        // Each entry is a LineProxy, written as config name, PBX name, line
                        // address and state flags in hex; flags of 26, for example, appear as 1a.
                        sb.Append(ResX.Ids_State_PBXLine1(((ATTConfigObjectSerial)line.Caps).Name, line.PBX.Name, line.Caps.LineAddress, ((int)line.StateFlags).ToString("x")));
                        sb.Append(strNewLine);
                        sb.Append(line.GetLastErrorText(strNewLine, strIndent));
                        sb.Append(strNewLine);
                    }
                    catch
                    {
                        // ignore individual line information
                    }
                }
            }
            catch
            {
                // ignore all line informations
            }
            return sb.ToString();
        }
        #endregion
        #region State Methodes

        /// <summary>
        /// Applies a state change unless the module is stopping or stopped. From STOPPING or
        /// STOPPED only STARTING, STOPPED and ERROR are accepted. An INITED set by a late Start job
        /// after StopInternal has set STOPPING is dropped, while the STOPPED from
        /// EvtOnShutdownFinished still goes through. In any other current state every value is
        /// accepted.
        /// </summary>
        internal void SetState(ATModuleState a_state)
        {
            // Previous state STOPPING/STOPPED normally
            // Do not leave STOPPING/STOPPED
            if (m_state == ATModuleState.STOPPING || m_state == ATModuleState.STOPPED)
            {
                switch (a_state)
                {
                    case ATModuleState.STARTING:
                    case ATModuleState.STOPPED:
                    case ATModuleState.ERROR:
                        break;
                    default:
                        return; // Do not overrule STOPPING- or STOPPED-
                }
            }

            m_state = a_state;
        }

        /// <summary>
        /// Admin view of the module: the loader state converted to the admin state code, the short
        /// StateInfo text, and the full report only when details are requested, since building that
        /// report walks every PBX and line.
        /// </summary>
        internal ATTAdminObjectState GetObjectState(bool a_details)
        {
            var state = Services.ConvertModuleState(State);
            string info = null;
            if (a_details)
                info = GetDefaultStateInfoEx();
            return new ATTAdminObjectState(ModuleName, ObjectGuid, ATTAdminObject.MODULE, (int)state, StateInfo, info);
        }

        #endregion

        #region internal Members

        internal ATGuid ObjectGuid
        {
            get { return m_guidModule; }
        }

        internal AUPUserPresenceServices UserPresence
        {
            get { return m_userPresence; }
        }
        #endregion

        #endregion

        #region Module Methodes
        #region Public overrides

        public override string ModuleId
        {
            get { return "Telephony"; }
        }

        public override string ModuleName
        {
            get { return ResX.Ids_ModuleDisplayName; }
        }

        public override int SetupIdCurrent
        {
            get { return 7; }
        }

        protected override ATModuleState StateInternal
        {
            get { return m_state; }
        }

        protected override string StateInfoInternal
        {
            get
            {
                // In ERROR the text is the stored exception's message, or an empty string when no
                // exception was kept. In any other state it is the short job-queue or client-count
                // text.
                if (m_state == ATModuleState.ERROR)
                {
                    Exception ex = m_stateError;
                    return ex?.Message ?? ""; // Telephony Service requires a non-null
                }
                else
                {
                    return GetDefaultStateInfo();
                }
            }
        }
        
        /// <summary>
        /// Returns true on every call, with the full report as plain text.
        /// </summary>
        public override bool GetStateInfoEx(out object a_data, out ATModuleStateInfoExFormat a_format)
        {      
            a_data = GetDefaultStateInfoEx();
            a_format = ATModuleStateInfoExFormat.FORMAT_PLAINTEXT;
            return true;
        }

        /// <summary>
        /// Initialize Telephony module successfully.
        /// </summary>
        /// <returns>INIT_OK if initialize Telephony module successfully, INIT_LATER if Telephony module planned to initialize successfully later, N_INIT_FAILED if initialize Telephony module failed.</returns>
        protected override ATModuleInitResult InitInternal()
        {
            // Check if STA
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                // An STA thread only produces a warning; initialisation carries on.
                Log.Module.LOG_ALERT(ATLogEventType.WARNING, "CALBEREL.Atlas.Telephony.TelephonyModuleInfo.InitInternal", "Thread has STA Apartment");
            }

            // Sets up in this sequence: assembly infos and security registration, then the config
            // manager, then each singleton receives this module through Init(this), then
            // performance counters and thread watch. The remote interfaces that expose these
            // singletons are registered after that.
            var assemblies = new Assembly[] { typeof(IntVirtualLineObject).Assembly };
            DistributeAssemblyInfos(assemblies);

            InitializeSecurity();

            // Start initializing module-instances
            TelephonyConfigManager.Instance.Init();

            TelephonySimple.Instance.Init(this);
            TelephonyAdmin.Instance.Init(this);
            TelephonyService.Instance.Init(this);
            LicenseManager.Instance.Init(this);
            TelephonyDebug.Instance.Init(this);
            JournalSyncService.Instance.Init(this);
            CallTrackingService.Instance.Init(this);
            ModuleService.Instance.Init(this);
            WebRTCModule.Instance.Init(this);

            PerformanceCounterServices.Instance.Init(ConfigServices.PerformanceCounterMode);
            ThreadWatch.Instance.Init(this);

            // Register remote classes
            ATObjectFactory.Instance.ServerObjectConfiguration.RegisterInstance<ITelephonyAdmin>(TelephonyAdmin.Instance);
            // Each interface is registered in both the server and the client object configuration.
            // Singletons are registered as instances. Per-request types are registered as types
            // with an InjectionProperty, so the container sets their Root property to this module
            // whenever it creates one.
            ATObjectFactory.Instance.ClientObjectConfiguration.RegisterInstance<ITelephonyAdmin>(TelephonyAdmin.Instance);
            ATObjectFactory.Instance.ServerObjectConfiguration.RegisterInstance<ITelephonyService>(TelephonyService.Instance);
            ATObjectFactory.Instance.ClientObjectConfiguration.RegisterInstance<ITelephonyService>(TelephonyService.Instance);
            ATObjectFactory.Instance.ServerObjectConfiguration.RegisterType<ITelephonyUserService, TelephonyUserService>(new InjectionProperty("Root", this));
            ATObjectFactory.Instance.ClientObjectConfiguration.RegisterType<ITelephonyUserService, TelephonyUserService>(new InjectionProperty("Root", this));
            ATObjectFactory.Instance.ServerObjectConfiguration.RegisterType<ITelephonyRemote, TelephonyRemoteProxy>(new InjectionProperty("Root", this));
            ATObjectFactory.Instance.ClientObjectConfiguration.RegisterType<ITelephonyRemote, TelephonyRemoteProxy>(new InjectionProperty("Root", this));
            ATObjectFactory.Instance.ServerObjectConfiguration.RegisterType<ITelephonySimple, TelephonySimpleProxy>(new InjectionProperty("Root", this));
            ATObjectFactory.Instance.ClientObjectConfiguration.RegisterType<ITelephonySimple, TelephonySimpleProxy>(new InjectionProperty("Root", this));

            // Register telephony debugging interface
            ATObjectFactory.Instance.ServerObjectConfiguration.RegisterInstance<Debugging.ITelephonyDebug>(TelephonyDebug.Instance);
            // The debug interface is always offered on the server side, but on the client side
            // only when the configured debug mode is above zero.
            if (ConfigServices.GetDebugMode(true) > 0)
            {
                ATObjectFactory.Instance.ClientObjectConfiguration.RegisterInstance<Debugging.ITelephonyDebug>(TelephonyDebug.Instance);
            }

            // Register client interface
            ATObjectFactory.Instance.ServerObjectConfiguration.RegisterType<ITelephonyClient, TelephonyClientProxy>(new InjectionProperty("Root", this));
            ATObjectFactory.Instance.ClientObjectConfiguration.RegisterType<ITelephonyClient, TelephonyClientProxy>(new InjectionProperty("Root", this));

            // Registration of ModuleServices
            ATObjectFactory.Instance.ServerObjectConfiguration.RegisterInstance<IATTModuleService>(ModuleService.Instance);

            // Registration of WebRTCServices
            ATObjectFactory.Instance.ServerObjectConfiguration.RegisterType<ITelephonyWebRTCService, WebRTCService>(new InjectionProperty("Root", this));
            // The module service above is registered on the server side only, whereas the WebRTC
            // and screen sharing services are registered on both sides.
            ATObjectFactory.Instance.ClientObjectConfiguration.RegisterType<ITelephonyWebRTCService, WebRTCService>(new InjectionProperty("Root", this));

            // Registration of ScreenSharingService
            ATObjectFactory.Instance.ServerObjectConfiguration.RegisterType<ITelephonyScreenSharingService, ScreenSharingService>(new InjectionProperty("Root", this));
            ATObjectFactory.Instance.ClientObjectConfiguration.RegisterType<ITelephonyScreenSharingService, ScreenSharingService>(new InjectionProperty("Root", this));

            // Register config type or module as option for l'User-Type
            ConfigServices.UserManager.AddUserManagerEvents(ModuleId, null);

            // Register Satellite Agent monitoring and FW rule mechanism
            var telephonyBrokerLogger = new XccFirewallRuleInfoProvider(Log.Config, TelephonyConfigManager.Instance, ATStunTurnSettingsManager.Instance);
            // The info provider is passed into the rule provider, which gets the same config and
            // STUN/TURN managers plus the satellite manager. Here it is only built; its Init and
            // its registration with the satellite manager wait until StartInternal.
            _xccFirewallRuleProvider = new XccFirewallRuleProvider(Log.Config, TelephonyConfigManager.Instance, ATStunTurnSettingsManager.Instance, ConfigServices.SatelliteManager, telephonyBrokerLogger);
            
            // Every path that reaches this point returns INIT_OK; failures surface as exceptions
            // thrown by the calls above.
            return (ATModuleInitResult.INIT_OK);
        }

        /// <summary>
        /// Run Telephony Module process.
        /// </summary>
        protected override void StartInternal()
        {
            // Starts services in this order: config, the client thread pool and the job queue
            // first, then the event, name search, call info, user data and screen sharing
            // services. Any exception in this block, including a refused start job, logs an alert,
            // shuts those services down in reverse order and leaves the module in ERROR with the
            // exception kept for StateInfo.
            try
            {
                // Check if STA
                if (Thread.CurrentThread.GetApartmentState() != ApartmentState.MTA)
                {
                    // A caller that is not on an MTA thread is only logged, and the start
                    // continues.
                    Log.Module.WARNING(() => $"Calling thread has ApartmentState={Thread.CurrentThread.GetApartmentState()}");
                }

                // Prepare for start
                SetState(ATModuleState.STARTING);

                // Application config
                ConfigServices.ConfigTSP();

                // Reset event handling
                PhoneSnapShotEvent.ResetEventTicks();

                PerformanceCounterServices.Instance.Reset();

                TelephonyConfigManager.Instance.Start();

                // Start threads
                ClientThreadPool.Instance.Start(this);

                JobQueue.Instance.Start(this);
                AuxSrvEvents.Instance.Start(this);
                NameSearch.Instance.Start(this);
                CallInfoService.Instance.Start(this);
                UserDataService.Instance.Start(this);
                ScreenSharingModule.Instance.Start();

                _xccFirewallRuleProvider.Init();
                ConfigServices.SatelliteManager.RegisterFirewallRuleProvider(SatelliteComponentType.Xcc, _xccFirewallRuleProvider);
                
                // A new number type service is built over the server objects on each start.
                m_numberTypeService = new ATTService(ATObjectFactory.Instance.ServerObjects);
                m_numberTypeService.EnableWellknownNumbers = true;

                // Resets the heartbeat snapshot, so the first IsAlive after the start returns
                // false unless a KeepAlive arrives in between. Heartbeats counted before the start
                // cannot make the module look alive.
                Interlocked.Exchange(ref m_lastIsAlive, m_lastKeepAlive);

                var job_start = new Job_Start();
                // The Start job is what moves the state to INITED and subscribes to config events,
                // through EvtOnPreExecuteJob. If the queue refuses the job the module could never
                // get there, so the start is failed.
                if (JobQueue.Instance.AddJob(job_start) == false)
                {
                    // No chances to do anything else
                    throw new ATTSrvException(ResX.Ids_Ex_ThreadAbortObj);
                }
            }
            catch (Exception ex)
            {
                Log.Module.LOG_ALERT("CALBEREL.Atlas.Telephony.TelephonyModuleInfo.Start", ex);

                // Shuts down in the reverse of the start order. The job queue is shut down with
                // both flags true here, unlike the normal stop path.
                ScreenSharingModule.Instance.Shutdown();
                UserDataService.Instance.Shutdown();
                CallInfoService.Instance.Shutdown();
                NameSearch.Instance.Shutdown();
                AuxSrvEvents.Instance.Shutdown();
                JobQueue.Instance.Shutdown(true, true);
                ClientThreadPool.Instance.Shutdown();

                m_stateError = ex;
                m_state = ATModuleState.ERROR;
            }
        }

        /// <summary>
        /// Stop Telephony Module process.
        /// </summary>
        protected override void StopInternal()
        {
            // Stops in a set order. STOPPING comes first, so SetState ignores an INITED from a job
            // that is still queued. The firewall provider and the auxiliary services follow, then
            // the Stop and TelephonySimpleShutdown jobs are queued before the job queue is shut
            // down. Finally config and license state are reset and the configuration is saved and
            // stopped. An exception sets ERROR directly.
            try
            {
                // Check if STA
                if (Thread.CurrentThread.GetApartmentState() != ApartmentState.MTA)
                {
                    Log.Module.WARNING(() => $"Calling thread has ApartmentState={Thread.CurrentThread.GetApartmentState()}");
                }

                // Prepare for stop
                SetState(ATModuleState.STOPPING);

                // Null-conditional because the provider is created only at the end of
                // InitInternal.
                _xccFirewallRuleProvider?.DeInit();
                
                ScreenSharingModule.Instance.Shutdown();
                UserDataService.Instance.Shutdown();
                CallInfoService.Instance.Shutdown();
                NameSearch.Instance.Shutdown();
                AuxSrvEvents.Instance.Shutdown();
                TelephonyDebug.Instance.Shutdown();

                // The same snapshot reset as in StartInternal, so IsAlive reflects only heartbeats
                // after the stop request.
                Interlocked.Exchange(ref m_lastIsAlive, m_lastKeepAlive);

                // The pre-execute hook unregisters the config events when either of these two
                // queued jobs runs, so no further config-change jobs are raised from then on.
                var job = new Job_Stop(null);
                JobQueue.Instance.AddJob(job);
                
                // Wait until all remaining ControllingClients have called ScOnLeave
                JobQueue.Instance.AddJob(new Job_TelephonySimpleShutdown());
                
                // When the queue has finished shutting down, its OnShutdownFinished event sets
                // STOPPED or ERROR through EvtOnShutdownFinished.
                JobQueue.Instance.Shutdown(false, true);

                ConfigServices.Reset();
                LicenseManager.Instance.Reset();

                // The configuration is saved before the config manager is stopped.
                TelephonyConfigManager.Instance.SaveAll();
                TelephonyConfigManager.Instance.Stop();
            }
            catch (Exception ex)
            {
                Log.Module.Fail("CALBEREL.Atlas.Telephony.TelephonyModuleInfo.Stop", ex);
                m_stateError = ex;
                m_state = ATModuleState.ERROR;
            }
        }

        /// <summary>
        /// Maps a few fixed names to shared objects for remote callers; any other name yields null.
        /// Both outcomes are logged at debug level. For JournalSyncService a proxy is returned, not
        /// the singleton itself.
        /// </summary>
        protected override object GetObjectInternal(string a_objectname)
        {
            object obj = null;
            switch (a_objectname)
            {
                case "TelephonyConfigManager":
                    obj = TelephonyConfigManager.Instance;
                    break;

                case nameof(JournalSyncService):
                    obj = JournalSyncService.Instance.GetProxy();
                    break;

                case nameof (UserManagerEvents):
                    obj = UserManagerEvents.Instance;
                    break;

                case nameof(EdgeServerService):
                    obj = EdgeServerService.Instance;
                    break;
            }

            if (obj != null)
            {
                Log.Module.LOG_DEBUG("CALBEREL.Atlas.Telephony.TelephonyModuleInfo.GetObject", "request for remoting object '{0}' succeeded", a_objectname);
            }
            else
            {
                Log.Module.LOG_DEBUG("CALBEREL.Atlas.Telephony.TelephonyModuleInfo.GetObject", "request for remoting object '{0}' failed", a_objectname);
            }
            return obj;
        }
        #endregion
        #region internal static Line handling
        internal LineProxy ConferenceLine
        {
            get { return m_conferenceLine; }
        }

        /// <summary>
        /// Only lines flagged as conference lines are stored; null and other lines are ignored. A
        /// new conference line replaces the previous one.
        /// </summary>
        internal void AddConferenceLine(LineProxy a_line)
        {
            if (a_line != null)
            {
                if (a_line.IsConferenceLine)
                    m_conferenceLine = a_line;
            }
        }

        /// <summary>
        /// Clears the stored line only if it is still this exact instance. Because of the
        /// compare-exchange, if line B was added after line A, removing A leaves B in place.
        /// </summary>
        internal void RemoveConferenceLine(LineProxy a_line)
        {
            if (a_line != null)
            {
                if (a_line.IsConferenceLine)
                    Interlocked.CompareExchange(ref m_conferenceLine, null, a_line);
            }
        }
        #endregion
        #region internal IPhoneCmd handling

        internal ATMapGuidToObject PhoneCmdProxys
        {
            get { return m_phoneCmdProxys; }
        }

        /// <summary>
        /// Returns null for a null serial. Otherwise it searches by line guid within the line's own
        /// PBX.
        /// </summary>
        internal LineProxy FindLine(ATTPBXLineObjectSerial a_line)
        {
            if (a_line == null) return null;
            return FindLine(a_line.Guid, a_line.PBXGuid);
        }


        /// <summary>
        /// With a non-empty PBX guid only that PBX is searched, and an unknown PBX gives null.
        /// Without one, every PBX is searched in map order and the first match wins. This search
        /// runs over the live map, so a concurrent change can throw; that exception is swallowed
        /// and null is returned, just as for no match.
        /// </summary>
        internal LineProxy FindLine(ATGuid a_guidPBXLine, ATGuid? a_guidPBX = default)
        {
            try
            {
                if (a_guidPBX != null && !a_guidPBX.Value.IsEmptyGuid)
                {
                    var pbx = (PhoneCmdProxy)m_phoneCmdProxys[a_guidPBX.Value];
                    return pbx?.FindLine(a_guidPBXLine);
                }

                foreach (PhoneCmdProxy pbx in m_phoneCmdProxys)
                {
                    LineProxy line = pbx.FindLine(a_guidPBXLine);
                    if (line != null)
                        return line;
                }
            }
            catch
            {
                // loop may be interrupted by change
            }
            return null;
        }

        /// <summary>
        /// Find the user's main/master user virtual line.
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <param name="a_lineTypes">If non-null, lets it match with any of the given line types.</param>
        /// <returns></returns>
        internal VirtualLineProxy FindUserMainVL(ATGuid a_guidUser, params enumVirtualLineType[] a_lineTypes)
        {
            // Gets the user's lines recursively, ordered by child index, and returns the first
            // parent-user line of a wanted type. A null type list accepts any type.
            var vlGuids = TelephonyConfigManager.Instance.VirtualLineManager.ACSys_FindLinesByParent(a_guidUser, true, true);

            foreach (VirtualLineProxy vl in FindVirtualLineProxys(vlGuids)) 
            {
                if (vl.ParentUser)
                {
                    if (a_lineTypes == null || a_lineTypes.Contains(vl.VirtualLineType))
                        return vl;
                }
            }

            return null;
        }

        /// <summary>
        /// Find a line connection of the user's main/master user virtual line for a line connection
        /// of any PBX system.
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <returns></returns>
        internal LineConnection FindUserMainLC(ATGuid a_guidUser)
        {
            // This query returns the main line first.
            var vlGuids = TelephonyConfigManager.Instance.VirtualLineManager.ACSys_FindLinesByParent(a_guidUser, recursive: true, orderByChildIndex: true);

            // Only the first line in child-index order is checked. If it is not a parent-user line
            // at child index 0, the result is null even when later lines would qualify.
            if (vlGuids.Count > 0)
            {
                var vLine = (VirtualLineProxy)VirtualLineProxys[vlGuids[0]];
                if (vLine != null && vLine.ParentUser && vLine.ChildIndex == 0)
                {
                    return vLine.FindPrimaryLC();
                }
            }

            return null;
        }

        /// <summary>
        /// Find a line connection of the user's main/master user virtual line for a line connection
        /// of the PBX system specific for the line referenced.
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <param name="a_system"></param>
        /// <returns></returns>
        internal LineConnection FindUserLC(ATGuid a_guidUser, ATTPBXSystem a_system)
        {
            // Uses the recursive lookup without the child-index ordering argument. Returns the
            // first parent-user line that has a primary line connection on the requested PBX
            // system.
            var vlGuids = TelephonyConfigManager.Instance.VirtualLineManager.ACSys_FindLinesByParent(a_guidUser, true);

            foreach (VirtualLineProxy vl in FindVirtualLineProxys(vlGuids))
            {
                if (vl.ParentUser)
                {
                    LineConnection lc = vl.FindPrimaryLC(a_system);
                    if (lc != null)
                        return lc;
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieve a list of all line connections that are displayed on a client.
        /// return individually last resort only!
        ///
        /// error: null
        /// </summary>
        /// <param name="a_guidUser"></param>
        /// <param name="a_forceOneUser"></param>
        /// <returns></returns>
        internal List<LineConnection> FindStaticUserLines(ATGuid? a_guidUser = default, bool a_forceOneUser = false)
        {
            // Each PBX appends its lines to this shared list. A null from any PBX ends the whole
            // query with null, whereas an exception during the loop is swallowed and the lines
            // collected so far are returned.
            var listLines = new List<LineConnection>();
            try
            {
                foreach (PhoneCmdProxy pbx in PhoneCmdProxys.ValuesDeepCopy)
                {
                    if (pbx.FindStaticUserLines(a_guidUser, listLines, a_forceOneUser) == null)
                        return null;
                }
            }
            catch
            {
                // loop may be interrupted by change
            }
            return listLines;
        }
        #endregion
        #region internal TelephonyClient handling

        internal ATMapGuidToObject TelephonyClientProxys
        {
            get { return m_telephonyClientProxys; }
        }

        /// <summary>
        /// Adds the guid to the client-side or server-side set only once; repeated adds are
        /// ignored. Only client-side changes update the active-client performance counter, and
        /// exceptions are swallowed.
        /// </summary>
        internal void AddTelephonyClientProxy(ATGuid a_guid, bool a_bClt)
        {
            try
            {
                if (a_bClt)
                {
                    if (!m_activeTelephonyClientProxysClt.Contains(a_guid))
                    {
                        m_activeTelephonyClientProxysClt.Add(a_guid);
                        PerformanceCounterServices.Instance.SetActiveClients(m_activeTelephonyClientProxysClt.Count);
                    }
                }
                else
                {
                    if (!m_activeTelephonyClientProxysSrv.Contains(a_guid))
                    {
                        m_activeTelephonyClientProxysSrv.Add(a_guid);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Counts client-side proxies only; -1 means reading the count threw.
        /// </summary>
        internal int ActiveClientCount
        {
            get
            {
                try
                {
                    return m_activeTelephonyClientProxysClt.Count;
                }
                catch
                {
                }
                return -1;
            }
        }

        /// <summary>
        /// Mirror of AddTelephonyClientProxy. The performance counter is refreshed after each
        /// client-side removal, even when the guid was not in the set.
        /// </summary>
        internal void RemoveTelephonyClientProxy(ATGuid a_guid, bool a_bClt)
        {
            try
            {
                if (a_bClt)
                {
                    m_activeTelephonyClientProxysClt.Remove(a_guid);
                    PerformanceCounterServices.Instance.SetActiveClients(m_activeTelephonyClientProxysClt.Count);
                }
                else
                {
                    m_activeTelephonyClientProxysSrv.Remove(a_guid);
                }
            }
            catch
            {
            }
        }

        #endregion
        #region internal VirtualLine handling
        internal ATMapGuidToObject VirtualLineProxys
        {
            get { return m_virtualLineProxys; }
        }
        /// <summary>
        /// Shared empty result, so lookups that find nothing allocate no list.
        /// </summary>
        private static readonly IReadOnlyList<VirtualLineProxy> m_emptyVL = new List<VirtualLineProxy>().AsReadOnly();

        /// <summary>
        /// Maps guids to known proxies in input order and skips guids that have no proxy. A null
        /// collection gives null and no hits give the shared empty list. The Lazy delays creating
        /// the list until the first hit.
        /// </summary>
        internal IReadOnlyList<VirtualLineProxy> FindVirtualLineProxys(ATGuidCollection a_virtualLineGuids)
        {
            if (a_virtualLineGuids == null)
                return null;

            var list = new Lazy<List<VirtualLineProxy>>();
            foreach (ATGuid guidVirtualLine in a_virtualLineGuids)
            {
                var vLine = (VirtualLineProxy)m_virtualLineProxys[guidVirtualLine];
                if (vLine != null)
                    list.Value.Add(vLine);
            }

            return list.IsValueCreated ? list.Value.AsReadOnly() : m_emptyVL;
        }

        /// <summary>
        /// Works the same as the ATGuidCollection overload, but for any guid sequence.
        /// </summary>
        internal IReadOnlyList<VirtualLineProxy> FindVirtualLineProxys(IEnumerable<ATGuid> a_virtualLineGuids)
        {
            if (a_virtualLineGuids == null)
                return null;

            var list = new Lazy<List<VirtualLineProxy>>();
            foreach (ATGuid guidVirtualLine in a_virtualLineGuids)
            {
                var vLine = (VirtualLineProxy)m_virtualLineProxys[guidVirtualLine];
                if (vLine != null)
                    list.Value.Add(vLine);
            }

            return list.IsValueCreated ? list.Value.AsReadOnly() : m_emptyVL;
        }

        /// <summary>
        /// Returns the virtual lines whose primary line is the given PBX line, filtered by type; a
        /// null or empty type list keeps every type. For example, with a STATIC and an FMC line on
        /// the PBX line and only FMC requested, just the FMC line comes back.
        /// </summary>
        internal IReadOnlyList<VirtualLineProxy> FindVirtualLineProxys(ATGuid a_guidPBXLine, params enumVirtualLineType[] a_lineTypes)
        {
            var list = new Lazy<List<VirtualLineProxy>>();

            // This will block until refreshed virtual lines are present
            var vLGuids = TelephonyConfigManager.Instance.VirtualLineManager.ACSys_FindLinesByPrimaryLine(a_guidPBXLine);
            foreach (ATGuid guidVirtualLine in vLGuids)
            {
                var vLine = (VirtualLineProxy)m_virtualLineProxys[guidVirtualLine];
                if (vLine != null)
                {
                    if (a_lineTypes == null || a_lineTypes.Length == 0 || a_lineTypes.Contains(vLine.VirtualLineType))
                        list.Value.Add(vLine);
                }
            }

            return list.IsValueCreated ? list.Value.AsReadOnly() : m_emptyVL;
        }

        /// <summary>
        /// Returns the one STATIC or FMC virtual line on the PBX line that passes the type filter,
        /// where a null or empty filter accepts both types. If two lines pass the filter the result
        /// is null, so a caller gets a line only when the match is unambiguous.
        /// </summary>
        internal VirtualLineProxy FindStaticVirtualLineProxy(ATGuid a_guidPBXLine, params enumVirtualLineType[] a_lineTypes)
        {
            VirtualLineProxy foundLps = null;

            List<VirtualLineProxy> vlLines = FindVirtualLineProxys(TelephonyConfigManager.Instance.VirtualLineManager.ACSys_FindLinesByPrimaryLine(a_guidPBXLine))
                                            .Where(t => t.VirtualLineType == enumVirtualLineType.STATIC || t.VirtualLineType == enumVirtualLineType.FMC).ToList();

            foreach (VirtualLineProxy vl in vlLines)
            {
                if (a_lineTypes == null || a_lineTypes.Length == 0 || a_lineTypes.Contains(vl.VirtualLineType))
                {
                    if (foundLps != null)
                        return null;
                    foundLps = vl;
                }
            }

            return foundLps;
        }

        /// <summary>
        /// True when the PBX line has exactly one FMC virtual line and that line's parent user also
        /// has a line connection on the CONFERENCE system.
        /// </summary>
        internal bool FmcUserHasConferenceLine(ATGuid a_guidPbxLine)
        {
            var vl = FindStaticVirtualLineProxy(a_guidPbxLine, enumVirtualLineType.FMC);
            if (vl == null)
                return false;

            var lc = FindUserLC(vl.ParentGuid, ATTPBXSystem.CONFERENCE);
            return lc != null;
        }
        #endregion
        #region internal UserService handling
        /// <summary>
        /// Adds the proxy to its user's list. The update delegate builds a new list instead of
        /// changing the stored one, and returns the stored list unchanged when the proxy is already
        /// in it, so the list never holds duplicates. ConcurrentDictionary may run the delegate
        /// more than once under contention, and because the delegate has no side effects a repeated
        /// run is harmless.
        /// </summary>
        internal void AddUserServiceProxy(TelephonyUserService a_proxy)
        {
            m_userServiceProxys.AddOrUpdate(a_proxy.UserGuid, g => new List<TelephonyUserService> { a_proxy }, (g, v) =>
            {
                if (v.Contains(a_proxy))
                    return v;
                var l = new List<TelephonyUserService>(v);
                l.Add(a_proxy);
                return l;
            });
        }

        /// <summary>
        /// Removes the proxy by storing a copy of the list without it. An unknown user gets an
        /// empty list entry instead of no entry, and entries are never deleted, so a user keeps an
        /// empty list after the last proxy is removed.
        /// </summary>
        internal void RemoveUserServiceProxy(TelephonyUserService a_proxy)
        {
            m_userServiceProxys.AddOrUpdate(a_proxy.UserGuid, g => new List<TelephonyUserService>(), (g, v) =>
            {
                if (!v.Contains(a_proxy))
                    return v;
                var l = new List<TelephonyUserService>(v);
                if (!l.Remove(a_proxy))
                    return v;
                return l;
            });
        }
        #endregion
        #region internal Security handling
        /// <summary>
        /// Initializing security manager.
        /// </summary>
        internal void InitializeSecurity()
        {
            // Registers the module assemblies and the virtual line assemblies with the security
            // manager and marks VirtualLineProxy as a secured class. InitInternal calls it before
            // any singleton is initialised.
            var manager = Security.ATSecurityManager.Instance;
            manager.RegisterAssembly();
            manager.RegisterAssembly(typeof(VirtualLineObject).Assembly);
            manager.RegisterAssembly(typeof(IntVirtualLineObject).Assembly);
            manager.RegisterSecuredClass(typeof(VirtualLineProxy));
        }
        #endregion

        #region Internal Line Handling

        /// <summary>
        /// Returns a provider tag for a PBX line. If the line is open and its PBX driver exposes a
        /// non-empty LineClass property for it, that string is returned. Otherwise, or if reading
        /// it throws, the tag comes from the system of the line's PBX; the CONFERENCE system, for
        /// example, gives fs;conference. A system without a tag, or an unlisted type under the
        /// type-dependent system, gives null.
        /// </summary>
        internal string GetLineProvider(ATTPBXLineObjectSerial a_pbxLine, LineProxy a_line = null)
        {
            if (a_pbxLine == null)
                return null;

            try
            {
                // Uses the given line proxy when one is passed, and otherwise looks the line up by
                // the serial's line and PBX guids.
                var line = a_line ?? FindLine(a_pbxLine);
                if (line?.IsOpen == true)
                {
                    if (line.PBX.IsLineOpen(line.LineID) && line.PBX.PhoneCmd != null)
                    {
                        var obj = line.PBX.PhoneCmd.Lines[line.LineID];
                        if (obj != null)
                        {
                            IProperty prop = obj["LineClass"];
                            if (prop != null)
                            {
                                // get the LineClass string from the driver - this overrules everything else...
                                string providerName = prop.Value as string;
                                if (!string.IsNullOrEmpty(providerName))
                                {
                                    return providerName;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // But now correcting the type based on the PBX itself, if operational
            }

            switch (TelephonyConfigManager.Instance.PBXManager.ACSys_GetPBXSystem(a_pbxLine.PBXGuid))
            {
                case ATTPBXSystem.ALTECSTA:
                    return "csta";
                case ATTPBXSystem.MXP:
                    return "mxp";
                case ATTPBXSystem.TAPI:
                    return "tapi";
                case ATTPBXSystem.CONFERENCE:
                    return "fs;" + "conference";
                case ATTPBXSystem.FMC:
                    return "fs;" + "fmc";
                case ATTPBXSystem.BROADSOFT:
                    // For this system the tag depends on the PBX type; any other type falls
                    // through to the null return below.
                    switch (TelephonyConfigManager.Instance.PBXManager.ACSys_GetType(a_pbxLine.PBXGuid))
                    {
                        case ATTPBXType.BS_DLAN: return "bs;dlan";
                        case ATTPBXType.BS_CLOUD: return "bs;cloud";
                        case ATTPBXType.BS_WORKS: return "bs;works";
                    }
                    break;
                case ATTPBXSystem.INTERNAL:

                    return "in";
                default:
                    break;
            }

            return null;
        }

        #endregion

        #endregion
        #region Event handling
        /// <summary>
        /// Runs before each job the queue executes and returns true for every job. A Start job
        /// moves the state to INITED and subscribes to config changes; Stop and
        /// TelephonySimpleShutdown jobs unsubscribe them.
        /// </summary>
        private bool EvtOnPreExecuteJob(Job a_job)
        {
            switch (a_job.ID)
            {
                case JobID.Start:
                    SetState(ATModuleState.INITED);
                    InitConfigEvents();
                    break;
                case JobID.Stop:
                case JobID.TelephonySimpleShutdown:
                    DeinitConfigEvents();
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Called when the job queue finishes shutting down. A clean shutdown clears the stored
        /// error and sets STOPPED; a failure keeps the exception and sets ERROR. SetState accepts
        /// both even while the module is STOPPING.
        /// </summary>
        private void EvtOnShutdownFinished(Exception a_ex)
        {
            if (a_ex == null)
            {
                m_stateError = null;
                SetState(ATModuleState.STOPPED);
            }
            else
            {
                m_stateError = a_ex;
                SetState(ATModuleState.ERROR);
            }
        }

        /// <summary>
        /// Subscribes one handler to dial parameter, PBX, PBX line, virtual line and user changes,
        /// passing an extra true argument for users. It then lets the admin and service singletons
        /// register their own handlers and listens for STUN/TURN setting changes.
        /// DeinitConfigEvents undoes each of these steps.
        /// </summary>
        private void InitConfigEvents()
        {
            ((IntConfigManager)TelephonyConfigManager.Instance).RegisterEvent(ATTConfigObject.DIAL_PARAM, EvtOnConfigChange);
            ((IntConfigManager)TelephonyConfigManager.Instance).RegisterEvent(ATTConfigObject.PBX, EvtOnConfigChange);
            ((IntConfigManager)TelephonyConfigManager.Instance).RegisterEvent(ATTConfigObject.PBX_LINE, EvtOnConfigChange);
            ((IntConfigManager)TelephonyConfigManager.Instance).RegisterEvent(ATTConfigObject.VIRTUAL_LINE, EvtOnConfigChange);
            ((IntConfigManager)TelephonyConfigManager.Instance).RegisterEvent(ATTConfigObject.USER, EvtOnConfigChange, true);
            TelephonyAdmin.Instance.InitConfigEvent();
            TelephonyService.Instance.InitConfigEvent();

            ATStunTurnSettingsManager.Instance.OnChanged += EvtOnStunTurnChanged;
        }

        private void DeinitConfigEvents()
        {
            ((IntConfigManager)TelephonyConfigManager.Instance).UnregisterEvent(ATTConfigObject.DIAL_PARAM, EvtOnConfigChange);
            ((IntConfigManager)TelephonyConfigManager.Instance).UnregisterEvent(ATTConfigObject.PBX, EvtOnConfigChange);
            ((IntConfigManager)TelephonyConfigManager.Instance).UnregisterEvent(ATTConfigObject.PBX_LINE, EvtOnConfigChange);
            ((IntConfigManager)TelephonyConfigManager.Instance).UnregisterEvent(ATTConfigObject.VIRTUAL_LINE, EvtOnConfigChange);
            ((IntConfigManager)TelephonyConfigManager.Instance).UnregisterEvent(ATTConfigObject.USER, EvtOnConfigChange);

            TelephonyAdmin.Instance.DeinitConfigEvent();
            TelephonyService.Instance.DeinitConfigEvent();

            ATStunTurnSettingsManager.Instance.OnChanged -= EvtOnStunTurnChanged;
        }

        /// <summary>
        /// Acts on a config change only while the module is INITTING or INITED; in any other state
        /// the change is dropped. Changes to PBXes, PBX lines, virtual lines and dial parameters
        /// become jobs on the job queue, while user changes are handled here. For deletions the
        /// stop or close job is queued ahead of the remove job.
        /// </summary>
        private void EvtOnConfigChange(ATTConfigObject a_objectType, ATGuid a_guid, ATTConfigChangeReason a_nReason,
                                  ATTConfigObjectChange a_change, ATTConfigObjectSerial a_deletedObject)
        {
            if (State != ATModuleState.INITED && State != ATModuleState.INITTING)
                return;

            Job job;
            switch (a_objectType)
            {
                case ATTConfigObject.PBX:
                    if (a_nReason == ATTConfigChangeReason.DELETED)
                    {
                        job = new Job_PBXStop(a_guid, enumServiceChangeReason.ADMIN, false);
                        JobQueue.Instance.AddJob(job);
                        job = new Job_PBXRemove(a_guid);
                        JobQueue.Instance.AddJob(job);
                        return;
                    }

                    if (a_nReason == ATTConfigChangeReason.ADDED)
                    {
                        // Reads the added PBX back from configuration and applies the web proxy
                        // settings to the result. If the PBX is not found no job is queued;
                        // otherwise an add job is queued and then a start job.
                        ArrayList ar = TelephonyConfigManager.Instance.PBXManager.Query(ATTPBXQueryParam.GUID, a_guid.ToString());
                        TelephonyConfigManager.Instance.PBXManager.UpdateWebProxySettings(ar, false);

                        if (ar.Count > 0)
                        {
                            var pbx = (ATTPBXObjectSerial)ar[0];

                            job = new Job_PBXAdd(pbx);
                            JobQueue.Instance.AddJob(job);

                            job = new Job_PBXStart(pbx.Guid);
                            JobQueue.Instance.AddJob(job);
                        }
                        return;
                    }

                    if (a_nReason == ATTConfigChangeReason.CHANGED)
                    {
                        job = new Job_PBXUpdate(a_guid);
                        JobQueue.Instance.AddJob(job);
                        return;
                    }

                    break;

                case ATTConfigObject.DIAL_PARAM:
                    // Every dial parameter change, whatever its reason, becomes one job that
                    // carries the reason and the change flags.
                    job = new Job_DialParamUpdate(a_guid, a_nReason, a_change);
                    JobQueue.Instance.AddJob(job);
                    return;

                case ATTConfigObject.PBX_LINE:
                    if (a_nReason == ATTConfigChangeReason.DELETED)
                    {
                        job = new Job_LineClose(a_guid, enumServiceChangeReason.ADMIN, false, true);
                        JobQueue.Instance.AddJob(job);
                        job = new Job_LineRemove(a_guid);
                        JobQueue.Instance.AddJob(job);
                        return;
                    }

                    if (a_nReason == ATTConfigChangeReason.CHANGED)
                    {
                        job = new Job_LineUpdate(a_guid);
                        JobQueue.Instance.AddJob(job);
                        return;
                    }

                    if (a_nReason == ATTConfigChangeReason.ADDED)
                    {
                        job = new Job_LineAdd(a_guid);
                        JobQueue.Instance.AddJob(job);
                        return;
                    }
                    break;

                case ATTConfigObject.VIRTUAL_LINE:
                    if (a_nReason == ATTConfigChangeReason.DELETED)
                    {
                        job = new Job_VirtualLineRemove(a_guid, enumServiceChangeReason.ADMIN, true);
                        JobQueue.Instance.AddJob(job);
                        return;
                    }

                    if (a_nReason == ATTConfigChangeReason.ADDED)
                    {
                        job = new Job_VirtualLineAdd(a_guid, enumServiceChangeReason.ADMIN);
                        JobQueue.Instance.AddJob(job);
                        return;
                    }

                    if (a_nReason == ATTConfigChangeReason.CHANGED)
                    {
                        job = new Job_VirtualLineUpdate(a_guid);
                        JobQueue.Instance.AddJob(job);
                        return;
                    }
                    break;

                case ATTConfigObject.USER:
                    // The change is a flag set, so one notification can enter several of the
                    // branches below.
                    if ((a_change & ATTConfigObjectChange.USS_MAIN_LINE) != 0)
                        UserDataService.Instance.FireOnUserMainLineChanged(a_guid);
                    if ((a_change & (ATTConfigObjectChange.USS_FMC_ANY|ATTConfigObjectChange.USS_FMC_OLD)) != 0) // for backward compatibility only
                    {
                        // Any FMC flag triggers a lookup of the user's main FMC virtual line;
                        // without such a line only a trace is written.
                        var vLine = FindUserMainVL(a_guid, enumVirtualLineType.FMC);
                        if (vLine != null)
                        {
                            // Impersonation state starts as NoRevert. The finally block reverts
                            // whatever state the branches below obtained, even if a notification
                            // throws.
                            ImpersonateState state = ImpersonateState.NoRevert;
                            try
                            {
                                if ((a_change & ATTConfigObjectChange.USS_FMC_DEVICE_LIST) != 0)
                                {
                                    ((IATLog)Log.FmcDeviceConfig).TRACE("vLine:{0} - FMC device list changed.", new object[] { vLine }, ATLogEventType.NONE, ATLogLevel.NORMAL);
                                    vLine.FireOnFmcDeviceListChanged();
                                }
                                if ((a_change & (ATTConfigObjectChange.USS_FMC_ACTIVE | ATTConfigObjectChange.USS_FMC_DEVICE)) != 0)
                                {
                                    // A device or active-flag change sends the user's current FMC
                                    // device to the line's listeners. It then asks the remote
                                    // telephony interface, as that user, to set the FMC device
                                    // feature to processing on the line's primary line.
                                    var smartClientDevice = TelephonyConfigManager.Instance.VirtualLineManager.GetFmcDevice(a_guid, null);
                                    vLine.FireOnFmcDeviceChanged(smartClientDevice);

                                    ((IATLog)Log.FmcDeviceConfig).TRACE("vLine:{0} - FMC feature changed: {1}", new object[] { vLine, smartClientDevice }, ATLogEventType.NONE, ATLogLevel.NORMAL);

                                    // notify FsInternal
                                    state = Services.ImpersonateUser(a_guid);
                                    TelephonySimple.TelephonyRemote.SetLineFeatureAsync(a_guid, null, enumFeatures.FMCDevice, enumFeatureStates.processing, "DownSyncFmcDevice", vLine.Guid, vLine.PrimaryLine);
                                }
                                if ((a_change & ATTConfigObjectChange.USS_FMC_SIP_SOFTPHONE_DATA) != 0)
                                {
                                    // A softphone data change sends the user name and password as
                                    // options with the same feature request.
                                    var sSpCredentials = TelephonyConfigManager.Instance.VirtualLineManager.GetFmcSipSoftphoneData(a_guid);
                                    vLine.FireOnFmcSipSoftphoneDataChanged(sSpCredentials);

                                    // notify FsSip and FsInternal
                                    var opts = new TelOptions();
                                    opts.SetString("Action", "SipSoftphoneData");
                                    opts.SetString("UserName", sSpCredentials.UserName);
                                    opts.SetString("Password", sSpCredentials.Password);
                                    if (state == ImpersonateState.NoRevert)
                                    {
                                        // if we already had to impersonate, then do NOT change permissions, avoid multiple back & forth...
                                        state = Services.ImpersonateUser(a_guid);
                                    }
                                    TelephonySimple.TelephonyRemote.SetLineFeatureAsync(a_guid, null, enumFeatures.FMCDevice, enumFeatureStates.processing, opts.Options, vLine.Guid, vLine.PrimaryLine);
                                }
                            }
                            finally
                            {
                                Services.RevertUser(state);
                            }
                        }
                        else
                        {
                            ((IATLog)Log.FmcDeviceConfig).TRACE("FMC vLine is null", null, ATLogEventType.NONE, ATLogLevel.VERBOSE);
                        }
                    }

                    if ((a_change & ATTConfigObjectChange.USS_AUTHENTICATIONS) != 0)
                    {
                        // authentications (e.g. app password) changed
                        // this is a global user change and today the easiest is to just
                        // re-authenticate all current lines for this user (to get e.g. new app pwd)
                        JobQueue.Instance.LocalExecute(new Job_UserAccountUpdate(a_guid, Job_UserAccountUpdate.Action.Authentications_Changed));

                        // The account update runs at once instead of being queued, and then every
                        // user-service proxy of this user is told that authentication changed. Add
                        // and remove replace the stored list instead of changing it, so iterating
                        // it here needs no lock.
                        if (m_userServiceProxys.TryGetValue(a_guid, out var proxies))
                        {
                            proxies.ForEach(x =>
                            {
                                x.RaiseOnAuthenticationChanged();
                            });
                        }
                    }

                    break;

                default:
                    // Any other object type is not expected here and is logged as a failure.
                    Log.Module.Fail("CALBEREL.Atlas.Telephony.TelephonyModuleInfo.EvtOnConfigChange", "unkonwn config object: {0}", a_objectType);
                    break;
            }
        }

        /// <summary>
        /// Returns the PBX proxy that holds the FsSip PBX object, together with that object. The
        /// cached proxy is reused only while the map still holds that exact instance under its
        /// guid. Otherwise a deep copy of the map is searched, and the first proxy with an FsSip
        /// object is cached and returned. When none is found, or on an exception, both parts are
        /// null.
        /// </summary>
        internal (PhoneCmdProxy pbx, FsSipPbx fsSip) GetFsSipPbx()
        {
            var ret = (pbx: m_cachedFsSipPbx, fsSip: m_cachedFsSipPbx?.PbxFsSip);
            try
            {
                if (ret.pbx != null && PhoneCmdProxys[ret.pbx.Guid] == ret.pbx)
                    return ret;

                ret = default;
                foreach (PhoneCmdProxy pbx in PhoneCmdProxys.ValuesDeepCopy)
                {
                    var o = pbx.PbxFsSip;
                    if (o != null)
                    {
                        ret = (pbx, o);
                        m_cachedFsSipPbx = pbx;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Module.ERROR(ex);
                ret = default;
            }
            return ret;
        }

        /// <summary>
        /// Uses the same cache-then-search scheme as GetFsSipPbx for the FsInternal PBX object.
        /// Returns null when no PBX has one or the lookup throws.
        /// </summary>
        internal FsInternalPbx GetFsInternalPbx()
        {
            try
            {
                if (m_cachedFsInternalPbx != null && PhoneCmdProxys[m_cachedFsInternalPbx.Guid] == m_cachedFsInternalPbx)
                    return m_cachedFsInternalPbx.PbxFsInternal;

                foreach (PhoneCmdProxy pbx in PhoneCmdProxys.ValuesDeepCopy)
                {
                    var o = pbx.PbxFsInternal;
                    if (o != null)
                    {
                        m_cachedFsInternalPbx = pbx;
                        return o;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Module.ERROR(ex);
            }
            return null;
        }

        /// <summary>
        /// Inform/update PBXes and the company-config cache once a ATT Entry has changed.
        /// NOTE: to the extent possible, the functions called below must handle failed
        /// lookups or fail gracefully without the StunTurn entries... (because delete!)
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">guid, reason and state of the changed STUN or TURN entry</param>
        private void EvtOnStunTurnChanged(object sender, ATStunTurnSettingChanged e)
        {
            // Both reactions run on the thread pool, so the settings manager's event returns at
            // once, and each one catches its own errors. This one reapplies the STUN server on the
            // FsSip PBX, if there is one.
            Task.Run(() =>
            {
                try
                {
                    var fsSip = GetFsSipPbx().fsSip;
                    if (fsSip == null)
                    {
                        Log.Module.ERROR("No XCC PBX object found!");
                        return;
                    }
                    var s = ATStunTurnSettingsManager.Instance.GetSetting(e.Guid);
                    Log.Module.TRACE($"Reason:{e.Reason}; State:{e.State};");
                    fsSip.UpdateStunServer();
                }
                catch(Exception x)
                {
                    Log.Module.ERROR(x);
                }
            });
            // This one applies commands stored in the setting's description to collaboration
            // templates. Settings of type OFF are skipped completely, including their - commands.
            Task.Run(() =>
            {
                try
                {
                    var s = ATStunTurnSettingsManager.Instance.GetSetting(e.Guid);

                    if (s.Type == ATStunTurnType.OFF)
                        return;

                    string descr = s.Description ?? string.Empty;
                    if (!descr.StartsWith("@"))
                        return;

                    // A description that starts with @ holds |-separated commands, and only
                    // entries starting with + or - are kept. For example, @+nat1|-nat2|x keeps
                    // +nat1 and -nat2.
                    var cmds = descr.Substring(1).Split('|').ToList();
                    cmds.RemoveAll(c => (!c.StartsWith("+") && !c.StartsWith("-")));
                    if (cmds.Count == 0)
                        return;

                    var branchList = ConfigServices.BranchManager.BranchQueryAll(false);
                    if (branchList?.Count == 0)
                        return;
                    foreach (var cmd in cmds) 
                    {
                        // The text after the sign must match a branch name exactly; a command that
                        // names no branch is skipped.
                        var b = branchList.FirstOrDefault(branch => branch.Name == cmd.Substring(1));
                        if (b != null)
                        {
                            var cgList = ConfigServices.BranchManager.ConfigGroupQueryAll(b.ObjectGuid, false, false, true);
                            if (cgList?.Count == 0)
                                continue;

                            // Only config groups whose individual functions include Collaboration
                            // are changed, and only when their collaboration template guid
                            // resolves to exactly one template.
                            var newCg = cgList.Where(t => t.FunctionsIndividual?.Contains("Collaboration") ?? false).ToList();
                            foreach (var cg in newCg)
                            {
                                var ar = ConfigServices.UMSManager.ManagerUMSTemplate.QueryCollaborationTemplates(UMSTemplateQueryParam.GUID, cg.GuidCollaboration.ToString());
                                if (ar?.Count == 1)
                                {
                                    var cmdTpl = ar[0] as CALBEREL.Atlas.UMS.UMSCollaborationTemplateSerial;
                                    // if "+nat1" "+nat2" etc. are found and an STUN or TURN server guid, assign
                                    // if only "-nat1" etc. assign guid 0
                                    if (cmd.StartsWith("+"))
                                        cmdTpl.TurnServer = s.Guid;
                                    else
                                        cmdTpl.TurnServer = ATGuid.Empty;
                                    // With @+nat1|-nat2, the templates under branch nat1 get this
                                    // setting's guid and those under nat2 get the empty guid. Each
                                    // template is saved before the group change is announced.
                                    ConfigServices.UMSManager.ManagerUMSTemplate.TemplateSave(cmdTpl, true);
                                    // inform other users of the group, if it is private...
                                    ConfigServices.BranchManager.ConfigGroupTemplateChanged(cmdTpl.Guid, "Collaboration");
                                }
                            }
                        }
                    }
                }
                catch 
                {
                    // some lookup of service mgr and the data model failed, forget it...
                }
            });
        }
        #endregion
    }
}
