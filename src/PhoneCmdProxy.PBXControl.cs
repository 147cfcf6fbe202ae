/*
 * Starts, stops and reconfigures the telephony backend (an IPhoneCmd3 held in m_iPhoneCmd) behind
 * a PhoneCmdProxy, and keeps user authentications on that backend in step with the proxy's lines.
 * Job_PBXStart and Job_PBXStop have two paths: off the JobQueue.Instance job thread they hand the
 * work to DoJobPBXStart or DoJobPBXStop, and on it they do the work themselves. A start stops any
 * previous backend, creates and configures a new one from m_caps, licenses it, starts m_jobQueue,
 * marks lines for reopening and queues Job2_PhoneCmdStart. The Job2_ methods must run on
 * m_jobQueue's own thread. Shared state includes m_caps, m_lines and m_listLines, the start, crash
 * and error counters, and the restart and reopen flags.
 */
namespace CALBEREL.Atlas.Telephony
{
  #region Using directives

  using PBX;
  using Config;
  using System;
  using System.Collections;
  using System.Reflection;
  using System.Threading;
  using System.IO.Ports;
  using System.Security.Cryptography;
  using System.Security.Principal;
  using System.Net.NetworkInformation;
  using System.Security.Policy;
  using System.Security.Permissions;
  using Microsoft.Win32;
  using System.Runtime.InteropServices;
  using System.ServiceModel;
  using System.Collections.Generic;
  using Loader;
  using User;
  using static PBX.Broadsoft.BSUserAuthentication;
  using System.Linq;
  using PBX.Broadsoft;

  #endregion

  //******************************************************************************
  /// <summary> 
  /// ProxyLib for the IPhoneCmd Interface 
  /// </summary>
  //******************************************************************************

    public partial class PhoneCmdProxy : IDebugObject
    {
    #region PBXControl

    //--------------------------------------------------------------------------
    // MARK: start/stop code, threads


