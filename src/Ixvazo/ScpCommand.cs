/*
 * Runs SCP transfers over an exec channel: RunDownload drives the remote scp -f side and RunUpload
 * the scp -t side. The command from BuildCommand or SetCommand must be set before Open sends it.
 * Both Run methods are step machines keyed on State and StatusCode. When Running is true, each
 * call advances one step and Pump resumes them; otherwise they loop until a break condition.
 * OnData writes file bytes to the current output while a download is receiving, and queues every
 * other byte in replyBuffer for ReadReply and CheckAck to parse. Failures are kept in Error,
 * reported through Connection, and rethrown only in the blocking mode.
 */
using System;
using System.Security;
namespace Ixvazo
{
	internal sealed class ScpCommand : SessionChannel
	{
		//
		// Constant / default value fields.
		///////////////////////////////////////////////////////////
		//
#region CONSTANTS____CONSTANTES_____CONSTANTI_____COSNTANTES
		public const int StepIdle = 0; // 0x00000000
		public const int StepReadReply = 1; // 0x00000001
		public const int StepRequest = 1; // 0x00000001
		public const int StepParseReply = 2; // 0x00000002
		public const int StepPrepareFile = 3; // 0x00000003
		public const int StepTransfer = 4; // 0x00000004
		public const int StepFinish = 5; // 0x00000005
#endregion
		//
		// Instance fields.
		//
#region FIELDS________DOMAINES_____CAMPI________CAMPI
		private bool overwrite;
		private bool recursive;
		/// <summary>
		/// Read only in downloads with several entries: a remote error caught while reading a
		/// header is then passed to NotifyMessage instead of ending the transfer.
		/// </summary>
		private bool continueOnError = true;
		private bool preserveTimes;
		/// <summary>
		/// RunUpload divides this by 20 to get the number of GetSyncLock calls after each C header:
		/// 20 gives one call, 100 gives five, and anything under 20 gives none.
		/// </summary>
		private int pollInterval = 20;
		/// <summary>
		/// True only when output was opened here from localFile rather than taken from sink; the
		/// cleanup makes its second call on output only in that case.
		/// </summary>
		private bool ownsOutput;
		/// <summary>
		/// Set once the local destination is ready, and cleared by OnData when transferred reaches
		/// fileSize or a write fails; while it is true, incoming bytes go to output instead of
		/// replyBuffer.
		/// </summary>
		private bool receiving;
		/// <summary>
		/// Seconds since the Unix epoch, taken from a download T line or set by HandleTimestamps
		/// for uploads.
		/// </summary>
		private int modifiedTime;
		private int accessedTime;
		private long transferred;
		/// <summary>
		/// -1 until a C header or an upload entry supplies the byte count.
		/// </summary>
		private long fileSize = -1L;
		private string command = "";
		private string remoteDirectory = "";
		private string remoteName = "";
		private string localPath = "";
		/// <summary>
		/// Octal mode strings written into the C and D headers on upload; a download overwrites
		/// them with the mode of each header it receives.
		/// </summary>
		private string filePermissions = "0600";
		private string directoryPermissions = "0700";
		private string localFile = "";
		private string currentName = "";
		private string remoteFile = "";
		private string reply = "";
		/// <summary>
		/// Collects every channel byte that is not file content, so it can be parsed as acks, error
		/// lines or headers.
		/// </summary>
		private ByteBuffer2 replyBuffer = new ByteBuffer2();
		private ByteStream2 sink;
		private ByteStream2 source;
		private ByteStream2 output;
		/// <summary>
		/// A single zero byte, the positive acknowledgement in the SCP exchange.
		/// </summary>
		private static byte[] ackBytes = new byte[1];
		private static char localSeparator = FilePath.DirSeparatorChar;
		/// <summary>
		/// Names of the remote directories entered by D headers and not yet left by E; BuildPath
		/// turns this list into the current remote and local directory.
		/// </summary>
		private ObjectList directoryStack = new ObjectList();
		/// <summary>
		/// Null until the first RunUpload call builds the queue; it is set back to null when the
		/// channel closes, so the next upload builds a new one.
		/// </summary>
		private ObjectList pendingUploads;
#endregion

		//
		// Methods (in original order).
		////////////////////////////////////////////////////////////////////////
		//

		public ScpCommand(string name) : base(name)
		{
		}

		public void SetOverwrite(bool value)
		{
			overwrite = value;
		}

		public void SetRecursive(bool value)
		{
			recursive = value;
		}

		public void SetContinueOnError(bool value)
		{
			continueOnError = value;
		}

		public void SetRunning(bool value)
		{
			preserveTimes = value;
		}

		public void SetPollInterval(int value)
		{
			pollInterval = value;
		}

		public void SetCommand(string value)
		{
			command = value;
		}

		public void SetRemoteDirectory(string value)
		{
			remoteDirectory = value;
		}

		public void SetRemoteName(string value)
		{
			remoteName = value;
		}

		public void SetLocalPath(string value)
		{
			localPath = value;
		}

		public void SetFilePermissions(string value)
		{
			filePermissions = value;
		}

		public void SetDirectoryPermissions(string value)
		{
			directoryPermissions = value;
		}

		public void SetSink(ByteStream2 value)
		{
			sink = value;
		}

		public void SetSource(ByteStream2 value)
		{
			source = value;
		}

