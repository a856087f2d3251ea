/*
 * Receives AS3 messages through an FTP session and sends MDN files back, building on the AS2
 * receiver base. ReadRequestFile points the session at the named remote file and a local .as3 log
 * path, then parses that local file through ReadRequest. SendMdnFile writes the outgoing receipt
 * to a local .as3-mdn file and uploads it over a connection that must already be open. The Session
 * field, created in the constructor and rebuilt by ResetState, backs every transfer and most
 * accessors. Session events reach the handler only when it, or a listener bound later, implements
 * IMessageReader.
 */
using System;

namespace Ixvazo
{
	/// <summary>
	/// Holds the AS2 implementation of AS3Transport.Sender
	/// </summary>
	internal sealed class As3Sender : AS2Receiver, IEntryNotifier, IBaseWriter2
	{
		/// <summary>
		/// The shared FTP session. ResetState replaces it, so settings made on the previous session
		/// are dropped.
		/// </summary>
		internal FtpClientSession				Session;
		/// <summary>
		/// While false, GetAbsoluteTimeout passes through to the session.
		/// </summary>
		private bool         postDisabled;
		/// <summary>
		/// Set by ReadRequestFile when a log directory is configured, cleared by FinishReceive, and
		/// reported by IsOpen.
		/// </summary>
		private bool         uploading;
		/// <summary>
		/// Receives forwarded session events; while it is null, those events are dropped.
		/// </summary>
		private IMessageReader				messageReader;

		/// <summary>
		/// The base gets a NullAs3Notifier, and handler is kept only if it implements
		/// IMessageReader. PgpException from the session setup is ignored, and the header names are
		/// switched to their AS3 forms.
		/// </summary>
		public As3Sender(object handler, object syncLock) : base(new NullAs3Notifier(), syncLock)
		{
			if(handler is IMessageReader)
			{
				messageReader = (IMessageReader)handler;
			}
			Session = new FtpClientSession(this, syncLock);
			try 
			{
				Session.SetBinaryMode(true);
				Session.SetTransferType(2);
			}
			catch (PgpException)
			{
			}

			as2FromHeader = "AS3-From";
			as2ToHeader = "AS3-To";
			as2VersionHeader = "AS3-Version";
		}

		/// <summary>
		/// Called by sender to set event handler from outside useage.
		/// </summary>
		/// <param name="listener">An IMessageReader event handler</param>
		public override void BindListener(object listener)
		{
			// A listener replaces messageReader only if it implements IMessageReader; the base
			// receives it either way.
			if(listener is IMessageReader)
			{
				messageReader = (IMessageReader)listener;
			}
			base.BindListener(listener);
		}

		/// <summary>
		/// Returns whether the previous action was uploading an as3 file.
		/// </summary>
		protected internal override bool IsOpen()
		{
			return uploading;
		}

		public override void SetTarget(string host)
		{
			// The target maps to the session's local host.
			Session.SetLocalHost(host);
		}

		public override string GetTarget()
		{
			return(Session.GetLocalHost());
		}
        
		
		public void SetLocalFile(string value)
		{
			// Stores the value as DispositionNotificationTo, which SendMdnFile requires to be
			// non-empty.
			DispositionNotificationTo = value;
		}

		/// <param name="fileName">A file of EDI data that will be sent.</param>
		public void ReadRequestFile(string fileName)
		{
			// An empty name throws 1001 before anything else. Read failures become 305, and a
			// failing close becomes 304, which replaces any exception already in flight.
			if (fileName.Equals(""))
			{
				throw new PgpException(1001, "You must set the request filename first.");
			}

			Session.SetRemoteFile(fileName);
            
			// With a log directory configured, a fresh log file is created and uploading is set;
			// without one the flag is left as it was.
			if(!Logger.IsDirectoryEmpty())
			{
				Logger.Reset();
				Logger.CreateLogFile();
				uploading = true;
			}
			// The local .as3 path follows the log state now in place. It becomes the session's
			// file name and, after the session call, is opened and parsed.
			string localFile = Logger.GetLogPath(".as3");
			Session.SetFileName(localFile);
			Session.GetAbsoluteTimeout();

			//dispose of the file stream immediately so there is as little contention on the file as possible
			try
			{
				RequestFile = Session.GetFileName(); //store returned message for future reference
				requestStream = new FileInputStream(Session.GetFileName());
				ReadRequest();
				// MessageBody is cleared once the request has been read from the file.
				MessageBody.Clear();
			}
			catch(System.IO.IOException)
			{
				throw new PgpException(305, "Could not read file.");
			}
			finally
			{
				if(requestStream != null)
				{
					try
					{
						requestStream.Close();
						requestStream = null;
					}
					catch(System.Exception)
					{
						throw new PgpException(304, "Request file stream failed to close.");
					}
				}
			}
		}

