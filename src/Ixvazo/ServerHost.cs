/*
 * Runs the file transfer server. It holds server-wide defaults (greeting banner, local and remote
 * root directories, overwrite, compression and active-mode flags, data buffer sizes, port range,
 * passive address, idle timeout) and a list of defined users. For each accepted socket,
 * CreattorleLixion builds an IKeyEntry session and copies those defaults into it. LoginUser
 * matches a name against the user list, fills in missing directories, then lets the event handler
 * accept the login or change its result through single-element arrays. PauseBriefly disconnects
 * sessions idle past the timeout before calling the base, and most events go to the IQueryWriter
 * passed to the constructor.
 */
using System;
using System.Collections;
using System.Net.Sockets;

namespace Ixvazo
{
	/// <summary>
	/// File transfer server that accepts client sessions and manages users.
	/// </summary>
	sealed class ServerHost : ConnectionServer
	{
		public const int ControlPort = 21;
		public const int DataPort = 20;
		public const int ImplicitTlsPort = 990;
		/// <summary>
		/// Error codes thrown in PgpException; AddUser uses ErrorUserExists, while GetLength and
		/// the session lookups pass the literals 201 and 202. DataChannel sets the same numbers for
		/// send failures (204), local write failures (206) and loss of the control connection
		/// (211).
		/// </summary>
		public const int ErrorUserExists = 200;
		public const int ErrorUserNotFound = 201;
		public const int ErrorInvalidArgument = 202;
		public const int ErrorOperationFailed = 203;
		public const int ErrorTransferFailed = 204;
		public const int ErrorFileAccess = 205;
		public const int ErrorWriteFailed = 206;
		public const int ErrorDataChannel = 207;
		public const int ErrorConnectionLost = 208;
		public const int ErrorPermissionDenied = 209;
		public const int ErrorTimeout = 210;
		public const int ErrorDisconnected = 211;

		/// <summary>
		/// Idle timeout in seconds. The constructor never sets it, so it starts at zero, and any
		/// value of zero or less turns off idle disconnection in PauseBriefly.
		/// </summary>
		private int m_idleTimeout;
		/// <summary>
		/// Set only when the constructor's events object implements IQueryWriter; while it is null,
		/// every Raise method below returns without doing anything.
		/// </summary>
		private IQueryWriter m_events;
		/// <summary>
		/// Line delimiter copied into each new session, also placed between the continuation lines
		/// of a multi-line banner.
		/// </summary>
		private String m_messageFix;
		private String m_serverName;
		private String m_banner;
		private String m_localRootDir;
		private String m_remoteRootDir;
		private bool m_allowOverwrite;
		private bool m_allowCompression;
		private bool m_allowActiveMode;
		/// <summary>
		/// Read chunk size handed to each new session through SetReadChunkSize; settable as
		/// DefaultDIInBufferSize in ApplyConfigProperty.
		/// </summary>
		private int m_DIBufferSize;
		/// <summary>
		/// Buffer size handed to each new session through SetBufferSize; settable as
		/// DefaultDIOutBufferSize.
		/// </summary>
		private int m_DIOutBufferSize;
		private String m_DIPortRange;
		/// <summary>
		/// Holds whatever SetState last stored, or -1 if SetState was never called.
		/// </summary>
		private int m_state;
		/// <summary>
		/// Defined users. PassThrough finds them by exact, case-sensitive comparison of GetFullPath
		/// with the given name, and AddUser keeps names unique.
		/// </summary>
		private ObjectList m_userList;
		private String m_passiveHost;
		/// <summary>
		/// Served and changed through the IncludeFiletimeAge setting; starts at 30.
		/// </summary>
		private int m_fileAgeLimit;

