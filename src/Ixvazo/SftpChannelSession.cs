/*
 * Serves SFTP over one SSH server connection. ParseStream splits incoming channel data into
 * length-prefixed packets. ProcessPacket dispatches each packet by type to a Handle method, and
 * WriteSendBufferdData frames the reply and writes it back. The Handle methods decode request
 * fields and delegate to the public WriteIndex and ReadIndexBlock methods. Those resolve client
 * paths against the working directory, act on the local file system when a local root (outDir) is
 * set, and call the SftpSubsystem handler before and after the action. Open files and directory
 * listings live in openHandles under string handles, and SyncLock guards that table and the flags
 * that serialize packet handling and sending.
 */
using System;
using System.Collections;
using System.IO;

namespace Ixvazo {
	/// <summary>
	/// The public WriteIndex and ReadIndexBlock methods report their outcome in element 0 of a
	/// one-element int array. The Handle methods send that value back to the client as the result
	/// code, and 0 means success.
	/// </summary>
	internal sealed class SftpChannelSession : SshServerConnection, IIndexWriter {
		/// <summary>
		/// Initial size of the packet reassembly buffer, and the read chunk size given to each
		/// SftpChannel this class creates.
		/// </summary>
		private const int DefaultBufferSize = 4096;
		/// <summary>
		/// ParseStream has two states. In ReadingLength it collects the 4-byte big-endian length
		/// prefix into headerBuffer; in ReadingData it collects that many body bytes into
		/// bufferRawPacket.
		/// </summary>
		private const int ReadingLength = 0;
		private const int ReadingData = 1;
		private const int LengthSize = 4;

		public const int OpenRead = 1;
		public const int OpenWrite = 2;
		public const int OpenCreate = 3;

		/// <summary>
		/// Stays null unless the constructor's source is an SftpSubsystem; every Notify method
		/// skips its callback when it is null.
		/// </summary>
		private SftpSubsystem handler;

		/// <summary>
		/// Upper bound for the version chosen in HandleInit; also handed to new channels through
		/// RestoreWindow.
		/// </summary>
		private int maxVersion;
		/// <summary>
		/// Version agreed in HandleInit. It decides which optional request fields are read (flags,
		/// access, rename flags) and how attributes and names are written.
		/// </summary>
		private int negotiatedVersion;
		/// <summary>
		/// True while a reply is being written; WriteSendBufferdData waits on it so two replies are
		/// never written at the same time.
		/// </summary>
		private bool waitEmptyIO;

		/// <summary>
		/// Number of length-prefix bytes received so far, from 0 to LengthSize.
		/// </summary>
		private int bufferIndex;
		/// <summary>
		/// Body length taken from the current length prefix.
		/// </summary>
		private int bufferSize;
		/// <summary>
		/// Number of body bytes received so far; it counts up from 0 until it equals bufferSize.
		/// </summary>
		private int bufferRemain;
		private int bufferType;

		/// <summary>
		/// True while ProcessPacket is handling a packet. Other callers wait until the finally
		/// block clears it.
		/// </summary>
		private bool waitInit;
		/// <summary>
		/// Last numeric handle issued; incremented under SyncLock so each call to GetNextFileHandle
		/// yields a new number.
		/// </summary>
		private int maxhandle;
		/// <summary>
		/// Set by SetSearchPaths. WriteIndexNames clears it just before its after-callback, so
		/// afterwards it shows whether the handler supplied listing entries.
		/// </summary>
		private bool entriesSupplied;
		/// <summary>
		/// When true, ResolvePath and ResolveLocalPath replace a path that lies outside the working
		/// directory with the working directory itself.
		/// </summary>
		private bool restrictToRoot;
		/// <summary>
		/// Lets WriteIndexOffset close a handle that holds the file open and then retry a failed
		/// delete.
		/// </summary>
		private bool allowOpenFileDelete;

		/// <summary>
		/// Name of the channel carrying SFTP traffic; empty when none is bound. OnChannelData
		/// routes only this channel's data to the parser, and OnChannelClosed clears it.
		/// </summary>
		protected internal string BoundPath = "";

		private byte[] headerBuffer = new byte[LengthSize];
		/// <summary>
		/// Reused for every packet body and replaced by a larger array when a packet exceeds it; it
		/// never shrinks.
		/// </summary>
		private byte[] bufferRawPacket = new byte[DefaultBufferSize];

		private string languageTag = "";
		private string errorDetail = "";
		private string longName = "";
		/// <summary>
		/// Data exchanged with the handler during read and write callbacks. ReadIndexBlock puts
		/// what it read here and takes a replacement array set through WriteEscaped or
		/// SetResultDataRange. WriteIndexBlock puts the incoming bytes here.
		/// </summary>
		private byte[] resultData = SecurityProvider.EmptyBytes;
		/// <summary>
		/// Local root directory. When it is empty, the WriteIndex methods skip their local file
		/// operations and the result comes from the handler callbacks.
		/// </summary>
		private string outDir = "";
		/// <summary>
		/// Maps each handle string to the OpenFileHandle of an open file or directory listing.
		/// </summary>
		private Hashtable openHandles = new Hashtable();
		private string[] suppliedEntries = EmptyStrings;
		/// <summary>
		/// Working directory; ForwardAuthentication sets it from the handler's home directory, and
		/// relative client paths are combined with it.
		/// </summary>
		private string currentPath = "";
		/// <summary>
		/// User name kept after authentication and passed to every handler callback.
		/// </summary>
		private string userName = "";
		/// <summary>
		/// Message for the next SendError, which uses it and then resets it; when it is empty, a
		/// default text for the code is used.
		/// </summary>
		private string tmpMessage = "";

		private bool followLinks = true;
		private bool useDefaultMode = true;
		/// <summary>
		/// Maximum number of entries in one HandleReadDir reply; it also sizes that method's
		/// arrays.
		/// </summary>
		private int maxBufferSize = 200;

		internal SftpChannelSession(object source, System.Net.Sockets.Socket sock, string path)
				: base(source, sock, path) {
			// Only an SftpSubsystem source becomes the handler that receives callbacks.
			if (source != null && source is SftpSubsystem) {
				handler = (SftpSubsystem)source;
			}
			SetPollTiming(100, 1);
		}

		public int IsPlatformSecurityEnabled() {
			return maxVersion;
		}

		public void SetMaxVersion(int maxVersion) {
			this.maxVersion = maxVersion;
		}

		public int GetLocalPath() {
			return negotiatedVersion;
		}

		public void SetProtocolVersion(int negotiatedVersion) {
			this.negotiatedVersion = negotiatedVersion;
		}

		public string IsWindowsPlatform() {
			return BoundPath;
		}

		public void SetBoundPath(string boundPath) {
			this.BoundPath = boundPath;
		}

		public string GetActiveThread() {
			return languageTag;
		}

		public void SetThreadCulture(string languageTag) {
			this.languageTag = languageTag;
		}

		public string GetDelay() {
			return errorDetail;
		}

		public void ApplyConfig(string errorDetail) {
			this.errorDetail = errorDetail;
		}

		public byte[] IsReady() {
			return resultData;
		}

		/// <summary>
		/// A null array is treated as length 0, so resultData becomes the shared empty array.
		/// </summary>
		public void WriteEscaped(byte[] data) {
			SetResultDataRange(data, 0, data != null ? data.Length : 0);
		}

		public void SetResultDataRange(byte[] data, int off, int len) {
			// Null data or a zero length both leave resultData as the shared empty array instead
			// of an empty range.
			if (data == null || len == 0) {
				resultData = SecurityProvider.EmptyBytes;
				return;
			}
			resultData = StringHelper.CopyRange(data, off, len);
		}

		public string[] GetState() {
			return suppliedEntries;
		}

