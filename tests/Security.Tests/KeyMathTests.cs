using System;
using Ixvazo;
using Xunit;

public class KeyMathTests
{
	private static byte[] Hex(string text)
	{
		return Convert.FromHexString(text);
	}

	private static string Hex(byte[] data)
	{
		return Convert.ToHexString(data).ToLowerInvariant();
	}

	[Fact]
	public void BigIntegerValueFollowsTheUsualArithmetic()
	{
		BigIntegerValue value = new BigIntegerValue("123456789012345678901234567890");
		Assert.Equal("18ee90ff6c373e0ee4e3f0ad2", value.ru(16));
		Assert.Equal(value, new BigIntegerValue(value.ru(16), 16));
		Assert.Equal("00ff01", Hex(new BigIntegerValue(1, Hex("ff01")).V()));
		Assert.Equal("-255", new BigIntegerValue(Hex("ff01")).ToString());
		Assert.Equal("1", BigIntegerValue.r(-5).O(BigIntegerValue.r(3)).ToString());
		Assert.Equal(8, BigIntegerValue.r(-255).j());
		Assert.Equal(-1, BigIntegerValue.r(-1).T());
		Assert.Equal("2912", BigIntegerValue.r(182).Z(4).ToString());
		Assert.Equal("6", BigIntegerValue.r(12).m(BigIntegerValue.r(18)).ToString());
		Assert.Equal("4", BigIntegerValue.r(3).a(BigIntegerValue.r(11)).ToString());
		Assert.Equal("10", BigIntegerValue.r(2).j(BigIntegerValue.r(10), BigIntegerValue.r(13)).ToString());
	}

	[Fact]
	public void GeneratedPrimesHaveTheRequestedLength()
	{
		Random random = new Random(1);
		BigIntegerValue p = new BigIntegerValue(256, 50, random);
		BigIntegerValue q = new BigIntegerValue(256, 50, random);
		Assert.Equal(256, p.BitLength());
		Assert.True(p.rY(50));
		Assert.False(p.P(q).rY(20));
	}

	[Fact]
	public void EdwardsPublicKeysMatchTheRfcVectors()
	{
		Assert.Equal("d75a980182b10ab7d54bfed3c964073a0ee172f3daa62325af021a68f707511a", Hex(EdwardsMath.Ed25519Public(Hex("9d61b19deffd5a60ba844af492ec2cc44449c5697b326919703bac031cae7f60"))));
		Assert.Equal("5fd7449b59b461fd2ce787ec616ad46a1da1342485a70e1f8a0ea75d80e96778edf124769b46c7061bd6783df1e50f6cd1fa1abeafe8256180", Hex(EdwardsMath.Ed448Public(Hex("6c82a562cb808d10d632be89c8513ebf6c929f34ddfa8c9f63c9960ef6e348a3528c8a3fcc2f044e39a3fc5b94492f8f032e7549a20098f95b"))));
		Assert.Equal("c3da55379de9c6908e94ea4df28d084f32eccf03491c71f754b4075577a28552", Hex(EdwardsMath.X25519(Hex("a546e36bf0527c9d3b16154b82465edd62144c0ac1fc5a18506a2244ba449ac4"), Hex("e6db6867583030db3594c1a424b15f7c726624ec26b3353b10a903a6d0ab1c4c"))));
	}

	[Fact]
	public void Ed25519SignatureMatchesTheRfcVector()
	{
		byte[] secret = Hex("9d61b19deffd5a60ba844af492ec2cc44449c5697b326919703bac031cae7f60");
		byte[] expanded = System.Security.Cryptography.SHA512.HashData(secret);
		expanded[0] &= 0xF8;
		expanded[31] = (byte)((expanded[31] & 0x3F) | 0x40);
		byte[] publicKey = EdwardsMath.Ed25519Public(secret);
		byte[] nonce = System.Security.Cryptography.SHA512.HashData(expanded[32..]);
		CurveMath.ReduceScalar(nonce);
		EdwardsPointExt point = new EdwardsPointExt();
		CurveMath.ScalarMultiplyBase(ref point, nonce);
		byte[] signature = new byte[64];
		CurveMath.EncodePoint(signature, point);
		byte[] input = new byte[64];
		Array.Copy(signature, 0, input, 0, 32);
		Array.Copy(publicKey, 0, input, 32, 32);
		byte[] challenge = System.Security.Cryptography.SHA512.HashData(input);
		CurveMath.ReduceScalar(challenge);
		CurveMath.ComputeSignature(signature, 32, challenge, expanded, nonce);
		Assert.Equal("e5564300c360ac729086e2cc806e828a84877f1eb8e5d974d873e065224901555fb8821590a33bacc61e39701cf9b46bd25bf5f0595bbe24655141438e7a100b", Hex(signature));

		EdwardsPointExt decoded = new EdwardsPointExt();
		Assert.True(CurveMath.DecodePoint(ref decoded, publicKey));
		EdwardsScalar combined = new EdwardsScalar();
		CurveMath.VerifyCombination(ref combined, challenge, decoded, signature[32..]);
		byte[] encoded = new byte[32];
		CurveMath.EncodeCombination(encoded, combined);
		Assert.Equal(Hex(signature[..32]), Hex(encoded));
	}

	[Fact]
	public void Ed448FieldArithmeticIsModuloTheFieldPrime()
	{
		EdFieldVector a = new EdFieldVector();
		a.SetNumeric(EdFieldVector.Prime - 1);
		EdFieldVector b = new EdFieldVector();
		CurveMath.U(b);
		EdFieldVector sum = null;
		CurveMath.wp(ref sum, a, b);
		Assert.Equal(1, CurveMath.Dl(sum));
		EdFieldVector square = null;
		CurveMath.wC(ref square, a);
		Assert.Equal(System.Numerics.BigInteger.One, square.ToNumeric());
		CurveMath.wu(ref sum, b, a);
		Assert.Equal(new System.Numerics.BigInteger(2), sum.ToNumeric());
	}

	[Fact]
	public void CertificateKeysRoundTripTheirPoints()
	{
		CertificateKey key = CertificateKey.GenerateKeyPair(CertificateKey.CurveP256);
		Assert.True(key.IsValid(true));
		CertificateKey copy = new CertificateKey(CertificateKey.CurveP256, key.K(true));
		Assert.Equal(Hex(key.bsc), Hex(copy.bsc));
		CertificateKey ed = CertificateKey.GenerateKeyPair(CertificateKey.CurveEd448);
		Assert.Equal(57, ed.bse.Length);
		Assert.True(ed.IsValid(true));
		Assert.Equal("1.3.101.113", ed.Y());
	}

	[Fact]
	public void KeyContainerDerivesTheDsaPublicValue()
	{
		KeyContainer container = new KeyContainer();
		container.KeyType = 2;
		container.DsaParameters.P = BigIntegerValue.r(23).V();
		container.DsaParameters.Q = BigIntegerValue.r(11).V();
		container.DsaParameters.G = BigIntegerValue.r(4).V();
		container.DsaParameters.X = BigIntegerValue.r(7).V();
		Assert.Equal("8", new BigIntegerValue(1, container.ExportDsaPublic().Y).ToString());
		Assert.True(container.IsComplete());
	}
}
