using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class TransferSettingsTests
	{
		[Fact]
		public void GcsObjectRoundTripWithHmacKeysAgainstStandIn()
		{
			string bucket = CloudPeer.Name("g");
			byte[] content = Encoding.ASCII.GetBytes("GCS object content");
			using (TransferSettings gcs = new TransferSettings())
			{
				// ResolveValue takes the client's settings (the stand-in checks the GOOG4-HMAC
				// signature made with these HMAC keys); SetPassword is the bucket.
				// ConnectSession creates it, SetRemoteRoot uploads, CloseSession lists,
				// SetSessionName downloads, SetRemoteWorkingDirectory deletes the object and
				// DisconnectSession the bucket.
				gcs.ResolveValue("AccessKey=GOOG1CLOUDTEST");
				gcs.ResolveValue("SecretKey=cloud-test-secret");
				gcs.ResolveValue("URL=http://127.0.0.1:10610");
				gcs.ResolveValue("UseVirtualHosting=false");
				gcs.SetPassword(bucket);
				gcs.ConnectSession();
				gcs.SetContentBytes(content);
				gcs.SetRemoteRoot("a.txt");
				gcs.CloseSession();
				Assert.Equal(1, gcs.GetGrantCount());
				Assert.Equal("a.txt", gcs.GetGrantType(0));
				Assert.Equal(content.Length, gcs.GetGrantSize(0));
				gcs.SetContentBytes(new byte[0]);
				gcs.SetSessionName("a.txt");
				Assert.Equal(content, gcs.GetContentBytes());
				gcs.SetRemoteWorkingDirectory("a.txt");
				gcs.CloseSession();
				Assert.Equal(0, gcs.GetGrantCount());
				gcs.DisconnectSession();
			}
		}

		[Fact]
		public void WrongHmacSecretGetsTheServerError()
		{
			using (TransferSettings gcs = new TransferSettings())
			{
				gcs.ResolveValue("AccessKey=GOOG1CLOUDTEST");
				gcs.ResolveValue("SecretKey=not-the-secret");
				gcs.ResolveValue("URL=http://127.0.0.1:10610");
				gcs.ResolveValue("UseVirtualHosting=false");
				gcs.SetPassword(CloudPeer.Name("g"));
				CryptoException error = Assert.Throws<CryptoException>(() => gcs.ConnectSession());
				Assert.Contains("SignatureDoesNotMatch", error.Message);
			}
		}
	}
}