		/// <summary>
		/// Constructor
		/// </summary>
		public ServerHost(Object events, object parent)
			: base(events, parent)
		{
			m_messageFix = "\r\n";
			m_serverName = "";
			m_banner = "IPWorks! FTPServer 2020";
			m_localRootDir = "";
			m_remoteRootDir = "/";
			m_allowOverwrite = true;
			m_allowCompression = true;
			m_allowActiveMode = true;
			// 1048576 bytes, that is 1024 × 1024.
			m_DIBufferSize = 1048576;
			m_DIOutBufferSize = FlagMedium;
			m_DIPortRange = "";
			m_state = -1;
			m_userList = new ObjectList();
			m_passiveHost = "";
			m_fileAgeLimit = 30;

			if( events is IQueryWriter )
			{
				m_events = (IQueryWriter)events;
			}

			// Control port 21 is the default; defaultConnectionMode is a base-class setting.
			base.SetLocalPort( 21 );
			// Overrides any port set through the base so that a new server listens on the control
			// port unless told otherwise.
			defaultConnectionMode = 2;
		}

		/// <summary> 
		/// Get server greeting message. 
		/// </summary>
		public String IsPlatformSecurityEnabled()
		{
			// Returns the greeting banner; ApplyConfigProperty reads it for WelcomeMessage.
			return m_banner;
		}

		/// <summary> 
		/// Get the default local root directory. 
		/// </summary>
		public String IsLegacyPlatformSecurity()
		{
			return m_localRootDir;
		}

		/// <summary> 
		/// Get the default remote root directory. 
		/// </summary>
		public String IsWindowsPlatform()
		{
			return m_remoteRootDir;
		}

		/// <summary> 
		/// Check whether overwriting files is allowed. 
		/// </summary>
		public bool IsReady()
		{
			// Returns the overwrite flag; read for the AllowOverwrite setting.
			return m_allowOverwrite;
		}

		/// <summary>
		/// Check whether ModeZ compression is allowed. 
		/// </summary>
		public bool GetConfiguration()
		{
			// Returns the compression flag; read for the AllowCompression setting.
			return m_allowCompression;
		}

		/// <summary> 
		/// Check whether active mode operations are allowed. 
		/// </summary>
		public bool GetSyncLock()
		{
			// Returns the active-mode flag; read for the AllowActiveMode setting.
			return m_allowActiveMode;
		}

		/// <summary>
		/// Returns the list of defined users.
		/// </summary>
		/// <returns> list containing defined users. </returns>
		public ObjectList GetCharsetModeValue()
		{
			// Returns the list object itself, so a caller that adds or removes entries changes
			// what PassThrough and AddUser see.
			return m_userList;
		}

		/// <summary> 
		/// Get the data transfer port range. 
		/// </summary>
		public String GetLastError()
		{
			// Returns the port range text, shared by the DIPortRange and PassiveModePortRange
			// settings.
			return m_DIPortRange;
		}

		public int ThrowPendingErrors()
		{
			return m_state;
		}

		/// <summary>
		/// Returns the passive address text set through SetPassiveAddress or PassiveModeAddress.
		/// </summary>
		public String GetAllowedClients()
		{
			return m_passiveHost;
		}

		/// <summary>
		/// Get the idle timeout in seconds.
		/// </summary>
		public int GetSynchronizeEvents()
		{
			return m_idleTimeout;
		}

		/// <summary>
		/// Sets server greeting message.
		/// </summary>
		public void ApplyConfig( String s)
		{
			m_banner = s;
		}

		/// <summary>
		/// Sets the default local root directory.
		/// </summary>
		public void SetLocalRootDir(string dir)
		{
			m_localRootDir = dir;
		}

		/// <summary>
		/// Sets whether overwriting files is allowed.
		/// </summary>
		public void SetFlagBit( bool f)
		{
			m_allowOverwrite = f;
		}

		/// <summary>
		/// Sets whether ModeZ compression is allowed.
		/// </summary>
		public void SetAllowCompression(bool f)
		{
			m_allowCompression = f;
		}

		/// <summary>
		/// Sets whether active mode operations are allowed.
		/// </summary>
		public void SetAllowActiveMode(bool f)
		{
			m_allowActiveMode = f;
		}

