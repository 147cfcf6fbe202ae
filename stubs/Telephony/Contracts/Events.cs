// Stand-in for the telephony contract library's events to clients (TelephonyEventOn*): plain data holders.
using System;

namespace CALBEREL.Atlas.Telephony
{
    [Serializable]
    public abstract class TelephonyEventBase
    {
        protected TelephonyEventBase(ATGuid a_virtualLine)
        {
            VirtualLine = a_virtualLine;
        }

        public ATGuid VirtualLine { get; private set; }
    }

    [Serializable]
    public class TelephonyEventOnLineAdd : TelephonyEventBase
    {
        public TelephonyEventOnLineAdd(ATGuid a_virtualLine, ATGuid a_line, enumServiceChangeReason a_reason) : base(a_virtualLine)
        {
            Line = a_line;
            Reason = a_reason;
        }

        public ATGuid Line { get; private set; }
        public enumServiceChangeReason Reason { get; private set; }
    }

    [Serializable]
    public class TelephonyEventOnLineRemove : TelephonyEventBase
    {
        public TelephonyEventOnLineRemove(ATGuid a_virtualLine, ATGuid a_line, enumServiceChangeReason a_reason) : base(a_virtualLine)
        {
            Line = a_line;
            Reason = a_reason;
        }

        public ATGuid Line { get; private set; }
        public enumServiceChangeReason Reason { get; private set; }
    }

    [Serializable]
    public class TelephonyEventOnLineClose : TelephonyEventBase
    {
        public TelephonyEventOnLineClose(ATGuid a_virtualLine, ATGuid a_line, enumTelErrors a_error, string a_text, enumServiceChangeReason a_reason) : base(a_virtualLine)
        {
            Line = a_line;
            Error = a_error;
            Text = a_text;
            Reason = a_reason;
        }

        public ATGuid Line { get; private set; }
        public enumTelErrors Error { get; private set; }
        public string Text { get; private set; }
        public enumServiceChangeReason Reason { get; private set; }
    }

    [Serializable]
    public class TelephonyEventOnLineError : TelephonyEventBase
    {
        public TelephonyEventOnLineError(ATGuid a_virtualLine, ATGuid a_line, enumTelErrors a_error, string a_text, string a_asyncData) : base(a_virtualLine)
        {
            Line = a_line;
            Error = a_error;
            Text = a_text;
            AsyncData = a_asyncData;
        }

        public ATGuid Line { get; private set; }
        public enumTelErrors Error { get; private set; }
        public string Text { get; private set; }
        public string AsyncData { get; private set; }
    }

    [Serializable]
    public class TelephonyEventOnLineErrorNoKeys : TelephonyEventOnLineError
    {
        public TelephonyEventOnLineErrorNoKeys(ATGuid a_virtualLine, ATGuid a_line, enumTelErrors a_error, string a_text, string a_key, string a_confKey, string a_asyncData)
            : base(a_virtualLine, a_line, a_error, a_text, a_asyncData)
        {
            Key = a_key;
            ConfKey = a_confKey;
        }

        public string Key { get; private set; }
        public string ConfKey { get; private set; }
    }

    [Serializable]
    public class TelephonyEventOnSuccess : TelephonyEventBase
    {
        public TelephonyEventOnSuccess(ATGuid a_virtualLine, ATGuid a_line, string a_key, string a_confKey, string a_asyncData) : base(a_virtualLine)
        {
            Line = a_line;
            Key = a_key;
            ConfKey = a_confKey;
            AsyncData = a_asyncData;
        }

        public ATGuid Line { get; private set; }
        public string Key { get; private set; }
        public string ConfKey { get; private set; }
        public string AsyncData { get; private set; }
    }

    [Serializable]
    public class TelephonyEventOnPBXLineChange : TelephonyEventBase
    {
        public TelephonyEventOnPBXLineChange(ATGuid a_virtualLine, ATGuid a_oldLine, ATGuid a_newLine, enumServiceChangeReason a_reason) : base(a_virtualLine)
        {
            OldLine = a_oldLine;
            NewLine = a_newLine;
            Reason = a_reason;
        }

        public ATGuid OldLine { get; private set; }
        public ATGuid NewLine { get; private set; }
        public enumServiceChangeReason Reason { get; private set; }
    }

