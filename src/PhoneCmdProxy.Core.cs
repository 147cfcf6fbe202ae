/*
 * Holds one configured PBX: its driver (IPhoneCmd3), its own Job2Queue and its lines, both by guid
 * (m_lines) and by line ID (m_listLines). Start and stop run as module jobs. Job_PBXUpdate takes a
 * new configuration, Job_PBXIdle checks the driver periodically, and Job_PBXRemove releases it.
 * Restart, crash and reopen flags in m_flags, guarded by m_muxFlags, pass work from one idle pass
 * to the next. Cfg_* methods push the PBX's and lines' settings into the driver's properties and
 * count failures. Driver events are routed by line ID to LineProxy, while ID -1 is the driver
 * itself and drives the PBX-level service state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using CALBEREL.Atlas.License;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.PBX;
using CALBEREL.Atlas.Telephony.PBX.Broadsoft;
using CALBEREL.Atlas.Telephony.PBX.MXP;

namespace CALBEREL.Atlas.Telephony
{
  /// <summary>
  /// one configured PBX: its driver (IPhoneCmd3), its job queue, its lines; core part (construction, state, configuration, driver events)
  /// </summary>
  public partial class PhoneCmdProxy : IDebugObject
  {
    #region Nested types

    /// <summary> lines found out of service by <see cref="GetObjectState"/> </summary>
    public class PBXLineInfo
    {
      /// <summary>
      /// filled by GetObjectState; a caller may pass one instance for several PBXs to collect their
      /// lines.
      /// </summary>
      public List<LineProxy> m_listLinesOutOfService = new List<LineProxy>();
    }

    /// <summary> how <see cref="Job_PBXUpdate"/> applies a changed configuration </summary>
    public enum StartMode
    {
      NoRestart,
      Restart,
      Stop
    }

    /// <summary> a TAPI line that the driver added or removed </summary>
    public class TAPIUpdateLineInfo
    {
      public TAPIUpdateLineInfo(ATTAdminTAPILineInfo a_line, bool a_removed)
      {
        Line = a_line;
        Removed = a_removed;
      }

      public ATTAdminTAPILineInfo Line { get; }
      public bool Removed { get; }
    }

    /// <summary>
    /// bits read and written only under m_muxFlags; GetFlag can test and clear in one step, so one
    /// idle pass consumes a flag.
    /// </summary>
    [Flags]
    private enum PBXFlags
    {
      /// <summary>
      /// consumed by Job_PBXIdle, which then restarts the driver.
      /// </summary>
      PBXRestart = 0x01,
      /// <summary>
      /// set when reading the driver's line state throws in Job_PBXIdle.
      /// </summary>
      PBXCrash = 0x02,
      /// <summary>
      /// set after a driver restart; the next idle pass consumes it and queues a reopen of all
      /// lines.
      /// </summary>
      LineReopenAll = 0x04,
      AfterFirstLineReopenAll = 0x08,
      /// <summary>
      /// while set, Job_PBXIdle only reschedules itself and EvtOnTelChange does not report the PBX
      /// as down.
      /// </summary>
      InPBXStart = 0x10
    }

    /// <summary>
    /// reported as an int in ATTAdminObjectState; GetObjectState picks one value.
    /// </summary>
    private enum PBXState
    {
      Unknown,
      Disabled,
      NotConfigured,
      Stopped,
      StoppedError,
      Started,
      StartedWithLineErrors
    }

    #endregion

    #region Fields

    private readonly TelephonyModuleInfo m_root;
    private readonly ATGuid m_guid;
    private ATTPBXObjectSerial m_caps;
    private IPhoneCmd3 m_iPhoneCmd;
    private readonly Job2Queue m_jobQueue;
    private readonly PhoneCmdEventsProxy m_pbxEvents;
    /// <summary>
    /// lines by line guid; the lock on its SyncRoot keeps AutoLineOpen from creating two LineProxy
    /// objects for one guid.
    /// </summary>
    private readonly ATMapGuidToObject m_lines = new ATMapGuidToObject();
    /// <summary>
    /// lines indexed by line ID; FindLineByID reads it.
    /// </summary>
    private readonly ArrayList m_listLines = new ArrayList();
    private readonly ArrayList m_listLineIDs = new ArrayList();
    private MXPPbx m_pbxMXP;
    /// <summary>
    /// shown by GetLastErrorText; set by driver errors, crashes, licence failure and PBX down, and
    /// cleared when the PBX is back in service.
    /// </summary>
    private string m_lastErrorText = "";
    private int m_cntCrash;
    /// <summary>
    /// above 0, GetObjectState reports StoppedError instead of Stopped.
    /// </summary>
    private int m_cntStartError;
    private int m_cntStart;
    private DateTime m_timeStart;
    private bool m_bStarted;
    /// <summary>
    /// true between an out-of-service and the next in-service report in EvtOnTelChange, so each
    /// change is handled once.
    /// </summary>
    private bool m_bPBXDown;
    /// <summary>
    /// each entry holds regexes for level text, context, source and text, plus the level to use
    /// when all four match.
    /// </summary>
    private (Regex, Regex, Regex, Regex, ATLogLevel)[] m_logDataFilter;
    /// <summary>
    /// texts appended to the state details under a lock on the list.
    /// </summary>
    private readonly List<string> m_mxpConnectionTest = new List<string>();
    private PBXFlags m_flags;
    private readonly object m_muxFlags = new object();
    /// <summary>
    /// count of PBX-level property errors; m_varConfigErrorText keeps only the first one's text.
    /// </summary>
    private int m_varConfigErrors;
    private string m_varConfigErrorText;
    /// <summary>
    /// cached result of GetTAPILines; null until first enumerated.
    /// </summary>
    private List<ATTAdminTAPILineInfo> m_tapiLines;
    /// <summary>
    /// null when the driver runs locally.
    /// </summary>
    private string m_satelliteHost;
    private CallInfoFlags m_callInfoServiceMask;
    private ATSingleLicenseClient m_license;
    private bool m_bNoLicense;
    private bool m_debugTrace;
    private readonly long m_debugObjectID = TelephonyDebug.NewDebugObjectID;
    /// <summary>
    /// a format with {0} for the function name, rebuilt by SetLogContext when the name may change.
    /// </summary>
    private string m_LogContextFmt = "CALBEREL.Atlas.Telephony.PhoneCmdProxy.{0}";

    #endregion

    #region Construction

    public PhoneCmdProxy(TelephonyModuleInfo a_root, ATTPBXObjectSerial a_caps)
    {
      m_root = a_root;
      m_caps = a_caps;
      // the guid is taken once here; Job_PBXUpdate replaces the caps but never the guid.
      m_guid = ((ATTConfigObjectSerial)a_caps).Guid;
      m_jobQueue = new Job2Queue(a_root);
      m_pbxEvents = new PhoneCmdEventsProxy(this);
      SetLogContext();
      Cfg_CallInfoServiceMask();
      TelephonyDebug.RegisterDebugObject(this);
    }

    private void SetLogContext()
    {
      // the name is escaped so braces in it do not break the later string.Format, and "{0}" is
      // appended after formatting; for name "A" and ID 7, LogContext("X") gives
      // "CALBEREL.Atlas.Telephony.PhoneCmdProxy(A)[7].X".
      m_LogContextFmt = string.Format("CALBEREL.Atlas.Telephony.PhoneCmdProxy({0})[{1}].", Services.EscapeFormat(Name), m_debugObjectID) + "{0}";
    }

    private string LogContext(string a_func)
    {
      return string.Format(m_LogContextFmt, a_func);
    }

    #endregion

    #region Properties

    public string Name => m_caps == null ? "" : ((ATTConfigObjectSerial)m_caps).Name;

    public ATGuid Guid => m_guid;

    public ATTPBXObjectSerial Caps => m_caps;

    public TelephonyModuleInfo Root => m_root;

    public IPhoneCmd3 PhoneCmd => m_iPhoneCmd;

    public PhonePBXSrv PhonePBXSrv => m_iPhoneCmd as PhonePBXSrv;

    public Job2Queue PBXControl => m_jobQueue;

    /// <summary> the configured lines of this PBX </summary>
    public ATTPBXLineObjectSerial[] PBXLines =>
      (ATTPBXLineObjectSerial[])TelephonyConfigManager.Instance.PBXLineManager.ACSys_QueryPBX(Guid, ATTPBXLineQueryParam.AllObjectsForPBX, null).ToArray(typeof(ATTPBXLineObjectSerial));

    public bool IsStarted => m_bStarted;

    /// <summary> the driver is started and reports the PBX in service </summary>
    public bool IsInService
    {
      get
      {
        // a local copy, so Job_PBXRemove setting the field to null cannot affect the check
        // halfway.
        var ipc = m_iPhoneCmd;
        if (ipc == null || !m_bStarted) return false;
        try
        {
          // line -1 asks the driver as a whole; any of the three bits means out of service, and a
          // throwing driver counts as out of service.
          return (ipc.get_LineState(-1) & (enumLineStates.fncLDisabled | enumLineStates.CallControlOutOfService | enumLineStates.PhoneOutOfService)) == 0;
        }
        catch
        {
          return false;
        }
      }
    }

    public MXPPbx PbxMXP => m_pbxMXP;

    public BroadsoftPbx PbxBroadsoft => m_iPhoneCmd as BroadsoftPbx;

    /// <summary> the XCC/conference FreeSWITCH PBX (not its gateway and internal kinds) </summary>
    public FsSipPbx PbxFsSip => m_iPhoneCmd is FsSipPbx p && !(p is FsGatewayPbx) && !(p is FsInternalPbx) ? p : null;

    public FsInternalPbx PbxFsInternal => m_iPhoneCmd as FsInternalPbx;

    public FsGatewayPbx PbxFsGateway => m_iPhoneCmd as FsGatewayPbx;

    /// <summary>
    /// a missing var-config entry gives 0, so routing is off unless configured.
    /// </summary>
    public bool RoutingEnabled => m_caps.GetVarConfigInt("RoutingEnabled", 0) != 0;

    public CallInfoFlags CallInfoServiceMask => m_callInfoServiceMask;

    public FsSipPbxLine PbxFsSipLine(ATGuid a_guidLine)
    {
      var line = FindLine(a_guidLine);
      // the driver's line is indexed by the proxy's LineID; null when the line is unknown or the
      // driver is of another kind.
      return line == null ? null : (m_iPhoneCmd as FsSipPbx)?.Lines[line.LineID] as FsSipPbxLine;
    }

    public FsFmcLine PbxFsGatewayLine(ATGuid a_guidLine)
    {
      var line = FindLine(a_guidLine);
      return line == null ? null : PbxFsGateway?.Lines[line.LineID] as FsFmcLine;
    }

    private LineProxy FindLineByID(int a_lineID)
    {
      // the ID is an index into m_listLines; negative or past the end gives null, and so does an
      // entry that is not a LineProxy.
      if (a_lineID < 0) return null;
      lock (m_listLines.SyncRoot)
        return a_lineID < m_listLines.Count ? m_listLines[a_lineID] as LineProxy : null;
    }

    #endregion

    #region Flags

    private void SetFlag(PBXFlags a_flag, bool a_set)
    {
      lock (m_muxFlags)
        m_flags = a_set ? m_flags | a_flag : m_flags & ~a_flag;
    }

    private bool GetFlag(PBXFlags a_flag, bool a_reset)
    {
      lock (m_muxFlags)
      {
        // reading and clearing under one lock, so two callers can never both see a flag they
        // reset.
        bool set = (m_flags & a_flag) != 0;
        if (a_reset) m_flags &= ~a_flag;
        return set;
      }
    }

    private void SetFlagPBXRestart(bool a_set) => SetFlag(PBXFlags.PBXRestart, a_set);
    private void SetFlagPBXCrash(bool a_set) => SetFlag(PBXFlags.PBXCrash, a_set);
    private void SetFlagLineReopenAll(bool a_set) => SetFlag(PBXFlags.LineReopenAll, a_set);
    private void SetFlagAfterFirstLineReopenAll(bool a_set) => SetFlag(PBXFlags.AfterFirstLineReopenAll, a_set);
    private void SetFlagInPBXStart(bool a_set) => SetFlag(PBXFlags.InPBXStart, a_set);
    private bool GetFlagPBXRestart(bool a_reset) => GetFlag(PBXFlags.PBXRestart, a_reset);
    private bool GetFlagAfterFirstLineReopenAll(bool a_reset) => GetFlag(PBXFlags.AfterFirstLineReopenAll, a_reset);

    #endregion

    #region PBX jobs

    /// <summary> runs <see cref="Job_PBXStart"/> as a job of the module queue and waits for it </summary>
    private bool DoJobPBXStart()
    {
      var job = new Job_PBXStart(Guid);
      // false when the queue refuses the job, the wait of JobQueueShutdownTime runs out, or the
      // job ends with an error.
      return JobQueue.Instance.AddJob(job) && job.WaitDone(ConfigServices.JobQueueShutdownTime, false) && job.Error == null;
    }

    /// <summary> stops the PBX: at once on the module's job thread, else as a job of the module queue </summary>
    private bool DoJobPBXStop(enumServiceChangeReason a_nReason, bool a_bRestartPending)
    {
      try
      {
        // on the module's job thread itself, the stop runs directly instead of being queued and
        // waited for.
        if (JobQueue.Instance.IsJobThread())
        {
          Job_PBXStop(a_nReason, a_bRestartPending);
          return true;
        }
        var job = new Job_PBXStop(Guid, a_nReason, a_bRestartPending);
        // the job carries this proxy as its data.
        job.Data = this;
        return JobQueue.Instance.AddJob(job) && job.WaitDone(ConfigServices.JobQueueShutdownTime, false) && job.Error == null;
      }
      catch (Exception x)
      {
        // any exception is logged and reported as false.
        Log.PBXControl.LOG_ERROR(LogContext(nameof(DoJobPBXStop)), x);
        return false;
      }
    }

    /// <summary> releases the driver (after <see cref="Job_PBXStop"/>); a PBX no longer in the module leaves the debug objects </summary>
    public void Job_PBXRemove()
    {
      Telephony.Job_PBXIdle.StopIdle(this);
      try
      {
        // a failing unadvise is only warned about; the driver is released anyway.
        m_pbxEvents.Unadvise();
      }
      catch (Exception x)
      {
        Log.PBXControl.LOG_DEBUG(enumATTLogEvent.ATT_TraceWarning, LogContext(nameof(Job_PBXRemove)), "unadvise failed: {0}", x.Message);
      }

      m_iPhoneCmd = null;
      m_pbxMXP = null;
      m_tapiLines = null;
      m_bPBXDown = false;
      if (m_license != null)
      {
        // a zero poll interval stops the licence client's polling before it is dropped.
        m_license.PollCycleInterval = TimeSpan.Zero;
        m_license = null;
      }

      // a PBX still listed in the module stays a debug object; only a removed one is unregistered.
      if (!m_root.PhoneCmdProxys.Contains(Guid))
        TelephonyDebug.UnregisterDebugObject(m_debugObjectID);
    }

    /// <summary>
    /// takes a changed configuration: NoRestart keeps the driver running, Restart starts it anew by a new job,
    /// Stop stops it (and starts it again by a new job if the PBX stays enabled)
    /// </summary>
    public void Job_PBXUpdate(ATTPBXObjectSerial a_caps, StartMode a_mode)
    {
      // stop first: a retried job (JobRetryException) still sees the old configuration
      if (a_mode == StartMode.Stop)
        Job_PBXStop(a_caps.Enabled ? enumServiceChangeReason.LineConfigChanged : enumServiceChangeReason.ATTSrvEx_DisabledByConfig, a_caps.Enabled);

      // the caps are replaced only after the stop, and log context and call-info mask are rebuilt
      // since name and var-config may have changed.
      m_caps = a_caps;
      SetLogContext();
      Cfg_CallInfoServiceMask();
      Log.PBXControl.LOG_INFO(LogContext(nameof(Job_PBXUpdate)), "update of PBX {0}: {1}", Name, a_mode);

      // NoRestart only takes the caps; Restart, and Stop for a still-enabled PBX, queue a new
      // start job, while Stop for a disabled PBX just sets the disabled text.
      if (a_mode == StartMode.Restart || (a_mode == StartMode.Stop && a_caps.Enabled))
        JobQueue.Instance.AddJob(new Job_PBXStart(Guid));
      else if (a_mode == StartMode.Stop)
        m_lastErrorText = ResX.Ids_PBXState_Disabled;
    }

    /// <summary>
    /// periodic check of a started PBX: restarts a stopped driver, reopens lines, restarts the PBX after a driver crash
    /// </summary>
    public void Job_PBXIdle(ref IdleTime a_idleTime)
    {
      var ipc = m_iPhoneCmd;
      // without a driver, before start, or with a dead PBX queue, the pass does nothing and
      // reports IdleTime.None.
      if (ipc == null || !m_bStarted || !m_jobQueue.IsAlive)
      {
        a_idleTime = IdleTime.None;
        return;
      }

      a_idleTime = IdleTime.Normal;
      // while a start runs or a PhoneCmdStart job is queued, the pass is only scheduled again
      // soon.
      if (GetFlag(PBXFlags.InPBXStart, false) || m_jobQueue.HasJobs(Job2ID.PhoneCmdStart))
      {
        a_idleTime = IdleTime.Short;
        return;
      }

      enumLineStates state;
      try
      {
        // an exception here is treated as a driver crash: it is counted, flagged, reported to the
        // lines as out of service, and a start job is queued with a delay; a PBXCrashRestartTime
        // of 30 s gives SetDelay(30000).
        state = ipc.get_LineState(-1);
      }
      catch (Exception x)
      {
        Interlocked.Increment(ref m_cntCrash);
        SetFlagPBXCrash(true);
        m_lastErrorText = ResX.Ids_Ex_PBXCrash;
        Log.PBXControl.LOG_ALERT(LogContext(nameof(Job_PBXIdle)), "driver of PBX {0} crashed: {1}", Name, x);
        FireOnOutOfService(m_lastErrorText, enumServiceChangeReason.ATTSrvEx_PBXFailure, true, true);
        var job = new Job_PBXStart(Guid);
        job.SetDelay((int)ConfigServices.PBXCrashRestartTime.TotalMilliseconds);
        JobQueue.Instance.AddJob(job);
        Log.PBXControl.LOG_INFO(LogContext(nameof(Job_PBXIdle)), ResX.Ids_Log_PBXRestartObj(Name, ConfigServices.PBXCrashRestartTime));
        a_idleTime = IdleTime.None;
        return;
      }

      // the restart flag is consumed here; a driver reporting itself disabled is restarted too,
      // and LineReopenAll makes the next pass reopen every line.
      if (GetFlagPBXRestart(true) || (state & enumLineStates.fncLDisabled) != 0)
      {
        Log.PBXControl.LOG_INFO(LogContext(nameof(Job_PBXIdle)), "restarting driver of PBX {0}", Name);
        string options = "";
        ATTCltRoot.AddOptionInt(ref options, "LineOpen", 1); // called by Job_PBXIdle
        m_jobQueue.AddJob(new Job2_PhoneCmdStart(options));
        SetFlagLineReopenAll(true);
        a_idleTime = IdleTime.Short;
        return;
      }

      // the reopen-all flag is consumed; when it was set, the per-line reopen below is skipped
      // this pass since all lines are reopened anyway.
      if (GetFlag(PBXFlags.LineReopenAll, true))
      {
        m_jobQueue.AddJob(new Job2_LineReopen(false, false, true, LineStateFlags.ReopenMask, LineStateFlags.Empty));
      }
      else if (m_lines.ValuesDeepCopy.Cast<LineProxy>().Any(l => l != null && l.IsOpen && l.HasStateFlags(LineStateFlags.ReopenError | LineStateFlags.ReopenConfig)))
      {
        m_jobQueue.AddJob(new Job2_LineReopen(true, false, false, LineStateFlags.ReopenError | LineStateFlags.ReopenConfig, LineStateFlags.Empty));
        a_idleTime = IdleTime.Short;
      }

      // an MXP driver gets a connection test on every pass.
      if (m_pbxMXP != null)
        m_jobQueue.AddJob(new Job2_MXPTest());
    }

    /// <summary> lines configured with the changed PBX-line settings are reopened (by the caller's Job2_LineReopen) </summary>
    public void HandleVarConfigChange(ATGuid a_guidVarConfig)
    {
      foreach (LineProxy line in m_lines.ValuesDeepCopy)
      {
        // only marks the lines; the reopen itself is left to the caller's job.
        if (line != null && line.Caps.PBXLineVarConfigGuid == a_guidVarConfig)
          line.AddStateFlags(LineStateFlags.ReopenConfig);
      }
    }

    /// <summary> with setting AutoLineOpen: opens the enabled lines of this PBX (all, or the given one) without clients </summary>
    public void AutoLineOpen(ATGuid? a_guidLine)
    {
      if (!ConfigServices.AutoLineOpen || !m_caps.Enabled) return;

      var manager = TelephonyConfigManager.Instance.PBXLineManager;
      var list = a_guidLine == null ? manager.ACSys_QueryPBX(Guid, ATTPBXLineQueryParam.AllObjectsForPBX, null) : new ArrayList { manager.ACSys_Get(a_guidLine.Value) };
      foreach (ATTPBXLineObjectSerial caps in list)
      {
        // disabled lines and lines of another PBX are skipped.
        if (caps == null || !caps.Enabled || caps.PBXGuid != Guid) continue;

        LineProxy line;
        bool added = false;
        lock (m_lines.SyncRoot)
        {
          line = (LineProxy)m_lines[caps.Guid];
          if (line == null)
          {
            line = new LineProxy(this, caps, CreateLineID(caps.Guid));
            m_lines.Add(caps.Guid, line);
            added = true;
          }
        }

        // only a newly created line gets its user accounts and is offered to the module as
        // conference line.
        if (added)
        {
          Job_UserAccountUpdate(line, null);
          m_root.AddConferenceLine(line);
        }

        if (!line.IsOpen)
          line.Job_LineOpen(null, false, true);
      }
    }

    #endregion

    #region Licence

    /// <summary> the PBX's licence from the host's licence service, before its driver starts </summary>
    private bool Lic_IPhoneCmd(IPhoneCmd3 a_phoneCmd)
    {
      // a null driver gives false without touching the licence state.
      if (a_phoneCmd == null) return false;

      var request = new ATLicenseRequest
      {
        ProductCode = 21,
        Edition = 1,
        Version = 10,
        UsedBy = Guid.ToString(),
        ValidTo = ATVersionDateResolver.GetCurrentBuildDate()
      };
      var lic = ATLicenseServices.CreateSingleLicenseClient(request);
      // a missing client or any state other than Available means no licence; m_bNoLicense then
      // adds the no-licence text to the state.
      m_bNoLicense = lic == null || lic.LicenseState != ATSingleLicenseClient.enumLicenseState.Available;
      if (!m_bNoLicense)
      {
        // kept so Job_PBXRemove can stop its polling.
        m_license = lic;
        return true;
      }

      m_lastErrorText = ResX.Ids_Ex_NoLicense;
      Log.PBXControl.LOG_ERROR(LogContext(nameof(Lic_IPhoneCmd)), "no license for PBX {0}: state={1}", Name, lic?.LicenseState);
      return false;
    }

    #endregion

    #region Driver configuration

    private void Cfg_Property(IProperties a_props, string a_key, object a_value, LineProxy a_line = null)
    {
      try
      {
        var p = a_props[a_key];
        // a null value sets the property back to its default.
        p.Value = a_value ?? p.DefaultValue;
      }
      catch (Exception x)
      {
        // a failure is counted at the line when one is given, else at the PBX; with two failing
        // PBX keys the count is 2 and only the first key's text is kept.
        if (a_line != null)
        {
          a_line.AddVarConfigError(a_key, a_value, x.Message);
        }
        else
        {
          m_varConfigErrors++;
          if (string.IsNullOrEmpty(m_varConfigErrorText)) m_varConfigErrorText = a_key + ": " + x.Message;
        }
        Log.PBXControl.LOG_WARNING(LogContext(nameof(Cfg_Property)), ResX.Ids_Log_StreamCfgObj(a_line == null ? Name : a_line.TraceName, a_key, a_value, x.Message));
      }
    }

    private void ResetVarConfigErrors(bool a_bLines)
    {
      m_varConfigErrors = 0;
      m_varConfigErrorText = null;
      // with a_bLines the lines' own error counts are reset too.
      if (!a_bLines) return;
      foreach (LineProxy line in m_lines.ValuesDeepCopy)
        line?.ResetVarConfigErrors();
    }

    private void Cfg_Tapi2Tel(IPhoneCmd3 a_ipc)
    {
      var props = a_ipc.Properties;
      Cfg_Property(props, "TAPILinesEnumMode", ConfigServices.TAPILinesEnumMode);
      Cfg_Property(props, "TAPILinesMaxEnum", ConfigServices.TAPILinesMaxEnum);
      Cfg_Property(props, "TAPIGlobalAdaptAddressNumbers", ConfigServices.TAPIGlobalAdaptAddressNumbers);
    }

    private void Cfg_CstaTel(IPhoneCmd3 a_ipc)
    {
      // set only when var-config does not set ReplaceNumbers, since Cfg_IPhoneCmd applies
      // var-config keys as well.
      if (!m_caps.VarConfig.ContainsKey("ReplaceNumbers"))
        Cfg_Property(a_ipc.Properties, "ReplaceNumbers", Prop_ReplaceNumbers());
    }

    private void Cfg_MXPPbx(IPhoneCmd3 a_ipc)
    {
      // for other drivers this gives null, so Job_PBXIdle queues no MXP test.
      m_pbxMXP = a_ipc as MXPPbx;
      if (m_pbxMXP != null)
        m_pbxMXP.MXPAuthenticationManager.Enabled = m_caps.GetVarConfigInt("MXPAuthentication", 1) != 0;
    }

    private void Cfg_FreeSwitchPbx(IPhoneCmd3 a_ipc)
    {
      // the host is set only for a remote satellite; TryUpdateSatelliteHandle sets it to null for
      // a local driver.
      if (!string.IsNullOrEmpty(m_satelliteHost))
        Cfg_Property(a_ipc.Properties, "FreeSwitchHost", m_satelliteHost);
    }

    private void Cfg_FreeSwitchGwPbx(IPhoneCmd3 a_ipc)
    {
      Cfg_Property(a_ipc.Properties, "EnableStunTurn", ConfigServices.EnableFsGatewayPbxStunTurn);
    }

    private void Cfg_FreeSwitchInternalPbx(IPhoneCmd3 a_ipc)
    {
      Cfg_Property(a_ipc.Properties, "FreeSwitchPBXGuid", TelephonyConfigManager.Instance.PBXManager.ACSys_GetDefaultFreeSwitch().ToString());
    }

    private void Cfg_BroadsoftPbx(IPhoneCmd3 a_ipc)
    {
      // the retry count defaults to 3 when var-config has no value.
      Cfg_Property(a_ipc.Properties, "AuthenticationRetryMaxCount", m_caps.GetVarConfigInt("AuthenticationRetryMaxCount", 3));
      if (a_ipc is BroadsoftPbx bs)
        bs.BSAuthenticationManager.OnUserAuthentication += EvtOnUserAuthentication;
    }

    private void Cfg_InnovaphonePbx(IPhoneCmd3 a_ipc)
    {
      Cfg_Property(a_ipc.Properties, "SystemClass", "Innovaphone");
    }

    /// <summary> the PBX's address, dial parameters and settings (var-config) to the driver </summary>
    private void Cfg_IPhoneCmd(IPhoneCmd3 a_ipc)
    {
      var props = a_ipc.Properties;
      Cfg_Property(props, "PBXGUID", Guid.ToString());
      Cfg_Property(props, "PBXName", Name);
      Cfg_Property(props, "HostIPAddress", m_caps.HostIPAddress);
      Cfg_Property(props, "Port", m_caps.Port);
      Cfg_Property(props, "CnoServiceStream", TelephonyConfigManager.Instance.DialParamManager.GetCnoServiceStream(m_caps.DialParamGuid));
      // var-config comes last, so a key there, such as "Port", overrides the value set above.
      foreach (var kv in m_caps.VarConfig)
        Cfg_Property(props, kv.Key, kv.Value);
    }

    public void Cfg_Logging()
    {
      var ipc = m_iPhoneCmd;
      if (ipc == null) return;
      var props = ipc.Properties;
      Cfg_Property(props, "LogMode", m_caps.LogMode);
      Cfg_Property(props, "LogPath", m_caps.LogPath);
      Cfg_Property(props, "LogName", Name);
    }

    private void Cfg_CallInfoServiceMask()
    {
      m_callInfoServiceMask = (CallInfoFlags)m_caps.GetVarConfigInt("CallInfoServiceMask", (int)ConfigServices.CallInfoServiceMask);
    }

    /// <summary> the line's settings: name, address, dial parameters, TAPI line, PBX-line settings and the line's own var-config </summary>
    private void Cfg_NewLine(IProperties a_props, LineProxy a_line, Tuple<string, ATTPBXTapiMode?, ATTAdminTAPILineInfo?> a_info)
    {
      // errors are reset first, so the line shows only the failures of this configuration.
      a_line.ResetVarConfigErrors();
      var guidDialParam = a_line.FindDialParamGuid();
      Cfg_Property(a_props, "LineGUID", a_line.GuidStr, a_line);
      Cfg_Property(a_props, "LineName", a_info.Item1, a_line);
      // the external name comes from the TAPI line when there is one, else from the configured
      // line name.
      Cfg_Property(a_props, "LineNameExternal", a_info.Item3?.NameExternal ?? a_line.Caps.Name, a_line);
      Cfg_Property(a_props, "LineAddress", a_line.LineAddressDevice, a_line);
      Cfg_Property(a_props, "CnoServiceStream", TelephonyConfigManager.Instance.DialParamManager.GetCnoServiceStream(guidDialParam), a_line);
      if (a_info.Item2 != null) Cfg_Property(a_props, "TapiMode", (int)a_info.Item2.Value, a_line);
      if (a_info.Item3 != null) Cfg_Property(a_props, "TAPILinePermanentID", a_info.Item3.Value.PermanentID, a_line);

      // only for this system and only when the line's own var-config does not set DeviceIDComp; an
      // empty prefix sets nothing.
      if (TelephonyConfigManager.Instance.PBXManager.PBXTypeToPBXSystem(m_caps.PBXType) == ATTPBXSystem.CstaTel && !a_line.Caps.VarConfig.ContainsKey("DeviceIDComp"))
      {
        var devicecomp = Prop_DeviceIDComp(guidDialParam);
        if (!string.IsNullOrEmpty(devicecomp)) Cfg_Property(a_props, "DeviceIDComp", devicecomp, a_line);
      }

      var linecfg = m_caps.FindPBXLineVarConfig(a_line.Caps.PBXLineVarConfigGuid);
      if (linecfg != null)
      {
        // PBX-line settings are set only for keys the line does not set itself; the line's own
        // var-config follows and always has the last word.
        foreach (var kv in linecfg.VarConfig)
          if (!a_line.Caps.VarConfig.ContainsKey(kv.Key)) Cfg_Property(a_props, kv.Key, kv.Value, a_line);
      }
      foreach (var kv in a_line.Caps.VarConfig)
        Cfg_Property(a_props, kv.Key, kv.Value, a_line);
    }

    /// <summary> the E.164 prefix of the PBX's numbers (country, area, home number) of the dial parameters </summary>
    private string Prop_DeviceIDComp(ATGuid a_guidDialParam)
    {
      var dp = TelephonyConfigManager.Instance.DialParamManager.ACSys_Get(a_guidDialParam);
      if (dp == null || string.IsNullOrEmpty(dp.HomeNumber)) return null;
      // for example, country 1, area 555 and home number 100 give "+1555100"; without a home
      // number the result is null.
      return "+" + dp.CountryCode + dp.AreaCode + dp.HomeNumber;
    }

    /// <summary> replaces the PBX's own E.164 prefix by the internal number </summary>
    private string Prop_ReplaceNumbers()
    {
      var prefix = Prop_DeviceIDComp(m_caps.DialParamGuid);
      // with the prefix above this gives "+1555100=", and without a prefix an empty string.
      return string.IsNullOrEmpty(prefix) ? "" : prefix + "=";
    }

    /// <summary> FreeSWITCH: the satellite that runs it (var-config SatelliteID; none = local) and whether it is connected </summary>
    private bool TryUpdateSatelliteHandle(out bool a_isRunning)
    {
      a_isRunning = false;
      try
      {
        var satelliteID = new Config.ATTConfigPBX.FreeSwitch(m_caps).SatelliteID;
        // an empty satellite ID means a local driver: no host, counted as running.
        if (satelliteID.IsEmptyGuid)
        {
          m_satelliteHost = null;
          a_isRunning = true;
          return true;
        }

        var satellite = ConfigServices.SatelliteManager?.GetSatelliteInfo(satelliteID);
        // an unknown satellite, or no satellite manager, gives false.
        if (satellite == null) return false;

        a_isRunning = satellite.SatelliteInfo.ConnectionState == Atlas.Connection.ATConnectionState.Connected;
        m_satelliteHost = satellite.SatelliteInfo.SatelliteHost;
        return true;
      }
      catch (Exception x)
      {
        // any exception is logged and gives false, with a_isRunning left false.
        Log.PBXControl.LOG_ERROR(LogContext(nameof(TryUpdateSatelliteHandle)), x);
        return false;
      }
    }

    private string MXPConnectionState()
    {
      // CheckConnectionAndGetVersion decides between the two texts, and the version is shown only
      // on success.
      return ProxyConnectorAccess.CheckConnectionAndGetVersion(m_caps.HostIPAddress, m_caps.Port, out var version)
        ? string.Format("connected to {0}:{1}, version {2}", m_caps.HostIPAddress, m_caps.Port, version)
        : string.Format("no connection to {0}:{1}", m_caps.HostIPAddress, m_caps.Port);
    }

    #endregion

    #region TAPI lines

    /// <summary> the driver's TAPI lines (InstalledLines), enumerated anew on refresh </summary>
    public List<ATTAdminTAPILineInfo> GetTAPILines(bool a_bRefresh, string a_address, ATTPBXTapiEnumFlags? a_addFlags, ATTPBXTapiEnumFlags? a_removeFlags)
    {
      var list = m_tapiLines;
      var ipc = m_iPhoneCmd;
      // enumerates anew on refresh or when nothing is cached, but only while a driver exists;
      // otherwise the cache is used.
      if ((a_bRefresh || list == null) && ipc != null)
      {
        int mode = ConfigServices.TAPILinesEnumMode;
        if (a_addFlags != null) mode |= (int)a_addFlags.Value;
        // for example, mode 0x1 with add 0x4 and remove 0x1 gives 0x4; the mode is written to the
        // driver before it enumerates.
        if (a_removeFlags != null) mode &= ~(int)a_removeFlags.Value;
        ipc.Properties["TAPILinesEnumMode"].Value = mode;

        list = new List<ATTAdminTAPILineInfo>();
        var ilines = ipc.InstalledLines;
        for (int i = 0; i < ilines.Count; i++)
        {
          var p = ilines.get_Item(i);
          int id;
          // a permanent ID that is not a number falls back to the line's index.
          if (!int.TryParse(Convert.ToString(p["TAPILinePermanentID"].Value), out id)) id = i;
          list.Add(new ATTAdminTAPILineInfo(Convert.ToString(p["LineName"].Value), Convert.ToString(p["LineNameExternal"].Value), Convert.ToString(p["LineAddress"].Value), id));
        }
        m_tapiLines = list;
      }

      // with no driver and no cache the result is empty, not null.
      if (list == null) return new List<ATTAdminTAPILineInfo>();
      // a copy is returned so callers cannot change the cache; with an address only lines of that
      // address are returned.
      return a_address == null ? new List<ATTAdminTAPILineInfo>(list) : list.FindAll(x => x.Address == a_address);
    }

    private ATTAdminTAPILineInfo? FindTAPILine(string a_address)
    {
      var list = GetTAPILines(false, a_address, null, null);
      // the first TAPI line of the address, or null when none matches.
      return list.Count > 0 ? list[0] : (ATTAdminTAPILineInfo?)null;
    }

    private void ResetTAPILines(List<ATTAdminTAPILineInfo> a_lines)
    {
      m_tapiLines = a_lines;
    }

    /// <summary> a TAPI line came or went: update the list, reopen the lines of its address </summary>
    public void Job2_TAPILineUpdate(TAPIUpdateLineInfo a_update)
    {
      // called off the PBX job thread, the method queues itself, so the list and the lines change
      // only on that thread.
      if (!m_jobQueue.IsJobThread())
      {
        m_jobQueue.AddJob(new Job2_TAPILineUpdate(a_update));
        return;
      }

      var list = GetTAPILines(false, null, null, null);
      // an entry with the same permanent ID is replaced; a removed line is only taken out.
      list.RemoveAll(x => x.PermanentID == a_update.Line.PermanentID);
      if (!a_update.Removed) list.Add(a_update.Line);
      m_tapiLines = list;

      foreach (LineProxy line in m_lines.ValuesDeepCopy)
      {
        // open lines whose address number equals the changed TAPI line's address are marked and
        // reopened below.
        if (line != null && line.IsOpen && TelephonyConfigManager.Instance.PBXLineManager.GetAddressNumber(line.Caps) == a_update.Line.Address)
          line.AddStateFlags(LineStateFlags.ReopenConfig);
      }
      Job2_LineReopen(true, false, true, LineStateFlags.ReopenConfig, LineStateFlags.Empty);
    }

    #endregion

    #region Routing

    /// <summary> route info: "key=value" lines of the call; "PBX" names the PBX (guid or name) that takes the call, "CallID" its call </summary>
    public bool CanRouteCall(string a_routeInfo)
    {
      var pbx = ATTCltRoot.GetOptionString(a_routeInfo, "PBX", null);
      // routing needs a PBX entry, routing enabled and the PBX in service; the entry may give the
      // guid or the name, compared without case, so "PBX=main" matches a PBX named "Main".
      return pbx != null && RoutingEnabled && IsInService
        && (string.Equals(pbx, Guid.ToString(), StringComparison.OrdinalIgnoreCase) || string.Equals(pbx, Name, StringComparison.OrdinalIgnoreCase));
    }

    public void RouteCall(string a_routeInfo, string a_number, string a_options, string a_asyncData)
    {
      // the async data is added to the options; a route info without CallID transfers call 0.
      var options = a_options ?? "";
      ATTCltRoot.AddOptionString(ref options, "AsyncData", a_asyncData);
      m_iPhoneCmd.Transfer(ATTCltRoot.GetOptionInt(a_routeInfo, "CallID", 0), a_number, enumTransferModes.xp10_TransferFollowMe, options);
    }

    #endregion

    #region State

    public static string GetCapsDescription(ATTPBXObjectSerial a_caps)
    {
      return string.Format("{0}, {1}:{2}", a_caps.PBXType, a_caps.HostIPAddress, a_caps.Port);
    }

    public string GetLastErrorText(string a_newline)
    {
      var text = m_lastErrorText;
      // an empty text for a PBX not in service falls back to the disabled or invalid-state text.
      if (string.IsNullOrEmpty(text) && !IsInService) text = m_caps.Enabled ? ResX.Ids_Ex_PBXStateInvalid : ResX.Ids_PBXState_Disabled;
      // line breaks become "\n" first and then a_newline, so both "\r\n" and "\n" end up as one
      // a_newline.
      return (text ?? "").Replace("\r\n", "\n").Replace("\n", a_newline);
    }

    /// <summary> the PBX's state for the module's state text; lines open but out of service go to a_info </summary>
    public ATTAdminObjectState GetObjectState(int a_details, string a_newline, string a_tab, ref PBXLineInfo a_info)
    {
      if (a_info == null) a_info = new PBXLineInfo();

      // appends to a_info, so lines of earlier calls with the same instance stay in the list.
      foreach (LineProxy line in m_lines.ValuesDeepCopy)
      {
        if (line != null && line.IsOpen && line.Caps.Enabled && !line.IsInService)
          a_info.m_listLinesOutOfService.Add(line);
      }

      PBXState state;
      string text;
      // the checks run in this order, so a disabled PBX is reported as Disabled even if it is not
      // in service.
      if (!m_caps.Enabled)
      {
        state = PBXState.Disabled;
        text = ResX.Ids_PBXState_Disabled;
      }
      else if (m_caps.PBXType == ATTPBXType.Unknown)
      {
        state = PBXState.NotConfigured;
        text = ResX.Ids_PBXState_NotConfigured;
      }
      else if (!IsInService)
      {
        // any counted start error gives StoppedError; the no-licence text is added when no licence
        // was granted.
        state = m_cntStartError > 0 ? PBXState.StoppedError : PBXState.Stopped;
        text = (state == PBXState.Stopped ? ResX.Ids_PBXState_Stopped : ResX.Ids_PBXState_Stopped_Error) + a_newline + a_tab + GetLastErrorText(a_newline + a_tab)
          + (m_bNoLicense ? a_newline + a_tab + ResX.Ids_Ex_NoLicense : "");
      }
      else if (a_info.m_listLinesOutOfService.Count > 0)
      {
        state = PBXState.StartedWithLineErrors;
        text = ResX.Ids_PBXState_Started_WithLineErrors;
      }
      else
      {
        state = PBXState.Started;
        text = ResX.Ids_PBXState_Started;
      }

      string details = null;
      // details are built only when a_details is above 0; otherwise details stays null.
      if (a_details > 0)
      {
        var sb = new StringBuilder();
        sb.Append(a_tab + GetCapsDescription(m_caps) + a_newline);
        sb.Append(a_tab + ResX.Ids_State_Starts(m_cntStart));
        if (m_cntStart > 0) sb.Append(", " + ResX.Ids_State_StartTime(Services.FormatTime(m_timeStart, true)));
        sb.Append(a_newline);
        if (m_cntCrash > 0) sb.Append(a_tab + ResX.Ids_State_PBXCrash(m_cntCrash) + a_newline);
        if (m_varConfigErrors > 0) sb.Append(a_tab + ResX.Ids_State_PBXConfigErrors(m_varConfigErrors) + " " + m_varConfigErrorText + a_newline);
        sb.Append(a_tab + m_jobQueue.GetStateInfo(out _, true));
        lock (m_mxpConnectionTest)
        {
          foreach (var test in m_mxpConnectionTest)
            sb.Append(a_newline + a_tab + test);
        }
        details = sb.ToString();
      }

      return new ATTAdminObjectState(Name, Guid, ATTAdminObject.PBX, (int)state, text, details);
    }

    #endregion

    #region Driver events

    private void EvtOnPBXError(string a_func, int a_lineID, enumTelErrors a_error, string a_text)
    {
      Log.PBXControl.LOG_WARNING(LogContext(a_func), "PBX error on line {0}: {1} {2}", a_lineID, a_error, a_text);
      // only driver-level errors (negative line ID) with a text become the PBX's last error text.
      if (a_lineID < 0 && !string.IsNullOrEmpty(a_text)) m_lastErrorText = a_text;
    }

    public void EvtOnError(int a_lineID, enumTelErrors a_error, string a_text)
    {
      EvtOnErrorNoKeys(a_lineID, a_error, a_text, null, null, null);
    }

    public void EvtOnError2(int a_lineID, enumTelErrors a_error, string a_text, string a_asyncData)
    {
      EvtOnErrorNoKeys(a_lineID, a_error, a_text, null, null, a_asyncData);
    }

    public void EvtOnErrorNoKeys(int a_lineID, enumTelErrors a_error, string a_text, string a_key, string a_confKey, string a_asyncData)
    {
      var line = FindLineByID(a_lineID);
      // an error for an unknown line ID is treated as an error of the PBX.
      if (line != null)
        line.OnPbxError(a_error, a_text, a_key, a_confKey, a_asyncData);
      else
        EvtOnPBXError(nameof(EvtOnErrorNoKeys), a_lineID, a_error, a_text);
    }

    public void EvtOnSuccess(int a_lineID, string a_key, string a_confKey, string a_asyncData)
    {
      var line = FindLineByID(a_lineID);
      if (line != null)
        line.OnPbxSuccess(a_key, a_confKey, a_asyncData);
      else if (Log.PBXControl.IsDebugEnabled)
        Log.PBXControl.LOG_DEBUG(LogContext(nameof(EvtOnSuccess)), "success on line {0}: key={1}, confKey={2}, async={3}", a_lineID, a_key, a_confKey, a_asyncData);
    }

    public void EvtOnPhoneSnapShot(int a_lineID, PhoneSnapShot a_snapShot)
    {
      var line = FindLineByID(a_lineID);
      if (line != null)
        line.OnPbxSnapShot(a_snapShot);
      else if (Log.PBXControl.IsDebugEnabled)
        Log.PBXControl.LOG_DEBUG(LogContext(nameof(EvtOnPhoneSnapShot)), "snapshot for unknown line {0}", a_lineID);
    }

    /// <summary>
    /// driver trace; the PBX's LogDataFilter (level, "L"+context, source, text regexes) may give a line another log level
    /// </summary>
    public void EvtOnLogEvent(enumLogModes2 a_context, short a_level, string a_source, string a_text, string a_data)
    {
      // driver levels up to 1 give Error, 2 gives WARN, 3 gives NORMAL and higher ones Debug.
      var level = a_level <= 1 ? ATLogLevel.Error : a_level == 2 ? ATLogLevel.WARN : a_level == 3 ? ATLogLevel.NORMAL : ATLogLevel.Debug;
      var filter = m_logDataFilter;
      if (filter != null)
      {
        // both NORMAL and Debug are matched as "INF"; the context is matched as "L" plus its
        // number, for example "L4".
        string levelText = level == ATLogLevel.Error ? "ERR" : level == ATLogLevel.WARN ? "WRN" : "INF";
        string contextText = "L" + (int)a_context;
        foreach (var f in filter)
        {
          // the first filter whose four regexes all match sets the level; a null source or text is
          // matched as "".
          if (f.Item1.IsMatch(levelText) && f.Item2.IsMatch(contextText) && f.Item3.IsMatch(a_source ?? "") && f.Item4.IsMatch(a_text ?? ""))
          {
            level = f.Item5;
            break;
          }
        }
      }
      Log.PBXControl.TRACE("{0}: {1} {2}", new object[] { a_source, a_text, a_data }, ATLogEventType.Trace, level);
    }

    /// <summary> Broadsoft: the registration result for an account of a line's user sets the authentication's status and ends a waiting ChangeAuthentication </summary>
    private void EvtOnUserAuthentication(Guid a_guidLine, BSUserAuthentication a_auth, bool a_registered)
    {
      var line = FindLine(new ATGuid(a_guidLine));
      var staticLines = line?.FindStaticUserLines(null, null, true);
      // only a line with static user lines is handled; its first owner is the user whose
      // authentication is updated.
      if (staticLines == null || staticLines.Count == 0) return;

      var guidUser = Services.CreateOwnerList(staticLines).FirstOrDefault();
      var status = a_registered ? Authentication.ATTAuthenticationStatus.Success : Authentication.ATTAuthenticationStatus.Failed;
      Log.PBXControl.LOG_INFO(LogContext(nameof(EvtOnUserAuthentication)), "account {0} on line {1}: {2}", a_auth.Account, line.TraceName, status);
      var auth = TelephonyConfigManager.Instance.VirtualLineManager.AddOrUpdateAuthentication(guidUser, a_auth.Account, line.ProviderInfo, status, 3);
      TelephonyUserService.FinishAuthentication(guidUser, auth?.Item2);
    }

    /// <summary> PBX state of the driver (data1 = line id, -1 = driver; data2 = enumLineStates): lines out of service, reopen when back </summary>
    public void EvtOnTelChange(enumTelChange a_change, object a_data1, object a_data2)
    {
      if (m_debugTrace || Log.PBXControl.IsDebugEnabled)
        Log.PBXControl.LOG_DEBUG(LogContext(nameof(EvtOnTelChange)), "change={0}, data1={1}, data2={2}", a_change, a_data1, a_data2);

      // only driver-level changes (negative ID) with a line state are handled, and only after the
      // start.
      if (!(a_data1 is int lineID) || lineID >= 0 || !(a_data2 is enumLineStates state) || !m_bStarted) return;

      bool inService = (state & (enumLineStates.fncLDisabled | enumLineStates.CallControlOutOfService | enumLineStates.PhoneOutOfService)) == 0;
      if (inService)
      {
        // back in service acts only after a recorded down: it clears the text, marks every open
        // line with ReopenError and queues their reopen.
        if (!m_bPBXDown) return;
        m_bPBXDown = false;
        m_lastErrorText = "";
        Log.PBXControl.LOG_INFO(LogContext(nameof(EvtOnTelChange)), "PBX {0} in service", Name);
        foreach (LineProxy line in (ArrayList)m_listLines.Clone())
          if (line != null && line.IsOpen) line.AddStateFlags(LineStateFlags.ReopenError);
        m_jobQueue.AddJob(new Job2_LineReopen(false, false, true, LineStateFlags.ReopenError, LineStateFlags.Empty));
      }
      else if (!m_bPBXDown && !GetFlag(PBXFlags.InPBXStart, false))
      {
        m_bPBXDown = true;
        m_lastErrorText = ResX.Ids_Ex_PBXStateInvalid;
        Log.PBXControl.LOG_WARNING(LogContext(nameof(EvtOnTelChange)), "PBX {0} out of service: {1}", Name, state);
        FireOnOutOfService(m_lastErrorText, enumServiceChangeReason.PBXDown, true, true);
      }
    }

    #endregion

    #region IDebugObject Members

    public long DebugObjectID => m_debugObjectID;

    public string DebugObjectSource => "PhoneCmdProxy";

    public string DebugObjectName => Name;

    public override string ToString()
    {
      return DebugObjectName;
    }

    public string DebugObjectInfo
    {
      get
      {
        PBXLineInfo info = null;
        // the state without details serves as the debug info.
        return GetObjectState(0, Environment.NewLine, "  ", ref info).Info;
      }
    }

    /// <summary>
    /// valid while the module still lists this PBX's guid.
    /// </summary>
    public bool DebugObjectValid => m_root.PhoneCmdProxys.Contains(Guid);

    public ATGuid AdminObjectGuid => Guid;

    public IDebugObject[] GetDebugObjectChilds(bool a_srv2clt)
    {
      // the lines are the children in both directions.
      return (IDebugObject[])m_lines.ValuesDeepCopy.ToArray(typeof(IDebugObject));
    }

    public byte DebugTrace
    {
      get { return (byte)(m_debugTrace ? 1 : 0); }
      set { m_debugTrace = value > 0; }
    }

    #endregion
  }
}
