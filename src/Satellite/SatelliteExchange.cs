/*
 * A lazily created singleton that sends SIP gateway logging settings to one satellite through that
 * satellite's gRPC configuration client. UpdateSipGatewayLogging first checks the satellite's
 * connection state with IsSatelliteConnected, then builds the request and awaits the remote call.
 * Any failure is logged and then rethrown to the caller.
 */
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Telephony.PBX.Interfaces;
using Grpc.Core;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CALBEREL.Atlas.Telephony.Satellite
{
    public class SatelliteExchange : ISatelliteExchange
    {
        /// <summary>
        /// Shared lock object used only while the single instance is being created.
        /// </summary>
        public static object Lock = new object();
        private static SatelliteExchange m_instance;
        public static SatelliteExchange Instance
        {
            get
            {
                // The outer check skips taking the lock once the instance exists. The inner check
                // stops two threads that both passed the outer check from each creating an
                // instance.
                if (m_instance == null)
                {
                    lock (Lock)
                    {
                        if (m_instance == null)
                            m_instance = new SatelliteExchange();
                    }
                } 
                return m_instance;
            }
        }

        /// <summary>
        /// The constructor is private, so the instance can only be reached through Instance.
        /// </summary>
        private SatelliteExchange()
        {
        }

        public async Task UpdateSipGatewayLogging(Guid a_satelliteGuid, int a_logLevel, string a_filePath, string a_commandArguments)
        {
            try
            {
                // A satellite that is not connected only produces a warning, and the method
                // returns normally, so the caller cannot tell from the task that nothing was sent.
                if (!IsSatelliteConnected(a_satelliteGuid))
                {
                    Log.Module.WARNING($"Cannot update sip gateway logging for the satellite with id: {a_satelliteGuid}. The satellite is not connected");
                    return;
                }
                var client = ConfigServices.SatelliteManager.GetServiceClient<Atlas.Satellite.XccConfigurationService.XccConfigurationServiceClient>(new ATGuid(a_satelliteGuid));
                // The integer log level is cast to the enum with no range check.
                var request = new Atlas.Satellite.UpdateSipGatewayLoggingRequest
                {
                    LogLevel = (Atlas.Satellite.LogLevel)a_logLevel,
                    FilePath = a_filePath,
                    CommandArguments = a_commandArguments
                };
                await client.UpdateSipGatewayLoggingAsync(request);
            }
            catch (Exception ex)
            {
                Log.Module.ERROR(ex);
                // A bare throw rethrows the exception with its original stack trace after it has
                // been logged.
                throw;
            }
        }

        public async Task SetPBXLogAutoDeleteAfterDays(Guid a_satelliteGuid, int a_deleteAfterDays)
        {
            await Task.Run(()=> {
                return;
            });
        }

        private bool IsSatelliteConnected(Guid a_satelliteGuid)
        {
            // SingleOrDefault throws if more than one satellite has this Guid, and yields the
            // default value if none does.
            var satelliteGuid = ConfigServices.SatelliteManager.GetSatellites().SingleOrDefault(s => s.Guid == a_satelliteGuid);
            // Only the Connected state counts as connected. Every other connection state returns
            // false.
            return (ConfigServices.SatelliteManager.GetSatelliteInfo(satelliteGuid).SatelliteInfo.ConnectionState == Atlas.Connection.ATConnectionState.Connected);
        }
    }
}
