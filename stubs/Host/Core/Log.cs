// Stand-in for the Atlas host's log (CALBEREL.Atlas.Log): log channels that write lines to standard error and feed a module's hook.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using CALBEREL.Atlas.Resource;

namespace CALBEREL.Atlas.Log
{
    public enum ATLogEventType
    {
        None = 0,
        NONE = None,
        General,
        Information,
        Warning,
        WARNING = Warning,
        Warn = Warning,
        Error,
        InternalError,
        INTERNAL,
        Debug,
        Diagnostic,
        Operational,
        Performance,
        Event,
        Trace,
        AS_Service,
        ServiceOut
    }

    // Ordered from most detailed to most severe.
    public enum ATLogLevel
    {
        Detail = 0,
        Debug = 1,
        VERBOSE = 2,
        NORMAL = 3,
        WARN = 4,
        Error = 5,
        Alert = 6
    }

    public class ATLogEntryData
    {
        public DateTime Time { get; set; }
        public string Module { get; set; }
        public string Category { get; set; }
        public string LogSource { get; set; }
        public ATLogLevel Level { get; set; }
        public ATLogEventType EventType { get; set; }
        public string Message { get; set; }
        public string Description { get; set; }
    }

    // The host's log sink: entries at or above Level are written to Writer (standard error when null).
    public static class ATLogger
    {
        public static ATLogLevel Level { get; set; } = ATLogLevel.NORMAL;
        public static TextWriter Writer { get; set; }
        private static readonly object s_lock = new object();

        public static bool IsEnabled(ATLogLevel a_level)
        {
            return a_level >= Level;
        }

        public static void Write(ATLogLevel a_level, string a_category, string a_source, string a_message)
        {
            Write(new ATLogEntryData { Time = DateTime.Now, Category = a_category, LogSource = a_source, Level = a_level, Message = a_message });
        }

        public static void Write(ATLogEntryData a_data)
        {
            if (!IsEnabled(a_data.Level))
                return;
            string line = string.Format("{0:HH:mm:ss.fff} {1,-6} [{2}] {3}: {4}", a_data.Time, a_data.Level, a_data.Category, a_data.LogSource, a_data.Message);
            if (!string.IsNullOrEmpty(a_data.Description))
                line += Environment.NewLine + a_data.Description;
            lock (s_lock)
            {
                (Writer ?? Console.Error).WriteLine(line);
            }
        }
    }

    public interface IATLog
    {
        void TRACE(string a_format, object[] a_args, ATLogEventType a_type, ATLogLevel a_level);
    }

    // A log channel. Messages are format strings, ATResourceStrings or Exceptions; event types are taken as Enum,
    // so a module's own event enums pass too.
    public interface IATLoggingEx : IATLog
    {
        bool IsDebugEnabled { get; }

        void LOG_DEBUGHIGH(string a_source, object a_message, params object[] a_args);
        void LOG_DEBUGHIGH(Enum a_type, string a_source, object a_message, params object[] a_args);
        void LOG_DEBUG(string a_source, object a_message, params object[] a_args);
        void LOG_DEBUG(Enum a_type, string a_source, object a_message, params object[] a_args);
        void LOG_INFO(string a_source, object a_message, params object[] a_args);
        void LOG_INFO(Enum a_type, string a_source, object a_message, params object[] a_args);
        void LOG_WARNING(string a_source, object a_message, params object[] a_args);
        void LOG_WARNING(Enum a_type, string a_source, object a_message, params object[] a_args);
        void LOG_ERROR(string a_source, object a_message, params object[] a_args);
        void LOG_ERROR(Enum a_type, string a_source, object a_message, params object[] a_args);
        void LOG_ALERT(string a_source, object a_message, params object[] a_args);
        void LOG_ALERT(Enum a_type, string a_source, object a_message, params object[] a_args);

