using System;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class TransferClient2Tests
	{
		[Fact]
		public void BlobRoundTripAgainstAzurite()
		{
			string container = CloudPeer.Name("c");
			byte[] content = Encoding.ASCII.GetBytes("Azure blob content");
			using (TransferClient2 blobs = new TransferClient2(new CloudPeer()))
			{
				// SetDirectory is the account, Execute the access key, SetRootDirectory the
				// container; Flush creates it, WriteRemote uploads, Connect lists, MoveRemote
				// downloads and SetRemoteMode deletes.
				blobs.SetDirectory(CloudPeer.AzureAccount);
				blobs.Execute(CloudPeer.AzureKey);
				blobs.ExecuteCommand("Endpoint=.localhost:10500");
				blobs.SetRootDirectory(container);
				blobs.Flush();
				blobs.SetData(content);
				blobs.WriteRemote("a.txt", 0, 0);
				blobs.Connect();
				Assert.Equal(1, blobs.EntryCount());
				Assert.Equal("a.txt", blobs.GetEntryTarget(0));
				Assert.Equal(content.Length, blobs.GetEntrySize(0));
				blobs.SetData(new byte[0]);
				blobs.MoveRemote("a.txt");
				Assert.Equal(content, blobs.GetData());
				blobs.SetRemoteMode("a.txt", 0);
				blobs.Connect();
				Assert.Equal(0, blobs.EntryCount());
				blobs.Close();
			}
		}

		[Fact]
		public void BlobAboveSimpleUploadLimitGoesUpInBlocks()
		{
			byte[] content = new byte[200003];
			new Random(24).NextBytes(content);
			using (TransferClient2 blobs = new TransferClient2(new CloudPeer()))
			{
				blobs.SetDirectory(CloudPeer.AzureAccount);
				blobs.Execute(CloudPeer.AzureKey);
				blobs.ExecuteCommand("Endpoint=.localhost:10500");
				blobs.ExecuteCommand("SimpleUploadLimit=65536");
				blobs.ExecuteCommand("FragmentSize=65536");
				blobs.SetRootDirectory(CloudPeer.Name("c"));
				blobs.Flush();
				blobs.SetData(content);
				blobs.WriteRemote("big.bin", 0, 0);
				blobs.SetData(new byte[0]);
				blobs.MoveRemote("big.bin");
				Assert.Equal(content, blobs.GetData());
				// A staged block is listed under the id it was given.
				blobs.SetData(content);
				blobs.ResolvePath("staged.bin", "block-1");
				blobs.OpenRemote("staged.bin", 1);
				Assert.Equal("block-1", blobs.GetRuleName(0));
			}
		}

		[Fact]
		public void WrongKeyGetsTheServerError()
		{
			using (TransferClient2 blobs = new TransferClient2(new CloudPeer()))
			{
				blobs.SetDirectory(CloudPeer.AzureAccount);
				blobs.Execute(Convert.ToBase64String(new byte[64]));
				blobs.ExecuteCommand("Endpoint=.localhost:10500");
				blobs.SetRootDirectory(CloudPeer.Name("c"));
				CryptoException error = Assert.Throws<CryptoException>(() => blobs.Flush());
				Assert.Contains("AuthorizationFailure", error.Message);
			}
		}
	}
}
