/*
 * Holds the per-call state of one telephony line call: its handle, call id, the guid sets of line,
 * partner, redirecting and redirection virtual lines with lazily resolved proxies, and the
 * payloads of several call info services. Each service update first checks that the service is
 * enabled in the PBX mask. With a_bSchedule set it only marks the call through its service flag.
 * Without it, it serializes the payload and either sends it to the PBX through SetCallInfo2 or, in
 * the idle variants, writes it into the active phone snapshot. Call state is guarded by
 * lock(this), flags and the task-finished event by their own locks. Release undoes the call
 * counter increment made by each constructor.
 */
using System;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Log;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using CALBEREL.Atlas.CallCenter.Info;

namespace CALBEREL.Atlas.Telephony {
	public class CallInfo
	{
		#region Enumerator, Fields, Properties

		#region Line

		/// <summary>
		/// Resolves the proxies on first read and caches them until the guid set changes. If the
		/// lookup yields null, the next read runs it again.
		/// </summary>
		public IReadOnlyList<VirtualLineProxy> LineVirtualLines
		{
			get
			{
				lock (this)
				{
					if (m_lineVirtualLines == null)
					{
						// proof that a cache is not easy
						m_lineVirtualLines = Line.PBX.Root.FindVirtualLineProxys(m_lineVirtualLineGuids);
					}
					return m_lineVirtualLines;
				}
			}
		}
		private IReadOnlyList<VirtualLineProxy> m_lineVirtualLines = null;
		private ATGuidCollection m_lineVirtualLineGuids = null;
		/// <summary>
		/// The getter hands out a clone, so callers cannot alter the stored set behind the cache; a
		/// null set is returned as null.
		/// </summary>
		public ATGuidCollection LineVirtualLineGuids
		{
			get
			{
				lock (this)
				{
					if (m_lineVirtualLineGuids == null)
						return null;
					return m_lineVirtualLineGuids.Clone();
				}
			}
			set
			{
				lock (this)
				{
					// An equal non-null set keeps the cached proxies. Any other value, null
					// included, replaces the set and drops the cache so the next LineVirtualLines
					// read looks the proxies up again.
					if (value != null && m_lineVirtualLineGuids != null && m_lineVirtualLineGuids.Equals(value))
						return;
					m_lineVirtualLines = null; // invalidate proxy cache
					m_lineVirtualLineGuids = value;
				}
			}
		}

		#endregion

		#region Partner

		/// <summary>
		/// Same lazy lookup and invalidation scheme as the line proxies, applied to the partner
		/// guid set.
		/// </summary>
		public IReadOnlyList<VirtualLineProxy> PartnerVirtualLines
		{
			get
			{
				lock (this)
				{
					if (m_partnerVirtualLines == null)
					{
						// proof that a cache is not easy
						m_partnerVirtualLines = Line.PBX.Root.FindVirtualLineProxys(m_partnerVirtualLineGuids);
					}
					return m_partnerVirtualLines;
				}
			}
		}
		private IReadOnlyList<VirtualLineProxy> m_partnerVirtualLines = null;
		private ATGuidCollection m_partnerVirtualLineGuids = null;
		public ATGuidCollection PartnerVirtualLineGuids
		{
			get
			{
				lock (this)
				{
					if (m_partnerVirtualLineGuids == null)
						return null;
					return m_partnerVirtualLineGuids.Clone();
				}
			}
			set
			{
				lock (this)
				{
					if (value != null && m_partnerVirtualLineGuids != null && m_partnerVirtualLineGuids.Equals(value))
						return;
					m_partnerVirtualLines = null; // invalidate proxy cache
					m_partnerVirtualLineGuids = value;
				}
			}
		}

		#endregion

		#region Redirecting

