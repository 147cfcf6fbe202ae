// Stand-in for the telephony config library: the config store (PBXes, PBX lines, virtual lines, dial parameters),
// loaded from the host data file, handing out copies and raising change events to registered handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace CALBEREL.Atlas.Telephony.Config
{
    public delegate void ATTConfigChangeEventHandler(ATTConfigObject a_object, ATGuid a_guid, ATTConfigChangeReason a_reason, ATTConfigObjectChange a_change, ATTConfigObjectSerial a_serial);

    public interface IntConfigManager
    {
        void RegisterEvent(ATTConfigObject a_object, ATTConfigChangeEventHandler a_handler, bool a_async = false);
        void UnregisterEvent(ATTConfigObject a_object, ATTConfigChangeEventHandler a_handler);
    }

    public class TelephonyConfigManager : IntConfigManager
    {
        public static readonly TelephonyConfigManager Instance = new TelephonyConfigManager();

        private readonly object m_lock = new object();
        private readonly List<Tuple<ATTConfigObject, ATTConfigChangeEventHandler, bool>> m_handlers = new List<Tuple<ATTConfigObject, ATTConfigChangeEventHandler, bool>>();

        // the store: objects by guid, per kind
        internal readonly Dictionary<ATGuid, ATTPBXObjectSerial> m_pbxes = new Dictionary<ATGuid, ATTPBXObjectSerial>();
        internal readonly Dictionary<ATGuid, ATTPBXLineObjectSerial> m_lines = new Dictionary<ATGuid, ATTPBXLineObjectSerial>();
        internal readonly Dictionary<ATGuid, ATTVirtualLineObjectSerial> m_vlines = new Dictionary<ATGuid, ATTVirtualLineObjectSerial>();
        internal readonly Dictionary<ATGuid, ATTDialParamObjectSerial> m_dialParams = new Dictionary<ATGuid, ATTDialParamObjectSerial>();

        public TelephonyConfigManager()
        {
            PBXManager = new PBXManager(this);
            PBXLineManager = new PBXLineManager(this);
            VirtualLineManager = new VirtualLineManager(this);
            DialParamManager = new DialParamManager(this);
            GeneralSettingsManager = new GeneralSettingsManager();
            MXPSettingsManager = new MXPSettingsManager();
        }

        public PBXManager PBXManager { get; private set; }
        public PBXLineManager PBXLineManager { get; private set; }
        public VirtualLineManager VirtualLineManager { get; private set; }
        public DialParamManager DialParamManager { get; private set; }
        public GeneralSettingsManager GeneralSettingsManager { get; private set; }
        public MXPSettingsManager MXPSettingsManager { get; private set; }

        public string DataPath { get; private set; }
        public bool IsStarted { get; private set; }

        public void Init() { }
        public void Start() { IsStarted = true; }
        public void Stop() { IsStarted = false; }

        // writes the store back to the data file it was loaded from (other sections of the file are kept)
        public void SaveAll()
        {
            if (DataPath == null) return;
            lock (m_lock)
            {
                var root = File.Exists(DataPath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(DataPath)) : new Dictionary<string, JsonElement>();
                root["pbxes"] = JsonSerializer.SerializeToElement(m_pbxes.Values.Select(ConfigData.ToJson).ToList());
                root["pbxLines"] = JsonSerializer.SerializeToElement(m_lines.Values.Select(ConfigData.ToJson).ToList());
                root["virtualLines"] = JsonSerializer.SerializeToElement(m_vlines.Values.Select(ConfigData.ToJson).ToList());
                root["dialParams"] = JsonSerializer.SerializeToElement(m_dialParams.Values.Select(ConfigData.ToJson).ToList());
                File.WriteAllText(DataPath, JsonSerializer.Serialize(root, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        public static void Load(string a_path) { Instance.LoadFile(a_path); }

        // replaces the store's content with the sections "pbxes", "pbxLines", "virtualLines", "dialParams" of the file
        public void LoadFile(string a_path)
        {
            using (var doc = JsonDocument.Parse(File.ReadAllText(a_path)))
            {
                lock (m_lock)
                {
                    DataPath = a_path;
                    m_pbxes.Clear(); m_lines.Clear(); m_vlines.Clear(); m_dialParams.Clear();
                    foreach (var e in ConfigData.Section(doc, "dialParams")) Put(m_dialParams, ConfigData.DialParam(e));
                    foreach (var e in ConfigData.Section(doc, "pbxes")) Put(m_pbxes, ConfigData.Pbx(e));
                    foreach (var e in ConfigData.Section(doc, "pbxLines")) Put(m_lines, ConfigData.PbxLine(e));
                    foreach (var e in ConfigData.Section(doc, "virtualLines")) Put(m_vlines, ConfigData.VirtualLine(e));
                }
            }
        }

        // an admin's change: a_action create|modify|delete, a_kind pbx|pbxline|virtualline|dialparam, a_data the object as
        // JSON in the data file's form (the guid for delete); raises the change events as the store does
        public void ApplyChange(string a_action, string a_kind, string a_data)
        {
            if (a_action == "delete")
            {
                var g = new ATGuid(a_data.Trim());
                if (!(a_kind == "pbx" ? PBXManager.Delete(g) : a_kind == "pbxline" ? PBXLineManager.Delete(g)
                    : a_kind == "virtualline" ? VirtualLineManager.Delete(g) : a_kind == "dialparam" && DialParamManager.Delete(g)))
                    throw new ArgumentException(a_kind + " not found: " + a_data);
                return;
            }
            bool create = a_action == "create";
            using (var doc = JsonDocument.Parse(a_data))
            {
                var e = doc.RootElement;
                switch (a_kind)
                {
                    case "pbx": var p = ConfigData.Pbx(e); if (create) PBXManager.Create(ref p); else PBXManager.Modify(ref p); break;
                    case "pbxline": var l = ConfigData.PbxLine(e); if (create) PBXLineManager.Create(ref l); else PBXLineManager.Modify(ref l); break;
                    case "virtualline": var v = ConfigData.VirtualLine(e); if (create) VirtualLineManager.Create(ref v); else VirtualLineManager.Modify(ref v); break;
                    case "dialparam": var d = ConfigData.DialParam(e); if (create) DialParamManager.Create(ref d); else DialParamManager.Modify(ref d); break;
                    default: throw new ArgumentException("unknown kind: " + a_kind);
                }
            }
        }

        private static void Put<T>(Dictionary<ATGuid, T> a_map, T a_obj) where T : ATTConfigObjectSerial { a_map[a_obj.Guid] = a_obj; }

        #region store access (copies in, copies out)
        internal T Get<T>(Dictionary<ATGuid, T> a_map, ATGuid a_guid) where T : ATTConfigObjectSerial
        {
            lock (m_lock)
            {
                T o;
                return a_map.TryGetValue(a_guid, out o) ? (T)o.Clone() : null;
            }
        }

        internal List<T> Select<T>(Dictionary<ATGuid, T> a_map, Func<T, bool> a_filter) where T : ATTConfigObjectSerial
        {
            lock (m_lock)
            {
                return a_map.Values.Where(a_filter).Select(x => (T)x.Clone()).ToList();
            }
        }

        // create (a_reason ADDED) or modify (CHANGED) an object, then raise the event unless a_noEvents
        internal void Store<T>(Dictionary<ATGuid, T> a_map, ATTConfigObject a_kind, ref T a_obj, bool a_create, bool a_noEvents = false) where T : ATTConfigObjectSerial
        {
            ATTConfigChangeReason reason;
            lock (m_lock)
            {
                if (a_create && a_obj.Guid.IsEmptyGuid) a_obj.Guid = ATGuid.NewGuid();
                if (!a_create && !a_map.ContainsKey(a_obj.Guid)) throw new ArgumentException("config object not found: " + a_obj.Guid);
                reason = a_map.ContainsKey(a_obj.Guid) ? ATTConfigChangeReason.CHANGED : ATTConfigChangeReason.ADDED;
                a_obj.ModifyTimeStamp = DateTime.UtcNow;
                a_map[a_obj.Guid] = (T)a_obj.Clone();
            }
            if (a_noEvents) return;
            RaiseEvent(a_kind, a_obj.Guid, reason, ATTConfigObjectChange.Active, (T)a_obj.Clone());
        }

        internal bool Remove<T>(Dictionary<ATGuid, T> a_map, ATTConfigObject a_kind, ATGuid a_guid) where T : ATTConfigObjectSerial
        {
            T o;
            lock (m_lock)
            {
                if (!a_map.TryGetValue(a_guid, out o)) return false;
                a_map.Remove(a_guid);
            }
            RaiseEvent(a_kind, a_guid, ATTConfigChangeReason.DELETED, ATTConfigObjectChange.None, o);
            return true;
        }
        #endregion

        #region events
        public void RegisterEvent(ATTConfigObject a_object, ATTConfigChangeEventHandler a_handler, bool a_async = false)
        {
            lock (m_handlers) m_handlers.Add(Tuple.Create(a_object, a_handler, a_async));
        }

        public void UnregisterEvent(ATTConfigObject a_object, ATTConfigChangeEventHandler a_handler)
        {
            lock (m_handlers) m_handlers.RemoveAll(x => x.Item1 == a_object && x.Item2 == a_handler);
        }

        // calls the handlers registered for the kind: synchronously, or on the thread pool if registered async
        public void RaiseEvent(ATTConfigObject a_object, ATGuid a_guid, ATTConfigChangeReason a_reason, ATTConfigObjectChange a_change, ATTConfigObjectSerial a_serial)
        {
            List<Tuple<ATTConfigObject, ATTConfigChangeEventHandler, bool>> list;
            lock (m_handlers) list = m_handlers.Where(x => x.Item1 == a_object).ToList();
            foreach (var h in list)
            {
                Action a = () =>
                {
                    try { h.Item2(a_object, a_guid, a_reason, a_change, a_serial); }
                    catch (Exception e) { Console.Error.WriteLine("TelephonyConfigManager: event handler failed: " + e.Message); }
                };
                if (h.Item3) ThreadPool.QueueUserWorkItem(_ => a());
                else a();
            }
        }
        #endregion
    }
}
