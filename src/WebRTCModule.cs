/*
 * Singleton registry that tracks WebRTC services and sessions and routes events from the internal
 * PBX session manager to them. Sessions are keyed by connection id, so that session-state events
 * can reach the session that owns that connection. Services that set MonitorSessions are also
 * indexed by session type. Such a service is told about existing sessions when it registers, and
 * about changes to sessions owned by other services. Service-state changes and user removals are
 * queued on a task queue and then fanned out to a copy of the registered services. The PBX session
 * manager is looked up lazily and subscribed to on the first successful access.
 */
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.User;
using CALBEREL.Atlas.TPL;
using CALBEREL.Atlas.Telephony.PBX.Internal;
using CALBEREL.Atlas.Security;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using static CALBEREL.Atlas.RM;
using CALBEREL.Atlas.Telephony.PBX;

namespace CALBEREL.Atlas.Telephony {
    public sealed class WebRTCModule {
        /// <summary>
        /// The constructor is private, so this is the only instance; Init must run before
        /// SessionManager is read, because that getter dereferences Root.
        /// </summary>
        public static readonly WebRTCModule Instance = new WebRTCModule();

        private TelephonyModuleInfo m_root;
        /// <summary>
        /// Stays null until SessionManager first finds a manager, and is assigned only once its
        /// events are hooked up.
        /// </summary>
        private FsInternalSessionManager m_internalSessionManager;

        private readonly HashSet<WebRTCService> m_services = new HashSet<WebRTCService>();
        /// <summary>
        /// Keyed by the connection Guid that SessionManager_OnSessionStateChanged matches against
        /// SessionEventArgs.ConnectionID.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, WebRTCSession> m_sessions = new ConcurrentDictionary<Guid, WebRTCSession>();
        /// <summary>
        /// Each entry holds immutable sets, so a reader can copy a reference under the lock and
        /// iterate it after the lock is released, while writers swap in new sets.
        /// </summary>
        private readonly Dictionary<WebRTC.ATTWebRTCSessionType, ImmutableHashSet<WebRTCService>> m_servicesWithMonitor = new Dictionary<WebRTC.ATTWebRTCSessionType, ImmutableHashSet<WebRTCService>>();
        private readonly ATTaskQueueEx m_serviceTasks = new ATTaskQueueEx(null);

        private WebRTCModule() {
        }

        public void Init(TelephonyModuleInfo a_root) {
            m_root = a_root;
        }

        public TelephonyModuleInfo Root {
            get {
                return m_root;
            }
        }

        internal void AddService(WebRTCService a_service) {
            lock (m_services) {
                m_services.Add(a_service);
            }
        }

        internal void RemoveService(WebRTCService a_service) {
            lock (m_services) {
                // Monitor entries are purged only when the service was actually registered and has
                // MonitorSessions; the lock order here is m_services, then m_servicesWithMonitor.
                if (m_services.Remove(a_service) && a_service.MonitorSessions != null) {
                    lock (m_servicesWithMonitor) {
                        // The keys are copied with ToList because assigning into the dictionary
                        // while enumerating its Keys would invalidate the enumerator.
                        foreach (var type in m_servicesWithMonitor.Keys.ToList()) {
                            m_servicesWithMonitor[type] = m_servicesWithMonitor[type].Remove(a_service);
                        }
                    }
                }
            }
        }

        internal void AddSession(WebRTCSession a_session, ATGuid a_connectionId) {
            // The update factory returns the new session, so a second session with the same
            // connection id replaces the first.
            m_sessions.AddOrUpdate(a_connectionId.Guid, a_session, (g, s) => {
                return a_session;
            });
        }

        internal void RemoveSession(ATGuid? a_connectionId) {
            // A null id is ignored; TryRemove on a missing key just returns false.
            if (a_connectionId == null) {
                return;
            }

            WebRTCSession removed;
            m_sessions.TryRemove(a_connectionId.Value.Guid, out removed);
        }

        private List<WebRTCSession> SnapshotSessions(WebRTC.ATTWebRTCSessionType a_type) {
            // Materialized with ToList so that callers get a fixed list even if sessions are added
            // or removed while they iterate it.
            var sessions = from x in m_sessions.Values where x.Type == a_type select x;
            return sessions.ToList();
        }

        /// <summary>
        /// Add a service that is interested in receiving changes to non-related sessions.
        /// A service will only receive changes for non-related sessions if MonitorSessions is set on the service object.
        /// </summary>
        internal void AddServiceWithMonitor(WebRTCService a_service) {
            if (a_service.MonitorSessions == null) {
                return;
            }

            lock (m_servicesWithMonitor) {
                foreach (var type in a_service.MonitorSessions) {
                    ImmutableHashSet<WebRTCService> webServices;
                    if (!m_servicesWithMonitor.TryGetValue(type, out webServices)) {
                        webServices = ImmutableHashSet<WebRTCService>.Empty;
                    }

                    // Adding to an immutable set yields a new set that replaces the entry; for
                    // example, a service monitoring two types ends up in both sets.
                    m_servicesWithMonitor[type] = webServices.Add(a_service);
                }
            }

            // Runs after the lock is released; nothing awaits this task, so any exception is
            // logged here rather than lost.
            Task.Run(() => {
                // when a new service is registered, we notify it of all existing sessions
                try {
                    foreach (var type in a_service.MonitorSessions) {
                        SnapshotSessions(type).ForEach(session => {
                            session.RaiseMonitorOnSessionStateChanged(a_service);
                        });
                    }
                } catch (Exception ex) {
                    Log.WebRTC.ERROR(ex);
                }
            });
        }

