/*
 * Exercises the module's satellite side against the satellite manager the host registers: building
 * and refreshing firewall rule sets, and sending SIP-gateway logging settings to satellites. The
 * tests change shared configuration through TelephonyConfigManager and the STUN/TURN settings
 * manager. Each test undoes its changes in finally blocks or works on satellites it creates with
 * fresh guids. Rule refreshes are observed through each satellite's FirewallRuleUpdates counter.
 * The counter is asserted right after a change without waiting, so a change must raise the count
 * before its call returns.
 */
using System;
using System.IO;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Satellite;
using CALBEREL.Atlas.Satellite.PackageUpdates;
using CALBEREL.Atlas.StunTurn;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Satellite;
using Xunit;

namespace CALBEREL.Atlas.Telephony.Tests
{
    [Collection("Module")]
    public class SatelliteTests
    {
        /// <summary>
        /// Id of the satellite the first test reads; these tests never add it, so GetSatelliteInfo
        /// looks it up as a satellite the manager already has.
        /// </summary>
        private static readonly ATGuid s_satellite = new ATGuid("5a7e0000-0000-0000-0000-000000000001");

        /// <summary>
        /// The fixture parameter only ties the class to the shared Module collection; nothing from
        /// it is kept.
        /// </summary>
        public SatelliteTests(ModuleFixture a_fixture)
        {
        }

        // the satellite manager the host registered, which the module's provider answers
        private static SatelliteManager Satellites
        {
            get { return (SatelliteManager)ATLoaderServices.GetObject("SatelliteManagement", "SatelliteManagementManager"); }
        }

        private static string NewGuid()
        {
            return Guid.NewGuid().ToString();
        }

        private static void AddPbx(string a_guid, string a_type, string a_varConfig)
        {
            TelephonyConfigManager.Instance.ApplyChange("create", "pbx", "{ \"guid\": \"" + a_guid + "\", \"name\": \"Sat " + a_guid
                + "\", \"type\": \"" + a_type + "\", \"enabled\": true, \"host\": \"127.0.0.1\", \"port\": 5090, \"varConfig\": " + a_varConfig + " }");
        }

        // Start registered the module's provider with the host's satellite manager; a STUN change makes the satellite fetch
        // its rules again: FreeSWITCH, internal PBX (one is added when the config has none), both gateways, STUN.
        [Fact]
        public void RuleSetOfTheFreeSwitchSatelliteHoldsWhatItsConfigAsks()
        {
            // An internal PBX is created only when none exists; otherwise fsInternal stays null,
            // which tells the finally block not to delete a PBX this test did not add.
            string fsInternal = TelephonyConfigManager.Instance.PBXManager.ACSys_GetFsInternalPbx() == null ? NewGuid() : null;
            // A STUN entry with port 3479, so the STUN rule asserted last can be traced to this
            // setting.
            var stun = new ATStunTurnSetting { Guid = ATGuid.NewGuid(), Type = ATStunTurnType.STUN, Host = "127.0.0.1", Port = 3479 };
            SMSatellite sat = Satellites.GetSatelliteInfo(s_satellite);
            try
            {
                if (fsInternal != null)
                    AddPbx(fsInternal, "FsInternalPbx", "{}");
                // Read after the PBX is added, so only the STUN change is counted and exactly one
                // more fetch is expected.
                int updates = sat.FirewallRuleUpdates;
                ATStunTurnSettingsManager.Instance.SetSetting(stun);
                Assert.Equal(updates + 1, sat.FirewallRuleUpdates);
                // An error while building the Xcc rules would be recorded in FirewallErrors, so
                // its absence is checked before the rule text is read.
                Assert.False(sat.FirewallErrors.ContainsKey(SatelliteComponentType.Xcc));
                // The rule set is rendered as text with one rule per line; the regex checks use
                // [^\n]* so that no match spans two rules.
                string nft = sat.FirewallRules[SatelliteComponentType.Xcc].ToNftText();

                Assert.Matches(@"input tcp dport 8021 ip saddr [^\n]*127\.0\.0\.1[^\n]* ip daddr 127\.0\.0\.1 accept comment ""mod_event_socket""", nft);
                Assert.Contains("input udp dport 16384-16484 accept comment \"XCC RTP\"", nft);
                Assert.Contains("output udp sport 16384-16484 ip dscp set ef comment \"XCC RTP QoS\"", nft);
                // The internal PBX rules are matched by regex because their source-address list is
                // not fixed here; both TCP and UDP on 4899 are expected.
                Assert.Matches(@"input tcp dport 4899 ip saddr [^\n]* ip daddr 127\.0\.0\.1 accept comment ""FsInternalPbx""", nft);
                Assert.Matches(@"input udp dport 4899 ip saddr [^\n]* ip daddr 127\.0\.0\.1 accept comment ""FsInternalPbx""", nft);
                // Two gateways are expected: one on UDP 5080 that also has a B2BUA rule on 4899,
                // and one on TCP 5081.
                Assert.Contains("input udp dport 5080 ip saddr 127.0.0.1 ip daddr 127.0.0.1 accept comment \"SIP Gateway\"", nft);
                Assert.Contains("input udp dport 4899 ip saddr 127.0.0.1 ip daddr 127.0.0.1 accept comment \"SIP Gateway - B2Bua\"", nft);
                Assert.Contains("input tcp dport 5081 ip saddr 127.0.0.1 ip daddr 127.0.0.1 accept comment \"SIP Gateway\"", nft);
                Assert.Single(nft.Split('\n'), l => l.Contains("SIP Gateway - B2Bua"));   // the second gateway has no B2BUA
                // The STUN rule accepts traffic from source port 3479, the port of the setting
                // added above, for any destination address.
                Assert.Contains("input ip daddr 0.0.0.0/0 udp sport 3479 accept comment \"STUN\"", nft);
            }
            finally
            {
                // Removing the setting and the PBX returns the shared configuration to what the
                // other tests of the Module collection expect.
                ATStunTurnSettingsManager.Instance.RemoveSetting(stun.Guid);
                if (fsInternal != null)
                    TelephonyConfigManager.Instance.ApplyChange("delete", "pbx", fsInternal);
            }
        }

