/*
 * Hosts four SSH session channels (shell, exec, SCP and SFTP), all created by the constructor, and
 * routes each request to the one named by channelType. Public methods first call
 * AssertChannelType, then check their inputs, then pass an operation code to RunOperation. Under
 * SyncLock, RunOperation connects if needed, opens the SFTP channel for SFTP codes, and dispatches
 * on the code. It records every non-empty id returned for an owning channel in the operations
 * table. The callback methods at the end forward events to the owner when the owner is an
 * IRecordWriter, and most of them remove the finished id from operations. DisposeManaged waits on
 * that table before disposing the base.
 */
using System;
using System.Collections;
using System.IO;

namespace Ixvazo {
	/// <summary>
	/// The IFullWriter members further down are callback methods. Channel code reports progress,
	/// listing entries, output and completion through them, and they forward each event to
	/// recordWriter.
	/// </summary>
	internal sealed class ScpSftpSession : SshClient2, IFullWriter {
		/// <summary>
		/// Values 0 to 3 are compared against channelType, passed to CreateChannel to choose the
		/// channel class, and turned into readable names by GetChannelTypeName for the mismatch
		/// message.
		/// </summary>
		private const int ChannelShell = 0;
		private const int ChannelExec = 1;
		private const int ChannelScp = 2;
		private const int ChannelSftp = 3;

		/// <summary>
		/// Operation codes consumed only by RunOperation's switch. Most come in pairs: the plain
		/// code runs on a template channel or passes false to the SFTP call, and the "Result" code
		/// returns an id for the caller.
		/// </summary>
		private const int OpShell = 1;
		private const int OpShellResult = 2;
		private const int OpExec = 3;
		private const int OpExecResult = 4;
		private const int OpScpDownload = 5;
		private const int OpScpDownloadResult = 6;
		private const int OpScpUpload = 7;
		private const int OpScpUploadResult = 8;
		/// <summary>
		/// Every code from OpSftpChangeDirectory through OpSftpAppendResult counts as SFTP in
		/// RunOperation's range test, which decides whether the SFTP channel is opened first. A new
		/// SFTP code must stay inside that contiguous range. OpSftpExists and OpSftpGetAttributes
		/// have no Result partner.
		/// </summary>
		private const int OpSftpChangeDirectory = 9;
		private const int OpSftpCreateFile = 10;
		private const int OpSftpCreateFileResult = 11;
		private const int OpSftpDeleteFile = 12;
		private const int OpSftpDeleteFileResult = 13;
		private const int OpSftpRename = 14;
		private const int OpSftpRenameResult = 15;
		private const int OpSftpExists = 16;
		private const int OpSftpGetAttributes = 17;
		private const int OpSftpSetAttributes = 18;
		private const int OpSftpSetAttributesResult = 19;
		private const int OpSftpMakeDirectory = 20;
		private const int OpSftpMakeDirectoryResult = 21;
		private const int OpSftpRemoveDirectory = 22;
		private const int OpSftpRemoveDirectoryResult = 23;
		private const int OpSftpList = 24;
		private const int OpSftpListResult = 25;
		private const int OpSftpDownload = 26;
		private const int OpSftpDownloadResult = 27;
		private const int OpSftpUpload = 28;
		private const int OpSftpUploadResult = 29;
		private const int OpSftpAppend = 30;
		private const int OpSftpAppendResult = 31;

		/// <summary>
		/// ChannelMismatchCode is the error code AssertChannelType throws with. CanceledCode is set
		/// on non-SFTP owners by CancelOperation.
		/// </summary>
		public const int ChannelMismatchCode = 1039;
		public const int CanceledCode = 1040;

		// CLIENT side configuration.
		private bool scpInterrupted = false;
		/// <summary>
		/// RunOperation clears both flags at the start of every operation. Interrupt sets the flag
		/// for the current type, so only the first interrupt per operation goes on.
		/// IsPlatformSecurityEnabled also reports scpInterrupted.
		/// </summary>
		private bool sftpInterrupted = false;
		/// <summary>
		/// SetCommandText stores this value and IsReady returns it. Nothing else in this class
		/// reads it.
		/// </summary>
		private string commandText = "";
		/// <summary>
		/// GetLastError exposes primaryBuffer and GetCharsetModeValue exposes secondaryBuffer, each
		/// as a byte array.
		/// </summary>
		private ByteBuffer2 primaryBuffer = new ByteBuffer2();
		private ByteBuffer2 secondaryBuffer = new ByteBuffer2();
		/// <summary>
		/// Selects the channel that every dispatching method uses. It is written by
		/// SetGssapiMechanisms and read by IsLegacyPlatformSecurity. The default 0 is ChannelShell.
		/// A value outside 0 to 3 makes the dispatchers do nothing and makes AssertChannelType
		/// throw.
		/// </summary>
		private int channelType = 0;
		/// <summary>
		/// Goes up once on each GetWriterName call, so names from one instance do not repeat.
		/// </summary>
		private int writerCounter = 0;
		/// <summary>
		/// These four channels are the templates. Plain operations run on them directly, Result
		/// operations copy their settings into fresh channels, and ResetForRekey registers them
		/// again under their names.
		/// </summary>
		private ShellChannel shellChannel = null;
		private ExecChannel execChannel = null;
		private ScpCommand scpCommand = null;
		private SftpChannel sftpChannel = null;
		/// <summary>
		/// Maps each id returned by a channel operation to an ScpTransferEntry that holds the
		/// owning channel. RunOperation adds entries, the completion callbacks remove them,
		/// CancelOperation looks ids up here, and DisposeManaged waits until the table is empty.
		/// </summary>
		private Hashtable operations = new Hashtable(); // Holds ScpTransferEntry objects
		/// <summary>
		/// WriteFullXml fills this list as listing results arrive. OpSftpList, OpSftpListResult and
		/// OpSftpChangeDirectory clear it, so it holds only the latest listing.
		/// </summary>
		private ObjectList entries = new ObjectList(); // Contains DavFileInfo objects
		/// <summary>
		/// OpSftpExists writes this field and CheckFileExists reads it just after the call, both on
		/// the same thread.
		/// </summary>
		private bool fileExists = false;
		/// <summary>
		/// Filled from the IgnoreEntries property as comma-separated values. WriteFullXml checks
		/// every incoming entry against it.
		/// </summary>
		private string[] ignoredEntries = new string[0];
		/// <summary>
		/// This field is shared by both directions. SetRemoteAttributes stores the input for
		/// OpSftpSetAttributes, and OpSftpGetAttributes overwrites it with fetched values. After a
		/// get, UpdateFileAttributes therefore sends the fetched attributes unless new ones are
		/// stored first.
		/// </summary>
		private SftpFileAttributes fileAttributes = null;

		/// <summary>
		/// This stays null when the owner does not implement IRecordWriter. Every forwarding
		/// callback then does nothing, although the completion callbacks still remove ids.
		/// </summary>
		private IRecordWriter recordWriter = null;

		public ScpSftpSession(object owner, object context) : base(owner, context) {
			// Each CreateChannel call takes the next free numeric id and registers the channel in
			// base.channels. The four templates therefore get distinct ids in the order shell,
			// exec, SCP, SFTP.
			if (owner is IRecordWriter) { recordWriter = (IRecordWriter)owner; }
			shellChannel = (ShellChannel)CreateChannel(ChannelShell);
			execChannel = (ExecChannel)CreateChannel(ChannelExec);
			scpCommand = (ScpCommand)CreateChannel(ChannelScp);
			sftpChannel = (SftpChannel)CreateChannel(ChannelSftp);
		}

		public void SetGssapiMechanisms(int value) {
			// Set this before calling the transfer or command methods, because each of them checks
			// channelType when it runs.
			channelType = value;
		}

		public void SetCommandText(string value) {
			commandText = value;
		}

		public void SetScpArgument(string value) {
			// Forwards to the SCP template whatever the current channelType is.
			scpCommand.SetFilePermissions(value);
		}

		public void SetSftpOffset(long value) {
			// Forwards to the SFTP template whatever the channel type is. IsWindowsPlatform reads
			// the value back.
			sftpChannel.SetResumeOffset(value);
		}

		public bool IsPlatformSecurityEnabled() {
			return scpInterrupted;
		}

		public int IsLegacyPlatformSecurity() {
			return channelType;
		}

		public string GetWriterName() {
			// The name is built from the instance hash code and the counter: with a hash code of
			// 1234, the calls give "1234.1", then "1234.2".
			writerCounter++;
			return GetHashCode().ToString() + "." + writerCounter.ToString();
		}

