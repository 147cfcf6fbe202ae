using CALBEREL.Atlas.Telephony.PBX;

namespace CALBEREL.Atlas.Telephony
{
    #region Job_SecurityGroupChanged

    #endregion Job_SecurityGroupChanged

    #region Job_SecurityGroupRemoveVLC

    #endregion Job_SecurityGroupRemoveVLC
}