		public void SetSearchPaths(string[] entries) {
			// The flag is set even for null input, which is stored as an empty array, so the
			// handler can supply an empty listing on purpose.
			entriesSupplied = true;
			this.suppliedEntries = entries != null
					? entries
					: EmptyStrings;
		}

		public string StartTimeoutClock() {
			return outDir;
		}

		public void SetBasePath(string defaultDirectory) {
			// A non-empty directory is made absolute and loses one trailing slash or backslash,
			// unless it is a single character, so a root of "/" is kept. For example, an absolute
			// form "/srv/data/" is stored as "/srv/data". An IOException is rethrown as
			// PgpException, and an empty string is stored unchanged.
			if (defaultDirectory.Length > 0) {
				FilePath file = new FilePath(defaultDirectory);
				try {
					defaultDirectory = file.GetAbsolutePath();
					if (defaultDirectory.EndsWith("\\", StringComparison.Ordinal)
							|| defaultDirectory.EndsWith("/", StringComparison.Ordinal)) {
						if (defaultDirectory.Length > 1) {
							defaultDirectory = StringHelper.Substring(defaultDirectory, 0,
									defaultDirectory.Length - 1);
						}
					}
				} catch (IOException e) {
					throw new PgpException(e);
				}
			}
			outDir = defaultDirectory;
		}

		public bool UpdateDelayClock() {
			// Every local file operation in this class is gated on this check.
			return outDir.Length > 0;
		}

		public bool Address() {
			return restrictToRoot;
		}

		public void SetUseCustomAwtEventQueue(bool restrictToRoot) {
			this.restrictToRoot = restrictToRoot;
		}

		public bool GetCharsetModeValue() {
			return followLinks;
		}

		public void SetFollowLinks(bool followLinks) {
			this.followLinks = followLinks;
		}

		public string GetConfiguration() {
			return currentPath;
		}

		public void SetWorkingDirectory(string currentDir) {
			// The directory is combined onto "/" before it is stored, so relative input is taken
			// from the root.
			this.currentPath = SftpHelper.CombinePath("/", currentDir, true);
		}

		private string GetNextFileHandle() {
			// Handles are the decimal text of an increasing counter, "1", "2" and so on. Locks in
			// C# are reentrant, so callers that already hold SyncLock can call this.
			lock (SyncLock) {
				maxhandle++;
				return maxhandle.ToString();
			}
		}

		public string GetPendingMessage() {
			return userName;
		}

		public void PassThrough(string userName) {
			this.userName = userName;
		}

		public string ThrowPendingErrors() {
			return longName;
		}

		public void SetPendingName(string longName) {
			this.longName = longName;
		}

		public int OpenRecordFile() {
			return maxBufferSize;
		}

		public void SetMaxBatchSize(int max_buffer_size) {
			maxBufferSize = max_buffer_size;
		}

		public string GetErrorText() {
			return tmpMessage;
		}

		public void SetErrorText(string message) {
			tmpMessage = message;
		}

		public bool GetUseDefaultMode() {
			return useDefaultMode;
		}

		public void SetUseDefaultMode(bool useDefaultMode) {
			this.useDefaultMode = useDefaultMode;
		}

		public bool GetAllowOpenFileDelete() {
			return allowOpenFileDelete;
		}

		public void SetAllowOpenFileDelete(bool allowOpenFileDelete) {
			this.allowOpenFileDelete = allowOpenFileDelete;
		}

		public override bool IsTransportEncrypted() {
			return handler.IsTransportEncrypted();
		}

		////////////////////////////////////////////////////////////

		private void WriteSendBufferdData(ByteBuffer4 packet) {
			// Under SyncLock, waits until no other reply is being written and the key exchange is
			// done, then claims the writer by setting waitEmptyIO. The write itself happens
			// outside the lock.
			lock (SyncLock) {
				while (waitEmptyIO) {
					((ExpectSession)this).GetSyncLock();
				}

				if (!waitEmptyIO) {
					while (!IsKeyExchangeDone()) {
						((ExpectSession)this).GetSyncLock();
					}
				}

				waitEmptyIO = true;
			}

			try {
				// Fills the 4-byte placeholder that InitializePacket reserved with the packet
				// length minus that prefix; a 9-byte buffer gets the value 5.
				packet.WriteInt32At(0, packet.GetLength() - 4);
				WriteChannelData(GetChannelFile(), packet.GetData(), 0, packet.GetLength());
			} finally {
				// Logging and releasing the writer run in finally, so a write that throws still
				// clears waitEmptyIO and does not block later replies.
				WriteIndexFlag(packet, true);

				lock (SyncLock) {
					waitEmptyIO = false;
					DictionaryHelper.Commit(SyncLock);
				}
			}
		}

		protected internal SshChannel GetChannelFile() {
			// Returns null when no SFTP channel is bound; otherwise asks the handler for the
			// channel named BoundPath.
			if (BoundPath == null || BoundPath.Length == 0) {
				return null;
			}
			return handler.GetChannel(BoundPath);
		}

		protected internal byte ReadPacketType(ByteBuffer4 buffer) {
			// Byte 0 of the body is the type byte that ParseStream skipped. HandleStat and
			// HandleSetStat call this again after reading fields to tell request variants apart.
			return buffer.GetByteAt(0);
		}

		private ByteBuffer4 InitializePacket(byte type) {
			// A reply starts with a zero length placeholder, which WriteSendBufferdData
			// overwrites, followed by the type byte.
			ByteBuffer4 buffer = new ByteBuffer4();
			buffer.AppendInt32(0);
			buffer.AppendByte(type);
			return buffer;
		}

		private string[] ReceivePath(ByteBuffer4 stream) {
			// Walks the 4-byte lengths from the current position to count the remaining
			// length-prefixed strings, stopping at a negative length, then reads that many UTF-8
			// strings. For example, remaining bytes [0 0 0 1 'a'][0 0 0 2 'b' 'c'] give a count of
			// 2 and the names "a" and "bc".
			int count = 0;
			int index = stream.GetPosition();
			while (index < stream.GetLength()) {
				int length = stream.ReadInt32At(index);
				if (length < 0) {
					break;
				}
				index += 4 + length;
				count++;
			}
			string[] names = new string[count];
			for (int i = 0; i < count; i++) {
				names[i] = stream.ReadEncoded("UTF-8");
			}
			return names;
		}

		/// <summary>
		/// Every result code, success included, is sent from here as a type-101 reply carrying the
		/// id, the code, a message and languageTag.
		/// </summary>
		private void SendError(int id, int err_code) {
			// A message placed in tmpMessage beforehand, as HandleExtended does, takes precedence
			// over the default text for the code.
			if (tmpMessage.Length == 0) {
				tmpMessage = SftpHelper.GetErrorMessage(err_code);
			}

			ByteBuffer4 stream = InitializePacket(101);
			stream.AppendInt32(id);
			stream.AppendInt32(err_code);
			stream.AppendNamedString(tmpMessage, "UTF-8");
			// Reset after use so the message does not carry over into the next reply.
			tmpMessage = "";
			stream.AppendString(languageTag);
			WriteSendBufferdData(stream);
		}

