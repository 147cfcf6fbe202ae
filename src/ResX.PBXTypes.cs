/*
 * Exposes named static accessors for telephony text resources, each passing a fixed bundle name
 * and key literal to the resource layer. Most keys come in a pair. The plain member calls
 * ATResourceServices when it is read: GetString for fixed text and Format when it takes arguments.
 * The Obj variant builds a new ATResourceString from the same bundle, key and arguments instead.
 * Every member is expression-bodied, so nothing is cached or shared between calls and no call
 * order is required.
 */
using CALBEREL.Atlas.Resource;
namespace CALBEREL.Atlas.Telephony
{
    internal sealed partial class ResX
    {
        /// <summary>
        /// The getter runs again on each read and evaluates new each time, so every access yields a
        /// freshly built ATResourceString. A caller that wants one object reused across calls must
        /// keep the result itself.
        /// </summary>
        public static ATResourceString Ids_PBXType_AlcatelOXOObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_AlcatelOXO");
        /// <summary>
        /// Each read calls GetString with the bundle name and key, so the result is whatever the
        /// resource layer returns at that moment. Reading it inside a loop repeats the lookup on
        /// every pass unless the value is stored in a local first.
        /// </summary>
        public static string Ids_PBXType_Aastra_800 => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_Aastra_800");
        /// <summary>
        /// Unlike the string form above, this variant hands the same bundle and key to the
        /// ATResourceString constructor and does not call ATResourceServices here.
        /// </summary>
        public static ATResourceString Ids_PBXType_Aastra_800Obj => new ATResourceString("TelephonySrvExport", "ids_PBXType_Aastra_800");
        public static string Ids_PBXType_Aastra_OpenCom => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_Aastra_OpenCom");
        public static ATResourceString Ids_PBXType_Aastra_OpenComObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_Aastra_OpenCom");
        /// <summary>
        /// The key literal, not the property name, is what reaches the resource layer. Renaming a
        /// property leaves the lookup unchanged, while editing the literal changes which entry is
        /// requested.
        /// </summary>
        public static string Ids_PBXType_Belgacom_500 => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_Belgacom_500");
        public static ATResourceString Ids_PBXType_Belgacom_500Obj => new ATResourceString("TelephonySrvExport", "ids_PBXType_Belgacom_500");
        public static string Ids_PBXType_FreeSwitch => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_FreeSwitch");
        public static ATResourceString Ids_PBXType_FreeSwitchObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_FreeSwitch");
        /// <summary>
        /// FreeSwitch and FreeSwitchGateway are separate keys with separate accessors. Similar
        /// names do not share text; each pair resolves only its own key.
        /// </summary>
        public static string Ids_PBXType_FreeSwitchGateway => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_FreeSwitchGateway");
        public static ATResourceString Ids_PBXType_FreeSwitchGatewayObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_FreeSwitchGateway");
        public static string Ids_PBXType_Aastra_400 => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_Aastra_400");
        public static ATResourceString Ids_PBXType_Aastra_400Obj => new ATResourceString("TelephonySrvExport", "ids_PBXType_Aastra_400");
        /// <summary>
        /// Underscores in the property name follow the key literal exactly, for example
        /// Aastra_MX_One maps to ids_PBXType_Aastra_MX_One.
        /// </summary>
        public static string Ids_PBXType_Aastra_MX_One => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_Aastra_MX_One");
        public static ATResourceString Ids_PBXType_Aastra_MX_OneObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_Aastra_MX_One");
        public static string Ids_PBXType_Aastra_5000 => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_Aastra_5000");
        public static ATResourceString Ids_PBXType_Aastra_5000Obj => new ATResourceString("TelephonySrvExport", "ids_PBXType_Aastra_5000");
        public static string Ids_PBXType_OpenScapeOffice => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_OpenScapeOffice");
        public static ATResourceString Ids_PBXType_OpenScapeOfficeObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_OpenScapeOffice");
        public static string Ids_PBXType_Aastra_BusinessPhone => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_Aastra_BusinessPhone");
        public static ATResourceString Ids_PBXType_Aastra_BusinessPhoneObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_Aastra_BusinessPhone");
        /// <summary>
        /// Same pattern as the other PBX type entries: a string accessor that looks up the text
        /// immediately and an Obj accessor that wraps the identical bundle and key.
        /// </summary>
        public static string Ids_PBXType_TR87_CALBEREL => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_TR87_CALBEREL");
        public static ATResourceString Ids_PBXType_TR87_CALBERELObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_TR87_CALBEREL");
        /// <summary>
        /// The next six keys form two parallel groups, Telcat and CCG. Each group has a log
        /// category description, a module description and a module display name, all in the
        /// TelephonySrvExport bundle.
        /// </summary>
        public static string Ids_LogCategoryTelcatDescr => ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategoryTelcatDescr");
        public static ATResourceString Ids_LogCategoryTelcatDescrObj => new ATResourceString("TelephonySrvExport", "ids_LogCategoryTelcatDescr");
        public static string Ids_ModuleTelcatDescr => ATResourceServices.GetString("TelephonySrvExport", "ids_ModuleTelcatDescr");
        public static ATResourceString Ids_ModuleTelcatDescrObj => new ATResourceString("TelephonySrvExport", "ids_ModuleTelcatDescr");
        public static string Ids_ModuleTelcatDisplayName => ATResourceServices.GetString("TelephonySrvExport", "ids_ModuleTelcatDisplayName");
        public static ATResourceString Ids_ModuleTelcatDisplayNameObj => new ATResourceString("TelephonySrvExport", "ids_ModuleTelcatDisplayName");
        /// <summary>
        /// These CCG keys mirror the Telcat keys above in shape. A new member added to one group
        /// needs its own literal, because nothing here derives one key from another.
        /// </summary>
        public static string Ids_LogCategoryCCGDescr => ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategoryCCGDescr");
        public static ATResourceString Ids_LogCategoryCCGDescrObj => new ATResourceString("TelephonySrvExport", "ids_LogCategoryCCGDescr");
        public static string Ids_ModuleCCGDescr => ATResourceServices.GetString("TelephonySrvExport", "ids_ModuleCCGDescr");
        public static ATResourceString Ids_ModuleCCGDescrObj => new ATResourceString("TelephonySrvExport", "ids_ModuleCCGDescr");
        public static string Ids_ModuleCCGDisplayName => ATResourceServices.GetString("TelephonySrvExport", "ids_ModuleCCGDisplayName");
        public static ATResourceString Ids_ModuleCCGDisplayNameObj => new ATResourceString("TelephonySrvExport", "ids_ModuleCCGDisplayName");
        public static string Ids_PBXType_OpenScapeBusiness => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_OpenScapeBusiness");
        public static ATResourceString Ids_PBXType_OpenScapeBusinessObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_OpenScapeBusiness");
        /// <summary>
        /// The property name capitalises Create, but the key passed is
        /// ids_create_XCC_DialParamMissing with a lowercase c. Copy literals exactly when adding
        /// members rather than deriving them from property names.
        /// </summary>
        public static string Ids_Create_XCC_DialParamMissing => ATResourceServices.GetString("TelephonySrvExport", "ids_create_XCC_DialParamMissing");
        public static ATResourceString Ids_Create_XCC_DialParamMissingObj => new ATResourceString("TelephonySrvExport", "ids_create_XCC_DialParamMissing");
        /// <summary>
        /// This neighbouring key is written ids_Create_XCC with an uppercase C, so adjacent keys
        /// differ in case. Whether case matters is up to ATResourceServices, so each literal should
        /// be kept as written.
        /// </summary>
        public static string Ids_Create_XCC => ATResourceServices.GetString("TelephonySrvExport", "ids_Create_XCC");
        public static ATResourceString Ids_Create_XCCObj => new ATResourceString("TelephonySrvExport", "ids_Create_XCC");
        public static string Ids_Conference_Line => ATResourceServices.GetString("TelephonySrvExport", "ids_Conference_Line");
        public static ATResourceString Ids_Conference_LineObj => new ATResourceString("TelephonySrvExport", "ids_Conference_Line");
        /// <summary>
        /// The SipGatewayType keys are a set distinct from the PBXType keys. For example, Alcatel
        /// OXO appears both as ids_PBXType_AlcatelOXO and as ids_SipGatewayType_AlcatelOXO, and the
        /// two are requested independently.
        /// </summary>
        public static string Ids_SipGatewayType_Default => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_Default");
        public static ATResourceString Ids_SipGatewayType_DefaultObj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_Default");
        public static string Ids_SipGatewayType_UnifyHiPath3000 => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_UnifyHiPath3000");
        public static ATResourceString Ids_SipGatewayType_UnifyHiPath3000Obj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_UnifyHiPath3000");
        public static string Ids_SipGatewayType_UnifyOpenScapeBusiness => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_UnifyOpenScapeBusiness");
        public static ATResourceString Ids_SipGatewayType_UnifyOpenScapeBusinessObj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_UnifyOpenScapeBusiness");
        public static string Ids_SipGatewayType_UnifyOpenScapeVoice => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_UnifyOpenScapeVoice");
        public static ATResourceString Ids_SipGatewayType_UnifyOpenScapeVoiceObj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_UnifyOpenScapeVoice");
        /// <summary>
        /// Vendor and model parts of each key are joined without separators, such as
        /// UnifyOpenScape4000. The property name repeats the key after the ids_ prefix with a
        /// capital I.
        /// </summary>
        public static string Ids_SipGatewayType_UnifyOpenScape4000 => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_UnifyOpenScape4000");
        public static ATResourceString Ids_SipGatewayType_UnifyOpenScape4000Obj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_UnifyOpenScape4000");
        public static string Ids_SipGatewayType_AvayaACM => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_AvayaACM");
        public static ATResourceString Ids_SipGatewayType_AvayaACMObj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_AvayaACM");
        public static string Ids_SipGatewayType_AvayaIpOffice => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_AvayaIpOffice");
        public static ATResourceString Ids_SipGatewayType_AvayaIpOfficeObj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_AvayaIpOffice");
        public static string Ids_SipGatewayType_AlcatelOXE => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_AlcatelOXE");
        public static ATResourceString Ids_SipGatewayType_AlcatelOXEObj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_AlcatelOXE");
        public static string Ids_SipGatewayType_AlcatelOXO => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_AlcatelOXO");
        public static ATResourceString Ids_SipGatewayType_AlcatelOXOObj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_AlcatelOXO");
        public static string Ids_SipGatewayType_CiscoCM => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_CiscoCM");
        public static ATResourceString Ids_SipGatewayType_CiscoCMObj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_CiscoCM");
        public static string Ids_SipGatewayType_Aastra400 => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_Aastra400");
        public static ATResourceString Ids_SipGatewayType_Aastra400Obj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_Aastra400");
        public static string Ids_SipGatewayType_AastraMxOne => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_AastraMxOne");
        public static ATResourceString Ids_SipGatewayType_AastraMxOneObj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_AastraMxOne");
        /// <summary>
        /// The version suffix V11 is part of the key literal itself. Text for another version would
        /// need its own key and accessor pair.
        /// </summary>
        public static string Ids_SipGatewayType_InnovaPhoneV11 => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_InnovaPhoneV11");
        public static ATResourceString Ids_SipGatewayType_InnovaPhoneV11Obj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_InnovaPhoneV11");
        public static string Ids_SipGatewayType_AnyNode => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_AnyNode");
        public static ATResourceString Ids_SipGatewayType_AnyNodeObj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_AnyNode");
        /// <summary>
        /// Log category keys are not all written alike. This one uses an underscore after
        /// LogCategory, as in ids_LogCategory_FmcDeviceConfig, while the Telcat and CCG ones run
        /// the words together.
        /// </summary>
        public static string Ids_LogCategory_FmcDeviceConfig => ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_FmcDeviceConfig");
        public static ATResourceString Ids_LogCategory_FmcDeviceConfigObj => new ATResourceString("TelephonySrvExport", "ids_LogCategory_FmcDeviceConfig");
        /// <summary>
        /// PBXTypeTAPI keys form a third naming family beside PBXType and SipGatewayType. The
        /// member name spells Ericson exactly as the key literal does.
        /// </summary>
        public static string Ids_PBXTypeTAPI_AvayaIPOffice => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXTypeTAPI_AvayaIPOffice");
        public static ATResourceString Ids_PBXTypeTAPI_AvayaIPOfficeObj => new ATResourceString("TelephonySrvExport", "ids_PBXTypeTAPI_AvayaIPOffice");
        public static string Ids_PBXTypeTAPI_Cisco => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXTypeTAPI_Cisco");
        public static ATResourceString Ids_PBXTypeTAPI_CiscoObj => new ATResourceString("TelephonySrvExport", "ids_PBXTypeTAPI_Cisco");
        public static string Ids_PBXTypeTAPI_Ericson => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXTypeTAPI_Ericson");
        public static ATResourceString Ids_PBXTypeTAPI_EricsonObj => new ATResourceString("TelephonySrvExport", "ids_PBXTypeTAPI_Ericson");
        /// <summary>
        /// Keys in the config family start with lowercase ids_config_, while their properties start
        /// with Config. Create, Delete and Modify are plain texts fetched through GetString without
        /// arguments.
        /// </summary>
        public static string Ids_Config_Create => ATResourceServices.GetString("TelephonySrvExport", "ids_config_Create");
        public static ATResourceString Ids_Config_CreateObj => new ATResourceString("TelephonySrvExport", "ids_config_Create");
        public static string Ids_Config_Delete => ATResourceServices.GetString("TelephonySrvExport", "ids_config_Delete");
        public static ATResourceString Ids_Config_DeleteObj => new ATResourceString("TelephonySrvExport", "ids_config_Delete");
        public static string Ids_Config_DialParamChangeLogContainer => ATResourceServices.GetString("TelephonySrvExport", "ids_config_DialParamChangeLogContainer");
        public static ATResourceString Ids_Config_DialParamChangeLogContainerObj => new ATResourceString("TelephonySrvExport", "ids_config_DialParamChangeLogContainer");
        /// <summary>
        /// A message with one argument. The method forwards arg0 to ATResourceServices.Format
        /// together with the bundle and key on every call, so each call produces text for the value
        /// given at that time. Because the parameter is object, value types such as int are boxed
        /// when passed.
        /// </summary>
        public static string Ids_Config_DialParamChangeLogDetails1(object arg0)
            => ATResourceServices.Format("TelephonySrvExport", "ids_config_DialParamChangeLogDetails1", arg0);