        new void TRACE(string a_format, object[] a_args, ATLogEventType a_type, ATLogLevel a_level);
        void TRACE(object a_format, params object[] a_args);
        void TRACE(Func<string> a_message, string className = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "");
        void TRACE(Exception a_ex, string className = null, Enum a_typeOrLevel = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "");
        void INFO(object a_format, params object[] a_args);
        void INFO(Func<string> a_message, string className = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "");
        void INFO(Exception a_ex, string className = null, Enum a_typeOrLevel = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "");
        void WARNING(object a_format, params object[] a_args);
        void WARNING(Func<string> a_message, string className = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "");
        void WARNING(Exception a_ex, string className = null, Enum a_typeOrLevel = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "");
        void ERROR(object a_format, params object[] a_args);
        void ERROR(Func<string> a_message, string className = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "");
        void ERROR(Exception a_ex, string className = null, Enum a_typeOrLevel = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "");
        void TRACE_SRC(Func<string> a_source, string a_format, params object[] a_args);
        void TRACE_SRC(Func<string> a_source, Func<string> a_message);
        void WARNING_SRC(Func<string> a_source, Func<string> a_message);
        void WARNING_SRC(Func<string> a_source, Exception a_ex);

        void WriteLine(string a_source, object a_message, params object[] a_args);
        void Fail(string a_source, object a_message, params object[] a_args);
        void Assert(bool a_condition, string a_source);
        void Assert(bool a_condition, string a_source, string a_message);
    }

    public class ATLoggingEx : IATLoggingEx
    {
        private readonly string m_module;
        private readonly string m_category;

        public ATLoggingEx(string a_module, string a_category)
        {
            m_module = a_module;
            m_category = a_category;
        }

        protected virtual bool LogHookActive
        {
            get { return false; }
        }

        protected virtual void LogHookWrite(ATLogEntryData a_data, bool a_active)
        {
        }

        public bool IsDebugEnabled
        {
            get { return IsEnabled(ATLogLevel.Debug); }
        }

        private bool IsEnabled(ATLogLevel a_level)
        {
            return ATLogger.IsEnabled(a_level) || LogHookActive;
        }

        // The one writer: to the host log when the level passes, to the hook when it is active.
        private void Write(ATLogLevel a_level, Enum a_type, string a_source, Func<string> a_message, Exception a_ex = null)
        {
            bool active = ATLogger.IsEnabled(a_level);
            bool hook = LogHookActive;
            if (!active && !hook)
                return;
            ATLogEntryData data = new ATLogEntryData
            {
                Time = DateTime.Now,
                Module = m_module,
                Category = m_category,
                LogSource = a_source,
                Level = a_level,
                EventType = a_type is ATLogEventType ? (ATLogEventType)a_type : a_ex != null ? ATLogEventType.Error : ATLogEventType.General,
                Message = a_message != null ? a_message() : a_ex?.Message,
                Description = a_ex?.ToString()
            };
            if (active)
                ATLogger.Write(data);
            if (hook)
                LogHookWrite(data, active);
        }

        // a_message: a format string (with a_args), an ATResourceString or an Exception.
        private void Write(ATLogLevel a_level, Enum a_type, string a_source, object a_message, object[] a_args)
        {
            Exception ex = a_message as Exception;
            if (ex != null)
                Write(a_level, a_type, a_source, null, ex);
            else
                Write(a_level, a_type, a_source, () => Format(Convert.ToString(a_message), a_args));
        }

        private static string Format(string a_format, object[] a_args)
        {
            if (a_args == null || a_args.Length == 0)
                return a_format;
            try
            {
                return string.Format(a_format, a_args);
            }
            catch (FormatException)
            {
                return a_format + " " + string.Join(", ", a_args);
            }
        }

        private static string Source(string a_className, string a_filePath, string a_memberName)
        {
            return (a_className ?? Path.GetFileNameWithoutExtension(a_filePath)) + "." + a_memberName;
        }

        private void Write(ATLogLevel a_level, Exception a_ex, Enum a_typeOrLevel, string a_className, string a_filePath, string a_memberName)
        {
            if (a_typeOrLevel is ATLogLevel)
                a_level = (ATLogLevel)a_typeOrLevel;
            Write(a_level, a_typeOrLevel is ATLogLevel ? null : a_typeOrLevel, Source(a_className, a_filePath, a_memberName), null, a_ex);
        }

