/*
 * POP3 client built on FileTransfer. Each public operation maps to an action code run by
 * PerformAction, which uses SyncLock to reject a second action while one is running and always
 * returns to ActionIdle in its finally block. Commands go through ExecuteCommand, which logs them
 * with credentials masked and throws on any reply that does not start with "+". For downloads and
 * listings, receiveState tells OnDataReceived how to handle each line from the transport: headers
 * fill the headers list and recipients, body lines go to the output file, message buffer and
 * transfer events, and LIST/UIDL lines become progress events. When the terminating line clears
 * receiveState, WaitForCompletion returns. Message index, the cached size and unique id, and the
 * parsed header fields are shared between these paths; SetMessageIndex and ClearMessage reset
 * them.
 */
using System;

namespace Ixvazo
{
internal class Pop3Session : FileTransfer
{
	public const int ProtocolError = 171;
	public const int CommunicationError = 172;
	public const int SaslError = 173;
	public const int BusyError = 174;
	public const int TimestampError = 10000;
	internal const int Pop3Port = 110;
	internal const int Pop3SecurePort = 995;
	/// <summary>
	/// Values of receiveState, which select how OnDataReceived treats each line; ReceiveNone hands
	/// lines to the base class.
	/// </summary>
	private const int ReceiveNone = 0;
	private const int ReceiveHeaders = 1;
	private const int ReceiveBody = 2;
	private const int ReceiveList = 3;
	private const int ReceiveUidl = 4;
	private const string ToHeaderName = "TO";
	private const string CcHeaderName = "CC";
	/// <summary>
	/// Codes passed to IntToString and PerformAction. ActionIdle means nothing is running; passing
	/// it in raises an interrupt instead of starting an action.
	/// </summary>
	internal const int ActionIdle = 0;
	internal const int ActionStat = 1;
	internal const int ActionReset = 2;
	internal const int ActionList = 3;
	internal const int ActionUidl = 4;
	internal const int ActionTop = 5;
	internal const int ActionRaw = 6;
	internal const int ActionListSize = 7;
	internal const int ActionUidlSize = 8;
	internal const int ActionRetrieveRaw = 9;
	internal const int ActionAuthenticate = 10;
	internal const int ActionApop = 11;
	public const int StateDisconnected = 0;
	public const int StattorleLixing = 1;
	public const int StateAuthenticating = 2;
	public const int StateTransaction = 3;
	public const int StateUpdate = 4;
	public const int StateClosing = 5;
	public const int StateFailed = 6;
	public const int StateReady = 7;

	/// <summary>
	/// Holds ActionIdle while no action runs. PerformAction changes it only under SyncLock, and
	/// GetState3 and IsReady read it.
	/// </summary>
	private int currentAction;
	private int receiveState;
	private int messageCount;
	private long mailboxSize;
	/// <summary>
	/// -1 sends "TOP n 0" (headers only), 0 sends "RETR n" (whole message), and a positive value
	/// sends "TOP n value". SetRetrieveLimit only stores 0 or positive values; GetDataStream sets
	/// -1 only for the length of its call.
	/// </summary>
	private int maxLines;
	private bool includeHeaders;
	private long bytesReceived;
	private ByteBuffer2 messageBuffer;
	/// <summary>
	/// 0 means not yet fetched; GetMessageSize fills it from a "LIST n" reply and SetMessageIndex
	/// clears it.
	/// </summary>
	private int messageSize;
	/// <summary>
	/// null means not yet fetched; GetUniqueId fills it from a "UIDL n" reply and SetMessageIndex
	/// clears it.
	/// </summary>
	private string uniqueId;
	/// <summary>
	/// True when the next body chunk begins a new line, so a leading '.' is handled only at the
	/// start of a line.
	/// </summary>
	private bool lineStart;
	private bool getMessageSize;
	private bool allowTerminationOctet;
	private IRecordSender eventSink;
	/// <summary>
	/// Set by ReadGreeting to the greeting text from its first '&lt;' onward. ConnectToServer sets
	/// it to null, and BuildApopDigest rejects null.
	/// </summary>
	private string apopTimestamp = "";
	/// <summary>
	/// 1-based position of the current message; SetMessageIndex never stores less than 1.
	/// </summary>
	private int messageIndex = 1;
	private string rawCommand = "";
	private string userName = "";
	private string password = "";
	private string authorizationIdentity = "";
	private bool autoDecodeHeaders = true;
	/// <summary>
	/// Name of the most recent named header line, so continuation lines of Content-Type are
	/// recognised too.
	/// </summary>
	private string lastHeaderName = "";
	private ObjectList headers = new ObjectList();
	/// <summary>
	/// -1 means no limit on stored headers; otherwise SendFormatted stops adding new headers at
	/// this count.
	/// </summary>
	private int maxHeaders = -1;
	private ObjectList recipients = new ObjectList();
	/// <summary>
	/// Position in headers of the last header added, used to reparse To and Cc after a continuation
	/// line; -1 means none since the body began.
	/// </summary>
	private int lastHeaderIndex = -1;
	/// <summary>
	/// Undecoded value of the previous header line, used by SendFormatted to join adjacent encoded
	/// words.
	/// </summary>
	private string lastRawValue = "";
	private string subjectText = "";
	private string fromText = "";
	private string dateText = "";
	private string ccText = "";
	private string replyToText = "";
	private string toText = "";
	private string charset = "";
	private bool populateMessageText = true;
	/// <summary>
	/// Makes ExecuteCommand log the next command as asterisks; set just before the XOAUTH2 token is
	/// sent on its own line.
	/// </summary>
	private bool maskNextCommand;

	public Pop3Session(object sink, object owner) : base(sink,owner)
	{
		if (sink is IRecordSender)
		{
			eventSink = (IRecordSender)sink;
		}
		
		// Sets the line terminator bytes; their length is also subtracted from the progress total
		// for each header line.
		SetRawSocketData(SecurityProvider.CrLfBytes);
		// A failure to set port 110 is swallowed, so the constructor still completes.
		try
		{
			this.SetRemotePort(110);
		}
		catch (PgpException)
		{
		}
		base.Mode = 110;
	}
	
