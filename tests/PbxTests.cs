/*
 * Exercises PBXes, their lines and their calls on the shared module. Configuration changes go in
 * as JSON through TelephonyConfigManager, and the tests watch the proxies, the job queue and the
 * simulated drivers react. Most tests create PBXes and lines under fresh GUIDs and let the real
 * start run into its licence check. They then cancel the retry and bring the PBX into service with
 * a PhoneCmdSimulator driver through ModuleFixture.StartBehindLicence. Because changes are applied
 * asynchronously, most checks poll with ModuleFixture.WaitFor, and code that must run on the
 * module's job thread goes through ModuleFixture.OnJobThread.
 */
using System;
using System.IO;
using System.Linq;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.Telephony.Config;
using Xunit;

namespace CALBEREL.Atlas.Telephony.Tests
{
    [Collection("Module")]
    public class PbxTests
    {
        /// <summary>
        /// Every PBX built by PbxJson names these dial parameters.
        /// </summary>
        private const string DialParam = "d1a10000-0000-0000-0000-000000000001";
        private readonly ModuleFixture m_fixture;

        public PbxTests(ModuleFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        #region helpers
        private static string NewGuid() => Guid.NewGuid().ToString();

        /// <summary>
        /// Tests write JSON with single quotes to avoid escaping; every single quote becomes a
        /// double quote, so values can't contain an apostrophe.
        /// </summary>
        private static void Apply(string a_action, string a_kind, string a_json) => TelephonyConfigManager.Instance.ApplyChange(a_action, a_kind, a_json.Replace('\'', '"'));

        private static string PbxState(PhoneCmdProxy a_pbx)
        {
            PhoneCmdProxy.PBXLineInfo info = null;
            // Only the Info text of the PBX's object state is used; tests search it for texts such
            // as "No licence available." or "Disabled".
            return a_pbx.GetObjectState(1, "\n", "", ref info).Info;
        }

        private static string PbxJson(string a_guid, string a_type, string a_more = "")
        {
            // For guid g and type MXP this gives, after Apply's quote swap, { "guid": "g", "name":
            // "PBX {g}", "type": "MXP", "port": 5070, "dialParam": ... }. a_more is appended
            // inside the braces, so it must start with a comma.
            return "{ 'guid': '" + a_guid + "', 'name': 'PBX {" + a_guid + "}', 'type': '" + a_type + "', 'port': 5070, 'dialParam': '" + DialParam + "'" + a_more + " }";
        }

        private PhoneCmdProxy AddPbx(string a_type, string a_more = "")
        {
            string guid = NewGuid();
            // The create is applied asynchronously, so the proxy is awaited in the module's table
            // before it is read.
            Apply("create", "pbx", PbxJson(guid, a_type, a_more));
            Assert.True(ModuleFixture.WaitFor(() => m_fixture.Module.PhoneCmdProxys.Contains(new ATGuid(guid))));
            return (PhoneCmdProxy)m_fixture.Module.PhoneCmdProxys[new ATGuid(guid)];
        }

        // a new PBX: its start refused at the licence check (the retry cancelled as a successful start does), then brought behind it
        private (PhoneCmdProxy, PhoneCmdSimulator) StartPbx(string a_type = "MXP", string a_instance = "MXPPbx", string a_cfg = "Cfg_MXPPbx", string a_more = "")
        {
            var pbx = AddPbx(a_type, a_more);
            // The PBXStart job for this PBX is the retry of its refused start; once it is
            // cancelled, StartBehindLicence sets up the PBX without a later retry running against
            // it.
            Assert.True(ModuleFixture.WaitFor(() => JobQueue.Instance.HasJobs(JobID.PBXStart, pbx.Guid)));
            JobQueue.Instance.CancelJobs(JobID.PBXStart, pbx.Guid);
            return (pbx, ModuleFixture.StartBehindLicence(pbx, a_instance, a_cfg));
        }

        // a PBX line with a static virtual line on it, opened through its line connection as the virtual line opens it
        private LineConnection OpenLine(PhoneCmdProxy a_pbx, string a_address, bool a_wait = true, string a_more = "")
        {
            // The virtual line is Static with the new PBX line as its primary line; its proxy
            // appearing in the module is what is awaited.
            string guid = NewGuid(), vl = NewGuid();
            Apply("create", "pbxline", "{ 'guid': '" + guid + "', 'name': 'Line " + a_address + "', 'pbx': '" + a_pbx.Guid + "', 'address': '" + a_address + "'" + a_more + " }");
            Apply("create", "virtualline", "{ 'guid': '" + vl + "', 'name': 'VL " + a_address + "', 'type': 'Static', 'primaryLine': '" + guid + "' }");
            Assert.True(ModuleFixture.WaitFor(() => m_fixture.Module.VirtualLineProxys.Contains(new ATGuid(vl))));
            LineConnection lc = null;
            ModuleFixture.OnJobThread(() =>
            {
                // The line connection comes from the PBX proxy, the virtual line proxy and the PBX
                // line's configuration object, and it is created and opened on the job thread.
                lc = a_pbx.CreateLC((VirtualLineProxy)m_fixture.Module.VirtualLineProxys[new ATGuid(vl)], TelephonyConfigManager.Instance.PBXLineManager.ACSys_Get(new ATGuid(guid)));
                lc.Open(false, false);
            });
            // a_wait is false for a line expected not to open, whose failure the caller checks
            // instead.
            if (a_wait)
                Assert.True(ModuleFixture.WaitFor(() => lc.Line.IsInService));
            return lc;
        }

        // the calls of the line's active snapshot and their states
        private static enumCallStates[] States(LineProxy a_line)
        {
            var snap = a_line.ActiveSnapShot;
            // States are sorted so a comparison doesn't depend on the order in which the snapshot
            // lists its calls.
            return snap.FindCalls(enumFilterCalls.FC_ALL).Values.Select(h => snap.SnapShot.FindCall(h).State).OrderBy(s => s).ToArray();
        }

        private static ATGuid Call(LineProxy a_line, enumCallStates a_state)
        {
            var snap = a_line.ActiveSnapShot;
            // Returns the GUID key of the first call in a_state. First throws if there is none, so
            // callers wait for the state with Has beforehand.
            return snap.FindCalls(enumFilterCalls.FC_ALL).First(c => snap.SnapShot.FindCall(c.Value).State == a_state).Key;
        }

        private static bool Has(LineProxy a_line, params enumCallStates[] a_states)
        {
            // Both sorted lists must match exactly. Has(a, CS_NOTACTIVE, CS_ALERTING) holds for
            // one call in each state in any order, but not if a third call is present.
            return ModuleFixture.WaitFor(() => States(a_line).SequenceEqual(a_states.OrderBy(s => s)));
        }
        #endregion

        [Fact]
        public void PbxStartStopsAtItsLicenceCheckAndIsRetried()
        {
            var log = new StringWriter();
            var previous = ATLogger.Writer;
            // The logger's writer is swapped for a StringWriter to capture the licence message;
            // the finally block restores it so later tests log as before even after a failed
            // assertion.
            ATLogger.Writer = log;
            try
            {
                var pbx = AddPbx("MXP");
                // The retry job appearing shows the refused start has run, so state and log can be
                // checked.
                Assert.True(ModuleFixture.WaitFor(() => JobQueue.Instance.HasJobs(JobID.PBXStart, pbx.Guid)));
                Assert.Contains("No licence available.", PbxState(pbx));
                Assert.False(pbx.IsStarted);
                Assert.Contains("no license for PBX " + pbx.Name, log.ToString());
            }
            finally
            {
                ATLogger.Writer = previous;
            }
        }

        [Fact]
        public void PbxOfUnknownTypeOrDisabledIsNotStartedNorRetried()
        {
            var unknown = AddPbx("NoSuchPbx");
            var disabled = AddPbx("MXP", ", 'enabled': false");
            // An empty job lets the creation work of both PBXes run before their state is read.
            ModuleFixture.OnJobThread(() => { });
            Assert.Contains("Not configured", PbxState(unknown));
            Assert.Contains("Disabled", PbxState(disabled));
            foreach (var pbx in new[] { unknown, disabled })
            {
                // Neither PBX has a retry queued or a driver.
                Assert.False(JobQueue.Instance.HasJobs(JobID.PBXStart, pbx.Guid));
                Assert.Null(pbx.PhoneCmd);
            }

            // one disabled in the data file is kept as well
            Assert.Contains("Disabled", PbxState((PhoneCmdProxy)m_fixture.Module.PhoneCmdProxys[new ATGuid("ba000000-0000-0000-0000-000000000006")]));

            // enabled later: its start, refused at the licence check, is retried as a new PBX's is
            Apply("modify", "pbx", PbxJson(disabled.Guid.ToString(), "MXP"));
            // PbxJson carries no enabled entry, and after this modify the PBX is expected to reach
            // the licence check and be queued for a retry.
            Assert.True(ModuleFixture.WaitFor(() => PbxState(disabled).Contains("No licence available.") && JobQueue.Instance.HasJobs(JobID.PBXStart, disabled.Guid)));
        }

        [Fact]
        public void PbxBehindLicenceIsUpdatedIdledStoppedAndRemoved()
        {
            // The PBX defines a line variable configuration under a GUID, and the line below
            // refers to it through lineVarConfig.
            var (pbx, driver) = StartPbx(a_more: ", 'lineVarConfigs': [ { 'guid': '7c000000-0000-0000-0000-0000000000e1', 'name': 'phones', 'varConfig': { 'X': '1' } } ]");
            var line = OpenLine(pbx, "511", a_more: ", 'lineVarConfig': '7c000000-0000-0000-0000-0000000000e1'").Line;
            long opened = line.LastReopenTicks;

            // a new name keeps the driver and its lines as they are
            Apply("modify", "pbx", PbxJson(pbx.Guid.ToString(), "MXP", ", 'name': 'Renamed', 'lineVarConfigs': [ { 'guid': '7c000000-0000-0000-0000-0000000000e1', 'name': 'phones', 'varConfig': { 'X': '1' } } ]").Replace("'name': 'PBX " + pbx.Guid + "', ", ""));
            Assert.True(ModuleFixture.WaitFor(() => pbx.Name == "Renamed"));
            // An empty job lets any work queued by the rename run before the driver and the line
            // are checked.
            ModuleFixture.OnJobThread(() => { });
            Assert.Same(driver, pbx.PhoneCmd);
            Assert.False(line.HasStateFlags(LineStateFlags.ReopenConfig));
            // An unchanged LastReopenTicks shows the line wasn't reopened.
            Assert.Equal(opened, line.LastReopenTicks);

            // idle: a driver that stopped is started again
            driver.Stop();
            IdleTime idle = IdleTime.Normal;
            // Job_PBXIdle runs on the job thread and sets idle through the ref parameter; Short is
            // expected after it restarts the stopped driver.
            ModuleFixture.OnJobThread(() => pbx.Job_PBXIdle(ref idle));
            Assert.Equal(IdleTime.Short, idle);
            Assert.True(ModuleFixture.WaitFor(() => pbx.IsInService));

            // deleted: the driver stops, the line goes out of service, the PBX leaves the module
            Apply("delete", "pbx", pbx.Guid.ToString());
            Assert.True(ModuleFixture.WaitFor(() => !m_fixture.Module.PhoneCmdProxys.Contains(pbx.Guid)));
            Assert.Equal(enumLineStates.fncLDisabled, driver.get_LineState(-1));
            Assert.False(line.IsInService);
            Assert.Null(pbx.PhoneCmd);
        }

        [Fact]
        public void CreatePbxLinesWritesLinesAndResultForTapiCstaAndDefault()
        {
            // Each PBX gets the same line creation settings: CreateLineWait 0, CreateLineCount 1
            // and one address range from 601 to 604.
            const string create = ", 'varConfig': { 'CreateLineWait': '0', 'CreateLineCount': '1' }, 'lineCreateInfos': [ { 'first': '601', 'last': '604' } ]";
            var (tapi, tapiDriver) = StartPbx("TAPI", "Tapi", "Cfg_Tapi2Tel", create);
            var (csta, _) = StartPbx("Hicom", "Csta", "Cfg_CstaTel", create);
            var (mxp, _) = StartPbx(a_more: create);
            foreach (var address in new[] { "601", "602", "603", "699" })
            {
                tapiDriver.InstalledLines.Add();
                var props = tapiDriver.InstalledLines.get_Item(tapiDriver.InstalledLines.Count - 1);
                props["LineName"].Value = "TAPI " + address;
                props["LineAddress"].Value = address;
            }

            foreach (var pbx in new[] { tapi, csta, mxp })
            {
                Assert.True(TelephonyAdmin.Instance.CreatePBXLines(pbx.Guid, null));
                // Item1 of the result is the action state; the PBX type is the assertion's
                // message, naming which PBX timed out.
                Assert.True(ModuleFixture.WaitFor(() => TelephonyConfigManager.Instance.PBXManager.GetPBXLineCreateResult(pbx.Guid)?.Item1 == ATTAdminActionState.Finished), pbx.Caps.PBXType.ToString());
                var addresses = TelephonyConfigManager.Instance.PBXLineManager.QueryPBX(pbx.Guid, ATTPBXLineQueryParam.AllObjectsForPBX).Cast<ATTPBXLineObjectSerial>().Select(l => l.LineAddress).OrderBy(a => a);
                // The TAPI PBX ends with 601 to 603, since 604 has no installed line and 699 lies
                // outside the range. The other two PBXes get the whole range from 601 to 604.
                Assert.Equal(pbx == tapi ? new[] { "601", "602", "603" } : new[] { "601", "602", "603", "604" }, addresses);
            }
            Assert.Contains("TAPI", TelephonyConfigManager.Instance.PBXManager.GetPBXLineCreateResult(tapi.Guid).Item2);

            // a PBX stopped at its licence check (no queue running): the creation ends as failed with the create error
            var stopped = AddPbx("MXP");
            Assert.True(ModuleFixture.WaitFor(() => PbxState(stopped).Contains("No licence available.")));
            Assert.False(TelephonyAdmin.Instance.CreatePBXLines(stopped.Guid, null));
            var result = TelephonyConfigManager.Instance.PBXManager.GetPBXLineCreateResult(stopped.Guid);
            // The result is joined as "state: text", so Item1 must read Failed and Item2 must
            // start with the create error.
            Assert.StartsWith("Failed: Error while creating PBX lines: ", result.Item1 + ": " + result.Item2);
        }

        [Fact]
        public void OpenLineReportsItsSnapshotToLineAndConnection()
        {
            var (pbx, driver) = StartPbx();
            var lc = OpenLine(pbx, "501");
            var line = lc.Line;
            // The line's ID is open at the driver, and the device address the line reports equals
            // LineAddress0 of the driver's snapshot.
            Assert.True(driver.IsLineOpen(line.LineID));
            Assert.True(line.HasStateFlags(LineStateFlags.OpenInService));
            Assert.Equal(line.LineAddressDevice, driver.GetSnapShot(line.LineID).get_LineProperty("LineAddress0").Value);
            // The device address ends with the configured address 501, whatever comes before it.
            Assert.EndsWith("501", line.LineAddressDevice);
            // The connection's debug text ends with the event index it last handled; matching the
            // line's active snapshot shows that snapshot reached the connection too.
            Assert.True(ModuleFixture.WaitFor(() => lc.DebugObjectInfo.EndsWith("EventIdx=" + line.ActiveSnapShot.EventIdx)));
        }

        [Fact]
        public void LineIsUpdatedTestedClosedAndRemoved()
        {
            var (pbx, driver) = StartPbx();
            var lc = OpenLine(pbx, "521");
            var line = lc.Line;
            long opened = line.LastReopenTicks;

            // a new name reaches the line without closing it
            Apply("modify", "pbxline", "{ 'guid': '" + line.Guid + "', 'name': 'Renamed 521', 'pbx': '" + pbx.Guid + "', 'address': '521' }");
            Assert.True(ModuleFixture.WaitFor(() => line.Caps.Name == "Renamed 521"));
            ModuleFixture.OnJobThread(() => { });
            // The line is still open at both ends with the same LastReopenTicks, so the rename
            // didn't reopen it.
            Assert.True(line.IsOpen && driver.IsLineOpen(line.LineID));
            Assert.Equal(opened, line.LastReopenTicks);

            // the admin's line test reopens the open line
            Assert.True(TelephonyAdmin.Instance.TestPBXLine(line.Guid, true, true));
            // The reopen shows as a new LastReopenTicks once the line is back in service.
            Assert.True(ModuleFixture.WaitFor(() => line.LastReopenTicks != opened && line.IsInService));

            // out of service at the PBX: the line's last error is set; a reopen brings it back
            driver.Start("StopLineID=" + line.LineID);
            // Out of service, the line carries a flag from LastErrorMask.
            Assert.True(ModuleFixture.WaitFor(() => !line.IsInService && line.HasStateFlags(LineStateFlags.LastErrorMask)));
            line.AddStateFlags(LineStateFlags.ReopenConfig);
            line.LastReopenTicks = 0;   // as if the minimum time between reopens had passed
            // The ReopenConfig flag added above is the flag passed to Job2_LineReopen here.
            pbx.Job2_LineReopen(true, false, false, LineStateFlags.ReopenConfig, LineStateFlags.Empty);
            Assert.True(ModuleFixture.WaitFor(() => line.IsInService && driver.IsLineOpen(line.LineID)));

            // deleted: closed at the PBX
            Apply("delete", "pbxline", line.Guid.ToString());
            Assert.True(ModuleFixture.WaitFor(() => !line.IsOpen && !driver.IsLineOpen(line.LineID)));
            // Once the line is removed, a command on it throws ATTSrvException.
            Assert.Throws<ATTSrvException>(() => line.MakeCall("522", false, null, null, null, null));
        }

        [Fact]
        public void DialParamChangeReachesTheOpenLines()
        {
            string dp = NewGuid();
            // These dial parameters have country code 49, area code 30, home number 111 and
            // internal length 3.
            Apply("create", "dialparam", "{ 'guid': '" + dp + "', 'name': 'Berlin', 'countryCode': '49', 'areaCode': '30', 'homeNumber': '111', 'internalLength': 3 }");
            var (pbx, driver) = StartPbx(a_more: ", 'dialParam': '" + dp + "'");
            var line = OpenLine(pbx, "531").Line;
            // The driver's CnoServiceStream for the line contains the home number, so a change to
            // it can be seen there.
            Assert.Contains("111", (string)((IPhoneCmd3)driver).Lines[line.LineID]["CnoServiceStream"].Value);

            Apply("modify", "dialparam", "{ 'guid': '" + dp + "', 'name': 'Berlin', 'countryCode': '49', 'areaCode': '30', 'homeNumber': '222', 'internalLength': 3 }");
            // The change reaches the line that is already open; the driver's value is polled until
            // it shows 222.
            Assert.True(ModuleFixture.WaitFor(() => ((string)((IPhoneCmd3)driver).Lines[line.LineID]["CnoServiceStream"].Value).Contains("222")));

            // a CSTA line moved to these dial parameters gets their device id prefix
            var (csta, cstaDriver) = StartPbx("Hicom", "Csta", "Cfg_CstaTel");
            var cstaLine = OpenLine(csta, "532").Line;
            Apply("modify", "pbxline", "{ 'guid': '" + cstaLine.Guid + "', 'name': 'Line 532', 'pbx': '" + csta.Guid + "', 'address': '532', 'dialParam': '" + dp + "' }");
            // +4930222 is a plus sign, then country code 49, area code 30 and the modified home
            // number 222.
            Assert.True(ModuleFixture.WaitFor(() => (string)((IPhoneCmd3)cstaDriver).Lines[cstaLine.LineID]["DeviceIDComp"].Value == "+4930222"));
        }

        [Fact]
        public void CallIsMadeHeldTransferredAndDropped()
        {
            var (pbx, driver) = StartPbx();
            LineProxy a = OpenLine(pbx, "541").Line, b = OpenLine(pbx, "542").Line, c = OpenLine(pbx, "543").Line;

            // Calls are placed to each line's LineAddressDevice; a's outgoing call alerts while
            // b's side is offered.
            a.MakeCall(b.LineAddressDevice, false, null, null, null, null);
            Assert.True(Has(a, enumCallStates.CS_ALERTING) && Has(b, enumCallStates.CS_OFFERED));
            b.Pickup(Call(b, enumCallStates.CS_OFFERED), null);
            // b's pickup connects both sides.
            Assert.True(Has(a, enumCallStates.CS_CONNECTED_OR_ACTIVE) && Has(b, enumCallStates.CS_CONNECTED_OR_ACTIVE));
            var first = Call(a, enumCallStates.CS_CONNECTED_OR_ACTIVE);

            // A transfer with no second call holds the first: a sees it as CS_NOTACTIVE, and
            // Complete makes it active again.
            a.Transfer(first, enumTransferModes.eTransferModeTransferConference, null, null, null);
            Assert.True(Has(a, enumCallStates.CS_NOTACTIVE));
            a.Complete(first, enumCompleteModes.Normal, null, null, null);
            Assert.True(Has(a, enumCallStates.CS_CONNECTED_OR_ACTIVE));

            // consultation call to c, a conference of the three, then a connects b with c
            a.Dial(first, c.LineAddressDevice, null);
            // Dialing on the first call starts a consultation, so a has the held call and a new
            // alerting one.
            Assert.True(Has(a, enumCallStates.CS_NOTACTIVE, enumCallStates.CS_ALERTING) && Has(c, enumCallStates.CS_OFFERED));
            c.Pickup(Call(c, enumCallStates.CS_OFFERED), null);
            Assert.True(Has(a, enumCallStates.CS_NOTACTIVE, enumCallStates.CS_CONNECTED_OR_ACTIVE));
            var second = Call(a, enumCallStates.CS_CONNECTED_OR_ACTIVE);
            // A conference-mode transfer with both calls joins them: a has two active calls, and b
            // and c have one each.
            a.Transfer(first, enumTransferModes.eTransferModeTransferConference, second, null, null, null, null, null);
            Assert.True(Has(a, enumCallStates.CS_CONNECTED_OR_ACTIVE, enumCallStates.CS_CONNECTED_OR_ACTIVE) && Has(b, enumCallStates.CS_CONNECTED_OR_ACTIVE) && Has(c, enumCallStates.CS_CONNECTED_OR_ACTIVE));
            // With mode None the two calls are transferred: a's calls go idle while b stays
            // connected with c.
            a.Transfer(first, enumTransferModes.None, second, null, null, null, null, null);
            Assert.True(Has(a, enumCallStates.csIdle, enumCallStates.csIdle) && Has(b, enumCallStates.CS_CONNECTED_OR_ACTIVE) && Has(c, enumCallStates.CS_CONNECTED_OR_ACTIVE));

            c.Drop(Call(c, enumCallStates.CS_CONNECTED_OR_ACTIVE), null, null);
            // c drops, so the call ends on both b and c.
            Assert.True(Has(b, enumCallStates.csIdle) && Has(c, enumCallStates.csIdle));

            // an external call a redirects to c: the call tracking c's call publishes holds both lines' calls
            driver.Incoming(a.LineID, "0891");
            Assert.True(Has(a, enumCallStates.CS_OFFERED));
            a.Transfer(Call(a, enumCallStates.CS_OFFERED), enumTransferModes.Redirect, c.LineAddressDevice, null, null);
            var snap = driver.GetSnapShot(c.LineID);
            // Call tracking values list line addresses between semicolons, and one of c's calls
            // must name both a and c.
            Assert.True(ModuleFixture.WaitFor(() => ((int[])snap.get_Calls(enumSortMode.SM_NONE, enumFilterCalls.FC_ALL, enumCallChange.AC_ANYCHANGE)).Select(h => Convert.ToString(snap.get_CallInfo(h, enumCallInfo.CI_ATT_CallTracking)))
                .Any(t => t.Contains(";" + a.Caps.LineAddress + ";") && t.Contains(";" + c.Caps.LineAddress + ";"))));
        }

        [Fact]
        public void FeaturesAndAgentReachThePbxAndComeBack()
        {
            var (pbx, _) = StartPbx();
            var line = OpenLine(pbx, "551").Line;

            // Call forwarding to 0815 and the busy feature are set on the line, and both come back
            // through its phone snapshot.
            line.SetFeature(enumFeatures.FT_CALLFORWARD, enumFeatureStates.ON, "0815", null);
            line.SetFeature(enumFeatures.FT_BUSY, enumFeatureStates.ON, null, null);
            Assert.True(ModuleFixture.WaitFor(() =>
            {
                line.ActivePhoneSnapShot.GetFeature(enumFeatures.FT_CALLFORWARD, out var fwd, out var number);
                line.ActivePhoneSnapShot.GetFeature(enumFeatures.FT_BUSY, out var dnd, out _);
                return fwd == enumFeatureStates.ON && (string)number == "0815" && dnd == enumFeatureStates.ON;
            }));

            // Agent login is reported as the simulator's AgentLoggedIn state and logoff as 0.
            line.AgentLogin("4711", "1234", null, null);
            Assert.True(ModuleFixture.WaitFor(() => line.ActivePhoneSnapShot.AgentState == PhoneCmdSimulator.AgentLoggedIn));
            line.AgentLogoff("4711", null, null);
            Assert.True(ModuleFixture.WaitFor(() => line.ActivePhoneSnapShot.AgentState == 0));
        }

        [Fact]
        public void RefusedCommandsAndClosedOrUnopenableLinesGiveErrors()
        {
            var (pbx, driver) = StartPbx("TAPI", "Tapi", "Cfg_Tapi2Tel");

            // The TAPI simulator has one installed line, 562.
            driver.InstalledLines.Add();
            driver.InstalledLines.get_Item(0)["LineName"].Value = "TAPI 562";
            driver.InstalledLines.get_Item(0)["LineAddress"].Value = "562";

            // a TAPI line the PBX does not have won't open: the error is the line's last error
            var missing = OpenLine(pbx, "561", false).Line;
            Assert.True(ModuleFixture.WaitFor(() => missing.GetLastErrorText("\n", "").Contains("561")));
            Assert.False(missing.IsInService);

            // a command the PBX refuses: its error comes back as the line's last error
            var line = OpenLine(pbx, "562").Line;
            // The simulator refuses a directed pickup when there is no call, and the refusal text
            // reaches the line's last error asynchronously.
            line.LinePickup(enumLinePickupFlags.DirectedCallPickup, null, null, null, null, null);
            Assert.True(ModuleFixture.WaitFor(() => line.GetLastErrorText("\n", "").Contains("no call to pick up")));
            // A drop of an unknown call GUID throws ATTCallException right away.
            Assert.Throws<ATTCallException>(() => line.Drop(new ATGuid(NewGuid()), null, null));
        }
    }
}
