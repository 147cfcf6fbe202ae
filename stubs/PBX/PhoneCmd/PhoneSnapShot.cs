// Stand-in for the PhoneCmd snapshot object (PhoneSnapShotClass): the state of one line and its calls, with changes against the previous snapshot, caps masks, clone and serialization.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace CALBEREL.Atlas.Telephony
{
    public interface IPhoneSnapShot
    {
        enumLineStates LineState { get; set; }
        enumPhoneStates PhoneState { get; set; }
        enumCallStates get_CallState(int a_hCall);
        void set_CallState(int a_hCall, enumCallStates a_state);
        enumCallStates get_CallStateHistory(int a_hCall);
        object get_CallInfo(int a_hCall, enumCallInfo a_info);
        void set_CallInfo(int a_hCall, enumCallInfo a_info, object a_value);
        string get_CallNumber(int a_hCall, enumCallNumbers a_type);
    }

    public interface IPhoneSnapShot2 : IPhoneSnapShot
    {
        IProperty get_LineProperty(string a_name);
    }

    public interface PhoneSnapShot : IPhoneSnapShot2
    {
        string get_EnumString(int a_value, string a_enumName);
    }

    // outgoing interface of the snapshot (number editing for the module's security filter)
    [Guid("5C0C1A4E-3B1E-4F6B-9A52-0B8C2E7D1F01")]
    public interface _IPhoneSnapShotEvents
    {
        void OnEditCallNumber(PhoneSnapShot pSnapShot, int hCall, enumCallNumbers NumberType, ref string pNumber, ref string pName, ref bool pChanged);
        void OnEditFeatureNumber(PhoneSnapShot pSnapShot, int LineID, enumFeatures Feature, ref string pNumber, ref bool pChanged);
    }

    // the value of get_CallFlags: usable as enumCallStateFlags, as int and cast to enumCallFlags
    public readonly struct CallFlagsValue
    {
        private readonly int m_value;

        public CallFlagsValue(enumCallStateFlags a_flags)
        {
            m_value = (int)a_flags;
        }

        public static implicit operator enumCallStateFlags(CallFlagsValue a_v) => (enumCallStateFlags)a_v.m_value;
        public static implicit operator int(CallFlagsValue a_v) => a_v.m_value;
        public static explicit operator enumCallFlags(CallFlagsValue a_v) => (enumCallFlags)a_v.m_value;
        public override string ToString() => m_value.ToString();
    }

    public sealed class ComIndexer<TKey, TValue>
    {
        private readonly Func<TKey, TValue> m_get;

        public ComIndexer(Func<TKey, TValue> a_get)
        {
            m_get = a_get;
        }

        public TValue this[TKey a_key] => m_get(a_key);
    }

    public sealed class CallInfoIndexer
    {
        private readonly PhoneSnapShotClass m_snap;

        public CallInfoIndexer(PhoneSnapShotClass a_snap)
        {
            m_snap = a_snap;
        }

        public string this[int a_hCall, enumCallInfo a_info]
        {
            get { return m_snap.get_CallInfo(a_hCall, a_info) as string; }
            set { m_snap.set_CallInfo(a_hCall, a_info, value); }
        }
    }

    public class PhoneSnapShotCall
    {
        public int Handle;
        public int LineID;
        public int Partner;
        public enumCallStates State;
        public enumCallStates History;
        public enumCallStateFlags Flags;
        public enumTransferModes TransferModes;
        public Dictionary<enumCallNumbers, string[]> Numbers = new Dictionary<enumCallNumbers, string[]>();
        public Dictionary<enumCallInfo, object> Infos = new Dictionary<enumCallInfo, object>();
        public bool IsNew;
        public bool IsChanged;
        public enumCallChange Change;
        public enumCallNumbers NumberChange;
        public enumCallInfo InfoChange;

        public void SetState(enumCallStates a_state)
        {
            State = a_state;
            History |= a_state;
        }

        public PhoneSnapShotCall Clone()
        {
            var c = (PhoneSnapShotCall)MemberwiseClone();
            c.Numbers = Numbers.ToDictionary(x => x.Key, x => (string[])x.Value.Clone());
            c.Infos = new Dictionary<enumCallInfo, object>(Infos);
            return c;
        }
    }

    public class PhoneSnapShotClass : PhoneSnapShot, IConnectionPointContainer
    {
        private const int CapsMask = unchecked((int)0xFFF00000);
        private static readonly Guid s_eventsIid = typeof(_IPhoneSnapShotEvents).GUID;

        private object m_mux = new object();
        private SortedDictionary<int, PhoneSnapShotCall> m_calls = new SortedDictionary<int, PhoneSnapShotCall>();
        private Dictionary<enumFeatures, Tuple<enumFeatureStates, object>> m_features = new Dictionary<enumFeatures, Tuple<enumFeatureStates, object>>();
        private PropertyBag m_props = new PropertyBag();
        private List<string> m_agentKeys = new List<string>();
        private int m_lineChange, m_phoneChange, m_featureChange, m_agentChange;
        private PhoneCmdConnectionPoint m_cp;

        public PhoneSnapShotClass()
        {
            m_cp = new PhoneCmdConnectionPoint(s_eventsIid, this);
        }

        #region line
        public int LineID { get; set; }
        public enumLineStates LineState { get; set; }
        public enumPhoneStates PhoneState { get; set; }
        public enumLineStates LineCaps { get; set; }
        public enumPhoneStates PhoneCaps { get; set; }
        public enumFeatures FeaturesReadonly { get; set; }
        public enumFeatureForwardFlags ForwardFlags { get; set; }
        public enumLinePickupFlags PickupFlags { get; set; }
        public enumTransferModes TransferModes { get; set; }
        public enumCompleteModes CompleteModes { get; set; }
        public enumCallInfo CallInfoCaps { get; set; }
        public enumCallInfo CallInfosReadonly { get; set; }
        public enumAgentStates AgentState { get; set; }
        public string AgentActivity { get; set; }
        public List<string> AgentKeys => m_agentKeys;
        public PhoneSnapShot Old { get; set; }

        public IProperty get_LineProperty(string a_name) => m_props.Get(a_name);
        public IProperty IPhoneSnapShot2_get_LineProperty(string a_name) => m_props.Get(a_name);
        public ComIndexer<string, IProperty> LineProperty => new ComIndexer<string, IProperty>(get_LineProperty);

        public int GetLineProperty(string a_name, int a_default)
        {
            return m_props.Get(a_name).Value is int n ? n : a_default;
        }

        public void GetFeature(enumFeatures a_feature, out enumFeatureStates a_state, out object a_data)
        {
            lock (m_mux)
            {
                if (!m_features.TryGetValue(a_feature, out var f))
                {
                    f = Tuple.Create(enumFeatureStates.UNKNOWN, (object)null);   // a feature the PBX never set is not reported
                }
                a_state = f.Item1;
                a_data = f.Item2;
            }
        }

        public void SetFeature(enumFeatures a_feature, enumFeatureStates a_state, object a_data)
        {
            lock (m_mux) m_features[a_feature] = Tuple.Create(a_state, a_data);
        }

        public void GetAgentState(out enumAgentStates a_state, out enumAgentStates a_state2, out enumAgentStates a_state3)
        {
            a_state = a_state2 = a_state3 = AgentState;
        }

        public void GetAgentActivity(out string a_activity, out IStrings a_keys)
        {
            a_activity = AgentActivity;
            a_keys = new Strings(m_agentKeys);
        }

        public void GetChange(ref enumLineChange a_line, ref enumPhoneChange a_phone, ref enumFeatures a_features, ref enumAgentChange a_agent)
        {
            a_line = (enumLineChange)m_lineChange;
            a_phone = (enumPhoneChange)m_phoneChange;
            a_features = (enumFeatures)m_featureChange;
            a_agent = (enumAgentChange)m_agentChange;
        }

        public string get_EnumString(int a_value, string a_enumName)
        {
            var name = a_enumName.StartsWith("TEXT") ? a_enumName.Substring(4) : a_enumName;
            var type = typeof(PhoneSnapShotClass).Assembly.GetType("CALBEREL.Atlas.Telephony." + name);
            return type != null && type.IsEnum ? Enum.ToObject(type, a_value).ToString() : a_value.ToString();
        }
        #endregion

        #region calls
        public IEnumerable<PhoneSnapShotCall> CallList
        {
            get { lock (m_mux) return m_calls.Values.ToList(); }
        }

        public PhoneSnapShotCall FindCall(int a_hCall)
        {
            lock (m_mux) return m_calls.TryGetValue(a_hCall, out var c) ? c : null;
        }

        public void AddCall(PhoneSnapShotCall a_call)
        {
            lock (m_mux) m_calls[a_call.Handle] = a_call;
        }

        private PhoneSnapShotCall Call(int a_hCall)
        {
            return FindCall(a_hCall) ?? throw new COMException("invalid call handle " + a_hCall, unchecked((int)0x80070057));
        }

        public enumCallStates get_CallState(int a_hCall) => Call(a_hCall).State;
        public void set_CallState(int a_hCall, enumCallStates a_state) => Call(a_hCall).SetState(a_state);
        public ComIndexer<int, enumCallStates> CallState => new ComIndexer<int, enumCallStates>(get_CallState);
        public enumCallStates get_CallStateHistory(int a_hCall) => Call(a_hCall).History;
        public CallFlagsValue get_CallFlags(int a_hCall) => new CallFlagsValue(Call(a_hCall).Flags);
        public ComIndexer<int, enumCallStateFlags> CallFlags => new ComIndexer<int, enumCallStateFlags>(h => Call(h).Flags);
        public void set_TransferModes(int a_hCall, enumTransferModes a_modes) => Call(a_hCall).TransferModes = a_modes;
        public CallInfoIndexer CallInfo => new CallInfoIndexer(this);

        public string get_CallNumber(int a_hCall, enumCallNumbers a_type)
        {
            return Call(a_hCall).Numbers.TryGetValue(a_type, out var n) ? n[0] : "";
        }

        public object get_CallInfo(int a_hCall, enumCallInfo a_info)
        {
            var c = Call(a_hCall);
            if (a_info == enumCallInfo.cicallstateflags)
            {
                return c.Flags;
            }
            return c.Infos.TryGetValue(a_info, out var v) ? v : null;
        }

        // Missing or null removes the value
        public void set_CallInfo(int a_hCall, enumCallInfo a_info, object a_value)
        {
            var c = Call(a_hCall);
            if (a_value == null || a_value == Type.Missing)
            {
                c.Infos.Remove(a_info);
            }
            else
            {
                c.Infos[a_info] = a_value;
            }
        }

        public void ClearCall(int a_hCall)
        {
            lock (m_mux)
            {
                if (a_hCall == 0)
                {
                    m_calls.Clear();
                }
                else
                {
                    m_calls.Remove(a_hCall);
                }
            }
        }

        public void GetCallChange(int a_hCall, out enumCallChange a_change, out enumCallNumbers a_numbers, out enumCallInfo a_infos)
        {
            var c = Call(a_hCall);
            a_change = c.Change;
            a_numbers = c.NumberChange;
            a_infos = c.InfoChange;
        }

        private static bool Has<T>(T a_value, T a_bit) where T : Enum
        {
            long bit = Convert.ToInt64(a_bit);
            return bit != 0 && (Convert.ToInt64(a_value) & bit) == bit;
        }

        private static bool IsAnyChange(enumCallChange a_change)
        {
            return a_change == 0 || a_change == enumCallChange.AC_ANYCHANGE || (int)a_change == -1;
        }

        private static bool IsIdle(PhoneSnapShotCall a_call)
        {
            return a_call.State == enumCallStates.csIdle || a_call.State == enumCallStates.Disconnected;
        }

        private static bool Matches(PhoneSnapShotCall a_call, enumFilterCalls a_filter, enumCallChange a_change)
        {
            if (a_filter == 0 || Has(a_filter, enumFilterCalls.FC_ALL))
            {
                return true;
            }
            bool changed = a_call.IsChanged && (IsAnyChange(a_change) || (a_call.Change & a_change) != 0);
            return (Has(a_filter, enumFilterCalls.FC_NEWCALLS_TAGGED) && a_call.IsNew)
                || ((Has(a_filter, enumFilterCalls.FC_CHANGEDCALLS_NEW) || Has(a_filter, enumFilterCalls.FC_CHANGEDCALLS_TAGGED)) && changed)
                || (Has(a_filter, enumFilterCalls.FC_IDLECALLS) && IsIdle(a_call))
                || (Has(a_filter, enumFilterCalls.enumFilterCalls_Connected) && (a_call.State & enumCallStates.CS_CONNECTED_OR_ACTIVE) != 0)
                || (Has(a_filter, enumFilterCalls.enumFilterCalls_Alerting) && (a_call.State & (enumCallStates.CS_ALERTING | enumCallStates.CS_OFFERED | enumCallStates.CS_RINGING)) != 0)
                || (Has(a_filter, enumFilterCalls.fcgroupcalls) && (a_call.Flags & enumCallStateFlags.cfConference) != 0);
        }

        // the handles of the calls the filter selects, in creation order
        public object get_Calls(enumSortMode a_sort, enumFilterCalls a_filter, enumCallChange a_change)
        {
            lock (m_mux)
            {
                return m_calls.Values.Where(c => Matches(c, a_filter, a_change)).Select(c => c.Handle).ToArray();
            }
        }
        #endregion

        #region changes
        // sets the change marks of the line, features, agent and calls against Old
        public void UpdateChange()
        {
            lock (m_mux)
            {
                var old = Old as PhoneSnapShotClass;
                m_lineChange = (int)(LineState ^ (old?.LineState ?? 0));
                m_phoneChange = (int)(PhoneState ^ (old?.PhoneState ?? 0));
                m_agentChange = (int)(AgentState ^ (old?.AgentState ?? 0));
                m_featureChange = 0;
                foreach (var f in m_features)
                {
                    Tuple<enumFeatureStates, object> o = null;
                    if (old == null || !old.m_features.TryGetValue(f.Key, out o) || o.Item1 != f.Value.Item1 || !Equals(o.Item2, f.Value.Item2))
                    {
                        m_featureChange |= (int)f.Key;
                    }
                }
                foreach (var c in m_calls.Values)
                {
                    var oc = old?.FindCall(c.Handle);
                    c.IsNew = oc == null;
                    c.NumberChange = 0;
                    c.InfoChange = 0;
                    c.Change = 0;
                    foreach (var n in c.Numbers)
                    {
                        if (oc == null || !oc.Numbers.TryGetValue(n.Key, out var on) || !on.SequenceEqual(n.Value))
                        {
                            c.NumberChange |= n.Key;
                        }
                    }
                    foreach (var i in c.Infos)
                    {
                        if (oc == null || !oc.Infos.TryGetValue(i.Key, out var oi) || !Equals(oi, i.Value))
                        {
                            c.InfoChange |= i.Key;
                        }
                    }
                    if (c.InfoChange != 0 || c.NumberChange != 0)
                    {
                        c.Change |= enumCallChange.AC_NEW_CALLINFO;
                    }
                    if (oc == null || oc.Flags != c.Flags)
                    {
                        c.Change |= enumCallChange.enumCallChange_Flags;
                    }
                    c.IsChanged = oc == null || oc.State != c.State || c.Change != 0;
                }
            }
        }

        public bool HasEvents(enumEventFilter a_filter, enumLineChange a_line, enumPhoneChange a_phone, enumFeatures a_features, enumAgentChange a_agent, enumCallChange a_call, enumCallInfo a_infos, enumCallNumbers a_numbers)
        {
            lock (m_mux)
            {
                return (m_lineChange & (int)a_line) != 0 || (m_phoneChange & (int)a_phone) != 0
                    || (m_featureChange & (int)a_features) != 0 || (m_agentChange & (int)a_agent) != 0
                    || m_calls.Values.Any(c => c.IsNew || (c.Change & a_call) != 0 || (c.InfoChange & a_infos) != 0 || (c.NumberChange & a_numbers) != 0);
            }
        }
        #endregion

        #region caps masks (security)
        public void ModifyLineCaps(enumLineStates a_lineCaps, enumFeatures a_features, enumFeatures a_featuresReadonly, enumFeatureForwardFlags a_forwardFlags,
            enumLinePickupFlags a_pickupFlags, enumTransferModes a_transferModes, enumCompleteModes a_completeModes, enumCallInfo a_callInfos, enumCallInfo a_callInfosReadonly, bool a_bUpdate)
        {
            LineCaps &= a_lineCaps;
            if (m_props.Get("Features").Value is int f)
            {
                m_props.Get("Features").Value = f & (int)a_features;
            }
            FeaturesReadonly |= a_featuresReadonly;
            ForwardFlags &= a_forwardFlags;
            PickupFlags &= a_pickupFlags;
            TransferModes &= a_transferModes;
            CompleteModes &= a_completeModes;
            CallInfoCaps &= a_callInfos;
            CallInfosReadonly |= a_callInfosReadonly;
        }

        public void ModifyPhoneCaps(enumPhoneStates a_phoneCaps, bool a_bUpdate)
        {
            PhoneCaps &= a_phoneCaps;
        }

        public void ModifyFeatures(enumFeatures a_mask, bool a_bUpdate)
        {
            lock (m_mux)
            {
                foreach (var f in m_features.Keys.Where(k => (k & a_mask) == 0).ToList())
                {
                    m_features.Remove(f);
                }
            }
        }

        // masks the caps bits (high 12 bits) of the call flags and the call's transfer modes
        public void ModifyCallCaps(enumCallStateFlags a_callCaps, enumTransferModes a_transferModes, bool a_bUpdate)
        {
            foreach (var c in CallList)
            {
                c.Flags &= a_callCaps | (enumCallStateFlags)~CapsMask;
                c.TransferModes &= a_transferModes;
            }
        }

        public void ModifyCallInfos(enumCallInfo a_mask, bool a_bUpdate)
        {
            foreach (var c in CallList)
            {
                foreach (var i in c.Infos.Keys.Where(k => (k & a_mask) == 0).ToList())
                {
                    c.Infos.Remove(i);
                }
            }
        }
        #endregion

        #region number editing events
        /// <summary>
        /// Throws NotSupportedException in this stub.
        /// IConnectionPointContainer.EnumConnectionPoints returns an enumerator over the
        /// container's connection points, so here FindConnectionPoint with the events IID is the
        /// only way in.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints a_enum)
        {
            throw new NotSupportedException();
        }

        public void FindConnectionPoint(ref Guid a_iid, out IConnectionPoint a_cp)
        {
            PhoneCmdConnectionPoint.Find(m_cp, ref a_iid, out a_cp);
        }

        // offers each number to the advised sinks; options "NewCallsOnly"/"TaggedCallsOnly" or an update limit it to the changed calls
        public void FireEditNumberEvents(string a_options, bool a_bUpdate)
        {
            var opts = new TelOptions(a_options);
            bool changedOnly = a_bUpdate || opts.GetBool("NewCallsOnly", false) || opts.GetBool("TaggedCallsOnly", false);
            foreach (_IPhoneSnapShotEvents sink in m_cp.Sinks)
            {
                foreach (var c in CallList.Where(x => !changedOnly || x.IsChanged))
                {
                    foreach (var key in c.Numbers.Keys.ToList())
                    {
                        var n = c.Numbers[key];
                        string number = n[0], name = n[1];
                        bool changed = false;
                        sink.OnEditCallNumber(this, c.Handle, key, ref number, ref name, ref changed);
                        if (changed)
                        {
                            c.Numbers[key] = new[] { number, name };
                        }
                    }
                }
                lock (m_mux)
                {
                    foreach (var f in m_features.ToList().Where(x => x.Value.Item2 is string))
                    {
                        string number = (string)f.Value.Item2;
                        bool changed = false;
                        sink.OnEditFeatureNumber(this, LineID, f.Key, ref number, ref changed);
                        if (changed)
                        {
                            m_features[f.Key] = Tuple.Create(f.Value.Item1, (object)number);
                        }
                    }
                }
            }
        }
        #endregion

        #region clone, update, serialize
        // options: CloneOld (with the previous snapshot), NoCalls (without calls)
        public object get_Clone(object a_options)
        {
            var opts = new TelOptions(a_options);
            lock (m_mux)
            {
                var c = (PhoneSnapShotClass)MemberwiseClone();
                c.m_mux = new object();
                c.m_cp = new PhoneCmdConnectionPoint(s_eventsIid, c);
                c.m_calls = new SortedDictionary<int, PhoneSnapShotCall>(opts.GetBool("NoCalls", false) ? new Dictionary<int, PhoneSnapShotCall>() : m_calls.ToDictionary(x => x.Key, x => x.Value.Clone()));
                c.m_features = new Dictionary<enumFeatures, Tuple<enumFeatureStates, object>>(m_features);
                c.m_agentKeys = new List<string>(m_agentKeys);
                c.m_props = new PropertyBag();
                foreach (Property p in m_props)
                {
                    var np = c.m_props.Get(p.Name);
                    np.Value = p.Value;
                    np.DefaultValue = p.DefaultValue;
                    np.Flags = p.Flags;
                }
                c.Old = opts.GetBool("CloneOld", false) ? (PhoneSnapShot)(Old as PhoneSnapShotClass)?.get_Clone(null) : null;
                return c;
            }
        }

        // takes over the state of a newer snapshot; option UpdateExistingCallsOnly keeps out calls this one does not have
        public void Update(PhoneSnapShotClass a_newer, enumSerializeMode a_mode, object a_options)
        {
            bool existingOnly = new TelOptions(a_options).GetBool("UpdateExistingCallsOnly", false);
            var n = (PhoneSnapShotClass)a_newer.get_Clone(null);
            lock (m_mux)
            {
                var calls = n.m_calls;
                if (existingOnly)
                {
                    foreach (var h in calls.Keys.Where(h => !m_calls.ContainsKey(h)).ToList())
                    {
                        calls.Remove(h);
                    }
                }
                Old = (PhoneSnapShot)get_Clone(null);
                CopyFrom(n);
            }
        }

        private void CopyFrom(PhoneSnapShotClass a_src)
        {
            LineID = a_src.LineID;
            LineState = a_src.LineState;
            PhoneState = a_src.PhoneState;
            LineCaps = a_src.LineCaps;
            PhoneCaps = a_src.PhoneCaps;
            FeaturesReadonly = a_src.FeaturesReadonly;
            ForwardFlags = a_src.ForwardFlags;
            PickupFlags = a_src.PickupFlags;
            TransferModes = a_src.TransferModes;
            CompleteModes = a_src.CompleteModes;
            CallInfoCaps = a_src.CallInfoCaps;
            CallInfosReadonly = a_src.CallInfosReadonly;
            AgentState = a_src.AgentState;
            AgentActivity = a_src.AgentActivity;
            m_agentKeys = a_src.m_agentKeys;
            m_features = a_src.m_features;
            m_props = a_src.m_props;
            m_calls = a_src.m_calls;
            m_lineChange = a_src.m_lineChange;
            m_phoneChange = a_src.m_phoneChange;
            m_featureChange = a_src.m_featureChange;
            m_agentChange = a_src.m_agentChange;
        }

        // writes the whole snapshot to an IStream (an incremental update too: its readers take over all calls)
        public void SerializeOut(enumSerializeMode a_mode, object a_options, object a_reserved, out object a_stream)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms, System.Text.Encoding.UTF8, true))
            {
                lock (m_mux)
                {
                    w.Write(LineID);
                    foreach (var v in new[] { (int)LineState, (int)PhoneState, (int)LineCaps, (int)PhoneCaps, (int)FeaturesReadonly, (int)ForwardFlags, (int)PickupFlags,
                        (int)TransferModes, (int)CompleteModes, (int)CallInfoCaps, (int)CallInfosReadonly, (int)AgentState })
                    {
                        w.Write(v);
                    }
                    WriteValue(w, AgentActivity);
                    w.Write(m_agentKeys.Count);
                    m_agentKeys.ForEach(w.Write);
                    var props = m_props.Cast<Property>().ToList();
                    w.Write(props.Count);
                    foreach (var p in props)
                    {
                        w.Write(p.Name);
                        WriteValue(w, p.Value);
                    }
                    w.Write(m_features.Count);
                    foreach (var f in m_features)
                    {
                        w.Write((int)f.Key);
                        w.Write((int)f.Value.Item1);
                        WriteValue(w, f.Value.Item2);
                    }
                    var calls = m_calls.Values.ToList();
                    w.Write(calls.Count);
                    foreach (var c in calls)
                    {
                        foreach (var v in new[] { c.Handle, (int)c.State, (int)c.History, (int)c.Flags, (int)c.TransferModes })
                        {
                            w.Write(v);
                        }
                        w.Write(c.Numbers.Count);
                        foreach (var n in c.Numbers)
                        {
                            w.Write((int)n.Key);
                            w.Write(n.Value[0] ?? "");
                            w.Write(n.Value[1] ?? "");
                        }
                        w.Write(c.Infos.Count);
                        foreach (var i in c.Infos)
                        {
                            w.Write((int)i.Key);
                            WriteValue(w, i.Value);
                        }
                    }
                }
            }
            a_stream = new ComStream(ms);
        }

        // reads a stream of SerializeOut (IStream or byte[]); options alone (e.g. "InterfaceVersion=2") only initialize
        public void SerializeIn(object a_options, object a_stream)
        {
            byte[] data = a_stream as byte[];
            if (a_stream is ComStream cs)
            {
                data = cs.ToArray();
            }
            if (data == null)
            {
                return;
            }
            using (var r = new BinaryReader(new MemoryStream(data)))
            {
                lock (m_mux)
                {
                    LineID = r.ReadInt32();
                    LineState = (enumLineStates)r.ReadInt32();
                    PhoneState = (enumPhoneStates)r.ReadInt32();
                    LineCaps = (enumLineStates)r.ReadInt32();
                    PhoneCaps = (enumPhoneStates)r.ReadInt32();
                    FeaturesReadonly = (enumFeatures)r.ReadInt32();
                    ForwardFlags = (enumFeatureForwardFlags)r.ReadInt32();
                    PickupFlags = (enumLinePickupFlags)r.ReadInt32();
                    TransferModes = (enumTransferModes)r.ReadInt32();
                    CompleteModes = (enumCompleteModes)r.ReadInt32();
                    CallInfoCaps = (enumCallInfo)r.ReadInt32();
                    CallInfosReadonly = (enumCallInfo)r.ReadInt32();
                    AgentState = (enumAgentStates)r.ReadInt32();
                    AgentActivity = (string)ReadValue(r);
                    m_agentKeys = Enumerable.Range(0, r.ReadInt32()).Select(_ => r.ReadString()).ToList();
                    m_props = new PropertyBag();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        m_props.Get(r.ReadString()).Value = ReadValue(r);
                    }
                    m_features.Clear();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        var key = (enumFeatures)r.ReadInt32();
                        m_features[key] = Tuple.Create((enumFeatureStates)r.ReadInt32(), ReadValue(r));
                    }
                    m_calls.Clear();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        var c = new PhoneSnapShotCall { Handle = r.ReadInt32(), State = (enumCallStates)r.ReadInt32(), History = (enumCallStates)r.ReadInt32(),
                            Flags = (enumCallStateFlags)r.ReadInt32(), TransferModes = (enumTransferModes)r.ReadInt32() };
                        for (int k = r.ReadInt32(); k > 0; k--)
                        {
                            c.Numbers[(enumCallNumbers)r.ReadInt32()] = new[] { r.ReadString(), r.ReadString() };
                        }
                        for (int k = r.ReadInt32(); k > 0; k--)
                        {
                            c.Infos[(enumCallInfo)r.ReadInt32()] = ReadValue(r);
                        }
                        m_calls[c.Handle] = c;
                    }
                }
            }
        }

        private static void WriteValue(BinaryWriter a_w, object a_value)
        {
            switch (a_value)
            {
                case null: a_w.Write((byte)0); break;
                case int i: a_w.Write((byte)1); a_w.Write(i); break;
                case DateTime d: a_w.Write((byte)3); a_w.Write(d.Ticks); break;
                case bool b: a_w.Write((byte)4); a_w.Write(b); break;
                case long l: a_w.Write((byte)5); a_w.Write(l); break;
                default: a_w.Write((byte)2); a_w.Write(Convert.ToString(a_value)); break;
            }
        }

        private static object ReadValue(BinaryReader a_r)
        {
            switch (a_r.ReadByte())
            {
                case 1: return a_r.ReadInt32();
                case 2: return a_r.ReadString();
                case 3: return new DateTime(a_r.ReadInt64());
                case 4: return a_r.ReadBoolean();
                case 5: return a_r.ReadInt64();
                default: return null;
            }
        }
        #endregion
    }

    // IStream over a memory buffer (what SerializeOut hands out)
    public class ComStream : IStream
    {
        private readonly MemoryStream m_stream;

        public ComStream(MemoryStream a_stream)
        {
            m_stream = a_stream;
        }

        public byte[] ToArray() => m_stream.ToArray();

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int n = m_stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, n);
            }
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            m_stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            long pos = m_stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
            {
                Marshal.WriteInt64(plibNewPosition, pos);
            }
        }

        public void SetSize(long libNewSize) => m_stream.SetLength(libNewSize);

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG { cbSize = m_stream.Length, type = 2 };
        }

        public void Clone(out IStream ppstm)
        {
            // In this stub, the clone copies the bytes and starts at position 0. IStream.Clone
            // instead gives a stream over the same bytes whose seek pointer starts where the
            // original's is, so writes through one show in the other.
            ppstm = new ComStream(new MemoryStream(m_stream.ToArray()));
        }

        /// <summary>
        /// Throws NotSupportedException in this stub, whereas IStream.CopyTo copies cb bytes from
        /// the current seek pointer into the target stream.
        /// </summary>
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();
        public void Commit(int grfCommitFlags) { }
        /// <summary>
        /// Throws NotSupportedException in this stub, whereas IStream.Revert has no effect on a
        /// stream opened in direct mode.
        /// </summary>
        public void Revert() => throw new NotSupportedException();
        public void LockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();
        public void UnlockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();
    }
}
