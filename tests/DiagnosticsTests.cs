/*
 * Tests the module's debugging contract, namely the debug-object registry, access rights, line and
 * call snapshots and the log hook, along with settings read from the module's config file.
 * WithSettings points the loader at a patched temporary copy of the config and resets
 * ConfigServices, and it restores the shipped file afterwards even when the body fails.
 * NewUserLine and AddPbx create config objects and wait until the module has proxies for them. The
 * log-hook tests turn the hook off again in finally blocks, so later tests in the shared "Module"
 * collection start without it.
 */
using System;
using System.IO;
using System.Linq;
using CALBEREL.Atlas.Connection;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Telephony.Config;
using CALBEREL.Atlas.Telephony.Debugging;
using CALBEREL.Atlas.User;
using Xunit;

namespace CALBEREL.Atlas.Telephony.Tests
{
    [Collection("Module")]
    public class DiagnosticsTests
    {
        private readonly ModuleFixture m_fixture;

        public DiagnosticsTests(ModuleFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        // runs a_body with the module's settings file carrying a_settings (attributes of <telephony>), read as the
        // module reads it (ConfigServices.Reset), then the shipped settings again
        private static void WithSettings(string a_settings, Action a_body)
        {
            // The shipped path is kept so that finally can restore it; the temporary copy has a
            // new guid name.
            string shipped = ATLoaderServices.ConfigFilePath, path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            // String.Replace changes every "<telephony" in the file, so for example DebugMode="1"
            // becomes the first attribute of that element.
            File.WriteAllText(path, File.ReadAllText(shipped).Replace("<telephony", "<telephony " + a_settings));
            try
            {
                ATLoaderServices.ConfigFilePath = path;
                ConfigServices.Reset();
                a_body();
            }
            finally
            {
                // Restoring and resetting in finally means the following tests read the shipped
                // settings again, even if a_body threw.
                ATLoaderServices.ConfigFilePath = shipped;
                ConfigServices.Reset();
                File.Delete(path);
            }
        }

        // a user with its own MXP PBX behind the licence check, one PBX line (a_address) and a virtual line on it
        private (ATGuid User, ATGuid VirtualLine, ATGuid Line) NewUserLine(string a_address)
        {
            ATGuid user = ATGuid.NewGuid(), pbx = ATGuid.NewGuid(), line = ATGuid.NewGuid(), vl = ATGuid.NewGuid();
            // The account name is "d" plus the address, so each test gives its own address (811,
            // 812).
            ATUserManager.Instance.AddUser(new ATUserSerial { ObjectGuid = user, AccountName = "d" + a_address, DisplayName = "Diag " + a_address }, "pw");
            var config = TelephonyConfigManager.Instance;
            config.ApplyChange("create", "pbx", $"{{ \"guid\": \"{pbx}\", \"name\": \"MXP {a_address}\", \"type\": \"MXP\", \"host\": \"127.0.0.1\", \"port\": 5060, \"dialParam\": \"d1a10000-0000-0000-0000-000000000001\" }}");
            config.ApplyChange("create", "pbxline", $"{{ \"guid\": \"{line}\", \"name\": \"Line {a_address}\", \"pbx\": \"{pbx}\", \"address\": \"{a_address}\" }}");
            config.ApplyChange("create", "virtualline", $"{{ \"guid\": \"{vl}\", \"name\": \"Diag {a_address}\", \"type\": \"Static\", \"parent\": \"{user}\", \"primaryLine\": \"{line}\" }}");
            Assert.True(ModuleFixture.WaitFor(() => m_fixture.Module.PhoneCmdProxys.Contains(pbx) && m_fixture.Module.VirtualLineProxys.Contains(vl)));
            ModuleFixture.OnJobThread(() => { });
            // The driver is not returned; these tests talk only to the module's contracts.
            ModuleFixture.StartBehindLicence((PhoneCmdProxy)m_fixture.Module.PhoneCmdProxys[pbx], "MXPPbx", "Cfg_MXPPbx");
            return (user, vl, line);
        }

        private static T Connect<T>() where T : class
        {
            return ATContractWrapper<T>.Create(ATObjectFactory.Instance.ServerObjects).Interface;
        }

        /// <summary>
        /// a_ids is passed as given, so null with ReadAll reads every registered object.
        /// </summary>
        private static IntDebugObjectData[] Query(ITelephonyDebug a_debug, long[] a_ids, DebugObjectQueryFlags a_flags, params string[] a_sources)
        {
            var sources = new ATStringCollection();
            sources.AddRange(a_sources);
            return a_debug.QueryDebugObjectData(a_ids, sources, a_flags).Cast<IntDebugObjectData>().ToArray();
        }

        private void AddPbx(ATGuid a_pbx)
        {
            // Unlike NewUserLine, this only waits for the PhoneCmdProxy and does not start the PBX
            // behind the licence check.
            TelephonyConfigManager.Instance.ApplyChange("create", "pbx", $"{{ \"guid\": \"{a_pbx}\", \"name\": \"MXP {a_pbx.ToString().Trim('{', '}')}\", \"type\": \"MXP\", \"host\": \"127.0.0.1\", \"port\": 5060 }}");
            Assert.True(ModuleFixture.WaitFor(() => m_fixture.Module.PhoneCmdProxys.Contains(a_pbx)));
        }

        [Fact]
        public void DebugObjectsRegisterInDebugModeAndAreQueriedAndFlagged()
        {
            var debug = Connect<ITelephonyDebug>();
            ATGuid pbx = ATGuid.NewGuid(), later = ATGuid.NewGuid();
            // pbx is created while DebugMode is 1 and later after the shipped settings are back;
            // the asserts below expect only pbx to be registered.
            WithSettings("DebugMode=\"1\"", () => AddPbx(pbx));
            AddPbx(later);

            var all = Query(debug, null, DebugObjectQueryFlags.ReadAll);
            // Single also checks that pbx is registered exactly once.
            var data = all.Single(d => d.adminObjectGuid == pbx);
            Assert.Equal("PhoneCmdProxy", data.source);
            Assert.DoesNotContain(all, d => d.adminObjectGuid == later);
            // FilterInclude with the object's own source keeps it, while FilterExlude with that
            // source removes it.
            Assert.Single(Query(debug, new[] { data.ID }, DebugObjectQueryFlags.FilterInclude, "PhoneCmdProxy"));
            Assert.Empty(Query(debug, new[] { data.ID }, DebugObjectQueryFlags.FilterExlude, "PhoneCmdProxy"));

            // -1 is an id the test expects to be unknown (see the empty query below), and the
            // action still sets flag value 1 on data.ID.
            debug.DebugObjectAction(new[] { -1L, data.ID }, DebugObjectActionType.SetDebugFlags, 1);
            Assert.Equal((IntDebugObjectData.Flags)1, Query(debug, new[] { data.ID }, 0).Single().flags);
            Assert.Empty(Query(debug, new[] { -1L }, 0));

            // Deleting the PBX also removes its debug object.
            TelephonyConfigManager.Instance.ApplyChange("delete", "pbx", pbx.ToString());
            Assert.True(ModuleFixture.WaitFor(() => !m_fixture.Module.PhoneCmdProxys.Contains(pbx)));
            Assert.Empty(Query(debug, new[] { data.ID }, 0));
        }

        [Fact]
        public void AccessRightsOfAUserOnAVirtualLine()
        {
            var debug = Connect<ITelephonyDebug>();
            var u = NewUserLine("811");
            ATGuid viewer = ATGuid.NewGuid();
            // The viewer gets only the Monitor right on the user's virtual line.
            CALBEREL.Atlas.Security.ATAuthorisationServices.SetRights(viewer, u.VirtualLine, "VirtualLine.Monitor");

            // The result is keyed by right name with bool values, so Monitor is true and Drop is
            // false; an unknown user throws.
            var rights = debug.GetAccessRights(viewer, u.User, ATGuid.EmptyGuid());
            Assert.Equal(true, rights["VirtualLine.Monitor"]);
            Assert.Equal(false, rights["VirtualLine.Drop"]);
            Assert.Throws<ATTCallException>(() => debug.GetAccessRights(viewer, ATGuid.NewGuid(), ATGuid.EmptyGuid()));
        }

        [Fact]
        public void SnapShotsOfALineAndItsCall()
        {
            var debug = Connect<ITelephonyDebug>();
            var remote = Connect<ITelephonyRemote>();
            var u = NewUserLine("812");
            // MakeCall returns 0 and the new call's guid through the out argument.
            Assert.Equal(0, remote.MakeCall(u.User, null, "0891234", false, null, out ATGuid call, out _, true));

            Assert.True(ModuleFixture.WaitFor(() => debug.SnapShotLine(u.User, u.Line, true).Calls.Any(c => c.Guid == call)));
            // An empty line guid still gives the user's line with address "812".
            var line = debug.SnapShotLine(u.User, ATGuid.EmptyGuid(), true);
            Assert.Equal("812", line.Address);
            var snap = debug.SnapShotCall(u.User, u.Line, call, true);
            Assert.Equal(call, snap.Guid);
            Assert.Contains(snap.Parties, p => p.Type == enumCallNumbers.CN_CALLEDPARTY && p.Number.GetCallNumber() == "0891234");
            // An unknown call guid throws rather than giving an empty snapshot.
            Assert.Throws<ATTCallException>(() => debug.SnapShotCall(u.User, u.Line, ATGuid.NewGuid(), true));
        }

        [Fact]
        public void LogHookTakesTheModulesLogLines()
        {
            var debug = Connect<ITelephonyDebug>();
            debug.EnableLogHook(new ATStringCollection { "Module" });
            try
            {
                // This first read drops lines collected before, so the next read holds what the
                // empty job logged.
                debug.GetLogData();
                ModuleFixture.OnJobThread(() => { });
                var lines = debug.GetLogData().Cast<IntDebugLogData>().ToArray();
                // The empty job must have logged a line from InternalAddJob whose level is below
                // ATLogger.Level, and every line must be in the Module category.
                Assert.Contains(lines, d => d.source.EndsWith("Job[Empty].InternalAddJob") && d.level < (int)CALBEREL.Atlas.Log.ATLogger.Level);
                Assert.All(lines, d => Assert.Equal("Telephony.LogCategory.Module", d.category));
            }
            finally
            {
                // An empty category list turns the hook off; the reads below check that an empty
                // job then adds nothing.
                debug.EnableLogHook(new ATStringCollection());
            }
            debug.GetLogData();
            ModuleFixture.OnJobThread(() => { });
            Assert.Empty(debug.GetLogData());
        }

        [Fact]
        public void ErrorsExpireAfterTheirLifeTime()
        {
            WithSettings("ErrorLifeTime=\"00:00:00.3\"", () =>
            {
                // The table is created inside WithSettings, where ErrorLifeTime is 0.3 s.
                var table = new LastErrorTable();
                int id = table.AddError(new ATTSrvException("first"), false);
                Assert.True(table.GetError(id, out Exception ex) && ex.Message == "first");
                // Polls until GetError no longer finds the id, meaning the entry has expired.
                Assert.True(ModuleFixture.WaitFor(() => !table.GetError(id, out _)));
                int next = table.AddError(new ATTSrvException("next"), false);
                // The new error gets an id other than the one that expired.
                Assert.NotEqual(id, next);
                Assert.True(table.GetError(next, out _));
            });
        }

        [Fact]
        public void ThreadWatchLogsALongJobWithItsStackAndKeepsTheModuleAlive()
        {
            var debug = Connect<ITelephonyDebug>();
            var module = m_fixture.Module;
            // Reads ThreadWatch's m_timer through the fixture; its interval is saved and restored
            // in finally.
            var timer = (System.Timers.Timer)ModuleFixture.Get(ThreadWatch.Instance, "m_timer");
            double interval = timer.Interval;
            debug.EnableLogHook(new ATStringCollection { "Module" });
            try
            {
                // Timeout1 is 0.2 s and Timeout2 is 10 s.
                WithSettings("ThreadWatchTimeout1=\"00:00:00.2\" ThreadWatchTimeout2=\"00:00:10\"", () =>
                {
                    timer.Interval = 100;   // ThreadWatchTime is read at the module's Init only
                    bool alive = false;
                    string watch = null;
                    // The body blocks the job thread for up to 3000 ms plus 3000 ms, far longer
                    // than Timeout1.
                    ModuleFixture.OnJobThread(() =>
                    {
                        module.IsAlive(0);
                        // The module must report alive again while its job thread is still busy.
                        alive = ModuleFixture.WaitFor(() => module.IsAlive(0), 3000);
                        // Polls the hooked log for a ThreadWatch message about Job[Empty]; watch
                        // stays null if none arrives.
                        ModuleFixture.WaitFor(() => (watch = debug.GetLogData().Cast<IntDebugLogData>().Select(d => d.message)
                            .FirstOrDefault(m => m.StartsWith("ThreadWatch") && m.Contains("Job[Empty]"))) != null, 3000);
                    });
                    Assert.True(alive);
                    // The message carries the job thread's stack.
                    Assert.Contains("at CALBEREL.Atlas.Telephony.JobQueue.JobThreadProc()", watch);
                });
            }
            finally
            {
                timer.Interval = interval;
                debug.EnableLogHook(new ATStringCollection());
            }
        }
    }
}
