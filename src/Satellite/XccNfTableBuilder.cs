/*
 * Extends a general nftables rule builder with firewall rules for a FreeSwitch instance. It opens
 * the mod_event_socket TCP port, an RTP UDP range with QoS on outgoing traffic, SIP gateway and
 * optional B2BUA ports, and a STUN source port. Each public Build method appends rules to the
 * inherited table and returns the builder, so calls can be chained. Port numbers and protocol
 * choices come from the FreeSwitch and gateway config objects. Blank gateway addresses fall back
 * to hosts from the FreeSwitch VarConfig.
 */
using System;
using System.Net;
using System.Collections.Generic;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.Builder;
using CALBEREL.Atlas.Satellite.Firewall.NFTables;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.Expressions;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.Expressions.NfListExpressions;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.Statements;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.CommandObjects;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.RuleSetElements;

namespace CALBEREL.Atlas.Telephony.Satellite
{
    public class XccNfTableBuilder : BasicNfTableBuilder
    {
        public XccNfTableBuilder BuildFreeSwitchRules(
            Config.ATTConfigPBX.FreeSwitch freeSwitch,
            IEnumerable<IPAddress> xPhoneServerIps,
            IEnumerable<IPAddress> satelliteIps)
        {
            if (freeSwitch == null) throw new ArgumentNullException(nameof(freeSwitch));

            AcceptTcpPort(freeSwitch.Port, xPhoneServerIps, satelliteIps, "mod_event_socket");
            // The same start and end ports feed both the accept rule and the QoS rule, so the two
            // always cover one range.
            AcceptUdpPortRange(freeSwitch.RtpStartPort, freeSwitch.RtpEndPort, "XCC RTP");
            SetQoSForUdpOut(freeSwitch.RtpStartPort, freeSwitch.RtpEndPort, "XCC RTP QoS");

            return this;
        }
        public XccNfTableBuilder BuildFreeSwitchGatewayRules(
            Config.ATTConfigPBX.FreeSwitch xcc,
            Config.ATTConfigPBX.FreeSwitchGateway gateway)
        {
            // Only gateway is null-checked. xcc is used only after the Enabled check, so a
            // disabled gateway returns even when xcc is null.
            if (gateway == null) throw new ArgumentNullException(nameof(gateway));
            if (!gateway.Enabled) return this;

            // These two VarConfig hosts are the fallbacks for each blank gateway address below.
            var fsHost = xcc.VarConfig["FreeSwitchHost"];
            var xpsHost = xcc.VarConfig["XPhoneServerHost"];

            // For example, an empty LocalIPAddress makes localIP the FreeSwitchHost value.
            var localIP = string.IsNullOrEmpty(gateway.LocalIPAddress)
                ? fsHost
                : gateway.LocalIPAddress;

            var gatewayIP = string.IsNullOrEmpty(gateway.GatewayIPAddress)
                ? fsHost
                : gateway.GatewayIPAddress;

            // Unlike the other three addresses, the B2BUA local address falls back to
            // XPhoneServerHost.
            var b2buaLocalIP = string.IsNullOrEmpty(gateway.B2BuaLocalIp)
                ? xpsHost
                : gateway.B2BuaLocalIp;

            var b2buaRemoteIP = string.IsNullOrEmpty(gateway.B2BuaRemoteIp)
                ? fsHost
                : gateway.B2BuaRemoteIp;

            // 0 selects UDP and 1 selects TCP. Any other value adds no gateway rule, but the B2BUA
            // step below still runs.
            switch (gateway.SipProtocol)
            {
                case 0:
                    // IPAddress.Parse throws a FormatException on a host name or empty text, and
                    // an ArgumentNullException on null. So the configured or fallback values must
                    // be literal IP addresses.
                    AcceptUdpPort(gateway.LocalPort,
                        new List<IPAddress>() { IPAddress.Parse(gatewayIP) },
                        new List<IPAddress>() { IPAddress.Parse(localIP) },
                        "SIP Gateway");
                    break;

                case 1:
                    AcceptTcpPort(gateway.LocalPort,
                        new List<IPAddress>() { IPAddress.Parse(gatewayIP) },
                        new List<IPAddress>() { IPAddress.Parse(localIP) },
                        "SIP Gateway");
                    break;
            }

            // The B2BUA rule depends on its own flag, while the gateway rule above is added
            // whenever the gateway is enabled.
            if (!gateway.B2BuaEnabled)
                return this;

            switch (gateway.B2BuaSipProtocol)
            {
                case 0:
                    AcceptUdpPort(gateway.B2BuaRemotePort,
                        new List<IPAddress>() { IPAddress.Parse(b2buaLocalIP) },
                        new List<IPAddress>() { IPAddress.Parse(b2buaRemoteIP) },
                        "SIP Gateway - B2Bua");
                    break;

                case 1:
                    AcceptTcpPort(gateway.B2BuaRemotePort,
                        new List<IPAddress>() { IPAddress.Parse(b2buaLocalIP) },
                        new List<IPAddress>() { IPAddress.Parse(b2buaRemoteIP) },
                        "SIP Gateway - B2Bua");
                    break;
            }

            return this;
        }
        public XccNfTableBuilder BuildStunRule(
            (string stunIp, int stunPort) stunUri)
        {
            var externalIp = IPAddress.Parse("0.0.0.0");
            OpenStunPort(stunUri.stunPort, externalIp, 0, false, "STUN");

            return this;
        }

        /// <summary>
        /// Builds one inet-table input-chain rule. It requires a destination inside dAddress/cidr,
        /// then UDP source port sPort, then accepts. Every statement must match before the verdict
        /// applies.
        /// </summary>
        XccNfTableBuilder OpenStunPort(
            int sPort, IPAddress dAddress, int cidr, bool ip6, string a_comment = null)
        {
            // ip6 only switches the payload protocol keyword. dAddress is written out as text
            // unchanged, so its family has to agree with ip6.
            var nfAccept = new NfMatchStatement()
            {
                Match = new NfMatch()
                {
                    Left = new NfPayloadExpression()
                    {
                        Payload = new NfPayloadFieldRef()
                        {
                            Protocol = ip6 ? "ip6" : "ip",
                            Field = "daddr"
                        }
                    },
                    Operator = NfOperators.Equals,
                    Right = new NfPrefixExpression()
                    {
                        Prefix = new NfPrefix()
                        {
                            Address = new NfImmediateExpression<string>(dAddress.ToString()),
                            Length = cidr
                        }
                    }
                }
            };

            var nfSport = CommonNfTableStatementFactory.UdpSPortMatch(new int[] { sPort });

            // The rule is appended as an add command, so the order of the builder calls decides
            // its place among the chain's rules.
            TableToBuild.NfTableObjects.Add(
                    new NfAdd()
                    {
                        NfObject = new RsRule()
                        {
                            RuleData = new RsRuleData()
                            {
                                Family = NfTableFamily.Inet,
                                Table = TableINet,
                                Chain = ChainInput,

                                Comment = a_comment,
                                Statements = new List<INfStatement>()
                                {
                                    nfAccept,
                                    nfSport,
                                    new NfAcceptVerdict()
                                }
                            }
                        }
                    });

            return this;
        }
    }
}