		private void SendFileObjectData(ByteBuffer4 stream, SftpFileAttributes fileObj, string file_name, string name) {
			// Each entry is the name, then (for version 3 and below) a long listing line, then an
			// attributes block.
			stream.AppendNamedString(name, "UTF-8");
			if (negotiatedVersion <= 3) {
				if (file_name.Length > 0) {
					stream.AppendNamedString(file_name, "UTF-8");
				} else {
					// With no long name supplied, the line is built from the attributes:
					// permission string, a link count of 1, owner and group ("0" when empty), the
					// GetAccessTime value and a date formatted from GetCreateTime, then the name.
					// Without attributes the line is just the name.
					string dirAsString = name;
					if (fileObj != null) {
						dirAsString = fileObj.GetPermissionString() + " 1";
						dirAsString += " " + (fileObj.GetOwnerName().Length > 0 ? fileObj.GetOwnerName() : "0");
						dirAsString += " " + (fileObj.GetGroupName().Length > 0 ? fileObj.GetGroupName() : "0");
						dirAsString += " " + fileObj.GetAccessTime().ToString();
						dirAsString += " " + SyndicationDate.FormatDate(new DateTime(TimeConverter.FromUnixMillis(fileObj.GetCreateTime())), "MMM d HH:mm") + " " + name;
					}
					stream.AppendNamedString(dirAsString, "UTF-8");
				}
			}
			if (fileObj == null) {
				// Missing attributes are written as a new empty SftpFileAttributes, so the entry
				// still gets an attributes block.
				fileObj = new SftpFileAttributes();
			}
			fileObj.WriteAttributes(stream, negotiatedVersion);
		}

		private void SetAttribute(SftpFileAttributes fileObj) {
			// Sets a fixed flags value. For version 3 and below it also ORs extra bits into the
			// permissions, chosen by GetVersion values 1, 2 and 3; any other value leaves the
			// permissions unchanged.
			fileObj.SetFlags(4799);
			if (negotiatedVersion <= 3) {
				if (fileObj.GetVersion() == 2) {
					fileObj.SetPermissions(fileObj.GetPermissions() | SecurityProvider.FlagSmallest);
				}
				if (fileObj.GetVersion() == 1) {
					fileObj.SetPermissions(fileObj.GetPermissions() | 32768);
				}
				if (fileObj.GetVersion() == 3) {
					fileObj.SetPermissions(fileObj.GetPermissions() | 40960);
				}
			}
		}

		public void WriteIndexFlag(ByteBuffer4 buffer, bool send) {
			// Logs a description of the packet, in either direction as given by send, when the log
			// level is above 1; the third DescribePacket argument is true only above 2.
			if (GetLogLevel() > 1) {
				ForwardTriple(GetLogLevel(), SftpClient.DescribePacket(buffer, send, GetLogLevel() > 2, GetLogFileData()), "Info");
			}
		}

		protected internal void ProcessPacket(ByteBuffer4 buffer) {
			// Loops until it can claim waitInit under SyncLock, so only one packet is handled at a
			// time. The finally block below releases it even when a handler throws.
			while (true) {
				lock (SyncLock) {
					if (!waitInit) {
						waitInit = true;
						break;
					}
				}
				((ExpectSession)this).GetSyncLock();
			}

			// Reset for each request so detail from an earlier request is not reported again.
			errorDetail = "";
			try {
				WriteIndexFlag(buffer, false);
				byte type = ReadPacketType(buffer);

				switch (type) {
					case 1:
						HandleInit(buffer);
						break;
					case 16:
						HandleRealPath(buffer);
						break;
					case 11:
						HandleReadLink(buffer);
						break;
					case 12:
						HandleReadDir(buffer);
						break;
					case 4:
						HandleClose(buffer);
						break;
					// Types 7, 8 and 17 share HandleStat, which singles out 8 by reading the type
					// again.
					case 7:
					case 8:
					case 17:
						HandleStat(buffer);
						break;
					case 13:
						HandleRemoveFile(buffer);
						break;
					case 18:
						HandleRename(buffer);
						break;
					case 15:
						HandleRmdir(buffer);
						break;
					case 14:
						HandleMkdir(buffer);
						break;
					// Types 9 and 10 share HandleSetStat, where 10 names its target by handle.
					case 9:
					case 10:
						HandleSetStat(buffer);
						break;
					case 3:
						HandleOpen(buffer);
						break;
					case 5:
						HandleRead(buffer);
						break;
					case 6:
						HandleWrite(buffer);
						break;
					case 200:
						HandleExtended(buffer);
						break;
					default:
						// Unknown types are logged and answered with code 8. The id can be read
						// directly because ParseStream already consumed the type byte.
						LogInfo("Received unsupported SFTP packet type: "
								+ ReadPacketType(buffer).ToString() + ".");
						SendError(buffer.ReadInt32(), 8);
						break;
				}
			} finally {
				lock (SyncLock) {
					waitInit = false;
				}
			}
		}

		/*
		 * 6.1 Protocol initialization
		 */

		protected internal void HandleInit(ByteBuffer4 buffer) {
			// A version of zero or below is treated as 1 before it is capped to maxVersion. For
			// example, client 6 with maxVersion 3 gives 3, and client 0 with maxVersion 3 gives 1.
			int clientVersion = buffer.ReadInt32();

			if (clientVersion <= 0) {
				clientVersion = 1;
			}
			negotiatedVersion = Math.Min(clientVersion, maxVersion);
			LogInfo("Negotiated SFTP protocol draft version: " + negotiatedVersion.ToString());

			ByteBuffer4 stream = InitializePacket(2);
			stream.AppendInt32(negotiatedVersion);

			// Above version 3, one extension pair is appended: the name "newline" and the value
			// from handler.AttachCurrentThread, which CreateChannelInstance also uses.
			if (handler != null && negotiatedVersion > 3) {
				stream.AppendString("newline");
				stream.AppendString(handler.AttachCurrentThread());
			}
			WriteSendBufferdData(stream);
		}

		protected internal void HandleRealPath(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string path = buffer.ReadEncoded("UTF-8");
			int ctrl = 1;
			string[] paths = EmptyStrings;
			// The control byte (default 1) and the extra path components are read only if bytes
			// remain, so shorter requests still parse.
			if (buffer.GetRemaining() > 0) {
				ctrl = buffer.ReadByte();
			}
			if (buffer.GetRemaining() > 0) {
				paths = ReceivePath(buffer);
			}

			int[] responseValue = new int[1];
			string[] path1 = new string[] {""};
			SftpFileAttributes fileObj = new SftpFileAttributes();

			// WriteIndexList resolves the path and lets the handler change it, then attributes are
			// looked up for the result. Only with control value 3 does a failed lookup become code
			// 2; otherwise the name reply is sent anyway.
			WriteIndexList(path, ctrl, paths, path1, responseValue);

			if (responseValue[0] == 0) {
				WriteIndexEntry(path1[0], false, 0, fileObj, responseValue);
				if (ctrl == 3 && responseValue[0] != 0) {
					SendError(id, 2);
					return;
				}
				ByteBuffer4 stream = InitializePacket(104);
				stream.AppendInt32(id);
				stream.AppendInt32(1);
				// The reply holds exactly one entry, using longName as left by the attribute
				// lookup or the handler.
				SendFileObjectData(stream, fileObj, longName, path1[0]);
				WriteSendBufferdData(stream);
				return;
			}
			SendError(id, responseValue[0]);
		}

		protected internal void HandleReadLink(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string path = buffer.ReadEncoded("UTF-8");

			string[] fullPath = new string[] {""};
			int[] responseValue = new int[1];

			// WriteIndexNames opens a directory listing for the path; on success fullPath[0] holds
			// the new handle string, which the reply carries.
			WriteIndexNames(path, fullPath, responseValue);

			if (responseValue[0] == 0) {
				ByteBuffer4 stream = InitializePacket(102);
				stream.AppendInt32(id);
				stream.AppendString(fullPath[0]);
				WriteSendBufferdData(stream);
				return;
			}
			SendError(id, responseValue[0]);
		}

		/*
		 * 6.4 File Close
		 */

		protected internal void HandleClose(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string path = buffer.ReadString();
			int[] responseValue = new int[1];

			// Closes the handle and answers with the resulting code, which is 0 on success.
			WriteIndexSize(path, responseValue);
			SendError(id, responseValue[0]);
		}