		public override void FinishReceive()
		{
			base.FinishReceive();
			// uploading is cleared after the base finishes, so IsOpen reports false from then on.
			uploading = false;
		}

		/// <summary>
		/// Sends an MDN to the partner. This MDN would be the result from a 
		/// successful inbound message transaction. 
		/// </summary>
		/// <param name="remoteFile">The remote file name for the MDN</param>
		/// <exception cref="PgpException">Thrown if the MDN could not be sent.</exception>
		public void SendMdnFile(string remoteFile)
		{
			// An empty name throws 903. Then the log is prepared, WriteMdnLog runs, and the
			// receipt is written to the local file before the MDN-To and connection checks. Those
			// checks throw 1002 or 0 after the file already exists. The session must already be
			// connected, for example through GetConfiguration.
			if(remoteFile.Equals(""))
			{
				throw new PgpException(903, "You must specify a remote file.");
			}

			// A log file is created here only when a log directory is configured and no log file
			// exists yet; otherwise the existing log state is reused.
			if(!Logger.HasPath() && (!Logger.IsDirectoryEmpty()))
			{
				Logger.Reset();
				Logger.CreateLogFile();
			}

			WriteMdnLog();
			
			string mdnFile = "";

			FileOutputStream stream = null;
			try
			{
				mdnFile = Logger.GetLogPath(".as3-mdn");
				stream = new FileOutputStream(mdnFile);
				// The file holds the receipt content, a CRLF, and then the receipt data.
				byte[] bytes = StringHelper.GetBytes(OutgoingReceipt.GetContent());
				stream.Write(bytes, 0, bytes.Length);
				stream.Write(SecurityProvider.CrLfBytes, 0, SecurityProvider.CrLfBytes.Length);
				bytes = OutgoingReceipt.GetData();
				stream.Write(bytes, 0, bytes.Length);
			}
			catch(System.IO.IOException)
			{
				throw new PgpException(304, "Could not write file.");
			}
			finally
			{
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

			// A null MDN-To and an empty one both count as not requested.
			if(GetDispositionNotificationTo() == null || GetDispositionNotificationTo().Equals(""))
			{
				throw new PgpException(1002, 
					"A response was not requested or MDNTo was not specified.");
			}
			if(!Session.IsConnected())
			{
				throw new PgpException(0, "You must connect before.");
			}			
			
			Session.SetFileName(mdnFile);
			Session.SetRemoteFile(remoteFile);
			Session.UploadFile();

			// Without a log path, the local MDN copy is removed after upload.
			if(!Logger.HasPath())
			{
				//remove our mdn filename
				new FilePath(mdnFile).Delete();
			}

		}

		public void SetEncoding(string value)
		{
			base.SetEncoding(value);
		}

		/// <summary>
		/// GetMessageBody, GetSyncLock, GetSynchronizeEvents and GetRecordFile return other
		/// members' values unchanged.
		/// </summary>
		public string GetMessageBody()
		{
			return this.GetActiveThread();
		}

		public string GetSyncLock()
		{
			return IsReady();
		}

    /// <summary>
    /// OnMessage and WriteTokenCode forward to messageReader and drop events when none is set.
    /// </summary>
    public void OnMessage(string text, int code, string detail)
		{
			if(messageReader != null)
			{
				messageReader.ReadMessageText(text, code, detail);
			}
		}

			public override void WriteTokenCode(int code, string text)
			{
				if(messageReader != null)
				{
					messageReader.ReadMessageLabel(code, text);
				}

			}

		public string GetSynchronizeEvents()
		{
			return base.GetSynchronizeEvents();
		}

		public string GetRecordFile()
		{
			return this.AttachCurrentThread();
		}

		/// <summary>
		/// Sends the value to the session's custom command, not to its file name.
		/// </summary>
		public void SetFileName(string value)
		{
			Session.SetCustomCommand(value);
		}
		

		public ObjectList IsPlatformSecurityEnabled()
		{
			return Session.GetDirEntries();
		}


			/// <summary>
			/// ApplyConfig, GetLength, ParseIntLenient, SendCommand and ProcessFile overwrite the
			/// session's remote file, which stays set for later calls that do not set their own.
			/// </summary>
			public long ApplyConfig(string remoteFile)
			{
				Session.SetRemoteFile(remoteFile);
				return Session.GetFileSize();
			}

			public string GetLength(string remoteFile)
			{
				Session.SetRemoteFile(remoteFile);
				return Session.GetModifiedDate();
			}
		

		public string GetHostName()
		{
			return Session.GetRecordFile();
		}

		public string IsWindowsPlatform()
		{
			return Session.GetRemoteFile();
		}

			public void ParseIntLenient(string remoteFile)
			{
				Session.SetRemoteFile(remoteFile);
			}

			public string GetUserName()
			{
				return Session.GetWorkingDirectory();
			}

			public void ParseInt(string directory)
			{
				Session.SetCurrentDirectory(directory);
			}
		
		
		/// <summary>
		/// Rebuilds the session and header names the same way the constructor does; messageReader
		/// and uploading are left as they were.
		/// </summary>
		public override void ResetState()
		{
			base.ResetState();
			Session = new FtpClientSession(this, SyncLock);
			try 
			{
				Session.SetBinaryMode(true);
				Session.SetTransferType(2);
			}
			catch(PgpException)
			{
			}
			as2FromHeader = "AS3-From";
			as2ToHeader = "AS3-To";
			as2VersionHeader = "AS3-Version";
		}


		public void GetAbsoluteTimeout()
		{
			// Passes through to the session only while postDisabled is false.
			if(!postDisabled)
			{
				Session.GetSynchronizeEvents();
			}
		}

	

		public void ParseLong(string remoteFile)
		{
			Session.DeleteFile(remoteFile);
		}

		public void SendCommand(string remoteFile)
		{
			Session.SetRemoteFile(remoteFile);
			Session.GetActiveThread();
		}

		public void ProcessFile(string remoteFile)
		{
			Session.SetRemoteFile(remoteFile);
			Session.ListDirectory();
		}

		/// <summary>
		/// Connects the session; SendMdnFile needs this done beforehand.
		/// </summary>
		public void GetConfiguration()
		{
			Session.Connect();
		}

		public void GetDelay()
		{
			Session.IsLegacyPlatformSecurity();
		}


		/// <summary>
		/// A valueless property reads the current value, and one with a value writes it and returns
		/// an empty string. SignatureType and EncryptionType are only readable here: given a value,
		/// they change nothing and return "". LogOptions, LogDebug, RequireEncrypt and RequireSign
		/// go to the base, and any other name goes to the session.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			if(property.IsNamed("SignatureType"))
			{
				if(property.IsValueless())
				{
					return GetSignatureType();
				}
			}
			else if(property.IsNamed("EncryptionType"))
			{
				if(property.IsValueless())
				{
					return CloseRecordFile();
				}
			}
			else if(property.IsNamed("UseIPv6"))
			{
				if(property.IsValueless())
				{
					// Boolean reads use bool.ToString, which gives "True" or "False".
					return Session.GetUseIPv6().ToString() ?? "";
				}

				Session.SetUseIPv6(property.GetBooleanValue());
			}
			else if(property.IsNamed("LogFilename"))
			{
				if(property.IsValueless())
				{
					return GetLogFileName();
				}

				SetLogFileName(property.GetRawValue());
			}
			else if(property.IsNamed("Timeout"))
			{
				if(property.IsValueless())
				{
					return Session.GetTimeoutSeconds().ToString() ?? "";
				}

				Session.SetTimeoutSeconds(property.GetIntValue());
			}
			else if(property.IsNamed("MaskSensitive"))
			{
				if(property.IsValueless())
				{
					return Session.IsTransportEncrypted().ToString() ?? "";
				}

				Session.SetMaskSensitive(property.GetBooleanValue());
			}
			else if(property.IsNamed("LogOptions"))
			{
				return base.ApplyConfigProperty(property);
			}
			else if(property.IsNamed("LogDebug"))
			{
				return base.ApplyConfigProperty(property);
			}
			else if(property.IsNamed("RequireEncrypt"))
			{
				return base.ApplyConfigProperty(property);
			}
			else if(property.IsNamed("RequireSign"))
			{
				return base.ApplyConfigProperty(property);
			}
			else
			{
				return Session.ApplyConfigProperty(property);
			}

			return "";
		}
		/// <summary>
		/// OpenRecordFile, RaiseInterrupt and IsConnected pass straight through to the session.
		/// </summary>
		public void OpenRecordFile()
		{
			Session.PauseBriefly();
		}

