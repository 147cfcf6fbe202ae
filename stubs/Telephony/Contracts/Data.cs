// Stand-in for the telephony contract library's data types: call numbers, call data, serials, forwarding, filters, FMC data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALBEREL.Atlas.Telephony.Conference;
using CALBEREL.Atlas.Telephony.Fmc;

namespace CALBEREL.Atlas.Telephony
{
    // A phone number, optionally bound to the dialing parameters (CnoServiceClass) that translate it.
    [Serializable]
    public class ATTCallNumber
    {
        private string m_number;
        private string m_hash;
        [NonSerialized]
        private CnoServiceClass m_cno;

        public ATTCallNumber(string a_number)
            : this(a_number, (CnoServiceClass)null)
        {
        }

        public ATTCallNumber(string a_number, CnoServiceClass a_cno, enumCallNumbers a_type = 0, bool a_anonymous = false)
        {
            m_number = a_number ?? "";
            m_cno = a_cno;
            CnoType = a_type;
            Anonymous = a_anonymous;
        }

        // the number in the dialing parameters of a line
        public ATTCallNumber(string a_number, IATTLineBase a_line)
            : this(a_number, a_line?.AddressNumber?.m_cno)
        {
        }

        public static ATTCallNumber CreateFromHashCode(string a_hash, enumCallNumbers a_type)
        {
            return new ATTCallNumber(a_hash, (CnoServiceClass)null, a_type) { m_hash = a_hash };
        }

        public enumCallNumbers CnoType { get; private set; }
        public bool Anonymous { get; private set; }
        public ATGuid CnoServiceGuid { get; set; }
        public bool IsEmpty { get { return string.IsNullOrEmpty(m_number); } }

        public bool IsInternal
        {
            get
            {
                if (IsEmpty)
                    return false;
                if (m_cno != null)
                    return !m_cno.IsExternal(m_number);
                var basic = Basic(m_number);
                return !basic.StartsWith("+") && !basic.StartsWith("0") && basic.Length <= 6;
            }
        }

        public string DisplayNumber
        {
            get { return m_cno != null && !IsEmpty ? m_cno.DialableToDisplay(m_number) : m_number; }
        }

        public string DisplayNumberInternal
        {
            get { return IsInternal ? Basic(m_number) : DisplayNumber; }
        }

        public static string GetDisplayNumber(ATTCallNumber a_number)
        {
            return a_number == null ? "" : a_number.DisplayNumber;
        }

        // canonical form used as the key of line address lookups
        public string GetCnoHash(IATTLineBase a_line = null)
        {
            if (m_hash != null)
                return m_hash;
            if (IsEmpty)
                return "";
            var cno = m_cno ?? a_line?.AddressNumber?.m_cno;
            return cno != null ? cno.DisplayToHashCode(m_number) : Basic(m_number);
        }

        public string GetCallNumber(enumCallNumberFormat a_format = enumCallNumberFormat.CNO_RAW)
        {
            switch (a_format)
            {
                case enumCallNumberFormat.CNO_BASIC:
                case enumCallNumberFormat.Internal:
                    // an internal number as dialled inside the PBX (below the home number of the dial parameters)
                    return m_cno != null && IsInternal ? m_cno.DisplayToDialable(m_number, false, out _, out _) : Basic(m_number);
                case enumCallNumberFormat.xp10_lcn:
                    return GetCnoHash();
                default:
                    return m_number;
            }
        }

        public Tuple<string, bool> TryGetCallNumber(enumCallNumberFormat a_format)
        {
            var s = GetCallNumber(a_format);
            return Tuple.Create(s, !string.IsNullOrEmpty(s));
        }

        public void SetCallNumber(string a_number)
        {
            m_number = a_number ?? "";
            m_hash = null;
        }

        public bool Compare(string a_number, bool a_exact = false, IATTLineBase a_line = null)
        {
            if (a_exact)
                return string.Equals(m_number, a_number);
            return string.Equals(GetCnoHash(a_line), new ATTCallNumber(a_number, m_cno).GetCnoHash(a_line));
        }

        public static string Trace(ATTCallNumber a_number)
        {
            return a_number == null ? "<null>" : $"{a_number.m_number}({a_number.CnoType}{(a_number.m_hash != null ? ", hash" : "")})";
        }

