/*
 * Exposes localized text from the resource set named "TelephonyCltExport" as static properties of
 * ResX, one pair per resource key. In each pair, the plain property passes the set name and key to
 * GetString and returns the resulting string. The property with the Obj suffix instead constructs
 * an ATResourceString from the same set name and key, for callers that want an object rather than
 * text. Nothing is stored, so every read repeats the lookup or the allocation and the order of
 * reads does not matter.
 */
namespace CALBEREL.Atlas.Telephony {
    using static CALBEREL.Atlas.Resource.ATResourceServices;
    using CALBEREL.Atlas.Resource;

    internal sealed partial class ResX {
        /// <summary>
        /// Each property name capitalizes the leading segments of its key (Ids_ for ids_), so
        /// search for the lowercase key when tracing a property to its resource entry. The key is a
        /// plain string literal, so a typo in it is not caught at compile time and only surfaces
        /// when the lookup runs.
        /// </summary>
        public static string Ids_AnyDevice_Name_Softphone {
            get { return GetString("TelephonyCltExport", "ids_AnyDevice_Name_Softphone"); }
        }

        /// <summary>
        /// Each read returns a new ATResourceString, so two reads give two separate instances. The
        /// key literal must stay identical to the one in the string property above, or the two
        /// forms of the pair would point at different entries.
        /// </summary>
        public static ATResourceString Ids_AnyDevice_Name_SoftphoneObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_AnyDevice_Name_Softphone"); }
        }

        /// <summary>
        /// GetString runs again on each read instead of returning a cached value, so the text is
        /// whatever the lookup yields at the moment of the call.
        /// </summary>
        public static string Ids_AnyDevice_Name_Office {
            get { return GetString("TelephonyCltExport", "ids_AnyDevice_Name_Office"); }
        }