        /// <summary>
        /// <para>is called if cap "PBXStatus" changes.</para>
        /// <para>Blocks until the PhoneCmdProxy, the IPhoneCmd3 and the PBX components have been initialized.</para>
        /// </summary>
        /// <exception cref="ATTSrvException" />
        public void Job_PBXStart()
        {
            // The apartment state is requested as MTA, but a running thread may refuse the change.
            // The check below therefore tests the resulting state rather than the return value,
            // and rejects a thread that is still STA.
            System.Threading.Thread.CurrentThread.TrySetApartmentState(System.Threading.ApartmentState.MTA);
            if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
            {
                throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.PhoneCmdProxy.Job_PBXStart:MTA"));
            }

            // There are two queues in play: JobQueue.Instance decides which path runs here, while
            // m_jobQueue is this proxy's own queue and is started further below.
            if (!JobQueue.Instance.IsJobThread())
            {
                if (!DoJobPBXStart())
                {
                    Log.Module.Fail(LogContext("Job_PBXStart"), "pbx start failed");
                    throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.PhoneCmdProxy.Job_PBXStart"));
                }
            }
            else
            {
                // Any previous backend is stopped with restart pending set to true, and then
                // removed. With that flag, Job_PBXStop keeps m_bStarted and the restart, crash and
                // reopen flags as they are.
                Job_PBXStop(enumServiceChangeReason.fneFCLWResetAll, true);
                Job_PBXRemove();
                // Without caps nothing can be built. The stop is repeated with restart pending set
                // to false so that m_bStarted and all flags are cleared before the bare exception
                // is thrown.
                if (m_caps == null) { Job_PBXStop(enumServiceChangeReason.fneFCLWResetAll, false); throw new ATTSrvException(); }

                // A disabled or unconfigured backend is not treated as a failure. Only
                // m_lastErrorText is set and logged, the method returns, and the backend stays
                // stopped with no start error counted.
                if (!m_caps.Enabled)
                {
                    m_lastErrorText = ResX.Ids_PBXState_Disabled;
                    Log.PBXControl.LOG_INFO(LogContext("Job_PBXStart"), ResX.Ids_Log_PBXDisabledObj(Name));
                    return;
                }
                else if (m_caps.PBXType == ATTPBXType.Unknown)
                {
                    m_lastErrorText = ResX.Ids_PBXState_NotConfigured;
                    Log.PBXControl.LOG_INFO(LogContext("Job_PBXStart"), ResX.Ids_Log_PBXTypeCountObj(Name, m_caps.PBXType, PBXLines.Length));
                    return;
                } //else
                else if (m_cntCrash > 0 && m_cntStartError > 3)
                {
                    // reboot while TAPI is still running on the machine
                    Log.Module.LOG_ERROR(LogContext("Job_PBXStart"), ResX.Ids_Log_ServerReboot2Obj);
                    // This branch runs once at least one crash has been counted and more than
                    // three start errors have piled up, for example a fourth error with no
                    // successful Job2_PhoneCmdStart in between, since that method resets
                    // m_cntStartError to 0. In that case the whole server is restarted at once
                    // instead of trying again.
                    ATLoaderServices.RestartServer(true, TimeSpan.Zero);
                    return;
                } //else

                    #region try

                    try
                    {
                        // The filter is cleared before parsing, so a parse exception leaves it
                        // null. That lets the CstaTel case below fall back to its default filter.
                        m_logDataFilter = null;
                        m_logDataFilter = ConfigServices.ParseLogDataFilter(m_caps.GetVarConfigString("LogDataFilter", null));
                    }
                    catch (Exception x)
                    {
                        Log.PBXControl.LOG_WARNING(LogContext("Job_PBXStart"), ResX.Ids_Log_StreamCfgObj(((ATTConfigObjectSerial)m_caps).Name, "LogDataFilter", null, x));
                    } //catch

                    try
                    {
                        // The last error text and the var-config errors are reset so that only
                        // problems from this attempt are reported.
                        m_lastErrorText = "";
                        ResetVarConfigErrors(false);
                        // The configured PBX type is mapped to a system family, and the family
                        // selects which IPhoneCmd3 is created and which Cfg_ method configures it.
                        // Several types can share one family, and the second switch below passes
                        // the exact type on.
                        ATTPBXSystem eSystem = TelephonyConfigManager.Instance.PBXManager.PBXTypeToPBXSystem(m_caps.PBXType);
                        switch (eSystem)
                        {
                            case ATTPBXSystem.Tapi2Tel:
                                m_iPhoneCmd = new PhoneCmdTapi2TelClass();
                                Cfg_Tapi2Tel(m_iPhoneCmd);
                                break;
                            
                            case ATTPBXSystem.CstaTel:
                                // CstaTel gets a default log filter only when LogDataFilter was
                                // missing or failed to parse.
                                if (m_logDataFilter == null) m_logDataFilter = ConfigServices.LogDataFilterCstaTel;
                                m_iPhoneCmd = new PhoneCmdCstaTelClass();
                                Cfg_CstaTel(m_iPhoneCmd);
                                break;

                            case ATTPBXSystem.MXP:
                                // From here on, backends are created by name through
                                // PBXManager.CreatePBXInstance. The gateway and internal variants
                                // further down pass "FsSipPbx" as the second argument.
                                m_iPhoneCmd = PBXManager.CreatePBXInstance("MXPPbx", null);
                                Cfg_MXPPbx(m_iPhoneCmd);
                                break;
                            case ATTPBXSystem.freeSWITCH:
                                bool isSatelliteRunning;
                                // If the satellite reference cannot be refreshed, or the satellite
                                // is not yet Running, the method only logs and returns. No backend
                                // is created, no start error is counted and no start job is
                                // queued.
                                if (TryUpdateSatelliteHandle(out isSatelliteRunning))
                                {
                                    if (isSatelliteRunning)
                                    {
                                        m_iPhoneCmd = PBXManager.CreatePBXInstance("FsSipPbx", null);
                                        Cfg_FreeSwitchPbx(m_iPhoneCmd);
                                    }
                                    else
                                    {
                                        Log.PBXControl.LOG_INFO(Atlas.Log.ATLogEventType.Information, LogContext("Job_PBXStart"), "The Satellite does not yet have the status 'Running'.");
                                        return;
                                    }
                                }
                                else
                                {
                                    Log.PBXControl.LOG_ERROR(Atlas.Log.ATLogEventType.Error, LogContext("Job_PBXStart"), "Updating the satellite reference is not possible!");
                                    return;
                                }
                                break;

                            case ATTPBXSystem.FreeSwitchGw:
                                {
                                    // Inside this family, only the FreeSwitchGw and
                                    // FreeSwitchInternal types create an instance. Any other type
                                    // in the family creates nothing here.
                                    switch (m_caps.PBXType)
                                    {
                                        case ATTPBXType.FreeSwitchGw:
                                            m_iPhoneCmd = PBXManager.CreatePBXInstance("FsGatewayPbx", "FsSipPbx");
                                            Cfg_FreeSwitchGwPbx(m_iPhoneCmd);
                                            break;
                                        case ATTPBXType.FreeSwitchInternal:
                                            m_iPhoneCmd = PBXManager.CreatePBXInstance("FsInternalPbx", "FsSipPbx");
                                            Cfg_FreeSwitchInternalPbx(m_iPhoneCmd);
                                            break;
                                        default: break;
                                    }
                                } //case
                                break;
                            case ATTPBXSystem.Broadsoft:
                                m_iPhoneCmd = PBXManager.CreatePBXInstance("BroadsoftPbx", null);
                                Cfg_BroadsoftPbx(m_iPhoneCmd);
                                break;

                            case ATTPBXSystem.Innovaphone:
                                m_iPhoneCmd = PBXManager.CreatePBXInstance("InnovaphonePbx", null);
                                Cfg_InnovaphonePbx(m_iPhoneCmd);
                                break;

                            default:
                                // An unknown family throws inside the try block, so the catch
                                // below counts it as a start error and stops the proxy.
                                throw new ATTSrvException(ResX.Ids_Ex_PBXUnknownObj);
                        } //switch
                    // The exact PBX type is written to the backend's "SystemClass" property, or to
                    // "BSSystemClass" for the last three cases. Stacked case labels share one
                    // value, and any type not listed leaves both properties unchanged.
                    switch (m_caps.PBXType)
                    {
                        case ATTPBXType.Hicom: m_iPhoneCmd.Properties["SystemClass"].Value = "Hicom"; break;
                        case ATTPBXType.OpenScape_Office: m_iPhoneCmd.Properties["SystemClass"].Value = "OpenScapeOffice"; break;
                        case ATTPBXType.OpenScapeBusiness: m_iPhoneCmd.Properties["SystemClass"].Value = "OpenScapeBusiness"; break;
                        case ATTPBXType.CAP: m_iPhoneCmd.Properties["SystemClass"].Value = "CAP"; break;
                        case ATTPBXType.Hipath8000: m_iPhoneCmd.Properties["SystemClass"].Value = "HiPath8000"; break;
                        case ATTPBXType.TR87_CS1000: m_iPhoneCmd.Properties["SystemClass"].Value = "TR87_CS1000"; break;
                        case ATTPBXType.TR87_CS2000: m_iPhoneCmd.Properties["SystemClass"].Value = "TR87_CS2000"; break;
                        case ATTPBXType.AVAYA_DMCC: m_iPhoneCmd.Properties["SystemClass"].Value = "Avaya_DMCC"; break;
                        case ATTPBXType.TR87_CME: m_iPhoneCmd.Properties["SystemClass"].Value = "TR87_CME"; break;
                        case ATTPBXType.CA4000: m_iPhoneCmd.Properties["SystemClass"].Value = "CA4000"; break;
                        case ATTPBXType.Telcat: m_iPhoneCmd.Properties["SystemClass"].Value = "Telcat"; break;
                        case ATTPBXType.Alcatel_OXE: m_iPhoneCmd.Properties["SystemClass"].Value = "Alcatel_OXE"; break;
                        case ATTPBXType.Alcatel_OXO: m_iPhoneCmd.Properties["SystemClass"].Value = "Alcatel_OXO"; break;
                        case ATTPBXType.Aastra_5000:
                        case ATTPBXType.Aastra_5000_Compatibility:
                        case ATTPBXType.Aastra_OmniPCX_Office: m_iPhoneCmd.Properties["SystemClass"].Value = "Aastra_800"; break;
                        case ATTPBXType.Aastra_1000: m_iPhoneCmd.Properties["SystemClass"].Value = "Aastra_400"; break;
                        case ATTPBXType.Mitel_5000: m_iPhoneCmd.Properties["SystemClass"].Value = "Mitel_Voice_5000"; break;
                        case ATTPBXType.Aastra_MX_One: m_iPhoneCmd.Properties["SystemClass"].Value = "Aastra_MX_One"; break;
                        case ATTPBXType.TR87_C5: m_iPhoneCmd.Properties["SystemClass"].Value = "TR87_C5"; break;
                        case ATTPBXType.TR87_CALBEREL: m_iPhoneCmd.Properties["SystemClass"].Value = "TR87_CALBEREL"; break;
                        case ATTPBXType.BroadWorks:
                            {
                                m_iPhoneCmd.Properties["BSSystemClass"].Value = "BroadWorks";
                            }
                            break;
                        case ATTPBXType.BroadCloud:
                            {
                                m_iPhoneCmd.Properties["BSSystemClass"].Value = "BroadCloud";
                            }
                            break;
                        case ATTPBXType.VoipAnlage:
                            {
                                m_iPhoneCmd.Properties["BSSystemClass"].Value = "DLAN";
                            }
                            break;
                    }
                    // If licensing fails, the backend is stopped without restart pending, which
                    // clears m_bStarted and the flags. The bare exception thrown next is caught
                    // below, so it also counts as a start error and leads to a second stop.
                    if (!Lic_IPhoneCmd(m_iPhoneCmd)) {
                            Job_PBXStop(enumServiceChangeReason.fneFCLWResetAll, false);
                            throw new ATTSrvException();
                    }

                        // The start counter is changed with Interlocked, as are the error counters
                        // in the catch blocks.
                        Interlocked.Increment(ref m_cntStart);
                        m_timeStart = DateTime.Now;
                        // m_jobQueue has to be running before Job2_PhoneCmdStart is added to it
                        // further down. The Job2_ methods also check that they run on this queue's
                        // thread.
                        m_jobQueue.Start(Name, this);

                        // Events are advised before the backend is configured and before the start
                        // job that calls Start is queued.
                        m_pbxEvents.Advise(m_iPhoneCmd);
                        Cfg_IPhoneCmd(m_iPhoneCmd);

                        Cfg_Logging();
                        Cfg_CallInfoServiceMask();
                        // The proxy is marked as started and the restart and crash flags are
                        // cleared. Both reopen flags are set, so the lines are reopened once the
                        // backend is up.
                        m_bStarted = true;
                        SetFlagPBXRestart(false);
                        SetFlagPBXCrash(false);
                        SetFlagLineReopenAll(true);
                        SetFlagAfterFirstLineReopenAll(true);

                        // The open-lines list is copied so that changes during the loop do not
                        // disturb it. Null entries are skipped.
                        ArrayList listOpen = (ArrayList)m_listLines.Clone();

                        // LC-10756: improve server (re)start to only re-open lines which were previously open 
                        foreach (LineProxy line in listOpen)
                        {
                            if (line != null)
                            {
                                // Lines that were in the open list are marked ReopenNormal. Those
                                // that still report IsOpen also get PhoneEventsEnabled.
                                line.AddStateFlags(LineStateFlags.ReopenNormal);
                                line.PrePBXRestart();

                                if (line.IsOpen)
                                {
                                    line.AddStateFlags(LineStateFlags.PhoneEventsEnabled);
                                }
                            }
                        }

                        // Every configured line has LastReopenTicks reset to 0. Lines that were
                        // not in the open list are marked ReopenConfig instead. The user-account
                        // update runs inline here because a_ignoreQueue is true.
                        foreach (LineProxy line in m_lines.ValuesDeepCopy)
                        {
                            line.LastReopenTicks = 0;
                            if (!listOpen.Contains(line))
                            {
                                line.AddStateFlags(LineStateFlags.ReopenConfig);
                                line.PrePBXRestart();
                            }
                            Job_UserAccountUpdate(line, null, false, true);
                        }

                        // Client connections on the MXP instance are switched off before lines are
                        // opened automatically.
                        if (m_pbxMXP != null) m_pbxMXP.MXPEnableClientConnections = false;
                        AutoLineOpen(null);

                        string strOptions = "";
                        // The start job receives an options string carrying LineOpen=0.
                        ATTCltRoot.AddOptionInt(ref strOptions, "LineOpen", 0); // called by Job_PBXStart
                        // If the job cannot be queued, an exception is thrown inside the try
                        // block, so this case is handled like any other start failure.
                        if (!m_jobQueue.AddJob(new Job2_PhoneCmdStart(strOptions))) { throw new ATTSrvException(ResX.Ids_Ex_ThreadAbortObj); }

                        Telephony.Job_PBXIdle.StartIdle(this, IdleTime.Short);
                    } //try
                    catch (Exception x)
                    {
                        // On failure, the start error count is increased, which feeds the
                        // server-restart check above, and the error text is recorded. The proxy is
                        // stopped with restart pending equal to m_bStarted, so a failure after
                        // m_bStarted was set keeps the flags for a restart. The error is then
                        // rethrown with the original exception as its inner exception.
                        Interlocked.Increment(ref m_cntStartError);
                        m_lastErrorText = ResX.Ids_Ex_PBXStart(Name, x.Message);

                        Log.PBXControl.LOG_ALERT(LogContext("Job_PBXStart"), ResX.Ids_Log_PhoneCmdProxyStartObj(Name, x));
                        DoJobPBXStop(enumServiceChangeReason.fneFCLWServerRestart, m_bStarted);
                        throw new ATTSrvException(Services.CreateFormatString(m_lastErrorText), x);
                    } //catch

                #endregion
            } //else
        } //Job_PBXStart()

