/*
 * Walks the progression start, start+step, ... up to end and returns only the terms that no table
 * prime divides. BuildSieve marks windows of at most 32768 terms, and Next returns the unmarked
 * ones in order. When a window runs out, Next moves start past it and rebuilds the sieve, and it
 * returns null once start passes end.
 */
using System;

namespace Ixvazo
{
	internal sealed class DiscreteLogSearch
	{
		private const int PrimeCount = 3511;
		private const int MaxPrime = 32719;
		private const int MaxSieveSize = 32768;
		private BigIntegerValue start;
		private BigIntegerValue end;
		private BigIntegerValue step;
		private int position;
		private int[] primes;
		private bool[] sieve;

		public DiscreteLogSearch(BigIntegerValue start, BigIntegerValue end, BigIntegerValue step)
		{
			this.primes = new int[3511];
			this.start = start;
			this.end = end;
			this.step = step;
			this.position = 0;
			this.GeneratePrimes();
			this.BuildSieve();
		}

		private void GeneratePrimes()
		{
			int limit = 1;
			int count = 0;
			int index = 0;
			this.primes[count++] = 1;
			int candidate = 3;
			while ((long)candidate <= 32719L)
			{
				index = 1;
				while (index < limit)
				{
					if (candidate % this.primes[index] == 0)
					{
						break;
					}
					index++;
				}
				if (index == limit)
				{
					this.primes[count] = candidate;
					limit = ((54 < count) ? 54 : count);
					count++;
				}
				candidate += 2;
			}
		}

		public BigIntegerValue Next()
		{
			int i;
			for (i = this.position; i < this.sieve.Length; i++)
			{
				if (!this.sieve[i])
				{
					break;
				}
			}
			this.position = i;
			if (this.position == this.sieve.Length)
			{
				this.start = this.start.Add(this.step.Multiply(BigIntegerValue.ValueOf((long)this.sieve.Length)));
				if (this.start.CompareTo(this.end) > 0)
				{
					return null;
				}
				this.position = 0;
				this.BuildSieve();
				return this.Next();
			}
			else
			{
				this.position++;
				BigIntegerValue offset = this.step.Multiply(BigIntegerValue.ValueOf((long)(this.position - 1)));
				return this.start.Add(offset);
			}
		}

		private void BuildSieve()
		{
			if (this.step.Equals(BigIntegerValue.Zero))
			{
				throw new CryptoException2("m_Step should not be ZERO.");
			}
			// The window length is the number of remaining terms, capped: start 10, end 100, step
			// 3 gives 90/3+1 = 31.
			int size = this.end.Subtract(this.start).Divide(this.step).Add(BigIntegerValue.One).IntValue();
			size = ((size < 32768) ? size : 32768);
			this.sieve = new bool[size];
			for (int i = 0; i < 3511; i++)
			{
				BigIntegerValue inverse = this.step.ModInverse(BigIntegerValue.ValueOf((long)this.primes[i]));
				this.MarkMultiples(this.sieve, this.primes[i], this.start, this.step, inverse.IntValue());
			}
		}

		private void MarkMultiples(bool[] marks, int prime, BigIntegerValue first, BigIntegerValue increment, int inverse)
		{
			if (inverse > 0)
			{
				BigIntegerValue remainder = first.Mod(BigIntegerValue.ValueOf((long)prime));
				// This is the first index i where start + i*step is divisible by prime. With start
				// 10, step 3 and prime 7: 10 mod 7 = 3, the inverse is 5, (7-3)*5 % 7 = 6, and 10
				// + 6*3 = 28. Both factors are below 32719, so the int product stays in range.
				int index = (prime - remainder.IntValue()) * inverse % prime;
				// When start fits in one 32-bit word and the term at that index equals the prime
				// itself, marking begins one prime further on, so the prime stays unmarked.
				if ((first.BitLength() + 31) / 32 <= 1)
				{
					BigIntegerValue offset = increment.Multiply(BigIntegerValue.ValueOf((long)index));
					if (first.Add(offset).IntValue() == prime)
					{
						index += prime;
					}
				}
				while (index < this.sieve.Length)
				{
					marks[index] = true;
					index += prime;
				}
			}
		}
	}
}
