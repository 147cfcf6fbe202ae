// Stand-in for the telephony contract library's sub-namespaces: debugging, WebRTC, screen sharing, authentication, conference, softphone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace CALBEREL.Atlas.Telephony.Debugging
{
    [Serializable]
    public class IntDebugLogData
    {
        public DateTime time;
        public string category;
        public string source;
        public int level;
        public int type;
        public string message;
        public string description;
    }

    [Serializable]
    public class IntDebugObjectData
    {
        [Flags]
        public enum Flags
        {
            None = 0,
            Mask = 0xFF
        }

        public long ID;
        public string source;
        public string name;
        public string info;
        public Flags flags;
        public ATGuid adminObjectGuid;
    }

    [Flags]
    public enum DebugObjectQueryFlags
    {
        ReadAll = 0x1,
        ReadChilds = 0x2,
        ReadParents = 0x4,
        FilterInclude = 0x8,
        FilterExlude = 0x10
    }

    public enum DebugObjectActionType
    {
        SetDebugFlags = 1
    }

    public interface ITelephonyDebug
    {
        Hashtable GetAccessRights(ATGuid a_userAccess, ATGuid a_user, ATGuid a_line);
        ATTLineSerial SnapShotLine(ATGuid a_user, ATGuid a_line, bool a_admin);
        ATTCallSerial SnapShotCall(ATGuid a_user, ATGuid a_line, ATGuid a_call, bool a_admin);
        void EnableLogHook(ATStringCollection a_categoryList);
        ArrayList GetLogData();
        ArrayList QueryDebugObjectData(long[] a_objectID, ATStringCollection a_sourceList, DebugObjectQueryFlags a_flags);
        void DebugObjectAction(long[] a_objectID, DebugObjectActionType a_action, object a_actionData);
    }
}

namespace CALBEREL.Atlas.Telephony.WebRTC
{
    public enum ATTWebRTCSessionType
    {
        None = 0,
        Promote = 1,
        UpdateUser = 2
    }

    // Created < Connecting < Connected are the active states.
    public enum ATTWebRTCSessionState
    {
        Created = 0,
        Connecting = 1,
        Connected = 2,
        Release = 3,
        Failed = 4,
        Destroyed = 5
    }

    public enum ATTWebRTCSessionStateReason
    {
        None = 0,
        LocalRelease,
        RemoteUserChange,
        TargetInvalid,
        TimeOut,
        Canceled,
        Error,
        MediaDestroyed
    }

    public static class ATTWebRTCSessionStateExtensions
    {
        public static bool IsActive(this ATTWebRTCSessionState a_state)
        {
            return a_state == ATTWebRTCSessionState.Connecting || a_state == ATTWebRTCSessionState.Connected;
        }
    }

    [Flags]
    public enum ATTWebRTCConfigFlags
    {
        None = 0
    }

    [Serializable]
    public class ATTWebRTCConfig
    {
        public ATTWebRTCConfig(ATUri[] a_iceServers, ATTWebRTCConfigFlags a_flags)
        {
            IceServers = a_iceServers;
            Flags = a_flags;
        }

        public ATUri[] IceServers { get; private set; }
        public ATTWebRTCConfigFlags Flags { get; private set; }
    }

    [Serializable]
    public class ATTWebRTCSessionDTO
    {
        public ATTWebRTCSessionDTO(ATGuid a_sessionId, ATGuid a_connectionId)
        {
            SessionId = a_sessionId;
            ConnectionId = a_connectionId;
        }

        public ATGuid SessionId { get; private set; }
        public ATGuid ConnectionId { get; private set; }
        public ATTWebRTCSessionState State { get; set; }
        public ATTWebRTCSessionStateReason? Reason { get; set; }
        public (ATUri, ATTWebRTCSessionType, string)? MonitorData { get; set; }
    }

    public static class ATTWebRTCSession
    {
        // Target forms: "" (none), a guid (meeting), a number (meeting id), "screensharing:<session guid>/<key>", else a plain address.
        public static (bool IsValid, (ATGuid?, long?, string, (ATGuid, string)?) Target) ValidateTarget(string a_target)
        {
            if (string.IsNullOrEmpty(a_target))
            {
                return (true, (null, null, null, null));
            }
            if (a_target.StartsWith("screensharing:", StringComparison.OrdinalIgnoreCase))
            {
                var parts = a_target.Substring(14).Split(new[] { '/' }, 2);
                ATGuid session;
                if (!ATGuid.TryParse(parts[0], out session))
                {
                    return (false, (null, null, a_target, null));
                }
                return (true, (null, null, null, (session, parts.Length > 1 ? parts[1] : "")));
            }
            ATGuid meeting;
            if (ATGuid.TryParse(a_target, out meeting))
            {
                return (true, (meeting, null, null, null));
            }
            long meetingId;
            if (long.TryParse(a_target, out meetingId))
            {
                return (true, (null, meetingId, null, null));
            }
            return (a_target.Trim().Length > 0, (null, null, a_target, null));
        }
    }

