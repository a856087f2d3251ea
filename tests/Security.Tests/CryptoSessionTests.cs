using System;
using System.Security.Cryptography;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class CryptoSessionTests
	{
		[Fact]
		public void DsaSignatureOfAGeneratedKeyVerifiesWithDotNet()
		{
			byte[] data = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog");
			using (CryptoSession dsa = new CryptoSession())
			{
				dsa.ResetEngine();
				dsa.SetSecretBytes(data);
				dsa.ResetKeyState();
				byte[] signature = dsa.GetPendingBytes();

				using (DSA reference = DSA.Create())
				{
					reference.ImportParameters(new DSAParameters
					{
						P = dsa.GetSignatureHash(),
						Q = dsa.GetSignatureSalt(),
						G = dsa.GetSignatureValue(),
						Y = dsa.GetSignatureTag()
					});
					// Default hash SHA-256, cut to the 160-bit Q of a 1024-bit key.
					Assert.True(reference.VerifySignature(SHA256.HashData(data)[..20], signature));
				}

				dsa.LoadVerifyComponents(dsa.GetSignatureHash(), dsa.GetSignatureSalt(), dsa.GetSignatureValue(), dsa.GetSignatureTag());
				Assert.True(dsa.IsKeyValid());
				dsa.SetSecretBytes(Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy cat"));
				Assert.False(dsa.IsKeyValid());
			}
		}

		[Fact]
		public void DerSignatureVerifiesInASessionThatDidNotSign()
		{
			byte[] data = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog");
			using (CryptoSession signer = new CryptoSession())
			using (CryptoSession verifier = new CryptoSession())
			{
				// Format 1 is a DER sequence instead of r || s.
				signer.TransformText("HashSignatureFormat=1");
				signer.ResetEngine();
				signer.SetSecretBytes(data);
				signer.ResetKeyState();

				verifier.TransformText("HashSignatureFormat=1");
				verifier.LoadVerifyComponents(signer.GetSignatureHash(), signer.GetSignatureSalt(), signer.GetSignatureValue(), signer.GetSignatureTag());
				verifier.SetSecretBytes(data);
				verifier.AppendBytes(signer.GetPendingBytes());
				Assert.True(verifier.IsKeyValid());
			}
		}
	}
}