    //--------------------------------------------------------------------------

        /// <summary>
        /// <para>is called if property "PBXStatus" changes</para>
        /// </summary>
        /// <param name="a_nReason"></param>
        /// <param name="a_bRestartPending"></param>
        /// <exception cref="ATTSrvException" />
        public void Job_PBXStop(enumServiceChangeReason a_nReason, bool a_bRestartPending)
        {
            // This follows the same two-path pattern as Job_PBXStart: off the job thread the stop
            // is handed to DoJobPBXStop, and a false result is logged and thrown.
            if (!JobQueue.Instance.IsJobThread())
            {
                if (!DoJobPBXStop(a_nReason, a_bRestartPending))
                {
                    Log.Module.Fail(LogContext("Job_PBXStop"), "pbx stop failed");
                    throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.PhoneCmdProxy.Job_PBXStop"));
                }
            }
            else
            {
                #region try

                try
                {
                    // Pending jobs are cancelled so that Job2_PhoneCmdStop is the job run before
                    // Shutdown. Shutdown's second argument is true only when the server itself is
                    // shutting down.
                    m_jobQueue.CancelAllJobs();
                    m_jobQueue.AddJob(new Job2_PhoneCmdStop());
                    int nThreads = m_jobQueue.Shutdown(false, (a_nReason == enumServiceChangeReason.fneFCLWServerShutdown));

                    // When Shutdown reports zero threads, a JobRetryException is thrown. The
                    // dedicated catch below rethrows it, so the caller can retry the stop.
                    if (nThreads == 0)
                    {
                        Telephony.JobRetryException x=new JobRetryException(30000);
                        
                        throw x;
                    } //if

                    if (a_bRestartPending)
                    {
                        // With a restart pending, the reason passed to the lines becomes 0, and
                        // the started state and flags are kept. Without one, m_bStarted and all
                        // four flags are cleared.
                        a_nReason = 0;

                        // lines are normaly reopened immediately in PBX_OnOutOfService (OnOutOfService without lines reopen set OutOfServiceMask)
                    } //if
                    else
                    {
                        m_bStarted = false;
                        SetFlagPBXRestart(false);
                        SetFlagPBXCrash(false);
                        SetFlagLineReopenAll(false);
                        SetFlagAfterFirstLineReopenAll(false);
                    } //else

                    ResetTAPILines(null);
                    // The MXP authentication list is emptied on stop. On the next start,
                    // Job_UserAccountUpdate fills it again from the static user lines.
                    if (m_pbxMXP != null)
                    {
                        m_pbxMXP.MXPAuthenticationManager.Clear();
                    }

                    // The lines are told they are out of service with empty text, without adding
                    // reopening lines and without skipping repeated notices. The backend is
                    // stopped only after that.
                    FireOnOutOfService("", a_nReason, false, false);
                    PhoneCmdDispose();
                } //try
                catch (JobRetryException)
                {
                    // The retry exception has to reach the caller. The general catch below would
                    // log it and swallow it.
                    throw;
                } //catch
                catch (Exception x)
                {
                    // Any other error during the stop is only logged, so Job_PBXStop does not
                    // throw for it.
                    Log.PBXControl.Fail(LogContext("Job_PBXStop"), "Error while stopping IPhoneCmd: {0}", x);
                } //catch

                #endregion
            } //else
        } //Job_PBXStop()


