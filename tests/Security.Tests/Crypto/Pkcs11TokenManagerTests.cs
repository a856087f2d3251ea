using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// Against the SoftHSM token that .ci/servers/07-softhsm.sh initialises: label security-test,
	/// user PIN 1234, an RSA key pair with its certificate under id 01.
	/// </summary>
	public class Pkcs11TokenManagerTests
	{
		private const string Module = "/usr/lib/softhsm/libsofthsm2.so";

		[DllImport("libc", EntryPoint = "setenv")]
		private static extern int SetNativeEnvironment(string name, string value, int overwrite);

		static Pkcs11TokenManagerTests()
		{
			// SoftHSM reads its configuration, which names the token folder, from the process
			// environment.
			SetNativeEnvironment("SOFTHSM2_CONF", "/tmp/security-ci/softhsm/softhsm2.conf", 1);
		}

		[Fact]
		public void TokenCertificateIsListedThroughTheKeyStore()
		{
			X509Certificate2 expected = X509CertificateLoader.LoadCertificateFromFile("/tmp/security-ci/softhsm/cert.der");
			using (KeyStoreFacade store = new KeyStoreFacade())
			{
				// Store type 20 is a PKCS#11 token: the store text is the module path and the store
				// password the user PIN; GetKeyChecksum lists the store.
				store.SetSerializedType(20);
				store.SetSerializedText(Module);
				store.SetSerializedLabel("1234");
				// One line a key: subject, name, serial and whether the token holds its private key.
				string[] entry = store.GetKeyChecksum().TrimEnd().Split('\t');
				Assert.Equal(expected.SubjectName.Decode(X500DistinguishedNameFlags.None), entry[0]);
				Assert.Equal(expected.SerialNumber, entry[2]);
				Assert.Equal("True", entry[3]);
			}
		}

		[Fact]
		public void TokenKeySignsAsTheCertificateVerifies()
		{
			X509Certificate2 expected = X509CertificateLoader.LoadCertificateFromFile("/tmp/security-ci/softhsm/cert.der");
			byte[] hash = SHA256.HashData(Encoding.ASCII.GetBytes("signed on the token"));
			Pkcs11TokenManager token = new Pkcs11TokenManager(null, new object());
			try
			{
				// As SshClient2 does: a listed entry is loaded again, which logs in and selects its
				// key; the default mechanism is CKM_RSA_PKCS over the DigestInfo.
				token.ScanAllSlots(Module, "1234");
				token.LoadCertificate((CertificateManager2)token.GetKeyList().Get(0));
				token.SetInputData(Convert.FromHexString("3031300D060960864801650304020105000420").Concat(hash).ToArray());
				token.Sign();
				// GetSyncLock reads the output.
				Assert.True(expected.GetRSAPublicKey().VerifyHash(hash, token.GetSyncLock(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
			}
			finally
			{
				token.Dispose();
			}
		}
	
		[Fact]
		public void CertificateBesideATokenIdentityIsFoundBySubject()
		{
			Pkcs11TokenManager token = new Pkcs11TokenManager(null, new object());
			string identity;
			try
			{
				token.ScanAllSlots(Module, "1234");
				// The module path and the token's "SECURITY KEY" block.
				identity = Encoding.ASCII.GetString(((CertificateManager2)token.GetKeyList().Get(0)).GetCertData());
			}
			finally
			{
				token.Dispose();
			}
			string other = As2Sender2Tests.MakeCertificate("CN=Other").ExportCertificatePem();
			// Two entries: CertificateStore2 matches the subject over the token's certificate and the
			// other one.
			CertificateManager2 certificate = new CertificateManager2(20, identity + "\n" + other, "1234", "CN=Other");
			Assert.Equal("CN=Other", certificate.GetSubjectNameText());
		}
	}
}
