/*
 * Sends an AS3 message over an FTP session and reads back the partner's MDN, building on the AS2
 * sender base. A single FtpClientSession, created in the constructor and rebuilt by Reset, carries
 * every transfer, and most members just read or set its values. SetAuthorizationString writes the
 * outgoing headers and body to a local .as3 file, connects when needed, and uploads that file
 * under the given remote name. ApplyConfig points the session at a remote file and a local
 * .as3-mdn path, then reads that local file and hands its bytes to ParseMdn. Progress and session
 * events reach the handler only when it implements IFrameWriter; otherwise they are dropped.
 */
using System;

namespace Ixvazo
{
	/// <summary>
	/// Holds the AS2 implementation of AS3Transport.Receiver
	/// </summary>
	internal sealed class As3Receiver : As2Sender, IEntryNotifier, IBaseWriter2
	{
		/// <summary>
		/// The FTP session behind every transfer and accessor. Reset replaces it with a new object,
		/// so settings made on the old session do not carry over.
		/// </summary>
		private FtpClientSession					session;
		/// <summary>
		/// Set only when the constructor's handler implements IFrameWriter; while it is null, every
		/// forwarding method below drops its event.
		/// </summary>
		private IFrameWriter					frameWriter;
		/// <summary>
		/// While false, GetRecordFile passes through to the session; Reset sets it back to false.
		/// </summary>
		private bool				postDisabled;
		/// <summary>
		/// When true, SetAuthorizationString computes a total size and raises start, per-chunk and
		/// end progress events.
		/// </summary>
		private bool         calculatePercentDone;
		/// <summary>
		/// Chooses whether SetAuthorizationString connects before writing the temporary .as3 file
		/// (false) or after it (true). In both cases it connects only if the session is not already
		/// connected.
		/// </summary>
		private bool         logonAfterProcessing;

		/// <summary>
		/// The base receives a NullAs3Notifier rather than handler, so handler's only role here is
		/// as an optional IFrameWriter. Exceptions from the session setters are swallowed so that a
		/// failing setter does not stop construction.
		/// </summary>
		public As3Receiver(object handler, object syncLock) : base(new NullAs3Notifier(), syncLock)
		{
			SetAs2Version("1.0");

			session = new FtpClientSession(this, syncLock);
			try 
			{
				session.SetTransferType(2);
				session.SetConnectionMode(3);
				// Runs after session is assigned, so the overriding SetTimeoutSeconds reaches the
				// new session instead of stopping at its null check.
				SetTimeoutSeconds(((ExpectSession)this).TimeoutSeconds);
			}
			catch(System.Exception)
			{
			}

			if(handler is IFrameWriter)
			{
				frameWriter = (IFrameWriter)handler;
			}
		}

		

		/// <summary>
		/// Unhandled names go to the session. Reading LogFilename returns GetUserAgent(), which
		/// gives the message log's file name.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			// A valueless property is a read and returns the current value as text. A property
			// with a value is a write and falls through to return an empty string. LogOptions and
			// LogDebug go to the base, and any other name goes to the session, whose result is
			// returned as is.
			if(property.IsNamed("LogFilename"))
			{
				if(property.IsValueless())
				{
					return GetUserAgent(); 
				}
				SetLogFileName(property.GetRawValue()); 
			}
			else if(property.IsNamed("CalculateProcessingPercentDone"))
			{
				if(property.IsValueless())
				{
					// bool.ToString yields "True" or "False", the same strings that the
					// LogonAfterProcessing branch builds by hand.
					return calculatePercentDone.ToString() ?? "";
				}
				calculatePercentDone = property.GetBooleanValue();
			}
			else if(property.IsNamed("LogonAfterProcessing"))
			{
				if(property.IsValueless())
				{
					if(!logonAfterProcessing)
						return "False";
					else
						return "True";
				}
				logonAfterProcessing = property.GetBooleanValue();
			}
			else if(property.IsNamed("Timeout"))
			{
				if(property.IsValueless())
				{
					// For example, writing 60 sets 60 seconds on the session, and a later
					// valueless read returns "60".
					return session.GetTimeoutSeconds().ToString() ?? "";
				}

				session.SetTimeoutSeconds(property.GetIntValue());
			}
			else if(property.IsNamed("MaskSensitive"))
			{
				if(property.IsValueless())
				{
					// A read reports session.IsTransportEncrypted, while a write sets the
					// session's mask flag; the two go through different session members.
					return session.IsTransportEncrypted().ToString() ?? "";
				}

				session.SetMaskSensitive(property.GetBooleanValue());
			}
			else if(property.IsNamed("LogOptions"))
			{
				return base.ApplyConfigProperty(property);
			}
			else if(property.IsNamed("LogDebug"))
			{
				return base.ApplyConfigProperty(property);
			}
			else
			{
				return session.ApplyConfigProperty(property);}

