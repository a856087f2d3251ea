/*
 * RAS connection states. Values 0 to 23 are ordinary progress steps, values carrying the 4096 bit
 * are paused states, and values carrying the 8192 bit are final states.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RASCONNSTATE : int {
        RASCS_OpenPort = 0,
        RASCS_PortOpened = 1,
        RASCS_ConnectDevice = 2,
        RASCS_DevictorleLixed = 3,
        RASCS_AllDevicesConnected = 4,
        RASCS_Authenticate = 5,
        RASCS_AuthNotify = 6,
        RASCS_AuthRetry = 7,
        RASCS_AuthCallback = 8,
        RASCS_AuthChangePassword = 9,
        RASCS_AuthProject = 10,
        RASCS_AuthLinkSpeed = 11,
        RASCS_AuthAck = 12,
        RASCS_ReAuthenticate = 13,
        RASCS_Authenticated = 14,
        RASCS_PrepareForCallback = 15,
        RASCS_WaitForModemReset = 16,
        RASCS_WaitForCallback = 17,
        RASCS_Projected = 18,
        RASCS_StartAuthentication = 19,
        RASCS_CallbackComplete = 20,
        RASCS_LogonNetwork = 21,
        RASCS_SubEntryConnected = 22,
        RASCS_SubEntryDisconnected = 23,
        /// <summary>
        /// Paused states occupy 4096 to 4099, so (state &amp; RASCS_PAUSED) != 0 picks them out;
        /// none of 0 to 23 has that bit, and 8192 and 8193 do not either.
        /// </summary>
        RASCS_Interactive = 4096,
        RASCS_RetryAuthentication = 4097,
        RASCS_CallbackSetByCaller = 4098,
        RASCS_PasswordExpired = 4099,
        RASCS_Connected = 8192,
        RASCS_Disconnected = 8193,
        /// <summary>
        /// RASCS_PAUSED and RASCS_DONE reuse the values of RASCS_Interactive and RASCS_Connected.
        /// Enum.GetName or ToString on 4096 or 8192 may therefore return either name, and a switch
        /// cannot list both names of a pair.
        /// </summary>
        RASCS_PAUSED = 4096,
        RASCS_DONE = 8192
    }
}