	public override void AttachSink(object sink)
	{
		if (sink is IRecordSender)
		{
			eventSink = (IRecordSender)sink;
		}
		base.AttachSink(sink); 
	}

	/// <summary>
	/// Entering StateFailed sets useSystemSspi before the base class records the state.
	/// </summary>
	public override void SetState2(int state)
	{
		if (state == StateFailed)
		{
			useSystemSspi=true;
		}
		base.SetState2(state);
	}

	/// <summary>
	/// A valueless property returns the current setting as text; a property with a value stores it
	/// and returns "". Unknown names go to the base class. "charset" and "encoding" are kept
	/// locally for ResetSession and also passed on to the base, whose result is returned.
	/// </summary>
	protected internal override string ApplyConfigProperty(ConfigProperty property)
	{
		if (property.IsNamed("MaxHeaders"))
		{
			if (property.IsValueless())
			{
				return maxHeaders.ToString() ?? "";
			}
			maxHeaders = property.GetIntValue();
		}
		else if (property.IsNamed("IncludeHeaders"))
		{
			if (property.IsValueless())
			{
				return includeHeaders.ToString() ?? "";
			}
			includeHeaders = property.GetBooleanValue();
		}
		else if (property.IsNamed("GetMessageSize"))
		{
			if (property.IsValueless())
			{
				return getMessageSize.ToString() ?? "";
			}
			getMessageSize = property.GetBooleanValue();
		}
		else if (property.IsNamed("AuthorizationIdentity"))
		{
			if (property.IsValueless())
			{
				return authorizationIdentity ?? "";
			}
			authorizationIdentity = property.GetRawValue();
		}
		else if (property.IsNamed("AutoDecodeHeaders"))
		{
			if (property.IsValueless())
			{
				return GetAutoDecode().ToString() ?? "";
			}
			SetAutoDecode(property.GetBooleanValue());
		}
		else if (property.IsNamed("PopulateMessageText"))
		{
			if (property.IsValueless())
			{
				return populateMessageText.ToString() ?? "";
			}
			populateMessageText = property.GetBooleanValue();
		}
		else if (property.IsNamed("charset") || property.IsNamed("encoding"))
		{
			if (!property.IsValueless())
			{
				charset = property.GetRawValue();
			}
			return base.ApplyConfigProperty(property);
		}
		else if (property.IsNamed("AllowTerminationOctetInBody"))
		{
			if (property.IsValueless())
			{
				return allowTerminationOctet.ToString() ?? "";
			}
			allowTerminationOctet = property.GetBooleanValue();
		}
		else
		{
			return base.ApplyConfigProperty(property);
		}
		return "";
	}
	
	/// <summary>
	/// Runs ActionStat: connects if needed, authenticates with the mechanism in State3, then
	/// refreshes the message count and mailbox size.
	/// </summary>
	public void GetConfiguration()
	{
		this.IntToString(ActionStat);
	}
	
	/// <summary>
	/// Runs ActionUidl, which sends "DELE" for the current message index and then refreshes status.
	/// </summary>
	public void UpdateDelayClock()
	{
		this.IntToString(ActionUidl);
	}
	
	/// <summary>
	/// Runs ActionReset, which sends QUIT when connected and always closes the connection
	/// afterwards.
	/// </summary>
	public override void Disconnect()
	{
		this.IntToString(ActionReset);
	}
	
	/// <summary>
	/// Runs ActionTop, which sends RSET, then clears the stored charset so the next action does not
	/// reapply it.
	/// </summary>
	public override void Reset()
	{
		this.IntToString(ActionTop);
		charset="";
	}
	
	/// <summary>
	/// Clears receiveState under the same lock as the base interrupt, which ends the wait loop in
	/// WaitForCompletion.
	/// </summary>
	public override void Interrupt()
	{
		lock (SyncLock)
		{
			base.Interrupt();
			receiveState=ReceiveNone;
		}
	}
	
	public void GetRecordFile()
	{
		// When getMessageSize is on, the progress total is the message size from "LIST n", which
		// can itself contact the server; otherwise it is 0. The download then uses the current
		// retrieve limit.
		ProgressTrackers[1].Total = (getMessageSize ? GetMessageSize() : 0);
		this.IntToString(ActionList);
	}
	
	/// <summary>
	/// Forces a headers-only "TOP n 0" download. The finally block restores the previous limit even
	/// if the download throws.
	/// </summary>
	public void GetDataStream()
	{
		int savedLines=maxLines;
		maxLines=-1;
		try
		{
			this.IntToString(ActionList);
		}
		finally
		{
			maxLines=savedLines;
		}
	}
	
	/// <summary>
	/// Runs ActionListSize, which streams the full LIST reply through NotifyCode one message at a
	/// time.
	/// </summary>
	public void IsPlatformSecurityEnabled()
	{
		this.IntToString(ActionListSize);
	}
	
	/// <summary>
	/// Runs ActionUidlSize, which streams the full UIDL reply through NotifyStatus one message at a
	/// time.
	/// </summary>
	public void ListUniqueIds()
	{
		this.IntToString(ActionUidlSize);
	}
	
	public string ApplyConfig(string value)
	{
		return SyndicationDate.NormalizeToLocal(value);
	}
	
	/// <summary>
	/// With a stream attached, FileName is cleared so the OpenFileForWrite branches, which need a
	/// non-empty FileName, are skipped.
	/// </summary>
	public void SetEndpoint(ByteStream2 stream)
	{
		this.SetLocalStream(stream);
		if (LocalStream != null)
		{
			base.FileName = "";
		}
	}
	
