/*
 * Filters telephony snapshots according to which of a user's rights are granted. A SecurityManager
 * holds the full list of rights and the allowed subset. Init works out the denied rights and turns
 * them into bit masks, clear flags and an option string kept in fields. ApplySecurity then passes
 * each PhoneSnapShotEvent to Apply, which uses those fields to strip line, phone, feature and call
 * data, hide numbers and, for a conference user, limit calls per participant. SyncCalls trims the
 * per-call allow lists, and the class also offers comparison, hashing and trace text for
 * debugging.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections;
using System.Xml.Serialization;
using System.Threading;

using CALBEREL.Atlas;

namespace CALBEREL.Atlas.Telephony
{
   /// <summary>
   /// Holds one rights configuration plus the filter state Init derives from it. The constructor,
   /// then Init, must run before ApplySecurity gives meaningful filtering.
   /// </summary>
   public class SecurityManager : IDebugObject
   {
      // ATT security rights
      private enumLineStates m_acMaskLineCaps = unchecked((enumLineStates)0xFFF00000);
      /// <summary>
      /// The masks start permissive and Init only narrows them, by clearing bits with &amp;= ~ or
      /// by zeroing them; Apply hands them to the snapshot's Modify methods.
      /// </summary>
      private enumLinePickupFlags m_acMaskPickupFlags = (enumLinePickupFlags.DirectedCallPickup | enumLinePickupFlags.Group);
      private enumPhoneStates m_acMaskPhoneCaps = unchecked((enumPhoneStates)0xFFF00000);
      private enumFeatures m_acMaskFeatures = (enumFeatures)(-1);
      /// <summary>
      /// These two start at zero and Init only ORs bits into them: ClearFeatureNumbers hides
      /// feature numbers, NewFeaturesReadonly marks features read-only.
      /// </summary>
      private enumFeatures m_acClearFeatureNumbers = (enumFeatures)0;
      private enumFeatures m_acNewFeaturesReadonly = (enumFeatures)0;
      private enumFeatureForwardFlags m_acMaskFeatureForwardFlags = (enumFeatureForwardFlags)0xF0FFFF;
      private enumCallStateFlags m_acMaskCallCaps = unchecked((enumCallStateFlags)0xFFF00000);
      private enumTransferModes m_acMaskTransferModes = (enumTransferModes)0xFFE;
      private enumCompleteModes m_acMaskCompleteModes = enumCompleteModes.Normal | enumCompleteModes.Consult;
      private enumCallInfo m_acMaskCallInfos = (enumCallInfo)(-1);
      private enumCallInfo m_acNewCallInfosReadonly = (enumCallInfo)0;
      /// <summary>
      /// A null list means no per-call restriction is in force. SyncIntArray leaves a null list
      /// untouched and turns a list emptied by filtering into null.
      /// </summary>
      private int[] m_acCallsCallInfoPartnerCallsAllowed = null;
      private int[] m_acCallsCallNumbersAllowed = null;
      /// <summary>
      /// When set, Apply runs the conference branch and checks each call against this user through
      /// GetUserAccess.
      /// </summary>
      private Guid? m_acConferenceUser = null;
      private enumCallNumbers m_acClearCallNumbers = (enumCallNumbers)0;
      private enumCallNumbers m_acClearCallNumbersWhileSignalling = (enumCallNumbers)0;
      /// <summary>
      /// Set only by Init. ClearAll wipes line and phone state and all calls,
      /// ClearLineAndPhoneState keeps only fixed state bits, and ClearCalls removes all calls.
      /// </summary>
      private bool m_bClearAll = false;
      private bool m_bClearLineAndPhoneState = false;
      private bool m_bClearCalls = false;

      /// <summary>
      /// Defaults to true, so before Init runs, or when Init finds nothing denied outside a
      /// conference, Apply only traces and leaves the snapshot unchanged.
      /// </summary>
      private bool m_acAll = true;
      /// <summary>
      /// Built up by Init through ATTCltRoot.AddOptionInt. Apply calls ClearCallNumbers only when
      /// this string is non-empty, so the early-return paths in Init leave number hiding off.
      /// </summary>
      private string m_acFireEditNumberEventsOptions = "";

      // logging
      private string m_LogContextFmt = "CALBEREL.Atlas.Telephony.SecurityManager.{0}";
      /// <summary>
      /// With the default format, a call from Init yields
      /// "CALBEREL.Atlas.Telephony.SecurityManager.Init". After Init with tag "x" and ID 7, it
      /// yields "CALBEREL.Atlas.Telephony.SecurityManager(x)[7].Init".
      /// </summary>
      private string LogContext([CallerMemberName] string a_func = "") { return String.Format(m_LogContextFmt, a_func); }
      /// <summary>
      /// Baseline text recorded by TraceCallsChangeStart for TraceCallsChangeEnd to show before and
      /// after.
      /// </summary>
      private string m_traceCalls = "";

      private SecurityGroup m_parent;
      private StringCollection m_rights;
      public StringCollection Rights
      {
         get { return m_rights; }
      }
      private StringCollection m_rightsAllowed;
      public StringCollection RightsAllowed
      {
         get { return m_rightsAllowed; }
      }
      /// <summary>
      /// Stays null until Init fills it with every right in m_rights that is missing from
      /// m_rightsAllowed.
      /// </summary>
      private StringCollection m_rightsDenied = null;
      public StringCollection RightsDenied
      {
         get { return m_rightsDenied; }
      }

      /// <summary>
      /// Only stores the collections as given. Init later reads them and requires both to be
      /// non-null, because it enumerates m_rights and calls Contains on m_rightsAllowed.
      /// </summary>
      public SecurityManager(SecurityGroup a_parent, StringCollection a_rights, StringCollection a_rightsAllowed)
      {
         m_parent = a_parent;
         m_rights = a_rights;
         m_rightsAllowed = a_rightsAllowed;
      }

      /// <summary>
      /// A null collection counts as having no rights.
      /// </summary>
      public bool HasRight(string a_right)
      {
         if (m_rights != null && m_rights.Contains(a_right))
            return true;
         return false;
      }

      public bool IsRightAllowed(string a_right)
      {
         if (m_rightsAllowed != null && m_rightsAllowed.Contains(a_right))
            return true;
         return false;
      }

      /// <summary>
      /// Returns false for every right before Init, because m_rightsDenied is still null then.
      /// </summary>
      public bool IsRightDenied(string a_right)
      {
         if (m_rightsDenied != null && m_rightsDenied.Contains(a_right))
            return true;
         return false;
      }

      /// <summary>
      /// Compares both collections as sets through CompareStringCollection, so a null collection
      /// and an empty one count as equal.
      /// </summary>
      public bool HasEqualRights(StringCollection a_rights, StringCollection a_rightsAllowed)
      {
         if (CompareStringCollection(m_rights, a_rights) == false)
            return false;
         if (CompareStringCollection(m_rightsAllowed, a_rightsAllowed) == false)
            return false;
         return true;
      }

      public bool HasEqualRights(SecurityManager a_other)
      {
         if (a_other == null)
            return false;
         return HasEqualRights(a_other.m_rights, a_other.m_rightsAllowed);
      }

      public int[] CallsCallInfoPartnerCallsAllowed
      {
         get { return m_acCallsCallInfoPartnerCallsAllowed; }
         set { m_acCallsCallInfoPartnerCallsAllowed = value; }
      }

      public int[] CallsCallNumbersAllowed
      {
         get { return m_acCallsCallNumbersAllowed; }
         set { m_acCallsCallNumbersAllowed = value; }
      }

      /// <summary>
      /// Filters both per-call lists with the same valid and invalid handles and returns true if
      /// either list shrank, so callers can tell whether the filter state changed.
      /// </summary>
      public bool SyncCalls(IReadOnlyList<int> a_callsValid, IReadOnlyList<int> a_callsInvalid)
      {
         bool changed = false;
         if (SyncIntArray(ref m_acCallsCallNumbersAllowed, a_callsValid, a_callsInvalid) == true)
            changed = true;
         if (SyncIntArray(ref m_acCallsCallInfoPartnerCallsAllowed, a_callsValid, a_callsInvalid) == true)
            changed = true;
         return changed;
      }

      public Guid? ConferenceUser
      {
         get { return m_acConferenceUser; }
         set { m_acConferenceUser = value; }
      }

      /// <summary>
      /// Must be called before TraceCallsChangeEnd; otherwise the "before" part is whatever was
      /// recorded last, or an empty string.
      /// </summary>
      public void TraceCallsChangeStart()
      {
         m_traceCalls = TraceCalls();
      }

      /// <summary>
      /// Gives "before-&gt;after", for example
      /// "CallsCallNumbersAllowed:3,-&gt;CallsCallNumbersAllowed:3,5,".
      /// </summary>
      public string TraceCallsChangeEnd()
      {
         return m_traceCalls + "->" + TraceCalls();
      }

      /// <summary>
      /// Each number is followed by a comma, and a null list is left out entirely, so two null
      /// lists give an empty string.
      /// </summary>
      public string TraceCalls()
      {
         string msg = "";
         if (m_acCallsCallNumbersAllowed != null)
         {
            msg += "CallsCallNumbersAllowed:";
            foreach (int call in m_acCallsCallNumbersAllowed)
               msg += call.ToString() + ",";
         }
         if (m_acCallsCallInfoPartnerCallsAllowed != null)
         {
            msg += "CallsCallInfoPartnerCallsAllowed:";
            foreach (int call in m_acCallsCallInfoPartnerCallsAllowed)
               msg += call.ToString() + ",";
         }
         return msg;
      }

      /// <summary>
      /// Keeps a handle only if it is in arrValid (or arrValid is null) and not in arrInvalid; the
      /// invalid list wins. For example, arr {3,5,7}, valid {3,7} and invalid {7} give {3} and
      /// return true.
      /// </summary>
      private static bool SyncIntArray(ref int[] arr, IReadOnlyList<int> arrValid, IReadOnlyList<int> arrInvalid)
      {
         if (arr == null)
            return false;
         ArrayList newArr = new ArrayList(); ;
         foreach (int i in arr)
         {
            bool found = false;
            if (arrValid != null)
            {
               foreach (int valid in arrValid)
               {
                  if (i == valid)
                  {
                     found = true;
                     break;
                  }
               }
            }
            else
               found = true;

            if (arrInvalid != null)
            {
               foreach (int invalid in arrInvalid)
               {
                  if (i == invalid)
                  {
                     found = false;
                     break;
                  }
               }
            }

            if (found == true)
               newArr.Add(i);
         }
         // Because entries are only ever removed, a shorter result is the only possible change, so
         // equal length means nothing changed and arr is left as is.
         if (newArr.Count < arr.Length)
         {
            if (newArr.Count == 0)
               arr = null;
            else
               arr = (int[])newArr.ToArray(typeof(System.Int32));
            return true;
         }
         return false;
      }

      /// <summary>
      /// Treats null and empty as equal and otherwise checks equal length plus membership of each
      /// arr1 element in arr2, ignoring order. {1,1,2} against {1,2,2} therefore returns true,
      /// since multiplicity is not compared.
      /// </summary>
      public static bool CompareIntArray(int[] arr1, int[] arr2)
      {
         if (arr1 == null || arr1.Length == 0)
            return (arr2 == null || arr2.Length == 0);
         if (arr2 == null || arr2.Length == 0)
            return (arr1 == null || arr1.Length == 0);
         if (arr1.Length != arr2.Length)
            return false;
         foreach (int i in arr1)
         {
            bool found = false;
            foreach (int j in arr2)
            {
               if (i == j)
               {
                  found = true;
                  break;
               }
            }
            if (found == false)
               return false;
         }
         return true;
      }

      /// <summary>
      /// An empty or null container contains only an empty or null list, while an empty or null
      /// contained list is always contained. Otherwise every contained value must appear somewhere
      /// in the container.
      /// </summary>
      public static bool ContainsIntArray(int[] arr1_containing, int[] arr2_contained)
      {
         if (arr1_containing == null || arr1_containing.Length == 0)
            return (arr2_contained == null || arr2_contained.Length == 0);
         if (arr2_contained == null || arr2_contained.Length == 0)
            return true;
         foreach (int contained in arr2_contained)
         {
            bool found = false;
            foreach (int containing in arr1_containing)
            {
               if (containing == contained)
               {
                  found = true;
                  break;
               }
            }
            if (found == false)
               return false;
         }
         return true;
      }

      /// <summary>
      /// Same set-like rule as CompareIntArray, using ordinal, case-sensitive string equality
      /// through ==.
      /// </summary>
      public static bool CompareStringCollection(StringCollection arr1, StringCollection arr2)
      {
         if (arr1 == null || arr1.Count == 0)
            return (arr2 == null || arr2.Count == 0);
         if (arr2 == null || arr2.Count == 0)
            return (arr1 == null || arr1.Count == 0);
         if (arr1.Count != arr2.Count)
            return false;
         foreach (string i in arr1)
         {
            bool found = false;
            foreach (string j in arr2)
            {
               if (i == j)
               {
                  found = true;
                  break;
               }
            }
            if (found == false)
               return false;
         }
         return true;
      }

      /// <summary>
      /// Compares rights, allowed rights, both per-call lists as unordered sets and the conference
      /// user; a null user only equals a null user.
      /// </summary>
      public override bool Equals(object a_other)
      {
         if (a_other == null)
            return false;
         SecurityManager other = a_other as SecurityManager;
         if (other == null)
            return false;

         if (HasEqualRights(other.m_rights, other.m_rightsAllowed) == false)
            return false;
         if (CompareIntArray(other.m_acCallsCallInfoPartnerCallsAllowed, m_acCallsCallInfoPartnerCallsAllowed) == false)
            return false;
         if (CompareIntArray(other.m_acCallsCallNumbersAllowed, m_acCallsCallNumbersAllowed) == false)
            return false;
         if (other.m_acConferenceUser.HasValue != m_acConferenceUser.HasValue)
            return false;
         if (other.m_acConferenceUser.HasValue && other.m_acConferenceUser.Value != m_acConferenceUser.Value)
            return false;
         // compare not required  m_acFireEditNumberEventsOptions = ""
         return true;
      }

      /// <summary>
      /// Joins rights, allowed rights and denied rights, each separated by "|", in collection
      /// order, then hashes the resulting string.
      /// </summary>
      public override int GetHashCode()
      {
         StringBuilder hash = new StringBuilder();
         if (m_rights != null)
            hash.Append(string.Join(",", m_rights));
         hash.Append("|");
         if (m_rightsAllowed != null)
            hash.Append(string.Join(",", m_rightsAllowed));
         hash.Append("|");

         if (m_rightsDenied != null)
            hash.Append(string.Join(",", m_rightsDenied));
         hash.Append("|");

         // compare not required  m_acFireEditNumberEventsOptions = ""

         return hash.ToString().GetHashCode();
      }

      /// <summary>
      /// Returns "not initialized" before Init. After Init it returns either "full access" or a
      /// list of every right with denied ones marked, then the call lists and the conference user
      /// on separate lines.
      /// </summary>
      public string TraceInfo()
      {
         string msg;
         if (m_rightsDenied == null)
            msg = "not initialized";
         else
         {
            if (m_rightsDenied.Count == 0)
            {
               msg = "full access";
               if (m_debugObjectName.IndexOf('-') != -1)
                  SecurityGroupLookup.GetHashCodeRights(SecurityGroupLookup.GetAllRightsConst(), SecurityGroupLookup.GetAllRightsConst(), m_rights, m_rightsAllowed);
            }
            else
            {
               msg = String.Format("Access to {0} rights denied", m_rightsDenied.Count);
               foreach (string right in m_rights)
               {
                  msg += Environment.NewLine + "right: " + right;
                  if (m_rightsDenied.Contains(right) == true)
                     msg += " (denied)";
               }
            }
         }

         msg += Environment.NewLine + "Calls: " + TraceCalls();

         if (m_acConferenceUser.HasValue)
            msg += Environment.NewLine + "Conference: " + m_acConferenceUser.Value.ToString();

         return msg;
      }

      /// <summary>
      /// Derives the denied rights and, from them, every mask and flag used by Apply. The order of
      /// the blocks matters, because later blocks read values set by earlier ones, for example the
      /// transfer-mode mask and the cleared call numbers. Calling it twice keeps masks already
      /// narrowed by the first call.
      /// </summary>
      public void Init(string a_LogContextTag, bool a_conference)
      {
         if (a_LogContextTag != null)
         {
            m_debugObjectName = a_LogContextTag;
            m_LogContextFmt = String.Format("CALBEREL.Atlas.Telephony.SecurityManager({0})[{1}].", m_debugObjectName, m_debugObjectID) + "{0}";
         }

         TelephonyDebug.RegisterDebugObject(this);

         // With rights {A,B} and allowed {A}, the denied set is {B}. Because it is built from
         // m_rights, every denied right is also in m_rights.
         m_rightsDenied = new StringCollection();
         foreach (string right in m_rights)
         {
            if (m_rightsAllowed.Contains(right) == false)
               m_rightsDenied.Add(right);
         }

         if (m_debugTrace == true)
            Log.Security.LOG_DEBUGHIGH(LogContext(), TraceInfo());

         // With nothing denied and no conference, m_acAll stays true and Apply skips filtering; a
         // conference always goes on to build masks.
         if (m_rightsDenied.Count == 0 && a_conference == false)
         {
            m_acAll = true;
            return;
         }

         m_acAll = false;

         //////////////////////////////////////
         if (m_rightsDenied.Contains("VirtualLine.Monitor") == true)
         {
            // Denied monitoring zeroes every mask and returns early, so no options are added,
            // Apply never calls ClearCallNumbers, and the conference transfer-mode override below
            // is skipped.
            m_bClearAll = true;
            m_bClearLineAndPhoneState = true;
            m_acMaskLineCaps = 0;
            m_acMaskPhoneCaps = 0;
            m_acMaskPickupFlags = 0;
            m_acMaskFeatures = 0;
            m_acMaskFeatureForwardFlags = 0;
            m_bClearCalls = true;
            m_acMaskCallCaps = 0;
            m_acMaskTransferModes = 0;
            m_acMaskCompleteModes = 0;
            m_acMaskCallInfos = 0;
            m_acNewCallInfosReadonly = 0;
            m_acClearCallNumbers = 0;
            m_acClearCallNumbersWhileSignalling = 0;
            return;
         }

         // Line state is visible. Dialling is removed from the line caps only when some dial right
         // exists but neither dial right is allowed, and an owner right that is present but denied
         // also removes hook-switch control and all pickup flags.
         if (m_rightsAllowed.Contains("VirtualLine.MonitorLineState") == true)
         {
            if (m_rights.Contains("VirtualLine.DialExternal") == true || m_rights.Contains("VirtualLine.DialInternal") == true)
            {
               if (m_rightsAllowed.Contains("VirtualLine.DialExternal") == false && m_rightsAllowed.Contains("VirtualLine.DialInternal") == false)
                  m_acMaskLineCaps &= ~(enumLineStates.MakeCall);
            }

            if (m_rights.Contains("VirtualLine.Owner") == true && m_rightsDenied.Contains("VirtualLine.Owner") == true)
            {
               m_acMaskLineCaps &= ~(enumLineStates.HookSwitchChange);
               m_acMaskPickupFlags = 0;
            }
         }
         else if (m_rightsDenied.Contains("VirtualLine.MonitorLineState") == true)
         {
            // Without line-state monitoring, only fixed state bits survive in Apply and all line,
            // phone and pickup capabilities are zeroed.
            m_bClearLineAndPhoneState = true;
            m_acMaskLineCaps = 0;
            m_acMaskPhoneCaps = 0;
            m_acMaskPickupFlags = 0;
         }

         //////////////////////////////////////
         if (m_rightsAllowed.Contains("VirtualLine.MonitorForwardingState") == true)
         {
            // Forwarding becomes read-only when forwarding rights exist but neither variant is
            // allowed. Denied forwarding-number monitoring marks the forwarding numbers to be
            // hidden.
            if (m_rights.Contains("VirtualLine.SetForwardingExternal") == true || m_rights.Contains("VirtualLine.SetForwardingInternal") == true)
            {
               if (m_rightsAllowed.Contains("VirtualLine.SetForwardingExternal") == false && m_rightsAllowed.Contains("VirtualLine.SetForwardingInternal") == false)
                  m_acNewFeaturesReadonly |= enumFeatures.Forwarding;
            }

            if (m_rights.Contains("VirtualLine.MonitorForwardingNumbers") == true && m_rightsDenied.Contains("VirtualLine.MonitorForwardingNumbers") == true)
               m_acClearFeatureNumbers |= enumFeatures.Forwarding;
         }
         else if (m_rightsDenied.Contains("VirtualLine.MonitorForwardingState") == true)
         {
            // Without forwarding-state monitoring, forwarding is removed from the feature mask
            // along with all forward flags.
            m_acMaskFeatures &= ~enumFeatures.Forwarding;
            m_acMaskFeatureForwardFlags = 0;
         }

         // A denied owner right removes a fixed group of feature bits and marks another fixed
         // group read-only.
         if (m_rights.Contains("VirtualLine.Owner") == true && m_rightsDenied.Contains("VirtualLine.Owner") == true)
         {
            m_acMaskFeatures &= ~(enumFeatures)0xF0F00F;
            m_acNewFeaturesReadonly |= (enumFeatures)0xF0F0FC0;
         }

         // Records the hidden-feature bits as the "MaskFeatures" option, so Apply's
         // ClearCallNumbers also hides feature numbers.
         if (m_acClearFeatureNumbers != enumFeatures.None)
            ATTCltRoot.AddOptionInt(ref m_acFireEditNumberEventsOptions, "MaskFeatures", (int)m_acClearFeatureNumbers);

         //////////////////////////////////////
         if (m_rightsAllowed.Contains("VirtualLine.MonitorCallState") == true)
         {
            // Call-state branch. Each present-but-denied right clears the matching call
            // capability, for example Pickup clears Accept, and a denied Drop also zeroes the
            // complete modes.
            if (m_rights.Contains("VirtualLine.DialExternal") == true || m_rights.Contains("VirtualLine.DialInternal") == true)
            {
               if (m_rightsAllowed.Contains("VirtualLine.DialExternal") == false && m_rightsAllowed.Contains("VirtualLine.DialInternal") == false)
                  m_acMaskCallCaps &= ~enumCallStateFlags.MakeCall;
            }

            if (m_rights.Contains("VirtualLine.Pickup") == true && m_rightsDenied.Contains("VirtualLine.Pickup") == true)
               m_acMaskCallCaps &= ~enumCallStateFlags.Accept;

            if (m_rights.Contains("VirtualLine.Drop") == true && m_rightsDenied.Contains("VirtualLine.Drop") == true)
            {
               m_acMaskCallCaps &= ~enumCallStateFlags.Drop;
               m_acMaskCompleteModes = 0;
            }

            // A denied Transfer clears a fixed set of transfer-mode bits, and the redirect check
            // below clears one more bit. If both fire, the mask can reach zero, which the next
            // check relies on.
            if (m_rights.Contains("VirtualLine.Transfer") == true && m_rightsDenied.Contains("VirtualLine.Transfer") == true)
               m_acMaskTransferModes &= ~(enumTransferModes)0xFBE;

            if (m_rights.Contains("VirtualLine.RedirectExternal") == true || m_rights.Contains("VirtualLine.RedirectInternal") == true || m_rights.Contains("VirtualLine.TeamPickup") == true)
            {
               if (m_rightsAllowed.Contains("VirtualLine.RedirectExternal") == false && m_rightsAllowed.Contains("VirtualLine.RedirectInternal") == false && m_rightsAllowed.Contains("VirtualLine.TeamPickup") == false)
                  m_acMaskTransferModes &= ~(enumTransferModes)0x40;
            }

            // With no transfer mode left, CompleteViaUpdate is removed as well.
            if (m_acMaskTransferModes == 0)
               m_acMaskCallCaps &= ~(enumCallStateFlags.CompleteViaUpdate);

            if (m_rights.Contains("VirtualLine.MonitorNumbers") == true || m_rights.Contains("VirtualLine.MonitorNumbersWhileSignalling") == true || m_rights.Contains("VirtualLine.MonitorNumbersAfterTeamPickup") == true)
            {
               // If MonitorNumbers is held, numbers are hidden only when it is denied. If it is
               // not held, a denied AfterTeamPickup right hides them instead.
               if (m_rights.Contains("VirtualLine.MonitorNumbers") == true)
               {
                  if (m_rightsDenied.Contains("VirtualLine.MonitorNumbers") == true)
                     m_acClearCallNumbers = (enumCallNumbers)0xFFFF;
               }
               else if (m_rightsDenied.Contains("VirtualLine.MonitorNumbersAfterTeamPickup") == true)
               {
                  m_acClearCallNumbers = (enumCallNumbers)0xFFFF;
               }

               // Without its own right, the while-signalling setting copies the general one, so
               // both hide the same numbers.
               if (m_rights.Contains("VirtualLine.MonitorNumbersWhileSignalling") == true)
               {
                  if (m_rightsDenied.Contains("VirtualLine.MonitorNumbersWhileSignalling") == true)
                     m_acClearCallNumbersWhileSignalling = (enumCallNumbers)0xFFFF;
               }
               else
                  m_acClearCallNumbersWhileSignalling = m_acClearCallNumbers;

               // Only numbers hidden both in general and while signalling lead to removing
               // call-info bits. An allowed AfterTeamPickup right leaves this at zero, and also
               // clears all hiding when there is no per-call number list.
               enumCallNumbers checkClearCallInfo = 0;
               if (m_rightsAllowed.Contains("VirtualLine.MonitorNumbersAfterTeamPickup") == true)
               {
                  if (m_acCallsCallNumbersAllowed == null) 
                  {                  
                     m_acClearCallNumbers = 0;
                     m_acClearCallNumbersWhileSignalling = 0;
                  }
               }
               else
                  checkClearCallInfo = m_acClearCallNumbers & m_acClearCallNumbersWhileSignalling;

               // Each number-type bit present in checkClearCallInfo removes its matching fixed
               // group of bits from the call-info mask.
               if ((checkClearCallInfo & (enumCallNumbers)0x1) != 0)
                  m_acMaskCallInfos &= ~(enumCallInfo)0x20;
               if ((checkClearCallInfo & (enumCallNumbers)0x2) != 0)
                  m_acMaskCallInfos &= ~(enumCallInfo)0x40;
               if ((checkClearCallInfo & (enumCallNumbers)0x4) != 0)
                  m_acMaskCallInfos &= ~(enumCallInfo)0x280;
               if ((checkClearCallInfo & (enumCallNumbers)0x8) != 0)
                  m_acMaskCallInfos &= ~(enumCallInfo)0x500;
               if ((checkClearCallInfo & (enumCallNumbers)0xFF00) != 0)
                  m_acMaskCallInfos &= ~(enumCallInfo)0x70000;
            }

            if (m_rights.Contains("VirtualLine.MonitorPartnerCalls") == true && m_rightsDenied.Contains("VirtualLine.MonitorPartnerCalls") == true)
               m_acMaskCallInfos &= ~enumCallInfo.PartnerCalls;

            // A denied owner right removes several fixed call-info bits including PartnerCalls,
            // and makes every new call info read-only.
            if (m_rights.Contains("VirtualLine.Owner") == true && m_rightsDenied.Contains("VirtualLine.Owner") == true)
            {
               m_acMaskCallInfos &= ~(enumCallInfo)0x8;
               m_acMaskCallInfos &= ~enumCallInfo.PartnerCalls;
               m_acMaskCallInfos &= ~(enumCallInfo)0x800000;
               m_acMaskCallInfos &= ~(enumCallInfo)0x1000000;
               m_acMaskCallInfos &= ~(enumCallInfo)0x2000000;

               m_acNewCallInfosReadonly = (enumCallInfo)(-1);
            }
         }
         else if (m_rightsDenied.Contains("VirtualLine.MonitorCallState") == true)
         {
            // Without call-state monitoring, all calls are cleared and every call mask and number
            // setting is reset to zero.
            m_bClearCalls = true;

            m_acMaskCallCaps = 0;
            m_acMaskTransferModes = 0;
            m_acMaskCompleteModes = 0;
            m_acMaskCallInfos = 0;
            m_acNewCallInfosReadonly = 0;

            m_acClearCallNumbers = 0;
            m_acClearCallNumbersWhileSignalling = 0;
         }

         // The union of both number-hiding masks becomes "MaskNumbers". "CallStateChange" is
         // always added at this point, including more snapshot change kinds when the two masks
         // differ.
         if ((m_acClearCallNumbers | m_acClearCallNumbersWhileSignalling) != 0)
            ATTCltRoot.AddOptionInt(ref m_acFireEditNumberEventsOptions, "MaskNumbers", (int)(m_acClearCallNumbers | m_acClearCallNumbersWhileSignalling));
         if (m_acClearCallNumbers != m_acClearCallNumbersWhileSignalling)
            ATTCltRoot.AddOptionInt(ref m_acFireEditNumberEventsOptions, "CallStateChange", (int)(enumSnapShotChanges.CallState | enumSnapShotChanges.CallCaps | enumSnapShotChanges.TranferModes));
         else
            ATTCltRoot.AddOptionInt(ref m_acFireEditNumberEventsOptions, "CallStateChange", (int)enumSnapShotChanges.CallState);

         // For a conference, the owner right overrides all earlier transfer-mode narrowing: denied
         // gives zero, granted gives Int32.MaxValue. Without the owner right the mask is left as
         // computed.
         if (a_conference == true)
         { // CONFERENCE
            if (m_rights.Contains("VirtualLine.Owner") == true)
            {
               if (m_rightsDenied.Contains("VirtualLine.Owner") == true)
                  m_acMaskTransferModes = (enumTransferModes)0;
               else
                  m_acMaskTransferModes = (enumTransferModes)Int32.MaxValue;
            }
         }
      }

      /// <summary>
      /// Edits the snapshot in place in a fixed order: capabilities, state clearing, features,
      /// calls, numbers, then UpdateChange and IsSecured. a_bUpdate is passed through so the
      /// snapshot can tell an incremental update from a full snapshot.
      /// </summary>
      private void Apply(PhoneSnapShotEvent a_snapShot, bool a_bUpdate)
      {
         if (m_acAll == true)
         {
            if (m_debugTrace == true || a_snapShot.DebugTrace == true)
               Log.Security.LOG_DEBUGHIGH(LogContext(), "full access:{0}{1}", Environment.NewLine, a_snapShot.TraceAll());
            return;
         }
         // Starts the before/after trace that is logged at the end of this method when tracing is
         // on for the manager or the snapshot.
         if (m_debugTrace == true || a_snapShot.DebugTrace == true)
            a_snapShot.TraceAllChangeStart();

         PhoneSnapShotClass snapShot = a_snapShot.SnapShot;

         // Capability masks are applied first, before any call clearing.
         snapShot.ModifyLineCaps(m_acMaskLineCaps, m_acMaskFeatures, m_acNewFeaturesReadonly, m_acMaskFeatureForwardFlags,
                                 m_acMaskPickupFlags, m_acMaskTransferModes, m_acMaskCompleteModes, m_acMaskCallInfos, m_acNewCallInfosReadonly, a_bUpdate);
         snapShot.ModifyPhoneCaps(m_acMaskPhoneCaps, a_bUpdate);

         // ClearAll zeroes both states; otherwise ClearLineAndPhoneState keeps only the bits
         // selected by the fixed masks and clears the rest.
         if (m_bClearAll == true)
         {
            snapShot.LineState = 0;
            snapShot.PhoneState = 0;
         }
         else if (m_bClearLineAndPhoneState == true)
         {
            snapShot.LineState = (enumLineStates)0x80 & snapShot.LineState;
            snapShot.PhoneState = (enumPhoneStates)0x400 & snapShot.PhoneState;
         }

         snapShot.ModifyFeatures(m_acMaskFeatures, a_bUpdate);

         // ClearAll or ClearCalls removes every call, and then the per-call and call-info
         // filtering is skipped.
         if (m_bClearAll == true || m_bClearCalls == true)
         {
            a_snapShot.ClearAllCalls();
         }
         else
         {
            if (m_acConferenceUser != null)
            {
               // CONFERENCE
               Tuple<ATGuid, ConferenceChange> convtx = a_snapShot.ConferenceParentChange;
               // With no conference change, or no calls in it, this viewer sees no calls.
               // Otherwise calls are rechecked when calls are new or changed, or when this is a
               // full snapshot.
               if (convtx == null || (convtx.Item2 & ConferenceChange.HasCalls) == 0)
                  a_snapShot.ClearAllCalls();
               else if ((convtx.Item2 & (ConferenceChange.NewCalls | ConferenceChange.CallChange)) != 0 ||
                        (a_bUpdate == false && (convtx.Item2 & ConferenceChange.HasCalls) != 0))
               {
                  // Uses a zero filter when new calls are flagged or this is a full snapshot, and
                  // enumFilterCalls.New for a plain call change.
                  enumFilterCalls filter = (convtx.Item2 & ConferenceChange.NewCalls) != 0 || a_bUpdate == false ? (enumFilterCalls)0 : enumFilterCalls.New;
                  PBX.FsSipPbxLine line = a_snapShot.Line.PBX.PbxFsSipLine(a_snapShot.Line.Guid);
                  IReadOnlyList<int> changedCalls = a_snapShot.FindCallHandles(filter, (enumCallChange)(-1));
                  foreach (int callHandle in changedCalls)
                  {
                     Telephony.PBX.CB.ConferenceBaseCall konfCall = line != null ? line.FindCall(callHandle) as Telephony.PBX.CB.ConferenceBaseCall : null;
                     enumTransferModes transferMode = 0;
                     // A call the user may not access is shown as Offering if its old state was
                     // beyond Offering, and is removed otherwise; an accessible call gets the
                     // transfer modes returned by GetUserAccess.
                     if (konfCall == null || konfCall.GetUserAccess(m_acConferenceUser.Value, true, out transferMode) == false)
                     {
                        // viewer does not participate in konferenz or get this call ..
                        if (a_snapShot.GetOldState(callHandle) > enumCallStates.Offering)
                           snapShot.set_CallState(callHandle, enumCallStates.Offering);
                        else
                           a_snapShot.ClearCall(callHandle);
                     }
                     else
                     {
                        snapShot.set_TransferModes(callHandle, transferMode);
                     }
                  }
               }
            }

            // Call caps are masked after the conference step, so per-call transfer modes set above
            // still pass through m_acMaskTransferModes.
            snapShot.ModifyCallCaps(m_acMaskCallCaps, m_acMaskTransferModes, a_bUpdate);
            // Partner calls are limited to the allowed list only while PartnerCalls is still in
            // the mask. If the mask already removed PartnerCalls, the list is not needed.
            if (m_acCallsCallInfoPartnerCallsAllowed != null && (m_acMaskCallInfos & enumCallInfo.PartnerCalls) != 0)
               a_snapShot.ClearCallInfos(enumCallInfo.PartnerCalls, m_acCallsCallInfoPartnerCallsAllowed, a_bUpdate);
            // When the line's PBX has an MXP part, a further fixed group of call-info bits is
            // removed.
            if (m_acAll == false && a_snapShot.Line.PBX.PbxMXP != null)
               snapShot.ModifyCallInfos(m_acMaskCallInfos & ~(enumCallInfo)0x1E0, a_bUpdate);
            else
               snapShot.ModifyCallInfos(m_acMaskCallInfos, a_bUpdate);
         }

         // Number hiding runs even after all calls are cleared, because feature numbers are hidden
         // here too.
         if (m_acFireEditNumberEventsOptions.Length > 0)
            a_snapShot.ClearCallNumbers(m_acClearCallNumbers, m_acClearCallNumbersWhileSignalling, m_acCallsCallNumbersAllowed,
                                        m_acClearFeatureNumbers, m_acFireEditNumberEventsOptions, a_bUpdate);

         // Commits the edits before the event is marked as secured.
         snapShot.UpdateChange();

         a_snapShot.IsSecured = true;

         if (m_debugTrace == true || a_snapShot.DebugTrace == true)
            Log.Security.LOG_DEBUGHIGH(LogContext(), a_snapShot.TraceAllChangeEnd());
      }

      /// <summary>
      /// Does nothing for a null manager. Any exception from Apply is logged and swallowed, so the
      /// snapshot keeps the edits made before the failure and IsSecured stays unset.
      /// </summary>
      public static void ApplySecurity(SecurityManager a_secMng, PhoneSnapShotEvent a_snapShot, bool a_bUpdate)
      {
         if (a_secMng == null)
            return;
         Stopwatch watch = null;
         try
         {
            // Timing is measured only for conference users, and only when module debug logging is
            // enabled.
            if (Log.Module.IsDebugEnabled == true) 
            {
               if (a_secMng.ConferenceUser != null)
                  watch = Stopwatch.StartNew();
            }

            a_secMng.Apply(a_snapShot, a_bUpdate);
         }
         catch (Exception ex)
         {
            Log.Security.LOG_DEBUG(a_secMng.LogContext(), ex);
         }
         finally
         {
            if (watch != null)
            {
               watch.Stop();
               Log.Module.TRACE_SRC(() => a_secMng.LogContext(), () => String.Format("CONFERENCE: Security time {0} ms", watch.ElapsedMilliseconds));
            }
         }
      }

      #region IDebugObject Members
      public long DebugObjectID { get { return m_debugObjectID; } }
      /// <summary>
      /// Assigned from TelephonyDebug when the object is created, and used in the log context
      /// format built by Init.
      /// </summary>
      private long m_debugObjectID = TelephonyDebug.NewDebugObjectID;

      public string DebugObjectSource { get { return "SecurityManager"; } }

      public string DebugObjectName { get { return m_debugObjectName; } }
      private string m_debugObjectName = "";

      /// <summary>
      /// Combines TraceInfo with the trace of each snapshot the parent group links to this manager.
      /// Any exception is returned as text, so debug queries do not fail.
      /// </summary>
      public string DebugObjectInfo
      {
         get
         {
            try
            {
               string msg = TraceInfo();
               ArrayList snapShots = m_parent.FindSecCltSnapShot(this);
               if (snapShots != null)
               {
                  foreach (PhoneSnapShotEvent snapShot in snapShots)
                     msg += Environment.NewLine + snapShot.TraceAll();
               }
               return msg;
            }
            catch (Exception ex)
            {
               return ex.ToString();
            }
         }
      }

      /// <summary>
      /// Valid only while the parent group still holds this manager.
      /// </summary>
      public bool DebugObjectValid { get { return m_parent.HasSecurityManager(this); } }
      public ATGuid AdminObjectGuid { get { return ATGuid.EmptyGuid(); } }
      public IDebugObject[] GetDebugObjectChilds(bool a_srv2clt) { return null; }

      private bool m_debugTrace = false;
      /// <summary>
      /// Any non-zero value turns tracing on, and the getter reports only 0 or 1.
      /// </summary>
      public byte DebugTrace { get { return (byte)(m_debugTrace == false ? 0 : 1); } set { m_debugTrace = value > 0 ? true : false; } }
      #endregion
   }
}