        /// <summary>
        /// Passes arg0 into the ATResourceString constructor alongside the bundle and key. No
        /// Format call happens in this method; only the values are captured.
        /// </summary>
        public static ATResourceString Ids_Config_DialParamChangeLogDetails1Obj(object arg0)
            => new ATResourceString("TelephonySrvExport", "ids_config_DialParamChangeLogDetails1", arg0);

        /// <summary>
        /// Details1 and Details2 each take one argument and differ only in the key they pass, so
        /// the argument count of each method is fixed by its own signature.
        /// </summary>
        public static string Ids_Config_DialParamChangeLogDetails2(object arg0)
            => ATResourceServices.Format("TelephonySrvExport", "ids_config_DialParamChangeLogDetails2", arg0);

        public static ATResourceString Ids_Config_DialParamChangeLogDetails2Obj(object arg0)
            => new ATResourceString("TelephonySrvExport", "ids_config_DialParamChangeLogDetails2", arg0);

        /// <summary>
        /// Two arguments are forwarded positionally. For example,
        /// Ids_Config_DialParamChangeLogDetails3("Prefix", 9) passes "TelephonySrvExport",
        /// "ids_config_DialParamChangeLogDetails3", "Prefix" and a boxed 9 to Format in that order,
        /// so swapping the arguments swaps the slots they fill.
        /// </summary>
        public static string Ids_Config_DialParamChangeLogDetails3(object arg0, object arg1)
            => ATResourceServices.Format("TelephonySrvExport", "ids_config_DialParamChangeLogDetails3", arg0, arg1);

