/*
 * Exposes module-level telephony services through one singleton, which Init must give the module
 * root before any lookup runs. Conference access checks resolve line, SIP line proxy and
 * conference call from their guids and then compare the user's access flags. Virtual and PBX line
 * searches pass straight to the root's line address lookup. NAT type tests run either locally in a
 * separate tester process or on a satellite, returning Fail on any error, and wait-time tracing
 * feeds a performance counter.
 */
using System;
using System.Collections.Generic;
using System.Text;

using CALBEREL.Atlas.StunTurn;
using CALBEREL.Atlas.Telephony.PBX;
using CALBEREL.Atlas.Telephony.PBX.CB;

namespace CALBEREL.Atlas.Telephony
{
    public class ModuleService : IATTModuleService
    {
        public static readonly ModuleService Instance = new ModuleService();
        private TelephonyModuleInfo m_root;

        private ModuleService()
        {

        }

        public void Init(TelephonyModuleInfo a_root)
        {
            m_root = a_root;
        }


        public bool ACConference(Guid a_userId, bool a_isXPhoneUserGuid, ATGuid a_guidLine, ATGuid a_guidCall, enumTransferModes a_action)
        {
            // A missing line, SIP line proxy or conference call yields false; a call that is not a
            // ConferenceBaseCall counts as missing.
            var line = m_root.FindLine(a_guidLine);
            if (line == null)
                return false;

            var lineProxy = line.PBX.PbxFsSipLine(line.Guid);
            if (lineProxy == null)
                return false;

            var call = lineProxy.FindCall(a_guidCall.Guid) as ConferenceBaseCall;
            if (call == null)
                return false;

            enumTransferModes userAccess;
            var result = call.GetUserAccess(a_userId, a_isXPhoneUserGuid, out userAccess);
            // With no action requested only the access check matters; otherwise the user's flags
            // must share at least one bit with a_action, e.g. access A|B with action B gives true,
            // with action C false.
            if (a_action == enumTransferModes.None)
                return result;
            return result && (userAccess & a_action) != 0;
        }
        public enumTransferModes ACMaskConferenceCaps(Guid a_userId, bool a_isXPhoneUserGuid, ATGuid a_guidLine, ATGuid a_guidCall, enumTransferModes a_caps)
        {
            var line = m_root.FindLine(a_guidLine);
            if (line == null)
                return enumTransferModes.None;

            var lineProxy = line.PBX.PbxFsSipLine(line.Guid);
            if (lineProxy == null)
                return enumTransferModes.None;

            var call = lineProxy.FindCall(a_guidCall.Guid) as ConferenceBaseCall;
            if (call == null)
                return enumTransferModes.None;

            enumTransferModes userAccess;
            var result = call.GetUserAccess(a_userId, a_isXPhoneUserGuid, out userAccess);
            if (result)
            {
                // Returns only the capabilities the user holds, e.g. caps A|C with access A|B
                // gives A; a failed lookup or a denied check gives None.
                return a_caps & userAccess;
            }
            return enumTransferModes.None;
        }

        public List<Tuple<ATGuid, ATGuid, ATGuid>> FindVirtualLines(string a_hashLineAddress, enumVirtualLineType a_typeFilter = enumVirtualLineType.None, enumVirtualLineFlags a_flagsFilter = enumVirtualLineFlags.None)
        {
            // The filters default to None and are passed on unchanged, as in the other three
            // overloads.
            return m_root.LineAddressLookup.FindVirtualLinesEx(a_hashLineAddress, a_typeFilter, a_flagsFilter);
        }

        public List<Tuple<ATGuid, ATGuid, ATGuid>> FindVirtualLines(IEnumerable<string> a_hashLineAddress, enumVirtualLineType a_typeFilter = enumVirtualLineType.None, enumVirtualLineFlags a_flagsFilter = enumVirtualLineFlags.None)
        {
            return m_root.LineAddressLookup.FindVirtualLinesEx(a_hashLineAddress, a_typeFilter, a_flagsFilter);
        }

        public List<ATGuid> FindPBXLines(string a_hashLineAddress, enumVirtualLineType a_typeFilter = enumVirtualLineType.None, enumVirtualLineFlags a_flagsFilter = enumVirtualLineFlags.None)
        {
            return m_root.LineAddressLookup.FindPBXLinesEx(a_hashLineAddress, a_typeFilter, a_flagsFilter);
        }

