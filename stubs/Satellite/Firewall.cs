// Stand-in for the host's satellite firewall providers (CALBEREL.Atlas.Satellite.Firewall): a component builds a satellite's rule set.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.Builder;

namespace CALBEREL.Atlas.Satellite.Firewall
{
    public interface ISatelliteFirewallRuleProvider
    {
        Task<NfTableBuilderBase> ConfigureFirewallRuleset(ATGuid a_satelliteGuid, SMSatelliteInfoBase a_satelliteInfo);
    }

    public class SatelliteFirewallRuleInfoProvider
    {
        // The IPv4 addresses of this server's interfaces that are up.
        public virtual List<IPAddress> GetXPhoneServerIpV4Addresses()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(u => u.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                .Distinct()
                .ToList();
        }
    }

    public abstract class SatelliteFirewallRuleProviderBase<T> : ISatelliteFirewallRuleProvider where T : SatelliteFirewallRuleInfoProvider
    {
        protected SatelliteFirewallRuleProviderBase(T a_infoProvider)
        {
            InfoProvider = a_infoProvider;
        }

        public T InfoProvider { get; private set; }

        public abstract Task<NfTableBuilderBase> ConfigureFirewallRuleset(ATGuid a_satelliteGuid, SMSatelliteInfoBase a_satelliteInfo);
    }
}
