/*
 * RAS entry kinds numbered 1 to 4. They are exclusive values, not flags, since Direct (3) equals
 * Phone | Vpn.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryTypes : int {
        RASET_Phone = 1,
        RASET_Vpn = 2,
        RASET_Direct = 3,
        RASET_Internet = 4
    }
}