		public long IsWindowsPlatform() {
			return sftpChannel.GetResumeOffset();
		}

		public string IsReady() {
			return commandText;
		}

		public string GetConfiguration() {
			return scpCommand.GetInitialWindow();
		}

		public string GetSyncLock() {
			// Reads the state of the shell template through its CommandChannel base, whatever the
			// channel type is.
			return ((CommandChannel)shellChannel).GetState();
		}

		public byte[] GetCharsetModeValue() {
			return secondaryBuffer.ToByteArray();
		}

		public byte[] GetLastError() {
			return primaryBuffer.ToByteArray();
		}

		public void RunCommand(string command) {
			// Same as ExecuteScript, so the channel type must be shell or exec.
			ExecuteScript(command);
		}

		public void CloseListener(bool value) {
			// This and the setters below go to the SCP or SFTP template according to channelType.
			// Shell and exec types silently ignore them.
			if (channelType == ChannelScp) {
				scpCommand.SetOverwrite(value);
			}
			if (channelType == ChannelSftp) {
				sftpChannel.SetOverwriteEnabled(value);
			}
		}

		public void GetLength(string value) {
			if (channelType == ChannelScp) {
				scpCommand.SetLocalPath(value);
			}
			if (channelType == ChannelSftp) {
				sftpChannel.SetLocalPath(value);
			}
		}

		public void ParseIntLenient(string value) {
			// For SCP the directory is only stored. For SFTP it goes through RunOperation, which
			// skips the auto-connect for this code but opens the SFTP channel if the session is
			// already connected, and clears entries.
			if (channelType == ChannelScp) {
				scpCommand.SetRemoteDirectory(value);
			}
			if (channelType == ChannelSftp) {
				RunOperation(OpSftpChangeDirectory, value);
			}
		}

		public void ParseInt(string value) {
			if (channelType == ChannelScp) {
				scpCommand.SetRemoteName(value);
			}
			if (channelType == ChannelSftp) {
				sftpChannel.SetCurrentFileName(value);
			}
		}

		public bool ThrowPendingErrors() {
			// Reads a flag from the SCP or SFTP template. Any other channel type gives false.
			if (channelType == ChannelScp) {
				return scpCommand.GetChannelType();
			}
			if (channelType == ChannelSftp) {
				return sftpChannel.GetBufferLimit();
			}
			return false;
		}

		public string GetGssapiMechanisms() {
			if (channelType == ChannelScp) {
				return scpCommand.GetLocalPath();
			}
			if (channelType == ChannelSftp) {
				return sftpChannel.GetLocalPath();
			}
			return "";
		}

		public string GetSynchronizeEvents() {
			if (channelType == ChannelScp) {
				return scpCommand.HasData();
			}
			if (channelType == ChannelSftp) {
				// The SFTP channel is opened first when connected but not yet open, so the
				// directory is read from an opened channel. When disconnected, the stored value is
				// returned unchanged.
				if (IsConnected() && !sftpChannel.GetWindowAvailable()) {
					sftpChannel.Open(this);
				}
				return sftpChannel.GetRemoteDirectory();
			}
			return "";
		}

		public string GetRemoteFileName() {
			if (channelType == ChannelScp) {
				return scpCommand.TakeData();
			}
			if (channelType == ChannelSftp) {
				return sftpChannel.GetLocalWindow();
			}
			return "";
		}

		// Shell/Exec Methods

		public int OpenRecordFile() {
			// Only shell and exec report a value here. Every other type gives 0.
			if (channelType == ChannelShell) {
				return shellChannel.GetWindowAvailable();
			}
			if (channelType == ChannelExec) {
				return ((CommandChannel)execChannel).GetWindowAvailable();
			}
			return 0;
		}

		public void WriteData(byte[] data) {
			// When the type is shell, the shell channel is opened first if needed, so the data
			// below can be sent at once.
			if (channelType == ChannelShell) {
				if (!((SessionChannel)shellChannel).GetWindowAvailable()) {
					shellChannel.Open(this);
				}
			}
			// Any type other than shell, including SCP and SFTP, selects the exec template here.
			CommandChannel channel = (channelType == ChannelShell) ? (CommandChannel)shellChannel : (CommandChannel)execChannel;
			// Data goes straight out on an open channel. On a channel that is not open it is
			// stored through SetStdin instead.
			if (((SessionChannel)channel).GetWindowAvailable()) {
				channel.SendBuffered(data, 0, data.Length);
			} else {
				channel.SetStdin(data);
			}
		}

		public Hashtable GetFingerprintHashAlgorithm() {
			// Returns the live operations table, not a copy, so callers see entries added and
			// removed.
			return operations;
		}

		// SCP Methods

		/** 
		 * Sets the attributes used when updating the remote file properties.
		*/
		public void SetRemoteAttributes(SftpFileAttributes attributes) {
			// RunOperation's OpSftpSetAttributes case reads this field, and OpSftpGetAttributes
			// replaces it.
			fileAttributes = attributes;
		}

		public SftpFileAttributes ScheduleRtorlelix() {
			// Fetches attributes into fileAttributes and returns them. The owner stays null, so no
			// id is recorded.
			AssertChannelType(ChannelSftp);
			RunOperation(OpSftpGetAttributes, (object)null);
			return fileAttributes;
		}

		public bool CheckFileExists() {
			AssertChannelType(ChannelSftp);
			// Unlike the other SFTP operations, this returns false while disconnected instead of
			// letting RunOperation connect.
			if (!IsConnected()) {
				return false;
			}
			RunOperation(OpSftpExists, (object)null);
			return fileExists;
		}

		public ObjectList GetEntries() {
			// Returns the live list that WriteFullXml appends to and list operations clear.
			return entries;
		}

		public override void Reset() {
			// The base state is reset first, then each template channel. Copies made for Result
			// operations are not touched here.
			base.Reset();
			shellChannel.ResetState();
			execChannel.ResetState();
			scpCommand.ResetState();
			sftpChannel.ResetState();
		}

