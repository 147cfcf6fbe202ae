/*
 * Integration tests that drive the telephony module through its remote, simple and module-service
 * contracts against simulated PBXs. They cover starting and finding conferences, the error ids
 * that conference calls return, conferencing a held call with an active one, and a user's
 * conference access to a call. Each test first builds its own PBX, PBX lines, users and virtual
 * lines with NewPbx, which waits for the module's proxies and starts the PBX behind the licence
 * check. The test then reaches the module through Connect and asserts on the results. Each test
 * uses its own line addresses (391, 392, 781–783, 394) and new guids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Telephony.Conference;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.PBX;
using CALBEREL.Atlas.Telephony.PBX.CB;
using CALBEREL.Atlas.User;
using Unity;
using Xunit;

namespace CALBEREL.Atlas.Telephony.Tests
{
    /// <summary>
    /// Tests in the "Module" xUnit collection don't run in parallel with each other, and the
    /// ModuleFixture the constructor receives is the one xUnit provides to that collection.
    /// </summary>
    [Collection("Module")]
    public class ConferenceTests
    {
        private readonly ModuleFixture m_fixture;

        public ConferenceTests(ModuleFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        // a PBX behind the licence check with a line per address and on it a static line (a_flags) of a new user per entry;
        // entries of the same address share the PBX line
        private (PhoneCmdSimulator Driver, (ATGuid User, ATGuid VirtualLine, ATGuid Line)[] Users) NewPbx(string a_type, string a_instance, string a_cfg, string a_flags, params string[] a_addresses)
        {
            ATGuid pbx = ATGuid.NewGuid();
            var config = TelephonyConfigManager.Instance;
            // The PBX name uses a_addresses[0], so at least one address must be given or the
            // indexing throws.
            config.ApplyChange("create", "pbx", $"{{ \"guid\": \"{pbx}\", \"name\": \"Conf {a_addresses[0]}\", \"type\": \"{a_type}\", \"host\": \"127.0.0.1\", \"port\": 5060, \"dialParam\": \"d1a10000-0000-0000-0000-000000000001\" }}");
            var lines = new Dictionary<string, ATGuid>();
            // Distinct creates one PBX line per address, so ("391", "391") creates one line, and
            // both users created below get that same line guid as their Line.
            foreach (string address in a_addresses.Distinct())
            {
                lines[address] = ATGuid.NewGuid();
                config.ApplyChange("create", "pbxline", $"{{ \"guid\": \"{lines[address]}\", \"name\": \"Line {address}\", \"pbx\": \"{pbx}\", \"address\": \"{address}\" }}");
            }
            // Each entry, duplicates included, gets a new user and a new virtual line whose
            // primary line is the PBX line for its address, looked up in the dictionary.
            var users = a_addresses.Select(a => (User: ATGuid.NewGuid(), VirtualLine: ATGuid.NewGuid(), Line: lines[a])).ToArray();
            foreach (var u in users)
            {
                ATUserManager.Instance.AddUser(new ATUserSerial { ObjectGuid = u.User, AccountName = "c" + u.User, DisplayName = "Conf user" }, "pw");
                // a_flags is put into the JSON as it stands, for example
                // "VirtualLine_ConferenceLine" or "None".
                config.ApplyChange("create", "virtualline", $"{{ \"guid\": \"{u.VirtualLine}\", \"name\": \"Conf user\", \"type\": \"Static\", \"flags\": \"{a_flags}\", \"parent\": \"{u.User}\", \"primaryLine\": \"{u.Line}\" }}");
            }
            // Polls until the module holds a proxy for the PBX and for every virtual line; if
            // WaitFor gives up, Assert.True fails the test here rather than later.
            Assert.True(ModuleFixture.WaitFor(() => m_fixture.Module.PhoneCmdProxys.Contains(pbx) && users.All(u => m_fixture.Module.VirtualLineProxys.Contains(u.VirtualLine))));
            ModuleFixture.OnJobThread(() => { });
            // The returned PhoneCmdSimulator is what tests use to auto-answer, raise incoming
            // calls and hang up.
            return (ModuleFixture.StartBehindLicence((PhoneCmdProxy)m_fixture.Module.PhoneCmdProxys[pbx], a_instance, a_cfg), users);
        }

        /// <summary>
        /// Wraps contract T over the object factory's server objects, so tests call the module
        /// through the same interface a client uses.
        /// </summary>
        private static T Connect<T>() where T : class
        {
            return ATContractWrapper<T>.Create(ATObjectFactory.Instance.ServerObjects).Interface;
        }

        /// <summary>
        /// One member with no uri, AnyDeviceLine and no from-numbers; the conference gets a new
        /// guid and IsActive true, and FindActiveConferenceByDBGuid is later asked for that guid.
        /// </summary>
        private static ATTSetupConference NewConference(ATGuid a_member)
        {
            var member = new ATTSetupConferenceMember(a_member, null, ATTSetupConferenceUser.AnyDeviceLine, "Member", null, null);
            return new ATTSetupConference(ATGuid.NewGuid(), new List<ATTSetupConferenceMember> { member }) { IsActive = true };
        }

        /// <summary>
        /// Each entry of GetCallStatusList is an ArrayList whose element 0 is the call id as a
        /// string and element 1 the state as an int, which is cast here to enumCallStates.
        /// </summary>
        private static IEnumerable<enumCallStates> States(ITelephonySimple a_simple, string a_lineID)
        {
            return a_simple.GetCallStatusList(a_lineID).Cast<ArrayList>().Select(c => (enumCallStates)(int)c[1]);
        }

        [Fact]
        public void RemoteStartsAConferenceAndFindsItByItsDBGuid()
        {
            // Two entries with address "391" give two users on one shared PBX line, both with the
            // conference-line flag.
            var (_, u) = NewPbx("FreeSwitch", "FsSipPbx", "Cfg_FreeSwitchPbx", "VirtualLine_ConferenceLine", "391", "391");
            var remote = Connect<ITelephonyRemote>();
            ATGuid member = ATGuid.NewGuid();
            var conference = NewConference(member);
            // StartConference gives a task of an error id; 0 means success.
            Assert.Equal(0, remote.StartConference(u[0].User, conference, true).Result);
            Assert.Equal(0, remote.FindActiveConferenceByDBGuid(u[0].User, conference.Guid, out ATGuid? room, true));
            Assert.Equal(conference.Guid, room);
            // The member guid from NewConference maps back to the user who started the conference.
            Assert.Equal(u[0].User, m_fixture.Module.ConferenceLine.FindConferenceOrganizer(member, null));
        }

        [Fact]
        public void ConferenceErrorsOfUsersAndUnknownConferences()
        {
            var (_, u) = NewPbx("FreeSwitch", "FsSipPbx", "Cfg_FreeSwitchPbx", "VirtualLine_ConferenceLine", "392", "392");
            var remote = Connect<ITelephonyRemote>();
            var conference = NewConference(ATGuid.NewGuid());
            Assert.Equal(0, remote.StartConference(u[0].User, conference, true).Result);

            // another user on the conference line does not find it, nor an unknown guid
            Assert.Equal(0, remote.FindActiveConferenceByDBGuid(u[1].User, conference.Guid, out ATGuid? room, false));
            Assert.Null(room);
            Assert.ThrowsAny<ATTSrvException>(() => remote.FindActiveConferenceByDBGuid(u[0].User, ATGuid.NewGuid(), out _, true));

            // an ended conference is no longer found
            conference.IsActive = false;
            Assert.Equal(0, remote.StartConference(u[0].User, conference, true).Result);
            Assert.Equal(0, remote.FindActiveConferenceByDBGuid(u[0].User, conference.Guid, out room, false));
            Assert.Null(room);

            // no user, a user without a conference line, no conference
            foreach (var id in new[] { remote.StartConference(null, NewConference(ATGuid.NewGuid()), false).Result,
                remote.StartConference(ATGuid.NewGuid(), NewConference(ATGuid.NewGuid()), false).Result,
                remote.FindActiveConferenceByDBGuid(ATGuid.NewGuid(), conference.Guid, out room, false),
                remote.StartConference(u[0].User, null, false).Result })
            {
                // Each failing call returns a nonzero error id, and GetError turns it into a
                // non-empty text.
                Assert.NotEqual(0, id);
                Assert.True(remote.GetError(id, out _, out string text));
                Assert.False(string.IsNullOrEmpty(text));
            }
        }

        [Fact]
        public void SimpleConferencesAHeldAndAnActiveCall()
        {
            // Three MXP lines, 781, 782 and 783, with no virtual line flags; a dials the other
            // two.
            var (driver, u) = NewPbx("MXP", "MXPPbx", "Cfg_MXPPbx", "None", "781", "782", "783");
            // With AutoAnswer on, the dialled lines connect without the test answering them.
            driver.AutoAnswer = true;
            var remote = Connect<ITelephonyRemote>();
            foreach (var x in u)
                Assert.Equal(0, remote.GetLineState(x.User, null, out _, out _, true));   // opens the lines
            var simple = Connect<ITelephonySimple>();
            // ITelephonySimple addresses a line as "virtualline|line".
            string a = $"{u[0].VirtualLine}|{u[0].Line}", b = $"{u[1].VirtualLine}|{u[1].Line}", c = $"{u[2].VirtualLine}|{u[2].Line}";

            string held = simple.Dial(a, "782", null);
            Assert.True(ModuleFixture.WaitFor(() => States(simple, a).Contains(enumCallStates.csConnected)));
            simple.Hold(a, null);
            // A held call shows the state CS_NOTACTIVE.
            Assert.True(ModuleFixture.WaitFor(() => (int)simple.GetCallStatus(a, held)[1] == (int)enumCallStates.CS_NOTACTIVE));
            Assert.ThrowsAny<ATTSrvException>(() => simple.Conference(a, held, null));   // no active call besides the held one
            simple.Dial(a, "783", null);
            Assert.True(ModuleFixture.WaitFor(() => States(simple, a).Contains(enumCallStates.csConnected)));
            // An unknown call id is rejected as well, even with an active call present.
            Assert.ThrowsAny<ATTSrvException>(() => simple.Conference(a, ATGuid.NewGuid().ToString(), null));

            // After the conference, a has no held call left and both b and c are connected.
            simple.Conference(a, held, null);
            Assert.True(ModuleFixture.WaitFor(() => !States(simple, a).Contains(enumCallStates.CS_NOTACTIVE)
                && States(simple, b).Contains(enumCallStates.csConnected) && States(simple, c).Contains(enumCallStates.csConnected)));

            // a held and an active call transferred to each other, once the conference has ended
            foreach (ArrayList call in simple.GetCallStatusList(a))
                simple.Drop(a, (string)call[0], null);
            // All three lines must be idle before the second round, or the connected-state waits
            // below could match leftover calls.
            Assert.True(ModuleFixture.WaitFor(() => new[] { a, b, c }.All(x => States(simple, x).All(s => s == enumCallStates.csIdle))));
            held = simple.Dial(a, "782", null);
            Assert.True(ModuleFixture.WaitFor(() => States(simple, a).Contains(enumCallStates.csConnected)));
            simple.Hold(a, null);
            Assert.True(ModuleFixture.WaitFor(() => (int)simple.GetCallStatus(a, held)[1] == (int)enumCallStates.CS_NOTACTIVE));
            string active = simple.Dial(a, "783", null);
            Assert.True(ModuleFixture.WaitFor(() => States(simple, a).Contains(enumCallStates.csConnected)));
            // Transfer with null gives both call ids, the active one first and then the held one.
            Assert.Equal(new[] { active, held }, simple.Transfer(a, null));
        }

        [Fact]
        public void ModuleServiceGivesAUsersAccessToAConferenceCall()
        {
            // A FreeSwitch PBX with a single line, 394, and no conference-line flag.
            var (driver, u) = NewPbx("FreeSwitch", "FsSipPbx", "Cfg_FreeSwitchPbx", "None", "394");
            var simple = Connect<ITelephonySimple>();
            string lineID = $"{u[0].VirtualLine}|{u[0].Line}";
            Assert.NotNull(simple.GetLineStatus(lineID));   // opens the line
            // Incoming takes the driver's LineID of the PBX line and a caller number, and gives a
            // nonzero handle that is later used to find and hang up the call.
            int h = driver.Incoming(m_fixture.Module.FindLine(u[0].Line).LineID, "0891");
            Assert.NotEqual(0, h);
            Assert.True(ModuleFixture.WaitFor(() => simple.GetCallStatusList(lineID).Count == 1));
            var call = new ATGuid((string)((ArrayList)simple.GetCallStatusList(lineID)[0])[0]);
            // Reaches the driver's line object by that LineID so that the next statement can grant
            // the user Hold and TransferConference on the call itself.
            var fsLine = (FsSipPbxLine)((FsSipPbx)driver).Lines[m_fixture.Module.FindLine(u[0].Line).LineID];
            ((ConferenceBaseCall)fsLine.FindCall(h)).SetUserAccess(u[0].User.Guid, true, enumTransferModes.Hold | enumTransferModes.eTransferModeTransferConference);

            // The module service is resolved from the server object container rather than through
            // a contract wrapper.
            var service = ATObjectFactory.Instance.ServerObjects.Resolve<IATTModuleService>();
            // Granted modes and None pass, while Blind, which was not granted, fails.
            Assert.True(service.ACConference(u[0].User.Guid, true, u[0].Line, call, enumTransferModes.eTransferModeTransferConference));
            Assert.True(service.ACConference(u[0].User.Guid, true, u[0].Line, call, enumTransferModes.None));
            Assert.False(service.ACConference(u[0].User.Guid, true, u[0].Line, call, enumTransferModes.Blind));
            // The requested Hold | Blind is masked down to the granted Hold.
            Assert.Equal(enumTransferModes.Hold, service.ACMaskConferenceCaps(u[0].User.Guid, true, u[0].Line, call, enumTransferModes.Hold | enumTransferModes.Blind));

            // a user without access, an unknown call
            Guid other = Guid.NewGuid();
            Assert.False(service.ACConference(other, true, u[0].Line, call, enumTransferModes.None));
            Assert.Equal(enumTransferModes.None, service.ACMaskConferenceCaps(other, true, u[0].Line, call, enumTransferModes.Hold));
            Assert.False(service.ACConference(u[0].User.Guid, true, u[0].Line, ATGuid.NewGuid(), enumTransferModes.None));
            Assert.Equal(enumTransferModes.None, service.ACMaskConferenceCaps(u[0].User.Guid, true, u[0].Line, ATGuid.NewGuid(), enumTransferModes.Hold));
            // Ends the incoming call that the simulator raised.
            driver.Hangup(h);
        }
    }
}
