/*
 * Sequential-layout mirrors of CryptoAPI certificate and message structures. CERT_CONTEXT points
 * to a CERT_INFO, which embeds blobs, algorithm identifiers, the public key and the validity times
 * by value, while extensions are reached through a counted pointer. Field order and types fix the
 * byte layout native code reads, so reordering or retyping a field shifts every later offset.
 * Pointer members address native memory and stay valid only as long as that memory does.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
    /// <summary>
    /// pbCertEncoded and cbCertEncoded give the DER-encoded certificate bytes, and pCertInfo points
    /// at the decoded fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct CERT_CONTEXT {
        public int dwCertEncodingType;
        public byte* pbCertEncoded;
        public uint cbCertEncoded;
        public CERT_INFO* pCertInfo;
        public void* hCertStore;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct CERT_EXTENSION {
        public unsafe byte* pszObjId;
        public bool fCritical;
        public CRYPT_BLOB Value;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct CERT_INFO {
        public uint dwVersion;
        public CRYPT_BLOB SerialNumber;
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
        public CRYPT_BLOB Issuer;
        public MYFILETIME NotBefore;
        public MYFILETIME NotAfter;
        public CRYPT_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        public CRYPT_BIT_BLOB IssuerUniqueId;
        public CRYPT_BIT_BLOB SubjectUniqueId;
        public uint cExtension;
        /// <summary>
        /// Array of cExtension entries, so with 3 extensions only rgExtension[0] through
        /// rgExtension[2] may be read.
        /// </summary>
        public unsafe CERT_EXTENSION* rgExtension;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct CERT_PUBLIC_KEY_INFO {
        public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
        public CRYPT_BIT_BLOB PublicKey;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct CERT_REQUEST_INFO {
        public int dwVersion;
        public CRYPT_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        public int cAttribute;
        public unsafe void* rgAttribute;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct CERT_TRUST_STATUS {
        /// <summary>
        /// Two bitmasks, where a dwErrorStatus of zero means no trust errors were flagged.
        /// </summary>
        public int dwErrorStatus;
        public int dwInfoStatus;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct CRYPT_ALGORITHM_IDENTIFIER {
        /// <summary>
        /// Points at a null-terminated ASCII object identifier string.
        /// </summary>
        public unsafe byte* pszObjId;
        public CRYPT_BLOB Parameters;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct CRYPT_BIT_BLOB {
        public int cbData;
        public byte* pbData;
        /// <summary>
        /// Bits to ignore at the end of the last byte: cbData 3 with cUnusedBits 4 leaves 3*8-4 =
        /// 20 meaningful bits.
        /// </summary>
        public int cUnusedBits;
    }

	[EditorBrowsable(EditorBrowsableState.Never)]
	[StructLayout(LayoutKind.Sequential)]
	internal struct CRYPT_BLOB {
		public int cbData;
        /// <summary>
        /// Held as IntPtr rather than byte*, so reading the cbData bytes takes Marshal.Copy or an
        /// explicit pointer cast.
        /// </summary>
        public IntPtr pbData;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct CRYPT_SIGN_MESSAGE_PARA {
        /// <summary>
        /// Must be set to this struct's size before the native call.
        /// </summary>
        public int cbSize;
        public int dwMsgEncodingType;
        public unsafe CERT_CONTEXT* pSigningCert;
        public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
        public unsafe void* pvHashAuxInfo;
        /// <summary>
        /// cMsgCert counts the CERT_CONTEXT pointers at rgpMsgCert, and the CRL and attribute
        /// arrays below follow the same count-then-pointer pairing.
        /// </summary>
        public int cMsgCert;
        public unsafe CERT_CONTEXT** rgpMsgCert;
        public int cMsgCrl;
        public unsafe void** rgpMsgCrl;
        public int cAuthAttr;
        public unsafe void* rgAuthAttr;
        public int cUnauthAttr;
        public unsafe void* rgUnauthAttr;
        public int dwFlags;
        public int dwInnerContentType;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct CRYPT_VERIFY_MESSAGE_PARA {
        public int cbSize;
        public int dwMsgAndCertEncodingType;
        public IntPtr hCryptProv;
        /// <summary>
        /// The delegate must stay referenced from managed code while native code may call it, and
        /// pvGetArg is handed back to that callback.
        /// </summary>
        public SystemCrypto.CryptGetSignerCertificateCallbackDelegate pfnGetSignerCertificate;
        public IntPtr pvGetArg;
    }
}
