using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace Ixvazo
{
	/// <summary>
	/// Native calls of the system crypto, key storage and security libraries. Key storage calls
	/// return the SECURITY_STATUS code, 0 on success.
	/// </summary>
	internal static unsafe partial class WinSSL
	{
		[DllImport("advapi32.dll", EntryPoint = "CryptAcquireContextW", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

		[DllImport("crypt32.dll", EntryPoint = "CertOpenStore", SetLastError = true)]
		private static extern IntPtr CertOpenStoreNative(IntPtr lpszStoreProvider, int dwEncodingType, IntPtr hCryptProv, int dwFlags, ref CRYPT_BLOB pvPara);

		/// <summary>
		/// Opens a store of the given predefined provider type over the data blob. Returns
		/// IntPtr.Zero on failure.
		/// </summary>
		internal static IntPtr CertOpenStore(int storeProvider, int encodingType, IntPtr cryptProv, int flags, CRYPT_BLOB pvPara)
		{
			return CertOpenStoreNative(new IntPtr(storeProvider), encodingType, cryptProv, flags, ref pvPara);
		}

		[DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
		private static extern uint NCryptOpenStorageProviderNative(ref IntPtr phProvider, string pszProviderName, int dwFlags);

		internal static uint NCryptOpenStorageProvider(ref IntPtr phProvider, string providerName)
		{
			return NCryptOpenStorageProviderNative(ref phProvider, providerName, 0);
		}

		[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
		internal static extern uint NCryptImportKey(IntPtr hProvider, IntPtr hImportKey, string pszBlobType, NCryptBufferDesc* pParameterList, ref IntPtr phKey, byte[] pbData, int cbData, int dwFlags);

		[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
		internal static extern uint NCryptSetProperty(IntPtr hObject, string pszProperty, byte[] pbInput, int cbInput, uint dwFlags);

		[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
		internal static extern uint NCryptGetProperty(IntPtr hObject, string pszProperty, byte[] pbOutput, int cbOutput, ref int pcbResult, int dwFlags);

		[DllImport("ncrypt.dll")]
		internal static extern uint NCryptFinalizeKey(IntPtr hKey, int dwFlags);

		[DllImport("ncrypt.dll")]
		internal static extern uint NCryptFreeObject(IntPtr hObject);

		[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
		internal static extern uint NCryptOpenKey(IntPtr hProvider, ref IntPtr phKey, string pszKeyName, int dwLegacyKeySpec, int dwFlags);

		[DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
		internal static extern uint NCryptExportKey(IntPtr hKey, IntPtr hExportKey, string pszBlobType, IntPtr pParameterList, byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

		[DllImport("ncrypt.dll")]
		internal static extern uint NCryptDeleteKey(IntPtr hKey, int dwFlags);

		internal delegate int PFNCryptStreamOutputCallbackDelegate(IntPtr pvCallbackCtxt, IntPtr pbData, UIntPtr cbData, bool fFinal);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptEnumKeys", CharSet = CharSet.Unicode)]
		private static extern uint NCryptEnumKeysNative(IntPtr hProvider, string pszScope, ref IntPtr ppKeyName, ref IntPtr ppEnumState, int dwFlags);

		/// <summary>
		/// Fetches the next key name (an NCryptKeyName in native memory) from the provider, over
		/// all scopes. enumState keeps the position between calls.
		/// </summary>
		internal static uint NCryptEnumKeys(IntPtr hProvider, ref IntPtr keyName, ref IntPtr enumState, int flags)
		{
			return NCryptEnumKeysNative(hProvider, null, ref keyName, ref enumState, flags);
		}
	}
}
