/*
 * Puts a per-proxy license check in front of telephony requests from connected clients and
 * forwards the requests to the shared TelephonySimple.Instance. The connection layer calls OnInit
 * on each proxy. OnInit asks ATLoaderServices whether the client may connect against Root, and
 * only then binds m_interface to the singleton, so forwarded calls cannot reach a backend before
 * OnInit succeeds. SetLicenseKey stores a LicInfo in the shared base class. DoCheckLicense later
 * resolves the user and virtual line and asks that LicInfo whether the request is allowed.
 * TelephonySimpleProxy lets a failed check escape as an exception, while TelephonyRemoteProxy
 * turns it into an error id from LastErrorTable that callers receive as the int result.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Security;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// Holds the license state and the check logic that both proxies share. Because the constructor
    /// is internal, code outside this assembly can neither construct this type directly nor derive
    /// from it.
    /// </summary>
    public class TelephonyProxyBase
    {
        /// <summary>
        /// Stays null until SetLicenseKey runs. It is a per-instance field, so each proxy object
        /// checks against its own license and not one shared by all proxies.
        /// </summary>
        LicenseManager.LicInfo m_lic;

        internal TelephonyProxyBase() { }
        /// <summary>
        /// OnInit passes this to ATLoaderServices.IsClientConnectAllowed together with the
        /// connecting client, so it needs to be assigned before the connection initializes.
        /// </summary>
        public TelephonyModuleInfo Root { get; set; }

        /// <summary>
        /// Replaces any license stored earlier, so every later check on this proxy uses the new
        /// key, interface name and internal flag.
        /// </summary>
        protected void SetLicenseKey(string a_key, string a_interface, bool a_internal)
        {
            m_lic = new LicenseManager.LicInfo(a_key, a_interface, a_internal);
        }

        /// <summary>
        /// Returns true when the request is allowed. The tests run in a fixed order: the
        /// conference-line shortcut, then a missing license, then a license that needs no check,
        /// then LicInfo.IsValid, called with or without a resolved user. When a_bThrow is false,
        /// every failure ends at the final return false, because the outer catch swallows
        /// exceptions. When it is true, failures reach the caller as exceptions. The one exception
        /// to this is a missing license, which still just returns false.
        /// </summary>
        protected bool DoCheckLicense(string a_lineID, ATGuid? a_guidUser, string a_sLineAddress, bool a_bThrow)
        {
            try
            {

                // Conference requests such as StartConference pass this address. When the caller's
                // guid, or its default if null, equals ATGuid.Empty, the request is allowed before
                // the license is looked at.
                if (a_sLineAddress == "ATTConfernceLine" && a_guidUser.GetValueOrDefault() == ATGuid.Empty)
                    return true;

                // No key has been set on this proxy. This returns false without throwing, even
                // when a_bThrow is true.
                if (m_lic == null)
                    return false;

                // The stored license does not require checking, so any line and user pass.
                if (!m_lic.NeedsCheck)
                    return true;

                // The license is tied to users, so a user guid must be resolved before the
                // validity check.
                if (m_lic.NeedsUser)
                {
                    // Starts empty. An explicit caller guid wins. If that guid is absent or empty,
                    // the authenticated client identity's UserGuid is used. For example,
                    // TelephonySimpleProxy always passes null, so its checks use the identity's
                    // guid.
                    ATGuid guidUser = ATGuid.EmptyGuid();
                    try
                    {
                        if (a_guidUser.HasValue)
                            guidUser = a_guidUser.Value;
                        if (guidUser.IsEmptyGuid)
                            guidUser = ATAuthenticationServices.ClientIdentity.UserGuid;
                    }
                    catch (Exception ex)
                    {
                        // A failed identity lookup is logged. Without a_bThrow, the check goes on
                        // with whatever guid was resolved up to that point, which is still empty
                        // if the lookup itself failed.
                        Log.Client.ERROR(ex);
                        // This throw is still inside the outer try block, so the outer catch
                        // decides whether the exception reaches the caller unchanged or is
                        // replaced.
                        if (a_bThrow)
                            throw LicenseManager.LicenseException(guidUser, m_lic);
                    }

                    // IsValid receives the virtual line guid that FindVirtualLineGuid derives from
                    // the line id, the original nullable user and the address, along with the
                    // resolved user guid.
                    if (m_lic.IsValid(TelephonySimple.Instance.FindVirtualLineGuid(a_lineID, a_guidUser, a_sLineAddress, out string sLine), null, guidUser))
                        return true;
                    // The failure names the resolved user guid, which helps identify whose license
                    // was refused.
                    if (a_bThrow)
                        throw LicenseManager.LicenseException(guidUser, m_lic);
                }
                else
                {
                    // The license is not tied to a user, so IsValid gets null for the user. If the
                    // check fails, the exception names the line text that FindVirtualLineGuid
                    // returned through sLine.
                    if (m_lic.IsValid(TelephonySimple.Instance.FindVirtualLineGuid(a_lineID, a_guidUser, a_sLineAddress, out string sLine), null, null))
                        return true;
                    if (a_bThrow)
                        throw LicenseManager.LicenseException(sLine, m_lic);
                }
            }
            catch (Exception ex)
            {
                // Only reached when something in the try block threw. With a_bThrow, an
                // ATException is rethrown unchanged, including the license exceptions thrown above
                // if they are ATExceptions. Any other exception, for example one from
                // FindVirtualLineGuid, is replaced by a LicenseException with "?" as its subject.
                // Without a_bThrow, the exception is swallowed and the method returns false.
                if (a_bThrow)
                {
                    if (ex is ATException)
                        throw;
                    else
                        throw LicenseManager.LicenseException("?", m_lic);
                }
            }
            // Reached by failed checks in non-throwing mode and by exceptions that the catch
            // swallowed.
            return false;
        }

    }

    /// <summary>
    /// Exposes ITelephonySimple, keyed by line id. Each operation except GetLines and IsOpen runs
    /// CheckLicense for its line before forwarding to m_interface.
    /// </summary>
    public class TelephonySimpleProxy : TelephonyProxyBase, ITelephonySimple, IATConnectionServerControlEvents
    {
        /// <summary>
        /// Null until OnInit succeeds. A forwarded call made before then would hit a null
        /// reference.
        /// </summary>
        ITelephonySimple m_interface;
        readonly IATConnectionClientControl ClientControl;
        public TelephonySimpleProxy(IATConnectionClientControl a_clientControl) { ClientControl = a_clientControl; }

        /// <summary>
        /// Passes only the line id. The null user makes DoCheckLicense fall back to the client
        /// identity when the license needs a user. The null address means the conference shortcut
        /// never applies here. The bool result is not used, so only an exception from
        /// DoCheckLicense stops the forwarded call.
        /// </summary>
        void CheckLicense(string a_lineID)
        {
            DoCheckLicense(a_lineID, null, null, true);
        }
        /// <summary>
        /// A null interface name is replaced with "TelephonySimple" before the key is stored.
        /// </summary>
        void ITelephonySimple.SetLicenseKey(string a_key, string a_interface, bool a_internal) {
            if (a_interface == null)
                a_interface = "TelephonySimple";
            SetLicenseKey(a_key, a_interface, a_internal);
        }
        /// <summary>
        /// GetLines and IsOpen are forwarded without any license check, so they work whatever
        /// license is set.
        /// </summary>
        ArrayList ITelephonySimple.GetLines(int a_mask) { return m_interface.GetLines(a_mask); }
        bool ITelephonySimple.IsOpen(string a_lineID) { return m_interface.IsOpen(a_lineID); }
        /// <summary>
        /// Each checked operation in this class follows the same pattern. If CheckLicense throws,
        /// m_interface is never called and the exception goes to the caller.
        /// </summary>
        string ITelephonySimple.Dial(string a_lineID, string a_dialNumber, string a_options)
        {
            CheckLicense(a_lineID);
            return m_interface.Dial(a_lineID, a_dialNumber, a_options);
        }
        string ITelephonySimple.PredictiveDial(string a_lineID, string a_dialNumberA, string a_dialNumberB, string a_options) 
        { 
            CheckLicense(a_lineID);
            return m_interface.PredictiveDial(a_lineID, a_dialNumberA, a_dialNumberB, a_options); 
        }
        string ITelephonySimple.AssistedDial(string a_lineID, string a_dialNumberA, string a_dialNumberB, string a_options) 
        { 
            CheckLicense(a_lineID);
            return m_interface.AssistedDial(a_lineID, a_dialNumberA, a_dialNumberB, a_options); 
        }
        string ITelephonySimple.Drop(string a_lineID, string a_callID, string a_options)
        {
            CheckLicense(a_lineID);
            return m_interface.Drop(a_lineID, a_callID, a_options);
        }
        string ITelephonySimple.Hold(string a_lineID, string a_options)
        {
            CheckLicense(a_lineID);
            return m_interface.Hold(a_lineID, a_options);
        }
        string ITelephonySimple.Reject(string a_lineID, string a_options)
        {
            CheckLicense(a_lineID);
            return m_interface.Reject(a_lineID, a_options);
        }
        string ITelephonySimple.RequestCallbackOnBusy(string a_lineID, string a_options)
        {
            CheckLicense(a_lineID);
            return m_interface.RequestCallbackOnBusy(a_lineID, a_options);
        } 
        string ITelephonySimple.Conference(string a_lineID, string a_callIDHeld, string a_options)
        {
            CheckLicense(a_lineID);
            return m_interface.Conference(a_lineID, a_callIDHeld, a_options);
        }
        string ITelephonySimple.Pickup(string a_lineID, string a_callID, string a_options)
        {
            CheckLicense(a_lineID);
            return m_interface.Pickup(a_lineID, a_callID, a_options);
        }
        string[] ITelephonySimple.Transfer(string a_lineID, string a_options)
        {
            CheckLicense(a_lineID);
            return m_interface.Transfer(a_lineID, a_options);
        }
        string ITelephonySimple.BlindTransfer(string a_lineID, string a_dialNumber, string a_options)
        {
            CheckLicense(a_lineID);
            return m_interface.BlindTransfer(a_lineID, a_dialNumber, a_options);
        }
        string ITelephonySimple.Redirect(string a_lineID, string a_dialNumber, string a_options)
        {
            CheckLicense(a_lineID);
            return m_interface.Redirect(a_lineID, a_dialNumber, a_options);
        }
        void ITelephonySimple.SetForwardStatus(string a_lineID, ArrayList a_data, string a_options) 
        { 
            CheckLicense(a_lineID);
            m_interface.SetForwardStatus(a_lineID, a_data, a_options); 
        }
        ArrayList ITelephonySimple.GetForwardStatus(string a_lineID) 
        { 
            CheckLicense(a_lineID);
            return m_interface.GetForwardStatus(a_lineID); 
        }
        ArrayList ITelephonySimple.GetLineInfo(string a_lineID) 
        { 
            CheckLicense(a_lineID);
            return m_interface.GetLineInfo(a_lineID); 
        }
        ArrayList ITelephonySimple.GetLineStatus(string a_lineID) 
        { 
            CheckLicense(a_lineID);
            return m_interface.GetLineStatus(a_lineID); 
        }
        ArrayList ITelephonySimple.GetCallStatus(string a_lineID, string a_callID) 
        { 
            CheckLicense(a_lineID);
            return m_interface.GetCallStatus(a_lineID, a_callID); 
        }
        ArrayList ITelephonySimple.GetCallStatusList(string a_lineID) 
        { 
            CheckLicense(a_lineID);
            return m_interface.GetCallStatusList(a_lineID); 
        }
        string ITelephonySimple.GetDialParam(string a_lineID) 
        { 
            CheckLicense(a_lineID);
            return m_interface.GetDialParam(a_lineID); 
        }

        /// <summary>
        /// Does nothing on disconnect. This proxy keeps no per-connection resources that need
        /// releasing.
        /// </summary>
        void IATConnectionServerControlEvents.OnDispose(IATConnectionClientControl a_client, ATClientDisconnectReason a_reason) { }
        /// <summary>
        /// Runs when the client connects. A refused client gets false, and m_interface stays null.
        /// </summary>
        bool IATConnectionServerControlEvents.OnInit(IATConnectionClientControl a_client)
        {
            if (!ATLoaderServices.IsClientConnectAllowed(Root, a_client))
                return false;

            // Every proxy forwards to the same singleton, so backend state is shared across
            // connections.
            m_interface = TelephonySimple.Instance;
            return true;
        }

    }


    /// <summary>
    /// Exposes ITelephonyRemote, which is keyed by user guid and line address and reports results
    /// as int codes. Most methods first fill their out parameters with defaults, then run
    /// CheckLicense, and on rejection return the error id instead of forwarding.
    /// </summary>
    public class TelephonyRemoteProxy : TelephonyProxyBase, ITelephonyRemote, IATConnectionServerControlEvents
    {
        /// <summary>
        /// Assigned TelephonySimple.Instance by OnInit, and null until then.
        /// </summary>
        ITelephonyRemote m_interface;
        readonly IATConnectionClientControl ClientControl;
        public TelephonyRemoteProxy(IATConnectionClientControl a_clientControl) { ClientControl = a_clientControl; }

        /// <summary>
        /// Always runs DoCheckLicense in throwing mode, so any rejection arrives as an exception.
        /// That exception is recorded in LastErrorTable through AddError, and the caller's
        /// a_bEnableException is passed along. On success a_ret is 0. On rejection a_ret holds the
        /// id that AddError returned, and the method returns false.
        /// </summary>
        bool CheckLicense(ATGuid? a_guidUser, string a_sLineAddress, out int a_ret, bool a_bEnableException)
        {
            try
            {
                this.DoCheckLicense(null, a_guidUser, a_sLineAddress, true);
                a_ret = 0;
                return true;
            }
            catch (Exception ex)
            {
                a_ret = TelephonySimple.Instance.LastErrorTable.AddError(ex, a_bEnableException);
            }
            return false;
        }


        /// <summary>
        /// Forwarded without a license check, so it stays callable even when the license rejects
        /// other requests.
        /// </summary>
        bool ITelephonyRemote.GetError(int a_nID, out int a_nTelErrorCode, out string a_sDescription) { return m_interface.GetError(a_nID, out a_nTelErrorCode, out a_sDescription); }

        /// <summary>
        /// A null interface name becomes "TelephonyRemote". The result is always 0.
        /// </summary>
        int ITelephonyRemote.SetLicenseKey(string a_key, string a_interface, bool a_internal)
        {
            if (a_interface == null)
                a_interface = "TelephonyRemote";
            this.SetLicenseKey(a_key, a_interface, a_internal);
            return 0;
        }

        /// <summary>
        /// The out values are set first so that a rejected request returns an empty call guid and a
        /// null key. For example, when a check fails and AddError returns id N, MakeCall returns N
        /// with both outs left at these defaults.
        /// </summary>
        int ITelephonyRemote.MakeCall(ATGuid? a_guidUser, string a_sLineAddress, string a_number, bool a_bIncognito, string a_sUserUserInfo, out ATGuid a_guidNewCall, out string a_keyNewCall, bool a_bEnableException)
        {
            a_guidNewCall = ATGuid.EmptyGuid();
            a_keyNewCall = null;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.MakeCall(a_guidUser, a_sLineAddress, a_number, a_bIncognito, a_sUserUserInfo, out a_guidNewCall, out a_keyNewCall, a_bEnableException);
        }

        /// <summary>
        /// Passes a null address, so this check relies on the user guid and on FindVirtualLineGuid
        /// called with null line id and null address.
        /// </summary>
        int ITelephonyRemote.DropCall(ATGuid? a_guidUser, string a_keyCall, bool a_bEnableException)
        {
            if (!this.CheckLicense(a_guidUser, null, out int ret, a_bEnableException))
                return ret;
            return m_interface.DropCall(a_guidUser, a_keyCall, a_bEnableException);
        }
        /// <summary>
        /// Same flow as MakeCall, with the same defaults for the new call's guid and key when the
        /// request is rejected.
        /// </summary>
        int ITelephonyRemote.MakePredicitveCall(ATGuid? a_guidUser, string a_sLineAddress, string a_numberA, string a_numberB, bool a_bIncognito, string a_sUserUserInfo, out ATGuid a_guidNewCall, out string a_keyNewCall, bool a_bEnableException)
        {
            a_guidNewCall = ATGuid.EmptyGuid();
            a_keyNewCall = null;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.MakePredicitveCall(a_guidUser, a_sLineAddress, a_numberA, a_numberB, a_bIncognito, a_sUserUserInfo, out a_guidNewCall, out a_keyNewCall, a_bEnableException);
        }
        /// <summary>
        /// Like DropCall, the check uses only the user guid because the address passed is null.
        /// </summary>
        int ITelephonyRemote.CancelPredictiveCall(ATGuid? a_guidUser, string a_keyCall, bool a_bEnableException)
        {
            if (!this.CheckLicense(a_guidUser, null, out int ret, a_bEnableException))
                return ret;
            return m_interface.CancelPredictiveCall(a_guidUser, a_keyCall, a_bEnableException);
        }
        /// <summary>
        /// The out values default to an empty guid and a null key, so a license rejection leaves no
        /// partial call identity behind.
        /// </summary>
        int ITelephonyRemote.MakeAssistedCall(ATGuid? a_guidUser, string a_sLineAddress, string a_numberA, string a_numberB, string a_sNumberCLIP, int a_nAssistedDialFlags, int a_secondsAssistedDialTimeout, string a_sUserUserInfo, out ATGuid a_guidNewCall, out string a_keyNewCall, bool a_bEnableException)
        {
            a_guidNewCall = ATGuid.EmptyGuid();
            a_keyNewCall = null;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.MakeAssistedCall(a_guidUser, a_sLineAddress, a_numberA, a_numberB, a_sNumberCLIP, a_nAssistedDialFlags, a_secondsAssistedDialTimeout, a_sUserUserInfo, out a_guidNewCall, out a_keyNewCall, a_bEnableException);
        }
        int ITelephonyRemote.SetLineFeature(ATGuid? a_guidUser, string a_sLineAddress, int a_nFeature, int a_nState, bool a_bEnableException)
        {
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.SetLineFeature(a_guidUser, a_sLineAddress, a_nFeature, a_nState, a_bEnableException);
        }
        /// <summary>
        /// All four result arrays stay null when the license check rejects the request.
        /// </summary>
        int ITelephonyRemote.GetLineFeatures(ATGuid? a_guidUser, string a_sLineAddress, int[] a_nFeatures, out int[] a_arrFeature, out int[] a_arrState, out bool[] a_arrReadonly, out string[] a_arrData, bool a_bEnableException)
        {
            a_arrFeature = null; a_arrState = null; a_arrReadonly = null; a_arrData = null;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.GetLineFeatures(a_guidUser, a_sLineAddress, a_nFeatures, out a_arrFeature, out a_arrState, out a_arrReadonly, out a_arrData, a_bEnableException);
        }
        int ITelephonyRemote.SetLineFeatureForward(ATGuid? a_guidUser, string a_sLineAddress, int[] a_arrType, int[] a_arrState, int[] a_arrFlags, string[] a_arrForwardNumber, string[] a_arrCallerNumber, bool a_bEnableException)
        {
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.SetLineFeatureForward(a_guidUser, a_sLineAddress, a_arrType, a_arrState, a_arrFlags, a_arrForwardNumber, a_arrCallerNumber, a_bEnableException);
        }
        /// <summary>
        /// On rejection the forward settings report read-only, with zero flags and null arrays.
        /// </summary>
        int ITelephonyRemote.GetLineFeatureForward(ATGuid? a_guidUser, string a_sLineAddress, out int a_nFlags, out bool a_bReadonly, out int[] a_arrType, out int[] a_arrState, out int[] a_arrFlags, out string[] a_arrForwardNumber, out string[] a_arrCallerNumber, bool a_bEnableException)
        {
            a_nFlags = 0; a_bReadonly = true; a_arrType = null; a_arrState = null; a_arrFlags = null; a_arrForwardNumber = null; a_arrCallerNumber = null;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.GetLineFeatureForward(a_guidUser, a_sLineAddress, out a_nFlags, out a_bReadonly, out a_arrType, out a_arrState, out a_arrFlags, out a_arrForwardNumber, out a_arrCallerNumber, a_bEnableException);
        }
        /// <summary>
        /// On rejection, features and flags read as 0 and the read-only flag as true.
        /// </summary>
        int ITelephonyRemote.GetLineFeatureForwardCaps(ATGuid? a_guidUser, string a_sLineAddress, out int a_nFeatures, out int a_nFlags, out bool a_bReadonly, bool a_bEnableException)
        {
            a_nFeatures = 0; a_nFlags = 0; a_bReadonly = true;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.GetLineFeatureForwardCaps(a_guidUser, a_sLineAddress, out a_nFeatures, out a_nFlags, out a_bReadonly, a_bEnableException);
        }

        /// <summary>
        /// Forwarded without a license check, so line addresses can be resolved regardless of the
        /// license.
        /// </summary>
        int ITelephonyRemote.GetLineAddress(ATGuid? a_guidUser, string a_sLineAddress, out string a_sValidLineAddress, bool a_bEnableException) { return m_interface.GetLineAddress(a_guidUser, a_sLineAddress, out a_sValidLineAddress, a_bEnableException); }
        int ITelephonyRemote.TranslateNumber(ATGuid? a_guidUser, string a_sLineAddress, string a_sDisplayNumberIn, int a_nFormatOut, out string a_sNumberOut, bool a_bEnableException)
        {
            a_sNumberOut = null;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.TranslateNumber(a_guidUser, a_sLineAddress, a_sDisplayNumberIn, a_nFormatOut, out a_sNumberOut, a_bEnableException);
        }


        /// <summary>
        /// Uses the conference line address, so a null or empty user passes through the conference
        /// shortcut. A rejection comes back as an already completed task that carries the error id,
        /// not as a faulted task.
        /// </summary>
        Task<int> ITelephonyRemote.StartConference(ATGuid? a_guidUser, Conference.ATTSetupConference a_conference, bool a_bEnableException)
        {
            if (!this.CheckLicense(a_guidUser, "ATTConfernceLine", out int ret, a_bEnableException))
                return Task.FromResult(ret);
            return m_interface.StartConference(a_guidUser, a_conference, a_bEnableException);
        }
        /// <summary>
        /// Uses the same conference line address as StartConference, and the room guid stays null
        /// when the request is rejected.
        /// </summary>
        int ITelephonyRemote.FindActiveConferenceByDBGuid(ATGuid? a_guidUser, ATGuid a_conferenceDBGuid, out ATGuid? a_conferenceRoomGuid, bool a_bEnableException)
        {
            a_conferenceRoomGuid = null;
            if (!this.CheckLicense(a_guidUser, "ATTConfernceLine", out int ret, a_bEnableException))
                return ret;
            return m_interface.FindActiveConferenceByDBGuid(a_guidUser, a_conferenceDBGuid, out a_conferenceRoomGuid, a_bEnableException);

        }

        /// <summary>
        /// The agent credentials are passed on only after the line's license check succeeds.
        /// </summary>
        int ITelephonyRemote.AgentLogin(ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, string a_sAgentPIN, bool a_bLogin, bool a_bEnableException)
        {
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.AgentLogin(a_guidUser, a_sLineAddress, a_sAgentID, a_sAgentPIN, a_bLogin, a_bEnableException);
        }
        /// <summary>
        /// On rejection the state is 0 and the read-only flag is true.
        /// </summary>
        int ITelephonyRemote.GetAgentState(ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, out int a_nState, out bool a_bReadonly, bool a_bEnableException)
        {
            a_nState = 0; a_bReadonly = true;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.GetAgentState(a_guidUser, a_sLineAddress, a_sAgentID, out a_nState, out a_bReadonly, a_bEnableException);
        }
        /// <summary>
        /// On rejection the current agent id and PIN stay null, so no credentials are returned.
        /// </summary>
        int ITelephonyRemote.GetAgentStateEx(ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, out int a_nState, out bool a_bReadonly, out string a_sCurrentAgentID, out string a_sCurrentAgentPIN, bool a_bEnableException)
        {
            a_nState = 0; a_bReadonly = true; a_sCurrentAgentID = null; a_sCurrentAgentPIN = null;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.GetAgentStateEx(a_guidUser, a_sLineAddress, a_sAgentID, out a_nState, out a_bReadonly, out a_sCurrentAgentID, out a_sCurrentAgentPIN, a_bEnableException);
        }
        int ITelephonyRemote.SetAgentState(ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, int a_nState, bool a_bEnableException)
        {
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.SetAgentState(a_guidUser, a_sLineAddress, a_sAgentID, a_nState, a_bEnableException);
        }
        /// <summary>
        /// On rejection the supported states read as 0 and the read-only flag as true.
        /// </summary>
        int ITelephonyRemote.GetAgentCaps(ATGuid? a_guidUser, string a_sLineAddress, out int a_nStates, out bool a_bReadonly, bool a_bEnableException)
        {
            a_nStates = 0; a_bReadonly = true;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.GetAgentCaps(a_guidUser, a_sLineAddress, out a_nStates, out a_bReadonly, a_bEnableException);
        }
        /// <summary>
        /// Forwarded without a license check.
        /// </summary>
        int ITelephonyRemote.AccessCheck(ATGuid? a_guidUser, string a_sLineAddress, string[] a_arrRights, out bool[] a_arrAccess, bool a_bEnableException) { return m_interface.AccessCheck(a_guidUser, a_sLineAddress, a_arrRights, out a_arrAccess, a_bEnableException); }

        /// <summary>
        /// Both result arrays stay null on rejection.
        /// </summary>
        int ITelephonyRemote.GetLineProperties(ATGuid? a_guidUser, string a_sLineAddress, string[] a_propNames, out string[] a_arrPropNames, out object[] a_arrPropValues, bool a_bEnableException)
        {
            a_arrPropNames = null; a_arrPropValues = null;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.GetLineProperties(a_guidUser, a_sLineAddress, a_propNames, out a_arrPropNames, out a_arrPropValues, a_bEnableException);
        }

        /// <summary>
        /// The task-based methods run the same check with exception mode on. They then return
        /// m_interface's task directly, and the check runs synchronously before that task is
        /// created.
        /// </summary>
        Task ITelephonyRemote.TeamPickupCallAsync(ATGuid? a_guidUser, string a_sTargetAddress, ATGuid a_virtualLine, ATGuid a_line, ATGuid a_call)
        {
            this.CheckLicense(a_guidUser, a_sTargetAddress, out int _, true);
            return m_interface.TeamPickupCallAsync(a_guidUser, a_sTargetAddress, a_virtualLine, a_line, a_call);
        }
        Task ITelephonyRemote.SetLineFeatureForwardAsync(ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line, ATTForwardDataList a_fwd)
        {
            this.CheckLicense(a_guidUser, a_sLineAddress, out int _, true);
            return m_interface.SetLineFeatureForwardAsync(a_guidUser, a_sLineAddress, a_virtualLine, a_line, a_fwd);
        }
        Task<ATTForwardDataList> ITelephonyRemote.GetLineFeatureForwardAsync(ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line)
        {
            this.CheckLicense(a_guidUser, a_sLineAddress, out int _, true);
            return m_interface.GetLineFeatureForwardAsync(a_guidUser, a_sLineAddress, a_virtualLine, a_line);
        }
        Task<ATTForwardDataList> ITelephonyRemote.GetLineFeatureForwardExAsync(ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line, string a_options)
        {
            this.CheckLicense(a_guidUser, a_sLineAddress, out int _, true);
            return m_interface.GetLineFeatureForwardExAsync(a_guidUser, a_sLineAddress, a_virtualLine, a_line, a_options);
        }
        Task<Tuple<enumFeatures, enumFeatureForwardFlags, bool>> ITelephonyRemote.GetLineFeatureForwardCapsAsync(ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line)
        {
            this.CheckLicense(a_guidUser, a_sLineAddress, out int _, true);
            return m_interface.GetLineFeatureForwardCapsAsync(a_guidUser, a_sLineAddress, a_virtualLine, a_line);
        }

        /// <summary>
        /// GetNumberTypeAsync and SnapShotCallAsync forward without any license check, and
        /// SnapShotCallAsync takes neither a user nor an address.
        /// </summary>
        Task<ATTInternalNumberType> ITelephonyRemote.GetNumberTypeAsync(ATGuid? a_guidUser, ATTCallNumber a_number)
        {
            return m_interface.GetNumberTypeAsync(a_guidUser, a_number);
        }

        Task<ATTCallSerial> ITelephonyRemote.SnapShotCallAsync(ATGuid a_virtualLine, ATGuid a_line, ATGuid a_call, enumCallNumberFormat a_cnoFormat)
        {
            return m_interface.SnapShotCallAsync(a_virtualLine, a_line, a_call, a_cnoFormat);
        }

        /// <summary>
        /// On rejection the state and features read as 0.
        /// </summary>
        int ITelephonyRemote.GetLineState(ATGuid? a_guidUser, string a_sLineAddress, out int a_nState, out int a_nFeatures, bool a_bEnableException)
        {
            a_nState = 0; a_nFeatures = 0;
            if (!this.CheckLicense(a_guidUser, a_sLineAddress, out int ret, a_bEnableException))
                return ret;
            return m_interface.GetLineState(a_guidUser, a_sLineAddress, out a_nState, out a_nFeatures, a_bEnableException);
        }

        Task ITelephonyRemote.SetLineFeatureAsync(ATGuid? a_guidUser, string a_sLineAddress, enumFeatures a_nFeature, enumFeatureStates a_nNewState, string a_data, ATGuid? a_virtualLine, ATGuid? a_line)
        {
            this.CheckLicense(a_guidUser, a_sLineAddress, out int _, true);
            return m_interface.SetLineFeatureAsync(a_guidUser, a_sLineAddress, a_nFeature, a_nNewState, a_data, a_virtualLine, a_line);
        }

        Task<Tuple<enumFeatures, enumFeatureStates, string, bool>> ITelephonyRemote.GetLineFeatureAsync(ATGuid? a_guidUser, string a_sLineAddress, enumFeatures a_nFeature, ATGuid? a_virtualLine, ATGuid? a_line)
        {
            this.CheckLicense(a_guidUser, a_sLineAddress, out int _, true);
            return m_interface.GetLineFeatureAsync(a_guidUser, a_sLineAddress, a_nFeature, a_virtualLine, a_line);
        }

        Task<Tuple<enumAgentStates, bool>> ITelephonyRemote.GetAgentCapsAsync(ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line)
        {
            this.CheckLicense(a_guidUser, a_sLineAddress, out int _, true);
            return m_interface.GetAgentCapsAsync(a_guidUser, a_sLineAddress, a_virtualLine, a_line);
        }

        #region    IATConnectionServerControlEvents Members

        /// <summary>
        /// No per-connection cleanup is done when the client disconnects.
        /// </summary>
        void IATConnectionServerControlEvents.OnDispose(IATConnectionClientControl a_client, ATClientDisconnectReason a_reason) 
        {
        }

        /// <summary>
        /// Refuses the connection when the loader disallows the client. Only after it allows the
        /// client does m_interface point at the singleton.
        /// </summary>
        bool IATConnectionServerControlEvents.OnInit(IATConnectionClientControl a_client)
        {
            if (!ATLoaderServices.IsClientConnectAllowed(Root, a_client))
                return false;
            m_interface  = TelephonySimple.Instance;
            return true;
        }
        #endregion
    }
}