		/// <summary> 
		/// Sets the data transfer port range. 
		/// </summary>
		public void ParseIntLenient( String s)
		{
			m_DIPortRange = s;
		}

		public void SetState( int value )
		{
			// SyncLock is also the lock object every session receives in CreattorleLixion, so this
			// write is serialized with session work that holds it.
			lock ( SyncLock )
			{
				m_state = value;
			}
		}

		public void SetPassiveAddress(String strAddress)
		{
			m_passiveHost = strAddress;
		}

		/// <summary>
		/// Sets the idle timeout in seconds.
		/// </summary>
		public void SetIdleTimeout( int value )
		{
			m_idleTimeout = value;
		}

		public String GetServerName()
		{
			return m_serverName;
		}

		public void SetServerName(String name)
		{
			m_serverName = name;
		}

		/// <summary> 
		/// Gets the file time age that is included. 
		/// </summary>
		public int OpenRecordFile()
		{
			return m_fileAgeLimit;
		}

		/// <summary> 
		/// Sets the file time age that is included. 
		/// </summary>
		public void SetFileAgeLimit(int number)
		{
			m_fileAgeLimit = number;
		}

		public override void SetKeepAliveLevel( int val )
		{
			// Zero or negative values are refused with code 202 before the base sees them.
			if ( val <= 0 )
				throw new PgpException( 202, "DefaultTimeout must be a positive value." );
			base.SetKeepAliveLevel( val );
		}
		
		public void AddUser(String userName, String password, String localDir, String remoteDir, int permissions)
		{
			// A name already in the list is refused; otherwise the new entry is linked to this
			// server through SetFileSystem and appended.
			FileEntry user = PassThrough(userName);
			if (user != null)
			{
				throw new PgpException(ErrorUserExists, "The user \"" + userName + "\" already exists.");
			}
			user = new FileEntry(userName, password, localDir, remoteDir, permissions);
			user.SetFileSystem(this);
			m_userList.Add(user);
		}

		/// <summary>
		/// Removes a user.
		/// </summary>
		public void GetLength(String userName)
		{
			// The entry is unlinked from this server after removal. A logged-in session keeps the
			// object Duplicate returned in LoginUser, not this entry, so removal does not touch
			// it.
			FileEntry user = PassThrough(userName);
			if (user == null)
			{
				throw new PgpException(201, "The user \"" + userName + "\" does not exist.");
			}
			m_userList.Remove(user);
			user.SetFileSystem(null);
		}

		/// <summary>
		/// Prepares a transfer on the given session.
		/// </summary>
		public void ConfigureSession( String id, string command, long startOfs, String fileName, bool append, int transferState, string hostAddress )
		{
			IKeyEntry conn = FindSession( id );
			if ( conn == null )
			{
				// Unknown session ids raise code 202; the transfer arguments are passed through
				// unchanged to AddDirEntry.
				throw new PgpException( 202, "The FTP connection \"" + id + "\" does not exist." );
			}
			conn.AddDirEntry( command, startOfs, fileName, append, transferState, hostAddress );
		}

		/// <summary>
		/// Sets the stream the session sends from.
		/// </summary>
		public void SetSessionSendStream( string id, ByteStream2 stream )
		{
			IKeyEntry conn = FindSession( id );
			if ( conn == null )
			{
				throw new PgpException( 202, "The FTP connection \"" + id + "\" does not exist." );
			}
			// The send stream becomes the session's download stream; SetSessionReceiveStream below
			// sets its upload stream.
			conn.SetDownloadStream( stream );
		}

		/// <summary>
		/// Sets the stream the session receives into.
		/// </summary>
		public void SetSessionReceiveStream( string id, ByteStream2 stream )
		{
			IKeyEntry conn = FindSession( id );
			if ( conn == null )
			{
				throw new PgpException( 202, "The FTP connection \"" + id + "\" does not exist." );
			}
			conn.SetUploadStream( stream );
		}

