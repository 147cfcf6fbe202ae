/*
 * Tracks, for each PBX line, the start time of the newest journal entry already delivered, and
 * raises OnJournalSync only for entries newer than that. SetAutoSync registers a PBX line with a
 * virtual line and a starting time. On the first registration it also asks the line for its
 * journal through StartOnce. Journal batches reach FireSyncData directly or through
 * FireOnJournalSync and FireOnJournalResponse; it filters the batch, advances the stored time and
 * raises the event. One dictionary keyed by PBX line guid holds all of this state and is also the
 * lock for each access to it.
 */
using System;
using System.Collections.Generic;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Telephony;
using CALBEREL.Atlas.Telephony.Config;
using System.Linq;

namespace CALBEREL.Atlas.Telephony
{
    public class JournalSyncServiceProxy : IATTJournalSyncService
    {
        IATTJournalSyncService m_interface;

        internal JournalSyncServiceProxy(IATTJournalSyncService a_interface)
        {
            m_interface = a_interface;
        }

        /// <summary>
        /// Handlers are stored on the wrapped service's own event, not on the proxy. A handler
        /// added through one proxy therefore fires for data arriving by any path, and it can be
        /// removed through another proxy.
        /// </summary>
        public event ATTJournalSyncEventHandler OnJournalSync
        {
            add { m_interface.OnJournalSync += value; }
            remove { m_interface.OnJournalSync -= value; }
        }

        public ATTJournalSyncSyncCaps GetSyncCaps(ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine)
        {
            return m_interface.GetSyncCaps(a_guidVirtualLine, a_guidPBXLine);
        }

        public void SetAutoSync(
            ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine, DateTime a_lastJournalEntryTime)
        {
            m_interface.SetAutoSync(a_guidVirtualLine, a_guidPBXLine, a_lastJournalEntryTime);
        }

        public void RemoveAutoSync(ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine)
        {
            m_interface.RemoveAutoSync(a_guidVirtualLine, a_guidPBXLine);
        }

        public ATGuid StartOnce(ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine, DateTime a_lastJournalEntryTime)
        {
            return m_interface.StartOnce(a_guidVirtualLine, a_guidPBXLine, a_lastJournalEntryTime);
        }

        public bool FireSyncData(ATGuid a_guidPBXLine, List<ATTCallSerial> a_data)
        {
            return m_interface.FireSyncData(a_guidPBXLine, a_data);
        }
    }

    internal class JournalSyncService : IATTJournalSyncService
    {
        /// <summary>
        /// The private constructor keeps this the only instance. Init must run on it before
        /// GetSyncCaps and StartOnce do any line lookups.
        /// </summary>
        public static readonly JournalSyncService Instance = new JournalSyncService();

        /// <summary>
        /// Set by Init. While it is null, GetSyncCaps reports JournalSync_None and StartOnce
        /// requests nothing.
        /// </summary>
        TelephonyModuleInfo m_root;

        private JournalSyncService()
        {
        }

        public void Init(
            TelephonyModuleInfo a_root)
        {
            m_root = a_root;
        }

        public JournalSyncServiceProxy GetProxy()
        {
            return new JournalSyncServiceProxy(this);
        }

        /// <summary>
        /// Returns the start time of the newest entry delivered so far for the PBX line, or null
        /// when the line is not registered for auto sync.
        /// </summary>
        public DateTime? GetAutoSync(ATGuid a_guidPBXLine)
        {
            lock (m_autoSync)
            {
                AutoSyncItem item;
                if (m_autoSync.TryGetValue(a_guidPBXLine, out item))
                {
                    return item.LastJournalEntryTime;
                }
            }

            return null;
        }

        /// <summary>
        /// The result of FireSyncData is dropped, and so is any exception it throws, for example
        /// from a null list. The caller is never interrupted by either.
        /// </summary>
        public void FireOnJournalSync(
            ATGuid a_guidPBXLine,
            List<ATTCallSerial> a_data)
        {
            try
            {
                FireSyncData(a_guidPBXLine, a_data);
            }
            catch
            { ;
            }
        }

