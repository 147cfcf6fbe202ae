/*
 * Serves localized texts for telephony call, agent and conference commands, an
 * asynchronous-timeout message and two device names as static members of ResX, each bound to one
 * fixed key in the "TelephonyCltExport" resource set. Every entry comes as a pair. A string member
 * calls ATResourceServices on every read and returns the resolved text. An Obj member builds a new
 * ATResourceString from the same set name and key. No member holds a field or cache, so members
 * can be read in any order, from any caller, and each read repeats its lookup or allocation.
 */
namespace CALBEREL.Atlas.Telephony {
	
	
	internal sealed partial class ResX {
		
		/// <summary>
		/// Property names map to keys by writing the leading "Ids_Cmd_" as "ids_cmd_" and keeping
		/// the rest as is, so Ids_Cmd_Redirect reads key "ids_cmd_Redirect"; a new entry should
		/// follow the same mapping so the two stay easy to match.
		/// </summary>
		public static string Ids_Cmd_Redirect {
			get {
				// GetString runs on every read of the property, not once per class, so two reads
				// in a row each perform a lookup and each return whatever the service yields at
				// that moment.
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_Redirect");
			}
		}

		/// <summary>
		/// Each read creates a new ATResourceString, so a caller that needs the same object twice
		/// has to keep the first instance rather than read the property again.
		/// </summary>
		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_RedirectObj {
			get {
				// The set name and key here must stay character-for-character equal to those in
				// Ids_Cmd_Redirect above; if only one is edited, the string form and the object
				// form name different resource entries.
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_Redirect");
			}
		}
		
		/// <summary>
		/// Follows the same pattern: key "ids_cmd_BlindTransfer", with a separate
		/// "ids_cmd_BlindTransferTT" entry further down that is looked up on its own.
		/// </summary>
		public static string Ids_Cmd_BlindTransfer {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_BlindTransfer");
			}
		}

