using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// A System.Random whose values come from the system's cryptographic random number generator,
	/// for code that takes a Random but needs unpredictable values (key and prime generation).
	/// </summary>
	internal sealed class PlaceholderDigest : Random
	{
		private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

		protected override double Sample()
		{
			byte[] bytes = new byte[8];
			generator.GetBytes(bytes);
			// 53 random bits give a uniform double in [0, 1).
			ulong bits = BitConverter.ToUInt64(bytes, 0) >> 11;
			return bits * (1.0 / (1UL << 53));
		}

		public override int Next()
		{
			return Next(0, int.MaxValue);
		}

		public override int Next(int maxValue)
		{
			if (maxValue < 0)
			{
				throw new ArgumentOutOfRangeException("maxValue");
			}
			return Next(0, maxValue);
		}

		public override int Next(int minValue, int maxValue)
		{
			if (minValue > maxValue)
			{
				throw new ArgumentOutOfRangeException("minValue");
			}
			if (minValue == maxValue)
			{
				return minValue;
			}
			return RandomNumberGenerator.GetInt32(minValue, maxValue);
		}

		public override void NextBytes(byte[] buffer)
		{
			generator.GetBytes(buffer);
		}

		public override void NextBytes(Span<byte> buffer)
		{
			generator.GetBytes(buffer);
		}
	}
}
