/*
 * Queued job that applies a changed PBX configuration to its running proxy and decides how much of
 * the PBX must restart. If Data holds an Action, that action runs and the rest is skipped.
 * Otherwise the new configuration is a clone of the object in Data or is read from the config
 * manager by Guid. The old and new objects are compared step by step: per-line variable configs,
 * host and port, the PBX variables that are not internal, the authentication retry count, the
 * enabled state and the PBX type. The result is a stop or restart on the proxy, a queued
 * stop-then-start job pair, or an in-place update. Changed line variables end with a reopen of the
 * lines.
 */
using CALBEREL.Atlas;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Resource;
using System;
using System.Collections;
using System.Collections.Generic;

namespace CALBEREL.Atlas.Telephony
{
    public class Job_PBXUpdate : Job
    {
        // ----------------- constructor -----------------------------------------------------------
        public Job_PBXUpdate(ATGuid a_guid) : base(JobID.PBXUpdate)
        {
            Guid = a_guid;
        }


        public override void Execute(ArrayList a_insertJobs)
        {
            VerifyStateInfo(ResX.Ids_Job_PBXUpdate(FindPBXName()));

            base.Execute(a_insertJobs);

            PhoneCmdProxy pbx = (PhoneCmdProxy)m_root.PhoneCmdProxys[Guid];
            // A PBX missing from the root table makes the whole job a no-op, including any Action
            // in Data.
            if (pbx == null)           // Precondition not satisfied: PBX does not exist
                return;

            Action jobAsAction = Data as Action;
            if (jobAsAction != null)
            {
                jobAsAction.Invoke();
                return;
            }

            ATTPBXObjectSerial objOld = pbx.Caps;
            ATTPBXObjectSerial objNew = Data as ATTPBXObjectSerial;
            if (objNew == null)
            {
                // When no object came with the job, the config is queried by Guid and web proxy
                // settings are applied to the result before the first match is taken. No match
                // ends the job at the next check.
                ArrayList pbxs = TelephonyConfigManager.Instance.PBXManager.Query(ATTPBXQueryParam.Fix,
                    Guid.ToString());
                TelephonyConfigManager.Instance.PBXManager.UpdateWebProxySettings(pbxs, false);
                if (pbxs.Count > 0)
                    objNew = (ATTPBXObjectSerial)pbxs[0];
            }
            else
                objNew = (ATTPBXObjectSerial)objNew.Clone();
            if (objNew == null)
                return;

            // ========================================= real update job starts here

            Log.Module.Assert(objOld.Guid == objNew.Guid, "CALBEREL.Atlas.Telephony.Job_PBXUpdate.Execute");

            // find cfgChange
            PhoneCmdProxy.StartMode startMode = PhoneCmdProxy.StartMode.NoRestart;

            bool bVarConfigChanged = false;
            // Each old line variable config is matched to the new one by Guid; a config present on
            // only one side is never compared. Each changed one is reported to the PBX at once and
            // flags a line reopen for the end of the job.
            for (int nIndex = 0; nIndex < objOld.PBXLineVarConfig.Count; nIndex++)
            {
                ATTVarConfigObjectSerial oldVarConfig = (ATTVarConfigObjectSerial)objOld.PBXLineVarConfig[nIndex];

                for (int nIndex2 = 0; nIndex2 < objNew.PBXLineVarConfig.Count; nIndex2++)
                {
                    ATTVarConfigObjectSerial newVarConfig = (ATTVarConfigObjectSerial)objNew.PBXLineVarConfig[nIndex2];

                    if (oldVarConfig.Guid == newVarConfig.Guid)
                    {
                        if (oldVarConfig.VarConfig.VarConfigEquals(newVarConfig.VarConfig, true))
                            break;

                        pbx.HandleVarConfigChange(oldVarConfig.Guid);
                        bVarConfigChanged = true;

                        break;
                    }
                }
            }

            if (startMode == PhoneCmdProxy.StartMode.NoRestart)
            {
                // A host or port change forces a restart without comparing the variables.
                if (objOld.HostIPAddress != objNew.HostIPAddress || objOld.Port != objNew.Port)
                    startMode = PhoneCmdProxy.StartMode.Restart;
                else
                {
                    // Internal keys are removed from both copies, so a change to them never forces
                    // a restart here.
                    HashSet<string> internalKeys = TelephonyConfigManager.Instance.PBXManager.GetInternalPBXVarConfigKeys(Guid);

                    ATStringDictionary varConfigOld = objOld.VarConfig.Clone();
                    ATStringDictionary varConfigNew = objNew.VarConfig.Clone();

                    foreach (string key in internalKeys)
                    {
                        varConfigOld.Remove(key);
                        varConfigNew.Remove(key);
                    }

                    if (!varConfigOld.VarConfigEquals(varConfigNew, true))
                        startMode = PhoneCmdProxy.StartMode.Restart;

                    // Only keys of the old copy are visited, after the internal keys were removed.
                    // For example, a non-internal key B that was set in the old config and is
                    // absent from the new one is written into objNew with null.
                    foreach (string key in varConfigOld.Keys)
                    {
                        if (!varConfigNew.ContainsKey(key) && varConfigOld[key] != null)            // key removed
                            objNew.VarConfig[key] = null;                                           // explicit remove request, otherwise only default setting are used
                    }
                }
            }

            // pbx authentication retry
            if (startMode == PhoneCmdProxy.StartMode.NoRestart && objOld.GetVarConfigInt("AuthenticationRetryCount", 0) > 0 && objNew.GetVarConfigInt("AuthenticationRetryCount", 0) == 0)
                startMode = PhoneCmdProxy.StartMode.Restart;

            // Any change of the enabled flag, or any update while disabled, goes straight to the
            // proxy: Restart if now enabled, Stop if disabled. For example, a disabled-to-disabled
            // update still calls Stop. The pending line reopen is dropped in this branch.
            if (objOld.Enabled != objNew.Enabled || !objNew.Enabled)
            {
                pbx.Job_PBXUpdate(objNew, objNew.Enabled ? PhoneCmdProxy.StartMode.Restart : PhoneCmdProxy.StartMode.Stop);
                bVarConfigChanged = false;
            }
            else if (objOld.PBXType != objNew.PBXType)
            {
                // A type change is handled by queued jobs. The stop job is inserted now and
                // carries a start job delayed 5000 ms; Job_PBXStop inserts that start job after it
                // has stopped the PBX.
                Job_PBXStart jobStart = new Job_PBXStart(Guid);
                jobStart.SetDelay(5000);  // give a moment to wait for offline events
                jobStart.SetStateInfo(ResX.Ids_Job_PBXUpdate(objNew.Name));
                jobStart.Data = objNew;     // PBXStart also requires the original object for implementation

                Job j = new Job_PBXStop(Guid, enumServiceChangeReason.LineConfigChanged, jobStart);
                j.SetStateInfo(ResX.Ids_Job_PBXUpdate(objOld.Name));
                a_insertJobs.Add(j);

                bVarConfigChanged = false;
            }
            else if (startMode == PhoneCmdProxy.StartMode.Restart)
                pbx.Job_PBXUpdate(objNew, PhoneCmdProxy.StartMode.Stop);
            else
            {
                // Without a restart, the new object is applied in place, followed by the smaller
                // adjustments below.
                pbx.Job_PBXUpdate(objNew, PhoneCmdProxy.StartMode.NoRestart);

                // The logger is reconfigured only when the log mode, log path or name differs.
                if (objOld.LogMode != objNew.LogMode || objOld.LogPath != objNew.LogPath || objOld.Name != objNew.Name)                // configure logger
                    pbx.Cfg_Logging();

                if (objOld.DialParamGuid != objNew.DialParamGuid)
                {
                    objOld.DialParamGuid = objNew.DialParamGuid;
                    // A changed DialParamGuid recomputes the line caps of all virtual lines at PBX
                    // line level.
                    pbx.UpdatePBXLineCaps(true);               // update all virtual lines at PBX line level
                }
            }

            // The reopen is reached only when neither the enabled branch nor the type-change
            // branch ran.
            if (bVarConfigChanged)
                pbx.Job2_LineReopen(true, false, false, LineStateFlags.ReopenConfig, LineStateFlags.Empty);
        }
    }
}
