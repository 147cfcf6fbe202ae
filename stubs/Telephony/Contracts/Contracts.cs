// Stand-in for the telephony contract library's service contracts and callbacks (ITelephony*, IATT*Service).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using CALBEREL.Atlas.Telephony.Authentication;

namespace CALBEREL.Atlas.Telephony
{
    public interface IntVirtualLineObject
    {
        ATGuid Guid { get; }
        string Name { get; }
        enumVirtualLineType VirtualLineType { get; }
    }

    [Flags]
    public enum ATTServiceEventFlags
    {
        NONE = 0,
        DATA_CHANGED = 0x1,
        MODULE_NUMBERS = 0x2
    }

    public interface ITelephonyAdmin
    {
        List<Tuple<ATTCallNumber, Config.ATTInternalNumberType>> GetWellknownNumbers();
        Config.ATTInternalNumberType GetNumberType(ATTCallNumber a_number);
        Config.ATTInternalNumberType GetNumberTypeExtended(ATTCallNumber a_number, ref ATGuid a_pbxGuid);
        bool CreatePBXLines(ATGuid a_pbx, string a_options);
        bool TestPBXLine(ATGuid a_line, bool a_reopen, bool a_test);
    }

    public interface ITelephonyService
    {
        List<Tuple<ATTCallNumber, Config.ATTInternalNumberType, ATGuid>> GetWellknownNumbers(object a_options);
        Tuple<string, int> GetDialParam(ATGuid a_guid, int a_modifyTime, object a_options);
    }

    public interface ITelephonyServiceCallback
    {
        void OnChanged(ATTServiceEventFlags a_changed, object a_data);
    }

    public interface ITelephonyUserService
    {
        Task<(ATTChangeAuthenticationResult, ATTAuthentication)> ChangeAuthentication(string a_account, string a_password, bool? a_skip, string a_options);
        void EnableAuthenticationEvents(bool a_enable, string a_options);
        Task<List<ATTAuthentication>> GetAuthenticationsAsync(bool a_filterUnused, string a_options);
    }

    public interface ITelephonyUserServiceCallback
    {
        void OnAuthenticationsChanged(List<ATTAuthentication> a_authentications);
    }

