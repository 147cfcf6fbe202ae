/*
 * Drives the screen-sharing service through its client contract: sessions are created with members
 * and a presenter, a WebRTC leg connects to a session's key, and each callback is recorded as a
 * line of text that the tests poll for. Connect, NewUser, InternalPbx, Wait and Offer come from
 * WebRTCTests through the static import. Callbacks arrive on other threads, so every event check
 * waits with ModuleFixture.WaitFor, and the expected strings must match the formats built in
 * Callbacks exactly. The second test covers calls before Start, a second Start, unknown sessions
 * and refused members.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using CALBEREL.Atlas.Security;
using CALBEREL.Atlas.Telephony.ScreenSharing;
using CALBEREL.Atlas.Telephony.WebRTC;
using CALBEREL.Atlas.User;
using Xunit;
using static CALBEREL.Atlas.Telephony.Tests.WebRTCTests;

namespace CALBEREL.Atlas.Telephony.Tests
{
    [Collection("Module")]
    public class ScreenSharingTests
    {
        private readonly ModuleFixture m_fixture;

        public ScreenSharingTests(ModuleFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        /// <summary>
        /// Members are identified by the user's XMPP uri as an ATUri of kind User; callbacks report
        /// it back through MemberId.Value, which the expected strings use.
        /// </summary>
        private static ATUri Xmpp(ATGuid a_user)
        {
            return new ATUri(ATUserCltServices.GetXPhoneUserConstXmpp(a_user), ATUri.UriKind.User);
        }

        /// <summary>
        /// Builds a member with one connection in state None under key "k", the key the WebRTC
        /// target string below names; only a presenter also gets the (connection, key) pair that
        /// marks it, others pass null.
        /// </summary>
        private static ATTScreenSharingMember Member(ATGuid a_user, ATGuid a_connection, bool a_presenter = false)
        {
            return new ATTScreenSharingMember(Xmpp(a_user), new[] { (a_connection, "k", ATTScreenSharingConnectionState.None) },
                a_presenter ? (a_connection, "k") : null);
        }

        /// <summary>
        /// Connects a client for a new user and starts it, returning once "service True" has been
        /// recorded; before Start the service rejects calls with InvalidOperationException, as the
        /// second test shows.
        /// </summary>
        private static ITelephonyScreenSharingService StartService(Callbacks a_events)
        {
            var service = Connect<ITelephonyScreenSharingService, ITelephonyScreenSharingServiceCallback>(NewUser(), a_events);
            service.Start();
            Assert.True(ModuleFixture.WaitFor(() => a_events.Calls.Contains("service True")));
            return service;
        }

        // Blocked: ScreenSharingSession names the FreeSWITCH session "tscsh-{index}-{ATGuid}" and parses 36 characters back, but
        // the ATGuid stand-in prints "{...}" (38), so no FreeSWITCH event finds its session (CreateSessionAsync times out).
        // With ToString("D") in stubs/Host/ATGuid.cs it passes, but other helpers' tests then fail.
        [Fact]
        public void SessionRunsWithMembersAndPresenterAndFreeSwitchEventsReachIt()
        {
            InternalPbx(m_fixture.Module);
            var events = new Callbacks();
            var ss = StartService(events);
            ATGuid presenter = NewUser(), viewer = NewUser(), late = NewUser();
            ATGuid session = ATGuid.NewGuid(), other = ATGuid.NewGuid(), presenterLeg = ATGuid.NewGuid(), viewerLeg = ATGuid.NewGuid();
            // Both sessions have the same presenter, so the later checks can show that the leg of
            // one session starts only that session.
            Wait(ss.CreateSessionAsync(ATGuid.NewGuid(), session, new[] { Member(presenter, presenterLeg, true), Member(viewer, viewerLeg) }, ATTScreenSharingSessionFlags.None, null));
            Wait(ss.CreateSessionAsync(ATGuid.NewGuid(), other, new[] { Member(presenter, ATGuid.NewGuid(), true) }, ATTScreenSharingSessionFlags.None, null));
            // Both sessions are reported as created in state Idle.
            Assert.True(ModuleFixture.WaitFor(() => events.Calls.Contains($"created {session} Idle") && events.Calls.Contains($"created {other} Idle")));

            // the presenter's WebRTC leg to the session's key: FreeSWITCH reports the connection and the start of this session only
            var rtcEvents = new WebRTCTests.Callbacks();
            var rtc = Connect<ITelephonyWebRTCService, ITelephonyWebRTCServiceCallback>(presenter, rtcEvents);
            rtc.Start();
            // The WebRTC target joins the session id in "D" format and the member key "k"; the
            // returned id names the WebRTC session, not the screen-sharing one.
            var (id, _) = Wait(rtc.CreateSessionAsync(null, ATTWebRTCSessionType.None, $"screensharing:{session.ToString("D")}/key:k"));
            // InitSessionAsync with the offer yields the connection id, and ConnectSessionAsync
            // returns the answer SDP, whose origin line is checked for FreeSWITCH.
            ATGuid connection = Wait(rtc.InitSessionAsync(id, Offer));
            Assert.Contains("o=FreeSWITCH", Wait(rtc.ConnectSessionAsync(id, connection)));
            // Connecting the leg both starts the session and turns the presenter's connection to
            // Connected.
            Assert.True(ModuleFixture.WaitFor(() => events.Calls.Contains($"state {session} Started")
                && events.Calls.Contains($"members {session} {Xmpp(presenter).Value}:presenter:Connected")));
            // Checked only after the wait above succeeded, so the other session has had the same
            // time to report a start it must not get.
            Assert.DoesNotContain($"state {other} Started", events.Calls);

            // Handing the presenter role to the viewer over the viewer's leg: the former presenter
            // keeps Connected without the mark, while the viewer becomes presenter but stays
            // Pending because its leg never connected.
            Wait(ss.SetPresenterAsync(session, (Xmpp(viewer), viewerLeg)));
            Assert.True(ModuleFixture.WaitFor(() => events.Calls.Contains($"members {session} {Xmpp(presenter).Value}:Connected {Xmpp(viewer).Value}:presenter:Pending")));
            // Each add-or-update call for the same user raises its own members event with the same
            // text, so after the second call the test counts two of them.
            Wait(ss.AddOrUpdateMembersAsync(session, new[] { Member(late, ATGuid.NewGuid()) }));
            Assert.True(ModuleFixture.WaitFor(() => events.Calls.Contains($"members {session} {Xmpp(late).Value}:Pending")));
            Wait(ss.AddOrUpdateMembersAsync(session, new[] { Member(late, ATGuid.NewGuid()) }));
            Assert.True(ModuleFixture.WaitFor(() => events.Calls.Count(c => c == $"members {session} {Xmpp(late).Value}:Pending") == 2));
            // A removal is reported with the uris of the removed members only.
            Wait(ss.RemoveMembersAsync(session, new[] { Xmpp(late) }));
            Assert.True(ModuleFixture.WaitFor(() => events.Calls.Contains($"removed {session} {Xmpp(late).Value}")));
            Wait(ss.CloseSessionAsync(session));
            Wait(ss.CloseSessionAsync(other));
            Assert.True(ModuleFixture.WaitFor(() => events.Calls.Contains($"state {session} Closed") && events.Calls.Contains($"state {other} Closed")));
            // Once closed, a session is unknown, and closing it again throws the same
            // ArgumentOutOfRangeException that unknown sessions get in the second test.
            Assert.Throws<ArgumentOutOfRangeException>(() => Wait(ss.CloseSessionAsync(session)));

            // the leg disconnected and released: a monitor started later is not told of it
            Wait(rtc.DisconnectSessionAsync(id, connection));
            Wait(rtc.ReleaseSessionAsync(id));
            // The release is awaited before the monitor starts, so the 500 ms wait below is
            // expected to time out and return false.
            Assert.True(ModuleFixture.WaitFor(() => rtcEvents.Has(id, ATTWebRTCSessionState.Release)));
            var monitorEvents = new WebRTCTests.Callbacks();
            var monitor = Connect<ITelephonyWebRTCService, ITelephonyWebRTCServiceCallback>(NewUser(), monitorEvents);
            monitor.StartEx(new[] { ATTWebRTCSessionType.None });
            Assert.False(ModuleFixture.WaitFor(() => monitorEvents.Sessions.Any(d => d.SessionId == id), 500));
            // Each client is stopped at the end, since the module behind the fixture is shared by
            // every test of the collection.
            monitor.Stop();
            rtc.Stop();
            ss.Stop();
        }

        [Fact]
        public void CallsOnUnknownSessionsAndRefusedMembersFail()
        {
            var events = new Callbacks();
            var ss = Connect<ITelephonyScreenSharingService, ITelephonyScreenSharingServiceCallback>(NewUser(), events);
            ATGuid session = ATGuid.NewGuid(), presenter = NewUser();
            // Before Start even an unknown session is rejected with InvalidOperationException
            // rather than ArgumentOutOfRangeException.
            Assert.Throws<InvalidOperationException>(() => Wait(ss.CloseSessionAsync(session)));
            ss.Start();
            Assert.True(ModuleFixture.WaitFor(() => events.Calls.Contains("service True")));
            // A second Start on a started client throws.
            Assert.Throws<InvalidOperationException>(() => ss.Start());
            // Once started, each call on a session that does not exist throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => Wait(ss.SetPresenterAsync(session, (Xmpp(presenter), ATGuid.NewGuid()))));
            Assert.Throws<ArgumentOutOfRangeException>(() => Wait(ss.AddOrUpdateMembersAsync(session, new[] { Member(presenter, ATGuid.NewGuid()) })));
            Assert.Throws<ArgumentOutOfRangeException>(() => Wait(ss.RemoveMembersAsync(session, new[] { Xmpp(presenter) })));
            // A presenter whose id is a random guid, never created through NewUser, is refused
            // with a security exception.
            Assert.Throws<ATSecurityException>(() => Wait(ss.CreateSessionAsync(ATGuid.NewGuid(), session, new[] { Member(ATGuid.NewGuid(), ATGuid.NewGuid(), true) }, ATTScreenSharingSessionFlags.None, null)));
            // The same request with a known user but no presenter mark is refused with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Wait(ss.CreateSessionAsync(ATGuid.NewGuid(), session, new[] { Member(presenter, ATGuid.NewGuid()) }, ATTScreenSharingSessionFlags.None, null)));
            ss.Stop();
        }

        /// <summary>
        /// Turns each callback into one line of text in Calls, a concurrent queue because callbacks
        /// come from other threads while the test reads it.
        /// </summary>
        internal sealed class Callbacks : ITelephonyScreenSharingServiceCallback
        {
            public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

            /// <summary>
            /// Only the in-service flag is kept and the diagnostic is dropped, so tests wait for
            /// "service True".
            /// </summary>
            public void OnServiceChanged(bool a_inService, string a_diagnostic) => Calls.Enqueue($"service {a_inService}");

            /// <summary>
            /// Recorded as "created {session} {state}"; members, flags and diagnostic are not
            /// recorded.
            /// </summary>
            public void OnSessionCreated(ATGuid a_serviceId, ATGuid a_sessionId, ATTScreenSharingMember[] a_members, ATTScreenSharingSessionFlags a_flags, ATTScreenSharingSessionState a_state, string a_diagnostic)
                => Calls.Enqueue($"created {a_sessionId} {a_state}");

            public void OnSessionState(ATGuid a_sessionId, ATTScreenSharingSessionState a_state) => Calls.Enqueue($"state {a_sessionId} {a_state}");

            /// <summary>
            /// Each member gives its uri, ":presenter" when IsPresenter is set, then ":" and the
            /// comma-joined states of its connections, and members are joined by spaces; a
            /// presenter with one connected leg gives "uri:presenter:Connected".
            /// </summary>
            public void OnMembersAddOrUpdate(ATGuid a_sessionId, ATTScreenSharingMember[] a_members)
                => Calls.Enqueue($"members {a_sessionId} " + string.Join(" ", a_members.Select(m => m.MemberId.Value + (m.IsPresenter != null ? ":presenter" : "")
                    + ":" + string.Join(",", m.Connections.Select(c => c.Item3)))));

            /// <summary>
            /// Removed members are listed by uri value, separated by spaces.
            /// </summary>
            public void OnMembersRemove(ATGuid a_sessionId, ATUri[] a_memberIds) => Calls.Enqueue($"removed {a_sessionId} " + string.Join(" ", a_memberIds.Select(m => m.Value)));
        }
    }
}