		protected internal void HandleReadDir(ByteBuffer4 handle) {
			int id = handle.ReadInt32();
			string path = handle.ReadString();

			int[] responseValue = new int[1];
			string[] filename = new string[] {""};
			// Parallel arrays hold up to maxBufferSize entries collected from the listing handle,
			// one WriteIndexSet call each.
			SftpFileAttributes[] fileObj = new SftpFileAttributes[maxBufferSize];
			string[] fullPath = new string[maxBufferSize];
			string[] fileId = new string[maxBufferSize];
			int range = maxBufferSize;

			for (int i = 0; i < maxBufferSize; i++) {
				fileObj[i] = new SftpFileAttributes();

				WriteIndexSet(path, filename, fileObj[i], responseValue);

				fullPath[i] = filename[0];
				// longName is captured for each entry because WriteIndexEntry resets it for every
				// file.
				fileId[i] = longName;
				// The first non-zero code ends the batch and leaves out the failing slot; a code
				// at i = 3 sends entries 0 to 2.
				if (responseValue[0] != 0) {
					range = i;
					break;
				}
			}

			// An empty batch sends the failing code instead; that is 1 when the listing is
			// exhausted.
			if (range > 0) {
				ByteBuffer4 stream = InitializePacket(104);
				stream.AppendInt32(id);
				stream.AppendInt32(range);
				for (int i = 0; i < range; i++) {
					SendFileObjectData(stream, fileObj[i], fileId[i], fullPath[i]);
				}
				WriteSendBufferdData(stream);
				return;
			}
			SendError(id, responseValue[0]);
		}

		protected internal void HandleStat(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string path = buffer.ReadEncoded("UTF-8");
			// This default control value is used when the request has no flags field, which is the
			// case at version 3 and below.
			int ctrl = 65535;
			if (negotiatedVersion > 3) {
				ctrl = buffer.ReadInt32();
			}
			// Type 8 treats the path field as a handle; types 7 and 17 resolve it as a path.
			bool isNext = ReadPacketType(buffer) == 8;
			int[] responseValue = new int[1];
			SftpFileAttributes fileObj = new SftpFileAttributes();

			WriteIndexEntry(path, isNext, ctrl, fileObj, responseValue);

			if (responseValue[0] == 0) {
				ByteBuffer4 stream = InitializePacket(105);
				stream.AppendInt32(id);
				fileObj.WriteAttributes(stream, negotiatedVersion);
				WriteSendBufferdData(stream);
				return;
			}
			SendError(id, responseValue[0]);
		}

		protected internal void HandleSetStat(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string path = buffer.ReadEncoded("UTF-8");
			// Type 10 treats the path field as a handle, and the attributes that follow are parsed
			// for the negotiated version.
			bool byHandle = ReadPacketType(buffer) == 10;
			SftpFileAttributes fileObj = new SftpFileAttributes(buffer, negotiatedVersion);
			int[] responseValue = new int[1];

			WriteIndexKey(path, byHandle, fileObj, responseValue);
			SendError(id, responseValue[0]);
		}

		protected internal void HandleMkdir(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string path = buffer.ReadEncoded("UTF-8");

			// Attributes follow the path; WriteIndexRange applies them after the directory is
			// created.
			SftpFileAttributes fileObj = new SftpFileAttributes(buffer, negotiatedVersion);
			int[] responseValue = new int[1];
			WriteIndexRange(path, fileObj, responseValue);
			SendError(id, responseValue[0]);
		}

		protected internal void HandleRename(ByteBuffer4 stream) {
			int id = stream.ReadInt32();
			string oldp = stream.ReadEncoded("UTF-8");
			string newp = stream.ReadEncoded("UTF-8");
			int renameFlags = 0;
			// The flags field exists only above version 3; older requests rename with flags 0.
			if (negotiatedVersion > 3) {
				renameFlags = stream.ReadInt32();
			}
			int[] responseValue = new int[1];

			WriteIndexPair(oldp, newp, renameFlags, responseValue);
			SendError(id, responseValue[0]);
		}

		protected internal void HandleRemoveFile(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string path = buffer.ReadEncoded("UTF-8");
			int[] responseValue = new int[1];

			WriteIndexOffset(path, responseValue);
			SendError(id, responseValue[0]);
		}

		protected internal void HandleRmdir(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string path = buffer.ReadEncoded("UTF-8");
			int[] responseValue = new int[1];

			WriteIndexCount(path, responseValue);
			SendError(id, responseValue[0]);
		}

		protected internal void HandleOpen(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string fileName = buffer.ReadEncoded("UTF-8");
			int access = 0;
			// From version 5 an access field comes before the open mode; earlier versions pass 0.
			if (negotiatedVersion >= 5) {
				access = buffer.ReadInt32();
			}
			int mode = buffer.ReadInt32();
			SftpFileAttributes fileObj = new SftpFileAttributes(buffer, negotiatedVersion);

			int[] responseValue = new int[1];
			string[] fullPath = new string[] {""};
			// On success fullPath[0] holds the handle string, not a path.
			WriteIndexMap(fileName, access, mode, fileObj, fullPath, responseValue);

			if (responseValue[0] == 0) {
				ByteBuffer4 stream = InitializePacket(102);
				stream.AppendInt32(id);
				stream.AppendString(fullPath[0]);
				WriteSendBufferdData(stream);
				return;
			}
			SendError(id, responseValue[0]);
		}

		protected internal void HandleRead(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string path = buffer.ReadString();
			long pos = buffer.ReadInt64();
			// The requested length is capped at 131072 bytes before allocation, and a negative
			// length is rejected with code 4.
			int len = Math.Min(buffer.ReadInt32(), 131072);
			int[] responseValue = new int[1];
			if (len < 0) {
				SendError(id, 4);
				return;
			}
			byte[] outHandle = new byte[len];
			int length = ReadIndexBlock(path, pos, len, outHandle, responseValue);
			if (responseValue[0] == 0) {
				ByteBuffer4 stream = InitializePacket(103);
				stream.AppendInt32(id);
				// Only the first length bytes are sent. That may be fewer than requested, or data
				// the handler put in place of the local read.
				stream.AppendLengthPrefixed(outHandle, 0, length);
				WriteSendBufferdData(stream);
				return;
			}
			SendError(id, responseValue[0]);
		}

		protected internal void HandleWrite(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string path = buffer.ReadString();
			long pos = buffer.ReadInt64();
			byte[] bufr = buffer.ReadLengthPrefixed();
			int[] responseValue = new int[1];

			// Writes the length-prefixed data at pos and answers with the resulting code.
			WriteIndexBlock(path, bufr, pos, responseValue);

			SendError(id, responseValue[0]);
		}

