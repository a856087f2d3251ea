using System;
using System.IO;
using System.Linq;
using System.Text;
using Ixvazo;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Utilities.IO;
using Xunit;

namespace Security.Tests
{
	public class ZipArchive4Tests
	{
		private const string UserId = "Pgp User <pgp@example.com>";

		// MessageChannel creates the key pair and exports both halves armored.
		private static void CreateKeys(out byte[] publicKey, out byte[] secretKey)
		{
			string dir = Path.Combine(Path.GetTempPath(), "w8-pgp-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				using (MessageChannel keys = new MessageChannel())
				{
					keys.SetPair(UserId, "pass");
					keys.SetFlag(Path.Combine(dir, "pub.asc"), true);
					keys.SetOption(Path.Combine(dir, "sec.asc"), true);
				}
				publicKey = File.ReadAllBytes(Path.Combine(dir, "pub.asc"));
				secretKey = File.ReadAllBytes(Path.Combine(dir, "sec.asc"));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		// File keys sign (and decrypt), Directory keys are recipients, Link keys verify; SetKey
		// is the input message and GetIv the output; Expand signs and encrypts, Refresh decrypts
		// and verifies.
		private static byte[] SignAndEncrypt(byte[] publicKey, byte[] secretKey, string text, bool armored)
		{
			using (ZipArchive4 pgp = new ZipArchive4())
			{
				pgp.AddFileBytes(secretKey);
				pgp.SetFileSource(0, "pass");
				pgp.AddDirectoryBytes(publicKey);
				pgp.SetEncrypted(armored);
				pgp.SetKey(Encoding.ASCII.GetBytes(text));
				pgp.Expand();
				return pgp.GetIv();
			}
		}

		private static string DecryptAndVerify(byte[] publicKey, byte[] secretKey, byte[] message)
		{
			using (ZipArchive4 pgp = new ZipArchive4())
			{
				pgp.AddFileBytes(secretKey);
				pgp.SetFileSource(0, "pass");
				pgp.AddLinkBytes(publicKey);
				pgp.SetKey(message);
				pgp.Refresh();
				return Encoding.ASCII.GetString(pgp.GetIv());
			}
		}

		[Fact]
		public void SignedAndEncryptedMessageDecryptsAndVerifiesAlsoWithBouncyCastle()
		{
			CreateKeys(out byte[] publicKey, out byte[] secretKey);
			byte[] armored = SignAndEncrypt(publicKey, secretKey, "Hello OpenPGP", true);
			Assert.StartsWith("-----BEGIN PGP MESSAGE-----", Encoding.ASCII.GetString(armored));
			Assert.Equal("Hello OpenPGP", DecryptAndVerify(publicKey, secretKey, armored));

			PgpSecretKeyRingBundle secretRings = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(new MemoryStream(secretKey)));
			PgpPublicKeyRingBundle publicRings = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(new MemoryStream(publicKey)));
			PgpObjectFactory factory = new PgpObjectFactory(PgpUtilities.GetDecoderStream(new MemoryStream(armored)));
			PgpObject first = factory.NextPgpObject();
			PgpEncryptedDataList list = first as PgpEncryptedDataList ?? (PgpEncryptedDataList)factory.NextPgpObject();
			PgpPublicKeyEncryptedData encrypted = list.GetEncryptedDataObjects().OfType<PgpPublicKeyEncryptedData>().Single();
			PgpPrivateKey privateKey = secretRings.GetSecretKey(encrypted.KeyId).ExtractPrivateKey("pass".ToCharArray());
			PgpObjectFactory plain = new PgpObjectFactory(encrypted.GetDataStream(privateKey));
			PgpObject next = plain.NextPgpObject();
			if (next is PgpCompressedData compressed)
			{
				plain = new PgpObjectFactory(compressed.GetDataStream());
				next = plain.NextPgpObject();
			}
			PgpOnePassSignature onePass = ((PgpOnePassSignatureList)next)[0];
			onePass.InitVerify(publicRings.GetPublicKey(onePass.KeyId));
			byte[] data = Streams.ReadAll(((PgpLiteralData)plain.NextPgpObject()).GetInputStream());
			onePass.Update(data);
			Assert.Equal("Hello OpenPGP", Encoding.ASCII.GetString(data));
			Assert.True(onePass.Verify(((PgpSignatureList)plain.NextPgpObject())[0]));
			if (encrypted.IsIntegrityProtected())
			{
				Assert.True(encrypted.Verify());
			}
		}

		[Fact]
		public void TamperedMessageFails()
		{
			CreateKeys(out byte[] publicKey, out byte[] secretKey);
			byte[] binary = SignAndEncrypt(publicKey, secretKey, "Hello OpenPGP, a longer text to change", false);
			binary[binary.Length - 30] ^= 0x20;
			Assert.Throws<CryptoException>(() => DecryptAndVerify(publicKey, secretKey, binary));
		}

		// In memory mode the whole integrity protected packet is decrypted at once and its
		// modification detection code checked after.
		[Fact]
		public void MessageDecryptsAndVerifiesInMemoryMode()
		{
			CreateKeys(out byte[] publicKey, out byte[] secretKey);
			byte[] armored = SignAndEncrypt(publicKey, secretKey, "Hello OpenPGP", true);
			using (ZipArchive4 pgp = new ZipArchive4())
			{
				pgp.ComputeHash("UseMemoryMode=true");
				pgp.AddFileBytes(secretKey);
				pgp.SetFileSource(0, "pass");
				pgp.AddLinkBytes(publicKey);
				pgp.SetKey(armored);
				pgp.Refresh();
				Assert.Equal("Hello OpenPGP", Encoding.ASCII.GetString(pgp.GetIv()));
			}
			// Decrypting without verifying still writes the signed plaintext.
			using (ZipArchive4 pgp = new ZipArchive4())
			{
				pgp.ComputeHash("UseMemoryMode=true");
				pgp.AddFileBytes(secretKey);
				pgp.SetFileSource(0, "pass");
				pgp.SetKey(armored);
				pgp.Commit();
				Assert.Equal("Hello OpenPGP", Encoding.ASCII.GetString(pgp.GetIv()));
			}
		}

		// The detached flag (SetHidden) concerns signing only: in memory mode Validate still
		// encrypts, and the result is a message, not a detached signature.
		[Fact]
		public void EncryptInMemoryModeIgnoresTheDetachedFlag()
		{
			CreateKeys(out byte[] publicKey, out byte[] secretKey);
			byte[] armored;
			using (ZipArchive4 pgp = new ZipArchive4())
			{
				pgp.ComputeHash("UseMemoryMode=true");
				pgp.AddDirectoryBytes(publicKey);
				pgp.SetEncrypted(true);
				pgp.SetHidden(true);
				pgp.SetKey(Encoding.ASCII.GetBytes("Hello OpenPGP"));
				pgp.Validate();
				armored = pgp.GetIv();
			}
			Assert.StartsWith("-----BEGIN PGP MESSAGE-----", Encoding.ASCII.GetString(armored));
			using (ZipArchive4 pgp = new ZipArchive4())
			{
				pgp.AddFileBytes(secretKey);
				pgp.SetFileSource(0, "pass");
				pgp.SetKey(armored);
				pgp.Commit();
				Assert.Equal("Hello OpenPGP", Encoding.ASCII.GetString(pgp.GetIv()));
			}
		}
	}
}
