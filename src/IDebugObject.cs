/*
 * Declares what an object exposes for debugging: identifying IDs and text, child objects for the
 * direction chosen by a_srv2clt, a settable trace byte and a validity flag.
 */
namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// interface IDebugObject (debug helper interface).
    /// </summary>
    public interface IDebugObject
    {
        long DebugObjectID { get; }
        string DebugObjectSource { get; }
        string DebugObjectName { get; }
        string DebugObjectInfo { get; }
        ATGuid AdminObjectGuid { get; }
        IDebugObject[] GetDebugObjectChilds(bool a_srv2clt);

        byte DebugTrace { get; set; }

        bool DebugObjectValid { get; }
    }
}