        public static ATTCallNumber ExportForSerialization(ATTCallNumber a_number, enumCallNumberFormat a_format)
        {
            if (a_number == null)
                return null;
            return new ATTCallNumber(a_number.GetCallNumber(a_format), (CnoServiceClass)null, a_number.CnoType, a_number.Anonymous) { CnoServiceGuid = a_number.CnoServiceGuid };
        }

        // digits, leading '+', '*' and '#' only
        private static string Basic(string a_number)
        {
            var sb = new StringBuilder();
            foreach (char c in a_number ?? "")
            {
                if (char.IsDigit(c) || c == '*' || c == '#' || (c == '+' && sb.Length == 0))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public override bool Equals(object a_obj)
        {
            var o = a_obj as ATTCallNumber;
            return o != null && o.CnoType == CnoType && o.GetCnoHash() == GetCnoHash();
        }

        public override int GetHashCode()
        {
            return GetCnoHash().GetHashCode();
        }

        public static bool operator ==(ATTCallNumber a, ATTCallNumber b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(ATTCallNumber a, ATTCallNumber b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return m_number;
        }
    }

    // "Key=Value" lines, the plain serialized form of the ATT data objects
    internal static class ATTDataText
    {
        public static Dictionary<string, string> Parse(string a_text)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in (a_text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                    d[line.Substring(0, i).Trim()] = line.Substring(i + 1);
            }
            return d;
        }

        public static string Get(Dictionary<string, string> a_data, string a_key)
        {
            string s;
            return a_data.TryGetValue(a_key, out s) ? s : null;
        }

        public static void Add(StringBuilder a_sb, string a_key, object a_value)
        {
            if (a_value != null)
                a_sb.Append(a_key).Append('=').Append(a_value).Append("\r\n");
        }

        public static string Guids(ATGuidCollection a_list)
        {
            return a_list == null ? null : string.Join(";", a_list.Cast<object>());
        }

        public static ATGuidCollection Guids(string a_text)
        {
            if (a_text == null)
                return new ATGuidCollection();   // a list the data doesn't hold is empty
            var list = new ATGuidCollection();
            foreach (var s in a_text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ATGuid g;
                if (ATGuid.TryParse(s, out g))
                    list.Add(g);
            }
            return list;
        }
    }

    // The module's data attached to a call (call info CI_ATT_CallData).
    [Serializable]
    public class ATTCallData
    {
        public ATTCallData()
        {
        }

        public ATTCallData(object a_data, CnoServiceClass a_cno)
        {
            var d = ATTDataText.Parse(a_data as string);
            GroupCallKey = ATTDataText.Get(d, "GroupCallKey");
            GroupCallLines = ATTDataText.Guids(ATTDataText.Get(d, "GroupCallLines"));
            LineLines = ATTDataText.Guids(ATTDataText.Get(d, "LineLines"));
            PartnerLines = ATTDataText.Guids(ATTDataText.Get(d, "PartnerLines"));
            RedirectingLines = ATTDataText.Guids(ATTDataText.Get(d, "RedirectingLines"));
            RedirectionLines = ATTDataText.Guids(ATTDataText.Get(d, "RedirectionLines"));
            int t;
            if (int.TryParse(ATTDataText.Get(d, "FmcDeviceType"), out t))
                FmcDeviceType = (ATTFmcDeviceTypes)t;
            PredictiveNumberA = Number(d, "PredictiveNumberA", a_cno);
            PredictiveNumberB = Number(d, "PredictiveNumberB", a_cno);
            AssistedNumberA = Number(d, "AssistedNumberA", a_cno);
            AssistedNumberB = Number(d, "AssistedNumberB", a_cno);
        }

        private static ATTCallNumber Number(Dictionary<string, string> a_data, string a_key, CnoServiceClass a_cno)
        {
            var s = ATTDataText.Get(a_data, a_key);
            return s == null ? null : new ATTCallNumber(s, a_cno);
        }

        public ATTCallData(string a_data, CnoServiceClass a_cno)
            : this((object)a_data, a_cno)
        {
        }

        public string GroupCallKey { get; set; }
        public ATGuidCollection GroupCallLines { get; set; } = new ATGuidCollection();
        public ATGuidCollection LineLines { get; set; } = new ATGuidCollection();
        public ATGuidCollection PartnerLines { get; set; } = new ATGuidCollection();
        public ATGuidCollection RedirectingLines { get; set; } = new ATGuidCollection();
        public ATGuidCollection RedirectionLines { get; set; } = new ATGuidCollection();
        public ATTFmcDeviceTypes FmcDeviceType { get; set; }
        public ATTCallNumber PredictiveNumberA { get; set; }
        public ATTCallNumber PredictiveNumberB { get; set; }
        public ATTCallNumber AssistedNumberA { get; set; }
        public ATTCallNumber AssistedNumberB { get; set; }
        public (ATGuid Line, int Call)? TeamPickupCall { get; set; }

        public ATTCallData Clone()
        {
            string s = null;
            SerializeData(ref s, null);
            return new ATTCallData(s, null);
        }

        public void SerializeData(ref string a_data, CnoServiceClass a_cno)
        {
            var sb = new StringBuilder();
            ATTDataText.Add(sb, "GroupCallKey", GroupCallKey);
            ATTDataText.Add(sb, "GroupCallLines", ATTDataText.Guids(GroupCallLines));
            ATTDataText.Add(sb, "LineLines", ATTDataText.Guids(LineLines));
            ATTDataText.Add(sb, "PartnerLines", ATTDataText.Guids(PartnerLines));
            ATTDataText.Add(sb, "RedirectingLines", ATTDataText.Guids(RedirectingLines));
            ATTDataText.Add(sb, "RedirectionLines", ATTDataText.Guids(RedirectionLines));
            if (FmcDeviceType != ATTFmcDeviceTypes.None)
                ATTDataText.Add(sb, "FmcDeviceType", (int)FmcDeviceType);
            ATTDataText.Add(sb, "PredictiveNumberA", PredictiveNumberA?.GetCallNumber());
            ATTDataText.Add(sb, "PredictiveNumberB", PredictiveNumberB?.GetCallNumber());
            ATTDataText.Add(sb, "AssistedNumberA", AssistedNumberA?.GetCallNumber());
            ATTDataText.Add(sb, "AssistedNumberB", AssistedNumberB?.GetCallNumber());
            a_data = sb.ToString();
        }
    }

    // The calls tracked as one call across lines (call info CI_ATT_CallTracking).
    [Serializable]
    public class ATTCallTracking
    {
        [Serializable]
        public class Call
        {
            public ATGuid Guid;
            public string LineNumber;
            public enumCallStateFlags Flags;
            public enumCallStates States;
        }

        private readonly List<Call> m_calls = new List<Call>();

        public int Count { get { lock (m_calls) return m_calls.Count; } }

        public Call GetCall(ATGuid a_guid)
        {
            lock (m_calls)
                return m_calls.FirstOrDefault(x => x.Guid == a_guid);
        }

        public Call AddCall(ATGuid a_guid)
        {
            lock (m_calls)
            {
                var call = m_calls.FirstOrDefault(x => x.Guid == a_guid);
                if (call == null)
                    m_calls.Add(call = new Call { Guid = a_guid });
                return call;
            }
        }

        public void SerializeData(ref string a_data)
        {
            var sb = new StringBuilder();
            lock (m_calls)
            {
                foreach (var c in m_calls)
                    ATTDataText.Add(sb, "Call", $"{c.Guid};{c.LineNumber};{(int)c.Flags};{(int)c.States}");
            }
            a_data = sb.ToString();
        }
    }

    // One party of a call.
    [Serializable]
    public class ATTCallParty
    {
        public ATTCallParty(enumCallNumbers a_type, ATTCallNumber a_number, string a_name, enumCallStateFlags a_flags)
        {
            Type = a_type;
            Number = a_number;
            Name = a_name;
            Flags = a_flags;
        }

        public enumCallNumbers Type { get; private set; }
        public ATTCallNumber Number { get; private set; }
        public string Name { get; private set; }
        public enumCallStateFlags Flags { get; private set; }
    }

    // Snapshot of one call (journal entries, debug snapshots).
    [Serializable]
    public class ATTCallSerial
    {
        public ATGuid Guid { get; set; }
        public enumCallStates State { get; set; }
        public enumCallStates StateHistory { get; set; }
        public enumCallStateFlags Flags { get; set; }
        public enumCallStateFlags FlagsHistory { get; set; }
        public string LineAddress { get; set; }
        public ATTCallNumber LineAddressNumber { get; set; }
        public string LineName { get; set; }
        public DateTime TimeStarted { get; set; }
        public TimeSpan TimeSpanConnected { get; set; }
        public DateTime TimeFinished { get; set; }
        public List<ATTCallParty> Parties { get; } = new List<ATTCallParty>();

        // one party per type: a party set again replaces the one before
        public void SetCallParty(ATTCallParty a_party, object a_options)
        {
            Parties.RemoveAll(x => x.Type == a_party.Type);
            Parties.Add(a_party);
        }
    }

    // Snapshot of one line (debug snapshots).
    [Serializable]
    public class ATTLineSerial
    {
        public ATGuid Guid { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public enumLineStates State { get; set; }
        public enumFeatures Features { get; set; }
        public List<ATTCallSerial> Calls { get; } = new List<ATTCallSerial>();
    }

    [Serializable]
    public class ATTMakeCallParams
    {
        public bool Incognito { get; set; }
        public string UserUserInfo { get; set; }
        public string CallData { get; set; }
        public string Options { get; set; }
        public (ATGuid Line, ATGuid Call)? TeamPickupCall { get; set; }
    }

    public enum ATTSimpleForwardMode
    {
        None = 0,
        Off = 1,
        All = 2,
        Ext = 3,
        Int = 4,
        DND = 5
    }

    // One forwarding of a line (feature data of FT_CALLFORWARD / FT_BUSY: the forward-to number).
    [Serializable]
    public class ATTForwardData
    {
        public ATTForwardData(enumFeatures a_type, enumFeatureStates a_state)
        {
            Type = a_type;
            State = a_state;
        }

        public ATTForwardData(enumFeatures a_type, enumFeatureStates a_state, object a_data, CnoServiceClass a_cno)
            : this(a_type, a_state)
        {
            if (!string.IsNullOrEmpty(a_data as string))
                ForwardNumber = new ATTCallNumber((string)a_data, a_cno);
        }

        public enumFeatures Type { get; set; }
        public enumFeatureStates State { get; set; }
        public enumFeatureForwardFlags Flags { get; set; }
        public enumFeatureForwardFlags Mode { get; set; }
        public ATTCallNumber ForwardNumber { get; set; }
        public ATTCallNumber CallerNumber { get; set; }

        private ATTSimpleForwardMode? m_simpleMode;
        public ATTSimpleForwardMode SimpleMode
        {
            get
            {
                if (m_simpleMode != null)
                    return m_simpleMode.Value;
                if (State != enumFeatureStates.ON)
                    return ATTSimpleForwardMode.Off;
                return (Type & enumFeatures.FT_BUSY) != 0 && (Type & enumFeatures.FT_CALLFORWARD) == 0 ? ATTSimpleForwardMode.DND : ATTSimpleForwardMode.All;
            }
            set { m_simpleMode = value; }
        }
    }

    [Serializable]
    public class ATTForwardDataList : List<ATTForwardData>
    {
        public static ATTForwardDataList Create(ATTSimpleForwardMode a_mode, ATTCallNumber a_number)
        {
            bool on = a_mode != ATTSimpleForwardMode.None && a_mode != ATTSimpleForwardMode.Off;
            var type = a_mode == ATTSimpleForwardMode.DND ? enumFeatures.FT_BUSY : enumFeatures.FT_CALLFORWARD;
            return new ATTForwardDataList { new ATTForwardData(type, on ? enumFeatureStates.ON : enumFeatureStates.OFF) { ForwardNumber = a_number, SimpleMode = a_mode } };
        }

        // the active simple forwarding, null if none
        public ATTForwardData FindSimpleMode()
        {
            return this.FirstOrDefault(x => x.SimpleMode != ATTSimpleForwardMode.None && x.SimpleMode != ATTSimpleForwardMode.Off);
        }
    }

    [Flags]
    public enum ATTQueryFilter
    {
        All = 0,
        LinesTelephony = 0x1,
        CallableLinesTelephony = 0x3,
        LinesAgent = 0x4
    }

    // Which snapshot changes a client wants to receive.
    [Serializable]
    public class ATTEventFilter
    {
        public enumEventFilter EventFilter;
        public enumLineChange LineChangeFilter;
        public enumPhoneChange PhoneChangeFilter;
        public enumFeatures FeatureFilter;
        public enumAgentChange AgentChangeFilter;
        public enumCallChange CallChangeFilter;
        public enumCallInfo CallInfoFilter;
        public enumCallNumbers CallNumberFilter;
    }

    public enum ATTDialCommand
    {
        AddPbxLine = 1,
        RemovePbxLine = 2
    }

    public enum ATTFollowMe
    {
        Ignore = 0,
        OFF = 1,
        ON = 2,
        InactiveFollowing = 3,
        ActiveFollowing = 4
    }

    // FMC data of a line (feature data of FEATURE_FORWARDDATA, "Key=Value" lines).
    [Serializable]
    public class ATTFmcData
    {
        public ATTFmcData(enumFeatureStates a_state, ATTCallNumber a_number, string a_followMeFwdNr, bool a_followMe, ATTFollowMe a_followMeState, bool a_softphone)
        {
            State = a_state;
            FmcNumber = a_number;
            FollowMeFwdNr = a_followMeFwdNr;
            FollowMe = a_followMe;
            FollowMeState = a_followMeState;
            Softphone = a_softphone;
        }

        public ATTFmcData(enumFeatureStates a_state, object a_data, CnoServiceClass a_cno)
        {
            State = a_state;
            var d = ATTDataText.Parse(a_data as string);
            var number = ATTDataText.Get(d, "Number");
            if (!string.IsNullOrEmpty(number))
                FmcNumber = new ATTCallNumber(number, a_cno);
            FollowMeFwdNr = ATTDataText.Get(d, "FollowMeFwdNr");
            FollowMe = ATTDataText.Get(d, "FollowMe") == "1";
            ATTFollowMe fm;
            if (Enum.TryParse(ATTDataText.Get(d, "FollowMeState"), out fm))
                FollowMeState = fm;
            Softphone = ATTDataText.Get(d, "Softphone") == "1";
            int n;
            if (int.TryParse(ATTDataText.Get(d, "FmcDeviceFlags"), out n))
                FmcDeviceFlags = n;
            if (int.TryParse(ATTDataText.Get(d, "SoftphoneDeviceTypes"), out n))
                SoftphoneDeviceTypes = (ATTFmcDeviceTypes)n;
            SipUserName = ATTDataText.Get(d, "SipUserName");
            SipPassword = ATTDataText.Get(d, "SipPassword");
            Tag = ATTDataText.Get(d, "Tag");
            foreach (var kv in d.Where(x => x.Key.StartsWith("Softphone.")))
                SoftphoneClientIdentities[Guid.Parse(kv.Key.Substring(10))] = kv.Value;
        }

        public enumFeatureStates State { get; set; }
        public ATTCallNumber FmcNumber { get; set; }
        public string FollowMeFwdNr { get; set; }
        public bool FollowMe { get; set; }
        public ATTFollowMe FollowMeState { get; set; }
        public bool Softphone { get; set; }
        public int FmcDeviceFlags { get; set; }
        public ATTFmcDeviceTypes SoftphoneDeviceTypes { get; set; }
        public Dictionary<Guid, string> SoftphoneClientIdentities { get; } = new Dictionary<Guid, string>();
        public ATTCallNumber FallbackNumber { get; set; }
        public string SipUserName { get; set; }
        public string SipPassword { get; set; }
        public string Tag { get; set; }

        public void SerializeData(ref string a_data, CnoServiceClass a_cno)
        {
            var sb = new StringBuilder();
            ATTDataText.Add(sb, "Number", FmcNumber?.GetCallNumber());
            ATTDataText.Add(sb, "FollowMeFwdNr", FollowMeFwdNr);
            ATTDataText.Add(sb, "FollowMe", FollowMe ? "1" : "0");
            ATTDataText.Add(sb, "FollowMeState", FollowMeState);
            ATTDataText.Add(sb, "Softphone", Softphone ? "1" : "0");
            ATTDataText.Add(sb, "FmcDeviceFlags", FmcDeviceFlags);
            ATTDataText.Add(sb, "SoftphoneDeviceTypes", (int)SoftphoneDeviceTypes);
            ATTDataText.Add(sb, "SipUserName", SipUserName);
            ATTDataText.Add(sb, "SipPassword", SipPassword);
            ATTDataText.Add(sb, "Tag", Tag);
            foreach (var kv in SoftphoneClientIdentities)
                ATTDataText.Add(sb, "Softphone." + kv.Key, kv.Value);
            a_data = sb.ToString();
        }
    }

    // Operation state of a PBX line as shown to the admin.
    public enum ATTPBXLineState
    {
        Unknown = 0,
        Disabled = 1,
        PhoneDisabled = 2,
        OperationRunning = 3,
        OperationInService = 4,
        ReopenRunningInService = 5,
        OperationClosed = 6,
        MobileClosed = 7,
        ErrorClosed = 8,
        NetworkServiceFailed = 9,
        TelephonyServiceFailed = 10
    }

    [Serializable]
    public class ATTAuxSrvEventsData
    {
        public string Key { get; set; }
        public string Xml { get; set; }
        public string AuxXml { get; set; }
        public enumAuxSrvFlags Flags { get; set; }
    }

    [Serializable]
    public class ATTAuxSrvEventsDataList : List<ATTAuxSrvEventsData>
    {
    }

    public static class ATTLineExtensions
    {
        // lines of the FMC PBX (provider info "fmc"/"...;fmc")
        public static bool IsFmcLine(this IATTLineBase a_line)
        {
            return a_line?.ProviderInfo != null && a_line.ProviderInfo.IndexOf("fmc", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // the conference line of the FreeSWITCH conference PBX (provider info "fs;conference")
        public static bool IsConfernceLine(this IATTLineBase a_line)
        {
            return a_line is ATTConferenceLine || (a_line?.ProviderInfo != null && a_line.ProviderInfo.IndexOf("conference", StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}

namespace CALBEREL.Atlas.Telephony.Fmc
{
    [Flags]
    public enum ATTFmcDeviceTypes
    {
        None = 0,
        Office = 0x1,
        Homeoffice = 0x2,
        Mobile = 0x4,
        Custom1 = 0x8,
        Custom2 = 0x10,
        SoftphoneDesktop = 0x20,
        SoftphoneMobile = 0x40,
        SoftphoneClient = 0x80,
        SoftphoneWebRTC = 0x100
    }

    public static class ATTFmcDeviceTypesExtensions
    {
        public static bool IsSoftphoneType(this ATTFmcDeviceTypes a_type)
        {
            return (a_type & (ATTFmcDeviceTypes.SoftphoneDesktop | ATTFmcDeviceTypes.SoftphoneMobile | ATTFmcDeviceTypes.SoftphoneClient | ATTFmcDeviceTypes.SoftphoneWebRTC)) != 0;
        }
    }

    public enum ATTFmcAutoDeviceSelection
    {
        None = 0,
        DialUsedDevice = 1,
        DialPara4ElseWhisper = 2,
        DialPara64ElseWhisper = 3,
        DialPara4ElseBusy = 4
    }

    // The FMC device a user selected; its flags: device type in the low 16 bits, ringing types in the high 16 bits.
    [Serializable]
    public class ATTFmcDeviceSelection
    {
        public ATTFmcDeviceSelection(ATTFmcDeviceTypes a_type, bool? a_followMe, ATTFmcDeviceTypes a_ringingTypes)
        {
            Type = a_type;
            FollowMe = a_followMe;
            RingingTypes = a_ringingTypes;
        }

        public ATTFmcDeviceTypes Type { get; private set; }
        public bool? FollowMe { get; private set; }
        public ATTFmcDeviceTypes RingingTypes { get; private set; }
        public int FmcDeviceFlags { get { return (int)Type | ((int)RingingTypes << 16); } }

        public bool GetFollowMe()
        {
            return FollowMe == true;
        }

        public static Tuple<ATTFmcDeviceTypes, ATTFmcDeviceTypes> ParseFmcDeviceFlags(int a_flags)
        {
            return Tuple.Create((ATTFmcDeviceTypes)(a_flags & 0xFFFF), (ATTFmcDeviceTypes)((a_flags >> 16) & 0xFFFF));
        }

        public override string ToString()
        {
            return $"{Type} (followMe={FollowMe}, ringing={RingingTypes})";
        }
    }

    // The FMC devices (numbers per type) of a user.
    [Serializable]
    public class ATTFmcDeviceList
    {
        public Dictionary<ATTFmcDeviceTypes, string> Numbers { get; } = new Dictionary<ATTFmcDeviceTypes, string>();
        public ATTFmcAutoDeviceSelection SoftphoneAutoDeviceSelection { get; set; }

        public bool IsTypeAvailable(ATTFmcDeviceTypes a_type)
        {
            return Numbers.ContainsKey(a_type);
        }

        public string GetCallNumberForType(ATTFmcDeviceTypes a_type)
        {
            string s;
            return Numbers.TryGetValue(a_type, out s) ? s : null;
        }
    }

    [Serializable]
    public class ATTFmcSipSoftphoneData
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
