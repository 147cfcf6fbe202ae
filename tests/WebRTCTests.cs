/*
 * Tests the WebRTC service against the internal FreeSWITCH PBX, the STUN/TURN settings, and the
 * service's error paths. InternalPbx finds or creates that PBX in the config, starts it once, and
 * returns its session manager; tests compare its SessionCount before and after to see legs set up
 * and torn down. NewUser and Connect give each test a fresh user with its own service connection,
 * and Wait blocks on the service's tasks so failures surface as their own exception types.
 * Callbacks queues service and session notifications, which tests poll through WaitFor; sessions
 * go through Create, Init with an SDP offer, Connect, and then Disconnect and Release.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using CALBEREL.Atlas.ClientConfig;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.StunTurn;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.PBX.Internal;
using CALBEREL.Atlas.Telephony.WebRTC;
using CALBEREL.Atlas.UMS;
using CALBEREL.Atlas.UMS.Config.User;
using CALBEREL.Atlas.User;
using Xunit;

namespace CALBEREL.Atlas.Telephony.Tests
{
    [Collection("Module")]
    public class WebRTCTests
    {
        internal const string Offer = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\nm=audio 50000 UDP/TLS/RTP/SAVPF 111\r\n"
            + "a=rtpmap:111 opus/48000/2\r\na=sendrecv\r\na=setup:actpass\r\n";
        /// <summary>
        /// Static, so test classes running in parallel don't both create or start the single
        /// internal PBX.
        /// </summary>
        private static readonly object s_pbxLock = new object();
        private readonly ModuleFixture m_fixture;

        public WebRTCTests(ModuleFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        // the internal FreeSWITCH PBX of the config (one is added when the data has none), started behind its licence check
        internal static FsInternalSessionManager InternalPbx(TelephonyModuleInfo a_module)
        {
            lock (s_pbxLock)
            {
                // Reuses the config's internal PBX if there is one, otherwise a fresh guid for a
                // new one.
                ATGuid guid = TelephonyConfigManager.Instance.PBXManager.ACSys_GetFsInternalPbx()?.Guid ?? ATGuid.NewGuid();
                if (!a_module.PhoneCmdProxys.Contains(guid))
                    TelephonyConfigManager.Instance.ApplyChange("create", "pbx", "{ \"guid\": \"" + guid.ToString("D")
                        + "\", \"name\": \"FS internal\", \"type\": \"FreeSwitchInternal\", \"port\": 8022 }");
                Assert.True(ModuleFixture.WaitFor(() => a_module.PhoneCmdProxys.Contains(guid)));
                var pbx = (PhoneCmdProxy)a_module.PhoneCmdProxys[guid];
                // Only the first caller starts the PBX; later callers get the running one.
                if (!pbx.IsInService)
                {
                    ModuleFixture.StartBehindLicence(pbx, "FsInternalPbx", "Cfg_FreeSwitchInternalPbx");
                    ModuleFixture.OnJobThread(() => JobQueue.Instance.CancelJobs(JobID.PBXStart, guid));   // as a started Job_PBXStart does
                }
                return pbx.PbxFsInternal.SessionManager;
            }
        }

        internal static ATGuid NewUser()
        {
            var guid = ATGuid.NewGuid();
            ATUserManager.Instance.AddUser(new ATUserSerial { ObjectGuid = guid, AccountName = "u" + guid.ToString("N"), DisplayName = "User " + guid.ToString("N") }, "pw");
            return guid;
        }

        /// <summary>
        /// Wraps the contract with the callback and a client control for a_user; Interface is the
        /// client-side view the tests call.
        /// </summary>
        internal static T Connect<T, TCallback>(ATGuid a_user, TCallback a_callback) where T : class
        {
            return ATContractWrapper<T, TCallback>.Create(ATObjectFactory.Instance.ServerObjects, a_callback,
                new ATConnectionClientControl(a_user, "client", true)).Interface;
        }

        // a client's call and its answer: the caller waits on its own thread, as the host's connection does
        internal static T Wait<T>(Task<T> a_call)
        {
            // GetAwaiter().GetResult rethrows the task's own exception instead of an
            // AggregateException, so Assert.Throws can match the type.
            return a_call.GetAwaiter().GetResult();
        }

        internal static void Wait(Task a_call)
        {
            a_call.GetAwaiter().GetResult();
        }

        /// <summary>
        /// True if the call or its task fails with any exception; used to poll until a released
        /// session refuses calls.
        /// </summary>
        private static bool Throws(Func<Task> a_call)
        {
            try
            {
                Wait(a_call());
                return false;
            }
            catch
            {
                return true;
            }
        }

        [Fact]
        public void ClientRunsASessionThroughTheInternalPbxAndMonitorsSeeIt()
        {
            var fs = InternalPbx(m_fixture.Module);
            // Baseline leg count; the shared PBX may already hold legs from other tests.
            int legs = fs.SessionCount;
            var events = new Callbacks();
            var monitorEvents = new Callbacks();
            var monitor = Connect<ITelephonyWebRTCService, ITelephonyWebRTCServiceCallback>(NewUser(), monitorEvents);
            // The monitor connection receives session notifications carrying MonitorData about
            // other users' sessions.
            monitor.StartEx(new[] { ATTWebRTCSessionType.None });
            var rtc = Connect<ITelephonyWebRTCService, ITelephonyWebRTCServiceCallback>(NewUser(), events);
            rtc.Start();
            // Service notifications are (inService, reason) pairs; Start leads to an in-service
            // one with no reason.
            Assert.True(ModuleFixture.WaitFor(() => events.Service.Contains((true, null))));

            // Returns the session id and its owner; "200" is the dial target.
            var (id, owner) = Wait(rtc.CreateSessionAsync(null, ATTWebRTCSessionType.None, "200"));
            ATGuid connection = Wait(rtc.InitSessionAsync(id, Offer));
            // The answer SDP comes from FreeSWITCH, and exactly one more leg exists.
            string answer = Wait(rtc.ConnectSessionAsync(id, connection));
            Assert.Contains("o=FreeSWITCH", answer);
            Assert.Equal(legs + 1, fs.SessionCount);
            Wait(rtc.AddLocalCandidatesAsync(id, connection, "a=candidate:1 1 udp 2122260223 127.0.0.1 50000 typ host\r\n"));
            Wait(rtc.SetMediaStateAsync(id, connection, ATTWebRTCSessionState.Connected));
            Assert.True(ModuleFixture.WaitFor(() => events.Has(id, ATTWebRTCSessionState.Connected)));
            Assert.Contains("a=recvonly", Wait(rtc.UpdateSessionAsync(id, connection, Offer.Replace("sendrecv", "sendonly"))));
            // MonitorData's first item is the owner and its third the target.
            Assert.True(ModuleFixture.WaitFor(() => monitorEvents.Sessions.Any(d => d.SessionId == id
                && d.State == ATTWebRTCSessionState.Connected && d.MonitorData.Value.Item1 == owner && d.MonitorData.Value.Item3 == "200")));

            Wait(rtc.DisconnectSessionAsync(id, connection));
            // Disconnect ends the session and frees the leg, so the count returns to the baseline.
            Assert.True(ModuleFixture.WaitFor(() => events.Has(id, ATTWebRTCSessionState.Destroyed) && fs.SessionCount == legs));
            Wait(rtc.ReleaseSessionAsync(id));
            // Polled, because a released session only starts refusing calls after release takes
            // effect.
            Assert.True(ModuleFixture.WaitFor(() => Throws(() => rtc.InitSessionAsync(id, Offer))));

            fs.SetState(ServiceState.Stopped);
            fs.SetState(ServiceState.Running);
            // The stop and restart send one out-of-service and a second in-service notification,
            // two in-service ones in all.
            Assert.True(ModuleFixture.WaitFor(() => events.Service.Contains((false, null)) && events.Service.Count(s => s.Item1) == 2));
            rtc.Stop();
            monitor.Stop();
        }

        [Fact]
        public void ConfigHasTheDefaultStunServerAndTheOwnersTemplateTurnServer()
        {
            var stun = new ATStunTurnSetting { Guid = ATGuid.NewGuid(), Type = ATStunTurnType.STUN, Host = "127.0.0.2", IsDefault = true };
            var turn = new ATStunTurnSetting { Guid = ATGuid.NewGuid(), Type = ATStunTurnType.TURN, Host = "127.0.0.3", Description = "@+Munich" };
            ATStunTurnSettingsManager.Instance.SetSetting(stun);
            ATStunTurnSettingsManager.Instance.SetSetting(turn);
            // The finally block removes both settings, so other tests don't see these servers.
            try
            {
                // the data file's branch Munich: its config group's collaboration template gets the TURN server
                var ums = (UMSManagerConfig)ATLoaderServices.GetObject("UMSModule", "UMS.UMSManagerServer");
                Assert.True(ModuleFixture.WaitFor(() => ums.QueryCollaborationTemplates(UMSTemplateQueryParam.GUID, "c0ab0000-0000-0000-0000-000000000001")
                    .Cast<UMSCollaborationTemplateSerial>().Any(t => t.TurnServer == turn.Guid)));
                ATGuid withTurn = NewUser(), withoutTurn = NewUser();
                var templates = (ATCCSrvManager)ATLoaderServices.GetObject("ClientConfig", "ClientConfig.Manager");
                templates.SetTelephonyTemplate(withTurn, new ATCCTelephonyTemplate { TurnServerEnabled = true, TurnServer = turn.Guid });
                templates.SetTelephonyTemplate(withoutTurn, new ATCCTelephonyTemplate { TurnServerEnabled = false, TurnServer = turn.Guid });
                // Expected ICE server URIs per user: only the user whose template enables TURN
                // gets the TURN server after the default STUN one.
                foreach (var (user, servers) in new[] { (withTurn, "stun:127.0.0.2:3478 turn:127.0.0.3:3478"), (withoutTurn, "stun:127.0.0.2:3478") })
                {
                    var rtc = Connect<ITelephonyWebRTCService, ITelephonyWebRTCServiceCallback>(user, new Callbacks());
                    rtc.Start();
                    var (id, _) = Wait(rtc.CreateSessionAsync(null, ATTWebRTCSessionType.None, "200"));
                    var config = Wait(rtc.GetConfigAsync(id));
                    Assert.Equal(servers, string.Join(" ", config.IceServers.Select(u => u.Value)));
                    rtc.Stop();
                }
            }
            finally
            {
                ATStunTurnSettingsManager.Instance.RemoveSetting(stun.Guid);
                ATStunTurnSettingsManager.Instance.RemoveSetting(turn.Guid);
            }
        }

        [Fact]
        public void CallsOnUnknownSessionsAndRefusedUsersOrTargetsFail()
        {
            // An unknown user is refused when connecting.
            Assert.Throws<ATException>(() => Connect<ITelephonyWebRTCService, ITelephonyWebRTCServiceCallback>(ATGuid.NewGuid(), new Callbacks()));
            var events = new Callbacks();
            var rtc = Connect<ITelephonyWebRTCService, ITelephonyWebRTCServiceCallback>(NewUser(), events);
            // Before Start, creating a session is an invalid operation.
            Assert.Throws<InvalidOperationException>(() => Wait(rtc.CreateSessionAsync(null, ATTWebRTCSessionType.None, "200")));
            rtc.Start();
            // Unknown session ids are reported as ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => Wait(rtc.InitSessionAsync(ATGuid.NewGuid(), Offer)));
            Assert.Throws<ArgumentOutOfRangeException>(() => Wait(rtc.GetConfigAsync(ATGuid.NewGuid())));
            // A target URI naming another user is refused with a security exception, and a blank
            // target as out of range.
            Assert.Throws<ATSecurityException>(() => Wait(rtc.CreateSessionAsync(ATUri.FromUserGuid(NewUser()), ATTWebRTCSessionType.None, "200")));
            Assert.Throws<ArgumentOutOfRangeException>(() => Wait(rtc.CreateSessionAsync(null, ATTWebRTCSessionType.None, " ")));

            // A screen-sharing target is accepted at creation and only rejected at connect,
            // marking the session Failed with TargetInvalid.
            var (id, _) = Wait(rtc.CreateSessionAsync(null, ATTWebRTCSessionType.None, "screensharing:" + Guid.NewGuid() + "/key:a"));
            // Connecting before Init is an invalid operation; after Init, an unknown connection id
            // is out of range.
            Assert.Throws<InvalidOperationException>(() => Wait(rtc.ConnectSessionAsync(id, ATGuid.NewGuid())));
            ATGuid connection = Wait(rtc.InitSessionAsync(id, Offer));
            Assert.Throws<ArgumentOutOfRangeException>(() => Wait(rtc.ConnectSessionAsync(id, ATGuid.NewGuid())));
            Assert.Throws<ArgumentOutOfRangeException>(() => Wait(rtc.ConnectSessionAsync(id, connection)));
            Assert.True(ModuleFixture.WaitFor(() => events.Has(id, ATTWebRTCSessionState.Failed, ATTWebRTCSessionStateReason.TargetInvalid)));
            rtc.Stop();
        }

        // The 35 s connect timeout is a constant of WebRTCSession (no setting shortens it); a connect FreeSWITCH leaves
        // unanswered is ended here by the client instead.
        [Fact]
        public void ConnectFailsWhenFreeSwitchRefusesOrIsLeftUnanswered()
        {
            var fs = InternalPbx(m_fixture.Module);
            int legs = fs.SessionCount;
            var events = new Callbacks();
            var rtc = Connect<ITelephonyWebRTCService, ITelephonyWebRTCServiceCallback>(NewUser(), events);
            rtc.Start();
            var (refused, _) = Wait(rtc.CreateSessionAsync(null, ATTWebRTCSessionType.None, "200"));
            // An offer without a media line is refused: Connect throws, the session fails and no
            // leg remains.
            ATGuid connection = Wait(rtc.InitSessionAsync(refused, "v=0\r\ns=-\r\n"));
            Assert.Throws<ApplicationException>(() => Wait(rtc.ConnectSessionAsync(refused, connection)));
            Assert.True(ModuleFixture.WaitFor(() => events.Has(refused, ATTWebRTCSessionState.Failed) && fs.SessionCount == legs));

            var (unanswered, _) = Wait(rtc.CreateSessionAsync(null, ATTWebRTCSessionType.None, "200"));
            connection = Wait(rtc.InitSessionAsync(unanswered, Offer));
            // With Answering off, FreeSWITCH leaves the connect unanswered; the finally block
            // restores it so other tests get answers.
            fs.Answering = false;
            Task<string> connect;
            try
            {
                // Not awaited, so the test can disconnect while the connect is still pending.
                connect = rtc.ConnectSessionAsync(unanswered, connection);
                Assert.True(ModuleFixture.WaitFor(() => events.Has(unanswered, ATTWebRTCSessionState.Connecting)));
            }
            finally
            {
                fs.Answering = true;
            }
            Wait(rtc.DisconnectSessionAsync(unanswered, connection));
            // The client's disconnect cancels the pending connect task.
            Assert.Throws<TaskCanceledException>(() => Wait(connect));
            Assert.True(ModuleFixture.WaitFor(() => events.Has(unanswered, ATTWebRTCSessionState.Destroyed) && fs.SessionCount == legs));
            rtc.Stop();
        }

        /// <summary>
        /// Concurrent queues, because notifications arrive on service threads while the test thread
        /// polls them.
        /// </summary>
        internal sealed class Callbacks : ITelephonyWebRTCServiceCallback
        {
            public readonly ConcurrentQueue<(bool, string)> Service = new ConcurrentQueue<(bool, string)>();
            public readonly ConcurrentQueue<ATTWebRTCSessionDTO> Sessions = new ConcurrentQueue<ATTWebRTCSessionDTO>();

            public void OnServiceChanged(bool a_inService, string a_reason) => Service.Enqueue((a_inService, a_reason));

            public void OnSessionChanged(ATTWebRTCSessionDTO a_data) => Sessions.Enqueue(a_data);

            /// <summary>
            /// A null a_reason matches any reason.
            /// </summary>
            public bool Has(ATGuid a_session, ATTWebRTCSessionState a_state, ATTWebRTCSessionStateReason? a_reason = null)
            {
                return Sessions.Any(d => d.SessionId == a_session && d.State == a_state && (a_reason == null || d.Reason == a_reason));
            }
        }
    }
}
