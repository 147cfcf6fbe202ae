/*
 * Exposes entries of the "TelephonySrvExport" resource set as static members of the partial ResX
 * class, so callers use a compiled member name instead of typing the key string. Most entries come
 * in pairs. The string member returns text at once, through ATResourceServices.GetString for
 * parameterless properties or ATResourceServices.Format for methods that take Object arguments.
 * The Obj member passes the same set name, key and arguments to a new ATResourceString. No state
 * is kept, so members can be called in any order. The key that is looked up is the literal, whose
 * casing can differ from the member name.
 */
using System;
using CALBEREL.Atlas.Resource;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// Resource access. Resource class with IntelliSense for resource keys.
    /// </summary>
    internal sealed partial class ResX
    {

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PBXLogMode_3Obj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXLogMode_3");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PBXLogMode_4 { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXLogMode_4"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PBXLogMode_4Obj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXLogMode_4");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Config_PBXPort { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_PBXPort"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Config_PBXPortObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_PBXPort");} }


		/// <summary>
		/// One-argument Obj form for the key "ids_log_config_ReloadAll". Because arg0 is typed
		/// Object, a value type such as an int is boxed before it reaches the ATResourceString
		/// constructor.
		/// </summary>
		public static ATResourceString Ids_Log_config_ReloadAllObj(Object arg0) { return new ATResourceString("TelephonySrvExport", "ids_log_config_ReloadAll", arg0);} 
		/// <summary>
		/// Uses the same key and argument as the Obj form above, but calls
		/// ATResourceServices.Format directly, so the text is produced during this call rather than
		/// handed back as an object.
		/// </summary>
		public static string Ids_Log_config_ReloadAll(Object arg0) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_config_ReloadAll", arg0); } 

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Config_DefaultPBXLineVarConfigName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_DefaultPBXLineVarConfigName"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Config_DefaultPBXLineVarConfigNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_DefaultPBXLineVarConfigName");} }


		/// <summary>
		/// Passes two arguments to the constructor in the order arg0, arg1. Swapping them at a call
		/// site changes which value fills which position, and nothing here checks their types.
		/// </summary>
		public static ATResourceString Ids_Log_config_DeleteObj(Object arg0, Object arg1) { return new ATResourceString("TelephonySrvExport", "ids_log_config_Delete", arg0, arg1);} 
		/// <summary>
		/// For example, Ids_Log_config_Delete(x, y) becomes
		/// ATResourceServices.Format("TelephonySrvExport", "ids_log_config_Delete", x, y). The key
		/// starts with a lowercase "ids", while the method name starts with "Ids".
		/// </summary>
		public static string Ids_Log_config_Delete(Object arg0, Object arg1) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_config_Delete", arg0, arg1); } 


		/// <summary>
		/// Four-argument pair for "ids_log_config_FireOnConfigChange". Both members list arg0
		/// through arg3 in the same order, so any change to the key or the argument list has to be
		/// made on both lines to keep them in step.
		/// </summary>
		public static ATResourceString Ids_Log_config_FireOnConfigChangeObj(Object arg0, Object arg1, Object arg2, Object arg3) { return new ATResourceString("TelephonySrvExport", "ids_log_config_FireOnConfigChange", arg0, arg1, arg2, arg3);} 
		/// <summary>
		/// Forwards all four values to ATResourceServices.Format in a single call. There is no
		/// try/catch here, so any exception thrown by that call reaches the caller.
		/// </summary>
		public static string Ids_Log_config_FireOnConfigChange(Object arg0, Object arg1, Object arg2, Object arg3) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_config_FireOnConfigChange", arg0, arg1, arg2, arg3); } 


		/// <summary>
		/// Obj form for "ids_log_config_InvalidVirtualLineAutoDelete" with two arguments. A new
		/// ATResourceString is created on every call, and this class caches nothing between calls.
		/// </summary>
		public static ATResourceString Ids_Log_config_InvalidVirtualLineAutoDeleteObj(Object arg0, Object arg1) { return new ATResourceString("TelephonySrvExport", "ids_log_config_InvalidVirtualLineAutoDelete", arg0, arg1);} 
		/// <summary>
		/// Text form of the same key with the same two arguments, so a caller can switch between
		/// this and the Obj form without changing what it passes.
		/// </summary>
		public static string Ids_Log_config_InvalidVirtualLineAutoDelete(Object arg0, Object arg1) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_config_InvalidVirtualLineAutoDelete", arg0, arg1); } 


		/// <summary>
		/// Three-argument Obj form for "ids_log_config_InvalidVirtualLineAutoDeleteFailed". This
		/// key differs from the two-argument key above only by the "Failed" suffix, and each key
		/// keeps its own argument count.
		/// </summary>
		public static ATResourceString Ids_Log_config_InvalidVirtualLineAutoDeleteFailedObj(Object arg0, Object arg1, Object arg2) { return new ATResourceString("TelephonySrvExport", "ids_log_config_InvalidVirtualLineAutoDeleteFailed", arg0, arg1, arg2);} 
		/// <summary>
		/// Passes arg0, arg1 and arg2 to Format without checking them. A null argument reaches
		/// ATResourceServices.Format unchanged.
		/// </summary>
		public static string Ids_Log_config_InvalidVirtualLineAutoDeleteFailed(Object arg0, Object arg1, Object arg2) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_config_InvalidVirtualLineAutoDeleteFailed", arg0, arg1, arg2); } 


		/// <summary>
		/// Two-argument Obj form for "ids_log_config_VersionUpdate". The set name and key are
		/// string literals, so a typo would only show up at lookup time, not at compile time.
		/// </summary>
		public static ATResourceString Ids_Log_config_VersionUpdateObj(Object arg0, Object arg1) { return new ATResourceString("TelephonySrvExport", "ids_log_config_VersionUpdate", arg0, arg1);} 
		/// <summary>
		/// Text form for "ids_log_config_VersionUpdate", taking the same two arguments in the same
		/// order as the Obj form.
		/// </summary>
		public static string Ids_Log_config_VersionUpdate(Object arg0, Object arg1) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_config_VersionUpdate", arg0, arg1); } 


		/// <summary>
		/// Three-argument Obj form for "ids_log_config_VersionUpdateFailed". This key takes one
		/// argument more than "ids_log_config_VersionUpdate", so each key is called with its own
		/// argument count.
		/// </summary>
		public static ATResourceString Ids_Log_config_VersionUpdateFailedObj(Object arg0, Object arg1, Object arg2) { return new ATResourceString("TelephonySrvExport", "ids_log_config_VersionUpdateFailed", arg0, arg1, arg2);} 
		/// <summary>
		/// Formats "ids_log_config_VersionUpdateFailed" immediately with arg0, arg1 and arg2,
		/// passed in declaration order.
		/// </summary>
		public static string Ids_Log_config_VersionUpdateFailed(Object arg0, Object arg1, Object arg2) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_config_VersionUpdateFailed", arg0, arg1, arg2); } 

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_RoleXSTelephonyAdminName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_roleXSTelephonyAdminName"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_RoleXSTelephonyAdminNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_roleXSTelephonyAdminName");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_RoleXSTelephonyAdminDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_roleXSTelephonyAdminDescr"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_RoleXSTelephonyAdminDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_roleXSTelephonyAdminDescr");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_RoleXSTelephonyLineOwnerName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_roleXSTelephonyLineOwnerName"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_RoleXSTelephonyLineOwnerNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_roleXSTelephonyLineOwnerName");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_RoleXSTelephonyLineOwnerDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_roleXSTelephonyLineOwnerDescr"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_RoleXSTelephonyLineOwnerDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_roleXSTelephonyLineOwnerDescr");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_RoleXSTelephonyLineMonitorName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_roleXSTelephonyLineMonitorName"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_RoleXSTelephonyLineMonitorNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_roleXSTelephonyLineMonitorName");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_RoleXSTelephonyLineMonitorDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_roleXSTelephonyLineMonitorDescr"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_RoleXSTelephonyLineMonitorDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_roleXSTelephonyLineMonitorDescr");} }


		/// <summary>
		/// Four-argument Obj form for "ids_log_StreamCfg". Unlike the parameterless entries, this
		/// is a method, because the arguments must be supplied on each call.
		/// </summary>
		public static ATResourceString Ids_Log_StreamCfgObj(Object arg0, Object arg1, Object arg2, Object arg3) { return new ATResourceString("TelephonySrvExport", "ids_log_StreamCfg", arg0, arg1, arg2, arg3);} 
		/// <summary>
		/// Returns Format("TelephonySrvExport", "ids_log_StreamCfg", arg0, arg1, arg2, arg3),
		/// producing the text at call time from the four values given.
		/// </summary>
		public static string Ids_Log_StreamCfg(Object arg0, Object arg1, Object arg2, Object arg3) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_StreamCfg", arg0, arg1, arg2, arg3); } 


		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PrivilegeAllAllowedDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_privilegeAllAllowedDescr"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PrivilegeAllAllowedDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_privilegeAllAllowedDescr");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PrivilegeAllAllowedName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_privilegeAllAllowedName"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PrivilegeAllAllowedNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_privilegeAllAllowedName");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PrivilegeSystemLineDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_privilegeSystemLineDescr"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PrivilegeSystemLineDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_privilegeSystemLineDescr");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PrivilegeSystemLineName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_privilegeSystemLineName"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PrivilegeSystemLineNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_privilegeSystemLineName");} }


		/// <summary>
		/// Two-argument Obj form for "ids_log_LineOutOfService". As elsewhere in this class, the
		/// arguments are passed through without inspection.
		/// </summary>
		public static ATResourceString Ids_Log_LineOutOfServiceObj(Object arg0, Object arg1) { return new ATResourceString("TelephonySrvExport", "ids_log_LineOutOfService", arg0, arg1);} 
		/// <summary>
		/// Text form for "ids_log_LineOutOfService". Each call goes through
		/// ATResourceServices.Format again, because no result is stored here.
		/// </summary>
		public static string Ids_Log_LineOutOfService(Object arg0, Object arg1) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_LineOutOfService", arg0, arg1); } 


		/// <summary>
		/// Obj form for "ids_log_LineClose" with two arguments, built in the same way as the other
		/// Obj methods: set name, key, then the arguments in order.
		/// </summary>
		public static ATResourceString Ids_Log_LineCloseObj(Object arg0, Object arg1) { return new ATResourceString("TelephonySrvExport", "ids_log_LineClose", arg0, arg1);} 
		/// <summary>
		/// Formats "ids_log_LineClose" at once from arg0 and arg1.
		/// </summary>
		public static string Ids_Log_LineClose(Object arg0, Object arg1) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_LineClose", arg0, arg1); } 


		/// <summary>
		/// Two-argument Obj form for "ids_log_PBXOutOfService". This key is separate from
		/// "ids_log_LineOutOfService", so the two members cannot be used in place of each other.
		/// </summary>
		public static ATResourceString Ids_Log_PBXOutOfServiceObj(Object arg0, Object arg1) { return new ATResourceString("TelephonySrvExport", "ids_log_PBXOutOfService", arg0, arg1);} 
		/// <summary>
		/// Text form for "ids_log_PBXOutOfService", using the same two arguments in the same order
		/// as the Obj form.
		/// </summary>
		public static string Ids_Log_PBXOutOfService(Object arg0, Object arg1) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_PBXOutOfService", arg0, arg1); } 


		/// <summary>
		/// One-argument Obj form for "ids_log_XccOutOfService". The member name keeps the key's
		/// "Xcc" spelling apart from the leading "Ids".
		/// </summary>
		public static ATResourceString Ids_Log_XccOutOfServiceObj(Object arg0) { return new ATResourceString("TelephonySrvExport", "ids_log_XccOutOfService", arg0);} 
		/// <summary>
		/// Formats "ids_log_XccOutOfService" with its single argument. Calling it twice makes two
		/// separate Format calls.
		/// </summary>
		public static string Ids_Log_XccOutOfService(Object arg0) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_XccOutOfService", arg0); } 


		/// <summary>
		/// Two-argument Obj form for "ids_log_PBXRestart". This is a different key from
		/// "ids_log_RestartPBX" further down, despite the similar words, so pick the member by its
		/// key.
		/// </summary>
		public static ATResourceString Ids_Log_PBXRestartObj(Object arg0, Object arg1) { return new ATResourceString("TelephonySrvExport", "ids_log_PBXRestart", arg0, arg1);} 
		/// <summary>
		/// Text form for "ids_log_PBXRestart", taking arg0 and arg1 in the same order as the Obj
		/// form.
		/// </summary>
		public static string Ids_Log_PBXRestart(Object arg0, Object arg1) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_PBXRestart", arg0, arg1); } 


		/// <summary>
		/// Three-argument Obj form for "ids_state_JobError", the error counterpart of
		/// "ids_state_Job". Both keys take three arguments.
		/// </summary>
		public static ATResourceString Ids_State_JobErrorObj(Object arg0, Object arg1, Object arg2) { return new ATResourceString("TelephonySrvExport", "ids_state_JobError", arg0, arg1, arg2);} 
		/// <summary>
		/// Formats "ids_state_JobError" from its three arguments at call time.
		/// </summary>
		public static string Ids_State_JobError(Object arg0, Object arg1, Object arg2) { return ATResourceServices.Format("TelephonySrvExport", "ids_state_JobError", arg0, arg1, arg2); } 


		/// <summary>
		/// Three-argument Obj form for "ids_state_Job". The key uses the "ids_state" prefix rather
		/// than "ids_log", and the lookup depends only on that literal.
		/// </summary>
		public static ATResourceString Ids_State_JobObj(Object arg0, Object arg1, Object arg2) { return new ATResourceString("TelephonySrvExport", "ids_state_Job", arg0, arg1, arg2);} 
		/// <summary>
		/// Text form for "ids_state_Job". Each argument is boxed if it is a value type, because all
		/// three parameters are typed Object.
		/// </summary>
		public static string Ids_State_Job(Object arg0, Object arg1, Object arg2) { return ATResourceServices.Format("TelephonySrvExport", "ids_state_Job", arg0, arg1, arg2); } 

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_State_JobExecute { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_state_JobExecute"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_State_JobExecuteObj { get { return new ATResourceString("TelephonySrvExport", "ids_state_JobExecute");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_State_JobQueued { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_state_JobQueued"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_State_JobQueuedObj { get { return new ATResourceString("TelephonySrvExport", "ids_state_JobQueued");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_State_NoJob { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_state_NoJob"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_State_NoJobObj { get { return new ATResourceString("TelephonySrvExport", "ids_state_NoJob");} }


		/// <summary>
		/// One-argument Obj form for "ids_log_Text". Whatever object the caller passes goes
		/// straight to the ATResourceString constructor.
		/// </summary>
		public static ATResourceString Ids_Log_TextObj(Object arg0) { return new ATResourceString("TelephonySrvExport", "ids_log_Text", arg0);} 
		/// <summary>
		/// Formats "ids_log_Text" with arg0. This is the one-argument string form that matches the
		/// Obj method above.
		/// </summary>
		public static string Ids_Log_Text(Object arg0) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_Text", arg0); } 


		/// <summary>
		/// One-argument Obj form for "ids_log_PBXDisabled", built as a new instance on each call.
		/// </summary>
		public static ATResourceString Ids_Log_PBXDisabledObj(Object arg0) { return new ATResourceString("TelephonySrvExport", "ids_log_PBXDisabled", arg0);} 
		/// <summary>
		/// Text form for "ids_log_PBXDisabled", passing its one argument to
		/// ATResourceServices.Format unchanged.
		/// </summary>
		public static string Ids_Log_PBXDisabled(Object arg0) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_PBXDisabled", arg0); } 

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Log_ServerReboot1 { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_log_ServerReboot1"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Log_ServerReboot1Obj { get { return new ATResourceString("TelephonySrvExport", "ids_log_ServerReboot1");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Log_ServerReboot2 { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_log_ServerReboot2"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Log_ServerReboot2Obj { get { return new ATResourceString("TelephonySrvExport", "ids_log_ServerReboot2");} }


		/// <summary>
		/// One-argument Obj form for "ids_create_PercentFinished". The argument is an Object, so
		/// this code does not check its range or type. Any value, for example 42 or 150, is passed
		/// on as given.
		/// </summary>
		public static ATResourceString Ids_Create_PercentFinishedObj(Object arg0) { return new ATResourceString("TelephonySrvExport", "ids_create_PercentFinished", arg0);} 
		/// <summary>
		/// Formats "ids_create_PercentFinished" at once with the value passed in. The shown code
		/// does no rounding or clamping.
		/// </summary>
		public static string Ids_Create_PercentFinished(Object arg0) { return ATResourceServices.Format("TelephonySrvExport", "ids_create_PercentFinished", arg0); } 

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Create_NeverCalled { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_create_NeverCalled"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Create_NeverCalledObj { get { return new ATResourceString("TelephonySrvExport", "ids_create_NeverCalled");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Create_FinishedError { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_create_FinishedError"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Create_FinishedErrorObj { get { return new ATResourceString("TelephonySrvExport", "ids_create_FinishedError");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Create_FinishedSuccess { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_create_FinishedSuccess"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Create_FinishedSuccessObj { get { return new ATResourceString("TelephonySrvExport", "ids_create_FinishedSuccess");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Create_Canceled { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_create_Canceled"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Create_CanceledObj { get { return new ATResourceString("TelephonySrvExport", "ids_create_Canceled");} }


		/// <summary>
		/// One-argument Obj form for "ids_create_Error". It has a parameter, unlike the
		/// parameterless "ids_create_FinishedError" property above, and each member uses its own
		/// key.
		/// </summary>
		public static ATResourceString Ids_Create_ErrorObj(Object arg0) { return new ATResourceString("TelephonySrvExport", "ids_create_Error", arg0);} 
		/// <summary>
		/// Text form for "ids_create_Error", formatted from arg0 during the call.
		/// </summary>
		public static string Ids_Create_Error(Object arg0) { return ATResourceServices.Format("TelephonySrvExport", "ids_create_Error", arg0); } 


		/// <summary>
		/// Five-argument Obj form for "ids_create_Info", the largest argument list in this file.
		/// All five values go to the constructor in order, arg0 through arg4.
		/// </summary>
		public static ATResourceString Ids_Create_InfoObj(Object arg0, Object arg1, Object arg2, Object arg3, Object arg4) { return new ATResourceString("TelephonySrvExport", "ids_create_Info", arg0, arg1, arg2, arg3, arg4);} 
		/// <summary>
		/// Passes the key and all five arguments to ATResourceServices.Format in one call, in the
		/// same order as the Obj form, so the two stay interchangeable.
		/// </summary>
		public static string Ids_Create_Info(Object arg0, Object arg1, Object arg2, Object arg3, Object arg4) { return ATResourceServices.Format("TelephonySrvExport", "ids_create_Info", arg0, arg1, arg2, arg3, arg4); } 


		/// <summary>
		/// Two-argument Obj form for "ids_create_Started".
		/// </summary>
		public static ATResourceString Ids_Create_StartedObj(Object arg0, Object arg1) { return new ATResourceString("TelephonySrvExport", "ids_create_Started", arg0, arg1);} 
		/// <summary>
		/// Formats "ids_create_Started" from arg0 and arg1 at call time.
		/// </summary>
		public static string Ids_Create_Started(Object arg0, Object arg1) { return ATResourceServices.Format("TelephonySrvExport", "ids_create_Started", arg0, arg1); } 


		/// <summary>
		/// One-argument Obj form for "ids_create_InfoCSTA". This is a separate key from the
		/// five-argument "ids_create_Info", with its own argument count.
		/// </summary>
		public static ATResourceString Ids_Create_InfoCSTAObj(Object arg0) { return new ATResourceString("TelephonySrvExport", "ids_create_InfoCSTA", arg0);} 
		/// <summary>
		/// Text form for "ids_create_InfoCSTA", producing the string immediately from its single
		/// argument.
		/// </summary>
		public static string Ids_Create_InfoCSTA(Object arg0) { return ATResourceServices.Format("TelephonySrvExport", "ids_create_InfoCSTA", arg0); } 


		/// <summary>
		/// One-argument Obj form for "ids_create_InfoTAPI". It has the same shape as the "InfoCSTA"
		/// member above, but a different key.
		/// </summary>
		public static ATResourceString Ids_Create_InfoTAPIObj(Object arg0) { return new ATResourceString("TelephonySrvExport", "ids_create_InfoTAPI", arg0);} 
		/// <summary>
		/// Formats "ids_create_InfoTAPI" with arg0. No value is shared with the "InfoCSTA" member;
		/// each call works on its own.
		/// </summary>
		public static string Ids_Create_InfoTAPI(Object arg0) { return ATResourceServices.Format("TelephonySrvExport", "ids_create_InfoTAPI", arg0); } 

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_DateTime { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_DateTime"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_DateTimeObj { get { return new ATResourceString("TelephonySrvExport", "ids_DateTime");} }


		/// <summary>
		/// Two-argument Obj form for "ids_log_RestartPBX". Keep it distinct from
		/// "ids_log_PBXRestart" above: the word order in the key decides which entry is read.
		/// </summary>
		public static ATResourceString Ids_Log_RestartPBXObj(Object arg0, Object arg1) { return new ATResourceString("TelephonySrvExport", "ids_log_RestartPBX", arg0, arg1);} 
		/// <summary>
		/// Text form for "ids_log_RestartPBX", taking arg0 and arg1 in the same order as the Obj
		/// form.
		/// </summary>
		public static string Ids_Log_RestartPBX(Object arg0, Object arg1) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_RestartPBX", arg0, arg1); } 


		/// <summary>
		/// Two-argument Obj form for "ids_log_RestartPBXLine". This key extends
		/// "ids_log_RestartPBX" with "Line" and is looked up as a separate entry.
		/// </summary>
		public static ATResourceString Ids_Log_RestartPBXLineObj(Object arg0, Object arg1) { return new ATResourceString("TelephonySrvExport", "ids_log_RestartPBXLine", arg0, arg1);} 
		/// <summary>
		/// Formats "ids_log_RestartPBXLine" from its two arguments.
		/// </summary>
		public static string Ids_Log_RestartPBXLine(Object arg0, Object arg1) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_RestartPBXLine", arg0, arg1); } 

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Log_ClientIdentityChanged { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_log_ClientIdentityChanged"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Log_ClientIdentityChangedObj { get { return new ATResourceString("TelephonySrvExport", "ids_log_ClientIdentityChanged");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Log_ClientKeepAliveTimeout { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_log_ClientKeepAliveTimeout"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Log_ClientKeepAliveTimeoutObj { get { return new ATResourceString("TelephonySrvExport", "ids_log_ClientKeepAliveTimeout");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Log_ClientSocketClosed { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_log_ClientSocketClosed"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Log_ClientSocketClosedObj { get { return new ATResourceString("TelephonySrvExport", "ids_log_ClientSocketClosed");} }


		/// <summary>
		/// One-argument Obj form for "ids_log_ClientConnected". The related client entries nearby
		/// are parameterless properties, but this key takes an argument.
		/// </summary>
		public static ATResourceString Ids_Log_ClientConnectedObj(Object arg0) { return new ATResourceString("TelephonySrvExport", "ids_log_ClientConnected", arg0);} 
		/// <summary>
		/// Text form for "ids_log_ClientConnected", formatted with arg0 during the call.
		/// </summary>
		public static string Ids_Log_ClientConnected(Object arg0) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_ClientConnected", arg0); } 


		/// <summary>
		/// Two-argument Obj form for "ids_log_ClientConnectedNoLicense". It takes one argument more
		/// than "ids_log_ClientConnected", so the two cannot be swapped without changing the call.
		/// </summary>
		public static ATResourceString Ids_Log_ClientConnectedNoLicenseObj(Object arg0, Object arg1) { return new ATResourceString("TelephonySrvExport", "ids_log_ClientConnectedNoLicense", arg0, arg1);} 
		/// <summary>
		/// Formats "ids_log_ClientConnectedNoLicense" immediately from arg0 and arg1.
		/// </summary>
		public static string Ids_Log_ClientConnectedNoLicense(Object arg0, Object arg1) { return ATResourceServices.Format("TelephonySrvExport", "ids_log_ClientConnectedNoLicense", arg0, arg1); } 

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_Log_ClientDisconnected { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_log_ClientDisconnected"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_Log_ClientDisconnectedObj { get { return new ATResourceString("TelephonySrvExport", "ids_log_ClientDisconnected");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_MoreThenOneUserWithSameLineFound { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_MoreThenOneUserWithSameLineFound"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_MoreThenOneUserWithSameLineFoundObj { get { return new ATResourceString("TelephonySrvExport", "ids_MoreThenOneUserWithSameLineFound");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PBXType_MXP { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_MXP"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PBXType_MXPObj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_MXP");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PBXType_OpenScape { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_OpenScape"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PBXType_OpenScapeObj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_OpenScape");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PBXType_TR87_Nortel_CS1000 { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_TR87_Nortel_CS1000"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PBXType_TR87_Nortel_CS1000Obj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_TR87_Nortel_CS1000");} }


		/// <summary>
		/// One-argument Obj form for "ids_state_PBXConfigErrors", set among the parameterless PBX
		/// type properties. It is a method because its key takes an argument.
		/// </summary>
		public static ATResourceString Ids_State_PBXConfigErrorsObj(Object arg0) { return new ATResourceString("TelephonySrvExport", "ids_state_PBXConfigErrors", arg0);} 
		/// <summary>
		/// Text form for "ids_state_PBXConfigErrors". Its single Object argument goes to
		/// ATResourceServices.Format without conversion.
		/// </summary>
		public static string Ids_State_PBXConfigErrors(Object arg0) { return ATResourceServices.Format("TelephonySrvExport", "ids_state_PBXConfigErrors", arg0); } 

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PBXType_TR87_Nortel_CS2000 { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_TR87_Nortel_CS2000"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PBXType_TR87_Nortel_CS2000Obj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_TR87_Nortel_CS2000");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PBXType_Avaya { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_Avaya"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PBXType_AvayaObj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_Avaya");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PBXType_CA4000 { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_CA4000"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PBXType_CA4000Obj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_CA4000");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PBXType_Cisco { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_Cisco"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PBXType_CiscoObj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_Cisco");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PBXType_Telcat { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_Telcat"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PBXType_TelcatObj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_Telcat");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PBXType_AlcatelOXE { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_AlcatelOXE"); } }
		/// <summary>
		/// Resource access. 
		/// </summary>
		public static ATResourceString Ids_PBXType_AlcatelOXEObj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_AlcatelOXE");} }

		/// <summary>
		/// Resource access. 
		/// </summary>
		public static string Ids_PBXType_AlcatelOXO { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_AlcatelOXO"); } }

    }
}
