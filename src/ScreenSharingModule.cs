/*
 * Keeps one process-wide registry of screen-sharing services and sessions, and routes events from
 * the screen-sharing backend and the connection monitor to them. Start subscribes to backend
 * session events and connection-state changes. Shutdown unsubscribes, then pushes a synthetic
 * Disconnected state so every registered service is taken out of service. Callbacks to services
 * and sessions are posted onto the shared m_eventQueue instead of running on the raising thread.
 * TranslateWebRTCTargetAsync resolves a user's WebRTC target into a session key and a connection
 * id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.TPL;
using CALBEREL.Atlas.Telephony.ScreenSharing;
using FreeSwitch.EventSocket.Public.Common;
using FreeSwitch.EventSocket.ScreenSharing;

namespace CALBEREL.Atlas.Telephony
{
    public sealed class ScreenSharingModule
    {
        /// <summary>
        /// The private constructor leaves this field as the only instance.
        /// </summary>
        public static readonly ScreenSharingModule Instance = new ScreenSharingModule();

        /// <summary>
        /// Every failed lookup in TranslateWebRTCTargetAsync returns this tuple, so callers detect
        /// failure by a null SessionKey or an empty ConnectionId.
        /// </summary>
        private static readonly (string SessionKey, ATGuid ConnectionId, Action RaiseConnecting) s_emptyWebRTCTarget = (null, ATGuid.Empty, null);

        private TelephonyModuleInfo m_root;
        private readonly ATTaskQueueEx m_eventQueue = new ATTaskQueueEx(null);
        /// <summary>
        /// All access locks on this set. Readers copy it under the lock and iterate the copy
        /// outside it, so adds and removes during dispatch do not affect a pass already queued.
        /// </summary>
        private readonly HashSet<ScreenSharingService> m_services = new HashSet<ScreenSharingService>();
        /// <summary>
        /// Keyed by SessionId. AddSession refuses a second session with the same id.
        /// </summary>
        private readonly ConcurrentDictionary<ATGuid, ScreenSharingSession> m_sessions = new ConcurrentDictionary<ATGuid, ScreenSharingSession>();

        private ScreenSharingModule()
        {
        }

        /// <summary>
        /// Root stays null until this is called, and nothing in this class checks for that.
        /// </summary>
        public void Init(TelephonyModuleInfo a_root)
        {
            m_root = a_root;
        }

        public TelephonyModuleInfo Root => m_root;

        /// <summary>
        /// Gates RaiseServiceEvent and RaiseSessionEvent. Start sets it after subscribing and
        /// Shutdown clears it first, so raises that arrive during shutdown are dropped.
        /// </summary>
        public bool IsStarted
        {
            get; private set;
        }

        public IScreenSharing ScreenSharingService => ScreenSharingFactory.Instance;

        public IConnectionMonitor XccConnectionMonitor => ConnectionMonitorFactory.Instance;

        public void Start()
        {
            ScreenSharingService.OnSessionEvent += ScreenSharing_OnSessionEvent;
            XccConnectionMonitor.OnSimpleConnectionStateChanged += ScreenSharing_OnConnectionState;
            IsStarted = true;
        }

        public void Shutdown()
        {
            IsStarted = false;
            ScreenSharingService.OnSessionEvent -= ScreenSharing_OnSessionEvent;
            XccConnectionMonitor.OnSimpleConnectionStateChanged -= ScreenSharing_OnConnectionState;
            // Called directly with a null sender, so all services get SetInService(false, "Server
            // shutdown") through the queue.
            ScreenSharing_OnConnectionState(null, new SimpleConnectionStateEventArgs(SimpleConnectionState.Disconnected, "Server shutdown"));
        }

        /// <summary>
        /// Validates the user and target, finds the session and the member, ensures the backend
        /// session exists, then resolves the connection id. Any failure returns
        /// s_emptyWebRTCTarget.
        /// </summary>
        internal async Task<(string SessionKey, ATGuid ConnectionId, Action RaiseConnecting)> TranslateWebRTCTargetAsync(ATUri a_userId, (ATGuid SessionId, string Target) a_target)
        {
            if (!ATUri.IsUriValidAndNotEmpty(a_userId, ATUri.UriKind.User, true) || a_target.SessionId.IsEmptyGuid || string.IsNullOrEmpty(a_target.Target))
                return s_emptyWebRTCTarget;

            if (!m_sessions.TryGetValue(a_target.SessionId, out var session))
            {
                Log.ScreenSharing.WARNING(() => $"Session not found (User={a_userId}, Target={a_target})!");
                return s_emptyWebRTCTarget;
            }

            if (!session.TryGetMember(a_userId, out var member, false))
            {
                Log.ScreenSharing.WARNING(() => $"Session-member not found (User={a_userId}, Target={a_target})!");
                return s_emptyWebRTCTarget;
            }

            // Runs before the connection lookup, so a valid target always returns a key for a
            // session the backend already has.
            await session.CreateSessionAsync().ConfigureAwait(false);

            Action raiseConnecting = null;
            ATGuid connectionId = default;
            // A target such as "key:abc" looks up the member's connection by the key "abc". Any
            // other target must parse as a guid and belong to this member.
            if (a_target.Target.StartsWith("key:"))
            {
                if (!member.TryGetConnectionId(a_target.Target.Substring(4), ref connectionId))
                {
                    Log.ScreenSharing.WARNING(() => $"Member-connection not found (User={a_userId}, Target={a_target})!");
                    return s_emptyWebRTCTarget;
                }
            }
            else
            {
                if (!ATGuid.TryParse(a_target.Target, out connectionId))
                {
                    Log.ScreenSharing.WARNING(() => $"Invalid ConnectionId (User={a_userId}, Target={a_target})!");
                    return s_emptyWebRTCTarget;
                }

                if (!member.TryGetConnectionKey(connectionId, out var _))
                {
                    Log.ScreenSharing.WARNING(() => $"Member-connection not found (User={a_userId}, Target={a_target})!");
                    return s_emptyWebRTCTarget;
                }
            }

            // A connecting callback is returned only when the member presents on exactly this
            // connection; the caller decides when to invoke it.
            if (member.IsPresenter != null)
            {
                if (member.IsPresenter.Value.Item1 == connectionId)
                    raiseConnecting = () => session.RaiseConnecting(member, connectionId);
            }

            Log.ScreenSharing.TRACE(() => $"Member-connection found (User={a_userId}, Target={a_target}), raiseConnecting={raiseConnecting != null}");

            return (session.SessionIdString, connectionId, raiseConnecting);
        }

        private void ScreenSharing_OnConnectionState(object sender, SimpleConnectionStateEventArgs e)
        {
            try
            {
                List<ScreenSharingService> services;
                lock (m_services)
                    services = m_services.ToList();

                m_eventQueue.EnqueueAction(() =>
                {
                    // Only Established puts services in service; every other state takes them out,
                    // passing the event message along.
                    services.ForEach(x => x.SetInService(e.SimpleState == SimpleConnectionState.Established, e.Message, false));
                });
            }
            catch (Exception ex)
            {
                Log.ScreenSharing.ERROR(ex);
            }
        }

        private void ScreenSharing_OnSessionEvent(object sender, FreeSwitch.EventSocket.ScreenSharing.SessionEventArgs e)
        {
            try
            {
                // Events whose ID does not parse, or whose session is not registered here, are
                // silently ignored.
                if (!ScreenSharingSession.TryParseSessionIdString(e.ID, out var sessionId, out var _))
                    return;

                ScreenSharingSession session;
                if (m_sessions.TryGetValue(sessionId, out session))
                {
                    m_eventQueue.EnqueueAction(() =>
                    {
                        // The flag is false for backend events here and true for events passed
                        // through RaiseSessionEvent.
                        session.OnSessionEvent(e, false);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.ScreenSharing.ERROR(ex);
            }
        }

        internal void AddService(ScreenSharingService a_service)
        {
            lock (m_services)
                m_services.Add(a_service);
        }

        internal void RemoveService(ScreenSharingService a_service)
        {
            lock (m_services)
                m_services.Remove(a_service);
        }

        /// <summary>
        /// Does nothing before Start or after Shutdown. Otherwise it queues one pass that hands the
        /// callback to each service in the snapshot.
        /// </summary>
        internal void RaiseServiceEvent(Action<ITelephonyScreenSharingServiceCallback> a_callback)
        {
            if (!IsStarted)
                return;

            try
            {
                List<ScreenSharingService> services;
                lock (m_services)
                    services = m_services.ToList();

                m_eventQueue.EnqueueAction(() =>
                {
                    services.ForEach(x => x.RaiseEvent(a_callback, false));
                });
            }
            catch (Exception ex)
            {
                Log.ScreenSharing.ERROR(ex);
            }
        }

        /// <summary>
        /// Returns the queued task so callers can await delivery. When stopped, or when enqueueing
        /// throws, it returns an already completed task.
        /// </summary>
        internal Task RaiseSessionEvent(ScreenSharingSession a_session, FreeSwitch.EventSocket.ScreenSharing.SessionEventArgs a_event)
        {
            if (!IsStarted)
                return Task.CompletedTask;

            try
            {
                return m_eventQueue.EnqueueAction(() =>
                {
                    a_session.OnSessionEvent(a_event, true);
                });
            }
            catch (Exception ex)
            {
                Log.ScreenSharing.ERROR(ex);
            }
            return Task.CompletedTask;
        }

        internal void AddSession(ScreenSharingSession a_session)
        {
            // A duplicate id throws instead of replacing the existing session.
            if (!m_sessions.TryAdd(a_session.SessionId, a_session))
                throw new InvalidOperationException($"Session {a_session} exists already!");
        }

        internal void RemoveSession(ScreenSharingSession a_session)
        {
            // Null input and ids that are no longer registered are both ignored.
            if (a_session == null)
                return;

            ScreenSharingSession dummy;
            m_sessions.TryRemove(a_session.SessionId, out dummy);
        }

        internal bool TryGetSession(ATGuid a_sessionId, out ScreenSharingSession a_session)
        {
            return m_sessions.TryGetValue(a_sessionId, out a_session);
        }

        internal ScreenSharingSession GetSession(ATGuid a_sessionId)
        {
            // Unlike TryGetSession, a missing id throws ArgumentOutOfRangeException.
            if (!m_sessions.TryGetValue(a_sessionId, out var session))
                throw new ArgumentOutOfRangeException(nameof(a_sessionId), $"Session {a_sessionId} not found!");

            return session;
        }

        /// <summary>
        /// Returns a new dictionary copied from the live sessions. A null filter keeps all of them;
        /// otherwise the filter is tested against each session's State.
        /// </summary>
        internal Dictionary<ATGuid, ScreenSharingSession> SnapshotSessions(Predicate<ATTScreenSharingSessionState> a_filter = null)
        {
            if (a_filter == null)
                return m_sessions.Values.ToDictionary(x => x.SessionId);

            return m_sessions.Values.Where(x => a_filter(x.State)).ToDictionary(x => x.SessionId);
        }
    }
}
