using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// ChaCha20-Poly1305 transform over ChaCha20Core. The one-time Poly1305 key is the keystream
	/// block at the initial counter and data runs from the next block. In the default layout the
	/// tag covers the associated data and ciphertext each padded to 16 bytes plus both lengths;
	/// with rawLayout it covers the associated data followed directly by the ciphertext.
	/// </summary>
	internal class ChaChaPolyStream : ICryptoStream
	{
		private static readonly BigInteger Prime = (BigInteger.One << 130) - 5;
		private static readonly BigInteger ClampMask = BigInteger.Parse("0ffffffc0ffffffc0ffffffc0fffffff", System.Globalization.NumberStyles.HexNumber);

		private ChaCha20Core cipher;
		private byte[] macKey;
		private byte[] associatedData;
		private MemoryStream cipherText = new MemoryStream();
		private bool encrypting;
		private bool rawLayout;
		private int tagLength;
		private byte[] expectedTag;
		private byte[] tag;
		private bool finished;

		internal ChaChaPolyStream(byte[] key, byte[] nonce, byte[] associatedData, byte[] expectedTag, int tagLength, long counter, bool rawLayout, bool encrypting)
		{
			if (key == null || key.Length != 32)
			{
				throw new CryptoException2("Invalid key size.");
			}
			if (nonce == null || (nonce.Length != 8 && nonce.Length != 12))
			{
				throw new CryptoException2("Invalid nonce size.");
			}
			this.associatedData = associatedData ?? new byte[0];
			this.expectedTag = expectedTag;
			this.tagLength = tagLength == 0 ? 128 : tagLength;
			this.rawLayout = rawLayout;
			this.encrypting = encrypting;
			ChaCha20Core keyStream = new ChaCha20Core();
			keyStream.Initialize(key, nonce, 0);
			if (counter != 0)
			{
				keyStream.SetCounter((ulong)counter);
			}
			byte[] block = new byte[64];
			keyStream.ProcessBytes(block);
			macKey = new byte[32];
			Array.Copy(block, 0, macKey, 0, 32);
			cipher = new ChaCha20Core();
			cipher.Initialize(key, nonce, 0);
			cipher.SetCounter((ulong)counter + 1);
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
				return 64;
			}
		}

		public int OutputBlockSize
		{
			get
			{
				return 64;
			}
		}

		private void Process(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			byte[] data = new byte[inputCount];
			Array.Copy(inputBuffer, inputOffset, data, 0, inputCount);
			if (!encrypting)
			{
				cipherText.Write(data, 0, data.Length);
			}
			cipher.ProcessBytes(data);
			if (encrypting)
			{
				cipherText.Write(data, 0, data.Length);
			}
			Array.Copy(data, 0, outputBuffer, outputOffset, inputCount);
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			if (finished)
			{
				throw new CryptoException2("Invalid call.");
			}
			Process(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			return inputCount;
		}

		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			if (finished)
			{
				throw new CryptoException2("Invalid call.");
			}
			byte[] output = new byte[inputCount];
			Process(inputBuffer, inputOffset, inputCount, output, 0);
			finished = true;
			byte[] full = ComputeMac(macKey, BuildMacInput(associatedData, cipherText.ToArray()));
			tag = new byte[tagLength / 8];
			Array.Copy(full, 0, tag, 0, tag.Length);
			if (!encrypting)
			{
				if (expectedTag == null || expectedTag.Length < tag.Length || !CryptographicOperations.FixedTimeEquals(new ReadOnlySpan<byte>(expectedTag, 0, tag.Length), tag))
				{
					Array.Clear(output, 0, output.Length);
					throw new PgpException(2001, "Failed to decrypt: invalid cipher/tag.");
				}
			}
			return output;
		}

		private byte[] BuildMacInput(byte[] aad, byte[] data)
		{
			MemoryStream stream = new MemoryStream();
			stream.Write(aad, 0, aad.Length);
			if (!rawLayout)
			{
				stream.Write(new byte[(16 - aad.Length % 16) % 16], 0, (16 - aad.Length % 16) % 16);
			}
			stream.Write(data, 0, data.Length);
			if (!rawLayout)
			{
				stream.Write(new byte[(16 - data.Length % 16) % 16], 0, (16 - data.Length % 16) % 16);
				stream.Write(BitConverter.GetBytes((ulong)aad.Length), 0, 8);
				stream.Write(BitConverter.GetBytes((ulong)data.Length), 0, 8);
			}
			return stream.ToArray();
		}

		/// <summary>
		/// Poly1305 over message with a 32-byte one-time key (clamped r, then s).
		/// </summary>
		private static byte[] ComputeMac(byte[] key, byte[] message)
		{
			BigInteger r = new BigInteger(new ReadOnlySpan<byte>(key, 0, 16), true, false) & ClampMask;
			BigInteger s = new BigInteger(new ReadOnlySpan<byte>(key, 16, 16), true, false);
			BigInteger accumulator = BigInteger.Zero;
			for (int offset = 0; offset < message.Length; offset += 16)
			{
				int length = Math.Min(16, message.Length - offset);
				byte[] chunk = new byte[length + 1];
				Array.Copy(message, offset, chunk, 0, length);
				chunk[length] = 1;
				accumulator = ((accumulator + new BigInteger(chunk, true, false)) * r) % Prime;
			}
			accumulator = (accumulator + s) & ((BigInteger.One << 128) - 1);
			byte[] bytes = accumulator.ToByteArray(true, false);
			byte[] result = new byte[16];
			Array.Copy(bytes, 0, result, 0, Math.Min(16, bytes.Length));
			return result;
		}

		public byte[] GetTag()
		{
			return tag;
		}

		/// <summary>
		/// On a decrypting transform this supplies the expected tag; an encrypting one ignores it.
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
			Array.Clear(macKey, 0, macKey.Length);
		}
	}
}