		/*
		 * 7.9 Extensions
		 *
		 *   The SSH_FXP_EXTENDED request provides a generic extension mechanism for
		 *   adding additional file system operations.  Servers SHOULD respond to
		 *   unrecognized SSH_FXP_EXTENDED requests with SSH_FX_OP_UNSUPPORTED.
		 */
		protected internal void HandleExtended(ByteBuffer4 buffer) {
			int id = buffer.ReadInt32();
			string extName = buffer.ReadString();
			ByteBuffer4 response = null;
			// Four extension names are handled. check-file-handle and md5-hash-handle take a
			// handle; check-file-name and md5-hash take a path. The md5 variants fix the algorithm
			// to md5.
			if (extName.Equals("check-file-handle") || extName.Equals("check-file-name") || extName.Equals("md5-hash-handle") || extName.Equals("md5-hash")) {
				string filename = "";
				string type = buffer.ReadString();
				string fileObj = "";
				bool hashByHandle = extName.Equals("md5-hash-handle")
						|| extName.Equals("md5-hash");
				bool checkByHandle = extName.Equals("check-file-handle")
						|| extName.Equals("md5-hash-handle");
				long range = 0L;
				OpenFileHandle filehandle = null;

				if (checkByHandle) {
					// An unknown handle gives code 9, a listing handle gives 24, and a handle
					// without a local path gives 8.
					filehandle = FindHandle(type);
					if (filehandle == null) {
						SendError(id, 9);
						return;
					}
					if (filehandle.IsListing()) {
						SendError(id, 24);
						return;
					}
					fileObj = filehandle.GetBasePath();
					if (StringHelper.IsEmpty(fileObj)) {
						SendError(id, 8);
						return;
					}

					// range is the file length in bytes, the upper bound for offset plus size.
					range = new FilePath(fileObj).SizeInBytes;
				} else {
					// A path target must be an existing file: a directory gives 24 and a missing
					// file gives 10.
					fileObj = ResolveLocalPath(type);
					FilePath f = new FilePath(fileObj);

					if (f.IsDirectory()) {
						SendError(id, 24);
						return;
					}
					if (!f.Exists()) {
						SendError(id, 10);
						return;
					}
					range = f.SizeInBytes;
				}

				if (hashByHandle) {
					filename = "md5";
				} else {
					// The client's comma-separated list is scanned in order, and the first entry
					// found in the supported-names string is used.
					string[] arr_algo = StringHelper.Split(buffer.ReadString(), ",");
					for (int i = 0; i < arr_algo.Length; i++) {
						if ("sha256,sha224,sha384,sha512,sha1,md5".IndexOf(arr_algo[i], StringComparison.Ordinal) >= 0) {
							filename = arr_algo[i];
							break;
						}
					}
				}
				if (filename.Length == 0) {
					tmpMessage = "Unsupported hash algorithms proposed. Supported hash algorithms: sha256,sha224,sha384,sha512,sha1,md5";
					SendError(id, 4);
					return;
				}

				long offset = buffer.ReadInt64();
				long size = buffer.ReadInt64();

				// A size of 0 means from offset to the end of the file; a 1000-byte file with
				// offset 200 gives size 800.
				if (size == 0L) {
					size = range - offset;
				}
				if (offset + size > range) {
					tmpMessage = "Hash data more than file size.";
					SendError(id, 4);
					return;
				}

				ByteBuffer2 checksum = new ByteBuffer2();

				if (hashByHandle) {
					// The client sends a hash of the first bytes, at most 2048. The requested
					// range is hashed only when that hash matches; otherwise an empty hash is
					// returned.
					string hash = buffer.ReadString();
					if (range == 0L) {
						SendError(id, 8);
						return;
					}
					// A 500-byte file hashes 500 bytes; a 10000-byte file hashes 2048.
					int l1 = range < 2048L ? (int) range : 2048;
					try {
						checksum.Append(SftpHelper.ComputeFileHash(fileObj, 0L, l1, filename));
					} catch (Exception) {
						SendError(id, 4);
						return;
					}
					if (hash.Equals(checksum.ToText())) {
						try {
							checksum.Load(SftpHelper.ComputeFileHash(fileObj, offset, size, filename));
						} catch (Exception) {
							SendError(id, 4);
							return;
						}
					} else {
						checksum.Clear();
					}
					response = InitializePacket(201);
					response.AppendInt32(id);
					response.AppendString("md5-hash");
					response.AppendString(checksum.ToText());
				} else {
					int block_size = buffer.ReadInt32();
					try {
						// The range is hashed in block_size pieces with the last piece taking the
						// remainder, and block size 0 hashes the whole range once. Size 2500 with
						// block 1000 gives l = 3 and pieces of 1000, 1000 and 500.
						int l = block_size == 0 ? 1 : (int) ((size + block_size - 1L) / block_size);
						for (int i = 0; i < l; i++) {
							if (i == l - 1) {
								checksum.Append(SftpHelper.ComputeFileHash(fileObj, offset + (long) i * block_size, size - (long) i * block_size, filename));
							} else {
								checksum.Append(SftpHelper.ComputeFileHash(fileObj, offset + (long) i * block_size, block_size, filename));
							}
						}
					} catch (Exception) {
						SendError(id, 4);
						return;
					}
					response = InitializePacket(201);
					response.AppendInt32(id);
					response.AppendString(filename);
					// The block hashes are appended in block order after the algorithm name.
					response.AppendBytes(checksum.ToByteArray());
				}
			} else {
				// Any other extension name is answered with code 8.
				SendError(id, 8);
				return;
			}
			WriteSendBufferdData(response);
		}

		protected internal override SshChannel CreateChannelInstance(SshSessionBase session, string p, string s) {
			// Without a bound SFTP channel the base class creates the channel. Otherwise an
			// SftpChannel gets the default chunk size, maxVersion, and newline bytes converted by
			// StringHelper.FromHexString from the value sent in HandleInit.
			if (StringHelper.IsEmpty(BoundPath)) {
				return base.CreateChannelInstance(session, p, s);
			}
			SftpChannel channel = new SftpChannel(session, p, s);
			channel.SetReadChunkSize(DefaultBufferSize);
			channel.RestoreWindow(maxVersion);
			channel.SetNewlineSequenceBytes(StringHelper.FromHexString(handler.AttachCurrentThread()));
			return channel;
		}

		protected internal override void OnChannelClosed(SshChannel clientsocket) {
			// Names are compared ignoring case here; closing the bound channel unbinds it, so
			// later data goes to the base class.
			if (StringHelper.EqualsIgnoreCase(BoundPath, clientsocket.GetChannelName())) {
				BoundPath = "";
			}
			base.OnChannelClosed(clientsocket);
		}

		protected internal override void OnChannelData(SshChannel channel, ByteBuffer4 data) {
			// Only the bound channel's data enters the SFTP parser, and its payload is read as one
			// length-prefixed block.
			if (!BoundPath.Equals(channel.GetChannelName())) {
				base.OnChannelData(channel, data);
				return;
			}
			ReceiveData(data.ReadLengthPrefixed());
		}

		private int TrimBuffer(byte[] src, int srcOff, byte[] dst, int dstOff, int len) {
			// Copies at most len bytes, clipped to what is left in src, and returns the count
			// copied.
			len = Math.Min(src.Length - srcOff, len);
			SystemUtils.CopyElements(src, srcOff, dst, dstOff, len);
			return len;
		}

		protected internal void ReceiveData(byte[] buffer) {
			ParseStream(buffer);
		}

		protected internal void ParseStream(byte[] buffer) {
			// State persists between calls, so a length prefix or body split over several channel
			// messages is completed by later calls.
			int recvlen = buffer.Length;
			int index = 0;
			int rlen = 0;

			while (recvlen > 0) {
				if (bufferType == ReadingLength) {
					// With 3 prefix bytes already held, only 1 more is taken from this buffer.
					rlen = Math.Min(recvlen, LengthSize - bufferIndex);
					index += TrimBuffer(buffer, index, headerBuffer, bufferIndex, rlen);
					bufferIndex += rlen;
					recvlen -= rlen;
					if (bufferIndex >= LengthSize) {
						bufferSize = StringHelper.ReadInt32BigEndian(headerBuffer, 0);
						// Lengths outside 0 to SftpHelper.IntValue262144 throw PgpException before
						// the buffer is grown.
						if (bufferSize < 0 || bufferSize > SftpHelper.IntValue262144) {
							throw new PgpException(1105, "Received invalid SFTP packet length " + bufferSize.ToString() + ".");
						}
						if (bufferSize > bufferRawPacket.Length) {
							bufferRawPacket = new byte[bufferSize];
						}
						bufferRemain = 0;
						bufferType = ReadingData;
					}
				} else {
					rlen = Math.Min(recvlen, bufferSize - bufferRemain);
					index += TrimBuffer(buffer, index, bufferRawPacket, bufferRemain, rlen);
					bufferRemain += rlen;
					recvlen -= rlen;

					// A complete body is wrapped and its type byte skipped. The state is reset to
					// ReadingLength before ProcessPacket runs, so a packet that follows in the
					// same buffer starts from a clean prefix.
					if (bufferRemain == bufferSize) {
						ByteBuffer4 packet = new ByteBuffer4(bufferRawPacket, 0, bufferSize);
						packet.ReadByte();
						bufferIndex = 0;
						bufferType = ReadingLength;
						ProcessPacket(packet);
					}
				}
			}
		}