		public bool GetChannelType()
		{
			return overwrite;
		}

		public bool GetRecursive()
		{
			return recursive;
		}

		public bool GetContinueOnError()
		{
			return continueOnError;
		}

		public bool GetExtendedDataMode()
		{
			return preserveTimes;
		}

		public int GetPollInterval()
		{
			return pollInterval;
		}

		public string GetChannelName()
		{
			return command;
		}

		public string GetAccessTimeText()
		{
			return FormatTime(modifiedTime);
		}

		public string GetWindowAvailable()
		{
			return FormatTime(accessedTime);
		}

		public string HasData()
		{
			return remoteDirectory;
		}

		public string TakeData()
		{
			return remoteName;
		}

		public string GetLocalPath()
		{
			return localPath;
		}

		public string GetInitialWindow()
		{
			return filePermissions;
		}

		public string IsRunning()
		{
			return directoryPermissions;
		}

		public ByteStream2 GetSendableSize()
		{
			return sink;
		}

		public ByteStream2 GetSource()
		{
			return source;
		}

		/// <summary>
		/// Example: a recursive download with preserveTimes, remoteDirectory "/home/u" and
		/// remoteName "a b" gives scp -fpr "/home/u/a b". For an upload of a wildcard or a
		/// directory with no source, the target is cut to its parent with a trailing slash, so
		/// "/data/x" becomes scp -t /data/.
		/// </summary>
		public void BuildCommand(bool download)
		{
			string remotePath = EnsureTrailingSeparator(remoteDirectory, '/') + remoteName;
			string options = (download ? "-f" : "-t") + (preserveTimes ? "p" : "") + (recursive ? "r " : " ");
			if (!download && source == null) {
				if (HasWildcard(localPath) || new FilePath(localPath).IsDirectory()) {
					remotePath = EnsureTrailingSeparator(GetParent(remotePath), '/');
				}
			}
			command = "scp " + options + QuoteName(remotePath);
		}

		/// <summary>
		/// Restores the options and progress fields to their initial values and swaps in a fresh
		/// replyBuffer and directoryStack, so bytes or directory names from an earlier run do not
		/// carry over.
		/// </summary>
		public override void ResetState()
		{
			overwrite = false;
			recursive = false;
			continueOnError = true;
			preserveTimes = false;
			pollInterval = 20;
			ownsOutput = false;

			receiving = false;
			modifiedTime = 0;
			accessedTime = 0;
			fileSize = -1;
			transferred = 0;
			command = "";
			remoteDirectory = "";
			remoteName = "";
			localPath = "";
			filePermissions = "0600";
			directoryPermissions = "0700";
			localFile = "";
			currentName = "";
			remoteFile = "";
			reply = "";


			sink = null;
			source = null;
			output = null;
			replyBuffer = new ByteBuffer2();
			directoryStack = new ObjectList();
		}

		/// <summary>
		/// Copies the options and the stream references but not the progress fields, so both
		/// channels then share the same sink, source and output objects; the cast throws if channel
		/// is not an ScpCommand.
		/// </summary>
		public override void CopyFrom(SessionChannel channel)
		{
			ScpCommand other = (ScpCommand)(channel);

			this.overwrite = other.overwrite;
			this.recursive = other.recursive;
			this.continueOnError = other.continueOnError;
			this.preserveTimes = other.preserveTimes;
			this.pollInterval = other.pollInterval;
			this.command = other.command;
			this.remoteDirectory = other.remoteDirectory;
			this.remoteName = other.remoteName;
			this.localPath = other.localPath;
			this.directoryPermissions = other.directoryPermissions;
			this.filePermissions = other.filePermissions;
			this.sink = other.sink;
			this.source = other.source;
			this.output = other.output;
			return;
		}
		/// <summary>
		/// The first RunDownload call sets StatusCode to 1 and the first RunUpload call sets it to
		/// 2; a channel that is not running, or any other code, does nothing here.
		/// </summary>
		public override void Pump()
		{
			if (Running)
			{
				if (StatusCode == 1)
				{
					RunDownload();
				}
				else
				{
					if (StatusCode == 2)
					{
						RunUpload();
					}
				}
			}
			return;
		}

		/// <summary>
		/// The exec request carries the command exactly as it is currently set; with the default
		/// value, the command is empty.
		/// </summary>
		public override void Open(ScpSftpSession session)
		{
			base.Open(session);
			this.Connection.WriteDebugText("SCP command: " + this.GetChannelName());

			session.RequestService(this, "exec", this.GetChannelName());
		}