    public interface ITelephonyWebRTCService
    {
        void Start();
        void StartEx(ATTWebRTCSessionType[] a_monitorAllSessions);
        void Stop();
        Task<(ATGuid SessionId, ATUri Owner)> CreateSessionAsync(ATUri a_owner, ATTWebRTCSessionType a_type, string a_target, (ATGuid TenantGuid, string ApplicationId)? a_application = default);
        Task ReleaseSessionAsync(ATGuid a_sessionId);
        Task<ATGuid> InitSessionAsync(ATGuid a_sessionId, string a_sdp);
        Task<string> ConnectSessionAsync(ATGuid a_sessionId, ATGuid a_connectionId);
        Task DisconnectSessionAsync(ATGuid a_sessionId, ATGuid a_connectionId);
        Task AddLocalCandidatesAsync(ATGuid a_sessionId, ATGuid a_connectionId, string a_sdp);
        Task<string> UpdateSessionAsync(ATGuid a_sessionId, ATGuid a_connectionId, string a_sdp);
        Task SetMediaStateAsync(ATGuid a_sessionId, ATGuid a_connectionId, ATTWebRTCSessionState a_state);
        Task<ATTWebRTCConfig> GetConfigAsync(ATGuid a_sessionId);
    }

    public interface ITelephonyWebRTCServiceCallback
    {
        void OnServiceChanged(bool a_inService, string a_reason);
        void OnSessionChanged(ATTWebRTCSessionDTO a_data);
    }
}

namespace CALBEREL.Atlas.Telephony.ScreenSharing
{
    [Flags]
    public enum ATTScreenSharingSessionFlags
    {
        None = 0,
        AutoContinue = 0x1
    }

    // ordered: Created < Idle, Connecting, Started < Closed
    public enum ATTScreenSharingSessionState
    {
        Created = 0,
        Idle = 1,
        Connecting = 2,
        Started = 3,
        Closed = 4
    }

    public enum ATTScreenSharingConnectionState
    {
        None = 0,
        Pending = 1,
        Connected = 2
    }

    // Immutable: every Update* returns a changed copy.
    [Serializable]
    public class ATTScreenSharingMember
    {
        public ATTScreenSharingMember(ATUri a_memberId, (ATGuid, string, ATTScreenSharingConnectionState)[] a_connections = null, (ATGuid, string)? a_presenter = null)
        {
            MemberId = a_memberId;
            Connections = a_connections ?? new (ATGuid, string, ATTScreenSharingConnectionState)[0];
            IsPresenter = a_presenter;
        }

        public ATUri MemberId { get; private set; }
        public (ATGuid, string, ATTScreenSharingConnectionState)[] Connections { get; private set; }
        public (ATGuid, string)? IsPresenter { get; private set; }

        public ATTScreenSharingConnectionState? GetConnectionState(ATGuid a_connectionId)
        {
            foreach (var c in Connections)
            {
                if (c.Item1 == a_connectionId)
                {
                    return c.Item3;
                }
            }
            return null;
        }

        public ATTScreenSharingMember UpdateSetConnectionState(ATTScreenSharingConnectionState a_state)
        {
            return UpdateSetConnectionState(x => null, a_state);
        }

        // state per connection from a_get, a_default where it knows none
        public ATTScreenSharingMember UpdateSetConnectionState(Func<ATGuid, ATTScreenSharingConnectionState?> a_get, ATTScreenSharingConnectionState a_default)
        {
            return new ATTScreenSharingMember(MemberId, Connections.Select(c => (c.Item1, c.Item2, a_get(c.Item1) ?? a_default)).ToArray(), IsPresenter);
        }

        public ATTScreenSharingMember UpdatePresenter(ATGuid? a_connectionId)
        {
            string key = null;
            if (a_connectionId == null || !TryGetConnectionKey(a_connectionId.Value, out key))
            {
                return new ATTScreenSharingMember(MemberId, Connections, a_connectionId == null ? ((ATGuid, string)?)null : (a_connectionId.Value, null));
            }
            return new ATTScreenSharingMember(MemberId, Connections, (a_connectionId.Value, key));
        }

        public ATTScreenSharingMember UpdateAddOrReplaceConnection((ATGuid, string, ATTScreenSharingConnectionState) a_connection)
        {
            var list = Connections.Where(c => c.Item1 != a_connection.Item1).ToList();
            list.Add(a_connection);
            return new ATTScreenSharingMember(MemberId, list.ToArray(), IsPresenter);
        }

        public ATTScreenSharingMember UpdateMemberId(ATUri a_memberId)
        {
            return new ATTScreenSharingMember(a_memberId, Connections, IsPresenter);
        }

        public bool TryGetConnectionId(string a_key, ref ATGuid a_connectionId)
        {
            foreach (var c in Connections)
            {
                if (c.Item2 == a_key)
                {
                    a_connectionId = c.Item1;
                    return true;
                }
            }
            return false;
        }

        public bool TryGetConnectionKey(ATGuid a_connectionId, out string a_key)
        {
            foreach (var c in Connections)
            {
                if (c.Item1 == a_connectionId)
                {
                    a_key = c.Item2;
                    return true;
                }
            }
            a_key = null;
            return false;
        }

