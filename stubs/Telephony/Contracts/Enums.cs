// Stand-in for the telephony contract library's enum* types: every generation of names, shared values where names mean the same.
using System;

namespace CALBEREL.Atlas.Telephony
{
    public enum enumATTLogEvent
    {
        ATT_TraceImportant = 1,
        ATT_TraceWarning = 2
    }

    [Flags]
    public enum enumAgentChange
    {
        Event = 0x1,
        changedNumberOfCallsEx = 0x2
    }

    public enum enumAgentStates
    {
        Invalid = 0
    }

    [Flags]
    public enum enumAssistedDialFlags
    {
        None = 0
    }

    [Flags]
    public enum enumAuxSrvFlags
    {
        Active = 0x1,
        Inactive = 0x2,
        RegisterForClient = 0x4,
        UnregisterForClient = 0x8,
        DataChanged = 0x10,
        InPlace = 0x20
    }

    [Flags]
    public enum enumCallChange
    {
        AC_ANYCHANGE = 0,
        AC_NEW_CALLINFO = 0x1,
        AC_TAGGED_CALLINFO = 0x2,
        enumCallChange_Flags = 0x4,
        enumCallChange_Hide = 0x8,
        enumCallChange_SR_Hide = 0x10
    }

    [Flags]
    public enum enumCallFlags
    {
        Alerting = 0x1,
        xpPhCalls_flagAnonymousCall = 0x2
    }

    // Flags; Idle is a bit of the state history; active states lie above CS_NOTACTIVE.
    [Flags]
    public enum enumCallStates
    {
        CS_NONE = 0,
        csIdle = 0x1,
        Idle = csIdle,
        CS_NOTACTIVE = 0x2,
        CS_OFFERED = 0x4,
        Offering = CS_OFFERED,
        CS_INCOMING = 0x8,
        CS_RINGING = 0x10,
        CS_ACCEPTED = 0x20,
        CS_DIALING = 0x40,
        Dialtone = CS_DIALING,
        CS_PROCEEDING = 0x80,
        CS_ALERTING = 0x100,
        CS_CONNECTED_OR_ACTIVE = 0x200,
        csConnected = CS_CONNECTED_OR_ACTIVE,
        Disconnected = 0x400
    }

    // Low bits: call flags; bits 0xFFF00000: call caps (masked by the security manager).
    [Flags]
    public enum enumCallStateFlags
    {
        None = 0,
        cfInbound = 0x1,
        cfConference = 0x2,
        cfTransfer = 0x4,
        cfRINGBACK = 0x10,
        cfBUSY = 0x20,
        cfREORDER = 0x40,
        cfCONGESTION = 0x80,
        CSF_BROKEN_OUT_BROADCAST = 0x200,
        CSF_BROKEN_OUT = 0x300,
        MakeCall = 0x100000,
        Accept = 0x200000,
        Drop = 0x400000,
        CompleteViaUpdate = 0x800000
    }

    // Bits follow the security manager's masks: numbers 0x20/0x40/0x280/0x500/0x70000, owner infos 0x8/0x800000/0x1000000/0x2000000.
    [Flags]
    public enum enumCallInfo
    {
        cicallid = 0x1,
        cistarttime = 0x2,
        cicallstateflags = 0x4,
        CI_ATT_CallData = 0x8,
        ACI_CALLEDNUMBERSVC = 0x20,
        ACI_CALLERNUMBERSVC = 0x40,
        CI_Redirecting = 0x80,
        eCallInfoLastRedirectionDisplay = 0x100,
        cibearercaps = 0x800,
        eCallInfoFacility = 0x1000,
        eCallInfoRemoteMediaAddress = 0x80000,
        eCallInfoRemoteMediaPayloadType = 0x100000,
        eCallInfoRemoteMediaPacketSize = 0x200000,
        eCallInfoRemoteMediaConnectionMode = 0x400000,
        CI_ATT_CallTracking = 0x800000,
        ACI_GUID = 0x1000000,
        eCallInfoRemoteMediaMode = 0x4000000,
        PartnerCalls = 0x8000000
    }

    public enum enumCallNumberFormat
    {
        CNO_RAW = 0,
        CNO_BASIC = 1,
        Internal = 2,
        xp10_lcn = 3,
        formatType_Never = 4
    }

    // 0x1 called, 0x2 calling, 0x4 redirecting, 0x8 redirection, 0xFF00 further numbers (security manager masks).
    [Flags]
    public enum enumCallNumbers
    {
        CN_CALLEDPARTY = 0x1,
        cnCalled = CN_CALLEDPARTY,
        xpNumberB = CN_CALLEDPARTY,
        CN_CALLERPARTY = 0x2,
        cnCalling = CN_CALLERPARTY,
        enumCallNumber_CLIP = CN_CALLERPARTY,
        xpNumberA = CN_CALLERPARTY,
        CN_Redirecting = 0x4,
        cnRedirecting = CN_Redirecting,
        enumCallNumber_Redirecting = CN_Redirecting,
        CN_Redirection = 0x8,
        cnRedirection = CN_Redirection,
        CN_CALLEDPARTY_REDIRECT = 0x100,
        CN_CALLEDPARTY_ORIGINAL = 0x200,
        CN_CALLEDPARTY_LASTREDIRECT = 0x400,
        CN_CALLERPARTY_REPLACED = 0x800,
        CN_CALLERPARTY_REDIRECTING = 0x1000,
        CN_CALLERPARTY_REDIRECTED = 0x2000,
        LocalParty = 0x10000,
        RemoteParty = 0x20000,
        CNO_MATCH = 0x100000,
        CNO_CALL_TO_VOICEMAIL = 0x200000
    }

