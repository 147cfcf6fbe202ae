// Stand-in for the FreeSWITCH SIP PBX drivers (CALBEREL.Atlas.Telephony.PBX): XCC/conference, gateway (FMC) and internal PBX, their lines and calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.Telephony.PBX
{
    public class FsSipPbx : Pbx
    {
        public int StunServerUpdates { get; private set; }

        public void UpdateStunServer()
        {
            StunServerUpdates++;
        }

        public override PbxLine CreateLine(int a_id)
        {
            return new FsSipPbxLine(a_id);
        }

        public virtual FsSipCall CreateCall(int a_hCall, bool a_inbound, string a_partnerNumber)
        {
            return new CB.ConferenceBaseCall(a_hCall);
        }

        protected override void CallChanged(int a_lineID, int a_hCall, bool a_inbound, string a_partnerNumber, bool a_exists)
        {
            if (Lines[a_lineID] is FsSipPbxLine line)
            {
                if (!a_exists)
                {
                    line.RemoveCall(a_hCall);
                }
                else if (line.FindCall(a_hCall) == null)
                {
                    var call = CreateCall(a_hCall, a_inbound, a_partnerNumber);
                    // the call's guid is the driver's (ACI_GUID), by which the module knows the call
                    if (Guid.TryParse(Convert.ToString(GetSnapShot(a_lineID)?.get_CallInfo(a_hCall, enumCallInfo.ACI_GUID)), out var guid))
                    {
                        call.Guid = guid;
                    }
                    line.AddCall(call);
                }
            }
        }
    }

    public class FsGatewayPbx : FsSipPbx
    {
        public override PbxLine CreateLine(int a_id)
        {
            return new FsFmcLine(a_id);
        }

        public override FsSipCall CreateCall(int a_hCall, bool a_inbound, string a_partnerNumber)
        {
            var call = new FsFmcCall(a_hCall, a_inbound);
            call.SetNumber(enumCallNumbers.xpNumberB, a_partnerNumber);
            return call;
        }
    }

    public class FsInternalPbx : FsSipPbx
    {
        // one session manager for FreeSWITCH's internal service, whichever driver instance hands it out (WebRTCModule keeps the first it gets)
        private static readonly Internal.FsInternalSessionManager s_sessionManager = new Internal.FsInternalSessionManager();

        public Internal.FsInternalSessionManager SessionManager => s_sessionManager;

        protected override void SetRunning(bool a_running)
        {
            SessionManager.SetState(a_running ? Internal.ServiceState.STARTED : Internal.ServiceState.Stopped);
        }
    }

    public class FsSipPbxLine : PbxLine
    {
        private readonly List<FsSipCall> m_calls = new List<FsSipCall>();

        public FsSipPbxLine(int a_id) : base(a_id)
        {
        }

        public int CountCalls
        {
            get { lock (m_calls) { return m_calls.Count; } }
        }

        public void AddCall(FsSipCall a_call)
        {
            lock (m_calls) { m_calls.Add(a_call); }
        }

        public bool RemoveCall(int a_hCall)
        {
            lock (m_calls) { return m_calls.RemoveAll(c => c.Handle == a_hCall) > 0; }
        }

        public FsSipCall FindCall(int a_hCall)
        {
            lock (m_calls) { return m_calls.FirstOrDefault(c => c.Handle == a_hCall); }
        }

        public FsSipCall FindCall(Guid a_guidCall)
        {
            lock (m_calls) { return m_calls.FirstOrDefault(c => c.Guid == a_guidCall); }
        }

        // call handles, oldest call first (the list keeps the creation order)
        public int[] GetCalls(enumSortMode a_sort)
        {
            lock (m_calls) { return m_calls.Select(c => c.Handle).ToArray(); }
        }
    }

    public class FsFmcLine : FsSipPbxLine
    {
        private static readonly TimeSpan s_keepAliveTimeout = TimeSpan.FromSeconds(90);
        private readonly Dictionary<Guid, (string Options, DateTime LastSeenUtc)> m_clients = new Dictionary<Guid, (string, DateTime)>();
        private readonly List<(Guid Client, Guid Call, DateTime DateTimeUtc, string Diagnostic)> m_diagnostics = new List<(Guid, Guid, DateTime, string)>();

        public FsFmcLine(int a_id) : base(a_id)
        {
        }

        // registration state of the line's SIP client: null = not started
        public bool? SipClientConnected { get; set; }

        public int SoftphoneActiveFmcDeviceTypes { get; set; }

        // (any softphone client online (null: none known), SIP client connected)
        public (bool?, bool?) GetSoftphoneStatus()
        {
            lock (m_clients)
            {
                bool? online = m_clients.Count == 0 ? (bool?)null : m_clients.Keys.Any(k => GetSoftphoneClientStatus(k).Online == true);
                return (online, SipClientConnected);
            }
        }

        public (string Options, bool? Online, DateTime? LastSeenUtc) GetSoftphoneClientStatus(Guid a_client)
        {
            lock (m_clients)
            {
                if (!m_clients.TryGetValue(a_client, out var c))
                {
                    return (null, null, null);
                }
                return (c.Options, DateTime.UtcNow - c.LastSeenUtc < s_keepAliveTimeout, c.LastSeenUtc);
            }
        }

        public string TraceSoftphoneStatus(string a_separator)
        {
            lock (m_clients)
            {
                return string.Join(a_separator, m_clients.Keys.Select(k => { var s = GetSoftphoneClientStatus(k); return $"{k}: online={s.Online}, seen={s.LastSeenUtc:u}"; }));
            }
        }

        public void SoftphoneKeepAlive(Guid a_client, string a_options)
        {
            lock (m_clients) { m_clients[a_client] = (a_options, DateTime.UtcNow); }
        }

        public (DateTime DateTimeUtc, string Diagnostic)[] GetSoftphoneDiagnostics(Guid a_client, Guid a_call, string a_options)
        {
            lock (m_diagnostics)
            {
                return m_diagnostics.Where(d => d.Client == a_client && (a_call == Guid.Empty || d.Call == a_call)).Select(d => (d.DateTimeUtc, d.Diagnostic)).ToArray();
            }
        }
    }

    public class FsSipCall
    {
        public FsSipCall(int a_hCall)
        {
            Handle = a_hCall;
        }

        public int Handle { get; }

        public Guid Guid { get; set; } = Guid.NewGuid();
    }

    public abstract class FsFmcCallBase : FsSipCall
    {
        private readonly Dictionary<enumCallNumbers, string> m_numbers = new Dictionary<enumCallNumbers, string>();

        protected FsFmcCallBase(int a_hCall, bool a_inbound) : base(a_hCall)
        {
            IsInbound = a_inbound;
        }

        public bool IsInbound { get; }

        // FreeSWITCH channel uuids of the two legs
        public string LegA { get; set; } = Guid.NewGuid().ToString();
        public string LegB { get; set; } = Guid.NewGuid().ToString();

        public Guid? DependCall { get; set; }

        public List<string> ConfMemberUuids { get; } = new List<string>();

        public string GetNumber(enumCallNumbers a_which)
        {
            lock (m_numbers) { return m_numbers.TryGetValue(a_which, out var n) ? n : null; }
        }

        public void SetNumber(enumCallNumbers a_which, string a_number)
        {
            lock (m_numbers) { m_numbers[a_which] = a_number; }
        }

        public void AddConfMemberUuid(string a_uuid)
        {
            lock (ConfMemberUuids) { ConfMemberUuids.Add(a_uuid); }
        }
    }

    public class FsFmcCall : FsFmcCallBase
    {
        public FsFmcCall(int a_hCall, bool a_inbound) : base(a_hCall, a_inbound)
        {
        }
    }
}

namespace CALBEREL.Atlas.Telephony.PBX.CB
{
    // a call of a conference (XCC) line: the users taking part and what each may do
    public class ConferenceBaseCall : FsSipCall
    {
        private readonly Dictionary<(Guid, bool), enumTransferModes> m_users = new Dictionary<(Guid, bool), enumTransferModes>();

        public ConferenceBaseCall(int a_hCall) : base(a_hCall)
        {
        }

        public void SetUserAccess(Guid a_user, bool a_isXPhoneUserGuid, enumTransferModes a_access)
        {
            lock (m_users) { m_users[(a_user, a_isXPhoneUserGuid)] = a_access; }
        }

        public bool RemoveUser(Guid a_user, bool a_isXPhoneUserGuid)
        {
            lock (m_users) { return m_users.Remove((a_user, a_isXPhoneUserGuid)); }
        }

        public bool GetUserAccess(Guid a_user, bool a_isXPhoneUserGuid, out enumTransferModes a_access)
        {
            lock (m_users) { return m_users.TryGetValue((a_user, a_isXPhoneUserGuid), out a_access); }
        }
    }
}
