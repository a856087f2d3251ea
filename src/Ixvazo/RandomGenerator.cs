using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Produces random bytes and random integers from ISAAC (0), the provider RNG (1), the
	/// non-cryptographic platform generator (2), the platform cryptographic RNG (3) or an RC4
	/// keystream (4). ISAAC and RC4 are keyed with the seed when one is set, otherwise with bytes
	/// from the platform RNG. Integers lie in [min, max).
	/// </summary>
	internal sealed class RandomGenerator : SecurityProvider
	{
		private IValueReader listener;
		private int provider;
		private int maxValue;
		private int minValue;
		private int randBytesLength;
		private int randInt;
		private byte[] seed = new byte[0];
		private byte[] randBytes = new byte[0];
		private BlockBuffer isaac;
		private RandomNumberGenerator rng;
		private Random platform;

		public RandomGenerator(object listener, object owner) : base(owner)
		{
			this.listener = listener as IValueReader;
			maxValue = 100;
			randBytesLength = 16;
		}

		public int GetProvider()
		{
			return provider;
		}

		public void SetProvider(int value)
		{
			provider = value;
			DropSource();
		}

		public new int IsWindowsPlatform()
		{
			return maxValue;
		}

		public void SetMaxValue(int value)
		{
			maxValue = value;
		}

		public int GetMinValue()
		{
			return minValue;
		}

		public new void SetState(int value)
		{
			minValue = value;
		}

		public new byte[] GetConfiguration()
		{
			return randBytes;
		}

		public new int GetSyncLock()
		{
			return randBytesLength;
		}

		public void SetRandBytesLength(int value)
		{
			randBytesLength = value;
		}

		public new int IsPlatformSecurityEnabled()
		{
			return randInt;
		}

		public byte[] GetSeed()
		{
			return seed;
		}

		public void SetSeed(byte[] value)
		{
			seed = value ?? new byte[0];
			DropSource();
		}

		/// <summary>Fills a new array of the configured length with random bytes.</summary>
		public new void IsReady()
		{
			byte[] data = new byte[randBytesLength];
			Fill(data);
			randBytes = data;
		}

		/// <summary>Draws the next integer between the minimum and the maximum.</summary>
		public void NextRandomValue()
		{
			byte[] data = new byte[4];
			Fill(data);
			uint value = (uint)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]);
			long range = (long)maxValue - minValue;
			randInt = range > 0 ? (int)(minValue + value % range) : minValue;
		}

		/// <summary>Drops the generator and the last results; the next draw starts afresh.</summary>
		public new void IsLegacyPlatformSecurity()
		{
			DropSource();
			randBytes = new byte[0];
			randInt = 0;
		}

		private void DropSource()
		{
			isaac = null;
			rng = null;
			platform = null;
		}

		private void Fill(byte[] data)
		{
			try
			{
				switch (provider)
				{
					case 0:
						if (isaac == null)
						{
							isaac = new BlockBuffer();
							isaac.ProcessWords(KeyBytes());
						}
						isaac.TransformBlocks(ref data);
						break;
					case 1:
						if (rng == null)
						{
							rng = CryptoUtilities.CreateRandomNumberGenerator();
						}
						rng.GetBytes(data);
						break;
					case 2:
						if (platform == null)
						{
							platform = new Random();
						}
						platform.NextBytes(data);
						break;
					case 3:
						RandomNumberGenerator.Fill(data);
						break;
					case 4:
						if (rng == null)
						{
							KeystreamGenerator rc4 = new KeystreamGenerator();
							rc4.Seed(KeyBytes());
							rng = rc4;
						}
						rng.GetBytes(data);
						break;
					default:
						throw new PgpException(ArgumentError, "Unsupported random algorithm: " + provider);
				}
			}
			catch (CryptoException2 e)
			{
				throw new PgpException(e);
			}
		}

		private byte[] KeyBytes()
		{
			return seed.Length > 0 ? seed : RandomNumberGenerator.GetBytes(32);
		}

		public override void WriteTokenCode(int code, string text)
		{
			if (listener != null)
			{
				listener.ReadValueText(code, text);
			}
		}
	}
}