        /// <summary>
        /// This only calls Stop on the current backend and ignores any exception from it;
        /// m_iPhoneCmd keeps its reference.
        /// </summary>
        private void PhoneCmdDispose()
        {
            try
            {
                m_iPhoneCmd?.Stop();
            }
            catch
            {
                // nothing to do
            }
        } //PhoneCmdDispose()

    #endregion
    #region Mivace

        /// <summary>
        /// Updates are needed only when the MXP or the PbxBroadsoft authentication manager exists
        /// and is enabled. A missing instance counts as disabled.
        /// </summary>
        private bool UserAccountUpdateNeeded
        {
            get
            {
                return (PbxMXP?.MXPAuthenticationManager.Enabled == true) || (PbxBroadsoft?.BSAuthenticationManager.Enabled == true);
            }
        }
        /// <summary>
        /// <para>is called only if <see cref="Job_UserAccountUpdate.Action"/> is set to UserLinesConfig_Changed</para>
        /// <para>if <see cref="LineProxy"/> has no static lines to a user the authentications will be removed </para>
        /// </summary>
        /// <param name="a_line"></param>
        /// <param name="a_LC"></param>
        /// <param name="a_forceQueue">if true, the job is added to the queue even if the caller is a already a job thread</param>
        /// <param name="a_ignoreQueue"><see cref="JobQueue"/> is not used instead run as standalone thread</param>
        public void Job_UserAccountUpdate(LineProxy a_line, LineConnection a_LC = null, bool a_forceQueue = false, bool a_ignoreQueue = false)
        {
            // Nothing is done for a null line, when no authentication manager is enabled, or for a
            // simulation virtual line.
            if (a_line == null)
                return;

            if (!UserAccountUpdateNeeded)
                return;

            if (a_LC != null && ((IntVirtualLineObject)a_LC.VirtualLine).VirtualLineType == enumVirtualLineType.Simulation)
                return;

            // Unless a_ignoreQueue is set, a call from outside the job thread, or any call with
            // a_forceQueue set, is wrapped in a Job_UserAccountUpdate job on JobQueue.Instance and
            // returns at once.
            if (!a_ignoreQueue && (!JobQueue.Instance.IsJobThread() || a_forceQueue))
            {
                var job = new Job_UserAccountUpdate(a_line, a_LC);
                JobQueue.Instance.AddJob(job);
                return;
            } //if

            #region try
            try
            {
                bool bLineEnabled = true;
                // The membership test runs under m_lines.SyncRoot. Its result decides between
                // adding the line's users and removing users who are left without a line.
                lock (m_lines.SyncRoot)
                {
                    bLineEnabled &= m_lines.Contains(a_line.Guid); // -> falls eine Satz Änderung bereits enqueued ist und abgearbeitet wird, dann ist die zuletzt gemeldete VirtLine nicht mehr in m_lines
                }
                if (m_pbxMXP != null)
                {
                    if (bLineEnabled)
                    {
                        // The line's static user lines are collected, plus a_LC if it is not
                        // already among them. CreateOwnerList turns them into a set of distinct
                        // user guids.
                        List<LineConnection> staticLines = a_line.FindStaticUserLines(null, null);

                        if (a_LC != null && !staticLines.Contains(a_LC))
                        {
                            staticLines.Add(a_LC);
                        }
                        HashSet<ATGuid> users = Services.CreateOwnerList(staticLines);
                        Log.Module.WriteLine(LogContext("Job_UserAccountUpdate"), "adding lines={0} and users={1} to line {2}", staticLines.Count, users.Count, a_line.TraceName);
                        foreach (var guidUser in users)
                        {
                            ATUserSerial user = ConfigServices.GetUser(guidUser);
                            // A guid that ConfigServices.GetUser cannot resolve is skipped, so it
                            // is neither added nor removed.
                            if (user != null)
                            {
                                // user exists
                                if (String.IsNullOrEmpty(user.AccountName) || user.Interlock || (user.LoginMode & (int)enumLoginMode.MXP_Authentication) == 0)
                                {
                                    // remove user if account name is missing or user is interlocked
                                    Log.Module.WriteLine(LogContext("Job_UserAccountUpdate"), "removing user {0} from line {1}", guidUser, a_line.TraceName);
                                    // Removal also happens when LoginMode lacks the
                                    // MXP_Authentication bit. For example, a LoginMode with only
                                    // other bits set gives (mode & flag) == 0, and the user is
                                    // removed. The key is always the user guid as a string.
                                    m_pbxMXP.MXPAuthenticationManager.RemoveAuthenticationByKey(guidUser.ToString());
                                }
                                else
                                {
                                    // add user
                                    Log.Module.WriteLine(LogContext("Job_UserAccountUpdate"), "adding user {0} to line {1}", guidUser, a_line.TraceName);
                                    // The stored password hash is sent with a fixed crypto
                                    // version. The minimum crypto version comes from the
                                    // "MXPMinCryptoVersion" caps value and defaults to
                                    // AdvancedMerge.
                                    m_pbxMXP.MXPAuthenticationManager.AddAuthentication(
                                        new PBX.MXP.MXPAuthentication(
                                        guidUser.ToString(),
                                        user.AccountName,
                                        ConfigServices.UserManager.UserGetPasswordHash(guidUser, 0),
                                        PBX.MXP.EnCryptoVersion.AdvancedMerge_Type1_MD5SHA256,
                                        this.Caps.GetVarConfigInt("MXPMinCryptoVersion", (int)PBX.MXP.EnCryptoVersion.AdvancedMerge)));
                                }
                            }
                        }
                    }
                    else 
                    {
                        // For a line that is no longer configured, each of its users is removed
                        // only if none of the proxy's remaining static lines still names that
                        // user. For example, if user A owns lines L1 and L2 and L1 goes away, A
                        // stays because L2 still lists it.
                        HashSet<ATGuid> freeUsers = Services.CreateOwnerList(a_line.FindStaticUserLines(null, null));
                        if (freeUsers.Count > 0)
                        {
                            HashSet<ATGuid> existingUsers = Services.CreateOwnerList(FindStaticUserLines(null, null));
                            foreach (var guidUser in freeUsers)
                            {
                                if (!existingUsers.Contains(guidUser))
                                {
                                    Log.Module.WriteLine(LogContext("Job_UserAccountUpdate"), "removing user {0} from line {1}", guidUser, a_line.TraceName);
                                    m_pbxMXP.MXPAuthenticationManager.RemoveAuthenticationByKey(guidUser.ToString());
                                }
                            }
                        }
                    }
                }
                else if(PbxBroadsoft != null)
                {
                    // In the PbxBroadsoft branch, only the first owner's authentications are
                    // converted, using the line's ProviderInfo.
                    List<LineConnection> staticLines = a_line.FindStaticUserLines(null, null, true);
                    BSUserAuthentication[] authentications = null;
                    // The test is false both for a null list and for an empty one. In that case
                    // SetUserAuthentication receives null authentications and false.
                    if (staticLines?.Count >=1)
                    {
                        authentications = Services.ConvertToBSUserAuthentication(a_line.ProviderInfo, TelephonyConfigManager.Instance.VirtualLineManager.GetAuthentications(Services.CreateOwnerList(staticLines).FirstOrDefault()), null);
                    }
                    PbxBroadsoft.BSAuthenticationManager.SetUserAuthentication(a_line.Guid.Guid, authentications, (staticLines?.Count >=1));
                }
            } //try
            catch (Exception x)
            {
                // Errors are logged and not rethrown, whether this runs inline or as a queued job.
                Log.Module.Fail(LogContext("Job_UserAccountUpdate"), x);
            } //catch
            #endregion
        } // Job_UserAccountUpdate