		/// <summary>
		/// Stops the given session.
		/// </summary>
		public void ParseLong( String id )
		{
			IKeyEntry conn = FindSession( id );
			if ( conn == null )
			{
				throw new PgpException( 202, "The FTP connection \"" + id + "\" does not exist." );
			}
			// Shared by PauseBriefly for idle sessions; an unknown id throws code 202.
			conn.Disconnect();
		}

		/// <summary>
		/// Disconnects sessions that stayed idle too long.
		/// </summary>
		public override void PauseBriefly()
		{
			if ( m_idleTimeout > 0 )
			{
				// Enumerates a clone of Connections and only collects ids here. The disconnects in
				// the second loop then cannot alter the table being enumerated.
				IEnumerator conns = DictionaryHelper.GetKeyEnumerator( (Hashtable)Connections.Clone() );
				long time = SystemUtils.GetUnixTimeMillis();
				// Example: a timeout of 300 gives 300000 ms. A session last active 300001 ms ago
				// is disconnected, one exactly 300000 ms ago is not, because the test is strictly
				// greater.
				long time2 = m_idleTimeout * 1000;
				ObjectList conns2 = new ObjectList();
				while ( conns.MoveNext() )
				{
					String id = conns.Current.ToString();
					// A session may have gone between cloning and lookup, so a null result is
					// skipped.
					IKeyEntry conn = FindSession( id );
					if (conn != null && (time - conn.GetLastActivity()) > time2)
					{
						conns2.Add( id );
					}
				}
				for(int i = 0; i < conns2.Size(); i++)
				{
					String id = (String)conns2.Get( i );
					LogInfo( id, "The FTP connection '" + id + "' has been idle for '" + m_idleTimeout.ToString() + "' seconds and will be disconnected." );
					ParseLong(id);
				}
			}
			// The base runs on every call, whether or not idle checking is enabled.
			base.PauseBriefly();
		}

		/// <summary>
		/// Called when a user is authenticating.
		/// </summary>
		/// <param name="conn"> the session </param>
		/// <param name="userName"> the user name </param>
		/// <param name="password"> the password </param>
		/// <returns> true if the user was accepted </returns>
		public bool LoginUser( IKeyEntry conn, String userName, String password )
		{
			// Single accept flag passed to RaiseCommandResult. It starts true only for a defined
			// user whose GetOwnerName equals the password. An unknown user starts false, but the
			// handler may set it to true.
			bool[] aa = new bool[1];
			FileEntry user = null;
			FileEntry user2 = PassThrough(userName);
			if (user2 != null)
			{
				// The session gets a duplicate, so later changes to its directories do not alter
				// the entry in the user list.
				user = user2.Duplicate();
				aa[0] = user2.GetOwnerName().Equals(password);
			}
			else
			{
				// A name not in the list gets an entry with the default local root, an empty
				// remote directory and permissions value 65535.
				user = new FileEntry(userName, password, m_localRootDir, "", 65535);
			}
			// Empty directories are filled from the server defaults before the event, so the
			// handler sees resolved values.
			if( StringHelper.IsNullOrEmpty( user.GetGroupName() ) )
			{
				user.SetGroupName( m_localRootDir );
			}
			if( StringHelper.IsNullOrEmpty( user.GetDisplayName() ) )
			{
				user.SetDisplayName( m_remoteRootDir );
			}
			// The user is attached before the event is raised; if the login is rejected it is
			// cleared again below.
			user.SetFileSystem(this);
			conn.SetUser(user);
			// Single-element arrays let the handler replace the local directory and link target;
			// non-empty replacements are applied only when the login is accepted.
			String[] aa2 = new String[1];
			aa2[0] = user.GetGroupName();
			String[] aa3 = new String[1];
			aa3[0] = user.GetLinkTarget();
			// Passes the session's id, remote address and remote port, which CreattorleLixion
			// stored through SetSessionInfo and SetSessionIndex.
			RaiseCommandResult(conn.IsPlatformSecurityEnabled(), conn.GetSessionInfo(), conn.GetSessionIndex(), userName, password, aa2, aa3, aa);
			if (aa[0])
			{
				if (!StringHelper.IsNullOrEmpty(aa2[0]))
				{
					user.SetGroupName(aa2[0]);
				}
				if (!StringHelper.IsNullOrEmpty(aa3[0]))
				{
					user.SetLinkTarget(aa3[0]);
				}
				LogInfo(conn.IsPlatformSecurityEnabled(), "Set the root directory to \"" + user.GetGroupName() + "\".");
				LogInfo(conn.IsPlatformSecurityEnabled(), "User " + user.GetFullPath() + " logged on from IP address " + conn.GetRemoteHostIp() + ".");
			}
			else
			{
				// With the user cleared, RaistorleLixionRemoved later logs this session as a plain
				// TCP client instead of a logged-off user.
				conn.SetUser( null );
			}
			return aa[0];
		}