		/// <summary>
		/// Handles the set and get of named configuration properties.
		/// </summary>
		/// <param name="property">ConfigProperty containing details about the property being asked</param>
		/// <returns>String containing the requested property value or empty string</returns>
		protected internal override string ApplyConfigProperty(ConfigProperty property) {
			// In each branch, a valueless property is a read that returns at once, and a valued
			// one is a write that falls through to return "". A branch guarded by IsValueless or
			// !IsValueless handles only that form. The other form of that name matches no later
			// branch, so it reaches base.ApplyConfigProperty: "Append" with a value is passed to
			// the base.
			if (property.IsNamed("ShellPrompt")) {
				if (property.IsValueless()) {
					return StringHelper.GetString(shellChannel.GetRemoteChannelId());
				}
				shellChannel.Send(StringHelper.GetBytes(property.GetRawValue()));
			} else if (property.IsNamed("ShellPromptExpression")) {
				if (property.IsValueless()) {
					return shellChannel.GetRemoteWindow();
				}
				shellChannel.SetTriggerText(property.GetRawValue());
			} else if (property.IsNamed("UseTerminal")) {
				if (property.IsValueless()) {
					return shellChannel.GetBufferLimit().ToString() ?? "";
				}
				shellChannel.SetRunning(property.GetBooleanValue());
			} else if (property.IsNamed("TerminalType")) {
				if (property.IsValueless()) {
					return shellChannel.HasData();
				}
				shellChannel.SetTermType(property.GetRawValue());
			} else if (property.IsNamed("ExtraUserPrompt")) {
				if (property.IsValueless()) {
					return StringHelper.GetString(shellChannel.GetPromptPattern());
				}
				shellChannel.SetStdin(StringHelper.GetBytes(property.GetRawValue()));
			} else if (property.IsNamed("ExtraUser")) {
				if (property.IsValueless()) {
					return StringHelper.GetString(shellChannel.GetFrameSize());
				}
				shellChannel.SetPromptReply(StringHelper.GetBytes(property.GetRawValue()));
			} else if (property.IsNamed("ExtraPasswordPrompt")) {
				if (property.IsValueless()) {
					return StringHelper.GetString(shellChannel.GetInitialWindow());
				}
				shellChannel.SetPasswordPattern(StringHelper.GetBytes(property.GetRawValue()));
			} else if (property.IsNamed("ExtraPassword")) {
				if (property.IsValueless()) {
					return StringHelper.GetString(shellChannel.GetPasswordReply());
				}
				shellChannel.SetPasswordReply(StringHelper.GetBytes(property.GetRawValue()));
			} else if (property.IsNamed("UpdateTerminalSize") && property.IsValueless()) {
				// Acts only when the shell's GetBufferLimit flag is true, the same flag the
				// UseTerminal getter reports. It opens the shell channel if needed, so the window
				// change goes out on an open channel.
				if (shellChannel.GetBufferLimit()) {
					if (!((SessionChannel)shellChannel).GetWindowAvailable()) {
						shellChannel.Open(this);
					}
					SendWindowChange(shellChannel, shellChannel.GetColumns(), shellChannel.GetStdinPath(), shellChannel.GetMaxPacketSize());
				}
			} else if (property.IsNamed("StripANSI")) {
				if (property.IsValueless()) {
					// Reports "True" exactly when a data transformer is installed. Setting true
					// installs a new EscapeSequenceFilter each time, and setting false removes it.
					if (shellChannel.GetDataTransformer() == null) {
						return "False";
					}
					return "True";
				}
				if (property.GetBooleanValue()) {
					shellChannel.SetDataTransformer(new EscapeSequenceFilter());
				} else {
					shellChannel.SetDataTransformer(null);
				}
			} else if (property.IsNamed("CommandEOL")) {
				// Applies to the shell template when the type is shell, and to the exec template
				// for every other type.
				CommandChannel channel = (channelType == ChannelShell) ? (CommandChannel)shellChannel : (CommandChannel)execChannel;
				if (property.IsValueless()) {
					return channel.Reset();
				}
				channel.SetLineEnding(property.GetRawValue());
			} else if (property.IsNamed("TerminalModes")) {
				// The mode buffer is a run of pairs, each a single opcode byte followed by a
				// 32-bit integer, ended by a zero byte. The reader stops at the first zero opcode.
				if (property.IsValueless()) {
					ByteBuffer4 modes = new ByteBuffer4(shellChannel.GetLocalWindow());
					byte mode = 0;
					TextBuffer2 text = new TextBuffer2();
					while((mode = modes.ReadByte()) != 0) {
						if (text.Length > 0) {
							text.AppendText(",");
						}
						text.AppendText(mode.ToString() + "=" + modes.ReadInt32().ToString());
					}
					return text.ToText();
				}
				// For example "5=10,7=0" encodes byte 5, integer 10, byte 7, integer 0, then the
				// terminator, and reads back as "5=10,7=0". An opcode of 0 in the input ends
				// encoding early and drops the remaining pairs. byte.Parse throws for opcodes
				// above 255 or for non-numeric text.
				string[] pairs = StringHelper.Tokenize(property.GetRawValue(), ",", true);
				ByteBuffer4 encoded = new ByteBuffer4();
				for (int index=0; index<pairs.Length; index++) {
					string[] parts = StringHelper.Tokenize(pairs[index], "=", true);
					byte opcode = byte.Parse(parts[0]);
					if (opcode == (byte)0) {
						break;
					}
					encoded.AppendByte(opcode);
					encoded.AppendInt32(int.Parse(parts[1]));
				}
				// This trailing zero is the terminator the reader loop above stops on.
				encoded.AppendByteInt(0);
				shellChannel.SetInitialText(encoded.ToArray());
			} else if (property.IsNamed("EncodedTerminalModes")) {
				// The same mode buffer as TerminalModes, carried in raw form through StringHelper
				// instead of as pairs.
				if (property.IsValueless()) {
					return StringHelper.GetString(shellChannel.GetLocalWindow());
				}
				shellChannel.SetInitialText(StringHelper.GetBytes(property.GetRawValue()));
			} else if (property.IsNamed("TerminalWidth")) {
				if (property.IsValueless()) {
					return shellChannel.GetColumns().ToString() ?? "";
				}
				shellChannel.SetColumns(property.GetIntValue());
			} else if (property.IsNamed("TerminalHeight")) {
				if (property.IsValueless()) {
					return shellChannel.GetStdinPath().ToString() ?? "";
				}
				shellChannel.SetFrameSize(property.GetIntValue());
			} else if (property.IsNamed("TerminalUsePixel")) {
				if (property.IsValueless()) {
					return shellChannel.GetMaxPacketSize().ToString() ?? "";
				}
				shellChannel.SetWantReply(property.GetBooleanValue());
			} else if (property.IsNamed("StdInFile") && !property.IsValueless()) {
				// Set-only, and it goes to the shell or exec template chosen the same way as
				// CommandEOL.
				CommandChannel channel = (channelType == ChannelShell) ? (CommandChannel)shellChannel : (CommandChannel)execChannel;
				channel.SetStdinPath(property.GetRawValue());
			} else if (property.IsNamed("CommandHasExited") && property.IsValueless()) {
				return ((CommandChannel)execChannel).IsRunning().ToString() ?? "";
			} else if (property.IsNamed("CloseStdIn")) {
				try {
					execChannel.GetWindowAvailable();
				} finally {
					this.RestorePreviousThread();
				}
			}
			// SCP, SFTP to SCP Commands
			else if (property.IsNamed("RecursiveMode")) {
				// The properties from here to PreserveFileTime set or read the SCP template alone,
				// whatever the channel type is.
				if (property.IsValueless()) {
					return scpCommand.GetRecursive().ToString() ?? "";
				}
				scpCommand.SetRecursive(property.GetBooleanValue());
			} else if (property.IsNamed("DirectoryPermissions")) {
				if (property.IsValueless()) {
					return scpCommand.IsRunning();
				}
				scpCommand.SetDirectoryPermissions(property.GetRawValue());
			} else if (property.IsNamed("IgnoreWarning")) {
				if (property.IsValueless()) {
					return scpCommand.GetContinueOnError().ToString() ?? "";
				}
				scpCommand.SetContinueOnError(property.GetBooleanValue());
			} else if (property.IsNamed("ServerResponseWindow")) {
				if (property.IsValueless()) {
					return scpCommand.GetPollInterval().ToString() ?? "";
				}
				scpCommand.SetPollInterval(property.GetIntValue());
			} else if (property.IsNamed("LastModifiedTime") && property.IsValueless()) {
				return scpCommand.GetAccessTimeText();
			} else if (property.IsNamed("LastAccessedTime") && property.IsValueless()) {
				return scpCommand.GetWindowAvailable();
			} else if (property.IsNamed("PreserveFileTime")) {
				if (property.IsValueless()) {
					// A valueless read returns only for SCP or SFTP. For other types it drops into
					// the setter checks, which also match nothing, and "" comes back.
					if (channelType == ChannelScp) {
						return scpCommand.GetExtendedDataMode().ToString() ?? "";
					}
					if (channelType == ChannelSftp) {
						return sftpChannel.IsPreserveTimestamps().ToString() ?? "";
					}
				}
				if (channelType == ChannelScp) {
					scpCommand.SetRunning(property.GetBooleanValue());
				}
				if (channelType == ChannelSftp) {
					sftpChannel.SetPreserveTimestamps(property.GetBooleanValue());
				}
			}
			//SFTP to SFTP Commands
			else if (property.IsNamed("FileTimeFormat")) {
				// The properties below act on the SFTP template whatever the channel type is, and
				// most of them do not open the channel.
				if (property.IsValueless()) {
					return sftpChannel.GetDateFormat();
				}
				sftpChannel.SetDateFormat(property.GetRawValue());
			} else if (property.IsNamed("TransferMode")) {
				if (property.IsValueless()) {
					return sftpChannel.GetTransferMode().ToString() ?? "";
				}
				sftpChannel.SetExtendedDataMode(property.GetIntValue());
			} else if (property.IsNamed("DisableRealPath")) {
				if (property.IsValueless()) {
					return (!sftpChannel.HasData()).ToString() ?? "";
				}
				// The stored flag is the negation of the value given: setting "True" calls
				// SetCanonicalizePaths(false). The getter also negates the channel flag it reads.
				sftpChannel.SetCanonicalizePaths(!property.GetBooleanValue());
			} else if (property.IsNamed("MaxFileData")) {
				if (property.IsValueless()) {
					return sftpChannel.GetReadChunkSize().ToString() ?? "";
				}
				sftpChannel.SetReadChunkSize(property.GetIntValue());
			} else if (property.IsNamed("ProtocolVersion")) {
				if (property.IsValueless()) {
					return sftpChannel.GetRequestedVersion().ToString() ?? "";
				}
				sftpChannel.RestoreWindow(property.GetIntValue());
			} else if (property.IsNamed("IgnoreFileMaskCasing")) {
				if (property.IsValueless()) {
					return sftpChannel.GetRemoteWindow().ToString() ?? "";
				}
				sftpChannel.SetIgnoreCase(property.GetBooleanValue());
			} else if (property.IsNamed("TransferredDataLimit")) {
				if (property.IsValueless()) {
					return sftpChannel.GetMaxTransferBytes().ToString() ?? "";
				}
				sftpChannel.SetMaxTransferBytes(property.GetLongValue());
			} else if (property.IsNamed("ResetRemotePath")) {
				if (property.IsValueless()) {
					return sftpChannel.GetRemoteDirectory();
				}
				sftpChannel.SetRemoteDirectory(property.GetRawValue());
			} else if (property.IsNamed("LocalEOL")) {
				if (property.IsValueless()) {
					return sftpChannel.GetState() ?? "";
				}
				sftpChannel.SetRemoteEncoding(property.GetRawValue());
			} else if (property.IsNamed("ServerEOL")) {
				if (property.IsValueless()) {
					return sftpChannel.GetNewlineSequence() ?? "";
				}
				sftpChannel.SetNewlineSequence(property.GetRawValue());
			} else if (property.IsNamed("RealTimeUpload")) {
				if (property.IsValueless()) {
					return sftpChannel.GetInitialWindow().ToString() ?? "";
				}
				sftpChannel.SetProgressTrackingEnabled(property.GetBooleanValue());
			} else if (property.IsNamed("RealTimeUploadAgeLimit")) {
				if (property.IsValueless()) {
					return sftpChannel.GetParallelism().ToString() ?? "";
				}
				sftpChannel.SetParallelism(property.GetIntValue());
			} else if (property.IsNamed("IgnoreEntries")) {
				if (property.IsValueless()) {
					return StringHelper.Join(ignoredEntries, ",");
				}
				// Split on commas. Reading joins with commas, so "a,b" reads back as "a,b".
				// WriteFullXml compares each item after lowercasing it.
				ignoredEntries = StringHelper.Split(property.GetRawValue(), ",", true, false);
			} else if (property.IsNamed("NegotiatedProtocolVersion") && property.IsValueless()) {
				return sftpChannel.GetNegotiatedVersion().ToString() ?? "";
			} else if (property.IsNamed("AllowBackslashInName")) {
				if (property.IsValueless()) {
					return sftpChannel.GetMaxPacketSize().ToString() ?? "";
				}
				sftpChannel.SetWindowsPaths(property.GetBooleanValue());
			} else if (property.IsNamed("ReadLink") && !property.IsValueless()) {
				// This branch returns the link result directly instead of falling through to "".
				return sftpChannel.ReadSymbolicLink(property.GetRawValue(),false);
			} else if (property.IsNamed("MaxOutstandingPackets")) {
				if (property.IsValueless()) {
					return sftpChannel.GetPipelineDepth().ToString() ?? "";
				}
				sftpChannel.SetPipelineDepth(property.GetIntValue());
			} else if (property.IsNamed("FileMaskDelimiter")) {
				if (property.IsValueless()) {
					return sftpChannel.GetIncludePattern();
				}
				sftpChannel.SetIncludePattern(property.GetRawValue());
			} else if (property.IsNamed("GetSymLinkAttrs")) {
				if (property.IsValueless()) {
					return sftpChannel.GetRemoteChannelId().ToString() ?? "";
				}
				// The cached file info is cleared only when the value changes. Setting the current
				// value again keeps the cache.
				if (sftpChannel.GetRemoteChannelId() != property.GetBooleanValue()) {
					sftpChannel.SetFollowSymbolicLinks(property.GetBooleanValue());
					sftpChannel.ClearCachedFileInfo();
				}
			} else if (property.IsNamed("AttrAccessTime") && property.IsValueless()) {
				// The Attr* reads come from the SFTP channel's current listing entry. With no
				// entry, string attributes give "" and numeric ones give "-1".
				if (sftpChannel.GetCurrentListingEntry() != null) {
					return SftpHelper.FormatTimestamp(sftpChannel.GetCurrentListingEntry().accessTime, sftpChannel.GetDateFormat(), "MM/dd/yyyy HH:mm:ss");
				}
				return "";
			} else if (property.IsNamed("AttrCreationTime") && property.IsValueless()) {
				if (sftpChannel.GetCurrentListingEntry() != null) {
					return SftpHelper.FormatTimestamp(sftpChannel.GetCurrentListingEntry().modifyTime, sftpChannel.GetDateFormat(), "MM/dd/yyyy HH:mm:ss");
				}
				return "";
			} else if (property.IsNamed("AttrFileType") && property.IsValueless()) {
				if (sftpChannel.GetCurrentListingEntry() != null) {
					return sftpChannel.GetCurrentListingEntry().version.ToString() ?? "";
				}
				return "-1";
			} else if (property.IsNamed("AttrGroupId") && property.IsValueless()) {
				if (sftpChannel.GetCurrentListingEntry() != null) {
					return sftpChannel.GetCurrentListingEntry().groupName;
				}
				return "";
			} else if (property.IsNamed("AttrLinkCount") && property.IsValueless()) {
				if (sftpChannel.GetCurrentListingEntry() != null) {
					return sftpChannel.GetCurrentListingEntry().extraNumber.ToString() ?? "";
				}
				return "-1";
			} else if (property.IsNamed("AttrOwnerId") && property.IsValueless()) {
				if (sftpChannel.GetCurrentListingEntry() != null) {
					return sftpChannel.GetCurrentListingEntry().ownerName;
				}
				return "";
			} else if (property.IsNamed("AttrPermission") && property.IsValueless()) {
				if (sftpChannel.GetCurrentListingEntry() != null) {
					return sftpChannel.GetCurrentListingEntry().permissionBits.ToString() ?? "";
				}
				return "-1";
			} else if (property.IsNamed("SftpServerExec")) {
				if (property.IsValueless()) {
					return sftpChannel.GetSubsystemCommand();
				}
				sftpChannel.SetSubsystemCommand(property.GetRawValue());
			} else if (property.IsNamed("Append") && property.IsValueless()) {
				// These action properties call the public methods below, so the same channel-type
				// and input checks apply.
				AppendFile();
			} else if (property.IsNamed("CreateFile") && !property.IsValueless()) {
				CreateFile(property.GetRawValue());
			} else if (property.IsNamed("DeleteFile") && !property.IsValueless()) {
				DeleteFile(property.GetRawValue());
			} else if (property.IsNamed("Download") && property.IsValueless()) {
				DownloadFile();
			} else if (property.IsNamed("Execute") && !property.IsValueless()) {
				ExecuteScript(property.GetRawValue());
			} else if (property.IsNamed("ListDirectory") && property.IsValueless()) {
				ListDirectory();
			} else if (property.IsNamed("MakeDirectory") && !property.IsValueless()) {
				MakeDirectory(property.GetRawValue());
			} else if (property.IsNamed("RemoveDirectory") && !property.IsValueless()) {
				RemoveDirectory(property.GetRawValue());
			} else if (property.IsNamed("RenameFile") && !property.IsValueless()) {
				RenameFile(property.GetRawValue());
			} else if (property.IsNamed("UpdateFileAttributes") && property.IsValueless()) {
				UpdateFileAttributes();
			} else if (property.IsNamed("Upload") && property.IsValueless()) {
				UploadFile();
			}
			// Nothing Handled so Call Base Method
			else {
				// Names not matched above, and matched names used in the wrong form, are handled
				// by the base session.
				return base.ApplyConfigProperty(property);
			}
			return "";
		}

