using System;
using System.Linq;
using System.Runtime.InteropServices;
using CALBEREL.Atlas;
using Newtonsoft.Json;

namespace CALBEREL.Atlas.Telephony
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("7D3C152A-BD41-49A9-A34C-E1D24704F361")]
    public interface IPhoneCmdEventsProxy : ITelExports
    {
    }

    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public class PhoneCmdEventsProxy : IPhoneCmdEventsProxy
    {
        PhoneCmdProxy m_pbx;
        System.Runtime.InteropServices.ComTypes.IConnectionPoint m_cp;
        int m_cookie;

        public PhoneCmdEventsProxy(PhoneCmdProxy a_pbx)
        {
            m_pbx = a_pbx;
        }

        public bool IsValid
        {
            get { return m_cookie != 0; }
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