		protected internal override SecureTcpClient CreattorleLixion( Socket n, string connectionId )
		{
			// Each session shares the server's SyncLock and starts with the server's timeouts,
			// delimiter, buffer sizes and settings.
			IKeyEntry connection = new IKeyEntry(this, n, SyncLock, connectionId);
			connection.SetTimeoutSeconds(base.IsWindowsPlatform());
			connection.LineDelimiter = m_messageFix;
			connection.SetSessionInfo(DictionaryHelper.GetRemoteAddress(n));
			connection.SetSessionIndex(DictionaryHelper.GetRemotePort(n));
			connection.SetLocalHost(GetLocalHost());
			connection.SetReadChunkSize(m_DIBufferSize);
			connection.SetBufferSize(m_DIOutBufferSize);
			connection.SetConnectionTimeout(GetConnectionTimeout());
			connection.SetMaskSensitive(IsTransportEncrypted());
			connection.SetUserName(connectionId);
			connection.SetCertificateCache(base.Settings);
			return connection;
		}

		/// <summary>
		/// Called when a connection is being set up.
		/// </summary>
		protected internal override void RaistorleLixing(String connectionId, int timeToGo, bool[] abort)
		{
			// The single-element abort array lets the handler cancel the connection.
			RaiseAuthenticate(connectionId, timeToGo, abort);
		}

		/// <summary>
		/// Called when a connection has been accepted by the server control. The implementation of this method <br/>
		/// writes the login banner if there is one. 
		/// </summary>
		protected internal override void RaistorleLixionClosed(String connectionId, int statusCode, String description)
		{
			IKeyEntry connection = FindSession( connectionId );
			RaiseSessionStarted( connection.IsPlatformSecurityEnabled() );
			// The banner is sent only on a successful accept without a pending TLS request; in the
			// TLS case nothing is written here.
			if ( statusCode == 0 && !connection.IsTlsRequested() )
			{
				if ( m_banner.Contains("\r") || m_banner.Contains("\n") )
				{
					// Example: "Hello\r\nWorld" becomes "Hello\nWorld" and splits into "Hello" and
					// "World". That yields "220-Hello", the delimiter, then "220 World". The text
					// already carries its 220 prefixes, and it is sent with code -1 instead of
					// 220.
					String[] aa = StringHelper.Split(m_banner.Replace("\r\n", "\n").Replace('\r', '\n'), "\n", false, true);
					String bb = "";
					for(int i = 0; i < aa.Length-1; i++)
					{
						bb += "220-" + aa[i] + m_messageFix;
					}
					bb += "220 " + aa[aa.Length-1];
					connection.SendResponse(-1, bb);
					return;
				}
				connection.SendResponse(220, m_banner);
			}
		}

