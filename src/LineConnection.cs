/*
 * Links one virtual line proxy to one line proxy and relays line events to the virtual line only
 * while the connection is open. Open state is held in m_time: DateTime.MinValue means closed, any
 * other value is the time of the last Open. Open and Close queue jobs on the line, and the line
 * side calls the Fire methods. Snapshot events are deduplicated by comparing against the index of
 * the last forwarded snapshot. The constructor registers the instance with TelephonyDebug.
 */
using System;
using System.Linq;

using CALBEREL.Atlas;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Telephony.Softphone;
using CALBEREL.Atlas.Telephony.Config;

namespace CALBEREL.Atlas.Telephony
{
	public class LineConnection : IDebugObject
	{
		#region [members]
		private VirtualLineProxy m_vline;
        private LineProxy m_line;
        private bool m_debugTrace = false;
        /// <summary>
        /// EventIdx of the last snapshot forwarded to the virtual line; Open resets it to -1 so the
        /// comparison restarts after a reopen.
        /// </summary>
        private int m_nEventIdx = -1;

		private string m_LogContextFmt = "CALBEREL.Atlas.Telephony.LineConnection.{0}";

		#endregion

		#region [Constructor]
		public LineConnection(VirtualLineProxy a_vline, LineProxy a_line)
        {
            m_vline = a_vline;
            m_line = a_line;

            m_debugObjectName = string.Format("{0},{1}", ((IntVirtualLineObject)a_vline).Name, a_line.TraceName);
            // The "{0}" placeholder is appended after formatting so it survives for LogContext;
            // with name "V,L" and ID 7, LogContext("Open") yields
            // "CALBEREL.Atlas.Telephony.LineConnection(V,L)[7].Open". m_debugObjectID is already
            // set here because field initializers run before the constructor body.
            m_LogContextFmt = string.Format("CALBEREL.Atlas.Telephony.LineConnection({0})[{1}].", m_debugObjectName, m_debugObjectID) + "{0}";

            TelephonyDebug.RegisterDebugObject(this);
		}
        #endregion

        #region [LogContext]
		
        private string LogContext(string a_func)
        {
            return string.Format(m_LogContextFmt, a_func);
        }

		#endregion
        #region [Properties]
        public VirtualLineProxy VirtualLine { get { return m_vline; } }
        public LineProxy Line { get { return m_line; } }
        public DateTime ConnectionTime { get { return m_time; } }
        public bool IsOpen { get { return m_time != DateTime.MinValue; } }
        #endregion

        #region [public methods]
        /// <summary>
        /// Returns false without queuing anything when already open, and also false for conference
        /// lines even though their open job is queued. m_time is set before the job is queued so
        /// that Fire calls arriving while the open runs pass the IsOpen checks.
        /// </summary>
        public bool Open(bool a_bForceReopen, bool a_bForceQueue)
        {
            if (IsOpen)
                return false;

            m_nEventIdx = -1;

            m_time = DateTime.Now;

            m_line.Job_LineOpen(this, a_bForceReopen, a_bForceQueue);

            // desired state is now open, doesn't mean the state is actually already open
            // since a_bForceSync == false (default when called form vline-server)
            // asynchronous open
            if (m_line.IsConferenceLine)
                return false;
            return true;
        }

        public void Close(enumServiceChangeReason a_nReason)
        {
            // Marks the connection closed before queuing the close job, so events that arrive
            // afterwards are ignored.
            InternalClose();

            m_line.Job_LineClose(a_nReason, true, false);
        }

        private void InternalClose()
        {
            m_time = DateTime.MinValue;
        }

        /// <summary>
        /// With no snapshot yet, the last line error can be reported as an event. A line-close flag
        /// takes precedence over out-of-service, and any other error bit is reported as
        /// out-of-service with ATT_TLS_ERR_LINE_NOT_AVAILABLE. Reporting a line close also closes
        /// this connection when it is open.
        /// </summary>
        public PhoneSnapShotEvent GetActiveSnapShot(bool a_bReportError)
        {
            PhoneSnapShotEvent snap = m_line.ActiveSnapShot;
            if (snap == null)
            {
                // no initial snapshot was send yet, try to retrieve last error
                if (a_bReportError)
                {
                    enumTelErrors nError;
                    string sText;
                    enumServiceChangeReason nReason;

                    LineStateFlags stateFlags = m_line.GetLastError(out nError, out sText, out nReason);
                    if ((stateFlags & LineStateFlags.LastErrorLineClose) != 0)
                    {
                        FireOnLineClose(nError, sText, nReason, LineCloseReason.Close);
                    }
                    else if ((stateFlags & LineStateFlags.LastErrorOutOfService) != 0)
                    {
                        FireOnOutOfService(nError, sText, nReason);
                    }
                    else if ((stateFlags & LineStateFlags.LastErrorMask) != 0)
                    {
                        FireOnOutOfService(enumTelErrors.ATT_TLS_ERR_LINE_NOT_AVAILABLE, sText, nReason);
                    }
                }
                return null;
            }

            return snap;
        }

