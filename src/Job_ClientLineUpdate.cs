/*
 * Queued job that forwards a client's line update to the virtual line of a stored connection,
 * passing along the line connection taken from Data and the saved async data. If that call throws,
 * it reports a line error event back to the same client.
 */
using CALBEREL.Atlas;
using CALBEREL.Atlas.Telephony.Config;
using System;
using System.Collections;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_ClientLineUpdate : Job
    {
        private VirtualLineConnection m_VLC;                        // reference to VirtualLine connection
        private string m_sAsyncData;                                // saved previous started async-operation

        // ----------------- constructor -----------------------------------------------------------
        public Job_ClientLineUpdate(VirtualLineConnection a_VLC, string a_sAsyncData) :
            base(JobID.ClientLineUpdate)
        {
            // The job is keyed by the virtual line's Guid, not the client's, so queue lookups by
            // Guid target that virtual line.
            Guid = ((IntVirtualLineObject)a_VLC.VirtualLine).Guid;
            m_VLC = a_VLC;
            m_sAsyncData = a_sAsyncData;
        }


        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);

            m_VLC.VirtualLine.Job_ClientLineUpdate(m_VLC, Data as LineConnection, m_sAsyncData);
        }

        public override void HandleError(ArrayList a_insertJobs, Exception ex)
        {
            base.HandleError(a_insertJobs, ex);

            LineConnection lc = Data as LineConnection;
            if (lc == null)                // Precondition not satisfied: line does not exist
                return;

            // The exception is passed to TelErrorFromException together with CallListUpdate_Failed
            // to produce the error code. The saved async data travels back to the client inside
            // the event.
            TelephonyEventBase e = new TelephonyEventOnLineError(((IntVirtualLineObject)m_VLC.VirtualLine).Guid, lc.Line.Guid, ATTCommonException.TelErrorFromException(ex, enumTelErrors.CallListUpdate_Failed), ex.Message, m_sAsyncData);
            m_VLC.Client.FireOnTelephonyEvent(e);
        }
    }
}