        public static ATResourceString Ids_AnyDevice_Name_OfficeObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_AnyDevice_Name_Office"); }
        }

        /// <summary>
        /// The key is ids_ex_config_ValidationPBXLineOnce and the property is
        /// Ids_Ex_config_ValidationPBXLineOnce. The ids and ex segments are capitalized, but config
        /// keeps its lowercase form in the name.
        /// </summary>
        public static string Ids_Ex_config_ValidationPBXLineOnce {
            get { return GetString("TelephonyCltExport", "ids_ex_config_ValidationPBXLineOnce"); }
        }

        public static ATResourceString Ids_Ex_config_ValidationPBXLineOnceObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationPBXLineOnce"); }
        }

        /// <summary>
        /// Follows the same Ids_Ex_config_ naming as the previous pair, and its key has its own
        /// entry in the resource set.
        /// </summary>
        public static string Ids_Ex_config_MultipleConferenceLines {
            get { return GetString("TelephonyCltExport", "ids_ex_config_MultipleConferenceLines"); }
        }

        public static ATResourceString Ids_Ex_config_MultipleConferenceLinesObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_MultipleConferenceLines"); }
        }

        /// <summary>
        /// Keys beginning ids_cmd_ map to properties beginning Ids_Cmd_. The rest of the name, here
        /// Mute, keeps the key's casing.
        /// </summary>
        public static string Ids_Cmd_Mute {
            get { return GetString("TelephonyCltExport", "ids_cmd_Mute"); }
        }

        public static ATResourceString Ids_Cmd_MuteObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_cmd_Mute"); }
        }

        /// <summary>
        /// The TT key is an entry separate from ids_cmd_Mute, so the two texts are looked up
        /// independently. The same holds for the Unmute and PhoneHandover pairs, each of which has
        /// its own TT entry.
        /// </summary>
        public static string Ids_Cmd_MuteTT {
            get { return GetString("TelephonyCltExport", "ids_cmd_MuteTT"); }
        }

        public static ATResourceString Ids_Cmd_MuteTTObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_cmd_MuteTT"); }
        }

        /// <summary>
        /// Mirrors the Mute pair with its own keys. Changing one pair's literal does not affect the
        /// other.
        /// </summary>
        public static string Ids_Cmd_Unmute {
            get { return GetString("TelephonyCltExport", "ids_cmd_Unmute"); }
        }

        public static ATResourceString Ids_Cmd_UnmuteObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_cmd_Unmute"); }
        }

        public static string Ids_Cmd_UnmuteTT {
            get { return GetString("TelephonyCltExport", "ids_cmd_UnmuteTT"); }
        }

        public static ATResourceString Ids_Cmd_UnmuteTTObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_cmd_UnmuteTT"); }
        }

        /// <summary>
        /// The AudioDevice and AudioConfig keys keep their casing unchanged apart from the ids
        /// prefix, so the property name after Ids_ matches the key exactly.
        /// </summary>
        public static string Ids_AudioDeviceDefaultCommunication {
            get { return GetString("TelephonyCltExport", "ids_AudioDeviceDefaultCommunication"); }
        }

        public static ATResourceString Ids_AudioDeviceDefaultCommunicationObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_AudioDeviceDefaultCommunication"); }
        }

        public static string Ids_AudioDeviceDefaultConsole {
            get { return GetString("TelephonyCltExport", "ids_AudioDeviceDefaultConsole"); }
        }

        public static ATResourceString Ids_AudioDeviceDefaultConsoleObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_AudioDeviceDefaultConsole"); }
        }

        public static string Ids_AudioDeviceCustom {
            get { return GetString("TelephonyCltExport", "ids_AudioDeviceCustom"); }
        }

        public static ATResourceString Ids_AudioDeviceCustomObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_AudioDeviceCustom"); }
        }

        /// <summary>
        /// The two AudioConfig keys here sit beside the AudioDevice keys but are distinct entries.
        /// No key in this file is derived from another.
        /// </summary>
        public static string Ids_AudioConfigRingDeviceOff {
            get { return GetString("TelephonyCltExport", "ids_AudioConfigRingDeviceOff"); }
        }

        public static ATResourceString Ids_AudioConfigRingDeviceOffObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_AudioConfigRingDeviceOff"); }
        }

        public static string Ids_AudioConfigRingToneOff {
            get { return GetString("TelephonyCltExport", "ids_AudioConfigRingToneOff"); }
        }

        public static ATResourceString Ids_AudioConfigRingToneOffObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_AudioConfigRingToneOff"); }
        }

        public static string Ids_AudioDeviceDefaultDisabled {
            get { return GetString("TelephonyCltExport", "ids_AudioDeviceDefaultDisabled"); }
        }

        public static ATResourceString Ids_AudioDeviceDefaultDisabledObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_AudioDeviceDefaultDisabled"); }
        }

        /// <summary>
        /// ids_ex_Common is a key of its own. The CommonAudioDevice and CommonSoftphone keys after
        /// it are separate entries, not text that this code appends to it.
        /// </summary>
        public static string Ids_Ex_Common {
            get { return GetString("TelephonyCltExport", "ids_ex_Common"); }
        }

        public static ATResourceString Ids_Ex_CommonObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_ex_Common"); }
        }

        public static string Ids_Ex_CommonAudioDevice {
            get { return GetString("TelephonyCltExport", "ids_ex_CommonAudioDevice"); }
        }

        public static ATResourceString Ids_Ex_CommonAudioDeviceObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_ex_CommonAudioDevice"); }
        }

        public static string Ids_Ex_CommonSoftphone {
            get { return GetString("TelephonyCltExport", "ids_ex_CommonSoftphone"); }
        }

        public static ATResourceString Ids_Ex_CommonSoftphoneObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_ex_CommonSoftphone"); }
        }

        /// <summary>
        /// Same Cmd pattern as Mute and Unmute, with a base key and a TT key that are resolved
        /// separately.
        /// </summary>
        public static string Ids_Cmd_PhoneHandover {
            get { return GetString("TelephonyCltExport", "ids_cmd_PhoneHandover"); }
        }

        public static ATResourceString Ids_Cmd_PhoneHandoverObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_cmd_PhoneHandover"); }
        }

        public static string Ids_Cmd_PhoneHandoverTT {
            get { return GetString("TelephonyCltExport", "ids_cmd_PhoneHandoverTT"); }
        }

        public static ATResourceString Ids_Cmd_PhoneHandoverTTObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_cmd_PhoneHandoverTT"); }
        }
        
        /// <summary>
        /// Callers bind to the property name, while the resource set is read by the key literal.
        /// Renaming the property therefore needs no change to the literal, and changing the literal
        /// needs a matching entry in the resource set.
        /// </summary>
        public static string Ids_Ex_config_ValidationCallcenterNotUniqueDialInNo {
            get { return GetString("TelephonyCltExport", "ids_ex_config_ValidationCallcenterNotUniqueDialInNo"); }
        }

        public static ATResourceString Ids_Ex_config_ValidationCallcenterNotUniqueDialInNoObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_ex_config_ValidationCallcenterNotUniqueDialInNo"); }
        }


        /// <summary>
        /// The Desktop and Mobile keys are entries distinct from ids_AnyDevice_Name_Softphone.
        /// Reading one never falls back to another within this code.
        /// </summary>
        public static string Ids_AnyDevice_Name_SoftphoneDesktop {
            get { return GetString("TelephonyCltExport", "ids_AnyDevice_Name_SoftphoneDesktop"); }
        }

        public static ATResourceString Ids_AnyDevice_Name_SoftphoneDesktopObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_AnyDevice_Name_SoftphoneDesktop"); }
        }

        public static string Ids_AnyDevice_Name_SoftphoneMobile {
            get { return GetString("TelephonyCltExport", "ids_AnyDevice_Name_SoftphoneMobile"); }
        }

        public static ATResourceString Ids_AnyDevice_Name_SoftphoneMobileObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_AnyDevice_Name_SoftphoneMobile"); }
        }
       
        /// <summary>
        /// Another ids_cmd_ key, following the same capitalization rule as the Mute pair.
        /// </summary>
        public static string Ids_Cmd_ConsultationReleaseDrop {
            get { return GetString("TelephonyCltExport", "ids_cmd_ConsultationReleaseDrop"); }
        }

        public static ATResourceString Ids_Cmd_ConsultationReleaseDropObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_cmd_ConsultationReleaseDrop"); }
        }

        /// <summary>
        /// A TT key with no base ids_cmd_DropHold pair in this part of ResX. It is looked up on its
        /// own like every other key.
        /// </summary>
        public static string Ids_Cmd_DropHoldTT {
            get { return GetString("TelephonyCltExport", "ids_cmd_DropHoldTT"); }
        }

        public static ATResourceString Ids_Cmd_DropHoldTTObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_cmd_DropHoldTT"); }
        }

        /// <summary>
        /// The four PBXLineState keys are independent entries. This code maps no state value to
        /// them and only returns the text or object for the named key.
        /// </summary>
        public static string Ids_PBXLineState_ClosedDynamic {
            get { return GetString("TelephonyCltExport", "ids_PBXLineState_ClosedDynamic"); }
        }

        public static ATResourceString Ids_PBXLineState_ClosedDynamicObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_ClosedDynamic"); }
        }

        /// <summary>
        /// Same pattern as ClosedDynamic: one GetString call per read, and a new object per read of
        /// the Obj form.
        /// </summary>
        public static string Ids_PBXLineState_ErrorOutOfService {
            get { return GetString("TelephonyCltExport", "ids_PBXLineState_ErrorOutOfService"); }
        }

        public static ATResourceString Ids_PBXLineState_ErrorOutOfServiceObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_ErrorOutOfService"); }
        }

        /// <summary>
        /// The key matches the property name after Ids_ exactly, as with the other PBXLineState
        /// pairs.
        /// </summary>
        public static string Ids_PBXLineState_OpenPending {
            get { return GetString("TelephonyCltExport", "ids_PBXLineState_OpenPending"); }
        }

        public static ATResourceString Ids_PBXLineState_OpenPendingObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_OpenPending"); }
        }

        /// <summary>
        /// Last pair in this part. Adding a key here means adding both a string property and an Obj
        /// property that carry the same literal, as every pair above does.
        /// </summary>
        public static string Ids_PBXLineState_OpenWithRestrictions {
            get { return GetString("TelephonyCltExport", "ids_PBXLineState_OpenWithRestrictions"); }
        }

        public static ATResourceString Ids_PBXLineState_OpenWithRestrictionsObj {
            get { return new ATResourceString("TelephonyCltExport", "ids_PBXLineState_OpenWithRestrictions"); }
        }        
    }
}
