using System.IO;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class TransferClientTests
	{
		/// <summary>
		/// Rename makes a folder (the bucket or container), Abort uploads the local file named by
		/// SetSignature to the remote file named by SetSubject, Open downloads it, SetIssuer changes
		/// the remote directory and Disconnect lists it, Connect deletes a file and DeleteItem
		/// removes the folder.
		/// </summary>
		private static void RoundTrip(TransferClient client, string folder)
		{
			string local = Path.GetTempFileName();
			string copy = local + ".copy";
			byte[] content = Encoding.ASCII.GetBytes("multi-provider content");
			File.WriteAllBytes(local, content);
			try
			{
				client.Rename(folder);
				client.SetSignature(local);
				client.SetSubject(folder + "/a.txt");
				client.Abort();
				client.SetSignature(copy);
				client.Open();
				Assert.Equal(content, File.ReadAllBytes(copy));
				// The remote file is also the listing's name mask, so it is cleared to list all.
				client.SetSubject("");
				client.SetIssuer(folder);
				client.Disconnect();
				Assert.Equal(1, client.GetItemCount());
				Assert.Equal("a.txt", client.GetItemName(0));
				Assert.Equal(content.Length, client.GetItemSize(0));
				client.SetIssuer("/");
				client.Connect(folder + "/a.txt");
				client.SetIssuer(folder);
				client.Disconnect();
				Assert.Equal(0, client.GetItemCount());
				client.SetIssuer("/");
				client.DeleteItem(folder);
			}
			finally
			{
				File.Delete(local);
				File.Delete(copy);
			}
		}

		[Fact]
		public void AmazonS3ProviderAgainstS3rver()
		{
			using (TransferClient client = new TransferClient())
			{
				// SetUsername is the access key and SetProxyPassword the secret.
				client.SetStorageProviderId(0);
				client.SetUsername(CloudPeer.S3Key);
				client.SetProxyPassword(CloudPeer.S3Key);
				client.QueryServer("URL=" + CloudPeer.S3Url);
				client.QueryServer("UseVirtualHosting=false");
				RoundTrip(client, "/" + CloudPeer.Name("b"));
			}
		}

		[Fact]
		public void DeletingABucketEmptiesEveryListingPage()
		{
			string folder = "/" + CloudPeer.Name("b");
			string local = Path.GetTempFileName();
			File.WriteAllBytes(local, Encoding.ASCII.GetBytes("paged"));
			try
			{
				using (TransferClient client = new TransferClient())
				{
					client.SetStorageProviderId(0);
					client.SetUsername(CloudPeer.S3Key);
					client.SetProxyPassword(CloudPeer.S3Key);
					client.QueryServer("URL=" + CloudPeer.S3Url);
					client.QueryServer("UseVirtualHosting=false");
					// One object a listing page, so the three objects span three pages (s3rver
					// pages only the legacy listing).
					client.QueryServer("UseLegacyListObjectsAPI=true");
					client.QueryServer("MaxObjects=1");
					client.Rename(folder);
					client.SetSignature(local);
					foreach (string name in new[] { "a.txt", "b.txt", "c.txt" })
					{
						client.SetSubject(folder + "/" + name);
						client.Abort();
					}
					client.SetSubject("");
					client.DeleteItem(folder);
				}
			}
			finally
			{
				File.Delete(local);
			}
		}

		[Fact]
		public void ResumedDownloadIntoAStreamIsAccepted()
		{
			string folder = "/" + CloudPeer.Name("b");
			string local = Path.GetTempFileName();
			File.WriteAllBytes(local, Encoding.ASCII.GetBytes("resumed content"));
			try
			{
				using (TransferClient client = new TransferClient())
				{
					client.SetStorageProviderId(0);
					client.SetUsername(CloudPeer.S3Key);
					client.SetProxyPassword(CloudPeer.S3Key);
					client.QueryServer("URL=" + CloudPeer.S3Url);
					client.QueryServer("UseVirtualHosting=false");
					client.Rename(folder);
					client.SetSignature(local);
					client.SetSubject(folder + "/a.txt");
					client.Abort();
					// A stream as target clears the local file; SetTotalBytes is the StartByte. No
					// local file has to exist for a resume into a stream.
					client.Send(new MemoryStream());
					client.SetTotalBytes(8);
					client.Open();
				}
			}
			finally
			{
				File.Delete(local);
			}
		}

		[Fact]
		public void AzureBlobProviderAgainstAzurite()
		{
			using (TransferClient client = new TransferClient(new CloudPeer()))
			{
				// SetUsername is the access key and SetPassword the account.
				client.SetStorageProviderId(6);
				client.SetUsername(CloudPeer.AzureKey);
				client.SetPassword(CloudPeer.AzureAccount);
				client.QueryServer("Endpoint=.localhost:10500");
				RoundTrip(client, "/" + CloudPeer.Name("c"));
			}
		}

		[Fact]
		public void AzureFileProviderAgainstStandIn()
		{
			using (TransferClient client = new TransferClient(new CloudPeer()))
			{
				// Provider 11 is the Azure Files client; SetUsername is the access key and
				// SetPassword the account, as for blobs.
				client.SetStorageProviderId(11);
				client.SetUsername(CloudPeer.AzureKey);
				client.SetPassword(CloudPeer.AzureAccount);
				client.QueryServer("Endpoint=.localhost:10617");
				RoundTrip(client, "/" + CloudPeer.Name("s"));
			}
		}

		[Fact]
		public void WebHdfsProviderAgainstStandIn()
		{
			using (TransferClient client = new TransferClient())
			{
				// Provider 10 is the WebHDFS client; SetRealm is its base URL and SetProxyDomain
				// the user name.
				client.SetStorageProviderId(10);
				client.SetRealm("http://127.0.0.1:10611");
				client.SetProxyDomain("hdfs");
				RoundTrip(client, "/" + CloudPeer.Name("d"));
			}
		}

		[Fact]
		public void BackblazeB2ProviderThroughTunnelToStandIn()
		{
			using (TransferClient client = new TransferClient(new CloudPeer()))
			{
				// Provider 12 is the B2 client; SetDomain is its application key id and
				// SetHostname the key. The authorization host is fixed, so the firewall setting
				// (type 1, an HTTP CONNECT tunnel) leads to the stand-in.
				client.SetStorageProviderId(12);
				client.SetDomain("0011cloudtest");
				client.SetHostname("K001cloudtestsecret");
				client.SetProxyTypeId(1);
				client.SetProxyAddress("127.0.0.1");
				client.SetProxyPort(10616);
				RoundTrip(client, "/" + CloudPeer.Name("b"));
			}
		}
	}
}