    public interface ITelephonyRemote
    {
        bool GetError(int a_nID, out int a_nTelErrorCode, out string a_sDescription);
        int SetLicenseKey(string a_key, string a_interface, bool a_internal);
        int MakeCall(ATGuid? a_guidUser, string a_sLineAddress, string a_number, bool a_bIncognito, string a_sUserUserInfo, out ATGuid a_guidNewCall, out string a_keyNewCall, bool a_bEnableException);
        int DropCall(ATGuid? a_guidUser, string a_keyCall, bool a_bEnableException);
        int MakePredicitveCall(ATGuid? a_guidUser, string a_sLineAddress, string a_numberA, string a_numberB, bool a_bIncognito, string a_sUserUserInfo, out ATGuid a_guidNewCall, out string a_keyNewCall, bool a_bEnableException);
        int CancelPredictiveCall(ATGuid? a_guidUser, string a_keyCall, bool a_bEnableException);
        int MakeAssistedCall(ATGuid? a_guidUser, string a_sLineAddress, string a_numberA, string a_numberB, string a_sNumberCLIP, int a_nAssistedDialFlags, int a_secondsAssistedDialTimeout, string a_sUserUserInfo, out ATGuid a_guidNewCall, out string a_keyNewCall, bool a_bEnableException);
        int SetLineFeature(ATGuid? a_guidUser, string a_sLineAddress, int a_nFeature, int a_nState, bool a_bEnableException);
        int GetLineFeatures(ATGuid? a_guidUser, string a_sLineAddress, int[] a_nFeatures, out int[] a_arrFeature, out int[] a_arrState, out bool[] a_arrReadonly, out string[] a_arrData, bool a_bEnableException);
        int SetLineFeatureForward(ATGuid? a_guidUser, string a_sLineAddress, int[] a_arrType, int[] a_arrState, int[] a_arrFlags, string[] a_arrForwardNumber, string[] a_arrCallerNumber, bool a_bEnableException);
        int GetLineFeatureForward(ATGuid? a_guidUser, string a_sLineAddress, out int a_nFlags, out bool a_bReadonly, out int[] a_arrType, out int[] a_arrState, out int[] a_arrFlags, out string[] a_arrForwardNumber, out string[] a_arrCallerNumber, bool a_bEnableException);
        int GetLineFeatureForwardCaps(ATGuid? a_guidUser, string a_sLineAddress, out int a_nFeatures, out int a_nFlags, out bool a_bReadonly, bool a_bEnableException);
        int GetLineAddress(ATGuid? a_guidUser, string a_sLineAddress, out string a_sValidLineAddress, bool a_bEnableException);
        int TranslateNumber(ATGuid? a_guidUser, string a_sLineAddress, string a_sDisplayNumberIn, int a_nFormatOut, out string a_sNumberOut, bool a_bEnableException);
        Task<int> StartConference(ATGuid? a_guidUser, Conference.ATTSetupConference a_conference, bool a_bEnableException);
        int FindActiveConferenceByDBGuid(ATGuid? a_guidUser, ATGuid a_conferenceDBGuid, out ATGuid? a_conferenceRoomGuid, bool a_bEnableException);
        int AgentLogin(ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, string a_sAgentPIN, bool a_bLogin, bool a_bEnableException);
        int GetAgentState(ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, out int a_nState, out bool a_bReadonly, bool a_bEnableException);
        int GetAgentStateEx(ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, out int a_nState, out bool a_bReadonly, out string a_sCurrentAgentID, out string a_sCurrentAgentPIN, bool a_bEnableException);
        int SetAgentState(ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, int a_nState, bool a_bEnableException);
        int GetAgentCaps(ATGuid? a_guidUser, string a_sLineAddress, out int a_nStates, out bool a_bReadonly, bool a_bEnableException);
        int AccessCheck(ATGuid? a_guidUser, string a_sLineAddress, string[] a_arrRights, out bool[] a_arrAccess, bool a_bEnableException);
        int GetLineProperties(ATGuid? a_guidUser, string a_sLineAddress, string[] a_propNames, out string[] a_arrPropNames, out object[] a_arrPropValues, bool a_bEnableException);
        Task TeamPickupCallAsync(ATGuid? a_guidUser, string a_sTargetAddress, ATGuid a_virtualLine, ATGuid a_line, ATGuid a_call);
        Task SetLineFeatureForwardAsync(ATGuid? a_userGuid, string a_deviceId, ATGuid? a_lineGuid, ATGuid? a_primaryLine, ATTForwardDataList a_fwdData);
        Task<ATTForwardDataList> GetLineFeatureForwardAsync(ATGuid? a_userGuid, string a_deviceId, ATGuid? a_lineGuid, ATGuid? a_primaryLine);
        Task<ATTForwardDataList> GetLineFeatureForwardExAsync(ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line, string a_options);
        Task<Tuple<enumFeatures, enumFeatureForwardFlags, bool>> GetLineFeatureForwardCapsAsync(ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line);
        Task<Config.ATTInternalNumberType> GetNumberTypeAsync(ATGuid? a_guidUser, ATTCallNumber a_number);
        Task<ATTCallSerial> SnapShotCallAsync(ATGuid a_virtualLine, ATGuid a_line, ATGuid a_call, enumCallNumberFormat a_cnoFormat);
        int GetLineState(ATGuid? a_guidUser, string a_sLineAddress, out int a_nState, out int a_nFeatures, bool a_bEnableException);
        Task SetLineFeatureAsync(ATGuid? a_guidUser, string a_sLineAddress, enumFeatures a_nFeature, enumFeatureStates a_nNewState, string a_data, ATGuid? a_virtualLine, ATGuid? a_line);
        Task<Tuple<enumFeatures, enumFeatureStates, string, bool>> GetLineFeatureAsync(ATGuid? a_guidUser, string a_sLineAddress, enumFeatures a_nFeature, ATGuid? a_virtualLine, ATGuid? a_line);
        Task<Tuple<enumAgentStates, bool>> GetAgentCapsAsync(ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line);
    }

