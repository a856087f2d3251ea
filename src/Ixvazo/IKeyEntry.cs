/*
 * Runs one client control connection of an FTP server. Each decoded line arrives through
 * OnDataReceived, and ProcessCommand parses it and dispatches on the command word; every handler
 * answers through SendResponse with a numeric reply code. File and directory operations share one
 * pattern: a permission test may preset an error code, then the server raises a first event that
 * handlers can veto or satisfy, then a local file system step runs only when the user has a local
 * root, then a second event can still change the outcome. Transfers use a DataChannel built by
 * OpenDataChannel on PASV, EPSV, PORT or EPRT. RetrieveFile and StoreFile give that channel a
 * stream and set transferFile, which makes ProcessCommand refuse every command except ABOR until
 * OnTransferComplete sends the final reply and clears it.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace Ixvazo
{
    /**
    * This class represents a client connection made to the FTP server.
    */
    internal sealed class IKeyEntry : SocketConnection
    {
        private const int AckNull = 0;
        private const int AckJust = 1;
        private const int AckEnd = 2;

        private const int TypeAscii = 1;
        private const int TypeBinary = 2;

        /** The thread for data transfer. */
        private DataChannel dataChannel;

        /** The user associated to this client. */
        private FileEntry user;
        /** The server that accepted this client. */
        private ServerHost server;

        /// <summary>
        /// Local port handed to each new data channel by OpenDataChannel; an active-mode channel
        /// overrides it with 20.
        /// </summary>
        private int dataPort;
        /// <summary>
        /// Set by MODE Z only when the server's GetConfiguration returns true. OpenDataChannel
        /// copies it into each channel it creates, so it affects channels opened after the MODE
        /// command, not one already open.
        /// </summary>
        private bool modeZ; // Mode
        /// <summary>
        /// Becomes true once AUTH is accepted and stays true. OpenDataChannel then gives every
        /// later data channel connection mode 0 instead of 3.
        /// </summary>
        private bool tlsRequested;

        /** The index of this session. */
        private int sessionIndex;

        /// <summary>
        /// Backing value for GetTimeoutSeconds and SetTimeoutSeconds; Disconnect sets it to 5, and
        /// OpenDataChannel copies it into each data channel.
        /// </summary>
        private int transferMode;
        /** The file of the running transfer */
        private string transferFile;
        /// <summary>
        /// Local file path of the running transfer, set only when a real file is opened. It is
        /// passed to the completion events and cleared together with transferFile.
        /// </summary>
        private string transferLocalPath;

        /// <summary>
        /// Milliseconds since the Unix epoch, refreshed on every command received, every reply sent
        /// and by GetLastActivity while a data channel is active.
        /// </summary>
        private long lastActivity;
        /// <summary>
        /// Source stream that an event handler may supply with SetDownloadStream while RetrieveFile
        /// raises its first event. RetrieveFile hands it to the data channel and sets the field
        /// back to null.
        /// </summary>
        private ByteStream2 downloadStream;
        /// <summary>
        /// Target stream that an event handler may supply with SetUploadStream while StoreFile
        /// raises its first event. StoreFile hands it to the data channel and sets the field back
        /// to null.
        /// </summary>
        private ByteStream2 uploadStream;
        /// <summary>
        /// Non-null only while ListDirectory is raising its events. AddDirEntry appends to it, and
        /// ListDirectory formats and then discards it.
        /// </summary>
        private ObjectList dirEntries;

        /** Delimiter to use **/
        public string LineDelimiter = "\r\n";
        /** Hold the username before the client has entered the password*/
        private string pendingUser = "";
        /** Compression level to use in this data channel **/
        private int compressionLevel = 7;
        /// <summary>
        /// Returned by IsPlatformSecurityEnabled and passed as the first argument of every server
        /// event and log call raised by this session.
        /// </summary>
        private string userName = "";
        private string currentDirectory = "/";
        /// <summary>
        /// Path targeted by the most recent RNFR, RETR, STOR, APPE, STOU, DELE or MFMT. RNTO
        /// renames whatever this holds, and transfer events report it through IsWindowsPlatform.
        /// </summary>
        private string currentFile = "";
        private string sessionInfo = "";
        private bool optionFlag = true;
        /// <summary>
        /// Command word of the latest line, stored before the transfer gate in ProcessCommand.
        /// After an ABOR it therefore reads "ABOR" when OnTransferComplete tests it for APPE or
        /// STOU.
        /// </summary>
        private string lastCommand = "";
        private int transferType = TypeBinary;
        private bool sessionReuse = true;
        private bool forwardOption = true;
        /** Number of bytes read in each data transfer operation*/
        private int readChunkSize = 1048576;
        /** Buffer size for read/write */
        private int bufferSize = 262144;
        /// <summary>
        /// In-memory download content. When it is non-empty, RetrieveFile sends these bytes instead
        /// of any stream or local file.
        /// </summary>
        private byte[] fileData = SecurityProvider.EmptyBytes;

        /// <summary>
        /// Builds an instance with no server or socket, as Clone needs; on such an instance
        /// GetLogLevel returns 0, so level-gated logging is skipped.
        /// </summary>
        public IKeyEntry() : base(null, null, null, null) { }

        public IKeyEntry(ServerHost server, Socket socket, object lockObject, string name) : base(server, socket, lockObject, name)
        {
            // Kept in a local field as well as in the base so the session can raise events and
            // read server settings directly.
            this.server = server;
        }

        /** Get the user name used for login*/
        public String IsPlatformSecurityEnabled()
        {
            // Returns userName, not pendingUser, so it stays whatever was last set through
            // SetUserName.
            return userName;
        }

        public String GetUserPath()
        {
            // Empty until SetUser is called with a user; permission error messages embed this
            // value.
            return user == null ? "" : user.GetFullPath();
        }

        public string GetLocalRoot()
        {
            // An empty result, including before a user is set, means no local file system mapping:
            // file commands then skip every local step and rely on server events alone.
            return user == null ? "" : user.GetGroupName();
        }

        public string GetActiveThread()
        {
            // Virtual root of the session. It is the user's display name when that is non-empty,
            // else "/", and it limits how far CDUP may climb and anchors the mapping of virtual
            // paths to local ones.
            return user != null && !StringHelper.IsEmpty(user.GetDisplayName()) ?
                user.GetDisplayName() : "/";
        }

        public String GetCurrentDirectory()
        {
            return currentDirectory;
        }

        public string IsWindowsPlatform()
        {
            // Gives currentFile, which the transfer start, progress and completion events report
            // as the file concerned.
            return currentFile;
        }
     
        public string GetSessionInfo()
        {
            return sessionInfo;
        }

        public int GetSessionIndex()
        {
            return sessionIndex;
        }

        public override int GetTimeoutSeconds()
        {
            // Reads transferMode, the same field SetTimeoutSeconds writes.
            return transferMode;
        }

        public bool GetOptionFlag()
        {
            return optionFlag;
        }

        public String GetLastCommand()
        {
            return lastCommand;
        }

        public int GetTransferType()
        {
            return transferType;
        }

        public bool IsTlsRequested()
        {
            return tlsRequested;
        }

        public bool IsSessionReuse()
        {
            return sessionReuse;
        }

        public bool GetForwardOption()
        {
            return forwardOption;
        }

        public byte[] GetFileData()
        {
            return fileData;
        }

        /** Returns the log option for this connection */
        public override Int32 GetLogLevel()
        {
            // Falls back to 0 when there is no server, which disables every message gated on level
            // 1 or 2.
            return this.server == null ? 0 : this.server.GetLogLevel();
        }

        public void SetUserName(String value)
        {
            userName = value;
        }

        public void SetCurrentDirectory(String value)
        {
            currentDirectory = value;
        }

        public void SetSessionInfo(String value)
        {
            sessionInfo = value;
        }

        public void SetSessionIndex(int value)
        {
            sessionIndex = value;
        }

        public override void SetTimeoutSeconds(int value)
        {
            transferMode = value;
        }

        public void SetOptionFlag(bool value)
        {
            optionFlag = value;
        }

        public void SetSessionReuse(bool value)
        {
            sessionReuse = value;
        }

        public void SetForwardOption(bool value)
        {
            forwardOption = value;
        }

        public void SetReadChunkSize(int value)
        {
            readChunkSize = value;
        }

        public void SetBufferSize(int value)
        {
            bufferSize = value;
        }

        public void SetBuffer(byte[] value)
        {
            // Stores the array as given; RetrieveFile serves it whenever it is non-null and
            // non-empty.
            fileData = value;
        }

        public void SetBufferRange(byte[] value, int start, int length)
        {
            // fileData becomes whatever StringHelper.CopyRange returns for that start and length.
            fileData = StringHelper.CopyRange(value, start, length);
        }

        public override object Clone()
        {
            // Copies only the plain session settings listed below. The user, server, data channel,
            // streams, fileData and transfer state are left at their defaults in the new instance.
            IKeyEntry value = new IKeyEntry();
            value.userName = userName;
            value.currentDirectory = currentDirectory;
            value.currentFile = currentFile;
            value.sessionInfo = sessionInfo;
            value.sessionIndex = sessionIndex;
            value.transferMode = transferMode;
            value.optionFlag = optionFlag;
            value.lastCommand = lastCommand;
            value.transferType = transferType;
            value.sessionReuse = sessionReuse;
            value.forwardOption = forwardOption;
            return value;
        }

        public int GetDataPort()
        {
            return dataPort;
        }

        public void SetDataPort(int value)
        {
            dataPort = value;
        }

        public void SetUser(FileEntry value)
        {
            // Besides storing the user, resets the working directory to the virtual root and
            // forgets the last file, so a new login never inherits the previous user's position.
            user = value;
            this.currentDirectory = this.GetActiveThread();

            this.currentFile = "";
            if (value != null)
            {
                String linkTarget = value.GetLinkTarget();
                // A link target becomes the start directory only when it lies strictly below the
                // virtual root. Example: root "/home" and link "/home/docs" start in "/home/docs",
                // while a link "/other" or "/home" itself leaves the root.
                if (!StringHelper.IsEmpty(linkTarget) && linkTarget.Length > this.currentDirectory.Length
                    && linkTarget.StartsWith(this.currentDirectory, StringComparison.Ordinal))
                {
                    this.currentDirectory = linkTarget;
                }
            }
        }

        public FileEntry GetUser()
        {
            return user;
        }

        public long GetLastActivity()
        {
            // While a data channel exists and its GetSyncLock returns false, the timestamp is
            // refreshed on every call, so the returned time keeps advancing during that phase
            // instead of reflecting the last command.
            if (this.dataChannel != null
                && !this.dataChannel.GetSyncLock())
            {
                lastActivity = SystemUtils.GetUnixTimeMillis();
            }
            return lastActivity;
        }

        public void SetDownloadStream(ByteStream2 value)
        {
            this.downloadStream = value;
        }

        public void SetUploadStream(ByteStream2 value)
        {
            this.uploadStream = value;
        }

        public void AddDirEntry(string name, long size, string @type,
            bool isDir, int lastModified, string perm)
        {
            // dirEntries exists only while ListDirectory raises its events, so this method works
            // only from a handler of those events and fails anywhere else.
            if (this.dirEntries == null)
            {
                throw new PgpException(0, "The method 'AddDirEntry' only can be used in the event 'DirList'.");
            }
            if (StringHelper.IsEmpty(name))
            {
                throw new PgpException(0, "The parameter 'name' cannot be empty or null.");
            }
            // Each entry adds exactly six strings in a fixed order: name, size, type, "true" or
            // "false" for directory, last-modified number and permissions.
            // ListingBuilder.FormatEntries later receives this flat list.
            this.dirEntries.Add(name);
            this.dirEntries.Add((size.ToString() ?? ""));
            this.dirEntries.Add(type);
            this.dirEntries.Add((isDir ? "true" : "false"));
            this.dirEntries.Add((lastModified.ToString() ?? ""));
            this.dirEntries.Add(perm);
        }

        /** Disconnect the client. */
        public void Disconnect()
        {
            // When a transfer is running, AbortTransfer with code 210 lets OnTransferComplete send
            // the final reply (421 unless a handler clears the code); otherwise a plain 421 is
            // sent here.
            if (this.transferFile != null && this.dataChannel != null)
            {
                AbortTransfer(210, "Disconnected by the server.");
            }
            else
            {
                SendResponse(421, "Disconnected by the server.");
            }
            // The short timeout is set before ConnectInternal(false) so that call already sees the
            // 5-second value.
            SetTimeoutSeconds(5);
            ConnectInternal(false);
        }

        public override void OnDataReceived(byte[] data, bool fromServer)
        {
            // The whole received buffer is decoded as UTF-8 and treated as one command line; only
            // a single trailing CRLF is stripped later.
            ProcessCommand(StringHelper.DecodeUtf8(data));
        }

        /** Send response to the client. */
        public void SendResponse(int code, string text)
        {
            // Uses the usual "code space text" form.
            this.SendResponse(code, text, true);
        }

        public void SendResponse(int code, string text, bool separate)
        {
            // Every reply counts as activity, just as every received command does.
            this.lastActivity = SystemUtils.GetUnixTimeMillis();
            // if code<=0, the text is an already formatted response.
            if (code > 0)
            {
                // Example: code 257 with text "\"/\" is the current directory." becomes "257 \"/\"
                // is the current directory."; with separate false the text is glued to the code,
                // which multi-line replies use to form "211-...". A code of 0 or less sends the
                // text unchanged.
                text = code.ToString() + (separate ? " " : "") + text;
            }
            SendBytesChecked(StringHelper.ToByteArray(text + LineDelimiter));
            // Status level 1 marks outgoing text; ProcessCommand reports incoming text with level
            // 0.
            server.RaiseStatus(this.IsPlatformSecurityEnabled(), 1, text);
            if (GetLogLevel() >= 2)
            {
                server.RaiseMessage(this.IsPlatformSecurityEnabled(), 2, "Send " + text, "PITrail");
            }
        }

        /**
        * Dispatch a command to its appropriate method. The format of the command follows the same responses
        * supported by the FTP protocol. commandMessage sent by the client are in the form:
        * &lt;sp&gt;&lt;arguments&gt;&lt;cr&gt;&lt;lf&gt;.
        * @param commandMessage message to dispatch for processing.
        */
        public void ProcessCommand(string line)
        {
            // Parsing splits only at the first space, so parts holds at most two entries and
            // argCount is 0 or 1. Example: "CWD my docs" gives command "CWD" and argument "my
            // docs". A line that starts with a space has spaceIndex 0 and is taken whole as the
            // command.
            this.lastActivity = SystemUtils.GetUnixTimeMillis();
            if (line.EndsWith("\r\n", StringComparison.Ordinal))
            {
                line = StringHelper.Substring(line, 0, line.Length - 2);
            }
            int spaceIndex = line.IndexOf(" ", StringComparison.Ordinal);
            string[] parts = spaceIndex > 0
                ? new string[] { StringHelper.Substring(line, 0, spaceIndex), StringHelper.Substring(line, spaceIndex + 1) }
                : new string[] { line };

            // Commands that need one argument test argCount != 1, which only rejects a missing
            // argument, never an extra word.
            int argCount = parts.Length - 1;

            string command = parts[0];
            string argument = argCount > 0 ? parts[1] : "";

            string logText = line;
            this.lastCommand = command;
            // The password is masked before the line reaches status and trace output, so it is
            // never logged in clear.
            if (command.Equals("PASS"))
            {
                logText = command + " *****";
            }
            server.RaiseStatus(this.IsPlatformSecurityEnabled(), 0, logText);
            if (GetLogLevel() >= 2)
            {
                server.RaiseMessage(this.IsPlatformSecurityEnabled(), 2, "Recv " + logText, "PITrail");
            }
            // While transferFile is set, that is between a started transfer and its completion,
            // every command except ABOR is refused with 503.
            if (!(this.transferFile == null || command.Equals("ABOR")))
            {
                SendResponse(503, "Bad sequence of commands.");
                return;
            }

            if (command.Equals("ABOR"))
            {
                // AbortTransfer returns true even when nothing is running, so a stray ABOR still
                // receives 226; when a transfer was running, OnTransferComplete has already
                // replied before this 226.
                if (AbortTransfer(-1, "Connection closed; transfer aborted."))
                {
                    SendResponse(226, "ABOR command successful");
                }
            }
            else if (command.Equals("AUTH")) // RFC 2228 FTP Security Extensions
            {
                // Connection mode 1 and 3 refuse AUTH; the reply texts name them as implicit TLS
                // and TLS disabled.
                if (this.GetConnectionMode() == 1)
                {
                    SendResponse(421, "The TLS mode is implicit. Please change it to automatic or explicit.");
                }
                else if (this.GetConnectionMode() == 3)
                {
                    SendResponse(421, "TLS is disabled. Please turn it on.");
                }
                else
                {
                    // The 234 reply goes out in clear before StartSsl, because the client waits
                    // for it before starting its handshake.
                    SendResponse(234, "Starting TLS...");
                    this.tlsRequested = true;
                    // Handshake timeout: TimeoutSeconds when TimeoutStart is positive, else 20
                    // seconds, and a positive GetConnectionTimeout overrides both. Example:
                    // TimeoutStart 0 and connection timeout 0 give 20.
                    int timeout = TimeoutStart > 0 ? TimeoutSeconds : 20;
                    if (this.GetConnectionTimeout() > 0)
                    {
                        timeout = this.GetConnectionTimeout();
                    }
                    this.StartSsl(timeout);
                }
            }
            else if (command.Equals("CLNT"))
            {
                // Any client name is accepted and ignored; only a missing argument is an error.
                if (argCount == 0)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    SendResponse(200, "Don't care");
                }
            }
            else if (command.Equals("OPTS"))
            {
                if (argCount == 0)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                    return;
                }
                // The OPTS argument is split again on spaces, so argCount now counts words of the
                // argument rather than 0 or 1.
                parts = StringHelper.Split(argument, " ", true, false);
                argCount = parts.Length;

                // "UTF8 ON" or "UTF-8 ON" are acknowledged with 202; any other two-word option,
                // such as "UTF8 OFF", falls through to the 502 below.
                if (argCount == 2)
                {
                    if (parts[0].Equals("UTF8") || parts[0].Equals("UTF-8"))
                    {
                        if (parts[1].Equals("ON"))
                        {
                            SendResponse(202, "UTF8 mode is always enabled. No need to send this command.");
                            return;
                        }
                    }
                }
                // Only the exact four words "MODE Z LEVEL n" change compressionLevel. Example:
                // "MODE Z LEVEL 9" stores 9, which the next OpenDataChannel passes to its channel.
                if (argCount == 4 && parts[0].Equals("MODE")
                    && parts[1].Equals("Z") && parts[2].Equals("LEVEL"))
                {
                    try
                    {
                        this.compressionLevel = (int)StringHelper.ParseLong(parts[3]);
                        SendResponse(200, "Set MODE 'Z' LEVEL '" + this.compressionLevel.ToString()
                            + "' successfully.");
                    }
                    catch (Exception)
                    {
                        // A level that ParseLong cannot read is reported with the offending text
                        // and compressionLevel is left unchanged.
                        SendResponse(501, "Syntax error in parameters or arguments \""
                            + parts[3] + "\"");
                    }
                }
                else
                {
                    SendResponse(502, "Command not implemented");
                }
            }
            else if (command.Equals("USER"))
            {
                // USER only remembers the name, or "anonymous" when none is given; nothing is
                // checked until PASS.
                this.pendingUser = argCount > 0 ? parts[1] : "anonymous";
                SendResponse(331, "Password required for " + this.pendingUser);
            }
            else if (command.Equals("PASS"))
            {
                string password = argCount > 0 ? parts[1] : "";
                // Verification is done entirely by the server's LoginUser, using the name from the
                // latest USER; a PASS without a prior USER uses the initial empty name.
                if (Login(this.pendingUser, password))
                {
                    SendResponse(230, "Logged on");
                }
                else
                {
                    SendResponse(530, "Login or password incorrect!");
                }
            }
            else if (command.Equals("PASV"))
            {
                // The channel is opened before the reply is built because FormatPassiveAddress
                // reads the new channel's local host and port.
                this.OpenDataChannel(true, null);
                SendResponse(227, "Entering Passive Mode " + FormatPassiveAddress(false));
            }
            else if (command.Equals("EPSV"))
            {
                // Same as PASV, except the reply carries only the port in the "(|||port|)" form.
                this.OpenDataChannel(true, null);
                SendResponse(229, "Entering extended Passive Mode " + FormatPassiveAddress(true));
            }
            else if (command.Equals("PORT"))
            {
                // Active mode is refused when a server exists and its GetSyncLock returns false.
                if (server != null
                    && !server.GetSyncLock())
                {
                    SendResponse(421, "ActiveMode is disabled. Please enable it.");
                }
                else if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    string address = ParseDataAddress(parts[1], false);
                    if (address == null)
                    {
                        SendResponse(451, "Failed to parse address \"" + parts[1] + "\".");
                    }
                    else if (!address.StartsWith(GetRemoteHostIp() + " ", StringComparison.OrdinalIgnoreCase))
                    {
                        SendResponse(501, "Address \"" + parts[1] + "\" is not the client's address.");
                    }
                    else
                    {
                        this.OpenDataChannel(false, address);
                        SendResponse(200, "Entering Active Mode, PORT command successful.");
                    }
                }
            }
            else if (command.Equals("EPRT"))
            {
                if (server != null
                    && !server.GetSyncLock())
                {
                    SendResponse(421, "ActiveMode is disabled. Please enable it.");
                }
                else if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    // EPRT differs from PORT only in using the "|"-delimited extended syntax.
                    string address = ParseDataAddress(parts[1], true);
                    if (address == null)
                    {
                        SendResponse(451, "Failed to parse address \"" + parts[1] + "\".");
                    }
                    else if (!address.StartsWith(GetRemoteHostIp() + " ", StringComparison.OrdinalIgnoreCase))
                    {
                        SendResponse(501, "Address \"" + parts[1] + "\" is not the client's address.");
                    }
                    else
                    {
                        this.OpenDataChannel(false, address);
                        SendResponse(200, "Entering Active Mode, EPRT command successful.");
                    }
                }
            }
            else if (command.Equals("SYST"))
            {
                string systemName = server.GetServerName();
                // An empty server name is reported as "Windows".
                if (systemName.Length == 0)
                {
                    systemName = "Windows";
                }
                SendResponse(215, systemName);
            }
            else if (command.Equals("FEAT"))
            {
                // MODE Z is advertised only when the server's GetConfiguration returns true, the
                // same test the MODE command applies.
                bool compression = server != null && server.GetConfiguration();
                string features = "-Extensions supported:" + LineDelimiter +
                    " MDTM" + LineDelimiter +
                    " REST STREAM" + LineDelimiter +
                    " SIZE" + LineDelimiter +
                    (compression ? " MODE Z" + LineDelimiter : "") +
                        " MLST type*;size*;modify*;" + LineDelimiter +
                        " MLSD" + LineDelimiter +
                        " AUTH TLS" + LineDelimiter +
                        " PROT" + LineDelimiter +
                        " PBSZ" + LineDelimiter +
                        " UTF8" + LineDelimiter +
                        " CLNT" + LineDelimiter +
                        " MFMT" + LineDelimiter +
                        " EPSV" + LineDelimiter +
                        " EPRT" + LineDelimiter +
                        "211 END";
                // Sent with separate false, so the reply reads "211-Extensions supported:", then
                // one indented feature per line, and closes with "211 END".
                this.SendResponse(211, features, false);
            }
            else if (command.Equals("PWD"))
            {
                SendResponse(257, "\"" + this.currentDirectory + "\" is the current directory.");
            }
            else if (command.Equals("CWD"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    // The argument is resolved against the current directory before
                    // ChangeDirectory checks it, so relative and absolute targets are both
                    // accepted.
                    string path = ListingBuilder.NormalizePath(this.GetCurrentDirectory(), parts[1]);
                    string[] error = new string[] { "" };
                    if (this.ChangeDirectory(this.GetCurrentDirectory(), path, error))
                    {
                        // The reply reads GetCurrentDirectory after the change, so it shows the
                        // new directory, not the one requested.
                        SendResponse(250, "\"" + this.GetCurrentDirectory() + "\" is the current directory.");
                    }
                    else
                    {
                        SendResponse(450, "Failed to change directory - " + error[0]);
                    }
                }
            }
            else if (command.Equals("CDUP"))
            {
                if (argCount != 0)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    bool handled = false;

                    // CDUP acts only when the current directory is longer than the virtual root,
                    // so it can never climb above it.
                    if (this.GetCurrentDirectory().Length > this.GetActiveThread().Length)
                    {
                        int slash = this.GetCurrentDirectory().LastIndexOf("/", StringComparison.Ordinal);
                        if (slash >= 0)
                        {
                            // Example: "/home/a/b" gives parent "/home/a"; "/a" has its last slash
                            // at index 0 and the parent becomes "/".
                            string parent = StringHelper.Substring(this.GetCurrentDirectory(), 0, slash);
                            if (slash == 0)
                            {
                                parent = "/";
                            }
                            // A parent outside the virtual root leaves handled false, which gives
                            // the "No parent directory" reply below.
                            if (parent.StartsWith(this.GetActiveThread(), StringComparison.Ordinal))
                            {
                                string[] error = new string[] { "" };
                                if (this.ChangeDirectory(this.GetCurrentDirectory(), parent, error))
                                {
                                    SendResponse(200, "CDUP successful.\""
                                        + GetCurrentDirectory() + "\" is the current directory.");
                                }
                                else
                                {
                                    SendResponse(450, "Field to CDUP - " + error[0]);
                                }
                                handled = true;
                            }
                        }
                    }

                    if (!handled)
                    {
                        SendResponse(450, "Failed to CDUP. No parent directory.");
                    }
                }
            }
            else if (command.Equals("REST"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else if (this.dataChannel == null || this.dataChannel.GetSyncLock())
                {
                    SendResponse(503, "Bad sequence of commands.");
                }
                else
                {
                    try
                    {
                        // A non-numeric offset makes ParseLong throw, and that is reported as 503
                        // rather than 501.
                        long offset = StringHelper.ParseLong(parts[1]);
                        dataChannel.SetRestartOffset(offset);
                        SendResponse(350, "Restarting at " + offset.ToString()
                            + ". Send STOR or RETR");
                    }
                    catch (Exception)
                    {
                        SendResponse(503, "Bad sequence of commands.");
                    }
                }
            }
            else if (command.Equals("RETR"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    // The resolved path becomes currentFile before the transfer, so transfer
                    // events and a later RNTO see it.
                    string path = ResolvePath(parts[1]);
                    string[] error = new string[] { "" };
                    this.currentFile = path;
                    // The 150 reply precedes the wait and the transfer, as FTP clients expect
                    // before data flows.
                    SendResponse(150, "Opening data channel for download from server of file \""
                        + path + "\"");
                    // Waits until the data channel's GetCharsetModeValue turns true, calling
                    // GetSyncLock on each pass; this loop has no other exit.
                    while (!dataChannel.GetCharsetModeValue())
                    {
                        ((ExpectSession)this).GetSyncLock();
                    }
                    // Result 0 means handled without a transfer, 1 means failed with error[0]
                    // filled, and 2 means a transfer was started; for 2 no reply is sent here
                    // because OnTransferComplete sends it.
                    int result = RetrieveFile(path, error);
                    if (result == 0)
                    {
                        SendResponse(226, "Successfully transferred \"" + path + "\"");
                    }
                    else if (result == 1)
                    {
                        SendResponse(450, "Failed to download file \"" + path + "\" - "
                            + error[0]);
                    }
                }
            }
            else if (command.Equals("STOR"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    string path = ResolvePath(parts[1]);
                    string[] error = new string[] { "" };
                    this.currentFile = path;
                    SendResponse(150, "Opening data channel for upload to server of file \""
                        + path + "\"");
                    // Unlike the other waits, this loop also ends when the control connection
                    // drops.
                    while (this.IsConnected() && !dataChannel.GetCharsetModeValue())
                    {
                        ((ExpectSession)this).GetSyncLock();
                    }
                    // append false and unique false: an existing local file is overwritten only
                    // when the server's IsReady allows it.
                    int result = this.StoreFile(path, false, false, error, null);
                    if (result == 0)
                    {
                        SendResponse(226, "Successfully transferred \"" + path + "\"");
                    }
                    else if (result == 1)
                    {
                        SendResponse(450, "Failed to upload file \"" + path + "\" - "
                            + error[0]);
                    }
                }
            }
            else if (command.Equals("APPE"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    string path = ResolvePath(parts[1]);
                    string[] error = new string[] { "" };
                    this.currentFile = path;
                    SendResponse(150, "Opening data channel for upload to server of file \""
                        + path + "\"");
                    while (!dataChannel.GetCharsetModeValue())
                    {
                        ((ExpectSession)this).GetSyncLock();
                    }
                    // append true, so a new local output stream is opened in append mode.
                    int result = this.StoreFile(path, true, false, error, null);
                    if (result == 0)
                    {
                        SendResponse(226, "Successfully transferred \"" + path + "\"");
                    }
                    else if (result == 1)
                    {
                        SendResponse(450, "Failed to upload file \"" + path + "\" - "
                            + error[0]);
                    }
                }
            }
            else if (command.Equals("STOU"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    string path = ResolvePath(parts[1]);
                    string[] error = new string[] { "" };
                    // Starts as the requested path; StoreFile replaces it when it has to pick a
                    // unique name, and the 226 reply reports it.
                    string[] uniqueName = new string[] { path };
                    this.currentFile = path;
                    SendResponse(150, "Opening data channel for upload to server of file \""
                        + path + "\"");
                    while (!dataChannel.GetCharsetModeValue())
                    {
                        ((ExpectSession)this).GetSyncLock();
                    }
                    // append true with unique true: an existing local file leads to a freshly
                    // created unique name instead of an overwrite.
                    int result = this.StoreFile(path, true, true, error, uniqueName);
                    if (result == 0)
                    {
                        SendResponse(226, "Successfully transferred \"" + path + "\" to \""
                            + uniqueName[0] + "\"");
                    }
                    else if (result == 1)
                    {
                        SendResponse(450, "Failed to upload file \"" + path + "\" - "
                            + error[0]);
                    }
                }
            }
            else if (command.Equals("MFMT"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    // The argument must split into exactly two fields, the time value first and
                    // the path second.
                    string[] fields = StringHelper.Split(parts[1], " ", true, false);
                    if (fields.Length != 2)
                    {
                        SendResponse(501, "Syntax error in parameters or arguments");
                    }
                    else
                    {
                        string path = ResolvePath(fields[1]);
                        string[] error = new string[] { "" };
                        this.currentFile = path;
                        // With no local root SetModifiedTime succeeds without doing anything, so
                        // the 213 reply is sent anyway.
                        if (this.SetModifiedTime(path, fields[0], error))
                        {
                            SendResponse(213, "modify=" + fields[0] + ";" + path);
                        }
                        else
                        {
                            SendResponse(450, "Failed to set modified time for \"" + path
                                + "\" - " + error[0]);
                        }
                    }
                }
            }
            else if (command.Equals("MDTM"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    string path = ResolvePath(parts[1]);
                    string[] error = new string[] { "" };
                    string[] value = new string[] { "" };
                    // The command word itself selects the query in GetFileInfo, here the modified
                    // time.
                    if (this.GetFileInfo(path, command, value, error))
                    {
                        SendResponse(213, value[0]);
                    }
                    else
                    {
                        SendResponse(550, "Failed to get file modified time for \"" + path
                            + "\" - " + error[0]);
                    }
                }
            }
            else if (command.Equals("DELE"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    string path = ResolvePath(parts[1]);
                    string[] error = new string[] { "" };
                    this.currentFile = path;
                    // Success is decided by DeleteFile's permission test, both server events and,
                    // with a local root, the actual deletion.
                    if (this.DeleteFile(path, error))
                    {
                        SendResponse(250, "File \"" + path + "\" was deleted successfully.");
                    }
                    else
                    {
                        SendResponse(450, "Failed to delete file \"" + path + "\" - "
                            + error[0]);
                    }
                }
            }
            else if (command.Equals("RMD"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    // Resolves the path the same way ResolvePath does.
                    string path = ListingBuilder.NormalizePath(this.GetCurrentDirectory(), parts[1]);
                    string[] error = new string[] { "" };
                    if (this.RemoveDirectory(path, error))
                    {
                        SendResponse(250, "Directory \"" + path
                            + "\" was deleted successfully.");
                    }
                    else
                    {
                        SendResponse(450, "Failed to remove directory \"" + path + "\" - "
                            + error[0]);
                    }
                }
            }
            else if (command.Equals("MKD"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    string path = ListingBuilder.NormalizePath(this.GetCurrentDirectory(), parts[1]);
                    string[] error = new string[] { "" };
                    if (this.MakeDirectory(path, error))
                    {
                        SendResponse(257, "Directory \"" + path
                            + "\" was created successfully.");
                    }
                    else
                    {
                        SendResponse(450, "Failed to create directory \"" + path + "\" - "
                            + error[0]);
                    }
                }
            }
            else if (command.Equals("RNFR"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    string path = ResolvePath(parts[1]);
                    this.currentFile = path;
                    // With a local root the source must exist before 350 is sent; the name is
                    // remembered in currentFile for RNTO either way.
                    if (GetLocalRoot().Length > 0)
                    {
                        if (!GetLocalFile(path).Exists())
                        {
                            SendResponse(550, "\"" + path + "\" not found.");
                        }
                        else
                        {
                            SendResponse(350, "\"" + path + "\" exists, ready for destination name.");
                        }
                    }
                    else
                    {
                        // NOTE that there is no check whether the file of 
                        // the specified name exists in the virtual home directory.
                        SendResponse(350, "\"" + path + "\" exists, ready for destination name.");
                    }
                }
            }
            else if (command.Equals("STRU"))
            {
                // Only file structure F is accepted, in any letter case; no state changes.
                if (argCount == 1 && parts[1].ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("F"))
                {
                    SendResponse(200, "Set STRU 'F' successfully.");
                }
                else
                {
                    SendResponse(504, "STRU don't support parameters other than 'F'.");
                }
            }
            else if (command.Equals("MODE"))
            {
                // set transfer mode
                if (argCount == 1 && parts[1].ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("S"))
                {
                    SendResponse(200, "Set MODE 'S' successfully.");
                }
                else if (argCount == 1 && parts[1].ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("Z"))
                {
                    // MODE Z needs the server's GetConfiguration to be true; otherwise modeZ is
                    // turned off, so the next data channel opened is uncompressed.
                    if (server != null && server.GetConfiguration())
                    {
                        this.modeZ = true;
                        SendResponse(200, "Set MODE 'Z' successfully.");
                    }
                    else
                    {
                        this.modeZ = false;
                        SendResponse(504, "MODE Z not enabled");
                    }
                }
                else
                {
                    SendResponse(504, "MODE don't support parameters other than 'S' and 'Z'.");
                }
            }
            else if (command.Equals("RNTO"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    string target = ResolvePath(parts[1]);
                    string[] error = new string[] { "" };
                    // The source is currentFile, which any later RETR, STOR, APPE, STOU, DELE or
                    // MFMT overwrites, so RNFR has to come directly before RNTO for the named
                    // source to be used.
                    if (this.RenameFile(this.currentFile, target, error))
                    {
                        SendResponse(250, "Renamed \"" + this.currentFile + "\" to \"" + target
                            + "\" successfully.");
                    }
                    else
                    {
                        SendResponse(450, "Failed to rename \"" + this.currentFile + "\" to \""
                            + target + "\" - " + error[0]);
                    }
                }
            }
            else if (command.Equals("SIZE"))
            {
                if (argCount != 1)
                {
                    SendResponse(501, "Syntax error in parameters or arguments");
                }
                else
                {
                    string path = ResolvePath(parts[1]);
                    string[] value = new string[] { "" };
                    string[] error = new string[] { "" };
                    // Uses the same GetFileInfo lookup as MDTM, selected here by "SIZE".
                    if (this.GetFileInfo(path, command, value, error))
                    {
                        SendResponse(213, value[0]);
                    }
                    else
                    {
                        SendResponse(450, "Failed to get size of \"" + path + "\" - "
                            + error[0]);
                    }
                }
            }
            else if (command.Equals("TYPE"))
            {
                if (argCount == 1)
                {
                    if (parts[1].Equals("A") || parts[1].Equals("I"))
                    {
                        this.transferType = (parts[1].Equals("A") ? TypeAscii : TypeBinary);
                        SendResponse(200, "Type set to " + parts[1]);
                    }
                    else
                    {
                        SendResponse(501, "Unsupported type. Supported types are 'I' and 'A'");
                    }
                }
                else
                {
                    SendResponse(501, "Unsupported type. Supported types are 'I' and 'A'");
                }
            }
            else if (command.Equals("NLST") || command.Equals("LIST") || command.Equals("MLSD"))
            {
                string[] listing = new string[] { "" };
                // Without an argument the listing covers the current directory, because
                // ResolvePath of "" is resolved against it.
                string requested = argCount == 1 ? parts[1] : "";
                string path = ResolvePath(requested);
                string[] error = new string[] { "" };
                SendResponse(150, "Opening data channel for directory listing of \""
                    + path + "\"");
                while (!dataChannel.GetCharsetModeValue())
                {
                    ((ExpectSession)this).GetSyncLock();
                }
                // The listing is sent only after the data channel is ready, and only after
                // ListDirectory succeeds.
                if (ListDirectory(command, path, listing, error))
                {
                    // The whole listing is sent as one block; the loop after it waits while
                    // GetLastError returns true, so 226 follows the data rather than racing it.
                    this.dataChannel.SendBytes(StringHelper.ToByteArray(listing[0]));
                    while (dataChannel.GetLastError())
                    {
                        ((ExpectSession)this).GetSyncLock();
                    }
                    SendResponse(226, "Successfully transferred \"" + path + "\"");
                }
                else
                {
                    // A failed listing is answered with 503 and error[0].
                    SendResponse(503, "Failed to list directory - " + error[0]);
                }
            }
            else if (command.Equals("MLST"))
            {
                string[] listing = new string[] { "" };
                string requested = argCount == 1 ? parts[1] : "";
                string path = ResolvePath(requested);
                string[] error = new string[] { "" };
                if (ListDirectory(command, path, listing, error))
                {
                    // MLST uses no data channel: the preformatted listing is sent on the control
                    // connection, and code -1 stops SendResponse from prefixing a code.
                    SendResponse(-1, listing[0]);
                }
                else
                {
                    SendResponse(503, "Failed to list directory - " + error[0]);
                }
            }
            else if (command.Equals("HELP"))
            {
                // Multi-line reply built like FEAT: "214-" on the first line and "214 Have a nice
                // day." as the closing line.
                string msg = "-The following commands are recognized:"
                    + LineDelimiter +
                    " ABOR   ADAT   ALLO   APPE   AUTH   CDUP   CLNT   CWD"
                    + LineDelimiter +
                        " DELE   EPRT   EPSV   FEAT   HASH   HELP   LIST   MDTM"
                    + LineDelimiter +
                        " MFMT   MKD    MLSD   MLST   MODE   NLST   NOOP   OPTS"
                    + LineDelimiter +
                        " PASS   PASV   PBSZ   PORT   PROT   PWD    QUIT   REST"
                    + LineDelimiter +
                        " RETR   RMD    RNFR   RNTO   SITE   SIZE   STOR   STOU"
                    + LineDelimiter +
                        " SYST   TYPE   USER"
                    + LineDelimiter +
                        "214 Have a nice day.";
                this.SendResponse(214, msg, false);
            }
            else if (command.Equals("ALLO"))
            {
                this.SendResponse(202, "OK", false);
            }
            else if (command.Equals("ACCT"))
            {
                this.SendResponse(202, "OK", false);
            }
            else if (command.Equals("NOOP"))
            {
                this.SendResponse(200, "OK", false);
            }
            else if (command.Equals("PBSZ")) // Protection Buffer Size
            {
                // Accepted without storing anything; data channel protection depends only on
                // tlsRequested and the connection mode, set in OpenDataChannel.
                SendResponse(200, "OK");
            }
            else if (command.Equals("PROT"))
            {
                SendResponse(200, "OK");
            }
            else if (command.Equals("QUIT"))
            {
                // Any running transfer is finished with code 210 before the goodbye; the
                // connection is not closed here.
                this.AbortTransfer(210, "Disconnected by the client");
                SendResponse(221, "Goodbye");
            }
            else
            {
                // Unknown commands go to the server's RaiseListing, whose handler may replace
                // response[0] with its own full reply line; code -1 sends it unchanged.
                string[] response = new string[] { "500 Command \"" + command
                    + "\" Unrecognized" };
                this.server.RaiseListing(this.IsPlatformSecurityEnabled(), command, argument, response);
                SendResponse(-1, response[0]);
            }
        }

        private void OpenDataChannel(bool passive, string address)
        {
            // Each call builds a new channel and replaces any previous one, copying every socket,
            // proxy, TLS and transfer setting from this connection, so later changes to this
            // session do not reach an already open channel.
            this.dataChannel = new DataChannel(this, SyncLock);
            dataChannel.SetUseIPv6(this.server.GetUseIPv6());
            if (!StringHelper.IsEmpty(this.localHost))
            {
                dataChannel.SetLocalHost(GetLocalHost());
            }
            dataChannel.SetLocalPort(dataPort);
            dataChannel.SetPlatformSecurityApi(modeZ);
            dataChannel.SetCompressionLevel(compressionLevel);
            try
            {
                dataChannel.SetProxySettings(GetProxySettings());
                dataChannel.OnCommitResult(false);
                dataChannel.SetTimeoutSeconds(GetTimeoutSeconds());
                dataChannel.SetConnectionTimeout(GetConnectionTimeout());
                dataChannel.SetRawSocketData(GetRawSocketData());
                dataChannel.SetSingleLineMode(GetSingleLineMode());
                dataChannel.SetLinger(GetLinger());
                dataChannel.SetLingerTime(GetLingerTime());
                dataChannel.SetKeepAliveInterval(GetKeepAliveInterval());
                dataChannel.SetKeepAliveTime(GetKeepAliveTime());
                dataChannel.SetTcpKeepAlive(IsTcpKeepAlive());
                dataChannel.SetRetryValue(bufferSize);
                dataChannel.SetTimeoutValue(readChunkSize);
                dataChannel.SetCloseStreamAfterTransfer(IsWriterOpen());
                dataChannel.SetMaxTransferRate(GetMaxTransferRate());
                dataChannel.SetCharsetMode(((SecurityProvider)this).GetCharsetModeValue());
                dataChannel.SetEncoding(GetEncodingName());
                ((ExpectSession)this.dataChannel).SetThreadCulture(((ExpectSession)this).IsReady());
                ((ExpectSession)this.dataChannel).ParseIntLenient(((ExpectSession)this).IsWindowsPlatform());
                this.dataChannel.CloseListener(CleanSession());
                this.dataChannel.SetState(State);
                dataChannel.SetSslProviderName(GetSslProviderName());
                dataChannel.SetSslCipherStrength(GetSslCipherStrength());
                dataChannel.SetSslAlgorithmList(GetSslAlgorithmList());
                dataChannel.SetSslEnabledProtocols(GetSslEnabledProtocols());
                this.dataChannel.ParseIntLenient(base.GetAbsoluteTimeout());
                dataChannel.SetTls13SupportedGroups(base.OpenRecordFile());
                dataChannel.SetTerminalModes(base.GetSyncLock());
                dataChannel.SetServerCaKey(base.GetCharsetModeValue());
                dataChannel.SetSslSecurityFlags(GetSslSecurityFlags());
                dataChannel.SetReuseSslSession(IsSessionReuse());
                // Mode 0 when AUTH was accepted or the control connection uses mode 1, which AUTH
                // reports as implicit TLS; otherwise mode 3, which AUTH reports as TLS disabled.
                dataChannel.SetConnectionMode(tlsRequested || GetConnectionMode() == 1 ? 0 : 3);
                // The data channel takes the server side of any TLS handshake.
                dataChannel.SetSslClientMode(false);
                dataChannel.SetServerCertificate(GetServerCertificate());
                dataChannel.SetActive(IsActive());
                dataChannel.CopyCertChainSettings(this);
                dataChannel.SetSslEnableRenegotiation(this.GetSslEnableRenegotiation());
                dataChannel.DhKeySize = DhKeySize;
                this.dataChannel.SetDelay(((ExpectSession)this).GetDelay());
                this.dataChannel.SetCleanSession(((SecureTcpClient)this).GetLocalPath());
                // The object from base.IsReady is handed over only when the forward option is set,
                // which it is by default.
                if (GetForwardOption())
                {
                    this.dataChannel.SetSessionObject(base.IsReady());
                }
                if (!StringHelper.IsEmpty(this.localHost))
                {
                    dataChannel.SetLocalHost(GetLocalHost());
                }
            }
            catch (PgpException ex)
            {
                // A settings failure is only logged; the method goes on to set the active or
                // passive addressing, so the channel is still used.
                WriteTokenCode(ex.GetErrorCode(), ex.GetErrorMessage());
            }
            if (!passive)
            {
                String[] addressParts = StringHelper.Split(address, " ", true, false);
                dataChannel.SetLocalPort(20);
                dataChannel.SetRemoteHost(addressParts[0]);
                dataChannel.SetRemotePort((int)StringHelper.ParseLong(addressParts[1]));
            }
            else if (server != null)
            {
                // Passive channels take their port settings from the server instead of the client.
                dataChannel.SetPortSpec(this.server.GetLastError());
                dataChannel.SetBoundPort(this.server.ThrowPendingErrors());
            }
            dataChannel.SetUseMasterThread(passive);
            if (passive && server != null)
            {
                // For passive channels, the value from the channel's IsLegacyPlatformSecurity is
                // passed to the server's SetState.
                this.server.SetState(dataChannel.IsLegacyPlatformSecurity());
            }
        }

        /** Abort all I/O at this time. */
        private bool AbortTransfer(int code, string message)
        {
            try
            {
                if (this.dataChannel != null)
                {
                    // The busy flag is read before GetConfiguration is called on the channel, and
                    // it decides both the default code and the direction passed to
                    // OnTransferComplete.
                    bool busy = this.dataChannel.GetLastError();
                    dataChannel.GetConfiguration();
                    if (this.transferFile != null)
                    {
                        if (code < 0)
                        {
                            // A negative code, as ABOR passes, becomes 204 when the channel
                            // reported busy and 206 otherwise; positive codes such as 210 pass
                            // through.
                            code = busy ? 204 : 206;
                        }
                        // Direction 1 takes the download reply branch of OnTransferComplete and
                        // direction 0 the upload branch; that call also clears transferFile, which
                        // reopens normal command processing.
                        OnTransferComplete(busy ? 1 : 0, code, message);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception during the abort makes this return false, and ABOR then sends no
                // 226.
                return false;
            }
        }

        /** Format Passive Mode port result */
        private string FormatPassiveAddress(bool extended)
        {
            string host = dataChannel.GetLocalHost();
            // A non-empty value from the server's GetAllowedClients replaces the channel's host in
            // the reply.
            if (server != null
                && !StringHelper.IsEmpty(server.GetAllowedClients()))
            {
                host = server.GetAllowedClients();
            }

            int port = dataChannel.GetLocalPort();

            if (extended)
            {
                // The extended form carries only the port. Example: port 1025 gives "(|||1025|)".
                return "(|||" + port.ToString() + "|)";
            }

            TextBuffer2 text = new TextBuffer2();
            // A wildcard bind address is replaced by a concrete local address, because a client
            // cannot connect to 0.0.0.0.
            if (host.Equals("0.0.0.0"))
            {
                host = DictionaryHelper.GetLocalAddress();
            }
            text.AppendText("(");
            string[] octets = StringHelper.Split(host, ".");
            for (int i = 0; i < octets.Length; i++)
            {
                text.AppendText(octets[i]);
                text.AppendText(",");
            }
            text.AppendText((port >> 8).ToString() + ",");
            text.AppendText((port & 0xFF).ToString() + ")");

            return text.ToText();
        }

        /** Parse IP string and port string of the data port.
         *
         *@param s
         *@param ipv6 
         *@return the address string
         */
        private string ParseDataAddress(string value, bool extended)
        {
            /* allow syntax for IPv6 */
            if (extended)
            {
                // The split must give exactly three fields; the second and third become host and
                // port. Example: fields "2", "::1" and "2000" give "::1 2000".
                String[] fields = StringHelper.Split(value, "|", true, false);
                if (fields.Length != 3)
                {
                    return null;
                }
                return fields[1] + " " + fields[2];
            }

            string[] numbers = StringHelper.Split(value, ",", true, false);
            try
            {
                // A PORT argument needs exactly six numbers: four address bytes, then the high and
                // low port bytes.
                if (numbers.Length != 6)
                {
                    return null;
                }
                int first = (int)StringHelper.ParseLong(numbers[0]);
                int second = (int)StringHelper.ParseLong(numbers[1]);
                int third = (int)StringHelper.ParseLong(numbers[2]);
                int fourth = (int)StringHelper.ParseLong(numbers[3]);
                int portHigh = (int)StringHelper.ParseLong(numbers[4]);
                int portLow = (int)StringHelper.ParseLong(numbers[5]);
                // Port is high * 256 + low. Example: 4 and 1 give 1025. The numbers are not
                // checked against 0 to 255 here.
                return first.ToString() + "." + second.ToString() + "." + third.ToString() 
                    + "." + fourth.ToString() + " " +  (portHigh * 256 + portLow).ToString();
            }
            catch (Exception)
            {
                // A number that ParseLong cannot read yields null, which the caller reports as
                // 451.
                return null;
            }
        }

        private string ResolvePath(string path)
        {
            // Every command path is resolved against the current directory by
            // ListingBuilder.NormalizePath.
            return ListingBuilder.NormalizePath(GetCurrentDirectory(), path);
        }

        // should not cache
        private FilePath GetLocalFile(string path)
        {
            string resolved = ResolvePath(path);
            // Returns null when there is no local root; otherwise it maps the virtual path to disk
            // by placing the part after the virtual root under the local root, via
            // CombinePathAfterPrefix.
            return GetLocalRoot().Length > 0 ? new FilePath(ListingBuilder.CombinePathAfterPrefix(GetLocalRoot(), this.GetActiveThread(), resolved)) : null;
        }

        private static string SplitArguments(string line, ObjectList arguments)
        {
            // Splits on spaces, adds every word after the first to arguments and returns the first
            // word.
            string[] words = StringHelper.Split(line, " ", true, false);
            for (int i = 1; i < words.Length; i++)
            {
                arguments.Add(words[i]);
            }
            return words[0];
        }

        public void OnChannelError(DataChannel channel, int code, string message)
        {
            if (this.server != null)
            {
                // Data channel errors reach the server log with a "[DI] " prefix that marks their
                // origin.
                this.server.RaiseLog(this.IsPlatformSecurityEnabled(), code, "[DI] " + message);
            }
        }

        public void OnChannelDataReceived(DataChannel channel, int count)
        {
            // Received-byte counts from the data channel go to the OnDataReceived overload taking
            // a count.
            OnDataReceived(count);
        }

        public void OnChannelMessage(DataChannel channel, string message)
        {
            if (this.server != null)
            {
                this.server.NotifyMessage(this.IsPlatformSecurityEnabled(), "[DI] " + message);
            }
        }

        public void OnChannelTrace(DataChannel channel, int level, string message, string category)
        {
            // Trace lines from the data channel are forwarded only up to this session's log level.
            if (GetLogLevel() >= level)
            {
                this.server.RaiseMessage(this.IsPlatformSecurityEnabled(), level, "[DI] " + message, category);
            }
        }

        public void OnTransferStart(int direction)
        {
            if (this.server != null)
            {
                // Reports the start of a transfer with the user, the current file and the
                // direction.
                this.server.RaiseSiteCommand(this.IsPlatformSecurityEnabled(), this.IsWindowsPlatform(), direction);
            }
        }

        public void OnDataTransferred(int direction, long count, byte[] data)
        {
            if (this.server != null)
            {
                // Reports each transferred chunk with its count and bytes.
                this.server.RaiseDataTransfer(this.IsPlatformSecurityEnabled(), this.IsWindowsPlatform(), direction, count, data);
            }
        }

        /** direction : retrieve or upload purpose; code : ErrorCode; message : ErrorMessage */
        public void OnTransferComplete(int direction, int code, string message)
        {
            if (this.server != null)
            {
                // The plain response event fires first with the original code, before the event
                // that may change it.
                this.server.RaiseResponse(this.IsPlatformSecurityEnabled(), this.IsWindowsPlatform(), direction, code, message);
            }

            // One-element arrays let the upload or store event handler change the final code and
            // message.
            int[] codes = new int[] { code };
            string[] messages = new string[] { message };

            // The reply code comes from the original code, but whether it is a failure comes from
            // codes[0] after the event. Example: code 204 that a handler clears to 0 sends 226,
            // while code 210 left as is sends 421.
            if (direction == 1)
            {
                if (this.server != null)
                {
                    this.server.RaiseFileUpload(this.IsPlatformSecurityEnabled(), transferFile,
                        this.dataChannel == null ? 0 : this.dataChannel.IsWindowsPlatform(), false,
                        new string[] { transferLocalPath }, codes, messages);
                }
                if (codes[0] != 0)
                {
                    this.WriteTokenCode(codes[0], messages[0]);
                }

                // No reply is attempted once the control connection is gone.
                if (this.IsConnected())
                {
                    if (codes[0] != 0)
                    {
                        if (code == SecurityProvider.ProcessingError)
                        {
                            SendResponse(426, messages[0]);
                        }
                        else if (code == 210)
                        {
                            SendResponse(421, messages[0]);
                        }
                        else
                        {
                            SendResponse(450, "Failed to download file \""
                                + this.transferFile + "\" - " + messages[0]);
                        }
                    }
                    else
                    {
                        SendResponse(226, "Successfully transferred \""
                                + this.transferFile + "\"");
                    }
                }
            }

            // Direction 0 takes the store event, with APPE and STOU flags read from lastCommand.
            if (direction == 0)
            {
                if (this.server != null)
                {
                    this.server.RaiseFileStore(this.IsPlatformSecurityEnabled(), transferFile,
                        this.dataChannel == null ? 0 : this.dataChannel.IsWindowsPlatform(),
                        StringHelper.EqualsIgnoreCase(this.lastCommand, "APPE"),
                        StringHelper.EqualsIgnoreCase(this.lastCommand, "STOU"),
                        false, new string[] { transferLocalPath }, codes, messages);
                }
                if (codes[0] != 0)
                {
                    this.WriteTokenCode(codes[0], messages[0]);
                }

                if (this.IsConnected())
                {
                    if (codes[0] != 0)
                    {
                        if (code == SecurityProvider.ProcessingError)
                        {
                            SendResponse(426, messages[0]);
                        }
                        else if (code == 210)
                        {
                            SendResponse(421, messages[0]);
                        }
                        else
                        {
                            SendResponse(450, "Failed to upload file \"" +
                                this.transferFile + "\" - " + messages[0]);
                        }
                    }
                    else
                    {
                        SendResponse(226, "Successfully transferred \"" + this.transferFile + "\"");
                    }
                }
            }

            // Clearing transferFile ends the transfer gate in ProcessCommand, so every command is
            // accepted again.
            this.transferFile = null;
            this.transferLocalPath = null;
        }

        /** Called by the transfer thread threadTask. */
        public bool Login(string name, string password)
        {
            // The server's LoginUser decides the outcome and receives this session as well as the
            // credentials.
            return server.LoginUser(this, name, password);
        }

        public int RetrieveFile(string path, string[] error)
        {            
            // Code and local path travel in one-element arrays so the server event handlers can
            // read and replace them.
            int[] code = new int[] { 0 };
            string[] localPath = new string[] { "" };

            // A local path is only worked out when the user has a local root and no stream is
            // already set; a path that cannot be mapped leaves it empty without failing the
            // command.
            if (this.downloadStream == null && GetLocalRoot().Length > 0)
            {
                try
                {
                    FilePath file = GetLocalFile(path);
                    if (file != null)
                    {
                        localPath[0] = file.GetAbsolutePath();
                    }
                }
                catch (Exception)
                {
                }
            }
            // Any stream set before this call is dropped, so only a stream a handler supplies
            // during the next event is used.
            this.downloadStream = null;

            // First event, passed true: a handler may refuse with a nonzero code, supply a stream
            // or data, or change the local path.
            server.RaiseFileUpload(this.IsPlatformSecurityEnabled(), path, this.dataChannel.IsWindowsPlatform(), true, localPath, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                dataChannel.GetConfiguration();
                return 1;
            }
            // Non-empty fileData takes precedence over a stream or a local file, as the block
            // after the file opening shows.
            bool noFileData = fileData == null || fileData.Length == 0;
            // The local file is opened only when a handler left no stream, there is no fileData
            // and the local path is set.
            if (this.downloadStream == null & noFileData && !StringHelper.IsEmpty(localPath[0]))
            {
                this.transferLocalPath = localPath[0];
                FilePath file = new FilePath(localPath[0]);
                if (file.IsFile())
                {
                    try
                    {
                        this.downloadStream = new FileInputStream(file.GetAbsolutePath());
                        // When the channel's IsWindowsPlatform is positive, the input stream skips
                        // that many bytes first. Example: 500 skips the first 500 bytes of the
                        // file.
                        if (dataChannel.IsWindowsPlatform() > 0)
                        {
                            ((FileInputStream)downloadStream).SeekRelative(dataChannel.IsWindowsPlatform());
                            LogInfo("Restart transferring file from "
                                + dataChannel.IsWindowsPlatform().ToString() + ".");
                        }
                        LogInfo("Downloaded server file at \"" + path + "\"(" + file.GetAbsolutePath() + ")");
                    }
                    catch (IOException ex)
                    {
                        code[0] = 203;
                        error[0] = "Failed to create input file stream: "
                            + PgpException.GetMessage(ex);
                        dataChannel.GetConfiguration();
                        return 1;
                    }
                }
                else
                {
                    // A path that is not an existing regular file, including a directory, fails
                    // with code 203.
                    code[0] = 203;
                    error[0] = "File \"" + path + "\" does not exist.";
                    dataChannel.GetConfiguration();
                    return 1;
                }
            }
            else if (this.downloadStream != null & noFileData)
            {
                LogInfo("Downloaded server file at \"" + path + "\"(InputStream)");
            }

            if (!noFileData)
            {
                LogInfo("Downloaded server file at \"" + path + "\"(FileData)");
                this.downloadStream = new ByteArrayDataSource(fileData);
            }

            // With a source stream the transfer is started and 2 is returned. Setting transferFile
            // here makes ProcessCommand refuse other commands until OnTransferComplete runs.
            if (this.downloadStream != null)
            {
                dataChannel.SetSendStream(this.downloadStream);
                this.downloadStream = null;
                this.transferFile = path;
                dataChannel.SendBytes(null);
                DictionaryHelper.Commit(SyncLock);

                return 2;
            }

            // Reached when there is no stream, that is no local root, no handler stream and no
            // fileData; the second event, passed false, decides between 1 and 0.
            server.RaiseFileUpload(this.IsPlatformSecurityEnabled(), path, this.dataChannel == null ? 0 : this.dataChannel.IsWindowsPlatform(), false, localPath, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                dataChannel.GetConfiguration();
                return 1;
            }

            return 0;
        }

        public int StoreFile(string path, bool append, bool unique, string[] error, string[] uniqueName)
        {
            string storedPath = path;
            int[] code = new int[] { 0 };

            // When HasReadOnlyFlag returns false, code 209 is preset before the first event, so a
            // handler can still clear it and allow the upload.
            if (!this.user.HasReadOnlyFlag())
            {
                code[0] = 209;
                error[0] = "No permission to upload file \""
                    + path + "\" for user \"" + this.user.GetFullPath() + "\"";
            }

            string[] localPath = new string[] { "" };
            // The local target path is worked out only when the user has a local root and no
            // stream is already set; a mapping failure leaves it empty.
            if (this.uploadStream == null && GetLocalRoot().Length > 0)
            {
                try
                {
                    FilePath file = GetLocalFile(path);
                    if (file != null)
                    {
                        localPath[0] = file.GetAbsolutePath();
                    }
                }
                catch (Exception)
                {
                }
            }
            this.uploadStream = null;

            // First store event, passed true, with the APPE and STOU flags from lastCommand. A
            // handler may veto, supply a stream with SetUploadStream, or change the local path.
            this.server.RaiseFileStore(this.IsPlatformSecurityEnabled(), path, this.dataChannel == null ? 0 : this.dataChannel.IsWindowsPlatform(),
                StringHelper.EqualsIgnoreCase(this.lastCommand, "APPE"), StringHelper.EqualsIgnoreCase(this.lastCommand, "STOU"), true, localPath, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                dataChannel.GetConfiguration();
                return 1;
            }
            if (this.uploadStream == null && !StringHelper.IsEmpty(localPath[0]))
            {
                this.transferLocalPath = localPath[0];
                FilePath file = new FilePath(localPath[0]);
                if (file.IsFile())
                {
                    // An existing file leads to a new unique file when unique is set, or to error
                    // 205 when the server's IsReady returns false.
                    if (unique)
                    {
                        try
                        {
                            string existing = file.GetAbsolutePath();
                            string[] extension = new string[1];
                            string[] suffix = new string[1];
                            file = ListingBuilder.CreateUniqueFile(existing, extension, suffix);
                            if (path.EndsWith(extension[0], StringComparison.Ordinal))
                            {
                                // When the virtual path ends with the extension returned by
                                // CreateUniqueFile, the returned suffix goes before it. Example:
                                // "a.txt" with suffix "S" becomes "aS.txt".
                                path = StringHelper.Substring(path, 0, path.Length - extension[0].Length) + suffix[0] + extension[0];
                            }

                            if (uniqueName != null)
                            {
                                uniqueName[0] = path;
                            }

                            storedPath = path;
                        }
                        catch (IOException ex)
                        {
                            code[0] = 206;
                            error[0] = "Failed to get unique file name: " + PgpException.GetMessage(ex);
                            dataChannel.GetConfiguration();
                            return 1;
                        }
                    }
                    else if (!this.server.IsReady())
                    {
                        code[0] = 205;
                        error[0] = "The file \"" + path + "\" already exists and Overwrite is false.";
                        dataChannel.GetConfiguration();
                        return 1;
                    }
                }
                try
                {
                    string target = file.GetAbsolutePath();
                    // When the channel's IsWindowsPlatform is positive, the file is opened through
                    // LocalFileStream and positioned at that offset; otherwise it is opened with
                    // FileOutputStream, appending only when append is set.
                    if (dataChannel.IsWindowsPlatform() > 0)
                    {
                        this.uploadStream = new LocalFileStream(target, true);
                        ((LocalFileStream)this.uploadStream).SetPosition(dataChannel.IsWindowsPlatform());
                        LogInfo("Restart transferring file from " + dataChannel.IsWindowsPlatform().ToString() + ".");
                    }
                    else
                    {
                        this.uploadStream = new BufferedStream(new FileOutputStream(target, append));
                    }
                    LogInfo("Uploaded client file to server at \"" + storedPath + "\"("
                        + target + ")");
                }
                catch (IOException ex)
                {
                    code[0] = 203;
                    error[0] = "Failed to create output file stream: " + PgpException.GetMessage(ex);
                    dataChannel.GetConfiguration();
                    return 1;
                }
            }
            else if (this.uploadStream != null)
            {
                LogInfo("Uploaded client file to server at \"" + storedPath
                    + "\"(OutputStream)");
            }

            if (this.uploadStream == null)
            {
                LogInfo("Uploaded client file to server at \"" + storedPath
                    + "\"(FileData)");
                // Without a local file or a handler stream, the upload goes into a
                // SessionBufferStream created for this session with the append flag.
                this.uploadStream = new SessionBufferStream(this, append);
            }

            if (this.uploadStream != null)
            {
                // The stream goes to the data channel, and transferFile holds the stored path,
                // possibly the unique one, until OnTransferComplete runs; 2 means the final reply
                // is sent from there.
                dataChannel.SetReceiveStream(this.uploadStream);
                this.uploadStream = null;
                this.transferFile = storedPath;
                dataChannel.IsReady();
                DictionaryHelper.Commit(SyncLock);

                return 2;
            }

            code[0] = 206;
            error[0] = "The home directory is empty and an output stream is not specified.";
            dataChannel.GetConfiguration();
            return 1;
        }

        public bool DeleteFile(string path, string[] error)
        {
            int[] code = new int[] { 0 };

            // When HasLockedFlag returns false, code 209 is preset and the first event may still
            // clear it.
            if (!this.user.HasLockedFlag())
            {
                code[0] = 209;
                error[0] = "No permission to delete file \"" + path + "\" for user \""
                    + this.user.GetFullPath() + "\"";
            }

            // The same code array flows through the first event, the local deletion and the second
            // event, so a handler of the second event sees a local failure and can override it.
            this.server.RaiseSetDirectory(this.IsPlatformSecurityEnabled(), path, true, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            if (GetLocalRoot().Length > 0)
            {
                FilePath file = GetLocalFile(path);
                // Only regular files are deleted; a directory or a missing path gives 207.
                if (file.IsFile())
                {
                    if (!file.Delete())
                    {
                        code[0] = 207;
                        error[0] = "The file \"" + path + "\" cannot be deleted.";
                    }
                    else
                    {
                        LogInfo("Deleted file \"" + path + "\" successfully");
                    }
                }
                else
                {
                    code[0] = 207;
                    error[0] = "The file \"" + path + "\" does not exist.";
                }
            }

            this.server.RaiseSetDirectory(this.IsPlatformSecurityEnabled(), path, false, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            return true;
        }

        public bool RenameFile(string source, string target, string[] error)
        {
            int[] code = new int[] { 0 };

            // When HasProtectedFlag returns false, code 209 is preset and the first rename event
            // may clear it.
            if (!this.user.HasProtectedFlag())
            {
                code[0] = 209;
                error[0] = "No permission to rename \"" + source + "\" to \"" + target
                    + "\" for user \"" + this.user.GetFullPath() + "\"";
            }

            this.server.RaiseFileRename(this.IsPlatformSecurityEnabled(), source, target, true, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            if (GetLocalRoot().Length > 0)
            {
                // Both names are mapped to the local root, and a RenameTo that returns false gives
                // 208.
                FilePath sourceFile = GetLocalFile(source);
                FilePath targetFile = GetLocalFile(target);
                if (!sourceFile.RenameTo(targetFile))
                {
                    code[0] = 208;
                    error[0] = "Failed to rename file \"" + source + "\" to \"" + target + "\"";
                }
                else
                {
                    try
                    {
                        LogInfo("Renamed file \"" + source + "\" to \"" + target + "\" successfully");
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            this.server.RaiseFileRename(this.IsPlatformSecurityEnabled(), source, target, false, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            return true;
        }

        public bool GetFileInfo(string path, string choice, string[] value, string[] error)
        {
            int[] code = new int[] { 0 };

            // SIZE uses the server's RaiseFileList and MDTM its RaiseFileDelete; any other choice
            // raises no event and returns true with value left empty.
            if (choice.Equals("SIZE"))
            {
                this.server.RaiseFileList(this.IsPlatformSecurityEnabled(), path, true, value, code, error);
            }
            else if (choice.Equals("MDTM"))
            {
                this.server.RaiseFileDelete(this.IsPlatformSecurityEnabled(), path, true, value, code, error);
            }
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }
            else if (value[0].Length > 0)
            {
                return true;
            }

            if (GetLocalRoot().Length > 0)
            {
                FilePath file = GetLocalFile(path);
                if (!file.Exists())
                {
                    code[0] = 303;
                    error[0] = "The file \"" + path + "\" does not exist.";
                }
                else if (choice.Equals("SIZE"))
                {
                    // With a local root, a missing file gives 303, SIZE is the byte count and MDTM
                    // is the last-modified time formatted by SyndicationDate.FormatUtc.
                    value[0] = (file.SizeInBytes.ToString() ?? "");
                }
                else if (choice.Equals("MDTM"))
                {
                    SyndicationDate date = new SyndicationDate(file.LastModified());
                    value[0] = date.FormatUtc("");
                }
            }
            // The second event, passed false, sees the locally found value or error and may
            // replace either.
            if (choice.Equals("SIZE"))
            {
                this.server.RaiseFileList(this.IsPlatformSecurityEnabled(), path, false, value, code, error);
            }
            else if (choice.Equals("MDTM"))
            {
                this.server.RaiseFileDelete(this.IsPlatformSecurityEnabled(), path, false, value, code, error);
            }
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            return true;
        }

        public bool GetFileSize(string path, string choice, string extra, string[] value, string[] error)
        {
            int[] code = new int[] { 0 };
            // Does the same local SIZE lookup as GetFileInfo but raises no events; a value already
            // present in value[0] is accepted as the answer.
            if (value[0].Length > 0)
            {
                return true;
            }
            if (GetLocalRoot().Length > 0)
            {
                FilePath file = GetLocalFile(path);
                if (!file.Exists())
                {
                    code[0] = 303;
                    error[0] = "The file \"" + path + "\" does not exist.";
                }
                else if (choice.Equals("SIZE"))
                {
                    value[0] = (file.SizeInBytes.ToString() ?? "");
                }
            }
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            return true;
        }

        public bool ListDirectory(string listType, string path, string[] listing, string[] error)
        {
            // Builds a listing for NLST, LIST, MLSD or MLST in up to three steps: the first event,
            // the local directory, then the second event.
            LogInfo("List directory \"" + path + "\"");
            // Listing format code from the server's OpenRecordFile, or -1 without a server; it is
            // passed to every formatting call below.
            int format = this.server == null ? -1
                : this.server.OpenRecordFile();

            int[] code = new int[] { 0 };
            string[] localPath = new string[] { "" };
            if (GetLocalRoot().Length > 0)
            {
                localPath[0] = ListingBuilder.CombinePathAfterPrefix(GetLocalRoot(), this.GetActiveThread(), path);
            }
            // A fresh list enables AddDirEntry for handlers of the first event.
            this.dirEntries = new ObjectList();
            server.RaiseFileOperation(this.IsPlatformSecurityEnabled(), path, listType, true, localPath, listing, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                this.dirEntries = null;
                return false;
            }
            // Entries added by a handler are formatted into listing[0] and replace any text the
            // handler set there.
            if (this.dirEntries.GetCount() > 0)
            {
                listing[0] = ListingBuilder.FormatEntries(listType, path, LineDelimiter, this.user, this.dirEntries, format, this);

                this.dirEntries = null;
            }
            // A non-empty listing from the first event is final, so the local listing and the
            // second event are skipped.
            if (listing[0].Length > 0)
            {
                return true;
            }

            if (!StringHelper.IsEmpty(localPath[0]))
            {
                // The local listing is built only when there is a local root, and it writes its
                // own code and error into the shared arrays.
                ListingBuilder.FormatListing(localPath[0], path, listType, LineDelimiter, listing, this.user, format, code, error);
            }
            // A new list again enables AddDirEntry for the second event, whose entries replace the
            // local listing when any are added.
            this.dirEntries = new ObjectList();

            server.RaiseFileOperation(this.IsPlatformSecurityEnabled(), path, listType, false, localPath, listing, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                this.dirEntries = null;
                return false;
            }
            if (this.dirEntries.GetCount() > 0)
            {
                listing[0] = ListingBuilder.FormatEntries(listType, path, LineDelimiter, this.user, this.dirEntries, format, this);

                this.dirEntries = null;
            }

            return true;
        }

        public bool ChangeDirectory(string current, string target, string[] error)
        {
            int[] code = new int[] { 0 };

            // The first event, passed true, can refuse the directory change with a nonzero code.
            this.server.RaiseUserAuthenticate(this.IsPlatformSecurityEnabled(), current, target, true, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            if (GetLocalRoot().Length > 0)
            {
                // With a local root the target has to be an existing directory under the virtual
                // root's mapped location. This refusal returns false without logging.
                if (!ListingBuilder.IsDirectoryUnderPrefix(GetLocalRoot(), this.GetActiveThread(), target))
                {
                    code[0] = 203;
                    error[0] = "Directory \"" + target + "\" does not exist.";

                    return false;
                }
            }

            // The directory is updated before the second event, so that event already sees the new
            // value through GetCurrentDirectory.
            SetCurrentDirectory(target);
            this.server.RaiseUserAuthenticate(this.IsPlatformSecurityEnabled(), current, target, false, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            return true;
        }

        public bool RemoveDirectory(string path, string[] error)
        {
            LogInfo("Remove directory \"" + path + "\"");
            int[] code = new int[] { 0 };

            // When HasWritableFlag returns false, code 209 is preset and the first event may clear
            // it.
            if (!user.HasWritableFlag())
            {
                code[0] = 209;
                error[0] = "No permission to remove directory \"" + path
                    + "\" for user \"" + user.GetFullPath() + "\"";
            }

            this.server.RaiseListDirectory(this.IsPlatformSecurityEnabled(), path, true, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            if (GetLocalRoot().Length > 0)
            {
                string localPath = ListingBuilder.CombinePathAfterPrefix(GetLocalRoot(), GetActiveThread(), path);
                FilePath directory = new FilePath(localPath);
                // Only an existing directory can be removed; a missing one or a failed Delete
                // gives 207, which the second event still sees.
                if (directory.IsDirectory())
                {
                    if (!directory.Delete())
                    {
                        code[0] = 207;
                        error[0] = "The directory \"" + localPath + "\" cannot be deleted.";
                    }
                }
                else
                {
                    code[0] = 207;
                    error[0] = "The directory \"" + localPath + "\" does not exist.";
                }
            }

            this.server.RaiseListDirectory(this.IsPlatformSecurityEnabled(), path, false, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            return true;
        }

        public bool MakeDirectory(string path, string[] error)
        {
            LogInfo("Create directory \"" + path + "\"");
            int[] code = new int[] { 0 };

            // When HasReadableFlag returns false, code 209 is preset and the first event may clear
            // it.
            if (!this.user.HasReadableFlag())
            {
                code[0] = 209;
                error[0] = "No permission to create directory \"" + path
                    + "\" for user \"" + this.user.GetFullPath() + "\"";

            }

            this.server.RaiseAccessCheck(this.IsPlatformSecurityEnabled(), path, true, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            if (GetLocalRoot().Length > 0)
            {
                string localPath = ListingBuilder.CombinePathAfterPrefix(GetLocalRoot(), GetActiveThread(), path);
                FilePath directory = new FilePath(localPath);
                // A directory that already exists counts as success; otherwise CreateDirectories
                // must succeed, or code 208 is set.
                if (!directory.IsDirectory() && !directory.CreateDirectories())
                {
                    code[0] = 208;
                    error[0] = "Failed to create directory \"" + localPath + "\".";
                }
            }
            this.server.RaiseAccessCheck(this.IsPlatformSecurityEnabled(), path, false, code, error);
            if (code[0] != 0)
            {
                WriteTokenCode(code[0], error[0]);
                return false;
            }

            return true;
        }

        public bool SetModifiedTime(string path, string time, string[] error)
        {
            // Acts only on the local file system; without a local root it returns true and changes
            // nothing.
            if (GetLocalRoot().Length > 0)
            {
                string localPath = ListingBuilder.CombinePathAfterPrefix(GetLocalRoot(), GetActiveThread(), path);

                // ListingBuilder.SetModifiedTime parses the time text and fills error[0] on
                // failure.
                if (!ListingBuilder.SetModifiedTime(localPath, time, error))
                {
                    return false;
                }
            }

            return true;
        }

        public void LogInfo(string message)
        {
            // Info messages need log level 1 or more.
            if (GetLogLevel() >= 1)
            {
                this.server.RaiseMessage(this.IsPlatformSecurityEnabled(), 1, message, "Info");
            }
        }

        public override void WriteTokenCode(Int32 code, string message)
        {
            // Every error code from a file operation ends up in the server's log event together
            // with the user name.
            server.RaiseLog(IsPlatformSecurityEnabled(), code, message);
        }

        internal override void ApplyTimeout()
        {
            // Because && binds tighter than ||, the condition is mode 1, or mode 0 on a server
            // port other than 21. Example: mode 0 on port 990 sets 1, while mode 0 on port 21 or
            // mode 3 sets 3.
            if (GetConnectionMode() == 1
                ||
                        (GetConnectionMode() == 0)
                            && (server.GetLocalPort() != 21))
            {
                activtorleLixionMode = 1;
            }
            else
            {
                activtorleLixionMode = 3;
            }
        }
    }
}
