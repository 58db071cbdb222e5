using System;

namespace MiraTia.API
{
    /// <summary>
    /// Options of Misc.ValidateFilespec.
    /// </summary>
    [Flags]
    public enum ValidateFileFlag
    {
        /// <summary>
        /// Only a bare file name is valid; a drive or folder part is refused.
        /// </summary>
        VFNF_NO_PATH = 1
    }
}