		/// <summary>
		/// scp from server to local.
		/// </summary>
		/// <returns>the channel tag</returns>
		public string RunDownload()
		{
			// multiple is true for a recursive transfer or a wildcard path. In that case each
			// received file is placed under localPath by its sent name, and per-file errors become
			// notifications instead of exceptions.
			string remotePath = EnsureTrailingSeparator(this.remoteDirectory, '/') + remoteName;
			bool multiple = recursive || HasWildcard(remotePath);
			// The first call starts the download: it clears the stack, marks the download for
			// Pump, and sends the zero byte that lets the remote scp -f side begin sending.
			if (StatusCode == 0)
			{
				directoryStack.Clear();
				StatusCode = 1;
				Error = null;
				if (Running)
				{
					ChannelTag = Connection.GetWriterName();
				}

				Send(ackBytes);
			}

			// When Running is true the body runs once per call, so Pump advances one step at a
			// time; otherwise the loop repeats until a break.
			do
			{
				if (Connection != null && !Connection.IsConnected() || IsCloseSent() || Connection.IsPlatformSecurityEnabled())
				{
					break;
				}
				if (Error != null)
				{
					SendEof();
					while (!IsCloseSent())
					{
						((ExpectSession)Connection).GetSyncLock();
					}
					break;
				}
				else
				{
					try
					{
						int step = State;
						switch (step)
						{
						case 0:
							ownsOutput = false;
							receiving = false;
							fileSize = -1L;
							transferred = 0L;
							localFile = "";
							currentName = "";
							remoteFile = "";
							reply = "";

							State = 1;
							break;

						// An empty reply means a zero-byte ack or a closed channel, and ends the
						// entry through case 5. When a remote error is tolerated here, reply keeps
						// the empty value from step 0 and takes the same path.
						case 1:
							try
							{
								reply = ReadReply(false);
							}
							catch (PgpException ex)
							{
								if (continueOnError & multiple && ex.GetErrorCode() == ScpTransfer.ErrorRemote)
								{
									if (Connection != null)
									{
										Connection.NotifyMessage(ChannelTag, ex.GetErrorCode(), ex.GetErrorMessage());
									}
								}
								else
								{
									throw new PgpException(ex.GetErrorCode(), ex.GetErrorMessage());
								}
							}
							if (StringHelper.IsEmpty(reply))
							{
								goto case 5;
							}
							// If the close arrived while waiting, one final single pass reads any
							// error line still left in replyBuffer.
							if (IsCloseSent())
							{
								try
								{
									ReadReply(true);
								}
								catch (PgpException ex)
								{
									if (this.continueOnError & multiple && ex.GetErrorCode() == ScpTransfer.ErrorRemote)
									{
										Connection.NotifyMessage(ChannelTag, ex.GetErrorCode(), ex.GetErrorMessage());
									}
									else
									{
										throw new PgpException(ex.GetErrorCode(), ex.GetErrorMessage());
									}
								}
								goto case 5;
							}
							State = SessionChannel.StateSending;
							goto case 2;

						case 2:
							// T line example: "T100 0 200 0" sets modifiedTime to 100. The next
							// token is 0, which leaves accessedTime still 0, so 200 fills it and
							// the last token stops the loop. Tokens that fail to parse are
							// skipped.
							if (reply.StartsWith("T", System.StringComparison.Ordinal))
							{
								PathQuery tokens = new PathQuery(StringHelper.Substring(reply, 1), " ", false);
								modifiedTime = 0;
								accessedTime = 0;
								while (tokens.HasMoreTokens()) {
									string token = tokens.NextToken();
									if (token.Trim().Length != 0) {
										try	{
											if (modifiedTime == 0) {
												modifiedTime = int.Parse(token);
												} else
											if (accessedTime == 0) {
												accessedTime = int.Parse(token);
												} else {
												break;
												}
										} catch (Exception) {
											}
									}
								}

								Send(ackBytes);
								State = 0;
								goto case 0;
							}
							else
						if (reply.StartsWith("E", System.StringComparison.Ordinal)) {
								// The paths are logged before the name is popped, so they still
								// name the directory being left.
								remoteFile = BuildPath(GetParent(remotePath), directoryStack, '/');
								localFile = BuildPath(localPath, directoryStack, localSeparator);
								Connection.WriteFullPair(ChannelTag, 1, localFile, "", remoteFile);
								directoryStack.RemoveIndex(directoryStack.GetCount() - 1);
								Send(ackBytes);
								State = 0;
								goto case 0;
							}

							// For "C0644 12 a.txt" the text after the first space is "12 a.txt",
							// so size is 12 and entryName is "a.txt"; mode is read from just after
							// the type letter.
							string header = reply.Trim();
							int space = header.IndexOf(' ');
							string mode = StringHelper.Substring(header, 1, space);
							string rest = StringHelper.Substring(header, space + 1);
							space = rest.IndexOf(' ');
							long size = StringHelper.ParseInt64(StringHelper.Substring(rest, 0, space), 10);
							string entryName = StringHelper.Substring(rest, space + 1);

							// A D or C name must be a single path level: empty, ".", ".." and any
							// name containing a separator are refused with error 1103.
							if ((reply.StartsWith("D", System.StringComparison.Ordinal) || reply.StartsWith("C", System.StringComparison.Ordinal)) && !IsPlainEntryName(entryName)) {
								throw new PgpException(1103, "SCP protocol error. Invalid file name: " + entryName);
							}

							// D pushes the name, creates the matching local directory and acks,
							// after which the server sends that directory's entries.
							if (reply.StartsWith("D", System.StringComparison.Ordinal)) {
								directoryStack.Add(entryName);
								remoteFile = BuildPath(GetParent(remotePath), directoryStack, '/');
								localFile = BuildPath(localPath, directoryStack, localSeparator);
								directoryPermissions = mode;
								Connection.WriteFullList(ChannelTag, 1, localFile, "", remoteFile, new string[] { mode});
								FilePath directory = new FilePath(localFile);
								directory.CreateDirectories();
								Send(ackBytes);
								State = 0;
								goto case 0;
							}

							// In a single-file download, localFile is localPath itself unless that
							// path is an existing directory; in that case the file goes inside it
							// under the sent name.
							if (reply.StartsWith("C", System.StringComparison.Ordinal)) {
								remoteFile = BuildPath(GetParent(remotePath), directoryStack, '/');
								currentName = entryName;
								bool isDirectory = false;
								if (!multiple) {
									localFile = localPath;
									isDirectory = new FilePath(localFile).IsDirectory();
									}
								if (multiple | isDirectory) {
									localFile = BuildPath(localPath, directoryStack, localSeparator) + currentName;
									}
								Connection.WriteFullList(ChannelTag, 1, localFile, currentName, remoteFile, new string[] { mode});

								fileSize = size;
								filePermissions = mode;

							} else {
								throw new PgpException(1103, "SCP protocol error. " + StringHelper.Substring(reply, 1));
							}

							if (Connection.IsPlatformSecurityEnabled()) {
								goto case 5;
							}
							State = SessionChannel.StateDone;
							goto case 3;

						// Step 3 uses the caller's sink if one is set, otherwise localFile. If the
						// file exists while overwrite is false, or it cannot be created, a
						// multi-entry download reports it, sends an error line and moves on, while
						// a single download throws.
						case 3:
							output = sink;
							if (output == null)
							{
								FilePath target = new FilePath(localFile);
								if (!overwrite && target.Exists()) {
									string message = "Cannot download file: LocalFile exists and Overwrite is set to false.";
									if (multiple) {
										Connection.NotifyMessage(ChannelTag, 1102, message);
									} else {
										throw new PgpException(1102, message);
									}
									SendError(message);
									State = 0;
									goto case 0;
								}
								try
								{
									output = new FileOutputStream(localFile, !overwrite);
								}
								catch (System.IO.IOException ex)
								{
									string message = "Cannot create file: " + PgpException.GetMessage(ex);
									if (multiple) {
										Connection.NotifyMessage(ChannelTag, 306, message);
									} else {
										throw new PgpException(306, message);
									}
									SendError(message);
									State = 0;
									goto case 0;
								}

								ownsOutput = true;
							}

							// This ack asks the server for the file bytes, which OnData then
							// writes while receiving is true.
							receiving = true;
							Send(ackBytes);
							State = 4;
							goto case 4;

						// Step 4 waits while OnData takes in the file; once receiving drops or
						// Error is set, the closing ack is sent and the entry ends.
						case 4:
							((ExpectSession)Connection).GetSyncLock();
							if (!Connection.IsConnected()) {
								string message = "Encountered error while waiting for packet: server disconnected.";
								throw new PgpException(1001, message);
							}

							if (!receiving || Error != null) {
								Send(ackBytes);
								Connection.WriteFullPair(ChannelTag, 1, localFile, currentName, remoteFile);
								State = 5;
							}
							break;

						case 5:
							break;
						} // <-- end switch();
					} // <-- end try;

					catch (System.Exception caught)
					{
						// Any failure in a step is stored as Error, wrapped if it is not a
						// PgpException, and reported; the next pass sees Error and sends EOF.
						if (caught is PgpException)
						{
							Error = (PgpException)(caught);
							}
						else
						{
							Error = new PgpException(caught);
							}
						Connection.NotifyMessage(ChannelTag, Error.GetErrorCode(), Error.GetErrorMessage());
						State = 5;
					}
				}

				// Cleanup for each finished entry: output is released under ChannelHandle, the
				// same lock OnData holds while writing, and the file time is applied when
				// preserveTimes is on.
				if (State == 5) {
					lock (ChannelHandle) {
						if (output != null)
						{
							try
							{
								output.hA();
							}
							catch (System.IO.IOException)
							{
							}
							if (ownsOutput)
							{
								try
								{
									output.ou();
								}
								catch (System.IO.IOException)
								{
								}
							}

							output = null;
						}
					}
					HandleTimestamps(localFile, false);
					State = 0;
				}

			} while (!Running);

			// Running and Error are captured before Reset is called, and these copies feed the
			// final record and the rethrow.
			bool running = Running;
			PgpException failure = Error;
			if (IsCloseSent())
			{
				if (sink != null && Connection != null && Connection.IsWriterOpen())
				{
					try
					{
						sink.ou();
					}
					catch (System.IO.IOException)
					{
					}
				}
				StatusCode = 0;
				if (running)
				{
					int errorCode = failure != null ? failure.GetErrorCode() : 0;
					string errorMessage = failure != null ? failure.GetErrorMessage() : "";
					Connection.WriteFullRecord(ChannelTag, errorCode, errorMessage, localPath, remoteName, remoteDirectory);
				}
				Reset();
			}

			if (!running && failure != null)
			{
				throw failure;
			}
			return ChannelTag;
		}

