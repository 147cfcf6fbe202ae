/*
 * Keeps one shared list of well-known call numbers and serves dial-parameter data to connected
 * clients, telling them about changes. Clients register through AddClient, which can also hook the
 * UMS phone-access manager and trigger the first build of the list. UpdateWellknownNumbers merges
 * numbers from TelephonyAdmin, valid number patterns and voicemail numbers from the UMS
 * configuration under a lock. It also copies the UMS ISDN gateway settings into the UMS
 * dial-parameter object. Dial-parameter changes and number-list changes are sent to every
 * registered callback by RaiseOnChanged on a thread-pool task. Init must supply a root before
 * UpdateWellknownNumbers does any work.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.UMS;

namespace CALBEREL.Atlas.Telephony
{
    public class TelephonyService : ITelephonyService, IATConnectionServerControl<ITelephonyServiceCallback>
    {
        /// <summary>
        /// The constructor is private, so this is the only instance.
        /// </summary>
        public static readonly TelephonyService Instance = new TelephonyService();

        /// <summary>
        /// Registered clients keyed by their connection. AddClient overwrites the callback of a
        /// client already present.
        /// </summary>
        private readonly
            ConcurrentDictionary<IATConnectionClientControl, ATCallbackContractWrapper<ITelephonyServiceCallback>>
            ClientControl =
                new ConcurrentDictionary<IATConnectionClientControl, ATCallbackContractWrapper<ITelephonyServiceCallback
                >>();

        /// <summary>
        /// Serializes the list rebuild and the edits to m_umsDP inside UpdateWellknownNumbers.
        /// </summary>
        private readonly object m_lockUpdate = new object();
        /// <summary>
        /// Dial parameters filled from the UMS ISDN gateway settings. Its Guid is how GetDialParam
        /// recognises a request for UMS data.
        /// </summary>
        private readonly ATTDialParamObjectSerial m_umsDP = new ATTDialParamObjectSerial(ATTService.UMDialParamGuid, DateTime.UtcNow);
        /// <summary>
        /// Stays true until a remote client is added. While true, each AddClient tries again to
        /// hook the UMS configuration.
        /// </summary>
        private bool m_autoInit = true;

        private TelephonyModuleInfo m_root;
        /// <summary>
        /// Null until the first successful update. After that it is replaced as a whole list, never
        /// edited in place.
        /// </summary>
        private List<Tuple<ATTCallNumber, ATTInternalNumberType, ATGuid>> m_wellknownNumbers;

        private IUMSPhoneAccessManager m_umsConfig;

        /// <summary>
        /// Cached service built from m_umsDP. It is set back to null when the gateway settings
        /// change so it is rebuilt.
        /// </summary>
        private CnoServiceClass m_umsDPService;

        private TelephonyService()
        {
        }

        /// <summary>
        /// Builds the service lazily but caches it only on an MTA thread, so STA callers get a new
        /// instance each time. A creation failure is logged and yields null.
        /// </summary>
        private CnoServiceClass UmsDPService
        {
            get
            {
                try
                {
                    var s = m_umsDPService;
                    if (s == null)
                    {
                        s = m_umsDP.CreateCnoService(false, false, false, Log.Module);
                        if (s != null && Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
                        {
                            m_umsDPService = s;
                        }
                    }

                    return s;
                }
                catch (Exception e)
                {
                    Log.Module.ERROR(e);
                }

                return null;
            }
        }

        /// <summary>
        /// Until this is called with a non-null root, UpdateWellknownNumbers returns NONE without
        /// doing anything.
        /// </summary>
        public void Init(TelephonyModuleInfo a_root)
        {
            m_root = a_root;
        }

        public void AddClient(IATConnectionClientControl a_client, ATCallbackContractWrapper<ITelephonyServiceCallback> a_callback)
        {
            ClientControl[a_client] = a_callback;

            // The call that sees the first remote client still makes this attempt; only later
            // calls skip it.
            if (m_autoInit)
            {
                if (a_client.IsRemoteClient)
                {
                    m_autoInit = false;
                }

                // The list is rebuilt only when this call is the one that newly subscribed to the
                // UMS events.
                if (InitUmsConfigEvent())
                {
                    UpdateWellknownNumbers();
                }
            }
        }

        public void RemoveClient(IATConnectionClientControl a_client,
            ATCallbackContractWrapper<ITelephonyServiceCallback> a_callback)
        {
            // The callback argument is ignored; removal is by client key only.
            ClientControl.TryRemove(a_client, out var value);
        }

        public List<Tuple<ATTCallNumber, ATTInternalNumberType, ATGuid>> GetWellknownNumbers(object a_options)
        {
            // An empty list is returned if no update has published one yet.
            var items = m_wellknownNumbers ?? new List<Tuple<ATTCallNumber, ATTInternalNumberType, ATGuid>>();
            // Pattern entries (CNO_MATCH) are hidden unless the EnableNumberMatch option is true.
            // Without filtering, the shared published list itself is returned.
            if (ATTCltRoot.GetOptionBool(a_options, "EnableNumberMatch", false) == false)
            {
                return items.Where(x => x.Item1.CnoType != enumCallNumbers.CNO_MATCH).ToList();
            }

            return items;
        }

        /// <summary>
        /// Returns (stream, modify time). An unknown guid gives (null, 0). A non-zero a_modifyTime
        /// equal to the current one gives (null, that time), meaning unchanged; for example, 0
        /// always fetches the stream.
        /// </summary>
        public Tuple<string, int> GetDialParam(ATGuid a_guid, int a_modifyTime, object a_options)
        {
            CnoServiceClass s;
            if (a_guid == m_umsDP.Guid)
            {
                s = UmsDPService;
            }
            else
            {
                s = TelephonyConfigManager.Instance.DialParamManager.GetCnoService(a_guid);
            }

            if (s == null)
            {
                return Tuple.Create<string, int>(null, 0);
            }

            if (a_modifyTime != 0 && s.ModifyTime == a_modifyTime)
            {
                return Tuple.Create<string, int>(null, a_modifyTime);
            }

            // The DataVersion option defaults to 1. For UMS the object itself is passed, because
            // the manager does not look it up by guid.
            return Tuple.Create(a_guid == m_umsDP.Guid
                ? TelephonyConfigManager.Instance.DialParamManager.GetCnoServiceStream(m_umsDP, false, ATTCltRoot.GetOptionInt(a_options, "DataVersion", 1))
                : TelephonyConfigManager.Instance.DialParamManager.GetCnoServiceStream(a_guid, false,
                ATTCltRoot.GetOptionInt(a_options, "DataVersion", 1)), s.ModifyTime);
        }

        /// <summary>
        /// Returns the flags for what changed and raises the matching events after the lock is
        /// released.
        /// </summary>
        internal ATTServiceEventFlags UpdateWellknownNumbers(UMCacheCallToVoicemailChangedEventArgs a_umsConfig = null)
        {
            if (m_root == null)
            {
                return ATTServiceEventFlags.NONE;
            }

            var c = ATTServiceEventFlags.NONE;
            // With no event data, a snapshot is pulled from the UMS manager. If that fails, it is
            // logged and the rebuild goes on without UMS numbers.
            if (a_umsConfig == null && m_umsConfig != null)
            {
                try
                {
                    m_umsConfig.GetCacheCallToVoicemail(out var cache, out var ums);
                    a_umsConfig = new UMCacheCallToVoicemailChangedEventArgs(cache, ums);
                }
                catch (Exception e)
                {
                    Log.Module.ERROR(e);
                }
            }

            try
            {
                lock (m_lockUpdate)
                {
                    // The list is built from scratch each time. Admin numbers carry the service
                    // guid of their own call number.
                    var wellKnownNumbers = TelephonyAdmin.Instance.GetWellknownNumbers()
                        .Select(x => Tuple.Create(x.Item1, x.Item2, x.Item1.CnoServiceGuid)).ToList();
                    foreach (var reg in TelephonyAdmin.Instance.GetWellknownNumberMatches())
                    {
                        // Invalid patterns are left out.
                        if (reg.IsValid == false)
                        {
                            continue;
                        }

                        // Valid patterns are stored as CNO_MATCH entries created from the pattern
                        // text.
                        wellKnownNumbers.Add(Tuple.Create(ATTCallNumber.CreateFromHashCode(reg.Pattern, enumCallNumbers.CNO_MATCH), reg.NumberType, reg.CnoServiceGuid));
                    }

                    if (a_umsConfig != null)
                    {
                        if (a_umsConfig.IsdnGateway != null)
                        {
                            // Changed is cleared first so the check below reflects only the
                            // assignments that follow.
                            m_umsDP.Changed = false;
                            m_umsDP.CountryCode = a_umsConfig.IsdnGateway.CountryCode;
                            m_umsDP.AreaCode = a_umsConfig.IsdnGateway.AreaCode;
                            // Only the first base number is used. With no base numbers the home
                            // number is cleared.
                            if (a_umsConfig.IsdnGateway.BaseNumbers.Count > 0)
                            {
                                m_umsDP.HomeNumber = a_umsConfig.IsdnGateway.BaseNumbers[0];
                            }
                            else
                            {
                                m_umsDP.HomeNumber = string.Empty;
                            }

                            m_umsDP.InternalCnoLength = a_umsConfig.IsdnGateway.LengthOfInternalNumbers;
                            m_umsDP.TrkAccessCode = a_umsConfig.IsdnGateway.LongDistanceAccess;
                            m_umsDP.StripTrkAccessCodeInc = a_umsConfig.IsdnGateway.RemoveIncomingAccessCode;
                            m_umsDP.StripTrkAccessCodeOut = a_umsConfig.IsdnGateway.RemoveOutgoingAccessCode;
                            if (m_umsDP.Changed)
                            {
                                // The new timestamp lets GetDialParam callers see a changed
                                // ModifyTime. Dropping the cached service makes UmsDPService
                                // rebuild it with the new values.
                                m_umsDP.ModifyTimeStamp = DateTime.UtcNow;
                                m_umsDPService = null;
                                c |= ATTServiceEventFlags.DATA_CHANGED;
                            }
                        }

                        if (a_umsConfig.Cache != null)
                        {
                            // Read after the reset above, so voicemail numbers are parsed with the
                            // current gateway settings.
                            var svcUmsDP = UmsDPService;
                            // A non-empty Item1 becomes a call-to-voicemail entry tied to the UMS
                            // guid.
                            if (!string.IsNullOrEmpty(a_umsConfig.Cache.Item1))
                            {
                                wellKnownNumbers.Add(Tuple.Create(
                                    ATTCallNumber.CreateFromHashCode(a_umsConfig.Cache.Item1,
                                        enumCallNumbers.CNO_CALL_TO_VOICEMAIL), ATTInternalNumberType.Voicemail,
                                    m_umsDP.Guid));
                            }

                            if (a_umsConfig.Cache.Item2 != null)
                            {
                                foreach (var s in a_umsConfig.Cache.Item2)
                                {
                                    // Each number gets the international dial prefix and is parsed
                                    // in the UMS context. Internal numbers are reduced to basic
                                    // format when that conversion succeeds and gives a non-empty
                                    // result.
                                    var cno = new ATTCallNumber(svcUmsDP.InternationalDialPrefix + s, svcUmsDP);
                                    if (cno.IsInternal)
                                    {
                                        var rtn = cno.TryGetCallNumber(enumCallNumberFormat.CNO_BASIC);
                                        if (rtn.Item2 && string.IsNullOrEmpty(rtn.Item1) == false)
                                        {
                                            cno.SetCallNumber(rtn.Item1);
                                        }
                                    }

                                    wellKnownNumbers.Add(Tuple.Create(cno, ATTInternalNumberType.Voicemail,
                                        m_umsDP.Guid));
                                }
                            }
                        }
                    }

                    var items = m_wellknownNumbers;
                    // Publishes on a UMS data change, on the first run, or when content or order
                    // differs. SequenceEqual compares the tuples element by element.
                    if ((c & ATTServiceEventFlags.DATA_CHANGED) != ATTServiceEventFlags.NONE || items == null ||
                        !wellKnownNumbers.SequenceEqual(items))
                    {
                        m_wellknownNumbers = wellKnownNumbers;
                        c |= ATTServiceEventFlags.MODULE_NUMBERS;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Module.ERROR(e);
            }

            // Events are raised outside the lock. A logged exception still raises any flags set
            // before it.
            if ((c & ATTServiceEventFlags.DATA_CHANGED) != ATTServiceEventFlags.NONE)
            {
                RaiseOnChanged(ATTServiceEventFlags.DATA_CHANGED, m_umsDP.Guid);
            }

            if ((c & ATTServiceEventFlags.MODULE_NUMBERS) != ATTServiceEventFlags.NONE)
            {
                RaiseOnChanged(ATTServiceEventFlags.MODULE_NUMBERS);
            }

            return c;
        }

        /// <summary>
        /// Subscribes to dial-parameter changes, hooks UMS, then builds the list, so the list can
        /// already include UMS numbers.
        /// </summary>
        internal void InitConfigEvent()
        {
            TelephonyConfigManager.Instance.RegisterEvent(ATTConfigObject.DIAL_PARAM, EvtOnConfigChange, false);
            InitUmsConfigEvent();
            UpdateWellknownNumbers();
        }

        private bool InitUmsConfigEvent()
        {
            try
            {
                if (m_umsConfig == null)
                {
                    var m = Services.UmsManager;
                    if (m != null)
                    {
                        var ums = m.ManagerPhoneAccess;
                        if (ums != null)
                        {
                            // Only the caller that installs the manager subscribes and returns
                            // true, so a concurrent call cannot attach the handler twice.
                            if (Interlocked.CompareExchange(ref m_umsConfig, ums, null) == null)
                            {
                                ums.OnCacheCallToVoicemailChanged += EvtOnCacheCallToVoicemailChanged;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Module.ERROR(e);
            }

            return false;
        }

        /// <summary>
        /// Clearing m_umsConfig lets a later InitUmsConfigEvent hook UMS again.
        /// </summary>
        internal void DeinitConfigEvent()
        {
            TelephonyConfigManager.Instance.UnregisterEvent(ATTConfigObject.DIAL_PARAM, EvtOnConfigChange);
            if (m_umsConfig != null)
            {
                m_umsConfig.OnCacheCallToVoicemailChanged -= EvtOnCacheCallToVoicemailChanged;
                m_umsConfig = null;
            }
        }

        private void EvtOnCacheCallToVoicemailChanged(object sender, UMCacheCallToVoicemailChangedEventArgs e)
        {
            // Exceptions are logged here so they do not reach the code that raised the UMS event.
            try
            {
                Log.Module.TRACE("TelephonyService: UMS configuration has changed");

                UpdateWellknownNumbers(e);
            }
            catch (Exception ex)
            {
                Log.Module.ERROR(ex);
            }
        }

        private void EvtOnConfigChange(ATTConfigObject a_objectType, ATGuid a_guid,
            ATTConfigChangeReason a_nReason, ATTConfigObjectChange a_change, ATTConfigObjectSerial a_deletedObject)
        {
            // Only dial-parameter changes are forwarded, with the guid of the changed object.
            if (a_objectType != ATTConfigObject.DIAL_PARAM)
            {
                return;
            }

            RaiseOnChanged(ATTServiceEventFlags.DATA_CHANGED, a_guid);
        }

        private void RaiseOnChanged(ATTServiceEventFlags a_changed, object a_data = null)
        {
            // NONE is ignored, so callers can pass combined flags without checking them.
            if (a_changed == ATTServiceEventFlags.NONE)
            {
                return;
            }

            // Sending runs on the thread pool so the caller, which may hold config or UMS
            // callbacks, does not wait on clients.
            Task.Run(() =>
            {
                try
                {
                    // A snapshot is taken so clients added or removed during sending do not
                    // disturb the loop.
                    var items = ClientControl.Values.ToList();
                    Log.Module.TRACE("TelephonyService: Raising event {0} to {1} clients", new object[] { a_changed, items.Count });
                    foreach (var client in items)
                    {
                        // A failing client is skipped silently so the remaining clients are still
                        // notified.
                        try
                        {
                            client.Interface.OnChanged(a_changed, a_data);
                        }
                        catch
                        {
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Module.ERROR(e);
                }
            });
        }
    }
}
