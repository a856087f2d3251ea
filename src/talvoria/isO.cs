/*
 * ICryptoTransform wrapper over an ise engine T that is set up once with key, IV, direction, mode,
 * padding and feedback size. TransformBlock calls T.I to encrypt or T.M to decrypt with the final
 * flag false. TransformFinalBlock calls them with the flag true and trims the output to the count
 * written. Configure, SetCounter and Dispose pass straight through to T.Y, T.U and T.R.
 */
using System;
using System.Security.Cryptography;

namespace talvoria
{
	internal sealed partial class isO : ICryptoTransform, IDisposable
	{
		public int InputBlockSize
		{ get{
			return 128;
		} }

		public int OutputBlockSize
		{ get{
			return 128;
		} }

		public bool CanTransformMultipleBlocks
		{ get{
			return true;
		} }

		public bool CanReuseTransform
		{ get{
			return true;
		} }

		public isO(byte[] key, byte[] iv, bool encrypt, CipherMode mode, PaddingMode padding, int feedbackSize)
		{
			T = new ise();
			K = encrypt;
			T.o(key, iv, encrypt, mode, padding, feedbackSize);
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			if (K)
			{
				return T.I(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, false);
			}
			return T.M(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, false);
		}

		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			int written = 0;
			byte[] output, result;
			// CFB without padding accepts a final piece shorter than a block. The piece is
			// zero-filled to whole blocks, transformed and cut back to inputCount; if T.v() is 16,
			// 20 bytes become 32 and 20 are returned.
			if (T.D() == CipherMode.CFB && T.f() == PaddingMode.None)
			{
				int blockSize = T.v();
				if (inputCount % blockSize != 0)
				{
					byte[] padded = new byte[(inputCount / blockSize + 1) * blockSize];
					Array.Copy(inputBuffer, inputOffset, padded, 0, inputCount);
					output = new byte[padded.Length];
					if (K)
					{
						written = T.I(padded, 0, padded.Length, output, 0, true);
					}
					else
					{
						written = T.M(padded, 0, padded.Length, output, 0, true);
					}
					result = new byte[inputCount];
					Array.Copy(output, 0, result, 0, inputCount);
					return result;
				}
			}
			if (K)
			{
				// Encryption gets 16 bytes of room beyond the input for output added in the final
				// step.
				output = new byte[inputCount + 16];
				written = T.I(inputBuffer, inputOffset, inputCount, output, 0, true);
			}
			else
			{
				// Decryption gets room for inputCount bytes, and the written count then trims the
				// result.
				output = new byte[inputCount];
				written = T.M(inputBuffer, inputOffset, inputCount, output, 0, true);
			}
			result = new byte[written];
			Array.Copy(output, 0, result, 0, written);
			return result;
		}

		public void Configure(int value)
		{
			T.Y(value);
		}

		public void SetCounter(long value)
		{
			T.U(value);
		}

		public void Dispose()
		{
			T.R();
			GC.SuppressFinalize(this);
		}
	}
}