		/// <summary>
		/// Object form of the blind-transfer text; it carries set "TelephonyCltExport" and key
		/// "ids_cmd_BlindTransfer" rather than a resolved string.
		/// </summary>
		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_BlindTransferObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_BlindTransfer");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_Consultation"; the related consultation entries below (Release, Transfer,
		/// Conference and the TT keys) are all distinct keys with no shared lookup between them.
		/// </summary>
		public static string Ids_Cmd_Consultation {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_Consultation");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConsultationObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_Consultation");
			}
		}
		
		/// <summary>
		/// The agent-state group runs from here through Ids_Cmd_AgentWorking (Busy, Login, Logoff,
		/// NotReady, Ready, Working), each reading its own "ids_cmd_Agent..." key.
		/// </summary>
		public static string Ids_Cmd_AgentBusy {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentBusy");
			}
		}

		/// <summary>
		/// Returns a new object per read, the same as every other Obj property in this class.
		/// </summary>
		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentBusyObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentBusy");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_AgentLogin"; renaming the property does not change which entry is read,
		/// because the key is the literal string passed below, not derived from the name at run
		/// time.
		/// </summary>
		public static string Ids_Cmd_AgentLogin {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentLogin");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentLoginObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentLogin");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_AgentLogoff", spelled with "Logoff"; a resource entry added as
		/// "ids_cmd_AgentLogOff" or similar would not be found by this exact string.
		/// </summary>
		public static string Ids_Cmd_AgentLogoff {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentLogoff");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentLogoffObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentLogoff");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_AgentNotReady", kept apart from "ids_cmd_AgentReady" below; both strings
		/// are literals, so a key shared by mistake would make the two commands show the same text.
		/// </summary>
		public static string Ids_Cmd_AgentNotReady {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentNotReady");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentNotReadyObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentNotReady");
			}
		}
		
		public static string Ids_Cmd_AgentReady {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentReady");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentReadyObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentReady");
			}
		}
		
		/// <summary>
		/// Last of the plain agent-state keys; the TT-suffixed variants of the same six states
		/// follow the timeout message.
		/// </summary>
		public static string Ids_Cmd_AgentWorking {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentWorking");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentWorkingObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentWorking");
			}
		}
		
		/// <summary>
		/// Unlike the other members this is a method, because its text takes one argument; it calls
		/// Format with the key and a one-element array, so Ids_Ex_AsyncTimeout(30) passes new
		/// object[] { 30 }.
		/// </summary>
		public static string Ids_Ex_AsyncTimeout(object arg0) {
			// The array is built fresh on every call and always has exactly one element; a null
			// arg0 becomes a null element, not a null array, and a value-type argument such as an
			// int is boxed to fit object.
			return CALBEREL.Atlas.Resource.ATResourceServices.Format("TelephonyCltExport", "ids_ex_AsyncTimeout", new object[] {
					arg0});
		}

		/// <summary>
		/// The object form keeps the same one-element argument array next to the set name and key,
		/// so the argument is captured at call time and a new array is made per call.
		/// </summary>
		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Ex_AsyncTimeoutObj(object arg0) {
			// Key "ids_ex_AsyncTimeout" uses the "ids_ex_" prefix, so the property-to-key mapping
			// here is "Ids_Ex_" to "ids_ex_"; it must match the key in the Format call above.
			return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_ex_AsyncTimeout", new object[] {
					arg0});
		}
		
		/// <summary>
		/// TT-suffixed keys are separate entries: "ids_cmd_AgentBusyTT" is read on its own, and
		/// nothing here falls back to "ids_cmd_AgentBusy" if the TT entry yields nothing.
		/// </summary>
		public static string Ids_Cmd_AgentBusyTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentBusyTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentBusyTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentBusyTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_AgentLoginTT", paired with Ids_Cmd_AgentLogin by name only; the two getters
		/// share no code or value.
		/// </summary>
		public static string Ids_Cmd_AgentLoginTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentLoginTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentLoginTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentLoginTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_AgentLogoffTT", the TT form of the logoff entry.
		/// </summary>
		public static string Ids_Cmd_AgentLogoffTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentLogoffTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentLogoffTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentLogoffTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_AgentNotReadyTT"; as with the plain pair, its literal must stay distinct
		/// from "ids_cmd_AgentReadyTT".
		/// </summary>
		public static string Ids_Cmd_AgentNotReadyTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentNotReadyTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentNotReadyTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentNotReadyTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_AgentReadyTT".
		/// </summary>
		public static string Ids_Cmd_AgentReadyTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentReadyTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentReadyTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentReadyTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_AgentWorkingTT", which closes the TT agent-state group.
		/// </summary>
		public static string Ids_Cmd_AgentWorkingTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AgentWorkingTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AgentWorkingTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AgentWorkingTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_AnswerTT"; this entry exists only in TT form, so there is no Ids_Cmd_Answer
		/// member in this class to keep in step with it.
		/// </summary>
		public static string Ids_Cmd_AnswerTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_AnswerTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_AnswerTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_AnswerTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_BlindTransferTT", the TT counterpart of Ids_Cmd_BlindTransfer near the top.
		/// </summary>
		public static string Ids_Cmd_BlindTransferTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_BlindTransferTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_BlindTransferTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_BlindTransferTT");
			}
		}
		
		/// <summary>
		/// The conference-member group (Add, Drop, Hide, Mute, Remove, Unhide, Unmute) starts here;
		/// each action has a plain key and a TT key, read by four members in all.
		/// </summary>
		public static string Ids_Cmd_ConferenceMemberAdd {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberAdd");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberAddObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberAdd");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConferenceMemberAddTT".
		/// </summary>
		public static string Ids_Cmd_ConferenceMemberAddTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberAddTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberAddTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberAddTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConferenceMemberDrop" is a different entry from
		/// "ids_cmd_ConferenceMemberRemove" below, so each can carry its own text.
		/// </summary>
		public static string Ids_Cmd_ConferenceMemberDrop {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberDrop");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberDropObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberDrop");
			}
		}
		
		public static string Ids_Cmd_ConferenceMemberDropTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberDropTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberDropTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberDropTT");
			}
		}
		
		/// <summary>
		/// Hide and Unhide are separate keys, as are Mute and Unmute, so each direction of a toggle
		/// is resolved on its own.
		/// </summary>
		public static string Ids_Cmd_ConferenceMemberHide {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberHide");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberHideObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberHide");
			}
		}
		
		public static string Ids_Cmd_ConferenceMemberHideTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberHideTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberHideTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberHideTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConferenceMemberMute".
		/// </summary>
		public static string Ids_Cmd_ConferenceMemberMute {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberMute");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberMuteObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberMute");
			}
		}
		
		public static string Ids_Cmd_ConferenceMemberMuteTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberMuteTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberMuteTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberMuteTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConferenceMemberRemove".
		/// </summary>
		public static string Ids_Cmd_ConferenceMemberRemove {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberRemove");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberRemoveObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberRemove");
			}
		}
		
		public static string Ids_Cmd_ConferenceMemberRemoveTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberRemoveTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberRemoveTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberRemoveTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConferenceMemberUnhide", the opposite of the Hide entry above.
		/// </summary>
		public static string Ids_Cmd_ConferenceMemberUnhide {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberUnhide");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberUnhideObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberUnhide");
			}
		}
		
		public static string Ids_Cmd_ConferenceMemberUnhideTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberUnhideTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberUnhideTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberUnhideTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConferenceMemberUnmute", the last of the member actions.
		/// </summary>
		public static string Ids_Cmd_ConferenceMemberUnmute {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberUnmute");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberUnmuteObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberUnmute");
			}
		}
		
		public static string Ids_Cmd_ConferenceMemberUnmuteTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceMemberUnmuteTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceMemberUnmuteTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceMemberUnmuteTT");
			}
		}
		
		/// <summary>
		/// The conference-room group (Lock, MuteAll, Unlock, UnmuteAll) uses
		/// "ids_cmd_ConferenceRoom..." keys and follows the same plain-plus-TT layout as the member
		/// group.
		/// </summary>
		public static string Ids_Cmd_ConferenceRoomLock {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceRoomLock");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceRoomLockObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceRoomLock");
			}
		}
		
		public static string Ids_Cmd_ConferenceRoomLockTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceRoomLockTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceRoomLockTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceRoomLockTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConferenceRoomMuteAll"; its counterpart "ids_cmd_ConferenceRoomUnmuteAll"
		/// is read by a separate pair below.
		/// </summary>
		public static string Ids_Cmd_ConferenceRoomMuteAll {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceRoomMuteAll");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceRoomMuteAllObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceRoomMuteAll");
			}
		}
		
		public static string Ids_Cmd_ConferenceRoomMuteAllTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceRoomMuteAllTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceRoomMuteAllTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceRoomMuteAllTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConferenceRoomUnlock".
		/// </summary>
		public static string Ids_Cmd_ConferenceRoomUnlock {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceRoomUnlock");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceRoomUnlockObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceRoomUnlock");
			}
		}
		
		public static string Ids_Cmd_ConferenceRoomUnlockTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceRoomUnlockTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceRoomUnlockTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceRoomUnlockTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConferenceRoomUnmuteAll".
		/// </summary>
		public static string Ids_Cmd_ConferenceRoomUnmuteAll {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceRoomUnmuteAll");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceRoomUnmuteAllObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceRoomUnmuteAll");
			}
		}
		
		public static string Ids_Cmd_ConferenceRoomUnmuteAllTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConferenceRoomUnmuteAllTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConferenceRoomUnmuteAllTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConferenceRoomUnmuteAllTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConsultationConferenceTT" exists only in TT form here, like the Answer
		/// entry.
		/// </summary>
		public static string Ids_Cmd_ConsultationConferenceTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConsultationConferenceTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConsultationConferenceTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConsultationConferenceTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConsultationRelease", with its TT form right after.
		/// </summary>
		public static string Ids_Cmd_ConsultationRelease {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConsultationRelease");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConsultationReleaseObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConsultationRelease");
			}
		}
		
		public static string Ids_Cmd_ConsultationReleaseTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConsultationReleaseTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConsultationReleaseTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConsultationReleaseTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConsultationTransferTT", another TT-only entry.
		/// </summary>
		public static string Ids_Cmd_ConsultationTransferTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConsultationTransferTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConsultationTransferTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConsultationTransferTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_ConsultationTT", the TT form of Ids_Cmd_Consultation.
		/// </summary>
		public static string Ids_Cmd_ConsultationTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_ConsultationTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_ConsultationTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_ConsultationTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_DialDigits", with "ids_cmd_DialDigitsTT" read separately below.
		/// </summary>
		public static string Ids_Cmd_DialDigits {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_DialDigits");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_DialDigitsObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_DialDigits");
			}
		}
		
		public static string Ids_Cmd_DialDigitsTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_DialDigitsTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_DialDigitsTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_DialDigitsTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_DialOrMakeCall"; the "Or" is part of the literal key, so the resource entry
		/// must carry the same name.
		/// </summary>
		public static string Ids_Cmd_DialOrMakeCall {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_DialOrMakeCall");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_DialOrMakeCallObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_DialOrMakeCall");
			}
		}
		
		public static string Ids_Cmd_DialOrMakeCallTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_DialOrMakeCallTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_DialOrMakeCallTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_DialOrMakeCallTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_Drop". "ids_cmd_DropTT" and "ids_cmd_DropSignallingTT" below are two more
		/// distinct entries, not variants chosen at run time.
		/// </summary>
		public static string Ids_Cmd_Drop {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_Drop");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_DropObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_Drop");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_DropSignallingTT", spelled with a double "l"; the resource entry must use
		/// the same spelling to be found.
		/// </summary>
		public static string Ids_Cmd_DropSignallingTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_DropSignallingTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_DropSignallingTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_DropSignallingTT");
			}
		}
		
		public static string Ids_Cmd_DropTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_DropTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_DropTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_DropTT");
			}
		}
		
		/// <summary>
		/// Hold and Unhold are separate keys, each with its own TT entry, the same as the mute and
		/// hide toggles.
		/// </summary>
		public static string Ids_Cmd_Hold {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_Hold");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_HoldObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_Hold");
			}
		}
		
		public static string Ids_Cmd_HoldTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_HoldTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_HoldTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_HoldTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_RedirectTT", the TT counterpart of Ids_Cmd_Redirect at the top of the
		/// class.
		/// </summary>
		public static string Ids_Cmd_RedirectTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_RedirectTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_RedirectTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_RedirectTT");
			}
		}
		
		/// <summary>
		/// The swap-hold entries use three keys (SwapHoldHeldTT, SwapHoldTT, and SwapHoldUnknown
		/// with its TT form), each resolved independently by its own pair.
		/// </summary>
		public static string Ids_Cmd_SwapHoldHeldTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_SwapHoldHeldTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_SwapHoldHeldTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_SwapHoldHeldTT");
			}
		}
		
		public static string Ids_Cmd_SwapHoldTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_SwapHoldTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_SwapHoldTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_SwapHoldTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_SwapHoldUnknown", the one swap-hold entry that also has a plain, non-TT
		/// form.
		/// </summary>
		public static string Ids_Cmd_SwapHoldUnknown {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_SwapHoldUnknown");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_SwapHoldUnknownObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_SwapHoldUnknown");
			}
		}
		
		public static string Ids_Cmd_SwapHoldUnknownTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_SwapHoldUnknownTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_SwapHoldUnknownTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_SwapHoldUnknownTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_Unhold".
		/// </summary>
		public static string Ids_Cmd_Unhold {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_Unhold");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_UnholdObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_Unhold");
			}
		}
		
		public static string Ids_Cmd_UnholdTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_UnholdTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_UnholdTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_UnholdTT");
			}
		}
		
		/// <summary>
		/// Setup entries read "ids_cmd_SetupConferenceMemberAdd" and "ids_cmd_SetupConference" with
		/// TT forms; these keys are distinct from the "ids_cmd_ConferenceMemberAdd" key above.
		/// </summary>
		public static string Ids_Cmd_SetupConferenceMemberAdd {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_SetupConferenceMemberAdd");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_SetupConferenceMemberAddObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_SetupConferenceMemberAdd");
			}
		}
		
		public static string Ids_Cmd_SetupConferenceMemberAddTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_SetupConferenceMemberAddTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_SetupConferenceMemberAddTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_SetupConferenceMemberAddTT");
			}
		}
		
		/// <summary>
		/// Key "ids_cmd_SetupConference".
		/// </summary>
		public static string Ids_Cmd_SetupConference {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_SetupConference");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_SetupConferenceObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_SetupConference");
			}
		}
		
		public static string Ids_Cmd_SetupConferenceTT {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_cmd_SetupConferenceTT");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_Cmd_SetupConferenceTTObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_cmd_SetupConferenceTT");
			}
		}
		
		/// <summary>
		/// Device-name keys keep "AnyDevice" capitalised and lowercase only "ids", so
		/// Ids_AnyDevice_Name_HomeOffice maps to "ids_AnyDevice_Name_HomeOffice", unlike the
		/// "ids_cmd_" command keys.
		/// </summary>
		public static string Ids_AnyDevice_Name_HomeOffice {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_AnyDevice_Name_HomeOffice");
			}
		}

		public static CALBEREL.Atlas.Resource.ATResourceString Ids_AnyDevice_Name_HomeOfficeObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_AnyDevice_Name_HomeOffice");
			}
		}
		
		/// <summary>
		/// Key "ids_AnyDevice_Name_Mobile", the second device name, read from the same
		/// "TelephonyCltExport" set as every other member.
		/// </summary>
		public static string Ids_AnyDevice_Name_Mobile {
			get {
				return CALBEREL.Atlas.Resource.ATResourceServices.GetString("TelephonyCltExport", "ids_AnyDevice_Name_Mobile");
			}
		}

		/// <summary>
		/// The final Obj member follows the same rule as the rest: a new ATResourceString per read,
		/// built from a set name and key that must match the string getter above.
		/// </summary>
		public static CALBEREL.Atlas.Resource.ATResourceString Ids_AnyDevice_Name_MobileObj {
			get {
				return new CALBEREL.Atlas.Resource.ATResourceString("TelephonyCltExport", "ids_AnyDevice_Name_Mobile");
			}
		}
	}
}
