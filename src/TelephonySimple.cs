/*
 * Implements ITelephonyRemote as one shared instance. It turns a caller's user GUID, line address,
 * line ID or call key into virtual lines and lines on one connection that is created on demand.
 * Call, feature, forwarding, agent and conference operations then run on the line it finds. Most
 * int-returning interface methods catch every exception and return the code from
 * LastErrorTable.AddError, while the Task-returning ones mostly let exceptions fault the task.
 * Init must run first: it sets m_root, extends the event filter used to open lines and starts a
 * timer that closes lines idle for over five minutes, tracked in m_lastLineAccess.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

using CALBEREL.Atlas;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Security;
using Telephony = CALBEREL.Atlas.Telephony;
using Conf = CALBEREL.Atlas.Telephony.Conference;


namespace CALBEREL.Atlas.Telephony {
using FSEVT = FreeSwitch.Native.FSEVT;

public class TelephonySimple : IntSimple, ITelephonyRemote {

	/// <summary>
	/// Hands out the singleton typed only as the remote interface.
	/// </summary>
	public static ITelephonyRemote TelephonyRemote { get { return Instance; } }

	/// <summary>
	/// The only instance, because the constructor is private.
	/// </summary>
	public static readonly TelephonySimple Instance = new TelephonySimple();

	/// <summary>
	/// Holds exceptions caught by the interface methods. AddError returns the integer that the
	/// method hands back, and GetError reads an entry back by id.
	/// </summary>
	public readonly LastErrorTable LastErrorTable = new();

	/// <summary>
	/// Module root, set by Init. It supplies the conference line, the proxy tables and the PBX
	/// proxies, and stays null until Init runs.
	/// </summary>
	private TelephonyModuleInfo m_root;

	/// <summary>
	/// Filter passed to every line Open(m_eventFilter) call in this class. Init ORs in agent-change
	/// events and the FreeSwitch CUSTOM event class.
	/// </summary>
	private readonly ATTEventFilter	m_eventFilter = new();

	/// <summary>
	/// Fires every five minutes once Init starts it. Its handler closes lines that have not been
	/// used recently.
	/// </summary>
	private readonly System.Timers.Timer m_cleanUpTimer = new System.Timers.Timer();
	/// <summary>
	/// Last access time, in UTC, of each line opened or reused here. DateTime.MaxValue marks an
	/// entry the cleanup already closed or flagged. Such an entry is never picked again until
	/// AddLineAccess overwrites it.
	/// </summary>
	private readonly ConcurrentDictionary<IATTLine,DateTime> m_lastLineAccess = new();

	/// <summary>
	/// Shared empty, read-only result that FindLines returns instead of null.
	/// </summary>
	private static IReadOnlyList<IATTLine> s_emptyLines = new List<IATTLine>().AsReadOnly();

	/// <summary>
	/// The base gets no connection and a null license, and VerifyConnection builds the real
	/// connection later. The Elapsed handler is attached here, so repeated Init calls do not attach
	/// it twice.
	/// </summary>
	private TelephonySimple()
		: base(null, ATTLicense.Null) {
		m_cleanUpTimer.Elapsed += m_cleanUpTimer_Elapsed;
		}

	/// <summary>
	/// Must run before any method that reads m_root. The |= adds event flags without clearing ones
	/// already set. With a five-minute interval and a five-minute idle threshold, a line last used
	/// at 0:00:01 survives the 5:00 tick (cutoff 0:00) and is closed at the 10:00 tick.
	/// </summary>
	public void Init(TelephonyModuleInfo a_root) {
		m_root = a_root;
		m_eventFilter.AgentChangeFilter |= enumAgentChange.Event;
		m_eventFilter.EventFilter |= (enumEventFilter)FSEVT.CUSTOM;
		this.m_cleanUpTimer.Interval = TimeSpan.FromMinutes(5).TotalMilliseconds;
		this.m_cleanUpTimer.Start();
		}

	/// <summary>
	/// Connects eagerly, but only logs a failure. Every lookup calls VerifyConnection again, so a
	/// later request retries the connect.
	/// </summary>
	public void Start() {
		try {
			VerifyConnection();
			}
		catch ( Exception ex ) {
			Log.Module.WARNING(ex);
			}
		}

	/// <summary>
	/// Stops the cleanup timer and forgets all access times, then disconnects through the protected
	/// Shutdown. Any exception is swallowed.
	/// </summary>
	public void Shutdown( enumServiceChangeReason a_reason ) {
		try {
			m_cleanUpTimer.Stop();
			m_lastLineAccess.Clear();
			Shutdown();
			}
		catch {
			}
		}

	/// <summary>
	/// Works on a ToList snapshot of entries older than the cutoff. For each one it re-checks the
	/// stored time inside the AddOrUpdate update delegate. A line used again since the snapshot
	/// carries a newer time, fails dt &lt; dtClose and stays open. Closed lines are parked at
	/// MaxValue. Lines whose check or Close throws are collected for a second pass.
	/// </summary>
	private void m_cleanUpTimer_Elapsed( object sender, ElapsedEventArgs e ) {
		// close all lines last accessed more then 5 minutes ago
		var dtClose = DateTime.UtcNow - TimeSpan.FromMinutes(5);
		var verify = new List<IATTLine>();
		// The snapshot lets the loop change the dictionary while it iterates.
		foreach ( var it in m_lastLineAccess.Where(x => x.Value<dtClose).ToList() ) {
			try {
				// line accessed since last run?
				if ( it.Key.IsOpen )
					m_lastLineAccess.AddOrUpdate(it.Key, DateTime.MaxValue, (line,dt) => {
						// ConcurrentDictionary may run this update delegate more than once under
						// contention, which is why the open state and the age are checked again
						// here rather than trusted from the snapshot.
						try {
							// A line that is already closed, or that was used since the snapshot,
							// keeps its stored time.
							if ( line.IsOpen && dt < dtClose ) {
								line.Close();
								// Parking at MaxValue keeps the entry but removes it from later
								// sweeps until the line is used again.
								return DateTime.MaxValue;
								}
							return dt;
							}
						catch {
							// A failing Close queues the line for the membership check below.
							verify.Add(it.Key);
							return DateTime.MaxValue;
							}
						}
						);
				}
			catch {
				// close if all virtual lines connections are closed
				m_lastLineAccess.AddOrUpdate(it.Key, DateTime.MaxValue, (line,dt) => DateTime.MaxValue);
				// Reached when IsOpen itself throws. The entry is parked at MaxValue and checked
				// below.
				verify.Add(it.Key);
				}
			}
		// Removes an entry only when its line is no longer in its virtual line, or that virtual
		// line is no longer in the connection. Lines still attached stay parked, and errors are
		// ignored.
		foreach ( var it in verify ) {
			try {
				if ( !it.VirtualLine.Contains(it) || !it.VirtualLine.Connection.Contains(it.VirtualLine) )
					m_lastLineAccess.TryRemove(it, out var _);
				}
			catch {
				}
			}
		}


	/// <summary>
	/// A null line is ignored. Any earlier time, including the MaxValue park marker, is
	/// overwritten, so a reused line comes back into the cleanup sweep.
	/// </summary>
	private void AddLineAccess( IATTLine a_line ) {
		if ( a_line == null )
			return;
		var dtAccess = DateTime.UtcNow;
		m_lastLineAccess.AddOrUpdate(a_line, dtAccess, (line,dt) => dtAccess);
		}

	/// <summary>
	/// Runs under m_muxConnection. A new connection gets its handlers and license and is connected
	/// before it is assigned to m_connection. If Connect throws, the field stays null and the next
	/// call starts over. An existing connection that has dropped is only reconnected.
	/// </summary>
	[SuppressMessage("Critical Code Smell", "S2737:\"catch\" clauses should do more than rethrow", Justification = "<Pending>")]
	protected override void VerifyConnection() {
		lock ( m_muxConnection ) {
			if ( m_connection == null ) {
				var a_connection = ATTSrvRoot.NewConnection(ATObjectFactory.Instance.ServerObjects, null);
				a_connection.OnDisconnect += EvtOnDisconnect;
				a_connection.OnConnect += EvtOnConnect;
				a_connection.License = new ATTLicense("ATTLicense.TelephonySimple");
				a_connection.Connect();
				// Assigned only after Connect returns, so other callers never see a connection
				// that was never connected.
				m_connection = a_connection;
				return;
				}

			if ( !m_connection.IsConnected ) {
				m_connection.Connect();
				}
			}
		}

	/// <summary>
	/// Detaches both handlers and disconnects if the connection is up. m_connection keeps its
	/// reference, so a later VerifyConnection takes the reconnect branch on the same object.
	/// </summary>
	protected override void Shutdown() {
		lock ( m_muxConnection ) {
			if ( m_connection != null ) {
				m_connection.OnDisconnect -= EvtOnDisconnect;
				m_connection.OnConnect -= EvtOnConnect;
				if ( m_connection.IsConnected ) {
					m_connection.Disconnect();
					}
				}
			}
		}

	/// <summary>
	/// Looks up by address alone, with no user.
	/// </summary>
	protected override IATTVirtualLine FindVirtualLine( string a_sLineAddress ) {
		return FindVirtualLine(null, a_sLineAddress);
		}

	/// <summary>
	/// Returns virtual lines in one of three ways. With a user, it queries all of that user's
	/// lines; an address starting with "!" then keeps only lines whose primary line matches the
	/// number after the "!". A plain address is not filtered here. With no user but an address, an
	/// empty string gives an empty list, "!" queries by call number, and anything else queries by
	/// address. With neither, it queries the authenticated client's own lines.
	/// </summary>
	private List<IATTVirtualLine> FindVirtualLines( ATGuid? a_guidUser, string a_sLineAddress, ATTQueryFilter? a_query = null ) {
		List<IATTVirtualLine> lines;
		if ( a_guidUser.HasValue ) {
			lines = m_connection.QueryEx(a_guidUser.Value, a_query??ATTQueryFilter.All);
			// filter addresses
			if ( !String.IsNullOrEmpty(a_sLineAddress) ) {
				if ( a_sLineAddress.StartsWith("!") ) {
					var cno = new ATTCallNumber(a_sLineAddress.Substring(1));
					// Iterates over a copy so that Remove on the original list is allowed.
					foreach ( var line in lines.ToList() )
						if ( line.PrimaryLine==null || !cno.Compare(line.PrimaryLine.Address) )
							lines.Remove(line);
					}
				// For the two well-known system identities, an empty user result is retried with
				// no user. That makes the address search cover every user's lines. The retry takes
				// the address branch, which does not recurse again.
				if ( lines.Count == 0 ) {
					var cl = ATAuthenticationServices.ClientIdentity;
					if ( cl != null && (cl.UserGuid == ATServices.UserXSSystemGuid || cl.UserGuid == ATServices.UserXSExternalSystemAccessGuid) ) {
						return FindVirtualLines(null, a_sLineAddress, a_query);
						}
					}
				}
			}

		else if ( a_sLineAddress != null ) {
			// An empty address is distinct from null. Null with no user means the client's own
			// lines, while empty matches nothing.
			if ( a_sLineAddress.Length == 0 ) {
				lines = new List<IATTVirtualLine>();
				}
			else if ( a_sLineAddress.StartsWith("!") ) {
				lines = m_connection.QueryEx(new ATTCallNumber(a_sLineAddress.Substring(1)), false, a_query ?? ATTQueryFilter.LinesTelephony);
				}
			else {
				lines = m_connection.QueryEx(a_sLineAddress, ATTQueryFilter.LinesTelephony);
				}
			}

		else {
			// Neither a user nor an address was given, so the caller's own identity decides which
			// lines are returned.
			lines = m_connection.QueryEx(ATAuthenticationServices.ClientIdentity.UserGuid, a_query ?? ATTQueryFilter.All);
			}
		return lines;
		}

	/// <summary>
	/// Chooses one virtual line. An explicit virtual-line GUID wins, and it must belong to the user
	/// when one is given. Otherwise it searches the list from FindVirtualLines, trying the user's
	/// main line first when asked. With a_filter set, a miss returns null instead of throwing;
	/// FindLine relies on that to end its candidate loop.
	/// </summary>
	protected IATTVirtualLine FindVirtualLine( ATGuid? a_guidUser, string a_sLineAddress, bool a_bInit = true, ATGuid? a_virtualLine = null, bool a_mainLine = false, ATTQueryFilter? a_query = null, Func<IATTVirtualLine,bool> a_filter = null ) {
		VerifyConnection();
		IATTVirtualLine virtualLine;
		if ( a_virtualLine != null ) {
			virtualLine = m_connection.Find(a_virtualLine.Value);
			// Ownership check: the virtual line's Parent must equal the requested user.
			if ( virtualLine == null || (a_guidUser!=null && a_guidUser.Value!=virtualLine.Parent) )
				throw new ATTCallException(ResX.Ids_Ex_call_NoLineForUserObj);
			if ( a_bInit && !virtualLine.IsInitialized )
				virtualLine.Init();
			if ( a_filter!=null && !a_filter.Invoke(virtualLine) )
				return null;
			return virtualLine;
			}
		var lstVirtual = FindVirtualLines(a_guidUser, a_sLineAddress, a_query);
		// Empty result: null when filtering, otherwise an error naming the address when one was
		// given.
		if ( lstVirtual.Count == 0 ) {
			if ( a_filter != null )
				return null;
			if ( a_sLineAddress != null )
				throw new ATTCallException(ResX.Ids_Ex_call_NoLineForAddressObj(a_sLineAddress));
			throw new ATTCallException(ResX.Ids_Ex_call_NoLineForUserObj);
			}

		// main line
		bool? res;
		// In main-line mode every candidate is initialized and the first UserMainLine that passes
		// the filter wins. Without a filter, a missing main line throws. With a filter, the search
		// falls through to the ordinary scan below.
		if ( a_mainLine && a_guidUser!=null ) {
			// user main line
			foreach ( var line in lstVirtual ) {
				if ( !line.IsInitialized )
					line.Init();
				if ( line.UserMainLine && ((res=a_filter?.Invoke(line))??true) ) {
					return line;
					}
				}
			if ( a_filter == null )
				throw new ATTCallException(ResX.Ids_Ex_call_NoLineForUserObj);
			}

		// user is parent
		for ( int n=0; n<lstVirtual.Count; ++n ) {
			IATTVirtualLine line = lstVirtual[n];
			// For a bare request with no user and no address, lines on which the user is not
			// parent are skipped.
			if ( !line.ParentUser && a_guidUser==null && a_sLineAddress==null )
				continue;	// only user
			// The filter is checked before Init to skip lines cheaply, and again after Init.
			// FindLine's working filter, for example, accepts every uninitialized line and can
			// only rule one out by GUID once it is initialized.
			if ( a_filter!=null && !(res=a_filter.Invoke(line)).GetValueOrDefault(true) )
				continue;	// filter
			if ( a_bInit && !line.IsInitialized )
				line.Init();
			if ( a_filter!=null && !(res=a_filter.Invoke(line)).GetValueOrDefault(true) )
				continue;	// filter
			return line;
			}

		// Every candidate was rejected, so the result follows the same null-or-throw rules as an
		// empty list.
		if ( a_filter != null )
			return null;
		if ( a_sLineAddress != null )
			throw new ATTCallException(ResX.Ids_Ex_call_NoLineForAddressObj(a_sLineAddress));
		throw new ATTCallException(ResX.Ids_Ex_call_NoLineForUserObj);
		}

	/// <summary>
	/// Queries by provider string and returns the first match without initializing it. It does not
	/// call VerifyConnection, so the caller must do that first, as FindConferenceLineAsync does.
	/// </summary>
	protected IATTVirtualLine FindVirtualLine( ATGuid? a_guidUser, bool a_bInit, string a_provider ) {
		if ( String.IsNullOrEmpty(a_provider) )
			throw new ATTCallException(ResX.Ids_Ex_call_NoLineForUserObj);
		var arr = m_connection.Query(a_provider, a_guidUser);
		if ( arr.Count == 0 )
			throw new ATTCallException(ResX.Ids_Ex_call_NoLineForUserObj);
		return (IATTVirtualLine)arr[0];
		}

	/// <summary>
	/// Resolves by line ID or address with no user.
	/// </summary>
	protected override IATTLine FindLine( string a_lineID, string a_sLineAddress, bool a_bOpenLine ) {
		return FindLine(a_lineID, null, a_sLineAddress, a_bOpenLine);
		}

	/// <summary>
	/// Returns a line from a "virtual|line" ID or from a search. With no filter and no query,
	/// InitLineFilter may rewrite a pseudo address into a query plus a line filter. With a filter,
	/// each outer pass asks FindVirtualLine for a virtual line not yet tried. A candidate that is
	/// out of service or fails the filter is recorded and the search repeats until none is left.
	/// Without a filter, the first candidate is final and being out of service throws.
	/// </summary>
	[SuppressMessage("Major Code Smell", "S2589:Boolean expressions should not be gratuitous", Justification = "<Pending>")]
	protected IATTLine FindLine( string a_lineID, ATGuid? a_guidUser, string a_sLineAddress, bool a_bOpenLine, ATGuid? a_virtualLine = null, ATGuid? a_line = null, bool a_mainLine = false, ATTQueryFilter? a_query = null, Func<IATTLine,bool> a_filter = null ) {
		if ( a_filter==null && a_query==null ) {
			a_filter = this.InitLineFilter(a_guidUser, ref a_sLineAddress, out a_query);
			}
		IATTVirtualLine virtualLine = null;
		IATTLine line = null;
		Func<IATTVirtualLine,bool> filterWork = null;
		HashSet<ATGuid> vLineFilterGuids = null;
		while ( true ) {
			line = null;
			ATGuid[] ids;
			bool? res;
			// The explicit ID path skips the search entirely, so the filter is never used and
			// filterWork stays null.
			if ( this.ParseLineID(a_lineID, out ids) ) {
				// virtual line and line ID?
				VerifyConnection();
				virtualLine = m_connection.Find(ids[0]);
				if ( virtualLine == null )
					throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);
				if ( !virtualLine.IsInitialized )
					virtualLine.Init();
				line = virtualLine.Find(ids[1]);
				if ( line == null )
					throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);
				}
			else {
				// create working filter if a custom filter is set
				if ( (filterWork==null && a_filter!=null) ) {
					vLineFilterGuids = new HashSet<ATGuid>();
					// Accepts any uninitialized virtual line, or an initialized one whose GUID has
					// not been tried yet.
					filterWork = ( vl ) => vl != null && (!vl.IsInitialized || !vLineFilterGuids.Contains(vl.Guid));
					}

				// find virtual lines
				//
				while ( true ) {
					// On re-entry the previous candidate is marked as tried. Without a filter the
					// loop stops here, so a first candidate with no usable line leaves line null
					// and leads to an exception.
					if ( virtualLine != null ) {
						// last virtual line filter unsatisfied?? (if any filter)
						if ( filterWork == null )
							break;
						vLineFilterGuids.Add(virtualLine.Guid);
						}

					// find next virtual line
					virtualLine = FindVirtualLine(a_guidUser, a_sLineAddress, true, a_virtualLine, a_mainLine, a_query, filterWork);
					if ( virtualLine == null )
						break;

					// A virtual line with no lines moves on to the next candidate, or ends the
					// search when there is no filter.
					if ( virtualLine.Count == 0 )
						continue;

					// An explicit line GUID must be found inside this virtual line.
					if ( a_line != null ) {
						if ( (line = virtualLine.Find(a_line.Value)) == null )
							continue;
						}

					else if ( a_guidUser != null && a_sLineAddress != null ) {
						// With both a user and an address, the address picks the line inside the
						// virtual line, where "!" again means compare by call number.
						if ( a_sLineAddress.StartsWith("!") )
							line = virtualLine.Find(new ATTCallNumber(a_sLineAddress.Substring(1)), false, enumLineTypes.Any);
						else
							line = virtualLine.Find(a_sLineAddress, enumLineTypes.Any);
						if ( line == null )
							continue;
						}

					// no address or user search: first line of user
					else if ( (line = virtualLine[0]) == null )
						continue;

					// line filter satisfied?? (if any filter)
					if ( filterWork == null ) 
						break;
					// Line-level filter. A failure loops back, marks this virtual line and asks
					// for another.
					if ((res=a_filter(line)).GetValueOrDefault(true) )
						break;
					}

				// Picks the error by what was asked for. An explicit line GUID, or a bare request
				// with nothing specified, gives an invalid-line error; an address gives no line
				// for that address; otherwise no line for the user.
				if ( line == null ) {
					if ( a_line!=null || (a_guidUser==null && a_sLineAddress==null && a_filter==null) )
						throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);
					if ( a_sLineAddress != null )
						throw new ATTCallException(ResX.Ids_Ex_call_NoLineForAddressObj(a_sLineAddress));
					throw new ATTCallException(ResX.Ids_Ex_call_NoLineForUserObj);
					}
				}

			// open line and? wait for in-service
			// wait-for-(any)-service (open but does not wait, if op-state is InService, WaitForInservice couldt run into timeout)
			var bOutOfService = false;
			// A closed line that must be opened has its access recorded, is opened with the shared
			// event filter and is awaited until in service. An already open line has its access
			// recorded and must report a service status and be in service.
			if ( !line.IsOpen & a_bOpenLine ) {
				AddLineAccess(line);
				line.Open(m_eventFilter);
				if ( !line.WaitInService() )
					bOutOfService = true;
				}
			else if ( a_bOpenLine ) {
				AddLineAccess(line);
				if ( !line.WaitServiceStatus() || !line.IsInService )
					bOutOfService = true;
				}

			// line not available
			if ( bOutOfService ) {
				// With a filter, an unusable line just moves the search on. Otherwise it is an
				// error naming the line's address.
				if ( filterWork != null )
					continue;
				throw new ATTCallException(ResX.Ids_Ex_call_LineOutOfServiceObj(line.Address));
				}

			// line filter satisfied?? (if any filter)
			if ( filterWork == null )	// no filter
				break;
			// Checked again after opening. The agent filter, for example, passes every closed line
			// at the earlier check and only evaluates Agent.IsEnabled once the line is open.
			if ((res=a_filter(line)).GetValueOrDefault(true))	// or line filter satisfied
				break;
			}
		return line;
		}

	/// <summary>
	/// Collects the first line of each of the user's virtual lines. When asked, each is opened, but
	/// its service state is not checked. The filter decides which are kept, and in main-line mode
	/// main lines go to the front. An empty result returns s_emptyLines or throws when a_throw is
	/// set.
	/// </summary>
	protected IReadOnlyList<IATTLine> FindLines( ATGuid a_guidUser, bool a_bOpenLine, bool a_mainLine = false, ATTQueryFilter? a_query = null, Func<IATTLine,bool> a_filter = null, bool a_throw = false ) {
		VerifyConnection();

		var lstVirtual = FindVirtualLines(a_guidUser, null, a_query);
		// No virtual lines at all: throw or return the shared empty list.
		if ( lstVirtual?.Count == 0 ) {
			if ( a_throw )
				throw new ATTCallException(ResX.Ids_Ex_call_NoLineForUserObj);
			return s_emptyLines;
			}

		bool? res;
		List<IATTLine> lines = null;
		foreach ( var line in lstVirtual ) {
			if ( !line.IsInitialized )
				line.Init();
			if ( line.Count == 0 )
				continue;
			var pline = line[0];
			if ( pline == null )
				continue;

			// open line and wait for in-service
			// wait-for-(any)-service (open but does not wait, if op-state is InService, WaitForInservice couldt run into timeout)
			if ( !pline.IsOpen & a_bOpenLine ) {
				// The access time is recorded before opening, as in FindLine, so the cleanup timer
				// covers these lines too.
				AddLineAccess(pline);
				pline.Open(m_eventFilter);
				pline.WaitInService();
				}
			else if ( a_bOpenLine ) {
				AddLineAccess(pline);
				pline.WaitServiceStatus();
				}
			// Example: lines A (normal), M (main), B gives [A], then Insert(0) makes [M, A], then
			// Add makes [M, A, B]. FindAgentLine takes the first entry, so a main line wins.
			if ( a_mainLine && line.UserMainLine && ((res=a_filter?.Invoke(pline))??true) ) {
				if ( lines == null )
					lines = new List<IATTLine>{pline};
				else
					lines.Insert(0, pline);
				continue;
				}

			// line filter satisfied?? (if any filter)
			if ( (res=a_filter?.Invoke(pline))??true ) {
				if ( lines == null )
					lines = new List<IATTLine>{pline};
				else if ( a_mainLine && line.UserMainLine )
					lines.Insert(0, pline);
				else
					lines.Add(pline);
				}
			}

		// An empty list after filtering is an error only when the caller asked for one.
		if ( lines == null && a_throw )
			throw new ATTCallException(ResX.Ids_Ex_call_NoLineForUserObj);

		return lines ?? s_emptyLines;
		}

	/// <summary>
	/// Finds the user's virtual line for the "fs;conference" provider and takes its line at index 0
	/// as a conference line. When asked, it opens that line and ignores any open failure. It runs
	/// synchronously up to the await, and the callers here block on .Result.
	/// </summary>
	protected async Task<Conf.ATTConferenceLine> FindConferenceLineAsync( ATGuid? a_guidUser, bool a_openLine = false ) {
		VerifyConnection();

		var virtualLine = FindVirtualLine(a_guidUser, false, "fs;conference");
		if ( !virtualLine.IsInitialized )
			virtualLine.Init();
		var cline = virtualLine.GetAt<Conf.ATTConferenceLine>(0);
		if ( cline == null )
			throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);

		// open line
		if ( a_openLine ) {
			try {
				if ( !cline.IsOpen )
					await cline.OpenAsync().ConfigureAwait(false);
				}
			catch {
				}
			}

		return cline;
		}

	/// <summary>
	/// Parses a call key into a tag (written to a_key) and GUIDs, then walks from virtual line to
	/// line to call. An unparsable key, an unknown virtual line or line, or a closed line when
	/// a_bOpenLine is false gives null. When opening is requested, a line that does not come into
	/// service throws.
	/// </summary>
	private IATTCall FindCallFromKey(string a_keyCall, out string a_key, bool a_bOpenLine)
		{
		ATGuid guidCall, guidLine, guidVLine, guidSession;
		if ( !Services.ParseCallKey(a_keyCall, out a_key, out guidCall, out guidLine, out guidVLine, out guidSession) )
			return null;
		VerifyConnection();
		var vLine = m_connection.Find(guidVLine);
		if ( vLine == null )
			return null;
		if ( !vLine.IsInitialized )
			vLine.Init();
		var pLine = vLine.Find(guidLine);
		if ( pLine == null )
			return null;
		if ( !pLine.IsOpen ) {
			if ( a_bOpenLine ) {
				AddLineAccess(pLine);
				pLine.Open(m_eventFilter);
				if ( !pLine.WaitInService() )
					throw new ATTCallException(ResX.Ids_Ex_call_LineOutOfServiceObj(pLine.Address));
				}
			else
				return null;
			}
		else if ( a_bOpenLine ) {
			AddLineAccess(pLine);
			if ( !pLine.WaitServiceStatus() || !pLine.IsOpen )
				throw new ATTCallException(ResX.Ids_Ex_call_LineOutOfServiceObj(pLine.Address));
			}
		return pLine.Find(guidCall);
		}

	/// <summary>
	/// Looks up a stored exception by id and maps it to a telephony error code and its message. An
	/// unknown id or any failure returns false with 0 and an empty string.
	/// </summary>
	bool ITelephonyRemote.GetError(int a_nID, out int a_nTelErrorCode, out string a_sDescription) {
		a_nTelErrorCode = 0;
		a_sDescription = "";
		try {
			if ( !LastErrorTable.GetError(a_nID, out var ex) )
				return false;
			a_nTelErrorCode = (int)ATTCommonException.TelErrorFromException(ex);
			a_sDescription = ex.Message;
			}
		catch {
			return false;
			}
		return true;
		}

	int ITelephonyRemote.SetLicenseKey(string a_key, string a_interface , bool a_internal ) {
		return 0;
		}

	/// <summary>
	/// Opens the line. If a call is already in Dialtone state, the number is dialled into it
	/// instead of starting a new call. Otherwise the line must be on-hook and not flagged as a
	/// monitor device. The call GUID is created here, so the caller gets the handle and a key
	/// tagged "MakeCall" straight away.
	/// </summary>
	int ITelephonyRemote.MakeCall(ATGuid? a_guidUser, string a_sLineAddress, string a_number, bool a_bIncognito, string a_sUserUserInfo, out ATGuid a_guidNewCall, out string a_keyNewCall, bool a_bEnableException) {
		a_guidNewCall = ATGuid.EmptyGuid();
		a_keyNewCall = null;
		try {
			IATTLine pLine = FindLine(null, a_guidUser, a_sLineAddress, true);

			// existing call?
			var calls = (ATTCallList)pLine.Calls(enumSortMode.Name, true).Filter(enumCallStates.Dialtone);
			if ( calls.Count > 0 ) {
				var call = calls[0];
				call.Dial(new ATTCallNumber(a_number));
				a_guidNewCall = call.Guid;
				// DropCall accepts only keys tagged "MakeCall" or "MakeAssistedCall".
				a_keyNewCall = Services.BuildCallKey("MakeCall", pLine, call.Guid);
				return 0;
				}

			var guidCall = ATGuid.NewGuid();
			var oParam = new ATTMakeCallParams {
				Incognito = a_bIncognito,
				UserUserInfo = a_sUserUserInfo,
				};

			// Rejects lines that are busy or that carry the Monitor device flag.
			if ( pLine.State!=enumLineStates.Onhook || (pLine.Flags & enumDeviceFlags.Monitor)!=0 )
					throw new ATTCallException(ResX.Ids_Ex_call_LineNotOnhookObj);

			pLine.MakeCall(guidCall, new ATTCallNumber(a_number), oParam);
			a_guidNewCall = guidCall;
			a_keyNewCall = Services.BuildCallKey("MakeCall", pLine, guidCall);
			return 0;
			}
		catch (Exception ex) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		}

	/// <summary>
	/// Opens the line named in the key and checks the key's tag. A call already Idle is left alone,
	/// and 0 is still returned.
	/// </summary>
	int ITelephonyRemote.DropCall(ATGuid? a_guidUser, string a_keyCall, bool a_bEnableException) {
		try {
			IATTCall call = FindCallFromKey(a_keyCall, out var sCall, true);
			if ( call == null )
				throw new ATTCallException(ResX.Ids_Ex_call_InvalidHandleObj);

			if ( sCall != "MakeCall" && sCall != "MakeAssistedCall" )
				throw new ATTCallException(ResX.Ids_Ex_call_InvalidStateObj);

			if ( call.State != enumCallStates.Idle ) {
				call.Drop();
				}
			}
		catch (Exception ex) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Both numbers are parsed relative to the line. B equal to the line's own address, or A equal
	/// to B, is rejected. When A is the line's own address this is a plain MakeCall to B, and its
	/// key is retagged so CancelPredictiveCall accepts it.
	/// </summary>
	int ITelephonyRemote.MakePredicitveCall(ATGuid? a_guidUser, string a_sLineAddress, string a_numberA, string a_numberB, bool a_bIncognito, string a_sUserUserInfo, out ATGuid a_guidNewCall, out string a_keyNewCall, bool a_bEnableException) {
		a_guidNewCall = ATGuid.EmptyGuid();
		a_keyNewCall = null;
		try {
			IATTLine pLine = FindLine(null, a_guidUser, a_sLineAddress, true);

			var cnoA = new ATTCallNumber(a_numberA, pLine);
			var cnoB = new ATTCallNumber(a_numberB, pLine);
			var cno = new ATTCallNumber(pLine.Address, pLine);
			if ( cno==cnoB || cnoA==cnoB )
				throw new ATTCallException(ResX.Ids_Ex_call_MakePredicitveCallToOwnAddressObj);

			if ( cno == cnoA ) {
				// trivia: line address as callA -> just make a normal call
				var resBack = ((ITelephonyRemote)this).MakeCall(a_guidUser, a_sLineAddress, a_numberB, a_bIncognito, a_sUserUserInfo,
					out a_guidNewCall, out a_keyNewCall, a_bEnableException);
				// The key is retagged only on success, because on failure a_keyNewCall is null.
				if ( resBack == 0 )
					a_keyNewCall = Services.EditCallKey(a_keyNewCall, "MakePredicitveCall");
				return resBack;
				}

			var guidCall = ATGuid.NewGuid();
			var oParam = new ATTMakeCallParams {
				Incognito = a_bIncognito,
				UserUserInfo = a_sUserUserInfo,
				};

			if ( pLine.State!=enumLineStates.Onhook || (pLine.Flags & enumDeviceFlags.Monitor)!=0 )
					throw new ATTCallException(ResX.Ids_Ex_call_LineNotOnhookObj);

			pLine.MakePredictiveCall(guidCall, cnoA, cnoB, oParam);
			a_guidNewCall = guidCall;
			a_keyNewCall = Services.BuildCallKey("MakePredicitveCall", pLine, guidCall);
			return 0;
			}
		catch (Exception ex) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		}

	/// <summary>
	/// Does not open the line, so a key whose line is closed reports call not found.
	/// </summary>
	int ITelephonyRemote.CancelPredictiveCall(ATGuid? a_guidUser, string a_keyCall, bool a_bEnableException) {
		try {
			IATTCall call = FindCallFromKey(a_keyCall, out var sCall, false);
			if ( call == null )
				throw new ATTCallException(ResX.Ids_Ex_call_CancelPredictiveCallNotFoundObj);

			if ( sCall != "MakePredicitveCall" )
				throw new ATTCallException(ResX.Ids_Ex_call_InvalidStateObj);

			if ( call.State != enumCallStates.Idle ) {
				call.Drop();
				}
			}
		catch (Exception ex) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Uses the same own-address checks as the predictive call. When A is the line's own address it
	/// falls back to MakeCall to B, with incognito set exactly when no CLIP number is given.
	/// </summary>
	int ITelephonyRemote.MakeAssistedCall(ATGuid? a_guidUser, string a_sLineAddress, string a_numberA, string a_numberB, string a_sNumberCLIP, int a_nAssistedDialFlags, int a_secondsAssistedDialTimeout, string a_sUserUserInfo, out ATGuid a_guidNewCall, out string a_keyNewCall, bool a_bEnableException) {
		a_guidNewCall = ATGuid.EmptyGuid();
		a_keyNewCall = null;
		try {
			IATTLine pLine = FindLine(null, a_guidUser, a_sLineAddress, true);

			var cnoA = new ATTCallNumber(a_numberA, pLine);
			var cnoB = new ATTCallNumber(a_numberB, pLine);
			var cno = new ATTCallNumber(pLine.Address, pLine);
			if ( cno==cnoB || cnoA==cnoB )
				throw new ATTCallException(ResX.Ids_Ex_call_MakePredicitveCallToOwnAddressObj);

			if ( cno == cnoA ) {
				// trivia: line address as callA -> just make a normal call
				return ((ITelephonyRemote)this).MakeCall(a_guidUser, a_sLineAddress, a_numberB, string.IsNullOrEmpty(a_sNumberCLIP),
					a_sUserUserInfo, out a_guidNewCall, out a_keyNewCall, a_bEnableException);
				}

			var guidCall = ATGuid.NewGuid();
			var oParam = new ATTMakeCallParams {
				UserUserInfo = a_sUserUserInfo,
				};

			pLine.MakeAssistedCall(guidCall, cnoA, cnoB, oParam);
			a_guidNewCall = guidCall;
			a_keyNewCall = Services.BuildCallKey("MakeAssistedCall", pLine, guidCall);
			}
		catch (Exception ex) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Finds a configured PBX line by address, or by the hash of the number after "!". Exactly one
	/// match is required, and its PBX proxy must be in service. The feature is then set through the
	/// PBX with PassThroughDevice naming the configured line address. An empty address gives an
	/// empty query and so a "no line" error.
	/// </summary>
	void SetLineFeaturePassThrough( string a_sLineAddress, enumFeatures a_nFeature, enumFeatureStates a_nState ) {
		System.Collections.ArrayList query;
		if ( String.IsNullOrEmpty(a_sLineAddress) )
			query = new();
		else if ( a_sLineAddress.StartsWith("!") )
			query = Config.TelephonyConfigManager.Instance.PBXLineManager.ACSys_Query(Config.ATTPBXLineQueryParam.QueryCnoHash, new ATTCallNumber(a_sLineAddress.Substring(1)).GetCnoHash());
		else
			query = Config.TelephonyConfigManager.Instance.PBXLineManager.ACSys_Query(Config.ATTPBXLineQueryParam.QueryAddress, a_sLineAddress);
		// No match and several matches are reported as different errors, so an ambiguous address
		// is never guessed.
		if ( query.Count == 0 )
			throw new ATTSrvException(ResX.Ids_Ex_call_NoLineForAddressObj(a_sLineAddress));
		if ( query.Count > 1 )
			throw new ATTSrvException(ResX.Ids_Ex_config_VirtualLineAutoConfigAmbiguousObj(a_sLineAddress));
		var line = (Config.ATTPBXLineObjectSerial)query[0];

		// get pbx
		var pbx = (PhoneCmdProxy)m_root.PhoneCmdProxys[line.PBXGuid];
		if ( pbx==null || !pbx.IsInService )
			throw new ATTSrvException(ResX.Ids_Ex_PBXStateInvalidObj);

		// set feature
		string optionString = "";
		// Builds the option string from the configured line address rather than the caller's text.
		ATTCltRoot.AddOptionString(ref optionString, "PassThroughDevice", line.LineAddress);
		ATTCltRoot.AddOptionString(ref optionString, "AsyncData", "###internal###");
		pbx.PhoneCmd.SetFeature2(-1, a_nFeature, a_nState, null, optionString);
		}

	/// <summary>
	/// Only the FMC_Device feature, requested by one of the two system identities, takes the
	/// pass-through path. That path first tries a normal lookup without opening the line. An open
	/// line sets the feature directly, and a closed one goes through its virtual line proxy's line
	/// connection. Any failure there falls back to the configuration-based PBX path. Everyone else
	/// opens the line and sets the feature on it.
	/// </summary>
	int ITelephonyRemote.SetLineFeature(ATGuid? a_guidUser, string a_sLineAddress, int a_nFeature, int a_nState, bool a_bEnableException) {
		bool bPassThrough = false;
		// pass-through operation, using connection user instead of target user (must be system, FMC serice, FLC?)
		var cl = ATAuthenticationServices.ClientIdentity;
		if ( cl != null && a_nFeature == (int)enumFeatures.FMC_Device )
			if ( cl.UserGuid == ATServices.UserXSSystemGuid || cl.UserGuid == ATServices.UserXSExternalSystemAccessGuid )
				bPassThrough = true;

		try {
			if ( bPassThrough ) {
				try {
					var line = FindLine(null, a_guidUser, a_sLineAddress, false);
					if ( line.IsOpen )
						line.SetFeature((enumFeatures)a_nFeature, (enumFeatureStates)a_nState);
					else {
						var vl = (VirtualLineProxy)m_root.VirtualLineProxys[line.VirtualLine.Guid];
						var lc = vl.FindLC(line.Guid);
						lc.Line.SetFeature((enumFeatures)a_nFeature, (enumFeatureStates)a_nState, null, "###internal###");
						}
					}
				catch {
					SetLineFeaturePassThrough(a_sLineAddress, (enumFeatures)a_nFeature, (enumFeatureStates)a_nState);
					}
				}
			else {
				var line = FindLine(null, a_guidUser, a_sLineAddress, true);
				line.SetFeature((enumFeatures)a_nFeature, (enumFeatureStates)a_nState);
				}
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// The pseudo address "ATTConfernceLine" reads the root conference line's active snapshot and
	/// reports only ConferenceID, and only when it is requested and has data. Any other address
	/// opens the line and reports each supported feature bit that is requested, or all of them when
	/// a_nFeature is null. The four output lists stay parallel.
	/// </summary>
	int ITelephonyRemote.GetLineFeatures(ATGuid? a_guidUser, string a_sLineAddress, int[] a_nFeature , out int[] a_arrFeature , out int[] a_arrState , out bool[] a_arrReadonly , out string[] a_arrData , bool a_bEnableException) {
		a_arrFeature = null;
		a_arrState = null;
		a_arrReadonly = null;
		a_arrData = null;
		try {
			var lstFeature = new ArrayList();
			var lstState = new ArrayList();
			var lstReadonly = new ArrayList();
			var lstData = new ArrayList();
			if ( String.Equals(a_sLineAddress, "ATTConfernceLine") ) {
				// pre-init
				if ( a_guidUser.GetValueOrDefault()!=ATGuid.Empty ) {
					// The result is discarded: the call only finds and opens the user's conference
					// line before the root's conference line is read. Failures reach the outer
					// catch.
					var l = FindConferenceLineAsync(a_guidUser).Result;
					}

				var line = m_root.ConferenceLine;
				if ( line==null )
					throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);

				// get only one (newsetst snapshot)
				foreach ( int n in a_nFeature ) {
					if ( n == (int)enumFeatures.ConferenceID ) {
						try {
							var snapShot = line.ActivePhoneSnapShot;
							if ( snapShot != null ) {
								snapShot.GetFeature(enumFeatures.ConferenceID, out var state, out var data);
								if ( data!=null ) {
									lstFeature.Add((int)enumFeatures.ConferenceID);
									lstState.Add((int)state);
									lstReadonly.Add(true);
									lstData.Add(data.ToString());
									}
								}
							}
						catch {
							}
						}
					}
				}
			else {
				var line = FindLine(null, a_guidUser, a_sLineAddress, true);
				var feat = line.Features;
				var ro = line.FeaturesReadonly;
				// Walks single bits. For example, Features 0b101 adds n=1 and n=4 but skips 2.
				// After 1<<30 the next shift gives a negative int and the loop ends.
				for ( int n=1; n>0; n <<= 1 ) {
					if ( (n & (int)feat) != 0 ) {
						if ( a_nFeature==null || a_nFeature.Contains(n) ) {
							lstFeature.Add(n);
							lstState.Add((int)line.GetFeatureData((enumFeatures)n, out var data));
							lstReadonly.Add((ro & (enumFeatures)n) != 0);
							lstData.Add(data);
							}
						}
					}
				}
			// Nothing found leaves all output arrays null, which is still success.
			if ( lstFeature.Count == 0 )
				return 0;
			a_arrFeature = (int[])lstFeature.ToArray(typeof(int));
			a_arrState = (int[])lstState.ToArray(typeof(int));
			a_arrReadonly = (bool[])lstReadonly.ToArray(typeof(bool));
			a_arrData = (string[])lstData.ToArray(typeof(string));
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Builds a forward list from parallel arrays indexed by a_arrType. The other arrays must be at
	/// least that long. Flags and Mode are both set from the same entry. A null a_arrType passes a
	/// null list. The task is discarded, so errors from the forward update itself are not reported
	/// through the return code.
	/// </summary>
	int ITelephonyRemote.SetLineFeatureForward(ATGuid? a_guidUser, string a_sLineAddress, int[] a_arrType , int[] a_arrState , int[] a_arrFlags , string[] a_arrForwardNumber , string[] a_arrCallerNumber , bool a_bEnableException) {
		try {
			var line = FindLine(null, a_guidUser, a_sLineAddress, true);
			ATTForwardDataList fwd = null;
			if ( a_arrType != null ) {
				fwd = new ATTForwardDataList();
				for ( int n=0; n<a_arrType.Length; ++n ) {
					var fd = new ATTForwardData((enumFeatures)a_arrType[n], (enumFeatureStates)a_arrState[n]) {
						Flags = (enumFeatureForwardFlags)a_arrFlags[n],
						Mode = (enumFeatureForwardFlags)a_arrFlags[n],
						};
					if ( !String.IsNullOrEmpty(a_arrForwardNumber[n]) )
						fd.ForwardNumber = new ATTCallNumber(a_arrForwardNumber[n]);
					if ( !String.IsNullOrEmpty(a_arrCallerNumber[n]) )
						fd.CallerNumber = new ATTCallNumber(a_arrCallerNumber[n]);
					fwd.Add(fd);
					}
				}
			_ = line.SetFeatureForwardAsync(enumFeatures.FastFwd, fwd);
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Flattens the FastFwd forward list into parallel arrays, merging Flags and Mode into one
	/// value per entry. Numbers are written in their default call-number format. No entries leaves
	/// the arrays null.
	/// </summary>
	int ITelephonyRemote.GetLineFeatureForward(ATGuid? a_guidUser, string a_sLineAddress, out int a_nFlags , out bool a_bReadonly , out int[] a_arrType , out int[] a_arrState , out int[] a_arrFlags , out string[] a_arrForwardNumber , out string[] a_arrCallerNumber , bool a_bEnableException) {
		a_nFlags = 0;
		a_bReadonly = true;
		a_arrType = null;
		a_arrState = null;
		a_arrFlags = null;
		a_arrForwardNumber = null;
		a_arrCallerNumber = null;
		try {
			var line = FindLine(null, a_guidUser, a_sLineAddress, true);
			var fwd = line.GetFeatureForward(enumFeatures.FastFwd);
			a_nFlags = (int)line.FeatureForwardFlags;
			a_bReadonly = (line.FeaturesReadonly & enumFeatures.FastFwd)!=0;

			// The forward list is read through a cast to List<ATTForwardData>. If that cast fails,
			// the error reaches the catch below.
			var cnt = fwd!=null ? ((List<ATTForwardData>)fwd).Count : 0;
			if ( cnt > 0 ) {
				a_arrType = new int[cnt];
				a_arrState = new int[cnt];
				a_arrFlags = new int[cnt];
				a_arrForwardNumber = new string[cnt];
				a_arrCallerNumber = new string[cnt];
				for ( int n=0; n<cnt; ++n ) {
					var it = ((List<ATTForwardData>)fwd)[n];
					a_arrType[n] = (int)it.Type;
					a_arrState[n] = (int)it.State;
					a_arrFlags[n] = (int)it.Flags | (int)it.Mode;
					a_arrForwardNumber[n] = it.ForwardNumber?.GetCallNumber();
					a_arrCallerNumber[n] = it.CallerNumber?.GetCallNumber();
					}
				}
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Readonly is derived from the FastFwd bit of FeaturesReadonly, as in GetLineFeatureForward.
	/// </summary>
	int ITelephonyRemote.GetLineFeatureForwardCaps(ATGuid? a_guidUser, string a_sLineAddress, out int a_nFeatures , out int a_nFlags , out bool a_bReadonly , bool a_bEnableException) {
		a_nFeatures = 0;
		a_nFlags = 0;
		a_bReadonly = true;
		try {
			var line = FindLine(null, a_guidUser, a_sLineAddress, true);
			a_nFeatures = (int)line.Features & 48;
			a_nFlags = (int)line.FeatureForwardFlags;
			a_bReadonly = (line.FeaturesReadonly & enumFeatures.FastFwd)!=0;
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Reports a valid address without opening the line, and never treats a miss as an error: no
	/// match returns 0 with a null address. Only the first virtual line is considered. With a user
	/// and an address, the address must match a line inside it. Otherwise the first line's address
	/// is returned, which also covers pseudo addresses that InitLineFilter replaced with null.
	/// </summary>
	int ITelephonyRemote.GetLineAddress(ATGuid? a_guidUser, string a_sLineAddress, out string a_sValidLineAddress , bool a_bEnableException) {
		a_sValidLineAddress = null;
		try {
			VerifyConnection();
			var filter = this.InitLineFilter(a_guidUser, ref a_sLineAddress, out var query);
			var vLines = FindVirtualLines(a_guidUser, a_sLineAddress, query);
			if ( vLines.Count == 0 ) 
				return 0;

			var vLine = vLines[0];
			if ( !vLine.ParentUser && a_guidUser==null && a_sLineAddress==null )
				return 0;	// only user
			if ( !vLine.IsInitialized )
				vLine.Init();
			if ( vLine.Count > 0 ) {
				if ( a_guidUser != null && a_sLineAddress != null ) {
					IATTLine line = null;
					if ( a_sLineAddress.StartsWith("!") )
						line = vLine.Find(new ATTCallNumber(a_sLineAddress.Substring(1)), false, enumLineTypes.Any);
					else
						line = vLine.Find(a_sLineAddress, enumLineTypes.Any);
					if ( line != null )
						a_sValidLineAddress = line.Address;
					}
				else
					a_sValidLineAddress = vLine[0].Address;
				}
			
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Does not open the line. The input number is parsed relative to the line and rendered in the
	/// requested format.
	/// </summary>
	int ITelephonyRemote.TranslateNumber(ATGuid? a_guidUser, string a_sLineAddress, string a_sDisplayNumberIn , int a_nFormatOut , out string a_sNumberOut , bool a_bEnableException) {
		a_sNumberOut = null;
		try {
			var line = FindLine(null, a_guidUser, a_sLineAddress, false);
			var cno = new ATTCallNumber(a_sDisplayNumberIn, line);
			a_sNumberOut = cno.GetCallNumber((enumCallNumberFormat)a_nFormatOut);
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Requires a non-empty user. It blocks to find the user's conference virtual line, whose
	/// Parent becomes the owner passed to SetupConference on the root conference line. Errors come
	/// back as a completed task holding the error code.
	/// </summary>
	Task<int> ITelephonyRemote.StartConference(ATGuid? a_guidUser, Conf.ATTSetupConference a_conference, bool a_bEnableException) {
		try {
			// conference setup requires any user guid
			if ( a_guidUser.GetValueOrDefault()==ATGuid.Empty )
				throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);

			var cline = this.FindConferenceLineAsync(a_guidUser).Result;

			var line = m_root.ConferenceLine;
			if ( line==null )
				throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);
			line.SetupConference(a_conference, cline.VirtualLine.Parent);
			}
		catch ( Exception ex ) {
			return Task.FromResult(LastErrorTable.AddError(ex, a_bEnableException));
			}
		return Task.FromResult(0);
		}

	/// <summary>
	/// Same lookup as StartConference. The room GUID stays null when the root conference line finds
	/// no active conference.
	/// </summary>
	int ITelephonyRemote.FindActiveConferenceByDBGuid(ATGuid? a_guidUser, ATGuid a_conferenceDBGuid, out ATGuid? a_conferenceRoomGuid , bool a_bEnableException) {
		a_conferenceRoomGuid = null;
		try {
			// conference setup requires any user guid
			if ( a_guidUser.GetValueOrDefault()==ATGuid.Empty )
				throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);

			var cline = this.FindConferenceLineAsync(a_guidUser).Result;

			var line = m_root.ConferenceLine;
			if ( line==null )
				throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);
			a_conferenceRoomGuid = line.FindActiveConferenceByDBGuid(cline.VirtualLine.Parent, a_conferenceDBGuid, a_bEnableException);
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// A closed line passes, because its agent state can only be read once it is open. FindLine
	/// re-checks after opening.
	/// </summary>
	private static readonly Func<IATTLine,bool> m_filterAgentLine = ( line ) => line!=null
		? (!line.IsOpen || line.Agent.IsEnabled)  // null line or closed -> could not evaluate; else line enabled as agent
		: false;	// not a line -> filter not satisfied

	/// <summary>
	/// Only FMC lines pass. A null line always fails.
	/// </summary>
	private static readonly Func<IATTLine,bool> m_filterAnyDeviceLine = ( line ) => line!=null
		? (line.IsFmcLine())      // line is an FMC line
		: false;	// not a line -> filter not satisfied

	/// <summary>
	/// Maps the two pseudo addresses to a query and a line filter, and clears the address so no
	/// address match is attempted. For example, "FindFirstAgentLine" gives the LinesAgent query and
	/// the agent filter. This applies only for a real, non-empty user that is not a well-known
	/// system user; all other inputs return null and leave the address unchanged.
	/// </summary>
	private Func<IATTLine,bool> InitLineFilter( ATGuid? a_guidUser, ref string a_sLineAddress, out ATTQueryFilter? a_query ) {
		a_query = null;
		// use special filters only on possible user chain
		if ( String.IsNullOrEmpty(a_sLineAddress) || a_guidUser==null || a_guidUser.Value.IsEmptyGuid || ATServices.IsAnyWellknownUserXS(a_guidUser.Value) )
			return null;
		if ( String.Equals(a_sLineAddress, "FindFirstAnyDeviceLine") ) {
			a_sLineAddress = null;
			a_query = ATTQueryFilter.CallableLinesTelephony;
			return m_filterAnyDeviceLine;
			}
		if ( String.Equals(a_sLineAddress, "FindFirstAgentLine") ) {
			a_query = ATTQueryFilter.LinesAgent;
			a_sLineAddress = null;
			return m_filterAgentLine;
			}
		return null;
		}

	/// <summary>
	/// Does the agent mapping of InitLineFilter without the user checks, so it also applies with no
	/// user.
	/// </summary>
	private Func<IATTLine,bool> InitAgentFilter( ref string a_sLineAddress, out ATTQueryFilter? a_query ) {
		a_query = null;
		if ( String.Equals(a_sLineAddress, "FindFirstAgentLine") ) {
			a_query = ATTQueryFilter.LinesAgent;
			a_sLineAddress = null;
			return m_filterAgentLine;
			}
		return null;
		}

	/// <summary>
	/// For "FindFirstAgentLine", returns the first opened agent line from FindLines, with a main
	/// line first, or null when nothing matches and a_throw is false. The user defaults to the
	/// caller's identity. Any other address uses FindLine, which opens the line and throws on a
	/// miss.
	/// </summary>
	private IATTLine FindAgentLine( ATGuid? a_guidUser, string a_sLineAddress, bool a_throw ) {
		var filter = this.InitAgentFilter(ref a_sLineAddress, out var query);
		if ( filter == null )
			return FindLine(null, a_guidUser, a_sLineAddress, true);
		else {
			var res = FindLines(a_guidUser.GetValueOrDefault(ATAuthenticationServices.ClientIdentity.UserGuid), true, true, query, filter, a_throw);
			return res?.FirstOrDefault();
			}
		}

	/// <summary>
	/// The line's agent must be in service before login or logoff.
	/// </summary>
	int ITelephonyRemote.AgentLogin( ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, string a_sAgentPIN, bool a_bLogin, bool a_bEnableException ) {
		try {
			var line = FindAgentLine(a_guidUser, a_sLineAddress, true);
			var agent = line.Agent;
			if ( !agent.IsInService )
				throw new ATTCallException(ResX.Ids_Ex_AgentInServiceObj(line.Name));
			if ( a_bLogin )
				agent.Login(a_sAgentID, a_sAgentPIN);
			else
				agent.Logoff();
			}
		catch (Exception ex) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// a_bReadonly is always false here.
	/// </summary>
	int ITelephonyRemote.GetAgentState( ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, out int a_nState, out bool a_bReadonly, bool a_bEnableException ) {
		a_nState = 0;
		a_bReadonly = false;
		try {
			var line = FindAgentLine(a_guidUser, a_sLineAddress, true);
			var agent = line.Agent;
			if ( !agent.IsInService )
				throw new ATTCallException(ResX.Ids_Ex_AgentInServiceObj(line.Name));
			a_nState = (int)agent.State;
			}
		catch (Exception ex) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Also reads the current agent ID and PIN from the virtual line proxy's connection for this
	/// line.
	/// </summary>
	int ITelephonyRemote.GetAgentStateEx( ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, out int a_nState, out bool a_bReadonly, out string a_sCurrentAgentID, out string a_sCurrentAgentPIN, bool a_bEnableException ) {
		a_nState = 0;
		a_bReadonly = false;
		a_sCurrentAgentID = null;
		a_sCurrentAgentPIN = null;
		try {
			var line = FindAgentLine(a_guidUser, a_sLineAddress, true);
			var agent = line.Agent;
			if ( !agent.IsInService )
				throw new ATTCallException(ResX.Ids_Ex_AgentInServiceObj(line.Name));
			var vLine = (VirtualLineProxy)m_root.VirtualLineProxys[line.VirtualLine.Guid];
			var lConn = vLine.FindLC(line.Guid);
			a_sCurrentAgentID = lConn.Line.GetCurrentAgentID();
			a_sCurrentAgentPIN = lConn.Line.GetCurrentAgentPIN();
			a_nState = (int)agent.State;
			}
		catch (Exception ex) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// The integer is cast directly to the agent state enum.
	/// </summary>
	int ITelephonyRemote.SetAgentState( ATGuid? a_guidUser, string a_sLineAddress, string a_sAgentID, int a_nState, bool a_bEnableException ) {
		try {
			var line = FindAgentLine(a_guidUser, a_sLineAddress, true);
			var agent = line.Agent;
			if ( !agent.IsInService )
				throw new ATTCallException(ResX.Ids_Ex_AgentInServiceObj(line.Name));
			agent.State = (enumAgentStates)a_nState;
			}
		catch (Exception ex) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// With a_throw false, a pseudo-address miss leaves the states at 0. A plain address still goes
	/// through FindLine and can fail.
	/// </summary>
	int ITelephonyRemote.GetAgentCaps(ATGuid? a_guidUser, string a_sLineAddress, out int a_nStates, out bool a_bReadonly, bool a_bEnableException) {
		a_nStates = 0;
		a_bReadonly = false;
		try {
			var line = FindAgentLine(a_guidUser, a_sLineAddress, false);
			if ( line != null ) {
				var agent = line.Agent;
				a_nStates = (int)agent.ValidStates;
				}
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Runs on the thread pool. Failures fault the task, and no line gives Invalid.
	/// </summary>
	Task<Tuple<enumAgentStates, bool>> ITelephonyRemote.GetAgentCapsAsync( ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line ) {
		return Task.Factory.StartNew(() => {
			var line = FindAgentLine(a_guidUser, a_sLineAddress, false);
			if ( line != null )
				return Tuple.Create(line.Agent.ValidStates, false);
			return Tuple.Create(enumAgentStates.Invalid, false);
			});
		}

	/// <summary>
	/// InitLineFilter's filter is discarded, but its query and address rewrite are used. The
	/// virtual line is not initialized. A virtual line with no proxy entry reports false for every
	/// right, and each right is checked without throwing.
	/// </summary>
	int ITelephonyRemote.AccessCheck(ATGuid? a_guidUser, string a_sLineAddress, string[] a_arrRights , out bool[] a_arrAccess , bool a_bEnableException) {
		a_arrAccess = null;
		try {
			var filter = this.InitLineFilter(a_guidUser, ref a_sLineAddress, out var query);
			var proxy = (VirtualLineProxy)m_root.VirtualLineProxys[FindVirtualLine(a_guidUser, a_sLineAddress, false, a_query:query).Guid];
			a_arrAccess = new bool[a_arrRights.Length];
			for ( int n=0; n<a_arrRights.Length; ++n ) {
				if ( proxy == null )
					a_arrAccess[n] = false;
				else
					a_arrAccess[n] = proxy.AccessCheckNoThrow(a_arrRights[n]);
				}
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Reads properties by name through reflection on the line's runtime type. Names that do not
	/// exist or whose getter throws are skipped, so names and values stay paired. A null or empty
	/// request returns 0 with null outputs.
	/// </summary>
	int ITelephonyRemote.GetLineProperties(ATGuid? a_guidUser, string a_sLineAddress, string[] a_propNames , out string[] a_arrPropNames , out object[] a_arrPropValues , bool a_bEnableException) {
		a_arrPropNames = null;
		a_arrPropValues = null;
		try {
			if ( a_propNames == null || a_propNames.Length == 0 )
				return 0;
			var line = FindLine(null, a_guidUser, a_sLineAddress, true);
			var arrPropNames = new System.Collections.ArrayList();
			var arrPropValues = new System.Collections.ArrayList();
			foreach ( var a_propName in a_propNames ) {
				try {
					var pi = line.GetType().GetProperty(a_propName);
					if ( pi != null ) {
						arrPropValues.Add(pi.GetValue(line));
						arrPropNames.Add(a_propName);
						}
					}
				catch {
					}
				}
			a_arrPropNames = (string[])arrPropNames.ToArray(typeof(string));
			a_arrPropValues = arrPropValues.ToArray();
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	/// <summary>
	/// Finds the target line without opening it, using main-line mode when no address is given, and
	/// adopts that line's owner and address. It then opens the master call's line through a
	/// temporary key and tries LinePickup and Redirect in an order set by
	/// ConfigServices.TeamPickupFlags. A function whose conditions fail the first time is appended
	/// once more, so it runs last and unconditionally. Failures are logged and rethrown.
	/// </summary>
	Task ITelephonyRemote.TeamPickupCallAsync( ATGuid? a_guidUser, string a_sTargetAddress, ATGuid a_virtualLine, ATGuid a_line, ATGuid a_call ) {
		return Task.Run(async () => {
			ATTCallNumber target = null;
			bool warning = false;
			string func = "";
			var flags = ConfigServices.TeamPickupFlags;
			// The lambda captures func and target, so the message shows the step and target active
			// when the failure happened.
			Func<Exception,object> logFunc = ex => $"TeamPickupCallAsync(flags=0x{flags:X}, {func}) for user/address ({a_guidUser}/{Services.GetUserDisplayName(a_guidUser)}/{a_sTargetAddress}) and call {a_call} on target {ATTCallNumber.Trace(target)} failed: {ex}";

			try {
				// get pickup line
				Log.Client.TRACE("TeamPickupCallAsync(flags=0x{4:X}) for user/address ({0}/{1}/{2}) and call {3}", a_guidUser, Services.GetUserDisplayName(a_guidUser), a_sTargetAddress, a_call, flags);
				var line = this.FindLine(null, a_guidUser, a_sTargetAddress, false, null, null, string.IsNullOrEmpty(a_sTargetAddress));

				a_guidUser = line.VirtualLine.Parent;
				a_sTargetAddress = line.Address;

				// get master call
				var key = Services.BuildTempCallKey("TeamPickupCall", a_virtualLine, a_line, a_call);
				var call = FindCallFromKey(key, out var _, true);
				Log.Client.TRACE("TeamPickupCallAsync found line={0} and call={1}", line, call);
				if ( call == null )
					throw new ATTCallException(ResX.Ids_Ex_call_InvalidHandleObj);
				target = new ATTCallNumber(line.Address);
				// From here on, failures are logged as WARNING instead of INFO.
				warning = true;

				// pickup function precedence by flags
				List<string> funcs = new();
				// Example with flags 0x12: bit 64 is clear and (flags & 3) is 2, so the first test
				// fails and the second builds [Redirect, LinePickup]. If neither branch applies,
				// the list is empty and the task completes without doing anything.
				if ( ((flags & 64)!=0 || (flags & 3)==0) && (flags & 48)!=0 ) {
					funcs.Add("LinePickup");
					if ( (flags & 3) != 0 )
						funcs.Add("Redirect");
					}
				else if ( (flags & 64)==0 && (flags & 3)!=0 ) {
					funcs.Add("Redirect");	// prefer redirect first
					if ( (flags & 48)!=0 ) {
						funcs.Add("LinePickup");
						}
					}

				// execte pickup functions
				for ( int n=0; n<funcs.Count; ++n ) {
					// Continuing 0x12: Redirect runs only if call.CanRedirect, otherwise it
					// becomes [Redirect, LinePickup, Redirect]. LinePickup then runs because bit
					// 16 is set. If it throws, the final Redirect runs unconditionally.
					var it = funcs[n];
					bool f1 = n==0;
					bool last = n+1==funcs.Count;
					func = it;
					switch ( it ) {
						case "LinePickup": {
							try {
								// As the last entry, or when flag 16 is set, or flag 32 is set
								// with a conference-capable target on the same provider, the
								// master call's line is picked up. Success ends the task.
								if ( last || ((flags & 16)!=0 || ((flags & 32)!=0 && (line.Flags & enumDeviceFlags.Conference)!=0 && string.Equals(call.Line.ProviderInfo, line.ProviderInfo))) ) {
									await line.PickupLineAsync(call.Line.AddressNumber.DisplayNumberInternal, new ATTMakeCallParams { TeamPickupCall=(a_line, a_call) }).ConfigureAwait(false);
									return;
									}
								if ( f1 )
									funcs.Add("LinePickup");
								}
							catch ( Exception ex ) {
								// Only a failure of the last entry aborts; earlier failures are
								// traced and the next entry runs.
								if ( last )
									throw;
								Log.Client.TRACE(logFunc(ex));
								}
							break;
							}

						case "Redirect": {
							try {
								// As the last entry, or when flag 1 is set, or flag 2 is set and
								// the call can be redirected, the call is redirected to the target
								// line's address.
								if ( last || (flags & 1)!=0 || ((flags & 2)!=0 && call.CanRedirect) ) {
									await call.RedirectAsync(target, new ATTMakeCallParams { TeamPickupCall=(a_line, a_call) }).ConfigureAwait(false);
									return;
									}
								if ( f1 )
									funcs.Add("Redirect");
								}
							catch ( Exception ex ) {
								if ( last )
									throw;
								Log.Client.TRACE(logFunc(ex));
								}
							break;
							}
						}
					}
				}
			catch ( Exception ex ) {
				// Every failure is logged here, at a level that depends on how far the lookup got,
				// then rethrown to fault the task.
				if ( warning )
					Log.Client.WARNING(logFunc(ex));
				else
					Log.Client.INFO(logFunc(ex));
				throw;
				}
			});
		}

	/// <summary>
	/// Opens the line and awaits the forward update. Any error faults the task.
	/// </summary>
	Task ITelephonyRemote.SetLineFeatureForwardAsync( ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line, ATTForwardDataList a_fwd ) {
		return Task.Run(async () => {
			var line = FindLine(null, a_guidUser, a_sLineAddress, true, a_virtualLine, a_line);
			await line.SetFeatureForwardAsync(enumFeatures.FastFwd, a_fwd).ConfigureAwait(false);
			});
		}

	/// <summary>
	/// Converts caller and forward numbers for serialization in place and returns the same list. A
	/// null list is passed through.
	/// </summary>
	private ATTForwardDataList ExportForSerialization(ATTForwardDataList a_list, enumCallNumberFormat a_cnoFormat) {
		if ( a_list == null )
			return a_list;
		foreach ( var it in a_list ) {
			it.CallerNumber = ATTCallNumber.ExportForSerialization(it.CallerNumber, a_cnoFormat);
			it.ForwardNumber = ATTCallNumber.ExportForSerialization(it.ForwardNumber, a_cnoFormat);
			}
		return a_list;
		}

	Task<ATTForwardDataList> ITelephonyRemote.GetLineFeatureForwardAsync( ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line ) {
		return Task.Run(() => {
			var line = FindLine(null, a_guidUser, a_sLineAddress, true, a_virtualLine, a_line);
			var flags = line.GetFeatureForward(enumFeatures.FastFwd);
			return flags;
			});
		}

	/// <summary>
	/// The AdvancedForwardData option, default false, selects the detailed list. A CnoFormat option
	/// of 0 or more converts the numbers, while the default -1 returns them unchanged.
	/// </summary>
	Task<ATTForwardDataList> ITelephonyRemote.GetLineFeatureForwardExAsync( ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line, string a_options ) {
		return Task.Run(() => {
			var line = FindLine(null, a_guidUser, a_sLineAddress, true, a_virtualLine, a_line);
			var adv = ATTCltRoot.GetOptionBool(a_options, "AdvancedForwardData", false);
			var flags = line.GetFeatureForward(enumFeatures.FastFwd, adv);
			int iCnoFormat = ATTCltRoot.GetOptionInt(a_options, "CnoFormat", -1);
			if ( iCnoFormat < 0 )
				return flags;
			return ExportForSerialization(flags, (enumCallNumberFormat)iCnoFormat);
			});
		}

	/// <summary>
	/// Returns the FastFwd bit of Features, the forward flags, and whether FastFwd is read-only.
	/// </summary>
	Task<Tuple<enumFeatures,enumFeatureForwardFlags,bool>> ITelephonyRemote.GetLineFeatureForwardCapsAsync( ATGuid? a_guidUser, string a_sLineAddress, ATGuid? a_virtualLine, ATGuid? a_line ) {
		return Task.Factory.StartNew(() => {
			var line = FindLine(null, a_guidUser, a_sLineAddress, true, a_virtualLine, a_line);
			return Tuple.Create(line.Features & enumFeatures.FastFwd, line.FeatureForwardFlags, (line.FeaturesReadonly & enumFeatures.FastFwd)!=0);
			});
		}

	/// <summary>
	/// Completes synchronously and ignores the user.
	/// </summary>
	Task<Telephony.Config.ATTInternalNumberType> ITelephonyRemote.GetNumberTypeAsync( ATGuid? a_guidUser, ATTCallNumber a_number ) {
		return Task.FromResult(Telephony.Config.TelephonyAdmin.Instance.GetNumberType(a_number));
		}

	/// <summary>
	/// Joins the two GUIDs with '|' and passes that as FindLine's a_lineID, so the line is resolved
	/// by ID instead of by search and is opened. An unknown call faults the task.
	/// </summary>
	Task<ATTCallSerial> ITelephonyRemote.SnapShotCallAsync( ATGuid a_virtualLine, ATGuid a_line, ATGuid a_call, enumCallNumberFormat a_cnoFormat ) {
		return Task.Factory.StartNew(() => {
			string lineid = a_virtualLine.ToString()+'|'+a_line.ToString();
			var pLine = FindLine(lineid, null, null, true);
			var call = pLine.Find(a_call);
			if ( call == null )
				throw new ATTCallException(ResX.Ids_Ex_call_InvalidHandleObj);
			return call.SnapShot(a_cnoFormat);
			});
		}

	/// <summary>
	/// "ATTConfernceLine" reads state and features from the conference snapshot. Any other address
	/// opens the line. Errors while reading the values are swallowed and leave them at 0.
	/// </summary>
	int ITelephonyRemote.GetLineState(ATGuid? a_guidUser, string a_sLineAddress, out int a_nState, out int a_nFeatures, bool a_bEnableException) {
		a_nState = 0;
		a_nFeatures = 0;
		try {
			if ( String.Equals(a_sLineAddress, "ATTConfernceLine") ) {
				// pre-init
				if ( a_guidUser.GetValueOrDefault()!=ATGuid.Empty ) {
					var l = this.FindConferenceLineAsync(a_guidUser).Result;
					}
				var line = m_root.ConferenceLine;
				if ( line==null )
					throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);
				try {
					var snapShot = line.ActivePhoneSnapShot;
					if ( snapShot != null ) {
						a_nState = (int)snapShot.LineState;
						a_nFeatures = snapShot.GetLineProperty("Features", 0);
						}
					}
				catch {
					}
				}
			else {
				var line = FindLine(null, a_guidUser, a_sLineAddress, true);
				try {
					a_nState = (int)line.State;
					a_nFeatures = (int)line.Features;
					}
				catch {
					}
				}
			}
		catch ( Exception ex ) {
			return LastErrorTable.AddError(ex, a_bEnableException);
			}
		return 0;
		}

	Task ITelephonyRemote.SetLineFeatureAsync(ATGuid? a_guidUser, string a_sLineAddress, enumFeatures a_nFeature, enumFeatureStates a_nNewState, string a_data, ATGuid? a_virtualLine, ATGuid? a_line) {
		// Feature code 2048 with "DownSyncFmcDevice" and all three IDs set starts a task that
		// opens the line and then down-syncs the user's AtlasPBX line connection if it is open.
		// Every error in it is swallowed.
		if ( (int)a_nFeature==2048 && String.Equals(a_data, "DownSyncFmcDevice") && a_guidUser!=null && a_virtualLine!=null && a_line!=null ) {
			// from async task (confirmation block) this could not be awaited
			return Task.Run(() => {
				try {
					var line = FindLine(null, a_guidUser, a_sLineAddress, true, a_virtualLine, a_line);
					var lc = m_root.FindUserLC(a_guidUser.Value, Telephony.Config.ATTPBXSystem.AtlasPBX);
					if ( lc!=null && lc.IsOpen ) {
						lc.Line.FmcDeviceDownSync();
						}
					}
				catch {
				}
				});
			}

		// Other features open the line and await SetFeatureAsync, and errors fault the task.
		return Task.Run(async () => {
			var line = FindLine(null, a_guidUser, a_sLineAddress, true, a_virtualLine, a_line);
			await line.SetFeatureAsync(a_nFeature, a_nNewState, a_data).ConfigureAwait(false);
			});
		}

	/// <summary>
	/// Returns null when the line does not support the feature; otherwise it returns the feature,
	/// its state, its data and whether it is read-only.
	/// </summary>
	Task<Tuple<enumFeatures, enumFeatureStates, string, bool>> ITelephonyRemote.GetLineFeatureAsync(ATGuid? a_guidUser, string a_sLineAddress, enumFeatures a_nFeature, ATGuid? a_virtualLine, ATGuid? a_line) {
		return Task.Factory.StartNew(() => {
			var line = FindLine(null, a_guidUser, a_sLineAddress, true, a_virtualLine, a_line);
			if ( (line.Features & a_nFeature)==0 )
				return null;
			var state = line.GetFeatureData(a_nFeature, out var data);
			return Tuple.Create(a_nFeature, state, data, (uint)(line.FeaturesReadonly & a_nFeature) != 0);
			});
		}

	/// <summary>
	/// Attached in VerifyConnection and detached in Shutdown. It does nothing.
	/// </summary>
	private void EvtOnDisconnect( IATTConnection a_connection, enumServiceChangeReason a_nServiceChangeReason ) {
		}

	private void EvtOnConnect( IATTConnection a_connection ) {
		}


	/// <summary>
	/// Returns a virtual line GUID and its name and never throws. Errors are logged, and an empty
	/// GUID is returned with a_lineName left at the address, or "?" when the address is empty. A
	/// line ID resolves directly. Otherwise "ATTConfernceLine" selects the virtual line whose
	/// primary line is a conference line, and any other search takes the first result.
	/// </summary>
	public ATGuid FindVirtualLineGuid(string a_lineID, ATGuid? a_guidUser, string a_sLineAddress, out string a_lineName) {
		a_lineName = a_sLineAddress;
		if ( String.IsNullOrEmpty(a_lineName) )
			a_lineName = "?";
		try {
			VerifyConnection();
			if ( ParseLineID(a_lineID, out var ids) ) {
				// virtual line and line ID?
				var virtualLine = m_connection.Find(ids[0]);
				if ( virtualLine != null ) {
					a_lineName = virtualLine.Name;
					return virtualLine.Guid;
					}
				}
			else {
				var filter = InitLineFilter(a_guidUser, ref a_sLineAddress, out var query);
				var lstVirtual = FindVirtualLines(a_guidUser, a_sLineAddress, query);
				if ( lstVirtual.Count > 0 ) {
					for ( int n=0; n<lstVirtual.Count; ++n )
						if ( lstVirtual[n] != null ) {
							var l0 = lstVirtual[n];
							// The pseudo address matches only here. If no conference line is
							// found, the first virtual line is used instead.
							if ( l0 != null && (l0.PrimaryLine).IsConfernceLine() && string.Equals(a_sLineAddress, "ATTConfernceLine") ) {
								a_lineName = l0.Name;
								return l0.Guid;
								}
							}
						var l1 = lstVirtual[0];
					a_lineName = l1.Name;
					// Bare requests skip virtual lines on which the user is not parent, as
					// FindVirtualLine does, but report the name anyway.
					if ( !l1.ParentUser && a_guidUser==null && a_sLineAddress==null )
						return ATGuid.EmptyGuid();	// only user
					return l1.Guid;
					}
				}
			}
		catch ( Exception ex ) {
			Log.Module.Fail("TelephonySimple.FindVirtualLineGuid", ex);
			}
		return ATGuid.EmptyGuid();
		}
	}
}
