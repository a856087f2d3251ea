using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// The S3-compatible provider variants, each through its own core against s3rver.
	/// </summary>
	public class S3ClientBaseTests
	{
		private static void RoundTrip<TBucket, TObject, TPart>(S3ClientBase<TBucket, TObject, TPart> s3)
			where TBucket : ExchangeIdentity where TObject : TransferOptions where TPart : MessageEnvelope
		{
			string bucket = CloudPeer.Name("v");
			byte[] content = Encoding.ASCII.GetBytes("S3 variant content");
			// ApplyConfig(string) is the access key; SetEncryptionIV the bucket name.
			s3.ApplyConfig(CloudPeer.S3Key);
			s3.SetSecretAccessKey(CloudPeer.S3Key);
			((SecurityProvider)s3).ApplyConfig("URL=" + CloudPeer.S3Url);
			((SecurityProvider)s3).ApplyConfig("UseVirtualHosting=false");
			s3.SetEncryptionIV(bucket);
			s3.CreateBucket();
			s3.WriteRecordedData(content);
			s3.PutObject("a.txt");
			s3.ListObjects();
			TransferOptions listed = (TransferOptions)Assert.Single(s3.GetObjectEntries());
			Assert.Equal("a.txt", listed.GetSecondLabel());
			Assert.Equal(content.Length, listed.GetSizeLimit());
			s3.WriteRecordedData(new byte[0]);
			s3.DownloadObject("a.txt");
			Assert.Equal(content, s3.GetContentBytes());
			s3.DeleteObject("a.txt");
			s3.DeleteBucket();
		}

		[Fact]
		public void AmazonS3StorageClassConfig()
		{
			RoundTrip(new S3StorageClassConfig(new object(), new object()));
		}

		[Fact]
		public void IbmConfigForwarder()
		{
			RoundTrip(new ConfigForwarder(new object(), new object()));
		}

		[Fact]
		public void LinodeBufferedConfigForwarder()
		{
			RoundTrip(new BufferedConfigForwarder(new object(), new object()));
		}

		[Fact]
		public void WasabiTransferSession2()
		{
			RoundTrip(new TransferSession2(new object(), new object()));
		}

		[Fact]
		public void ClonedBucketEntryChangesAlone()
		{
			// The parts are the bucket's name, creation date, owner id and owner name.
			ExchangeIdentity bucket = new ExchangeIdentity("photos", "2024-03-05T12:30:00.000Z", "id-1", "alice");
			ExchangeIdentity copy = (ExchangeIdentity)bucket.Clone();
			copy.SetFirstPart("backups");
			copy.SetFourthPart("bob");
			Assert.Equal("photos", bucket.GetFirstPart());
			Assert.Equal("alice", bucket.GetFourthPart());
		}
	}
}