		/// <summary>
		/// Same lazy lookup and invalidation scheme, applied to the redirecting guid set.
		/// </summary>
		public IReadOnlyList<VirtualLineProxy> RedirectingVirtualLines
		{
			get
			{
				lock (this)
				{
					if (m_redirectingVirtualLines == null)
					{
						// proof that a cache is not easy
						m_redirectingVirtualLines = Line.PBX.Root.FindVirtualLineProxys(m_redirectingVirtualLineGuids);
					}
					return m_redirectingVirtualLines;
				}
			}
		}
		private IReadOnlyList<VirtualLineProxy> m_redirectingVirtualLines = null;
		private ATGuidCollection m_redirectingVirtualLineGuids = null;
		public ATGuidCollection RedirectingVirtualLineGuids
		{
			get
			{
				lock (this)
				{
					if (m_redirectingVirtualLineGuids == null)
						return null;
					return m_redirectingVirtualLineGuids.Clone();
				}
			}
			set
			{
				lock (this)
				{
					if (value != null && m_redirectingVirtualLineGuids != null && m_redirectingVirtualLineGuids.Equals(value))
						return;
					m_redirectingVirtualLines = null; // invalidate proxy cache
					m_redirectingVirtualLineGuids = value;
				}
			}
		}

		#endregion

		#region Redirection
		/// <summary>
		/// Same lazy lookup and invalidation scheme, applied to the redirection guid set.
		/// </summary>
		public IReadOnlyList<VirtualLineProxy> RedirectionVirtualLines
		{
			get
			{
				lock (this)
				{
					if (m_redirectionVirtualLines == null)
					{
						// proof that a cache is not easy
						m_redirectionVirtualLines = Line.PBX.Root.FindVirtualLineProxys(m_redirectionVirtualLineGuids);
					}
					return m_redirectionVirtualLines;
				}
			}
		}
		private IReadOnlyList<VirtualLineProxy> m_redirectionVirtualLines = null;
		private ATGuidCollection m_redirectionVirtualLineGuids = null;
		public ATGuidCollection RedirectionVirtualLineGuids
		{
			get
			{
				lock (this)
				{
					if (m_redirectionVirtualLineGuids == null)
						return null;
					return m_redirectionVirtualLineGuids.Clone();
				}
			}
			set
			{
				lock (this)
				{
					if (value != null && m_redirectionVirtualLineGuids != null && m_redirectionVirtualLineGuids.Equals(value))
						return;
					m_redirectionVirtualLines = null; // invalidate proxy cache
					m_redirectionVirtualLineGuids = value;
				}
			}
		}
		#endregion

		#region Service 1 CallData
		private ATTCallData m_callData = null;
		public ATTCallData CallData
		{
			get { return m_callData; }
			set
			{
				lock (this)
				{
					m_callData = value;
				}
			}
		}

		// get (try) or create CallData instance - and set it as CallData
		public ATTCallData CreateCallData
		{
			// Makes sure a CallData instance exists, creating an empty one under the lock if none
			// is set, and returns the stored instance so later updates serialize it.
			get
			{
				lock (this)
				{
					if (m_callData == null)
						m_callData = new ATTCallData();
					return m_callData;
				}
			}
		}

		/// <summary>
		/// With a_bSchedule true, only marks the call with SrvUpdateCallData. With it false,
		/// serializes CallData and sends it to the PBX for this handle.
		/// </summary>
		public void UpdateCallData(bool a_bSchedule)
		{
			if (!Line.IsOpen || !IsServiceEnabled(CallInfoFlags.SrvUpdateCallData))
				return;
			try
			{
				string data = "";
				lock (this)
				{
					// Nothing is sent while the call has no handle (0) or no CallData, so a call
					// built with the handle-less constructor is skipped until SetHandle runs.
					if (hCall == 0 || m_callData == null)
						return;

					// Serialization happens inside the lock so CallData cannot be swapped
					// mid-write; the PBX command runs after the lock is released.
					if (!a_bSchedule)
					{
						m_callData.SerializeData(ref data, Line.CnoService);
					}
				}
				if (a_bSchedule)
				{
					EditFlags(CallInfoFlags.SrvUpdateCallData, CallInfoFlags.Empty);
				}
				else
				{
					Line.PBX.PhoneCmd.SetCallInfo2(hCall, enumCallInfo.CI_ATT_CallData,
						data, "AsyncData=###internal###\r\nTryFindCall=true");
				}
			}
			catch (Exception e)
			{
				Log.CallInfoService.WriteLine("CALBEREL.Atlas.Telephony.CallInfo.UpdateCallData", e);
			}
		}

