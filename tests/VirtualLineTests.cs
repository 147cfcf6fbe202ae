/*
 * Runs xUnit tests that drive the telephony module through config changes and client connections,
 * then poll for its asynchronous results. CreateLine builds a PBX, a PBX line and a virtual line
 * through TelephonyConfigManager and waits until the module holds proxies for them. Connect and As
 * run client setup and client calls while impersonating a user, and revert the user even when the
 * call throws. Recorder collects callback events under a lock, so tests can poll them with WaitFor
 * while module threads keep adding. Each test creates its own lines with its own address, so tests
 * share the fixture's module but not their objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Fmc;
using CALBEREL.Atlas.Telephony.Softphone;
using Xunit;

namespace CALBEREL.Atlas.Telephony.Tests
{
    /// <summary>
    /// Every test class in the "Module" collection shares one ModuleFixture instance, and xUnit
    /// does not run tests of the same collection in parallel.
    /// </summary>
    [Collection("Module")]
    public class VirtualLineTests
    {
        /// <summary>
        /// Fixed user ids, so virtual lines can name them as parent and rights can be set for them;
        /// Bob is also the user that remote connections impersonate.
        /// </summary>
        private static readonly ATGuid Bob = new ATGuid("05e20000-0000-0000-0000-000000000002");
        private static readonly ATGuid Alice = new ATGuid("05e20000-0000-0000-0000-000000000001");
        /// <summary>
        /// The fixture injected by xUnit; its Module gives access to the proxy tables that the
        /// asserts inspect.
        /// </summary>
        private readonly ModuleFixture m_fixture;

        public VirtualLineTests(ModuleFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        // the events a client gets through its ITelephonyClientCallback
        private sealed class Recorder : ITelephonyClientCallback
        {
            /// <summary>
            /// Filled from callback threads; read it through Of, which copies under the same lock.
            /// </summary>
            public readonly List<TelephonyEventBase> Events = new List<TelephonyEventBase>();

            /// <summary>
            /// Filters by type and copies to an array inside the lock, so the caller can enumerate
            /// the result while OnTelephonyEvent keeps adding.
            /// </summary>
            public T[] Of<T>() where T : TelephonyEventBase
            {
                lock (Events)
                    return Events.OfType<T>().ToArray();
            }

            /// <summary>
            /// Locks on the list itself, the same object Of locks on.
            /// </summary>
            public void OnTelephonyEvent(TelephonyEventBase a_event) { lock (Events) Events.Add(a_event); }
            /// <summary>
            /// The remaining callbacks are ignored because these tests check only telephony events.
            /// </summary>
            public void OnDisconnect(enumServiceChangeReason a_reason) { }
            public void OnSoftphoneData(ATGuid a_virtualLine, ATGuid a_line, long a_eventId, ATTSoftphoneData a_data) { }
            public void OnFmcDeviceChanged(ATGuid a_virtualLine, ATTFmcDeviceSelection a_device) { }
            public void OnFmcDeviceListChanged(ATGuid a_virtualLine) { }
            public void OnFmcSipSoftphoneDataChanged(ATGuid a_virtualLine, ATTFmcSipSoftphoneData a_data) { }
        }

        // a client connection through ITelephonyClient as the host builds it; a remote one runs as its user
        private static ITelephonyClient Connect(Recorder a_recorder, ATGuid? a_remoteUser, string a_licenseKey = null)
        {
            // A remote connection carries its user id and client name in the control; a local
            // connection passes null.
            var control = a_remoteUser.HasValue ? new ATConnectionClientControl(a_remoteUser.Value, "client-pc", true) : null;
            // Impersonation covers object creation and Connect, so the server side sees the remote
            // user as the caller.
            if (a_remoteUser.HasValue)
                ATAuthenticationServices.ImpersonateUser(a_remoteUser.Value, true);
            try
            {
                // The recorder becomes the callback of the new server object, so every event for
                // this client lands in it.
                var client = ATObjectFactory.Instance.CreateLocalObject<ITelephonyClient, ITelephonyClientCallback>(ATObjectFactory.Instance.ServerObjects, a_recorder, control);
                // The licence key is null for remote users, because the tests call Connect(rec,
                // Bob) without one.
                client.Connect(a_licenseKey, null);
                return client;
            }
            finally
            {
                // Runs even when creation or Connect throws, so a failed connect does not leave
                // the thread impersonating.
                if (a_remoteUser.HasValue)
                    ATAuthenticationServices.RevertUser();
            }
        }

        // a client call as the client's user (a remote client's calls run as its user)
        private static T As<T>(ATGuid a_user, Func<T> a_call)
        {
            // Only the single call runs as a_user; the finally block restores the identity even
            // when the call throws, as in the licence test.
            ATAuthenticationServices.ImpersonateUser(a_user, true);
            try
            {
                return a_call();
            }
            finally
            {
                ATAuthenticationServices.RevertUser();
            }
        }

        // a new PBX line on a new MXP PBX and a virtual line of a_parent on it; returns (pbx, line, virtual line)
        private (ATGuid, ATGuid, ATGuid) CreateLine(string a_address, ATGuid a_parent)
        {
            // Fresh ids on every call, so repeated runs and parallel fixtures never hit an
            // existing config object.
            ATGuid pbx = ATGuid.NewGuid(), line = ATGuid.NewGuid(), vl = ATGuid.NewGuid();
            var tcm = TelephonyConfigManager.Instance;
            // ApplyChange takes the object as JSON; the doubled braces are literal braces in the
            // interpolated string.
            tcm.ApplyChange("create", "pbx", $"{{ \"guid\": \"{pbx}\", \"name\": \"MXP {a_address}\", \"type\": \"MXP\", \"host\": \"127.0.0.1\", \"port\": 5062, \"dialParam\": \"d1a10000-0000-0000-0000-000000000001\" }}");
            tcm.ApplyChange("create", "pbxline", $"{{ \"guid\": \"{line}\", \"name\": \"Line {a_address}\", \"pbx\": \"{pbx}\", \"address\": \"{a_address}\" }}");
            // A Static virtual line owned by a_parent, with the new PBX line as its primary line.
            tcm.ApplyChange("create", "virtualline", $"{{ \"guid\": \"{vl}\", \"name\": \"VL {a_address}\", \"type\": \"Static\", \"parent\": \"{a_parent}\", \"primaryLine\": \"{line}\" }}");
            // Config changes reach the module asynchronously; without this wait, the callers'
            // casts of VirtualLineProxys[vl] and PhoneCmdProxys[pbx] could find nothing.
            Assert.True(ModuleFixture.WaitFor(() => m_fixture.Module.VirtualLineProxys.Contains(vl) && m_fixture.Module.PhoneCmdProxys.Contains(pbx)));
            return (pbx, line, vl);
        }

        // each config change raises the module's registered event, whose job result the client sees
        [Fact]
        public void VirtualLineFromConfigIsAddedFoundUpdatedAndRemoved()
        {
            var module = m_fixture.Module;
            var rec = new Recorder();
            // A local connection, so no impersonation; its recorder sees the add event raised for
            // the new line.
            var client = Connect(rec, null, "ATTLicense.TelephonySimple");
            var (_, line, vl) = CreateLine("711", Alice);
            Assert.True(ModuleFixture.WaitFor(() => rec.Of<TelephonyEventOnVirtualLineAdd>().Any(e => e.VirtualLine == vl)));
            // QueryVirtualLines reports the parent and the line's address, here Alice and 711.
            Assert.Contains(client.QueryVirtualLines(), i => i.Guid == vl && i.Parent == Alice && i.Addresses.Contains("711"));
            // The address hash from PBXLineManager is the key that FindVirtualLines and
            // FindPBXLines look up.
            string hash = TelephonyConfigManager.Instance.PBXLineManager.GetAddressHash(TelephonyConfigManager.Instance.PBXLineManager.ACSys_Get(line));
            // Exactly one (virtual line, PBX line, parent) tuple matches the new line's hash.
            Assert.Equal(Tuple.Create(vl, line, Alice), Assert.Single(ModuleService.Instance.FindVirtualLines(hash)));
            Assert.Equal(new[] { line }, ModuleService.Instance.FindPBXLines(hash));

            // Only the name changes, so the change flag is expected to be exactly
            // VirtualLineChange_Name.
            TelephonyConfigManager.Instance.ApplyChange("modify", "virtualline", $"{{ \"guid\": \"{vl}\", \"name\": \"VL renamed\", \"type\": \"Static\", \"parent\": \"{Alice}\", \"primaryLine\": \"{line}\" }}");
            Assert.True(ModuleFixture.WaitFor(() => rec.Of<TelephonyEventOnVirtualLineChange>().Any(e => e.VirtualLine == vl && e.Change == enumVirtualLineChange.VirtualLineChange_Name)));
            Assert.Equal("VL renamed", ((VirtualLineProxy)module.VirtualLineProxys[vl]).Name);
            TelephonyConfigManager.Instance.ApplyChange("modify", "virtualline", $"{{ \"guid\": \"{vl}\", \"name\": \"VL renamed\", \"type\": \"Static\", \"parent\": \"{Bob}\", \"primaryLine\": \"{line}\" }}");
            // Tested as a bit flag, so the event passes even if other change bits come with the
            // parent change.
            Assert.True(ModuleFixture.WaitFor(() => rec.Of<TelephonyEventOnVirtualLineChange>().Any(e => e.VirtualLine == vl && (e.Change & enumVirtualLineChange.VirtualLineChange_Parent) != 0)));
            // The lookup's third item follows the new parent, Bob.
            Assert.Equal(Bob, Assert.Single(ModuleService.Instance.FindVirtualLines(hash)).Item3);

            // Delete takes the bare guid, not a JSON object.
            TelephonyConfigManager.Instance.ApplyChange("delete", "virtualline", vl.ToString());
            Assert.True(ModuleFixture.WaitFor(() => rec.Of<TelephonyEventOnVirtualLineRemove>().Any(e => e.VirtualLine == vl)));
            // Checked after the remove event, so by then the proxy, the hash lookup and the query
            // result no longer hold the line.
            Assert.False(module.VirtualLineProxys.Contains(vl));
            Assert.Empty(ModuleService.Instance.FindVirtualLines(hash));
            Assert.DoesNotContain(client.QueryVirtualLines(), i => i.Guid == vl);
            // Disconnect comes before ReleaseLocalObject, the same order every test here uses.
            client.Disconnect();
            ATObjectFactory.Instance.ReleaseLocalObject(client);
        }

        // through the client library's in-process connection (an internal one: its ATTLicense.* key is exempt from the licence check)
        [Fact]
        public void ClientConnectsOpensVirtualLineGetsItsSnapshotsDialCommandsAndDisconnects()
        {
            var module = m_fixture.Module;
            var (pbx, line, vl) = CreateLine("712", Alice);
            // Starts the PBX through its licence check and returns a driver that can inject calls.
            var driver = ModuleFixture.StartBehindLicence((PhoneCmdProxy)module.PhoneCmdProxys[pbx], "MXPPbx", "Cfg_MXPPbx");
            var vlp = (VirtualLineProxy)module.VirtualLineProxys[vl];
            // Goes through ATTSrvRoot, the client library's connection, instead of a raw
            // ITelephonyClient.
            var conn = ATTSrvRoot.NewConnection(ATObjectFactory.Instance.ServerObjects, null);
            conn.License = new ATTLicense("ATTLicense.TelephonySimple");
            conn.Connect();
            // The module registers one client proxy per connection, keyed by the connection's
            // Guid.
            Assert.True(module.TelephonyClientProxys.Contains(conn.Guid));

            var vline = conn.Find(vl);
            vline.Init();
            var l = vline.Find(line);
            l.Open(new ATTEventFilter());
            Assert.True(ModuleFixture.WaitFor(() => l.IsInService));
            // Incoming takes the driver's LineID of the line connection and returns nonzero when
            // the call was injected.
            Assert.NotEqual(0, driver.Incoming(vlp.FindLC(line).Line.LineID, "0891234567"));
            Assert.True(ModuleFixture.WaitFor(() => l.Calls(enumSortMode.SM_NONE, true).Cast<IATTCall>().Any(c => c.State == enumCallStates.CS_OFFERED)));

            // A second PBX line with the same address 712 on another PBX; AddPbxLine then joins it
            // to the virtual line.
            ATGuid fsLine = ATGuid.NewGuid();
            TelephonyConfigManager.Instance.ApplyChange("create", "pbxline", $"{{ \"guid\": \"{fsLine}\", \"name\": \"FS 712\", \"pbx\": \"ba000000-0000-0000-0000-000000000002\", \"address\": \"712\" }}");
            conn.DialCommand(vline, ATTDialCommand.AddPbxLine, null);
            // Dial commands take effect asynchronously, so both the add and the remove are polled.
            Assert.True(ModuleFixture.WaitFor(() => vlp.FindLC(fsLine) != null));
            conn.DialCommand(vline, ATTDialCommand.RemovePbxLine, null);
            Assert.True(ModuleFixture.WaitFor(() => vlp.FindLC(fsLine) == null));

            // Taken before Deinit and Disconnect, so its state can still be checked after the
            // proxy drops it.
            var vlc = vlp.FindVLC(conn.Guid);
            vline.Init();   // the library drops its lines on a PBX line change
            vline.Deinit();
            // Deinit reaches the server asynchronously; the virtual-line connection object reports
            // it through IsInitialized.
            Assert.True(ModuleFixture.WaitFor(() => !vlc.IsInitialized));
            conn.Disconnect();
            // Disconnect removes the client proxy and its virtual-line connection before it
            // returns, so these asserts don't poll.
            Assert.False(module.TelephonyClientProxys.Contains(conn.Guid));
            Assert.Null(vlp.FindVLC(conn.Guid));
        }

        /// <summary>
        /// Users are grouped by their rights, and each group's security manager strips from a
        /// snapshot what the group may not see.
        /// </summary>
        [Fact]
        public void RightsOfAUserStripTheSnapshotAndARightsChangeRegroupsTheUser()
        {
            var module = m_fixture.Module;
            var (pbx, line, vl) = CreateLine("713", Alice);
            var driver = ModuleFixture.StartBehindLicence((PhoneCmdProxy)module.PhoneCmdProxys[pbx], "MXPPbx", "Cfg_MXPPbx");
            var vlp = (VirtualLineProxy)module.VirtualLineProxys[vl];
            var rec = new Recorder();
            var server = Connect(rec, null, "ATTLicense.TelephonySimple");
            server.QueryVirtualLines();
            server.InitVirtualLine(vl, false, false, ATGuid.Empty, null);
            server.LineOpen(vl, line, new ATTEventFilter(), null);
            Assert.True(ModuleFixture.WaitFor(() => vlp.FindLC(line).Line.IsInService));
            server.LineCommand(vl, line, "AgentLogoff", "AgentID=4711\r\nAsyncData=logoff-1");
            Assert.True(ModuleFixture.WaitFor(() => rec.Of<TelephonyEventOnSuccess>().Any(e => e.AsyncData == "logoff-1")));   // the driver's answer reaches the client
            Assert.NotEqual(0, driver.Incoming(vlp.FindLC(line).Line.LineID, "0891234567"));
            // The local connection's unsecured snapshot shows the caller number as the driver sent
            // it.
            Assert.True(ModuleFixture.WaitFor(() => CallerNumbers(vlp.FindLC(line).GetActiveSnapShot(false)).Contains("0891234567")));

            // Bob may monitor line and call state but lacks VirtualLine.MonitorNumbers.
            ATAuthorisationServices.SetRights(Bob, vl, "Monitor", "VirtualLine.Monitor", "VirtualLine.MonitorLineState", "VirtualLine.MonitorCallState");
            var bobRec = new Recorder();
            // A remote connection as Bob, without a licence key.
            var bob = Connect(bobRec, Bob);
            Assert.Contains(As(Bob, () => bob.QueryVirtualLines()), i => i.Guid == vl);
            As(Bob, () => bob.InitVirtualLine(vl, false, false, ATGuid.Empty, null));
            // ModuleFixture.Get reads a private field by name.
            var lookup = (SecurityGroupLookup)ModuleFixture.Get(vlp, "m_securityGroupLookup");
            var vlc = vlp.FindVLC(((TelephonyClientProxy)bob).Guid);
            var group = lookup.Lookup(vlc);
            Assert.True(group.CheckAuthorisation("VirtualLine.MonitorCallState"));
            Assert.False(group.CheckAuthorisation("VirtualLine.MonitorNumbers"));
            // Without MonitorNumbers, Bob's secured copy still holds the single call, but its
            // caller number differs from the real one.
            Assert.NotEqual("0891234567", Assert.Single(CallerNumbers(Secured(group, vlp.FindLC(line)))));
            // The local connection's group keeps the number, as in the check above the rights
            // change.
            Assert.Equal(new[] { "0891234567" }, CallerNumbers(Secured(lookup.Lookup(vlp.FindVLC(((TelephonyClientProxy)server).Guid)), vlp.FindLC(line))));

            ATAuthorisationServices.SetRights(Bob, vl, "Monitor", "VirtualLine.Monitor", "VirtualLine.MonitorLineState", "VirtualLine.MonitorCallState", "VirtualLine.MonitorNumbers");
            // A rights change regroups Bob asynchronously; the lookup then returns a different
            // group object.
            Assert.True(ModuleFixture.WaitFor(() => lookup.Lookup(vlc) != group));
            Assert.Equal(new[] { "0891234567" }, CallerNumbers(Secured(lookup.Lookup(vlc), vlp.FindLC(line))));

            // a new virtual line Bob has no rights on is not sent to him
            var (_, _, other) = CreateLine("719", Alice);
            // An empty job-thread action serves as a barrier, because the asserts below read the
            // recorders without polling.
            ModuleFixture.OnJobThread(() => { });
            Assert.Contains(rec.Of<TelephonyEventOnVirtualLineAdd>(), e => e.VirtualLine == other);
            Assert.DoesNotContain(bobRec.Of<TelephonyEventOnVirtualLineAdd>(), e => e.VirtualLine == other);

            bob.Disconnect();
            // Disconnecting Bob's only connection removes him from the lookup's user list.
            Assert.DoesNotContain(Bob, lookup.GetUserList());
            server.Disconnect();
            ATObjectFactory.Instance.ReleaseLocalObject(bob);
            ATObjectFactory.Instance.ReleaseLocalObject(server);
        }

        // a copy of the line's snapshot as a_group secures it
        private static PhoneSnapShotEvent Secured(SecurityGroup a_group, LineConnection a_lc)
        {
            // Clone(false) gives a copy, so applying security never alters the line's live
            // snapshot.
            var copy = a_lc.GetActiveSnapShot(false).Clone(false);
            // Uses the group's own SecurityManager, read from its private field.
            SecurityManager.ApplySecurity((SecurityManager)ModuleFixture.Get(a_group, "m_secSrv"), copy, false);
            return copy;
        }

        private static string[] CallerNumbers(PhoneSnapShotEvent a_snap)
        {
            // get_Calls returns call handles as int[] or null; null becomes an empty array, so a
            // snapshot with no calls yields no numbers.
            var calls = (int[])a_snap.SnapShot.get_Calls(enumSortMode.SM_NONE, enumFilterCalls.FC_ALL, enumCallChange.AC_ANYCHANGE) ?? new int[0];
            // A call with no caller number yields "" rather than null.
            return calls.Select(h => a_snap.SnapShot.get_CallNumber(h, enumCallNumbers.CN_CALLERPARTY) ?? "").ToArray();
        }

        [Fact]
        public void AuxServerEventReachesItsSubscriber()
        {
            // A random id of at least 100000, so this test's aux events don't meet ids that other
            // tests register on the shared module.
            int id = new Random().Next(100000, int.MaxValue);
            var serverRec = new Recorder();
            var subscriberRec = new Recorder();
            var server = Connect(serverRec, null, "ATTLicense.TelephonySimple");
            var subscriber = Connect(subscriberRec, null, "ATTLicense.TelephonySimple");

            // Events are asserted right after each call without polling, so these aux server
            // notifications arrive before the calls return.
            server.AuxSrvActive(new[] { id }, true);
            // Registers the key queue-1; the server is told through a RegisterForClient info
            // carrying the key.
            subscriber.AuxSrvRegister(new[] { id }, new[] { "queue-1" }, true);
            Assert.Contains(subscriberRec.Of<TelephonyEventOnAuxSrvEventsInfo>(), e => e.EventIds.Contains(id) && e.Flags == enumAuxSrvFlags.Active);
            Assert.Contains(serverRec.Of<TelephonyEventOnAuxSrvEventsInfo>(), e => e.EventIds.Contains(id) && e.Xmls.Contains("queue-1") && e.Flags == enumAuxSrvFlags.RegisterForClient);

            // Two changes for the same id; the subscriber registered only queue-1, so Single
            // expects just its XML.
            server.AuxSrvChange(new[] { id, id }, new[]
            {
                new ATTAuxSrvEventsData { Key = "queue-1", Xml = "<q n='1'/>", Flags = enumAuxSrvFlags.DataChanged },
                new ATTAuxSrvEventsData { Key = "queue-2", Xml = "<q n='2'/>", Flags = enumAuxSrvFlags.DataChanged },
            });
            var data = Assert.Single(subscriberRec.Of<TelephonyEventOnAuxSrvEventsData>());
            Assert.Equal(new[] { "<q n='1'/>" }, data.Xmls);

            // a subscriber's disconnect unregisters its keys at the aux server
            var other = Connect(new Recorder(), null, "ATTLicense.TelephonySimple");
            // The asserts below don't poll, so the UnregisterForClient info carrying queue-3
            // reaches the server before Disconnect returns.
            other.AuxSrvRegister(new[] { id }, new[] { "queue-3" }, true);
            other.Disconnect();
            Assert.Contains(serverRec.Of<TelephonyEventOnAuxSrvEventsInfo>(), e => e.Xmls.Contains("queue-3") && e.Flags == enumAuxSrvFlags.UnregisterForClient);
            ATObjectFactory.Instance.ReleaseLocalObject(other);

            server.Disconnect();
            // When the aux server disconnects, its subscribers get an Inactive info for its ids.
            Assert.Contains(subscriberRec.Of<TelephonyEventOnAuxSrvEventsInfo>(), e => e.EventIds.Contains(id) && e.Flags == enumAuxSrvFlags.Inactive);
            subscriber.Disconnect();
            ATObjectFactory.Instance.ReleaseLocalObject(server);
            ATObjectFactory.Instance.ReleaseLocalObject(subscriber);
        }

        /// <summary>
        /// The line's parent is Bob, so Bob sees it; its PBX is never started through
        /// StartBehindLicence.
        /// </summary>
        [Fact]
        public void LicenceRefusedOnOpenAndUnknownVirtualLinesAreErrors()
        {
            var module = m_fixture.Module;
            var (_, line, vl) = CreateLine("714", Bob);
            var bob = Connect(new Recorder(), Bob);
            As(Bob, () => bob.QueryVirtualLines());
            // InitVirtualLine returns one entry for the one virtual line.
            Assert.Single(As(Bob, () => bob.InitVirtualLine(vl, false, false, ATGuid.Empty, null)));
            // The lambda returns 0 only because As needs a Func; the open fails with the
            // no-licence error code.
            var ex = Assert.Throws<ATTCommonException>(() => As(Bob, () => { bob.LineOpen(vl, line, new ATTEventFilter(), null); return 0; }));
            Assert.Equal(enumTelErrors.ATT_TLS_ERR_DEV_NO_LICENSE, ex.TelErrorCode);
            // A refused open leaves no open line connection for Bob.
            Assert.False(((VirtualLineProxy)module.VirtualLineProxys[vl]).FindVLC(((TelephonyClientProxy)bob).Guid).IsOpenLC(line));

            ATGuid unknown = ATGuid.NewGuid();
            // These calls run without As; an unknown virtual line is reported as ATTCallException.
            Assert.Throws<ATTCallException>(() => bob.InitVirtualLine(unknown, false, false, ATGuid.Empty, null));
            Assert.Throws<ATTCallException>(() => bob.LineOpen(unknown, line, new ATTEventFilter(), null));
            ModuleFixture.OnJobThread(() => { });
            // The queue accepts the add job, but the module adds no proxy for a guid the config
            // doesn't hold.
            Assert.True(JobQueue.Instance.AddJob(new Job_VirtualLineAdd(unknown, enumServiceChangeReason.ADMIN)));
            ModuleFixture.OnJobThread(() => { });
            Assert.False(module.VirtualLineProxys.Contains(unknown));
            bob.Disconnect();
            ATObjectFactory.Instance.ReleaseLocalObject(bob);
        }
        // the host's user store tells the module of user changes (UserManagerEvents); Job_UserAccountUpdate updates each PBX
        [Fact]
        public void UserAccountChangesReachThePbx()
        {
            var module = m_fixture.Module;
            ATGuid user = ATGuid.NewGuid();
            var users = CALBEREL.Atlas.User.ATUserManager.Instance;
            users.UserSave(new CALBEREL.Atlas.User.ATUserSerial { ObjectGuid = user, AccountName = "carol" + user.ToString().Substring(1, 8), LoginMode = CALBEREL.Atlas.User.ATUserLoginMode.UseLinePassword }, CALBEREL.Atlas.User.ATUserSaveFlag.User);
            // The new user is the virtual line's parent.
            var (pbx, _, vl) = CreateLine("715", user);
            var proxy = (PhoneCmdProxy)module.PhoneCmdProxys[pbx];
            ModuleFixture.StartBehindLicence(proxy, "MXPPbx", "Cfg_MXPPbx");
            var auths = proxy.PbxMXP.MXPAuthenticationManager;
            var client = Connect(new Recorder(), null, "ATTLicense.TelephonySimple");
            client.QueryVirtualLines();
            client.InitVirtualLine(vl, false, false, ATGuid.Empty, null);   // the user's line joins its PBX

            // Saving the user unchanged is enough to raise the update that refreshes the PBX's
            // entry.
            users.UserSave(users.UserGet(user, CALBEREL.Atlas.User.ATUserIncludeFlag.User, true, CALBEREL.Atlas.User.ATUserIncludeFlag.None), CALBEREL.Atlas.User.ATUserSaveFlag.User);
            Assert.True(ModuleFixture.WaitFor(() => auths.FindAuthenticationByKey(user.ToString())?.Account.StartsWith("carol") == true));
            users.RemoveUser(user);
            // Removing the user removes its entry from the PBX's authentication manager.
            Assert.True(ModuleFixture.WaitFor(() => auths.FindAuthenticationByKey(user.ToString()) == null));
            client.Disconnect();
            ATObjectFactory.Instance.ReleaseLocalObject(client);
        }
    }
}
