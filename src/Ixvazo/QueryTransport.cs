/*
 * Carries DNS packets for DnsQueryClient over TCP or HTTPS when its transport kind is not 0. The
 * constructor picks one client, an HTTP client for kind 3 and a TCP client otherwise, and each
 * method checks which one exists. SendBytes connects and sends. Replies come back through
 * NotifyDataReceived for TCP, or straight after the HTTP request. HandleData buffers them per host
 * and port before calling the client's OnDataReceived. Status and message events go to the sink
 * when it is an IRowWriter.
 */
using System;

namespace Ixvazo
{
	internal sealed class QueryTransport : IFolderWriter, IBaseWriter2
	{
		private IRowWriter eventSink;
		private SecureTcpClient tcpClient;
		private HttpRequestClient httpClient;
		private DnsQueryClient dnsClient;
		private bool active = false;
		/// <summary>
		/// Reply bytes per host:port key; replaced with an empty table whenever SetActive runs.
		/// </summary>
		private System.Collections.Hashtable readBuffers = new System.Collections.Hashtable();

		public QueryTransport(Object sink, Object syncLock, DnsQueryClient client)
		{
			dnsClient = client;
			if (sink is IRowWriter)
				eventSink = (IRowWriter)sink;
			// Reads the client's transport kind, so SetInBufferSize must have stored it first.
			if (dnsClient.GetTransportKind() == 3)
			{
				tcpClient = null;
				httpClient = new HttpRequestClient(this, syncLock);
				httpClient.SetConnectionModeEnabled(true);
			}
			else
			{
				httpClient = null;
				tcpClient = new SecureTcpClient(this, syncLock);
				// Kind 2 turns on the TCP client's connection mode.
				if (dnsClient.GetTransportKind() == 2)
					tcpClient.SetConnectionModeEnabled(true);
			}
		}

		public void SetPersistent(bool value)
		{
			if (tcpClient != null)
				tcpClient.DisposeManaged(value);
			if (httpClient != null)
				httpClient.DisposeManaged(value);
		}

		public bool IsActive()
		{
			return active;
		}

		public void SetActive(bool value)
		{
			// Activating while already active throws code 104; deactivating is always allowed.
			if ((IsActive() && value))
			{
				throw new PgpException(104, "Control is already Active.");
			}
			if (tcpClient != null)
			{
				tcpClient.SetTimeoutSeconds(dnsClient.GetTimeoutSeconds());
			}
			if (httpClient != null)
			{
				httpClient.SetTimeoutSeconds(dnsClient.GetTimeoutSeconds());
			}
			active = value;
			// Dropping the buffers discards partial replies from an earlier connection.
			readBuffers = new System.Collections.Hashtable();
		}

		public void SendBytes(byte[] data, int length)
		{
			// Null or zero-length data sends nothing.
			if (data == null || length == 0)
				return;

			String host = dnsClient.GetRemoteHostInput();
			int port = dnsClient.GetRemotePort();
			if (tcpClient != null)
			{
				// TCP messages get a two-byte big-endian length prefix, so a 29-byte query goes
				// out as 00 1D followed by the packet, 31 bytes in all.
				data = StringHelper.Concat(StringHelper.ToBigEndian(length, 2), data);
				length += 2;
				tcpClient.WaitForTimeout(0);
				if (tcpClient.IsConnected())
				{
					// A connection to a different host or port is closed and reopened; a matching
					// one is reused.
					if (!tcpClient.GetRemoteHost().Equals(host) || (tcpClient.GetRemotePort() != port))
					{
						Rtorlelix(false);
						tcpClient.SetRemoteHost(host);
						tcpClient.SetRemotePort(port);
						Rtorlelix(true);
					}
				}
				else
				{
					tcpClient.SetLocalHost(dnsClient.GetLocalHost());
					tcpClient.SetLocalPort(dnsClient.GetLocalPort());
					tcpClient.SetRemoteHost(host);
					tcpClient.SetRemotePort(port);
					Rtorlelix(true);
				}

				tcpClient.SendRaw(data, 0, length);
			}
			else if (httpClient != null)
			{
				// Method 0 POSTs the raw packet as application/dns-message; ExecuteRequest gets 2
				// here and 1 for the GET forms.
				if (dnsClient.GetDelay() == 0)
				{
					httpClient.SetUrl(dnsClient.IsReady());
					httpClient.SetPostDataRange(data, 0, length);
					httpClient.SetContentType("application/dns-message");
					httpClient.SetAccept("application/dns-message");
					httpClient.ExecuteRequest(2);
				}
				else if (dnsClient.GetDelay() == 1)
				{
					// Method 1 base64url-encodes the packet into the dns parameter and trims
					// trailing '=' from the URL.
					httpClient.SetUrl(StringHelper.TrimTrailing(dnsClient.IsReady() + "?dns=" + StringHelper.ToBase64Url(data), new char[] { '=' }));
					httpClient.SetAccept("application/dns-message");
					httpClient.ExecuteRequest(1);
				}
				else if (dnsClient.GetDelay() == 2)
				{
					// Method 2 sends name and type as text and gets a JSON reply, which
					// OnDataReceived parses in its JSON branch.
					string uri = dnsClient.IsReady() + "?name=" + dnsClient.GetQueryName() + "&ct=application/dns-json&do=false&cd=1&type=" + dnsClient.GetReplyTimeout().ToString();
					httpClient.SetUrl(uri);
					httpClient.ExecuteRequest(1);
				}

				// The HTTP reply is handled in the same call, so OnDataReceived runs before
				// SendBytes returns.
				HandleData(httpClient.GetResponseBytes(), httpClient.GetRemoteHost(), httpClient.GetRemotePort());
			}

		}