		public string SendEcdhKexInit() {
			// Result form of AppendFile. The id returned by UploadFile(false, true) is also
			// recorded in operations.
			AssertChannelType(ChannelSftp);
			return RunOperation(OpSftpAppendResult, null);
		}

		public void AppendFile() {
			AssertChannelType(ChannelSftp);
			RunOperation(OpSftpAppend, null);
		}

		public void CreateFile(string remoteFile) {
			AssertChannelType(ChannelSftp);
			// An empty name throws before any connection is attempted. A null name fails on the
			// Length access.
			if (remoteFile.Length == 0) {
				String message = "You must set RemoteFile before attempting a download or upload.";
				throw new PgpException(1107, message);
			}
			RunOperation(OpSftpCreateFile, remoteFile);
		}

		public string PassThrough(string remoteFile) {
			AssertChannelType(ChannelSftp);
			if (remoteFile.Length == 0) {
				String message = "You must set RemoteFile before attempting a download or upload.";
				throw new PgpException(1107, message);
			}
			return RunOperation(OpSftpCreateFileResult, remoteFile);
		}

		public void DeleteFile(string remoteFile) {
			AssertChannelType(ChannelSftp);
			// Neither delete form checks the name. Validation, if any, is left to the SFTP
			// channel.
			RunOperation(OpSftpDeleteFile, remoteFile);
		}

