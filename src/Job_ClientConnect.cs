/*
 * Job that connects a client proxy taken from Data and registers it under the job's Guid in the
 * root's client table. If a different proxy already holds that Guid, the old proxy is removed, and
 * a ClientDisconnect job with reason AlreadyConnected is returned as a follow-up, so the queue
 * runs it in this job's place.
 */
using System;
using System.Collections.Generic;

using CALBEREL;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_ClientConnect : Job
    {
        public Job_ClientConnect(ATGuid a_guid)
            :base(JobID.ClientConnect)
        {
            Guid = a_guid;
            SetOverrideBlocking(true);
        }

        public override void Execute(System.Collections.ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_ClientConnect(Guid));

            base.Execute(a_insertJobs);

            TelephonyClientProxy client = Data as TelephonyClientProxy;
            // Without a TelephonyClientProxy in Data the job only logs, and nothing is registered.
            if (client == null)
            {
                Log.Module.WriteLine("CALBEREL.Atlas.Telephony.Job_ClientConnect.Execute", "TelephonyClientProxy invalid");
                return;
            }

            client.Job_ClientConnect();

            // Registering the same proxy again leaves the table unchanged.
            if (m_root.TelephonyClientProxys.Contains(Guid))
            {
                if (((TelephonyClientProxy)m_root.TelephonyClientProxys[Guid]) != client)
                {
                    Job job = new Job_ClientDisconnect(Guid, enumServiceChangeReason.AlreadyConnected);
                    job.Data = m_root.TelephonyClientProxys[Guid];
                    m_root.TelephonyClientProxys.Remove(Guid);
                    a_insertJobs.Add(job);

                    m_root.TelephonyClientProxys.Add(Guid, client);
                }
            }
            else
            {
                m_root.TelephonyClientProxys.Add(Guid, client);
            }

        }
    }
}
