using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Flags enum: values combine by bitwise OR, so Full (15) equals Create | Modify | Delete |
    /// Read (1 + 2 + 4 + 8).
    /// </summary>
    [Flags()]
    public enum AccessTypes :
    int
    {
        None = 0,
        Create = 1,
        Modify = 2,
        Delete = 4,
        Read = 8,
        Full = 15,
        // Names the callers use: the right to use (show, run) a function is the read right.
        FullAccess = Full,
        Execute = Read,
        show = Read
    }
}
