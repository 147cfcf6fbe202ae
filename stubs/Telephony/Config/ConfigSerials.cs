// Stand-in for the telephony config library: the config objects (serials) the store keeps and hands out as copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.Telephony.Config
{
    [Serializable]
    public class ATTConfigObjectSerial : ICloneable
    {
        public string Name { get; set; } = "";
        public ATGuid Guid { get; set; }
        public bool Enabled { get; set; } = true;
        public ATStringDictionary VarConfig { get; set; } = new ATStringDictionary();
        public DateTime ModifyTimeStamp { get; set; } = DateTime.UtcNow;
        public int ModifyTime { get { return (int)(ModifyTimeStamp.Ticks / TimeSpan.TicksPerSecond % int.MaxValue); } }

        public virtual object Clone()
        {
            var c = (ATTConfigObjectSerial)MemberwiseClone();
            c.VarConfig = VarConfig.Clone();
            return c;
        }

        public string GetVarConfigString(string a_key, string a_default = null)
        {
            return VarConfig.ContainsKey(a_key) && VarConfig[a_key] != null ? VarConfig[a_key] : a_default;
        }

        public int GetVarConfigInt(string a_key, int a_default)
        {
            string s = GetVarConfigString(a_key, null);
            if (s == null) return a_default;
            s = s.Trim();
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return Convert.ToInt32(s.Substring(2), 16);
            int i;
            return int.TryParse(s, out i) ? i : a_default;
        }

        public override string ToString() { return Name + " " + Guid; }
    }

    [Serializable]
    public class ATTVarConfigObjectSerial : ATTConfigObjectSerial
    {
        public string Description { get; set; } = "";
    }

    [Serializable]
    public class ATTPBXObjectSerial : ATTConfigObjectSerial
    {
        public ATTPBXType PBXType { get; set; }
        public string HostIPAddress { get; set; } = "127.0.0.1";
        public int Port { get; set; }
        public ATGuid DialParamGuid { get; set; }
        public int LogMode { get; set; }
        public string LogPath { get; set; } = "";
        public ArrayList PBXLineVarConfig { get; set; } = new ArrayList();
        public ArrayList PBXLineCreateInfo { get; set; } = new ArrayList();

        public ATTVarConfigObjectSerial FindPBXLineVarConfig(ATGuid a_guid)
        {
            return PBXLineVarConfig.Cast<ATTVarConfigObjectSerial>().FirstOrDefault(x => x.Guid == a_guid);
        }

        public override object Clone()
        {
            var c = (ATTPBXObjectSerial)base.Clone();
            c.PBXLineVarConfig = new ArrayList(PBXLineVarConfig.Cast<ATTVarConfigObjectSerial>().Select(x => x.Clone()).ToList());
            c.PBXLineCreateInfo = new ArrayList(PBXLineCreateInfo);
            return c;
        }
    }

    [Serializable]
    public class ATTPBXLineObjectSerial : ATTConfigObjectSerial
    {
        public ATTPBXLineObjectSerial()
        {
        }

        public ATTPBXLineObjectSerial(ATGuid a_guid, DateTime a_modify, string a_name)
        {
            Guid = a_guid;
            ModifyTimeStamp = a_modify;
            Name = a_name;
        }

        public ATGuid PBXGuid { get; set; }
        public string LineAddress { get; set; } = "";
        public string LineAddressDID
        {
            get { return LineAddress; }
            set { LineAddress = value; }
        }
        public ATGuid DialParamGuid { get; set; }
        public ATGuid PBXLineVarConfigGuid { get; set; }
        public string Computer { get; set; } = "";
    }

    [Serializable]
    public class ATTVirtualLineObjectSerial : ATTConfigObjectSerial
    {
        public enumVirtualLineType VirtualLineType { get; set; }
        public ATTVirtualLineFlags VirtualLineFlags { get; set; }
        public ATTVirtualLineOwnerOpenMode OwnerOpenMode { get; set; }
        public ATGuid ParentGuid { get; set; }
        public ATGuid PrimaryLine { get; set; }
        public ATGuid PrimaryLineActive { get; set; }
        public bool PublicLine { get; set; }
        public int ChildIndex { get; set; }
        public bool IsSystem { get; set; }
        public bool AutoConfig { get { return (VirtualLineFlags & ATTVirtualLineFlags.VirtualLine_AutoConfig) != 0; } }

        public void RemoveFlags(ATTVirtualLineFlags a_flags) { VirtualLineFlags &= ~a_flags; }
    }

    [Serializable]
    public class ATTDialParamObjectSerial : ATTConfigObjectSerial
    {
        private string m_countryCode = "", m_areaCode = "", m_homeNumber = "", m_trk = "";
        private int m_internalCnoLength;
        private bool m_stripInc, m_stripOut;

        public ATTDialParamObjectSerial() { }

        public ATTDialParamObjectSerial(ATGuid a_guid, DateTime a_modify)
        {
            Guid = a_guid;
            ModifyTimeStamp = a_modify;
        }

        public bool Changed { get; set; }
        public string LineAddressTrk { get; set; } = "";
        public string CountryCode { get { return m_countryCode; } set { Set(ref m_countryCode, value); } }
        public string AreaCode { get { return m_areaCode; } set { Set(ref m_areaCode, value); } }
        public string HomeNumber { get { return m_homeNumber; } set { Set(ref m_homeNumber, value); } }
        public string TrkAccessCode { get { return m_trk; } set { Set(ref m_trk, value); } }
        public int InternalCnoLength { get { return m_internalCnoLength; } set { Set(ref m_internalCnoLength, value); } }
        public bool StripTrkAccessCodeInc { get { return m_stripInc; } set { Set(ref m_stripInc, value); } }
        public bool StripTrkAccessCodeOut { get { return m_stripOut; } set { Set(ref m_stripOut, value); } }

        private void Set<T>(ref T a_field, T a_value)
        {
            if (!EqualityComparer<T>.Default.Equals(a_field, a_value)) Changed = true;
            a_field = a_value;
        }

        public CnoServiceClass CreateCnoService(bool a_b1, bool a_b2, bool a_b3, IATLoggingEx a_log)
        {
            return new CnoServiceClass
            {
                CountryCode = CountryCode,
                AreaCode = AreaCode,
                HomeNumber = HomeNumber,
                InternalCnoLength = InternalCnoLength,
                ExtDialPrefix = TrkAccessCode,
                ModifyTime = ModifyTime,
            };
        }
    }
}
