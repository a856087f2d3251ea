/*
 * RAS dial callback shape receiving a message ID, a connection state as int, and an error code.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal delegate void RasDialFunc(int unMsg, int rasconnstate, int dwError);
}
