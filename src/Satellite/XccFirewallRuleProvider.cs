/*
 * Builds the nftables ruleset for satellites that host the XCC component, and asks the satellite
 * manager to refresh it when PBX or STUN/TURN configuration changes. Init subscribes to those
 * change events and DeInit removes the same handlers. ConfigureFirewallRuleset always returns a
 * builder. The builder is empty unless Init has run and the requested satellite hosts the enabled
 * default FreeSwitch. Otherwise it receives the FreeSwitch rules, the FsInternalPbx port rules,
 * one set of rules per FreeSwitch gateway and one rule per STUN endpoint, in that order.
 */
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Satellite;
using CALBEREL.Atlas.Satellite.Firewall;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.Builder;
using CALBEREL.Atlas.Satellite.PackageUpdates;
using CALBEREL.Atlas.StunTurn;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Config.ATTConfigPBX;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace CALBEREL.Atlas.Telephony.Satellite
{
    public class XccFirewallRuleProvider : SatelliteFirewallRuleProviderBase<XccFirewallRuleInfoProvider>
    {
        private readonly IATLoggingEx _logger;
        private readonly TelephonyConfigManager _telephonyConfigManager;
        private readonly PBXManager _pbxManager;
        private readonly ATStunTurnSettingsManager _stunTurnSettingsManager;
        private readonly ISatelliteManager _satelliteManager;

        /// <summary>
        /// Records whether the event handlers are registered. It makes repeated Init or DeInit
        /// calls harmless and turns off rule generation while false.
        /// </summary>
        private bool _initialized;

        public XccFirewallRuleProvider(IATLoggingEx logger,
                                       TelephonyConfigManager telephonyConfigManager,
                                       ATStunTurnSettingsManager stunTurnSettingsManager,
                                       ISatelliteManager satelliteManager,
                                       XccFirewallRuleInfoProvider infoProvider) : base(infoProvider)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _telephonyConfigManager = telephonyConfigManager ?? throw new ArgumentNullException(nameof(telephonyConfigManager));
            _pbxManager = telephonyConfigManager.PBXManager ?? throw new NullReferenceException(nameof(telephonyConfigManager.PBXManager));
            _stunTurnSettingsManager = stunTurnSettingsManager ?? throw new ArgumentNullException(nameof(stunTurnSettingsManager));
            _satelliteManager = satelliteManager ?? throw new ArgumentNullException(nameof(satelliteManager));

            _initialized = false;
        }

        /// <summary>
        /// A second call returns early, so the handlers are never registered twice. Registering
        /// twice would trigger two firewall updates per change.
        /// </summary>
        public void Init()
        {
            _logger.TRACE("Try initializing {0}. Is initialized {1}", nameof(XccFirewallRuleProvider), _initialized);

            if (_initialized)
            {
                return;
            }

            _telephonyConfigManager.RegisterEvent(ATTConfigObject.PBX, PbxObjectConfigChanged);
            _stunTurnSettingsManager.OnChanged += StunTurnSettingsChanged;

            _initialized = true;
            _logger.TRACE("Initialized {0}. Is initialized {1}", nameof(XccFirewallRuleProvider), _initialized);
        }

        /// <summary>
        /// Unsubscribes the same delegates that Init registered, and only if Init has run.
        /// </summary>
        public void DeInit()
        {
            _logger.TRACE("Try de-initializing {0}. Is initialized {1}", nameof(XccFirewallRuleProvider), _initialized);

            if (!_initialized)
            {
                return;
            }

            _telephonyConfigManager.UnregisterEvent(ATTConfigObject.PBX, PbxObjectConfigChanged);
            _stunTurnSettingsManager.OnChanged -= StunTurnSettingsChanged;

            _initialized = false;
            _logger.TRACE("De-initialized {0}. Is initialized {1}", nameof(XccFirewallRuleProvider), _initialized);
        }

        public override Task<NfTableBuilderBase> ConfigureFirewallRuleset(ATGuid satelliteGuid, SMSatelliteInfoBase satelliteInfo)
        {
            _logger.TRACE("Configure firewall rule set for satelliteGuid {0}. Provider is initialized {1}", satelliteGuid, _initialized);

            XccNfTableBuilder nfTableBuilder = new XccNfTableBuilder();

            // Before Init, or after DeInit, the satellite gets an empty ruleset.
            if (!_initialized)
            {
                return Task.FromResult((NfTableBuilderBase)nfTableBuilder);
            }

            bool gotFreeSwitch = InfoProvider.TryGetFreeSwitch(out Config.ATTConfigPBX.FreeSwitch freeSwitch);
            // When the lookup fails, freeSwitch is null, which is why the log call below uses
            // null-conditional access. A FreeSwitch that is disabled or assigned to another
            // satellite also yields an empty ruleset.
            if (!gotFreeSwitch || !freeSwitch.Enabled || freeSwitch.SatelliteID != satelliteGuid)
            {
                _logger.TRACE("Cannot configure firewall rule set gotFreeSwitch: {0}, FreeSwitch is enabled: {1}, FreeSwitch satelliteGuid: {2}, satelliteGuid to configure: {3}", gotFreeSwitch, freeSwitch?.Enabled, freeSwitch?.SatelliteID, satelliteGuid);

                return Task.FromResult((NfTableBuilderBase)nfTableBuilder);
            }

            // IPAddress.Parse throws FormatException if SatelliteHost is not an IP literal, such
            // as a host name.
            var satelliteIpAddresses = new[] { IPAddress.Parse(satelliteInfo.SatelliteHost) };

            var xphoneServerIpAddresses = InfoProvider.GetXPhoneServerIpV4Addresses();
            // Passes the XPhone server IPv4 addresses and the satellite's address to the
            // FreeSwitch rule builder.
            nfTableBuilder.BuildFreeSwitchRules(freeSwitch, xphoneServerIpAddresses, satelliteIpAddresses);
            
            ConfigureFsSipPbxFirewallRules(satelliteInfo, nfTableBuilder);
            
            // The FreeSwitch is looked up a second time. If it has disappeared since the first
            // lookup, the whole ruleset fails with an exception.
            if (!InfoProvider.TryGetFreeSwitch(out Config.ATTConfigPBX.FreeSwitch fsPbxObject))
            {
                throw new Exception("XCC Gateway not found");
            }

            // Adds rules for each configured FreeSwitch gateway whose id still resolves to a PBX
            // object.
            foreach (var xccGateway in InfoProvider.GetFreeSwitchGateways(_pbxManager.ACSys_GetFSGateways()))
            {
                nfTableBuilder.BuildFreeSwitchGatewayRules(fsPbxObject, xccGateway);
            }

            // Adds one rule per STUN host and port. This adds nothing if reading the STUN settings
            // failed.
            foreach (var stunUri in InfoProvider.GetStunUriStrings())
            {
                nfTableBuilder.BuildStunRule(stunUri);
            }

            return Task.FromResult((NfTableBuilderBase)nfTableBuilder);
        }

        private void ConfigureFsSipPbxFirewallRules(SMSatelliteInfoBase satelliteInfo, XccNfTableBuilder nfTableBuilder)
        {
            // The internal PBX object is mandatory. If it is missing, the exception aborts the
            // whole ruleset instead of returning a partial one.
            ATTPBXObjectSerial fsPbxObjectSerial = _pbxManager.ACSys_GetFsInternalPbx();

            if (fsPbxObjectSerial == null)
            {
                throw new Exception("FsInternalPbx is required but NOT found");
            }

            var satelliteIpAddresses = new[] { IPAddress.Parse(satelliteInfo.SatelliteHost) };
            List<IPAddress> xpsIpAddresses = InfoProvider.GetXPhoneServerIpV4Addresses();

            // Falls back to port 4899 when the lookup yields null. For example, "5080" parses to
            // 5080, while "70000", "abc" or an empty string fail the ushort parse and throw.
            var targetPortString = fsPbxObjectSerial.VarConfig["XccGwB2BuaRemotePort"] ?? "4899";
            if (!ushort.TryParse(targetPortString, out var targetPort))
            {
                throw new Exception($"FsInternalPbx has an invalid 'XccGwB2BuaRemotePort' port configured: {targetPortString}");
            }

            // The same port is opened for both TCP and UDP, with the same address lists.
            nfTableBuilder.AcceptTcpPort(targetPort, xpsIpAddresses, satelliteIpAddresses, "FsInternalPbx");
            nfTableBuilder.AcceptUdpPort(targetPort, xpsIpAddresses, satelliteIpAddresses, "FsInternalPbx");
        }

        /// <summary>
        /// Any STUN/TURN change triggers an update for all XCC satellites. Exceptions are logged
        /// here so they never reach the code that raised the event.
        /// </summary>
        private void StunTurnSettingsChanged(object sender, ATStunTurnSettingChanged e)
        {
            try
            {
                _logger.TRACE("Stun Turn SettingsChanged. Update firewall rule configuration for all satellites with component {0}.", SatelliteComponentType.Xcc);

                _satelliteManager.UpdateFirewallRuleConfiguration(SatelliteComponentType.Xcc);
            }
            catch (Exception ex)
            {
                _logger.ERROR(ex);
            }
        }

        private void PbxObjectConfigChanged(ATTConfigObject configObject, ATGuid guid, ATTConfigChangeReason configChangeReason, ATTConfigObjectChange configObjectChange, ATTConfigObjectSerial configObjectSerial)
        {
            try
            {
                // Ignores any config object other than PBX.
                if (configObject != ATTConfigObject.PBX)
                {
                    return;
                }

                ATTPBXObjectSerial pbxObjectSerial;
                // For Credentials and Load, the current object is read back from the PBX manager.
                // For Save and DELETED, the object passed with the event is used. Any other reason
                // throws, and the catch below only logs it, so no update happens.
                switch (configChangeReason)
                {
                    case ATTConfigChangeReason.Credentials:
                    case ATTConfigChangeReason.Load:
                        pbxObjectSerial = _pbxManager.ACSys_Get(guid);
                        break;

                    case ATTConfigChangeReason.Save:
                    case ATTConfigChangeReason.DELETED:
                        pbxObjectSerial = configObjectSerial as ATTPBXObjectSerial;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(configChangeReason), configChangeReason, null);
                }

                if (pbxObjectSerial == null)
                {
                    _logger.WARNING("Pbx object config changed. Could not update firewall configuration pbx is null.");
                    return;
                }

                // Only FreeSwitch, MXPPbx and FsInternalPbx objects affect these rules. Changes to
                // other PBX types are ignored.
                if (pbxObjectSerial.PBXType != ATTPBXType.FreeSwitch &&
                    pbxObjectSerial.PBXType != ATTPBXType.MXPPbx && 
                    pbxObjectSerial.PBXType != ATTPBXType.FsInternalPbx)
                {
                    return;
                }

                _logger.TRACE("Pbx object config changed. Update firewall rule configuration for all satellites with component {0}.", SatelliteComponentType.Xcc);

                // Updates every XCC satellite, not only the one that hosts the changed object.
                _satelliteManager.UpdateFirewallRuleConfiguration(SatelliteComponentType.Xcc);
            }
            catch (Exception ex)
            {
                _logger.ERROR(ex);
            }
        }
    }
}
