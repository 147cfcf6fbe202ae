/*
 * Defines bit flags that choose which call-information lookups and updates to run, and how call
 * tracking is keyed. The flags sit in byte or nibble groups, and each group has its own mask.
 */
using System;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// enum CallInfoFlags (telephony callinfo flags).
    /// </summary>
    [Flags]
    public enum CallInfoFlags
    {
        Empty = 0x00,

        SrvFindGroupCalls = 0x0001,
        SrvFindCnoLineLines = 0x0002,
        SrvFindCnoPartnerLines = 0x0004,
        SrvFindCnoRedirectingLines = 0x0008,
        SrvFindCnoRedirectionLines = 0x0010,
        SrvUpdateCallData = 0x0020,
        SrvFindFmcDevice = 0x0040,
        /// <summary>
        /// This mask covers the whole low byte, so it also takes the unused 0x0080 bit. Test a
        /// group with (flags &amp; SrvMaskCallData) != 0.
        /// </summary>
        SrvMaskCallData = 0x00FF,

        SrvFindPartnerCalls = 0x0100,
        SrvUpdatePartnerCalls = 0x0200,
        SrvMaskPartnerCalls = 0x0F00,

        SrvFindCallTracking = 0x1000,
        SrvUpdateCallTracking = 0x2000,
        SrvMaskCallTracking = 0xF000,

        SrvFindCallCenterInfo = 0x10000,
        SrvUpdateCallCenterInfo = 0x20000,
        SrvHandleAgentBreakOut = 0x40000,
        SrvMaskCallCenter = 0xF0000,

        SrvMask = 0xFFFFF
    }

    /// <summary>
    /// enum CallTrackingFlags (callinfo-tracking over multi pbx's etc...)
    /// </summary>
    [Flags]
    public enum CallTrackingFlags
    {
        Empty = 0x0000,

        TrackByCallID = 0x0001
    }
}