        /// <summary>
        /// The Obj form keeps the same argument order as the string form. Changing the order in one
        /// but not the other would make the two accessors disagree for the same key.
        /// </summary>
        public static ATResourceString Ids_Config_DialParamChangeLogDetails3Obj(object arg0, object arg1)
            => new ATResourceString("TelephonySrvExport", "ids_config_DialParamChangeLogDetails3", arg0, arg1);

        /// <summary>
        /// The change log title takes a single argument, unlike the container text above, which is
        /// fetched with GetString and no arguments.
        /// </summary>
        public static string Ids_Config_DialParamChangeLogTitle(object arg0)
            => ATResourceServices.Format("TelephonySrvExport", "ids_config_DialParamChangeLogTitle", arg0);

        public static ATResourceString Ids_Config_DialParamChangeLogTitleObj(object arg0)
            => new ATResourceString("TelephonySrvExport", "ids_config_DialParamChangeLogTitle", arg0);

        /// <summary>
        /// Error text built from one argument. Whatever object the caller supplies, such as an
        /// exception message, is handed unchanged to Format.
        /// </summary>
        public static string Ids_Config_Error(object arg0)
            => ATResourceServices.Format("TelephonySrvExport", "ids_config_Error", arg0);

        public static ATResourceString Ids_Config_ErrorObj(object arg0)
            => new ATResourceString("TelephonySrvExport", "ids_config_Error", arg0);