        /// <summary>
        /// 
        /// </summary>
        /// <param name="a_action"></param>
        /// <param name="a_guidUser"></param>
        /// <param name="a_account"></param>
        /// <param name="a_pwd"></param>
        /// <param name="a_pwdHash"></param>
        /// <param name="a_authentications"></param>
        public void Job_UserAccountUpdate(Job_UserAccountUpdate.Action a_action, ATGuid a_guidUser, string a_account, string a_pwd, byte[] a_pwdHash, Telephony.Authentication.ATTAuthentication[] a_authentications)
        {
            #region try
            try
            {
                // This overload is keyed by user rather than by line. It never queues and runs on
                // the calling thread.
                if (!UserAccountUpdateNeeded)
                    return;

                if (m_pbxMXP != null)
                {
                    // work around to prevent role changes post the init synch startup -> MXP will not support immediate role change 
                    if (a_action == Telephony.Job_UserAccountUpdate.Action.Authentications_Changed)
                        return;

                    // An empty account removes the user. Otherwise the user is added only if it is
                    // already known to the manager or owns one of the proxy's static lines, so
                    // users with no line here are never added. The password hash is passed as
                    // given.
                    if (String.IsNullOrEmpty(a_account))
                    {
                        Log.Module.WriteLine(LogContext("Job_UserAccountUpdate"), "removing user {0}", a_guidUser);
                        m_pbxMXP.MXPAuthenticationManager.RemoveAuthenticationByKey(a_guidUser.ToString());

                    }
                    else if ((m_pbxMXP.MXPAuthenticationManager.FindAuthenticationByKey(a_guidUser.ToString()) != null) ||
                        Services.CreateOwnerList(FindStaticUserLines(null, null)).Contains(a_guidUser))
                    {
                        Log.Module.WriteLine(LogContext("Job_UserAccountUpdate"), "adding user {0}", a_guidUser);
                        m_pbxMXP.MXPAuthenticationManager.AddAuthentication(
                            new PBX.MXP.MXPAuthentication(
                            a_guidUser.ToString(),
                            a_account,
                            a_pwdHash,
                            PBX.MXP.EnCryptoVersion.AdvancedMerge_Type1_MD5SHA256,
                            Caps.GetVarConfigInt("MXPMinCryptoVersion", (int)PBX.MXP.EnCryptoVersion.AdvancedMerge)));
                    } //else if
                } //if
                else if (PbxBroadsoft != null)
                {
                    // Just change authentication
                    // Reopening the line is already done by TelephonyUserService.Job_CltIUserConfigChanged
                    // which calls Line.VirtualLineUpdate and Line.JobPortNegotiationAndAutoLineOpen.

                    // ATTUserInfo.Account, ATTUserInfo.AccountPassword and other Authentications are synchronized to all lines the user is interested in

                    if (a_action != Telephony.Job_UserAccountUpdate.Action.Authentications_Changed)
                        return;
                    
                    // The PbxBroadsoft branch acts only on Authentications_Changed, the action the
                    // MXP branch ignores. For each static line of the user, the authentications
                    // are converted for that line's provider, and `used` collects those that were
                    // assigned.
                    var lines = FindStaticUserLines(a_guidUser, null, true); 
                    HashSet<Telephony.Authentication.ATTAuthentication> used = new HashSet<Telephony.Authentication.ATTAuthentication>();
                    if (lines != null)
                    {
                        foreach (var line in lines)
                        {
                            PbxBroadsoft.BSAuthenticationManager.SetUserAuthentication(line.Line.Guid.Guid, Services.ConvertToBSUserAuthentication(line.Line.ProviderInfo, a_authentications, used), false);
                        }
                    }
                    // Assigned authentications are started with true and the rest with false. For
                    // example, with three authentications of which two matched a line, two are
                    // passed with true and one with false. A null array yields no leftovers thanks
                    // to the null-conditional Where.
                    TelephonyUserService.StartAuthentication(a_guidUser, used, true);
                    TelephonyUserService.StartAuthentication(a_guidUser, a_authentications?.Where(x => !used.Contains(x)), false);
                }
            } //try
            catch (Exception x)
            {
                Log.Module.Fail(LogContext("Job_UserAccountUpdate"), x);
            } //catch
            #endregion
        } // Job_UserAccountUpdate

