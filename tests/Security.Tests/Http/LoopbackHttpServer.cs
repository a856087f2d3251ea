using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Security.Tests
{
	/// <summary>
	/// An HttpListener on a free loopback port that hands each request to the test's handler.
	/// </summary>
	internal sealed class LoopbackHttpServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly Action<HttpListenerContext> handler;

		public LoopbackHttpServer(Action<HttpListenerContext> handler)
		{
			this.handler = handler;
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public int Port { get; }

		public string Url(string path)
		{
			return "http://127.0.0.1:" + Port + path;
		}

		public static string ReadBody(HttpListenerRequest request)
		{
			using (System.IO.StreamReader reader = new System.IO.StreamReader(request.InputStream, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}

		public static void Reply(HttpListenerContext context, int status, string contentType, string body)
		{
			byte[] data = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			if (contentType != null)
			{
				context.Response.ContentType = contentType;
			}
			context.Response.ContentLength64 = data.Length;
			context.Response.OutputStream.Write(data, 0, data.Length);
			context.Response.Close();
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					handler(context);
				}
				catch (Exception error)
				{
					Reply(context, 500, "text/plain", error.Message);
				}
			}
		}

		public void Dispose()
		{
			listener.Close();
		}
	}
}
