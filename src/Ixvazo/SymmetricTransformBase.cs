using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Shared state and mode plumbing for the library's block and stream cipher transforms.
	/// ProcessBlock runs the cipher once over block in place; the mode methods below are written
	/// for the encrypting direction and CipherModeTransform overrides them for decryption. Sizes
	/// passed to the constructor are in bytes, except nrFeedback, which is in bits.
	/// </summary>
	internal abstract class SymmetricTransformBase : ICryptoTransform, IDisposable
	{
		protected const CipherMode CounterMode = (CipherMode)6;

		protected byte[] block;
		protected byte[] feedback;
		protected byte[] initialVector;
		protected int blockSizeBytes;
		protected int feedbackSizeBytes;
		protected CipherMode cipherMode;
		protected PaddingMode paddingMode;
		protected bool isStreamMode;
		protected bool canReuse;
		protected bool multiBlock;
		protected byte[] lastBlocks;
		protected int lastBlocksLength;

		/// <summary>
		/// The IV is copied into the feedback register, zero-filled or cut to feedbackSize bytes;
		/// a null IV leaves the register all zero.
		/// </summary>
		protected SymmetricTransformBase(byte[] rgbIV, int feedbackSize, int blockSize, CipherMode cp, PaddingMode pm, int nrFeedback)
		{
			blockSizeBytes = blockSize;
			cipherMode = cp;
			paddingMode = pm;
			feedbackSizeBytes = nrFeedback / 8;
			if (feedbackSizeBytes <= 0 || feedbackSizeBytes > blockSizeBytes)
			{
				feedbackSizeBytes = blockSizeBytes;
			}
			block = new byte[blockSizeBytes];
			feedback = new byte[Math.Max(feedbackSize, blockSizeBytes)];
			initialVector = new byte[feedback.Length];
			if (rgbIV != null)
			{
				Array.Copy(rgbIV, 0, initialVector, 0, Math.Min(rgbIV.Length, initialVector.Length));
			}
			Array.Copy(initialVector, 0, feedback, 0, feedback.Length);
			lastBlocks = new byte[2 * blockSizeBytes];
			lastBlocksLength = 0;
		}

		public int InputBlockSize
		{
			get
			{
				return blockSizeBytes;
			}
		}

		public int OutputBlockSize
		{
			get
			{
				return blockSizeBytes;
			}
		}

		public bool CanTransformMultipleBlocks
		{
			get
			{
				return multiBlock;
			}
		}

		public bool CanReuseTransform
		{
			get
			{
				return canReuse;
			}
		}

		/// <summary>
		/// Runs the cipher once over block, in place.
		/// </summary>
		protected abstract void ProcessBlock();

		public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);

		/// <summary>
		/// Stream ciphers transform any count at once. Block modes transform whole blocks, except
		/// CTS, which holds back its last two blocks for the final call.
		/// </summary>
		public virtual int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			if (inputCount < 0 || inputOffset < 0 || inputOffset + inputCount > inputBuffer.Length)
			{
				throw new Exception("Offset and length combination goes beyond bounds of array.");
			}
			if (isStreamMode)
			{
				ProcessSingleBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
				return inputCount;
			}
			if (cipherMode == CipherMode.CTS)
			{
				return TransformKeepingTail(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
			}
			var count = inputCount - inputCount % blockSizeBytes;
			TransformBlocks(inputBuffer, inputOffset, count, outputBuffer, outputOffset);
			return count;
		}

		/// <summary>
		/// Runs the mode selected by cipherMode (and the feedback size for CFB and OFB) over
		/// inputCount bytes.
		/// </summary>
		protected void TransformBlocks(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			if (inputCount <= 0)
			{
				return;
			}
			switch (cipherMode)
			{
				case CipherMode.ECB:
					EncryptCbc(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
					break;
				case CipherMode.CBC:
				case CipherMode.CTS:
					DecryptCbc(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
					break;
				case CipherMode.OFB:
					if (feedbackSizeBytes == 1)
					{
						EncryptCfb8(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
					}
					else
					{
						EncryptOfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
					}
					break;
				case CipherMode.CFB:
					if (feedbackSizeBytes == 1)
					{
						DecryptCfb8(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
					}
					else
					{
						DecryptCfbStream(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
					}
					break;
				case CounterMode:
					EncryptCfbStream(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
					break;
				default:
					throw new CryptoException2("Cipher mode " + cipherMode + " is not supported.");
			}
		}

		/// <summary>
		/// Adds the held-back bytes in front of the input and transforms all but the last two
		/// blocks (a full block plus 1 to blockSizeBytes more), which stay in lastBlocks. Returns
		/// the number of bytes written.
		/// </summary>
		protected int TransformKeepingTail(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			var total = lastBlocksLength + inputCount;
			var all = new byte[total];
			Array.Copy(lastBlocks, 0, all, 0, lastBlocksLength);
			Array.Copy(inputBuffer, inputOffset, all, lastBlocksLength, inputCount);
			int tail;
			if (total <= blockSizeBytes)
			{
				tail = total;
			}
			else
			{
				var rest = total % blockSizeBytes;
				tail = blockSizeBytes + (rest == 0 ? blockSizeBytes : rest);
				if (tail > total)
				{
					tail = total;
				}
			}
			var head = total - tail;
			TransformBlocks(all, 0, head, outputBuffer, outputOffset);
			if (lastBlocks.Length < tail)
			{
				lastBlocks = new byte[tail];
			}
			Array.Copy(all, head, lastBlocks, 0, tail);
			lastBlocksLength = tail;
			return head;
		}

		/// <summary>
		/// ECB: every whole block goes through the cipher on its own.
		/// </summary>
		protected virtual void EncryptCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
		{
			while (inputCount > 0)
			{
				Array.Copy(inputBuffer, inputOffset, block, 0, blockSizeBytes);
				inputOffset += blockSizeBytes;
				ProcessBlock();
				Array.Copy(block, 0, outputBuffer, outOffset, blockSizeBytes);
				outOffset += blockSizeBytes;
				inputCount -= blockSizeBytes;
			}
		}

		/// <summary>
		/// CBC encrypt: each plain block is XORed with the previous cipher block (the IV first).
		/// </summary>
		protected virtual void DecryptCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
		{
			while (inputCount > 0)
			{
				for (var i = 0; i < blockSizeBytes; i++)
				{
					block[i] = (byte)(inputBuffer[inputOffset++] ^ feedback[i]);
				}
				ProcessBlock();
				Array.Copy(block, 0, feedback, 0, blockSizeBytes);
				Array.Copy(block, 0, outputBuffer, outOffset, blockSizeBytes);
				outOffset += blockSizeBytes;
				inputCount -= blockSizeBytes;
			}
		}

		/// <summary>
		/// OFB with a full-block register; the same in both directions.
		/// </summary>
		protected virtual void EncryptOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
		{
			Array.Copy(feedback, 0, block, 0, blockSizeBytes);
			while (inputCount > 0)
			{
				ProcessBlock();
				var chunkLength = Math.Min(inputCount, blockSizeBytes);
				for (var i = 0; i < chunkLength; i++)
				{
					outputBuffer[outOffset++] = (byte)(block[i] ^ inputBuffer[inputOffset++]);
					inputCount--;
				}
			}
			Array.Copy(block, 0, feedback, 0, blockSizeBytes);
		}

		/// <summary>
		/// OFB with a one-byte segment: the keystream byte is shifted into the register.
		/// </summary>
		protected virtual void EncryptCfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
		{
			Array.Copy(feedback, 0, block, 0, blockSizeBytes);
			var src = new byte[blockSizeBytes];
			while (inputCount > 0)
			{
				Array.Copy(block, 0, src, 0, blockSizeBytes);
				ProcessBlock();
				outputBuffer[outOffset++] = (byte)(block[0] ^ inputBuffer[inputOffset++]);
				inputCount--;
				block[blockSizeBytes - 1] = block[0];
				Array.Copy(src, 1, block, 0, blockSizeBytes - 1);
			}
			Array.Copy(block, 0, feedback, 0, blockSizeBytes);
		}

		/// <summary>
		/// CFB encrypt with a one-byte segment: the produced cipher byte is shifted into the
		/// register.
		/// </summary>
		protected virtual void DecryptCfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
		{
			Array.Copy(feedback, 0, block, 0, blockSizeBytes);
			var src = new byte[blockSizeBytes];
			while (inputCount > 0)
			{
				Array.Copy(block, 0, src, 0, blockSizeBytes);
				ProcessBlock();
				var value = (byte)(block[0] ^ inputBuffer[inputOffset++]);
				outputBuffer[outOffset++] = value;
				inputCount--;
				Array.Copy(src, 1, block, 0, blockSizeBytes - 1);
				block[blockSizeBytes - 1] = value;
			}
			Array.Copy(block, 0, feedback, 0, blockSizeBytes);
		}

		/// <summary>
		/// Full-block CFB encrypt: each cipher byte replaces the keystream byte in the register.
		/// </summary>
		protected virtual void DecryptCfbStream(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
		{
			Array.Copy(feedback, 0, block, 0, blockSizeBytes);
			while (inputCount > 0)
			{
				ProcessBlock();
				var chunkLength = Math.Min(inputCount, blockSizeBytes);
				for (var i = 0; i < chunkLength; i++)
				{
					block[i] = (byte)(block[i] ^ inputBuffer[inputOffset++]);
					outputBuffer[outOffset++] = block[i];
					inputCount--;
				}
			}
			Array.Copy(block, 0, feedback, 0, blockSizeBytes);
		}

		/// <summary>
		/// Counter mode: feedback is the counter, encrypted into block and incremented once per
		/// block; the same in both directions.
		/// </summary>
		protected virtual void EncryptCfbStream(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			while (inputCount > 0)
			{
				Array.Copy(feedback, 0, block, 0, blockSizeBytes);
				ProcessBlock();
				var chunkLength = Math.Min(inputCount, blockSizeBytes);
				for (var i = 0; i < chunkLength; i++)
				{
					outputBuffer[outputOffset++] = (byte)(block[i] ^ inputBuffer[inputOffset++]);
				}
				inputCount -= chunkLength;
				IncrementCounter(feedback);
			}
		}

		/// <summary>
		/// Stream ciphers: the whole chunk goes through the cipher as one block of its own length.
		/// </summary>
		protected virtual void ProcessSingleBlock(byte[] inputBuffer, int inputOffset, int length, byte[] outputBuffer, int outputOffset)
		{
			if (block == null || block.Length != length)
			{
				block = new byte[length];
			}
			Array.Copy(inputBuffer, inputOffset, block, 0, length);
			ProcessBlock();
			Array.Copy(block, 0, outputBuffer, outputOffset, length);
		}

		/// <summary>
		/// Final CTS step for encryption (cipher-text stealing with the last two blocks swapped).
		/// The input must be longer than one block.
		/// </summary>
		protected virtual byte[] DecryptCtsBlocks(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			var output = new byte[inputCount + lastBlocksLength];
			var written = TransformKeepingTail(inputBuffer, inputOffset, inputCount, output, 0);
			if (lastBlocksLength <= blockSizeBytes)
			{
				throw new Exception("CTS require the cipher text to be longer than one block.");
			}
			var partial = lastBlocksLength - blockSizeBytes;
			// The next-to-last block is encrypted as usual; its cipher text supplies the stolen
			// tail and its first bytes become the short final block.
			var full = new byte[blockSizeBytes];
			DecryptCbc(lastBlocks, 0, blockSizeBytes, full, 0);
			var padded = new byte[blockSizeBytes];
			Array.Copy(lastBlocks, blockSizeBytes, padded, 0, partial);
			var last = new byte[blockSizeBytes];
			DecryptCbc(padded, 0, blockSizeBytes, last, 0);
			var result = new byte[written + lastBlocksLength];
			Array.Copy(output, 0, result, 0, written);
			Array.Copy(last, 0, result, written, blockSizeBytes);
			Array.Copy(full, 0, result, written + blockSizeBytes, partial);
			lastBlocksLength = 0;
			return result;
		}

		/// <summary>
		/// Big-endian increment of the whole array, wrapping to zero.
		/// </summary>
		protected static void IncrementCounter(byte[] counter)
		{
			for (var i = counter.Length - 1; i >= 0; i--)
			{
				if (++counter[i] != 0)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Puts the feedback register back to the IV and drops any held-back bytes.
		/// </summary>
		protected void ResetFeedback()
		{
			Array.Copy(initialVector, 0, feedback, 0, feedback.Length);
			lastBlocksLength = 0;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (block != null)
			{
				Array.Clear(block, 0, block.Length);
			}
			if (feedback != null)
			{
				Array.Clear(feedback, 0, feedback.Length);
			}
			if (lastBlocks != null)
			{
				Array.Clear(lastBlocks, 0, lastBlocks.Length);
			}
		}
	}
}
