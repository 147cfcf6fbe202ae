/*
 * Reads the PBX and STUN configuration that the XCC firewall rule provider turns into nftables
 * rules. It resolves the default FreeSwitch object, maps gateway ids to gateway objects, and lists
 * the host and port of each active STUN server. PBX lookups go through the PBXManager taken from
 * the telephony config manager when the object is built. STUN data comes from the STUN/TURN
 * settings manager.
 */
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Satellite.Firewall;
using CALBEREL.Atlas.Satellite.Firewall.NFTables.Builder;
using CALBEREL.Atlas.StunTurn;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Config.ATTConfigPBX;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.Telephony.Satellite
{
    public class XccFirewallRuleInfoProvider : SatelliteFirewallRuleInfoProvider
    {
        private readonly IATLoggingEx _logger;
        private readonly TelephonyConfigManager _telephonyConfigManager;
        private readonly ATStunTurnSettingsManager _stunTurnSettingsManager;
        private readonly PBXManager _pbxManager;

        public XccFirewallRuleInfoProvider(IATLoggingEx logger,
                                           TelephonyConfigManager telephonyConfigManager,
                                           ATStunTurnSettingsManager stunTurnSettingsManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _telephonyConfigManager = telephonyConfigManager ?? throw new ArgumentNullException(nameof(telephonyConfigManager));
            // A missing PBXManager throws NullReferenceException, not ArgumentNullException. Its
            // message is the member name.
            _pbxManager = telephonyConfigManager.PBXManager ?? throw new NullReferenceException(nameof(telephonyConfigManager.PBXManager));
            _stunTurnSettingsManager = stunTurnSettingsManager ?? throw new ArgumentNullException(nameof(stunTurnSettingsManager));
        }

        /// <summary>
        /// Returns false and leaves freeSwitch null when the default FreeSwitch id does not resolve
        /// to a PBX object. Callers must check the result before using freeSwitch.
        /// </summary>
        internal bool TryGetFreeSwitch(out Config.ATTConfigPBX.FreeSwitch freeSwitch)
        {
            freeSwitch = null;

            ATGuid freeSwitchGuid = default(ATGuid);
            ATTPBXObjectSerial pbxObjectSerial = default(ATTPBXObjectSerial);
            freeSwitchGuid = _pbxManager.ACSys_GetDefaultFreeSwitch();
            pbxObjectSerial = _pbxManager.ACSys_Get(freeSwitchGuid);
            if (pbxObjectSerial == null)
            {
                return false;
            }
            freeSwitch = new Config.ATTConfigPBX.FreeSwitch(pbxObjectSerial);
            return true;
        }


        /// <summary>
        /// A null collection yields an empty list, and ids that do not resolve are silently
        /// dropped. The query is deferred, so ACSys_Get runs again each time the result is
        /// enumerated.
        /// </summary>
        internal IEnumerable<FreeSwitchGateway> GetFreeSwitchGateways(IEnumerable<ATGuid> gatewayGuidCollection)
        {

            if (gatewayGuidCollection == null)
            {
                return new List<FreeSwitchGateway>();
            }

            return gatewayGuidCollection.Select(
                    gatewayGuid => _pbxManager.ACSys_Get(gatewayGuid))
                    .Where((pbxObjectSerial) => pbxObjectSerial != null)
                    .Select((pbxObjectSerial) => new FreeSwitchGateway(pbxObjectSerial));
        }


        /// <summary>
        /// Collects the host and port of each active STUN URI whose state is not Unknown. For
        /// example, three active URIs with one in state Unknown give two entries.
        /// </summary>
        internal List<(string Host, int Port)> GetStunUriStrings()
        {
            var res = new List<(string Host, int Port)>();
            try
            {
                var h = _stunTurnSettingsManager.GetStunTurnUris(stunTurnServerType: ATStunTurnType.STUN, activeOnly: true);
                h.ForEach(x =>
                {
                    if (x.State != ATStunTurnState.Unknown)
                    {
                        res.Add((x.Uri.Host, x.Uri.Port));
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.ERROR(ex);
                // On any failure the list is cleared, so callers get either the complete set or an
                // empty one and never a partial list. An empty list means no STUN rules are built.
                res.Clear();
            }
            return res;
        }
    }
}
