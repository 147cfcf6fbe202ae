/*
 * Represents one client's connection to a virtual line: it works out which PBX lines the virtual
 * line maps to, tracks which of those lines the client has opened, and forwards phone snapshots to
 * the client. The constructor fills the PBX line list through UpdatePBXLines. Init then checks
 * ownership and an optional requested PBX line, queues the init job on the virtual line and stamps
 * the connection time, which is what IsInitialized tests. ClientLineOpen, ClientLineUpdate and
 * ClientLineClose keep a map from PBX line guid to LCInfo. FireOnPhoneSnapShot uses each entry's
 * event filter and indices to decide what reaches the client, and the nested comparers order
 * connections in lists.
 */
using System;
using System.Collections;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Telephony.Config;

namespace CALBEREL.Atlas.Telephony
{
	public class VirtualLineConnection : IDebugObject
	{
		/// <summary>
		/// Per-line state for a line the client has opened: the line connection, the client's
		/// current event filter, and the last indices sent for it. Both indices start at -1,
		/// meaning nothing has been sent yet.
		/// </summary>
		private class LCInfo
		{
			public LineConnection	LC;
			public int				EventIdx;				// LineOpen/LineUpdate: incremented value of EventFilter (EventIdxStream not incremented) 
			public int				EventIdxStream;			// PhoneSnapShot:		incremented EventIdxStream (valid update)
			public				ATTEventFilter		EventFilter;		// Changing using LineOpen/LineUpdate

			public LCInfo( LineConnection a_LC, ATTEventFilter a_eventFilter )
			{
				LC = a_LC;
				EventFilter = a_eventFilter;
				EventIdx = -1;
				EventIdxStream = -1;
			}
		}

		private				VirtualLineProxy			m_vline;
		private				TelephonyClientProxy		m_client;
		/// <summary>
		/// Whether the owner right check passed. It is set in the constructor, recomputed in Init
		/// and cleared by Update once the right is lost; Flags reports the owner-only bits only
		/// while it is true.
		/// </summary>
		private				bool						m_bRightInitOwner;
		private				bool						m_bParent;
		private				ATGuidCollection			m_listPBXLines = new ATGuidCollection();
		private				ATMapGuidToObject			m_listOpenLCs = new ATMapGuidToObject();		// Map:	PBXLineGuid <---> LCInfo
		private				bool						m_bOwner;
		private				bool						m_bPrimaryLineOnly;

		private				bool						m_debugTrace;
		/// <summary>
		/// Replaced in the constructor by a format that embeds the debug name and ID and keeps a
		/// {0} slot, which LogContext fills with the function name.
		/// </summary>
		private				string						m_LogContextFmt = "CALBEREL.Atlas.Telephony.VirtualLineConnection.{0}";
		/// <summary>
		/// Set at the end of Init and reset by Deinit; DateTime.MinValue means not initialized.
		/// </summary>
		private				DateTime					m_time = DateTime.MinValue;

		private				long						m_debugObjectID = TelephonyDebug.NewDebugObjectID;
		private				string						m_debugObjectName = "";


		public VirtualLineConnection( VirtualLineProxy a_vline, TelephonyClientProxy a_client, bool a_bRightInitOwner, bool a_bParent )
		{
			m_vline = a_vline;
			m_client = a_client;
			m_bRightInitOwner = a_bRightInitOwner;
			m_bParent = a_bParent;

			string sLine;
			// Lines that belong to a user are named with the user's display name, a hyphen, then
			// the line name.
			if ( a_vline.ParentUser )
				sLine = String.Format( "{0}-{1}", Services.GetUserDisplayName(a_vline.ParentGuid) , a_vline.Name );
			else
				sLine = a_vline.Name;

			// The debug name marks remote clients with clt and the client computer name, and local
			// ones with srv.
			if ( a_client.IsRemoteClient )
				m_debugObjectName = String.Format( "{0},clt,{1},{2}", a_client.GuidStr, a_client.ClientComputerName, sLine );
			else
				m_debugObjectName = String.Format( "{0},srv,{1}", a_client.GuidStr, sLine );

			m_LogContextFmt = String.Format("CALBEREL.Atlas.Telephony.VirtualLineConnection({0})[{1}].", m_debugObjectName, m_debugObjectID) + "{0}";

			// Fills the PBX line list from the virtual line's current configuration; Init later
			// checks a requested PBX line against it.
			UpdatePBXLines();

			TelephonyDebug.RegisterDebugObject( this );
		}


