/*
 * Manages the lines of one PBX connection through an IPhoneCmd3 interface. Line objects are kept
 * by guid in m_lines, and each guid gets a numeric line ID from its position in m_listLineIDs.
 * m_listLines maps those IDs back to the line that currently holds the slot. The Job2_ methods for
 * opening, closing and reopening do their work only on the job-queue thread; from any other thread
 * they queue a job and return. On the job thread they read the line state, build option strings,
 * configure the line slot through OpenLine or CloseLine, and call Start on the interface.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Telephony;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.PBX;
using CALBEREL.Atlas.Telephony.PBX.MXP;

namespace CALBEREL.Atlas.Telephony
{
  public partial class PhoneCmdProxy : IDebugObject
  {
    public void Job2_PhoneCmdLineOpen(LineProxy a_line, bool a_bForceReopen, int a_millisecondsDelay, Job a_parent = null)
    {
      // Work is done here only on the job thread with no delay. Otherwise the request is queued as
      // a job carrying the same line, reopen flag and parent.
      if (!m_jobQueue.IsJobThread() || a_millisecondsDelay > 0)
      {
        var job = new Job2_PhoneCmdLineOpen(a_line, a_bForceReopen, a_parent);
        if (a_millisecondsDelay > 0) job.SetDelay(a_millisecondsDelay);
        // If the queue refuses the job, the line is reported out of service. The reason is
        // DisabledByConfig when the PBX caps are disabled, and LinesAbort otherwise.
        if (!m_jobQueue.AddJob(job))
        {
          if (!m_caps.Enabled)
            a_line.FireOnOutOfService(m_lastErrorText, enumServiceChangeReason.ATTSrvEx_DisabledByConfig);
          else
            a_line.FireOnOutOfService(ResX.Ids_Ex_ThreadAbort, enumServiceChangeReason.ATTSrvEx_LinesAbort);
        }
        return;
      }

      bool isOpen;

      // A line that is not open is left untouched, and no state flags change.
      if (!a_line.IsOpen)
        return;

      // ReopenNormal is set before the checks below, so it stays set even when the method returns
      // early.
      a_line.AddStateFlags(LineStateFlags.ReopenNormal);

      IPhoneCmd3 ipc;
      // m_iPhoneCmd is copied into a local once, so every later call in this run uses the same
      // instance.
      if ((ipc = m_iPhoneCmd) == null || !IsInService)
      {
        if (!m_caps.Enabled)
          a_line.FireOnOutOfService(m_lastErrorText, enumServiceChangeReason.ATTSrvEx_DisabledByConfig);
        else
          a_line.FireOnOutOfService(m_lastErrorText, enumServiceChangeReason.ATTSrvEx_LinesAbort);
        return;
      }

      // If the slot at this line's ID holds a different line, the ID now belongs to that other
      // line, and this one is reported out of service with LineIDSwitch. An empty slot, a slot
      // holding this same line, or an ID beyond the list all pass.
      if (m_listLines.Count > a_line.LineID)
      {
        LineProxy line;
        if ((line = (LineProxy) m_listLines[a_line.LineID]) != null && line != a_line)
        {
          if (Log.PBXControl.IsDebugEnabled) Log.PBXControl.LOG_DEBUG(enumATTLogEvent.ATT_TraceWarning, LogContext(nameof(Job2_PhoneCmdLineOpen)), "line '{0}' found at index {1} for line '{2}'", line.TraceName, a_line.LineID, a_line.TraceName);
          a_line.FireOnOutOfService("", enumServiceChangeReason.ATTSrvEx_LineIDSwitch);
          return;
        }
      }

      // isOpen is true when either the LS_OPEN or the LS_INSERVICE bit is set, and only when the
      // interface has an entry for this ID. If reading the state throws, isOpen stays false and
      // the line is treated as closed, so it gets a full open.
      isOpen = false;
      try
      {
        if (ipc.Lines.Count > a_line.LineID) isOpen = (ipc.LineState[a_line.LineID] & (LINE_STATE.LS_OPEN | LINE_STATE.LS_INSERVICE)) != 0;
        Log.PBXControl.LOG_DEBUGHIGH($"{LogContext(nameof(Job2_PhoneCmdLineOpen))}", "getting state for line '{0}' succeeded: bIsOpen={1}, bIsInService={2}, state={3}", a_line.TraceName, isOpen, a_line.IsInService, a_line.StateFlags);
      }
      catch (Exception ex)
      {
        if (Log.PBXControl.IsDebugEnabled) Log.PBXControl.LOG_DEBUGHIGH(enumATTLogEvent.ATT_TraceWarning, LogContext(nameof(Job2_PhoneCmdLineOpen)), "getting state for line '{0}' failed: {1}", a_line.TraceName, ex);
      }

      // There are three cases. If the line is open, the reopen is forced and the PBX is MXP, only
      // the MXP line reopens and the flag clearing at the end is skipped. If the line is not open,
      // or the reopen is forced, a full open runs. If the line is open and the reopen is not
      // forced, only the final flag clearing runs.
      if (isOpen & a_bForceReopen && Caps.PBXType == ATTPBXType.ConferenceServerMXP)
      {
        a_line.AddStateFlags(LineStateFlags.PhoneEventsEnabled);
        (m_pbxMXP.Lines[a_line.LineID] as MXPLine)?.MXPReopen(EnRegisterRequestReason.LineOpen);
        return;
      }
      else if (!isOpen | a_bForceReopen)
      {
        // iMode comes from the line's PBXLineControl value. Its default is taken from the line var
        // config found by guid, or 0 if none is found. Bit 1 adds AsyncOpen and bit 2 adds
        // AsyncClose, so a value of 3 sets both.
        var iMode = 0;
        var linecfg = m_caps.FindPBXLineVarConfig(a_line.Caps.PBXLineVarConfigGuid);
        if (linecfg == null)
        {
          iMode = a_line.Caps.GetVarConfigInt("PBXLineControl", 0);
        }
        else
        {
          iMode = a_line.Caps.GetVarConfigInt("PBXLineControl", linecfg.GetVarConfigInt("PBXLineControl", 0));
        }

        var dtTimer = DateTime.Now;

        // Job2_LineReopen sorts lines by this tick value and skips lines reopened within
        // LineReopenMinTime.
        a_line.LastReopenTicks = Services.TickCount;

        string strOptions;

        // A line that is still open is stopped first, through a StopLineID option string passed to
        // Start.
        if (isOpen)
        {
          strOptions = "";
          ATTCltRoot.AddOptionInt(ref strOptions, "StopLineID", a_line.LineID);
          ATTCltRoot.AddOptionBool(ref strOptions, "AutoStart", false);
          ATTCltRoot.AddOptionBool(ref strOptions, "AutoLineOpen", true);
          if ((iMode & 2) != 0) ATTCltRoot.AddOptionBool(ref strOptions, "AsyncClose", true);
          ipc.Start(strOptions);
        }

        try
        {
          // The slot's string stream is reset only if the slot exists. A failure here is logged
          // and does not stop the open.
          if (ipc.Lines.Count > a_line.LineID)
            ipc.Lines.set_StringStream(a_line.LineID, null);
        }
        catch (Exception ex)
        {
          if (Log.PBXControl.IsDebugEnabled) Log.PBXControl.LOG_DEBUGHIGH(enumATTLogEvent.ATT_TraceWarning, LogContext(nameof(Job2_PhoneCmdLineOpen)), "reset of line '{0}' failed: {1}", a_line.TraceName, ex);
        }

        strOptions = "";
        ATTCltRoot.AddOptionInt(ref strOptions, "StartLineID", a_line.LineID);
        ATTCltRoot.AddOptionBool(ref strOptions, "AutoStart", false);
        ATTCltRoot.AddOptionBool(ref strOptions, "AutoLineOpen", true);
        if ((iMode & 1) != 0) ATTCltRoot.AddOptionBool(ref strOptions, "AsyncOpen", true);
        if (a_bForceReopen) ATTCltRoot.AddOptionBool(ref strOptions, "AutoLineReopen", true);
        var dtCluseClose = DateTime.Now;
        // OpenLine throws when the interface is not started or when the line info cannot be found.
        // That exception leaves this method, so the flags at the end are not cleared.
        OpenLine(a_line);
        a_line.AddStateFlags(LineStateFlags.PhoneEventsEnabled);
        var dtConfig = DateTime.Now;
        ipc.Start(strOptions);
        a_line.PostLineOpen();
        var dtOpen = DateTime.Now;

        // dtClose covers the stop and the reset, dtConfig covers OpenLine, and dtOpen covers Start
        // and PostLineOpen. A total above six seconds, measured from dtTimer, is logged as a
        // warning; anything shorter is logged only at debug level.
        if (dtOpen - dtTimer > TimeSpan.FromSeconds(6))
          Log.PBXControl.LOG_WARNING(enumATTLogEvent.ATT_TraceImportant, LogContext(nameof(Job2_PhoneCmdLineOpen)), "open of line '{0}' succeeded: bIsOpen={1}, dtJob={2}, dtClose={3}, dtConfig={4}, dtOpen={5}", a_line.TraceName, isOpen, Services.FormatTimeSpanShort(dtOpen - a_line.OpenTime), Services.FormatTimeSpanShort(dtCluseClose - dtTimer), Services.FormatTimeSpanShort(dtConfig - dtCluseClose), Services.FormatTimeSpanShort(dtOpen - dtConfig));
        else if (Log.PBXControl.IsDebugEnabled)
          Log.PBXControl.LOG_DEBUG(LogContext(nameof(Job2_PhoneCmdLineOpen)), "open of line '{0}' succeeded: bIsOpen={1}, dtJob={2}, dtClose={3}, dtConfig={4}, dtOpen={5}", a_line.TraceName, isOpen, Services.FormatTimeSpanShort(dtOpen - a_line.OpenTime), Services.FormatTimeSpanShort(dtCluseClose - dtTimer), Services.FormatTimeSpanShort(dtConfig - dtCluseClose), Services.FormatTimeSpanShort(dtOpen - dtConfig));
      }
 
      a_line.RemoveStateFlags(LineStateFlags.ReopenError | LineStateFlags.ReopenConfig);
    }





  
    /// <summary>
    /// Pending open jobs for this line guid are cancelled before the close is queued. Without this,
    /// a queued open could run after the close.
    /// </summary>
    public void Job2_PhoneCmdLineClose(LineProxy a_line, int a_nLineID)
    {
      m_jobQueue.CancelJobs(Job2ID.PhoneCmdLineOpen, a_line.Guid);
      if (!m_jobQueue.IsJobThread())
      {
        m_jobQueue.AddJob(new Job2_PhoneCmdLineClose(a_line, a_nLineID));
        return;
      }

      IPhoneCmd3 ipc;
      if ((ipc = m_iPhoneCmd) == null) return;

      // The method returns when the ID has no slot in m_listLines or the slot holds another line.
      // An empty slot still goes on to the close.
      if (m_listLines.Count <= a_nLineID) return;
      LineProxy line;
      if ((line = (LineProxy) m_listLines[a_nLineID]) != null && line != a_line) return;

      bool isOpen = false;
      // If reading the state fails, the line is treated as not open and no stop is sent.
      try { isOpen = (ipc.LineState[a_nLineID] & (LINE_STATE.LS_OPEN | LINE_STATE.LS_INSERVICE)) != 0; }
      catch { }

      if (isOpen)
      {
        var strOptions = "";
        ATTCltRoot.AddOptionInt(ref strOptions, "StopLineID", a_nLineID);
        ATTCltRoot.AddOptionBool(ref strOptions, "AutoStart", false);
        ATTCltRoot.AddOptionBool(ref strOptions, "AutoLineOpen", true);
        // Errors from the stop are ignored, so CloseLine runs whether or not the stop worked.
        try { ipc.Start(strOptions); }
        catch { }
      }

      CloseLine(a_nLineID);
    }

    public LineProxy FindLine(ATGuid a_guidPBXLine)
    {
      // This is a lookup in m_lines by line guid, cast to LineProxy.
      return (LineProxy) m_lines[a_guidPBXLine];
    }

    public ArrayList ActiveLines
    {
      get { return m_lines.ValuesDeepCopy; }
    }

    public IEnumerable<LineProxy> ActiveLines2
    {
      // This is the same data as ActiveLines, cast with LINQ Cast, which throws on any element
      // that is not a LineProxy.
      get { return m_lines.ValuesDeepCopy.Cast<LineProxy>(); }
    }

    /// <summary>
    /// This returns true when the ID is not negative and the interface's Lines collection has more
    /// entries than the ID. It does not read LineState, and any exception gives false.
    /// </summary>
    public bool IsLineOpen(int a_lineID)
    {
      if (a_lineID < 0) return false;
      try
      {
        if (m_iPhoneCmd is null) return false;
        var lines = m_iPhoneCmd.Lines;
        if (lines != null)
          return lines.Count > a_lineID;
      }
      catch { }

      return false;
    }

    public void Job2_LineReopen(bool a_bForceReopen, bool a_bCloseOnError, bool a_bFirePBXLineChange, LineStateFlags a_reopenMask, LineStateFlags a_reopenMaskSkip)
    {
      if (!m_jobQueue.IsJobThread())
      {
        m_jobQueue.AddJob(new Job2_LineReopen(a_bForceReopen, a_bCloseOnError, a_bFirePBXLineChange, a_reopenMask, a_reopenMaskSkip));
        return;
      }

      // The whole pass is skipped while a start or stop job is queued.
      if (m_jobQueue.HasJobs(Job2ID.PhoneCmdStart) || m_jobQueue.HasJobs(Job2ID.PhoneCmdStop)) return;

      // Lines are filtered on a clone, so m_lines itself is not changed by
      // RemoveAlleLinesWithPendingOpenClose.
      var listLines = m_lines.Clone();
      m_jobQueue.RemoveAlleLinesWithPendingOpenClose(listLines);

      var listLinesValues = listLines.ValuesDeepCopy;
      listLinesValues.Sort(new LineProxy.CompareLastReopenTicks());
      int iErrorCount = 0;
      // With LineReopenMinTime at 30 s, LastReopenTicks at 1000 and TickCount at 20000, the check
      // 1000 + 30000 > 20000 holds, so that line is skipped. A line whose LastReopenTicks is 0 is
      // never skipped by this check.
      var dtLimitFinish = DateTime.Now.Add(ConfigServices.LineReopenMaxTime);
      long lngReopenMinMS = (long) ConfigServices.LineReopenMinTime.TotalMilliseconds;
      int iCntStepSum = 0;
      foreach (LineProxy line in listLinesValues)
      {
        if (line == null) continue;
        if (line.LastReopenTicks > 0 && line.LastReopenTicks + lngReopenMinMS > Services.TickCount) continue;
        if (Log.PBXControl.IsDebugEnabled) Log.PBXControl.LOG_DEBUG($"{LogContext(nameof(Job2_LineReopen))}", "reopen of line '{0}' starting: open={1}, skip={2}, reopen={3}, valid={4}, flags={5}", line.TraceName, line.IsOpen, line.HasStateFlags(a_reopenMaskSkip), line.HasStateFlags(a_reopenMask), m_listLines.Contains(line), line.StateFlags);
        if (!line.Caps.Enabled || line.HasStateFlags(a_reopenMaskSkip)) continue;
        if (line.IsOpen && line.HasStateFlags(a_reopenMask))
        {
          try
          {
            if (DateTime.Now > dtLimitFinish)
            {
              if (Log.PBXControl.IsDebugEnabled) Log.PBXControl.LOG_DEBUG($"{LogContext(nameof(Job2_LineReopen))}", "abort after timeout, ticks={0}", ConfigServices.LineReopenMaxTime.TotalMilliseconds);
              return;
            }
            // Only lines that reach the reopen branch count toward the limit. With
            // LineReopenMaxCount at 5, the sixth such line makes the method return. Both this
            // return and the timeout return skip the MXP step after the loop.
            if (++iCntStepSum > ConfigServices.LineReopenMaxCount)
            {
              if (Log.PBXControl.IsDebugEnabled) Log.PBXControl.LOG_DEBUG($"{LogContext(nameof(Job2_LineReopen))}", "abort after limit maxcount={0}", ConfigServices.LineReopenMaxCount);
              return;
            }
            // The tick value is stamped here only when the mask includes ReopenNormal.
            if ((a_reopenMask & LineStateFlags.ReopenNormal) != 0) line.LastReopenTicks = Services.TickCount;
            // A line flagged ReopenConfig is always reopened with force, whatever a_bForceReopen
            // says.
            if (line.HasStateFlags(LineStateFlags.ReopenConfig))
            {
              Job2_PhoneCmdLineOpen(line, true);
            }
            else
            {
              Job2_PhoneCmdLineOpen(line, a_bForceReopen);
            }
            if (Log.PBXControl.IsDebugEnabled) Log.PBXControl.LOG_DEBUG($"{LogContext(nameof(Job2_LineReopen))}", "open of line '{0}' succeeded", line.TraceName);
          }
          catch (Exception e)
          {
            if (Log.PBXControl.IsDebugEnabled) Log.PBXControl.LOG_DEBUG($"{LogContext(nameof(Job2_LineReopen))}", "open of line '{0}' failed: {1}", line.TraceName, e);
            // With a_bCloseOnError, the reopen flags are dropped and the line is closed with
            // PBXReset. Otherwise the line is only reported out of service with PBXFailure.
            if (a_bCloseOnError)
            {
              line.RemoveStateFlags(LineStateFlags.ReopenMask);
              line.FireOnLineClose(e, enumServiceChangeReason.ATTSrvEx_PBXReset);
            }
            else
            {
              iErrorCount++;
              line.FireOnOutOfService(e.Message, enumServiceChangeReason.ATTSrvEx_PBXFailure, true);
            }
          }
        }
        else if (a_bFirePBXLineChange && !line.IsOpen)
        {
          try
          {
            // Lines that are not open are sent a PBX change event only when the caller asks for
            // it. Errors from the event are ignored.
            line.FireOnPBXLineChange(enumServiceChangeReason.ATTSrvEx_LineIDSwitch);
            if (Log.PBXControl.IsDebugEnabled) Log.PBXControl.LOG_DEBUG($"{LogContext(nameof(Job2_LineReopen))}", "fired pbx-change event to line '{0}'", line.TraceName);
          }
          catch { }
        }
      }

      // This step is reached only when the loop finishes without an early return.
      if (GetFlagAfterFirstLineReopenAll(true) && m_pbxMXP != null)
      {
        m_pbxMXP.MXPEnableClientConnections = true;
      }
    }

    public LineConnection CreateLC(VirtualLineProxy a_vline, ATTPBXLineObjectSerial a_caps)
    {
      // Caps that belong to another PBX guid are rejected.
      if (a_caps.PBXGuid != Guid)
        throw new ATTSrvException();

      LineConnection cltLine = null;
      LineProxy line = null;

      // The lookup and the create happen under one lock, so two calls with the same guid share one
      // LineProxy and one line ID.
      lock (m_lines.SyncRoot)
      {
        line = (LineProxy) m_lines[a_caps.Guid];
        if (line == null)
        {
          line = new LineProxy(this, a_caps, CreateLineID(a_caps.Guid));
          m_lines.Add(a_caps.Guid, line);
        }
        cltLine = line.CreateLC(a_vline);
      }

      // The account update and the conference registration run on every call, even when the line
      // already existed.
      Job_UserAccountUpdate(line, cltLine, true);
      m_root.AddConferenceLine(line);
      return cltLine;
    }

    public int AddLine(LineProxy a_line)
    {
      int nLineID = 0;
      bool recalcAccounts = false;
      lock (m_lines.SyncRoot)
      {
        LineProxy old = (LineProxy) m_lines[a_line.Caps.Guid];

        // If a different object is already stored under the same guid, the call fails and throws.
        // If the same object is already stored, only its ID is returned, without an account
        // update.
        if ((old != null) && (old != a_line))
        {
          Log.PBXControl.Fail(LogContext(nameof(AddLine)), "invalid function call");
          throw new ATTSrvException();
        }
        else if (old == null)
        {
          Log.PBXControl.WriteLine(LogContext(nameof(AddLine)), "adding line: {0}", a_line.TraceName);
          m_lines.Add(a_line.Caps.Guid, a_line);
          recalcAccounts = true;
        }

        nLineID = CreateLineID(a_line.Caps.Guid);
      }

      if (recalcAccounts)
      {
        Job_UserAccountUpdate(a_line, null);
        m_root.AddConferenceLine(a_line);
      }

      return nLineID;
    }




    /// <summary>
    /// A line ID is the index of the guid in m_listLineIDs, and new guids are appended. The first
    /// guid gets 0 and the next new one gets 1. Neither this method nor RemoveLine removes entries,
    /// so a line added again keeps its ID.
    /// </summary>
    private int CreateLineID(ATGuid a_guidPBXLine)
    {
      lock (m_listLineIDs.SyncRoot)
      {
        int iLineID;

        if (m_listLineIDs.Contains(a_guidPBXLine))
        {
          iLineID = m_listLineIDs.IndexOf(a_guidPBXLine);
        }
        else
        {
          iLineID = m_listLineIDs.Count;
          m_listLineIDs.Add(a_guidPBXLine);
        }

        return iLineID;
      }
    }

    public void RemoveLine(LineProxy a_line)
    {
      int line_id = -1;

      lock (m_lines.SyncRoot)
      {
        // The ID is read under the m_lines lock. The m_listLines slot is cleared only if it still
        // holds this line, so a slot already taken by another line is kept.
        if (m_lines.Contains(a_line.Guid))
        {
          Log.PBXControl.WriteLine(LogContext(nameof(RemoveLine)), "removing line: {0}", a_line.TraceName);
          m_lines.Remove(a_line.Guid);
        }

        if (m_listLineIDs.Contains(a_line.Guid))
          line_id = m_listLineIDs.IndexOf(a_line.Guid);
      }

      if (line_id != -1 && m_listLines.Count > line_id)
      {
        try
        {
          if (a_line == (LineProxy) m_listLines[line_id]) m_listLines[line_id] = null;
        }
        catch
        { }
      }

      // The account update and the conference removal run even if the line was not in m_lines.
      Job_UserAccountUpdate(a_line, null);
      m_root.RemoveConferenceLine(a_line);
    }

    public List<LineConnection> FindStaticUserLines(ATGuid? a_guidUser = null, List<LineConnection> a_appendToList = null, bool a_forceOneUser = false)
    {
      var listLines = a_appendToList ?? new List<LineConnection>();
      lock (m_lines.SyncRoot)
      {
        // With a user guid, only that user's virtual lines of type ATT_LineUser with ParentUser
        // set are used, each through its PrimaryLine. Without a user guid, every line is searched.
        if (a_guidUser != null)
        {
          var listGuidVLines = TelephonyConfigManager.Instance.VirtualLineManager.ACSys_FindLinesByParent(a_guidUser.Value);
          foreach (var guidVLine in listGuidVLines)
          {
            var vline = (VirtualLineProxy) m_root.VirtualLineProxys[guidVLine];
            if (vline != null && vline.VirtualLineType == enumVirtualLineType.ATT_LineUser)
            {
              if (vline.ParentUser)
              {
                var line = (LineProxy) m_lines[vline.PrimaryLine];
                if (line != null)
                  if (line.FindStaticUserLines(a_guidUser, listLines, a_forceOneUser) == null) return null;
              }
            }
          }
        }
        else
        {
          foreach (LineProxy line in m_lines.Values)
          {
            if (line != null)
              if (line.FindStaticUserLines(a_guidUser, listLines, a_forceOneUser) == null) return null;
          }
        }
      }

      return listLines;
    }

    public void UpdatePBXLineCaps(LineProxy a_line, bool a_updateDialParam = true)
    {
      try
      {
        // Lines without an interface slot are skipped.
        if (!IsLineOpen(a_line.LineID)) return;

        var stream = m_iPhoneCmd.Lines[a_line.LineID];

        if (a_updateDialParam)
        {
          stream["CnoServiceStream"].Value = TelephonyConfigManager.Instance.DialParamManager.GetCnoServiceStream(a_line.FindDialParamGuid());
          if (TelephonyConfigManager.Instance.PBXManager.PBXTypeToPBXSystem(this.m_caps.PBXType) == ATTPBXSystem.Siemens)
          {
            var guidDialPara = a_line.FindDialParamGuid();
            // For Siemens, DeviceIDComp is written only when the line config has no value of its
            // own. An empty computed value resets the field to its default.
            if (!a_line.Caps.VarConfig.ContainsKey("DeviceIDComp"))
            {
              var devicecomp = Prop_DeviceIDComp(guidDialPara);
              if (string.IsNullOrEmpty(devicecomp))
                stream["DeviceIDComp"].Value = stream["DeviceIDComp"].DefaultValue;
              else
                stream["DeviceIDComp"].Value = devicecomp;
            }
          }
        }

        stream["LineNameExternal"].Value = stream["LineNameExternal"].Value;

      }
      catch (Exception ex)
      {
        // Errors are logged, not thrown.
        Log.PBXControl.LOG_ERROR(LogContext(nameof(UpdatePBXLineCaps)), ex);
      }
    }

    public void UpdatePBXLineCaps(bool a_updateDialParam = true)
    {
      // The loop runs over a clone of m_listLines, so changes to the list during updates do not
      // affect it.
      foreach (var l in (ArrayList) m_listLines.Clone())
      {
        var line = (LineProxy) l;
        if (line != null)
          if (line.IsOpen)
            UpdatePBXLineCaps(line, a_updateDialParam && (line.Caps.DialParamGuid.IsEmptyGuid || line.Caps.DialParamGuid != Caps.DialParamGuid));
      }
    }

    /// <summary>
    /// A line found at another index has that slot cleared first, so it occupies one slot at most.
    /// The list is then padded with nulls: with a count of 2 and an ID of 4, three nulls are added
    /// to reach a count of 5.
    /// </summary>
    private void InsertLine(int a_nLineID, LineProxy a_line)
    {
      lock (m_listLines.SyncRoot)
      {
        if (m_listLines.Contains(a_line))
        {
          if (m_listLines.IndexOf(a_line) == a_nLineID) return;
          m_listLines[m_listLines.IndexOf(a_line)] = null;
        }
        while (m_listLines.Count <= a_nLineID) m_listLines.Add(null);
        m_listLines[a_nLineID] = a_line;
      }
    }

    /// <summary>
    /// The result holds the line name, the TAPI mode and the TAPI line info. For a PBX that is not
    /// TAPI, it is the caps name with two nulls.
    /// </summary>
    private Tuple<string, ATTPBXTapiMode?, ATTAdminTAPILineInfo?> FindLineInfo(ATTPBXLineObjectSerial a_caps)
    {
      if (a_caps.PBXGuid != Guid)
        throw new ATTSrvException();

      Tuple<string, ATTPBXTapiMode?, ATTAdminTAPILineInfo?> info = null;

      if (m_caps.PBXType == ATTPBXType.TAPI)
      {
        // An unlisted mode leaves info null and so throws below.
        var tapiMode = (ATTPBXTapiMode) m_caps.GetVarConfigInt("TapiMode", (int) ATTPBXTapiMode.MatchingAddress);
        switch (tapiMode)
        { 
          case ATTPBXTapiMode.MatchingAddress:
          {
            var tapiline = FindTAPILine(TelephonyConfigManager.Instance.PBXLineManager.GetAddressNumber(a_caps));
            if (tapiline != null)
              info = new Tuple<string, ATTPBXTapiMode?, ATTAdminTAPILineInfo?>(tapiline.Value.Name, tapiMode, tapiline);
  
            break;
          }

          case ATTPBXTapiMode.SpecifiedPermanentLineId:
          case ATTPBXTapiMode.MatchingName:
          {
            // The TAPI name falls back to the caps name, both when TAPILineName is missing and
            // when it is empty.
            string tapiname = a_caps.GetVarConfigString("TAPILineName", a_caps.Name);
            var permanentId = tapiMode != ATTPBXTapiMode.MatchingName
              ? a_caps.GetVarConfigString("TAPILinePermanentID")
              : null;

            if (string.IsNullOrEmpty(tapiname)) tapiname = a_caps.Name;

            // A permanent ID that parses as an int gives SpecifiedPermanentLineId with line info.
            // Otherwise the mode becomes MatchingName, even when the configured mode was
            // SpecifiedPermanentLineId.
            if (int.TryParse(permanentId, out var nLineID))
              info = new Tuple<string, ATTPBXTapiMode?, ATTAdminTAPILineInfo?>(tapiname, ATTPBXTapiMode.SpecifiedPermanentLineId, new ATTAdminTAPILineInfo(tapiname, null, null, nLineID));
            else
              info = new Tuple<string, ATTPBXTapiMode?, ATTAdminTAPILineInfo?>(tapiname, ATTPBXTapiMode.MatchingName, null);
  
            break;
          }
        }

        if (info == null)
          throw new ATTSrvException(ResX.Ids_Ex_TapiLineNotFoundObj(a_caps.LineAddress));
      }
      else
      {
        info = Tuple.Create<string, ATTPBXTapiMode?, ATTAdminTAPILineInfo?>(a_caps.Name, null, null);
      }

      return info;
    }












    /// <summary>
    /// OpenLine configures the interface slot for the line and then places the line at its ID in
    /// m_listLines. It throws if the interface is not started.
    /// </summary>
    private void OpenLine(LineProxy a_line)
    {
      if (!IsStarted)
        throw new ATTSrvException(Services.CreateFormatString(m_lastErrorText));

      try
      {
        if (m_caps.PBXType != ATTPBXType.TAPI)
        {
          var ilines = m_iPhoneCmd.InstalledLines;

          // The collection is padded so that the line's ID has an entry. With LineID 3 and a count
          // of 2, i starts at 2, so two entries are added and the count becomes 4.
          for (int i = a_line.LineID - ilines.Count + 1; i > 0; i--)
            ilines.Add();

          var info = ilines.get_Item(a_line.LineID);
          info["LineGUID"].Value = a_line.GuidStr;
          info["LineName"].Value = a_line.Caps.Name;
          info["LineAddress"].Value = a_line.LineAddressDevice;
        }
      }
      catch (Exception e)
      {
        Log.PBXControl.WriteLine(LogContext(nameof(OpenLine)), "configuration of installed lines for line '{0}' failed: {1}", a_line.TraceName, e);
      }

      bool cfgexception = false;
      try
      {
        var ilines = m_iPhoneCmd.Lines;

        for (int i = a_line.LineID - ilines.Count + 1; i > 0; i--)
          ilines.Add();


        // cfgexception marks the FindLineInfo call, so errors from it are always rethrown.
        cfgexception = true;

        var liC = FindLineInfo(a_line.Caps);

        cfgexception = false;
        Cfg_NewLine(ilines.get_Item(a_line.LineID), a_line, liC);
      }
      catch (Exception e)
      {
        // Other configuration errors are logged and rethrown only when the line is not already at
        // its ID in m_listLines. Otherwise the method goes on to InsertLine.
        if (cfgexception) throw;
        Log.PBXControl.WriteLine(LogContext(nameof(OpenLine)), "configuration of line '{0}' failed: {1}", a_line.TraceName, e);
        lock (m_listLines.SyncRoot)
        {
          if (!m_listLines.Contains(a_line) || m_listLines.IndexOf(a_line) != a_line.LineID) throw;
        }
      }

      InsertLine(a_line.LineID, a_line);
    }







    /// <summary>
    /// CloseLine clears the guid and name of the interface slot. The slot itself and the
    /// m_listLines entry are kept, and failures are logged only at debug level.
    /// </summary>
    private void CloseLine(int nLineID)
    {
      try
      {
        if (m_iPhoneCmd != null)
        {
          var ilines = m_iPhoneCmd.Lines;
          if (ilines.Count > nLineID)
          {
            var info = ilines.get_Item(nLineID);
            info["LineGUID"].Value = "";
            info["LineName"].Value = "";
          }
        }
      }
      catch (Exception ex)
      {
        if (Log.PBXControl.IsDebugEnabled) Log.PBXControl.LOG_DEBUG(enumATTLogEvent.ATT_TraceWarning, LogContext(nameof(CloseLine)), "closing of line {0} failed: {1}", nLineID, ex);
      }
    }
  }
}