        // A satellite that is not the FreeSWITCH's gets an empty rule set; adding and deleting a PBX of the kinds the
        // rules rest on asks every satellite again (the delete too).
        [Fact]
        public void OtherSatelliteGetsAnEmptySetAndPbxChangesAskForTheRulesAgain()
        {
            // Adding a satellite already fetches its rules once, which is why the counter reads 1
            // right afterwards.
            SMSatellite other = Satellites.AddSatellite(ATGuid.NewGuid(), "Other", "127.0.0.2", ATConnectionState.Connected);
            // The Xcc entry exists even for a satellite that is not the FreeSWITCH's; its table
            // simply holds no objects.
            Assert.Empty(other.FirewallRules[SatelliteComponentType.Xcc].TableToBuild.NfTableObjects);
            Assert.Equal(1, other.FirewallRuleUpdates);

            string mxp = NewGuid();
            // Creating an MXP PBX triggers a fetch on this satellite too, even though it gets no
            // rules from it.
            AddPbx(mxp, "MXP", "{}");
            Assert.Equal(2, other.FirewallRuleUpdates);
            // The delete triggers a fetch as well, so the count goes from 2 to 3 and the set stays
            // empty.
            TelephonyConfigManager.Instance.ApplyChange("delete", "pbx", mxp);
            Assert.Equal(3, other.FirewallRuleUpdates);
            Assert.Empty(other.FirewallRules[SatelliteComponentType.Xcc].TableToBuild.NfTableObjects);
        }

        // SIP-gateway logging reaches the gRPC client of a connected satellite; a disconnected or unknown one is reported.
        [Fact]
        public void SipGatewayLoggingReachesAConnectedSatelliteOnly()
        {
            // Two fresh satellites, one connected and one disconnected; the id called unknown
            // below is never added.
            ATGuid connected = ATGuid.NewGuid();
            ATGuid disconnected = ATGuid.NewGuid();
            Satellites.AddSatellite(connected, "Connected", "127.0.0.3", ATConnectionState.Connected);
            SMSatellite off = Satellites.AddSatellite(disconnected, "Disconnected", "127.0.0.4", ATConnectionState.Disconnected);

            // The async call is waited on so that the client's recorded request can be checked
            // right after.
            SatelliteExchange.Instance.UpdateSipGatewayLogging(connected, (int)LogLevel.Debug, "/var/log/xcc", "-nc").GetAwaiter().GetResult();
            // The client for the connected satellite counts its requests and keeps the last
            // SipGatewayLogging values; a count of 1 means the settings went out once.
            var client = Satellites.GetServiceClient<XccConfigurationService.XccConfigurationServiceClient>(connected);
            Assert.Equal(1, client.RequestCount);
            Assert.Equal(LogLevel.Debug, client.SipGatewayLogging.LogLevel);
            Assert.Equal("/var/log/xcc", client.SipGatewayLogging.FilePath);
            Assert.Equal("-nc", client.SipGatewayLogging.CommandArguments);

            // The log writer is swapped for a StringWriter to capture the reports, and the
            // previous writer is restored in finally because ATLogger.Writer is shared.
            var log = new StringWriter();
            var previous = ATLogger.Writer;
            ATLogger.Writer = log;
            try
            {
                Guid unknown = Guid.NewGuid();
                // Neither call throws; the disconnected satellite and the id the manager never saw
                // both end in the same logged "not connected" text.
                SatelliteExchange.Instance.UpdateSipGatewayLogging(disconnected, 1, "/tmp", null).GetAwaiter().GetResult();
                SatelliteExchange.Instance.UpdateSipGatewayLogging(unknown, 1, "/tmp", null).GetAwaiter().GetResult();
                // No service client is created for the disconnected satellite.
                Assert.Empty(off.ServiceClients);
                Assert.Contains("satellite with id: " + disconnected.Guid + ". The satellite is not connected", log.ToString());
                Assert.Contains("satellite with id: " + unknown + ". The satellite is not connected", log.ToString());
            }
            finally
            {
                ATLogger.Writer = previous;
            }
        }
    }
}
