// Stand-in for the telephony config library: virtual lines (manager, per-user FMC/main-line/authentication data,
// VirtualLineObject base of the module's VirtualLineProxy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Telephony.Authentication;
using CALBEREL.Atlas.Telephony.Fmc;

namespace CALBEREL.Atlas.Telephony.Config
{
    public class VirtualLineManager
    {
        private readonly TelephonyConfigManager m_tcm;

        // per-user data (user guid -> value)
        private readonly Dictionary<ATGuid, ATGuid> m_mainLines = new Dictionary<ATGuid, ATGuid>();
        private readonly Dictionary<ATGuid, ATTFmcDeviceSelection> m_fmcDevices = new Dictionary<ATGuid, ATTFmcDeviceSelection>();
        private readonly Dictionary<ATGuid, ATTFmcDeviceList> m_fmcDeviceLists = new Dictionary<ATGuid, ATTFmcDeviceList>();
        private readonly Dictionary<ATGuid, ATTFmcSipSoftphoneData> m_fmcSoftphone = new Dictionary<ATGuid, ATTFmcSipSoftphoneData>();
        private readonly Dictionary<ATGuid, string> m_fmcForwarding = new Dictionary<ATGuid, string>();
        private readonly Dictionary<ATGuid, List<ATTAuthentication>> m_auths = new Dictionary<ATGuid, List<ATTAuthentication>>();

        public VirtualLineManager(TelephonyConfigManager a_tcm) { m_tcm = a_tcm; }

        #region virtual lines
        public ArrayList Query(ATTVirtualLineQueryParam a_param, string a_arg)
        {
            var guids = GuidArgs.Parse(a_arg);
            switch (a_param)
            {
                case ATTVirtualLineQueryParam.Active: return new ArrayList(m_tcm.Select(m_tcm.m_vlines, x => x.Enabled && !x.IsSystem));
                case ATTVirtualLineQueryParam.System: return new ArrayList(m_tcm.Select(m_tcm.m_vlines, x => x.IsSystem));
                default: return new ArrayList(m_tcm.Select(m_tcm.m_vlines, x => guids.Contains(x.Guid)));
            }
        }

        public ATTVirtualLineObjectSerial ACSys_Get(ATGuid a_guid) { return m_tcm.Get(m_tcm.m_vlines, a_guid); }
        public ATTVirtualLineObjectSerial ACSys_GetSystem() { return m_tcm.Select(m_tcm.m_vlines, x => x.IsSystem).FirstOrDefault(); }

        public bool ACSys_IsSystem(ATGuid a_guid)
        {
            var v = ACSys_Get(a_guid);
            return v != null && v.IsSystem;
        }

        public bool ACSys_IsValid(ATGuid a_guid) { return ACSys_Get(a_guid) != null; }

        public List<ATGuid> ACSys_FindLinesByParent(ATGuid a_parent, bool recursive = false, bool orderByChildIndex = false)
        {
            var found = new List<ATTVirtualLineObjectSerial>();
            var parents = new Queue<ATGuid>(new[] { a_parent });
            while (parents.Count > 0)
            {
                var p = parents.Dequeue();
                foreach (var v in m_tcm.Select(m_tcm.m_vlines, x => x.ParentGuid == p && x.Guid != a_parent))
                {
                    if (found.Any(x => x.Guid == v.Guid)) continue;
                    found.Add(v);
                    if (recursive) parents.Enqueue(v.Guid);
                }
            }
            return (orderByChildIndex ? found.OrderBy(x => x.ChildIndex) : (IEnumerable<ATTVirtualLineObjectSerial>)found).Select(x => x.Guid).ToList();
        }

        public List<ATGuid> ACSys_FindLinesByPrimaryLine(ATGuid a_line)
        {
            return m_tcm.Select(m_tcm.m_vlines, x => x.PrimaryLine == a_line || x.PrimaryLineActive == a_line).Select(x => x.Guid).ToList();
        }

        // the user's main line: the one set, else (a_autoDefault or none set) the first line by child index
        public ATGuid ACSys_GetUserMainLine(ATGuid a_user, bool a_autoDefault)
        {
            lock (m_mainLines)
            {
                ATGuid g;
                if (m_mainLines.TryGetValue(a_user, out g) && ACSys_IsValid(g)) return g;
            }
            return ACSys_FindLinesByParent(a_user, false, true).FirstOrDefault();
        }

