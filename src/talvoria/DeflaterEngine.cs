/*
 * Compresses bytes with LZ77 matching over a sliding window ksb. FillWindow copies pending input
 * in, DeflateBlock and DeflateRemaining search hash chains for matches, and Qm drives blocks and
 * writes them out. Each literal byte goes to huffman.p and each length/distance pair to huffman.h;
 * a true result from either ends the current block. Chains live in head, indexed by a 14-bit hash
 * of three bytes, and prev, indexed by window position, with RlA.ksa marking an empty link. When
 * the window nears full, FillWindow slides the last 32768 bytes to the front and SlideHashes
 * rebases the chain positions.
 */
using System;
namespace talvoria
{
	internal sealed class DeflaterEngine : RlA
	{
		internal RQm huffman;

		internal int niceLength;

		internal short[] head;

		internal short[] prev;

		internal int matchLength;

		internal int matchStart;

		/// <summary>
		/// Chain-walk limits for levels 1 to 6; SetLevel clamps the level into that range before
		/// picking one, and level 6 uses J.
		/// </summary>
		private int[] chainLimits = new int[6];

		internal int maxChain = 80;

		public static int HashSize = 16384;

		public DeflaterEngine()
		{
			this.chainLimits[0] = 6;
			this.chainLimits[1] = 20;
			this.chainLimits[2] = 45;
			this.chainLimits[3] = 80;
			this.chainLimits[4] = 200;
			this.chainLimits[5] = J;
			this.huffman = new RQm();
			this.t = new Rlj();
			this.l = 0;
			this.f = 0L;
			this.ksb = new byte[V];
			this.R = 0;
			this.X = 0;
			this.head = new short[DeflaterEngine.HashSize];
			for (int i = 0; i < DeflaterEngine.HashSize; i++)
			{
				this.head[i] = RlA.ksa;
			}
			this.prev = new short[V];
			for (int i = 0; i < V; i++)
			{
				this.prev[i] = RlA.ksa;
			}
			this.kP();
		}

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
			this.maxChain = this.chainLimits[level - 1];
		}

		public override void kP()
		{
			base.kP();
			this.huffman.L();
			for (int i = 0; i < DeflaterEngine.HashSize; i++)
			{
				this.head[i] = RlA.ksa;
			}
			for (int i = 0; i < V; i++)
			{
				this.prev[i] = RlA.ksa;
			}
		}

		private int Hash(int first, int second, int third)
		{
			// Mixes three bytes into an index into head; e.g. bytes 1, 2, 3 give 64 ^ 16 ^ 3 = 83.
			return (first << 6 ^ second << 3 ^ third) & 16383;
		}

		private void InsertString(int first, int second, int third, int position)
		{
			int hash = (first << 6 ^ second << 3 ^ third) & 16383;
			short previous = this.head[hash];
			this.head[hash] = (short)position;
			// The position is linked to the former chain head, so each chain runs from the newest
			// position to the oldest.
			this.prev[position] = previous;
		}

		private void SlideHashes(int offset)
		{
			for (int i = 0; i < DeflaterEngine.HashSize; i++)
			{
				// Entries that mask to V are treated as empty and left unchanged.
				int position = (int)this.head[i] & V;
				if (position != V)
				{
					// Positions that slid out of the window become empty; the rest move down by
					// offset.
					if (position < offset)
					{
						this.head[i] = RlA.ksa;
					}
					else
					{
						this.head[i] -= (short)offset;
					}
				}
			}
			// prev is compacted so it starts at the new window front, with the same rebasing.
			for (int j = offset; j < this.R; j++)
			{
				int position = (int)this.prev[j] & V;
				if (position == V || position < offset)
				{
					this.prev[j - offset] = RlA.ksa;
				}
				else
				{
					this.prev[j - offset] = (short)(position - offset);
				}
			}
		}

