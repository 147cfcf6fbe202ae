using System;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// enum PerformanceCounterFlags (setting PerformanceCounterMode; 0 = off).
    /// </summary>
    [Flags]
    public enum PerformanceCounterFlags
    {
        /// <summary>
        /// Default of PerformanceCounterMode in ResetConfig.
        /// </summary>
        Basic = 0x0001
    }

    /// <summary>
    /// enum ThreadWatchFlags (setting ThreadWatchMode; 0 = off).
    /// </summary>
    [Flags]
    public enum ThreadWatchFlags
    {
        /// <summary>
        /// Default of ThreadWatchMode in ResetConfig.
        /// </summary>
        Active = 0x0001
    }

    /// <summary>
    /// enum NameSearchModeFlags (setting NameSearchMode, bits of enumTeleNameSearchMode).
    /// </summary>
    [Flags]
    public enum NameSearchModeFlags
    {
        /// <summary>
        /// Default NameSearchMode, with both the lines and vdir bits set.
        /// </summary>
        PersonalAndInstitutionAllUsers = enumTeleNameSearchMode.lines | enumTeleNameSearchMode.vdir
    }

    /// <summary>
    /// enum TAPILinesEnumFlags (setting TAPILinesEnumMode; Init replaces the default instead of adding to it).
    /// </summary>
    [Flags]
    public enum TAPILinesEnumFlags
    {
        /// <summary>
        /// LoadConfig strips this bit after using it, so TAPILinesEnumMode never exposes it.
        /// </summary>
        Init = 0x0001
    }

    /// <summary>
    /// enum CallInfoFlagsExt (setting CallInfoServiceMask).
    /// </summary>
    [Flags]
    public enum CallInfoFlagsExt
    {
        /// <summary>
        /// Default CallInfoServiceMask; it equals CallInfoFlags.SrvMask.
        /// </summary>
        All = CallInfoFlags.SrvMask
    }

    /// <summary>
    /// enum DeviceAutoStartFlags (setting AutoLineOpen).
    /// </summary>
    [Flags]
    public enum DeviceAutoStartFlags
    {
        /// <summary>
        /// AutoLineOpen reads false only for 0; any set bit makes it true.
        /// </summary>
        None = 0x0000
    }
}

namespace CALBEREL.Atlas.Telephony.Debugging
{
    /// <summary>
    /// DebugMode values (setting DebugMode).
    /// </summary>
    public static class DebugMode
    {
        /// <summary>
        /// While the configured DebugMode is Off, the registry value is used instead.
        /// </summary>
        public const int Off = 0;
    }
}