		private string LogContext( string a_func )
		{
			return String.Format( m_LogContextFmt, a_func );
		}


		/// <summary>
		/// Looks up the capability objects for the current PBX lines while holding the list's lock,
		/// so the list cannot change during the lookup; Init searches these by line address.
		/// </summary>
		public System.Collections.ArrayList PBXLineCaps
		{
			get
			{
				lock (m_listPBXLines.SyncRoot)
				{
					return TelephonyConfigManager.Instance.PBXLineManager.ACSys_Get( m_listPBXLines );
				}
			}
		}


		/// <summary>
		/// Returns a clone made under the lock, so callers such as Init can iterate it without
		/// holding the lock while UpdatePBXLines, ClientLineAdd or ClientLineRemove change the
		/// list.
		/// </summary>
		public ATGuidCollection PBXLines
		{
			get
			{
				lock (m_listPBXLines.SyncRoot)
				{
					return m_listPBXLines.Clone();
				}
			}
		}


		/// <summary>
		/// Chooses either a list of PBX lines or a single line from the virtual line type, then
		/// rebuilds m_listPBXLines under the lock; a list, when set, wins over the single line. The
		/// lookups run outside the lock, so the lock is held only for the rebuild.
		/// </summary>
		public void UpdatePBXLines()
		{
			ATGuidCollection lines = null;
			ATGuid line = ATGuid.EmptyGuid();

			//
			// updateing PBX lines NOT locked
			//
			try
			{
				// Group virtual lines without a fixed PBX line, TAPI lines, and extended lines
				// owned from a remote client in an own-lines open mode get a list. The other cases
				// use the active primary line only when the PBX line manager accepts it, and IP
				// phone lines get none.
				switch ( m_vline.VirtualLineType )
				{
					case enumVirtualLineType.FMC:
					case enumVirtualLineType.SimpleVirtualLine:
						if((m_vline.VirtualLineFlags & ATTVirtualLineFlags.GroupVirtualLine) != 0 &&
						   (m_vline.VirtualLineFlags & ATTVirtualLineFlags.FixedPBXLine) == 0)
							lines = TelephonyConfigManager.Instance.PBXLineManager.ACSys_GetGuids(true,true,false);	// NOT OutgoingCallAllowed
						else
						if ( TelephonyConfigManager.Instance.PBXLineManager.IsValid(m_vline.PrimaryLineActive) )
							line = m_vline.PrimaryLineActive;
						break;
					case enumVirtualLineType.ExtendedVirtualLine:
						if ( TelephonyConfigManager.Instance.PBXLineManager.IsValid(m_vline.PrimaryLineActive) )
							line = m_vline.PrimaryLineActive;
						else
						if ( Owner && m_client.IsRemoteClient )
						{
							switch (m_vline.OwnerOpenMode)
							{
								case ATTVirtualLineOwnerOpenMode.OwnLinesIncomingCalls:
								case ATTVirtualLineOwnerOpenMode.OwnLinesAllCalls:
									lines = TelephonyConfigManager.Instance.PBXLineManager.ACSys_GetGuids(true,true,false);	// NOT OutgoingCallAllowed
									break;
								default:
									break;
							}
						}
						break;
					case enumVirtualLineType.TapiVirtualLine:
						lines = TelephonyConfigManager.Instance.PBXLineManager.ACSys_GetGuids( false, this.Client.IsTSP, this.Client.IsTSP );
						break;
					case enumVirtualLineType.SimulatedTapiVirtualLine:	
						if ( TelephonyConfigManager.Instance.PBXLineManager.IsValid(m_vline.PrimaryLineActive) )
							line = m_vline.PrimaryLineActive;
						break;
					case enumVirtualLineType.IPPhoneVirtualLine:
						break;
				} // switch
			}
			catch {}


			//
			// updateing PBX lines with lock
			//
			lock (m_listPBXLines.SyncRoot)
			{
				// Cleared on every call: if no case applied, or a lookup threw before a value was
				// set, the list stays empty.
				m_listPBXLines.Clear();

				if ( lines != null )
				{
					// TSP clients keep the order ACSys_GetGuids returned; all other clients get
					// the guids sorted.
					if ( !this.Client.IsTSP )
						lines.Sort();

					foreach ( ATGuid g in lines )
						m_listPBXLines.Add( g );
				}
				else
				if ( !line.IsEmptyGuid )
					m_listPBXLines.Add( line );
			}
		}