        public List<ATGuid> FindPBXLines(IEnumerable<string> a_hashLineAddress, enumVirtualLineType a_typeFilter = enumVirtualLineType.None, enumVirtualLineFlags a_flagsFilter = enumVirtualLineFlags.None)
        {
            return m_root.LineAddressLookup.FindPBXLinesEx(a_hashLineAddress, a_typeFilter, a_flagsFilter);
        }

        public NatTypeTestResult ExecuteNatTypeTest(string a_stunUrl, int a_stunPort, ATGuid a_satelliteGuid)
        {
            NatTypeTestResult exitCode;
            // A non-empty satellite guid sends the test to that satellite; the empty guid runs it
            // on this machine.
            if (!a_satelliteGuid.IsEmptyGuid)
            {
                exitCode = ExecuteSatelliteNatTypeTest(a_stunUrl, a_stunPort, a_satelliteGuid);
            }
            else
            {
                exitCode = ExecuteNatTypeTest(a_stunUrl, a_stunPort);
            }
            return exitCode;
        }

        private NatTypeTestResult ExecuteNatTypeTest(string a_stunUrl, int a_stunPort)
        {

            try
            {
                using (var process = new System.Diagnostics.Process())
                {
                    // Port 0 selects 3478, the standard STUN port.
                    int port = a_stunPort == 0 ? 3478 : a_stunPort;
                    process.StartInfo.FileName = "NatTypeTester.exe";
                    // The STUN URL is quoted so spaces or quotes in it stay one argument.
                    process.StartInfo.Arguments = $"{QuoteArgument(a_stunUrl)} {port}";
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardError = true;
                    if (!process.Start())
                    {
                        Log.Module.ERROR("Nat Type Test failed: could not start process.");
                        return NatTypeTestResult.Fail;
                    }
                    // Blocks until the tester exits, with no timeout; its standard error is logged
                    // as an error when non-empty.
                    process.WaitForExit();
                    var log = process.StandardError.ReadToEnd();
                    if (!string.IsNullOrEmpty(log))
                    {
                        Log.Module.ERROR(log);
                    }
                    // The process exit code is taken directly as the NatTypeTestResult value.
                    var exitCode = (NatTypeTestResult)process.ExitCode;
                    Log.Module.INFO($"Nat Type Test Result: {exitCode}");
                    return exitCode;
                }
            }
            catch (Exception exception)
            {
                // Any exception, for example from starting a missing executable, is logged and
                // reported as Fail.
                Log.Module.ERROR(exception.Message);
                return NatTypeTestResult.Fail;
            }
        }

        private static string QuoteArgument(string a_value)
        {
            // Quotes a value for the Windows command-line parser: backslashes are literal unless
            // they come before a quote, so a run before a quote is doubled plus one to escape it,
            // and a trailing run is doubled so the closing quote stays a delimiter. E.g. a\"b
            // gives "a\\\"b", C:\dir\ gives "C:\dir\\", and null gives an empty pair of quotes.
            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in a_value ?? string.Empty)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    // Backslashes are held back until the next character shows whether they must
                    // be doubled.
                    continue;
                }
                if (ch == '"')
                {
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }
                builder.Append(ch);
                backslashes = 0;
            }
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        private NatTypeTestResult ExecuteSatelliteNatTypeTest(string a_stunUrl, int a_stunPort, ATGuid a_satelliteGuid)
        {
            try
            {
                // The satellite call runs on the thread pool while this thread waits synchronously
                // for it.
                var task = System.Threading.Tasks.Task.Run(async () =>
                {
                    var stunResult = await ConfigServices.SatelliteManager.ExecuteNatTypeTest(a_satelliteGuid, a_stunUrl, a_stunPort);

                    return stunResult;
                });

                // Waits at most 5000 ms; on timeout the task is not cancelled, its later result is
                // discarded and Fail is returned.
                if (!task.Wait(5000))
                {
                    Log.Module.ERROR("Operation timed out");
                    return NatTypeTestResult.Fail;
                }

                return task.Result;
            }
            catch (Exception exception)
            {
                // A faulted task surfaces from Wait as an AggregateException, so only that outer
                // exception's message is logged.
                Log.Module.ERROR(exception.Message);
                return NatTypeTestResult.Fail;
            }
        }

        public void TraceLineServiceWaitTime(ATGuid a_lineGuid, TimeSpan a_time, bool a_success, string a_method)
        {
            var performanceCounter = PerformanceCounterServices.Instance;
            // Only the method name and the elapsed time reach the counter, which records the wait
            // time under that method name.
            performanceCounter.IncLineServiceWaitTime(a_method, a_time);
        }
    }
}
