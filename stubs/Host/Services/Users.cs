// Stand-in for the Atlas user services (CALBEREL.Atlas.User): a user store loaded from the data file, branches, events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Security;

namespace CALBEREL.Atlas.User
{
    [Flags]
    public enum ATUserIncludeFlag
    {
        None = 0,
        Id = 1,
        User = 2,
        Aggregate = 4
    }

    [Flags]
    public enum ATUserSaveFlag
    {
        None = 0,
        User = 1
    }

    [Flags]
    public enum enumLoginMode
    {
        None = 0,
        Atlas = 1,
        Windows = 2,
        UseLinePassword = 0x10,
        MXP_Authentication = 0x20
    }

    // ATUserSerial.LoginMode is an int masked with both names
    public static class ATUserLoginMode
    {
        public const int UseLinePassword = (int)enumLoginMode.UseLinePassword;
        public const int MXP_Authentication = (int)enumLoginMode.MXP_Authentication;
    }

    public class ATUserSerial
    {
        public ATGuid ObjectGuid { get; set; }
        public string AccountName { get; set; }
        public string DisplayName { get; set; }
        public string Sid { get; set; }
        public bool Interlock { get; set; }
        public string InterlockDescr { get; set; }
        public int LoginMode { get; set; }
        public bool IsWebUser { get; set; }

        public ATUserSerial Clone() { return (ATUserSerial)MemberwiseClone(); }
        public override string ToString() { return DisplayName ?? AccountName; }
    }

    public class ATBranchSerial
    {
        public ATGuid ObjectGuid { get; set; }
        public string Name { get; set; }
    }

    public class ATConfigGroupSerial
    {
        public ATGuid ObjectGuid { get; set; }
        public ATGuid BranchGuid { get; set; }
        public string Name { get; set; }
        public List<string> FunctionsIndividual { get; set; } = new List<string>();
        public ATGuid GuidCollaboration { get; set; }
    }

    public interface IATUserManagerEvents
    {
        void OnUserRemoved(ATGuid a_guidUser);
        void OnUserAtlasLoginChanged(ATGuid a_guidUser, (ATUri, ATUri)? a_xmppAccountChanged, bool a_xmppDomainChanged);
        void OnXmppDomainChanged(string a_xmppDomainNew, string a_xmppDomainOld);
    }

    public interface IATUserManager
    {
        // a_events null: the events object is asked from the module by ATLoaderServices.GetObject(a_moduleId, "UserManagerEvents")
        void AddUserManagerEvents(string a_moduleId, IATUserManagerEvents a_events);
        ATUserSerial UserGet(ATGuid a_user, ATUserIncludeFlag a_include);
        ATUserSerial UserGet(ATGuid a_user, ATUserIncludeFlag a_include, bool a_throw, ATUserIncludeFlag a_exclude);
        void UserSave(ATUserSerial a_user, ATUserSaveFlag a_flags);
        string UserGetDisplayName(ATGuid a_user, ATUserIncludeFlag a_include, bool a_throw);
        ATGuid UserGetGuid(string a_account, ATUserIncludeFlag a_include, bool a_throw);
        string UserGetPassword(ATGuid a_user);
        byte[] UserGetPasswordHash(ATGuid a_user, int a_type);
        // true: converted; false: no such user; null: not a user address (left as is)
        bool? UserConvertToXmppAddress(ATUri a_uri, out ATUri a_xmpp);
    }

    public interface IATWebUserManager
    {
        bool IsWebUserCreated(ATGuid a_user);
    }

    public interface IATBranchManager
    {
        List<ATBranchSerial> BranchQueryAll(bool a_withDeleted);
        List<ATConfigGroupSerial> ConfigGroupQueryAll(ATGuid a_branch, bool a_withDeleted, bool a_withUsers, bool a_withTemplates);
        void ConfigGroupTemplateChanged(ATGuid a_template, string a_category);
    }

    public interface IATNetAuthentication
    {
        ATGuid GetUserID(string a_account, ATUserIncludeFlag a_include);
    }

    // A user's constant XMPP address: "<user guid>@<XmppDomain>".
    public static class ATUserCltServices
    {
        public static string XmppDomain = "xphone.local";

        public static string GetXPhoneUserConstXmpp(ATGuid a_user) { return a_user.Guid.ToString("D") + "@" + XmppDomain; }

        public static (ATGuid User, string Domain)? TryParseXPhoneUserConstXmpp(ATUri a_uri)
        {
            string[] parts = a_uri?.Value?.Split('@');
            ATGuid user;
            if (parts == null || parts.Length != 2 || !ATGuid.TryParse(parts[0], out user))
                return null;
            return (user, parts[1]);
        }
    }

