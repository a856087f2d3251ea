/*
 * Network protocol bits for a RAS entry; they combine by OR, so Ipx | Ip gives 2 | 4 = 6.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryProtocols : int {
        RASNP_NetBEUI = 1,
        RASNP_Ipx = 2,
        RASNP_Ip = 4
    }
}
