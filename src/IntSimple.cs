/*
 * Implements the simple telephony interface on an in-process connection that is created and
 * connected on first use. Each operation resolves a line through FindLine, from either a
 * "virtualLineGuid|lineGuid" ID or a line address, initializing the virtual line and usually
 * opening the line and waiting until it is in service. It then picks a call by its guid or by a
 * state predicate, acts on it and returns the call guid as a string. Lookup failures throw
 * ATTCallException; only IsOpen turns every exception into false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using CALBEREL.Atlas;

namespace CALBEREL.Atlas.Telephony {

/// <summary>
/// ITelephonySimple through an in-process ATT connection; line IDs are "virtualLine|line" or a line address
/// </summary>
public class IntSimple : ITelephonySimple {

	#region Members
	/// <summary>
	/// This is created on the first VerifyConnection and guarded by m_muxConnection. Shutdown
	/// disconnects it but keeps the object, so a later call reconnects the same connection.
	/// </summary>
	protected IATTConnection m_connection;
	protected readonly object m_muxConnection = new object();
	private readonly ATTLicense m_license;
	#endregion

	public IntSimple( object a_owner, ATTLicense a_license ) {
		m_license = a_license;
		}

	#region Connection and lookup
	/// <summary>
	/// Both creating and connecting happen under the lock, so concurrent callers cannot create two
	/// connections.
	/// </summary>
	protected virtual void VerifyConnection() {
		lock ( m_muxConnection ) {
			if ( m_connection == null ) {
				m_connection = ATTSrvRoot.NewConnection(ATObjectFactory.Instance.ServerObjects, null);
				m_connection.License = m_license;
				}
			if ( !m_connection.IsConnected )
				m_connection.Connect();
			}
		}

	protected virtual void Shutdown() {
		lock ( m_muxConnection ) {
			if ( m_connection != null && m_connection.IsConnected )
				m_connection.Disconnect();
			}
		}

	/// <summary>
	/// An ID is accepted only if it splits on '|' into exactly two parts that both parse as guids,
	/// for example "guidA|guidB". Otherwise it returns false with a_ids null.
	/// </summary>
	protected bool ParseLineID( string a_lineID, out ATGuid[] a_ids ) {
		a_ids = null;
		var parts = a_lineID?.Split('|');
		if ( parts == null || parts.Length != 2 || !ATGuid.TryParse(parts[0], out var vl) || !ATGuid.TryParse(parts[1], out var line) )
			return false;
		a_ids = new[] { vl, line };
		return true;
		}

	protected virtual IATTVirtualLine FindVirtualLine( string a_sLineAddress ) {
		VerifyConnection();
		// The first line returned by the telephony-line query for the address is used; if there is
		// none, the method throws.
		var line = m_connection.QueryEx(a_sLineAddress, ATTQueryFilter.LinesTelephony).FirstOrDefault();
		if ( line == null )
			throw new ATTCallException(ResX.Ids_Ex_call_NoLineForAddressObj(a_sLineAddress));
		return line;
		}

	protected virtual IATTLine FindLine( string a_lineID, string a_sLineAddress, bool a_bOpenLine ) {
		VerifyConnection();
		IATTLine line;
		if ( ParseLineID(a_lineID, out var ids) ) {
			var vl = m_connection.Find(ids[0]) ?? throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);
			if ( !vl.IsInitialized )
				vl.Init();
			line = vl.Find(ids[1]);
			}
		else {
			// With no separate address given, the line ID itself is used as the address.
			var vl = FindVirtualLine(a_sLineAddress ?? a_lineID);
			if ( !vl.IsInitialized )
				vl.Init();
			// When no line of the virtual line has that address, the primary line is used.
			line = vl.Find(a_sLineAddress ?? a_lineID, enumLineTypes.Any) ?? vl.PrimaryLine;
			}
		if ( line == null )
			throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);
		// The line is opened only on request and only if it is closed. It is then expected to come
		// into service, or the call throws with the line's address; a line opened here is not
		// closed here.
		if ( a_bOpenLine && !line.IsOpen ) {
			line.Open(new ATTEventFilter());
			if ( !line.WaitInService() )
				throw new ATTCallException(ResX.Ids_Ex_call_LineOutOfServiceObj(line.Address));
			}
		return line;
		}

	/// <summary>
	/// The call ID must parse as a guid and name a call on that line.
	/// </summary>
	private IATTCall FindCall( IATTLine a_line, string a_callID ) {
		if ( !ATGuid.TryParse(a_callID, out var guid) )
			throw new ATTCallException(ResX.Ids_Ex_call_InvalidHandleObj);
		return a_line.Find(guid) ?? throw new ATTCallException(ResX.Ids_Ex_call_NoCallFoundObj);
		}

	/// <summary>
	/// This returns the first call in the unsorted call list that satisfies the filter.
	/// </summary>
	private IATTCall FindCall( IATTLine a_line, Func<IATTCall,bool> a_filter ) {
		return a_line.Calls(enumSortMode.SM_NONE, true).FirstOrDefault(a_filter) ?? throw new ATTCallException(ResX.Ids_Ex_call_NoCallFoundObj);
		}

	/// <summary>
	/// Only connected calls count as active; held or ringing calls do not.
	/// </summary>
	private static bool IsActive( IATTCall a_call ) {
		return a_call.State == enumCallStates.csConnected;
		}

	private static bool IsOffering( IATTCall a_call ) {
		return a_call.State == enumCallStates.CS_OFFERED || a_call.State == enumCallStates.CS_RINGING || a_call.State == enumCallStates.CS_INCOMING;
		}

	/// <summary>
	/// The status is two entries: the call guid as a string and the state as an int.
	/// </summary>
	private static ArrayList CallStatus( IATTCall a_call ) {
		return new ArrayList { a_call.Guid.ToString(), (int)a_call.State };
		}
	#endregion

	#region ITelephonySimple
	public void SetLicenseKey( string a_key, string a_interface, bool a_internal ) {
		// the in-process connection is licensed by m_license; the proxies check their clients' keys
		}

	public ArrayList GetLines( int a_mask ) {
		VerifyConnection();
		var lines = new ArrayList();
		// Virtual lines whose Init throws NotSupportedException are skipped; every other Init
		// failure propagates.
		foreach ( IATTVirtualLine vl in m_connection.Query(false, false, 0) ) {
			try {
				if ( !vl.IsInitialized )
					vl.Init();
				}
			catch ( NotSupportedException ) {
				continue;	// a kind of virtual line without PBX lines of its own
				}
			// Each ID has the "virtualLine|line" form that ParseLineID accepts, so the returned
			// IDs can be passed straight back to the other methods.
			for ( int n=0; n<vl.Count; ++n )
				lines.Add($"{vl.Guid}|{vl[n].Guid}");
			}
		return lines;
		}

	public bool IsOpen( string a_lineID ) {
		try {
			return FindLine(a_lineID, null, false).IsOpen;
			}
		catch {
			return false;
			}
		}

	/// <summary>
	/// The call guid is created here and handed to the line's make-call method, so the returned ID
	/// is known before the call exists. Number A is built with the line as context, or passed as
	/// null. The options supply UserUserInfo and Incognito (default false).
	/// </summary>
	private string MakeCall( string a_lineID, string a_numberA, string a_numberB, string a_options, Action<IATTLine,ATGuid,ATTCallNumber,ATTMakeCallParams> a_make ) {
		var line = FindLine(a_lineID, null, true);
		var guid = ATGuid.NewGuid();
		var param = new ATTMakeCallParams { UserUserInfo = ATTCltRoot.GetOptionString(a_options, "UserUserInfo"), Incognito = ATTCltRoot.GetOptionBool(a_options, "Incognito", false) };
		a_make(line, guid, a_numberA == null ? null : new ATTCallNumber(a_numberA, line), param);
		return guid.ToString();
		}

	public string Dial( string a_lineID, string a_dialNumber, string a_options ) {
		return MakeCall(a_lineID, a_dialNumber, null, a_options, (l, g, a, p) => l.MakeCall(g, a, p));
		}

	public string PredictiveDial( string a_lineID, string a_dialNumberA, string a_dialNumberB, string a_options ) {
		// The second number is also built with the line as context.
		return MakeCall(a_lineID, a_dialNumberA, null, a_options, (l, g, a, p) => l.MakePredictiveCall(g, a, new ATTCallNumber(a_dialNumberB, l), p));
		}

	public string AssistedDial( string a_lineID, string a_dialNumberA, string a_dialNumberB, string a_options ) {
		return MakeCall(a_lineID, a_dialNumberA, null, a_options, (l, g, a, p) => l.MakeAssistedCall(g, a, new ATTCallNumber(a_dialNumberB, l), p));
		}

	public string Drop( string a_lineID, string a_callID, string a_options ) {
		var call = FindCall(FindLine(a_lineID, null, true), a_callID);
		call.Drop();
		return call.Guid.ToString();
		}

	public string Hold( string a_lineID, string a_options ) {
		// A hold is issued as a Transfer in Hold mode on the first connected call.
		var call = FindCall(FindLine(a_lineID, null, true), IsActive);
		call.Transfer(enumTransferModes.Hold, null);
		return call.Guid.ToString();
		}

	public string Reject( string a_lineID, string a_options ) {
		// Rejecting drops the first call that is offered, ringing or incoming.
		var call = FindCall(FindLine(a_lineID, null, true), IsOffering);
		call.Drop();
		return call.Guid.ToString();
		}

	public string RequestCallbackOnBusy( string a_lineID, string a_options ) {
		// This takes the first call whose state orders after CS_NOTACTIVE in the enum.
		var call = FindCall(FindLine(a_lineID, null, true), c => c.State > enumCallStates.CS_NOTACTIVE);
		call.Complete(enumCompleteModes.Normal);
		return call.Guid.ToString();
		}

	public string Conference( string a_lineID, string a_callIDHeld, string a_options ) {
		var line = FindLine(a_lineID, null, true);
		var held = FindCall(line, a_callIDHeld);
		// The active call must differ from the held one; the two calls are then joined in
		// conference mode.
		var call = FindCall(line, c => IsActive(c) && c != held);
		call.Transfer(enumTransferModes.eTransferModeTransferConference, null, held);
		return call.Guid.ToString();
		}

	public string Pickup( string a_lineID, string a_callID, string a_options ) {
		var call = FindCall(FindLine(a_lineID, null, true), a_callID);
		call.Pickup();
		return call.Guid.ToString();
		}

	public string[] Transfer( string a_lineID, string a_options ) {
		var line = FindLine(a_lineID, null, true);
		var call = FindCall(line, IsActive);
		// This pairs the first connected call with the first other call in CS_NOTACTIVE. Both
		// guids are returned, the active call first.
		var held = FindCall(line, c => c != call && c.State == enumCallStates.CS_NOTACTIVE);
		call.Transfer(enumTransferModes.None, null, held);
		return new[] { call.Guid.ToString(), held.Guid.ToString() };
		}

	public string BlindTransfer( string a_lineID, string a_dialNumber, string a_options ) {
		var call = FindCall(FindLine(a_lineID, null, true), IsActive);
		call.Transfer(enumTransferModes.Blind, a_dialNumber);
		return call.Guid.ToString();
		}

	public string Redirect( string a_lineID, string a_dialNumber, string a_options ) {
		var call = FindCall(FindLine(a_lineID, null, true), IsOffering);
		// Redirect blocks until the asynchronous redirect finishes; the target number is built
		// without line context.
		call.RedirectAsync(new ATTCallNumber(a_dialNumber), new ATTMakeCallParams()).Wait();
		return call.Guid.ToString();
		}

	public void SetForwardStatus( string a_lineID, ArrayList a_data, string a_options ) {
		var list = new ATTForwardDataList();
		// Every item must be an ATTForwardData, or Cast throws InvalidCastException while it
		// enumerates.
		list.AddRange(a_data.Cast<ATTForwardData>());
		// This waits for the asynchronous call to finish.
		FindLine(a_lineID, null, true).SetFeatureForwardAsync(enumFeatures.FastFwd, list).Wait();
		}

	public ArrayList GetForwardStatus( string a_lineID ) {
		return new ArrayList(FindLine(a_lineID, null, true).GetFeatureForward(enumFeatures.FastFwd));
		}

	public ArrayList GetLineInfo( string a_lineID ) {
		var line = FindLine(a_lineID, null, false);
		// The info holds four entries in this order: line name, address, provider info and virtual
		// line name.
		return new ArrayList { line.Name, line.Address, line.ProviderInfo, line.VirtualLine.Name };
		}

	public ArrayList GetLineStatus( string a_lineID ) {
		var line = FindLine(a_lineID, null, true);
		// The status holds the state and features as ints, followed by the in-service flag.
		return new ArrayList { (int)line.State, (int)line.Features, line.IsInService };
		}

	public ArrayList GetCallStatus( string a_lineID, string a_callID ) {
		return CallStatus(FindCall(FindLine(a_lineID, null, true), a_callID));
		}

	public ArrayList GetCallStatusList( string a_lineID ) {
		return new ArrayList(FindLine(a_lineID, null, true).Calls(enumSortMode.SM_NONE, true).Select(CallStatus).ToList());
		}

	public string GetDialParam( string a_lineID ) {
		var config = Config.TelephonyConfigManager.Instance;
		// The line's configuration record is read by the guid of the line found, and its dial
		// parameter is returned as a number-service stream.
		var line = config.PBXLineManager.ACSys_Get(FindLine(a_lineID, null, false).Guid);
		return config.DialParamManager.GetCnoServiceStream(config.PBXLineManager.FindDialParamGuid(line));
		}
	#endregion
	}
}
