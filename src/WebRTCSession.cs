/*
 * Manages one WebRTC call between a client and the FS internal PBX, from setup to teardown. The
 * client first calls InitSessionAsync to get a connection id. ConnectSessionAsync then creates the
 * FS session and waits until HandleStateChanged delivers FS's answer SDP. UpdateSessionAsync and
 * AddLocalCandidatesAsync send further SDP to FS, and SetMediaStateAsync, together with FS events,
 * moves the session to Connected, Destroyed or Failed. Most work that changes connection ids,
 * pending completions or state is enqueued on the per-session queue m_tasks. State changes go
 * through SetState, which keeps the static m_activeSessions registry in step and queues client
 * notifications.
 */
using System;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.StunTurn;
using CALBEREL.Atlas.Telephony;
using CALBEREL.Atlas.Telephony.PBX;
using CALBEREL.Atlas.Telephony.PBX.Internal;
using CALBEREL.Atlas.Telephony.WebRTC;
using CALBEREL.Atlas.TPL;
using CALBEREL.Atlas.User;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace CALBEREL.Atlas.Telephony
{

  /** This class handles one webRTC call */
  public sealed class WebRTCSession
  {
    // -------------------------------------------------------------
    #region Constants 

    private static readonly TimeSpan m_connectPendingTimeout = TimeSpan.FromSeconds(35);
    /// <summary>
    /// UpdateSessionAsync waits at most this long for FS to answer a media update with a matching
    /// transaction id, then throws TimeoutException.
    /// </summary>
    private static readonly TimeSpan m_mediaUpdatePendingTimeout = TimeSpan.FromSeconds(35);

    #endregion

    // -------------------------------------------------------------
    #region static 

    private static long s_nextTransactionId = 0;
    /// <summary>
    /// Shared by all instances and incremented once per construction, so each session's log context
    /// carries its own number.
    /// </summary>
    private static long s_instanceKey = 0;

    /// <summary>
    /// Holds the sessions that are in an active state, keyed by the FS connection id they had on
    /// entering Connecting. SetState adds and removes entries, so two active sessions cannot share
    /// one FS id.
    /// </summary>
    private static readonly ConcurrentDictionary<ATGuid, WebRTCSession> m_activeSessions = new ConcurrentDictionary<ATGuid, WebRTCSession>();

    #endregion 

    // -------------------------------------------------------------
    #region Fields

    // for management
    private TaskCompletionSource<string> m_connectPending;
    /// <summary>
    /// Bit mask for connect progress: the client's SetMediaStateAsync(Connected) sets 1 and FS's
    /// ConnectedEventArgs sets 2. Only the value 3 turns Connecting into Connected. It is reset to
    /// 0 at each connect.
    /// </summary>
    private int m_mediaStateConnected = 0;
    private readonly string m_logContext;
    /// <summary>
    /// Work that changes connection ids, pending completions or state is enqueued here rather than
    /// run on the caller's thread.
    /// </summary>
    private readonly ATTaskQueueEx m_tasks = new ATTaskQueueEx();
    /// <summary>
    /// Pending media updates keyed by transaction id. HandleStateChanged completes them from FS
    /// events, and UpdateSessionAsync removes its entry after waiting.
    /// </summary>
    private readonly ConcurrentDictionary<long, TaskCompletionSource<string>> m_mediaUpdatePending = new ConcurrentDictionary<long, TaskCompletionSource<string>>();
    /// <summary>
    /// Set only when target translation yields an FS id different from the client's. Otherwise the
    /// ConnectionIdFs getter falls back to ConnectionId.
    /// </summary>
    private ATGuid? m_connectionIdFs;
    private ATGuid? m_connectionIdFsActive; // same as Id used for FS sessions (only set if successfull with SetState!)
    /// <summary>
    /// Every session starts in Created with reason 0.
    /// </summary>
    private ValueTuple<ATTWebRTCSessionState, ATTWebRTCSessionStateReason> m_state = (ATTWebRTCSessionState.Created, 0);
    private readonly Object m_stateLock = new Object();

    #endregion

    // -------------------------------------------------------------
    #region Construction/Destruction

    internal WebRTCSession(WebRTCService a_service, String a_serviceLogContext, ATUri a_owner, ATTWebRTCSessionType a_type, String a_target, ValueTuple<ATGuid?, long?, string, ValueTuple<ATGuid, string>?> a_targetData, ValueTuple<ATGuid, string>? a_application)
    {
      Service = a_service ?? throw new ArgumentNullException(nameof(a_service));
      Owner = a_owner ?? throw new ArgumentNullException(nameof(a_owner));
      // OwnerGuid keeps its default value when Owner cannot be parsed.
      var guids = ATUserCltServices.TryParseXPhoneUserConstXmpp(Owner);
      if (guids != null)
        OwnerGuid = guids.Value.Item1;
      Type = a_type;
      Target = a_targetData;
      Application = a_application;
      // A fresh id for each instance, independent of ConnectionId, which InitSessionAsync assigns.
      Id = ATGuid.NewGuid();

      //
      if (a_serviceLogContext != default(String))
        a_serviceLogContext = a_serviceLogContext.TrimEnd(':', '.') + ".";
      // A service context of "Svc:" is trimmed and suffixed to "Svc.", so the fifth instance logs
      // as "Svc.WebRTCSession(5, owner)". A null context leaves only the session part.
      var key = Interlocked.Increment(ref s_instanceKey);
      m_logContext = $"{ a_serviceLogContext }WebRTCSession({ key }, { Owner })";

      // Keeps the raw a_target string, which the Target tuple does not contain.
      MonitorData = (Owner, Type, a_target);
    }

    #endregion

    // -------------------------------------------------------------
    #region Properties

    /// <summary><see cref="WebRTCService"/> handling this session</summary> 
    public WebRTCService Service { get; }

    /// <summary>Identifies the webRTC session</summary>
    /// <remarks>Not ID of FS session!</remarks>
    public ATGuid Id { get; }

    /// <summary>Session owner (XI user)</summary>
    public ATUri Owner { get; }

    /// <summary>Session owner guid (GUID_FmcUserRoot), set automatically from Owner</summary>
    internal ATGuid OwnerGuid { get; }

    /// <summary>Session type</summary>
    public ATTWebRTCSessionType Type { get; }

    /// <summary>Session Owner type (Target), released=null, "Broadcast", FMC User guid, external number</summary>
    public (ATGuid?, long?, String, ValueTuple<ATGuid, String>?) Target { get; }

    /// <summary>Connected application</summary>
    /// <returns>
    /// External/Regular XP-Client session=null
    /// FMC-XP Meeting session = meeting/meeting line guid</returns>
    public (ATGuid, String)? Application { get; }

    /// <summary>Connection ID to identify the session's second call (second media stream)</summary>
    /// <remarks>null if this session was not sucessfully released<br/>This ID is given to the client via API</remarks>  
    public ATGuid? ConnectionId { get; private set; }

    /// <summary>Connection ID used for the FS-InternalPBX</summary>
    /// <remarks>null if this session was not sucessfully released<br/> This ID is not visible via API, it is generated and managed internally</remarks>  
    public ATGuid? ConnectionIdFs
    {
      // Clearing the client id is therefore not enough to make this null. Release,
      // DisconnectSessionAsync and the Disconnected event clear both.
      get => m_connectionIdFs != default(ATGuid?) ? m_connectionIdFs : ConnectionId;
      private set => m_connectionIdFs = value;
    }

    /// <summary>Session monitor data send to 'WebRTCModule.OnSessionMonitorChanged()'</summary>
    public ValueTuple<ATUri, ATTWebRTCSessionType, string> MonitorData { get; }

    /// <summary>Protocol state of session</summary>
    /// <returns>state and reason</returns>
    public (ATTWebRTCSessionState, ATTWebRTCSessionStateReason) State
    {
      get
      {
        // The lock keeps state and reason from being read halfway through a write in SetState.
        lock (m_stateLock)
          return m_state;
      }
    }

    /// <summary>Setting session state to given one and notifying client via 'OnSessionChanged()'</summary>
    private void SetState(ATTWebRTCSessionState a_state, ATTWebRTCSessionStateReason a_reason = ATTWebRTCSessionStateReason.None)
    {
      (ATTWebRTCSessionState, ATTWebRTCSessionStateReason) state;

      // The check, the registry update and the assignment all happen under one lock. The client
      // notification is queued after the lock is released.
      lock (m_stateLock)
      {
        state = m_state;
        // A call with the same state but a different reason is ignored entirely: the reason is not
        // stored and no notification is sent.
        if (a_state == state.Item1)
          return;

        // Leaving the active states removes the entry under the key stored when the session became
        // active, even if ConnectionIdFs has changed since then.
        if (state.Item1.IsActive() && !a_state.IsActive())
        {
          if (m_connectionIdFsActive != null)
            m_activeSessions.TryRemove(m_connectionIdFsActive.Value, out _);
        }
        else
        if (!state.Item1.IsActive() && a_state == ATTWebRTCSessionState.Connecting)
        {
          // Entering Connecting from an inactive state registers the current FS id. If the key is
          // already held by this same session, that is tolerated. If another session holds it, the
          // method throws and the state stays unchanged.
          var key = ConnectionIdFs;
          if (key != null && !m_activeSessions.TryAdd(key.Value, this))
          {
            m_activeSessions.TryGetValue(key.Value, out var other);
            if (other != this)
              throw new InvalidOperationException($"{ m_logContext }: Active session { other?.m_logContext } with same ConnectionIdFs found!");
          }

          // Stored even when null, so the removal above is then skipped.
          m_connectionIdFsActive = key;
        }

        m_state = (a_state, a_reason);
        Log.WebRTC.INFO(() => $"{ m_logContext }: changed from { state } to { (a_state, a_reason) }");
      }

      // since Reason was introduced (and sent to client via API - changes in NonAPI - we would need to add state and reason to the check if the client should be informed again)
      // but for the moment to avoid risks for the PRC it is sufficent to inform the Client only if the new state is different
      RaiseOnSessionStateChanged(a_state, a_reason);
    }

    /// <summary>The client's original SDP</summary>
    public string ClientSDP { get; private set; }

    #endregion 

    // -------------------------------------------------------------
    #region Methods

    internal void Release(ATTWebRTCSessionState a_state = ATTWebRTCSessionState.Destroyed, ATTWebRTCSessionStateReason a_reason = ATTWebRTCSessionStateReason.None)
    {
      // The caller does not wait. The teardown runs later on the queue, and any failure is only
      // logged.
      m_tasks.EnqueueAction(() =>
      {
        try
        {
          Log.WebRTC.TRACE(() => $"{ m_logContext }: Releasing { m_state } / { a_reason }");
          var connectionId = ConnectionId;
          var connectionIdFs = ConnectionIdFs;
          // Activity is captured before the ids are cleared, because the delete below depends on
          // it.
          var (state, _) = State;
          var wasActive = state.IsActive();
          ConnectionId = default;
          ConnectionIdFs = default;
          WebRTCModule.Instance.RemoveSession(connectionIdFs);
          // A cancelled connect waiter makes ConnectSessionAsync throw TaskCanceledException, and
          // a cancelled update makes UpdateSessionAsync fail.
          m_connectPending?.TrySetCanceled();
          m_mediaUpdatePending.Values.ForEach(x => x.TrySetCanceled());
          // A Failed release of a session that never became active is reported as Destroyed.
          if (a_state == ATTWebRTCSessionState.Failed && !wasActive)
            a_state = ATTWebRTCSessionState.Destroyed;
          SetState(a_state, a_reason);

          try
          {
            // FS is asked to delete only sessions that were active. The returned task is not
            // awaited, so the catch below only sees exceptions thrown before the call returns.
            if (connectionIdFs != default && wasActive)
              WebRTCModule.Instance.SessionManager?.DeleteAsync(connectionIdFs.Value.Guid).ConfigureAwait(false);
          }
          catch (Exception ex)
          {
            Log.WebRTC.WARNING(() => $"{ m_logContext }: {ex}");
            SetState(ATTWebRTCSessionState.Failed, a_reason);
          }
        }
        catch (Exception ex)
        {
          Log.WebRTC.ERROR(() => $"{ m_logContext }: {ex}");
        }
      });
    }

    /// <summary>
    /// Promote maps to FmcPromoted and UpdateUser to FmcUpdated; every other type maps to Regular.
    /// </summary>
    private static SessionType ConvertType(ATTWebRTCSessionType a_type)
    {
      switch (a_type)
      {
        case ATTWebRTCSessionType.Promote: return SessionType.FmcPromoted;
        case ATTWebRTCSessionType.UpdateUser: return SessionType.FmcUpdated;
        default: return SessionType.Regular;
      }
    }

    #endregion

    // -------------------------------------------------------------
    #region API

    internal async Task<ATGuid> InitSessionAsync(string a_sdp)
    {
      try
      {
        var result = await m_tasks.EnqueueFunc2(() =>
        {
          // Allowed again only after Release, DisconnectSessionAsync or a Disconnected event has
          // cleared ConnectionId.
          if (ConnectionId != null)
            throw new InvalidOperationException($"{ m_logContext}: InitSession already called");

          Log.WebRTC.TRACE(() => { return $"{ m_logContext }: Initializing sdp={Environment.NewLine}{ a_sdp }"; });

          // Create NEW connection-ID for second stream
          ConnectionId = ATGuid.NewGuid();
          ClientSDP = a_sdp;
          // A Destroyed session stays Destroyed. Otherwise the state returns to Created, which
          // does nothing if it is already Created.
          if (State.Item1 != ATTWebRTCSessionState.Destroyed)
            SetState(ATTWebRTCSessionState.Created);
          return Task.FromResult(ConnectionId.Value);
        });

        return result;
      }
      catch (Exception ex)
      {
        Log.WebRTC.ERROR(() => { return $"{ m_logContext }: {ex}"; });
        throw; // rethrow
      }
    }

    internal async Task<String> ConnectSessionAsync(ATGuid a_connectionId)
    {
      // Tells the outer catch to record Failed/Error. It becomes true only after the target
      // resolves, and is cleared where Release reports the failure itself.
      var setState = false;
      // Supplied by the screen-sharing translation and invoked only after FS's answer SDP has
      // arrived.
      Action raiseConnecting = null;
      try
      {
        await m_tasks.EnqueueFunc(async () =>
        {
          // Throws unless InitSessionAsync ran and a_connectionId matches the id it returned.
          ValidateConnection(a_connectionId);
          if (m_connectPending != null)
            throw new InvalidOperationException($"{ m_logContext }: ConnectSession already pending");

          // The FS id equals the client's connection id unless the target translation below
          // replaces it.
          ATGuid connectionIdFs = a_connectionId;

          // Target precedence is the explicit string, then the guid, then the number, then Item4
          // through translation. For example, (null, 4711, null, null) yields "4711".
          var target = Target.Item3;
          if (target == default)
          {
            if (Target.Item1 != null)
              target = Target.Item1.ToString();
            else
            if (Target.Item2 != null)
              target = Target.Item2.ToString();
          }

          if (target == null && Target.Item4 != null)
          {
            // Meetings, Groups: Static Meeting Target
            (target, connectionIdFs, raiseConnecting) = await ScreenSharingModule.Instance.TranslateWebRTCTargetAsync(Owner, Target.Item4.Value).ConfigureAwait(false);
          }

          // no external user selected
          if (target == null)
          {
            // setState is still false here, so the outer catch leaves this TargetInvalid reason in
            // place.
            SetState(ATTWebRTCSessionState.Failed, ATTWebRTCSessionStateReason.TargetInvalid);
            throw new ArgumentOutOfRangeException($"{ m_logContext }: Invalid target {Target}");
          }

          m_mediaStateConnected = 0;
          setState = true;
          Log.WebRTC.INFO(() => $"{ m_logContext }: Connecting...");

          try
          {
            var sessionManager = ValidateSessionManager();
            // Registers with the module under the FS id before FS is asked to create the session.
            WebRTCModule.Instance.AddSession(this, connectionIdFs);

            // Created before CreateAsync, so HandleStateChanged has a waiter to complete when FS
            // answers.
            m_connectPending = new TaskCompletionSource<string>();

            // Must be set before SetState(Connecting), because SetState registers the session in
            // m_activeSessions under ConnectionIdFs.
            if (connectionIdFs != a_connectionId)
              ConnectionIdFs = connectionIdFs;

            // 'Connecting' similar to what happens in SIP/H.323 sessions
            SetState(ATTWebRTCSessionState.Connecting);
            // FS receives the owner, the display name, the FS id, the mapped session type, the
            // resolved target and the client's SDP.
            await sessionManager.CreateAsync(Owner.Value, Services.GetUserDisplayName(Owner), connectionIdFs.Guid, Guid.Empty, null, ConvertType(Type),
              target, ClientSDP).ConfigureAwait(false);
          }
          catch (Exception e)
          {
            // clean + rethrow
            ConnectionIdFs = default;
            // Rolls back the registration and the waiter. The state may still be Connecting, and
            // the outer catch then sets Failed/Error.
            WebRTCModule.Instance.RemoveSession(connectionIdFs);
            m_connectPending = default;
            Log.WebRTC.ERROR(() => $"{ m_logContext }: {e}");
            throw;
          }
        }).ConfigureAwait(false);

        // Wait until peer conncted or timeout
        try
        {
          // The wait runs after the queued delegate has finished, so other queued work such as
          // HandleStateChanged can run meanwhile.
          var result = await Task.WhenAny(m_connectPending.Task, Task.Delay(m_connectPendingTimeout)).ConfigureAwait(false);
          if (result == m_connectPending.Task)
          {
            // Connected, local SDP is availabel
            raiseConnecting?.Invoke();
            // Returns FS's SDP. If HandleStateChanged set an ApplicationException instead,
            // GetResult rethrows it and the outer catch handles it.
            return m_connectPending.Task.GetAwaiter().GetResult();
          }
          else
          {
            // Release queues its own Failed/TimeOut state, so the outer catch must not also set
            // Error.
            setState = false;  // informs client itself
            Release(ATTWebRTCSessionState.Failed, ATTWebRTCSessionStateReason.TimeOut);
            throw new TimeoutException();
          }
        }
        catch (TaskCanceledException)
        {
          setState = false; // informs client itself
          Release(ATTWebRTCSessionState.Failed, ATTWebRTCSessionStateReason.Canceled);
          throw;
        }
        finally
        {
          // Cleared in every outcome, so a later ConnectSessionAsync is not rejected as already
          // pending.
          m_connectPending = null;
        }
      }
      catch (Exception ex)
      {
        Log.WebRTC.ERROR(() => $"{ m_logContext }: {ex}");
        // Reached for failures after target resolution that Release did not report, such as an
        // FS-reported error or a CreateAsync exception.
        if (setState)
          SetState(ATTWebRTCSessionState.Failed, ATTWebRTCSessionStateReason.Error);

        throw; // rethrow
      }
    }

    internal async Task DisconnectSessionAsync(ATGuid a_connectionId)
    {
      try
      {
        await m_tasks.EnqueueFunc(async () =>
        {
          Log.WebRTC.INFO(() => $"{ m_logContext }: Disconnecting...");
          // Validation must come before the ids are cleared, because it reads them.
          var connectionId = ValidateConnection(a_connectionId);
          var sessionManager = ValidateSessionManager();

          // Clearing the ids first means late FS events no longer match in HandleStateChanged.
          ConnectionId = default;
          ConnectionIdFs = default;
          m_connectPending?.TrySetCanceled();
          m_mediaUpdatePending.Values.ForEach(x => x.TrySetCanceled());

          // deleting session and send(!) disconnect message to FS
          try
          {
            WebRTCModule.Instance.RemoveSession(connectionId);
            // FS is told to delete only when it holds a live session.
            if (State.Item1 == ATTWebRTCSessionState.Connected || State.Item1 == ATTWebRTCSessionState.Connecting)
            {
              await sessionManager.DeleteAsync(connectionId.Guid).ConfigureAwait(false);
            }
          }
          finally
          {
            // Destroyed is set even if DeleteAsync throws; that exception still reaches the
            // caller.
            SetState(ATTWebRTCSessionState.Destroyed);
          }
        });
      }
      catch (Exception ex)
      {
        Log.WebRTC.ERROR(() => $"{ m_logContext }: {ex}");
        throw; // rethrow
      }
    }

    internal async Task AddLocalCandidatesAsync(ATGuid a_connectionId, string a_sdp)
    {
      try
      {
        // hand the client's local candidates on to FS; its answer carries no new media
        await m_tasks.EnqueueFunc(async () =>
        {
          // The FS id returned here may differ from a_connectionId.
          var connectionId = ValidateConnection(a_connectionId);
          // Unlike UpdateSessionAsync, candidates are also accepted while still Connecting.
          if (State.Item1 != ATTWebRTCSessionState.Connecting && State.Item1 != ATTWebRTCSessionState.Connected)
            throw new InvalidOperationException($"{ m_logContext }: Adding candidates failed, session is not connecting or connected");

          Log.WebRTC.TRACE(() => $"{ m_logContext }: Adding local candidates");
          var sessionManager = ValidateSessionManager();
          // A transaction id is used, but no pending entry is registered, so an UpdateEventArgs
          // answer to it finds nothing to complete.
          await sessionManager.MediaUpdateAsync(connectionId.Guid, a_sdp, Interlocked.Increment(ref s_nextTransactionId)).ConfigureAwait(false);
        });
      }
      catch (Exception ex)
      {
        Log.WebRTC.ERROR(() => $"{ m_logContext }: {ex}");
        throw; // rethrow
      }
    }

    internal async Task<string> UpdateSessionAsync(ATGuid a_connectionId, string a_sdp)
    {
      try
      {
        // The counter is shared by all sessions, so ids are unique across the process.
        var transactionId = Interlocked.Increment(ref s_nextTransactionId);
        TaskCompletionSource<string> mediaUpdate = null;

        // start the media update
        await m_tasks.EnqueueFunc(async () =>
        {
          var connectionId = ValidateConnection(a_connectionId);
          if (State.Item1 != ATTWebRTCSessionState.Connected)
            throw new InvalidOperationException($"{ m_logContext }: Updating session failed, session is not connected");

          Log.WebRTC.TRACE(() => $"{ m_logContext }: Updating");
          var sessionManager = ValidateSessionManager();
          // Both branches create a fresh completion source, replacing any entry already held under
          // this id.
          mediaUpdate = m_mediaUpdatePending.AddOrUpdate(transactionId, k => new TaskCompletionSource<string>(),
            (k, v) => new TaskCompletionSource<string>());
          try
          {
            await sessionManager.MediaUpdateAsync(connectionId.Guid, a_sdp, transactionId).ConfigureAwait(false);
          }
          catch
          {
            // On a send failure the entry is removed, so HandleStateChanged cannot complete it.
            m_mediaUpdatePending.TryRemove(transactionId, out mediaUpdate);
            mediaUpdate = null;
            throw;
          }
        });

        // wait until media updated
        try
        {
          // Waiting outside the queue lets HandleStateChanged run and complete mediaUpdate.
          var result = await Task.WhenAny(mediaUpdate.Task, Task.Delay(m_mediaUpdatePendingTimeout)).ConfigureAwait(false);
          // Result wraps an exception set by HandleStateChanged, or a cancellation, in an
          // AggregateException.
          if (result == mediaUpdate.Task)
            return mediaUpdate.Task.Result;
          else
            throw new TimeoutException();
        }
        finally
        {
          // The entry is removed whatever the outcome, so the dictionary does not keep finished
          // transactions.
          m_mediaUpdatePending.TryRemove(transactionId, out _);
        }
      }
      catch (Exception ex)
      {
        Log.WebRTC.ERROR(() => $"{ m_logContext }: {ex}");
        throw; // rethrow
      }
    }

    internal async Task SetMediaStateAsync(ATGuid a_connectionId, ATTWebRTCSessionState a_state)
    {
      try
      {
        await m_tasks.EnqueueAction(() =>
        {
          ValidateConnection(a_connectionId);

          // Connected sets bit 1 of the connect mask, Destroyed and Failed go to disconnect
          // handling, and any other state is ignored.
          switch (a_state)
          {
            case ATTWebRTCSessionState.Connected:
              UpdateMediaStateConnected(1);
              break;

            case ATTWebRTCSessionState.Destroyed:
            case ATTWebRTCSessionState.Failed:
              UpdateMediaStateDisconnected(a_state);
              break;
          }
        });
      }
      catch (Exception ex)
      {
        Log.WebRTC.ERROR(() => $"{ m_logContext }: Setting media-state failed, Error: {ex}");
        throw;
      }
    }

    internal Task<ATTWebRTCConfig> GetConfigAsync()
    {
      try
      {
        // client started a call and passed a meeting id/line
        ATGuid? meetingLine = null;
        // The meeting line is looked up only when the target carries a guid or a number. A missing
        // ConferenceLine gives null.
        if (Target.Item1 != null || Target.Item2 != null)
          meetingLine = Service.Root.ConferenceLine?.FindConferenceOrganizer(Target.Item1, Target.Item2);

        // Falls back to the default guid when the template yields no TURN server.
        var templateGuid = ConfigServices.GetFirstTurnServerGuidFromTelephonyTemplate(meetingLine, OwnerGuid).GetValueOrDefault();

        // The order is STUN first, then TURN. Null entries are filtered out below, so the config
        // holds zero to two URIs.
        var onlys = new List<ATUri>()
        {
          /* 1. stun */
          ATStunTurnSettingsManager.Instance.GetDefaultStunUri()?.Item2,
          /* 2. turn */
          ATStunTurnSettingsManager.Instance.GetStunTurnUri(templateGuid)?.Item2
        };

        return Task.FromResult(
         new ATTWebRTCConfig(
          onlys.Where(x => x != null).ToArray(), ATTWebRTCConfigFlags.None));
      }
      catch (Exception ex)
      {
        Log.WebRTC.ERROR(() => { return $"{ m_logContext }: {ex}"; });
        throw; // rethrow
      }
    }

    #endregion

    // -------------------------------------------------------------
    #region Notifications

    internal void HandleStateChanged(SessionEventArgs a_event)
    {
      // Runs on the queue, and exceptions are swallowed. The event passes through several
      // independent switches, so one event can affect a pending connect, pending updates and state
      // at once.
      m_tasks.EnqueueAction(() =>
      {
        try
        {
          var connnId = a_event.ConnectionID;
          var connectionIdFs = ConnectionIdFs;
          // Events for another FS id are dropped. With no FS id, the comparison is against the
          // default value.
          if (connnId != connectionIdFs.GetValueOrDefault().Guid)
            return;

          switch (a_event)
          {
            case ConnectingEventArgs c:
            {
              // A Connecting event without SDP returns here and so skips all the switches below as
              // well.
              if (string.IsNullOrWhiteSpace(c.SDP))
                return;

              m_connectPending?.TrySetResult(c.SDP);
              break;
            }

            default:
              // Any event other than Connecting fails a pending connect. TrySetException does
              // nothing if the waiter has already completed.
              m_connectPending?.TrySetException(new ApplicationException($"{ m_logContext }: Connect failed. Check FS Log for details (Is the RTP port range sufficient?). SessionType: { a_event.Type }, EventType: { a_event.EventType }"));
              break;
          }

          switch (a_event)
          {
            case UpdateEventArgs up:
            {
              // Only the transaction named by the event is completed.
              if (m_mediaUpdatePending.TryGetValue(up.TransactionID, out var p))
                p.TrySetResult(up.SDP);
            }
            break;
          }

          switch (a_event)
          {
            case ConnectedEventArgs co:
              UpdateMediaStateConnected(2);
              break;

            default:
              // Every non-Connected event fails all pending updates. An update event for
              // transaction 7 first completes 7 above, then fails a pending 8 here, while 7 keeps
              // its result.
              m_mediaUpdatePending.Values.ForEach(x =>
              {
                x.TrySetException(new ApplicationException($"{ m_logContext }: Update failed. SessionType: { a_event.Type }, EventType: { a_event.EventType }"));
              });
              break;
          }

          switch (a_event)
          {
            case FailedEventArgs f:
              // The Failed state takes the default reason None.
              SetState(ATTWebRTCSessionState.Failed);
              break;
          }

          switch (a_event)
          {
            case DisconnectedEventArgs d:
              // Clearing both ids after Destroyed makes later events for this FS id fall through
              // the match check.
              SetState(ATTWebRTCSessionState.Destroyed, ATTWebRTCSessionStateReason.None);
              ConnectionId = null;
              ConnectionIdFs = null;
              break;
          }
        }
        catch
        {
        }
      });
    }

    internal ATTWebRTCSessionDTO GetMonitorOnSessionStateChanged(ATTWebRTCSessionDTO a_data = null)
    {
      // With no input, a DTO is built from the current state. A given DTO only gets MonitorData
      // filled in when it has none.
      if (a_data == null)
      {
        a_data = new ATTWebRTCSessionDTO(Id, ConnectionId.GetValueOrDefault())
        {
          State = State.Item1,
          Reason = State.Item2,
          MonitorData = MonitorData,
        };
      }
      else
      {
        if (a_data.MonitorData == null)
          a_data.MonitorData = MonitorData;
      }

      return a_data;
    }

    internal void RaiseMonitorOnSessionStateChanged(WebRTCService a_service)
    {
      // The owning service already receives these changes through RaiseOnSessionChanged.
      if (a_service == Service)
        return;

      m_tasks.EnqueueAction(() =>
      {
        try
        {
          a_service.RaiseOnSessionChanged(GetMonitorOnSessionStateChanged());
        }
        catch
        {
        }
      });
    }

    private void RaiseOnSessionStateChanged(ATTWebRTCSessionState a_state, ATTWebRTCSessionStateReason? a_reason)
    {
      // The DTO carries the ConnectionId as of this call. Release clears it before calling
      // SetState, so release notifications carry the default id.
      RaiseOnSessionChanged(new ATTWebRTCSessionDTO(Id, ConnectionId.GetValueOrDefault())
      {
        State = a_state,
        Reason = a_reason,
      });
    }

    private void RaiseOnSessionChanged(ATTWebRTCSessionDTO a_data)
    {
      // Queued, so a SetState call made inside a queued delegate notifies only after that delegate
      // ends. The service and the module are both told, and failures are swallowed.
      m_tasks.EnqueueAction(() =>
      {
        try
        {
          Service.RaiseOnSessionChanged(a_data);
          WebRTCModule.Instance.RaiseOnSessionMonitorChanged(this, a_data);
        }
        catch
        {
        }
      });
    }

    #endregion

    // -------------------------------------------------------------
    #region Helpers

    private ATGuid ValidateConnection(ATGuid a_connectionId)
    {
      // Returns the FS id, which can differ from the client's id when the target translation
      // replaced it.
      var connectionIdFs = ConnectionIdFs;
      if (ConnectionId == null || connectionIdFs == null)
        throw new InvalidOperationException("InitSession not called");
      if (ConnectionId != a_connectionId)
        throw new ArgumentOutOfRangeException(nameof(a_connectionId), $"Invalid connection {a_connectionId}");

      return connectionIdFs.Value;
    }

    private FsInternalSessionManager ValidateSessionManager()
    {
      // A missing manager raises a plain Exception, and one that is not Running raises
      // InvalidOperationException.
      var sessionManager = WebRTCModule.Instance.SessionManager;
      if (sessionManager == null)
        throw new Exception("FsInternalPbx is not ready yet");
      if (sessionManager.State != ServiceState.Running)
        throw new InvalidOperationException("FsInternalPbx is out of service");
      return sessionManager;
    }

    private void UpdateMediaStateConnected(int a_mediaState)
    {
      // Bits reported outside Connecting are dropped, not saved for later.
      if (State.Item1 != ATTWebRTCSessionState.Connecting)
        return;

      // Bits accumulate: client 1 and then FS 2 give 3, which connects. Repeating 1 leaves the
      // mask at 1.
      m_mediaStateConnected |= a_mediaState;
      Log.WebRTC.INFO(() => $"{ m_logContext }: media-state { a_mediaState } -> { m_mediaStateConnected }");
      const int fullyConnected = 3;
      if ((m_mediaStateConnected & fullyConnected) == fullyConnected)
      {
        // Currently no way to send attr=media-state-connected SDP message fro FS to client
        // Set that state here when the client says hello acknowledging the clients media state
        // (unfortuntately we don't know if it is a video or audio source!)
        SetState(ATTWebRTCSessionState.Connected);
      }
    }

    private void UpdateMediaStateDisconnected(ATTWebRTCSessionState a_state)
    {
      // Only active sessions react. The Release call is queued and runs after the current
      // delegate; because the session is active here, a Failed state stays Failed.
      if (!State.Item1.IsActive())
        return;

      // Reports if tab-switch was executed on the client
      if (a_state == ATTWebRTCSessionState.Destroyed || a_state == ATTWebRTCSessionState.Failed)
      {
        Log.WebRTC.INFO(() => $"{ m_logContext }: Client reports media-disconnect { a_state }");
        // informs client itself that session is destroyed
        Release(a_state, ATTWebRTCSessionStateReason.MediaDestroyed);
      }
    }

    #endregion
  }
}
