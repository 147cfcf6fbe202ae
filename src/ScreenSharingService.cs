/*
 * Serves one client connection's screen sharing contract. Session requests (create, set presenter,
 * close, add or update members, remove members) go to the shared ScreenSharingModule singleton,
 * and events go back to the client through a per-instance task queue. Start registers the instance
 * with the module and, when the connection state is Online, sends the service state and every
 * existing session. Stop, called directly or from OnDispose, unregisters it. The m_started flag is
 * changed only through Interlocked, and each contract method throws unless both this instance and
 * the module are started. Member ids are turned into XMPP addresses before they reach a session,
 * and one member that fails to convert rejects the whole request.
 */
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.TPL;
using CALBEREL.Atlas.Resource;
using CALBEREL.Atlas.Telephony.ScreenSharing;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FreeSwitch.EventSocket.Public.Common;

namespace CALBEREL.Atlas.Telephony
{
	public sealed class ScreenSharingService : ITelephonyScreenSharingService, IATConnectionServerControlEvents
	{
		// ------------------------------------------------------------------------
		private readonly IATConnectionClientControl ClientControl;
		private readonly ATCallbackContractWrapper<ITelephonyScreenSharingServiceCallback> Callback;

		/// <summary>
		/// Holds 0 or 1 and changes only through Interlocked.CompareExchange, so when Start or Stop
		/// race, exactly one caller sees the transition.
		/// </summary>
		private int m_started = 0;
		/// <summary>
		/// Client callbacks are queued here rather than called on the caller's thread; each enqueue
		/// returns a task that callers wait on when they need the callback to have run.
		/// </summary>
		private readonly ATTaskQueueEx m_eventQueue = new ATTaskQueueEx();
		private readonly string m_logContext = null;
		/// <summary>
		/// Counter shared by all instances and bumped atomically, so each instance gets its own
		/// number in its log prefix. For example, the first instance logs as "Clt:1" or "Srv:1".
		/// </summary>
		private static long s_instanceKey = 0;
		// ------------------------------------------------------------------------
		public ScreenSharingService(IATConnectionClientControl a_clientControl, ATCallbackContractWrapper<ITelephonyScreenSharingServiceCallback> a_callback)
		{
			ClientControl = a_clientControl;
			Callback = a_callback;

			long instanceKey = Interlocked.Increment(ref s_instanceKey);

			// Only remote clients resolve their user to an XMPP address; User stays null for
			// server-side instances and when conversion fails.
			if (ClientControl.IsRemoteClient)
			{
				if (ConfigServices.UserManager.UserConvertToXmppAddress(ATUri.FromUserGuid(ClientControl.User.UserGuid), out var user) == false)
				{
					m_logContext = string.Format("ScreenSharingService(Clt:{0}, <unknown user>)", instanceKey);
				}
				else
				{
					User = user;
					m_logContext = string.Format("ScreenSharingService(Clt:{0}, {1})", instanceKey, User);
				}
			}
			else
			{
				m_logContext = string.Format("ScreenSharingService(Srv:{0})", instanceKey);
			}
		}

		#region ScreenSharingService Implementation
		/// ------------------------------------------------------------------------
		public override string ToString() =>
			m_logContext;

		/// ------------------------------------------------------------------------
		public ATUri User { get; private set; } = null;

		/// ------------------------------------------------------------------------
		public TelephonyModuleInfo Root { get; set; } = null;

		/// ------------------------------------------------------------------------
		public bool IsStarted =>
			1 == m_started;

		#endregion
		// ------------------------------------------------------------------------
		#region IATConnectionServerControlEvents Implementation
		public bool OnInit(IATConnectionClientControl a_client)
		{
			// Check client connection access control
			if (a_client.IsRemoteClient && !ATLoaderServices.IsClientConnectAllowed(Root, a_client))
			{
				// Returning false refuses the remote client; no created trace is written in that
				// case.
				return false;
			}

			Log.ScreenSharing.TRACE(() => $"{this}: Created, machine={ClientControl.ComputerName}");

			return true;
		}

		// ------------------------------------------------------------------------
		/// <summary>
		/// Called when the client or server as a whole has been disconnected.  This gives server side contract implementations an 
		/// opportunity to clean themselves up.
		/// </summary>
		/// <param name="a_client">The connection client control that representing the connection being established.</param>
		/// <param name="a_reason">If the value is non-NULL, this is the reason the client was disconnected.  If the value is NULL, 
		/// the client has been gracefully disconnected with NO simulated call returns pending.  If it is NULL, the server is not 
		/// necessarily shutting down, and the correct code is to remove and contract implementations for that client.</param>
		public void OnDispose(IATConnectionClientControl a_client, ATClientDisconnectReason a_reason)
		{
			// Passing false means the disconnected client is not sent OnServiceChanged. Stop
			// returns early if the instance was never started or is already stopped, so disposing
			// after an explicit Stop is harmless.
			Stop(false, null);
			Log.ScreenSharing.TRACE(() => $"{this}: Disposed");
		}

