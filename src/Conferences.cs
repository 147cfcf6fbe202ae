using System;

namespace CALBEREL.Atlas.Telephony
{
    /// <summary>
    /// enum ConferenceChange (telephone conference / virtual line).
    /// </summary>
    [Flags]
    public enum ConferenceChange
    {
        /// <summary>
        /// Invalid and None are both 0. The other values are single bits that can be combined.
        /// </summary>
        Invalid = 0x00,
        None = Invalid,
        Empty = 0x01,
        NoUpdate = 0x02,

        LineChange = 0x04,

        HasCalls = 0x08,
        NewCalls = 0x10,
        CallChange = 0x20
    }
}
