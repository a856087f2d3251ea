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

		public SessionCore(object aa, object ab)
			: base(aa, ab)
		{
			reader = aa as IBaseReaderC;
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

		public void SetAuthMethod(int aa) { SetAuthType(aa); }

		public void SetEncryptionAlgorithms(string aa) { ParseIntLenient(aa); }

		public void SetIdentity(string aa) { SetHost(aa); }

		public void SetCharset(string aa) { SetPassword(aa); }

		public int GetSshPort() { return IsReady(); }

		public void SetSshPort(int aa) { SetPort(aa); }

		public string GetVersion() { return GetDelay(); }

		public void SetVersion(string aa) { SetUserName(aa); }

		public CertificateManager2 GetCertificate() { return GetDataStream(); }

		public void SetCertificate(CertificateManager2 aa) { SetHostKey(aa); }

		public void SetPrivateKey(CertificateManager2 aa) { SetClientCertificate(aa); }

		public string Sign(byte[] aa, string ab) { return DecodeText(aa, ab); }

		public byte[] ComputeSignature(byte[] aa, string ab) { return EncodeText(aa, ab); }

		public byte[] Encrypt(byte[] aa, string ab, string ac) { return ConvertText(aa, ab, ac); }

		public void Flush() { Disconnect2(); }

		/// <summary>Sets the record length (frame size) of a channel.</summary>
		public void SetOptionValue(string aa, int ab) { GetChannelById(aa).SetFrameSize(ab); }

		/// <summary>Opens a "direct-tcpip" channel to host aa, port ab, from originator ac, port ad.</summary>
		public void ForwardPort(string aa, int ab, string ac, int ad)
		{
			((ISettingEntry)OpenDirectChannel(aa, ab, ac, ad)).SetEndpoints(aa, ab, ac, ad);
		}

		protected internal override SshChannel CreateChannelInstance(SshSessionBase aa, string ab, string ac)
		{
			ISettingEntry channel = new ISettingEntry(aa, ab, ac);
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
		protected internal override void OnChannelOpenRequest(string aa, string ab, byte[] ac, bool[] ad)
		{
			requestHosts = null;
			if (StringHelper.EqualsIgnoringCase(ab, "forwarded-tcpip") || StringHelper.EqualsIgnoringCase(ab, "direct-tcpip"))
			{
				ByteBuffer4 data = new ByteBuffer4(ac);
				requestHosts = new string[2];
				requestPorts = new int[2];
				requestHosts[0] = data.ReadString();
				requestPorts[0] = data.ReadInt32();
				requestHosts[1] = data.ReadString();
				requestPorts[1] = data.ReadInt32();
				if (reader != null)
				{
					reader.ReadBaseDetailC(aa, ab, requestHosts[0], requestPorts[0], requestHosts[1], requestPorts[1], ad);
				}
				if (!ad[0])
				{
					requestHosts = null;
				}
			}
			else if (reader != null)
			{
				reader.ReadBaseBlockC(aa, ab, ac, ad);
			}
		}

		protected internal override void ReportKexStep(string aa, int ab, int ac, int ad, int ae, int af, int ag, int ah, bool[] ai)
		{
			if (reader != null)
			{
				reader.ReadBaseRecordC(aa, ab, ac, ad, ae, af, ag, ah, ai);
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

		protected internal override void OnChannelReady(SshChannel aa)
		{
			if (reader != null)
			{
				reader.ReadBaseKeyC(aa.GetMaxPacketSize().ToString());
			}
		}

		protected internal override void OnChannelClosed(SshChannel aa)
		{
			if (reader != null)
			{
				reader.ReadBaseNameC(aa.GetMaxPacketSize().ToString());
			}
		}

		protected internal override void OnChannelEof(SshChannel aa)
		{
			if (reader != null)
			{
				reader.ReadBaseTitleC(aa.GetMaxPacketSize().ToString());
			}
		}

		protected internal override void OnChannelData(SshChannel aa, ByteBuffer4 ab)
		{
			if (reader != null)
			{
				reader.ReadBaseBytesC(aa.GetChannelName(), ab.ReadLengthPrefixed());
			}
		}

		protected internal override void OnChannelRequest(SshChannel aa, string ab, ByteBuffer4 ac)
		{
			if (reader != null)
			{
				reader.ReadBaseDataC(aa.GetChannelName(), ab, ac.ToArray());
			}
		}

		protected internal override void OnChannelOpened(SshChannel aa)
		{
			if (reader != null)
			{
				reader.ReadBaseTagC(aa.GetChannelName());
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
