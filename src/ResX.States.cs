/*
 * Exposes texts from the "TelephonySrvExport" resource table as static members of ResX, each tied
 * to one fixed key string. Every text comes in two forms. The plain member asks ATResourceServices
 * for the text on each call: GetString for keys without arguments, Format for keys with arguments.
 * The Obj member builds a new ATResourceString from the same table name, key and arguments
 * instead. The members hold no state and share only the table name, so they can be called in any
 * order and from any caller.
 */
namespace CALBEREL.Atlas.Telephony {
    internal sealed partial class ResX {
        
        /// <summary>
        /// The lookup uses only the literal key "ids_LogCategory_ModuleDescr", never the property
        /// name. Renaming the property is harmless, but editing the key string must be matched in
        /// the resource table.
        /// </summary>
        public static string Ids_LogCategory_ModuleDescr {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_ModuleDescr");
            }
        }
        
        /// <summary>
        /// This getter runs new on every access, so two reads return two distinct ATResourceString
        /// objects even though table and key are equal. Code that needs to compare them must not
        /// rely on reference equality.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_LogCategory_ModuleDescrObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_LogCategory_ModuleDescr");
            }
        }
        
        /// <summary>
        /// Same shape as the module description; only the key differs. A plain member and its Obj
        /// twin must keep identical key strings, or the two forms will show different texts.
        /// </summary>
        public static string Ids_LogCategory_ClientDescr {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_ClientDescr");
            }
        }
        
        /// <summary>
        /// Mirrors Ids_LogCategory_ClientDescr with the same table and key, handing them to the
        /// constructor instead of resolving a string here.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_LogCategory_ClientDescrObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_LogCategory_ClientDescr");
            }
        }
        
        /// <summary>
        /// Reads "ids_LogCategory_SecurityDescr" on every access; callers that need the text
        /// repeatedly and want one lookup must keep the returned string themselves.
        /// </summary>
        public static string Ids_LogCategory_SecurityDescr {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_SecurityDescr");
            }
        }
        
        /// <summary>
        /// Each access yields a new object carrying the table name and
        /// "ids_LogCategory_SecurityDescr".
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_LogCategory_SecurityDescrObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_LogCategory_SecurityDescr");
            }
        }
        
        /// <summary>
        /// Key is "ids_LogCategory_PBXModuleDescr"; the PBX part sits inside the key, so it must be
        /// spelled in the same case in the resource table.
        /// </summary>
        public static string Ids_LogCategory_PBXModuleDescr {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_PBXModuleDescr");
            }
        }
        
        /// <summary>
        /// Obj twin of Ids_LogCategory_PBXModuleDescr; same table, same key, new instance per read.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_LogCategory_PBXModuleDescrObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_LogCategory_PBXModuleDescr");
            }
        }
        
        /// <summary>
        /// Resolves "ids_LogCategory_ConfigDescr" through GetString with no arguments, so the
        /// stored text is returned as it is, with nothing substituted.
        /// </summary>
        public static string Ids_LogCategory_ConfigDescr {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_ConfigDescr");
            }
        }
        
        /// <summary>
        /// Builds a new ATResourceString for the configuration description key, with no arguments.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_LogCategory_ConfigDescrObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_LogCategory_ConfigDescr");
            }
        }
        
        /// <summary>
        /// Unlike the keys above, this key and the next three log-category keys do not end in
        /// "Descr". The key text is used exactly as written, so no suffix pattern can be assumed
        /// when adding entries.
        /// </summary>
        public static string Ids_LogCategory_AuxSrvEvents {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_AuxSrvEvents");
            }
        }
        
        /// <summary>
        /// Obj twin of Ids_LogCategory_AuxSrvEvents, with the key repeated verbatim.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_LogCategory_AuxSrvEventsObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_LogCategory_AuxSrvEvents");
            }
        }
        
        /// <summary>
        /// Resolves "ids_LogCategory_NameSearch" on each get; no arguments are passed.
        /// </summary>
        public static string Ids_LogCategory_NameSearch {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_NameSearch");
            }
        }
        
        /// <summary>
        /// Fresh ATResourceString for the name-search category key on every access.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_LogCategory_NameSearchObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_LogCategory_NameSearch");
            }
        }
        
        /// <summary>
        /// Reads the "ids_LogCategory_PBXControl" entry; like all properties here, it is a
        /// read-only getter with no setter.
        /// </summary>
        public static string Ids_LogCategory_PBXControl {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_PBXControl");
            }
        }
        
        /// <summary>
        /// Obj twin of Ids_LogCategory_PBXControl.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_LogCategory_PBXControlObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_LogCategory_PBXControl");
            }
        }
        
        /// <summary>
        /// Last of the log-category keys, "ids_LogCategory_CreateLines". New keys in this group
        /// need both a plain member and an Obj member to keep the pairing used throughout the
        /// class.
        /// </summary>
        public static string Ids_LogCategory_CreateLines {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_LogCategory_CreateLines");
            }
        }
        
        /// <summary>
        /// Constructs the object form of the create-lines category text.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_LogCategory_CreateLinesObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_LogCategory_CreateLines");
            }
        }
        
        /// <summary>
        /// This key has no LogCategory segment ("ids_ModuleDisplayName"), so it is looked up
        /// independently of the category entries above.
        /// </summary>
        public static string Ids_ModuleDisplayName {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_ModuleDisplayName");
            }
        }
        
        /// <summary>
        /// Obj twin of Ids_ModuleDisplayName, with the same table and key.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_ModuleDisplayNameObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_ModuleDisplayName");
            }
        }
        
        /// <summary>
        /// Resolves "ids_ModuleDescr", a different key from "ids_LogCategory_ModuleDescr" at the
        /// top, although the names are close. Picking the wrong one yields the other text without
        /// any error here.
        /// </summary>
        public static string Ids_ModuleDescr {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_ModuleDescr");
            }
        }
        
        /// <summary>
        /// New ATResourceString for "ids_ModuleDescr" per read.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_ModuleDescrObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_ModuleDescr");
            }
        }
        
        /// <summary>
        /// The first member with arguments, so it is a method, not a property, and it calls Format
        /// instead of GetString. The property name starts "Ids_Log_" but the key starts lowercase
        /// "ids_log_"; only the key reaches the lookup. arg0 and arg1 are passed in that order
        /// after table and key, so swapping them at a call site swaps their positions in the
        /// result. Both are typed object, so value types are boxed.
        /// </summary>
        public static string Ids_Log_PhoneCmdProxyStart(object arg0, object arg1) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_log_PhoneCmdProxyStart", arg0, arg1);
        }
        
        /// <summary>
        /// Passes the same two arguments in the same order to the ATResourceString constructor
        /// instead of calling Format.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Log_PhoneCmdProxyStartObj(object arg0, object arg1) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_log_PhoneCmdProxyStart", arg0, arg1);
        }
        
        /// <summary>
        /// Two-argument Format call for "ids_log_ExecuteJob"; for example, Ids_Log_ExecuteJob(a, b)
        /// becomes Format("TelephonySrvExport", "ids_log_ExecuteJob", a, b).
        /// </summary>
        public static string Ids_Log_ExecuteJob(object arg0, object arg1) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_log_ExecuteJob", arg0, arg1);
        }
        
        /// <summary>
        /// Obj twin of Ids_Log_ExecuteJob; a and b are handed to the constructor in the same order.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Log_ExecuteJobObj(object arg0, object arg1) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_log_ExecuteJob", arg0, arg1);
        }
        
        /// <summary>
        /// Each "ids_job_*" member in this group takes exactly one argument. For example,
        /// Ids_Job_PBXAdd(x) becomes Format("TelephonySrvExport", "ids_job_PBXAdd", x).
        /// </summary>
        public static string Ids_Job_PBXAdd(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_PBXAdd", arg0);
        }
        
        /// <summary>
        /// Single-argument object form for the PBX-add job text.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_PBXAddObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_PBXAdd", arg0);
        }
        
        /// <summary>
        /// One-argument Format call for "ids_job_PBXStart"; nothing is checked or converted before
        /// the argument is forwarded.
        /// </summary>
        public static string Ids_Job_PBXStart(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_PBXStart", arg0);
        }
        
        /// <summary>
        /// Object form for the PBX-start job text; a new instance per call.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_PBXStartObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_PBXStart", arg0);
        }
        
        /// <summary>
        /// Forwards its single argument with the key "ids_job_PBXUpdate".
        /// </summary>
        public static string Ids_Job_PBXUpdate(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_PBXUpdate", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_PBXUpdateObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_PBXUpdate", arg0);
        }
        
        /// <summary>
        /// Forwards its single argument with the key "ids_job_PBXRemove".
        /// </summary>
        public static string Ids_Job_PBXRemove(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_PBXRemove", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_PBXRemoveObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_PBXRemove", arg0);
        }
        
        /// <summary>
        /// Forwards its single argument with the key "ids_job_PBXStop".
        /// </summary>
        public static string Ids_Job_PBXStop(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_PBXStop", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_PBXStopObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_PBXStop", arg0);
        }
        
        /// <summary>
        /// Client jobs follow the same one-argument pattern. The argument goes to Format exactly as
        /// received, including null, and what Format does with null is decided there, not here.
        /// </summary>
        public static string Ids_Job_ClientConnect(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_ClientConnect", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_ClientConnectObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_ClientConnect", arg0);
        }
        
        /// <summary>
        /// Disconnect counterpart of Ids_Job_ClientConnect, with key "ids_job_ClientDisconnect".
        /// </summary>
        public static string Ids_Job_ClientDisconnect(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_ClientDisconnect", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_ClientDisconnectObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_ClientDisconnect", arg0);
        }
        
        /// <summary>
        /// First of six virtual-line job keys (Add, Remove, Update, Init, Deinit). The keys differ
        /// only in their final word, so a typo there silently selects another entry or a missing
        /// one.
        /// </summary>
        public static string Ids_Job_VirtualLineAdd(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_VirtualLineAdd", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_VirtualLineAddObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_VirtualLineAdd", arg0);
        }
        
        /// <summary>
        /// Single-argument removal text for a virtual line.
        /// </summary>
        public static string Ids_Job_VirtualLineRemove(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_VirtualLineRemove", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_VirtualLineRemoveObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_VirtualLineRemove", arg0);
        }
        
        /// <summary>
        /// Single-argument update text for a virtual line.
        /// </summary>
        public static string Ids_Job_VirtualLineUpdate(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_VirtualLineUpdate", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_VirtualLineUpdateObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_VirtualLineUpdate", arg0);
        }
        
        /// <summary>
        /// Init text; paired with Ids_Job_VirtualLineDeinit below, which uses a separate key.
        /// </summary>
        public static string Ids_Job_VirtualLineInit(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_VirtualLineInit", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_VirtualLineInitObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_VirtualLineInit", arg0);
        }
        
        /// <summary>
        /// Deinit text, key "ids_job_VirtualLineDeinit".
        /// </summary>
        public static string Ids_Job_VirtualLineDeinit(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_VirtualLineDeinit", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_VirtualLineDeinitObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_VirtualLineDeinit", arg0);
        }
        
        /// <summary>
        /// Line jobs (Open, Close, Update) use the keys "ids_job_Line*", distinct from the
        /// "ids_job_VirtualLine*" keys above even though both contain "Line".
        /// </summary>
        public static string Ids_Job_LineOpen(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_LineOpen", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_LineOpenObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_LineOpen", arg0);
        }
        
        /// <summary>
        /// Close text for a line, one argument.
        /// </summary>
        public static string Ids_Job_LineClose(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_LineClose", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_LineCloseObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_LineClose", arg0);
        }
        
        /// <summary>
        /// Update text for a line; not the same key as Ids_Job_VirtualLineUpdate.
        /// </summary>
        public static string Ids_Job_LineUpdate(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_LineUpdate", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_LineUpdateObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_LineUpdate", arg0);
        }
        
        /// <summary>
        /// Error-stop job text, one argument, key "ids_job_ErrorStop".
        /// </summary>
        public static string Ids_Job_ErrorStop(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_job_ErrorStop", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Job_ErrorStopObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_job_ErrorStop", arg0);
        }
        
        /// <summary>
        /// This heading takes one argument and so is a method. The later headings
        /// Ids_State_PBXLineHeading, Ids_State_Module_Heading and Ids_State_Events_Heading take
        /// none and are properties.
        /// </summary>
        public static string Ids_State_PBXHeading(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_PBXHeading", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBXHeadingObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBXHeading", arg0);
        }
        
        /// <summary>
        /// The PBX state keys differ in argument count: "ids_state_PBX" takes 1, PBX1 takes 4, PBX2
        /// takes 3 and PBX3 takes 2. A call must use the method whose parameter list matches the
        /// key.
        /// </summary>
        public static string Ids_State_PBX(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_PBX", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBXObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBX", arg0);
        }
        
        /// <summary>
        /// Forwards four arguments in order. For example, Ids_State_PBX1(a, b, c, d) becomes
        /// Format(table, "ids_state_PBX1", a, b, c, d), with a first.
        /// </summary>
        public static string Ids_State_PBX1(object arg0, object arg1, object arg2, object arg3) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_PBX1", arg0, arg1, arg2, arg3);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBX1Obj(object arg0, object arg1, object arg2, object arg3) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBX1", arg0, arg1, arg2, arg3);
        }
        
        /// <summary>
        /// Three-argument variant; arg0, arg1 and arg2 go to Format in that order.
        /// </summary>
        public static string Ids_State_PBX2(object arg0, object arg1, object arg2) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_PBX2", arg0, arg1, arg2);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBX2Obj(object arg0, object arg1, object arg2) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBX2", arg0, arg1, arg2);
        }
        
        /// <summary>
        /// Two-argument variant, key "ids_state_PBX3".
        /// </summary>
        public static string Ids_State_PBX3(object arg0, object arg1) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_PBX3", arg0, arg1);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBX3Obj(object arg0, object arg1) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBX3", arg0, arg1);
        }
        
        /// <summary>
        /// One argument for the PBX type line, key "ids_state_PBXType".
        /// </summary>
        public static string Ids_State_PBXType(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_PBXType", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBXTypeObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBXType", arg0);
        }
        
        /// <summary>
        /// No arguments, so this is a property resolved through GetString rather than Format.
        /// </summary>
        public static string Ids_State_PBXLineHeading {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_state_PBXLineHeading");
            }
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBXLineHeadingObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBXLineHeading");
            }
        }
        
        /// <summary>
        /// Four arguments forwarded in order for "ids_state_PBXLine1", matching the arity of
        /// Ids_State_PBX1.
        /// </summary>
        public static string Ids_State_PBXLine1(object arg0, object arg1, object arg2, object arg3) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_PBXLine1", arg0, arg1, arg2, arg3);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBXLine1Obj(object arg0, object arg1, object arg2, object arg3) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBXLine1", arg0, arg1, arg2, arg3);
        }
        
        /// <summary>
        /// Two client state keys, each with one argument; Client1 and Client2 are separate entries,
        /// not one entry with a count.
        /// </summary>
        public static string Ids_State_Client1(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_Client1", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_Client1Obj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_Client1", arg0);
        }
        
        /// <summary>
        /// Second client state entry, key "ids_state_Client2".
        /// </summary>
        public static string Ids_State_Client2(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_Client2", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_Client2Obj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_Client2", arg0);
        }
        
        /// <summary>
        /// This key uses an underscore before Heading ("ids_state_Module_Heading"), unlike
        /// "ids_state_PBXLineHeading". Keys must be copied exactly, not rebuilt from a naming
        /// scheme.
        /// </summary>
        public static string Ids_State_Module_Heading {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_state_Module_Heading");
            }
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_Module_HeadingObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_Module_Heading");
            }
        }
        
        /// <summary>
        /// Three arguments forwarded in order for the module state line.
        /// </summary>
        public static string Ids_State_Module(object arg0, object arg1, object arg2) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_Module", arg0, arg1, arg2);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_ModuleObj(object arg0, object arg1, object arg2) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_Module", arg0, arg1, arg2);
        }
        
        /// <summary>
        /// Argument-free heading for the events section, key "ids_state_Events_Heading".
        /// </summary>
        public static string Ids_State_Events_Heading {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_state_Events_Heading");
            }
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_Events_HeadingObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_Events_Heading");
            }
        }
        
        /// <summary>
        /// Two-argument events entry; Events1 and Events2 take the same number of arguments but use
        /// separate keys.
        /// </summary>
        public static string Ids_State_Events1(object arg0, object arg1) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_Events1", arg0, arg1);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_Events1Obj(object arg0, object arg1) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_Events1", arg0, arg1);
        }
        
        /// <summary>
        /// Second events entry, arg0 then arg1.
        /// </summary>
        public static string Ids_State_Events2(object arg0, object arg1) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_Events2", arg0, arg1);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_Events2Obj(object arg0, object arg1) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_Events2", arg0, arg1);
        }
        
        /// <summary>
        /// One argument for the client thread pool line.
        /// </summary>
        public static string Ids_State_ClientThreadPool(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_ClientThreadPool", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_ClientThreadPoolObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_ClientThreadPool", arg0);
        }
        
        /// <summary>
        /// The next four members each take one argument. The value is boxed and passed unchanged,
        /// so any formatting of counts, times or durations happens in Format or later, not here.
        /// </summary>
        public static string Ids_State_Starts(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_Starts", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_StartsObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_Starts", arg0);
        }
        
        /// <summary>
        /// One argument forwarded for the "ids_state_PBXCrash" entry.
        /// </summary>
        public static string Ids_State_PBXCrash(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_PBXCrash", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBXCrashObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBXCrash", arg0);
        }
        
        /// <summary>
        /// Start-time line; the argument is forwarded as given.
        /// </summary>
        public static string Ids_State_StartTime(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_StartTime", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_StartTimeObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_StartTime", arg0);
        }
        
        /// <summary>
        /// Run-time line; the argument is forwarded as given.
        /// </summary>
        public static string Ids_State_RunTime(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_RunTime", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_RunTimeObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_RunTime", arg0);
        }
        
        /// <summary>
        /// Two arguments, passed in the order arg0, arg1 for "ids_state_Version".
        /// </summary>
        public static string Ids_State_Version(object arg0, object arg1) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_Version", arg0, arg1);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_VersionObj(object arg0, object arg1) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_Version", arg0, arg1);
        }
        
        /// <summary>
        /// No-argument text for the driver line; compare Ids_State_PBXDriverMissing below, which is
        /// a separate key.
        /// </summary>
        public static string Ids_State_PBXDriver {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_state_PBXDriver");
            }
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBXDriverObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBXDriver");
            }
        }
        
        /// <summary>
        /// Two-argument patch line, key "ids_state_Patch".
        /// </summary>
        public static string Ids_State_Patch(object arg0, object arg1) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_Patch", arg0, arg1);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PatchObj(object arg0, object arg1) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_Patch", arg0, arg1);
        }
        
        /// <summary>
        /// Argument-free text under its own key "ids_state_PBXDriverMissing".
        /// </summary>
        public static string Ids_State_PBXDriverMissing {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_state_PBXDriverMissing");
            }
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBXDriverMissingObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBXDriverMissing");
            }
        }
        
        /// <summary>
        /// Main virtual-line state line with two arguments; Main and More are different keys with
        /// the same arity.
        /// </summary>
        public static string Ids_State_VirtualLineMain(object arg0, object arg1) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_VirtualLineMain", arg0, arg1);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_VirtualLineMainObj(object arg0, object arg1) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_VirtualLineMain", arg0, arg1);
        }
        
        /// <summary>
        /// Second virtual-line line, two arguments in order.
        /// </summary>
        public static string Ids_State_VirtualLineMore(object arg0, object arg1) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_VirtualLineMore", arg0, arg1);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_VirtualLineMoreObj(object arg0, object arg1) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_VirtualLineMore", arg0, arg1);
        }
        
        /// <summary>
        /// One-argument remote line for a virtual line.
        /// </summary>
        public static string Ids_State_VirtualLineRemote(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_VirtualLineRemote", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_VirtualLineRemoteObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_VirtualLineRemote", arg0);
        }
        
        /// <summary>
        /// The static and dynamic type texts are properties without arguments; the caller picks one
        /// of the two keys.
        /// </summary>
        public static string Ids_State_VirtualLineTypeStatic {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_state_VirtualLineTypeStatic");
            }
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_VirtualLineTypeStaticObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_VirtualLineTypeStatic");
            }
        }
        
        /// <summary>
        /// Dynamic counterpart of Ids_State_VirtualLineTypeStatic.
        /// </summary>
        public static string Ids_State_VirtualLineTypeDynamic {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_state_VirtualLineTypeDynamic");
            }
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_VirtualLineTypeDynamicObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_VirtualLineTypeDynamic");
            }
        }
        
        /// <summary>
        /// Two-argument usage line, arg0 before arg1.
        /// </summary>
        public static string Ids_State_VirtualLineUsage(object arg0, object arg1) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_VirtualLineUsage", arg0, arg1);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_VirtualLineUsageObj(object arg0, object arg1) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_VirtualLineUsage", arg0, arg1);
        }
        
        /// <summary>
        /// One-argument calls line for a PBX line.
        /// </summary>
        public static string Ids_State_PBXLineCalls(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_PBXLineCalls", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBXLineCallsObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBXLineCalls", arg0);
        }
        
        /// <summary>
        /// One-argument flags line; the flag value is passed as an object and not interpreted here.
        /// </summary>
        public static string Ids_State_PBXLineFlags(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_state_PBXLineFlags", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_State_PBXLineFlagsObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_state_PBXLineFlags", arg0);
        }
        
        /// <summary>
        /// Log message keys resume here with the "ids_log_" prefix; shutdown takes one argument.
        /// </summary>
        public static string Ids_Log_Shutdown(object arg0) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_log_Shutdown", arg0);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Log_ShutdownObj(object arg0) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_log_Shutdown", arg0);
        }
        
        /// <summary>
        /// Two-argument file-logging message, forwarded in order.
        /// </summary>
        public static string Ids_Log_FileLogging(object arg0, object arg1) {
            return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonySrvExport", "ids_log_FileLogging", arg0, arg1);
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_Log_FileLoggingObj(object arg0, object arg1) {
            return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_log_FileLogging", arg0, arg1);
        }
        
        /// <summary>
        /// The right-configuration keys start with lowercase "ids_rightConfig" while the properties
        /// start with "Ids_RightConfig". Enumerate, Write and Read each have a Name key and a Descr
        /// key.
        /// </summary>
        public static string Ids_RightConfigEnumerateName {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_rightConfigEnumerateName");
            }
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_RightConfigEnumerateNameObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_rightConfigEnumerateName");
            }
        }
        
        /// <summary>
        /// Description key matching Ids_RightConfigEnumerateName; both are argument-free.
        /// </summary>
        public static string Ids_RightConfigEnumerateDescr {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_rightConfigEnumerateDescr");
            }
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_RightConfigEnumerateDescrObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_rightConfigEnumerateDescr");
            }
        }
        
        /// <summary>
        /// Name text under the key "ids_rightConfigWriteName".
        /// </summary>
        public static string Ids_RightConfigWriteName {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_rightConfigWriteName");
            }
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_RightConfigWriteNameObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_rightConfigWriteName");
            }
        }
        
        /// <summary>
        /// Description text under the key "ids_rightConfigWriteDescr".
        /// </summary>
        public static string Ids_RightConfigWriteDescr {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_rightConfigWriteDescr");
            }
        }
        
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_RightConfigWriteDescrObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_rightConfigWriteDescr");
            }
        }
        
        /// <summary>
        /// Name text under the key "ids_rightConfigReadName". No Read description member appears in
        /// this class, so callers have only the name for this right.
        /// </summary>
        public static string Ids_RightConfigReadName {
            get {
                return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonySrvExport", "ids_rightConfigReadName");
            }
        }
        
        /// <summary>
        /// Obj twin of Ids_RightConfigReadName, the last member in the class; a new instance per
        /// access like every other Obj member.
        /// </summary>
        public static CALBEREL.Atlas.Resource.ATResourceString Ids_RightConfigReadNameObj {
            get {
                return new CALBEREL.Atlas.Resource.ATResourceString("TelephonySrvExport", "ids_rightConfigReadName");
            }
        }
    }
}