        internal void RaiseOnSessionMonitorChanged(WebRTCSession a_session, WebRTC.ATTWebRTCSessionDTO a_data) {
            ImmutableHashSet<WebRTCService> services;
            lock (m_servicesWithMonitor) {
                // If no service monitors this type, TryGetValue leaves services null and nothing
                // is raised.
                m_servicesWithMonitor.TryGetValue(a_session.Type, out services);
            }

            if (services != null) {
                // This only changes the local copy, so the owning service is not notified as a
                // monitor of its own session; the monitor payload is built once and shared by all
                // recipients.
                services = services.Remove(a_session.Service);
                var monitorData = a_session.GetMonitorOnSessionStateChanged(a_data);

                // service may be disposed while we are notifying the client,
                // so we need to make sure the service does ignore the exception...
                foreach (var service in services) {
                    try {
                        service.RaiseOnSessionChanged(monitorData);
                    } catch { }
                }
            }
        }

        public FsInternalSessionManager SessionManager {
            get {
                // The fast path takes no lock once the manager is cached.
                if (m_internalSessionManager != null) {
                    return m_internalSessionManager;
                }

                // exclusive access to PhoneCmdProxys since it alters PhoneCmd.NumberCall
                lock (Root.PhoneCmdProxys.SyncRoot) {
                    // double-checked locking
                    if (m_internalSessionManager != null) {
                        return m_internalSessionManager;
                    }

                    // If the PBX is missing or of another type, null is returned and nothing is
                    // cached, so a later access tries again.
                    var pbx = Root.GetFsInternalPbx() as FsInternalPbx;
                    if (pbx == null) {
                        Log.WebRTC.TRACE(() => "FsInternalSessionManager failed to be retrieved since PBX was not found");
                        return null;
                    }

                    var sessionMgr = pbx.SessionManager;
                    if (sessionMgr == null) {
                        Log.WebRTC.TRACE(() => "FsInternalSessionManager is null");
                        return null;
                    }

                    // done last to ensure we never return a non-null session manager that does not have events registered to it
                    m_internalSessionManager = sessionMgr;
                    // Subscription happens only under the lock and after the double check, so the
                    // handlers are attached at most once.
                    m_internalSessionManager.OnSessionStateChanged += SessionManager_OnSessionStateChanged;
                    m_internalSessionManager.OnServiceStateChanged += SessionManager_OnServiceStateChanged;
                    Log.WebRTC.INFO(() => "Registered to FsInternalSessionManager events");

                    return m_internalSessionManager;
                }
            }
        }

        void SessionManager_OnSessionStateChanged(object sender, SessionEventArgs e) {
            try {
                WebRTCSession session;
                // Events for connection ids with no registered session are ignored, and exceptions
                // are swallowed so that they do not propagate to the raiser.
                if (m_sessions.TryGetValue(e.ConnectionID, out session)) {
                    session.HandleStateChanged(e);
                }
            } catch {
            }
        }

        private void SessionManager_OnServiceStateChanged(object sender, ServiceEventArgs e) {
            try {
                m_serviceTasks.EnqueueAction(() => {
                    try {
                        Log.WebRTC.INFO(() => string.Format("WebRTC Service: {0}", e.State));

                        List<WebRTCService> services = null;
                        // The set is copied under the lock and the handlers run outside it, so a
                        // handler that adds or removes services cannot break the enumeration.
                        lock (m_services) {
                            services = m_services.ToList();
                        }

                        services.ForEach(s => s.HandleStateChanged(e));
                    }
                    catch {
                    }
                });
            } catch { }
        }

        internal void HandleUserRemoved(ATGuid a_guidUser) {
            ATUri user;
            try {
                // The XMPP address is resolved before queuing and captured by the action; if
                // conversion fails, nothing is queued.
                if (ConfigServices.UserManager.UserConvertToXmppAddress(ATUri.FromUserGuid(a_guidUser), out user) == false) {
                    return;
                }

                Log.WebRTC.TRACE(() => string.Format("Removing user {0}", user));
                m_serviceTasks.EnqueueAction(() => {
                    try {
                        List<WebRTCService> services = null;
                        lock (m_services) {
                            services = m_services.ToList();
                        }

                        services.ForEach(s => s.HandleUserRemoved(user));
                    }
                    catch {
                    }
                });
            } catch {
            }
        }
    }
}