			// Reached only after a write to one of the names handled above.
			return "";
		}

		protected internal override void InitStandardHeaders()
		{
			// The three AS3 header names are assigned before the base call, so
			// base.InitStandardHeaders runs with them in place.
			this.As2FromHeaderName = "AS3-From";
			As2ToHeaderName = "AS3-To";
			As2VersionHeaderName = "AS3-Version";
			base.InitStandardHeaders();
		}


		/// <summary>
		/// Points the session at remoteFile and at a local .as3-mdn path from the message log,
		/// connecting first if needed, then reads that local file whole and passes its bytes to
		/// ParseMdn. An empty remoteFile throws error 901 before the session is touched, and a read
		/// failure becomes error 902.
		/// </summary>
		public void ApplyConfig(string remoteFile)
		{
			if(remoteFile.Equals(""))
			{
				throw new PgpException(901, "You must specify a filename.");
			}

			session.SetRemoteFile(remoteFile);
			if(!session.IsConnected())
			{
				session.Connect();
			}

			// Without a log directory the log file name is cleared; with one, a log file is
			// created unless one exists already.
			if(messageLog.IsDirectoryEmpty())
			{
				messageLog.Reset();
			}
			else
			{
				if(!messageLog.HasPath())
				{
					messageLog.CreateLogFile();
				}
			}
			// The local path comes from the message log, so it reflects whichever log state was
			// chosen just above.
			string mdnFile = messageLog.GetLogPath(".as3-mdn");
            
			session.SetFileName(mdnFile);
			session.GetAbsoluteTimeout();
            
			byte[] data = null;
			FileInputStream stream = null; 
			
			//dispose of the file stream immediately so there is as little contention on the file as possible
			try
			{
				FilePath file = new FilePath(mdnFile);
				stream = new FileInputStream(file);

				// The buffer is sized from the file length, so a 2048-byte file yields a 2048-byte
				// array.
				data = new byte[(int)file.Length];
				stream.Read(data, 0, data.Length);

				if(!messageLog.HasPath())
				{
					// Without a log path, the local .as3-mdn copy is not kept after it has been
					// read.
					new FilePath(mdnFile).Delete();
				}
			}
			catch(System.IO.IOException)
			{
				throw new PgpException(902, "Could not read temporary file.");
			}
			finally
			{
				// Close errors are ignored so that they cannot replace a 902 error thrown above.
				try
				{
					if(stream != null)
					{
						stream.Close();
					}
				}
				catch(System.IO.IOException)
				{
					//we don't care if the catch threw an exception
				}
			}
			// An empty string and false are passed along with the bytes exactly as they were read
			// from the file.
			ParseMdn(new DispositionReceipt("", data, false));
		}