		/// <summary>
		/// Returns an empty list before Init or after Deinit; otherwise asks the virtual line with
		/// the PrimaryLineOnly setting chosen in Init.
		/// </summary>
		public System.Collections.ArrayList AllLCs
		{
			get
			{
				if ( IsInitialized == false )
					return new System.Collections.ArrayList();

				return m_vline.AllLCs( this.PrimaryLineOnly );
			}
		}

		public int CountLCs
		{
			get
			{
				if ( IsInitialized == false )
					return 0;

				return m_vline.CountLCs;
			}
		}

		/// <summary>
		/// Builds a new list holding the LC of each LCInfo in the open map; it is empty while not
		/// initialized.
		/// </summary>
		public System.Collections.ArrayList OpenLCs
		{
			get
			{
				if ( IsInitialized == false )
					return new System.Collections.ArrayList();

				System.Collections.ArrayList linfos = m_listOpenLCs.ValuesDeepCopy;
				System.Collections.ArrayList newLCs = new System.Collections.ArrayList();
				foreach ( LCInfo i in linfos )
					newLCs.Add( i.LC );
				return newLCs;
			}
		}

		/// <summary>
		/// Returns null when the client has not opened that line. Unlike OpenLCs, this does not
		/// check IsInitialized, though Deinit clears the map.
		/// </summary>
		public LineConnection FindOpenLC( ATGuid a_guidLine )
		{
			LCInfo i = (LCInfo)m_listOpenLCs[ a_guidLine ];
			if ( i == null )
				return null;

			return i.LC;
		}

		public bool IsOpenLC( ATGuid a_guidLine )
		{
			return m_listOpenLCs.Contains( a_guidLine );
		}


		public DateTime ConnectionTime
		{
			get
			{
				return m_time;
			}
		}


		public bool IsInitialized
		{
			get
			{
				return ( m_time != DateTime.MinValue );
			}
		}

		public bool Owner
		{
			get
			{
				return m_bOwner;
			}
		}

		public bool PrimaryLineOnly
		{
			get	{ return m_bPrimaryLineOnly; }
		}

		public VirtualLineProxy VirtualLine
		{
			get
			{
				return m_vline;
			}
		}

		public TelephonyClientProxy Client
		{
			get
			{
				return m_client;
			}
		}

		public bool RightInitOwner
		{
			get
			{
				return m_bRightInitOwner;
			}
		}

		public bool Parent
		{
			get
			{
				return m_bParent;
			}
		}

		/// <summary>
		/// Builds the client-visible status bits; owner-only bits are added only while
		/// RightInitOwner holds. Outgoing calls are allowed for group lines or, with auto
		/// configuration on, for lines without a primary PBX line.
		/// </summary>
		public enumVirtualLineFlags Flags
		{
			get
			{
				enumVirtualLineFlags statusFlags = 0;

				if ( this.RightInitOwner )
					statusFlags |= enumVirtualLineFlags.VirtualLineOwner;
				if ( m_vline.ParentUser )
				{
					statusFlags |= enumVirtualLineFlags.UserLine;
					// A user line also gets the main-line bit when this virtual line is that
					// user's main line.
					if( UserDataService.Instance.IsUserMainLine( this.VirtualLine.ParentGuid, this.VirtualLine.Guid ) )
						statusFlags |=  enumVirtualLineFlags.UserLineUserMainLine;
				}
				if ( this.RightInitOwner )
				{
					if ( ((m_vline.VirtualLineFlags & ATTVirtualLineFlags.GroupVirtualLine) != 0) ||
						    ( TelephonyConfigManager.Instance.GeneralSettingsManager.ACSys_GetAutoConfig( ) &&
 							  m_vline.PrimaryLine.IsEmptyGuid ) )
						statusFlags |= enumVirtualLineFlags.VirtualLineOutgoingCallAllowed;
					if ( ( m_vline.VirtualLineFlags & ATTVirtualLineFlags.ReadOnlyForOwner ) != 0 )
						statusFlags |= enumVirtualLineFlags.VirtualLineReadOnly;
					if ( m_vline.VirtualLineType == enumVirtualLineType.ExtendedVirtualLine &&
						m_vline.OwnerOpenMode == ATTVirtualLineOwnerOpenMode.OwnLinesIncomingCalls )
						statusFlags |= enumVirtualLineFlags.VirtualLineIncomigCallAllowed;
				}

				if ( ( m_vline.VirtualLineFlags & ATTVirtualLineFlags.Supervisor ) != 0 )
					statusFlags |= enumVirtualLineFlags.VirtualLineSupervisor;
				if ( ( m_vline.VirtualLineFlags & ATTVirtualLineFlags.QueueGroup ) != 0 )
					statusFlags |= enumVirtualLineFlags.VirtualLineCallQueue;
				if ( ( m_vline.VirtualLineFlags & ATTVirtualLineFlags.RequestAgentState ) != 0 )
					statusFlags |= enumVirtualLineFlags.VirtualLineRequestAgentState;
				return statusFlags;
			}
		}


