// Stand-in for the PhoneCmd PBX drivers (TAPI, CSTA, MXP, FreeSWITCH, Broadsoft, Innovaphone): one simulated telephone system that opens lines, runs calls and reports to advised sinks; the base of PhoneCmdTapi2TelClass, PhoneCmdCstaTelClass and every PBX.Pbx kind.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace CALBEREL.Atlas.Telephony
{
    public class PhoneCmdSimulator : IPhoneCmd3, PhonePBXSrv, IConnectionPointContainer
    {
        // DIID of the driver's events (the module's IPhoneCmdEventsProxy)
        public static readonly Guid EventsIid = new Guid("CC5366EF-CA62-11D3-AD69-0000E86AC553");

        // OnTelChange kinds: data1 = line id (-1 = driver), data2 = enumLineStates
        public const enumTelChange TelChangeLineState = (enumTelChange)1;
        public const enumTelChange TelChangeDriverState = (enumTelChange)2;
        public const enumAgentStates AgentLoggedIn = (enumAgentStates)1;

        private const enumLineStates LineOutOfService = enumLineStates.CallControlOutOfService | enumLineStates.PhoneOutOfService;
        private const enumCallStateFlags CallCaps = enumCallStateFlags.Drop | enumCallStateFlags.Accept;

        private readonly object m_mux = new object();
        private readonly LineList m_lines = new LineList();
        private readonly LineList m_installedLines = new LineList();
        private readonly PropertyBag m_properties = new PropertyBag();
        private readonly Dictionary<int, PhoneSnapShotClass> m_snapShots = new Dictionary<int, PhoneSnapShotClass>();
        private readonly Dictionary<int, PhoneSnapShotClass> m_fired = new Dictionary<int, PhoneSnapShotClass>();
        private readonly Dictionary<int, PhoneSnapShotCall> m_calls = new Dictionary<int, PhoneSnapShotCall>();
        private readonly Dictionary<int, string[]> m_agents = new Dictionary<int, string[]>();
        private readonly Queue<Action> m_events = new Queue<Action>();
        private readonly PhoneCmdConnectionPoint m_cp;
        private bool m_eventsRunning;
        private bool m_started;
        private int m_lastCall;

        public PhoneCmdSimulator()
        {
            m_cp = new PhoneCmdConnectionPoint(EventsIid, this);
        }

        // true: events are raised on the calling thread; false: in order on the driver's event thread (see Flush)
        public bool SyncEvents { get; set; }

        // true: a called party answers at once; false: when Pickup2 or Answer is called
        public bool AutoAnswer { get; set; }

        #region IPhoneCmd3: driver and lines
        // explicit: a PBX kind's own Lines is its open lines by id
        ILines IPhoneCmd3.Lines => m_lines;
        public ILines InstalledLines => m_installedLines;
        public IProperties Properties => m_properties;

        // options: StartLineID=n opens line n, StopLineID=n closes it, neither starts the driver
        public void Start(object a_options)
        {
            var opts = new TelOptions(a_options);
            int stop = opts.GetInt("StopLineID", -1), start = opts.GetInt("StartLineID", -1);
            lock (m_mux)
            {
                bool wasStarted = m_started;
                m_started = true;
                if (stop >= 0)
                {
                    CloseLine(stop);
                }
                if (start >= 0)
                {
                    OpenLine(start, opts);
                }
                if (!wasStarted)
                {
                    SetRunning(true);
                    Post("OnTelChange", TelChangeDriverState, -1, enumLineStates.eInService);
                }
            }
        }

        public void Stop()
        {
            lock (m_mux)
            {
                foreach (var id in m_snapShots.Keys.ToList())
                {
                    CloseLine(id);
                }
                m_started = false;
                SetRunning(false);
                Post("OnTelChange", TelChangeDriverState, -1, enumLineStates.fncLDisabled);
            }
        }

        public enumLineStates get_LineState(int a_lineID)
        {
            lock (m_mux)
            {
                if (a_lineID < 0)
                {
                    return m_started ? enumLineStates.eInService : enumLineStates.fncLDisabled;
                }
                return m_snapShots.TryGetValue(a_lineID, out var s) ? s.LineState : LineOutOfService;
            }
        }

        public LineStateIndexer LineState => new LineStateIndexer(id =>
        {
            lock (m_mux)
            {
                return (id < 0 ? m_started : m_snapShots.ContainsKey(id)) ? LINE_STATE.LS_OPEN | LINE_STATE.LS_INSERVICE : LINE_STATE.LS_NONE;
            }
        });

        public bool IsLineOpen(int a_lineID)
        {
            lock (m_mux) return m_snapShots.ContainsKey(a_lineID);
        }

        // the line's address: Lines[i]["LineAddress"], else InstalledLines[i]["LineAddress"]
        public string GetLineAddress(int a_lineID)
        {
            var address = m_lines.Bag(a_lineID)?.GetString("LineAddress");
            return string.IsNullOrEmpty(address) ? m_installedLines.Bag(a_lineID)?.GetString("LineAddress") ?? "" : address;
        }

        public PhoneSnapShotClass GetSnapShot(int a_lineID)
        {
            lock (m_mux) return m_snapShots.TryGetValue(a_lineID, out var s) ? s : null;
        }

        private int FindLine(string a_address)
        {
            if (string.IsNullOrEmpty(a_address))
            {
                return -1;
            }
            // the line's address, or its extension dialled internally ("782" for "+49(89)12345-782")
            return m_snapShots.Keys.Where(id => GetLineAddress(id) == a_address || GetLineAddress(id).EndsWith("-" + a_address)).DefaultIfEmpty(-1).First();
        }

        private void OpenLine(int a_lineID, TelOptions a_opts)
        {
            if (a_lineID >= m_lines.Count)
            {
                Error(a_lineID, enumTelErrors.ATT_TLS_ERR_LINE_NOT_AVAILABLE, "line " + a_lineID + " is not configured", a_opts);
                return;
            }
            var bag = m_lines.Bag(a_lineID);
            var snap = new PhoneSnapShotClass
            {
                LineID = a_lineID,
                LineState = enumLineStates.LST_NORMAL | enumLineStates.eInService | enumLineStates.xpPhLines_LineStateOpen,
                PhoneState = enumPhoneStates.PHS_OPEN,
                LineCaps = enumLineStates.MakeCall | enumLineStates.HookSwitchChange,
                TransferModes = (enumTransferModes)0xFFE,
                CompleteModes = enumCompleteModes.Normal | enumCompleteModes.Consult,
                PickupFlags = enumLinePickupFlags.DirectedCallPickup | enumLinePickupFlags.Group,
                CallInfoCaps = (enumCallInfo)(-1),
            };
            snap.get_LineProperty("LineAddress0").Value = GetLineAddress(a_lineID);
            snap.get_LineProperty("LineName").Value = bag.GetString("LineName");
            snap.get_LineProperty("LineFlags").Value = (int)enumLineFlags.AssistedDial;   // the simulator dials assisted calls
            snap.get_LineProperty("Features").Value = (int)(enumFeatures.FT_CALLFORWARD | enumFeatures.FT_BUSY);
            snap.SetFeature(enumFeatures.FT_CALLFORWARD, enumFeatureStates.OFF, "");
            snap.SetFeature(enumFeatures.FT_BUSY, enumFeatureStates.OFF, null);
            m_snapShots[a_lineID] = snap;
            m_fired.Remove(a_lineID);
            LineChanged(a_lineID, true);
            FireSnapShot(a_lineID);
            Post("OnTelChange", TelChangeLineState, a_lineID, snap.LineState);
        }

        private void CloseLine(int a_lineID)
        {
            if (!m_snapShots.TryGetValue(a_lineID, out var snap))
            {
                return;
            }
            foreach (var c in snap.CallList)
            {
                EndCall(c, true);
            }
            snap.LineState = LineOutOfService;
            snap.PhoneState = enumPhoneStates.PHS_CLOSED;
            FireSnapShot(a_lineID);
            m_snapShots.Remove(a_lineID);
            m_fired.Remove(a_lineID);
            m_agents.Remove(a_lineID);
            LineChanged(a_lineID, false);
            Post("OnTelChange", TelChangeLineState, a_lineID, LineOutOfService);
        }
        #endregion

        #region hooks of the PBX kinds (PBX.Pbx and its kinds override them)
        // the driver starts (true) or stops (false)
        protected virtual void SetRunning(bool a_running)
        {
        }

        // a line opens (true) or closes (false)
        protected virtual void LineChanged(int a_lineID, bool a_open)
        {
        }

        // a call of an open line appears/changes (a_exists) or is gone
        protected virtual void CallChanged(int a_lineID, int a_hCall, bool a_inbound, string a_partnerNumber, bool a_exists)
        {
        }
        #endregion

        #region IPhoneCmd3: calls
        // a new call (hCall 0), digits on a call (option GenerateDigits), dialling on a call in dial tone, else a consultation call (the call goes on hold)
        public void Dial(int a_lineID, int a_hCall, object a_number, object a_options)
        {
            var opts = new TelOptions(a_options);
            string number = Convert.ToString(a_number);
            lock (m_mux)
            {
                if (!CheckLine(a_lineID, opts))
                {
                    return;
                }
                PhoneSnapShotCall call = null;
                if (a_hCall != 0)
                {
                    if ((call = CheckCall(a_hCall, opts)) == null)
                    {
                        return;
                    }
                    if (opts.GetBool("GenerateDigits", false))
                    {
                        Success(a_lineID, opts);
                        return;
                    }
                    if (call.State != enumCallStates.Dialtone)
                    {
                        call.SetState(enumCallStates.CS_NOTACTIVE);
                        call = null;
                    }
                }
                if (call == null)
                {
                    call = NewCall(a_lineID, false, number);
                    if (!string.IsNullOrEmpty(opts.Get("Key")))
                    {
                        call.Infos[enumCallInfo.ACI_GUID] = opts.Get("Key");   // the client's call guid
                    }
                }
                call.Numbers[enumCallNumbers.CN_CALLEDPARTY] = new[] { number, "" };
                call.SetState(enumCallStates.CS_DIALING);
                call.SetState(enumCallStates.CS_PROCEEDING);
                Ring(call, number, GetLineAddress(a_lineID));
                FireSnapShot(a_lineID);
                Success(a_lineID, opts);
            }
        }

        public void Drop2(int a_hCall, object a_options)
        {
            var opts = new TelOptions(a_options);
            lock (m_mux)
            {
                var call = CheckCall(a_hCall, opts);
                if (call != null)
                {
                    EndCall(call, true);
                    FireSnapShot(call.LineID);
                    Success(call.LineID, opts);
                }
            }
        }

        // target: missing = hold/retrieve, int = the other call of the line (connect both partners; a conference keeps the line's calls too), string = number (blind transfer, redirect)
        public void Transfer(int a_hCall, object a_target, enumTransferModes a_mode, object a_options)
        {
            var opts = new TelOptions(a_options);
            lock (m_mux)
            {
                var call = CheckCall(a_hCall, opts);
                if (call == null)
                {
                    return;
                }
                if (a_target == null || a_target == Type.Missing || a_target is System.Reflection.Missing)
                {
                    bool held = call.State == enumCallStates.CS_NOTACTIVE;
                    call.SetState(held ? enumCallStates.CS_CONNECTED_OR_ACTIVE : enumCallStates.CS_NOTACTIVE);
                }
                else if (a_target is int hTarget)
                {
                    var target = CheckCall(hTarget, opts);
                    if (target == null)
                    {
                        return;
                    }
                    var p1 = Partner(call);
                    var p2 = Partner(target);
                    if ((a_mode & enumTransferModes.eTransferModeTransferConference) != 0)
                    {
                        // the three parties talk: both calls of the line are active, each call of the conference is marked
                        foreach (var c in new[] { call, target, p1, p2 }.Where(c => c != null))
                        {
                            c.Flags |= enumCallStateFlags.cfConference;
                        }
                        call.SetState(enumCallStates.CS_CONNECTED_OR_ACTIVE);
                        target.SetState(enumCallStates.CS_CONNECTED_OR_ACTIVE);
                        foreach (int line in new[] { call, p1, p2 }.Where(c => c != null).Select(c => c.LineID).Distinct())
                        {
                            FireSnapShot(line);
                        }
                        Success(call.LineID, opts);
                        return;
                    }
                    if (p1 != null && p2 != null)
                    {
                        Link(p1, p2);
                        p1.Numbers[RemoteKey(p1)] = new[] { GetLineAddress(p2.LineID), "" };
                        p2.Numbers[RemoteKey(p2)] = new[] { GetLineAddress(p1.LineID), "" };
                        FireSnapShot(p1.LineID);
                        FireSnapShot(p2.LineID);
                    }
                    call.Partner = target.Partner = 0;
                    target.Flags |= enumCallStateFlags.cfTransfer;
                    EndCall(target, false);
                }
                else
                {
                    // the partner (an external caller without one) rings at the number, redirected by this line
                    string number = Convert.ToString(a_target);
                    var p = Partner(call);
                    call.Partner = 0;
                    if (p != null)
                    {
                        p.Partner = 0;
                        p.Numbers[RemoteKey(p)] = new[] { number, "" };
                    }
                    Ring(p, number, p != null ? GetLineAddress(p.LineID) : call.Numbers[RemoteKey(call)][0], GetLineAddress(call.LineID), call.Infos[enumCallInfo.cicallid]);
                    if (p != null)
                    {
                        FireSnapShot(p.LineID);
                    }
                }
                if (a_target != null && a_target != Type.Missing && !(a_target is System.Reflection.Missing))
                {
                    call.Flags |= enumCallStateFlags.cfTransfer;
                    EndCall(call, false);
                }
                FireSnapShot(call.LineID);
                Success(call.LineID, opts);
            }
        }

        // retrieves a held call; the other active calls of the line go on hold
        public void Complete(int a_hCall, enumCompleteModes a_mode, object a_options)
        {
            var opts = new TelOptions(a_options);
            lock (m_mux)
            {
                var call = CheckCall(a_hCall, opts);
                if (call == null)
                {
                    return;
                }
                if (call.State == enumCallStates.CS_NOTACTIVE)
                {
                    foreach (var c in m_calls.Values.Where(c => c.LineID == call.LineID && c.State == enumCallStates.CS_CONNECTED_OR_ACTIVE))
                    {
                        c.SetState(enumCallStates.CS_NOTACTIVE);
                    }
                    call.SetState(enumCallStates.CS_CONNECTED_OR_ACTIVE);
                }
                FireSnapShot(call.LineID);
                Success(call.LineID, opts);
            }
        }

        // answers an offered call
        public void Pickup2(int a_hCall, object a_options)
        {
            var opts = new TelOptions(a_options);
            lock (m_mux)
            {
                var call = CheckCall(a_hCall, opts);
                if (call == null)
                {
                    return;
                }
                if (call.State != enumCallStates.CS_OFFERED)
                {
                    Error(call.LineID, enumTelErrors.rResultErrorProxy, "call " + a_hCall + " is not offered", opts);
                    return;
                }
                Connect(call);
                Success(call.LineID, opts);
            }
        }

        // takes over a call offered at another line
        public void LinePickup(int a_lineID, object a_options)
        {
            var opts = new TelOptions(a_options);
            lock (m_mux)
            {
                if (!CheckLine(a_lineID, opts))
                {
                    return;
                }
                var offered = m_calls.Values.FirstOrDefault(c => c.LineID != a_lineID && c.State == enumCallStates.CS_OFFERED);
                if (offered == null)
                {
                    Error(a_lineID, enumTelErrors.rResultErrorProxy, "no call to pick up", opts);
                    return;
                }
                var p = Partner(offered);
                var call = NewCall(a_lineID, true, offered.Numbers[enumCallNumbers.CN_CALLERPARTY][0], offered.Infos[enumCallInfo.cicallid]);
                offered.Partner = 0;
                EndCall(offered, false);
                FireSnapShot(offered.LineID);
                if (p != null)
                {
                    Link(call, p);
                }
                Connect(call);
                Success(a_lineID, opts);
            }
        }

        public void SetCallInfo2(int a_hCall, enumCallInfo a_info, object a_value, object a_options)
        {
            var opts = new TelOptions(a_options);
            lock (m_mux)
            {
                if (!m_calls.TryGetValue(a_hCall, out var call) && opts.GetBool("TryFindCall", false))
                {
                    return;
                }
                if ((call = CheckCall(a_hCall, opts)) != null)
                {
                    call.Infos[a_info] = a_value;
                    FireSnapShot(call.LineID);
                    Success(call.LineID, opts);
                }
            }
        }
        #endregion

        #region IPhoneCmd3: features and agents
        // line -1: the line of option PassThroughDevice (address); none found is accepted for the whole PBX
        public void SetFeature2(int a_lineID, enumFeatures a_feature, enumFeatureStates a_state, object a_data, object a_options)
        {
            var opts = new TelOptions(a_options);
            lock (m_mux)
            {
                if (a_lineID < 0 && (a_lineID = FindLine(opts.Get("PassThroughDevice"))) < 0)
                {
                    Success(-1, opts);
                    return;
                }
                if (CheckLine(a_lineID, opts))
                {
                    m_snapShots[a_lineID].SetFeature(a_feature, a_state, a_data is string || a_data is int ? a_data : null);
                    FireSnapShot(a_lineID);
                    Success(a_lineID, opts);
                }
            }
        }

        // option AgentState=n: the agent's state (default logged in)
        public void AgentLogin(int a_lineID, string a_agentID, string a_agentPIN, object a_options)
        {
            SetAgent(a_lineID, a_options, s =>
            {
                m_agents[a_lineID] = new[] { a_agentID, a_agentPIN };
                s.AgentState = (enumAgentStates)new TelOptions(a_options).GetInt("AgentState", (int)AgentLoggedIn);
            });
        }

        public void AgentLogoff(int a_lineID, string a_agentID, object a_options)
        {
            SetAgent(a_lineID, a_options, s =>
            {
                m_agents.Remove(a_lineID);
                s.AgentState = 0;
            });
        }

        // the activity and its data lines (e.g. "SetAgentONDKeys" with Key0/Value0 ...)
        public void SetAgentActivity(int a_lineID, string a_activity, object a_data)
        {
            SetAgent(a_lineID, null, s =>
            {
                s.AgentActivity = a_activity;
                s.AgentKeys.Clear();
                s.AgentKeys.AddRange(new TelOptions(a_data).Items.Select(x => x.Key + "=" + x.Value));
            });
        }

        public object get_QueueInfo(int a_lineID, enumQueueInfo a_info)
        {
            lock (m_mux)
            {
                if (!m_agents.TryGetValue(a_lineID, out var agent))
                {
                    return null;
                }
                return a_info == enumQueueInfo.QI_PRIV_AGENTID ? agent[0] : a_info == enumQueueInfo.QI_PRIV_PASSW ? agent[1] : null;
            }
        }

        private void SetAgent(int a_lineID, object a_options, Action<PhoneSnapShotClass> a_change)
        {
            var opts = new TelOptions(a_options);
            lock (m_mux)
            {
                if (CheckLine(a_lineID, opts))
                {
                    a_change(m_snapShots[a_lineID]);
                    FireSnapShot(a_lineID);
                    Success(a_lineID, opts);
                }
            }
        }
        #endregion

        #region PhonePBXSrv
        // valid: non-empty numbers of digits, optionally with a leading '+'
        public void FilterValidAddresses(string[] a_addresses, out object a_valid, object a_options)
        {
            a_valid = a_addresses.Where(a => !string.IsNullOrEmpty(a) && a.TrimStart('+').Length > 0 && a.TrimStart('+').All(char.IsDigit)).ToArray();
        }
        #endregion

        #region the far end (for tests and the host example)
        // an external caller calls the line; returns the call handle (0 if the line is not open)
        public int Incoming(int a_lineID, string a_from)
        {
            lock (m_mux)
            {
                if (!m_snapShots.ContainsKey(a_lineID))
                {
                    return 0;
                }
                var call = NewCall(a_lineID, true, a_from);
                FireSnapShot(a_lineID);
                return call.Handle;
            }
        }

        // the called external party answers
        public void Answer(int a_hCall)
        {
            lock (m_mux)
            {
                if (m_calls.TryGetValue(a_hCall, out var call))
                {
                    Connect(call);
                }
            }
        }

        // the far end hangs up
        public void Hangup(int a_hCall)
        {
            lock (m_mux)
            {
                if (m_calls.TryGetValue(a_hCall, out var call))
                {
                    EndCall(call, true);
                    FireSnapShot(call.LineID);
                }
            }
        }
        #endregion

        #region call helpers
        // a_callID: the id of the existing call the new leg continues (a switch gives all devices of one call one id), none for a new call
        private PhoneSnapShotCall NewCall(int a_lineID, bool a_inbound, string a_remote, object a_callID = null)
        {
            var call = new PhoneSnapShotCall { Handle = ++m_lastCall, LineID = a_lineID, Flags = CallCaps | (a_inbound ? enumCallStateFlags.cfInbound : 0) };
            string local = GetLineAddress(a_lineID);
            call.Numbers[enumCallNumbers.CN_CALLERPARTY] = new[] { a_inbound ? a_remote : local, "" };
            call.Numbers[enumCallNumbers.CN_CALLEDPARTY] = new[] { a_inbound ? local : a_remote, "" };
            call.Infos[enumCallInfo.ACI_GUID] = Guid.NewGuid().ToString();
            call.Infos[enumCallInfo.cicallid] = a_callID ?? call.Handle;
            call.Infos[enumCallInfo.cistarttime] = DateTime.Now;
            call.SetState(a_inbound ? enumCallStates.CS_OFFERED : enumCallStates.Dialtone);
            m_calls[call.Handle] = call;
            m_snapShots[a_lineID].AddCall(call);
            return call;
        }

        private static enumCallNumbers RemoteKey(PhoneSnapShotCall a_call)
        {
            return (a_call.Flags & enumCallStateFlags.cfInbound) != 0 ? enumCallNumbers.CN_CALLERPARTY : enumCallNumbers.CN_CALLEDPARTY;
        }

        private PhoneSnapShotCall Partner(PhoneSnapShotCall a_call)
        {
            return a_call.Partner != 0 && m_calls.TryGetValue(a_call.Partner, out var p) ? p : null;
        }

        private static void Link(PhoneSnapShotCall a_one, PhoneSnapShotCall a_two)
        {
            a_one.Partner = a_two.Handle;
            a_two.Partner = a_one.Handle;
        }

        // the number rings: an open line of this PBX with that address gets an offered call (a_redirecting: the line that passed it on), else the far end alerts;
        // without a_call the caller is external; the called leg carries the call's id (a_callID, else a_call's)
        private void Ring(PhoneSnapShotCall a_call, string a_number, string a_from, string a_redirecting = null, object a_callID = null)
        {
            if (a_call != null)
            {
                a_call.SetState(enumCallStates.CS_ALERTING);
                a_call.Flags |= enumCallStateFlags.cfRINGBACK;
            }
            int target = FindLine(a_number);
            if (target >= 0 && target != a_call?.LineID)
            {
                var called = NewCall(target, true, a_from, a_callID ?? a_call?.Infos[enumCallInfo.cicallid]);
                if (a_redirecting != null)
                {
                    called.Numbers[enumCallNumbers.CN_Redirecting] = new[] { a_redirecting, "" };
                }
                if (a_call != null)
                {
                    Link(a_call, called);
                }
                if (AutoAnswer)
                {
                    Connect(called);
                }
                else
                {
                    FireSnapShot(target);
                }
            }
            else if (AutoAnswer && a_call != null)
            {
                Connect(a_call);
            }
        }

        private void Connect(PhoneSnapShotCall a_call)
        {
            foreach (var c in new[] { a_call, Partner(a_call) }.Where(c => c != null))
            {
                c.Flags &= ~enumCallStateFlags.cfRINGBACK;
                c.SetState(enumCallStates.CS_CONNECTED_OR_ACTIVE);
                FireSnapShot(c.LineID);
            }
        }

        // the call goes idle (fired once more as idle, then removed); with the partner, the other side hangs up too
        private void EndCall(PhoneSnapShotCall a_call, bool a_withPartner)
        {
            var p = a_withPartner ? Partner(a_call) : null;
            a_call.Partner = 0;
            a_call.SetState(enumCallStates.csIdle);
            if (p != null)
            {
                EndCall(p, false);
                FireSnapShot(p.LineID);
            }
        }

        private bool CheckLine(int a_lineID, TelOptions a_opts)
        {
            if (m_snapShots.ContainsKey(a_lineID))
            {
                return true;
            }
            Error(a_lineID, enumTelErrors.LineOutOfService, "line " + a_lineID + " is not open", a_opts);
            return false;
        }

        private PhoneSnapShotCall CheckCall(int a_hCall, TelOptions a_opts)
        {
            if (m_calls.TryGetValue(a_hCall, out var call) && m_snapShots.ContainsKey(call.LineID))
            {
                return call;
            }
            Error(-1, enumTelErrors.rResultErrorProxy, "unknown call handle " + a_hCall, a_opts);
            return null;
        }
        #endregion

        #region events
        public void EnumConnectionPoints(out IEnumConnectionPoints a_enum)
        {
            throw new NotSupportedException();
        }

        public void FindConnectionPoint(ref Guid a_iid, out IConnectionPoint a_cp)
        {
            PhoneCmdConnectionPoint.Find(m_cp, ref a_iid, out a_cp);
        }

        // OnPhoneSnapShot with a copy of the line's snapshot whose Old is the copy fired before; idle calls leave the line afterwards
        private void FireSnapShot(int a_lineID)
        {
            if (!m_snapShots.TryGetValue(a_lineID, out var live))
            {
                return;
            }
            var snap = (PhoneSnapShotClass)live.get_Clone(null);
            m_fired.TryGetValue(a_lineID, out var old);
            snap.Old = old;
            snap.UpdateChange();
            m_fired[a_lineID] = (PhoneSnapShotClass)snap.get_Clone(null);
            foreach (var c in live.CallList)
            {
                bool idle = c.State == enumCallStates.csIdle;
                CallChanged(a_lineID, c.Handle, (c.Flags & enumCallStateFlags.cfInbound) != 0, c.Numbers[RemoteKey(c)][0], !idle);
                if (idle)
                {
                    live.ClearCall(c.Handle);
                    m_calls.Remove(c.Handle);
                }
            }
            Post("OnPhoneSnapShot", a_lineID, snap);
        }

        private void Success(int a_lineID, TelOptions a_opts)
        {
            Post("OnSuccess", a_lineID, a_opts.Get("Key"), a_opts.Get("ConfKey"), a_opts.Get("AsyncData"));
        }

        // OnErrorNoKeys when the command carried keys, OnError2 when it carried AsyncData, else OnError
        private void Error(int a_lineID, enumTelErrors a_error, string a_text, TelOptions a_opts)
        {
            string key = a_opts.Get("Key"), confKey = a_opts.Get("ConfKey"), async = a_opts.Get("AsyncData");
            if (key != null || confKey != null)
            {
                Post("OnErrorNoKeys", a_lineID, a_error, a_text, key, confKey, async);
            }
            else if (async != null)
            {
                Post("OnError2", a_lineID, a_error, a_text, async);
            }
            else
            {
                Post("OnError", a_lineID, a_error, a_text);
            }
        }

        private void Post(string a_method, params object[] a_args)
        {
            if (SyncEvents)
            {
                m_cp.Invoke(a_method, a_args);
                return;
            }
            lock (m_events)
            {
                m_events.Enqueue(() => m_cp.Invoke(a_method, a_args));
                if (!m_eventsRunning)
                {
                    m_eventsRunning = true;
                    new Thread(PumpEvents) { IsBackground = true, Name = "PhoneCmd events " + GetType().Name }.Start();
                }
            }
        }

        private void PumpEvents()
        {
            while (true)
            {
                Action next;
                lock (m_events)
                {
                    if (m_events.Count == 0)
                    {
                        m_eventsRunning = false;
                        Monitor.PulseAll(m_events);
                        return;
                    }
                    next = m_events.Dequeue();
                }
                next();
            }
        }
        #endregion
    }

    public class PhoneCmdTapi2TelClass : PhoneCmdSimulator
    {
    }

    public class PhoneCmdCstaTelClass : PhoneCmdSimulator
    {
    }
}
