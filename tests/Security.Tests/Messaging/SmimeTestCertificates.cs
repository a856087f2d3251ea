using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MimeKit.Cryptography;

namespace Security.Tests
{
	/// <summary>Self-signed RSA certificates for the S/MIME mail tests: the signer (bob) and the recipient (alice).</summary>
	internal static class SmimeTestCertificates
	{
		public const string Password = "test";
		public static readonly X509Certificate2 Bob = Create("bob");
		public static readonly X509Certificate2 Alice = Create("alice");

		private static X509Certificate2 Create(string user)
		{
			using (RSA key = RSA.Create(2048))
			{
				CertificateRequest request = new CertificateRequest("CN=" + user + ", E=" + user + "@localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
				return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx, Password), Password, X509KeyStorageFlags.Exportable);
			}
		}

		/// <summary>A MimeKit S/MIME context (the reference) that holds both certificates and alice's private key.</summary>
		public static TemporarySecureMimeContext Context()
		{
			TemporarySecureMimeContext context = new TemporarySecureMimeContext();
			context.Import(new System.IO.MemoryStream(Pfx(Alice)), Password);
			context.Import(new System.IO.MemoryStream(Pfx(Bob)), Password);
			return context;
		}

		public static byte[] Pfx(X509Certificate2 certificate)
		{
			return certificate.Export(X509ContentType.Pfx, Password);
		}
	}
}
