using System;
using System.Security.Cryptography;
using System.Text;

namespace Ixvazo
{
	/// <summary>
	/// Authenticated cipher on the platform CNG provider. The algorithm provider is opened on
	/// first use with the chaining mode named by ChainingMode; each transform creation imports
	/// its key. In counter (GCM) mode an unsealed transform feeds data in chained calls; a sealed
	/// one treats every final call as one whole message.
	/// </summary>
	internal abstract partial class AuthenticatedCipherBase
	{
		public const int ChainCallsFlag = 1;

		private IntPtr algorithmHandle;
		private IntPtr keyHandle;
		private bool isSealed;
		protected string chainingMode = AuthenticatedCore.BCRYPT_CHAIN_MODE_GCM;

		public string ChainingMode
		{
			get
			{
				return chainingMode;
			}
		}

		public bool IsCtr
		{
			get
			{
				return chainingMode == AuthenticatedCore.BCRYPT_CHAIN_MODE_GCM;
			}
		}

		public IntPtr AlgorithmHandle
		{
			get
			{
				if (algorithmHandle == IntPtr.Zero)
				{
					IntPtr handle;
					int status = AuthenticatedCore.BCryptOpenAlgorithmProvider(out handle, "AES", null, 0);
					if (status != 0)
					{
						throw new CryptoException2("Cannot open algorithm provider. Error code: " + status);
					}
					status = AuthenticatedCore.BCryptSetProperty(handle, AuthenticatedCore.BCRYPT_CHAINING_MODE, Encoding.Unicode.GetBytes(chainingMode + "\0"));
					if (status != 0)
					{
						AuthenticatedCore.BCryptCloseAlgorithmProvider(handle, 0);
						throw new CryptoException2("Cannot set chaining mode. Error code: " + status);
					}
					algorithmHandle = handle;
				}
				return algorithmHandle;
			}
		}

		public IntPtr KeyHandle
		{
			get
			{
				return keyHandle;
			}
		}

		public bool IsSealed()
		{
			return isSealed;
		}

		/// <summary>
		/// Sets whether transforms are sealed; taken over by each transform when it is created.
		/// </summary>
		public void SetSealed(bool value)
		{
			isSealed = value;
		}

		private void ImportKey(byte[] key)
		{
			if (key == null)
			{
				GenerateKey();
				key = KeyValue;
			}
			ReleaseKey();
			IntPtr handle;
			int status = AuthenticatedCore.BCryptGenerateSymmetricKey(AlgorithmHandle, out handle, null, 0, key, key.Length, 0);
			if (status != 0)
			{
				throw new CryptoException2("Cannot import key. Error code: " + status);
			}
			keyHandle = handle;
		}

		private void ReleaseKey()
		{
			if (keyHandle != IntPtr.Zero)
			{
				AuthenticatedCore.BCryptDestroyKey(keyHandle);
				keyHandle = IntPtr.Zero;
			}
		}

		public override ICryptoStream CreateGcmEncryptor(byte[] key, byte[] iv, byte[] associatedData)
		{
			ImportKey(key);
			IVValue = iv == null ? null : (byte[])iv.Clone();
			SetAssociatedData(associatedData ?? new byte[0]);
			return new EncryptingTransform(this);
		}

		public override ICryptoStream CreateGcmDecryptor(byte[] key, byte[] iv, byte[] associatedData, byte[] tag)
		{
			ImportKey(key);
			IVValue = iv == null ? null : (byte[])iv.Clone();
			SetAssociatedData(associatedData ?? new byte[0]);
			SetTag(tag ?? new byte[0]);
			return new DecryptingTransform(this);
		}

		protected override void Dispose(bool disposing)
		{
			ReleaseKey();
			if (algorithmHandle != IntPtr.Zero)
			{
				AuthenticatedCore.BCryptCloseAlgorithmProvider(algorithmHandle, 0);
				algorithmHandle = IntPtr.Zero;
			}
			base.Dispose(disposing);
		}
	}
}