		/// <param name="remoteFile">The filename for the file to send back</param>
		/// <exception cref="PgpException">
		/// Thrown if the response could not be sent
		/// </exception>
		public void SetAuthorizationString(string remoteFile)
		{
			// Builds the request, writes headers and then body to the local .as3 log path, and
			// uploads that file to remoteFile. An empty name throws 903 before the try, so it
			// skips the failure logging below. Errors inside the try are logged and rethrown,
			// including the 904 raised for a write failure.
			if(remoteFile.Equals(""))
			{
				throw new PgpException(903, "You must specify the remote filename.");
			}

			ByteStream2 request = null;

			try
			{
				request = PrepareRequest();
				// Pads the headers with CRLF until they end in a blank line. For example, "AS3-To:
				// x" becomes "AS3-To: x\r\n\r\n" after two passes, while headers already ending in
				// "\r\n" get one pass.
				while(!this.OutgoingHeaders.EndsWith("\r\n\r\n", System.StringComparison.Ordinal))
				{
					this.OutgoingHeaders += "\r\n";
				}

				// Stays -1 unless progress is enabled, and -1 later keeps every reported percent
				// at -1.
				long totalSize = -1;
				if(calculatePercentDone)
				{
					try
					{
						// A payload held as a named file with no in-memory data is measured by its
						// file size; otherwise the bytes left in the prepared request are used. An
						// IOException falls back to -1.
						if(Payload.GetData() == null && Payload.GetName()!=null && Payload.GetName().Length>0)
						{
							totalSize = (new FilePath(Payload.GetName())).Length;
						}
						else
						{
							totalSize = request.GetRemaining();
						}
					}
					catch(System.IO.IOException)
					{
						totalSize = -1;
					}
				}

				// With logonAfterProcessing false, GetDelay connects the session now, before the
				// temporary file is written.
				if(!session.IsConnected() && !logonAfterProcessing)
				{
					this.GetDelay();
				}
					
				string localFile = messageLog.GetLogPath(".as3");
				try
				{
					FileOutputStream output = new FileOutputStream(localFile);
					output.WriteAll(StringHelper.GetBytes(this.OutgoingHeaders));

					// Headers are written first, then the request body is copied in chunks of
					// SecurityProvider.FlagWide bytes.
					byte[] buffer = new byte[SecurityProvider.FlagWide];
					int count = 0;
					long processed = 0;
						
					if(calculatePercentDone){
						// Progress events come in order: ForwardLimit(0) once, ForwardChunk for
						// each chunk, then ForwardCount(0) once after the file is closed.
						ForwardLimit(0); //start event
					}

					while((count = request.Read(buffer, 0, buffer.Length)) > 0)
					{

						if(calculatePercentDone)
						{

							processed = processed + count;
						
							int percent = -1;
							if(totalSize > 0)
							{
								// For example, 250 of 1000 bytes gives 25, and any result above
								// 100, such as 1100 of 1000, is capped at 100.
								percent = (int)(((processed * 100)/totalSize));
								if(percent > 100)
								{
									percent = 100;
								}
							}

							this.ForwardChunk(0, processed, percent, StringHelper.GetBytes("Processing Message"));

						}

						output.Write(buffer, 0, count);
					}


					output.Close();
					if(calculatePercentDone){
						this.ForwardCount(0);
					}

					// ExpectedMic is filled here only when nothing has set it earlier.
					if(ExpectedMic == null)
					{
						ExpectedMic = CmsEngine.GetEncoderHeader();
					}
					request.Close();
					// Setting request to null stops the finally block from closing it a second
					// time.
					request = null;
				}
				catch(System.IO.IOException)
				{
					throw new PgpException(904, "Could not write temporary file.");
				}

				// With logonAfterProcessing true, the connection is made only now, after the file
				// is written.
				if(!session.IsConnected() && logonAfterProcessing)
				{
					this.GetDelay();
				}

				// The session uploads the file just written, under remoteFile.
				session.SetFileName(localFile);
				session.SetRemoteFile(remoteFile);
				session.UploadFile();

				//remove the local temp file
				if(!messageLog.HasPath())
				{
					new FilePath(localFile).Delete();
				}

			}
			catch(PgpException ex)
			{
				// Failures are appended to DebugLog and, depending on the log levels, written to
				// the .log and .err files before being rethrown.
				DebugLog = DebugLog + "[AS3Sender] ERROR: " + ex.GetErrorText() + "\r\n";
				if(this.ShouldLog(As2Sender.LogStatusLevel)){
					messageLog.WriteText(".log", "\r\n\r\nFAILURE: " + ex.GetErrorText());
				}
				if(this.ShouldLog(As2Sender.LogErrorsLevel)){
					messageLog.WriteText(".err", "FAILURE: " + ex.GetErrorText());
				}
				throw ex;
			}
			finally
			{
				// Runs only when an error left the request open; close errors are ignored.
				if(request != null)
				{
					try
					{
						request.Close();
					}
					catch(System.IO.IOException)
					{
					}
				}
			}

		}

		/// <summary>
		/// SetRecordFile, IsPlatformSecurityEnabled, SetSubjectHeader and ParseIntLenient are thin
		/// mappings onto the base AS2 version, record-file, From and To members.
		/// </summary>
		public void SetRecordFile(string version)
		{
			SetAs2Version(version);
		}