	/**
	 *  Used by this namespace only to send a command to the server, and verify 
	 *  that the expected return code is received.
	 */
	private void ExecuteCommand(string command)
	{
		// A null command skips logging. ReadGreeting passes null and then takes the greeting from
		// ResponseText.
		if (command != null)
		{
			lock (SyncLock)
			{
				string logged = command;
				// Credentials are masked before the command is echoed through OnReplyText code 0.
				// The one-shot mask flag is cleared after every command.
				if (logged.StartsWith("PASS ", StringComparison.Ordinal))
				{
					logged = "PASS ********";
				}
				else if (logged.StartsWith("AUTH PLAIN ", StringComparison.Ordinal))
				{
					logged = "AUTH PLAIN ********";
				}
				else if (logged.StartsWith("AUTH XOAUTH2 ", StringComparison.Ordinal))
				{
					logged = "AUTH XOAUTH2 ********";
				}
				else if (maskNextCommand)
				{
					logged = "********";
				}
				maskNextCommand = false;
				OnReplyText(0, logged);
			}
		}
		
		this.SendCommand(command, "\r\n");
		
		lock (SyncLock)
		{
			OnReplyText(1, base.ResponseText);
		}
		// Any reply not starting with "+", such as "-ERR ...", throws ProtocolError with the reply
		// text. "+ " continuation replies pass.
		if (!base.ResponseText.StartsWith("+", StringComparison.Ordinal))
		{
			throw new PgpException(ProtocolError, "POP protocol error. " + base.ResponseText + ".");
		}
	}
	
	/**
	 *  Used by this namespace only to parse the "Subject", "From", "Date", "Cc",
	 *  "Reply-To" and "To" headers.
	 */
	private void ParseHeaderFields()
	{
		// A later header with the same name overwrites the field set by an earlier one.
		for (int index=0; index<headers.GetCount(); index++)
		{
			TextAccumulator header=(TextAccumulator)headers.Get(index);
			if ( header.MatchesPrefix("subject") )
			{
				subjectText = header.GetContent();
			}
			else if ( header.MatchesPrefix("from") )
			{
				fromText = header.GetContent();
			}
			else if ( header.MatchesPrefix("date") )
			{
				dateText = header.GetContent();
			}
			else if ( header.MatchesPrefix("cc") )
			{
				this.ccText = header.GetContent();
			}
			else if ( header.MatchesPrefix("reply-to") )
			{
				replyToText = header.GetContent();
			}
			else if ( header.MatchesPrefix("to") )
			{
				toText = header.GetContent();
			}
		}
	}
	
	/**
	 *  Used by this namespace only to zero out class data members.
	 */
	private void ClearMessage()
	{
		// A fresh empty buffer is created here so body bytes are collected during the download;
		// the append paths skip collection while the buffer is null.
		lastHeaderName = subjectText = fromText = dateText = this.ccText = replyToText = toText = "";
		headers.Clear();
		messageBuffer = new ByteBuffer2();
	}
	
	/**
	 *  Used by this namespace only to wait for the command response.
	 */
	private void WaitForCompletion()
	{
		// Enables sending, then loops calling GetSyncLock while receiveState is not ReceiveNone.
		// It returns when OnDataReceived handles a terminating line or Interrupt clears the state.
		lock (SyncLock)
		{
			this.SetSendEnabled(true);
			while ( receiveState != ReceiveNone )
			{
				GetSyncLock();
			}
		}
		this.SetSendEnabled(false);
	}
	
	/**
	 *  Used by this namespace only to send the STAT command to the server.
	 *  STAT is used to retrieve status information about the account--total # 
	 *  of messages and total size of the mailbox (in bytes).
	 */
	private void RefreshStatus()
	{
		ExecuteCommand("STAT");
		
		// For a reply such as "+OK 3 1200", the space searched from position 5 separates the two
		// numbers: the count comes from position 4 up to that space (3), and the size from after
		// it (1200). A malformed reply throws from Parse.
		int separator = base.ResponseText.IndexOf(' ', 5);
		string text = StringHelper.Substring(base.ResponseText, 4, separator);
		messageCount = int.Parse(text);
		
		text = StringHelper.Substring(base.ResponseText, separator + 1);
		mailboxSize = long.Parse(text);
	}
	
	internal override void ResetSession()
	{
		// Reapplies the configured charset at the start of every action, replacing any charset
		// picked up from a previous message's Content-Type.
		base.ResetSession();
		Configuration.SetCharset(charset);
	}
	
	/// <summary>
	/// Takes the charset parameter of a Content-Type header value, when it has one, as the
	/// charset of the message text.
	/// </summary>
	private void SetCharsetFromContentType(string contentType)
	{
		// If several charset parameters appear, the last one wins.
		ObjectList parameters = MimeParameter.ParseParameters(contentType);
		for (int i = 0; i < parameters.GetCount(); i++)
		{
			MimeParameter parameter = (MimeParameter) parameters.Get(i);
			if (parameter.MatchesName("charset"))
			{
				Configuration.SetCharset(parameter.GetValue());
			}
		}
	}

	/**
	 * Returns true when no action is in progress.
	 */
	public bool IsReady()
	{
		return (currentAction == ActionIdle);
	}

	public void IntToString(int action)
	{
		this.PerformAction(action);
	}
	