		/// <summary>
		/// scp from local to server.
		/// </summary>
		/// <returns>the channel tag</returns>
		public string RunUpload()
		{
			// The queue is built only on the first call; later calls, including those from Pump,
			// resume work on the head entry.
			if (pendingUploads == null) {
				string remotePath = EnsureTrailingSeparator(remoteDirectory, '/') + remoteName;
				bool multiple = false;

				StatusCode = 2;
				Error = null;
				if (Running) {
					ChannelTag = Connection.GetWriterName();
					}

				pendingUploads = new ObjectList();

				// A caller-supplied source becomes one entry whose size comes from source.op() and
				// whose remote name is the last part of remotePath; IsEof takes the value of
				// IsWriterOpen at this moment.
				if (source != null) {
					ChannelRequest entry = new ChannelRequest();
					entry.Stream = source;
					try {
						entry.Position = source.op();
						}
					catch (System.IO.IOException) {
						}

					HandleTimestamps("", true);

					entry.Command = "";
					entry.WorkingDirectory = GetFileName(remotePath);
					entry.Environment = GetParent(remotePath);
					entry.IsEof = Connection.IsWriterOpen();
					pendingUploads.Add(entry);
					} else {
					// Without a source, a wildcard path splits into a directory and a pattern, and
					// a directory uploads its children with pattern "*"; in both of these cases
					// the target is the remote parent. Any other path is queued as one file.
					string baseDirectory = "";
					string pattern = "*";

					if (HasWildcard(localPath)) {
						multiple = true;
						baseDirectory = GetParent(localPath);
						pattern = GetFileName(localPath);
						} else
					if (new FilePath(localPath).IsDirectory()) {
						multiple = true;
						baseDirectory = localPath;
						}

					if (multiple) {
						remotePath = GetParent(remotePath);
						QueueDirectory(pattern, baseDirectory, remotePath);
						} else {
						QueueFile(localPath, remotePath);
						}
					}
				}

			do {
				if (pendingUploads.GetCount() == 0 || Connection.IsPlatformSecurityEnabled()) {
					break;
					}

				ChannelRequest entry = (ChannelRequest)pendingUploads.Get(0);
				try {
					// Once Error is set, each remaining entry is thrown straight to state 5 and
					// removed, so the queue drains down to the EOF step.
					if (Error != null) {
						throw Error;
						}

					int step = State;
					switch (step) {
					case 0:
						fileSize = entry.Position;
						transferred = 0L;
						State = 1;
						break;

					case 1:
						// Entries with a Description are directory markers from QueueDirectory: an
						// enabled one sends a D header with size 0 and a disabled one sends E, and
						// neither carries data.
						if (entry.Description.Length > 0) {
							string line = "";
							if (entry.Enabled) {
								string[] permissions = new string[] { directoryPermissions };
								Connection.WriteFullList(ChannelTag, 0, entry.Command, "", entry.WorkingDirectory, permissions);
								line = "D" + permissions[0] + " 0 " + QuoteName(entry.Description) + PlatformInfo.LineFeedString;
								Send(StringHelper.FromHexString(line));
								} else {
								line = "E" + PlatformInfo.LineFeedString;
								Send(StringHelper.FromHexString(line));
								Connection.WriteFullPair(ChannelTag, 0, entry.Command, "", entry.WorkingDirectory);
								}
							State = 5;
							break;
							}

						HandleTimestamps(entry.Command, true);

						string[] modes = new string[] { filePermissions };
						Connection.WriteFullList(ChannelTag, 0, entry.Command, entry.WorkingDirectory, entry.Environment, modes);

						{
							// With preserveTimes a T line is sent first and must be answered by a
							// bare ack; any reply text counts as a protocol error.
							if (this.preserveTimes) {
								string times = "T" + modifiedTime.ToString() + " 0 " + accessedTime.ToString() + " 0\n";
								Send(StringHelper.FromHexString(times));
								string timesReply = ReadReply(false);
								if (!StringHelper.IsEmpty(timesReply)) {
									throw new PgpException(1103, "SCP protocol error. " + timesReply + ".");
									}
								};
							}

						// Example: mode 0600, size 12 and name a.txt give "C0600 12 a.txt"
						// followed by the line feed.
						string header = "C" + modes[0] + " " + entry.Position.ToString() + " " + QuoteName(entry.WorkingDirectory) + PlatformInfo.LineFeedString;

						Send(StringHelper.FromHexString(header));

						string headerReply = ReadReply(false);
						if (!StringHelper.IsEmpty(headerReply)) {
							throw new PgpException(1103, "SCP protocol error. " + headerReply + ".");
							}

						for (int index = 0; index < this.pollInterval / 20; index++) {
							((ExpectSession)Connection).GetSyncLock();
							}

						Connection.OnDataReceived(0);

						transferred = 0L;
						State = 4;
						goto case 4;

					case 4:
						if (!Connection.IsConnected()) {
							string message = "Encountered error while waiting for packet: server disconnected.";
							throw new PgpException(1001, message);
							}

						// CheckAck looks only at what is already buffered, so a server error line
						// that arrives mid-file stops the entry without blocking the send loop.
						try {
							CheckAck();
							} catch (PgpException ackError) {
							throw new PgpException(ackError.GetErrorCode(), ackError.GetErrorMessage());
							}

						if (!Connection.IsPlatformSecurityEnabled()) {
							// Chunks are 1024 bytes; a read error leaves count at 0, and a source
							// that yields nothing before fileSize ends the entry with an error.
							byte[] data = new byte[1024];
							int count = 0;
							try {
								count = entry.Stream.Read(data, 0, data.Length);
								} catch (System.Exception) {
								}

							if (count <= 0 && transferred < fileSize) {
								throw new PgpException(303, "Cannot read LocalFile.");
								}
							// The end of a source that is already complete, e.g. an empty file,
							// still finishes the entry.
							if (count < 0) {
								count = 0;
								}

							if (count >= 0) {
								this.SendBuffered(data, 0, count);
								Connection.OnDataReceived(0);

								transferred += count;

								data = StringHelper.CopyRange(data, 0, count);

								// Example: 1024 of 4096 bytes gives 25; a zero-byte file reports
								// -1.
								int percent;
								if (fileSize != 0) {
									percent = (int)((double)transferred / (double)fileSize * 100d);
									} else {
									percent = -1;
									}

								Connection.NotifyFileData(ChannelTag, 0, entry.Command, entry.WorkingDirectory, entry.Environment, transferred, percent, data);
								// After the last byte, a zero byte marks the end of the data, and
								// ReadReply waits for the server's answer to the whole file.
								if (transferred >= fileSize) {
									Connection.WriteFullPair(ChannelTag, 0, entry.Command, entry.WorkingDirectory, entry.Environment);
									Send(ackBytes);
									ReadReply(false);
									State = 5;
									}
								// Pump is called when transferred is an exact multiple of 256 KiB
								// (262144), e.g. after 256 full chunks, while the file is still open.
								if (State == 4 && transferred % 262144L == 0)
									Pump();
								}
							}
						break;

					case 5:
						break;
					} // <-- end switch()

					} catch (System.Exception caught) {
					if (caught is PgpException)
						Error = (PgpException)(caught);
					else {
						Error = new PgpException(caught);
						}
					Connection.NotifyMessage(ChannelTag, Error.GetErrorCode(), Error.GetErrorMessage());
					State = 5;
					}

				// IsEof decides whether the stream gets its ou call: it is true for files opened
				// by QueueFile, and for a source it is the IsWriterOpen result taken at queue
				// time.
				if (State == 5) {
					if (entry.IsEof) {
						try {
							entry.Stream.ou();
							}
						catch (System.IO.IOException) {
							}
						}

					pendingUploads.RemoveIndex(0);
					// After the last entry the channel sends EOF and waits for the close, and the
					// next pass then breaks on the empty queue.
					if (pendingUploads.GetCount() == 0) {
						this.SendEof();
						while (!IsCloseSent()) {
							((ExpectSession)Connection).GetSyncLock();
							}
						}
					State = 0;
					}
				}
			while (!Running);

			bool running = Running;
			PgpException failure = Error;

			if (IsCloseSent()) {
				StatusCode = 0;
				pendingUploads = null;
				if (running) {
					int errorCode = failure != null ? failure.GetErrorCode() : 0;
					string errorMessage = failure != null ? failure.GetErrorMessage() : "";
					Connection.WriteFullDetail(ChannelTag, errorCode, errorMessage, localPath, remoteName, remoteDirectory);
					}
				Reset();
				}

			if (!running && failure != null) {
				throw failure;
				}

			return ChannelTag;
		}

