// Stand-in for the Atlas virtual directory (CALBEREL.Atlas.VDir): number searches over an in-memory list of records (from the data file).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.Atlas.Telephony;

namespace CALBEREL.Atlas.VDir
{
    public class VDAttribute
    {
        public List<string> Values { get; } = new List<string>();
    }

    // A directory entry: attribute name -> values (a missing attribute reads as empty).
    public class VDRecord
    {
        private readonly Dictionary<string, VDAttribute> m_attributes = new Dictionary<string, VDAttribute>(StringComparer.OrdinalIgnoreCase);

        public VDAttribute this[string a_name]
        {
            get
            {
                VDAttribute a;
                return m_attributes.TryGetValue(a_name, out a) ? a : new VDAttribute();
            }
        }

        public VDRecord Set(string a_name, params string[] a_values)
        {
            var a = new VDAttribute();
            a.Values.AddRange(a_values);
            m_attributes[a_name] = a;
            return this;
        }
    }

    public static class VDConfigSchema
    {
        public static string[] GetAllDefaultVoiceNumberColumns()
        {
            return new[] { "telephoneNumber", "mobile", "homePhone", "otherTelephone", "ipPhone" };
        }
    }

    public class VDQueryCallNumber
    {
        public VDQueryCallNumber(ATTCallNumber a_number, bool a_exactMatch, ATGuid a_dataSource, TimeSpan a_timeout, string[] a_searchColumns, string[] a_returnFields)
        {
            Number = a_number;
            ExactMatch = a_exactMatch;
            DataSource = a_dataSource;
            Timeout = a_timeout;
            SearchColumns = a_searchColumns;
            ReturnFields = a_returnFields;
        }

        public ATTCallNumber Number { get; }
        public bool ExactMatch { get; }
        public ATGuid DataSource { get; }
        public TimeSpan Timeout { get; }
        public string[] SearchColumns { get; }
        public string[] ReturnFields { get; }
    }

    public delegate void VDQueryFinishedHandler(ATGuid a_queryKey, int a_searchError, List<VDRecord> a_results);

    public static class VDServices
    {
        private static readonly List<VDRecord> s_records = new List<VDRecord>();
        private static readonly ConcurrentDictionary<ATGuid, CancellationTokenSource> s_pending = new ConcurrentDictionary<ATGuid, CancellationTokenSource>();

        public static void AddRecord(VDRecord a_record) { lock (s_records) s_records.Add(a_record); }

        // section "directory" of the data file: one object a record, { attribute name: value }
        public static void Load(string a_path)
        {
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(a_path)))
            {
                JsonElement section;
                if (doc.RootElement.TryGetProperty("directory", out section))
                    foreach (JsonElement r in section.EnumerateArray())
                        AddRecord(r.EnumerateObject().Aggregate(new VDRecord(), (record, a) => record.Set(a.Name, a.Value.GetString())));
            }
        }

        public static void ClearRecords() { lock (s_records) s_records.Clear(); }

        // the digits without leading zeros (trunk / international prefixes)
        private static string Digits(string a_number) { return new string((a_number ?? "").Where(char.IsDigit).ToArray()).TrimStart('0'); }

        // equal digits; unless exact, also a match of the last digits (at least 6) to allow for prefixes
        private static bool Matches(string a_digits, string a_value, bool a_exact)
        {
            string v = Digits(a_value);
            if (v.Length == 0 || a_digits.Length == 0)
                return false;
            if (v == a_digits)
                return true;
            return !a_exact && Math.Min(v.Length, a_digits.Length) >= 6 && (v.EndsWith(a_digits) || a_digits.EndsWith(v));
        }

        // searches in the background and calls a_finished (error 0, or 1 after the timeout) with the matching records, each reduced to the return fields
        public static bool StartQueryCallNumber(ATGuid a_key, VDQueryCallNumber a_query, VDQueryFinishedHandler a_finished)
        {
            var cts = new CancellationTokenSource(a_query.Timeout);
            if (!s_pending.TryAdd(a_key, cts))
                return false;
            string digits = Digits(a_query.Number.DisplayNumber);
            Task.Run(() =>
            {
                List<VDRecord> res;
                lock (s_records)
                    res = s_records.Where(r => a_query.SearchColumns.Any(c => r[c].Values.Any(v => Matches(digits, v, a_query.ExactMatch))))
                        .Select(r => a_query.ReturnFields.Aggregate(new VDRecord(), (n, f) => n.Set(f, r[f].Values.ToArray())))
                        .ToList();
                CancellationTokenSource mine;
                if (s_pending.TryRemove(a_key, out mine))
                    a_finished(a_key, mine.IsCancellationRequested ? 1 : 0, res);
            });
            return true;
        }

        public static void Cancel(ATGuid a_key)
        {
            CancellationTokenSource cts;
            if (s_pending.TryRemove(a_key, out cts))
                cts.Cancel();
        }
    }
}

namespace CALBEREL.Atlas.VDir.Extensions
{
    public static class VDAttributeExtensions
    {
        public static string GetFirstStringValue(this VDAttribute a_attribute)
        {
            return a_attribute.Values.FirstOrDefault();
        }
    }
}
