/*
 * Enriches telephony calls with derived data, partly inline and partly on a background worker.
 * AutoQueueTask reads one call's change bits from its line's phone snapshot. For each kind of
 * change it either runs the lookup at once, when that flag is in m_syncTaskMask, or sets a pending
 * Srv flag on the CallInfo. Calls with pending flags go onto a synchronized queue, which
 * ThreadProc drains one call at a time, running the flagged lookups in a fixed order: group calls,
 * number-to-line resolution, FMC device, call tracking and call-center agent info. Agent-originate
 * events arrive through the callback contract, are kept per user, are matched to inbound calls and
 * are pruned later by a delayed cleanup.
 */
using CALBEREL.Atlas.CallCenter;
using CALBEREL.Atlas.CallCenter.Info;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Telephony.Fmc;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CALBEREL.Atlas.Telephony
{
	public class CallInfoService : ICCInfoCallbackContract
	{
		/// <summary>
		/// Process-wide instance. The private constructor keeps it the only one, so the queue, the
		/// worker thread and both per-user maps are shared by every caller.
		/// </summary>
		public static readonly CallInfoService Instance = new CallInfoService();

		/// <summary>
		/// Set by Start and cleared by Shutdown. FindCnoLines uses its LineAddressLookup to turn
		/// number hashes into PBX and virtual line guids.
		/// </summary>
		private TelephonyModuleInfo m_root;
		private Thread m_serviceThread;
		/// <summary>
		/// Signalled by QueueTask whenever the queue holds work, and by Shutdown. Only the worker
		/// resets it, and only after it finds the queue empty.
		/// </summary>
		private readonly ManualResetEvent m_serviceThreadEvent = new ManualResetEvent(false);
		/// <summary>
		/// Checked each time the worker wakes. False makes ThreadProc leave its loop.
		/// </summary>
		private bool m_bRun;
		/// <summary>
		/// Holds the CallInfo objects waiting for the worker. Compound steps such as
		/// check-then-enqueue lock SyncRoot explicitly, so each call is queued at most once.
		/// </summary>
		private readonly Queue m_callInfoQueue = Queue.Synchronized(new Queue());

		/// <summary>
		/// The call the worker is currently processing, or null. It is guarded by m_csActive and
		/// read by the Schedule helpers and by the idle wait in AutoQueueTask.
		/// </summary>
		private CallInfo m_infoActive;
		private readonly object m_csActive = new object();
		/// <summary>
		/// Tasks whose bit is here run inline inside AutoQueueTask instead of being deferred.
		/// SrvFindCnoRedirectionLines and SrvHandleAgentBreakOut are not in it, so the branches
		/// that test those bits always defer them to the worker.
		/// </summary>
		private readonly CallInfoFlags m_syncTaskMask = CallInfoFlags.SrvFindCnoLineLines | CallInfoFlags.SrvFindCnoPartnerLines | CallInfoFlags.SrvFindCnoRedirectingLines | CallInfoFlags.SrvFindFmcDevice | CallInfoFlags.SrvFindCallTracking | CallInfoFlags.SrvFindCallCenterInfo;

		/// <summary>
		/// Inbound calls, keyed by parent user, that still have no matching agent-originate event.
		/// OnAgentInfo re-queues them when a new event arrives for that user. Immutable lists let
		/// the AddOrUpdate lambdas return a new list instead of mutating a shared one.
		/// </summary>
		private readonly ConcurrentDictionary<ATGuid, ImmutableList<CallInfo>> m_callInfoByUser = new ConcurrentDictionary<ATGuid, ImmutableList<CallInfo>>();
		/// <summary>
		/// Agent-originate events per agent ID. An entry leaves when FindCallCenterInfo matches it
		/// to a call, or when the queue-call cleanup removes the call IDs it belongs to.
		/// </summary>
		private readonly ConcurrentDictionary<ATGuid, ImmutableList<ATCallCenterAgentOriginateInfoEventArgs>> m_agentInfoByUser = new ConcurrentDictionary<ATGuid, ImmutableList<ATCallCenterAgentOriginateInfoEventArgs>>();

		/// <summary>
		/// Time from the first queued cleanup event until that batch is swapped out for processing.
		/// </summary>
		private static readonly TimeSpan AgentInfoCleanUpCycle = TimeSpan.FromMinutes(2);
		/// <summary>
		/// Collects queue-call events whose agents changed, until the cleanup cycle swaps them out.
		/// </summary>
		private readonly ATThreadSafeList<ATCallCenterQueueCallInfoEventArgs> m_agentInfoCleanup = new ATThreadSafeList<ATCallCenterQueueCallInfoEventArgs>();
		/// <summary>
		/// Extra wait after the swap before the batch's agent entries are actually pruned.
		/// </summary>
		private static readonly TimeSpan AgentInfoCleanUpDelay = TimeSpan.FromMinutes(1);

		private CallInfoService()
		{
		}

		#region Service

		/// <summary>
		/// Null before Start has created the connection and after Shutdown has disposed it.
		/// </summary>
		internal ICCInfoContract CallCenter => m_callCenter?.Interface;

		public void Start(TelephonyModuleInfo a_root)
		{
			// A second Start without an intervening Shutdown throws, because m_serviceThread is
			// still set.
			if (m_serviceThread != null)
				throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.CallInfoService.Start"));

			m_root = a_root;
			m_bRun = true;

			// The worker starts blocked and stays blocked until the first QueueTask or Shutdown.
			m_serviceThreadEvent.Reset();
			m_serviceThread = new Thread(ThreadProc);
			// ThreadProc asserts that it runs in the MTA, which this call requests.
			m_serviceThread.TrySetApartmentState(ApartmentState.MTA);
			m_serviceThread.IsBackground = true;
			m_serviceThread.Start();

			// A failed call-center connection is only logged. Call processing continues, but
			// without agent-originate events FindCallCenterInfo finds no matches.
			try
			{
				m_callCenter = ATContractWrapper<ICCInfoContract, ICCInfoCallbackContract>.Create(ATObjectFactory.Instance.ServerObjects, this);
				m_callCenter.Interface.Connect();
			}
			catch (Exception e)
			{
				Log.Module.ERROR(e, default, ATLogLevel.WARN);
			}
		}

		public void Shutdown()
		{
			// The callback connection is dropped first, so no further agent events arrive while
			// the worker stops.
			ATCSServices.SafeDispose(m_callCenter);
			m_callCenter = null;

			m_bRun = false;

			// Wakes the worker so it sees m_bRun as false and breaks out of its loop.
			m_serviceThreadEvent.Set();

			try
			{
				// The worker gets 200 ms to exit on its own before Abort is used. Any exception
				// here is ignored, and the finally block always clears the thread reference, so
				// Start can run again.
				if (m_serviceThread != null && m_serviceThread.IsAlive && !m_serviceThread.Join(200))
				{
					m_serviceThread.Abort();
				}
			}
			catch
			{
			}
			finally
			{
				m_serviceThread = null;
			}

			// Pending calls are discarded without running their tasks, and the queue counter is
			// reset to zero.
			m_callInfoQueue.Clear();
			PerformanceCounterServices.Instance.SetCallInfoServiceQueue(0);

			m_root = null;
		}
		#endregion
		#region Call Info Tasks

		/// <summary>
		/// Entry point for one call's change notification. It reads the call's state, state flags
		/// and change masks, then runs or flags each follow-up lookup. For an idle call it waits
		/// for the worker to finish with the call, finalizes the idle data and drops the call from
		/// the per-user waiting list.
		/// </summary>
		public void AutoQueueTask(CallInfo a_info)
		{
			// A zero handle is ignored.
			if (a_info.hCall == 0)
				return;

			PhoneSnapShotClass snapshot = a_info.Line.ActivePhoneSnapShot;
			if (snapshot == null)
				return;

			// These stay zero if the snapshot read below throws, so none of the bit tests further
			// down match for that notification.
			enumCallChange cc = 0;
			enumCallNumbers cn = 0;
			enumCallInfo ci = 0;
			enumCallStates cs = 0;
			enumCallStateFlags csf = 0;

			try
			{
				cs = snapshot.get_CallState(a_info.hCall);
				csf = snapshot.get_CallFlags(a_info.hCall);

				snapshot.GetCallChange(a_info.hCall, out cc, out cn, out ci);
			}
			catch (Exception e)
			{
				Log.CallInfoService.Fail("CALBEREL.Atlas.Telephony.CallInfoService.AutoQueueTask.1", e);
			}
			if (Log.CallInfoService.IsDebugEnabled)
			{
				Log.CallInfoService.LOG_DEBUGHIGH("CALBEREL.Atlas.Telephony.CallInfoService.AutoQueueTask"
					, string.Format("{0}, cc=0x{1:X}, cn=0x{2:X}, ci=0x{3:X}, cs=0x{4:X}, csf=0x{5:X}"
					, a_info, cc, cn, ci, cs, csf));
			}

			try
			{
				if ((ci & enumCallInfo.cicallid) != 0)
				{
					// Passing null for the CallInfo makes FindCallID skip the cached CallID and
					// read the ID straight from the snapshot. If the ID changed, the tracking
					// service drops the old ID before the new one is stored on the call.
					object newID = FindCallID(null, snapshot, a_info.hCall);
					if (!object.Equals(newID, a_info.CallID))
					{
						CallTrackingService.Instance.RemoveCall(a_info, a_info.CallID, newID);
						a_info.CallID = newID;
					}
				}
			}
			catch (Exception e)
			{
				Log.CallInfoService.Fail("CALBEREL.Atlas.Telephony.CallInfoService.AutoQueueTask.2", e);
			}
			try
			{
				if ((ci & enumCallInfo.cicallid) != 0)
				{
					// With signalling set, FindGroupCallID returns an ID only for a call that is
					// idle now, has been idle before, is inbound and is neither a conference nor a
					// transfer. Only such calls are flagged for the group-call search.
					object group_call_id = FindGroupCallID(a_info, snapshot, a_info.hCall, true);
					if (group_call_id != null)
						a_info.AddFlags(CallInfoFlags.SrvFindGroupCalls);
				}
			}
			catch (Exception e)
			{
				Log.CallInfoService.Fail("CALBEREL.Atlas.Telephony.CallInfoService.AutoQueueTask.3", e);
			}

			if ((cn & enumCallNumbers.cnCalling) != 0)
			{
				try
				{
					// Lines are resolved only when the calling number's hash differs from the
					// line's own address hash, so calls showing the line's own number skip the
					// lookup.
					string lineAddressHash = a_info.Line.CnoService.DisplayToHashCode(snapshot.get_CallNumber(a_info.hCall, enumCallNumbers.cnCalling));
					if (lineAddressHash != a_info.Line.LineAddressHash)
					{
						if ((m_syncTaskMask & CallInfoFlags.SrvFindCnoLineLines) != 0)
						{
							FindCnoLineLines(a_info, true);
						}
						else
						{
							a_info.AddFlags(CallInfoFlags.SrvFindCnoLineLines);
						}
					}
				}
				catch (Exception e)
				{
					Log.CallInfoService.Fail("CALBEREL.Atlas.Telephony.CallInfoService.AutoQueueTask.4", e);
				}
			}

			// Partner lines are resolved from the called number.
			if ((cn & enumCallNumbers.cnCalled) != 0)
			{
				if ((m_syncTaskMask & CallInfoFlags.SrvFindCnoLineLines) != 0)
				{
					FindCnoPartnerLines(a_info, true);
				}
				else
				{
					a_info.AddFlags(CallInfoFlags.SrvFindCnoPartnerLines);
				}
			}
			if ((cn & enumCallNumbers.cnRedirecting) != 0)
			{
				if ((m_syncTaskMask & CallInfoFlags.SrvFindCnoRedirectingLines) != 0)
				{
					FindCnoRedirectingLines(a_info, true);
				}
				else
				{
					a_info.AddFlags(CallInfoFlags.SrvFindCnoRedirectingLines);
				}
			}
			// The redirection bit is not in the mask, so this always sets the flag for the worker.
			if ((cn & enumCallNumbers.cnRedirection) != 0)
			{
				if ((m_syncTaskMask & CallInfoFlags.SrvFindCnoRedirectionLines) != 0)
				{
					FindCnoRedirectionLines(a_info, true);
				}
				else
				{
					a_info.AddFlags(CallInfoFlags.SrvFindCnoRedirectionLines);
				}
			}

			try
			{
				// Tracking is recomputed when the call ID changes and again when the call goes
				// idle. The idle pass lets FindCallTracking record the final state history and
				// flags.
				if ((ci & enumCallInfo.cicallid) != 0 || cs == enumCallStates.csIdle)
				{
					if ((m_syncTaskMask & CallInfoFlags.SrvFindCallTracking) != 0)
					{
						FindCallTracking(a_info, true);
					}
					else
					{
						a_info.AddFlags(CallInfoFlags.SrvFindCallTracking);
					}
				}
			}
			catch (Exception e)
			{
				Log.CallInfoService.Fail("CALBEREL.Atlas.Telephony.CallInfoService.AutoQueueTask.5", e);
			}

			// Agent-originate matching is attempted only for inbound calls whose called number
			// changed.
			if ((cn & enumCallNumbers.cnCalled) != 0
				&& (csf & enumCallStateFlags.cfInbound) != 0)
			{
				if ((m_syncTaskMask & CallInfoFlags.SrvFindCallCenterInfo) != 0)
				{
					FindCallCenterInfo(a_info, true);
				}
				else
				{
					a_info.AddFlags(CallInfoFlags.SrvFindCallCenterInfo);
				}
			}

			if ((csf & enumCallStateFlags.cfInbound) != 0)
			{
				// Break-out handling applies to inbound calls that were redirected or show
				// ringback, busy, reorder or congestion.
				if ((cn & enumCallNumbers.cnRedirection) != 0 || (csf & (enumCallStateFlags.cfRINGBACK | enumCallStateFlags.cfBUSY | enumCallStateFlags.cfREORDER | enumCallStateFlags.cfCONGESTION)) != 0)
				{
					if ((m_syncTaskMask & CallInfoFlags.SrvHandleAgentBreakOut) != 0)
					{
						a_info.HandleAgentBreakOut(true);
					}
					else
					{
						a_info.AddFlags(CallInfoFlags.SrvHandleAgentBreakOut);
					}
				}
			}

			// Because && binds tighter than ||, the connected-state test applies only to the
			// device-specific feature change. A bearer-caps change triggers the FMC lookup in any
			// state.
			if ((ci & enumCallInfo.cibearercaps) != 0
				|| ((int)cc & (int)enumFeatureChange.fcDEVSPEC) != 0 && cs == enumCallStates.csConnected)
			{
				if ((m_syncTaskMask & CallInfoFlags.SrvFindFmcDevice) != 0)
				{
					FindFmcDevice(a_info, true);
				}
				else
				{
					a_info.AddFlags(CallInfoFlags.SrvFindFmcDevice);
				}
			}

			if (a_info.HasFlags(CallInfoFlags.SrvMask))
			{
				// The call is queued as soon as any Srv flag is pending, whether that flag was set
				// here or earlier.
				QueueTask(a_info);

				if (cs == enumCallStates.csIdle)
				{
					ManualResetEvent t = null;
					// The check and the event creation happen under the queue lock, the same lock
					// the worker holds when it dequeues. The wait happens only if the call is
					// still queued or being processed, because otherwise nothing would signal the
					// event.
					lock (m_callInfoQueue.SyncRoot)
					{
						if (m_callInfoQueue.Contains(a_info)
							|| m_infoActive == a_info)
						{
							t = a_info.CreateTaskFinishedEvent();
						}
					}
					if (t != null)
					{
						// On timeout the wait is logged and idle processing continues anyway.
						if (!t.WaitOne(ConfigServices.CallInfoServiceIdleWaitTime, false))
						{
                            Log.CallInfoService.LOG_INFO(ATLogEventType.AS_Service
                                , "CALBEREL.Atlas.Telephony.CallInfoService.AutoQueueTask.6"
								, "timeout after {0}ms for IDLE-call update, increase CallInfoServiceIdleWaitTime", (int)(ConfigServices.CallInfoServiceIdleWaitTime.TotalMilliseconds));
						}
						a_info.ReleaseTaskFinishedEvent();
					}

					// Idle finalization runs after the worker is done with the call, so it sees
					// the results of the deferred lookups.
					a_info.UpdateIdleCallData();
					a_info.UpdateIdleCallTracking();
					a_info.HandleAgentBreakOut(false);
				}
			}

			// Every idle call leaves the per-user waiting list, whether or not it had pending
			// tasks.
			if (cs == enumCallStates.csIdle)
			{
				RemoveTask(a_info);
			}
		}

		/// <summary>
		/// Removes the call from its user's waiting list. A null call or an empty user guid does
		/// nothing. A user with no entry yet gets an empty list inserted.
		/// </summary>
		public void RemoveTask(CallInfo a_info)
		{
			if (a_info?.ParentUserGuid.IsEmptyGuid == false)
				m_callInfoByUser.AddOrUpdate(a_info.ParentUserGuid, ImmutableList<CallInfo>.Empty,
					(k, v) => v.Remove(a_info));
		}

		private void QueueTask(CallInfo a_info)
		{
			try
			{
				lock (m_callInfoQueue.SyncRoot)
				{
					// The Contains check keeps each call in the queue at most once. A later
					// request only adds flags to the entry already queued.
					if (!m_callInfoQueue.Contains(a_info))
						m_callInfoQueue.Enqueue(a_info);

					// Setting the event under the queue lock keeps it from interleaving with the
					// worker's reset, so a newly queued call is not left waiting.
					if (m_callInfoQueue.Count > 0)
						m_serviceThreadEvent.Set();

					PerformanceCounterServices.Instance.SetCallInfoServiceQueue(m_callInfoQueue.Count);
				}
			}
			catch (Exception e)
			{
				Log.CallInfoService.Fail("CALBEREL.Atlas.Telephony.CallInfoService.QueueTask", e);
			}
		}

		private void ThreadProc()
		{
			// The worker starts with no authentication call context.
			AuthenticationCallContext.DeleteContext();
			Log.CallInfoService.Assert(Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA
				, "CALBEREL.Atlas.Telephony.CallInfoService.ThreadProc");

			// Execution order within one pass. Each find step comes before its matching update
			// step, and a flag raised on this call by an earlier step is still seen by the
			// HasFlags test of a later step in the same pass.
			CallInfoFlags[] tasks = new CallInfoFlags[]
			{
				CallInfoFlags.SrvFindGroupCalls,
				CallInfoFlags.SrvFindCnoLineLines,
				CallInfoFlags.SrvFindCnoPartnerLines,
				CallInfoFlags.SrvFindCnoRedirectingLines,
				CallInfoFlags.SrvFindCnoRedirectionLines,
				CallInfoFlags.SrvFindFmcDevice,
				CallInfoFlags.SrvUpdateCallData,
				CallInfoFlags.SrvFindCallTracking,
				CallInfoFlags.SrvUpdateCallTracking,
				CallInfoFlags.SrvFindCallCenterInfo,
				CallInfoFlags.SrvUpdateCallCenterInfo,
				CallInfoFlags.SrvHandleAgentBreakOut,
			};
			try
			{
				while (true)
				{
					m_serviceThreadEvent.WaitOne();

					if (!m_bRun)
						break;

					// SS 56380
					lock (m_csActive)
					{
						m_infoActive = null;
						lock (m_callInfoQueue.SyncRoot)
						{
							// When the queue is empty, the event is reset under the same lock
							// QueueTask uses to set it, then the worker goes back to waiting.
							if (m_callInfoQueue.Count == 0)
							{
								m_serviceThreadEvent.Reset();
								PerformanceCounterServices.Instance.SetCallInfoServiceQueue(0);
								continue;
							}

							// Dequeue and assignment happen while m_csActive and the queue lock
							// are both held. A concurrent AutoQueueTask therefore finds the call
							// either still queued or already active.
							m_infoActive = (CallInfo)m_callInfoQueue.Dequeue();
							PerformanceCounterServices.Instance.SetCallInfoServiceQueue(m_callInfoQueue.Count);
						}
					}

					for (int i = 0; i < tasks.Length; ++i)
					{
						try
						{
							// Each step runs only if its flag is set. An exception is logged under
							// the step's name, and the remaining steps still run.
							if (m_infoActive.HasFlags(tasks[i]))
							{
								switch (tasks[i])
								{
									case CallInfoFlags.SrvFindGroupCalls:
										FindGroupCalls(m_infoActive, true);
										break;
									case CallInfoFlags.SrvFindCnoLineLines:
										FindCnoLineLines(m_infoActive, true);
										break;
									case CallInfoFlags.SrvFindCnoPartnerLines:
										FindCnoPartnerLines(m_infoActive, true);
										break;
									case CallInfoFlags.SrvFindCnoRedirectingLines:
										FindCnoRedirectingLines(m_infoActive, true);
										break;
									case CallInfoFlags.SrvFindCnoRedirectionLines:
										FindCnoRedirectionLines(m_infoActive, true);
										break;
									case CallInfoFlags.SrvFindFmcDevice:
										FindFmcDevice(m_infoActive, true);
										break;
									case CallInfoFlags.SrvUpdateCallData:
										// Update steps clear their own flag first and then skip
										// the work if the call is already idle. AutoQueueTask's
										// idle path handles idle calls instead.
										m_infoActive.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvUpdateCallData);
										if (m_infoActive.Line.ActivePhoneSnapShot.get_CallState(m_infoActive.hCall) != enumCallStates.csIdle)
											m_infoActive.UpdateCallData(false);
										break;
									case CallInfoFlags.SrvFindCallTracking:
										FindCallTracking(m_infoActive, true);
										break;
									case CallInfoFlags.SrvUpdateCallTracking:
										m_infoActive.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvUpdateCallTracking);
										if (m_infoActive.Line.ActivePhoneSnapShot.get_CallState(m_infoActive.hCall) != enumCallStates.csIdle)
											m_infoActive.UpdateCallTracking(false);
										break;
									case CallInfoFlags.SrvFindCallCenterInfo:
										FindCallCenterInfo(m_infoActive, true);
										break;
									case CallInfoFlags.SrvUpdateCallCenterInfo:
										m_infoActive.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvUpdateCallCenterInfo);
										if (m_infoActive.Line.ActivePhoneSnapShot.get_CallState(m_infoActive.hCall) != enumCallStates.csIdle)
											m_infoActive.UpdateCallCenterInfo(false);
										break;
									case CallInfoFlags.SrvHandleAgentBreakOut:
										m_infoActive.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvHandleAgentBreakOut);
										m_infoActive.HandleAgentBreakOut(false);
										break;
									default:
										break;
								}
							}
						}
						catch (Exception e)
						{
							string task = string.Format("CALBEREL.Atlas.Telephony.CallInfoService.ThreadProc({0})", tasks[i]);
							Log.CallInfoService.LOG_ERROR(task, e);
						}
					}

					// The active slot is cleared before SetTaskFinished, which signals any
					// AutoQueueTask waiting on this call.
					CallInfo a_info = m_infoActive;
					lock (m_csActive)
					{
						m_infoActive = null;
					}
					a_info.SetTaskFinished();
				}
			}
			catch (ThreadAbortException)
			{
				// After an abort the service shuts itself down and ResetAbort lets the thread end
				// normally.
				Log.CallInfoService.WriteLine("CALBEREL.Atlas.Telephony.CallInfoService.ThreadProc", "ThreadAbortException");
				Shutdown();
				Thread.ResetAbort();
			}
		}

		/// <summary>
		/// Returns the call's cached CallID if it has one, otherwise reads the ID from the
		/// snapshot. An int 0 or a blank string both become null, so "no ID" always compares as
		/// null. For example, a snapshot value of 0 returns null, while 4711 returns the boxed
		/// 4711.
		/// </summary>
		private object FindCallID(CallInfo a_info, PhoneSnapShotClass a_snapshot, int a_hCall)
		{
			object rval;

			if (a_info != null)
			{
				rval = a_info.CallID;
				if (rval != null)
					return rval;
			}

			if (a_snapshot == null)
				return null;

			rval = a_snapshot.get_CallInfo(a_hCall, enumCallInfo.cicallid);
			if (rval is int)
			{
				if ((int)rval == 0)
					return null;
			}
			else if (rval is string)
			{
				if (string.IsNullOrWhiteSpace((string)rval))
					return null;
			}
			return rval;
		}
		/// <summary>
		/// Returns the call ID only for an inbound call that has reached idle at some point in its
		/// history and is neither a conference nor a transfer. With a_signalling set, the call must
		/// also be idle right now.
		/// </summary>
		private object FindGroupCallID(CallInfo a_info, PhoneSnapShotClass a_snapshot, int a_hCall, bool a_signalling)
		{
			if (a_snapshot == null)
				return null;

			enumCallStates cs = a_snapshot.get_CallState(a_hCall);
			if (a_signalling && cs != enumCallStates.csIdle)
				return null;
			cs = a_snapshot.get_CallStateHistory(a_hCall);
			if ((cs & enumCallStates.csIdle) == 0)
				return null;
			enumCallStateFlags csf = a_snapshot.get_CallFlags(a_hCall);
			if ((csf & enumCallStateFlags.cfInbound) == 0)
				return null;
			if ((csf & (enumCallStateFlags.cfConference | enumCallStateFlags.cfTransfer)) != 0)
				return null;
			return FindCallID(a_info, a_snapshot, a_hCall);
		}

		/// <summary>
		/// Searches the other in-service lines of the same PBX for calls that share this call's
		/// group ID, calling number and called number, and whose start times lie within
		/// CallInfoServiceGroupCallTime. For example, with a 2 s window, calls starting 1.4 s apart
		/// match. If any match is found, every member, this call included, gets the same group key
		/// and line set, and its call data update is scheduled.
		/// </summary>
		private void FindGroupCalls(CallInfo a_info, bool a_bSchedule)
		{
			// The flag is cleared before any early return, so one request leads to exactly one
			// attempt. The other Find methods follow the same pattern.
			a_info.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvFindGroupCalls);

			if (!a_info.IsServiceEnabled(CallInfoFlags.SrvFindGroupCalls))
				return;

			PhoneSnapShotClass ss = a_info.Line.ActivePhoneSnapShot;
			object groupCallID = FindGroupCallID(a_info, ss, a_info.hCall, false);
			if (groupCallID == null)
				return;

			DateTime timestampMember = (DateTime)ss.get_CallInfo(a_info.hCall, enumCallInfo.cistarttime);
			string cnCalling = ss.get_CallNumber(a_info.hCall, enumCallNumbers.cnCalling);
			string cnCalled = ss.get_CallNumber(a_info.hCall, enumCallNumbers.cnCalled);

			ArrayList member = new ArrayList();
			ATGuidCollection memberLines = null;
			string memberLineKey = null;
			// Starts from this call's existing group key and lines, so a group that was found
			// earlier keeps its key.
			if (a_info.CallData != null)
			{
				memberLines = a_info.CallData.GroupCallLines;
				memberLineKey = a_info.CallData.GroupCallKey;
			}
			else
			{
				memberLines = new ATGuidCollection();
			}

			foreach (LineProxy od in a_info.Line.PBX.ActiveLines)
			{
				if (od == a_info.Line)
					continue;
				if (!od.IsInService)
					continue;
				try
				{
					ss = od.ActivePhoneSnapShot;
					if (ss == null)
						continue;
					// The call list is filtered to group calls, with all change bits passed. A
					// result that is not an array is skipped.
					object calls = ss.get_Calls(enumSortMode.none, enumFilterCalls.fcgroupcalls, (enumCallChange)(-1));
					if (!calls.GetType().IsArray)
						continue;

					foreach (int hCall in (int[])calls)
					{
						try
						{
							object groupCallID2 = FindGroupCallID(null, ss, hCall, false);
							if (!object.Equals(groupCallID, groupCallID2))
								continue;
							if (cnCalling != ss.get_CallNumber(hCall, enumCallNumbers.cnCalling))
								continue;
							if (cnCalled != ss.get_CallNumber(hCall, enumCallNumbers.cnCalled))
								continue;

							DateTime timestampMember2 = (DateTime)ss.get_CallInfo(hCall, enumCallInfo.cistarttime);
							TimeSpan timeout = timestampMember - timestampMember2;
							if (timeout.Duration() > ConfigServices.CallInfoServiceGroupCallTime)
								continue;

							CallInfo ci = od.FindCallInfo(hCall);
							if (ci == null)
								continue;

							// A member whose own group key differs from the key already chosen is
							// skipped. The largest existing line set found is adopted as the base.
							if (ci.CallData != null)
							{
								if (memberLineKey == null)
								{
									memberLineKey = ci.CallData.GroupCallKey;
								}
								else if (ci.CallData.GroupCallKey != null && ci.CallData.GroupCallKey != memberLineKey)
								{
									continue;
								}

								if (ci.CallData.GroupCallLines.Count > memberLines.Count)
									memberLines = ci.CallData.GroupCallLines;
							}
							member.Add(ci);
						}
						catch (Exception e)
						{
							Log.CallInfoService.LOG_DEBUGHIGH(ATLogEventType.ServiceOut, "CALBEREL.Atlas.Telephony.CallInfoService.FindGroupCalls.1", e);
						}
					}
				}
				catch (Exception e)
				{
					Log.CallInfoService.LOG_DEBUGHIGH(ATLogEventType.ServiceOut, "CALBEREL.Atlas.Telephony.CallInfoService.FindGroupCalls.2", e);
				}
			} // foreach (LineProxy od in a_info.Line.PBX.ActiveLines)

			// A group is formed only if at least one other call matched. This call joins the group
			// only at that point.
			if (member.Count > 0)
			{
				member.Add(a_info);

				foreach (CallInfo item in member)
				{
					if (!memberLines.Contains(item.Line.Guid))
						memberLines.Add(item.Line.Guid);
				}
				if (memberLineKey == null)
				{
					// If no member had a key, a new one is made from the tick count.
					memberLineKey = Services.TickCount.ToString();
				}
				foreach (CallInfo item in member)
				{
					try
					{
						// Every member receives the same memberLines collection instance, not a
						// copy.
						item.CreateCallData.GroupCallKey = memberLineKey;
						item.CallData.GroupCallLines = (ATGuidCollection)memberLines;

						ScheduleUpdateCallData(item, a_bSchedule);
					}
					catch (Exception e)
					{
						Log.CallInfoService.LOG_DEBUG(ATLogEventType.ServiceOut, "CALBEREL.Atlas.Telephony.CallInfoService.FindGroupCalls.3", e);
					}
				}
			}
		}

		/// <summary>
		/// Hashes one of the call's numbers and looks up its PBX and virtual lines, then edits
		/// a_lines in place to equal the PBX result. It returns true if a_lines changed. For
		/// example, {A,B} with a lookup of {B,C} loses A, gains C and returns true. An empty lookup
		/// returns false when the call has no call data or a_lines is already empty. Otherwise an
		/// empty lookup clears a_lines.
		/// </summary>
		private bool FindCnoLines(CallInfo a_info, enumCallNumbers a_cn, ATGuidCollection a_lines, out ATGuidCollection a_virtualLines)
		{
			a_virtualLines = null;

			PhoneSnapShotClass ss = a_info.Line.ActivePhoneSnapShot;
			if (ss == null)
				return false;

			ATGuidCollection lines = null;
			string number = ss.get_CallNumber(a_info.hCall, a_cn);
			enumCallStateFlags csf;
			if (number.Length > 0)
			{
				string pnnHash;
				// For the called number, the hash takes the call direction into account. All other
				// numbers use the display hash.
				if (a_cn == enumCallNumbers.cnCalled)
				{
					csf = ss.get_CallFlags(a_info.hCall);
					pnnHash = a_info.Line.CnoService.PhoneToHashCode(number, (((int)csf & (int)enumCallStateFlags.cfInbound)) != 0);
				}
				else
				{
					pnnHash = a_info.Line.CnoService.DisplayToHashCode(number);
				}
				a_virtualLines = m_root.LineAddressLookup.FindVirtualLines(pnnHash, enumVirtualLineType.Unspecified, enumVirtualLineFlags.Unspecified);
				lines = m_root.LineAddressLookup.FindPBXLines(pnnHash, enumVirtualLineType.Unspecified, enumVirtualLineFlags.Unspecified);
			}
			if (lines == null)
			{
				lines = new ATGuidCollection();
			}

			if (lines.Count == 0)
			{
				if (a_info.CallData == null || a_lines.Count == 0)
					return false;
			}

			bool rval = false;
			// Iterates over a clone so that items can be removed from a_lines inside the loop.
			foreach (ATGuid item in a_lines.Clone())
			{
				if (!lines.Contains(item))
				{
					rval = true;
					a_lines.Remove(item);
				}
			}
			foreach (ATGuid item in lines)
			{
				if (a_lines.Contains(item))
					continue;
				rval = true;
				a_lines.Add(item);
			}
			return rval;
		}

		/// <summary>
		/// Resolves lines from the calling number. Virtual lines are always stored, even as null,
		/// while call data is written only when the set changed. The lines may be the call data's
		/// own collection, so FindCnoLines edits it in place.
		/// </summary>
		private void FindCnoLineLines(CallInfo a_info, bool a_bSchedule)
		{
			a_info.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvFindCnoLineLines);

			if (!a_info.IsServiceEnabled(CallInfoFlags.SrvFindCnoLineLines))
				return;

			ATGuidCollection virtual_lines;
			ATGuidCollection lines;
			if (a_info.CallData != null)
			{
				lines = a_info.CallData.LineLines;
			}
			else
			{
				lines = new ATGuidCollection();
			}

			bool recalc = FindCnoLines(a_info, enumCallNumbers.cnCalling, lines, out virtual_lines);

			a_info.LineVirtualLineGuids = virtual_lines;

			if (recalc)
			{
				a_info.CreateCallData.LineLines = lines;

				ScheduleUpdateCallData(a_info, a_bSchedule);
			}
		}
		/// <summary>
		/// Same flow as FindCnoLineLines, driven by the called number and stored as partner lines.
		/// </summary>
		private void FindCnoPartnerLines(CallInfo a_info, bool a_bSchedule)
		{
			a_info.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvFindCnoPartnerLines);

			if (!a_info.IsServiceEnabled(CallInfoFlags.SrvFindCnoPartnerLines))
				return;

			ATGuidCollection virtual_lines;
			ATGuidCollection lines;
			if (a_info.CallData != null)
			{
				lines = a_info.CallData.PartnerLines;
			}
			else
			{
				lines = new ATGuidCollection();
			}

			bool recalc = FindCnoLines(a_info, enumCallNumbers.cnCalled, lines, out virtual_lines);

			a_info.PartnerVirtualLineGuids = virtual_lines;

			if (recalc)
			{
				a_info.CreateCallData.PartnerLines = lines;

				ScheduleUpdateCallData(a_info, a_bSchedule);
			}
		}
		/// <summary>
		/// Same flow, driven by the redirecting number, and applied only to inbound calls.
		/// </summary>
		private void FindCnoRedirectingLines(CallInfo a_info, bool a_bSchedule)
		{
			a_info.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvFindCnoRedirectingLines);

			if (!a_info.IsServiceEnabled(CallInfoFlags.SrvFindCnoRedirectingLines))
				return;

			PhoneSnapShotClass ss = a_info.Line.ActivePhoneSnapShot;
			if (ss == null)
				return;

			enumCallStateFlags csf = (enumCallStateFlags)ss.get_CallInfo(a_info.hCall, enumCallInfo.cicallstateflags);

			if ((csf & enumCallStateFlags.cfInbound) == 0)
				return;

			ATGuidCollection virtual_lines;
			ATGuidCollection lines;
			if (a_info.CallData != null)
			{
				lines = a_info.CallData.RedirectingLines;
			}
			else
			{
				lines = new ATGuidCollection();
			}

			bool recalc = FindCnoLines(a_info, enumCallNumbers.cnRedirecting, lines, out virtual_lines);

			a_info.RedirectingVirtualLineGuids = virtual_lines;

			if (recalc)
			{
				a_info.CreateCallData.RedirectingLines = lines;

				ScheduleUpdateCallData(a_info, a_bSchedule);
			}
		}
		/// <summary>
		/// Same flow, driven by the redirection number.
		/// </summary>
		private void FindCnoRedirectionLines(CallInfo a_info, bool a_bSchedule)
		{
			a_info.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvFindCnoRedirectionLines);

			if (!a_info.IsServiceEnabled(CallInfoFlags.SrvFindCnoRedirectionLines))
				return;

			ATGuidCollection virtual_lines;
			ATGuidCollection lines;
			if (a_info.CallData != null)
			{
				lines = a_info.CallData.RedirectionLines;
			}
			else
			{
				lines = new ATGuidCollection();
			}

			bool recalc = FindCnoLines(a_info, enumCallNumbers.cnRedirection, lines, out virtual_lines);

			a_info.RedirectionVirtualLineGuids = virtual_lines;

			if (recalc)
			{
				a_info.CreateCallData.RedirectionLines = lines;

				ScheduleUpdateCallData(a_info, a_bSchedule);
			}
		}
		/// <summary>
		/// Takes the device type from the line's FMC flags. A softphone type is replaced by the
		/// gateway line's active softphone types when the two share no bit. If they share a bit, or
		/// the active value is zero, the parsed type is kept.
		/// </summary>
		private void FindFmcDevice(CallInfo a_info, bool a_bSchedule)
		{
			a_info.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvFindFmcDevice);

			if (!a_info.IsServiceEnabled(CallInfoFlags.SrvFindFmcDevice))
				return;

			var fmcData = a_info.Line.GetFmcData()?.Item2.Value;
			if (fmcData == null) return;

			var deviceType = Telephony.Fmc.ATTFmcDeviceSelection.ParseFmcDeviceFlags(fmcData.FmcDeviceFlags).Item1;

			if (deviceType.IsSoftphoneType())
			{
				var pbxLine = a_info.Line.PBX?.PbxFsGatewayLine(a_info.Line.Guid);
				if (pbxLine != null)
				{
					var activeSoftphoneDeviceType = (Telephony.Fmc.ATTFmcDeviceTypes)pbxLine.SoftphoneActiveFmcDeviceTypes;

					if (activeSoftphoneDeviceType != 0 && (deviceType & activeSoftphoneDeviceType) == 0)
						deviceType = activeSoftphoneDeviceType;
				}
			}

			// Writes the type and schedules an update only when it is nonzero and differs from the
			// stored type. A call without call data compares as different.
			if (deviceType != 0 && a_info.CallData?.FmcDeviceType != deviceType)
			{
				a_info.CreateCallData.FmcDeviceType = deviceType;

				ScheduleUpdateCallData(a_info, a_bSchedule);
			}
		}
		/// <summary>
		/// Gives a tracking key only for inbound calls that are neither a conference nor a
		/// transfer, and only when tracking by call ID is configured. In every other case it
		/// returns null.
		/// </summary>
		private object FindCallTrackingID(CallInfo a_info, PhoneSnapShotClass a_snapshot, int a_hCall)
		{
			if (a_snapshot == null)
				return null;

			enumCallStateFlags csf = a_snapshot.get_CallFlags(a_hCall);
			if ((csf & enumCallStateFlags.cfInbound) == 0)
				return null;
			if ((csf & (enumCallStateFlags.cfConference | enumCallStateFlags.cfTransfer)) != 0)
				return null;

			if ((ConfigServices.CallTracking & CallTrackingFlags.TrackByCallID) != 0)
				return FindCallID(a_info, a_snapshot, a_hCall);

			return null;
		}
		/// <summary>
		/// Attaches the call to the tracking entry for its key. If the call was attached to a
		/// different entry, it is detached from that old entry. The call's own view of the tracking
		/// is shared only when the entry holds more than one call. When anything changed, the other
		/// calls in the entry are flagged either to update or to look up their tracking again.
		/// </summary>
		private void FindCallTracking(CallInfo a_info, bool a_bSchedule)
		{
			a_info.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvFindCallTracking);

			if (!a_info.IsServiceEnabled(CallInfoFlags.SrvFindCallTracking))
				return;

			PhoneSnapShotClass ss = a_info.Line.ActivePhoneSnapShot;
			if (ss == null)
				return;

			object trackingID = FindCallTrackingID(a_info, ss, a_info.hCall);

			CallTracking tracking = CallTrackingService.Instance.CreateTracking(trackingID);
			// When no tracking exists for the key, a previously tracked call is detached and given
			// an empty tracking.
			if (tracking == null)
			{
				if (a_info.CallTracking != null)
				{
					Log.CallInfoService.WriteLine("CALBEREL.Atlas.Telephony.CallInfoService.FindCallTracking", "Empty tracking for call {0}", a_info.Guid);
					CallTrackingService.Instance.RemoveCall(a_info, trackingID, null);
					a_info.CallTracking = new ATTCallTracking();

					ScheduleUpdateCallTracking(a_info, a_bSchedule);
				}
				return;
			}

			bool collision = false;
			bool dirty = false;
			ATTCallTracking.Call neu = tracking.Data.GetCall(a_info.Guid);
			enumCallStates cs = ss.get_CallState(a_info.hCall);
			// AddCall is evaluated only for calls that are not idle. A call that the tracking data
			// does not know yet is always added.
			if (cs != enumCallStates.csIdle && tracking.AddCall(a_info) || neu == null)
			{
				Log.CallInfoService.WriteLine("CALBEREL.Atlas.Telephony.CallInfoService.FindCallTracking", "Adding call {0} to tracking {1}", a_info.Guid, tracking.ID);
				dirty = true;
				if (neu == null)
				{
					neu = tracking.Data.AddCall(a_info.Guid);
				}
				else
				{
					Log.CallInfoService.WriteLine("CALBEREL.Atlas.Telephony.CallInfoService.FindCallTracking", "Found unexpected tracking-call {0} in tracking {1}", a_info.Guid, tracking.ID);
				}
				neu.LineNumber = a_info.Line.Caps.LineAddress;
				neu.Flags = ss.get_CallFlags(a_info.hCall);
			}

			// The call moved to a different tracking entry, so it is removed from the old one
			// first.
			if (a_info.CallTracking != null && a_info.CallTracking != tracking.Data)
			{
				collision = true;
				dirty = true;
				CallTracking old = CallTrackingService.Instance.FindTracking(trackingID, a_info.CallTracking);
				if (old != null)
				{
					old.RemoveCall(a_info);
					Log.CallInfoService.WriteLine("CALBEREL.Atlas.Telephony.CallInfoService.FindCallTracking", "Removed call {0} from tracking {1}", a_info.Guid, old.ID);
				}
				a_info.CallTracking = null;
			}

			if (tracking.CountCalls > 1 || tracking.Data.Count > 1)
				collision = true;

			if (cs == enumCallStates.csIdle && neu != null)
			{
				dirty = true;
				neu.States = ss.get_CallStateHistory(a_info.hCall);
				neu.Flags = ss.get_CallFlags(a_info.hCall);
			}

			// The shared tracking data is attached to the call only in the multi-call case.
			if (collision && a_info.CallTracking == null)
			{
				a_info.CallTracking = tracking.Data;
				dirty = true;
			}

			if (dirty)
			{
				ScheduleUpdateCallTracking(a_info, a_bSchedule);

				// The other calls only receive flags here. They are processed when something
				// queues them.
				List<CallInfo> l = tracking.SnapshotCalls;
				l.Remove(a_info);
				foreach (CallInfo item in l)
				{
					if (item.CallTracking == tracking.Data)
						item.AddFlags(CallInfoFlags.SrvUpdateCallTracking);
					else
						item.AddFlags(CallInfoFlags.SrvFindCallTracking);
				}
			}

		}

		/// <summary>
		/// Passes true to the update when the caller asked for scheduling or when this call is the
		/// one the worker is processing. Otherwise it passes false. The next three helpers follow
		/// the same rule for their own update method.
		/// </summary>
		private void ScheduleUpdateCallData(CallInfo a_info, bool a_bSchedule)
		{
			if (!a_bSchedule)
			{
				lock (m_csActive)
				{
					a_bSchedule = (a_info == m_infoActive);
				}
			}
			if (a_bSchedule)
				a_info.UpdateCallData(true);
			else 
				a_info.UpdateCallData(false);
		}
		private void ScheduleUpdateCallTracking(CallInfo a_info, bool a_bSchedule)
		{
			if (!a_bSchedule)
			{
				lock (m_csActive)
				{
					a_bSchedule = (a_info == m_infoActive);
				}
			}
			if (a_bSchedule)
				a_info.UpdateCallTracking(true);
			else 
				a_info.UpdateCallTracking(false);
		}
		private void ScheduleUpdateCallCenterInfo(CallInfo a_info, bool a_bSchedule)
		{
			if (!a_bSchedule)
			{
				lock (m_csActive)
				{
					a_bSchedule = (a_info == m_infoActive);
				}
			}
			if (a_bSchedule)
				a_info.UpdateCallCenterInfo(true);
			else 
				a_info.UpdateCallCenterInfo(false);
		}
		private void ScheduleHandleAgentBreakOut(CallInfo a_info, bool a_bSchedule)
		{
			if (!a_bSchedule)
			{
				lock (m_csActive)
				{
					a_bSchedule = (a_info == m_infoActive);
				}
			}
			if (a_bSchedule)
				a_info.HandleAgentBreakOut(true);
			else 
				a_info.HandleAgentBreakOut(false);
		}
		#endregion
		#region CallCenter Info

		/// <summary>
		/// Stores originate events that have a nonempty agent ID and a caller number. Waiting calls
		/// of that user without agent info are then flagged and re-queued for matching. All
		/// exceptions are swallowed.
		/// </summary>
		void ICCInfoCallbackContract.OnAgentInfo(ATCallCenterAgentInfoEventArgs a_evtArgs)
		{
			try
			{
				if (a_evtArgs is ATCallCenterAgentOriginateInfoEventArgs agentInfo
					&& !agentInfo.ID.IsEmptyGuid && !string.IsNullOrEmpty(agentInfo.CallerNumber))
				{
					m_agentInfoByUser.AddOrUpdate(agentInfo.ID, k => ImmutableList<ATCallCenterAgentOriginateInfoEventArgs>.Empty.Add(agentInfo), (k, v) => v.Add(agentInfo));

					if (m_callInfoByUser.TryGetValue(agentInfo.ID, out ImmutableList<CallInfo> callInfos))
						callInfos.ForEach(ci =>
						{
							if (ci.AgentOriginateInfo == null && ci.IsServiceEnabled(CallInfoFlags.SrvFindCallCenterInfo))
							{
								ci.AddFlags(CallInfoFlags.SrvFindCallCenterInfo);
								QueueTask(ci);
							}
						});
				}
			}
			catch { }
		}
		private void FindCallCenterInfo(CallInfo a_info, bool a_bSchedule)
		{
			// A call that already has agent info returns at once, and its flags are left as they
			// are.
			if (a_info.AgentOriginateInfo != null)
				return;

			a_info.EditFlags(CallInfoFlags.Empty, CallInfoFlags.SrvFindCallCenterInfo);

			if (!a_info.IsServiceEnabled(CallInfoFlags.SrvFindCallCenterInfo) || a_info.ParentUserGuid.IsEmptyGuid)
				return;

			try
			{
				PhoneSnapShotClass ss = a_info.Line.ActivePhoneSnapShot;
				if (ss == null)
					return;

				enumCallStateFlags csf = ss.get_CallFlags(a_info.hCall);
				if ((csf & enumCallStateFlags.cfInbound) == 0)
					return;

				bool found = false;

				// An event is a candidate only if its time is within
				// CallInfoServiceAgentOriginatedTime of the call's start. For example, with a 10 s
				// window, an event 3 s after the start qualifies. Its caller-number hash must also
				// equal the hash of the call's called number. The first candidate that passes
				// wins.
				if (m_agentInfoByUser.TryGetValue(a_info.ParentUserGuid, out ImmutableList<ATCallCenterAgentOriginateInfoEventArgs> agentInfoList) && !agentInfoList.IsEmpty)
				{
					DateTime timestampCall = (DateTime)ss.get_CallInfo(a_info.hCall, enumCallInfo.cistarttime);
					string cnPartner = ss.get_CallNumber(a_info.hCall, enumCallNumbers.cnCalled);
					string cnPartnerHash = a_info.Line.CnoService.PhoneToHashCode(cnPartner, true);
					foreach (var agentInfo in agentInfoList)
					{
						TimeSpan timeout = agentInfo.Time - timestampCall;
						if (timeout.Duration() > ConfigServices.CallInfoServiceAgentOriginatedTime)
						{
							continue;
						}
						string cnAgentInfoHash = a_info.Line.CnoService.DisplayToHashCode(agentInfo.CallerNumber);
						if (cnPartnerHash != cnAgentInfoHash)
						{
							Log.CallInfoService.TRACE(() => $"{CallInfo.Trace(agentInfo)} for call {a_info.Guid} ignored: different numbers: {cnPartner}, hash: {cnPartnerHash} != {cnAgentInfoHash}");
							continue;
						}
						a_info.AgentOriginateInfo = agentInfo;
						found = true;
						// remove agentInfo so it's not used for another search session
						m_agentInfoByUser.AddOrUpdate(agentInfo.ID, k => ImmutableList<ATCallCenterAgentOriginateInfoEventArgs>.Empty, (k, v) => v.Remove(agentInfo));
						// call can be removed from member search list
						m_callInfoByUser.AddOrUpdate(a_info.ParentUserGuid, ImmutableList<CallInfo>.Empty, (k, v) => v.Remove(a_info));

						break;
					}
				}

				if (found)
				{
					Log.CallInfoService.TRACE(() => $"{CallInfo.Trace(a_info.AgentOriginateInfo)} for call {a_info.Guid} found");
					ScheduleUpdateCallCenterInfo(a_info, a_bSchedule);
					ScheduleHandleAgentBreakOut(a_info, a_bSchedule);
				}
				else if (a_info.AgentOriginateInfo == null)
				{
					// A call with no match joins its user's waiting list, without duplicates, so a
					// later OnAgentInfo can re-queue it.
					m_callInfoByUser.AddOrUpdate(a_info.ParentUserGuid, ImmutableList<CallInfo>.Empty.Add(a_info), (k, v) => !v.Contains(a_info) ? v.Add(a_info) : v);
				}
			}
			catch (Exception e)
			{
				Log.CallInfoService.TRACE(e, default, ATLogEventType.ServiceOut);
			}
		}
		#endregion


		#region Connect/Disconnect Agent-Info
		/// <summary>
		/// Created in Start with this instance as the callback target, and disposed in Shutdown.
		/// </summary>
		private ATContractWrapper<ICCInfoContract, ICCInfoCallbackContract> m_callCenter;

		#endregion

		void ICCInfoCallbackContract.OnQueueInfo(ATCallCenterQueueInfoEventArgs a_evtArgs)
		{
		}

		/// <summary>
		/// Batches queue-call events whose agents changed. The first event of a batch starts a
		/// timer. When the cycle ends, the batch is swapped out, and one delay later every agent
		/// entry belonging to the batch's call IDs is removed. For example, an event at 0 min
		/// starts the timer, events up to 2 min join the batch, and pruning happens at 3 min.
		/// </summary>
		void ICCInfoCallbackContract.OnQueueCallInfo(ATCallCenterQueueCallInfoEventArgs a_evtArgs)
		{
			try
			{
				if (!a_evtArgs.EventChangedFlags.HasFlag(ATCallCenterEventChangedFlag.Agents))
					return;

				bool start = m_agentInfoCleanup.Count == 0;
				m_agentInfoCleanup.Add(a_evtArgs);
				if (start)
				{
					// this could be restarted while wainting for the follow-up events and then we would have our data duplicated and would recalculate everything twice, but that's ok
					Task.Delay(AgentInfoCleanUpCycle).ContinueWith(t1 =>
					{
						var cleanUpData = m_agentInfoCleanup.Swap();
						if (cleanUpData.Count > 0)
						{
							// 1 minute grace period for *-JOIN events that arrive after *-ANSWER
							Task.Delay(AgentInfoCleanUpDelay).ContinueWith(t2 =>
							{
								try
								{
									HashSet<ATGuid> agents = new HashSet<ATGuid>();
									cleanUpData.ForEach(x => x.QueueAgents.ForEach(g => agents.Add(g)));
									var calls = cleanUpData.Select(x => x.CallID).ToHashSet();
									foreach (var agent in agents)
									{
										ImmutableList<ATCallCenterAgentOriginateInfoEventArgs> agentInfoOld = ImmutableList<ATCallCenterAgentOriginateInfoEventArgs>.Empty;
										// An agent with no entry gets an empty list. agentInfoOld
										// keeps the list seen by the update lambda, and the debug
										// trace uses it to name each removed event.
										ImmutableList<ATCallCenterAgentOriginateInfoEventArgs> agentInfoNew = m_agentInfoByUser.AddOrUpdate(agent, ImmutableList<ATCallCenterAgentOriginateInfoEventArgs>.Empty, (k, v) =>
										{
											agentInfoOld = v;
											return v.RemoveAll(x => calls.Contains(x.CallID));
										});
										if (Log.CallInfoService.IsDebugEnabled && agentInfoOld != agentInfoNew)
										{
											foreach (var agentInfo in agentInfoOld.Except(agentInfoNew))
												Log.CallInfoService.TRACE(() => CallInfo.Trace(agentInfo) + " unused");
										}
									}
								}
								catch {}
							});
						}
					});
				}
			}
			catch { }
		}

		void ICCInfoCallbackContract.OnConfigChangedInfo(ATCallCenterConfigChangedInfoEventArgs a_evtArgs)
		{
		}
	}
}