        // first line of the user whose type value is a_type (any when < 0)
        public ATGuid ACSys_FindMainLine(ATGuid a_user, int a_type)
        {
            foreach (var g in ACSys_FindLinesByParent(a_user, false, true))
            {
                var v = ACSys_Get(g);
                if (v != null && (a_type < 0 || (int)v.VirtualLineType == a_type)) return g;
            }
            return ATGuid.Empty;
        }

        public ATGuid SetUserMainLine(ATGuid a_user, ATGuid a_vl)
        {
            lock (m_mainLines) m_mainLines[a_user] = a_vl;
            RaiseUser(a_user, ATTConfigObjectChange.USS_MAIN_LINE);
            return ACSys_GetUserMainLine(a_user, false);
        }

        public void ACSys_ModifyWithoutEvents(ref ATTVirtualLineObjectSerial a_vl, bool a_b) { m_tcm.Store(m_tcm.m_vlines, ATTConfigObject.VIRTUAL_LINE, ref a_vl, false, true); }
        public void Create(ref ATTVirtualLineObjectSerial a_vl) { m_tcm.Store(m_tcm.m_vlines, ATTConfigObject.VIRTUAL_LINE, ref a_vl, true); }
        public void Modify(ref ATTVirtualLineObjectSerial a_vl) { m_tcm.Store(m_tcm.m_vlines, ATTConfigObject.VIRTUAL_LINE, ref a_vl, false); }
        public bool Delete(ATGuid a_guid) { return m_tcm.Remove(m_tcm.m_vlines, ATTConfigObject.VIRTUAL_LINE, a_guid); }

        public ATTUserLineTypes GetLineType(ATGuid a_vl)
        {
            var v = ACSys_Get(a_vl);
            if (v == null) return ATTUserLineTypes.None_;
            if ((v.VirtualLineFlags & ATTVirtualLineFlags.VirtualLine_ConferenceLine) != 0) return ATTUserLineTypes.Conference;
            if (ATTSrvRoot.IsUserGuid(v.ParentGuid)) return ATTUserLineTypes.User;
            return m_tcm.PBXLineManager.GetLineType(v.PrimaryLine);
        }

        public ATGuid GetParent(ATGuid a_vl)
        {
            var v = ACSys_Get(a_vl);
            return v != null ? v.ParentGuid : ATGuid.Empty;
        }

        // name = the primary line's name (or address)
        public void FormatName(ref ATTVirtualLineObjectSerial a_vl)
        {
            var l = m_tcm.PBXLineManager.ACSys_Get(a_vl.PrimaryLine);
            if (l != null) a_vl.Name = string.IsNullOrEmpty(l.Name) ? l.LineAddress : l.Name;
        }
        #endregion

        #region per-user FMC data (USER events with USS_* changes)
        private void RaiseUser(ATGuid a_user, ATTConfigObjectChange a_change)
        {
            m_tcm.RaiseEvent(ATTConfigObject.USER, a_user, ATTConfigChangeReason.CHANGED, a_change, null);
        }

        private static T GetOf<T>(Dictionary<ATGuid, T> a_map, ATGuid a_user) where T : class
        {
            lock (a_map)
            {
                T v;
                return a_map.TryGetValue(a_user, out v) ? v : null;
            }
        }

        private void SetOf<T>(Dictionary<ATGuid, T> a_map, ATGuid a_user, T a_value, ATTConfigObjectChange a_change)
        {
            lock (a_map) a_map[a_user] = a_value;
            RaiseUser(a_user, a_change);
        }

        public ATTFmcDeviceSelection GetFmcDevice(ATGuid a_user, ATClientVersionInfo? a_version = null)
        {
            return GetOf(m_fmcDevices, a_user) ?? new ATTFmcDeviceSelection(ATTFmcDeviceTypes.None, null, ATTFmcDeviceTypes.None);
        }

        public void SetFmcDevice(ATGuid a_user, ATTFmcDeviceSelection a_device)
        {
            SetOf(m_fmcDevices, a_user, a_device, ATTConfigObjectChange.USS_FMC_DEVICE);
        }

        public void SetFmcDevice(ATGuid a_user, ATTFmcDeviceTypes a_type, bool? a_followMe = null)
        {
            var current = GetFmcDevice(a_user);
            SetFmcDevice(a_user, new ATTFmcDeviceSelection(a_type, a_followMe ?? current.FollowMe, current.RingingTypes));
        }

