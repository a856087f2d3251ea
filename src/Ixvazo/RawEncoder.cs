/*
 * Compresses with LZ77 by feeding literals and matches to a DeflateEncoder, which writes blocks
 * into a bit buffer that Encode copies out. Input is staged in a 65535-byte window. Positions are
 * chained by a hash of their next 3 bytes: HashHead holds the newest position per hash and
 * HashPrev links each position to the previous one. Matches are sought up to 32768 bytes back, and
 * one later position is also checked. When the window fills, it slides to keep the last 32768
 * processed bytes, and all stored positions are rebased.
 */
using System;

namespace Ixvazo
{

	/// <summary>
	/// High compression LZ77 matcher
	/// </summary>
	internal sealed class RawEncoder : EncoderBase
	{
		/// <param name="level">Compression level, clamped to the range 1 to 6</param>
		public void SetLevel(int level)
		{
			if (level < 1)
			{
				level = 1;
			}
			if (level > 6)
			{
				level = 6;
			}
			// Levels 1 to 6 map to chain limits 6, 20, 45, 80, 200 and ChunkSize, e.g. level 4
			// searches 80 candidates.
			this.MaxChainLength = this.chainLengths[level - 1];
		}
		
		private int Hash(int h1, int h2, int h3)
		{
			// Mixes three bytes into 14 bits, e.g. bytes 1, 2 and 3 give 64 ^ 16 ^ 3 = 83.
			return (h1 << 6 ^ h2 << 3 ^ h3) & 16383;
		}
		
		private void InsertHash(int h1, int h2, int h3, int positionInWindow)
		{
			// Pushes the position onto the front of its chain, and the old head becomes its
			// predecessor.
			int hash = (h1 << 6 ^ h2 << 3 ^ h3) & 16383;
			short previous = this.HashHead[hash];
			this.HashHead[hash] = (short)positionInWindow;
			this.HashPrev[positionInWindow] = previous;
		}
		
		private void ShiftHashes(int delta)
		{
			// After the window slides by delta, heads before the new start become empty and the
			// rest are rebased. 65535 marks an empty slot.
			for (int i = 0; i < RawEncoder.HashSize; i++)
			{
				int head = this.HashHead[i] & 65535;
				if (head != 65535)
				{
					if (head < delta)
					{
						this.HashHead[i] = EncoderBase.Unset;
					}
					else
					{
						this.HashHead[i] -= (short)delta;
					}
				}
			}
			// Links are moved down by delta for positions already processed, and those pointing
			// before the new start are emptied.
			int position = delta;
			while (position < this.phase)
			{
				int previous = this.HashPrev[position] & 65535;
				if (previous == 65535 || previous < delta)
				{
					this.HashPrev[position - delta] = EncoderBase.Unset;
				}
				else
				{
					this.HashPrev[position - delta] = (short)(previous - delta);
				}
				position++;
			}
		}
		
		public void w(int level)
		{
			SetLevel(level);
		}

		public RawEncoder()
		{
			this.chainLengths[0] = 6;
			this.chainLengths[1] = 20;
			this.chainLengths[2] = 45;
			this.chainLengths[3] = 80;
			this.chainLengths[4] = 200;
			this.chainLengths[5] = EncoderBase.ChunkSize;
			this.MatchWriter = new DeflateEncoder();
			this.bitBuffer = new BitBuffer2();
			this.state = 0;
			this.totalProcessed = 0L;
			this.scratchBuffer = new byte[65535];
			this.phase = 0;
			this.isReady = 0;
			this.HashHead = new short[RawEncoder.HashSize];
			for (int i = 0; i < RawEncoder.HashSize; i++)
			{
				this.HashHead[i] = EncoderBase.Unset;
			}
			this.HashPrev = new short[65535];
			for (int j = 0; j < 65535; j++)
			{
				this.HashPrev[j] = EncoderBase.Unset;
			}
			this.Reset();
		}
		
		public override void Reset()
		{
			base.Reset();
			this.MatchWriter.Reset();
			for (int i = 0; i < RawEncoder.HashSize; i++)
			{
				this.HashHead[i] = EncoderBase.Unset;
			}
			for (int j = 0; j < 65535; j++)
			{
				this.HashPrev[j] = EncoderBase.Unset;
			}
		}
		
