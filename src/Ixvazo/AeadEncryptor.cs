using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Encrypting side of the library's cipher transforms. Subclasses supply ProcessEcbBlock, the
	/// forward cipher over block; the modes come from SymmetricTransformBase and padding is added
	/// by TransformFinalBlock.
	/// </summary>
	internal abstract class AeadEncryptor : SymmetricTransformBase
	{
		protected AeadEncryptor(byte[] rgbIV, int feedbackSize, int blockSize, CipherMode cp, PaddingMode pm, int nrFeedback)
			: base(rgbIV, feedbackSize, blockSize, cp, pm, nrFeedback)
		{
		}

		/// <summary>
		/// Runs the forward cipher once over block, in place.
		/// </summary>
		protected abstract void ProcessEcbBlock();

		protected sealed override void ProcessBlock()
		{
			ProcessEcbBlock();
		}

		/// <summary>
		/// Restarts an authenticated transform with a new nonce and associated data; plain
		/// transforms ignore it.
		/// </summary>
		public virtual void TransformBlockRaw(byte[] secret, byte[] tag, int tlen)
		{
		}

		public void RM(byte[] secret, byte[] tag, int tlen)
		{
			TransformBlockRaw(secret, tag, tlen);
		}

		/// <summary>
		/// Final step for encryption: stream ciphers and OFB/CTR, and CFB without padding, take
		/// any length; other modes are padded up to a whole block (PaddingMode.None needs whole
		/// blocks already).
		/// </summary>
		public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			if (inputCount < 0 || inputOffset < 0 || inputOffset + inputCount > inputBuffer.Length)
			{
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			if (isStreamMode)
			{
				var streamOutput = new byte[inputCount];
				ProcessSingleBlock(inputBuffer, inputOffset, inputCount, streamOutput, 0);
				return streamOutput;
			}
			if (cipherMode == CipherMode.CTS)
			{
				return DecryptCtsBlocks(inputBuffer, inputOffset, inputCount);
			}
			var unpadded = cipherMode == CipherMode.OFB || cipherMode == CounterMode || (cipherMode == CipherMode.CFB && paddingMode == PaddingMode.None);
			if (unpadded)
			{
				var unpaddedOutput = new byte[inputCount];
				TransformBlocks(inputBuffer, inputOffset, inputCount, unpaddedOutput, 0);
				return unpaddedOutput;
			}
			var rest = inputCount % blockSizeBytes;
			var padLength = 0;
			switch (paddingMode)
			{
				case PaddingMode.None:
					if (rest != 0)
					{
						throw new Exception("Length must be a multiple of InputBlockSize.");
					}
					break;
				case PaddingMode.Zeros:
					padLength = rest == 0 ? 0 : blockSizeBytes - rest;
					break;
				default:
					padLength = blockSizeBytes - rest;
					break;
			}
			var padded = new byte[inputCount + padLength];
			Array.Copy(inputBuffer, inputOffset, padded, 0, inputCount);
			if (padLength > 0)
			{
				switch (paddingMode)
				{
					case PaddingMode.PKCS7:
						for (var i = inputCount; i < padded.Length; i++)
						{
							padded[i] = (byte)padLength;
						}
						break;
					case PaddingMode.ANSIX923:
						padded[padded.Length - 1] = (byte)padLength;
						break;
					case PaddingMode.ISO10126:
						RandomNumberGenerator.Fill(new Span<byte>(padded, inputCount, padLength - 1));
						padded[padded.Length - 1] = (byte)padLength;
						break;
				}
			}
			var output = new byte[padded.Length];
			TransformBlocks(padded, 0, padded.Length, output, 0);
			return output;
		}
	}
}