        public Tuple<ATTFmcDeviceSelection, ATGuid?> SetFmcDevice(ATGuid a_user, ATTFmcDeviceSelection a_device, ATGuid? a_mainLine, ATClientVersionInfo? a_version)
        {
            SetFmcDevice(a_user, a_device);
            if (a_mainLine.HasValue) SetUserMainLine(a_user, a_mainLine.Value);
            return Tuple.Create(GetFmcDevice(a_user), a_mainLine);
        }

        public ATTFmcDeviceList GetFmcDeviceList(ATGuid a_user, bool a_b = false, ATClientVersionInfo? a_version = null)
        {
            return GetOf(m_fmcDeviceLists, a_user) ?? new ATTFmcDeviceList();
        }

        public void SetFmcDeviceList(ATGuid a_user, ATTFmcDeviceList a_list, ATClientVersionInfo? a_version)
        {
            SetOf(m_fmcDeviceLists, a_user, a_list, ATTConfigObjectChange.USS_FMC_DEVICE_LIST);
        }

        public ATTFmcSipSoftphoneData GetFmcSipSoftphoneData(ATGuid a_user) { return GetOf(m_fmcSoftphone, a_user) ?? new ATTFmcSipSoftphoneData(); }
        public void SetFmcSipSoftphoneData(ATGuid a_user, ATTFmcSipSoftphoneData a_data) { SetOf(m_fmcSoftphone, a_user, a_data, ATTConfigObjectChange.USS_FMC_SIP_SOFTPHONE_DATA); }

        public string GetFmcForwarding(ATGuid a_user) { return GetOf(m_fmcForwarding, a_user) ?? string.Empty; }

        public bool SetFmcForwarding(ATGuid a_user, string a_data)
        {
            SetOf(m_fmcForwarding, a_user, a_data, ATTConfigObjectChange.USS_FMC_ACTIVE);
            return true;
        }
        #endregion

        #region authentications (per user and provider)
        public ATTAuthentication[] GetAuthentications(ATGuid a_user)
        {
            lock (m_auths)
            {
                List<ATTAuthentication> l;
                return m_auths.TryGetValue(a_user, out l) ? l.ToArray() : new ATTAuthentication[0];
            }
        }

        // a_onChanged sees the result before the change event is raised
        private (bool, ATTAuthentication) Upsert(ATGuid a_user, string a_account, string a_provider, string a_password, ATTAuthenticationStatus? a_status, Action<(bool, ATTAuthentication)> a_onChanged = null)
        {
            bool changed;
            ATTAuthentication a;
            lock (m_auths)
            {
                List<ATTAuthentication> l;
                if (!m_auths.TryGetValue(a_user, out l)) m_auths[a_user] = l = new List<ATTAuthentication>();
                a = l.FirstOrDefault(x => string.Equals(x.Account, a_account, StringComparison.OrdinalIgnoreCase) && (a_provider == null || x.ProviderInfo == a_provider));
                changed = a == null;
                if (a == null) l.Add(a = new ATTAuthentication { Account = a_account, ProviderInfo = a_provider ?? ATTPBXType.DLAN.ToAuthenticationProviderInfo(), Status = ATTAuthenticationStatus.Unknown });
                if (a_password != null && a.Password != a_password) { a.Password = a_password; changed = true; }
                if (a_status.HasValue && a.Status != a_status.Value) { a.Status = a_status.Value; changed = true; }
            }
            a_onChanged?.Invoke((changed, a));
            if (changed) RaiseUser(a_user, ATTConfigObjectChange.USS_AUTHENTICATIONS);
            return (changed, a);
        }

        public (bool, ATTAuthentication)? AddOrUpdateAuthentication(ATGuid a_user, string a_account, string a_provider, ATTAuthenticationStatus? a_status, int a_x)
        {
            return Upsert(a_user, a_account, a_provider, null, a_status);
        }

        public (bool, ATTAuthentication)? UpdateAuthentication(ATGuid a_user, string a_account, string a_password, ATTAuthenticationStatus? a_status, Action<(bool, ATTAuthentication)> a_onChanged)
        {
            if (CALBEREL.Atlas.User.ATUserManager.Instance.Find(a_user) == null) throw new ArgumentException("user not found: " + a_user);
            return Upsert(a_user, a_account, null, a_password, a_status, a_onChanged);
        }

