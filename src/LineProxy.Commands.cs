/*
 * Implements the call-control commands of a line and the path that tears a line down. Each command
 * first requires the line to be open, builds an option string with the ATTCltRoot helpers (mostly
 * carrying the caller's async data), resolves call guids to call handles with FindCall, and sends
 * the request to m_phoneCmdProxy.PhoneCmd, some of them wrapped in ExecuteLineOperation. Call data
 * given with a dial or transfer is stored under the caller's key with AddCallInfoCallData after
 * the request is sent. InternalClose clears state flags, releases calls and the active snapshot,
 * records the last error and notifies every line connection, with most steps in their own try
 * block so that one failure does not stop the rest.
 */
#define NO_XCC_vB1
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.PBX;
using CALBEREL.Atlas.TPL;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace CALBEREL.Atlas.Telephony
{
	public partial class LineProxy : IDebugObject
	{
		/// <summary>
		/// Close reasons above OutOfService really close the line, and reasons above CloseWait also
		/// detach it from the phone command proxy; OutOfService itself leaves the line open. A null
		/// a_sText means no new error text is supplied, while a non-null text is wrapped into a
		/// close or out-of-service message and stored as the last error.
		/// </summary>
		private void InternalClose(enumTelErrors a_nError, string a_sText, enumServiceChangeReason a_nReason, LineCloseReason a_nCloseReason, bool a_bFireLineCloseEvent, bool a_bFireOutOfServiceEvent)
		{
			System.Tuple<enumFeatureStates, Lazy<ATTFmcData>> activeFmcData;
			bool bOpen = false;
			bool bWasOpen = IsOpen;

			if( a_sText != null )
			{
				// Empty text with a nonzero reason becomes the reason's text, so it is wrapped
				// below like any other message.
				if( a_sText.Length == 0 && a_nReason != 0 )
				{
					a_sText = Services.EnumToText(a_nReason);
				}
				if( a_sText.Length > 0 )
				{
					// A real close, or a line that was not open, gets the close message; an
					// out-of-service on an open line gets the out-of-service message.
					if( a_nCloseReason > LineCloseReason.OutOfService || !bWasOpen )
					{
						a_sText = ResX.Ids_Ex_line_Close(m_caps.Name, a_sText);
					}
					else
					{
						a_sText = ResX.Ids_Ex_line_OutOfService(m_caps.Name, a_sText);
					}
				}
				else
				{
					// Empty text and a zero reason clear the previous error, but the empty text is
					// still non-null and is stored again by SetLastError below.
					ResetLastError();
				}
			}

			try
			{
				if( a_nCloseReason > LineCloseReason.OutOfService )
				{
					// Closing
					Log.PBXControl.WriteLine(LogContext("InternalClose"), "closing line '{0}'", Caps.Name);
					// bOpen is true only when the line was open and is being closed here; it
					// decides whether the PBX close command is sent and which events the
					// connections get.
					bOpen = bWasOpen;
					RemoveStateFlags(LineStateFlags.Open);
					m_time = DateTime.MinValue;

					if( a_nCloseReason > LineCloseReason.CloseWait )
					{
						// completely closing with removed all events
						m_phoneCmdProxy.RemoveLine(this);
						// The reopen flags are dropped only on a full close, together with removal
						// from the phone command proxy.
						RemoveStateFlags(LineStateFlags.ReopenMask);
					}
				}
			}
			catch { }

			// On Remove with an FS gateway, a line whose FMC data has a follow-me forward number
			// gets a device sync queued; the lambda captures activeFmcData and reads it when the
			// queue runs it.
			if( m_phoneCmdProxy.PbxFsGateway != null && a_nCloseReason == LineCloseReason.Remove )
			{
				activeFmcData = GetFmcData();
				if( !string.IsNullOrEmpty(activeFmcData?.Item2?.Value.FollowMeFwdNr) )
				{
					m_fmcSyncQueue.EnqueueAction(() =>
					{
						// Sync info to device and rerun sync job if contactphone has changed
						FmcDeviceUpSync((false, activeFmcData.Item2.Value.FollowMeFwdNr));
					});
				}
			}

			// fire snapshot
			PhoneSnapShotEvent activeSnapShot = null;
			try
			{
				// Calls are released and cleared and the snapshot is taken out under
				// m_muxActiveSnapShot, so the snapshot can be marked out of service and handed to
				// connections after the lock is left.
				lock( m_muxActiveSnapShot )
				{
					CallInfo.Release(m_listCalls.ValuesDeepCopy);
					m_listCalls.Clear();
					m_listRecentCalls.Clear();
					activeSnapShot = m_activeSnapShot;
					m_activeSnapShot = null;
				}
				if( bOpen )
				{
					// The PBX close command is sent only for a line that was open and is really
					// closing.
					m_phoneCmdProxy.Job2_PhoneCmdLineClose(this, m_nLineID);
				}
			}
			catch { }

			if( activeSnapShot != null )
			{
				activeSnapShot.SetOutOfService(-1, true);
			}

			// With null text, a nonzero reason makes the listeners receive the previously stored
			// error text. Otherwise the error flag depends on state: still open means out of
			// service, closed here or close event requested means line close, anything else is
			// other.
			if( a_sText == null )
			{
				if( a_nReason != 0 )
				{
					a_sText = m_lastErrorText;
				}
			}
			else if( IsOpen )
			{
				SetLastError(a_nError, a_sText, a_nReason, LineStateFlags.LastErrorOutOfService);
			}
			else if( bOpen || a_bFireLineCloseEvent )
			{
				SetLastError(a_nError, a_sText, a_nReason, LineStateFlags.LastErrorLineClose);
			}
			else
			{
				SetLastError(a_nError, a_sText, a_nReason, LineStateFlags.LastErrorOther);
			}

			bool bKeepPhoneEvents = true;
			// PhoneEventsEnabled is cleared in every case except an out-of-service with eBusy
			// while the PBX still reports the line open.
			if( a_nCloseReason == LineCloseReason.OutOfService && m_phoneCmdProxy.IsLineOpen(LineID) && a_nError == enumTelErrors.eBusy )
			{
				// Server busy maintaining services so do not remove phone events
				bKeepPhoneEvents = false;
			}

			if( bKeepPhoneEvents )
			{
				RemoveStateFlags(LineStateFlags.PhoneEventsEnabled);
			}

			if( a_nCloseReason > LineCloseReason.OutOfService )
			{
				// A real close clears all open and service flags, not only the Open flag removed
				// earlier.
				RemoveStateFlags(LineStateFlags.Open | LineStateFlags.OpenCalled | LineStateFlags.OpenSuccess | LineStateFlags.OpenInService | LineStateFlags.CallControlOutOfService | LineStateFlags.PhoneOutOfService | LineStateFlags.PhoneInService);
			}

			// Per connection: a closed line fires OnLineClose, carrying the reason only when a
			// close event was requested; otherwise open connections get the snapshot, or, without
			// an out-of-service event, the virtual line state is reset. The out-of-service event
			// is added on every path except the requested close event.
			foreach( LineConnection lc in AllLCs )
			{
				try
				{
					if( bOpen && a_bFireLineCloseEvent )
					{
						lc.FireOnLineClose(a_nError, a_sText, a_nReason, a_nCloseReason);
					}
					else
					{
						if( bOpen )
						{
							lc.FireOnLineClose(a_nError, a_sText, 0, a_nCloseReason);
						}
						else if( activeSnapShot != null && lc.IsOpen )
						{
							lc.FireOnPhoneSnapShot(activeSnapShot);
						}
						else if( !a_bFireOutOfServiceEvent )
						{
							lc.VirtualLine.ResetLineState(Guid);
						}

						if( a_bFireOutOfServiceEvent )
						{
							lc.FireOnOutOfService(a_nError, LastError, a_nReason);
						}
					}
				}
				catch { }
			}

			try
			{
				// The license for this line is freed when the phone command proxy's caps report it
				// disabled.
				if( !m_phoneCmdProxy.Caps.Enabled )
				{
					LicenseManager.Instance.FreeLicense(null, Guid, true);
				}
			}
			catch { }
		}

		public bool IsOpen
		{
			get
			{
				return HasStateFlags(LineStateFlags.Open);
			}
		}

		public bool IsInService
		{
			get
			{
				// The snapshot is read once into a local so the null check and the state test see
				// the same object.
				PhoneSnapShotEvent activeSnapShot = ActiveSnapShot;
				return activeSnapShot != null ? ((activeSnapShot.SnapShot.LineState & enumLineStates.eInService) != enumLineStates.eNone) : false;
			}
		}

		public bool IsConferenceLine
		{
			get
			{
				bool b;
				// The result is cached in m_conferenceLine once a provider is known; a null
				// provider is not cached, so it is asked again next time.
				if( m_conferenceLine != null )
				{
					return (bool)m_conferenceLine;
				}
				string sProv = m_phoneCmdProxy.Root.GetLineProvider(Caps, this);
				if( sProv == null )
				{
					return false;
				}

				b = sProv == "fs;conference";
				m_conferenceLine = b;
				return b;
			}
		}


		public string ProviderInfo
		{
			get
			{
				return m_phoneCmdProxy.Root.GetLineProvider(Caps, this) ?? string.Empty;
			}
		}


		public string AuthenticationAccount
		{
			get
			{
				try
				{
					IProperty pVal = null;
					// The account is read only for providers starting with "bs" on a line the PBX
					// reports open; any exception yields null.
					if( ProviderInfo.StartsWith("bs") && m_phoneCmdProxy.IsLineOpen(LineID) )
					{
						pVal = m_phoneCmdProxy.PhoneCmd.Lines[LineID][(object)"BSUserId0"];
					}
					return pVal?.Value as string;
				}
				catch { }

				return null;
			}
		}

		public bool IsOutOfServiceWithError
		{
			get
			{
				// Requires the line not in service and some last-error flag set. A service reason
				// matching m_svcErrorMask, or any error number, counts as an error, except eBusy
				// with empty text, which returns false.
				if( !IsInService && HasStateFlags(LineStateFlags.LastErrorMask) )
				{
					// Checking Services
					if( (m_lastErrorReasonOutOfService & m_svcErrorMask) != 0 )
					{
						return true;
					}

					// Checking Text and Error
					if( m_lastErrorNumber != enumTelErrors.eNone )
					{
						string sText = m_lastErrorText;
						if( m_lastErrorNumber == enumTelErrors.eBusy && (sText == null || sText.Length == 0) )
						{
							return false;
						}

						return true;
					}
				}
				return false;
			}
		}

		public DateTime OpenTime
		{
			get
			{
				return m_time;
			}
		}

		public void MakeCall(string a_number, bool a_bIncognito, string a_sUserUserInfo, string a_sCallData, string a_sKey, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			string options;
			// A CallingPartyID from the call data wins over incognito; incognito alone sends an
			// empty CallingPartyID.
			string sCLIP = ATTCltRoot.GetOptionString(a_sCallData, "CallingPartyID");
			options = "";
			if( !string.IsNullOrWhiteSpace(sCLIP) )
			{
				ATTCltRoot.AddOptionString(ref options, "CallingPartyID", sCLIP);
			}
			else if( a_bIncognito )
			{
				ATTCltRoot.AddOptionString(ref options, "CallingPartyID", "");
			}

			if( a_sUserUserInfo != null && a_sUserUserInfo.Length > 0 )
			{
				ATTCltRoot.AddOptionString(ref options, "UserUserInfo", a_sUserUserInfo);
			}
			ATTCltRoot.AddOptionString(ref options, "Key", a_sKey);
			ATTCltRoot.AddOptionString(ref options, "AsyncData", a_sAsyncDataAtlas);
			ATTCallData callData = null;
			// Call data is stored only when non-empty, and only after the dial request has been
			// issued.
			if( a_sCallData?.Length > 0 )
			{
				callData = new ATTCallData((object)a_sCallData, CnoService);
			}

			ExecuteLineOperation(() =>
			{
				m_phoneCmdProxy.PhoneCmd.Dial(m_nLineID, 0, a_number, (object)options);
			}, "MakeCall");

			if( callData != null )
			{
				AddCallInfoCallData(a_sKey, callData);
			}
		}

		public void MakePredictiveCall(string a_numberA, string a_numberB, bool a_bIncognito, string a_sUserUserInfo, string a_sCallData, string a_sKey, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			string options = "";
			if( a_bIncognito )
			{
				ATTCltRoot.AddOptionString(ref options, "CallingPartyID", "");
			}
			if( a_sUserUserInfo != null && a_sUserUserInfo.Length > 0 )
			{
				ATTCltRoot.AddOptionString(ref options, "UserUserInfo", a_sUserUserInfo);
			}
			// Number A is dialled with an attended-transfer action targeting number B.
			ATTCltRoot.AddOptionInt(ref options, "TransferAction", (int)enumTransferActions.eTransferActionAttendedTransfer);
			ATTCltRoot.AddOptionString(ref options, "TransferActionTargetString", a_numberB);
			ATTCltRoot.AddOptionString(ref options, "Key", a_sKey);
			ATTCltRoot.AddOptionString(ref options, "AsyncData", a_sAsyncDataAtlas);

			ExecuteLineOperation(() =>
			{
				m_phoneCmdProxy.PhoneCmd.Dial(m_nLineID, 0, a_numberA, (object)options);
			}, "MakePredictiveCall");


			// Unlike MakeCall, call data is created even when a_sCallData is null or empty.
			ATTCallData cdata = new ATTCallData((object)a_sCallData, CnoService);
			cdata.PredictiveNumberA = CreateNumber(a_numberA, true);
			cdata.PredictiveNumberB = CreateNumber(a_numberB, true);
			AddCallInfoCallData(a_sKey, cdata);
		}


		public void MakeAssistedCall(LineConnection a_source, string a_numberA, string a_numberB, string a_numberCLIP, enumAssistedDialFlags a_nAssistedDialFlags, int a_secondsAssistedDialTimeout, string a_sUserUserInfo, string a_sCallData, string a_sKey, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}
			// check for proprietary compatibility settings
			if(	((ATTPBXType.XbosProminet) == this.PBX.Caps.PBXType && (ConfigServices.CompatibilityFlags & 1) != 0)
				|| (ATTPBXType.XbosProminet != this.PBX.Caps.PBXType && (ConfigServices.CompatibilityFlags & 2) != 0) )
			{
				// make predictive call
				MakePredictiveCall(a_numberA, a_numberB, a_numberCLIP != null && a_numberCLIP.Length == 0, a_sUserUserInfo, a_sCallData, a_sKey, a_sAsyncDataAtlas);
				return;
			}

			// build assisted dial call command
			string options = "";
			// A non-null CLIP is passed even when empty.
			if( a_numberCLIP != null )
			{
				ATTCltRoot.AddOptionString(ref options, "CallingPartyID", a_numberCLIP);
			}
			if( a_sUserUserInfo != null && a_sUserUserInfo.Length > 0 )
			{
				ATTCltRoot.AddOptionString(ref options, "UserUserInfo", a_sUserUserInfo);
			}
			ATTCltRoot.AddOptionString(ref options, "AssistedDialNumber", a_numberA);
			ATTCltRoot.AddOptionInt(ref options, "AssistedDialFlags", (int)a_nAssistedDialFlags);
			ATTCltRoot.AddOptionInt(ref options, "AssistedDialTimeout", a_secondsAssistedDialTimeout);
			ATTCltRoot.AddOptionString(ref options, "Key", a_sKey);
			ATTCltRoot.AddOptionString(ref options, "AsyncData", a_sAsyncDataAtlas);

			// call
			ExecuteLineOperation(() =>
			{
				// Number B is the number dialled, while number A travels as AssistedDialNumber in
				// the options.
				m_phoneCmdProxy.PhoneCmd.Dial(m_nLineID, 0, a_numberB, (object)options);
			}, "MakeAssistedCall");


			ATTCallData cdata = new ATTCallData((object)a_sCallData, CnoService);
			cdata.AssistedNumberA = CreateNumber(a_numberA, true);
			cdata.AssistedNumberB = CreateNumber(a_numberB, true);
			AddCallInfoCallData(a_sKey, cdata);
		}


		public void Dial(ATGuid a_guidCall, string a_number, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			string options = "";
			ATTCltRoot.AddOptionString(ref options, "AsyncData", a_sAsyncDataAtlas);
			ExecuteLineOperation(() =>
			{
				// Digits are dialled on the existing call resolved from a_guidCall rather than on
				// a new call.
				m_phoneCmdProxy.PhoneCmd.Dial(m_nLineID, FindCall(a_guidCall, false), a_number, (object)options);
			}, "Dial");
		}

		public void GenerateDigits(ATGuid a_guidCall, string a_number, string a_sOptions, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			if( a_sOptions == null )
			{
				a_sOptions = "";
			}
			// The caller's options are extended, and GenerateDigits=1 marks the request.
			ATTCltRoot.AddOptionInt(ref a_sOptions, "GenerateDigits", 1);
			ATTCltRoot.AddOptionString(ref a_sOptions, "AsyncData", a_sAsyncDataAtlas);
			ExecuteLineOperation(() =>
			{
				m_phoneCmdProxy.PhoneCmd.Dial(m_nLineID, FindCall(a_guidCall, false), a_number, (object)a_sOptions);
			}, "GenerateDigits");
		}

		public void Drop(ATGuid a_guidCall, string a_sUserUserInfo, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			int hCall = FindCall(a_guidCall, true);
			// A zero handle means the call is unknown, so success is reported with no data and
			// nothing is sent to the PBX.
			if( hCall == 0 )
			{
				// Call not found => empty Drop event
				FireOnSuccess(null, null, a_sAsyncDataAtlas);
				return;
			}

			string options = "";
			if( a_sUserUserInfo != null && a_sUserUserInfo.Length > 0 )
			{
				ATTCltRoot.AddOptionString(ref options, "UserUserInfo", a_sUserUserInfo);
			}
			ATTCltRoot.AddOptionString(ref options, "AsyncData", a_sAsyncDataAtlas);
			m_phoneCmdProxy.PhoneCmd.Drop2(hCall, (object)options);
		}

		public void ClearCall(ATGuid a_guidCall, string a_sUserUserInfo, string a_sOptions, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			int hCall = FindCall(a_guidCall, true);
			if( hCall == 0 )
			{
				// Call not found => empty Drop event
				FireOnSuccess(null, null, a_sAsyncDataAtlas);
				return;
			}

			if( a_sOptions == null )
			{
				a_sOptions = "";
			}
			if( a_sUserUserInfo != null && a_sUserUserInfo.Length > 0 )
			{
				ATTCltRoot.AddOptionString(ref a_sOptions, "UserUserInfo", a_sUserUserInfo);
			}

			// ClearCall=1 in the options distinguishes this from a plain Drop on the same Drop2
			// command.
			ATTCltRoot.AddOptionInt(ref a_sOptions, "ClearCall", 1);
			ATTCltRoot.AddOptionString(ref a_sOptions, "AsyncData", a_sAsyncDataAtlas);
			m_phoneCmdProxy.PhoneCmd.Drop2(hCall, (object)a_sOptions);
		}

		public void Complete(ATGuid a_guidCall, enumCompleteModes a_nMode, string a_sUserUserInfo, string a_sOptions, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			if( a_sOptions == null )
			{
				a_sOptions = "";
			}
			if( a_sUserUserInfo != null && a_sUserUserInfo.Length > 0 )
			{
				ATTCltRoot.AddOptionString(ref a_sOptions, "UserUserInfo", a_sUserUserInfo);
			}
			ATTCltRoot.AddOptionString(ref a_sOptions, "AsyncData", a_sAsyncDataAtlas);

			m_phoneCmdProxy.PhoneCmd.Complete(FindCall(a_guidCall, false), a_nMode, (object)a_sOptions);
		}

		public void Pickup(ATGuid a_guidCall, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			string options = "";
			ATTCltRoot.AddOptionString(ref options, "AsyncData", a_sAsyncDataAtlas);
			m_phoneCmdProxy.PhoneCmd.Pickup2(FindCall(a_guidCall, false), (object)options);
		}

		public void SetFeature(enumFeatures a_nFeature, enumFeatureStates a_nState, string a_sData, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			string options = "";
			ATTCltRoot.AddOptionString(ref options, "AsyncData", a_sAsyncDataAtlas);
			// PassThrough is added only for the pass-through feature.
			if( a_nFeature == enumFeatures.eFeaturePassThrough )
			{
				ATTCltRoot.AddOptionBool(ref options, "PassThrough", true);
			}

			if( a_nFeature == enumFeatures.eFeatureCallerIDRestriction &&
				m_phoneCmdProxy.Root.FindStaticVirtualLineProxy(this.Guid, new enumVirtualLineType[] { enumVirtualLineType.eVirtualLineTypeStatic }) is VirtualLineProxy vproxy && vproxy.VirtualLineFlags.HasFlag(CALBEREL.Atlas.Telephony.Config.ATTVirtualLineFlags.RestrictionReducedTo1) )
			{
				// set temporary option to override SetFeature() standard handling for eFeatureCallerIDRestriction
				TelOptions _o = new TelOptions(a_sData);
				// Standalone goes into the feature data, not into the options string built above.
				_o.SetBool("Standalone", true);
				a_sData = _o.Options;
			}

			ExecuteLineOperation(() =>
			{
				m_phoneCmdProxy.PhoneCmd.SetFeature2(m_nLineID, a_nFeature, a_nState, (object)a_sData, (object)options);
			}, "SetFeature");
		}


		public void SetCallInfo(ATGuid a_guidCall, enumCallInfo a_nType, string a_sValue, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			string options = "";
			ATTCltRoot.AddOptionString(ref options, "AsyncData", a_sAsyncDataAtlas);
			// Missing.Value stands for no value; only the string-valued info types below replace
			// it.
			object nInfo = Missing.Value;

			switch( a_nType )
			{
				case enumCallInfo.eCallInfoFacility:
				case enumCallInfo.eCallInfoRemoteMediaAddress:
				case enumCallInfo.eCallInfoRemoteMediaPayloadType:
				case enumCallInfo.eCallInfoRemoteMediaPacketSize:
				case enumCallInfo.eCallInfoRemoteMediaConnectionMode:
				case enumCallInfo.eCallInfoRemoteMediaMode:
					{
						nInfo = a_sValue;
						break;
					}
				case enumCallInfo.eCallInfoLastRedirectionDisplay:
					{
							// This info type is accepted and ignored without sending anything.
							return;
					}
				default:
					{
						// Every other info type is rejected.
						throw new ATTSrvException(ResX.Ids_Ex_InvalidArgObj("CALBEREL.Atlas.Telephony.LineProxy.SetCallInfo"));
					}
			}

			m_phoneCmdProxy.PhoneCmd.SetCallInfo2(FindCall(a_guidCall, false), a_nType, nInfo, (object)options);
		}


		public void Transfer(ATGuid a_guidCall, enumTransferModes a_nMode, string a_sTarget, string a_sOptions, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			if( a_sOptions == null )
			{
				a_sOptions = "";
			}
			ATTCltRoot.AddOptionString(ref a_sOptions, "AsyncData", a_sAsyncDataAtlas);
			if( a_sTarget == null )
			{
				// Without a target, Missing.Value is passed in its place.
				m_phoneCmdProxy.PhoneCmd.Transfer(FindCall(a_guidCall, false), Missing.Value, a_nMode, a_sOptions);
				return;
			}

			// A "#" prefix names a target call by handle: "#42" sends 42, and a non-numeric rest
			// makes Convert.ToInt32 throw.
			if( a_sTarget.StartsWith("#") )
			{
				// Target is Call
				m_phoneCmdProxy.PhoneCmd.Transfer(FindCall(a_guidCall, false), Convert.ToInt32(a_sTarget.Substring(1)), a_nMode, a_sOptions);
			}
			else
			{
				// Target is Number
				m_phoneCmdProxy.PhoneCmd.Transfer(FindCall(a_guidCall, false), a_sTarget, a_nMode, a_sOptions);
			}
		}


		public void Transfer(ATGuid a_guidCall, enumTransferModes a_nMode, ATGuid a_guidCallTarget, string a_sCallData, string a_sOptions, string a_sKey, string a_sConfKey, string a_sAsyncDataAtlas)
		{
			if( !IsOpen )
			{
				throw new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(m_caps.Name));
			}

			// only for FS with telSessionService => language used for XCC conference
			string lang = null;
			if( a_sOptions == null )
			{
				a_sOptions = "";
			}
			else
			{
				// Language is read before Key and ConfKey are added to the options.
				lang = ATTCltRoot.GetOptionString(a_sOptions, "Language", "");
			}

			if( a_sOptions == null )
			{
				a_sOptions = "";
			}
			ATTCltRoot.AddOptionString(ref a_sOptions, "AsyncData", a_sAsyncDataAtlas);
			ATTCltRoot.AddOptionString(ref a_sOptions, "Key", a_sKey);
			ATTCltRoot.AddOptionString(ref a_sOptions, "ConfKey", a_sConfKey);
			m_phoneCmdProxy.PhoneCmd.Transfer(FindCall(a_guidCall, false), FindCall(a_guidCallTarget, false), a_nMode, (object)a_sOptions);

			// The same call data is stored under both the call key and the conference key.
			if( a_sCallData != null && a_sCallData.Length > 0 )
			{
				AddCallInfoCallData(a_sKey, new ATTCallData((object)a_sCallData, CnoService));
				AddCallInfoCallData(a_sConfKey, new ATTCallData((object)a_sCallData, CnoService));
			}

			// This runs after the transfer request has already been sent, so a failure here throws
			// even though the transfer was issued.
			if( m_phoneCmdProxy.PbxFsGateway != null && (a_nMode == enumTransferModes.eTransferModeTransferConference) && ATGuid.TryParse(a_sConfKey, out var confGuid) )
			{
				// FS3 ACD conference to handle key/value pairs => key = ConfId of FS3 and value = Atlas Key
				if( !StartXccConference(a_guidCall, confGuid, lang, out var sMsg) )
				{
					throw new ATTSrvException(ResX.Ids_Ex_InternalErrorFunctionObj(sMsg));
				}
			}

			return;
		}
	}
}