		private void RegisterFileHandle(OpenFileHandle f) {
			// The first overload assigns a fresh counter handle; the second stores the handle
			// under a name the caller chose.
			lock (SyncLock) {
				f.SetHandle(GetNextFileHandle());
				DictionaryHelper.SetValue(openHandles, f.GetHandle(), f);
			}
		}

		private void RegisterFileHandle(OpenFileHandle f, string handle) {
			lock (SyncLock) {
				f.SetHandle(handle);
				DictionaryHelper.SetValue(openHandles, f.GetHandle(), f);
			}
		}

		protected internal OpenFileHandle FindHandle(string handle) {
			// Returns null for an unknown handle; callers turn that into code 9.
			return (OpenFileHandle) DictionaryHelper.Get(openHandles, handle);
		}

		public bool CloseHandleByName(string path) {
			// Compares each handle's local base path with path and closes the first match. A close
			// that throws ends the search and returns false.
			IEnumerator iterator = DictionaryHelper.GetKeys(openHandles);
			while (iterator.MoveNext()) {
				object id = iterator.Current;
				OpenFileHandle handle = (OpenFileHandle) DictionaryHelper.Get(openHandles, id);
				if (handle.GetBasePath().Equals(path)) {
					try {
						handle.Close();
						return true;
					} catch (Exception) {
						// file is locked by another process, etc.
						break;
					}
				}
			}
			return false;
		}

		private void RemoveFileHandle(OpenFileHandle f) {
			openHandles.Remove(f.GetHandle());
		}

		private void CloseAllHandle() {
			lock (SyncLock) {
				// Closes the handles in turn, stopping at the first close that throws, then
				// empties the table in every case.
				IEnumerator iterator = DictionaryHelper.GetKeys(openHandles);
				try {
					while (iterator.MoveNext()) {
						string id = (string) iterator.Current;
						((OpenFileHandle) DictionaryHelper.Get(openHandles, id)).Close();
					}
				} catch (Exception) {
				}
				openHandles.Clear();
			}
		}

		protected internal string ResolvePath(string path) {
			// Relative input is joined to the working directory. With restrictToRoot, a path
			// outside it is replaced by the working directory, and the result is normalized.
			if (!SftpHelper.IsRootedPath(path)) {
				path = SftpHelper.CombinePath(GetConfiguration(), path, true);
			}
			if (restrictToRoot && SftpHelper.IsOutsideRoot(path, GetConfiguration())) {
				path = GetConfiguration();
			}
			return SftpHelper.NormalizePath(path);
		}

		protected internal string ResolveLocalPath(string path) {
			// Resolves the path as ResolvePath does, then maps the result under outDir with
			// SftpHelper.ResolveCanonicalPath to get the local file system path.
			if (!SftpHelper.IsRootedPath(path)) {
				path = SftpHelper.CombinePath(GetConfiguration(), path, true);
			}
			if (restrictToRoot && SftpHelper.IsOutsideRoot(path, GetConfiguration())) {
				path = GetConfiguration();
			}
			return SftpHelper.ResolveCanonicalPath(StartTimeoutClock(), path);
		}

		public override void ReportError(PgpException e) {
			if (handler != null) {
				handler.RaiseLog(GetLastError(), e.GetErrorCode(), e.GetErrorMessage());
			}
		}

		public override void OnDisconnectionComplete(int n, string m) {
			// Open handles are closed before the base class handles the disconnect.
			CloseAllHandle();
			base.OnDisconnectionComplete(n, m);
		}

		protected internal override void ForwardAuthentication(string user, string password, string keyAlgorithm, string publicKey, bool[] accept, bool[] partial, string[] message, string method) {
			// The handler decides acceptance and may fill in a home directory. On acceptance that
			// becomes the working directory, and the user name is kept for later callbacks.
			string[] homeDir = new string[] {""};
			if (handler != null) {
				handler.ForwardFileRequest(GetLastError(), user, password, keyAlgorithm, publicKey, accept, partial, message, homeDir, method);
			}
			if (accept[0]) {
				SetWorkingDirectory(homeDir[0]);
				PassThrough(user);
			}
		}

		public void WriteIndexList(string path, int ctrl, string[] paths, string[] absolutePath, int[] responseValue) {
			// Extra components are combined with the path before resolution; the handler may then
			// change absolutePath[0] and the code.
			path = ResolvePath(SftpHelper.CombinePaths(path, paths));
			absolutePath[0] = path;
			NotifyResolvePath(GetLastError(), GetPendingMessage(), path, ctrl, absolutePath, responseValue);
		}

		public void WriteIndexEntry(string path, bool isNext, int ctrl, SftpFileAttributes t, int[] responseValue) {
			string target = null;
			// With isNext, path is a handle and the handle's relative path is used. An unknown
			// handle returns code 9 without calling the handler.
			if (isNext) {
				OpenFileHandle fh = FindHandle(path);
				if (fh == null) {
					responseValue[0] = 9;
					return;
				}
				target = fh.GetRelativePath();
			} else {
				target = ResolvePath(path);
			}
			// Local attributes are read only when a local root is set. A missing file gives code
			// 2, but the handler is still called and may change that code.
			if (UpdateDelayClock()) {
				try {
					if (!SftpHelper.PopulateAttributesFromPath(ResolveLocalPath(target), t, negotiatedVersion, followLinks)) {
						responseValue[0] = 2;
					}
				} catch (PgpException e) {
					responseValue[0] = 2;
					ReportError(e);
				}
			}
			// longName is reset so a value set by the handler applies to this entry only.
			longName = "";
			NotifySetAttributes(GetLastError(), GetPendingMessage(), target, ctrl, t, responseValue);
			SetAttribute(t);
		}

		public void WriteIndexKey(string path, bool byHandle, SftpFileAttributes t, int[] responseValue) {
			string target = null;
			// For a handle that is still open, the attributes are stored on the handle and nothing
			// else happens now; WriteIndexSize applies the handle's attributes when it closes it.
			if (byHandle) {
				OpenFileHandle fh = FindHandle(path);
				if (fh == null) {
					responseValue[0] = 9;
					return;
				}
				if (!fh.IsClosed()) {
					fh.SetAttributes(t);
					return;
				}
				target = fh.GetRelativePath();
			} else {
				target = ResolvePath(path);
			}
			// A non-zero code from the before-callback vetoes the change; otherwise the local
			// attributes are applied and the after-callback sees the final code.
			NotifyFileEntry(GetLastError(), GetPendingMessage(), target, t, true, responseValue);
			if (responseValue[0] != 0) {
				return;
			}
			ApplyLocalAttributes(t, responseValue, target);
			NotifyFileEntry(GetLastError(), GetPendingMessage(), target, t, false, responseValue);
		}

		private void ApplyLocalAttributes(SftpFileAttributes t, int[] responseValue, string path) {
			// A PgpException maps to code 2 and any other exception to 4; both are reported
			// through ReportError.
			if (UpdateDelayClock()) {
				try {
					SftpHelper.SetModificationTime(ResolveLocalPath(path), t);
				} catch (PgpException e) {
					responseValue[0] = 2;
					ReportError(e);
				} catch (Exception e) {
					responseValue[0] = 4;
					string message = e.Message;
					ReportError(new PgpException(2003, message));
				}
			}
		}

