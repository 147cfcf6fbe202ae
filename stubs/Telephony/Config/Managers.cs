// Stand-in for the telephony config library: the managers over the config store (queries, create/modify/delete).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using CALBEREL.Atlas.Telephony.Authentication;
using CALBEREL.Atlas.Telephony.Config.MXP;
using CALBEREL.Atlas.Telephony.Fmc;

namespace CALBEREL.Atlas.Telephony.Config
{
    internal static class GuidArgs
    {
        // "g1;g2" or "g1,g2" -> guids
        public static HashSet<ATGuid> Parse(string a_arg)
        {
            var set = new HashSet<ATGuid>();
            foreach (var s in (a_arg ?? "").Split(new[] { ';', ',', '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ATGuid g;
                if (ATGuid.TryParse(s.Trim(), out g)) set.Add(g);
            }
            return set;
        }
    }

    public class PBXManager
    {
        private readonly TelephonyConfigManager m_tcm;
        private readonly ConcurrentDictionary<ATGuid, Tuple<ATTAdminActionState, string>> m_createResults = new ConcurrentDictionary<ATGuid, Tuple<ATTAdminActionState, string>>();

        public PBXManager(TelephonyConfigManager a_tcm) { m_tcm = a_tcm; }

        // the driver of a managed PBX kind ("MXPPbx", "FsSipPbx", "FsGatewayPbx", ...; a_baseName = its base kind):
        // the PBX object of that kind, which is the simulated PhoneCmd driver
        public static IPhoneCmd3 CreatePBXInstance(string a_name, string a_baseName)
        {
            return PBX.Pbx.Create(a_name);
        }

        public ArrayList Query(ATTPBXQueryParam a_param, string a_arg)
        {
            var guids = GuidArgs.Parse(a_arg);
            return new ArrayList(m_tcm.Select(m_tcm.m_pbxes, p => a_param == ATTPBXQueryParam.Active || guids.Contains(p.Guid)));
        }

        public ArrayList ACSys_Query(ATTPBXQueryParam a_param, string a_arg) { return Query(a_param, a_arg); }
        public ATTPBXObjectSerial ACSys_Get(ATGuid a_guid) { return m_tcm.Get(m_tcm.m_pbxes, a_guid); }

        public ATTPBXType ACSys_GetType(ATGuid a_guid)
        {
            var p = ACSys_Get(a_guid);
            return p != null ? p.PBXType : ATTPBXType.Unknown;
        }

        public ATTPBXSystem ACSys_GetPBXSystem(ATGuid a_guid) { return PBXTypeToPBXSystem(ACSys_GetType(a_guid)); }

        public ATTPBXSystem PBXTypeToPBXSystem(ATTPBXType a_type)
        {
            switch (a_type)
            {
                case ATTPBXType.Unknown: return ATTPBXSystem.Unknown;
                case ATTPBXType.TAPI: return ATTPBXSystem.TAPI;
                case ATTPBXType.MXP:
                case ATTPBXType.ConferenceServerMXP: return ATTPBXSystem.MXP;
                case ATTPBXType.FreeSwitch: return ATTPBXSystem.freeSWITCH;
                case ATTPBXType.FreeSwitchGw:
                case ATTPBXType.FreeSwitchInternal:
                case ATTPBXType.BroadsoftPbxFSVM: return ATTPBXSystem.FreeSwitchGw;
                case ATTPBXType.BroadWorks:
                case ATTPBXType.BroadCloud:
                case ATTPBXType.VoipAnlage:
                case ATTPBXType.BroadsoftPBX: return ATTPBXSystem.Broadsoft;
                case ATTPBXType.XbosProminet: return ATTPBXSystem.Innovaphone;
                default: return ATTPBXSystem.CSTA;
            }
        }

        public ATGuid ACSys_GetDefaultFreeSwitch()
        {
            var p = m_tcm.Select(m_tcm.m_pbxes, x => x.PBXType == ATTPBXType.FreeSwitch).FirstOrDefault();
            return p != null ? p.Guid : ATGuid.Empty;
        }

        public List<ATGuid> ACSys_GetFSGateways()
        {
            return m_tcm.Select(m_tcm.m_pbxes, x => x.PBXType == ATTPBXType.FreeSwitchGw).Select(x => x.Guid).ToList();
        }

        public ATTPBXObjectSerial ACSys_GetFsInternalPbx()
        {
            return m_tcm.Select(m_tcm.m_pbxes, x => x.PBXType == ATTPBXType.FreeSwitchInternal).FirstOrDefault();
        }

        public void ACSys_SetPBXLineCreateResult(ATGuid a_pbx, ATTAdminActionState a_state, string a_text)
        {
            m_createResults[a_pbx] = Tuple.Create(a_state, a_text);
        }

        // the last line-create result of a PBX (state, protocol), null if none
        public Tuple<ATTAdminActionState, string> GetPBXLineCreateResult(ATGuid a_pbx)
        {
            Tuple<ATTAdminActionState, string> r;
            return m_createResults.TryGetValue(a_pbx, out r) ? r : null;
        }

        // no web proxy is configured on this host: the PBX objects keep their settings
        public void UpdateWebProxySettings(ArrayList a_pbxes, bool a_b) { }

        // var-config keys the config library sets itself (not admin-entered)
        public HashSet<string> GetInternalPBXVarConfigKeys(ATGuid a_pbx) { return new HashSet<string> { "SatelliteID", "XPhoneServerHost", "FreeSwitchHost" }; }
        public HashSet<string> GetInternalPBXLineVarConfigKeys(ATGuid a_pbx) { return new HashSet<string> { "TAPILineName", "TAPILinePermanentID", "ConfigModificationException" }; }

        public void Create(ref ATTPBXObjectSerial a_pbx) { m_tcm.Store(m_tcm.m_pbxes, ATTConfigObject.PBX, ref a_pbx, true); }
        public void Modify(ref ATTPBXObjectSerial a_pbx) { m_tcm.Store(m_tcm.m_pbxes, ATTConfigObject.PBX, ref a_pbx, false); }
        public bool Delete(ATGuid a_guid) { return m_tcm.Remove(m_tcm.m_pbxes, ATTConfigObject.PBX, a_guid); }
    }

    public class PBXLineManager
    {
        private readonly TelephonyConfigManager m_tcm;

        public PBXLineManager(TelephonyConfigManager a_tcm) { m_tcm = a_tcm; }

        private bool Match(ATTPBXLineObjectSerial a_line, ATTPBXLineQueryParam a_param, string a_arg)
        {
            switch (a_param)
            {
                case ATTPBXLineQueryParam.Address: return string.Equals(a_line.LineAddress, a_arg);
                case ATTPBXLineQueryParam.ByCallNumber: return string.Equals(a_line.LineAddress, a_arg) || GetAddressHash(a_line) == new ATTCallNumber(a_arg).GetCnoHash();
                case ATTPBXLineQueryParam.QueryCnoHash: return GetAddressHash(a_line) == a_arg;
                case ATTPBXLineQueryParam.ByLineGuid: return GuidArgs.Parse(a_arg).Contains(a_line.Guid);
                case ATTPBXLineQueryParam.ByComputerName: return string.Equals(a_line.Computer, a_arg, StringComparison.OrdinalIgnoreCase);
                default: return true;
            }
        }

        public ArrayList Query(ATTPBXLineQueryParam a_param, string a_arg) { return new ArrayList(m_tcm.Select(m_tcm.m_lines, x => Match(x, a_param, a_arg))); }
        public ArrayList QueryPBX(ATGuid a_pbx, ATTPBXLineQueryParam a_param, string a_arg = null) { return new ArrayList(m_tcm.Select(m_tcm.m_lines, x => x.PBXGuid == a_pbx && Match(x, a_param, a_arg))); }
        public ArrayList ACSys_Query(ATTPBXLineQueryParam a_param, string a_arg) { return Query(a_param, a_arg); }
        public ArrayList ACSys_QueryPBX(ATGuid a_pbx, ATTPBXLineQueryParam a_param, string a_arg) { return QueryPBX(a_pbx, a_param, a_arg); }

        public ATTPBXLineObjectSerial ACSys_Get(ATGuid a_guid) { return m_tcm.Get(m_tcm.m_lines, a_guid); }

        public ArrayList ACSys_Get(ATGuidCollection a_guids)
        {
            var set = new HashSet<ATGuid>(a_guids.Cast<ATGuid>());
            return new ArrayList(m_tcm.Select(m_tcm.m_lines, x => set.Contains(x.Guid)));
        }

        // guids of all enabled lines
        public ATGuidCollection ACSys_GetGuids(bool a_b1, bool a_b2, bool a_b3)
        {
            var c = new ATGuidCollection();
            foreach (var l in m_tcm.Select(m_tcm.m_lines, x => x.Enabled)) c.Add(l.Guid);
            return c;
        }

        public int ACSys_GetCount() { return m_tcm.Select(m_tcm.m_lines, x => true).Count; }

        public ATGuid ACSys_GetPBXGuid(ATGuid a_line)
        {
            var l = ACSys_Get(a_line);
            return l != null ? l.PBXGuid : ATGuid.Empty;
        }

        public List<ATGuid> ACSys_GetGuidsWithActiveDialParam(ATGuid a_dialParam)
        {
            return m_tcm.Select(m_tcm.m_lines, x => FindDialParamGuid(x) == a_dialParam).Select(x => x.Guid).ToList();
        }

        public void ACSys_Modify(ref ATTPBXLineObjectSerial a_line, bool a_noEvents) { m_tcm.Store(m_tcm.m_lines, ATTConfigObject.PBX_LINE, ref a_line, false, a_noEvents); }

        // the line with the var-config of its PBX's line template added (line values win)
        public ATTPBXLineObjectSerial ACSys_AddTemplateConfig(ATTPBXLineObjectSerial a_line)
        {
            var c = (ATTPBXLineObjectSerial)a_line.Clone();
            var pbx = m_tcm.PBXManager.ACSys_Get(a_line.PBXGuid);
            var t = pbx != null ? pbx.FindPBXLineVarConfig(a_line.PBXLineVarConfigGuid) : null;
            if (t != null)
                foreach (string k in t.VarConfig.Keys)
                    if (!c.VarConfig.ContainsKey(k)) c.VarConfig[k] = t.VarConfig[k];
            return c;
        }

        public ATTPBXLineObjectSerial GetNew() { return new ATTPBXLineObjectSerial(); }

        // a new line for the address on the first enabled PBX with a line-create range covering it; null if none
        public ATTPBXLineObjectSerial GetNewAutoConfig(string a_address, bool a_b)
        {
            var existing = Query(ATTPBXLineQueryParam.Address, a_address);
            if (existing.Count > 0) return (ATTPBXLineObjectSerial)existing[0];
            foreach (var pbx in m_tcm.Select(m_tcm.m_pbxes, x => x.Enabled))
                foreach (ATTPBXLineCreateInfo ci in pbx.PBXLineCreateInfo)
                {
                    string a = null, did = null;
                    if (new ATTPBXLineCreateFilter(pbx, ci, null, false, true).IsValidAddress(a_address, ref a, ref did, null, null))
                    {
                        var l = new ATTPBXLineObjectSerial { PBXGuid = pbx.Guid, LineAddress = a, DialParamGuid = ci.DialParamGuid, PBXLineVarConfigGuid = ci.PBXLineVarConfigGuid };
                        FormatName(l);
                        return l;
                    }
                }
            return null;
        }

        public void Create(ref ATTPBXLineObjectSerial a_line) { m_tcm.Store(m_tcm.m_lines, ATTConfigObject.PBX_LINE, ref a_line, true); }
        public void Modify(ref ATTPBXLineObjectSerial a_line) { m_tcm.Store(m_tcm.m_lines, ATTConfigObject.PBX_LINE, ref a_line, false); }
        public void ModifyVarConfig(ATTPBXLineObjectSerial a_line)
        {
            var l = ACSys_Get(a_line.Guid);
            if (l == null) return;
            l.VarConfig = a_line.VarConfig.Clone();
            Modify(ref l);
        }
        public bool Delete(ATGuid a_guid) { return m_tcm.Remove(m_tcm.m_lines, ATTConfigObject.PBX_LINE, a_guid); }

        // how the line is used by virtual lines: Owner (a user's static line), Member (other), Both, None
        public ATTPBXLineUsage Usage(ATGuid a_line)
        {
            var vls = m_tcm.Select(m_tcm.m_vlines, x => x.PrimaryLine == a_line);
            bool owner = vls.Any(x => ATTSrvRoot.IsUserGuid(x.ParentGuid)), member = vls.Any(x => !ATTSrvRoot.IsUserGuid(x.ParentGuid));
            return owner && member ? ATTPBXLineUsage.Both : owner ? ATTPBXLineUsage.Owner : member ? ATTPBXLineUsage.Member : ATTPBXLineUsage.None;
        }

        // name = "<PBX name> <address>" or the given name
        public void FormatName(ATTPBXLineObjectSerial a_line, string[] a_names = null, bool a_b = false, string a_name = null)
        {
            if (!string.IsNullOrEmpty(a_name)) { a_line.Name = a_name; return; }
            if (a_names != null && a_names.Length > 0 && !string.IsNullOrEmpty(a_names[0])) { a_line.Name = a_names[0]; return; }
            var pbx = m_tcm.PBXManager.ACSys_Get(a_line.PBXGuid);
            a_line.Name = ((pbx != null ? pbx.Name + " " : "") + a_line.LineAddress).Trim();
        }

        public bool IsValid(ATGuid a_line) { return !a_line.IsEmptyGuid && ACSys_Get(a_line) != null; }

        public ATGuid FindDialParamGuid(ATTPBXLineObjectSerial a_line)
        {
            if (!a_line.DialParamGuid.IsEmptyGuid) return a_line.DialParamGuid;
            var pbx = m_tcm.PBXManager.ACSys_Get(a_line.PBXGuid);
            return pbx != null ? pbx.DialParamGuid : ATGuid.Empty;
        }

        public string GetAddressNumber(ATTPBXLineObjectSerial a_line) { return a_line.LineAddress; }

        public string GetAddressHash(ATTPBXLineObjectSerial a_line)
        {
            return new ATTCallNumber(a_line.LineAddress, m_tcm.DialParamManager.GetCnoService(FindDialParamGuid(a_line))).GetCnoHash();
        }

        public ATTUserLineTypes GetLineType(ATGuid a_line)
        {
            switch (GetPBXType(a_line))
            {
                case ATTPBXType.Unknown: return ATTUserLineTypes.None_;
                case ATTPBXType.FreeSwitch: return ATTUserLineTypes.Conference;
                case ATTPBXType.FreeSwitchGw: return ATTUserLineTypes.FreeLine;
                default: return ATTUserLineTypes.Fixnet;
            }
        }

        public ATTPBXType GetPBXType(ATGuid a_line) { return m_tcm.PBXManager.ACSys_GetType(ACSys_GetPBXGuid(a_line)); }
    }

    public class DialParamManager
    {
        private readonly TelephonyConfigManager m_tcm;

        public DialParamManager(TelephonyConfigManager a_tcm) { m_tcm = a_tcm; }

        public ATTDialParamObjectSerial ACSys_Get(ATGuid a_guid) { return m_tcm.Get(m_tcm.m_dialParams, a_guid); }

        public string ACSys_GetName(ATGuid a_guid)
        {
            var d = ACSys_Get(a_guid);
            return d != null ? d.Name : "";
        }

        // without dial parameters (empty guid): a number service with none
        public CnoServiceClass GetCnoService(ATGuid a_guid)
        {
            var d = ACSys_Get(a_guid);
            return d != null ? d.CreateCnoService(false, false, false, null) : a_guid.IsEmptyGuid ? new CnoServiceClass() : null;
        }

        // the dial parameters as a stream (JSON) for clients and drivers
        public string GetCnoServiceStream(ATGuid a_guid, bool a_b = false, int a_version = 1)
        {
            return GetCnoServiceStream(ACSys_Get(a_guid), a_b, a_version);
        }

        // ... of dial parameters that the configuration does not hold
        public string GetCnoServiceStream(ATTDialParamObjectSerial a_dp, bool a_b = false, int a_version = 1)
        {
            return a_dp != null ? JsonSerializer.Serialize(ConfigData.ToJson(a_dp)) : null;
        }

        // the hash of the number as the server's internal number (first dial parameters)
        public string GetServerInternalCnoHash(ATTCallNumber a_number)
        {
            var d = m_tcm.Select(m_tcm.m_dialParams, x => true).FirstOrDefault();
            return d == null ? a_number.GetCnoHash() : new ATTCallNumber(a_number.GetCallNumber(), d.CreateCnoService(false, false, false, null)).GetCnoHash();
        }

        public void Create(ref ATTDialParamObjectSerial a_dp) { m_tcm.Store(m_tcm.m_dialParams, ATTConfigObject.DIAL_PARAM, ref a_dp, true); }
        public void Modify(ref ATTDialParamObjectSerial a_dp) { m_tcm.Store(m_tcm.m_dialParams, ATTConfigObject.DIAL_PARAM, ref a_dp, false); }
        public bool Delete(ATGuid a_guid) { return m_tcm.Remove(m_tcm.m_dialParams, ATTConfigObject.DIAL_PARAM, a_guid); }
    }

    public class GeneralSettingsManager
    {
        public static string TSPVirtualLineFormat = "{User} ({Line})";

        public bool AutoConfig { get; set; }
        public bool ACSys_GetAutoConfig() { return AutoConfig; }

        // replaces {VirtualLine}, {Line}, {Address}, {User} in the format
        public static string Format(string a_format, ATTVirtualLineObjectSerial a_vl, ATTPBXLineObjectSerial a_line, object a_user, bool a_b)
        {
            if (a_format == null) return null;
            return a_format.Replace("{VirtualLine}", a_vl != null ? a_vl.Name : "")
                           .Replace("{Line}", a_line != null ? a_line.Name : "")
                           .Replace("{Address}", a_line != null ? a_line.LineAddress : "")
                           .Replace("{User}", a_user != null ? a_user.ToString() : "").Trim();
        }
    }

    public class MXPSettingsManager
    {
        private readonly List<TMXPLogItem> m_log = new List<TMXPLogItem>();
        private readonly Dictionary<string, TMXPLogItem> m_certDevices = new Dictionary<string, TMXPLogItem>();

        // the client device of the session's security context
        public static void UpdateLogItem(TMXPLogItem a_item, PBX.MXP.MXPSecurityContext a_security)
        {
            if (a_security == null) return;
            a_item.IMEI = a_security.IMEI; a_item.SIM = a_security.SIM; a_item.ATCertGuid = a_security.CertGuid; a_item.ModelType = a_security.Model;
            a_item.OSVer = a_security.OSVer; a_item.MXPVer = a_security.MXPVer; a_item.CertCryptoVer = a_security.CertVer; a_item.Network = a_security.Network;
        }

        // the device of a certificate: kept from a log item that has one, given to a log item of the certificate without one
        public void UpdateCertDevice(TMXPLogItem a_item)
        {
            if (string.IsNullOrEmpty(a_item.ATCertGuid)) return;
            lock (m_log)
            {
                TMXPLogItem d;
                if (!string.IsNullOrEmpty(a_item.IMEI) || !m_certDevices.TryGetValue(a_item.ATCertGuid, out d))
                {
                    m_certDevices[a_item.ATCertGuid] = a_item;
                    return;
                }
                a_item.IMEI = d.IMEI; a_item.SIM = d.SIM; a_item.ModelType = d.ModelType;
                a_item.OSVer = d.OSVer; a_item.MXPVer = d.MXPVer; a_item.CertCryptoVer = d.CertCryptoVer; a_item.Network = d.Network;
            }
        }
        public void AddLogData(TMXPLogItem a_item) { lock (m_log) m_log.Add(a_item); }

        public List<TMXPLogItem> QueryLogDataByOwner(ATGuid a_owner, ATGuid a_line)
        {
            lock (m_log) return m_log.Where(x => x.ATUser == a_owner && x.ATLine == a_line).ToList();
        }
    }
}