		#endregion
		// ------------------------------------------------------------------------
		#region ITelephonyScreenSharingService Implementation
		public async Task CreateSessionAsync(ATGuid a_serviceId, ATGuid a_sessionId, ATTScreenSharingMember[] a_members, ATTScreenSharingSessionFlags a_flags, string a_diagnostic)
		{
			this.ThrowStarted();

			// Failures up to the point where log becomes false (validation, session construction)
			// are logged here. After that, exceptions from the module or the session are only
			// rethrown.
			bool log = true;

			try
			{
				var members = ValidateMembers(a_sessionId, a_members);

				var session = new ScreenSharingSession(a_serviceId, a_sessionId, members, a_flags, a_diagnostic);

				log = false;

				// The session is registered with the module before its creation call is awaited.
				ScreenSharingModule.Instance.AddSession(session);

				await session.CreateSessionAsync("CreateSessionAsync").ConfigureAwait(false);
			}
			catch (Exception error)
			{
				if (log) Log.ScreenSharing.ERROR(() => $"{this}: {error}");
				// A bare throw rethrows the original exception with its stack trace to the caller.
				throw;
			}
		}

		// ------------------------------------------------------------------------
		public async Task SetPresenterAsync(ATGuid a_sessionId, (ATUri member, ATGuid callId) a_presenter)
		{
			this.ThrowStarted();

			bool log = true;

			try
			{
				var session = ScreenSharingModule.Instance.GetSession(a_sessionId);

				// An unknown session id fails in GetSession while log is still true, so it is
				// logged here.
				log = false;

				await session.SetPresenterAsync(a_presenter).ConfigureAwait(false);
			}
			catch (Exception error)
			{
				if (log) Log.ScreenSharing.ERROR(() => $"{this}: {error}");
				throw;
			}
		}

		// ------------------------------------------------------------------------
		public async Task CloseSessionAsync(ATGuid a_sessionId)
		{
			this.ThrowStarted();

			bool log = true;

			try
			{
				var session = ScreenSharingModule.Instance.GetSession(a_sessionId);

				log = false;

				await session.CloseSessionAsync().ConfigureAwait(false);
			}
			catch (Exception error)
			{
				if (log) Log.ScreenSharing.ERROR(() => $"{this}: {error}");
				throw;
			}
		}

		// ------------------------------------------------------------------------
		public async Task AddOrUpdateMembersAsync(ATGuid a_sessionId, ATTScreenSharingMember[] a_members)
		{
			this.ThrowStarted();

			bool log = true;

			try
			{
				// Members are validated before the session lookup, so an invalid member is
				// reported even when the session id is also unknown.
				var members = ValidateMembers(a_sessionId, a_members);

				var session = ScreenSharingModule.Instance.GetSession(a_sessionId);

				log = false;

				await session.AddOrUpdateMembersAsync(members).ConfigureAwait(false);
			}
			catch (Exception error)
			{
				if (log) Log.ScreenSharing.ERROR(() => $"{this}: {error}");
				throw;
			}
		}

		// ------------------------------------------------------------------------
		public async Task RemoveMembersAsync(ATGuid a_sessionId, ATUri[] a_memberIds)
		{
			this.ThrowStarted();

			bool log = true;

			try
			{
				var session = ScreenSharingModule.Instance.GetSession(a_sessionId);

				log = false;

				await session.RemoveMembersAsync(a_memberIds).ConfigureAwait(false);
			}
			catch (Exception error)
			{
				if (log) Log.ScreenSharing.ERROR(() => $"{this}: {error}");
				throw;
			}
		}
		#endregion
		// ------------------------------------------------------------------------
		#region TelephonyService Internals
		// ------------------------------------------------------------------------
		/// ------------------------------------------------------------------------
		/// <summary>
		/// Start the ScreenSharingService and broadcasting events to a client/callback
		/// </summary>
		public void Start()
		{
			// Passing false skips the self check, which would always fail before Start; only the
			// module must already be started.
			this.ThrowStarted(false);

			// Only the caller that moves the flag from 0 to 1 continues; a second Start throws.
			if (0 != Interlocked.CompareExchange(ref m_started, 1, 0))
			{
				throw new InvalidOperationException("Already started!");
			}

			// The instance is registered only after the flag is set, so events the module routes
			// to it through RaiseEvent or SetInService are not dropped by the IsStarted check.
			ScreenSharingModule.Instance.AddService(this);

			var connectionState = ConnectionMonitorFactory.Instance.SimpleConnectionState;

			if (SimpleConnectionState.Online == connectionState)
			{
				// Waiting synchronously means Start returns only after the client has received
				// OnServiceChanged and the replay of existing sessions.
				SetInService(true, null, true);
			}

			Log.ScreenSharing.TRACE(() => $"{this}: Started, connectionState={connectionState}");
		}

