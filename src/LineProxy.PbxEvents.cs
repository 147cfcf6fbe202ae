/*
 * Handles the driver's events for one line. Each snapshot first checks the out-of-service bits; an
 * out-of-service snapshot closes the line once and stops there. Otherwise the snapshot becomes the
 * active PhoneSnapShotEvent under m_muxActiveSnapShot, the in-service flags are set, and
 * m_listCalls is synchronised: one CallInfo per call guid, with ended calls moved to the journal
 * and to m_listRecentCalls. Then state changes are handled and the event goes to each
 * LineConnection. Errors and successes go to the one client named in the async data or call key,
 * or, without one, to all open connections. The journal, the conference registry and the debug
 * data read the state kept here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Conference;

namespace CALBEREL.Atlas.Telephony
{
	public partial class LineProxy : IDebugObject
	{
		#region Static
		static LineProxy()
		{
			s_agentONDSupported = new HashSet<ATTPBXType> { ATTPBXType.Hicom, ATTPBXType.OpenScape_Office, ATTPBXType.OpenScapeBusiness };
			// index 2 has no third key: that element of the tuple is null.
			s_agentONDKeys = new Dictionary<int, (string, string, string)>
			{
				{ 0, (OND_Key_ANYDEVICE + "0", OND_Key_ONENUMBER + "0", OND_Key_ANYDEVICE_SOFTPHONE + "0") },
				{ 1, (OND_Key_ANYDEVICE + "1", OND_Key_ONENUMBER + "1", OND_Key_ANYDEVICE_SOFTPHONE + "1") },
				{ 2, (OND_Key_ANYDEVICE + "2", OND_Key_ONENUMBER + "2", null) }
			};
			s_emptyUriArray = new ATUri[0];
			// shared tuples with a null list and only a marker text; every use gets the same
			// instance.
			s_fwdNotSupported = Tuple.Create((ATTForwardDataList)null, "<not supported>");
			s_fwdFailed = Tuple.Create((ATTForwardDataList)null, "<failed>");
			// the two service-change reasons, combined as one flag mask.
			m_svcErrorMask = enumServiceChangeReason.ATTSrvEx_PBXFailure | enumServiceChangeReason.ATTSrvEx_LinesAbort;
		}

		/// <summary>
		/// ended calls, oldest first; AddJournal keeps at most 50, and both readers and writers
		/// lock the list itself.
		/// </summary>
		private readonly List<ATTCallSerial> m_journal = new List<ATTCallSerial>();
		/// <summary>
		/// key is the conference's own guid; Parent is the user passed to SetupConference; guarded
		/// by locking the dictionary.
		/// </summary>
		private readonly Dictionary<ATGuid, (ATGuid Parent, ATTSetupConference Conf)> m_conferences = new Dictionary<ATGuid, (ATGuid, ATTSetupConference)>();

		/// <summary>
		/// for example a line named "Sales" with ID 3 gives "Sales[3]".
		/// </summary>
		public string TraceName => string.Format("{0}[{1}]", m_debugObjectName, m_nLineID);
		#endregion

		#region PBX events
		// called by the PBX (PhoneCmdProxy) with each snapshot of this line
		internal void OnPbxSnapShot(PhoneSnapShot a_snapShot)
		{
			// a snapshot of another class, or one arriving while the line is closed, is ignored.
			var snap = a_snapShot as PhoneSnapShotClass;
			if (snap == null || !IsOpen)
				return;

			try
			{
				// maps the two PBX out-of-service bits to LineStateFlags; with only
				// PhoneOutOfService set, oos is LineStateFlags.PhoneOutOfService alone.
				var oos = ((snap.LineState & enumLineStates.CallControlOutOfService) != 0 ? LineStateFlags.CallControlOutOfService : 0)
					| ((snap.LineState & enumLineStates.PhoneOutOfService) != 0 ? LineStateFlags.PhoneOutOfService : 0);
				if (oos != 0)
				{
					// the first out-of-service since in service (a reason given by the PBX object stays)
					EditStateFlags(oos, LineStateFlags.OpenInService | LineStateFlags.PhoneInService);
					// m_lastErrorReasonOutOfService is cleared only by an in-service snapshot
					// (ResetLastErrorOutOfService below), so a run of out-of-service snapshots
					// raises FireOnOutOfService only once.
					if (m_lastErrorReasonOutOfService == 0)
						FireOnOutOfService("", enumServiceChangeReason.ComLinkDown);
					// an out-of-service snapshot neither updates calls nor reaches the
					// LineConnections.
					return;
				}

				PhoneSnapShotEvent evt;
				// incrementing the index and swapping the active snapshot under one lock keeps
				// concurrent snapshots from sharing an index or overwriting each other out of
				// order.
				lock (m_muxActiveSnapShot)
				{
					var prev = m_activeSnapShot;
					// wraps from int.MaxValue to 0 instead of overflowing to a negative number, so
					// this counter never gives -1.
					m_nEventIdx = m_nEventIdx == int.MaxValue ? 0 : m_nEventIdx + 1;
					// the third argument is true only when a previous snapshot exists whose
					// EventIdx is not -1.
					evt = new PhoneSnapShotEvent(this, m_nEventIdx, snap, prev != null && prev.EventIdx != -1) { DebugTrace = m_debugTrace };
					m_activeSnapShot = evt;
				}

				// only an out-of-service last error is cleared here; other stored errors stay.
				if (HasStateFlags(LineStateFlags.LastErrorOutOfService))
					ResetLastError();
				ResetLastErrorOutOfService();
				// phone is PhoneInService when PHS_OPEN is set, else 0. In the removal mask,
				// PhoneInService & ~phone is 0 in the first case and PhoneInService in the second,
				// so the flag is removed only when the phone is not open.
				var phone = (snap.PhoneState & enumPhoneStates.PHS_OPEN) != 0 ? LineStateFlags.PhoneInService : 0;
				EditStateFlags(LineStateFlags.OpenSuccess | LineStateFlags.OpenInService | LineStateFlags.LastOpenSuccess | LineStateFlags.PhoneEventsEnabled | phone,
					LineStateFlags.CallControlOutOfService | LineStateFlags.PhoneOutOfService | (LineStateFlags.PhoneInService & ~phone));

				// calls: CallInfo per call, call info tasks for changed calls, ended calls leave the list
				var calls = evt.FindCalls(enumFilterCalls.FC_ALL);
				// new, changed and idle calls get a CallInfoService task and trigger the name
				// search.
				var changed = evt.FindCallHandles(enumFilterCalls.FC_NEWCALLS_TAGGED | enumFilterCalls.FC_CHANGEDCALLS_TAGGED | enumFilterCalls.FC_IDLECALLS);
				var idle = evt.FindCallHandles(enumFilterCalls.FC_IDLECALLS);
				foreach (var call in calls)
				{
					CallInfo ci;
					// locking keeps two threads from adding two CallInfo objects for one guid.
					lock (m_listCalls.SyncRoot)
					{
						if ((ci = (CallInfo)m_listCalls[call.Key]) == null)
							m_listCalls.Add(call.Key, ci = new CallInfo(call.Key, this, call.Value));
					}
					// a CallInfo known under this guid but with another handle, such as one added
					// by AddCallInfoCallData before the call appeared, takes the new handle and
					// applies its stored call data.
					if (ci.hCall != call.Value)
					{
						ci.SetHandle(call.Value);
						ci.UpdateCallData(true);
					}
					if (changed.Contains(call.Value))
						CallInfoService.Instance.AutoQueueTask(ci);
				}

				var now = DateTime.Now;
				// a deep copy lets entries be removed while looping.
				foreach (CallInfo ci in m_listCalls.ValuesDeepCopy)
				{
					// kept are entries without a handle (call data still waiting for its call) and
					// calls still in the snapshot that are not idle; removed are idle calls and
					// calls no longer in the snapshot.
					if (ci.hCall == 0 || (calls.ContainsKey(ci.Guid) && !idle.Contains(ci.hCall)))
						continue;
					// only an idle call still in the snapshot goes to the journal; a call that
					// vanished from the snapshot is dropped without a journal entry.
					if (calls.ContainsKey(ci.Guid))
						AddJournal(snap, ci, now);
					m_listCalls.Remove(ci.Guid);
					CallInfo.Release(ci);
					// the end time lets FindCall report the call as ended (handle 0) for one
					// minute.
					m_listRecentCalls[ci.Guid] = now;
				}
				// ToList takes a copy first, so entries older than one minute are removed without
				// changing the collection being enumerated.
				foreach (var old in m_listRecentCalls.Where(x => now - x.Value > TimeSpan.FromMinutes(1)).ToList())
					m_listRecentCalls.TryRemove(old.Key, out _);

				if (changed.Count > 0)
					NameSearch.Instance.QueueSearch(this);

				enumLineChange lineChange = 0;
				enumPhoneChange phoneChange = 0;
				enumFeatures featureChange = 0;
				enumAgentChange agentChange = 0;
				// the snapshot fills the four change masks through ref parameters.
				snap.GetChange(ref lineChange, ref phoneChange, ref featureChange, ref agentChange);
				HandleStateChanged(lineChange, featureChange, agentChange);

				foreach (LineConnection lc in AllLCs)
				{
					// each connection has its own try, so one failing LineConnection does not keep
					// the others from getting the snapshot.
					try
					{
						lc.FireOnPhoneSnapShot(evt);
					}
					catch (Exception e)
					{
						Log.Client.LOG_ERROR(LogContext(), e);
					}
				}
			}
			catch (Exception e)
			{
				// any other failure ends the handling of this snapshot where it happened and is
				// only logged.
				Log.PBXControl.LOG_ERROR(LogContext(), e);
			}
		}

		// called by the PBX with an error of this line; with a client in the async data or key the error goes to that client only
		internal void OnPbxError(enumTelErrors a_error, string a_text, string a_key, string a_confKey, string a_asyncData)
		{
			Log.PBXControl.LOG_DEBUG(LogContext(), "line '{0}': error {1} '{2}', key={3}, async={4}", TraceName, a_error, a_text, a_key, a_asyncData);
			// vl is null when neither the async data nor the key names a client.
			var vl = FindClient(a_key, a_asyncData, out var client, out var async);
			if (vl != null)
			{
				// with a key or conference key, the NoKeys variant passes both along to the
				// client.
				if (a_key != null || a_confKey != null)
					vl.FireOnLineErrorNoKeys(client, Guid, a_error, a_text, a_key, a_confKey, async);
				else
					vl.FireOnLineError(client, Guid, a_error, a_text, async);
				return;
			}
			if (!string.IsNullOrEmpty(a_asyncData) || a_key != null)
				return;		// answer to an internal request

			// these two errors close the line as out of service; the close is skipped if reason
			// and text equal the last out-of-service.
			if (a_error == enumTelErrors.LineOutOfService || a_error == enumTelErrors.ATT_TLS_ERR_LINE_NOT_AVAILABLE)
			{
				FireOnOutOfService(a_text, enumServiceChangeReason.LineOpenFailure, true);
				return;
			}
			// any other error without a client is stored as the line's last error and sent to
			// every open connection's virtual line.
			SetLastError(a_error, a_text, 0, LineStateFlags.LastErrorOther);
			foreach (LineConnection lc in AllLCs)
			{
				if (lc.IsOpen)
					lc.VirtualLine.FireOnLineError(Guid, a_error, a_text);
			}
		}

		internal void OnPbxSuccess(string a_key, string a_confKey, string a_asyncData)
		{
			FireOnSuccess(a_key, a_confKey, a_asyncData);
		}

		internal void FireOnSuccess(string a_key, string a_confKey, string a_asyncData)
		{
			var vl = FindClient(a_key, a_asyncData, out var client, out var async);
			// a success without a client found is dropped.
			vl?.FireOnSuccess(client, Guid, a_key, a_confKey, async);
		}

		// the virtual line and client of a request: from the async data (data|line|vline|client), else from the call key (key|call|line|vline|client)
		private VirtualLineProxy FindClient(string a_key, string a_asyncData, out ATGuid a_client, out string a_async)
		{
			// a_async receives the async part meant for the client; a_client stays empty if the
			// async data names no client.
			Services.ParseAsyncData(a_asyncData, out a_async, out _, out ATGuid vl, out a_client);
			if (a_client.IsEmptyGuid)
				Services.ParseCallKey(a_key, out _, out _, out _, out vl, out a_client);
			// an empty client means no target, and the lookup gives null for a virtual line that
			// is not a VirtualLineProxy.
			return a_client.IsEmptyGuid ? null : m_phoneCmdProxy.Root.VirtualLineProxys[vl] as VirtualLineProxy;
		}

		public void FireOnOutOfService(string a_sText, enumServiceChangeReason a_nReason, bool a_bSkipIfEqualToLastOutOfService = false)
		{
			// storing text and reason below also keeps OnPbxSnapShot from raising a second
			// out-of-service for the same outage.
			if (a_bSkipIfEqualToLastOutOfService && a_nReason == m_lastErrorReasonOutOfService && a_sText == m_lastErrorTextOutOfService)
				return;
			m_lastErrorTextOutOfService = a_sText;
			m_lastErrorReasonOutOfService = a_nReason;
			Log.PBXControl.WriteLine(LogContext(), "line '{0}' out of service: {1}, {2}", TraceName, a_nReason, a_sText);
			RemoveStateFlags(LineStateFlags.OpenInService | LineStateFlags.PhoneInService);
			// a null text is passed as "".
			InternalClose(enumTelErrors.LineOutOfService, a_sText ?? "", a_nReason, LineCloseReason.OutOfService, false, true);
		}

		public void FireOnLineClose(Exception a_ex, enumServiceChangeReason a_nReason)
		{
			// a null exception gives an empty message; the error code comes from
			// TelErrorFromException.
			InternalClose(ATTCommonException.TelErrorFromException(a_ex), a_ex?.Message ?? "", a_nReason, LineCloseReason.Close, true, false);
		}

		public void FireOnPBXLineChange(enumServiceChangeReason a_nReason)
		{
			foreach (LineConnection lc in AllLCs)
				lc.FireOnPBXLineChange(a_nReason, false);
		}

		/// <summary>
		/// after this, the next out-of-service snapshot raises FireOnOutOfService again.
		/// </summary>
		private void ResetLastErrorOutOfService()
		{
			m_lastErrorTextOutOfService = null;
			m_lastErrorReasonOutOfService = 0;
		}

		// a line without open LCs may be closed unless lines are kept open (AutoLineOpen) or it is the conference line
		private bool EnableAutoClose()
		{
			return !ConfigServices.AutoLineOpen && !IsConferenceLine;
		}
		#endregion

		#region Calls
		// the call's handle; a call ended within the last minute gives 0 if a_bEnableEnded
		public int FindCall(ATGuid a_guidCall, bool a_bEnableEnded)
		{
			// an entry with handle 0 (call data waiting for its call) does not count as a found
			// call.
			var ci = (CallInfo)m_listCalls[a_guidCall];
			if (ci != null && ci.hCall != 0)
				return ci.hCall;
			// for example, a call removed 30 seconds ago gives 0 with a_bEnableEnded, and throws
			// without it; after a minute it throws either way.
			if (a_bEnableEnded && m_listRecentCalls.ContainsKey(a_guidCall))
				return 0;
			throw new ATTCallException(ResX.Ids_Ex_call_NoCallFoundObj);
		}

		public CallInfo FindCallInfo(int a_hCall)
		{
			// handle 0 gives null at once, so waiting entries with handle 0 never match.
			return a_hCall == 0 ? null : m_listCalls.Values.Cast<CallInfo>().FirstOrDefault(ci => ci.hCall == a_hCall);
		}

		public ArrayList GetCallInfos()
		{
			// entries still waiting for their call (handle 0) are left out.
			return new ArrayList(m_listCalls.Values.Cast<CallInfo>().Where(ci => ci.hCall != 0).ToList());
		}

		private LineProxy FindLine(ATGuid a_guidLine)
		{
			return m_phoneCmdProxy.Root.FindLine(a_guidLine);
		}

		private string FindCallNumber(int a_hCall, enumCallNumbers a_type)
		{
			return FindCallValue(s => s.get_CallNumber(a_hCall, a_type));
		}

		// the PBX's routing data of a call (call info facility)
		private string FindRoutingInfo(int a_hCall)
		{
			return FindCallValue(s => s.get_CallInfo(a_hCall, enumCallInfo.eCallInfoFacility) as string);
		}

		private string FindCallValue(Func<PhoneSnapShotClass, string> a_get)
		{
			try
			{
				// an empty value becomes null, and any exception from the getter or the active
				// snapshot also gives null.
				var value = a_get(ActivePhoneSnapShot);
				return string.IsNullOrEmpty(value) ? null : value;
			}
			catch
			{
				return null;
			}
		}

		// call data for the call of a call key (the call's guid as the client gives it, or key|call|line|vline|client); kept until the call appears
		private void AddCallInfoCallData(string a_sKey, ATTCallData a_callData)
		{
			// the key is either a plain call guid or a call key whose call part is taken.
			if (!ATGuid.TryParse(a_sKey, out ATGuid guidCall))
				Services.ParseCallKey(a_sKey, out _, out guidCall, out _, out _, out _);
			// without data or a call guid nothing is stored.
			if (a_callData == null || guidCall.IsEmptyGuid)
				return;
			CallInfo ci;
			// the same lock as in OnPbxSnapShot, so the entry is not created twice when the call
			// appears at the same time.
			lock (m_listCalls.SyncRoot)
			{
				if ((ci = (CallInfo)m_listCalls[guidCall]) == null)
					m_listCalls.Add(guidCall, ci = new CallInfo(guidCall, this));
			}
			ci.CallData = a_callData;
			ci.UpdateCallData(false);	// a call already known gets its data now, else when it appears
		}

		// name found for a number of a call (name search): set at the call by the PBX
		internal void SetCallInfoName(int a_hCall, string a_cno, enumCallNumbers a_cnoType, string a_name)
		{
			try
			{
				// the name is applied only if the call's number of that type still equals the
				// searched number; otherwise the result is stale and dropped.
				if (!IsOpen || FindCallNumber(a_hCall, a_cnoType) != a_cno)
					return;
				string data = "";
				ATTCltRoot.AddOptionInt(ref data, "Format", 1);
				ATTCltRoot.AddOptionString(ref data, "Number", a_cno);
				ATTCltRoot.AddOptionString(ref data, "Name", a_name);
				// redirecting numbers go to the redirecting info, all others to the caller-number
				// info.
				var info = (a_cnoType & enumCallNumbers.cnRedirecting) != 0 ? enumCallInfo.CI_Redirecting : enumCallInfo.ACI_CALLERNUMBERSVC;
				// the async data is not empty, so an error reply for which no client is found is
				// dropped by OnPbxError's internal-request check.
				m_phoneCmdProxy.PhoneCmd.SetCallInfo2(a_hCall, info, data, "AsyncData=###internal###\r\nTryFindCall=true");
			}
			catch (Exception e)
			{
				// failures are logged at debug level only, and the call keeps its previous name.
				Log.PBXControl.LOG_DEBUG(LogContext(), e);
			}
		}
		#endregion

		#region Journal
		private void AddJournal(PhoneSnapShotClass a_snap, CallInfo a_ci, DateTime a_now)
		{
			int h = a_ci.hCall;
			// the flags are read once and stored both as current flags and as flag history.
			enumCallStateFlags flags = a_snap.get_CallFlags(h);
			var call = new ATTCallSerial
			{
				Guid = a_ci.Guid,
				State = enumCallStates.Disconnected,
				StateHistory = a_snap.get_CallStateHistory(h),
				Flags = flags,
				FlagsHistory = flags,
				LineAddress = m_caps.LineAddress,
				LineAddressNumber = LineAddressNumber,
				LineName = m_caps.Name,
				TimeStarted = a_snap.get_CallInfo(h, enumCallInfo.cistarttime) as DateTime? ?? a_now,
				TimeFinished = a_now
			};
			// inbound calls take the caller as the remote party; all others take the called party.
			var remote = (flags & enumCallStateFlags.cfInbound) != 0 ? enumCallNumbers.CN_CALLERPARTY : enumCallNumbers.CN_CALLEDPARTY;
			call.SetCallParty(new ATTCallParty(enumCallNumbers.LocalParty, call.LineAddressNumber, null, enumCallStateFlags.None), null);
			call.SetCallParty(new ATTCallParty(enumCallNumbers.RemoteParty, new ATTCallNumber(a_snap.get_CallNumber(h, remote), CnoService, enumCallNumbers.RemoteParty), null, enumCallStateFlags.None), null);
			lock (m_journal)
			{
				m_journal.Add(call);
				// a 51st entry pushes out the oldest, so the journal holds the last 50 ended
				// calls.
				if (m_journal.Count > 50)
					m_journal.RemoveAt(0);
			}
		}

		// the calls ended on this line since the time, to the journal sync service
		public void GetJournal(DateTime a_lastJournalEntryTime)
		{
			List<ATTCallSerial> list;
			lock (m_journal)
				list = m_journal.Where(x => x.TimeStarted > a_lastJournalEntryTime).ToList();
			JournalSyncService.Instance.FireOnJournalResponse(Guid, 0, list, false);
		}
		#endregion

		#region Conference
		// conferences set up on the conference line, by conference guid, with the user who set them up
		internal void SetupConference(ATTSetupConference a_conference, ATGuid a_parent)
		{
			if (a_conference == null)
				throw new ATTSrvException(ResX.Ids_Ex_InvalidArgObj("CALBEREL.Atlas.Telephony.LineProxy.SetupConference"));
			lock (m_conferences)
			{
				// an active conference is added or replaces the entry of its guid; an inactive one
				// is removed.
				if (a_conference.IsActive)
					m_conferences[a_conference.Guid] = (a_parent, a_conference);
				else
					m_conferences.Remove(a_conference.Guid);
			}
			// the change is passed on only when a conference service exists.
			Services.ConferenceService?.SetConferenceAsync(a_conference);
		}

		internal ATGuid? FindActiveConferenceByDBGuid(ATGuid a_parent, ATGuid a_conferenceDBGuid, bool a_bThrow)
		{
			lock (m_conferences)
			{
				// a match needs the same guid, the same parent and a still-active conference; a
				// conference of another user is treated as not found.
				if (m_conferences.TryGetValue(a_conferenceDBGuid, out var c) && c.Parent == a_parent && c.Conf.IsActive)
					return c.Conf.Guid;
			}
			if (a_bThrow)
				throw new ATTCallException(ResX.Ids_Ex_call_NoCallFoundObj);
			return null;
		}

		// the user who set up the conference of a conference, member or call guid (or of the call with the SIP call id)
		internal ATGuid? FindConferenceOrganizer(ATGuid? a_guid, long? a_sipCallId, bool a_bThrow = false)
		{
			if (a_guid == null && a_sipCallId != null)
				a_guid = GetCallInfos().Cast<CallInfo>().FirstOrDefault(ci => Convert.ToString(ci.CallID) == a_sipCallId.ToString())?.Guid;
			if (a_guid != null)
			{
				lock (m_conferences)
				{
					foreach (var c in m_conferences.Values)
					{
						// the first conference whose own guid, a member guid or a member's
						// dependent call guid matches gives its parent.
						if (c.Conf.Guid == a_guid || c.Conf.Members.Any(m => m.Guid == a_guid || m.DependCallGuids.Contains(a_guid.Value)))
							return c.Parent;
					}
				}
			}
			if (a_bThrow)
				throw new ATTCallException(ResX.Ids_Ex_call_NoCallFoundObj);
			return null;
		}
		#endregion

		#region IDebugObject
		public long DebugObjectID => m_debugObjectID;
		public string DebugObjectSource => "LineProxy";
		public string DebugObjectName => m_debugObjectName;
		public ATGuid AdminObjectGuid => Guid;
		/// <summary>
		/// valid only while the PBX still maps this line's guid to this very instance.
		/// </summary>
		public bool DebugObjectValid => !Guid.IsEmptyGuid && m_phoneCmdProxy?.FindLine(Guid) == this;

		public string DebugObjectInfo
		{
			get
			{
				try
				{
					return string.Format("{0}: flags={1}, calls={2}, EventIdx={3}", m_time, StateFlags, m_listCalls.Count, m_nEventIdx);
				}
				catch (Exception e)
				{
					// a failure while formatting returns the exception text instead of throwing.
					return e.ToString();
				}
			}
		}

		public IDebugObject[] GetDebugObjectChilds(bool a_srv2clt)
		{
			// toward the client the children are the line connections; otherwise the PBX proxy.
			return a_srv2clt ? AllLCs.Cast<IDebugObject>().ToArray() : new IDebugObject[] { m_phoneCmdProxy };
		}

		public byte DebugTrace
		{
			get { return m_debugTraceValue; }
			set
			{
				m_debugTraceValue = value;
				// any value above 0 turns tracing on, and new snapshot events take it over in
				// OnPbxSnapShot.
				m_debugTrace = value > 0;
			}
		}

		private class TraceInfo
		{
			public ATTAdminObjectWatch Watch;
			public DateTime LastStateTrace;
			public DateTime LastDebugTrace;

			public TraceInfo(ATTAdminObjectWatch a_watch)
			{
				Watch = a_watch;
			}
		}

		// lines reopened longest ago first
		internal class CompareLastReopenTicks : IComparer
		{
			public int Compare(object a_x, object a_y)
			{
				// an object that is not a LineProxy counts as -1 and sorts before any line with a
				// non-negative tick count.
				return ((a_x as LineProxy)?.LastReopenTicks ?? -1).CompareTo((a_y as LineProxy)?.LastReopenTicks ?? -1);
			}
		}
		#endregion
	}
}
