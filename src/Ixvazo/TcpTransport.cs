/*
 * Carries syslog traffic over TCP by pairing an outgoing SecureTcpClient with a ConnectionServer
 * that accepts incoming connections, both created with the owner's sync lock. SyslogClient drives
 * it: SetConnected starts or stops listening, and SendBytes frames and sends a message. Bytes
 * received on either side are split into messages by ProcessReceived and passed back to
 * SyslogClient.OnDataReceived. The other callbacks work out the peer address of a connection and
 * pass the event on to the listener. A partial message is kept in a per-peer buffer until the rest
 * arrives.
 */
using System;
using System.Collections;

namespace Ixvazo
{
	internal sealed class TcpTransport : IFolderWriter, IBaseWriter2, IRecordNotifier, IPayloadEncoder
	{
		/// <summary>
		/// Maps the "host:port" of each peer to its unfinished received bytes. It is replaced with
		/// an empty table on every SetConnected.
		/// </summary>
		private Hashtable receiveBuffers = new Hashtable();

		public TcpTransport(object owner, object syncLock, SyslogClient client) 
		{
			syslog = client;
			if (owner is IRecordWriter3)
			{
				listener = (IRecordWriter3)owner;
			}

			tcpClient = new SecureTcpClient(this, syncLock);
			server = new ConnectionServer(this, syncLock);

			// Both get ShareLocalPort because the client binds the same local host and port the
			// server listens on.
			server.ApplyConfig("ShareLocalPort=true");
			server.ApplyConfig("UseBackgroundThread=true");
			tcpClient.ApplyConfig("ShareLocalPort=true");
		}
		
		public void SetActive( bool value )
		{
			tcpClient.DisposeManaged(value);
			server.DisposeManaged(value);
		}
		
		public bool IsClientReady()
		{
			return tcpClient.IsConnectionModeSet();
		}

		public void SetSslEnabled(bool value) 
		{
			// Nothing happens when the mode already matches the client's. Changing it while active
			// throws, and the client and server are switched together.
			if(IsClientReady() == value) 
			{
				return;
			}

			if(IsActive()) 
			{
				throw new PgpException(104, "Control is already Active.");
			}

			tcpClient.SetConnectionModeEnabled(value);
			server.SetConnectionModeEnabled(value);
		}

		public CertificateManager2 GetCertificate() 
		{
			return server.GetServerCertificate();
		}

		/// <summary>
		/// The same certificate goes to both the client and the server; GetCertificate reads it
		/// back from the server.
		/// </summary>
		public void SetCertificate(CertificateManager2 certificate) 
		{
			tcpClient.SetServerCertificate(certificate);
			server.SetServerCertificate(certificate);
		}

		public CertificateManager2 GetCaCertificate() 
		{
			return server.GetRemoteCertificate();
		}

		public bool IsAuthenticationRequired() 
		{
			// Client authentication maps onto the server's active flag, both here and in
			// SetAuthenticateClients.
			return server.IsActive();
		}

		public void SetAuthenticateClients(bool value) 
		{
			server.SetActive(value);
		}

		public CertificateManager2 GetServerCertificate() 
		{
			return tcpClient.GetTrustedCertificate();
		}

		public void SetServerCertificate(CertificateManager2 certificate) 
		{
			tcpClient.SetTrustedCertificate(certificate);
		}

		public bool IsActive() 
		{
			return active;
		}

		public void SetConnected(bool value) 
		{
			// Starting twice throws. Starting binds the server to the session's local host and
			// port, and writes back the server's actual port or host when the session's port was 0
			// or its host empty. Stopping stops listening and closes the outgoing connection.
			if(IsActive() & value) 
			{
				throw new PgpException(104, "Control is already Active.");
			}

			if(value) 
			{
				server.SetLocalHost(syslog.GetLocalHost());
				server.SetLocalPort(syslog.GetLocalPort());
				server.SetListening(true);

				if(syslog.GetLocalPort() == 0) 
				{
					syslog.SetLocalPort(server.GetLocalPort());
				}

				if(StringHelper.IsEmpty(syslog.GetLocalHost())) 
				{
					syslog.SetLocalHost(server.GetLocalHost());
				}
			}
			else 
			{
				server.SetListening(false);
				Connect(false);
			}

			active = value;
			// Partial messages from before are dropped on every start or stop.
			receiveBuffers = new Hashtable();
		}

