using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class ConnectionProfileTests
	{
		private static int Find(ConnectionProfile box, string id)
		{
			for (int index = 0; index < box.GetContactCount(); index++)
			{
				if (box.GetContactZip(index) == id)
				{
					return index;
				}
			}
			return -1;
		}

		[Fact]
		public void BoxRoundTripThroughTunnelToStandIn()
		{
			string name = CloudPeer.Name("n") + ".txt";
			byte[] content = Encoding.ASCII.GetBytes("Box file content");
			using (ConnectionProfile box = new ConnectionProfile(new CloudPeer()))
			{
				// The API hosts are fixed, so the client's own firewall setting (type 1, an HTTP
				// CONNECT tunnel) leads to the stand-in. SetTitle is the authorization header;
				// CompareIgnoreCase uploads the data set by SetPayload into a folder (the root when
				// empty) and returns the "f:" id, RunList lists a folder, RunRequest downloads into
				// GetPayload and RunCommand deletes.
				box.SetProxyTypeValue(1);
				box.SetProxyAccount("127.0.0.1");
				box.SetProxyPort(10615);
				box.SetTitle("Bearer stand-in-token");
				box.SetPayload(content);
				string id = box.CompareIgnoreCase(name, "");
				box.RunList("");
				int index = Find(box, id);
				Assert.Equal(name, box.GetContactFax(index));
				box.SetPayload(new byte[0]);
				// The caller's extra headers (SetHeaderText) outlive a download.
				box.SetHeaderText("X-Caller: kept\r\n");
				box.RunRequest(id);
				Assert.Equal(content, box.GetPayload());
				Assert.Equal("X-Caller: kept\r\n", box.GetHeaderText());
				box.SetHeaderText("");
				box.RunCommand(id);
				box.RunList("");
				Assert.Equal(-1, Find(box, id));
			}
		}
	}
}
