/*
 * Looks up display names for the phone numbers of connected or alerting calls and writes them back
 * onto the line's call info. QueueSearch reads a line's active snapshot, queues one work item for
 * each changed redirecting or CLIP number, and wakes a single background thread created by Start.
 * That thread takes items one at a time. For each, it first tries to match the number to exactly
 * one call-bridge virtual line user, then falls back to an asynchronous directory query whose
 * result arrives in OnVDirQueryFinished. Pending directory queries are tracked by key so Shutdown
 * can cancel them, and nothing is queued until Start has set the search flag.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Net.Sockets;

using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Extensions;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// Singleton reached through Instance; the private constructor keeps other code from creating a
    /// second one.
    /// </summary>
    public class NameSearch
    {
        public static readonly NameSearch Instance = new NameSearch();

        /// <summary>
        /// Attributes requested from the directory; OnVDirQueryFinished reads "givenName" and "sn"
        /// from the first returned record.
        /// </summary>
        private static string[] s_queryCallNumberReturnFields = { "entryID", "givenName", "sn" };

        /// <summary>
        /// One queued lookup: the line, the call handle, the number and which of the call's numbers
        /// it is. m_bInCall is passed into the hash and call-number construction; it is true only
        /// for a redirecting number of an alerting call.
        /// </summary>
        private class NameSearchInfo
        {
            public LineProxy m_line;
            public int m_hCall;
            public string m_cno;
            public enumCallNumbers m_cnoType;
            public bool m_bInCall;

            public NameSearchInfo(LineProxy a_line, int a_hCall, string a_cno, enumCallNumbers a_cnoType, bool a_bInCall)
            {
                m_line = a_line;
                m_hCall = a_hCall;
                m_cno = a_cno;
                m_cnoType = a_cnoType;
                m_bInCall = a_bInCall;
            }
            public override string ToString()
            {
                return ToString(null);
            }
            /// <summary>
            /// With a key, "/key" is appended so a log line can be matched to its directory query.
            /// </summary>
            public string ToString(ATGuid? a_queryKey)
            {
                string s = String.Format("SearchInfo({0}, {1}, {2}, inCall={3})", m_line?.TraceName, m_cno, m_cnoType, m_bInCall);
                if (a_queryKey.HasValue)
                    return String.Format("{0}/{1}", s, a_queryKey.Value);
                else
                    return s;
            }
        }

        private TelephonyModuleInfo m_root;
        /// <summary>
        /// Manual reset, so the worker keeps looping without blocking while items remain; it is
        /// reset only once the worker finds the queue empty.
        /// </summary>
        private readonly ManualResetEvent m_searchThreadEvent = new ManualResetEvent(false);
        private Thread m_searchThread;
        private bool m_bSearch;
        /// <summary>
        /// The worker's Reset and QueueSearch's Set both run under this queue's SyncRoot, so a
        /// newly queued item always ends with the event signalled.
        /// </summary>
        private readonly Queue m_searchQueue = Queue.Synchronized(new Queue());
        /// <summary>
        /// Bit flags read from config: the lines bit enables SearchNameInLines, the vdir bit
        /// enables the directory, and none stops Start from creating the thread.
        /// </summary>
        private int m_nMode;
        private bool m_bSearchInVDir;
        /// <summary>
        /// Directory queries in flight, keyed by query key; an entry is added before the query
        /// starts and removed when the start fails or the callback runs.
        /// </summary>
        private readonly ConcurrentDictionary<ATGuid, NameSearchInfo> m_pendingQueries = new ConcurrentDictionary<ATGuid, NameSearchInfo>();

        private NameSearch() {}

        /// <summary>
        /// In none mode Start returns early, so m_bSearch stays false and QueueSearch drops every
        /// request. Calling Start again while a thread exists throws.
        /// </summary>
        public void Start(TelephonyModuleInfo a_root)
        {
            m_nMode = ConfigServices.NameSearchMode;
            if (m_nMode == (int)enumTeleNameSearchMode.none)
                return;

            if (m_searchThread != null)
                throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.NameSearch.Start"));

            m_root = a_root;
            m_bSearch = true;
            // Clears the signal left by a previous Shutdown, which sets the event.
            m_searchThreadEvent.Reset();

            if ((m_nMode & (int)enumTeleNameSearchMode.vdir) != 0)
                m_bSearchInVDir = true;

            m_searchThread = new Thread(SearchThreadProc);
            m_searchThread.TrySetApartmentState(ApartmentState.MTA);
            m_searchThread.IsBackground = true;
            m_searchThread.Start();
        }

        public void Shutdown()
        {
            // The flag is cleared before the event is set, so the woken worker leaves its loop
            // instead of taking another item; it gets 200 ms to finish before being aborted.
            m_bSearch = false;
            m_searchThreadEvent.Set();

            try
            {
                if (m_searchThread != null && m_searchThread.IsAlive)
                {
                    if (!m_searchThread.Join(200))
                        m_searchThread.Abort();
                }
            }
            catch {}
            finally
            {
                m_searchThread = null;
            }

            try
            {
                // The flag is cleared before cancelling, so any callback that still arrives
                // returns without touching a line.
                if (m_bSearchInVDir)
                {
                    m_bSearchInVDir = false;
                    foreach (var i in m_pendingQueries)
                        VDServices.Cancel(i.Key);
                }
            }
            catch {}

            m_searchQueue.Clear();
            m_pendingQueries.Clear();
            PerformanceCounterServices.Instance.SetNameSearchQueue(0);
            m_root = null;
        }

        public void QueueSearch(LineProxy a_line)
        {
            try
            {
                if (!m_bSearch)
                    return;

                var snapshot = a_line.ActivePhoneSnapShot;
                if (snapshot == null)
                    return;

                // Asks for connected or alerting calls; the result is used only if it is an array
                // of call handles.
                var o = snapshot.get_Calls(enumSortMode.NoSorting, enumFilterCalls.enumFilterCalls_Connected | enumFilterCalls.enumFilterCalls_Alerting, enumCallChange.enumCallChange_Hide | enumCallChange.enumCallChange_Flags | enumCallChange.enumCallChange_SR_Hide);
                if (!o.GetType().IsArray)
                    return;

                enumCallChange callChange;
                enumCallNumbers callNumberChange;
                enumCallInfo callInfoChange;

                foreach (int call in (int[])o)
                {
                    try
                    {
                        // Only numbers the snapshot reports as changed for this call are queued. A
                        // failure on one call is logged and the loop moves on to the next call.
                        snapshot.GetCallChange(call, out callChange, out callNumberChange, out callInfoChange);
                        if ((callNumberChange & enumCallNumbers.enumCallNumber_Redirecting) != 0)
                        {
                            var cno = snapshot.get_CallNumber(call, enumCallNumbers.enumCallNumber_Redirecting);
                            // For a redirecting number, the in-call flag comes from the call's
                            // Alerting flag.
                            if (cno != null && cno.Length > 0)
                                m_searchQueue.Enqueue(new NameSearchInfo(a_line, call, cno, enumCallNumbers.enumCallNumber_Redirecting, ((enumCallFlags)snapshot.get_CallFlags(call) & enumCallFlags.Alerting) != 0));
                        }
                        if ((callNumberChange & enumCallNumbers.enumCallNumber_CLIP) != 0)
                        {
                            var cno = snapshot.get_CallNumber(call, enumCallNumbers.enumCallNumber_CLIP);
                            // A CLIP number equal to the line's own DID is not searched.
                            if (cno != null && cno.Length > 0 && a_line.Caps.LineAddressDID != cno)
                                m_searchQueue.Enqueue(new NameSearchInfo(a_line, call, cno, enumCallNumbers.enumCallNumber_CLIP, false));
                        }
                        PerformanceCounterServices.Instance.SetNameSearchQueue(m_searchQueue.Count);
                    }
                    catch (Exception ex)
                    {
                        Log.NameSearch.LOG_DEBUG("CALBEREL.Atlas.Telephony.NameSearch.QueueSearch", ex);
                    }
                }
                // Setting the event under SyncRoot pairs with the worker's locked empty check.
                lock (m_searchQueue.SyncRoot)
                {
                    if (m_searchQueue.Count > 0)
                        m_searchThreadEvent.Set();
                }
            }
            catch (Exception ex)
            {
                Log.NameSearch.LOG_DEBUG("CALBEREL.Atlas.Telephony.NameSearch.QueueSearch", ex);
            }
        }

        private void SearchThreadProc()
        {
            AuthenticationCallContext.DeleteContext();
            Log.NameSearch.Assert(Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA, "CALBEREL.Atlas.Telephony.NameSearch.SearchThreadProc");
            try
            {
                while (true)
                {
                    // The count is checked and the item taken under one lock; on an empty queue
                    // the event is reset and the loop waits again.
                    m_searchThreadEvent.WaitOne();

                    if (!m_bSearch)
                        break;

                    NameSearchInfo info = null;
                    lock (m_searchQueue.SyncRoot)
                    {
                        if (m_searchQueue.Count == 0)
                        {
                            m_searchThreadEvent.Reset();
                            PerformanceCounterServices.Instance.SetNameSearchQueue(0);
                            continue;
                        }
                        info = (NameSearchInfo)m_searchQueue.Dequeue();
                        PerformanceCounterServices.Instance.SetNameSearchQueue(m_searchQueue.Count);
                    }
                    try
                    {
                        // The directory is queried only when the line lookup did not set a name.
                        if (!SearchNameInLines(info))
                            SearchNameInAddressbook(info);
                    }
                    catch (Exception ex)
                    {
                        Log.NameSearch.LOG_ERROR("CALBEREL.Atlas.Telephony.NameSearch.SearchThreadProc", ex);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                Log.NameSearch.WriteLine("CALBEREL.Atlas.Telephony.NameSearch.SearchThreadProc", "ThreadAbortException");
                Shutdown();
                Thread.ResetAbort();
            }
        }

        /// <summary>
        /// Returns true only when a name was set on the call. It returns false if lines mode is
        /// off, if the number hashes to the line's own address, if zero or several call-bridge
        /// users match, if the display name is null, or if an exception is thrown and logged.
        /// </summary>
        private bool SearchNameInLines(NameSearchInfo a_info)
        {
            if ((m_nMode & (int)enumTeleNameSearchMode.lines) == 0)
                return false;

            try
            {
                // line is also not the cno
                var cnoHash = a_info.m_line.CnoService.PhoneToHashCode(a_info.m_cno, a_info.m_bInCall);
                if (cnoHash != a_info.m_line.LineAddressHash)
                {
                    var user = ATGuid.EmptyGuid();
                    var vLineUsers = m_root.LineAddressLookup.FindVirtualLineParentUsers(cnoHash, enumVirtualLineType.CallBridge, enumVirtualLineFlags.None);
                    if (vLineUsers != null && vLineUsers.Count == 1)
                        user = vLineUsers[0];

                    if (!user.IsEmptyGuid)
                    {
                        var displayName = Services.GetUserDisplayName(user, null);
                        if (displayName != null)
                        {
                            a_info.m_line.SetCallInfoName(a_info.m_hCall, a_info.m_cno, a_info.m_cnoType, displayName);
                            Log.NameSearch.LOG_DEBUG("CALBEREL.Atlas.Telephony.NameSearch.SearchNameInLines", "success: {0}, {1}", a_info, displayName);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.NameSearch.LOG_DEBUG("CALBEREL.Atlas.Telephony.NameSearch.SearchNameInLines", ex);
            }
            return false;
        }

        /// <summary>
        /// Registers a fresh key, then starts a two-minute directory query. On a successful start
        /// the key is emptied, so the finally block leaves the entry for OnVDirQueryFinished. If
        /// the start returns false or throws, the finally block removes the entry.
        /// </summary>
        private void SearchNameInAddressbook(NameSearchInfo a_info)
        {
            if (!m_bSearchInVDir)
                return;

            ATGuid key = ATGuid.NewGuid();
            try
            {
                m_pendingQueries.TryAdd(key, a_info);
                var query = new VDQueryCallNumber(new ATTCallNumber(a_info.m_cno, a_info.m_line.CnoService, a_info.m_cnoType, a_info.m_bInCall), false, ATGuid.Empty, TimeSpan.FromMinutes(2), VDConfigSchema.GetAllDefaultVoiceNumberColumns(), s_queryCallNumberReturnFields);
                if (VDServices.StartQueryCallNumber(key, query, OnVDirQueryFinished))
                {
                    Log.NameSearch.LOG_DEBUG("CALBEREL.Atlas.Telephony.NameSearch.SearchNameInAddressbook", "new query: {0}", key);
                    key = ATGuid.EmptyGuid();
                }
            }
            catch (Exception ex)
            {
                Log.NameSearch.LOG_DEBUG("CALBEREL.Atlas.Telephony.NameSearch.SearchNameInAddressbook", ex);
            }
            finally
            {
                if (!key.IsEmptyGuid)
                {
                    NameSearchInfo info;
                    m_pendingQueries.TryRemove(key, out info);
                }
            }
        }

        /// <summary>
        /// Runs when a directory query completes and does nothing once the directory has been
        /// disabled by Shutdown.
        /// </summary>
        private void OnVDirQueryFinished(ATGuid a_querykey, int a_searchError, List<VDRecord> a_results)
        {
            try
            {
                if (!m_bSearchInVDir)
                    return;

                // The ConcurrentDictionary indexer throws for a missing key; that exception is
                // caught and logged below.
                var info = m_pendingQueries[a_querykey];
                if (info == null)
                {
                    Log.NameSearch.LOG_DEBUG("CALBEREL.Atlas.Telephony.NameSearch.OnVDirQueryFinished", "error: key {0} not found", a_querykey);
                    return;
                }
                NameSearchInfo tmp;
                m_pendingQueries.TryRemove(a_querykey, out tmp);

                if (a_results != null && a_results.Count > 0)
                {
                    // Only the first record is used, even when several match.
                    var record = a_results[0];
                    var lastName = record["givenName"].GetFirstStringValue();
                    var firstName = record["sn"].GetFirstStringValue();

                    string name;
                    // With givenName "Ann" and sn "Lee", lastName holds "Ann", firstName holds
                    // "Lee", and the result is "Lee, Ann". With only sn set, the name is "Lee".
                    // Otherwise it is the givenName value, which may be empty, and then no name is
                    // set.
                    if (!String.IsNullOrWhiteSpace(lastName) && !String.IsNullOrWhiteSpace(firstName))
                        name = String.Format("{1}, {0}", lastName, firstName);
                    else if (!String.IsNullOrWhiteSpace(firstName))
                        name = firstName;
                    else
                        name = lastName;

                    if (!String.IsNullOrWhiteSpace(name))
                    {
                        Log.NameSearch.LOG_DEBUG("CALBEREL.Atlas.Telephony.NameSearch.OnVDirQueryFinished", "success: {0}, {1}", info.ToString(a_querykey), name);
                        info.m_line.SetCallInfoName(info.m_hCall, info.m_cno, info.m_cnoType, name);
                    }
                    else
                    {
                        Log.NameSearch.LOG_DEBUG("CALBEREL.Atlas.Telephony.NameSearch.OnVDirQueryFinished", "not found (name fields are empty): {0}, hits={1}", info.ToString(a_querykey), a_results.Count);
                    }
                }
                else
                {
                    Log.NameSearch.LOG_DEBUG("CALBEREL.Atlas.Telephony.NameSearch.OnVDirQueryFinished", "not found: {0}", info.ToString(a_querykey));
                }
            }
            catch (Exception ex)
            {
                Log.NameSearch.LOG_DEBUG("CALBEREL.Atlas.Telephony.NameSearch.OnVDirQueryFinished", ex);
            }
        }
    }
}
