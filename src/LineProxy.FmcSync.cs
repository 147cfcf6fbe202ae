using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.ServiceModel;

using CALBEREL.Atlas;
using CALBEREL.Atlas.TPL;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.User;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using CALBEREL.Atlas.Telephony;
using CALBEREL.Atlas.Telephony.Fmc;



namespace CALBEREL.Atlas.Telephony
{

    public partial class LineProxy : IDebugObject
    {
        #region FMC Internal members

        /// <summary>
        /// Synchronize the FollowMe flag after an incoming call with the Follow-Me destination, e.g. the user answered the call on the
        /// Follow-Me destination.
        /// </summary>
        private void FmcFollowMeUpSync()
        {
            // Every failure in this sync is logged and swallowed, so a caller never sees an
            // exception from it. The stored FollowMe flag is aligned with what the forwarding
            // target really is.
            try
            {
                Log.FmcDeviceConfig.TRACE("Line:{0} - Start FmcFollowMeUpSync!", this);
                VirtualLineProxy fmcLineProxy = this.FmcFindUserFmcLineFromCtiLine();

                if (fmcLineProxy == null)
                {
                    Log.FmcDeviceConfig.TRACE("Line:{0} - No FMC vLine found!", this);
                    return;
                }
                ATTFmcDeviceSelection fmcDevice = UserDataService.Instance.GetFmcDevice(fmcLineProxy.ParentGuid);
                if (fmcDevice.Type == ATTFmcDeviceTypes.None)
                {
                    Log.FmcDeviceConfig.TRACE("Line:{0} - FMC feature is disabled!", this);
                    return;
                }
                var fwdData = GetForwardData();

                if (fwdData == null)
                {
                    Log.FmcDeviceConfig.TRACE("Line:{0} - fwdData is null!", this);
                    return;
                }

                if (fwdData.State == enumFeatureStates.ON)
                {
                    // FollowMe counts as really active only when the current forward number is
                    // classified as a FollowMe number.
                    bool realFmNumValid = TelephonyAdmin.Instance.GetNumberType(fwdData.ForwardNumber) == ATTInternalNumberType.FollowMe;
                    // This well-known number dump is only for tracing. Its own failures are
                    // swallowed so that they cannot stop the flag update below.
                    try
                    {
                        Log.FmcDeviceConfig.TRACE("Line:{0} - Is number:{1} a FollowMe number? {2} !", this, fwdData.ForwardNumber.GetCallNumber(), realFmNumValid ? "YES" : "NO");
                        var wellknownList = TelephonyAdmin.Instance.GetWellknownNumbers();
                        var strWk = new StringBuilder();
                        foreach (var wk in wellknownList)
                            strWk.AppendFormat("\r\n{0} = {1}", wk.Item1.GetCallNumber(), wk.Item2);
                        Log.FmcDeviceConfig.TRACE("wellknowen numbers:{0}!", strWk);
                    }
                    catch { }
                    Log.FmcDeviceConfig.TRACE("Line:{0} - FMC feature State is ON!", this);
                    // There are four cases. If the stored flag and the real state agree, nothing
                    // is written. Stored true with a non-FollowMe target writes false. Stored
                    // false with a FollowMe target writes true.
                    if (fmcDevice.GetFollowMe())
                    {
                        if (realFmNumValid) // if the FollowMe state is the same, then return.
                        {
                            Log.FmcDeviceConfig.TRACE("Line:{0} - DB FollowMe state is equal the real FollowMe state: FollowMe=true!", this);
                            return;
                        }

                        Log.FmcDeviceConfig.TRACE("Line:{0} - Set FollowMe to false!", this);
                        // if the FollowMe state is different, then set the FollowMe state in the dataset with the real.
                        TelephonyConfigManager.Instance.VirtualLineManager.SetFmcDevice(fmcLineProxy.ParentGuid, fmcDevice.Type, false);
                    }
                    else
                    {
                        if (realFmNumValid == false) // if the FollowMe state is the same, then return.
                        {
                            Log.FmcDeviceConfig.TRACE("Line:{0} - DB FollowMe state is equal the real FollowMe state: FollowMe=false!", this);
                            return;
                        }
                        Log.FmcDeviceConfig.TRACE("Line:{0} - Set FollowMe to true!", this);
                        // if the FollowMe state is different, then set the FollowMe state in the dataset with the real.
                        TelephonyConfigManager.Instance.VirtualLineManager.SetFmcDevice(fmcLineProxy.ParentGuid, fmcDevice.Type, true);
                    }
                }
                else // state of the fmc feature is off. 
                {
                    Log.FmcDeviceConfig.TRACE("Line:{0} - FMC feature State is OFF!", this);
                    // With forwarding off, the stored flag can only be cleared, never set.
                    if (fmcDevice.GetFollowMe())
                    {
                        Log.FmcDeviceConfig.TRACE("Line:{0} - Set FollowMe to false!", this);
                        TelephonyConfigManager.Instance.VirtualLineManager.SetFmcDevice(fmcLineProxy.ParentGuid, fmcDevice.Type, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.FmcDeviceConfig.ERROR("Line:{0} - Exception:{1}", this, ex);
            }
        }
#endregion


        #region FMC Downsync-queueing

        // Running downsync in ATTaskQueueEx, in order to ensure strict order of synchronization.
        internal void FmcDeviceDownSync()
        {
            FmcDeviceDownSync(false);
        }

        /// <summary>
        /// A call with false enqueues a second call with true and returns at once. Every real run
        /// therefore happens on m_fmcSyncQueue, one at a time and in enqueue order. The original
        /// caller neither waits for the sync nor sees its exceptions.
        /// </summary>
        private void FmcDeviceDownSync(bool a_queued)
        {
            if (a_queued == false)
            {
                m_fmcSyncQueue.EnqueueAction(() => FmcDeviceDownSync(true));
                return;
            }

            try
            {
                Log.FmcDeviceConfig.TRACE("Line:{0} - Start FmcDeviceDownSync!", this);

                // Nothing is sent and m_fmcSyncCounter is not advanced while there is no gateway
                // or the line is out of service.
                if (m_phoneCmdProxy.PbxFsGateway is null || IsInService == false)
                {
                    Log.FmcDeviceConfig.TRACE("Line:{0} - PbxFsGateway is null, or LineProxy is not in service!", this);
                    return;
                }

                VirtualLineProxy fmcLine = FmcFindUserMainLineFromFmcLine(enumVirtualLineType.FMC);

                if (fmcLine == null)
                {
                    Log.FmcDeviceConfig.TRACE("Line:{0} - No FMC vLine found!", this);
                    return;
                }
                ATTFmcDeviceSelection fmcDevice = TelephonyConfigManager.Instance.VirtualLineManager.GetFmcDevice(fmcLine.ParentGuid);
                if (fmcDevice == null)
                {
                    Log.FmcDeviceConfig.TRACE("Line:{0} - fmcDevice is null!", this);
                    return;
                }
                // The device list is read only if a branch below reads cnoDev.Value. A softphone
                // type always yields LineAddressNumber. Any other type without an assigned number
                // throws; the outer catch logs it and nothing is sent.
                var cnoDev = new Lazy<ATTCallNumber>(() =>
                    {
                        var assignedNo = "";
                        var fmcDeviceList = UserDataService.Instance.GetFmcDeviceList(fmcLine.ParentGuid);
                        if (string.IsNullOrEmpty(assignedNo = fmcDeviceList.GetCallNumberForType(fmcDevice.Type))
                            && !fmcDevice.Type.IsSoftphoneType())
                            throw new ATTSrvException(ATResourceString.CreateFormatString("No call number for the FmcDevice {0} available!", fmcDevice));
                        if (fmcDevice.Type.IsSoftphoneType())
                        {
                            return LineAddressNumber;
                        }

                        return new ATTCallNumber(assignedNo, CnoService);
                    });

                // This is read only when the FMC line carries XPO_NUMBER_AS_SIP_ACCOUNT.
                var sipSoftphone = new Lazy<ATTFmcSipSoftphoneData>(() =>
                {
                    var softphoneData = UserDataService.Instance.GetFmcSipSoftphoneData(fmcLine.ParentGuid);
                    return softphoneData;
                });

                // Item1 is the state currently on the line. Item2 is the current FMC data, fetched
                // only when first read.
                Tuple<enumFeatureStates, Lazy<ATTFmcData>> currentFmcData = GetFmcData(enumFeatureStates.ON);
                ATTFollowMe followMe = fmcDevice.GetFollowMe() ? ATTFollowMe.ON : ATTFollowMe.OFF;

                ATTFmcData fmcData = null;
                enumFeatureStates expectedState = enumFeatureStates.UNKNOWN;

                // Decision order: an active feature with device type None is switched off. An
                // inactive feature with a device type is switched on. An active feature with a
                // device type is re-sent as ON. An OFF state is re-sent as OFF.
                if (currentFmcData.Item1 == enumFeatureStates.ON && fmcDevice.Type == ATTFmcDeviceTypes.None)
                {
                    Log.FmcDeviceConfig.TRACE("Line:{0} - Set FMC feature to off and FollowMe to Ignore!", this);
                    fmcData = new ATTFmcData(enumFeatureStates.OFF, null, null, false, ATTFollowMe.Ignore, false);
                    expectedState = enumFeatureStates.OFF;
                }                
                // FMC not currently active but should be
                else if (currentFmcData.Item1 != enumFeatureStates.ON && fmcDevice.Type != ATTFmcDeviceTypes.None)
                {
                    Log.FmcDeviceConfig.TRACE("Line:{0} - Set FMC feature to on and FollowMe to {1}!", this, followMe);
                    bool isSoftphone = fmcDevice.Type.IsSoftphoneType();
                    if (isSoftphone)
                    {
                        // Due to new config changes(5.9) the Username/Password fields should not be filled, as they are now retrieved (and right type generated) by ATTFmcData ctor.
                        // Otherwise, the new implementation would need to completely replace the current code, which hasn't been updated yet.
                        fmcData = new ATTFmcData(enumFeatureStates.ON, LineAddressNumber, null, fmcDevice.GetFollowMe(), followMe, isSoftphone);
                    }
                    else
                    {                        
                        // Due to new config changes(5.9) the Username/Password fields should not be filled, as they are now retrieved (and right type generated) by ATTFmcData ctor.
                        // Otherwise, the new implementation would need to completely replace the current code, which hasn't been updated yet.
                        fmcData = new ATTFmcData(enumFeatureStates.ON, cnoDev.Value, null, fmcDevice.GetFollowMe(), followMe, isSoftphone);
                    }

                    // Device flags go only into ON payloads; the OFF payloads built here never
                    // carry them.
                    fmcData.FmcDeviceFlags = fmcDevice.FmcDeviceFlags;

                    expectedState = enumFeatureStates.ON;
                }
                // FMC state does not need to be changed
                else if (currentFmcData.Item1 == enumFeatureStates.ON)
                {
                    // Pessimistic approach, since LdapNo and XpNo need to be evaluated
                    var followMeChanged = (currentFmcData.Item2.Value.FollowMeState == ATTFollowMe.OFF == fmcDevice.GetFollowMe());
                    
                    // OND-555: Backport from Win2016: Changed the LdapNo check to use the non-existing faster(.GetSerializedXml() is expensive) Property on Soft Phone                    
                    if (!cnoDev.Value.IsEmpty || followMeChanged)
                    {
                        // The FollowMe test above evaluates left to right: (current state == OFF)
                        // == stored flag. A current OFF with stored true gives true, and so does a
                        // current ON or Ignore with stored false.
                        Log.FmcDeviceConfig.TRACE("Line:{0} - Set FMC feature to on and FollowMe to {1}!", this, followMe);
                        // Redmine 31421: ATTFmcData needs to be properly filled when fmcDevice is SoftPhone Type
                        // It needs to contain the ForwardNumber property to point to the fmcLine call address.
                        // After the above change this needs to be added, since the LdapNo change will let the system do SetForwardingData.
                        bool isSoftphone = fmcDevice.Type.IsSoftphoneType();
                        if (isSoftphone)
                        {
                            fmcData = new ATTFmcData(enumFeatureStates.ON, LineAddressNumber, null, fmcDevice.GetFollowMe(), followMe, isSoftphone);
                            fmcData.FallbackNumber = cnoDev.Value; // Since the cnoDev is Empty and AnyDevice will lost the args.PhoneNumber, we need to set the fallback number.
                        }
                        else
                        {
                            fmcData = new ATTFmcData(enumFeatureStates.ON, cnoDev.Value, null, fmcDevice.GetFollowMe(), followMe, isSoftphone);
                        }
                        fmcData.FmcDeviceFlags = fmcDevice.FmcDeviceFlags;
                        
                        expectedState = enumFeatureStates.ON;
                    }
                }
                else if (currentFmcData.Item1 == enumFeatureStates.OFF)
                {
                    expectedState = enumFeatureStates.OFF;
                    // This branch is reached only with device type None, because OFF with a device
                    // type is handled by the ON branch above. The stored FollowMe values are kept
                    // in the payload.
                    fmcData = new ATTFmcData(expectedState, LineAddressNumber, null, fmcDevice.GetFollowMe(), followMe, false);
                }

                // If no branch above chose a state, OFF is sent.
                if (expectedState == enumFeatureStates.UNKNOWN)
                {
                    expectedState = enumFeatureStates.OFF;
                    fmcData = new ATTFmcData(expectedState, LineAddressNumber, null, false, followMe, false);
                }

                // Make sure that the SIP-Account is delivered with the FMC Data
                if ((fmcLine.VirtualLineFlags & ATVirtualLine_Flags.XPO_NUMBER_AS_SIP_ACCOUNT) != 0)
                {
                    // The SIP account is attached to whichever payload was chosen, OFF payloads
                    // included.
                    fmcData.SipUserName = sipSoftphone.Value.UserName;
                    fmcData.SipPassword = sipSoftphone.Value.Password;
                }
                // The counter is raised on a local copy and stored only after SetFeature returns.
                // A run that throws leaves it unchanged, so the next run reuses the same tag.
                // Example: a counter of 7 sends the tag "server8" and stores 8.
                var fmcSyncCounter = this.m_fmcSyncCounter + 1;
                fmcData.Tag = string.Format("server{0}", fmcSyncCounter);
                String newFmcData = String.Empty;
                fmcData.SerializeData(ref newFmcData, CnoService);
                Log.FmcDeviceConfig.TRACE(() => $"Line:{this} - FMC data sync={fmcSyncCounter}: {newFmcData}!");

                // Always set the FMC data, since, when we check the data
                // ALSO the settings could be different, in which case they would not
                // be set at all. Now we are pushing settings again always, which
                // could fix things.
                SetFeature(enumFeatures.FEATURE_FORWARDDATA, expectedState, newFmcData, null);
                // This is reached only when serialization and SetFeature did not throw.
                this.m_fmcSyncCounter = fmcSyncCounter;
            }
            catch (Exception ex)
            {
                Log.FmcDeviceConfig.ERROR("Line:{0} - Exception: {1}", this, ex);
            }
        }
        #endregion

        #region Agent OND

        internal bool IsAgentONDEnabled
        {
            get
            {
                // Any exception while reading the PBX type or the flags, including from the PBX
                // section lookup, reports the feature as disabled.
                try
                {
                    // A missing proxy or caps falls back to the default PBX type value. It counts
                    // as supported only if that value is in s_agentONDSupported.
                    if (!s_agentONDSupported.Contains((m_phoneCmdProxy?.Caps?.PBXType).GetValueOrDefault()))
                        return false;

                    // check attribute of ATTPBXLineObjectSerial
                    // Should always be empty
                    int flags = Caps.GetVarConfigInt("AgentONDFlags", -1);
                    // -1 means the line-level attribute is absent. Only then is the PBX section
                    // consulted, where an absent attribute defaults to 0.
                    if (flags == -1)
                    {
                        // if attribute is empty check attribute defined in the PBX section
                        ATTVarConfigObjectSerial var = m_phoneCmdProxy.Caps.FindPBXLineVarConfig(Caps.PBXLineVarConfigGuid);
                        flags = var.GetVarConfigInt("AgentONDFlags", 0);
                    }

                    // if != 0 Agents can use AnyDevice Function
                    return flags != 0;
                }
                catch { }
                return false;
            }
        }
    
        /// <summary>
        /// Returns Dictionary with keys needed to 'undo' agent ONDs stored on Pbx.
        /// </summary>
        static Dictionary<string, string> GetEmptyAgentONDKeys()
        {
            // Every key of every tuple maps to an empty string, and null tuple entries are
            // skipped. Dictionary.Add throws on a repeated key, so key names must be distinct
            // across all tuples.
            Dictionary<string, string> ondKeys = new Dictionary<string, string>();
            foreach (var ondTuple in s_agentONDKeys.Values)
            {
               if (ondTuple.Item1 != null)
                    ondKeys.Add(ondTuple.Item1, string.Empty);
                if (ondTuple.Item2 != null)
                    ondKeys.Add(ondTuple.Item2, string.Empty);
                if (ondTuple.Item3 != null)
                    ondKeys.Add(ondTuple.Item3, string.Empty);    
            }
            return ondKeys;
        }

        /// <summary>
        /// Returns the 'full' OND key for the given base key (AD, OND or AD2).
        /// The 'full' key consists of the key prefix and a one digit key suffix indicating status.
        /// e.g. OND_Key_ONENUMBER + "0" indicates agentOND on Extension "0"
        /// The status can be not set (empty string is used to disable the OND) or set ('1' is used for AnyDevice-status if set)
        /// </summary>
        /// <param name="a_baseKey">Base key (key prefix) without suffix, e.g. AD, OND, AD2
        /// -> these keys correspond to OND_Key_ANYDEVICE, OND_Key_ONENUMBER and OND_Key_ANYDEVICE_SOFTPHONE.</param>
        /// <param name="a_followMe">The value false/true can be used for keys of type OND 
        /// to indicate, whether the fmc value is true or false.</param>
        static string GetAgentONDKey(string a_baseKey, bool?a_followMe = null)
        {
            // Examples: OND_Key_ONENUMBER with true gives the base key plus "1", with false plus
            // "0", and with no value plus "2". OND_Key_ANYDEVICE_SOFTPHONE with no value returns
            // null, as does any unknown base key.
            switch (a_baseKey)
            {
                case OND_Key_ANYDEVICE_SOFTPHONE:
                    if (a_followMe.HasValue)
                        return a_baseKey + (a_followMe.Value ? "1" : "0");
                    break;
                case OND_Key_ANYDEVICE:
                case OND_Key_ONENUMBER:
                    if (a_followMe.HasValue)
                        return a_baseKey + (a_followMe.Value ? "1" : "0");
                    return a_baseKey + "2";                    
            }
            return null;
        }

        /// <summary>
        /// Returns the current Agent-OND-Number
        /// </summary>
        string GetAgentONDNumber()
        {
            // The number is read only while the active snapshot has LINE_OFFERING set. Otherwise,
            // or on any exception, the result is null.
            try
            {
                // get & validate LinePhoneSnapShot
                PhoneSnapShotClass linePhoneSnapShot = this.ActivePhoneSnapShot;

                // check preconditions to perform command
                if (linePhoneSnapShot != null && (((int)linePhoneSnapShot.LineState & LineState_Flags.LINE_OFFERING) != 0))
                {
                    // Get OND number standard way
                    string ondNumber;
                    IStrings ondKeysValues;
                    linePhoneSnapShot.GetAgentActivity(out ondNumber, out ondKeysValues);
                    return ondNumber;
                }
            }
            catch { }
            return null;
        }

        #endregion
    }
}
