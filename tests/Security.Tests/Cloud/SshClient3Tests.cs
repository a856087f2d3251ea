using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SshClient3Tests
	{
		[Fact]
		public void OneDriveRoundTripAgainstGraphStandIn()
		{
			string folder = CloudPeer.Name("f");
			byte[] content = Encoding.ASCII.GetBytes("OneDrive item content");
			using (SshClient3 drive = new SshClient3(new CloudPeer()))
			{
				// SetUserName is the authorization header and SetLocalDirectory the remote path;
				// ReadLine uploads the data set by SetPrivateKeyData under it, Rekey lists it,
				// Disconnect downloads into GetPrivateKeyData and Connect deletes.
				drive.SendEncryptedText("Endpoint=https://graph.localhost:10612");
				drive.SetUserName("Bearer stand-in-token");
				drive.SetLocalDirectory(folder);
				drive.SetPrivateKeyData(content);
				drive.ReadLine("a.txt");
				drive.Rekey();
				Assert.Equal(1, drive.GetRemoteFilterCount());
				Assert.Equal("a.txt", drive.GetRemoteFilterPrefix(0));
				drive.SetLocalDirectory(folder + "/a.txt");
				drive.SetPrivateKeyData(new byte[0]);
				drive.Disconnect();
				Assert.Equal(content, drive.GetPrivateKeyData());
				drive.Connect();
				drive.SetLocalDirectory(folder);
				drive.Rekey();
				Assert.Equal(0, drive.GetRemoteFilterCount());
			}
		}
	}
}