    // EventIdx -1: full snapshot, else incremental update
    [Serializable]
    public class TelephonyEventOnPhoneSnapShot : TelephonyEventBase
    {
        public TelephonyEventOnPhoneSnapShot(ATGuid a_virtualLine, ATGuid a_line, int a_eventIdx, byte[] a_data) : base(a_virtualLine)
        {
            Line = a_line;
            EventIdx = a_eventIdx;
            Data = a_data;
        }

        public ATGuid Line { get; private set; }
        public int EventIdx { get; set; }
        public byte[] Data { get; private set; }
    }

    // VirtualLine = the dial parameter's guid
    [Serializable]
    public class TelephonyEventOnDialParamChange : TelephonyEventBase
    {
        public TelephonyEventOnDialParamChange(ATGuid a_dialParam, string a_name, int a_modifyTime) : base(a_dialParam)
        {
            Name = a_name;
            ModifyTime = a_modifyTime;
        }

        public string Name { get; private set; }
        public int ModifyTime { get; private set; }
    }

    [Serializable]
    public class TelephonyEventOnVirtualLineAdd : TelephonyEventBase
    {
        public TelephonyEventOnVirtualLineAdd(ATGuid a_virtualLine, enumServiceChangeReason a_reason) : base(a_virtualLine)
        {
            Reason = a_reason;
        }

        public enumServiceChangeReason Reason { get; private set; }
    }

    [Serializable]
    public class TelephonyEventOnVirtualLineRemove : TelephonyEventOnVirtualLineAdd
    {
        public TelephonyEventOnVirtualLineRemove(ATGuid a_virtualLine, enumServiceChangeReason a_reason) : base(a_virtualLine, a_reason)
        {
        }
    }

    [Serializable]
    public class TelephonyEventOnVirtualLineDeinit : TelephonyEventOnVirtualLineAdd
    {
        public TelephonyEventOnVirtualLineDeinit(ATGuid a_virtualLine, enumServiceChangeReason a_reason) : base(a_virtualLine, a_reason)
        {
        }
    }

    [Serializable]
    public class TelephonyEventOnVirtualLineChange : TelephonyEventBase
    {
        public TelephonyEventOnVirtualLineChange(ATGuid a_virtualLine, enumVirtualLineChange a_change) : base(a_virtualLine)
        {
            Change = a_change;
        }

        public enumVirtualLineChange Change { get; private set; }
    }

    // changes of several virtual lines (VirtualLine = empty)
    [Serializable]
    public class TelephonyEventOnVirtualLineChangeEx : TelephonyEventBase
    {
        public TelephonyEventOnVirtualLineChangeEx(int a_count, ATGuid[] a_virtualLines, enumVirtualLineChange[] a_changes, enumVirtualLineFlags[] a_flags, object a_data) : base(ATGuid.Empty)
        {
            Count = a_count;
            VirtualLines = a_virtualLines;
            Changes = a_changes;
            Flags = a_flags;
            Data = a_data;
        }

        public int Count { get; private set; }
        public ATGuid[] VirtualLines { get; private set; }
        public enumVirtualLineChange[] Changes { get; private set; }
        public enumVirtualLineFlags[] Flags { get; private set; }
        public object Data { get; private set; }
    }

    [Serializable]
    public class TelephonyEventOnAuxSrvEventsInfo : TelephonyEventBase
    {
        public TelephonyEventOnAuxSrvEventsInfo(int[] a_eventIds, string[] a_xmls, enumAuxSrvFlags a_flags) : base(ATGuid.Empty)
        {
            EventIds = a_eventIds;
            Xmls = a_xmls;
            Flags = a_flags;
        }

        public int[] EventIds { get; private set; }
        public string[] Xmls { get; private set; }
        public enumAuxSrvFlags Flags { get; private set; }
    }

    [Serializable]
    public class TelephonyEventOnAuxSrvEventsData : TelephonyEventBase
    {
        public TelephonyEventOnAuxSrvEventsData(int[] a_eventIds, string[] a_xmls, enumAuxSrvFlags[] a_access, string[] a_auxXmls) : base(ATGuid.Empty)
        {
            EventIds = a_eventIds;
            Xmls = a_xmls;
            Access = a_access;
            AuxXmls = a_auxXmls;
        }

        public int[] EventIds { get; private set; }
        public string[] Xmls { get; private set; }
        public enumAuxSrvFlags[] Access { get; private set; }
        public string[] AuxXmls { get; private set; }
    }
}
