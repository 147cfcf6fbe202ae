/*
 * Maps fixed resource keys in the "TelephonySrvExport" table to static members of ResX. Most keys
 * appear in two forms: a string property that calls ATResourceServices.GetString with the table
 * and key each time it is read, and a property ending in Obj that constructs an ATResourceString
 * from the same two literals. These members hold no state and need no call order, since each one
 * reads nothing but its own literals. The keys run from ids_right entries in Name/Descr pairs to
 * ids_config entries, then PBX type and log mode entries.
 */
using CALBEREL.Atlas;
using CALBEREL.Atlas.Resource;
using CALBEREL.Atlas.Telephony;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// Telephony-Module
    /// </summary>
    internal sealed partial class ResX
    {
        #pragma warning disable 1591
        /// <summary>
        /// Nothing here caches the result, so each read repeats the GetString call. Code that shows
        /// this text several times in a row can keep it in a local instead of reading the property
        /// again.
        /// </summary>
        public static string Ids_RightConfigReadDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightConfigReadDescr"); } }
        /// <summary>
        /// The Obj form passes the same table name and key to the ATResourceString constructor and
        /// makes no GetString call itself, so a caller can keep the object and resolve the entry
        /// later. A new object is built on every read.
        /// </summary>
        public static ATResourceString Ids_RightConfigReadDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightConfigReadDescr"); } }
        /// <summary>
        /// The key literal differs from the property name only in letter case.
        /// Ids_RightConfigCreateName lowers the first letter of its first two segments to give
        /// ids_rightConfigCreateName, and the Obj twin below must repeat that exact literal.
        /// </summary>
        public static string Ids_RightConfigCreateName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightConfigCreateName"); } }
        public static ATResourceString Ids_RightConfigCreateNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightConfigCreateName"); } }
        public static string Ids_RightConfigCreateDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightConfigCreateDescr"); } }
        public static ATResourceString Ids_RightConfigCreateDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightConfigCreateDescr"); } }
        /// <summary>
        /// Each string property and its Obj twin must keep identical table and key literals.
        /// Editing only one makes the two forms point at different resource entries while their
        /// property names still look like a pair.
        /// </summary>
        public static string Ids_RightConfigDeleteName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightConfigDeleteName"); } }
        public static ATResourceString Ids_RightConfigDeleteNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightConfigDeleteName"); } }
        public static string Ids_RightConfigDeleteDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightConfigDeleteDescr"); } }
        public static ATResourceString Ids_RightConfigDeleteDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightConfigDeleteDescr"); } }

        /// <summary>
        /// From here down to the ids_rightVLMonitorNumbersAfterTeamPickup block, each right has
        /// four members in a fixed order: string then Obj for the Name key, followed by string then
        /// Obj for the Descr key.
        /// </summary>
        public static string Ids_RightVLOwnerName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLOwnerName"); } }
        public static ATResourceString Ids_RightVLOwnerNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLOwnerName"); } }
        public static string Ids_RightVLOwnerDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLOwnerDescr"); } }
        public static ATResourceString Ids_RightVLOwnerDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLOwnerDescr"); } }
        /// <summary>
        /// Only the literal reaches GetString; the property name never does. Renaming the property
        /// in C# leaves the lookup unchanged, while changing the literal changes which entry is
        /// requested from the TelephonySrvExport table.
        /// </summary>
        public static string Ids_RightVLMonitorName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorName"); } }
        public static ATResourceString Ids_RightVLMonitorNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorName"); } }
        public static string Ids_RightVLMonitorDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorDescr"); } }
        public static ATResourceString Ids_RightVLMonitorDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorDescr"); } }

        /// <summary>
        /// External and internal variants are separate keys with separate properties. Code choosing
        /// between them must pick the property itself, because nothing here takes a flag and
        /// returns one or the other.
        /// </summary>
        public static string Ids_RightVLDialExternalName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLDialExternalName"); } }
        public static ATResourceString Ids_RightVLDialExternalNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLDialExternalName"); } }
        public static string Ids_RightVLDialExternalDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLDialExternalDescr"); } }
        public static ATResourceString Ids_RightVLDialExternalDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLDialExternalDescr"); } }
        /// <summary>
        /// Dial internal uses the same four-member layout as dial external above; the only
        /// difference between the two blocks is External or Internal inside each literal.
        /// </summary>
        public static string Ids_RightVLDialInternalName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLDialInternalName"); } }
        public static ATResourceString Ids_RightVLDialInternalNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLDialInternalName"); } }
        public static string Ids_RightVLDialInternalDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLDialInternalDescr"); } }
        public static ATResourceString Ids_RightVLDialInternalDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLDialInternalDescr"); } }
        /// <summary>
        /// The return value is not checked here: whatever GetString gives back goes straight to the
        /// caller. Any fallback for an absent entry therefore belongs to the caller or to
        /// ATResourceServices.
        /// </summary>
        public static string Ids_RightVLPickupName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLPickupName"); } }
        public static ATResourceString Ids_RightVLPickupNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLPickupName"); } }
        public static string Ids_RightVLPickupDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLPickupDescr"); } }
        public static ATResourceString Ids_RightVLPickupDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLPickupDescr"); } }
        /// <summary>
        /// Declaration order has no effect on behaviour, since each property is evaluated only when
        /// it is read. The Drop pair can sit between Pickup and the redirect pairs without any
        /// ordering rule.
        /// </summary>
        public static string Ids_RightVLDropName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLDropName"); } }
        public static ATResourceString Ids_RightVLDropNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLDropName"); } }
        public static string Ids_RightVLDropDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLDropDescr"); } }
        public static ATResourceString Ids_RightVLDropDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLDropDescr"); } }
        /// <summary>
        /// Redirect keys repeat the External/Internal split seen for dialing, with four properties
        /// per direction, so the two redirect rights take eight members.
        /// </summary>
        public static string Ids_RightVLRedirectExternalName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLRedirectExternalName"); } }
        public static ATResourceString Ids_RightVLRedirectExternalNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLRedirectExternalName"); } }
        public static string Ids_RightVLRedirectExternalDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLRedirectExternalDescr"); } }
        public static ATResourceString Ids_RightVLRedirectExternalDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLRedirectExternalDescr"); } }
        public static string Ids_RightVLRedirectInternalName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLRedirectInternalName"); } }
        public static ATResourceString Ids_RightVLRedirectInternalNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLRedirectInternalName"); } }
        public static string Ids_RightVLRedirectInternalDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLRedirectInternalDescr"); } }
        public static ATResourceString Ids_RightVLRedirectInternalDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLRedirectInternalDescr"); } }
        /// <summary>
        /// Transfer has a single Name/Descr pair with no External/Internal split, so it has four
        /// members rather than eight.
        /// </summary>
        public static string Ids_RightVLTransferName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLTransferName"); } }
        public static ATResourceString Ids_RightVLTransferNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLTransferName"); } }
        public static string Ids_RightVLTransferDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLTransferDescr"); } }
        public static ATResourceString Ids_RightVLTransferDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLTransferDescr"); } }

        /// <summary>
        /// Each monitoring key from here on is a separate Name/Descr pair with its own literal.
        /// Nothing composes one key from another at run time, so adding a variant means adding four
        /// members like these.
        /// </summary>
        public static string Ids_RightVLMonitorLineStateName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorLineStateName"); } }
        public static ATResourceString Ids_RightVLMonitorLineStateNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorLineStateName"); } }
        public static string Ids_RightVLMonitorLineStateDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorLineStateDescr"); } }
        public static ATResourceString Ids_RightVLMonitorLineStateDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorLineStateDescr"); } }

        /// <summary>
        /// Keys are written out in full rather than built by concatenation.
        /// ids_rightVLMonitorCallStateName appears whole in both the string and Obj getters, so a
        /// text search for the key finds every use in this class.
        /// </summary>
        public static string Ids_RightVLMonitorCallStateName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorCallStateName"); } }
        public static ATResourceString Ids_RightVLMonitorCallStateNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorCallStateName"); } }
        public static string Ids_RightVLMonitorCallStateDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorCallStateDescr"); } }
        public static ATResourceString Ids_RightVLMonitorCallStateDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorCallStateDescr"); } }

        /// <summary>
        /// The NumbersWhileSignalling and NumbersAfterTeamPickup keys below start with the same
        /// text as this one but are distinct entries. A longer key does not fall back to this
        /// shorter one anywhere in this code.
        /// </summary>
        public static string Ids_RightVLMonitorNumbersName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorNumbersName"); } }
        public static ATResourceString Ids_RightVLMonitorNumbersNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorNumbersName"); } }
        public static string Ids_RightVLMonitorNumbersDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorNumbersDescr"); } }
        public static ATResourceString Ids_RightVLMonitorNumbersDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorNumbersDescr"); } }

        public static string Ids_RightVLMonitorNumbersWhileSignallingName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorNumbersWhileSignallingName"); } }
        public static ATResourceString Ids_RightVLMonitorNumbersWhileSignallingNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorNumbersWhileSignallingName"); } }
        public static string Ids_RightVLMonitorNumbersWhileSignallingDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorNumbersWhileSignallingDescr"); } }
        public static ATResourceString Ids_RightVLMonitorNumbersWhileSignallingDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorNumbersWhileSignallingDescr"); } }

        /// <summary>
        /// ForwardingState and ForwardingNumbers are separate keys, so reading one property never
        /// touches the other's entry.
        /// </summary>
        public static string Ids_RightVLMonitorForwardingStateName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorForwardingStateName"); } }
        public static ATResourceString Ids_RightVLMonitorForwardingStateNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorForwardingStateName"); } }
        public static string Ids_RightVLMonitorForwardingStateDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorForwardingStateDescr"); } }
        public static ATResourceString Ids_RightVLMonitorForwardingStateDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorForwardingStateDescr"); } }

        public static string Ids_RightVLMonitorForwardingNumbersName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorForwardingNumbersName"); } }
        public static ATResourceString Ids_RightVLMonitorForwardingNumbersNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorForwardingNumbersName"); } }
        public static string Ids_RightVLMonitorForwardingNumbersDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorForwardingNumbersDescr"); } }
        public static ATResourceString Ids_RightVLMonitorForwardingNumbersDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorForwardingNumbersDescr"); } }

        /// <summary>
        /// The set-forwarding rights keep the External/Internal split, giving eight members from
        /// here down to the internal Descr Obj getter.
        /// </summary>
        public static string Ids_RightVLMonitorSetForwardingExternalName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorSetForwardingExternalName"); } }
        public static ATResourceString Ids_RightVLMonitorSetForwardingExternalNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorSetForwardingExternalName"); } }
        public static string Ids_RightVLMonitorSetForwardingExternalDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorSetForwardingExternalDescr"); } }
        public static ATResourceString Ids_RightVLMonitorSetForwardingExternalDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorSetForwardingExternalDescr"); } }
        public static string Ids_RightVLMonitorSetForwardingInternalName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorSetForwardingInternalName"); } }
        public static ATResourceString Ids_RightVLMonitorSetForwardingInternalNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorSetForwardingInternalName"); } }
        public static string Ids_RightVLMonitorSetForwardingInternalDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorSetForwardingInternalDescr"); } }
        public static ATResourceString Ids_RightVLMonitorSetForwardingInternalDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorSetForwardingInternalDescr"); } }

        /// <summary>
        /// In this code TeamPickup is its own key and has no link to the Pickup pair further up,
        /// which uses ids_rightVLPickupName and ids_rightVLPickupDescr.
        /// </summary>
        public static string Ids_RightVLMonitorTeamPickupName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorTeamPickupName"); } }
        public static ATResourceString Ids_RightVLMonitorTeamPickupNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorTeamPickupName"); } }
        public static string Ids_RightVLMonitorTeamPickupDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorTeamPickupDescr"); } }
        public static ATResourceString Ids_RightVLMonitorTeamPickupDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorTeamPickupDescr"); } }

        public static string Ids_RightVLMonitorPartnerCallsName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorPartnerCallsName"); } }
        public static ATResourceString Ids_RightVLMonitorPartnerCallsNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorPartnerCallsName"); } }
        public static string Ids_RightVLMonitorPartnerCallsDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorPartnerCallsDescr"); } }
        public static ATResourceString Ids_RightVLMonitorPartnerCallsDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorPartnerCallsDescr"); } }
        
        /// <summary>
        /// This block holds the last of the ids_right entries. The keys below use the ids_config_
        /// prefix, where the first letters of Ids and of Config are lowered, so
        /// Ids_Config_DialParamContainerName becomes ids_config_DialParamContainerName.
        /// </summary>
        public static string Ids_RightVLMonitorNumbersAfterTeamPickupName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorNumbersAfterTeamPickupName"); } }
        public static ATResourceString Ids_RightVLMonitorNumbersAfterTeamPickupNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorNumbersAfterTeamPickupName"); } }
        public static string Ids_RightVLMonitorNumbersAfterTeamPickupDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_rightVLMonitorNumbersAfterTeamPickupDescr"); } }
        public static ATResourceString Ids_RightVLMonitorNumbersAfterTeamPickupDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_rightVLMonitorNumbersAfterTeamPickupDescr"); } }

        /// <summary>
        /// Container entries are Name/Descr pairs like the rights above. From
        /// Ids_Config_DefaultDialParamCountryCode on, the dial parameter keys drop the Name/Descr
        /// suffix and use the parameter name alone.
        /// </summary>
        public static string Ids_Config_DialParamContainerName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_DialParamContainerName"); } }
        public static ATResourceString Ids_Config_DialParamContainerNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_DialParamContainerName"); } }
        public static string Ids_Config_DialParamContainerDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_DialParamContainerDescr"); } }
        public static ATResourceString Ids_Config_DialParamContainerDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_DialParamContainerDescr"); } }
        public static string Ids_Config_DefaultDialParamName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_DefaultDialParamName"); } }
        public static ATResourceString Ids_Config_DefaultDialParamNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_DefaultDialParamName"); } }
        /// <summary>
        /// DefaultDialParamCountryCode and the DialParamCountryCode member below are two different
        /// keys, ids_config_DefaultDialParamCountryCode and ids_config_DialParamCountryCode. Using
        /// one property in place of the other requests a different entry.
        /// </summary>
        public static string Ids_Config_DefaultDialParamCountryCode { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_DefaultDialParamCountryCode"); } }
        public static ATResourceString Ids_Config_DefaultDialParamCountryCodeObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_DefaultDialParamCountryCode"); } }
        public static string Ids_Config_DialParamCountryCode { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_DialParamCountryCode"); } }
        public static ATResourceString Ids_Config_DialParamCountryCodeObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_DialParamCountryCode"); } }
        /// <summary>
        /// AreaCode and the entries after it, down to TrkAccessCodePrivate, are single keys with
        /// one Obj twin each. They are not Name/Descr pairs, so there is no description entry to
        /// read alongside them.
        /// </summary>
        public static string Ids_Config_DialParamAreaCode { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_DialParamAreaCode"); } }
        public static ATResourceString Ids_Config_DialParamAreaCodeObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_DialParamAreaCode"); } }
        public static string Ids_Config_DialParamHomeNumber { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_DialParamHomeNumber"); } }
        public static ATResourceString Ids_Config_DialParamHomeNumberObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_DialParamHomeNumber"); } }
        /// <summary>
        /// Cno and Trk stay exactly as they appear in the keys. A new property for a related entry
        /// must copy the key's spelling character for character, because the literal is the only
        /// thing sent to GetString.
        /// </summary>
        public static string Ids_Config_DialParamInternalCnoLength { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_DialParamInternalCnoLength"); } }
        public static ATResourceString Ids_Config_DialParamInternalCnoLengthObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_DialParamInternalCnoLength"); } }
        public static string Ids_Config_DialParamTrkAccessCode { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_DialParamTrkAccessCode"); } }
        public static ATResourceString Ids_Config_DialParamTrkAccessCodeObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_DialParamTrkAccessCode"); } }
        /// <summary>
        /// The Private variant is its own key, formed by appending Private to
        /// ids_config_DialParamTrkAccessCode. Its literal is independent of the plain entry above,
        /// so each must be edited separately.
        /// </summary>
        public static string Ids_Config_DialParamTrkAccessCodePrivate { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_DialParamTrkAccessCodePrivate"); } }
        public static ATResourceString Ids_Config_DialParamTrkAccessCodePrivateObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_DialParamTrkAccessCodePrivate"); } }
        /// <summary>
        /// The log, PBX and PBX line containers each add one Name/Descr pair of four members, in
        /// the same string-then-Obj order used throughout.
        /// </summary>
        public static string Ids_Config_TelephonyLogContainerName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_TelephonyLogContainerName"); } }
        public static ATResourceString Ids_Config_TelephonyLogContainerNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_TelephonyLogContainerName"); } }
        public static string Ids_Config_TelephonyLogContainerDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_TelephonyLogContainerDescr"); } }
        public static ATResourceString Ids_Config_TelephonyLogContainerDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_TelephonyLogContainerDescr"); } }
        public static string Ids_Config_PBXContainerName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_PBXContainerName"); } }
        public static ATResourceString Ids_Config_PBXContainerNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_PBXContainerName"); } }
        public static string Ids_Config_PBXContainerDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_PBXContainerDescr"); } }
        public static ATResourceString Ids_Config_PBXContainerDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_PBXContainerDescr"); } }
        public static string Ids_Config_PBXLineContainerName { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_PBXLineContainerName"); } }
        public static ATResourceString Ids_Config_PBXLineContainerNameObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_PBXLineContainerName"); } }
        public static string Ids_Config_PBXLineContainerDescr { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_config_PBXLineContainerDescr"); } }
        public static ATResourceString Ids_Config_PBXLineContainerDescrObj { get { return new ATResourceString("TelephonySrvExport", "ids_config_PBXLineContainerDescr"); } }
        public static string Ids_PBXType_HiPath { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_HiPath"); } }
        public static ATResourceString Ids_PBXType_HiPathObj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_HiPath"); } }
        /// <summary>
        /// Nothing here maps a type value to one of these three properties. A caller choosing text
        /// for a PBX type has to select the HiPath, CAP20 or TAPI property itself.
        /// </summary>
        public static string Ids_PBXType_CAP20 { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_CAP20"); } }
        public static ATResourceString Ids_PBXType_CAP20Obj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_CAP20"); } }
        public static string Ids_PBXType_TAPI { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXType_TAPI"); } }
        public static ATResourceString Ids_PBXType_TAPIObj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXType_TAPI"); } }
        /// <summary>
        /// Log mode text is split across separate keys by numeric suffix, and this class has no
        /// indexer. A caller holding mode 2 must map it to Ids_PBXLogMode_2 (key ids_PBXLogMode_2)
        /// itself, and a number with no matching property has no text here.
        /// </summary>
        public static string Ids_PBXLogMode_0 { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXLogMode_0"); } }
        public static ATResourceString Ids_PBXLogMode_0Obj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXLogMode_0"); } }
        public static string Ids_PBXLogMode_1 { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXLogMode_1"); } }
        public static ATResourceString Ids_PBXLogMode_1Obj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXLogMode_1"); } }
        public static string Ids_PBXLogMode_2 { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXLogMode_2"); } }
        public static ATResourceString Ids_PBXLogMode_2Obj { get { return new ATResourceString("TelephonySrvExport", "ids_PBXLogMode_2"); } }
        /// <summary>
        /// This entry is read like the other log modes: each access calls GetString with table
        /// TelephonySrvExport and key ids_PBXLogMode_3 and returns the result unchanged.
        /// </summary>
        public static string Ids_PBXLogMode_3 { get { return ATResourceServices.GetString("TelephonySrvExport", "ids_PBXLogMode_3"); } }
        #pragma warning restore 1591
    }
}
