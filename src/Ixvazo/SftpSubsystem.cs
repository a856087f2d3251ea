/*
 * Runs the server side of SFTP on top of SshServerSession: it accepts only the ssh-userauth
 * service, session channels and the sftp subsystem, builds a configured SftpChannelSession for
 * each socket handed to it, and relays events to an optional IReportWriter. The writer comes from
 * the owner passed to the constructor or a later AttachSink call; with none set, the relay methods
 * do nothing and leave their result arrays as passed in. Server-wide settings such as protocol
 * version and root directory are handed to each new connection at creation, while indexed
 * configuration properties read or change a single existing connection.
 */
using System.Net.Sockets;

namespace Ixvazo
{
	internal sealed class SftpSubsystem : SshServerSession
	{
		public const int InfoEventCode = 2000;
		public const int WarningEventCode = 2001;
		public const int ErrorEventCode = 2002;
		public const int DebugEventCode = 2003;
		private IReportWriter reportWriter = null;
		/// <summary>
		/// Defaults of 3, empty and CRLF are reapplied by InitDefaults on construction and on every
		/// Reset.
		/// </summary>
		private int protocolVersion = 3;
		private string rootDirectory = "";
		private string serverEol = "\r\n";
		public SftpSubsystem(object owner, object context)
		: base(owner, context)
		{
			// An owner that implements IReportWriter becomes the writer at once, before defaults
			// are set.
			if (owner is IReportWriter)
			{
				this.reportWriter = (IReportWriter)owner;
			}
			this.InitDefaults();
		}
		private void InitDefaults()
		{
			this.protocolVersion = 3;
			this.rootDirectory = "";
			this.serverEol = "\r\n";
			this.SetTimeoutValue(SecurityProvider.BufferSize);
			this.SetRetryValue(SecurityProvider.BufferSize);
		}
		public override void SetListening(bool listening)
		{
			// Repeating the current state returns early, so the root directory is checked only on
			// an actual switch to listening.
			if (listening == this.GetDataStream())
			{
				return;
			}
			// An empty root directory skips the check; a non-empty one that is not an existing
			// directory stops listening from starting with a PgpException carrying
			// WarningEventCode.
			if (listening && this.rootDirectory != null && this.rootDirectory.Length > 0 && !SftpHelper.IsExistingDirectory(this.rootDirectory))
			{
				throw new PgpException(WarningEventCode, "The path specified by RootDirectory is not valid: (" + this.rootDirectory + ").");
			}
			base.SetListening(listening);
		}
		public override void AttachSink(object sink)
		{
			// A sink that is not an IReportWriter leaves the current writer in place rather than
			// clearing it.
			if (sink is IReportWriter)
			{
				this.reportWriter = (IReportWriter)sink;
			}
		}
		public SftpChannelSession FindConnection(string connectionId)
		{
			return (SftpChannelSession)this.GetConnection(connectionId);
		}
		public int GetRecordFile()
		{
			return this.protocolVersion;
		}
		public void SetBoundPort(int version)
		{
			// Clamps to the supported range: 0 or -2 becomes 1, 9 becomes 6, and 4 stays 4.
			if (version <= 0)
			{
				version = 1;
			}
			else if (version > 6)
			{
				version = 6;
			}
			this.protocolVersion = version;
		}
		public string AttachCurrentThread()
		{
			return this.serverEol;
		}
		public void SetRecordFile(string eol)
		{
			this.serverEol = eol;
		}
		public string GetLocalPath()
		{
			return this.rootDirectory;
		}
		public void SetRootDirectory(string path)
		{
			// Null is stored as empty, which SetListening skips when checking the directory.
			if (path == null)
			{
				path = "";
			}
			this.rootDirectory = path;
		}
		public void SetConnectionPaths(string connectionId, string[] paths)
		{
			SftpChannelSession connection = (SftpChannelSession)this.GetConnection(connectionId);
			// An unknown connection id is ignored.
			if (connection != null)
			{
				connection.SetSearchPaths(paths);
			}
		}
		public override void Reset()
		{
			// The base reset runs first, then this class's defaults are restored.
			base.Reset();
			this.InitDefaults();
		}
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			// Each property here follows one pattern: with no value the current setting is
			// returned as text, otherwise it is applied and "" is returned.
			if (property.IsNamed("ProtocolVersion"))
			{
				if (property.IsValueless())
				{
					return (this.GetRecordFile()) + "";
				}
				// Values outside one to six are clamped by SetBoundPort rather than rejected.
				this.SetBoundPort(property.GetIntValue());
			}
			else if (property.IsNamed("ServerEOL"))
			{
				// The line ending is stored as raw text without checks, and reading returns it
				// unchanged.
				if (property.IsValueless())
				{
					return this.AttachCurrentThread() + "";
				}
				this.SetRecordFile(property.GetRawValue());
			}
			else if (property.IsNamed("LongName"))
			{
				// Per-connection properties take the connection id from the property's index; an
				// id with no connection makes both the read and the write return "" with no error.
				string connectionId = property.GetIndexText();
				SftpChannelSession connection = this.FindConnection(connectionId);
				if (connection != null)
				{
					if (property.IsValueless())
					{
						return connection.ThrowPendingErrors();
					}
					connection.SetPendingName(property.GetRawValue());
				}
			}
			else if (property.IsNamed("DirListBufferSize"))
			{
				string connectionId = property.GetIndexText();
				SftpChannelSession connection = this.FindConnection(connectionId);
				if (connection != null)
				{
					if (property.IsValueless())
					{
						return (connection.OpenRecordFile()) + "";
					}
					connection.SetMaxBatchSize(property.GetIntValue());
				}
			}
			else if (property.IsNamed("SFTPErrorMessage") || property.IsNamed("StatusDescription"))
			{
				// Two property names share the error text of one connection.
				string connectionId = property.GetIndexText();
				SftpChannelSession connection = this.FindConnection(connectionId);
				if (connection != null)
				{
					if (property.IsValueless())
					{
						return connection.GetErrorText();
					}
					connection.SetErrorText(property.GetRawValue());
				}
			}
			else if (property.IsNamed("RestrictUserToHomeDir"))
			{
				string connectionId = property.GetIndexText();
				SftpChannelSession connection = this.FindConnection(connectionId);
				if (connection != null)
				{
					if (property.IsValueless())
					{
						return (connection.Address()) + "";
					}
					connection.SetUseCustomAwtEventQueue(property.GetBooleanValue());
				}
			}
			else if (property.IsNamed("RootDirectory") || property.IsNamed("UserRootDirectory"))
			{
				string connectionId = property.GetIndexText();
				SftpChannelSession connection = this.FindConnection(connectionId);
				if (connection != null)
				{
					if (property.IsValueless())
					{
						return connection.StartTimeoutClock();
					}
					connection.SetBasePath(property.GetRawValue());
				}
			}
			else if (property.IsNamed("ResolveOwnerAndGroup"))
			{
				string connectionId = property.GetIndexText();
				SftpChannelSession connection = this.FindConnection(connectionId);
				if (connection != null)
				{
					if (property.IsValueless())
					{
						return (connection.GetCharsetModeValue()) + "";
					}
					connection.SetFollowLinks(property.GetBooleanValue());
				}
			}
			else
			{
				// Names not handled here go to the base class, whose result is returned as is.
				return base.ApplyConfigProperty(property);
			}
			return "";
		}
		protected internal override SecureTcpClient CreattorleLixion(Socket socket, string connectionId)
		{
			// The new connection receives the server's settings one by one; the protocol version
			// becomes its maximum version and the server root directory its base path.
			SftpChannelSession connection = new SftpChannelSession(this, socket, connectionId);
			connection.SetClientCertificate(this.IsWindowsPlatform());
			connection.SetAdditionalCertificates(this.IsReady());
			connection.SetCompressionList(this.GetConfiguration());
			connection.SetEncryptionList(this.GetSyncLock());
			connection.SetKexList(this.GetCharsetModeValue());
			connection.SetMacList(this.GetLastError());
			string[] algorithms = this.ThrowPendingErrors();
			// An empty algorithm list aborts creation with error 1005 before the connection is
			// returned.
			if (algorithms.Length == 0)
			{
				throw new PgpException(1005, "The specified certificate does not support any configured SSHPublicKeyAlgorithms.");
			}
			connection.SetPublicKeyList(algorithms);
			connection.SetPublicKeyAlgorithmsText(this.GetPubKeyAuthSigAlgorithms());
			connection.SetSniffCompatible(this.GetSendExtInfoCReply());
			connection.SetLocalVersion(this.GetRemoteSshVersion());
			connection.SetMaxVersion(this.GetRecordFile());
			connection.SetBasePath(this.GetLocalPath());
			// LogDebug goes through the text configuration path, formatted as True or False by
			// bool-to-string conversion.
			connection.ApplyConfig("LogDebug=" + (this.IsLogDebug()) + "");
			connection.SetLogLevel(this.GetLogLevel());
			connection.ParseLong(this.GetAuthMethods());
			connection.SetKeyRenegotiationThreshold(this.GetKeyRenegotiationThreshold());
			connection.SetKeepAliveInterval(this.GetKeepAliveInterval2());
			connection.SetKeepAliveCountMax(this.GetKeepAliveCountMax());
			connection.SetMaxPacketSize(this.GetMaxPacketSize());
			return connection;
		}
		protected internal override void RaistorleLixing(string connectionId, int code, bool[] accept)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportFlags(connectionId, code, accept);
			}
		}
		protected internal override void RaiseLog(string connectionId, int level, string message)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportLabel(connectionId, level, message);
			}
		}
		public override void NotifyDataReceived(string connectionId, string channelId)
		{
			base.NotifyDataReceived(connectionId, channelId);
			// After the base class handles the data, the channel it arrived on is closed.
			this.CloseChannel(channelId);
		}
		public override void NotifyAuthRequest(string connectionId, string user, string service, string authMethod, string authParam, bool[] accept, bool[] partialSuccess, string[] availableMethods, string keyAlgorithm)
		{
			// The connection is looked up through the indexed collection returned by
			// OpenRecordFile and cast to SftpChannelSession.
			SftpChannelSession connection = (SftpChannelSession)((ConnectionServer)this).OpenRecordFile()[connectionId];
			// One-element array the report writer may fill with a directory; it starts empty, so a
			// writer that leaves it alone gives an empty working directory.
			string[] homeDirectory = new string[] {
				""
			};
			this.ForwardFileRequest(connectionId, user, service, authMethod, authParam, accept, partialSuccess, availableMethods, homeDirectory, keyAlgorithm);
			// Only an accepted request sets the working directory and then calls PassThrough with
			// the user name; the accept value may be set by the writer, or stays as the caller set
			// it when no writer is attached.
			if (accept[0])
			{
				connection.SetWorkingDirectory(homeDirectory[0]);
				connection.PassThrough(user);
			}
		}
		public void ForwardFileRequest(string connectionId, string user, string service, string authMethod, string authParam, bool[] accept, bool[] partialSuccess, string[] availableMethods, string[] homeDirectory, string keyAlgorithm)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportGroup(connectionId, user, service, authMethod, authParam, accept, partialSuccess, availableMethods, homeDirectory, keyAlgorithm);
			}
		}
		public override void NotifyKeyReceived(string connectionId, string channelId, string channelType, byte[] data, bool[] accept)
		{
			this.OpenSessionChannel(connectionId, "Received open channel request for " + channelType + " service.");
			// Only the channel type "session" is accepted, compared without regard to case; every
			// request is logged first.
			if (StringHelper.EqualsIgnoreCase(channelType, "session"))
			{
				accept[0] = true;
				return;
			}
			accept[0] = false;
		}
		public override void NotifyTerminalData(string connectionId, string channelId, byte[] data)
		{
			base.NotifyTerminalData(connectionId, channelId, data);
		}
		public override void NotifyCertificateRequest(string connectionId, string channelId, string requestType, byte[] data, bool[] accept)
		{
			if (StringHelper.EqualsIgnoreCase(requestType, "subsystem"))
			{
				// The data is parsed in order: a byte, a 32-bit integer, a string and a boolean
				// are skipped to reach the subsystem name.
				ByteBuffer4 buffer = new ByteBuffer4(data);
				buffer.ReadByte();
				buffer.ReadInt32();
				buffer.ReadString();
				buffer.ReadBool();
				string subsystem = buffer.ReadString();
				SftpChannelSession connection = this.FindConnection(connectionId);
				this.OpenSessionChannel(connectionId, "Received channel request for subsystem " + subsystem + ".");
				// The subsystem name is also compared without case, so SFTP in capitals is
				// accepted.
				if (StringHelper.EqualsIgnoreCase(subsystem, "sftp"))
				{
					// Binding happens only when the connection's IsWindowsPlatform value is empty;
					// the request is accepted either way.
					if (connection.IsWindowsPlatform().Length == 0)
					{
						connection.SetBoundPath(channelId);
					}
					accept[0] = true;
					return;
				}
			}
			// Any other request type, and a subsystem other than sftp, reaches this rejection; in
			// the subsystem case both log lines are written.
			this.OpenSessionChannel(connectionId, "Received channel request for " + requestType + " .");
			accept[0] = false;
		}
		public override void NotifyMessageSent(string connectionId, string channelId, string requestType, byte[] data)
		{
			base.NotifyMessageSent(connectionId, channelId, requestType, data);
		}
		public override void NotifyKeyboardPrompt(string connectionId, string service, bool[] accept)
		{
			this.OpenSessionChannel(connectionId, "Received request for service " + service + ".");
			// Only the service "ssh-userauth" is accepted, case-insensitively.
			if (StringHelper.EqualsIgnoreCase(service, "ssh-userauth"))
			{
				accept[0] = true;
				return;
			}
			accept[0] = false;
		}
		public void OpenSessionChannel(string connectionId, string message)
		{
			this.NotifyUserMessage(connectionId, message);
			// The same text goes to the user-message channel and to the log at level 1 under the
			// default category.
			this.NotifyLogEvent(connectionId, 1, message, SshServerSession.DefaultLogCategory);
		}
		public override void NotifyUserMessage(string connectionId, string message)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportPair(connectionId, message);
			}
		}
		public override void NotifyLogEvent(string connectionId, int level, string message, string category)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportEntry(connectionId, level, message, category);
			}
		}
		public override void NotifyChannelClosed(string connectionId, SshChannel channel)
		{
			base.NotifyChannelClosed(connectionId, channel);
			// After base handling, the session is marked disconnected with both arguments false.
			this.SetConnected(false, false);
		}
		protected internal override void RaistorleLixionClosed(string connectionId, int code, string description)
		{
			// The base handling runs before the writer sees the event, here and in the removal
			// case below.
			base.RaistorleLixionClosed(connectionId, code, description);
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportText(connectionId, code, description);
			}
		}
		protected internal override void RaistorleLixionRemoved(string connectionId, int code, string description)
		{
			base.RaistorleLixionRemoved(connectionId, code, description);
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportValue(connectionId, code, description);
			}
		}
		public void NotifyTransfer(string connectionId, string user, string path, int flags, string[] values, int[] result)
		{
			// The result array is filled by the writer; these relay methods add nothing of their
			// own.
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportTable(connectionId, user, path, flags, values, result);
			}
		}
		public void NotifyListing(string connectionId, string user, string path, bool beforeExec, int[] result)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportSummary(connectionId, user, path, beforeExec, result);
			}
		}
		public void NotifyDirectoryInfo(string connectionId, string user, string path, string handle, int[] result)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportSection(connectionId, user, path, handle, result);
			}
		}
		public void SyncAttributes(string connectionId, string user, string path, int flags, SftpFileAttributes attributes, int[] result)
		{
			if (this.reportWriter != null)
			{
				// Each value goes into a one-element array the writer may rewrite.
				int[] version = new int[] {
					attributes.GetVersion()
				};
				long[] accessTime = new long[] {
					attributes.GetAccessTime()
				};
				string[] ownerName = new string[] {
					attributes.GetOwnerName()
				};
				string[] groupName = new string[] {
					attributes.GetGroupName()
				};
				int[] permissions = new int[] {
					attributes.GetPermissions()
				};
				long[] size = new long[] {
					attributes.GetSize()
				};
				long[] modifyTime = new long[] {
					attributes.GetModifyTime()
				};
				long[] createTime = new long[] {
					attributes.GetCreateTime()
				};
				int[] uid = new int[] {
					attributes.GetUid()
				};
				int[] gid = new int[] {
					attributes.GetGid()
				};
				string[] serialized = new string[] {
					SftpHelper.SerializeAttributes(attributes)
				};
				this.reportWriter.WriteReportMatrix(connectionId, user, path, flags, version, accessTime, ownerName, groupName, permissions, size, modifyTime, createTime, uid, gid, serialized, result);
				// Values are copied back only when the writer leaves result[0] at 0; the
				// serialized text is applied last, after all individual setters.
				if (result[0] == 0)
				{
					attributes.SetVersion(version[0]);
					attributes.SetAccessTime(accessTime[0]);
					attributes.SetOwnerName(ownerName[0]);
					attributes.SetGroupName(groupName[0]);
					attributes.SetPermissions(permissions[0]);
					attributes.SetSize(size[0]);
					attributes.SetModifyTime(modifyTime[0]);
					attributes.SetCreateTime(createTime[0]);
					attributes.SetUid(uid[0]);
					attributes.SetGid(gid[0]);
					SftpHelper.ApplyAttributeString(attributes, serialized[0]);
				}
			}
		}
		public void NotifyStat(string connectionId, string user, string path, SftpFileAttributes attributes, bool beforeExec, int[] result)
		{
			if (this.reportWriter != null)
			{
				// Unlike SyncAttributes, attribute values go to the writer by value, so its
				// changes do not flow back into attributes; only the result array can carry a
				// reply.
				this.reportWriter.WriteReportDetail(connectionId, user, path, attributes.GetVersion(), attributes.GetAccessTime(), attributes.GetOwnerName(), attributes.GetGroupName(), attributes.GetPermissions(), attributes.GetSize(), attributes.GetModifyTime(), attributes.GetCreateTime(), attributes.GetUid(), attributes.GetGid(), SftpHelper.SerializeAttributes(attributes), beforeExec, result);
			}
		}
		public void NotifyBoolResult(string connectionId, string user, string path, bool beforeExec, int[] result)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportNote(connectionId, user, path, beforeExec, result);
			}
		}
		public void NotifyRealPath(string connectionId, string user, string path, SftpFileAttributes attributes, bool beforeExec, int[] result)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportRow(connectionId, user, path, attributes.GetVersion(), attributes.GetAccessTime(), attributes.GetOwnerName(), attributes.GetGroupName(), attributes.GetPermissions(), attributes.GetSize(), attributes.GetModifyTime(), attributes.GetCreateTime(), attributes.GetUid(), attributes.GetGid(), SftpHelper.SerializeAttributes(attributes), beforeExec, result);
			}
		}
		public void NotifyOpenDir(string connectionId, string user, string path, int access, int flags, SftpFileAttributes attributes, string[] handle, bool beforeExec, int[] result)
		{
			if (this.reportWriter != null)
			{
				// The handle and result arrays are the writer's outlets here; attribute values
				// travel one way as in NotifyStat.
				this.reportWriter.WriteReportFull(connectionId, user, path, access, flags, attributes.GetVersion(), attributes.GetAccessTime(), attributes.GetOwnerName(), attributes.GetGroupName(), attributes.GetPermissions(), attributes.GetSize(), attributes.GetModifyTime(), attributes.GetCreateTime(), attributes.GetUid(), attributes.GetGid(), SftpHelper.SerializeAttributes(attributes), handle, beforeExec, result);
			}
		}
		public void NotifyRemoved(string connectionId, string user, string path, long offset, int length, int[] result)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportCount(connectionId, user, path, offset, length, result);
			}
		}
		public void NotifyModified(string connectionId, string user, string path, long offset, bool beforeExec, int[] result)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportFlag(connectionId, user, path, offset, beforeExec, result);
			}
		}
		public void NotifyDirRead(string connectionId, string user, string path, string newPath, int flags, bool beforeExec, int[] result)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportOption(connectionId, user, path, newPath, flags, beforeExec, result);
			}
		}
		public void NotifyLinkResult(string connectionId, string user, string path, bool beforeExec, int[] result)
		{
			if (this.reportWriter != null)
			{
				this.reportWriter.WriteReportStatus(connectionId, user, path, beforeExec, result);
			}
		}
	}
}
