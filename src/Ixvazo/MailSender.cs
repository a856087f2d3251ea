/*
 * Sends mail over SMTP and writes or replays queue files. Each public operation goes through
 * RunAction, which allows only one action at a time under SyncLock. It connects when needed, runs
 * the step, and disconnects afterwards unless a connection already existed. A send builds the
 * header block in BoolToBit from the message fields. SendMail then issues the MAIL/SAML/SOML/SEND
 * line, one RCPT per recipient, DATA, the headers, the dot-stuffed body and the closing dot.
 * Commands pass through WriteCommand, which either checks the server's reply code or, when
 * queueStream is set, writes the line to a queue file that SendQueuedFiles later replays against a
 * server.
 */
using System;
using System.Globalization;
using System.Threading;

namespace Ixvazo
{
	/// <summary>
	/// SMTP client built on FileTransfer. Protocol replies arrive in ResponseText, and events go
	/// out through eventDispatch when the owning object implements IRowSender.
	/// </summary>
	internal class MailSender : FileTransfer
	{
		// Error codes.
		public const int ProtocolErrorCode = 161;
		public const int CommunicationErrorCode = 162;
		public const int MissingSenderErrorCode = 164;
		public const int MissingRecipientErrorCode = 165;
		public const int BusyErrorCode = 166;

		// Actions.
		protected internal const int ActionNone = 0;
		protected internal const int ActionConnect = 1;
		protected internal const int ActionDisconnect = 2;
		protected internal const int ActionSend = 3;
		protected internal const int ActionReset = 4;
		protected internal const int ActionExpand = 5;
		protected internal const int ActionVerify = 6;
		protected internal const int ActionSendAndMail = 7;
		protected internal const int ActionSendOrMail = 8;
		protected internal const int ActionSendMessage = 9;
		protected internal const int ActionRawCommand = 10;

		// Authentication mechanisms.
		public const int AuthLogin = 0;
		public const int AuthCramMd5 = 1;
		public const int AuthNtlm = 2;
		public const int AuthPlain = 4;
		public const int AuthGssApi = 6;
		public const int AuthXOAuth2 = 7;

		// Ports.
		protected internal const int DefaultPort = 25;
		protected internal const int SecureSmtpPort = 465;
		protected internal const int SubmissionPort = 587;

		/// <summary>
		/// The action in progress, or ActionNone when idle. RunAction sets and clears it under
		/// SyncLock, and a second action started meanwhile fails with BusyErrorCode.
		/// </summary>
		private int action;
		private bool stopOnBccErrors;
		/// <summary>
		/// When not null, command lines and message data are written to this stream instead of the
		/// server, and RunAction skips connecting.
		/// </summary>
		private ByteStream2 queueStream;
		private bool queueKeep;
		/// <summary>
		/// Set by QueueMessage for a "*" path. While it is true, WriteCommand drops command lines
		/// meant for the queue stream.
		/// </summary>
		private bool queueToMemory;
		private int priority;
		private int importance;
		private int sensitivity;
		private IRowSender eventDispatch;
		private bool allowEmptyTo;
		/// <summary>
		/// While true, the protocol trail shows "********" in place of outgoing command text;
		/// ConnectToServer sets it around authentication.
		/// </summary>
		private bool hideCommandText;
		/// <summary>
		/// Fold width for generated headers. FormatHeader ignores it when foldHeaders is false.
		/// </summary>
		private int maxHeaderLength = 72;
		private bool useEhlo = true;
		private bool stopOnToErrors = true;
		private bool stopOnCcErrors = true;
		private string sender = "";
		private string replyTo = "";
		private string subject = "";
		private string otherHeaders = "";
		private string messageText = "";
		private string hello = "";
		private string rawCommand = "";
		private string userName = "";
		private string password = "";
		private string returnPath = "";
		/// <summary>
		/// A null value means messageText has changed and is re-encoded on the next GetMessageBytes
		/// call.
		/// </summary>
		private byte[] messageBytes = SecurityProvider.EmptyBytes;
		private string returnReceiptTo = "";
		private string dispositionNotificationTo = "";
		/// <summary>
		/// "*" asks BoolToBit to put a freshly formatted current date in the Date header on each
		/// send. Any other value is used verbatim.
		/// </summary>
		private string dateHeader = "*";
		private string generatedDate = "";
		/// <summary>
		/// "*" asks BoolToBit to generate a Message-Id on each send. Any other value is the stored
		/// bracketed id from SetMessageId.
		/// </summary>
		private string messageId = "*";
		private string generatedMessageId = "";
		/// <summary>
		/// One list for every recipient. Each entry's kind is 0 for To, 1 for Cc and 2 for Bcc, as
		/// the address setters pass it.
		/// </summary>
		private ObjectList recipients = new ObjectList();
		/// <summary>
		/// BoolToBit rebuilds both of these together: the parsed header list and the raw header
		/// block it came from.
		/// </summary>
		private ObjectList headerList = new ObjectList();
		private string headersText = "";
		private bool foldHeaders = true;
		private bool sendRset = true;
		private string authorizationIdentity = "";
		private string messageIdAlgorithm = "SHA1";

		// Support.
		protected internal byte[] ReceivedData = SecurityProvider.EmptyBytes;