		/// <summary>
		/// Writes the serialized CallData straight into the active phone snapshot instead of
		/// sending a PBX command, and calls UpdateChange only when the stored text differs.
		/// </summary>
		public void UpdateIdleCallData()
		{
			try
			{
				string data = "";
				lock (this)
				{
					if (hCall == 0 || m_callData == null
						|| !IsServiceEnabled(CallInfoFlags.SrvUpdateCallData)
						)
					{
						return;
					}
					m_callData.SerializeData(ref data, Line.CnoService);
				}

				string currentData = "";
				var pssc = Line.ActivePhoneSnapShot;
				if (pssc == null)
					return;

				// A failed read leaves currentData as "", so the snapshot is still written unless
				// the new data is also "".
				try { currentData = pssc.CallInfo[hCall, enumCallInfo.CI_ATT_CallData]; }
				catch { }
				if (currentData != data)
				{
					pssc.CallInfo[hCall, enumCallInfo.CI_ATT_CallData] = data;
					pssc.UpdateChange();
				}
			}
			catch (Exception e)
			{
				Log.CallInfoService.WriteLine("CALBEREL.Atlas.Telephony.CallInfo.UpdateIdleCallData", e);
			}
		}
		#endregion

		#region Service 2 Call Tracking
		private ATTCallTracking m_callTracking = null;
		public ATTCallTracking CallTracking
		{
			get { return m_callTracking; }
			set
			{
				lock (this)
				{
					m_callTracking = value;
				}
			}
		}

		/// <summary>
		/// Mirrors UpdateCallData for the call tracking payload, using the SrvUpdateCallTracking
		/// flag and the CI_ATT_CallTracking field.
		/// </summary>
		public void UpdateCallTracking(bool a_bSchedule)
		{
			if (!Line.IsOpen || !IsServiceEnabled(CallInfoFlags.SrvUpdateCallTracking))
				return;

			try
			{
				string data = "";
				lock (this)
				{
					if (hCall == 0 || m_callTracking == null)
						return;

					if (!a_bSchedule)
					{
						m_callTracking.SerializeData(ref data);
					}
				}
				if (a_bSchedule)
				{
					EditFlags(CallInfoFlags.SrvUpdateCallTracking, CallInfoFlags.Empty);
				}
				else
				{
					Line.PBX.PhoneCmd.SetCallInfo2(hCall,
						enumCallInfo.CI_ATT_CallTracking,
						data, "AsyncData=###internal###\r\nTryFindCall=true");
				}
			}
			catch (Exception e)
			{
				Log.CallInfoService.WriteLine("CALBEREL.Atlas.Telephony.CallInfo.UpdateCallTracking", e);
			}
		}

		/// <summary>
		/// Mirrors UpdateIdleCallData for call tracking, and afterwards unregisters the call from
		/// the tracking service.
		/// </summary>
		public void UpdateIdleCallTracking()
		{
			try 
			{
				string data = "";
				lock (this)
				{
					if (hCall == 0 || m_callTracking == null
						|| !IsServiceEnabled(CallInfoFlags.SrvUpdateCallTracking))
					{
						return;
					}
					m_callTracking.SerializeData(ref data);
				}

				string currentData = "";
				var pssc = Line.ActivePhoneSnapShot;
				if (pssc == null)
					return;

				try { currentData = pssc.CallInfo[hCall, enumCallInfo.CI_ATT_CallTracking];	}
				catch {}
				if (currentData != data)
				{
					pssc.CallInfo[hCall, enumCallInfo.CI_ATT_CallTracking] = data;
					pssc.UpdateChange();
				}
			}
			catch (Exception e)
			{
				Log.CallInfoService.WriteLine("CALBEREL.Atlas.Telephony.CallInfo.UpdateIdleCallTracking", e);
			}
			finally
			{
				// Runs on every path, including the early returns inside the try block, so the
				// call is removed from tracking even when nothing was written.
				CallTrackingService.Instance.RemoveCall(this, this.CallID, null);
			}
		}
		#endregion

		#region Service 4 Call Center Queue
		public ATCallCenterAgentOriginateInfoEventArgs AgentOriginateInfo { get; set; }

