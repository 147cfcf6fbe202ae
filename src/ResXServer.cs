/*
 * Exposes entries of the "TelephonyCltExportServer" resource set as static properties, two for
 * each key. The plain property passes the set name and key to ATResourceServices.GetString on
 * every read and returns its result. The property ending in "Obj" builds a new ATResourceString
 * from the same set name and key, and does not call GetString itself. The class holds no fields,
 * so the getters share no state and can be read in any order.
 */
using System.Text;
using CALBEREL.Atlas.Resource;

namespace CALBEREL.Atlas.Telephony
{	
	/// <summary>
	/// The resource set name is written out as a literal in every getter rather than kept in one
	/// constant, so renaming the set means editing each getter in this class.
	/// </summary>
	internal sealed class ResXServer
	{		
		/// <summary>
		/// Nothing is cached here: every read makes a new lookup, so the text returned is whatever
		/// ATResourceServices gives for the key at the moment of the call.
		/// </summary>
		public static string Ids_CallNotFound
		{
			// The key begins with lower-case "ids_" while the property begins with "Ids_". The
			// lookup uses only the key literal written here, so renaming the property does not
			// change which entry is read.
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_callNotFound"); }
		}
		/// <summary>
		/// This getter is paired with Ids_CallNotFound and must use the same set name and key. If
		/// one of the two is edited alone, they will point at different entries.
		/// </summary>
		public static ATResourceString Ids_CallNotFoundObj
		{
			// A new ATResourceString is constructed on each read, and no GetString call happens in
			// this getter.
			get { return new ATResourceString("TelephonyCltExportServer", "ids_callNotFound"); }
		}


