// Stand-in for the managed PBX drivers (CALBEREL.Atlas.Telephony.PBX): the base of every PBX kind (a simulated PhoneCmd driver) and its open lines by id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALBEREL.Atlas.Telephony.PBX
{
    public class Pbx : PhoneCmdSimulator
    {
        public Pbx()
        {
            Lines = new PbxLines(this);
        }

        public PbxLines Lines { get; }

        // the driver object of a PBX kind, by the name PhoneCmdProxy passes to PBXManager.CreatePBXInstance
        public static Pbx Create(string a_name)
        {
            switch (a_name)
            {
                case "MXPPbx": return new MXP.MXPPbx();
                case "FsSipPbx": return new FsSipPbx();
                case "FsGatewayPbx": return new FsGatewayPbx();
                case "FsInternalPbx": return new FsInternalPbx();
                case "BroadsoftPbx": return new Broadsoft.BroadsoftPbx();
                default: return new Pbx();
            }
        }

        public virtual PbxLine CreateLine(int a_id)
        {
            return new PbxLine(a_id);
        }

        protected override void LineChanged(int a_lineID, bool a_open)
        {
            if (a_open)
            {
                Lines.Add(a_lineID);
            }
            else
            {
                Lines.Remove(a_lineID);
            }
        }
    }

    public class PbxLine
    {
        public PbxLine(int a_id)
        {
            ID = a_id;
        }

        public int ID { get; }
    }

    public class PbxLines : IEnumerable<PbxLine>
    {
        private readonly Pbx m_pbx;
        private readonly Dictionary<int, PbxLine> m_lines = new Dictionary<int, PbxLine>();

        public PbxLines(Pbx a_pbx)
        {
            m_pbx = a_pbx;
        }

        public PbxLine this[int a_id]
        {
            get { lock (m_lines) { return m_lines.TryGetValue(a_id, out var line) ? line : null; } }
        }

        public int Count
        {
            get { lock (m_lines) { return m_lines.Count; } }
        }

        public PbxLine Add(int a_id)
        {
            lock (m_lines)
            {
                if (!m_lines.TryGetValue(a_id, out var line))
                {
                    m_lines[a_id] = line = m_pbx.CreateLine(a_id);
                }
                return line;
            }
        }

        public bool Remove(int a_id)
        {
            lock (m_lines) { return m_lines.Remove(a_id); }
        }

        public IEnumerator<PbxLine> GetEnumerator()
        {
            lock (m_lines) { return new List<PbxLine>(m_lines.Values).GetEnumerator(); }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace CALBEREL.Atlas.Telephony.PBX.Interfaces
{
    public interface ISatelliteExchange
    {
        Task UpdateSipGatewayLogging(Guid a_satelliteGuid, int a_logLevel, string a_filePath, string a_commandArguments);
        Task SetPBXLogAutoDeleteAfterDays(Guid a_satelliteGuid, int a_deleteAfterDays);
    }
}
