// Stand-in for the Atlas host framework (CALBEREL.Atlas): the server's guid value type.
using System;

namespace CALBEREL.Atlas
{
    [Serializable]
    public struct ATGuid : IEquatable<ATGuid>, IComparable<ATGuid>, IComparable
    {
        private readonly Guid m_guid;

        public static readonly ATGuid Empty = new ATGuid(System.Guid.Empty);

        public ATGuid(Guid a_guid) { m_guid = a_guid; }
        public ATGuid(string a_guid) { m_guid = new Guid(a_guid); }

        public Guid Guid { get { return m_guid; } }
        public bool IsEmptyGuid { get { return m_guid == Guid.Empty; } }

        public static ATGuid EmptyGuid() { return Empty; }
        public static ATGuid NewGuid() { return new ATGuid(Guid.NewGuid()); }

        public static bool TryParse(string a_value, out ATGuid a_guid)
        {
            Guid g;
            bool ok = System.Guid.TryParse(a_value, out g);
            a_guid = new ATGuid(g);
            return ok;
        }

        public static implicit operator Guid(ATGuid a_guid) { return a_guid.m_guid; }
        public static implicit operator ATGuid(Guid a_guid) { return new ATGuid(a_guid); }

        public static bool operator ==(ATGuid a, ATGuid b) { return a.m_guid == b.m_guid; }
        public static bool operator !=(ATGuid a, ATGuid b) { return a.m_guid != b.m_guid; }

        public bool Equals(ATGuid a_other) { return m_guid == a_other.m_guid; }
        public override bool Equals(object a_obj)
        {
            if (a_obj is ATGuid) return Equals((ATGuid)a_obj);
            if (a_obj is Guid) return m_guid == (Guid)a_obj;
            return false;
        }
        public override int GetHashCode() { return m_guid.GetHashCode(); }
        public int CompareTo(ATGuid a_other) { return m_guid.CompareTo(a_other.m_guid); }
        public int CompareTo(object a_obj) { return a_obj is ATGuid ? CompareTo((ATGuid)a_obj) : 1; }
        public override string ToString() { return m_guid.ToString("D"); }
        public string ToString(string a_format) { return m_guid.ToString(a_format); }
    }
}
