/*
 * Defines the jobs that start and stop the telephony module and apply virtual line and security
 * group changes to the proxies held by m_root. Each Execute does its own work and appends
 * follow-up jobs to a_insertJobs. Startup queues PBX add and start jobs and then the ready state.
 * Stop queues client disconnects, virtual line removal, PBX stop and removal, a cleanup job and
 * the final state. Jobs that act on one object find it in Data, which whoever queued them sets, or
 * by looking up Guid in m_root.
 */
using System;


using System.Runtime.InteropServices;
using CALBEREL.Atlas;
using CALBEREL.Atlas.CallCenter;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Telephony;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.PBX;
using System.Collections;
using System.Collections.Generic;
using FreeSwitch.EventSocket;
using System.Timers;
using CALBEREL.Atlas.UMS;

#pragma warning disable S2933 // Fields that are only assigned in the constructor should be "readonly"

namespace CALBEREL.Atlas.Telephony
{
    #region Job_SetState
    // ***********************************************************************
    public class Job_SetState:Job
    {

// ***********************************************************************
        public Job_SetState(ATModuleState a_state)
            :base(a_state)
        {
        }

// ***********************************************************************
        public Job_SetState(string a_stateInfo)
            : base(ATModuleState.working)
        {
            // The string-only form always uses the working state.
            SetStateInfo(a_stateInfo);
        }

// ***********************************************************************
        public Job_SetState(ATModuleState a_state, string a_stateInfo)
            : base(a_state)
        {
            // For errorStop and errorStopped the text is stored as error info; for every other
            // state it is stored as plain state info.
            if((a_state == ATModuleState.errorStop) ||
               (a_state == ATModuleState.errorStopped))
            {
                SetErrorInfo(a_stateInfo);
            }
            else
            {
                SetStateInfo(a_stateInfo);
            }
        }
    }
    #endregion Job_SetState

    #region Job_Start
    // ***********************************************************************
    public class Job_Start:Job
    {
        // ***********************************************************************
        public Job_Start()
            :base(JobID.Start)
        {
            m_bReportError = true;
            m_state = ATModuleState.starting;
        }

        // ***********************************************************************
        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);
            Job pJob;
            // Only active PBXs are used. Their web proxy settings are refreshed before any add job
            // is queued.
            var pbxObjs = TelephonyConfigManager.Instance.PBXManager.Query(ATTPBXQueryParam.Active, null);
            TelephonyConfigManager.Instance.PBXManager.UpdateWebProxySettings(pbxObjs, false);

            // Every Job_PBXAdd goes into the list ahead of every Job_PBXStart.
            foreach(ATTPBXObjectSerial pbxSerial in pbxObjs)
            {
                pJob = new Job_PBXAdd(pbxSerial);
                a_insertJobs.Add(pJob);
            }

            foreach (ATTPBXObjectSerial pbxSerial in pbxObjs)
            {
                pJob = new Job_PBXStart(pbxSerial.Guid);
                a_insertJobs.Add(pJob);
            }

            // The address lookup is emptied before the virtual line proxies are rebuilt from
            // configuration.
            m_root.LineAddressLookup.Clear();

            // Both active and system virtual lines get proxies. These are built and registered
            // directly here, not through queued jobs.
            ArrayList virtualLines = TelephonyConfigManager.Instance.VirtualLineManager.Query(ATTVirtualLineQueryParam.Active, null);
            virtualLines.AddRange(TelephonyConfigManager.Instance.VirtualLineManager.Query(ATTVirtualLineQueryParam.System, null));

            foreach (ATTVirtualLineObjectSerial vlObject in virtualLines)
            {
                // Each line gets its own try, so a line that fails to build or register is skipped
                // and the rest still load.
                try
                {
                    VirtualLineProxy vlProxy = new VirtualLineProxy(m_root, vlObject);
                    m_root.VirtualLineProxys.Add(vlProxy.Guid, vlProxy);
                }
                catch
                {
                    ;
                }
            }

            // Simple mode starts after the virtual line proxies exist.
            var simpleMode = TelephonySimple.Instance;
            simpleMode.Start();

