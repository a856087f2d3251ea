using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// AES-GCM transform over GcmCore. The IV goes into GcmCore's first phase, the associated data
	/// into the second, and data streams through the third; the tag is produced (encrypting) or
	/// checked (decrypting) by TransformFinalBlock. Lengths are in bits for the tag.
	/// </summary>
	internal class GcmStream : ICryptoStream
	{
		private HashState state;
		private bool encrypting;
		private int tagLength;
		private byte[] expectedTag;
		private byte[] tag;
		private bool finished;

		internal GcmStream(byte[] key, byte[] iv, byte[] associatedData, byte[] expectedTag, int tagLength, bool encrypting)
		{
			if (key == null)
			{
				throw new CryptoException2("Key is not set.");
			}
			if (iv == null || iv.Length == 0)
			{
				throw new CryptoException2("IV is not set.");
			}
			this.encrypting = encrypting;
			this.tagLength = tagLength == 0 ? 128 : tagLength;
			this.expectedTag = expectedTag;
			state = new HashState();
			state.Schedule = new uint[64];
			state.Rounds = AesAlgorithm.ExpandKey(key, 0, key.Length, state.Schedule, new uint[64]);
			GcmCore.Initialize(state);
			GcmCore.UpdateAad(state, iv);
			GcmCore.AbsorbCiphertext(state, associatedData);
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

		private void Process(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			byte[] input = new byte[inputCount];
			Array.Copy(inputBuffer, inputOffset, input, 0, inputCount);
			byte[] output = new byte[inputCount];
			if (encrypting)
			{
				GcmCore.ProcessBlocks(state, input, output, true);
			}
			else
			{
				GcmCore.ProcessBlocks(state, output, input, false);
			}
			Array.Copy(output, 0, outputBuffer, outputOffset, inputCount);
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

		/// <summary>
		/// A decrypting transform throws error 2001 when the tag does not match the expected one
		/// cut to the tag length.
		/// </summary>
		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			if (finished)
			{
				throw new CryptoException2("Invalid call.");
			}
			byte[] output = new byte[inputCount];
			Process(inputBuffer, inputOffset, inputCount, output, 0);
			finished = true;
			tag = new byte[tagLength / 8];
			GcmCore.FinalizeTag(state, tag);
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
			if (state != null && state.Schedule != null)
			{
				Array.Clear(state.Schedule, 0, state.Schedule.Length);
			}
		}
	}
}