	private void PerformAction(int action)
	{
		// ActionIdle skips the busy check and only raises an interrupt, so it can be used while
		// another action is running.
		if (action == ActionIdle)
		{
			this.RaiseInterrupt();
			return;
		}
		
		lock (SyncLock)
		{
			// The busy check and the assignment of currentAction share one lock, so two threads
			// cannot both start an action.
			if (currentAction != ActionIdle)
			{
				throw new PgpException(BusyError, "Busy performing current action.");
			}
			ResetSession();
			currentAction = action;
		}
		
		try
		{
			switch (action)
			{
				case ActionStat:
				{
					// Connect if not already connected.
					if (!IsConnected())
					{
						this.ConnectToServer();
					}
					
					// State3 selects the login: 0 USER/PASS, 1 CRAM-MD5, 2 NTLM, 3 APOP, 4 PLAIN,
					// 5 DIGEST-MD5, 6 GSSAPI, 7 XOAUTH2. Any other value sends no login but still
					// refreshes status.
					int mechanism = base.State3;
					switch(mechanism)
					{
						case 0:
						{
							ExecuteCommand("USER " + userName);
							ExecuteCommand("PASS " + password);
							break;
						}
						case 1:
						{
							ExecuteCommand("AUTH CRAM-MD5");
							// The server's challenge is the reply text after its first space.
							string challenge = StringHelper.Substring(base.ResponseText, base.ResponseText.IndexOf(" ",StringComparison.Ordinal) + 1);
							byte[] digest = this.ComputeHmac(StringHelper.GetBytes(challenge), userName, password);
							ExecuteCommand(StringHelper.GetString(digest));
							break;
						}
						case 2:
						{
							ExecuteCommand("AUTH NTLM");
							// NTLM takes two rounds: a first token built with an empty challenge,
							// then a second built from the challenge in the server's reply to the
							// first.
							ExecuteCommand(this.BuildAuthToken("NTLM", userName, password, this.GetRemoteHost(), ""));
							ExecuteCommand(this.BuildAuthToken("NTLM", userName, password, this.GetRemoteHost(), StringHelper.Substring(base.ResponseText, base.ResponseText.IndexOf(" ",StringComparison.Ordinal) + 1)));
							break;
						}
						case 3:
						{
							ExecuteCommand("APOP " + userName + " " + BuildApopDigest());
							break;
						}
						case 4:
						{
							PlainAuthHeaderBuilder plainBuilder = new PlainAuthHeaderBuilder();
							plainBuilder.SetVersion(1);
							ExecuteCommand("AUTH PLAIN " + plainBuilder.BuildHeader(userName, password, authorizationIdentity));
							break;
						}
						case 5:
						{
							DigestAuthHeaderBuilder digestBuilder = new DigestAuthHeaderBuilder();
							digestBuilder.SetVersion(1);
							digestBuilder.SetDigestUri("pop/" + this.GetHost());
							ExecuteCommand("AUTH DIGEST-MD5");
							digestBuilder.ProcessChallenge(StringHelper.Substring(base.ResponseText, base.ResponseText.IndexOf(" ",StringComparison.Ordinal) + 1));
							string response = digestBuilder.BuildHeader(userName, password, authorizationIdentity);
							// Line breaks are removed so the digest response goes out as a single
							// command line.
							ExecuteCommand(response.Replace("\r\n",""));
							break;
						}
						case 6:
						{
							string servicePrincipal = (this.GetKerberosSpn());
							// With no configured SPN, "POP3/" plus the remote host is used.
							if (servicePrincipal == null || servicePrincipal.Length == 0)
							{
								servicePrincipal = "POP3/" + this.GetRemoteHost();
							}
							ExecuteCommand("AUTH GSSAPI");
							ExecuteCommand(this.BuildAuthToken("Kerberos", userName, password, servicePrincipal, ""));
							ExecuteCommand(this.AddRequestHeader(StringHelper.Substring(base.ResponseText, base.ResponseText.IndexOf(" ",StringComparison.Ordinal) + 1), userName));
							break;
						}
						case 7:
						{
							BearerAuthHeaderBuilder bearerBuilder = new BearerAuthHeaderBuilder();
							bearerBuilder.SetVersion(1);
							string authCommand = ("AUTH XOAUTH2");
							string token = bearerBuilder.BuildHeader(userName, password, authorizationIdentity);
							// If "AUTH XOAUTH2 " plus the token and CRLF would exceed 255
							// characters, the command is sent alone and the token follows after a
							// "+ " continuation, masked in the log. For example, 12 + 250 + 2 =
							// 264 takes this path.
							if ( authCommand.Length + token.Length + 2 > 255 )
							{
								ExecuteCommand(authCommand);
								if (base.ResponseText.StartsWith("+ ",StringComparison.Ordinal))
								{
									maskNextCommand = true;
									ExecuteCommand(token);
								}
							}
							else
							{
								ExecuteCommand(authCommand + " " + token);
							}
							
							// Server response is a failure message.
							if (base.ResponseText.StartsWith("+ ",StringComparison.Ordinal))
							{
								string reason = StringHelper.Substring(base.ResponseText,2);
								reason = reason.Trim();
								reason = StringHelper.ToText(StringHelper.DecodeBase64(reason));
								ExecuteCommand("\r\n");
								throw new PgpException(ProtocolError, "POP protocol error.  Invalid SASL XOAUTH2 credentials. " + reason + ".");
							}
							break;
						}
					}
					// Runs after every mechanism, so a successful login always leaves the message
					// count and mailbox size current.
					this.RefreshStatus();
					break;
				}
				case ActionReset:
				{
					if (IsConnected())
					{
						try
						{
							lock (SyncLock)
							{
								OnReplyText(2, "Forcing disconnection from POP server.");
							}
							ExecuteCommand("QUIT");
						}
						finally
						{
							// The connection is closed in finally, so a failed QUIT still
							// disconnects.
							ConnectInternal(false);
						}
					}
					break;
				}
				case ActionTop:
				{
					ExecuteCommand("RSET");
					break;
				}
				case ActionUidl:
				{
					ExecuteCommand("DELE " + messageIndex.ToString());
					this.RefreshStatus();
					break;
				}
				case ActionList:
				{
					recipients.Clear();
					string command;
					// Reset internal state for this operation.
					lock (SyncLock)
					{
						this.ClearMessage();
						
						// Issue download command.
						int lines = maxLines;
						// Chooses between TOP and RETR from maxLines; see the field comment for
						// the three cases.
						switch(lines)
						{
							case -1:
							{
								command = "TOP " + messageIndex.ToString() + " 0";
								break;
							}
							case 0:
							{
								command = "RETR " + messageIndex.ToString();
								break;
							}
							default:
							{
								command = "TOP " + messageIndex.ToString() + " " + maxLines.ToString();
								break;
							}
						}
					}
					ExecuteCommand(command);
					
					// Ready to receive incoming message data from server.
					receiveState = ReceiveHeaders;
					bytesReceived = 0;
					
					// Open the output file if headers are included.
					if (includeHeaders)
					{
						// With headers included, the output file is opened now; otherwise
						// BeginBody opens it. Open errors are recorded and reported, and the
						// download continues.
						if ((base.FileName).Length != 0)
						{
							try
							{
								this.OpenFileForWrite(0);
							}
							catch (PgpException ex)
							{
								this.SetLastException(ex);
								this.ReportError(ex);
							}
						}
						
						this.ForwardLimit(1);
					}
					
					// Wait for command to complete.
					this.WaitForCompletion();
					// The named header fields are filled only after the whole message has arrived.
					this.ParseHeaderFields();
					break;
				}
				case ActionListSize:
				{
					this.ExecuteCommand("LIST");
					receiveState = ReceiveList;
					this.WaitForCompletion();
					break;
				}
				case ActionUidlSize:
				{
					this.ExecuteCommand("UIDL");
					receiveState = ReceiveUidl;
					this.WaitForCompletion();
					break;
				}
				case ActionRetrieveRaw:
				{
					// Sends only STAT, for GetMailboxSize.
					this.RefreshStatus();
					break;
				}
				case ActionAuthenticate:
				{
					// "LIST n" has a single-line reply, which GetMessageSize parses.
					this.ExecuteCommand("LIST " + messageIndex.ToString());
					break;
				}
				case ActionApop:
				{
					// "UIDL n" has a single-line reply, which GetUniqueId parses.
					this.ExecuteCommand("UIDL " + messageIndex.ToString());
					break;
				}
				case ActionRaw:
				{
					// An empty raw command sends nothing.
					if (rawCommand.Length > 0)
					{
						this.ExecuteCommand(this.rawCommand);
					}
					break;
				}
			}
		}
		finally
		{
			lock (SyncLock)
			{
				try
				{
					// A pending error with code 201 first marks the session disconnected, then the
					// pending errors are thrown. The inner finally returns currentAction to
					// ActionIdle even when this throws.
					if (this.LastError != null)
					{
						if (this.LastError.GetErrorCode() == 201)
						{
							try
							{
								SetConnected(false, true);
							}
							catch (PgpException)
							{
							}
						}
						this.ThrowPendingErrors();
					}
				}
				finally
				{
					currentAction = ActionIdle;
					this.RestorePreviousThread();
				}
			}
		}
	}