            // Added after every PBX job, as the last job this Execute queues.
            pJob = new Job_SetState(ATModuleState.ready, "");
            a_insertJobs.Add(pJob);
        }

        // ***********************************************************************
        public override void HandleError(ArrayList a_insertJobs, System.Exception ex)
        {
            // A failed start becomes an error stop that carries the exception message, and that
            // stop queues the full teardown.
            base.HandleError(a_insertJobs, ex);
            Job pJob = new Job_Stop(ex.Message);
            a_insertJobs.Add(pJob);
        }
    }
    #endregion Job_Start

    #region Job_Stop
    // ***********************************************************************
    public class Job_Stop:Job
    {
        // ***********************************************************************
        public Job_Stop(string a_ErrorMessage)
            : base((null!=a_ErrorMessage) ? JobID.ErrorStop : JobID.Stop)
        {
            // Any non-null message, even an empty one, selects ErrorStop. The message is kept as
            // state info and later passed to the errorStopped state. Null means a normal stop.
            if (null != a_ErrorMessage)
            {
                SetStateInfo(ResX.Ids_Job_ErrorStop(a_ErrorMessage));
            }

            if (ID == JobID.ErrorStop)
            {
                m_state = ATModuleState.errorStop;
            }
            else
            {
                m_state = ATModuleState.stopping;
            }
        }

        // ***********************************************************************
        public override void Execute(ArrayList a_insertJobs)
        {
            // Each queued job gets its proxy in Data as well as its guid. The loops run over
            // deep-copied snapshots of the proxy collections.
            base.Execute(a_insertJobs);
            Job pJob;
            //remove all TelephonyClient
            foreach (TelephonyClientProxy pTelephonyClient in m_root.TelephonyClientProxys.ValuesDeepCopy)
            {
                pJob = new Job_ClientDisconnect(pTelephonyClient.Guid, enumServiceChangeReason.TEL_PS_MODULE_STOPPED, false);
                pJob.Data = pTelephonyClient;
                a_insertJobs.Add(pJob);
            }

            //remove all VirtualLines
            foreach (VirtualLineProxy pVirtualLine in m_root.VirtualLineProxys.ValuesDeepCopy)
            {
                // Passes false as the remove flag, so stopping the module frees no licenses.
                pJob = new Job_VirtualLineRemove(pVirtualLine.Guid, enumServiceChangeReason.TEL_SC_NONE, false);
                pJob.Data = pVirtualLine;
                a_insertJobs.Add(pJob);
            }
            
            PhoneCmdProxy pFreeSwitchPhoneCmd = null;
            //stop all PhoneCmds
            foreach (PhoneCmdProxy pPhoneCmd in m_root.PhoneCmdProxys.ValuesDeepCopy)
            {
                // Only the first PBX of type FreeSwitchPBX found is held back, and its stop and
                // remove jobs are added after those of every other PBX. Any further PBX of that
                // type is handled in order with the rest.
                if((null == pFreeSwitchPhoneCmd) && 
                   (null!=pPhoneCmd) && 
                   (ATTPBXType.FreeSwitchPBX == pPhoneCmd.Caps.PBXType))
                {
                    //as stopping a freeswitch PBX results in that all calls on this PBX are cleared
                    //it has to be be not the last one to stop!
                    pFreeSwitchPhoneCmd = pPhoneCmd;
                    continue;
                }
                pJob = new Job_PBXStop(pPhoneCmd.Guid, enumServiceChangeReason.TEL_PS_MODULE_STOPPED, false);
                pJob.Data = pPhoneCmd;
                a_insertJobs.Add(pJob);
            }

            if(null!=pFreeSwitchPhoneCmd)
            {
                pJob = new Job_PBXStop(pFreeSwitchPhoneCmd.Guid, enumServiceChangeReason.TEL_PS_MODULE_STOPPED, false);
                pJob.Data = pFreeSwitchPhoneCmd;
                a_insertJobs.Add(pJob);
            }

            //so remove all PhoneCmds
            foreach (PhoneCmdProxy pPhoneCmd in m_root.PhoneCmdProxys.ValuesDeepCopy)
            {
                // Skips the held-back PBX here; its remove job is added after all the others.
                if(pFreeSwitchPhoneCmd?.Guid == pPhoneCmd.Guid)
                {
                    continue;
                }
                pJob = new Job_PBXRemove(pPhoneCmd.Guid);
                pJob.Data = pPhoneCmd;
                a_insertJobs.Add(pJob);
            }

            //and now the freeswitch PBX
            if (null != pFreeSwitchPhoneCmd)
            {
                pJob = new Job_PBXRemove(pFreeSwitchPhoneCmd.Guid);
                pJob.Data = pFreeSwitchPhoneCmd;
                a_insertJobs.Add(pJob);
            }

            // The cleanup job follows all removal jobs, and the final state follows it:
            // errorStopped with the saved message for an error stop, stopped otherwise.
            pJob = new Job_StopFinished();
            a_insertJobs.Add(pJob);

            if (ID == JobID.ErrorStop)
            {
                pJob = new Job_SetState(ATModuleState.errorStopped, m_stateInfo);
            }
            else
            {
                pJob = new Job_SetState(ATModuleState.stopped,"");
            }
            a_insertJobs.Add(pJob);
        }

        // ***********************************************************************
        public override void HandleError(ArrayList a_insertJobs, System.Exception ex)
        {
            // A failure during an error stop ends there. A failure during a normal stop queues an
            // error stop with the exception message, which queues the whole teardown again.
            base.HandleError(a_insertJobs, ex);
            if (ID == JobID.ErrorStop)
            {
                //Nothing else we can do
            }
            else
            {
                Job pJob = new Job_Stop(ex.Message);
                a_insertJobs.Add(pJob);
            }
        }
    }
    #endregion Job_Stop

    #region Job_StopFinished
    // ***********************************************************************
    public class Job_StopFinished:Job
    {
        // ***********************************************************************
        public Job_StopFinished()
            :base(JobID.StopFinished)
        {
        }

        // ***********************************************************************
        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);
            // Drops every virtual line proxy, address lookup entry and PBX proxy still registered,
            // then shuts down the client thread pool.
            m_root.VirtualLineProxys.Clear();
            m_root.LineAddressLookup.Clear();
            m_root.PhoneCmdProxys.Clear();

            ClientThreadPool.Instance.Shutdown();
        }

        // ***********************************************************************
        public override void HandleError(ArrayList a_insertJobs, System.Exception ex)
        {
            base.HandleError(a_insertJobs, ex);
        }
    }
    #endregion Job_StopFinished

    #region Job_VirtualLineAdd
    // ***********************************************************************
    public class Job_VirtualLineAdd : Job
    {
        /// <summary>
        /// Passed both to the add event and to each client.
        /// </summary>
        private enumServiceChangeReason m_nReason;

        // ***********************************************************************
        public Job_VirtualLineAdd(ATGuid a_guid, enumServiceChangeReason a_nReason)
            :base(JobID.VirtualLineAdd)
        {
            Guid = a_guid;
            m_nReason = a_nReason;
        }

        // ***********************************************************************
        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_VirtualLineAdd(Guid));

            base.Execute(a_insertJobs);
            // Looks the line up in configuration by its guid. When nothing is found, the job does
            // nothing.
            ArrayList objectList = TelephonyConfigManager.Instance.VirtualLineManager.Query(ATTVirtualLineQueryParam.Explicit, Guid.ToString());

            if (objectList.Count > 0)
            {
                // Any failure inside this block ends the job quietly, even if it stops the client
                // loop partway through.
                try
                {
                    ATTVirtualLineObjectSerial vlObject = (ATTVirtualLineObjectSerial)objectList[0];
                    // An existing proxy is reused, so adding a line that is already loaded only
                    // notifies the clients again.
                    VirtualLineProxy vlProxy = (VirtualLineProxy)m_root.VirtualLineProxys[vlObject.Guid];
                    if (null == vlProxy)
                    {
                        vlProxy = new VirtualLineProxy(m_root, vlObject);
                        m_root.VirtualLineProxys.Add(vlProxy.Guid,vlProxy);
                    }
                    // One event object is built and handed to every client.
                    TelephonyEventBase pEvent = new TelephonyEventOnVirtualLineAdd(vlProxy.Guid, m_nReason);
                    foreach(TelephonyClientProxy pTelephonyClient in m_root.TelephonyClientProxys.ValuesDeepCopy)
                    {
                        pTelephonyClient.Job_VirtualLineAdd(vlProxy, m_nReason, pEvent);
                    }
                }
                catch
                {
                    ;
                }
            }
        }
    }
    #endregion Job_VirtualLineAdd

    #region Job_VirtualLineDeinit
    // ***********************************************************************
    public class Job_VirtualLineDeinit : Job
    {
        private VirtualLineConnection m_VLC;
        private enumServiceChangeReason m_nReason;

        // ***********************************************************************
        public Job_VirtualLineDeinit(ATGuid a_guid, VirtualLineConnection a_VLC, enumServiceChangeReason a_nReason)
            : base(JobID.VirtualLineDeinit)
        {
            Guid    = a_guid;
            m_VLC   = a_VLC;
            m_nReason = a_nReason;
        }

        // ***********************************************************************
        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_VirtualLineDeinit(Guid));

            base.Execute(a_insertJobs);
            // The proxy comes only from Data. Without one, the job does nothing.
            VirtualLineProxy vlProxy = Data as VirtualLineProxy;

            if(null == vlProxy)
            {
                return;
            }

            vlProxy.Job_VirtualLineDeinit(m_VLC, m_nReason, true);
        }
    }
    #endregion Job_VirtualLineDeinit

    #region Job_VirtualLineInit
    // ***********************************************************************
    public class Job_VirtualLineInit : Job
    {
        private VirtualLineConnection m_VLC;
        private enumConfigChangeMode m_nConfigChangeMode;
        private ATGuid m_guidPBXLine;
        private string m_sAddressPBXLine;

        // ***********************************************************************
        public Job_VirtualLineInit(ATGuid a_guid, VirtualLineConnection a_VLC, enumConfigChangeMode a_nConfigChangeMode, ATGuid a_guidPBXLine, string a_sAddressPBXLine)
            : base(JobID.VirtualLineInit)
        {
            Guid = a_guid;
            m_VLC = a_VLC;
            m_nConfigChangeMode = a_nConfigChangeMode;
            m_guidPBXLine = a_guidPBXLine;
            m_sAddressPBXLine = a_sAddressPBXLine;
        }

        // ***********************************************************************
        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_VirtualLineInit(Guid));

            base.Execute(a_insertJobs);
            // As in Job_VirtualLineDeinit, the proxy must be in Data. The PBX line guid and
            // address are passed on unchanged.
            VirtualLineProxy vlProxy = Data as VirtualLineProxy;

            if (null == vlProxy)
            {
                return;
            }

            vlProxy.Job_VirtualLineInit(m_VLC, m_nConfigChangeMode, m_guidPBXLine, m_sAddressPBXLine, false);
        }
    }
    #endregion Job_VirtualLineInit

    #region Job_VirtualLineRemove
    // ***********************************************************************
    public class Job_VirtualLineRemove : Job
    {
        private enumServiceChangeReason m_nReason;
        /// <summary>
        /// When true, the line's license is freed at the end of Execute. Job_Stop passes false.
        /// </summary>
        private bool m_bRemove;

        // ***********************************************************************
        public Job_VirtualLineRemove(ATGuid a_guid, enumServiceChangeReason a_nReason, bool a_bRemove)
            : base(JobID.VirtualLineRemove)
        {
            Guid = a_guid;
            m_nReason = a_nReason;
            m_bRemove = a_bRemove;
        }

        // ***********************************************************************
        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_VirtualLineRemove(Guid));

            base.Execute(a_insertJobs);

            // Attention!
            // Rem vl proxy can not be removed in init step, since it is used in many other threads.
            // Removing takes place here. 
            // Hopefully this step will not be executed before all other clients have removed their references
            VirtualLineProxy vlProxy = (VirtualLineProxy)m_root.VirtualLineProxys[Guid];

            // The registered proxy takes precedence over Data and is unregistered by guid. Data is
            // consulted only when no proxy is registered under the guid.
            if (null != vlProxy)
            {
                m_root.VirtualLineProxys.Remove(Guid);
            }

            if(null == vlProxy)
            {
                vlProxy = Data as VirtualLineProxy;
            }

            // With a proxy, its address lookup entries are dropped and the proxy is told to remove
            // itself. Without one, a TelephonyClientProxy in Data is notified instead. If Data is
            // neither, only the license step below can still run.
            if(null != vlProxy)
            {
                //unregister geo-lines, too
                m_root.LineAddressLookup.Remove(null, Guid, ATGuid.EmptyGuid());

                vlProxy.Job_VirtualLineRemove(m_nReason);
            }
            else
            {
                TelephonyClientProxy pTelephonyClient = Data as TelephonyClientProxy;
                if(null != pTelephonyClient)
                {
                    pTelephonyClient.Job_VirtualLineRemove(Guid, m_nReason, null);
                }
            }
            if (m_bRemove)
            {
                LicenseManager.Instance.FreeLicense(Guid, null, true);
            }
        }
    }
    #endregion #region Job_VirtualLineRemove

    #region Job_VirtualLineUpdate
    // ***********************************************************************
    public class Job_VirtualLineUpdate : Job
    {
        // ***********************************************************************
        public Job_VirtualLineUpdate(ATGuid a_guid)
            : base(JobID.VirtualLineUpdate)
        {
            Guid = a_guid;
        }

        // ***********************************************************************
        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_VirtualLineUpdate(Guid));

            base.Execute(a_insertJobs);
            // Data is preferred, with the proxy registered under the guid as fallback. With
            // neither, the job ends.
            VirtualLineProxy vlProxy = Data as VirtualLineProxy;

            if (null == vlProxy)
            {
                vlProxy = (VirtualLineProxy)m_root.VirtualLineProxys[Guid];
            }

            if (null == vlProxy)
            {
                return;
            }

            vlProxy.Job_VirtualLineUpdate(out bool bClientUpdateNeeded, out enumVirtualLineChange a_nVirtualLineChange);

            // When clients must be updated, one Job_ClientVLCUpdate is queued per connected
            // client, with that client in Data. Otherwise the proxy raises the change itself right
            // away.
            if (bClientUpdateNeeded)
            {
                 foreach(TelephonyClientProxy pTelephonyClient in m_root.TelephonyClientProxys.ValuesDeepCopy)
                {
                    Job pJob = new Job_ClientVLCUpdate(vlProxy.Guid, a_nVirtualLineChange, enumServiceChangeReason.TEL_SC_VIRTUAL_LINE);
                    pJob.Data = pTelephonyClient;
                    a_insertJobs.Add(pJob);
                }
            }
            else
            {
                vlProxy.FireOnVirtualLineChange(a_nVirtualLineChange);
            }
        }
    }
    #endregion #region Job_VirtualLineUpdate

    #region #region Job_SecurityGroupChanged
    /// <summary>
    /// Passes the changed groups to the VirtualLineProxy in Data. The constructor sets the
    /// override-blocking flag, and Execute has no effect when Data holds no VirtualLineProxy.
    /// </summary>
    public class Job_SecurityGroupChanged : Job
    {
        private ArrayList m_changedGrp;

        public Job_SecurityGroupChanged(ArrayList a_changedGrp)
            : base(JobID.SecurityGroupChanged)
        {
            m_changedGrp = a_changedGrp;
            base.SetOverrideBlocking(true);
        }

        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);
            VirtualLineProxy vlProxy = this.Data as VirtualLineProxy;

            if(null == vlProxy)
            {
                return;
            }

            vlProxy.Job_SecurityGroupChanged(m_changedGrp);
        }
    }
    #endregion Job_SecurityGroupChanged

    #region #region Job_SecurityGroupRemoveVLC
    /// <summary>
    /// Asks the SecurityGroupLookup in Data to drop the connection; any other Data is logged and
    /// ignored. Like Job_SecurityGroupChanged, it sets the override-blocking flag.
    /// </summary>
    public class Job_SecurityGroupRemoveVLC : Job
    {
        private VirtualLineConnection m_VLC;

        public Job_SecurityGroupRemoveVLC(VirtualLineConnection a_VLC)
            : base(JobID.SecurityGroupRemoveVLC)
        {
            m_VLC = a_VLC;
            base.SetOverrideBlocking(true);
        }

        public override void Execute(ArrayList a_insertJobs)
        {
            base.Execute(a_insertJobs);
            SecurityGroupLookup securityGroupLookup = this.Data as SecurityGroupLookup;

            if (null == securityGroupLookup)
            {
                Log.Module.WriteLine("CALBEREL.Atlas.Telephony.Job_SecurityGroupRemoveVLC.Execute", "SecurityGroupLookup invalid");
                return;
            }

            securityGroupLookup.Job_SecurityGroupRemoveVLC(m_VLC);
        }
    }
    #endregion Job_SecurityGroupRemoveVLC
}
