// Stand-in for the telephony config library: admin state/table types, line-create info and filter, settings, views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.Telephony.Config
{
    [Serializable]
    public class ATTAdminObjectState
    {
        // the texts of a PBX's states by value: unknown, disabled, not configured, stopped, stopped after an error, started, started with line errors
        private static readonly string[] s_pbxStates = { null, "ids_PBXState_Disabled", "ids_PBXState_NotConfigured", "ids_PBXState_Stopped", "ids_PBXState_Stopped_Error", "ids_PBXState_Started", "ids_PBXState_Started_WithLineErrors" };

        public ATTAdminObjectState(string a_name, ATGuid a_guid, ATTAdminObject a_type, int a_state, string a_info, string a_infoEx)
        {
            Name = a_name;
            Guid = a_guid;
            ObjectType = a_type;
            State = a_state;
            Info = a_info ?? "";
            InfoDetails = a_infoEx ?? "";
        }

        public string Name { get; private set; }
        public ATGuid Guid { get; private set; }
        public ATTAdminObject ObjectType { get; private set; }
        public int State { get; private set; }
        public string StateDescription
        {
            get
            {
                string id = ObjectType == ATTAdminObject.PBX && State > 0 && State < s_pbxStates.Length ? s_pbxStates[State] : null;
                return id != null ? Resource.ATResourceServices.GetString("TelephonyCltExport", id) : ObjectType + " state " + State;
            }
        }
        public string Info { get; private set; }
        public string InfoDetails { get; private set; }
    }

    [Serializable]
    public class ATTAdminTableData : ICloneable
    {
        private List<object[]> m_rows = new List<object[]>();

        public ATTAdminTableData() : this(new string[0]) { }
        public ATTAdminTableData(string[] a_columns) { Columns = a_columns; }

        public string[] Columns { get; private set; }
        public string HeadLine { get; set; }
        public int RowCount { get { return m_rows.Count; } }

        public void AddRow(object[] a_items) { m_rows.Add(a_items); }

        public void AddRowItem(int a_col, int a_row, object a_value)
        {
            while (m_rows.Count <= a_row) m_rows.Add(new object[Math.Max(Columns.Length, a_col + 1)]);
            var r = m_rows[a_row];
            if (r.Length <= a_col) { Array.Resize(ref r, a_col + 1); m_rows[a_row] = r; }
            r[a_col] = a_value;
        }

        public object RowItem(int a_col, int a_row) { return m_rows[a_row][a_col]; }
        public void RemoveRows(int a_start, int a_count) { m_rows.RemoveRange(a_start, a_count); }

        public object Clone()
        {
            var c = (ATTAdminTableData)MemberwiseClone();
            c.m_rows = m_rows.Select(r => (object[])r.Clone()).ToList();
            return c;
        }

        public override string ToString()
        {
            var sb = new StringBuilder(HeadLine ?? "");
            sb.AppendLine().AppendLine(string.Join("\t", Columns));
            foreach (var r in m_rows) sb.AppendLine(string.Join("\t", r));
            return sb.ToString();
        }
    }

    [Serializable]
    public struct ATTAdminTAPILineInfo
    {
        public ATTAdminTAPILineInfo(string a_name, string a_nameExternal, string a_address, int a_permanentID)
        {
            Name = a_name;
            NameExternal = a_nameExternal;
            Address = a_address;
            PermanentID = a_permanentID;
        }

        public string Name { get; set; }
        public string NameExternal { get; set; }
        public string Address { get; set; }
        public int PermanentID { get; set; }

        public override string ToString() { return string.Format("TAPILine({0},{1},{2},{3})", Name, NameExternal, Address, PermanentID); }
    }

    [Serializable]
    public class ATTPBXLineCreateInfo
    {
        public ATTPBXLineCreateInfo(string a_first, string a_last)
        {
            FirstNumber = a_first ?? "";
            LastNumber = a_last ?? "";
        }

        public string FirstNumber { get; set; }
        public string LastNumber { get; set; }
        public ATGuid DialParamGuid { get; set; }
        public ATGuid PBXLineVarConfigGuid { get; set; }

        // every number from FirstNumber to LastNumber (same length, numeric), with the trunk prefix "trk-" if given
        public List<string> CreateNumberList(string a_trk)
        {
            var l = new List<string>();
            long first, last;
            if (!long.TryParse(FirstNumber, out first)) return l;
            if (!long.TryParse(LastNumber, out last) || last < first) last = first;
            for (long n = first; n <= last; n++)
            {
                string s = n.ToString().PadLeft(FirstNumber.Length, '0');
                l.Add(string.IsNullOrEmpty(a_trk) ? s : a_trk + "-" + s);
            }
            return l;
        }
    }

    public class ATTPBXLineCreateFilter
    {
        private readonly ATTPBXLineCreateInfo m_ci;
        private readonly ATTDialParamObjectSerial m_dp;
        private readonly bool m_autoPrefix;

        public ATTPBXLineCreateFilter(ATTPBXObjectSerial a_pbx, ATTPBXLineCreateInfo a_ci, ATTDialParamObjectSerial a_dp, bool a_autoPbxPrefix, bool a_b)
        {
            m_ci = a_ci;
            m_dp = a_dp;
            m_autoPrefix = a_autoPbxPrefix;
        }

        // address matches the create info's range ("*" = any); a_address/a_addressDID get the address and its extension
        public bool IsValidAddress(string a_lineAddress, ref string a_address, ref string a_addressDID, string a_name, IATLoggingEx a_log)
        {
            if (string.IsNullOrEmpty(a_lineAddress)) return false;
            string did = a_lineAddress.Trim().TrimEnd('*');
            if (m_autoPrefix && m_dp != null && !string.IsNullOrEmpty(m_dp.HomeNumber) && did.StartsWith(m_dp.HomeNumber) && did.Length > m_dp.HomeNumber.Length)
                did = did.Substring(m_dp.HomeNumber.Length);
            if (m_ci.FirstNumber != "*")
            {
                long n, first, last;
                if (!long.TryParse(did, out n) || !long.TryParse(m_ci.FirstNumber, out first)) return false;
                if (!long.TryParse(m_ci.LastNumber, out last)) last = first;
                if (n < first || n > last) return false;
            }
            a_address = a_lineAddress.Trim();
            a_addressDID = did;
            return true;
        }
    }

    // client side of the module's ITelephonyAdmin, found in the server objects (object factory container)
    public class ATTAdmin
    {
        private readonly ITelephonyAdmin m_admin;

        public ATTAdmin(object a_serverObjects)
        {
            var c = a_serverObjects as Unity.IUnityContainer;
            m_admin = c != null ? Unity.UnityContainerExtensions.Resolve<ITelephonyAdmin>(c) : a_serverObjects as ITelephonyAdmin;
        }

        public ATTInternalNumberType GetNumberTypeExtended(ATTCallNumber a_number, ref ATGuid a_pbxGuid)
        {
            return m_admin != null ? m_admin.GetNumberTypeExtended(a_number, ref a_pbxGuid) : ATTInternalNumberType.None;
        }
    }

    [Serializable]
    public class ATTSettingsGeneral
    {
        public bool ConferencingEnabled { get; set; }
        public ATGuid ConferencingSIPGateway { get; set; }
    }

    public static class AgentCfg
    {
        public class PhoneLine
        {
            public ATGuid DialParamGuid { get; set; }
            public string Number { get; set; }
            public string ExcludeNumberRegex { get; set; }
            public string DialNumberAdditional { get; set; }
        }

        public static class PhoneLines
        {
            public static readonly List<PhoneLine> Lines = new List<PhoneLine>();
        }

        public static class DynDbCfg
        {
            public static class Cache
            {
                public static bool IsConfigObjectCached(ATTConfigObjectSerial a_obj) { return false; }
            }
        }
    }

    public static class ATTPBXTypeExtensions
    {
        // the provider of a Broadsoft PBX's accounts, named as the module names its lines' providers ("bs;dlan", "bs;cloud", "bs;works")
        public static string ToAuthenticationProviderInfo(this ATTPBXType a_type)
        {
            switch (a_type)
            {
                case ATTPBXType.BS_DLAN: return "bs;dlan";
                case ATTPBXType.BS_CLOUD: return "bs;cloud";
                case ATTPBXType.BS_WORKS: return "bs;works";
                default: return null;
            }
        }

        public static ATTPBXType ToPBXType(this Authentication.ATTAuthentication a_auth)
        {
            switch (a_auth?.ProviderInfo)
            {
                case "bs;dlan": return ATTPBXType.BS_DLAN;
                case "bs;cloud": return ATTPBXType.BS_CLOUD;
                case "bs;works": return ATTPBXType.BS_WORKS;
                default: return ATTPBXType.None;
            }
        }
    }
}

