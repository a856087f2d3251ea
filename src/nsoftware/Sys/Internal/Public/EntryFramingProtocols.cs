/*
 * Framing protocol codes for a RAS entry, given as the powers of two 1, 2 and 4.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryFramingProtocols : int {
        RASFP_Ppp = 1,
        RASFP_Slip = 2,
        RASFP_Ras = 4
    }
}