	internal override void ApplyTimeout()
	{
		activtorleLixionMode = 3;
	}
	
	/**
	 *  Used by this namespace only to verify connection with server is ok and 
	 *  to authenticate the user's credentials.
	 */
	private void ConnectToServer()
	{
		// Reset necessary data members
		messageCount = 0;
		mailboxSize = 0;
		apopTimestamp = null;
		
		OnReplyText(2, "Connecting to mail server.");
		this.EndReceive();
		// Resets the index to 1 and clears all cached message state for the new connection.
		this.SetMessageIndex(1);
		
		// Should a secure connection be used here?
		bool startTls = false;
		int mode = this.GetConnectionMode();
		// Automatic mode uses STARTTLS on the default POP3 port.
		if (mode == 0 && this.GetRemotePort() == Pop3Port)
		{
			mode = 2;
		}
		switch (mode)
		{
			case 0: // Automatic
			{
				StartSslDefault();
				break;
			}
			case 2: // Force use of STARTTLS
			{
				// Under STARTTLS the greeting is read in plain text before STLS, so it is not read
				// again after TLS starts.
				this.ReadGreeting();
				startTls = true;
				ExecuteCommand("STLS");
				StartSslDefault();
				break;
			}
			case 1:// Force SSL (doesn't use STARTTLS).
			{
				StartSslDefault();
				break;
			}
		}
		
		//For the cases in which STARTTLS is not used, read the greeting.
		if (!startTls)
		{
			this.ReadGreeting();
		}
	}
	
	private void ReadGreeting()
	{
		ExecuteCommand(null);
		// The timestamp runs from the first '<' to the end of the reply; "+OK ready <x@y>" gives
		// "<x@y>".
		int start = base.ResponseText.IndexOf("<",StringComparison.Ordinal);
		if (start > -1)
		{
			apopTimestamp = StringHelper.Substring(base.ResponseText, start);
		}
	}

	private string BuildApopDigest()
	{
		// Null means the greeting had no '<', so APOP cannot be used.
		if (apopTimestamp == null)
		{
			throw new PgpException(TimestampError, "APOP timestamp not found.");
		}
		return StringHelper.EncodeTextByCode(8, StringHelper.EncodeTextByCode(6, apopTimestamp + password));
	}

	/**
	 * Returns a common constant describing the current operation.
	 */
	public int GetState3()
	{
		return currentAction;
	}
	public void SetAutoDecode(bool value)
	{
		autoDecodeHeaders = value;
	}
	public bool GetAutoDecode()
	{
		return autoDecodeHeaders;
	}

	/**
	 * Retrieves received and decoded NamedReference object.  <b>Index</b> must be between 0 and MessageRecipientCount - 1.
	 */
	public NamedReference SetState(int index)
	{
		// Returns the recipient at the index, creating an empty NamedReference in an empty slot.
		// An index outside 0..count-1 throws error 202.
		this.EnsureRecipient(index);
		return (NamedReference)recipients.Get(index);
	}
	
	internal void EnsureRecipient(int index)
	{
		if (index < 0  ||  index >= recipients.GetCount())
		{
			throw new PgpException(202, "Invalid MessageRecipientIndex.");
		}
		if (recipients.Get(index) == null)
		{
			recipients.Set(new NamedReference(), index);
		}
	}

	/**
	 * Retrieves reference to list of NamedReference objects representing recipients of the current message.
	 */
	public ObjectList GetRecipients()
	{
		return recipients;
	}

	/**
	 * Retrieves total number of recipients for the current message.
	 */
	public int RecipientCount()
	{
		return recipients.GetCount();
	}

	/// <summary>
	/// A negative count is ignored.
	/// </summary>
	public void TrimRecipients(int index)
	{
		if (index>=0)
		{
			recipients.SetCount(index);
		}
	}
	
	/**
	 * Retrieves host name of the POP3 server.
	 */
	public string GetHost()
	{
		return this.GetRemoteHost();
	}
	public void SetHost(string host)
	{
		this.SetRemoteHost(host);
	}

	/**
	 * Retrieves TCP port number that the POP3 server is listening on.
	 */
	public int GetConnectionState()
	{
		return this.GetRemotePort();
	}
	public void SetTimeout(int port)
	{
		this.SetRemotePort(port);
	}

	/**
	 * Retrieves user name for mail account.
	 */
	public string GetUserName()
	{
		return userName;
	}
	public void GetLength(string value)
	{
		// null is stored as "", so commands never contain "null".
		userName = (value != null) ? value : "";
	}