		public string RemoveFileResult(string remoteFile) {
			AssertChannelType(ChannelSftp);
			return RunOperation(OpSftpDeleteFileResult, remoteFile);
		}

		public void DownloadFile() {
			// SCP validation failures are reported through WriteTokenCode and the method simply
			// returns. SFTP failures throw PgpException 1107. Download checks the local target
			// first, then the remote name.
			AssertChannelType(ChannelScp, ChannelSftp);
			if (channelType == ChannelScp) {
				if (scpCommand.GetSendableSize() == null && StringHelper.IsEmpty(scpCommand.GetLocalPath())) {
					WriteTokenCode(1101, "You must set LocalFile or DownloadStream before attempting to download.");
					return;
				}
				if (StringHelper.IsEmpty(scpCommand.TakeData()) && StringHelper.IsEmpty(scpCommand.HasData())) {
					WriteTokenCode(1101, "You must set RemoteFile or RemotePath before attempting a download or upload.");
					return;
				}
				RunOperation(OpScpDownload, null);
				return;
			}
			if (channelType == ChannelSftp) {
				// For SFTP only the remote file name is checked. The local side is not checked
				// here.
				if (StringHelper.IsEmpty(sftpChannel.GetLocalWindow())) {
					string message = "You must set RemoteFile before attempting a download or upload.";
					throw new PgpException(1107, message);
				}
				RunOperation(OpSftpDownload, null);
			}
		}

		public string DownloadFileText() {
			// Takes the same checks and order as DownloadFile, but the Result codes return the id
			// recorded in operations, and an early SCP failure returns "".
			AssertChannelType(ChannelScp, ChannelSftp);
			if (channelType == ChannelScp) {
				if (scpCommand.GetSendableSize() == null && StringHelper.IsEmpty(scpCommand.GetLocalPath())) {
					WriteTokenCode(1101, "You must set LocalFile or DownloadStream before attempting to download.");
					return "";
				}
				if (StringHelper.IsEmpty(scpCommand.TakeData()) && StringHelper.IsEmpty(scpCommand.HasData())) {
					WriteTokenCode(1101, "You must set RemoteFile or RemotePath before attempting a download or upload.");
					return "";
				}
				return RunOperation(OpScpDownloadResult, null);
			}
			if (channelType == ChannelSftp) {
				if (StringHelper.IsEmpty(sftpChannel.GetLocalWindow())) {
					String message = "You must set RemoteFile before attempting a download or upload.";
					throw new PgpException(1107, message);
				}
				return RunOperation(OpSftpDownloadResult, null);
			}
			return "";
		}

		public void ListDirectory() {
			AssertChannelType(ChannelSftp);
			// The empty-directory check applies only when the SFTP channel is already open.
			// Otherwise it is skipped and RunOperation opens the channel before listing.
			if (sftpChannel.GetWindowAvailable() && sftpChannel.GetRemoteDirectory().Length == 0) {
				throw new PgpException(1106, "You must set RemotePath before attempting to list the directory.");
			}
			RunOperation(OpSftpList, null);
		}

		public string ListDirectoryText() {
			AssertChannelType(ChannelSftp);
			// Same guard as ListDirectory, but the Result code is used, so the returned id is
			// recorded.
			if (sftpChannel.GetWindowAvailable() && sftpChannel.GetRemoteDirectory().Length == 0) {
				throw new PgpException(1106, "You must set RemotePath before attempting to list the directory.");
			}
			return RunOperation(OpSftpListResult, null);
		}

		public void MakeDirectory(string remoteDirectory) {
			AssertChannelType(ChannelSftp);
			// The argument goes straight to CreateRemoteDirectory. MakeDirectoryResult returns the
			// recorded id instead.
			RunOperation(OpSftpMakeDirectory, remoteDirectory);
		}

		public string MakeDirectoryResult(string remoteDirectory) {
			AssertChannelType(ChannelSftp);
			return RunOperation(OpSftpMakeDirectoryResult, remoteDirectory);
		}

		public void RemoveDirectory(string remoteDirectory) {
			AssertChannelType(ChannelSftp);
			// RemoveDirectory and ReadDirectoryEntry both run the remove-directory code, without
			// and with a returned id.
			RunOperation(OpSftpRemoveDirectory, remoteDirectory);
		}

		public string ReadDirectoryEntry(string remoteDirectory) {
			AssertChannelType(ChannelSftp);
			return RunOperation(OpSftpRemoveDirectoryResult, remoteDirectory);
		}

		public void RenameFile(string newName) {
			AssertChannelType(ChannelSftp);
			// The new name is passed directly. The current name is whatever the SFTP channel
			// already holds.
			RunOperation(OpSftpRename, newName);
		}

		public string RenameFileResult(string newName) {
			AssertChannelType(ChannelSftp);
			return RunOperation(OpSftpRenameResult, newName);
		}

		public void SetFileTimestamps(ByteStream2 stream) {
			// The stream becomes the SCP sink or the SFTP download stream. The SCP download checks
			// accept it in place of a local path.
			if (channelType == ChannelScp) {
				scpCommand.SetSink(stream);
				return;
			}
			if (channelType == ChannelSftp) {
				sftpChannel.SetDownloadStream(stream);
			}
		}

		public void UpdateFileAttributes() {
			AssertChannelType(ChannelSftp);
			// Both attribute-update forms need fileAttributes, set either by SetRemoteAttributes
			// or by a previous attribute fetch, and throw 1100 without it.
			if (fileAttributes == null) {
				string message = "FileAttributes must be set to a valid value before attempting to update remote file properties.";
				throw new PgpException(1100, message);
			}
			RunOperation(OpSftpSetAttributes, null);
		}

		public string UpdateFileAttributesResult() {
			AssertChannelType(ChannelSftp);
			if (fileAttributes == null) {
				string message = "FileAttributes must be set to a valid value before attempting to update remote file properties.";
				throw new PgpException(1100, message);
			}
			return RunOperation(OpSftpSetAttributesResult, null);
		}

		public void UploadFile() {
			// The upload checks run in the opposite order to download: remote target first, then
			// the local source or stream.
			AssertChannelType(ChannelScp, ChannelSftp);
			if (channelType == ChannelScp) {
				if (StringHelper.IsEmpty(scpCommand.TakeData()) && StringHelper.IsEmpty(scpCommand.HasData())) {
					WriteTokenCode(1101, "You must set RemoteFile or RemotePath before attempting a download or upload.");
					return;
				}
				if (scpCommand.GetSource() == null && StringHelper.IsEmpty(scpCommand.GetLocalPath())) {
					WriteTokenCode(1101, "You must set LocalFile or DownloadStream before attempting to download.");
					return;
				}
				RunOperation(OpScpUpload, null);
				return;
			}
			if (channelType == ChannelSftp) {
				if (StringHelper.IsEmpty(sftpChannel.GetLocalWindow())) {
					String message = "You must set RemoteFile before attempting a download or upload.";
					throw new PgpException(1107, message);
				}
				RunOperation(OpSftpUpload, null);
			}
		}

		public string UploadFileText() {
			AssertChannelType(ChannelScp, ChannelSftp);
			// Same checks as UploadFile, but each early SCP failure returns "" and success returns
			// the recorded id.
			if (channelType == ChannelScp) {
				if (StringHelper.IsEmpty(scpCommand.TakeData()) && StringHelper.IsEmpty(scpCommand.HasData())) {
					WriteTokenCode(1101, "You must set RemoteFile or RemotePath before attempting a download or upload.");
					return "";
				}
				if (scpCommand.GetSource() == null && StringHelper.IsEmpty(scpCommand.GetLocalPath())) {
					WriteTokenCode(1101, "You must set LocalFile or DownloadStream before attempting to download.");
					return "";
				}
				return RunOperation(OpScpUploadResult, null);
			}
			if (channelType == ChannelSftp) {
				if (StringHelper.IsEmpty(sftpChannel.GetLocalWindow())) {
					String message = "You must set RemoteFile before attempting a download or upload.";
					throw new PgpException(1107, message);
				}
				return RunOperation(OpSftpUploadResult, null);
			}
			return "";
		}

		public void SetFileLastAccess(ByteStream2 stream) {
			// The stream becomes the SCP source or the SFTP upload stream, and the SCP upload
			// check accepts it in place of a local path.
			if (channelType == ChannelScp) {
				scpCommand.SetSource(stream);
				return;
			}
			if (channelType == ChannelSftp) {
				sftpChannel.SetUploadStream(stream);
			}
		}

