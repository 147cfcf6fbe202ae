// Stand-in for the Atlas UMS module's configuration (CALBEREL.Atlas.UMS): collaboration templates and the voicemail phone access (from the data file), in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using CALBEREL.Atlas.UMS.Config.User;

namespace CALBEREL.Atlas.UMS
{
    public class UMSCollaborationTemplateSerial
    {
        public ATGuid Guid { get; set; }
        public string Name { get; set; }
        public ATGuid TurnServer { get; set; }

        public UMSCollaborationTemplateSerial Clone() { return (UMSCollaborationTemplateSerial)MemberwiseClone(); }
    }

    public class UMSIsdnGateway
    {
        public string CountryCode { get; set; } = "";
        public string AreaCode { get; set; } = "";
        public List<string> BaseNumbers { get; set; } = new List<string>();
        public int LengthOfInternalNumbers { get; set; }
        public string LongDistanceAccess { get; set; } = "";
        public bool RemoveIncomingAccessCode { get; set; }
        public bool RemoveOutgoingAccessCode { get; set; }
    }

    // Cache: (call-to-voicemail number pattern, voicemail numbers); IsdnGateway: the dial parameters of the UMS gateway.
    public class UMCacheCallToVoicemailChangedEventArgs : EventArgs
    {
        public UMCacheCallToVoicemailChangedEventArgs(Tuple<string, string[]> a_cache, UMSIsdnGateway a_isdnGateway)
        {
            Cache = a_cache;
            IsdnGateway = a_isdnGateway;
        }

        public Tuple<string, string[]> Cache { get; }
        public UMSIsdnGateway IsdnGateway { get; }
    }

    public interface IUMSTemplateManager
    {
        ArrayList QueryCollaborationTemplates(UMSTemplateQueryParam a_param, string a_value);
        void TemplateSave(UMSCollaborationTemplateSerial a_template, bool a_notify);
    }

    public interface IUMSPhoneAccessManager
    {
        void GetCacheCallToVoicemail(out Tuple<string, string[]> a_cache, out UMSIsdnGateway a_isdnGateway);
        event EventHandler<UMCacheCallToVoicemailChangedEventArgs> OnCacheCallToVoicemailChanged;
    }

    public interface IUMSManagerConfig
    {
        IUMSTemplateManager ManagerUMSTemplate { get; }
        IUMSPhoneAccessManager ManagerPhoneAccess { get; }
    }

    // The host registers it with the loader as ("UMSModule", "UMS.UMSManagerServer").
    public class UMSManagerConfig : IUMSManagerConfig, IUMSTemplateManager, IUMSPhoneAccessManager
    {
        private readonly Dictionary<ATGuid, UMSCollaborationTemplateSerial> m_templates = new Dictionary<ATGuid, UMSCollaborationTemplateSerial>();
        private Tuple<string, string[]> m_cache;
        private UMSIsdnGateway m_isdnGateway;

        public IUMSTemplateManager ManagerUMSTemplate { get { return this; } }
        public IUMSPhoneAccessManager ManagerPhoneAccess { get { return this; } }

        public event EventHandler<UMCacheCallToVoicemailChangedEventArgs> OnCacheCallToVoicemailChanged;

        public ArrayList QueryCollaborationTemplates(UMSTemplateQueryParam a_param, string a_value)
        {
            lock (m_templates)
            {
                IEnumerable<UMSCollaborationTemplateSerial> res = m_templates.Values;
                if (a_param == UMSTemplateQueryParam.GUID)
                    res = res.Where(t => t.Guid == new ATGuid(a_value));
                return new ArrayList(res.Select(t => t.Clone()).ToList());
            }
        }

        public void TemplateSave(UMSCollaborationTemplateSerial a_template, bool a_notify)
        {
            lock (m_templates)
                m_templates[a_template.Guid] = a_template.Clone();
        }

        public void GetCacheCallToVoicemail(out Tuple<string, string[]> a_cache, out UMSIsdnGateway a_isdnGateway)
        {
            lock (m_templates)
            {
                a_cache = m_cache;
                a_isdnGateway = m_isdnGateway;
            }
        }

        // the voicemail access changes (the UMS admin's change): raises OnCacheCallToVoicemailChanged
        public void SetCacheCallToVoicemail(Tuple<string, string[]> a_cache, UMSIsdnGateway a_isdnGateway)
        {
            lock (m_templates)
            {
                m_cache = a_cache;
                m_isdnGateway = a_isdnGateway;
            }
            OnCacheCallToVoicemailChanged?.Invoke(this, new UMCacheCallToVoicemailChangedEventArgs(a_cache, a_isdnGateway));
        }

        // section "collaborationTemplates" of the data file: [{ "guid", "name" }];
        // section "voicemail": { "numbers": [voicemail numbers, international without "+"], the gateway's
        // "countryCode", "areaCode", "baseNumbers": [...], "internalLength" }
        public void Load(string a_path)
        {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(a_path)))
            {
                JsonElement v;
                if (doc.RootElement.TryGetProperty("collaborationTemplates", out v))
                    foreach (JsonElement t in v.EnumerateArray())
                        TemplateSave(new UMSCollaborationTemplateSerial { Guid = new ATGuid(t.GetProperty("guid").GetString()), Name = t.GetProperty("name").GetString() }, false);
                if (!doc.RootElement.TryGetProperty("voicemail", out v))
                    return;
                var gateway = new UMSIsdnGateway
                {
                    CountryCode = v.GetProperty("countryCode").GetString(),
                    AreaCode = v.GetProperty("areaCode").GetString(),
                    BaseNumbers = v.GetProperty("baseNumbers").EnumerateArray().Select(x => x.GetString()).ToList(),
                    LengthOfInternalNumbers = v.GetProperty("internalLength").GetInt32()
                };
                SetCacheCallToVoicemail(Tuple.Create((string)null, v.GetProperty("numbers").EnumerateArray().Select(x => x.GetString()).ToArray()), gateway);
            }
        }
    }
}

namespace CALBEREL.Atlas.UMS.Config.User
{
    public enum UMSTemplateQueryParam
    {
        All,
        GUID
    }
}