	/**
	 * Retrieves password for mail account.
	 */
	public string GetPassword()
	{
		return password;
	}

	public void ParseLong(string value)
	{
		password = (value != null) ? value : "";
	}

	/**
	 * Retrieves the server's unique id of the current message.  Only valid while connected.
	 */
	public string GetUniqueId()
	{
		// Returns "" when disconnected. For a reply "+OK 1 abc", the first space found from
		// position 4 precedes "abc". On failure the error is reported, "" is returned, and the
		// cache stays null so the next call asks again.
		if (!this.IsConnected())
		{
			return "";
		}
		if (uniqueId==null)
		{
			// Only get if not already retrieved from server.
			try
			{
				this.IntToString(ActionApop);
				uniqueId = StringHelper.Substring(base.ResponseText, base.ResponseText.IndexOf(' ',4) + 1);				
			}
			catch (Exception ex)
			{
				this.ReportError(new PgpException(ex));
				return "";
			}
		}
		return uniqueId;
	}

	/**
	 * Retrieves number of messages in mailbox.
	 */
	public int GetMessageCount()
	{
		return messageCount;
	}

	/**
	 * Retrieves number of octets in all messages currently in mailbox.
	 */
	public long GetMailboxSize()
	{
		try
		{
			// Sends STAT on every call. On failure it reports the error and returns the last known
			// size.
			this.IntToString(ActionRetrieveRaw);
		}
		catch (Exception ex)
		{
			this.ReportError(new PgpException(ex));
		}
		return mailboxSize;
	}

	/**
	 * Retrieves index number of current message.
	 */
	public int GetMessageIndex()
	{
		return messageIndex;
	}
	
	/**
	 * Sets index number of current message.
	 */
	public void SetMessageIndex(int index)
	{
		lock (SyncLock)
		{
			// Values below 1 are stored as 1; for example, 0 becomes 1.
			messageIndex = ((index < 1) ? 1 : index);
			headers.Clear();
			// With the buffer null, GetMessageBody returns "" and GetBodyBytes returns an empty
			// array until a download or AppendBody fills it.
			messageBuffer = null;
			
			// Reset total message size.
			messageSize = 0;
			uniqueId = null;
		}
	}
	
	/**
	 * Retrieves size in octets of current message.
	 */
	public int GetMessageSize()
	{
		if (!this.IsConnected())
		{
			return 0;
		}
		if (messageSize == 0)
		{
			try
			{
				this.IntToString(ActionAuthenticate);
				// Parses the size after the second space, so "+OK 2 4096" gives 4096. On failure
				// it stays 0 and the next call retries.
				messageSize = int.Parse(StringHelper.Substring(base.ResponseText, base.ResponseText.IndexOf(' ',4) + 1));
			}
			catch (Exception ex)
			{
				this.ReportError(new PgpException(ex));
			}
		}
		return messageSize;
	}

	/**
	 * Retrieves number of body lines to be downloaded from the server with each message.  0 downloads the entire message.
	 */
	public int GetRetrieveLimit()
	{
		return maxLines;
	}
	public void SetRetrieveLimit(int lines)
	{
		// Negative values become 0, which downloads the whole message.
		if (lines > 0)
		{
			maxLines = lines;
		}
		else
		{
			maxLines = 0;
		}
	}

	/**
	 * Retrieves whether or not the incoming message's headers are written to the output.
	 */
	public bool GetIncludeHeaders()
	{
		return includeHeaders;
	}
	public void SetIncludeHeaders(bool value)
	{
		includeHeaders = value;
	}

	/**
	 * Sends a raw command to the server.
	 */
	public void SendRawCommand(string command)
	{
		rawCommand = ((command != null)) ? command : "";
		this.IntToString(ActionRaw);
	}
	
	/**
	 * Retrieves list of TextAccumulator objects representing headers for current message.
	 */
	public ObjectList GetHeaders()
	{
		lock (SyncLock)
		{
			return headers;
		}
	}

	/**
	 * Retrieves text of current message.
	 */
	public string GetMessageBody()
	{
		lock (SyncLock)
		{
			if (messageBuffer==null)
			{
				return "";
			}
			try
			{
				return messageBuffer.ToText();
			}
			catch (PgpException)
			{
				return messageBuffer.ToText();
			}
		}
	}
	
	/**
	 * Retrieves all headers for current message, including the header names.
	 */
	public string GetHeadersText()
	{
		// Each header becomes "Name: content" plus CRLF; a header with no name starts with just a
		// space. For example, Subject "Hi" gives "Subject: Hi\r\n".
		string text="";
		for (int index=0; index<headers.GetCount(); index++)
		{
			if ( ((TextAccumulator)headers.Get(index)).GetPrefix().Length > 0 )
			{
				text = text + ((TextAccumulator)headers.Get(index)).GetPrefix() + ":";
			}
			text = text + " " + ((TextAccumulator)headers.Get(index)).GetContent() + "\r\n";
		}
		return text;
	}

	/**
	 * Sets all headers for current message, including the header names.
	 */
	public void SetHeaderText(string text)
	{
		HeaderBlock.ParseInto(headers, text);
	}

	internal void AppendBody(byte[] data)
	{
		if (messageBuffer==null)
		{
			messageBuffer = new ByteBuffer2();
		}
		messageBuffer.Load(data);
	}
	
	/**
	 * Retrieves all bytes of current message.
	 */
	public byte[] GetBodyBytes()
	{
		if (messageBuffer != null)
		{
			return messageBuffer.ToByteArray(); 
		}
		return SecurityProvider.EmptyBytes;
	}

	/**
	 * Replaces all bytes of current message.
	 */
	public void SetBodyBytes(byte[] data)
	{
		// Clearing first makes AppendBody start a new buffer, so the old content is replaced.
		messageBuffer = null;
		AppendBody(data);
	}

	/**
	 * Retrieves the subject of the current message.
	 */
	public string GetSubject()
	{
		return subjectText;
	}

	/**
	 * Retrieves the sender of the current message.
	 */
	public string GetFrom()
	{
		return fromText;
	}

	/**
	 * Retrieves the date of the current message.
	 */
	public string GetDate()
	{
		return dateText;
	}

