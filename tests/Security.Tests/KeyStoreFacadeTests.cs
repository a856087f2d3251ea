using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Ixvazo;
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
	}
}