		/// <summary>
		/// Sends the call center queue as the call's redirecting info: the queue's dialable number,
		/// the queue name and the CallCenterQueue reason.
		/// </summary>
		public void UpdateCallCenterInfo(bool a_bSchedule)
		{
			if (!Line.IsOpen || !IsServiceEnabled(CallInfoFlags.SrvUpdateCallCenterInfo))
				return;

			// Reads the property once, so the checks and the payload below all use the same info
			// object.
			ATCallCenterAgentOriginateInfoEventArgs info = AgentOriginateInfo;
			try
			{
				string data = "";
				lock (this)
				{
					if (hCall == 0 || info == null)
						return;

					// When the call already has a redirecting number, nothing is sent and that
					// number stays in place; only the skip is traced.
					var redirectingNumber = Line.ActivePhoneSnapShot.get_CallNumber(hCall, enumCallNumbers.CN_Redirecting);
					if (!string.IsNullOrEmpty(redirectingNumber))
					{
						Log.CallInfoService.TRACE(() => $"{this}: parentUser={ParentUserGuid}, {Trace(info)}, SetCallInfo.Redirecting skipped: redirectingNumber={redirectingNumber}");
						return;
					}

					if (!a_bSchedule)
					{
						string dialable, dialableCountryCode, dialableAreaCode;
						// Converts the queue's display number to dialable form. If the number is
						// external and external dialing is disabled in the service flags, the
						// external dialing prefix is removed.
						dialable = Line.CnoService.DisplayToDialable(info.CalledQueueNumber,
							false, out dialableCountryCode, out dialableAreaCode);

						// strip away external dialing prefix if external dialing is disabled.
						if (Line.CnoService.IsExternal(info.CalledQueueNumber))
							if ((Line.CnoService.Flags & ATCltNoSvcFlag.ExternalDialingEnabled) == 0)
								Line.CnoService.StripExtDialPrefix(ref dialable);

						// Builds an option string with Format 1, Number, Name and the integer
						// Reason value.
						ATTCltRoot.AddOptionInt(ref data, "Format", 1);
						ATTCltRoot.AddOptionString(ref data, "Number", dialable);
						ATTCltRoot.AddOptionString(ref data, "Name", info.QueueName);
						ATTCltRoot.AddOptionInt(ref data, "Reason", (int)(Reason.CallCenterQueue));
					}
				}

				if (a_bSchedule)
				{
					EditFlags(CallInfoFlags.SrvUpdateCallCenterInfo, CallInfoFlags.Empty);
				}
				else
				{
					Log.CallInfoService.TRACE(() => $"{this}: parentUser={ParentUserGuid}, {Trace(info)}, SetCallInfo.Redirecting: {data}");
					Line.PBX.PhoneCmd.SetCallInfo2(hCall, enumCallInfo.CI_Redirecting, data, "AsyncData=###internal###");
				}
			}
			catch (Exception ex)
			{
				Log.CallInfoService.TRACE(() => $"{this}: parentUser={ParentUserGuid}, update of {Trace(info)} failed: {ex}");
			}
		}

		/// <summary>
		/// Reports an agent break-out to the call center once per call, and only while the call is
		/// connected or active and carries a broken-out flag.
		/// </summary>
		public void HandleAgentBreakOut(bool a_bSchedule)
		{
			ATCallCenterAgentOriginateInfoEventArgs info = AgentOriginateInfo;
			if (info == null || m_agentBreakOutDone)
				return;
			try
			{
				var pssc = Line.ActivePhoneSnapShot;
				enumCallStateFlags csf;
				enumCallStates cs;
				lock (this)
				{
					if (hCall == 0 || m_agentBreakOutDone)
						return;
					cs = pssc.CallState[hCall];
					if ((cs & enumCallStates.CS_CONNECTED_OR_ACTIVE) == 0)
						return;
					csf = pssc.CallFlags[hCall];
					if ((csf & enumCallStateFlags.CSF_BROKEN_OUT) == 0)
						return;
					// The done flag is set under the lock before the report is made, so a second
					// non-scheduled call returns early even if ForceAgentBreakOut throws.
					if (!a_bSchedule)
					{
						m_agentBreakOutDone = true;
					}
				}

				if (a_bSchedule)
				{
					EditFlags(CallInfoFlags.SrvHandleAgentBreakOut, CallInfoFlags.Empty);
				}
				else
				{
					var redirectionNumber = pssc.get_CallNumber(hCall, enumCallNumbers.CN_Redirection);
					var redirectionReason = ATCallCenterQueueEndCause.AgentForceBrakedOut;
					// Masks the call flags to the broken-out bits; the urgent-alert reason is
					// chosen only when the masked value equals the broadcast flag exactly,
					// otherwise the plain forced break-out reason stays.
					var cand = csf & enumCallStateFlags.CSF_BROKEN_OUT;
					if (cand == enumCallStateFlags.CSF_BROKEN_OUT_BROADCAST)
					{
						redirectionReason = ATCallCenterQueueEndCause.AgentForceBrakedOutUrgentCallAlert;
					}

					Log.CallInfoService.TRACE(() => $"{this}: parentUser={ParentUserGuid}, {Trace(info)}, redirectionNumber={redirectionNumber}, redirectionReason={redirectionReason}");

					CallInfoService.Instance.CallCenter.ForceAgentBreakOut(
						ParentUserGuid,
						info.ContainerID,
						info.QueueID,
						info.CallID,
						redirectionNumber,
						redirectionReason
					);
				}
			}
			catch (Exception ex)
			{
				Log.CallInfoService.TRACE(ex);
			}
		}