		/// <summary>
		/// Called when a connection has closed.
		/// </summary>
		protected internal override void RaistorleLixionRemoved(String connectionId, int statusCode, String description)
		{
			IKeyEntry connection = FindSession( connectionId );
			// The log text depends on whether a user was attached to the session when it closed.
			LogInfo( connection.IsPlatformSecurityEnabled(), ( connection.GetUser() == null ? "TCP client disconnected. IP address " : "User " + connection.GetUser().GetFullPath() + " logged off. IP address " ) + connection.GetRemoteHostIp() + "." );
			RaiseSessionEnded( connection.IsPlatformSecurityEnabled() );
		}

		/// <summary>
		/// Gets or sets a configuration setting of the server.
		/// </summary>
		protected internal override String ApplyConfigProperty(ConfigProperty request)
		{
			// Every branch returns the current value as text when the request carries no value,
			// and otherwise stores the new value and falls through to return an empty string.
			// Names not handled here go to the base.
			if ( request.IsNamed( "DefaultDIInBufferSize" ) )
			{
				if ( request.IsValueless() )
				{
					return m_DIBufferSize.ToString() + "";
				}
				m_DIBufferSize = request.GetIntValue();
			}
			else if ( request.IsNamed( "DefaultDIOutBufferSize" ) )
			{
				if ( request.IsValueless() )
				{
					return m_DIOutBufferSize.ToString() + "";
				}
				m_DIOutBufferSize = request.GetIntValue();
			}
			else if ( request.IsNamed( "DefaultRemoteRootDir" ) )
			{
				if ( request.IsValueless() )
				{
					return IsWindowsPlatform();
				}
				m_remoteRootDir = request.GetRawValue();
			}
			else if ( request.IsNamed( "RemoteRootDir" ) )
			{
				// Addresses one session by the request's index text. When that session or its user
				// is missing, the request is ignored and an empty string is returned.
				String connectionId = request.GetIndexText();
				IKeyEntry connection = FindSession(connectionId);
				if (connection != null && connection.GetUser() != null)
				{
					if (request.IsValueless())
					{
						return connection.GetUser().GetDisplayName();
					}
					connection.GetUser().SetDisplayName(request.GetRawValue());
				}
			}
			else if (request.IsNamed("AllowActiveMode"))
			{
				// Boolean settings are reported as "True" or "False".
				if (request.IsValueless())
				{
					if (!GetSyncLock())
						return "False";
					return "True";
				}
				SetAllowActiveMode(request.GetBooleanValue());
			}
			else if (request.IsNamed("AllowOverwrite"))
			{
				if (request.IsValueless())
				{
					if (!IsReady())
						return "False";
					return "True";
				}
				SetFlagBit(request.GetBooleanValue());
			}
			else if (request.IsNamed("AllowCompression"))
			{
				if (request.IsValueless())
				{
					if (!GetConfiguration())
						return "False";
					return "True";
				}
				SetAllowCompression(request.GetBooleanValue());
			}
			else if (request.IsNamed("WelcomeMessage"))
			{
				if (request.IsValueless())
				{
					return IsPlatformSecurityEnabled();
				}
				ApplyConfig(request.GetRawValue());
			}
			else if (request.IsNamed("ConnectionBacklog"))
			{
				if (request.IsValueless())
				{
					return Address().ToString() + "";
				}
				SetBacklog(request.GetIntValue());
			}
			else if (request.IsNamed("DefaultConnectionTimeout"))
			{
				if (request.IsValueless())
				{
					return GetConnectionTimeout().ToString() + "";
				}
				((SecureTcpClient)this).SetConnectionTimeout(request.GetIntValue());
			}
			else if (request.IsNamed("IncludeFiletimeAge"))
			{
				if (request.IsValueless())
				{
					return OpenRecordFile().ToString() + "";
				}
				SetFileAgeLimit(request.GetIntValue());
			}
			else if (request.IsNamed("DIPortRange") || request.IsNamed("PassiveModePortRange"))
			{
				if (request.IsValueless())
				{
					return GetLastError();
				}
				ParseIntLenient(request.GetRawValue());
			}
			else if (request.IsNamed("PassiveModeAddress"))
			{
				if (request.IsValueless())
				{
					return GetAllowedClients();
				}
				SetPassiveAddress(request.GetRawValue());
			}
			else
			{
				return base.ApplyConfigProperty(request);
			}
			return "";
		}

