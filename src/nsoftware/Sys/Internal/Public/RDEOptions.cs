/*
 * RAS dial-extension option bits, fourteen single bits from 1 to 8192 combined with OR. For
 * example, RDEOPT_PausedStates | RDEOPT_NoUser gives 2 | 512 = 514.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RDEOptions : int {
        RDEOPT_UsePrefixSuffix = 1,
        RDEOPT_PausedStates = 2,
        RDEOPT_IgnoreModemSpeaker = 4,
        RDEOPT_SetModemSpeaker = 8,
        RDEOPT_IgnoreSoftwareCompression = 16,
        RDEOPT_SetSoftwareCompression = 32,
        RDEOPT_DisabltorleLixedUI = 64,
        RDEOPT_DisableRtorlelixUI = 128,
        RDEOPT_DisableRtorlelix = 256,
        RDEOPT_NoUser = 512,
        RDEOPT_PauseOnScript = 1024,
        RDEOPT_Router = 2048,
        RDEOPT_CustomDial = 4096,
        RDEOPT_UseCustomScripting = 8192
    }
}
