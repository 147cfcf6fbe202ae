/*
 * Checks the telephony module from two sides. One test runs the host example as a separate dotnet
 * process on a scratch copy of the data file, drives it through console commands and reads its
 * output. The other inspects the module already started by the shared ModuleFixture: its state,
 * the services GetObject hands out, and the PBX and virtual line proxies loaded from the data
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;
using CALBEREL.Atlas.Loader;
using CALBEREL.Atlas.Telephony.Config;
using Xunit;

namespace CALBEREL.Atlas.Telephony.Tests
{
    [Collection("Module")]
    public class LifecycleTests
    {
        private readonly ModuleFixture m_fixture;

        public LifecycleTests(ModuleFixture a_fixture)
        {
            m_fixture = a_fixture;
        }

        [Fact]
        public void HostExampleStartsShowsStateAndStops()
        {
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Path.GetTempPath()
            };
            string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());   // stop saves the configuration into it
            // The data file is copied to a random temporary name, so the save on stop never
            // changes the file next to the test binaries.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "atlas-data.json"), data, true);
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AtlasHost.dll"));
            info.ArgumentList.Add(data);
            using (var host = Process.Start(info))
            {
                var lines = new System.Text.StringBuilder();
                // Standard error is redirected, so it is read and discarded; otherwise a full
                // error pipe could block the host.
                host.ErrorDataReceived += (s, e) => { };
                host.BeginErrorReadLine();
                // Output lines arrive on a thread-pool thread, and the lock keeps the polling loop
                // from reading the builder while a line is appended.
                host.OutputDataReceived += (s, e) => { lock (lines) lines.AppendLine(e.Data); };
                host.BeginOutputReadLine();
                // the PBXes start after the module: the state is asked again until they have met their licence check
                for (int i = 0; i < 100; i++)
                {
                    // At most 100 rounds of 200 ms, about 20 seconds; leaving the loop without the
                    // text isn't a failure here, because the assertion on it below catches that.
                    lock (lines)
                        if (lines.ToString().Contains("No licence available."))
                            break;
                    host.StandardInput.WriteLine("state");
                    System.Threading.Thread.Sleep(200);
                }
                host.StandardInput.WriteLine("object JournalSyncService GetSyncCaps");
                host.StandardInput.WriteLine("stop");
                // The timed wait bounds the test at 60 seconds; the untimed wait that follows
                // returns only once the asynchronous output handlers have finished.
                Assert.True(host.WaitForExit(60000));
                host.WaitForExit();   // the output read to its end
                File.Delete(data);
                string output = lines.ToString();

                // Both PBXes of the data file show up in the state output.
                Assert.Contains("PBX MXP", output);
                Assert.Contains("PBX FreeSWITCH", output);
                Assert.Contains("No licence available.", output);
                // The last output line, trimmed of its trailing newline, is cut at its first
                // colon. For a line such as "Module StateStopped: done" the checked text is
                // "Module StateStopped".
                Assert.EndsWith("StateStopped", output.Trim().Split('\n')[^1].Split(':')[0]);
            }
        }

        [Fact]
        public void InitRegistersServicesAndGetObjectHandsThemOut()
        {
            var module = m_fixture.Module;
            Assert.Equal(ATModuleState.INITED, module.State);
            // IsAlive(0) may still be false just after the start, so it is polled for up to 10
            // seconds before the test fails.
            Assert.True(module.IsAlive(0) || ModuleFixture.WaitFor(() => module.IsAlive(0)));
            Assert.Same(TelephonyConfigManager.Instance, module.GetObject("TelephonyConfigManager"));
            Assert.NotNull(module.GetObject("JournalSyncService"));
            Assert.NotNull(module.GetObject("UserManagerEvents"));
            Assert.NotNull(module.GetObject("EdgeServerService"));
            Assert.Null(module.GetObject("Unknown"));
            // Eleven zeros plus the digit i fill the last twelve-character group, giving the GUIDs
            // ending 000000000001 through 000000000005, which must all be PBX proxies.
            for (int i = 1; i <= 5; i++)
                Assert.True(module.PhoneCmdProxys.Contains(new ATGuid("ba000000-0000-0000-0000-00000000000" + i)));
            Assert.True(module.VirtualLineProxys.Contains(new ATGuid("7e000000-0000-0000-0000-0000000000ff")));
        }
    }
}