		/// <summary>
		/// Throws ATTSrvException when already initialized, or when a requested PBX line guid is
		/// not among PBXLines. A nonempty address is looked up in PBXLineCaps only when no guid was
		/// given; if no line has that address, the guid stays empty and the address is still passed
		/// to the init job.
		/// </summary>
		public void Init( bool a_bOwner, bool a_bPrimaryLineOnly, enumConfigChangeMode a_nConfigChangeMode, ATGuid a_guidPBXLine, string a_sAddressPBXLine )
		{
			if ( IsInitialized )
				throw new ATTSrvException();

			// Owner pruefen
			if ( a_bOwner )
			{
				// Here the result of ACOwner(true) is not used and the right flag is set
				// regardless; without a_bOwner, the flag is the result of ACOwner(false).
				m_vline.ACOwner( true );
				m_bRightInitOwner = true;
			}
			else
				m_bRightInitOwner = m_vline.ACOwner(false);

			// wenn primaerleitung vorgegeben -> enthalten ?
			if ( a_guidPBXLine != ATGuid.EmptyGuid() )
			{
				bool bfound = false;
				foreach ( ATGuid g in PBXLines )
				{
					if ( g == a_guidPBXLine )
					{
						bfound = true;
						break;
					}
				}
				if ( !bfound )
					throw new ATTSrvException();
			}
			else
			if ( a_sAddressPBXLine != null && a_sAddressPBXLine.Length > 0 )
			{
				foreach ( ATTPBXLineObjectSerial plobj in PBXLineCaps )
				{
					if ( plobj.LineAddress == a_sAddressPBXLine )
					{
						a_guidPBXLine = plobj.Guid;
						break;
					}
				}
			}

			// Objekt setzen
			m_bOwner = a_bOwner;
			m_bPrimaryLineOnly = a_bPrimaryLineOnly;

			// TAPI virtual lines ignore a_bPrimaryLineOnly, so their line connections are always
			// queried with PrimaryLineOnly false.
			if ( this.VirtualLine.VirtualLineType == enumVirtualLineType.TapiVirtualLine )
				m_bPrimaryLineOnly = false;

			// jobs asynchron
			m_vline.Job_VirtualLineInit( this, a_nConfigChangeMode, a_guidPBXLine, a_sAddressPBXLine, false );
			// Stamped only after the job call returns, so if Job_VirtualLineInit throws, the
			// connection stays uninitialized and Init can be called again.
			m_time = System.DateTime.Now;
		}

		/// <summary>
		/// Marks the connection uninitialized and forgets all opened lines before queuing the
		/// deinit job. It does not check IsInitialized, and the opened lines get no separate close
		/// jobs here.
		/// </summary>
		public void Deinit( bool a_forceJob = true )
		{
			// Objekt-Uninitialize
			m_time = DateTime.MinValue;
			m_listOpenLCs.Clear();

			// jobs asynchron
			m_vline.Job_VirtualLineDeinit( this, 0, a_forceJob );
		}

		/// <summary>
		/// Returns false when ACMonitor(false) fails, leaving a_vlc untouched. Losing the owner
		/// right adds Disable only once, because m_bRightInitOwner is cleared and later calls skip
		/// the check.
		/// </summary>
		public bool Update( ref enumVirtualLineChange a_vlc )
		{
			if ( !m_vline.ACMonitor(false) )
				return false;

			// Owner pruefen
			if ( m_bRightInitOwner && !m_vline.ACOwner(false) )
			{
				a_vlc |= enumVirtualLineChange.Disable;
				m_bRightInitOwner = false;
			}
			return true;
		}