		// TCP Code
		public void SendBytes(byte[] data, int delimiter) 
		{
			if(data.Length == 0) 
			{
				return;
			}

			// Delimiters 1 to 4 append CR, LF, CRLF or a zero byte. Any other value, including 0,
			// puts in front of the message the bytes StringHelper.FromHexString makes from the
			// decimal length and a space.
			if(delimiter > 0 && delimiter <= 4) 
			{
				sendBuffer.Clear();
				sendBuffer.Append(data);

				if(delimiter == 1) 
				{
					sendBuffer.Append(SecurityProvider.CarriageReturnBytes);
				}
				else if(delimiter == 2) 
				{
					sendBuffer.Append(SecurityProvider.LineFeedBytes);
				}
				else if(delimiter == 3) 
				{
					sendBuffer.Append(SecurityProvider.CrLfBytes);
				}
				else if(delimiter == 4) 
				{
					sendBuffer.Append(new byte[1]);
				}
			}
			else 
			{
				sendBuffer.Clear();
				sendBuffer.Append(StringHelper.FromHexString(data.Length.ToString() + " "));
				sendBuffer.Append(data);
			}

			SendBufferedData(sendBuffer.GetBuffer(), sendBuffer.GetLength());
		}

		/// <summary>
		/// An accepted incoming connection from the target host and port is reused when one exists.
		/// Otherwise the outgoing client is connected or reconnected to the target before sending.
		/// </summary>
		public void SendBufferedData(byte[] data, int length) 
		{
			if(data == null || length == 0) 
			{
				return;
			}

			string remoteHost = syslog.GetRemoteHostInput();
			int remotePort = syslog.GetRemotePort();

			Hashtable connections = server.OpenRecordFile();
			IEnumerator keys = DictionaryHelper.GetKeys(connections);
			
			while(keys.MoveNext()) 
			{
				object key = keys.Current;
				SecureTcpClient connection = (SecureTcpClient)DictionaryHelper.Get(connections, key);

				if(connection != null && connection.GetRemotePort() == remotePort && connection.GetRemoteHost().Equals(remoteHost)) 
				{
					connection.SendRaw(data, 0, length);
					return;
				}
			}

			if(tcpClient.IsConnected()) 
			{
				// A connected client that points elsewhere is closed and reconnected to the new
				// target. An idle client is first bound to the session's local host and port.
				if(!tcpClient.GetRemoteHost().Equals(remoteHost) || tcpClient.GetRemotePort() != remotePort) 
				{
					Connect(false); // close the current.
					tcpClient.SetRemoteHost(remoteHost);
					tcpClient.SetRemotePort(remotePort);
					Connect(true);
				}
			}
			else 
			{
				tcpClient.SetLocalHost(syslog.GetLocalHost());
				tcpClient.SetLocalPort(syslog.GetLocalPort());
				tcpClient.SetRemoteHost(remoteHost);
				tcpClient.SetRemotePort(remotePort);
				Connect(true);
			}

			tcpClient.SendRaw(data, 0, length);
		}

		public string ReadSetting(ConfigProperty property) 
		{
			return tcpClient.ApplyConfigProperty(property);
		}

		public void SetTimeout(int value) 
		{
			tcpClient.WaitForTimeout(value);
		}

		/// <summary>
		/// Connecting uses a fixed 60-second timeout, and afterwards the session's own timeout is
		/// restored for later operations.
		/// </summary>
		private void Connect(bool connect) 
		{
			tcpClient.SetTimeoutSeconds(60);
			tcpClient.ConnectInternal(connect);
			tcpClient.SetTimeoutSeconds(syslog.GetTimeoutSeconds());
		}