namespace CALBEREL.Atlas.Telephony.Config.ATTConfigPBX
{
    // view of a FreeSWITCH PBX's settings
    public class FreeSwitch
    {
        public FreeSwitch(ATTPBXObjectSerial a_serial)
        {
            Serial = a_serial;
        }

        public ATTPBXObjectSerial Serial { get; private set; }
        public bool Enabled { get { return Serial.Enabled; } }
        public ATGuid SatelliteID { get { ATGuid g; return ATGuid.TryParse(Serial.GetVarConfigString("SatelliteID", null), out g) ? g : ATGuid.Empty; } }
        public int Port { get { return Serial.Port; } }
        public int RtpStartPort { get { return Serial.GetVarConfigInt("RtpStartPort", 16384); } }
        public int RtpEndPort { get { return Serial.GetVarConfigInt("RtpEndPort", 32768); } }
        public ATStringDictionary VarConfig { get { return Serial.VarConfig; } }
    }

    // view of a FreeSWITCH gateway PBX's settings
    public class FreeSwitchGateway
    {
        public FreeSwitchGateway(ATTPBXObjectSerial a_serial)
        {
            Serial = a_serial;
        }

        public ATTPBXObjectSerial Serial { get; private set; }
        public bool Enabled { get { return Serial.Enabled; } }
        public string LocalIPAddress { get { return Serial.GetVarConfigString("LocalIPAddress", ""); } }
        public string GatewayIPAddress { get { return Serial.HostIPAddress; } }
        public int LocalPort { get { return Serial.GetVarConfigInt("LocalPort", 5060); } }
        public int SipProtocol { get { return Serial.GetVarConfigInt("SipProtocol", 0); } }
        public bool B2BuaEnabled { get { return Serial.GetVarConfigInt("B2BuaEnabled", 0) != 0; } }
        public int B2BuaSipProtocol { get { return Serial.GetVarConfigInt("B2BuaSipProtocol", 0); } }
        public string B2BuaLocalIp { get { return Serial.GetVarConfigString("B2BuaLocalIp", ""); } }
        public string B2BuaRemoteIp { get { return Serial.GetVarConfigString("B2BuaRemoteIp", ""); } }
        public int B2BuaRemotePort { get { return Serial.GetVarConfigInt("B2BuaRemotePort", 5070); } }
        public bool DirectRedirectViaPrefix { get { return Serial.GetVarConfigInt("DirectRedirectViaPrefix", 0) != 0; } }
        public string DialInPrefix { get { return Serial.GetVarConfigString("DialInPrefix", ""); } }
    }
}

namespace CALBEREL.Atlas.Telephony.Config.MXP
{
    // one MXP session log record
    [Serializable]
    public class TMXPLogItem
    {
        public ATGuid ATLine { get; set; }
        public ATGuid ATUser { get; set; }
        public DateTime ATStart { get; set; }
        public DateTime ATEnd { get; set; }
        public TimeSpan ATSessionTime { get { return ATEnd > ATStart ? ATEnd - ATStart : TimeSpan.Zero; } }
        public long Sent { get; set; }
        public long Received { get; set; }
        public string EndReason { get; set; }
        public bool IsValidEndReason { get { return !string.IsNullOrEmpty(EndReason); } }
        public string IMEI { get; set; }
        public string SIM { get; set; }
        public bool IsValidSIM { get { return !string.IsNullOrEmpty(SIM); } }
        public string ATCertGuid { get; set; }
        public string ModelType { get; set; }
        public string OSVer { get; set; }
        public string MXPVer { get; set; }
        public string CertCryptoVer { get; set; }
        public string Network { get; set; }
    }
}
