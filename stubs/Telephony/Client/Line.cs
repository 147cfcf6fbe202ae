// Stand-in for the ATT client library: a line, its calls and agent; commands go to the module, state comes from its snapshots.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.Atlas.Telephony.Config;

namespace CALBEREL.Atlas.Telephony
{
    public class ATTLine : IATTLine
    {
        private const int WaitTimeout = 10000;

        private readonly ATTVirtualLine m_vline;
        private readonly ATTLineInfo m_info;
        private readonly object m_mux = new object();
        private PhoneSnapShotClass m_snap;
        private List<ATTCall> m_calls = new List<ATTCall>();
        private bool m_open;

        internal ATTLine(ATTVirtualLine a_vline, ATTLineInfo a_info)
        {
            m_vline = a_vline;
            m_info = a_info;
            Agent = new ATTAgent(this);
        }

        public ATGuid Guid { get { return m_info.Guid; } }
        public string Name { get { return m_info.Name; } }
        public string Address { get { return m_info.Address; } }
        public ATTCallNumber AddressNumber { get { return new ATTCallNumber(m_info.Address, DialParams); } }
        public string ProviderInfo { get { return m_info.ProviderInfo; } }
        public IATTVirtualLine VirtualLine { get { return m_vline; } }
        public bool IsOpen { get { return m_open; } }
        public IATTAgent Agent { get; private set; }
        public enumDeviceFlags Flags { get { return m_info.Flags; } }
        public enumFeatures FeaturesReadonly { get { lock (m_mux) return m_snap?.FeaturesReadonly ?? 0; } }
        public enumFeatureForwardFlags FeatureForwardFlags { get { lock (m_mux) return m_snap?.ForwardFlags ?? 0; } }

        public bool IsInService
        {
            get
            {
                lock (m_mux)
                    return m_open && m_snap != null
                        && (m_snap.LineState & (enumLineStates.CallControlOutOfService | enumLineStates.PhoneOutOfService)) == 0;
            }
        }

        public enumLineStates State
        {
            get
            {
                lock (m_mux)
                {
                    if (m_snap == null)
                        return enumLineStates.LST_OUTOFSERVICE;
                    return m_calls.Any(c => c.State > enumCallStates.CS_NOTACTIVE) ? m_snap.LineState & ~enumLineStates.Onhook : m_snap.LineState | enumLineStates.Onhook;
                }
            }
        }

        // the dial parameters of the line's PBX line (else of its PBX)
        private CnoServiceClass DialParams
        {
            get
            {
                var caps = TelephonyConfigManager.Instance.PBXLineManager.ACSys_Get(Guid);
                return caps == null ? null : TelephonyConfigManager.Instance.DialParamManager.GetCnoService(TelephonyConfigManager.Instance.PBXLineManager.FindDialParamGuid(caps));
            }
        }

        public enumFeatures Features
        {
            get
            {
                enumFeatures f = 0;
                for (int n = 1; n > 0; n <<= 1)
                {
                    if (GetFeatureData((enumFeatures)n, out _) != 0)
                        f |= (enumFeatures)n;
                }
                return f;
            }
        }

        internal void Command(string a_command, TelOptions a_options)
        {
            m_vline.Conn.Client.LineCommand(m_vline.Guid, Guid, a_command, a_options.Options);
        }

        internal void OnSnapShot(byte[] a_data, bool a_update)
        {
            lock (m_mux)
            {
                if (m_snap == null || !a_update)
                    m_snap = new PhoneSnapShotClass();
                m_snap.SerializeIn(a_update ? enumSerializeMode.SEO_INCREMENTAL_UPDATE : enumSerializeMode.SEO_NONE, a_data);
                var calls = new List<ATTCall>();
                foreach (int h in (int[])m_snap.get_Calls(enumSortMode.SM_NONE, enumFilterCalls.FC_ALL, enumCallChange.AC_ANYCHANGE) ?? new int[0])
                {
                    ATGuid.TryParse(Convert.ToString(m_snap.get_CallInfo(h, enumCallInfo.ACI_GUID)), out var g);
                    var call = m_calls.FirstOrDefault(c => c.Guid == g) ?? new ATTCall(this, g);
                    call.State = m_snap.get_CallState(h);
                    call.Handle = h;
                    calls.Add(call);
                }
                m_calls = calls;
            }
        }

        // a copy of the call of the line's snapshot, null if gone
        internal PhoneSnapShotCall SnapShotCall(int a_hCall)
        {
            lock (m_mux)
                return m_snap?.FindCall(a_hCall)?.Clone();
        }

        internal enumAgentStates? SnapShotAgentState
        {
            get { lock (m_mux) return m_snap?.AgentState; }
        }

        internal void OnClosed()
        {
            lock (m_mux)
            {
                m_open = false;
                m_snap = null;
                m_calls = new List<ATTCall>();
            }
        }

        public void Open(ATTEventFilter a_filter, object a_options = null)
        {
            m_vline.Conn.Client.LineOpen(m_vline.Guid, Guid, a_filter, a_options as string);
            m_open = true;
        }