		/// <summary>
		/// A frame that starts with a digit 1 to 9 is read as a length, a space and that many
		/// bytes; anything else is a line ended by LF, CR, NUL or CRLF. For example, "5 hello3 abc"
		/// yields "hello" then "abc", and "abc\r\ndef" yields "abc" and keeps "def" until its
		/// terminator arrives.
		/// </summary>
		private void ProcessReceived(byte[] data, string host, int port) 
		{
			string key = host + ":" + port.ToString();
			ByteBuffer2 buffer = null;

			if(!receiveBuffers.ContainsKey(key)) 
			{
				buffer = new ByteBuffer2();
				DictionaryHelper.SetValue(receiveBuffers, key, buffer);
			}
			else 
			{
				buffer = (ByteBuffer2)DictionaryHelper.Get(receiveBuffers, key);
			}

			buffer.Append(data);

			byte[] bytes = buffer.GetBuffer();
			int length = buffer.GetLength();
			int start = 0;

			while(start < length) 
			{
				if(bytes[start] >= 49 && bytes[start] <= 57) 
				{
					int messageLength = 0;
					int pos = start;
					
					for(pos = start; pos < length; pos++) 
					{
						// The bound check stops the length before it passes int.MaxValue. A digit
						// that would overflow falls to the error branch, as does any byte that is
						// neither a digit nor a space.
						if(bytes[pos] >= 48 && bytes[pos] <= 57 && messageLength <= (int.MaxValue - (bytes[pos] - 48)) / 10) 
						{
							messageLength = messageLength * 10 + bytes[pos] - 48;
						}
						else 
						{
							if(bytes[pos] == 32) 
							{
								pos++;
								break;
							}

							// A malformed length discards everything buffered for this peer and
							// reports status code -1.
							ForwardCode(-1, "Received invalid log message '" + StringHelper.kj(bytes, 0, length) + "', ignore it.");
							buffer.Clear();
							return;
						}
					}

					// For an incomplete frame, including digits that run to the end of the buffer,
					// the consumed bytes are trimmed and the rest waits for more data.
					if(pos < length && length - pos >= messageLength) 
					{
						syslog.OnDataReceived(StringHelper.CopyRange(bytes, pos, messageLength), host, port);
						start = pos + messageLength;
					}
					else 
					{
						if(start > 0) 
						{
							buffer.Remove(0, start);
						}

						return;
					}
				}
				else 
				{
					int end = start;
					for(; end < length && bytes[end] != 10 && bytes[end] != 13 && bytes[end] != 0; end++) 
					{}

					if(end < length) 
					{  
						// Empty lines, such as those between consecutive terminators, are skipped.
						if(end - start > 0) 
						{
							syslog.OnDataReceived(StringHelper.CopyRange(bytes, start, end - start), host, port);
						}

						// CRLF counts as one terminator. A CR at the very end of the buffer does
						// not wait for its LF, so an LF that arrives next makes an empty line,
						// which is skipped.
						if(bytes[end] == 13 && end + 1 < length && bytes[end + 1] == 10) 
						{
							end++;
						}

						start = end + 1;
					}
					else 
					{
						if(start > 0) 
						{
							buffer.Remove(0, start);
						}

						return;
					}
				}
			}

			// All consumed bytes are removed, so the buffer keeps only unfinished bytes.
			if(start > 0) 
			{
				buffer.Remove(0, start);
			}
		}

		//event handler
		public void NotifyTextInt(string connectionId, int code, string description) 
		{
			// Server callbacks get a connection id and look up the connection to report its peer
			// address. The client callbacks below use the outgoing client's address instead.
			SecureTcpClient connection = server.GetConnection(connectionId);

			if(connection != null) 
			{
				ForwardInfo(connection.GetRemoteHostIp(), connection.GetRemotePort(), code, description);
			}
		}

		public void NotifyBoolArray(string connectionId, int code, bool[] flags) {}

		public void NotifyBytesBool(string connectionId, byte[] data, bool endOfLine) 
		{
			SecureTcpClient connection = server.GetConnection(connectionId);
			// Incoming data is buffered under the connection's host and port, the same key form
			// the client side uses.
			ProcessReceived(data, connection.GetRemoteHost(), connection.GetRemotePort());
		}