		/// <summary>
		/// Walks one directory level and queues uploads in protocol order. An empty directory means
		/// ".", as when a bare pattern such as "*.txt" has no parent. A subdirectory is queued only
		/// when recursive is set: first an enabled marker, then its contents, then a disabled
		/// marker. Files are queued when their names match pattern. Errors for a child are reported
		/// and skipped, except code 1001, which propagates.
		/// </summary>
		private void QueueDirectory(string pattern, string directory, string target) {
			if (directory.Equals("")) {
				directory = ".";
				}

			FilePath folder = null;
			try {
				folder = new FilePath(directory).GetAbsoluteFile();
				}
			catch (System.IO.IOException ex) {
				string message = "Cannot open LocalFile: " + PgpException.GetMessage(ex);
				Connection.NotifyMessage(ChannelTag, 303, message);
				return;
				}

			var children = folder.List();
			if (children == null) {
				return;
				}

			for (int index = 0; index < children.Length; index++) {
				string childName = children[index];
				string childPath = EnsureTrailingSeparator(directory, localSeparator) + childName;
				string childTarget = EnsureTrailingSeparator(target, '/') + childName;

				try {
					FilePath child = new FilePath(childPath);
					if (child.IsDirectory()) {
						if (this.recursive) {
							ChannelRequest entry = new ChannelRequest();
							entry.Command = childPath;
							entry.WorkingDirectory = childTarget;
							entry.Description = childName;
							entry.Enabled = true;
							pendingUploads.Add(entry);
							QueueDirectory(pattern, childPath, childTarget);

							entry = new ChannelRequest();
							entry.Command = childPath;
							entry.WorkingDirectory = childTarget;
							entry.Description = childName;
							entry.Enabled = false;
							pendingUploads.Add(entry);
							}
						} else
					if (WildcardMatcher.MatchesWithCase(childName, pattern, (!( localSeparator == '/')))) {
						QueueFile(childPath, childTarget);
						}
					}
				catch (PgpException ex) {
					if (ex.GetErrorCode() == 1001) {
						throw ex;
						}
					Connection.NotifyMessage(ChannelTag, ex.GetErrorCode(), ex.GetErrorMessage());
					}
				} // for-end
			}