        public string ToString(bool a_details)
        {
            var s = $"{MemberId}{(IsPresenter != null ? "(presenter)" : "")}";
            return a_details ? s + "[" + string.Join(",", Connections.Select(c => $"{c.Item1}/{c.Item2}/{c.Item3}")) + "]" : s;
        }

        public override string ToString()
        {
            return ToString(false);
        }
    }

    public interface ITelephonyScreenSharingService
    {
        void Start();
        void Stop();
        Task CreateSessionAsync(ATGuid a_serviceId, ATGuid a_sessionId, ATTScreenSharingMember[] a_members, ATTScreenSharingSessionFlags a_flags, string a_diagnostic);
        Task SetPresenterAsync(ATGuid a_sessionId, (ATUri member, ATGuid callId) a_presenter);
        Task CloseSessionAsync(ATGuid a_sessionId);
        Task AddOrUpdateMembersAsync(ATGuid a_sessionId, ATTScreenSharingMember[] a_members);
        Task RemoveMembersAsync(ATGuid a_sessionId, ATUri[] a_memberIds);
    }

    public interface ITelephonyScreenSharingServiceCallback
    {
        void OnServiceChanged(bool a_inService, string a_diagnostic);
        void OnSessionCreated(ATGuid a_serviceId, ATGuid a_sessionId, ATTScreenSharingMember[] a_members, ATTScreenSharingSessionFlags a_flags, ATTScreenSharingSessionState a_state, string a_diagnostic);
        void OnSessionState(ATGuid a_sessionId, ATTScreenSharingSessionState a_state);
        void OnMembersAddOrUpdate(ATGuid a_sessionId, ATTScreenSharingMember[] a_members);
        void OnMembersRemove(ATGuid a_sessionId, ATUri[] a_memberIds);
    }
}

namespace CALBEREL.Atlas.Telephony.Authentication
{
    public enum ATTAuthenticationStatus
    {
        Unknown = 0,
        Success = 1,
        Suspended = 2,
        Failed = 3,
        DeviceDefault = 4,
        Deleted = 5
    }

    public enum ATTChangeAuthenticationResult
    {
        Unknown = 0,
        Success = 1,
        Failed = 2,
        StartTimeout = 3
    }

    [Serializable]
    public class ATTAuthentication
    {
        public string ProviderInfo { get; set; }
        public ATTAuthenticationStatus Status { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string ProviderDisplayName { get; set; }
        public Uri ExternalLogin { get; set; }
        public string AccountDisplayName { get; set; }

        public override string ToString()
        {
            return $"{ProviderInfo}:{Account} ({Status})";
        }
    }
}

namespace CALBEREL.Atlas.Telephony.Conference
{
    // a conference line of the client library (a line a virtual line returns through GetAt<ATTConferenceLine>)
    public interface ATTConferenceLine : IATTLine
    {
    }

    public enum ATTSetupConferenceUser
    {
        Undefined = 0,
        AnyDeviceLine = 1
    }

    public enum ATTSetupConferenceSender
    {
        Undefined = 0,
        ConferenceCTI = 1
    }

    [Flags]
    public enum ATTSetupConferenceFlags
    {
        None = 0,
        ConferenceAdhoc = 0x1
    }

    [Serializable]
    public class ATTSetupConferenceMember
    {
        public ATTSetupConferenceMember(ATGuid a_guid, ATUri a_uri, ATTSetupConferenceUser a_user, string a_displayName, string a_extendedData, List<ATTCallNumber> a_fromNumbers)
        {
            Guid = a_guid;
            Uri = a_uri;
            User = a_user;
            DisplayName = a_displayName;
            ExtendedData = a_extendedData;
            PossibleFromNumbers = a_fromNumbers ?? new List<ATTCallNumber>();
        }

        public ATGuid Guid { get; private set; }
        public ATUri Uri { get; private set; }
        public ATTSetupConferenceUser User { get; private set; }
        public string DisplayName { get; set; }
        public string ExtendedData { get; set; }
        public List<ATTCallNumber> PossibleFromNumbers { get; private set; }
        public List<ATGuid> DependCallGuids { get; } = new List<ATGuid>();

        public void SetPossibleFromNumbers(List<ATTCallNumber> a_numbers)
        {
            PossibleFromNumbers = a_numbers ?? new List<ATTCallNumber>();
        }
    }

    [Serializable]
    public class ATTSetupConference
    {
        public const string GroupName_ConferenceCTI = "ConferenceCTI";

        public ATTSetupConference(ATGuid a_guid, List<ATTSetupConferenceMember> a_members)
        {
            Guid = a_guid;
            Members = a_members ?? new List<ATTSetupConferenceMember>();
        }

        public ATGuid Guid { get; private set; }
        public List<ATTSetupConferenceMember> Members { get; private set; }
        public bool IsActive { get; set; }
        public ATTSetupConferenceSender Sender { get; set; }
        public ATTSetupConferenceFlags Flags { get; set; }
        public CultureInfo Culture { get; set; }
        public string GroupName { get; set; }
    }
}

namespace CALBEREL.Atlas.Telephony.Softphone
{
    [Serializable]
    public class ATTSoftphoneData
    {
        public string Data { get; set; }
    }
}
