/*
 * Synchronises the configured PBX lines with what the phone system reports, over a chain of jobs
 * for one PBX. The first job copies the PBX capabilities and works out the flags. On its first
 * Execute it fills a queue of candidate lines, from the TAPI line list or from configured number
 * ranges. Each Execute handles one batch of the queue, updating or creating line objects, and then
 * schedules a delayed follow-up job linked to that first job. All state lives on the first job,
 * reached through Master: queue, counters, protocol text and cancel flag. Once the queue is empty,
 * a TAPI PBX gets one delete pass for lines that were no longer found, and then the result is
 * reported.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALBEREL.Atlas;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Telephony;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.PBX;

namespace CALBEREL.Atlas.Telephony
{
    public partial class Job2_CreatePBXLines : Job2
    {
        /// <summary>
        /// Cloned copy of the PBX capabilities; it stays null in follow-up jobs built with a null
        /// proxy, which is why every method that reads it first delegates to the master.
        /// </summary>
        private ATTPBXObjectSerial m_caps;
        private string m_protocoll = "";
        /// <summary>
        /// Work queue: each key is a TAPILineInfo or LineInfo and maps to the filter entry that
        /// produced it. The helper classes do not override Equals, so keys compare by reference. A
        /// number queued twice, or one TAPI line matched by two filters, gives two separate
        /// entries.
        /// </summary>
        private readonly Dictionary<object, CreateInfo> m_create = new Dictionary<object, CreateInfo>();
        /// <summary>
        /// One entry per configured filter, in configuration order; Protocoll reads it to print the
        /// created, existing and not-verified counts for each range.
        /// </summary>
        private readonly List<CreateInfo> m_createInfo = new List<CreateInfo>();
        /// <summary>
        /// Lock object made by boxing an int, so each job instance has its own. Because Finished,
        /// AppendProtocoll and Protocoll delegate to the master first, only the master's lock ever
        /// guards the protocol text.
        /// </summary>
        private readonly object m_mux = 0;
        /// <summary>
        /// Size of the work at the start, used as the create part of the PercentFinished base. For
        /// TAPI it is the number of lines the server reported, not the queue size.
        /// </summary>
        private int m_createStartCount;
        private string m_newline = Environment.NewLine;
        /// <summary>
        /// Delay in seconds before the next batch job. It is reset during initialisation from the
        /// "CreateLineWait" setting: default 2 for TAPI, 10 otherwise.
        /// </summary>
        private int m_createLineWait = 10;
        private bool m_cancel;
        private Exception m_error;
        /// <summary>
        /// Effective create flags: the configured "CreateLineFlags" value, with option bits added
        /// and then removed in the constructor.
        /// </summary>
        private ATTPBXCreateLineFlags m_flags;
        /// <summary>
        /// Optional overrides passed to the TAPI line enumeration; they stay null unless the
        /// options give a non-zero value.
        /// </summary>
        private ATTPBXTapiEnumFlags? m_tapiAddEnumFlags;
        private ATTPBXTapiEnumFlags? m_tapiRemoveEnumFlags;
        private bool m_initialized;
        /// <summary>
        /// True while the run must remember found lines so that a delete pass can follow. Execute
        /// clears it right before running that pass, so the pass happens once.
        /// </summary>
        private bool m_delete;
        /// <summary>
        /// Number of line objects the delete pass may visit, added to the PercentFinished base. It
        /// is counted twice when both the idle/disabled delete flags and DeleteNoTAPI apply.
        /// </summary>
        private int m_deleteStartCount;
        private int m_deleteCount;
        /// <summary>
        /// Address filters of the current run, kept only when deleting. DeleteTAPI only considers
        /// lines whose address matches one of them.
        /// </summary>
        private readonly List<ATTPBXLineCreateFilter> m_deleteDisabledFilterByAddress = new List<ATTPBXLineCreateFilter>();
        /// <summary>
        /// TAPI lines that were skipped for lack of a name or a matching address. Their names and
        /// permanent IDs protect existing line objects from deletion.
        /// </summary>
        private readonly List<ATTAdminTAPILineInfo> m_deleteDisabledIgnoredTAPILines = new List<ATTAdminTAPILineInfo>();
        /// <summary>
        /// Guids of line objects matched or created in this run; DeleteTAPI never touches them.
        /// </summary>
        private readonly HashSet<ATGuid> m_deleteDisabledFoundLines = new HashSet<ATGuid>();
        /// <summary>
        /// Addresses of TAPI lines handled in this run; DeleteNoneTAPI deletes non-TAPI lines that
        /// carry one of them.
        /// </summary>
        private readonly HashSet<string> m_addressFoundLines = new HashSet<string>();
        /// <summary>
        /// Static, so it is shared by every job in the process and outlives a run. It maps a line
        /// Guid to the deadline of its pending two-step delete.
        /// </summary>
        private static readonly ConcurrentDictionary<ATGuid, DateTime> m_deleteTwoStep = new ConcurrentDictionary<ATGuid, DateTime>();
        private int m_cntDeleteUnused = 0;
        private int m_cntDeleteUsed = 0;
        /// <summary>
        /// Counts shared lines newly marked as pending; lines marked because they are still cached
        /// are not counted here.
        /// </summary>
        private int m_cntDeleteUsedTwoStepPending = 0;
        /// <summary>
        /// Set only on follow-up jobs created by Execute; null marks the job that owns all the
        /// state.
        /// </summary>
        private Job2_CreatePBXLines m_master = null;
        private string m_LogContextFmt = "CALBEREL.Atlas.Telephony.Job2_CreatePBXLines.{0}";

        /// <summary>
        /// Builds the master job for a PBX. Execute also calls it with two nulls to make follow-up
        /// jobs, which then carry nothing but a link to the master.
        /// </summary>
        public Job2_CreatePBXLines(PhoneCmdProxy a_pbx, string a_options = null)
            : base(Job2ID.CreatePBXLines)
        {
            // The early exit leaves m_caps null and the default log context in place, which is
            // what follow-up jobs need.
            if (a_pbx == null || a_pbx.Caps == null) return;

            // The capabilities are cloned so that later batches work on the values the run started
            // with.
            m_caps = (ATTPBXObjectSerial)((ATTConfigObjectSerial)a_pbx.Caps).Clone();
            Guid = ((ATTConfigObjectSerial)m_caps).Guid;
            m_LogContextFmt = $"CALBEREL.Atlas.Telephony.Job2_CreatePBXLines({Services.EscapeFormat(((ATTConfigObjectSerial)m_caps).Name)})." + "{0}";

            AppendProtocoll(Services.FormatTime(DateTime.Now) + ":");
            AppendProtocoll(ResX.Ids_Create_Started(((ATTConfigObjectSerial)m_caps).Name, PhoneCmdProxy.GetCapsDescription(m_caps)));

            // Option values are option names mapped to integers; zero means the option is absent.
            // Example: configured flags 0x05 with AddCreateLineFlags=2 and RemoveCreateLineFlags=4
            // give (0x05|0x02)&~0x04 = 0x03.
            m_flags = (ATTPBXCreateLineFlags)(m_caps.GetVarConfigInt("CreateLineFlags", 0));
            int i = ATTCltRoot.GetOptionInt(a_options, "AddCreateLineFlags", 0);
            if (i != 0) m_flags |= (ATTPBXCreateLineFlags)(i);
            i = ATTCltRoot.GetOptionInt(a_options, "RemoveCreateLineFlags", 0);
            if (i != 0) m_flags &= ~((ATTPBXCreateLineFlags)(i));
            i = ATTCltRoot.GetOptionInt(a_options, "AddTapiEnumFlags", 0);
            if (i != 0) m_tapiAddEnumFlags = (ATTPBXTapiEnumFlags)i;
            i = ATTCltRoot.GetOptionInt(a_options, "RemoveTapiEnumFlags", 0);
            if (i != 0) m_tapiRemoveEnumFlags = (ATTPBXTapiEnumFlags)i;

            // The protocol is logged once here, after the start lines have been appended.
            Log.CreateLines.LOG_ERROR(ATLogEventType.Trace, LogContext(nameof(Job2_CreatePBXLines)), Protocoll);
        }
        /// <summary>
        /// log context buildup
        /// </summary>
        public string LogContext(string a_func)
        {
            // Example: with a PBX named "Main", LogContext("Execute") gives
            // "CALBEREL.Atlas.Telephony.Job2_CreatePBXLines(Main).Execute". The PBX name was
            // escaped so that braces in it survive the format call.
            return string.Format(m_LogContextFmt, a_func);
        }

        #region Helper classes
        // simple helper class holding the counters of one line create info, internal use only
        [Serializable]
        private class CreateInfo
        {
            /// <summary>
            /// The counters are only changed by the batch methods on the master and are read by
            /// Protocoll under the master's lock.
            /// </summary>
            public ATTPBXLineCreateInfo m_ci;
            public int m_cntCreated, m_cntExisting, m_cntNotVerified;

            public CreateInfo(ATTPBXLineCreateInfo a_ci)
            {
                m_ci = a_ci;
            }
        }

        // simple helper class to generate diagnostic string under demand, internal use only
        [Serializable]
        private class TAPILineInfo
        {
            /// <summary>
            /// Pairs the enumerated TAPI line with the address and DID that the filter extracted
            /// from it; CreateTAPI stores AddressDID on new line objects.
            /// </summary>
            public TAPILineInfo(ATTAdminTAPILineInfo a_base, string a_address, string a_addressDID)
            {
                Base = a_base;
                Address = a_address;
                AddressDID = a_addressDID;
            }

            public ATTAdminTAPILineInfo Base { get; internal set; }
            public string Address { get; private set; }
            public string AddressDID { get; private set; }

            public override string ToString()
            {
                return string.Format(
                    "TAPILine(Name:{0},{1}, Address:{2},{4},{5}, PermanentID:{3})",
                    Base.Name, Base.NameExternal,
                    Base.Address, Base.PermanentID, Address, AddressDID);
            }
        }
        // simple helper class to generate diagnostic string under demand, internal use only
        [Serializable]
        private class LineInfo
        {
            public LineInfo(string a_address, string a_addressTrk)
            {
                Address = a_address;

                // assume track count is the count of digits between the last optional separator '-' and number
                var i = a_address.LastIndexOf('-');
                // Example: "4930123-45" with a non-empty trunk setting gives AddressDID "45".
                // Without a '-' or with an empty trunk setting, the whole address is used.
                if (string.IsNullOrEmpty(a_addressTrk) || (i == -1))
                {
                    AddressDID = a_address;
                }
                else
                {
                    AddressDID = a_address.Substring(i + 1);
                }
            }

            public string Address { get; private set; }
            public string AddressDID { get; private set; }

            public override string ToString()
            {
                return string.Format("Line(Address:{0},{1})", Address, AddressDID);
            }
        }
        // simple helper class to postpone the ToString() on demand, internal use only
        private class StringGenerator<T>
        {
            /// <summary>
            /// Lets a log call receive an object whose text is built only when ToString is called,
            /// so large lists are joined only if the message is actually written.
            /// </summary>
            private readonly T _obj;
            private readonly Func<T, string> _convertFn;

            public StringGenerator(T obj, Func<T, string> convertFn)
            {
                _obj = obj;
                _convertFn = convertFn;
            }

            public T Obj => _obj;
            public override string ToString()
            {
                // A null converter yields an empty string instead of throwing.
                return _convertFn?.Invoke(_obj) ?? string.Empty;
            }
        }
        #endregion Helper classes

        /// <summary>
        /// Orders two DIDs numerically when both parse as Int64, else falls back to a
        /// case-sensitive culture comparison. Example: "9" and "10" give -1 numerically, whereas
        /// the string comparison would put "10" first.
        /// </summary>
        private int CompareDID(string a, string b)
        {
            try
            {
                // Assume DID strings could be converted to Int64 values,
                // if not exception will catch
                long nNoA = Convert.ToInt64(a);
                long nNoB = Convert.ToInt64(b);

                if (nNoA < nNoB) return -1;
                if (nNoA > nNoB) return 1;
                return 0;
            }
            catch
            { }

            // not matching to Int64, try to compare as simple strings
            return string.Compare(a, b, false);
        }

        private void InitTAPI(PhoneCmdProxy a_pbx)
        {
            // Expired two-step marks are dropped at the start of each TAPI run, so a pending
            // delete only completes if the next run begins before its deadline.
            ResetDeleteTwoStepTimeouts();
            // If empty filter is given to create all lines
            var lineCreateInfos = new ATArrayList();
            // With no filters configured, a single "*" to "*" filter is used so that every TAPI
            // line is considered.
            lineCreateInfos.AddRange(m_caps.PBXLineCreateInfo);
            if (lineCreateInfos.Count == 0)
            {
                lineCreateInfos.Add(new ATTPBXLineCreateInfo("*", "*"));
            }

            // At the moment only one detection method (address-filter) 
            // is supported for incoming TAPI line names
            var tapiLines = a_pbx.GetTAPILines(true, null, m_tapiAddEnumFlags, m_tapiRemoveEnumFlags);
            Log.CreateLines.LOG_WARNING(ATLogEventType.Trace, LogContext(nameof(InitTAPI)), 
                                        "{0} TAPI lines:{1}{2}", 
                                        tapiLines.Count, Environment.NewLine, 
                                        new StringGenerator<List<ATTAdminTAPILineInfo>>(tapiLines, l => string.Join(Environment.NewLine, l)));

            // The create base for PercentFinished is the raw TAPI line count, whatever the filters
            // later queue.
            m_createStartCount = tapiLines.Count;
            AppendProtocoll(ResX.Ids_Create_InfoTAPI(m_createStartCount));

            var tapiMode = (ATTPBXTapiMode)(m_caps.GetVarConfigInt("TapiMode", 0));
            List<ATTCallNumber> numberCheckList = null;
            // Only in Hide mode is a number list kept, to reject lines that would duplicate a
            // number already queued.
            if (tapiMode == ATTPBXTapiMode.Hide) numberCheckList = new List<ATTCallNumber>();

            m_delete = false;
            m_deleteStartCount = 0;
            // Either delete flag turns on the delete pass and adds the total line count to the
            // progress base.
            if ((m_flags & (ATTPBXCreateLineFlags.DeleteIdleMask | ATTPBXCreateLineFlags.DeleteDisabled)) != 0)
            {
                m_delete = true;
                m_deleteStartCount += TelephonyConfigManager.Instance.PBXLineManager.ACSys_GetCount();
            }
            // DeleteNoTAPI only counts when this PBX is a TAPI system; it adds the line count a
            // second time.
            if (TelephonyConfigManager.Instance.PBXManager.ACSys_GetPBXSystem(a_pbx.Guid) == ATTPBXSystem.TAPI)
            {
                if ((m_flags & ATTPBXCreateLineFlags.DeleteNoTAPI) != 0)
                {
                    m_delete = true;
                    m_deleteStartCount += TelephonyConfigManager.Instance.PBXLineManager.ACSys_GetCount();
                }
            }

            foreach (ATTPBXLineCreateInfo lci in lineCreateInfos)
            {
                // The entry is added before the dialing-parameter check, so a filter without
                // dialing parameters still shows in the protocol with zero counts.
                var ci = new CreateInfo(lci);
                m_createInfo.Add(ci);

                ATTDialParamObjectSerial dp;
                if (lci.DialParamGuid.IsEmptyGuid)
                {
                    dp = TelephonyConfigManager.Instance.DialParamManager.ACSys_Get(m_caps.DialParamGuid);
                }
                else
                {
                    dp = TelephonyConfigManager.Instance.DialParamManager.ACSys_Get(lci.DialParamGuid);
                }
                // A filter whose own dialing parameter, or the PBX default, cannot be loaded
                // queues nothing.
                if (dp == null) continue;

                // The fourth argument tells the filter whether to apply the automatic PBX prefix,
                // taken from FilterAutoPbxPrefix.
                var filter = new ATTPBXLineCreateFilter(m_caps, lci, dp, (m_flags & ATTPBXCreateLineFlags.FilterAutoPbxPrefix) != 0, true);

                Log.CreateLines.LOG_DEBUG(LogContext(nameof(InitTAPI)), "Verifying all lines with filter: {0} - {1} and dialing parameter '{2}'", lci.FirstNumber, lci.LastNumber, ((ATTConfigObjectSerial)dp).Name);

                // The filter is remembered even if it matches no line, so DeleteTAPI can still
                // judge lines against it.
                if (m_delete)
                {
                    m_deleteDisabledFilterByAddress.Add(filter);
                }

                foreach (ATTAdminTAPILineInfo tapiLine in tapiLines)
                {
                    // Each filter checks every TAPI line. A line failing several filters is
                    // counted as not verified, and recorded as ignored, once per filter.
                    if (string.IsNullOrEmpty(tapiLine.Name))
                    {
                        ci.m_cntNotVerified++;
                        if (m_delete)
                        {
                            m_deleteDisabledIgnoredTAPILines.Add(tapiLine);
                        }
                        continue;
                    }

                    // validate line matched by filter
                    string a = null, aDID = null;
                    // On success the filter fills a with the normalised address and aDID with the
                    // DID part, both used below.
                    if (!filter.IsValidAddress(tapiLine.Address, ref a, ref aDID, tapiLine.Name, Log.CreateLines))
                    {
                        ci.m_cntNotVerified++;
                        if (m_delete)
                        {
                            m_deleteDisabledIgnoredTAPILines.Add(tapiLine);
                        }
                        continue;
                    }
                    // tapiLine matched by filter

                    if (numberCheckList != null)
                    {
                        // The address is rebuilt with this dialing parameter's number service and
                        // must compare equal to the raw TAPI address; otherwise the dialing
                        // settings do not fit the line.
                        ATTCallNumber cn = new ATTCallNumber(a, TelephonyConfigManager.Instance.DialParamManager.GetCnoService(((ATTConfigObjectSerial)dp).Guid));
                        if (!cn.Compare(tapiLine.Address, false, null))
                        {
                            Log.CreateLines.LOG_DEBUG(ATLogEventType.Information, LogContext(nameof(InitTAPI)), "{0} not verified: compare with dialing parameter failed (check dialing parameter settings)", tapiLine);
                            ci.m_cntNotVerified++;
                            continue;
                        }
                        // The list is shared by all filters, so the first line to reach a number
                        // wins and later ones with the same number are skipped.
                        if (numberCheckList.Contains(cn))
                        {
                            Log.CreateLines.LOG_DEBUG(ATLogEventType.Information, LogContext(nameof(InitTAPI)), "{0} not verified: TapiMode=0, line with duplicate number would be hidden (use TapiMode>0)", tapiLine);
                            ci.m_cntNotVerified++;
                            continue;
                        }
                        numberCheckList.Add(cn);
                    }

                    // A new reference key is made every time, so the same TAPI line matched by two
                    // filters is queued twice.
                    TAPILineInfo li = new TAPILineInfo(tapiLine, a, aDID);
                    m_create[li] = ci;
                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(InitTAPI)), "queued: {0}", li);
                }
            }
            // The default of 2 seconds differs from InitDefault's 10.
            m_createLineWait = m_caps.GetVarConfigInt("CreateLineWait", 2);           // 2 secs for tapi
        }

        private void InitDefault(PhoneCmdProxy a_pbx)
        {
            // Unlike InitTAPI, there is no "*" default: with no filters configured nothing is
            // queued. A filter's entry is only added once its dialing parameter loads.
            foreach (ATTPBXLineCreateInfo lci in m_caps.PBXLineCreateInfo)
            {
                ATGuid dpguid = lci.DialParamGuid;
                ATTDialParamObjectSerial dp;
                if (dpguid.IsEmptyGuid)
                {
                    dp = TelephonyConfigManager.Instance.DialParamManager.ACSys_Get(m_caps.DialParamGuid);
                }
                else
                {
                    dp = TelephonyConfigManager.Instance.DialParamManager.ACSys_Get(lci.DialParamGuid);
                }
                if (dp == null) continue;

                // The filter expands its range into concrete addresses, using the dialing
                // parameter's trunk setting.
                var ns = lci.CreateNumberList(dp.LineAddressTrk);
                var ci = new CreateInfo(lci);
                m_createInfo.Add(ci);
                foreach (string an in ns)
                {
                    LineInfo li = new LineInfo(an, dp.LineAddressTrk);
                    m_create[li] = ci;
                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(InitDefault)), "queued: {0}", li);
                }
            }
            // Here the progress base is the real queue size, since every generated number is
            // queued.
            m_createStartCount = m_create.Count;
            m_createLineWait = m_caps.GetVarConfigInt("CreateLineWait", 10); // 10 Secs
            AppendProtocoll(ResX.Ids_Create_InfoCSTA(m_createStartCount));
        }

        /// <summary>
        /// Each call first checks the master's error, cancel and service state, then processes one
        /// batch and, if work remains, queues a delayed follow-up job. The chain ends when Finished
        /// is called.
        /// </summary>
        public override void Execute()
        {
            base.Execute();

            PhoneCmdProxy pbx = m_root2 as PhoneCmdProxy;
            // All checks read the master because follow-up jobs carry no state of their own.
            if (Master.m_error != null)
            {
                Master.Finished(ATTAdminActionState.Failed, ResX.Ids_Create_Error(Master.m_error.Message));
                return;
            }
            if (Master.m_cancel)
            {
                Master.Finished(ATTAdminActionState.Failed, ResX.Ids_Create_Canceled);
                return;
            }
            if (pbx == null || !pbx.IsInService)
            {
                Master.Finished(ATTAdminActionState.Failed, ResX.Ids_Create_Error(pbx?.GetLastErrorText(m_newline)));
                return;
            }

            // Only the master's flag is tested, so initialisation happens once per chain. It runs
            // on the first job, which is its own master.
            if (!Master.m_initialized)
            {
                Master.m_initialized = true;
                switch (TelephonyConfigManager.Instance.PBXManager.PBXTypeToPBXSystem(Master.m_caps.PBXType))
                {
                    case ATTPBXSystem.TAPI:
                        InitTAPI(pbx);
                        break;

                    case ATTPBXSystem.CSTA:
                    case ATTPBXSystem.SkypeForBusiness:
                    case ATTPBXSystem.Broadsoft:
                    case ATTPBXSystem.MLPP_CSTA:
                    case ATTPBXSystem.FreeSwitch_CSTA:
                    case ATTPBXSystem.Lync:
                    default:
                        InitDefault(pbx);
                        break;
                }
            }

            // Nothing to create and no delete pass pending: the run is complete.
            if (Master.m_create.Count == 0 && !Master.m_delete)
            {
                Master.Finished(ATTAdminActionState.Finished);
                return;
            }

            // The queue is empty but a delete pass is pending: the flag is cleared first, so the
            // finish check below ends the chain after this one pass. Non-TAPI systems do no
            // deleting here.
            if (Master.m_create.Count == 0 && Master.m_delete)
            {
                Master.m_delete = false;

                ATTPBXSystem ps = TelephonyConfigManager.Instance.PBXManager.PBXTypeToPBXSystem(Master.m_caps.PBXType);
                if (ps == ATTPBXSystem.TAPI)
                {
                    Master.DeleteTAPI();
                    Master.DeleteNoneTAPI();
                }
            }
            else
            {
                switch (TelephonyConfigManager.Instance.PBXManager.PBXTypeToPBXSystem(Master.m_caps.PBXType))
                {
                    case ATTPBXSystem.TAPI:
                        Master.CreateTAPI();
                        break;

                    case ATTPBXSystem.CSTA:
                        Master.CreateCSTA();
                        break;

                    case ATTPBXSystem.MLPP_CSTA:
                    case ATTPBXSystem.FreeSwitch_CSTA:
                    case ATTPBXSystem.SkypeForBusiness:
                    case ATTPBXSystem.Lync:
                    case ATTPBXSystem.Broadsoft:
                    default:
                        Master.CreateDefault();
                        break;
                }
            }

            // After a batch the queue may be empty; while m_delete is still set, one more job
            // follows to run the delete pass.
            if (Master.m_create.Count == 0 && !Master.m_delete)
            {              
                Master.Finished(ATTAdminActionState.Finished);
                return;
            }

            // The follow-up job gets the master link and the same Guid. Its delay is
            // CreateLineWait seconds, for example 2 × 1000 = 2000 ms for TAPI.
            Job2_CreatePBXLines job = new Job2_CreatePBXLines(null, null);
            if (Master.m_createLineWait > 0)
            {
                job.SetDelay(Master.m_createLineWait * 1000);
            }
            job.m_master = Master;
            job.Guid = Guid;
            pbx.PBXControl.AddJob(job);
        }

        /// <summary>
        /// Any unhandled error ends the whole chain as failed, with the exception message appended
        /// to the protocol.
        /// </summary>
        public override void HandleError(Exception ex)
        {
            base.HandleError(ex);
            Master.Finished(ATTAdminActionState.Failed, ex.Message);
        }

        // Options:
        // CreateLineCount= (private, TAPI) Use this to override CreateLineCount -> count of lines listed from tapi srv with detailed info
        private void CreateTAPI()
        {
            // Always runs on the master, where the queue and flags live.
            if (m_master != null)
            {
                m_master.CreateTAPI();
                return;
            }

            // Batch size from "CreateLineCount", default 40; each call removes at most that many
            // entries from the queue.
            int count = m_caps.GetVarConfigInt("CreateLineCount", 40);
            PhoneCmdProxy pbx = m_root2 as PhoneCmdProxy;
            if (pbx == null) return;

            // The cast relies on InitTAPI having filled the queue with TAPILineInfo keys. An empty
            // batch throws, which HandleError turns into a failed result.
            List<TAPILineInfo> l = m_create.Keys.Take(count).Cast<TAPILineInfo>().ToList();
            if (l.Count == 0) throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.Job2_CreatePBXLines.CreateTAPI"));

            // Existing lines are loaded once per batch and kept current below, so later items in
            // the same batch see lines created or modified earlier.
            ArrayList lineObjects = TelephonyConfigManager.Instance.PBXLineManager.QueryPBX(pbx.Guid, ATTPBXLineQueryParam.AllObjectsForPBX);
            foreach (TAPILineInfo tapiLi in l)
            {
                if (!m_create.TryGetValue(tapiLi, out CreateInfo ci))
                {
                    Log.CreateLines.LOG_DEBUG(ATLogEventType.Warning, LogContext(nameof(CreateTAPI)), "not verified: invalid data: {0}", tapiLi != null ? tapiLi.ToString() : "<null>");
                    continue;
                }

                // The entry leaves the queue before any processing, so a failure on it does not
                // make it repeat in the next batch.
                m_create.Remove(tapiLi);

                ATTPBXLineObjectSerial li = null;
                // A stored TAPI line name matches first. With FilterChangedTAPILineName, a stored
                // permanent ID also matches, which finds lines whose TAPI name changed. The first
                // object matching either test is used.
                foreach (ATTPBXLineObjectSerial item in lineObjects)
                {
                    if (item.GetVarConfigString("TAPILineName", "") == tapiLi.Base.Name)
                    {
                        li = item;
                        break;
                    }
                    if ((m_flags & ATTPBXCreateLineFlags.FilterChangedTAPILineName) != 0)
                    {
                        if (item.GetVarConfigInt("TAPILinePermanentID", 0) == tapiLi.Base.PermanentID)
                        {
                            li = item;
                            break;
                        }
                    }
                }

                // existing?
                if (li != null)
                {
                    // An existing line gets the filter's dialing parameter and variable config,
                    // and its stored TAPI name and ID are refreshed.
                    li.DialParamGuid = ci.m_ci.DialParamGuid;
                    li.PBXLineVarConfigGuid = ci.m_ci.PBXLineVarConfigGuid;

                    li.VarConfig["TAPILineName"] = tapiLi.Base.Name;
                    li.VarConfig["TAPILinePermanentID"] = tapiLi.Base.PermanentID.ToString();
                    if ((m_flags & ATTPBXCreateLineFlags.UseExternalNameOnCreate) != 0)
                    {
                        TelephonyConfigManager.Instance.PBXLineManager.FormatName(li, null, false, tapiLi.Base.NameExternal ?? tapiLi.Base.Name);
                    }
                    // write recent line configuration data
                    lineObjects.Remove(li);
                    // Modify takes the line by ref, so the list entry removed just above is
                    // replaced with the instance it returns.
                    TelephonyConfigManager.Instance.PBXLineManager.Modify(ref li);
                    lineObjects.Add(li);
                    ci.m_cntExisting++;

                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(CreateTAPI)), "{0} is an existing line: {1}", tapiLi, ((ATTConfigObjectSerial)li).Name);

                    // remember the found lines if delete of disabled lines is active, 
                    //   line which are still available won't be removed!
                    if (Master.m_delete) Master.m_deleteDisabledFoundLines.Add(((ATTConfigObjectSerial)li).Guid);
                }
                else
                {
                    // A new line gets the PBX, the extracted DID and the TAPI identity, so later
                    // runs can match it by name or permanent ID.
                    li = TelephonyConfigManager.Instance.PBXLineManager.GetNew();
                    li.DialParamGuid = ci.m_ci.DialParamGuid;
                    li.PBXLineVarConfigGuid = ci.m_ci.PBXLineVarConfigGuid;
                    li.LineAddressDID = tapiLi.AddressDID;
                    li.PBXGuid = pbx.Guid;
                    li.VarConfig["TAPILineName"] = tapiLi.Base.Name;
                    li.VarConfig["TAPILinePermanentID"] = tapiLi.Base.PermanentID.ToString();
                    // format name, but try to use name from CTI srv first
                    if ((m_flags & ATTPBXCreateLineFlags.UseExternalNameOnCreate) != 0)
                    {
                        TelephonyConfigManager.Instance.PBXLineManager.FormatName(li, null, false, tapiLi.Base.NameExternal ?? tapiLi.Base.Name);
                    }
                    else
                    {
                        // Without UseExternalNameOnCreate, the external or TAPI name is passed as
                        // a name candidate, and an address ending in '*' sets the third argument.
                        TelephonyConfigManager.Instance.PBXLineManager.FormatName(li, new string[] { tapiLi.Base.NameExternal ?? tapiLi.Base.Name }, tapiLi.Address.EndsWith("*"));
                    }
                    TelephonyConfigManager.Instance.PBXLineManager.Create(ref li);
                    lineObjects.Add(li);
                    ci.m_cntCreated++;

                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(CreateTAPI)), "{0} created: {1}", tapiLi, ((ATTConfigObjectSerial)li).Name);

                    // remember the found lines if delete of disabled lines is active, 
                    //   line which are still available won't be removed!
                    if (Master.m_delete) Master.m_deleteDisabledFoundLines.Add(((ATTConfigObjectSerial)li).Guid);
                }

                // The address is recorded for both existing and new lines, for DeleteNoneTAPI.
                if (Master.m_delete) Master.m_addressFoundLines.Add(li.LineAddress);
            }
        }

        /// <summary>
        /// Deletes line objects of this PBX that were not found in this TAPI run. A line is only
        /// deleted after passing every filter below, and then only according to its usage and the
        /// delete flags.
        /// </summary>
        private void DeleteTAPI()
        {
            if (m_master != null)
            {
                m_master.DeleteTAPI();
                return;
            }

            // Neither idle nor disabled deletion is enabled, so there is nothing to do;
            // DeleteNoTAPI alone is handled by DeleteNoneTAPI.
            if ((m_flags & (ATTPBXCreateLineFlags.DeleteIdleMask | ATTPBXCreateLineFlags.DeleteDisabled)) == 0) return;
            PhoneCmdProxy pbx = m_root2 as PhoneCmdProxy;
            if (pbx == null) return;

            // Every visited line advances m_deleteCount, even skipped ones, since progress counts
            // lines examined.
            ArrayList lineObjects = TelephonyConfigManager.Instance.PBXLineManager.QueryPBX(pbx.Guid, ATTPBXLineQueryParam.AllObjectsForPBX);
            List<ATGuid> delayedDeletes = new List<ATGuid>();
            foreach (ATTPBXLineObjectSerial pbxLi in lineObjects)
            {
                m_deleteCount++;

                // Filter 1: find all lines for this PBX not matching any last CreateLines TAPI loop
                //           ignore lines were filter retunrs not TAPI-Name nor Address, it should be deleted without complains!
                if (m_deleteDisabledFoundLines.Contains(((ATTConfigObjectSerial)pbxLi).Guid)) continue;
                // filter 1b: ignore lines already have a CI configuration
                if (pbxLi.GetVarConfigString("ConsoleIdentification", null) != null)
                {
                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(DeleteTAPI)), "Line '{0}' ignored: ConsoleIdentification not empty", ((ATTConfigObjectSerial)pbxLi).Name, pbxLi.LineAddress);
                    continue;
                }
                // Filter 2: match the matching filter by current line:
                //   If one lci was matched, current pbxLi is one of the not found lines 
                //   on the last TAPI line lookup, delete this entry if usage is none.
                bool bFilterMatching = m_deleteDisabledFilterByAddress.Count == 0;
                // With no remembered filters the flag starts true, so every line passes this
                // stage. Otherwise the line's address must satisfy at least one filter.
                foreach (ATTPBXLineCreateFilter filterByAddress in m_deleteDisabledFilterByAddress)
                {
                    string _a = null, _aDID = null;
                    if (filterByAddress.IsValidAddress(pbxLi.LineAddress, ref _a, ref _aDID, ((ATTConfigObjectSerial)pbxLi).Name, Log.CreateLines))
                    {
                        bFilterMatching = true;
                        break;
                    }
                }
                if (!bFilterMatching)
                {
                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(DeleteTAPI)), "Line '{0}' ignored: Address {1} not matched by any filter", ((ATTConfigObjectSerial)pbxLi).Name, pbxLi.LineAddress);
                    continue;
                }
                // Filter 3: last chance, if last tapi line configuration would match the lci, don't delete the line,
                //           it would have been ignored if TCP connection to tapi server is lost temporarily,
                //           and not finding any person to a CallParty would result in a disabled line deleted accidently,
                //           avoid this and ignore only one disabled line by line!
                foreach (ATTAdminTAPILineInfo li in m_deleteDisabledIgnoredTAPILines)
                {
                    // A line whose stored TAPI name belongs to a line skipped in this run is kept.
                    // The skip may have been temporary, and deleting would lose its configuration.
                    if (!string.IsNullOrEmpty(li.Name) && string.Equals(pbxLi.GetVarConfigString("TAPILineName", null), li.Name))
                    {
                        bFilterMatching = false;
                        Log.CreateLines.LOG_DEBUG(LogContext(nameof(DeleteTAPI)), "Line '{0}' ignored: TAPILineName '{1}' was filtered", ((ATTConfigObjectSerial)pbxLi).Name, li.Name);
                        break;
                    }
                    // A permanent ID of 0 is treated as unset and never protects a line.
                    if (li.PermanentID != 0 && object.Equals(pbxLi.GetVarConfigInt("TAPILinePermanentID", 0), li.PermanentID))
                    {
                        bFilterMatching = false;
                        Log.CreateLines.LOG_DEBUG(LogContext(nameof(DeleteTAPI)), "Line '{0}' ignored: TAPILinePermanentID '{1}' was filtered", ((ATTConfigObjectSerial)pbxLi).Name, li.PermanentID);
                        break;
                    }
                }
                if (!bFilterMatching)
                {
                    continue;
                }
                // filter 3.1: ignore lines service running because some parties are not OnHook
                LineProxy pl = m_root.FindLine(pbxLi);
                // A line whose proxy is still in service is left alone.
                if (pl != null && pl.IsInService)
                {
                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(DeleteTAPI)), "Line '{0}' ignored: Line is InService", ((ATTConfigObjectSerial)pbxLi).Name);
                    continue;
                }

                // filter criteria deleted, if reached here, delete the line if usage is off
                ATTPBXLineUsage usage = TelephonyConfigManager.Instance.PBXLineManager.Usage(((ATTConfigObjectSerial)pbxLi).Guid);
                // Owner, Member and Both usages are never deleted. None needs DeleteIdleMask, and
                // the shared usages need DisabledOnlyMask, then either the two-step route or
                // DeleteDisabled.
                switch (usage)
                {
                    case ATTPBXLineUsage.Owner:
                    case ATTPBXLineUsage.Member:
                    case ATTPBXLineUsage.Both:
                        {
                            // deleted is disabled, ignore
                        }
                        break;

                    case ATTPBXLineUsage.None:
                        {
                            // Unused lines are deleted straight away when DeleteIdleMask is set.
                            if ((m_flags & ATTPBXCreateLineFlags.DeleteIdleMask) == 0) break;
                            TelephonyConfigManager.Instance.PBXLineManager.Delete(((ATTConfigObjectSerial)pbxLi).Guid);
                            m_cntDeleteUnused++;
                            Log.CreateLines.LOG_DEBUG(LogContext(nameof(DeleteTAPI)), "Line '{0}' deleted: usage={1}", ((ATTConfigObjectSerial)pbxLi).Name, usage);
                        }
                        break;

                    case ATTPBXLineUsage.SharedOwner:
                    case ATTPBXLineUsage.SharedMember:
                        {
                            if ((m_flags & ATTPBXCreateLineFlags.DisabledOnlyMask) == 0) break;
                            // Two-step: the first run only marks a shared line, and a later run
                            // deletes it if the mark has not expired. Example: marked at minute 0
                            // with deadline minute 6; a run starting at minute 4 deletes it, while
                            // one at minute 10 drops the mark and marks the line again.
                            if ((m_flags & ATTPBXCreateLineFlags.DisabledTwoStep) != 0)
                            {
                                // A line still in the configuration cache gets a note in its
                                // variable config and is re-marked with a fresh deadline, but it
                                // is neither deleted nor counted as pending.
                                if (AgentCfg.DynDbCfg.Cache.IsConfigObjectCached(pbxLi))
                                {
                                    pbxLi.VarConfig["ConfigModificationException"] = string.Format("Line configured but not applied to the phone system: Usage={0} (CreateLines will try to remove it on next run be a fresh config)", usage);
                                    TelephonyConfigManager.Instance.PBXLineManager.ModifyVarConfig(pbxLi);
                                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(DeleteTAPI)), "Line '{0}' set ConfigModificationException: Usage={1}", ((ATTConfigObjectSerial)pbxLi).Name, usage);
                                    delayedDeletes.Add(((ATTConfigObjectSerial)pbxLi).Guid);
                                    break;
                                }
                                // Expired marks were removed in InitTAPI, so any entry found here
                                // is still within its deadline.
                                if (m_deleteTwoStep.ContainsKey(((ATTConfigObjectSerial)pbxLi).Guid))
                                {
                                    TelephonyConfigManager.Instance.PBXLineManager.Delete(((ATTConfigObjectSerial)pbxLi).Guid);
                                    m_cntDeleteUsed++;
                                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(DeleteTAPI)), "Line '{0}' deleted: TwoStep, usage={1}", ((ATTConfigObjectSerial)pbxLi).Name, usage);
                                }
                                else
                                {
                                    // The Guid is only collected here; the deadline is written
                                    // after the loop.
                                    delayedDeletes.Add(((ATTConfigObjectSerial)pbxLi).Guid); m_cntDeleteUsedTwoStepPending++;
                                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(DeleteTAPI)), "Line '{0}' delete pending: TwoStep, usage={1}", ((ATTConfigObjectSerial)pbxLi).Name, usage);
                                }
                            }
                            else if ((m_flags & ATTPBXCreateLineFlags.DeleteDisabled) != 0)
                            {
                                TelephonyConfigManager.Instance.PBXLineManager.Delete(((ATTConfigObjectSerial)pbxLi).Guid);
                                m_cntDeleteUsed++;
                                Log.CreateLines.LOG_DEBUG(LogContext(nameof(DeleteTAPI)), "Line '{0}' deleted: usage={1}", ((ATTConfigObjectSerial)pbxLi).Name, usage);
                                break;
                            }
                        }
                        break;

                    default:
                        {
                        }
                        break;

                }
            }
            // Every mark from this pass gets the same deadline, six minutes from now; AddOrUpdate
            // pushes the deadline forward for lines that were already marked.
            var twoStepTime = DateTime.Now + TimeSpan.FromMinutes(6);
            delayedDeletes.ForEach(g => m_deleteTwoStep.AddOrUpdate(g, twoStepTime, (k, v) => { return twoStepTime; }));
        }

        /// <summary>
        /// On a TAPI PBX with DeleteNoTAPI, deletes lines that belong to other phone systems but
        /// carry an address found in this TAPI run.
        /// </summary>
        private void DeleteNoneTAPI()
        {
            if (m_master != null)
            {
                m_master.DeleteNoneTAPI();
                return;
            }
            PhoneCmdProxy pbx = m_root2 as PhoneCmdProxy;
            if (pbx == null) return;

            // Both conditions must hold: the flag is set, and this PBX is a TAPI system.
            if ((m_flags & ATTPBXCreateLineFlags.DeleteNoTAPI) == 0 || (TelephonyConfigManager.Instance.PBXManager.ACSys_GetPBXSystem(pbx.Guid) != ATTPBXSystem.TAPI)) return;
            // This query passes no PBX Guid, unlike QueryPBX in DeleteTAPI, so each result's own
            // PBX is checked below.
            ArrayList lineObjects = TelephonyConfigManager.Instance.PBXLineManager.Query(ATTPBXLineQueryParam.AllObjectsForPBX, null);
            foreach (ATTPBXLineObjectSerial pbxLi in lineObjects)
            {
                m_deleteCount++;
                // Only addresses recorded by CreateTAPI while m_delete was set can match.
                if (m_addressFoundLines.Contains(pbxLi.LineAddress))
                {
                    var ps = TelephonyConfigManager.Instance.PBXManager.ACSys_GetPBXSystem(pbxLi.PBXGuid);
                    // Lines whose own PBX system is unknown, TAPI, Broadsoft or MLPP_CSTA are
                    // never deleted here.
                    if (!(ps == ATTPBXSystem.Unknown || ps == ATTPBXSystem.TAPI || ps == ATTPBXSystem.Broadsoft || ps == ATTPBXSystem.MLPP_CSTA))
                    {
                        ATTPBXLineUsage lu = TelephonyConfigManager.Instance.PBXLineManager.Usage(((ATTConfigObjectSerial)pbxLi).Guid);
                        if (lu != ATTPBXLineUsage.SharedByUseGroup)//Skip lines shared by a use group.
                        {
                            TelephonyConfigManager.Instance.PBXLineManager.Delete(((ATTConfigObjectSerial)pbxLi).Guid);

                            Log.CreateLines.LOG_DEBUG(LogContext(nameof(DeleteNoneTAPI)), "Line '{0}' deleted: usage={1}", ((ATTConfigObjectSerial)pbxLi).Name, lu);

                            // The counters follow DeleteTAPI's split: lines with usage None count
                            // as unused, all others as used.
                            if (lu == ATTPBXLineUsage.None)
                            {
                                m_cntDeleteUnused++;
                            }
                            else
                            {
                                m_cntDeleteUsed++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An entry is removed when its deadline is earlier than now. The list is copied first so
        /// the dictionary is not changed while it is being enumerated.
        /// </summary>
        private void ResetDeleteTwoStepTimeouts()
        {
            var twoStepTime = DateTime.Now;
            m_deleteTwoStep.Where(it => it.Value < twoStepTime).ToList().ForEach(it => ((IDictionary<ATGuid, DateTime>)m_deleteTwoStep).Remove(it.Key));
        }

        /// <summary>
        /// Handles one batch for a CSTA PBX: optional hardware verification, then update of the
        /// single matching line, creation when none exists, and no change when the address matches
        /// several lines.
        /// </summary>
        private void CreateCSTA()
        {
            if (m_master != null)
            {
                m_master.CreateCSTA();
                return;
            }

            int count = m_caps.GetVarConfigInt("CreateLineCount", 10);
            int verify = m_caps.GetVarConfigInt("CreateLineVerify", 1);
            PhoneCmdProxy pbx = m_root2 as PhoneCmdProxy;
            if (pbx == null) return;

            // As in CreateTAPI, an empty batch throws and the batch size comes from
            // "CreateLineCount", here with default 10.
            List<LineInfo> l = m_create.Keys.Take(count).Cast<LineInfo>().ToList();
            List<LineInfo> vl = null;
            if (l.Count == 0) throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.Job2_CreatePBXLines.CreateCSTA"));
            // With "CreateLineVerify" at 1 the PBX is asked which numbers it knows.
            // UseDIDAddresses decides whether full addresses or DIDs are sent.
            if (verify == 1)
            {
                bool bUseDID = ((m_flags & ATTPBXCreateLineFlags.UseDIDAddresses) != 0);
                var numbers = l.Select(x => bUseDID ? x.AddressDID : x.Address).ToList();

                PhoneCmdProxy pbx1 = (PhoneCmdProxy)m_root2;
                // The code treats the returned array as the accepted numbers; an error from this
                // call fails the job through HandleError.
                pbx1.PhonePBXSrv.FilterValidAddresses(numbers.ToArray(), out object va, Type.Missing);
                vl = new List<LineInfo>();
                int count1 = 0;
                // If the result is not an array, vl stays empty and the whole batch counts as not
                // verified. Example: 10 sent and 7 returned logs 3 removed.
                if (va is Array)
                {
                    Array fl = (Array)va;
                    count1 = fl.Length;
                    foreach (string _number in fl)
                    {
                        vl.AddRange(l.Where(x => string.Equals(bUseDID ? x.AddressDID : x.Address, _number)));
                    }
                }
                Log.CreateLines.LOG_DEBUG(LogContext(nameof(CreateCSTA)), "Hardwareverification: removed {0} lines", l.Count - count1);
            }
            else
            {
                vl = l; // no verification at all
            }

            // Iterates the whole batch, not just the verified list, so every entry leaves the
            // queue and unverified ones are counted.
            foreach (LineInfo li in l)
            {
                if (!m_create.TryGetValue(li, out CreateInfo ci))
                {
                    Log.CreateLines.LOG_DEBUG(ATLogEventType.Warning, LogContext(nameof(CreateCSTA)), "not verified: invalid data: {0}", li != null ? li.ToString() : "<null>");
                    continue;
                }

                m_create.Remove(li);
                // Contains compares references, so only the LineInfo objects matched to an
                // accepted number pass.
                if (!vl.Contains(li))
                {
                    // ignore unverified lines
                    ci.m_cntNotVerified++;
                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(CreateCSTA)), li + " not verified");
                    continue;
                }

                // check if existing in CLT
                ArrayList lines = TelephonyConfigManager.Instance.PBXLineManager.QueryPBX(pbx.Guid, ATTPBXLineQueryParam.Address, li.Address);
                // An address already used by several line objects is counted as existing and left
                // unchanged.
                if (lines.Count > 1)
                {
                    ci.m_cntExisting++;
                    Log.CreateLines.LOG_DEBUG(ATLogEventType.Information, LogContext(nameof(CreateCSTA)), "{0} is existing in {1} lines", li, lines.Count);
                    continue;
                }
                // A single match takes over the filter's dialing parameter and variable config and
                // has its name reformatted.
                if (lines.Count == 1)
                {
                    ATTPBXLineObjectSerial pbxLi = (ATTPBXLineObjectSerial)lines[0];
                    pbxLi.DialParamGuid = ci.m_ci.DialParamGuid;
                    pbxLi.PBXLineVarConfigGuid = ci.m_ci.PBXLineVarConfigGuid;
                    TelephonyConfigManager.Instance.PBXLineManager.FormatName(pbxLi, null, false, null);
                    TelephonyConfigManager.Instance.PBXLineManager.Modify(ref pbxLi);
                    ci.m_cntExisting++;

                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(CreateCSTA)), "{0} is an existing line: {1}", li, ((ATTConfigObjectSerial)pbxLi).Name);
                    continue;
                }

                // no, create
                ATTPBXLineObjectSerial pbxLi1 = TelephonyConfigManager.Instance.PBXLineManager.GetNew();
                // A new line gets the DID, PBX and filter settings before its name is formatted
                // and it is created.
                pbxLi1.DialParamGuid = ci.m_ci.DialParamGuid;
                pbxLi1.LineAddressDID = li.AddressDID;
                pbxLi1.PBXGuid = pbx.Guid;
                pbxLi1.PBXLineVarConfigGuid = ci.m_ci.PBXLineVarConfigGuid;
                TelephonyConfigManager.Instance.PBXLineManager.FormatName(pbxLi1);
                TelephonyConfigManager.Instance.PBXLineManager.Create(ref pbxLi1);
                ci.m_cntCreated++;

                Log.CreateLines.LOG_DEBUG(LogContext(nameof(CreateCSTA)), "{0} created: {1}", li, ((ATTConfigObjectSerial)pbxLi1).Name);
            }
        }

        /// <summary>
        /// Same batch flow as CreateCSTA for the other PBX systems, with two differences.
        /// Verification tolerates libraries that lack address filtering, and UseLineConfig hands
        /// each line to PBXSyncLineConfig.
        /// </summary>
        private void CreateDefault()
        {
            if (m_master != null)
            {
                m_master.CreateDefault();
                return;
            }

            int count = m_caps.GetVarConfigInt("CreateLineCount", 10);
            int verify = m_caps.GetVarConfigInt("CreateLineVerify", 1);
            PhoneCmdProxy pbx = m_root2 as PhoneCmdProxy;
            if (pbx == null) return;

            List<LineInfo> l = m_create.Keys.Take(count).Cast<LineInfo>().ToList();
            List<LineInfo> vl = null;
            if (l.Count == 0) throw new ATTSrvException(ResX.Ids_Ex_InvalidOperationObj("CALBEREL.Atlas.Telephony.Job2_CreatePBXLines.CreateDefault"));
            if (verify == 1)
            {
                var numbers = l.Select(x => x.Address).ToList();

                // Verification always sends full addresses here; the UseDIDAddresses flag is not
                // consulted.
                try
                {
                    pbx.PhonePBXSrv.FilterValidAddresses(numbers.ToArray(), out object va, Type.Missing);
                    vl = new List<LineInfo>();
                    int count1 = 0;
                    if (va is Array)
                    {
                        Array fl = (Array)va;
                        count1 = fl.Length;
                        foreach (string _number in fl)
                        {
                            vl.AddRange(l.Where(x => string.Equals(x.Address, _number)));
                        }
                    }
                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(CreateDefault)), "Hardwareverification: removed {0} lines", l.Count - count1);
                }
                catch (NotImplementedException)
                {
                    vl = l;        // PBXLib doesn't support FilterValidAddresses
                }
                catch (NotSupportedException)
                {
                    vl = l;        // PBXLib doesn't support FilterValidAddresses
                }
                catch (TelException ex)
                {
                    // A TelException that only wraps NotImplemented or NotSupported also means
                    // "cannot verify", and the batch is accepted. Any other TelException fails the
                    // job.
                    if (ex.InnerException is NotImplementedException || ex.InnerException is NotSupportedException)
                    {
                        vl = l;        // PBXLib doesn't support FilterValidAddresses
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                vl = l; // no verification at all
            }

            foreach (LineInfo li in l)
            {
                if (!m_create.TryGetValue(li, out CreateInfo ci))
                {
                    Log.CreateLines.LOG_DEBUG(ATLogEventType.Warning, LogContext(nameof(CreateDefault)), "not verified: invalid data: {0}", li != null ? li.ToString() : "<null>");
                    continue;
                }

                m_create.Remove(li);
                if (!vl.Contains(li))
                {
                    // ignore unverified lines
                    ci.m_cntNotVerified++;
                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(CreateDefault)), string.Format("{0} not verified", li));
                    continue;
                }

                // With UseLineConfig the agent's phone line configuration supplies the exclude,
                // extra DID and country rules. Line sync and counting are then left to
                // PBXSyncLineConfig.
                if ((m_flags & ATTPBXCreateLineFlags.UseLineConfig) != 0)
                {
                    // The phone line must match both the filter's dialing parameter and the exact
                    // address; otherwise null is passed on to the formatting calls.
                    var phoneLine = AgentCfg.PhoneLines.Lines.FirstOrDefault(line => ATGuid.Equals(line.DialParamGuid, ci.m_ci.DialParamGuid) &&
                                                                                     string.Equals(line.Number, li.Address));

                    var cno = TelephonyConfigManager.Instance.DialParamManager.GetCnoService(ci.m_ci.DialParamGuid);
                    string idExludeNumbers = FormatDialingRules(phoneLine?.ExcludeNumberRegex);
                    string idDID = FormatDialingRules(phoneLine?.DialNumberAdditional);
                    string idLKZ = cno.FormatPnoRules(cno.CountryPrefix, cno.NationalPrefix);

                    ATTPBXLineObjectSerial srvLine = null;
                    string options = null;
                    ATTCltRoot.AddOptionString(ref options, "LogSource", $"{LogContext(nameof(CreateDefault))}(UseLineConfig)");
                    if (!string.IsNullOrEmpty(idExludeNumbers)) ATTCltRoot.AddOptionString(ref options, "idExludeNumbers", idExludeNumbers);
                    if (!string.IsNullOrEmpty(idDID)) ATTCltRoot.AddOptionString(ref options, "idDID", idDID);
                    if (!string.IsNullOrEmpty(idLKZ)) ATTCltRoot.AddOptionString(ref options, "idLKZ", idLKZ);

                    // The returned counts are added to this filter's totals; a null result adds
                    // nothing.
                    var result = TelephonyAdmin.Instance.PBXSyncLineConfig(pbx.Guid, li.Address, ci.m_ci.DialParamGuid, ci.m_ci.PBXLineVarConfigGuid, ref srvLine, options);
                    if (result != null)
                    {
                        ci.m_cntNotVerified += result.Value.cntNotVerified;
                        ci.m_cntExisting += result.Value.cntExisting;
                        ci.m_cntCreated += result.Value.cntCreated;
                    }
                }
                else
                {
                    // check if existing in CLT
                    ArrayList lines = TelephonyConfigManager.Instance.PBXLineManager.QueryPBX(pbx.Guid, ATTPBXLineQueryParam.Address, li.Address);
                    if (lines.Count > 1)
                    {
                        ci.m_cntExisting++;
                        Log.CreateLines.LOG_DEBUG(ATLogEventType.Information, LogContext(nameof(CreateDefault)), "{0} is existing in {1} lines", li, lines.Count);
                        continue;
                    }
                    if (lines.Count == 1)
                    {
                        ATTPBXLineObjectSerial pbxLi = (ATTPBXLineObjectSerial)lines[0];
                        pbxLi.DialParamGuid = ci.m_ci.DialParamGuid;
                        pbxLi.PBXLineVarConfigGuid = ci.m_ci.PBXLineVarConfigGuid;
                        TelephonyConfigManager.Instance.PBXLineManager.FormatName(pbxLi, null, false, null);
                        TelephonyConfigManager.Instance.PBXLineManager.Modify(ref pbxLi);
                        ci.m_cntExisting++;

                        Log.CreateLines.LOG_DEBUG(LogContext(nameof(CreateDefault)), "{0} is an existing line: {1}", li, ((ATTConfigObjectSerial)pbxLi).Name);
                        continue;
                    }

                    // no, create
                    ATTPBXLineObjectSerial pbxLi1 = TelephonyConfigManager.Instance.PBXLineManager.GetNew();
                    pbxLi1.DialParamGuid = ci.m_ci.DialParamGuid;
                    pbxLi1.LineAddressDID = li.AddressDID;
                    pbxLi1.PBXGuid = pbx.Guid;
                    pbxLi1.PBXLineVarConfigGuid = ci.m_ci.PBXLineVarConfigGuid;
                    TelephonyConfigManager.Instance.PBXLineManager.FormatName(pbxLi1);
                    TelephonyConfigManager.Instance.PBXLineManager.Create(ref pbxLi1);
                    ci.m_cntCreated++;

                    Log.CreateLines.LOG_DEBUG(LogContext(nameof(CreateDefault)), "{0} created: {1}", li, ((ATTConfigObjectSerial)pbxLi1).Name);
                }
            }
        }

        /// <summary>
        /// Writes the final protocol, optionally followed by a status text, as the PBX's
        /// line-create result and logs it. Exceptions are swallowed so that reporting never throws
        /// from an error or cancel path.
        /// </summary>
        private void Finished(ATTAdminActionState a_result, string a_text = null)
        {
            try
            {
                if (m_master != null)
                {
                    m_master.Finished(a_result, a_text);
                    return;
                }

                // The protocol is read and stored under the master's lock so that a concurrent
                // append cannot interleave.
                lock (m_mux)
                {
                    string sp = Protocoll;
                    if (a_text != null && a_text.Length > 0)
                    {
                        sp += m_newline;
                        sp += a_text;
                    }

                    TelephonyConfigManager.Instance.PBXManager.ACSys_SetPBXLineCreateResult(Guid, a_result, sp);
                    Log.CreateLines.LOG_ERROR(ATLogEventType.Trace, LogContext(nameof(Finished)), sp);
                }
            }
            catch { }

            // don't clear PBXs config cache, it was happening periodically triggerd by CreateLines watchdog, hold off to the next sync event
        }

        /// <summary>
        /// Every text becomes its own protocol line. Follow-up jobs forward to the master, so one
        /// protocol accumulates across the chain.
        /// </summary>
        private void AppendProtocoll(string a_text)
        {
            try
            {
                if (m_master != null)
                {
                    m_master.AppendProtocoll(a_text);
                    return;
                }

                lock (m_mux)
                {
                    m_protocoll += a_text + m_newline;
                }
            }
            catch { }
        }

        #region Host process interface,
        /// <summary>
        /// A cancelled job marks the whole chain as cancelled and reports failure right away; later
        /// follow-up jobs also stop at the cancel check in Execute.
        /// </summary>
        public override void SetDone(bool a_bCancel)
        {
            base.SetDone(a_bCancel);
            if (a_bCancel)
            {
                Cancel();
                Finished(ATTAdminActionState.Failed, ResX.Ids_Create_Canceled);
            }
        }
        #endregion

        #region AdminActionState
        /// <summary>
        /// The flag is set only on the master, where Execute reads it.
        /// </summary>
        public void Cancel()
        {
            if (m_master != null)
            {
                m_master.Cancel();
                return;
            }
            m_cancel = true;
        }

        /// <summary>
        /// Resolves to the job that holds all shared state; the master has no master of its own.
        /// </summary>
        public Job2_CreatePBXLines Master => m_master ?? this;

        // 0..100
        public int PercentFinished
        {
            get
            {
                if (m_master != null) return m_master.PercentFinished;

                // Finished work is the queue entries removed plus the lines the delete pass
                // visited. Example: 40 TAPI lines, 100 delete candidates, 30 still queued and 20
                // visited gives (40 − 30 + 20) × 100 / 140 = 21.
                int ic = m_createStartCount + m_deleteStartCount;
                if (ic == 0) return 0;
                int id = m_createStartCount - m_create.Count + m_deleteCount;
                return (id * 100) / ic;
            }
        }

        /// <summary>
        /// Rebuilt on each read from the appended text plus per-filter and delete summaries, so the
        /// counters always show their current values.
        /// </summary>
        public string Protocoll
        {
            get
            {
                if (m_master != null) return m_master.Protocoll;

                lock (m_mux)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(m_protocoll);
                    sb.Append(m_newline);
                    foreach (CreateInfo ci in m_createInfo)
                    {
                        string cs = "";
                        // A filter with an empty last number is shown as a single number instead
                        // of a range.
                        if (ci.m_ci.LastNumber.Length > 0)
                        {
                            cs = " - " + ci.m_ci.LastNumber;
                        }
                        sb.Append(ResX.Ids_Create_Info(ci.m_ci.FirstNumber, cs, ci.m_cntCreated, ci.m_cntExisting, ci.m_cntNotVerified));
                        sb.Append(m_newline);
                    }
                    // The delete summary appears only when a delete pass was planned during
                    // initialisation.
                    if (m_deleteStartCount > 0)
                    {
                        sb.Append(m_newline);
                        sb.Append(ResX.Ids_Create_InfoDelete(m_cntDeleteUnused, m_cntDeleteUsed, m_cntDeleteUsedTwoStepPending));
                        sb.Append(m_newline);
                    }

                    return sb.ToString();
                }
            }
        }
        #endregion
    }
}