    [Flags]
    public enum enumCompleteModes
    {
        Normal = 0x1,
        Consult = 0x2
    }

    public enum enumConfigChangeMode
    {
        None = 0
    }

    [Flags]
    public enum enumDeviceFlags
    {
        Monitor = 0x1,
        Conference = 0x2
    }

    [Flags]
    public enum enumEventFilter
    {
        FE_NONE = 0,
        callParty_RingReplacedByCallPark = 0x1
    }

    [Flags]
    public enum enumFeatureChange
    {
        fcDEVSPEC = 0x1
    }

    [Flags]
    public enum enumFeatureForwardFlags
    {
        None = 0
    }

    public enum enumFeatureStates
    {
        UNKNOWN = 0,
        OFF = 1,
        ON = 2,
        On = ON,
        xpPhFeatures_FeatureStateOn = ON,
        FS_DISABLED = 3,
        processing = 4
    }

    // Flags; FastFwd = 48 (TelephonySimple uses 48 in its place), FMC_Device = 2048 (TS:1326).
    [Flags]
    public enum enumFeatures
    {
        None = 0,
        FT_CALLFORWARD = 0x10,
        Forward = FT_CALLFORWARD | FEATURE_FORWARDDATA,   // any forwarding: a gateway line reports its FMC data as a forwarding change
        Forwarding = FT_CALLFORWARD,
        SimpleForwarding = FT_CALLFORWARD,
        xpPhLines_FeatureCallForward = FT_CALLFORWARD,
        FT_BUSY = 0x20,
        xpPhLines_FeatureDoNotDisturb = FT_BUSY,
        FastFwd = 0x30,
        eFeaturePassThrough = 0x40,
        eFeatureCallerIDRestriction = 0x80,
        FEATURE_FORWARDDATA = 0x400,
        xpPhLines_FeatureFmc = FEATURE_FORWARDDATA,
        FMCDevice = 0x800,
        FMC_Device = FMCDevice,
        ConferenceID = 0x1000
    }

    [Flags]
    public enum enumFilterCalls
    {
        FC_ALL = 0,
        ALL = FC_ALL,
        FC_IDLECALLS = 0x1,
        OLD = FC_IDLECALLS,
        FC_NEWCALLS_TAGGED = 0x2,
        New = FC_NEWCALLS_TAGGED,
        FC_CHANGEDCALLS_TAGGED = 0x4,
        FC_CHANGEDCALLS_NEW = 0x8,
        enumFilterCalls_Connected = 0x10,
        enumFilterCalls_Alerting = 0x20,
        fcgroupcalls = 0x40
    }

    [Flags]
    public enum enumLineChange
    {
        None = 0
    }

    [Flags]
    public enum enumLineFlags
    {
        AssistedDial = 0x1
    }

    [Flags]
    public enum enumLinePickupFlags
    {
        Pickup = 0x1,
        DirectedCallPickup = 0x2,
        Group = 0x4,
        Groupcall = Group
    }

    // Flags; 0x80 = out of service (kept when states are cleared); bits 0xFFF00000 = line caps.
    [Flags]
    public enum enumLineStates
    {
        eNone = 0,
        LST_NORMAL = 0x1,
        Offering = 0x2,
        eInService = LST_NORMAL,
        xpPhLines_LineStateOpen = LST_NORMAL,
        Onhook = LST_NORMAL,
        PhoneOutOfService = 0x40,
        LST_OUTOFSERVICE = 0x80,
        CallControlOutOfService = LST_OUTOFSERVICE,
        fncLDisabled = 0x100,
        MakeCall = 0x100000,
        HookSwitchChange = 0x200000
    }

    public static class LineState_Flags
    {
        public const int LINE_OFFERING = (int)enumLineStates.Offering;
    }

    public enum enumLineTypes
    {
        Any = 0
    }

    [Flags]
    public enum enumLoginMode
    {
        MXP_Authentication = 0x20   // the value of CALBEREL.Atlas.User.enumLoginMode, which ATUserSerial.LoginMode holds
    }

    [Flags]
    public enum enumPhoneChange
    {
        None = 0
    }

    [Flags]
    public enum enumPhoneStates
    {
        PHS_NOTEXISTING = 0,
        PHS_OPEN = 0x1,
        PHS_CLOSED = 0x2
    }

    public enum enumQueueInfo
    {
        QI_PRIV_AGENTID = 1,
        QI_PRIV_PASSW = 2
    }

    public enum enumSerializeMode
    {
        SEO_NONE = 0,
        SEO_INCREMENTAL_UPDATE = 1
    }

