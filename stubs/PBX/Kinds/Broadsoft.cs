// Stand-in for the Broadsoft PBX driver (CALBEREL.Atlas.Telephony.PBX.Broadsoft): the SIP account authentications per PBX line.
using System;
using System.Collections.Generic;

namespace CALBEREL.Atlas.Telephony.PBX.Broadsoft
{
    public class BSUserAuthentication
    {
        public BSUserAuthentication(string a_account, string a_password, bool a_deviceDefault)
        {
            Account = a_account;
            Password = a_password;
            DeviceDefault = a_deviceDefault;
        }

        public string Account { get; }
        public string Password { get; }
        public bool DeviceDefault { get; }
    }

    public class BSAuthenticationManager
    {
        public bool Enabled { get; set; } = true;

        // the authentications of a PBX line (null: none); a_userAssigned: the line has a user (set from the line config)
        public void SetUserAuthentication(Guid a_line, BSUserAuthentication[] a_authentications, bool a_userAssigned)
        {
        }
    }

    public class BroadsoftPbx : Pbx
    {
        public BSAuthenticationManager BSAuthenticationManager { get; } = new BSAuthenticationManager();
    }
}