		/// <summary>
		/// Throws when the virtual line has no such connection. Reopening an open line only swaps
		/// its event filter and keeps its EventIdx and EventIdxStream, so snapshot ordering
		/// continues; the open job is queued in both cases.
		/// </summary>
		public void ClientLineOpen( ATGuid a_guidLine, ATTEventFilter a_eventFilter, string a_sAsyncData )
		{
			// search LC
			LineConnection LC = m_vline.FindLC( a_guidLine, PrimaryLineOnly );
			if ( LC == null )
				throw new ATTSrvException();

			// insert or update LCInfo and open it           
			LCInfo li = (LCInfo) m_listOpenLCs[ a_guidLine ];
			if ( li == null )
				m_listOpenLCs.Add( a_guidLine, new LCInfo(LC, a_eventFilter) );
			else
				li.EventFilter = a_eventFilter;

			// to phone asynchron
			m_vline.Job_ClientLineOpen( this, LC, a_sAsyncData );
		}
		/// <summary>
		/// Works only for lines already opened through ClientLineOpen; otherwise throws
		/// ATTSrvException.
		/// </summary>
		public void ClientLineUpdate( ATGuid a_guidLine, ATTEventFilter a_eventFilter, string a_sAsyncData )
		{
			LCInfo li = (LCInfo) m_listOpenLCs[ a_guidLine ];
			if ( li == null )
				throw new ATTSrvException();

			// update LCInfo
			li.EventFilter = a_eventFilter;

			// to phone asynchron
			m_vline.Job_ClientLineUpdate( this, li.LC, a_sAsyncData );
		}

		/// <summary>
		/// Closing a line that is not open does nothing and queues no job.
		/// </summary>
		public void ClientLineClose( ATGuid a_guidLine )
		{
			if ( !IsOpenLC(a_guidLine) )
				return;

			m_listOpenLCs.Remove( a_guidLine );

			// to phone asynchron
			m_vline.Job_ClientLineClose( a_guidLine, 0 );
		}


		/// <summary>
		/// Drops the line from both the PBX line list and the open map without queuing a close job,
		/// unlike ClientLineClose.
		/// </summary>
		public void ClientLineRemove( ATGuid a_guidLine )
		{
			lock (m_listPBXLines.SyncRoot)
			{
				m_listPBXLines.Remove( a_guidLine );
			}

			m_listOpenLCs.Remove( a_guidLine );
		}

		/// <summary>
		/// Adds the line to the PBX line list once; duplicates are ignored, and the line is not
		/// opened.
		/// </summary>
		public void ClientLineAdd( ATGuid a_guidLine )
		{
			lock (m_listPBXLines.SyncRoot)
			{
				if (!m_listPBXLines.Contains(a_guidLine)) 
				{
					m_listPBXLines.Add(a_guidLine);
				}
			}
		}


		//
		// LC to CLT events
		//

