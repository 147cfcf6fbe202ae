/*
 * Wraps one phone snapshot of a line as an event: a sequence index, fire time and update flag
 * decide how events chain, and the snapshot can be cloned, merged with incremental updates,
 * cleared of calls or set out of service. Serialize turns the snapshot into a
 * TelephonyEventOnPhoneSnapShot and caches one incremental and one full form until Update,
 * SetOutOfService or ResetStreamData drops them; m_muxStreamData guards that cache and most state
 * changes. FindCallHandles and FindCalls cache call lookups per filter, and ResetCache empties
 * them after calls change; GetConferenceChange builds conference flags from those lookups and the
 * conference maps. Call number removal runs through EditNumberEventsProxy, advised on the snapshot
 * only while FireEditNumberEvents runs, and static counters gather event latency for performance
 * counters.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.Telephony
{
	/// <summary>
	/// Klasse die ein PhoneSnapShotEvent enthaelt
	/// </summary>
	public partial class PhoneSnapShotEvent
	{
		#region ..ctor
		/// <summary>
		/// a_nEventIdx of -1 marks an event outside the update sequence; a_bUpdate says whether the
		/// snapshot holds an incremental update rather than a full state.
		/// </summary>
		public PhoneSnapShotEvent(LineProxy a_line, int a_nEventIdx, PhoneSnapShotClass a_snapShot, bool a_bUpdate)
		{
			this.Line = a_line;
			DebugTrace = false;
			this.SnapShot = a_snapShot;
			this.EventIdx = a_nEventIdx;
			// Sets the backing field directly, so the stream index starts equal to EventIdx
			// without going through the locked setter.
			m_nEventIdxStream = a_nEventIdx;
			// TicksFired is the start point later used by AddEventTicks to measure how long the
			// event took to be delivered.
			this.TicksFired = Services.TickCount;
			this.TimeFired = System.DateTime.Now;
			this.IsUpdate = a_bUpdate;
			this.IsSecured = false;
			this.IsValid = true;
			// The trace name is formatted in first and "{0}" is appended afterwards so the
			// placeholder survives for LogContext; this replaces the generic format set by the
			// field initializer.
			m_LogContextFmt = String.Format("CALBEREL.Atlas.Telephony.PhoneSnapShotEvent({0}).", Line.TraceName) + "{0}";
		}
		#endregion

		private string m_LogContextFmt = "CALBEREL.Atlas.Telephony.PhoneSnapShotEvent.{0}";

		/// <summary>
		/// CallerMemberName fills in the calling member's name, so LogContext() inside
		/// EventIdxStream yields "...PhoneSnapShotEvent(name).EventIdxStream".
		/// </summary>
		private string LogContext([CallerMemberName] string a_func = "")
		{
			return String.Format(m_LogContextFmt, a_func);
		}

		/// <summary>
		/// Item1 maps a user Guid to the call handles it owns and Item2 maps a call handle to its
		/// Guids; GetConferenceChange reads Item1 per user and the size of Item2 for the whole
		/// conference.
		/// </summary>
		public Tuple<Dictionary<Guid, HashSet<int>>, Dictionary<int, HashSet<Guid>>> ConferenceLookup { get; internal set; }
		/// <summary>
		/// Earlier state of the same maps, used to find calls a user owned before that have now
		/// gone idle.
		/// </summary>
		public Tuple<Dictionary<Guid, HashSet<int>>, Dictionary<int, HashSet<Guid>>> ConferenceLookupOld { get; internal set; }
		public bool ConferenceLineChange { get; internal set; }

		public readonly LineProxy Line;

		public System.DateTime TimeFired { get; private set; }
		public long TicksFired { get; private set; }
		public int EventIdx { get; private set; }
		public bool IsUpdate { get; private set; }
		public bool DebugTrace { get; set; }
		public readonly PhoneSnapShotClass SnapShot;
		public ATGuid GuidVirtualLine { get; set; } // für Line sollte dies leer sein, bei Calls gefüllt falls dies ein virtueller Call ist

		public bool IsSecured { get; set; }
		#region IsSecured Call Infos/ Call Numbers
		/// <summary>
		/// Parent conference Guid and change flags; Clone falls back to this value when no parent
		/// change is passed in.
		/// </summary>
		public Tuple<ATGuid, ConferenceChange> ConferenceParentChange { get; set; }
		#endregion

		#region IsUpdate streaming data
		/// <summary>
		/// Guards the cached serialized events, the stream index and the state changed by
		/// ClearCall, SetOutOfService and Update.
		/// </summary>
		private readonly object m_muxStreamData = new object();

		/// <summary>
		/// Cached incremental form built by Serialize; null means it has to be built again from the
		/// snapshot.
		/// </summary>
		private TelephonyEventOnPhoneSnapShot m_eventUpdate;
		/// <summary>
		/// Cached full form built by Serialize, carrying event index -1.
		/// </summary>
		private TelephonyEventOnPhoneSnapShot m_eventNoUpdate;

		private int m_nEventIdxStream;
		/// <summary>
		/// Changing this index does not invalidate the cached incremental event; the new value is
		/// written into it, so the same serialized bytes are sent with the new index.
		/// </summary>
		public int EventIdxStream
		{
			get { return m_nEventIdxStream; }
			set
			{
				lock (m_muxStreamData)
				{
					// Setting the same value again is a no-op and leaves the cached event
					// untouched.
					if (m_nEventIdxStream == value)
						return;
					try
					{
						if (m_eventUpdate != null)
							m_eventUpdate.EventIdx = value;  // kein Reset erforderlich da gesamtes Event weitergeschickt wird.
						m_nEventIdxStream = value;
						return;
					}
					catch (Exception e)
					{
						// If writing the cached event fails, the error is logged and the stored
						// index keeps its old value.
						Log.Module.LOG_ERROR(LogContext(), e);
					}
				}
			}
		}

		/// <summary>
		/// True when this event directly follows a_oldEventIdx: 7 then 8 is next, int.MaxValue then
		/// 0 is next, 7 then 9 is not; -1 on either side or a full (non-update) event always counts
		/// as next.
		/// </summary>
		public bool IsNextEvent(int a_oldEventIdx)
		{
			if ((a_oldEventIdx == -1) || (EventIdx == -1) || !IsUpdate)
				return true;
			if (a_oldEventIdx == int.MaxValue)
				return (EventIdx == 0);
			return ((a_oldEventIdx + 1) == EventIdx);
		}

		/// <summary>
		/// Compares indices with wrap-around: an equal index counts as newer, after int.MaxValue
		/// any index below 65535 is newer, and index 0 is newer only if the old one was above
		/// 65535, e.g. old 70000 and new 0 is newer, old 5 and new 0 is not.
		/// </summary>
		public bool IsNewerEvent(int a_oldEventIdx)
		{
			if ((a_oldEventIdx == -1) || (EventIdx == -1) || !IsUpdate || (a_oldEventIdx == EventIdx))
				return true;
			if (a_oldEventIdx == int.MaxValue)
				return (EventIdx < ushort.MaxValue); // 100: 64000 = newer, 5 = older

			if (EventIdx == 0)
				return (a_oldEventIdx > ushort.MaxValue);

			return (a_oldEventIdx < EventIdx);
		}

		/// <summary>
		/// Stricter than IsNextEvent: a full event or an unknown old index (-1) is never a valid
		/// update; with a_enableConfMode a conference line accepts any index, otherwise the index
		/// must follow by one, wrapping from int.MaxValue to 0.
		/// </summary>
		public bool IsValidUpdate(int a_oldEventIdx, bool a_enableConfMode = false)
		{
			if (!IsUpdate)
				return false;
			if (a_enableConfMode && Line.IsConferenceLine)
				return true;
			if (a_oldEventIdx == -1)
				return false;

			if (a_oldEventIdx == int.MaxValue)
				return (EventIdx == 0);

			return ((a_oldEventIdx + 1) == EventIdx);
		}
		/// <summary>
		/// A null or invalid target can't be continued, so any update against it is rejected.
		/// </summary>
		public bool IsValidUpdate(PhoneSnapShotEvent a_target, bool a_enableConfMode = false)
		{
			if ((a_target == null) || !a_target.IsValid)
				return false;
			return IsValidUpdate(a_target.EventIdx, a_enableConfMode);
		}
		public bool IsValid { get; private set; }

		/// <summary>
		/// FE_NONE means no filter is set, so every event passes; otherwise the snapshot checks all
		/// filter parts.
		/// </summary>
		public bool HasEvents(ATTEventFilter a_eventFilter)
		{
			if (a_eventFilter.EventFilter == enumEventFilter.FE_NONE)
				return true;
			return SnapShot.HasEvents(
				a_eventFilter.EventFilter, a_eventFilter.LineChangeFilter, a_eventFilter.PhoneChangeFilter, a_eventFilter.FeatureFilter,
				a_eventFilter.AgentChangeFilter, a_eventFilter.CallChangeFilter, a_eventFilter.CallInfoFilter, a_eventFilter.CallNumberFilter);
		}
		#endregion

		#region ClearCall / ClearCalls
		/// <summary>
		/// a_hCall 0 clears every call. Calls in a state above CS_NOTACTIVE are only set to
		/// CS_NOTACTIVE and stay in the snapshot, other calls are removed, and a call whose state
		/// cannot be read is removed.
		/// </summary>
		public void ClearCall(int a_hCall)
		{
			lock (m_muxStreamData)
			{
				// This list may come from the handle cache; the cache is only cleared at the end,
				// after all calls are processed.
				var calls = FindCallHandles(enumFilterCalls.FC_ALL, enumCallChange.AC_ANYCHANGE);
				if (a_hCall == 0)
				{
					#region ClearCalls
					// With no known calls the snapshot is still asked to clear with handle 0.
					if (calls.Count == 0)
					{
						SnapShot.ClearCall(0);
						return;
					}
					foreach (var hCall in calls)
					{
						try
						{
							if (SnapShot.get_CallState(hCall) > enumCallStates.CS_NOTACTIVE)
							{
								// Not the active call
								SnapShot.set_CallState(hCall, enumCallStates.CS_NOTACTIVE);
							}
							else
							{
								// The active call
								SnapShot.ClearCall(hCall);
							}
						}
						catch
						{
							// Reading or setting the state failed, so the call is removed
							// outright.
							SnapShot.ClearCall(hCall);
						}
					}
					#endregion
				}
				else
				{
					#region ClearCall
					try
					{
						// A handle not in the current call list skips the state check and goes
						// straight to removal.
						if (calls.Contains(a_hCall) && (SnapShot.get_CallState(a_hCall) > enumCallStates.CS_NOTACTIVE))
						{
							// Not the active call
							SnapShot.set_CallState(a_hCall, enumCallStates.CS_NOTACTIVE);
						}
						else
						{
							// The active call
							SnapShot.ClearCall(a_hCall);
						}
					}
					catch
					{
						SnapShot.ClearCall(a_hCall);
					}
					#endregion
				}

				// Call states and handles have changed, so cached FindCallHandles and FindCalls
				// results are dropped.
				ResetCache();
			}
		}

		/// <summary>
		/// Runs inside SetOutOfService while m_muxStreamData is already held; C# lock is
		/// re-entrant, so ClearCall can take it again.
		/// </summary>
		public void ClearAllCalls()
		{
			ClearCall(0);
		}
		#endregion

		#region Clone
		/// <summary>
		/// Keeps the current EventIdx for the clone.
		/// </summary>
		public PhoneSnapShotEvent Clone(bool a_bWithOld, bool a_bEnableNoCalls = false, Tuple<ATGuid, ConferenceChange> a_conferenceParentChange = null)
		{
			return Clone(EventIdx, a_bWithOld, a_bEnableNoCalls, a_conferenceParentChange);
		}

		/// <summary>
		/// Produces a new event with a copied snapshot; a_bWithOld also copies the previous
		/// snapshot state, and a_nEventIdx of -1 yields a full, non-update event.
		/// </summary>
		public PhoneSnapShotEvent Clone(int a_nEventIdx, bool a_bWithOld, bool a_bEnableNoCalls = false, Tuple<ATGuid, ConferenceChange> a_conferenceParentChange = null)
		{
			Stopwatch watch = null;
			bool bNoCalls = false;
			// Without an explicit parent change, the event's own ConferenceParentChange is used.
			if (a_conferenceParentChange == null)
				a_conferenceParentChange = ConferenceParentChange;
			if (Line.IsConferenceLine)
			{
				#region DEBUG: ClonePerformanceAnalyzer
				// Timing is only taken for conference lines with debug logging on, and is logged
				// in the finally block.
				if (Log.Module.IsDebugEnabled)
				{
					watch = Stopwatch.StartNew();
				}
				#endregion
				// On a conference line, if the parent change has neither NoUpdate nor HasCalls,
				// the copy is made without calls and the NewCalls and CallChange flags are removed
				// from the change passed on.
				if (a_bEnableNoCalls && (a_conferenceParentChange != null) && ((a_conferenceParentChange.Item2 & (ConferenceChange.NoUpdate | ConferenceChange.HasCalls)) == 0))
				{
					bNoCalls = true;
					// let AddConferenceChildEvent() decide what to clear
					a_conferenceParentChange = Tuple.Create(a_conferenceParentChange.Item1, a_conferenceParentChange.Item2 & ~(ConferenceChange.NewCalls | ConferenceChange.CallChange));
				}
			}

			bool bUpdate = (a_nEventIdx != -1 ? IsUpdate : false); // -1 clones the whole snapshot

			try
			{
				#region options: CloneOld, NoCalls
				// Options are collected into one string by AddOptionBool and handed to the
				// snapshot's clone call.
				string strOptions = "";
				ATTCltRoot.AddOptionBool(ref strOptions, "CloneOld", a_bWithOld);
				ATTCltRoot.AddOptionBool(ref strOptions, "NoCalls", bNoCalls);
				PhoneSnapShotClass clone = (PhoneSnapShotClass)SnapShot.get_Clone(strOptions);
				#endregion

				// The constructor sets a fresh fire time; the lines after copy the original ticks
				// and time back so the clone keeps the source's timing.
				var psc = new PhoneSnapShotEvent(Line, a_nEventIdx, clone, bUpdate);
				psc.GuidVirtualLine = GuidVirtualLine;
				psc.IsSecured = IsSecured;
				psc.TicksFired = TicksFired;
				psc.TimeFired = TimeFired;
				psc.DebugTrace = DebugTrace;
				// The conference lookup tuples are assigned by reference, so clone and source
				// share the same map instances.
				psc.ConferenceLookup = ConferenceLookup;
				psc.ConferenceLookupOld = ConferenceLookupOld;
				psc.ConferenceLineChange = ConferenceLineChange;
				psc.ConferenceParentChange = a_conferenceParentChange;
				return psc;
			}
			catch
			{
				// A failed clone marks this source event invalid before the exception moves on.
				IsValid = false;
				throw;
			}
			finally
			{
				#region DEBUG: ClonePerformanceAnalyzer
				if (watch != null)
				{
					watch.Stop();
					Log.Module.TRACE_SRC(() => LogContext(), () => String.Format("CONFERENCE: Cloning snapshot takes {0} ms, bNoCalls={1}, bUpdate={2}, a_nEventIdx={3}, a_bWithOld={4}",
							watch.ElapsedMilliseconds, bNoCalls, bUpdate, a_nEventIdx, a_bWithOld));
				}
				#endregion
			}
		}
		#endregion

		#region Zustand setzen / ruecksetzten
		/// <summary>
		/// Turns the event into a full (non-update) event with index a_nEventIdx, no calls, and
		/// line and phone state set to normal/open or to out of service/closed.
		/// </summary>
		public void SetOutOfService(int a_nEventIdx, bool a_bOutOfService)
		{
			lock (m_muxStreamData)
			{
				EventIdx = a_nEventIdx; // must be at the beginning cause of some ResetAll() functionality, and at the middle to prevent deadlock in VirtualLineStateAdapter.SendOutOfService()
				IsUpdate = false;
				ClearAllCalls();
				var ls = enumLineStates.LST_NORMAL;
				var ps = enumPhoneStates.PHS_OPEN;
				if (a_bOutOfService)
				{
					ls |= enumLineStates.LST_OUTOFSERVICE;
					ps |= enumPhoneStates.PHS_CLOSED;
				}
				SnapShot.LineState = ls;
				// A phone state of PHS_NOTEXISTING is kept, so a line without a phone doesn't gain
				// one.
				if (SnapShot.PhoneState != enumPhoneStates.PHS_NOTEXISTING)
					SnapShot.PhoneState = ps;
				// Serialized forms would describe the old state, so they are dropped and rebuilt
				// on the next Serialize.
				ResetStreamData();
				ResetCache();
			}
		}

		/// <summary>
		/// After this, HasStreamData is false until Serialize builds a form again.
		/// </summary>
		internal void ResetStreamData()
		{
			lock (m_muxStreamData)
			{
				m_eventUpdate = null;
				m_eventNoUpdate = null;
			}
		}

		internal bool HasStreamData
		{
			get
			{
				lock (m_muxStreamData)
				{
					return ((m_eventUpdate != null) || (m_eventNoUpdate != null));
				}
			}
		}

		/// <summary>
		/// Takes no lock of its own; each caller here calls it inside m_muxStreamData or after the
		/// snapshot changed.
		/// </summary>
		private void ResetCache()
		{
			m_cacheFindCalls.Clear();
			m_cacheFindCallHandles.Clear();
		}
		#endregion

		#region Update
		/// <summary>
		/// für Incremental Updates. Erst wenn IsValid == true gesetzt wurde hat auch die Methode ihre Gültigkeit, da sonst Teile vom Update fehlen können
		/// </summary>
		public void Update(PhoneSnapShotEvent a_newSnapShot)
		{
			try
			{
				Log.Module.Assert((Line == a_newSnapShot.Line), LogContext());
				Log.Module.Assert((GuidVirtualLine == a_newSnapShot.GuidVirtualLine), LogContext());
				Log.Module.Assert(a_newSnapShot.IsUpdate, LogContext());

				// Type.Missing means no options; for conference lines the merge is limited to
				// calls already in this snapshot.
				Object o = Type.Missing;
				if (Line.IsConferenceLine)
				{
					string sb = null;
					ATTCltRoot.AddOptionBool(ref sb, "UpdateExistingCallsOnly", true);
					o = sb;
				}
				lock (m_muxStreamData)
				{
					// The merge and the field changes happen under the lock so Serialize can't
					// cache a form from a half-applied update.
					SnapShot.Update(a_newSnapShot.SnapShot, enumSerializeMode.SEO_INCREMENTAL_UPDATE, o);
					EventIdx = a_newSnapShot.EventIdx;
					IsUpdate = true;
					// A merged state has not been through securing yet, so the flag is cleared.
					IsSecured = false;
					TicksFired = a_newSnapShot.TicksFired;
					TimeFired = a_newSnapShot.TimeFired;
					DebugTrace = a_newSnapShot.DebugTrace;
					ResetStreamData();
				}
			}
			catch
			{
				// Any failure leaves this event invalid, since parts of the update may already be
				// applied.
				IsValid = false;
				throw;
			}
			finally
			{
				// Runs whether or not the merge succeeded, so cached call lookups never outlive a
				// changed snapshot.
				ResetCache();
			}
		}
		#endregion

		#region Serialize
		/// <summary>
		/// COM STATFLAG_NONAME: Stat does not return the stream's name, so no string has to be
		/// allocated and freed.
		/// </summary>
		private const int STATFLAG_NONAME = 1;

		/// <summary>
		/// Returns cbSize from the COM stream's STATSTG, which is the stream's total size in bytes,
		/// not its seek position.
		/// </summary>
		private static long GetStreamPosition(IStream stream)
		{
			System.Runtime.InteropServices.ComTypes.STATSTG tagStruct;
			stream.Stat(out tagStruct, STATFLAG_NONAME);
			return tagStruct.cbSize;
		}

		/// <summary>
		/// Reads the whole COM stream into a byte array sized by GetStreamPosition; it seeks to
		/// offset 0 first because the write position after SerializeOut may be at the end.
		/// </summary>
		private static byte[] ReadStream(IStream stream)
		{
			long count = GetStreamPosition(stream);
			byte[] bytes = new byte[count];
			// An empty stream returns a zero-length array without seeking or reading.
			if (count == 0)
				return bytes;
			IntPtr zero = IntPtr.Zero;
			stream.Seek(0, 0, zero);
			stream.Read(bytes, bytes.Length, zero);
			return bytes;
		}

		/// <summary>
		/// A non-empty GuidVirtualLine is required; an empty one throws ArgumentNullException,
		/// which also marks the event invalid. An incremental form is only returned when both this
		/// event and a_bUpdate are updates; otherwise the full form with index -1 is returned.
		/// </summary>
		public TelephonyEventBase Serialize(bool a_bUpdate)
		{
			try
			{
				if (GuidVirtualLine.IsEmptyGuid)
				{
					throw new ArgumentNullException();
				}

				#region Info Cache
				// 10% = 6% ReadStream, 4% SerializeOut
				lock (m_muxStreamData)
				{
					// Each form is serialized once and then reused for every later call until
					// ResetStreamData clears it.
					if (IsUpdate && a_bUpdate)
					{
						if (m_eventUpdate == null)
						{
							SnapShot.SerializeOut(enumSerializeMode.SEO_INCREMENTAL_UPDATE, Type.Missing, null, out object strm);
							// The incremental form carries EventIdxStream, which the
							// EventIdxStream setter can later change in place.
							m_eventUpdate = new TelephonyEventOnPhoneSnapShot(GuidVirtualLine, Line.Guid, EventIdxStream, ReadStream((IStream)strm));
						}
						return m_eventUpdate;
					}

					if (m_eventNoUpdate == null)
					{
						SnapShot.SerializeOut(enumSerializeMode.SEO_NONE, Type.Missing, null, out object strmFull);
						m_eventNoUpdate = new TelephonyEventOnPhoneSnapShot(GuidVirtualLine, Line.Guid, -1, ReadStream((IStream)strmFull));
					}
					return m_eventNoUpdate;
				}
				#endregion
			}
			catch
			{
				// Serialization failures mark the event invalid and are rethrown to the caller.
				IsValid = false;
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Adds every virtual line found for the call number's hash that resolves to a proxy;
		/// a_vlines is created only when the first match is found, so it stays null when nothing
		/// matches.
		/// </summary>
		private void FindVLines(TelephonyModuleInfo a_root, ATTCallNumber a_number, ref ArrayList a_vlines)
		{
			foreach (ATGuid guidVLine in a_root.LineAddressLookup.FindVirtualLines(a_number.GetCnoHash((IATTLineBase)null), enumVirtualLineType.VLT_NONE, enumVirtualLineFlags.VLF_NONE))
			{
				var vline = (IntVirtualLineObject)a_root.VirtualLineProxys[guidVLine];
				if (vline != null)
				{
					if (a_vlines == null)
						a_vlines = new ArrayList();
					a_vlines.Add(vline);
				}
			}
		}

		// called by JobChange.Execute()
		private static IReadOnlyDictionary<int, IReadOnlyList<VirtualLineProxy>> m_emptyCallsToVL = new Dictionary<int, IReadOnlyList<VirtualLineProxy>>();
		/// <summary>
		/// Maps each call handle of the line to its partner virtual lines; no calls, duplicate
		/// handles (which make ToDictionary throw) or any other exception give the shared empty
		/// result.
		/// </summary>
		public IReadOnlyDictionary<int, IReadOnlyList<VirtualLineProxy>> GetCallsWithVLPartner(TelephonyModuleInfo a_root)
		{
			try
			{
				var acCallInfos = Line.GetCallInfos();
				if (acCallInfos.Count > 0)
				{
					return acCallInfos.Cast<CallInfo>().ToDictionary(ci => ci.hCall, ci => ci.PartnerVirtualLines);
				}
			}
			catch { }
			return m_emptyCallsToVL;
		}
		/// <summary>
		/// Maps each call handle to its line virtual lines merged with its redirecting ones and, if
		/// a_bWithPartner, its partner ones, without duplicates.
		/// </summary>
		public IReadOnlyDictionary<int, IReadOnlyList<VirtualLineProxy>> GetCallsWithVLTeamRelations(TelephonyModuleInfo a_root, bool a_bWithPartner)
		{
			try
			{
				var acCallInfos = Line.GetCallInfos();
				if (acCallInfos.Count > 0)
				{
					var result = new Dictionary<int, IReadOnlyList<VirtualLineProxy>>();
					foreach (CallInfo ci in acCallInfos)
					{
						// A new list is made only when two non-null lists have to be merged, so
						// the CallInfo lists are never changed; with a single non-null list that
						// same list is returned, and with none the entry is null.
						List<VirtualLineProxy> combinedList = null;
						var combinedVLs = ci.LineVirtualLines;
						var tmpVLs = ci.RedirectingVirtualLines;
						if (tmpVLs != null)
						{
							if (combinedVLs == null)
							{
								combinedVLs = tmpVLs;
							}
							else
							{
								if (combinedList == null)
								{
									combinedList = new List<VirtualLineProxy>(combinedVLs);
									combinedVLs = combinedList;
								}
								foreach (var vl in tmpVLs)
								{
									if (!combinedList.Contains(vl))
										combinedList.Add(vl);
								}
							}
						}
						if (a_bWithPartner)
						{
							tmpVLs = ci.PartnerVirtualLines;
							if (tmpVLs != null)
							{
								if (combinedVLs == null)
								{
									combinedVLs = tmpVLs;
								}
								else
								{
									if (combinedList == null)
									{
										combinedList = new List<VirtualLineProxy>(combinedVLs);
										combinedVLs = combinedList;
									}
									foreach (var vl in tmpVLs)
									{
										if (!combinedList.Contains(vl))
											combinedList.Add(vl);
									}
								}
							}
						}
						// Assigning by index means a repeated handle overwrites the earlier entry
						// instead of throwing.
						result[ci.hCall] = combinedVLs;
					}
					return result;
				}
			}
			catch { }
			return m_emptyCallsToVL;
		}

		/// <summary>
		/// Reads the call's state from the previous snapshot; any exception, such as a missing old
		/// snapshot, yields CS_NONE.
		/// </summary>
		public enumCallStates GetOldState(int a_hCall)
		{
			try
			{
				return ((PhoneSnapShot)SnapShot.Old).get_CallState(a_hCall);
			}
			catch
			{
			}

			return enumCallStates.CS_NONE;
		}

		#region Call Cache
		/// <summary>
		/// Entries copied from a_copyFrom are added only where this cache has no entry yet; then
		/// the three filters used by GetConferenceChange are queried so they are cached.
		/// </summary>
		public void InitFindCallHandlesCache(PhoneSnapShotEvent a_copyFrom = null)
		{
			if (a_copyFrom != null)
			{
				a_copyFrom.m_cacheFindCallHandles.ForEach(x => m_cacheFindCallHandles.TryAdd(x.Key, x.Value));
			}
			// initialize cache
			FindCallHandles(enumFilterCalls.FC_CHANGEDCALLS_TAGGED, enumCallChange.AC_ANYCHANGE);
			FindCallHandles(enumFilterCalls.FC_NEWCALLS_TAGGED);
			FindCallHandles(enumFilterCalls.FC_IDLECALLS);
		}

		/// <summary>
		/// works the same as SnapShot.get_Calls()
		/// </summary>
		public IReadOnlyList<int> FindCallHandles(enumFilterCalls a_filter, enumCallChange a_change = enumCallChange.AC_ANYCHANGE)
		{
			bool bWithoutChange = (a_change == enumCallChange.AC_ANYCHANGE);
			IReadOnlyList<int> cache = null;
			if (bWithoutChange)
			{
				if (m_cacheFindCallHandles.TryGetValue(a_filter, out cache))
					return cache;
			}

			try
			{
				var o = SnapShot.get_Calls(enumSortMode.SM_NONE, a_filter, a_change);
				// A result that is not an int array means no calls and is answered with the shared
				// empty list.
				if (o.GetType().IsArray)
				{
					cache = new List<int>((int[])o);
				}
				else
					cache = m_emptyCallHandles;

				if (bWithoutChange)
					m_cacheFindCallHandles.TryAdd(a_filter, cache);

				return cache;
			}
			catch { }

			// A failed query returns the empty list and is not cached, so the next call tries
			// again.
			return m_emptyCallHandles;
		}

		private static readonly IReadOnlyList<int> m_emptyCallHandles = new List<int>().AsReadOnly();
		private static readonly IReadOnlyDictionary<ATGuid, int> m_emptyCalls = new Dictionary<ATGuid, int>();
		/// <summary>
		/// returns all calls, a dictionary of Guid to handle
		/// </summary>
		public IReadOnlyDictionary<ATGuid, int> FindCalls(enumFilterCalls a_filter, enumCallChange a_change = enumCallChange.AC_ANYCHANGE)
		{
			bool bWithoutChange = (a_change == enumCallChange.AC_ANYCHANGE);
			IReadOnlyDictionary<ATGuid, int> cache = null;
			if (bWithoutChange)
			{
				if (m_cacheFindCalls.TryGetValue(a_filter, out cache))
					return cache;
			}

			var result = new Dictionary<ATGuid, int>();
			foreach (var hCall in FindCallHandles(a_filter, a_change))
			{
				try
				{
					var guid = (string)SnapShot.get_CallInfo(hCall, enumCallInfo.ACI_GUID);
					// A call whose Guid can't be read, or whose Guid is already in the map (Add
					// throws), is logged and left out.
					result.Add(new ATGuid(guid), hCall);
				}
				catch
				{
					#region log
					Log.Module.WARNING_SRC(() => LogContext(), () => String.Format("Failed getting guid from call: {0}, Line: {1}", TraceCall(hCall), TraceInfo()));
					#endregion
				}
			}
			cache = result;

			if (bWithoutChange)
				m_cacheFindCalls.TryAdd(a_filter, cache);

			return cache;
		}

		private readonly ConcurrentDictionary<enumFilterCalls, IReadOnlyList<int>> m_cacheFindCallHandles = new ConcurrentDictionary<enumFilterCalls, IReadOnlyList<int>>();

		private readonly ConcurrentDictionary<enumFilterCalls, IReadOnlyDictionary<ATGuid, int>> m_cacheFindCalls = new ConcurrentDictionary<enumFilterCalls, IReadOnlyDictionary<ATGuid, int>>();
		#endregion

		#region Conference
		/// <summary>
		/// Non-conference lines get Invalid; otherwise the result starts with NoUpdate for full
		/// events and LineChange when set.
		/// </summary>
		public ConferenceChange GetConferenceChange(ATGuid a_virtualLineOwnerGuid, bool a_parentUser)
		{
			if (!Line.IsConferenceLine)
				return ConferenceChange.Invalid;
			ConferenceChange result = ConferenceChange.Empty;
			if (!IsUpdate)
				result |= ConferenceChange.NoUpdate;
			if (ConferenceLineChange)
				result |= ConferenceChange.LineChange;
			// A non-parent user, or missing lookup maps, can't be filtered per user, so every call
			// flag is set.
			if ((!a_virtualLineOwnerGuid.IsEmptyGuid && !a_parentUser) || ((ConferenceLookup == null) || (ConferenceLookupOld == null)))
			{
				return result | ConferenceChange.HasCalls | ConferenceChange.NewCalls | ConferenceChange.CallChange;
			}

			// An empty owner stands for the whole conference: any call in the handle-to-Guid map
			// sets HasCalls and CallChange, any new tagged call sets NewCalls.
			if (a_virtualLineOwnerGuid.IsEmptyGuid)
			{
				if (ConferenceLookup.Item2.Count > 0)
					result |= ConferenceChange.HasCalls | ConferenceChange.CallChange;
				if (FindCallHandles(enumFilterCalls.FC_NEWCALLS_TAGGED).Count > 0)
					result |= ConferenceChange.NewCalls;
			}
			else
			{
				HashSet<int> calls = null, callsOld = null;
				ConferenceLookup.Item1.TryGetValue(a_virtualLineOwnerGuid.Guid, out calls);
				ConferenceLookupOld.Item1.TryGetValue(a_virtualLineOwnerGuid.Guid, out callsOld);
				// A user without current or old calls gets no call flags at all.
				if ((calls == null) && (callsOld == null))
				{
					Log.Module.TRACE_SRC(() => LogContext(), () => String.Format("CONFERENCE: no calls for user {0}", a_virtualLineOwnerGuid));
					return result;
				}

				result |= ConferenceChange.HasCalls;
				// Example: the user owns calls {3,5} and the new tagged calls are {5}, so NewCalls
				// is set; with old calls {2} and idle calls {2}, CallChange is set as well.
				if ((calls != null) && FindCallHandles(enumFilterCalls.FC_NEWCALLS_TAGGED).Any(c => calls.Contains(c)))
					result |= ConferenceChange.NewCalls;
				if (((calls != null) && FindCallHandles(enumFilterCalls.FC_CHANGEDCALLS_TAGGED).Any(c => calls.Contains(c)))
					|| ((callsOld != null) && FindCallHandles(enumFilterCalls.FC_IDLECALLS).Any(c => callsOld.Contains(c))))
					result |= ConferenceChange.CallChange;

				if (DebugTrace)
				{
					StringBuilder sb = new StringBuilder();
					sb.Append(TraceAll());
					sb.AppendLine();
					sb.AppendFormat("Calls for user {0}: {1}", a_virtualLineOwnerGuid, String.Join(",", calls ?? new HashSet<int>()));
					sb.AppendLine();
					sb.AppendFormat("FC_NEWCALLS_CHANGE: {1}", a_virtualLineOwnerGuid, String.Join(",", FindCallHandles(enumFilterCalls.FC_NEWCALLS_TAGGED)));
					sb.AppendLine();
					sb.AppendFormat("FC_CHANGEDCALLS_CHANGE: {1}", a_virtualLineOwnerGuid, String.Join(",", FindCallHandles(enumFilterCalls.FC_CHANGEDCALLS_TAGGED)));
					sb.AppendLine();
					sb.AppendFormat("FC_IDLECALLS: {1}", a_virtualLineOwnerGuid, String.Join(",", FindCallHandles(enumFilterCalls.FC_IDLECALLS)));
					Log.Module.TRACE_SRC(() => LogContext(), () => $"CONFERENCE: {sb}");
				}
			}
			return result;
		}
		#endregion

		#region TraceAll
		/// <summary>
		/// Any exception while formatting returns the exception message instead, so trace output
		/// never throws.
		/// </summary>
		public string TraceInfo()
		{
			try
			{
				return String.Format("{0}: EventIdx={1}, fired={2:dd.MM.yyyy HH:mm:ss.fff}, update={3}, secure={4}", Line.TraceName, EventIdx, TimeFired, IsUpdate, IsSecured);
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}

		private string m_trace = "";
		/// <summary>
		/// Stores the current full trace so TraceAllChangeEnd can print it as "1:" before the
		/// current trace as "2:".
		/// </summary>
		public void TraceAllChangeStart()
		{
			m_trace = TraceAll();
		}
		public string TraceAllChangeEnd()
		{
			string result = "1: " + m_trace + Environment.NewLine + "2: " + TraceAll();
			return result;
		}

		public string TraceAll()
		{
			return TraceInfo() + Environment.NewLine + TraceLine() + Environment.NewLine + TraceCalls();
		}

		/// <summary>
		/// Builds one line with line address, line state, line and feature change, agent state and
		/// change, and old line state, each as hex; conference lines print only their virtual line
		/// Guid.
		/// </summary>
		public string TraceLine()
		{
			try
			{
				if (Line.IsConferenceLine)
				{
					return String.Format("Conference({0})", GuidVirtualLine);
				}
				enumLineChange lchange = 0;
				enumPhoneChange pchange = 0;
				enumFeatures fchange = 0;
				enumAgentChange achange = 0;

				#region get agent state
				enumAgentStates ag_state = 0;
				// A failing agent state read leaves the state at 0.
				try { enumAgentStates ag_unused; SnapShot.GetAgentState(out ag_state, out ag_unused, out ag_unused); }
				catch { }
				#endregion

				// lchange und pchange werden überschrieben
				SnapShot.GetChange(ref lchange, ref pchange, ref fchange, ref achange);
				string result = String.Format("{0} | state={1} | change={2},{3} | agent={4},{5} | oldstate={6}",
					SnapShot.get_LineProperty("LineAddress0")?.Value, Convert.ToString((int)SnapShot.LineState, 16), Convert.ToString((int)lchange, 16), Convert.ToString((int)fchange, 16),
					Convert.ToString((int)ag_state, 16), Convert.ToString((int)achange, 16), SnapShot.Old != null ? Convert.ToString((int)((IPhoneSnapShot)SnapShot.Old).LineState, 16) : "<null>");

				enumFeatureStates featState = 0;
				object addFeatureInfo;
				try
				{
					// A feature whose state can't be read is shown as FS_DISABLED; the finally
					// blocks append the value in every case.
					SnapShot.GetFeature(enumFeatures.FT_CALLFORWARD, out featState, out addFeatureInfo);
				}
				catch { featState = enumFeatureStates.FS_DISABLED; }
				finally { result += " | FWD=" + Convert.ToString((int)featState); }

				try
				{
					SnapShot.GetFeature(enumFeatures.FT_BUSY, out featState, out addFeatureInfo);
				}
				catch { featState = enumFeatureStates.FS_DISABLED; }
				finally { result += " | BUSY=" + Convert.ToString((int)featState); }

				return result;
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}

		private string m_traceCalls = "";
		/// <summary>
		/// Same before/after pattern as TraceAllChangeStart, limited to the call list.
		/// </summary>
		public void TraceCallsChangeStart()
		{
			m_traceCalls = TraceCalls();
		}
		public string TraceCallsChangeEnd()
		{
			string result = "1: " + m_traceCalls + Environment.NewLine + "2: " + TraceCalls();
			return result;
		}

		public string TraceCalls()
		{
			return TraceCalls(enumFilterCalls.FC_ALL);
		}

		/// <summary>
		/// Output is the traced calls joined by ", "; with no array result it is "filter: count=0",
		/// and other filters than FC_ALL get the filter name in front.
		/// </summary>
		public string TraceCalls(enumFilterCalls a_filter)
		{
			try
			{
				var o = SnapShot.get_Calls(0, a_filter, enumCallChange.AC_ANYCHANGE);
				string result = "";
				if (!o.GetType().IsArray)
				{
					result = a_filter + ": count=0";
				}
				else
				{
					if (((int[])o).Length == 0)
					{
						result = "count=0";
					}
					foreach (int hCall in (int[])o)
					{
						if (result.Length > 0)
							result += ", ";
						result += TraceCall(hCall);
					}
					if (a_filter != enumFilterCalls.FC_ALL)
						result = a_filter + ": " + result;
				}
				return result;
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}
		#endregion

		#region ACCallInfos
		/// <summary>
		/// Clears info a_info on changed new or tagged calls when a_bUpdate, otherwise on all
		/// calls; handles listed in a_acCallsInfoAllowed keep their info.
		/// </summary>
		public void ClearCallInfos(enumCallInfo a_info, int[] a_acCallsInfoAllowed, bool a_bUpdate)
		{
			IReadOnlyList<int> calls;
			if (a_bUpdate)
				calls = FindCallHandles(enumFilterCalls.FC_CHANGEDCALLS_NEW | enumFilterCalls.FC_CHANGEDCALLS_TAGGED, enumCallChange.AC_NEW_CALLINFO | enumCallChange.AC_TAGGED_CALLINFO);
			else
				calls = FindCallHandles(enumFilterCalls.FC_ALL);
			if (calls.Count == 0)
				return;
			foreach (var hCall in calls)
			{
				if (a_acCallsInfoAllowed != null)
				{
					bool bClear = true;
					foreach (int id in a_acCallsInfoAllowed)
					{
						if (hCall == id)
						{
							bClear = false;
							break;
						}
					}
					if (!bClear)
						continue;
				}
				try
				{
					// Type.Missing is written as the value to clear it; a failure on one call is
					// logged and the loop goes on with the next.
					SnapShot.set_CallInfo(hCall, a_info, Type.Missing);
				}
				catch (Exception e)
				{
					Log.Security.LOG_DEBUG("CALBEREL.Atlas.Telephony.PhoneSnapShotEvent.ClearCallInfos", e);
				}
			}
		}
		#endregion

		#region ACCallNumbers
		////////////////////////////////////////////////////////////////////
		//  löscht angegebene CallNumbers aus den PhoneSnapshots
		//  
		//  parameters:
		//  acClearCallNumbers   : number types to be removed
		//  acCallsCallNumbersAllowed: calls that will not be deleted
		//  acClearFeatureNumbers: removes the corresponding feature number from the snapshot
		//  addOptions           : additional options like "NewCallsOnly" or "TaggedCallsOnly".
		//
		////////////////////////////////////////////////////////////////////
		public void ClearCallNumbers(enumCallNumbers a_acClearCallNumbers, enumCallNumbers a_acClearCallNumbersWhileSignalling, int[] a_acCallsCallNumbersAllowed, enumFeatures a_acClearFeatureNumbers, string a_acOptions, bool a_bUpdate)
		{
			// Newlines in the options are turned into "|" so the debug entry stays on one line.
			if (DebugTrace)
			{
				Log.Security.LOG_DEBUGHIGH("CALBEREL.Atlas.Telephony.PhoneSnapShotEvent.ClearCallNumbers", "cn={0},cn_sig={1},opt={2}, updt={3}", (int)a_acClearCallNumbers, (int)a_acClearCallNumbersWhileSignalling, a_acOptions.Replace("\r\n", "|"), a_bUpdate);
			}
			// The proxy is advised on the snapshot only for the duration of FireEditNumberEvents,
			// so its callbacks see only this request.
			EditNumberEventsProxy editNumberEvent = new EditNumberEventsProxy(a_acClearCallNumbers, a_acClearCallNumbersWhileSignalling, a_acCallsCallNumbersAllowed, a_acClearFeatureNumbers);
			editNumberEvent.Advise(SnapShot);
			try
			{
				SnapShot.FireEditNumberEvents(a_acOptions, a_bUpdate);
			}
			finally
			{
				// Unadvise sits in finally so the proxy is detached even when firing the events
				// throws.
				editNumberEvent.Unadvise(SnapShot);
			}
		}
		#endregion

		#region Event Ticks Performance Analyzer
		/// <summary>
		/// Records delivery time for update events only: from TicksFired to now, and from
		/// a_ticksPreClientLoop to now for the client loop part; a negative event duration ends the
		/// call without recording anything.
		/// </summary>
		public static void AddEventTicks(VirtualLineProxy a_vline, PhoneSnapShotEvent a_snapShot, bool a_bUpdate, long a_ticksPreClientLoop)
		{
			if (!a_bUpdate || !a_snapShot.IsUpdate)
				return;

			long l_ticks = -1;
			long l_ticks_clientloop = -1;
			lock (m_muxEventTicks)
			{
				try
				{
					long l_ticksEnd = Services.TickCount;
					var l = l_ticksEnd - a_snapShot.TicksFired;
					if (l < 0)
						return;
					// Conference events are only sent to their own performance counter and never
					// added to the running sums.
					if (a_snapShot.Line.IsConferenceLine)
					{
						l_ticks = l;
					}
					else
					{ 
						#region m_sumStartTicks
						// While now is less than five minutes after m_sumStartTicks, the sums are
						// scaled down to a tenth of the events keeping the average, e.g. 50 events
						// with 1000 ticks become 5 events with 100 ticks, average 20; then the
						// start is set to now.
						if (m_sumStartTicks + 5 * 60 * 1000 > l_ticksEnd)
						{
							if (m_sumEvents > 0)
							{
								long lDeskCount = m_sumEvents / 10;
								if (lDeskCount < 1)
									lDeskCount = 1;
								m_sumTicks = m_sumTicks / m_sumEvents * lDeskCount;
								m_sumLoopTicks = m_sumLoopTicks / m_sumEvents * lDeskCount;
								m_sumEvents = lDeskCount;
							}
							m_sumStartTicks = l_ticksEnd;
						}
						#endregion
						m_sumEvents++;
						// Events taking longer than 5000 ticks are written to the log
						// individually.
						if (l > 5000)
						{
							#region Log
							Log.Module.WriteLine("CALBEREL.Atlas.Telephony.Job2Queue.AddEventTicks", "Event-time: ticks={0}", l);
							#endregion
						}
						m_sumTicks += l;
						if (m_maxTicks < l)
							m_maxTicks = l;
						l_ticks = l;
					}

					// Loop ticks are summed for conference events too, while m_sumEvents counts
					// only the others.
					l = l_ticksEnd - a_ticksPreClientLoop;
					if (l >= 0)
					{
						m_sumLoopTicks += l;
						if (m_maxLoopTicks < l)
							m_maxLoopTicks = l;
						l_ticks_clientloop = l;
					}
				}
				catch
				{
					// Any failure in the arithmetic resets all statistics and skips the counters.
					ResetEventTicks();
					return;
				}
			}
			// Counters are set outside the lock, from values taken under it.
			if (l_ticks >= 0)
			{
				if (a_snapShot.Line.IsConferenceLine)
				{
					PerformanceCounterServices.Instance.SetTotalConferenceEventTime(l_ticks);
				}
				else
				{
					PerformanceCounterServices.Instance.SetTotalEventTime(l_ticks);
				}
			}
			if (l_ticks_clientloop >= 0)
				PerformanceCounterServices.Instance.SetClientLoopEventTime(l_ticks_clientloop);
		}
		/// <summary>
		/// Sets every sum and maximum back to zero, under the same lock as the readers.
		/// </summary>
		public static void ResetEventTicks()
		{
			lock (m_muxEventTicks)
			{
				m_sumEvents = 0;
				m_sumStartTicks = 0;
				m_sumTicks = 0;
				m_maxTicks = 0;
				m_sumLoopTicks = 0;
				m_maxLoopTicks = 0;
			}
		}
		/// <summary>
		/// Average event duration in milliseconds as m_sumTicks divided by m_sumEvents; zero events
		/// give zero.
		/// </summary>
		public static TimeSpan MediumEventTime
		{
			get
			{
				lock (m_muxEventTicks)
				{
					if (m_sumEvents == 0)
						return TimeSpan.FromMilliseconds(0);
					return TimeSpan.FromMilliseconds((double)m_sumTicks / m_sumEvents);
				}
			}
		}
		public static TimeSpan MaxEventTime
		{
			get
			{
				lock (m_muxEventTicks)
				{
					return TimeSpan.FromMilliseconds(m_maxTicks);
				}
			}
		}
		/// <summary>
		/// Average client loop time, divided by the same event count as MediumEventTime.
		/// </summary>
		public static TimeSpan MediumEventLoopTime
		{
			get
			{
				lock (m_muxEventTicks)
				{
					if (m_sumEvents == 0)
						return TimeSpan.FromMilliseconds(0);
					return TimeSpan.FromMilliseconds((double)m_sumLoopTicks / m_sumEvents);
				}
			}
		}
		public static TimeSpan MaxEventLoopTime
		{
			get
			{
				lock (m_muxEventTicks)
				{
					return TimeSpan.FromMilliseconds(m_maxLoopTicks);
				}
			}
		}
		/// <summary>
		/// Running statistics shared by all instances and guarded by m_muxEventTicks.
		/// </summary>
		private static long m_sumEvents = 0;
		private static long m_sumStartTicks = 0;
		private static long m_sumTicks = 0;
		private static long m_maxTicks = 0;
		private static long m_sumLoopTicks = 0;
		private static long m_maxLoopTicks = 0;

		private static readonly object m_muxEventTicks = new object();
		#endregion

		[ClassInterface(ClassInterfaceType.None)]
		[TypeLibType(TypeLibTypeFlags.FHidden)]
		public partial class EditNumberEventsProxy : _IPhoneSnapShotEvents
		{
			private enumCallNumbers m_acClearCallNumbers;
			private enumCallNumbers m_acClearCallNumbersWhileSignalling;
			/// <summary>
			/// Handles of calls whose numbers are left unchanged; null means no call is exempt.
			/// </summary>
			private int[] m_acCallsCallNumbersAllowed;
			private enumFeatures m_acClearFeatureNumbers;
			private IConnectionPoint m_cp;
			private int m_cookie;

			public EditNumberEventsProxy(enumCallNumbers a_acClearCallNumbers, enumCallNumbers a_acClearCallNumbersWhileSignalling, int[] a_acCallsCallNumbersAllowed, enumFeatures a_acClearFeatureNumbers)
			{
				m_acClearCallNumbers = a_acClearCallNumbers;
				m_acClearCallNumbersWhileSignalling = a_acClearCallNumbersWhileSignalling;
				m_acCallsCallNumbersAllowed = a_acCallsCallNumbersAllowed;
				m_acClearFeatureNumbers = a_acClearFeatureNumbers;
			}

			/// <summary>
			/// Exempt calls return at once. When both masks are equal only the number type is
			/// checked; otherwise a call that is dialing, incoming or ringing and never offered,
			/// accepted, proceeding or alerting is checked against the signalling mask, every other
			/// call against the normal mask.
			/// </summary>
			private void EvtOnEditCallNumber(PhoneSnapShot pSnapShot, int hCall, enumCallNumbers NumberType, ref string pNumber, ref string pName, ref bool pChanged)
			{
				if (m_acCallsCallNumbersAllowed != null)
				{
					foreach (int id in m_acCallsCallNumbersAllowed)
					{
						long iCall = id;
						if (hCall == iCall)
							return;
					}
				}
				if (m_acClearCallNumbers == m_acClearCallNumbersWhileSignalling)
				{
					if ((NumberType & m_acClearCallNumbers) == 0)
						return;
				}
				else
				{
					try
					{
						// If the state can't be read the catch is empty, so the number goes on to
						// be cleared without a mask check.
						enumCallStates state = pSnapShot.get_CallState(hCall);
						enumCallStates stateHist = pSnapShot.get_CallStateHistory(hCall);
						if (((state & (enumCallStates.CS_DIALING | enumCallStates.CS_INCOMING | enumCallStates.CS_RINGING)) != 0) &&
							((stateHist & (enumCallStates.CS_OFFERED | enumCallStates.CS_ACCEPTED | enumCallStates.CS_PROCEEDING | enumCallStates.CS_ALERTING)) == 0))
						{
							// Call is not a connected one so filter all things
							if ((NumberType & m_acClearCallNumbersWhileSignalling) == 0)
								return;
						}
						else
						{
							if ((NumberType & m_acClearCallNumbers) == 0)
								return;
						}
					}
					catch { }
				}

				bool bNumberChanged;
				switch (NumberType)
				{
					case enumCallNumbers.CN_CALLERPARTY:
					case enumCallNumbers.CN_CALLERPARTY_REPLACED:
					case enumCallNumbers.CN_CALLERPARTY_REDIRECTING:
					case enumCallNumbers.CN_CALLERPARTY_REDIRECTED:
						// Caller numbers count as changed unless already "xxx" with an empty name,
						// so an empty caller number also becomes "xxx".
						bNumberChanged = (pNumber != "xxx") || (pName.Length > 0);
						break;
					case enumCallNumbers.CN_CALLEDPARTY:
					case enumCallNumbers.CN_CALLEDPARTY_REDIRECT:
					case enumCallNumbers.CN_CALLEDPARTY_ORIGINAL:
					case enumCallNumbers.CN_CALLEDPARTY_LASTREDIRECT:
						// Called numbers also need a non-empty number: an empty number with an
						// empty name is left as it is.
						bNumberChanged = ((pNumber != "xxx") && (pNumber.Length > 0)) || (pName.Length > 0);
						break;
					default:
						bNumberChanged = false;
						break;
				}
				// Number set to "xxx", name emptied and pChanged reported; for the two base number
				// types the matching service info is also removed.
				if (bNumberChanged)
				{
					pNumber = "xxx";
					pName = "";
					pChanged = true;
					try
					{
						switch (NumberType)
						{
							case enumCallNumbers.CN_CALLERPARTY:
								pSnapShot.set_CallInfo(hCall, enumCallInfo.ACI_CALLERNUMBERSVC, Type.Missing);
								break;
							case enumCallNumbers.CN_CALLEDPARTY:
								pSnapShot.set_CallInfo(hCall, enumCallInfo.ACI_CALLEDNUMBERSVC, Type.Missing);
								break;
						}
					}
					catch { }
				}
			}

			/// <summary>
			/// A feature number is emptied only when the feature is in the mask and the number is
			/// not empty already, and pChanged is set only then.
			/// </summary>
			private void EvtOnEditFeatureNumber(PhoneSnapShot pSnapShot, int LineID, enumFeatures Feature, ref string pNumber, ref bool pChanged)
			{
				if ((Feature & m_acClearFeatureNumbers) == 0)
					return;
				if (pNumber.Length > 0)
				{
					pNumber = "";
					pChanged = true;
				}
			}
			#region IPhoneSnapShotEvents Members
			/// <summary>
			/// The public COM event methods forward to the private handlers, which hold all the
			/// logic.
			/// </summary>
			public void OnEditCallNumber(PhoneSnapShot pSnapShot, int hCall, enumCallNumbers NumberType, ref string pNumber, ref string pName, ref bool pChanged)
			{
				EvtOnEditCallNumber(pSnapShot, hCall, NumberType, ref pNumber, ref pName, ref pChanged);
			}

			public void OnEditFeatureNumber(PhoneSnapShot pSnapShot, int LineID, enumFeatures Feature, ref string pNumber, ref bool pChanged)
			{
				EvtOnEditFeatureNumber(pSnapShot, LineID, Feature, ref pNumber, ref pChanged);
			}
			#endregion
		}
	}
}
