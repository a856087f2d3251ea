using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class ClientSettings3Tests
	{
		[Fact]
		public void DropboxRoundTripThroughTunnelToStandIn()
		{
			string folder = "/" + CloudPeer.Name("x");
			byte[] content = Encoding.ASCII.GetBytes("Dropbox file content");
			using (ClientSettings3 dropbox = new ClientSettings3(new CloudPeer()))
			{
				// The API hosts are fixed, so the client's own firewall setting (type 1, an HTTP
				// CONNECT tunnel) leads to the stand-in. SetLabel is the authorization header;
				// GetRemoteText uploads the data set by SetBinaryData, DownloadFile lists a folder,
				// RemoveDirectory downloads into GetBinaryData and DeleteRemoteFile deletes.
				dropbox.SetProxyType(1);
				dropbox.SetProxyHost("127.0.0.1");
				dropbox.SetProxyPort(10614);
				dropbox.SetLabel("Bearer stand-in-token");
				dropbox.SetBinaryData(content);
				dropbox.GetRemoteText(folder + "/a.txt");
				dropbox.DownloadFile(folder);
				Assert.Equal(1, dropbox.GetRuleCount());
				Assert.Equal("a.txt", dropbox.GetRuleTarget(0));
				Assert.Equal(content.Length, dropbox.GetRuleLimit(0));
				dropbox.SetBinaryData(new byte[0]);
				dropbox.RemoveDirectory(folder + "/a.txt");
				Assert.Equal(content, dropbox.GetBinaryData());
				dropbox.DeleteRemoteFile(folder + "/a.txt");
				dropbox.DownloadFile(folder);
				Assert.Equal(0, dropbox.GetRuleCount());
			}
		}
	}
}
