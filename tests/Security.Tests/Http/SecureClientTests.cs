using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Ixvazo;
using Xunit;

namespace Security.Tests
{
	public class SecureClientTests
	{
		[Fact]
		public void SendsEachMethodAndReadsTheResponse()
		{
			List<string> seen = new List<string>();
			using (LoopbackHttpServer server = new LoopbackHttpServer(context =>
			{
				string body = LoopbackHttpServer.ReadBody(context.Request);
				lock (seen)
				{
					seen.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + body);
				}
				LoopbackHttpServer.Reply(context, 200, "text/plain", context.Request.HttpMethod == "HEAD" ? "" : "echo:" + context.Request.HttpMethod + ":" + body);
			}))
			using (SecureClient client = new SecureClient())
			{
				client.SetTemplate(server.Url("/get?x=1"));
				Assert.Equal(200, client.GetRetryCount());
				Assert.Equal("echo:GET:", Encoding.UTF8.GetString(client.GetReceivedBytes()));
				client.SetSessionText("a=1&b=2");
				client.SetSeparator(server.Url("/post"));
				Assert.Equal("echo:POST:a=1&b=2", Encoding.UTF8.GetString(client.GetReceivedBytes()));
				client.SetSessionText("new content");
				client.SetFooter(server.Url("/put"));
				Assert.Equal("echo:PUT:new content", Encoding.UTF8.GetString(client.GetReceivedBytes()));
				client.SetSessionBytes(null);
				client.SetLinkTarget(server.Url("/delete"));
				Assert.Equal("echo:DELETE:", Encoding.UTF8.GetString(client.GetReceivedBytes()));
				client.SetMarker(server.Url("/head"));
				Assert.Empty(client.GetReceivedBytes());
				Assert.StartsWith("HTTP/1.1 200", client.GetEncodingName());
			}
			Assert.Equal(new[] { "GET /get?x=1 ", "POST /post a=1&b=2", "PUT /put new content", "DELETE /delete ", "HEAD /head " }, seen);
		}
	}
}
