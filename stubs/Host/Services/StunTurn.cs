// Stand-in for the Atlas STUN/TURN settings (CALBEREL.Atlas.StunTurn): an in-memory list of servers with change events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.StunTurn
{
    public enum ATStunTurnType
    {
        OFF,
        STUN,
        TURN
    }

    public enum ATStunTurnState
    {
        Unknown,
        Reachable,
        Unreachable
    }

    public enum ATStunTurnChangeReason
    {
        Added,
        Changed,
        Removed
    }

    public class ATStunTurnSetting
    {
        public ATGuid Guid { get; set; }
        public ATStunTurnType Type { get; set; }
        public string Description { get; set; }
        public string Host { get; set; }
        public int Port { get; set; } = 3478;
        public bool Active { get; set; } = true;
        public bool IsDefault { get; set; }
        public ATStunTurnState State { get; set; } = ATStunTurnState.Reachable;

        // "stun:host:port" / "turn:host:port"
        public ATUri ToATUri() { return new ATUri(Type.ToString().ToLowerInvariant() + ":" + Host + ":" + Port, ATUri.UriKind.Unknown); }
    }

    public class ATStunTurnUriInfo
    {
        public ATGuid Guid { get; set; }
        public ATStunTurnType Type { get; set; }
        public ATStunTurnState State { get; set; }
        public Uri Uri { get; set; }
    }

    public class ATStunTurnSettingChanged : EventArgs
    {
        public ATStunTurnSettingChanged(ATGuid a_guid, ATStunTurnChangeReason a_reason, ATStunTurnState a_state)
        {
            Guid = a_guid;
            Reason = a_reason;
            State = a_state;
        }

        public ATGuid Guid { get; }
        public ATStunTurnChangeReason Reason { get; }
        public ATStunTurnState State { get; }
    }

    public class ATStunTurnSettingsManager
    {
        public static readonly ATStunTurnSettingsManager Instance = new ATStunTurnSettingsManager();

        private readonly Dictionary<ATGuid, ATStunTurnSetting> m_settings = new Dictionary<ATGuid, ATStunTurnSetting>();

        public event EventHandler<ATStunTurnSettingChanged> OnChanged;

        // host/tests: add or replace a setting, raises OnChanged
        public void SetSetting(ATStunTurnSetting a_setting)
        {
            bool added;
            lock (m_settings)
            {
                added = !m_settings.ContainsKey(a_setting.Guid);
                m_settings[a_setting.Guid] = a_setting;
            }
            OnChanged?.Invoke(this, new ATStunTurnSettingChanged(a_setting.Guid, added ? ATStunTurnChangeReason.Added : ATStunTurnChangeReason.Changed, a_setting.State));
        }

        public void RemoveSetting(ATGuid a_guid)
        {
            lock (m_settings)
                if (!m_settings.Remove(a_guid))
                    return;
            OnChanged?.Invoke(this, new ATStunTurnSettingChanged(a_guid, ATStunTurnChangeReason.Removed, ATStunTurnState.Unknown));
        }

        // unknown guid: a setting of type OFF
        public ATStunTurnSetting GetSetting(ATGuid a_guid)
        {
            lock (m_settings)
            {
                ATStunTurnSetting s;
                return m_settings.TryGetValue(a_guid, out s) ? s : new ATStunTurnSetting { Guid = a_guid, Type = ATStunTurnType.OFF };
            }
        }

        // the default STUN server (a_user: unused by this stand-in)
        public (ATGuid Guid, ATUri UriStunServer)? GetDefaultStunUri(ATGuid? a_user = null, bool a_activeOnly = true)
        {
            lock (m_settings)
            {
                var s = m_settings.Values.FirstOrDefault(x => x.Type == ATStunTurnType.STUN && x.IsDefault && (x.Active || !a_activeOnly));
                return s == null ? null : (s.Guid, s.ToATUri());
            }
        }

        public (ATGuid Guid, ATUri UriStunServer)? GetStunTurnUri(ATGuid a_guid)
        {
            lock (m_settings)
            {
                ATStunTurnSetting s;
                if (!m_settings.TryGetValue(a_guid, out s) || s.Type == ATStunTurnType.OFF || !s.Active)
                    return null;
                return (s.Guid, s.ToATUri());
            }
        }

        public List<ATStunTurnUriInfo> GetStunTurnUris(ATStunTurnType stunTurnServerType, bool activeOnly)
        {
            lock (m_settings)
                return m_settings.Values.Where(x => x.Type == stunTurnServerType && (x.Active || !activeOnly))
                    .Select(x => new ATStunTurnUriInfo { Guid = x.Guid, Type = x.Type, State = x.State, Uri = new UriBuilder(x.Type.ToString().ToLowerInvariant(), x.Host, x.Port).Uri })
                    .ToList();
        }
    }
}