		internal override void RaiseInterrupt()
		{
			Session.RaiseInterrupt();
		}

		public bool IsConnected()
		{
			return Session.IsConnected();
		}

		public void SetSecure(bool value)
		{
			Session.ConnectInternal(value);
		}

		
		/// <summary>
		/// These accessors map to the session's user name, password, remote host, port and timeout.
		/// </summary>
		public string GetCertificate()
		{
			return Session.GetUserName();
		}

			public void SetCertificate(string value)
			{
				Session.SetUserName(value);
			}

			public string GetSignature()
			{
				return Session.GetPassword();
			}

			public void SetSignature(string value)
			{
				Session.SetPassword(value);
			}

			public string GetEncryptionKey()
			{
				return Session.GetRemoteHost();
			}

			public void SetEncryptionKey(string value)
			{
				Session.SetRemoteHost(value);
			}

			public int GetRetryCount()
			{
				return Session.GetRemotePort();
			}

			public void SetRetryCount(int value)
			{
				Session.SetRemotePort(value);
			}

			public int GetTimeout()
			{
				return Session.GetTimeoutSeconds();
			}

			public void SetTimeout(int value)
			{
				Session.SetTimeoutSeconds(value);
			}

    /// <summary>
    /// The notifier methods below forward to messageReader when it is set and otherwise do nothing.
    /// </summary>
    public void NotifyTransfer(string name, string details, bool isDirectory, long size, string modified)
		{
			if(messageReader != null)
			{
				messageReader.ReadMessageHeader(name, details, isDirectory, size, modified);
			}
		}