		/// <summary>
		/// Return the session which has the given id. 
		/// </summary>
		/// <param name="id"> connection id </param>
		/// <returns> the session </returns>
		private IKeyEntry FindSession( String id )
		{
			// Sessions are created as IKeyEntry in CreattorleLixion, which this cast relies on.
			return (IKeyEntry)GetConnection(id);
		}

		/// <summary>
		/// Get the session in which the given user is logged on.
		/// </summary>
		/// <param name="user"> the user </param>
		/// <returns> the session, or null </returns>
		public IKeyEntry FindSessionByUser( FileEntry user )
		{
			// Matches on both name (GetFullPath) and GetOwnerName, and returns the first match in
			// the clone's enumeration order.
			IEnumerator conns = DictionaryHelper.GetKeyEnumerator( (Hashtable)Connections.Clone() );
			while ( conns.MoveNext() )
			{
				Object key = conns.Current;
				IKeyEntry conn = FindSession( (String)key );
				if (conn != null && conn.GetUser() != null && conn.GetUser().GetFullPath().Equals(user.GetFullPath())
					&& conn.GetUser().GetOwnerName().Equals(user.GetOwnerName()))
					return conn;
			}
			return null;
		}

		/// <summary>
		/// Find a defined user by name.
		/// </summary>
		public FileEntry PassThrough(String userName)
		{
			// Linear scan that returns the first entry whose name matches, or null.
			for (int i = 0; i < m_userList.Size(); i++)
			{
				FileEntry user = (FileEntry)m_userList.Get(i);
				if (user.GetFullPath().Equals(userName))
				{
					return user;
				}
			}
			return null;
		}

		private void LogInfo(String id, String message)
		{
			// Messages are raised only when the log level is at least 1.
			if ( GetLogLevel() >= 1 )
			{
				RaiseMessage( id, 1, message, "Info" );
			}
		}

		/// <summary>
		/// This and the Raise methods below each forward their arguments unchanged to one
		/// IQueryWriter method. Array arguments keep their identity, so values a handler writes
		/// into them are seen by the caller, as LoginUser relies on.
		/// </summary>
		protected internal override void RaiseLog(String connectionId, int statusCode, String description)
		{
			if( m_events!=null )
			{
				m_events.RaiseValueSet( connectionId, statusCode, description );
			}
		}

		public void RaiseMessage(String connectionId, int level, String message, String logType)
		{
			if( m_events!=null )
			{
				m_events.RaiseAttributeSet( connectionId, level, message, logType );
			}
		}

		public void RaiseStatus(String connectionId, int statusCode, String description)
		{
			if( m_events!=null )
			{
				m_events.RaiseAttributeRemoved( connectionId, statusCode, description );
			}
		}

		public void RaiseListing(String connectionId, String path, String mask, String[] entries)
		{
			if( m_events!=null )
			{
				m_events.RaiseEntryListed( connectionId, path, mask, entries );
			}
		}

		public void RaiseUserAuthenticate(String connectionId, String commandLine, String argument, bool flag, int[] replyCode, String[] replyText)
		{
			if( m_events!=null )
			{
				m_events.RaiseSubjectCreated( connectionId, commandLine, argument, flag, replyCode, replyText );
			}
		}

		public void RaiseAccessCheck(String connectionId, String path, bool flag, int[] replyCode, String[] replyText)
		{
			if( m_events!=null )
			{
				m_events.RaiseKeyPairGenerated( connectionId, path, flag, replyCode, replyText );
			}
		}

