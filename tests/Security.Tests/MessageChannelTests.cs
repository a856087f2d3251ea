using System.IO;
using System.Linq;
using Ixvazo;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Xunit;

namespace Security.Tests
{
	public class MessageChannelTests
	{
		[Fact]
		public void CreatedKeyCarriesAUserIdSelfSignatureThatBouncyCastleVerifies()
		{
			using (MessageChannel pgp = new MessageChannel())
			{
				// SetPair creates a key for the user id and passphrase; SetFlag exports the
				// public key to a file (true for ASCII armor).
				pgp.SetPair("Test User <test@example.com>", "secret passphrase");
				string path = Path.Combine(Path.GetTempPath(), "wt-pgp-" + System.Guid.NewGuid().ToString("N") + ".pgp");
				PgpPublicKeyRing ring;
				try
				{
					pgp.SetFlag(path, false);
					ring = new PgpPublicKeyRing(File.ReadAllBytes(path));
				}
				finally
				{
					File.Delete(path);
				}
				PgpPublicKey key = ring.GetPublicKey();
				Assert.Equal("Test User <test@example.com>", Assert.Single(key.GetUserIds().Cast<string>()));
				PgpSignature selfSignature = key.GetSignaturesForId("Test User <test@example.com>").Cast<PgpSignature>().First();
				selfSignature.InitVerify(key);
				Assert.True(selfSignature.VerifyCertification("Test User <test@example.com>", key));
			}
		}

		[Fact]
		public void KeyCreatedWithDefaultSettingsIs2048Bits()
		{
			using (MessageChannel pgp = new MessageChannel())
			{
				pgp.SetPair("Test User <test@example.com>", "secret passphrase");
				string path = Path.Combine(Path.GetTempPath(), "wt-pgp-" + System.Guid.NewGuid().ToString("N") + ".pgp");
				try
				{
					pgp.SetFlag(path, false);
					Assert.Equal(2048, new PgpPublicKeyRing(File.ReadAllBytes(path)).GetPublicKey().BitStrength);
				}
				finally
				{
					File.Delete(path);
				}
			}
		}
	}
}
