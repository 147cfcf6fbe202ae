/*
 * Job that disconnects a client proxy, taken from Data or else looked up by the job's Guid, and
 * drops it from the root's client table. The internal flag picks Job_InternalDisconnect over
 * Job_ClientDisconnect on the proxy, and the stored reason is passed to either.
 */
using System;
using System.Collections.Generic;

using CALBEREL;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_ClientDisconnect : Job
    {
        readonly enumServiceChangeReason m_nReason;
        readonly bool m_internal;
        public Job_ClientDisconnect(ATGuid a_guid, enumServiceChangeReason a_nReason, bool a_internal = false)
            : base(JobID.ClientDisconnect)
        {
            Guid = a_guid;
            m_nReason = a_nReason;
            m_internal = a_internal;

            SetOverrideBlocking(true);
        }

        public override void Execute(System.Collections.ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_ClientDisconnect(Guid));

            base.Execute(a_insertJobs);

            TelephonyClientProxy client = Data as TelephonyClientProxy;
            if (client == null)
                client = (TelephonyClientProxy)m_root.TelephonyClientProxys[Guid];

            // The entry is removed only if it still holds this same proxy, so a newer connection
            // registered under the Guid, as Job_ClientConnect does, is kept.
            if (client != null && m_root.TelephonyClientProxys.Contains(Guid) && ((TelephonyClientProxy)m_root.TelephonyClientProxys[Guid]) == client)
                m_root.TelephonyClientProxys.Remove(Guid);

            if (client == null)
                return;
                        
            if (m_internal)
                client.Job_InternalDisconnect(m_nReason);
            else
                client.Job_ClientDisconnect(m_nReason);
        }
    }
}
