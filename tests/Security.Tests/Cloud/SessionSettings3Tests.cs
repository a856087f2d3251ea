using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SessionSettings3Tests
	{
		private static int Find(SessionSettings3 drive, string id)
		{
			for (int index = 0; index < drive.GetResourceCount(); index++)
			{
				if (drive.GetResourceId(index) == id)
				{
					return index;
				}
			}
			return -1;
		}

		[Fact]
		public void DriveRoundTripAgainstStandIn()
		{
			byte[] content = Encoding.ASCII.GetBytes("Drive file content");
			using (SessionSettings3 drive = new SessionSettings3(new CloudPeer()))
			{
				// UploadFile takes the name and the MIME type of the data set by SetUploadData and
				// returns the new id; ListResources lists, DeletePermission downloads by id into
				// GetUploadData and DeleteResource deletes.
				drive.Config("HostName=https://drive.localhost:10613");
				drive.SetAuthorization("Bearer stand-in-token");
				drive.SetUploadData(content);
				string id = drive.UploadFile("a.txt", "text/plain");
				drive.ListResources();
				int index = Find(drive, id);
				Assert.Equal("a.txt", drive.GetResourceName(index));
				Assert.Equal(content.Length, drive.GetResourceSize(index));
				drive.SetUploadData(new byte[0]);
				drive.DeletePermission(id, "");
				Assert.Equal(content, drive.GetUploadData());
				drive.DeleteResource(id);
				drive.ListResources();
				Assert.Equal(-1, Find(drive, id));
			}
		}

		[Fact]
		public void ListedCopyRequiresWriterPermissionIsKeptAsSent()
		{
			using (LoopbackHttpServer server = new LoopbackHttpServer(context => LoopbackHttpServer.Reply(context, 200, "application/json",
				"{\"kind\": \"drive#fileList\", \"files\": [{\"kind\": \"drive#file\", \"id\": \"f1\", \"name\": \"a.txt\", \"mimeType\": \"text/plain\", \"copyRequiresWriterPermission\": true}]}")))
			using (SessionSettings3 drive = new SessionSettings3(new CloudPeer()))
			{
				drive.Config("HostName=" + server.Url(""));
				drive.SetAuthorization("Bearer stand-in-token");
				drive.ListResources();
				Assert.True(drive.GetResourceCopyRequiresWriterPermission(Find(drive, "f1")));
			}
		}
	}
}