		public string IsPlatformSecurityEnabled()
		{
			return base.GetRecordFile();
		}

		public void SetSubjectHeader(string value)
		{
			SetAs2From(value);
		}

		public void ParseIntLenient(string value)
		{
			SetAs2To(value);
		}

    /// <summary>
    /// OnMessage and WriteTokenCode pass session events to frameWriter and drop them when no writer
    /// was supplied.
    /// </summary>
    public void OnMessage(string text, int code, string detail)
		{
			if(frameWriter != null)
			{
				frameWriter.WriteFrameText(text, code, detail);
			}
		}

			public override void WriteTokenCode(int code, string text)
			{
				if(frameWriter != null)
				{
					frameWriter.WriteFrameLabel(code, text);
				}
			}

		/// <summary>
		/// GetSynchronizeEvents and AttachCurrentThread return other members' values unchanged.
		/// </summary>
		public string GetSynchronizeEvents()
		{
			return this.GetConfiguration();
		}

		public string AttachCurrentThread()
		{
			return base.UpdateDelayClock();
		}

		public ObjectList GetActiveThread()
		{
			return session.GetDirEntries();
		}

		public void SetFileName4(string value)
		{
			session.SetCustomCommand(value);
		}
			
		/// <summary>
		/// Head, SetThreadCulture, SendCommand, SetEncoding and SetAddress all overwrite the
		/// session's remote file. The new value stays on the session for any later call that does
		/// not set its own.
		/// </summary>
		public long Head(string remoteFile)
		{
			session.SetRemoteFile(remoteFile);
			return session.GetFileSize();
		}
			
		public string SetThreadCulture(string remoteFile)
		{
			session.SetRemoteFile(remoteFile);
			return session.GetModifiedDate();
		}
    
    public string IsReady()
    {
      return session.GetRecordFile();
    }

    public string IsWindowsPlatform()
    {
      return session.GetRemoteFile();
    }

			public void SetAddress(string remoteFile)
			{
				session.SetRemoteFile(remoteFile);
			}

			public string GetAbsoluteTimeout()
			{
				return session.GetWorkingDirectory();
			}

			public void SetPassword2(string directory)
			{
				session.SetCurrentDirectory(directory);
			}
		

		/// <summary>
		/// Rebuilds the session from scratch, so host, credentials, certificates and proxy settings
		/// made on the old session are dropped. frameWriter and the two progress flags are kept.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			SetAs2Version("1.0");
			postDisabled = false;

