/*
 * Runs one FTP control session. pW splits each incoming command line at its first space,
 * dispatches on the exact command word, and answers through p or I, which put the reply code in
 * front and end every reply with W. File operations (download, upload, delete, rename, size, time,
 * listing, directory changes) follow one pattern: a server callback with a true flag that can
 * supply data, a stream or an error code; then a fallback to the local file tree built from T()
 * and J() when T() is non-empty; then the same callback with false. Transfers run on an imY data
 * channel that PASV, EPSV, PORT or EPRT create in OpenDataChannel. While transferFile is set only
 * ABOR is accepted, and X reports the end of a transfer and clears it. Handlers push content in
 * during the callbacks through L, U, f(byte[]) and the directory-entry method a, and each of these
 * slots is read right after the callback returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace talvoria
{
    /// <summary>
    /// Built with the owning imB and a socket. The owner is kept in server and receives the
    /// session's logged lines, replies, data-channel events and the true/false callbacks around
    /// each file operation.
    /// </summary>
    internal sealed class imQ : iTC
    {
        /// <summary>
        /// Created anew by each PASV, EPSV, PORT or EPRT in OpenDataChannel, replacing any earlier
        /// channel. RETR, STOR, APPE, STOU and the listing commands call it without a null test, so
        /// one of those four commands has to come first.
        /// </summary>
        private imY dataChannel = null;
        /// <summary>
        /// Set by I(imz). Supplies the user name in error texts, the root from J(), and the checks
        /// whose failure presets code 209 for upload, delete, rename and directory removal or
        /// creation.
        /// </summary>
        private imz account = null;
        private imB server = null;
        /// <summary>
        /// Handed to each new data channel through dW. Active channels then have it overridden with
        /// 20.
        /// </summary>
        private int dataTimeout;
        /// <summary>
        /// Set by MODE Z only when server.e() is true, and cleared when it is not. It is copied
        /// into each channel at creation, so it affects only channels opened after the MODE
        /// command.
        /// </summary>
        private bool modeZ = false;
        /// <summary>
        /// Set by AUTH. From then on OpenDataChannel passes 0 instead of 3 to the channel's Jm.
        /// </summary>
        private bool tlsStarted = false;
        private int tag;
        /// <summary>
        /// Read and written through tO and kO, copied into every new data channel, and set to 5 by
        /// SJ.
        /// </summary>
        private int connectionState;
        /// <summary>
        /// Non-null while a stream-based transfer runs; it is set when Y or a returns 2. While it
        /// is set, pW answers every command except ABOR with 503. X clears it.
        /// </summary>
        private string transferFile;
        /// <summary>
        /// Local file behind the running transfer. It is passed to the closing callbacks in X and
        /// cleared there.
        /// </summary>
        private string localFilePath;
        private long lastActivity;
        /// <summary>
        /// Remembered from USER until PASS reads it. USER without an argument stores anonymous.
        /// </summary>
        private String userName = "";
        /// <summary>
        /// Hand-off slot for downloads. Y clears it just before its true-flag callback, so only a
        /// stream set through L during that callback is used. Y moves it into the data channel and
        /// clears it again.
        /// </summary>
        private RCD downloadStream;
        /// <summary>
        /// Hand-off slot for uploads, handled by a the same way that Y handles downloadStream, but
        /// filled through U.
        /// </summary>
        private RCD uploadStream;
        /// <summary>
        /// Non-null only while g runs its server.Z callbacks. The directory-entry method a appends
        /// to it and throws when it is null.
        /// </summary>
        private RCi dirEntries;
        /// <summary>
        /// Line ending for every reply. It also separates the lines of the FEAT and HELP texts and
        /// is passed to the listing formatters.
        /// </summary>
        public string W = "\r\n";
        /// <summary>
        /// Level handed to each new data channel. Only OPTS MODE Z LEVEL changes it.
        /// </summary>
        private int compressionLevel = 7;
        private string connectionId = "";
        private string currentDirectory = "/";
        private String currentFile = "";
        private string extraInfo = "";
        private bool enabled = true;
        private String lastCommand = "";
        /// <summary>
        /// 1 after TYPE A, 2 after TYPE I; a new session starts at 2.
        /// </summary>
        private int transferType = 2;
        private bool dataFlag = true;
        private bool shareSecuritySettings = true;
        /// <summary>
        /// 0x100000 is 1048576 and 0x40000 is 262144. Both are copied into each new data channel:
        /// ki gets the outgoing size and kb the incoming one.
        /// </summary>
        private int outgoingBufferSize = 0x100000;
        private int incomingBufferSize = 0x40000;
        /// <summary>
        /// When non-empty, Y serves downloads from these bytes ahead of any stream or local file. Y
        /// never resets it, so the bytes are served again until f(byte[]) or a(byte[], int, int)
        /// replaces them.
        /// </summary>
        private byte[] fileData = RHH.kzw;

        /// <summary>
        /// Used by Clone. All base arguments are null and server stays null.
        /// </summary>
        public imQ()
            : base(null, null, null, null)
        {
        }

        public imQ(imB owner, System.Net.Sockets.Socket socket, Object state, String name)
            : base(owner, socket, state, name)
        {
            server = owner;
        }

        public string a()
        {
            return connectionId;
        }

        public string p()
        {
            if (account != null)
            {
                return account.f();
            }
            return "";
        }

        public string T()
        {
            if (account != null)
            {
                return account.c();
            }
            return "";
        }

        /// <summary>
        /// Root of the session's path space: the account's I() value, or "/" when there is no
        /// account or RHz.Lx(account.I()) is true. CDUP and I(imz) keep currentDirectory under it,
        /// and it is passed with T() to imC whenever a local path is built.
        /// </summary>
        public string J()
        {
            if (account != null && !RHz.Lx(account.I()))
            {
                return account.I();
            }
            return "/";
        }

        public string L()
        {
            return currentDirectory;
        }

        public string w()
        {
            return currentFile;
        }

        public string h()
        {
            return extraInfo;
        }

        public int K()
        {
            return tag;
        }

        public override int tO()
        {
            return connectionState;
        }

        public bool R()
        {
            return enabled;
        }

        public String n()
        {
            return lastCommand;
        }

        public int c()
        {
            return transferType;
        }

        public bool B()
        {
            return tlsStarted;
        }

        public bool Sa()
        {
            return dataFlag;
        }

        public bool SS()
        {
            return shareSecuritySettings;
        }

        public byte[] Sy()
        {
            return fileData;
        }

        public override int ty()
        {
            if (server != null)
            {
                return server.ty();
            }
            return 0;
        }

        public void p(String id)
        {
            connectionId = id;
        }

        public void R(String directory)
        {
            currentDirectory = directory;
        }

        public void T(String value)
        {
            extraInfo = value;
        }

        public void q(int value)
        {
            tag = value;
        }

        public override void kO(int state)
        {
            connectionState = state;
        }

        public void v(bool value)
        {
            enabled = value;
        }

        public void e(bool value)
        {
            dataFlag = value;
        }

        public void n(bool value)
        {
            shareSecuritySettings = value;
        }

        public void M(int size)
        {
            outgoingBufferSize = size;
        }

        public void Y(int size)
        {
            incomingBufferSize = size;
        }

        public void f(byte[] data)
        {
            fileData = data;
        }

        public void a(byte[] data, int offset, int count)
        {
            fileData = RHz.D(data, offset, count);
        }

        /// <summary>
        /// Copies only the descriptive session fields below into an instance built with null base
        /// arguments. Account, server, data channel, streams, buffer sizes, timeout, modeZ,
        /// tlsStarted, compressionLevel and fileData keep their defaults in the copy.
        /// </summary>
        public override Object Clone()
        {
            imQ copy = new imQ();
            copy.connectionId = connectionId;
            copy.currentDirectory = currentDirectory;
            copy.currentFile = currentFile;
            copy.extraInfo = extraInfo;
            copy.tag = tag;
            copy.connectionState = connectionState;
            copy.enabled = enabled;
            copy.lastCommand = lastCommand;
            copy.transferType = transferType;
            copy.dataFlag = dataFlag;
            copy.shareSecuritySettings = shareSecuritySettings;
            return copy;
        }

        public int Sd()
        {
            return dataTimeout;
        }

        public void a(int timeout)
        {
            dataTimeout = timeout;
        }

        /// <summary>
        /// Resets the session to the new user's root. currentDirectory becomes J() for the new
        /// account, and currentFile is cleared.
        /// </summary>
        public void I(imz user)
        {
            account = user;
            currentDirectory = J();
            currentFile = "";
            if (user != null)
            {
                String startDirectory = user.o();
                // The user's o() value replaces the root only when it is longer than the root and
                // starts with it. For example, root /home/u with o() /home/u/start gives
                // /home/u/start, while /other keeps /home/u.
                if (!RHz.Lx(startDirectory) && startDirectory.Length > currentDirectory.Length && startDirectory.StartsWith(currentDirectory, StringComparison.Ordinal))
                {
                    currentDirectory = startDirectory;
                }
            }
        }

        public imz Sp()
        {
            return account;
        }

        /// <summary>
        /// Refreshes lastActivity from RBH.B() whenever a data channel exists and its e() is false.
        /// Otherwise it returns the value last stored by an outgoing reply or a received command
        /// line.
        /// </summary>
        public long ST()
        {
            if (dataChannel != null && !dataChannel.e())
            {
                lastActivity = RBH.B();
            }
            return lastActivity;
        }

        public void L(RCD stream)
        {
            downloadStream = stream;
        }

        public void U(RCD stream)
        {
            uploadStream = stream;
        }

        /// <summary>
        /// Works only from inside the server.Z callbacks of g, while dirEntries is open. It throws
        /// RBi otherwise, and also when RHz.Lx(name) is true.
        /// </summary>
        public void a(string name, long size, string modified, bool isDirectory, int attributes, String owner)
        {
            if (dirEntries == null)
            {
                throw new RBi(0, "The method 'AddDirEntry' only can be used in the event 'DirList'.");
            }
            if (RHz.Lx(name))
            {
                throw new RBi(0, "The parameter 'name' cannot be empty or null.");
            }
            // Each call appends six strings in fixed order: name, size, modified, "true" or
            // "false" for the directory flag, attributes, owner. g passes the whole collection to
            // imC.a.
            dirEntries.Add(name);
            dirEntries.Add((size.ToString() ?? ""));
            dirEntries.Add(modified);
            dirEntries.Add(isDirectory ? "true" : "false");
            dirEntries.Add((attributes.ToString() ?? ""));
            dirEntries.Add(owner);
        }

        /// <summary>
        /// Disconnect started by the server. With a transfer running, closing the data channel
        /// sends the end through X with code 210. X answers that with 421 when the handler leaves a
        /// nonzero code and Ay() is true. Without a transfer, 421 is sent directly. The state then
        /// becomes 5 and kH(false) is called.
        /// </summary>
        public void SJ()
        {
            if (transferFile != null && dataChannel != null)
            {
                CloseDataChannel(210, "Disconnected by the server.");
            }
            else
            {
                p(421, "Disconnected by the server.");
            }
            this.kO(5);
            this.kH(false);
        }

        /// <summary>
        /// Each received chunk is converted with RHz.HN and treated as exactly one command line.
        /// </summary>
        public override void GW(byte[] data, bool isLast)
        {
            pW(RHz.HN(data));
        }

        /// <summary>
        /// Single-line reply: the code, one space, then the message.
        /// </summary>
        public void p(int code, string message)
        {
            I(code, message, true);
        }

        /// <summary>
        /// Builds the reply text, sends it with W appended, and reports it to the server with
        /// direction 1 (pW reports received lines with 0). A code of zero or less sends message
        /// unchanged, which lets MLST and the unrecognized-command reply carry their own codes.
        /// With separate false the code is joined directly to the text: I(211, "-Extensions
        /// supported:...") starts with 211-Extensions supported:, and the text itself ends with the
        /// 211 END line.
        /// </summary>
        public void I(int code, String message, bool separate)
        {
            lastActivity = RBH.B();
            if (code > 0)
            {
                message = code.ToString() + (separate ? " " : "") + message;
            }
            hf(RHz.Hr(message + W));
            server.X(a(), 1, message);
            if (ty() >= 2)
            {
                server.M(a(), 2, "Send " + message, "PITrail");
            }
        }

        /// <summary>
        /// Dispatches one command line. Command words are compared case-sensitively, so retr falls
        /// through to the unrecognized branch. Each branch sends its own reply. Some end without a
        /// reply here: ABOR when closing throws, and RETR, STOR, APPE and STOU when the transfer
        /// goes on through a stream.
        /// </summary>
        public void pW(string line)
        {
            lastActivity = RBH.B();
            // Drops the last two characters when the line ends with RHH.d.
            if (line.EndsWith(RHH.d, StringComparison.Ordinal))
            {
                line = RHz.Nv(line, 0, line.Length - 2);
            }
            // Splits only at the first space, so RETR my file.txt gives command RETR and argument
            // my file.txt. A line starting with a space (index 0) stays one token with no
            // argument.
            int spaceIndex = line.IndexOf(" ", StringComparison.Ordinal);
            string[] parts = spaceIndex > 0 ? new string[] { RHz.Nv(line, 0, spaceIndex), RHz.IM(line, spaceIndex + 1) } : new string[] { line };
            int argCount = parts.Length - 1;
            String command = parts[0];
            String argument = argCount > 0 ? parts[1] : "";
            String logLine = line;
            lastCommand = command;
            // Once Wi() is true, the password is masked in both log calls. The unmasked line is
            // still used for dispatch.
            if (Wi() && command.Equals("PASS"))
            {
                logLine = command + " *****";
            }
            server.X(a(), 0, logLine);
            if (ty() >= 2)
            {
                server.M(a(), 2, "Recv " + logLine, "PITrail");
            }
            // Only ABOR gets through while a transfer runs. Every other command, QUIT included,
            // gets 503 and nothing else happens.
            if (transferFile != null && !command.Equals("ABOR"))
            {
                p(503, "Bad sequence of commands.");
                return;
            }
            if (command.Equals("ABOR"))
            {
                // CloseDataChannel returns false only when it throws. In that case this branch
                // sends no reply and the method ends after the if chain.
                if (CloseDataChannel(-1, "Connection closed; transfer aborted."))
                {
                    p(226, "ABOR command successful");
                    return;
                }
            }
            else if (command.Equals("AUTH"))
            {
                // sx() values 1 and 3 refuse AUTH. For any other value the 234 reply is sent
                // first, then JG starts the handshake and tlsStarted is already true.
                if (sx() == 1)
                {
                    p(421, "The TLS mode is implicit. Please change it to automatic or explicit.");
                    return;
                }
                if (sx() == 3)
                {
                    p(421, "TLS is disabled. Please turn it on.");
                    return;
                }
                p(234, "Starting TLS...");
                tlsStarted = true;
                // Handshake timeout: C when base.t is positive, otherwise 20. A positive Wx()
                // overrides both.
                int timeout = base.t > 0 ? C : 20;
                if (Wx() > 0)
                {
                    timeout = Wx();
                }
                JG(timeout);
                return;
            }
            else if (command.Equals("CLNT"))
            {
                if (argCount == 0)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                else
                {
                    p(200, "Don't care");
                    return;
                }
            }
            else if (command.Equals("OPTS"))
            {
                if (argCount == 0)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                // Splits the OPTS argument again with RHz.w on spaces. parts now holds only option
                // words, and argCount counts all of them. OPTS MODE Z LEVEL 9 gives four words and
                // sets compressionLevel to 9. OPTS UTF8 ON gives two words and returns 202. Any
                // other form gets 502.
                parts = RHz.w(parts[1], " ", true, false);
                argCount = parts.Length;
                if (argCount == 2)
                {
                    if (parts[0].Equals("UTF8") || parts[0].Equals("UTF-8"))
                    {
                        if (parts[1].Equals("ON"))
                        {
                            p(202, "UTF8 mode is always enabled. No need to send this command.");
                            return;
                        }
                    }
                }
                if (argCount == 4 && parts[0].Equals("MODE") && parts[1].Equals("Z") && parts[2].Equals("LEVEL"))
                {
                    try
                    {
                        // If RHz.Hw throws on the value, the reply is 501 quoting the text, and
                        // compressionLevel keeps its old value.
                        compressionLevel = (int)RHz.Hw(parts[3]);
                        p(200, "Set MODE 'Z' LEVEL '" + compressionLevel + "' successfully.");
                    }
                    catch (Exception)
                    {
                        p(501, "Syntax error in parameters or arguments \"" + parts[3] + "\"");
                    }
                }
                else
                {
                    p(502, "Command not implemented");
                    return;
                }
            }
            else if (command.Equals("USER"))
            {
                // Always answers 331. Checking happens only at PASS, through M.
                userName = argCount > 0 ? parts[1] : "anonymous";
                p(331, "Password required for " + userName);
                return;
            }
            else if (command.Equals("PASS"))
            {
                String password = argCount > 0 ? parts[1] : "";
                // M forwards the user name from USER and this password to server.Y together with
                // this session.
                if (M(userName, password))
                {
                    p(230, "Logged on");
                    return;
                }
                else
                {
                    p(530, "Login or password incorrect!");
                    return;
                }
            }
            else if (command.Equals("PASV"))
            {
                // The channel is opened before the reply so that FormatPassiveAddress can read its
                // host and port.
                OpenDataChannel(true, null);
                p(227, "Entering Passive Mode " + FormatPassiveAddress(false));
                return;
            }
            else if (command.Equals("EPSV"))
            {
                OpenDataChannel(true, null);
                p(229, "Entering extended Passive Mode " + FormatPassiveAddress(true));
                return;
            }
            else if (command.Equals("PORT"))
            {
                // Refused with 421 when server.c() is false. A session without a server skips this
                // test.
                if (server != null && !server.c())
                {
                    p(421, "ActiveMode is disabled. Please enable it.");
                    return;
                }
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String address = ParseActiveAddress(parts[1], false);
                if (address == null)
                {
                    p(451, "Failed to parse address \"" + parts[1] + "\".");
                    return;
                }
                // The result must start with Bn() followed by a space, compared ignoring case.
                // Otherwise the reply is 501 and no channel is opened.
                if (!address.StartsWith(Bn() + " ", StringComparison.OrdinalIgnoreCase))
                {
                    p(501, "Address \"" + parts[1] + "\" is not the client's address.");
                    return;
                }
                OpenDataChannel(false, address);
                p(200, "Entering Active Mode, PORT command successful.");
                return;
            }
            else if (command.Equals("EPRT"))
            {
                if (server != null && !server.c())
                {
                    p(421, "ActiveMode is disabled. Please enable it.");
                    return;
                }
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                // Same checks as PORT, but the argument is read as the |-separated EPRT form.
                String address = ParseActiveAddress(parts[1], true);
                if (address == null)
                {
                    p(451, "Failed to parse address \"" + parts[1] + "\".");
                    return;
                }
                if (!address.StartsWith(Bn() + " ", StringComparison.OrdinalIgnoreCase))
                {
                    p(501, "Address \"" + parts[1] + "\" is not the client's address.");
                    return;
                }
                OpenDataChannel(false, address);
                p(200, "Entering Active Mode, EPRT command successful.");
                return;
            }
            else if (command.Equals("SYST"))
            {
                // An empty server.K() falls back to Windows.
                String system = server.K();
                if (system.Length == 0)
                {
                    system = "Windows";
                }
                p(215, system);
                return;
            }
            else if (command.Equals("FEAT"))
            {
                // MODE Z is listed under the same condition that lets the MODE Z command succeed:
                // server non-null and server.e() true.
                bool modeZEnabled = server != null && server.e();
                string features = "-Extensions supported:" + W + " MDTM" + W + " REST STREAM" + W + " SIZE" + W + (modeZEnabled ? " MODE Z" + W : "") + " MLST type*;size*;modify*;" + W + " MLSD" + W + " AUTH TLS" + W + " PROT" + W + " PBSZ" + W + " UTF8" + W + " CLNT" + W + " MFMT" + W + " EPSV" + W + " EPRT" + W + "211 END";
                I(211, features, false);
                return;
            }
            else if (command.Equals("PWD"))
            {
                p(257, "\"" + currentDirectory + "\" is the current directory.");
                return;
            }
            else if (command.Equals("CWD"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                // imC.D resolves the argument against the current directory. T updates
                // currentDirectory on success, so L() already returns the new directory in the 250
                // reply.
                String target = imC.D(this.L(), parts[1]);
                String[] error = new string[] { "" };
                if (T(this.L(), target, error))
                {
                    p(250, "\"" + this.L() + "\" is the current directory.");
                    return;
                }
                p(450, "Failed to change directory - " + error[0]);
                return;
            }
            else if (command.Equals("CDUP"))
            {
                if (argCount != 0)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                bool handled = false;
                // Works on the string only. With root / and current /pub/docs, the last slash at
                // index 4 gives /pub. From /pub, the slash at index 0 gives /. At / the length
                // test fails and the reply is 450 No parent directory.
                if (this.L().Length > J().Length)
                {
                    int slash = this.L().LastIndexOf("/", StringComparison.Ordinal);
                    if (slash >= 0)
                    {
                        String parent = RHz.Nv(this.L(), 0, slash);
                        if (slash == 0)
                        {
                            parent = "/";
                        }
                        // The parent must still start with the root. If it does not, handled stays
                        // false and the reply is the same 450 as for no parent.
                        if (parent.StartsWith(J(), StringComparison.Ordinal))
                        {
                            String[] error = new string[] { "" };
                            if (T(this.L(), parent, error))
                            {
                                p(200, "CDUP successful." + "\"" + this.L() + "\" is the current directory.");
                            }
                            else
                            {
                                p(450, "Field to CDUP - " + error[0]);
                            }
                            handled = true;
                        }
                    }
                }
                if (!handled)
                {
                    p(450, "Failed to CDUP. No parent directory.");
                    return;
                }
            }
            else if (command.Equals("REST"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                // REST requires a channel that exists and whose e() is false. The parsed offset is
                // stored on the channel through Y.
                if (dataChannel == null || dataChannel.e())
                {
                    p(503, "Bad sequence of commands.");
                    return;
                }
                try
                {
                    long offset = RHz.Hw(parts[1]);
                    dataChannel.Y(offset);
                    p(350, "Restarting at " + offset + ". Send STOR or RETR");
                }
                catch (Exception)
                {
                    // A parse failure or an exception from the channel is answered as 503, not as
                    // a syntax error.
                    p(503, "Bad sequence of commands.");
                }
            }
            else if (command.Equals("RETR"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String path = ResolvePath(parts[1]);
                String[] error = new string[] { "" };
                // Set before the transfer, so the forwarders pq and s, which pass w(), report this
                // path.
                currentFile = path;
                // The 150 reply goes out first. The loop then keeps calling base.p() until
                // dataChannel.n() is true, and only then is Y asked for the data.
                p(150, "Opening data channel for download from server of file \"" + path + "\"");
                while (dataChannel.n() == false)
                {
                    base.p();
                }
                // Result 0 means done without a stream (226 here), 1 means failed (450 here), and
                // 2 means a stream went to the channel. For 2 no reply is sent here; X sends the
                // final 226 or error later, when Ay() is true.
                int result = Y(path, error);
                if (result == 0)
                {
                    p(226, "Successfully transferred \"" + path + "\"");
                    return;
                }
                else if (result == 1)
                {
                    p(450, "Failed to download file \"" + path + "\" - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("STOR"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String path = ResolvePath(parts[1]);
                String[] error = new string[] { "" };
                currentFile = path;
                p(150, "Opening data channel for upload to server of file \"" + path + "\"");
                // Unlike the other transfer commands, this wait also stops as soon as Ay() turns
                // false.
                while (Ay() && dataChannel.n() == false)
                {
                    base.p();
                }
                // Plain STOR passes append and unique as false. APPE passes append true, and STOU
                // passes both as true.
                int result = a(path, false, false, error, null);
                if (result == 0)
                {
                    p(226, "Successfully transferred \"" + path + "\"");
                    return;
                }
                else if (result == 1)
                {
                    p(450, "Failed to upload file \"" + path + "\" - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("APPE"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String path = ResolvePath(parts[1]);
                String[] error = new string[] { "" };
                currentFile = path;
                p(150, "Opening data channel for upload to server of file \"" + path + "\"");
                while (dataChannel.n() == false)
                {
                    base.p();
                }
                int result = a(path, true, false, error, null);
                if (result == 0)
                {
                    p(226, "Successfully transferred \"" + path + "\"");
                    return;
                }
                else if (result == 1)
                {
                    p(450, "Failed to upload file \"" + path + "\" - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("STOU"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String path = ResolvePath(parts[1]);
                String[] error = new string[] { "" };
                // Starts with the requested path. a overwrites it with the generated name, and the
                // 226 reply quotes both.
                string[] uniqueName = new string[] { path };
                currentFile = path;
                p(150, "Opening data channel for upload to server of file \"" + path + "\"");
                while (dataChannel.n() == false)
                {
                    base.p();
                }
                int result = a(path, true, true, error, uniqueName);
                if (result == 0)
                {
                    p(226, "Successfully transferred \"" + path + "\" to \"" + uniqueName[0] + "\"");
                    return;
                }
                else if (result == 1)
                {
                    p(450, "Failed to upload file \"" + path + "\" - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("MFMT"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                // The argument must split into exactly two words: time first, then path. J changes
                // only the local file and runs no server callback.
                string[] timeAndPath = RHz.w(parts[1], " ", true, false);
                if (timeAndPath.Length != 2)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String path = ResolvePath(timeAndPath[1]);
                string[] error = new string[] { "" };
                currentFile = path;
                if (J(path, timeAndPath[0], error))
                {
                    p(213, "modify=" + timeAndPath[0] + ";" + path);
                    return;
                }
                else
                {
                    p(450, "Failed to set modified time for \"" + path + "\" - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("MDTM"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String path = ResolvePath(parts[1]);
                string[] error = new string[] { "" };
                string[] time = new string[] { "" };
                if (I(path, command, time, error))
                {
                    p(213, time[0]);
                    return;
                }
                else
                {
                    p(550, "Failed to get file modified time for \"" + path + "\" - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("DELE"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String path = ResolvePath(parts[1]);
                String[] error = new string[] { "" };
                currentFile = path;
                // f returns false after FG has already reported the code, so only the 450 reply is
                // added here.
                if (f(path, error))
                {
                    p(250, "File \"" + path + "\" was deleted successfully.");
                    return;
                }
                else
                {
                    p(450, "Failed to delete file \"" + path + "\" - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("RMD"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                // RMD and MKD resolve with imC.D directly, which is what ResolvePath does.
                String directory = imC.D(this.L(), parts[1]);
                String[] error = new string[] { "" };
                if (a(directory, error))
                {
                    p(250, "Directory \"" + directory + "\" was deleted successfully.");
                    return;
                }
                else
                {
                    p(450, "Failed to remove directory \"" + directory + "\" - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("MKD"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String directory = imC.D(this.L(), parts[1]);
                String[] error = new string[] { "" };
                if (I(directory, error))
                {
                    p(257, "Directory \"" + directory + "\" was created successfully.");
                    return;
                }
                else
                {
                    p(450, "Failed to create directory \"" + directory + "\" - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("RNFR"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String path = ResolvePath(parts[1]);
                currentFile = path;
                // With a local root, the source must pass w() on its local file. Without a root,
                // 350 is sent with no check. In both cases currentFile now holds the path that
                // RNTO will rename.
                if (T().Length > 0)
                {
                    if (!GetLocalFile(path).w())
                    {
                        p(550, "\"" + path + "\" not found.");
                        return;
                    }
                    p(350, "\"" + path + "\" exists, ready for destination name.");
                    return;
                }
                else
                {
                    p(350, "\"" + path + "\" exists, ready for destination name.");
                    return;
                }
            }
            else if (command.Equals("STRU"))
            {
                // STRU accepts only F, in any case, and changes no state.
                if (argCount == 1 && parts[1].ToUpper(CultureInfo.InvariantCulture).Equals("F"))
                {
                    p(200, "Set STRU 'F' successfully.");
                    return;
                }
                else
                {
                    p(504, "STRU don't support parameters other than 'F'.");
                    return;
                }
            }
            else if (command.Equals("MODE"))
            {
                // S is accepted with no state change. Z depends on server.e(), and modeZ is set or
                // cleared to match.
                if (argCount == 1 && parts[1].ToUpper(CultureInfo.InvariantCulture).Equals("S"))
                {
                    p(200, "Set MODE 'S' successfully.");
                    return;
                }
                if (argCount == 1 && parts[1].ToUpper(CultureInfo.InvariantCulture).Equals("Z"))
                {
                    if (server != null && server.e())
                    {
                        this.modeZ = true;
                        p(200, "Set MODE 'Z' successfully.");
                        return;
                    }
                    else
                    {
                        this.modeZ = false;
                        p(504, "MODE Z not enabled");
                        return;
                    }
                }
                else
                {
                    p(504, "MODE don't support parameters other than 'S' and 'Z'.");
                    return;
                }
            }
            else if (command.Equals("RNTO"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String path = ResolvePath(parts[1]);
                String[] error = new string[] { "" };
                // Renames from currentFile, which RETR, STOR, APPE, STOU, MFMT, DELE and RNFR all
                // overwrite. RNTO therefore acts on whichever of those ran last.
                if (this.D(currentFile, path, error))
                {
                    p(250, "Renamed \"" + currentFile + "\" to \"" + path + "\" successfully.");
                    return;
                }
                else
                {
                    p(450, "Failed to rename \"" + currentFile + "\" to \"" + path + "\" - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("SIZE"))
            {
                if (argCount != 1)
                {
                    p(501, "Syntax error in parameters or arguments");
                    return;
                }
                String path = ResolvePath(parts[1]);
                String[] size = new string[] { "" };
                string[] error = new string[] { "" };
                if (I(path, command, size, error))
                {
                    p(213, size[0]);
                    return;
                }
                else
                {
                    p(450, "Failed to get size of \"" + path + "\" - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("TYPE"))
            {
                if (argCount == 1)
                {
                    if (parts[1].Equals("A") || parts[1].Equals("I"))
                    {
                        transferType = parts[1].Equals("A") ? 1 : 2;
                        p(200, "Type set to " + parts[1]);
                        return;
                    }
                }
                p(501, "Unsupported type. Supported types are 'I' and 'A'");
                return;
            }
            else if (command.Equals("NLST") || command.Equals("LIST") || command.Equals("MLSD"))
            {
                // NLST, LIST and MLSD share g. The command word is passed to g and on to the
                // server callbacks and formatters.
                string[] listing = new string[] { "" };
                String requested = argCount == 1 ? parts[1] : "";
                String path = ResolvePath(requested);
                string[] error = new string[] { "" };
                p(150, "Opening data channel for directory listing of \"" + path + "\"");
                while (dataChannel.n() == false)
                {
                    base.p();
                }
                if (g(command, path, listing, error))
                {
                    // The listing text, converted with RHz.Hr, goes out on the data channel
                    // through PF. The loop waits while dataChannel.M() is true, and only then is
                    // 226 sent on the control connection.
                    dataChannel.PF(RHz.Hr(listing[0]));
                    while (dataChannel.M())
                    {
                        base.p();
                    }
                    p(226, "Successfully transferred \"" + path + "\"");
                    return;
                }
                else
                {
                    // This failure reply comes after the 150 reply has already been sent.
                    p(503, "Failed to list directory - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("MLST"))
            {
                String[] listing = new string[] { "" };
                String requested = argCount == 1 ? parts[1] : "";
                String path = ResolvePath(requested);
                string[] error = new string[] { "" };
                if (g(command, path, listing, error))
                {
                    // MLST answers on the control connection. listing[0] is sent unchanged with
                    // code -1, so it has to contain its own reply lines.
                    p(-1, listing[0]);
                    return;
                }
                else
                {
                    p(503, "Failed to list directory - " + error[0]);
                    return;
                }
            }
            else if (command.Equals("HELP"))
            {
                String help = "-The following commands are recognized:" + W + " ABOR   ADAT   ALLO   APPE   AUTH   CDUP   CLNT   CWD" + W + " DELE   EPRT   EPSV   FEAT   HASH   HELP   LIST   MDTM" + W + " MFMT   MKD    MLSD   MLST   MODE   NLST   NOOP   OPTS" + W + " PASS   PASV   PBSZ   PORT   PROT   PWD    QUIT   REST" + W + " RETR   RMD    RNFR   RNTO   SITE   SIZE   STOR   STOU" + W + " SYST   TYPE   USER" + W + "214 Have a nice day.";
                I(214, help, false);
                return;
            }
            else if (command.Equals("ALLO"))
            {
                I(202, "OK", false);
                return;
            }
            else if (command.Equals("ACCT"))
            {
                I(202, "OK", false);
                return;
            }
            else if (command.Equals("NOOP"))
            {
                I(200, "OK", false);
                return;
            }
            else if (command.Equals("PBSZ"))
            {
                p(200, "OK");
                return;
            }
            else if (command.Equals("PROT"))
            {
                p(200, "OK");
                return;
            }
            else if (command.Equals("QUIT"))
            {
                // Any data channel is closed with 210 before the 221 reply. With no transfer
                // running, CloseDataChannel sends nothing itself.
                CloseDataChannel(210, "Disconnected by the client");
                p(221, "Goodbye");
                return;
            }
            else
            {
                // The default 500 text is held in an array so that server.D can replace it. It is
                // then sent with code -1, that is, exactly as left.
                String[] reply = new string[] { "500 Command \"" + command + "\" Unrecognized" };
                server.D(a(), command, argument, reply);
                p(-1, reply[0]);
            }
        }

        /// <summary>
        /// Builds a fresh imY for this session and copies the session's timeout, compression,
        /// buffer, TLS and connection settings into it, then sets the passive or active endpoint.
        /// An RBi raised while copying settings is reported through FG but does not stop the
        /// method, so the channel still gets its endpoint and stays in dataChannel.
        /// </summary>
        private void OpenDataChannel(bool passive, String address)
        {
            dataChannel = new imY(this, base.r);
            dataChannel.Ji(server.sn());
            if (!RHz.Lx(dea))
            {
                dataChannel.dt(this.AA());
            }
            dataChannel.dW(dataTimeout);
            dataChannel.B(this.modeZ);
            dataChannel.L(compressionLevel);
            try
            {
                dataChannel.hi(this.BT());
                dataChannel.J(false);
                dataChannel.kO(tO());
                dataChannel.PH(Wx());
                dataChannel.hs(this.BK());
                dataChannel.Jq(sd());
                dataChannel.hR(this.BP());
                dataChannel.hW(this.Bz());
                dataChannel.dr(AE());
                dataChannel.hG(this.FL());
                dataChannel.Py(Wr());
                dataChannel.kb(incomingBufferSize);
                dataChannel.ki(outgoingBufferSize);
                dataChannel.JC(Wb());
                dataChannel.hy(this.FT());
                dataChannel.Pu(base.e());
                dataChannel.D(Ad());
                dataChannel.e(base.c());
                dataChannel.B(X());
                dataChannel.X(this.e());
                ((RHH)dataChannel).v(Ak);
                dataChannel.Ju(sY());
                dataChannel.dl(AF());
                dataChannel.hB(Bs());
                dataChannel.dC(At());
                dataChannel.p(Y());
                ((iVw)dataChannel).a(this.ss());
                ((iVw)dataChannel).R(this.sL());
                dataChannel.o(this.z());
                dataChannel.dF(this.AW());
                dataChannel.Jp(Sa());
                // 0 once AUTH has run or when sx() is 1, otherwise 3.
                dataChannel.Jm(tlsStarted || sx() == 1 ? 0 : 3);
                dataChannel.JR(false);
                dataChannel.Pj(this.Al());
                dataChannel.kd(tu());
                dataChannel.Jf(this);
                dataChannel.JE(sQ());
                dataChannel.Hf = this.Hf;
                dataChannel.n(this.U());
                dataChannel.T(base.T());
                // base.c() goes to the channel's v only when shareSecuritySettings is true.
                if (SS())
                {
                    dataChannel.v(base.c());
                }
                if (!RHz.Lx(dea))
                {
                    dataChannel.dt(this.AA());
                }
            }
            catch (RBi ex)
            {
                FG(ex.U(), ex.T());
            }
            if (!passive)
            {
                // address has the form built by ParseActiveAddress: host, a space, then port.
                string[] hostAndPort = RHz.w(address, " ", true, false);
                // Active channels use 20 in place of the dataTimeout set above.
                dataChannel.dW(20);
                dataChannel.ku(hostAndPort[0]);
                dataChannel.hK((int)(RHz.Hw(hostAndPort[1])));
            }
            else if (server != null)
            {
                // Passive channels take server.w() and server.v(). After v(passive), the channel's
                // M() result is handed back to the server through c.
                dataChannel.a(server.w());
                dataChannel.U(server.v());
            }
            dataChannel.v(passive);
            if (passive && server != null)
            {
                server.c(((ixx)dataChannel).M());
            }
        }

        /// <summary>
        /// Calls v() on the channel and, when a transfer is running, reports its end through X. The
        /// direction is 1 when dataChannel.M() was true before closing, otherwise 0. A negative
        /// code becomes 204 for direction 1 and 206 for direction 0, so ABOR's -1 during an upload
        /// reaches X as 206. Returns true even when there is no channel, and false only if
        /// something throws.
        /// </summary>
        private bool CloseDataChannel(int code, String message)
        {
            try
            {
                if (dataChannel != null)
                {
                    // Read before v() so that the direction reflects the state before closing.
                    bool sending = dataChannel.M();
                    dataChannel.v();
                    if (transferFile != null)
                    {
                        if (code < 0)
                        {
                            code = sending ? 204 : 206;
                        }
                        X(sending ? 1 : 0, code, message);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private String FormatPassiveAddress(bool extended)
        {
            String host = dataChannel.AA();
            int port = dataChannel.AN();
            if (server != null && !RHz.Lx(server.X()))
            {
                host = server.X();
            }
            if (extended)
            {
                return "(|||" + port + "|)";
            }
            RCU builder = new RCU();
            if (host.Equals("0.0.0.0"))
            {
                host = RBR.o();
            }
            builder.bO("(");
            string[] octets = RHz.IJ(host, ".");
            for (int i = 0; i < octets.Length; i++)
            {
                builder.bO(octets[i]);
                builder.bO(",");
            }
            builder.bO((port >> 8) + ",");
            builder.bO((port & 0xFF) + ")");
            return builder.p();
        }

        /// <summary>
        /// For EPRT, RHz.w on | must yield exactly three fields; the second becomes the host and
        /// the third the port, joined with a space. For PORT, the six comma fields are four host
        /// numbers and two port numbers, and the port is the fifth field times 256 plus the sixth.
        /// Returns null on a wrong count or on any exception while parsing.
        /// </summary>
        private String ParseActiveAddress(String value, bool extended)
        {
            string[] fields;
            if (extended)
            {
                fields = RHz.w(value, "|", true, false);
                if (fields.Length != 3)
                {
                    return null;
                }
                return fields[1] + " " + fields[2];
            }
            else
            {
                string[] numbers = RHz.w(value, ",", true, false);
                try
                {
                    if (numbers.Length != 6)
                    {
                        return null;
                    }
                    int h1 = (int)(RHz.Hw(numbers[0]));
                    int h2 = (int)(RHz.Hw(numbers[1]));
                    int h3 = (int)(RHz.Hw(numbers[2]));
                    int h4 = (int)(RHz.Hw(numbers[3]));
                    int portHigh = (int)(RHz.Hw(numbers[4]));
                    int portLow = (int)(RHz.Hw(numbers[5]));
                    return h1 + "." + h2 + "." + h3 + "." + h4 + " " + (portHigh * 256 + portLow);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private String ResolvePath(String path)
        {
            return imC.D(this.L(), path);
        }

        /// <summary>
        /// Returns null when T() is empty, so callers test T().Length first. Otherwise the path is
        /// resolved against L() and mapped into the local tree through imC.e(T(), J(), fullPath).
        /// </summary>
        private RBz GetLocalFile(String path)
        {
            String fullPath = ResolvePath(path);
            if (T().Length > 0)
            {
                return new RBz(imC.e(T(), J(), fullPath));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Callbacks from the data channel. Each message is tagged [DI] and reported under this
        /// session's id from a().
        /// </summary>
        public void g(imY channel, int code, string message)
        {
            if (server != null)
            {
                server.EE(a(), code, "[DI] " + message);
            }
        }

        public void e(imY channel, int value)
        {
            this.kQ(value);
        }

        public void n(imY channel, string message)
        {
            if (server != null)
            {
                server.Y(a(), "[DI] " + message);
            }
        }

        public void a(imY channel, int level, string message, string category)
        {
            if (ty() >= level)
            {
                server.M(a(), level, "[DI] " + message, category);
            }
        }

        /// <summary>
        /// Passes the current file from w() along with the value.
        /// </summary>
        public void pq(int value)
        {
            if (server != null)
            {
                server.s(a(), w(), value);
            }
        }

        public void s(int code, long bytes, byte[] data)
        {
            if (server != null)
            {
                server.c(a(), w(), code, bytes, data);
            }
        }

        /// <summary>
        /// Ends a transfer. It first notifies the server. It then runs the closing download
        /// callback (direction 1) or upload callback (direction 0) with false, which may change
        /// codes[0] and messages[0]. A nonzero code after that is reported with FG and, when Ay()
        /// is true, answered on the control connection. The reply is chosen from the incoming code:
        /// 301 gives 426, 210 gives 421, anything else gives 450. A code left at zero gives 226.
        /// </summary>
        public void X(int direction, int code, String message)
        {
            if (server != null)
            {
                server.X(a(), w(), direction, code, message);
            }
            int[] codes = new int[] { code };
            String[] messages = new string[] { message };
            if (direction == 1)
            {
                if (server != null)
                {
                    server.f(a(), transferFile, dataChannel == null ? 0 : dataChannel.T(), false, new string[] { localFilePath }, codes, messages);
                }
                if (codes[0] != 0)
                {
                    FG(codes[0], messages[0]);
                }
                if (Ay())
                {
                    if (codes[0] != 0)
                    {
                        if (code == 301)
                        {
                            p(426, messages[0]);
                        }
                        else if (code == 210)
                        {
                            p(421, messages[0]);
                        }
                        else
                        {
                            p(450, "Failed to download file \"" + transferFile + "\" - " + messages[0]);
                        }
                    }
                    else
                    {
                        p(226, "Successfully transferred \"" + transferFile + "\"");
                    }
                }
            }
            if (direction == 0)
            {
                if (server != null)
                {
                    // The append and unique flags come from comparing lastCommand with APPE and
                    // STOU through RHz.It, as in a.
                    server.X(a(), transferFile, dataChannel == null ? 0 : dataChannel.T(), RHz.It(lastCommand, "APPE"), RHz.It(lastCommand, "STOU"), false, new string[] { localFilePath }, codes, messages);
                }
                if (codes[0] != 0)
                {
                    FG(codes[0], messages[0]);
                }
                if (Ay())
                {
                    if (codes[0] != 0)
                    {
                        if (code == 301)
                        {
                            p(426, messages[0]);
                        }
                        else if (code == 210)
                        {
                            p(421, messages[0]);
                        }
                        else
                        {
                            p(450, "Failed to upload file \"" + transferFile + "\" - " + messages[0]);
                        }
                    }
                    else
                    {
                        p(226, "Successfully transferred \"" + transferFile + "\"");
                    }
                }
            }
            // Cleared whatever the outcome, so pW accepts every command again.
            transferFile = null;
            localFilePath = null;
        }

        public bool M(String user, String password)
        {
            return server.Y(this, user, password);
        }

        /// <summary>
        /// Prepares a download, and the order of steps matters. First the local candidate path is
        /// computed and downloadStream is cleared. Then the true-flag server.f callback runs; it
        /// may change localPath[0], set fileData through f, set a stream through L, or set an error
        /// code. The sources are then tried in order: non-empty fileData, the stream from L, the
        /// local file. With a source, the stream goes to the channel, transferFile is set and 2 is
        /// returned. With no source, the false-flag callback runs and 0 is returned. Any error
        /// returns 1 after FG and dataChannel.v().
        /// </summary>
        public int Y(String path, String[] error)
        {
            int[] codes = new int[1];
            string[] localPath = new string[] { "" };
            // The local candidate is only a default offered to the handler. An exception while
            // building it is swallowed and leaves it empty.
            if (downloadStream == null && T().Length > 0)
            {
                try
                {
                    RBz candidate = GetLocalFile(path);
                    if (candidate != null)
                    {
                        localPath[0] = candidate.bb();
                    }
                }
                catch (Exception)
                {
                }
            }
            // Clearing the slot here means only a stream set during the callback below is used.
            downloadStream = null;
            server.f(a(), path, dataChannel.T(), true, localPath, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                dataChannel.v();
                return 1;
            }
            bool noFileData = fileData == null || fileData.Length == 0;
            // The local file is opened only when neither a stream nor fileData was supplied and a
            // local path is known. A file that does not pass bj() gives 203 and result 1.
            if (downloadStream == null & noFileData && !RHz.Lx(localPath[0]))
            {
                localFilePath = localPath[0];
                RBz file = new RBz(localPath[0]);
                if (file.bj())
                {
                    try
                    {
                        downloadStream = new RCH(file.bb());
                        // A positive dataChannel.T() starts the file stream at that position
                        // through dP, with a restart message logged.
                        if (dataChannel.T() > 0)
                        {
                            ((RCH)downloadStream).dP(dataChannel.T());
                            pH("Restart transferring file from " + dataChannel.T() + ".");
                        }
                        pH("Downloaded server file at \"" + path + "\"(" + file.bb() + ")");
                    }
                    catch (IOException ex)
                    {
                        codes[0] = 203;
                        error[0] = "Failed to create input file stream: " + RBi.U(ex);
                        dataChannel.v();
                        return 1;
                    }
                }
                else
                {
                    codes[0] = 203;
                    error[0] = "File \"" + path + "\" does not exist.";
                    dataChannel.v();
                    return 1;
                }
            }
            else if (downloadStream != null & noFileData)
            {
                pH("Downloaded server file at \"" + path + "\"(InputStream)");
            }
            // fileData takes precedence over a stream set through L: downloadStream is replaced by
            // an RCj over the bytes.
            if (!noFileData)
            {
                pH("Downloaded server file at \"" + path + "\"(FileData)");
                downloadStream = new RCj(fileData);
            }
            if (downloadStream != null)
            {
                dataChannel.K(downloadStream);
                downloadStream = null;
                transferFile = path;
                dataChannel.PF(null);
                RBR.s(base.r);
                return 2;
            }
            // Reached only when there is no source. A handler that supplied neither data nor an
            // error code makes RETR answer 226.
            server.f(a(), path, dataChannel == null ? 0 : dataChannel.T(), false, localPath, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                dataChannel.v();
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Prepares an upload in the same way as Y. The permission test only presets code 209 and a
        /// message. The true-flag server.X callback sees them and may keep or clear them, and a
        /// nonzero code afterwards fails with 1. The sources are tried in order: a stream set
        /// through U during the callback, a local file under the root, then an imH bound to this
        /// session. For an existing local file, STOU asks imC.g for a new name; otherwise
        /// server.I() being false refuses the upload with 205.
        /// </summary>
        public int a(String path, bool append, bool unique, String[] error, String[] uniqueName)
        {
            String displayPath = path;
            int[] codes = new int[1];
            if (!account.s())
            {
                codes[0] = 209;
                error[0] = "No permission to upload file \"" + path + "\" for user \"" + account.f() + "\"";
            }
            string[] localPath = new string[] { "" };
            if (uploadStream == null && T().Length > 0)
            {
                try
                {
                    RBz candidate = GetLocalFile(path);
                    if (candidate != null)
                    {
                        localPath[0] = candidate.bb();
                    }
                }
                catch (Exception)
                {
                }
            }
            uploadStream = null;
            server.X(a(), path, dataChannel == null ? 0 : dataChannel.T(), RHz.It(lastCommand, "APPE"), RHz.It(lastCommand, "STOU"), true, localPath, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                dataChannel.v();
                return 1;
            }
            if (uploadStream == null && !RHz.Lx(localPath[0]))
            {
                localFilePath = localPath[0];
                RBz file = new RBz(localPath[0]);
                if (file.bj())
                {
                    if (unique)
                    {
                        try
                        {
                            String existingName = file.bb();
                            string[] extension = new string[1];
                            string[] suffix = new string[1];
                            file = imC.g(existingName, extension, suffix);
                            // The suffix goes in front of the extension in the path the client
                            // sees. If imC.g reports .txt and _1, /up/a.txt becomes /up/a_1.txt,
                            // and uniqueName, displayPath and finally transferFile hold that
                            // value.
                            if (path.EndsWith(extension[0], StringComparison.Ordinal))
                            {
                                path = RHz.Nv(path, 0, path.Length - extension[0].Length) + suffix[0] + extension[0];
                            }
                            if (uniqueName != null)
                            {
                                uniqueName[0] = path;
                            }
                            displayPath = path;
                        }
                        catch (IOException nameError)
                        {
                            codes[0] = 206;
                            error[0] = "Failed to get unique file name: " + RBi.U(nameError);
                            dataChannel.v();
                            return 1;
                        }
                    }
                    else if (server.I() == false)
                    {
                        codes[0] = 205;
                        error[0] = "The file \"" + path + "\" already exists and Overwrite is false.";
                        dataChannel.v();
                        return 1;
                    }
                }
                try
                {
                    String fullPath = file.bb();
                    // With a positive dataChannel.T(), the local file is opened through imj and
                    // positioned with f. Otherwise RCB opens it with the append flag, which APPE
                    // and STOU set.
                    if (dataChannel.T() > 0)
                    {
                        uploadStream = new imj(fullPath, true);
                        ((imj)uploadStream).f(dataChannel.T());
                        pH("Restart transferring file from " + dataChannel.T() + ".");
                    }
                    else
                    {
                        uploadStream = (RCD)(Stream)new RCP(new RCB(fullPath, append));
                    }
                    pH("Uploaded client file to server at \"" + displayPath + "\"(" + fullPath + ")");
                }
                catch (IOException streamError)
                {
                    codes[0] = 203;
                    error[0] = "Failed to create output file stream: " + RBi.U(streamError);
                    dataChannel.v();
                    return 1;
                }
            }
            else if (uploadStream != null)
            {
                pH("Uploaded client file to server at \"" + displayPath + "\"(OutputStream)");
            }
            if (uploadStream == null)
            {
                pH("Uploaded client file to server at \"" + displayPath + "\"(FileData)");
                // Without a stream or a local path, the upload goes to an imH bound to this
                // session, with the append flag.
                uploadStream = new imH(this, append);
            }
            if (uploadStream != null)
            {
                dataChannel.h(uploadStream);
                uploadStream = null;
                transferFile = displayPath;
                // Uploads start the channel with q(); downloads start it with PF(null).
                dataChannel.q();
                RBR.s(base.r);
                return 2;
            }
            codes[0] = 206;
            error[0] = "The home directory is empty and an output stream is not specified.";
            dataChannel.v();
            return 1;
        }

        /// <summary>
        /// Deletes in the same two phases. A missing permission presets 209, server.I runs with
        /// true, and a nonzero code fails. With a root the local file is deleted, and then server.I
        /// runs again with false. Local errors (207) are only written to codes and error, so the
        /// false-flag callback sees them and may clear them before the final check.
        /// </summary>
        public bool f(String path, String[] error)
        {
            int[] codes = new int[1];
            if (!account.w())
            {
                codes[0] = 209;
                error[0] = "No permission to delete file \"" + path + "\" for user \"" + account.f() + "\"";
            }
            server.I(a(), path, true, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            if (T().Length > 0)
            {
                RBz file = GetLocalFile(path);
                if (file.bj())
                {
                    if (!file.q())
                    {
                        codes[0] = 207;
                        error[0] = "The file \"" + path + "\" cannot be deleted.";
                    }
                    else
                    {
                        pH("Deleted file \"" + path + "\" successfully");
                    }
                }
                else
                {
                    codes[0] = 207;
                    error[0] = "The file \"" + path + "\" does not exist.";
                }
            }
            server.I(a(), path, false, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Renames with the same two-phase pattern. A missing permission presets 209. Locally, n()
        /// is called on the source with the target, and a false result sets 208, which the
        /// false-flag callback can still change.
        /// </summary>
        public bool D(String oldPath, String newPath, String[] error)
        {
            int[] codes = new int[1];
            if (!account.Y())
            {
                codes[0] = 209;
                error[0] = "No permission to rename \"" + oldPath + "\" to \"" + newPath + "\" for user \"" + account.f() + "\"";
            }
            server.T(a(), oldPath, newPath, true, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            if (T().Length > 0)
            {
                RBz source = GetLocalFile(oldPath);
                RBz target = GetLocalFile(newPath);
                if (!source.n(target))
                {
                    codes[0] = 208;
                    error[0] = "Failed to rename file \"" + oldPath + "\" to \"" + newPath + "\"";
                }
                else
                {
                    try
                    {
                        pH("Renamed file \"" + oldPath + "\" to \"" + newPath + "\" successfully");
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            server.T(a(), oldPath, newPath, false, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up SIZE or MDTM. A value filled by the true-flag callback returns true at once,
        /// skipping the local lookup and the second callback. Otherwise, with a root, the local
        /// file supplies file.t for SIZE or v() formatted through iGj.o("") for MDTM, a file
        /// failing w() sets 303, and the false-flag callback has the last word on codes[0]. Any
        /// other command word runs no callback.
        /// </summary>
        public bool I(String path, String command, String[] value, String[] error)
        {
            int[] codes = new int[1];
            if (command.Equals("SIZE"))
            {
                server.J(a(), path, true, value, codes, error);
            }
            else if (command.Equals("MDTM"))
            {
                server.h(a(), path, true, value, codes, error);
            }
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            if (value[0].Length > 0)
            {
                return true;
            }
            if (T().Length > 0)
            {
                RBz file = GetLocalFile(path);
                if (!file.w())
                {
                    codes[0] = 303;
                    error[0] = "The file \"" + path + "\" does not exist.";
                }
                else if (command.Equals("SIZE"))
                {
                    value[0] = file.t.ToString() ?? "";
                }
                else if (command.Equals("MDTM"))
                {
                    iGj time = new iGj(file.v());
                    value[0] = time.o("");
                }
            }
            if (command.Equals("SIZE"))
            {
                server.J(a(), path, false, value, codes, error);
            }
            else if (command.Equals("MDTM"))
            {
                server.h(a(), path, false, value, codes, error);
            }
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lookup with no server callbacks. It returns a value already present in value[0];
        /// otherwise, with a root, it uses the local file's t for SIZE, or sets 303 when the file
        /// fails w().
        /// </summary>
        public bool I(string path, string command, String extra, String[] value, String[] error)
        {
            int[] codes = new int[1];
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            if (value[0].Length > 0)
            {
                return true;
            }
            if (T().Length > 0)
            {
                RBz file = GetLocalFile(path);
                if (!file.w())
                {
                    codes[0] = 303;
                    error[0] = "The file \"" + path + "\" does not exist.";
                }
                else if (command.Equals("SIZE"))
                {
                    value[0] = file.t.ToString() ?? "";
                }
            }
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lists in two rounds. dirEntries is opened before each server.Z call so the handler can
        /// add entries through a, and any entries present afterwards are formatted by imC.a into
        /// listing[0]. A non-empty listing after the first round returns at once. Otherwise imC.u
        /// lists the local directory under the root, and the false-flag round runs; entries added
        /// in that round replace the local listing.
        /// </summary>
        public bool g(string command, String path, String[] listing, String[] error)
        {
            pH("List directory \"" + path + "\"");
            // -1 when there is no server. It is passed to both imC.a and imC.u.
            int listOption = server == null ? -1 : server.L();
            int[] codes = new int[1];
            String[] localDirectory = new string[] { "" };
            if (T().Length > 0)
            {
                localDirectory[0] = imC.e(T(), J(), path);
            }
            dirEntries = new RCi();
            server.Z(a(), path, command, true, localDirectory, listing, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                dirEntries = null;
                return false;
            }
            if (dirEntries.T() > 0)
            {
                listing[0] = imC.a(command, path, W, account, dirEntries, listOption, this);
                dirEntries = null;
            }
            if (listing[0].Length > 0)
            {
                return true;
            }
            // imC.u writes into listing, codes and error. A code it sets is checked only after the
            // second callback, which may change it.
            if (!RHz.Lx(localDirectory[0]))
            {
                imC.u(localDirectory[0], path, command, W, listing, account, listOption, codes, error);
            }
            dirEntries = new RCi();
            server.Z(a(), path, command, false, localDirectory, listing, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                dirEntries = null;
                return false;
            }
            if (dirEntries.T() > 0)
            {
                listing[0] = imC.a(command, path, W, account, dirEntries, listOption, this);
                dirEntries = null;
            }
            return true;
        }

        /// <summary>
        /// Changes directory. The true-flag callback can refuse. With a root, imC.L must confirm
        /// the directory; otherwise the method sets 203 and returns false without FG or the second
        /// callback. currentDirectory is updated before the false-flag callback, so a failure there
        /// still leaves the new directory in place.
        /// </summary>
        public bool T(String oldDirectory, String newDirectory, String[] error)
        {
            int[] codes = new int[1];
            server.B(a(), oldDirectory, newDirectory, true, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            if (T().Length > 0 && !imC.L(T(), J(), newDirectory))
            {
                codes[0] = 203;
                error[0] = "Directory \"" + newDirectory + "\" does not exist.";
                return false;
            }
            this.R(newDirectory);
            server.B(a(), oldDirectory, newDirectory, false, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The local path must pass bp() before q() is tried. Both local failures give 207 with the
        /// local path in the message, and the false-flag callback may still clear them.
        /// </summary>
        public bool a(String path, String[] error)
        {
            pH("Remove directory \"" + path + "\"");
            int[] codes = new int[1];
            if (!account.h())
            {
                codes[0] = 209;
                error[0] = "No permission to remove directory \"" + path + "\" for user \"" + account.f() + "\"";
            }
            server.o(a(), path, true, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            if (T().Length > 0)
            {
                String localPath = imC.e(T(), J(), path);
                RBz directory = new RBz(localPath);
                if (directory.bp())
                {
                    if (!directory.q())
                    {
                        codes[0] = 207;
                        error[0] = "The directory \"" + localPath + "\" cannot be deleted.";
                    }
                }
                else
                {
                    codes[0] = 207;
                    error[0] = "The directory \"" + localPath + "\" does not exist.";
                }
            }
            server.o(a(), path, false, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Succeeds locally when bp() is already true or bS() returns true. Only when both are
        /// false does it set 208.
        /// </summary>
        public bool I(String path, String[] error)
        {
            pH("Create directory \"" + path + "\"");
            int[] codes = new int[1];
            if (!account.q())
            {
                codes[0] = 209;
                error[0] = "No permission to create directory \"" + path + "\" for user \"" + account.f() + "\"";
            }
            server.B(a(), path, true, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            if (T().Length > 0)
            {
                String localPath = imC.e(T(), J(), path);
                RBz directory = new RBz(localPath);
                if (!directory.bp() && !directory.bS())
                {
                    codes[0] = 208;
                    error[0] = "Failed to create directory \"" + localPath + "\".";
                }
            }
            server.B(a(), path, false, codes, error);
            if (codes[0] != 0)
            {
                FG(codes[0], error[0]);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works only on the local file. Without a root it returns true and changes nothing;
        /// otherwise imC.w applies time to the local file and fills error on failure.
        /// </summary>
        public bool J(String path, String time, String[] error)
        {
            if (T().Length > 0 && !imC.w(imC.e(T(), J(), path), time, error))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Info-level log under this session's id, written only when ty() is at least 1.
        /// </summary>
        public void pH(String message)
        {
            if (ty() >= 1)
            {
                server.M(a(), 1, message, "Info");
            }
        }

        /// <summary>
        /// Every error code raised by this session goes to server.EE under the session id.
        /// </summary>
        public override void FG(int code, String message)
        {
            server.EE(a(), code, message);
        }

        internal override void Wl()
        {
            // && binds tighter than ||, so this reads sx()==1 or (sx()==0 and server.AN()!=21).
            // sx() 0 with AN() 21 gives Hc 3, sx() 0 with AN() 990 gives 1, sx() 1 gives 1, and
            // any other sx() value gives 3.
            if (sx() == 1 || sx() == 0 && server.AN() != 21)
            {
                Hc = 1;
            }
            else
            {
                Hc = 3;
            }
        }
    }
}
