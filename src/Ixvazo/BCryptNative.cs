using System;
using System.Runtime.InteropServices;

namespace Ixvazo
{
	/// <summary>
	/// Platform CNG calls for hashing, HMAC and Diffie-Hellman under the short names their callers
	/// use; the shared names (such as the key derivation functions) come from AuthenticatedCore.
	/// </summary>
	internal class BCryptNative : AuthenticatedCore
	{
		/// <summary>
		/// BCRYPT_HASH_REUSABLE_FLAG.
		/// </summary>
		public const int BCRYPT_HASH_REUSABLE_FLAG = 0x20;

		/// <summary>
		/// BCRYPT_ALG_HANDLE_HMAC_FLAG.
		/// </summary>
		public const int BCRYPT_ALG_HANDLE_HMAC_FLAG = 0x8;

		public const string BCRYPT_SHA1_ALGORITHM = "SHA1";
		public const string BCRYPT_SHA256_ALGORITHM = "SHA256";
		public const string BCRYPT_SHA384_ALGORITHM = "SHA384";
		public const string BCRYPT_SHA512_ALGORITHM = "SHA512";

		/// <summary>
		/// Diffie-Hellman algorithm id.
		/// </summary>
		public const string BCRYPT_DH_ALGORITHM = "DH";

		/// <summary>
		/// Hash digest length property.
		/// </summary>
		public const string BCRYPT_HASH_LENGTH = "HashDigestLength";

		public const string BCRYPT_DH_PUBLIC_BLOB = "DHPUBLICBLOB";
		public const string BCRYPT_DH_PRIVATE_BLOB = "DHPRIVATEBLOB";

		/// <summary>
		/// BCRYPT_DH_PUBLIC_MAGIC and BCRYPT_DH_PRIVATE_MAGIC as little-endian bytes.
		/// </summary>
		public static readonly byte[] BCRYPT_DH_PUBLIC_MAGIC = { 0x44, 0x48, 0x50, 0x42 };
		public static readonly byte[] BCRYPT_DH_PRIVATE_MAGIC = { 0x44, 0x48, 0x50, 0x56 };

		/// <summary>
		/// Key derivation parameter types: hash algorithm name, bytes before and after the secret.
		/// </summary>
		public const int KDF_HASH_ALGORITHM = 0;
		public const int KDF_SECRET_PREPEND = 1;
		public const int KDF_SECRET_APPEND = 2;

		[StructLayout(LayoutKind.Sequential)]
		internal struct CryptBuffer
		{
			public int b;
			public int x;
			public IntPtr cep;
		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct CryptBufferDesc
		{
			public int a;
			public int b;
			public IntPtr ceo;
		}

		[DllImport("bcrypt.dll", EntryPoint = "BCryptOpenAlgorithmProvider", CharSet = CharSet.Unicode)]
		public static extern int w(out IntPtr phAlgorithm, string pszAlgId, string pszImplementation, int dwFlags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptCloseAlgorithmProvider")]
		public static extern int w(IntPtr hAlgorithm, int dwFlags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDestroySecret")]
		public static extern int w(IntPtr hSecret);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptCreateHash")]
		public static extern int B(IntPtr hAlgorithm, out IntPtr phHash, IntPtr pbHashObject, int cbHashObject, byte[] pbSecret, int cbSecret, int dwFlags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptFinishHash")]
		public static extern int B(IntPtr hHash, byte[] pbOutput, int cbOutput, int dwFlags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDestroyHash")]
		public static extern int F(IntPtr hHash);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptHashData")]
		public static extern int F(IntPtr hHash, byte[] pbInput, int cbInput, int dwFlags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDeriveKey", CharSet = CharSet.Unicode)]
		public static extern int F(IntPtr hSharedSecret, string pwszKDF, ref CryptBufferDesc pParameterList, byte[] pbDerivedKey, uint cbDerivedKey, out uint pcbResult, uint dwFlags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptImportKeyPair", CharSet = CharSet.Unicode)]
		public static extern int X(IntPtr hAlgorithm, IntPtr hImportKey, string pszBlobType, ref IntPtr phKey, byte[] pbInput, int cbInput, uint dwFlags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptSecretAgreement")]
		public static extern int X(IntPtr hPrivKey, IntPtr hPubKey, ref IntPtr phAgreedSecret, uint dwFlags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDestroyKey")]
		public static extern int X(IntPtr hKey);

		/// <summary>
		/// Reads a property of a CNG object.
		/// </summary>
		public static byte[] X(IntPtr hObject, string pszProperty)
		{
			return BCryptGetProperty(hObject, pszProperty);
		}
	}
}