		/// <summary>
		/// Builds a multi-line trace text of the agent originate info for log output, and a fixed
		/// placeholder when the info is null.
		/// </summary>
		internal static string Trace(ATCallCenterAgentOriginateInfoEventArgs a_agentInfo)
		{
			if (a_agentInfo == null)
				return "ATCallCenterAgentOriginateInfoEventArgs(<null>)";

			return
				$"{a_agentInfo}\n\tQueueName:{a_agentInfo.QueueName}\n\tUserName:{Services.GetUserDisplayName(a_agentInfo.ID)}\n\tCallID:{a_agentInfo.CallID}\n\tCallerNumber:{a_agentInfo.CallerNumber}\n\tCalledQueueNumber:{a_agentInfo.CalledQueueNumber})";
		}
		#endregion

		#endregion

		#region Lifetime

		/// <summary>
		/// Keeps HandleAgentBreakOut from reporting the same call twice.
		/// </summary>
		private bool m_agentBreakOutDone = false;
		/// <summary>
		/// Asserts a non-empty guid and a nonzero handle, and counts the call; Release decrements
		/// the counter again.
		/// </summary>
		public CallInfo(ATGuid a_guid, LineProxy a_line, int a_hCall)
		{
			Log.CallInfoService.Assert(!a_guid.IsEmptyGuid, "CALBEREL.Atlas.Telephony.CallInfo.CallInfo");
			Log.CallInfoService.Assert(a_hCall != 0, "CALBEREL.Atlas.Telephony.CallInfo.CallInfo");

			Guid = a_guid;
			Line = a_line;
			hCall = a_hCall;

			PerformanceCounterServices.Instance.IncCalls(1);

			// When call center lookup is enabled, looks for a static hunt group virtual line with
			// this line's guid. If that line belongs to a parent user, its guid becomes
			// ParentUserGuid, which is used in the call center traces and in ForceAgentBreakOut.
			if(IsServiceEnabled(CallInfoFlags.SrvFindCallCenterInfo))
			{
				// set parent guid for call center agents
				var line = Line.PBX.Root.FindStaticVirtualLineProxy(Line.Guid, enumVirtualLineType.VLT_HuntGroup);
				if(line != null && line.ParentUser)
				{
					ParentUserGuid = line.ParentGuid;
				}
			}

		}

		/// <summary>
		/// Creates a call without a handle (0); the update methods skip it until SetHandle supplies
		/// one.
		/// </summary>
		public CallInfo(ATGuid a_guid, LineProxy a_line)
		{
			Log.CallInfoService.Assert(!a_guid.IsEmptyGuid, "CALBEREL.Atlas.Telephony.CallInfo.CallInfo");

			Guid = a_guid;
			Line = a_line;
			hCall = 0;
			PerformanceCounterServices.Instance.IncCalls(1);
		}

		public override string ToString()
		{
			return string.Format("CallInfo({0}, {1}, hCall={2}, CallID={3})", Guid, Line?.TraceName, hCall, CallID);
		}

		public ATGuid ParentUserGuid { get; private set; }

		public int hCall { get; private set; }

		public void SetHandle(int a_hCall)
		{
			lock (this)
			{
				hCall = a_hCall;
			}
		}

		public ATGuid Guid { get; private set; }