        public void DeleteAuthentication(ATGuid a_user, string a_account, string[] a_providers)
        {
            int n;
            lock (m_auths)
            {
                List<ATTAuthentication> l;
                if (!m_auths.TryGetValue(a_user, out l)) return;
                n = l.RemoveAll(x => string.Equals(x.Account, a_account, StringComparison.OrdinalIgnoreCase) && (a_providers == null || a_providers.Contains(x.ProviderInfo)));
            }
            if (n > 0) RaiseUser(a_user, ATTConfigObjectChange.USS_AUTHENTICATIONS);
        }
        #endregion
    }

    // a virtual line as the module holds it: its config values (read from the store) and access checks
    public abstract class VirtualLineObject : CALBEREL.Atlas.Directory.ATDirectoryClassSecured, IntVirtualLineObject
    {
        public ATGuid ObjectGuid { get { return Guid; } }
        public string Name { get; set; }
        public enumVirtualLineType VirtualLineType { get; set; }
        public ATTVirtualLineFlags VirtualLineFlags { get; set; }
        public ATTVirtualLineOwnerOpenMode OwnerOpenMode { get; set; }
        public ATGuid ParentGuid { get; set; }
        public override ATGuid Owner { get { return ParentGuid; } set { ParentGuid = value; } }
        public ATGuid PrimaryLine { get; set; }
        public ATGuid PrimaryLineActive { get; set; }
        public bool PublicLine { get; set; }
        public int ChildIndex { get; set; }
        public bool Enabled { get; set; }
        public bool IsSystem { get; set; }
        public ATStringDictionary VarConfig { get; set; } = new ATStringDictionary();

        // loads the values of the virtual line from the config store; throws if it is unknown
        public void Read(ATGuid a_guid)
        {
            var v = TelephonyConfigManager.Instance.VirtualLineManager.ACSys_Get(a_guid);
            if (v == null) throw new ArgumentException("virtual line not found: " + a_guid);
            Guid = v.Guid; Name = v.Name; VirtualLineType = v.VirtualLineType; VirtualLineFlags = v.VirtualLineFlags;
            OwnerOpenMode = v.OwnerOpenMode; ParentGuid = v.ParentGuid; PrimaryLine = v.PrimaryLine;
            PrimaryLineActive = v.PrimaryLineActive.IsEmptyGuid ? v.PrimaryLine : v.PrimaryLineActive;
            PublicLine = v.PublicLine; ChildIndex = v.ChildIndex; Enabled = v.Enabled; IsSystem = v.IsSystem; VarConfig = v.VarConfig;
        }

        // a copy of the current values as a config object
        public static implicit operator ATTVirtualLineObjectSerial(VirtualLineObject a_vl)
        {
            if (a_vl == null) return null;
            return new ATTVirtualLineObjectSerial
            {
                Guid = a_vl.Guid, Name = a_vl.Name, VirtualLineType = a_vl.VirtualLineType, VirtualLineFlags = a_vl.VirtualLineFlags,
                OwnerOpenMode = a_vl.OwnerOpenMode, ParentGuid = a_vl.ParentGuid, PrimaryLine = a_vl.PrimaryLine, PrimaryLineActive = a_vl.PrimaryLineActive,
                PublicLine = a_vl.PublicLine, ChildIndex = a_vl.ChildIndex, Enabled = a_vl.Enabled, IsSystem = a_vl.IsSystem, VarConfig = a_vl.VarConfig.Clone(),
            };
        }

        // the caller owns the line: it is the line's parent user or the system
        public bool ACOwner(bool a_throw = false)
        {
            var id = ATAuthenticationServices.ClientIdentity;
            bool ok = id.IsSystem || id.UserGuid == ParentGuid || ATAuthorisationServices.CheckAccess(id.UserGuid, Guid, "Owner");
            if (!ok && a_throw) throw new ATSecurityException();
            return ok;
        }

        // the caller may monitor the line: owner, public line, or the "Monitor" right on it
        public bool ACMonitor(bool a_throw = false)
        {
            var id = ATAuthenticationServices.ClientIdentity;
            bool ok = ACOwner() || PublicLine || ATAuthorisationServices.CheckAccess(id.UserGuid, Guid, "Monitor");
            if (!ok && a_throw) throw new ATSecurityException();
            return ok;
        }

        protected virtual ArrayList FindVirtualLines(string a_hashLineAddress) { return new ArrayList(); }
        protected virtual ArrayList FindVirtualLines(ATTCallNumber a_number, bool a_retryWithInternalCnoHashCollection = false) { return new ArrayList(); }
        protected virtual bool IsSystemLineEnabled() { return IsSystem; }
    }
}