		public void NotifyIntText(string connectionId, int code, string description) 
		{
			SecureTcpClient connection = server.GetConnection(connectionId);

			if(connection != null) 
			{
				ForwardError(connection.GetRemoteHostIp(), connection.GetRemotePort(), code, description);
			}
		}

		public void NotifyIntTextAlt(string connectionId, int code, string message) 
		{
			ForwardCode(code, "Connection[" + connectionId + "]: " + message);
		}

		public void NotifyString(string connectionId) {}

		public void NotifyMessage(int code, string description) 
		{
			ForwardInfo(tcpClient.GetRemoteHostIp(), tcpClient.GetRemotePort(), code, description);
		}

		public void NotifyFailure(string address, int port, string message) 
		{
			ForwardDebug(address, port, message);
		}

		public void NotifyDataReceived(byte[] data, bool endOfLine) 
		{
			ProcessReceived(data, tcpClient.GetRemoteHost(), tcpClient.GetRemotePort());
		}

		public void NotifyCode(int code, string description) 
		{
			ForwardError(tcpClient.GetRemoteHostIp(), tcpClient.GetRemotePort(), code, description);
		}

		public void NotifyEvent(int code, string message) 
		{
			ForwardCode(code, message);
		}

		public void NotifyClosed() {}

		public void ForwardMessage(string message) 
		{
			ForwardText(tcpClient.GetRemoteHostIp(), tcpClient.GetRemotePort(), message);
		}

		public void NotifyStrings(string first, string second, string third, int[] numbers, string[] names, string[] values, string[] extras) {}

		public void ForwardBlob(byte[] data, string name, string type, string value, bool[] flags) 
		{
			this.ForwardRawData(tcpClient.GetRemoteHost(), tcpClient.GetRemotePort(), data, name, type, value, flags);
		}

		public void NotifyBlob(string connectionId, byte[] data, string name, string type, string value, bool[] flags) 
		{
			SecureTcpClient connection = server.GetConnection(connectionId);

			if(connection != null) 
			{
				this.ForwardFileData(connection.GetRemoteHostIp(), connection.GetRemotePort(), data, name, type, value, flags);
			}
		}

		public void NotifyPair(string connectionId, string message) 
		{
			SecureTcpClient connection = server.GetConnection(connectionId);

			if(connection != null) 
			{
				ForwardText(connection.GetRemoteHostIp(), connection.GetRemotePort(), message);
			}
		}

		/// <summary>
		/// Each Forward method passes its event to the listener when one is set and otherwise does
		/// nothing.
		/// </summary>
		public void ForwardInfo(string address, int port, int code, string description) 
		{
			if(listener != null) 
			{
				listener.RelayPacketReceived(address, port, code, description);
			}
		}

		public void ForwardError(string address, int port, int code, string description) 
		{
			if(listener != null) 
			{
				listener.RelayPacketDropped(address, port, code, description);
			}
		}

		public void ForwardDebug(string address, int port, string message) 
		{
			if(listener != null) 
			{
				listener.RelayNotify(address, port, message);
			}
		}

		public void ForwardFileData(string address, int port, byte[] data, string name, string type, string value, bool[] flags) 
		{
			if(listener != null) 
			{
				listener.RelayRecordBatch(address, port, data, name, type, value, flags);
			}
		}

		public void ForwardRawData(string address, int port, byte[] data, string name, string type, string value, bool[] flags) 
		{
			if(listener != null) 
			{
				listener.RelayRecordBatchAlt(address, port, data, name, type, value, flags);
			}
		}

		public void ForwardText(string address, int port, string message) 
		{
			if(listener != null) 
			{
				listener.RelayTextEvent(address, port, message);
			}
		}

		public void ForwardCode(int code, string message) 
		{
			if(listener != null) 
			{
				listener.RelayStatusChanged(code, message);
			}
		}

		ConnectionServer server;
		SecureTcpClient tcpClient;
		bool active;
		SyslogClient syslog;
		IRecordWriter3 listener;
		/// <summary>
		/// Reused by every SendBytes call and cleared before each message is assembled.
		/// </summary>
		ByteBuffer2 sendBuffer = new ByteBuffer2();
	}
}