		public LineProxy Line { get; private set; }
		/// <summary>
		/// Any overlapping bit counts as enabled. Any exception while reading the PBX mask gives
		/// false.
		/// </summary>
		public bool IsServiceEnabled(CallInfoFlags a_flags)
		{
			try
			{
				return ((Line.PBX.CallInfoServiceMask & a_flags) != CallInfoFlags.Empty);
			}
			catch { } // when no connection is established take it as not enabled

			return false;
		}

		/// <summary>
		/// Each element is cast to CallInfo by the foreach, so an element of another type throws.
		/// Null elements are ignored by the single-item overload.
		/// </summary>
		public static void Release(ArrayList a_infos)
		{
			if (a_infos == null)
				return;

			foreach (CallInfo info in a_infos)
			{
				Release(info);
			}
		}

		/// <summary>
		/// Removes the call from the tracking service and the task service, then decrements the
		/// call counter raised by the constructors.
		/// </summary>
		public static void Release(CallInfo a_info)
		{
			if (a_info == null)
				return;

			CallTrackingService.Instance.RemoveCall(a_info, a_info.CallID, null);
			CallInfoService.Instance.RemoveTask(a_info);

			PerformanceCounterServices.Instance.IncCalls(-1);
		}

		#endregion

		#region CallID

		public object CallID
		{
			get { return m_id; }
			set
			{
				lock (this)
				{
					m_id = value;
				}
			}
		}

		private object m_id = null;

		#endregion

		#region Flags
		/// <summary>
		/// Flags have their own lock, separate from lock(this) used for the call state.
		/// </summary>
		private readonly object m_muxFlags = new object();
		private CallInfoFlags m_flags;

		public CallInfoFlags Flags
		{
			get
			{
				lock (m_muxFlags)
				{
					return m_flags;
				}
			}
		}
		/// <summary>
		/// Adds before it removes, so a bit passed in both arguments ends up cleared.
		/// </summary>
		public void EditFlags(CallInfoFlags a_add, CallInfoFlags a_remove)
		{
			lock (m_muxFlags)
			{
				m_flags |= a_add;
				m_flags &= ~a_remove;
			}
		}
		public void AddFlags(CallInfoFlags a_add)
		{
			lock (m_muxFlags)
			{
				m_flags |= a_add;
			}
		}
		public void RemoveFlags(CallInfoFlags a_remove)
		{
			lock (m_muxFlags)
			{
				m_flags &= ~a_remove;
			}
		}
		public bool HasFlags(CallInfoFlags a_flags)
		{
			lock (m_muxFlags)
			{
				// True when any of the given bits is set. For example, passing two flags of which
				// only one is set returns true.
				return (m_flags & a_flags) != 0;
			}
		}
		#endregion

		#region Task Handling
		private readonly object m_muxTaskFinished = new object();
		private ManualResetEvent m_eventTaskFinished = null;

		/// <summary>
		/// Returns one shared event per call, creating it unsignalled or resetting an existing one,
		/// so a waiter does not see a signal left from an earlier task.
		/// </summary>
		public ManualResetEvent CreateTaskFinishedEvent()
		{
			lock (m_muxTaskFinished)
			{
				if (m_eventTaskFinished == null)
				{
					m_eventTaskFinished = new ManualResetEvent(false);
				}
				else
				{
					// do not open event in always unsignalled environment;
					m_eventTaskFinished.Reset();
				}
				return m_eventTaskFinished;
			}
		}

		/// <summary>
		/// Signals the event before disposing it so waiters are released, then clears the field so
		/// the next CreateTaskFinishedEvent builds a new one.
		/// </summary>
		public void ReleaseTaskFinishedEvent()
		{
			lock (m_muxTaskFinished)
			{
				if (m_eventTaskFinished != null)
				{
					m_eventTaskFinished.Set();
					m_eventTaskFinished.SafeDispose();
					m_eventTaskFinished = null;
				}
			}
		}

		/// <summary>
		/// Signals without disposing, so the same event can be reset and reused; does nothing when
		/// no event has been created.
		/// </summary>
		public virtual void SetTaskFinished()
		{
			lock (m_muxTaskFinished)
			{
				if (m_eventTaskFinished != null)
				{
					m_eventTaskFinished.Set();
				}
			}
		}


		#endregion
	}
}
