using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
	/// <summary>
	/// Certificate store and certificate context calls of crypt32.dll, under the short names the
	/// certificate helpers use. Boolean results are false on failure, with the reason in the last
	/// system error.
	/// </summary>
	internal static unsafe class CertApi
	{
		/// <summary>CertNameToStr: formats an encoded name; returns the characters written, 1 or 0 on failure.</summary>
		[DllImport("crypt32.dll", EntryPoint = "CertNameToStrW", CharSet = CharSet.Unicode)]
		internal static extern int S(int dwCertEncodingType, ref CRYPT_BLOB pName, uint dwStrType, char* psz, int csz);

		/// <summary>CertAddCertificateContextToStore.</summary>
		[DllImport("crypt32.dll", EntryPoint = "CertAddCertificateContextToStore", SetLastError = true)]
		internal static extern bool bS(IntPtr hCertStore, CERT_CONTEXT* pCertContext, int dwAddDisposition, CERT_CONTEXT** ppStoreContext);

		/// <summary>CertAddEncodedCertificateToStore.</summary>
		[DllImport("crypt32.dll", EntryPoint = "CertAddEncodedCertificateToStore", SetLastError = true)]
		internal static extern bool E(IntPtr hCertStore, int dwCertEncodingType, byte* pbCertEncoded, int cbCertEncoded, int dwAddDisposition, ref CERT_CONTEXT* ppCertContext);

		/// <summary>CertFindCertificateInStore: the previous match is freed and the next one returned, or null.</summary>
		[DllImport("crypt32.dll", EntryPoint = "CertFindCertificateInStore", SetLastError = true)]
		internal static extern CERT_CONTEXT* C(IntPtr hCertStore, int dwCertEncodingType, int dwFindFlags, int dwFindType, IntPtr pvFindPara, CERT_CONTEXT* pPrevCertContext);

		/// <summary>CertGetCertificateContextProperty into a raw buffer.</summary>
		[DllImport("crypt32.dll", EntryPoint = "CertGetCertificateContextProperty", SetLastError = true)]
		internal static extern bool bX(CERT_CONTEXT* pCertContext, int dwPropId, IntPtr pvData, ref int pcbData);

		/// <summary>CertGetCertificateContextProperty into a key provider record.</summary>
		[DllImport("crypt32.dll", EntryPoint = "CertGetCertificateContextProperty", SetLastError = true)]
		internal static extern bool by(CERT_CONTEXT* pCertContext, int dwPropId, ProviderInfo* pvData, ref int pcbData);

		/// <summary>CertSetCertificateContextProperty.</summary>
		[DllImport("crypt32.dll", EntryPoint = "CertSetCertificateContextProperty", SetLastError = true)]
		internal static extern bool bM(CERT_CONTEXT* pCertContext, int dwPropId, int dwFlags, void* pvData);

		/// <summary>CertDeleteCertificateFromStore: also frees the context, even on failure.</summary>
		[DllImport("crypt32.dll", EntryPoint = "CertDeleteCertificateFromStore", SetLastError = true)]
		internal static extern bool B(CERT_CONTEXT* pCertContext);

		/// <summary>PFXImportCertStore: returns the store handle, or IntPtr.Zero on failure.</summary>
		[DllImport("crypt32.dll", EntryPoint = "PFXImportCertStore", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern IntPtr w(CRYPT_BLOB* pPFX, string szPassword, uint dwFlags);

		/// <summary>PFXExportCertStoreEx: with a null pbData only the needed size is reported.</summary>
		[DllImport("crypt32.dll", EntryPoint = "PFXExportCertStoreEx", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern bool Z(IntPtr hStore, CRYPT_BLOB* pPFX, string szPassword, void* pvReserved, uint dwFlags);

		/// <summary>CryptExportPublicKeyInfo.</summary>
		[DllImport("crypt32.dll", EntryPoint = "CryptExportPublicKeyInfo", SetLastError = true)]
		internal static extern bool wv(IntPtr hCryptProv, int dwKeySpec, int dwCertEncodingType, CERT_PUBLIC_KEY_INFO* pInfo, ref int pcbInfo);

		/// <summary>CryptSignAndEncodeCertificate; lpszStructType is a predefined type number.</summary>
		[DllImport("crypt32.dll", EntryPoint = "CryptSignAndEncodeCertificate", SetLastError = true)]
		internal static extern bool y(IntPtr hCryptProv, int dwKeySpec, int dwCertEncodingType, nint lpszStructType, void* pvStructInfo, CRYPT_ALGORITHM_IDENTIFIER* pSignatureAlgorithm, IntPtr pvHashAuxInfo, byte* pbEncoded, ref int pcbEncoded);

		/// <summary>CertVerifyCertificateChainPolicy; pszPolicyOID is a predefined policy number.</summary>
		[DllImport("crypt32.dll", EntryPoint = "CertVerifyCertificateChainPolicy", SetLastError = true)]
		internal static extern bool T(void* pszPolicyOID, void* pChainContext, ChainPolicyRequest* pPolicyPara, CERT_CHAIN_POLICY_STATUS* pPolicyStatus);
	}
}