        public static string Ids_Config_Modify => ATResourceServices.GetString("TelephonySrvExport", "ids_config_Modify");
        public static ATResourceString Ids_Config_ModifyObj => new ATResourceString("TelephonySrvExport", "ids_config_Modify");
        /// <summary>
        /// Three arguments are forwarded in the given order to Format. For example, calling it with
        /// a, b and c passes them as the first, second and third values after the key.
        /// </summary>
        public static string Ids_Create_InfoDelete(object arg0, object arg1, object arg2)
            => ATResourceServices.Format("TelephonySrvExport", "ids_create_InfoDelete", arg0, arg1, arg2);

        public static ATResourceString Ids_Create_InfoDeleteObj(object arg0, object arg1, object arg2)
            => new ATResourceString("TelephonySrvExport", "ids_create_InfoDelete", arg0, arg1, arg2);

        /// <summary>
        /// BroadCloud, BroadWorks and BroadsoftDLAN are three separate PBX type keys. Each has its
        /// own string and Obj accessor following the same bundle and key pattern.
        /// </summary>
        public static string Ids_PBXType_BroadCloud => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_BroadCloud");
        public static ATResourceString Ids_PBXType_BroadCloudObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_BroadCloud");
        public static string Ids_PBXType_BroadWorks => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_BroadWorks");
        public static ATResourceString Ids_PBXType_BroadWorksObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_BroadWorks");
        public static string Ids_PBXType_BroadsoftDLAN => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_BroadsoftDLAN");
        public static ATResourceString Ids_PBXType_BroadsoftDLANObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_BroadsoftDLAN");
        /// <summary>
        /// The connection test texts split into four kinds. The authentication failure and success
        /// texts are plain strings. The retry limit and general failure texts each take one
        /// argument and go through Format.
        /// </summary>
        public static string Ids_Config_PBXConnectionTest_AuthenticationFailed => ATResourceServices.GetString("TelephonySrvExport", "ids_config_PBXConnectionTest_AuthenticationFailed");
        public static ATResourceString Ids_Config_PBXConnectionTest_AuthenticationFailedObj => new ATResourceString("TelephonySrvExport", "ids_config_PBXConnectionTest_AuthenticationFailed");
        /// <summary>
        /// The single argument is forwarded unchanged. For example, passing 3 gives Format the
        /// bundle, key and a boxed 3.
        /// </summary>
        public static string Ids_Config_PBXConnectionTest_AuthenticationRetryLimitReached(object arg0)
            => ATResourceServices.Format("TelephonySrvExport", "ids_config_PBXConnectionTest_AuthenticationRetryLimitReached", arg0);