	/**
	 * Retrieves the CC portion of the current message.
	 */
	public string GetCc()
	{
		return this.ccText;
	}

	/**
	 * Retrieves the ReplyTo portion of the current message.
	 */
	public string GetReplyTo()
	{
		return replyToText;
	}

	/**
	 * Retrieves the to portion of the current message.
	 */
	public string GetTo()
	{
		return toText;
	}
	public override void OnConnectionMessage(string message, int code, string detail, string extra)
	{
		if (eventSink!=null)
		{
			eventSink.RaiseStatusEvent(message, code, detail);
		}
	}
	public override void OnConnectionStateChanged(int code, string description)
	{
		if (code==0)
		{
			this.OnReplyText(2, "Connected.");
		}
		else
		{
			this.ReportError(new PgpException(CommunicationError, "Error communicating with server."));
		}
	}
	public override void OnDisconnectionComplete(int code, string description)
	{	
		if (code==0)
		{
			this.OnReplyText(2, "Disconnected.");
		}
		else
		{
			this.ReportError(new PgpException(CommunicationError, "Error communicating with server."));
		}
	}

	/// <summary>
	/// Called at the blank line that ends the headers, or when a lone "." arrives while still
	/// reading headers. Without includeHeaders it opens the output file here, then switches to body
	/// parsing and drops continuation tracking.
	/// </summary>
	private void BeginBody()
	{
		// Open the output file if headers are not included.
		if (!includeHeaders && (base.FileName).Length != 0)
		{
			try
			{
				this.OpenFileForWrite(0);
			}
			catch (PgpException ex)
			{
				this.SetLastException(ex);
				this.ReportError(ex);
			}
		}
		
		lineStart = true;
		receiveState = ReceiveBody;
		
		ForwardLimit(1);

		lastHeaderIndex = -1;
		lastRawValue="";
	}
	
	public override void OnDataReceived(byte[] data, bool lineEnd)
	{
		// A lone "." while still in the header state first switches to body parsing, so the body
		// case below treats it as the end of the message.
		if ( receiveState == ReceiveHeaders & lineEnd && data.Length==1 && data[0] == 46 )
		{
			BeginBody();
		}
		
		switch (receiveState)
		{
			case ReceiveNone:
			{
				base.OnDataReceived(data, lineEnd);
				break;
			}
			case ReceiveHeaders:
			{
				// Header lines reach the output and the message buffer only when headers are
				// included; they are parsed either way.
				if (includeHeaders)
				{
					try
					{
						this.WriteChunk(data, (lineEnd) ? SecurityProvider.CrLfBytes : SecurityProvider.EmptyBytes);
					}
					catch (PgpException ex)
					{
						this.SetLastException(ex);
						this.ReportError(ex);
					}
					if ( messageBuffer !=null && populateMessageText )
					{
						messageBuffer.Append(data).Append( ( lineEnd ) ? SecurityProvider.CrLfBytes : SecurityProvider.EmptyBytes );
					}
				}
				
				if (lineEnd)
				{
					if (data.Length==0)
					{
						// The progress total is reduced only while it stays non-negative.
						if (ProgressTrackers[1].Total >= this.GetRawSocketData().Length)
						{
							ProgressTrackers[1].Total -= this.GetRawSocketData().Length;
						}
						
						BeginBody();
						break;
					}
					// Each header line takes its length plus the terminator from the remaining
					// total; for example, a 30-byte line takes 1000 down to 968.
					if (ProgressTrackers[1].Total >= data.Length + GetRawSocketData().Length)
					{
						ProgressTrackers[1].Total -= data.Length + GetRawSocketData().Length;
					}
					string line = StringHelper.ToText(data);
					string name = HeaderBlock.ExtractName(line);
					string value = HeaderBlock.ExtractValue(line);
					// The undecoded value is kept for SendFormatted's encoded-word joining.
					string rawValue=value;
					if ( autoDecodeHeaders )
					{
						value = Configuration.DecodeWords(value);
					}
					// The line is stored before recipients are parsed, so a continuation is
					// already part of the header content reparsed below.
					this.SendFormatted(name, value, rawValue);
					if (name.Length > 0)
					{
						if (StringHelper.EqualsIgnoreCase(name, ToHeaderName))
						{
							// To entries are stored with kind 0 and Cc entries with kind 1.
							ListTokenizer.ReplaceEntries(recipients, value, 0);
						}
						else if (StringHelper.EqualsIgnoreCase(name, CcHeaderName))
						{
							ListTokenizer.ReplaceEntries(recipients, value, 1);
						}
					}
					else if (value.Length > 0 && lastHeaderIndex > -1)
					{
						try
						{
							TextAccumulator header = (TextAccumulator)headers.Get(lastHeaderIndex);
							if (StringHelper.EqualsIgnoreCase(ToHeaderName, header.GetPrefix()))
							{
								ListTokenizer.ReplaceEntries(recipients, header.GetContent(), 0);
							}
							else if (StringHelper.EqualsIgnoreCase(CcHeaderName, header.GetPrefix()))
							{
								ListTokenizer.ReplaceEntries(recipients, header.GetContent(), 1);
							}
						}
						catch (PgpException ex)
						{
							this.SetLastException(ex);
							this.ReportError(ex);
						}
					}
				
					if (name.Length > 0)
					{
						lastHeaderName = name;
					}
					// Uses lastHeaderName so Content-Type continuation lines also update the
					// charset of the message buffer.
					if (StringHelper.EqualsIgnoreCase(lastHeaderName, "Content-Type"))
					{
						SetCharsetFromContentType(value);
						if ( messageBuffer !=null )
						{
							messageBuffer.SetCharset(Configuration.GetCharset());
						}
					}
				}
				break;
			}
			case ReceiveBody:
			{
				int length = data.Length;
				// Undoes dot-stuffing: a leading '.' is removed, so "..abc" becomes ".abc". A lone
				// "." ends the message unless allowTerminationOctet is on and more data is
				// waiting.
				if (lineStart && length > 0 && data[0] == 46)	// '.'
				{
					length--;
					if (length == 0)
					{
						if (!allowTerminationOctet  ||  !Transport.GetDataAvailable())
						{
							// Closes the output, raises the count event, and clears receiveState,
							// which ends WaitForCompletion.
							base.CloseLocalFile();
							this.ForwardCount(1);
							
							receiveState = ReceiveNone;
							DictionaryHelper.Commit(SyncLock);
							break;
						}
					}
					// With allowTerminationOctet off, the leading dot is always stripped; with it
					// on, a lone "." is kept.
					if( !allowTerminationOctet  ||  length > 0)
					{
						byte[] line = data;
						data = new byte[length];
						SystemUtils.CopyElements(line, 1, data, 0, length);
					}
				}
				
				// A chunk without a line end means the next chunk continues the same line, so its
				// first byte is not checked for a dot.
				lineStart = lineEnd;
				// Counts body bytes after dot removal, plus 2 for each CRLF.
				bytesReceived += length;
				if (lineEnd)
				{	// Count the line terminator.
					bytesReceived += 2;
				}
				
				try
				{
					this.WriteChunk(data, (lineEnd) ? SecurityProvider.CrLfBytes : SecurityProvider.EmptyBytes);
				}
				catch (PgpException ex)
				{
					this.SetLastException(ex);
					this.ReportError(ex);
				}
				if ( messageBuffer != null  &&  populateMessageText )
				{
					messageBuffer.Append(data).Append( ( lineEnd ) ? SecurityProvider.CrLfBytes : SecurityProvider.EmptyBytes );
				}
				
				// Decode the content transfer encoding.
				if ( Configuration.GetCharset().Length > 0)
				{
					data = StringHelper.GetBytes(Configuration.Decode(data));
				}
	
				this.NotifyData(1, bytesReceived, data, lineEnd);
				break;
			}
			case ReceiveList:
			{
				// A line such as "1 120" gives NotifyCode(1, 120). The closing "." fails to parse,
				// which ends the listing.
				string line = Configuration.Decode(data);
				int separator = line.IndexOf(' ');
				try
				{
					int messageNumber = int.Parse(StringHelper.Substring(line, 0, separator));
					int size = int.Parse(StringHelper.Substring(line, separator + 1));
					this.NotifyCode(messageNumber, size);
				}
				catch (Exception)
				{
					receiveState = ReceiveNone;
					DictionaryHelper.Commit(SyncLock);
				}
				break;
			}
			case ReceiveUidl:
			{
				// A line such as "1 abc" gives NotifyStatus(1, "abc"). A line that fails to parse
				// ends the listing.
				string line = Configuration.Decode(data);
				int separator = line.IndexOf(' ');
				try
				{
					int messageNumber = int.Parse(StringHelper.Substring(line, 0, separator));
					string id = StringHelper.Substring(line, separator + 1);
					this.NotifyStatus(messageNumber, id);
				}
				catch (Exception)
				{
					receiveState = ReceiveNone;
					DictionaryHelper.Commit(SyncLock);
				}
				break;
			}
			
		}
	}
	
