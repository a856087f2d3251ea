/*
 * Copies files and directory trees to and from a remote host by running scp over an SSH session
 * channel and exchanging its text records. The action methods all go through StartAction, which
 * allows one action at a time, connects first when needed and dispatches to RunUpload or
 * RunDownload. Uploads write T, C, D and E records plus file bytes and read the acknowledgements
 * with ReadResponse. Downloads read those records and wait while OnChannelData writes file bytes
 * to the output stream; packets that are not file content are added to m_msgBuffer. The EOF and
 * close handlers clear m_isCommandExited to end these waits, and events go to the IBaseWriterD
 * callback when one is set.
 */
using System;
using System.IO;

namespace Ixvazo
{
/// <summary>
/// Performs SCP uploads and downloads of files and directories over an SSH session.
/// </summary>
	internal sealed class ScpTransfer : SshClient2
	{

		public const int ErrorUnknown = 1100;

		/// <summary>
		/// Neither the remote nor the local file or path was set.
		/// </summary>
		public const int ErrorMissingPath = 1101;

		/// <summary>
		/// Local file existed during a download and 'Overwrite' was set to false.
		/// </summary>
		public const int ErrorFileExists = 1102;

		/// <summary>
		/// Protocol error.
		/// </summary>
		public const int ErrorProtocol = 1103;

		/// <summary>
		/// Error reported by the remote side.
		/// </summary>
		public const int ErrorRemote = 1104;

		/// <summary>
		/// 'Preserve Modification Time' flag used, but the class was unable to set the file time.
		/// </summary>
		public const int ErrorSetTime = 1105;

		/// <summary>
		/// File path separator.
		/// </summary>
		public const char ForwardSlash = '/';

		// Valid activation states
		private const int STATE_NONE = 0;
		/// <summary>
		/// Used for the base connection action. Its value 1 is also used as a plain number: as a
		/// substring start in RunDownload, as the event code for downloads, and as the status value
		/// in SendError.
		/// </summary>
		private const int STATE_DOWNLOAD = 1;
		private const int STATE_BROWSE = 2;
		/// <summary>
		/// RECEIVE and SEND are the only states in which IsTransferring is true, so RaiseInterrupt
		/// waits only for these.
		/// </summary>
		private const int STATE_RECEIVE = 3;
		private const int STATE_SEND = 4;

		/// <summary>
		/// The current action. StartAction sets it under SyncLock and puts back the previous value
		/// when the action ends.
		/// </summary>
		private int m_state;
		/// <summary>
		/// The channel running the scp command; only EOF or close on this channel clears
		/// m_isCommandExited.
		/// </summary>
		private SshChannel m_sessionChannel;
		/// <summary>
		/// Remote path set by SetRemotePath; joined with m_fileName to form the remote full name.
		/// </summary>
		private string sourceDir = "";
		private string targetDir = "";
		private string m_fileName = "";
		private IBaseWriterD m_resultCallback;
		private bool m_interrupted;
		/// <summary>
		/// -1 means no file has been announced. Set from the size in a C record and used by
		/// OnChannelData to limit how much it writes.
		/// </summary>
		private long m_transferredFileSize = -1;
		private long m_receivedBytes;
		private bool m_isOverwrite;
		/// <summary>
		/// Octal mode sent in upload C records. RunDownload replaces it with the mode of each file
		/// it receives.
		/// </summary>
		private string m_permission = "0600";
		private string m_directoryPermission = "0700";
		/// <summary>
		/// Set true by OpenScp and false by OnChannelEof or OnChannelClosed for m_sessionChannel.
		/// ReadResponse and the download loop run only while it is true.
		/// </summary>
		private bool m_isCommandExited;
		/// <summary>
		/// Unix seconds read from or sent in T records; FormatFileTime turns them into text for the
		/// LastModifiedTime and LastAccessedTime properties.
		/// </summary>
		private int m_time_m;
		private int m_time_a;
		private bool m_doPreserveFileTime;
		private string m_transferredFileName = "";
		private bool m_doRecursively;
		private string m_targetFilename = "";
		private string m_transferredRemoteDir = "";
		/// <summary>
		/// Where the file being downloaded is written: either the caller's download stream or a
		/// file this class opened.
		/// </summary>
		private ByteStream2 m_oos;
		private ByteStream2 m_downloadStream;
		private ByteStream2 m_uploadStream;
		/// <summary>
		/// Channel bytes that are not file content; ReadResponse and CheckRemoteError remove
		/// records from its front.
		/// </summary>
		private ByteBuffer2 m_msgBuffer = new ByteBuffer2();
		/// <summary>
		/// While this is true during a receive, OnChannelData treats incoming bytes as file content
		/// instead of protocol records.
		/// </summary>
		private bool m_bTransferring;
		private bool m_ignoreWarning = true;
		/// <summary>
		/// Divided by 20 to give the number of GetSyncLock passes in WaitResponseWindow; the
		/// default 20 gives one pass.
		/// </summary>
		private int m_responseWindow = 20;

		public ScpTransfer(object par, object frame)
		    : base(par, frame)
		{
			if (par is IBaseWriterD)
			    m_resultCallback = (IBaseWriterD) par;

			Constructor();
		}

		/// <summary>
		/// Returns every field to its starting value. Reset calls it too, so streams set with
		/// SetDownloadStream or SetUploadStream are released and must be set again.
		/// </summary>
		private void Constructor()
		{
			m_state = STATE_NONE;
			m_sessionChannel = null;
			sourceDir = "";
			targetDir = "";
			m_fileName = "";
			m_isOverwrite = false;
			m_interrupted = false;
			m_transferredFileSize = -1;
			m_targetFilename = "";
			m_transferredRemoteDir = "";
			m_transferredFileName = "";
			m_receivedBytes = 0;
			m_time_a = 0;
			m_time_m = 0;
			m_bTransferring = false;
			m_permission = "0600";
			m_directoryPermission = "0700";
			m_isCommandExited = false;
			m_msgBuffer = new ByteBuffer2();
			m_doRecursively = false;
			m_ignoreWarning = true;
			m_responseWindow = 20;
			m_doPreserveFileTime = false;

			// destroy streams
			if (m_oos != null)
			{
				// Each stream that is set gets ou() called, with IOException ignored, before the
				// reference is dropped.
				try
				{
					m_oos.ou();
				}
				    catch (IOException)
				{
				}
				m_oos = null;
			}
			if (m_downloadStream != null)
			{
				try
				{
					m_downloadStream.ou();
				}
				    catch (IOException)
				{
				}
				m_downloadStream = null;
			}
			if (m_uploadStream != null)
			{
				try
				{
					m_uploadStream.ou();
				}
				    catch (IOException)
				{
				}
				m_uploadStream = null;
			}

			SetSynchronizeEvents(true);
			SetUseMasterThread(true);
			((SecurityProvider)this).SetEncoding("UTF-8");
		}