		public void RaiseFileOperation(String connectionId, String source, String target, bool flag, String[] sourcePath, String[] targetPath, int[] replyCode, String[] replyText)
		{
			if( m_events!=null )
			{
				m_events.RaiseCertificateImported( connectionId, source, target, flag, sourcePath, targetPath, replyCode, replyText );
			}
		}

		public void RaiseListDirectory(String connectionId, String path, bool flag, int[] replyCode, String[] replyText)
		{
			if( m_events!=null )
			{
				m_events.RaiseRecordUpdated( connectionId, path, flag, replyCode, replyText );
			}
		}

		public void RaiseSetDirectory(String connectionId, String path, bool flag, int[] replyCode, String[] replyText)
		{
			if( m_events!=null )
			{
				m_events.RaiseRecordRemoved( connectionId, path, flag, replyCode, replyText );
			}
		}

		public void RaiseFileUpload(String connectionId, String path, long offset, bool flag, String[] filePath, int[] replyCode, String[] replyText)
		{
			if( m_events!=null )
			{
				m_events.RaiseSignatureCompleted( connectionId, path, offset, flag, filePath, replyCode, replyText );
			}
		}

		public void RaiseFileList(String connectionId, String path, bool flag, String[] filePath, int[] replyCode, String[] replyText)
		{
			if( m_events!=null )
			{
				m_events.RaiseDataImported( connectionId, path, flag, filePath, replyCode, replyText );
			}
		}

		public void RaiseFileDelete(String connectionId, String path, bool flag, String[] filePath, int[] replyCode, String[] replyText)
		{
			if( m_events!=null )
			{
				m_events.RaiseDataExported( connectionId, path, flag, filePath, replyCode, replyText );
			}
		}

		public void RaiseFileRename(String connectionId, String source, String target, bool flag, int[] replyCode, String[] replyText)
		{
			if( m_events!=null )
			{
				m_events.RaiseItemAdded( connectionId, source, target, flag, replyCode, replyText );
			}
		}

		public void RaiseFileStore(String connectionId, String path, long offset, bool append, bool unique, bool flag, String[] filePath, int[] replyCode, String[] replyText)
		{
			if( m_events!=null )
			{
				m_events.RaiseBundleSaved( connectionId, path, offset, append, unique, flag, filePath, replyCode, replyText );
			}
		}

		/// <summary>
		/// Used by LoginUser; accept, localDir and rootDir are the arrays LoginUser reads back
		/// after the call.
		/// </summary>
		public void RaiseCommandResult(String connectionId, String remoteHost, int remotePort, String userName, String password, String[] localDir, String[] rootDir, bool[] accept)
		{
			if( m_events!=null )
			{
				m_events.RaiseKeyFileWritten( connectionId, remoteHost, remotePort, userName, password, localDir, rootDir, accept );
			}
		}

		public void RaiseSessionStarted(String connectionId)
		{
			if( m_events!=null )
			{
				m_events.RaiseEntryDeleted( connectionId );
			}
		}

		public void RaiseSessionEnded(String connectionId)
		{
			if( m_events!=null )
			{
				m_events.RaiseLabelCleared( connectionId );
			}
		}

		public void RaiseAuthenticate(String connectionId, int timeToGo, bool[] abort)
		{
			if( m_events!=null )
			{
				m_events.RaiseFlagsChanged( connectionId, timeToGo, abort );
			}
		}

		public void RaiseSiteCommand(String connectionId, String command, int transferState)
		{
			if( m_events!=null )
			{
				m_events.RaiseTagAssigned( connectionId, command, transferState );
			}
		}

		public void RaiseDataTransfer(String connectionId, String command, int direction, long bytesTransferred, byte[] bytes)
		{
			if( m_events!=null )
			{
				m_events.RaiseSealedPayload( connectionId, command, direction, bytesTransferred, bytes );
			}
		}

		public void RaiseResponse(String connectionId, String command, int direction, int statusCode, String description)
		{
			if( m_events != null )
			{
				m_events.RaiseCounterAdvanced( connectionId, command, direction, statusCode, description );
			}
		}
	}
}