		public void ExecuteScript(string command) {
			AssertChannelType(ChannelShell, ChannelExec);
			// An empty command returns without connecting or touching any channel.
			if (StringHelper.IsEmpty(command)) {
				return;
			}
			if (channelType == ChannelShell) {
				RunOperation(OpShell, command);
			}
			if (channelType == ChannelExec) {
				RunOperation(OpExec, command);
			}
		}

		public string ExecuteCommandOutput(string command) {
			// Result form of ExecuteScript. The command runs on a fresh copy of the template, and
			// the call returns the id recorded in operations.
			AssertChannelType(ChannelShell, ChannelExec);
			if (StringHelper.IsEmpty(command)) {
				return "";
			}
			if (channelType == ChannelShell) {
				return RunOperation(OpShellResult, command);
			}
			if (channelType == ChannelExec) {
				string result = RunOperation(OpExecResult, command);
				// Once the copied channel has run, the template's stdin path and stdin data are
				// cleared, so later commands start without them.
				execChannel.SetStdinPath("");
				execChannel.SetStdin(null);
				return result;
			}
			return "";
		}

		/// <summary>
		/// Runs one operation code and returns its id, or "" when the operation gives none.
		/// </summary>
		private string RunOperation(int operation, object argument) {
			ShellChannel shell=null;
			ExecChannel exec=null;
			ScpCommand scp=null;
			SftpChannel sftp=null;
			String result = "";
			SessionChannel owner=null;

			// The whole dispatch holds SyncLock, so only one operation at a time goes through
			// here. Interrupt takes the same lock to set its flags.
			lock(SyncLock) {
				scpInterrupted = false;
				sftpInterrupted = false;
				// Every code but OpSftpChangeDirectory connects first if disconnected. A directory
				// change while disconnected only updates the channel.
				if (operation != OpSftpChangeDirectory && !IsConnected()) {
					ConnectInternal(true);
				}
				// For SFTP codes the SFTP channel is opened once per connection before dispatch,
				// so the cases below can assume it is open.
				if (operation >= OpSftpChangeDirectory && operation <= OpSftpAppendResult && !sftpChannel.GetWindowAvailable() && IsConnected()) {
					sftpChannel.Open(this);
				}
				// Plain shell, exec and SCP cases use the template channels and leave owner null,
				// so they record nothing. Their Result cases create a fresh channel, copy the
				// template's settings, mark it running and set it as owner.
				switch (operation) {
					case OpShell:
						shell=shellChannel;
						shell.SetCommand((String)argument);
						if (!((SessionChannel)shell).GetWindowAvailable()) {
							shell.Open(this);
						}
						shell.Execute();
						break;
					case OpShellResult:
						// A fresh channel keeps this run separate from the template, so the
						// template's settings stay unchanged for later runs.
						shell = (ShellChannel)CreateChannel(ChannelShell);
						shell.CopyFrom(shellChannel);
						shell.SetCommand((String)argument);
						((SessionChannel)shell).SetRunning(true);
						if (!((SessionChannel)shell).GetWindowAvailable()) {
							shell.Open(this);
						}
						result = shell.Execute();
						owner = shell;
						break;
					case OpExec:
						exec=execChannel;
						exec.SetCommand((String)argument);
						if (!((SessionChannel)exec).GetWindowAvailable()) {
							exec.Open(this);
						}
						exec.IsRunning();
						break;
					case OpExecResult:
						exec = (ExecChannel)CreateChannel(ChannelExec);
						exec.CopyFrom(execChannel);
						exec.SetCommand((String)argument);
						((SessionChannel)exec).SetRunning(true);
						if (!((SessionChannel)exec).GetWindowAvailable()) {
							exec.Open(this);
						}
						result = exec.IsRunning();
						owner = exec;
						break;
					case OpScpDownload:
						scp=scpCommand;
						scp.BuildCommand(true);
						if (!((SessionChannel)scp).GetWindowAvailable()) {
							scp.Open(this);
						}
						scp.RunDownload();
						break;
					case OpScpDownloadResult:
						scp = (ScpCommand)CreateChannel(ChannelScp);
						scp.CopyFrom(scpCommand);
						scp.BuildCommand(true);
						((SessionChannel)scp).SetRunning(true);
						if (!((SessionChannel)scp).GetWindowAvailable()) {
							scp.Open(this);
						}
						result = scp.RunDownload();
						owner = scp;
						break;
					case OpScpUpload:
						scp=scpCommand;
						scp.BuildCommand(false);
						if (!((SessionChannel)scp).GetWindowAvailable()) {
							scp.Open(this);
						}
						scp.RunUpload();
						break;
					case OpScpUploadResult:
						scp = (ScpCommand)CreateChannel(ChannelScp);
						scp.CopyFrom(scpCommand);
						scp.BuildCommand(false);
						((SessionChannel)scp).SetRunning(true);
						if (!((SessionChannel)scp).GetWindowAvailable()) {
							scp.Open(this);
						}
						result = scp.RunUpload();
						owner = scp;
						break;
					case OpSftpChangeDirectory:
						sftp=sftpChannel;
						// Entries are cleared after a directory change because the previous
						// listing no longer matches the new directory.
						sftp.ChangeRemoteDirectory((String)argument);
						entries.Clear();
						break;
					case OpSftpCreateFile:
						sftp=sftpChannel;
						sftp.SetCurrentFileName((String)argument);
						result = sftp.OpenRemoteFile(false);
						owner = sftp;
						break;
					case OpSftpCreateFileResult:
						sftp=sftpChannel;
						sftp.SetCurrentFileName((String)argument);
						result = sftp.OpenRemoteFile(true);
						owner = sftp;
						break;
					case OpSftpDeleteFile:
						sftp=sftpChannel;
						sftp.SetCurrentFileName((String)argument);
						result = sftp.DeleteRemoteFile(false);
						owner = sftp;
						break;
					case OpSftpDeleteFileResult:
						sftp=sftpChannel;
						sftp.SetCurrentFileName((String)argument);
						result = sftp.DeleteRemoteFile(true);
						owner = sftp;
						break;
					case OpSftpRename:
						sftp=sftpChannel;
						result = sftp.RenameRemoteFile((String)argument,false);
						owner = sftp;
						break;
					case OpSftpRenameResult:
						sftp=sftpChannel;
						result = sftp.RenameRemoteFile((String)argument,true);
						owner = sftp;
						break;
					case OpSftpExists:
						sftp=sftpChannel;
						// The exists and get-attributes cases store into fields and leave owner
						// null, so they are never recorded in operations.
						fileExists = sftp.RemotePathExists(false);
						break;
					case OpSftpGetAttributes:
						sftp=sftpChannel;
						fileAttributes = sftp.GetFileAttributes(false);
						break;
					case OpSftpSetAttributes:
						sftp=sftpChannel;
						result = sftp.SetFileAttributes(fileAttributes,false);
						owner = sftp;
						break;
					case OpSftpSetAttributesResult:
						sftp=sftpChannel;
						result = sftp.SetFileAttributes(fileAttributes,true);
						owner = sftp;
						break;
					case OpSftpMakeDirectory:
						sftp=sftpChannel;
						result = sftp.CreateRemoteDirectory((String)argument, false);
						owner = sftp;
						break;
					case OpSftpMakeDirectoryResult:
						sftp=sftpChannel;
						result = sftp.CreateRemoteDirectory((String)argument, true);
						owner = sftp;
						break;
					case OpSftpRemoveDirectory:
						sftp=sftpChannel;
						result = sftp.RemoveRemoteDirectory((String)argument,false);
						owner = sftp;
						break;
					case OpSftpRemoveDirectoryResult:
						sftp=sftpChannel;
						result = sftp.RemoveRemoteDirectory((String)argument,true);
						owner = sftp;
						break;
					case OpSftpList:
						sftp=sftpChannel;
						// Cleared before listing because WriteFullXml appends to the list as
						// entries arrive.
						entries.Clear();
						result = sftp.ListRemoteDirectory(false);
						owner = sftp;
						break;
					case OpSftpListResult:
						sftp=sftpChannel;
						entries.Clear();
						result = sftp.ListRemoteDirectory(true);
						owner = sftp;
						break;
					case OpSftpDownload:
						sftp=sftpChannel;
						result = sftp.DownloadFile(false);
						owner = sftp;
						break;
					case OpSftpDownloadResult:
						sftp=sftpChannel;
						result = sftp.DownloadFile(true);
						owner = sftp;
						break;
					case OpSftpUpload:
						sftp=sftpChannel;
						// The first UploadFile argument is true for uploads and false for the
						// append cases below. The second argument is the Result flag.
						result = sftp.UploadFile(true,false);
						owner = sftp;
						break;
					case OpSftpUploadResult:
						sftp=sftpChannel;
						result = sftp.UploadFile(true,true);
						owner = sftp;
						break;
					case OpSftpAppend:
						sftp=sftpChannel;
						result = sftp.UploadFile(false,false);
						owner = sftp;
						break;
					case OpSftpAppendResult:
						sftp=sftpChannel;
						result = sftp.UploadFile(false,true);
						owner = sftp;
						break;
				}

				// Only operations with an owner and a non-empty id are recorded, keyed by that id,
				// so CancelOperation and DisposeManaged can find them later.
				if (owner != null && !StringHelper.IsEmpty(result)) {
					ScpTransferEntry entry = new ScpTransferEntry(result, owner);
					DictionaryHelper.SetValue(operations, result, entry);
				}
			}
			return result;
		}

