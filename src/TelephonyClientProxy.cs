/*
 * Serves one client connection on the server. Connect stores the license key and options, then
 * runs a connect job that registers the proxy with Root. Client calls find this client's
 * VirtualLineConnection by virtual-line guid and delegate to it. Job_* methods, run from the job
 * queue, add or remove connections and forward changes to the client, but only while connected.
 * Both m_vlcs and m_auxKeys are locked on themselves because client calls and jobs reach them.
 * Disconnect removes every connection, hands the aux-server keys over for unregistering, and
 * deregisters from Root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Fmc;
using CALBEREL.Atlas.Telephony.Softphone;

namespace CALBEREL.Atlas.Telephony
{
	/// <summary>
	/// the module's side of one client connection (ITelephonyClient): virtual line connections, client lines, events to the client
	/// </summary>
	public class TelephonyClientProxy : ITelephonyClient, IATConnectionServerControlEvents, IDebugObject
	{
		#region Members

		/// <summary>
		/// May be null; IsRemoteClient then reports a local client and ClientComputerName falls
		/// back to this machine's name.
		/// </summary>
		private readonly IATConnectionClientControl m_control;
		/// <summary>
		/// May be null; every Fire method checks it before calling the client.
		/// </summary>
		private readonly ATCallbackContractWrapper<ITelephonyClientCallback> m_callback;
		private readonly ATClientIdentity m_identity;
		/// <summary>
		/// Keyed by virtual-line guid; entries are created on demand by QueryVirtualLines and
		/// Job_VirtualLineAdd and removed by RemoveVLC.
		/// </summary>
		private readonly Dictionary<ATGuid, VirtualLineConnection> m_vlcs = new Dictionary<ATGuid, VirtualLineConnection>();
		/// <summary>
		/// Aux-server event ids with the keys this client registered, used to filter query data, to
		/// keep shared keys registered and to unregister them all on disconnect.
		/// </summary>
		private readonly IntAuxSrvEventsKeyTable m_auxKeys = new IntAuxSrvEventsKeyTable();
		/// <summary>
		/// Replaced in Connect; until then the option properties return their default values.
		/// </summary>
		private TelOptions m_options = new TelOptions();
		private string m_licenseKey;
		private bool m_connected;
		private bool m_debugTrace;
		private readonly long m_debugObjectID = TelephonyDebug.NewDebugObjectID;

		#endregion

		/// <summary>
		/// The identity is taken from the constructing thread's authentication context; AsClient
		/// later impersonates it on the job thread.
		/// </summary>
		public TelephonyClientProxy(IATConnectionClientControl a_control, ATCallbackContractWrapper<ITelephonyClientCallback> a_callback)
		{
			m_control = a_control;
			m_callback = a_callback;
			m_identity = ATAuthenticationServices.ClientIdentity;
			Guid = ATGuid.NewGuid();
		}

		public TelephonyModuleInfo Root { get; set; }

		private string LogContext(string a_func)
		{
			return $"CALBEREL.Atlas.Telephony.TelephonyClientProxy({DebugObjectName}).{a_func}";
		}

		#region Attributes

		public ATGuid Guid { get; private set; }
		public string GuidStr { get { return Guid.ToString(); } }
		public bool IsConnected { get { return m_connected; } }
		public bool IsRemoteClient { get { return m_control != null && m_control.IsRemoteClient; } }
		public bool IsTSP { get { return m_options.GetBool("TSP", false); } }
		public string ClientComputerName { get { return m_control?.ComputerName ?? Environment.MachineName; } }
		public ATClientIdentity ClientIdentity { get { return m_identity; } }
		public bool IsOwnerModeEnabled { get { return m_options.GetBool("OwnerMode", false); } }
		public bool IsConferenceLineEnabled { get { return m_options.GetBool("ConferenceLine", true); } }

		/// <summary>
		/// Null when the SystemLine option is absent, so callers can apply their own default;
		/// otherwise the option parsed as a bool.
		/// </summary>
		public bool? IsSystemLineEnabled
		{
			get { return m_options.Get("SystemLine") == null ? (bool?)null : m_options.GetBool("SystemLine", false); }
		}

		#endregion

		#region Connection

		/// <summary>
		/// Local clients are always accepted; remote ones only when the loader allows them for
		/// Root.
		/// </summary>
		bool IATConnectionServerControlEvents.OnInit(IATConnectionClientControl a_client)
		{
			return !a_client.IsRemoteClient || ATLoaderServices.IsClientConnectAllowed(Root, a_client);
		}

		/// <summary>
		/// Skipped once disconnected, so disposal after an explicit Disconnect does not run the
		/// teardown again.
		/// </summary>
		void IATConnectionServerControlEvents.OnDispose(IATConnectionClientControl a_client, ATClientDisconnectReason a_reason)
		{
			if (m_connected)
				RunJob(new Job_ClientDisconnect(Guid, enumServiceChangeReason.NoError, true));
		}

		// runs a client job in the job queue (inline on the job thread) and waits for it
		private void RunJob(Job a_job)
		{
			// The job reads this proxy from Data.
			a_job.Data = this;
			// On the job thread the job runs inline and the jobs it produced are queued
			// afterwards, instead of queuing it and waiting.
			if (JobQueue.Instance.IsJobThread())
			{
				var inserts = new ArrayList();
				a_job.m_root = Root;
				a_job.Execute(inserts);
				foreach (Job job in inserts)
					JobQueue.Instance.AddJob(job);
				return;
			}
			if (!JobQueue.Instance.AddJob(a_job))
				throw new ATTSrvException(ResX.Ids_Ex_ThreadAbortObj);
			// Waits at most the virtual-line init timeout; an error raised inside the job is
			// rethrown on the caller's thread.
			if (!a_job.WaitDone(ConfigServices.VirtualLineInitTimeout, true))
				throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj(LogContext("RunJob")));
			if (a_job.Error != null)
				throw a_job.Error;
		}

		/// <summary>
		/// The license key is used later by each LineOpen; options are parsed before the job so the
		/// option flags are in effect when connected.
		/// </summary>
		public ATGuid Connect(string a_licenseKey, string a_options)
		{
			m_licenseKey = a_licenseKey;
			m_options = new TelOptions(a_options);
			RunJob(new Job_ClientConnect(Guid));
			return Guid;
		}

		public void Disconnect()
		{
			if (m_connected)
				RunJob(new Job_ClientDisconnect(Guid, enumServiceChangeReason.NoError, true));
		}

		public void Job_ClientConnect()
		{
			// Set before registering with Root so events raised from then on reach the client.
			m_connected = true;
			Root.AddTelephonyClientProxy(Guid, IsRemoteClient);
			Log.Client.LOG_INFO(LogContext("Job_ClientConnect"), "connected: user={0}, license={1}", m_identity?.UserGuid, m_licenseKey);
		}

		// server side disconnect: the client is told
		public void Job_ClientDisconnect(enumServiceChangeReason a_nReason)
		{
			Job_InternalDisconnect(a_nReason);
			try
			{
				// A failing or gone client is only logged; the teardown has already finished.
				m_callback?.Interface.OnDisconnect(a_nReason);
			}
			catch (Exception ex)
			{
				Log.Client.LOG_ERROR(LogContext("Job_ClientDisconnect"), ex);
			}
		}

		// client side disconnect
		public void Job_InternalDisconnect(enumServiceChangeReason a_nReason)
		{
			// A second call returns at once, so the client-side and server-side disconnects never
			// tear down twice.
			if (!m_connected)
				return;
			// Cleared first so events fired during teardown are dropped by the Fire methods.
			m_connected = false;
			// Keys are copied to a list because RemoveVLC removes entries from the dictionary.
			foreach (ATGuid g in m_vlcs.Keys.ToList())
				RemoveVLC(g);
			// The keys are copied under the lock and handed to AuxSrvEvents outside it.
			var auxKeys = new IntAuxSrvEventsKeyTable();
			lock (m_auxKeys)
			{
				auxKeys.CmdRange(IntAuxSrvEventsKeyTable.CmdEnum.Register, m_auxKeys);
				m_auxKeys.Clear();	// a copy to unregister; its own keys no longer keep them from being unregistered
			}
			AuxSrvEvents.Instance.Disconnect(this, auxKeys);
			Root.RemoveTelephonyClientProxy(Guid, IsRemoteClient);
			Log.Client.LOG_INFO(LogContext("Job_InternalDisconnect"), "disconnected: {0}", a_nReason);
		}

		#endregion

		#region Virtual lines

		/// <summary>
		/// Returns null for an unknown guid; GetVLC throws instead.
		/// </summary>
		private VirtualLineConnection FindVLC(ATGuid a_virtualLine)
		{
			lock (m_vlcs)
				return m_vlcs.TryGetValue(a_virtualLine, out var vlc) ? vlc : null;
		}

		private VirtualLineConnection GetVLC(ATGuid a_virtualLine)
		{
			return FindVLC(a_virtualLine) ?? throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);
		}

		/// <summary>
		/// Get-or-create under the lock: an existing connection is returned unchanged; when the
		/// virtual line returns null nothing is stored and null is returned.
		/// </summary>
		private VirtualLineConnection CreateVLC(VirtualLineProxy a_vline)
		{
			lock (m_vlcs)
			{
				if (!m_vlcs.TryGetValue(a_vline.Guid, out var vlc) && (vlc = a_vline.CreateVLC(this)) != null)
					m_vlcs[a_vline.Guid] = vlc;
				return vlc;
			}
		}

		/// <summary>
		/// Only the caller that actually removed the entry deinitializes it and detaches it from
		/// the virtual line, and that work runs outside the lock.
		/// </summary>
		private void RemoveVLC(ATGuid a_virtualLine)
		{
			VirtualLineConnection vlc;
			lock (m_vlcs)
			{
				if (!m_vlcs.Remove(a_virtualLine, out vlc))
					return;
			}
			if (vlc.IsInitialized)
				vlc.Deinit(false);
			vlc.VirtualLine.RemoveVLC(Guid);
		}

		/// <summary>
		/// Creates a connection for each virtual line as a side effect; lines whose CreateVLC
		/// returns null are left out of the result.
		/// </summary>
		public ATTVirtualLineInfo[] QueryVirtualLines()
		{
			var result = new List<ATTVirtualLineInfo>();
			foreach (VirtualLineProxy vl in Root.VirtualLineProxys.ValuesDeepCopy)
			{
				var vlc = CreateVLC(vl);
				if (vlc == null)
					continue;
				// Materialized once so Addresses and Providers are built from the same list in the
				// same order.
				var caps = vlc.PBXLineCaps.Cast<ATTPBXLineObjectSerial>().ToList();
				result.Add(new ATTVirtualLineInfo
				{
					Guid = vl.Guid,
					Name = vl.Name,
					Parent = vl.ParentGuid,
					ParentUser = vl.ParentUser,
					UserMainLine = (vlc.Flags & enumVirtualLineFlags.UserLineUserMainLine) != 0,
					Type = vl.VirtualLineType,
					Flags = vlc.Flags,
					PrimaryLine = vl.PrimaryLine,
					Addresses = caps.Select(c => c.LineAddress).ToArray(),
					Providers = caps.Select(c => Root.GetLineProvider(c)).ToArray(),
				});
			}
			return result.ToArray();
		}

		/// <summary>
		/// Init runs only for an uninitialized connection; later calls ignore the owner, PBX line
		/// and address arguments and return the current lines.
		/// </summary>
		public ATTLineInfo[] InitVirtualLine(ATGuid a_virtualLine, bool a_owner, bool a_primaryLineOnly, ATGuid a_pbxLine, string a_address)
		{
			var vlc = GetVLC(a_virtualLine);
			if (!vlc.IsInitialized)
				vlc.Init(a_owner, a_primaryLineOnly, enumConfigChangeMode.None, a_pbxLine, a_address);
			// Flags example: a conference line under a connection without the owner right gives
			// Monitor | Conference; with the owner right, Conference alone.
			return vlc.AllLCs.Cast<LineConnection>().Select(lc => new ATTLineInfo
			{
				Guid = lc.Line.Guid,
				Name = lc.Line.Caps.Name,
				Address = lc.Line.Caps.LineAddress,
				ProviderInfo = lc.Line.ProviderInfo,
				Flags = (vlc.RightInitOwner ? 0 : enumDeviceFlags.Monitor) | (lc.Line.IsConferenceLine ? enumDeviceFlags.Conference : 0),
			}).ToArray();
		}

		public void DeinitVirtualLine(ATGuid a_virtualLine)
		{
			GetVLC(a_virtualLine).Deinit();
		}

		public void DialCommand(ATGuid a_virtualLine, ATTDialCommand a_cmd, string a_arg1)
		{
			GetVLC(a_virtualLine).VirtualLine.Job_DialCommand(a_cmd, a_arg1);
		}

		public void Job_ClientVLCUpdate(ATGuid a_guid, enumVirtualLineChange a_vlc, enumServiceChangeReason a_nReason)
		{
			VirtualLineConnection vlc = FindVLC(a_guid);
			if (vlc == null)
				return;
			enumVirtualLineChange change = a_vlc;
			// Update may change the change value through ref; if it fails under the client's
			// identity, the line is removed and a remove event is sent instead.
			if (!AsClient(() => vlc.Update(ref change)))
			{
				Job_VirtualLineRemove(a_guid, a_nReason, null);
				return;
			}
			FireOnTelephonyEvent(new TelephonyEventOnVirtualLineChange(a_guid, change));
		}

		public void Job_VirtualLineAdd(VirtualLineProxy a_vline, enumServiceChangeReason a_nReason, TelephonyEventBase a_event)
		{
			// The add event is fired whenever a connection exists afterwards, including one that
			// already existed.
			if (AsClient(() => CreateVLC(a_vline)) != null)
				FireOnTelephonyEvent(a_event);
		}

		// runs as the client's user, so that the rights checks are the user's
		private T AsClient<T>(Func<T> a_func)
		{
			// Reverted in finally so the job thread never keeps the client's identity, even when
			// the call throws.
			ImpersonateState impState = Services.ImpersonateUser(m_identity);
			try
			{
				return a_func();
			}
			finally
			{
				Services.RevertUser(impState);
			}
		}

		public void Job_VirtualLineRemove(ATGuid a_guid, enumServiceChangeReason a_nReason, TelephonyEventBase a_event)
		{
			lock (m_vlcs)
			{
				if (!m_vlcs.ContainsKey(a_guid))
					return;
			}
			RemoveVLC(a_guid);
			// Without a supplied event, a default remove event carrying the reason is sent.
			FireOnTelephonyEvent(a_event ?? new TelephonyEventOnVirtualLineRemove(a_guid, a_nReason));
		}

		public void Job_SystemLineAdd(ATGuid a_system, ATGuid a_line, TelephonyEventBase a_event)
		{
			// Ignored when this client has no connection to that system line.
			VirtualLineConnection vlc = FindVLC(a_system);
			if (vlc == null)
				return;
			vlc.ClientLineAdd(a_line);
			FireOnTelephonyEvent(a_event);
		}

		public void Job_SystemLineRemove(ATGuid a_system, ATGuid a_line, TelephonyEventBase a_event)
		{
			VirtualLineConnection vlc = FindVLC(a_system);
			if (vlc == null)
				return;
			vlc.ClientLineRemove(a_line);
			FireOnTelephonyEvent(a_event);
		}

		#endregion

		#region Client lines

		public void LineOpen(ATGuid a_virtualLine, ATGuid a_line, ATTEventFilter a_filter, string a_asyncData)
		{
			var vlc = GetVLC(a_virtualLine);
			// The license is checked on every open for this virtual line, line and user; without
			// an identity the exception carries an empty user guid.
			var lic = new LicenseManager.LicInfo(m_licenseKey, "TelephonyClient", !IsRemoteClient);
			if (!lic.IsValid(a_virtualLine, a_line, m_identity?.UserGuid))
				throw LicenseManager.LicenseException(m_identity?.UserGuid ?? ATGuid.Empty, lic);
			vlc.ClientLineOpen(a_line, a_filter, a_asyncData);
		}

		public void LineUpdate(ATGuid a_virtualLine, ATGuid a_line, ATTEventFilter a_filter, string a_asyncData)
		{
			GetVLC(a_virtualLine).ClientLineUpdate(a_line, a_filter, a_asyncData);
		}

		public void LineClose(ATGuid a_virtualLine, ATGuid a_line)
		{
			GetVLC(a_virtualLine).ClientLineClose(a_line);
		}

		public void LineCommand(ATGuid a_virtualLine, ATGuid a_line, string a_command, string a_options)
		{
			var vlc = GetVLC(a_virtualLine);
			// The line is looked up first among lines this connection opened, then among all lines
			// of the virtual line.
			var lc = vlc.FindOpenLC(a_line) ?? vlc.VirtualLine.FindLC(a_line);
			if (lc == null)
				throw new ATTCallException(ResX.Ids_Ex_LineInvalidObj);
			var o = new TelOptions(a_options);
			var line = lc.Line;
			// A missing or unparseable Call option leaves call at its default value.
			ATGuid.TryParse(o.Get("Call"), out var call);
			string key = o.Get("Key");
			string async = Services.BuildAsyncData(o.Get("AsyncData"), a_line, vlc);	// the driver's answers find this client by it
			string uui = o.Get("UserUserInfo");
			Log.Client.LOG_DEBUG(LogContext("LineCommand"), "{0}: {1}", a_command, a_options);
			switch (a_command)
			{
				case "MakeCall":
					line.MakeCall(o.Get("Number"), o.GetBool("Incognito", false), uui, null, key, async);
					break;
				case "MakePredictiveCall":
					line.MakePredictiveCall(o.Get("NumberA"), o.Get("Number"), o.GetBool("Incognito", false), uui, null, key, async);
					break;
				case "MakeAssistedCall":
					line.MakeAssistedCall(lc, o.Get("NumberA"), o.Get("Number"), null, enumAssistedDialFlags.None, 0, uui, null, key, async);
					break;
				case "Dial":
					line.Dial(call, o.Get("Number"), async);
					break;
				case "Drop":
					line.Drop(call, uui, async);
					break;
				case "Pickup":
					line.Pickup(call, async);
					break;
				case "Complete":
					// Numeric options default to 0 and are cast straight to the enum.
					line.Complete(call, (enumCompleteModes)o.GetInt("Mode", 0), uui, null, async);
					break;
				case "Transfer":
					// A parseable TargetCall transfers to that call; otherwise Target is used as a
					// destination string.
					if (ATGuid.TryParse(o.Get("TargetCall"), out var target))
						line.Transfer(call, (enumTransferModes)o.GetInt("Mode", 0), target, null, null, key, null, async);
					else
						line.Transfer(call, (enumTransferModes)o.GetInt("Mode", 0), o.Get("Target"), null, async);
					break;
				case "LinePickup":
					line.LinePickup(enumLinePickupFlags.Pickup, o.Get("Target"), uui, null, key, async);
					break;
				case "SetFeature":
					line.SetFeature((enumFeatures)o.GetInt("Feature", 0), (enumFeatureStates)o.GetInt("State", 0), o.Get("Data"), async);
					break;
				case "AgentLogin":
					line.AgentLogin(o.Get("AgentID"), o.Get("AgentPIN"), null, async);
					break;
				case "AgentLogoff":
					line.AgentLogoff(o.Get("AgentID"), null, async);
					break;
				case "SetAgentState":
					// SetAgentState goes through AgentLogin with an options string, e.g. State=3
					// gives "AgentState=3".
					line.AgentLogin(o.Get("AgentID"), o.Get("AgentPIN"), "AgentState=" + o.GetInt("State", 0), async);
					break;
				default:
					throw new ATTSrvException(ResX.Ids_Ex_InvalidArgObj(a_command));
			}
		}

		#endregion

		#region User data

		public ATGuid SetUserMainLine(ATGuid a_user, ATGuid a_virtualLine, string a_options)
		{
			// This proxy's Guid is passed on as the requesting client.
			return UserDataService.Instance.SetUserMainLine(Guid, a_user, a_virtualLine, a_options);
		}

		public void SetFmcDevice(ATGuid a_user, ATTFmcDeviceSelection a_device, string a_setUserMainLine, string a_asyncData)
		{
			UserDataService.Instance.SetFmcDevice(Guid, a_user, a_device, a_setUserMainLine, a_asyncData, default);
		}

		#endregion

		#region Events to the client

		public void FireOnTelephonyEvent(TelephonyEventBase a_event)
		{
			// Events are dropped while disconnected, when null, or without a callback; callback
			// exceptions are logged so the firing job continues.
			if (!m_connected || a_event == null || m_callback == null)
				return;
			try
			{
				m_callback.Interface.OnTelephonyEvent(a_event);
			}
			catch (Exception ex)
			{
				Log.Client.LOG_ERROR(LogContext("FireOnTelephonyEvent"), ex);
			}
		}

		public void FireOnPhoneSnapShot(PhoneSnapShotEvent a_newSnapShot, bool a_bUpdate)
		{
			FireOnTelephonyEvent(a_newSnapShot.Serialize(a_bUpdate));
		}

		public void FireOnSoftphoneData(ATGuid a_virtualLine, ATGuid a_line, long a_eventId, ATTSoftphoneData a_data)
		{
			// Sent only while connected; a null callback skips the call.
			if (m_connected)
				m_callback?.Interface.OnSoftphoneData(a_virtualLine, a_line, a_eventId, a_data);
		}

		public void FireOnFmcDeviceChanged(ATGuid a_virtualLine, ATTFmcDeviceSelection a_device)
		{
			if (m_connected)
				m_callback?.Interface.OnFmcDeviceChanged(a_virtualLine, a_device);
		}

		public void FireOnFmcDeviceListChanged(ATGuid a_virtualLine)
		{
			if (m_connected)
				m_callback?.Interface.OnFmcDeviceListChanged(a_virtualLine);
		}

		public void FireOnFmcSipSoftphoneDataChanged(ATGuid a_virtualLine, ATTFmcSipSoftphoneData a_data)
		{
			if (m_connected)
				m_callback?.Interface.OnFmcSipSoftphoneDataChanged(a_virtualLine, a_data);
		}

		#endregion

		#region Aux server events

		public void AuxSrvActive(int[] a_eventIds, bool a_active)
		{
			// Forwarded without touching this client's key table.
			AuxSrvEvents.Instance.FireOnActive(this, a_eventIds, a_active);
		}

		public void AuxSrvRegister(int[] a_eventIds, string[] a_keys, bool a_register)
		{
			var keys = new IntAuxSrvEventsKeyTable();
			// Pairs a_eventIds[n] with a_keys[n], so a_keys must be at least as long as
			// a_eventIds.
			for (int n = 0; n < a_eventIds.Length; ++n)
				keys.CmdSingle(IntAuxSrvEventsKeyTable.CmdEnum.Register, a_eventIds[n], a_keys[n]);
			lock (m_auxKeys)
				m_auxKeys.CmdRange(a_register ? IntAuxSrvEventsKeyTable.CmdEnum.Register : IntAuxSrvEventsKeyTable.CmdEnum.Unregister, keys);
			AuxSrvEvents.Instance.FireOnRegister(this, keys, a_register, false);
		}

		public void AuxSrvChange(int[] a_eventIds, ATTAuxSrvEventsData[] a_data)
		{
			var table = new IntAuxSrvEventsDataTable();
			for (int n = 0; n < a_eventIds.Length; ++n)
				table.Add(a_eventIds[n], a_data[n]);
			// An empty key table is passed, so the change is not tied to this client's keys.
			AuxSrvEvents.Instance.FireOnChange(table, new IntAuxSrvEventsKeyTable());
		}

		public IntAuxSrvEventsDataTable AuxSrv_QueryData(IntAuxSrvEventsDataTable a_table)
		{
			lock (m_auxKeys)
				return a_table.QueryData(m_auxKeys);
		}

		// keys this client still holds are not unregistered
		public void AuxSrv_PreventUnregisterKeyClient(IntAuxSrvEventsKeyTable a_keys)
		{
			lock (m_auxKeys)
			{
				// Each key this client still holds is taken out of the table being unregistered,
				// so AuxSrvEvents keeps it registered.
				foreach (DictionaryEntry e in m_auxKeys)
					foreach (string key in (ArrayList)e.Value)
						a_keys.CmdSingle(IntAuxSrvEventsKeyTable.CmdEnum.Unregister, (int)e.Key, key);
			}
		}

		public void AuxSrv_UnregisterKeyClient(IntAuxSrvEventsKeyTable a_keys)
		{
			lock (m_auxKeys)
				m_auxKeys.CmdRange(IntAuxSrvEventsKeyTable.CmdEnum.Unregister, a_keys);
		}

		#endregion

		#region IDebugObject

		public long DebugObjectID { get { return m_debugObjectID; } }
		public string DebugObjectSource { get { return "TelephonyClientProxy"; } }
		/// <summary>
		/// A remote client reads like "{guid},clt,{computer}", a local one "{guid},srv".
		/// </summary>
		public string DebugObjectName { get { return IsRemoteClient ? $"{GuidStr},clt,{ClientComputerName}" : $"{GuidStr},srv"; } }
		public string DebugObjectInfo { get { return $"connected={m_connected}, user={m_identity?.UserGuid}, virtual lines={m_vlcs.Count}"; } }
		public bool DebugObjectValid { get { return m_connected; } }
		public ATGuid AdminObjectGuid { get { return ATGuid.EmptyGuid(); } }

		public IDebugObject[] GetDebugObjectChilds(bool a_srv2clt)
		{
			// The server-to-client direction has no children; otherwise a snapshot of the
			// connections is taken under the lock.
			if (a_srv2clt)
				return new IDebugObject[0];
			lock (m_vlcs)
				return m_vlcs.Values.Cast<IDebugObject>().ToArray();
		}

		public byte DebugTrace
		{
			get { return (byte)(m_debugTrace ? 1 : 0); }
			// Any nonzero value stores true, so setting 5 reads back as 1.
			set { m_debugTrace = value > 0; }
		}

		#endregion
	}
}
