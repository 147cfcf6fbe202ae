// Stand-in for the telephony config library: reads/writes the config objects of the host data file (JSON).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace CALBEREL.Atlas.Telephony.Config
{
    internal static class ConfigData
    {
        public static IEnumerable<JsonElement> Section(JsonDocument a_doc, string a_name)
        {
            JsonElement e;
            return a_doc.RootElement.TryGetProperty(a_name, out e) && e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().ToList() : new List<JsonElement>();
        }

        private static string Str(JsonElement e, string a_name, string a_default = "")
        {
            JsonElement v;
            if (!e.TryGetProperty(a_name, out v) || v.ValueKind == JsonValueKind.Null) return a_default;
            return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
        }

        private static int Int(JsonElement e, string a_name, int a_default = 0)
        {
            int i;
            return int.TryParse(Str(e, a_name, null), out i) ? i : a_default;
        }

        private static bool Bool(JsonElement e, string a_name, bool a_default)
        {
            bool b;
            return bool.TryParse(Str(e, a_name, null), out b) ? b : a_default;
        }

        private static ATGuid Guid(JsonElement e, string a_name)
        {
            ATGuid g;
            return ATGuid.TryParse(Str(e, a_name, null), out g) ? g : ATGuid.Empty;
        }

        private static T Enum<T>(JsonElement e, string a_name) where T : struct
        {
            T t;
            return System.Enum.TryParse(Str(e, a_name, "0"), true, out t) ? t : default(T);
        }

        private static void Common(ATTConfigObjectSerial o, JsonElement e)
        {
            o.Guid = Guid(e, "guid");
            o.Name = Str(e, "name");
            o.Enabled = Bool(e, "enabled", true);
            JsonElement v;
            if (e.TryGetProperty("varConfig", out v) && v.ValueKind == JsonValueKind.Object)
                foreach (var p in v.EnumerateObject()) o.VarConfig[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
        }

        public static ATTPBXObjectSerial Pbx(JsonElement e)
        {
            var o = new ATTPBXObjectSerial();
            Common(o, e);
            o.PBXType = Enum<ATTPBXType>(e, "type");
            o.HostIPAddress = Str(e, "host", "127.0.0.1");
            o.Port = Int(e, "port");
            o.DialParamGuid = Guid(e, "dialParam");
            o.LogMode = Int(e, "logMode");
            o.LogPath = Str(e, "logPath");
            JsonElement v;
            if (e.TryGetProperty("lineVarConfigs", out v))
                foreach (var x in v.EnumerateArray()) { var c = new ATTVarConfigObjectSerial(); Common(c, x); o.PBXLineVarConfig.Add(c); }
            if (e.TryGetProperty("lineCreateInfos", out v))
                foreach (var x in v.EnumerateArray())
                    o.PBXLineCreateInfo.Add(new ATTPBXLineCreateInfo(Str(x, "first"), Str(x, "last")) { DialParamGuid = Guid(x, "dialParam"), PBXLineVarConfigGuid = Guid(x, "lineVarConfig") });
            return o;
        }

        public static ATTPBXLineObjectSerial PbxLine(JsonElement e)
        {
            var o = new ATTPBXLineObjectSerial();
            Common(o, e);
            o.PBXGuid = Guid(e, "pbx");
            o.LineAddress = Str(e, "address");
            o.DialParamGuid = Guid(e, "dialParam");
            o.PBXLineVarConfigGuid = Guid(e, "lineVarConfig");
            o.Computer = Str(e, "computer");
            return o;
        }

        public static ATTVirtualLineObjectSerial VirtualLine(JsonElement e)
        {
            var o = new ATTVirtualLineObjectSerial();
            Common(o, e);
            o.VirtualLineType = Enum<enumVirtualLineType>(e, "type");
            o.VirtualLineFlags = Enum<ATTVirtualLineFlags>(e, "flags");
            o.OwnerOpenMode = Enum<ATTVirtualLineOwnerOpenMode>(e, "ownerOpenMode");
            o.ParentGuid = Guid(e, "parent");
            o.PrimaryLine = Guid(e, "primaryLine");
            o.PrimaryLineActive = o.PrimaryLine;
            o.PublicLine = Bool(e, "public", false);
            o.ChildIndex = Int(e, "childIndex");
            o.IsSystem = Bool(e, "system", false);
            return o;
        }

        public static ATTDialParamObjectSerial DialParam(JsonElement e)
        {
            var o = new ATTDialParamObjectSerial();
            Common(o, e);
            o.CountryCode = Str(e, "countryCode");
            o.AreaCode = Str(e, "areaCode");
            o.HomeNumber = Str(e, "homeNumber");
            o.InternalCnoLength = Int(e, "internalLength");
            o.TrkAccessCode = Str(e, "trkAccessCode");
            o.LineAddressTrk = Str(e, "lineAddressTrk");
            o.Changed = false;
            return o;
        }

        // the JSON form of an object, as read above
        public static Dictionary<string, object> ToJson(ATTConfigObjectSerial o)
        {
            var d = new Dictionary<string, object> { ["guid"] = o.Guid.ToString(), ["name"] = o.Name, ["enabled"] = o.Enabled };
            var vc = o.VarConfig.Keys.Cast<string>().ToDictionary(k => k, k => o.VarConfig[k]);
            if (vc.Count > 0) d["varConfig"] = vc;
            var p = o as ATTPBXObjectSerial;
            if (p != null)
            {
                d["type"] = p.PBXType.ToString(); d["host"] = p.HostIPAddress; d["port"] = p.Port; d["dialParam"] = p.DialParamGuid.ToString();
                d["logMode"] = p.LogMode; d["logPath"] = p.LogPath;
                d["lineVarConfigs"] = p.PBXLineVarConfig.Cast<ATTConfigObjectSerial>().Select(ToJson).ToList();
                d["lineCreateInfos"] = p.PBXLineCreateInfo.Cast<ATTPBXLineCreateInfo>().Select(x => new Dictionary<string, object> { ["first"] = x.FirstNumber, ["last"] = x.LastNumber, ["dialParam"] = x.DialParamGuid.ToString(), ["lineVarConfig"] = x.PBXLineVarConfigGuid.ToString() }).ToList();
            }
            var l = o as ATTPBXLineObjectSerial;
            if (l != null)
            {
                d["pbx"] = l.PBXGuid.ToString(); d["address"] = l.LineAddress; d["dialParam"] = l.DialParamGuid.ToString();
                d["lineVarConfig"] = l.PBXLineVarConfigGuid.ToString(); d["computer"] = l.Computer;
            }
            var v = o as ATTVirtualLineObjectSerial;
            if (v != null)
            {
                d["type"] = v.VirtualLineType.ToString(); d["flags"] = (int)v.VirtualLineFlags; d["ownerOpenMode"] = v.OwnerOpenMode.ToString();
                d["parent"] = v.ParentGuid.ToString(); d["primaryLine"] = v.PrimaryLine.ToString(); d["public"] = v.PublicLine;
                d["childIndex"] = v.ChildIndex; d["system"] = v.IsSystem;
            }
            var dp = o as ATTDialParamObjectSerial;
            if (dp != null)
            {
                d["countryCode"] = dp.CountryCode; d["areaCode"] = dp.AreaCode; d["homeNumber"] = dp.HomeNumber;
                d["internalLength"] = dp.InternalCnoLength; d["trkAccessCode"] = dp.TrkAccessCode; d["lineAddressTrk"] = dp.LineAddressTrk;
            }
            return d;
        }
    }
}