		public void CancelOperation(string operationId) {
			// An unknown id does nothing. The entry is not removed here: removal waits for the
			// completion callback.
			ScpTransferEntry entry = (ScpTransferEntry)DictionaryHelper.Get(operations, operationId);
			if (entry != null) {
				// SFTP owners are canceled by request id on the SFTP template. Any other owner
				// gets CanceledCode as its error.
				if (entry.Owner is SftpChannel) {
					sftpChannel.CancelRequest(operationId);
				}
				else {
					entry.Owner.SetError(CanceledCode, "Operation has been canceled.");
				}
			}
		}

		private string GetChannelTypeName(int type) {
			// Used only to build the readable names in the channel-mismatch message.
			switch (type) {
				case ChannelExec:
					return "SExec";
				case ChannelShell:
					return "SShell";
				case ChannelScp:
					return "SCP";
				case ChannelSftp:
					return "Sftp";
			}
			return "Unknown";
		}

		/** Asserts a given Channel Type exists and throws an error if not.
		 */
		private void AssertChannelType(int required) {
			// -1 matches no channel type, so only the required type is accepted.
			AssertChannelType(required, -1);
		}

		/// <summary>
		/// For example, with ChannelScp required, ChannelSftp as the alternative and channelType
		/// ChannelShell, this throws 1039 with "...'SCP' or 'Sftp' is required but does not
		/// exist...".
		/// </summary>
		private void AssertChannelType(int required, int alternative) {
			if (required == channelType || alternative == channelType) {
				return;
			}

			string message = "This operation cannot be completed with the selected ChannelType. A channel of type '";
			message += GetChannelTypeName(required);
			if (alternative != -1) {
				message += "' or '";
				message += GetChannelTypeName(alternative);
			}
			message += "' is required but does not exist. Set ChannelType and try again.";
			throw new PgpException(ChannelMismatchCode, message);
		}

		public void LogDiagnostics(ByteBuffer4 packet, bool outgoing) {
			// Packets are described only above log level 1. Above level 2 the extra-detail flag is
			// passed as true.
			if (GetLogLevel() > 1) {
				ForwardTriple(GetLogLevel(), SftpClient.DescribePacket(packet, outgoing, GetLogLevel() > 2, GetLogFileData()), "Info");
			}
		}

		protected internal override void ResetForRekey() {
			base.ResetForRekey();
			// After the base reset, the four template channels are registered again under their
			// names. Channels copied for Result operations are not added again here.
			DictionaryHelper.SetValue(base.channels, ""+shellChannel.GetChannelName(), shellChannel);
			DictionaryHelper.SetValue(base.channels, ""+execChannel.GetChannelName(), execChannel);
			DictionaryHelper.SetValue(base.channels, ""+((SshChannel)scpCommand).GetChannelName(), scpCommand);
			DictionaryHelper.SetValue(base.channels, ""+sftpChannel.GetChannelName(), sftpChannel);
		}

		/// <summary>
		/// For SCP and SFTP the interrupted flag is set under SyncLock so that only the first call
		/// during an operation goes on to interrupt; later calls during it return at once. The SFTP branch does nothing at all
		/// while disconnected.
		/// </summary>
		public override void Interrupt() {
			// The flag is checked and set under SyncLock, but the interrupt call itself runs after
			// the lock is released.
			if (channelType == ChannelScp) {
				lock (SyncLock) {
					if (scpInterrupted) {
						return;
					}
					scpInterrupted = true;
					DictionaryHelper.Commit(SyncLock);
				}
				((ExpectSession)this).GetSyncLock();
			} else if (channelType == ChannelSftp) {
				if (!IsConnected()) {
					return;
				}
				lock(SyncLock) {
					if (sftpInterrupted) {
						return;
					}
					sftpInterrupted = true;
					DictionaryHelper.Commit(SyncLock);
				}
				RaiseInterrupt();
			} else {
				// Shell and exec have no flag, so every call interrupts.
				RaiseInterrupt();
			}
		}

		public override void PauseBriefly() {
			PgpException error = null;
			try {
				// An error from the zero-timeout wait is kept instead of thrown, so every channel
				// below can be given it and still be pumped.
				this.WaitForTimeout(0);
			} catch (PgpException exception) {
				error = exception;
			}
			Hashtable openChannels = GetChannels();
			ObjectList closedChannels = new ObjectList();
			// The keys come from base.channels and each channel is looked up in GetChannels(). A
			// key missing there gives null, which matches none of the type checks.
			IEnumerator keys = DictionaryHelper.GetKeys(base.channels);
			while (keys.MoveNext()) {
				string key = (string) keys.Current;
				SessionChannel channel = (SessionChannel)DictionaryHelper.Get(openChannels, key);
				if (error != null && channel != null) {
					channel.SetError(error.GetErrorCode(), error.GetErrorMessage());
				}
				// The pump rules differ by type. Exec is pumped when running with a nonzero state,
				// shell when running, SCP when running, and SFTP until its close has been sent.
				if (channel is ExecChannel) {
					if (channel != null && channel.IsRunning() && channel.GetState() != 0) {
						channel.Pump();
					}
				} else if (channel is ShellChannel) {
					if (channel != null && channel.IsRunning()) {
						channel.Pump();
					}
				} else if (channel is ScpCommand) {
					if (channel != null && channel.IsRunning()) {
						channel.Pump();
						// An SCP channel whose close was sent and whose window is no longer
						// available is marked for removal.
						if (channel.IsCloseSent() && !channel.GetWindowAvailable()) {
							closedChannels.Add(channel.GetChannelName());
						}
					}
				} else if (channel is SftpChannel) {
					if (channel != null && !channel.IsCloseSent()) {
						channel.Pump();
					}
				}
			}
			// Removal waits until the key enumeration has ended, because changing a Hashtable
			// during enumeration makes the enumerator throw.
			for (int index=closedChannels.GetCount()-1;index>=0; index--) {
				base.channels.Remove(closedChannels.Get(index));
			}
		}

		public override void DisposeManaged(bool disposing) {
			// Each outstanding id is canceled, then the loop pumps until the completion callbacks
			// have removed every id. The wait ends only when every recorded operation reports
			// completion.
			if (DictionaryHelper.GetCount(operations) > 0) {
				IEnumerator ids = DictionaryHelper.GetKeys(operations);
				while (ids.MoveNext()) {
					string id = (string) ids.Current;
					CancelOperation(id);
				}
				while (DictionaryHelper.GetCount(operations) > 0) {
					PauseBriefly();
				}
			}
			base.DisposeManaged(disposing);
		}

		protected internal override void OnChannelClosed(SshChannel channel) {
			// An SCP channel is put back under its name before closing, so PauseBriefly can still
			// find it and drop it from base.channels once it has fully closed.
			if (channel is ScpCommand) {
				DictionaryHelper.SetValue(GetChannels(), channel.GetChannelName(), channel);
			}
			((SessionChannel)channel).Close();
		}

		protected internal override void OnChannelData(SshChannel channel, ByteBuffer4 data) {
			((SessionChannel)channel).OnData(data);
		}

		protected internal override void OnChannelExtendedData(SshChannel channel, ByteBuffer4 data) {
			((SessionChannel)channel).OnExtendedData(data);
		}

		protected internal override void OnGlobalRequest(SshChannel channel, string request, ByteBuffer4 data, bool[] reply) {
			((SessionChannel)channel).OnRequest(request,data,reply);
		}

