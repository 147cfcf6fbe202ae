// Stand-in for the telephony config library (CALBEREL.Atlas.Telephony.Config): its enums, every generation of names.
using System;

namespace CALBEREL.Atlas.Telephony.Config
{
    public enum ATTConfigObject
    {
        PBX = 1,
        PBX_LINE = 2,
        VIRTUAL_LINE = 3,
        DIAL_PARAM = 4,
        USER = 5,
    }

    public enum ATTConfigChangeReason
    {
        None = 0,
        ADDED = 1,
        CHANGED = 2,
        Update = CHANGED,
        DELETED = 3,
        Load = ADDED,
        Save = CHANGED,
        Credentials = 6,
    }

    [Flags]
    public enum ATTConfigObjectChange
    {
        None = 0,
        Active = 0x1,
        USS_MAIN_LINE = 0x100,
        USS_FMC_OLD = 0x200,
        USS_FMC_ACTIVE = 0x400,
        USS_FMC_DEVICE = 0x800,
        USS_FMC_DEVICE_LIST = 0x1000,
        USS_FMC_SIP_SOFTPHONE_DATA = 0x2000,
        USS_FMC_ANY = USS_FMC_ACTIVE | USS_FMC_DEVICE | USS_FMC_DEVICE_LIST | USS_FMC_SIP_SOFTPHONE_DATA,
        USS_AUTHENTICATIONS = 0x4000,
    }

    public enum ATTPBXSystem
    {
        Unknown = 0,
        None = Unknown,
        Tapi2Tel = 1, TAPI = Tapi2Tel,
        CstaTel = 2, CSTA = CstaTel, ALTECSTA = CstaTel,
        MXP = 3,
        freeSWITCH = 4, CONFERENCE = freeSWITCH,
        FreeSwitchGw = 5, FMC = FreeSwitchGw, AtlasPBX = FreeSwitchGw,
        Broadsoft = 6, BROADSOFT = Broadsoft,
        Innovaphone = 7,
        INTERNAL = 8,
        SkypeForBusiness = 9,
        Lync = 10,
        MLPP_CSTA = 11,
        FreeSwitch_CSTA = 12,
        Siemens = CstaTel,
        AAA = 14,
    }

    public enum ATTPBXType
    {
        Unknown = 0,
        None = Unknown,
        TAPI = 1, Tapi = TAPI,
        Hicom = 2, OpenScape_Office, OpenScapeBusiness, CAP, Hipath8000, TR87_CS1000, TR87_CS2000, AVAYA_DMCC, TR87_CME,
        CA4000, Telcat, Alcatel_OXE, Alcatel_OXO, Aastra_5000, Aastra_5000_Compatibility, Aastra_OmniPCX_Office,
        Aastra_1000, Mitel_5000, Aastra_MX_One, TR87_C5, TR87_CALBEREL,
        BroadWorks = 30, BS_WORKS = BroadWorks,
        BroadCloud = 31, BS_CLOUD = BroadCloud,
        VoipAnlage = 32, BS_DLAN = VoipAnlage, DLAN = VoipAnlage,
        BroadsoftPBX = 33,
        BroadsoftPbxFSVM = 34,
        MXP = 40, MXPPbx = MXP, Mpi = MXP,
        ConferenceServerMXP = 41,
        FreeSwitch = 50, FreeSwitchPBX = FreeSwitch, FREESWITCH = FreeSwitch,
        FreeSwitchGw = 51, FSF = FreeSwitchGw,
        FreeSwitchInternal = 52, FsInternalPbx = FreeSwitchInternal,
        XbosProminet = 60,
    }

    public enum ATTPBXTapiMode
    {
        Default = 0,
        Hide = Default,
        MatchingAddress = 1,
        Legacy = 2,
        Permanent = 3,
        MatchingName = 4,
        SpecifiedPermanentLineId = 5,
    }

    [Flags]
    public enum ATTPBXTapiEnumFlags
    {
        None = 0,
        Init = 1,
    }

    public enum ATTPBXLineQueryParam
    {
        AllObjectsForPBX = 0,
        Address = 1, ByLineAddress = Address, QueryAddress = Address,
        ByCallNumber = 2,
        ByLineGuid = 3,
        ByComputerName = 4,
        QueryCnoHash = 5,
    }

    public enum ATTPBXQueryParam
    {
        Active = 0,
        Fix = 1,
        GUID = 2,
        Guids = 3,
    }

    public enum ATTVirtualLineQueryParam
    {
        Active = 0,
        System = 1,
        Explicit = 2,
    }

    public enum ATTPBXLineUsage
    {
        None = 0,
        Owner,
        Member,
        Both,
        SharedOwner,
        SharedMember,
        SharedByUseGroup,
    }

    [Flags]
    public enum ATTPBXCreateLineFlags
    {
        None = 0,
        DeleteIdleMask = 0x1,
        DeleteDisabled = 0x2,
        DeleteNoTAPI = 0x4,
        DisabledOnlyMask = 0x8,
        DisabledTwoStep = 0x10,
        FilterAutoPbxPrefix = 0x20,
        FilterChangedTAPILineName = 0x40,
        UseExternalNameOnCreate = 0x80,
        UseDIDAddresses = 0x100,
        UseLineConfig = 0x200,
    }

    public enum ATTUserLineTypes
    {
        None_ = 0,
        FreeLine,
        Fixnet,
        User,
        Conference,
    }

    public enum ATTInternalNumberType
    {
        None = 0,
        FollowMe,
        Voicemail,
        RemoteSIPTarget,
    }

    [Flags]
    public enum ATTVirtualLineFlags
    {
        None = 0,
        VirtualLine_AutoConfig = 0x1,
        VirtualLine_AskOnUnknownCall = 0x2,
        VirtualLine_PublicAutoConfig = 0x4,
        VirtualLine_AfterCallLogout = 0x8,
        VirtualLine_ConferenceLine = 0x10,
        VirtualLine_LinesShare = 0x20,
        GroupVirtualLine = 0x40,
        FixedPBXLine = 0x80,
        ReadOnlyForOwner = 0x100,
        Supervisor = 0x200,
        QueueGroup = 0x400,
        RequestAgentState = 0x800,
        RestrictionReducedTo1 = 0x1000,
        NumberAsSipAccount = 0x2000,
    }

    public static class ATVirtualLine_Flags
    {
        public const ATTVirtualLineFlags XPO_NUMBER_AS_SIP_ACCOUNT = ATTVirtualLineFlags.NumberAsSipAccount;
    }

    public enum ATTVirtualLineOwnerOpenMode
    {
        OwnLinesAllCalls = 0,
        OwnLinesIncomingCalls,
        ComputerName,
        ClientIP,
        CallNumber,
    }

    public enum ATTAdminObject
    {
        MODULE = 0,
        PBX,
        Line,
        VirtualLine,
    }

    [Flags]
    public enum ATTAdminObjectWatch
    {
        None = 0,
        StateTrace = 1,
        DebugTrace = 2,
    }

    public enum ATTAdminActionState
    {
        None = 0,
        Running,
        Finished,
        Failed,
    }
}