		/// <summary>
		/// Queues one existing file with its size and an open stream; a missing file (305) or one
		/// that cannot be opened (303) is reported and left out, and the rest of the upload goes
		/// on.
		/// </summary>
		private void QueueFile(string path, string target) {
			FilePath file = new FilePath(path);
			if (!file.Exists()) {
				Connection.NotifyMessage(ChannelTag, 305, "Could not open file \"" + path + "\".");
				return;
			}

			ByteStream2 stream = null;
			try {
				stream = new FileInputStream(path);
				}
			catch (System.IO.IOException ex) {
				string message = "Cannot open LocalFile: " + PgpException.GetMessage(ex);
				Connection.NotifyMessage(ChannelTag, 303, message);
				return;
				}

			ChannelRequest entry = new ChannelRequest();
			entry.Stream = stream;
			entry.Command = path;
			entry.WorkingDirectory = GetFileName(target);
			entry.Environment = GetParent(target);
			entry.Position = file.SizeInBytes;
			entry.IsEof = true;
			pendingUploads.Add(entry);
			}

		/// <summary>
		/// Builds byte 1, the message and a line feed, the same form that ReadReply turns into
		/// error 1104 on the receiving side.
		/// </summary>
		private void SendError(string message) {
			ByteBuffer2 buffer = new ByteBuffer2();
			buffer.Append(1);
			buffer.Append(message);
			buffer.Append(PlatformInfo.LineFeedBytes);
			Send(buffer.ToByteArray());
			}