		public void ForwardCount(int code)
		{
			if(messageReader != null)
			{
				messageReader.ReadMessageCode(code);
			}
		}

		public override void OnData(string name, byte[] data)
		{
			if(messageReader != null)
			{
				messageReader.ReadMessageBytes(name, data);
			}
		}

    public void OnReplyText(int code, string text)
		{
			if(messageReader != null)
			{
				messageReader.ReadMessageValue(code, text);
			}
		}

		public void ForwardLimit(int code)
		{
			if(messageReader != null)
			{
				messageReader.ReadMessageFlag(code);
			}
		}

    public void ForwardChunk(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if(messageReader != null)
			{
				messageReader.ReadMessageBlock(direction, bytesTransferred, percentDone, text);
			}
		}

			public void ForwardMessage(string message)
			{
				// messageReader must also implement IBaseWriter2, or this cast throws
				// InvalidCastException.
				if(messageReader != null)
				{
					((IBaseWriter2)messageReader).ForwardMessage(message);
				}
			}

			public void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
			{
				if(messageReader != null)
				{
					((IBaseWriter2)messageReader).ForwardBlob(data, first, second, third, flags);
				}
			}

			/// <summary>
			/// Proxy settings are stored on the session, and only the setter checks for null.
			/// </summary>
			public void SetProfile(FirewallSettings settings)
			{
				if(Session != null)
				{
					Session.SetProxySettings(settings);
				}
			}

			public FirewallSettings GetProfile()
			{
				return Session.GetProxySettings();
			}

			/// <summary>
			/// Auto-connect maps to the session's binary mode, which the constructor turns on.
			/// </summary>
			public void SetAutoConnect(bool value)
			{
				if(Session != null)
				{
					Session.SetBinaryMode(value);
				}
			}

			public bool IsAutoConnect()
			{
				return Session.IsBinaryMode();
			}

			public void SetTransport(CertificateManager2 certificate)
			{
				Session.SetClientCertificate(certificate);
			}

			public CertificateManager2 GetTransport()
			{
				return Session.GetClientCertificate();
			}

			/// <summary>
			/// SetFallback stores a server certificate, while GetFallback reads the session's
			/// remote certificate.
			/// </summary>
			public void SetFallback(CertificateManager2 certificate)
			{
				Session.SetServerCertificate(certificate);
			}

			public CertificateManager2 GetFallback()
			{
				return Session.GetRemoteCertificate();
			}

			/// <summary>
			/// Max size maps to the session's connection mode.
			/// </summary>
			public int GetMaxSize()
			{
				return Session.GetConnectionMode();
			}

			public void SetMaxSize(int value)
			{
				Session.SetConnectionMode(value);
			}
	}
}
