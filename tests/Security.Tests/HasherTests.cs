using System;
using System.Security.Cryptography;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class HasherTests
	{
		[Fact]
		public void HmacSha256MatchesTheRfc4231Vector()
		{
			using (Hasher hasher = new Hasher())
			{
				hasher.SetAlgorithm("HMACSHA256");
				// SetKey sets the data to hash and AppendData the HMAC key.
				hasher.SetKey(Encoding.ASCII.GetBytes("what do ya want for nothing?"));
				hasher.AppendData(Encoding.ASCII.GetBytes("Jefe"));
				hasher.CompleteHash();
				Assert.Equal("5bdcc146bf60754e6a042426089575c75a003f089d2739839dec58b964ec3843", Encoding.ASCII.GetString(hasher.GetHash()), true);
			}
		}

		[Fact]
		public void IncrementalSha1MatchesDotNet()
		{
			byte[] data = Encoding.ASCII.GetBytes("abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq");
			using (Hasher hasher = new Hasher())
			{
				hasher.SetAlgorithmCode(Hasher.Sha1);
				hasher.SetUppercase(false);
				hasher.ComputeHash(data[..20], false);
				Assert.Equal(SHA1.HashData(data), hasher.ComputeHash(data[20..], true));
			}
		}
	}
}