		private void Rtorlelix(bool connect)
		{
			// Connects with a fixed 60-second timeout, then restores the client's configured one.
			tcpClient.SetTimeoutSeconds(60);
			tcpClient.ConnectInternal(connect);
			tcpClient.SetTimeoutSeconds(dnsClient.GetTimeoutSeconds());
		}

		public String GetSetting(ConfigProperty property)
		{
			return "";
		}

		public void WaitReady()
		{
			if (tcpClient != null)
				((ExpectSession)tcpClient).GetSyncLock();
			if (httpClient != null)
				httpClient.UpdateDelayClock();
		}

		public void ResetChannel()
		{
			if (tcpClient != null)
				tcpClient.RaiseInterrupt();
			if (httpClient != null)
				httpClient.RaiseInterrupt();
		}

		public void SetChannelTimeout(int timeout)
		{
			if (tcpClient != null)
				tcpClient.SetTimeoutSeconds(timeout);
			if (httpClient != null)
				httpClient.SetTimeoutSeconds(timeout);
		}

		public void ResumeTransport()
		{
			if (tcpClient != null)
				((ExpectSession)tcpClient).StartTimeoutClock();
			if (httpClient != null)
				((ExpectSession)httpClient).StartTimeoutClock();
		}
		private void HandleData(Byte[] data, String host, int port)
		{

			// Data is buffered per host:port, so a partial TCP reply waits there until more
			// arrives.
			String socketKey = host + ":" + port.ToString();
			ByteBuffer2 readBuffer = null;
			if (!readBuffers.ContainsKey(socketKey))
			{
				readBuffer = new ByteBuffer2();
				DictionaryHelper.SetValue(readBuffers, socketKey, readBuffer);
			}
			else
			{
				readBuffer = (ByteBuffer2)DictionaryHelper.Get(readBuffers, socketKey);
			}

			readBuffer.Append(data);

			if (tcpClient != null)
			{
				// The first two bytes give the message length and delivery waits for that length
				// plus 2; with 00 1D at the front, 31 bytes are needed.
				int msglen = StringHelper.ToInt32(readBuffer.ToByteArray(), 0, 2);
				if (readBuffer.GetLength() >= msglen + 2)
				{
					// Passes the message without its prefix, removes that frame and disconnects; a
					// PgpException from disconnecting is ignored.
					dnsClient.OnDataReceived(readBuffer.SliceFrom(2), host, port);
					readBuffer.Remove(0, msglen + 2);
					try
					{
						tcpClient.SetConnected(false, false);
					}
					catch (PgpException)
					{ }
				}
			}
			else if (httpClient != null)
			{
				// An HTTP response is delivered whole, after which the buffer is cleared.
				dnsClient.OnDataReceived(readBuffer.ToByteArray(), host, port);
				try
				{
					httpClient.SetConnected(false, false);
				}
				catch (PgpException)
				{ }
				readBuffer.Clear();
			}
		}
		public void NotifyMessage(int code, String text)
		{
		}

		public void NotifyFailure(String host, int code, String text)
		{
		}

		public void NotifyClosed()
		{
		}

		public void NotifyCode(int code, String text)
		{
		}

		public void NotifyDataReceived(byte[] data, bool last)
		{
			// TCP data arrives here and is keyed by the TCP client's remote host and port.
			HandleData(data, tcpClient.GetRemoteHost(), tcpClient.GetRemotePort());
		}

		public void NotifyEvent(int code, String text)
		{
			if (eventSink != null)
				eventSink.OnStatus(code, text);
		}

		public void ForwardMessage(String text)
		{
			if (eventSink != null)
			{
				if (tcpClient != null)
				{
					eventSink.OnQuestion(tcpClient.GetRemoteHostIp(), tcpClient.GetRemotePort(), text);
				}
				if (httpClient != null)
				{
					eventSink.OnQuestion(httpClient.GetRemoteHost(), httpClient.GetRemotePort(), text);
				}
			}
		}

		public void ForwardBlob(byte[] data, String first, String second, String third, bool[] flags)
		{
			if (eventSink != null)
			{
				if (tcpClient != null)
				{
					eventSink.OnAnswerReceived(tcpClient.GetRemoteHost(), tcpClient.GetRemotePort(), data, first, second, third, flags);
				}
				if (httpClient != null)
				{
					eventSink.OnAnswerReceived(httpClient.GetRemoteHost(), httpClient.GetRemotePort(), data, first, second, third, flags);
				}
			}
		}
	}
}
