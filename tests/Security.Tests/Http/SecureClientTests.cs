using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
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

		[Fact]
		public void FollowsRedirectsOnlyWhenThePolicyAllows()
		{
			using (LoopbackHttpServer server = new LoopbackHttpServer(context =>
			{
				if (context.Request.Url.AbsolutePath == "/old")
				{
					context.Response.RedirectLocation = "/new";
					LoopbackHttpServer.Reply(context, 302, "text/plain", "moved");
				}
				else
				{
					LoopbackHttpServer.Reply(context, 200, "text/plain", "at " + context.Request.Url.AbsolutePath);
				}
			}))
			using (SecureClient client = new SecureClient())
			{
				CryptoException error = Assert.Throws<CryptoException>(() => client.SetTemplate(server.Url("/old")));
				Assert.Equal(HttpRequestClient.RedirectError, error.GetErrorCode());
				client.SetRedirectPolicyName("always");
				client.SetTemplate(server.Url("/old"));
				Assert.Equal("at /new", Encoding.UTF8.GetString(client.GetReceivedBytes()));
				Assert.Equal(server.Url("/new"), client.GetWorkingDirectory());
			}
		}

		[Fact]
		public void ReceivedCookiesAreSentBack()
		{
			using (LoopbackHttpServer server = new LoopbackHttpServer(context =>
			{
				if (context.Request.Url.AbsolutePath == "/login")
				{
					context.Response.AddHeader("Set-Cookie", "session=abc123; Path=/");
				}
				LoopbackHttpServer.Reply(context, 200, "text/plain", "cookie " + context.Request.Headers["Cookie"]);
			}))
			using (SecureClient client = new SecureClient())
			{
				client.AddHeader("lang", "en");
				client.SetTemplate(server.Url("/login"));
				Assert.Equal("cookie lang=en", Encoding.UTF8.GetString(client.GetReceivedBytes()));
				Assert.Equal(2, client.GetHeaderCount());
				Assert.Equal("session", client.GetHeaderDescription(1));
				Assert.Equal("abc123", client.GetHeaderOwner(1));
				client.SetTemplate(server.Url("/page"));
				Assert.Equal("cookie lang=en; session=abc123", Encoding.UTF8.GetString(client.GetReceivedBytes()));
			}
		}

		[Fact]
		public void BasicAuthenticationAndServerErrors()
		{
			using (LoopbackHttpServer server = new LoopbackHttpServer(context =>
			{
				string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("alice:s3cret"));
				if (context.Request.Url.AbsolutePath != "/private")
				{
					LoopbackHttpServer.Reply(context, 404, "text/plain", "no such page");
				}
				else if (context.Request.Headers["Authorization"] != expected)
				{
					context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
					LoopbackHttpServer.Reply(context, 401, "text/plain", "who are you");
				}
				else
				{
					LoopbackHttpServer.Reply(context, 200, "text/plain", "welcome alice");
				}
			}))
			using (SecureClient client = new SecureClient())
			{
				CryptoException missing = Assert.Throws<CryptoException>(() => client.SetTemplate(server.Url("/missing")));
				Assert.Equal(HttpRequestClient.ProtocolError, missing.GetErrorCode());
				Assert.Contains("404 Not Found", missing.Message);
				Assert.Equal(404, client.GetRetryCount());
				client.SetMimeType("alice");
				client.SetLogFile("wrong");
				CryptoException refused = Assert.Throws<CryptoException>(() => client.SetTemplate(server.Url("/private")));
				Assert.Contains("401 Unauthorized", refused.Message);
				client.SetLogFile("s3cret");
				client.SetTemplate(server.Url("/private"));
				Assert.Equal("welcome alice", Encoding.UTF8.GetString(client.GetReceivedBytes()));
			}
		}

		[Fact]
		public void TunnelProxyAnsweringConnectWith503FailsTheRequest()
		{
			// A bare TCP proxy that refuses every CONNECT with a 5xx status.
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			Thread serve = new Thread(() =>
			{
				try
				{
					using (TcpClient peer = proxy.AcceptTcpClient())
					{
						NetworkStream stream = peer.GetStream();
						string request = "";
						byte[] buffer = new byte[1024];
						int read = 1;
						while (!request.Contains("\r\n\r\n") && read > 0)
						{
							read = stream.Read(buffer, 0, buffer.Length);
							request += Encoding.ASCII.GetString(buffer, 0, read);
						}
						byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 503 Service Unavailable\r\n\r\n");
						stream.Write(reply, 0, reply.Length);
						// The connection stays open, so only the status can end the connect.
						stream.Read(buffer, 0, buffer.Length);
					}
				}
				catch (Exception)
				{
				}
			}) { IsBackground = true };
			serve.Start();
			using (SecureClient client = new SecureClient())
			{
				client.SetProxyType(1);
				client.SetProxyHost("127.0.0.1");
				client.SetProxyPort(((IPEndPoint) proxy.LocalEndpoint).Port);
				client.SetTimeout(10);
				CryptoException error = Assert.Throws<CryptoException>(() => client.SetTemplate("http://127.0.0.1:9/page"));
				Assert.Contains("Firewall error", error.Message);
			}
			proxy.Stop();
		}

		[Fact]
		public void Http2HeaderBlockWithATableSizeUpdateDecodes()
		{
			// A dynamic table size update to 4096 (0x3f 0xe1 0x1f), then ":status: 200" from the
			// static table (0x88).
			Http2Stream stream = new Http2Stream(new Http2Connection(new HttpRequestClient(null, new object())));
			byte[] block = { 0x3f, 0xe1, 0x1f, 0x88 };
			ObjectList headers = HeadersFrame.DecodeHeaders(block, 0, block.Length, stream);
			Assert.Equal(1, headers.Count);
			Assert.Equal(":status", ((HeaderField)headers[0]).Name());
			Assert.Equal("200", ((HeaderField)headers[0]).Value());
		}
	}
}
