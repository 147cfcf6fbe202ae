/*
 * Runs the open, update and close lifecycle of one telephony line proxy and wires up the handlers
 * for its MXP line events: trace logging, session logging, journal sync and assisted dial. Each
 * public Job_ method, when called off the job thread (or, for open, when forced), queues a job
 * that carries this proxy in Data and returns. On the job thread the same method does the actual
 * work. Line connections sit in m_listLCs keyed by virtual line and are guarded by its SyncRoot.
 * Removing the last open connection queues a close that may be delayed. Job_LineUpdate compares
 * the cached caps with fresh config and then either closes and reopens the line, moves it to
 * another PBX proxy, or only refreshes the caps.
 */
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Config.MXP;
using CALBEREL.Atlas.Telephony.PBX;
using CALBEREL.Atlas.Telephony.PBX.MXP;
using CALBEREL.Atlas.UMS;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.Telephony
{
  
// ****** ****** ****** ******

public partial class LineProxy : IDebugObject
{

// *********************

#region Post Line Open

internal void  PostLineOpen()
{
  // Any exception during post-open setup is swallowed, so a failing config read or a missing MXP
  // line never reaches the caller.
  try
  {
  if (m_phoneCmdProxy.Caps.PBXType == ATTPBXType.Tapi)
  {
    // Only Legacy and Permanent modes copy PBX-reported values into the line config below; any
    // other mode, including the Default fallback, changes nothing.
    ATTPBXTapiMode  TapiMode    = (ATTPBXTapiMode)m_phoneCmdProxy.Caps.GetVarConfigInt("TapiMode", (int)ATTPBXTapiMode.Default);
    ILines              Lines   = m_phoneCmdProxy.PhoneCmd.Lines;
    IProperties         LD      = Lines[m_nLineID];
    string              Val;
    bool                Modify  = false;

    // An empty PBX line name is ignored, and a name equal to the stored TAPILineName leaves Modify
    // false.
    if (TapiMode == ATTPBXTapiMode.Legacy)
    {
      Val = (string)(LD["LineName"].Value);
      if ((Val.Length > 0) && (m_caps.GetVarConfigString("TAPILineName", "") != Val))
      {
        m_caps.VarConfig["TAPILineName"] = Val;
        Modify                           = true;
      }
    }

    if ((TapiMode == ATTPBXTapiMode.Legacy) ||
        (TapiMode == ATTPBXTapiMode.Permanent))
    {
      int  PermID = (int)(LD["LinePermanentID"].Value);

      // -1 is also the default when TAPILinePermanentID is absent. Example: nothing stored and the
      // PBX reports 5, so -1 != 5, "5" is written and Modify is set.
      if ((PermID != -1) && (m_caps.GetVarConfigInt("TAPILinePermanentID", -1) != PermID))
      {
        m_caps.VarConfig["TAPILinePermanentID"] = PermID.ToString();
        Modify                                  = true;
      }
    }

    // Persisting once after both checks puts the name and ID changes into a single modify call.
    if (Modify)
      TelephonyConfigManager.Instance.PBXLineManager.ACSys_Modify(ref m_caps, true);
  }
  else
  if (m_phoneCmdProxy.Caps.PBXType == ATTPBXType.MXP)
  {
    MXPLine     Line = m_phoneCmdProxy.PbxMXP.Lines[m_nLineID] as MXPLine;

    // Removing each handler before adding it means repeated PostLineOpen calls leave exactly one
    // subscription per event instead of stacking duplicates.
    Line.OnMXPAssistedDial        -= EvtOnMXPAssistedDial;
    Line.OnMXPGetJournalResponse  -= EvtOnMXPGetJournalResponse;
    Line.OnMXPJournalSyncRequest  -= EvtOnMXPJournalSyncRequest;
    Line.OnMXPJournalChange       -= EvtOnMXPJournalChange;
    Line.OnMXPSessionChange       -= EvtOnMXPSessionChange;
    Line.OnMXPLog                 -= EvtOnMXPLog;

    Line.OnMXPAssistedDial        += EvtOnMXPAssistedDial;
    Line.OnMXPGetJournalResponse  += EvtOnMXPGetJournalResponse;
    Line.OnMXPJournalSyncRequest  += EvtOnMXPJournalSyncRequest;
    Line.OnMXPJournalChange       += EvtOnMXPJournalChange;
    Line.OnMXPSessionChange       += EvtOnMXPSessionChange;
    Line.OnMXPLog                 += EvtOnMXPLog;
  }
  }
  catch {}
}

// ******

#endregion

#region Tracing

private void  EvtOnMXPLog(MXPLine a_line, PBX.MXP.EnLogLevel a_level, PBX.MXP.EnLogType a_type, DateTime a_time, string a_src, string a_text)
{
  try
  {
  // The lock on m_traceInfo serializes access to the watcher map and to the m_traceData buffer.
  lock (m_traceInfo)
  {
    // When the session log reads as -1, buffered trace data is dropped and nothing is recorded.
    if ((int)a_line.MXPGetSessionLog == -1) // inactive?
    {
      m_traceData = null;
      return;
    }

    // remove weak reference in case of expired traces
    var  DeadKeys = from x in m_traceInfo.Keys
                    where !x.IsAlive
                    select x;

    // DeadKeys is a lazy query, so ToArray materializes it first; removing keys while enumerating
    // the dictionary directly would throw.
    foreach (var  deadKey in DeadKeys.ToArray())
      m_traceInfo.Remove(deadKey);

    // If no live watcher has the DebugTrace bit, the buffer is dropped and the MXP line is
    // reopened with reason LogReset. Otherwise the entry is appended to m_traceData.
    if (m_traceInfo.Values.Count(x => (x.Watch & ATTAdminObjectWatch.DebugTrace) != 0) == 0) // any one in the list?
    {
      m_traceData = null;
      a_line.MXPReopen(EnRegisterRequestReason.LogReset, (PBX.MXP.EnLogLevel)(-1));
    }
    else
      MXPServices.TraceLog(ref m_traceData, a_level, a_type, a_time, a_src, a_text);
  }
  }
  catch {}
}

// ******

#endregion

#region Session Config

private void  EvtOnMXPSessionChange(MXPLine a_line, PBX.MXP.MXPSessionContextData a_context)
{
  var  LogItem = new TMXPLogItem();

  LogItem.ATLine   = Guid;
  LogItem.ATStart  = a_context.SessionStart;

  // An ended session fills the end time, byte counts and optional reason. SessionEnd.Value is read
  // unconditionally, so an inactive context must carry an end time.
  if (!a_context.Active)
  {
    LogItem.ATEnd    = a_context.SessionEnd.Value;
    LogItem.Sent     = a_context.BytesSent;
    LogItem.Received = a_context.BytesReceived;
    if (a_context.Reason != null)
      LogItem.EndReason = a_context.Reason;
  }

  // Find assigned user
  List<LineConnection>
      CandidateList = FindStaticUserLines(null);

  // The user is attributed only when exactly one static user line exists; zero or several leave
  // ATUser unset.
  if (CandidateList.Count == 1)
    LogItem.ATUser = ((CALBEREL.Atlas.Directory.ATDirectoryClassSecured)CandidateList[0].VirtualLine).Owner;

  // The security details are applied first, then the certificate device, and only then is the
  // record stored.
  MXPSettingsManager.UpdateLogItem(LogItem, a_context.Security);
  TelephonyConfigManager.Instance.MXPSettingsManager.UpdateCertDevice(LogItem);
  TelephonyConfigManager.Instance.MXPSettingsManager.AddLogData(LogItem);

  // MXPCfgReset is removed and the caps persisted once the line is open, so the reset applies a
  // single time.
  if (   (a_line.SimpleState & enMXPLineSimpleState.Open) != 0
     && m_caps.GetVarConfigInt("MXPCfgReset", 0) != 0)
  {
    // * Reset a cached local provisioning
    m_caps.VarConfig.Remove("MXPCfgReset");
    TelephonyConfigManager.Instance.PBXLineManager.ACSys_Modify(ref m_caps, true);
  }
}

// ******

private void  EvtOnMXPJournalChange(MXPLine a_line, MXPJournalEntry[] a_entries)
{
  // An event from a line whose ID no longer matches this proxy detaches this handler from that
  // line and is otherwise ignored.
  if (a_line.ID != LineID)
  {
    a_line.OnMXPJournalChange -= EvtOnMXPJournalChange;
    return;
  }

  // A null or empty batch is not forwarded.
  if (a_entries == null || a_entries.Length == 0)
    return;

  List<ATTCallSerial>
      Journal = MXPServices.ConvertJournalEntries(a_entries, this.Caps, this.CnoService);

  JournalSyncService.Instance.FireOnJournalSync(Guid, Journal);
}

private void  EvtOnMXPJournalSyncRequest(MXPLine a_line, out DateTime? a_lastRecentJournalEntry)
{
  // The out value must be set on every path; null is what a mismatched line gets.
  a_lastRecentJournalEntry = null;

  if (a_line.ID != LineID)
  {
    a_line.OnMXPJournalSyncRequest -= EvtOnMXPJournalSyncRequest;
    return;
  }

  // Returns the auto-sync timestamp that JournalSyncService holds for this line's Guid.
  a_lastRecentJournalEntry  = JournalSyncService.Instance.GetAutoSync(Guid);
}

private void  EvtOnMXPGetJournalResponse(MXPLine a_line, uint a_reqID, MXPError a_error, MXPJournalEntry[] a_entries, bool a_moreData)
{
  if (a_line.ID != LineID)
  {
    a_line.OnMXPGetJournalResponse -= EvtOnMXPGetJournalResponse;
    return;
  }

  if (a_entries == null || a_entries.Length == 0)
    return;

  List<ATTCallSerial>
      Journal = MXPServices.ConvertJournalEntries(a_entries, this.Caps, this.CnoService);

  // The request ID and the moreData flag are forwarded so the receiver can match paged responses
  // to their request.
  JournalSyncService.Instance.FireOnJournalResponse(Guid, a_reqID, Journal, a_moreData);
}

// ******

private void  EvtOnMXPAssistedDial(MXPLine a_line, uint a_reqID, String a_number, out String a_answerNumber, out Int32? a_answerTimeoutSeconds, out String a_redialNumber, out MXPError a_error)
{
  // All outs start as null so every early return leaves them defined; a null a_error means
  // success.
  a_answerNumber          = null;
  a_answerTimeoutSeconds  = null;
  a_redialNumber          = null;
  a_error                 = null;

  if (a_line.ID != LineID)
  {
    a_line.OnMXPAssistedDial -= EvtOnMXPAssistedDial;
    // A mismatched line reports the same code 9 used when the user's line cannot serve assisted
    // dial.
    a_error = new MXPError(9, "Service not available");
    return;
  }

  if (string.IsNullOrEmpty(a_number))
  {
    a_error = new MXPError(1, "Number invalid");
    return;
  }

  try
  {
    // The dialing user is resolved from the MXP security context's user name to their main line
    // connection. Any exception here, including from a failed lookup, ends in the catch with code
    // 7.
    LineConnection  UserAnchor     = m_phoneCmdProxy.Root.FindUserMainLC(Services.GetUserGuid(a_line.MXPSecurityContext.UserName));
    LineProxy       LineDst        = UserAnchor.Line;
    
    // The user's line must be in service, and its LineFlags property must have the AssistedDial
    // bit set.
    if (LineDst == null || !LineDst.IsInService || (((enumLineFlags)LineDst.ActivePhoneSnapShot.LineProperty["LineFlags"].Value & enumLineFlags.AssistedDial) == 0))
    {
      a_error = new MXPError(9, "Service not available");
      return;
    }

    ATTCallNumber   CalledNumber   = new ATTCallNumber(a_number, LineDst.CnoService);
    ATTCallNumber   RedialCNO      = new ATTCallNumber(Caps.LineAddress, LineDst.CnoService);
    ATTCallNumber   AnswerCNO      = new ATTCallNumber(LineDst.Caps.LineAddress, LineDst.CnoService);

    // Short internal numbers go back to the device to dial itself, with no callback. Example: with
    // InternalCnoLength 4, an internal "1234" returns redial "1234".
    if (CalledNumber.IsInternal && a_number.Length <= CnoService.InternalCnoLength)
    {
      a_redialNumber = CalledNumber.GetCallNumber(enumCallNumberFormat.Internal);
      return;
    }
    else
    if (CalledNumber.GetCnoHash() == LineDst.LineAddressHash)
    {
      a_redialNumber = CalledNumber.GetCallNumber(enumCallNumberFormat.Internal);
      return;
    }

    // Otherwise the user's line places an assisted call linking this line's address (RedialCNO)
    // with the called number. The device is told to expect it from the user's line address in
    // internal format.
    LineDst.MakeAssistedCall(UserAnchor, RedialCNO.GetCallNumber(), CalledNumber.GetCallNumber(), null, enumAssistedDialFlags.None, 30, null, null, null, "###internal###");

    a_answerNumber = AnswerCNO.GetCallNumber(enumCallNumberFormat.Internal);
  }
  catch
  {
    a_error = new MXPError(7, "Function failed");
  }
}

#endregion

// *********************

public PhoneCmdProxy PBX
{
  get
  {
    return(m_phoneCmdProxy);
  }
}

// -----------------------

public ATTCallNumber  CreateNumber(string a_sNumber, bool a_bNumberIsDialable)
{
  var  CnoService = this.CnoService;

  // Without a number service the raw string is wrapped as is. A dialable input is first converted
  // to display form.
  if (CnoService == null)
    return(new ATTCallNumber(a_sNumber));

  if (a_bNumberIsDialable)
    a_sNumber = CnoService.DialableToDisplay(a_sNumber);

  return(new ATTCallNumber(a_sNumber, CnoService));
}

// -----------------------

public PhoneSnapShotEvent  ActiveSnapShot
{
  get
  {
    try
    {
    lock (m_muxActiveSnapShot)
    {
      // A missing or out-of-service snapshot is replaced by a fresh placeholder marked
      // CallControlOutOfService. Since the placeholder itself matches this test, each read while
      // out of service builds a new instance.
      if (m_activeSnapShot == null ||
         (m_activeSnapShot.SnapShot.LineState & (enumLineStates.CallControlOutOfService | enumLineStates.PhoneOutOfService)) != 0)
      {
        m_activeSnapShot = new PhoneSnapShotEvent(this, -1, Services.CreatePhoneSnapShotClass(), false);
        m_activeSnapShot.SnapShot.LineState =
          enumLineStates.CallControlOutOfService
        ;
      }

      return(m_activeSnapShot);
    }
    }
    catch {}

    // Null is returned only when building the snapshot threw.
    return(null);
  }
}

// -----------------------

public PhoneSnapShotClass  ActivePhoneSnapShot
{
  get
  {
    try
    {
      var  snap = this.ActiveSnapShot;
      if (snap != null)
        return(snap.SnapShot);
    }
    catch {}

    return(null);
  }
}

// -----------------------

public PhoneSnapShotEvent  GetActiveSnapShot(bool a_bThrow)
{
  PhoneSnapShotEvent  SE = ActiveSnapShot;

  if (SE == null)
  {
    if (a_bThrow)
    {
      enumTelErrors            Errors;
      String                   Details;
      enumServiceChangeReason  SvcReason;
      LineStateFlags           Flags  = GetLastError(out Errors, out Details, out SvcReason);

      // When throwing is requested, a line-close error takes precedence over the other error bits.
      // With no error flag set, null is returned even with a_bThrow.
      if ((Flags & LineStateFlags.LastErrorLineClose) != 0)
        throw new ATTSrvException(ResX.Ids_Ex_line_CloseObj(m_caps.Name, Details));
      if ((Flags & LineStateFlags.LastErrorMask) != 0)
        throw new ATTSrvException(ResX.Ids_Ex_line_OutOfServiceObj(m_caps.Name, Details));
    }

    return(null);
  }

  return(SE);
}

// -----------------------

public LineConnection  CreateLC(VirtualLineProxy a_vline)
{
lock (m_listLCs.SyncRoot)
{
  // Get-or-create under the lock, so concurrent calls for the same virtual line share one
  // connection.
  LineConnection  LC = (LineConnection)m_listLCs[a_vline];
  if (LC == null)
  {
    LC = new LineConnection(a_vline, this);
    m_listLCs.Add(a_vline, LC);
  }

  return(LC);
}
}

// -----------------------

public void  RemoveLC(VirtualLineProxy a_vline)
{
lock (m_listLCs.SyncRoot)
{
  if (m_listLCs.Contains(a_vline))
    m_listLCs.Remove(a_vline);

  // After removal a user account update is queued. If the line is open and no connection remains
  // open, a close is queued with reason NoError, which DelayLineClose allows to be delayed.
  m_phoneCmdProxy.Job_UserAccountUpdate(this, null, true, false);

  if (this.IsOpen && !AnyOpenLC())
    DoJobLineClose(enumServiceChangeReason.NoError, true);
}
}

// -----------------------

public ArrayList  AllLCs
{
  get
  {
    // A copy is returned so callers can iterate without holding the lock.
    lock (m_listLCs.SyncRoot)
      return(new ArrayList(m_listLCs.Values));
  }
}

// -----------------------

public ArrayList  FindLCs(ATGuid a_guidVirtualLine)
{
  ArrayList  Result = new ArrayList();

lock (m_listLCs.SyncRoot)
{
  foreach (LineConnection LC in m_listLCs.Values)
    if (LC.VirtualLine.Guid == a_guidVirtualLine)
      Result.Add(LC);
}

  return(Result);
}

// -----------------------

public bool  HasSystemLine(bool a_systemLineOnly)
{
  bool  Result = false;

lock (m_listLCs.SyncRoot)
{
  // With a_systemLineOnly false, the result is true if any connection is a lightweight system
  // line. With true, the result is true only when at least one connection exists and all of them
  // are system lines; the first other line yields false. No connections always gives false.
  foreach (LineConnection LC in m_listLCs.Values)
    if (LC.VirtualLine.VirtualLineType == enumVirtualLineType.LightweightSystemLine)
    {
      Result = true;
      if (a_systemLineOnly)
        continue;
      break;
    }
    else
    if (a_systemLineOnly)
    {
      Result = false;
      break;
    }
}

  return(Result);
}

// -----------------------

public List<LineConnection>  FindStaticUserLines(ATGuid? a_guidUser = null, List<LineConnection> a_appendToList = null, bool a_forceOneUser = false)
{
  // Static user lines are User-type virtual lines with ParentUser set, optionally filtered by
  // parent user. When an append list is given, it is itself returned, and connections already in
  // it are skipped.
  List<LineConnection>  Result = a_appendToList != null ? a_appendToList : new List<LineConnection>();

lock (m_listLCs.SyncRoot)
{
  foreach (LineConnection LC in m_listLCs.Values)
    if (LC.VirtualLine.VirtualLineType == enumVirtualLineType.User && LC.VirtualLine.ParentUser)
      if (a_guidUser == null || LC.VirtualLine.ParentGuid == a_guidUser.Value)
        if (a_appendToList == null || !a_appendToList.Contains(LC))
        {
          // Result.Count includes entries already in an append list. With a_forceOneUser and a
          // user guid, a second match, or any match when the append list is non-empty, returns
          // null.
          if (a_guidUser != null && a_forceOneUser && Result.Count > 0)   // cast not to return more than 1 user object
            return(null);
          Result.Add(LC);
        }
}

  return(Result);
}

// ******

private bool  DoJobLineOpen(LineConnection a_LC, bool a_bForceReopen)
{
  Job  J  = new Job_LineOpen(Guid, a_LC, a_bForceReopen);

  // The job carries this proxy in Data; the return value says whether the queue accepted it.
  J.Data = this;

  return(JobQueue.Instance.AddJob(J));
}

// -----------------------

private bool  DoJobLineUpdate()
{
  Job  J  = new Job_LineUpdate(Guid);

  J.Data = this;

  return(JobQueue.Instance.AddJob(J));
}

// -----------------------

private bool  DoJobLineClose(enumServiceChangeReason a_nReason, bool a_bEnableDelay)
{
  // A delay is used only when requested and the reason allows it, so ComLinkDown and PBXDown close
  // at once. Example: NoError with a delay requested waits LineCloseDelayTime.
  a_bEnableDelay  = a_bEnableDelay && DelayLineClose(a_nReason);

  Job  J  = new Job_LineClose(Guid, a_nReason, a_bEnableDelay);
      
  J.Data = this;

  if (a_bEnableDelay)
    J.SetDelay(Convert.ToInt32(ConfigServices.LineCloseDelayTime.TotalMilliseconds));

  return(JobQueue.Instance.AddJob(J));
}

// *********************

public void  Job_LineOpen(LineConnection a_LC, bool a_bForceReopen, bool a_bForceQueue)
{
  // Off the job thread, or when forced, the open is only queued; a queue refusal is logged and
  // thrown.
  if (a_bForceQueue || !JobQueue.Instance.IsJobThread())
  {
    if (DoJobLineOpen(a_LC, a_bForceReopen))
      return;

    Log.Module.Fail(LogContext("Job_LineOpen"), "line open failed");
    throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.LineProxy.Job_LineOpen")); 
  }

  // An already open line that is not being forced just replays its current snapshot to the
  // requesting connection.
  if (this.IsOpen && a_LC != null && !a_bForceReopen)
  {
    PhoneSnapShotEvent  SS = a_LC.GetActiveSnapShot(true);

    if (SS != null)
      a_LC.FireOnPhoneSnapShot(SS);

    return;
  }

  // Calls, recent calls, the cached snapshot and the error state are all cleared before opening,
  // so the next ActiveSnapShot read starts from the placeholder.
  CallInfo.Release(m_listCalls.ValuesDeepCopy);
  m_listCalls.Clear();

  m_listRecentCalls.Clear();

  lock (m_muxActiveSnapShot)
    m_activeSnapShot = null;

  ResetLastError();
  ResetLastErrorOutOfService();

  // OpenCalled is set only for an enabled line, while Open is set either way.
  if (m_caps.Enabled)
    AddStateFlags(LineStateFlags.OpenCalled);

  AddStateFlags(LineStateFlags.Open);

  if (m_caps.Enabled)
  {
    m_phoneCmdProxy.Job2_PhoneCmdLineOpen(this, true,  0, JobQueue.Instance.ActiveJob);
  }
  else
  {
    // A disabled line is not opened on the PBX. It records an out-of-service error with reason
    // PBXDown and pushes the resulting snapshot to the connection.
    SetLastError(enumTelErrors.NoError, ResX.Ids_Ex_line_OutOfService(m_caps.Name, ResX.Ids_PBXLineState_Disabled), enumServiceChangeReason.PBXDown
      , LineStateFlags.LastErrorOther
    );

    if (a_LC != null)
    {
      var  SS  = a_LC.GetActiveSnapShot(true);
      if (SS != null)
        a_LC.FireOnPhoneSnapShot(SS);
    }
  }

  // m_time records when this open was last processed.
  m_time = DateTime.Now;
}

// -----------------------

public void  Job_LineUpdate()
{
  if (!JobQueue.Instance.IsJobThread())
  {
    if (!DoJobLineUpdate())
      Log.Module.Fail(LogContext("Job_LineUpdate"), "line update failed");
    return;
  }
  ATTPBXLineObjectSerial  LineCaps_Old  = m_caps;
  ATTPBXLineObjectSerial  LineCaps_New  = TelephonyConfigManager.Instance.PBXLineManager.ACSys_Get(Guid);

  bool                    ClosePending  = false;
  bool                    NameChange    = false;
  bool                    DialChange    = false;

  // Missing config means the line was deleted. Empty-guid caps and cleared names force the close
  // path, which detects the empty guid below.
  if (LineCaps_New == null)
  {
    m_caps             = new ATTPBXLineObjectSerial(ATGuid.EmptyGuid(), DateTime.Now, "");
    m_debugObjectName  = "";
    m_LogContextFmt    = string.Format("CALBEREL.Atlas.Telephony.LineProxy[{0}].", m_debugObjectID) + "{0}";
    m_guidStr          = "";
    ClosePending       = true;
  }
  else
  {
    m_caps            = LineCaps_New;

    Log.Module.Assert(LineCaps_Old.Guid == m_caps.Guid, LogContext("Job_LineUpdate"));

    // A name or dial parameter change alone only refreshes the PBX caps. The address, PBX,
    // var-config and Enabled changes below force a full close and reopen, which takes precedence.
    if (LineCaps_Old.Name != m_caps.Name)
    {
      NameChange        = true;
    }

    if (LineCaps_Old.DialParamGuid != m_caps.DialParamGuid)
    {
      NameChange = true;
      DialChange = true;
    }

    if (   LineCaps_Old.LineAddress             != m_caps.LineAddress
       ||  LineCaps_Old.PBXGuid                 != m_caps.PBXGuid
       || (LineCaps_Old.PBXLineVarConfigGuid    != m_caps.PBXLineVarConfigGuid)
       ||  LineCaps_Old.Enabled                 != m_caps.Enabled
       || !LineCaps_Old.VarConfig.VarConfigEquals(m_caps.VarConfig, true)
       )
    {
      ClosePending = true;
    }

    // settings changed to disabled --> enabled
    if (!LineCaps_Old.Enabled && m_caps.Enabled)
      AddStateFlags(LineStateFlags.ReopenConfig);

  } // if (Caps_New)


  if (ClosePending)
  {
    // clear lookup table now; name/ACSys names might have changed
    {
      // Clearing m_lineAddressHash makes the next LineAddressHash read recompute it. If the hash
      // changed, connections flagged for lookup are re-registered under the new hash, and the old
      // one is passed for replacement.
      string LineAddrHash_Old = LineAddressHash;  // clear cached hash (lineAddress might have been modified)
      m_lineAddressHash = "";
      string LineAddrHash_New = LineAddressHash;  // compute new hash
      if (LineAddrHash_Old != LineAddrHash_New)
      {
        foreach (var line in AllLCs)
        {
          var vline = (VirtualLineProxy)(line as LineConnection).VirtualLine;
          if (vline.UpdateLineAddressLookupTable == true)
          {
            m_phoneCmdProxy.Root.LineAddressLookup.Add(LineAddrHash_New, vline, this.Caps,LineAddrHash_Old);
          }
        }
      }
    }

    // Open and service state flags are cleared before closing, so the state no longer reports an
    // open line.
    RemoveStateFlags(
        LineStateFlags.OpenCalled
      | LineStateFlags.OpenSuccess
      | LineStateFlags.OpenInService
      | LineStateFlags.CallControlOutOfService
      | LineStateFlags.PhoneOutOfService
      | LineStateFlags.PhoneInService
      );

    // A deleted line frees the license held under the old guid, closes with Remove and stops.
    ATGuid  LineGuid  = m_caps.Guid;

    // line deleted?
    if (LineGuid.IsEmptyGuid)
    {
      LicenseManager.Instance.FreeLicense(null, LineCaps_Old.Guid, true);
      InternalClose(enumTelErrors.NoError, "", enumServiceChangeReason.PBXDown, LineCloseReason.Remove, true, false);
      return;
    }

    ArrayList  AllLC = AllLCs;

    // A disabled line frees its license and closes with the Disabled text. An enabled line closes
    // without freeing its license, so it can reopen.
    if (m_caps.Enabled == false)
    {
      LicenseManager.Instance.FreeLicense(null, Guid, true);
      InternalClose(enumTelErrors.NoError, ResX.Ids_PBXLineState_Disabled, enumServiceChangeReason.PBXDown, LineCloseReason.Close, false, true);
    }
    else
    {
      InternalClose(enumTelErrors.NoError, "", enumServiceChangeReason.PBXDown, LineCloseReason.Close, false, true);
    }

    // On a PBX change the line leaves its old proxy and joins the new one. If no proxy exists for
    // the new PBX, the line ID becomes -1.
    if (LineCaps_Old.PBXGuid != m_caps.PBXGuid)
    {
      m_phoneCmdProxy.RemoveLine(this);

      var PCProxy = (PhoneCmdProxy)m_phoneCmdProxy.Root.PhoneCmdProxys[m_caps.PBXGuid];
      if (PCProxy == null)
        m_nLineID = -1;
      else
      {
        m_phoneCmdProxy = (PhoneCmdProxy)PCProxy;
        m_nLineID       = m_phoneCmdProxy.AddLine(this);
      }
    }

    // AllLC was captured before the close. After a PBX move, connections missing from m_listLCs
    // are re-added, and every connection is then notified of the change.
    foreach (LineConnection LC in AllLC)
    {
      // Rebind al Line Connection
      if (LineCaps_Old.PBXGuid != m_caps.PBXGuid)
      {
        lock (m_listLCs.SyncRoot)
          if (!m_listLCs.Contains(LC.VirtualLine))
            m_listLCs.Add(LC.VirtualLine, LC);
      }

      LC.FireOnPBXLineChange(enumServiceChangeReason.PBXDown, true);
    }

    // A forced reopen is queued only for an enabled line whose EnableAutoClose returns false.
    if (m_caps.Enabled && !EnableAutoClose())
      DoJobLineOpen(null, true);
  }
  else
  if (NameChange)
  {
    // -- New JTAPI Line Open (new Cno) --
    m_phoneCmdProxy.UpdatePBXLineCaps(this, DialChange);
  }
}

// -----------------------

private bool  DelayLineClose(enumServiceChangeReason a_nReason)  
{
  if (a_nReason == enumServiceChangeReason.ComLinkDown || a_nReason == enumServiceChangeReason.PBXDown)
    return(false);

  return(true);
}

// -----------------------

private bool  AnyOpenLC()
{
lock (m_listLCs.SyncRoot)
{
  foreach (LineConnection LC in m_listLCs.Values)
    if (LC.IsOpen)
      return(true);
}

  return(false);
}

// -----------------------

public void  Job_LineClose(enumServiceChangeReason a_nReason, bool a_bEnableDelay, bool a_bRemove)
{
  // Off the job thread, or when the close may be delayed, it is only queued; a queue refusal is
  // logged, not thrown.
  if (!JobQueue.Instance.IsJobThread() || (a_bEnableDelay && DelayLineClose(a_nReason)))
  {
    if (DoJobLineClose(a_nReason, a_bEnableDelay))
      return;

    Log.Module.Fail(LogContext("Job_LineClose"), "line close failed");
    return;
  }

  // A line that is not open is only removed when requested, and its license is freed.
  if (!this.IsOpen)
  {
    if (a_bRemove)
      InternalClose(enumTelErrors.NoError, null, enumServiceChangeReason.PBXDown, LineCloseReason.Remove, false, false);
    LicenseManager.Instance.FreeLicense(null, Guid, false);
    return;
  }

  // A NoError, non-remove close comes from releasing virtual lines. It is dropped if a connection
  // is open again or auto close is off.
  if (a_nReason == enumServiceChangeReason.NoError && !a_bRemove)  // Virtual line 
  {
    if (AnyOpenLC())
      return;
    if (!EnableAutoClose())
      return;
  }

  InternalClose(enumTelErrors.NoError, null, a_nReason, a_bRemove ? LineCloseReason.Remove : LineCloseReason.Close, true, false);
  LicenseManager.Instance.FreeLicense(null, Guid, false);
}

}

// ****** ****** ****** ******

} // CALBEREL.Atlas.Telephony
