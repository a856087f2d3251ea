/*
 * Implements an SFTP client on top of the inherited SSH session. Every public operation becomes an
 * integer action code that Execute runs one at a time, using currentAction as a busy flag guarded
 * by SyncLock. Requests leave through WritePacket, which fills in the length and a fresh request
 * id. Channel bytes are reassembled by OnChannelData into incomingPackets, where ReceiveResponse
 * pops and validates them against that id. Transfers run either as a pipelined per-session state
 * machine or as one request at a time, and a queue of remote/local name pairs allows several files
 * per run. In session mode most calls are forwarded instead to an SftpChannel that
 * EnsureSessionChannel opens lazily, and progress and errors go to an optional IBaseWriterC sink.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Ixvazo
{
	/// <summary>
	/// Implements IFullWriter so that events raised through that interface are forwarded to the
	/// same sink callbacks the client itself uses; the mapping is done by the WriteFull* adapters
	/// near the end of the class.
	/// </summary>
	internal sealed class SftpClient : SshClient2, IFullWriter
	{
		public const int FlagDownload = 1;

		public const int FlagUpload = 2;

		public const int FlagResume = 3;

		/// <summary>
		/// CheckFileHash offers the server this list when SecurityProvider.FipsCompliantEnabled is
		/// false, and the list without md5 below when it is true.
		/// </summary>
		public const string HashAlgorithmsWithMd5 = "sha256,sha224,sha384,sha512,sha1,md5";

		public const string HashAlgorithms = "sha256,sha224,sha384,sha512,sha1";

		public const int FlagDefault = 1;

		/// <summary>
		/// Set during action 1 to the smaller of requestedProtocolVersion and the server's reported
		/// version, and 0 until then. Many requests branch on it: above 3 the init reply's
		/// extensions are read, and from 4 extra flag or attribute fields are appended.
		/// </summary>
		public int NegotiatedProtocolVersion;

		/// <summary>
		/// Version sent in the SSH_FXP_INIT packet; it can be changed through the "ProtocolVersion"
		/// config property before connecting.
		/// </summary>
		private int requestedProtocolVersion = 3;

		/// <summary>
		/// 0 or 1 only (see SetTransferMode); 1 turns on end-of-line conversion between localEol
		/// and serverEol in both transfer directions whenever the two sequences differ.
		/// </summary>
		private int transferMode;

		/// <summary>
		/// True while WritePacket is pushing one packet onto the channel, so a second writer waits
		/// and packets never interleave.
		/// </summary>
		private bool sending;

		private bool receiving;

		/// <summary>
		/// Set by RaiseInterrupt and cleared when Execute starts a new action; transfer loops and
		/// CheckInterrupted poll it to stop early.
		/// </summary>
		private bool interrupted;

		/// <summary>
		/// Status code from the most recent SSH_FXP_STATUS reply read by ReceiveResponse. Callers
		/// that allow one non-zero status, such as EOF 1 or no-such-file 2, inspect it after
		/// SendRequest returns.
		/// </summary>
		private int lastStatusCode;

		private int lastResponseId;

		/// <summary>
		/// Code of the action Execute is running; 0 means idle. Several helpers such as
		/// OpenTransferSession and the upload loops branch on it, so they must run inside Execute.
		/// </summary>
		private int currentAction;

		/// <summary>
		/// Channel opened by action 1; WritePacket sends every non-session-mode SFTP packet on it,
		/// so it must exist before any request is written.
		/// </summary>
		private SshChannel sessionChannel;

		/// <summary>
		/// When true, SetRemotePath, the change-directory action and connection setup resolve paths
		/// with an SSH_FXP_REALPATH round trip, which needs a live connection.
		/// </summary>
		private bool canonicalizePaths = true;

		private string remotePath = "";

		private string remoteFile = "";

		private string actionPath = "";

		private string localFile = "";

		/// <summary>
		/// When set, single-file downloads write into this stream instead of opening localFile.
		/// </summary>
		private ByteStream2 downloadStream;

		/// <summary>
		/// When set, single-file uploads read from this stream instead of opening localFile;
		/// startByte is skipped on it first.
		/// </summary>
		private ByteStream2 uploadStream;

		/// <summary>
		/// Offset at which a single-file transfer starts; each transfer routine sets it back to 0
		/// once the transfer has begun.
		/// </summary>
		private long startByte;

		/// <summary>
		/// Copied into each session's elapsed field. When positive, download data past this many
		/// bytes is cut off and the file is closed.
		/// </summary>
		private long transferredDataLimit;

		private bool ignoreFileMaskCasing = true;

		/// <summary>
		/// Size of each READ or WRITE chunk, kept between 4096 and 131072 by SetMaxPacketDataSize.
		/// </summary>
		private int maxFileData;

		/// <summary>
		/// The next four fields hold OnChannelData's reassembly state: the 4-byte length prefix
		/// collected so far, the expected body length, and the body bytes collected so far.
		/// </summary>
		private byte[] lengthBytes;

		private int lengthBytesRead;

		private int packetLength;

		private byte[] packetBuffer;

		private int packetBytesRead;

		/// <summary>
		/// Complete incoming packets waiting to be taken by ReceiveResponse or matched by the
		/// pipelined loops; SftpHelper.InsertByPriority decides where each one goes.
		/// </summary>
		private ObjectList incomingPackets = new ObjectList();

		/// <summary>
		/// 0 while collecting the 4-byte length prefix, 1 while collecting the packet body.
		/// </summary>
		private int readPhase;

		/// <summary>
		/// Id given to the last packet WritePacket sent. Code reads it right after writing to learn
		/// which id the reply will carry.
		/// </summary>
		private int lastRequestId;

		/// <summary>
		/// Handle returned by SSH_FXP_OPENDIR; an empty array means no directory is open, and
		/// CloseHandle skips it.
		/// </summary>
		private byte[] directoryHandle = SecurityProvider.EmptyBytes;

		/// <summary>
		/// Cached attributes of remoteFile, filled lazily by GetOrFetchFileAttributes. It is
		/// dropped when the remote file name or the GetSymLinkAttrs setting changes.
		/// </summary>
		private SftpFileAttributes fileAttributes;

		private string fileTimeFormat = "";

		private ObjectList directoryEntries = new ObjectList();

		private bool overwrite;

		private bool allowBackslashInName;

		private bool asyncTransfer = true;

		private bool preserveFileTime;

		/// <summary>
		/// Limit on unanswered requests per session in the pipelined loops; it becomes each
		/// TransferSession's pending.SetLimit.
		/// </summary>
		private int maxOutstandingPackets = 8;

		/// <summary>
		/// Line ending used on the server side in ASCII mode; action 1 replaces it with the
		/// server's "newline" extension value when the version is above 3.
		/// </summary>
		private byte[] serverEol = SecurityProvider.CrLfBytes;

		private byte[] localEol = SecurityProvider.NewLineBytes;

		/// <summary>
		/// With realTimeUpload on, an upload that reads no data stays open until
		/// realTimeUploadAgeLimit seconds pass without a write, so a growing local file keeps being
		/// sent.
		/// </summary>
		private bool realTimeUpload;

		private bool checkInterrupt = true;

		private int realTimeUploadAgeLimit = 1;

		/// <summary>
		/// Flat list of name pairs added by EnqueueTransferRequest: remote name at even indexes,
		/// local name right after it. Consumers always remove two items at once.
		/// </summary>
		private ObjectList queuedTransfers = new ObjectList();

		private IBaseWriterC sink;

		/// <summary>
		/// Largest number of queued transfers that may be active together.
		/// </summary>
		private int simultaneousTransferLimit = 5;

		/// <summary>
		/// Only the values 2 and 3 are appended as a control byte to SSH_FXP_REALPATH requests; any
		/// other value sends no control byte.
		/// </summary>
		private int realPathControlFlag = 1;

		/// <summary>
		/// Passed to the session channel as its cleanup interval when EnsureSessionChannel opens
		/// it.
		/// </summary>
		private int operationTimeout = 2000;

		private string[] ignoredEntries = new string[0];

		/// <summary>
		/// Used only in session mode, where most public methods delegate to it instead of running
		/// actions here.
		/// </summary>
		private SftpChannel sftpChannel;

		private string fileMaskDelimiter = "";

		private string excludeFileMask = "";

		/// <summary>
		/// When non-empty, action 1 sends an "exec" request with this command instead of requesting
		/// the "sftp" subsystem.
		/// </summary>
		private string sftpServerExec = "";

		private long freeSpace;

		private long totalSpace;

		private bool suppressErrors;

		private bool getSymLinkAttrs;

		private bool rtorlelixOnDisconnect = true;

		private bool normalizeRemotePath = true;

		private bool sessionMode;

		private PgpException lastError;

		/// <summary>
		/// True while EnsureSessionChannel is building sftpChannel; other callers wait on it, and
		/// the Download/UploadSessionChunk methods call EnsureSessionChannel while it is set.
		/// </summary>
		private bool openingChannel;

		/// <summary>
		/// When true, file attributes come from SSH_FXP_STAT or SSH_FXP_LSTAT. When false,
		/// FetchFileAttributes scans a directory listing instead, and pipelined downloads skip
		/// their STAT step.
		/// </summary>
		private bool useFxpStat = true;

		private bool useServerFileTime;

		/// <summary>
		/// Non-null only while ListDirectory is handling one entry, so the Attr* config properties
		/// return that entry's values when queried from a sink callback.
		/// </summary>
		private SftpFileAttributes currentEntryAttributes;

		public SftpClient(object listener, object owner)
			: base(listener, owner)
		{
			// The listener becomes the event sink only if it implements IBaseWriterC; otherwise
			// every Notify/Report method below does nothing.
			if (listener is IBaseWriterC)
			{
				sink = (IBaseWriterC)listener;
			}
			InitializeDefaults();
			SetLogChannelData(false);
		}

		/// <summary>
		/// Puts the client back to its defaults and closes any attached transfer streams, ignoring
		/// IOException from Close. Fields not assigned here, such as excludeFileMask,
		/// sftpServerExec, sessionMode, useFxpStat and suppressErrors, keep their values.
		/// </summary>
		private void InitializeDefaults()
		{
			NegotiatedProtocolVersion = 0;
			requestedProtocolVersion = 3;
			transferMode = 0;
			sending = false;
			receiving = false;
			interrupted = false;
			lastStatusCode = 0;
			lastResponseId = 0;
			currentAction = 0;
			sessionChannel = null;
			canonicalizePaths = true;
			remotePath = "";
			remoteFile = "";
			actionPath = "";
			localFile = "";
			ignoreFileMaskCasing = true;
			startByte = 0L;
			transferredDataLimit = 0L;
			maxFileData = 0;
			freeSpace = 0L;
			totalSpace = 0L;
			lengthBytes = null;
			lengthBytesRead = 0;
			packetLength = 0;
			packetBuffer = null;
			packetBytesRead = 0;
			incomingPackets = new ObjectList();
			readPhase = 0;
			lastRequestId = 0;
			directoryHandle = SecurityProvider.EmptyBytes;
			fileAttributes = null;
			fileTimeFormat = "";
			directoryEntries = new ObjectList();
			overwrite = false;
			allowBackslashInName = false;
			asyncTransfer = true;
			preserveFileTime = false;
			maxOutstandingPackets = 8;
			serverEol = SecurityProvider.CrLfBytes;
			localEol = SecurityProvider.NewLineBytes;
			realTimeUpload = false;
			checkInterrupt = true;
			realTimeUploadAgeLimit = 1;
			queuedTransfers = new ObjectList();
			simultaneousTransferLimit = 5;
			realPathControlFlag = 1;
			ignoredEntries = new string[0];
			fileMaskDelimiter = "";
			if (downloadStream != null)
			{
				try
				{
					downloadStream.Close();
				}
				catch (IOException)
				{
				}
				downloadStream = null;
			}
			if (uploadStream != null)
			{
				try
				{
					uploadStream.Close();
				}
				catch (IOException)
				{
				}
				uploadStream = null;
			}
			// Allocated again after being nulled above, so OnChannelData always has a 4-byte
			// buffer for the length prefix.
			lengthBytes = new byte[4];
			base.SetSynchronizeEvents(true);
			((ExpectSession)this).SetUseMasterThread(true);
			// Also reallocates packetBuffer, discarding any partly reassembled packet.
			SetMaxPacketDataSize(32768);
			SetEncoding("UTF-8");
		}

		public override void AttachSink(object listener)
		{
			if (listener is IBaseWriterC)
			{
				sink = (IBaseWriterC)listener;
			}
			base.AttachSink(listener);
		}

		public void PerformAction(int action)
		{
			Execute(action);
		}

		public int GetCurrentAction()
		{
			return currentAction;
		}

		public void SetActionPath(string path)
		{
			actionPath = path;
		}

		public string GetActionPath()
		{
			return actionPath;
		}

		public ObjectList GetDirectoryEntries()
		{
			return directoryEntries;
		}

		public bool IsIdle()
		{
			return currentAction == 0;
		}

		public void SetIgnoreFileMaskCasing(bool ignoreCase)
		{
			ignoreFileMaskCasing = ignoreCase;
		}

		public bool GetIgnoreFileMaskCasing()
		{
			return ignoreFileMaskCasing;
		}

		/// <summary>
		/// Clamps the chunk size and sizes the reassembly buffer to hold one chunk plus 256 bytes
		/// of packet framing, with a 32768-byte minimum. Example: 1000 becomes 4096 with a 32768
		/// buffer, and 200000 becomes 131072 with a 131328 buffer.
		/// </summary>
		public void SetMaxPacketDataSize(int size)
		{
			maxFileData = Math.Max(4096, Math.Min(size, 131072));
			int val = Math.Max(maxFileData + 256, 32768);
			packetBuffer = new byte[val];
		}

		public int GetMaxPacketDataSize()
		{
			return maxFileData;
		}

		private string GetLocalEol()
		{
			return StringHelper.BytesToString(localEol);
		}

		private void SetLocalEol(string eol)
		{
			localEol = StringHelper.StringToBytes(eol);
		}

		private string GetServerEol()
		{
			return StringHelper.BytesToString(serverEol);
		}

		private void SetServerEol(string eol)
		{
			serverEol = StringHelper.StringToBytes(eol);
		}

		public void SetTransferMode(int mode)
		{
			// Only binary (0) and ASCII (1) are accepted; anything else throws code 202 and leaves
			// the mode unchanged.
			if (mode != 0 && mode != 1)
			{
				throw new PgpException(202, "TransferMode must be either tmBinary or tmASCII.");
			}
			transferMode = mode;
		}

		public int GetTransferMode()
		{
			return transferMode;
		}

		public void SetOverwriteEnabled(bool enabled)
		{
			overwrite = enabled;
			// An already open session channel is updated too, because EnsureSessionChannel copies
			// this flag only when it creates the channel.
			if (sftpChannel != null)
			{
				sftpChannel.SetOverwriteEnabled(enabled);
			}
		}

		public bool IsOverwriteEnabled()
		{
			return overwrite;
		}

		public void SetLocalFile(string fileName)
		{
			localFile = fileName;
		}

		public string GetLocalFile()
		{
			return localFile;
		}

		public void SetRemoteFile(string fileName)
		{
			// In session mode the name lives on the channel, and remoteFile is left untouched.
			if (sessionMode)
			{
				sftpChannel.SetCurrentFileName(fileName);
			}
			else
			{
				remoteFile = fileName;
			}
			// The cached attributes belonged to the previous name, so they are dropped.
			fileAttributes = null;
		}

		public string GetRemoteFile()
		{
			if (sessionMode)
			{
				// In session mode the name is read back from the channel's GetLocalWindow, not
				// from remoteFile.
				return sftpChannel.GetLocalWindow();
			}
			return remoteFile;
		}

		public long GetStartOffset()
		{
			return startByte;
		}

		public void SetStartOffset(long offset)
		{
			startByte = offset;
		}

		public long GetTransferredDataLimit()
		{
			return transferredDataLimit;
		}

		public void SetTransferredDataLimit(long limit)
		{
			transferredDataLimit = limit;
		}

		public bool GetSuppressErrors()
		{
			return suppressErrors;
		}

		public void SetSuppressErrors(bool suppress)
		{
			suppressErrors = suppress;
		}

		public bool GetRtorlelixOnDisconnect()
		{
			return rtorlelixOnDisconnect;
		}

		public void SetRtorlelixOnDisconnect(bool enabled)
		{
			rtorlelixOnDisconnect = enabled;
		}

		public bool IsSessionMode()
		{
			return sessionMode;
		}

		public void SetSessionMode(bool enabled)
		{
			sessionMode = enabled;
		}

		public void SetRemotePath(string path)
		{
			if (sessionMode)
			{
				sftpChannel.ChangeRemoteDirectory(path);
				return;
			}
			// The lock keeps the REALPATH round trip and the assignment together, so GetRemotePath
			// never sees a half-updated value. Canonicalized results end with the path separator.
			lock (SyncLock)
			{
				if (canonicalizePaths)
				{
					path = CanonicalizePath(path);
				}
				remotePath = path;
			}
		}

		/// <summary>
		/// Runs action 11, which resolves the path relative to the current remote path and clears
		/// the cached directory listing.
		/// </summary>
		public void ChangeDirectory(string path)
		{
			if (sessionMode)
			{
				sftpChannel.ChangeRemoteDirectory(path);
				return;
			}
			lock (SyncLock)
			{
				SetActionPath(path);
				Execute(11);
			}
		}

		public string GetRemotePath()
		{
			if (sessionMode)
			{
				return sftpChannel.GetRemoteDirectory();
			}
			lock (SyncLock)
			{
				return remotePath;
			}
		}

		public void SetCanonicalizePaths(bool enabled)
		{
			canonicalizePaths = enabled;
		}

		public bool GetCanonicalizePaths()
		{
			return canonicalizePaths;
		}

		public void SetLastError(PgpException error)
		{
			lastError = error;
		}

		public PgpException GetLastError2()
		{
			return lastError;
		}

		public void SetOperationTimeout(int timeout)
		{
			operationTimeout = timeout;
		}

		public int GetOperationTimeout()
		{
			return operationTimeout;
		}

		public long GetSessionByteCount()
		{
			if (sftpChannel != null)
			{
				// Returns the channel's GetFrameSize value; outside session mode, before the
				// channel exists, the count is 0.
				return sftpChannel.GetFrameSize();
			}
			return 0L;
		}

		public SftpFileAttributes GetCurrentFileInfo()
		{
			if (sessionMode)
			{
				return sftpChannel.GetCurrentListingEntry();
			}
			return currentEntryAttributes;
		}

		/// <summary>
		/// Runs the base reset first, then restores this class's defaults.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			InitializeDefaults();
		}

		public void RequestCancel()
		{
			// Action 2 has no case of its own in Execute, so what it does is the bookkeeping
			// Execute performs around every action.
			Execute(2);
		}

		public void RequestResume()
		{
			// Action 5 is a resume upload: the remote size is read first and writing continues
			// from there.
			Execute(5);
		}

		public void StartOpenFile(string fileName)
		{
			if (sessionMode)
			{
				sftpChannel.SetCurrentFileName(fileName);
				sftpChannel.OpenRemoteFile(false);
			}
			else
			{
				SetActionPath(fileName);
				// Action 14 opens the file and closes the handle straight away; any failure to
				// open surfaces as the action's error.
				Execute(14);
			}
		}

		public void StartDeleteFile(string fileName)
		{
			if (sessionMode)
			{
				sftpChannel.SetCurrentFileName(fileName);
				sftpChannel.DeleteRemoteFile(false);
			}
			else
			{
				SetActionPath(fileName);
				Execute(6);
			}
		}

		public void StartDownload()
		{
			Execute(3);
		}

		public int DownloadSessionChunk(string directory, string fileName, long offset, int length, byte[] buffer)
		{
			// The channel is (re)built on demand, so the chunk helpers can be called without a
			// prior listing or connect step in session mode.
			if (sftpChannel == null || openingChannel)
			{
				EnsureSessionChannel();
			}
			return sftpChannel.ReadFileBlocking(directory, fileName, offset, length, buffer);
		}

		public void ResetSessionPath(string path)
		{
			if (sftpChannel != null)
			{
				sftpChannel.RemoveCachedResponse(path);
			}
		}

		public override void Interrupt()
		{
			// Action 0 is the one code Execute lets through while another action is running, so it
			// can stop a transfer in progress.
			Execute(0);
		}

		public void StartListDirectory()
		{
			if (sessionMode)
			{
				sftpChannel.ListRemoteDirectory(false);
			}
			else
			{
				Execute(8);
			}
		}

		/// <summary>
		/// In session mode the channel is discarded and rebuilt, then its directory is reset to "".
		/// Otherwise action 1 reopens the session channel and repeats SFTP initialization.
		/// </summary>
		protected internal override void ResetForRekey()
		{
			if (sessionMode)
			{
				base.ResetForRekey();
				ResetSession();
				sftpChannel = null;
				EnsureSessionChannel();
				sftpChannel.ChangeRemoteDirectory("");
			}
			else
			{
				Execute(1);
			}
		}

		public override void Disconnect2()
		{
			// Action 26 is allowed while disconnected, so disconnecting never triggers an
			// automatic reconnect first.
			Execute(26);
		}

		public void StartCreateDirectory(string path)
		{
			if (sessionMode)
			{
				sftpChannel.CreateRemoteDirectory(path, false);
				return;
			}
			SetActionPath(path);
			Execute(9);
		}

		public void StartRemoveDirectory(string path)
		{
			if (sessionMode)
			{
				sftpChannel.RemoveRemoteDirectory(path, false);
				return;
			}
			SetActionPath(path);
			Execute(10);
		}

		public void StartRenameFile(string newName)
		{
			if (sessionMode)
			{
				sftpChannel.RenameRemoteFile(newName, false);
				return;
			}
			SetActionPath(newName);
			Execute(7);
		}

		public void SetDownloadStream(ByteStream2 stream)
		{
			downloadStream = stream;
		}

		public void StartUpload()
		{
			Execute(4);
		}

		public void UploadSessionChunk(string directory, string fileName, long offset, int length, byte[] buffer)
		{
			if (sftpChannel == null || openingChannel)
			{
				EnsureSessionChannel();
			}
			sftpChannel.WriteFileBlocking(directory, fileName, offset, length, buffer);
		}

		public void SetUploadStream(ByteStream2 stream)
		{
			uploadStream = stream;
		}

		public void StartSetFileProperties()
		{
			if (sessionMode)
			{
				sftpChannel.SetFileAttributes(fileAttributes, false);
			}
			else
			{
				// Goes through PerformAction, which is Execute, so the busy check and error
				// rethrow apply.
				PerformAction(12);
			}
		}

		/// <summary>
		/// Adds the pair remote-first; every consumer reads index 0 as the remote name and index 1
		/// as the local name.
		/// </summary>
		public void EnqueueTransferRequest(string localFileName, string remoteFileName)
		{
			lock (SyncLock)
			{
				queuedTransfers.Add(remoteFileName);
				queuedTransfers.Add(localFileName);
			}
		}

		public void ClearPendingRequests()
		{
			lock (SyncLock)
			{
				queuedTransfers.Clear();
			}
		}

		public void FlushSessionChannel()
		{
			if (sftpChannel != null)
			{
				// Lets the session channel process whatever it has waiting; Execute also does this
				// after every action.
				sftpChannel.Pump();
			}
		}

		/// <summary>
		/// For each known name, a property with no value returns the current setting as a string,
		/// and a property with a value applies it and returns "". Some names are read-only or
		/// trigger an action, and unknown names go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("FileTimeFormat"))
			{
				if (property.IsValueless())
				{
					return fileTimeFormat;
				}
				fileTimeFormat = property.GetRawValue();
			}
			else if (property.IsNamed("TransferMode"))
			{
				if (property.IsValueless())
				{
					return GetTransferMode().ToString();
				}
				SetTransferMode(property.GetIntValue());
			}
			else if (property.IsNamed("DisableRealPath"))
			{
				if (property.IsValueless())
				{
					// The flag is stored inverted: DisableRealPath=True turns canonicalization
					// off.
					return (!GetCanonicalizePaths()).ToString();
				}
				SetCanonicalizePaths(!property.GetBooleanValue());
			}
			else if (property.IsNamed("MaxFileData"))
			{
				if (property.IsValueless())
				{
					return GetMaxPacketDataSize().ToString();
				}
				SetMaxPacketDataSize(property.GetIntValue());
			}
			else if (property.IsNamed("ProtocolVersion"))
			{
				if (property.IsValueless())
				{
					return requestedProtocolVersion.ToString();
				}
				requestedProtocolVersion = property.GetIntValue();
			}
			else if (property.IsNamed("IgnoreFileMaskCasing"))
			{
				if (property.IsValueless())
				{
					return GetIgnoreFileMaskCasing().ToString();
				}
				SetIgnoreFileMaskCasing(property.GetBooleanValue());
			}
			else if (property.IsNamed("StartByte"))
			{
				if (property.IsValueless())
				{
					return GetStartOffset().ToString();
				}
				SetStartOffset(property.GetLongValue());
			}
			else if (property.IsNamed("TransferredDataLimit"))
			{
				if (property.IsValueless())
				{
					return GetTransferredDataLimit().ToString();
				}
				SetTransferredDataLimit(property.GetLongValue());
			}
			else if (property.IsNamed("ResetRemotePath"))
			{
				if (property.IsValueless())
				{
					return remotePath;
				}
				// Unlike SetRemotePath, this stores the raw value without canonicalization or
				// locking.
				ResetRemotePathValue(property.GetRawValue());
			}
			else if (property.IsNamed("LocalEOL"))
			{
				if (property.IsValueless())
				{
					return GetLocalEol();
				}
				SetLocalEol(property.GetRawValue());
			}
			else if (property.IsNamed("ServerEOL"))
			{
				if (property.IsValueless())
				{
					return GetServerEol();
				}
				SetServerEol(property.GetRawValue());
			}
			else if (property.IsNamed("RealTimeUpload"))
			{
				if (property.IsValueless())
				{
					return realTimeUpload.ToString();
				}
				realTimeUpload = property.GetBooleanValue();
			}
			else if (property.IsNamed("CheckInterrupt"))
			{
				if (property.IsValueless())
				{
					return checkInterrupt.ToString();
				}
				checkInterrupt = property.GetBooleanValue();
			}
			else if (property.IsNamed("RealTimeUploadAgeLimit"))
			{
				if (property.IsValueless())
				{
					return realTimeUploadAgeLimit.ToString();
				}
				realTimeUploadAgeLimit = property.GetIntValue();
			}
			else if (property.IsNamed("IgnoreEntries"))
			{
				if (property.IsValueless())
				{
					return StringHelper.Join(ignoredEntries, ",");
				}
				// Entries are split on commas; AddDirectoryEntry compares listing entries against
				// these.
				ignoredEntries = StringHelper.Split(property.GetRawValue(), ",", true, false);
			}
			else if (property.IsNamed("SimultaneousTransferLimit"))
			{
				if (property.IsValueless())
				{
					return simultaneousTransferLimit.ToString();
				}
				simultaneousTransferLimit = property.GetIntValue();
			}
			else
			{
				// Read-only: a value given for NegotiatedProtocolVersion is not stored and falls
				// through to the later checks and finally the base class.
				if (property.IsNamed("NegotiatedProtocolVersion") && property.IsValueless())
				{
					return NegotiatedProtocolVersion.ToString();
				}
				if (property.IsNamed("RealPathControlFlag"))
				{
					if (property.IsValueless())
					{
						return realPathControlFlag.ToString();
					}
					realPathControlFlag = property.GetIntValue();
				}
				else if (property.IsNamed("AllowBackslashInName"))
				{
					if (property.IsValueless())
					{
						return allowBackslashInName.ToString();
					}
					allowBackslashInName = property.GetBooleanValue();
				}
				else
				{
					// Needs the link path as its value; the resolved target is returned as the
					// result.
					if (property.IsNamed("ReadLink") && !property.IsValueless())
					{
						return ReadLink(property.GetRawValue());
					}
					if (property.IsNamed("SendSFTPPacket") && !property.IsValueless())
					{
						// The value is decoded to bytes and sent as one packet, and the raw reply
						// is encoded back to a string; see SendRawPacket.
						return SendRawPacket(property.GetRawValue());
					}
					if (property.IsNamed("AsyncTransfer"))
					{
						if (property.IsValueless())
						{
							return asyncTransfer.ToString();
						}
						asyncTransfer = property.GetBooleanValue();
					}
					else if (property.IsNamed("PreserveFileTime"))
					{
						if (property.IsValueless())
						{
							return preserveFileTime.ToString();
						}
						preserveFileTime = property.GetBooleanValue();
					}
					else if (property.IsNamed("MaxOutstandingPackets"))
					{
						if (property.IsValueless())
						{
							return maxOutstandingPackets.ToString();
						}
						maxOutstandingPackets = property.GetIntValue();
					}
					else if (property.IsNamed("FileMaskDelimiter"))
					{
						if (property.IsValueless())
						{
							return fileMaskDelimiter;
						}
						fileMaskDelimiter = property.GetRawValue();
					}
					else if (property.IsNamed("ExcludeFileMask"))
					{
						if (property.IsValueless())
						{
							return excludeFileMask;
						}
						excludeFileMask = property.GetRawValue();
					}
					else
					{
						// Runs action 15 against remoteFile and localFile. A mismatch comes out of
						// Execute as an exception unless suppressErrors is set, so "True" is
						// returned whenever Execute returns normally.
						if (property.IsNamed("CheckFileHash") && property.IsValueless())
						{
							Execute(15);
							return "True";
						}
						if (property.IsNamed("FreeSpace") && property.IsValueless())
						{
							return freeSpace.ToString();
						}
						if (property.IsNamed("TotalSpace") && property.IsValueless())
						{
							return totalSpace.ToString();
						}
						// Only refreshes freeSpace and totalSpace and returns ""; read the values
						// back through FreeSpace and TotalSpace.
						if (property.IsNamed("GetSpaceInfo") && property.IsValueless())
						{
							if (sessionMode)
							{
								sftpChannel.CanonicalizeRemotePath(false);
								freeSpace = sftpChannel.GetAvailableSpace();
								totalSpace = sftpChannel.GetTotalSpace();
							}
							else
							{
								Execute(16);
							}
						}
						else if (property.IsNamed("GetSymLinkAttrs"))
						{
							if (property.IsValueless())
							{
								return getSymLinkAttrs.ToString();
							}
							// Attributes fetched with LSTAT and with STAT can differ, so the cache
							// is dropped only when the setting actually changes.
							if (getSymLinkAttrs != property.GetBooleanValue())
							{
								getSymLinkAttrs = property.GetBooleanValue();
								fileAttributes = null;
							}
						}
						else if (property.IsNamed("NormalizeRemotePath"))
						{
							if (property.IsValueless())
							{
								return normalizeRemotePath.ToString();
							}
							normalizeRemotePath = property.GetBooleanValue();
						}
						else
						{
							// The Attr* properties report on the entry ListDirectory is handling
							// at that moment; outside that window they return "" or "-1".
							if (property.IsNamed("AttrAccessTime") && property.IsValueless())
							{
								if (currentEntryAttributes != null)
								{
									return FormatFileTime(currentEntryAttributes.accessTime);
								}
								return "";
							}
							if (property.IsNamed("AttrCreationTime") && property.IsValueless())
							{
								if (currentEntryAttributes != null)
								{
									return FormatFileTime(currentEntryAttributes.modifyTime);
								}
								return "";
							}
							if (property.IsNamed("AttrFileType") && property.IsValueless())
							{
								return (currentEntryAttributes == null) ? "-1" : currentEntryAttributes.version.ToString();
							}
							if (property.IsNamed("AttrGroupId") && property.IsValueless())
							{
								if (currentEntryAttributes != null)
								{
									return currentEntryAttributes.groupName;
								}
								return "";
							}
							if (property.IsNamed("AttrLinkCount") && property.IsValueless())
							{
								return (currentEntryAttributes == null) ? "-1" : currentEntryAttributes.extraNumber.ToString();
							}
							if (property.IsNamed("AttrOwnerId") && property.IsValueless())
							{
								if (currentEntryAttributes != null)
								{
									return currentEntryAttributes.ownerName;
								}
								return "";
							}
							if (property.IsNamed("AttrPermission") && property.IsValueless())
							{
								return (currentEntryAttributes == null) ? "-1" : currentEntryAttributes.permissionBits.ToString();
							}
							if (property.IsNamed("SftpServerExec"))
							{
								if (property.IsValueless())
								{
									return sftpServerExec;
								}
								sftpServerExec = property.GetRawValue();
							}
							else if (property.IsNamed("UseFxpStat"))
							{
								if (property.IsValueless())
								{
									return useFxpStat.ToString();
								}
								useFxpStat = property.GetBooleanValue();
							}
							else if (property.IsNamed("UseServerFileTime"))
							{
								if (property.IsValueless())
								{
									return useServerFileTime.ToString();
								}
								useServerFileTime = property.GetBooleanValue();
							}
							else
							{
								return base.ApplyConfigProperty(property);
							}
						}
					}
				}
			}
			// Setters and the GetSpaceInfo trigger all end here with an empty result.
			return "";
		}

		/// <summary>
		/// Builds one log line naming the packet type and, for some types, its key fields. Outgoing
		/// packets still carry their 4-byte length prefix, so their type byte sits at offset 4;
		/// incoming ones were stored without it, so theirs is at 0.
		/// </summary>
		public static string DescribePacket(ByteBuffer4 packet, bool outgoing, bool includeHexDump, bool dumpFileData)
		{
			TextBuffer2 val = new TextBuffer2();
			val.Append("[SFTP] ");
			val.Append(outgoing ? "Outgoing" : "Incoming");
			val.Append(" packet type ");
			int headerOffset = (outgoing ? 4 : 0);
			string val2 = "------";
			int packetType = packet.GetByteAt(headerOffset) & 0xFF;
			val.Append("(" + packetType + ")");
			// Pads so names line up: type 5 gives "(5)  : ", 17 gives "(17) : ", 101 gives "(101):
			// ".
			val.Append((packetType >= 100) ? ": " : ((packetType >= 10) ? " : " : "  : "));
			// Names follow the SSH_FXP numbering; any other type keeps the "------" placeholder.
			switch ((byte)packetType)
			{
			case 1:
				val2 = "SSH_FXP_INIT";
				break;
			case 2:
				val2 = "SSH_FXP_VERSION";
				break;
			case 3:
				val2 = "SSH_FXP_OPEN";
				break;
			case 4:
				val2 = "SSH_FXP_CLOSE";
				break;
			case 5:
				val2 = "SSH_FXP_READ";
				break;
			case 6:
				val2 = "SSH_FXP_WRITE";
				break;
			case 7:
				val2 = "SSH_FXP_LSTAT";
				break;
			case 8:
				val2 = "SSH_FXP_FSTAT";
				break;
			case 9:
				val2 = "SSH_FXP_SETSTAT";
				break;
			case 10:
				val2 = "SSH_FXP_FSETSTAT";
				break;
			case 11:
				val2 = "SSH_FXP_OPENDIR";
				break;
			case 12:
				val2 = "SSH_FXP_READDIR";
				break;
			case 13:
				val2 = "SSH_FXP_REMOVE";
				break;
			case 14:
				val2 = "SSH_FXP_MKDIR";
				break;
			case 15:
				val2 = "SSH_FXP_RMDIR";
				break;
			case 16:
				val2 = "SSH_FXP_REALPATH";
				break;
			case 17:
				val2 = "SSH_FXP_STAT";
				break;
			case 18:
				val2 = "SSH_FXP_RENAME";
				break;
			case 19:
				val2 = "SSH_FXP_READLINK";
				break;
			case 20:
				val2 = "SSH_FXP_SYMLINK";
				break;
			case 101:
				val2 = "SSH_FXP_STATUS";
				break;
			case 102:
				val2 = "SSH_FXP_HANDLE";
				break;
			case 103:
				val2 = "SSH_FXP_DATA";
				break;
			case 104:
				val2 = "SSH_FXP_NAME";
				break;
			case 105:
				val2 = "SSH_FXP_ATTRS";
				break;
			case 200:
				val2 = "SSH_FXP_EXTENDED";
				break;
			case 201:
				val2 = "SSH_FXP_EXTENDED_REPLY";
				break;
			}
			val.Append(val2);
			// Works on a copy so the field reads below do not move the read position of the packet
			// being logged; the ReadBytes call skips the length prefix on outgoing packets.
			ByteBuffer4 val3 = new ByteBuffer4(packet.ToArray());
			val3.ReadBytes(headerOffset);
			// INIT and VERSION carry a protocol version instead of a request id, so no id is
			// printed for them.
			if (packet.GetByteAt(headerOffset) != 1 && packet.GetByteAt(headerOffset) != 2)
			{
				val.Append(", RequestId: " + packet.ReadInt32At(headerOffset + 1));
			}
			val.Append(", Size: " + (packet.GetLength() - headerOffset));
			long dataLength = 0L;
			long fileOffset = 0L;
			byte[] handle = SecurityProvider.EmptyBytes;
			switch (packet.GetByteAt(headerOffset))
			{
			case 5:
				val3.ReadByte();
				val3.ReadInt32();
				handle = val3.ReadLengthPrefixed();
				fileOffset = val3.ReadInt64();
				// The mask makes the 32-bit length unsigned: a raw -1 becomes 4294967295.
				dataLength = val3.ReadInt32() & 4294967295L;
				val.Append(" (Offset=" + fileOffset + " Len=" + dataLength + " Handle=" + StringHelper.ToHex(handle) + ")");
				break;
			case 6:
				val3.ReadByte();
				val3.ReadInt32();
				handle = val3.ReadLengthPrefixed();
				fileOffset = val3.ReadInt64();
				dataLength = val3.ReadInt32() & 4294967295L;
				val.Append(" (Offset=" + fileOffset + " Len=" + dataLength + " Handle=" + StringHelper.ToHex(handle) + ")");
				// File payload in WRITE and DATA packets is left out of the hex dump unless
				// file-data logging is on.
				if (!dumpFileData)
				{
					includeHexDump = false;
				}
				break;
			case 17:
				val3.ReadByte();
				val3.ReadInt32();
				val.Append(" (Path=" + val3.ReadEncoded("UTF-8") + ")");
				break;
			case 7:
				val3.ReadByte();
				val3.ReadInt32();
				val.Append(" (Path=" + val3.ReadEncoded("UTF-8") + ")");
				break;
			case 103:
				val3.ReadByte();
				val3.ReadInt32();
				val.Append(" (Len=" + val3.ReadInt32() + ")");
				if (!dumpFileData)
				{
					includeHexDump = false;
				}
				break;
			case 102:
				val3.ReadByte();
				val3.ReadInt32();
				handle = val3.ReadLengthPrefixed();
				val.Append(" (Handle=" + StringHelper.ToHex(handle) + ")");
				break;
			case 3:
				val3.ReadByte();
				val3.ReadInt32();
				val.Append(" (Path=" + val3.ReadEncoded("UTF-8") + ")");
				break;
			}
			if (includeHexDump)
			{
				TextBuffer val25 = new TextBuffer();
				val25.Append("\r\n");
				val25.AppendHexDump(packet.ExtractBytes(headerOffset, packet.GetLength() - headerOffset));
				val.Append(val25.GetText());
			}
			return val.ToText();
		}

		/// <summary>
		/// Log level 2 and up logs the one-line summary; level 3 and up adds the hex dump.
		/// </summary>
		public void LogPacket(ByteBuffer4 packet, bool outgoing)
		{
			if (GetLogLevel() > 1)
			{
				ForwardTriple(GetLogLevel(), DescribePacket(packet, outgoing, GetLogLevel() > 2, GetLogFileData()), "Info");
			}
		}

		private void ResetRemotePathValue(string path)
		{
			remotePath = path;
		}

		private bool IsTransferInProgress()
		{
			lock (SyncLock)
			{
				// Only download (3), upload (4) and directory listing (8) count as transfers here.
				return currentAction == 3 || currentAction == 4 || currentAction == 8;
			}
		}

		/// <summary>
		/// When idle, the interrupt goes to the base session and the connection state is changed at
		/// once. During a transfer the flag is raised and any thread other than the active one
		/// waits until the running action finishes. Only the first call has effect until Execute
		/// clears the flag.
		/// </summary>
		internal override void RaiseInterrupt()
		{
			if (!IsConnected())
			{
				return;
			}
			bool idle = !IsTransferInProgress();
			lock (SyncLock)
			{
				if (interrupted)
				{
					return;
				}
				interrupted = true;
				// Wakes threads waiting on SyncLock so transfer loops see the flag promptly.
				DictionaryHelper.PulseAll(SyncLock);
			}
			if (idle)
			{
				base.RaiseInterrupt();
				ChangtorleLixionState(false, false);
				return;
			}
			// The active thread must not wait on itself: it would never return to the loop that
			// ends the action.
			if ((object)DictionaryHelper.GetCurrentThread() != (object)((ExpectSession)this).GetActiveThread())
			{
				int action = currentAction;
				// currentAction changes when Execute's finally block restores the previous action
				// after the transfer loop reacts to the flag.
				while (currentAction == action)
				{
					((ExpectSession)this).GetSyncLock();
				}
			}
		}

		/// <summary>
		/// Creates the session-mode channel once. Callers arriving while another thread is building
		/// it wait, then return early once sftpChannel is set.
		/// </summary>
		private void EnsureSessionChannel()
		{
			lock (SyncLock)
			{
				while (openingChannel)
				{
					((ExpectSession)this).GetSyncLock();
				}
				if (sftpChannel != null)
				{
					return;
				}
				openingChannel = true;
				try
				{
					if (sftpChannel != null)
					{
						return;
					}
					// Probes channel ids upward from nextChannelId, wrapping modulo
					// GetMaxChannelCount, and fails with 1020 after a full cycle. Example: with
					// ids 5 and 6 in use and nextChannelId 5, id 7 is chosen.
					int channelId = nextChannelId;
					while (DictionaryHelper.Get((IDictionary)base.channels, channelId.ToString()) != null)
					{
						channelId = (channelId + 1) % GetMaxChannelCount();
						if (channelId == nextChannelId)
						{
							throw new PgpException(1020, "No channels available.");
						}
					}
					nextChannelId = channelId;
					LogInfo("Attempting to open \"session\" channel [" + channelId + "].");
					sftpChannel = new SftpChannel((SshSessionBase)this, "session", channelId.ToString());
					sftpChannel.SetWindowLimits(channelId, GetDefaultWindowSize(), GetDefaultPacketSize());
					DictionaryHelper.Put((IDictionary)base.channels, channelId.ToString(), sftpChannel);
					// The channel receives copies of the client's current settings; most later
					// changes to these fields do not reach an existing channel,
					// SetOverwriteEnabled being the exception.
					sftpChannel.SetOverwriteEnabled(overwrite);
					sftpChannel.SetExtendedDataMode(transferMode);
					sftpChannel.SetWindowsPaths(allowBackslashInName);
					sftpChannel.SetReadChunkSize(maxFileData);
					sftpChannel.ProcessInput(localEol);
					sftpChannel.RestoreWindow(requestedProtocolVersion);
					sftpChannel.SetCleanupIntervalMs(operationTimeout);
					sftpChannel.SetSubsystemCommand(sftpServerExec);
					sftpChannel.InitializeSftpSubsystem(this);
				}
				finally
				{
					// Cleared in finally so waiting threads are released even when channel setup
					// throws.
					openingChannel = false;
				}
			}
		}

		/// <summary>
		/// Runs one action code: under SyncLock it rejects a second concurrent action and
		/// reconnects or fails when disconnected. The action body runs outside the lock. The
		/// finally block restores the previous action, rethrows the stored error unless
		/// suppressErrors is set, and pumps the session channel.
		/// </summary>
		private void Execute(int action)
		{
			// Saved so the finally block can restore it; this lets the reconnect below run a
			// nested Execute(1) and still leave the outer action in place.
			int previousAction = currentAction;
			try
			{
				Monitor.Enter(SyncLock);
				if (action == 0)
				{
					RaiseInterrupt();
					return;
				}
				// Any non-zero currentAction means another action owns the client; error 143 is
				// thrown instead of waiting.
				if (currentAction != 0)
				{
					throw new PgpException(143, "Busy performing current action.");
				}
				// Connect (1), action 2, change directory (11) and disconnect (26) may run without
				// a connection. The rest either reconnect first through action 1 or throw 32000,
				// depending on rtorlelixOnDisconnect.
				if (action != 1 && action != 2 && action != 11 && action != 26 && !IsConnected())
				{
					if (rtorlelixOnDisconnect)
					{
						PerformAction(1);
					}
					else
					{
						throw new PgpException(32000, "Connection disconnected.");
					}
				}
				currentAction = action;
				interrupted = false;
			}
			finally
			{
				Monitor.Exit(SyncLock);
			}
			// The body runs outside the lock so channel callbacks and RaiseInterrupt can take
			// SyncLock meanwhile.
			ResetSession();
			lastError = null;
			try
			{
				ByteBuffer4 val = null;
				ByteBuffer4 val2 = null;
				string val3 = null;
				switch (action)
				{
				// Connect step: opens a fresh session channel, starts the SFTP server, exchanges
				// INIT/VERSION, then optionally canonicalizes the starting remote path.
				case 1:
				{
					base.ResetForRekey();
					ResetSession();
					sftpChannel = null;
					sessionChannel = OpenChannelDefault("session");
					try
					{
						// A configured server command goes through "exec"; otherwise the "sftp"
						// subsystem is requested. If either request fails, a plain shell is
						// requested instead.
						if (!StringHelper.IsNullOrEmpty(sftpServerExec))
						{
							RequestService(sessionChannel, "exec", sftpServerExec);
						}
						else
						{
							RequestService(sessionChannel, "subsystem", "sftp");
						}
					}
					catch (PgpException)
					{
						LogInfo("Request for sftp subsystem failed; attempting fallback.");
						RequestService(sessionChannel, "shell", null);
					}
					val = SftpHelper.CreateTypedPacket((byte)1);
					val.AppendInt32(requestedProtocolVersion);
					// INIT gets no request id in WritePacket and the VERSION reply skips the id
					// check, so request id 0 does not matter here.
					val2 = SendRequest(val, (byte)2, 0, "FXP initialization");
					int serverVersion = val2.ReadInt32();
					// Example: requesting 3 from a server that offers 6 gives 3; requesting 6 from
					// a server that offers 3 also gives 3.
					NegotiatedProtocolVersion = Math.Min(requestedProtocolVersion, serverVersion);
					if (NegotiatedProtocolVersion > 3)
					{
						// Reads extension name/value pairs until the end of the packet, stopping
						// at the first "newline" entry, which sets serverEol.
						while (val2.GetPosition() < val2.GetLength())
						{
							string val4 = val2.ReadString();
							string val5 = val2.ReadString();
							if (val4.Equals("newline"))
							{
								serverEol = StringHelper.StringToBytes(val5);
								break;
							}
						}
					}
					LogInfo("Negotiated SFTP protocol draft version: " + NegotiatedProtocolVersion);
					if (canonicalizePaths)
					{
						try
						{
							// A trailing slash is added first so the server resolves the path as a
							// directory, for example "home/user" is sent as "home/user/". The
							// error is rethrown with the unresolved path added to the message.
							remotePath = CanonicalizePath(AppendTrailingSlash(remotePath));
						}
						catch (PgpException val6)
						{
							string message = "Could not resolve initial remote path \"" + remotePath + "\": " + val6.GetMessageText();
							throw new PgpException(val6.GetCode(), message);
						}
					}
					break;
				}
				case 26:
					base.Disconnect2();
					break;
				case 3:
					if (asyncTransfer)
					{
						DownloadPipelined();
					}
					else
					{
						DownloadSequential();
					}
					break;
				case 4:
				case 5:
					if (asyncTransfer)
					{
						UploadPipelined();
					}
					else
					{
						UploadSequential();
					}
					break;
				case 14:
				{
					string val10 = "";
					// A name that begins with the separator from NormalizeSeparator is treated as
					// absolute and used as-is; anything else is joined to remotePath.
					if (actionPath.StartsWith(SftpHelper.NormalizeSeparator(allowBackslashInName, SecurityProvider.BackslashString), StringComparison.Ordinal))
					{
						val10 = actionPath;
					}
					else
					{
						val10 = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, actionPath);
					}
					TransferSession val9 = null;
					try
					{
						val9 = OpenTransferSession(val10, 0L);
					}
					finally
					{
						// The handle is closed even when the open succeeded, since this action
						// only tests that the file can be opened.
						if (val9 != null)
						{
							CloseRemoteHandle(val9.Data());
						}
					}
					break;
				}
				// Delete: sends SSH_FXP_REMOVE and expects a status reply, where only status 0
				// passes.
				case 6:
				{
					string val7 = "";
					if (actionPath.StartsWith(SftpHelper.NormalizeSeparator(allowBackslashInName, SecurityProvider.BackslashString), StringComparison.Ordinal))
					{
						val7 = actionPath;
					}
					else
					{
						val7 = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, actionPath);
					}
					val = SftpHelper.CreateTypedPacket((byte)13);
					val.AppendNamedString(val7, GetEncodingName());
					SendRequest(val, (byte)101, 0, "File delete");
					break;
				}
				// Rename: the source is remotePath joined with remoteFile, and the target is
				// actionPath, made absolute the same way.
				case 7:
				{
					string val11 = actionPath;
					if (!actionPath.StartsWith(SftpHelper.NormalizeSeparator(allowBackslashInName, SecurityProvider.BackslashString), StringComparison.Ordinal))
					{
						val11 = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, val11);
					}
					// Protocol version 1 is refused with 1104 before any request is sent.
					if (NegotiatedProtocolVersion == 1)
					{
						string renameMessage = "Server does not support renaming (version " + NegotiatedProtocolVersion + ").";
						throw new PgpException(1104, renameMessage);
					}
					val3 = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, remoteFile);
					val = SftpHelper.CreateTypedPacket((byte)18);
					val.AppendNamedString(val3, GetEncodingName());
					val.AppendNamedString(val11, GetEncodingName());
					SendRequest(val, (byte)101, 0, "File rename");
					break;
				}
				case 8:
					ListDirectory();
					break;
				// Creates every missing component of actionPath in turn. Example: "a/b" under
				// "/home/" checks "/home/a" then "/home/a/b" with STAT, and sends SSH_FXP_MKDIR
				// only for those reported missing.
				case 9:
				{
					string val8 = null;
					val8 = (actionPath.StartsWith(KeyExchangeAlgorithms.PathSeparator, StringComparison.Ordinal) ? "/" : remotePath);
					string[] pathParts = StringHelper.SplitBy(actionPath, KeyExchangeAlgorithms.PathSeparator);
					for (int i = 0; i < pathParts.Length; i++)
					{
						val8 = SftpHelper.CombineRemotePath(allowBackslashInName, val8, pathParts[i]);
						if (!RemotePathExists(val8))
						{
							val = SftpHelper.CreateTypedPacket((byte)14);
							val.AppendNamedString(val8, GetEncodingName());
							// Attribute block with no flags; from version 4 a type byte follows,
							// as that protocol version's attribute format requires.
							val.AppendInt32(0);
							if (NegotiatedProtocolVersion >= 4)
							{
								val.AppendByteInt(2);
							}
							SendRequest(val, (byte)101, 0, "Make directory");
						}
					}
					break;
				}
				case 10:
				{
					string val20 = "";
					if (actionPath.StartsWith(KeyExchangeAlgorithms.PathSeparator, StringComparison.Ordinal))
					{
						val20 = actionPath;
					}
					else
					{
						val20 = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, actionPath);
					}
					val = SftpHelper.CreateTypedPacket((byte)15);
					val.AppendNamedString(val20, GetEncodingName());
					SendRequest(val, (byte)101, 0, "Remove directory");
					break;
				}
				// Change directory: an empty path becomes ".", and anything other than "." is
				// joined to the current remotePath. With canonicalization and a connection it is
				// then resolved by REALPATH; otherwise it is stored as given.
				case 11:
					val3 = actionPath;
					if (val3 == null || val3.Length == 0)
					{
						val3 = ".";
					}
					if (remotePath != null && remotePath.Length > 0 && !val3.Equals("."))
					{
						val3 = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, val3);
					}
					if (IsConnected() && canonicalizePaths)
					{
						val3 = CanonicalizePath(AppendTrailingSlash(val3));
					}
					remotePath = val3;
					// The previous listing belonged to the old directory, so it is cleared.
					directoryEntries.Clear();
					break;
				// Set properties: needs fileAttributes. From version 4 the file is opened and
				// SSH_FXP_FSETSTAT sent on the handle; below that SSH_FXP_SETSTAT is sent by path.
				// Afterwards the attributes are fetched again so the cache reflects the server.
				case 12:
				{
					if (fileAttributes == null)
					{
						string attributesMessage = "FileAttributes must be set to a valid value before attempting to update remote file properties.";
						throw new PgpException(1100, attributesMessage);
					}
					TransferSession val16 = null;
					try
					{
						if (sftpChannel != null)
						{
							// Any cached response for this path on the session channel is
							// discarded before changing it.
							sftpChannel.InvalidateCachedPath(remotePath, remoteFile);
						}
						if (NegotiatedProtocolVersion >= 4)
						{
							val16 = OpenTransferSession(remoteFile, startByte);
						}
						if (val16 != null)
						{
							val = SftpHelper.CreateTypedPacket((byte)10);
							val.AppendPrefixed(val16.Data());
						}
						else
						{
							val3 = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, remoteFile);
							val = SftpHelper.CreateTypedPacket((byte)9);
							val.AppendNamedString(val3, GetEncodingName());
						}
						fileAttributes.WriteAttributes(val, NegotiatedProtocolVersion);
						SendRequest(val, (byte)101, 0, "Set file properties");
					}
					finally
					{
						if (NegotiatedProtocolVersion >= 4 && IsConnected() && val16 != null)
						{
							CloseRemoteHandle(val16.Data());
						}
					}
					// Re-reading replaces the caller's requested values with what the server
					// actually stored.
					fileAttributes = FetchFileAttributes(remoteFile, getSymLinkAttrs);
					break;
				}
				case 13:
					fileAttributes = FetchFileAttributes(remoteFile, getSymLinkAttrs);
					break;
				case 15:
					CheckFileHash();
					break;
				case 16:
					QuerySpaceInfo();
					break;
				}
				return;
			}
			catch (PgpException val24)
			{
				WriteTokenCode(val24.GetCode(), val24.GetMessageText());
				lastError = val24;
				return;
			}
			finally
			{
				// Runs whether the action succeeded, failed or returned early.
				RestorePreviousThread();
				try
				{
					Monitor.Enter(SyncLock);
					// actionPath is kept when the ending action is 1, so an action path set before
					// a reconnect survives it.
					if (currentAction != 1)
					{
						actionPath = "";
					}
					currentAction = previousAction;
					if (lastError != null && !suppressErrors)
					{
						// Throwing here replaces the normal return, so the caller sees the
						// action's failure.
						throw lastError;
					}
					ThrowPendingErrors();
				}
				finally
				{
					Monitor.Exit(SyncLock);
				}
				// Pumped outside the lock so the session channel can make progress.
				if (sftpChannel != null)
				{
					sftpChannel.Pump();
				}
			}
		}

		/// <summary>
		/// Returns attributes for path, made absolute against remotePath when it does not start
		/// with the separator. With useFxpStat, LSTAT is sent when symLinkAttributes is true and
		/// STAT otherwise. Without it, remotePath is listed and the entry named remoteFile is
		/// returned, or null if none matches.
		/// </summary>
		private SftpFileAttributes FetchFileAttributes(string path, bool symLinkAttributes)
		{
			if (!path.StartsWith(SftpHelper.NormalizeSeparator(allowBackslashInName, SecurityProvider.BackslashString), StringComparison.Ordinal))
			{
				path = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, path);
			}
			if (useFxpStat)
			{
				ByteBuffer4 val = SftpHelper.CreateTypedPacket(symLinkAttributes ? ((byte)7) : ((byte)17));
				val.AppendNamedString(path, GetEncodingName());
				if (NegotiatedProtocolVersion >= 4)
				{
					// From version 4 a flags word asks for every attribute field.
					val.AppendInt32(65535);
				}
				ByteBuffer4 val2 = SendRequest(val, (byte)105, 0, "Get file properties");
				return new SftpFileAttributes(val2, NegotiatedProtocolVersion);
			}
			OpenDirectory(remotePath);
			bool endOfList = false;
			try
			{
				do
				{
					CheckInterrupted();
					ByteBuffer4 val3 = SftpHelper.CreateTypedPacket((byte)12);
					val3.AppendPrefixed(directoryHandle);
					// Status 1 (EOF) passes SendRequest, and a status reply then ends the scan.
					ByteBuffer4 val4 = SendRequest(val3, (byte)104, 1, "Read remote directory");
					if (SshSessionBase.GetMessageType(val4) == 104)
					{
						int entryCount = val4.ReadInt32();
						for (int i = 0; i < entryCount; i++)
						{
							string val5 = val4.ReadEncoded(GetEncodingName());
							// Up to version 3 each entry carries a long listing line after the
							// name, which is read and discarded.
							if (NegotiatedProtocolVersion <= 3)
							{
								val4.ReadEncoded(GetEncodingName());
							}
							SftpFileAttributes val6 = new SftpFileAttributes(val4, NegotiatedProtocolVersion);
							if (val5.Equals(remoteFile))
							{
								return val6;
							}
						}
					}
					else if (SshSessionBase.GetMessageType(val4) == 101)
					{
						endOfList = true;
					}
				}
				while (!endOfList);
			}
			finally
			{
				// The directory handle is closed even when a match returns early or a request
				// fails.
				CloseDirectory();
			}
			return null;
		}

		/// <summary>
		/// Asks the server for a hash of the whole remote file with the "check-file-handle"
		/// extension and compares it byte by byte with a hash of localFile made with the algorithm
		/// the server names. Any difference, including a length difference, throws 1109.
		/// </summary>
		private void CheckFileHash()
		{
			TransferSession fiS = null;
			try
			{
				fiS = OpenTransferSession(remoteFile, startByte);
				ByteBuffer4 val = SftpHelper.CreateTypedPacket((byte)200);
				val.AppendString("check-file-handle");
				val.AppendPrefixed(fiS.Data());
				val.AppendString(SecurityProvider.FipsCompliantEnabled ? HashAlgorithms : HashAlgorithmsWithMd5);
				// Start offset 0 and length 0 cover the whole file, and block size 0 asks for a
				// single hash.
				val.AppendInt64(0L);
				val.AppendInt64(0L);
				val.AppendInt32(0);
				ByteBuffer4 val2 = SendRequest(val, (byte)201, 0, "Check file hash");
				// The reply holds the chosen algorithm name followed by the hash bytes that fill
				// the rest of the packet.
				string text = val2.ReadString();
				byte[] remoteHash = val2.ReadBytes(val2.GetRemaining());
				ByteBuffer2 val3 = new ByteBuffer2();
				try
				{
					// Any failure to read or hash the local file leaves the buffer empty, so the
					// length check alone decides the result.
					long v = new FilePath(localFile).Length;
					val3.Append(SftpHelper.ComputeFileHash(localFile, 0L, v, text));
				}
				catch (Exception)
				{
				}
				if (val3.Size() == remoteHash.Length)
				{
					bool hashesMatch = true;
					for (int i = 0; i < remoteHash.Length; i++)
					{
						if (val3.ByteAt(i) != remoteHash[i])
						{
							hashesMatch = false;
							break;
						}
					}
					if (hashesMatch)
					{
						return;
					}
				}
				string message = "Hashes do not match. The remote file is different from the localfile.";
				throw new PgpException(1109, message);
			}
			finally
			{
				if (fiS != null)
				{
					CloseRemoteHandle(fiS.Data());
				}
			}
		}

		private void QuerySpaceInfo()
		{
			ByteBuffer4 val = SftpHelper.CreateTypedPacket((byte)200);
			val.AppendString("statvfs@openssh.com");
			val.AppendString(remotePath);
			ByteBuffer4 val2 = new ByteBuffer4();
			try
			{
				val2 = SendRequest(val, (byte)201, 0, "Statvfs");
				long blockSize = 0L;
				long totalBlocks = 0L;
				long freeBlocks = 0L;
				// Reads the eleven 64-bit fields of the statvfs reply in order; only block size,
				// total blocks and free blocks are kept.
				blockSize = val2.ReadInt64();
				val2.ReadInt64();
				totalBlocks = val2.ReadInt64();
				freeBlocks = val2.ReadInt64();
				val2.ReadInt64();
				val2.ReadInt64();
				val2.ReadInt64();
				val2.ReadInt64();
				val2.ReadInt64();
				val2.ReadInt64();
				val2.ReadInt64();
				// Sizes are block counts times block size: 4096-byte blocks with 1000 total and
				// 250 free give a total of 4,096,000 and 1,024,000 free.
				freeSpace = freeBlocks * blockSize;
				totalSpace = totalBlocks * blockSize;
				// The fallback below runs only if statvfs failed.
				return;
			}
			catch (Exception val3)
			{
				freeSpace = (totalSpace = 0L);
				WriteTokenCode(val3.GetHashCode(), PgpException.Describe(val3));
			}
			val = SftpHelper.CreateTypedPacket((byte)200);
			val.AppendString("space-available");
			val.AppendString(remotePath);
			val2 = new ByteBuffer4();
			try
			{
				val2 = SendRequest(val, (byte)201, 0, "Query avaliable space");
			}
			catch (Exception val4)
			{
				freeSpace = (totalSpace = 0L);
				WriteTokenCode(val4.GetHashCode(), PgpException.Describe(val4));
				return;
			}
			try
			{
				long deviceBytes = 0L;
				long deviceFreeBytes = 0L;
				long userBytes = 0L;
				long userFreeBytes = 0L;
				deviceBytes = val2.ReadInt64();
				deviceFreeBytes = val2.ReadInt64();
				userBytes = val2.ReadInt64();
				userFreeBytes = val2.ReadInt64();
				val2.ReadInt32();
				// Device-wide figures are preferred; the per-user figures are used when the device
				// value is 0 or less.
				freeSpace = ((deviceFreeBytes > 0) ? deviceFreeBytes : userFreeBytes);
				totalSpace = ((deviceBytes > 0) ? deviceBytes : userBytes);
			}
			catch (Exception)
			{
				freeSpace = (totalSpace = 0L);
			}
		}

		/// <summary>
		/// Sends one request and waits for its reply. WritePacket increments lastRequestId, so
		/// reading it afterwards gives this packet's id. expectedType and allowedStatus are passed
		/// on to ReceiveResponse's checks.
		/// </summary>
		private ByteBuffer4 SendRequest(ByteBuffer4 packet, byte expectedType, int allowedStatus, string operation)
		{
			try
			{
				lock (SyncLock)
				{
					receiving = true;
					// Cleared so a stale status from an earlier request cannot be mistaken for
					// this reply's.
					lastStatusCode = 0;
				}
				WritePacket(packet);
				return ReceiveResponse(expectedType, allowedStatus, lastRequestId, operation);
			}
			finally
			{
				lock (SyncLock)
				{
					receiving = false;
					DictionaryHelper.PulseAll(SyncLock);
				}
			}
		}

		/// <summary>
		/// Sends a caller-built packet. Four zero bytes reserve the length prefix that WritePacket
		/// fills in, and unless the decoded data starts with type 1, bytes 5-8 are overwritten with
		/// a new request id. Type 0 with status -1 disables ReceiveResponse's type and status
		/// checks.
		/// </summary>
		private string SendRawPacket(string encodedData)
		{
			byte[] rawData = DecodeStringToBytes(encodedData);
			ByteBuffer4 val = new ByteBuffer4();
			val.AppendInt32(0);
			val.AppendBytes(rawData);
			ByteBuffer4 val2 = SendRequest(val, (byte)0, -1, "");
			return EncodeBytesToString(val2.ToArray());
		}

		/// <summary>
		/// A key re-exchange in progress also counts as not done, so WritePacket holds packets
		/// until rekeying finishes.
		/// </summary>
		protected internal override bool IsKeyExchangeDone()
		{
			if (base.IsKeyExchangeDone())
			{
				return !keyReexchangeInProgress;
			}
			return false;
		}

		/// <summary>
		/// Writes one packet on sessionChannel. It waits until no other packet is being sent and
		/// key exchange is complete, fills the length field, and assigns the next request id. The
		/// packet is logged and waiters are woken even if the send fails.
		/// </summary>
		private void WritePacket(ByteBuffer4 packet)
		{
			lock (SyncLock)
			{
				while (sending)
				{
					((ExpectSession)this).GetSyncLock();
				}
				if (!sending)
				{
					while (!IsKeyExchangeDone())
					{
						((ExpectSession)this).GetSyncLock();
					}
				}
				sending = true;
			}
			try
			{
				// The length excludes its own 4 bytes: a 13-byte buffer gets length 9.
				packet.WriteInt32At(0, packet.GetLength() - 4);
				// Byte 4 is the packet type; INIT (1) has no request id field, so it neither
				// consumes an id nor gets one written.
				if (packet.GetByteAt(4) != 1)
				{
					lastRequestId = lastRequestId + 1;
					packet.WriteInt32At(5, lastRequestId);
				}
				sessionChannel.SendExtended(packet.GetData(), 0, packet.GetLength());
			}
			finally
			{
				LogPacket(packet, true);
				lock (SyncLock)
				{
					sending = false;
					DictionaryHelper.PulseAll(SyncLock);
				}
			}
		}

		/// <summary>
		/// Waits until a packet is queued, fails with 1001 if the connection drops meanwhile, then
		/// takes the head packet and validates it. The id must equal requestId, except for VERSION.
		/// allowedStatus -1 skips the status and type checks. After validation it waits until the
		/// channel's remote window is open again.
		/// </summary>
		protected internal ByteBuffer4 ReceiveResponse(int expectedType, int allowedStatus, int requestId, string operation)
		{
			lock (SyncLock)
			{
				receiving = true;
				try
				{
					while (incomingPackets.Size() == 0)
					{
						((ExpectSession)this).GetSyncLock();
						if (!IsConnected())
						{
							string message = "Encountered error while waiting for packet: server disconnected.";
							throw new PgpException(1001, message);
						}
					}
				}
				finally
				{
					receiving = false;
					DictionaryHelper.PulseAll(SyncLock);
				}
			}
			// Packets are stored with their type byte already consumed, so the first ReadInt32
			// below reads the request id.
			ByteBuffer4 packet = (ByteBuffer4)incomingPackets.ItemAt(0);
			incomingPackets.RemoveIndex(0);
			int messageType = SshSessionBase.GetMessageType(packet);
			try
			{
				if (messageType != 2)
				{
					lastResponseId = packet.ReadInt32();
					if (lastResponseId != requestId)
					{
						string val = operation + " failed: received invalid response from server (expected response id " + requestId + "; received " + lastResponseId + ").";
						throw new PgpException(1105, val);
					}
				}
				if (allowedStatus != -1)
				{
					// A status reply passes when its code is 0 or allowedStatus, whatever
					// expectedType was; callers then tell the cases apart by message type and
					// lastStatusCode.
					if (messageType == 101)
					{
						lastStatusCode = packet.ReadInt32();
						if (lastStatusCode != 0 && lastStatusCode != allowedStatus)
						{
							string val2 = null;
							// Servers above version 2 send an error text; for older ones a message
							// is looked up by code. Example: "File delete", status 2 and server
							// text "No such file" produce "File delete failed [2]: No such file.".
							val2 = ((NegotiatedProtocolVersion > 2) ? packet.ReadEncoded(GetEncodingName()) : SftpHelper.GetErrorMessage(lastStatusCode));
							string val3 = operation + " failed [" + lastStatusCode + "]";
							if (val2 != null && val2.Length > 0)
							{
								val3 = val3 + ": " + val2;
							}
							if (!val3.EndsWith(".", StringComparison.Ordinal))
							{
								val3 += ".";
							}
							throw new PgpException(1103, val3);
						}
					}
					else if (messageType != expectedType)
					{
						string val4 = operation + " failed: received invalid response from server (expected response type " + expectedType + "; received " + messageType + ").";
						throw new PgpException(1105, val4);
					}
				}
				// Waits until the channel's remote window is above zero, so the next write has
				// room to go out.
				while (sessionChannel.GetRemoteWindow() <= 0L)
				{
					((ExpectSession)this).GetSyncLock();
				}
			}
			finally
			{
				// Logged in finally so rejected packets still appear in the log.
				LogPacket(packet, false);
			}
			return packet;
		}

		/// <summary>
		/// Sends SSH_FXP_CLOSE for the handle; nothing is sent when disconnected or when the handle
		/// is empty.
		/// </summary>
		private void CloseHandle(byte[] handle)
		{
			if (!IsConnected())
			{
				return;
			}
			if (!ByteBuffer2.AreEqual(handle, SecurityProvider.EmptyBytes))
			{
				ByteBuffer4 val = SftpHelper.CreateTypedPacket((byte)4);
				val.AppendPrefixed(handle);
				SendRequest(val, (byte)101, 0, "Close file handle");
			}
		}

		/// <summary>
		/// Cleanup for transfer loops: sessions still running are reset, and any session that holds
		/// a remote handle gets it closed while the connection is up.
		/// </summary>
		private void CloseSessions(ObjectList sessions)
		{
			for (int i = 0; i < sessions.Size(); i++)
			{
				TransferSession val = (TransferSession)sessions.ElementAt(i);
				if (!val.IsReady())
				{
					val.Reset();
				}
				if (val.Data() != null && val.Data().Length != 0 && IsConnected())
				{
					CloseRemoteHandle(val.Data());
				}
			}
		}

		/// <summary>
		/// Outside session mode the handle is kept in directoryHandle, so only one directory can be
		/// open at a time.
		/// </summary>
		public void OpenDirectory(string path)
		{
			if (sessionMode)
			{
				sftpChannel.OpenDirectoryForListing(path);
				return;
			}
			ByteBuffer4 val = SftpHelper.CreateTypedPacket((byte)11);
			val.AppendNamedString(path, GetEncodingName());
			directoryHandle = SendRequest(val, (byte)102, 0, "Open remote directory").ReadLengthPrefixed();
		}

		public void CloseDirectory()
		{
			if (sessionMode)
			{
				sftpChannel.CloseOpenDirectory();
				return;
			}
			CloseHandle(directoryHandle);
			directoryHandle = SecurityProvider.EmptyBytes;
		}

		/// <summary>
		/// Lists remotePath with repeated SSH_FXP_READDIR until a status reply (EOF is allowed),
		/// filters each name, adds matches with AddDirectoryEntry and notifies the sink at start
		/// and end. The directory is closed even on error.
		/// </summary>
		private void ListDirectory()
		{
			directoryEntries.Clear();
			if (remotePath == null || remotePath.Length == 0)
			{
				string message = "You must set RemotePath before attempting to list the directory.";
				throw new PgpException(1106, message);
			}
			OpenDirectory(remotePath);
			bool endOfList = false;
			try
			{
				NotifyFileStarted(1, "", remotePath);
				do
				{
					CheckInterrupted();
					ByteBuffer4 request = SftpHelper.CreateTypedPacket((byte)12);
					request.AppendPrefixed(directoryHandle);
					ByteBuffer4 val = SendRequest(request, (byte)104, 1, "Read remote directory");
					if (SshSessionBase.GetMessageType(val) == 104)
					{
						int entryCount = val.ReadInt32();
						for (int i = 0; i < entryCount; i++)
						{
							string val2 = val.ReadEncoded(GetEncodingName());
							// Up to version 3 the long listing line is passed to DavFileInfo in
							// place of the bare name; from version 4 both arguments are the name.
							string value = val2;
							if (NegotiatedProtocolVersion <= 3)
							{
								value = val.ReadEncoded(GetEncodingName());
							}
							SftpFileAttributes val3 = new SftpFileAttributes(val, NegotiatedProtocolVersion);
							currentEntryAttributes = val3;
							DavFileInfo val4 = new DavFileInfo(value, val2, val3.isVersion2, val3.isVersion3, val3.size, FormatFileTime(val3.createTime));
							// remoteFile doubles as an include mask. With no include and no
							// exclude mask every entry is kept.
							bool included = StringHelper.IsNullOrEmpty(remoteFile) && StringHelper.IsNullOrEmpty(excludeFileMask);
							if (!included)
							{
								// With a delimiter set, both masks may list several patterns.
								// Example: remoteFile "*.txt;*.log", delimiter ";" and
								// excludeFileMask "a*" keep "b.log" but drop "a.log".
								if (!StringHelper.IsNullOrEmpty(fileMaskDelimiter))
								{
									if (!StringHelper.IsNullOrEmpty(remoteFile))
									{
										string[] includeMasks = StringHelper.Tokenize(remoteFile, fileMaskDelimiter, true);
										for (int j = 0; j < includeMasks.Length && !included; j++)
										{
											included = WildcardMatcher.MatchesWithCase(val2, includeMasks[j], ignoreFileMaskCasing);
										}
									}
									else
									{
										included = true;
									}
									if (!StringHelper.IsNullOrEmpty(excludeFileMask))
									{
										string[] excludeMasks = StringHelper.Tokenize(excludeFileMask, fileMaskDelimiter, true);
										bool excluded = false;
										for (int k = 0; k < excludeMasks.Length && !excluded; k++)
										{
											excluded = WildcardMatcher.MatchesWithCase(val2, excludeMasks[k], ignoreFileMaskCasing);
										}
										if (excluded)
										{
											included = false;
										}
									}
								}
								else
								{
									if (!StringHelper.IsNullOrEmpty(remoteFile))
									{
										included = WildcardMatcher.MatchesWithCase(val2, remoteFile, ignoreFileMaskCasing);
									}
									else
									{
										included = true;
									}
									if (!StringHelper.IsNullOrEmpty(excludeFileMask) && WildcardMatcher.MatchesWithCase(val2, excludeFileMask, ignoreFileMaskCasing))
									{
										included = false;
									}
								}
							}
							if (included)
							{
								AddDirectoryEntry(val4);
							}
							// Cleared straight after the entry is handled, so the Attr* properties
							// are empty outside sink callbacks for that entry.
							currentEntryAttributes = null;
						}
					}
					else if (SshSessionBase.GetMessageType(val) == 101)
					{
						endOfList = true;
					}
				}
				while (!endOfList);
			}
			finally
			{
				CloseDirectory();
			}
			NotifyTransferComplete(1, "", remotePath);
		}

		/// <summary>
		/// Opens a remote file and returns its raw handle; outside session mode the open mode codes
		/// are the upload (4) and download (3) action codes. The caller owns the handle and must
		/// close it with CloseRemoteHandle.
		/// </summary>
		public byte[] GetRemoteFileHandle(string directory, string fileName, bool forWrite)
		{
			if (sessionMode)
			{
				return sftpChannel.OpenRemoteFileHandle(directory, fileName, forWrite);
			}
			ByteBuffer4 val = SftpHelper.BuildOpenPacketBool(directory, fileName, forWrite ? 4 : 3, 0L, NegotiatedProtocolVersion, transferMode, overwrite, allowBackslashInName, SecurityProvider.BackslashString, GetEncodingName());
			return SendRequest(val, (byte)102, 0, "Open remote file").ReadLengthPrefixed();
		}

		/// <summary>
		/// Opens fileName for the current action and wraps the handle in a TransferSession.
		/// Downloads, and resumes of files that already exist, fetch the remote attributes first. A
		/// resume then starts at the remote size; everything else starts at offset.
		/// </summary>
		private TransferSession OpenTransferSession(string fileName, long offset)
		{
			// An empty name throws 1107 before any request is sent.
			if (fileName.Length == 0)
			{
				string message = "You must set RemoteFile before attempting a download or upload.";
				throw new PgpException(1107, message);
			}
			SftpFileAttributes val = null;
			if (currentAction == 3 || (currentAction == 5 && RemotePathExists(fileName)))
			{
				val = FetchFileAttributes(fileName, false);
			}
			// currentAction is passed as the open mode, so this must run inside Execute.
			ByteBuffer4 val2 = SftpHelper.BuildOpenPacketBool(remotePath, fileName, currentAction, offset, NegotiatedProtocolVersion, transferMode, overwrite, allowBackslashInName, SecurityProvider.BackslashString, GetEncodingName());
			ByteBuffer4 val3 = SendRequest(val2, (byte)102, 0, "Open remote file");
			TransferSession val4 = new TransferSession(fileName, val3.ReadLengthPrefixed());
			if (currentAction == 5 && val != null)
			{
				val4.StartByte(val.size);
			}
			else
			{
				val4.StartByte(offset);
			}
			val4.elapsed = transferredDataLimit;
			if (val != null)
			{
				// The remote size goes into BytesTransferred, which the download loops use as the
				// total when computing the percentage; the three stored times come from the
				// attributes.
				val4.BytesTransferred(val.size);
				val4.TotalSize(val.createTime);
				val4.ContentLength(val.accessTime);
				val4.ChunkSize(val.modifyTime);
			}
			return val4;
		}

		public void CloseRemoteHandle(byte[] handle)
		{
			if (sessionMode)
			{
				sftpChannel.CloseFileHandle(handle);
			}
			else
			{
				CloseHandle(handle);
			}
		}

		/// <summary>
		/// Starts queued pairs until the queue is empty or simultaneousTransferLimit sessions are
		/// active. A pair that fails to start is reported to the sink and skipped; only a lost
		/// connection stops the loop with an exception.
		/// </summary>
		private void FillQueuedTransfers(ObjectList sessions)
		{
			lock (SyncLock)
			{
				while (queuedTransfers.Size() >= 2 && sessions.Size() < simultaneousTransferLimit)
				{
					if (!IsConnected())
					{
						string message = "Connection closed unexpectedly.";
						throw new PgpException(32000, message);
					}
					// The pair is removed before it is tried, so a failing pair is not attempted
					// again.
					string val = (string)queuedTransfers.ElementAt(0);
					string val2 = (string)queuedTransfers.ElementAt(1);
					queuedTransfers.RemoveIndex(0);
					queuedTransfers.RemoveIndex(0);
					try
					{
						TransferSession val3 = null;
						if (currentAction == 3)
						{
							val3 = OpenTransferSession(val, 0L);
							val3.BeginDownload(val2, overwrite);
							NotifyFileStarted(1, val3.Name(), val3.Path());
						}
						else
						{
							// Single-element array used as an out value: OpenUpload stores the
							// local file size in it.
							long[] fileSize = new long[1];
							ByteStream2 val4 = null;
							try
							{
								val4 = TransferSession.OpenUpload(val2, fileSize, 0L);
								val3 = OpenTransferSession(val, 0L);
								val3.BeginUpload(val2, val4, true);
								val3.BytesTransferred(fileSize[0]);
								NotifyFileStarted(0, val3.Name(), val3.Path());
							}
							catch (PgpException val5)
							{
								// The local stream is closed here, because the session never took
								// ownership of it.
								if (val4 != null)
								{
									try
									{
										val4.Close();
									}
									catch (IOException)
									{
									}
								}
								throw val5;
							}
						}
						if (val3 != null)
						{
							sessions.Add(val3);
						}
					}
					catch (PgpException val6)
					{
						ReportFileError(val6.GetCode(), val6.GetMessageText(), val2, val);
					}
				}
			}
		}

		/// <summary>
		/// Resolves a symbolic link with SSH_FXP_READLINK, which needs version 3 or later.
		/// SendRequest lets a status of 5 through, and that status is turned into error 1106.
		/// </summary>
		private string ReadLink(string path)
		{
			if (NegotiatedProtocolVersion < 3)
			{
				string unsupportedMessage = "Not supported for SFTP version " + NegotiatedProtocolVersion;
				throw new PgpException(1103, unsupportedMessage);
			}
			ByteBuffer4 val = SftpHelper.CreateTypedPacket((byte)19);
			val.AppendNamedString(path, GetEncodingName());
			ByteBuffer4 val2 = SendRequest(val, (byte)104, 5, "Read link.");
			if (lastStatusCode == 5)
			{
				string missingTargetMessage = "Cannot resolve symbol link \"" + path + "\": link target does not exist.";
				throw new PgpException(1106, missingTargetMessage);
			}
			// Skips the name count of the SSH_FXP_NAME reply; the first name is the link target.
			val2.ReadInt32();
			path = val2.ReadEncoded(GetEncodingName());
			return path;
		}

		/// <summary>
		/// Pipelined download. Each session moves through marks: 0 STAT, 2 awaiting attributes, 3
		/// OPEN, 4 awaiting handle, 5 reading, 6 CLOSE, 7 awaiting close, 10 done. Every pass tops
		/// up from the queue, lets each session send its next request if its pending queue has
		/// room, and handles at most one reply per session turn.
		/// </summary>
		private void DownloadPipelined()
		{
			ObjectList val = new ObjectList();
			bool throwErrors = false;
			try
			{
				Monitor.Enter(SyncLock);
				if (queuedTransfers.Size() <= 0)
				{
					// A single transfer throws its errors; queued transfers only report them
					// through the sink.
					throwErrors = true;
					TransferSession fiS = new TransferSession(remoteFile, null);
					fiS.elapsed = transferredDataLimit;
					fiS.StartByte(startByte);
					fiS.Name(localFile);
					fiS.Path(remoteFile);
					fiS.pending.SetLimit(maxOutstandingPackets);
					// Without STAT the session starts at mark 3 and opens the file directly, so no
					// remote size or times are known.
					if (useFxpStat)
					{
						fiS.pending.SetMark(0);
					}
					else
					{
						fiS.pending.SetMark(3);
					}
					try
					{
						if (downloadStream != null)
						{
							fiS.AttachStream(downloadStream, closeStreamAfterTransfer);
						}
						else
						{
							fiS.BeginDownload(localFile, overwrite);
						}
					}
					catch (PgpException val2)
					{
						try
						{
							fiS.Reset();
						}
						catch (PgpException)
						{
						}
						throw val2;
					}
					val.Add(fiS);
					NotifyFileStarted(1, fiS.Name(), fiS.Path());
					// Cleared so the offset applies to this transfer only.
					startByte = 0L;
				}
			}
			finally
			{
				Monitor.Exit(SyncLock);
			}
			if (!IsConnected())
			{
				string str = "Connection closed unexpectedly.";
				throw new PgpException(32000, str);
			}
			try
			{
				Monitor.Enter(SyncLock);
				try
				{
					while (queuedTransfers.Size() > 0 || val.Size() > 0)
					{
						if (queuedTransfers.Size() > 0)
						{
							// After an interrupt, queued work is abandoned once no session is
							// still active.
							if (interrupted && val.Size() == 0)
							{
								return;
							}
							while (!interrupted && queuedTransfers.Size() >= 2 && val.Size() < simultaneousTransferLimit)
							{
								if (!IsConnected())
								{
									string str2 = "Connection closed unexpectedly.";
									throw new PgpException(32000, str2);
								}
								string val3 = (string)queuedTransfers.ElementAt(0);
								string val4 = (string)queuedTransfers.ElementAt(1);
								queuedTransfers.RemoveIndex(0);
								queuedTransfers.RemoveIndex(0);
								try
								{
									TransferSession val5 = new TransferSession(val3, null);
									val5.Name(val4);
									val5.Path(val3);
									val5.pending.SetLimit(maxOutstandingPackets);
									if (useFxpStat)
									{
										val5.pending.SetMark(0);
									}
									else
									{
										val5.pending.SetMark(3);
									}
									val5.BeginDownload(val4, overwrite);
									NotifyFileStarted(1, val5.Name(), val5.Path());
									if (val5 != null)
									{
										val.Add(val5);
									}
								}
								catch (PgpException val6)
								{
									ReportFileError(val6.GetCode(), val6.GetMessageText(), val4, val3);
								}
							}
						}
						for (int i = 0; i < val.Size(); i++)
						{
							if (!IsConnected())
							{
								string str3 = "Connection closed unexpectedly.";
								throw new PgpException(32000, str3);
							}
							TransferSession fiS2 = (TransferSession)val.ElementAt(i);
							// A ready session is marked 1 so the sweep at the bottom of the pass
							// removes it.
							if (fiS2.IsReady())
							{
								fiS2.pending.SetMark(1);
								continue;
							}
							// On interrupt, sessions that hold a handle (marks 4 and 5) go to
							// CLOSE, and those with no handle yet (3 or below) go straight to
							// done.
							if (interrupted && !fiS2.pending.IsFull())
							{
								if (3 < fiS2.pending.Mark() && fiS2.pending.Mark() < 6)
								{
									fiS2.pending.SetMark(6);
								}
								else if (fiS2.pending.Mark() <= 3)
								{
									fiS2.pending.SetMark(10);
								}
							}
							if (fiS2.pending.Mark() == 0 && !fiS2.pending.IsFull())
							{
								if (fiS2.Path().Length == 0)
								{
									string noRemoteFileMessage = "You must set RemoteFile before attempting a download or upload.";
									throw new PgpException(1107, noRemoteFileMessage);
								}
								string val7 = fiS2.Path();
								if (!val7.StartsWith(SftpHelper.NormalizeSeparator(allowBackslashInName, SecurityProvider.BackslashString), StringComparison.Ordinal))
								{
									val7 = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, fiS2.Path());
								}
								ByteBuffer4 val8 = SftpHelper.CreateTypedPacket((byte)17);
								val8.AppendNamedString(val7, GetEncodingName());
								if (NegotiatedProtocolVersion >= 4)
								{
									val8.AppendInt32(65535);
								}
								WritePacket(val8);
								// The id just assigned by WritePacket is queued so the reply can
								// be matched to this session.
								fiS2.pending.Enqueue(lastRequestId);
								fiS2.pending.SetMark(2);
							}
							else if (fiS2.pending.Mark() == 3 && !fiS2.pending.IsFull())
							{
								ByteBuffer4 val9 = SftpHelper.BuildOpenPacketBool(remotePath, fiS2.Path(), currentAction, startByte, NegotiatedProtocolVersion, transferMode, overwrite, allowBackslashInName, SecurityProvider.BackslashString, GetEncodingName());
								WritePacket(val9);
								fiS2.pending.Enqueue(lastRequestId);
								fiS2.pending.SetMark(4);
							}
							else if (fiS2.pending.Mark() == 5 && !fiS2.pending.IsFull())
							{
								// The next read offset assumes every outstanding read returns a
								// full chunk. Example: StartByte 0, two pending reads and a
								// 32768-byte chunk give 65536.
								long readOffset = fiS2.StartByte() + fiS2.pending.Count() * maxFileData;
								// Reads are sent freely while the offset is within the known
								// remote size. When the size is unknown or already passed, a read
								// goes out only when nothing is pending, so reading beyond EOF
								// probes one request at a time.
								if (((fiS2.BytesTransferred() == 0L || readOffset > fiS2.BytesTransferred()) && fiS2.pending.Count() == 0) || readOffset <= fiS2.BytesTransferred())
								{
									ByteBuffer4 val10 = SftpHelper.CreateTypedPacket((byte)5);
									val10.AppendPrefixed(fiS2.Data());
									val10.AppendInt64(readOffset);
									val10.AppendInt32(maxFileData);
									WritePacket(val10);
									fiS2.pending.Enqueue(lastRequestId);
								}
							}
							else if (fiS2.pending.Mark() == 6 && !fiS2.pending.IsFull())
							{
								ByteBuffer4 val11 = SftpHelper.CreateTypedPacket((byte)4);
								val11.AppendPrefixed(fiS2.Data());
								WritePacket(val11);
								fiS2.pending.Enqueue(lastRequestId);
								fiS2.pending.SetMark(7);
							}
							((ExpectSession)this).GetSyncLock();
							PgpException val12 = null;
							try
							{
								if (incomingPackets.Size() > 0)
								{
									// The reply for the smallest outstanding id across all
									// sessions is handled next, and fiS2 is switched to the
									// session that owns it. If the head packet's id is larger,
									// that reply has not arrived yet and the pass moves on.
									int oldestRequestId = lastRequestId;
									for (int j = 0; j < val.Size(); j++)
									{
										TransferSession val13 = (TransferSession)val.ElementAt(j);
										if (val13.pending.Count() > 0 && val13.pending.Peek() < oldestRequestId)
										{
											fiS2 = val13;
											oldestRequestId = val13.pending.Peek();
										}
									}
									// Stored packets begin with the type byte, so the request id
									// is at offset 1.
									if (((ByteBuffer4)incomingPackets.ElementAt(0)).ReadInt32At(1) > oldestRequestId)
									{
										continue;
									}
									if (fiS2.pending.Mark() == 2)
									{
										ByteBuffer4 val14 = ReceiveResponse(105, 0, oldestRequestId, "Get file properties");
										fiS2.pending.listener = new SftpFileAttributes(val14, NegotiatedProtocolVersion);
										// The attributes are kept on the pending queue object
										// until the open reply arrives and they can be applied to
										// the session.
										fiS2.pending.Remove(oldestRequestId);
										fiS2.pending.SetMark(3);
									}
									else if (fiS2.pending.Mark() == 4)
									{
										ByteBuffer4 val15 = ReceiveResponse(102, 0, oldestRequestId, "Open remote file");
										fiS2.Data(val15.ReadLengthPrefixed());
										if (fiS2.pending.listener != null)
										{
											fiS2.BytesTransferred(fiS2.pending.listener.size);
											fiS2.TotalSize(fiS2.pending.listener.createTime);
											fiS2.ContentLength(fiS2.pending.listener.accessTime);
											fiS2.ChunkSize(fiS2.pending.listener.modifyTime);
										}
										fiS2.pending.Remove(oldestRequestId);
										fiS2.pending.SetMark(5);
									}
									else if (fiS2.pending.Mark() == 5)
									{
										ByteBuffer4 val16 = ReceiveResponse(103, 1, oldestRequestId, "Read remote file");
										fiS2.pending.Remove(oldestRequestId);
										if (SshSessionBase.GetMessageType(val16) == 103)
										{
											bool limitReached = false;
											byte[] data = val16.ReadLengthPrefixed();
											// Cuts the chunk at the transfer limit. Example: limit
											// 100000, 98304 bytes already written and 32768
											// received leave 1696 bytes, and limitReached triggers
											// a close.
											if (fiS2.elapsed > 0L && data.Length + fiS2.Offset() > fiS2.elapsed)
											{
												data = StringHelper.Slice(data, 0, (int)(fiS2.elapsed - fiS2.Offset()));
												limitReached = true;
											}
											fiS2.StartByte(fiS2.StartByte() + data.Length);
											fiS2.AddOffset(data.Length);
											ByteStream2 val17 = fiS2.FileStream();
											if (val17 != null)
											{
												// In ASCII mode with differing line endings, server
												// line endings are rewritten to local ones as the
												// data is written.
												if (transferMode == 1 && SftpHelper.BytesDiffer(localEol, serverEol))
												{
													SftpHelper.ReplaceStream(val17, data, serverEol, localEol);
												}
												else
												{
													val17.Write(data);
												}
											}
											// Percentage of the remote size: 16384 of 65536 gives
											// 25. An unknown size gives -1.
											int percent = ((fiS2.BytesTransferred() != 0L) ? ((int)((double)fiS2.StartByte() / (double)fiS2.BytesTransferred() * 100.0)) : (-1));
											// Passed by reference so the sink can request
											// cancellation; a true value moves the session to
											// CLOSE.
											bool[] cancel = new bool[1] { limitReached };
											NotifyFileProgress(1, fiS2.Name(), fiS2.Path(), fiS2.StartByte(), percent, data, cancel);
											if (cancel[0])
											{
												fiS2.pending.SetMark(6);
											}
										}
										else if (SshSessionBase.GetMessageType(val16) == 101 && lastStatusCode == 1)
										{
											fiS2.pending.SetMark(6);
										}
									}
									else if (fiS2.pending.Mark() == 7)
									{
										ByteBuffer4 val18 = ReceiveResponse(103, 1, oldestRequestId, "Close file handle");
										fiS2.pending.Remove(oldestRequestId);
										// The session is done only when the close succeeded and no
										// other request for it is outstanding.
										if (SshSessionBase.GetMessageType(val18) == 101 && fiS2.pending.Count() == 0)
										{
											fiS2.pending.SetMark(10);
										}
									}
								}
							}
							catch (PgpException val19)
							{
								val12 = val19;
							}
							catch (IOException val20)
							{
								string writeErrorMessage = "Cannot write LocalFile: " + PgpException.Describe(val20);
								val12 = new PgpException(304, writeErrorMessage);
							}
							bool finished = false;
							if (fiS2.pending.Mark() == 10 || val12 != null)
							{
								fiS2.Reset();
								// Status errors from the server (1103) delete the partly written
								// local file after the session is reset.
								if (val12 != null && val12.GetCode() == 1103)
								{
									FilePath val21 = new FilePath(fiS2.Name());
									val21.Delete();
								}
								finished = true;
							}
							if (val12 != null)
							{
								if (throwErrors)
								{
									throw val12;
								}
								ReportFileError(val12.GetCode(), val12.GetMessageText(), fiS2.Name(), fiS2.Path());
							}
							else if (finished)
							{
								NotifyTransferComplete(1, fiS2.Name(), fiS2.Path());
								if (preserveFileTime)
								{
									SetLocalFileTimes(fiS2.Name(), fiS2.TotalSize(), fiS2.ContentLength(), fiS2.ChunkSize());
								}
							}
						}
						// Removes sessions that are ready, done (10) or marked 1, keeping the rest
						// for the next pass.
						int k = 0;
						while (k < val.Size())
						{
							TransferSession fiS3 = (TransferSession)val.ElementAt(k);
							if (!fiS3.IsReady() && fiS3.pending.Mark() != 10 && fiS3.pending.Mark() != 1)
							{
								k++;
							}
							else
							{
								val.RemoveIndex(k);
							}
						}
					}
				}
				finally
				{
					// An interrupted run ends with the "Interrupted." exception once the loop
					// stops.
					CheckInterrupted();
					CloseSessions(val);
				}
			}
			finally
			{
				Monitor.Exit(SyncLock);
			}
		}

		/// <summary>
		/// Sequential download: each pass sends one READ per active session and waits for its reply
		/// before moving to the next session. After each pass, queued pairs refill free slots.
		/// </summary>
		private void DownloadSequential()
		{
			ObjectList val = new ObjectList();
			bool throwErrors = false;
			bool singleFile = false;
			try
			{
				Monitor.Enter(SyncLock);
				if (queuedTransfers.Size() > 0)
				{
					FillQueuedTransfers(val);
				}
				else
				{
					// A single transfer: errors are thrown, and the queue is not consulted again.
					singleFile = (throwErrors = true);
					TransferSession fiS = OpenTransferSession(remoteFile, startByte);
					fiS.elapsed = transferredDataLimit;
					try
					{
						if (downloadStream != null)
						{
							fiS.AttachStream(downloadStream, closeStreamAfterTransfer);
						}
						else
						{
							fiS.BeginDownload(localFile, overwrite);
						}
					}
					catch (PgpException val2)
					{
						try
						{
							fiS.Reset();
							// The remote handle is already open at this point, so it is closed
							// before the local error is rethrown.
							CloseRemoteHandle(fiS.Data());
						}
						catch (PgpException)
						{
						}
						throw val2;
					}
					val.Add(fiS);
					NotifyFileStarted(1, fiS.Name(), fiS.Path());
					startByte = 0L;
				}
			}
			finally
			{
				Monitor.Exit(SyncLock);
			}
			if (!IsConnected())
			{
				string str = "Connection closed unexpectedly.";
				throw new PgpException(32000, str);
			}
			try
			{
				Monitor.Enter(SyncLock);
				try
				{
					while (true)
					{
						bool sessionsFinished = false;
						for (int i = 0; i < val.Size(); i++)
						{
							if (!IsConnected())
							{
								string str2 = "Connection closed unexpectedly.";
								throw new PgpException(32000, str2);
							}
							CheckInterrupted();
							ThrowPendingErrors();
							TransferSession fiS2 = (TransferSession)val.ElementAt(i);
							if (fiS2.IsReady())
							{
								sessionsFinished = true;
								continue;
							}
							PgpException val3 = null;
							bool finished = false;
							try
							{
								ByteBuffer4 val4 = SftpHelper.CreateTypedPacket((byte)5);
								val4.AppendPrefixed(fiS2.Data());
								// The read offset is the session's current position; it advances
								// by the bytes actually received.
								val4.AppendInt64(fiS2.StartByte());
								val4.AppendInt32(maxFileData);
								ByteBuffer4 val5 = SendRequest(val4, (byte)103, 1, "Read remote file");
								if (SshSessionBase.GetMessageType(val5) == 103)
								{
									bool limitReached = false;
									byte[] data = val5.ReadLengthPrefixed();
									if (fiS2.elapsed > 0L && data.Length + fiS2.Offset() > fiS2.elapsed)
									{
										data = StringHelper.Slice(data, 0, (int)(fiS2.elapsed - fiS2.Offset()));
										limitReached = true;
									}
									fiS2.StartByte(fiS2.StartByte() + data.Length);
									fiS2.AddOffset(data.Length);
									ByteStream2 val6 = fiS2.FileStream();
									if (val6 != null)
									{
										if (transferMode == 1 && SftpHelper.BytesDiffer(localEol, serverEol))
										{
											SftpHelper.ReplaceStream(val6, data, serverEol, localEol);
										}
										else
										{
											val6.Write(data);
										}
									}
									int qlA = ((fiS2.BytesTransferred() != 0L) ? ((int)((double)fiS2.StartByte() / (double)fiS2.BytesTransferred() * 100.0)) : (-1));
									bool[] cancel = new bool[1] { limitReached };
									NotifyFileProgress(1, fiS2.Name(), fiS2.Path(), fiS2.StartByte(), qlA, data, cancel);
									finished = cancel[0];
								}
								else if (SshSessionBase.GetMessageType(val5) == 101)
								{
									// Only EOF (status 1) finishes the file; other allowed status
									// replies leave it running.
									finished = lastStatusCode == 1;
								}
							}
							catch (PgpException val7)
							{
								val3 = val7;
							}
							catch (IOException val8)
							{
								string writeErrorMessage = "Cannot write LocalFile: " + PgpException.Describe(val8);
								val3 = new PgpException(304, writeErrorMessage);
							}
							if (finished || val3 != null)
							{
								sessionsFinished = true;
								fiS2.Reset();
								// Errors with code 201 skip closing the remote handle. A close
								// failure becomes the error when there was none, and is reported
								// separately otherwise.
								if (val3 == null || val3.GetCode() != 201)
								{
									try
									{
										CloseRemoteHandle(fiS2.Data());
									}
									catch (PgpException val9)
									{
										if (val3 == null)
										{
											val3 = val9;
										}
										else
										{
											ReportFileError(val9.GetCode(), "Failed to close remote file: " + val9.GetMessageText(), fiS2.Name(), fiS2.Path());
										}
									}
								}
							}
							if (val3 != null)
							{
								if (throwErrors)
								{
									throw val3;
								}
								ReportFileError(val3.GetCode(), val3.GetMessageText(), fiS2.Name(), fiS2.Path());
							}
							else if (finished)
							{
								NotifyTransferComplete(1, fiS2.Name(), fiS2.Path());
								if (preserveFileTime)
								{
									SetLocalFileTimes(fiS2.Name(), fiS2.TotalSize(), fiS2.ContentLength(), fiS2.ChunkSize());
								}
							}
						}
						int j = 0;
						// Compaction runs only when some session finished during this pass.
						while (sessionsFinished && j < val.Size())
						{
							if (((TransferSession)val.ElementAt(j)).IsReady())
							{
								val.RemoveIndex(j);
							}
							else
							{
								j++;
							}
						}
						if (!singleFile)
						{
							WaitForTimeout(0);
							FillQueuedTransfers(val);
						}
						if (val.Size() <= 0)
						{
							return;
						}
						// In queued mode the flag starts false and stays false; a single transfer
						// keeps throwing while at most one session remains.
						throwErrors = throwErrors && val.Size() <= 1;
					}
				}
				finally
				{
					CloseSessions(val);
				}
			}
			finally
			{
				Monitor.Exit(SyncLock);
			}
		}

		/// <summary>
		/// Pipelined upload with the same marks as the download, plus 8 SETSTAT and 9 awaiting its
		/// reply for preserving file times. An upload starts at OPEN (3); a resume starts at STAT
		/// (0) so it can continue from the remote size.
		/// </summary>
		private void UploadPipelined()
		{
			ObjectList val = new ObjectList();
			bool throwErrors = false;
			bool singleFile = false;
			byte[] readBuffer = null;
			byte[] sentData = null;
			PgpException val2 = null;
			try
			{
				Monitor.Enter(SyncLock);
				ResetSession();
				if (queuedTransfers.Size() <= 0)
				{
					throwErrors = true;
					singleFile = true;
					long[] fileSize = new long[1];
					ByteStream2 val4 = null;
					try
					{
						if (uploadStream == null)
						{
							val4 = TransferSession.OpenUpload(localFile, fileSize, startByte);
						}
					}
					catch (PgpException val3)
					{
						if (val4 != null)
						{
							try
							{
								val4.Close();
							}
							catch (IOException)
							{
							}
						}
						throw val3;
					}
					TransferSession fiS = new TransferSession(remoteFile, null);
					fiS.elapsed = transferredDataLimit;
					fiS.StartByte(startByte);
					fiS.Name(localFile);
					fiS.Path(remoteFile);
					fiS.pending.SetLimit(maxOutstandingPackets);
					if (currentAction == 4)
					{
						fiS.pending.SetMark(3);
					}
					else if (currentAction == 5)
					{
						fiS.pending.SetMark(0);
					}
					try
					{
						if (uploadStream != null)
						{
							try
							{
								if (startByte > 0)
								{
									// Skips startByte on the caller's stream; a failure to skip is
									// reported with 305 and the upload continues.
									uploadStream.Skip(startByte);
								}
							}
							catch (IOException)
							{
								string skipMessage = "Failed to skip '" + startByte + "' bytes for upload stream.";
								WriteTokenCode(305, skipMessage);
							}
							fiS.BeginUpload("", uploadStream, closeStreamAfterTransfer);
							try
							{
								// For an upload the total includes the skipped prefix, matching
								// AddProgress(startByte) below. Example: startByte 1000 with 9000
								// bytes left gives a total of 10000, with progress starting at
								// 1000, or 10%.
								fiS.BytesTransferred(uploadStream.Available() + ((currentAction == 4) ? startByte : 0));
							}
							catch (Exception)
							{
							}
						}
						else
						{
							fiS.BeginUpload(localFile, val4, true);
							// A resume's total excludes startByte, while a plain upload counts the
							// whole file.
							fiS.BytesTransferred(fileSize[0] - ((currentAction == 4) ? 0L : startByte));
						}
						if (currentAction == 4)
						{
							fiS.AddProgress(startByte);
						}
					}
					catch (PgpException val5)
					{
						try
						{
							fiS.Reset();
							CloseRemoteHandle(fiS.Data());
						}
						catch (PgpException)
						{
						}
						throw val5;
					}
					val.Add(fiS);
					NotifyFileStarted(0, fiS.Name(), fiS.Path());
				}
			}
			finally
			{
				Monitor.Exit(SyncLock);
			}
			if (!IsConnected())
			{
				string str2 = "Connection closed unexpectedly.";
				throw new PgpException(32000, str2);
			}
			// One shared read buffer of a chunk's size serves every session.
			readBuffer = new byte[maxFileData];
			sentData = null;
			val2 = null;
			try
			{
				Monitor.Enter(SyncLock);
				try
				{
					while (queuedTransfers.Size() > 0 || val.Size() > 0)
					{
						if (queuedTransfers.Size() > 0)
						{
							if (interrupted && val.Size() == 0)
							{
								return;
							}
							while (!interrupted && queuedTransfers.Size() >= 2 && val.Size() < simultaneousTransferLimit)
							{
								if (!IsConnected())
								{
									string str3 = "Connection closed unexpectedly.";
									throw new PgpException(32000, str3);
								}
								string val6 = (string)queuedTransfers.ElementAt(0);
								string val7 = (string)queuedTransfers.ElementAt(1);
								queuedTransfers.RemoveIndex(0);
								queuedTransfers.RemoveIndex(0);
								try
								{
									TransferSession val8 = new TransferSession(val6, null);
									val8.Name(val7);
									val8.Path(val6);
									val8.pending.SetLimit(maxOutstandingPackets);
									if (currentAction == 4)
									{
										val8.pending.SetMark(3);
									}
									else if (currentAction == 5)
									{
										val8.pending.SetMark(0);
									}
									long[] queuedFileSize = new long[1];
									ByteStream2 val9 = null;
									try
									{
										val9 = TransferSession.OpenUpload(val7, queuedFileSize, 0L);
										val8.BeginUpload(val7, val9, true);
										val8.BytesTransferred(queuedFileSize[0]);
										NotifyFileStarted(0, val8.Name(), val8.Path());
									}
									catch (PgpException val10)
									{
										if (val9 != null)
										{
											try
											{
												val9.Close();
											}
											catch (IOException)
											{
											}
										}
										throw val10;
									}
									if (val8 != null)
									{
										val.Add(val8);
									}
								}
								catch (PgpException val11)
								{
									ReportFileError(val11.GetCode(), val11.GetMessageText(), val7, val6);
								}
							}
						}
						for (int i = 0; i < val.Size(); i++)
						{
							if (!IsConnected())
							{
								string str4 = "Connection closed unexpectedly.";
								throw new PgpException(32000, str4);
							}
							TransferSession fiS2 = (TransferSession)val.ElementAt(i);
							if (fiS2.IsReady())
							{
								fiS2.pending.SetMark(1);
								continue;
							}
							val2 = null;
							if (interrupted && !fiS2.pending.IsFull())
							{
								if (3 < fiS2.pending.Mark() && fiS2.pending.Mark() < 6)
								{
									fiS2.pending.SetMark(6);
								}
								else if (fiS2.pending.Mark() <= 3)
								{
									fiS2.pending.SetMark(10);
								}
							}
							if (fiS2.pending.Mark() == 0 && !fiS2.pending.IsFull())
							{
								// Only resumes need the remote size, so other uploads skip STAT
								// and go to OPEN.
								if (currentAction != 5)
								{
									fiS2.pending.SetMark(3);
									continue;
								}
								if (fiS2.Path().Length == 0)
								{
									string str5 = "You must set RemoteFile before attempting a download or upload.";
									throw new PgpException(1107, str5);
								}
								string val12 = fiS2.Path();
								if (!val12.StartsWith(SftpHelper.NormalizeSeparator(allowBackslashInName, SecurityProvider.BackslashString), StringComparison.Ordinal))
								{
									val12 = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, fiS2.Path());
								}
								ByteBuffer4 val13 = SftpHelper.CreateTypedPacket((byte)17);
								val13.AppendNamedString(val12, GetEncodingName());
								if (NegotiatedProtocolVersion >= 4)
								{
									val13.AppendInt32(65535);
								}
								WritePacket(val13);
								fiS2.pending.Enqueue(lastRequestId);
								fiS2.pending.SetMark(2);
							}
							else if (fiS2.pending.Mark() == 3 && !fiS2.pending.IsFull())
							{
								if (fiS2.Path().Length == 0)
								{
									string str6 = "You must set RemoteFile before attempting a download or upload.";
									throw new PgpException(1107, str6);
								}
								ByteBuffer4 val14 = SftpHelper.BuildOpenPacketBool(remotePath, fiS2.Path(), currentAction, startByte, NegotiatedProtocolVersion, transferMode, overwrite, allowBackslashInName, SecurityProvider.BackslashString, GetEncodingName());
								WritePacket(val14);
								fiS2.pending.Enqueue(lastRequestId);
								fiS2.pending.SetMark(4);
							}
							else if (fiS2.pending.Mark() == 5 && !fiS2.pending.IsFull())
							{
								// The reporter field holds the deadline after which an idle
								// real-time upload is closed.
								if (realTimeUpload && fiS2.Reporter() == null)
								{
									fiS2.SetReporter(new SyndicationDate().AddSeconds(realTimeUploadAgeLimit));
								}
								try
								{
									int readCount = fiS2.UploadStream().Read(readBuffer, 0, readBuffer.Length);
									if (readCount <= 0)
									{
										// No data yet, but the deadline is still ahead: the
										// session waits for the file to grow.
										if (realTimeUpload && fiS2.Reporter().CompareTo2(SyndicationDate.CreateNow()) > 0)
										{
											continue;
										}
										// The handle is closed only after every outstanding write
										// has been acknowledged.
										if (fiS2.pending.Count() == 0)
										{
											fiS2.pending.SetMark(6);
										}
									}
									else
									{
										ByteBuffer4 val15 = SftpHelper.CreateTypedPacket((byte)6);
										val15.AppendPrefixed(fiS2.Data());
										val15.AppendInt64(fiS2.StartByte());
										// Converting line endings can grow the chunk. Example: 100
										// bytes with ten 1-byte line ends converted to 2-byte ones
										// sends 110 bytes, and the total grows by 10 unless
										// real-time upload is on.
										if (transferMode == 1 && SftpHelper.BytesDiffer(localEol, serverEol))
										{
											int originalLength = readCount;
											sentData = SftpHelper.ReplaceBytes(readBuffer, localEol, serverEol, readCount);
											readCount = sentData.Length;
											val15.AppendLengthPrefixed(sentData, 0, readCount);
											if (!realTimeUpload)
											{
												fiS2.BytesTransferred(fiS2.BytesTransferred() + (readCount - originalLength));
											}
										}
										else
										{
											val15.AppendLengthPrefixed(readBuffer, 0, readCount);
											sentData = new byte[readCount];
											SystemUtils.CopyElements(readBuffer, 0, sentData, 0, readCount);
										}
										WritePacket(val15);
										fiS2.pending.Enqueue(lastRequestId);
										// Unlike the download, the write position advances when a
										// request is sent, not when it is acknowledged.
										fiS2.StartByte(fiS2.StartByte() + readCount);
										fiS2.AddProgress(readCount);
									}
								}
								catch (PgpException val17)
								{
									val2 = val17;
								}
								catch (IOException val18)
								{
									string readErrorMessage = "Cannot read LocalFile: " + PgpException.Describe(val18);
									val2 = new PgpException(305, readErrorMessage);
								}
							}
							else if (fiS2.pending.Mark() == 6 && !fiS2.pending.IsFull())
							{
								ByteBuffer4 val23 = SftpHelper.CreateTypedPacket((byte)4);
								val23.AppendPrefixed(fiS2.Data());
								WritePacket(val23);
								fiS2.pending.Enqueue(lastRequestId);
								fiS2.pending.SetMark(7);
							}
							else if (fiS2.pending.Mark() == 8 && !fiS2.pending.IsFull())
							{
								ByteBuffer4 val24 = BuildSetTimesPacket(fiS2);
								WritePacket(val24);
								fiS2.pending.Enqueue(lastRequestId);
								fiS2.pending.SetMark(9);
							}
							((ExpectSession)this).GetSyncLock();
							try
							{
								if (incomingPackets.Size() > 0)
								{
									int oldestRequestId = lastRequestId;
									for (int j = 0; j < val.Size(); j++)
									{
										TransferSession val25 = (TransferSession)val.ElementAt(j);
										if (val25.pending.Count() > 0 && val25.pending.Peek() < oldestRequestId)
										{
											fiS2 = val25;
											oldestRequestId = val25.pending.Peek();
										}
									}
									if (((ByteBuffer4)incomingPackets.ElementAt(0)).ReadInt32At(1) > oldestRequestId)
									{
										continue;
									}
									// A failed STAT during resume is ignored; with no attributes
									// the resume starts at the session's current StartByte.
									if (fiS2.pending.Mark() == 2)
									{
										try
										{
											ByteBuffer4 val26 = ReceiveResponse(105, 0, oldestRequestId, "Get file properties");
											fiS2.pending.listener = new SftpFileAttributes(val26, NegotiatedProtocolVersion);
										}
										catch (PgpException)
										{
										}
										fiS2.pending.Remove(oldestRequestId);
										fiS2.pending.SetMark(3);
									}
									else if (fiS2.pending.Mark() == 4)
									{
										ByteBuffer4 val27 = null;
										// A single upload's open failure propagates. A queued one
										// closes its local stream, is marked done and is reported,
										// and the remaining sessions continue.
										if (singleFile)
										{
											val27 = ReceiveResponse(102, 0, oldestRequestId, "Open remote file");
										}
										else
										{
											try
											{
												val27 = ReceiveResponse(102, 0, oldestRequestId, "Open remote file");
											}
											catch (PgpException val28)
											{
												if (fiS2.UploadStream() != null)
												{
													try
													{
														fiS2.UploadStream().Close();
													}
													catch (IOException)
													{
													}
												}
												fiS2.pending.Remove(oldestRequestId);
												fiS2.pending.SetMark(10);
												ReportFileError(val28.GetCode(), val28.GetMessageText(), fiS2.Name(), fiS2.Path());
												continue;
											}
										}
										// The handle is taken only when no error is pending, and a
										// resume moves its write position to the remote size.
										if (val2 == null)
										{
											fiS2.Data(val27.ReadLengthPrefixed());
											if (currentAction == 5 && fiS2.pending.listener != null)
											{
												fiS2.StartByte(fiS2.pending.listener.size);
											}
											fiS2.pending.SetMark(5);
										}
										// The configured start offset is used for the first open
										// only.
										startByte = 0L;
										fiS2.pending.Remove(oldestRequestId);
									}
									else if (fiS2.pending.Mark() == 5)
									{
										try
										{
											ReceiveResponse(101, 0, oldestRequestId, "Write remote file");
										}
										catch (PgpException val29)
										{
											// A rejected write (1103) with others still
											// outstanding shrinks the session's limit to the
											// outstanding count, so no new writes are sent. The
											// error is rethrown once no outstanding write remains.
											if (val29.GetCode() == 1103)
											{
												fiS2.pending.Remove(oldestRequestId);
												if (fiS2.pending.Count() > 0)
												{
													fiS2.pending.SetLimit(fiS2.pending.Count());
													continue;
												}
											}
											throw val29;
										}
										fiS2.pending.Remove(oldestRequestId);
										// Percentage of the local total; real-time uploads report
										// -1 because the total is not fixed.
										int percent = ((fiS2.BytesTransferred() != 0L && !realTimeUpload) ? ((int)((double)fiS2.Progress() / (double)fiS2.BytesTransferred() * 100.0)) : (-1));
										bool[] cancel = new bool[1];
										NotifyFileProgress(0, fiS2.Name(), fiS2.Path(), fiS2.Progress(), percent, sentData, cancel);
										if (cancel[0])
										{
											fiS2.pending.SetMark(6);
										}
										if (realTimeUpload)
										{
											// Each acknowledged write pushes the idle deadline out
											// by realTimeUploadAgeLimit seconds.
											fiS2.SetReporter(new SyndicationDate().AddSeconds(realTimeUploadAgeLimit));
										}
									}
									else if (fiS2.pending.Mark() == 7)
									{
										ByteBuffer4 val30 = ReceiveResponse(103, 1, oldestRequestId, "Close file handle");
										fiS2.pending.Remove(oldestRequestId);
										if (SshSessionBase.GetMessageType(val30) == 101 && fiS2.pending.Count() == 0)
										{
											// After a successful close, file times are sent unless
											// the run was interrupted.
											if (preserveFileTime && !interrupted)
											{
												fiS2.pending.SetMark(8);
											}
											else
											{
												fiS2.pending.SetMark(10);
											}
										}
									}
									else if (fiS2.pending.Mark() == 9)
									{
										ByteBuffer4 val31 = ReceiveResponse(101, 0, oldestRequestId, "Set file properties");
										fiS2.pending.Remove(oldestRequestId);
										if (SshSessionBase.GetMessageType(val31) == 101 && fiS2.pending.Count() == 0)
										{
											fiS2.pending.SetMark(10);
										}
									}
								}
							}
							catch (PgpException val32)
							{
								val2 = val32;
							}
							bool finished = false;
							if (fiS2.pending.Mark() == 10 || val2 != null)
							{
								fiS2.Reset();
								finished = true;
							}
							if (val2 != null)
							{
								if (throwErrors)
								{
									throw val2;
								}
								ReportFileError(val2.GetCode(), val2.GetMessageText(), fiS2.Name(), fiS2.Path());
							}
							else if (finished)
							{
								NotifyTransferComplete(1, fiS2.Name(), fiS2.Path());
							}
						}
						int k = 0;
						while (k < val.Size())
						{
							TransferSession fiS3 = (TransferSession)val.ElementAt(k);
							if (!fiS3.IsReady() && fiS3.pending.Mark() != 10 && fiS3.pending.Mark() != 1)
							{
								k++;
							}
							else
							{
								val.RemoveIndex(k);
							}
						}
					}
				}
				finally
				{
					CheckInterrupted();
					CloseSessions(val);
				}
			}
			finally
			{
				Monitor.Exit(SyncLock);
			}
		}

		/// <summary>
		/// Sequential upload. A single transfer keeps a list of unacknowledged write ids in val2
		/// and collects replies as they arrive. Queued transfers send each write with SendRequest
		/// and wait for its reply.
		/// </summary>
		private void UploadSequential()
		{
			ObjectList val = new ObjectList();
			bool throwErrors = false;
			ObjectList val2 = null;
			try
			{
				Monitor.Enter(SyncLock);
				ResetSession();
				if (queuedTransfers.Size() > 0)
				{
					FillQueuedTransfers(val);
				}
				else
				{
					val2 = new ObjectList();
					throwErrors = true;
					long[] fileSize = new long[1];
					ByteStream2 val4 = null;
					try
					{
						if (uploadStream == null)
						{
							val4 = TransferSession.OpenUpload(localFile, fileSize, startByte);
						}
					}
					catch (PgpException val3)
					{
						if (val4 != null)
						{
							try
							{
								val4.Close();
							}
							catch (IOException)
							{
							}
						}
						throw val3;
					}
					TransferSession fiS = null;
					try
					{
						fiS = OpenTransferSession(remoteFile, startByte);
					}
					catch (PgpException val6)
					{
						if (val4 != null)
						{
							try
							{
								val4.Close();
							}
							catch (IOException)
							{
							}
						}
						if (uploadStream != null && closeStreamAfterTransfer)
						{
							try
							{
								uploadStream.Close();
							}
							catch (IOException)
							{
							}
						}
						throw val6;
					}
					try
					{
						if (uploadStream != null)
						{
							try
							{
								if (startByte > 0)
								{
									uploadStream.Skip(startByte);
								}
							}
							catch (IOException)
							{
								string skipMessage = "Failed to skip '" + startByte + "' bytes for upload stream.";
								WriteTokenCode(305, skipMessage);
							}
							fiS.BeginUpload("", uploadStream, closeStreamAfterTransfer);
							try
							{
								fiS.BytesTransferred(uploadStream.Available() + ((currentAction == 4) ? startByte : 0));
							}
							catch (IOException)
							{
							}
						}
						else
						{
							fiS.BeginUpload(localFile, val4, true);
							fiS.BytesTransferred(fileSize[0] - ((currentAction == 4) ? 0L : startByte));
						}
						if (currentAction == 4)
						{
							fiS.AddProgress(startByte);
						}
					}
					catch (PgpException val7)
					{
						try
						{
							fiS.Reset();
							CloseRemoteHandle(fiS.Data());
						}
						catch (PgpException)
						{
						}
						throw val7;
					}
					val.Add(fiS);
					NotifyFileStarted(0, fiS.Name(), fiS.Path());
					startByte = 0L;
				}
			}
			finally
			{
				Monitor.Exit(SyncLock);
			}
			if (!IsConnected())
			{
				string str2 = "Connection closed unexpectedly.";
				throw new PgpException(32000, str2);
			}
			try
			{
				Monitor.Enter(SyncLock);
				try
				{
					byte[] readBuffer = new byte[maxFileData];
					while (true)
					{
						bool sessionsFinished = false;
						for (int i = 0; i < val.Size(); i++)
						{
							if (!IsConnected())
							{
								string str3 = "Connection closed unexpectedly.";
								throw new PgpException(32000, str3);
							}
							CheckInterrupted();
							ThrowPendingErrors();
							TransferSession fiS2 = (TransferSession)val.ElementAt(i);
							if (fiS2.IsReady())
							{
								sessionsFinished = true;
								continue;
							}
							if (realTimeUpload && fiS2.Reporter() == null)
							{
								fiS2.SetReporter(new SyndicationDate().AddSeconds(realTimeUploadAgeLimit));
							}
							PgpException val8 = null;
							bool finished = false;
							byte[] sentData = null;
							try
							{
								int readCount = fiS2.UploadStream().Read(readBuffer, 0, readBuffer.Length);
								if (readCount <= 0)
								{
									if (realTimeUpload && fiS2.Reporter().CompareTo2(SyndicationDate.CreateNow()) > 0)
									{
										continue;
									}
									finished = true;
								}
								if (!finished)
								{
									ByteBuffer4 val9 = SftpHelper.CreateTypedPacket((byte)6);
									val9.AppendPrefixed(fiS2.Data());
									val9.AppendInt64(fiS2.StartByte());
									if (transferMode == 1 && SftpHelper.BytesDiffer(localEol, serverEol))
									{
										int originalLength = readCount;
										sentData = SftpHelper.ReplaceBytes(readBuffer, localEol, serverEol, readCount);
										readCount = sentData.Length;
										val9.AppendLengthPrefixed(sentData, 0, readCount);
										if (!realTimeUpload)
										{
											fiS2.BytesTransferred(fiS2.BytesTransferred() + (readCount - originalLength));
										}
									}
									else
									{
										val9.AppendLengthPrefixed(readBuffer, 0, readCount);
										sentData = new byte[readCount];
										SystemUtils.CopyElements(readBuffer, 0, sentData, 0, readCount);
									}
									// Cleared so a status left by an earlier reply cannot affect
									// this write.
									lastStatusCode = 0;
									if (val2 != null)
									{
										WritePacket(val9);
										val2.AddElement(lastRequestId);
										// More than 200 unacknowledged writes trigger
										// WaitForTimeout(0) before any arrived replies are
										// collected.
										if (val2.Size() > 200)
										{
											WaitForTimeout(0);
										}
										// Handles every reply already queued, oldest id first,
										// keeping only the first error.
										while (incomingPackets.Size() > 0)
										{
											try
											{
												try
												{
													ReceiveResponse(101, 0, (int)val2.ItemAt(0), "Write remote file");
												}
												catch (PgpException val10)
												{
													if (val8 == null)
													{
														val8 = val10;
													}
												}
											}
											finally
											{
												val2.RemoveIndex(0);
											}
										}
									}
									else
									{
										SendRequest(val9, (byte)101, 0, "Write remote file");
									}
									fiS2.StartByte(fiS2.StartByte() + readCount);
									fiS2.AddProgress(readCount);
									int qlA = ((fiS2.BytesTransferred() != 0L && !realTimeUpload) ? ((int)((double)fiS2.Progress() / (double)fiS2.BytesTransferred() * 100.0)) : (-1));
									bool[] cancel = new bool[1];
									NotifyFileProgress(0, fiS2.Name(), fiS2.Path(), fiS2.Progress(), qlA, sentData, cancel);
									finished = cancel[0];
									if (realTimeUpload)
									{
										fiS2.SetReporter(new SyndicationDate().AddSeconds(realTimeUploadAgeLimit));
									}
								}
							}
							catch (PgpException val11)
							{
								val8 = val11;
							}
							catch (IOException val12)
							{
								string readErrorMessage = "Cannot read LocalFile: " + PgpException.Describe(val12);
								val8 = new PgpException(305, readErrorMessage);
							}
							ByteBuffer4 val13 = null;
							if (finished || val8 != null)
							{
								sessionsFinished = true;
								// The set-times packet is built before Reset, while the session
								// still holds its handle and names.
								if (val8 == null && finished && preserveFileTime)
								{
									val13 = BuildSetTimesPacket(fiS2);
								}
								fiS2.Reset();
								try
								{
									// All outstanding writes must be acknowledged before the
									// handle is closed.
									while (val2 != null && val2.Size() > 0)
									{
										try
										{
											try
											{
												ReceiveResponse(101, 0, (int)val2.ItemAt(0), "Write remote file");
											}
											catch (PgpException val14)
											{
												if (val8 == null)
												{
													val8 = val14;
												}
											}
										}
										finally
										{
											val2.RemoveIndex(0);
										}
									}
									// Setting val2 to null lets the next pass refill from the
									// queue, which is empty in single-file mode, so the loop then
									// ends.
									val2 = null;
									CloseRemoteHandle(fiS2.Data());
								}
								catch (PgpException val15)
								{
									val8 = val15;
								}
							}
							if (val8 != null)
							{
								if (throwErrors)
								{
									throw val8;
								}
								ReportFileError(val8.GetCode(), val8.GetMessageText(), fiS2.Name(), fiS2.Path());
							}
							else if (finished)
							{
								if (val13 != null)
								{
									try
									{
										// Failure to set the times is reported but does not fail
										// the upload.
										SendRequest(val13, (byte)101, 0, "Set file properties");
									}
									catch (Exception val16)
									{
										WriteTokenCode(1100, "Failed to set remote file times. (" + PgpException.Describe(val16) + ")");
									}
								}
								NotifyTransferComplete(1, fiS2.Name(), fiS2.Path());
							}
						}
						int j = 0;
						while (sessionsFinished && j < val.Size())
						{
							if (((TransferSession)val.ElementAt(j)).IsReady())
							{
								val.RemoveIndex(j);
							}
							else
							{
								j++;
							}
						}
						if (val2 == null)
						{
							WaitForTimeout(0);
							FillQueuedTransfers(val);
						}
						if (val.Size() <= 0)
						{
							return;
						}
						throwErrors = throwErrors && val.Size() <= 1;
					}
				}
				finally
				{
					CloseSessions(val);
				}
			}
			finally
			{
				Monitor.Exit(SyncLock);
			}
		}

		/// <summary>
		/// Builds a request that copies the local file's times to the remote file: SSH_FXP_FSETSTAT
		/// on the handle from version 4, otherwise SSH_FXP_SETSTAT by path. Any exception is
		/// reported with 1100, and the packet returned may then be null or partly filled.
		/// </summary>
		private ByteBuffer4 BuildSetTimesPacket(TransferSession session)
		{
			ByteBuffer4 val = null;
			try
			{
				if (NegotiatedProtocolVersion >= 4)
				{
					val = SftpHelper.CreateTypedPacket((byte)10);
					val.AppendPrefixed(session.Data());
				}
				else
				{
					string remoteFilePath = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, session.Path());
					val = SftpHelper.CreateTypedPacket((byte)9);
					val.AppendNamedString(remoteFilePath, GetEncodingName());
				}
				SftpFileAttributes val2 = new SftpFileAttributes();
				FilePath val3 = new FilePath(session.Name());
				val2.SetFlags(56);
				val2.SetCreateTime(val3.GetCreationTime());
				val2.SetSize(val3.GetLastAccessTime());
				val2.SetModifyTime(val3.GetLastWriteTime());
				val2.WriteAttributes(val, NegotiatedProtocolVersion);
			}
			catch (Exception val4)
			{
				WriteTokenCode(1100, "Failed to set remote file times. (" + PgpException.Describe(val4) + ")");
			}
			return val;
		}

		/// <summary>
		/// Throws "Interrupted." with SecurityProvider.ProcessingError once the interrupt flag is
		/// set; it returns without checking when CheckInterrupt is off.
		/// </summary>
		private void CheckInterrupted()
		{
			if (!checkInterrupt)
			{
				return;
			}
			lock (SyncLock)
			{
				DictionaryHelper.Wait(SyncLock, 0);
				if (interrupted)
				{
					throw new PgpException(SecurityProvider.ProcessingError, "Interrupted.");
				}
			}
		}

		/// <summary>
		/// Adds "/" so the server resolves the path as a directory: "docs" becomes "docs/", while
		/// "docs/", "." and ".." are unchanged. Null or empty paths, or a disabled
		/// NormalizeRemotePath, skip it.
		/// </summary>
		private string AppendTrailingSlash(string path)
		{
			if (!StringHelper.IsNullOrEmpty(path) && normalizeRemotePath && !path.EndsWith("/", StringComparison.Ordinal) && !path.EndsWith(".", StringComparison.Ordinal) && !path.EndsWith("..", StringComparison.Ordinal))
			{
				return path + "/";
			}
			return path;
		}

		/// <summary>
		/// Resolves path with SSH_FXP_REALPATH and returns it ending in the path separator. A
		/// no-such-file status (2) passes SendRequest and is turned into 1106; other failures throw
		/// 1103.
		/// </summary>
		private string CanonicalizePath(string path)
		{
			ByteBuffer4 val = SftpHelper.CreateTypedPacket((byte)16);
			val.AppendNamedString(path, GetEncodingName());
			if (realPathControlFlag == 2 || realPathControlFlag == 3)
			{
				val.AppendByte((byte)realPathControlFlag);
			}
			ByteBuffer4 val2 = SendRequest(val, (byte)104, 2, "Canonicalize path");
			if (lastStatusCode == 2)
			{
				string message = "Cannot resolve path \"" + path + "\": path does not exist.";
				throw new PgpException(1106, message);
			}
			// Skips the name count of the SSH_FXP_NAME reply and takes the first name.
			val2.ReadInt32();
			path = val2.ReadEncoded(GetEncodingName());
			if (!path.EndsWith(KeyExchangeAlgorithms.PathSeparator, StringComparison.Ordinal))
			{
				path += KeyExchangeAlgorithms.PathSeparator;
			}
			return path;
		}

		public bool RemoteFileExists()
		{
			return RemotePathExists(remoteFile);
		}

		/// <summary>
		/// Checks existence with SSH_FXP_STAT: a status of 2 means missing, and an attributes reply
		/// or status 0 means present. Other status codes throw 1103, and false is returned without
		/// a request when disconnected.
		/// </summary>
		public bool RemotePathExists(string path)
		{
			if (!IsConnected())
			{
				return false;
			}
			if (!path.StartsWith(SftpHelper.NormalizeSeparator(allowBackslashInName, SecurityProvider.BackslashString), StringComparison.Ordinal))
			{
				path = SftpHelper.CombineRemotePath(allowBackslashInName, remotePath, path);
			}
			ByteBuffer4 val = SftpHelper.CreateTypedPacket((byte)17);
			val.AppendNamedString(path, GetEncodingName());
			if (NegotiatedProtocolVersion >= 4)
			{
				// From version 4 a flags word of 0 asks for no attribute fields, since only
				// existence matters here.
				val.AppendInt32(0);
			}
			ByteBuffer4 val2 = SendRequest(val, (byte)105, 2, "Get file properties");
			if (SshSessionBase.GetMessageType(val2) == 101)
			{
				if (lastStatusCode == 2)
				{
					return false;
				}
				return true;
			}
			if (SshSessionBase.GetMessageType(val2) == 105)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fetches the attributes on first use (action 13 outside session mode) and returns the
		/// cached value afterwards.
		/// </summary>
		public SftpFileAttributes GetOrFetchFileAttributes()
		{
			if (fileAttributes == null)
			{
				if (sessionMode)
				{
					fileAttributes = sftpChannel.GetFileAttributes(false);
				}
				else
				{
					PerformAction(13);
				}
			}
			return fileAttributes;
		}

		public void SetCurrentFileAttributes(SftpFileAttributes attributes)
		{
			fileAttributes = attributes;
		}

		public string FormatFileTime(long timestamp)
		{
			// Formats with fileTimeFormat, using "MM/dd/yyyy HH:mm:ss" as the fallback pattern;
			// useServerFileTime is passed along.
			return SftpHelper.FormatTimestamp(timestamp, fileTimeFormat, "MM/dd/yyyy HH:mm:ss", useServerFileTime);
		}

		/// <summary>
		/// Sets each local time only when the value is positive, and reports failures one by one
		/// with 1100 without stopping.
		/// </summary>
		private void SetLocalFileTimes(string fileName, long modifiedTime, long accessedTime, long creationTime)
		{
			FilePath val = new FilePath(fileName);
			if (modifiedTime > 0L)
			{
				try
				{
					val.SetLastWriteTime(modifiedTime);
				}
				catch (Exception)
				{
					WriteTokenCode(1100, "Failed to set last modified time. (file: " + fileName + ")");
				}
			}
			if (accessedTime > 0L)
			{
				try
				{
					val.SetLastAccessTime(accessedTime);
				}
				catch (Exception)
				{
					WriteTokenCode(1100, "Failed to set last accessed time. (file: " + fileName + ")");
				}
			}
			if (creationTime > 0L)
			{
				try
				{
					val.SetCreationTime(creationTime);
				}
				catch (Exception)
				{
					WriteTokenCode(1100, "Failed to set creation time. (file: " + fileName + ")");
				}
			}
		}

		public override void OnConnectionStateChanged(int code, string description)
		{
			if (sink != null)
			{
				sink.WriteBaseCodeC(code, description);
			}
		}

		/// <summary>
		/// Reassembles SFTP packets from channel data that may split or join them arbitrarily. The
		/// leading int is the byte count; phase 0 collects the 4-byte length, phase 1 the body.
		/// Example: a chunk carrying 2 length bytes leaves phase 0 waiting for the next chunk.
		/// </summary>
		protected internal override void OnChannelData(SshChannel channel, ByteBuffer4 data)
		{
			int i = data.ReadInt32();
			int count = 0;
			while (i > 0)
			{
				if (readPhase == 0)
				{
					count = Math.Min(i, 4 - lengthBytesRead);
					data.ReadInto(lengthBytes, lengthBytesRead, count);
					lengthBytesRead += count;
					i -= count;
					if (lengthBytesRead < 4)
					{
						continue;
					}
					packetLength = StringHelper.ReadInt32BigEndian(lengthBytes, 0);
					// A zero or negative length cannot hold a type byte, so the stream is rejected
					// with 1105.
					if (packetLength < 1)
					{
						string message = "Received invalid SFTP packet length from server (" + packetLength + ").";
						throw new PgpException(1105, message);
					}
					packetBytesRead = 0;
					readPhase = 1;
					continue;
				}
				count = Math.Min(i, packetLength - packetBytesRead);
				EnsurePacketCapacity(packetBytesRead + count);
				data.ReadInto(packetBuffer, packetBytesRead, count);
				packetBytesRead += count;
				i -= count;
				if (packetBytesRead != packetLength)
				{
					continue;
				}
				ByteBuffer4 val = new ByteBuffer4(packetBuffer, 0, packetLength);
				// The type byte is consumed so readers start at the request id.
				val.ReadByte();
				SftpHelper.InsertByPriority(val, incomingPackets);
				lengthBytesRead = 0;
				readPhase = 0;
				// Wakes ReceiveResponse and the transfer loops that wait for incoming packets.
				DictionaryHelper.PulseAll(SyncLock);
			}
		}

		/// <summary>
		/// Grows the buffer to the larger of the needed size and double the current size, but never
		/// past the packet length. Example: 32768 bytes, packet 100000, 40000 needed gives 65536; a
		/// later need of 70000 gives 100000.
		/// </summary>
		private void EnsurePacketCapacity(int requiredSize)
		{
			if (requiredSize > packetBuffer.Length)
			{
				long size = Math.Min((long)packetLength, Math.Max((long)requiredSize, (long)packetBuffer.Length * 2L));
				Array.Resize(ref packetBuffer, (int)size);
			}
		}

		public override void OnConnectionMessage(string message, int code, string description, string extra)
		{
			if (sink != null)
			{
				sink.WriteBaseEntryC(message, code, description);
			}
		}

		protected internal override void OnChannelClosed(SshChannel channel)
		{
			base.OnChannelClosed(channel);
			// An unexpected channel close changes the connection state; during log-off this is
			// skipped.
			if (!isLoggingOff)
			{
				ChangtorleLixionState(false, false);
			}
		}

		/// <summary>
		/// Drops the entry when its GetContentType value equals any IgnoreEntries item lower-cased
		/// with the invariant culture. Otherwise it is stored and sent to the sink.
		/// </summary>
		public void AddDirectoryEntry(DavFileInfo entry)
		{
			for (int i = 0; i < ignoredEntries.Length; i++)
			{
				if (entry.GetContentType().Equals(ignoredEntries[i].ToLower(CultureInfo.InvariantCulture)))
				{
					return;
				}
			}
			directoryEntries.AddElement(entry);
			if (sink != null)
			{
				sink.WriteBaseHeaderC(entry.GetName(), entry.GetContentType(), entry.IsCollection(), entry.GetSize(), entry.GetEtag(), entry.IsLocked2());
			}
		}

		public override void OnDisconnectionComplete(int code, string description)
		{
			if (sink != null)
			{
				sink.WriteBaseValueC(code, description);
			}
		}

		public void NotifyTransferComplete(int aa, string localFileName, string remoteFileName)
		{
			if (sink != null)
			{
				sink.WriteBasePairC(aa, localFileName, remoteFileName);
			}
		}

		/// <summary>
		/// Routes general errors to the sink as file errors with empty names.
		/// </summary>
		public override void WriteTokenCode(int code, string text)
		{
			ReportFileError(code, text, "", "");
		}

		public void ReportFileError(int code, string message, string localFileName, string remoteFileName)
		{
			if (sink != null)
			{
				sink.WriteBaseDetailC(code, message, localFileName, remoteFileName);
			}
		}

		public void NotifyFileStarted(int direction, string localFileName, string remoteFileName)
		{
			if (sink != null)
			{
				sink.WriteBaseLabelC(direction, localFileName, remoteFileName);
			}
		}

		public void NotifyFileProgress(int direction, string localFileName, string remoteFileName, long bytesTransferred, int percentDone, byte[] data, bool[] cancel)
		{
			if (sink != null)
			{
				sink.WriteBaseSegmentC(direction, localFileName, remoteFileName, bytesTransferred, percentDone, data, cancel);
			}
		}

		public string GetWriterName()
		{
			return "";
		}

		public void WriteFullEntry(string id, int code, string message, string first, string second)
		{
			// The IFullWriter adapters drop id and reuse parameter positions: message is passed as
			// the local name and first as the remote name.
			ReportFileError(code, message, first, second);
		}

		public void WriteFullSegment(string id, int code, string message, string first, string second, long offset, int length, byte[] data, bool[] cancel)
		{
			// length is passed on as the percentage argument of NotifyFileProgress.
			NotifyFileProgress(code, message, first, offset, length, data, cancel);
		}

		public void WriteFullList(string id, int code, string message, string first, string second, string[] values)
		{
			NotifyFileStarted(code, message, first);
		}

		public void WriteFullPair(string id, int code, string message, string first, string second)
		{
			NotifyTransferComplete(code, message, first);
		}

		public void WriteFullXml(string id, DavFileInfo entry)
		{
			AddDirectoryEntry(entry);
		}

		/// <summary>
		/// IFullWriter events with no matching sink callback are ignored.
		/// </summary>
		public void WriteFullRecord(string id, int code, string message, string first, string second, string third)
		{
		}

		public void WriteFullDetail(string id, int code, string message, string first, string second, string third)
		{
		}

		public void WriteFullNote(string id, int code, string message, string first, string second, string third)
		{
		}

		public void WriteFullHeader(string id, int code, string message, string first, string second)
		{
		}

		public void WriteFullFooter(string id, int code, string message, string first, string second)
		{
		}

		public void WriteFullTag(string id, int code, string message, string first)
		{
		}

		public void WriteFullTitle(string id, int code, string message, string first)
		{
		}

		public void WriteFullLabel(string id, int code, string message, string first, string second)
		{
		}

		public void WriteFullValue(string id, int code, string message, string first, string second, string third)
		{
		}

		public void WriteFullItem(string id, int code, string message, string first, string second)
		{
		}
	}
}
