using System;
using System.Security.Cryptography;
using System.Text;
using Ixvazo;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;
using Xunit;

namespace Security.Tests
{
	public class EccTransformTests
	{
		private static readonly byte[] Message = Encoding.ASCII.GetBytes("message to sign");

		private static readonly ECDomainParameters P256 = new ECDomainParameters(SecNamedCurves.GetByName("secp256r1"));

		private static EccTransform NewKey(int curve)
		{
			EccTransform ecc = new EccTransform(null, new object());
			ecc.GenerateKeyForCurve(curve);
			return ecc;
		}

		private static ECPublicKeyParameters PublicKey(EcKeyPair key)
		{
			return new ECPublicKeyParameters(P256.Curve.CreatePoint(new BigInteger(1, key.GetPublicX()), new BigInteger(1, key.GetPublicY())), P256);
		}

		[Fact]
		public void EcdsaP256SignatureVerifiesWithBouncyCastle()
		{
			EccTransform ecc = NewKey(EccTransform.P256Id);
			ecc.SetInputData(Message);
			ecc.ComputeSignature();
			// The signature is r and s, 32 bytes each, over SHA-256 of the input.
			byte[] signature = ecc.GetSignatureValue();
			ECDsaSigner verifier = new ECDsaSigner();
			verifier.Init(false, PublicKey(ecc.GetKeyParams()));
			Assert.True(verifier.VerifySignature(SHA256.HashData(Message), new BigInteger(1, signature, 0, 32), new BigInteger(1, signature, 32, 32)));
		}

		[Fact]
		public void Ed25519SignatureVerifiesWithBouncyCastleAndBack()
		{
			EccTransform ecc = NewKey(EccTransform.Ed25519Id);
			ecc.SetInputData(Message);
			ecc.ComputeSignature();
			byte[] signature = ecc.GetSignatureValue();
			Ed25519Signer verifier = new Ed25519Signer();
			verifier.Init(false, new Ed25519PublicKeyParameters(ecc.GetKeyParams().GetPublicX()));
			verifier.BlockUpdate(Message, 0, Message.Length);
			Assert.True(verifier.VerifySignature(signature));

			// The core's own verification takes the signer's public key only.
			EccTransform check = new EccTransform(null, new object());
			EcKeyPair signer = new EcKeyPair();
			signer.CopyPublicPartFrom(ecc.GetKeyParams());
			check.SetSignerKeyParams(signer);
			check.SetInputData(Message);
			check.SetSignatureValue(signature);
			Assert.True(check.VerifySignature());
			signature[0] ^= 1;
			check.SetSignatureValue(signature);
			Assert.False(check.VerifySignature());
		}

		[Fact]
		public void EcdhGivesTheSameSecretBothWays()
		{
			EccTransform alice = NewKey(EccTransform.P256Id);
			EccTransform bob = NewKey(EccTransform.P256Id);
			alice.SetRecipientKeyParams(bob.GetKeyParams());
			bob.SetRecipientKeyParams(alice.GetKeyParams());
			alice.ComputeKeyEncryption();
			bob.ComputeKeyEncryption();
			Assert.Equal(alice.GetOutputData(), bob.GetOutputData());
			// The default key derivation is SHA-256 of the shared x coordinate.
			ECDHBasicAgreement agreement = new ECDHBasicAgreement();
			agreement.Init(new ECPrivateKeyParameters(new BigInteger(1, alice.GetKeyParams().GetPrivateD()), P256));
			byte[] shared = BigIntegers.AsUnsignedByteArray(agreement.GetFieldSize(), agreement.CalculateAgreement(PublicKey(bob.GetKeyParams())));
			Assert.Equal(SHA256.HashData(shared), alice.GetOutputData());
		}

		[Fact]
		public void Ed448PointWhoseXSquaredIsNoSquareIsRejected()
		{
			// y = 3 lies on the curve; for y = 2, (y^2 - 1) / (d y^2 - 1) has no square root.
			byte[] encoding = new byte[57];
			Ed448Field point = new Ed448Field();
			encoding[0] = 3;
			Assert.True(CurveMath.TryDecodePoint(ref point, encoding));
			point = new Ed448Field();
			encoding[0] = 2;
			Assert.False(CurveMath.TryDecodePoint(ref point, encoding));
		}
	}
}
