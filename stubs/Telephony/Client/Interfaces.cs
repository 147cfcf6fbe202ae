// Stand-in for the ATT client library: the client objects (connection, virtual line, line, call, agent) the module uses in-process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALBEREL.Atlas.Telephony
{
    public delegate void ATTConnectEventHandler(IATTConnection a_connection);
    public delegate void ATTDisconnectEventHandler(IATTConnection a_connection, enumServiceChangeReason a_reason);

    public interface IATTConnection
    {
        ATGuid Guid { get; }
        ATTLicense License { get; set; }
        bool IsConnected { get; }
        event ATTConnectEventHandler OnConnect;
        event ATTDisconnectEventHandler OnDisconnect;
        void Connect(object a_options = null);
        void Disconnect(string a_reason = null);
        IATTVirtualLine Find(ATGuid a_virtualLine);
        bool Contains(IATTVirtualLine a_virtualLine);
        List<IATTVirtualLine> QueryEx(ATGuid a_user, ATTQueryFilter a_filter);
        List<IATTVirtualLine> QueryEx(string a_address, ATTQueryFilter a_filter);
        List<IATTVirtualLine> QueryEx(ATTCallNumber a_number, bool a_exact, ATTQueryFilter a_filter);
        ArrayList Query(string a_provider, ATGuid? a_user);
        ArrayList Query(bool a_users, bool a_init, enumVirtualLineType a_types);
        void DialCommand(IATTVirtualLine a_virtualLine, ATTDialCommand a_cmd, string a_arg1);
    }

    public interface IATTVirtualLine
    {
        ATGuid Guid { get; }
        string Name { get; }
        ATGuid Parent { get; }
        bool ParentUser { get; }
        bool UserMainLine { get; }
        enumVirtualLineType Type { get; }
        bool IsInitialized { get; }
        IATTConnection Connection { get; }
        int Count { get; }
        IATTLine this[int a_index] { get; }
        IATTLine PrimaryLine { get; }
        void Init();
        void Init(bool a_owner, bool a_primaryLineOnly, bool a_x, object a_options);
        void Deinit();
        T GetAt<T>(int a_index) where T : class;
        IATTLine Find(ATGuid a_line);
        IATTLine Find(string a_address, enumLineTypes a_types);
        IATTLine Find(ATTCallNumber a_number, bool a_exact, enumLineTypes a_types);
        bool Contains(IATTLine a_line);
    }

    public interface IATTLineBase
    {
        ATGuid Guid { get; }
        string Name { get; }
        string Address { get; }
        ATTCallNumber AddressNumber { get; }
        string ProviderInfo { get; }
        IATTVirtualLine VirtualLine { get; }
        bool IsOpen { get; }
        bool IsInService { get; }
        enumLineStates State { get; }
        enumDeviceFlags Flags { get; }
    }

    public interface IATTLine : IATTLineBase
    {
        enumFeatures Features { get; }
        enumFeatures FeaturesReadonly { get; }
        enumFeatureForwardFlags FeatureForwardFlags { get; }
        IATTAgent Agent { get; }
        void Open(ATTEventFilter a_filter, object a_options = null);
        Task OpenAsync();
        void Close();
        bool WaitInService();
        bool WaitServiceStatus(object a_options = null);
        ATTCallList Calls(enumSortMode a_sort, bool a_all);
        IATTCall Find(ATGuid a_call);
        void MakeCall(ATGuid a_call, ATTCallNumber a_number, ATTMakeCallParams a_params);
        void MakePredictiveCall(ATGuid a_call, ATTCallNumber a_numberA, ATTCallNumber a_numberB, ATTMakeCallParams a_params);
        void MakeAssistedCall(ATGuid a_call, ATTCallNumber a_numberA, ATTCallNumber a_numberB, ATTMakeCallParams a_params);
        Task PickupLineAsync(string a_target, ATTMakeCallParams a_params);
        void SetFeature(enumFeatures a_feature, enumFeatureStates a_state, string a_data = null);
        Task SetFeatureAsync(enumFeatures a_feature, enumFeatureStates a_state, string a_data);
        enumFeatureStates GetFeatureData(enumFeatures a_feature, out string a_data);
        ATTForwardDataList GetFeatureForward(enumFeatures a_features, bool a_advanced = false);
        Task SetFeatureForwardAsync(enumFeatures a_features, ATTForwardDataList a_data);
        ATTLineSerial SnapShot();
    }

    public interface IATTCall
    {
        ATGuid Guid { get; }
        IATTLine Line { get; }
        enumCallStates State { get; }
        ATTCallNumber Number { get; }
        bool CanRedirect { get; }
        void Dial(ATTCallNumber a_number);
        void Drop();
        void Hold();
        void Pickup();
        void Complete(enumCompleteModes a_mode);
        void Transfer(enumTransferModes a_mode, string a_target, IATTCall a_targetCall = null);
        Task RedirectAsync(ATTCallNumber a_target, ATTMakeCallParams a_params);
        ATTCallSerial SnapShot(enumCallNumberFormat a_format);
    }

    public interface IATTAgent
    {
        bool IsEnabled { get; }
        bool IsInService { get; }
        enumAgentStates State { get; set; }
        enumAgentStates ValidStates { get; }
        void Login(string a_agentID, string a_agentPIN);
        void Logoff();
    }

    public class ATTCallList : List<IATTCall>
    {
        public ATTCallList()
        {
        }

        public ATTCallList(IEnumerable<IATTCall> a_calls)
            : base(a_calls)
        {
        }

        public ATTCallList Filter(enumCallStates a_states)
        {
            return new ATTCallList(FindAll(x => (x.State & a_states) != 0 || x.State == a_states));
        }
    }
}
