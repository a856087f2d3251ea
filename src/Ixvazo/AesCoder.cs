using System;

namespace Ixvazo
{

	/// <summary>
	/// AES 256 coder for 7z, with a key derived from the password by SHA-256
	/// </summary>
	internal sealed class AesCoder : CoderBase
	{


		/// <summary>
		/// Encryption Mode
		/// </summary>
		private bool encryptMode;
		private byte[] key;
		/// <summary>
		/// Block size
		/// </summary>
		private int blockSize = 0x10;
		/// <summary>
		/// Cycles power
		/// </summary>
		private int cyclesPower = 19;
		private byte[] iv = new byte[0x10];
		private int saltSize;
		/// <summary>
		/// Only the first ivSize bytes of the 16-byte iv are random and written to the properties;
		/// the rest are zero.
		/// </summary>
		private int ivSize = 8;
		private byte[] salt = SecurityProvider.EmptyBytes;

		/// <summary>
		/// Encrypt or decrypt instance of the AES 256 coder
		/// </summary>
		/// <param name="encrypt"> Encrypt/Decryption Flag - <code>true</code> equates to encryption from input- to output-stream.
		///                        Otherwise, decryption (<code>false</code>) is performed. </param>
		public AesCoder(bool encrypt) : base(116459265L)
		{
			encryptMode = encrypt;
			try
			{
				this.InitializeIv();
			}
			catch (CryptoException2 e)
			{
				throw new PgpException((Exception)e);
			}
		}

		/// <summary>
		/// 	Encrypt or Decrypt Bytes using AES </summary>
		/// <exception cref="PgpException"> if the I/O error occurs. </exception>
		public override void Execute()
		{
			IReadableStream input = GetInStream(0);
			IWritableStream output = GetOutStream(0);
			try
			{
				System.Security.Cryptography.SymmetricAlgorithm aes = CryptoUtilities.CreateSymmetricAlgorithm("AES256");
				CryptoUtilities.SetCipherMode(aes, System.Security.Cryptography.CipherMode.CBC);
				CryptoUtilities.SetIV(aes, iv);
				CryptoUtilities.SetKey(aes, key);
				// Pad PKCS #5 has been spec'd, but Zeros is what is needed for LZMA SDK
				CryptoUtilities.SetPaddingMode(aes, System.Security.Cryptography.PaddingMode.Zeros);

				System.Security.Cryptography.ICryptoTransform transform = null;

				if (encryptMode)
				{
					transform = aes.CreateEncryptor();
				}
				else
				{
					transform = aes.CreateDecryptor();
				}

				byte[] inBuffer = new byte[this.blockSize];
				byte[] outBuffer = new byte[this.blockSize];

				// read in the buffer
				int read = input.Read(inBuffer, 0, this.blockSize);
				// Full blocks are streamed; a short read ends the loop and goes to the final
				// block.
				while (read == this.blockSize)
				{
					int written = 0;
					try
					{
						written = transform.TransformBlock(inBuffer, 0, read, outBuffer, 0);
					}
					catch (Exception ex)
					{
						throw new PgpException(ex);
					}
					output.Write(outBuffer, 0, written);
					read = input.Read(inBuffer, 0, this.blockSize);
				}

				// last block
				if (read > 0)
				{
					try
					{
						outBuffer = transform.TransformFinalBlock(inBuffer, 0, read);
					}
					catch (Exception ex)
					{
						throw new PgpException(ex);
					}
					output.Write(outBuffer, 0, outBuffer.Length);
				}

			}
			catch (CryptoException2 ex)
			{
				throw new PgpException((Exception)ex);
			}
		}

		/// <summary>
		/// returns boolean if the coder is encrypted </summary>
		/// <returns> boolean if coder is encrypted </returns>
		public override bool NeedsPassword()
		{
			return true;
		}

		/// <summary>
		/// Returns the byte array that represents the 7z properties of the AES256SHA256 Coder
		/// </summary>
		/// <returns> the 7z specific byte array properties of the coder</returns>
		public override byte[] GetProperties()
		{

			// clear the unused iv bytes
			for (int index = ivSize; index < iv.Length; index++)
			{
				iv[index] = 0;
			}

			// build header byte - cycles = 0x13
			cyclesPower = 0x13;
			MemoryOutputStream stream = new MemoryOutputStream();

			// Bit 7 flags a salt, bit 6 an iv, and the low 6 bits hold the cycles power. Example:
			// no salt and iv 8 gives 0x13 | 0x40 = 0x53.
			byte header = (byte)(cyclesPower | (saltSize == 0 ? 0 : 1) << 7 | (ivSize == 0 ? 0 : 1) << 6);
			stream.kG(header);

			if (saltSize == 0 && ivSize == 0)
			{
				return stream.ToArray();
			}

			// Sizes are stored less one in each nibble, so the flag bit plus the nibble gives the
			// size. Example: iv 8 stores 7.
			byte saltBits = (byte)(saltSize == 0 ? 0 : saltSize - 1);
			byte ivBits = (byte)(ivSize == 0 ? 0 : ivSize - 1);

			// build size byte
			byte sizes = (byte)(saltBits << 4 | ivBits);
			stream.kG(sizes);

			if (saltSize > 0)
			{
				stream.bJ(salt, 0, saltSize);
			}

			if (ivSize > 0)
			{
				stream.bJ(iv, 0, ivSize);
			}

			return stream.ToArray();
		}



