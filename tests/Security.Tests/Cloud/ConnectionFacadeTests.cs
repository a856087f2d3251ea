using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class ConnectionFacadeTests
	{
		[Fact]
		public void ObjectRoundTripAgainstS3rver()
		{
			string bucket = CloudPeer.Name("b");
			byte[] content = Encoding.ASCII.GetBytes("S3 object content");
			using (ConnectionFacade s3 = new ConnectionFacade())
			{
				// SetTarget is the access key, SetCustomDomain the secret, SetRegion the bucket;
				// ConnectAccount creates it, SetAccountName uploads, StartAccount lists,
				// SetAccountSecret downloads and SetAccountKey deletes.
				s3.SetTarget(CloudPeer.S3Key);
				s3.SetCustomDomain(CloudPeer.S3Key);
				s3.Config("URL=" + CloudPeer.S3Url);
				s3.SetUseVirtualHosting(false);
				s3.SetRegion(bucket);
				s3.ConnectAccount();
				s3.SetContentBytes(content);
				s3.SetAccountName("a.txt");
				s3.StartAccount();
				Assert.Equal(1, s3.GetRuleCount());
				Assert.Equal("a.txt", s3.GetRulePrefix(0));
				Assert.Equal(content.Length, s3.GetRuleExpiryDays(0));
				s3.SetContentBytes(new byte[0]);
				s3.SetAccountSecret("a.txt");
				Assert.Equal(content, s3.GetContentBytes());
				s3.SetAccountKey("a.txt");
				s3.StartAccount();
				Assert.Equal(0, s3.GetRuleCount());
				s3.ClearAccount();
			}
		}
	}
}
