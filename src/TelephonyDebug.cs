/*
 * Runs a singleton debugging service for the telephony module. Objects that implement IDebugObject
 * are registered by ID in a shared table as weak references, so the table never keeps them alive,
 * and clients can read their data or set their trace flags by ID. Init must be called first with
 * the module root. Update then registers the current proxies when debug mode turns on and clears
 * the table when it turns off, while a repeating timer drops dead or invalid entries. Log entries
 * handed to OnLogEvent are buffered in a bounded queue that GetLogData drains in batches, and line
 * snapshots, call snapshots and access-right lookups go through a lazily created connection.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.User.AuthorisationLookup;
using CALBEREL.Atlas.Telephony.Debugging;
namespace CALBEREL.Atlas.Telephony
{
	/// <summary>
	/// This interface is returned by the instance method. The class is also used by the WCF contract
	/// Used to implement the telephony debuging features.
	/// </summary>
	public class TelephonyDebug : ITelephonyDebug
	{
		public static readonly TelephonyDebug Instance = new TelephonyDebug();
		private static long m_debugObjectID = 0;
		/// <summary>
		/// Each read returns a new process-wide ID by atomic increment; the first read yields 1, so
		/// 0 is never issued.
		/// </summary>
		public static long NewDebugObjectID { get { return Interlocked.Increment(ref m_debugObjectID); } }
		private TelephonyModuleInfo m_root = null;
		private IATTConnection m_connection = null;
		/// <summary>
		/// Static and keyed by DebugObjectID, so registrations from any thread land in one table.
		/// The synchronized wrapper covers single calls only, which is why enumeration elsewhere
		/// either locks SyncRoot or works on a clone.
		/// </summary>
		private static Hashtable m_debugObjects = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// OnLogEvent caps this at 1000 entries; 50 is only the initial capacity.
		/// </summary>
		private Queue m_logData = Queue.Synchronized(new Queue(50));
		private System.Timers.Timer m_timer = new System.Timers.Timer();
		private ATTEventFilter m_eventFilter = new ATTEventFilter();

		private TelephonyDebug()
		{
		}

		public static void RegisterDebugObject(IDebugObject a_object)
		{
			RegisterDebugObject(a_object, 0);
		}

		/// <summary>
		/// The sign of a_nChildLevel picks the direction: positive walks children, negative walks
		/// parents, and each recursive step moves the count one toward zero. For example, 2
		/// registers the object, its children and their children, while 0 registers the object
		/// alone. Re-registering an ID replaces its entry. Each recursive call catches its own
		/// exceptions, so one failing child skips only its own subtree and not its siblings.
		/// </summary>
		public static void RegisterDebugObject(IDebugObject a_object, int a_nChildLevel)
		{
			try
			{
				// Nothing is registered while debugging is off. Objects created during that time
				// appear only if Update's walk reaches them when debugging is switched on.
				if (ConfigServices.DebugMode == 0)
					return;

				m_debugObjects[a_object.DebugObjectID] = new WeakReference(a_object, false);

				if (a_nChildLevel > 0)
				{
					a_nChildLevel--;
					IDebugObject[] childs = a_object.GetDebugObjectChilds(true);
					if (childs != null)
					{
						foreach (IDebugObject o in childs)
							RegisterDebugObject(o, a_nChildLevel);
					}
				}
				else if (a_nChildLevel < 0)
				{
					a_nChildLevel++;
					IDebugObject[] childs = a_object.GetDebugObjectChilds(false);
					if (childs != null)
					{
						foreach (IDebugObject o in childs)
							RegisterDebugObject(o, a_nChildLevel);
					}
				}
			}
			catch { }
		}
		public static void UnregisterDebugObject(long a_debugObjectID)
		{
			try
			{
				m_debugObjects.Remove(a_debugObjectID);
			}
			catch { }
		}
		/// <summary>
		/// The two added filter bits are used later when FindLine opens lines. The timer repeats
		/// every 6 minutes (360000 ms) and starts enabled only if debug mode is not Off at this
		/// point.
		/// </summary>
		public void Init(TelephonyModuleInfo a_root)
		{
			m_root = a_root;

			m_eventFilter.AgentChangeFilter |= enumAgentChange.changedNumberOfCallsEx;
			m_eventFilter.EventFilter |= enumEventFilter.callParty_RingReplacedByCallPark;

			m_timer.AutoReset = true;
			m_timer.Interval = TimeSpan.FromMinutes(6).TotalMilliseconds;
			m_timer.Elapsed += new System.Timers.ElapsedEventHandler(EvtOnTimer);
			m_timer.Enabled = ConfigServices.GetDebugMode(true) != DebugMode.Off;
		}
		public void Update()
		{
			// Update is a no-op before Init has supplied the root.
			if (m_root == null)
				return;

			// The timer's Enabled flag doubles as the remembered debug state, so work happens only
			// on a change. Off to on registers phone command proxies and virtual lines two child
			// levels deep, and client proxies alone. On to off empties the table.
			bool bPreDebugMode = m_timer.Enabled;
			m_timer.Enabled = ConfigServices.DebugMode != DebugMode.Off;
			try
			{
				if (bPreDebugMode != m_timer.Enabled)
				{
					if (!m_timer.Enabled)
						m_debugObjects.Clear();
					else
					{
						foreach (PhoneCmdProxy p in this.m_root.PhoneCmdProxys.ValuesDeepCopy)
							RegisterDebugObject(p, 2);
						foreach (VirtualLineProxy line in this.m_root.VirtualLineProxys.ValuesDeepCopy)
							RegisterDebugObject(line, 2);
						foreach (TelephonyClientProxy c in this.m_root.TelephonyClientProxys.ValuesDeepCopy)
							RegisterDebugObject(c, 0);
					}
				}
			}
			catch { }
		}
		/// <summary>
		/// The disconnect happens under the same lock VerifyConnection uses, so it cannot
		/// interleave with a connect. m_connection is kept, so a later VerifyConnection reconnects
		/// it. All errors are swallowed.
		/// </summary>
		public void Shutdown()
		{
			try
			{
				lock (m_muxConnection)
				{
					if (m_connection != null && m_connection.IsConnected)
					{
						m_connection.Disconnect(null);
					}
				}
				m_timer.Enabled = false;
				m_debugObjects.Clear();
			}
			catch { }
		}
		/// <summary>
		/// Guards creation, connect and disconnect of m_connection.
		/// </summary>
		private readonly object m_muxConnection = 1;

		/// <summary>
		/// Log data delivered by the ATLog class.
		/// </summary>
		/// <param name="a_data">Log data</param>
		public void OnLogEvent(ATLogEntryData a_data, bool a_active)
		{
			try
			{
				// The record is stamped with the local time of this call, and level and event type
				// are stored as ints.
				IntDebugLogData data = new IntDebugLogData();
				data.time = DateTime.Now;
				data.category = a_data.Category;
				data.source = a_data.LogSource;
				data.level = (int)a_data.Level;
				data.type = (int)a_data.EventType;
				data.message = a_data.Message;
				data.description = a_data.Description;

				m_logData.Enqueue(data);

				// The oldest entries are dropped past 1000; for example, 1003 queued entries lose
				// their three oldest.
				while (m_logData.Count > 1000)
					m_logData.Dequeue();

			}
			catch { }
		}
		private void EvtOnTimer(object source, System.Timers.ElapsedEventArgs e)
		{
			// The authentication call context is cleared before any work on this timer thread.
			AuthenticationCallContext.DeleteContext();

			// this function does two things:
			// 1. check if the debugging is still enabled
			// 2. cleanup all empty weakreferences

			if (ConfigServices.GetDebugMode(true) == DebugMode.Off)
			{
				m_timer.Enabled = false;
			}

			#region cleanup weak references
			try
			{
				// Enumeration runs over a clone so removals from the live table cannot break it.
				// An entry is removed if its target is gone, reports DebugObjectValid false, or
				// reading it throws.
				Hashtable debugObjects = (Hashtable)m_debugObjects.Clone();
				IDictionaryEnumerator enu = debugObjects.GetEnumerator();
				while (enu.MoveNext())
				{
					try
					{
						WeakReference wr = (WeakReference)enu.Value;
						if (wr.IsAlive && ((IDebugObject)wr.Target).DebugObjectValid)
							continue; // ok

					}
					catch { } // do nothing

					m_debugObjects.Remove(enu.Key);
				}
			}
			catch { } // do nothing
			#endregion
		}
		private Exception ConvertToClientException(Exception ex)
		{
			return ex; // do nothing for now
		}

		/// <summary>
		/// The connection is created and licensed on first use, and later calls reconnect it if it
		/// has dropped. If the first Connect throws, m_connection stays null and the next call
		/// tries again.
		/// </summary>
		private void VerifyConnection()
		{
			lock (m_muxConnection)
			{
				if (m_connection == null)
				{
					IATTConnection conn = ATTSrvRoot.NewConnection(ATObjectFactory.Instance.ServerObjects, null);
					conn.License = new ATTLicense("ATTLicense.TelephonyDebug", "VerifyConnection", "E:\\SRC\\CALBEREL UC\\Publish\\V10\\V10.0\\Applications\\XPhone Server\\TelephonyModule\\server\\TelephonyModule\\TelephonyDebug.cs", 251);
					conn.Connect(null);

					m_connection = conn;
				}
				else if (!m_connection.IsConnected)
				{
					m_connection.Connect(null);
				}
			}
		}
		/// <summary>
		/// Only extension and hot-desking-source virtual lines are searched. With a user GUID, the
		/// first user-owned line of that user is returned whose own GUID or primary-line GUID
		/// matches a_line, or any such line if a_line is empty. Without a user GUID, a_line must
		/// match exactly one user-owned line; zero or several matches throw. If both GUIDs are
		/// empty, the method throws. A found line that is not yet initialised is initialised under
		/// the system token, and the token is popped in finally.
		/// </summary>
		private IATTVirtualLine FindVirtualLine(ATGuid a_user, ATGuid a_line)
		{
			VerifyConnection();

			ArrayList vlines = m_connection.Query(true, true,
				enumVirtualLineType.Extension | enumVirtualLineType.HotDeskingSource);

			if (!a_user.IsEmptyGuid)
			{
				foreach (IATTVirtualLine l in vlines)
				{
					if (l.ParentUser && l.Parent == a_user)
					{
						if (a_line.IsEmptyGuid || l.PrimaryLine.Guid == a_line ||
							a_line == l.Guid)
						{
							if (!l.IsInitialized)
							{
								ATAuthenticationServices.PushSystemToken();
								try
								{
									l.Init(true, true, false, null);

								}
								finally
								{
									ATAuthenticationServices.PopAuthenticationToken();
								}
							}
							return l;
						}
					}
				}
				// No virtual lines at all gives the virtual-line message. Otherwise lines exist
				// but none matched.
				if(vlines.Count==0)
				{
					throw new ATTCallException(ResXServer.Ids_VlineForUserNotFoundObj);
				}
				else
				{
					throw new ATTCallException(ResXServer.Ids_LineForUserNotFoundObj);
				}
			}
			else if (!a_line.IsEmptyGuid)
			{
				ArrayList foundLines = new ArrayList();
				foreach (IATTVirtualLine l in vlines)
				{
					if (l.ParentUser)
					{
						if (l.PrimaryLine.Guid == a_line || l.Guid == a_line)
							foundLines.Add(l);
					}
				}
				if (foundLines.Count == 0)
				{
					throw new ATTCallException(ResXServer.Ids_VlineForUserNotFoundObj);
				}
				else if (foundLines.Count > 1)
				{
					throw new ATTCallException(ResX.Ids_MoreThenOneUserWithSameLineFoundObj);
				}

				IATTVirtualLine foundLine = (IATTVirtualLine)foundLines[0];
				if (!foundLine.IsInitialized)
				{
					ATAuthenticationServices.PushSystemToken();
					try
					{
						foundLine.Init(true, true, false, null);

					}
					finally
					{
						ATAuthenticationServices.PopAuthenticationToken();
					}
				}

				return foundLine;
			}
			else
			{
				throw new ATTCallException(ResXServer.Ids_LineForUserNotFoundObj);
			}
		}
		private IATTLine FindLine(ATGuid a_user, ATGuid a_line, bool a_bOpenLine)
		{
			// first we try to find the virtual line of the specified user or if the user is empty the virual line of the line
			IATTVirtualLine vline = FindVirtualLine(a_user, a_line);

			// then we try to find the specified line or the primary line within the virtla line
			IATTLine line = null;
			// An empty a_line, or one equal to the virtual line's own GUID, selects the first
			// contained line. Otherwise the line is found by GUID, and an empty virtual line also
			// falls through to Find.
			if ((a_line.IsEmptyGuid || a_line == vline.Guid) && vline.Count > 0)
			{
				line = vline[0];
			}
			else
			{
				line = vline.Find(a_line);
			}
			if (line == null)
				throw new ATTCallException(ResXServer.Ids_LineForUserNotFoundObj);

			// The line is opened with m_eventFilter under the system token. A false
			// WaitServiceStatus returns null, which callers turn into a line-not-found error.
			if (a_bOpenLine)
			{
				if (!line.IsOpen)
				{
					ATAuthenticationServices.PushSystemToken();
					try
					{
						line.Open(m_eventFilter, null);
						if (!line.WaitServiceStatus(null))
							return null;
					}
					finally
					{
						ATAuthenticationServices.PopAuthenticationToken();
					}
				}
			}
			return line;
		}
		/// <summary>
		/// An empty a_userAccess means the calling client. The virtual line is found while
		/// impersonating a_user and then mapped to the module's proxy by GUID. The result maps
		/// every right constant to its check result for a_userAccess. Cleanup and the token pop run
		/// even when a check throws.
		/// </summary>
		public Hashtable GetAccessRights(ATGuid a_userAccess, ATGuid a_user, ATGuid a_line)
		{
			try
			{
				if (a_userAccess.IsEmptyGuid)
					a_userAccess = ATAuthenticationServices.ClientIdentity.UserGuid;

				ImpersonateState impersonateState = ImpersonateState.NoRevert;
				VirtualLineProxy vline = null;
				try
				{
					impersonateState = Services.ImpersonateUser(a_user);
					vline = (VirtualLineProxy)m_root.VirtualLineProxys[FindVirtualLine(a_user, a_line).Guid];
					if (vline == null)
						throw new ATTCallException(ResXServer.Ids_VlineForUserNotFoundObj);
				}
				finally
				{
					Services.RevertUser(impersonateState);
				}

				ATAuthenticationServices.PushSystemToken();
				ATAuthorisationSingleLookup au = null;
				try
				{
					au = new ATAuthorisationSingleLookup(vline, SecurityGroupLookup.GetAllRights(), vline.Name);
					au.AddUser(a_userAccess);

					ATAuthorisationSnapshot snapshot = au.GetSnapshot(a_userAccess);
					Hashtable ht = new Hashtable();
					foreach (string right in SecurityGroupLookup.GetAllRightsConst())
						ht.Add(right, snapshot.CheckAuthorisation(right));

					return ht;
				}
				finally
				{
					if (au != null)
						au.CleanUp();

					ATAuthenticationServices.PopAuthenticationToken();
				}
			}
			catch (Exception ex)
			{
				throw ConvertToClientException(ex);
			}
		}
		/// <summary>
		/// With a_admin, the system token is pushed only around the snapshot. isAdmin makes sure
		/// the pop matches an actual push.
		/// </summary>
		public ATTLineSerial SnapShotLine(ATGuid a_user, ATGuid a_line, bool a_admin)
		{
			try
			{
				IATTLine line = FindLine(a_user, a_line, true);
				if (line == null)
					throw new ATTCallException(ResXServer.Ids_LineForUserNotFoundObj);

				bool isAdmin = false;
				try
				{
					if (a_admin)
					{
						ATAuthenticationServices.PushSystemToken();
						isAdmin = true;
					}
					return line.SnapShot();
				}
				finally
				{
					if (isAdmin)
						ATAuthenticationServices.PopAuthenticationToken();
				}
			}
			catch (Exception ex)
			{
				throw ConvertToClientException(ex);
			}
		}
		public ATTCallSerial SnapShotCall(ATGuid a_user, ATGuid a_line, ATGuid a_call, bool a_admin)
		{
			try
			{
				IATTLine line = FindLine(a_user, a_line, true);
				if (line == null)
					throw new ATTCallException(ResXServer.Ids_LineForUserNotFoundObj);

				bool isAdmin = false;
				try
				{
					if (a_admin)
					{
						ATAuthenticationServices.PushSystemToken();
						isAdmin = true;
					}

					// The call is looked up on the opened line by its GUID; a miss throws
					// call-not-found.
					IATTCall call = line.Find(a_call);
					if (call == null)
						throw new ATTCallException(ResXServer.Ids_CallNotFoundObj);

					return call.SnapShot(enumCallNumberFormat.formatType_Never);
				}
				finally
				{
					if (isAdmin)
						ATAuthenticationServices.PopAuthenticationToken();
				}
			}
			catch (Exception ex)
			{
				throw ConvertToClientException(ex);
			}
		}
		/// <summary>
		/// Each category is hooked if its name is in the list and unhooked otherwise, so every call
		/// replaces the whole previous selection.
		/// </summary>
		public void EnableLogHook(ATStringCollection a_categoryList)
		{
			try
			{
				Log.Module.SetHook(a_categoryList.Contains("Module"));
				Log.Client.SetHook(a_categoryList.Contains("Client"));
				(Log.Security as ATLoggingExHook).SetHook(a_categoryList.Contains("Security"));
				Log.PBXControl.SetHook(a_categoryList.Contains("PBXControl"));
				(Log.FmcDeviceConfig as ATLoggingExHook).SetHook(a_categoryList.Contains("FmcDeviceConfig"));
				(Log.NameSearch as ATLoggingExHook).SetHook(a_categoryList.Contains("NameSearch"));
				(Log.CreateLines as ATLoggingExHook).SetHook(a_categoryList.Contains("CreateLines"));
				(Log.Config as ATLoggingExHook).SetHook(a_categoryList.Contains("Config"));
				(Log.AuxSrvEvents as ATLoggingExHook).SetHook(a_categoryList.Contains("AuxSrvEvents"));
			}
			catch (Exception ex)
			{
				throw ConvertToClientException(ex);
			}
		}
		/// <summary>
		/// Each call removes and returns at most 300 entries, oldest first. For example, 750 queued
		/// entries take three calls returning 300, 300 and 150.
		/// </summary>
		public ArrayList GetLogData()
		{
			try
			{
				ArrayList arrList = new ArrayList();
				while (m_logData.Count > 0 && arrList.Count < 300)
					arrList.Add(m_logData.Dequeue());

				return arrList;
			}
			catch (Exception ex)
			{
				throw ConvertToClientException(ex);
			}
		}
		/// <summary>
		/// ReadAll replaces the given IDs with a snapshot of every key, taken under SyncRoot.
		/// ReadChilds takes precedence over ReadParents, and with neither set the object itself is
		/// reported. FilterInclude keeps only listed sources and takes precedence over
		/// FilterExlude, which drops them. An unknown ID makes the cast fail on a null entry, and
		/// that ID is skipped silently.
		/// </summary>
		public ArrayList QueryDebugObjectData(long[] a_objectID, ATStringCollection a_sourceList, DebugObjectQueryFlags a_flags)
		{
			try
			{
				ArrayList result = new ArrayList();
				if ((a_flags & DebugObjectQueryFlags.ReadAll) == DebugObjectQueryFlags.ReadAll)
				{
					lock (m_debugObjects.SyncRoot)
						a_objectID = (long[])(new ArrayList(m_debugObjects.Keys).ToArray(typeof(long)));
				}

				ArrayList list = new ArrayList();
				foreach (long objectID in a_objectID)
				{
					try
					{
						list.Clear();
						WeakReference wr = (WeakReference)m_debugObjects[(long)objectID];
						// Dead or invalidated entries are pruned here as well as by the timer.
						if (wr.IsAlive == false || ((IDebugObject)wr.Target).DebugObjectValid == false)
						{
							m_debugObjects.Remove(objectID);
							continue;
						}
						if ((a_flags & DebugObjectQueryFlags.ReadChilds) == DebugObjectQueryFlags.ReadChilds)
							list.AddRange(((IDebugObject)wr.Target).GetDebugObjectChilds(true));
						else if ((a_flags & DebugObjectQueryFlags.ReadParents) == DebugObjectQueryFlags.ReadParents)
							list.AddRange(((IDebugObject)wr.Target).GetDebugObjectChilds(false));
						else
							list.Add((IDebugObject)wr.Target);

						foreach (IDebugObject o in list)
						{
							if ((a_flags & DebugObjectQueryFlags.FilterInclude) == DebugObjectQueryFlags.FilterInclude)
							{
								if (!a_sourceList.Contains(o.DebugObjectSource))
									continue;
							}
							else if ((a_flags & DebugObjectQueryFlags.FilterExlude) == DebugObjectQueryFlags.FilterExlude)
							{
								if (a_sourceList.Contains(o.DebugObjectSource))
									continue;
							}

							IntDebugObjectData data = new IntDebugObjectData();
							data.ID = o.DebugObjectID;
							data.source = o.DebugObjectSource;
							data.name = o.DebugObjectName;
							data.info = o.DebugObjectInfo;
							// Only the DebugTrace bits covered by Flags.Mask are reported.
							data.flags = (IntDebugObjectData.Flags)(o.DebugTrace & (int)IntDebugObjectData.Flags.Mask);
							data.adminObjectGuid = o.AdminObjectGuid;
							result.Add(data);
						}
					}
					catch { }
				}
				return result;
			}
			catch (Exception ex)
			{
				throw ConvertToClientException(ex);
			}
		}
		/// <summary>
		/// Only SetDebugFlags has an effect. a_actionData is converted to a byte, so 5 or "5" both
		/// give 5, while out-of-range values throw and skip that ID. Unknown IDs are skipped, and
		/// unlike the query, DebugObjectValid is not checked here.
		/// </summary>
		public void DebugObjectAction(long[] a_objectID, DebugObjectActionType a_action, object a_actionData)
		{
			try
			{
				foreach (long objectID in a_objectID)
				{
					try
					{
						WeakReference wr = (WeakReference)m_debugObjects[objectID];
						if (wr.IsAlive == false)
						{
							m_debugObjects.Remove(objectID);
							continue;
						}

						if (a_action == DebugObjectActionType.SetDebugFlags)
						{
							((IDebugObject)wr.Target).DebugTrace = Convert.ToByte(a_actionData);
						}
					}
					catch { }
				}
			}
			catch (Exception ex)
			{
				throw ConvertToClientException(ex);
			}
		}
	}
}
