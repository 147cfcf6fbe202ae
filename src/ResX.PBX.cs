/*
 * Resource accessors: one looks up a plain string from the client export table, the other builds a
 * new three-argument resource string from the server export table on each call.
 */
using CALBEREL.Atlas.Resource;

namespace CALBEREL.Atlas.Telephony
{
    internal sealed partial class ResX
    {
        public static string Ids_PBXState_NotConfigured { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXState_NotConfigured"); } }

        public static ATResourceString Ids_Log_PBXTypeCountObj(object arg0, object arg1, object arg2) { return new ATResourceString("TelephonySrvExport", "ids_log_PBXTypeCount", arg0, arg1, arg2); }
    }
}
