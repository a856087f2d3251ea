using System;
using System.IO;
using System.Net;
using System.Text;

namespace Security.Tests
{
	/// <summary>
	/// The web server a user of a receiver would run: an HttpListener on a free loopback port that
	/// hands each request (header text and body) to a handler and answers with the header text and
	/// body the handler returns.
	/// </summary>
	internal sealed class B2bHttpHost : IDisposable
	{
		internal delegate byte[] Handler(string headers, byte[] body, out string responseHeaders);

		private readonly LoopbackHttpServer server;
		public readonly string Url;
		public Exception Error;

		public B2bHttpHost(Handler handler)
		{
			server = new LoopbackHttpServer(context => Serve(handler, context));
			Url = server.Url("/");
		}

		private void Serve(Handler handler, HttpListenerContext context)
		{
			try
			{
				StringBuilder headers = new StringBuilder();
				foreach (string name in context.Request.Headers.AllKeys)
				{
					headers.Append(name).Append(": ").Append(context.Request.Headers[name]).Append("\r\n");
				}
				MemoryStream body = new MemoryStream();
				context.Request.InputStream.CopyTo(body);
				string responseHeaders;
				byte[] reply = handler(headers.ToString(), body.ToArray(), out responseHeaders);
				foreach (string line in (responseHeaders ?? "").Replace("\r\n ", " ").Replace("\r\n\t", " ").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					int colon = line.IndexOf(':');
					string name = line.Substring(0, colon).Trim();
					string value = line.Substring(colon + 1).Trim();
					if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
					{
						context.Response.ContentType = value;
					}
					else if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
					{
						context.Response.Headers[name] = value;
					}
				}
				reply = reply ?? new byte[0];
				context.Response.ContentLength64 = reply.Length;
				context.Response.OutputStream.Write(reply, 0, reply.Length);
			}
			catch (Exception ex)
			{
				Error = ex;
				context.Response.StatusCode = 500;
			}
			context.Response.Close();
		}

		public void Dispose()
		{
			server.Dispose();
		}
	}
}