		private SessionChannel CreateChannel(int type) {
			// The search starts at nextChannelId and moves on while an id is taken, wrapping
			// modulo the maximum count. With nextChannelId 3, ids 3 and 4 taken and a maximum of
			// 8, it picks 5.
			int id = nextChannelId;
			while (DictionaryHelper.Get(base.channels, id + "") != null) {
				id = (id + 1) % GetMaxChannelCount();
				// Coming back to the starting id means every id is taken, so 1020 is thrown.
				if (id == nextChannelId) {
					throw new PgpException(1020, "No channels available.");
				}
			}
			// The chosen id becomes the next starting point. Since it is now registered, the next
			// call moves past it.
			nextChannelId = id;
			LogInfo("Attempting to open \"session\" channel [" + id + "].");

			SessionChannel channel=null;
			// type must be one of the four channel constants, otherwise channel stays null and the
			// next line fails.
			switch (type) {
				case ChannelShell:
					channel = new ShellChannel(id + "");
					break;
				case ChannelExec:
					channel = new ExecChannel(id + "");
					break;
				case ChannelScp:
					channel = new ScpCommand(id + "");
					break;
				case ChannelSftp:
					channel = new SftpChannel(id + "");
					break;
			}
			// New channels take the session's default window and packet sizes and are registered
			// under the decimal id string.
			channel.SetWindowLimits(id,GetDefaultWindowSize(),GetDefaultPacketSize());
			DictionaryHelper.SetValue(base.channels, id+"", channel);
			return channel;
		}

		public override void OnConnectionStateChanged(int code, string description) {
			if (recordWriter != null) {
				recordWriter.WriteRecordCode(code, description);
			}
		}

		public override void OnConnectionMessage(string id, int code, string message, string detail) {
			if (recordWriter != null) {
				recordWriter.WriteRecordEntry(id, code, message);
			}
		}

		public override void OnDisconnectionComplete(int code, string description) {
			// SFTP receive state and channel state are reset only when SFTP is the current type.
			// The other templates keep their state across a disconnect.
			if (channelType == ChannelSftp) {
				sftpChannel.ResetReceiveState();
				sftpChannel.Reset();
			}
			if (recordWriter != null) {
				recordWriter.WriteRecordValue(code, description);
			}
		}

		public override void WriteTokenCode(int code, string message) {
			if (recordWriter != null) {
				// The id is empty here. The SCP checks in DownloadFile and UploadFile report their
				// failures this way instead of throwing.
				recordWriter.WriteRecordDetail("", code, message, "", "");
			}
		}

		public void NotifyMessage(string id, int code, string message) {
			// Like WriteTokenCode but keeps the caller's id. The two trailing detail fields are
			// sent as empty strings.
			if (recordWriter != null) {
				recordWriter.WriteRecordDetail(id, code, message, "", "");
			}
		}

		public void WriteFullEntry(string id, int code, string message, string first, string second) {
			if (recordWriter != null) {
				recordWriter.WriteRecordDetail(id, code, message, first, second);
			}
		}

		public void NotifyStdout(string id, SshChannel channel, byte[] data) {
			// The channel argument is not used. Output goes to the writer keyed only by id, with
			// stdout and stderr using different writer methods.
			if (recordWriter != null) {
				recordWriter.WriteRecordBytes(id, data);
			}
		}

		public void NotifyStderr(string id, SshChannel channel, byte[] data) {
			if (recordWriter != null) {
				recordWriter.WriteRecordData(id, data);
			}
		}
		
		public void WriteFullXml(string id, DavFileInfo entry) {
			// Each ignored item is lowercased and compared exactly with the entry's content type.
			// With IgnoreEntries "A.TXT", the type "a.txt" is skipped but "A.TXT" is kept.
			for (int index=0; index<ignoredEntries.Length; index++){
				if (entry.GetContentType().Equals((ignoredEntries[index]).ToLower(System.Globalization.CultureInfo.InvariantCulture))) {
					return;
				}
			}
			// A skipped entry neither enters entries nor reaches the writer.
			entries.AddItem(entry);
			if (recordWriter != null) {
				recordWriter.WriteRecordHeader(id, entry.GetName(), entry.GetContentType(), entry.IsCollection(), entry.GetSize(), entry.GetEtag(), entry.IsLocked2());
			}
		}

		public void WriteFullPair(string id, int code, string message, string first, string second) {
			if (recordWriter != null) {
				recordWriter.WriteRecordPair(id, code, message, first, second);
			}
		}

		public void WriteFullList(string id, int code, string message, string first, string second, string[] values) {
			if (recordWriter != null) {
				recordWriter.WriteRecordList(id, code, message, first, second, values);
			}
		}

		public void NotifyFileData(string id, int code, string message, string first, string second, long offset, int length, byte[] data) {
			if (recordWriter != null) {
				// A fresh one-element cancel array is passed, so any cancel value the writer
				// stores is discarded. WriteFullSegment passes the caller's array instead.
				bool[] cancel = new bool[1];
				recordWriter.WriteRecordSegment(id, code, message, first, second, offset, length, data, cancel);
			}
		}

		public void WriteFullSegment(string id, int code, string message, string first, string second, long offset, int length, byte[] data, bool[] cancel){
			if (recordWriter != null) {
				// The caller's array is passed through, so a value the writer stores in it reaches
				// the caller.
				recordWriter.WriteRecordSegment(id, code, message, first, second, offset, length, data, cancel);
			}
		}

		public void NotifyOperationDone(string id, int code, string message, int value) {
			// Completion callbacks remove the id before forwarding, even when there is no writer.
			// DisposeManaged's wait loop depends on this removal.
			operations.Remove(id);
			if (recordWriter != null) {
				recordWriter.WriteRecordNumber(id, code, message, value);
			}
		}

		public void WriteFullRecord(string id, int code, string message, string first, string second, string third) {
			// Completion callback: removes the id, then forwards three detail strings to
			// WriteRecordField.
			operations.Remove(id);
			if (recordWriter != null) {
				recordWriter.WriteRecordField(id, code, message, first, second, third);
			}
		}

		public void WriteFullDetail(string id, int code, string message, string first, string second, string third) {
			// Completion callback forwarding to WriteRecordItem, with the same removal first.
			operations.Remove(id);
			if (recordWriter != null) {
				recordWriter.WriteRecordItem(id, code, message, first, second, third);
			}
		}

		public void WriteFullNote(string id, int code, string message, string first, string second, string third) {
			// Completion callback forwarding to WriteRecordTitle after removing the id.
			operations.Remove(id);
			if (recordWriter != null) {
				recordWriter.WriteRecordTitle(id, code, message, first, second, third);
			}
		}

		public void WriteFullHeader(string id, int code, string message, string first, string second) {
			// Completion callback with two detail strings, forwarded to WriteRecordTag after
			// removal.
			operations.Remove(id);
			if (recordWriter != null) {
				recordWriter.WriteRecordTag(id, code, message, first, second);
			}
		}

		public void WriteFullFooter(string id, int code, string message, string first, string second) {
			// Completion callback forwarding to WriteRecordName after removing the id.
			operations.Remove(id);
			if (recordWriter != null) {
				recordWriter.WriteRecordName(id, code, message, first, second);
			}
		}

		public void WriteFullTag(string id, int code, string message, string first) {
			// Completion callback with one detail string, forwarded to WriteRecordKey after
			// removal.
			operations.Remove(id);
			if (recordWriter != null) {
				recordWriter.WriteRecordKey(id, code, message, first);
			}
		}

		public void WriteFullTitle(string id, int code, string message, string first) {
			// Completion callback with one detail string, forwarded to WriteRecordRange after
			// removal.
			operations.Remove(id);
			if (recordWriter != null) {
				recordWriter.WriteRecordRange(id, code, message, first);
			}
		}

		public void WriteFullLabel(string id, int code, string message, string first, string second) {
			// Completion callback forwarding two detail strings to WriteRecordMark after removing
			// the id.
			operations.Remove(id);
			if (recordWriter != null) {
				recordWriter.WriteRecordMark(id, code, message, first, second);
			}
		}

		public void WriteFullValue(string id, int code, string message, string first, string second, string third) {
			// Completion callback forwarding three detail strings to WriteRecordStamp after
			// removal.
			operations.Remove(id);
			if (recordWriter != null) {
				recordWriter.WriteRecordStamp(id, code, message, first, second, third);
			}
		}

		public void WriteFullItem(string id, int code, string message, string first, string second) {
			// Completion callback forwarding two detail strings to WriteRecordNote after removing
			// the id.
			operations.Remove(id);
			if (recordWriter != null) {
				recordWriter.WriteRecordNote(id, code, message, first, second);
			}
		}
	}
}
