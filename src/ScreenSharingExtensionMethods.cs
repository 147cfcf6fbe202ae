/*
 * Formats a lazy list's element count as prefix followed by count for tracing, returning null
 * without forcing creation when the list is null or not yet built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas.Telephony.ScreenSharing;

namespace CALBEREL.Atlas.Telephony
{
	internal static class ScreenSharingExtensionMethods
	{
		public static string TraceCount(this Lazy<List<string>> aList, string aPrefix = null)
		{
			if (aList == null || false == aList.IsValueCreated) return null;

			// For example, prefix "n=" with 3 items gives "n=3"; a null prefix formats as empty
			// text, giving "3".
			return string.Format("{0}{1}", aPrefix, aList.Value.Count);
		}

		public static string TraceCount(this Lazy<List<ATTScreenSharingMember>> aList, string aPrefix = null)
		{
			if (aList == null || false == aList.IsValueCreated) return null;

			return string.Format("{0}{1}", aPrefix, aList.Value.Count);
		}
	}
}
