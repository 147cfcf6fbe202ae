/*
 * Routes auxiliary-server events between clients that serve event ids and clients that consume
 * them, through one shared singleton. Four tables are kept under lock(this): which client serves
 * each event id, which keys consumers have subscribed per event id, the data last reported per
 * event id, and which consumer clients listen to each event id. FireOnActive records a server
 * coming up or going away, FireOnRegister adds or removes consumer key subscriptions, FireOnChange
 * stores new data from a server, and Disconnect unwinds a client through the first two. Each
 * public method builds its outgoing events while holding the lock and fires them after leaving it,
 * swallowing exceptions per recipient so one failing client does not stop delivery to the others.
 */
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
	/// <summary>
	/// sorts events from the auxilary server to the consumer
	/// </summary>
	public class AuxSrvEvents
	{
		/// <summary>
		/// user connection
		/// </summary>
		Hashtable m_tableServer = new Hashtable();

		/// <summary>
		/// subscriptions for keys - key: int, value: AuxSrvEventsKeyTable
		/// </summary>
		IntAuxSrvEventsKeyTable m_tableKeyServer = new IntAuxSrvEventsKeyTable();

		/// <summary>
		/// subscriptions for data
		/// </summary>
		IntAuxSrvEventsDataTable m_tableDataServer = new IntAuxSrvEventsDataTable();

		/// <summary>
		/// clients
		/// </summary>
		Hashtable m_tableClient = new Hashtable();

		static TelephonyModuleInfo m_root = null;
		/// <summary>
		/// Single shared instance; the constructor is private, so every caller works on the same
		/// four tables and the same lock on this object.
		/// </summary>
		public static readonly AuxSrvEvents Instance = new AuxSrvEvents();

		/// <summary>
		/// ctor
		/// </summary>
		AuxSrvEvents()
		{
		}

		/// <summary>
		/// start aux server events
		/// </summary>
		public void Start(TelephonyModuleInfo a_root)
		{
			m_root = a_root;
		}

		/// <summary>
		/// shutdown aux server events
		/// </summary>
		public void Shutdown()
		{
			m_root = null;
		}

		/// <summary>
		/// Reads the key-subscription trace for one event id under the same lock the writers use,
		/// so the table cannot change while the trace is built.
		/// </summary>
		public string TraceKeys(int a_id)
		{
			lock (this)
			{
				return m_tableKeyServer.Trace(a_id);
			}
		}

		public string TraceData(int a_id)
		{
			lock (this)
			{
				return m_tableDataServer.Trace(a_id);
			}
		}

		/// <summary>
		/// helper
		/// </summary>
		/// <param name="a_nEventIds"></param>
		/// <returns></returns>
		ArrayList GetListClients(ICollection a_nEventIds)
		{
			// Builds the union of consumers for the given event ids without duplicates, e.g. ids
			// {1,2} with listeners [A,B] and [B,C] give [A,B,C].
			var arrClients = new ArrayList();
			// The lock is re-entrant, so FireOnActive and FireOnChange can call this while already
			// holding it.
			lock (this)
			{
				foreach (int nId in a_nEventIds)
				{
					var arr = (ArrayList)m_tableClient[nId];
					if (arr != null)
					{
						foreach (TelephonyClientProxy client in arr)
						{
							if (!arrClients.Contains(client))
							{
								arrClients.Add(client);
							}
						}
					}
				}
			}
			// A fresh list is returned, so callers can iterate it outside the lock while
			// registrations change.
			return arrClients;
		}

		/// <summary>
		/// client is disconnecting
		/// </summary>
		/// <param name="a_client"></param>
		/// <param name="a_keys"></param>
		public void Disconnect(TelephonyClientProxy a_client, IntAuxSrvEventsKeyTable a_keys)
		{
			// First withdraws all key subscriptions of the disconnecting client as an unregister,
			// which also informs the affected servers; a failure here is ignored so the cleanup
			// below still runs.
			try
			{
				FireOnRegister(a_client, a_keys, false, false);
			}
			catch (Exception)
			{
			}

			var listEventIds = new ArrayList();
			lock (this)
			{
				// Removes the client from every consumer list; the lists themselves stay in the
				// table even when they become empty.
				IDictionaryEnumerator enumDict = m_tableClient.GetEnumerator();
				while (enumDict.MoveNext())
				{
					((ArrayList)enumDict.Value).Remove(a_client);
				}
				// Collects every event id this client was serving and drops the stored data and
				// key subscriptions for those ids; m_tableServer itself is only read while it is
				// enumerated here.
				enumDict = m_tableServer.GetEnumerator();
				while (enumDict.MoveNext())
				{
					if (enumDict.Value == a_client)
					{
						listEventIds.Add(enumDict.Key);
						((Hashtable)m_tableDataServer).Remove(enumDict.Key);
						((Hashtable)m_tableKeyServer).Remove(enumDict.Key);
					}
				}
			}
			try
			{
				// The collected ids are then announced as inactive, which removes them from
				// m_tableServer and tells their consumers; with no served ids FireOnActive returns
				// at once.
				FireOnActive(a_client, (int[])listEventIds.ToArray(typeof(int)), false);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// fire active command to the consumer
		/// </summary>
		/// <param name="a_client"></param>
		/// <param name="a_arrEventIds"></param>
		/// <param name="a_bActive"></param>
		public void FireOnActive(TelephonyClientProxy a_client, int[] a_arrEventIds, bool a_bActive)
		{
			// An empty id list announces nothing and touches no table.
			if (a_arrEventIds.Length == 0)
			{
				return;
			}

			TelephonyEventBase eventClient = null;
			TelephonyEventBase eventOthers = null;
			ArrayList arrClients = null;
			lock (this)
			{
				// Gathers the key subscriptions consumers already made for ids that become active,
				// so the new server learns which keys it must provide.
				var registerForC = new IntAuxSrvEventsKeyTable();
				foreach (int nId in a_arrEventIds)
				{
					if (a_bActive)
					{
						// Activation always takes over the id, replacing any previous server
						// without notifying it.
						m_tableServer[nId] = a_client;
 						if (m_tableKeyServer.CountKey(nId) > 0)
						{
							((Hashtable)registerForC).Add(nId, ((Hashtable)m_tableKeyServer)[nId]);
						}
					}
					else if (m_tableServer[nId] == a_client)
					{
						// Deactivation only clears ids this client still owns, so an inactive call
						// from a server that was already replaced leaves the new server in place.
						m_tableServer.Remove(nId);
					}
				}
				try
				{
					if (((Hashtable)registerForC).Count > 0)
					{
						// The collected subscriptions go to the serving client only, flagged
						// RegisterForClient.
						registerForC.Export(IntAuxSrvEventsKeyTable.CmdEnum.Register, out int[] arrIds, out string[] arrXmls);
						eventClient = new TelephonyEventOnAuxSrvEventsInfo(arrIds, arrXmls, enumAuxSrvFlags.RegisterForClient);

						if (Log.AuxSrvEvents.IsDebugEnabled)
						{
							Log.AuxSrvEvents.LOG_DEBUG("CALBEREL.Atlas.Telephony.AuxSrvEvents.FireOnActive", "update register for {0}: {1}", a_client.GuidStr, registerForC.Trace());
						}
					}
				}
				catch
				{
				}
				try
				{
					// Consumers of these ids get the bare id list flagged Active or Inactive, with
					// an empty XML array.
					eventOthers = new TelephonyEventOnAuxSrvEventsInfo(a_arrEventIds, new string[0], a_bActive ? enumAuxSrvFlags.Active : enumAuxSrvFlags.Inactive);
					arrClients = GetListClients(a_arrEventIds);
				}
				catch
				{
				}
			}
			try
			{
				// Sending happens after leaving the lock; the serving client receives its
				// subscriptions before the consumers hear about the state change.
				if (eventClient != null)
				{
					a_client.FireOnTelephonyEvent(eventClient);
				}
			}
			catch
			{
			}
			if (eventOthers != null && arrClients != null)
			{
				foreach (TelephonyClientProxy other in arrClients)
				{
					try
					{
						other.FireOnTelephonyEvent(eventOthers);
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// register, unregister keys
		/// </summary>
		/// <param name="a_client"></param>
		/// <param name="a_keys"></param>
		/// <param name="a_bRegister"></param>
		/// <param name="a_bInactive"></param>
		public void FireOnRegister(TelephonyClientProxy a_client, IntAuxSrvEventsKeyTable a_keys, bool a_bRegister, bool a_bInactive)
		{
			// On register, the client is first added as a consumer of every event id in a_keys and
			// told which of those ids already have a server.
			if (a_bRegister)
			{
				var arrEventIds = new ArrayList();
				lock (this)
				{
					foreach (int nEventId in ((Hashtable)a_keys).Keys)
					{
						var arrClients = (ArrayList)m_tableClient[nEventId];
						if (arrClients == null)
						{
							arrClients = new ArrayList();
							m_tableClient[nEventId] = arrClients;
						}
						// Only ids new to this client are reported, unless a_bInactive asks to
						// report again ids it already listens to.
						if (!arrClients.Contains(a_client))
						{
							arrEventIds.Add(nEventId);
							arrClients.Add(a_client);
						}
						else if (a_bInactive)
						{
							// inactive..give client a chance to reevaluate
							// state
							arrEventIds.Add(nEventId);
						}
					}
					// but only send active ones
					for (int n=0; n<arrEventIds.Count; )
					{
						// Drops ids with no entry in m_tableServer, so the Active event lists only
						// served ids; e.g. new ids {1,2} with only 2 served send [2].
						if (m_tableServer.Contains(arrEventIds[n]))
						{
							++n;
						}
						else
						{
							arrEventIds.RemoveAt(n);
						}
					}
				}
				try
				{
					if (arrEventIds.Count > 0)
					{
						TelephonyEventBase @event = new TelephonyEventOnAuxSrvEventsInfo((int[])arrEventIds.ToArray(typeof(int)), new string[0], enumAuxSrvFlags.Active);
						a_client.FireOnTelephonyEvent(@event);
					}
				}
				catch
				{
				}
			}
			// An empty key set stops here; for a register, the consumer bookkeeping above has
			// already run.
			if (((Hashtable)a_keys).Count == 0)
			{
				return;
			}
			// admin clients can send unregister events, for instance if another admin
			// does confstate:1 to the server.
			if (!a_bRegister)
			{
				// On unregister, every consumer of the affected event ids may strip keys from
				// a_keys in place through AuxSrv_PreventUnregisterKeyClient; this runs outside the
				// lock and stops as soon as no key is left.
				ArrayList arrClients = GetListClients(((Hashtable)a_keys).Keys);
				foreach (TelephonyClientProxy other in arrClients)
				{
					other.AuxSrv_PreventUnregisterKeyClient(a_keys);
					if (((Hashtable)a_keys).Count == 0)
					{
						break;
					}
				}
				if (((Hashtable)a_keys).Count == 0)
				{
					return;
				}
			}
			TelephonyEventBase eventOwn = null;
			Hashtable tableClients = null;
			lock (this)
			{
				// m_tableKeyServer applies the command and fills result, which then drives both
				// data cleanup and the notifications to servers.
				var cmd = a_bRegister ? IntAuxSrvEventsKeyTable.CmdEnum.Register : IntAuxSrvEventsKeyTable.CmdEnum.Unregister;
				var result = new IntAuxSrvEventsKeyTable();
				m_tableKeyServer.CmdRange(cmd, a_keys, result);
				if (a_bRegister)
				{
					// For a register, the entries in result are taken out of a_keys by an
					// Unregister command, and the keys left are used to query stored data for the
					// caller.
					a_keys.CmdRange(IntAuxSrvEventsKeyTable.CmdEnum.Unregister, result);
					try
					{
						IntAuxSrvEventsDataTable table = m_tableDataServer.QueryData(a_keys);
						if (table.Count > 0)
						{
							table.Export(out int[] arrIds, out string[] arrXmls, out enumAuxSrvFlags[] arrAccess, out string[] arrAuxXmls);
							eventOwn = new TelephonyEventOnAuxSrvEventsData(arrIds, arrXmls, arrAccess, arrAuxXmls);
						}
					}
					catch
					{
					}
				}
				if (result.Count > 0)
				{
					var tableRegs = new Hashtable();
					IDictionaryEnumerator enumDict = result.GetEnumerator();
					while (enumDict.MoveNext())
					{
						// A null value removes all stored data for that event id; on unregister, a
						// non-null value removes just the listed items.
						if (enumDict.Value == null)
						{
							((Hashtable)m_tableDataServer).Remove(enumDict.Key);
						}
						else if (!a_bRegister)
						{
							m_tableDataServer.RemoveSingle((int)enumDict.Key, (ArrayList)enumDict.Value);
						}
						// Changes are grouped per serving client; ids without a server are
						// skipped, so their changes reach no server.
						var client = (TelephonyClientProxy)m_tableServer[enumDict.Key];
						if (client != null)
						{
							var reg = (IntAuxSrvEventsKeyTable)tableRegs[client];
							if (reg == null)
							{
								reg = new IntAuxSrvEventsKeyTable();
								tableRegs[client] = reg;
							}
							((Hashtable)reg)[enumDict.Key] = enumDict.Value;
						}
					}
					enumDict = tableRegs.GetEnumerator();
					while (enumDict.MoveNext())
					{
						var client = (TelephonyClientProxy)enumDict.Key;
						var reg = (IntAuxSrvEventsKeyTable)enumDict.Value;
						if (((Hashtable)reg).Count == 0)
						{
							continue;
						}
						if (tableClients == null)
						{
							tableClients = new Hashtable();
						}
						try
						{
							reg.Export(IntAuxSrvEventsKeyTable.CmdEnum.Register, out int[] arrIds, out string[] arrXmls);
							// Each server gets one event, flagged RegisterForClient or
							// UnregisterForClient, holding only the changed keys for the ids it
							// serves.
							tableClients.Add(client, new TelephonyEventOnAuxSrvEventsInfo(arrIds, arrXmls, a_bRegister ? enumAuxSrvFlags.RegisterForClient : enumAuxSrvFlags.UnregisterForClient));

							if (Log.AuxSrvEvents.IsDebugEnabled)
							{
								if (a_bRegister)
								{
									Log.AuxSrvEvents.LOG_DEBUG("CALBEREL.Atlas.Telephony.AuxSrvEvents.FireOnRegister", "register for {0}: {1}", client.GuidStr, reg.Trace());
								}
								else
								{
									Log.AuxSrvEvents.LOG_DEBUG("CALBEREL.Atlas.Telephony.AuxSrvEvents.FireOnRegister", "unregister for {0}: {1}", client.GuidStr, reg.Trace());
								}
							}
						}
						catch
						{
						}
					}
				}
			}
			try
			{// for admin provide full infos for registration
				if (eventOwn != null)
				{
					a_client.FireOnTelephonyEvent(eventOwn);
				}
			}
			catch
			{
			}
			// Server notifications are fired last, outside the lock, and a failure for one server
			// does not stop the others.
			if (tableClients != null)
			{
				IDictionaryEnumerator enumDict = tableClients.GetEnumerator();
				while (enumDict.MoveNext())
				{
					try
					{
						((TelephonyClientProxy)enumDict.Key).FireOnTelephonyEvent((TelephonyEventBase)enumDict.Value);
					}
					catch
					{
					}
				}
			}
		}

		// change on server
		public void FireOnChange(IntAuxSrvEventsDataTable a_table, IntAuxSrvEventsKeyTable a_keysUnregister)
		{
			// An empty change set is ignored and a_keysUnregister is left untouched.
			if (((Hashtable)a_table).Count == 0)
			{
				return;
			}

			ArrayList arrClients = null;
			lock (this)
			{
				IDictionaryEnumerator enumDict = ((Hashtable)a_table).GetEnumerator();
				while (enumDict.MoveNext())
				{
					int nEventId = (int)enumDict.Key;
					var arrData = (ATTAuxSrvEventsDataList)enumDict.Value;
					foreach (ATTAuxSrvEventsData single in arrData)
					{
						// Only items flagged DataChanged are stored in m_tableDataServer; the
						// others are still offered to consumers below but not kept.
						if ((single.Flags & enumAuxSrvFlags.DataChanged) != 0)
						{
							m_tableDataServer.Add(nEventId, single);
						}
						if ((single.Flags & enumAuxSrvFlags.InPlace) != 0)
						{
							// Items flagged InPlace add their key to the caller's
							// a_keysUnregister, so those keys are withdrawn from servers and
							// consumers further down.
							a_keysUnregister.CmdSingle(IntAuxSrvEventsKeyTable.CmdEnum.Register, nEventId, single.Key);
						}
					}
				}
				arrClients = GetListClients(((Hashtable)a_table).Keys);
				if (((Hashtable)a_keysUnregister).Count > 0)
				{
					// The collected keys leave the server-side subscriptions in the same locked
					// step in which the consumer list is taken.
					m_tableKeyServer.CmdRange(IntAuxSrvEventsKeyTable.CmdEnum.Unregister, a_keysUnregister);
				}
			}
			foreach (TelephonyClientProxy client in arrClients)
			{
				try
				{
					// Each consumer filters the change set itself; an empty filtered table means
					// that consumer gets no data event.
					IntAuxSrvEventsDataTable tableClient = client.AuxSrv_QueryData(a_table);
					if (((Hashtable)tableClient).Count == 0)
					{
						continue;
					}
					tableClient.Export(out int[] arrIds, out string[] arrXmls, out enumAuxSrvFlags[] arrAccess, out string[] arrAuxXmls);
					TelephonyEventBase @event = new TelephonyEventOnAuxSrvEventsData(arrIds, arrXmls, arrAccess, arrAuxXmls);
					client.FireOnTelephonyEvent(@event);

					if (Log.AuxSrvEvents.IsDebugEnabled)
					{
						Log.AuxSrvEvents.LOG_DEBUG("CALBEREL.Atlas.Telephony.AuxSrvEvents.FireOnChange", "change for {0}: {1}", client.GuidStr, tableClient.Trace());
					}
				}
				catch
				{
				}
				// Reached after a sent event or a failed query, but skipped by the continue above
				// when the consumer's filtered table was empty.
				if (((Hashtable)a_keysUnregister).Count > 0)
				{
					client.AuxSrv_UnregisterKeyClient(a_keysUnregister);
				}
			}
		}
	}
}
