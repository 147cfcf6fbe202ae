// Stand-in for the MXP (mobile client) PBX driver (CALBEREL.Atlas.Telephony.PBX.MXP): lines with session log and events, authentications, edge-server access.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace CALBEREL.Atlas.Telephony.PBX.MXP
{
    public enum EnLogLevel
    {
        Off = -1,
        Error = 0,
        Warning = 1,
        Info = 2,
        All = 3
    }

    public enum EnLogType
    {
        Info,
        Warning,
        Error
    }

    public enum EnRegisterRequestReason
    {
        Job,
        LogReset,
        LineOpen
    }

    [Flags]
    public enum enMXPLineSimpleState
    {
        None = 0,
        Open = 1,
        Registered = 2
    }

    public enum EnCryptoVersion
    {
        None = 0,
        AdvancedMerge = 2,
        AdvancedMerge_Type1_MD5SHA256 = 3
    }

    public class MXPError
    {
        public MXPError(int a_code, string a_text)
        {
            Code = a_code;
            Text = a_text;
        }

        public int Code { get; }
        public string Text { get; }
    }

    public class MXPJournalEntry
    {
        public DateTime Time { get; set; }
        public TimeSpan Duration { get; set; }
        public string PartnerNumber { get; set; }
        public string PartnerName { get; set; }
        public enumCallStates TelStateHistory { get; set; }
        public enumCallStateFlags TelFlags { get; set; }
    }

    // the logged-in user and the client device of an MXP session
    public class MXPSecurityContext
    {
        public string UserName { get; set; }
        public string IMEI { get; set; }
        public string SIM { get; set; }
        public string CertGuid { get; set; }
        public string Model { get; set; }
        public string OSVer { get; set; }
        public string MXPVer { get; set; }
        public string CertVer { get; set; }
        public string Network { get; set; }
    }

    public class MXPSessionContextData
    {
        public DateTime SessionStart { get; set; }
        public DateTime? SessionEnd { get; set; }
        public bool Active => SessionEnd == null;
        public long BytesSent { get; set; }
        public long BytesReceived { get; set; }
        public string Reason { get; set; }
        public MXPSecurityContext Security { get; set; }
    }

    public delegate void MXPAssistedDialHandler(MXPLine a_line, uint a_reqID, string a_number, out string a_answerNumber, out int? a_answerTimeoutSeconds, out string a_redialNumber, out MXPError a_error);
    public delegate void MXPJournalSyncRequestHandler(MXPLine a_line, out DateTime? a_lastRecentJournalEntry);

    public class MXPLine : PbxLine
    {
        public MXPLine(int a_id) : base(a_id)
        {
        }

        public enMXPLineSimpleState SimpleState { get; set; } = enMXPLineSimpleState.Open;

        // session log level; Off (-1) = inactive
        public EnLogLevel MXPGetSessionLog { get; private set; } = EnLogLevel.Off;

        public MXPSecurityContext MXPSecurityContext { get; set; } = new MXPSecurityContext();

        public EnRegisterRequestReason? LastRegisterRequest { get; private set; }

        public event MXPAssistedDialHandler OnMXPAssistedDial;
        public event Action<MXPLine, uint, MXPError, MXPJournalEntry[], bool> OnMXPGetJournalResponse;
        public event MXPJournalSyncRequestHandler OnMXPJournalSyncRequest;
        public event Action<MXPLine, MXPJournalEntry[]> OnMXPJournalChange;
        public event Action<MXPLine, MXPSessionContextData> OnMXPSessionChange;
        public event Action<MXPLine, EnLogLevel, EnLogType, DateTime, string, string> OnMXPLog;

        // asks the client to register again, with the given session log level
        public void MXPReopen(EnRegisterRequestReason a_reason, EnLogLevel? a_level = null)
        {
            LastRegisterRequest = a_reason;
            MXPGetSessionLog = a_level ?? MXPGetSessionLog;
            SimpleState |= enMXPLineSimpleState.Open;
        }

        #region raised by the client side (simulator, tests): a mobile client's requests as they reach the line; the module's answers are returned

        // the client's session begins (SessionEnd null) or ends
        public void SessionChange(MXPSessionContextData a_context)
        {
            MXPSecurityContext = a_context.Security ?? MXPSecurityContext;
            SimpleState = a_context.Active ? SimpleState | enMXPLineSimpleState.Registered : SimpleState & ~enMXPLineSimpleState.Registered;
            OnMXPSessionChange?.Invoke(this, a_context);
        }

        // the client's journal has new entries
        public void JournalChange(MXPJournalEntry[] a_entries)
        {
            OnMXPJournalChange?.Invoke(this, a_entries);
        }

        // the client answers a journal request
        public void GetJournalResponse(uint a_reqID, MXPError a_error, MXPJournalEntry[] a_entries, bool a_moreData)
        {
            OnMXPGetJournalResponse?.Invoke(this, a_reqID, a_error, a_entries, a_moreData);
        }

        // the client asks from which time on its journal is to be synchronised
        public DateTime? JournalSyncRequest()
        {
            DateTime? last = null;
            OnMXPJournalSyncRequest?.Invoke(this, out last);
            return last;
        }

        public void Log(EnLogLevel a_level, EnLogType a_type, string a_src, string a_text)
        {
            if (MXPGetSessionLog != EnLogLevel.Off && a_level <= MXPGetSessionLog)
            {
                OnMXPLog?.Invoke(this, a_level, a_type, DateTime.UtcNow, a_src, a_text);
            }
        }

        public MXPError AssistedDial(uint a_reqID, string a_number, out string a_answerNumber, out int? a_answerTimeoutSeconds, out string a_redialNumber)
        {
            a_answerNumber = a_redialNumber = null;
            a_answerTimeoutSeconds = null;
            MXPError error = new MXPError(9, "Service not available");
            OnMXPAssistedDial?.Invoke(this, a_reqID, a_number, out a_answerNumber, out a_answerTimeoutSeconds, out a_redialNumber, out error);
            return error;
        }

        #endregion
    }

    public class MXPPbx : Pbx
    {
        public bool MXPEnableClientConnections { get; set; }

        public MXPAuthenticationManager MXPAuthenticationManager { get; } = new MXPAuthenticationManager();

        public override PbxLine CreateLine(int a_id)
        {
            return new MXPLine(a_id);
        }
    }

    public class MXPAuthentication
    {
        public MXPAuthentication(string a_key, string a_account, byte[] a_hash, EnCryptoVersion a_cryptoVersion, int a_minCryptoVersion)
        {
            Key = a_key;
            Account = a_account;
            Hash = a_hash;
            CryptoVersion = a_cryptoVersion;
            MinCryptoVersion = a_minCryptoVersion;
        }

        public string Key { get; }
        public string Account { get; }
        public byte[] Hash { get; }
        public EnCryptoVersion CryptoVersion { get; }
        public int MinCryptoVersion { get; }
    }

    public class MXPAuthenticationManager
    {
        private readonly Dictionary<string, MXPAuthentication> m_byKey = new Dictionary<string, MXPAuthentication>();

        public bool Enabled { get; set; } = true;

        public int Count
        {
            get { lock (m_byKey) { return m_byKey.Count; } }
        }

        public void AddAuthentication(MXPAuthentication a_auth)
        {
            lock (m_byKey) { m_byKey[a_auth.Key] = a_auth; }
        }

        public bool RemoveAuthenticationByKey(string a_key)
        {
            lock (m_byKey) { return m_byKey.Remove(a_key); }
        }

        public MXPAuthentication FindAuthenticationByKey(string a_key)
        {
            lock (m_byKey) { return m_byKey.TryGetValue(a_key, out var a) ? a : null; }
        }

        public void Clear()
        {
            lock (m_byKey) { m_byKey.Clear(); }
        }
    }

    // access to the MXP edge server (proxy connector)
    public static class ProxyConnectorAccess
    {
        // connects to the edge server; its version is the first line it sends (null if none within a second)
        public static bool CheckConnectionAndGetVersion(string a_server, int a_port, out string a_version)
        {
            a_version = null;
            try
            {
                using (var client = new TcpClient())
                {
                    if (!client.ConnectAsync(a_server, a_port).Wait(3000))
                    {
                        return false;
                    }
                    client.ReceiveTimeout = 1000;
                    try
                    {
                        a_version = new StreamReader(client.GetStream()).ReadLine();
                    }
                    catch (IOException)
                    {
                    }
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public static bool GetLocalVersion(out string a_version)
        {
            a_version = typeof(ProxyConnectorAccess).Assembly.GetName().Version?.ToString();
            return a_version != null;
        }
    }
}
