/*
 * Formats a one-line diagnostic of a call handle from the snapshot's state, flags, party numbers
 * and guid, and attaches or detaches the nested events proxy at the snapshot's COM connection
 * point. Advise stores the connection point and cookie that Unadvise later uses.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace CALBEREL.Atlas.Telephony
{
	public partial class PhoneSnapShotEvent
	{
		public string TraceCall(int a_hCall)
		{
			try
			{
				return String.Format("{0}: state=0x{1:X}, flags=0x{2:X}, calling={3}, called={4}, guid={5}", a_hCall,
					(int)SnapShot.get_CallState(a_hCall), (int)SnapShot.get_CallFlags(a_hCall),
					SnapShot.get_CallNumber(a_hCall, enumCallNumbers.CN_CALLERPARTY), SnapShot.get_CallNumber(a_hCall, enumCallNumbers.CN_CALLEDPARTY),
					SnapShot.get_CallInfo(a_hCall, enumCallInfo.ACI_GUID));
			}
			catch (Exception e)
			{
				// If any snapshot getter throws, the handle is returned with the exception
				// message, so tracing never throws.
				return String.Format("{0}: {1}", a_hCall, e.Message);
			}
		}

		public partial class EditNumberEventsProxy
		{
			// attaches this sink to the snapshot's connection point for _IPhoneSnapShotEvents
			public void Advise(PhoneSnapShotClass a_snapShot)
			{
				var guid = typeof(_IPhoneSnapShotEvents).GUID;
				((IConnectionPointContainer)a_snapShot).FindConnectionPoint(ref guid, out m_cp);
				// The cookie kept here is the only handle Unadvise can pass back to detach this
				// sink.
				m_cp.Advise(this, out m_cookie);
			}

			public void Unadvise(PhoneSnapShotClass a_snapShot)
			{
				// Without a prior Advise there is nothing to detach, so the call does nothing.
				if (m_cp == null)
					return;
				try
				{
					m_cp.Unadvise(m_cookie);
				}
				finally
				{
					// Cleared in finally even when Unadvise throws, so a second call returns
					// early.
					m_cp = null;
					m_cookie = 0;
				}
			}
		}
	}
}
