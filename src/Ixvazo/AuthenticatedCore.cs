using System;
using System.Runtime.InteropServices;

namespace Ixvazo
{
	/// <summary>
	/// Platform CNG calls and names used by the CNG ciphers, plus the authenticated
	/// cipher mode information that GCM calls carry between chained calls.
	/// </summary>
	internal class AuthenticatedCore
	{
		public const string BCRYPT_CHAINING_MODE = "ChainingMode";
		public const string BCRYPT_CHAIN_MODE_CBC = "ChainingModeCBC";
		public const string BCRYPT_CHAIN_MODE_ECB = "ChainingModeECB";
		public const string BCRYPT_CHAIN_MODE_CFB = "ChainingModeCFB";
		public const string BCRYPT_CHAIN_MODE_GCM = "ChainingModeGCM";
		public const string BCRYPT_CHAIN_MODE_CCM = "ChainingModeCCM";
		public const string BCRYPT_MESSAGE_BLOCK_LENGTH = "MessageBlockLength";
		public const string BCRYPT_OBJECT_LENGTH = "ObjectLength";
		public const string BCRYPT_AUTH_TAG_LENGTH = "AuthTagLength";
		public const string BCRYPT_KEY_DATA_BLOB = "KeyDataBlob";

		/// <summary>
		/// Key derivation functions: hash of the secret, and the raw secret (little-endian).
		/// </summary>
		public const string KdfHash = "HASH";
		public const string KdfTruncate = "TRUNCATE";

		/// <summary>
		/// Chaining mode name of GCM, as kept in AuthenticatedCipherBase.ChainingMode.
		/// </summary>
		public const string GcmMode = BCRYPT_CHAIN_MODE_GCM;

		/// <summary>
		/// Read by the authenticated transforms: a BCRYPT_KEY_LENGTHS_STRUCT whose second word is
		/// the largest tag, which sizes the chaining buffer.
		/// </summary>
		public const string ObjectLengthProperty = BCRYPT_AUTH_TAG_LENGTH;

		/// <summary>
		/// BCRYPT_KEY_DATA_BLOB_MAGIC ("KDBM") as little-endian bytes.
		/// </summary>
		public static readonly byte[] BCRYPT_KEY_DATA_BLOB_MAGIC = { 0x4B, 0x44, 0x42, 0x4D };

		private const int StatusAuthTagMismatch = unchecked((int)0xC000A002);