		/// <param name="properties"> 1st byte holds the cycles power, the salt flag and the iv flag;
		///                   <para>
		///                   the 2nd byte holds the salt size and the iv size, followed by the salt and the iv
		///                   </para></param>
		public override void SetProperties(byte[] properties)
		{
			saltSize = 0;

			cyclesPower = 0;

			int offset;
			int saltIndex;
			for (saltIndex = 0; saltIndex < salt.Length; saltIndex++)
			{
				salt[saltIndex] = 0;
			}
			int ivIndex;
			for (ivIndex = 0; ivIndex < iv.Length; ivIndex++)
			{
				iv[ivIndex] = 0;
			}

			offset = 0;

			if (properties == null || properties.Length < 1)
			{
				throw new UnsupportedException("Unsupported AES properties");
			}

			byte header = properties[offset];
			// Only 6 bits hold the cycles power, and values above 24 are refused to limit the work
			// of key derivation.
			cyclesPower = (header & 0x3F);

			if (cyclesPower > 24)
			{
				throw new UnsupportedException("Unsupported AES cycles power");
			}

			// With neither flag set there are no salt or iv bytes and no size byte.
			if ((header & 0xC0) == 0)
			{
				return;
			}

			saltSize = ((header >> 7) & 1);
			ivSize = ((header >> 6) & 1);

			offset++;

			if (offset >= properties.Length)
			{
				throw new UnsupportedException("Unsupported AES properties");
			}

			byte sizes = properties[offset];
			// Each size is the flag bit plus a nibble: 1 + 15 = 16 at most.
			saltSize += (sizes >> 4);
			ivSize += (sizes & 0x0F);

			offset++;

			// Bounds check against both buffers and the input before copying; the salt buffer
			// starts empty, so any salt is refused.
			if (saltSize > salt.Length || ivSize > iv.Length || offset + saltSize + ivSize > properties.Length)
			{
				throw new UnsupportedException("Unsupported AES properties");
			}

			int saltPos = 0;
			while (saltPos < saltSize)
			{
				salt[saltPos] = properties[offset];
				saltPos++;
				offset++;
			}

			int ivPos = 0;
			while (ivPos < ivSize)
			{
				iv[ivPos] = properties[offset];
				ivPos++;
				offset++;
			}
		}

		/// <summary>
		/// Fills the iv with random bytes
		/// </summary>
		private void InitializeIv()
		{
			using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create())
			{
				byte[] bytes = new byte[ivSize];
				random.GetBytes(bytes);
				for (int index = 0; index < ivSize; index++)
				{
					iv[index] = bytes[index];
				}
			}
		}

		/// <param name="value"> the key </param>
		public void SetIv(byte[] value)
		{
			// Despite its name this sets the key, not the iv.
			key = value;
		}

		/// <returns> the key </returns>
		public byte[] ValidateOutputs()
		{
			return key;
		}

		/// <summary>
		/// Derives the key from the password </summary>
		public void OutStreamCount()
		{
			// SHA-256 message digest
			System.Security.Cryptography.HashAlgorithm sha = CryptoUtilities.CreateHashAlgorithm("sha256");

			byte[] passwordBytes = null;
			// The password is hashed as UTF-16LE bytes.
			passwordBytes = System.Text.Encoding.Unicode.GetBytes(base.Password);

			byte[] outputBuffer = null;
			// outputBuffer only receives copies of the input blocks; its size only has to cover
			// the largest block passed.
			if (passwordBytes.Length > 8)
			{
				outputBuffer = new byte[passwordBytes.Length];
			}
			else
			{
				// at least 8 bytes are needed for the counter block
				outputBuffer = new byte[8];
			}

			// The shift is an int shift, so cyclesPower must stay below 31; SetProperties caps it
			// at 24.
			long loops = 1 << cyclesPower;
			byte[] counter = new byte[8];
			long index;
			for (index = 0L; index < loops; index++)
			{
				sha.TransformBlock(passwordBytes, 0, passwordBytes.Length, outputBuffer, 0);
				sha.TransformBlock(counter, 0, 8, outputBuffer, 0);
				// 8-byte little-endian counter; the carry moves up only when a byte wraps to zero.
				for (int j = 0; j < 8; j++)
				{
					byte next = (byte)(counter[j] + 1);
					counter[j] = next;
					if ((next & 0xFF) != 0)
					{
						break;
					}
				}
			}

			// Finishes the single SHA-256 run over all rounds; the 32-byte digest is the AES-256
			// key.
			sha.TransformFinalBlock(SecurityProvider.EmptyBytes, 0, 0);

			key = CryptoUtilities.GetHashValue(sha);
		}
	}

}