        public void LOG_DEBUGHIGH(string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.Detail, null, a_source, a_message, a_args); }
        public void LOG_DEBUGHIGH(Enum a_type, string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.Detail, a_type, a_source, a_message, a_args); }
        public void LOG_DEBUG(string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.Debug, null, a_source, a_message, a_args); }
        public void LOG_DEBUG(Enum a_type, string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.Debug, a_type, a_source, a_message, a_args); }
        public void LOG_INFO(string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.NORMAL, null, a_source, a_message, a_args); }
        public void LOG_INFO(Enum a_type, string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.NORMAL, a_type, a_source, a_message, a_args); }
        public void LOG_WARNING(string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.WARN, null, a_source, a_message, a_args); }
        public void LOG_WARNING(Enum a_type, string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.WARN, a_type, a_source, a_message, a_args); }
        public void LOG_ERROR(string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.Error, null, a_source, a_message, a_args); }
        public void LOG_ERROR(Enum a_type, string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.Error, a_type, a_source, a_message, a_args); }
        public void LOG_ALERT(string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.Alert, null, a_source, a_message, a_args); }
        public void LOG_ALERT(Enum a_type, string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.Alert, a_type, a_source, a_message, a_args); }

        public void TRACE(string a_format, object[] a_args, ATLogEventType a_type, ATLogLevel a_level) { Write(a_level, a_type, m_category, a_format, a_args); }
        public void TRACE(object a_format, params object[] a_args) { Write(ATLogLevel.Debug, null, m_category, a_format, a_args); }
        public void TRACE(Func<string> a_message, string className = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "") { Write(ATLogLevel.Debug, null, Source(className, filePath, memberName), a_message); }
        public void TRACE(Exception a_ex, string className = null, Enum a_typeOrLevel = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "") { Write(ATLogLevel.Debug, a_ex, a_typeOrLevel, className, filePath, memberName); }
        public void INFO(object a_format, params object[] a_args) { Write(ATLogLevel.NORMAL, null, m_category, a_format, a_args); }
        public void INFO(Func<string> a_message, string className = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "") { Write(ATLogLevel.NORMAL, null, Source(className, filePath, memberName), a_message); }
        public void INFO(Exception a_ex, string className = null, Enum a_typeOrLevel = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "") { Write(ATLogLevel.NORMAL, a_ex, a_typeOrLevel, className, filePath, memberName); }
        public void WARNING(object a_format, params object[] a_args) { Write(ATLogLevel.WARN, null, m_category, a_format, a_args); }
        public void WARNING(Func<string> a_message, string className = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "") { Write(ATLogLevel.WARN, null, Source(className, filePath, memberName), a_message); }
        public void WARNING(Exception a_ex, string className = null, Enum a_typeOrLevel = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "") { Write(ATLogLevel.WARN, a_ex, a_typeOrLevel, className, filePath, memberName); }
        public void ERROR(object a_format, params object[] a_args) { Write(ATLogLevel.Error, null, m_category, a_format, a_args); }
        public void ERROR(Func<string> a_message, string className = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "") { Write(ATLogLevel.Error, null, Source(className, filePath, memberName), a_message); }
        public void ERROR(Exception a_ex, string className = null, Enum a_typeOrLevel = null, [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "") { Write(ATLogLevel.Error, a_ex, a_typeOrLevel, className, filePath, memberName); }
        public void TRACE_SRC(Func<string> a_source, string a_format, params object[] a_args) { if (IsEnabled(ATLogLevel.Debug)) Write(ATLogLevel.Debug, null, a_source(), a_format, a_args); }
        public void TRACE_SRC(Func<string> a_source, Func<string> a_message) { if (IsEnabled(ATLogLevel.Debug)) Write(ATLogLevel.Debug, null, a_source(), a_message); }
        public void WARNING_SRC(Func<string> a_source, Func<string> a_message) { if (IsEnabled(ATLogLevel.WARN)) Write(ATLogLevel.WARN, null, a_source(), a_message); }
        public void WARNING_SRC(Func<string> a_source, Exception a_ex) { if (IsEnabled(ATLogLevel.WARN)) Write(ATLogLevel.WARN, null, a_source(), null, a_ex); }

        public void WriteLine(string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.Debug, null, a_source, a_message, a_args); }
        public void Fail(string a_source, object a_message, params object[] a_args) { Write(ATLogLevel.Error, ATLogEventType.InternalError, a_source, a_message, a_args); }
        public void Assert(bool a_condition, string a_source) { Assert(a_condition, a_source, "assertion failed"); }
        public void Assert(bool a_condition, string a_source, string a_message) { if (!a_condition) Write(ATLogLevel.Error, ATLogEventType.InternalError, a_source, a_message, null); }
    }
}