		private void FindMatch(int hash, int inputPos)
		{
			// Walks the chain from the head and stops at an empty link, a candidate over 32768
			// back, the chain budget, or a match of MaxMatchLength. BestDistance stores the
			// candidate's window position, and callers subtract it from phase.
			int chainLeft = this.MaxChainLength;
			int candidate = this.HashHead[hash] & 65535;
			int current = this.phase + inputPos;
			while (candidate != 65535 && candidate >= current - 32768 && chainLeft-- > 0)
			{
				// Comparing the byte at BestLength first skips candidates that cannot beat the
				// current best.
				if (this.scratchBuffer[candidate + this.BestLength] == this.scratchBuffer[current + this.BestLength])
				{
					int i;
					for (i = 0; i < this.MaxMatchLength && this.scratchBuffer[candidate + i] == this.scratchBuffer[current + i]; i++)
					{
					}
					if (i > this.BestLength)
					{
						this.BestLength = i;
						this.BestDistance = candidate;
						if (i == this.MaxMatchLength)
						{
							return;
						}
					}
				}
				if (--chainLeft != 0)
				{
					candidate = this.HashPrev[candidate] & 65535;
					continue;
				}
				// When the budget runs out, the link after the last candidate is emptied.
				this.HashPrev[candidate] = EncoderBase.Unset;
				return;
			}
		}
		
		private bool CompressBlock(bool flush)
		{
			bool writerFull = false;
			// Normal passes stop while FirstLengthCode + 2 bytes of lookahead remain. Returns true
			// when the writer reports a full block.
			int limit = this.isReady - EncoderBase.FirstLengthCode - 2;
			this.MaxMatchLength = 258;
			while (this.phase < limit)
			{
				int hash = this.Hash(this.scratchBuffer[this.phase], this.scratchBuffer[this.phase + 1], this.scratchBuffer[this.phase + 2]);
				this.BestLength = 0;
				if (this.HashHead[hash] != EncoderBase.Unset)
				{
					this.FindMatch(hash, 0);
				}
				if (this.BestLength > 2)
				{
					int firstLength = this.BestLength;
					// One-step lazy match. BestLength is not reset, so the next position replaces
					// it only with a longer match.
					hash = this.Hash(this.scratchBuffer[this.phase + 1], this.scratchBuffer[this.phase + 2], this.scratchBuffer[this.phase + 3]);
					if (this.HashHead[hash] != EncoderBase.Unset)
					{
						this.FindMatch(hash, 1);
						// If the next position matches longer, the current byte goes out as a
						// literal and the later match is used.
						if (firstLength < this.BestLength)
						{
							this.InsertHash(this.scratchBuffer[this.phase], this.scratchBuffer[this.phase + 1], this.scratchBuffer[this.phase + 2], this.phase);
							writerFull = this.MatchWriter.AddLiteral(this.scratchBuffer[this.phase++] & 255);
							if (writerFull)
							{
								return true;
							}
						}
					}
					this.InsertHash(this.scratchBuffer[this.phase], this.scratchBuffer[this.phase + 1], this.scratchBuffer[this.phase + 2], this.phase);
					writerFull = this.MatchWriter.AddMatch(this.BestLength, this.phase - this.BestDistance);
					int matchEnd = this.phase + this.BestLength;
					this.phase++;
					if (writerFull)
					{
						// When the writer is full, phase skips past the match without hashing the
						// covered positions.
						this.phase = matchEnd;
						return true;
					}
					while (this.phase < matchEnd)
					{
						// Hashes every position the match covers so later searches can find them.
						int slot = (this.scratchBuffer[this.phase] << 6 ^ this.scratchBuffer[this.phase + 1] << 3 ^ this.scratchBuffer[this.phase + 2]) & 16383;
						int previous = (int)this.HashHead[slot];
						this.HashHead[slot] = (short)this.phase;
						this.HashPrev[this.phase] = (short)previous;
						this.phase++;
					}
				}
				else
				{
					int slot = (this.scratchBuffer[this.phase] << 6 ^ this.scratchBuffer[this.phase + 1] << 3 ^ this.scratchBuffer[this.phase + 2]) & 16383;
					int previous = (int)this.HashHead[slot];
					this.HashHead[slot] = (short)this.phase;
					this.HashPrev[this.phase] = (short)previous;
					writerFull = this.MatchWriter.AddLiteral(this.scratchBuffer[this.phase++] & 255);
				}
				if (writerFull)
				{
					return true;
				}
			}
			// With flush true the tail waits for more input. With flush false FlushRemaining
			// consumes it.
			if (flush)
			{
				return false;
			}
			this.FlushRemaining();
			return true;
		}
		