        #endregion

    #region Job2_PhoneCmdStart

        /// <summary> </summary>
        /// <param name="a_options"></param>
        /// <exception cref="ATTSrvException" />
        public void Job2_PhoneCmdStart(object a_options)
        {
            // This must run on m_jobQueue's thread. From anywhere else it logs and throws.
            if (!m_jobQueue.IsJobThread())
            {
                Log.Module.Fail(LogContext("Job2_PhoneCmdStart"), "invalid job thread");
                throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.PhoneCmdProxy.Job2_PhoneCmdStart"));
            } //if

            // A local copy is used so that the Stop in the catch block targets the instance that
            // was started, even if m_iPhoneCmd changes meanwhile.
            IPhoneCmd3 iPhoneCmd = m_iPhoneCmd;
            try
            {
                // The in-start flag is set for the whole attempt and is cleared in the finally
                // block on every path.
                SetFlagInPBXStart(true);

                if (PbxBroadsoft != null)
                {
                    int retryMax = m_caps.GetVarConfigInt("AuthenticationRetryMaxCount", 3);
                    int retryCount = m_caps.GetVarConfigInt("AuthenticationRetryCount", 0);

                    // With PbxBroadsoft, the start is refused once the configured retry count
                    // reaches the maximum. The defaults are 0 and 3, so for example count 3 and
                    // max 3 throws and takes the failure path below.
                    if (retryCount >= retryMax)
                    {
                        throw new ATTSrvException(ResX.Ids_Config_PBXConnectionTest_AuthenticationFailedObj);
                    }
                }

                if (iPhoneCmd != null) { iPhoneCmd.Start(a_options); }
                // A successful start resets the start error count to 0. Only failures without a
                // success in between therefore reach the server-restart threshold in Job_PBXStart.
                Interlocked.Exchange(ref m_cntStartError, 0);
            } //try
            catch (Exception x)
            {
                #region try

                try
                {
                    // Stop is called only if the backend's state for line -1 is not disabled. A
                    // failure here is logged and does not hide the original error.
                    if (iPhoneCmd != null && iPhoneCmd.get_LineState(-1) != enumLineStates.fncLDisabled) { iPhoneCmd.Stop(); }
                } //try
                catch (Exception x1)
                {
                    Log.PBXControl.Fail(LogContext("Job2_PhoneCmdStart"), "Error while stopping IPhoneCmd: {0}", x1);
                } //catch

                #endregion

                Interlocked.Increment(ref m_cntStartError);

                m_lastErrorText = ResX.Ids_Ex_PBXStart(Name, x.Message);
                // Out-of-service is fired with line reopening and duplicate skipping both enabled.
                // The PBX restart flag is set only if the proxy is started and the flag is not
                // already set.
                FireOnOutOfService(m_lastErrorText, enumServiceChangeReason.fneFCLWServerRestart, true, true);
                if (IsStarted && !GetFlagPBXRestart(false)) SetFlagPBXRestart(true);

                Log.PBXControl.LOG_ALERT(LogContext("Job2_PhoneCmdStart"), ResX.Ids_Log_PhoneCmdProxyStartObj(Name, x));
            } //catch
            finally
            {
                SetFlagInPBXStart(false);
            } //finally
        } //Job2_PhoneCmdStart()