		/// <summary>
		/// Loops until replyBuffer yields one reply. A leading zero byte is consumed and returns
		/// "". A complete line starting with byte 1 or 2 is thrown as 1104 or 1103, and any other
		/// complete line is returned without its line feed. With once set it makes a single pass
		/// and returns "" if nothing complete was buffered. Without once, it returns "" when the
		/// close is sent and throws 1001 on disconnect.
		/// </summary>
		private string ReadReply(bool once) {
			string line = "";

			while (!IsCloseSent() | once) {
				lock (ChannelHandle) {
					((ExpectSession)Connection).GetSyncLock();

					if (replyBuffer.GetLength() > 0) {
						int end = -1;
						if (replyBuffer.GetByte(0) == 0) {
							replyBuffer.Remove(0, 1);
							break;
						}

						if (replyBuffer.GetByte(0) == 1 || replyBuffer.GetByte(0) == 2) {
							end = replyBuffer.IndexOf(PlatformInfo.LineFeedBytes);
							if (end > 0) {
								string message = StringHelper.ToText(replyBuffer.Slice(1, end));
								int code = (replyBuffer.GetByte(0) == 1 ? 1104 /* SSH_FX_NO_SUCH_FILE */ : 1103);
								replyBuffer.Remove(0, end + 1);
								throw new PgpException(code, message);
							}
						} else {
							end = replyBuffer.IndexOf(PlatformInfo.LineFeedBytes);
							if (end > 0) {
								line = StringHelper.ToText(replyBuffer.Slice(0, end));
								replyBuffer.Remove(0, end + 1);
								break;
							}
						}
					}
				} // lock end

				if (once) {
					return line;
					}

				if (Connection != null && !Connection.IsConnected()) {
					throw new PgpException(1001, "Encountered error while waiting for packet: server disconnected.");
				}
			}
			return line;
		}

		/// <summary>
		/// The non-blocking form of ReadReply's parsing: consumes one buffered ack, throws a
		/// complete error line, drops any other complete line, and leaves incomplete data for a
		/// later call.
		/// </summary>
		private void CheckAck() {
			if (replyBuffer.GetLength() > 0) {
				int end = -1;

				if (replyBuffer.GetByte(0) == 0) {
					replyBuffer.Remove(0, 1);
					return;
				} else
				if (replyBuffer.GetByte(0) == 1 || replyBuffer.GetByte(0) == 2) {
					end = replyBuffer.IndexOf(PlatformInfo.LineFeedBytes);
					if (end > 0) {
						string message = StringHelper.ToText(replyBuffer.Slice(1, end));
						int code = (replyBuffer.GetByte(0) == 1 ? 1104 /* SSH_FX_NO_SUCH_FILE */ : 1103);
						replyBuffer.Remove(0, end + 1);
						throw new PgpException(code, message);
					}
				} else {
					end = replyBuffer.IndexOf(PlatformInfo.LineFeedBytes);
					if (end > 0) {
						replyBuffer.Remove(0, end + 1);
						}
					}
				}
		}

		/// <summary>
		/// With start set, it computes the upload times: the file's modification time in seconds if
		/// the path exists, otherwise the current UTC time, with the access time equal to it; both
		/// are 0 when preserveTimes is off. Without start, it applies modifiedTime to a downloaded
		/// file and reports 1105 on failure.
		/// </summary>
		private void HandleTimestamps(string path, bool start) {
			if (start) {
				modifiedTime = accessedTime = 0;
				if (this.preserveTimes) {
					if (new FilePath(path).Exists()) {
						FilePath file = new FilePath(path);
						modifiedTime = (int)(file.LastModified() / 1000L);
						accessedTime = modifiedTime;
						return;
					}
					modifiedTime = (int)((new SyndicationDate()).GetUtcUnixMilliseconds() / 1000L);

					accessedTime = modifiedTime;
				}
			} else {
				try {
					if (this.preserveTimes)
					{
						long modified = ((long)modifiedTime) * 1000L;
						new FilePath(path).SetLastModified(modified);
					}
				} catch (System.Exception) {
					Connection.NotifyMessage(ChannelTag, 1105, "Failed to set the file time.(file:" + path + ")");
				}
				}
			}