    public enum enumServiceChangeReason
    {
        NoError = 0,
        TEL_SC_NONE = NoError,
        enumServiceChange_None = NoError,
        ADMIN = 1,
        AlreadyConnected = 2,
        Initialization = 3,
        LineConfigChanged = 4,
        LineOpenFailure = 5,
        RegErrorInitialize = 6,
        TEL_PS_MODULE_STOPPED = 7,
        fneFCLWServerShutdown = TEL_PS_MODULE_STOPPED,
        TEL_SC_VIRTUAL_LINE = 8,
        ATTSrvEx_DisabledByConfig = 9,
        ATTSrvEx_LineIDSwitch = 10,
        ATTSrvEx_LinesAbort = 11,
        ATTSrvEx_PBXFailure = 12,
        ATTSrvEx_PBXReset = 13,
        fneFCLWResetAll = 14,
        fneFCLWServerRestart = 15,
        enumServiceChange_Security = 16,
        enumServiceChange_Trigger = 17,
        PBXDown = 18,
        ComLinkDown = 19
    }

    [Flags]
    public enum enumSnapShotChanges
    {
        CallState = 0x1,
        CallCaps = 0x2,
        TranferModes = 0x4
    }

    public enum enumSortMode
    {
        SM_NONE = 0,
        none = SM_NONE,
        NoSorting = SM_NONE,
        Name = 1,
        xp10_SortModeCallCreationTime = 2
    }

    public enum enumTelErrors
    {
        eNone = 0,
        NoError = eNone,
        eBusy = 1,
        LineOutOfService = 2,
        ATT_TLS_ERR_DEV_NO_LICENSE = 3,
        ATT_TLS_ERR_LINE_NOT_AVAILABLE = 4,
        CallListUpdate_Failed = 5,
        rResultErrorProxy = 6,
        enumTelErrors_unauthorized = 7
    }

    [Flags]
    public enum enumTeleNameSearchMode
    {
        none = 0,
        lines = 0x1,
        vdir = 0x2
    }

    public enum enumTransferActions
    {
        eTransferActionAttendedTransfer = 1
    }

    // Flags; the security manager masks 0xFFE, 0xFBE (transfer) and 0x40 (redirect).
    [Flags]
    public enum enumTransferModes
    {
        None = 0,
        Hold = 0x1,
        Blind = 0x2,
        Redirect = 0x4,
        eTransferModeTransferConference = 0x8,
        xp10_TransferFollowMe = 0x40
    }

    [Flags]
    public enum enumVirtualLineChange
    {
        VirtualLineChange_None = 0,
        VirtualLineChange_Type = 0x1,
        VirtualLineChange_Name = 0x2,
        VirtualLineChange_Parent = 0x4,
        VirtualLineChange_Public = 0x8,
        VirtualLineChange_ChildIndex = 0x10,
        VirtualLineChange_Order = 0x20,
        VirtualLineChange_Authorisation = 0x40,
        Disable = 0x80
    }

    [Flags]
    public enum enumVirtualLineFlags
    {
        None = 0,
        Unspecified = None,
        VLF_NONE = None,
        VirtualLine_None = None,
        VirtualLineOwner = 0x1,
        UserLine = 0x2,
        UserLineUserMainLine = 0x4,
        VirtualLine_UserMainLine = UserLineUserMainLine,
        VirtualLineOutgoingCallAllowed = 0x8,
        VirtualLineReadOnly = 0x10,
        VirtualLineIncomigCallAllowed = 0x20,
        VirtualLineSupervisor = 0x40,
        VirtualLineCallQueue = 0x80,
        VirtualLineRequestAgentState = 0x100
    }

    // Flags (VLP tests Static|Dynamic|Remote); each VLP type equals one VirtualLineConnection label.
    [Flags]
    public enum enumVirtualLineType
    {
        None = 0,
        none = None,
        VLT_NONE = None,
        Unspecified = None,
        Static = 0x1,
        STATIC = Static,
        SimpleVirtualLine = Static,
        UserVl = Static,
        eVirtualLineTypeStatic = Static,
        COMPHONE = Static,
        xpVLineUser = Static,
        xpVLineUserRemainingCallForwardDND = Static,
        VLT_HuntGroup = Static,
        CTI = Static,
        ATT_LineUser = Static,
        User = Static,
        xp10_LineUser = Static,
        Extension = Static,
        Dynamic = 0x2,
        ExtendedVirtualLine = Dynamic,
        Remote = 0x4,
        SimulatedTapiVirtualLine = Remote,
        Simulation = Remote,
        System = 0x8,
        TapiVirtualLine = System,
        LightweightSystemLine = System,
        FMC = 0x10,
        FollowMe = FMC,
        IPPhoneVirtualLine = 0x20,
        HotDeskingSource = 0x40,
        CallBridge = 0x80,
        xpVLineVMBox = 0x100
    }

    // PhoneCmd driver enums.
    public enum enumTelChange
    {
        None = 0
    }

    public enum enumLogModes2
    {
        None = 0
    }
}
