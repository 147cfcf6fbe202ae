/*
 * Keeps groups of calls, each stored under a caller-chosen ID, and discards groups that have
 * stayed empty longer than ConfigServices.CallTrackingTimeout. CallTracking holds one group's
 * calls and the tick at which it last became empty. CallTrackingService is the single shared
 * registry: callers create or look up groups, move calls between them, and a repeating timer
 * deletes timed-out groups. Init must run before the timer exists. Locks are taken in a fixed
 * order, the registry dictionary first and then the individual group, which is how every method
 * here nests them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Timers;

#region Using CALBEREL
#endregion
#region Using CALBEREL.Atlas
using CALBEREL.Atlas;
using CALBEREL.Atlas.Security;
#endregion
#region Using CALBEREL.Atlas.Telephony
using CALBEREL.Atlas.Telephony;
#endregion

namespace CALBEREL.Atlas.Telephony
{
  public class CallTracking
  {
    /// <summary>
    /// Zero means the group currently holds calls and cannot time out; otherwise it is the tick at
    /// which the group was created or last emptied.
    /// </summary>
    private long m_ticksReleased;
    private List<CallInfo> m_infos = new List<CallInfo>();

    public CallTracking(object a_id)
    {
      ID = a_id;
      TicksCreated = Services.TickCount;
      // Starting at TicksCreated lets a group that never receives a call time out like one that
      // has been emptied.
      m_ticksReleased = TicksCreated;
      Data = new ATTCallTracking();
    }

    public ATTCallTracking Data { get; private set; }

    public object ID { get; private set; }

    public long TicksCreated { get; private set; }

    public long TicksReleased { get { lock (this) return m_ticksReleased; } }

    /// <summary>
    /// Returns a copy so callers can enumerate it while other threads add or remove calls.
    /// </summary>
    public List<CallInfo> SnapshotCalls { get { lock (this) return new List<CallInfo>(m_infos); } }

    public int CountCalls { get { lock (this) return m_infos.Count; } }

    public bool AddCall(CallInfo a_info)
    {
      lock (this)
      {
        // Rejects null and duplicates, so each CallInfo appears at most once per group.
        if (a_info != null && (!m_infos.Contains(a_info)))
        {
          m_ticksReleased = 0;
          m_infos.Add(a_info);
          return true;
        }
      }
      return false;
    }

    public void RemoveCall(CallInfo a_info)
    {
      lock (this)
      {
        if (m_infos.Contains(a_info))
        {
          m_infos.Remove(a_info);
          // Only the transition to empty restarts the timeout clock; removing an unknown call
          // changes nothing.
          if (m_infos.Count == 0)
          {
            m_ticksReleased = Services.TickCount;
          }
        }
      }
    }

    public bool HasCall(CallInfo a_info)
    {
      lock (this)
      {
        return m_infos.Contains(a_info);
      }
    }

    public bool TimeOut
    {
      get
      {
        lock (this)
        {
          if (m_ticksReleased == 0) { return false; }

          // Ticks are read as milliseconds. For example, with a timeout of 30 s and a release at
          // tick 1,000,000, TimeOut becomes true once the tick count exceeds 1,030,000.
          return ConfigServices.CallTrackingTimeout < TimeSpan.FromMilliseconds(Services.TickCount - m_ticksReleased);
        }
      }
    }
  }

  public class CallTrackingService
  {
    public static readonly CallTrackingService Instance = new CallTrackingService();

    private Timer m_timer = null;
    private TelephonyModuleInfo m_root = null;
    private readonly Dictionary<object, CallTracking> m_tracking = new Dictionary<object, CallTracking>();

    private CallTrackingService() { }

    public void Init(TelephonyModuleInfo a_root)
    {
      m_root = a_root;

      if (m_timer == null)
      {
        // The sweep runs at five times the timeout. With 30 s, a group can linger up to about 180
        // s after release, but the Find and Create methods ignore it once TimeOut is true.
        m_timer = new Timer(ConfigServices.CallTrackingTimeout.TotalMilliseconds * 5)
        {
          AutoReset = true
        };
        m_timer.Elapsed += new ElapsedEventHandler(EvtOnTimer);
        m_timer.Start();
      }
    }

    ///<summary>
    ///Gibt die Anzahl vorhandener Elemente zurück.
    ///</summary>
    public int Count { get { lock (m_tracking) return m_tracking.Count; } }

    ///<summary>
    ///Gibt die Anzahl gültiger Elemente zurück.
    ///</summary>
    public int CountValid { get { lock (m_tracking) return m_tracking.Count(x => !x.Value.TimeOut); } }

    ///<summary>
    ///Gibt die Anzahl Aufrufgruppen zurück, die gültig wurden, ohne dass bereits ein Anruf erfasst wurde.
    ///</summary>
    public int CountQueued { get { lock (m_tracking) return m_tracking.Count(x => !x.Value.TimeOut && x.Value.CountCalls == 0); } }

    public void RemoveCall(CallInfo a_info, object a_idOld, object a_idNew)
    {
      if (a_info == null) { return; }

      lock (m_tracking)
      {
        if (a_idOld != null)
        {
          // If the old and new IDs are equal, the call stays in its group and nothing is removed.
          if (a_idNew != null && Object.Equals(a_idOld, a_idNew)) { return; }

          CallTracking ct;
          if (m_tracking.TryGetValue(a_idOld, out ct))
          {
            ct.RemoveCall(a_info);
          }
        }
        else
        {
          // With no old ID, the call is removed from every group except the one named by the new
          // ID.
          foreach (CallTracking ct in m_tracking.Values)
          {
            if (a_idNew != null && Object.Equals(ct.ID, a_idNew)) { continue; }

            ct.RemoveCall(a_info);
          }
        }
      }
    }

    public CallTracking FindTracking(object a_id)
    {
      if (a_id == null) { return null; }

      lock (m_tracking)
      {
        CallTracking ct;
        if (m_tracking.TryGetValue(a_id, out ct))
        {
          // A timed-out entry is treated as absent even though it stays in the dictionary until
          // the next sweep.
          if (!ct.TimeOut)
          {
            return ct;
          }
        }
      }
      return null;
    }

    public CallTracking FindTracking(object a_id, ATTCallTracking a_ct)
    {
      lock (m_tracking)
      {
        CallTracking ct;
        if (a_id != null && m_tracking.TryGetValue(a_id, out ct))
        {
          // The ID match is accepted only when no data object is given or when it is the very same
          // instance.
          if (!ct.TimeOut && (object.ReferenceEquals(a_ct, null) || object.ReferenceEquals(ct.Data, a_ct)))
          {
            return ct;
          }
        }

        // Falls back to a scan that compares data by reference, so a group can be found without
        // its ID.
        if (!object.ReferenceEquals(a_ct, null))
        {
          foreach (CallTracking ct2 in m_tracking.Values)
          {
            if (!ct2.TimeOut && object.ReferenceEquals(a_ct, ct2.Data))
            {
              return ct2;
            }
          }
        }
      }
      return null;
    }

    public CallTracking CreateTracking(object a_id)
    {
      if (a_id == null) { return null; }

      lock (m_tracking)
      {
        CallTracking ct;
        if (m_tracking.TryGetValue(a_id, out ct))
        {
          if (!ct.TimeOut)
          {
            return ct;
          }
        }

        // Replaces a timed-out entry under the same key with a fresh group, which starts with no
        // calls.
        ct = new CallTracking(a_id);
        m_tracking[a_id] = ct;
        return ct;
      }
    }

    private void EvtOnTimer(object source, ElapsedEventArgs e)
    {
      AuthenticationCallContext.DeleteContext();

      // Exceptions are swallowed so one failed sweep does not surface on the timer thread, and
      // later sweeps still run.
      try
      {
        lock (m_tracking)
        {
          // The IDs are collected first because a dictionary cannot be modified while it is being
          // enumerated.
          List<object> ls = new List<object>();
          foreach (CallTracking ct in m_tracking.Values)
          {
            if (ct.TimeOut)
            {
              ls.Add(ct.ID);
            }
          }

          foreach (object o in ls)
          {
            m_tracking.Remove(o);
          }
        }
      }
      catch { }
    }
  }
}
