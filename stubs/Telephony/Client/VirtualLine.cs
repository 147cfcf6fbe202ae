// Stand-in for the ATT client library: a virtual line of the in-process connection and its lines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.Telephony
{
    public class ATTVirtualLine : IATTVirtualLine
    {
        private readonly ATTConnection m_connection;
        private List<ATTLine> m_lines;

        internal ATTVirtualLine(ATTConnection a_connection)
        {
            m_connection = a_connection;
        }

        internal ATTVirtualLineInfo Info { get; set; }
        internal ATTConnection Conn { get { return m_connection; } }

        public ATGuid Guid { get { return Info.Guid; } }
        public string Name { get { return Info.Name; } }
        public ATGuid Parent { get { return Info.Parent; } }
        public bool ParentUser { get { return Info.ParentUser; } }
        public bool UserMainLine { get { return Info.UserMainLine; } }
        public enumVirtualLineType Type { get { return Info.Type; } }
        public bool IsInitialized { get { return m_lines != null; } }
        public IATTConnection Connection { get { return m_connection; } }

        private List<ATTLine> Lines { get { return m_lines ?? new List<ATTLine>(); } }

        public int Count { get { return Lines.Count; } }
        public IATTLine this[int a_index] { get { return a_index < Count ? Lines[a_index] : null; } }
        // known from the query before Init
        public IATTLine PrimaryLine { get { return this[0] ?? (Info.PrimaryLine.IsEmptyGuid ? null : new ATTLine(this, new ATTLineInfo { Guid = Info.PrimaryLine })); } }

        public void Init()
        {
            Init(false, false, false, null);
        }

        public void Init(bool a_owner, bool a_primaryLineOnly, bool a_x, object a_options)
        {
            if (IsInitialized)
                return;
            var infos = m_connection.Client.InitVirtualLine(Guid, a_owner, a_primaryLineOnly, ATGuid.Empty, null);
            m_lines = infos.Select(i => i.ProviderInfo == "fs;conference" ? new ATTConferenceLineImpl(this, i) : new ATTLine(this, i)).ToList();
        }

        public void Deinit()
        {
            if (!IsInitialized)
                return;
            m_lines = null;
            m_connection.Client.DeinitVirtualLine(Guid);
        }

        internal void OnDeinit()
        {
            m_lines = null;
        }

        internal ATTLine FindLine(ATGuid a_line)
        {
            return Lines.FirstOrDefault(x => x.Guid == a_line);
        }

        public T GetAt<T>(int a_index) where T : class
        {
            return this[a_index] as T;
        }

        public IATTLine Find(ATGuid a_line)
        {
            return FindLine(a_line);
        }

        public IATTLine Find(string a_address, enumLineTypes a_types)
        {
            return Lines.FirstOrDefault(x => x.Address == a_address);
        }

        public IATTLine Find(ATTCallNumber a_number, bool a_exact, enumLineTypes a_types)
        {
            return Lines.FirstOrDefault(x => a_number.Compare(x.Address, false, null));
        }

        public bool Contains(IATTLine a_line)
        {
            return Lines.Contains(a_line as ATTLine);
        }
    }
}