		/// <summary>
		/// Walks the chain from head[hash], comparing against scan = R + lookAhead, and records any
		/// longer match in matchLength and matchStart. It stops at an empty link, at a candidate
		/// more than 32768 back, on reaching niceLength, or when chain runs out.
		/// </summary>
		private void FindLongestMatch(int hash, int lookAhead)
		{
			int chain = this.maxChain;
			int candidate = (int)this.head[hash] & V;
			int scan = this.R + lookAhead;
			while (candidate != V && candidate >= scan - 32768 && chain-- > 0)
			{
				// Checks the byte just past the current best length first, so a candidate that
				// cannot beat the best match is skipped without a full compare.
				if (this.ksb[candidate + this.matchLength] == this.ksb[scan + this.matchLength])
				{
					int length;
					for (length = 0; length < this.niceLength && this.ksb[candidate + length] == this.ksb[scan + length]; length++)
					{
					}
					if (length > this.matchLength)
					{
						this.matchLength = length;
						this.matchStart = candidate;
						if (length == this.niceLength)
						{
							break;
						}
					}
				}
				// chain is decremented here and again in the loop test, so each candidate costs
				// two steps. When it reaches zero, the link beyond the candidate is cut.
				if (--chain == 0)
				{
					this.prev[candidate] = RlA.ksa;
					break;
				}
				candidate = ((int)this.prev[candidate] & V);
			}
		}

		/// <summary>
		/// Uses lazy matching. After a match at R, the search is repeated at R + 1 while keeping
		/// matchLength. If R + 1 does better, the byte at R goes out as a literal and the longer
		/// match is used. With partial set, it stops while fewer than RlA.s + 2 bytes lie ahead;
		/// otherwise DeflateRemaining finishes the window.
		/// </summary>
		private bool DeflateBlock(bool partial)
		{
			bool full = false;
			int limit = this.X - RlA.s - 2;
			this.niceLength = 258;
			while (this.R < limit)
			{
				int hash = this.Hash((int)this.ksb[this.R], (int)this.ksb[this.R + 1], (int)this.ksb[this.R + 2]);
				this.matchLength = 0;
				if (this.head[hash] != RlA.ksa)
				{
					this.FindLongestMatch(hash, 0);
				}
				if (this.matchLength > 2)
				{
					int previousLength = this.matchLength;
					hash = this.Hash((int)this.ksb[this.R + 1], (int)this.ksb[this.R + 2], (int)this.ksb[this.R + 3]);
					if (this.head[hash] != RlA.ksa)
					{
						this.FindLongestMatch(hash, 1);
						if (previousLength < this.matchLength)
						{
							this.InsertString((int)this.ksb[this.R], (int)this.ksb[this.R + 1], (int)this.ksb[this.R + 2], this.R);
							full = this.huffman.p((int)this.ksb[this.R++] & 255);
							if (full)
							{
								return true;
							}
						}
					}
					this.InsertString((int)this.ksb[this.R], (int)this.ksb[this.R + 1], (int)this.ksb[this.R + 2], this.R);
					full = this.huffman.h(this.matchLength, this.R - this.matchStart);
					int matchEnd = this.R + this.matchLength;
					this.R++;
					if (full)
					{
						// When the block is full, the rest of the match is skipped without being
						// hashed.
						this.R = matchEnd;
						return true;
					}
					// Every byte covered by the match is still inserted into the chains, so later
					// searches can find it.
					while (this.R < matchEnd)
					{
						hash = ((int)this.ksb[this.R] << 6 ^ (int)this.ksb[this.R + 1] << 3 ^ (int)this.ksb[this.R + 2]) & 16383;
						int previous = (int)this.head[hash];
						this.head[hash] = (short)this.R;
						this.prev[this.R] = (short)previous;
						this.R++;
					}
				}
				else
				{
					hash = ((int)this.ksb[this.R] << 6 ^ (int)this.ksb[this.R + 1] << 3 ^ (int)this.ksb[this.R + 2]) & 16383;
					int previous = (int)this.head[hash];
					this.head[hash] = (short)this.R;
					this.prev[this.R] = (short)previous;
					full = this.huffman.p((int)this.ksb[this.R++] & 255);
				}
				if (full)
				{
					return true;
				}
			}
			if (partial)
			{
				return false;
			}
			this.DeflateRemaining();
			return true;
		}