		public void FireOnPhoneSnapShot( PhoneSnapShotEvent a_newSnapShot, bool a_bUpdate )
		{
			// Drops snapshots for lines the client has not opened, and snapshots not newer than
			// the last EventIdx sent. An update that fails IsValidUpdate is sent as a non-update.
			// An update matching none of the filter's events is skipped but still advances
			// EventIdx, while non-updates bypass the filter. Any exception is logged and not
			// rethrown.
			try
			{
				// check: client opens this line
				LCInfo li = (LCInfo) m_listOpenLCs[ a_newSnapShot.Line.Guid ];
				if ( li == null )
				{
					// debugtrace
					if ( m_debugTrace || a_newSnapShot.DebugTrace )
						Log.Client.LOG_DEBUGHIGH( this.LogContext("FireOnPhoneSnapShot"), "info not found: {0}", a_newSnapShot.TraceInfo() );
					return;
				}

				// check: client has already seen this event
				if ( !a_newSnapShot.IsNewerEvent(li.EventIdx) )
				{
					// debugtrace
					if ( m_debugTrace || a_newSnapShot.DebugTrace )
						Log.Client.LOG_DEBUGHIGH( LogContext("FireOnPhoneSnapShot"), "EventIdx invalid: {0}", a_newSnapShot.TraceInfo()  );
					return;
				}

				// snapshot validation
				if ( a_bUpdate )
					a_bUpdate = a_newSnapShot.IsValidUpdate( li.EventIdx, true );

				// debugtrace
				if ( m_debugTrace || a_newSnapShot.DebugTrace )
					Log.Client.LOG_DEBUGHIGH( LogContext("FireOnPhoneSnapShot"), "update={0}: {1}", a_bUpdate, a_newSnapShot.TraceInfo()  );

				// check EventFilter
				if ( a_bUpdate && !a_newSnapShot.HasEvents(li.EventFilter) )
				{
					// debugtrace
					if ( m_debugTrace || a_newSnapShot.DebugTrace )
						Log.Client.LOG_DEBUGHIGH( LogContext("FireOnPhoneSnapShot"), "EventFilter has canceled FireOnPhoneSnapShot: {0}", a_newSnapShot.TraceInfo() );

					// ohne Aenderung EventIdx updaten
					li.EventIdx = a_newSnapShot.EventIdx;
					return;
				}

				// set new EventIdxStream
				int nEventIdxStream = li.EventIdxStream;
				// Only updates advance the stream index; non-updates resend the current one.
				// Example: from -1, an update with EventIdx 42 gives 42 and the next update gives
				// 43; after Int32.MaxValue the index wraps to 0.
				if ( a_bUpdate )
				{
					if ( nEventIdxStream == -1 )
						nEventIdxStream = a_newSnapShot.EventIdx;
					else
					if ( nEventIdxStream == Int32.MaxValue )		// EventIdxStream overflow
					{
						nEventIdxStream = 0;
					}
					else									// increment
						nEventIdxStream ++;
				}

				// debugtrace
				if ( m_debugTrace || a_newSnapShot.DebugTrace )
					Log.Client.LOG_DEBUGHIGH( LogContext("FireOnPhoneSnapShot"), "EventIdxStream: {0}->{1}: {2}", li.EventIdxStream, nEventIdxStream, a_newSnapShot.TraceAll() );

				// EventIdxStream interne Datenhaltung und Snapshot aktualisieren
				a_newSnapShot.EventIdxStream = nEventIdxStream;
				// to client
				m_client.FireOnPhoneSnapShot( a_newSnapShot, a_bUpdate );

				// update local EventIdx
				li.EventIdx = a_newSnapShot.EventIdx;
				// Both indices are stored only after the client call returns, so if that call
				// throws, the next snapshot is compared against the old values.
				li.EventIdxStream = nEventIdxStream;
			}
			catch (Exception exc)
			{
				Log.Module.LOG_INFO(Atlas.Log.ATLogEventType.InternalError, LogContext("FireOnPhoneSnapShot"), exc);
			}
		}


		//
		// IDebugObject
		//

		public long DebugObjectID
		{
			get	{ return m_debugObjectID; }
		}
		public string DebugObjectSource
		{
			get	{ return "VirtualLineConnection"; }
		}
		public string DebugObjectName
		{
			get	{ return m_debugObjectName; }
		}
		/// <summary>
		/// Lists the connection time, the initialized flag and each open line's indices; any
		/// exception is returned as text instead of being thrown.
		/// </summary>
		public string DebugObjectInfo
		{
			get
			{
				try
				{
					string info = String.Format( "{0}: initialized={1}", m_time, this.IsInitialized );
					foreach ( LCInfo i in m_listOpenLCs.ValuesDeepCopy )
						info += Environment.NewLine + String.Format( "{0}: EventIdx={1}, EventIdxStream={2}", i.LC.Line.TraceName, i.EventIdx, i.EventIdxStream );
					return info;
				}
				catch ( Exception exc )
				{
					return exc.ToString();
				}
			}
		}
		public bool DebugObjectValid
		{
			get { return m_client.DebugObjectValid && m_vline.DebugObjectValid; }
		}
		public ATGuid AdminObjectGuid
		{
			get
			{
				return ATGuid.EmptyGuid();
			}
		}


