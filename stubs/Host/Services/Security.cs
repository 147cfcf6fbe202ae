// Stand-in for the Atlas security services (CALBEREL.Atlas.Security): identities, impersonation, secured classes, rights store.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading;
using CALBEREL.Atlas.Resource;
using CALBEREL.Atlas.User;

namespace CALBEREL.Atlas.Security
{
    public interface IATSecuredObject
    {
        ATGuid Guid { get; }
    }

    public class ATSecurityException : Exception
    {
        public ATSecurityException() : base("Access denied") { }
        public ATSecurityException(ATResourceString a_text) : base(a_text.ToString()) { }
    }

    public class ATClientIdentity
    {
        public ATClientIdentity(ATGuid a_userGuid, string a_accountName, string a_sid)
        {
            UserGuid = a_userGuid;
            AccountName = a_accountName;
            Sid = a_sid;
        }

        public ATGuid UserGuid { get; }
        public string AccountName { get; }
        public string Sid { get; }
        public bool IsSystem { get { return UserGuid == ATServices.UserXSSystemGuid; } }

        public override string ToString() { return AccountName ?? UserGuid.ToString(); }
    }

    // The caller's identity: a stack per thread / async flow; empty means the server itself (system).
    public static class ATAuthenticationServices
    {
        private class Node
        {
            public ATClientIdentity Identity;
            public Node Next;
        }

        private static readonly AsyncLocal<Node> s_stack = new AsyncLocal<Node>();

        public static ATClientIdentity SystemIdentity { get { return new ATClientIdentity(ATServices.UserXSSystemGuid, "System", null); } }

        public static ATClientIdentity ClientIdentity { get { return s_stack.Value?.Identity ?? SystemIdentity; } }
        public static ATClientIdentity SecurityAccessToken { get { return ClientIdentity; } }

        public static void PushIdentity(ATClientIdentity a_identity)
        {
            s_stack.Value = new Node { Identity = a_identity, Next = s_stack.Value };
        }

        public static void PushSystemToken() { PushIdentity(SystemIdentity); }

        public static void PopAuthenticationToken()
        {
            if (s_stack.Value != null)
                s_stack.Value = s_stack.Value.Next;
        }

        public static void RevertUser() { PopAuthenticationToken(); }

        internal static void Clear() { s_stack.Value = null; }

        public static bool ImpersonateUser(ATGuid a_user, bool a_throw = false)
        {
            ATUserSerial user = ATUserManager.Instance.Find(a_user);
            if (user == null && !ATServices.IsAnyWellknownUserXS(a_user))
            {
                if (a_throw)
                    throw new ATSecurityException();
                return false;
            }
            PushIdentity(new ATClientIdentity(a_user, user?.AccountName, user?.Sid));
            return true;
        }

        public static bool ImpersonateUser(string a_sidOrAccount, bool a_throw = false)
        {
            ATUserSerial user = ATUserManager.Instance.FindByAccount(a_sidOrAccount);
            if (user == null)
            {
                if (a_throw)
                    throw new ATSecurityException();
                return false;
            }
            PushIdentity(new ATClientIdentity(user.ObjectGuid, user.AccountName, user.Sid));
            return true;
        }
    }

    public static class AuthenticationCallContext
    {
        public static void DeleteContext() { ATAuthenticationServices.Clear(); }
    }

    public class ATSecurityManager
    {
        public static readonly ATSecurityManager Instance = new ATSecurityManager();

        private readonly List<Assembly> m_assemblies = new List<Assembly>();

        public Assembly[] Assemblies { get { lock (m_assemblies) return m_assemblies.ToArray(); } }

        public void RegisterAssembly() { RegisterAssembly(Assembly.GetCallingAssembly()); }

        public void RegisterAssembly(Assembly a_assembly)
        {
            lock (m_assemblies)
                if (!m_assemblies.Contains(a_assembly))
                    m_assemblies.Add(a_assembly);
        }

        public void RegisterSecuredClass(Type a_type)
        {
        }
    }

    // Rights of users on secured objects ("rights" section of the data file). An entry with an empty
    // object guid grants its rights on every object. The system user holds every right.
    public static class ATAuthorisationServices
    {
        private static readonly Dictionary<(ATGuid, ATGuid), string[]> s_rights = new Dictionary<(ATGuid, ATGuid), string[]>();

        // raised with (user, object) after rights were set; an empty object guid means all objects
        public static event Action<ATGuid, ATGuid> Changed;

        public static void SetRights(ATGuid a_user, ATGuid a_object, params string[] a_rights)
        {
            lock (s_rights)
            {
                if (a_rights == null || a_rights.Length == 0)
                    s_rights.Remove((a_user, a_object));
                else
                    s_rights[(a_user, a_object)] = a_rights;
            }
            Changed?.Invoke(a_user, a_object);
        }

        public static void Clear()
        {
            lock (s_rights)
                s_rights.Clear();
            Changed?.Invoke(ATGuid.Empty, ATGuid.Empty);
        }

        public static bool CheckAccess(ATGuid a_user, ATGuid a_object, string a_right)
        {
            if (a_user == ATServices.UserXSSystemGuid)
                return true;
            lock (s_rights)
            {
                string[] r;
                return (s_rights.TryGetValue((a_user, a_object), out r) && r.Contains(a_right))
                    || (s_rights.TryGetValue((a_user, ATGuid.Empty), out r) && r.Contains(a_right));
            }
        }

        // the rights of a_user on a_object among a_candidates
        public static StringCollection GetRights(ATGuid a_user, ATGuid a_object, StringCollection a_candidates)
        {
            var res = new StringCollection();
            foreach (string right in a_candidates)
                if (CheckAccess(a_user, a_object, right))
                    res.Add(right);
            return res;
        }
    }
}

namespace CALBEREL.Atlas.Directory
{
    using CALBEREL.Atlas.Security;

    // Base of the directory objects with access control (e.g. virtual lines): checks the caller's rights.
    public class ATDirectoryClassSecured : IATSecuredObject
    {
        public virtual ATGuid Guid { get; set; }
        public virtual ATGuid Owner { get; set; }

        public bool AccessCheckNoThrow(string a_right)
        {
            return ATAuthorisationServices.CheckAccess(ATAuthenticationServices.ClientIdentity.UserGuid, Guid, a_right);
        }

        public void AccessCheck(string a_right)
        {
            if (!AccessCheckNoThrow(a_right))
                throw new ATSecurityException();
        }
    }
}
