using System;
using System.IO;
using System.Text;
using Ixvazo;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using KeyGenerationParameters = Org.BouncyCastle.Crypto.KeyGenerationParameters;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Xunit;

namespace Security.Tests
{
	public class GisbSender2Tests
	{
		private const string Edi = "ISA*00*          *00*          *ZZ*SENDER*ZZ*RECEIVER~";

		// An OpenPGP RSA key made with BouncyCastle: its public ring and its secret ring.
		internal static PgpSecretKeyRing MakePgpKey(string userId, string passphrase)
		{
			RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
			generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
			PgpKeyPair pair = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, generator.GenerateKeyPair(), DateTime.UtcNow.AddMinutes(-1));
			PgpSecretKey key = new PgpSecretKey(PgpSignature.DefaultCertification, pair, userId, SymmetricKeyAlgorithmTag.Aes256, passphrase.ToCharArray(), true, null, null, new SecureRandom());
			return new PgpSecretKeyRing(key.GetEncoded());
		}

		internal static byte[] PublicRings(params PgpSecretKeyRing[] keys)
		{
			MemoryStream rings = new MemoryStream();
			foreach (PgpSecretKeyRing key in keys)
			{
				byte[] encoded = key.GetPublicKey().GetEncoded();
				rings.Write(encoded, 0, encoded.Length);
			}
			return rings.ToArray();
		}

		// The receiving web server hands the post to DataBlobWrapper (core GisbReceiver) and
		// answers with the receipt it builds; verifierId names the key the signature must match.
		private static B2bHttpHost Receiver(PgpSecretKeyRing receiverKey, byte[] publicRings, string verifierId, string[] result)
		{
			return new B2bHttpHost((string headers, byte[] body, out string responseHeaders) =>
			{
				using (DataBlobWrapper receiver = new DataBlobWrapper())
				{
					receiver.SetRootAddress(headers);
					receiver.SetRootSignature(body);
					receiver.SetRootKeyData(publicRings);
					receiver.SetRootBytes(receiverKey.GetEncoded());
					receiver.SetRootPair("userid", "Receiver <receiver@example.com>");
					receiver.SetRootPair("passphrase", "receiver pass");
					receiver.SetRootPair("recipient-userid", verifierId);
					try
					{
						receiver.ExportRoot();
					}
					catch (CryptoException ex)
					{
						result[2] = ex.Message;
					}
					result[0] = Encoding.ASCII.GetString(body);
					result[1] = Encoding.ASCII.GetString(receiver.GetBlobBytes() ?? new byte[0]);
					responseHeaders = receiver.GetRootAlgorithm();
					return receiver.GetRootData();
				}
			});
		}

		private static GisbSender2 MakeSender(string url, PgpSecretKeyRing senderKey, byte[] publicRings)
		{
			GisbSender2 sender = new GisbSender2();
			sender.SetVendorId(url);
			sender.SetSenderId("SENDERDUNS");
			sender.SetSenderName("RECEIVERDUNS");
			sender.SetContentBytes(Encoding.ASCII.GetBytes(Edi), "X12");
			sender.SetReceiptPayload(publicRings);
			sender.SetSignatureBytes(senderKey.GetEncoded());
			sender.AddGlobalHeader("userid", "Sender <sender@example.com>");
			sender.AddGlobalHeader("passphrase", "sender pass");
			sender.AddGlobalHeader("recipient-userid", "Receiver <receiver@example.com>");
			// Sign and encrypt, and ask for a signed receipt.
			sender.SetReceiptRequested(true);
			sender.SetSignatureRequired(true);
			sender.SetReceiptMicAlg("sender@example.com");
			return sender;
		}

