using System;
using Ixvazo;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Xunit;

namespace Security.Tests
{
	public class CipherSettingsTests
	{
		[Fact]
		public void XteaEcbMatchesBouncyCastleAndDecryptsBack()
		{
			byte[] key = Convert.FromHexString("0123456712345678234567893456789A");
			byte[] plain = Convert.FromHexString("0102030405060708090A0B0C0D0E0F10");
			byte[] expected = new byte[16];
			XteaEngine reference = new XteaEngine();
			reference.Init(true, new KeyParameter(key));
			reference.ProcessBlock(plain, 0, expected, 0);
			reference.ProcessBlock(plain, 8, expected, 8);

			using (CipherSettings xtea = new CipherSettings())
			{
				xtea.SetAlgorithm(CipherSettings.AlgorithmXtea);
				xtea.SetMode(CipherSettings.ModeEcb);
				xtea.SetPadding(CipherSettings.PaddingNone);
				// SetSaltBytes sets the cipher key; Decrypt encrypts and Encrypt decrypts.
				xtea.SetSaltBytes(key);
				byte[] cipherText = xtea.Decrypt(plain, true);
				Assert.Equal(expected, cipherText);
				Assert.Equal(plain, xtea.Encrypt(cipherText, true));
			}
		}
	}
}
