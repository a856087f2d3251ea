using System;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SymmetricCipherTests
	{
		[Fact]
		public void Aes128CbcFollowsTheSp80038aVector()
		{
			using (SymmetricCipher aes = new SymmetricCipher())
			{
				aes.SetMode(SymmetricCipher.CbcMode);
				aes.SetPadding(SymmetricCipher.PaddingNone);
				// SetSalt sets the cipher key and SetKey the input data; Finish encrypts the
				// input and GetTag reads the output.
				aes.SetSalt(Convert.FromHexString("2B7E151628AED2A6ABF7158809CF4F3C"));
				aes.SetIV(Convert.FromHexString("000102030405060708090A0B0C0D0E0F"));
				aes.SetKey(Convert.FromHexString("6BC1BEE22E409F96E93D7E117393172AAE2D8A571E03AC9C9EB76FAC45AF8E51"));
				aes.Finish();
				Assert.Equal("7649ABAC8119B246CEE98E9B12E9197D5086CB9B507219EE95DB113A917678B2", Convert.ToHexString(aes.GetTag()));
			}
		}

		[Fact]
		public void KeyPasswordWithTheDefaultAlgorithmDerivesKeyAndIv()
		{
			using (SymmetricCipher aes = new SymmetricCipher())
			{
				// SetContextLabel sets the key password. The default KeyPasswordAlgorithm, MD5 over
				// 10 iterations without salt, is EVP_BytesToKey, so OpenSSL gives the same output.
				aes.SetContextLabel("password");
				aes.SetKey(Encoding.ASCII.GetBytes("hello world"));
				aes.Finish();
				Assert.Equal("A3CA1DEB8A68A96E47C413B3CD5E3595", Convert.ToHexString(aes.GetIV()));
				Assert.Equal("BFEDD8796270BBD11B43040622A59510", Convert.ToHexString(aes.GetTag()));
			}
		}
	}
}
