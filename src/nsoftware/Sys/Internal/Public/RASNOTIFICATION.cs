/*
 * RAS notification bits, where RASCN_All is 0xF, the OR of the four single bits 1, 2, 4 and 8.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RASNOTIFICATION : int {
        RASCN_Connection = 1,
        RASCN_Disconnection = 2,
        RASCN_BandwidthAdded = 4,
        RASCN_BandwidthRemoved = 8,
        RASCN_All = 0xF
    }
}
