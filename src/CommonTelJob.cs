/*
 * Declares two job identifier enums. Each member names an operation on the service, a PBX, a
 * client, a virtual line or a line.
 */
namespace CALBEREL.Atlas.Telephony
{
    public enum JobID
    {
        Empty = 0,

        /// <summary>
        /// Members after Empty take consecutive implicit values from 1. Inserting a member
        /// renumbers all later ones.
        /// </summary>
        Start,
        Stop,
        ErrorStop,
        SetState,
        StopFinished,
        TelephonySimpleShutdown,

        PBXAdd,
        PBXUpdate,
        PBXRemove,
        PBXStart,
        PBXStop,
        PBXIdle,

        ClientConnect,
        ClientDisconnect,
        ClientLineOpen,
        ClientLineUpdate,
        ClientLineClose,

        ClientVLCUpdate,
        ClientRemove,

        VirtualLineAdd,
        VirtualLineUpdate,
        VirtualLineRemove,
        VirtualLineInit,
        VirtualLineDeinit,

        LineOpen,
        LineUpdate,
        LineAdd,
        LineRemove,
        LineClose,
        LineTest,

        DialParamUpdate,

        SecurityGroupRemoveVLC,
        SecurityGroupChanged,

        DialCommand,

        UserAccountUpdate
    }

    public enum Job2ID
    {
        Empty = 0,

        PhoneCmdStart,
        PhoneCmdStop,
        PhoneCmdLineOpen,
        PhoneCmdLineClose,
        LineReopen,
        CreatePBXLines,
        /// <summary>
        /// This is 7, while JobID.DialParamUpdate is 31, so values of the two enums can't be
        /// swapped.
        /// </summary>
        DialParamUpdate,
        MXPTest,
        TAPILineUpdate
    }
}
