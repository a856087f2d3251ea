/*
 * Hands NCrypt streaming protection a managed output callback plus a context pointer that is
 * passed back to it; the delegate must stay referenced while native code may call it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;
using Ixvazo;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct NCRYPT_PROTECT_STREAM_INFO {
        public WinSSL.PFNCryptStreamOutputCallbackDelegate pfnStreamOutput;
        public IntPtr pvCallbackCtxt;
    }
}
