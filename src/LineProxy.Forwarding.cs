/*
 * These LineProxy members handle forwarding and redirection on one line. They build an ad hoc CTI
 * conference from the calls on the line's gateway line, and route or transfer a call, rewriting
 * the number for follow-me where needed. They read call forward and FMC feature state from the
 * active phone snapshot, and pass pickup and agent login or logoff requests to the phone command
 * proxy. Each command checks that the line is open, collects its options into one option string
 * through ATTCltRoot.AddOptionString, and then makes one PhoneCmd call. Transfer in follow-me mode
 * goes through FindRouteNumberToFollowMe and RouteCall first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using CALBEREL.Atlas.Log;
namespace CALBEREL.Atlas.Telephony {
	// ====================================================================
	// LineProxy
	// ====================================================================
	public partial class LineProxy: IDebugObject {
		// --------------------------------------------------------------------
		// StartXccConference
		// --------------------------------------------------------------------
		bool StartXccConference(ATGuid a_guidCall, ATGuid a_conferenceGuid, string a_language, out string a_errorMsg) {
			// Cleared up front so a successful return leaves it null; each path that returns false
			// sets a message.
			a_errorMsg = null;
			Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "StartXccConference Guid:{0}, Language:{1}", a_conferenceGuid.ToString(), a_language ?? "");
			try {
				// Without a gateway line for this line, or with no calls on it, there is nothing
				// to conference, so the method returns false with the no-call-found resource text.
				var ln = this.m_phoneCmdProxy.PbxFsGatewayLine(this.Guid);
				if (ln == null || ln.CountCalls == 0) {
					Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "No FsFmsLine or no call found!");
					a_errorMsg = ResX.Ids_Ex_call_NoCallFound;
					return (false);
				}
				// Gets one member per FsFmcCallBase call on the gateway line. The call matching
				// a_guidCall also gets a member for this line itself, added just before that
				// call's number member.
				List<Telephony.Conference.ATTSetupConferenceMember> listConferenceMember = new List<Telephony.Conference.ATTSetupConferenceMember>();
				var vl = this.m_phoneCmdProxy.Root.FindStaticVirtualLineProxy(this.Guid, enumVirtualLineType.xpVLineUserRemainingCallForwardDND);
				// If a static remaining-forward/DND virtual line exists, the line is addressed by
				// that virtual line's parent guid as a module guid. Otherwise it is addressed by
				// its own number in lcn format as E164.
				var lineUri = vl == null ? new ATUri(this.LineAddressNumber.GetCallNumber(enumCallNumberFormat.xp10_lcn), ATUri.UriKind.E164) : new ATUri(vl.ParentGuid.ToString(), ATUri.UriKind.ModuleGuid);
				var removedLineMember = new Telephony.Conference.ATTSetupConferenceMember(ATGuid.NewGuid(), lineUri, Telephony.Conference.ATTSetupConferenceUser.AnyDeviceLine, null, null, null);
				var snap1 = this.ActivePhoneSnapShot;
				// Call id of the call that gets the line member; each gateway call id is compared
				// against it.
				int nRecordedCallId = this.FindCall(a_guidCall, false);
				// Ordered by creation time, so members are added in the order the calls were
				// created.
				int[] sortedCallIDs = ln.GetCalls(enumSortMode.xp10_SortModeCallCreationTime);
				foreach (var nCallId1 in sortedCallIDs) {
					bool isRemovedCall = nRecordedCallId == nCallId1;
					string destinationNumber = "";
					Telephony.PBX.FsFmcCallBase fmcCall1;
					ATGuid guidPartnerCall = ATGuid.Empty;
					// Calls that are not FsFmcCallBase are skipped and add no member at all.
					if ((fmcCall1 = ln.FindCall(nCallId1) as Telephony.PBX.FsFmcCallBase) == null) {
						Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "No call found!");
						continue;
					}
					ATTCallNumber fromNumber = null;
					try {
						// Any exception in this partner search, such as a call with no entry in
						// m_listCalls, is logged by the inner catch. The member is still added,
						// possibly without fromNumber or partner guid.
						CallInfo ci = (CallInfo)m_listCalls[new ATGuid(fmcCall1.Guid)];
						if (snap1 == null) {
							Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "snapshot is null!");
						} else if (!string.IsNullOrEmpty(destinationNumber = fmcCall1.GetNumber(enumCallNumbers.xpNumberB))) {
							string hash = null;
							fromNumber = new ATTCallNumber(destinationNumber, this.CnoService, enumCallNumbers.xpNumberB,
								(snap1.get_CallFlags(ci.hCall) & (int)enumCallFlags.xpPhCalls_flagAnonymousCall) != 0);
							// The CNO hash of the B number selects LineUser lines registered under
							// it as candidates for the other end of this call.
							if (!string.IsNullOrEmpty(hash = fromNumber.GetCnoHash(null))) {
								var gl = m_phoneCmdProxy.Root.LineAddressLookup.FindPBXLines(hash, enumVirtualLineType.xp10_LineUser, enumVirtualLineFlags.None);
								Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "Find {0} lines for hash {1}", gl.Count, hash);
								foreach (var gll in gl) {
									var lp = m_phoneCmdProxy.Root.FindLine(gll);
									var snap = lp?.ActivePhoneSnapShot;
									if (lp == null) {
										Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), hash + " LP is Null");
									} else if (lp.LineAddressHash == this.LineAddressHash) {
										Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), hash + " LP.LineAddressHash == LP.LineAddressHash");

									}
									// A candidate with the same address hash as this line is this
									// line itself and is skipped.
									if (lp != null && lp.LineAddressHash != this.LineAddressHash) {
										Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), string.Format("{0} CallInfoCount:{1}", hash, lp.GetCallInfos().Count));
										foreach (CallInfo c in lp.GetCallInfos()) {
											var pn = snap.get_CallNumber(c.hCall, enumCallNumbers.xpNumberB);
											Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "Find call with partnernumber {0}", pn);
											string pnhash = null;
											var ci2 = (CallInfo)lp.m_listCalls[c.Guid];
											// A candidate call is the partner when its B number,
											// hashed with its own anonymous flag, equals this
											// line's address hash, so it is calling this line. A
											// later match overwrites an earlier one.
											if (!string.IsNullOrEmpty(pnhash = lp.CnoService.PhoneToHashCode(pn, (snap.get_CallFlags(ci2.hCall) & (int)enumCallFlags.xpPhCalls_flagAnonymousCall) != 0))
											 && this.LineAddressHash == pnhash) {
												Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "callGuid:{0}", c.Guid);
												guidPartnerCall = c.Guid;
												// For a partner on an AnyDevice gateway, the fmc
												// partner call is only looked up and logged;
												// guidPartnerCall is already set at this point.
												if (lp.PBX.PbxFsGateway != null) {
													Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "The partner call is an AnyDevice call");
													var ln2 = lp.PBX.PbxFsGatewayLine(lp.Guid);
													if (ln2 == null) {
														Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "Partner FsFmcLine is null");
														continue;
													} else {
														Telephony.PBX.FsFmcCallBase fmcCall2;
														if ((fmcCall2 = ln2.FindCall(ci2.hCall) as Telephony.PBX.FsFmcCallBase) == null) {
															Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "No fmc partner call found");
															continue;
														}
														Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "Prepare partner call!");
													}
												}
											}
										}
									}
								}
							}
						}
						Log.PBXControl.LOG_DEBUG(LogContext("StartXccConference"), "endFindCalls:");
					} catch (Exception exOuter) {
						Log.PBXControl.Fail(LogContext("StartXccConference"), exOuter);
					}
					// The line member's uuid uses the opposite leg from the number member: LegB
					// for inbound and LegA for outbound. It depends on this call and, for an
					// FsFmcCall, on its non-empty DependCall guid too.
					if (isRemovedCall) {
						removedLineMember.ExtendedData = string.Format("uuid={0}", (fmcCall1.IsInbound) ? fmcCall1.LegB : fmcCall1.LegA);
						removedLineMember.DependCallGuids.Add(new ATGuid(fmcCall1.Guid));
						if (fmcCall1 is Telephony.PBX.FsFmcCall) {
							if(fmcCall1.DependCall.HasValue) {
								if (fmcCall1.DependCall.Value != System.Guid.Empty) {
									removedLineMember.DependCallGuids.Add(new ATGuid(fmcCall1.DependCall.Value));
								}
							}
							
						}
						listConferenceMember.Add(removedLineMember);
						
					}
					// With no fromNumber, the member gets an empty E164 URI and no display name or
					// from-number list, but it is still added.
					string destinationNumberLcn = fromNumber == null ? "" : fromNumber.GetCallNumber(enumCallNumberFormat.xp10_lcn);
					var memberWithNumber = new Telephony.Conference.ATTSetupConferenceMember(ATGuid.NewGuid(), new ATUri(destinationNumberLcn, ATUri.UriKind.E164), Telephony.Conference.ATTSetupConferenceUser.Undefined, null, null, null);
					// The uuid is LegA for inbound and LegB for outbound. It is also registered on
					// the call through AddConfMemberUuid.
					string uuid = (fmcCall1.IsInbound) ? fmcCall1.LegA : fmcCall1.LegB;
					memberWithNumber.ExtendedData = string.Format("uuid={0}", uuid);
					fmcCall1.AddConfMemberUuid(uuid);
					if (fromNumber != null) {
						memberWithNumber.SetPossibleFromNumbers(new List<ATTCallNumber>() { fromNumber });
						memberWithNumber.DisplayName = destinationNumberLcn;
					
					}
					// Links the member to the partner call found on another local line, if one
					// matched.
					if(guidPartnerCall != ATGuid.Empty) {
						memberWithNumber.DependCallGuids.Add(guidPartnerCall);
					}
					listConferenceMember.Add(memberWithNumber);

				}
				Telephony.Conference.ATTSetupConference conferenceModule = new Telephony.Conference.ATTSetupConference(a_conferenceGuid, listConferenceMember) {
					IsActive = true,
					Sender = Telephony.Conference.ATTSetupConferenceSender.ConferenceCTI,
					Flags = Telephony.Conference.ATTSetupConferenceFlags.ConferenceAdhoc,
					
} ;
				// A null or empty language falls back to "en". An unknown culture name throws in
				// the CultureInfo constructor; the outer catch turns that into a false result
				// carrying the exception message.
				if (!string.IsNullOrEmpty(a_language)) {
					conferenceModule.Culture = new CultureInfo(a_language);
				} else {
					conferenceModule.Culture = new CultureInfo("en");
				}
				conferenceModule.GroupName = Telephony.Conference.ATTSetupConference.GroupName_ConferenceCTI;
				// The returned task is not awaited, so true means the request was started; errors
				// raised later are not reported through a_errorMsg.
				Services.ConferenceService.SetConferenceAsync(conferenceModule);
				return (true);
			} catch (Exception exc) {
				a_errorMsg = exc.Message;
			}
			return (false);
		}
		// --------------------------------------------------------------------
		// RouteCall
		// --------------------------------------------------------------------
		bool RouteCall(ATGuid  a_guidCall, string a_number, string a_sOptions, string a_sAsyncDataAtlas) {
			// Returns false only when routing is disabled, and Transfer then runs its own
			// transfer. Every other path returns true or throws.
			if (!m_phoneCmdProxy.RoutingEnabled) {
				return (false);
			}
			int nCallId = FindCall(a_guidCall, false);
			// Routing info for the call. Null means no other PBX is involved, and the local
			// follow-me transfer at the end is used.
			string sRouteInfo = FindRoutingInfo(nCallId);
			if(a_sOptions == null) {
				a_sOptions = "";
			}
			string sFirstDestinationNumber = null;
			// Adds the call's A number as FirstDestinationNumber unless the caller already
			// supplied that option. If there is no A number, nothing is added.
			if(ATTCltRoot.GetOptionString(a_sOptions, "FirstDestinationNumber", null) == null) {
				sFirstDestinationNumber = FindCallNumber(nCallId, enumCallNumbers.xpNumberA);
				if(sFirstDestinationNumber != null) {
					ATTCltRoot.AddOptionString(ref a_sOptions, "FirstDestinationNumber", sFirstDestinationNumber);
				}
			}
			if (sRouteInfo != null) {
				// Used only in log text: a CRLF-separated route info becomes one line separated by
				// "|".
				string sXNumber = sRouteInfo.Replace("\r\n", "|");
				try {
					// The first proxy that accepts the route info gets the call. If none accepts,
					// control falls through to the local transfer below.
					foreach (PhoneCmdProxy pp in PBX.Root.PhoneCmdProxys) {
						if (pp.CanRouteCall(sRouteInfo)) {
							Log.Client.LOG_DEBUG(LogContext("RouteCall"), "Route call({0})->{1},{2} with PBX '{3}'", sXNumber, a_number, sFirstDestinationNumber ?? "", pp.Caps.Name);
							pp.RouteCall(sRouteInfo, a_number, a_sOptions, a_sAsyncDataAtlas);
							return (true);
						}
					}
					Log.Client.LOG_DEBUG(ATLogEventType.INTERNAL, LogContext("RouteCall"), "PBX for call({0})->{1} not found", sXNumber, a_number);
				} catch (Exception exc) {
					Log.Client.LOG_DEBUG(ATLogEventType.WARNING, LogContext("RouteCall"), "Error with call({0})->{1}: {2}", sXNumber, a_number, exc);
					// no fallback possible
					throw;
				}
			}
			// On the local path, the transfer is always FollowMe mode on this line's own command
			// proxy, with AsyncData added to the options.
			ATTCltRoot.AddOptionString(ref a_sOptions, "AsyncData", a_sAsyncDataAtlas);
			Log.Client.LOG_DEBUG(LogContext("RouteCall"), "Route call(local)->{0},{1}", a_number, sFirstDestinationNumber ?? "");
			m_phoneCmdProxy.PhoneCmd.Transfer(nCallId, a_number, enumTransferModes.xp10_TransferFollowMe, a_sOptions);
			return (true);
		}

		// --------------------------------------------------------------------
		// GetForwardData
		// --------------------------------------------------------------------
		public ATTForwardData GetForwardData() {
			try {
				var snap = this.ActivePhoneSnapShot;
				// Returns data only for an open line with a snapshot. A closed line, a missing
				// snapshot or any exception gives null.
				if (snap != null && (snap.LineState & enumLineStates.xpPhLines_LineStateOpen) != 0) {
					enumFeatureStates featureState;
					object data;
					snap.GetFeature(enumFeatures.xpPhLines_FeatureCallForward, out featureState, out data);
					return (new ATTForwardData(enumFeatures.xpPhLines_FeatureCallForward, featureState, data, CnoService));
				}
			} catch {
            }
			return (null);
		}
		/// <summary>
		/// Returns the FMC feature state plus an ATTFmcData built only when Value is first read.
		/// This happens only when the proxy has an FS gateway and the line is open. Otherwise it
		/// returns a_default with a null Lazy, or null when no default is given.
		/// </summary>
		public Tuple<enumFeatureStates,Lazy<ATTFmcData>> GetFmcData(enumFeatureStates? a_default=null) {
			try {
				if (this.m_phoneCmdProxy.PbxFsGateway != null) {
					var snap = this.ActivePhoneSnapShot;
					if (snap != null && (snap.LineState & enumLineStates.xpPhLines_LineStateOpen) != 0) {
						enumFeatureStates featureState;
						object data;
						snap.GetFeature(enumFeatures.xpPhLines_FeatureFmc, out featureState, out data);
						return (Tuple.Create(featureState, new Lazy<ATTFmcData>(() => new ATTFmcData(featureState, data, this.CnoService))));
					}
				}
			} catch {
			}
			if(a_default.HasValue) {
				return (Tuple.Create(a_default.Value, (Lazy<ATTFmcData>)null));
			}
			return null;
		}
		// --------------------------------------------------------------------
		// GetForwardDataEx
		// --------------------------------------------------------------------
		public async Task<Tuple<ATTForwardDataList, string>> GetForwardDataExAsync() {
			try {
				var snap = this.ActivePhoneSnapShot;
				if (snap != null && (snap.LineState & enumLineStates.xpPhLines_LineStateOpen) != 0) {
					var features = snap.IPhoneSnapShot2_get_LineProperty("Features")?.Value;
					// The line's Features property must be an int containing the CallForward or
					// DoNotDisturb bit; otherwise the result is s_fwdNotSupported.
					if(!(features is int) || ((enumFeatures)features & (enumFeatures.xpPhLines_FeatureCallForward|enumFeatures.xpPhLines_FeatureDoNotDisturb)) == 0) {
						return (s_fwdNotSupported);
					}
					// Takes the first user or remaining-forward/DND virtual line. A
					// remaining-forward/DND line is accepted only if it is the user's main virtual
					// line of that type; otherwise the result is s_fwdFailed.
					var vlp = this.m_phoneCmdProxy.Root.FindVirtualLineProxys(this.Guid, enumVirtualLineType.xpVLineUser, enumVirtualLineType.xpVLineUserRemainingCallForwardDND).FirstOrDefault() as VirtualLineProxy;
					if ((vlp == null)
					 || (vlp.VirtualLineType == enumVirtualLineType.xpVLineUserRemainingCallForwardDND) && (vlp != this.m_phoneCmdProxy.Root.FindUserMainVL(vlp.ParentGuid, enumVirtualLineType.xpVLineUserRemainingCallForwardDND)))
					{
						return (s_fwdFailed);
					}
					ATTForwardDataList fwd;
					// The forward list is fetched remotely by virtual line guid and line guid.
					// ConfigureAwait(false) lets the continuation run without the captured
					// context.
					if ((fwd = await TelephonySimple.TelephonyRemote.GetLineFeatureForwardAsync(null, null, vlp.Guid, this.Guid)
						.ConfigureAwait(continueOnCapturedContext: false))==null)
					{
						return s_fwdFailed;
						}
					var fwdEntry = fwd.FindSimpleMode();
					// Builds the summary text. No simple-mode entry gives "Off". All mode with
					// forward number N gives "All => " followed by N's display form. Unknown modes
					// use the entry's ToString.
					switch (fwdEntry?.SimpleMode ?? ATTSimpleForwardMode.None) {
						case ATTSimpleForwardMode.None:
							return (Tuple.Create(fwd, "Off"));
						case ATTSimpleForwardMode.All: {
							return (Tuple.Create(fwd, "All => " + ATTCallNumber.GetDisplayNumber(fwdEntry.ForwardNumber)));
						}
						case ATTSimpleForwardMode.Ext: {
							return (Tuple.Create(fwd, "Ext => " + ATTCallNumber.GetDisplayNumber(fwdEntry.ForwardNumber)));
						}
						case ATTSimpleForwardMode.Int: {
							return (Tuple.Create(fwd, "Int => " + ATTCallNumber.GetDisplayNumber(fwdEntry.ForwardNumber)));
						}
						case ATTSimpleForwardMode.DND: {
							return (Tuple.Create(fwd, "DND"));
						}
						default: {
							return (Tuple.Create(fwd, fwdEntry.ToString()));
						}
					}
				}
			} catch {
				// Any exception, including one from the remote call, gives s_fwdFailed. A closed
				// line or missing snapshot reaches the final null instead.
				return (s_fwdFailed);
			}
			return (null);
		}
		// --------------------------------------------------------------------
		// FindRouteNumberToFollowMe
		// --------------------------------------------------------------------
		string FindRouteNumberToFollowMe(ATGuid a_guidCall, string a_number) {
			// Returns a_number unchanged unless a chain of conditions holds. The proxy has no FS
			// gateway, the call is known, and the number hashes. A VMBox line under that hash is
			// open and forwarding to a RemoteSIPTarget. That target's PBX is a single
			// BroadsoftPbxFSVM gateway with DirectRedirectViaPrefix set and a DialInPrefix.
			PhoneSnapShotClass snap = null;
			CallInfo ci = null;
			string hash = null;
			List<ATGuid> guidList = null;
			string sNumberToDial = a_number;
			if(m_phoneCmdProxy.PbxFsGateway == null) {
				if ((ci = (CallInfo)m_listCalls[a_guidCall]) == null) {
					Log.Client.LOG_WARNING(ATLogEventType.INTERNAL, LogContext("FindRouteNumberToFollowMe"), "Guid:{0} in m_listCalls not found!", a_guidCall);
					return (sNumberToDial);
				}
				snap = ActivePhoneSnapShot;
				// The call's anonymous flag takes part in hashing the number.
				if (string.IsNullOrEmpty(hash = CnoService.PhoneToHashCode(a_number, (snap.get_CallFlags(ci.hCall) & (int)enumCallFlags.xpPhCalls_flagAnonymousCall) != 0))) {
					Log.Client.LOG_WARNING(ATLogEventType.INTERNAL, LogContext("FindRouteNumberToFollowMe"), "hash is null or empty!");
					return (sNumberToDial);
				}
				if ((guidList = this.m_phoneCmdProxy.Root.LineAddressLookup.FindPBXLinesEx(hash, enumVirtualLineType.xpVLineVMBox)) == null || guidList.Count == 0) {
					Log.Client.LOG_WARNING(ATLogEventType.INTERNAL, LogContext("FindRouteNumberToFollowMe"), "guidList is null or empty!");
					return (sNumberToDial);
				}
				if (guidList.Count > 0) {
					Log.Client.LOG_DEBUG(LogContext("FindRouteNumberToFollowMe"), "guidList.Count == {0}", guidList.Count);
				}
				// The first line that meets every condition sets the number, and the break stops
				// the search. Lines that fail are only logged.
				foreach (var g in guidList) {
					if (g.IsEmptyGuid == false) {
						LineProxy lp = null;
						LineProxy lp2 = lp = this.m_phoneCmdProxy.Root.FindLine(g);
						if (lp2 != null) {
							if (lp.IsOpen) {
								ATTForwardData fwdData = null;
								ATTForwardData fwdData2 = fwdData = lp.GetForwardData();
								if (fwdData2 != null) {
									if (fwdData2.State == enumFeatureStates.xpPhFeatures_FeatureStateOn) {
										Log.Client.LOG_DEBUG(LogContext("FindRouteNumberToFollowMe"), "Forwarding State == ON!");
										Telephony.Config.ATTAdmin admin = new Telephony.Config.ATTAdmin(ATObjectFactory.Instance.ServerObjects);
										ATGuid pbxGuid = ATGuid.Empty;
										// pbxGuid is filled by reference with the PBX the forward
										// number belongs to, and is then used to query that PBX's
										// config.
										if (admin.GetNumberTypeExtended(fwdData.ForwardNumber, ref pbxGuid) == Telephony.Config.ATTInternalNumberType.RemoteSIPTarget) {
											Log.Client.LOG_DEBUG(LogContext("FindRouteNumberToFollowMe"), "Forward Number Type == AnyDevice!");
											ArrayList gwPbxList = null;
											Telephony.Config.ATTPBXObjectSerial gwPbx = null;
											ArrayList gwPbxList2 = gwPbxList = Telephony.Config.TelephonyConfigManager.Instance.PBXManager.ACSys_Query(Telephony.Config.ATTPBXQueryParam.Guids, pbxGuid.ToString());
											if (gwPbxList2 == null || gwPbxList.Count != 1 || (gwPbx = gwPbxList[0] as Telephony.Config.ATTPBXObjectSerial) == null) {
												Log.Client.LOG_WARNING(ATLogEventType.INTERNAL, LogContext("FindRouteNumberToFollowMe"), "Invalid gwPbxList or gwPbx constelation!");
											} else if (gwPbx.PBXType != Telephony.Config.ATTPBXType.BroadsoftPbxFSVM) {
												Log.Client.LOG_WARNING(ATLogEventType.INTERNAL, LogContext("FindRouteNumberToFollowMe"), "Invalid PBXType {0}!", gwPbx.PBXType);
											} else {
												Telephony.Config.ATTConfigPBX.FreeSwitchGateway fsGw = new Telephony.Config.ATTConfigPBX.FreeSwitchGateway(gwPbx);
												if (!fsGw.DirectRedirectViaPrefix) {
													Log.Client.LOG_DEBUG(LogContext("FindRouteNumberToFollowMe"), "DirectRedirectViaPrefix is not set!");
												} else if(string.IsNullOrEmpty(fsGw.DialInPrefix)) {
													Log.Client.LOG_WARNING(ATLogEventType.INTERNAL, LogContext("RoutCallToFollowMe"), "RoutCallToFollowMe is true but DialInPrefix is null or empty!");
												} else {
													// The prefix goes in front of the dialed number:
													// prefix "9" and number "1234" give "91234".
													sNumberToDial = string.Format("{0}{1}", fsGw.DialInPrefix, a_number);
													Log.Client.LOG_DEBUG(LogContext("FindRouteNumberToFollowMe"), "Original number:{0} new number:{1}", a_number, sNumberToDial);
													break;
												}
											}

										}
									}
								}
							}
						}
					}
				}
			}
			return (sNumberToDial);
		}
		// --------------------------------------------------------------------
		// Transfer
		// --------------------------------------------------------------------
		public void Transfer(ATGuid a_guidCall, enumTransferModes a_nMode, string a_number, bool a_bIncognito, string a_sUserUserInfo, string a_sCallData,  string a_sOptions, string a_sKey, string a_sConfKey, string a_sAsyncDataAtlas) {
			if (!IsOpen) {
				throw (new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(Caps.Name)));
			}
			string calleeNumber = a_number;
			// In follow-me mode the number may first get a prefix. RouteCall then handles the call
			// unless routing is disabled, in which case this method goes on with the rewritten
			// number.
			if (a_nMode == enumTransferModes.xp10_TransferFollowMe) {
				calleeNumber = FindRouteNumberToFollowMe(a_guidCall, a_number);
				if (RouteCall(a_guidCall, calleeNumber, a_sOptions, a_sAsyncDataAtlas)) {
					return;
				}
			}
			if(a_sOptions == null) {
				a_sOptions = "";
			}
			// Incognito hides the caller id by sending an empty CallingPartyID option.
			if(a_bIncognito) {
				ATTCltRoot.AddOptionString(ref a_sOptions, "CallingPartyID", "");
			}
			if (!string.IsNullOrEmpty(a_sUserUserInfo)) {
				ATTCltRoot.AddOptionString(ref a_sOptions, "UserUserInfo", a_sUserUserInfo);
			}
			ATTCltRoot.AddOptionString(ref a_sOptions, "AsyncData", a_sAsyncDataAtlas);
			ATTCltRoot.AddOptionString(ref a_sOptions, "Key", a_sKey);
			ATTCltRoot.AddOptionString(ref a_sOptions, "ConfKey", a_sConfKey);
			ATTCallData callData = null;
			// Call data is parsed and its team pickup options are added before the transfer
			// command is sent.
			if (!string.IsNullOrEmpty(a_sCallData)) {
				callData = new ATTCallData(a_sCallData, CnoService);
				AddOptionTeamPickupCall(ref a_sOptions, callData);
			}
			m_phoneCmdProxy.PhoneCmd.Transfer(FindCall(a_guidCall, false), calleeNumber, a_nMode, a_sOptions);
			// After the transfer, the call data is stored under Key and a clone under ConfKey, so
			// the two entries do not share one instance.
			if (callData != null) {
				AddCallInfoCallData(a_sKey, callData);
				AddCallInfoCallData(a_sConfKey, callData.Clone());
			}
		}
		// --------------------------------------------------------------------
		// AddOptionTeamPickupCall
		// --------------------------------------------------------------------
		void AddOptionTeamPickupCall(ref string a_options, ATTCallData a_callData) {
			// Resolves the team pickup pair (line, call) to a call info and adds its guid and, if
			// present, its CallID. If it cannot be resolved, no option is added.
			if(a_callData == null || a_callData.TeamPickupCall == null) {
				return;
			}
			var ciTeamCall = this.FindLine(a_callData.TeamPickupCall.Value.Item1)?.FindCallInfo(a_callData.TeamPickupCall.Value.Item2);
			if(ciTeamCall != null) {
				ATTCltRoot.AddOptionString(ref a_options, "TeamPickupCall", ciTeamCall.Guid.ToString());
				if(ciTeamCall.CallID!=null) {
					ATTCltRoot.AddOptionString(ref a_options, "TeamPickupCallID", ciTeamCall.CallID.ToString());
				}
			}
		}
		// --------------------------------------------------------------------
		// LinePickup
		// --------------------------------------------------------------------
		public void LinePickup(enumLinePickupFlags a_nFlags, string a_sTarget, string a_sUserUserInfo, string a_sCallData, string a_sKey, string a_sAsyncDataAtlas) {
			if (!IsOpen) {
				throw (new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(Caps.Name)));
			}
			string sOptions = "";
			if (!string.IsNullOrEmpty(a_sUserUserInfo)) {
				ATTCltRoot.AddOptionString(ref sOptions, "UserUserInfo", a_sUserUserInfo);
			}
			// Groupcall takes precedence and passes the target as PickupAddress even if it is
			// empty. Plain Pickup adds PickupGroupID only for a non-empty target.
			if ((a_nFlags & enumLinePickupFlags.Groupcall) != 0) {
				ATTCltRoot.AddOptionString(ref sOptions, "PickupAddress", a_sTarget);
			} else if ((a_nFlags & enumLinePickupFlags.Pickup) != 0
				&& a_sTarget != null && a_sTarget.Length > 0) {
				ATTCltRoot.AddOptionString(ref sOptions, "PickupGroupID", a_sTarget);
			}
			ATTCltRoot.AddOptionString(ref sOptions, "Key", a_sKey);
			ATTCltRoot.AddOptionString(ref sOptions, "AsyncData", a_sAsyncDataAtlas);
			ATTCallData callData = null;
			if (!string.IsNullOrEmpty(a_sCallData)) {
				callData = new ATTCallData(a_sCallData, CnoService);
				AddOptionTeamPickupCall(ref sOptions, callData);
			}
			// The pickup is run through ExecuteLineOperation under the name "LinePickup"; the call
			// data is stored under Key only after that.
			ExecuteLineOperation(() => {
				m_phoneCmdProxy.PhoneCmd.LinePickup(m_nLineID, sOptions);
			}, "LinePickup");
			if (callData != null) {
				AddCallInfoCallData(a_sKey, callData);
			}
		}
		// --------------------------------------------------------------------
		// AgentLogin
		// --------------------------------------------------------------------
		public void AgentLogin(string a_sAgentID, string a_sAgentPIN, string a_sOptions, string a_sAsyncDataAtlas) {
			if (!IsOpen) {
				throw (new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(Caps.Name)));
			}
			if(a_sOptions == null) {
				a_sOptions = "";
			}
			ATTCltRoot.AddOptionString(ref a_sOptions, "AsyncData", a_sAsyncDataAtlas);
			ExecuteLineOperation(() => {
				m_phoneCmdProxy.PhoneCmd.AgentLogin(m_nLineID, a_sAgentID, a_sAgentPIN, a_sOptions);
			}, "AgentLogin");
			// support automatic profiles
			VirtualLineProxy vline;
			// Profile data is updated only for the first child (index 0) of a static user virtual
			// line whose parent is a user. A false result is logged as an error; a null result is
			// ignored.
			if((vline = m_phoneCmdProxy.Root.FindStaticVirtualLineProxy(Guid, enumVirtualLineType.xpVLineUser, enumVirtualLineType.xpVLineUserRemainingCallForwardDND)) != null
				&& vline.ParentUser && vline.ChildIndex == 0) {
				bool? bOK = m_phoneCmdProxy.Root.UserPresence.AutoConfigProfileAgentData(vline.ParentGuid, "CTI", a_sAgentID, a_sAgentPIN);
				if (bOK == false) {
					Log.Module.ERROR(() => "AutoConfigProfileAgentData for user '" + Services.GetUserDisplayName(vline.ParentGuid) + "' failed");
				}

            }
		}
		// --------------------------------------------------------------------
		// AgentLogoff
		// --------------------------------------------------------------------
		public void AgentLogoff(string a_sAgentID, string a_sOptions, string a_sAsyncDataAtlas) {
			// Same open-line check and AsyncData option as AgentLogin, without the profile update.
			if( !IsOpen) {
				throw (new ATTSrvException(ResX.Ids_Ex_LineNotOpenObj(Caps.Name)));
			}
			if (a_sOptions == null) {
				a_sOptions = "";
			}
			ATTCltRoot.AddOptionString(ref a_sOptions, "AsyncData", a_sAsyncDataAtlas);
			ExecuteLineOperation(() => {
				m_phoneCmdProxy.PhoneCmd.AgentLogoff(m_nLineID, a_sAgentID, a_sOptions);
			}, "AgentLogoff");
		}
	}
}
