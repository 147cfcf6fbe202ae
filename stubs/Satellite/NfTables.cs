// Stand-in for the host's nftables library (CALBEREL.Atlas.Satellite.Firewall.NFTables): the libnftables JSON objects, printed as nft text.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.CommandObjects;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.Expressions;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.Expressions.NfListExpressions;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.RuleSetElements;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.Statements;

namespace CALBEREL.Atlas.Satellite.Firewall.NFTables
{
    /// <summary>
    /// Only three of the nftables address families are defined in this stub; nftables also has the
    /// arp, bridge and netdev families.
    /// </summary>
    public enum NfTableFamily
    {
        Ip,
        Ip6,
        Inet
    }

    public static class NfOperators
    {
        /// <summary>
        /// Only the equality operator is defined in this stub; nftables also has != and the
        /// ordering comparisons &lt;, &gt;, &lt;= and &gt;=.
        /// </summary>
        public new const string Equals = "==";
    }
}

namespace CALBEREL.Atlas.Satellite.Firewall.NFTables.Expressions
{
    public interface INfExpression
    {
    }

    public class NfImmediateExpression<T> : INfExpression
    {
        public NfImmediateExpression(T a_value)
        {
            Value = a_value;
        }

        public T Value { get; set; }
        public override string ToString() { return Value.ToString(); }
    }

    public class NfPayloadFieldRef
    {
        public string Protocol { get; set; }
        public string Field { get; set; }
    }

    public class NfPayloadExpression : INfExpression
    {
        public NfPayloadFieldRef Payload { get; set; }
        public override string ToString() { return Payload.Protocol + " " + Payload.Field; }
    }

    public class NfPrefix
    {
        public INfExpression Address { get; set; }
        public int Length { get; set; }
    }

    public class NfPrefixExpression : INfExpression
    {
        public NfPrefix Prefix { get; set; }
        public override string ToString() { return Prefix.Address + "/" + Prefix.Length; }
    }
}

namespace CALBEREL.Atlas.Satellite.Firewall.NFTables.Expressions.NfListExpressions
{
    // An anonymous set; one element prints bare.
    public class NfSetExpression : INfExpression
    {
        public List<INfExpression> Items { get; set; } = new List<INfExpression>();
        public override string ToString() { return Items.Count == 1 ? Items[0].ToString() : "{ " + string.Join(", ", Items) + " }"; }
    }

    public class NfRangeExpression : INfExpression
    {
        public INfExpression From { get; set; }
        public INfExpression To { get; set; }
        public override string ToString() { return From + "-" + To; }
    }
}

namespace CALBEREL.Atlas.Satellite.Firewall.NFTables.Statements
{
    public interface INfStatement
    {
    }

    public class NfMatch
    {
        public INfExpression Left { get; set; }
        public string Operator { get; set; }
        public INfExpression Right { get; set; }
    }

    public class NfMatchStatement : INfStatement
    {
        public NfMatch Match { get; set; }
        public override string ToString() { return Match.Left + (Match.Operator == NfOperators.Equals ? " " : " " + Match.Operator + " ") + Match.Right; }
    }

    public class NfMangleStatement : INfStatement
    {
        public INfExpression Key { get; set; }
        public INfExpression Value { get; set; }
        public override string ToString() { return Key + " set " + Value; }
    }

    public class NfAcceptVerdict : INfStatement
    {
        public override string ToString() { return "accept"; }
    }

    public static class CommonNfTableStatementFactory
    {
        public static NfMatchStatement PayloadMatch(string a_protocol, string a_field, INfExpression a_right)
        {
            return new NfMatchStatement
            {
                Match = new NfMatch
                {
                    Left = new NfPayloadExpression { Payload = new NfPayloadFieldRef { Protocol = a_protocol, Field = a_field } },
                    Operator = NfOperators.Equals,
                    Right = a_right
                }
            };
        }

        public static NfSetExpression Set<T>(IEnumerable<T> a_values)
        {
            return new NfSetExpression { Items = a_values.Select(v => (INfExpression)new NfImmediateExpression<string>(v.ToString())).ToList() };
        }

        public static NfMatchStatement UdpSPortMatch(int[] a_ports) { return PayloadMatch("udp", "sport", Set(a_ports)); }
        public static NfMatchStatement UdpDPortMatch(int[] a_ports) { return PayloadMatch("udp", "dport", Set(a_ports)); }
        public static NfMatchStatement TcpDPortMatch(int[] a_ports) { return PayloadMatch("tcp", "dport", Set(a_ports)); }

        public static NfMatchStatement PortRangeMatch(string a_protocol, string a_field, int a_from, int a_to)
        {
            return PayloadMatch(a_protocol, a_field, new NfRangeExpression { From = new NfImmediateExpression<int>(a_from), To = new NfImmediateExpression<int>(a_to) });
        }

        // ip/ip6 saddr/daddr in the given addresses (all of one family).
        public static NfMatchStatement AddressMatch(string a_field, List<IPAddress> a_addresses)
        {
            return PayloadMatch(a_addresses[0].AddressFamily == AddressFamily.InterNetworkV6 ? "ip6" : "ip", a_field, Set(a_addresses));
        }
    }
}

namespace CALBEREL.Atlas.Satellite.Firewall.NFTables.RuleSetElements
{
    public interface INfObject
    {
    }

    public class RsRuleData
    {
        public NfTableFamily Family { get; set; }
        public string Table { get; set; }
        public string Chain { get; set; }
        public List<INfStatement> Statements { get; set; } = new List<INfStatement>();
        public string Comment { get; set; }

