/*
 * Job that opens a line for a virtual line connection, taking the LineConnection from Data, and on
 * failure reports the line close in one of two ways. Whether the connection was open before the
 * attempt decides between closing the client line outright and only sending a close event to the
 * client.
 */
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_ClientLineOpen : Job
    {
        #region Members

        VirtualLineConnection m_VLC;
        string m_sAsyncData;
        private bool m_bPreExecuteLineOpen;

        #endregion

        public Job_ClientLineOpen(VirtualLineConnection a_VLC, string a_sAsyncData)
            : base(JobID.ClientLineOpen)
        {
            // The job Guid is the virtual line's Guid, so queue lookups for that virtual line find
            // this job.
            Guid = ((IntVirtualLineObject)a_VLC.VirtualLine).Guid;
            m_VLC = a_VLC;
            m_sAsyncData = a_sAsyncData;
        }

        public override void Execute(System.Collections.ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);

            LineConnection lc = Data as LineConnection;
            if (lc != null)
            {
                // The internal locks cause jams due to nested locking. Avoid any contact with LineConnection prior to LineOpen.
                m_bPreExecuteLineOpen = lc.IsOpen;
            }

            m_VLC.VirtualLine.Job_ClientLineOpen(m_VLC, lc, m_sAsyncData);
        }

        public override void HandleError(System.Collections.ArrayList a_insertJobs, Exception ex)
        {
            base.HandleError(a_insertJobs, ex);

            LineConnection lc = Data as LineConnection;
            if (lc == null)
                return;

            // If the line was open before but is closed after the failed attempt, OnLineClose
            // fires on the virtual line and the client line is closed. Any other case, including a
            // line that was never open, only notifies this connection's client.
            if (!lc.IsOpen && m_bPreExecuteLineOpen)
            {
                m_VLC.VirtualLine.FireOnLineClose(lc.Line.Guid,
                    ATTCommonException.TelErrorFromException(ex, enumTelErrors.rResultErrorProxy), ex.Message,
                    enumServiceChangeReason.RegErrorInitialize, LineCloseReason.Close);

                m_VLC.ClientLineClose(lc.Line.Guid);
            }
            else
            {
                TelephonyEventBase telEvent = new TelephonyEventOnLineClose(((IntVirtualLineObject)m_VLC.VirtualLine).Guid, lc.Line.Guid,
                                    ATTCommonException.TelErrorFromException(ex, enumTelErrors.rResultErrorProxy), ex.Message,
                                    enumServiceChangeReason.RegErrorInitialize);

                m_VLC.Client.FireOnTelephonyEvent(telEvent);
            }
        }
    }
}
