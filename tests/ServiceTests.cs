/*
 * Integration tests that drive the telephony module's client-facing contracts against one module
 * shared through a fixture. The helper NewUserLine feeds JSON create changes for a PBX, a PBX line
 * and a virtual line into the config manager singleton. It waits until the module has built
 * proxies for them and starts a simulated driver behind the licence check. Each test then opens
 * the contract it needs through Connect or ATContractWrapper, acts through it or the simulator,
 * and polls with WaitFor because the module applies changes and call events asynchronously. Users,
 * lines and singletons stay for later tests, so tests that create lines use addresses no other
 * test uses.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using CALBEREL.Atlas.CallCenter.Info;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Satellite;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Telephony.Authentication;
using CALBEREL.Atlas.Telephony.Fmc;
using Unity;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.UMS;
using CALBEREL.Atlas.User;
using Xunit;

namespace CALBEREL.Atlas.Telephony.Tests
{
    /// <summary>
    /// Joins the xUnit collection named Module: its tests don't run in parallel with the other
    /// classes of that collection, and the constructor receives that collection's ModuleFixture.
    /// </summary>
    [Collection("Module")]
    public class ServiceTests
    {
        /// <summary>
        /// The module and everything the tests add to it (users, PBXs, lines, dial parameters) live
        /// for the whole collection, not just one test.
        /// </summary>
        private readonly ModuleFixture m_fixture;

        public ServiceTests(ModuleFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        // a user (new, or a_user) with its own MXP PBX behind the licence check, one PBX line (a_address) and a virtual line (a_vlType) on it
        private (ATGuid User, ATGuid VirtualLine, ATGuid Line, PhoneCmdSimulator Driver) NewUserLine(string a_address, string a_type = "MXP", string a_instance = "MXPPbx", string a_cfg = "Cfg_MXPPbx",
            string a_lineMore = "", ATGuid? a_user = null, string a_vlType = "Static", string a_vlMore = "")
        {
            // PBX, line and virtual-line guids are new on every call, so passing an existing
            // a_user gives that user a further PBX and line rather than reusing the first ones.
            ATGuid user = a_user ?? ATGuid.NewGuid(), pbx = ATGuid.NewGuid(), line = ATGuid.NewGuid(), vl = ATGuid.NewGuid();
            // Only a new user is added, with account name "u" plus the address.
            // JournalSyncAnswersForBroadsoftLines ("u722") and
            // UserServiceChangesAndListsAuthentications ("u725") rely on that name.
            if (a_user == null)
                ATUserManager.Instance.AddUser(new ATUserSerial { ObjectGuid = user, AccountName = "u" + a_address, DisplayName = "User " + a_address }, "pw");
            var config = TelephonyConfigManager.Instance;
            // Doubled braces are literal braces in the interpolated string. Every PBX gets the
            // same dial-parameters guid, which
            // TelephonyServiceGivesNumbersAndDialParamsAndReportsChanges calls munich and whose
            // stream SimpleDialsAndDropsByLineId expects to contain "Munich".
            config.ApplyChange("create", "pbx", $"{{ \"guid\": \"{pbx}\", \"name\": \"MXP {a_address}\", \"type\": \"{a_type}\", \"host\": \"127.0.0.1\", \"port\": 5060, \"dialParam\": \"d1a10000-0000-0000-0000-000000000001\" }}");
            // a_lineMore is pasted in after the address, so it must be empty or start with a
            // comma, e.g. ", \"varConfig\": { \"AgentONDFlags\": \"1\" }".
            config.ApplyChange("create", "pbxline", $"{{ \"guid\": \"{line}\", \"name\": \"Line {a_address}\", \"pbx\": \"{pbx}\", \"address\": \"{a_address}\"{a_lineMore} }}");
            // a_vlMore is pasted in the same way. The virtual line's parent is the user and its
            // primary line is the PBX line just created.
            config.ApplyChange("create", "virtualline", $"{{ \"guid\": \"{vl}\", \"name\": \"User {a_address}\", \"type\": \"{a_vlType}\", \"parent\": \"{user}\", \"primaryLine\": \"{line}\"{a_vlMore} }}");
            // The changes take effect asynchronously. Nothing below may touch the proxies until
            // both the PBX's PhoneCmd proxy and the virtual-line proxy exist, and a false from
            // WaitFor fails the test here.
            Assert.True(ModuleFixture.WaitFor(() => m_fixture.Module.PhoneCmdProxys.Contains(pbx) && m_fixture.Module.VirtualLineProxys.Contains(vl)));
            ModuleFixture.OnJobThread(() => { });
            // The proxy is looked up by the PBX guid. a_instance and a_cfg choose the simulator
            // kind and its configuration. The returned simulator lets tests inject incoming calls,
            // hang up and read snapshots.
            var driver = ModuleFixture.StartBehindLicence((PhoneCmdProxy)m_fixture.Module.PhoneCmdProxys[pbx], a_instance, a_cfg);
            return (user, vl, line, driver);
        }

        /// <summary>
        /// Every call builds a new contract wrapper over the server objects container and returns
        /// its T interface.
        /// </summary>
        private static T Connect<T>() where T : class
        {
            return ATContractWrapper<T>.Create(ATObjectFactory.Instance.ServerObjects).Interface;
        }

        /// <summary>
        /// FindLC(...).Line is not guarded against null, so this only works once the virtual line
        /// proxy holds a line controller for the PBX line. The fmcData lambda uses ?. because its
        /// line may not be there yet.
        /// </summary>
        private LineProxy Line((ATGuid User, ATGuid VirtualLine, ATGuid Line, PhoneCmdSimulator Driver) a_u)
        {
            return ((VirtualLineProxy)m_fixture.Module.VirtualLineProxys[a_u.VirtualLine]).FindLC(a_u.Line).Line;
        }

        // the driver's value of a_info for the first call of the line, null without a call
        private object DriverCallInfo((ATGuid User, ATGuid VirtualLine, ATGuid Line, PhoneCmdSimulator Driver) a_u, enumCallInfo a_info)
        {
            // GetSnapShot may return null (e.g. before the line is known to the driver). The ?.
            // then leaves calls null.
            var snap = a_u.Driver.GetSnapShot(Line(a_u).LineID);
            // Asks for all call handles, unsorted and unfiltered. A null or empty array means no
            // call, and the method returns null.
            var calls = (int[])snap?.get_Calls(enumSortMode.SM_NONE, enumFilterCalls.FC_ALL, enumCallChange.AC_ANYCHANGE);
            // Reads only the first handle. These tests keep at most one call per line at a time.
            return calls == null || calls.Length == 0 ? null : snap.get_CallInfo(calls[0], a_info);
        }

        /// <summary>
        /// .Result wraps a failed async snapshot in AggregateException, which is mapped to
        /// CS_NOTACTIVE. A wait for "&lt;= CS_NOTACTIVE" also ends once the snapshot fails, and a
        /// wait for "&gt; CS_NOTACTIVE" keeps polling through failures.
        /// </summary>
        private static enumCallStates CallState(ITelephonyRemote a_remote, ATGuid a_vl, ATGuid a_line, ATGuid a_call)
        {
            try
            {
                return a_remote.SnapShotCallAsync(a_vl, a_line, a_call, enumCallNumberFormat.CNO_BASIC).Result.State;
            }
            catch (AggregateException)
            {
                return enumCallStates.CS_NOTACTIVE;
            }
        }

        [Fact]
        public void RemoteMakesAndDropsACallOnTheUsersLine()
        {
            var u = NewUserLine("710");
            var remote = Connect<ITelephonyRemote>();
            // 0 means success. The trailing bool picks exceptions (true) over returned error ids
            // (false), as RemoteErrorsComeAsIdsOrExceptions shows. The out key names the call for
            // DropCall.
            Assert.Equal(0, remote.MakeCall(u.User, null, "0891234", false, null, out ATGuid call, out string key, true));
            // Relies on the states above CS_NOTACTIVE in enum order being the active ones.
            Assert.True(ModuleFixture.WaitFor(() => CallState(remote, u.VirtualLine, u.Line, call) > enumCallStates.CS_NOTACTIVE));
            var parties = remote.SnapShotCallAsync(u.VirtualLine, u.Line, call, enumCallNumberFormat.CNO_BASIC).Result.Parties;
            Assert.Equal("0891234", parties.Single(p => p.Type == enumCallNumbers.CN_CALLEDPARTY).Number.GetCallNumber());
            Assert.Equal("710", parties.Single(p => p.Type == enumCallNumbers.CN_CALLERPARTY).Number.GetCallNumber());   // the line's own address, internal
            // Drops by the key MakeCall returned, not by the call guid.
            Assert.Equal(0, remote.DropCall(u.User, key, true));
            Assert.True(ModuleFixture.WaitFor(() => CallState(remote, u.VirtualLine, u.Line, call) <= enumCallStates.CS_NOTACTIVE));
        }
    
        [Fact]
        public void RemotePredictiveAndAssistedCalls()
        {
            var u = NewUserLine("711");
            var remote = Connect<ITelephonyRemote>();
            // The interface spells the method MakePredicitveCall. Here false asks for an error id
            // instead of an exception.
            Assert.Equal(0, remote.MakePredicitveCall(u.User, null, "0891", "0892", false, null, out ATGuid call, out string key, false));
            Assert.True(ModuleFixture.WaitFor(() => CallState(remote, u.VirtualLine, u.Line, call) > enumCallStates.CS_NOTACTIVE));
            // The predictive call's data has to arrive on the driver's call, read through the
            // simulator snapshot.
            Assert.True(ModuleFixture.WaitFor(() => DriverCallInfo(u, enumCallInfo.CI_ATT_CallData) != null));   // the call data reaches the driver
            Assert.Equal(0, remote.CancelPredictiveCall(u.User, key, false));
            Assert.True(ModuleFixture.WaitFor(() => CallState(remote, u.VirtualLine, u.Line, call) <= enumCallStates.CS_NOTACTIVE));
            // call and key are overwritten here; from now on they refer to the assisted call.
            Assert.Equal(0, remote.MakeAssistedCall(u.User, null, "0893", "0894", null, 0, 30, null, out call, out key, false));
            Assert.True(ModuleFixture.WaitFor(() => CallState(remote, u.VirtualLine, u.Line, call) > enumCallStates.CS_NOTACTIVE));
            // a predictive call to the line's own address is refused, and a dropped key is no predictive call
            int id = remote.MakePredicitveCall(u.User, null, "0895", "711", false, null, out _, out _, false);
            // A nonzero result is an error id, which GetError turns into an error code and text.
            Assert.NotEqual(0, id);
            Assert.True(remote.GetError(id, out _, out string text));
            Assert.False(string.IsNullOrEmpty(text));
            Assert.NotEqual(0, remote.CancelPredictiveCall(u.User, key, false));
        }

        [Fact]
        public void RemoteSetsFeaturesAndForwarding()
        {
            var u = NewUserLine("712");
            var remote = Connect<ITelephonyRemote>();
            Assert.Equal(0, remote.SetLineFeature(u.User, null, (int)enumFeatures.FT_BUSY, 1, true));
            Assert.True(ModuleFixture.WaitFor(() => remote.GetLineFeatures(u.User, null, null, out int[] f, out int[] st, out _, out _, true) == 0
                && f != null && f.Contains((int)enumFeatures.FT_BUSY)));
            // The five arrays are parallel, one entry per forwarding: feature FT_CALLFORWARD,
            // value 1, 0, destination "0899" and no further text.
            Assert.Equal(0, remote.SetLineFeatureForward(u.User, null, new[] { (int)enumFeatures.FT_CALLFORWARD }, new[] { 1 }, new[] { 0 }, new[] { "0899" }, new string[] { null }, true));
            // Polls the out arrays until the forwarding destination "0899" is reported back.
            Assert.True(ModuleFixture.WaitFor(() => remote.GetLineFeatureForward(u.User, null, out _, out _, out int[] t, out _, out _, out string[] n, out _, true) == 0
                && t != null && n.Contains("0899")));
            // The async variant returns forwarding objects, checked by their Type instead of
            // parallel arrays.
            var fwd = remote.GetLineFeatureForwardAsync(u.User, null, null, null).Result;
            Assert.Contains(fwd, x => x.Type == enumFeatures.FT_CALLFORWARD);

            // asked for the FMC line of a virtual line that has none, the search ends with an error
            var fmcForward = remote.GetLineFeatureForwardAsync(u.User, "FindFirstAnyDeviceLine", u.VirtualLine, null);
            // Wait throws AggregateException only if the task faults. If it runs past 5000 ms,
            // Wait returns false without throwing and the assertion fails.
            Assert.Throws<AggregateException>(() => fmcForward.Wait(5000));
        }

        [Fact]
        public void RemoteAgentLoginAndState()
        {
            var u = NewUserLine("713");
            var remote = Connect<ITelephonyRemote>();
            // Agent "4711" logs in with password "1234"; the first bool selects login.
            Assert.Equal(0, remote.AgentLogin(u.User, null, "4711", "1234", true, true));
            // The logged-in state is the simulator's own constant, so the value comes from the
            // driver rather than the module.
            Assert.True(ModuleFixture.WaitFor(() => remote.GetAgentState(u.User, null, "4711", out int st, out _, true) == 0 && st == (int)PhoneCmdSimulator.AgentLoggedIn));
            // A raw state value 4, read back unchanged by the following poll.
            Assert.Equal(0, remote.SetAgentState(u.User, null, "4711", 4, true));
            Assert.True(ModuleFixture.WaitFor(() => remote.GetAgentState(u.User, null, "4711", out int st, out _, true) == 0 && st == 4));
            // false with no password logs the agent out.
            Assert.Equal(0, remote.AgentLogin(u.User, null, "4711", null, false, true));
            // After logout the extended query, without an agent id, has to report state 0.
            Assert.True(ModuleFixture.WaitFor(() => remote.GetAgentStateEx(u.User, null, null, out int st, out _, out _, out _, true) == 0 && st == 0));
        }

        [Fact]
        public void RemoteLinePropertiesStateAndNumberType()
        {
            var u = NewUserLine("714");
            var remote = Connect<ITelephonyRemote>();
            Assert.Equal(0, remote.GetLineAddress(u.User, null, out string address, true));
            Assert.Equal("714", address);
            // "NoSuchProperty" is dropped from the returned names, so names and values stay
            // aligned: values[1] belongs to "Address".
            Assert.Equal(0, remote.GetLineProperties(u.User, null, new[] { "Name", "Address", "NoSuchProperty" }, out string[] names, out object[] values, true));
            Assert.Equal(new[] { "Name", "Address" }, names);
            Assert.Equal("714", values[1]);
            Assert.Equal(0, remote.GetLineState(u.User, null, out int state, out int features, true));
            // An idle line has the Onhook bit set. JournalSyncAnswersForBroadsoftLines uses the
            // same bit to see a ringing call.
            Assert.NotEqual(0, state & (int)enumLineStates.Onhook);
            Assert.Equal((int)enumFeatures.FastFwd, features);   // the features the driver's line has
            Assert.Equal(0, remote.TranslateNumber(u.User, null, "+498912345782", (int)enumCallNumberFormat.CNO_BASIC, out string number, true));
            Assert.Equal("782", number);   // internal in the line's dial parameters
            Assert.Equal(ATTInternalNumberType.FollowMe, remote.GetNumberTypeAsync(u.User, new ATTCallNumber("+49891234590")).Result);
        }

        [Fact]
        public void RemoteErrorsComeAsIdsOrExceptions()
        {
            var remote = Connect<ITelephonyRemote>();
            // A user guid unknown to the module, with false, so the failure comes back as an error
            // id.
            int id = remote.GetLineState(ATGuid.NewGuid(), null, out _, out _, false);
            Assert.NotEqual(0, id);
            Assert.True(remote.GetError(id, out _, out string text));
            Assert.False(string.IsNullOrEmpty(text));
            // -1 is no issued error id, so GetError returns false.
            Assert.False(remote.GetError(-1, out _, out _));
            // The same failure with true surfaces as an ATTSrvException.
            Assert.ThrowsAny<ATTSrvException>(() => remote.GetLineState(ATGuid.NewGuid(), null, out _, out _, true));
        }

        [Fact]
        public void SimpleDialsAndDropsByLineId()
        {
            var u = NewUserLine("715");
            var simple = Connect<ITelephonySimple>();
            // The simple contract names a line as "<virtual line guid>|<PBX line guid>".
            string lineId = $"{u.VirtualLine}|{u.Line}";
            Assert.Contains(lineId, simple.GetLines(0).Cast<string>());
            // Dial returns the call id string that Drop needs.
            string call = simple.Dial(lineId, "0891", null);
            Assert.True(simple.IsOpen(lineId));
            Assert.True(ModuleFixture.WaitFor(() => simple.GetCallStatusList(lineId).Count == 1));
            // Element 1 of the line info is the line address.
            Assert.Equal("715", simple.GetLineInfo(lineId)[1]);
            Assert.Contains("\"Munich\"", simple.GetDialParam(lineId));   // the dial parameters of the line's PBX
            simple.Drop(lineId, call, null);
            // Each status entry is an ArrayList whose element 1 is the call state as an int. After
            // the drop, every call must be at or below CS_NOTACTIVE.
            Assert.True(ModuleFixture.WaitFor(() => simple.GetCallStatusList(lineId).Cast<ArrayList>().All(c => (int)c[1] <= (int)enumCallStates.CS_NOTACTIVE)));
            // a line id that doesn't exist
            Assert.ThrowsAny<ATTSrvException>(() => simple.Dial($"{u.VirtualLine}|{ATGuid.NewGuid()}", "0891", null));
            Assert.ThrowsAny<ATTSrvException>(() => simple.Dial($"{ATGuid.NewGuid()}|{u.Line}", "0891", null));
            Assert.False(simple.IsOpen($"{ATGuid.NewGuid()}|{u.Line}"));
        }

        [Fact]
        public void ProxiesCheckTheClientsLicenceKey()
        {
            var u = NewUserLine("716");
            var remote = Connect<ITelephonyRemote>();
            // Under the key "Client.Journal" the line state is refused with
            // ATT_TLS_ERR_DEV_NO_LICENSE, while the line address stays available.
            remote.SetLicenseKey("Client.Journal", null, false);
            int id = remote.GetLineState(u.User, null, out _, out _, false);
            Assert.NotEqual(0, id);
            Assert.True(remote.GetError(id, out int code, out _));
            Assert.Equal((int)enumTelErrors.ATT_TLS_ERR_DEV_NO_LICENSE, code);
            Assert.Equal(0, remote.GetLineAddress(u.User, null, out _, false));   // not gated
            // The tests' licence key restores access on this same connection; the following
            // GetLineState must succeed again.
            remote.SetLicenseKey("ATTLicense.Tests", null, true);
            Assert.Equal(0, remote.GetLineState(u.User, null, out _, out _, false));

            var simple = Connect<ITelephonySimple>();
            // The simple contract gets its own key on its own connection. Dialing is refused under
            // it, but listing lines is not.
            simple.SetLicenseKey("Client.Journal", null, false);
            string lineId = $"{u.VirtualLine}|{u.Line}";
            Assert.ThrowsAny<ATTSrvException>(() => simple.Dial(lineId, "0891", null));
            Assert.Contains(lineId, simple.GetLines(0).Cast<string>());
        }

        [Fact]
        public void ACallOnALineNotOpenIsRefused()
        {
            var u = NewUserLine("717");
            // ATTConnection(null) stands in as the client connection for the callback contract.
            var client = ATContractWrapper<ITelephonyClient, ITelephonyClientCallback>.Create(ATObjectFactory.Instance.ServerObjects, new ATTConnection(null)).Interface;
            client.Connect("ATTLicense.Tests", null);
            client.QueryVirtualLines();
            // The virtual line is initialised but the line is never opened, which is why the
            // MakeCall line command below must throw.
            client.InitVirtualLine(u.VirtualLine, false, false, ATGuid.Empty, null);
            // Line command parameters are CRLF-separated Key=Value pairs; the key is a new guid.
            Assert.ThrowsAny<ATTSrvException>(() => client.LineCommand(u.VirtualLine, u.Line, "MakeCall", "Key=" + ATGuid.NewGuid() + "\r\nNumber=0891"));
            client.Disconnect();
        }
    
        /// <summary>
        /// Callbacks arrive on module threads, hence the concurrent queue. OnChanged keeps only
        /// a_data, so tests look for the changed object's guid and not the flags.
        /// </summary>
        private class ServiceCallback : ITelephonyServiceCallback, ITelephonyUserServiceCallback
        {
            public readonly ConcurrentQueue<object> Events = new ConcurrentQueue<object>();
            public void OnChanged(ATTServiceEventFlags a_changed, object a_data) { Events.Enqueue(a_data); }
            public void OnAuthenticationsChanged(List<ATTAuthentication> a_authentications) { Events.Enqueue(a_authentications); }
        }

        [Fact]
        public void TelephonyServiceGivesNumbersAndDialParamsAndReportsChanges()
        {
            var callback = new ServiceCallback();
            var service = ATContractWrapper<ITelephonyService, ITelephonyServiceCallback>.Create(ATObjectFactory.Instance.ServerObjects, callback).Interface;
            Assert.Contains(service.GetWellknownNumbers(null), x => x.Item2 == ATTInternalNumberType.Voicemail && x.Item1.GetCallNumber() == "299");
            var munich = new ATGuid("d1a10000-0000-0000-0000-000000000001");
            // Item3 of a well-known number is the guid of the dial parameters it belongs to.
            Assert.Equal(munich, service.GetWellknownNumbers(null).First(x => x.Item1.GetCallNumber() == "299").Item3);   // the PBX's dial parameters
            // Version 0 returns the stream (Item1) and its current version (Item2).
            var dp = service.GetDialParam(munich, 0, null);
            Assert.NotNull(dp.Item1);
            // Asking again with the version just received gives a null stream because nothing
            // changed. An unknown guid also gives null.
            Assert.Null(service.GetDialParam(munich, dp.Item2, null).Item1);   // unchanged since
            Assert.Null(service.GetDialParam(ATGuid.NewGuid(), 0, null).Item1);
            var g = ATGuid.NewGuid();
            // Creating dial parameters must raise OnChanged with the new guid as data.
            TelephonyConfigManager.Instance.ApplyChange("create", "dialparam", $"{{ \"guid\": \"{g}\", \"name\": \"Berlin\", \"countryCode\": \"49\", \"areaCode\": \"30\" }}");
            Assert.True(ModuleFixture.WaitFor(() => callback.Events.Contains(g)));

            // the UMS voicemail access of the data file is among the numbers; a change of its gateway reaches the client
            Assert.Contains(service.GetWellknownNumbers(null), x => x.Item2 == ATTInternalNumberType.Voicemail && x.Item3 == ATTService.UMDialParamGuid);
            var ums = (UMSManagerConfig)ATLoaderServices.GetObject("UMSModule", "UMS.UMSManagerServer");
            // Reads the current voicemail cache and gateway so both can be restored at the end.
            ums.GetCacheCallToVoicemail(out var cache, out var gateway);
            // Only country code, area code and internal-number length change; the base numbers are
            // kept. The UMS dial parameters must then report areaCode 30.
            ums.SetCacheCallToVoicemail(cache, new UMSIsdnGateway { CountryCode = "49", AreaCode = "30", BaseNumbers = gateway.BaseNumbers, LengthOfInternalNumbers = 3 });
            Assert.True(ModuleFixture.WaitFor(() => callback.Events.Contains(ATTService.UMDialParamGuid)));
            Assert.Contains("\"areaCode\":\"30\"", service.GetDialParam(ATTService.UMDialParamGuid, 0, null).Item1);   // and its dial parameters
            // Puts the gateway back for later tests sharing the module.
            ums.SetCacheCallToVoicemail(cache, gateway);
        }

        [Fact]
        public void UserServiceChangesAndListsAuthentications()
        {
            ATGuid user = ATGuid.NewGuid();
            ATUserManager.Instance.AddUser(new ATUserSerial { ObjectGuid = user, AccountName = "auth" + user, DisplayName = "Auth" }, "pw");
            var callback = new ServiceCallback();
            // Service calls run as the pushed identity. Pushes and pops pair like a stack; the
            // finally pops this first push.
            ATAuthenticationServices.PushIdentity(new ATClientIdentity(user, "auth", null));
            try
            {
                var service = ATContractWrapper<ITelephonyUserService, ITelephonyUserServiceCallback>.Create(ATObjectFactory.Instance.ServerObjects, callback).Interface;
                service.EnableAuthenticationEvents(true, null);
                // The new account comes back with status Suspended.
                var (_, auth) = service.ChangeAuthentication("sip-" + user, "secret", true, null).Result;
                Assert.Equal(ATTAuthenticationStatus.Suspended, auth.Status);
                Assert.Contains(service.GetAuthenticationsAsync(false, null).Result, x => x.Account == "sip-" + user);
                // EnableAuthenticationEvents makes the change arrive as a list through
                // OnAuthenticationsChanged.
                Assert.True(ModuleFixture.WaitFor(() => callback.Events.OfType<List<ATTAuthentication>>().Any(l => l.Any(x => x.Account == "sip-" + user))));

                // on a Broadsoft line the PBX registers the account, and its result answers the change
                var bs = NewUserLine("725", "DLAN", "BroadsoftPbx", "Cfg_BroadsoftPbx");
                // The line is opened first so the Broadsoft PBX is there to register the account.
                Assert.Equal(0, Connect<ITelephonyRemote>().GetLineState(bs.User, null, out _, out _, true));   // opens the line
                // "u725" is the account name NewUserLine gave the new user.
                ATAuthenticationServices.PushIdentity(new ATClientIdentity(bs.User, "u725", null));
                var bsService = ATContractWrapper<ITelephonyUserService, ITelephonyUserServiceCallback>.Create(ATObjectFactory.Instance.ServerObjects, callback).Interface;
                Assert.Equal(ATTChangeAuthenticationResult.Success, bsService.ChangeAuthentication("sip-725", "secret", null, null).Result.Item1);
                // Pops only the u725 identity; the first one stays for the finally.
                ATAuthenticationServices.PopAuthenticationToken();

                // an authentication change for an unknown user
                ATAuthenticationServices.PushIdentity(new ATClientIdentity(ATGuid.NewGuid(), "nobody", null));
                var unknown = ATContractWrapper<ITelephonyUserService, ITelephonyUserServiceCallback>.Create(ATObjectFactory.Instance.ServerObjects, callback).Interface;
                Assert.ThrowsAny<Exception>(() => unknown.ChangeAuthentication("sip-x", "secret", true, null).Result);
                ATAuthenticationServices.PopAuthenticationToken();
            }
            finally
            {
                ATAuthenticationServices.PopAuthenticationToken();
            }
        }

        [Fact]
        public void UserDataServiceKeepsMainLineFmcDevicesAndSoftphoneData()
        {
            // AgentONDFlags in the line's var config; the last assertion expects its agent keys to
            // carry the mobile number.
            var u = NewUserLine("718", "Hicom", "Csta", "Cfg_CstaTel", ", \"varConfig\": { \"AgentONDFlags\": \"1\" }");
            Assert.Equal(0, Connect<ITelephonyRemote>().GetLineState(u.User, null, out _, out _, true));   // opens the CTI line
            // the user's FMC line on a SIP gateway, its number as SIP account, opened before a device or softphone data is chosen
            var fmc = NewUserLine("418", "FreeSwitchGw", "FsGatewayPbx", "Cfg_FreeSwitchGwPbx", "", u.User, "FMC", ", \"flags\": \"NumberAsSipAccount\", \"childIndex\": 1");
            // Reads the FMC line's forward data from the simulator. Before the line controller or
            // snapshot exists, LineID -1 or null leaves d null, and Convert.ToString(null) gives
            // "", so the polls simply keep failing.
            Func<string> fmcData = () =>
            {
                object d = null;
                fmc.Driver.GetSnapShot(((VirtualLineProxy)m_fixture.Module.VirtualLineProxys[fmc.VirtualLine]).FindLC(fmc.Line)?.Line.LineID ?? -1)?.GetFeature(enumFeatures.FEATURE_FORWARDDATA, out _, out d);
                return Convert.ToString(d);
            };
            var data = UserDataService.Instance;
            // Selecting no device makes the module open the FMC line and send FollowMeState=OFF.
            data.SetFmcDevice(ATGuid.Empty, u.User, new ATTFmcDeviceSelection(ATTFmcDeviceTypes.None, false, ATTFmcDeviceTypes.None), null, null, default);
            Assert.True(ModuleFixture.WaitFor(() => fmcData().Contains("FollowMeState=OFF")));   // the module opens the FMC line and pushes FMC off
            // SetUserMainLine answers with the main line it set.
            Assert.Equal(u.VirtualLine, data.SetUserMainLine(ATGuid.Empty, u.User, u.VirtualLine, null));
            Assert.True(data.IsUserMainLine(u.User, u.VirtualLine));
            var list = new ATTFmcDeviceList();
            list.Numbers[ATTFmcDeviceTypes.Mobile] = "0171";
            data.SetFmcDeviceList(u.User, list, null, default);
            Assert.Equal("0171", data.GetFmcDeviceList(u.User).Numbers[ATTFmcDeviceTypes.Mobile]);
            data.SetFmcDevice(ATGuid.Empty, u.User, new ATTFmcDeviceSelection(ATTFmcDeviceTypes.Mobile, true, ATTFmcDeviceTypes.Mobile), null, null, default);
            Assert.Equal(ATTFmcDeviceTypes.Mobile, data.GetFmcDevice(u.User).Type);
            data.SetFmcSipSoftphoneData(ATGuid.Empty, u.User, new ATTFmcSipSoftphoneData { UserName = "sp718", Password = "x" }, null);
            Assert.Equal("sp718", data.GetFmcSipSoftphoneData(u.User).UserName);

            // the chosen device reaches the gateway line's FMC data with the SIP account; the CTI line's agent OND keys carry its number
            data.SetFmcDevice(ATGuid.Empty, u.User, new ATTFmcDeviceSelection(ATTFmcDeviceTypes.Mobile, false, ATTFmcDeviceTypes.Mobile), null, null, default);
            Assert.True(ModuleFixture.WaitFor(() => fmcData().Contains("Number=0171") && fmcData().Contains("SipUserName=sp718")));
            // The CTI line's agent keys must end in "=0171", the mobile number set above.
            Assert.True(ModuleFixture.WaitFor(() => u.Driver.GetSnapShot(Line(u).LineID).AgentKeys.Any(k => k.EndsWith("=0171"))));
        }

        [Fact]
        public void CallInfoNameSearchAndTrackingWorkOnACall()
        {
            var a = NewUserLine("720");
            var b = NewUserLine("724");
            var remote = Connect<ITelephonyRemote>();
            Assert.Equal(0, remote.GetLineState(a.User, null, out _, out _, true));   // opens the lines
            Assert.Equal(0, remote.GetLineState(b.User, null, out _, out _, true));
            // Incoming returns the call handle for the later hangup. The caller "724" is b's
            // address, so the caller name becomes b's display name "User 724".
            int h = a.Driver.Incoming(Line(a).LineID, "724");   // the other user's line calls
            Assert.True(ModuleFixture.WaitFor(() => DriverCallInfo(a, enumCallInfo.CI_ATT_CallData) != null));
            Assert.True(ModuleFixture.WaitFor(() => Convert.ToString(DriverCallInfo(a, enumCallInfo.ACI_CALLERNUMBERSVC))?.Contains("User 724") == true));
            // Call tracking is keyed by the driver's call id.
            Assert.True(ModuleFixture.WaitFor(() => CallTrackingService.Instance.FindTracking(DriverCallInfo(a, enumCallInfo.cicallid)) != null));
            // the call-centre service's agent event for the call (matched by the number the call info service compares) gives it its queue
            string number = a.Driver.GetSnapShot(Line(a).LineID).get_CallNumber(h, enumCallNumbers.cnCalled);
            // The event's CallerNumber is the called number the driver reports for the call.
            CCInfoService.RaiseAgentInfo(new ATCallCenterAgentOriginateInfoEventArgs { ID = a.User, QueueName = "Hotline", CalledQueueNumber = "0895551000", CallerNumber = number });
            Assert.True(ModuleFixture.WaitFor(() => Convert.ToString(DriverCallInfo(a, enumCallInfo.CI_Redirecting))?.Contains("Hotline") == true));
            // Hangs up before h is reused for b's call.
            a.Driver.Hangup(h);
            // a caller found in the host's directory
            h = b.Driver.Incoming(Line(b).LineID, "+49895551234");
            Assert.True(ModuleFixture.WaitFor(() => Convert.ToString(DriverCallInfo(b, enumCallInfo.ACI_CALLERNUMBERSVC))?.Contains("Mustermann") == true));
            b.Driver.Hangup(h);
        }

        [Fact]
        public void JournalSyncAnswersForBroadsoftLines()
        {
            var u = NewUserLine("721", "BroadsoftPBX", "BroadsoftPbx", "Cfg_BroadsoftPbx");
            var m = NewUserLine("722");
            var journal = (IATTJournalSyncService)m_fixture.Module.GetObject("JournalSyncService");
            // An MXP line reports no journal sync capabilities.
            Assert.Equal(ATTJournalSyncSyncCaps.JournalSync_None, journal.GetSyncCaps(m.VirtualLine, m.Line));
            var remote = Connect<ITelephonyRemote>();
            // The Broadsoft line is opened before its capabilities are read.
            Assert.Equal(0, remote.GetLineState(u.User, null, out _, out _, true));
            Assert.Equal(ATTJournalSyncSyncCaps.JournalSync_MissedPerDefault, journal.GetSyncCaps(u.VirtualLine, u.Line));
            int h = u.Driver.Incoming(Line(u).LineID, "0891");   // a missed call for the journal
            // A ringing call clears Onhook, and Onhook returns after hangup. That leaves a missed
            // call to sync.
            Assert.True(ModuleFixture.WaitFor(() => remote.GetLineState(u.User, null, out int st, out _, true) == 0 && (st & (int)enumLineStates.Onhook) == 0));
            u.Driver.Hangup(h);
            Assert.True(ModuleFixture.WaitFor(() => remote.GetLineState(u.User, null, out int st, out _, true) == 0 && (st & (int)enumLineStates.Onhook) != 0));
            var answers = new ConcurrentQueue<ATGuid>();
            // The handler records only the line guid of each answer.
            journal.OnJournalSync += (r, vl, line, list) => answers.Enqueue(line);
            // DateTime.MinValue sets no lower bound on the sync.
            journal.SetAutoSync(u.VirtualLine, u.Line, DateTime.MinValue);
            Assert.True(ModuleFixture.WaitFor(() => answers.Contains(u.Line)));
            journal.RemoveAutoSync(u.VirtualLine, u.Line);

            // an MXP client's journal sync request is answered with the time its line's sync has reached
            Assert.Equal(0, remote.GetLineState(m.User, null, out _, out _, true));
            // The MXP line's sync request must return exactly this time.
            var since = DateTime.Now.AddHours(-1);
            journal.SetAutoSync(m.VirtualLine, m.Line, since);
            // The driver is an MXPPbx because NewUserLine defaults a_instance to "MXPPbx"; its
            // lines are indexed by LineID.
            var mxpLine = (PBX.MXP.MXPLine)((PBX.MXP.MXPPbx)m.Driver).Lines[Line(m).LineID];
            Assert.True(ModuleFixture.WaitFor(() => mxpLine.JournalSyncRequest() == since));

            // an admin's debug watch of the MXP line turns the client's session log on, and the client's log lines reach its trace
            var watcher = new WeakReference(answers);
            Line(m).OpenWatch(watcher, ATTAdminObjectWatch.DebugTrace);
            mxpLine.Log(PBX.MXP.EnLogLevel.Info, PBX.MXP.EnLogType.Info, "client", "registered on wlan");
            var trace = Line(m).GetDebugTrace(watcher);
            // Column 4 of the trace's last row holds the client's log text.
            Assert.Equal("registered on wlan", trace.RowItem(4, trace.RowCount - 1));
            Line(m).CloseWatch(watcher, ATTAdminObjectWatch.DebugTrace);

            // the MXP client's assisted dial: its user's desk line dials the external number and answers with its own number
            mxpLine.MXPSecurityContext.UserName = "u722";
            // null means success, and the answer is the line's own number, "722".
            Assert.Null(mxpLine.AssistedDial(1, "0891234", out string answer, out _, out _));
            Assert.Equal("722", answer);
            // The pattern match gives the first call's id as h2 only when one exists.
            Assert.True(ModuleFixture.WaitFor(() => DriverCallInfo(m, enumCallInfo.cicallid) is int h2 && m.Driver.GetSnapShot(Line(m).LineID).get_CallNumber(h2, enumCallNumbers.CN_CALLEDPARTY) == "0891234"));
        }

        [Fact]
        public void ModuleServiceFindsLinesAndTestsNatType()
        {
            var u = NewUserLine("723");
            var service = ATObjectFactory.Instance.ServerObjects.Resolve<IATTModuleService>();
            Assert.Equal(0, Connect<ITelephonyRemote>().GetLineState(u.User, null, out _, out _, true));   // initialises the line
            // The hash uses the line's own number service, which the lookups below must match.
            string hash = new ATTCallNumber("723", Line(u).CnoService).GetCnoHash();
            Assert.Contains(service.FindVirtualLines(hash), x => x.Item1 == u.VirtualLine);
            Assert.Contains(u.Line, service.FindPBXLines(hash));
            // Unknown call and line guids mean no conference.
            Assert.False(service.ACConference(Guid.NewGuid(), true, u.Line, ATGuid.NewGuid(), enumTransferModes.eTransferModeTransferConference));
            var satellite = ATGuid.NewGuid();
            var manager = (SatelliteManager)CALBEREL.Atlas.Loader.ATLoaderServices.GetObject("SatelliteManagement", "SatelliteManagementManager");
            // The service's answer must equal the NAT type stored on the satellite.
            manager.AddSatellite(satellite, "NAT test", "127.0.0.1", ATConnectionState.Connected).NatType = (NatTypeTestResult)2;
            Assert.Equal((NatTypeTestResult)2, service.ExecuteNatTypeTest("stun.local", 3478, satellite));
        }

        [Fact]
        public void EdgeServerServiceReadsTheServerVersion()
        {
            // Port 0 lets the system choose a free port, read back from LocalEndpoint below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // Accepts one connection, writes the version line and closes it.
                var accept = listener.AcceptTcpClientAsync().ContinueWith(t => { using (var c = t.Result) c.GetStream().Write(System.Text.Encoding.ASCII.GetBytes("10.1.2\n")); });
                var edge = (IATTEdgeServerService)m_fixture.Module.GetObject("EdgeServerService");
                var info = edge.CheckConnectionAndGetInfos("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                Assert.True(info.ServerReachable);
                Assert.Equal("10.1.2", info.ServerVersion);
            }
            finally
            {
                // Stops the listener even when an assertion fails.
                listener.Stop();
            }
        }
    }
}
