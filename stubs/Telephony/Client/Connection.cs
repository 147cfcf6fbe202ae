// Stand-in for the ATT client library: the in-process connection; it reaches the module through the ITelephonyClient
// of the server objects and keeps its virtual lines, lines and calls from the events the module sends to its callback.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas.Telephony.Fmc;
using CALBEREL.Atlas.Telephony.Softphone;

namespace CALBEREL.Atlas.Telephony
{
    public class ATTConnection : IATTConnection, ITelephonyClientCallback
    {
        private readonly object m_serverObjects;
        private readonly Dictionary<ATGuid, ATTVirtualLine> m_lines = new Dictionary<ATGuid, ATTVirtualLine>();
        private ITelephonyClient m_client;

        public ATTConnection(object a_serverObjects)
        {
            m_serverObjects = a_serverObjects;
        }

        public ATGuid Guid { get; private set; }
        public ATTLicense License { get; set; }
        public bool IsConnected { get { return m_client != null; } }
        public event ATTConnectEventHandler OnConnect;
        public event ATTDisconnectEventHandler OnDisconnect;

        internal ITelephonyClient Client
        {
            get { return m_client ?? throw new ATTSrvException("ATT connection not connected"); }
        }

        public void Connect(object a_options = null)
        {
            if (m_client != null)
                return;
            var client = ATObjectFactory.Instance.CreateLocalObject<ITelephonyClient, ITelephonyClientCallback>(m_serverObjects, this);
            Guid = client.Connect(License?.Key, a_options as string);
            m_client = client;
            OnConnect?.Invoke(this);
        }

        public void Disconnect(string a_reason = null)
        {
            var client = m_client;
            if (client == null)
                return;
            m_client = null;
            lock (m_lines)
                m_lines.Clear();
            try
            {
                client.Disconnect();
            }
            finally
            {
                ATObjectFactory.Instance.ReleaseLocalObject(client);
                OnDisconnect?.Invoke(this, enumServiceChangeReason.NoError);
            }
        }

        // all virtual lines the module offers this client, refreshed on each query
        private List<IATTVirtualLine> All()
        {
            var infos = Client.QueryVirtualLines();
            lock (m_lines)
            {
                var result = new List<IATTVirtualLine>();
                foreach (var info in infos)
                {
                    if (!m_lines.TryGetValue(info.Guid, out var vl))
                        m_lines[info.Guid] = vl = new ATTVirtualLine(this);
                    vl.Info = info;
                    result.Add(vl);
                }
                foreach (var g in m_lines.Keys.Where(g => !infos.Any(i => i.Guid == g)).ToList())
                    m_lines.Remove(g);
                return result;
            }
        }

        public IATTVirtualLine Find(ATGuid a_virtualLine)
        {
            lock (m_lines)
            {
                if (m_lines.TryGetValue(a_virtualLine, out var vl))
                    return vl;
            }
            return All().FirstOrDefault(x => x.Guid == a_virtualLine);
        }

        public bool Contains(IATTVirtualLine a_virtualLine)
        {
            lock (m_lines)
                return a_virtualLine != null && m_lines.ContainsValue(a_virtualLine as ATTVirtualLine);
        }

        public List<IATTVirtualLine> QueryEx(ATGuid a_user, ATTQueryFilter a_filter)
        {
            return All().Where(x => x.ParentUser && x.Parent == a_user).ToList();
        }

        public List<IATTVirtualLine> QueryEx(string a_address, ATTQueryFilter a_filter)
        {
            return All().Where(x => ((ATTVirtualLine)x).Info.Addresses.Contains(a_address)).ToList();
        }

        public List<IATTVirtualLine> QueryEx(ATTCallNumber a_number, bool a_exact, ATTQueryFilter a_filter)
        {
            return All().Where(x => ((ATTVirtualLine)x).Info.Addresses.Any(a => a_number.Compare(a, false, null))).ToList();
        }

        public ArrayList Query(string a_provider, ATGuid? a_user)
        {
            return new ArrayList(All().Where(x => (a_user == null || x.Parent == a_user.Value)
                && ((ATTVirtualLine)x).Info.Providers.Contains(a_provider)).ToList());
        }

        public ArrayList Query(bool a_users, bool a_init, enumVirtualLineType a_types)
        {
            return new ArrayList(All().Where(x => (!a_users || x.ParentUser) && (a_types == 0 || (x.Type & a_types) != 0)).ToList());
        }

        public void DialCommand(IATTVirtualLine a_virtualLine, ATTDialCommand a_cmd, string a_arg1)
        {
            Client.DialCommand(a_virtualLine.Guid, a_cmd, a_arg1);
        }

        #region ITelephonyClientCallback

        public void OnTelephonyEvent(TelephonyEventBase a_event)
        {
            ATTVirtualLine vl;
            lock (m_lines)
                m_lines.TryGetValue(a_event.VirtualLine, out vl);
            if (vl == null)
                return;
            switch (a_event)
            {
                case TelephonyEventOnPhoneSnapShot e:
                    vl.FindLine(e.Line)?.OnSnapShot(e.Data, e.EventIdx != -1);
                    break;
                case TelephonyEventOnLineClose e:
                    vl.FindLine(e.Line)?.OnClosed();
                    break;
                case TelephonyEventOnLineAdd _:
                case TelephonyEventOnLineRemove _:
                case TelephonyEventOnPBXLineChange _:
                case TelephonyEventOnVirtualLineDeinit _:
                    vl.OnDeinit();
                    break;
                case TelephonyEventOnVirtualLineRemove _:
                    vl.OnDeinit();
                    lock (m_lines)
                        m_lines.Remove(a_event.VirtualLine);
                    break;
            }
        }

        void ITelephonyClientCallback.OnDisconnect(enumServiceChangeReason a_reason)
        {
            m_client = null;
            lock (m_lines)
                m_lines.Clear();
            OnDisconnect?.Invoke(this, a_reason);
        }

        public void OnSoftphoneData(ATGuid a_virtualLine, ATGuid a_line, long a_eventId, ATTSoftphoneData a_data)
        {
        }

        public void OnFmcDeviceChanged(ATGuid a_virtualLine, ATTFmcDeviceSelection a_device)
        {
        }

        public void OnFmcDeviceListChanged(ATGuid a_virtualLine)
        {
        }

        public void OnFmcSipSoftphoneDataChanged(ATGuid a_virtualLine, ATTFmcSipSoftphoneData a_data)
        {
        }

        #endregion
    }
}
