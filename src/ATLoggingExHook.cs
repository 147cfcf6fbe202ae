using System;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
	/// ATLoggingExHook replaces ATLoggingEx, because only in the current module, this hook is registered in the
	/// framework.
    /// </summary>
    public class ATLoggingExHook : CALBEREL.Atlas.Log.ATLoggingEx
    {
        /// <summary>
        /// ATLoggingExHook replaces ATLoggingEx, because only in the current module, this hook is registered in the
        /// framework.
        /// </summary>
        public ATLoggingExHook(string a_logModule, string a_logCategory) : base(a_logModule, a_logCategory)
        {
        }

        /// <summary>
        /// Registers the hook.
        /// </summary>
        public void SetHook(bool a_active)
        {
            // Capture configuration data.
            m_active = a_active;
        }

        /// <summary>
        /// Flag if LogHook active
        /// </summary>
        protected override bool LogHookActive
        {
            // Reports whatever SetHook last stored. Because m_active defaults to false, the hook
            // reports inactive until SetHook(true) is called.
            get 
            {
                return (m_active); 
            }
        }

        /// <summary>
        /// LogHook to forward the entry to DEBUG
        /// </summary>
        protected override void LogHookWrite(CALBEREL.Atlas.Log.ATLogEntryData a_data, bool a_active)
        {
            // Pass to DEBUG viewer.
            TelephonyDebug.Instance.OnLogEvent(a_data, a_active);
        }

        // Members.
        private bool m_active;
    }

    /// <summary>
    /// Implements logging facility for the telephony module.
    /// </summary>
    internal sealed class Log
    {
        /// <summary>
		/// Gets the telephony module's general log channel.
		/// </summary>
        public static ATLoggingExHook Module
        {
            get
            {
                // The outer check skips the lock once the channel exists. The inner check stops
                // two threads that both saw null from each creating an instance. All channels
                // share the module name "Telephony" and differ only in their category string.
                if (m_logModule == null)
                {
                    // Lock access.
                    lock (m_csModule)
                    {
                        // If still NULL...
                        if (m_logModule == null)
                        {
                            // Instantiate.
                            m_logModule = new ATLoggingExHook("Telephony", "Telephony.LogCategory.Module");
                        }
                    }
                }
                // Return logger instance.
                return m_logModule;
            }
        }

        /// <summary>
		/// Gets the telephony module's security log channel.
		/// </summary>
        public static CALBEREL.Atlas.Log.IATLoggingEx Security
        {
            // Security is exposed only as IATLoggingEx, so SetHook cannot be reached through it
            // without a cast. Only Module, PBXControl and Client return ATLoggingExHook.
            get
            {
                if (m_logSecurity == null)
                {
                    // Lock access.
                    lock (m_csSecurity)
                    {
                        // If still NULL...
                        if (m_logSecurity == null)
                        {
                            // Instantiate.
                            m_logSecurity = new ATLoggingExHook("Telephony", "Telephony.LogCategory.Security");
                        }
                    }
                }
                // Return logger instance.
                return m_logSecurity;
            }
        }

        /// <summary>
		/// Gets the telephony module's FMC device configuration log channel.
		/// </summary>
        public static CALBEREL.Atlas.Log.IATLoggingEx FmcDeviceConfig
        {
            get
            {
                // This uses the same double-checked creation as Module, with this channel's own
                // lock object.
                if (m_logFmcDeviceConfig == null)
                {
                    // Lock access.
                    lock (m_csFmcDeviceConfig)
                    {
                        // If still NULL...
                        if (m_logFmcDeviceConfig == null)
                        {
                            // Instantiate.
                            m_logFmcDeviceConfig = new ATLoggingExHook("Telephony", "Telephony.LogCategory.FmcDeviceConfig");
                        }
                    }
                }
                // Return logger instance.
                return m_logFmcDeviceConfig;
            }
        }

        /// <summary>
		/// Gets the telephony module's PBX control log channel.
		/// </summary>
        public static ATLoggingExHook PBXControl
        {
            get
            {
                // PBXControl returns the concrete hook type, so callers can switch its forwarding
                // with SetHook.
                if (m_logPBXControl == null)
                {
                    // Lock access.
                    lock (m_csPBXControl)
                    {
                        // If still NULL...
                        if (m_logPBXControl == null)
                        {
                            // Instantiate.
                            m_logPBXControl = new ATLoggingExHook("Telephony", "Telephony.LogCategory.PBXControl");
                        }
                    }
                }
                // Return logger instance.
                return m_logPBXControl;
            }
        }

        /// <summary>
		/// Gets the telephony module's NameSearch log channel.
		/// </summary>
        public static CALBEREL.Atlas.Log.IATLoggingEx NameSearch
        {
            get
            {
                if (m_logNameSearch == null)
                {
                    // Lock access.
                    lock (m_csNameSearch)
                    {
                        // If still NULL...
                        if (m_logNameSearch == null)
                        {
                            // Instantiate.
                            m_logNameSearch = new ATLoggingExHook("Telephony", "Telephony.LogCategory.NameSearch");
                        }
                    }
                }
                // Return logger instance.
                return m_logNameSearch;
            }
        }

        /// <summary>
		/// Gets the telephony module's auxiliary service event log channel.
		/// </summary>
        public static CALBEREL.Atlas.Log.IATLoggingEx AuxSrvEvents
        {
            get
            {
                if (m_logAuxSrvEvents == null)
                {
                    // Lock access.
                    lock (m_csAuxSrvEvents)
                    {
                        // If still NULL...
                        if (m_logAuxSrvEvents == null)
                        {
                            // Instantiate.
                            m_logAuxSrvEvents = new ATLoggingExHook("Telephony", "Telephony.LogCategory.AuxSrvEvents");
                        }
                    }
                }
                // Return logger instance.
                return m_logAuxSrvEvents;
            }
        }

        /// <summary>
        /// Gets the telephony module's client log channel.
        /// </summary>
        public static ATLoggingExHook Client
        {
            get
            {
                // Client returns the concrete hook type, so callers can switch its forwarding with
                // SetHook.
                if (m_logClient == null)
                {
                    // Lock access.
                    lock (m_csClient)
                    {
                        // If still NULL...
                        if (m_logClient == null)
                        {
                            // Instantiate.
                            m_logClient = new ATLoggingExHook("Telephony", "Telephony.LogCategory.Client");
                        }
                    }
                }
                // Return logger instance.
                return m_logClient;
            }
        }

        /// <summary>
        /// Gets the telephony module's config log channel.
        /// </summary>
        public static CALBEREL.Atlas.Log.IATLoggingEx Config
        {
            get
            {
                if (m_logConfig == null)
                {
                    // Lock access.
                    lock (m_csConfig)
                    {
                        // If still NULL...
                        if (m_logConfig == null)
                        {
                            // Instantiate.
                            m_logConfig = new ATLoggingExHook("Telephony", "Telephony.LogCategory.Config");
                        }
                    }
                }
                // Return logger instance.
                return m_logConfig;
            }
        }

        /// <summary>
        /// Gets the telephony module's create lines log channel.
        /// </summary>
        public static CALBEREL.Atlas.Log.IATLoggingEx CreateLines
        {
            get
            {
                if (m_logCreateLines == null)
                {
                    // Lock access.
                    lock (m_csCreateLines)
                    {
                        // If still NULL...
                        if (m_logCreateLines == null)
                        {
                            // Instantiate.
                            m_logCreateLines = new ATLoggingExHook("Telephony", "Telephony.LogCategory.CreateLines");
                        }
                    }
                }
                // Return logger instance.
                return m_logCreateLines;
            }
        }

        /// <summary>
        /// Gets the telephony module's call info service log channel.
        /// </summary>
        public static CALBEREL.Atlas.Log.IATLoggingEx CallInfoService
        {
            get
            {
                if (m_logCallInfoService == null)
                {
                    // Lock access.
                    lock (m_csCallInfoService)
                    {
                        // If still NULL...
                        if (m_logCallInfoService == null)
                        {
                            // Instantiate.
                            m_logCallInfoService = new ATLoggingExHook("Telephony", "Telephony.LogCategory.CallInfoService");
                        }
                    }
                }
                // Return logger instance.
                return m_logCallInfoService;
            }
        }

        /// <summary>
        /// Gets the WebRTC log channel.
        /// </summary>
        public static CALBEREL.Atlas.Log.IATLoggingEx WebRTC
        {
            get
            {
                if (m_logWebRTC == null)
                {
                    // Lock access.
                    lock (m_csWebRTC)
                    {
                        // If still NULL...
                        if (m_logWebRTC == null)
                        {
                            // Instantiate.
                            m_logWebRTC = new ATLoggingExHook("Telephony", "Telephony.LogCategory.WebRTC");
                        }
                    }
                }
                // Return logger instance.
                return m_logWebRTC;
            }
        }

        /// <summary>
        /// Gets the Screen Sharing log channel.
        /// </summary>
        public static CALBEREL.Atlas.Log.IATLoggingEx ScreenSharing
        {
            get
            {
                if (m_logScreenSharing == null)
                {
                    // Lock access.
                    lock (m_csScreenSharing)
                    {
                        // If still NULL...
                        if (m_logScreenSharing == null)
                        {
                            // Instantiate.
                            m_logScreenSharing = new ATLoggingExHook("Telephony", "Telephony.LogCategory.ScreenSharing");
                        }
                    }
                }
                // Return logger instance.
                return m_logScreenSharing;
            }
        }

        // Members.
        private static ATLoggingExHook m_logModule = null;
        /// <summary>
        /// Each channel has its own readonly lock object, so creating one channel never waits on
        /// another. Keep each lock paired with its field when adding a channel.
        /// </summary>
        private static readonly object m_csModule = new object();
        private static ATLoggingExHook m_logSecurity = null;
        private static readonly object m_csSecurity = new object();
        private static ATLoggingExHook m_logFmcDeviceConfig = null;
        private static readonly object m_csFmcDeviceConfig = new object();
        private static ATLoggingExHook m_logPBXControl = null;
        private static readonly object m_csPBXControl = new object();
        private static ATLoggingExHook m_logNameSearch = null;
        private static readonly object m_csNameSearch = new object();
        private static ATLoggingExHook m_logAuxSrvEvents = null;
        private static readonly object m_csAuxSrvEvents = new object();
        private static ATLoggingExHook m_logClient = null;
        private static readonly object m_csClient = new object();
        private static ATLoggingExHook m_logConfig = null;
        private static readonly object m_csConfig = new object();
        private static ATLoggingExHook m_logCreateLines = null;
        private static readonly object m_csCreateLines = new object();
        private static ATLoggingExHook m_logCallInfoService = null;
        private static readonly object m_csCallInfoService = new object();
        private static ATLoggingExHook m_logWebRTC = null;
        private static readonly object m_csWebRTC = new object();
        private static ATLoggingExHook m_logScreenSharing = null;
        private static readonly object m_csScreenSharing = new object();
    }

    /// <summary>
    /// Turns PBX journal entries and trace messages into the telephony module's own data
    /// structures.
    /// </summary>
    internal static class MXPServices
    {
        //------------------------------------------------------------------------------------
        //| Methods
        //------------------------------------------------------------------------------------

        internal static System.Collections.Generic.List<ATTCallSerial> ConvertJournalEntries(
                        Telephony.PBX.MXP.MXPJournalEntry[] a_entries, 
                        Telephony.Config.ATTPBXLineObjectSerial a_caps,
                        CnoServiceClass a_cnoService
                        )
        {
			// An empty a_entries gives an empty list. A null a_entries throws at the foreach.
			System.Collections.Generic.List<ATTCallSerial> l_calls = new System.Collections.Generic.List<ATTCallSerial>();
            
            // All entries...
            foreach (Telephony.PBX.MXP.MXPJournalEntry l_entry in a_entries)
            {
                // Journal entries describe calls that have already ended, so each one is built as
                // a disconnected call.
                ATTCallSerial l_call = new ATTCallSerial();
                l_call.State = enumCallStates.Disconnected;
                l_call.StateHistory = l_entry.TelStateHistory;
                l_call.Flags = l_entry.TelFlags;
                // The current flags are also used as the flag history.
                l_call.FlagsHistory = l_entry.TelFlags;
                // Every call takes its line data from a_caps. A null a_caps throws here, but only
                // when there is at least one entry.
                l_call.LineAddress = a_caps.LineAddress;
                l_call.LineAddressNumber = new ATTCallNumber(a_caps.LineAddress, a_cnoService, enumCallNumbers.LocalParty);
                l_call.LineName = a_caps.Name;
                l_call.Guid = ATGuid.NewGuid();
                // The local party is the line's own number. The remote party is the partner number
                // and name from the journal entry.
                l_call.SetCallParty(new ATTCallParty(enumCallNumbers.LocalParty, l_call.LineAddressNumber, null, enumCallStateFlags.None), null);
                l_call.SetCallParty(new ATTCallParty(enumCallNumbers.RemoteParty, new ATTCallNumber(l_entry.PartnerNumber, a_cnoService, enumCallNumbers.RemoteParty), l_entry.PartnerName, enumCallStateFlags.None), null);
                l_call.TimeStarted = l_entry.Time;
                l_call.TimeSpanConnected = l_entry.Duration;
                // The end time is derived from the start and the duration. For example, a start of
                // 10:00:00 with a duration of 00:02:30 gives 10:02:30.
                l_call.TimeFinished = l_entry.Time + l_entry.Duration;

                // Output order matches input order.
                l_calls.Add(l_call);
            }

            return l_calls;
        }

        /// <summary>
        /// a_data is passed by ref so that a caller who passes null gets back the table created
        /// here, and later calls append to that same table.
        /// </summary>
        internal static void TraceLog(ref Telephony.Config.ATTAdminTableData a_data, Telephony.PBX.MXP.EnLogLevel a_level, Telephony.PBX.MXP.EnLogType a_type, DateTime a_time, string a_src, string a_text)
        {
            // Every exception is swallowed, so tracing never fails the caller. If a step throws
            // partway through, a_data may already have been created or trimmed without the new row
            // being added.
            try
            {
                // If the data is empty...
                if (a_data == null)
                {
                    // Instantiate data table.
                    a_data = new Telephony.Config.ATTAdminTableData(new string[] { "DateTime", "Time", "Type", "Source", "Text" });
                }

                // If too many entries...
                if (a_data.RowCount > 100)
                {
                    // Remove older entries.
                    a_data.RemoveRows(0, a_data.RowCount - 100);
                }

                // Select sign.
                string l_sTmp = "";
                // Only Info, Warning and Error get a sign. Any other a_type leaves the Type cell
                // blank.
                switch (a_type)
                {
                    case Telephony.PBX.MXP.EnLogType.Info: l_sTmp = "INF"; break;
                    case Telephony.PBX.MXP.EnLogType.Warning: l_sTmp = "WRN"; break;
                    case Telephony.PBX.MXP.EnLogType.Error: l_sTmp = "ERR"; break;
                }

                // Create and add data.
                a_data.AddRow(new object[] { DateTime.UtcNow, Telephony.Services.FormatTime(a_time, false), l_sTmp, a_src, a_text });
            }
            catch
            {
            }
        }
    }
}
