/*
 * RAS entry option flags, seventeen single bits from 1 (bit 0) to 65536 (bit 16), so any set of
 * them fits in one int without overlap.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryOptions : int {
        /// <summary>
        /// Options combine by OR: RASEO_SpecificIpAddr | RASEO_RemoteDefaultGateway is 2 | 16 = 18,
        /// and a flag is tested with (options &amp; flag) != 0.
        /// </summary>
        RASEO_UseCountryAndAreaCodes = 1,
        RASEO_SpecificIpAddr = 2,
        RASEO_SpecificNameServers = 4,
        RASEO_IpHeaderCompression = 8,
        RASEO_RemoteDefaultGateway = 16,
        RASEO_DisableLcpExtensions = 32,
        RASEO_TerminalBeforeDial = 64,
        RASEO_TerminalAfterDial = 128,
        RASEO_ModemLights = 256,
        RASEO_SwCompression = 512,
        RASEO_RequireEncryptedPw = 1024,
        RASEO_RequireMsEncryptedPw = 2048,
        RASEO_RequireDataEncryption = 4096,
        RASEO_NetworkLogon = 8192,
        RASEO_UseLogonCredentials = 16384,
        RASEO_PromoteAlternates = 32768,
        RASEO_SecureLocalFiles = 65536
    }
}
