/*
 * Secures telephony line snapshots with a set of rights and passes them on to virtual line
 * connections. FireOnPhoneSnapShot keeps one event per line in m_activeSnapShots, secured with
 * m_secSrv. It then updates the per-client copies in m_secCltSnapShot and sends the event to each
 * connection through FireOnPhoneSnapShotVLC, which uses a client copy from GetSecClientSnapShot
 * when one applies. UpdateVLC sends a line's current snapshot to a single connection, either
 * directly or through the client thread pool. Conference lines first pass StartSnapshotSecurity,
 * which can skip a snapshot or force a full send. The snapshot and reset methods serialize on the
 * object's own monitor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.User.AuthorisationLookup;

namespace CALBEREL.Atlas.Telephony;

public class SecurityGroup : ATAuthorisationSnapshot, IDebugObject {
    /// <summary>
    /// Supplies the name, guid, parent guid/user and root used in log names, conference checks and
    /// partner lookups.
    /// </summary>
    private VirtualLineProxy m_vline;
    /// <summary>
    /// Maps a line guid to the last event secured with m_secSrv; FireOnPhoneSnapShot updates or
    /// replaces it, and Reset removes it.
    /// </summary>
    private readonly ATMapGuidToObject m_activeSnapShots = new();
    /// <summary>
    /// Keys are per-client SecurityManager instances and values are ATMapGuidToObject maps from
    /// line guid to that client's own event copy. A key is removed once its map no longer holds any
    /// line.
    /// </summary>
    private readonly Hashtable m_secCltSnapShot = new();
    /// <summary>
    /// Null when the group is built without rights; SecurityEnabled is then false,
    /// CheckAuthorisation grants every right and no client copies are built.
    /// </summary>
    private SecurityManager? m_secSrv;
    /// <summary>
    /// Set on construction and by both Reset overloads; InitSnapshotSecurity clears it on the first
    /// non-null snapshot, so conference setup runs once per reset.
    /// </summary>
    private bool m_initSnapshotSecurity = true;
    /// <summary>
    /// One delegate instance, created in the constructor, is reused for every queued UpdateVLC.
    /// </summary>
    private readonly WaitCallback m_ThreadPoolProc;
    private string m_LogContextFmt = "CALBEREL.Atlas.Telephony.SecurityGroup.{0}";
    private bool m_debugTrace;
    private readonly long m_debugObjectID = TelephonyDebug.NewDebugObjectID;
    private string m_debugObjectName = "";

    /// <summary>
    /// A null rights list makes a "System" group with no SecurityManager. Otherwise a
    /// SecurityManager is built from the full rights constant and the given rights, and initialised
    /// under a hash-based name.
    /// </summary>
    public SecurityGroup(VirtualLineProxy a_vline, StringCollection? a_rights) : base(a_rights, true) {
        m_vline = a_vline;
        if (a_rights == null) {
            m_debugObjectName = $"System,{m_vline.Name}";
        }
        else {
            m_debugObjectName = $"{SecurityGroupLookup.GetHashCodeRights(null, a_rights, null, null)},{m_vline.Name}";
            m_secSrv = new SecurityManager(this, SecurityGroupLookup.GetAllRightsConst(), a_rights);
            m_secSrv.Init($"{SecurityGroupLookup.GetHashCodeRights(null, a_rights, null, a_rights)},{m_vline.Name}", false);
        }
        // The doubled braces leave a literal {0} in the format, which LogContext fills with the
        // calling member's name, so each log line carries the group name, the debug id and the
        // method.
        m_LogContextFmt = $"CALBEREL.Atlas.Telephony.SecurityGroup({m_debugObjectName})[{m_debugObjectID}].{{0}}";
        m_ThreadPoolProc = ThreadPoolProc;
        TelephonyDebug.RegisterDebugObject(this);
    }

    /// <summary>
    /// CallerMemberName supplies the caller's name; a few calls pass a fixed name so their lines
    /// appear under another method.
    /// </summary>
    private string LogContext([CallerMemberName] string a_func = "") {
        return string.Format(m_LogContextFmt, a_func);
    }

    public bool SecurityEnabled {
        get { return m_secSrv != null; }
    }

    /// <summary>
    /// Sends the line's current snapshot to one connection as a full snapshot. With a_bQueue the
    /// work goes to the client thread pool and ThreadPoolProc calls back here with a_bQueue false.
    /// </summary>
    public void UpdateVLC(VirtualLineConnection a_VLC, LineConnection a_LC, bool a_bQueue) {
        if (a_bQueue) {
            ClientThreadPool.Instance.QueueUserWorkItem(m_ThreadPoolProc, new QueueInfo(a_VLC, a_LC));
        }
        else {
            if (m_debugTrace) {
                Log.Security.LOG_DEBUGHIGH(LogContext(), "VLC: {0}, LC: {1}", a_VLC.DebugObjectName, a_LC.DebugObjectName);
            }

            // After a 10 s wait the update is dropped with only a warning; the connection gets
            // nothing.
            if (!Monitor.TryEnter(this, 10000)) {
                Log.Module.LOG_WARNING(ATLogEventType.WARNING, LogContext(), "Timeout while accessing object");
            }
            else {
                Stopwatch? watch = null;
                try {
                    // A null snapshot returns at once; the finally block still releases the
                    // monitor.
                    PhoneSnapShotEvent? newEvent = a_LC.GetActiveSnapShot(true);
                    if (newEvent == null) {
                        return;
                    }

                    // The stopwatch runs only for conference lines with debug logging, and its
                    // presence also gates the CONFERENCE traces below.
                    if (Log.Module.IsDebugEnabled && newEvent.Line.IsConferenceLine) {
                        watch = Stopwatch.StartNew();
                    }

                    PhoneSnapShotEvent? curEvent = (PhoneSnapShotEvent?)m_activeSnapShots[a_LC.Line.Guid];
                    // Reuse the cached event only when it is the same event index: for example, a
                    // cached index 12 with a new index 12 keeps it, while a new index 13 forces a
                    // clone.
                    bool bUpdate = curEvent != null && curEvent.EventIdx == newEvent.EventIdx;
                    Tuple<ATGuid, ConferenceChange>? confParent = GetConferenceParentChange(newEvent);
                    // A conference change flagged NoUpdate or NewCalls always forces a fresh
                    // clone, even for the same event index.
                    if (confParent != null && (confParent.Item2 & (ConferenceChange.NoUpdate | ConferenceChange.NewCalls)) != 0) {
                        bUpdate = false;
                    }

                    if (!bUpdate) {
                        // This clone is secured for this call only and is not stored in
                        // m_activeSnapShots.
                        curEvent = newEvent.Clone(false, true, confParent);
                        curEvent.GuidVirtualLine = m_vline.Guid;
                        SecurityManager.ApplySecurity(m_secSrv, curEvent, false);
                    }

                    if (watch != null) {
                        if (confParent == null) {
                            Log.Module.WARNING_SRC(() => LogContext(), () => $"CONFERENCE: UpdateVLC with invalid change, update={bUpdate}");
                        }
                        else {
                            Log.Module.TRACE_SRC(() => LogContext(), () => $"CONFERENCE: UpdateVLC with change={confParent.Item2}, update={bUpdate}");
                        }
                    }

                    // The update flag is false, so the connection receives the event as a complete
                    // snapshot.
                    FireOnPhoneSnapShotVLC(a_VLC, curEvent, false);

                    curEvent.ResetStreamData();
                }
                finally {
                    Monitor.Exit(this);

                    // The time is logged after the monitor is released, so it covers the whole
                    // locked section.
                    if (watch != null) {
                        watch.Stop();
                        Log.Module.TRACE_SRC(() => LogContext(), () => $"CONFERENCE: UpdateVLC time {watch.ElapsedMilliseconds} ms");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops everything cached for one line and re-arms the conference setup. On a 10 s lock
    /// timeout it only logs and changes nothing.
    /// </summary>
    public void Reset(ATGuid a_guidLine) {
        if (!Monitor.TryEnter(this, 10000)) {
            Log.Module.LOG_DEBUG(ATLogEventType.WARNING, LogContext(), "Timeout while accessing object");
        }
        else {
            try {
                m_initSnapshotSecurity = true;
                ResetActiveSnapShot(a_guidLine);
                ResetSecClientSnapShot(a_guidLine);
            }
            finally {
                Monitor.Exit(this);
            }
        }
    }

    private void ResetActiveSnapShot(ATGuid a_guidLine) {
        m_activeSnapShots.Remove(a_guidLine);
    }

    /// <summary>
    /// Removes the line from every client map. Managers whose map ends up empty are collected and
    /// removed after the loop, because a Hashtable enumerator throws if the table changes during
    /// enumeration.
    /// </summary>
    private void ResetSecClientSnapShot(ATGuid a_guidLine) {
        ArrayList listRemove = new();
        IDictionaryEnumerator enmCltSnapShot = m_secCltSnapShot.GetEnumerator();
        while (enmCltSnapShot.MoveNext()) {
            ATMapGuidToObject enmSnapShot = (ATMapGuidToObject)enmCltSnapShot.Value!;
            enmSnapShot.Remove(a_guidLine);
            if (enmSnapShot.Count == 0) {
                listRemove.Add(enmCltSnapShot.Key);
            }
        }
        foreach (object key in listRemove) {
            m_secCltSnapShot.Remove(key);
        }
    }

    /// <summary>
    /// Clears both caches and re-arms the conference setup for all lines, under the same 10 s lock
    /// timeout as the per-line Reset.
    /// </summary>
    public void Reset() {
        if (!Monitor.TryEnter(this, 10000)) {
            Log.Module.LOG_DEBUG(ATLogEventType.WARNING, LogContext(), "Timeout while accessing object");
        }
        else {
            try {
                m_initSnapshotSecurity = true;
                m_activeSnapShots.Clear();
                m_secCltSnapShot.Clear();
            }
            finally {
                Monitor.Exit(this);
            }
        }
    }

    /// <summary>
    /// Main entry for a new line snapshot. It secures the event, updates or rebuilds the cached and
    /// client copies, sends the event to each connection, records timing, and then syncs idle calls
    /// into the client managers.
    /// </summary>
    public void FireOnPhoneSnapShot(IReadOnlyList<VirtualLineConnection> a_listVLCs, PhoneSnapShotEvent a_newSnapShot, bool a_bUpdate) {
        // Unlike the other methods this waits without a timeout. The nested TryEnter calls in the
        // helpers succeed because Monitor locks are re-entrant.
        Monitor.Enter(this);
        try {
            PhoneSnapShotEvent? curEvent = (PhoneSnapShotEvent?)m_activeSnapShots[a_newSnapShot.Line.Guid];

            if (a_bUpdate) {
                // An update requested by the caller is downgraded to a full snapshot when it does
                // not apply to the cached event.
                a_bUpdate = a_newSnapShot.IsValidUpdate(curEvent, true);
            }

            // A false result skips the snapshot entirely: no connection is notified and no cache
            // changes.
            if (!StartSnapshotSecurity(a_newSnapShot, ref a_bUpdate)) {
                return;
            }

            if (a_bUpdate) {
                try {
                    curEvent.Update(a_newSnapShot);
                }
                catch (Exception e) {
                    Log.Module.WARNING_SRC(() => LogContext(), e);
                    m_activeSnapShots.Remove(a_newSnapShot.Line.Guid);
                    a_bUpdate = false;
                }
            }
            if (!a_bUpdate) {
                curEvent = a_newSnapShot.Clone(false, true, null);
                // The clone replaces any cached event for this line and becomes the base for later
                // updates.
                m_activeSnapShots[a_newSnapShot.Line.Guid] = curEvent;
            }

            if (m_debugTrace || a_newSnapShot.DebugTrace) {
                Log.Security.LOG_DEBUGHIGH(LogContext(), "update={0}: {1}", a_bUpdate, a_newSnapShot.TraceAll());
            }

            // Server-side security is applied before the client copies are refreshed from the same
            // event.
            SecurityManager.ApplySecurity(m_secSrv, curEvent, a_bUpdate);
            UpdateSecClientSnapShot(curEvent, a_bUpdate);

            // Ticks are taken before the fan-out, so the time recorded by AddEventTicks includes
            // sending to every connection.
            long ticks = Services.TickCount;
            foreach (VirtualLineConnection vlc in a_listVLCs) {
                FireOnPhoneSnapShotVLC(vlc, curEvent, a_bUpdate);
            }
            PhoneSnapShotEvent.AddEventTicks(m_vline, curEvent, a_bUpdate, ticks);

            // After sending, only call handles from the OLD filter are synced into the client
            // managers.
            UpdateSecClientSnapShotCalls(curEvent, false, true);
        }
        finally {
            Monitor.Exit(this);
        }
    }

    /// <summary>
    /// Runs without the monitor over a deep copy of the cached events; any exception is swallowed.
    /// </summary>
    public void ResetStreamData() {
        try {
            foreach (PhoneSnapShotEvent? curEvent in m_activeSnapShots.ValuesDeepCopy) {
                curEvent?.ResetStreamData();
            }
        }
        catch {
        }
    }

    /// <summary>
    /// Hides the base check. A group without a SecurityManager allows every right, and any
    /// exception from the base check yields false.
    /// </summary>
    public new bool CheckAuthorisation(string a_right) {
        try {
            if (m_secSrv == null) {
                return true;
            }
            return base.CheckAuthorisation(a_right);
        }
        catch {
        }

        return false;
    }

    /// <summary>
    /// Sends one connection either its client-specific copy or the shared event. a_bUpdate is
    /// passed by ref, so a freshly cloned client copy is sent as a full snapshot even when an
    /// update was requested.
    /// </summary>
    private void FireOnPhoneSnapShotVLC(VirtualLineConnection a_VLC, PhoneSnapShotEvent a_newSnapShot, bool a_bUpdate) {
        if (!Monitor.TryEnter(this, 10000)) {
            Log.Module.LOG_WARNING(ATLogEventType.WARNING, LogContext(), "Timeout while accessing object");
        }
        else {
            try {
                // A null result means no client copy applies, for example with security off, on a
                // conference line or after an error.
                PhoneSnapShotEvent? curSnapShot = GetSecClientSnapShot(a_VLC.Client.ClientIdentity, a_newSnapShot, ref a_bUpdate);
                if (curSnapShot != null) {
                    if (m_debugTrace || a_newSnapShot.DebugTrace) {
                        Log.Security.LOG_DEBUGHIGH(LogContext(), "using client-snapshot: {0}, {1}", a_VLC.DebugObjectName,
                                                   a_newSnapShot.TraceInfo());
                    }

                    a_VLC.FireOnPhoneSnapShot(curSnapShot, a_bUpdate);
                }
                else {
                    if (m_debugTrace || a_newSnapShot.DebugTrace) {
                        Log.Security.LOG_DEBUGHIGH(LogContext(), "using event-snapshot: {0}, {1}", a_VLC.DebugObjectName,
                                                   a_newSnapShot.TraceInfo());
                    }

                    a_VLC.FireOnPhoneSnapShot(a_newSnapShot, a_bUpdate);
                }
            }
            finally {
                Monitor.Exit(this);
            }
        }
    }

    /// <summary>
    /// Brings the client copies of this line in step with the server event. On a full snapshot all
    /// client copies of the line are dropped, and GetSecClientSnapShot clones them again when they
    /// are next needed.
    /// </summary>
    private void UpdateSecClientSnapShot(PhoneSnapShotEvent a_newSnapShot, bool a_bUpdate) {
        if (!a_bUpdate) {
            ResetSecClientSnapShot(a_newSnapShot.Line.Guid);
            if (m_debugTrace || a_newSnapShot.DebugTrace) {
                Log.Security.LOG_DEBUGHIGH(LogContext(), "NO UPDATE -> reset");
            }
        }
        else {
            // All call handles are synced into the client managers first, so security is applied
            // against their current call lists.
            UpdateSecClientSnapShotCalls(a_newSnapShot, true, false);

            ArrayList listRemove = new();
            ATGuid guidLine = a_newSnapShot.Line.Guid;
            IDictionaryEnumerator enmCltSnapShot = m_secCltSnapShot.GetEnumerator();
            while (enmCltSnapShot.MoveNext()) {
                ATMapGuidToObject enmSnapShot = (ATMapGuidToObject)enmCltSnapShot.Value!;
                // Clients with no copy of this line are skipped.
                PhoneSnapShotEvent curSnapShot = (PhoneSnapShotEvent)enmSnapShot[guidLine]!;
                if (curSnapShot != null) {
                    try {
                        // Each copy either takes the update and is re-secured with its own
                        // manager, or is dropped when the update does not apply to it or throws.
                        // Empty maps are removed after the loop.
                        if (a_newSnapShot.IsValidUpdate(curSnapShot, false)) {
                            SecurityManager secMng = (SecurityManager)enmCltSnapShot.Key;
                            curSnapShot.Update(a_newSnapShot);
                            SecurityManager.ApplySecurity(secMng, curSnapShot, a_bUpdate);
                        }
                        else {
                            Log.Security.LOG_DEBUG(LogContext(), "invalid update");
                            enmSnapShot.Remove(guidLine);
                            if (enmSnapShot.Count == 0) {
                                listRemove.Add(enmCltSnapShot.Key);
                            }
                        }
                    }
                    catch (Exception e) {
                        Log.Security.LOG_ERROR(LogContext(), e);
                        enmSnapShot.Remove(guidLine);
                        if (enmSnapShot.Count == 0) {
                            listRemove.Add(enmCltSnapShot.Key);
                        }
                    }
                }
            }

            foreach (object key in listRemove) {
                m_secCltSnapShot.Remove(key);
            }
        }
    }

    /// <summary>
    /// Pushes the line's call handles into every client manager that holds a copy of this line. It
    /// then removes managers that became equal to another instance, and managers that threw while
    /// syncing.
    /// </summary>
    private void UpdateSecClientSnapShotCalls(PhoneSnapShotEvent a_newSnapShot, bool a_syncAllCalls, bool a_syncIdleCalls) {
        int countBefore = m_secCltSnapShot.Count;
        // With a flag off, the matching list stays null when passed to SyncCalls.
        IReadOnlyList<int>? lstSyncAllCalls = a_syncAllCalls ? a_newSnapShot.FindCallHandles(enumFilterCalls.ALL) : null;
        IReadOnlyList<int>? lstSyncIdleCalls = a_syncIdleCalls ? a_newSnapShot.FindCallHandles(enumFilterCalls.OLD) : null;

        ArrayList listChanged = new();
        ArrayList listRemove = new();
        ATGuid guidLine = a_newSnapShot.Line.Guid;
        IDictionaryEnumerator enmCltSnapShot = m_secCltSnapShot.GetEnumerator();
        while (enmCltSnapShot.MoveNext()) {
            ATMapGuidToObject enmSnapShot = (ATMapGuidToObject)enmCltSnapShot.Value!;
            if (enmSnapShot.Contains(guidLine)) {
                try {
                    SecurityManager secMng = (SecurityManager)enmCltSnapShot.Key;
                    if (m_debugTrace || a_newSnapShot.DebugTrace) {
                        secMng.TraceCallsChangeStart();
                    }

                    if (secMng.SyncCalls(lstSyncAllCalls, lstSyncIdleCalls)) {
                        if (m_debugTrace || a_newSnapShot.DebugTrace) {
                            Log.Security.LOG_DEBUGHIGH(LogContext(), "changed calls: {0}", secMng.TraceCallsChangeEnd());
                        }

                        listChanged.Add(secMng);
                    }
                }
                catch (Exception e) {
                    Log.Security.LOG_ERROR(LogContext(), e);
                    listRemove.Add(enmCltSnapShot.Key);
                }
            }
        }

        // After syncing, a changed manager that now equals another registered instance is removed.
        // If two changed managers A and B end up equal, A is removed because B is still present,
        // and B is kept because A is already gone.
        foreach (SecurityManager secMng in listChanged) {
            bool bFound = false;
            foreach (SecurityManager secCltMng in m_secCltSnapShot.Keys) {
                if (secCltMng != secMng && secCltMng.Equals(secMng)) {
                    bFound = true;
                    break;
                }
            }
            if (bFound) {
                m_secCltSnapShot.Remove(secMng);
            }
        }
        if (m_debugTrace || a_newSnapShot.DebugTrace) {
            // The count logged here does not yet include the removal of managers that threw.
            Log.Security.LOG_DEBUGHIGH(LogContext(), "changed={0}, count={1}->{2}", listChanged.Count, countBefore, m_secCltSnapShot.Count);
        }

        foreach (object key in listRemove) {
            m_secCltSnapShot.Remove(key);
        }
    }

    /// <summary>
    /// Runs once per reset, on the first non-null snapshot. With security on, a conference line
    /// sets the manager's conference user to the virtual line's parent guid and initialises it
    /// again with true; any other line clears the conference user.
    /// </summary>
    private void InitSnapshotSecurity(PhoneSnapShotEvent? a_newSnapShot) {
        if (m_initSnapshotSecurity && a_newSnapShot != null) {
            m_initSnapshotSecurity = false;
            if (m_secSrv != null) {
                if (a_newSnapShot.Line.IsConferenceLine) {
                    m_secSrv.ConferenceUser = m_vline.ParentGuid.Guid;
                    m_secSrv.Init($"{SecurityGroupLookup.GetHashCodeRights(null, m_secSrv.Rights, null, m_secSrv.Rights)},{m_vline.Name}", true);
                }
                else {
                    m_secSrv.ConferenceUser = null;
                }
            }
        }
    }

    /// <summary>
    /// Returns the conference change relevant to this group, or null for lines that are handled
    /// without conference logic. It also triggers the one-time conference setup.
    /// </summary>
    public Tuple<ATGuid, ConferenceChange>? GetConferenceParentChange(PhoneSnapShotEvent? a_newSnapShot) {
        if (a_newSnapShot == null) {
            return null;
        }
        InitSnapshotSecurity(a_newSnapShot);

        Tuple<ATGuid, ConferenceChange>? confChange = null;
        if (m_secSrv != null) {
            if (m_secSrv.ConferenceUser != null) {
                confChange = a_newSnapShot.ConferenceParentChange;
                // A change already stored on the snapshot is reused only if it was computed for
                // this manager's conference user; otherwise it is computed from the parent guid
                // and parent user.
                if (confChange == null || confChange.Item1.Guid != m_secSrv.ConferenceUser.Value) {
                    confChange = Tuple.Create(m_vline.ParentGuid, a_newSnapShot.GetConferenceChange(m_vline.ParentGuid, m_vline.ParentUser));
                }
            }
        }
        else if (a_newSnapShot.Line.IsConferenceLine) {
            confChange = a_newSnapShot.ConferenceParentChange;
            // The stored change is reused only if it was computed for the empty guid.
            if (confChange == null || !confChange.Item1.IsEmptyGuid) {
                confChange = Tuple.Create(ATGuid.Empty, a_newSnapShot.GetConferenceChange(ATGuid.Empty, false));
            }
        }

        return confChange;
    }

    /// <summary>
    /// Decides whether a snapshot is sent and whether it may be an update. It returns false to skip
    /// the snapshot and may set a_bUpdate to false to force a full snapshot.
    /// </summary>
    public bool StartSnapshotSecurity(PhoneSnapShotEvent a_newSnapShot, ref bool a_bUpdate) {
        if (a_newSnapShot == null) {
            return false;
        }

        Tuple<ATGuid, ConferenceChange>? confChange = GetConferenceParentChange(a_newSnapShot);
        // Storing the change on the snapshot lets later GetConferenceParentChange calls for the
        // same parent reuse it.
        a_newSnapShot.ConferenceParentChange = confChange;

        if (confChange != null) {
            if (confChange.Item2 == ConferenceChange.None) {
                return true;
            }

            PhoneSnapShotEvent? curSnapShot = (PhoneSnapShotEvent?)m_activeSnapShots[a_newSnapShot.Line.Guid];
            // This check runs before the Empty tests, so a change of Empty|NoUpdate forces a full
            // send instead of being skipped.
            if (curSnapShot == null || (confChange.Item2 & ConferenceChange.NoUpdate) != 0) {
                a_bUpdate = false;
                Log.Module.TRACE_SRC(() => LogContext(), "CONFERENCE: no update - intializing");
                return true;
            }

            // A change of exactly Empty means nothing relevant happened, so the snapshot is
            // skipped.
            if (confChange.Item2 == ConferenceChange.Empty) {
                Log.Module.TRACE_SRC(() => LogContext(), "CONFERENCE: skipped");
                return false;
            }

            // An update whose change is exactly Empty|HasCalls is skipped because its calls are
            // unchanged; a full snapshot with the same change is still sent.
            if (a_bUpdate && confChange.Item2 == (ConferenceChange.Empty | ConferenceChange.HasCalls)) {
                Log.Module.TRACE_SRC(() => LogContext(), "CONFERENCE: skipped - unchanged calls");
                return false;
            }

            // New calls always force a full snapshot.
            if ((confChange.Item2 & ConferenceChange.NewCalls) != 0) {
                a_bUpdate = false;
                Log.Module.TRACE_SRC(() => LogContext(), "CONFERENCE: no update - new calls");
                return true;
            }

            Log.Module.TRACE_SRC(() => LogContext(), "CONFERENCE: update with change {0}", new object[] { confChange.Item2 });
        }

        return true;
    }

    /// <summary>
    /// Builds or finds this client's secured copy of the line snapshot. The copy is keyed by a
    /// SecurityManager made from rights derived from m_secSrv, and equal managers share one cached
    /// copy per line.
    /// </summary>
    private PhoneSnapShotEvent? GetSecClientSnapShot(ATClientIdentity a_ClientIdentity, PhoneSnapShotEvent a_newSnapShot, ref bool a_bUpdate) {
        try {
            // Without security, or on conference lines, no client copy is built and the shared
            // event is used.
            if (m_secSrv == null || a_newSnapShot.Line.IsConferenceLine) {
                return null;
            }

            StringCollection allowed = new();
            StringCollection restricted = new();
            IDictionaryEnumerator enmCltSnapShot;

            // allowed starts empty here, so VirtualLine.Owner and VirtualLine.MonitorCallState are
            // always added in this block, each to both lists.
            if (m_secSrv.IsRightAllowed("VirtualLine.MonitorPartnerCalls") &&
                m_secSrv.IsRightAllowed("VirtualLine.Owner")) {
                allowed.Add("VirtualLine.MonitorPartnerCalls");
                if (!allowed.Contains("VirtualLine.Owner")) {
                    allowed.Add("VirtualLine.Owner");
                    restricted.Add("VirtualLine.Owner");
                }

                if (!allowed.Contains("VirtualLine.MonitorCallState")) {
                    allowed.Add("VirtualLine.MonitorCallState");
                    restricted.Add("VirtualLine.MonitorCallState");
                }
            }

            // In this block Owner and MonitorNumbers go only into allowed, while MonitorCallState
            // also goes into restricted. MonitorNumbersWhileSignalling is added when the server
            // manager has that right, and is marked restricted only when it is also allowed.
            if (m_secSrv.IsRightAllowed("VirtualLine.MonitorNumbersAfterTeamPickup") &&
                m_secSrv.IsRightDenied("VirtualLine.Owner") &&
                m_secSrv.IsRightDenied("VirtualLine.MonitorNumbers")) {

                allowed.Add("VirtualLine.MonitorNumbersAfterTeamPickup");

                if(!allowed.Contains("VirtualLine.Owner"))
                {
                    allowed.Add("VirtualLine.Owner");
                }

                if (!allowed.Contains("VirtualLine.MonitorCallState"))
                {
                    allowed.Add("VirtualLine.MonitorCallState");
                    restricted.Add("VirtualLine.MonitorCallState");
                }

                if(!allowed.Contains("VirtualLine.MonitorNumbers")) {
                    allowed.Add("VirtualLine.MonitorNumbers");
                }

                if (m_secSrv.HasRight("VirtualLine.MonitorNumbersWhileSignalling") &&
                    !allowed.Contains("VirtualLine.MonitorNumbersWhileSignalling"))
                {
                    allowed.Add("VirtualLine.MonitorNumbersWhileSignalling");
                    if(m_secSrv.IsRightAllowed("VirtualLine.MonitorNumbersWhileSignalling"))
                    {
                        restricted.Add("VirtualLine.MonitorNumbersWhileSignalling");
                    }
                }
            }

            int confUser = -1;
            // With no rights collected, the shared event is used.
            if (allowed.Count == 0 && confUser == -1) {
                return null;
            }

            ATGuid guidLine = a_newSnapShot.Line.Guid;
            // This initial value is what reaches RevertUser if ImpersonateUser throws before
            // assigning.
            ImpersonateState impState = ImpersonateState.NoRevert;
            try {
                // The access checks on partner lines below run under the client's identity.
                impState = Services.ImpersonateUser(a_ClientIdentity);

                SecurityManager secMng = new(this, allowed, restricted);
                if (confUser != -1) {
                    secMng.ConferenceUser = a_ClientIdentity.UserGuid.Guid;
                }

                // A call is collected once for every partner line that passes the check, so a
                // handle may appear more than once. The right becomes restricted only when at
                // least one call qualifies.
                if (allowed.Contains("VirtualLine.MonitorPartnerCalls")) {
                    ArrayList lstCalls = new();
                    IReadOnlyDictionary<int, IReadOnlyList<VirtualLineProxy>>? mapCallVLs = a_newSnapShot.GetCallsWithVLPartner(m_vline.Root);

                    foreach (KeyValuePair<int, IReadOnlyList<VirtualLineProxy>> curCallVLs in mapCallVLs) {
                        if (curCallVLs.Value != null) {
                            foreach (VirtualLineProxy partnerVL in curCallVLs.Value) {
                                if (partnerVL.AccessCheckNoThrow("VirtualLine.MonitorPartnerCalls")) {
                                    lstCalls.Add(curCallVLs.Key);
                                }
                            }
                        }
                    }

                    if (lstCalls.Count > 0) {
                        restricted.Add("VirtualLine.MonitorPartnerCalls");
                        secMng.CallsCallInfoPartnerCallsAllowed = (int[])lstCalls.ToArray(typeof(int));
                    }
                }

                // Calls with team relations whose related line passes the Owner check get their
                // numbers allowed. The right becomes restricted only when such a call exists.
                if (allowed.Contains("VirtualLine.MonitorNumbersAfterTeamPickup")) {
                    ArrayList lstCalls = new();
                    IReadOnlyDictionary<int, IReadOnlyList<VirtualLineProxy>>? mapCallVLs = a_newSnapShot.GetCallsWithVLTeamRelations(m_vline.Root, true);

                    foreach (KeyValuePair<int, IReadOnlyList<VirtualLineProxy>> curCallVLs in mapCallVLs) {
                        if (curCallVLs.Value != null) {
                            foreach (VirtualLineProxy partnerVL in curCallVLs.Value) {
                                if (partnerVL.AccessCheckNoThrow("VirtualLine.Owner")) {
                                    lstCalls.Add(curCallVLs.Key);
                                }
                            }
                        }
                    }

                    if (lstCalls.Count > 0) {
                        restricted.Add("VirtualLine.MonitorNumbersAfterTeamPickup");
                        secMng.CallsCallNumbersAllowed = (int[])lstCalls.ToArray(typeof(int));
                    }
                }

                List<SecurityManager> sameRights = new();
                PhoneSnapShotEvent? curSnapShot = null;

                // An existing manager that Equals the new one replaces it, so clients with the
                // same rights share one map. Managers that only have equal rights are noted in
                // sameRights for the fallback below.
                enmCltSnapShot = m_secCltSnapShot.GetEnumerator();
                while (enmCltSnapShot.MoveNext()) {
                    SecurityManager secCltMng = (SecurityManager)enmCltSnapShot.Key;
                    if (secCltMng.HasEqualRights(secMng)) {
                        sameRights.Add(secCltMng);
                        if (secCltMng.Equals(secMng)) {
                            secMng = secCltMng;
                            ATMapGuidToObject enmSnapShot = (ATMapGuidToObject)enmCltSnapShot.Value!;
                            if (enmSnapShot.Contains(guidLine)) {
                                curSnapShot = (PhoneSnapShotEvent)enmSnapShot[guidLine]!;
                                // With the same event index, an already secured copy is returned
                                // as it is. An unsecured one leaves the loop and is secured below.
                                if (curSnapShot.EventIdx == a_newSnapShot.EventIdx) {
                                    if (curSnapShot.IsSecured) {
                                        if (m_debugTrace || a_newSnapShot.DebugTrace) {
                                            Log.Security.LOG_DEBUGHIGH(LogContext("UpdateSecClientSnapShot"), "snapshot->existing(secured)");
                                        }
                                        return curSnapShot;
                                    }
                                }
                                else {
                                    // A newer event updates the shared copy when it applies.
                                    // Otherwise, or if the update throws, the copy is replaced by
                                    // a fresh clone and a full snapshot is sent.
                                    if (!a_newSnapShot.IsValidUpdate(curSnapShot, false)) {
                                        a_bUpdate = false;
                                    }
                                    if (a_bUpdate) {
                                        try {
                                            curSnapShot.Update(a_newSnapShot);
                                        }
                                        catch {
                                            enmSnapShot.Remove(guidLine);
                                            a_bUpdate = false;
                                        }
                                    }
                                    if (!a_bUpdate) {
                                        curSnapShot = a_newSnapShot.Clone(false, false, null);
                                        enmSnapShot[guidLine] = curSnapShot;
                                    }
                                }

                                if (!m_debugTrace && !a_newSnapShot.DebugTrace) {
                                    break;
                                }

                                Log.Security.LOG_DEBUGHIGH(LogContext("UpdateSecClientSnapShot"), "snapshot->existing(update={0})", a_bUpdate);
                                break;
                            }

                            if (m_debugTrace || a_newSnapShot.DebugTrace) {
                                Log.Security.LOG_DEBUGHIGH(LogContext("UpdateSecClientSnapShot"), "snapshot->clone: " + secMng.TraceCalls());
                            }

                            // The matched manager has no copy of this line yet, so it gets a fresh
                            // clone.
                            curSnapShot = a_newSnapShot.Clone(false, false, null);
                            a_bUpdate = false;
                            enmSnapShot.Add(guidLine, curSnapShot);
                            break;
                        }
                    }
                }

                // No equal manager exists, so the new manager is registered below with a one-line
                // map.
                if (curSnapShot == null) {
                    // For an update with exactly one manager of equal rights, that manager's copy
                    // of the same event index is cloned if both ContainsIntArray checks pass. Any
                    // other outcome falls back to cloning the new event.
                    if (a_bUpdate && sameRights.Count == 1) {
                        SecurityManager sameMng = sameRights[0];
                        if (SecurityManager.ContainsIntArray(secMng.CallsCallNumbersAllowed, sameMng.CallsCallNumbersAllowed) &&
                            SecurityManager.ContainsIntArray(secMng.CallsCallInfoPartnerCallsAllowed, sameMng.CallsCallInfoPartnerCallsAllowed)) {
                            ATMapGuidToObject? enmSnapShot = (ATMapGuidToObject)m_secCltSnapShot[sameMng]!;
                            if (enmSnapShot != null && enmSnapShot.Contains(guidLine)) {
                                curSnapShot = (PhoneSnapShotEvent)enmSnapShot[guidLine]!;
                                if (curSnapShot.EventIdx == a_newSnapShot.EventIdx) {
                                    curSnapShot = curSnapShot.Clone(false, false, null);
                                }
                                else {
                                    curSnapShot = null;
                                }
                            }
                        }
                    }
                    if (curSnapShot == null) {
                        curSnapShot = a_newSnapShot.Clone(false, false, null);
                        a_bUpdate = false;
                        if (m_debugTrace || a_newSnapShot.DebugTrace) {
                            Log.Security.LOG_DEBUGHIGH(LogContext("UpdateSecClientSnapShot"), "snapshot->clone: " + secMng.TraceCalls());
                        }
                    }
                    else if (m_debugTrace || a_newSnapShot.DebugTrace) {
                        Log.Security.LOG_DEBUGHIGH(LogContext("UpdateSecClientSnapShot"), "snapshot->existing(update={0})", a_bUpdate);
                    }

                    // The manager is initialised under a name built from the hash of its allowed
                    // and restricted lists before it is stored as a key.
                    secMng.Init($"{SecurityGroupLookup.GetHashCodeRights(allowed, null, allowed, restricted)},{m_vline.Name}", false);
                    ATMapGuidToObject enmSnapShot2 = new();
                    enmSnapShot2.Add(guidLine, curSnapShot);
                    m_secCltSnapShot[secMng] = enmSnapShot2;
                }

                // Security is applied as an update only when an existing copy was reused or
                // updated.
                SecurityManager.ApplySecurity(secMng, curSnapShot, a_bUpdate);
                return curSnapShot;
            }
            finally {
                Services.RevertUser(impState);
            }
        }
        catch (Exception e) {
            Log.Security.LOG_ERROR("CALBEREL.Atlas.Telephony.SecurityGroup.GetSecClientSnapShot", e);
        }
        return null;
    }

    /// <summary>
    /// Returns a deep copy of the snapshots held for the given manager: the active snapshots for
    /// m_secSrv, that client's map for a registered manager, and null otherwise.
    /// </summary>
    internal ArrayList? FindSecCltSnapShot(SecurityManager a_secMng) {
        if (a_secMng == m_secSrv) {
            return m_activeSnapShots.ValuesDeepCopy;
        }
        else {
            ATMapGuidToObject? mapSnapShot = (ATMapGuidToObject?)m_secCltSnapShot[a_secMng];
            if (mapSnapShot != null) {
                return mapSnapShot.ValuesDeepCopy;
            }
        }

        return null;
    }

    /// <summary>
    /// True for m_secSrv or a registered client manager; any exception yields false.
    /// </summary>
    internal bool HasSecurityManager(SecurityManager a_secMng) {
        try {
            if (a_secMng == m_secSrv) {
                return true;
            }

            return m_secCltSnapShot.ContainsKey(a_secMng);
        }
        catch {
        }

        return false;
    }

    public long DebugObjectID => m_debugObjectID;
    public string DebugObjectSource => "SecurityGroup";
    public string DebugObjectName => m_debugObjectName;

    /// <summary>
    /// Lists the active snapshots in full, then each client manager with the number of lines it
    /// holds. An exception is returned as the text itself.
    /// </summary>
    public string DebugObjectInfo {
        get {
            try {
                string text = $"ActiveSnapshots: count={m_activeSnapShots.Count}";
                text += Environment.NewLine;
                foreach (PhoneSnapShotEvent curSnapShot in m_activeSnapShots.ValuesDeepCopy) {
                    text = $"{text}{Environment.NewLine}{curSnapShot.TraceAll()}";
                }

                text = $"{text}{Environment.NewLine}{Environment.NewLine}{$"ClientSnapshots: count={m_secCltSnapShot.Count}"}";
                text += Environment.NewLine;
                IDictionaryEnumerator enmCltSnapShot = m_secCltSnapShot.GetEnumerator();
                while (enmCltSnapShot.MoveNext()) {
                    SecurityManager secMng = (SecurityManager)enmCltSnapShot.Key;
                    text = $"{text}{Environment.NewLine}{secMng.DebugObjectName}: count={((ATMapGuidToObject)enmCltSnapShot.Value!).Count}";
                }

                return text;
            }
            catch (Exception e) {
                return e.ToString();
            }
        }
    }

    /// <summary>
    /// Valid only while the virtual line still holds this group.
    /// </summary>
    public bool DebugObjectValid => m_vline.HasSecurityGroup(this);

    public ATGuid AdminObjectGuid => ATGuid.EmptyGuid();

    public IDebugObject[] GetDebugObjectChilds(bool a_srv2clt) {
        // This locks the table's SyncRoot, not the object monitor that the snapshot methods use.
        // The client managers are listed first and m_secSrv last.
        lock (m_secCltSnapShot.SyncRoot) {
            ArrayList childs = new(m_secCltSnapShot.Keys);
            if (m_secSrv != null) {
                childs.Add(m_secSrv);
            }

            return (IDebugObject[])childs.ToArray(typeof(IDebugObject));
        }
    }

    /// <summary>
    /// Reads as 0 or 1; any nonzero value turns tracing on.
    /// </summary>
    public byte DebugTrace {
        get { return (byte)(m_debugTrace ? 1 : 0); }
        set { m_debugTrace = value > 0; }
    }

    /// <summary>
    /// Thread-pool entry for queued UpdateVLC calls. It requests MTA, logs an assertion if the
    /// thread is not MTA, and runs the direct path, swallowing any exception.
    /// </summary>
    private void ThreadPoolProc(object? state) {
        Thread.CurrentThread.TrySetApartmentState(ApartmentState.MTA);
        Log.Module.Assert(Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA, LogContext("ThreadPoolProc"));
        try {
            QueueInfo a_info = (QueueInfo)state!;
            UpdateVLC(a_info.m_VLC, a_info.m_LC, false);
        }
        catch {
        }
    }

    /// <summary>
    /// Carries the connection pair through the thread pool's single state argument.
    /// </summary>
    private class QueueInfo {
        internal readonly VirtualLineConnection m_VLC;
        internal readonly LineConnection m_LC;

        internal QueueInfo(VirtualLineConnection a_VLC, LineConnection a_LC) {
            m_VLC = a_VLC;
            m_LC = a_LC;
        }
    }
}