		[DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
		public static extern int BCryptOpenAlgorithmProvider(out IntPtr phAlgorithm, string pszAlgId, string pszImplementation, int dwFlags);

		[DllImport("bcrypt.dll")]
		public static extern int BCryptCloseAlgorithmProvider(IntPtr hAlgorithm, int dwFlags);

		[DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
		public static extern int BCryptSetProperty(IntPtr hObject, string pszProperty, byte[] pbInput, int cbInput, int dwFlags);

		[DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
		private static extern int BCryptGetProperty(IntPtr hObject, string pszProperty, byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

		[DllImport("bcrypt.dll", CharSet = CharSet.Unicode)]
		public static extern uint BCryptImportKey(IntPtr hAlgorithm, IntPtr hImportKey, string pszBlobType, out IntPtr phKey, IntPtr pbKeyObject, int cbKeyObject, byte[] pbInput, int cbInput, uint dwFlags);

		[DllImport("bcrypt.dll")]
		public static extern int BCryptGenerateSymmetricKey(IntPtr hAlgorithm, out IntPtr phKey, byte[] pbKeyObject, int cbKeyObject, byte[] pbSecret, int cbSecret, int dwFlags);

		[DllImport("bcrypt.dll")]
		public static extern int BCryptEncrypt(IntPtr hKey, byte[] pbInput, int cbInput, IntPtr pPaddingInfo, byte[] pbIV, int cbIV, byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

		[DllImport("bcrypt.dll")]
		public static extern int BCryptDecrypt(IntPtr hKey, byte[] pbInput, int cbInput, IntPtr pPaddingInfo, byte[] pbIV, int cbIV, byte[] pbOutput, int cbOutput, out int pcbResult, int dwFlags);

		[DllImport("bcrypt.dll")]
		public static extern int BCryptDestroyKey(IntPtr hKey);

		/// <summary>
		/// Sets a property from a byte value; the status is not checked.
		/// </summary>
		public static int BCryptSetProperty(IntPtr hObject, string pszProperty, byte[] pbInput)
		{
			return BCryptSetProperty(hObject, pszProperty, pbInput, pbInput.Length, 0);
		}

		public static int BCryptSetProperty(IntPtr hObject, string pszProperty, byte[] pbInput, int dwFlags)
		{
			return BCryptSetProperty(hObject, pszProperty, pbInput, pbInput.Length, dwFlags);
		}

		/// <summary>
		/// Reads a property into a buffer of the size the provider reports.
		/// </summary>
		public static byte[] BCryptGetProperty(IntPtr hObject, string pszProperty)
		{
			int size;
			int status = BCryptGetProperty(hObject, pszProperty, null, 0, out size, 0);
			if (status != 0)
			{
				throw new CryptoException2("Cannot read property " + pszProperty + ". Error code: " + status);
			}
			byte[] value = new byte[size];
			status = BCryptGetProperty(hObject, pszProperty, value, value.Length, out size, 0);
			if (status != 0)
			{
				throw new CryptoException2("Cannot read property " + pszProperty + ". Error code: " + status);
			}
			return value;
		}

		public static byte[] GetProperty(IntPtr hObject, string pszProperty)
		{
			return BCryptGetProperty(hObject, pszProperty);
		}

		/// <summary>
		/// Encrypts data with the mode information in state; chainBuffer carries the chaining
		/// value between calls.
		/// </summary>
		public static byte[] Encrypt(IntPtr hKey, byte[] data, byte[] chainBuffer, ref CoreState state)
		{
			byte[] output = new byte[data.Length];
			int written;
			int status = BCryptEncrypt(hKey, data, data.Length, state.Info, chainBuffer, chainBuffer.Length, output, output.Length, out written, 0);
			if (status != 0)
			{
				throw new CryptoException2("Encrypt Error: " + status);
			}
			return Trim(output, written);
		}

		/// <summary>
		/// Decrypts data; the final call checks the tag in state and fails with error 2001 on a
		/// mismatch.
		/// </summary>
		public static byte[] Decrypt(IntPtr hKey, byte[] data, byte[] chainBuffer, ref CoreState state)
		{
			byte[] output = new byte[data.Length];
			int written;
			int status = BCryptDecrypt(hKey, data, data.Length, state.Info, chainBuffer, chainBuffer.Length, output, output.Length, out written, 0);
			if (status == StatusAuthTagMismatch)
			{
				throw new PgpException(2001, "Failed to decrypt: invalid cipher/tag.");
			}
			if (status != 0)
			{
				throw new CryptoException2("Decrypt Error: " + status);
			}
			return Trim(output, written);
		}

		private static byte[] Trim(byte[] data, int length)
		{
			if (length == data.Length)
			{
				return data;
			}
			byte[] result = new byte[length];
			Array.Copy(data, 0, result, 0, length);
			return result;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct AuthenticatedCipherModeInfo
		{
			public int cbSize;
			public int dwInfoVersion;
			public IntPtr pbNonce;
			public int cbNonce;
			public IntPtr pbAuthData;
			public int cbAuthData;
			public IntPtr pbTag;
			public int cbTag;
			public IntPtr pbMacContext;
			public int cbMacContext;
			public int cbAAD;
			public long cbData;
			public int dwFlags;
		}

		/// <summary>
		/// BCRYPT_AUTHENTICATED_CIPHER_MODE_INFO and its buffers in unmanaged memory: the nonce,
		/// the associated data, the tag (expected tag when decrypting, produced tag when
		/// encrypting) and a MAC context of macContextSize bytes. A default value owns nothing.
		/// </summary>
		internal struct CoreState : IDisposable
		{
			internal IntPtr Info;
			private IntPtr nonce;
			private IntPtr authData;
			private IntPtr macContext;

			public CoreState(byte[] nonceBytes, byte[] associatedData, byte[] tag, int macContextSize)
			{
				nonceBytes = nonceBytes ?? new byte[0];
				associatedData = associatedData ?? new byte[0];
				tag = tag ?? new byte[0];
				nonce = Copy(nonceBytes);
				authData = associatedData.Length == 0 ? IntPtr.Zero : Copy(associatedData);
				macContext = Marshal.AllocHGlobal(Math.Max(macContextSize, 1));
				for (int i = 0; i < macContextSize; i++)
				{
					Marshal.WriteByte(macContext, i, 0);
				}
				AuthenticatedCipherModeInfo info = new AuthenticatedCipherModeInfo();
				info.cbSize = Marshal.SizeOf<AuthenticatedCipherModeInfo>();
				info.dwInfoVersion = 1;
				info.pbNonce = nonce;
				info.cbNonce = nonceBytes.Length;
				info.pbAuthData = authData;
				info.cbAuthData = associatedData.Length;
				info.pbTag = Copy(tag);
				info.cbTag = tag.Length;
				info.pbMacContext = macContext;
				info.cbMacContext = macContextSize;
				Info = Marshal.AllocHGlobal(info.cbSize);
				Marshal.StructureToPtr(info, Info, false);
			}

			private static IntPtr Copy(byte[] data)
			{
				IntPtr pointer = Marshal.AllocHGlobal(Math.Max(data.Length, 1));
				Marshal.Copy(data, 0, pointer, data.Length);
				return pointer;
			}

			private static int Offset(string field)
			{
				return (int)Marshal.OffsetOf<AuthenticatedCipherModeInfo>(field);
			}

			public int Flags
			{
				get
				{
					return Info == IntPtr.Zero ? 0 : Marshal.ReadInt32(Info, Offset("dwFlags"));
				}
				set
				{
					if (Info != IntPtr.Zero)
					{
						Marshal.WriteInt32(Info, Offset("dwFlags"), value);
					}
				}
			}

			public int TagSize
			{
				get
				{
					return Info == IntPtr.Zero ? 0 : Marshal.ReadInt32(Info, Offset("cbTag"));
				}
			}

			public IntPtr TagPointer
			{
				get
				{
					return Info == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(Info, Offset("pbTag"));
				}
			}

			/// <summary>
			/// Replaces the tag buffer, which is how a decrypting transform receives the expected
			/// tag after construction.
			/// </summary>
			public void SetAdditionalData(byte[] value)
			{
				if (Info == IntPtr.Zero || value == null)
				{
					return;
				}
				IntPtr old = TagPointer;
				Marshal.WriteIntPtr(Info, Offset("pbTag"), Copy(value));
				Marshal.WriteInt32(Info, Offset("cbTag"), value.Length);
				if (old != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(old);
				}
			}

			public void Dispose()
			{
				if (Info != IntPtr.Zero)
				{
					IntPtr tag = TagPointer;
					if (tag != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(tag);
					}
					Marshal.FreeHGlobal(Info);
					Info = IntPtr.Zero;
				}
				if (nonce != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(nonce);
					nonce = IntPtr.Zero;
				}
				if (authData != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(authData);
					authData = IntPtr.Zero;
				}
				if (macContext != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(macContext);
					macContext = IntPtr.Zero;
				}
			}
		}
	}
}