	public override void ForwardLimit(int direction)
	{
		if (eventSink!=null)
		{
			eventSink.RaiseCountEvent(direction);
		}
	}
	
	public void NotifyData(int direction, long count, byte[] data, bool lineEnd)
	{
		if (eventSink!=null)
		{
			eventSink.RaiseTransferEvent(direction, count, ProgressTrackers[direction].ComputePercent(count), data, lineEnd);
		}
	}
	
	public override void OnDataBlock(int direction, long count, byte[] data)
	{
		if (eventSink!=null)
		{
			eventSink.RaiseTransferEvent(direction, count, ProgressTrackers[direction].ComputePercent(count), data, false);
		}
	}
	
	public override void ForwardCount(int direction)
	{
		if (eventSink!=null)
		{
			eventSink.RaiseCodeEvent(direction);
		}
	}

	public override void WriteTokenCode(int code, string text)
	{
		if (eventSink!=null)
		{
			eventSink.RaiseCodeTextEvent(code, text);
		}
	}
	
	public virtual void NotifyCode(int messageNumber, int size)
	{
		if (eventSink!=null)
		{
			eventSink.RaiseProgressEvent(messageNumber, "", size);
		}
	}
	public virtual void NotifyStatus(int messageNumber, string id)
	{
		if (eventSink!=null)
		{
			eventSink.RaiseProgressEvent(messageNumber, id, 0);
		}
	}
	
	/**
	 * Fired for every command sent to and response received from the remote host.
	 */
	public override void OnReplyText(int code, string text)
	{
		if (eventSink!=null)
		{
			eventSink.RaiseDataEvent(code, text);
		}
	}
	/// <summary>
	/// A nameless line continues the last header. Its text is joined without a space when the
	/// previous raw value ended with "?=" and this one starts with "=?"; otherwise it is added as a
	/// word. New headers are stored only while the count is below maxHeaders, but continuations are
	/// appended while the count is at most maxHeaders.
	/// </summary>
	public virtual void SendFormatted(string name, string value, string rawValue)
	{
		if (name.Length == 0)
		{
			if (maxHeaders == -1  ||  headers.GetCount() <= maxHeaders)
			{
				TextAccumulator header = (TextAccumulator)headers.GetLast();
				rawValue = rawValue.Trim();
				if( autoDecodeHeaders  &&  lastRawValue.EndsWith("?=",StringComparison.Ordinal)  &&  rawValue.StartsWith("=?", StringComparison.Ordinal))
				{
					header.SetContent(header.GetContent()+value);
				}
				else
				{
					header.AppendWord(value);
				}
			}
		}
		else if (maxHeaders == -1  ||  headers.GetCount() < maxHeaders)
		{
			headers.AddItem(new TextAccumulator(name, value));
			lastHeaderIndex = headers.GetCount()-1;
		}
		// Updated for every line, stored or not.
		lastRawValue = rawValue;
		if (eventSink!=null)
		{
			// The event is raised for every header line, including those beyond maxHeaders.
			eventSink.RaiseTextPairEvent(name, value);
		}
	}


	// Private variables and constants
	protected internal static byte[] PlusSignBytes = (StringHelper.FromHexString("+"));
	protected internal static byte[] StlsCommandBytes = (StringHelper.FromHexString("STLS\r\n"));
}

}
