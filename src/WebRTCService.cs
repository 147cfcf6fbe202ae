/*
 * Per-connection service through which a client creates and drives WebRTC sessions and hears about
 * service state. The constructor resolves a remote client's user and builds a log prefix, and
 * OnInit refuses remote clients that are not allowed or whose user could not be resolved. Start
 * registers the service with WebRTCModule, and Stop unregisters it and releases its sessions.
 * Sessions are kept in two maps, by id and by owner, and the per-session methods look a session up
 * by id and forward to it. Releases and state notifications are queued on m_tasks instead of
 * running inline.
 */
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Telephony.PBX.Broadsoft;
using CALBEREL.Atlas.Telephony.WebRTC;
using CALBEREL.Atlas.TPL;
using CALBEREL.Atlas.User;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CALBEREL.Atlas.Telephony
{
	public sealed class WebRTCService :
		ITelephonyWebRTCService,
		IATConnectionServerControlEvents
	{
		private readonly IATConnectionClientControl ClientControl;
		private readonly ATCallbackContractWrapper<ITelephonyWebRTCServiceCallback> Callback;

		private readonly ConcurrentDictionary<ATGuid, WebRTCSession> m_sessions = new ConcurrentDictionary<ATGuid, WebRTCSession>();
		/// <summary>
		/// Lists are immutable, so AddOrUpdate swaps in a whole new list; if its delegates rerun
		/// under contention they have no side effects, and readers always see a complete list.
		/// </summary>
		private readonly ConcurrentDictionary<ATUri, ImmutableList<WebRTCSession>> m_sessionsByOwner = new ConcurrentDictionary<ATUri, ImmutableList<WebRTCSession>>();
		private readonly ATTaskQueueEx m_tasks = new ATTaskQueueEx();
		/// <summary>
		/// 0 means stopped and 1 started; it only changes through CompareExchange, so Start
		/// succeeds once per stop and the body of Stop runs once.
		/// </summary>
		private int m_started;

		private readonly string m_logContext;
		/// <summary>
		/// Shared across instances and raised atomically to number each log prefix.
		/// </summary>
		private static Int64 s_instanceKey;

		public WebRTCService(IATConnectionClientControl a_clientControl, ATCallbackContractWrapper<ITelephonyWebRTCServiceCallback> a_callback)
		{
			ClientControl = a_clientControl;
			Callback = a_callback;

			var instanceKey = Interlocked.Increment(ref s_instanceKey);
			// When the conversion fails, User stays null and OnInit later refuses the connection;
			// server-side instances always keep User null.
			if(ClientControl.IsRemoteClient)
			{
				if(ConfigServices.UserManager.UserConvertToXmppAddress(ATUri.FromUserGuid(ClientControl.User.UserGuid), out var user) != false)
				{
					User = user;
					m_logContext = string.Format("{0}(Clt:{1}, {2})", GetType().Name, instanceKey, User);
				}
				else
				{
					m_logContext = string.Format("{0}(Clt:{1}, <unknown user>)", GetType().Name, instanceKey);
				}
			}
			else
			{
				m_logContext = string.Format("{0}(Srv:{1})", GetType().Name, instanceKey);
			}
		}

		public ATUri User { get; private set; }

		public TelephonyModuleInfo Root { get; set; }

		public bool IsStarted { get { return m_started == 1; } }

		public ATTWebRTCSessionType[] MonitorSessions { get; private set; }

		/// <summary>
		/// Returning false refuses the connection; the permission check comes before the
		/// unknown-user check.
		/// </summary>
		public bool OnInit(IATConnectionClientControl a_client)
		{
			if(a_client.IsRemoteClient)
			{
				if(ATLoaderServices.IsClientConnectAllowed(Root, a_client) == false)
				{
					return false;
				}

				if(User == null)
				{
					Log.WebRTC.WARNING(() => $"{m_logContext}: Canceled connect for unknown remote user: {ATAuthenticationServices.ClientIdentity.UserGuid}");
					return false;
				}
			}

			Log.WebRTC.TRACE(() => $"{m_logContext}: Created, machine={ClientControl.ComputerName}");
			return true;
		}

		public void OnDispose(IATConnectionClientControl a_client, ATClientDisconnectReason a_reason)
		{
			// The parameterless Stop sends no OnServiceChanged.
			Stop();
			Log.WebRTC.TRACE(() => $"{m_logContext}: Disposed");
		}

		public void Start()
		{
			if(Interlocked.CompareExchange(ref m_started, 1, 0) != 0)
			{
				throw new InvalidOperationException("Already started");
			}

			WebRTCModule.Instance.AddService(this);

			// A missing session manager yields a null state; the client is told "started" only if
			// the manager already runs, and later changes arrive through HandleStateChanged.
			var sessionManagerState = WebRTCModule.Instance.SessionManager?.State;
			if(sessionManagerState == PBX.Internal.ServiceState.STARTED)
			{
				Callback.Interface.OnServiceChanged(true, null);
			}

			Log.WebRTC.TRACE(() => $"{m_logContext}: Started, sessionManagerState={sessionManagerState}");
		}

		public void StartEx(ATTWebRTCSessionType[] a_monitorAllSessions)
		{
			Start();

			// Null or empty input leaves MonitorSessions null and skips monitor registration;
			// duplicates are dropped, so [A, A, B] becomes [A, B]. Start runs first, so a second
			// call throws before anything changes.
			MonitorSessions = a_monitorAllSessions?.Distinct().Any() == true ? a_monitorAllSessions.Distinct().ToArray() : null;
			if(MonitorSessions != null)
			{
				WebRTCModule.Instance.AddServiceWithMonitor(this);
			}
		}
		public void Stop()
		{
			Stop(false, null);
		}

		private void Stop(bool a_fireServiceChanged, string a_reason)
		{
			if(Interlocked.CompareExchange(ref m_started, 0, 1) != 1)
			{
				return;
			}
			if(a_fireServiceChanged)
			{
				try
				{
					// A failing callback is ignored so unregistration and the session release
					// still happen.
					Callback.Interface.OnServiceChanged(false, a_reason);
				}
				catch
				{
				}
			}
			WebRTCModule.Instance.RemoveService(this);

			Log.WebRTC.TRACE(() => $"{m_logContext}: Stopped, reason={a_reason}, fireServiceChanged={a_fireServiceChanged}");

			// The list is taken now, and each session is released later on the queue with
			// LocalRelease.
			var sessions = m_sessions.Values.ToList();
			m_tasks.EnqueueAction(() =>
			{
				sessions.ForEach(s => { s.Release(ATTWebRTCSessionState.Release, ATTWebRTCSessionStateReason.LocalRelease); });
			});
		}

		public Task<(ATGuid SessionId, ATUri Owner)> CreateSessionAsync(ATUri a_owner, ATTWebRTCSessionType a_type,
			string a_target, (ATGuid TenantGuid, string ApplicationId)? a_application = default)
		{
			try
			{
				ValidateStarted();

				// A null owner falls back to User; the converted address, not the argument,
				// becomes the session owner.
				if(ConfigServices.UserManager.UserConvertToXmppAddress(a_owner ?? User, out var owner) == false)
				{
					Log.WebRTC.TRACE(() => $"{m_logContext}: Invalid user {a_owner}");
					throw new ATSecurityException();
				}

				// A remote client may only create sessions for itself; a server instance, with
				// User null, may create them for any owner.
				if(User != null && owner != User) // OnInit garantees that User is valid and that User is equal to ClientControl.User.UserGuid."This" point is just an additional protection to make it explicit. 
				{
					Log.WebRTC.TRACE(() => $"{m_logContext}: User {a_owner} not allowd");
					throw new ATSecurityException();
				}

				// The caller's raw target and the validated target are both handed to the session.
				var target = ATTWebRTCSession.ValidateTarget(a_target);
				if(target.IsValid == false)
				{
					Log.WebRTC.TRACE(() => $"{m_logContext}: Invalid target '{target}'");
					throw new ArgumentOutOfRangeException(nameof(a_target));
				}

				var session = new WebRTCSession(this, m_logContext, owner, a_type, a_target, target.Target, a_application);
				if(m_sessions.TryAdd(session.Id, session) == false)
				{
					throw new InvalidOperationException("Invalid SessionId");
				}
				// The first session of an owner creates a one-item list, and later ones are
				// appended.
				m_sessionsByOwner.AddOrUpdate(session.Owner,
					k => ImmutableList<WebRTCSession>.Empty.Add(session),
					(k, v) => v.Add(session));
				// If HandleUserRemoved ran before this session was in m_sessionsByOwner, it missed
				// it; converting again catches that case and undoes the insert.
				if(ConfigServices.UserManager.UserConvertToXmppAddress(session.Owner, out owner) == false) // Final check again after we added the user to the collection
				{
					RemoveSession(session.Id);
					Log.WebRTC.TRACE(() => $"{m_logContext}: Invalid user {session.Owner} (final check)");
					throw new ATSecurityException();
				}

				// Likewise a Stop that ran meanwhile missed this session in its list, so the
				// session is removed and released before the exception.
				ValidateStarted(() => // Final check again after we added the user to the collection
				{
					RemoveSession(session.Id);
				});

				return Task.FromResult((session.Id, session.Owner));
			}
			catch(Exception ex)
			{
				// Every failure is logged and rethrown unchanged.
				Log.WebRTC.ERROR(() => $"{m_logContext}: {ex}");
				throw;
			}
		}

		private void RemoveSession(ATGuid a_sessionId)
		{
			// Only a successful TryRemove updates the owner list and releases, so removing twice
			// releases once; an owner's emptied list stays in the map.
			if(m_sessions.TryRemove(a_sessionId, out var session) == true)
			{
				m_sessionsByOwner.AddOrUpdate(session.Owner,
					k => ImmutableList<WebRTCSession>.Empty,
					(k, v) => v.Remove(session));

				session.Release(ATTWebRTCSessionState.Release, ATTWebRTCSessionStateReason.LocalRelease);
			}
		}

		/// <summary>
		/// The returned task completes before the removal runs; an unknown id is ignored.
		/// </summary>
		public Task ReleaseSessionAsync(ATGuid a_sessionId)
		{
			m_tasks.EnqueueAction(() =>
			{
				RemoveSession(a_sessionId);
			});
			return Task.FromResult(true);
		}

		public Task<ATGuid> InitSessionAsync(ATGuid a_sessionId, string a_sdp)
		{
			// Each forwarder checks that the service is started and the id exists, throwing
			// InvalidOperationException or ArgumentOutOfRangeException, then delegates to the
			// session.
			return ValidateSession(a_sessionId).InitSessionAsync(a_sdp);
		}
		public Task<string> ConnectSessionAsync(ATGuid a_sessionId, ATGuid a_connectionId)
		{
			return ValidateSession(a_sessionId).ConnectSessionAsync(a_connectionId);
		}
		public Task DisconnectSessionAsync(ATGuid a_sessionId, ATGuid a_connectionId)
		{
			return ValidateSession(a_sessionId).DisconnectSessionAsync(a_connectionId);
		}
		public Task AddLocalCandidatesAsync(ATGuid a_sessionId, ATGuid a_connectionId, string a_sdp)
		{
			return ValidateSession(a_sessionId).AddLocalCandidatesAsync(a_connectionId, a_sdp);
		}
		public Task<string> UpdateSessionAsync(ATGuid a_sessionId, ATGuid a_connectionId, string a_sdp)
		{
			return ValidateSession(a_sessionId).UpdateSessionAsync(a_connectionId, a_sdp);
		}
		public Task SetMediaStateAsync(ATGuid a_sessionId, ATGuid a_connectionId, ATTWebRTCSessionState a_state)
		{
			return ValidateSession(a_sessionId).SetMediaStateAsync(a_connectionId, a_state);
		}
		public Task<ATTWebRTCConfig> GetConfigAsync(ATGuid a_sessionId)
		{
			return ValidateSession(a_sessionId).GetConfigAsync();
		}

		internal void RaiseOnSessionChanged(ATTWebRTCSessionDTO a_data)
		{
			Callback.Interface.OnSessionChanged(a_data);
		}

		internal void HandleStateChanged(PBX.Internal.ServiceEventArgs a_event)
		{
			// The early check avoids queuing work; the queued action checks again because Stop may
			// run first.
			if(IsStarted == false)
			{
				return;
			}
			m_tasks.EnqueueAction(() =>
			{
				if(IsStarted == false) // We need to check again here as the state might have changed in the meantime 
				{
					return;
				}
				try
				{
					// Any state other than STARTED is reported as false.
					var state = a_event.State == PBX.Internal.ServiceState.STARTED;
					Callback.Interface.OnServiceChanged(state, null);
				}
				catch
				{
				}
			});
		}

		internal void HandleUserRemoved(ATUri a_user)
		{
			if(m_sessionsByOwner.TryGetValue(a_user, out var sessions) == true && sessions.Count > 0)
			{
				m_tasks.EnqueueAction(() =>
				{
					// TryRemove takes the whole list at once, so a concurrent second call finds
					// nothing; only sessions still in m_sessions are released, each with
					// RemoteUserChange.
					if(m_sessionsByOwner.TryRemove(a_user, out sessions) == true)
					{
						foreach(var session in sessions)
						{
							if(m_sessions.TryRemove(session.Id, out _) == true)
							{
								session.Release(ATTWebRTCSessionState.Release, ATTWebRTCSessionStateReason.RemoteUserChange);
							}
						}
					}
				});
			}
		}

		/// <summary>
		/// The callback runs before the throw, so callers can undo partial work.
		/// </summary>
		private void ValidateStarted(Action a_handleFailed = null)
		{
			if(IsStarted == false)
			{
				a_handleFailed?.Invoke();
				throw new InvalidOperationException("Not started");
			}
		}

		/// <summary>
		/// a_started false skips the started check; the caller attributes add the calling member,
		/// file and line to the error log, and an unknown id runs a_handleFailed before throwing.
		/// </summary>
		private WebRTCSession ValidateSession(ATGuid a_sessionId, bool a_started = true, Action a_handleFailed = null,
			[CallerMemberName] string a_memberName = "",
			[CallerFilePath] string a_filePath = "",
			[CallerLineNumber] int a_lineNumber = 0)
		{
			try
			{
				if(a_started == true)
				{
					ValidateStarted(a_handleFailed);
				}
				if(m_sessions.TryGetValue(a_sessionId, out var session) == false)
				{
					a_handleFailed?.Invoke();
					throw new ArgumentOutOfRangeException(nameof(a_sessionId), $"Invalid session {a_sessionId}");
				}
				return session;
			}
			catch(Exception ex)
			{
				Log.WebRTC.ERROR(() => $"{m_logContext}: {ex}", className: a_memberName, filePath: a_filePath, lineNumber: a_lineNumber);
				throw;
			}
		}
	}
}
