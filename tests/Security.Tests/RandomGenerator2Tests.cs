using System;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class RandomGenerator2Tests
	{
		[Fact]
		public void Rc4RandomFollowsTheRfc6229Keystream()
		{
			// RFC 6229, 40-bit key 0102030405, keystream bytes 0 to 19.
			byte[] stream = Convert.FromHexString("B2396305F03DC027CCC3524A0A1118A86982944F");
			using (RandomGenerator2 random = new RandomGenerator2())
			{
				random.SetAlgorithm("RC4RANDOM");
				random.SetSeedValue(Convert.FromHexString("0102030405"));
				random.SetMixCount(10);
				random.SetSeedCount(1000);
				random.Restart();
				Assert.Equal((int)(10 + 0xB2396305u % 990), random.GetEntropy());
				random.Reseed();
				Assert.Equal(stream[4..20], random.GetSeedBytes());
			}
		}
	}
}
