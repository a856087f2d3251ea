using System;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    /// <summary>
    /// Callbacks handed to the native message functions of the system crypto library.
    /// </summary>
    internal sealed partial class SystemCrypto {
        /// <summary>
        /// Returns the signer's certificate context (a PCCERT_CONTEXT) for the signer described by
        /// pSignerId, looked up in hMsgCertStore; IntPtr.Zero when none is found.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        internal delegate IntPtr CryptGetSignerCertificateCallbackDelegate(IntPtr pvGetArg, int dwCertEncodingType, IntPtr pSignerId, IntPtr hMsgCertStore);
    }
}
