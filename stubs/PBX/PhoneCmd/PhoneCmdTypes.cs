// Stand-in for the PhoneCmd driver library's interfaces and property bags: IPhoneCmd3, ILines, IProperties, IProperty, IStrings.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CALBEREL.Atlas.Telephony
{
    [Flags]
    public enum LINE_STATE
    {
        LS_NONE = 0,
        LS_OPEN = 1,
        LS_INSERVICE = 2
    }

    [Flags]
    public enum TelServiceValueFlags
    {
        None = 0,
        cscAlways = 1,
        cscSetOnly = 2,
        cscCondition = 4,
        IsRegistered = 8
    }

    public interface IPhoneCmd3
    {
        void Start(object a_options);
        void Stop();
        enumLineStates get_LineState(int a_lineID);
        LineStateIndexer LineState { get; }
        ILines Lines { get; }
        ILines InstalledLines { get; }
        IProperties Properties { get; }
        void Dial(int a_lineID, int a_hCall, object a_number, object a_options);
        void Drop2(int a_hCall, object a_options);
        void Transfer(int a_hCall, object a_target, enumTransferModes a_mode, object a_options);
        void Complete(int a_hCall, enumCompleteModes a_mode, object a_options);
        void Pickup2(int a_hCall, object a_options);
        void LinePickup(int a_lineID, object a_options);
        void SetFeature2(int a_lineID, enumFeatures a_feature, enumFeatureStates a_state, object a_data, object a_options);
        void SetCallInfo2(int a_hCall, enumCallInfo a_info, object a_value, object a_options);
        void AgentLogin(int a_lineID, string a_agentID, string a_agentPIN, object a_options);
        void AgentLogoff(int a_lineID, string a_agentID, object a_options);
        void SetAgentActivity(int a_lineID, string a_activity, object a_data);
        object get_QueueInfo(int a_lineID, enumQueueInfo a_info);
    }

    // the driver's address check (COM: a second interface of the driver object; `driver as PhonePBXSrv`)
    public interface PhonePBXSrv
    {
        void FilterValidAddresses(string[] a_addresses, out object a_valid, object a_options);
    }

    public sealed class LineStateIndexer
    {
        private readonly Func<int, LINE_STATE> m_get;

        public LineStateIndexer(Func<int, LINE_STATE> a_get)
        {
            m_get = a_get;
        }

        public LINE_STATE this[int a_lineID] => m_get(a_lineID);
    }

    public interface IProperty
    {
        string Name { get; }
        int Flags { get; }
        object DefaultValue { get; }
        object Value { get; set; }
        int VarType { get; }
    }

    public interface IProperties : IEnumerable
    {
        IProperty this[object a_name] { get; }
    }

    public interface ILines
    {
        int Count { get; }
        IProperties Add();
        IProperties get_Item(int a_index);
        [System.Runtime.CompilerServices.IndexerName("Line")]
        IProperties this[int a_index] { get; }
        void set_StringStream(int a_index, string a_stream);
    }

    public interface IStrings : IEnumerable<string>
    {
        int Count { get; }
        string this[int a_index] { get; }
    }

    public class Strings : List<string>, IStrings
    {
        public Strings(IEnumerable<string> a_items) : base(a_items)
        {
        }
    }

    public class Property : IProperty
    {
        public Property(string a_name, object a_default, int a_flags = 0)
        {
            Name = a_name;
            DefaultValue = a_default ?? "";
            Value = DefaultValue;
            Flags = a_flags;
        }

        public string Name { get; }
        public int Flags { get; set; }
        public object DefaultValue { get; set; }
        /// <summary>
        /// VarType below takes the VARIANT code from this value alone, so any type other than int
        /// or bool, such as a double or a long, reports 8 (VT_BSTR), whereas a COM VARIANT holding
        /// those types carries VT_R8 (5) or VT_I8 (20).
        /// </summary>
        public object Value { get; set; }

        // VARIANT type of the value: VT_EMPTY, VT_I4, VT_BSTR, VT_BOOL
        public int VarType => Value switch { null => 0, int => 3, bool => 11, _ => 8 };
    }

    // a named set of settings; a name read for the first time is created with an empty default
    public class PropertyBag : IProperties
    {
        private readonly List<Property> m_list = new List<Property>();

        public IProperty this[object a_name] => Get((string)a_name);

        public Property Get(string a_name)
        {
            lock (m_list)
            {
                var p = m_list.Find(x => string.Equals(x.Name, a_name, StringComparison.OrdinalIgnoreCase));
                if (p == null)
                {
                    m_list.Add(p = new Property(a_name, ""));
                }
                return p;
            }
        }

        public string GetString(string a_name) => Convert.ToString(Get(a_name).Value);

        public void Reset()
        {
            lock (m_list)
            {
                m_list.ForEach(p => p.Value = p.DefaultValue);
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (m_list)
            {
                return m_list.ToArray().GetEnumerator();
            }
        }
    }

    public class LineList : ILines
    {
        private readonly List<PropertyBag> m_list = new List<PropertyBag>();

        public int Count
        {
            get { lock (m_list) return m_list.Count; }
        }

        public IProperties Add()
        {
            var bag = new PropertyBag();
            lock (m_list) m_list.Add(bag);
            return bag;
        }

        public IProperties get_Item(int a_index) => Bag(a_index);

        [System.Runtime.CompilerServices.IndexerName("Line")]
        public IProperties this[int a_index] => Bag(a_index);

        public PropertyBag Bag(int a_index)
        {
            lock (m_list) return a_index >= 0 && a_index < m_list.Count ? m_list[a_index] : null;
        }

        // resets the line's settings, then applies "name=value" lines of the stream
        public void set_StringStream(int a_index, string a_stream)
        {
            var bag = Bag(a_index);
            bag.Reset();
            foreach (var kv in new TelOptions(a_stream).Items)
            {
                bag.Get(kv.Key).Value = kv.Value;
            }
        }
    }
}
