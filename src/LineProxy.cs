/*
 * Keeps the per-line state of a telephony line: identity data taken from the line caps, a
 * lock-guarded set of state flags with a manual-reset event that wakes waiters, and the follow-me
 * (FMC) forwarding sync that flag and feature changes start. EditStateFlags is the one place flags
 * change. It updates the performance counters while holding the lock, then calls
 * HandleStateChanged after releasing it. HandleStateChanged does not run FMC work inline; it
 * queues it on m_fmcSyncQueue. FmcDeviceUpSync checks a server tag and sync counter, finds the
 * user's CTI main virtual line, and turns all-calls forwarding on or off there.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.TPL;
using CALBEREL.Atlas.Telephony.Config;

namespace CALBEREL.Atlas.Telephony
{
	public partial class LineProxy : IDebugObject
	{
		#region Properties
		private PhoneCmdProxy	m_phoneCmdProxy;
		private int m_nEventIdx = -1;
		private ATTPBXLineObjectSerial m_caps;
		private string m_guidStr;
		/// <summary>
		/// A boxed int used only as a lock object; readonly so the lock identity cannot change.
		/// </summary>
		private readonly object m_muxActiveSnapShot = 1;
		private PhoneSnapShotEvent m_activeSnapShot;
		private readonly Hashtable m_listLCs = Hashtable.Synchronized(new Hashtable());
		private int m_nLineID;
		private readonly ATMapGuidToObject m_listCalls = new ATMapGuidToObject();
		private readonly ConcurrentDictionary<ATGuid, DateTime> m_listRecentCalls = new ConcurrentDictionary<ATGuid, DateTime>();
		/// <summary>
		/// Compared with the counter parsed from the server tag in FmcDeviceUpSync; if they differ,
		/// that sync is dropped.
		/// </summary>
		private long m_fmcSyncCounter;
		private ATTAdminTableData m_traceData;
		/// <summary>
		/// Holds a boxed ATGuid of the parent user, cached when an FMC virtual line is found. It is
		/// null until then and is the fallback when that line is no longer found.
		/// </summary>
		private object m_fmcParentUserGuid;
		private static readonly HashSet<ATTPBXType> s_agentONDSupported;
		private const string OND_Key_ANYDEVICE_SOFTPHONE = "AD2";
		private const string OND_Key_ANYDEVICE = "AD";
		private const string OND_Key_ONENUMBER = "OND";
		private static readonly IReadOnlyDictionary<int, (string, string, string)> s_agentONDKeys;
		private static readonly ATUri[] s_emptyUriArray;
		private enumTelErrors m_lastErrorNumber;
		private string m_lastErrorText;
		private enumServiceChangeReason m_lastErrorReason;
		private object m_conferenceLine;
		private static enumServiceChangeReason m_svcErrorMask;
		private static readonly Tuple<ATTForwardDataList, string> s_fwdNotSupported;
		private static readonly Tuple<ATTForwardDataList, string> s_fwdFailed;
		private string m_lastErrorTextOutOfService;
		private enumServiceChangeReason m_lastErrorReasonOutOfService;
		private bool m_debugTrace;
		private byte m_debugTraceValue;
		private string m_lineAddressHash = "";
		private DateTime m_objectStateDetailsRequested = DateTime.MinValue;
		/// <summary>
		/// FMC sync and OND key updates queued by both HandleStateChanged overloads run from here
		/// instead of on the caller's thread.
		/// </summary>
		private readonly ATTaskQueueEx m_fmcSyncQueue = new ATTaskQueueEx(null);
		private readonly Dictionary<WeakReference, TraceInfo> m_traceInfo = new Dictionary<WeakReference, TraceInfo>();
		private string m_LogContextFmt = "CALBEREL.Atlas.Telephony.LineProxy.{0}";
		/// <summary>
		/// Pending completions that every run of FmcDeviceUpSync takes out and resolves with true
		/// before doing anything else.
		/// </summary>
		private readonly ATThreadSafeList<TaskCompletionSource<bool>> m_handleSoftphoneAutoDeviceSelectionCompletion = new ATThreadSafeList<TaskCompletionSource<bool>>();
		private DateTime m_time = DateTime.MinValue;
		private long m_debugObjectID = TelephonyDebug.NewDebugObjectID;
		private string m_debugObjectName = "";

		public LineProxy(PhoneCmdProxy a_phoneCmdProxy, ATTPBXLineObjectSerial a_caps, int a_nLineID)
		{
			m_phoneCmdProxy = a_phoneCmdProxy;
			m_caps = a_caps;
			m_guidStr = a_caps.Guid.ToString();
			m_nLineID = a_nLineID;
			m_debugObjectName = string.Format("{0}/{1}", a_caps.Name, a_caps.LineAddress);
			// The trailing {0} is appended after formatting so it survives as a placeholder. For
			// example, name L1, address 100 and debug ID 7 give "...LineProxy(L1/100)[7].{0}", and
			// LogContext called from Open yields "...[7].Open".
			m_LogContextFmt = string.Format("CALBEREL.Atlas.Telephony.LineProxy({0})[{1}].", m_debugObjectName, m_debugObjectID) + "{0}";
			// Registration happens last, so the debug name and ID are already set.
			TelephonyDebug.RegisterDebugObject(this);
		}

		private string LogContext([CallerMemberName] string a_func = "")
		{
			return string.Format(m_LogContextFmt, a_func);
		}

		public ATGuid Guid
		{
			get	{ return m_caps.Guid; }
		}

		public string GuidStr
		{
			get { return m_guidStr; }
		}

		public int LineID
		{
			get { return m_nLineID; }
		}

		public ATTPBXLineObjectSerial Caps
		{
			get { return m_caps; }
		}
		#endregion


		#region Status
		private readonly object m_muxStateFlags = 1;
		private LineStateFlags m_stateFlags;
		/// <summary>
		/// Signalled by EditStateFlags whenever the flags actually change; WaitOnStateFlags
		/// rechecks the flags after every wake.
		/// </summary>
		private System.Threading.ManualResetEvent m_eventFlagsChanged = new System.Threading.ManualResetEvent(false);
		public LineStateFlags StateFlags
		{
			get
			{
				lock (m_muxStateFlags) { return m_stateFlags; }
			}
		}
		// varconfig test
		public int VarConfigErrors { get; private set; }
		public string VarConfigErrorText { get; private set; }
		public void ResetVarConfigErrors()
		{
			VarConfigErrors = 0;
			VarConfigErrorText = null;
		}
		/// <summary>
		/// Null values and blank texts are not counted. Every counted error raises the count, but
		/// only the first non-empty text is kept.
		/// </summary>
		public void AddVarConfigError(string a_key, object a_value, string a_text)
		{
			if (a_value == null || string.IsNullOrWhiteSpace(a_text)) return;
			VarConfigErrors++;
			if (string.IsNullOrEmpty(VarConfigErrorText)) VarConfigErrorText = a_text;
		}

		public bool WaitOnStateFlags(int a_milliseconds, LineStateFlags a_flags)
		{
			return WaitOnStateFlags(TimeSpan.FromMilliseconds(a_milliseconds), a_flags);
		}

		/// <summary>
		/// Works to an absolute deadline, so repeated wakes do not stretch the total wait. The
		/// flags are checked before waiting, so a zero wait still returns true if they are already
		/// present. Example: 500 ms at tick 1000 gives deadline 1500; a wake at tick 1200 waits at
		/// most 300 ms more; past 1500 it returns false.
		/// </summary>
		public bool WaitOnStateFlags(TimeSpan a_wait, LineStateFlags a_flags)
		{
			long waitMillis = (long)a_wait.TotalMilliseconds;
			long ttoMillis = Services.TickCount + waitMillis;
			for (; ; )
			{
				if (HasStateFlags(a_flags))
					return true;

				waitMillis = ttoMillis - Services.TickCount;
				if (waitMillis < 0)
					break;

				m_eventFlagsChanged.WaitOne((int)waitMillis, false);
			}

			return false;
		}

		/// <summary>
		/// Adds first and removes second, so a flag named in both a_add and a_remove ends up
		/// cleared. Returns true only when the flag value actually changed.
		/// </summary>
		public bool EditStateFlags(LineStateFlags a_add, LineStateFlags a_remove)
		{
			LineStateFlags oldFlags;
			LineStateFlags newFlags;

			lock (m_muxStateFlags)
			{
				oldFlags = m_stateFlags;
				m_stateFlags |= a_add;
				m_stateFlags &= ~a_remove;

				// Removing both OpenInService and OpenCalled from a line that was in service keeps
				// LastOpenSuccess set; only a reported open failure clears it.
				if ((LineStateFlags.OpenInService | LineStateFlags.OpenCalled) == (a_remove & (LineStateFlags.OpenInService | LineStateFlags.OpenCalled)) && (oldFlags & LineStateFlags.OpenInService) != 0)
				{
					// User want to remove LastOpenSuccess, but because set before (LastOpenSuccess = Open & Service), do not remove
					// reset will be done by signal an Open failed!
					m_stateFlags |= LineStateFlags.LastOpenSuccess;
				}
				else if ((oldFlags & LineStateFlags.OpenCalled) == 0 && (a_add & LineStateFlags.OpenCalled) != 0)
				{
					// INITIAL (automatic) open request: reset the last open success flag - attention last error is also reset! After reopen, an initial open success has to be issued!
					m_stateFlags &= ~LineStateFlags.LastOpenSuccess;
				}

				// Snapshot taken under the lock so the change handler below sees exactly this
				// transition, even if another thread edits the flags next.
				newFlags = m_stateFlags;

				if (oldFlags != m_stateFlags)
				{
					// Notify all waiters
					m_eventFlagsChanged.Set();
					// Counters are updated inside the lock so their increments follow the same
					// order as the flag transitions.
					UpdatePerformanceCounter(oldFlags, m_stateFlags);
				}
			}

			if (oldFlags != newFlags)
			{
				// Called after the lock is released, so work started on a state change never runs
				// while the flags lock is held.
				HandleStateChanged(oldFlags, newFlags);
				return true;
			}

			return false;
		}

		public bool AddStateFlags(LineStateFlags a_add)
		{
			return EditStateFlags(a_add, LineStateFlags.Empty);
		}

		public bool RemoveStateFlags(LineStateFlags a_remove)
		{
			return EditStateFlags(LineStateFlags.Empty, a_remove);
		}

		/// <summary>
		/// Compares old and new flags with XOR and turns each change into a +1, -1 or 0 delta. When
		/// AutoLineOpen is on, the open count follows ReopenNormal; otherwise it follows Open.
		/// Example: with AutoLineOpen off, a change that clears Open and touches nothing else calls
		/// IncLines(-1, 0, 0).
		/// </summary>
		private void UpdatePerformanceCounter(LineStateFlags a_old, LineStateFlags a_new)
		{
			int openInc = 0;
			int inService = 0;
			int errorInc = 0;
			LineStateFlags changed = a_old ^ a_new;

			// TfsId: 104880
			// Performance counter "Open Lines" has the possibility to end in magazine > 0 counter.
			// This should be the case, while open up missing lines or reopen lines can cause more then one open event
			// in the same moment and therefor count up the open lines counter.
			// So the change is, not track more then 1 open event. After close, the next open event increments agaion by 1.

			// Only want to count changes
			if (ConfigServices.AutoLineOpen)
			{
				if ((changed & LineStateFlags.ReopenNormal) != 0)
				{
					// Update Open counter
					openInc = (a_new & LineStateFlags.ReopenNormal) != 0 ? 1 : -1;
				}
			}
			else if ((changed & LineStateFlags.Open) != 0)
			{
				// Update Open counter
				openInc = (a_new & LineStateFlags.Open) != 0 ? 1 : -1;
			}

			if ((changed & LineStateFlags.OpenInService) != 0)
			{
				// Update in service counter
				inService = (a_new & LineStateFlags.OpenInService) != 0 ? 1 : -1;
			}

			// Any change in the error bits counts as +1 if some error bit remains set afterward,
			// and -1 if none remain.
			if ((changed & LineStateFlags.LastErrorMask) != 0)
			{
				// Update Error counter
				errorInc = (a_new & LineStateFlags.LastErrorMask) != 0 ? 1 : -1;
			}

			// Update performance counters
			PerformanceCounterServices.Instance.IncLines(openInc, inService, errorInc);
		}

		private void HandleStateChanged(LineStateFlags a_old, LineStateFlags a_new)
		{
			// Acts only on the rising edge of OpenInService; staying in service or leaving service
			// queues nothing.
			if (((a_new & LineStateFlags.OpenInService) != 0) && ((a_old & LineStateFlags.OpenInService) == 0))
			{
				// There must be something asynchronously started from the line proxy, 
				// as HandleStateChanged is called from EditStateFlags and line proxy could currently be used.
				// So save results of HasStateFlags into fields for later processing
				// Workaround for fixes listed in Jira XP-7070.
				try
				{
					// A non-null PbxFsGateway selects the gateway path: a down-sync is queued
					// before the OND key update, and the queue keeps that order.
					bool isKandy = m_phoneCmdProxy.PbxFsGateway != null;

					if (isKandy)
					{
						m_fmcSyncQueue.EnqueueAction(() => FmcDeviceDownSync(true));
					}

					//XP-5443 
					m_fmcSyncQueue.EnqueueAction(() => UpdateAgentONDKeys());
				}
				catch (Exception x)
				{
					Log.FmcDeviceConfig.ERROR("Line:{0} - Exception:{1}", new object[] { this, x });
				}
			}
		}


		/// <summary>
		/// Only a_changedFeatures decides what is queued. With a gateway, a Forward change queues
		/// an up-sync and then an OND key update. Without a gateway and without PbxFsSip, a
		/// SimpleForwarding change queues the follow-me up-sync. With PbxFsSip set, nothing is
		/// queued.
		/// </summary>
		private void HandleStateChanged(enumLineChange a_change, enumFeatures a_changedFeatures, enumAgentChange a_agentChange)
		{
			// There must be something asynhcronously started from the line proxy, 
			// as HandleStateChanged is called from EditStateFlags and line proxy could currently be used.
			// So save results of HasStateFlags into fields for later processing!
			// Workaround for fixes listed in Jira XP-7070.
			try
			{
				bool isKandy = m_phoneCmdProxy.PbxFsGateway != null;
				if (isKandy)
				{
					if ((a_changedFeatures & enumFeatures.Forward) != 0)
					{
						m_fmcSyncQueue.EnqueueAction(() => FmcDeviceUpSync());
						m_fmcSyncQueue.EnqueueAction(() => UpdateAgentONDKeys());
					}
				}
				else if (m_phoneCmdProxy.PbxFsSip == null)
				{
					if ((a_changedFeatures & enumFeatures.SimpleForwarding) != 0)
					{
						m_fmcSyncQueue.EnqueueAction(() => FmcFollowMeUpSync());
					}
				}
			}
			catch (Exception x)
			{
				Log.FmcDeviceConfig.ERROR("Line:{0} - Exception:{1}", new object[] { this, x });
			}
		}

		/// <summary>
		/// Returns null when there is no gateway. Otherwise it finds the FollowMe virtual line
		/// keyed by this line's Guid and uses that line's parent as the user.
		/// </summary>
		private VirtualLineProxy FmcFindUserMainLineFromFmcLine(enumVirtualLineType a_mainLineType)
		{
			// early return
			if (m_phoneCmdProxy.PbxFsGateway == null) return null;

			#region Find FMC VirtualLine (Virtual Line of Type FollowMeFwd)

			ATGuid parentGuid = ATGuid.Empty;
			VirtualLineProxy vlFmc = m_phoneCmdProxy.Root.FindStaticVirtualLineProxy(Guid, enumVirtualLineType.FollowMe);

			if (vlFmc == null)
			{
				// Not a FMC child line, maybe its a BusyLine
				try
				{
					// The cast sits in a try, so an unusable cached value leaves parentGuid empty
					// and the lookup ends with null.
					if ((m_fmcParentUserGuid != null))
					{
						parentGuid = (ATGuid)m_fmcParentUserGuid;
					}
				}
				catch
				{
					// ignore
				}

				if (parentGuid.IsEmptyGuid)
				{
					Log.FmcDeviceConfig.TRACE("Line:{0} - No FMC vLine found!", new object[] { this }, ATLogEventType.None, ATLogLevel.Detail);
					return null;
				}

			}
			else
			{
				parentGuid = vlFmc.ParentGuid;
				m_fmcParentUserGuid = parentGuid;
			}

			#endregion

			#region Find corresponding FMC FWD line (VirtualLine of type CTI)

			VirtualLineProxy user_MainLineProxy = m_phoneCmdProxy.Root.FindUserMainVL(parentGuid, a_mainLineType);
			// A CTI line is accepted only when it is the user's first child, that is, ChildIndex
			// 0.
			if ((user_MainLineProxy == null) || (user_MainLineProxy.VirtualLineType == enumVirtualLineType.CTI && user_MainLineProxy.ChildIndex != 0))
			{
				Log.FmcDeviceConfig.TRACE("Line:{0} - No vLine of type={1} found!", new object[] { this, a_mainLineType }, ATLogEventType.None, ATLogLevel.Detail);
				return null;
			}
			return user_MainLineProxy;

			#endregion
		}

		/// <summary>
		/// Goes through this line's CTI virtual lines with ChildIndex 0 and looks up each one's
		/// user FollowMe main line. A result comes back only when exactly one such line is found; a
		/// second match returns null.
		/// </summary>
		private VirtualLineProxy FmcFindUserFmcLineFromCtiLine()
		{
			IReadOnlyList<VirtualLineProxy> cti_LineProxys = m_phoneCmdProxy.Root.FindVirtualLineProxys(Guid, enumVirtualLineType.CTI);
			VirtualLineProxy result = null;
			foreach (var cti_LineProxy in cti_LineProxys)
			{
				if (cti_LineProxy.ChildIndex == 0)
				{
					VirtualLineProxy fmc_LineProxy = m_phoneCmdProxy.Root.FindUserMainVL(cti_LineProxy.ParentGuid, enumVirtualLineType.FollowMe);
					if (fmc_LineProxy != null)
					{
						if ((fmc_LineProxy != null) && (result != null))
						{
							return null;
						}
						result = fmc_LineProxy;
					}
				}
			}
			return result;
		}


		/// <summary>
		/// FMC set simpleforwarding mode
		/// </summary>
		private void FmcDeviceUpSync((bool FollowMeState, string FollowMeFwdNr)? a_fmcData = null)
		{
			try
			{
				// Waiters are released at the very start, even when the sync below returns early
				// or throws.
				m_handleSoftphoneAutoDeviceSelectionCompletion.Swap(null).ForEach((tcs) => tcs.TrySetResult(true));

				Log.FmcDeviceConfig.TRACE("Line:{0} - Start FmcDeviceUpSync!", new object[] { this }, ATLogEventType.None, ATLogLevel.Debug);

				// Without explicit data, the follow-me state and number come from the line's own
				// FMC feature. This is only done when a gateway is present and the line is in
				// service.
				if (!a_fmcData.HasValue)
				{
					if ((m_phoneCmdProxy.PbxFsGateway == null) || !IsInService)
					{
						Log.FmcDeviceConfig.TRACE("Line:{0} - PbxFsGateway is null, or LineProxy is not in service!", new object[] { this }, ATLogEventType.None, ATLogLevel.Detail);
						return;
					}

					var activeFmcData = GetFmcData();
					if (activeFmcData == null)
					{
						Log.FmcDeviceConfig.TRACE("Line:{0} - activeFmcData is null!", new object[] { this }, ATLogEventType.None, ATLogLevel.Detail);
						return;
					}
					// A tag missing the "server" prefix is ignored. Otherwise the characters after
					// the six-letter prefix must parse as the sync counter: "server42" gives 42,
					// while "server" alone gives an empty string and fails.
					string fmcTag = activeFmcData.Item2.Value.Tag ?? string.Empty;
					if (!fmcTag.StartsWith("server"))
					{
						Log.FmcDeviceConfig.TRACE("Line:{0} - FMC feature is not set by server and ignored!", new object[] { this }, ATLogEventType.None, ATLogLevel.Debug);
						return;
					}
					if (!long.TryParse(fmcTag.Substring(6), out var fmcSyncCounter))
					{
						Log.FmcDeviceConfig.TRACE("Line:{0} - FMC feature has invalid tag without fmcSyncCounter: {1}", new object[] { this, fmcTag }, ATLogEventType.None, ATLogLevel.Debug);
						return;
					}
					if (fmcSyncCounter != m_fmcSyncCounter)
					{
						Log.FmcDeviceConfig.TRACE("Line:{0} - FMC feature set by server ignored because fmcSyncCounter has changed: {1} <-> {2}", new object[] { this, m_fmcSyncCounter, fmcSyncCounter }, ATLogEventType.None, ATLogLevel.Debug);
						return;
					}

					if (string.IsNullOrEmpty(activeFmcData.Item2.Value.FollowMeFwdNr))
					{
						Log.FmcDeviceConfig.TRACE("Line:{0} - Empty FollowMeFwdNr!", new object[] { this }, ATLogEventType.None, ATLogLevel.Detail);
						return;
					}

					// Only InactiveFollowing and ActiveFollowing are used; ActiveFollowing maps to
					// true, meaning forwarding on.
					if ((activeFmcData.Item2.Value.FollowMeState != ATTFollowMe.InactiveFollowing)
						&& (activeFmcData.Item2.Value.FollowMeState != ATTFollowMe.ActiveFollowing))
					{
						Log.FmcDeviceConfig.TRACE("Line:{0} - Inactive FollowMe-State {1} ignored", new object[] { this, activeFmcData.Item2.Value.FollowMeState }, ATLogEventType.None, ATLogLevel.Detail);
						return;
					}

					a_fmcData = (activeFmcData.Item2.Value.FollowMeState == ATTFollowMe.ActiveFollowing, activeFmcData.Item2.Value.FollowMeFwdNr);
				}
				else
				{
					// Explicit data skips the service, tag and counter checks; only the forward
					// number must be non-empty.
					if (string.IsNullOrEmpty(a_fmcData.Value.FollowMeFwdNr))
					{
						Log.FmcDeviceConfig.TRACE("Line:{0} - Empty FollowMeFwdNr!", new object[] { this }, ATLogEventType.None, ATLogLevel.Detail);
						return;
					}
				}

				var followMeFwdNr = new ATTCallNumber(a_fmcData.Value.FollowMeFwdNr);
				// Forwarding is changed on the user's CTI main line, not on this line.
				VirtualLineProxy vlFmcFwd = FmcFindUserMainLineFromFmcLine(enumVirtualLineType.CTI);
				if (vlFmcFwd == null)
				{
					Log.FmcDeviceConfig.TRACE("Line:{0} - No CTI vLine found!", new object[] { this }, ATLogEventType.None, ATLogLevel.Detail);
					return;
				}

				if (a_fmcData.Value.FollowMeState)
				{
					Log.FmcDeviceConfig.TRACE("Line:{0} - Set forwarding to on! followMeFwdNr={1}", new object[] { this, followMeFwdNr }, ATLogEventType.None, ATLogLevel.Debug);
					// The returned task is not awaited, so a failure of the set call does not
					// reach the catch below.
					TelephonySimple.TelephonyRemote.SetLineFeatureForwardAsync(
						a_userGuid: vlFmcFwd.ParentGuid,
						a_deviceId: null,
						a_lineGuid: vlFmcFwd.Guid,
						a_primaryLine: vlFmcFwd.PrimaryLine,
						a_fwdData: ATTForwardDataList.Create(ATTSimpleForwardMode.All, followMeFwdNr));
				}
				else
				{
					// Forwarding is cleared only if it is currently All to this same number;
					// forwarding the user set to another target is left alone. The read waits at
					// most 20 seconds.
					var task = TelephonySimple.TelephonyRemote.GetLineFeatureForwardAsync(
						a_userGuid: vlFmcFwd.ParentGuid,
						a_deviceId: null,
						a_lineGuid: vlFmcFwd.Guid,
						a_primaryLine: vlFmcFwd.PrimaryLine);
					if (task.Wait(TimeSpan.FromSeconds(20)) && (task.Result != null))
					{
						var lineData = task.Result?.FindSimpleMode();
						if ((lineData != null) && (lineData.SimpleMode == ATTSimpleForwardMode.All) && (lineData.ForwardNumber == followMeFwdNr))
						{
							Log.FmcDeviceConfig.TRACE("Line:{0} - Set forwarding to off!", new object[] { this }, ATLogEventType.None, ATLogLevel.Debug);
							TelephonySimple.TelephonyRemote.SetLineFeatureForwardAsync(
								a_userGuid: vlFmcFwd.ParentGuid,
								a_deviceId: null,
								a_lineGuid: vlFmcFwd.Guid,
								a_primaryLine: vlFmcFwd.PrimaryLine,
								a_fwdData: ATTForwardDataList.Create(ATTSimpleForwardMode.Off, followMeFwdNr));
						}
						else if (lineData == null)
						{
							Log.FmcDeviceConfig.TRACE("Line:{0} - mode == null!", new object[] { this }, ATLogEventType.None, ATLogLevel.Debug);
						}
						else
						{
							Log.FmcDeviceConfig.TRACE("Line:{0} - simpleMode = {1}; modeFwdNumber[{2}]; followMeFwdNr[{3}]!", new object[] { this, lineData.SimpleMode, lineData.ForwardNumber, followMeFwdNr }, ATLogEventType.None, ATLogLevel.Debug);
						}
					}
					else
					{
						// Logged on a timeout or a null result; forwarding is then left unchanged.
						Log.FmcDeviceConfig.WARNING("Line:{0} - GetLineFeatureForwardAsync timeout or task.result == null!");
					}
				}
			}
			catch (Exception x)
			{
				Log.FmcDeviceConfig.ERROR("Line:{0} - Exception:{1}", new object[] { this, x });
			}
		}
		#endregion

	}
}
