using System.Security.Cryptography;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class KeyWrapperTests
	{
		[Fact]
		public void GeneratedKeyDecryptsWhatDotNetEncryptsWithItsPublicPart()
		{
			byte[] message = Encoding.ASCII.GetBytes("session key 0123456789");
			using (KeyWrapper rsa = new KeyWrapper())
			{
				// ResetOctonaryOutput generates the key pair; GetTertiaryTag/GetTertiaryKey read
				// its modulus and public exponent.
				rsa.ResetOctonaryOutput();
				byte[] cipherText;
				using (RSA reference = RSA.Create())
				{
					reference.ImportParameters(new RSAParameters { Modulus = rsa.GetTertiaryTag(), Exponent = rsa.GetTertiaryKey() });
					cipherText = reference.Encrypt(message, RSAEncryptionPadding.Pkcs1);
				}
				// SetHashDigest sets the input data; FinalizeOctonaryOutput decrypts it with the key.
				rsa.SetHashDigest(cipherText);
				rsa.FinalizeOctonaryOutput();
				Assert.Equal(message, rsa.GetRootData());
			}
		}
	}
}