		/// <summary>
		/// eventDispatch is set only when the recipient implements IRowSender. Otherwise every
		/// event forwarder below does nothing.
		/// </summary>
		public MailSender(object recipient, object subscriber) : base(recipient, subscriber)
		{
			if (recipient is IRowSender)
			{
				this.eventDispatch = (IRowSender)recipient;
			}
			this.InitialiseDefaults();
		}
		/// <summary>
		/// Resets all settings, not just the message, by re-running the same defaults as
		/// construction.
		/// </summary>
		public override void Reset()
		{
			this.InitialiseDefaults();
		}
		/// <summary>
		/// Restores every setting field, replaces the recipient and header lists with new empty
		/// ones, and sets the default timeout and port 25. A PgpException from those two setters is
		/// swallowed so a reset cannot fail. ResetMessage then clears the message fields.
		/// </summary>
		private void InitialiseDefaults()
		{
			this.action = ActionNone;
			this.maxHeaderLength = 72;
			this.useEhlo = true;
			this.stopOnToErrors = true;
			this.stopOnCcErrors = true;
			this.stopOnBccErrors = false;
			this.sender = "";
			this.replyTo = "";
			this.subject = "";
			this.otherHeaders = "";
			this.messageText = "";
			this.hello = "";
			this.rawCommand = "";
			this.userName = "";
			this.password = "";
			this.returnPath = "";
			this.queueStream = null;
			this.queueKeep = false;
			this.messageBytes = SecurityProvider.EmptyBytes;
			this.returnReceiptTo = "";
			this.dispositionNotificationTo = "";
			this.priority = 0;
			this.importance = 0;
			this.sensitivity = 0;
			this.dateHeader = "*";
			this.generatedDate = "";
			this.messageId = "*";
			this.generatedMessageId = "";
			this.allowEmptyTo = false;
			this.recipients = new ObjectList();
			this.headerList = new ObjectList();
			this.headersText = "";
			this.foldHeaders = true;
			this.sendRset = true;
			this.authorizationIdentity = "";
			this.messageIdAlgorithm = "SHA1";
			this.SetRawSocketData(SecurityProvider.CrLfBytes);
			try
			{
				this.SetTimeoutValue(4096);
				this.SetRemotePort(DefaultPort);
			}
			catch (PgpException)
			{
			}
			this.ResetMessage();
			this.Mode = DefaultPort;
		}
		public override void SetState2(int state)
		{
			// A state of 6 also turns on useSystemSspi before the value is handed to the base
			// class.
			if (state == 6)
			{
				this.useSystemSspi = true;
			}
			base.SetState2(state);
		}
		/// <summary>
		/// Handles named settings. A valueless property returns the current value as text; a
		/// property with a value stores it and the method returns "". Names not listed here go to
		/// the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty target)
		{
			// Find the specified property...
			if (target.IsNamed("KeepQueue"))
			{
				if (target.IsValueless())
				{
					return this.queueKeep.ToString();
				}
				else
				{
					this.queueKeep = target.GetBooleanValue();
				}
			}
			else if (target.IsNamed("MaxHeaderLength"))
			{
				if (target.IsValueless())
				{
					return this.GetMaxHeaderLength().ToString();
				}
				else
				{
					this.SetMaxHeaderLength(target.GetIntValue());
				}
			}
			else if (target.IsNamed("AllowEmptyTo"))
			{
				if (target.IsValueless())
				{
					return this.GetAllowEmptyTo().ToString();
				}
				else
				{
					this.SetAllowEmptyTo(target.GetBooleanValue());
				}
			}
			else if (target.IsNamed("Hello"))
			{
				if (target.IsValueless())
				{
					return this.GetHello() ?? "";
				}
				else
				{
					this.SetHello(target.GetRawValue());
				}
			}
			else if (target.IsNamed("StopOnBccErrors"))
			{
				if (target.IsValueless())
				{
					return this.stopOnBccErrors.ToString();
				}
				else
				{
					this.stopOnBccErrors = target.GetBooleanValue();
				}
			}
			else if (target.IsNamed("StopOnToErrors"))
			{
				if (target.IsValueless())
				{
					return this.stopOnToErrors.ToString();
				}
				else
				{
					this.stopOnToErrors = target.GetBooleanValue();
				}
			}
			else if (target.IsNamed("StopOnCcErrors"))
			{
				if (target.IsValueless())
				{
					return this.stopOnCcErrors.ToString();
				}
				else
				{
					this.stopOnCcErrors = target.GetBooleanValue();
				}
			}
			else if (target.IsNamed("OtherHeaders"))
			{
				if (target.IsValueless())
				{
					return this.GetExtraHeaders();
				}
				else
				{
					this.SetExtraHeaders(target.GetRawValue());
				}
			}
			else if (target.IsNamed("ReturnPath"))
			{
				if (target.IsValueless())
				{
					return this.GetReturnPath();
				}
				else
				{
					this.SetReturnPath(target.GetRawValue());
				}
			}
			else if (target.IsNamed("FoldHeaders"))
			{
				if (target.IsValueless())
				{
					return this.foldHeaders.ToString();
				}
				else
				{
					this.foldHeaders = target.GetBooleanValue();
				}
			}
			else if (target.IsNamed("AuthorizationIdentity"))
			{
				if (target.IsValueless())
				{
					return this.authorizationIdentity ?? "";
				}
				else
				{
					this.authorizationIdentity = target.GetRawValue();
				}
			}
			else if (target.IsNamed("MessageIdAlgorithm"))
			{
				if (target.IsValueless())
				{
					return this.messageIdAlgorithm;
				}
				else
				{
					this.messageIdAlgorithm = target.GetRawValue();
				}
			}
			else if (target.IsNamed("SendRSET"))
			{
				if (target.IsValueless())
				{
					return this.sendRset.ToString();
				}
				else
				{
					this.sendRset = target.GetBooleanValue();
				}
			}
			else
			{
				// MessageHeadersString and TransferText are read-only. With a value they fall
				// through to the base class like unknown names.
				if (target.IsNamed("MessageHeadersString") && target.IsValueless())
				{
					// Returns the header block rebuilt without generating a new Date or
					// Message-Id.
					return this.IsReady();
				}
				if (target.IsNamed("TransferText") && target.IsValueless())
				{
					// ReceivedData holds the last buffer seen by OnDataBlock.
					return StringHelper.FromBytes(this.ReceivedData);
				}
				return base.ApplyConfigProperty(target);
			}
			return "";
		}
		/// <summary>
		/// Opens the connection and login through RunAction with ActionConnect, so it stays open
		/// for later actions.
		/// </summary>
		public void IsWindowsPlatform()
		{
			this.RunAction(ActionConnect);
		}
		public override void Disconnect()
		{
			this.RunAction(ActionDisconnect);
		}
		/// <summary>
		/// Replaces every recipient, including Cc and Bcc, with one To entry and runs EXPN on it.
		/// The expanded lines arrive through OnExpand.
		/// </summary>
		public void ApplyConfig(string address)
		{
			this.recipients.Clear();
			this.recipients.Add(new NamedReference("", address, "", 0));
			this.RunAction(ActionExpand);
		}
		/// <summary>
		/// Sends every ".queued" file in the folder over one connection, renaming each file as it
		/// is processed.
		/// </summary>
		public void SendQueuedFiles(string path)
		{
			var fp = new FilePath(path);
			var queuepath = fp.GetPath();
			string[] files;

			// A missing folder fails with code 202 before any connection is made.
			if (!fp.Exists())
			{
				throw new PgpException(202, "Could not find QueueDir \"" + queuepath + "\".");
			}
			files = fp.ListFiles(new QueuedFileFilter());

			// With no queued files the method returns without connecting.
			if (files.Length == 0)
			{
				return;
			}
			try
			{
				this.ConnectToServer();
				for (int cnt = 0; cnt < files.Length; cnt++)
				{
					this.SendQueuedFile(queuepath, files[cnt]);
				}
			}
			finally
			{
				// The disconnect and pending-error check run even when one file fails. A failure
				// stops the remaining files, because the loop is left.
				this.DisconnectFromServer();
				this.ThrowPendingErrors();
			}
		}
		/// <summary>
		/// Replays one queue file. The command lines up to DATA are sent one at a time with their
		/// replies checked. The remaining bytes are streamed as the message body, and the final
		/// server reply is read. The file goes from .queued to .sending, then to .sent or is
		/// deleted on success, or becomes .failed on any failure.
		/// </summary>
		private void SendQueuedFile(string queuepath, string qFile)
		{
			this.ResetSession();

			FilePath fp = null;
			FileAccessor inbuf = null;

			// Adds a trailing separator so the file name joins cleanly, e.g. "q" and "a.queued"
			// become "q" + separator + "a.queued".
			if (!queuepath.EndsWith(FilePath.Separator, StringComparison.Ordinal))
			{
				queuepath += FilePath.Separator;
			}
			var filename = queuepath + qFile;
			// Everything before the last dot. For ".../a.queued" this is ".../a", which receives
			// the .sending, .sent and .failed endings.
			var @base = StringHelper.Slice(filename, 0, filename.LastIndexOf(".", StringComparison.Ordinal));

			var retValue = false;
			try
			{
				// Renames .queued to .sending
				fp = new FilePath(filename);
				// Renaming first marks the file as in progress, so a later run of SendQueuedFiles,
				// which lists only ".queued" names, does not pick it up again.
				if (!fp.RenameTo(new FilePath(@base + ".sending")))
				{
					throw new PgpException(306, "Could not create file \"" + @base + ".sending\".");
				}

				fp = new FilePath(@base + ".sending");
				inbuf = new FileAccessor(fp.GetPath(), "r");

				if (this.sendRset)
				{
					this.SendCommand("RSET");
				}

				string ln = "";
				// Reading stops at an empty line or just after the DATA line has been sent and
				// accepted, so the body is not treated as commands.
				while ((ln = inbuf.ReadLine()).Length > 0)
				{
					this.SendCommand(ln);
					if (ln.Equals("DATA"))
					{
						break;
					}
				}
				// Chunk size is the output buffer size, or FlagWide when that size is 0.
				var data = new byte[this.GetOutBufferSize() == 0 ? FlagWide : this.GetOutBufferSize()];
				var count = 0;
				this.ForwardLimit(0);
				while ((count = inbuf.ReadInto(data, 0, data.Length)) > 0)
				{
					this.SendSegment(data, 0, count, 2);
				}
				this.ForwardCount(0);
				// A null command sends no text to the trail but still waits for and checks the
				// server's reply to the end of the data.
				this.SendCommand(null);
				// Set only after the last reply is accepted. Any exception before this point
				// leaves it false, and the file is renamed to .failed.
				retValue = true; // write succeeded
			}
			catch (System.IO.IOException)
			{
				throw new PgpException(305, "Could not read file.");
			}
			finally
			{
				try
				{
					if (inbuf != null)
					{
						inbuf.Close();
					}
				}
				catch (System.IO.IOException)
				{
				}
				// An error from these renames or the delete is thrown from the finally block and
				// takes the place of any exception already in flight.
				if (retValue)
				{
					if (this.queueKeep)
					{
						if (!fp.RenameTo(new FilePath(@base + ".sent")))
						{
							throw new PgpException(306, "Could not create file \"" + @base + ".sent\".");
						}
					}
					else if (!fp.Delete())
					{
						throw new PgpException(304, "Could not delete file \"" + @base + ".sending\".");
					}
				}
				else
				{
					if (!fp.RenameTo(new FilePath(@base + ".failed")))
					{
						throw new PgpException(306, "Could not create file \"" + @base + ".failed\".");
					}
				}
			}
		}
		/// <summary>
		/// Writes the message as a queue entry instead of sending it. A path starting with "*"
		/// captures into memory and returns the captured bytes as text in the configured charset.
		/// Any other path writes a file, renames it to a ".queued" name and returns fp.GetPath().
		/// </summary>
		public string QueueMessage(string path)
		{
			this.queueToMemory = path != null && path.StartsWith("*", StringComparison.Ordinal);
			if (this.queueToMemory)
			{
				byte[] bytes;
				var memory = new MemoryOutputStream();
				try
				{
					// The stream is swapped under SyncLock so it does not change while another
					// thread is using it.
					lock (this.SyncLock)
					{
						this.CloseQueueFile();
						this.queueStream = memory;
					}
					// Send runs the normal send path; with queueStream set, RunAction does not
					// connect.
					this.Send();
					bytes = memory.ToArray();
				}
				finally
				{
					// queueStream is cleared again even if Send throws, so later sends go to the
					// server.
					this.CloseQueueFile();
				}
				return StringHelper.Decode(bytes, this.Configuration.GetCharset());
			}

			FilePath fp = null;
			string fileName, base2, hold;
			int cnt;

			fp = FilePath.FromPath(path);
			fileName = fp.GetPath();
			try
			{
				this.OpenQueueFile(fileName);
				this.Send();
			}
			finally
			{
				this.CloseQueueFile();
			}

			// Base name without its extension. For "q/m.tmp" the first target is "q/m.queued".
			base2 = StringHelper.Slice(fileName, 0, fileName.LastIndexOf(".", StringComparison.Ordinal));
			cnt = 0;
			// When a rename fails, numbered names are tried: "q/m_0.queued", then "q/m_1.queued".
			// It gives up after 10000 attempts, leaving the file under its written name.
			while (!fp.RenameTo(new FilePath(base2 + ".queued")) && cnt < 10000)
			{
				hold = StringHelper.Slice(fileName, 0, fileName.LastIndexOf(".", StringComparison.Ordinal));
				base2 = (hold + "_") + cnt++.ToString();
			}
			return fp.GetPath();
		}
		public void GetState()
		{
			// Runs ActionReset, which clears only the message fields through ResetMessage.
			this.RunAction(ActionReset);
		}
		/// <summary>
		/// Sends with a MAIL command. The SAML, SEND and SOML variants below go through the same
		/// path.
		/// </summary>
		public virtual void Send()
		{
			this.RunAction(ActionSend);
		}
		/// <summary>
		/// Sends with SAML as the opening command.
		/// </summary>
		public void GetSyncLock()
		{
			this.RunAction(ActionSendAndMail);
		}
		/// <summary>
		/// Sends with SEND as the opening command.
		/// </summary>
		public void CleanSession()
		{
			this.RunAction(ActionSendMessage);
		}
		/// <summary>
		/// Sends with SOML as the opening command.
		/// </summary>
		public void IsPlatformSecurityEnabled()
		{
			this.RunAction(ActionSendOrMail);
		}
		/// <summary>
		/// Replaces all recipients with this one address and runs VRFY. SendVerify then stores the
		/// server reply in the recipient list.
		/// </summary>
		public void VerifyAddress(string address)
		{
			this.recipients.Clear();
			this.recipients.Add(new NamedReference("", address, "", 0));
			this.RunAction(ActionVerify);
		}
		/// <summary>
		/// A non-null stream clears LocalPath, so the stream replaces any file set as the message
		/// source.
		/// </summary>
		public void SetMessageSource(ByteStream2 source)
		{
			this.SetDataStream(source);
			if (this.DataStream != null)
			{
				this.LocalPath = "";
			}
		}
		private void SendLine(string ln)
		{
			// Records the line and its reply on the trail. Unlike WriteCommand, the reply code is
			// not checked.
			this.OnReplyText(0, ln);
			this.SendCommand(ln, "\r\n");
			this.OnReplyText(1, this.ResponseText);
		}
		/// <summary>
		/// Sends a line to the server and checks its reply. Passing null sends no trail text and
		/// still reads and checks a reply.
		/// </summary>
		internal void SendCommand(string ln)
		{
			this.WriteCommand(ln, null);
		}
		/// <summary>
		/// Writes to outFile when one is given; otherwise sends the line and checks the reply.
		/// Replies starting with 2 or 3 end the wait, 1 reads another reply, and anything else or
		/// an empty reply throws ProtocolErrorCode.
		/// </summary>
		internal void WriteCommand(string ln, ByteStream2 outFile)
		{
			if (ln != null)
			{
				this.OnReplyText(0, this.hideCommandText ? "********" : ln);
			}
			if (outFile != null)
			{
				// For a memory queue the command lines are dropped and only the data written by
				// SendMail's stream calls is kept.
				if (this.queueToMemory)
				{
					return;
				}
				try
				{
					outFile.WriteAll(StringHelper.ToBytes(ln + "\r\n"));
				}
				catch (System.IO.IOException ex)
				{
					// A write failure on the queue stream surfaces as a PgpException with code
					// 304.
					throw new PgpException(304, ex.Message);
				}
			}
			else
			{
				this.SendCommand(ln, "\r\n");
				var retValue = false;
				while (true)
				{
					this.OnReplyText(1, this.ResponseText);
					var responseLen = this.ResponseText.Length;
					if (responseLen > 0) // A valid response is returned.
					{
						switch (this.ResponseText[0])
						{
							case '1':
							{
								// A 1xx reply breaks out of the switch without an error, so the
								// loop waits for the next reply.
								break;
							}
							case '2':
							{
								if (responseLen > 3) // Continuation character
								{
									// During EXPN each 2xx line, minus its code and separator
									// (from character 4 on), is passed to OnExpand.
									if (this.action == ActionExpand)
									{
										this.OnReplyText(StringHelper.SliceFrom(this.ResponseText, 4));
									}

									// "250-..." means more lines follow. "250 ..." or a bare "250"
									// ends the reply.
									if (this.ResponseText[3] == '-') // Multi-line response (continue)
									{
										break;
									}
								}
								return; // No continuation or valid end.
							}
							case '3':
							{
								// A 3xx reply (such as after DATA or during AUTH) is accepted so
								// the caller can send the next part.
								return;
							}
							default:
							{
								retValue = true;
								break;
							}
						}
					}
					else
					{
						retValue = true;
					}

					if (retValue)
					{
						throw new PgpException(ProtocolErrorCode, "SMTP protocol error. " + this.ResponseText + ".");
					}

					// Reached only after a 1xx line or a "2xx-" continuation. It reads the next
					// line and repeats the check.
					this.WaitForResponse();
				}
			}
		}
		/// <summary>
		/// An EHLO refused by the server (or any other exception from it) is retried as HELO, so
		/// older servers still get greeted.
		/// </summary>
		private void SendHello(string localdomain)
		{
			if (this.useEhlo)
			{
				try
				{
					this.SendCommand("EHLO " + localdomain);
				}
				catch (Exception)
				{
					this.SendCommand("HELO " + localdomain);
				}
			}
			else
			{
				this.SendCommand("HELO " + localdomain);
			}
		}
		private string ExtractAddress(string address)
		{
			int start = address.IndexOf('<') + 1;
			int end = address.IndexOf('>');
			if (end == -1)
			{
				end = address.Length;
			}
			// Maximum email address is 256 characters.
			if (end - start > 256)
			{
				end = start + 256;
			}
			return StringHelper.Slice(address, start, end);
		}
		private ObjectList ParseHeaders(string headers)
		{
			var hdrs = new ObjectList();
			HeaderBlock.ParseInto(hdrs, headers);
			return hdrs;
		}
		/// <summary>
		/// Rebuilds the headers with directMode false, so reading them never creates a new Date or
		/// Message-Id; only values from the last send appear.
		/// </summary>
		public ObjectList GetConfiguration()
		{
			this.BoolToBit(false);
			return this.headerList;
		}
		public string IsReady()
		{
			this.BoolToBit(false);
			return this.headersText;
		}
		private string FormatHeader(string hdr, string val, bool needsUnicode)
		{
			// With folding off, the limit is int.MaxValue, so a header stays on one line.
			int maxlen = this.foldHeaders ? this.maxHeaderLength : int.MaxValue;
			if (needsUnicode)
			{
				// needsUnicode selects EncodeHeader for values that may hold non-ASCII text, such
				// as addresses and the subject. Fixed-format values such as the date are only
				// folded.
				return this.Configuration.EncodeHeader(hdr, val, maxlen);
			}
			else
			{
				return this.Configuration.FoldHeader(hdr + val, maxlen);
			}
		}
		private string GenerateMessageId()
		{
			// Picks the value passed to CreateIdOfLength from messageIdAlgorithm, compared
			// ignoring case: "md5" and "sha256" have their own values, and any other name,
			// including the default "SHA1", uses 7.
			var hash = 7;
			if (StringHelper.EqualsIgnoreCase("md5", this.messageIdAlgorithm))
			{
				hash = 6;
			}
			else if (StringHelper.EqualsIgnoreCase("sha256", this.messageIdAlgorithm))
			{
				hash = 15;
			}
			return "<" + IdGenerator.NormalizeKey(IdGenerator.CreateIdOfLength(this, hash), this.sender) + ">";
		}
		// create outgoing email headers from property settings
		public void BoolToBit(bool directMode)
		{
			// If OtherHeaders starts with CRLF, all headers are taken from it as they are.
			if (this.GetExtraHeaders().StartsWith("\r\n", StringComparison.Ordinal))
			{
				// The leading CRLF is stripped; no To, From, Date or other generated header is
				// added in this mode.
				this.headersText = StringHelper.SliceFrom(this.GetExtraHeaders(), 2);
				this.headerList = this.ParseHeaders(this.headersText);
				return;
			}
			// Headers are written in this order: To, From, Content-Type, Subject, Reply-To, Date,
			// Message-Id, Cc, receipt headers, priority, importance, sensitivity, then the extra
			// headers. Fields that are empty or 0 are left out.
			var msg = new TextBuffer2();
			var toStr = this.GetToAddresses();
			if (toStr.Length > 0)
			{
				msg.Append(this.FormatHeader("To: ", toStr, true) + "\r\n");
			}

			if (this.sender.Length > 0)
			{
				msg.Append(this.FormatHeader("From: ", this.sender, true) + "\r\n");
			}

			// if no content type is specified, add one with the configured charset.
			if (this.Configuration.GetCharset().Length > 0)
			{
				// Compares in lowercase, so "Content-Type:" in any case counts.
				var index = this.GetExtraHeaders().ToLower(CultureInfo.InvariantCulture).IndexOf("content-type:", StringComparison.Ordinal);
				// The default is skipped when the match starts the text or starts a line. With
				// "X-A: 1\r\nContent-Type: x" the match is at 8 and the last CRLF before it is at
				// 6, and 6+2 = 8, so it is skipped. With "X-N: content-type: x" the LastIndexOf
				// gives -1, -1+2 ≠ 8, so it is added.
				if (index == -1 || (index > 0 && this.GetExtraHeaders().LastIndexOf("\r\n", index, StringComparison.Ordinal) + 2 != index))
				{
					msg.Append(this.FormatHeader("Content-Type: ", "text/plain; charset=" + this.Configuration.GetCharset(), false) + "\r\n");
				}
			}
			if (this.subject.Length > 0)
			{
				msg.Append(this.FormatHeader("Subject: ", this.subject, true) + "\r\n");
			}

			if (this.replyTo.Length > 0)
			{
				msg.Append(this.FormatHeader("Reply-To: ", this.replyTo, true) + "\r\n");
			}

			// Date: ...
			var strX = "";
			if (this.dateHeader.Equals("*"))
			{
				// Only a real send passes true and stamps a new date. Header previews reuse
				// generatedDate, which is empty before the first send, so no Date line appears.
				if (directMode)
				{
					this.generatedDate = SyndicationDate.FormatNow(SyndicationDate.RfcDateFormat);
				}
				if (this.generatedDate.Length > 0)
				{
					strX = this.generatedDate;
				}
			}
			else
			{
				strX = this.dateHeader;
			}
			if (strX.Length > 0)
			{
				msg.Append(this.FormatHeader("Date: ", strX, false) + "\r\n");
			}

			// Message-ID: "*" means a generated one.
			var strY = "";
			if (this.messageId.Equals("*"))
			{
				// As with the date, a new id is made only on a real send; previews reuse the last
				// generated one.
				if (directMode)
				{
					this.generatedMessageId = this.GenerateMessageId();
				}
				if (this.generatedMessageId.Length > 0)
				{
					strY = this.generatedMessageId;
				}
			}
			else
			{
				strY = this.messageId;
			}
			if (strY.Length > 0)
			{
				msg.Append(this.FormatHeader("Message-Id: ", strY, false) + "\r\n");
			}

			// Cc: ...
			var strZ = this.GetCcAddresses();
			if (strZ.Length > 0)
			{
				msg.Append(this.FormatHeader("Cc: ", strZ, true) + "\r\n");
			}

			// Return-Receipt-To: ...
			if (this.returnReceiptTo.Length > 0)
			{
				msg.Append("Return-Receipt-To: " + this.returnReceiptTo + "\r\n");
			}

			// Disposition-Notification-To: ...
			if (this.dispositionNotificationTo.Length > 0)
			{
				msg.Append("Disposition-Notification-To: " + this.dispositionNotificationTo + "\r\n");
			}

			// Priority.
			switch (this.priority)
			{
				// Values 1 to 3 each add one header. 0 and any other value add none. The same
				// holds for importance and sensitivity below.
				case 1:
					{
						msg.Append("Priority: Normal\r\n");
						break;
					}
				case 2:
					{
						msg.Append("Priority: Urgent\r\n");
						break;
					}
				case 3:
					{
						msg.Append("Priority: Non-Urgent\r\n");
						break;
					}
			}
			switch (this.importance)
			{
				case 1:
					{
						msg.Append("Importance: High\r\n");
						break;
					}
				case 2:
					{
						msg.Append("Importance: Normal\r\n");
						break;
					}
				case 3:
					{
						msg.Append("Importance: Low\r\n");
						break;
					}
			}
			switch (this.sensitivity)
			{
				case 1:
					{
						msg.Append("Sensitivity: Personal\r\n");
						break;
					}
				case 2:
					{
						msg.Append("Sensitivity: Private\r\n");
						break;
					}
				case 3:
					{
						msg.Append("Sensitivity: Company-Confidential\r\n");
						break;
					}
			}

			// Add the other headers.
			if (this.GetExtraHeaders().Length > 0)
			{
				// The extra headers are appended verbatim, after all generated ones.
				msg.Append(this.GetExtraHeaders());
			}
			this.headersText = msg.GetText();
			this.headerList = this.ParseHeaders(this.headersText);
		}
		private void SendMail(string extention)
		{
			// Checked before any command is sent, so a missing From fails without touching the
			// server or queue.
			if (this.sender.Length == 0)
			{
				throw new PgpException(MissingSenderErrorCode, "Please specify a sender (From).");
			}

			var hasTo = false;
			// At least one kind-0 (To) entry is needed unless allowEmptyTo is set; Cc or Bcc alone
			// is not enough.
			for (var index0 = 0; index0 < this.recipients.GetCount(); index0++)
			{
				if (this.GetRecipient(index0).GetKind() == 0)
				{
					hasTo = true;
					break;
				}
			}

			if (!hasTo && !this.allowEmptyTo)
			{
				throw new PgpException(MissingRecipientErrorCode, "Please specify a recepient (To).");
			}

			// RSET is sent only to a live server. It is never written into queue files;
			// SendQueuedFile sends its own RSET.
			if (this.queueStream == null && this.sendRset)
			{
				this.SendCommand("RSET");
			}

			// The envelope sender is the return path when set, otherwise the From address,
			// stripped to its bare form by ExtractAddress.
			this.WriteCommand(extention + " FROM:<" + this.ExtractAddress(this.returnPath.Length > 0 ? this.returnPath : this.sender) + ">", this.queueStream);

			for (var index0 = 0; index0 < this.recipients.GetCount(); index0++)
			{
				var tmp = this.GetRecipient(index0);
				// Entries with an empty address are skipped.
				if (tmp.GetAddress().Length != 0)
				{
					try
					{
						// A non-empty comment is appended after the address as RCPT parameters.
						var atts = tmp.GetComment().Length > 0 ? " " + tmp.GetComment() : "";
						this.WriteCommand("RCPT TO:<" + tmp.GetAddress() + ">" + atts, this.queueStream);
					}
					catch (PgpException x)
					{
						// A rejected recipient whose kind has its stop flag off is reported
						// through ReportError and the send continues. By default To and Cc
						// rejections abort and Bcc rejections do not.
						if ((tmp.GetKind() == 0 && !this.stopOnToErrors) || (tmp.GetKind() == 1 && !this.stopOnCcErrors) || (tmp.GetKind() == 2 && !this.stopOnBccErrors))
						{
							this.ReportError(x);
						}
						else
						{
							throw x;
						}
					}
				}
			}
			this.WriteCommand("DATA", this.queueStream);

			// The header block is followed by an empty line, which separates headers from body.
			this.SendTextToStream(this.IsReady() + "\r\n", this.queueStream);

			// Send the message text.
			var bufferArray = this.GetMessageBytes();
			var bufferLength = this.Address();
			var dataLenth = bufferLength + bufferArray.Length;
			// A data stream is used only when Address() reports no length and the stream is open
			// for reading.
			var transferData = bufferLength == 0L && this.DataStream != null && this.DataStream.BaseStream != null && this.DataStream.BaseStream.CanRead;

			// The transfer block runs when there is any text or file data, or a readable data
			// stream; otherwise only the terminator is sent.
			if (dataLenth != 0L | transferData)
			{
				this.ProgressTrackers[0].Total = dataLenth;
				this.BytesWritten = 0L;

				this.ForwardLimit(0);

				// Only the in-memory text is dot-stuffed here; the file and stream parts are
				// handed to the transfer calls as they are.
				this.SendBytesToStream(StuffDots(bufferArray), 2, this.queueStream);
				if (bufferLength != 0L)
				{
					this.TransferFileTo(this.LocalPath, 2, 1, false, this.queueStream);
				}

				if (transferData)
				{
					try
					{
						// Exceptions from reading the data stream are swallowed, and the message
						// is still terminated below.
						this.TransferStreamTo(this.DataStream, 2, 1, false, this.queueStream);
					}
					catch (Exception)
					{
					}
				}
				this.ForwardCount(0);
			}

			// The CRLF ensures the lone dot starts its own line even when the body does not end
			// with a line break.
			this.SendTextToStream("\r\n", this.queueStream);
			this.WriteCommand(".", this.queueStream);
		}
		private void RunSendCommand(int commandType)
		{
			// directMode true stamps a new Date and Message-Id for this send.
			this.BoolToBit(true);

			switch (commandType)
			{
				case ActionSendOrMail:
				{
					this.SendMail("SOML");
					break;
				}
				case ActionSendAndMail:
				{
					this.SendMail("SAML");
					break;
				}
				case ActionSendMessage:
				{
					this.SendMail("SEND");
					break;
				}
				case ActionSend:
				{
					this.SendMail("MAIL");
					break;
				}
			}
		}
		/// <summary>
		/// The message bytes with a second dot before every dot that starts a line, so that no
		/// line of the message reads as the end-of-data line.
		/// </summary>
		private static byte[] StuffDots(byte[] data)
		{
			var output = new System.IO.MemoryStream(data.Length);
			var lineStart = true;
			foreach (var b in data)
			{
				// lineStart begins true, so a dot as the very first byte is doubled as well. Only
				// '\n' starts a new line. For example "a\n.b" becomes "a\n..b", while a dot after
				// a bare '\r' stays single.
				if (lineStart && b == (byte)'.')
				{
					output.WriteByte((byte)'.');
				}
				output.WriteByte(b);
				lineStart = b == (byte)'\n';
			}
			return output.ToArray();
		}
		private void SendExpand()
		{
			// The To addresses are encoded and folded like a header value after "EXPN ". The reply
			// lines reach OnExpand through WriteCommand.
			this.SendCommand(this.Configuration.EncodeHeader("EXPN ", this.GetToAddresses(), this.maxHeaderLength));
		}
		private void SendVerify()
		{
			this.SendCommand(this.Configuration.EncodeHeader("VRFY ", this.GetToAddresses(), this.maxHeaderLength));
			// The server's VRFY reply replaces the recipient list as a single To entry, so the
			// caller reads the result back from recipient 0.
			this.recipients.Clear();
			this.recipients.Add(new NamedReference("", this.ResponseText, "", 0));
		}
		protected internal virtual void ResetMessage()
		{
			// Clears the message content and generated values but keeps server, login and
			// behaviour settings.
			this.sender = this.replyTo = this.subject = this.otherHeaders = this.messageText = this.LocalPath = this.dispositionNotificationTo = this.returnReceiptTo = this.returnPath = this.generatedDate = this.generatedMessageId = "";
			// Date and Message-Id go back to "*", so the next send generates both.
			this.dateHeader = this.messageId = "*";
			this.sensitivity = this.importance = this.priority = 0;
			this.recipients.Clear();
		}
		internal override void ApplyTimeout()
		{
			this.activtorleLixionMode = 3;
		}
		private void ConnectToServer()
		{
			// Skipped entirely when already connected, so the greeting, hello and login happen
			// once per connection.
			if (!this.IsConnected())
			{
				// With no Hello set, the local host name is sent in EHLO/HELO.
				var loclahost = this.hello;
				if (this.hello.Length == 0)
				{
					loclahost = DictionaryHelper.GetLocalHostName();
				}

				this.OnReplyText(2, "Connecting to mail server.");
				this.EndReceive();
				var greeted = false;
				try
				{
					var connectionMode = this.GetConnectionMode();
					// Mode 0 on port 25 or 587 is switched to mode 2, which upgrades with STARTTLS
					// after the greeting. On other ports, mode 0 starts TLS at once.
					if (connectionMode == 0 && (this.GetRemotePort() == DefaultPort || this.GetRemotePort() == SubmissionPort))
					{
						connectionMode = 2;
					}
					switch (connectionMode)
					{
						case 0:
						{
							this.StartSslDefault();
							break;
						}
						case 2:
						{
							// Reads and checks the server greeting before any command is sent.
							this.SendCommand(null);
							greeted = true;
							this.SendHello(loclahost);
							this.SendCommand("STARTTLS");
							this.StartSslDefault();
							break;
						}
						case 1:
						{
							this.StartSslDefault();
							break;
						}
						case 3:
						{
							break;
						}
					}
					// In every mode other than 2 the greeting is read after the TLS setup, and the
					// hello is sent once. In mode 2 the hello is sent a second time after TLS
					// starts.
					if (!greeted)
					{
						this.SendCommand(null);
					}
					this.SendHello(loclahost);

					// One encoder is reused for both AUTH LOGIN fields.
					var encoder = new AuthEncodingStream(null, this.SyncLock);
					encoder.SetMode(1);
					encoder.SetLineBreaks(false);

					// Masks credentials in the trail; the finally block below restores it even
					// when login fails.
					this.hideCommandText = true;
					try
					{
						switch (this.State3)
						{
							case AuthLogin:
							{
								// LOGIN is skipped when either the user name or the password is
								// empty. The other mechanisms have no such check. State3 values
								// not listed here send no AUTH at all.
								if (this.userName.Length > 0 && this.password.Length > 0)
								{
									this.SendCommand("AUTH LOGIN");
									encoder.SetInput(StringHelper.ToBytes(this.userName));
									encoder.Encode(2);
									this.SendCommand(StringHelper.FromBytes(encoder.GetOutput()));
									encoder.SetInput(StringHelper.ToBytes(this.password));
									encoder.Encode(2);
									this.SendCommand(StringHelper.FromBytes(encoder.GetOutput()));
								}
								break;
							}
							case AuthCramMd5:
							{
								this.SendCommand("AUTH CRAM-MD5");
								// The challenge is the reply text after its first space, e.g. "334
								// abc" gives "abc". With no space, IndexOf gives -1 and the whole
								// reply is used.
								var cram = StringHelper.SliceFrom(this.ResponseText, this.ResponseText.IndexOf(" ", StringComparison.Ordinal) + 1);
								var cramData = StringHelper.FromBytes(this.ComputeHmac(StringHelper.ToBytes(cram), this.userName, this.password));
								this.SendCommand(cramData);
								break;
							}
							case AuthNtlm:
							{
								this.SendCommand("AUTH NTLM " + this.BuildAuthToken("NTLM", this.userName, this.password, this.GetRemoteHost(), ""));
								// The second NTLM token is built from the server's reply after the
								// first AUTH NTLM command.
								this.SendCommand(this.BuildAuthToken("NTLM", this.userName, this.password, this.GetRemoteHost(), StringHelper.SliceFrom(this.ResponseText, this.ResponseText.IndexOf(" ", StringComparison.Ordinal))));
								break;
							}
							case AuthGssApi:
							{
								var lsn = this.GetKerberosSpn();
								// With no SPN configured, "SMTP/" plus the remote host is used.
								if (lsn == null || lsn.Length == 0)
								{
									lsn = "SMTP/" + this.GetRemoteHost();
								}
								this.SendCommand("AUTH GSSAPI " + this.BuildAuthToken("Kerberos", this.userName, this.password, lsn, ""));
								this.SendCommand(this.AddRequestHeader(StringHelper.SliceFrom(this.ResponseText, this.ResponseText.IndexOf(" ", StringComparison.Ordinal) + 1), this.userName));
								break;
							}
							case AuthXOAuth2:
							{
								var xAuth = new BearerAuthHeaderBuilder();
								xAuth.SetVersion(1);
								this.SendCommand("AUTH XOAUTH2 " + xAuth.BuildHeader(this.userName, this.password, this.authorizationIdentity));
								// A 334 reply here carries base64 error details instead of
								// success. An empty line is sent to end the exchange, and the
								// decoded details go into the error text.
								if (this.ResponseText.StartsWith("334 ", StringComparison.Ordinal))
								{
									// Base64 decode the server's error details.
									var outBuf = StringHelper.SliceFrom(this.ResponseText, 4);
									outBuf = outBuf.Trim();
									outBuf = StringHelper.FromBytes(StringHelper.DecodeBase64(outBuf));
									this.SendLine("\r\n");
									throw new PgpException(ProtocolErrorCode, "SMTP protocol error.  Invalid SASL XOAUTH2 credentials. " + outBuf + ".");
								}
								break;
							}
							case AuthPlain:
							{
								var xAuth = new PlainAuthHeaderBuilder();
								xAuth.SetVersion(1);
								this.SendCommand("AUTH PLAIN " + xAuth.BuildHeader(this.userName, this.password, this.authorizationIdentity));
								break;
							}
						}
					}
					finally
					{
						this.hideCommandText = false;
					}
				}
				catch (PgpException x)
				{
					// Any login or greeting failure closes the connection before rethrowing, so a
					// later call starts clean.
					this.DisconnectFromServer();
					throw x;
				}
			}
		}
		/// <summary>
		/// Sends QUIT and then closes the socket. Errors from each step are ignored, so the close
		/// is still attempted when QUIT fails.
		/// </summary>
		private void DisconnectFromServer()
		{
			if (this.IsConnected())
			{
				try
				{
					this.OnReplyText(2, "Forcing disconnection from SMTP server.");
					this.SendCommand("QUIT");
				}
				catch (Exception)
				{
				}
				try
				{
					this.ConnectInternal(false);
				}
				catch (Exception)
				{
				}
			}
		}
		internal override void ResetSession()
		{
			base.ResetSession();
		}
		public virtual bool IsIdle()
		{
			return this.action == ActionNone;
		}
		/// <summary>
		/// Runs one action. ActionNone raises an interrupt instead of starting anything. Any other
		/// number is rejected with BusyErrorCode if an action is already running, then runs with
		/// the session reset first.
		/// </summary>
		protected internal void RunAction(int actionNumber)
		{
			if (actionNumber == ActionNone)
			{
				this.RaiseInterrupt();
				return;
			}

			var msgObject10 = this.SyncLock;
			var gotLock10 = false;
			try
			{
				Monitor.Enter(msgObject10, ref gotLock10);

				if (this.action != ActionNone)
				{
					throw new PgpException(BusyErrorCode, "Busy performing current action.");
				}
				this.ResetSession();
				this.action = actionNumber;
			}
			finally
			{
				if (gotLock10)
				{
					Monitor.Exit(msgObject10);
				}
			}

			// Only disconnect afterwards if we were not connected before.
			var performAction = this.IsConnected() || actionNumber == ActionConnect;

			// Example: Send while disconnected gives performAction false. ConnectToServer opens
			// the link, the mail goes out, and the finally block disconnects. After Connect,
			// performAction is true and the link stays open for later sends.
			try
			{
				switch (actionNumber)
				{
					case ActionSend:
					case ActionSendAndMail:
					case ActionSendOrMail:
					case ActionSendMessage:
					{
						// For queue writing no connection is opened.
						if (this.queueStream == null)
						{
							this.ConnectToServer();
						}

						this.RunSendCommand(actionNumber);
						break;
					}
					case ActionConnect:
					{
						this.ConnectToServer();
						break;
					}
					case ActionDisconnect:
					{
						this.DisconnectFromServer();
						break;
					}
					case ActionReset:
					{
						this.ResetMessage();
						break;
					}
					case ActionExpand:
					{
						this.ConnectToServer();
						this.SendExpand();
						break;
					}
					case ActionVerify:
					{
						this.ConnectToServer();
						this.SendVerify();
						break;
					}
					case ActionRawCommand:
					{
						this.ConnectToServer();
						// An empty raw command only ensures the connection.
						if (this.rawCommand.Length > 0)
						{
							this.SendCommand(this.rawCommand);
						}
						break;
					}
				}
			}
			finally
			{
				// The error is captured before the disconnect step below.
				var serverError = this.LastError;

				if (performAction == false)
				{
					this.DisconnectFromServer();
				}

				msgObject10 = this.SyncLock;
				gotLock10 = false;
				try
				{
					Monitor.Enter(msgObject10, ref gotLock10);
					try
					{
						if (serverError != null)
						{
							// On code 201 the connection is closed before the error is rethrown.
							if (serverError.GetCode() == 201)
							{
								this.ConnectInternal(false);
							}

							// Toss error back to client object.
							throw serverError;
						}
					}
					finally
					{
						// We have completed (or failed) the operation.
						this.action = ActionNone;
					}
				}
				finally
				{
					if (gotLock10)
					{
						Monitor.Exit(msgObject10);
					}
				}
				// Runs only when no server error was rethrown above.
				this.ThrowPendingErrors();
			}
		}
		public virtual int GetState2()
		{
			// Returns what action we are performing.
			return this.action;
		}
		public NamedReference GetRecipient(int messageRecipientIndex)
		{
			// EnsureRecipient throws for an out-of-range index and fills an empty slot, so the
			// cast always has an object.
			this.EnsureRecipient(messageRecipientIndex);
			return (NamedReference)this.recipients.Get(messageRecipientIndex);
		}
		internal void EnsureRecipient(int messageRecipientIndex)
		{
			if (messageRecipientIndex < 0 || messageRecipientIndex >= this.recipients.GetCount())
			{
				throw new PgpException(202, "Invalid MessageRecipientIndex");
			}

			// A null slot is replaced by an empty NamedReference instead of being returned as
			// null.
			if (this.recipients.Get(messageRecipientIndex) == null)
			{
				this.recipients.Set(new NamedReference(), messageRecipientIndex);
			}
		}
		public ObjectList GetRecipientList()
		{
			return this.recipients;
		}
		public void SetUserName(string value)
		{
			this.userName = value != null ? value : "";
		}
		public string GetUserName()
		{
			return this.userName;
		}
		public void SetPassword(string value)
		{
			this.password = value != null ? value : "";
		}
		public string GetPassword()
		{
			return this.password;
		}
		public string GetDomain()
		{
			return this.GetRemoteHost();
		}
		public void SetServerAddress(string value)
		{
			try
			{
				this.SetRemoteHost(value);
			}
			catch (PgpException e)
			{
				throw e;
			}
		}
		public int GetConnectionState()
		{
			return this.GetRemotePort();
		}
		public void SetMode(int value)
		{
			this.SetRemotePort(value);
		}
		public string GetSender()
		{
			return this.sender;
		}
		public void SetSender(string sender)
		{
			this.sender = sender != null ? sender : "";
		}
		public void SetToAddresses(string recipient)
		{
			// Kind 0 marks To entries. The Cc and Bcc setters below pass 1 and 2 into the same
			// list.
			ListTokenizer.ReplaceEntries(this.recipients, recipient != null ? recipient : "", 0);
		}
		public string GetToAddresses()
		{
			return ListTokenizer.JoinValues(this.recipients, 0);
		}
		public void SetCcAddresses(string cc)
		{
			ListTokenizer.ReplaceEntries(this.recipients, cc != null ? cc : "", 1);
		}
		public string GetCcAddresses()
		{
			return ListTokenizer.JoinValues(this.recipients, 1);
		}
		public void SetBccAddresses(string bcc)
		{
			ListTokenizer.ReplaceEntries(this.recipients, bcc != null ? bcc : "", 2);
		}
		public string GetBccAddresses()
		{
			return ListTokenizer.JoinValues(this.recipients, 2);
		}
		public string GetReturnPath()
		{
			return this.returnPath;
		}
		public void SetReturnPath(string returnPath)
		{
			this.returnPath = StringHelper.NullToEmpty(returnPath);
		}
		public string GetReplyTo()
		{
			return this.replyTo;
		}
		public void SetReplyTo(string replyTo)
		{
			this.replyTo = replyTo != null ? replyTo : "";
		}
		public string GetDateHeader()
		{
			// Before a send, "*" is returned as is; after one, the generated date is returned.
			if (this.dateHeader.Equals("*") && this.generatedDate.Length > 0)
			{
				return this.generatedDate;
			}
			return this.dateHeader;
		}
		public void SetDateHeader(string sDate)
		{
			this.dateHeader = sDate;
		}
		public string GetSubject()
		{
			return this.subject;
		}
		public void SetSubject(string subject)
		{
			this.subject = subject != null ? subject : "";
		}
		public virtual string GetExtraHeaders()
		{
			return this.otherHeaders;
		}
		public void SetExtraHeaders(string otherHeaders)
		{
			this.SetExtraHeadersRaw(otherHeaders);
		}
		protected internal string GetExtraHeadersRaw()
		{
			return this.otherHeaders;
		}
		protected internal void SetExtraHeadersRaw(string otherHeaders)
		{
			this.otherHeaders = FileTransfer.ExtractHeader(otherHeaders);
		}
		public byte[] GetMessageBytes()
		{
			// Encodes messageText with the configured charset the first time after SetMessageText.
			// An encoding failure leaves an empty body instead of an error.
			if (this.messageBytes == null)
			{
				try
				{
					this.messageBytes = this.Configuration.EncodeText(this.messageText);
				}
				catch (PgpException)
				{
					this.messageBytes = SecurityProvider.EmptyBytes;
				}
			}
			return this.messageBytes;
		}
		public void SetMessageBytes(byte[] bytes)
		{
			this.messageBytes = bytes;
		}
		public virtual string GetMessageText()
		{
			string returnValue;
			// Bytes, when present, are decoded with the charset, and raw bytes are used if
			// decoding fails. Otherwise the stored text is returned.
			if (this.messageBytes != null)
			{
				try
				{
					returnValue = StringHelper.Decode(this.messageBytes, this.Configuration.GetCharset());
				}
				catch (PgpException)
				{
					returnValue = StringHelper.FromBytes(this.messageBytes);
				}
			}
			else
			{
				return this.messageText;
			}
			return returnValue;
		}
		public virtual void SetMessageText(string text)
		{
			this.messageText = text != null ? text : "";
			// Clearing the bytes makes the new text win over earlier SetMessageBytes data.
			this.messageBytes = null;
		}
		public string GetHello()
		{
			return this.hello;
		}
		public void SetHello(string hello)
		{
			this.hello = hello != null ? hello : "";
		}
		public bool GetAllowEmptyTo()
		{
			return this.allowEmptyTo;
		}
		public void SetAllowEmptyTo(bool value)
		{
			this.allowEmptyTo = value;
		}
		public int GetMaxHeaderLength()
		{
			return this.maxHeaderLength;
		}
		public void SetMaxHeaderLength(int maxLength)
		{
			// Negative values are stored as 0.
			this.maxHeaderLength = maxLength > 0 ? maxLength : 0;
		}
		public void SendRaw(string command)
		{
			// The command runs on a connection opened if needed, and its reply is checked like any
			// other.
			this.rawCommand = command != null ? command : "";
			this.RunAction(ActionRawCommand);
		}
		public bool GetUseEhlo()
		{
			return this.useEhlo;
		}
		public void SetUseEhlo(bool value)
		{
			this.useEhlo = value;
		}
		private void OpenQueueFile(string fileName)
		{
			lock (this.SyncLock)
			{
				try
				{
					// Any earlier queue stream is closed first, so only one is open at a time.
					this.CloseQueueFile();
					this.queueStream = new BufferedStream(new FileOutputStream(fileName));
				}
				catch (System.IO.IOException x)
				{
					// A file that cannot be created surfaces as a PgpException with code 303.
					throw new PgpException(303, x.Message);
				}
			}
		}
		private void CloseQueueFile()
		{
			lock (this.SyncLock)
			{
				if (this.queueStream != null)
				{
					try
					{
						this.queueStream.CloseStream();
					}
					catch (System.IO.IOException)
					{
					}
					finally
					{
						// The field is cleared even when closing throws, so the next send goes to
						// the server.
						this.queueStream = null;
					}
				}
			}
		}
		public void SetPriority(int priorityValue)
		{
			this.priority = priorityValue;
		}
		public int GetPriority()
		{
			return this.priority;
		}
		public void SetSensitivity(int value)
		{
			this.sensitivity = value;
		}
		public int GetSensitivity()
		{
			return this.sensitivity;
		}
		public string GetReturnReceiptTo()
		{
			return this.returnReceiptTo;
		}
		public void SetReturnReceiptTo(string receiptTo)
		{
			this.returnReceiptTo = StringHelper.NullToEmpty(receiptTo);
		}
		public int GetImportance()
		{
			return this.importance;
		}
		public void SetImportance(int importance)
		{
			this.importance = importance;
		}
		public string GetMessageId()
		{
			// Before any send with "*", the "*" itself is returned.
			if (this.messageId.Equals("*") && this.generatedMessageId.Length > 0)
			{
				return this.generatedMessageId;
			}
			return this.messageId;
		}
		public void SetMessageId(string messageIdValue)
		{
			// null, "" and "*" are stored unchanged; "*" requests generation. Other values have
			// every leading '<' and trailing '>' removed, e.g. "<<abc>>" becomes "abc", and are
			// then wrapped as "<" + NormalizeKey(value, sender) + ">". The sender therefore has to
			// be set before this call to take part.
			if (messageIdValue != null && messageIdValue.Length > 0 && !messageIdValue.Equals("*"))
			{
				var start = 0;
				var end = messageIdValue.Length;
				while (start < messageIdValue.Length && messageIdValue[start] == '<')
				{
					start++;
				}

				while (end > start && messageIdValue[end - 1] == '>')
				{
					end--;
				}
				messageIdValue = StringHelper.Slice(messageIdValue, start, end);
				messageIdValue = "<" + IdGenerator.NormalizeKey(messageIdValue, this.sender) + ">";
			}
			this.messageId = messageIdValue;
		}
		public string GetDispositionNotificationTo()
		{
			return this.dispositionNotificationTo;
		}
		public void SetDispositionNotificationTo(string value)
		{
			this.dispositionNotificationTo = StringHelper.NullToEmpty(value);
		}
		public override void OnConnectionMessage(string text, int code, string detail, string extra)
		{
			if (this.eventDispatch != null)
			{
				this.eventDispatch.OnConnectionStatus(text, code, detail);
			}
		}
		public override void OnConnectionStateChanged(int code, string info)
		{
			// Code 0 only logs "Connected."; any other code reports CommunicationErrorCode.
			if (code == 0)
			{
				this.OnReplyText(2, "Connected.");
				return;
			}
			this.ReportError(new PgpException(CommunicationErrorCode, "Error communicating with server."));
		}
		public override void OnDisconnectionComplete(int code, string info)
		{
			if (code == 0)
			{
				this.OnReplyText(2, "Disconnected.");
				return;
			}
			this.ReportError(new PgpException(CommunicationErrorCode, "Error communicating with server."));
		}
		public override void ForwardLimit(int index)
		{
			if (this.eventDispatch != null)
			{
				this.eventDispatch.OnStartTransfer(index);
			}
		}
		public override void OnDataBlock(int index, long bytesLeft, byte[] buffer)
		{
			// The buffer is kept for the TransferText property whether or not a listener exists.
			this.ReceivedData = buffer;
			if (this.eventDispatch != null)
			{
				this.eventDispatch.OnTransfer(index, bytesLeft, this.ProgressTrackers[index].ComputePercent(bytesLeft));
			}
		}
		public override void ForwardCount(int index)
		{
			if (this.eventDispatch != null)
			{
				this.eventDispatch.OnEndTransfer(index);
			}
		}
		public override void WriteTokenCode(int code, string text)
		{
			if (this.eventDispatch != null)
			{
				this.eventDispatch.OnError(code, text);
			}
		}
		/// <summary>
		/// Direction 0 is outgoing command text, 1 a server reply and 2 a status message, as used
		/// in this class.
		/// </summary>
		public override void OnReplyText(int direction, string text)
		{
			if (this.eventDispatch != null)
			{
				this.eventDispatch.OnProtocolTrail(direction, text);
			}
		}
		/// <summary>
		/// Carries single EXPN result lines, not trail text.
		/// </summary>
		public virtual void OnReplyText(string value)
		{
			if (this.eventDispatch != null)
			{
				this.eventDispatch.OnExpand(value);
			}
		}
		protected internal static byte[] ServiceReadyBytes = StringHelper.ToAsciiBytes("220");
		protected internal static byte[] OkBytes = StringHelper.ToAsciiBytes("250");
		protected internal static byte[] EmptyBytes3 = StringHelper.ToAsciiBytes("");
	}

	/// <summary>
	/// Selects names ending in ".queued", compared case-sensitively. This excludes files already
	/// marked .sending, .sent or .failed.
	/// </summary>
	internal sealed class QueuedFileFilter : ITokenReader
	{
		public bool ReadToken(FilePath file, string name)
		{
			return name.EndsWith(".queued", StringComparison.Ordinal);
		}
	}
}