        /// <summary>
        /// Response batches go through the same watermark filter as unsolicited ones, whatever the
        /// request ID and whether or not more data follows.
        /// </summary>
        public void FireOnJournalResponse(
            ATGuid a_guidPBXLine,
            uint a_reqID,
            List<ATTCallSerial> a_data,
            bool a_moreData)
        {
            try
            {
                FireSyncData(a_guidPBXLine, a_data);
            }
            catch
            { ;
            }
        }

        /// <summary>
        /// Raised by FireSyncData with an empty guid as the first argument, followed by the
        /// registered virtual line, the PBX line and only the new entries in ascending start-time
        /// order.
        /// </summary>
        public event ATTJournalSyncEventHandler OnJournalSync;

        /// <summary>
        /// Returns false when the PBX line is not registered or nothing in the batch is newer than
        /// the stored time. Otherwise it returns true, even when no handler is attached or a
        /// handler throws.
        /// </summary>
        public bool FireSyncData(ATGuid a_guidPBXLine, List<ATTCallSerial> a_data)
        {
            List<ATTCallSerial> newData = null;
            AutoSyncItem item = null;

            lock (m_autoSync)
            {
                if (!m_autoSync.TryGetValue(a_guidPBXLine, out item))
                {
                    return false;
                }

                // remember the newData
                newData = a_data.Where(
                    x => x.TimeStarted > item.LastJournalEntryTime).OrderBy(
                    x => x.TimeStarted).ToList();

                // Only entries that started strictly after the stored time survive, sorted
                // ascending, so the last one is the newest. Example: with 10:00 stored, a batch of
                // 09:55, 10:00, 10:05, 10:02 yields 10:02, 10:05 and moves the stored time to
                // 10:05. Delivering the same batch again yields nothing and returns false. An
                // entry equal to the stored time counts as already delivered.
                ATTCallSerial lastItem = newData.LastOrDefault();
                if (lastItem == null)
                {
                    return false;
                }

                // The stored time advances inside the lock. Two threads delivering overlapping
                // batches therefore cannot both hand out the same entries.
                item.LastJournalEntryTime = lastItem.TimeStarted;
            }

            // The event is raised after the lock is released, so a slow handler does not hold up
            // other registrations or batches. The item used here is the one read under the lock,
            // so a SetAutoSync that replaces it meanwhile does not change the guids passed.
            try
            {
                if (null != OnJournalSync)
                {
                    OnJournalSync(ATGuid.EmptyGuid(), item.GuidVirtualLine, item.GuidPBXLine, newData);
                }
            }
            catch
            {
                ;
            }
            return true;
        }

        /// <summary>
        /// Reports JournalSync_MissedPerDefault only when all of these hold: Init has run, the
        /// virtual line has a proxy with ParentUser set, the PBX line is found, and its PBX type is
        /// ATTPBXType.BroadsoftPBX. Every other case yields JournalSync_None, including any
        /// exception during the lookups.
        /// </summary>
        public ATTJournalSyncSyncCaps GetSyncCaps(ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine)
        {
            ATTJournalSyncSyncCaps caps = ATTJournalSyncSyncCaps.JournalSync_None;

            try
            {
                if (null != m_root)
                {
                    VirtualLineProxy vlProxy = (VirtualLineProxy)m_root.VirtualLineProxys[a_guidVirtualLine];
                    if ((null != vlProxy) && vlProxy.ParentUser)
                    {
                        LineProxy line = m_root.FindLine(a_guidPBXLine, null);
                        if (null != line)
                        {
                            ATTPBXType pbxType = line.PBX.Caps.PBXType;

                            if (pbxType == ATTPBXType.BroadsoftPBX)
                            {
                                caps = ATTJournalSyncSyncCaps.JournalSync_MissedPerDefault;
                            }
                        }
                    }
                }
            }
            catch
            {
                ;
            }

            return caps;
        }

        /// <summary>
        /// Registrations are keyed by PBX line. The first one stores the item and requests the
        /// journal from a_lastJournalEntryTime on. A later call for the same PBX line, from any
        /// virtual line, replaces the item without a new request, so the newest caller owns the
        /// line and the stored time is reset to the value passed.
        /// </summary>
        public void SetAutoSync(
            ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine, DateTime a_lastJournalEntryTime)
        {
            lock (m_autoSync)
            {
                AutoSyncItem newItem = new AutoSyncItem(a_guidVirtualLine, a_guidPBXLine, a_lastJournalEntryTime);
                AutoSyncItem oldItem = null;

                //first time request?
                if (!m_autoSync.TryGetValue(a_guidPBXLine, out oldItem))
                {
                    // The item is stored before StartOnce is called. The request is made while the
                    // lock is still held.
                    m_autoSync[a_guidPBXLine] = newItem;

                    // start first query with specified last journal entry entry
                    StartOnce(a_guidVirtualLine, a_guidPBXLine, a_lastJournalEntryTime);
                    return;
                }

                // not first time query, only register vline
                // since different vlines might belong to the same pbxline
                m_autoSync[a_guidPBXLine] = newItem;
            }
        }