		public void WriteIndexRange(string path, SftpFileAttributes t, int[] responseValue) {
			path = ResolvePath(path);
			// The before-callback can veto. Then the local directory is created with
			// EnsureDirectories and the requested attributes are applied through WriteIndexKey.
			NotifyCreateDirectory(GetLastError(), GetPendingMessage(), path, t, true, responseValue);
			if (responseValue[0] != 0) {
				return;
			}
			if (UpdateDelayClock()) {
				try {
					FilePath dir = new FilePath(ResolveLocalPath(path));
					dir.EnsureDirectories(true);
					WriteIndexKey(path, false, t, responseValue);
				} catch (Exception e) {
					// Any failure while creating the directory or applying its attributes sets
					// code 2 and is logged with code 2002.
					string message = "Could not create directory \"" + path + "\": " + PgpException.GetMessage(e);
					responseValue[0] = 2;
					WriteTokenCode(2002, message);
				}
			}
			NotifyCreateDirectory(GetLastError(), GetPendingMessage(), path, t, false, responseValue);
		}

		public void WriteIndexCount(string path, int[] responseValue) {
			path = ResolvePath(path);
			NotifyRemoveDirectory(GetLastError(), GetPendingMessage(), path, true, responseValue);
			if (responseValue[0] != 0) {
				return;
			}
			if (UpdateDelayClock()) {
				try {
					FilePath dir = new FilePath(ResolveLocalPath(path));
					// A delete that returns false gives code 22.
					if (!dir.Delete()) {
						responseValue[0] = 22;
					}
				} catch (PgpException e) {
					responseValue[0] = 2;
					ReportError(e);
				}
			}
			NotifyRemoveDirectory(GetLastError(), GetPendingMessage(), path, false, responseValue);
		}

		public void WriteIndexNames(string path, string[] handleName, int[] responseValue) {
			try {
				path = ResolvePath(path);
				// Supplied entries are reset before the before-callback and again after use, so
				// entries from an earlier listing do not carry over.
				SetSearchPaths(EmptyStrings);
				NotifyOpenDirectory(GetLastError(), GetPendingMessage(), path, true, responseValue);
				if (responseValue[0] != 0) {
					return;
				}
				OpenFileHandle fh = new OpenFileHandle(path, true);
				if (UpdateDelayClock()) {
					string localPath = ResolveLocalPath(path);
					fh.SetBasePath(localPath);
					// The mode argument is 0 when useDefaultMode is true and 1 otherwise.
					responseValue[0] = fh.Execute(0, useDefaultMode ? 0 : 1, null, negotiatedVersion);
				} else {
					fh.MarkEnded();
				}
				entriesSupplied = false;
				NotifyOpenDirectory(GetLastError(), GetPendingMessage(), path, false, responseValue);
				if (responseValue[0] == 0) {
					// Entries the handler supplied in the after-callback replace local
					// enumeration, and the handle is marked ended.
					if (entriesSupplied) {
						fh.SetEntries(GetState());
						fh.MarkEnded();
					}
					RegisterFileHandle(fh);
					SetSearchPaths(EmptyStrings);
					handleName[0] = fh.GetHandle();
				}
			} catch (PgpException e) {
				// Exceptions become code 4, with the message stored through ApplyConfig and logged
				// through WriteTokenCode.
				responseValue[0] = 4;
				ApplyConfig(e.GetErrorMessage());
				WriteTokenCode(e.GetErrorCode(), e.GetErrorMessage());
			} catch (Exception e) {
				string message = "Could not get directory listing: " + PgpException.GetMessage(e);
				responseValue[0] = 4;
				ApplyConfig(message);
				WriteTokenCode(-1, message);
			}
		}

		public void WriteIndexSet(string handleName, string[] stringfile, SftpFileAttributes t, int[] responseValue) {
			// An unknown handle, or one that is not a listing, gives code 9; an exhausted listing
			// gives code 1.
			lock (SyncLock) {
				OpenFileHandle fh = FindHandle(handleName);
				if (fh == null || !fh.IsListing()) {
					responseValue[0] = 9;
					return;
				}
				if (fh.NextEntry(stringfile, t, followLinks)) {
					// The entry name is joined to the listing's path, and WriteIndexEntry fills in
					// its attributes and lets the handler adjust them.
					string file = SftpHelper.CombinePath(fh.GetRelativePath(), stringfile[0], true);
					WriteIndexEntry(file, false, 0, t, responseValue);
					SetAttribute(t);
					return;
				}
				responseValue[0] = 1;
			}
		}

		public void WriteIndexMap(string path, int access, int mode, SftpFileAttributes t, string[] handleName, int[] responseValue) {
			OpenFileHandle fh = null;
			// Whether the file existed is recorded before opening, so that on failure the finally
			// block can delete a file the open created.
			bool existed = true;
			try {
				path = ResolvePath(path);
				NotifyOpenFile(GetLastError(), GetPendingMessage(), path, access, mode, t, handleName, true, responseValue);
				if (responseValue[0] != 0) {
					return;
				}
				fh = new OpenFileHandle(path, false);
				if (UpdateDelayClock()) {
					string localPath = ResolveLocalPath(path);
					fh.SetBasePath(localPath);
					existed = new FilePath(localPath).Exists();
					responseValue[0] = fh.Execute(access, mode, t, negotiatedVersion);
					if (responseValue[0] == 0) {
						// A handle is allocated before the after-callback so the handler sees it;
						// the handler may also pick its own handle in the before-callback.
						if (StringHelper.IsEmpty(handleName[0])) {
							handleName[0] = GetNextFileHandle();
						}
						fh.SetHandle(handleName[0]);
					}
				} else {
					fh.MarkEnded();
				}
				NotifyOpenFile(GetLastError(), GetPendingMessage(), path, access, mode, t, handleName, false, responseValue);
				if (responseValue[0] == 0) {
					if (!StringHelper.IsEmpty(handleName[0])) {
						RegisterFileHandle(fh, handleName[0]);
					} else {
						RegisterFileHandle(fh);
						handleName[0] = fh.GetHandle();
					}
				}
			} catch (PgpException e) {
				responseValue[0] = 4;
				ApplyConfig(e.GetErrorMessage());
				WriteTokenCode(e.GetErrorCode(), e.GetErrorMessage());
			} catch (Exception e) {
				string message = "Could not open file: " + PgpException.GetMessage(e);
				ApplyConfig(message);
				responseValue[0] = 4;
				WriteTokenCode(-1, message);
			} finally {
				// On any failure the handle is closed, and a file that did not exist before is
				// removed; errors during this cleanup are ignored.
				if (responseValue[0] != 0 && fh != null) {
					try {
						fh.Close();
						FilePath file = new FilePath(fh.GetBasePath());
						if (!existed && file.Exists()) {
							file.Delete();
						}
					} catch (Exception) {
					}
				}
			}
		}

		public void WriteIndexSize(string handleName, int[] responseValue) {
			lock (SyncLock) {
				OpenFileHandle fh = FindHandle(handleName);
				if (fh == null) {
					responseValue[0] = 9;
					return;
				}
				// Closing comes first; attributes stored by WriteIndexKey are then applied to the
				// local file.
				fh.Close();
				SftpFileAttributes t = fh.GetAttributes();
				if (t != null) {
					ApplyLocalAttributes(t, responseValue, fh.GetRelativePath());
				}
				// The handle is removed before the close callback, which still gets the path and
				// handle string from the removed object.
				RemoveFileHandle(fh);

				NotifyCloseFile(GetLastError(), GetPendingMessage(), fh.GetRelativePath(), fh.GetHandle(), responseValue);
			}
		}