        public static ATResourceString Ids_Config_PBXConnectionTest_AuthenticationRetryLimitReachedObj(object arg0)
            => new ATResourceString("TelephonySrvExport", "ids_config_PBXConnectionTest_AuthenticationRetryLimitReached", arg0);

        /// <summary>
        /// The general failure message also takes one object argument. Callers pass whatever detail
        /// they have, and this method does no checking or conversion before Format.
        /// </summary>
        public static string Ids_Config_PBXConnectionTest_Failed(object arg0)
            => ATResourceServices.Format("TelephonySrvExport", "ids_config_PBXConnectionTest_Failed", arg0);

        public static ATResourceString Ids_Config_PBXConnectionTest_FailedObj(object arg0)
            => new ATResourceString("TelephonySrvExport", "ids_config_PBXConnectionTest_Failed", arg0);

        /// <summary>
        /// The success text takes no arguments, so it is fetched with GetString like the other
        /// plain texts.
        /// </summary>
        public static string Ids_Config_PBXConnectionTest_Success => ATResourceServices.GetString("TelephonySrvExport", "ids_config_PBXConnectionTest_Success");
        public static ATResourceString Ids_Config_PBXConnectionTest_SuccessObj => new ATResourceString("TelephonySrvExport", "ids_config_PBXConnectionTest_Success");
        public static string Ids_LogCategory_CallInfoService => ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_CallInfoService");
        public static ATResourceString Ids_LogCategory_CallInfoServiceObj => new ATResourceString("TelephonySrvExport", "ids_LogCategory_CallInfoService");
        /// <summary>
        /// XCCInternal and FreeSwitchInternal are keys separate from their counterparts without the
        /// suffix. Each resolves its own text.
        /// </summary>
        public static string Ids_Create_XCCInternal => ATResourceServices.GetString("TelephonySrvExport", "ids_Create_XCCInternal");
        public static ATResourceString Ids_Create_XCCInternalObj => new ATResourceString("TelephonySrvExport", "ids_Create_XCCInternal");
        public static string Ids_PBXType_FreeSwitchInternal => ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_FreeSwitchInternal");
        public static ATResourceString Ids_PBXType_FreeSwitchInternalObj => new ATResourceString("TelephonySrvExport", "ids_PBXType_FreeSwitchInternal");
        public static string Ids_LogCategory_WebRTC => ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_WebRTC");
        public static ATResourceString Ids_LogCategory_WebRTCObj => new ATResourceString("TelephonySrvExport", "ids_LogCategory_WebRTC");
        /// <summary>
        /// State keys use a lowercase ids_state_ prefix while the property starts with State. Only
        /// the literal is passed on.
        /// </summary>
        public static string Ids_State_PBXLineDLANAuthentication => ATResourceServices.GetString("TelephonySrvExport", "ids_state_PBXLineDLANAuthentication");
        public static ATResourceString Ids_State_PBXLineDLANAuthenticationObj => new ATResourceString("TelephonySrvExport", "ids_state_PBXLineDLANAuthentication");
        public static string Ids_State_PBXLineSoftphoneNoClient => ATResourceServices.GetString("TelephonySrvExport", "ids_state_PBXLineSoftphoneNoClient");
        public static ATResourceString Ids_State_PBXLineSoftphoneNoClientObj => new ATResourceString("TelephonySrvExport", "ids_state_PBXLineSoftphoneNoClient");
        public static string Ids_SipGatewayType_Mitel5000 => ATResourceServices.GetString("TelephonySrvExport", "ids_SipGatewayType_Mitel5000");
        public static ATResourceString Ids_SipGatewayType_Mitel5000Obj => new ATResourceString("TelephonySrvExport", "ids_SipGatewayType_Mitel5000");
        /// <summary>
        /// From here the bundle name changes to TelephonyCltExport, so these keys are requested
        /// from a different bundle than every member above. Moving a key between the two groups
        /// means changing its bundle literal as well.
        /// </summary>
        public static string Ids_Ex_clt_TelephonyRemotingObjectFailed(object arg0)
            => ATResourceServices.Format("TelephonyCltExport", "ids_ex_clt_TelephonyRemotingObjectFailed", arg0);

