/*
 * Collects static helpers that the telephony server and configuration code use for identity
 * lookups, call-key encoding and trace text. Identity helpers switch the current authentication
 * context, either by impersonation or by pushing the system token, and undo it in a finally block
 * or return an ImpersonateState for the caller to pass to RevertUser. Call keys and async data are
 * built by putting a separator character that the caller's text does not contain in front of it
 * and appending GUIDs; the Parse methods read that first character back to split the string. Most
 * trace helpers catch and discard exceptions and return empty or partial text. A few static fields
 * lazily cache external services or throttle a configuration read.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;

using CALBEREL.Atlas;
using CALBEREL.Atlas.User;
using CALBEREL.Atlas.Resource;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Loader.Management;

#endregion

namespace CALBEREL.Atlas.Telephony
{
    /// <summary> Proxy service class for config and server modules.</summary>
    /// 
    internal static class Services
    {
    #region Const

        /// <summary>
        /// Marker text used as async data. The two option strings below embed it as a key=value
        /// pair, with pairs separated by CR LF.
        /// </summary>
        public const string InternalAsyncData = "###internal###";
        public const string OptionsInternalAsyncData = "AsyncData=" + InternalAsyncData;
        public const string OptionsInternalAsyncDataWithTryFindCall = "AsyncData=" + InternalAsyncData + "\r\nTryFindCall=true";

    #endregion

    #region Resource token

        /// <summary> Create new formatstring by formatstring resource.
        /// </summary>
        /// <param name="a_format">Formatstring resource.</param>
        /// <returns> Resource object.</returns>
        /// 
        internal static ATResourceString CreateFormatString(string a_format)
        {
            return ATResourceString.CreateFormatString(a_format);
        }


        /// <summary> Create new formatstring by format string resource and arguments.
        /// </summary>
        /// <param name="a_format">Formatstring resource.</param>
        /// <param name="args">Arguments.</param>
        /// <returns>Resource string.</returns>
        /// 
        internal static ATResourceString CreateFormatString(string a_format, params object[] args)
        {
            return ATResourceString.CreateFormatString(a_format, args);
        }

        /// <summary> Text with its braces doubled, to stand as literal text in a format string (a name in a log context).
        /// </summary>
        internal static string EscapeFormat(string a_text)
        {
            // A null input returns null. Example: "a{b}" becomes "a{{b}}", so a later
            // string.Format prints the braces literally instead of reading them as placeholders.
            return a_text?.Replace("{", "{{").Replace("}", "}}");
        }

    #endregion

        #region ATModuleState

        /// <summary>
        /// Maps each loader module state to the member of the same name. Any value not listed in
        /// the switch falls through to StateRestarting.
        /// </summary>
        internal static LDMModuleInfo.ModuleState ConvertModuleState(ATModuleState a_state)
        {
            switch (a_state)
            {
                case ATModuleState.StateUnknown:        return LDMModuleInfo.ModuleState.StateUnknown;
                case ATModuleState.StateStopped:        return LDMModuleInfo.ModuleState.StateStopped;
                case ATModuleState.StateStarting:       return LDMModuleInfo.ModuleState.StateStarting;
                case ATModuleState.StateRunning:        return LDMModuleInfo.ModuleState.StateRunning;
                case ATModuleState.StateDisabling:      return LDMModuleInfo.ModuleState.StateDisabling;
                case ATModuleState.StateStopping:       return LDMModuleInfo.ModuleState.StateStopping;
                case ATModuleState.StateRestarting:     return LDMModuleInfo.ModuleState.StateRestarting;
            }
            return LDMModuleInfo.ModuleState.StateRestarting;
        }

        #endregion

    #region Client identity

        /// <summary>
        /// A null identity needs no impersonation, so NoRevert is returned and a later RevertUser
        /// call does nothing.
        /// </summary>
        internal static ImpersonateState ImpersonateUser(ATClientIdentity a_ClientIdentity)
        {
            if (a_ClientIdentity == null)
            {
                return ImpersonateState.NoRevert;
            }

            return ImpersonateUser(a_ClientIdentity.UserGuid);
        }

        /// <summary>
        /// Returns Revert only when an impersonation actually took place, and the caller must hand
        /// that value to RevertUser. An empty GUID, or a GUID that is already the current client,
        /// returns NoRevert because nothing has to be switched.
        /// </summary>
        internal static ImpersonateState ImpersonateUser(ATGuid a_guidUser)
        {
            if (a_guidUser.IsEmptyGuid)
                return ImpersonateState.NoRevert;

            if (ATAuthenticationServices.ClientIdentity.UserGuid == a_guidUser)
                return ImpersonateState.NoRevert;

            try
            {
                // If impersonating the requested user throws, the catch impersonates the anonymous
                // user instead, so the caller still gets Revert and must undo that impersonation.
                if (ATAuthenticationServices.ImpersonateUser(a_guidUser, true))
                    return ImpersonateState.Revert;
            }
            catch
            {
                // force your identity to anonymous
                if (ATAuthenticationServices.ImpersonateUser(ATServices.UserXSAnonymGuid))
                    return ImpersonateState.Revert;
            }

            return ImpersonateState.NoRevert;
        }


        /// <summary>
        /// Pairs with ImpersonateUser: only the Revert state pops an impersonation, so calling this
        /// with NoRevert is harmless.
        /// </summary>
        internal static void RevertUser(ImpersonateState a_revert)
        {
            if (a_revert == ImpersonateState.Revert)
            {
                ATAuthenticationServices.RevertUser();
            }
        }


        /// <summary>
        /// Resolves the account name to a user GUID and then reads that user's identity through
        /// GetClientIdentity. Any failure along the way yields null.
        /// </summary>
        internal static ATClientIdentity GetClientIdentityAtlas(string a_account)
        {
            try
            {
                ATGuid guid = ConfigServices.NetAuthentication.GetUserID(a_account, ATUserIncludeFlag.Id);
                return GetClientIdentity(guid);
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Reads the identity by briefly impersonating the user and reverts in finally, but only
        /// when the impersonation call returned true.
        /// </summary>
        internal static ATClientIdentity GetClientIdentity(ATGuid a_guid)
        {
            bool revert = false;

            try
            {
                revert = ATAuthenticationServices.ImpersonateUser(a_guid, true);
                return ATAuthenticationServices.ClientIdentity;
            }
            catch
            {
                // If impersonation throws, the system and anonymous GUIDs still get a bare
                // identity built here with no further data. Every other GUID returns null.
                if (a_guid == ATServices.UserXSSystemGuid)
                    return new ATClientIdentity(ATServices.UserXSSystemGuid, null, null);

                if (a_guid == ATServices.UserXSAnonymGuid)
                    return new ATClientIdentity(ATServices.UserXSAnonymGuid, null, null);
            }
            finally
            {
                if (revert) ATAuthenticationServices.RevertUser();
            }

            return null;
        }

        internal static ATClientIdentity GetClientIdentityAnonymous()
        {
            return GetClientIdentity(ATServices.UserXSAnonymGuid);
        }

        /// <summary>
        /// Works like GetClientIdentity but impersonates by Windows SID. Any exception yields null,
        /// and the finally block reverts only a successful impersonation.
        /// </summary>
        internal static ATClientIdentity GetClientIdentityWindows(string a_sid)
        {
            bool revert = false;

            try
            {
                revert = ATAuthenticationServices.ImpersonateUser(a_sid, true);
                return ATAuthenticationServices.ClientIdentity;
            }
            catch
            {
            }
            finally
            {
                if (revert) ATAuthenticationServices.RevertUser();
            }

            return null;
        }


        /// <summary>
        /// Lookup errors are swallowed. A null GUID, a failed lookup or a blank name all fall back
        /// to a_default.ToString(), or to null when no default is given.
        /// </summary>
        internal static string GetUserDisplayName(ATGuid? a_guid, object a_default = null)
        {
            try
            {
                if (a_guid != null)
                {
                    string userDisplayName = ConfigServices.UserManager.UserGetDisplayName(a_guid.Value, ATUserIncludeFlag.Aggregate, true);
                    if (!string.IsNullOrWhiteSpace(userDisplayName))
                    {
                        return userDisplayName;
                    }
                }
            }
            catch
            {
            }

            if (a_default != null)
            {
                return a_default.ToString(); // properly: IConvertable
            }

            return null;
        }

        /// <summary>
        /// A user-kind URI converts directly to a GUID. An account-kind URI is resolved through the
        /// user manager. Any other URI, or a lookup error, leaves the GUID null, so the default
        /// from the GUID overload applies.
        /// </summary>
        internal static string GetUserDisplayName(ATUri a_uri, object a_default = null)
        {
            ATGuid? guid = null;

            try
            {
                if (a_uri != null)
                {
                    if (ATUri.IsUriValidAndNotEmpty(a_uri, ATUri.UriKind.User, true))
                    {
                        guid = a_uri.ToUserGuid();
                    }
                    else if (ATUri.IsUriValidAndNotEmpty(a_uri, ATUri.UriKind.Account, true))
                    {
                        guid = ConfigServices.UserManager.UserGetGuid(a_uri.Value, ATUserIncludeFlag.Aggregate, true);
                    }
                }
            }
            catch
            {
            }

            return GetUserDisplayName(guid, a_default);
        }

        /// <summary>
        /// Pushes the system token so the lookup runs with system rights. The finally block pops it
        /// on every path, which keeps the token stack balanced. Failures return the empty GUID.
        /// </summary>
        internal static ATGuid GetUserGuid(string a_account)
        {
            ATAuthenticationServices.PushSystemToken();

            try
            {
                return ConfigServices.NetAuthentication.GetUserID(a_account, ATUserIncludeFlag.Id);
            }
            catch
            {
            }
            finally
            {
                ATAuthenticationServices.PopAuthenticationToken();
            }

            return ATGuid.EmptyGuid();
        }

        /// <summary>
        /// Resolves the account to a GUID first and fetches the user record only when that GUID is
        /// not empty. Any other outcome, including an exception, returns null.
        /// </summary>
        internal static ATUserSerial GetUser(string a_account)
        {
            ATAuthenticationServices.PushSystemToken();

            try
            {
                ATGuid guidUser = ConfigServices.NetAuthentication.GetUserID(a_account, ATUserIncludeFlag.Id);
                if (!guidUser.IsEmptyGuid)
                {
                    return ConfigServices.UserManager.UserGet(guidUser, ATUserIncludeFlag.Aggregate, false, ATUserIncludeFlag.None);
                }
            }
            catch
            {
            }
            finally
            {
                ATAuthenticationServices.PopAuthenticationToken();
            }

            return null;
        }

        internal static ATUserSerial GetUser(ATGuid a_guid)
        {
            ATAuthenticationServices.PushSystemToken();

            try
            {
                return ConfigServices.UserManager.UserGet(a_guid, ATUserIncludeFlag.Aggregate, false, ATUserIncludeFlag.None);
            }
            catch
            {
            }
            finally
            {
                ATAuthenticationServices.PopAuthenticationToken();
            }

            return null;
        }

        /// <summary>
        /// A null hash returns null before the system token is pushed, so no pop is needed on that
        /// path.
        /// </summary>
        internal static ATUserSerial GetUser(string a_account, byte[] a_pwdMD5)
        {
            if (a_pwdMD5 == null) return null;
            ATAuthenticationServices.PushSystemToken();
            
            try
            {
                ATGuid guidUser = ConfigServices.NetAuthentication.GetUserID(a_account, ATUserIncludeFlag.Id);
                if (guidUser.IsEmptyGuid)
                {
                    return null;
                }

                // Compares the given hash with up to three stored hashes, indexes 0 to 2. A null
                // hash at any index ends the search with null. The first match returns the user
                // record.
                for (int t = 0; t < 3; t++)
                {
                    byte[] pwdHash = ConfigServices.UserManager.UserGetPasswordHash(guidUser, t);
                    if (pwdHash == null)
                    {
                        return null;
                    }

                    if (HashEquals(pwdHash, a_pwdMD5))
                    {
                        return ConfigServices.UserManager.UserGet(guidUser, ATUserIncludeFlag.Aggregate, false, ATUserIncludeFlag.None);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                ATAuthenticationServices.PopAuthenticationToken();
            }

            return null;
        }

        /// <summary>
        /// Arrays of different length never match. Otherwise the XOR of every byte pair is ORed
        /// into diff, so every byte is examined wherever the first difference lies, and diff stays
        /// 0 only if all bytes are equal.
        /// </summary>
        private static bool HashEquals(byte[] a_left, byte[] a_right)
        {
            if (a_left.Length != a_right.Length)
                return false;

            int diff = 0;
            for (int i = 0; i < a_left.Length; i++)
            {
                diff |= a_left[i] ^ a_right[i];
            }
            return diff == 0;
        }
    #endregion

    #region Tags

        private static System.Security.Cryptography.MD5 m_md5Hasher = System.Security.Cryptography.MD5.Create();
        /// <summary>
        /// Candidate separators, tried in this order. The first character of a built key is read
        /// back against this list by ParseTagSeperator, so changing or reordering it changes how
        /// existing keys are read.
        /// </summary>
        private static readonly char[] m_seperators = { '|', '$', '§', ',', ';', ':', '>', '<' };               // Don't add to this list! Existing keys have to be compatible!

        /// <summary>
        /// Prepends to a_tag the first separator it does not contain and returns that separator.
        /// Example: "a|b" contains '|' but not '$', so it becomes "$a|b" and '$' is returned. A
        /// null tag becomes "|", and a tag containing every separator also gets a '|' prefix.
        /// </summary>
        private static char CreateTagSeperator(ref string a_tag)
        {
            if (a_tag == null)
                a_tag = string.Empty;
            else
            {
                foreach (char c in m_seperators)
                {
                    if (a_tag.IndexOf(c) >= 0)
                        continue;

                    a_tag = a_tag.Insert(0, c.ToString());
                    return c;
                }
            }
            a_tag = a_tag.Insert(0, "|");
            return '|';
        }

        /// <summary>
        /// Strips and returns the leading character when it is one of the known separators.
        /// Otherwise the text is left unchanged and '|' is assumed.
        /// </summary>
        private static char ParseTagSeperator(ref string a_tag)
        {
            if (a_tag != null && a_tag.Length > 0)
            {
                char c = a_tag[0];
                if (System.Linq.Enumerable.Contains(m_seperators, c))
                {
                    a_tag = a_tag.Remove(0, 1);
                    return c;
                }
            }
            return '|';
        }

        /// <summary>
        /// Empty or null async data returns an empty string with no GUIDs appended. Otherwise the
        /// result is separator, data, then line, virtual line and client GUIDs, each after the
        /// separator, in the order ParseAsyncData expects.
        /// </summary>
        internal static string BuildAsyncData(string a_AsyncData, ATGuid a_guidLine, VirtualLineConnection a_connection)
        {
            if (string.IsNullOrEmpty(a_AsyncData))
                return string.Empty;

            string sep = CreateTagSeperator(ref a_AsyncData).ToString();

            a_AsyncData += sep + a_guidLine.ToString();
            a_AsyncData += sep + a_connection.VirtualLine.GuidStr;
            a_AsyncData += sep + a_connection.Client.GuidStr;
            return a_AsyncData;
        }

        /// <summary>
        /// Null input clears every out value and returns false. Missing or unparsable parts become
        /// ATGuid.Empty, and the method returns true only when all four parts (data plus three
        /// GUIDs) are present.
        /// </summary>
        internal static bool ParseAsyncData(string a_AsyncDataAtlas, out string a_sAsyncData, out ATGuid a_guidLine, out ATGuid a_guidVirtualLine, out ATGuid a_guidClient)
        {
            if (a_AsyncDataAtlas == null)
            {
                a_sAsyncData = string.Empty;
                a_guidLine = ATGuid.Empty;
                a_guidVirtualLine = ATGuid.Empty;
                a_guidClient = ATGuid.Empty;

                return false;
            }

            char sep = ParseTagSeperator(ref a_AsyncDataAtlas);

            string[] arrParts = a_AsyncDataAtlas.Split(sep);

            if (arrParts.Length > 0)
                a_sAsyncData = arrParts[0];
            else
                a_sAsyncData = string.Empty;

            if (arrParts.Length < 2 || !ATGuid.TryParse(arrParts[1], out a_guidLine))
                a_guidLine = ATGuid.Empty;

            if (arrParts.Length < 3 || !ATGuid.TryParse(arrParts[2], out a_guidVirtualLine))
                a_guidVirtualLine = ATGuid.Empty;

            if (arrParts.Length < 4 || !ATGuid.TryParse(arrParts[3], out a_guidClient))
                a_guidClient = ATGuid.Empty;

            return arrParts.Length > 3;

        }

        /// <summary>
        /// Layout is separator, key, then call, line, virtual line and connection GUIDs. The line's
        /// virtual line and its connection must be non-null, because they are dereferenced here.
        /// </summary>
        internal static string BuildCallKey(string a_key, IATTLine a_line, ATGuid a_guidCall)
        {
            string sep = CreateTagSeperator(ref a_key).ToString();

            a_key += sep + a_guidCall.ToString();
            a_key += sep + a_line.Guid.ToString();
            a_key += sep + a_line.VirtualLine.Guid.ToString();
            a_key += sep + a_line.VirtualLine.Connection.Guid.ToString();

            return a_key;
        }

        /// <summary>
        /// Same layout as BuildCallKey, but with the empty GUID in the connection slot, so
        /// ParseCallKey returns ATGuid.Empty for the connection.
        /// </summary>
        internal static string BuildTempCallKey(string a_key, ATGuid a_guidVirtualLine, ATGuid a_guidLine, ATGuid a_guidCall)
        {
            string sep = CreateTagSeperator(ref a_key).ToString();

            a_key += sep + a_guidCall.ToString();
            a_key += sep + a_guidLine.ToString();
            a_key += sep + a_guidVirtualLine.ToString();
            a_key += sep + ATGuid.Empty.ToString();

            return a_key;
        }

        /// <summary>
        /// Null input clears every out value and returns false. Each GUID part that is missing or
        /// fails to parse becomes ATGuid.Empty, and true is returned only when all five parts
        /// exist, even if some of them were unparsable.
        /// </summary>
        internal static bool ParseCallKey(string a_callKey, out string a_key, out ATGuid a_guidCall, out ATGuid a_guidLine, out ATGuid a_guidVirtualLine, out ATGuid a_guidConnection)
        {
            if (a_callKey == null)
            {
                a_key = string.Empty;
                a_guidCall = ATGuid.Empty;
                a_guidLine = ATGuid.Empty;
                a_guidVirtualLine = ATGuid.Empty;
                a_guidConnection = ATGuid.Empty;

                return false;
            }

            char sep = ParseTagSeperator(ref a_callKey);

            string[] arrParts = a_callKey.Split(sep);

            if (arrParts.Length > 0)
                a_key = arrParts[0];
            else
                a_key = string.Empty;

            if (arrParts.Length < 2 || !ATGuid.TryParse(arrParts[1], out a_guidCall))
                a_guidCall = ATGuid.Empty;

            if (arrParts.Length < 3 || !ATGuid.TryParse(arrParts[2], out a_guidLine))
                a_guidLine = ATGuid.Empty;

            if (arrParts.Length < 4 || !ATGuid.TryParse(arrParts[3], out a_guidVirtualLine))
                a_guidVirtualLine = ATGuid.Empty;

            if (arrParts.Length < 5 || !ATGuid.TryParse(arrParts[4], out a_guidConnection))
                a_guidConnection = ATGuid.Empty;

            return arrParts.Length > 4;
        }

        /// <summary>
        /// Swaps only the leading key and keeps the GUID parts, joining them with a separator
        /// chosen for the new key. Example: "|k|g1|g2" with new key "n" gives "|n|g1|g2". A key
        /// with no GUID parts returns just the prefixed new key. A null call key returns null.
        /// </summary>
        internal static string EditCallKey(string a_callKey, string a_newKey)
        {
            if (a_callKey == null)
                return null;

            char sep = ParseTagSeperator(ref a_callKey);
            string[] arrParts = a_callKey.Split(sep);

            string sepNew = CreateTagSeperator(ref a_newKey).ToString();

            if (arrParts.Length > 1)
            {
                a_newKey += sepNew;
                a_newKey += string.Join(sepNew, arrParts, 1, arrParts.Length - 1);
            }
            return a_newKey;
        }
    #endregion


        /// <summary>
        /// Created on first use by EnumToText and reused afterwards.
        /// </summary>
        private static PhoneSnapShot m_enumSnapShot = null;

        /// <summary>
        /// Looks up the display text for the reason code in the "TEXTenumServiceChangeReason" table
        /// of the snapshot object. Any error returns an empty string.
        /// </summary>
        internal static string EnumToText(enumServiceChangeReason a_reason)
        {
            string sEnum = "";
            try
            {
                m_enumSnapShot = m_enumSnapShot ?? new PhoneSnapShotClass();
                sEnum = m_enumSnapShot.get_EnumString((int)a_reason, "TEXTenumServiceChangeReason");
            }
            catch 
            {
            }

            return sEnum;
        }


        /// <summary>
        /// With a_onlyInternalVarConfig set, only the PBX's internal config keys that are present
        /// in VarConfig are listed. Otherwise fixed fields and every VarConfig entry are listed.
        /// Both paths end with the dialling parameter name.
        /// </summary>
        internal static string TraceProperties(CALBEREL.Atlas.Telephony.Config.ATTPBXObjectSerial a_caps, bool a_onlyInternalVarConfig, string a_newline)
        {
            if (a_caps == null) return "";

            var sb = new System.Text.StringBuilder();

            if (a_onlyInternalVarConfig)
            {
                var internalConfigKeys = CALBEREL.Atlas.Telephony.Config.TelephonyConfigManager.Instance.PBXManager.GetInternalPBXVarConfigKeys(a_caps.Guid);
                foreach (var item in internalConfigKeys)
                {
                    if (a_caps.VarConfig.ContainsKey(item))
                    {
                        string sVal = a_caps.VarConfig[item];
                        sb.Append(string.Format("{0} = {1}", item, TraceNumericValue(sVal)));
                        sb.Append(a_newline);
                    }
                }
            }
            else
            {
                sb.AppendFormat("Name = {0}", a_caps.Name);
                sb.Append(a_newline);
                sb.AppendFormat("HostIPAddress = {0}", a_caps.HostIPAddress);
                sb.Append(a_newline);
                sb.AppendFormat("Port = {0}", a_caps.Port);
                sb.Append(a_newline);
                sb.AppendFormat("Enabled = {0}", a_caps.Enabled);
                sb.Append(a_newline);
                sb.AppendFormat("ModifyTimeStamp = {0}", FormatTime(a_caps.ModifyTimeStamp));
                sb.Append(a_newline);

                var enumtor = a_caps.VarConfig.GetMapEnumerator();
                while (enumtor.MoveNext())
                {
                    sb.Append(string.Format("{0} = {1}", enumtor.Key, TraceNumericValue(enumtor.Value as string)));
                    sb.Append(a_newline);
                }
            }

            sb.AppendFormat("Dialling parameters = {0}", CALBEREL.Atlas.Telephony.Config.TelephonyConfigManager.Instance.DialParamManager.ACSys_GetName(a_caps.DialParamGuid));
            sb.Append(a_newline);

            return sb.ToString();
        }

        internal static string TraceProperties(CALBEREL.Atlas.Telephony.Config.ATTVarConfigObjectSerial a_config, string a_newline)
        {
            if (a_config == null) return "";

            var sb = new System.Text.StringBuilder();

            sb.AppendFormat("Name = {0}", a_config.Name);
            sb.Append(a_newline);
            sb.AppendFormat("Description = {0}", a_config.Description);
            sb.Append(a_newline);
            sb.AppendFormat("ModifyTimeStamp = {0}", FormatTime(a_config.ModifyTimeStamp));
            sb.Append(a_newline);

            var enumtor = a_config.VarConfig.GetMapEnumerator();
            while (enumtor.MoveNext())
            {
                sb.Append(string.Format("{0} = {1}", enumtor.Key, TraceNumericValue(enumtor.Value as string)));
                sb.Append(a_newline);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds a hex form to decimal integers and leaves other values unchanged. Example: "255"
        /// gives "255 / 0xff". Values in Int32 range are formatted as int, so "-1" gives "-1 /
        /// 0xffffffff". Larger values use the 64-bit hex form. Text already starting with "0x" is
        /// returned as it is.
        /// </summary>
        private static string TraceNumericValue(string a_value)
        {
            if (string.IsNullOrEmpty(a_value))
                return "";

            if (a_value.TrimStart().ToLowerInvariant().StartsWith("0x"))
                return a_value;

            try
            {
                long val;
                if (long.TryParse(a_value, out val))
                {
                    if (val < Int32.MinValue || val > Int32.MaxValue)
                    {
                        return Convert.ToString(val) + " / 0x"+Convert.ToString(val, 16);
                    }

                    return Convert.ToString((int)val) + " / 0x" + Convert.ToString((int)val, 16);
                }
            }
            catch 
            {
            }

            return a_value;
        }

        /// <summary>
        /// Values set on the line itself take precedence over the PBX line parameter record
        /// (capsExt). In full mode, record entries are listed only for keys the line does not set
        /// itself.
        /// </summary>
        internal static string TraceProperties(CALBEREL.Atlas.Telephony.Config.ATTPBXLineObjectSerial a_caps, CALBEREL.Atlas.Telephony.Config.ATTPBXObjectSerial a_capsPBX, bool a_onlyInternalVarConfig, string a_newline)
        {
            if (a_caps == null) return "";

            CALBEREL.Atlas.Telephony.Config.ATTVarConfigObjectSerial capsExt = null;

            if (a_capsPBX != null)
            {
                capsExt = a_capsPBX.FindPBXLineVarConfig(a_caps.PBXLineVarConfigGuid);
            }

            var sb = new System.Text.StringBuilder();

            if (a_onlyInternalVarConfig)
            {
                var internalConfigKeys = CALBEREL.Atlas.Telephony.Config.TelephonyConfigManager.Instance.PBXManager.GetInternalPBXLineVarConfigKeys(a_caps.PBXGuid);
                foreach (var item in internalConfigKeys)
                {
                    if (a_caps.VarConfig.ContainsKey(item))
                    {
                        string sVal = a_caps.VarConfig[item];
                        sb.Append(string.Format("{0} = {1}", item, TraceNumericValue(sVal)));
                        sb.Append(a_newline);
                    }
                    else if (capsExt != null && capsExt.VarConfig.ContainsKey(item))
                    {
                        string val = capsExt.VarConfig[item];
                        sb.Append(string.Format("{0} = {1}", item, TraceNumericValue(val)));
                        sb.Append(a_newline);
                    }
                }
            }
            else
            {
                sb.AppendFormat("Name = {0}", a_caps.Name);
                sb.Append(a_newline);
                sb.AppendFormat("LineAddress = {0}", a_caps.LineAddress);
                sb.Append(a_newline);
                sb.AppendFormat("Computer = {0}", a_caps.Computer);
                sb.Append(a_newline);
                sb.AppendFormat("Enabled = {0}", a_caps.Enabled);
                sb.Append(a_newline);
                sb.AppendFormat("ModifyTimeStamp = {0}", FormatTime(a_caps.ModifyTimeStamp));
                sb.Append(a_newline);

                var enumtor = a_caps.VarConfig.GetMapEnumerator();
                while (enumtor.MoveNext())
                {
                    sb.Append(string.Format("{0} = {1}", enumtor.Key, TraceNumericValue(enumtor.Value as string)));
                    sb.Append(a_newline);
                }

                if (capsExt != null)
                {
                    enumtor = capsExt.VarConfig.GetMapEnumerator();
                    while (enumtor.MoveNext())
                    {
                        if (a_caps.VarConfig.ContainsKey( enumtor.Key as string) == false)
                        {
                            sb.Append(string.Format("{0} = {1}", enumtor.Key, TraceNumericValue(enumtor.Value as string)));
                            sb.Append(a_newline);
                        }
                    }
                }
            }

            // An empty dial-parameter GUID on the line means the PBX setting applies. Its name is
            // looked up only when the PBX object is supplied.
            if (a_caps.DialParamGuid.IsEmptyGuid)
            {
                if (a_capsPBX == null)
                {
                    sb.Append("Dialling parameters = <from PBX>");
                }
                else
                {
                    sb.AppendFormat("Dialling parameters (from PBX) = {0}", CALBEREL.Atlas.Telephony.Config.TelephonyConfigManager.Instance.DialParamManager.ACSys_GetName(a_capsPBX.DialParamGuid));
                }
            }
            else
            {
                sb.AppendFormat("Dialling parameters = {0}", CALBEREL.Atlas.Telephony.Config.TelephonyConfigManager.Instance.DialParamManager.ACSys_GetName(a_caps.DialParamGuid));
            }

            sb.Append(a_newline);

            if (capsExt != null)
            {
                sb.AppendFormat("Parameter record from PBX = {0}", capsExt.Name);
                sb.Append(a_newline);
            }

            return sb.ToString();
        }


        /// <summary>
        /// An out-of-range index or an exception returns an empty string. Otherwise the chosen line
        /// is traced through the IProperties overload.
        /// </summary>
        internal static string TraceProperties(ILines a_lines, int a_lineID, string a_newline, ATStringCollection a_filterProperties, ATStringDictionary a_verifyValues)
        {
            if (a_lines == null)
            {
                return "";
            }

            try
            {
                if (a_lineID < 0 || a_lines.Count <= a_lineID)
                {
                    return "";
                }

                return TraceProperties(a_lines[a_lineID], a_newline, a_filterProperties, a_verifyValues);
            }
            catch
            {
            }
 
            return "";
        }

        /// <summary>
        /// Properties named in a_filterProperties and those flagged cscAlways are skipped. The flag
        /// letters R, C and reg follow the name. With a_verifyValues, a listed property is reported
        /// as valid or invalid instead of by value. The default value follows in parentheses.
        /// </summary>
        internal static string TraceProperties(IProperties a_props, string a_newline, ATStringCollection a_filterProperties, ATStringDictionary a_verifyValues)
        {
            if (a_props == null)
                return "";

            var propList = new List<string>();

            try
            {
                foreach (IProperty prop in a_props)
                {
                    // Each property has its own try, so one property that throws is dropped
                    // without losing the rest of the list.
                    try
                    {
                        if (a_filterProperties != null && a_filterProperties.Contains(prop.Name))
                            continue;

                        if (((TelServiceValueFlags)prop.Flags & TelServiceValueFlags.cscAlways) != 0)
                            continue;

                        System.Text.StringBuilder sb = new System.Text.StringBuilder();

                        string sFlags = "";

                        if (((TelServiceValueFlags)prop.Flags & TelServiceValueFlags.cscSetOnly) != 0) sFlags += "R";
                        if (((TelServiceValueFlags)prop.Flags & TelServiceValueFlags.cscCondition) != 0) sFlags += "C";
                        if (((TelServiceValueFlags)prop.Flags & TelServiceValueFlags.IsRegistered) != 0) sFlags += "reg";

                        string sDefault = prop.DefaultValue.ToString();

                        sb.Append(prop.Name);
                        if (sFlags.Length > 0)
                            sb.AppendFormat(" ({0})", sFlags);

                        if (a_verifyValues != null && a_verifyValues.ContainsKey(prop.Name))
                        {
                            if (prop.Value.ToString() == a_verifyValues[prop.Name])
                            {
                                sb.Append(" : valid");
                            }
                            else if (prop.Name == "CnoServiceStream" && prop.Value.ToString().IndexOf("CacheKey") == 0)
                            {
                                sb.Append(" : valid (cached)"); 
                            }
                            else
                            {
                                sb.Append(" : invalid!");
                            }
                    }
                        else
                        {
                            sb.AppendFormat(" = {0}", TracePropertyValue(prop.Name, prop.Value, IsNumericVarType(prop.VarType)));
                        }

                        if (sDefault.Length > 0)
                            sb.AppendFormat(" ({0})", TraceNumericValue(sDefault));

                        propList.Add(sb.ToString());

                    }
                    catch
                {
                }
            }
            }
            catch
            {
            }

            // Lines are sorted so the output order does not depend on enumeration order. The empty
            // entry added afterwards makes the joined text end with a newline, and a null
            // a_newline falls back to Environment.NewLine.
            propList.Sort();
            if (propList.Count > 0)
                propList.Add(string.Empty);

            return string.Join((a_newline == null) ? System.Environment.NewLine : a_newline, propList);
        }

        /// <summary>
        /// COM VARIANT type codes whose values are given the decimal/hex treatment when traced.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<int> m_numericVarTypes = new System.Collections.Generic.HashSet<int>
        {
              2,          // VT_I2 
              3,          // VT_I4 
              4,          // VT_R4 
              5,          // VT_R8 
             14,          // VT_DECIMAL
             17,          // VT_UI1 
             20,          // VT_I8  
        };

        private static bool IsNumericVarType(int a_vartype)
        {
            return m_numericVarTypes.Contains(a_vartype);
        }

        /// <summary>
        /// Null returns "&lt;NULL&gt;". Non-empty values of the listed password properties become
        /// "***". For ACSE_AuthenticationString, everything after "passwd=" is cut off when
        /// something follows it. A null a_tryNumeric counts as true, so only an explicit false
        /// skips the numeric formatting.
        /// </summary>
        internal static string TracePropertyValue(string a_name, object a_value, bool? a_tryNumeric = null)
        {
            string sVal = null;

            try
            {
                if (a_value == null)
                    return "<NULL>";

                sVal = a_value.ToString();

                switch (a_name)
                {
                case "ACSE_ExternalAuthenticationPwd":
                case "CAPPwd":
                case "AXLPwd":
                case "BSAuthenticationPwd":
                case "WebProxyUserPwd":
                case "AvayaPwd":
                case "HicomPwd":
                case "Pwd":
                case "TerminalPwd":
                    {
                        if (sVal.Length > 0)
                            return "***";
                        break;
                    }
                case "ACSE_AuthenticationString":
                    {
                        const string search = "passwd=";
                        int pos = sVal.IndexOf(search);
                        if (pos >= 0 && sVal.Length > pos + search.Length)
                            return sVal.Substring(0, pos + search.Length);

                        break;
                    }
                }
            }
            catch
            {
            }

            if (a_tryNumeric != false)
            {
                return TraceNumericValue(sVal);
            }

            return sVal;
        }

        /// <summary>
        /// None returns "&lt;unknown&gt;". Otherwise the names of the set flags are joined with ",
        /// ", so a value with only unlisted bits set gives an empty string.
        /// </summary>
        internal static string TraceFmcDeviceTypes(Fmc.ATTFmcDeviceTypes a_deviceTypes)
        {
            if (a_deviceTypes == Fmc.ATTFmcDeviceTypes.None)
                return "<unknown>";

            List<string> list = new List<string>();

            if ((a_deviceTypes & Fmc.ATTFmcDeviceTypes.Office) != 0) list.Add("Office");
            if ((a_deviceTypes & Fmc.ATTFmcDeviceTypes.Homeoffice) != 0) list.Add("Homeoffice");
            if ((a_deviceTypes & Fmc.ATTFmcDeviceTypes.Mobile) != 0) list.Add("Mobile");
            if ((a_deviceTypes & Fmc.ATTFmcDeviceTypes.Custom1) != 0) list.Add("Custom1");
            if ((a_deviceTypes & Fmc.ATTFmcDeviceTypes.Custom2) != 0) list.Add("Custom2");

            if ((a_deviceTypes & Fmc.ATTFmcDeviceTypes.SoftphoneDesktop) != 0) list.Add("SoftphoneDesktop");
            if ((a_deviceTypes & Fmc.ATTFmcDeviceTypes.SoftphoneMobile) != 0) list.Add("SoftphoneMobile");

            return string.Join(", ", list);

        }

        /// <summary>
        /// With no owners or several owners, the table holds only a headline with the count. With
        /// one owner, it gets one row per log entry whose start is later than a_lastEntry.
        /// a_lastEntry is moved forward, so the next call adds only newer entries.
        /// </summary>
        internal static Config.ATTAdminTableData TraceMXPState(CALBEREL.Atlas.Telephony.Config.ATTPBXLineObjectSerial a_caps, List<LineConnection> a_owners, ref DateTime a_lastEntry)
        {
            Config.ATTAdminTableData datasep = null;

            try
            {
                if (a_owners.Count != 1)
                {
                    datasep = new CALBEREL.Atlas.Telephony.Config.ATTAdminTableData();
                    datasep.HeadLine = string.Format("Owners: Count={0}", a_owners.Count);
                }
                else
                {
                    datasep = new CALBEREL.Atlas.Telephony.Config.ATTAdminTableData(new string[] {
                        "Start", "Time", "IMEI", "SIM", "CertGuid", "Model", "OSVer", "MXPVer", "CertVer", "Network", "Sent(B)", "Received(B)", "Info"
                    });
                    datasep.HeadLine = string.Format("Owner: {0}", GetUserDisplayName(a_owners[0].VirtualLine.Owner));

                    int rowId = -1;
                    var items = CALBEREL.Atlas.Telephony.Config.TelephonyConfigManager.Instance.MXPSettingsManager.QueryLogDataByOwner(a_owners[0].VirtualLine.Owner, a_caps.Guid);

                    // Entries are sorted by start time, which keeps a_lastEntry rising and rows in
                    // time order.
                    foreach (var log in items.OrderBy(x => x.ATStart))
                    {
                        if (log.ATStart <= a_lastEntry)
                            continue;

                        a_lastEntry = log.ATStart;

                        int colId = 0;
                        rowId += 1;

                        datasep.AddRowItem(colId++, rowId, FormatTime(log.ATStart));
                        datasep.AddRowItem(colId++, rowId, FormatTimeSpan(log.ATSessionTime));

                        datasep.AddRowItem(colId++, rowId, log.IMEI);
                        // When the SIM is invalid, its column is still counted, so the later
                        // values stay under their headers.
                        if (log.IsValidSIM)
                            datasep.AddRowItem(colId++, rowId, log.SIM);
                        else colId++;

                        datasep.AddRowItem(colId++, rowId, log.ATCertGuid);
                        datasep.AddRowItem(colId++, rowId, log.ModelType);
                        datasep.AddRowItem(colId++, rowId, log.OSVer);
                        datasep.AddRowItem(colId++, rowId, log.MXPVer);
                        datasep.AddRowItem(colId++, rowId, log.CertCryptoVer);
                        datasep.AddRowItem(colId++, rowId, log.Network);
                        datasep.AddRowItem(colId++, rowId, log.Sent);
                        datasep.AddRowItem(colId++, rowId, log.Received);

                        // Info, the last column, is filled only when the end reason is valid.
                        if (log.IsValidEndReason)
                            datasep.AddRowItem(colId++, rowId, log.EndReason);
                    }
                }
            }
            catch 
            { 
            }

            return datasep;
        }

        /// <summary>
        /// Works from TimeSpan.ToString, "[d.]hh:mm:ss[.fffffff]". Zero gives "0:00 (m:s) " and
        /// negative spans give "". Example: 1 day 2:03:04 gives "1.02:03:04", and because a '.'
        /// follows the first part, j starts at "d" and the result is "1:02:03:04 (d:h:m:s)".
        /// </summary>
        internal static string FormatTimeSpan(TimeSpan a_span)
        {
            string sFormat = "";

            try
            {
                if (a_span == TimeSpan.Zero)
                {
                    return "0:00 (m:s) ";
                }

                string sSpan = a_span.ToString();

                if (sSpan.IndexOf('-') == 0)
                {
                    return sFormat;
                }

                string[] sarrLines = sSpan.Split('.', ':');
                if (sarrLines.Length < 3)
                {
                    return sFormat;
                }

                int i = 0;

                // j indexes m_arrNames. Without a day part the first value is hours, so j starts
                // at 1. The loop stops after "s", which drops fractional seconds:
                // "00:00:01.5000000" gives "00:00:01 (h:m:s)".
                int j = 1;
                if (sarrLines.Length > 3 && sSpan[sarrLines[0].Length] == '.')
                {
                    j = 0;
                }

                string s = "";

                for (; j < m_arrNames.Length && i < sarrLines.Length; j++, i++)
                {
                    if (sFormat.Length > 0)
                        sFormat += ":";
                    sFormat += sarrLines[i];

                    if (s.Length > 0)
                        s += ":";
                    s += m_arrNames[j];
                }

                sFormat += " (" + s + ")";
            }
            catch 
            {
                sFormat = "";
            }

            return sFormat;
        }

        /// <summary>
        /// Durations over 1000 ms are shown in seconds with two decimals, so 1500 ms gives "1.50s".
        /// Up to 1000 ms are shown as whole milliseconds, so 1000 gives "1000ms". The negative
        /// format section has no minus sign, so negative spans print without one.
        /// </summary>
        internal static string FormatTimeSpanShort(TimeSpan a_span)
        {
            string sFormat = "";

            try
            {
                double TotValue = a_span.TotalMilliseconds;
                if (TotValue > 1000)
                {
                    TotValue = a_span.TotalSeconds;
                    sFormat = TotValue.ToString("#,##0.00;#,##0.00;0") + "s";
                }
                else
                {
                    sFormat = TotValue.ToString("#0;#0;0") + "ms";
                }
            }
            catch
            {
                sFormat = "";
            }

            return sFormat;
        }

        /// <summary>
        /// Unit labels for FormatTimeSpan, indexed from the day position.
        /// </summary>
        static string[] m_arrNames = { "d", "h", "m", "s" };


        /// <summary>
        /// Converts to local time before formatting. A null value gives an empty string.
        /// </summary>
        internal static string FormatUtcTime(DateTime? a_time, bool a_appendDescription=false, string a_prepend = null)
        {
            if (a_time == null) return string.Empty;

            return FormatTime(a_time.Value.ToLocalTime(), a_appendDescription, a_prepend);
        }

        /// <summary>
        /// Uses the current culture's short date ("d") and long time ("T"). A null a_prepend adds
        /// nothing, and the optional suffix is a localized resource string.
        /// </summary>
        internal static string FormatTime(DateTime? a_time, bool a_appendDescription = false, string a_prepend = null)
        {
            if (a_time == null) return string.Empty;

            string sFmtTime = "";

            try
            {
                sFmtTime = a_prepend + a_time.Value.ToString("d") + " " + a_time.Value.ToString("T");

                if (a_appendDescription == true)
                    sFmtTime += " " + CALBEREL.Atlas.Telephony.ResX.Ids_DateTime;
            }
            catch
            {
                sFmtTime = "";
            }

            return sFmtTime;
        }

        internal static long TickCount
        {
            get { return ATTCltRoot.TickCount; }
        }

        /// <summary>
        /// A null culture and an LCID of 0 are thrown on purpose, so that the catch logs them
        /// before the fallback value is returned.
        /// </summary>
        internal static int ServerWin32LangID
        {
            get
            {
                try
                {
                    var c = CALBEREL.Atlas.ATServerResourceLanguage.GetServerInternalLanguage();
                    if (c == null)
                        throw new Exception("culture: null");

                    var lcid = CALBEREL.Atlas.Resource.ATResourceServices.Culture_to_Win32LangID(c);
                    if (lcid == 0)
                        throw new Exception("LangID: 0, culture: " + c.TwoLetterISOLanguageName);

                    return lcid;
                }
                catch (Exception exc)
                {
                    CALBEREL.Atlas.Telephony.Log.Module.LOG_ERROR("CALBEREL.Atlas.Telephony.Services.ServerWin32LangID", exc);
                }
                return 0x409; /* en-US */
            }
        }


        /// <summary>
        /// Guards only the timestamp of the last full CPU-load read used by ClientConnectCPULoad.
        /// </summary>
        static readonly object m_csReadCPULoad = new object();
        static DateTime m_lastReadCPULoad = DateTime.MinValue;

        /// <summary>
        /// The journal module counts as running while it is running or restarting. Any error
        /// reading its state gives false.
        /// </summary>
        internal static bool IsJournalRunning 
        {
            get
            {
                try
                {
                    ATModuleState state = ATLoaderServices.GetModuleState("TelephonyJournal");
                    if (state == ATModuleState.StateRunning || state == ATModuleState.StateRestarting)
                        return true;
                }
                catch
                { }
                return false;
            }
        }

        /// <summary>
        /// At most once per 30 seconds a call passes false as the last GetInt argument and records
        /// the time. All other calls pass true. The default and error value is 70.
        /// </summary>
        internal static int ClientConnectCPULoad
        {
            get
            {
                try
                {
                    bool bOnlyReadValue = true;

                    lock (m_csReadCPULoad)
                    {
                        if (m_lastReadCPULoad + TimeSpan.FromSeconds(30) < DateTime.UtcNow)
                        {
                            bOnlyReadValue = false;
                            m_lastReadCPULoad = DateTime.UtcNow;
                        }
                    }

                    return ATServices.Config.GetInt("Telephony", "ClientConnectCPULoad", 70, bOnlyReadValue);
                }
                catch
                {
                }
                return 70;
            }
        }

        /// <summary>
        /// Collects the distinct owner GUIDs of the lines. A null list gives an empty set.
        /// </summary>
        internal static System.Collections.Generic.HashSet<ATGuid> CreateOwnerList(System.Collections.Generic.List<VirtualLineProxy> a_lines)
        {
            System.Collections.Generic.HashSet<ATGuid> ret = new System.Collections.Generic.HashSet<ATGuid>();

            if (a_lines == null)
                return ret;

            a_lines.ForEach(x => ret.Add(x.Owner));

            return ret;
        }

        /// <summary>
        /// Same as the overload above, taking each connection's virtual-line owner.
        /// </summary>
        internal static System.Collections.Generic.HashSet<ATGuid> CreateOwnerList(System.Collections.Generic.List<LineConnection> a_lines)
        {
            System.Collections.Generic.HashSet<ATGuid> ret = new System.Collections.Generic.HashSet<ATGuid>();

            if (a_lines == null)
                return ret;

            a_lines.ForEach(x => ret.Add(x.VirtualLine.Owner));

            return ret;
        }

        private static CALBEREL.Atlas.UMS.IUMSManagerConfig m_umsManager = null;
        /// <summary>
        /// Fetched from the loader on first use and cached. A null result, or an object that is not
        /// this interface, is not cached, so the lookup is repeated on the next access.
        /// </summary>
        internal static CALBEREL.Atlas.UMS.IUMSManagerConfig UmsManager
        {
            get 
            { 
                var umsManager = m_umsManager;
                if (umsManager == null)
                {
                    umsManager = CALBEREL.Atlas.Loader.ATLoaderServices.GetObject("UMSModule", "UMS.UMSManagerServer") as CALBEREL.Atlas.UMS.IUMSManagerConfig;
                    m_umsManager = umsManager;
                }
                return umsManager;
            }
        }


        private static CALBEREL.Atlas.Connection.ATContractWrapper<CALBEREL.Atlas.Conference.IConferenceContract> m_confService = null;
        /// <summary>
        /// The contract wrapper is created once from the server objects and cached. Each access
        /// returns its current Interface.
        /// </summary>
        internal static CALBEREL.Atlas.Conference.IConferenceContract ConferenceService
        {
            get 
            {
                var conferenceService = m_confService;
                if (conferenceService == null)
                {
                    conferenceService = CALBEREL.Atlas.Connection.ATContractWrapper<CALBEREL.Atlas.Conference.IConferenceContract>.Create(ATObjectFactory.Instance.ServerObjects);
                    m_confService = conferenceService;
                }
                return conferenceService.Interface;
            }
        }

        /// <summary>
        /// Keeps only the entries for the given provider that are not deleted, and adds each kept
        /// entry to a_used when that set is supplied. The third constructor argument is true for
        /// DeviceDefault entries. Null input gives null, and no matches give an empty array.
        /// </summary>
        internal static CALBEREL.Atlas.Telephony.PBX.Broadsoft.BSUserAuthentication[] ConvertToBSUserAuthentication(string a_providerInfo, IEnumerable<Authentication.ATTAuthentication> a_authentications, HashSet<Authentication.ATTAuthentication> a_used = null)
        {
            if (a_authentications == null)
                return null;

            var auths = a_authentications.Where(x => (x.ProviderInfo == a_providerInfo) && (x.Status != Authentication.ATTAuthenticationStatus.Deleted)).ToList();
            if (a_used != null)
                auths.ForEach(x => a_used.Add(x));

            var ret = auths.Select(x => new CALBEREL.Atlas.Telephony.PBX.Broadsoft.BSUserAuthentication(x.Account, x.Password, x.Status == Authentication.ATTAuthenticationStatus.DeviceDefault)).ToArray();
            return ret;
        }

        /// <summary>
        /// Sets the interface version on the new snapshot object. If that call throws, the error is
        /// ignored and the object is returned anyway.
        /// </summary>
        internal static PhoneSnapShotClass CreatePhoneSnapShotClass()
        {
            var obj = new PhoneSnapShotClass();
            try
            {
                obj.SerializeIn("InterfaceVersion=2", null);
            }
            catch
            {
            }

            return obj;
        }
    }
}