        /// <summary>
        /// Removes the registration only if the given virtual line is the one currently stored for
        /// the PBX line. Example: virtual line A registers, then B registers the same PBX line and
        /// replaces A's item; RemoveAutoSync(A, pbx) then leaves B's registration in place.
        /// </summary>
        public void RemoveAutoSync(ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine)
        {
            lock (m_autoSync)
            {
                AutoSyncItem item = null;
                if (m_autoSync.TryGetValue(a_guidPBXLine, out item))
                {

                    if (item.GuidVirtualLine == a_guidVirtualLine)
                    {
                        m_autoSync.Remove(a_guidPBXLine);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the PBX line for its journal from the given time on, under the same conditions as
        /// GetSyncCaps; the results arrive later through FireSyncData. It always returns an empty
        /// guid, and any exception simply ends the attempt.
        /// </summary>
        public ATGuid StartOnce(ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine, DateTime a_lastJournalEntryTime)
        {
            try
            {
                if (null != m_root)
                {
                    VirtualLineProxy vlProxy = (VirtualLineProxy)m_root.VirtualLineProxys[a_guidVirtualLine];
                    if ((null != vlProxy) && vlProxy.ParentUser)
                    {
                        LineProxy line = m_root.FindLine(a_guidPBXLine, null);
                        if (null != line)
                        {
                            ATTPBXType pbxType = line.PBX.Caps.PBXType;

                            if (pbxType == ATTPBXType.BroadsoftPBX)
                            {
                                line.GetJournal(a_lastJournalEntryTime);
                            }
                        }
                    }
                }
            }
            catch
            {
                ;
            }

            return ATGuid.EmptyGuid();
        }

        /// <summary>
        /// One registration: which virtual line receives events for a PBX line, and the start time
        /// of the newest entry delivered so far.
        /// </summary>
        private class AutoSyncItem : ICloneable
        {
            public AutoSyncItem(ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine, DateTime a_lastJournalEntryTime)
            {
                GuidVirtualLine = a_guidVirtualLine;
                GuidPBXLine = a_guidPBXLine;
                LastJournalEntryTime = a_lastJournalEntryTime;
            }

            public ATGuid GuidVirtualLine { get; set; }

            public ATGuid GuidPBXLine { get; private set; }

            public DateTime LastJournalEntryTime { get; set; }

            public override bool Equals(Object obj)
            {
                if (obj == this)
                    return true;

                AutoSyncItem item = obj as AutoSyncItem;
                if (item == null)
                    return false;

                return item.GuidPBXLine == GuidPBXLine && item.GuidVirtualLine == GuidVirtualLine && item.LastJournalEntryTime == LastJournalEntryTime;
            }

            /// <summary>
            /// Equal items share both guids, so leaving the time out keeps the hash consistent with
            /// Equals. It also keeps the hash unchanged when LastJournalEntryTime advances.
            /// </summary>
            public override int GetHashCode()
            {
                return ATCSServices.CombineHashCodes(GuidVirtualLine.GetHashCode(), GuidPBXLine.GetHashCode());
            }

            #region ICloneable Members

            /// <summary>
            /// MemberwiseClone copies the fields, so changing the copy's LastJournalEntryTime does
            /// not affect the original.
            /// </summary>
            public object Clone()
            {
                return this.MemberwiseClone(); ;
            }

            #endregion
        }

        /// <summary>
        /// Holds one entry per PBX line guid. The dictionary is also the lock object for every read
        /// and write of the entries and of their LastJournalEntryTime.
        /// </summary>
        private readonly Dictionary<ATGuid, AutoSyncItem> m_autoSync = new Dictionary<ATGuid, AutoSyncItem>();
    }
}
