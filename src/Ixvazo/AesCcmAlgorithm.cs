using System;
using System.IO;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// AES-CCM on the platform's AesCcm. CCM needs the whole message before it can start, so the
	/// transforms collect their input and do the work in TransformFinalBlock. Nonces are 7 to 13
	/// bytes, tags 32 to 128 bits in steps of 16 (128 by default).
	/// </summary>
	internal sealed class AesCcmAlgorithm : AeadAlgorithm
	{
		public AesCcmAlgorithm()
		{
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
			LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 64) };
			TagSizes = new KeySizes[] { new KeySizes(32, 128, 16) };
			KeySizeValue = 256;
			BlockSizeValue = 128;
			FeedbackSizeValue = 128;
			SetTagLength(128);
		}

		protected override bool IsValidNonceSize(int size)
		{
			return size >= 56 && size <= 104 && size % 8 == 0;
		}

		public override void GenerateKey()
		{
			SetKeyBytes(CryptoUtilities.GenerateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIV(CryptoUtilities.GenerateRandomBytes(12));
		}

		public override ICryptoStream CreateGcmEncryptor(byte[] key, byte[] iv, byte[] associatedData)
		{
			return new CcmStream(key, iv, associatedData, null, GetTagLength(), true);
		}

		public override ICryptoStream CreateGcmDecryptor(byte[] key, byte[] iv, byte[] associatedData, byte[] tag)
		{
			return new CcmStream(key, iv, associatedData, tag, GetTagLength(), false);
		}

		private sealed class CcmStream : ICryptoStream
		{
			private byte[] key;
			private byte[] nonce;
			private byte[] associatedData;
			private byte[] expectedTag;
			private byte[] tag;
			private int tagLength;
			private bool encrypting;
			private MemoryStream input = new MemoryStream();

			public CcmStream(byte[] key, byte[] nonce, byte[] associatedData, byte[] expectedTag, int tagLength, bool encrypting)
			{
				if (key == null)
				{
					throw new CryptoException2("Key is not set.");
				}
				this.key = (byte[])key.Clone();
				this.nonce = nonce;
				this.associatedData = associatedData ?? new byte[0];
				this.expectedTag = expectedTag;
				this.tagLength = tagLength == 0 ? 128 : tagLength;
				this.encrypting = encrypting;
			}

			public bool CanReuseTransform
			{
				get
				{
					return false;
				}
			}

			public bool CanTransformMultipleBlocks
			{
				get
				{
					return true;
				}
			}

			public int InputBlockSize
			{
				get
				{
					return 16;
				}
			}

			public int OutputBlockSize
			{
				get
				{
					return 16;
				}
			}

			/// <summary>
			/// Input is only collected; all output comes from TransformFinalBlock.
			/// </summary>
			public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
			{
				input.Write(inputBuffer, inputOffset, inputCount);
				return 0;
			}

			public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
			{
				input.Write(inputBuffer, inputOffset, inputCount);
				byte[] data = input.ToArray();
				byte[] output = new byte[data.Length];
				try
				{
					using (AesCcm ccm = new AesCcm(key))
					{
						if (encrypting)
						{
							tag = new byte[tagLength / 8];
							ccm.Encrypt(nonce, data, output, tag, associatedData);
						}
						else
						{
							if (expectedTag == null || expectedTag.Length < tagLength / 8)
							{
								throw new PgpException(2001, "Failed to decrypt: invalid cipher/tag.");
							}
							tag = new byte[tagLength / 8];
							Array.Copy(expectedTag, tag, tag.Length);
							ccm.Decrypt(nonce, data, tag, output, associatedData);
						}
					}
				}
				catch (AuthenticationTagMismatchException)
				{
					throw new PgpException(2001, "Failed to decrypt: invalid cipher/tag.");
				}
				catch (ArgumentException ex)
				{
					throw new CryptoException2(ex.Message);
				}
				catch (CryptographicException ex)
				{
					throw new CryptoException2(ex.Message);
				}
				return output;
			}

			public byte[] GetTag()
			{
				return tag;
			}

			/// <summary>
			/// On a decrypting transform this supplies the expected tag; an encrypting one ignores
			/// it.
			/// </summary>
			public void SetAdditionalData(byte[] data)
			{
				if (!encrypting)
				{
					expectedTag = data;
				}
			}

			public void Dispose()
			{
				Array.Clear(key, 0, key.Length);
			}
		}
	}
}