		/// <summary>
		/// The config entries start here. Each key is the property name with "Ids_Config" written
		/// in lower case, e.g. Ids_Config_vc_CAPAppID reads key "ids_config_vc_CAPAppID".
		/// </summary>
		public static string Ids_Config_vc_CAPAppID
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_CAPAppID"); }
		}
		/// <summary>
		/// The key is identical to the one in the string getter above; the two differ only in
		/// return type and in when the lookup happens.
		/// </summary>
		public static ATResourceString Ids_Config_vc_CAPAppIDObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_CAPAppID"); }
		}


		/// <summary>
		/// This reads key "ids_config_vc_CAPMngPort". As with every pair here, the Obj twin below
		/// repeats the literal rather than sharing it.
		/// </summary>
		public static string Ids_Config_vc_CAPMngPort
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_CAPMngPort"); }
		}
		public static ATResourceString Ids_Config_vc_CAPMngPortObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_CAPMngPort"); }
		}


		public static string Ids_Config_vc_CAPPwd
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_CAPPwd"); }
		}
		public static ATResourceString Ids_Config_vc_CAPPwdObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_CAPPwd"); }
		}


		public static string Ids_Config_vc_CAPUser
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_CAPUser"); }
		}
		public static ATResourceString Ids_Config_vc_CAPUserObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_CAPUser"); }
		}


		/// <summary>
		/// This reads key "ids_config_vc_ConsoleIdentification", following the same name-to-key
		/// rule as the entries above.
		/// </summary>
		public static string Ids_Config_vc_ConsoleIdentification
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_ConsoleIdentification"); }
		}
		public static ATResourceString Ids_Config_vc_ConsoleIdentificationObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_ConsoleIdentification"); }
		}


		public static string Ids_Config_vc_CreateLineVerify
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_CreateLineVerify"); }
		}
		public static ATResourceString Ids_Config_vc_CreateLineVerifyObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_CreateLineVerify"); }
		}


		/// <summary>
		/// The key "ids_config_vc_DefaultLineToDisplayFmt" keeps the "Fmt" suffix exactly as it
		/// appears in the property name.
		/// </summary>
		public static string Ids_Config_vc_DefaultLineToDisplayFmt
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_DefaultLineToDisplayFmt"); }
		}
		public static ATResourceString Ids_Config_vc_DefaultLineToDisplayFmtObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_DefaultLineToDisplayFmt"); }
		}


		public static string Ids_Config_vc_DefaultPhoneToDisplayFmt
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_DefaultPhoneToDisplayFmt"); }
		}
		public static ATResourceString Ids_Config_vc_DefaultPhoneToDisplayFmtObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_DefaultPhoneToDisplayFmt"); }
		}


		/// <summary>
		/// This reads "ids_config_vc_DialParamFlags"; the next pair uses the sibling key
		/// "ids_config_vc_DialParamVersion".
		/// </summary>
		public static string Ids_Config_vc_DialParamFlags
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_DialParamFlags"); }
		}
		public static ATResourceString Ids_Config_vc_DialParamFlagsObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_DialParamFlags"); }
		}


		public static string Ids_Config_vc_DialParamVersion
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_DialParamVersion"); }
		}
		public static ATResourceString Ids_Config_vc_DialParamVersionObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_DialParamVersion"); }
		}


		/// <summary>
		/// Three neighbouring pairs read keys that differ only after "DisplayTo": Dialable, Display
		/// and HashCode. A typo in that suffix silently selects another entry.
		/// </summary>
		public static string Ids_Config_vc_DisplayToDialable
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_DisplayToDialable"); }
		}
		public static ATResourceString Ids_Config_vc_DisplayToDialableObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_DisplayToDialable"); }
		}


		public static string Ids_Config_vc_DisplayToDisplay
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_DisplayToDisplay"); }
		}
		public static ATResourceString Ids_Config_vc_DisplayToDisplayObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_DisplayToDisplay"); }
		}


		public static string Ids_Config_vc_DisplayToHashCode
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_DisplayToHashCode"); }
		}
		public static ATResourceString Ids_Config_vc_DisplayToHashCodeObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_DisplayToHashCode"); }
		}


		/// <summary>
		/// This reads key "ids_config_vc_EnableAgent" through the same GetString call as all other
		/// plain getters.
		/// </summary>
		public static string Ids_Config_vc_EnableAgent
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_EnableAgent"); }
		}
		public static ATResourceString Ids_Config_vc_EnableAgentObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_EnableAgent"); }
		}


		/// <summary>
		/// The next two pairs are mirror names, ExtToInt and IntToExt, each with its own key.
		/// Swapping the literals would swap the returned texts without any compile error.
		/// </summary>
		public static string Ids_Config_vc_ExtToInt
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_ExtToInt"); }
		}
		public static ATResourceString Ids_Config_vc_ExtToIntObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_ExtToInt"); }
		}


		public static string Ids_Config_vc_IntToExt
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_IntToExt"); }
		}
		public static ATResourceString Ids_Config_vc_IntToExtObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_IntToExt"); }
		}


		public static string Ids_Config_vc_LineToDisplay
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_LineToDisplay"); }
		}
		public static ATResourceString Ids_Config_vc_LineToDisplayObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_LineToDisplay"); }
		}


		/// <summary>
		/// This reads key "ids_config_vc_MulapPrefix", with the property name copied into the key
		/// unchanged after "ids_config_vc_".
		/// </summary>
		public static string Ids_Config_vc_MulapPrefix
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_MulapPrefix"); }
		}
		public static ATResourceString Ids_Config_vc_MulapPrefixObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_MulapPrefix"); }
		}


		public static string Ids_Config_vc_NodeIDs
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_NodeIDs"); }
		}
		public static ATResourceString Ids_Config_vc_NodeIDsObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_NodeIDs"); }
		}


		public static string Ids_Config_vc_PhonemailPort
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_PhonemailPort"); }
		}
		public static ATResourceString Ids_Config_vc_PhonemailPortObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_PhonemailPort"); }
		}


		public static string Ids_Config_vc_PhoneToDisplay
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_PhoneToDisplay"); }
		}
		public static ATResourceString Ids_Config_vc_PhoneToDisplayObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_PhoneToDisplay"); }
		}


		/// <summary>
		/// This reads key "ids_config_vc_Routing", the last entry before the group of keys that
		/// start with "SIP".
		/// </summary>
		public static string Ids_Config_vc_Routing
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_Routing"); }
		}
		public static ATResourceString Ids_Config_vc_RoutingObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_Routing"); }
		}


		/// <summary>
		/// The following seven pairs all read keys that start with "ids_config_vc_SIP". Each one
		/// differs only in its suffix: Domain, Flags, FormatDestinationID, FormatDeviceID, Local,
		/// Port and SessionTimer.
		/// </summary>
		public static string Ids_Config_vc_SIPDomain
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_SIPDomain"); }
		}
		public static ATResourceString Ids_Config_vc_SIPDomainObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_SIPDomain"); }
		}


		public static string Ids_Config_vc_SIPFlags
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_SIPFlags"); }
		}
		public static ATResourceString Ids_Config_vc_SIPFlagsObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_SIPFlags"); }
		}


		public static string Ids_Config_vc_SIPFormatDestinationID
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_SIPFormatDestinationID"); }
		}
		public static ATResourceString Ids_Config_vc_SIPFormatDestinationIDObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_SIPFormatDestinationID"); }
		}


		public static string Ids_Config_vc_SIPFormatDeviceID
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_SIPFormatDeviceID"); }
		}
		public static ATResourceString Ids_Config_vc_SIPFormatDeviceIDObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_SIPFormatDeviceID"); }
		}


		public static string Ids_Config_vc_SIPLocal
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_SIPLocal"); }
		}
		public static ATResourceString Ids_Config_vc_SIPLocalObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_SIPLocal"); }
		}


		public static string Ids_Config_vc_SIPPort
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_SIPPort"); }
		}
		public static ATResourceString Ids_Config_vc_SIPPortObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_SIPPort"); }
		}


		public static string Ids_Config_vc_SIPSessionTimer
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_SIPSessionTimer"); }
		}
		public static ATResourceString Ids_Config_vc_SIPSessionTimerObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_SIPSessionTimer"); }
		}


		/// <summary>
		/// This reads key "ids_config_vc_Support" and follows the same pattern as the other config
		/// entries.
		/// </summary>
		public static string Ids_Config_vc_Support
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_Support"); }
		}
		public static ATResourceString Ids_Config_vc_SupportObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_Support"); }
		}


		public static string Ids_Config_vc_TAPILineName
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_TAPILineName"); }
		}
		public static ATResourceString Ids_Config_vc_TAPILineNameObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_TAPILineName"); }
		}


		/// <summary>
		/// The key keeps the mixed-case "TapiMode" spelling, while the pair above uses upper-case
		/// "TAPILineName". Keys are copied character for character.
		/// </summary>
		public static string Ids_Config_vc_TapiMode
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_TapiMode"); }
		}
		public static ATResourceString Ids_Config_vc_TapiModeObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_TapiMode"); }
		}


		public static string Ids_Config_vc_TieLineCodes
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_TieLineCodes"); }
		}
		public static ATResourceString Ids_Config_vc_TieLineCodesObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_TieLineCodes"); }
		}


		public static string Ids_Config_vc_TileLineMatch
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_TileLineMatch"); }
		}
		public static ATResourceString Ids_Config_vc_TileLineMatchObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_TileLineMatch"); }
		}


		/// <summary>
		/// "ids_config_vc_TrunkNumbers" is the last of the config keys that are listed in
		/// alphabetical order. The entries that follow are not sorted.
		/// </summary>
		public static string Ids_Config_vc_TrunkNumbers
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_TrunkNumbers"); }
		}
		public static ATResourceString Ids_Config_vc_TrunkNumbersObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_TrunkNumbers"); }
		}


		/// <summary>
		/// The property is spelled with capital "Vc", but the key keeps lower-case "vc":
		/// "ids_config_vc_FollowMe_Virtual_User_Number". Lower-casing only the "Ids_Config" part of
		/// the property name therefore does not yield this key.
		/// </summary>
		public static string Ids_Config_Vc_FollowMe_Virtual_User_Number
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_FollowMe_Virtual_User_Number"); }
		}
		/// <summary>
		/// The key matches the string getter above, including the lower-case "vc" that differs from
		/// the property name.
		/// </summary>
		public static ATResourceString Ids_Config_Vc_FollowMe_Virtual_User_NumberObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_FollowMe_Virtual_User_Number"); }
		}


		/// <summary>
		/// This is the same casing exception: "Ids_Config_Vc_" in the property name maps to
		/// "ids_config_vc_" in the key.
		/// </summary>
		public static string Ids_Config_Vc_SIP_GW_Dial_In_Prefix
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_SIP_GW_Dial_In_Prefix"); }
		}
		public static ATResourceString Ids_Config_Vc_SIP_GW_Dial_In_PrefixObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_SIP_GW_Dial_In_Prefix"); }
		}


		/// <summary>
		/// The key is "ids_config_vc_Use_Direct_Redirection_Via_Prefix". The property capitalizes
		/// "Vc", but the key does not.
		/// </summary>
		public static string Ids_Config_Vc_Use_Direct_Redirection_Via_Prefix
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_Use_Direct_Redirection_Via_Prefix"); }
		}
		public static ATResourceString Ids_Config_Vc_Use_Direct_Redirection_Via_PrefixObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_Use_Direct_Redirection_Via_Prefix"); }
		}


		/// <summary>
		/// The property and the key both keep "vc" in lower case here. Only the leading
		/// "Ids_Config" changes case, to give "ids_config_vc_Xcc_Force_SIP_180_Ringing".
		/// </summary>
		public static string Ids_Config_vc_Xcc_Force_SIP_180_Ringing
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_Xcc_Force_SIP_180_Ringing"); }
		}
		public static ATResourceString Ids_Config_vc_Xcc_Force_SIP_180_RingingObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_Xcc_Force_SIP_180_Ringing"); }
		}


		/// <summary>
		/// This reads key "ids_config_vc_Xcc_Dtmf_Payload_Type" and keeps the underscores from the
		/// property name.
		/// </summary>
		public static string Ids_Config_vc_Xcc_Dtmf_Payload_Type
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_Xcc_Dtmf_Payload_Type"); }
		}
		public static ATResourceString Ids_Config_vc_Xcc_Dtmf_Payload_TypeObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_Xcc_Dtmf_Payload_Type"); }
		}


		public static string Ids_Config_vc_Xcc_Line_CLIP
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_Xcc_Line_CLIP"); }
		}
		public static ATResourceString Ids_Config_vc_Xcc_Line_CLIPObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_Xcc_Line_CLIP"); }
		}


		/// <summary>
		/// The key drops the underscore between "CLIP" and "Internal": property
		/// Ids_Config_vc_Xcc_Line_CLIP_Internal reads "ids_config_vc_Xcc_Line_CLIPInternal", not
		/// "..._CLIP_Internal".
		/// </summary>
		public static string Ids_Config_vc_Xcc_Line_CLIP_Internal
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_Xcc_Line_CLIPInternal"); }
		}
		/// <summary>
		/// This uses the same underscore-less key "ids_config_vc_Xcc_Line_CLIPInternal" as the
		/// string getter above.
		/// </summary>
		public static ATResourceString Ids_Config_vc_Xcc_Line_CLIP_InternalObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_Xcc_Line_CLIPInternal"); }
		}


		/// <summary>
		/// The underscore before the suffix is dropped here too: Ids_Config_vc_Xcc_Line_CLIP_Mode
		/// reads key "ids_config_vc_Xcc_Line_CLIPMode".
		/// </summary>
		public static string Ids_Config_vc_Xcc_Line_CLIP_Mode
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_Xcc_Line_CLIPMode"); }
		}
		public static ATResourceString Ids_Config_vc_Xcc_Line_CLIP_ModeObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_Xcc_Line_CLIPMode"); }
		}


		/// <summary>
		/// This reads key "ids_config_vc_Gw_Listed_Directory_Numbers", with the underscores in the
		/// key matching those in the property name.
		/// </summary>
		public static string Ids_Config_vc_Gw_Listed_Directory_Numbers
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_Gw_Listed_Directory_Numbers"); }
		}
		public static ATResourceString Ids_Config_vc_Gw_Listed_Directory_NumbersObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_Gw_Listed_Directory_Numbers"); }
		}


		/// <summary>
		/// The property capitalizes "Vc", but the key is "ids_config_vc_SIP_GW_Caller_ID_Type", in
		/// lower case up to "SIP".
		/// </summary>
		public static string Ids_Config_Vc_SIP_GW_Caller_ID_Type
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_config_vc_SIP_GW_Caller_ID_Type"); }
		}
		public static ATResourceString Ids_Config_Vc_SIP_GW_Caller_ID_TypeObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_config_vc_SIP_GW_Caller_ID_Type"); }
		}


		/// <summary>
		/// This reads key "ids_lineForUserNotFound", outside the config group, like
		/// ids_callNotFound at the top.
		/// </summary>
		public static string Ids_LineForUserNotFound
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_lineForUserNotFound"); }
		}
		public static ATResourceString Ids_LineForUserNotFoundObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_lineForUserNotFound"); }
		}


		/// <summary>
		/// The label and type entries use keys that start with "ids_vc_", with "Ids_Vc" written in
		/// lower case, e.g. "ids_vc_label_Description".
		/// </summary>
		public static string Ids_Vc_label_Description
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_vc_label_Description"); }
		}
		public static ATResourceString Ids_Vc_label_DescriptionObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_vc_label_Description"); }
		}


		/// <summary>
		/// This reads key "ids_vc_label_Type", the second of the two label entries.
		/// </summary>
		public static string Ids_Vc_label_Type
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_vc_label_Type"); }
		}
		public static ATResourceString Ids_Vc_label_TypeObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_vc_label_Type"); }
		}


		/// <summary>
		/// Six pairs follow, each reading a key that starts with "ids_vc_type_": Bool, Numeric,
		/// RegExpMatch, RegExpReplace, String and StringArray.
		/// </summary>
		public static string Ids_Vc_type_Bool
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_vc_type_Bool"); }
		}
		public static ATResourceString Ids_Vc_type_BoolObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_vc_type_Bool"); }
		}


		public static string Ids_Vc_type_Numeric
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_vc_type_Numeric"); }
		}
		public static ATResourceString Ids_Vc_type_NumericObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_vc_type_Numeric"); }
		}


		public static string Ids_Vc_type_RegExpMatch
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_vc_type_RegExpMatch"); }
		}
		public static ATResourceString Ids_Vc_type_RegExpMatchObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_vc_type_RegExpMatch"); }
		}


		/// <summary>
		/// This reads key "ids_vc_type_RegExpReplace". It differs from the previous pair only by
		/// "Replace" in place of "Match".
		/// </summary>
		public static string Ids_Vc_type_RegExpReplace
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_vc_type_RegExpReplace"); }
		}
		public static ATResourceString Ids_Vc_type_RegExpReplaceObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_vc_type_RegExpReplace"); }
		}


		public static string Ids_Vc_type_String
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_vc_type_String"); }
		}
		public static ATResourceString Ids_Vc_type_StringObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_vc_type_String"); }
		}


		/// <summary>
		/// Key "ids_vc_type_StringArray" starts with the same text as "ids_vc_type_String" above,
		/// but the two are separate keys.
		/// </summary>
		public static string Ids_Vc_type_StringArray
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_vc_type_StringArray"); }
		}
		public static ATResourceString Ids_Vc_type_StringArrayObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_vc_type_StringArray"); }
		}


		/// <summary>
		/// This reads key "ids_vlineForUserNotFound". It is separate from "ids_lineForUserNotFound"
		/// and differs from it only by the leading "v".
		/// </summary>
		public static string Ids_VlineForUserNotFound
		{
			get { return ATResourceServices.GetString("TelephonyCltExportServer", "ids_vlineForUserNotFound"); }
		}
		/// <summary>
		/// As for every Obj getter, a new ATResourceString is built from the set name and key on
		/// each read.
		/// </summary>
		public static ATResourceString Ids_VlineForUserNotFoundObj
		{
			get { return new ATResourceString("TelephonyCltExportServer", "ids_vlineForUserNotFound"); }
		}

	}
}
