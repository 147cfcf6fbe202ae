namespace CALBEREL.Atlas.Telephony
{
	using System.Text;
	using CALBEREL.Atlas.Resource;
	using System.Runtime.CompilerServices;


    /// <summary>
    /// Atlas ResourceReader for module Telephony
    /// </summary>
    internal sealed partial class ResX
    {
        /// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationPBXLineCreateRangeObj(object arg0, object arg1) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationPBXLineCreateRange",new object [] {arg0, arg1});  }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_WriteForSomeDataFaild(object arg0) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_config_WriteForSomeDataFaild",new object[] { arg0 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_config_WriteForSomeDataFaildObj(object arg0){ return new ATResourceString("TelephonyCltExport","ids_ex_config_WriteForSomeDataFaild",new object[] { arg0 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationNoName { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationNoName"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationNoNameObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationNoName"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationNameNotUnique(object arg0) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_config_ValidationNameNotUnique",new object[] { arg0 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_config_ValidationNameNotUniqueObj(object arg0){ return new ATResourceString("TelephonyCltExport","ids_ex_config_ValidationNameNotUnique",new object[] { arg0 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ConsoleIdentifiactionNotUnique(object arg0, object arg1) { return ATResourceServices.Format("TelephonyCltExport", "ids_ex_config_ConsoleIdentifiactionNotUnique", new object[] { arg0, arg1 }); }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ConsoleIdentifiactionNotUniqueObj(object arg0, object arg1) { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ConsoleIdentifiactionNotUnique", new object[] { arg0, arg1 }); }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_VirtualLineChildIndex { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_VirtualLineChildIndex"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_VirtualLineChildIndexObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_VirtualLineChildIndex"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_TrkAccessCodeMissing { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_TrkAccessCodeMissing"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_TrkAccessCodeMissingObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_TrkAccessCodeMissing"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationPBXInvalidPBXType { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationPBXInvalidPBXType"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationPBXInvalidPBXTypeObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationPBXInvalidPBXType"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationPBXNoLogPath { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationPBXNoLogPath"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationPBXNoLogPathObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationPBXNoLogPath"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationWrongDialParamGuid { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationWrongDialParamGuid"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationWrongDialParamGuidObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationWrongDialParamGuid"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationPBXNoDialParamGuid { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationPBXNoDialParamGuid"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationPBXNoDialParamGuidObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationPBXNoDialParamGuid"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationPBXLineNoPBXGuid { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationPBXLineNoPBXGuid"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationPBXLineNoPBXGuidObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationPBXLineNoPBXGuid"); } }
		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationPBXLineWrongPBXGuid { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationPBXLineWrongPBXGuid"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationPBXLineWrongPBXGuidObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationPBXLineWrongPBXGuid"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ObjectNotFound(object arg0) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_config_ObjectNotFound",new object[] { arg0 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_config_ObjectNotFoundObj(object arg0){ return new ATResourceString("TelephonyCltExport","ids_ex_config_ObjectNotFound",new object[] { arg0 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationDefaultPBXLineVarConfigMissing { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationDefaultPBXLineVarConfigMissing"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationDefaultPBXLineVarConfigMissingObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationDefaultPBXLineVarConfigMissing"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ObjectExists(object arg0) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_config_ObjectExists",new object[] { arg0 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_config_ObjectExistsObj(object arg0){ return new ATResourceString("TelephonyCltExport","ids_ex_config_ObjectExists",new object[] { arg0 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationRegExpInvalid(object arg0, object arg1) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_config_ValidationRegExpInvalid",new object[] { arg0, arg1 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_config_ValidationRegExpInvalidObj(object arg0, object arg1){ return new ATResourceString("TelephonyCltExport","ids_ex_config_ValidationRegExpInvalid",new object[] { arg0, arg1 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationValueInvalid(object arg0, object arg1) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_config_ValidationValueInvalid",new object[] { arg0, arg1 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_config_ValidationValueInvalidObj(object arg0, object arg1){ return new ATResourceString("TelephonyCltExport","ids_ex_config_ValidationValueInvalid",new object[] { arg0, arg1 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationConferenceDialInDataNotSet { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationConferenceDialInDataNotSet"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationConferenceDialInDataNotSetObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationConferenceDialInDataNotSet"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationVirtualLineNoParentGuid { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationVirtualLineNoParentGuid"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationVirtualLineNoParentGuidObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationVirtualLineNoParentGuid"); } }
		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationVirtualLineWrongPrimaryLine { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationVirtualLineWrongPrimaryLine"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationVirtualLineWrongPrimaryLineObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationVirtualLineWrongPrimaryLine"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_UserVirtualLineGuidConflict { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_UserVirtualLineGuidConflict"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_UserVirtualLineGuidConflictObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_UserVirtualLineGuidConflict"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_NoLicense { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_NoLicense"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_NoLicenseObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_NoLicense"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_call_LineNotOnhook { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_call_LineNotOnhook"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_call_LineNotOnhookObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_call_LineNotOnhook"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_sec_LineClosed { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_sec_LineClosed"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_sec_LineClosedObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_sec_LineClosed"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_PBXStart(object arg0, object arg1) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_PBXStart",new object[] { arg0, arg1 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_PBXStartObj(object arg0, object arg1){ return new ATResourceString("TelephonyCltExport","ids_ex_PBXStart",new object[] { arg0, arg1 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_PBXCrash { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_PBXCrash"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_PBXCrashObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_PBXCrash"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_ThreadAbort { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_ThreadAbort"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_ThreadAbortObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_ThreadAbort"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_LineOpen(object arg0, object arg1) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_LineOpen",new object[] { arg0, arg1 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_LineOpenObj(object arg0, object arg1){ return new ATResourceString("TelephonyCltExport","ids_ex_LineOpen",new object[] { arg0, arg1 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_LineTest { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_LineTest"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_LineTestObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_LineTest"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_TapiLineNotFound(object arg0) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_TapiLineNotFound",new object[] { arg0 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_TapiLineNotFoundObj(object arg0){ return new ATResourceString("TelephonyCltExport","ids_ex_TapiLineNotFound",new object[] { arg0 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_LineNoLic(object arg0) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_LineNoLic",new object[] { arg0 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_LineNoLicObj(object arg0){ return new ATResourceString("TelephonyCltExport","ids_ex_LineNoLic",new object[] { arg0 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_LineInvalidLic(object arg0) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_LineInvalidLic",new object[] { arg0 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_LineInvalidLicObj(object arg0){ return new ATResourceString("TelephonyCltExport","ids_ex_LineInvalidLic",new object[] { arg0 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_LineAutoConfigAmbiguous(object arg0) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_config_LineAutoConfigAmbiguous",new object[] { arg0 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_config_LineAutoConfigAmbiguousObj(object arg0){ return new ATResourceString("TelephonyCltExport","ids_ex_config_LineAutoConfigAmbiguous",new object[] { arg0 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_call_CancelPredictiveCallNotFound { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_call_CancelPredictiveCallNotFound"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_call_CancelPredictiveCallNotFoundObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_call_CancelPredictiveCallNotFound"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_call_MakePredicitveCallToOwnAddress { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_call_MakePredicitveCallToOwnAddress"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_call_MakePredicitveCallToOwnAddressObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_call_MakePredicitveCallToOwnAddress"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_PBXStateInvalid { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_PBXStateInvalid"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_PBXStateInvalidObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_PBXStateInvalid"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_PBXUnknown { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_PBXUnknown"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_PBXUnknownObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_PBXUnknown"); } }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_AutoConfig(object arg0) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_config_AutoConfig",new object[] { arg0 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_config_AutoConfigObj(object arg0){ return new ATResourceString("TelephonyCltExport","ids_ex_config_AutoConfig",new object[] { arg0 }); }

        /// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_VirtualLineDynConfig(object arg0) { return  ATResourceServices.Format("TelephonyCltExport","ids_ex_VirtualLineDynConfig",new object[] { arg0 }); }
        /// <summary> Returns a localized resource. </summary>
        public static ATResourceString Ids_Ex_VirtualLineDynConfigObj(object arg0){ return new ATResourceString("TelephonyCltExport","ids_ex_VirtualLineDynConfig",new object[] { arg0 }); }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_ASSISTED_BUSY { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_ASSISTED_BUSY"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_ASSISTED_BUSYObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_ASSISTED_BUSY"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_ASSISTED_CONNECT_FAILED { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_ASSISTED_CONNECT_FAILED"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_ASSISTED_CONNECT_FAILEDObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_ASSISTED_CONNECT_FAILED"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_ASSISTED_DEST_BUSY { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_ASSISTED_DEST_BUSY"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_ASSISTED_DEST_BUSYObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_ASSISTED_DEST_BUSY"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_ASSISTED_DEST_FAILED { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_ASSISTED_DEST_FAILED"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_ASSISTED_DEST_FAILEDObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_ASSISTED_DEST_FAILED"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_ASSISTED_DROP { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_ASSISTED_DROP"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_ASSISTED_DROPObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_ASSISTED_DROP"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_ASSISTED_FAILED { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_ASSISTED_FAILED"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_ASSISTED_FAILEDObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_ASSISTED_FAILED"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_ASSISTED_FORWARD { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_ASSISTED_FORWARD"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_ASSISTED_FORWARDObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_ASSISTED_FORWARD"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_ASSISTED_PICKUP { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_ASSISTED_PICKUP"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_ASSISTED_PICKUPObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_ASSISTED_PICKUP"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_ASSISTED_TIMOUT { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_ASSISTED_TIMOUT"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_ASSISTED_TIMOUTObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_ASSISTED_TIMOUT"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_ASSISTED_VERIFY { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_ASSISTED_VERIFY"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_ASSISTED_VERIFYObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_ASSISTED_VERIFY"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_NOTRUNK { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_NOTRUNK"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_NOTRUNKObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_NOTRUNK"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_INVALIDARG { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_INVALIDARG"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_INVALIDARGObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_INVALIDARG"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_LINECLOSE { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_LINECLOSE"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_LINECLOSEObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_LINECLOSE"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Err_OUTOFSERVICE { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_err_OUTOFSERVICE"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Err_OUTOFSERVICEObj { get { return new ATResourceString("TelephonyCltExport", "ids_err_OUTOFSERVICE"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationPBXChangeType { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationPBXChangeType"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationPBXChangeTypeObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationPBXChangeType"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationPBXLineMXPOnce { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationPBXLineMXPOnce"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationPBXLineMXPOnceObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationPBXLineMXPOnce"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Ex_config_ValidationPBXLineMXPMove { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_ex_config_ValidationPBXLineMXPMove"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Ex_config_ValidationPBXLineMXPMoveObj { get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationPBXLineMXPMove"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_PBXState_Started_WithWarnings { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_PBXState_Started_WithWarnings"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_PBXState_Started_WithWarningsObj { get { return new ATResourceString("TelephonyCltExport", "ids_PBXState_Started_WithWarnings"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Cmd_ConsultationConference { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConsultationConference"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Cmd_ConsultationConferenceObj { get { return new ATResourceString("TelephonyCltExport", "ids_cmd_ConsultationConference"); } }
		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Cmd_ConsultationTransfer { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConsultationTransfer"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Cmd_ConsultationTransferObj { get { return new ATResourceString("TelephonyCltExport", "ids_cmd_ConsultationTransfer"); } }
		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Cmd_SwapHold { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_SwapHold"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Cmd_SwapHoldObj { get { return new ATResourceString("TelephonyCltExport", "ids_cmd_SwapHold"); } }
		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Cmd_SwapHoldHeld { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_SwapHoldHeld"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Cmd_SwapHoldHeldObj { get { return new ATResourceString("TelephonyCltExport", "ids_cmd_SwapHoldHeld"); } }
		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Cmd_Answer { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_Answer"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Cmd_AnswerObj { get { return new ATResourceString("TelephonyCltExport", "ids_cmd_Answer"); } }

		/// <summary> Returns a localized resource. </summary>
		public static string Ids_Cmd_DropSignalling { get { return ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_DropSignalling"); } }
		/// <summary> Returns a localized resource. </summary>
		public static ATResourceString Ids_Cmd_DropSignallingObj { get { return new ATResourceString("TelephonyCltExport", "ids_cmd_DropSignalling"); } }
    }
}
