/*
 * RAS entry encryption settings numbered 0 through 3; the values are sequential, not bit flags.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EncryptionTypes : int {
        ET_None = 0,
        ET_Require = 1,
        ET_RequireMax = 2,
        ET_Optional = 3
    }
}
