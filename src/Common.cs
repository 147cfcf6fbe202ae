using System;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// enum IdleTime (idle-timer).
    /// </summary>
    public enum IdleTime
    {
        Off = 0,
        /// <summary>
        /// None is an alias of Off. Both are 0, so converting 0 to text may yield either name.
        /// </summary>
        None = Off,
        Normal = 1,
        Short = 2,
        Urgent = 3
    }

    [Flags]
    public enum LineStateFlags
    {
        Empty = 0x0000,
        NONE = Empty,

        ReopenNormal = 0x0001,
        ReopenError = 0x0002,
        ReopenConfig = 0x0004,
        /// <summary>
        /// Masks the reopen reason bits. Read the reason as (flags &amp; ReopenMask) rather than
        /// testing each bit.
        /// </summary>
        ReopenMask = 0x000F,

        LastErrorOutOfService = 0x0010,
        LastErrorLineClose = 0x0020,
        LastErrorOther = 0x0040,
        /// <summary>
        /// Masks the last error bits, for example (flags &amp; LastErrorMask) ==
        /// LastErrorLineClose.
        /// </summary>
        LastErrorMask = 0x00F0,

        /// <summary>
        /// From here on each value is an independent state bit that can be set alongside the reopen
        /// and error bits.
        /// </summary>
        Open = 0x0400,
        PhoneEventsEnabled = 0x0800,
        OpenCalled = 0x1000,
        OpenSuccess = 0x2000,
        OpenInService = 0x4000,
        CallControlOutOfService = 0x8000,
        PhoneOutOfService = 0x10000,
        PhoneInService = 0x20000,
        LastOpenSuccess = 0x40000
    }

    /// <summary>
    /// enum LineCloseReason.
    /// </summary>
    public enum LineCloseReason
    {
        /// <summary>
        /// close by out-of-service
        /// </summary>
        OutOfService,

        /// <summary>
        /// close by normal close
        /// </summary>
        Close,

        /// <summary>
        /// close after the delay; the line stays registered with its PBX (only reasons above it unregister)
        /// </summary>
        CloseWait,

        /// <summary>
        /// close by remove
        /// </summary>
        Remove
    }

    /// <summary>
    /// enum ImpersonateState (sytem.thread user).
    /// </summary>
    internal enum ImpersonateState
    {
        NoRevert,
        Revert
    }

    /// <summary>
    /// enum StgmConstants (ole-storage constants).
    /// </summary>
    [Flags]
    internal enum StgmConstants
    {
        /// <summary>
        /// STGM_READ, STGM_FAILIFTHERE and STGM_DIRECT are 0, so HasFlag on them is always true.
        /// They only mean "no other bit of their group set".
        /// </summary>
        STGM_READ = 0x00000000,
        STGM_WRITE = 0x00000001,
        STGM_READWRITE = 0x00000002,
        STGM_SHARE_DENY_NONE = 0x00000040,
        /// <summary>
        /// 0x30 contains the bits of STGM_SHARE_DENY_WRITE and STGM_SHARE_EXCLUSIVE, so compare the
        /// share mode with == and not HasFlag.
        /// </summary>
        STGM_SHARE_DENY_READ = 0x00000030,
        STGM_SHARE_DENY_WRITE = 0x00000020,
        STGM_SHARE_EXCLUSIVE = 0x00000010,
        STGM_PRIORITY = 0x00040000,
        STGM_CREATE = 0x00001000,
        STGM_CONVERT = 0x00020000,
        STGM_FAILIFTHERE = 0x00000000,
        STGM_DIRECT = 0x00000000,
        STGM_TRANSACTED = 0x00010000,
        STGM_NOSCRATCH = 0x00100000,
        STGM_NOSNAPSHOT = 0x00200000,
        STGM_SIMPLE = 0x08000000,
        STGM_DIRECT_SWMR = 0x00400000,
        STGM_DELETEONRELEASE = 0x04000000
    }

    /// <summary>
    /// enum StreamConsts (ole-storage constants).
    /// </summary>
    [Flags]
    internal enum StreamConsts
    {
        /// <summary>
        /// Each value is one seek origin, so compare with ==. HasFlag(STREAM_SEEK_SET) is always
        /// true.
        /// </summary>
        STREAM_SEEK_SET = 0,
        STREAM_SEEK_CUR = 1,
        STREAM_SEEK_END = 2
    }

   
}