		// ------------------------------------------------------------------------
		public void Stop() =>
			this.Stop(false, null);
		#endregion
		// ------------------------------------------------------------------------
		#region TelephonyScreenSharingService Internal
		// ------------------------------------------------------------------------
		private void ThrowStarted(bool a_checkSelf = true)
		{
			// Both the instance flag and the module's own started state are checked; either one
			// being false throws InvalidOperationException.
			if (a_checkSelf && false == this.IsStarted)
			{
				throw new InvalidOperationException("ScreenSharingService not started");
			}

			if (false == ScreenSharingModule.Instance.IsStarted)
			{
				throw new InvalidOperationException("ScreenSharingModule not started!");
			}
		}
		// ------------------------------------------------------------------------
		internal void RaiseEvent(Action<ITelephonyScreenSharingServiceCallback> a_callback, bool a_sync = false)
		{
			// Events for a stopped or never-started instance are dropped without error.
			if (!IsStarted)
			{
				return;
			}

			var task = m_eventQueue.EnqueueAction(() =>
			{
				try
				{
					// Exceptions from the client callback are logged and swallowed inside the
					// queued action, so the returned task does not carry them into task.Wait.
					a_callback(Callback.Interface);
				}
				catch (Exception error)
				{
					Log.ScreenSharing.ERROR(() => $"{this}: {error}");
				}
			});

			if (a_sync)
			{
				// With a_sync the caller blocks until the queued action has run.
				task.Wait();
			}
		}

		// ------------------------------------------------------------------------
		internal void SetInService(bool a_inService, string a_diagnostic, bool a_sync = false)
		{
			if (!IsStarted)
			{
				return;
			}

			var task = m_eventQueue.EnqueueAction(() =>
			{
				try
				{
					// The service state goes out before the sessions. The sessions snapshot is
					// taken when the queued action runs, not when SetInService is called.
					Callback.Interface.OnServiceChanged(a_inService, a_diagnostic);

					if (a_inService)
					{
						var sessions = ScreenSharingModule.Instance.SnapshotSessions();

						sessions.Values.ForEach(session =>
						{
							// Each session is reported to the client through OnSessionCreated,
							// using the state it has in the snapshot.
							Callback.Interface.OnSessionCreated(session.ServiceId, session.SessionId, session.Members.ToArray(), session.Flags, session.State, session.Diagnostic);
						});
					}
				}
				catch (Exception error)
				{
					Log.ScreenSharing.ERROR(() => $"{this}: {error}");
				}
			});

			if (a_sync)
			{
				task.Wait();
			}
		}

		// ------------------------------------------------------------------------
		private void Stop(bool a_fireServiceChanged, string a_diagnostic, bool a_sync = false)
		{
			// Only the caller that moves the flag from 1 to 0 continues. For example, OnDispose
			// after Stop() reads 0 and returns at once.
			if (1 != Interlocked.CompareExchange(ref m_started, 0, 1))
			{
				return;
			}

			if (a_fireServiceChanged)
			{
				// This enqueues directly because m_started is already 0, and RaiseEvent or
				// SetInService would now drop the event.
				var task = m_eventQueue.EnqueueAction(() =>
				{
					try
					{
						Callback.Interface.OnServiceChanged(false, a_diagnostic);
					}
					catch (Exception error)
					{
						Log.ScreenSharing.ERROR(() => $"{this}: {error}");
					}
				});

				if (a_sync)
				{
					task.Wait();
				}
			}

			// The module stops routing to this instance only after the final OnServiceChanged has
			// been queued.
			ScreenSharingModule.Instance.RemoveService(this);

			Log.ScreenSharing.TRACE(() => $"{this}: Stopped, diagnostic={a_diagnostic}, fireServiceChanged={a_fireServiceChanged}");
		}

		private ATTScreenSharingMember[] ValidateMembers(ATGuid a_sessionId, ATTScreenSharingMember[] a_members)
		{
			// Null or empty input is returned unchanged, so a session can receive null members.
			if (a_members == null || a_members.Length == 0)
			{
				return a_members;
			}

			var members = new System.Collections.Generic.List<ATTScreenSharingMember>();

			foreach (var member in a_members)
			{
				// Each member id is resolved to its XMPP address through the user manager.
				var converted = ConfigServices.UserManager.UserConvertToXmppAddress(member.MemberId, out var memberId);

				if (converted == false)
				{
					Log.ScreenSharing.WARNING(() => $"{this}: ScreenSharingSession({a_sessionId}): Invalid user {member}");

					// The first member that cannot be converted aborts the request with
					// ATSecurityException and no members are returned. The warning here is
					// followed by the caller's ERROR log, because the caller's log flag is still
					// true.
					throw new ATSecurityException(ATResourceString.CreateFormatString($"ScreenSharingSession({a_sessionId}): Invalid user {member}"));
				}

				// converted can only be true at this point, so the UpdateMemberId result carrying
				// the resolved address is what gets stored.
				members.Add(converted == true ? member.UpdateMemberId(memberId) : member);
			}

			return members.ToArray();
		}
		#endregion
	}
}