        // called from vline-server:
        public void FireOnPhoneSnapShot(PhoneSnapShotEvent a_newSnapShot)
        {
            // The lock keeps the newer-event check, the forwarding and the index update atomic, so
            // two snapshots cannot both pass against the same index.
            lock (m_muxFireOnPhoneSnapShot)
            {
                if (!IsOpen)
                {
                    if (m_debugTrace || a_newSnapShot.DebugTrace)
                    {
                        Log.Client.LOG_DEBUGHIGH(LogContext("FireOnPhoneSnapShot"), "LC closed: {0}", a_newSnapShot.TraceInfo());
                    }
                    return;
                }

                // Snapshots that are not newer than the last forwarded one are dropped.
                if (!a_newSnapShot.IsNewerEvent(m_nEventIdx))
                {
                    if (m_debugTrace || a_newSnapShot.DebugTrace)
                    {
                        Log.Client.LOG_DEBUGHIGH(LogContext("FireOnPhoneSnapShot"), "no valid update for idx {0}: {1}", m_nEventIdx, a_newSnapShot.TraceInfo());
                    }
                    return;
                }

                // we don't check for an update here, because subscribing users and exited users have to receive this information

                bool bIsValidUpdate1 = a_newSnapShot.IsValidUpdate(m_nEventIdx, false);
                if (m_debugTrace || a_newSnapShot.DebugTrace)
                {
                    Log.Client.LOG_DEBUGHIGH(LogContext("FireOnPhoneSnapShot"), "update={0}: {1}", bIsValidUpdate1, a_newSnapShot.TraceInfo());
                }

                m_vline.FireOnPhoneSnapShot(a_newSnapShot, bIsValidUpdate1, null);

                // The index advances only after the snapshot has been forwarded.
                m_nEventIdx = a_newSnapShot.EventIdx;
            }
        }

        // called from vline-server:
        public void FireOnSofthoneData(long a_eventId, ATTSoftphoneData a_data)
        {
            // The open check runs outside the lock, so a close can race with a delivery already in
            // progress.
            if (!IsOpen)
                return;

            lock (m_muxFireOnSofthoneData)
            {
                m_vline.FireOnSoftphoneData(m_line.Guid, a_eventId, a_data);
            }
        }

        // called from vline-server:
        public void FireOnLineClose(enumTelErrors a_nError, string a_sText, enumServiceChangeReason a_nReason, LineCloseReason a_nCloseReason)
        {
            // The virtual line's state for this line is reset even when the connection is already
            // closed. The connection is then closed when open, but the close is only forwarded
            // when a reason is given; a zero reason closes it silently.
            m_vline.ResetLineState(m_line.Guid);

            if (!IsOpen)
                return;

            InternalClose();

            if (a_nReason != 0)
            {
                Log.PBXControl.WriteLine(LogContext("FireOnLineClose"), "line '{0}' closed: {1}/{2}, {3}", m_line.TraceName, a_nReason, a_nCloseReason, a_sText);
                m_vline.FireOnLineClose(m_line.Guid, a_nError, a_sText, a_nReason, a_nCloseReason);
            }
        }

        // called from vline-server:
        public void FireOnOutOfService(enumTelErrors a_nError, string a_sText, enumServiceChangeReason a_nReason)
        {
            m_vline.ResetLineState(m_line.Guid);

            if (!IsOpen)
                return;

            // Out-of-service leaves the connection open and always reports
            // ATT_TLS_ERR_LINE_NOT_AVAILABLE instead of a_nError.
            if (a_nReason != 0)
            {
                Log.PBXControl.WriteLine(LogContext("FireOnLineClose"), "line '{0}' out-of-service: {1}, {2}", m_line.TraceName, a_nReason, a_sText);
                m_vline.FireOnLineError(m_line.Guid, enumTelErrors.ATT_TLS_ERR_LINE_NOT_AVAILABLE, a_sText);
            }
        }

        // called from vline-server:
        public void FireOnPBXLineChange(enumServiceChangeReason a_nReason, bool a_bLineClosed)
        {
            // The PBX change is forwarded whether or not the connection was open.
            if (a_bLineClosed)
            {
                InternalClose();
            }

            m_vline.FireOnPBXLineChange(m_line.Guid, a_nReason);
        }

        #endregion

        #region [IDebugObject]

        public long DebugObjectID { get { return m_debugObjectID; } }
		public string DebugObjectSource { get { return "LineConnection"; } }
		public string DebugObjectName { get { return m_debugObjectName; } }
		public string DebugObjectInfo { get { try { return string.Format("{0}: open={1}, EventIdx={2}", m_time, IsOpen, m_nEventIdx); } catch (Exception e) { return e.ToString(); } } }
		public bool DebugObjectValid { get { return m_vline.DebugObjectValid && m_line.DebugObjectValid; } }
		public ATGuid AdminObjectGuid { get { return ATGuid.EmptyGuid(); } }
		/// <summary>
		/// Server-to-client direction yields the virtual line as child; the other direction yields
		/// the line.
		/// </summary>
		public IDebugObject[] GetDebugObjectChilds(bool a_srv2clt) { if (a_srv2clt) return new IDebugObject[] { m_vline }; return new IDebugObject[] { m_line }; }

		public byte DebugTrace
		{
			get
			{
                return (byte)(m_debugTrace ? 1 : 0);
			}
			set
			{
                m_debugTrace = value > 0;
			}
		}
        #endregion

        #region [members]
        private long m_debugObjectID = TelephonyDebug.NewDebugObjectID;
		private string m_debugObjectName = "";

        /// <summary>
        /// Each initializer boxes its own int, so the two locks are distinct objects and snapshot
        /// and softphone deliveries do not block each other.
        /// </summary>
        private readonly object m_muxFireOnPhoneSnapShot = 1;
        private readonly object m_muxFireOnSofthoneData = 1;

        /// <summary>
        /// DateTime.MinValue marks closed; Open stores the current time.
        /// </summary>
        DateTime m_time = DateTime.MinValue;
            #endregion
    }
}
