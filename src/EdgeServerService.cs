/*
 * Singleton that checks an edge server connection: it asks the remote server for its version,
 * reads the local version, and returns both with their return codes.
 */
using CALBEREL.Atlas.Telephony.Config;

namespace CALBEREL.Atlas.Telephony
{
    class EdgeServerService: IATTEdgeServerService
    {
        public static IATTEdgeServerService Instance => m_instance;
        static IATTEdgeServerService m_instance = new EdgeServerService();

        private EdgeServerService()
        {
        }
        public ATTEdgeServerInfo CheckConnectionAndGetInfos(string a_servername, int a_port)
        {
            string serverVersion;
            // The remote check runs first; both results are returned even if either call fails.
            var ret1 = PBX.MXP.ProxyConnectorAccess.CheckConnectionAndGetVersion(a_servername, a_port, out serverVersion);
            string localVersion;
            var ret2 = PBX.MXP.ProxyConnectorAccess.GetLocalVersion(out localVersion);
            return new ATTEdgeServerInfo(serverVersion, ret1, localVersion, ret2);
        }
    }
}
