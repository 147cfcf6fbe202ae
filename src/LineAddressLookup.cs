/*
 * Indexes virtual lines and PBX lines by line-address hash: each hash maps to entries that pair a
 * virtual line proxy with a PBX line guid. Every read and write locks the dictionary. Add moves an
 * entry from its old hash to the new one without duplicates, and Remove deletes entries by virtual
 * line. The Find methods filter the entries by virtual line type bits and, optionally, by user
 * main line, and return distinct guids.
 */
using CALBEREL.Atlas.Telephony.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// Finds the virtual lines and PBX lines of the module by the hash of their line address.
    /// </summary>
    internal class LineAddressLookup
    {
        #region Variables
        private class Entry
        {
            public VirtualLineProxy VirtualLine;
            public ATGuid Line;
        }

        /// <summary>
        /// No empty list is kept: Remove deletes a hash once its list is empty, and Add creates a
        /// list only to fill it.
        /// </summary>
        private readonly Dictionary<string, List<Entry>> m_entries = new Dictionary<string, List<Entry>>();
        #endregion

        #region Update
        public void Clear()
        {
            lock (m_entries)
                m_entries.Clear();
        }

        /// <summary>
        /// If an address changes, Add(h2, vl, line, h1) removes the pair under h1 and adds it under
        /// h2. A null or empty new hash only removes.
        /// </summary>
        public void Add(string a_hash, VirtualLineProxy a_virtualLine, ATTPBXLineObjectSerial a_line, string a_oldHash)
        {
            lock (m_entries)
            {
                // Remove takes the same lock again; this works because Monitor locks are
                // reentrant.
                if (a_oldHash != null)
                    Remove(a_oldHash, a_virtualLine.Guid, a_line.Guid);
                if (string.IsNullOrEmpty(a_hash))
                    return;

                if (!m_entries.TryGetValue(a_hash, out var list))
                    m_entries[a_hash] = list = new List<Entry>();
                // The same virtual line and PBX line pair is stored at most once per hash.
                if (!list.Any(x => x.VirtualLine.Guid == a_virtualLine.Guid && x.Line == a_line.Guid))
                    list.Add(new Entry { VirtualLine = a_virtualLine, Line = a_line.Guid });
            }
        }

        /// <summary>
        /// Removes the entries of a virtual line: under one hash, or under all when a_hash is null;
        /// of one PBX line, or of all when a_line is empty.
        /// </summary>
        public void Remove(string a_hash, ATGuid a_virtualLine, ATGuid a_line)
        {
            lock (m_entries)
            {
                // The keys are copied first because Remove changes the dictionary while it is
                // being enumerated.
                foreach (var hash in a_hash == null ? m_entries.Keys.ToList() : new List<string> { a_hash })
                {
                    if (!m_entries.TryGetValue(hash, out var list))
                        continue;
                    list.RemoveAll(x => x.VirtualLine.Guid == a_virtualLine && (a_line.IsEmptyGuid || x.Line == a_line));
                    if (list.Count == 0)
                        m_entries.Remove(hash);
                }
            }
        }
        #endregion

        #region Find
        private List<Entry> Find(IEnumerable<string> a_hashes, enumVirtualLineType a_type, enumVirtualLineFlags a_flags)
        {
            lock (m_entries)
            {
                // Null or unknown hashes are skipped, and a type of 0 accepts every type. With the
                // user-main-line flag, UserDataService is asked once per entry while the lock is
                // held.
                return a_hashes.Where(h => h != null && m_entries.ContainsKey(h))
                    .SelectMany(h => m_entries[h])
                    .Where(x => a_type == 0 || (x.VirtualLine.VirtualLineType & a_type) != 0)
                    .Where(x => (a_flags & enumVirtualLineFlags.VirtualLine_UserMainLine) == 0
                        || UserDataService.Instance.IsUserMainLine(x.VirtualLine.ParentGuid, x.VirtualLine.Guid))
                    .ToList();
            }
        }

        public ATGuidCollection FindVirtualLines(string a_hash, enumVirtualLineType a_type = 0, enumVirtualLineFlags a_flags = 0)
        {
            var result = new ATGuidCollection();
            foreach (var guid in Find(new[] { a_hash }, a_type, a_flags).Select(x => x.VirtualLine.Guid).Distinct())
                result.Add(guid);
            return result;
        }

        public ATGuidCollection FindPBXLines(string a_hash, enumVirtualLineType a_type, enumVirtualLineFlags a_flags)
        {
            var result = new ATGuidCollection();
            foreach (var guid in FindPBXLinesEx(a_hash, a_type, a_flags))
                result.Add(guid);
            return result;
        }

        public List<Tuple<ATGuid, ATGuid, ATGuid>> FindVirtualLinesEx(string a_hash, enumVirtualLineType a_type, enumVirtualLineFlags a_flags)
        {
            return FindVirtualLinesEx(new[] { a_hash }, a_type, a_flags);
        }

        /// <returns>(virtual line, PBX line, parent of the virtual line)</returns>
        public List<Tuple<ATGuid, ATGuid, ATGuid>> FindVirtualLinesEx(IEnumerable<string> a_hashes, enumVirtualLineType a_type, enumVirtualLineFlags a_flags)
        {
            // Tuples compare by value, so Distinct drops repeated triples found under several
            // hashes.
            return Find(a_hashes, a_type, a_flags).Select(x => Tuple.Create(x.VirtualLine.Guid, x.Line, x.VirtualLine.ParentGuid)).Distinct().ToList();
        }

        public List<ATGuid> FindPBXLinesEx(string a_hash, enumVirtualLineType a_type, enumVirtualLineFlags a_flags = 0)
        {
            return FindPBXLinesEx(new[] { a_hash }, a_type, a_flags);
        }

        public List<ATGuid> FindPBXLinesEx(IEnumerable<string> a_hashes, enumVirtualLineType a_type, enumVirtualLineFlags a_flags = 0)
        {
            return Find(a_hashes, a_type, a_flags).Select(x => x.Line).Distinct().ToList();
        }

        // the parent users of the lines with that address, lines of type a_excludeType left out (name search: not call bridges)
        public IList<ATGuid> FindVirtualLineParentUsers(string a_hash, enumVirtualLineType a_excludeType, enumVirtualLineFlags a_flags)
        {
            // Type 0 is passed so that only the exclusion mask filters the types. Only virtual
            // lines whose ParentUser is set contribute their parent guid.
            return Find(new[] { a_hash }, 0, a_flags).Where(x => x.VirtualLine.ParentUser && (x.VirtualLine.VirtualLineType & a_excludeType) == 0)
                .Select(x => x.VirtualLine.ParentGuid).Distinct().ToList();
        }
        #endregion
    }
}
