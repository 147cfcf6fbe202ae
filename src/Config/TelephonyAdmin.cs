/*
 * Keeps a lazily built cache of well-known numbers and regular-expression patterns, read from the
 * var-config of the active, enabled PBXes, and uses it to find a call number's type and owning
 * PBX. Exact numbers are compared by hash first, then the patterns are tried. The cache is dropped
 * whenever InitConfigEvent's registered handler sees a PBX or dial parameter change, and the next
 * read rebuilds it. The same singleton creates or updates a PBX line record from option values and
 * queues line creation and line test jobs; those two need Init to have set the module root first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using CALBEREL.Atlas;
using CALBEREL.Atlas.Log;


namespace CALBEREL.Atlas.Telephony.Config
{
    /// <summary>
    /// Telephony administration of the module: well-known numbers of the PBXes (follow-me, voicemail, remote SIP
    /// targets), number types, line configuration sync for the line creation (Job2_CreatePBXLines), line test (Job_LineTest).
    /// Well-known numbers come from the var-config of the enabled PBXes: "Wellknown&lt;type&gt;" holds numbers,
    /// "Wellknown&lt;type&gt;Match" regular expressions (both ';'-separated), type = FollowMe, Voicemail, RemoteSIPTarget.
    /// </summary>
    public class TelephonyAdmin : ITelephonyAdmin
    {
        /// <summary>
        /// The constructor is private, so this is the only instance; callers reach every method
        /// through it.
        /// </summary>
        public static readonly TelephonyAdmin Instance = new TelephonyAdmin();

        #region Helper classes
        /// <summary>
        /// one well-known number pattern of a PBX
        /// </summary>
        public class WellknownNumberMatch
        {
            /// <summary>
            /// A pattern that does not compile leaves Regex null instead of throwing. Loading goes
            /// on with the other entries, and IsValid reports the failure.
            /// </summary>
            public WellknownNumberMatch(string a_pattern, ATTInternalNumberType a_type, ATGuid a_cnoServiceGuid, ATGuid a_pbx)
            {
                Pattern = a_pattern;
                NumberType = a_type;
                CnoServiceGuid = a_cnoServiceGuid;
                PBXGuid = a_pbx;
                try
                {
                    Regex = new Regex(a_pattern, RegexOptions.CultureInvariant);
                }
                catch (ArgumentException)
                {
                    Regex = null;
                }
            }

            public string Pattern { get; private set; }
            public ATTInternalNumberType NumberType { get; private set; }
            public ATGuid CnoServiceGuid { get; private set; }
            public ATGuid PBXGuid { get; private set; }
            public Regex Regex { get; private set; }
            /// <summary>
            /// GetNumberTypeExtended checks this before using Regex, so invalid entries never match
            /// anything.
            /// </summary>
            public bool IsValid { get { return Regex != null; } }

            public override string ToString()
            {
                return string.Format("{0}:{1}", NumberType, Pattern);
            }
        }

        // well-known numbers and patterns, built from the PBX config on demand, reset on config changes
        private class WellknownCache
        {
            public readonly List<Tuple<ATTCallNumber, ATTInternalNumberType>> m_numbers = new List<Tuple<ATTCallNumber, ATTInternalNumberType>>();
            /// <summary>
            /// This list runs parallel to m_numbers: index i in both describes the same number.
            /// LoadWellknown adds to both together, and the lookup reads the PBX at the index where
            /// the hash matched.
            /// </summary>
            public readonly List<ATGuid> m_numberPBXs = new List<ATGuid>();
            /// <summary>
            /// Invalid patterns are kept here as well; only the lookup skips them.
            /// </summary>
            public readonly List<WellknownNumberMatch> m_matches = new List<WellknownNumberMatch>();
        }
        #endregion

        /// <summary>
        /// This order is the order in which each PBX's numbers and patterns are loaded. Because the
        /// first hit wins, it decides which type is returned when two types list the same number.
        /// </summary>
        private static readonly ATTInternalNumberType[] s_wellknownTypes = { ATTInternalNumberType.FollowMe, ATTInternalNumberType.Voicemail, ATTInternalNumberType.RemoteSIPTarget };

        /// <summary>
        /// This stays null until Init runs; until then CreatePBXLines and TestPBXLine report the
        /// PBX as not found.
        /// </summary>
        private TelephonyModuleInfo m_root;
        /// <summary>
        /// Null means not loaded yet. Init, both event (de)registrations and every config change
        /// reset it, and the Cache property reloads it on the next read.
        /// </summary>
        private WellknownCache m_cache;
        /// <summary>
        /// This flag makes registration happen once: a second InitConfigEvent, or a
        /// DeinitConfigEvent without a prior Init, returns without touching the config manager.
        /// </summary>
        private bool m_configEvents;
        private readonly object m_mux = new object();
        private string m_LogContextFmt = "CALBEREL.Atlas.Telephony.Config.TelephonyAdmin.{0}";

        private TelephonyAdmin()
        {
        }

        private string LogContext(string a_func)
        {
            return string.Format(m_LogContextFmt, a_func);
        }

        #region Init
        /// <summary>
        /// The module root and the cache are set without taking m_mux.
        /// </summary>
        public void Init(TelephonyModuleInfo a_root)
        {
            m_root = a_root;
            m_cache = null;
        }

        /// <summary>
        /// The flag is tested and set under the lock so only one caller registers. The handlers
        /// themselves are registered after the lock is released.
        /// </summary>
        internal void InitConfigEvent()
        {
            lock (m_mux)
            {
                if (m_configEvents) return;
                m_configEvents = true;
                m_cache = null;
            }
            TelephonyConfigManager.Instance.RegisterEvent(ATTConfigObject.PBX, EvtOnConfigChange);
            TelephonyConfigManager.Instance.RegisterEvent(ATTConfigObject.DIAL_PARAM, EvtOnConfigChange);
        }

        internal void DeinitConfigEvent()
        {
            lock (m_mux)
            {
                if (!m_configEvents) return;
                m_configEvents = false;
                m_cache = null;
            }
            TelephonyConfigManager.Instance.UnregisterEvent(ATTConfigObject.PBX, EvtOnConfigChange);
            TelephonyConfigManager.Instance.UnregisterEvent(ATTConfigObject.DIAL_PARAM, EvtOnConfigChange);
        }

        private void EvtOnConfigChange(ATTConfigObject a_objectType, ATGuid a_guid, ATTConfigChangeReason a_nReason,
                                       ATTConfigObjectChange a_change, ATTConfigObjectSerial a_deletedObject)
        {
            // A change with reason None leaves the cache as it is.
            if (a_nReason == ATTConfigChangeReason.None)
                return;

            Log.Config.LOG_DEBUG(LogContext("EvtOnConfigChange"), "{0} {1} {2}: well-known numbers reset", a_objectType, a_guid, a_nReason);
            lock (m_mux)
            {
                // Clearing the field is enough: the next Cache read rebuilds from the current
                // config. Callers that already hold the old cache object can keep using it.
                m_cache = null;
            }

            // the dial parameter changes reach the service itself
            if (a_objectType == ATTConfigObject.PBX)
            {
                TelephonyService.Instance.UpdateWellknownNumbers();
            }
        }
        #endregion

        #region Well-known numbers
        /// <summary>
        /// LoadWellknown runs inside the lock, so concurrent first reads wait for one load instead
        /// of loading twice.
        /// </summary>
        private WellknownCache Cache
        {
            get
            {
                lock (m_mux)
                {
                    if (m_cache == null)
                    {
                        m_cache = LoadWellknown();
                    }
                    return m_cache;
                }
            }
        }

        private WellknownCache LoadWellknown()
        {
            var cache = new WellknownCache();
            // Only PBXes returned by the Active query whose Enabled flag is set contribute numbers
            // or patterns.
            foreach (ATTPBXObjectSerial pbx in TelephonyConfigManager.Instance.PBXManager.Query(ATTPBXQueryParam.Active, null).Cast<ATTPBXObjectSerial>().Where(p => p.Enabled))
            {
                // The number service is fetched once per PBX, and only when that PBX has at least
                // one number. If it stays null, numbers are built without it.
                CnoServiceClass cnoService = null;
                foreach (ATTInternalNumberType type in s_wellknownTypes)
                {
                    // The key is "Wellknown" followed by the enum name. For example, Voicemail
                    // reads "WellknownVoicemail", and a value "100; 200;;" yields "100" and "200".
                    foreach (string number in SplitList(pbx.GetVarConfigString("Wellknown" + type, null)))
                    {
                        // Both lists are appended only after the number has been built, so a
                        // number that throws is logged and skipped without breaking the index
                        // pairing.
                        try
                        {
                            if (cnoService == null)
                            {
                                cnoService = TelephonyConfigManager.Instance.DialParamManager.GetCnoService(pbx.DialParamGuid);
                            }
                            var cno = cnoService != null ? new ATTCallNumber(number, cnoService) : new ATTCallNumber(number);
                            // The service guid is set to the PBX's dial parameter even when no
                            // number service was found.
                            cno.CnoServiceGuid = pbx.DialParamGuid;
                            cache.m_numbers.Add(Tuple.Create(cno, type));
                            cache.m_numberPBXs.Add(pbx.Guid);
                        }
                        catch (Exception ex)
                        {
                            Log.Config.LOG_WARNING(LogContext("LoadWellknown"), "PBX '{0}': invalid {1} number '{2}': {3}", pbx.Name, type, number, ex.Message);
                        }
                    }

                    foreach (string pattern in SplitList(pbx.GetVarConfigString("Wellknown" + type + "Match", null)))
                    {
                        // A pattern is stored with its PBX so a match can report which PBX the
                        // number belongs to.
                        var match = new WellknownNumberMatch(pattern, type, pbx.DialParamGuid, pbx.Guid);
                        if (!match.IsValid)
                        {
                            Log.Config.LOG_WARNING(LogContext("LoadWellknown"), "PBX '{0}': invalid {1} pattern '{2}'", pbx.Name, type, pattern);
                        }
                        cache.m_matches.Add(match);
                    }
                }
            }
            Log.Config.LOG_DEBUG(LogContext("LoadWellknown"), "{0} well-known numbers, {1} patterns", cache.m_numbers.Count, cache.m_matches.Count);
            return cache;
        }

        /// <summary>
        /// Null or whitespace input gives no entries. Otherwise the value is split on ';', each
        /// part trimmed and empty parts dropped, so "a; ;b" becomes "a", "b".
        /// </summary>
        private static IEnumerable<string> SplitList(string a_list)
        {
            if (string.IsNullOrWhiteSpace(a_list))
                return Enumerable.Empty<string>();
            return a_list.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0);
        }

        /// <summary>
        /// A new list is returned so callers cannot change the cache's lists; the elements are the
        /// cached ones.
        /// </summary>
        public List<Tuple<ATTCallNumber, ATTInternalNumberType>> GetWellknownNumbers()
        {
            return Cache.m_numbers.ToList();
        }

        public List<WellknownNumberMatch> GetWellknownNumberMatches()
        {
            return Cache.m_matches.ToList();
        }

        /// <summary>
        /// The owning PBX found by the extended lookup is discarded.
        /// </summary>
        public ATTInternalNumberType GetNumberType(ATTCallNumber a_number)
        {
            ATGuid pbx = ATGuid.Empty;
            return GetNumberTypeExtended(a_number, ref pbx);
        }

        /// <summary>
        /// type of the number (a well-known number or one matching a well-known pattern) and the PBX it belongs to
        /// </summary>
        public ATTInternalNumberType GetNumberTypeExtended(ATTCallNumber a_number, ref ATGuid a_pbxGuid)
        {
            // Null or empty numbers return None and leave a_pbxGuid unchanged.
            if (a_number == null || a_number.IsEmpty)
                return ATTInternalNumberType.None;

            WellknownCache cache = Cache;
            // Exact numbers are matched by comparing number hashes. The first hit in load order
            // wins: PBX query order first, then the type order above.
            string hash = a_number.GetCnoHash();
            for (int i = 0; i < cache.m_numbers.Count; i++)
            {
                if (string.Equals(cache.m_numbers[i].Item1.GetCnoHash(), hash))
                {
                    a_pbxGuid = cache.m_numberPBXs[i];
                    return cache.m_numbers[i].Item2;
                }
            }

            // Patterns are tried against both the hash and the plain call number, so a pattern may
            // be written for either form. If nothing matches, a_pbxGuid is not written.
            string number = a_number.GetCallNumber();
            foreach (WellknownNumberMatch match in cache.m_matches)
            {
                if (match.IsValid && (match.Regex.IsMatch(hash) || (number != null && match.Regex.IsMatch(number))))
                {
                    a_pbxGuid = match.PBXGuid;
                    return match.NumberType;
                }
            }
            return ATTInternalNumberType.None;
        }
        #endregion

        #region PBX lines
        /// <summary>
        /// Creates or updates the PBX line of the address (line configuration of the phone lines).
        /// Options: idExludeNumbers, idDID, idLKZ (dialing rules, stored in the line's var-config), LogSource.
        /// Returns the counters (not verified, existing, created), null if the PBX is unknown.
        /// </summary>
        public (int cntNotVerified, int cntExisting, int cntCreated)? PBXSyncLineConfig(ATGuid a_pbx, string a_address, ATGuid a_dialParam, ATGuid a_lineVarConfig, ref ATTPBXLineObjectSerial a_line, string a_options)
        {
            // The LogSource option lets the caller route these log lines under its own context;
            // without it the method's own context is used.
            string logSource = ATTCltRoot.GetOptionString(a_options, "LogSource", LogContext("PBXSyncLineConfig"));
            ATTPBXObjectSerial pbx = TelephonyConfigManager.Instance.PBXManager.ACSys_Get(a_pbx);
            if (pbx == null)
            {
                Log.Config.LOG_WARNING(logSource, "PBX {0} not found", a_pbx);
                return null;
            }
            // An empty address counts as one not-verified line. No query is made and a_line is
            // left unchanged.
            if (string.IsNullOrWhiteSpace(a_address))
            {
                return (1, 0, 0);
            }

            ArrayList lines = TelephonyConfigManager.Instance.PBXLineManager.QueryPBX(a_pbx, ATTPBXLineQueryParam.Address, a_address);
            // When several lines share the address, the first is returned as existing and nothing
            // is modified.
            if (lines.Count > 1)
            {
                Log.Config.LOG_DEBUG(logSource, "{0} is existing in {1} lines", a_address, lines.Count);
                a_line = (ATTPBXLineObjectSerial)lines[0];
                return (0, 1, 0);
            }

            bool create = lines.Count == 0;
            ATTPBXLineObjectSerial line = create ? TelephonyConfigManager.Instance.PBXLineManager.GetNew() : (ATTPBXLineObjectSerial)lines[0];
            line.DialParamGuid = a_dialParam;
            line.PBXLineVarConfigGuid = a_lineVarConfig;
            // Each option is written when it has a value and removed when it is empty, so an
            // option cleared by the caller does not linger on an existing line.
            foreach (string key in new[] { "idExludeNumbers", "idDID", "idLKZ" })
            {
                string value = ATTCltRoot.GetOptionString(a_options, key, null);
                if (!string.IsNullOrEmpty(value))
                {
                    line.VarConfig[key] = value;
                }
                else if (line.VarConfig.ContainsKey(key))
                {
                    line.VarConfig.Remove(key);
                }
            }

            // PBX and address are set only on new lines, before FormatName and Create, so both see
            // them. Existing lines keep theirs.
            if (create)
            {
                line.PBXGuid = a_pbx;
                line.LineAddress = a_address;
                TelephonyConfigManager.Instance.PBXLineManager.FormatName(line);
                TelephonyConfigManager.Instance.PBXLineManager.Create(ref line);
                Log.Config.LOG_DEBUG(logSource, "{0} created: {1}", a_address, ((ATTConfigObjectSerial)line).Name);
            }
            else
            {
                TelephonyConfigManager.Instance.PBXLineManager.Modify(ref line);
                Log.Config.LOG_DEBUG(logSource, "{0} is an existing line: {1}", a_address, ((ATTConfigObjectSerial)line).Name);
            }
            a_line = line;
            // Exactly one counter is 1 on every non-null return; for example, an updated line
            // gives (0, 1, 0).
            return create ? (0, 0, 1) : (0, 1, 0);
        }

        /// <summary>
        /// Starts the line creation of a running PBX (Job2_CreatePBXLines on the PBX's queue); the result is
        /// reported through PBXManager.ACSys_SetPBXLineCreateResult.
        /// </summary>
        public bool CreatePBXLines(ATGuid a_pbx, string a_options)
        {
            // The running PBX is looked up among the module root's command proxies. This is null
            // before Init or when the PBX has no proxy.
            PhoneCmdProxy pbx = m_root != null ? (PhoneCmdProxy)m_root.PhoneCmdProxys[a_pbx] : null;
            if (pbx == null)
            {
                Log.Config.LOG_WARNING(LogContext("CreatePBXLines"), "PBX {0} not found", a_pbx);
                return false;
            }
            // The result is set to Running before the job is queued. If AddJob refuses the job, it
            // is set to Failed with the PBX's last error text, so the state never stays Running
            // for a job that was not queued.
            TelephonyConfigManager.Instance.PBXManager.ACSys_SetPBXLineCreateResult(a_pbx, ATTAdminActionState.Running, "");
            if (pbx.PBXControl.AddJob(new Job2_CreatePBXLines(pbx, a_options)))
                return true;
            TelephonyConfigManager.Instance.PBXManager.ACSys_SetPBXLineCreateResult(a_pbx, ATTAdminActionState.Failed, ResX.Ids_Create_Error(pbx.GetLastErrorText(Environment.NewLine)));
            return false;
        }

        /// <summary>
        /// Tests a PBX line (Job_LineTest on the module's queue): an open line is reopened (a_reopen), one out of
        /// service is tested (a_test). False if the line or its PBX is unknown.
        /// </summary>
        public bool TestPBXLine(ATGuid a_line, bool a_reopen, bool a_test)
        {
            // The line's PBX comes from the line configuration, and the PBX must also have a
            // running proxy.
            ATGuid guidPBX = TelephonyConfigManager.Instance.PBXLineManager.ACSys_GetPBXGuid(a_line);
            PhoneCmdProxy pbx = m_root != null ? (PhoneCmdProxy)m_root.PhoneCmdProxys[guidPBX] : null;
            if (pbx == null)
            {
                Log.Config.LOG_WARNING(LogContext("TestPBXLine"), "PBX of line {0} not found", a_line);
                return false;
            }
            // The result is only whether the job was queued; the test itself runs later.
            return JobQueue.Instance.AddJob(new Job_LineTest(a_line, pbx, a_reopen, a_test));
        }
        #endregion
    }
}
