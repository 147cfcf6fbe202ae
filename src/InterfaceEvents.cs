/*
 * Declares a dispatch-only COM event interface that reports errors, log entries, phone snapshots,
 * telephony changes and successes per line.
 */
using System;
using System.Runtime.InteropServices;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// This GUID and each method's DispId form the COM contract. Changing either one breaks clients
    /// bound to the current values.
    /// </summary>
    [Guid("CC5366EF-CA62-11D3-AD69-0000E86AC553")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface IPhoneCmdEventsProxy
    {
        [DispId(2)]
        void OnError(int LineID, enumTelErrors Error, string Text);

        [DispId(19)]
        void OnError2(int LineID, enumTelErrors Error, string Text, string AsyncData);

        [DispId(26)]
        void OnErrorNoKeys(int LineID, enumTelErrors Error, string Text, string Key, string ConfKey, string AsyncData);
        
        [DispId(25)]
        void OnLogEvent(enumLogModes2 nContext, short nLevel, string Source, string Text, string Data);
        
        [DispId(24)]
        void OnPhoneSnapShot(int LineID, PhoneSnapShot pSnapShot);

        [DispId(27)]
        void OnTelChange(enumTelChange change, object Data1, object Data2);

        [DispId(28)]
        void OnSuccess(int LineID, string Key, string ConfKey, string AsyncData);
    }
}