		/// <summary>
		/// Used internally.
		/// </summary>
		public override void AttachSink(object arg0)
		{
			// Replaces the callback only when the sink implements IBaseWriterD; the base class
			// still receives every sink.
			if (arg0 is IBaseWriterD)
			    m_resultCallback = (IBaseWriterD) arg0;
			base.AttachSink(arg0);
		}


		/// <summary>
		/// Starts the action for the given state.
		/// </summary>
		public void SetGssapiMechanisms(int state)
		{
			// STATE_NONE interrupts the running action. Any other value starts that action through
			// the same busy check the named methods use.
			StartAction(state);
		}


		/// <summary>
		/// Gets the state
		/// </summary>
		public int Address()
		{
			return m_state;
		}


		/// <summary>
		/// Tests to see if the activator is inactive.
		/// </summary>
		public bool GetPublicKeyNames()
		{
			return m_state == STATE_NONE;
		}

		/// <summary>
		/// Specifies the local file/directory name.
		/// </summary>
		public void SetLocalFile(string p)
		{
			targetDir = p;
		}


		/// <summary>
		/// Gets the current local directory name.
		/// </summary>
		public string GetLastError()
		{
			return targetDir;
		}


		/// <summary>
		/// Gets the current remote path.
		/// </summary>
		public string IsLegacyPlatformSecurity()
		{
			return sourceDir;
		}

		/// <summary>
		/// Specifies the remote path/current working directory.
		/// </summary>
		public void SetRemotePath(string p)
		{
			sourceDir = p;
		}

		/// <summary>
		/// Specifies the remote file/directory name.
		/// </summary>
		public void SetEncoding(string p)
		{
			m_fileName = p;
		}


		/// <summary>
		/// Gets the remote file/directory name.
		/// </summary>
		public string GetDataStream()
		{
			return m_fileName;
		}


		/// <summary>
		/// Gets the overwrite flag.
		/// </summary>
		public bool GetActiveThread()
		{
			return m_isOverwrite;
		}


		/// <summary>
		/// Sets the flag whether to overwrite.
		/// </summary>
		public void SetOverwrite(bool p)
		{
			m_isOverwrite = p;
		}


		/// <summary>
		/// Gets the destination file permission.
		/// </summary>
		public string GetDelay()
		{
			return m_permission;
		}


		/// <summary>
		/// Sets the destination file permission.
		/// </summary>
		public void ApplyConfig(string p)
		{
			// A null permission is stored as empty, so m_permission is never null when the C
			// record is built.
			if (p == null)
			    p = "";
			m_permission = p;
		}


		/// <summary>
		/// Stop the running activator
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			// Runs after base.Reset so this class's transfer fields and streams are cleared as
			// well.
			Constructor();
		}


		/// <summary>
		/// Starts the browse action.
		/// </summary>
		public void GetLocalPath()
		{
			StartAction(STATE_BROWSE);
		}


		/// <summary>
		/// Downloads the remote file or directory to the local file or the download stream.
		/// </summary>
		public void GetAbsoluteTimeout()
		{
			StartAction(STATE_RECEIVE);
		}


		/// <summary>
		/// Uploads the local file, directory or upload stream to the remote path.
		/// </summary>
		public void GetGssapiMechanisms()
		{
			StartAction(STATE_SEND);
		}


		/// <summary>
		/// Interrupts the running action.
		/// </summary>
		public override void Interrupt()
		{
			StartAction(STATE_NONE);
		}


		/// <summary>
		/// Runs the session action of the base class.
		/// </summary>
		protected internal override void ResetForRekey()
		{
			StartAction(STATE_DOWNLOAD);
		}

		/// <summary>
		/// Sets the stream that receives downloaded data.
		/// </summary>
		public void SetDownloadStream(ByteStream2 p)
		{
			m_downloadStream = p;
		}


		/// <summary>
		/// Sets the stream that provides the data to upload.
		/// </summary>
		public void SetUploadStream(ByteStream2 p)
		{
			m_uploadStream = p;
		}


		/// <summary>
		/// A property without a value is a read and returns the current value; a property with a
		/// value sets the field and returns empty. LastModifiedTime and LastAccessedTime can only
		/// be read: given a value, they fail their checks and fall through to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if (property.IsNamed("RecursiveMode"))
			{
			    if (property.IsValueless() == true)
			    return m_doRecursively.ToString() ?? "";
			m_doRecursively = property.GetBooleanValue ();
			}
			else
			    if (property.IsNamed("DirectoryPermissions"))
			{
			    if (property.IsValueless() == true)
			    return m_directoryPermission;
			m_directoryPermission = property.GetRawValue ();
			}
			else
			    if (property.IsNamed("IgnoreWarning"))
			{
			    if (property.IsValueless() == true)
			    return m_ignoreWarning.ToString() ?? "";
			m_ignoreWarning = property.GetBooleanValue ();
			}
			else
			    if (property.IsNamed("ServerResponseWindow"))
			{
			    if (property.IsValueless() == true)
			    return m_responseWindow.ToString() ?? "";
			// No range check: a window below 20 gives zero wait passes in WaitResponseWindow.
			m_responseWindow = property.GetIntValue ();
			}
			else
			    if (property.IsNamed("LastModifiedTime") && property.IsValueless())
			{
			    return FormatFileTime(m_time_m);
			}
			else
			    if (property.IsNamed("LastAccessedTime") && property.IsValueless())
			{
			    return FormatFileTime(m_time_a);
			}
			else
			    if (property.IsNamed("PreserveFileTime"))
			{
			    if (property.IsValueless() == true)
			    return m_doPreserveFileTime.ToString() ?? "";
			m_doPreserveFileTime = property.GetBooleanValue ();
			}
			else
			    return base.ApplyConfigProperty(property);