		private void DeflateRemaining()
		{
			bool full = true;
			while (this.R < this.X - 2)
			{
				int hash = this.Hash((int)this.ksb[this.R], (int)this.ksb[this.R + 1], (int)this.ksb[this.R + 2]);
				this.matchLength = 0;
				if (this.head[hash] != RlA.ksa)
				{
					// Near the end, niceLength shrinks so a match cannot run past X; e.g. with 100
					// bytes left it is 100.
					this.niceLength = ((this.X - this.R < 258) ? (this.X - this.R) : 258);
					this.FindLongestMatch(hash, 0);
				}
				this.InsertString((int)this.ksb[this.R], (int)this.ksb[this.R + 1], (int)this.ksb[this.R + 2], this.R);
				if (this.matchLength >= 3)
				{
					full = this.huffman.h(this.matchLength, this.R - this.matchStart);
					int matchEnd = this.R + this.matchLength;
					this.R++;
					while (this.R < matchEnd)
					{
						// Only positions with at least three bytes left can be hashed.
						if (this.R < this.X - 2)
						{
							this.InsertString((int)this.ksb[this.R], (int)this.ksb[this.R + 1], (int)this.ksb[this.R + 2], this.R);
						}
						this.R++;
					}
				}
				else
				{
					full = this.huffman.p((int)this.ksb[this.R++] & 255);
				}
				if (full)
				{
					return;
				}
			}
			// The last one or two bytes have no three-byte hash and go out as literals.
			while (this.R < this.X)
			{
				full = this.huffman.p((int)this.ksb[this.R++] & 255);
				if (full)
				{
					return;
				}
			}
		}

		private void FillWindow()
		{
			// When pending input would not fit and more than 32768 bytes lie behind R, the window
			// slides so that R lands at 32768; e.g. R = 40000 gives offset 7232.
			if (this.X + this.m - this.O >= V && this.R > 32768)
			{
				int offset = this.R - 32768;
				RBH.Y(this.ksb, offset, this.ksb, 0, this.X - offset);
				this.SlideHashes(offset);
				this.R -= offset;
				this.X -= offset;
			}
			int count = System.Math.Min(V - this.X, this.m - this.O);
			RBH.Y(this.G, this.O, this.ksb, this.X, count);
			this.X += count;
			this.O += count;
		}

		/// <summary>
		/// Returns already pending output through L first. Otherwise it fills the window and tries
		/// a partial block. When l is 1 or 3, it compresses everything left.
		/// </summary>
		public override int Qm(byte[] output, int offset, int count)
		{
			if (!this.t.T())
			{
				return this.L(output, offset, count);
			}
			if (this.O < this.m)
			{
				this.FillWindow();
			}
			// A partial block is tried only while at least RlA.s bytes lie ahead of R.
			if (this.R + RlA.s <= this.X && this.DeflateBlock(true))
			{
				this.huffman.e(this.t, false);
				this.huffman.L();
				return this.L(output, offset, count);
			}
			if (this.l == 1 || this.l == 3)
			{
				this.DeflateBlock(false);
				// If a block filled before the window was used up, it is written as non-final and
				// the rest waits for the next call.
				if (this.R != this.X)
				{
					this.huffman.e(this.t, false);
					this.huffman.L();
					return this.L(output, offset, count);
				}
				// The block is passed true only when l is 1. Afterwards l becomes 2, or 0 when it
				// was 3.
				this.huffman.e(this.t, this.l == 1);
				this.huffman.L();
				if (this.l == 1)
				{
					this.t.e();
				}
				this.l = ((this.l == 1) ? 2 : 0);
				return this.L(output, offset, count);
			}
			else
			{
				// In state 2 only buffered output is returned; in any other state the result is 0.
				if (this.l == 2)
				{
					return this.L(output, offset, count);
				}
				return 0;
			}
		}
	}
}
