// Stand-in for the Atlas host's core collections (CALBEREL.Atlas): guid/string lists and maps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace CALBEREL.Atlas
{
    public class ATGuidCollection : List<ATGuid>
    {
        public ATGuidCollection()
        {
        }

        public ATGuidCollection(IEnumerable<ATGuid> a_items) : base(a_items)
        {
        }

        public object SyncRoot
        {
            get { return ((ICollection)this).SyncRoot; }
        }

        public ATGuidCollection Clone()
        {
            return new ATGuidCollection(this);
        }

        public override bool Equals(object a_obj)
        {
            ATGuidCollection other = a_obj as ATGuidCollection;
            return other != null && other.Count == Count && this.SequenceEqual(other);
        }

        public override int GetHashCode()
        {
            return Count;
        }
    }

    // Map guid -> object with Hashtable semantics (missing key reads null); every call locks SyncRoot.
    public class ATMapGuidToObject : IEnumerable
    {
        private readonly Dictionary<ATGuid, object> m_map = new Dictionary<ATGuid, object>();
        private readonly object m_sync = new object();

        public object SyncRoot
        {
            get { return m_sync; }
        }

        public object this[ATGuid a_key]
        {
            get
            {
                lock (m_sync)
                {
                    object value;
                    return m_map.TryGetValue(a_key, out value) ? value : null;
                }
            }
            set
            {
                lock (m_sync)
                {
                    m_map[a_key] = value;
                }
            }
        }

        public int Count
        {
            get { lock (m_sync) return m_map.Count; }
        }

        public ICollection Keys
        {
            get { lock (m_sync) return m_map.Keys.ToArray(); }
        }

        public ICollection Values
        {
            get { lock (m_sync) return m_map.Values.ToArray(); }
        }

        public ArrayList ValuesDeepCopy
        {
            get { lock (m_sync) return new ArrayList(m_map.Values); }
        }

        public void Add(ATGuid a_key, object a_value)
        {
            lock (m_sync)
            {
                m_map.Add(a_key, a_value);
            }
        }

        public void Remove(ATGuid a_key)
        {
            lock (m_sync)
            {
                m_map.Remove(a_key);
            }
        }

        public bool Contains(ATGuid a_key)
        {
            lock (m_sync) return m_map.ContainsKey(a_key);
        }

        public void Clear()
        {
            lock (m_sync)
            {
                m_map.Clear();
            }
        }

        public ATMapGuidToObject Clone()
        {
            ATMapGuidToObject copy = new ATMapGuidToObject();
            lock (m_sync)
            {
                foreach (KeyValuePair<ATGuid, object> entry in m_map)
                    copy.m_map.Add(entry.Key, entry.Value);
            }
            return copy;
        }

        // Enumerates a snapshot as DictionaryEntry (Key = ATGuid).
        public IDictionaryEnumerator GetMapEnumerator()
        {
            Hashtable snapshot = new Hashtable();
            lock (m_sync)
            {
                foreach (KeyValuePair<ATGuid, object> entry in m_map)
                    snapshot.Add(entry.Key, entry.Value);
            }
            return snapshot.GetEnumerator();
        }

        // Enumerates a snapshot of the values (the module's foreach loops take the objects).
        public IEnumerator GetEnumerator()
        {
            return ValuesDeepCopy.GetEnumerator();
        }
    }

    public class ATStringCollection : StringCollection
    {
    }

    // String list searched by exact, case-insensitive key.
    public class ATSearchListString : List<string>
    {
        public new bool Contains(string a_key)
        {
            return Exists(s => string.Equals(s, a_key, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class ATArrayList : ArrayList
    {
    }

    // Case-insensitive string map; a missing key reads null.
    public class ATStringDictionary : Dictionary<string, string>
    {
        public ATStringDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public new string this[string a_key]
        {
            get
            {
                string value;
                return a_key != null && TryGetValue(a_key, out value) ? value : null;
            }
            set { base[a_key] = value; }
        }

        public ATStringDictionary Clone()
        {
            ATStringDictionary copy = new ATStringDictionary();
            foreach (KeyValuePair<string, string> entry in this)
                copy.Add(entry.Key, entry.Value);
            return copy;
        }

        public IDictionaryEnumerator GetMapEnumerator()
        {
            return ((IDictionary)this).GetEnumerator();
        }

        // Same keys with the same values; a_ignoreEmpty treats null/empty values as absent keys.
        public bool VarConfigEquals(ATStringDictionary a_other, bool a_ignoreEmpty)
        {
            if (a_other == null)
                return false;
            return Covers(this, a_other, a_ignoreEmpty) && Covers(a_other, this, a_ignoreEmpty);
        }

        private static bool Covers(ATStringDictionary a_from, ATStringDictionary a_to, bool a_ignoreEmpty)
        {
            foreach (KeyValuePair<string, string> entry in a_from)
            {
                if (a_ignoreEmpty && string.IsNullOrEmpty(entry.Value))
                {
                    if (!string.IsNullOrEmpty(a_to[entry.Key]))
                        return false;
                }
                else if (!a_to.ContainsKey(entry.Key) || a_to[entry.Key] != entry.Value)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public static class ATEnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> a_items, Action<T> a_action)
        {
            foreach (T item in a_items)
                a_action(item);
        }
    }
}