        public Task OpenAsync()
        {
            return Task.Run(() => Open(new ATTEventFilter()));
        }

        public void Close()
        {
            OnClosed();
            m_vline.Conn.Client.LineClose(m_vline.Guid, Guid);
        }

        public bool WaitInService()
        {
            return SpinWait.SpinUntil(() => IsInService || !m_open, WaitTimeout) && IsInService;
        }

        public bool WaitServiceStatus(object a_options = null)
        {
            return SpinWait.SpinUntil(() => m_snap != null || !m_open, WaitTimeout) && m_snap != null;
        }

        public ATTCallList Calls(enumSortMode a_sort, bool a_all)
        {
            lock (m_mux)
                return new ATTCallList(m_calls);
        }

        public IATTCall Find(ATGuid a_call)
        {
            lock (m_mux)
                return m_calls.FirstOrDefault(c => c.Guid == a_call);
        }

        private void MakeCall(string a_command, ATGuid a_call, ATTCallNumber a_numberA, ATTCallNumber a_numberB, ATTMakeCallParams a_params)
        {
            var o = new TelOptions();
            o.SetString("Key", a_call.ToString());
            o.SetString("NumberA", a_numberA?.GetCallNumber());
            o.SetString("Number", a_numberB.GetCallNumber());
            o.SetBool("Incognito", a_params != null && a_params.Incognito);
            o.SetString("UserUserInfo", a_params?.UserUserInfo);
            Command(a_command, o);
        }

        public void MakeCall(ATGuid a_call, ATTCallNumber a_number, ATTMakeCallParams a_params) { MakeCall("MakeCall", a_call, null, a_number, a_params); }
        public void MakePredictiveCall(ATGuid a_call, ATTCallNumber a_numberA, ATTCallNumber a_numberB, ATTMakeCallParams a_params) { MakeCall("MakePredictiveCall", a_call, a_numberA, a_numberB, a_params); }
        public void MakeAssistedCall(ATGuid a_call, ATTCallNumber a_numberA, ATTCallNumber a_numberB, ATTMakeCallParams a_params) { MakeCall("MakeAssistedCall", a_call, a_numberA, a_numberB, a_params); }

        public Task PickupLineAsync(string a_target, ATTMakeCallParams a_params)
        {
            var o = new TelOptions();
            o.SetString("Target", a_target);
            return Task.Run(() => Command("LinePickup", o));
        }

        public void SetFeature(enumFeatures a_feature, enumFeatureStates a_state, string a_data = null)
        {
            var o = new TelOptions();
            o.SetInt("Feature", (int)a_feature);
            o.SetInt("State", (int)a_state);
            o.SetString("Data", a_data);
            Command("SetFeature", o);
        }

        public Task SetFeatureAsync(enumFeatures a_feature, enumFeatureStates a_state, string a_data)
        {
            return Task.Run(() => SetFeature(a_feature, a_state, a_data));
        }

        public enumFeatureStates GetFeatureData(enumFeatures a_feature, out string a_data)
        {
            a_data = null;
            lock (m_mux)
            {
                if (m_snap == null)
                    return 0;
                m_snap.GetFeature(a_feature, out enumFeatureStates state, out object data);
                a_data = data?.ToString();
                return state;
            }
        }

        public ATTForwardDataList GetFeatureForward(enumFeatures a_features, bool a_advanced = false)
        {
            var list = new ATTForwardDataList();
            for (int n = 1; n > 0; n <<= 1)
            {
                if ((n & (int)a_features & (int)Features) == 0)
                    continue;
                var state = GetFeatureData((enumFeatures)n, out string data);
                list.Add(new ATTForwardData((enumFeatures)n, state) { ForwardNumber = new ATTCallNumber(data ?? ""), CallerNumber = new ATTCallNumber("") });
            }
            return list;
        }

        public Task SetFeatureForwardAsync(enumFeatures a_features, ATTForwardDataList a_data)
        {
            return Task.Run(() =>
            {
                foreach (var it in a_data ?? new ATTForwardDataList())
                    SetFeature(it.Type, it.State, it.ForwardNumber?.GetCallNumber());
            });
        }

        public ATTLineSerial SnapShot()
        {
            var serial = new ATTLineSerial { Guid = Guid, Name = Name, Address = Address, State = State };
            serial.Calls.AddRange(Calls(enumSortMode.SM_NONE, true).Select(c => c.SnapShot(enumCallNumberFormat.CNO_BASIC)));
            return serial;
        }

        public override string ToString()
        {
            return $"{Name}({Address})";
        }
    }

    public class ATTCall : IATTCall
    {
        private readonly ATTLine m_line;

        internal ATTCall(ATTLine a_line, ATGuid a_guid)
        {
            m_line = a_line;
            Guid = a_guid;
        }

