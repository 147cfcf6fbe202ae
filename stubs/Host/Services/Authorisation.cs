// Stand-in for the Atlas authorisation lookup (CALBEREL.Atlas.User.AuthorisationLookup): users' rights on one secured object, grouped in shared snapshots.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CALBEREL.Atlas.Security;

namespace CALBEREL.Atlas.User.AuthorisationLookup
{
    // The rights granted to a group of users; a_rights null grants every right.
    public class ATAuthorisationSnapshot
    {
        private readonly StringCollection m_rights;

        public ATAuthorisationSnapshot(StringCollection a_rights, bool a_ignoreCase)
        {
            m_rights = a_rights;
            IgnoreCase = a_ignoreCase;
        }

        public bool IgnoreCase { get; }
        public StringCollection Rights { get { return m_rights; } }

        public bool CheckAuthorisation(string a_right)
        {
            if (m_rights == null)
                return true;
            foreach (string right in m_rights)
                if (string.Equals(right, a_right, IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                    return true;
            return false;
        }
    }

    // Keeps the added users of one secured object, each mapped to the snapshot of its rights (users with equal
    // rights share one snapshot). Follows ATAuthorisationServices: when rights change, the users are moved and
    // OnAuthorisationChanged gets the moved users and their new snapshots.
    public class ATAuthorisationSingleLookup
    {
        private readonly object m_lock = new object();
        private readonly IATSecuredObject m_object;
        private StringCollection m_rights;
        private bool m_rightsInited;
        private readonly Dictionary<ATGuid, string> m_userKeys = new Dictionary<ATGuid, string>();
        private readonly Dictionary<string, ATAuthorisationSnapshot> m_snapshots = new Dictionary<string, ATAuthorisationSnapshot>();

        public ATAuthorisationSingleLookup(IATSecuredObject a_object) : this(a_object, null, null)
        {
        }

        public ATAuthorisationSingleLookup(IATSecuredObject a_object, StringCollection a_rights, string a_debugId)
        {
            m_object = a_object;
            m_rights = a_rights;
            m_rightsInited = a_rights != null;
            DebugId = a_debugId;
            ATAuthorisationServices.Changed += OnRightsChanged;
        }

        public string DebugId { get; set; }

        protected virtual void InitRights(IATSecuredObject a_securedObject, ref StringCollection a_rights)
        {
        }

        protected virtual ATAuthorisationSnapshot CreateAuthorisationSnapshot(StringCollection a_rights)
        {
            return new ATAuthorisationSnapshot(a_rights, false);
        }

        protected virtual void OnAuthorisationChanged(ATGuidCollection a_changedUser, ArrayList a_changedSnapShot)
        {
        }

        // caller holds m_lock; returns the snapshot key of the user's current rights
        private string Assign(ATGuid a_user)
        {
            if (!m_rightsInited)
            {
                InitRights(m_object, ref m_rights);
                m_rightsInited = true;
            }
            StringCollection granted = ATAuthorisationServices.GetRights(a_user, m_object.Guid, m_rights ?? new StringCollection());
            string key = string.Join("|", granted.Cast<string>());
            if (!m_snapshots.ContainsKey(key))
                m_snapshots[key] = CreateAuthorisationSnapshot(granted);
            m_userKeys[a_user] = key;
            return key;
        }

        private void DropUnused()
        {
            foreach (string key in m_snapshots.Keys.Except(m_userKeys.Values).ToList())
                m_snapshots.Remove(key);
        }

        public void AddUser(ATGuid a_user)
        {
            lock (m_lock)
                if (!m_userKeys.ContainsKey(a_user))
                    Assign(a_user);
        }

        public void RemoveUser(ATGuid a_user)
        {
            lock (m_lock)
            {
                m_userKeys.Remove(a_user);
                DropUnused();
            }
        }

        public ATAuthorisationSnapshot GetSnapshot(ATGuid a_user)
        {
            lock (m_lock)
            {
                string key;
                return m_userKeys.TryGetValue(a_user, out key) ? m_snapshots[key] : null;
            }
        }

        public ArrayList GetAuthorisationSnapshots()
        {
            lock (m_lock)
                return new ArrayList(m_snapshots.Values);
        }

        public ATGuid[] GetUserList()
        {
            lock (m_lock)
                return m_userKeys.Keys.ToArray();
        }

        public void CleanUp()
        {
            ATAuthorisationServices.Changed -= OnRightsChanged;
            lock (m_lock)
            {
                m_userKeys.Clear();
                m_snapshots.Clear();
            }
        }

        private void OnRightsChanged(ATGuid a_user, ATGuid a_object)
        {
            if (!a_object.IsEmptyGuid && a_object != m_object.Guid)
                return;
            var users = new ATGuidCollection();
            var snapshots = new ArrayList();
            lock (m_lock)
            {
                foreach (var kv in m_userKeys.ToList())
                {
                    if (!a_user.IsEmptyGuid && kv.Key != a_user)
                        continue;
                    string key = Assign(kv.Key);
                    if (key != kv.Value)
                    {
                        users.Add(kv.Key);
                        if (!snapshots.Contains(m_snapshots[key]))
                            snapshots.Add(m_snapshots[key]);
                    }
                }
                DropUnused();
            }
            if (snapshots.Count > 0)
                OnAuthorisationChanged(users, snapshots);
        }
    }
}