			return "";
		}


		/// <summary>
		/// Marks the action as interrupted only once, and later calls return at once. Loops that
		/// call CheckInterrupted then throw.
		/// </summary>
		internal override void RaiseInterrupt()
		{// synchronized
			lock (SyncLock)
			{
			    if (m_interrupted)
			    return;
				m_interrupted = true;
			    // Called from the thread that runs the action, it returns without waiting, because
			    // that thread cannot leave the transfer state while it is blocked here.
			    if (ReferenceEquals(((ExpectSession)this).GetActiveThread(), DictionaryHelper.CurrentThread()))
			        return;
			    DictionaryHelper.Commit(SyncLock);
			}

			// Outside the lock, waits until StartAction has put the state back after a receive or
			// send stops.
			while (IsTransferring())
			    ((ExpectSession)this).GetSyncLock();

		}

		private bool IsTransferring()
		{
			//synchronized
			lock (SyncLock)
			{
			    return m_state == STATE_RECEIVE || m_state == STATE_SEND;
			}
		}

		private void CheckInterrupted()
		{// synchronized
			lock (SyncLock)
			{
			    if (m_interrupted)
			    throw new PgpException(SecurityProvider.ProcessingError, "Interrupted.");
			}
		}

		/// <summary>
		/// Waits for the configured server response window.
		/// </summary>
		private void WaitResponseWindow()
		{
			// Example: m_responseWindow 100 gives 5 passes, 20 gives 1, and 19 gives none because
			// of integer division.
			for (var i = 0; i < m_responseWindow / 20; ++i)
			    ((ExpectSession)this).GetSyncLock();
		}

		/// <summary>
		/// Runs one action at a time. STATE_NONE interrupts, and a second action while one is
		/// running fails with code 143. A receive or send on a closed connection first connects
		/// through a nested STATE_DOWNLOAD action. Errors are stored with SetLastException and
		/// raised by ThrowPendingErrors after the state is put back.
		/// </summary>
		private void StartAction(int state)
		{
			// Read before the lock. The finally block puts this value back, normally STATE_NONE,
			// so the next action is accepted.
			int oldState = m_state;
			//synchronized
			lock (SyncLock)
			{
			    if (state == STATE_NONE)
			    {
			        RaiseInterrupt();
			        return;
			    }

			    if (m_state != STATE_NONE)
			        throw new PgpException(143, "Busy performing current action.");

			    // The nested call runs while m_state is still NONE, so it passes the busy check.
			    // The C# lock can be entered again by the same thread, so holding SyncLock here
			    // does not block it.
			    if (state != STATE_DOWNLOAD && state != STATE_BROWSE)
			        if (!IsConnected())
			            SetGssapiMechanisms(STATE_DOWNLOAD);

			    m_state = state;
				m_interrupted = false;
			}

			ResetSession();

			try
			{
				switch (state)
				{
			    case STATE_DOWNLOAD:
			        // Connecting drops any leftover scp channel before the base action runs.
			        CloseSessionChannel();
			        base.ResetForRekey();
			        ResetSession();
			        break;
			    case STATE_RECEIVE:
			        RunDownload();
			        break;
			    case STATE_SEND:
			        this.RunUpload();
			        break;
			    }
			}
			    catch (PgpException ex)
			{
			    SetLastException(ex);
			}
			    finally
			{
			    this.RestorePreviousThread();
			    //synchronized
				lock (SyncLock)
			    {
			        m_state = oldState;
			        ThrowPendingErrors();
			    }
			}
		}

		/// <summary>
		/// Opens the SCP command channel.
		/// </summary>
		private void OpenScp(string command)
		{
			CloseSessionChannel();

			// Example: OpenScp("-f /data/a.txt") closes any old channel and execs "scp -f
			// /data/a.txt" on a new session channel.
			m_sessionChannel = OpenChannelDefault("session");
			string scp_command = "scp " + command;
			LogInfo("SCP command: " + scp_command);
			RequestService(m_sessionChannel, "exec", scp_command);
			// Setting this after the request lets ReadResponse start waiting for records on the
			// new channel.
			m_isCommandExited = true;
		}

		/// <summary>
		/// Closes the SCP command channel.
		/// </summary>
		private void CloseScp()
		{
		    CloseSessionChannel();
		}

		/// <summary>
		/// Uploads the entries of localDir under remoteDir on the scp channel that is already open.
		/// Files that match pattern go through UploadFile. Subdirectories are sent only in
		/// recursive mode, wrapped in D and E records around a recursive call. Errors other than
		/// 1001 are reported for that entry and the loop moves on.
		/// </summary>
		private void UploadDirectory(string pattern, string localDir, string remoteDir)
		{
		    // An empty local directory means the current directory.
		    if (localDir.Equals(""))
		        localDir = ".";
		    FilePath localDirFile = null;
			string[] fileList;
		    try
		    {
		        localDirFile = (new FilePath(localDir)).GetAbsoluteFile();
		    }
		        catch (IOException ex)
		    {
		        String message = "Cannot open LocalFile: " + PgpException.GetMessage(ex);
		        ReportFailure(303, message, localDir, "", remoteDir);
		        return;
		    }


		    fileList = localDirFile.List();
		    // A null listing uploads nothing and reports nothing.
		    if (fileList == null)
		        return;
		    for (int i = 0; i < fileList.Length; i++)
		    {
		        string fileName = fileList[i];
		        // Checked before each entry, so an interrupt stops a large directory between
		        // files.
		        CheckInterrupted();
		        WaitForTimeout(STATE_DOWNLOAD);

		        string localFileName = AppendSeparator(localDir, LocalSeparator) + fileName;
		        string remoteFileName = AppendSeparator(remoteDir, ForwardSlash) + fileName;
		        try
		        {
		            // Plain files are matched against pattern; MatchesWithCase gets true when the
		            // local separator is not '/'.
		            FilePath localFile = new FilePath(localFileName);
					if (localFile.IsDirectory())
					{
					    if (m_doRecursively)
					    {
					        // NotifyFileStart receives the array, and the D record uses
					        // permissionResult[0] as it is after the call, so a value the callback
					        // stores there is what gets sent.
					        string [] permissionResult = {m_directoryPermission};

							NotifyFileStart(0, localFileName, "", remoteFileName, permissionResult);


					        // Example: permission 0700 and folder docs give "D0700 0 docs" plus a
					        // line feed. The "E" record after the recursive call closes the
					        // directory.
					        string scpD = "D" + permissionResult[0] + " 0 " + fileName + "\n";
					        WriteChannelDataBlocking(m_sessionChannel, StringHelper.FromHexString(scpD));

					        UploadDirectory(pattern, localFileName, remoteFileName);

					        string scpE = "E\n";
					        WriteChannelDataBlocking(m_sessionChannel, StringHelper.FromHexString(scpE));

					        NotifyFileEvent(0, localFileName, "", remoteFileName);
						}
					}
		            else if (WildcardMatcher.MatchesWithCase(fileName, pattern, (ForwardSlash != LocalSeparator)))
		                UploadFile(localFileName, remoteFileName);
		        }
		            catch (PgpException ex)
		        {
		            // Error 1001 means the server disconnected, so it ends the whole upload; other
		            // errors skip only this entry.
		            if (ex.GetErrorCode () == 1001)
		            {
		                throw ex;
		            }
		            else
		            {
		                ReportFailure(ex.GetErrorCode(), ex.GetErrorMessage(), localFileName, fileName, remoteDir);
		            }
		        }
		    }
		}

		/// <summary>
		/// Fails with 305 if the file does not exist and 303 if it cannot be opened. The stream is
		/// released in finally even when the upload throws.
		/// </summary>
		private void UploadFile(string localFile, string remoteFile)
		{
		    FilePath file = new FilePath(localFile);
		    if (!file.Exists())
		        throw new PgpException(305, "Could not open file \"" + localFile + "\".");


		    ByteStream2 oos = null;
		    try
		    {
		        oos = new FileInputStream(localFile);
		    }
		        catch (IOException ex)
		    {
		        String Message = "Cannot open LocalFile: " + PgpException.GetMessage(ex);
		        throw new PgpException(303, Message);
		    }


		    try
		    {
		        // Fills m_time_m and m_time_a before UploadFromStream builds the T record.
		        HandleFileTime(localFile, true);

		        // Example: remoteFile "/home/u/a.txt" gives the remote name "a.txt" and the
		        // directory "/home/u" for the records and events.
		        UploadFromStream(oos, localFile, ExtractFileName(remoteFile), ExtractDirectory(remoteFile), file.SizeInBytes);
		    }
		        finally
		    {
		        try	
		        {
		            oos.ou();
		        }
		            catch ( IOException ) {}
		    }
		}

		/// <summary>
		/// Sends one file. First an optional T record, then a C record with mode, size and name,
		/// each acknowledged through ReadResponse. Then filesize bytes from fis, a zero byte and a
		/// final acknowledgement. A PgpException triggers one flushing ReadResponse pass before it
		/// is thrown again.
		/// </summary>
		private void UploadFromStream(ByteStream2 fis, string localPath, string remoteName, string remoteDir, long filesize)
		{
		    string[] permissionResult = new string[]{m_permission};

		    NotifyFileStart(0, localPath, remoteName, remoteDir, permissionResult);

		    if (m_doPreserveFileTime == true)
		    {
		        // Example: m_time_m 100 and m_time_a 200 give "T100 0 200 0" and a line feed.
		        string scpTime = "T" + m_time_m.ToString() + " 0 " + m_time_a.ToString() + " 0\n";
		        WriteChannelDataBlocking(m_sessionChannel, StringHelper.FromHexString(scpTime));

		        string errorResult = ReadResponse();

		        // ReadResponse returns empty for a zero status byte; any text line instead is
		        // treated as a protocol error.
		        if (!IsEmpty(errorResult))
		        {
		            throw new PgpException(ErrorProtocol, "SCP protocol error. " + errorResult + ".");
		        }
		    }


		    // Example: mode 0600, size 1234 and name a.txt give "C0600 1234 a.txt" and a line
		    // feed.
		    String command = "C" + permissionResult[0] + " " + filesize.ToString() + " " + remoteName + "\n";
		    WriteChannelDataBlocking(m_sessionChannel, StringHelper.FromHexString(command));

		    String errorResult2 = ReadResponse();

		    if (!IsEmpty(errorResult2))
		    {
		        throw new PgpException(ErrorProtocol, "SCP protocol error. " + errorResult2 + ".");
		    }

		    try
		    {
		        Int64 readlen = 0;
		        WaitResponseWindow();
		        OnDataReceived(STATE_NONE);
		        while (readlen < filesize)
		        {
		            if (!IsConnected())
		            {
		                String Message = "Encountered error while waiting for packet: server disconnected.";
		                throw new PgpException(1001, Message);
		            }

		        // Waits for nothing and looks only at bytes already in m_msgBuffer, so a remote
		        // error line stops the upload partway through the file.
		        CheckRemoteError();

		        CheckInterrupted();

		        ThrowPendingErrors();

		        byte[] s = new byte[SshSessionBase.MaxVersionLineLength];
		        int writelen = fis.Read(s, 0, s.Length);
		        if (writelen < 0)
		            break;

		        WriteChannelData(m_sessionChannel, s, 0, writelen);
		        OnDataReceived(STATE_NONE);

		        readlen += writelen;

				// Gives one GetSyncLock pass only when the running total is an exact multiple of
				// 262144, for example at 262144 or 524288 bytes.
				if ((readlen % 262144) == 0)
					((ExpectSession)this).GetSyncLock();

		        byte[] bytesTransferred = StringHelper.CopyRange(s, 0, writelen);

   				// Example: 512 of 2048 bytes gives 25. A zero-size file reports -1 and is never
   				// divided by.
   				int percentComplete = -1;
   				if (filesize != 0) {
   				    double ratio = (double)readlen / (double)filesize;
   				    double percent = ratio * 100.0;
   				    percentComplete = (int)percent;
   				}

		        NotifyTransferProgress(STATE_NONE, localPath, remoteName, remoteDir, readlen, percentComplete, bytesTransferred);
		        }

		        NotifyFileEvent(STATE_NONE, localPath, remoteName, remoteDir);

		        // Data stream must be ended by '\0'
		        WriteChannelDataBlocking(m_sessionChannel, ZeroByte);
		        // Reads the remote acknowledgement after the file bytes and the zero byte; an
		        // error record found here is thrown.
		        ReadResponse();
			}
			    catch (IOException ex)
		    {
		        String Message = "Cannot read file: " + PgpException.GetMessage(ex);
		        throw new PgpException(305, Message);
		    }
			    catch (PgpException ex)
		    {
		        // flush makes ReadResponse do a single pass that picks up one pending record
		        // before the first error is thrown again. An error record found in that pass is
		        // thrown instead.
		        ReadResponse(true);
		        throw ex;
		    }
		}

		/// <summary>
		/// Checks the remote and local settings, then picks one of three upload modes: the upload
		/// stream, a local directory or wildcard pattern, or one local file. The scp channel opened
		/// for the chosen mode is closed in finally.
		/// </summary>
		private void RunUpload()
		{// synchronized
			lock (SyncLock)
			{
			    if (IsEmpty(m_fileName) && IsEmpty(sourceDir))
			    {
			        String Message = "You must set RemoteFile or RemotePath before attempting a download or upload.";
			        throw new PgpException(ErrorMissingPath, Message);
			    }
			    if (m_uploadStream == null && IsEmpty(targetDir))
			    {
			        String Message = "You must set LocalFile or UploadStream before attempting to upload.";
			        throw new PgpException(ErrorMissingPath, Message);
			    }

			    // Example: sourceDir "/home/u" and m_fileName "a.txt" give "/home/u/a.txt";
			    // AppendSeparator leaves a path that already ends in a slash as it is.
			    String remoteFullName = AppendSeparator(sourceDir, ForwardSlash) + m_fileName;
			    bool isFileMode = false;
			    // Example: with preserve time and recursive both set the options are "-tpr "; with
			    // neither set they are "-t ".
			    String encOptions = "-t" + (m_doPreserveFileTime ? "p" : "") + (m_doRecursively ? "r " : " ");

			    try
			    {
			    	if (m_uploadStream != null)
			    	{
						this.OpenScp(encOptions + QuotePath(remoteFullName));

						try
						{
							long lengthInBytes = 0;
							try
							{
								// The value from op() is sent as the size in the C record.
								lengthInBytes = m_uploadStream.op();
							}
							catch (IOException ex)
							{
								String Message = "Cannot read file: " + PgpException.GetMessage(ex);
								throw new PgpException(305, Message);
							}

							// An empty path does not exist, so with PreserveFileTime the current
							// time is sent.
							HandleFileTime("", true);
							UploadFromStream(m_uploadStream, "", ExtractFileName(remoteFullName),
								ExtractDirectory(remoteFullName), lengthInBytes);

							return;
						}
						finally
						{
							// The upload stream is released only when closeStreamAfterTransfer is
							// set.
							if (closeStreamAfterTransfer)
							{
								try
								{
									m_uploadStream.ou();
								}
								catch (IOException)
								{
								}
							}
						}
			    	}

			    	else
			    	{
			            string localSource = "";
			            string remoteDest = "*";

			            // Example: targetDir "C:\docs\*.txt" uploads from "C:\docs" with pattern
			            // "*.txt"; a plain directory keeps the starting pattern "*".
			            if (ContainsWildcard(targetDir))
			            {
			                isFileMode = true;
			                localSource = ExtractDirectory(targetDir);
			                remoteDest = ExtractFileName(targetDir);
			            }
			            else
			            {
			                FilePath file = new FilePath(targetDir);
			                if (file.IsDirectory())
			                {
			                    isFileMode = true;
			                    localSource = targetDir;
			                }
			            }

			            if (isFileMode)
			            {
			                // In directory mode the remote file name is dropped: "/home/u/x"
			                // becomes "/home/u", and the scp target becomes "/home/u/".
			                remoteFullName = ExtractDirectory(remoteFullName);

			                this.OpenScp(encOptions + QuotePath(AppendSeparator(remoteFullName, ForwardSlash)));
			                UploadDirectory(remoteDest, localSource, remoteFullName);
			                return;
			            }

			            this.OpenScp(encOptions + QuotePath(remoteFullName));
			            UploadFile(targetDir, remoteFullName);
			    	}
				}
			    finally
			    {
			        CloseScp();
			    }
			}
		}

		/// <summary>
		/// Runs scp as the sending side and handles its records in a loop: T sets file times, D
		/// enters a directory, E leaves one and C receives a file. Each record is acknowledged with
		/// a zero byte. The loop ends when the channel reaches EOF or closes, or when the
		/// connection drops.
		/// </summary>
		private void RunDownload()
		{// synchronized
			lock (SyncLock)
			{
			    if (m_downloadStream == null && IsEmpty(targetDir))
			    {
			        String Message = "You must set LocalFile or DownloadStream before attempting to download.";
			        throw new PgpException(ErrorMissingPath, Message);
			    }
			    if (IsEmpty(m_fileName) && IsEmpty(sourceDir))
			    {
			        String Message = "You must set RemoteFile or RemotePath before attempting a download or upload.";
			        throw new PgpException(ErrorMissingPath, Message);
			    }

			    String remoteFullName = AppendSeparator(sourceDir, ForwardSlash) + m_fileName;
			    String encOptions = "-f" + (m_doPreserveFileTime ? "p" : "") + (m_doRecursively ? "r " : " ");
			    // Recursive or wildcard downloads can produce many files, so several per-file
			    // errors are reported and skipped rather than thrown.
			    bool overWriteForce = m_doRecursively || ContainsWildcard(remoteFullName);

			    this.OpenScp(encOptions + QuotePath(remoteFullName));

				// Raises any error left from earlier before the first acknowledgement tells the
				// remote side to start sending.
				HandleError(LastError, "", "", "", false);

			    WriteChannelDataBlocking(m_sessionChannel, ZeroByte);
			    try
			    {
				    ObjectList currentDirectory = new ObjectList();
				    while (IsConnected() && m_isCommandExited)
				    {
				        m_transferredRemoteDir = "";
				        m_targetFilename = "";
				        m_transferredFileName = "";
				        m_transferredFileSize = -1;
						m_bTransferring = false;
				        m_receivedBytes = 0;
				        LastError = null;

				        string token = "";
				        bool closeStream;
				        while (IsEmpty(token) && m_isCommandExited)
				        {
							try
							{
								token = ReadResponse();
							}
							catch (PgpException ex)
							{
								// & binds before &&, so the error is only reported, not thrown,
								// when IgnoreWarning and overWriteForce are both true and the code
								// is ErrorRemote.
								HandleError(ex, "", "", "", m_ignoreWarning & overWriteForce && ex.GetErrorCode() == ErrorRemote);
							}
				        }
				        // When the channel ended during the wait, one flushing pass reads any
				        // final record and then the loop stops.
				        if (!m_isCommandExited)
				        {
							try
							{
				            	ReadResponse(true);
							}
							catch (PgpException ex)
							{
								HandleError(ex, "", "", "", m_ignoreWarning & overWriteForce && ex.GetErrorCode() == ErrorRemote);
							}

							break;
						}

				        HandleError(LastError, "", "", "", false);

				        if (token.StartsWith ("T", System.StringComparison.Ordinal))
				        {
				            // STATE_DOWNLOAD is 1 here, so the T letter is skipped. Example: in
				            // "T100 0 200 0", 100 sets m_time_m. The next "0" sets m_time_a to 0,
				            // which still counts as unset, so "200" replaces it, and the last "0"
				            // breaks out of the loop.
				            PathQuery result = new PathQuery(StringHelper.Substring(token, STATE_DOWNLOAD), " ", false);

				            m_time_a = 0;
				            m_time_m = 0;

				            while (result.HasMoreTokens())
				            {
				                string r =  result.NextToken();
				                if (r.Trim().Length == 0)
				                    continue;

				                try
				                {
				                    if (m_time_m == 0)
				                        m_time_m = int.Parse(r);
				                    else if (m_time_a == 0)
				                        m_time_a = int.Parse(r);
				                    else
				                        break;
				                }
				                catch (Exception)
				                {
				                }
				            }
				            WriteChannelDataBlocking(m_sessionChannel, ZeroByte);
				        }
				        else if (token.StartsWith ("E", System.StringComparison.Ordinal))
				        {
				            // E closes the innermost directory: its event names the path that
				            // still includes that directory, and then the directory is removed
				            // from the list.
				            m_transferredRemoteDir = BuildPath(ExtractDirectory(remoteFullName), currentDirectory, ForwardSlash);
				            m_targetFilename = BuildPath(targetDir, currentDirectory, LocalSeparator);

				            NotifyFileEvent(STATE_DOWNLOAD, m_targetFilename, "", m_transferredRemoteDir);
				            currentDirectory.RemoveIndex(currentDirectory.GetCount() - 1);
				            WriteChannelDataBlocking(m_sessionChannel, ZeroByte);
				        }
				        else
				        {
				            string line = token.Trim();
				            // Example: "C0644 12 a.txt" gives permission 0644 from index 1 up to
				            // the first space, size 12 and name a.txt; D records use the same
				            // layout.
				            int spaceIndex = line.IndexOf(' ');

				            string permission = StringHelper.Substring(line, 1, spaceIndex);
				            string rest = StringHelper.Substring(line, spaceIndex + 1);

				            spaceIndex = rest.IndexOf(' ');
				            Int64 filesize = StringHelper.ParseInt64(StringHelper.Substring(rest, 0, spaceIndex), 10);

				            string filename = StringHelper.Substring(rest, spaceIndex + 1);

				            // A name that is empty, "." or "..", or that holds any separator, is
				            // raised as ErrorProtocol, so each received name stays one component
				            // under the target directory.
				            if ((token.StartsWith ("D", System.StringComparison.Ordinal) || token.StartsWith ("C", System.StringComparison.Ordinal))
				                && !IsPlainFileName(filename))
				            {
				                String Message = "SCP protocol error. Unexpected file name: " + filename;
				                HandleError(new PgpException(ErrorProtocol, Message), "", "", "", false);
				                continue;
				            }

				            if (token.StartsWith ("D", System.StringComparison.Ordinal))
				            {
				                // Example: targetDir "out" with directories a then b gives
				                // "out/a/b/" when the local separator is '/'. The directory is
				                // created before the zero byte asks for its contents.
				                currentDirectory.Add(filename);
				                m_transferredRemoteDir = BuildPath(ExtractDirectory(remoteFullName), currentDirectory, ForwardSlash);
				                m_targetFilename = BuildPath(targetDir, currentDirectory, LocalSeparator);

				                // The received mode replaces the DirectoryPermissions value.
				                m_directoryPermission = permission;

				                NotifyFileStart(1, m_targetFilename, "", m_transferredRemoteDir, new []{permission});

				                FilePath dir = new FilePath(m_targetFilename);
				                dir.CreateDirectories();
				                WriteChannelDataBlocking(m_sessionChannel, ZeroByte);

				                continue;
				            }
				            else if (token.StartsWith ("C", System.StringComparison.Ordinal))
				            {
				                m_transferredRemoteDir = BuildPath(ExtractDirectory(remoteFullName), currentDirectory, ForwardSlash);
				                m_transferredFileName = filename;

				                bool isDirectory = false;
				                // Single-file download: targetDir is the file to write, unless it
				                // names an existing directory; then the received name is added to
				                // it.
				                if (!overWriteForce)
				                {
				                    m_targetFilename = targetDir;
				                    isDirectory = (new FilePath(m_targetFilename)).IsDirectory();
				                }

				                if (overWriteForce | isDirectory)
				                    m_targetFilename = BuildPath(targetDir, currentDirectory, LocalSeparator) + m_transferredFileName;

				                NotifyFileStart(1, m_targetFilename, m_transferredFileName, m_transferredRemoteDir, new []{permission});

				                m_transferredFileSize = filesize;

				                // Save permission
				                m_permission = permission;
				            }
				            else
				            {
				                // Any other record letter is a protocol error, and the text after
				                // the letter becomes the message.
				                String Message = "SCP protocol error. " + StringHelper.Substring(token, STATE_DOWNLOAD);
				                HandleError(new PgpException(ErrorProtocol, Message), "", "", "", false);
				                continue;
				            }

							CheckInterrupted();

				            closeStream = false;

				            // A caller's download stream is used before any file at
				            // m_targetFilename.
				            m_oos = m_downloadStream;
				            if (m_oos == null)
				            {
				                FilePath file = new FilePath(m_targetFilename);
				                // With Overwrite off an existing file is left alone. The error is
				                // reported or thrown depending on overWriteForce, and SendError
				                // sends a refusal for this file.
				                if (!m_isOverwrite && file.Exists())
				                {
				                    String Message = "Cannot download file: LocalFile exists and Overwrite is set to false.";
				                    HandleError(new PgpException(ErrorFileExists, Message), m_targetFilename,
				                                m_transferredFileName, m_transferredRemoteDir, overWriteForce);
				                    SendError(Message);
				                    continue;
				                }

				                try
				                {
				                    m_oos = new FileOutputStream(m_targetFilename, !m_isOverwrite);
				                }
				                    catch (IOException ex)
				                {
				                    String Message = "Cannot create file: " + PgpException.GetMessage(ex);
				                    HandleError(new PgpException(306, Message), "", "", "", overWriteForce);
				                    SendError(Message);
				                    continue;
				                }
				                closeStream = true;
				            }

				            try
				            {
								m_bTransferring = true;
				                // This zero byte asks for the file content. OnChannelData writes
				                // it and clears m_bTransferring once the announced size has
				                // arrived.
				                WriteChannelDataBlocking(m_sessionChannel, ZeroByte);

				                while (m_bTransferring && LastError == null)
				                {
				                    ((ExpectSession)this).GetSyncLock();
				                    if (!IsConnected())
				                    {
				                        String Message = "Encountered error while waiting for packet: server disconnected.";
				                        throw new PgpException(1001, Message);
				                    }
									CheckInterrupted();	// interrupted?

				                    // A write error set by OnChannelData ends the wait; it is
				                    // reported when overWriteForce is set and thrown otherwise.
				                    if (HandleError(LastError, m_targetFilename, m_transferredFileName, m_transferredRemoteDir, overWriteForce))
				                        break;
				                }

				                // Downloaded data stream must ended by '\0'
				                WriteChannelDataBlocking(m_sessionChannel, ZeroByte);

				                NotifyFileEvent(STATE_DOWNLOAD, m_targetFilename, m_transferredFileName, m_transferredRemoteDir);
				            }
				                catch (PgpException ex)
				            {
				                // Errors during the receive are kept in LastError for the checks
				                // after cleanup.
				                LastError = ex;
				            }
				                finally
				            {
				                m_bTransferring = false;
				                // The output stream always gets hA(), but ou() only when this
				                // method opened the file itself.
				                if (m_oos != null)
				                {
				                    try
				                    {
				                        m_oos.hA();
				                    }
				                        catch (IOException)
				                    {
				                    }
				                    if (closeStream)
				                    {
				                        try
				                        {
				                            m_oos.ou();
				                        }
				                            catch (IOException)
				                        {
				                        }
				                    }
				                    m_oos = null;
				                }
				            }


				            HandleFileTime(m_targetFilename, false);

				            // Codes 201 and 301 end the download by being thrown; other errors are
				            // cleared at the top of the next record.
				            if (LastError != null && (LastError.GetErrorCode () == 201 || LastError.GetErrorCode () == 301))
				            {
				                throw LastError;
				            }
				        }
				    }
				    if (m_downloadStream != null && closeStreamAfterTransfer)
				    {
				        try
				        {
				            m_downloadStream.ou();
				        }
				            catch (IOException)
				        {
						}
			    	}
				}
				finally
				{
            		CloseScp();
            	}
			}
		}

		/// <summary>
		/// Close failures are ignored and the field is always cleared, so OpenScp starts from a
		/// clear state.
		/// </summary>
		private void CloseSessionChannel()
		{
			try
			{
			    if (m_sessionChannel != null)
			        CloseChannelNow(m_sessionChannel);
			}
				catch (Exception)
			{
			}
				finally
			{
			    m_sessionChannel = null;
			}
		}

		/// <summary>
		/// Builds a refusal record: STATE_DOWNLOAD, whose value is 1, then the message and a line
		/// feed. ReadResponse maps the same leading value to ErrorRemote.
		/// </summary>
		private void SendError(string message)
		{
			ByteBuffer2 buffer = new ByteBuffer2();

			buffer.Append(STATE_DOWNLOAD);
			buffer.Append(message);
			buffer.Append(SecurityProvider.LineFeedBytes);

			WriteChannelDataBlocking(m_sessionChannel, buffer.ToByteArray());
		}

		private string ReadResponse()
		{
		    return ReadResponse(false);
		}


		/// <summary>
		/// Takes one record from m_msgBuffer, waiting through GetSyncLock until a record is
		/// complete. A zero byte is an acknowledgement and returns empty. A leading 1 or 2 up to
		/// the line feed is thrown as ErrorRemote or ErrorProtocol, and other text up to the line
		/// feed is returned. With flush it makes one pass only; otherwise it loops while
		/// m_isCommandExited is true and throws 1001 if the connection drops.
		/// </summary>
		private string ReadResponse(bool flush)
		{
		    string result = "";
		    while (m_isCommandExited || flush)
		    {
		        lock (SyncLock)
		        {
				    ((ExpectSession)this).GetSyncLock();

		            if (m_msgBuffer.GetLength() > 0)
		            {
		                int end = -1;
		                if (m_msgBuffer.GetByte(0) == 0)
		                {
		                    m_msgBuffer.Remove(0, 1);
		                    break;
		                }
		                else if (m_msgBuffer.GetByte(0) == 1 || m_msgBuffer.GetByte(0) == 2)
		                {
		                    end = m_msgBuffer.IndexOf(SecurityProvider.LineFeedBytes);
		                    // end > 0 waits for a complete line, so an error record that is still
		                    // incomplete stays in the buffer for the next pass.
		                    if (end > 0)
		                    {
		                        string message = StringHelper.ToText(m_msgBuffer.Slice(1, end));
		                        // Example: the byte 1, then "no such file" and a line feed, throws
		                        // ErrorRemote with the message "no such file".
		                        int code = m_msgBuffer.GetByte(0) == 1 ? ErrorRemote : ErrorProtocol;

		                        m_msgBuffer.Remove(0, end + 1);
		                        throw new PgpException(code, message);
		                    }
		                }
		                else
		                {
		                    end = m_msgBuffer.IndexOf(SecurityProvider.LineFeedBytes);
		                    if (end > 0)
		                    {
		                        result = StringHelper.ToText(m_msgBuffer.Slice(0, end));
		                        m_msgBuffer.Remove(0, end + 1);
		                        break;
		                    }
		                }
		            }
		        }

		        if (flush)
		            return result;

		        if (!IsConnected())
		        {
		            String Message = "Encountered error while waiting for packet: server disconnected.";
		            throw new PgpException(1001, Message);
		        }
		    }
		    return result;
		}


		/// <summary>
		/// Just gets and throws exception from the Scp Output stream
		/// </summary>
		private void CheckRemoteError()
		{
			// A version of ReadResponse that does not wait, used by the upload loop. It drops an
			// acknowledgement or a text line, throws for a complete error record, and leaves
			// incomplete records in place.
			if (m_msgBuffer.GetLength() > 0)
			{
				int end = -1;
				if (m_msgBuffer.GetByte (0) == 0)
				{
				    m_msgBuffer.Remove (0, 1);
				    return;
				}
				else if (m_msgBuffer.GetByte(0) == 1 || m_msgBuffer.GetByte (0) == 2)
				{
				    end = m_msgBuffer.IndexOf (SecurityProvider.LineFeedBytes);
				    if (end > 0)
				    {
					        string message = StringHelper.ToText (m_msgBuffer.Slice (1, end));
					        int code = m_msgBuffer.GetByte (0) == 1 ? ErrorRemote : ErrorProtocol;

				        m_msgBuffer.Remove(0, end + 1);
				        throw new PgpException(code, message);
				    }
				}
				else
				{
				    end = m_msgBuffer.IndexOf (SecurityProvider.LineFeedBytes);
				    if (end > 0)
				    {
				        m_msgBuffer.Remove (0, end + 1);
				    }
				}
			}
		}

		/// <summary>
		/// Returns false for a null error. A non-null error is reported to the callback and returns
		/// true when report is set, and is thrown otherwise.
		/// </summary>
		private bool HandleError(PgpException error, string localPath, string remoteName, string remoteDir, bool report)
		{
		    if (error != null)
		    {
		        if (report)
		        {
		            ReportFailure(error.GetErrorCode(), error.GetErrorMessage(), localPath, remoteName, remoteDir);
		        }
		        else
		        {
		            throw error;
		        }
		        return true;
		    }
		    return false;
		}

		/// <summary>
		/// Gets the formatted time.
		/// seconds = the number of seconds since GMT 1970/01/01.
		/// </summary>
		private String FormatFileTime(int seconds)
		{
		    // The seconds are widened to long before being multiplied by 1000, so large values do
		    // not overflow int.
		    long realDate = ((long) seconds) * 1000L;
		    SyndicationDate date = new SyndicationDate(realDate);
		    return date.FormatUtc("MM/dd/yyyy HH:mm:ss");
		}

		/// <summary>
		/// read is true if Getting time of the target file.
		/// read is false if Setting time to the target file.
		/// </summary>
		private void HandleFileTime(string path, bool read)
		{
		    if (read)
		    {
		        // For a read, both times start at 0 and stay 0 unless PreserveFileTime is set.
		        // Then both take the modification time in seconds, or the current time when the
		        // path does not exist.
		        m_time_a = m_time_m = 0;

		        if (m_doPreserveFileTime == true)
		        {
		            if ((new FilePath(path)).Exists ())
		            {
					    FilePath f = new FilePath (path);
		                m_time_m = (int) (f.LastModified ()/1000);
		                m_time_a = m_time_m;
		            }
		            else
		            {
		                m_time_m = (int) (new SyndicationDate ().GetUtcUnixMilliseconds ()/1000);
		                m_time_a = m_time_m;
		            }
		        }
		    }
		    else
		    {
				// For a write, only the modification time is applied; a failure is reported as
				// ErrorSetTime through the callback rather than thrown.
				try
				{
			        if (m_doPreserveFileTime == true)
			        {
			            long realDate = ((long) m_time_m) * 1000L;
			            new FilePath (path).SetLastModified (realDate);
			        }
				}
				    catch (Exception)
				{
					WriteTokenCode(ScpTransfer.ErrorSetTime, "Failed to set the file time.(file:" + path + ")");
				}
		    }
		}

		protected internal override void OnChannelData(SshChannel channel, ByteBuffer4 packet)
		{
		    byte[] buf = packet.ReadLengthPrefixed();

		    // Bytes count as file content only while receiving with m_bTransferring set; all other
		    // bytes are protocol data for m_msgBuffer.
		    if (m_state == STATE_RECEIVE && m_bTransferring)
		    {
		        try
		        {
		            // Limits the write to the bytes still owed. Example: size 10 with 8 bytes
		            // received and a 3-byte packet writes 2 bytes; the extra byte is neither
		            // written nor buffered.
		            int length = (int) Math.Min(m_transferredFileSize - m_receivedBytes, buf.Length);
		            m_receivedBytes += length;

		            if (m_oos != null)
		                m_oos.bJ(buf, 0, length);

		            byte []bytesTransferred = StringHelper.CopyRange(buf, 0, length);

		            int percentComplete = -1;
		            if (m_transferredFileSize != 0)
		            {
						double ratio = (double) m_receivedBytes / (double) m_transferredFileSize;
						double percent = ratio * 100.0;
						percentComplete = (int) percent;
					}


		            NotifyTransferProgress(STATE_DOWNLOAD, m_targetFilename, m_transferredFileName, m_transferredRemoteDir,
		                         m_receivedBytes, percentComplete, bytesTransferred);

		            // Reaching the announced size releases the wait loop in RunDownload.
		            if (m_receivedBytes >= m_transferredFileSize)
		                m_bTransferring = false;
		        }
		            catch (IOException ex)
		        {
		            String Message = "Cannot write LocalFile: " + PgpException.GetMessage(ex);
		            // A write failure is stored for RunDownload's wait loop, which then reports or
		            // throws it.
		            LastError = new PgpException(304, Message);
		            m_bTransferring = false;
		        }
		    }
		    else
		    {
		        if (buf.Length > 0)
		            m_msgBuffer.Append(buf);
		    }
		}

		private static bool IsEmpty (String str)
		{
		    return str == null || !(str.Length > 0);
		}

		private static bool IsPlainFileName (string name)
		{
		    if (IsEmpty(name) || name.Equals(".") || name.Equals(".."))
		        return false;
		    return name.IndexOf('/') < 0 && name.IndexOf('\\') < 0 && name.IndexOf(LocalSeparator) < 0;
		}

		/// <summary>
		/// Example: "out", the list a, b and '/' give "out/a/b/"; an empty base gives "a/b/".
		/// </summary>
		private static string BuildPath (string localPath, ObjectList remoteList, char pst)
		{
		    localPath = AppendSeparator(localPath, pst);
		    for (int i = 0; i < remoteList.GetCount(); i++)
		    {
		        localPath += ((string) remoteList.Get(i)) + pst;
		    }

		    return localPath;
		}

		/// <summary>
		/// Empty input stays empty. A path ending in the local separator or '/' is returned as it
		/// is; otherwise pst is added, so "dir" with '/' gives "dir/".
		/// </summary>
		private static string AppendSeparator(string p, char pst)
		{
		    if (IsEmpty(p))
		        return "";
		    char last = p[p.Length - 1];
			if (last == LocalSeparator || last == '/')
		        return p;
		    return p + pst;
		}

		/// <summary>
		/// Example: /my dir/a is returned wrapped in double quotes. A path with no space or
		/// backslash, or one already in quotes, is returned unchanged.
		/// </summary>
		private static string QuotePath(string path)
		{
		    if (IsEmpty(path))
		        return path;
		    if (path[0] == '"' && path[path.Length - 1] == '"')
		        return path;
		    if (path.IndexOf(' ') < 0 && path.IndexOf('\\') < 0)
		        return path;

		    return "\"" + path + "\"";
		}

		/// <summary>
		/// Tests whether the path contains a wildcard character.
		/// </summary>
		public static bool ContainsWildcard(String path)
		{
		    for (int p = 0; p < path.Length; p++)
		    {
		        char c = path[p];
		        // '<' counts as a wildcard here as well as ? and *.
		        if (c == '?' || c == '*' || c == '<')
		            return true;
		    }
		    return false;
		}

		/// <summary>
		/// Returns the later of the last backslash and the last slash, or -1 when the path has
		/// neither.
		/// </summary>
		private static int LastSeparatorIndex(String path)
		{
		    int len1 = path.LastIndexOf('\\');
		    int len2 = path.LastIndexOf('/');

		    if (len1 > len2)
		        len2 = len1;

		    return len2;
		}

		/// <summary>
		/// Example: "/a" gives "/". "C:\x" gives "C:\", so a drive root keeps its separator.
		/// "dir/f" gives "dir", and a name without separators gives empty.
		/// </summary>
		private static string ExtractDirectory(String str)
		{
		    int len = LastSeparatorIndex(str);
		    if (len == 0)
		        return StringHelper.Substring(str, 0, 1);
		    if (len == -1)
		        return "";
		    if (len > 1 && str[len - 1] == ':')
		        return StringHelper.Substring(str, 0, len + 1);

		    return StringHelper.Substring(str, 0, len);
		}

		private static string ExtractFileName(String str)
		{
		    // Example: "dir/a.txt" gives "a.txt". A trailing separator gives empty, and with no
		    // separator the input is returned.
		    int len = LastSeparatorIndex(str);
		    if (len == -1)
		        return str;
		    return StringHelper.Substring(str, len + 1);
		}



		protected internal override void OnChannelEof(SshChannel channel)
		{
		    // Only the scp channel counts; EOF or close on any other channel leaves the waits
		    // running.
		    if (channel == m_sessionChannel)
		        m_isCommandExited = false;
		}

		protected internal override void OnChannelClosed(SshChannel channel)
		{
		    if (channel == m_sessionChannel)
		        m_isCommandExited = false;
		}

		public override void OnConnectionStateChanged(int code, string message)
		{
		    if (m_resultCallback == null)
		        return;
		    m_resultCallback.WriteBaseCodeD (code, message);
		}

		public override void OnConnectionMessage(string host, int port, string message, string detail)
		{
		    if (m_resultCallback == null)
		        return;
		    m_resultCallback.WriteBaseEntryD (host, port, message);
		}

		public override void OnDisconnectionComplete(int code, string message)
		{
		    if (m_resultCallback == null)
		        return;
		    m_resultCallback.WriteBaseValueD(code, message);
		}

		public void NotifyFileEvent(int code, String localPath, String remoteName, String remoteDir)
		{
		    if (m_resultCallback == null)
		        return;
		    m_resultCallback.WriteBaseTagD(code, localPath, remoteName, remoteDir);
		}

		/// <summary>
		/// Status messages go to ReportFailure with empty paths, so HandleFileTime and reports from
		/// the base class reach the same callback method.
		/// </summary>
		public override void WriteTokenCode(int code, String message)
		{
		    ReportFailure(code, message, "", "", "");
		}

		public void ReportFailure(int code, String message, String localPath, String remoteName, String remoteDir)
		{
		    if (m_resultCallback == null)
		        return;
		    m_resultCallback.WriteBaseRecordD (code, message, localPath, remoteName, remoteDir);
		}

		public void  NotifyFileStart(int code, string localPath, string remoteName, string remoteDir, string[] permission)
		{
		    if (m_resultCallback == null)
		        return;
		    m_resultCallback.WriteBaseListD (code, localPath, remoteName, remoteDir, permission);
		}

		public void  NotifyTransferProgress(int code, string localPath, string remoteName, string remoteDir, long bytes, int percent, byte[] data)
		{
		    if (m_resultCallback == null)
		        return;
		    m_resultCallback.WriteBaseBufferD (code, localPath, remoteName, remoteDir, bytes, percent, data);
		}


		/// <summary>
		/// The single zero byte sent as the SCP acknowledgement and as the end marker after file
		/// data.
		/// </summary>
		private static byte[] ZeroByte =
		{
		0
		};
		private static char LocalSeparator = FilePath.DirSeparatorChar;


	}
}
