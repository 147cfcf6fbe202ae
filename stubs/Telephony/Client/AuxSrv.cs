// Stand-in for the ATT client library's aux-server tables: keys per event id (int -> ArrayList of string) and data per event id.
using System;
using System.Collections;
using System.Linq;

namespace CALBEREL.Atlas.Telephony
{
    public class IntAuxSrvEventsKeyTable : Hashtable
    {
        public enum CmdEnum
        {
            Register,
            Unregister,
        }

        public int CountKey(int a_id)
        {
            return (this[a_id] as ArrayList)?.Count ?? 0;
        }

        public bool CmdSingle(CmdEnum a_cmd, int a_id, string a_key)
        {
            var keys = this[a_id] as ArrayList;
            if (a_cmd == CmdEnum.Register)
            {
                if (keys == null)
                    this[a_id] = keys = new ArrayList();
                if (keys.Contains(a_key))
                    return false;
                keys.Add(a_key);
                return true;
            }
            if (keys == null || !keys.Contains(a_key))
                return false;
            keys.Remove(a_key);
            if (keys.Count == 0)
                Remove(a_id);
            return true;
        }

        // applies the keys of a_keys; the keys that changed this table go to a_result
        public void CmdRange(CmdEnum a_cmd, IntAuxSrvEventsKeyTable a_keys, IntAuxSrvEventsKeyTable a_result = null)
        {
            foreach (DictionaryEntry e in new Hashtable(a_keys))
            {
                foreach (string key in new ArrayList((ArrayList)e.Value ?? new ArrayList()))
                {
                    if (CmdSingle(a_cmd, (int)e.Key, key) && a_result != null)
                        a_result.CmdSingle(CmdEnum.Register, (int)e.Key, key);
                }
            }
        }

        public void Export(CmdEnum a_cmd, out int[] a_ids, out string[] a_keys)
        {
            var ids = new ArrayList();
            var keys = new ArrayList();
            foreach (DictionaryEntry e in this)
            {
                foreach (string key in (ArrayList)e.Value)
                {
                    ids.Add(e.Key);
                    keys.Add(key);
                }
            }
            a_ids = (int[])ids.ToArray(typeof(int));
            a_keys = (string[])keys.ToArray(typeof(string));
        }

        public string Trace(int a_id)
        {
            var keys = this[a_id] as ArrayList;
            return keys == null ? $"{a_id}: -" : $"{a_id}: {string.Join(",", keys.Cast<string>())}";
        }

        public string Trace()
        {
            return string.Join("; ", Keys.Cast<int>().Select(Trace));
        }
    }

    public class IntAuxSrvEventsDataTable : Hashtable
    {
        public void Add(int a_id, ATTAuxSrvEventsData a_data)
        {
            var list = this[a_id] as ATTAuxSrvEventsDataList;
            if (list == null)
                this[a_id] = list = new ATTAuxSrvEventsDataList();
            list.RemoveAll(x => x.Key == a_data.Key);
            list.Add(a_data);
        }

        public void RemoveSingle(int a_id, ArrayList a_keys)
        {
            var list = this[a_id] as ATTAuxSrvEventsDataList;
            if (list == null)
                return;
            list.RemoveAll(x => a_keys.Contains(x.Key));
            if (list.Count == 0)
                Remove(a_id);
        }

        // data of the registered keys
        public IntAuxSrvEventsDataTable QueryData(IntAuxSrvEventsKeyTable a_keys)
        {
            var result = new IntAuxSrvEventsDataTable();
            foreach (DictionaryEntry e in this)
            {
                var keys = a_keys[e.Key] as ArrayList;
                if (keys == null)
                    continue;
                foreach (ATTAuxSrvEventsData d in (ATTAuxSrvEventsDataList)e.Value)
                {
                    if (keys.Contains(d.Key))
                        result.Add((int)e.Key, d);
                }
            }
            return result;
        }

        public void Export(out int[] a_ids, out string[] a_xmls, out enumAuxSrvFlags[] a_access, out string[] a_auxXmls)
        {
            var ids = new ArrayList();
            var xmls = new ArrayList();
            var access = new ArrayList();
            var aux = new ArrayList();
            foreach (DictionaryEntry e in this)
            {
                foreach (ATTAuxSrvEventsData d in (ATTAuxSrvEventsDataList)e.Value)
                {
                    ids.Add(e.Key);
                    xmls.Add(d.Xml);
                    access.Add(d.Flags);
                    aux.Add(d.AuxXml);
                }
            }
            a_ids = (int[])ids.ToArray(typeof(int));
            a_xmls = (string[])xmls.ToArray(typeof(string));
            a_access = (enumAuxSrvFlags[])access.ToArray(typeof(enumAuxSrvFlags));
            a_auxXmls = (string[])aux.ToArray(typeof(string));
        }

        public string Trace(int a_id)
        {
            var list = this[a_id] as ATTAuxSrvEventsDataList;
            return list == null ? $"{a_id}: -" : $"{a_id}: {string.Join(",", list.Select(x => x.Key))}";
        }

        public string Trace()
        {
            return string.Join("; ", Keys.Cast<int>().Select(Trace));
        }
    }
}