			session = new FtpClientSession(this, SyncLock);
			try 
			{
				session.SetTransferType(2);
				session.SetConnectionMode(3);
				SetTimeoutSeconds(((ExpectSession)this).TimeoutSeconds);
			}
			catch(System.Exception)
			{
			}
		}


		public void GetRecordFile()
		{
			// Passes through to the session only while postDisabled is false.
			if(!postDisabled)
			{
				session.GetSynchronizeEvents();
			}
		}

		public void SetHeader(string remoteFile)
		{
			session.DeleteFile(remoteFile);
		}

		public void SendCommand(string remoteFile)
		{
			session.SetRemoteFile(remoteFile);
			session.GetActiveThread();
		}

		public void SetEncoding(string remoteFile)
		{
			session.SetRemoteFile(remoteFile);
			session.ListDirectory();
		}

		/// <summary>
		/// Connects the session; SetAuthorizationString calls it to connect either before or after
		/// writing the temporary file.
		/// </summary>
		public void GetDelay()
		{
			session.Connect();
		}

		public void GetCharsetModeValue()
		{
			session.IsLegacyPlatformSecurity();
		}

		public void StartTimeoutClock()
		{
			session.PauseBriefly();
		}

		public void UpdateDelayClock()
		{
			session.Interrupt();
		}


		public bool GetSyncLock()
		{
			return session.IsConnected();
		}

		public void SetSecure(bool value)
		{
			session.ConnectInternal(value);
		}

		
		/// <summary>
		/// These accessors read and write the session's user name, password, remote host, port and
		/// timeout.
		/// </summary>
		public string OpenRecordFile()
		{
			return session.GetUserName();
		}

			public void SetCertificate(string value)
			{
				session.SetUserName(value);
			}

			public string CloseRecordFile()
			{
				return session.GetPassword();
			}

			public void SetSignature(string value)
			{
				session.SetPassword(value);
			}

			public string GetEncryptionKey()
			{
				return session.GetRemoteHost();
			}

			public void SetEncryptionKey(string value)
			{
				session.SetRemoteHost(value);
			}

			public int GetRetryCount()
			{
				return session.GetRemotePort();
			}

			public void SetRetryCount(int value)
			{
				session.SetRemotePort(value);
			}

			public int GetTimeout()
			{
				return session.GetTimeoutSeconds();
			}
			/// <summary>
			/// Sets the timeout.
			/// </summary>
			public override void SetTimeoutSeconds(int seconds)
			{
				// A call that arrives while session is null is dropped instead of throwing; once
				// the session exists, the value goes straight to it.
				if(session != null)
				{
					session.SetTimeoutSeconds(seconds);
				}			
			}

			public override void SetDisposeFlag(bool value)
			{
				// The flag is set on this object first, and then on the session when one exists.
				base.SetDisposeFlag(value);
				if(session != null)
				{
					session.SetDisposeFlag(value);
				}			
			}
    /// <summary>
    /// The remaining notifier methods forward to frameWriter when it is set and otherwise do
    /// nothing.
    /// </summary>
    public void NotifyTransfer(string name, string details, bool isDirectory, long size, string modified)
		{
        if (frameWriter != null)
        {
            frameWriter.WriteFrameHeader(name, details, isDirectory, size, modified);
        }
		}

		public void ForwardCount(int code)
		{
        if (frameWriter != null)
        {
            frameWriter.WriteFrameCode(code);
        }
		}

    public void OnReplyText(int code, string text)
		{
        if (frameWriter != null)
        {
            frameWriter.WriteFrameValue(code, text);
        }
		}

		public void ForwardLimit(int code)
		{
        if (frameWriter != null)
        {
            frameWriter.WriteFrameFlag(code);
        }
		}

    public void ForwardChunk(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
        if (frameWriter != null)
        {
            frameWriter.WriteFrameBuffer(direction, bytesTransferred, percentDone, text);
        }
		}

			public void ForwardMessage(string message)
			{
				// frameWriter must also implement IBaseWriter2, or this cast throws
				// InvalidCastException.
				if(frameWriter != null)
				{
					((IBaseWriter2)frameWriter).ForwardMessage(message);
				}
			}

			public void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
			{
				if(frameWriter != null)
				{
					((IBaseWriter2)frameWriter).ForwardBlob(data, first, second, third, flags);
				}
			}

    public override void OnData(string name, byte[] data)
		{
			if(frameWriter != null)
			{
				frameWriter.WriteFrameBytes(name, data);
			}
		}

		/// <summary>
		/// Proxy settings live on the session; GetProfile returns null when no session exists.
		/// </summary>
		public void SetProfile(FirewallSettings settings)
		{
			if(session != null)
			{
				session.SetProxySettings(settings);
			}
		}

		public FirewallSettings GetProfile()
		{
			if(session == null)
			{
				return null;
			}
			return session.GetProxySettings();
		}

		/// <summary>
		/// SetAutoConnect and IsAutoConnect map to the session's binary mode, and only the setter
		/// checks for a null session.
		/// </summary>
		public void SetAutoConnect(bool value)
		{
			if(session != null)
			{
				session.SetBinaryMode(value);
			}
		}

		public bool IsAutoConnect()
		{
			return session.IsBinaryMode();
		}

		/// <summary>
		/// Client and server certificates are stored on the session itself.
		/// </summary>
		public void SetTransport(CertificateManager2 certificate)
		{
			session.SetClientCertificate(certificate);
		}

		public CertificateManager2 GetTransport()
		{
			return session.GetClientCertificate();
		}

		public void SetFallback(CertificateManager2 certificate)
		{
			session.SetServerCertificate(certificate);
		}

		public CertificateManager2 GetFallback()
		{
			return session.GetServerCertificate();
		}

		/// <summary>
		/// GetMaxSize and SetMaxSize map to the session's connection mode, which the constructor
		/// and Reset set to 3.
		/// </summary>
		public int GetMaxSize()
		{
			return session.GetConnectionMode();
		}

		public void SetMaxSize(int value)
		{
			session.SetConnectionMode(value);
		}
	}
}
