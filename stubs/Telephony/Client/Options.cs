// Stand-in for the ATT client library (ATTCltRoot, TelOptions): option strings of "Name=Value" lines separated by "\r\n" (read by the PBX driver too) and ticks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CALBEREL.Atlas.Telephony
{
    public class TelOptions
    {
        private readonly List<KeyValuePair<string, string>> m_items = new List<KeyValuePair<string, string>>();

        public TelOptions()
        {
        }

        // a_options: the string, or a driver call's options (object; anything else is no options)
        public TelOptions(object a_options)
        {
            if (!(a_options is string options))
                return;
            foreach (string line in options.Split('\n'))
            {
                int n = line.IndexOf('=');
                if (n > 0)
                    Set(line.Substring(0, n).Trim(), line.Substring(n + 1).TrimEnd('\r'));
            }
        }

        public string Options
        {
            get { return string.Join("\r\n", m_items.Select(x => x.Key + "=" + x.Value)); }
        }

        public IEnumerable<KeyValuePair<string, string>> Items
        {
            get { return m_items; }
        }

        public override string ToString()
        {
            return Options;
        }

        public void Set(string a_name, string a_value)
        {
            int n = m_items.FindIndex(x => string.Equals(x.Key, a_name, StringComparison.OrdinalIgnoreCase));
            if (a_value == null)
            {
                if (n >= 0)
                    m_items.RemoveAt(n);
                return;
            }
            if (n >= 0)
                m_items[n] = new KeyValuePair<string, string>(a_name, a_value);
            else
                m_items.Add(new KeyValuePair<string, string>(a_name, a_value));
        }

        public string Get(string a_name)
        {
            int n = m_items.FindIndex(x => string.Equals(x.Key, a_name, StringComparison.OrdinalIgnoreCase));
            return n >= 0 ? m_items[n].Value : null;
        }

        public void SetString(string a_name, string a_value) { Set(a_name, a_value); }
        public void SetBool(string a_name, bool a_value) { Set(a_name, a_value ? "1" : "0"); }
        public void SetInt(string a_name, int a_value) { Set(a_name, a_value.ToString(CultureInfo.InvariantCulture)); }

        public string GetString(string a_name, string a_default = null)
        {
            return Get(a_name) ?? a_default;
        }

        public int GetInt(string a_name, int a_default)
        {
            string s = Get(a_name);
            if (s == null)
                return a_default;
            s = s.Trim();
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int h))
                return h;
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : a_default;
        }

        public bool GetBool(string a_name, bool a_default)
        {
            string s = Get(a_name);
            if (s == null)
                return a_default;
            if (bool.TryParse(s, out bool b))
                return b;
            return GetInt(a_name, 0) != 0;
        }
    }

    public static class ATTCltRoot
    {
        public static long TickCount
        {
            get { return Environment.TickCount64; }
        }

        private static void Add(ref string a_options, string a_name, string a_value)
        {
            var o = new TelOptions(a_options);
            o.Set(a_name, a_value);
            a_options = o.Options;
        }

        public static void AddOptionString(ref string a_options, string a_name, string a_value) { Add(ref a_options, a_name, a_value); }
        public static void AddOptionString(ref string a_options, string a_section, string a_name, string a_value) { Add(ref a_options, a_section + "." + a_name, a_value); }
        public static void AddOptionInt(ref string a_options, string a_name, int a_value) { Add(ref a_options, a_name, a_value.ToString(CultureInfo.InvariantCulture)); }
        public static void AddOptionBool(ref string a_options, string a_name, bool a_value) { Add(ref a_options, a_name, a_value ? "1" : "0"); }

        public static string GetOptionString(object a_options, string a_name, string a_default = null) { return new TelOptions(a_options).GetString(a_name, a_default); }
        public static int GetOptionInt(object a_options, string a_name, int a_default) { return new TelOptions(a_options).GetInt(a_name, a_default); }
        public static bool GetOptionBool(object a_options, string a_name, bool a_default) { return new TelOptions(a_options).GetBool(a_name, a_default); }
    }
}