        /// <summary>
        /// Captures the bundle TelephonyCltExport, the key and arg0 in a new ATResourceString,
        /// matching the string form above it.
        /// </summary>
        public static ATResourceString Ids_Ex_clt_TelephonyRemotingObjectFailedObj(object arg0)
            => new ATResourceString("TelephonyCltExport", "ids_ex_clt_TelephonyRemotingObjectFailed", arg0);

        /// <summary>
        /// Same shape as the remoting object message: one argument forwarded to Format under the
        /// TelephonyCltExport bundle, with its own key.
        /// </summary>
        public static string Ids_Ex_clt_TelephonyRemotingFailed(object arg0)
            => ATResourceServices.Format("TelephonyCltExport", "ids_ex_clt_TelephonyRemotingFailed", arg0);

        public static ATResourceString Ids_Ex_clt_TelephonyRemotingFailedObj(object arg0)
            => new ATResourceString("TelephonyCltExport", "ids_ex_clt_TelephonyRemotingFailed", arg0);

        /// <summary>
        /// Plain text from the TelephonyCltExport bundle, fetched with GetString on each read. Keys
        /// with the ids_ex_ prefix belong to this bundle here, not to TelephonySrvExport.
        /// </summary>
        public static string Ids_Ex_call_Idle => ATResourceServices.GetString("TelephonyCltExport", "ids_ex_call_Idle");
    }
}
