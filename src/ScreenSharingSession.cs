/*
 * Tracks one screen-sharing session on the client and keeps it in step with a server reached
 * through ScreenSharingModule.Instance.ScreenSharingService. The public async methods send create,
 * presenter, close and member requests. OnSessionEvent applies incoming events to the member list
 * and the session state. Members are held three ways: the immutable Members list that callers
 * read, m_membersById for lookups with a Local flag for members without connections, and
 * m_membersPendingById, which holds requested member data until a matching add or update event
 * uses it up. m_state is written only inside SetState, under m_stateLock; SetState raises
 * OnSessionState, wakes WaitCreatedAsync and removes a closed session from the module. With the
 * AutoContinue flag, a server close starts a new creation round under the next "tscsh-" index
 * instead of ending the session.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Telephony.ScreenSharing;
using FreeSwitch.EventSocket.ScreenSharing;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// The constructor is internal, so instances come only from inside the assembly. All network
    /// work goes through the module's ScreenSharingService, and all notifications go through
    /// RaiseServiceEvent callbacks keyed by SessionId.
    /// </summary>
    public sealed class ScreenSharingSession
    {
        /// <summary>
        /// Rejects empty service and session ids with ArgumentNullException. A null member array
        /// gives an empty member list. SessionIdString starts at index 0 here and is formatted
        /// without the diagnostic, while HandleAutoContinue passes the diagnostic for later rounds.
        /// </summary>
        internal ScreenSharingSession(ATGuid a_serviceId, ATGuid a_sessionId, ATTScreenSharingMember[] a_members = null, ATTScreenSharingSessionFlags a_flags = ATTScreenSharingSessionFlags.None, string a_diagnostic = null)
        {
            if (a_serviceId.IsEmptyGuid)
            {
                throw new ArgumentNullException(nameof(a_serviceId));
            }

            if (a_sessionId.IsEmptyGuid)
            {
                throw new ArgumentNullException(nameof(a_sessionId));
            }

            this.ServiceId = a_serviceId;
            this.SessionId = a_sessionId;

            this.Flags = a_flags;
            this.Diagnostic = a_diagnostic;
            this.SessionIdString = FormatSessionIdString(this.SessionId, 0);

            // ToDictionary throws ArgumentException when two initial members share a MemberId, so
            // the array must hold unique ids.
            Dictionary<ATUri, ATTScreenSharingMember> dictMembers = a_members != null ? a_members.ToDictionary(m => m.MemberId) : null;
            this.Members = dictMembers == null ? ImmutableList<ATTScreenSharingMember>.Empty : ImmutableList<ATTScreenSharingMember>.Empty.AddRange(dictMembers.Values);
            // Enters each initial member in m_membersById. With a_updateLocal and no a_setLocal,
            // its Local flag is true exactly when it has no connections.
            this.Members.ForEach(x => UpdateMembersById(x, a_updateLocal: true));

            // Fixed at construction, so after an auto-continue the log context still shows the
            // index-0 id string even though SessionIdString has moved on.
            this.m_logContext = this.Diagnostic == null
                ? $"{nameof(ScreenSharingSession)}({this.SessionId}/{this.SessionIdString})"
                : $"{nameof(ScreenSharingSession)}({this.SessionId}/{this.SessionIdString}/{this.Diagnostic})";

            Log.ScreenSharing
                .TRACE(() => $"{this}: Created, flags={this.Flags}");
        }

        // automatic continue of session handling
        private bool HandleAutoContinue()
        {
            // Returns true only when the session has been reset for a new round. False tells the
            // SessionClosed branch to move to Closed. It declines when CloseSessionAsync has set
            // m_releasePending, when AutoContinue is not set, or when SessionIdString cannot be
            // parsed. Example: "tscsh-0-{id}" becomes "tscsh-1-{id}-{diagnostic}". Events still
            // carrying the old string then fail OnSessionEvent's id check.
            if (m_releasePending || this.Flags.HasFlag(ATTScreenSharingSessionFlags.AutoContinue) == false)
            {
                return false;
            }

            // parse current index
            if (TryParseSessionIdString(this.SessionIdString, out _, out int currentIndex) == false)
            {
                // An unparsable id string means no index to increment, so the session is closed
                // normally.
                return false;
            }

            // update session id explicit before continue
            this.SessionIdString = FormatSessionIdString(this.SessionId, currentIndex + 1, this.Diagnostic);

            // The new SessionIdString is set before the members are reset and before
            // CreateSessionAsync runs, so the create request and the events it answers use the new
            // round's id.
            try
            {
                // set all members to pending
                foreach (ATTScreenSharingMember member in this.Members)
                {
                    // foreach walks the immutable list captured at loop start, so reassigning
                    // this.Members inside the loop is allowed. Each Replace builds a new list with
                    // that member's connections set to Pending.
                    ATTScreenSharingMember memberUpdate = member.UpdateSetConnectionState(ATTScreenSharingConnectionState.Pending);
                    this.Members = this.Members.Replace(member, memberUpdate);
                    this.UpdateMembersById(memberUpdate, a_updateLocal: true);
                }

                // notify
                ScreenSharingModule.Instance
                    .RaiseServiceEvent(callback => callback.OnMembersAddOrUpdate(this.SessionId, this.Members.ToArray()));

                // set session state to initial
                this.SetState(ATTScreenSharingSessionState.Created);

                // create session (async)
                Log.ScreenSharing.TRACE($"{this}: {nameof(HandleAutoContinue)} pending...");
                // SetState(Created) above is one of the backward moves SetState allows, and only
                // because of AutoContinue. It also installs a fresh completion source for
                // WaitCreatedAsync. CreateSessionAsync then runs without being awaited here and
                // logs its own failures.
                ATCSServices.Forget(this.CreateSessionAsync(nameof(HandleAutoContinue)));
            }
            catch (Exception e)
            {
                // Any failure while resetting ends auto-continue; returning false makes the caller
                // set Closed.
                Log.ScreenSharing
                    .ERROR(() => $"{this}: {e}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prefix for every log line, returned by ToString.
        /// </summary>
        private readonly string m_logContext;
        /// <summary>
        /// Set only by CloseSessionAsync and never cleared here. Once set, HandleAutoContinue
        /// declines, so the next server close ends the session.
        /// </summary>
        private bool m_releasePending;
        /// <summary>
        /// Makes sure one CreateSessionAsync call per round sends the server request. It is set
        /// under m_stateLock and cleared by any applied SetState or by a creator whose request
        /// failed.
        /// </summary>
        private bool m_createPending;

        /// <summary>
        /// Example: (id, 2, "a:b") gives "tscsh-2-{id}-a_b". Colons in the diagnostic become
        /// underscores, and a null or empty diagnostic leaves the suffix off.
        /// </summary>
        internal static string FormatSessionIdString(ATGuid a_sessionId, int a_sessionIndex, string a_diagnostic = null)
        {
            // NOTE: "tscsh-{index}-{uuid}-{diagnostic}"
            return string.IsNullOrEmpty(a_diagnostic) == false
                ? $"tscsh-{a_sessionIndex}-{a_sessionId}-{a_diagnostic.Replace(':', '_')}"
                : $"tscsh-{a_sessionIndex}-{a_sessionId}";
        }

        /// <summary>
        /// Reverses FormatSessionIdString apart from the diagnostic, which is ignored. The index is
        /// the text between position 6 and the next '-'. Exactly the 36 characters after that dash
        /// are parsed as the ATGuid. Example: "tscsh-12-..." gives iZ = 8 and index 12, and the id
        /// is read from positions 9 to 44, so the string needs at least 45 characters.
        /// </summary>
        internal static bool TryParseSessionIdString(string a_sessionIdString, out ATGuid a_sessionId, out int a_sessionIndex)
        {
            if (string.IsNullOrEmpty(a_sessionIdString) == false
                && a_sessionIdString.Length > 20
                && a_sessionIdString.StartsWith("tscsh-"))
            {
                int iZ = a_sessionIdString.IndexOf('-', 6);
                // iZ > 6 rejects an empty index such as "tscsh--...". An index with a leading '-'
                // therefore never parses.
                if (iZ > 6 && int.TryParse(a_sessionIdString.Substring(6, iZ - 6), out a_sessionIndex) && a_sessionIdString.Length >= iZ + 1 + 36)
                {
                    return ATGuid.TryParse(a_sessionIdString.Substring(iZ + 1, 36), out a_sessionId);
                }
            }

            // On any failure both outputs are reset to ATGuid.Empty and 0.
            a_sessionId = ATGuid.Empty;
            a_sessionIndex = 0;
            return false;
        }

        /// <summary>
        /// Returns the construction-time context, used by every log line in this class.
        /// </summary>
        public override string ToString()
        {
            return this.m_logContext;
        }

        /// <summary>
        /// a_internal affects only the removal branch: when it is false, members flagged Local
        /// cannot be removed. Each branch replaces entries in both Members and m_membersById and
        /// then notifies listeners. A notification is raised even when no member in the event
        /// matched, with an empty array.
        /// </summary>
        internal void OnSessionEvent(SessionEventArgs a_event, bool a_internal)
        {
            try
            {
                Log.ScreenSharing
                    .TRACE(() => $"{this}: Event {a_event?.GetType()} received, state={this.State}, internal={a_internal}");

                // valid event?
                if (this.State >= ATTScreenSharingSessionState.Closed || a_event.ID != this.SessionIdString)
                {
                    // Drops events once the session is Closed or later, and events whose id
                    // belongs to another round, for example one from before an auto-continue.
                    return;
                }

                if (a_event is MembersAddedEventArgs membersAdded)
                {
                    // add members and notify
                    List<ATTScreenSharingMember> addOrUpdateMembers = new List<ATTScreenSharingMember>();

                    // Applies only members that AddOrUpdateMembersAsync first registered as
                    // pending. The pending entry is removed, so a repeated event for the same
                    // member is skipped.
                    foreach (Member member in membersAdded.Members)
                    {
                        // The XMPP string is wrapped as a user ATUri. Every map lookup depends on
                        // ATUri equality with the stored MemberId.
                        ATUri memberId = new ATUri(member.XMPP, ATUri.UriKind.User);
                        if (TryGetPendingMember(memberId, out ATTScreenSharingMember memberPending, a_remove: true) == false)
                        {
                            continue;
                        }

                        memberPending = memberPending.UpdateSetConnectionState(ATTScreenSharingConnectionState.Pending);
                        // A known member is replaced in place; an unknown one is appended.
                        if (TryGetMember(memberId, out ATTScreenSharingMember memberOld) == true)
                        {
                            this.Members = this.Members.Replace(memberOld, memberPending);
                        }
                        else
                        {
                            this.Members = this.Members.Add(memberPending);
                        }

                        // a_updateLocal recomputes Local from the new member's connection count.
                        this.UpdateMembersById(memberPending, a_updateLocal: true);
                        addOrUpdateMembers.Add(memberPending);
                    }

                    ScreenSharingModule.Instance
                        .RaiseServiceEvent(callback => callback.OnMembersAddOrUpdate(this.SessionId, addOrUpdateMembers.ToArray()));
                }
                else if (a_event is MembersRemovedEventArgs membersRemoved)
                {
                    // remove members and notify
                    List<ATUri> removedMembers = new List<ATUri>();

                    foreach (Member member in membersRemoved.Members)
                    {
                        ATUri memberId = new ATUri(member.XMPP, ATUri.UriKind.User);
                        // Non-internal removals cannot touch Local members, because TryGetMember
                        // hides them.
                        if (TryGetMember(memberId, out ATTScreenSharingMember memberOld, a_filterLocal: a_internal == false) == false)
                        {
                            continue;
                        }

                        // The member leaves both the list and the lookup map so that later events
                        // cannot find it.
                        this.Members = this.Members.Remove(memberOld);
                        this.UpdateMembersById(memberOld, a_remove: true);
                        removedMembers.Add(memberOld.MemberId);
                    }

                    ScreenSharingModule.Instance
                        .RaiseServiceEvent(callback => callback.OnMembersRemove(this.SessionId, removedMembers.ToArray()));
                }
                else if (a_event is MembersUpdatedEventArgs membersUpdated)
                {
                    // update (only) members and notify
                    List<ATTScreenSharingMember> updateMembers = new List<ATTScreenSharingMember>();

                    foreach (Member member in membersUpdated.Members)
                    {
                        ATUri memberId = new ATUri(member.XMPP, ATUri.UriKind.User);
                        // The pending entry is removed first. Because || short-circuits, the entry
                        // is used up even when the member is unknown and the update is then
                        // skipped.
                        if (TryGetPendingMember(memberId, out ATTScreenSharingMember memberPending, a_remove: true) == false
                            || TryGetMember(memberId, out ATTScreenSharingMember memberOld) == false)
                        {
                            continue;
                        }

                        // The new data comes from the pending copy. The old member's
                        // GetConnectionState is passed along with Pending, while the added branch
                        // passes Pending alone.
                        memberPending = memberPending.UpdateSetConnectionState(memberOld.GetConnectionState, ATTScreenSharingConnectionState.Pending);
                        this.Members = this.Members.Replace(memberOld, memberPending);
                        this.UpdateMembersById(memberPending, a_updateLocal: true);
                        updateMembers.Add(memberPending);
                    }

                    ScreenSharingModule.Instance
                        .RaiseServiceEvent(callback => callback.OnMembersAddOrUpdate(this.SessionId, updateMembers.ToArray()));
                }
                else if (a_event is SessionCreatedEventArgs sessionCreated)
                {
                    // session created with initial members
                    // NOTE: auto continue session need a special handling because the server event is Created/Idle instead of Created/Started
                    if (this.Flags.HasFlag(ATTScreenSharingSessionFlags.AutoContinue) && this.IsCreated == true)
                    {
                        // set state only
                        this.SetState(ATTScreenSharingSessionState.Idle);
                    }
                    else
                    {
                        // set initial members, connection is updated after css is established via SessionMemberConnectionCreatedEventArgs
                        this.SetState(ATTScreenSharingSessionState.Idle, false);
                        // On an AutoContinue round after the first (IsCreated already true), the
                        // branch above only moves to Idle, because HandleAutoContinue already
                        // reset the members. On first creation, SetState skips OnSessionState and
                        // this single OnSessionCreated carries state and members instead. Either
                        // SetState call releases WaitCreatedAsync.
                        this.Members = ImmutableList<ATTScreenSharingMember>.Empty.AddRange(this.Members.Select(m => m.UpdateSetConnectionState(ATTScreenSharingConnectionState.Pending)));
                        this.Members.ForEach(x => this.UpdateMembersById(x, a_updateLocal: true));

                        // notify
                        ScreenSharingModule.Instance
                            .RaiseServiceEvent(callback => callback.OnSessionCreated(this.ServiceId, this.SessionId, this.Members.ToArray(), this.Flags, this.State, this.Diagnostic));
                    }
                }
                else if (a_event is SessionClosedEventArgs sessionClosed)
                {
                    // auto-continue style?
                    if (this.HandleAutoContinue() == false)
                    {
                        // set state
                        this.SetState(ATTScreenSharingSessionState.Closed);
                    }
                }
                else if (a_event is SessionStartedEventArgs sessionStarted)
                {
                    // set state
                    this.SetState(ATTScreenSharingSessionState.Started);
                }
                else if (a_event is SessionPresenterChangedEventArgs sessionPresenterChanged)
                {
                    // update old and new presenter member
                    if (TryGetMember(new ATUri(sessionPresenterChanged.OldPresenter.Item1, ATUri.UriKind.User), out ATTScreenSharingMember memberOld) == true
                        && TryGetMember(new ATUri(sessionPresenterChanged.NewPresenter.Item1, ATUri.UriKind.User), out ATTScreenSharingMember memberNew) == true)
                    {
                        // only one member?
                        if (memberOld == memberNew)
                        {
                            // Both old and new presenter must be known members, otherwise the
                            // event is ignored. NewPresenter.Item2 supplies the connection id.
                            // When the same member stays presenter, only its presenter connection
                            // changes.
                            ATTScreenSharingMember newMemberUpdate = memberNew.UpdatePresenter(new ATGuid(sessionPresenterChanged.NewPresenter.Item2));
                            this.Members = this.Members.Replace(memberNew, newMemberUpdate);
                            // UpdateMembersById without a_updateLocal keeps the member's existing
                            // Local flag.
                            this.UpdateMembersById(newMemberUpdate);

                            // notify
                            ScreenSharingModule.Instance
                                .RaiseServiceEvent(callback => callback.OnMembersAddOrUpdate(this.SessionId, new ATTScreenSharingMember[] { newMemberUpdate }));
                        }
                        else
                        {
                            // The old member loses its presenter mark and the new one gains it in
                            // one replace chain, so Members never shows two presenters.
                            ATTScreenSharingMember oldMemberUpdate = memberOld.UpdatePresenter(null);
                            ATTScreenSharingMember newMemberUpdate = memberNew.UpdatePresenter(new ATGuid(sessionPresenterChanged.NewPresenter.Item2));
                            this.Members = this.Members
                                .Replace(memberOld, oldMemberUpdate)
                                .Replace(memberNew, newMemberUpdate);
                            this.UpdateMembersById(oldMemberUpdate);
                            this.UpdateMembersById(newMemberUpdate);

                            // notify
                            ScreenSharingModule.Instance
                                .RaiseServiceEvent(callback => callback.OnMembersAddOrUpdate(this.SessionId, new ATTScreenSharingMember[] { oldMemberUpdate, newMemberUpdate }));
                        }
                    }
                }
                else if (a_event is MemberConnectionClosedEventArgs memberConnectionClosed)
                {
                    // update member
                    if (TryGetMember(new ATUri(memberConnectionClosed.XMPP, ATUri.UriKind.User), out ATTScreenSharingMember member) == true)
                    {
                        // Only a connection id the member already knows is handled. Its stored key
                        // is kept and its state goes back to Pending; unknown ids are ignored.
                        ATGuid connectionId = new ATGuid(memberConnectionClosed.ConnectionID);
                        if (member.TryGetConnectionKey(connectionId, out string connectionKey) == true)
                        {
                            ATTScreenSharingMember memberUpdate = member.UpdateAddOrReplaceConnection((connectionId, connectionKey, ATTScreenSharingConnectionState.Pending));
                            this.Members = this.Members.Replace(member, memberUpdate);
                            this.UpdateMembersById(memberUpdate);

                            // notify
                            ScreenSharingModule.Instance
                                .RaiseServiceEvent(callback => callback.OnMembersAddOrUpdate(this.SessionId, new ATTScreenSharingMember[] { memberUpdate }));
                        }
                    }
                }
                else if (a_event is MemberConnectionCreatedEventArgs memberConnectionCreated)
                {
                    // update member
                    if (TryGetMember(new ATUri(memberConnectionCreated.XMPP, ATUri.UriKind.User), out ATTScreenSharingMember member) == true)
                    {
                        // Same rule as the closed branch, but the known connection is marked
                        // Connected.
                        ATGuid connectionId = new ATGuid(memberConnectionCreated.ConnectionID);
                        if (member.TryGetConnectionKey(connectionId, out string connectionKey) == true)
                        {
                            ATTScreenSharingMember memberUpdate = member.UpdateAddOrReplaceConnection((connectionId, connectionKey, ATTScreenSharingConnectionState.Connected));
                            this.Members = this.Members.Replace(member, memberUpdate);
                            this.UpdateMembersById(memberUpdate);

                            // notify
                            ScreenSharingModule.Instance
                                .RaiseServiceEvent(callback => callback.OnMembersAddOrUpdate(this.SessionId, new ATTScreenSharingMember[] { memberUpdate }));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Printed to the console and rethrown to the caller, unlike the other methods,
                // which log through Log.ScreenSharing.
                Console.WriteLine(e);
                throw;
            }
        }

        public string Diagnostic { get; }

        public ATGuid ServiceId { get; }

        public ATGuid SessionId { get; }

        /// <summary>
        /// Changes on each auto-continue round. It is the key for every server call and for
        /// matching incoming events.
        /// </summary>
        public string SessionIdString { get; private set; }

        public ATTScreenSharingSessionFlags Flags { get; }

        /// <summary>
        /// Read without m_stateLock, so the value can change right after it is read.
        /// </summary>
        public ATTScreenSharingSessionState State => this.m_state;
        private readonly object m_stateLock = new object();
        private ATTScreenSharingSessionState m_state;
        /// <summary>
        /// Completed on every applied state change and replaced with a new source when the state
        /// goes back to Created.
        /// </summary>
        private TaskCompletionSource<bool> m_taskCompletionSourceCreated = new TaskCompletionSource<bool>();

        /// <summary>
        /// Set by the first applied SetState and never reset. The SessionCreated branch uses it to
        /// tell first creation from later rounds.
        /// </summary>
        public bool IsCreated { get; private set; } = false;

        /// <summary>
        /// Returns at once when the state is not Created. Otherwise each pass waits up to
        /// WaitCreatedTimeOut for the current completion source. If that completes while the state
        /// is still Created, a new round has replaced the source, and the loop waits on the new
        /// one. Seeing the same task twice, or a timeout, ends the loop. Example: a round that
        /// reaches Idle after 2 s returns; one stuck in Created throws after 5 s.
        /// </summary>
        private async Task WaitCreatedAsync()
        {
            Task oldTask = null;
            while (this.State == ATTScreenSharingSessionState.Created)
            {
                // resuse or capture new task completition source for creation
                lock (this.m_stateLock)
                {
                    // failed to wait for a different task completion source (session closed)?
                    if (oldTask == this.m_taskCompletionSourceCreated.Task)
                    {
                        break;
                    }

                    // Captured under the lock so a replacement made in SetState is seen as a
                    // whole.
                    oldTask = this.m_taskCompletionSourceCreated.Task;
                }

                // wait for created event with timeout
                Task completedTask = await Task.WhenAny(oldTask, Task.Delay(WaitCreatedTimeOut)).ConfigureAwait(false);
                // The delay won, so this pass timed out.
                if (completedTask != oldTask)
                {
                    break;
                }
            }

            if (this.State == ATTScreenSharingSessionState.Created)
            {
                // Reached after a timeout or an unchanged source while the state is still Created.
                throw new TimeoutException("Session not created!");
            }
        }

        /// <summary>
        /// Uses the stored member, not the argument, and moves to Connecting only when its
        /// presenter connection id (IsPresenter.Item1) equals a_connectionId. SetState still
        /// rejects the move if Connecting is below the current state. Errors are logged, not
        /// thrown.
        /// </summary>
        internal void RaiseConnecting(ATTScreenSharingMember a_presenter, ATGuid a_connectionId)
        {
            if (a_presenter == null)
            {
                return;
            }

            try
            {
                if (TryGetMember(a_presenter.MemberId, out ATTScreenSharingMember member) == true)
                {
                    if (member.IsPresenter.HasValue == true && member.IsPresenter.Value.Item1 == a_connectionId)
                    {
                        this.SetState(ATTScreenSharingSessionState.Connecting);
                    }
                }
            }
            catch (Exception e)
            {
                Log.ScreenSharing
                    .ERROR(() => $"{this}: {e}");
            }
        }

        /// <summary>
        /// Returns true only when the state changed. Setting the same state does nothing. Backward
        /// moves are rejected except a move into Created for an AutoContinue session that is not
        /// Closed. The check relies on the enum order. Example: Started to Idle is rejected;
        /// AutoContinue Idle to Created is accepted; Closed to Created is rejected.
        /// </summary>
        private bool SetState(ATTScreenSharingSessionState a_state, bool a_raiseEvent = true)
        {
            lock (this.m_stateLock)
            {
                if (this.m_state == a_state)
                {
                    return false;
                }

                if (a_state < this.m_state)
                {
                    // Skips when the current state is Closed, or when this is not the AutoContinue
                    // move back to Created.
                    if (m_state == ATTScreenSharingSessionState.Closed || (this.Flags.HasFlag(ATTScreenSharingSessionFlags.AutoContinue) == true && a_state == ATTScreenSharingSessionState.Created) == false)
                    {
                        Log.ScreenSharing
                            .TRACE(() => $"{this}: Skipped invalid state change from {this.m_state} to {a_state}");
                        return false;
                    }
                }

                Log.ScreenSharing
                    .TRACE(() => $"{this}: State changed {this.m_state} -> {a_state}, created={this.IsCreated}");

                // set state and signal create task
                this.IsCreated = true;
                // Every applied change, Closed included, clears m_createPending and completes the
                // current source, so waiting CreateSessionAsync callers go on.
                this.m_state = a_state;
                this.m_createPending = false;
                this.m_taskCompletionSourceCreated.TrySetResult(true);

                // Closed removes the session from the module. Created swaps in a new completion
                // source after the old one was completed, so earlier waiters wake and
                // WaitCreatedAsync moves on to the new round.
                if (a_state == ATTScreenSharingSessionState.Closed)
                {
                    ScreenSharingModule.Instance.RemoveSession(this);
                }
                else if (a_state == ATTScreenSharingSessionState.Created)
                {
                    // reset task source
                    this.m_taskCompletionSourceCreated = new TaskCompletionSource<bool>();
                }

                // Listener callbacks run while m_stateLock is still held.
                if (a_raiseEvent == true)
                {
                    ScreenSharingModule.Instance
                        .RaiseServiceEvent(callback => callback.OnSessionState(this.SessionId, a_state));
                }
            }

            return true;
        }

        /// <summary>
        /// Each change assigns a new immutable list, so a caller's reference stays an unchanging
        /// snapshot.
        /// </summary>
        public ImmutableList<ATTScreenSharingMember> Members { get; private set; }

        /// <summary>
        /// Searches m_membersById, not the list. a_filterLocal hides members whose Local flag is
        /// set.
        /// </summary>
        public bool TryGetMember(ATUri a_memberId, out ATTScreenSharingMember a_member, bool a_filterLocal = false)
        {
            if (this.m_membersById.TryGetValue(a_memberId, out var tupleMember) == true)
            {
                if (a_filterLocal == false || tupleMember.Item2 == false)
                {
                    a_member = tupleMember.Item1;
                    return true;
                }
            }

            a_member = null;
            return false;
        }

        /// <summary>
        /// With a_remove the entry is taken out, so it can be used only once.
        /// </summary>
        public bool TryGetPendingMember(ATUri a_memberId, out ATTScreenSharingMember a_member, bool a_remove = false)
        {
            if (a_remove == true)
            {
                return this.m_membersPendingById.TryRemove(a_memberId, out a_member);
            }

            return this.m_membersPendingById.TryGetValue(a_memberId, out a_member);
        }

        /// <summary>
        /// Any number of callers may await this. Only the first one, while the state is Created and
        /// no create is pending, sends the server request; the rest only wait through
        /// WaitCreatedAsync. Throws when Closed, when no member is presenter, on service failure,
        /// or on timeout. a_memberName only labels the log.
        /// </summary>
        public async Task CreateSessionAsync([CallerMemberName] string a_memberName = "")
        {
            bool createPendingReset = false;
            try
            {
                if (this.State == ATTScreenSharingSessionState.Closed)
                {
                    throw new InvalidOperationException("Session is closed!");
                }

                Stopwatch sw = Stopwatch.StartNew();
                bool create = false;

                // check session state and only create session once
                lock (this.m_stateLock)
                {
                    // The decision is made under m_stateLock so two callers cannot both send the
                    // request.
                    create = this.State == ATTScreenSharingSessionState.Created && this.m_createPending == false;
                    if (create == true)
                    {
                        this.m_createPending = true;
                        createPendingReset = true;
                    }
                }

                if (create == true)
                {
                    // check presenter
                    if (this.Members.Any(m => m.IsPresenter != null) == false)
                    {
                        // Caught below, where m_createPending is cleared again so a later call can
                        // retry.
                        throw new InvalidOperationException("Session without presenter is invalid!");
                    }

                    // create session and wait for created events
                    string serviceFunction = nameof(ScreenSharingModule.Instance.ScreenSharingService.CreateSessionAsync);
                    // Only members with at least one connection are sent to the server.
                    // memberFirst is used only for the trace.
                    List<Member> members = Convert(this.Members, true);
                    var memberFirst = this.Members.FirstOrDefault(m => m.IsPresenter != null);
                    Log.ScreenSharing
                        .TRACE(() => $"{this}: {serviceFunction}({this.Members.Count}) pending, members(1 of {members.Count}): {memberFirst?.ToString(true)}");
                    await this.TraceServiceCall(serviceFunction, () => ScreenSharingModule.Instance.ScreenSharingService.CreateSessionAsync(this.SessionIdString, members, this.Diagnostic)).ConfigureAwait(false);
                }

                // After a successful request m_createPending stays set, so concurrent callers do
                // not resend while waiting. Only SetState clears it, and a timeout in the wait
                // below does not.
                createPendingReset = false;

                // Both the caller that sent the request and the ones that did not wait here for
                // the round to leave Created.
                await this.WaitCreatedAsync().ConfigureAwait(false);
                sw.Stop();

                Log.ScreenSharing
                    .TRACE(() => $"{this}: CreateSession, create={create}, time={sw.ElapsedMilliseconds} ms, caller={a_memberName}");
            }
            catch (Exception e)
            {
                // reset pending state if create error
                if (createPendingReset == true)
                {
                    // Only the caller that claimed the create clears the flag, and only if it
                    // failed before the request finished.
                    this.m_createPending = false;
                }

                Log.ScreenSharing
                    .ERROR(() => $"{this}: {e}");
                throw;
            }
        }

        /// <summary>
        /// Waits for creation first. In Idle, an AutoContinue session changes presenter by updating
        /// members locally and closing the server session. The resulting close event makes
        /// HandleAutoContinue create a new round with the new presenter. A session without
        /// AutoContinue throws in Idle. In other states the server is asked to change presenter,
        /// and local members change when SessionPresenterChanged arrives.
        /// </summary>
        public async Task SetPresenterAsync((ATUri MemberId, ATGuid ConnectionId) a_presenter)
        {
            try
            {
                await this.WaitCreatedAsync().ConfigureAwait(false);

                if (this.State == ATTScreenSharingSessionState.Idle)
                {
                    if (this.Flags.HasFlag(ATTScreenSharingSessionFlags.AutoContinue) == false)
                    {
                        throw new InvalidOperationException("Change of presenter not possible while session is in state 'Idle'!");
                    }

                    // get new presenter
                    if (this.TryGetMember(a_presenter.MemberId, out ATTScreenSharingMember memberNew) == false)
                    {
                        // The requested presenter must be a known member.
                        throw new ArgumentOutOfRangeException(nameof(a_presenter));
                    }

                    // get old presenter
                    ATTScreenSharingMember memberOld = this.Members.FirstOrDefault(m => m.IsPresenter != null);
                    // The current presenter is the first member with IsPresenter set.
                    if (memberOld == null)
                    {
                        throw new InvalidOperationException("Current presenter not found!");
                    }

                    Stopwatch sw = Stopwatch.StartNew();
                    Log.ScreenSharing.TRACE($"{this}: SetPresenter in state 'Idle' -> CloseSession/{nameof(HandleAutoContinue)} pending...");
                    // When the requested connection is already the presenter, matched by
                    // connection key, the method returns without closing anything.
                    if (memberOld == memberNew)
                    {
                        // ignore if presenter/connection is present
                        if (memberNew.TryGetConnectionKey(a_presenter.ConnectionId, out string connectionKey) == true && memberNew.IsPresenter?.Item2 == connectionKey)
                        {
                            // ignore
                            return;
                        }

                        // only update new presenter
                        ATTScreenSharingMember memberNewUpdate = memberNew.UpdatePresenter(a_presenter.ConnectionId);
                        // Only the presenter connection changes here; the Local flag is kept.
                        this.Members = this.Members.Replace(memberNew, memberNewUpdate);
                        this.UpdateMembersById(memberNewUpdate);

                        // close session (async)
                        await this.TraceServiceCall(nameof(ScreenSharingModule.Instance.ScreenSharingService.CloseSessionAsync), () => ScreenSharingModule.Instance.ScreenSharingService.CloseSessionAsync(this.SessionIdString)).ConfigureAwait(false);
                    }
                    else
                    {
                        // update old and new presenter member
                        ATTScreenSharingMember memberOldUpdate = memberOld.UpdatePresenter(null);
                        ATTScreenSharingMember memberNewUpdate = memberNew.UpdatePresenter(a_presenter.ConnectionId);
                        this.Members = this.Members
                            .Replace(memberOld, memberOldUpdate)
                            .Replace(memberNew, memberNewUpdate);
                        // Old and new members are updated before the close so the new round is
                        // created with the new presenter.
                        this.UpdateMembersById(memberOldUpdate);
                        this.UpdateMembersById(memberNewUpdate);

                        // close session (async)
                        await this.TraceServiceCall(nameof(ScreenSharingModule.Instance.ScreenSharingService.CloseSessionAsync), () => ScreenSharingModule.Instance.ScreenSharingService.CloseSessionAsync(this.SessionIdString)).ConfigureAwait(false);
                    }

                    // wait for created event
                    await this.WaitCreatedAsync().ConfigureAwait(false);
                    // Waits only if the close event has already set Created by now; otherwise
                    // WaitCreatedAsync returns at once.
                    sw.Stop();
                    Log.ScreenSharing.TRACE($"{this}: CloseSession/{nameof(HandleAutoContinue)}, time={sw.ElapsedMilliseconds} ms");
                    return;
                }

                // change presenter (async)
                string serviceFunction = nameof(ScreenSharingModule.Instance.ScreenSharingService.ChangePresenterAsync);
                Log.ScreenSharing.TRACE($"{this}: {serviceFunction} pending...");
                // The server takes the member id as its string value and the connection as a plain
                // Guid.
                await this.TraceServiceCall(serviceFunction, () => ScreenSharingModule.Instance.ScreenSharingService.ChangePresenterAsync(this.SessionIdString, a_presenter.MemberId.Value, a_presenter.ConnectionId.Guid)).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.ScreenSharing
                    .ERROR(() => $"{this}: {e}");
                throw;
            }
        }

        /// <summary>
        /// In a state strictly between Created and Closed, sets m_releasePending and asks the
        /// server to close. Closed is then set by the SessionClosed event, because
        /// HandleAutoContinue declines. In any other state, Closed is set locally at once, which
        /// does nothing if the session is already Closed.
        /// </summary>
        public async Task CloseSessionAsync()
        {
            try
            {
                if (this.State > ATTScreenSharingSessionState.Created && this.State < ATTScreenSharingSessionState.Closed)
                {
                    this.m_releasePending = true;
                    string serviceFunction = nameof(ScreenSharingModule.Instance.ScreenSharingService.CloseSessionAsync);
                    Log.ScreenSharing.TRACE($"{this}: {serviceFunction} pending...");
                    await this.TraceServiceCall(serviceFunction, () => ScreenSharingModule.Instance.ScreenSharingService.CloseSessionAsync(this.SessionIdString)).ConfigureAwait(false);
                    return;
                }

                this.SetState(ATTScreenSharingSessionState.Closed);
            }
            catch (Exception e)
            {
                Log.ScreenSharing
                    .ERROR(() => $"{this}: {e}");
                throw;
            }
        }

        /// <summary>
        /// Sorts each member into server adds, server removals, local adds and local updates. Lazy
        /// lists mean only the categories that got entries lead to a call. Every member is first
        /// stored as pending, and OnSessionEvent uses those entries when the events come back.
        /// Example: a known member dropping from 2 connections to 0 is removed on the server and
        /// updated locally; a new member with no connections is added locally only.
        /// </summary>
        public async Task AddOrUpdateMembersAsync(ATTScreenSharingMember[] a_members)
        {
            if (a_members == null || a_members.Length == 0)
            {
                return;
            }

            try
            {
                Lazy<List<ATTScreenSharingMember>> addFs = new Lazy<List<ATTScreenSharingMember>>();
                Lazy<List<string>> removeFs = new Lazy<List<string>>();
                Lazy<List<ATTScreenSharingMember>> addLocal = new Lazy<List<ATTScreenSharingMember>>();
                Lazy<List<ATTScreenSharingMember>> updateLocal = new Lazy<List<ATTScreenSharingMember>>();
                foreach (ATTScreenSharingMember member in a_members)
                {
                    // The pending copy is stored with connection state None, and the last call for
                    // a member wins.
                    this.UpdatePendingMembersById(member);

                    if (this.TryGetMember(member.MemberId, out ATTScreenSharingMember memberOld) == true)
                    {
                        // check for presenter change
                        if (memberOld.IsPresenter != member.IsPresenter)
                        {
                            // IsPresenter compares as a nullable tuple, so any change of presenter
                            // connection, or a gain or loss of the mark, throws.
                            throw new InvalidOperationException("Change of presenter not possible");
                        }

                        // A member with connections is sent to the server; one that lost all of
                        // its connections is removed there.
                        if (member.Connections.Length > 0)
                        {
                            addFs.Value.Add(member);
                        }
                        else if (memberOld.Connections.Length > 0)
                        {
                            removeFs.Value.Add(member.MemberId.Value);
                        }

                        // Known members always go to the local update event as well.
                        updateLocal.Value.Add(member);
                    }
                    else
                    {
                        // New members with connections go to the server; all new members are added
                        // locally.
                        if (member.Connections.Length > 0)
                        {
                            addFs.Value.Add(member);
                        }

                        addLocal.Value.Add(member);
                    }
                }

                Log.ScreenSharing
                    .TRACE(() => $"{this}: AddOrUpdateMembers({this.Members.Count}) pending, change=(fs={addFs.TraceCount("+")}/{removeFs.TraceCount("-")}, local={addLocal.TraceCount("+")}/{updateLocal.TraceCount("*")}), members(1 of {a_members.Length}): {a_members[0].ToString(true)}");

                // execute fs calls
                if (addFs.IsValueCreated == true)
                {
                    // Convert with true sends only members that have connections.
                    await this.TraceServiceCall(nameof(ScreenSharingModule.Instance.ScreenSharingService.AddOrUpdateMembersAsync), () => ScreenSharingModule.Instance.ScreenSharingService.AddOrUpdateMembersAsync(this.SessionIdString, Convert(addFs.Value, true))).ConfigureAwait(false);
                }

                if (removeFs.IsValueCreated == true)
                {
                    await this.TraceServiceCall(nameof(ScreenSharingModule.Instance.ScreenSharingService.RemoveMembersAsync), () => ScreenSharingModule.Instance.ScreenSharingService.RemoveMembersAsync(this.SessionIdString, removeFs.Value)).ConfigureAwait(false);
                    // After the server removal, a MembersRemovedEventArgs carrying the current
                    // SessionIdString and only member id values is raised through the module. That
                    // id must match for OnSessionEvent to accept the event.
                    await ScreenSharingModule.Instance.RaiseSessionEvent(this, new MembersRemovedEventArgs(this.SessionIdString, removeFs.Value.Select(x => new Member(x, null)).ToList(), null)).ConfigureAwait(false);
                }

                if (addLocal.IsValueCreated == true)
                {
                    // Local events use Convert with false, so members without connections are
                    // included.
                    await ScreenSharingModule.Instance.RaiseSessionEvent(this, new MembersAddedEventArgs(this.SessionIdString, Convert(addLocal.Value, false), null)).ConfigureAwait(false);
                }

                if (updateLocal.IsValueCreated == true)
                {
                    // Uses MembersUpdatedEventArgs, whose branch requires both a pending entry and
                    // a known member.
                    await ScreenSharingModule.Instance.RaiseSessionEvent(this, new MembersUpdatedEventArgs(this.SessionIdString, Convert(updateLocal.Value, false), null)).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.ScreenSharing
                    .ERROR(() => $"{this}: {e}");
                throw;
            }
        }

        /// <summary>
        /// Ids that are not known members are ignored. Members with connections (Local false) are
        /// removed on the server and then get a removal event; Local members only get the removal
        /// event.
        /// </summary>
        public async Task RemoveMembersAsync(ATUri[] a_memberIds)
        {
            if (a_memberIds == null || a_memberIds.Length == 0)
            {
                return;
            }

            try
            {
                Lazy<List<string>> removeFs = new Lazy<List<string>>();
                Lazy<List<ATTScreenSharingMember>> removeLocal = new Lazy<List<ATTScreenSharingMember>>();
                foreach (ATUri memberId in a_memberIds)
                {
                    if (this.m_membersById.TryGetValue(memberId, out var tupleMember) == true)
                    {
                        if (tupleMember.Item2 == false)
                        {
                            removeFs.Value.Add(memberId.Value);
                        }
                        else
                        {
                            removeLocal.Value.Add(tupleMember.Item1);
                        }
                    }
                }

                Log.ScreenSharing
                    .TRACE(() => $"{this}: RemoveMembers({this.Members.Count}) pending, change=(fs={removeFs.TraceCount("-")}, local={removeLocal.TraceCount("-")}), members(1 of {a_memberIds.Length}): {a_memberIds[0]}");

                // execute
                if (removeFs.IsValueCreated == true)
                {
                    await this.TraceServiceCall(nameof(ScreenSharingModule.Instance.ScreenSharingService.RemoveMembersAsync), () => ScreenSharingModule.Instance.ScreenSharingService.RemoveMembersAsync(this.SessionIdString, removeFs.Value)).ConfigureAwait(false);
                    await ScreenSharingModule.Instance.RaiseSessionEvent(this, new MembersRemovedEventArgs(this.SessionIdString, removeFs.Value.Select(x => new Member(x, null)).ToList(), null)).ConfigureAwait(false);
                }

                if (removeLocal.IsValueCreated == true)
                {
                    // Local members are reported by their MemberId value with no connection data.
                    await ScreenSharingModule.Instance.RaiseSessionEvent(this, new MembersRemovedEventArgs(this.SessionIdString, removeLocal.Value.Select(x => new Member(x.MemberId.Value, null)).ToList(), null)).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.ScreenSharing
                    .ERROR(() => $"{this}: {e}");
                throw;
            }
        }

        /// <summary>
        /// Local is true for members that had no connections when their flag was last computed.
        /// </summary>
        private readonly ConcurrentDictionary<ATUri, (ATTScreenSharingMember Member, bool Local)> m_membersById = new ConcurrentDictionary<ATUri, (ATTScreenSharingMember Member, bool Local)>();
        /// <summary>
        /// Requested member data waiting for its MembersAdded or MembersUpdated event.
        /// </summary>
        private readonly ConcurrentDictionary<ATUri, ATTScreenSharingMember> m_membersPendingById = new ConcurrentDictionary<ATUri, ATTScreenSharingMember>();

        /// <summary>
        /// A new entry gets Local = a_setLocal, or true when the member has no connections. An
        /// existing entry keeps its Local flag unless a_updateLocal is true. Example: a member
        /// entered with no connections keeps Local true after a presenter update, because that call
        /// passes no a_updateLocal.
        /// </summary>
        private void UpdateMembersById(ATTScreenSharingMember a_member, bool a_remove = false, bool a_updateLocal = false, bool? a_setLocal = null)
        {
            if (a_remove == true)
            {
                this.m_membersById.TryRemove(a_member.MemberId, out _);
            }
            else
            {
                this.m_membersById.AddOrUpdate(
                    a_member.MemberId,
                    k => (a_member, a_setLocal ?? a_member.Connections.Length == 0),
                    (k, v) => (a_member, a_updateLocal == true ? a_setLocal ?? a_member.Connections.Length == 0 : v.Local));
            }
        }

        /// <summary>
        /// Stores the member with connection state None, replacing any earlier pending copy for the
        /// same id.
        /// </summary>
        private void UpdatePendingMembersById(ATTScreenSharingMember a_member)
        {
            // pending must always be set to create connections
            a_member = a_member.UpdateSetConnectionState(ATTScreenSharingConnectionState.None);

            // update member
            _ = this.m_membersPendingById.AddOrUpdate(a_member.MemberId, a_member, (k, v) => a_member);
        }

        /// <summary>
        /// Maps each connection Guid to Presenter or Viewer. ToDictionary throws if a member lists
        /// the same connection id twice.
        /// </summary>
        internal static Member Convert(ATTScreenSharingMember a_member)
        {
            return new Member(a_member.MemberId.Value, a_member.Connections.ToDictionary(x => x.Item1.Guid, x => ToMemberType(a_member, x.Item1)));
        }

        /// <summary>
        /// With a_onlyWithConnections, members are converted first and then those with no
        /// connections are dropped.
        /// </summary>
        internal static List<Member> Convert(IEnumerable<ATTScreenSharingMember> a_members, bool a_onlyWithConnections)
        {
            if (a_onlyWithConnections == true)
            {
                return a_members.Select(Convert).Where(m => m.Connections.Count > 0).ToList();
            }

            return a_members.Select(Convert).ToList();
        }

        /// <summary>
        /// Presenter only when the member's presenter connection id equals this connection; any
        /// other connection, or a member with no presenter mark, is Viewer.
        /// </summary>
        internal static MemberType ToMemberType(ATTScreenSharingMember a_member, ATGuid a_connectionId)
        {
            if (a_member.IsPresenter?.Item1 == a_connectionId)
            {
                return MemberType.Presenter;
            }

            return MemberType.Viewer;
        }

        /// <summary>
        /// Runs the service call and lets its exception propagate. The finally block logs a warning
        /// when the call took longer than s_serviceCallTimeout, even if it failed. The call is
        /// never cancelled.
        /// </summary>
        private async Task TraceServiceCall(string a_serviceFunction, Func<Task> a_task, [CallerMemberName] string a_memberName = "")
        {
            if (a_task == null)
            {
                throw new ArgumentNullException(nameof(a_task));
            }

            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                await a_task().ConfigureAwait(false);
            }
            finally
            {
                sw.Stop();
                if (sw.Elapsed > s_serviceCallTimeout)
                {
                    Log.ScreenSharing
                        .WARNING(() => $"{this}: {a_serviceFunction} finished after {sw.ElapsedMilliseconds} ms", memberName: a_memberName);
                }
            }
        }

        /// <summary>
        /// Limit for each pass in WaitCreatedAsync; a replaced completion source starts a new 5 s
        /// wait.
        /// </summary>
        private static readonly TimeSpan WaitCreatedTimeOut = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Only a warning threshold for TraceServiceCall; calls are not cut off at 1500 ms.
        /// </summary>
        private static TimeSpan s_serviceCallTimeout = TimeSpan.FromMilliseconds(1500);
    }
}