        public override string ToString()
        {
            string text = Family.ToString().ToLowerInvariant() + " " + Table + " " + Chain + " " + string.Join(" ", Statements);
            return string.IsNullOrEmpty(Comment) ? text : text + " comment \"" + Comment + "\"";
        }
    }

    public class RsRule : INfObject
    {
        public RsRuleData RuleData { get; set; }
        public override string ToString() { return "rule " + RuleData; }
    }
}

namespace CALBEREL.Atlas.Satellite.Firewall.NFTables.CommandObjects
{
    public interface INfCommand
    {
    }

    public class NfAdd : INfCommand
    {
        public INfObject NfObject { get; set; }
        public override string ToString() { return "add " + NfObject; }
    }
}

namespace CALBEREL.Atlas.Satellite.Firewall.NFTables.Builder
{
    // The commands of one rule set (libnftables' "nftables" array).
    public class NfRuleset
    {
        public List<INfCommand> NfTableObjects { get; } = new List<INfCommand>();
        public override string ToString() { return string.Join("\n", NfTableObjects); }
    }

    public abstract class NfTableBuilderBase
    {
        public NfRuleset TableToBuild { get; } = new NfRuleset();
        public string TableINet { get; protected set; } = "atlas";
        public string ChainInput { get; protected set; } = "input";
        public string ChainOutput { get; protected set; } = "output";

        public RsRuleData AddRule(string a_chain, string a_comment, List<INfStatement> a_statements)
        {
            var data = new RsRuleData { Family = NfTableFamily.Inet, Table = TableINet, Chain = a_chain, Comment = a_comment, Statements = a_statements };
            TableToBuild.NfTableObjects.Add(new NfAdd { NfObject = new RsRule { RuleData = data } });
            return data;
        }

        // The rules as an nft script: the table and its base chains, then each command.
        public string ToNftText()
        {
            var lines = new List<string> { "add table inet " + TableINet };
            foreach (string chain in new[] { ChainInput, ChainOutput })
            {
                lines.Add("add chain inet " + TableINet + " " + chain + " { type filter hook " + chain + " priority 0; policy accept; }");
            }
            lines.AddRange(TableToBuild.NfTableObjects.Select(c => c.ToString()));
            return string.Join("\n", lines) + "\n";
        }

        public override string ToString() { return ToNftText(); }
    }

    public class BasicNfTableBuilder : NfTableBuilderBase
    {
        public BasicNfTableBuilder AcceptTcpPort(int a_port, IEnumerable<IPAddress> a_src, IEnumerable<IPAddress> a_dst, string a_comment)
        {
            return AcceptPort(CommonNfTableStatementFactory.TcpDPortMatch(new[] { a_port }), a_src, a_dst, a_comment);
        }

        public BasicNfTableBuilder AcceptUdpPort(int a_port, IEnumerable<IPAddress> a_src, IEnumerable<IPAddress> a_dst, string a_comment)
        {
            return AcceptPort(CommonNfTableStatementFactory.UdpDPortMatch(new[] { a_port }), a_src, a_dst, a_comment);
        }

        public BasicNfTableBuilder AcceptUdpPortRange(int a_from, int a_to, string a_comment)
        {
            AddRule(ChainInput, a_comment, new List<INfStatement> { CommonNfTableStatementFactory.PortRangeMatch("udp", "dport", a_from, a_to), new NfAcceptVerdict() });
            return this;
        }

        // Outgoing UDP from the port range gets DSCP EF (IPv4 and IPv6).
        public BasicNfTableBuilder SetQoSForUdpOut(int a_from, int a_to, string a_comment)
        {
            foreach (string ip in new[] { "ip", "ip6" })
            {
                var dscp = new NfMangleStatement
                {
                    Key = new NfPayloadExpression { Payload = new NfPayloadFieldRef { Protocol = ip, Field = "dscp" } },
                    Value = new NfImmediateExpression<string>("ef")
                };
                AddRule(ChainOutput, a_comment, new List<INfStatement> { CommonNfTableStatementFactory.PortRangeMatch("udp", "sport", a_from, a_to), dscp });
            }
            return this;
        }

        // One rule per address family; an empty or missing list means any address.
        private BasicNfTableBuilder AcceptPort(NfMatchStatement a_port, IEnumerable<IPAddress> a_src, IEnumerable<IPAddress> a_dst, string a_comment)
        {
            foreach (AddressFamily family in new[] { AddressFamily.InterNetwork, AddressFamily.InterNetworkV6 })
            {
                List<IPAddress> src = OfFamily(a_src, family);
                List<IPAddress> dst = OfFamily(a_dst, family);
                if ((src != null && src.Count == 0) || (dst != null && dst.Count == 0) || (family == AddressFamily.InterNetworkV6 && src == null && dst == null))
                {
                    continue;
                }
                var statements = new List<INfStatement> { a_port };
                if (src != null) statements.Add(CommonNfTableStatementFactory.AddressMatch("saddr", src));
                if (dst != null) statements.Add(CommonNfTableStatementFactory.AddressMatch("daddr", dst));
                statements.Add(new NfAcceptVerdict());
                AddRule(ChainInput, a_comment, statements);
            }
            return this;
        }

        private static List<IPAddress> OfFamily(IEnumerable<IPAddress> a_addresses, AddressFamily a_family)
        {
            return a_addresses == null || !a_addresses.Any() ? null : a_addresses.Where(a => a.AddressFamily == a_family).Distinct().ToList();
        }
    }
}
