using System;

namespace SysaVia.PlasticVSPackage.SccPackage
{
    /// <summary>
    /// The revision types found in a selection, combined. Private is its own flag because a
    /// selection with any private item is reported as Private alone.
    /// </summary>
    [Flags]
    public enum TextBinaryStatus
    {
        None = 0,
        Text = 1,
        Binary = 2,
        Directory = 4,
        Private = 8
    }
}