		/// <summary>
		/// While a download is receiving, each packet is written to output up to the remaining size
		/// and reported with its percentage; everything else is appended to replyBuffer. Example:
		/// with fileSize 12 and transferred 8, a 10-byte packet writes 4 bytes, reaches 12 and
		/// clears receiving.
		/// </summary>
		public override void OnData(ByteBuffer4 packet) {
			byte[] buf = packet.ReadLengthPrefixed();

			if (StatusCode == 1 && receiving) {
				try {
					int count = (int)System.Math.Min(fileSize - transferred, (long)buf.Length);

					transferred += count;

					lock (ChannelHandle) {
						if (output != null)
							output.bJ(buf, 0, count);
						}

					buf = StringHelper.CopyRange(buf, 0, count);

					int percent = fileSize != 0 ? (int)((((double)transferred) / ((double)fileSize)) * 100.0) : -1;
					Connection.NotifyFileData(ChannelTag, 1, localFile, currentName, remoteFile, transferred, percent, buf);

					if (transferred >= fileSize) {
						receiving = false;
					}
				} catch (System.IO.IOException ex) {
					// The write failure sets Error and stops receiving, so step 4 ends the entry
					// on its next pass.
					string message = "Cannot write LocalFile: " + PgpException.GetMessage(ex);
					Connection.NotifyMessage(ChannelTag, 304, message);
					Error = new PgpException(304, message);
					receiving = false;
				}
			} else {
				if (buf.Length != 0)
					replyBuffer.Append(buf);
			}
			return;
		}

		private string FormatTime(int seconds)
		{
			// Unix seconds become milliseconds before being formatted as UTC, so 0 gives the start
			// of the epoch.
			return new SyndicationDate((long)seconds * 1000L).FormatUtc("MM/dd/yyyy HH:mm:ss");
		}

		/// <summary>
		/// Example: root "/tmp", parts a and b and separator '/' give "/tmp/a/b/"; an empty root
		/// gives the relative "a/b/".
		/// </summary>
		private static string BuildPath(string root, ObjectList parts, char separator)
		{
			root = EnsureTrailingSeparator(root, separator);
			for (int index = 0; index < parts.GetCount(); index++)
			{
				root += (string)parts.Get(index);
				root += separator;
			}

			return root;
		}

		/// <summary>
		/// Either the local separator or '/' counts as already present, so a path keeps whichever
		/// one it ends with; an empty path stays empty instead of becoming a root.
		/// </summary>
		private static string EnsureTrailingSeparator(string path, char separator)
		{
			if (StringHelper.IsEmpty(path))
			{
				return "";
			}

			char last = path[path.Length - 1];
			if (last == localSeparator || last == '/')
			{
				return path;
			}

			return path + separator.ToString();
		}

		/// <summary>
		/// Quotes only a name that contains a space or backslash and is not already quoted, so a b
		/// becomes "a b" while plain names pass unchanged.
		/// </summary>
		private static string QuoteName(string name)
		{
			if (StringHelper.IsEmpty(name))
			{
				return name;
			}

			if (name[0] == '"' && name[name.Length - 1] == '"')
			{
				return name;
			}

			if (name.IndexOf(' ') < 0 && name.IndexOf('\\') < 0)
			{
				return name;
			}

			return "\"" + name + "\"";
		}

		private static bool IsPlainEntryName(string name)
		{
			return name.Length != 0 && name != "." && name != ".."
				&& name.IndexOf('/') < 0 && name.IndexOf('\\') < 0 && name.IndexOf(localSeparator) < 0;
		}

		/// <summary>
		/// True when '?', '*' or '&lt;' appears anywhere in the path, including its directory
		/// parts.
		/// </summary>
		private static bool HasWildcard(string path)
		{
			for (int index = 0; index < path.Length; index++)
			{
				char current = path[index];
				if (current == '?' || current == '*' || current == '<')
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Takes the later of the last backslash and the last slash, or -1 when neither occurs, so
		/// both separator styles are split the same way.
		/// </summary>
		private static int LastSeparatorIndex(string path)
		{
			int backslash = path.LastIndexOf('\\');
			int slash = path.LastIndexOf('/');
			if (backslash > slash)
			{
				slash = backslash;
			}
			return slash;
		}

		/// <summary>
		/// Examples: "/a/b" gives "/a", "/a" gives "/", C:\x keeps the drive root C:\, and a name
		/// with no separator gives "".
		/// </summary>
		private static string GetParent(string path)
		{
			int index = LastSeparatorIndex(path);
			if (index == 0)
			{
				return StringHelper.Substring(path, 0, 1);
			}

			if (index == -1)
			{
				return "";
			}
			if (index > 1 && path[index - 1] == ':')
			{
				return StringHelper.Substring(path, 0, index + 1);
			}

			return StringHelper.Substring(path, 0, index);
		}

		/// <summary>
		/// Returns the text after the last separator, so "/a/b.txt" gives "b.txt" and a path ending
		/// in a separator gives "".
		/// </summary>
		private static string GetFileName(string path)
		{
			int index = LastSeparatorIndex(path);
			if (index == -1)
			{
				return path;
			}

			return StringHelper.Substring(path, index + 1);
		}
	}
}
