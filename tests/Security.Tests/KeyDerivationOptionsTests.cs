using System.Security.Cryptography;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class KeyDerivationOptionsTests
	{
		[Fact]
		public void Pbkdf2HmacSha256MatchesDotNet()
		{
			byte[] password = Encoding.ASCII.GetBytes("password");
			byte[] salt = Encoding.ASCII.GetBytes("NaCl salt value");
			using (KeyDerivationOptions kdf = new KeyDerivationOptions())
			{
				kdf.SetPbkdfCode(KeyDerivationOptions.Pbkdf2);
				kdf.SetAlgorithmCode(KeyDerivationOptions.HmacSha256);
				kdf.SetIterations(1000);
				kdf.SetKeySize(384);
				kdf.SetPassword(password);
				kdf.SetSalt(salt);
				// ValidateSettings runs the derivation.
				kdf.ValidateSettings();
				Assert.Equal(Rfc2898DeriveBytes.Pbkdf2(password, salt, 1000, HashAlgorithmName.SHA256, 48), kdf.GetDerivedKey());
			}
		}

		[Fact]
		public void EncodedDerivedKeyIsTheSameOnEveryCall()
		{
			using (KeyDerivationOptions kdf = new KeyDerivationOptions())
			{
				kdf.SetPbkdfCode(KeyDerivationOptions.Pbkdf2);
				kdf.SetAlgorithmCode(KeyDerivationOptions.HmacSha256);
				kdf.SetIterations(1000);
				kdf.SetKeySize(128);
				kdf.SetPassword(Encoding.ASCII.GetBytes("password"));
				kdf.SetSalt(Encoding.ASCII.GetBytes("NaCl salt value"));
				// The random-salt flag is the derivation's flag that returns the key encoded.
				kdf.SetRandomSalt(true);
				kdf.ValidateSettings();
				byte[] first = kdf.GetDerivedKey();
				Assert.Equal(first, kdf.GetDerivedKey());
			}
		}
	}
}