		public int ReadIndexBlock(string handleName, long offset, int len, byte[] stringBase, int[] responseValue) {
			lock (SyncLock) {
				// Reset first, so the reference comparison after the callback detects a
				// replacement made by the handler.
				resultData = SecurityProvider.EmptyBytes;
				OpenFileHandle fh = FindHandle(handleName);
				if (fh == null || fh.IsListing()) {
					responseValue[0] = 9;
					return 0;
				}
				int l = 0;
				// An ended handle skips the local read and leaves the data to the handler; a
				// handle that was not opened for reading gives code 9.
				if (!fh.IsEnded()) {
					if (!fh.IsRead()) {
						responseValue[0] = 9;
						return 0;
					}
					try {
						l = fh.ReadAt(stringBase, offset);
						// Reading 0 bytes gives code 1.
						if (l == 0) {
							responseValue[0] = 1;
						} else {
							resultData = l == stringBase.Length ? stringBase : StringHelper.CopyRange(stringBase, 0, l);
						}
					} catch (IOException e) {
						string message = "Can't read from file \"" + fh.GetRelativePath() + "\": " + PgpException.GetMessage(e);
						WriteTokenCode(305, message);
						responseValue[0] = 4;
						ApplyConfig(message);
					}
				}
				byte[] before = resultData;
				NotifyReadFile(GetLastError(), GetPendingMessage(), handleName, offset, len, responseValue);
				// If the handler replaced resultData, its bytes are copied into stringBase and
				// become the returned length; a 10-byte replacement returns 10.
				if (before != resultData) {
					l = resultData.Length;
					SystemUtils.CopyElements(resultData, 0, stringBase, 0, l);
				}
				return l;
			}
		}

		public void WriteIndexBlock(string handleName, byte[] stringBase, long offset, int[] responseValue) {
			lock (SyncLock) {
				// Exposes the incoming bytes to the handler callbacks.
				resultData = stringBase;
				OpenFileHandle fh = FindHandle(handleName);
				if (fh == null || fh.IsListing()) {
					responseValue[0] = 9;
					return;
				}
				// An ended handle skips the before-callback and the local write, so only the
				// after-callback runs.
				if (!fh.IsEnded()) {
					if (!fh.IsWrite()) {
						responseValue[0] = 9;
						return;
					}
					NotifyWriteFile(GetLastError(), GetPendingMessage(), handleName, offset, true, responseValue);
					if (responseValue[0] != 0) {
						return;
					}
					try {
						fh.WriteAt(stringBase, offset);
					} catch (IOException e) {
						string message = "Can't write to file \"" + fh.GetRelativePath() + "\": " + PgpException.GetMessage(e);
						WriteTokenCode(304, message);
						responseValue[0] = 4;
						ApplyConfig(message);
					}
				}
				NotifyWriteFile(GetLastError(), GetPendingMessage(), handleName, offset, false, responseValue);
			}
		}

		public void WriteIndexPair(string oldname, string newname, int flag, int[] responseValue) {
			oldname = ResolvePath(oldname);
			newname = ResolvePath(newname);
			NotifyRenameFile(GetLastError(), GetPendingMessage(), oldname, newname, flag, true, responseValue);
			if (responseValue[0] != 0) {
				return;
			}
			if (UpdateDelayClock()) {
				try {
					string oldLocal = ResolveLocalPath(oldname);
					string newLocal = ResolveLocalPath(newname);
					FilePath source = new FilePath(oldLocal);
					// A rename that returns false gives code 4 with a message in errorDetail; a
					// PgpException gives code 2.
					if (!source.RenameTo(new FilePath(newLocal))) {
						responseValue[0] = 4;
						ApplyConfig("Cannot rename file \"" + oldname + "\" to \"" + newname + "\".");
					}
				} catch (PgpException e) {
					responseValue[0] = 2;
					ReportError(e);
				}
			}
			NotifyRenameFile(GetLastError(), GetPendingMessage(), oldname, newname, flag, false, responseValue);
		}

		public void WriteIndexOffset(string path, int[] responseValue) {
			path = ResolvePath(path);
			NotifyRemoveFile(GetLastError(), GetPendingMessage(), path, true, responseValue);
			if (responseValue[0] != 0) {
				return;
			}
			if (UpdateDelayClock()) {
				try {
					string localPath = ResolveLocalPath(path);
					FilePath file = new FilePath(localPath);
					if (!file.Delete()) {
						// If the delete fails and allowOpenFileDelete is set, a handle open on the
						// same local path is closed and the delete retried; success then resets
						// the code to 0.
						if (allowOpenFileDelete && CloseHandleByName(localPath) && file.Delete()) {
							responseValue[0] = 0;
						} else {
							responseValue[0] = 4;
						}
					}
				} catch (PgpException e) {
					responseValue[0] = 4;
					ApplyConfig(e.GetErrorMessage());
					ReportError(e);
				}
			}
			NotifyRemoveFile(GetLastError(), GetPendingMessage(), path, false, responseValue);
		}

		protected internal void NotifyResolvePath(string userId, string user, string path, int ctrl, string[] absolutePath, int[] responseValue) {
			// Each Notify method forwards to a handler method with a different name and does
			// nothing without a handler. The before and after pairs let the handler veto with a
			// non-zero code and then see or change the final code.
			if (handler != null) {
				handler.NotifyTransfer(userId, user, path, ctrl, absolutePath, responseValue);
			}
		}

		protected internal void NotifySetAttributes(string userId, string user, string path, int ctrl, SftpFileAttributes t, int[] responseValue) {
			if (handler != null) {
				handler.SyncAttributes(userId, user, path, ctrl, t, responseValue);
			}
		}

		protected internal void NotifyFileEntry(string userId, string user, string path, SftpFileAttributes t, bool before, int[] responseValue) {
			if (handler != null) {
				handler.NotifyRealPath(userId, user, path, t, before, responseValue);
			}
		}

		protected internal void NotifyCreateDirectory(string userId, string user, string path, SftpFileAttributes t, bool before, int[] responseValue) {
			if (handler != null) {
				handler.NotifyStat(userId, user, path, t, before, responseValue);
			}
		}

		protected internal void NotifyRemoveDirectory(string userId, string user, string path, bool before, int[] responseValue) {
			if (handler != null) {
				handler.NotifyBoolResult(userId, user, path, before, responseValue);
			}
		}

		protected internal void NotifyOpenDirectory(string userId, string user, string path, bool before, int[] responseValue) {
			if (handler != null) {
				handler.NotifyListing(userId, user, path, before, responseValue);
			}
		}

		protected internal void NotifyOpenFile(string userId, string user, string path, int access, int mode, SftpFileAttributes t, string[] handleName, bool before, int[] responseValue) {
			if (handler != null) {
				handler.NotifyOpenDir(userId, user, path, access, mode, t, handleName, before, responseValue);
			}
		}

		protected internal void NotifyCloseFile(string userId, string user, string path, string handleName, int[] responseValue) {
			if (handler != null) {
				handler.NotifyDirectoryInfo(userId, user, path, handleName, responseValue);
			}
		}

		protected internal void NotifyReadFile(string userId, string user, string handleName, long offset, int len, int[] responseValue) {
			if (handler != null) {
				handler.NotifyRemoved(userId, user, handleName, offset, len, responseValue);
			}
		}

		protected internal void NotifyWriteFile(string userId, string user, string handleName, long offset, bool before, int[] responseValue) {
			if (handler != null) {
				handler.NotifyModified(userId, user, handleName, offset, before, responseValue);
			}
		}

		protected internal void NotifyRenameFile(string userId, string user, string oldname, string newname, int flag, bool before, int[] responseValue) {
			if (handler != null) {
				handler.NotifyDirRead(userId, user, oldname, newname, flag, before, responseValue);
			}
		}

		protected internal void NotifyRemoveFile(string userId, string user, string path, bool before, int[] responseValue) {
			if (handler != null) {
				handler.NotifyLinkResult(userId, user, path, before, responseValue);
			}
		}

		/// <summary>
		/// Static initializers run before any instance initializer, so the instance fields above
		/// can use this shared empty array.
		/// </summary>
		private static string[] EmptyStrings = new string[0];
	}
}
