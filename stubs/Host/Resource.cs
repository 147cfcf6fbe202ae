// Stand-in for the Atlas host's resource service (CALBEREL.Atlas.Resource): texts looked up by set and id
// from the modules' plain resource files (*.texts beside the program: "[Set]" headers, "id=text" lines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CALBEREL.Atlas.Resource
{
    public static class ATResourceServices
    {
        private static Dictionary<string, string> s_texts;
        private static readonly object s_lock = new object();

        private static Dictionary<string, string> Texts
        {
            get
            {
                lock (s_lock)
                {
                    if (s_texts == null)
                    {
                        s_texts = new Dictionary<string, string>(StringComparer.Ordinal);
                        foreach (string file in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.texts"))
                            Load(file, s_texts);
                    }
                    return s_texts;
                }
            }
        }

        private static void Load(string a_file, Dictionary<string, string> a_texts)
        {
            string set = "";
            foreach (string raw in File.ReadAllLines(a_file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    set = line.Substring(1, line.Length - 2);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0)
                    a_texts[set + "|" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
            }
        }

        public static string GetString(string a_set, string a_key)
        {
            string text;
            return Texts.TryGetValue(a_set + "|" + a_key, out text) ? text : a_key;
        }

        public static string Format(string a_set, string a_key, params object[] a_args)
        {
            return FormatText(GetString(a_set, a_key), a_args);
        }

        internal static string FormatText(string a_text, object[] a_args)
        {
            try
            {
                return a_args == null || a_args.Length == 0 ? a_text : string.Format(a_text, a_args);
            }
            catch (FormatException)
            {
                return a_text;
            }
        }

        public static int Culture_to_Win32LangID(CultureInfo a_culture)
        {
            return a_culture.LCID;
        }
    }

    [Serializable]
    public class ATResourceString
    {
        private readonly string m_set;
        private readonly string m_key;
        private readonly object[] m_args;

        public ATResourceString(string a_set, string a_key, params object[] a_args)
        {
            m_set = a_set;
            m_key = a_key;
            m_args = a_args;
        }

        public string Set { get { return m_set; } }
        public string Key { get { return m_key; } }

        public static ATResourceString CreateFormatString(string a_format, params object[] a_args)
        {
            return new ATResourceString(null, a_format, a_args);
        }

        public override string ToString()
        {
            return ATResourceServices.FormatText(m_set == null ? m_key : ATResourceServices.GetString(m_set, m_key), m_args);
        }
    }
}
