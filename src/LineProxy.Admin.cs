/*
 * Reports a telephony line's health and diagnostics to an admin viewer, and keeps the line's
 * last-error bookkeeping that feeds that report. GetObjectState turns the line configuration, the
 * state flag bits, the phone command proxy and the softphone status into a status code, an
 * optional status text and a detail block whose depth grows with a_details. OpenWatch, CloseWatch,
 * GetStateTrace and GetDebugTrace share m_traceInfo under a lock, keyed by each viewer's weak
 * reference. Each viewer's entry records which traces it watches and the last timestamp it was
 * given, so repeated polls return only newer data. SetLastError and ResetLastError write the error
 * fields and error flag bits that GetObjectState later reads. ExecuteLineOperation turns failures
 * into a line-out-of-service exception when the line is closed or out of service.
 */
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Fmc;
using CALBEREL.Atlas.Telephony.PBX;
using CALBEREL.Atlas.Telephony.PBX.MXP;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace CALBEREL.Atlas.Telephony
{
    public partial class LineProxy : IDebugObject
    {
        /// <summary>
        /// <see cref="IDebugObject.GetObjectState(int, string, string, DateTime?)"/>
        /// </summary>
        public ATTAdminObjectState GetObjectState(int a_details, string a_newline, string a_tab, DateTime? a_onlyifDetailsViewedAfterTime = null)
        {
            // Every step runs inside this try; any exception, including one thrown while building
            // the detail trace, makes the method return null.
            try
            {
                LineStateFlags flags;

                int status;
                ATTPBXLineObjectSerial caps;
                string statustext, details;

                // For detailed requests with a cutoff time, null is returned unless details were
                // last requested at or after that cutoff; otherwise the request time is recorded,
                // so a later call with an earlier cutoff passes.
                if (a_details > 1)
                {
                    if (a_onlyifDetailsViewedAfterTime.HasValue && m_objectStateDetailsRequested < a_onlyifDetailsViewedAfterTime.Value)
                    {
                        return null;
                    }

                    m_objectStateDetailsRequested = DateTime.Now;
                }

                // The configuration is read once into a local so that the checks and the returned
                // name and guid agree; at detail levels above 1 it is replaced further down by the
                // template-merged configuration.
                caps = Caps;

                flags = StateFlags;
                // Unknown stays the result in any branch below that assigns nothing, for example
                // when the line is open and in service but PhoneEventsEnabled is not set.
                status = (int)ATTPBXLineState.Unknown;
                statustext = null;
                details = null;
                // The checks run in precedence order: missing or disabled line configuration, then
                // a disabled phone, then a line that is not open or has a reopen error, then open
                // but not in service, then the in-service phone-event checks.
                if (caps == null || !caps.Enabled)
                {
                    status = (int)ATTPBXLineState.Disabled;
                }
                else if (m_phoneCmdProxy != null && !m_phoneCmdProxy.Caps.Enabled)
                {
                    status = (int)ATTPBXLineState.PhoneDisabled;

                }
                else if (!(IsOpen) || 0 != (flags & LineStateFlags.ReopenError))
                {
                    // Once an open has been attempted, error bits or a reopen error decide between
                    // an error state and the running or closed states that the success flags
                    // select.
                    if (0 != (flags & LineStateFlags.OpenCalled))
                    {
                        if ((0 != (flags & LineStateFlags.LastErrorMask)) || (0 != (flags & LineStateFlags.ReopenError)))
                        {
                            // With no error reason recorded and the bits under mask 0xF0 equal to
                            // 32, the error bits are not reported as ErrorClosed; the success
                            // flags decide instead, and status stays Unknown if neither success
                            // flag is set.
                            if (m_lastErrorReason == 0 && (32 == ((int)flags & 0xF0)))
                            {
                                if (0 != (flags & LineStateFlags.OpenSuccess))
                                {
                                    if (0 != (flags & LineStateFlags.OpenInService))
                                    {
                                        status = (int)ATTPBXLineState.ReopenRunningInService;
                                    }
                                    else
                                    {
                                        status = (int)ATTPBXLineState.OperationRunning;
                                    }
                                }
                                else if (0 != (flags & LineStateFlags.LastOpenSuccess))
                                {
                                    // A non-blank "ConsoleIdentification" setting classifies a
                                    // previously working but now closed line as MobileClosed
                                    // rather than OperationClosed; the same test is repeated in
                                    // the branches below.
                                    if (!string.IsNullOrWhiteSpace(Caps.GetVarConfigString("ConsoleIdentification", "")))
                                    {
                                        status = (int)ATTPBXLineState.MobileClosed;
                                    }
                                    else
                                    {
                                        status = (int)ATTPBXLineState.OperationClosed;
                                    }
                                }
                            }
                            else
                            {
                                // The formatted last-error text becomes the status text, so the
                                // viewer sees why the line closed.
                                status = (int)ATTPBXLineState.ErrorClosed;
                                statustext = GetLastErrorText(a_newline, a_tab);
                            }
                        }
                        else if (0 != (flags & LineStateFlags.OpenSuccess))
                        {
                            if (0 != (flags & LineStateFlags.OpenInService))
                            {
                                status = (int)ATTPBXLineState.ReopenRunningInService;
                            }
                            else
                            {
                                status = (int)ATTPBXLineState.OperationRunning;
                            }
                        }
                        else if (0 != (flags & LineStateFlags.LastOpenSuccess))
                        {
                            if (!string.IsNullOrWhiteSpace(Caps.GetVarConfigString("ConsoleIdentification", "")))
                            {
                                status = (int)ATTPBXLineState.MobileClosed;
                            }
                            else
                            {
                                status = (int)ATTPBXLineState.OperationClosed;
                            }
                        }
                    }
                    else if (0 != (flags & LineStateFlags.LastOpenSuccess))
                    {
                        if (!string.IsNullOrWhiteSpace(Caps.GetVarConfigString("ConsoleIdentification", "")))
                        {
                            status = (int)ATTPBXLineState.MobileClosed;
                        }
                        else
                        {
                            status = (int)ATTPBXLineState.OperationClosed;
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(Caps.GetVarConfigString("ConsoleIdentification", "")))
                    {
                        status = (int)ATTPBXLineState.MobileClosed;
                    }
                }
                else if (!IsInService)
                {
                    // An open but not-in-service line counts as still running unless an error bit
                    // is set, which turns it into ErrorClosed with the error text.
                    status = (int)ATTPBXLineState.OperationRunning;
                    if (0 != (flags & LineStateFlags.LastErrorMask))
                    {
                        status = (int)ATTPBXLineState.ErrorClosed;
                        statustext = GetLastErrorText(a_newline, a_tab);
                    }
                }
                else if (HasStateFlags(LineStateFlags.PhoneEventsEnabled))
                {
                    // The gateway line lookup yields null when no such line exists, making status3
                    // null; otherwise both items are tri-state flags, with Item2 separating not
                    // started (null) from not connected (false).
                    ValueTuple<bool?, bool?>? status3 = m_phoneCmdProxy.PbxFsGatewayLine(Guid)?.GetSoftphoneStatus();

                    // A call control outage takes precedence over the softphone status; on a
                    // Broadsoft PBX an authentication hint is added as detail.
                    if (HasStateFlags(LineStateFlags.CallControlOutOfService))
                    {
                        if (m_phoneCmdProxy.PbxBroadsoft != null)
                        {
                            details = FormatMultilineText(ResX.Ids_State_PBXLineDLANAuthentication, a_newline, a_tab);
                        }
                        status = (int)ATTPBXLineState.NetworkServiceFailed;
                    }
                    else if (status3?.Item1 != null && (status3.Value.Item1 != true || status3.Value.Item2 != true))
                    {
                        status = (int)ATTPBXLineState.TelephonyServiceFailed;

                        if (status3.Value.Item2 == null)
                        {
                            details = FormatMultilineText("Softphone: SipClient not started", a_newline, a_tab);
                        }
                        else if (status3.Value.Item2 == false)
                        {
                            details = FormatMultilineText("Softphone: SipClient not connected", a_newline, a_tab);
                        }
                        else
                        {
                            details = FormatMultilineText(ResX.Ids_State_PBXLineSoftphoneNoClient, a_newline, a_tab);
                            status = (int)ATTPBXLineState.NetworkServiceFailed;
                        }
                    }
                    else
                    {
                        status = (int)ATTPBXLineState.OperationInService;
                    }
                }

                // Without a specific detail, the configuration error text is used.
                if (details == null)
                {
                    details = VarConfigErrorText;
                }

                // At detail level 1 or more on an open line, the trace built here replaces any
                // detail text chosen above.
                if (a_details > 0 && (IsOpen))
                {
                    var trace = new StringBuilder();

                    // The flags are shown in two groups: reopen and last-error bits first, then
                    // the remaining bits, the second line only when any are set.
                    trace.Append(ResX.Ids_State_PBXLineFlags((flags & (LineStateFlags.ReopenMask | LineStateFlags.LastErrorMask)).ToString()));
                    trace.Append(a_newline);

                    if (0 != (flags & ~(LineStateFlags.ReopenMask | LineStateFlags.LastErrorMask)))
                    {
                        trace.Append(ResX.Ids_State_PBXLineFlags((flags & ~(LineStateFlags.ReopenMask | LineStateFlags.LastErrorMask)).ToString()));
                        trace.Append(a_newline);
                    }

                    trace.Append(ResX.Ids_State_PBXConfigErrors(VarConfigErrors));
                    trace.Append(a_newline);

                    if (IsOpen)
                    {
                        trace.Append(ResX.Ids_State_PBXLineCalls(m_listCalls.Count));
                        trace.Append(a_newline);

                        if (a_details > 1)
                        {
                            trace.Append(a_newline);
                            trace.Append("Last function check: ");

                            // A value of 0 means no function check was recorded; otherwise the
                            // elapsed milliseconds are shown as a negative span, e.g. TickCount
                            // 50000 and LastReopenTicks 48000 trace "-" plus the format of 2
                            // seconds.
                            if (LastReopenTicks > 0)
                            {
                                trace.AppendFormat("-{0}", Services.FormatTimeSpan(TimeSpan.FromMilliseconds(Services.TickCount - LastReopenTicks)));
                            }
                            else
                            {
                                trace.Append("<unknown>");
                            }
                            trace.Append(a_newline);

                            trace.Append(string.Format("Active EventIndex: {0}", ActiveSnapShot.EventIdx));
                            trace.Append(a_newline);

                            {
                                if (IsInService)
                                {
                                    // Forward/DND and AnyDevice details are traced only when the
                                    // phone proxy has no FS SIP PBX.
                                    if (m_phoneCmdProxy?.PbxFsSip == null)
                                    {
                                        trace.Append(a_newline);
                                        trace.Append("FWD/DND state: ");
                                        {
                                            // The forward data is awaited synchronously for at
                                            // most 2000 ms; on timeout "<timeout>" is written and
                                            // the trace continues without the result.
                                            var task = GetForwardDataExAsync();
                                            if (task.Wait(2000))
                                            {
                                                if (task.Result == null)
                                                {
                                                    trace.Append("<null>");
                                                }
                                                else
                                                {
                                                    trace.Append(task.Result.Item2 ?? "");
                                                }
                                            }
                                            else
                                            {
                                                trace.Append("<timeout>");
                                            }
                                        }
                                        trace.Append(a_newline);

                                        if (m_phoneCmdProxy?.PbxFsGateway != null)
                                        {
                                            trace.Append("AnyDevice config: ");
                                            {
                                                // The user virtual line found for this line's guid
                                                // must also be the main user virtual line of its
                                                // parent; otherwise it is traced as invalid and no
                                                // FMC device is looked up.
                                                var vl = m_phoneCmdProxy.Root.FindStaticVirtualLineProxy(Guid, enumVirtualLineType.UserVl);
                                                if (vl == null)
                                                {
                                                    trace.Append("vline=<null>");
                                                }
                                                else if (vl != m_phoneCmdProxy.Root.FindUserMainVL(vl.ParentGuid, enumVirtualLineType.UserVl))
                                                {
                                                    trace.Append("vline=<invalid>");
                                                }
                                                else
                                                {
                                                    var fmcDevice = TelephonyConfigManager.Instance.VirtualLineManager.GetFmcDevice(vl.ParentGuid);
                                                    if (fmcDevice == null)
                                                    {
                                                        trace.Append("<null>");
                                                    }
                                                    else
                                                    {
                                                        trace.Append(string.Format("type={0}, followMe={1}", Services.TraceFmcDeviceTypes(fmcDevice.Type), fmcDevice.FollowMe));
                                                    }
                                                }
                                            }
                                            trace.Append(a_newline);

                                            trace.Append("AnyDevice state: ");
                                            {
                                                var details2 = GetFmcData();
                                                // Item1 is the feature state and Item2 a nullable
                                                // value holder; a missing value prints "<null>", and
                                                // any state other than On prints "Off".
                                                if (details2 == null || details2.Item2?.Value == null)
                                                {
                                                    trace.Append("<null>");
                                                }
                                                else if (details2.Item1 != enumFeatureStates.On)
                                                {
                                                    trace.Append("Off");
                                                }
                                                else
                                                {
                                                    trace.Append(string.Format("softphone={0}, followMe={1}/{2}", details2.Item2.Value.Softphone, details2.Item2.Value.FollowMe, details2.Item2.Value.FollowMeFwdNr));

                                                    // A non-softphone device traces only its device
                                                    // number; the softphone path traces each client
                                                    // identity's status.
                                                    if (!details2.Item2.Value.Softphone)
                                                    {
                                                        trace.Append(", deviceNumber=" + details2.Item2.Value.FmcNumber?.DisplayNumber);
                                                    }
                                                    else
                                                    {
                                                        var pbx = m_phoneCmdProxy.PbxFsGatewayLine(Guid);

                                                        // Each client identity is paired with its status
                                                        // from the gateway line; the status is null when
                                                        // that line or client is missing, and its Item2 is
                                                        // the online flag and Item3 a UTC time.
                                                        var clients = details2.Item2.Value.SoftphoneClientIdentities.Select(x => (x.Value, pbx?.GetSoftphoneClientStatus(x.Key))).ToList();
                                                        trace.Append(a_newline);
                                                        // Only a status whose Item2 is true counts as
                                                        // online; a null status or null flag lands in the
                                                        // offline list below, so the two counts add up to
                                                        // the client total.
                                                        trace.Append(string.Format("Softphones(online={0}): {1}", clients.Count(x => x.Item2?.Item2 == true), string.Join("| ", clients.Where(x => x.Item2?.Item2 == true).Select(x => x.Item1 + Services.FormatUtcTime(x.Item2?.Item3, false, ", ")))));
                                                        trace.Append(a_newline);
                                                        trace.Append(string.Format("Softphones(offline={0}): {1}", clients.Count(x => x.Item2?.Item2 != true), string.Join("| ", clients.Where(x => x.Item2?.Item2 != true).Select(x => x.Item1 + Services.FormatUtcTime(x.Item2?.Item3, false, ", ")))));
                                                        trace.Append(a_newline);
                                                        trace.Append("Softphone types: " + Services.TraceFmcDeviceTypes(details2.Item2.Value.SoftphoneDeviceTypes));

                                                        var fmcSelection = ATTFmcDeviceSelection.ParseFmcDeviceFlags(details2.Item2.Value.FmcDeviceFlags);
                                                        trace.Append(a_newline);
                                                        trace.Append("Softphone selected: " + Services.TraceFmcDeviceTypes(fmcSelection.Item1));

                                                        trace.Append(a_newline);
                                                        trace.Append("Softphone details: " + pbx?.TraceSoftphoneStatus("| "));

                                                        trace.Append(a_newline);
                                                        // Parallel ringing is reported only when all bits of
                                                        // mask 68 are set in the selection value, e.g. 68 or
                                                        // 100 yield true, while 4 alone yields false.
                                                        trace.Append(string.Format("Parallel ringing: {0}", ((int)fmcSelection.Item2 & 68) == 68));
                                                    }
                                                }
                                            }
                                            trace.Append(a_newline);
                                        }

                                        if (IsInService && IsAgentONDEnabled)
                                        {
                                            trace.Append("AgentOND: " + GetAgentONDNumber());
                                            trace.Append(a_newline);
                                        }
                                    }
                                }

                                // The dial parameter's CNO service stream is passed as an extra
                                // property into the PhoneCmd property trace below.
                                var props = new ATStringDictionary
                                {
                                    { "CnoServiceStream", TelephonyConfigManager.Instance.DialParamManager.GetCnoServiceStream(FindDialParamGuid(), true) }
                                };

                                if (m_phoneCmdProxy.PhoneCmd != null)
                                {
                                    trace.Append(a_newline);
                                    trace.Append(Services.TraceProperties(m_phoneCmdProxy.PhoneCmd.Lines, LineID, a_newline, null, props));
                                }
                            }
                        }
                    }

                    if (a_details > 1)
                    {
                        trace.Append(a_newline);

                        // At detail levels above 1, the template configuration is merged in before
                        // tracing, and the merged object also supplies the name and guid returned
                        // below. A level of exactly 2 passes true as the third argument; higher
                        // levels pass false.
                        caps = TelephonyConfigManager.Instance.PBXLineManager.ACSys_AddTemplateConfig(caps);
                        trace.Append(Services.TraceProperties(caps, m_phoneCmdProxy.Caps, a_details <= 2, a_newline));
                    }

                    details = trace.ToString();
                }

                // Without a configuration the state is still returned, under the name "?" and an
                // empty guid.
                if (caps == null)
                {
                    return new ATTAdminObjectState("?", ATGuid.EmptyGuid(), ATTAdminObject.Line, status, statustext, details);
                }
                else
                {
                    return new ATTAdminObjectState(caps.Name, caps.Guid, ATTAdminObject.Line, status, statustext, details);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// <see cref="IDebugObject.GetStateTrace(WeakReference)"/>
        /// </summary>
        public ATTAdminTableData GetStateTrace(WeakReference a_proxy)
        {
            // Null is returned when the viewer reference is null, not registered, or not watching
            // StateTrace; only Mpi PBX lines produce data.
            ATTAdminTableData trace = null;

            if (a_proxy == null)
            {
                return trace;
            }

            // The lock serializes this poll with OpenWatch and CloseWatch, which change the same
            // viewer entries.
            lock (m_traceInfo)
            {
                if (!m_traceInfo.TryGetValue(a_proxy, out var info) || (ATTAdminObjectWatch.StateTrace & info.Watch) == 0)
                {
                    return trace;
                }

                try
                {
                    if (m_phoneCmdProxy.Caps.PBXType == ATTPBXType.Mpi)
                    {
                        // The last state trace time is passed by ref so the trace service can
                        // advance it; writing it back makes the next poll continue from there.
                        // CloseWatch resets it to MinValue.
                        var lastTrace = info.LastStateTrace;
                        trace = Services.TraceMXPState(Caps, FindStaticUserLines(), ref lastTrace);
                        info.LastStateTrace = lastTrace;
                    }
                }
                catch { }
            }

            return trace;
        }

        /// <summary>
        /// <see cref="IDebugObject.GetDebugTrace(WeakReference)"/>
        /// </summary>
        public ATTAdminTableData GetDebugTrace(WeakReference a_proxy)
        {
            ATTAdminTableData trace = null;

            if (a_proxy == null)
            {
                return trace;
            }

            lock (m_traceInfo)
            {
                if (!m_traceInfo.TryGetValue(a_proxy, out var info) || (ATTAdminObjectWatch.DebugTrace & info.Watch) == 0)
                {
                    return trace;
                }

                try
                {
                    if (m_traceData != null)
                    {
                        // The shared buffer is cloned so that removing already delivered rows
                        // leaves m_traceData intact for other viewers.
                        trace = (ATTAdminTableData)m_traceData.Clone();

                        int i = 0;
                        // Leading rows whose column 0 timestamp is not newer than the viewer's
                        // last delivery are skipped, which relies on rows being in ascending time
                        // order. With rows 10:00, 10:01, 10:02 and a last delivery of 10:01, i
                        // becomes 2 and one row remains.
                        for (; i < trace.RowCount && (DateTime)trace.RowItem(0, i) <= info.LastDebugTrace; i++)
                        {
                        }

                        if (i > 0)
                        {
                            trace.RemoveRows(0, i);
                        }

                        // When nothing is new, null is returned and the viewer's last delivery
                        // time is left unchanged.
                        if (trace.RowCount == 0)
                        {
                            return null;
                        }

                        // The newest delivered timestamp is stored, e.g. 10:02 in the example
                        // above.
                        info.LastDebugTrace = (DateTime)trace.RowItem(0, trace.RowCount - 1);
                    }
                }
                catch { }
            }

            return trace;
        }

        /// <summary>
        /// <see cref="IDebugObject.OpenWatch(WeakReference, ATTAdminObjectWatch)"/>
        /// </summary>
        public void OpenWatch(WeakReference a_proxy, ATTAdminObjectWatch a_watch)
        {
            if (a_proxy == null)
            {
                return;
            }

            lock (m_traceInfo)
            {
                // The first watch call from a viewer creates its entry; later calls add watch bits
                // without clearing existing ones.
                if (!m_traceInfo.TryGetValue(a_proxy, out var info))
                {
                    info = new TraceInfo(a_watch);
                    m_traceInfo.Add(a_proxy, info);
                }
                else
                {
                    info.Watch |= a_watch;

                }

                try
                {
                    // For an Mpi line, starting a debug trace reopens the MXP line with full
                    // logging when its session log reads -1; CloseWatch performs the reverse step.
                    if ((ATTAdminObjectWatch.DebugTrace & a_watch) != 0)
                    {
                        if (m_phoneCmdProxy.Caps.PBXType == ATTPBXType.Mpi)
                        {
                            MXPLine line = ((Pbx)m_phoneCmdProxy.PbxMXP).Lines[LineID] as MXPLine;
                            if ((int)line.MXPGetSessionLog == -1)
                            {
                                line.MXPReopen(EnRegisterRequestReason.Job, EnLogLevel.All);
                            }
                        }
                    }

                }
                catch { }
            }
        }

        /// <summary>
        /// <see cref="IDebugObject.CloseWatch(WeakReference, ATTAdminObjectWatch)"/>
        /// </summary>
        public void CloseWatch(WeakReference a_proxy, ATTAdminObjectWatch a_watch)
        {
            if (a_proxy == null)
            {
                return;
            }

            lock (m_traceInfo)
            {
                if (!m_traceInfo.TryGetValue(a_proxy, out var info))
                {
                    return;
                }

                // Clearing a watch also resets its last delivery time, so reopening that watch
                // later delivers the trace from the start; the entry itself stays in m_traceInfo.
                info.Watch &= ~a_watch;
                if ((ATTAdminObjectWatch.StateTrace & a_watch) != 0)
                {
                    info.LastStateTrace = DateTime.MinValue;
                }
                if ((ATTAdminObjectWatch.DebugTrace & a_watch) != 0)
                {
                    info.LastDebugTrace = DateTime.MinValue;
                }


                try
                {
                    if ((ATTAdminObjectWatch.DebugTrace & a_watch) != 0)
                    {
                        // Only when no viewer is left watching DebugTrace is the shared buffer
                        // dropped and, on an Mpi line, MXP logging switched off.
                        if (m_traceInfo.Values.Count(x => (ATTAdminObjectWatch.DebugTrace & x.Watch) != 0) == 0)
                        {
                            m_traceData = null;
                            if (m_phoneCmdProxy.Caps.PBXType == ATTPBXType.Mpi)
                            {
                                MXPLine line = ((Pbx)m_phoneCmdProxy.PbxMXP).Lines[LineID] as MXPLine;
                                if ((int)line.MXPGetSessionLog != -1)
                                {
                                    line.MXPReopen(EnRegisterRequestReason.Job, EnLogLevel.Off);
                                }
                            }
                        }
                    }

                }
                catch { }
            }
        }

        #region line information

        public ATTCallNumber LineAddressNumber
        {
            get
            {
                // The line address is combined with the CNO service of the dial parameters that
                // FindDialParamGuid selects.
                return new ATTCallNumber(m_caps.LineAddress, CnoService);
            }
        }

        public string LineAddressHash
        {
            get
            {
                // A non-empty cached hash is returned directly; if computing it throws, "" is
                // returned, nothing is cached and the next call tries again.
                if (m_lineAddressHash.Length > 0)
                {
                    return m_lineAddressHash;
                }

                try
                {
                    string hash = CnoService.DisplayToHashCode(m_caps.LineAddress);
                    m_lineAddressHash = hash;
                    return hash;
                }
                catch { }

                return "";
            }
        }

        public string LineAddressDevice
        {
            get
            {
                // Without a home number, the DID is returned unchanged; with one, a non-empty DID
                // is appended to the full number, e.g. country 49, area 89, home 1234 and DID 56
                // give "+49(89)1234-56".
                if (CnoService.HomeNumber.Length == 0)
                {
                    return Caps.LineAddressDID;
                }
                else if (Caps.LineAddressDID.Length == 0)
                {
                    return "";
                }
                else
                {
                    return string.Format("+{0}({1}){2}-{3}", CnoService.CountryCode, CnoService.AreaCode, CnoService.HomeNumber, Caps.LineAddressDID);
                }
            }
        }

        #endregion

        #region error handling

        public string LastError => m_lastErrorText ?? "";

        /// <summary>
        /// Carriage returns are dropped and every line, including the first, is prefixed with the
        /// tab string. For example "a\r\nb" with newline "&lt;br&gt;" and tab "  " gives "
        /// a&lt;br&gt;  b". Null newline or tab fall back to Environment.NewLine and "\t", and
        /// empty text returns "" with no tab.
        /// </summary>
        public static string FormatMultilineText(string a_text, string a_newline, string a_tab)
        {
            if (a_newline == null)
            {
                a_newline = Environment.NewLine;
            }

            if (a_tab == null)
            {
                a_tab = "\t";
            }

            if (string.IsNullOrEmpty(a_text))
            {
                return string.Empty;
            }

            var result = a_text.Replace("\r", "");
            result = a_tab + result.Replace("\n", a_newline + a_tab);
            return result;
        }

        public string GetLastErrorText(string a_newline, string a_tab)
        {
            return FormatMultilineText(m_lastErrorText, a_newline, a_tab);
        }

        /// <summary>
        /// All three error fields and the error flag bits are cleared together, so GetObjectState
        /// stops reporting ErrorClosed from a stale error.
        /// </summary>
        private void ResetLastError()
        {
            this.m_lastErrorNumber = 0;
            this.m_lastErrorText = null;
            this.m_lastErrorReason = 0;
            RemoveStateFlags(LineStateFlags.LastErrorMask);
        }

        private void SetLastError(enumTelErrors a_nError, string a_sText, enumServiceChangeReason a_nReason, LineStateFlags a_nType)
        {
            this.m_lastErrorNumber = a_nError;
            this.m_lastErrorText = a_sText;
            this.m_lastErrorReason = a_nReason;

            // Only bits inside LastErrorMask are kept; if none remain, LastErrorOther is used, so
            // recording an error always sets an error bit. EditStateFlags also receives the 0xF0
            // bit range minus the chosen bits.
            a_nType &= LineStateFlags.LastErrorMask;
            if ((a_nType & LineStateFlags.LastErrorMask) == 0)
            {
                a_nType = LineStateFlags.LastErrorOther;
            }

            EditStateFlags(a_nType, ((LineStateFlags)0xF0 & ~a_nType));
        }

        /// <summary>
        /// The returned flags are zero when no error bit is set, which callers can test before
        /// using the out values.
        /// </summary>
        public LineStateFlags GetLastError(out enumTelErrors a_nError, out string a_sText, out enumServiceChangeReason a_nReason)
        {
            a_nError = this.m_lastErrorNumber;
            a_sText = this.m_lastErrorText;
            a_nReason = this.m_lastErrorReason;

            return (StateFlags & LineStateFlags.LastErrorMask);
        }

        /// <summary>
        /// A null action does nothing. The caller's member name is filled in by the compiler
        /// attribute and used for logging and the exception message.
        /// </summary>
        private void ExecuteLineOperation(Action a_action, [CallerMemberName] string a_caller = "")
        {
            if (a_action == null)
            {
                return;
            }

            try
            {
                a_action();
            }
            catch (Exception ex)
            {
                // The exception is logged only while the phone proxy reports the line open.
                bool open = m_phoneCmdProxy.IsLineOpen(LineID);
                if (open)
                {
                    Log.Module.LOG_ERROR(LogContext(a_caller), ex);
                }

                // A closed line, or an open line where either the line or the phone proxy is out
                // of service, is reported as LineOutOfService; otherwise the original exception is
                // rethrown with its stack trace intact.
                if (!open || !(IsInService && m_phoneCmdProxy.IsInService))
                {
                    throw new ATTCommonException(enumTelErrors.LineOutOfService, ResX.Ids_Ex_line_OutOfServiceObj(m_caps.Name, a_caller));
                }

                throw;
            }
        }

        /// <summary>
        /// Milliseconds on the same clock as Services.TickCount, which GetObjectState subtracts it
        /// from; 0 means no check recorded.
        /// </summary>
        public long LastReopenTicks { get; set; }

        /// <summary>
        /// The line's own dial parameter guid wins when set; otherwise the phone proxy's is used.
        /// </summary>
        public ATGuid FindDialParamGuid()
        {
            if (!m_caps.DialParamGuid.IsEmptyGuid)
            {
                return m_caps.DialParamGuid;
            }

            return m_phoneCmdProxy.Caps.DialParamGuid;
        }

        /// <summary>
        /// Null is returned when the lookup throws.
        /// </summary>
        public CnoServiceClass CnoService
        {
            get
            {
                try
                {
                    return TelephonyConfigManager.Instance.DialParamManager.GetCnoService(FindDialParamGuid());
                }
                catch { }

                return null;
            }
        }

        /// <summary>
        /// Both the ordinary last error and the out-of-service error are cleared before the PBX
        /// restarts, so the restarted line does not report old failures.
        /// </summary>
        internal void PrePBXRestart()
        {
            ResetLastError();
            ResetLastErrorOutOfService();
        }

        #endregion
    }
}