    public interface ITelephonySimple
    {
        void SetLicenseKey(string a_key, string a_interface, bool a_internal);
        ArrayList GetLines(int a_mask);
        bool IsOpen(string a_lineID);
        string Dial(string a_lineID, string a_dialNumber, string a_options);
        string PredictiveDial(string a_lineID, string a_dialNumberA, string a_dialNumberB, string a_options);
        string AssistedDial(string a_lineID, string a_dialNumberA, string a_dialNumberB, string a_options);
        string Drop(string a_lineID, string a_callID, string a_options);
        string Hold(string a_lineID, string a_options);
        string Reject(string a_lineID, string a_options);
        string RequestCallbackOnBusy(string a_lineID, string a_options);
        string Conference(string a_lineID, string a_callIDHeld, string a_options);
        string Pickup(string a_lineID, string a_callID, string a_options);
        string[] Transfer(string a_lineID, string a_options);
        string BlindTransfer(string a_lineID, string a_dialNumber, string a_options);
        string Redirect(string a_lineID, string a_dialNumber, string a_options);
        void SetForwardStatus(string a_lineID, ArrayList a_data, string a_options);
        ArrayList GetForwardStatus(string a_lineID);
        ArrayList GetLineInfo(string a_lineID);
        ArrayList GetLineStatus(string a_lineID);
        ArrayList GetCallStatus(string a_lineID, string a_callID);
        ArrayList GetCallStatusList(string a_lineID);
        string GetDialParam(string a_lineID);
    }

    public enum NatTypeTestResult
    {
        Fail = -1
    }

    public interface IATTModuleService
    {
        bool ACConference(Guid a_userId, bool a_isXPhoneUserGuid, ATGuid a_guidLine, ATGuid a_guidCall, enumTransferModes a_action);
        enumTransferModes ACMaskConferenceCaps(Guid a_userId, bool a_isXPhoneUserGuid, ATGuid a_guidLine, ATGuid a_guidCall, enumTransferModes a_caps);
        List<Tuple<ATGuid, ATGuid, ATGuid>> FindVirtualLines(string a_hashLineAddress, enumVirtualLineType a_typeFilter = enumVirtualLineType.None, enumVirtualLineFlags a_flagsFilter = enumVirtualLineFlags.None);
        List<Tuple<ATGuid, ATGuid, ATGuid>> FindVirtualLines(IEnumerable<string> a_hashLineAddress, enumVirtualLineType a_typeFilter = enumVirtualLineType.None, enumVirtualLineFlags a_flagsFilter = enumVirtualLineFlags.None);
        List<ATGuid> FindPBXLines(string a_hashLineAddress, enumVirtualLineType a_typeFilter = enumVirtualLineType.None, enumVirtualLineFlags a_flagsFilter = enumVirtualLineFlags.None);
        List<ATGuid> FindPBXLines(IEnumerable<string> a_hashLineAddress, enumVirtualLineType a_typeFilter = enumVirtualLineType.None, enumVirtualLineFlags a_flagsFilter = enumVirtualLineFlags.None);
        NatTypeTestResult ExecuteNatTypeTest(string a_stunUrl, int a_stunPort, ATGuid a_satelliteGuid);
        void TraceLineServiceWaitTime(ATGuid a_lineGuid, TimeSpan a_time, bool a_success, string a_method);
    }

    [Serializable]
    public class ATTEdgeServerInfo
    {
        public ATTEdgeServerInfo(string a_serverVersion, bool a_serverReachable, string a_localVersion, bool a_localAvailable)
        {
            ServerVersion = a_serverVersion;
            ServerReachable = a_serverReachable;
            LocalVersion = a_localVersion;
            LocalAvailable = a_localAvailable;
        }

        public string ServerVersion { get; private set; }
        public bool ServerReachable { get; private set; }
        public string LocalVersion { get; private set; }
        public bool LocalAvailable { get; private set; }
    }

    public interface IATTEdgeServerService
    {
        ATTEdgeServerInfo CheckConnectionAndGetInfos(string a_servername, int a_port);
    }

    [Flags]
    public enum ATTJournalSyncSyncCaps
    {
        JournalSync_None = 0,
        JournalSync_MissedPerDefault = 0x1
    }

    public delegate void ATTJournalSyncEventHandler(ATGuid a_guidRequest, ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine, List<ATTCallSerial> a_data);

    public interface IATTJournalSyncService
    {
        event ATTJournalSyncEventHandler OnJournalSync;
        ATTJournalSyncSyncCaps GetSyncCaps(ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine);
        void SetAutoSync(ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine, DateTime a_lastJournalEntryTime);
        void RemoveAutoSync(ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine);
        ATGuid StartOnce(ATGuid a_guidVirtualLine, ATGuid a_guidPBXLine, DateTime a_lastJournalEntryTime);
        bool FireSyncData(ATGuid a_guidPBXLine, List<ATTCallSerial> a_data);
    }
}
