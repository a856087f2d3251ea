using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ixvazo;
using Org.BouncyCastle.Asn1;
using Xunit;

namespace Security.Tests
{
	public class KeyStoreFacadeTests
	{
		[Fact]
		public void SelfSignedCaSignsARequestIssuedUnderIt()
		{
			using (KeyStoreFacade store = new KeyStoreFacade())
			{
				store.SetSerializedType(KeyStoreFacade.PfxBlob);
				store.SetNamedValue("CN=Test CA", 1);
				X509Certificate2 ca = X509CertificateLoader.LoadCertificate(store.GetKeyBytes());
				string csr = store.GetKeyPair("CN=Leaf", "");
				string signed = store.ReadKeyText(Encoding.ASCII.GetBytes(csr), 5);
				X509Certificate2 leaf = X509Certificate2.CreateFromPem(signed);

				Assert.Equal("CN=Test CA", ca.Subject);
				// With store type PFXBLOB the created certificate and its key are kept as PFX bytes.
				X509Certificate2 pfx = X509CertificateLoader.LoadPkcs12(store.GetSerializedKeys(), "");
				Assert.True(pfx.HasPrivateKey);
				Assert.Equal(ca.Thumbprint, pfx.Thumbprint);
				Assert.Equal("CN=Leaf", leaf.Subject);
				Assert.Equal("CN=Test CA", leaf.Issuer);
				Assert.Equal("05", leaf.SerialNumber);
				// The CA certificate carries no basic constraints, so the signature is checked directly.
				new Org.BouncyCastle.X509.X509Certificate(leaf.RawData).Verify(new Org.BouncyCastle.X509.X509Certificate(ca.RawData).GetPublicKey());
			}
		}

		[Fact]
		public void RequestSummaryShowsVersionAndKeySize()
		{
			using (KeyStoreFacade store = new KeyStoreFacade())
			using (RSA key = RSA.Create(2048))
			{
				string csr = new CertificateRequest("CN=Host", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSigningRequestPem();
				string summary = store.GetKeyValueFor(csr);
				Assert.Contains("Version: 0 (0x0)", summary);
				Assert.Contains("Public-Key: (2048 bit)", summary);
			}
		}

		[Fact]
		public void AltNamesPastDirectoryAndOtherNamesAreRead()
		{
			using (RSA key = RSA.Create(2048))
			{
				CertificateRequest request = new CertificateRequest("CN=Host", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				Org.BouncyCastle.Asn1.X509.GeneralNames names = new Org.BouncyCastle.Asn1.X509.GeneralNames(new[]
				{
					new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.OtherName, new Org.BouncyCastle.Asn1.DerSequence(new Org.BouncyCastle.Asn1.DerObjectIdentifier("1.3.6.1.5.5.7.8.9"), new Org.BouncyCastle.Asn1.DerTaggedObject(true, 0, new Org.BouncyCastle.Asn1.DerUtf8String("user@example.com")))),
					new Org.BouncyCastle.Asn1.X509.GeneralName(new Org.BouncyCastle.Asn1.X509.X509Name("CN=Directory")),
					new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.DnsName, "www.example.com")
				});
				request.CertificateExtensions.Add(new X509Extension("2.5.29.17", names.GetDerEncoded(), false));
				X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));