		/// <summary>
		/// With a_srv2clt only the client is returned; otherwise the open line connections come
		/// first, followed by the virtual line.
		/// </summary>
		public IDebugObject[] GetDebugObjectChilds( bool a_srv2clt )
		{
			if ( a_srv2clt )
				return new IDebugObject[] { m_client };

			ArrayList objects = new ArrayList();
			foreach ( LCInfo i in m_listOpenLCs.ValuesDeepCopy )
				objects.Add( i.LC );
			if ( m_vline != null )
				objects.Add( m_vline );
			return (IDebugObject[]) objects.ToArray( typeof(IDebugObject) );
		}

		/// <summary>
		/// Any nonzero value turns on tracing for every snapshot of this connection; the getter
		/// reads back 0 or 1.
		/// </summary>
		public byte DebugTrace
		{
			get	{ return (byte)( m_debugTrace ? 1 : 0 ); }
			set	{ m_debugTrace = value > 0; }
		}


		/// <summary>
		/// Orders connections by their virtual line's ChildIndex, ascending. Throws
		/// ArgumentException when either argument is null or not a VirtualLineConnection.
		/// </summary>
		public class CompareVirtualLineChildIndex : System.Collections.IComparer
		{
			public CompareVirtualLineChildIndex()
			{
			}

			public int Compare( object x, object y )
			{
				VirtualLineConnection xVlc = x as VirtualLineConnection;
				VirtualLineConnection yVlc = y as VirtualLineConnection;
				if ( xVlc == null || yVlc == null ) throw new System.ArgumentException();

				if ( xVlc.VirtualLine.ChildIndex < yVlc.VirtualLine.ChildIndex )
					return -1;
				if ( yVlc.VirtualLine.ChildIndex < xVlc.VirtualLine.ChildIndex )
					return 1;
				return 0;
			}
		}

		/// <summary>
		/// Orders connections by the name GetName returns for the TSP flag given at construction.
		/// </summary>
		public class CompareVirtualLineName : System.Collections.IComparer
		{
			private readonly bool m_isTSP;

			public CompareVirtualLineName( bool a_isTSP = false )
			{
				m_isTSP = a_isTSP;
			}

			public int Compare( object x, object y )
			{
				VirtualLineConnection xVlc = x as VirtualLineConnection;
				VirtualLineConnection yVlc = y as VirtualLineConnection;
				if ( xVlc == null || yVlc == null ) throw new System.ArgumentException();

				return String.Compare( xVlc.VirtualLine.GetName( m_isTSP ), yVlc.VirtualLine.GetName( m_isTSP ) );
			}
		}

		/// <summary>
		/// Parent connections come first, ordered by ChildIndex; among the rest, TAPI virtual lines
		/// come before other types. Ties at either level fall back to the name, so two parents with
		/// equal ChildIndex are ordered by name.
		/// </summary>
		public class CompareVirtualLineDefault : System.Collections.IComparer
		{
			private readonly bool m_isTSP;

			public CompareVirtualLineDefault( bool a_isTSP=false )
			{
				m_isTSP = a_isTSP;
			}

			public int Compare( object x, object y )
			{
				VirtualLineConnection xVlc = x as VirtualLineConnection;
				VirtualLineConnection yVlc = y as VirtualLineConnection;
				if ( xVlc == null || yVlc == null ) throw new System.ArgumentException();

				if ( xVlc.Parent && !yVlc.Parent )
					return -1;
				if ( yVlc.Parent && !xVlc.Parent )
					return 1;
				if ( xVlc.Parent )
				{
					if ( xVlc.VirtualLine.ChildIndex < yVlc.VirtualLine.ChildIndex )
						return -1;
					if ( yVlc.VirtualLine.ChildIndex < xVlc.VirtualLine.ChildIndex )
						return 1;
				}
				else
				{
					if ( xVlc.VirtualLine.VirtualLineType == enumVirtualLineType.TapiVirtualLine &&
						 yVlc.VirtualLine.VirtualLineType != enumVirtualLineType.TapiVirtualLine )
						return -1;
					if ( yVlc.VirtualLine.VirtualLineType == enumVirtualLineType.TapiVirtualLine &&
						 xVlc.VirtualLine.VirtualLineType != enumVirtualLineType.TapiVirtualLine )
						return 1;
				}

				return String.Compare( xVlc.VirtualLine.GetName( m_isTSP ), yVlc.VirtualLine.GetName( m_isTSP ) );
			}
		}
	} // class


} // namespace