        #endregion
    #region Job2_DialParamUpdate

        /// <summary>
        /// <para>is called only if cap "CnoServiceStream" or a line has changed</para>
        /// <para>calls <see cref="IPhoneCmd3.Lines"/> each with <see cref="IPhoneCmd3.PhoneCmdExLineObjectSerial"/>: <see cref="IProperties.Item"/> "CnoServiceStream"</para>
        /// <para>calls <see cref="IPhoneCmd3.PhoneCmdExTelephonyObjectSerial.Properties"/>: <see cref="IProperties.Item"/> "ReplaceNumbers"</para>
        /// <para>calls <see cref="IPhoneCmd3.Lines"/> each with <see cref="IPhoneCmd3.PhoneCmdExLineObjectSerial"/>: <see cref="IProperties.Item"/> "DeviceIDComp"</para>
        /// </summary>
        public void Job2_DialParamUpdate(ATGuid a_guid)
        {
            // When called off the queue thread, the method queues a copy of itself with the same
            // guid and returns.
            if (!m_jobQueue.IsJobThread())
            {
                m_jobQueue.AddJob(new Job2_DialParamUpdate(a_guid));
                return;
            } //if

            ArrayList list = (ArrayList)m_listLines.Clone();
            // The service stream and the DeviceIDComp value are computed once and reused for every
            // matching line.
            string cno = TelephonyConfigManager.Instance.DialParamManager.GetCnoServiceStream(a_guid, true);
            string devIDComp = Prop_DeviceIDComp(a_guid);
            foreach (LineProxy line in list)
            {
                // Only open lines whose dial-param guid equals a_guid are updated. Errors on one
                // line are ignored so that the loop goes on to the next.
                if (line != null && line.FindDialParamGuid() == a_guid && IsLineOpen(line.LineID))
                {
                    #region try

                    try
                    {
                        IProperties p = m_iPhoneCmd.Lines[line.LineID];
                        p["CnoServiceStream"].Value = cno;
                        // DeviceIDComp is written only for the CstaTel family, and only when the
                        // line's caps do not set it themselves. An empty computed value restores
                        // the property's DefaultValue.
                        if (TelephonyConfigManager.Instance.PBXManager.PBXTypeToPBXSystem(m_caps.PBXType) == ATTPBXSystem.CstaTel
                            && !line.Caps.VarConfig.ContainsKey("DeviceIDComp"))
                        {
                            if(String.IsNullOrEmpty(devIDComp)) p["DeviceIDComp"].Value = p["DeviceIDComp"].DefaultValue;
                            else p["DeviceIDComp"].Value = devIDComp;
                        }
                    } //try
                    catch {
                        // nothing to do
                    } //catch

                    #endregion
                } //if
            } //foreach

            #region try

            try
            {
                // ReplaceNumbers on the backend is recomputed only for the CstaTel family, and
                // only when the caps do not override it.
                if (TelephonyConfigManager.Instance.PBXManager.PBXTypeToPBXSystem(m_caps.PBXType) == ATTPBXSystem.CstaTel
                    && !m_caps.VarConfig.ContainsKey("ReplaceNumbers"))
                {
                    m_iPhoneCmd.Properties["ReplaceNumbers"].Value = Prop_ReplaceNumbers();
                }
            } //try
            catch
            {
                // nothing to do
            } //catch
            #endregion
        } //Job2_DialParamUpdate()

