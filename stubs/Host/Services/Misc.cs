// Stand-in for smaller Atlas host services: templates, user settings, client config, local IPs, user presence, conference.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using CALBEREL.Atlas.Telephony.Conference;

namespace CALBEREL.Atlas.Template
{
    public class ATTemplate
    {
        public ATGuid Guid { get; set; }
        public string Category { get; set; }
        public string Name { get; set; }
    }

    public interface IATTemplateManager
    {
        ATTemplate GetTemplateOfCategory(ATGuid a_user, string a_category);
    }

    // Templates per (user, category); a template set for ATGuid.Empty is every user's default.
    public class ATTemplateManager : IATTemplateManager
    {
        private readonly Dictionary<(ATGuid, string), ATTemplate> m_templates = new Dictionary<(ATGuid, string), ATTemplate>();

        public ATTemplate GetTemplateOfCategory(ATGuid a_user, string a_category)
        {
            lock (m_templates)
            {
                ATTemplate t;
                return m_templates.TryGetValue((a_user, a_category), out t) || m_templates.TryGetValue((ATGuid.Empty, a_category), out t) ? t : null;
            }
        }
    }
}

namespace CALBEREL.Atlas.Settings
{
    // Settings objects stored per template guid.
    public class ATUserSettingsManager
    {
        public static readonly ATUserSettingsManager Instance = new ATUserSettingsManager();

        private readonly Dictionary<ATGuid, object> m_settings = new Dictionary<ATGuid, object>();

        public T Query<T>(ATGuid a_template) where T : class
        {
            lock (m_settings)
            {
                object s;
                return m_settings.TryGetValue(a_template, out s) ? s as T : null;
            }
        }
    }
}

namespace CALBEREL.Atlas.ClientConfig
{
    public class ATCCTelephonyTemplate
    {
        public ATGuid Guid { get; set; }
        public bool TurnServerEnabled { get; set; }
        public ATGuid TurnServer { get; set; }
    }

    public interface IATCCSrvManager
    {
        ATCCTelephonyTemplate GetTelephonyTemplateForUser(ATGuid a_user);
    }

    // The host registers it with the loader as ("ClientConfig", "ClientConfig.Manager"). ATGuid.Empty: default template.
    public class ATCCSrvManager : IATCCSrvManager
    {
        private readonly Dictionary<ATGuid, ATCCTelephonyTemplate> m_templates = new Dictionary<ATGuid, ATCCTelephonyTemplate>();

        public void SetTelephonyTemplate(ATGuid a_user, ATCCTelephonyTemplate a_template)
        {
            lock (m_templates)
                m_templates[a_user] = a_template;
        }

        public ATCCTelephonyTemplate GetTelephonyTemplateForUser(ATGuid a_user)
        {
            lock (m_templates)
            {
                ATCCTelephonyTemplate t;
                return m_templates.TryGetValue(a_user, out t) || m_templates.TryGetValue(ATGuid.Empty, out t) ? t : null;
            }
        }
    }
}

namespace CALBEREL.Atlas.Net
{
    public static class ATIPServices
    {
        // the unicast addresses of this machine's interfaces
        public static IPAddress[] LocalIPs
        {
            get
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address).ToArray();
            }
        }
    }
}

namespace CALBEREL.Atlas.UserPresence
{
    public class AUPUserPresenceServices
    {
        // stores the agent login of a user's automatic presence profile; false for an unknown user
        public bool? AutoConfigProfileAgentData(ATGuid a_user, string a_profile, string a_agentId, string a_pin)
        {
            if (User.ATUserManager.Instance.Find(a_user) == null)
                return false;
            return true;
        }
    }
}

namespace CALBEREL.Atlas.Conference
{
    public interface IConferenceContract
    {
        Task SetConferenceAsync(ATTSetupConference a_conference);
    }

    // The conference module stand-in: accepts the conferences set up through it.
    public class ConferenceService : IConferenceContract
    {
        public Task SetConferenceAsync(ATTSetupConference a_conference)
        {
            return Task.CompletedTask;
        }
    }
}
