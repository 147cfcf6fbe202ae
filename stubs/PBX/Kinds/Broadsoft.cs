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
        private readonly Dictionary<Guid, (BSUserAuthentication[] Authentications, bool UserAssigned)> m_byLine = new Dictionary<Guid, (BSUserAuthentication[], bool)>();

        public bool Enabled { get; set; } = true;

        // the authentications of a PBX line (null: none); a_userAssigned: the line has a user (set from the line config)
        public void SetUserAuthentication(Guid a_line, BSUserAuthentication[] a_authentications, bool a_userAssigned)
        {
            lock (m_byLine)
            {
                if (a_authentications == null)
                {
                    m_byLine.Remove(a_line);
                }
                else
                {
                    m_byLine[a_line] = (a_authentications, a_userAssigned);
                }
            }
        }

        public (BSUserAuthentication[] Authentications, bool UserAssigned) GetUserAuthentication(Guid a_line)
        {
            lock (m_byLine) { return m_byLine.TryGetValue(a_line, out var a) ? a : (null, false); }
        }
    }

    public class BroadsoftPbx : Pbx
    {
        public BSAuthenticationManager BSAuthenticationManager { get; } = new BSAuthenticationManager();
    }
}
