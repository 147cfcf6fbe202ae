// Stand-in for the ATT client library: the ITelephonyClient contract by which a client reaches the module, its callback and data.
using System;
using CALBEREL.Atlas.Telephony.Fmc;
using CALBEREL.Atlas.Telephony.Softphone;

namespace CALBEREL.Atlas.Telephony
{
    public interface ITelephonyClient
    {
        ATGuid Connect(string a_licenseKey, string a_options);
        void Disconnect();
        ATTVirtualLineInfo[] QueryVirtualLines();
        ATTLineInfo[] InitVirtualLine(ATGuid a_virtualLine, bool a_owner, bool a_primaryLineOnly, ATGuid a_pbxLine, string a_address);
        void DeinitVirtualLine(ATGuid a_virtualLine);
        void LineOpen(ATGuid a_virtualLine, ATGuid a_line, ATTEventFilter a_filter, string a_asyncData);
        void LineUpdate(ATGuid a_virtualLine, ATGuid a_line, ATTEventFilter a_filter, string a_asyncData);
        void LineClose(ATGuid a_virtualLine, ATGuid a_line);
        void LineCommand(ATGuid a_virtualLine, ATGuid a_line, string a_command, string a_options);
        void DialCommand(ATGuid a_virtualLine, ATTDialCommand a_cmd, string a_arg1);
        ATGuid SetUserMainLine(ATGuid a_user, ATGuid a_virtualLine, string a_options);
        void SetFmcDevice(ATGuid a_user, ATTFmcDeviceSelection a_device, string a_setUserMainLine, string a_asyncData);
        void AuxSrvActive(int[] a_eventIds, bool a_active);
        void AuxSrvRegister(int[] a_eventIds, string[] a_keys, bool a_register);
        void AuxSrvChange(int[] a_eventIds, ATTAuxSrvEventsData[] a_data);
    }

    public interface ITelephonyClientCallback
    {
        void OnTelephonyEvent(TelephonyEventBase a_event);
        void OnDisconnect(enumServiceChangeReason a_reason);
        void OnSoftphoneData(ATGuid a_virtualLine, ATGuid a_line, long a_eventId, ATTSoftphoneData a_data);
        void OnFmcDeviceChanged(ATGuid a_virtualLine, ATTFmcDeviceSelection a_device);
        void OnFmcDeviceListChanged(ATGuid a_virtualLine);
        void OnFmcSipSoftphoneDataChanged(ATGuid a_virtualLine, ATTFmcSipSoftphoneData a_data);
    }

    [Serializable]
    public class ATTVirtualLineInfo
    {
        public ATGuid Guid;
        public string Name;
        public ATGuid Parent;
        public bool ParentUser;
        public bool UserMainLine;
        public enumVirtualLineType Type;
        public enumVirtualLineFlags Flags;
        public ATGuid PrimaryLine;
        public string[] Addresses;
        public string[] Providers;
    }

    [Serializable]
    public class ATTLineInfo
    {
        public ATGuid Guid;
        public string Name;
        public string Address;
        public string ProviderInfo;
        public enumDeviceFlags Flags;
    }
}
