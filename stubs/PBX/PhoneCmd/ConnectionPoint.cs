// Stand-in for the COM connection points of the PhoneCmd driver objects: sinks advised by cookie, events called by name as IDispatch does.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace CALBEREL.Atlas.Telephony
{
    public class PhoneCmdConnectionPoint : IConnectionPoint
    {
        private readonly Guid m_iid;
        private readonly IConnectionPointContainer m_container;
        private readonly Dictionary<int, object> m_sinks = new Dictionary<int, object>();
        private int m_nextCookie;

        public PhoneCmdConnectionPoint(Guid a_iid, IConnectionPointContainer a_container)
        {
            m_iid = a_iid;
            m_container = a_container;
        }

        public Guid Iid => m_iid;

        public object[] Sinks
        {
            get { lock (m_sinks) return new List<object>(m_sinks.Values).ToArray(); }
        }

        public void GetConnectionInterface(out Guid a_iid)
        {
            a_iid = m_iid;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer a_container)
        {
            a_container = m_container;
        }

        public void Advise(object a_sink, out int a_cookie)
        {
            lock (m_sinks)
            {
                a_cookie = ++m_nextCookie;
                m_sinks[a_cookie] = a_sink;
            }
        }

        public void Unadvise(int a_cookie)
        {
            lock (m_sinks)
            {
                if (!m_sinks.Remove(a_cookie))
                {
                    throw new COMException("connection not found", unchecked((int)0x80040200));
                }
            }
        }

        public void EnumConnections(out IEnumConnections a_enum)
        {
            throw new NotSupportedException();
        }

        // late-bound call of the event method on every sink (the way IDispatch::Invoke reaches a sink)
        public void Invoke(string a_method, params object[] a_args)
        {
            foreach (var sink in Sinks)
            {
                try
                {
                    sink.GetType().GetMethod(a_method, BindingFlags.Public | BindingFlags.Instance)?.Invoke(sink, a_args);
                }
                catch (Exception)
                {
                    // a failing sink does not stop the driver (as a COM call returns an HRESULT)
                }
            }
        }

        public static void Find(PhoneCmdConnectionPoint a_cp, ref Guid a_iid, out IConnectionPoint a_result)
        {
            if (a_iid != a_cp.Iid)
            {
                throw new COMException("no such connection point", unchecked((int)0x80040200));
            }
            a_result = a_cp;
        }
    }
}
