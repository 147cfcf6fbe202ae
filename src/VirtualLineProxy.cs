/*
 * Represents one configured virtual line at run time and connects the clients attached to it with
 * the PBX lines it currently holds. Client connections (VLCs) are kept in a map keyed by client
 * guid and guarded by a ReaderWriterLock. Line connections (LCs) are kept in an ordered
 * synchronized list, where index 0 is treated as the active primary line. CreateVLC checks rights
 * and line mode, possibly handing out a temporary copy of the proxy. Job_VirtualLineInit then
 * resolves, per line type, which PBX line to attach, creates the LCs, registers their addresses
 * and finally adds the VLC to its security group. Most Job_ methods queue themselves on JobQueue
 * when called off the job thread, while AddLine, RemoveLine and the config-changing updates refuse
 * to run there. Telephony events and phone snapshots fan out to clients through FireEventToAllVLCs
 * and through security groups after an authorisation check.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

using CALBEREL.Atlas;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.User;
using CALBEREL.Atlas.Telephony;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Fmc;
using CALBEREL.Atlas.Telephony.Softphone;

namespace CALBEREL.Atlas.Telephony
{
	/// <summary>
	/// Inherits the configuration fields (PrimaryLine, VirtualLineFlags, Name, ParentGuid and
	/// others) from the config object, so the methods below read and change those fields directly
	/// and persist them through the virtual line manager.
	/// </summary>
	public class VirtualLineProxy :
		Config.VirtualLineObject, IDebugObject
	{
		TelephonyModuleInfo			m_root;
		SecurityGroupLookup			m_securityGroupLookup;

		/// <summary>
		/// Cached once in the constructor, so it keeps the guid string even if the inherited fields
		/// are re-read later.
		/// </summary>
		string					m_guidStr;
		/// <summary>
		/// Decided once in the constructor from ParentGuid; later parent changes only show up as a
		/// VirtualLineChange_Parent bit in Job_VirtualLineUpdate.
		/// </summary>
		bool					m_bParentUser;
		/// <summary>
		/// Set only on copies created inside CreateVLC; it suppresses ReadNoThrow and
		/// ACSys_ModifyWithoutEvents so such a copy never writes its changed PrimaryLine back to
		/// configuration, and it makes UpdateLineAddressLookupTable return false.
		/// </summary>
		bool					m_bTemporary;
		/// <summary>
		/// Set on temporary system-line copies when the client supplied an explicit
		/// IsSystemLineEnabled value; IsSystemLineEnabled returns true early when it is set.
		/// </summary>
		bool						m_bSystemLineEnabled;
		/// <summary>
		/// Lazily built by GetName(true) and cleared by Job_VirtualLineUpdate when the name
		/// changes, so the next call rebuilds it from the format.
		/// </summary>
		string					m_tspName;

		/// <summary>
		/// Client guid to VirtualLineConnection; CreateVLC returns the stored entry for a known
		/// client, so there is at most one VLC per client in this map.
		/// </summary>
		ATMapGuidToObject				m_listVLCs = new ATMapGuidToObject();
		/// <summary>
		/// Every acquire below uses a 10000 ms timeout; on timeout ReaderWriterLock throws
		/// ApplicationException, which the methods catch and log instead of propagating.
		/// </summary>
		readonly ReaderWriterLock				m_lockListVLC = new ReaderWriterLock();

		/// <summary>
		/// Order matters: index 0 is the active primary line used by PrimaryLineActive,
		/// FindPrimaryLC and AllLCs(true), and CreateLC moves entries to requested positions. Its
		/// SyncRoot also serialises the one-time build of m_tspName.
		/// </summary>
		ArrayList					m_listLCs = ArrayList.Synchronized(new ArrayList());

		bool					m_debugTrace;
		/// <summary>
		/// Default pattern with one {0} slot for the function name; the constructor replaces it
		/// with a pattern that also carries the debug name and id.
		/// </summary>
		string					m_LogContextFmt = "CALBEREL.Atlas.Telephony.VirtualLineProxy.{0}";

		/// <summary>
		/// Taken from TelephonyDebug when the object is created and used in log contexts and
		/// IDebugObject.
		/// </summary>
		long					m_debugObjectID = TelephonyDebug.NewDebugObjectID;
		string					m_debugObjectName = "";

		/// <summary>
		/// Only a_caps.Guid is used; all fields come from Read on that guid. CreateVLC also calls
		/// this with an existing proxy to make temporary copies, which therefore start from the
		/// stored configuration and not from the caller's in-memory fields.
		/// </summary>
		public VirtualLineProxy(TelephonyModuleInfo a_root, Config.ATTVirtualLineObjectSerial a_caps)
		{
			m_root = a_root;
			// Must run first: ParentGuid, PrimaryLine, Name and the flags used below come from
			// this read.
			Read(a_caps.Guid);

			m_guidStr = a_caps.Guid.ToString();
			m_bParentUser = ATTSrvRoot.IsUserGuid(ParentGuid);

			m_securityGroupLookup = new SecurityGroupLookup(this);

			// Registers the primary PBX line's address hash so FindVirtualLines can map that
			// address back to this virtual line; skipped when the line flags or type exclude
			// lookup updates or no PBX line resolves.
			ATTPBXLineObjectSerial a_primaryPbxLine = PrimaryPBXLine;
			if (UpdateLineAddressLookupTable && a_primaryPbxLine != null)
			{
				m_root.LineAddressLookup.Add(TelephonyConfigManager.Instance.PBXLineManager.GetAddressHash(a_primaryPbxLine), this, a_primaryPbxLine, null);
			}

			// The debug name is "SYSTEM" for the system line, the user display name plus line name
			// for user lines, and the guid string plus line name otherwise.
			if (TelephonyConfigManager.Instance.VirtualLineManager.ACSys_IsSystem(Guid))
			{
				m_debugObjectName = "SYSTEM";
			}
			else
			{
				if (ParentUser)
				{
					m_debugObjectName = String.Format("{0}-{1}", Services.GetUserDisplayName(ParentGuid), Name);
				}
				else
				{
					m_debugObjectName = String.Format("{0}-{1}", GuidStr, Name);
				}
			}

			// The function slot is appended after formatting so it survives this String.Format.
			// For debug name "X-Main" and id 7, LogContext("CreateVLC") yields
			// "CALBEREL.Atlas.Telephony.VirtualLineProxy(X-Main)[7].CreateVLC".
			m_LogContextFmt = String.Format("CALBEREL.Atlas.Telephony.VirtualLineProxy({0})[{1}].", m_debugObjectName, m_debugObjectID) + "{0}";

			// Register debug object
			TelephonyDebug.RegisterDebugObject(this);
			// Runs last, after the debug registration, so the fully built proxy is handed to the
			// user data service.
			UserDataService.Instance.InitUserMainLine(this);
		}

		/// <summary>
		/// Fills the function name into the prefix built in the constructor; used as the context
		/// for every log call in this class.
		/// </summary>
		private string LogContext(string a_func)
		{
			return String.Format(m_LogContextFmt, a_func);
		}


		#region Attribute Methods

		public TelephonyModuleInfo Root
		{
			get { return m_root; }
		}

		public string GuidStr
		{
			get { return m_guidStr; }
		}

		public bool ParentUser
		{
			get { return m_bParentUser; }
		}

		public bool IsTemporary
		{
			get { return m_bTemporary; }
		}
		
		/// <summary>
		/// For TSP callers the name is computed once with double-checked locking and then cached.
		/// User lines use the configured TSP format, falling back to the general default when that
		/// setting is blank or whitespace; non-user lines use Name. Non-TSP callers always get the
		/// current Name.
		/// </summary>
		public string GetName(bool a_isTSP)
		{
			if (a_isTSP)
			{
				if (m_tspName == null)
				{
					lock (m_listLCs.SyncRoot)
					{
						// Re-checked inside the lock so two threads that both saw null build the
						// name only once.
						if (m_tspName == null)
						{
							if (ParentUser)
							{
								string vlformat = ConfigServices.TSPVirtualLineFormat;
								if (String.IsNullOrWhiteSpace(vlformat))
									vlformat = CALBEREL.Atlas.Telephony.Config.GeneralSettingsManager.TSPVirtualLineFormat;

								m_tspName = CALBEREL.Atlas.Telephony.Config.GeneralSettingsManager.Format(vlformat, TelephonyConfigManager.Instance.VirtualLineManager.ACSys_Get(Guid), TelephonyConfigManager.Instance.PBXLineManager.ACSys_Get(PrimaryLine), Services.GetUser(ParentGuid), false);
							}
							else
							{
								m_tspName = Name;
							}
						}
					}
				}
				return m_tspName;
			}
			else
			{
				return Name;
			}
		}

		/// <summary>
		/// Returns the line of the first LC when any LC exists, otherwise the configured
		/// PrimaryLine. The two differ when Job_DialCommand has inserted an extra line at index 0
		/// or before any LC is created.
		/// </summary>
		public ATGuid PrimaryLineActive
		{
			get
			{
				lock (m_listLCs.SyncRoot)
				{
					if (m_listLCs.Count > 0)
					{
						return ((LineConnection)m_listLCs[0]).Line.Guid;
					}
				}
				return PrimaryLine;
			}
		}

		/// <summary>
		/// Looks up the configured PrimaryLine; returns null when the query finds nothing or
		/// throws, so callers must handle null.
		/// </summary>
		public ATTPBXLineObjectSerial PrimaryPBXLine
		{
			get
			{
				try
				{
					ArrayList arrlQuery = TelephonyConfigManager.Instance.PBXLineManager.ACSys_Query(ATTPBXLineQueryParam.ByLineGuid, PrimaryLine.ToString());
					if (arrlQuery.Count == 0)
					{
						return null;
					}
					return (ATTPBXLineObjectSerial)arrlQuery[0];
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Same lookup as PrimaryPBXLine but for PrimaryLineActive, so it follows the LC at index 0
		/// when one exists.
		/// </summary>
		public ATTPBXLineObjectSerial PrimaryPBXLineActive
		{
			get
			{
				try
				{
					ArrayList arrlQuery = TelephonyConfigManager.Instance.PBXLineManager.ACSys_Query(ATTPBXLineQueryParam.ByLineGuid, PrimaryLineActive.ToString());
					if (arrlQuery.Count == 0)
					{
						return null;
					}
					return (ATTPBXLineObjectSerial)arrlQuery[0];
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Decides whether this line's addresses go into the root LineAddressLookup. Temporary
		/// copies and conference lines never do; a line with the lines-share flag or of type
		/// Static, Dynamic or Remote does. For example a System line without LinesShare returns
		/// false.
		/// </summary>
		public bool UpdateLineAddressLookupTable
		{
			get
			{
				if (IsTemporary)
				{
					return false;
				}

				if ((VirtualLineFlags & ATTVirtualLineFlags.VirtualLine_ConferenceLine) != 0)
				{
					return false;
				}

				if (((VirtualLineFlags & ATTVirtualLineFlags.VirtualLine_LinesShare) != 0) ||
					((VirtualLineType & (enumVirtualLineType.Static | enumVirtualLineType.Dynamic | enumVirtualLineType.Remote)) != 0))
				{
					return true;
				}

				return false;
			}
		}

		#endregion


		#region VLC Methods

		/// <summary>
		/// Returns the client's existing VLC if there is one; otherwise checks rights and line mode
		/// and creates a new one. Returns null when the client is refused or a lock times out.
		/// Temporary copies are returned with their VLC stored only in the copy's own map, not in
		/// m_listVLCs.
		/// </summary>
		public VirtualLineConnection CreateVLC(TelephonyClientProxy a_client)
		{
			try
			{
				// The reader lock is held for the whole method, including the rights checks, and
				// is upgraded to a writer lock only around the insert.
				m_lockListVLC.AcquireReaderLock(10000);
				try
				{
					VirtualLineConnection a_nVLC = (VirtualLineConnection)m_listVLCs[a_client.Guid];
					if (a_nVLC != null)
					{
						return a_nVLC;
					}

					#region Permission Check (rights)
					// System lines: the client counts as owner if ACOwner succeeds or the client
					// carries an explicit IsSystemLineEnabled value of true. With ACOwner false
					// and the value null or false, the client is refused.
					bool bOwner = false;
					if (VirtualLineType == enumVirtualLineType.System)
					{
						bOwner = ACOwner();

						bool? a_IsSystemLineEnabled = a_client.IsSystemLineEnabled;
                        if (!bOwner && a_IsSystemLineEnabled.HasValue)
                            bOwner = a_IsSystemLineEnabled.Value;

						if (!bOwner)
						{
							return null;
						}

					}
					else
					{
						// Other types need the monitor right, and a client in owner mode must also
						// hold the owner right; without owner mode a monitor-only client is
						// accepted as non-owner.
						if (!ACMonitor())
						{
							return null;
						}

						bool bOwnerMode = a_client.IsOwnerModeEnabled;
						bOwner = ACOwner();
						if ((bOwnerMode) && (!bOwner))
						{
							return null;
						}
					}
					#endregion

					#region Modus Check
					// Second stage: type-specific rules that may refuse the client or substitute a
					// temporary proxy.
					switch (VirtualLineType)
					{
						// virtual line static
						case enumVirtualLineType.Static:
							// Static conference lines are refused for TSP clients and for clients
							// without conference lines enabled.
							if ((VirtualLineFlags & ATTVirtualLineFlags.VirtualLine_ConferenceLine) != 0)
								if ((a_client.IsTSP || !a_client.IsConferenceLineEnabled))
									return null;
							break;

						// virtual line dynamic
						case enumVirtualLineType.Dynamic:
							// Only applies when ConfigServices.DynamicLineOwnerMode is 1; any
							// other value leaves dynamic lines on the normal path below.
							if (ConfigServices.DynamicLineOwnerMode == 1)   // New Dynamic Line Logic: Only Owner
							{   
								// VLC is owner using dynamic logic and client is remote client
								if (bOwner && a_client.IsRemoteClient)
								{
									// Check, if Dynamic Line is configured and valid
									if (TelephonyConfigManager.Instance.PBXLineManager.IsValid(PrimaryLineActive))
									{
										// AllVLCs returns a copy, so iterating it here does not
										// conflict with the reader lock already held.
										foreach (VirtualLineConnection existingVlc in AllVLCs)
										{
											if (existingVlc.Owner)
											{
												// create temporary vl and vlc without line, so no updates will happen
												VirtualLineProxy virtualLine = new VirtualLineProxy(m_root, this);
												virtualLine.PrimaryLine = ATGuid.EmptyGuid();
												virtualLine.m_bTemporary = true;
												// The last argument is true only for user lines
												// whose owner user is the client's user.
												a_nVLC = new VirtualLineConnection(virtualLine, a_client, bOwner, ParentUser && a_client.ClientIdentity != null && a_client.ClientIdentity.UserGuid == ParentGuid);
												// Stored in the copy's map only, so events fired by
												// this proxy do not reach this client.
												virtualLine.m_listVLCs.Add(a_client.Guid, a_nVLC);
												return a_nVLC;
											}
										}
									}
								}
							}
							break;

						// Each accepted client of a system line gets its own temporary copy; a
						// client that explicitly disabled system lines is refused.
						case enumVirtualLineType.System:
							{
								bool? a_IsSystemLineEnabled = a_client.IsSystemLineEnabled;
								if (a_IsSystemLineEnabled.HasValue && !a_IsSystemLineEnabled.Value)
									return null;

								VirtualLineProxy virtualLine = new VirtualLineProxy(m_root, this);
								virtualLine.m_bTemporary = true;

								// Reached with HasValue only when the value is true, because an
								// explicit false returned above.
								if (a_IsSystemLineEnabled.HasValue)
									virtualLine.m_bSystemLineEnabled = true;

								a_nVLC = new VirtualLineConnection(virtualLine, a_client, bOwner, a_client.ClientIdentity != null && a_client.ClientIdentity.UserGuid == ParentGuid);
								virtualLine.m_listVLCs.Add(a_client.Guid, a_nVLC);
								return a_nVLC;
							}
					}
					#endregion

					// Normal path: the VLC belongs to this proxy and is added to m_listVLCs.
					a_nVLC = new VirtualLineConnection(this, a_client, bOwner, a_client.ClientIdentity != null && a_client.ClientIdentity.UserGuid == ParentGuid);

					// Reader lock upgraded for the insert and downgraded back, so the outer
					// finally can release the reader lock as usual.
					System.Threading.LockCookie lc = m_lockListVLC.UpgradeToWriterLock(10000);
					try
					{
						m_listVLCs.Add(a_client.Guid, a_nVLC);
					}
					finally
					{
						m_lockListVLC.DowngradeFromWriterLock(ref lc);
					}
					return a_nVLC;
				}
				finally
				{
					m_lockListVLC.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
				Log.Module.LOG_DEBUGHIGH(LogContext("CreateVLC"), "ReaderWriterLock failed");
			}
			return null;
		}

		/// <summary>
		/// Detaches the client's VLC from its security group before removing it from the map. The
		/// user-data disconnect notice for user lines is sent even if the client was not present or
		/// the lock timed out.
		/// </summary>
		public void RemoveVLC(ATGuid a_guidClient)
		{
			try
			{
				m_lockListVLC.AcquireReaderLock(10000);
				try
				{
					if (!m_listVLCs.Contains(a_guidClient))
					{
						return;
					}

					System.Threading.LockCookie lc = m_lockListVLC.UpgradeToWriterLock(10000);
					try
					{
						// Checked again because upgrading a ReaderWriterLock can let another
						// writer run before the upgrade completes.
						if (m_listVLCs.Contains(a_guidClient))
						{
							m_securityGroupLookup.Job_SecurityGroupRemoveVLC((VirtualLineConnection)m_listVLCs[a_guidClient]);
							m_listVLCs.Remove(a_guidClient);
						}
					}
					finally
					{
						m_lockListVLC.DowngradeFromWriterLock(ref lc);
					}
				}
				finally
				{
					m_lockListVLC.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
				Log.Module.LOG_DEBUGHIGH(LogContext("RemoveVLC"), "ReaderWriterLock failed");
			}

			if (ParentUser)
			{
				UserDataService.Instance.HandleClientDisconnect(a_guidClient, ParentGuid, Guid);
			}
		}

		#endregion


		#region LC methods

		/// <summary>
		/// Finds or creates the LC for a PBX line and places it at a_idx; a negative index means
		/// append. Example with list [A,B,C]: CreateLC(C,0) moves C from 2 to 0, giving [C,A,B];
		/// CreateLC(A,5) removes A and, since 5 is not below the new count 2, appends it, giving
		/// [B,C,A]. Returns null when configuration has no such line or no PhoneCmdProxy exists for
		/// its PBX.
		/// </summary>
		private LineConnection CreateLC(ATGuid a_guidPBXLine, int a_idx)
		{
			if (a_idx < 0)
			{
				a_idx = Int32.MaxValue;
			}
			// The configuration query runs before taking the list lock, so the lock is held only
			// for list work and LC creation.
			ArrayList arrlQuery = TelephonyConfigManager.Instance.PBXLineManager.ACSys_Query(ATTPBXLineQueryParam.ByLineGuid, a_guidPBXLine.ToString());

			LineConnection a_LC = null;
			lock (m_listLCs.SyncRoot)
			{
				for (int i = 0; i < m_listLCs.Count; i++)
				{
					a_LC = (LineConnection)m_listLCs[i];
					if (a_LC.Line.Guid == a_guidPBXLine)
					{
						if (i > a_idx)
						{
							m_listLCs.RemoveAt(i);
							m_listLCs.Insert(a_idx, a_LC);
						}
						else if (i < a_idx)
						{
							m_listLCs.RemoveAt(i);
							if (a_idx < m_listLCs.Count)
							{
								m_listLCs.Insert(a_idx, a_LC);
							}
							else
							{
								m_listLCs.Add(a_LC);
							}
						}
						return a_LC;
					}
				}

				// Cleared because the search loop leaves the last examined LC in a_LC when nothing
				// matched.
				a_LC = null;
				if (arrlQuery.Count > 0)
				{
					ATTPBXLineObjectSerial a_caps = (ATTPBXLineObjectSerial)arrlQuery[0];
					PhoneCmdProxy a_PhoneCmdProxy = (PhoneCmdProxy)m_root.PhoneCmdProxys[a_caps.PBXGuid];

					if (a_PhoneCmdProxy != null)
					{
						// The new LC is created by the PBX's command proxy and inserted while the
						// list lock is still held, so no other thread can add the same line in
						// between.
						a_LC = a_PhoneCmdProxy.CreateLC(this, a_caps);
						if (a_idx < m_listLCs.Count)
						{
							m_listLCs.Insert(a_idx, a_LC);
						}
						else
						{
							m_listLCs.Add(a_LC);
						}
					}
				}
			}
			return a_LC;
		}

		/// <summary>
		/// Removes the LC for a line and returns its former index, or -1 if absent. The line is
		/// told to drop this proxy outside the list lock, and the security group snapshots for the
		/// line are reset even when no LC was found.
		/// </summary>
		public int RemoveLC(ATGuid a_guidLine)
		{
			int nIdx = -1;

			LineConnection a_LC = null;
			lock (m_listLCs.SyncRoot)
			{
				for (int i = 0; i < m_listLCs.Count; i++)
				{
					a_LC = (LineConnection)m_listLCs[i];
					if (a_LC.Line.Guid == a_guidLine)
					{
						m_listLCs.RemoveAt(i);
						nIdx = i;
						break;
					}
					// Reset so a_LC is null after the loop when no entry matched.
					a_LC = null;
				}
			}
			if (a_LC != null)
			{
				a_LC.Line.RemoveLC(this);
			}

			// Resetting makes each group send the full state for this line again on its next
			// event.
			ArrayList arrlGroup = m_securityGroupLookup.GetAuthorisationSnapshots();
			foreach (SecurityGroup g in arrlGroup)
			{
				g.Reset(a_guidLine);
			}
			return nIdx;
		}

		// Reset security group snapshot, so on next external events the whole snapshot data is sent again.
		public void ResetLineState(ATGuid a_guidLine)
		{
			ArrayList arrlGroup = m_securityGroupLookup.GetAuthorisationSnapshots();
			foreach (SecurityGroup g in arrlGroup)
			{
				g.Reset(a_guidLine);
			}
		}

		/// <summary>
		/// Count under the list lock; it may change right after return.
		/// </summary>
		public int CountLCs
		{
			get
			{
				lock (m_listLCs.SyncRoot)
				{
					return m_listLCs.Count;
				}
			}
		}

		/// <summary>
		/// Returns a new list the caller can iterate without holding the lock: either just the
		/// index 0 entry (empty if there is none) or a shallow copy of all LCs.
		/// </summary>
		public ArrayList AllLCs(bool a_bPrimaryLineOnly)
		{
			ArrayList arrlLines;
			if (a_bPrimaryLineOnly)
			{
				arrlLines = new ArrayList();
				lock (m_listLCs.SyncRoot)
				{
					if (m_listLCs.Count > 0)
					{
						arrlLines.Add(m_listLCs[0]);
					}
				}
			}
			else
			{
				arrlLines = (ArrayList)m_listLCs.Clone();
			}
			return arrlLines;
		}

		/// <summary>
		/// With a_bPrimaryLineOnly only index 0 is examined, so a match further down returns null.
		/// </summary>
		public LineConnection FindLC(ATGuid a_guidLine, bool a_bPrimaryLineOnly)
		{
			lock (m_listLCs.SyncRoot)
			{
				for (int i = 0; i < m_listLCs.Count; i++)
				{
					if (((LineConnection)m_listLCs[i]).Line.Guid == a_guidLine)
					{
						return (LineConnection)m_listLCs[i];
					}
					if (a_bPrimaryLineOnly)
					{
						break;
					}
				}
			}
			return null;
		}

		public LineConnection FindLC(ATGuid a_guidLine)
		{
			lock (m_listLCs.SyncRoot)
			{
				foreach (LineConnection a_LC in m_listLCs)
				{
					if (a_LC.Line.Guid == a_guidLine)
					{
						return a_LC;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the index 0 LC if its line is set and, when a system other than None is
		/// requested, its PBX belongs to that system; it does not look past index 0.
		/// </summary>
		public LineConnection FindPrimaryLC(ATTPBXSystem? a_system = null)
		{
			lock (m_listLCs.SyncRoot)
			{
				if (m_listLCs.Count > 0)
				{
					LineProxy line = ((LineConnection)m_listLCs[0]).Line;
					if (line != null)
					{
						if (a_system != null && a_system != ATTPBXSystem.None && TelephonyConfigManager.Instance.PBXManager.ACSys_GetPBXSystem(line.Caps.PBXGuid) != a_system.Value)
							return null;

						return (LineConnection)m_listLCs[0];
					}
				}
			}
			return null;
		}

		#endregion


		#region Query

		/// <summary>
		/// Reads the map without taking m_lockListVLC; returns null for an unknown client.
		/// </summary>
		public VirtualLineConnection FindVLC(ATGuid a_guidClient)
		{
			return (VirtualLineConnection)m_listVLCs[a_guidClient];
		}

		/// <summary>
		/// Returns initialized VLCs only. With a client identity, only remote clients of the same
		/// user qualify; without one, all do. The two flags then select remote and server-side
		/// clients. For example identity null, remote false, server true returns only server-side
		/// VLCs.
		/// </summary>
		public ArrayList QueryVLCs(ATClientIdentity a_ClientIdentity, bool a_bRemoteClients, bool a_bServerClients)
		{
			ArrayList arrayQuery = new ArrayList();
			try
			{
				m_lockListVLC.AcquireReaderLock(10000);
				try
				{
					foreach (VirtualLineConnection a_VLC in m_listVLCs)
					{
						if (a_VLC.IsInitialized)
						{
							if (a_ClientIdentity == null || ((a_VLC.Client.IsRemoteClient) && (a_VLC.Client.ClientIdentity.UserGuid == a_ClientIdentity.UserGuid)))
							{
								if (a_VLC.Client.IsRemoteClient)
								{
									if (a_bRemoteClients)
									{
										arrayQuery.Add(a_VLC);
									}
								}
								else
								{
									if (a_bServerClients)
									{
										arrayQuery.Add(a_VLC);
									}
								}
							}
						}
					}
				}
				finally
				{
					m_lockListVLC.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
				Log.Module.LOG_DEBUGHIGH(LogContext("QueryVLCs"), "ReaderWriterLock failed");
			}
			return arrayQuery;
		}

		/// <summary>
		/// Returns the map's ValuesDeepCopy list, which callers iterate instead of the live map.
		/// </summary>
		public ArrayList AllVLCs
		{
			get
			{
				return m_listVLCs.ValuesDeepCopy;
			}
		}

		/// <summary>
		/// Uses the identity of the current authenticated call context, not a parameter, and
		/// returns the remote clients of that user attached to this line.
		/// </summary>
		public List<TelephonyClientProxy> AllCurrentUserClients
		{
			get
			{
				var result = new List<TelephonyClientProxy>();
				var currentUserGuid = ATAuthenticationServices.ClientIdentity.UserGuid;

				foreach (VirtualLineConnection vlc in AllVLCs)
				{
					if (vlc.Client.IsRemoteClient && vlc.Client.ClientIdentity.UserGuid == currentUserGuid)
					{
						result.Add(vlc.Client);
					}
				}
				return result;
			}
		}

		#endregion


		#region Job Methods

		/// <summary>
		/// Runs a virtual line init through the job queue and waits up to VirtualLineInitTimeout.
		/// System lines opened by server-side clients are initialised inline with the queue
		/// disabled instead. Returns false on enqueue failure, timeout or job error, or throws when
		/// a_throw is set.
		/// </summary>
		private bool DoJobVirtualLineInit(VirtualLineConnection a_VLC, enumConfigChangeMode a_nConfigChangeMode, ATGuid a_guidPBXLine, string a_sAddressPBXLine, bool a_throw)
		{
			// don't queue init job for system vl
			if (a_VLC != null && !a_VLC.Client.IsRemoteClient && a_VLC.VirtualLine.VirtualLineType == enumVirtualLineType.System)
			{
				try
				{
					Job_VirtualLineInit(a_VLC, a_nConfigChangeMode, a_guidPBXLine, a_sAddressPBXLine, true);
					return true;
				}
				catch
				{
					if (a_throw)
					{
						throw;
					}
				}
				return false;
			}

			Job a_job = new Job_VirtualLineInit(Guid, a_VLC, a_nConfigChangeMode, a_guidPBXLine, a_sAddressPBXLine);
			a_job.Data = this;

			if (!JobQueue.Instance.AddJob(a_job))
			{
				if (a_throw)
				{
					throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.VirtualLineProxy.DoJobVirtualLineInit (failed)"));
				}
				return false;
			}

			// The elapsed ticks are recorded only when the job finished in time; a timeout
			// increments the timeout counter instead.
			long lTicksStart = Services.TickCount;
			bool bFinished = a_job.WaitDone(ConfigServices.VirtualLineInitTimeout, true);
			if (bFinished)
			{
				PerformanceCounterServices.Instance.SetVirtualLineInitTime(Services.TickCount - lTicksStart);
			}

			if (!bFinished)
			{
				PerformanceCounterServices.Instance.IncVirtualLineInitTimeouts();
				if (a_throw)
				{
					throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.VirtualLineProxy.DoJobVirtualLineInit (timeout)"));
				}
			}

			// Checked even after a timeout, so an error already set on the job takes precedence
			// when throwing.
			if (a_job.Error != null)
			{
				bFinished = false;
				if (a_throw)
				{
					throw a_job.Error;
				}
			}
			return bFinished;
		}

		/// <summary>
		/// These helpers only enqueue the job with the target object in Data and return AddJob's
		/// result; unlike init, they do not wait for the job to run.
		/// </summary>
		private bool DoJobVirtualLineDeinit(VirtualLineConnection a_VLC, enumServiceChangeReason a_nReason)
		{
			Job a_job = new Job_VirtualLineDeinit(Guid, a_VLC, a_nReason);
			a_job.Data = this;
			return JobQueue.Instance.AddJob(a_job);
		}

		private bool DoJobClientLineOpen(VirtualLineConnection a_VLC, LineConnection a_LC, string a_sAsyncData)
		{
			Job a_job = new Job_ClientLineOpen(a_VLC, a_sAsyncData);
			a_job.Data = a_LC;
			return JobQueue.Instance.AddJob(a_job);
		}

		private bool DoJobClientLineUpdate(VirtualLineConnection a_VLC, LineConnection a_LC, string a_sAsyncData)
		{
			Job a_job = new Job_ClientLineUpdate(a_VLC, a_sAsyncData);
			a_job.Data = a_LC;
			return JobQueue.Instance.AddJob(a_job);
		}

		private bool DoJobClientLineClose(ATGuid a_guidLine, enumServiceChangeReason a_nReason)
		{
			Job a_job = new Job_ClientLineClose(a_guidLine, a_nReason);
			a_job.Data = this;
			return JobQueue.Instance.AddJob(a_job);
		}

        internal bool DoJobDialCommand(ATTDialCommand a_cmd, string a_arg1)
        {
            Job a_job = new Job_DialCommand(Guid, a_cmd, a_arg1);
            a_job.Data = this;
            return JobQueue.Instance.AddJob(a_job);
        }

		// Reset all VirtualLineConnection Information -> in order to allow destructing the VirtualLine
		private void InternalDeinit(VirtualLineConnection a_VLC, enumServiceChangeReason a_nReason)
		{
			if (a_VLC != null)
			{
				if (!m_listVLCs.Contains(a_VLC.Client.Guid))
				{
					return;
				}

				// Detached from the security group before any event is sent; event failures are
				// swallowed so the rest of the deinit still runs.
				m_securityGroupLookup.Job_SecurityGroupRemoveVLC(a_VLC);
				try
				{
					if (a_nReason != enumServiceChangeReason.enumServiceChange_None)
					{
						TelephonyEventBase a_evt = new TelephonyEventOnVirtualLineDeinit(Guid, a_nReason);
						a_VLC.Client.FireOnTelephonyEvent(a_evt);
					}
				}
				catch
				{
				}
				try
				{
					// A dynamic line is released when its last remote owner leaves, unless the
					// after-call-logout flag is set: PrimaryLine is cleared and persisted (not for
					// temporary copies), the line is removed from all VLCs, and LineRemove is
					// fired.
					if (VirtualLineType == enumVirtualLineType.Dynamic)
					{
						ATGuid a_guidPrimaryLine = PrimaryLine;
						if (!a_guidPrimaryLine.IsEmptyGuid && a_VLC.Owner && a_VLC.Client.IsRemoteClient && ((VirtualLineFlags & ATTVirtualLineFlags.VirtualLine_AfterCallLogout) == 0))
						{
							bool bIsLastOwner = true;
							foreach (VirtualLineConnection otherVlc in AllVLCs)
							{
								if (otherVlc != a_VLC && otherVlc.Owner)
								{
									bIsLastOwner = false;
									break;
								}
							}

							if (bIsLastOwner)
							{
								if (!IsTemporary) ReadNoThrow();
								a_guidPrimaryLine = PrimaryLine;
								PrimaryLine = ATGuid.EmptyGuid();
								ATTVirtualLineObjectSerial a_caps = this;
								if (!IsTemporary) TelephonyConfigManager.Instance.VirtualLineManager.ACSys_ModifyWithoutEvents(ref a_caps, true);
								RemoveLine(a_guidPrimaryLine, true);
								TelephonyEventBase a_evt = new TelephonyEventOnLineRemove(Guid, a_guidPrimaryLine, enumServiceChangeReason.enumServiceChange_Trigger);
								FireEventToAllVLCs(a_evt, true);
							}
						}
					}
				}
				catch (Exception a_e)
				{
					Log.Client.LOG_ERROR(LogContext("InternalDeinit"), a_e);
				}
			}
			// If any VLC in the map is still initialized, the LCs are kept. The VLC being
			// deinitialised has not been removed from the map here, so this check also sees it. On
			// lock timeout nothing is removed.
			try
			{
				m_lockListVLC.AcquireReaderLock(10000);
				try
				{
					foreach (VirtualLineConnection a_Client in m_listVLCs)
					{
						if (a_Client.IsInitialized)
						{
							return;
						}
					}
				}
				finally
				{
					m_lockListVLC.ReleaseReaderLock();
				}

			}
			catch (ApplicationException)
			{
				Log.Module.LOG_DEBUGHIGH(LogContext("InternalDeinit"), "ReaderWriterLock failed");
				return;
			}
			// Line guids are copied first so RemoveLC can change m_listLCs without breaking this
			// enumeration.
			ArrayList a_listLines = new ArrayList();
			lock (m_listLCs.SyncRoot)
			{
				foreach (LineConnection a_LC in m_listLCs)
				{
					a_listLines.Add(a_LC.Line.Guid);
				}
			}
			foreach (ATGuid a_guidLine in a_listLines)
			{
				RemoveLC(a_guidLine);
			}
		}

		/// <summary>
		/// Gets the auto-config PBX line for an address and creates it in configuration when it
		/// comes back without a guid; it must run on the job thread. Returns false for an empty
		/// address without throwing even when a_bThrow is set; other failures log a warning
		/// including the exception message and throw or return false.
		/// </summary>
		private bool AutoConfigCreatePBXLine(string a_sAddressPBXLine, out ATGuid a_guidPBXLine, bool a_bThrow)
		{
			a_guidPBXLine = ATGuid.EmptyGuid();
			if (String.IsNullOrEmpty(a_sAddressPBXLine))
			{
				return false;
			}

			if (!JobQueue.Instance.IsJobThread())
			{
				Log.Module.Fail(LogContext("AutoConfigCreatePBXLine"), "invalid job thread");
				if (a_bThrow)
				{
					throw new ATTSrvException(ResX.Ids_Ex_config_AutoConfigObj(a_sAddressPBXLine));
				}
				return false;
			}

			Exception a_exception = null;
			try
			{
				ATTPBXLineObjectSerial a_caps = TelephonyConfigManager.Instance.PBXLineManager.GetNewAutoConfig(a_sAddressPBXLine, true);
				if (a_caps != null)
				{
					if (a_caps.Guid.IsEmptyGuid)
					{
						TelephonyConfigManager.Instance.PBXLineManager.Create(ref a_caps);
					}
					a_guidPBXLine = a_caps.Guid;
				}
			}
			catch (Exception a_e)
			{
				Log.Module.Fail(LogContext("AutoConfigCreatePBXLine"), a_e);
				a_exception = a_e;
			}

			if (a_guidPBXLine.IsEmptyGuid)
			{
				String a_sMsg = ResX.Ids_Ex_config_AutoConfig(a_sAddressPBXLine);
				if (a_exception != null)
				{
					a_sMsg += " " + a_exception.Message;
				}
				Log.Module.LOG_WARNING(ATLogEventType.Warn, LogContext("AutoConfigCreatePBXLine"), a_sMsg);

				if (a_bThrow)
				{
					throw new ATTSrvException(Services.CreateFormatString(a_sMsg));
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Off the job thread, and unless a_disableQueue is set, this re-dispatches itself through
		/// DoJobVirtualLineInit and waits. On the job thread it picks the PBX line set for the line
		/// type, then falls into the none case, which creates the LCs and finally adds the VLC to
		/// its security group.
		/// </summary>
		public void Job_VirtualLineInit(VirtualLineConnection a_VLC, enumConfigChangeMode a_nConfigChangeMode, ATGuid a_guidPBXLine, string a_sAddressPBXLine, bool a_disableQueue = false)
		{
			if (!a_disableQueue && !JobQueue.Instance.IsJobThread())
			{
				if (!DoJobVirtualLineInit(a_VLC, a_nConfigChangeMode, a_guidPBXLine, a_sAddressPBXLine, true))
				{
					Log.Module.Fail(LogContext("Job_VirtualLineInit"), "virtual line init failed");
					throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.VirtualLineProxy.Job_VirtualLineInit"));
				}
				return;
			}

			ATGuidCollection a_guidPBXLines = null;
			enumVirtualLineType a_VirtualLineType = VirtualLineType;
			switch (a_VirtualLineType)
			{
				// A configured PrimaryLine overrides the caller's line guid. An owner without any
				// line may get one auto-created when global auto-config is on; that creation
				// throws on failure.
				case enumVirtualLineType.FMC:
				case enumVirtualLineType.Static:
					{
						if (!PrimaryLine.IsEmptyGuid)
						{
							a_guidPBXLine = PrimaryLine;
						}

						if (a_VLC.Owner)
						{
							if (a_guidPBXLine.IsEmptyGuid && TelephonyConfigManager.Instance.GeneralSettingsManager.ACSys_GetAutoConfig())
							{
								AutoConfigCreatePBXLine(a_sAddressPBXLine, out a_guidPBXLine, true);
							}
						}
						bool bLineAdded = false;
						if (a_VLC.Owner)
						{
							// An owner of an unconfigured line adopts the resolved line
							// permanently when the line or the global settings allow auto-config:
							// PrimaryLine is set, the auto-config related flags are cleared, the
							// name may be reformatted, and the change is persisted and announced
							// with LineAdd.
							if (PrimaryLine.IsEmptyGuid && !a_guidPBXLine.IsEmptyGuid)
							{
								if ((VirtualLineFlags & ATTVirtualLineFlags.VirtualLine_AutoConfig) != 0 || TelephonyConfigManager.Instance.GeneralSettingsManager.ACSys_GetAutoConfig())
								{
									if (!IsTemporary) ReadNoThrow();
									PrimaryLine = a_guidPBXLine;
									ATTVirtualLineObjectSerial a_caps = this;
									a_caps.RemoveFlags(ATTVirtualLineFlags.VirtualLine_AutoConfig);
									a_caps.RemoveFlags(ATTVirtualLineFlags.VirtualLine_AskOnUnknownCall);
									a_caps.RemoveFlags(ATTVirtualLineFlags.VirtualLine_PublicAutoConfig);
									VirtualLineFlags = a_caps.VirtualLineFlags;
									if (a_caps.AutoConfig)
									{
										TelephonyConfigManager.Instance.VirtualLineManager.FormatName(ref a_caps);
										Name = a_caps.Name;
									}
									if (!IsTemporary) TelephonyConfigManager.Instance.VirtualLineManager.ACSys_ModifyWithoutEvents(ref a_caps, true);
									a_VLC.UpdatePBXLines();

									TelephonyEventBase a_evt = new TelephonyEventOnLineAdd(Guid, PrimaryLine, enumServiceChangeReason.enumServiceChange_Trigger);
									FireEventToAllVLCs(a_evt, true);
									bLineAdded = true;
								}
							}
						}

						// Otherwise the active line is used, so an extra line already inserted at
						// index 0 stays the first LC.
						if (!bLineAdded && !PrimaryLineActive.IsEmptyGuid)
						{
							a_guidPBXLine = PrimaryLineActive;
						}

						// Only lines that are valid in configuration are passed on; an invalid
						// guid leaves a_guidPBXLines null.
						if (TelephonyConfigManager.Instance.PBXLineManager.IsValid(a_guidPBXLine))
						{
							a_guidPBXLines = new ATGuidCollection();
							a_guidPBXLines.Add(a_guidPBXLine);
						}
						goto case enumVirtualLineType.none;
					}
				case enumVirtualLineType.Dynamic:
					{
						// Only a remote owner client can move a dynamic line; other clients use
						// the caller's line guid unchanged.
						if (a_VLC.Owner && a_VLC.Client.IsRemoteClient)
						{
							if (!IsTemporary) ReadNoThrow();

							// Check, if Dynamic Line is configured and valid?
							if (TelephonyConfigManager.Instance.PBXLineManager.IsValid(PrimaryLine))
							{
								// The configured line is kept only if another owner VLC already
								// holds it. If the configured line is not valid, a_guidPBXLine
								// keeps the caller's value and the searches below run only when
								// that is empty.
								a_guidPBXLine = ATGuid.EmptyGuid();
								foreach (VirtualLineConnection otherVlc in AllVLCs)
								{
									if (otherVlc != a_VLC && otherVlc.Owner)
									{
										a_guidPBXLine = PrimaryLine;
										Log.Client.LOG_DEBUGHIGH(ATLogEventType.Debug, LogContext("Job_VirtualLineInit"), "dyn: configured line valid");
										break;
									}
								}

								if (a_guidPBXLine.IsEmptyGuid)
								{
									Log.Client.LOG_WARNING(ATLogEventType.Warn, LogContext("Job_VirtualLineInit"), "dyn: configured line not connected");
								}
							}

							// look for existing line by client computer name
							if (a_guidPBXLine.IsEmptyGuid)
							{
								// The search order is: computer name (for ComputerName and
								// ClientIP modes), then the client's address as call number (for
								// ClientIP and CallNumber modes). The first hit is used and more
								// than one hit is logged as a warning.
								if (OwnerOpenMode == ATTVirtualLineOwnerOpenMode.ComputerName || OwnerOpenMode == ATTVirtualLineOwnerOpenMode.ClientIP)
								{
									ArrayList arrayQuery = TelephonyConfigManager.Instance.PBXLineManager.ACSys_Query(ATTPBXLineQueryParam.ByComputerName, a_VLC.Client.ClientComputerName);
									if (arrayQuery.Count > 0)
									{
										if (arrayQuery.Count > 1)
										{
											Log.Client.LOG_WARNING(ATLogEventType.Warn, LogContext("Job_VirtualLineInit"), "dyn: count>1 lines found for '{0}'", a_VLC.Client.ClientComputerName);
										}
										a_guidPBXLine = ((ATTPBXLineObjectSerial)arrayQuery[0]).Guid;
										Log.Client.LOG_DEBUGHIGH(ATLogEventType.Debug, LogContext("Job_VirtualLineInit"), "dyn: found line '{0}'", ((ATTPBXLineObjectSerial)arrayQuery[0]).Name);
									}
								}
							}

							// look for existing line by the line address given by the client
							if (a_guidPBXLine.IsEmptyGuid)
							{
								if (!String.IsNullOrEmpty(a_sAddressPBXLine))
								{
									if (OwnerOpenMode == ATTVirtualLineOwnerOpenMode.ClientIP || OwnerOpenMode == ATTVirtualLineOwnerOpenMode.CallNumber)
									{
										ArrayList arrayQuery = TelephonyConfigManager.Instance.PBXLineManager.ACSys_Query(ATTPBXLineQueryParam.ByCallNumber, a_sAddressPBXLine);
										if (arrayQuery.Count > 0)
										{
											if (arrayQuery.Count > 1)
											{
												Log.Client.LOG_WARNING(ATLogEventType.Warn, LogContext("Job_VirtualLineInit"), "dyn: count>1 lines found for '{0}'", a_sAddressPBXLine);
											}
											a_guidPBXLine = ((ATTPBXLineObjectSerial)arrayQuery[0]).Guid;
											Log.Client.LOG_DEBUGHIGH(ATLogEventType.Debug, LogContext("Job_VirtualLineInit"), "dyn: found line '{0}'", ((ATTPBXLineObjectSerial)arrayQuery[0]).Name);
										}
									}
								}
							}

							// no Line found
							if (a_guidPBXLine.IsEmptyGuid)
							{
								Log.Client.LOG_INFO(ATLogEventType.Warn, LogContext("Job_VirtualLineInit"), "dyn: line for '{0}' not found", a_VLC.Client.ClientComputerName);
							}

							// found Line ;Update VLine
							if (a_guidPBXLine != PrimaryLine)
							{
								ATGuid a_guidOld = PrimaryLine;
								PrimaryLine = a_guidPBXLine;
								ATTVirtualLineObjectSerial a_caps = this;
								Log.Client.LOG_DEBUGHIGH(ATLogEventType.Debug, LogContext("Job_VirtualLineInit"), "dyn: changing line {0} -> {1}", a_guidOld, a_guidPBXLine);
								if (!IsTemporary) TelephonyConfigManager.Instance.VirtualLineManager.ACSys_ModifyWithoutEvents(ref a_caps, true);
								a_VLC.UpdatePBXLines();

								if (!a_guidOld.IsEmptyGuid)
								{
									// PBX lines on all VLCs are refreshed during removal only when
									// no new line follows, because UpdatePBXLines already ran
									// above for this VLC.
									RemoveLine(a_guidOld, a_guidPBXLine.IsEmptyGuid);
								}

								if (!a_guidPBXLine.IsEmptyGuid)
								{
									AddLine(PrimaryLine, -1);
								}

								TelephonyEventBase a_evt;
								if (a_guidOld.IsEmptyGuid && !a_guidPBXLine.IsEmptyGuid)
								{
									a_evt = new TelephonyEventOnLineAdd(Guid, PrimaryLine, enumServiceChangeReason.enumServiceChange_Trigger);
								}
								else if (!a_guidOld.IsEmptyGuid && a_guidPBXLine.IsEmptyGuid)
								{
									a_evt = new TelephonyEventOnLineRemove(Guid, a_guidOld, enumServiceChangeReason.enumServiceChange_Trigger);
								}
								else
								{
									a_evt = new TelephonyEventOnPBXLineChange(Guid, a_guidOld, PrimaryLine, enumServiceChangeReason.enumServiceChange_Trigger);
								}

								FireEventToAllVLCs(a_evt, true);
							}
						}
						else
						{
							if (a_guidPBXLine.IsEmptyGuid)
							{
								Log.Client.LOG_DEBUGHIGH(LogContext("Job_VirtualLineInit"), "dyn: no line for monitor");
							}
						}

						if (TelephonyConfigManager.Instance.PBXLineManager.IsValid(a_guidPBXLine))
						{
							a_guidPBXLines = new ATGuidCollection();
							a_guidPBXLines.Add(a_guidPBXLine);
						}
						goto case enumVirtualLineType.none;
					}
				// Remote lines always use their configured line when set and otherwise the
				// caller's guid.
				case enumVirtualLineType.Remote:
					{
						if (!PrimaryLine.IsEmptyGuid)
						{
							a_guidPBXLine = PrimaryLine;
						}

						if (TelephonyConfigManager.Instance.PBXLineManager.IsValid(a_guidPBXLine))
						{
							a_guidPBXLines = new ATGuidCollection();
							a_guidPBXLines.Add(a_guidPBXLine);
						}
						goto case enumVirtualLineType.none;
					}
				// An owner may auto-create a line for its address without throwing; the line set
				// is then taken from the VLC's PBXLines rather than a single guid.
				case enumVirtualLineType.System:
					{
						if (a_VLC.Owner)
						{
							if (AutoConfigCreatePBXLine(a_sAddressPBXLine, out a_guidPBXLine, false))
							{
								a_VLC.UpdatePBXLines();

								TelephonyEventBase a_evt = new TelephonyEventOnLineAdd(Guid, a_guidPBXLine, enumServiceChangeReason.enumServiceChange_Trigger);
								FireEventToAllVLCs(a_evt, true);
							}
						}

						a_guidPBXLines = a_VLC.PBXLines;

						goto case enumVirtualLineType.none;
					}
				case enumVirtualLineType.none:
					{
						// An owner of a Dynamic or Remote line with no usable line fails with a
						// JobSilentException; other types continue without lines.
						enumVirtualLineType a_TypesLineRequired = enumVirtualLineType.Dynamic | enumVirtualLineType.Remote;
						if (a_VLC.Owner)
						{
							if (a_guidPBXLines == null || a_guidPBXLines.Count == 0)
							{
								if ((VirtualLineType & a_TypesLineRequired) != 0)
								{
									throw new JobSilentException(new ATTSrvException(ResX.Ids_Ex_VirtualLineDynConfigObj(a_VLC.Client.ClientComputerName)));
								}
							}
						}
						if (a_guidPBXLines != null)
						{
							// Lines are placed at positions 0, 1, 2 in collection order, so the
							// first guid becomes the primary LC. A missing LC aborts the init
							// except for System lines.
							int idx = 0;
							foreach (ATGuid guidLine in a_guidPBXLines)
							{
								LineConnection a_LC = CreateLC(guidLine, idx++);
								if (a_LC == null)
								{
									if (VirtualLineType != enumVirtualLineType.System)
									{
										Log.Client.LOG_WARNING(ATLogEventType.Warn, LogContext("Job_VirtualLineInit"), "line {0} not available", guidLine);
										throw new JobSilentException(new ATTSrvException());
									}
								}
								else
								{
									if (UpdateLineAddressLookupTable)
									{
										m_root.LineAddressLookup.Add(a_LC.Line.LineAddressHash, this, a_LC.Line.Caps, null);
									}
								}
							}
						}
					}
					// Runs after the LCs exist, so the security group can see the lines it will
					// serve.
					m_securityGroupLookup.Job_SecurityGroupAddVLC(a_VLC, a_disableQueue);
					break;

				default:
					// Reached for any type not listed above, for example a combination of flag
					// values.
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// With a_forceJob false the deinit runs inline on any thread; otherwise off-thread calls
		/// only enqueue it and return without waiting or reporting failure to the caller.
		/// </summary>
		public void Job_VirtualLineDeinit(VirtualLineConnection a_VLC, enumServiceChangeReason a_nReason, bool a_forceJob = true)
		{
			if (!JobQueue.Instance.IsJobThread() && a_forceJob)
			{
				if (!DoJobVirtualLineDeinit(a_VLC, a_nReason))
				{
					Log.Module.Fail(LogContext("Job_VirtualLineDeinit"), "virtual line deinit failed");
				}
				return;
			}
			InternalDeinit(a_VLC, a_nReason);
		}

		/// <summary>
		/// Must run on the job thread. Each client is told about the removal from a snapshot of the
		/// VLCs, then the map is cleared. The assertion expects those client calls to have emptied
		/// it already. A lock timeout here is ignored.
		/// </summary>
		public void Job_VirtualLineRemove(enumServiceChangeReason a_nReason)
		{
			if (!JobQueue.Instance.IsJobThread())
			{
				Log.Module.Fail(LogContext("Job_VirtualLineRemove"), "invalid job thread");
				return;
			}

			// remove all vlc
			TelephonyEventBase a_evtVirtualLineRemove = new TelephonyEventOnVirtualLineRemove(Guid, a_nReason);
			foreach (VirtualLineConnection a_VLC in m_listVLCs.ValuesDeepCopy)
			{
				try
				{
					a_VLC.Client.Job_VirtualLineRemove(Guid, a_nReason, a_evtVirtualLineRemove);
				}
				catch (Exception a_e)
				{
					Log.Module.Fail(LogContext("Job_VirtualLineRemove"), a_e);
				}
			}

			// clear vlc hash table
			try
			{
				m_lockListVLC.AcquireWriterLock(10000);
				try
				{
					Log.Module.Assert(m_listVLCs.Count == 0, "CALBEREL.Atlas.Telephony.VirtualLineProxy.Job_VirtualLineRemove", "m_listVLCs should be empty");
					m_listVLCs.Clear();
				}
				finally
				{
					m_lockListVLC.ReleaseWriterLock();
				}
			}
			catch
			{
			}

			// remove all lc
			foreach (LineConnection a_LC in (ArrayList)m_listLCs.Clone())
			{
				try
				{
					a_LC.Line.RemoveLC(this);
				}
				catch (Exception a_e)
				{
					Log.Module.Fail(LogContext("Job_VirtualLineRemove"), a_e);
				}
			}
			m_listLCs.Clear();

			// free thread-safe security group snapshots
			ArrayList arrlGroup = m_securityGroupLookup.GetAuthorisationSnapshots();
			foreach (SecurityGroup g in arrlGroup)
			{
				g.Reset();
			}
		}

		/// <summary>
		/// Must run on the job thread. Returns which aspects changed and whether client VLCs need
		/// an update; returns with no change when the virtual line is no longer valid in
		/// configuration. A name change alone sets only the Name bit and does not request a VLC
		/// update.
		/// </summary>
		public void Job_VirtualLineUpdate(out bool a_bDoJobClientVLCUpdate, out enumVirtualLineChange a_vlc)
		{
			if (!JobQueue.Instance.IsJobThread())
			{
				Log.Module.Fail(LogContext("Job_VirtualLineUpdate"), "invalid job thread");
				throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.VirtualLineProxy.Job_VirtualLineUpdate"));
			}

			a_bDoJobClientVLCUpdate = false;
			a_vlc = enumVirtualLineChange.VirtualLineChange_None;

			if (!TelephonyConfigManager.Instance.VirtualLineManager.ACSys_IsValid(ObjectGuid))
			{
				return;
			}

			ATTVirtualLineObjectSerial a_caps = this;
			// Each comparison below sets a change bit when a_caps differs from the fields as they
			// stand after ReadNoThrow.
			if (!IsTemporary) ReadNoThrow();

			if (a_caps.VirtualLineType != VirtualLineType)
			{
				a_bDoJobClientVLCUpdate = true;
				a_vlc |= enumVirtualLineChange.VirtualLineChange_Type;
			}

			if (a_caps.Name != Name)
			{
				a_vlc |= enumVirtualLineChange.VirtualLineChange_Name;
				// Cleared so GetName(true) rebuilds the TSP name from the new name.
				m_tspName = null;
			}

			if (ParentGuid != a_caps.ParentGuid)
			{
				a_bDoJobClientVLCUpdate = true;
				a_vlc |= enumVirtualLineChange.VirtualLineChange_Parent;
			}

			// True when exactly one side is a public line.
			if (((a_caps.PublicLine) && (!PublicLine)) ||
				((!a_caps.PublicLine) && (PublicLine)))
			{
				a_bDoJobClientVLCUpdate = true;
				a_vlc |= enumVirtualLineChange.VirtualLineChange_Public;
			}

			if (a_caps.ChildIndex != ChildIndex)
			{
				a_bDoJobClientVLCUpdate = true;
				a_vlc |= enumVirtualLineChange.VirtualLineChange_ChildIndex;
			}

			// Only line-bearing types react to a primary line change: the old line is removed, the
			// new one appended, and one of LineAdd, LineRemove or PBXLineChange is fired depending
			// on which side is empty.
			if (((VirtualLineType & (enumVirtualLineType.Static | enumVirtualLineType.Dynamic | enumVirtualLineType.Remote)) != 0) &&
				(a_caps.PrimaryLine != PrimaryLine))
			{
				if (!a_caps.PrimaryLine.IsEmptyGuid)
				{
					RemoveLine(a_caps.PrimaryLine, true);
				}

				if (!PrimaryLine.IsEmptyGuid)
				{
					AddLine(PrimaryLine, -1);
				}

				TelephonyEventBase a_evt;
				if (a_caps.PrimaryLine.IsEmptyGuid)
				{
					a_evt = new TelephonyEventOnLineAdd(Guid, PrimaryLine, enumServiceChangeReason.enumServiceChange_Trigger);
				}
				else if (PrimaryLine.IsEmptyGuid)
				{
					a_evt = new TelephonyEventOnLineRemove(Guid, a_caps.PrimaryLine, enumServiceChangeReason.enumServiceChange_Trigger);
				}
				else
				{
					a_evt = new TelephonyEventOnPBXLineChange(Guid, a_caps.PrimaryLine, PrimaryLine, enumServiceChangeReason.enumServiceChange_Trigger);
				}
				FireEventToAllVLCs(a_evt, true);
			}
		}

		/// <summary>
		/// Off the job thread this enqueues itself and throws if the job cannot be queued. On the
		/// job thread an LC no longer in the list is ignored. When Open returns false, the client's
		/// security group pushes the line state to that VLC directly; a missing group is only
		/// logged.
		/// </summary>
		public void Job_ClientLineOpen(VirtualLineConnection a_VLC, LineConnection a_LC, string a_sAsyncData)
		{
			if (!JobQueue.Instance.IsJobThread())
			{
				if (!DoJobClientLineOpen(a_VLC, a_LC, a_sAsyncData))
				{
					Log.Module.Fail(LogContext("Job_ClientLineOpen"), "client line open failed");
					throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.VirtualLineProxy.Job_ClientLineOpen"));
				}
				return;
			}

			if (!m_listLCs.Contains(a_LC))
			{
				return;
			}

			if (!a_LC.Open(false, true))
			{
				SecurityGroup a_SecurityGroup = m_securityGroupLookup.Lookup(a_VLC);
				if (a_SecurityGroup == null)
				{
					Log.Security.LOG_DEBUG(LogContext("Job_ClientLineOpen"), "{0}: SecurityGroup for VLC not found", GuidStr);
					return;
				}
				a_SecurityGroup.UpdateVLC(a_VLC, a_LC, true);
			}
		}

		/// <summary>
		/// Throws when the LC was removed or is not open; otherwise the client's security group
		/// re-sends the line state and the update counter is incremented.
		/// </summary>
		public void Job_ClientLineUpdate(VirtualLineConnection a_VLC, LineConnection a_LC, string a_sAsyncData)
		{
			if (!JobQueue.Instance.IsJobThread())
			{
				if (!DoJobClientLineUpdate(a_VLC, a_LC, a_sAsyncData))
				{
					Log.Module.Fail(LogContext("Job_ClientLineUpdate"), "client line update failed");
					throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.VirtualLineProxy.Job_ClientLineUpdate"));
				}
				return;
			}

			if (!m_listLCs.Contains(a_LC) || !a_LC.IsOpen)
			{
				throw new ATTSrvException();
			}

			SecurityGroup a_SecurityGroup = m_securityGroupLookup.Lookup(a_VLC);
			if (a_SecurityGroup == null)
			{
				Log.Security.LOG_DEBUG(LogContext("Job_ClientLineUpdate"), "{0}: SecurityGroup for VLC not found", GuidStr);
				return;
			}
			a_SecurityGroup.UpdateVLC(a_VLC, a_LC, true);
			PerformanceCounterServices.Instance.IncClientLineUpdates();
		}

		/// <summary>
		/// The LC is closed only when no VLC still has the line open; on lock timeout it stays
		/// open.
		/// </summary>
		public void Job_ClientLineClose(ATGuid a_guidLine, enumServiceChangeReason a_nReason)
		{
			if (!JobQueue.Instance.IsJobThread())
			{
				if (!DoJobClientLineClose(a_guidLine, a_nReason))
				{
					Log.Module.Fail(LogContext("Job_ClientLineClose"), "client line close failed");
					throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.VirtualLineProxy.Job_ClientLineClose"));
				}
				return;
			}

			try
			{
				m_lockListVLC.AcquireReaderLock(10000);
				try
				{
					foreach (VirtualLineConnection a_VLC in m_listVLCs)
					{
						if (a_VLC.IsOpenLC(a_guidLine))
						{
							return;
						}
					}
				}
				finally
				{
					m_lockListVLC.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
				Log.Module.LOG_DEBUGHIGH(LogContext("Job_ClientLineClose"), "ReaderWriterLock failed");
				return;
			}

			LineConnection a_LC = FindLC(a_guidLine);
			Log.Module.Assert(a_LC != null, LogContext("Job_ClientLineClose"));
			if (a_LC != null)
			{
				a_LC.Close(a_nReason);
			}
		}

		/// <summary>
		/// Must run on the job thread. Static and Remote lines treat an empty guid as the active
		/// primary line. Throws when configuration has no such line; otherwise creates or moves the
		/// LC to a_idx and registers its address when lookups are enabled.
		/// </summary>
		internal LineConnection AddLine(ATGuid a_guidPBXLine, int a_idx)
		{
			if (!JobQueue.Instance.IsJobThread())
			{
				Log.Module.Fail(LogContext("AddLine"), "invalid job thread");
				throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.VirtualLineProxy.AddLine"));
			}

			ArrayList a_listLines = null;
			enumVirtualLineType a_VirtualLineType = VirtualLineType;
			switch (a_VirtualLineType)
			{
				case enumVirtualLineType.Static:
				case enumVirtualLineType.Remote:
					if (a_guidPBXLine.IsEmptyGuid)
					{
						a_guidPBXLine = PrimaryLineActive;
					}
					a_listLines = TelephonyConfigManager.Instance.PBXLineManager.Query(ATTPBXLineQueryParam.ByLineGuid, a_guidPBXLine.ToString());
					break;

				case enumVirtualLineType.Dynamic:
				case enumVirtualLineType.System:
					a_listLines = TelephonyConfigManager.Instance.PBXLineManager.Query(ATTPBXLineQueryParam.ByLineGuid, a_guidPBXLine.ToString());
					break;

				default:
					throw new NotSupportedException();
			}

			if (a_listLines == null || a_listLines.Count == 0)
			{
				throw new ATTSrvException();
			}

			LineConnection a_LC = CreateLC(((ATTPBXLineObjectSerial)a_listLines[0]).Guid, a_idx);
			if (a_LC != null)
			{
				if (UpdateLineAddressLookupTable)
				{
					m_root.LineAddressLookup.Add(a_LC.Line.LineAddressHash, this, a_LC.Line.Caps, null);
				}
			}
			return a_LC;
		}

		/// <summary>
		/// Must run on the job thread. Every VLC drops the client line first and optionally
		/// refreshes its PBX lines; then the address is unregistered, the LC closed and removed.
		/// Returns the LC's former index, or -1 when there was none or the lock timed out. The
		/// license for this line is freed in every case.
		/// </summary>
		internal int RemoveLine(ATGuid a_guidLine, bool a_bUpdatePBXLines)
		{
			if (!JobQueue.Instance.IsJobThread())
			{
				Log.Module.Fail(LogContext("RemoveLine"), "invalid job thread");
				throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.VirtualLineProxy.RemoveLine"));
			}

			int nIdx = -1;
			try
			{
				m_lockListVLC.AcquireReaderLock(10000);
				try
				{
					foreach (VirtualLineConnection a_VLC in m_listVLCs)
					{
						a_VLC.ClientLineRemove(a_guidLine);
						if (a_bUpdatePBXLines)
						{
							a_VLC.UpdatePBXLines();
						}
					}

					LineConnection a_LC = FindLC(a_guidLine);
					if (a_LC != null)
					{
						if (UpdateLineAddressLookupTable)
						{
							m_root.LineAddressLookup.Remove(a_LC.Line.LineAddressHash, Guid, a_LC.Line.Guid);
						}
						a_LC.Close(enumServiceChangeReason.enumServiceChange_None);
						nIdx = RemoveLC(a_guidLine);
					}
					else
					{
						if (UpdateLineAddressLookupTable)
						{
							// Without an LC there is no address hash, so the entry is removed by
							// virtual line guid with a null hash and an empty line guid.
							m_root.LineAddressLookup.Remove(null, Guid, ATGuid.EmptyGuid());
						}
					}
				}
				finally
				{
					m_lockListVLC.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
				Log.Module.LOG_DEBUGHIGH(LogContext("RemoveLine"), "ReaderWriterLock failed");
			}

			LicenseManager.Instance.FreeLicense(this.Guid, null, false);
			return nIdx;
		}

		/// <summary>
		/// Maps the lookup's virtual line guids to proxies from the root map, skipping guids with
		/// no proxy. An exception is logged and whatever was collected so far is returned.
		/// </summary>
		protected override ArrayList FindVirtualLines(string a_hashLineAddress)
		{
			ArrayList arrayResult = new ArrayList();

			try
			{
				foreach (ATGuid guidVL in m_root.LineAddressLookup.FindVirtualLines(a_hashLineAddress))
				{
					IntVirtualLineObject a_VirtualLine = (VirtualLineProxy)m_root.VirtualLineProxys[guidVL];
					if (a_VirtualLine != null)
					{
						arrayResult.Add(a_VirtualLine);
					}
				}
			}
			catch(Exception a_e)
			{
				Log.Module.Fail(LogContext("FindVirtualLines"), a_e);
			}

			return arrayResult;
		}

		///<summary>
		/// find all VirtualLines for a given CallNumber
		///</summary>
		protected override ArrayList FindVirtualLines(ATTCallNumber a_number, bool a_retryWithInternalCnoHashCollection = false)
		{
			// A null or empty number returns an empty list. The server-internal hash is tried only
			// when the plain hash found nothing and the retry flag is set.
			if (a_number == null || (a_number.IsEmpty))
			{
				return new ArrayList();
			}

			var arrayResult = FindVirtualLines(a_number.GetCnoHash());

			if ((arrayResult.Count == 0) & a_retryWithInternalCnoHashCollection)
			{
				try
				{
					var fullCno = TelephonyConfigManager.Instance.DialParamManager.GetServerInternalCnoHash(a_number);

					foreach (ATGuid guidVL in m_root.LineAddressLookup.FindVirtualLines(fullCno))
					{
						IntVirtualLineObject a_VirtualLine = (VirtualLineProxy)m_root.VirtualLineProxys[guidVL];
						if (a_VirtualLine != null)
						{
							arrayResult.Add(a_VirtualLine);
						}
					}
				}
				catch (Exception a_e)
				{
					Log.Module.Fail(LogContext("FindVirtualLines"), a_e);
				}
			}

			return arrayResult;
		}
		#endregion

		#region FireOnEvent Methods

		/// <summary>
		/// Sent only to the given client; an unknown client or a failing delivery is silently
		/// ignored. The two methods below follow the same pattern.
		/// </summary>
		public void FireOnLineError(ATGuid a_guidClient, ATGuid a_guidLine, enumTelErrors a_nError, string a_sText, string a_sAsyncData)
		{
			TelephonyEventBase a_evt = new TelephonyEventOnLineError(Guid, a_guidLine, a_nError, a_sText, a_sAsyncData);
			VirtualLineConnection a_VLC = FindVLC(a_guidClient);
			if (a_VLC == null)
			{
				return;
			}
			try
			{
				a_VLC.Client.FireOnTelephonyEvent(a_evt);
			}
			catch
			{
			}
		}

		public void FireOnLineErrorNoKeys(ATGuid a_guidClient, ATGuid a_guidLine, enumTelErrors a_nError, string a_sText, string a_sKey, string a_sConfKey, string a_sAsyncData)
		{
			TelephonyEventBase a_evt = new TelephonyEventOnLineErrorNoKeys(Guid, a_guidLine, a_nError, a_sText, a_sKey, a_sConfKey, a_sAsyncData);
			VirtualLineConnection a_VLC = FindVLC(a_guidClient);
			if (a_VLC == null)
			{
				return;
			}
			try
			{
				a_VLC.Client.FireOnTelephonyEvent(a_evt);
			}
			catch
			{
			}
		}

		public void FireOnSuccess(ATGuid a_guidClient, ATGuid a_guidLine, string a_sKey, string a_sConfKey, string a_sAsyncData)
		{
			TelephonyEventBase a_evt = new TelephonyEventOnSuccess(Guid, a_guidLine, a_sKey, a_sConfKey, a_sAsyncData);
			VirtualLineConnection a_VLC = FindVLC(a_guidClient);
			if (a_VLC == null)
			{
				return;
			}
			try
			{
				a_VLC.Client.FireOnTelephonyEvent(a_evt);
			}
			catch
			{
			}
		}

		public void FireOnLineClose(ATGuid a_guidLine, enumTelErrors a_nError, string a_sText, enumServiceChangeReason a_nReason, LineCloseReason a_nCloseReason)
		{
			// Closes with reason Remove produce no event here.
			if (a_nCloseReason == LineCloseReason.Remove)
			{
				return;
			}
			TelephonyEventBase a_evt = new TelephonyEventOnLineClose(Guid, a_guidLine, a_nError, a_sText, a_nReason);
			FireEventToAllVLCs(a_evt, true);
		}

		public void FireOnPBXLineChange(ATGuid a_guidLine, enumServiceChangeReason a_nReason)
		{
			// The new line guid is empty, so clients receive a change from a_guidLine to no line.
			TelephonyEventBase a_evt = new TelephonyEventOnPBXLineChange(Guid, a_guidLine, ATGuid.EmptyGuid(), a_nReason);
			FireEventToAllVLCs(a_evt, true);
		}

		public void FireOnLineError(ATGuid a_guidLine, enumTelErrors a_nError, string a_sText)
		{
			TelephonyEventBase a_evt = new TelephonyEventOnLineError(Guid, a_guidLine, a_nError, a_sText, "");
			FireEventToAllVLCs(a_evt, true);
		}

		/// <summary>
		/// Nothing is sent for VirtualLineChange_None. The event also reaches VLCs that are not yet
		/// initialized.
		/// </summary>
		public void FireOnVirtualLineChange(enumVirtualLineChange a_nVirtualLineChange)
		{
			if (a_nVirtualLineChange == enumVirtualLineChange.VirtualLineChange_None)
			{
				return;
			}
			TelephonyEventBase a_evt = new TelephonyEventOnVirtualLineChange(Guid, a_nVirtualLineChange);
			FireEventToAllVLCs(a_evt, false);
		}

		/// <summary>
		/// Sends one event listing the old and new main line guids with flags None and
		/// UserMainLine. The old line's clients get it first and their guids are collected in
		/// exceptVLCRemote; the new line's clients then get it only if not in that set, so a client
		/// attached to both lines receives it once.
		/// </summary>
		public static void FireOnMainLineChange(TelephonyModuleInfo a_root, ATGuid a_guidNewMainLine, ATGuid a_guidOldMainLine)
		{
			ATGuid[] guids = { a_guidOldMainLine, a_guidNewMainLine };
			enumVirtualLineChange[] vlc = { enumVirtualLineChange.VirtualLineChange_Order, enumVirtualLineChange.VirtualLineChange_Order };
			enumVirtualLineFlags[] flags = { enumVirtualLineFlags.VirtualLine_None, enumVirtualLineFlags.VirtualLine_UserMainLine };
			TelephonyEventBase a_evt = new TelephonyEventOnVirtualLineChangeEx(1, guids, vlc, flags, null);
			ATGuidCollection exceptVLCRemote = new ATGuidCollection();

			VirtualLineProxy a_VirtualLineProxy = (VirtualLineProxy)a_root.VirtualLineProxys[a_guidOldMainLine];
			if (a_VirtualLineProxy != null)
			{
				a_VirtualLineProxy.FireEventToAllVLCs(a_evt, true, null, false, exceptVLCRemote);
			}

			a_VirtualLineProxy = (VirtualLineProxy)a_root.VirtualLineProxys[a_guidNewMainLine];
			if (a_VirtualLineProxy != null)
			{
				a_VirtualLineProxy.FireEventToAllVLCs(a_evt, true, exceptVLCRemote, false, null);
			}
		}

		/// <summary>
		/// Must run on the job thread. Clones of the active snapshots are taken under the LC lock
		/// and fired outside it, restricted to the changed groups and sent as full snapshots rather
		/// than updates.
		/// </summary>
		public void Job_SecurityGroupChanged(ArrayList a_changedGrp)
		{
			if (!JobQueue.Instance.IsJobThread())
			{
				Log.Module.Fail(LogContext("Job_SecurityGroupChanged"), "invalid job thread");
				return;
			}

			ArrayList arrayActiveSnapShots = new ArrayList();
			lock (m_listLCs.SyncRoot)
			{
				foreach (LineConnection a_LC in m_listLCs)
				{
					PhoneSnapShotEvent a_PhoneSnapShotEvent = a_LC.GetActiveSnapShot(false);

                    if (a_PhoneSnapShotEvent != null)
                    {
                        a_PhoneSnapShotEvent = a_PhoneSnapShotEvent.Clone(false);
                        arrayActiveSnapShots.Add(a_PhoneSnapShotEvent);
                    }
				}
			}
			foreach (PhoneSnapShotEvent a_SnapShot in arrayActiveSnapShots)
			{
				FireOnPhoneSnapShot(a_SnapShot, false, a_changedGrp);
			}
		}

		/// <summary>
		/// Drops a snapshot with no conference change, or an update whose change is exactly Empty
		/// with HasCalls. Otherwise it groups the qualifying VLCs by security group under the
		/// reader lock, then, after releasing it, lets each group deliver the snapshot or, without
		/// the monitor right, closes the line for its VLCs.
		/// </summary>
		public void FireOnPhoneSnapShot(PhoneSnapShotEvent a_newSnapShot, bool a_bUpdate, ArrayList a_grpFilter)
		{
			ATGuid parentGuid = ParentUser ? ParentGuid : ATGuid.Empty;

			ConferenceChange conferenceChange = a_newSnapShot.GetConferenceChange(parentGuid, ParentUser);

			if (conferenceChange == ConferenceChange.Empty ||
				(a_bUpdate && conferenceChange == (ConferenceChange.Empty | ConferenceChange.HasCalls)))
			{
				return;
			}

			a_newSnapShot.GuidVirtualLine = Guid;
			a_newSnapShot.ConferenceParentChange = Tuple.Create(parentGuid, conferenceChange);

			// Find SecurityGroups
			Lazy<Dictionary<SecurityGroup, List<VirtualLineConnection>>> a_recentSecGroups = new Lazy<Dictionary<SecurityGroup, List<VirtualLineConnection>>>();

			try
			{
				m_lockListVLC.AcquireReaderLock(10000);
				try
				{
					foreach (VirtualLineConnection a_VLC in m_listVLCs)
					{
						try
						{
							if (!a_VLC.IsInitialized)
							{
								if (m_debugTrace || a_newSnapShot.DebugTrace) Log.Client.LOG_DEBUGHIGH(LogContext("FireOnPhoneSnapShot"), "VLC not initialized: {0}, {1}", a_VLC.DebugObjectName, a_newSnapShot.TraceInfo());
								continue;
							}

							if (!a_VLC.IsOpenLC(a_newSnapShot.Line.Guid))
							{
								if (m_debugTrace || a_newSnapShot.DebugTrace) Log.Client.LOG_DEBUGHIGH(LogContext("FireOnPhoneSnapShot"), "VLC has line not open: {0}, {1}", a_VLC.DebugObjectName, a_newSnapShot.TraceInfo());
								continue;
							}

							SecurityGroup a_SecurityGroup = m_securityGroupLookup.Lookup(a_VLC);
							// The filter is checked before the null test, so with a filter a VLC
							// without a group counts as filtered out.
							if (a_grpFilter != null && !a_grpFilter.Contains(a_SecurityGroup))
							{
								if (m_debugTrace || a_newSnapShot.DebugTrace) Log.Client.LOG_DEBUGHIGH(LogContext("FireOnPhoneSnapShot"), "canceled by SecurityGroup filter: {0}", a_newSnapShot.TraceInfo());
								continue;
							}

							if (a_SecurityGroup == null)
							{
								String a_sDebug = "";
								try
								{
									if (a_VLC.Client.IsRemoteClient)
									{
										a_sDebug += String.Format("user-0={0}", a_VLC.Client.ClientIdentity.UserGuid);
									}
									else
									{
										a_sDebug += "user=system";
									}
									if (ConfigServices.DebugMode > 0)
									{
										a_sDebug += Environment.NewLine + m_securityGroupLookup.DebugObjectInfo;
									}
									if (a_sDebug.Length > 0)
									{
										a_sDebug = a_sDebug.Insert(0, Environment.NewLine);
									}
								}
								catch
								{
								}
								a_sDebug = a_sDebug.Insert(0, a_VLC.DebugObjectName);

								Log.Security.LOG_INFO(ATLogEventType.Warn, LogContext("FireOnPhoneSnapShot"), "SecurityGroup for VLC not found: {0}", a_sDebug);
								continue;
							}

							// Collects the VLCs per group so each group handles the snapshot once
							// for all of its VLCs.
							List<VirtualLineConnection> listVLCs;
							if (!a_recentSecGroups.Value.TryGetValue(a_SecurityGroup, out listVLCs))
							{
								a_recentSecGroups.Value.Add(a_SecurityGroup, new List<VirtualLineConnection> { a_VLC });
							}
							else
							{
								listVLCs.Add(a_VLC);
							}
						}
						catch
						{
						}
					}
				}
				finally
				{
					m_lockListVLC.ReleaseReaderLock();
				}

				// Authorisation check
				if (a_recentSecGroups.IsValueCreated)
				{
					foreach (KeyValuePair<SecurityGroup, List<VirtualLineConnection>> kv in a_recentSecGroups.Value)
					{
						try
						{
							// Without the monitor right the affected clients get an unauthorized
							// LineClose, and a VLC update job is queued per client so their rights
							// are re-evaluated.
							if (!kv.Key.CheckAuthorisation("VirtualLine.Monitor"))
							{
								if (m_debugTrace) Log.Client.LOG_DEBUGHIGH(LogContext("FireOnPhoneSnapShot"), "autorisation for RightNameMonitor failed->VLCUpdate");

								TelephonyEventBase a_evt = new TelephonyEventOnLineClose(Guid, a_newSnapShot.Line.Guid, enumTelErrors.enumTelErrors_unauthorized, ResX.Ids_Ex_sec_LineClosed, enumServiceChangeReason.enumServiceChange_Security);
								FireEventToListVLCs(kv.Value, a_evt, true);

								foreach (VirtualLineConnection a_VLC in kv.Value)
								{
									Job a_job = new Job_ClientVLCUpdate(Guid, enumVirtualLineChange.VirtualLineChange_Authorisation, enumServiceChangeReason.enumServiceChange_Security);
									a_job.Data = a_VLC.Client;
									JobQueue.Instance.AddJob(a_job);
								}
							}
							else
							{
								kv.Key.FireOnPhoneSnapShot(kv.Value, a_newSnapShot, a_bUpdate);
							}
						}
						catch (Exception a_e)
						{
							Log.Module.LOG_ERROR(LogContext("FireOnPhoneSnapShot"), a_e);
						}
					}
				}

				// Stream data is reset only after all groups have used the snapshot. This step is
				// skipped when a lock times out.
				a_newSnapShot.ResetStreamData();
				if (a_recentSecGroups.IsValueCreated)
				{
					foreach (SecurityGroup sg in a_recentSecGroups.Value.Keys)
					{
						try
						{
							sg.ResetStreamData();
						}
						catch
						{
						}
					}
				}
			}
			catch (ApplicationException)
			{
				Log.Module.LOG_DEBUGHIGH(LogContext("FireOnPhoneSnapShot"), "ReaderWriterLock failed");
			}
		}

		/// <summary>
		/// These softphone and FMC notifications go to every VLC from a copy, without the
		/// IsInitialized filter and without a per-client catch.
		/// </summary>
		public void FireOnSoftphoneData(ATGuid a_guidLine, Int64 a_eventId, ATTSoftphoneData a_data)
		{
			foreach (VirtualLineConnection vlc in AllVLCs)
			{
				vlc.Client.FireOnSoftphoneData(Guid, a_guidLine, a_eventId, a_data);
			}
		}

		public void FireOnFmcDeviceChanged(ATTFmcDeviceSelection a_activeDevice)
		{
			foreach (VirtualLineConnection vlc in AllVLCs)
			{
				vlc.Client.FireOnFmcDeviceChanged(Guid, a_activeDevice);
			}
		}
		public void FireOnFmcDeviceListChanged()
		{
			foreach (VirtualLineConnection vlc in AllVLCs)
			{
				vlc.Client.FireOnFmcDeviceListChanged(Guid);
			}
		}
		public void FireOnFmcSipSoftphoneDataChanged(ATTFmcSipSoftphoneData a_data)
		{
			foreach (VirtualLineConnection vlc in AllVLCs)
			{
				vlc.Client.FireOnFmcSipSoftphoneDataChanged(Guid, a_data);
			}
		}

		/// <summary>
		/// With a_bInitialized true only initialized VLCs receive the event; a failing client is
		/// skipped so the rest still get it.
		/// </summary>
		private void FireEventToAllVLCs(TelephonyEventBase a_evt, bool a_bInitialized)
		{
			try
			{
				m_lockListVLC.AcquireReaderLock(10000);
				try
				{
					foreach (VirtualLineConnection a_VLC in m_listVLCs)
					{
						try
						{
							if (!a_bInitialized || a_VLC.IsInitialized)
							{
								a_VLC.Client.FireOnTelephonyEvent(a_evt);
							}
						}
						catch
						{
						}
					}
				}
				finally
				{
					m_lockListVLC.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
				Log.Module.LOG_DEBUGHIGH(LogContext("FireEventToAllVLCs"), "ReaderWriterLock failed");
			}
		}

		/// <summary>
		/// a_filterAction true sends only to clients in a_filterClients, false only to clients not
		/// in it. With a null filter, true sends to nobody and false sends to everyone. Guids of
		/// clients that received the event are added to a_firedClients.
		/// </summary>
		private void FireEventToAllVLCs(TelephonyEventBase a_evt, bool a_bInitialized, ATGuidCollection a_filterClients, bool a_filterAction, ATGuidCollection a_firedClients)
		{
			try
			{
				m_lockListVLC.AcquireReaderLock(10000);
				try
				{
					foreach (VirtualLineConnection a_VLC in m_listVLCs)
					{
						try
						{
							if (!a_bInitialized || a_VLC.IsInitialized)
							{
								bool isInFilter = false;

								if (a_filterClients != null)
								{
									isInFilter = a_filterClients.Contains(a_VLC.Client.Guid);
								}

								if ((isInFilter & a_filterAction) || (!isInFilter && !a_filterAction))
								{
									a_VLC.Client.FireOnTelephonyEvent(a_evt);

									if (a_firedClients != null)
									{
										a_firedClients.Add(a_VLC.Client.Guid);
									}
								}
							}
						}
						catch
						{
						}
					}
				}
				finally
				{
					m_lockListVLC.ReleaseReaderLock();
				}
			}
			catch (ApplicationException)
			{
				Log.Module.LOG_DEBUGHIGH(LogContext("FireEventToAllVLCs"), "ReaderWriterLock failed");
			}
		}

		/// <summary>
		/// Works on the caller's list without taking m_lockListVLC, with the same initialized check
		/// and per-client catch as FireEventToAllVLCs.
		/// </summary>
		private void FireEventToListVLCs(IReadOnlyList<VirtualLineConnection> a_listVLCs, TelephonyEventBase a_evt, bool a_bInitialized)
		{
			foreach (VirtualLineConnection a_VLC in a_listVLCs)
			{
				try
				{
					if (!a_bInitialized || a_VLC.IsInitialized)
					{
						a_VLC.Client.FireOnTelephonyEvent(a_evt);
					}
				}
				catch
				{
				}
			}
		}

		#endregion

		#region Admin Methods

		/// <summary>
		/// For user lines, the user guid and name are filled only if the caller passed an empty
		/// guid; for other lines they are cleared. The details text describes the line kind and
		/// adds usage counts of initialized VLCs with an identity, split by their Parent flag.
		/// </summary>
		public ATTAdminObjectState GetObjectState(bool a_details, string a_newline, string a_tab, ref ATGuid a_userGuid, ref string a_userName)
		{
			if (ParentUser)
			{
				if (a_userGuid.IsEmptyGuid)
				{
					ATUserSerial a_user = ConfigServices.GetUser(ParentGuid);
					if (a_user != null)
					{
						a_userGuid = a_user.ObjectGuid;
						a_userName = Services.GetUserDisplayName(a_user.ObjectGuid, "");
					}
				}
			}
			else
			{
				a_userGuid = ATGuid.EmptyGuid();
				a_userName = "";
			}

			String a_sDetails = null;
			if (a_details)
			{
				String a_sType = "";
				// Only Static and Dynamic get a type label; other types leave it empty in the main
				// and more texts.
				switch (VirtualLineType)
				{
					case enumVirtualLineType.Static:
						a_sType = ResX.Ids_State_VirtualLineTypeStatic; break;
					case enumVirtualLineType.Dynamic:
						a_sType = ResX.Ids_State_VirtualLineTypeDynamic; break;
				}
				if (ParentUser)
				{
					if (VirtualLineType == enumVirtualLineType.Remote)
					{
						a_sDetails = ResX.Ids_State_VirtualLineRemote(Name);
					}
					else if (ChildIndex == 0)
					{
						a_sDetails = ResX.Ids_State_VirtualLineMain(Name, a_sType);
					}
					else
					{
						a_sDetails = ResX.Ids_State_VirtualLineMore(Name, a_sType);
					}
				}
				else
				{
					a_sDetails = ResX.Ids_State_VirtualLineRemote(Name);
				}

				int a_nUsageParent = 0;
				int a_nUsageQuery = 0;
				foreach (VirtualLineConnection a_VLC in AllVLCs)
				{
					if (a_VLC.IsInitialized && a_VLC.Client.ClientIdentity != null)
					{
						if (a_VLC.Parent)
						{
							++a_nUsageParent;
						}
						else
						{
							++a_nUsageQuery;
						}
					}
				}

				a_sDetails += a_newline;
				a_sDetails += ResX.Ids_State_VirtualLineUsage(a_nUsageParent, a_nUsageQuery);
			}
			return new ATTAdminObjectState(Name, Guid, ATTAdminObject.VirtualLine, (int)VirtualLineType, null, a_sDetails);
		}
		#endregion

		/// <summary>
		/// Returns false if reading the snapshots throws.
		/// </summary>
		internal bool HasSecurityGroup(SecurityGroup a_secGrp)
		{
			try
			{
				return m_securityGroupLookup.GetAuthorisationSnapshots().Contains(a_secGrp);
			}
			catch
			{ }
			return false;
		}

		/// <summary>
		/// Re-reads the configuration by ObjectGuid; any failure is ignored, so the fields keep
		/// their previous values.
		/// </summary>
		private void ReadNoThrow()
		{
			try
			{
				Read(ObjectGuid);
			}
			catch
			{
			}
		}

		protected override bool IsSystemLineEnabled()
		{
			if (m_bSystemLineEnabled)
				return true;

			return base.IsSystemLineEnabled();
		}

        /// <summary>
        /// Off the job thread this enqueues itself and throws only if queueing fails. AddPbxLine
        /// does nothing if any LC is already on a FREESWITCH PBX. Otherwise it looks up the line
        /// with the active line's address on the default FreeSwitch PBX, inserts it at index 0 so
        /// it becomes the active line, and announces the change.
        /// </summary>
        public void Job_DialCommand(ATTDialCommand a_cmd, string a_arg1)
        {
            if (!JobQueue.Instance.IsJobThread())
            {
                if (!DoJobDialCommand(a_cmd, a_arg1))
                {
                    throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.VirtualLineProxy.Job_DialCommand"));
                }
                return;
            }

            if (a_cmd == ATTDialCommand.AddPbxLine)
            {
                foreach (LineConnection line in AllLCs(false))
                {
                    if (TelephonyConfigManager.Instance.PBXLineManager.GetPBXType(line.Line.Guid) == ATTPBXType.FREESWITCH)
                        return;
                }

                ATGuid pbxGuid = TelephonyConfigManager.Instance.PBXManager.ACSys_GetDefaultFreeSwitch();
                if (!pbxGuid.IsEmptyGuid)
                {
                    var primaryPbxLineSerial = TelephonyConfigManager.Instance.PBXLineManager.ACSys_Get(PrimaryLineActive);
                    var queryResult = TelephonyConfigManager.Instance.PBXLineManager.ACSys_QueryPBX(pbxGuid, ATTPBXLineQueryParam.ByLineAddress, primaryPbxLineSerial.LineAddress);
                    if (queryResult.Count > 0)
                    {
                        LineConnection LC = AddLine(((ATTPBXLineObjectSerial)queryResult[0]).Guid, 0);
                        if (LC != null)
                        {
                            TelephonyEventBase a_evt = new TelephonyEventOnPBXLineChange(Guid, PrimaryLine, LC.Line.Guid, enumServiceChangeReason.enumServiceChange_Trigger);
                            FireEventToAllVLCs(a_evt, true);
                        }
                    }
                }
                return;
            }

            // Removes the first FREESWITCH LC. The change back to PrimaryLine is announced only
            // when that LC was at index 0; a removal elsewhere, or -1 on lock timeout, returns
            // without an event.
            if (a_cmd == ATTDialCommand.RemovePbxLine)
            {
                foreach (LineConnection line in AllLCs(false))
                {
                    if (TelephonyConfigManager.Instance.PBXLineManager.GetPBXType(line.Line.Guid) == ATTPBXType.FREESWITCH)
                    {
                        int idx = RemoveLine(line.Line.Guid, true);
                        if (idx != 0)
                            return;

                        TelephonyEventBase a_evt = new TelephonyEventOnPBXLineChange(Guid, line.Line.Guid, PrimaryLine, enumServiceChangeReason.enumServiceChange_Trigger);
                        FireEventToAllVLCs(a_evt, true);
                        return;
                    }
                }
            }
        }

        #region IDebugObject Members

        public long DebugObjectID
		{
			get { return m_debugObjectID; }
		}

		public string DebugObjectSource
		{
			get { return "VirtualLineProxy"; }
		}

		public string DebugObjectName
		{
			get { return m_debugObjectName; }
		}

        public override string ToString()
        {
            return DebugObjectName;
        }

        public string DebugObjectInfo
		{
			get { return null; }
		}

		/// <summary>
		/// Valid only while the root map still holds this proxy's guid.
		/// </summary>
		public bool DebugObjectValid
		{
			get { return m_root.VirtualLineProxys.Contains(ObjectGuid); }
		}

		public ATGuid AdminObjectGuid
		{
			get { return Guid; }
		}

		/// <summary>
		/// The server-to-client view lists the VLCs, the other view lists the LCs; both add the
		/// security group snapshots and the lookup itself.
		/// </summary>
		public IDebugObject[] GetDebugObjectChilds(bool a_srv2clt)
		{
			if (a_srv2clt)
			{
				ArrayList arrlChilds = m_listVLCs.ValuesDeepCopy;
				arrlChilds.AddRange(m_securityGroupLookup.GetAuthorisationSnapshots());
				arrlChilds.Add(m_securityGroupLookup);
				return (IDebugObject[])arrlChilds.ToArray(typeof(IDebugObject));
			}
			else
			{
				ArrayList arrlChilds = (ArrayList)m_listLCs.Clone();
				arrlChilds.AddRange(m_securityGroupLookup.GetAuthorisationSnapshots());
				arrlChilds.Add(m_securityGroupLookup);
				return (IDebugObject[])arrlChilds.ToArray(typeof(IDebugObject));
			}
		}

		/// <summary>
		/// Any nonzero value turns on the extra per-VLC trace logging in FireOnPhoneSnapShot.
		/// </summary>
		public byte DebugTrace
		{
			get { return (byte)(m_debugTrace ? 1 : 0); }
			set { m_debugTrace = value > 0; }
		}
		#endregion
	}
}
