// Stand-in for the ATT client library roots: ATTSrvRoot (in-process connections), ATTLicense, ATTService.
using System;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.User;

namespace CALBEREL.Atlas.Telephony
{
    public static class ATTSrvRoot
    {
        public static IATTConnection NewConnection(object a_serverObjects, object a_options = null)
        {
            return new ATTConnection(a_serverObjects);
        }

        public static bool IsUserGuid(ATGuid a_guid)
        {
            if (a_guid.IsEmptyGuid)
                return false;
            try
            {
                var users = ATLoaderServices.GetObject(ATLoaderServices.ModuleIdAtlas, ATLoaderServices.ObjectNameUserManager) as IATUserManager;
                return users != null && users.UserGet(a_guid, ATUserIncludeFlag.User) != null;
            }
            catch
            {
                return false;
            }
        }
    }

    [Serializable]
    public class ATTLicense
    {
        public static readonly ATTLicense Null = new ATTLicense(null);

        public ATTLicense(string a_key)
        {
            Key = a_key;
        }

        public ATTLicense(string a_key, string a_function, string a_file, int a_line)
            : this(a_key)
        {
        }

        public string Key { get; private set; }
    }

    public class ATTService
    {
        public static readonly ATGuid UMDialParamGuid = new ATGuid("5B1F3C52-2D40-4E0B-9D5E-0A6C1D9E7F01");

        private readonly object m_serverObjects;

        public ATTService(object a_serverObjects)
        {
            m_serverObjects = a_serverObjects;
        }

        public bool EnableWellknownNumbers { get; set; }
    }
}