		private void FlushRemaining()
		{
			bool writerFull = true;
			while (this.phase < this.isReady - 2)
			{
				int hash = this.Hash(this.scratchBuffer[this.phase], this.scratchBuffer[this.phase + 1], this.scratchBuffer[this.phase + 2]);
				this.BestLength = 0;
				if (this.HashHead[hash] != EncoderBase.Unset)
				{
					// Near the end, matches are capped to the bytes left.
					this.MaxMatchLength = ((this.isReady - this.phase < 258) ? (this.isReady - this.phase) : 258);
					this.FindMatch(hash, 0);
				}
				this.InsertHash(this.scratchBuffer[this.phase], this.scratchBuffer[this.phase + 1], this.scratchBuffer[this.phase + 2], this.phase);
				if (this.BestLength >= 3)
				{
					writerFull = this.MatchWriter.AddMatch(this.BestLength, this.phase - this.BestDistance);
					int matchEnd = this.phase + this.BestLength;
					this.phase++;
					while (this.phase < matchEnd)
					{
						if (this.phase < this.isReady - 2)
						{
							this.InsertHash(this.scratchBuffer[this.phase], this.scratchBuffer[this.phase + 1], this.scratchBuffer[this.phase + 2], this.phase);
						}
						this.phase++;
					}
				}
				else
				{
					writerFull = this.MatchWriter.AddLiteral(this.scratchBuffer[this.phase++] & 255);
				}
				if (writerFull)
				{
					return;
				}
			}
			// The last two bytes cannot start a 3-byte hash, so they go out as literals.
			while (this.phase < this.isReady)
			{
				writerFull = this.MatchWriter.AddLiteral(this.scratchBuffer[this.phase++] & 255);
				if (writerFull)
				{
					return;
				}
			}
		}
		
		private void FillWindow()
		{
			// Slides only when new input would overflow the window and over 32768 bytes are
			// processed, e.g. phase 40000 shifts by 7232, leaving phase 32768.
			if (this.isReady + this.inputEnd - this.inputOffset >= 65535 && this.phase > 32768)
			{
				int shift = this.phase - 32768;
				SystemUtils.CopyElements(this.scratchBuffer, shift, this.scratchBuffer, 0, this.isReady - shift);
				this.ShiftHashes(shift);
				this.phase -= shift;
				this.isReady -= shift;
			}
			// Copies only as much input as the window can hold, and the rest waits for later
			// calls.
			int count = Math.Min(65535 - this.isReady, this.inputEnd - this.inputOffset);
			SystemUtils.CopyElements(this.inputData, this.inputOffset, this.scratchBuffer, this.isReady, count);
			this.isReady += count;
			this.inputOffset += count;
		}
		
		public override int Encode(byte[] output, int outputOffset, int outputLength)
		{
			// Pending output is drained before any new input is compressed.
			if (!this.bitBuffer.IsEmpty())
			{
				return this.CopyOutput(output, outputOffset, outputLength);
			}
			if (this.inputOffset < this.inputEnd)
			{
				this.FillWindow();
			}
			// A full block found in a normal pass is written as non-final.
			if (this.phase + EncoderBase.FirstLengthCode <= this.isReady && this.CompressBlock(true))
			{
				this.MatchWriter.WriteBlock(this.bitBuffer, false);
				this.MatchWriter.Reset();
				return this.CopyOutput(output, outputOffset, outputLength);
			}
			// States 1 and 3 compress to the end. If the writer fills first, a non-final block
			// goes out and the next call continues. Once all is consumed, state 1 writes the final
			// block, flushes bits and moves to 2, while state 3 writes a non-final block and
			// returns to 0.
			if (this.state == 1 || this.state == 3)
			{
				this.CompressBlock(false);
				if (this.phase != this.isReady)
				{
					this.MatchWriter.WriteBlock(this.bitBuffer, false);
					this.MatchWriter.Reset();
					return this.CopyOutput(output, outputOffset, outputLength);
				}
				this.MatchWriter.WriteBlock(this.bitBuffer, this.state == 1);
				this.MatchWriter.Reset();
				if (this.state == 1)
				{
					this.bitBuffer.FlushBits();
				}
				this.state = ((this.state == 1) ? 2 : 0);
				return this.CopyOutput(output, outputOffset, outputLength);
			}
			else
			{
				if (this.state == 2)
				{
					// State 2 keeps returning buffered output, and any other state with nothing to
					// do returns 0.
					return this.CopyOutput(output, outputOffset, outputLength);
				}
				return 0;
			}
		}
		
		private int[] chainLengths = new int[6];
		
		internal int MaxChainLength = 80;
		
		internal DeflateEncoder MatchWriter;
		
		internal int MaxMatchLength;
		
		internal short[] HashHead;
		
		internal short[] HashPrev;
		
		internal int BestLength;
		
		internal int BestDistance;
		
		public static int HashSize = 16384;
	}
}