        #endregion

        #region FireOnOutOfService

        /// <summary>
        /// <para>calls <see cref="LineProxy.FireOnOutOfService"/></para>
        /// </summary>
        /// <param name="a_sText"></param>
        /// <param name="a_nReason"></param>
        /// <param name="a_bWithLinesReopen"></param>
        /// <param name="a_bSkipIfEqualToLastOutOfService"></param>
        private void FireOnOutOfService(string a_sText, enumServiceChangeReason a_nReason, bool a_bWithLinesReopen, bool a_bSkipIfEqualToLastOutOfService)
        {
            // The notice goes to a copy of the open-lines list. When reopening is requested, lines
            // from m_lines that carry any ReopenMask flag and are not yet listed are added, so
            // lines waiting to reopen are told as well.
            ArrayList list = (ArrayList)m_listLines.Clone();
            if (a_bWithLinesReopen)
            {
                foreach (LineProxy line in m_lines.ValuesDeepCopy)
                {
                    if (line.HasStateFlags(LineStateFlags.ReopenMask) && !list.Contains(line)) list.Add(line);
                } //foreach
            } //if

            foreach (LineProxy line in list)
            {
                if (line != null) line.FireOnOutOfService(a_sText, a_nReason, a_bSkipIfEqualToLastOutOfService);
            } //foreach
        } //FireOnOutOfService

    #endregion

    #region Job2_MXPTest

        /// <summary> </summary>
        /// <exception cref="ATTSrvException" />
        public void Job2_MXPTest()
        {
            if (!m_jobQueue.IsJobThread())
            {
                Log.Module.Fail(LogContext("Job2_MXPTest"), "invalid job thread");
                throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.PhoneCmdProxy.Job2_MXPTest"));
            } //if

            // The state is read outside the lock. The history holds at most three entries: with
            // three present, the oldest is removed to leave two, and the new entry makes three
            // again.
            String sState = MXPConnectionState();
            lock (m_mxpConnectionTest)
            {
                while (m_mxpConnectionTest.Count > 2)
                {
                    m_mxpConnectionTest.RemoveAt(0);
                } //while
                
                m_mxpConnectionTest.Add(Services.FormatTime(DateTime.Now, false, null) + ": " + sState);
            } //lock
        } //Job2_MXPTest

    #endregion
    #region Job2_PhoneCmdStop

        /// <summary> </summary>
        public void Job2_PhoneCmdStop()
        {
            if (!m_jobQueue.IsJobThread())
            {
                Log.Module.Fail(LogContext("Job2_PhoneCmdStop"), "invalid job thread");
                throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.PhoneCmdProxy.Job2_PhoneCmdStop"));
            } //if

            IPhoneCmd3 iPhoneCmd = m_iPhoneCmd;
            #region try

            try
            {
                // As on the start error path, Stop is skipped when the backend's state for line -1
                // is disabled, and any error is only logged.
                if (iPhoneCmd != null && iPhoneCmd.get_LineState(-1) != enumLineStates.fncLDisabled) { iPhoneCmd.Stop(); }
            } //try
            catch (Exception x)
            {
                Log.PBXControl.Fail(LogContext("Job2_PhoneCmdStop"), "Error while stopping IPhoneCmd: {0}", x);
            } //catch

            #endregion
        } //Job2_PhoneCmdStop()

        #endregion

    #region Job2_PhoneCmdLineOpen

        /// <summary> Called explicitly to open the CTI line </summary>
        public void Job2_PhoneCmdLineOpen(LineProxy a_line, bool a_bForceReopen)
        {
            // This delegates to the four-argument overload, passing 0 and null for the remaining
            // arguments.
            Job2_PhoneCmdLineOpen(a_line, a_bForceReopen, 0, null);
        }

        #endregion
    } //PhoneCmdProxy

} //CALBEREL.Atlas.Telephony