        public ATGuid Guid { get; private set; }
        public IATTLine Line { get { return m_line; } }
        public enumCallStates State { get; internal set; }
        internal int Handle { get; set; }
        public bool CanRedirect { get { return State == enumCallStates.CS_OFFERED || State == enumCallStates.CS_RINGING; } }

        // the remote party's number: the caller of an inbound call, else the called number
        public ATTCallNumber Number
        {
            get
            {
                var c = m_line.SnapShotCall(Handle);
                return c == null ? null : PartyNumber(c, (c.Flags & enumCallStateFlags.cfInbound) != 0 ? enumCallNumbers.CN_CALLERPARTY : enumCallNumbers.CN_CALLEDPARTY);
            }
        }

        private ATTCallNumber PartyNumber(PhoneSnapShotCall a_call, enumCallNumbers a_type)
        {
            return a_call.Numbers.TryGetValue(a_type, out var n) ? new ATTCallNumber(n[0], m_line) : null;
        }

        private void Command(string a_command, string a_name = null, string a_value = null, int a_mode = 0)
        {
            var o = new TelOptions();
            o.SetString("Call", Guid.ToString());
            if (a_name != null)
                o.SetString(a_name, a_value);
            o.SetInt("Mode", a_mode);
            m_line.Command(a_command, o);
        }

        public void Dial(ATTCallNumber a_number) { Command("Dial", "Number", a_number.GetCallNumber()); }
        public void Drop() { Command("Drop"); }
        public void Hold() { Command("Transfer", a_mode: (int)enumTransferModes.Hold); }
        public void Pickup() { Command("Pickup"); }
        public void Complete(enumCompleteModes a_mode) { Command("Complete", a_mode: (int)a_mode); }
        public void Transfer(enumTransferModes a_mode, string a_target, IATTCall a_targetCall = null)
        {
            if (a_targetCall != null)
                Command("Transfer", "TargetCall", a_targetCall.Guid.ToString(), (int)a_mode);
            else
                Command("Transfer", "Target", a_target, (int)a_mode);
        }

        public Task RedirectAsync(ATTCallNumber a_target, ATTMakeCallParams a_params)
        {
            return Task.Run(() => Transfer(enumTransferModes.Redirect, a_target.GetCallNumber()));
        }

        public ATTCallSerial SnapShot(enumCallNumberFormat a_format)
        {
            var serial = new ATTCallSerial { Guid = Guid, State = State, LineAddress = m_line.Address, LineAddressNumber = m_line.AddressNumber, LineName = m_line.Name };
            var c = m_line.SnapShotCall(Handle);
            if (c == null)
                return serial;
            serial.StateHistory = c.History;
            serial.Flags = serial.FlagsHistory = c.Flags;
            if (c.Infos.TryGetValue(enumCallInfo.cistarttime, out var started) && started is DateTime t)
                serial.TimeStarted = t;
            foreach (var type in new[] { enumCallNumbers.CN_CALLERPARTY, enumCallNumbers.CN_CALLEDPARTY, enumCallNumbers.CN_Redirecting })
            {
                if (c.Numbers.TryGetValue(type, out var n))
                    serial.SetCallParty(new ATTCallParty(type, ATTCallNumber.ExportForSerialization(PartyNumber(c, type), a_format), n[1], 0), null);
            }
            return serial;
        }
    }

    // a line of the FreeSWITCH conference PBX (provider "fs;conference"), as GetAt<ATTConferenceLine> returns it
    public class ATTConferenceLineImpl : ATTLine, Conference.ATTConferenceLine
    {
        internal ATTConferenceLineImpl(ATTVirtualLine a_vline, ATTLineInfo a_info) : base(a_vline, a_info)
        {
        }
    }

    public class ATTAgent : IATTAgent
    {
        private readonly ATTLine m_line;
        private enumAgentStates m_state;
        private string m_agentID, m_agentPIN;

        internal ATTAgent(ATTLine a_line)
        {
            m_line = a_line;
        }

        public bool IsEnabled { get { return m_line.IsOpen; } }
        public bool IsInService { get { return m_line.IsInService; } }
        public enumAgentStates ValidStates { get { return m_state; } }

        // the PBX's agent state from the line's snapshot, else the state last set; a state set goes to the PBX (as the agent logged in last)
        public enumAgentStates State
        {
            get { return m_line.SnapShotAgentState ?? m_state; }
            set
            {
                m_state = value;
                var o = new TelOptions();
                o.SetString("AgentID", m_agentID);
                o.SetString("AgentPIN", m_agentPIN);
                o.SetInt("State", (int)value);
                m_line.Command("SetAgentState", o);
            }
        }

        public void Login(string a_agentID, string a_agentPIN)
        {
            m_agentID = a_agentID;
            m_agentPIN = a_agentPIN;
            var o = new TelOptions();
            o.SetString("AgentID", a_agentID);
            o.SetString("AgentPIN", a_agentPIN);
            m_line.Command("AgentLogin", o);
        }

        public void Logoff()
        {
            m_line.Command("AgentLogoff", new TelOptions());
        }
    }
}
