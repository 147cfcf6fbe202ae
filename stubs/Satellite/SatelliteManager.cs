// Stand-in for the host's satellite management (CALBEREL.Atlas.Satellite): the satellites the host adds, and the firewall rule set each got per component.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Satellite.Firewall;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.Builder;
using CALBEREL.Atlas.Satellite.PackageUpdates;
using CALBEREL.Atlas.Telephony;

namespace CALBEREL.Atlas.Satellite.PackageUpdates
{
    public enum SatelliteComponentType
    {
        Xcc
    }
}

namespace CALBEREL.Atlas.Satellite
{

    public class SMSatelliteInfoBase
    {
        public ATGuid Guid { get; set; }
        public string Name { get; set; }
        public string SatelliteHost { get; set; }
        public ATConnectionState ConnectionState { get; set; }
    }

    public class SMSatellite
    {
        public SMSatellite(SMSatelliteInfoBase a_info)
        {
            SatelliteInfo = a_info;
            NatType = NatTypeTestResult.Fail;
        }

        public ATGuid Guid { get { return SatelliteInfo.Guid; } }
        public SMSatelliteInfoBase SatelliteInfo { get; private set; }
        public NatTypeTestResult NatType { get; set; }
        public readonly Dictionary<SatelliteComponentType, NfTableBuilderBase> FirewallRules = new Dictionary<SatelliteComponentType, NfTableBuilderBase>();
        public readonly Dictionary<SatelliteComponentType, Exception> FirewallErrors = new Dictionary<SatelliteComponentType, Exception>();
        public int FirewallRuleUpdates { get; set; }
        public readonly Dictionary<Type, object> ServiceClients = new Dictionary<Type, object>();
    }

    public interface ISatelliteManager
    {
        void RegisterFirewallRuleProvider(SatelliteComponentType a_component, ISatelliteFirewallRuleProvider a_provider);
        void UpdateFirewallRuleConfiguration(SatelliteComponentType a_component);
        IEnumerable<ATGuid> GetSatellites();
        SMSatellite GetSatelliteInfo(ATGuid a_satellite);
        T GetServiceClient<T>(ATGuid a_satellite) where T : class, new();
        Task<NatTypeTestResult> ExecuteNatTypeTest(ATGuid a_satellite, string a_stunUrl, int a_stunPort);
    }

    public class SatelliteManager : ISatelliteManager
    {
        private readonly object m_lock = new object();
        private readonly Dictionary<ATGuid, SMSatellite> m_satellites = new Dictionary<ATGuid, SMSatellite>();
        private readonly Dictionary<SatelliteComponentType, ISatelliteFirewallRuleProvider> m_providers = new Dictionary<SatelliteComponentType, ISatelliteFirewallRuleProvider>();

        public SMSatellite AddSatellite(ATGuid a_guid, string a_name, string a_host, ATConnectionState a_state)
        {
            var sat = new SMSatellite(new SMSatelliteInfoBase { Guid = a_guid, Name = a_name, SatelliteHost = a_host, ConnectionState = a_state });
            lock (m_lock)
            {
                m_satellites[a_guid] = sat;
            }
            SendFirewallRules(sat, Components());
            return sat;
        }

        public void RegisterFirewallRuleProvider(SatelliteComponentType a_component, ISatelliteFirewallRuleProvider a_provider)
        {
            lock (m_lock)
            {
                m_providers[a_component] = a_provider;
            }
            UpdateFirewallRuleConfiguration(a_component);
        }

        private List<SatelliteComponentType> Components()
        {
            lock (m_lock)
            {
                return m_providers.Keys.ToList();
            }
        }

        private ISatelliteFirewallRuleProvider GetFirewallRuleProvider(SatelliteComponentType a_component)
        {
            lock (m_lock)
            {
                ISatelliteFirewallRuleProvider provider;
                return m_providers.TryGetValue(a_component, out provider) ? provider : null;
            }
        }

        public void UpdateFirewallRuleConfiguration(SatelliteComponentType a_component)
        {
            List<SMSatellite> sats;
            lock (m_lock)
            {
                sats = m_satellites.Values.ToList();
            }
            foreach (SMSatellite sat in sats)
            {
                SendFirewallRules(sat, new List<SatelliteComponentType> { a_component });
            }
        }

        // The satellite gets the rule set the component's provider builds for it; a failing provider leaves the error.
        private void SendFirewallRules(SMSatellite a_satellite, List<SatelliteComponentType> a_components)
        {
            foreach (SatelliteComponentType component in a_components)
            {
                ISatelliteFirewallRuleProvider provider = GetFirewallRuleProvider(component);
                if (provider == null)
                {
                    continue;
                }
                try
                {
                    NfTableBuilderBase rules = provider.ConfigureFirewallRuleset(a_satellite.Guid, a_satellite.SatelliteInfo).GetAwaiter().GetResult();
                    lock (m_lock)
                    {
                        a_satellite.FirewallRules[component] = rules;
                        a_satellite.FirewallErrors.Remove(component);
                        a_satellite.FirewallRuleUpdates++;
                    }
                }
                catch (Exception ex)
                {
                    lock (m_lock)
                    {
                        a_satellite.FirewallErrors[component] = ex;
                    }
                }
            }
        }

        public IEnumerable<ATGuid> GetSatellites()
        {
            lock (m_lock)
            {
                return m_satellites.Keys.ToList();
            }
        }

        // An unknown satellite is answered as a disconnected one.
        public SMSatellite GetSatelliteInfo(ATGuid a_satellite)
        {
            lock (m_lock)
            {
                SMSatellite sat;
                if (m_satellites.TryGetValue(a_satellite, out sat))
                {
                    return sat;
                }
            }
            return new SMSatellite(new SMSatelliteInfoBase { Guid = a_satellite, ConnectionState = ATConnectionState.Disconnected });
        }

        public T GetServiceClient<T>(ATGuid a_satellite) where T : class, new()
        {
            lock (m_lock)
            {
                SMSatellite sat;
                if (!m_satellites.TryGetValue(a_satellite, out sat))
                {
                    throw new InvalidOperationException("Unknown satellite " + a_satellite);
                }
                object client;
                if (!sat.ServiceClients.TryGetValue(typeof(T), out client))
                {
                    sat.ServiceClients[typeof(T)] = client = new T();
                }
                return (T)client;
            }
        }

        // The satellite reports the NAT type the host gave it; an unknown or disconnected one fails.
        public Task<NatTypeTestResult> ExecuteNatTypeTest(ATGuid a_satellite, string a_stunUrl, int a_stunPort)
        {
            SMSatellite sat = GetSatelliteInfo(a_satellite);
            bool ok = sat.SatelliteInfo.ConnectionState == ATConnectionState.Connected && !string.IsNullOrEmpty(a_stunUrl);
            return Task.FromResult(ok ? sat.NatType : NatTypeTestResult.Fail);
        }
    }
}
