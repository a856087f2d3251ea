/*
 * Credential field bits; username, password and domain together give 1 | 2 | 4 = 7.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RASCREDMASK : int {
        RASCM_UserName = 1,
        RASCM_Password = 2,
        RASCM_Domain = 4
    }
}
