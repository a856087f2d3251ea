namespace Ixvazo
{
	/// <summary>
	/// Core of SshSession2: an SSH client (SshClient2) whose channel table holds ISettingEntry
	/// channels and whose events go to the wrapper's IBaseReaderC. The setting and operation
	/// names the wrapper calls are forwarded to the SshClient2/SshSessionBase members doing
	/// the work (same mapping as the SshClient wrapper over SshClient2).
	/// </summary>
	internal class SessionCore : SshClient2
	{
		private IBaseReaderC reader;

		/// <summary>Endpoints parsed from the last tcpip channel open request, used by the channel created for it.</summary>
		private string[] requestHosts;

		private int[] requestPorts;

		public SessionCore(object listener, object owner)
			: base(listener, owner)
		{
			reader = listener as IBaseReaderC;
		}

		public override void AttachSink(object sink)
		{
			if (sink is IBaseReaderC)
			{
				reader = (IBaseReaderC)sink;
			}
			base.AttachSink(sink);
		}

		public override void DetachSinks()
		{
			reader = null;
			base.DetachSinks();
		}

		public int GetAuthMethod() { return GetAbsoluteTimeout(); }

		public void SetAuthMethod(int authType) { SetAuthType(authType); }

		public void SetEncryptionAlgorithms(string algorithms) { ParseEncryptionAlgorithms(algorithms); }

		public void SetIdentity(string host) { SetHost(host); }

		public void SetCharset(string userPassword) { SetPassword(userPassword); }

		public int GetSshPort() { return GetPort(); }

		public void SetSshPort(int port) { SetPort(port); }

		public string GetVersion() { return GetDelay(); }

		public void SetVersion(string user) { SetUserName(user); }

		public CertificateManager2 GetCertificate() { return GetDataStream(); }

		public void SetCertificate(CertificateManager2 hostKey) { SetHostKey(hostKey); }

		public void SetPrivateKey(CertificateManager2 certificate) { SetClientCertificate(certificate); }

		public string Sign(byte[] payload, string fields) { return DecodeText(payload, fields); }

		public byte[] ComputeSignature(byte[] payload, string fields) { return ReadFieldBytes(payload, fields); }

		public byte[] Encrypt(byte[] payload, string fieldType, string value) { return AppendField(payload, fieldType, value); }

		public void Flush() { Disconnect2(); }

		/// <summary>Sets the record length (frame size) of a channel.</summary>
		public void SetOptionValue(string channelId, int frameSize) { GetChannelById(channelId).SetFrameSize(frameSize); }

		/// <summary>Opens a "direct-tcpip" channel to host:port from the originator originHost:originPort.</summary>
		public void ForwardPort(string host, int port, string originHost, int originPort)
		{
			((ISettingEntry)OpenDirectChannel(host, port, originHost, originPort)).SetEndpoints(host, port, originHost, originPort);
		}

		protected internal override SshChannel CreateChannelInstance(SshSessionBase session, string channelType, string channelName)
		{
			ISettingEntry channel = new ISettingEntry(session, channelType, channelName);
			if (requestHosts != null)
			{
				channel.SetEndpoints(requestHosts[0], requestPorts[0], requestHosts[1], requestPorts[1]);
				requestHosts = null;
			}
			return channel;
		}

		/// <summary>
		/// A "forwarded-tcpip" or "direct-tcpip" request is reported with its parsed endpoints
		/// (connected host and port, originator host and port); any other type with its raw data.
		/// </summary>
		protected internal override void OnChannelOpenRequest(string channelName, string channelType, byte[] payload, bool[] accepted)
		{
			requestHosts = null;
			if (StringHelper.EqualsIgnoreCase(channelType, "forwarded-tcpip") || StringHelper.EqualsIgnoreCase(channelType, "direct-tcpip"))
			{
				ByteBuffer4 data = new ByteBuffer4(payload);
				requestHosts = new string[2];
				requestPorts = new int[2];
				requestHosts[0] = data.ReadString();
				requestPorts[0] = data.ReadInt32();
				requestHosts[1] = data.ReadString();
				requestPorts[1] = data.ReadInt32();
				if (reader != null)
				{
					reader.ReadBaseDetailC(channelName, channelType, requestHosts[0], requestPorts[0], requestHosts[1], requestPorts[1], accepted);
				}
				if (!accepted[0])
				{
					requestHosts = null;
				}
			}
			else if (reader != null)
			{
				reader.ReadBaseBlockC(channelName, channelType, payload, accepted);
			}
		}

		protected internal override void ReportKexStep(string host, int port, int attempt, int attemptsLeft, int maxAttempts, int interval, int ag, int ah, bool[] cancel)
		{
			if (reader != null)
			{
				reader.ReadBaseRecordC(host, port, attempt, attemptsLeft, maxAttempts, interval, ag, ah, cancel);
			}
		}

		public override void OnConnectionStateChanged(int code, string description)
		{
			base.OnConnectionStateChanged(code, description);
			if (reader != null)
			{
				reader.ReadBaseCodeC(code, description);
			}
		}

		public override void OnConnectionMessage(string message, int code, string description, string extra)
		{
			if (reader != null)
			{
				reader.ReadBaseEntryC(message, code, description);
			}
		}

		public override void OnDisconnectionComplete(int code, string description)
		{
			base.OnDisconnectionComplete(code, description);
			if (reader != null)
			{
				reader.ReadBaseValueC(code, description);
			}
		}

		public override void WriteTokenCode(int code, string text)
		{
			if (reader != null)
			{
				reader.ReadBaseLabelC(code, text);
			}
		}

		protected internal override void OnChannelReady(SshChannel channel)
		{
			if (reader != null)
			{
				reader.ReadBaseKeyC(channel.GetMaxPacketSize().ToString());
			}
		}

		protected internal override void OnChannelClosed(SshChannel channel)
		{
			if (reader != null)
			{
				reader.ReadBaseNameC(channel.GetMaxPacketSize().ToString());
			}
		}

		protected internal override void OnChannelEof(SshChannel channel)
		{
			if (reader != null)
			{
				reader.ReadBaseTitleC(channel.GetMaxPacketSize().ToString());
			}
		}

		protected internal override void OnChannelData(SshChannel channel, ByteBuffer4 packet)
		{
			if (reader != null)
			{
				reader.ReadBaseBytesC(channel.GetChannelName(), packet.ReadLengthPrefixed());
			}
		}

		protected internal override void OnChannelRequest(SshChannel channel, string requestType, ByteBuffer4 packet)
		{
			if (reader != null)
			{
				reader.ReadBaseDataC(channel.GetChannelName(), requestType, packet.ToArray());
			}
		}

		protected internal override void OnChannelOpened(SshChannel channel)
		{
			if (reader != null)
			{
				reader.ReadBaseTagC(channel.GetChannelName());
			}
		}
	}

	/// <summary>
	/// Channel of SessionCore's table. Besides the SshChannel state it keeps the TCP endpoints of
	/// a forwarding channel: the host named in the open, the forwarding host and port (which the
	/// application may change) and the originator host and port.
	/// </summary>
	internal class ISettingEntry : SshChannel
	{
		private string requestedHost = "";

		private string forwardHost = "";

		private int forwardPort;

		private string originHost = "";

		private int originPort;

		internal ISettingEntry(SshSessionBase c, string d, string i)
			: base(c, d, i)
		{
		}

		internal void SetEndpoints(string host, int port, string origin, int originPortValue)
		{
			requestedHost = host ?? "";
			forwardHost = requestedHost;
			forwardPort = port;
			originHost = origin ?? "";
			originPort = originPortValue;
		}

		public string GetText() { return requestedHost; }

		public string GetPlainText() { return forwardHost; }

		public void SetString(string value) { forwardHost = value; }

		public int GetNumber() { return forwardPort; }

		public void SetInt(int value) { forwardPort = value; }

		public string GetRaw() { return originHost; }

		public int GetFlag() { return originPort; }
	}
}
