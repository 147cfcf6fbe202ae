// Stand-in for the PhoneCmd number service (CnoServiceClass): one set of dial parameters that turns dialable and display numbers into canonical "+<digits>" hashes and back.
using System;
using System.Linq;

namespace CALBEREL.Atlas.Telephony
{
    [Flags]
    public enum ATCltNoSvcFlag
    {
        None = 0,
        ExternalDialingEnabled = 1
    }

    public class CnoServiceClass
    {
        public string CountryCode { get; set; } = "";
        public string AreaCode { get; set; } = "";
        public string HomeNumber { get; set; } = "";
        public string InternationalDialPrefix { get; set; } = "00";
        public string NationalDialPrefix { get; set; } = "0";
        public string ExtDialPrefix { get; set; } = "0";
        public int InternalCnoLength { get; set; } = 4;
        public ATCltNoSvcFlag Flags { get; set; }
        public int ModifyTime { get; set; }

        // the settings as "name=value" lines (the form of a dial parameter's CnoServiceStream)
        public string Stream
        {
            get
            {
                return $"CountryCode={CountryCode}\r\nAreaCode={AreaCode}\r\nHomeNumber={HomeNumber}\r\nInternationalDialPrefix={InternationalDialPrefix}\r\n"
                    + $"NationalDialPrefix={NationalDialPrefix}\r\nExtDialPrefix={ExtDialPrefix}\r\nInternalCnoLength={InternalCnoLength}\r\nFlags={(int)Flags}\r\nModifyTime={ModifyTime}\r\n";
            }
            set
            {
                var o = new TelOptions(value);
                CountryCode = o.Get("CountryCode") ?? CountryCode;
                AreaCode = o.Get("AreaCode") ?? AreaCode;
                HomeNumber = o.Get("HomeNumber") ?? HomeNumber;
                InternationalDialPrefix = o.Get("InternationalDialPrefix") ?? InternationalDialPrefix;
                NationalDialPrefix = o.Get("NationalDialPrefix") ?? NationalDialPrefix;
                ExtDialPrefix = o.Get("ExtDialPrefix") ?? ExtDialPrefix;
                InternalCnoLength = o.GetInt("InternalCnoLength", InternalCnoLength);
                Flags = (ATCltNoSvcFlag)o.GetInt("Flags", (int)Flags);
                ModifyTime = o.GetInt("ModifyTime", ModifyTime);
            }
        }

        // dialled prefix of the own country ("0049") and the national prefix that replaces it
        public string CountryPrefix => InternationalDialPrefix + CountryCode;
        public string NationalPrefix => NationalDialPrefix;

        // the PBX's rule "<country prefix>=<national prefix>" (idLKZ); null without a country code
        public string FormatPnoRules(string a_countryPrefix, string a_nationalPrefix)
        {
            return CountryCode.Length == 0 ? null : a_countryPrefix + "=" + a_nationalPrefix;
        }

        private string HomePrefix => "+" + CountryCode + AreaCode + HomeNumber;

        private bool IsInternalNumber(string a_digits) => !a_digits.StartsWith("+") && a_digits.Length <= InternalCnoLength;

        private static string Clean(string a_number)
        {
            return new string((a_number ?? "").Where(c => char.IsDigit(c) || c == '+').ToArray());
        }

        // canonical form: "+<country><area><subscriber>"; internal numbers below the home number (or as they are without one)
        private string Canonical(string a_number, bool a_dialable)
        {
            string n = Clean(a_number);
            if (n.Length == 0 || n.StartsWith("+"))
            {
                return n;
            }
            if (a_dialable && ExtDialPrefix.Length > 0 && n.Length > InternalCnoLength && n.StartsWith(ExtDialPrefix))
            {
                n = n.Substring(ExtDialPrefix.Length);
            }
            if (IsInternalNumber(n))
            {
                return HomeNumber.Length > 0 ? HomePrefix + n : n;
            }
            if (InternationalDialPrefix.Length > 0 && n.StartsWith(InternationalDialPrefix))
            {
                return "+" + n.Substring(InternationalDialPrefix.Length);
            }
            if (NationalDialPrefix.Length > 0 && n.StartsWith(NationalDialPrefix))
            {
                return "+" + CountryCode + n.Substring(NationalDialPrefix.Length);
            }
            return "+" + CountryCode + AreaCode + n;
        }

        public string DisplayToHashCode(string a_number) => Canonical(a_number, false);

        public string PhoneToHashCode(string a_number, bool a_inbound) => Canonical(a_number, !a_inbound);

        public string DialableToDisplay(string a_number) => Canonical(a_number, true);

        public bool IsExternal(string a_number)
        {
            string n = Canonical(a_number, false);
            return n.StartsWith("+") && (HomeNumber.Length == 0 || !n.StartsWith(HomePrefix));
        }

        public string DisplayToDialable(string a_number, bool a_international, out string a_countryCode, out string a_areaCode)
        {
            a_countryCode = CountryCode;
            a_areaCode = AreaCode;
            string n = Canonical(a_number, false);
            if (!n.StartsWith("+"))
            {
                return n;
            }
            if (HomeNumber.Length > 0 && n.StartsWith(HomePrefix) && n.Length > HomePrefix.Length)
            {
                return n.Substring(HomePrefix.Length);
            }
            if (!a_international && n.StartsWith("+" + CountryCode + AreaCode))
            {
                return ExtDialPrefix + n.Substring(1 + CountryCode.Length + AreaCode.Length);
            }
            if (!a_international && n.StartsWith("+" + CountryCode))
            {
                return ExtDialPrefix + NationalDialPrefix + n.Substring(1 + CountryCode.Length);
            }
            return ExtDialPrefix + InternationalDialPrefix + n.Substring(1);
        }

        public void StripExtDialPrefix(ref string a_dialable)
        {
            if (ExtDialPrefix.Length > 0 && a_dialable != null && a_dialable.StartsWith(ExtDialPrefix))
            {
                a_dialable = a_dialable.Substring(ExtDialPrefix.Length);
            }
        }
    }
}
