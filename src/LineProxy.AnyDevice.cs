/*
 * Publishes a line's agent OND keys, reads agent ID and PIN, reads and writes FMC forwarding and
 * owner names, picks STUN/TURN servers, forwards softphone diagnostics, keep-alives and data
 * events, and switches softphone devices automatically. UpdateAgentONDKeys builds a key/value set
 * from the user's FMC data and sends it to the phone command object as an agent activity string.
 * On an FSF PBX it instead queues the same method on the user's CTI line. Automatic device
 * selection parks a TaskCompletionSource in m_handleSoftphoneAutoDeviceSelectionCompletion, so it
 * can be completed while the method waits; a timer cancels it after the configured timeout.
 * HasStateFlags reads m_stateFlags only under the m_muxStateFlags lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CALBEREL.Atlas;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.StunTurn;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Fmc;
using CALBEREL.Atlas.Telephony.PBX;
using CALBEREL.Atlas.Telephony.Softphone;

namespace CALBEREL.Atlas.Telephony
{
	public partial class LineProxy : IDebugObject
	{
		#region ANYDEVICE

		/// <summary>
		/// Finds the user's main FMC virtual line, then the main COMPHONE virtual line under the
		/// same parent, then that line's primary connection line. All lookups must succeed,
		/// otherwise it only traces and returns.
		/// </summary>
		private void UpdateAgentONDKeys()
		{
			try
			{
				if (m_phoneCmdProxy.Caps.PBXType == ATTPBXType.FSF)
				{
					VirtualLineProxy vlineFmc = this.FmcFindUserMainLineFromFmcLine(enumVirtualLineType.FMC);
					if (vlineFmc == null)
					{
						Log.FmcDeviceConfig.TRACE(() => $"Line:{this} - OND: No FMC vLine found!");
						return;
					}

					VirtualLineProxy vlineCTI = m_phoneCmdProxy.Root.FindUserMainVL(vlineFmc.ParentGuid, enumVirtualLineType.COMPHONE);
					if (vlineCTI == null)
					{
						Log.FmcDeviceConfig.TRACE(() => $"Line:{this} - OND: No CTI vLine found!");
						return;
					}

					LineProxy lineCTI = vlineCTI.FindPrimaryLC()?.Line;
					if (lineCTI == null)
					{
						Log.FmcDeviceConfig.TRACE(() => $"Line:{this} - OND: No CTI line found!");
						return;
					}

					// copy keys from the CTI-stuff

					lineCTI.m_fmcSyncQueue.EnqueueAction(lineCTI.UpdateAgentONDKeys);
					// The work is queued on the CTI line's own FMC sync queue, so the keys are
					// computed and sent by that line rather than this one.
					return; // UpdateAgentONDKeys get called from lineCTI
				}

				if (!this.IsInService || !this.IsAgentONDEnabled)
				{
					return;
				}

				VirtualLineProxy vline = m_phoneCmdProxy.Root.FindStaticVirtualLineProxy(this.Guid, enumVirtualLineType.COMPHONE);
				// Continues only when this line's static COMPHONE virtual line is the user's main
				// one, so secondary COMPHONE lines publish nothing.
				if (vline == null || vline != m_phoneCmdProxy.Root.FindUserMainVL(vline.ParentGuid, enumVirtualLineType.COMPHONE))
				{
					Log.FmcDeviceConfig.TRACE(() => $"Line:{this} - OND: No vLine found!");
					return;
				}

				// Every failed lookup below jumps to exit, so this default set from
				// GetEmptyAgentONDKeys is still sent in that case.
				Dictionary<string, string> ondKeys = GetEmptyAgentONDKeys();

				vline = m_phoneCmdProxy.Root.FindUserMainVL(vline.ParentGuid, enumVirtualLineType.FMC);
				if (vline == null)
				{
					Log.FmcDeviceConfig.TRACE(() => $"Line:{this} - OND: No FMC vLine found!");
					goto exit;
				}

				LineProxy lineFMC = vline.FindPrimaryLC()?.Line;
				if (lineFMC == null)
				{
					Log.FmcDeviceConfig.TRACE(() => $"Line:{this} - OND: No FMC line found!");
					goto exit;
				}

				var fmcStates = lineFMC.GetFmcData();
				if (fmcStates == null)
				{
					Log.FmcDeviceConfig.TRACE(() => $"Line:{this} - OND: No FMC-Data found!");
					goto exit;
				}

				// The any-device value is the raw call number of the FMC number. The follow-me
				// value is the configured follow-me forward number.
				string anyDeviceNumber = fmcStates.Item2.Value.FmcNumber.TryGetCallNumber(enumCallNumberFormat.CNO_RAW).Item1;
				string followMeNumber = fmcStates.Item2.Value.FollowMeFwdNr;

				// With Softphone set, all five keys get the follow-me number. Otherwise the
				// any-device keys get the FMC number, and the one-number keys get the follow-me
				// number only when FollowMe is true. Example: FollowMe true and no softphone gives
				// ANYDEVICE = FMC number and ONENUMBER = follow-me number.
				if (fmcStates.Item2.Value.Softphone)
				{
					ondKeys[GetAgentONDKey(OND_Key_ANYDEVICE)] = followMeNumber;
					ondKeys[GetAgentONDKey(OND_Key_ONENUMBER)] = followMeNumber;
					ondKeys[GetAgentONDKey(OND_Key_ANYDEVICE_SOFTPHONE, fmcStates.Item2.Value.FollowMe)] = followMeNumber;
					ondKeys[GetAgentONDKey(OND_Key_ANYDEVICE, fmcStates.Item2.Value.FollowMe)] = followMeNumber;
					ondKeys[GetAgentONDKey(OND_Key_ONENUMBER, fmcStates.Item2.Value.FollowMe)] = followMeNumber;
				}
				else
				{
					ondKeys[GetAgentONDKey(OND_Key_ANYDEVICE)] = anyDeviceNumber;
					ondKeys[GetAgentONDKey(OND_Key_ONENUMBER)] = fmcStates.Item2.Value.FollowMe ? followMeNumber : anyDeviceNumber;
					ondKeys[GetAgentONDKey(OND_Key_ANYDEVICE_SOFTPHONE, fmcStates.Item2.Value.FollowMe)] = anyDeviceNumber;
					ondKeys[GetAgentONDKey(OND_Key_ANYDEVICE, fmcStates.Item2.Value.FollowMe)] = anyDeviceNumber;
					ondKeys[GetAgentONDKey(OND_Key_ONENUMBER, fmcStates.Item2.Value.FollowMe)] = fmcStates.Item2.Value.FollowMe ? followMeNumber : anyDeviceNumber;
				}

				Log.FmcDeviceConfig.TRACE(() => $"Line:{this} - OND: FMC enabled: followMe={fmcStates.Item2.Value.FollowMe}, softphone={fmcStates.Item2.Value.Softphone}, cnoAnyDevice={anyDeviceNumber}, cnoFollowMe={followMeNumber}");

			// Each pair becomes the indexed options KeyN and ValueN under the ONENUMBER section.
			// Two entries give Key0, Value0, Key1 and Value1. With no entries, sActivity stays
			// null.
			exit:
				string sActivity = null;
				int nIndex = 0;
				foreach (var setting in ondKeys)
				{
					ATTCltRoot.AddOptionString(ref sActivity, OND_Key_ONENUMBER, $"Key{nIndex}", setting.Key);
					ATTCltRoot.AddOptionString(ref sActivity, OND_Key_ONENUMBER, $"Value{nIndex}", setting.Value);
					++nIndex;
				}

				m_phoneCmdProxy.PhoneCmd.SetAgentActivity(m_nLineID, "SetAgentONDKeys", sActivity);
			}
			catch (Exception exc)
			{
				// Exceptions are logged here and not rethrown, so a failed update leaves the
				// previously sent keys in place.
				Log.FmcDeviceConfig.ERROR("Line:{0} - Exception: {1}", this, exc);
			}
		}

		#endregion

		#region Agents

		/// <summary>
		/// Only the AAA PBX system yields an agent ID, read from private queue info. Every other
		/// system, and any exception, yields null.
		/// </summary>
		internal string GetCurrentAgentID()
		{
			try
			{
				switch (TelephonyConfigManager.Instance.PBXManager.PBXTypeToPBXSystem(m_phoneCmdProxy.Caps.PBXType))
				{
					case ATTPBXSystem.AAA:
						return (string)m_phoneCmdProxy.PhoneCmd.get_QueueInfo(this.LineID, enumQueueInfo.QI_PRIV_AGENTID);
				}
			}
			catch (Exception exc)
			{
				Log.Module.ERROR(exc);
			}

			return null;
		}

		/// <summary>
		/// Same rules as GetCurrentAgentID, but reads the private password entry.
		/// </summary>
		internal string GetCurrentAgentPIN()
		{
			try
			{
				switch (TelephonyConfigManager.Instance.PBXManager.PBXTypeToPBXSystem(m_phoneCmdProxy.Caps.PBXType))
				{
					case ATTPBXSystem.AAA:
						return (string)m_phoneCmdProxy.PhoneCmd.get_QueueInfo(this.LineID, enumQueueInfo.QI_PRIV_PASSW);
				}
			}
			catch (Exception exc)
			{
				Log.Module.ERROR(exc);
			}

			return null;
		}

		#endregion

		#region Fmc

		/// <summary>
		/// Forwarding data is kept per parent of the FMC virtual line. It returns an empty string
		/// when this line has no FMC virtual line.
		/// </summary>
		internal string GetFmcForwardData()
		{
			VirtualLineProxy vl = this.m_phoneCmdProxy.Root.FindStaticVirtualLineProxy(Guid, enumVirtualLineType.FMC);
			return vl != null ? TelephonyConfigManager.Instance.VirtualLineManager.GetFmcForwarding(vl.ParentGuid) : string.Empty;
		}

		/// <summary>
		/// Returns false without storing anything when no FMC virtual line exists.
		/// </summary>
		internal bool SetFmcForwardData(string a_fmcForwardData)
		{
			VirtualLineProxy vl = this.m_phoneCmdProxy.Root.FindStaticVirtualLineProxy(Guid, enumVirtualLineType.FMC);
			return vl != null && TelephonyConfigManager.Instance.VirtualLineManager.SetFmcForwarding(vl.ParentGuid, a_fmcForwardData);
		}

		/// <summary>
		/// Uses the configured display-name format for the owner when the format is not blank. If
		/// that yields a blank name, it falls back to the owner's plain display name. It returns
		/// null when there is no FMC virtual line.
		/// </summary>
		internal string GetFmcOwnerDisplayName()
		{
			VirtualLineProxy vl = this.m_phoneCmdProxy.Root.FindStaticVirtualLineProxy(Guid, enumVirtualLineType.FMC);
			string sOwnerDisplayName = null;
			if (vl != null)
			{
				string displayNameFormat = ConfigServices.FmcDisplayNameFormat;
				if (!String.IsNullOrWhiteSpace(displayNameFormat))
				{
					sOwnerDisplayName = GeneralSettingsManager.Format(displayNameFormat, null, null, Services.GetUser(vl.Owner), false);
				}
				if (String.IsNullOrWhiteSpace(sOwnerDisplayName))
				{
					sOwnerDisplayName = Services.GetUserDisplayName(vl.Owner);
				}
			}
			return sOwnerDisplayName;
		}

		/// <param name="a_call">(XPhone-GUID, Call-GUID, SIP-CallID), where
		/// XPhone-GUID identifies the Peer XPhone in FS-Passthrough-Config-Mode and
		/// Call-GUID identifies a Call belonging to the Conference Organizer</param>
		internal ATUri[] GetFmcStunTurnServerUris((Guid, Guid?, string)? a_call = null, bool a_calledFromFsGatewayPbx = false)
		{
			if (a_call == null)
			{
				// no current call available => do not add any STUN/TURN servers
				return s_emptyUriArray;
			}

			// EnableFsGatewayPbxStunTurn acts as a bit mask for gateway-PBX callers: 0x1 allows
			// STUN and 0x2 allows TURN. Zero disables both.
			if (a_calledFromFsGatewayPbx && ConfigServices.EnableFsGatewayPbxStunTurn == 0)
			{
				return s_emptyUriArray;
			}

			// The lookup is given both COMPHONE and FMC types.
			VirtualLineProxy vlFmc = m_phoneCmdProxy.Root.FindStaticVirtualLineProxy(Guid, enumVirtualLineType.COMPHONE, enumVirtualLineType.FMC);
			if (vlFmc == null)
			{
				// not a FMC entry => do not add any STUN/TURN servers
				return s_emptyUriArray;
			}

			ATGuid? organizer = null;
			// The conference organizer is looked up only when a call GUID or SIP call ID is
			// present. A SIP call ID that doesn't parse as a long, such as "abc", is passed as
			// null.
			if (a_call.Value.Item2 != null || !string.IsNullOrEmpty(a_call.Value.Item3))
			{
				ATGuid? guidClient = null;
				if (a_call.Value.Item2 != null)
				{
					guidClient = new ATGuid(a_call.Value.Item2.Value);
				}
				long? nSipCallId = null;
				if (!string.IsNullOrEmpty(a_call.Value.Item3) && long.TryParse(a_call.Value.Item3, out long nSipCallIdValue))
				{
					nSipCallId = nSipCallIdValue;
				}
				organizer = m_phoneCmdProxy.Root.ConferenceLine.FindConferenceOrganizer(guidClient, nSipCallId, false);
			}


			List<ATUri> entries = new List<ATUri>();

			// Callers that are not the gateway PBX always get STUN. Example: mask value 2 skips
			// this block but keeps TURN.
			if (!a_calledFromFsGatewayPbx || (ConfigServices.EnableFsGatewayPbxStunTurn & 0x1) != 0)
			{
				// add STUN for local users
				var avClient = ATStunTurnSettingsManager.Instance.GetDefaultStunUri(null, true);
				ATUri stun = avClient != null ? avClient.Value.UriStunServer : null;
				if (!ATUri.IsUriNullOrEmpty(stun))
				{
					entries.Add(stun);
				}
			}

			if (!a_calledFromFsGatewayPbx || (ConfigServices.EnableFsGatewayPbxStunTurn & 0x2) != 0)
			{

				// The organizer's GUID is tried before the line owner's. If neither yields a TURN
				// server, GetValueOrDefault supplies a default ATGuid.
				ATGuid guid = ConfigServices.GetFirstTurnServerGuidFromTelephonyTemplate(new ATGuid?[] {
					// a) preferred guid of the organizer of the current/active call
					organizer,
					// b) guid of the line owner
					vlFmc.Owner }).GetValueOrDefault();

				// add TURN
				var avGuidTelephony = ATStunTurnSettingsManager.Instance.GetStunTurnUri(guid);
				ATUri turn = avGuidTelephony != null ? avGuidTelephony.Value.UriStunServer : null;
				if (!ATUri.IsUriNullOrEmpty(turn))
				{
					entries.Add(turn);
				}
			}



			// The result holds zero, one or two URIs, with STUN before TURN when both exist.
			return entries.ToArray();
		}

		#endregion

		/// <summary>
		/// Returns null when no FS gateway line belongs to this line, or when any exception occurs.
		/// </summary>
		internal (DateTime DateTimeUtc, string Diagnostic)[] GetSoftphoneDiagnostics(ATGuid a_clientGuid, ATGuid a_guidCall, string a_sOptions)
		{
			try
			{
				FsFmcLine fsLineInfo = m_phoneCmdProxy.PbxFsGatewayLine(Guid);
				if (fsLineInfo == null)
				{
					return null;
				}

				var diagnostics = fsLineInfo.GetSoftphoneDiagnostics(a_clientGuid.Guid, a_guidCall.Guid, a_sOptions);
				return diagnostics;
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Does nothing without an FS gateway line. All exceptions are swallowed.
		/// </summary>
		internal void SoftphoneKeepAlive(ATGuid a_clientGuid, string a_sOptions)
		{
			try
			{
				FsFmcLine fsLineInfo = m_phoneCmdProxy.PbxFsGatewayLine(Guid);
				fsLineInfo?.SoftphoneKeepAlive(a_clientGuid.Guid, a_sOptions);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Raises the softphone data event on every connection of this line.
		/// </summary>
		internal void FireOnSoftphoneData(long a_eventId, ATTSoftphoneData a_data)
		{
			foreach (LineConnection lc in AllLCs)
			{
				lc.FireOnSofthoneData(a_eventId, a_data);
			}
		}

		internal async Task<bool> HandleSoftphoneAutoDeviceSelectionAsync((Guid Guid, string CallNr, bool IsLocal, DateTime StartTime, int SelectableDevices, bool HasPrimeAppCall) a_dialingDevice, (int CurrentDevice, int PeerConnections) a_activeDevice)
		{
			TaskCompletionSource<bool> tcs = null;
			try
			{
				VirtualLineProxy vline = m_phoneCmdProxy.Root.FindStaticVirtualLineProxy(Guid, enumVirtualLineType.FMC);
				if (vline == null)
				{
					Log.FmcDeviceConfig.TRACE(() => $"Line:{this} - No FMC vLine found!");
					return false;
				}

				// check current dialing/active devices
				ATTFmcDeviceTypes dialingDevice = (ATTFmcDeviceTypes)a_dialingDevice.SelectableDevices;
				if (dialingDevice != ATTFmcDeviceTypes.SoftphoneClient && dialingDevice != ATTFmcDeviceTypes.SoftphoneWebRTC)
				{
					Log.FmcDeviceConfig.WARNING(() => $"Line:{this} - Dialing device not supported: {dialingDevice}");
					return false;
				}

				ATTFmcDeviceTypes activeDevice = (ATTFmcDeviceTypes)a_activeDevice.CurrentDevice;
				if (activeDevice != ATTFmcDeviceTypes.SoftphoneClient && activeDevice != ATTFmcDeviceTypes.SoftphoneWebRTC)
				{
					Log.FmcDeviceConfig.WARNING(() => $"Line:{this} - Active device not supported: {activeDevice}");
					return false;
				}
				if (activeDevice == dialingDevice)
				{
					// nothing to do - active device is identical to peer dialing device
					return false;
				}

				// now check whether we have to change the softhone client device
				ATTFmcDeviceList deviceList = TelephonyConfigManager.Instance.VirtualLineManager.GetFmcDeviceList(vline.Owner);
				ATTFmcAutoDeviceSelection? autoDeviceSelection = deviceList?.SoftphoneAutoDeviceSelection;
				// No device list, or a selection mode of None, means no switch.
				if (deviceList == null || autoDeviceSelection == ATTFmcAutoDeviceSelection.None)
				{
					// nothing to do
					return false;
				}

				// Switching requires both softphone types to be available on the device list.
				if (!deviceList.IsTypeAvailable(ATTFmcDeviceTypes.SoftphoneClient) || !deviceList.IsTypeAvailable(ATTFmcDeviceTypes.SoftphoneWebRTC))
				{
					// auto device selection is requested, but a FMC-line does not have softphone clients of both softphone types are configured
					return false;
				}

				ATTFmcDeviceTypes selectedDevice = ATTFmcDeviceTypes.None;
				// DialUsedDevice always follows the dialing device. DialPara4ElseWhisper picks
				// WebRTC only when WebRTC dials and there are no peer connections.
				// DialPara64ElseWhisper picks WebRTC whenever WebRTC dials. DialPara4ElseBusy
				// picks the client only when the client dials. Example: WebRTC dials with one peer
				// connection under DialPara4ElseWhisper, so nothing is selected and the method
				// returns false.
				switch (autoDeviceSelection)
				{
					case ATTFmcAutoDeviceSelection.DialUsedDevice:
						selectedDevice = dialingDevice;
						break;

					case ATTFmcAutoDeviceSelection.DialPara4ElseWhisper:
						if (dialingDevice == ATTFmcDeviceTypes.SoftphoneWebRTC && a_activeDevice.PeerConnections == 0)
						{
							selectedDevice = ATTFmcDeviceTypes.SoftphoneWebRTC;
						}
						break;

					case ATTFmcAutoDeviceSelection.DialPara64ElseWhisper:
						if (dialingDevice == ATTFmcDeviceTypes.SoftphoneWebRTC)
						{
							selectedDevice = ATTFmcDeviceTypes.SoftphoneWebRTC;
						}
						break;

					case ATTFmcAutoDeviceSelection.DialPara4ElseBusy:
						if (dialingDevice == ATTFmcDeviceTypes.SoftphoneClient)
						{
							selectedDevice = ATTFmcDeviceTypes.SoftphoneClient;
						}
						break;
				}

				if (selectedDevice != ATTFmcDeviceTypes.None)
				{
					Log.FmcDeviceConfig.TRACE(() => $"AutoDeviceSelection for user {Services.GetUserDisplayName(vline.Owner)} on line '{this.Caps.Name}/{this.Caps.LineAddress}' from {activeDevice} to {selectedDevice} (dialing={dialingDevice})");
					// After the device is set, the method registers a completion source and waits
					// on it. It returns true once the source completes, whatever bool it carries.
					TelephonyConfigManager.Instance.VirtualLineManager.SetFmcDevice(vline.Owner, selectedDevice);

					tcs = new TaskCompletionSource<bool>();
					m_handleSoftphoneAutoDeviceSelectionCompletion.Add(tcs);

					// When the timeout fires, it cancels the source. The await then throws, and
					// the catch below logs and rethrows.
					_ = Task.Delay(ConfigServices.SoftphoneAutoDeviceSelectionTimeout).ContinueWith(t => tcs.TrySetCanceled());
					await tcs.Task.ConfigureAwait(false);
					m_handleSoftphoneAutoDeviceSelectionCompletion.Remove(tcs);
					return true;
				}

				return false;
			}
			catch (Exception exc)
			{
				Log.FmcDeviceConfig.ERROR(exc);
				throw;
			}
			finally
			{
				// On every path that created a completion source, including exceptions, it is
				// removed from the list and cancelled. TrySetCanceled has no effect on a source
				// that has already completed.
				if (tcs != null)
				{
					m_handleSoftphoneAutoDeviceSelectionCompletion.Remove(tcs);
					tcs.TrySetCanceled();
				}
			}
		}

		#region LineStateFlags

		public bool HasStateFlags(LineStateFlags a_flags)
		{
			lock (m_muxStateFlags)
			{
				// Returns true if any of the given flags is set, not only when all are. Example:
				// asking for A|B when only B is set returns true.
				return (m_stateFlags & a_flags) != LineStateFlags.NONE;
			}
		}

		#endregion
	}

}