				CertificateManager2 manager = new CertificateManager2(certificate.RawData);
				Assert.EndsWith("dns:www.example.com", manager.GetSubjectAltNamesText());
				Assert.Equal("www.example.com", manager.GetSubjectAltNames().Split(", ")[^1]);
			}
		}

		[Fact]
		public void CertificateSignaturesOfRsaAndDsaIssuersVerify()
		{
			using (RSA key = RSA.Create(2048))
			{
				X509Certificate2 rsa = new CertificateRequest("CN=Rsa", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
				Assert.True(CertificateEncoding.VerifyCertificateSignature(rsa.RawData, rsa.RawData));
			}
			Org.BouncyCastle.Crypto.Generators.DsaParametersGenerator parameters = new Org.BouncyCastle.Crypto.Generators.DsaParametersGenerator();
			parameters.Init(1024, 80, new Org.BouncyCastle.Security.SecureRandom());
			Org.BouncyCastle.Crypto.Generators.DsaKeyPairGenerator generator = new Org.BouncyCastle.Crypto.Generators.DsaKeyPairGenerator();
			generator.Init(new Org.BouncyCastle.Crypto.Parameters.DsaKeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), parameters.GenerateParameters()));
			Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
			Org.BouncyCastle.X509.X509V3CertificateGenerator builder = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
			builder.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.One);
			builder.SetIssuerDN(new Org.BouncyCastle.Asn1.X509.X509Name("CN=Dsa"));
			builder.SetSubjectDN(new Org.BouncyCastle.Asn1.X509.X509Name("CN=Dsa"));
			builder.SetNotBefore(DateTime.UtcNow.AddDays(-1));
			builder.SetNotAfter(DateTime.UtcNow.AddDays(1));
			builder.SetPublicKey(pair.Public);
			// Several signatures, so r or s shorter than q and with the top bit set both occur.
			for (int i = 0; i < 8; i++)
			{
				byte[] dsa = builder.Generate(new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory("SHA1WITHDSA", pair.Private)).GetEncoded();
				Assert.True(CertificateEncoding.VerifyCertificateSignature(dsa, dsa));
			}
		}

		[Fact]
		public void Pkcs7BundleStartingAtTheIntermediateKeepsTheLeaf()
		{
			using (RSA rootKey = RSA.Create(2048))
			using (RSA midKey = RSA.Create(2048))
			using (RSA leafKey = RSA.Create(2048))
			{
				DateTimeOffset from = DateTimeOffset.UtcNow.AddDays(-1);
				DateTimeOffset to = DateTimeOffset.UtcNow.AddDays(1);
				CertificateRequest rootRequest = new CertificateRequest("CN=Root", rootKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				rootRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
				X509Certificate2 root = rootRequest.CreateSelfSigned(from, to);
				CertificateRequest midRequest = new CertificateRequest("CN=Mid", midKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				midRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
				X509Certificate2 mid = midRequest.Create(root, from, to, new byte[] { 2 }).CopyWithPrivateKey(midKey);
				X509Certificate2 leaf = new CertificateRequest("CN=Leaf", leafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).Create(mid, from, to, new byte[] { 3 });
				byte[] bundle = new X509Certificate2Collection(new[] { mid, leaf, root }).Export(X509ContentType.Pkcs7);

				Pkcs7CertificateStore store = new Pkcs7CertificateStore();
				store.OpenStore(12, bundle, "");
				Assert.Equal(leaf.RawData, store.FindBySubjectKey("CN=Leaf", new byte[0]).GetPayload());
			}
		}

		[Fact]
		public void ExtensionListWithAnIndefiniteLengthEntryDecodes()
		{
			// A definite-length list whose first extension uses BER indefinite length.
			byte[] data = Convert.FromHexString("301C" + "3080" + "0603551D0F" + "0403030201" + "0000" + "300C" + "0603551D13" + "04053003010100");
			ExtensionList list = new ExtensionList();
			list.DecodeComplete(data);
			Assert.Equal(2, list.ChildCount());
			Assert.Equal("2.5.29.19", ((Extension)list.GetChild(1)).ExtensionId.objectId);
		}

		[Fact]
		public void ExtendedCertificateUnderContextTagZeroDecodesAndEncodesAgain()
		{
			using (RSA key = RSA.Create(2048))
			{
				X509Certificate2 certificate = new CertificateRequest("CN=Extended", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
				// ExtendedCertificate (info: version, certificate, attributes; signature algorithm;
				// signature) as the [0] choice of ExtendedCertificateOrCertificate.
				Org.BouncyCastle.Asn1.DerSequence info = new Org.BouncyCastle.Asn1.DerSequence(new Org.BouncyCastle.Asn1.DerInteger(0), Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(certificate.RawData), new Org.BouncyCastle.Asn1.DerSet(new Org.BouncyCastle.Asn1.Cms.Attribute(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.Pkcs9AtFriendlyName, new Org.BouncyCastle.Asn1.DerSet(new Org.BouncyCastle.Asn1.DerBmpString("extended")))));
				Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier algorithm = new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.Sha256WithRsaEncryption, Org.BouncyCastle.Asn1.DerNull.Instance);
				byte[] data = new Org.BouncyCastle.Asn1.DerTaggedObject(false, 0, new Org.BouncyCastle.Asn1.DerSequence(info, algorithm, new Org.BouncyCastle.Asn1.DerBitString(new byte[] { 1, 2, 3 }))).GetEncoded();

				CertificateChoice choice = new CertificateChoice();
				choice.DecodeComplete(data);
				Assert.Null(choice.Certificate);
				Assert.Equal(certificate.RawData, choice.ExtendedCertificate.CertificateEntry.CertificateBody.GetEncoded());
				Assert.Equal(data, choice.GetEncoded());
			}
		}

		[Fact]
		public void RsaModulusOfALoadedPfxIsTheKeys()
		{
			CertificateManager2 manager = new CertificateManager2(3, SmimeTestCertificates.Pfx(SmimeTestCertificates.Bob), SmimeTestCertificates.Password, "*");
			// The value is signed, so a leading zero byte keeps the top bit clear.
			Assert.Equal(SmimeTestCertificates.Bob.GetRSAPublicKey().ExportParameters(false).Modulus, manager.GetRsaModulus()[1..]);
		}

		[Fact]
		public void SignatureAlgorithmOidStaysAtItsArrayAfterACollection()
		{
			byte[] oid = Encoding.ASCII.GetBytes("1.2.840.113549.1.1.11\0");
			nsoftware.Sys.Internal.Public.CERT_INFO info = default;
			CertificateHelper.SetSignatureAlgorithmOid(oid, ref info);
			GC.Collect();
			// pszObjId is the first field of the algorithm identifier.
			Assert.Equal(System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(oid, 0),
				System.Runtime.CompilerServices.Unsafe.As<nsoftware.Sys.Internal.Public.CRYPT_ALGORITHM_IDENTIFIER, IntPtr>(ref info.SignatureAlgorithm));
		}

		// Store type 22 is a BCFKS blob. Its second entry's certificate comes third, after the
		// first entry's chain.
		[Fact]
		public void BcfksKeyOfTheEntrySelectedBySubjectIsLoaded()
		{
			using (RSA caKey = RSA.Create(2048))
			using (RSA aKey = RSA.Create(2048))
			using (RSA bKey = RSA.Create(2048))
			{
				DateTimeOffset from = DateTimeOffset.UtcNow.AddDays(-1);
				DateTimeOffset to = DateTimeOffset.UtcNow.AddDays(1);
				CertificateRequest caRequest = new CertificateRequest("CN=CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
				X509Certificate2 ca = caRequest.CreateSelfSigned(from, to);
				X509Certificate2 a = new CertificateRequest("CN=A", aKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).Create(ca, from, to, new byte[] { 2 });
				X509Certificate2 b = new CertificateRequest("CN=B", bKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(from, to);

				CertificateManager2 manager = new CertificateManager2(22, Bcfks("pw", (aKey, new[] { a, ca }), (bKey, new[] { b })), "pw", "CN=B");
				using (RSA exported = RSA.Create())
				{
					exported.ImportFromPem(manager.GetPrivateKeyPem());
					Assert.Equal(bKey.ExportParameters(false).Modulus, exported.ExportParameters(false).Modulus);
				}
			}
		}

		// A BCFKS store as Bouncy Castle writes it: PBKDF2 with HMAC-SHA512, AES-CCM, and an
		// HMAC-SHA512 check over the encrypted store data.
		private static byte[] Bcfks(string password, params (RSA Key, X509Certificate2[] Chain)[] entries)
		{
			DerSequence hmac = new DerSequence(new DerObjectIdentifier("1.2.840.113549.2.11"), DerNull.Instance);
			DerSequence pbkdf2 = new DerSequence(new DerObjectIdentifier("1.2.840.113549.1.5.12"), new DerSequence(new DerOctetString(new byte[16]), new DerInteger(1024), new DerInteger(32), hmac));
			byte[] Key(string purpose) => Rfc2898DeriveBytes.Pbkdf2(BcfksKeyStoreReader.ToUtf16Bytes(password).Concat(BcfksKeyStoreReader.ToUtf16Bytes(purpose)).ToArray(), new byte[16], 1024, HashAlgorithmName.SHA512, 32);
			DerSequence Encrypt(string purpose, byte[] data)
			{
				byte[] cipher = new byte[data.Length + 16];
				using (AesCcm aes = new AesCcm(Key(purpose)))
				{
					aes.Encrypt(new byte[12], data, cipher.AsSpan(0, data.Length), cipher.AsSpan(data.Length));
				}
				DerSequence ccm = new DerSequence(new DerObjectIdentifier("2.16.840.1.101.3.4.1.47"), new DerSequence(new DerOctetString(new byte[12]), new DerInteger(16)));
				return new DerSequence(new DerSequence(new DerObjectIdentifier("1.2.840.113549.1.5.13"), new DerSequence(pbkdf2, ccm)), new DerOctetString(cipher));
			}
			DerGeneralizedTime now = new DerGeneralizedTime(DateTime.UtcNow);
			// Each entry is type 1, a private key with its chain.
			Asn1Encodable[] objects = entries.Select(entry => new DerSequence(new DerInteger(1), new DerUtf8String(entry.Chain[0].Subject), now, now,
				new DerOctetString(new DerSequence(Encrypt("PRIVATE_KEY_ENCRYPTION", entry.Key.ExportPkcs8PrivateKey()), new DerSequence(entry.Chain.Select(c => Asn1Object.FromByteArray(c.RawData)).ToArray())).GetEncoded()))).ToArray();
			DerSequence storeData = Encrypt("STORE_ENCRYPTION", new DerSequence(new DerInteger(1), hmac, now, now, new DerSequence(objects)).GetEncoded());
			byte[] mac = HMACSHA512.HashData(Key("INTEGRITY_CHECK"), storeData.GetEncoded());
			return new DerSequence(storeData, new DerSequence(hmac, pbkdf2, new DerOctetString(mac))).GetEncoded();
		}

		// Store type 3 is a PFX blob; here its key sits in a plain (not shrouded) key bag.
		[Fact]
		public void KeyOfAPlainKeyBagIsExportedAsPem()
		{
			using (RSA key = RSA.Create(2048))
			using (X509Certificate2 certificate = new CertificateRequest("CN=Plain", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
				.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)))
			{
				System.Security.Cryptography.Pkcs.Pkcs9LocalKeyId id = new System.Security.Cryptography.Pkcs.Pkcs9LocalKeyId(new byte[] { 1 });
				System.Security.Cryptography.Pkcs.Pkcs12SafeContents contents = new System.Security.Cryptography.Pkcs.Pkcs12SafeContents();
				contents.AddCertificate(certificate).Attributes.Add(id);
				contents.AddKeyUnencrypted(key).Attributes.Add(id);
				System.Security.Cryptography.Pkcs.Pkcs12Builder builder = new System.Security.Cryptography.Pkcs.Pkcs12Builder();
				builder.AddSafeContentsUnencrypted(contents);
				builder.SealWithMac("pw", HashAlgorithmName.SHA1, 2048);

				CertificateManager2 manager = new CertificateManager2(3, builder.Encode(), "pw", "*");
				using (RSA exported = RSA.Create())
				{
					exported.ImportFromPem(manager.GetPrivateKeyPem());
					Assert.Equal(key.ExportParameters(true).D, exported.ExportParameters(true).D);
				}
			}
		}
	}
}