		[Fact]
		public void SignedEncryptedPostGetsASignedReceipt()
		{
			PgpSecretKeyRing senderKey = MakePgpKey("Sender <sender@example.com>", "sender pass");
			PgpSecretKeyRing receiverKey = MakePgpKey("Receiver <receiver@example.com>", "receiver pass");
			byte[] publicRings = PublicRings(senderKey, receiverKey);
			string[] result = new string[3];
			using (B2bHttpHost host = Receiver(receiverKey, publicRings, "Sender <sender@example.com>", result))
			using (GisbSender2 sender = MakeSender(host.Url, senderKey, publicRings))
			{
				// Disconnect posts the request and checks the receipt's signature and status.
				sender.Disconnect();
				Assert.Null(host.Error);
				Assert.Null(result[2]);
				Assert.Contains("protocol=\"application/pgp-encrypted\"", result[0]);
				Assert.DoesNotContain(Edi, result[0]);
				Assert.Equal(Edi, result[1]);
				Assert.Equal("ok", sender.GetReceiptMessageId());
				Assert.Equal("application/pgp-signature", sender.GetReceiptRequestOptions());
			}
		}

		[Fact]
		public void Version14PostKeepsEdiWithABlankLine()
		{
			PgpSecretKeyRing senderKey = MakePgpKey("Sender <sender@example.com>", "sender pass");
			PgpSecretKeyRing receiverKey = MakePgpKey("Receiver <receiver@example.com>", "receiver pass");
			byte[] publicRings = PublicRings(senderKey, receiverKey);
			string[] result = new string[3];
			string edi = Edi + "\r\n\r\nGS*PO*SENDER*RECEIVER~";
			using (B2bHttpHost host = Receiver(receiverKey, publicRings, "Sender <sender@example.com>", result))
			using (GisbSender2 sender = MakeSender(host.Url, senderKey, publicRings))
			{
				// Version 1.4 posts bare armored ciphertext, with no headers encrypted inside it.
				sender.SetDocumentType("1.4");
				sender.SetContentBytes(Encoding.ASCII.GetBytes(edi), "X12");
				sender.SetReceiptMicAlg("");
				sender.Disconnect();
				Assert.Null(host.Error);
				Assert.Null(result[2]);
				Assert.Contains("-----BEGIN PGP MESSAGE-----", result[0]);
				Assert.Equal(edi, result[1]);
			}
		}

		[Fact]
		public void PostWithoutInputDataIsRefusedAsMissingData()
		{
			string body = "--b\r\nContent-Disposition: form-data; name=\"from\"\r\n\r\nSENDERDUNS\r\n--b\r\nContent-Disposition: form-data; name=\"to\"\r\n\r\nRECEIVERDUNS\r\n--b\r\nContent-Disposition: form-data; name=\"input-format\"\r\n\r\nX12\r\n--b--\r\n";
			using (DataBlobWrapper receiver = new DataBlobWrapper())
			{
				receiver.SetRootAddress("Content-Type: multipart/form-data; boundary=b\r\n");
				receiver.SetRootSignature(Encoding.ASCII.GetBytes(body));
				CryptoException error = Assert.Throws<CryptoException>(() => receiver.ExportRoot());
				Assert.Equal("Input data field not specified in message.", error.Message);
			}
		}

		[Fact]
		public void PostSignedByAnotherKeyGetsAnErrorReceipt()
		{
			PgpSecretKeyRing senderKey = MakePgpKey("Sender <sender@example.com>", "sender pass");
			PgpSecretKeyRing receiverKey = MakePgpKey("Receiver <receiver@example.com>", "receiver pass");
			PgpSecretKeyRing partnerKey = MakePgpKey("Partner <partner@example.com>", "partner pass");
			byte[] publicRings = PublicRings(senderKey, receiverKey, partnerKey);
			string[] result = new string[3];
			using (B2bHttpHost host = Receiver(receiverKey, publicRings, "Partner <partner@example.com>", result))
			using (GisbSender2 sender = MakeSender(host.Url, senderKey, publicRings))
			{
				CryptoException error = Assert.Throws<CryptoException>(() => sender.Disconnect());
				Assert.Equal("The signature could not be validated.", result[2]);
				Assert.Equal("Bad request status reported by server: EEDM604: The signature could not be verified.", error.Message);
			}
		}
	}
}
