// Stand-in for the Broadsoft PBX driver (CALBEREL.Atlas.Telephony.PBX.Broadsoft): the SIP account authentications per PBX line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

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
        private readonly Dictionary<Guid, BSUserAuthentication[]> m_byLine = new Dictionary<Guid, BSUserAuthentication[]>();

        public bool Enabled { get; set; } = true;

        // the PBX's registration result for an account of a line: (line, account, registered)
        public event Action<Guid, BSUserAuthentication, bool> OnUserAuthentication;

        // keeps the authentications of a PBX line (null: none) and registers each new or changed account at the PBX, which
        // accepts an account with a password (or the device's own); a_userAssigned: the line has a user (set from the line config)
        public void SetUserAuthentication(Guid a_line, BSUserAuthentication[] a_authentications, bool a_userAssigned)
        {
            BSUserAuthentication[] kept;
            lock (m_byLine)
            {
                kept = m_byLine.TryGetValue(a_line, out var k) ? k : new BSUserAuthentication[0];
                if (a_authentications == null)
                {
                    m_byLine.Remove(a_line);
                }
                else
                {
                    m_byLine[a_line] = a_authentications;
                }
            }
            foreach (var auth in a_authentications ?? new BSUserAuthentication[0])
            {
                if (!kept.Any(x => x.Account == auth.Account && x.Password == auth.Password))
                {
                    Task.Run(() => OnUserAuthentication?.Invoke(a_line, auth, auth.DeviceDefault || !string.IsNullOrEmpty(auth.Password)));
                }
            }
        }
    }

    public class BroadsoftPbx : Pbx
    {
        public BSAuthenticationManager BSAuthenticationManager { get; } = new BSAuthenticationManager();
    }
}
