/*
 * Receives COM events from a telephony driver object and forwards each one unchanged to the
 * PhoneCmdProxy given to the constructor. Advise finds the driver's connection point for the sink
 * interface, registers this object there and keeps the connection point and cookie. Unadvise
 * releases that registration. Events arrive only between Advise and Unadvise.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using CALBEREL.Atlas;

namespace CALBEREL.Atlas.Telephony
{
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public class PhoneCmdEventsProxy : IPhoneCmdEventsProxy
    {
        /// <summary>
        /// Receiver of every forwarded event, fixed at construction.
        /// </summary>
        PhoneCmdProxy m_pbx;
        System.Runtime.InteropServices.ComTypes.IConnectionPoint m_cp;
        /// <summary>
        /// The connection point's registration cookie; zero means no registration, which IsValid
        /// relies on.
        /// </summary>
        int m_cookie;

        public PhoneCmdEventsProxy(PhoneCmdProxy a_pbx)
        {
            m_pbx = a_pbx;
        }

        public bool IsValid
        {
            get { return m_cookie != 0; }
        }

        // attaches this sink to the driver's connection point for IPhoneCmdEventsProxy
        public void Advise(IPhoneCmd3 a_phoneCmd)
        {
            // Dropping any earlier registration first means calling Advise twice leaves this sink
            // attached once.
            Unadvise();
            var guid = typeof(IPhoneCmdEventsProxy).GUID;
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)a_phoneCmd).FindConnectionPoint(ref guid, out m_cp);
            // If this call throws, m_cp stays set but the cookie stays zero, so IsValid reports
            // false.
            m_cp.Advise(this, out m_cookie);
        }

        public void Unadvise()
        {
            if (m_cp == null)
                return;
            try
            {
                m_cp.Unadvise(m_cookie);
            }
            finally
            {
                m_cp = null;
                m_cookie = 0;
            }
        }

        // interface events (called from PBX)
        public void OnError(int LineID, enumTelErrors Error, string Text)
        {
            m_pbx.EvtOnError(LineID, Error, Text);
        }

        public void OnError2(int LineID, enumTelErrors Error, string Text, string AsyncData)
        {
            m_pbx.EvtOnError2(LineID, Error, Text, AsyncData);
        }

        public void OnErrorNoKeys(int LineID, enumTelErrors Error, string Text, string Key, string ConfKey, string AsyncData)
        {
            m_pbx.EvtOnErrorNoKeys(LineID, Error, Text, Key, ConfKey, AsyncData);
        }

        public void OnPhoneSnapShot(int LineID, PhoneSnapShot pSnapShot)
        {
            m_pbx.EvtOnPhoneSnapShot(LineID, pSnapShot);
        }




        public void OnLogEvent(enumLogModes2 nContext, short nLevel, string Source, string Text, string Data)
        {
            m_pbx.EvtOnLogEvent(nContext, nLevel, Source, Text, Data);
        }

        public void OnTelChange(enumTelChange change, object Data1, object Data2)
        {
            m_pbx.EvtOnTelChange(change, Data1, Data2);
        }

        public void OnSuccess(int LineID, string Key, string ConfKey, string AsyncData)
        {
            m_pbx.EvtOnSuccess(LineID, Key, ConfKey, AsyncData);
        }
    }
}