    // The host's user manager: users and passwords in memory, loaded from section "users" of the data file:
    // [{ "guid", "account", "displayName", "password", "sid", "loginMode": "UseLinePassword, MXP_Authentication", "interlock", "web" }];
    // branches and their config groups from section "branches":
    // [{ "guid", "name", "configGroups": [{ "guid", "name", "functions": ["Collaboration"], "collaborationTemplate": "<guid>" }] }]
    public class ATUserManager : IATUserManager, IATWebUserManager, IATBranchManager, IATNetAuthentication, Language.IATUserLanguageManager
    {
        public static readonly ATUserManager Instance = new ATUserManager();

        private readonly Dictionary<ATGuid, ATUserSerial> m_users = new Dictionary<ATGuid, ATUserSerial>();
        private readonly Dictionary<ATGuid, string> m_passwords = new Dictionary<ATGuid, string>();
        private readonly Dictionary<string, IATUserManagerEvents> m_events = new Dictionary<string, IATUserManagerEvents>();
        private readonly List<ATBranchSerial> m_branches = new List<ATBranchSerial>();
        private readonly List<ATConfigGroupSerial> m_configGroups = new List<ATConfigGroupSerial>();

        public event Action<ATGuid, string> OnConfigGroupTemplateChanged;

        // Loads sections "users", "branches" and "rights" of the data file into Instance and ATAuthorisationServices.
        public static void Load(string a_path)
        {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(a_path)))
            {
                JsonElement section;
                if (doc.RootElement.TryGetProperty("users", out section))
                    foreach (JsonElement u in section.EnumerateArray())
                    {
                        var user = new ATUserSerial
                        {
                            ObjectGuid = new ATGuid(Str(u, "guid")),
                            AccountName = Str(u, "account"),
                            DisplayName = Str(u, "displayName"),
                            Sid = Str(u, "sid"),
                            LoginMode = (int)Enum.Parse<enumLoginMode>(Str(u, "loginMode") ?? "None"),
                            Interlock = Bool(u, "interlock"),
                            IsWebUser = Bool(u, "web")
                        };
                        Instance.AddUser(user, Str(u, "password"));
                    }
                if (doc.RootElement.TryGetProperty("branches", out section))
                    foreach (JsonElement b in section.EnumerateArray())
                    {
                        var branch = new ATBranchSerial { ObjectGuid = new ATGuid(Str(b, "guid")), Name = Str(b, "name") };
                        lock (Instance.m_branches)
                        {
                            Instance.m_branches.Add(branch);
                            foreach (JsonElement g in b.GetProperty("configGroups").EnumerateArray())
                            {
                                string tpl = Str(g, "collaborationTemplate");
                                Instance.m_configGroups.Add(new ATConfigGroupSerial
                                {
                                    ObjectGuid = new ATGuid(Str(g, "guid")),
                                    BranchGuid = branch.ObjectGuid,
                                    Name = Str(g, "name"),
                                    FunctionsIndividual = g.GetProperty("functions").EnumerateArray().Select(x => x.GetString()).ToList(),
                                    GuidCollaboration = tpl == null ? ATGuid.Empty : new ATGuid(tpl)
                                });
                            }
                        }
                    }
                if (doc.RootElement.TryGetProperty("rights", out section))
                    foreach (JsonElement r in section.EnumerateArray())
                    {
                        string obj = Str(r, "object");
                        ATAuthorisationServices.SetRights(new ATGuid(Str(r, "user")), obj == null ? ATGuid.Empty : new ATGuid(obj),
                            r.GetProperty("rights").EnumerateArray().Select(x => x.GetString()).ToArray());
                    }
            }
        }

        private static string Str(JsonElement a_obj, string a_name)
        {
            JsonElement v;
            return a_obj.TryGetProperty(a_name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }

        private static bool Bool(JsonElement a_obj, string a_name)
        {
            JsonElement v;
            return a_obj.TryGetProperty(a_name, out v) && v.ValueKind == JsonValueKind.True;
        }

        #region store (host and tests)

        // adds or replaces a user (no events)
        public void AddUser(ATUserSerial a_user, string a_password)
        {
            lock (m_users)
            {
                m_users[a_user.ObjectGuid] = a_user.Clone();
                m_passwords[a_user.ObjectGuid] = a_password;
            }
        }

        public void RemoveUser(ATGuid a_user)
        {
            bool removed;
            lock (m_users)
            {
                removed = m_users.Remove(a_user);
                m_passwords.Remove(a_user);
            }
            if (removed)
                RaiseEvents(e => e.OnUserRemoved(a_user));
        }

        public ATUserSerial Find(ATGuid a_user)
        {
            lock (m_users)
            {
                ATUserSerial user;
                return m_users.TryGetValue(a_user, out user) ? user.Clone() : null;
            }
        }

        public ATUserSerial FindByAccount(string a_accountOrSid)
        {
            lock (m_users)
                return m_users.Values.FirstOrDefault(u => string.Equals(u.AccountName, a_accountOrSid, StringComparison.OrdinalIgnoreCase)
                    || (u.Sid != null && u.Sid == a_accountOrSid))?.Clone();
        }

        private void RaiseEvents(Action<IATUserManagerEvents> a_action)
        {
            List<KeyValuePair<string, IATUserManagerEvents>> list;
            lock (m_events)
                list = m_events.ToList();
            foreach (var kv in list)
            {
                try
                {
                    IATUserManagerEvents events = kv.Value ?? ATLoaderServices.GetObject(kv.Key, "UserManagerEvents") as IATUserManagerEvents;
                    if (events != null)
                        a_action(events);
                }
                catch
                {
                }
            }
        }

        #endregion

        #region IATUserManager

        public void AddUserManagerEvents(string a_moduleId, IATUserManagerEvents a_events)
        {
            lock (m_events)
                m_events[a_moduleId] = a_events;
        }

        public ATUserSerial UserGet(ATGuid a_user, ATUserIncludeFlag a_include)
        {
            return UserGet(a_user, a_include, true, ATUserIncludeFlag.None);
        }

        public ATUserSerial UserGet(ATGuid a_user, ATUserIncludeFlag a_include, bool a_throw, ATUserIncludeFlag a_exclude)
        {
            ATUserSerial user = Find(a_user);
            if (user == null && a_throw)
                throw new ArgumentException("unknown user " + a_user);
            return user;
        }

        public void UserSave(ATUserSerial a_user, ATUserSaveFlag a_flags)
        {
            lock (m_users)
                m_users[a_user.ObjectGuid] = a_user.Clone();
            RaiseEvents(e => e.OnUserAtlasLoginChanged(a_user.ObjectGuid, null, false));
        }

        public string UserGetDisplayName(ATGuid a_user, ATUserIncludeFlag a_include, bool a_throw)
        {
            return UserGet(a_user, a_include, a_throw, ATUserIncludeFlag.None)?.ToString();
        }

        public ATGuid UserGetGuid(string a_account, ATUserIncludeFlag a_include, bool a_throw)
        {
            ATUserSerial user = FindByAccount(a_account);
            if (user == null && a_throw)
                throw new ArgumentException("unknown account " + a_account);
            return user?.ObjectGuid ?? ATGuid.Empty;
        }

        public string UserGetPassword(ATGuid a_user)
        {
            lock (m_users)
            {
                string pwd;
                return m_passwords.TryGetValue(a_user, out pwd) ? pwd : null;
            }
        }

        // type 0: MD5 of the UTF-8 password, 1: MD5 of the UTF-16 password; other types: null
        public byte[] UserGetPasswordHash(ATGuid a_user, int a_type)
        {
            if (Find(a_user) == null || a_type < 0 || a_type > 1)
                return null;
            string pwd = UserGetPassword(a_user) ?? "";
            return MD5.HashData((a_type == 0 ? Encoding.UTF8 : Encoding.Unicode).GetBytes(pwd));
        }

        public bool? UserConvertToXmppAddress(ATUri a_uri, out ATUri a_xmpp)
        {
            a_xmpp = null;
            if (a_uri == null || a_uri.Value == null)
                return false;
            string value = a_uri.Value;
            ATGuid user;
            var xmpp = ATUserCltServices.TryParseXPhoneUserConstXmpp(a_uri);
            if (xmpp != null)
                user = xmpp.Value.User;
            else if (!ATGuid.TryParse(value.Substring(value.LastIndexOf(':') + 1), out user))
                return null;
            if (Find(user) == null)
                return false;
            a_xmpp = new ATUri(ATUserCltServices.GetXPhoneUserConstXmpp(user), ATUri.UriKind.User);
            return true;
        }

        #endregion

        public bool IsWebUserCreated(ATGuid a_user)
        {
            return Find(a_user)?.IsWebUser ?? false;
        }

        public ATGuid GetUserID(string a_account, ATUserIncludeFlag a_include)
        {
            return FindByAccount(a_account)?.ObjectGuid ?? ATGuid.Empty;
        }

        #region IATBranchManager

        public List<ATBranchSerial> BranchQueryAll(bool a_withDeleted)
        {
            lock (m_branches)
                return m_branches.ToList();
        }

        public List<ATConfigGroupSerial> ConfigGroupQueryAll(ATGuid a_branch, bool a_withDeleted, bool a_withUsers, bool a_withTemplates)
        {
            lock (m_branches)
                return m_configGroups.Where(g => g.BranchGuid == a_branch).ToList();
        }

        public void ConfigGroupTemplateChanged(ATGuid a_template, string a_category)
        {
            OnConfigGroupTemplateChanged?.Invoke(a_template, a_category);
        }

        #endregion
    }
}

namespace CALBEREL.Atlas.User.Language
{
    public interface IATUserLanguageManager
    {
    }
}

namespace CALBEREL.Atlas.UserService.Search
{
    // the user search contract (reached through ATContractWrapper; no member is called)
    public interface IUSMUserSearchService
    {
    }
}
