using System;
using System.Linq;

namespace CALBEREL.Atlas.Telephony
{
    public partial class Job2_CreatePBXLines
    {
        /// <summary>
        /// Formats the dialing rules of a phone line (one rule a line or separated by ';') as one option value; null if none.
        /// </summary>
        private static string FormatDialingRules(string a_rules)
        {
            if (string.IsNullOrWhiteSpace(a_rules))
                return null;
            // Splits on CR, LF and ';', trims the parts and drops blanks: "a; b\r\nc;;" gives
            // "a;b;c". Input with only separators and blanks gives an empty string, not null.
            return string.Join(";", a_rules.Split(new[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0));
        }
    }
}
