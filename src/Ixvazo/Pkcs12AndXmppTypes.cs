/*
 * Supports an XMPP client and PKCS #12 decoding with small self-contained types. Jid splits an
 * address into node, domain and resource, and StreamRootParser turns a character stream into
 * stream-start, stanza and stream-end callbacks on an XmppAgent2, each carrying the raw text read
 * since the previous callback. TransferStream tracks bytes for one file transfer and decides which
 * of its streams it opened itself. ContactInfo, NameValuePair2 and SessionSettings hold state, and
 * XmlWriter appends simple elements to a text buffer. The rest wraps hash and RC2 operations
 * behind a FIPS-mode check, and defines BER sequences and sets that decode field by field,
 * stopping as soon as a field is incomplete.
 */
using System;
using System.Runtime.CompilerServices;

namespace Ixvazo
{
    /// <summary>
    /// Holds one address in split form plus the two joined forms; Parse is the only code here that
    /// keeps all five fields consistent.
    /// </summary>
    internal sealed class Jid
    {
        /// <summary>
        /// Joined from Node and Domain in Parse, and the only field Equals compares.
        /// </summary>
        internal string BareJid;

        internal string FullJid;

        internal string Node;

        internal string Domain;

        internal string Resource;

        /// <summary>
        /// Parses with no fallback domain or resource, so "host" alone ends up in Node with Domain
        /// empty, and BareJid becomes "host".
        /// </summary>
        internal Jid(string jid)
        {
            BareJid = "";
            FullJid = "";
            Node = "";
            Domain = "";
            Resource = "";
            Parse(jid, "", "");
        }

        /// <summary>
        /// domain is used only when jid holds no '@'; an '@' in jid always wins over it.
        /// </summary>
        internal Jid(string jid, string domain)
        {
            BareJid = "";
            FullJid = "";
            Node = "";
            this.Domain = "";
            Resource = "";
            Parse(jid, domain, "");
        }

        /// <summary>
        /// resource is used only when jid holds no '/', and domain only when it holds no '@'.
        /// </summary>
        internal Jid(string jid, string domain, string resource)
        {
            BareJid = "";
            FullJid = "";
            Node = "";
            this.Domain = "";
            this.Resource = "";
            Parse(jid, domain, resource);
        }

        public void Reset()
        {
            // Chained assignment sets all five fields to the empty string before a parse.
            BareJid = FullJid = Node = (Domain = (Resource = ""));
        }

        /// <summary>
        /// jid must not be null, because IndexOf is called on it directly. Example: "user@host/res"
        /// splits at the first '/' into Node "user@host" and Resource "res", then at the first '@'
        /// into Node "user" and Domain "host", which gives BareJid "user@host" and FullJid
        /// "user@host/res".
        /// </summary>
        public void Parse(string jid, string domain, string resource)
        {
            Reset();
            // The resource is split off first, so any '@' after the slash stays in the resource
            // and is never taken as the domain separator.
            int index = jid.IndexOf("/", StringComparison.Ordinal);
            if (index >= 0)
            {
                this.Resource = StringHelper.Substring(jid, index + 1);
                Node = StringHelper.Substring(jid, 0, index);
            }
            else
            {
                this.Resource = resource;
                Node = jid;
            }

            // Only the text before the slash is searched, and at its first '@'; for "a@b@c" the
            // domain is "b@c".
            index = Node.IndexOf("@", StringComparison.Ordinal);
            if (index >= 0)
            {
                this.Domain = StringHelper.Substring(Node, index + 1);
                Node = StringHelper.Substring(Node, 0, index);
            }
            else
            {
                this.Domain = domain;
            }

            // Each empty part is left out together with its separator, so no address built here
            // starts or ends with a bare '@'.
            if (Node.Length == 0)
            {
                BareJid = this.Domain;
            }
            else if (this.Domain.Length == 0)
            {
                BareJid = Node;
            }
            else
            {
                BareJid = Node + "@" + this.Domain;
            }

            // An empty resource yields FullJid equal to BareJid, with no trailing '/'.
            if (this.Resource.Length == 0)
            {
                FullJid = BareJid;
            }
            else
            {
                FullJid = BareJid + "/" + this.Resource;
            }
        }

        /// <summary>
        /// Rebuilt from the current Node and Domain rather than read from BareJid, so it reflects
        /// direct edits to those fields made after Parse.
        /// </summary>
        public string ToBareJid()
        {
            if (Node.Length == 0)
            {
                return Domain;
            }

            if (Domain.Length == 0)
            {
                return Node;
            }

            return Node + "@" + this.Domain;
        }

        /// <summary>
        /// Uses the same rule as Parse: the resource is added after a '/' only when it is not
        /// empty.
        /// </summary>
        public string ToFullJid()
        {
            string text = ToBareJid();
            if (Resource.Length == 0)
            {
                return text;
            }

            return text + "/" + Resource;
        }

        /// <summary>
        /// Compares bare addresses without regard to case, so two Jids that differ only in resource
        /// are equal. A plain string is matched against BareJid as given, without being parsed
        /// first.
        /// </summary>
        public override bool Equals(object oObj)
        {
            if (oObj is Jid)
            {
                return StringHelper.EqualsIgnoreCase(BareJid, ((Jid)oObj).BareJid);
            }

            if (oObj is string)
            {
                return StringHelper.EqualsIgnoreCase(BareJid, (string)oObj);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Counts element depth to find the boundaries of the stream root and of each top-level child
    /// inside it. It does no tracking and reports nothing when it is built without a handler.
    /// </summary>
    internal sealed class StreamRootParser : XmlStreamParser
    {
        private const string StreamsNamespace = "http://etherx.jabber.org/streams";

        private XmppAgent2 handler;

        /// <summary>
        /// Zero means outside the root element, one means inside the root, and deeper values mean
        /// inside a stanza.
        /// </summary>
        private int depth;

        /// <summary>
        /// Collects every character fed in since the last callback took it. It exists only when
        /// there is a handler.
        /// </summary>
        private TextBuffer2 rawText;

        public StreamRootParser(XmppAgent2 oHandler, object passedInObject)
            : base(null, passedInObject)
        {
            SetCacheContent(false);
            handler = oHandler;
            if (handler != null)
            {
                rawText = new TextBuffer2();
            }
        }

        /// <summary>
        /// Feeds the base parser one character at a time. That way, when a tag callback fires,
        /// rawText ends exactly at that tag, and any error recorded is checked before the next
        /// character goes in.
        /// </summary>
        public override void WriteText(string text)
        {
            if (text == null || text.Length == 0)
            {
                return;
            }

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (rawText != null)
                {
                    rawText.AppendChar(c);
                }

                base.WriteText(StringHelper.Substring(text, i, i + 1));
                ThrowPendingErrors();
            }
        }

        /// <summary>
        /// Clears depth and any buffered characters, so a fresh root element is expected
        /// afterwards.
        /// </summary>
        public override void CloseOpenElement()
        {
            depth = 0;
            if (rawText != null)
            {
                rawText.SetLength(0);
            }

            base.CloseOpenElement();
        }

        /// <summary>
        /// Empties the buffer after reading it, so each callback gets only the text since the
        /// previous one.
        /// </summary>
        private string TakeRawText()
        {
            string result = rawText.ToText();
            rawText.SetLength(0);
            return result;
        }

        /// <summary>
        /// The first start tag must be "stream" in the streams namespace. Otherwise an error with
        /// code 603 is recorded, yet OnStreamStart is still called with the text read so far.
        /// </summary>
        public override void OnStartTag(string Xmlns, string tagName, string action, bool isEmptyTag)
        {
            if (handler != null)
            {
                if (depth == 0)
                {
                    if (!StringHelper.EqualsIgnoreCase(tagName, "stream") || !StringHelper.EqualsIgnoreCase(Xmlns, "http://etherx.jabber.org/streams"))
                    {
                        string t = "XML data is invalid: expected \"stream\" open tag but found \"" + tagName + "\".";
                        SetLastException(new PgpException(603, t));
                    }

                    handler.OnStreamStart(TakeRawText());
                }

                depth++;
            }
        }

        /// <summary>
        /// Example: &lt;stream&gt;&lt;message&gt;&lt;body&gt;hi&lt;/body&gt;&lt;/message&gt; goes
        /// to depth 3. Closing body drops it to 2 and reports nothing. Closing message drops it to
        /// 1, and OnStanza gets the whole message text, because nothing was taken since the stream
        /// start.
        /// </summary>
        public override void OnEndTag(string Xmlns, string tagName, string action, bool isEmptyTag)
        {
            if (handler != null)
            {
                depth--;
                // Back at depth zero means the root has closed. Its name and namespace are checked
                // just as at the start, and OnStreamEnd gets the rest of the buffer.
                if (depth == 0)
                {
                    if (!StringHelper.EqualsIgnoreCase(tagName, "stream") || !StringHelper.EqualsIgnoreCase(Xmlns, "http://etherx.jabber.org/streams"))
                    {
                        string t = "XML data is invalid: expected \"stream\" close tag but found \"" + tagName + "\".";
                        SetLastException(new PgpException(603, t));
                    }

                    handler.OnStreamEnd(TakeRawText());
                }
                else if (depth == 1)
                {
                    handler.OnStanza(TakeRawText());
                }
            }
        }
    }

    /// <summary>
    /// Tracks one transfer in either direction. The Owns flags record which streams this object
    /// opened itself, and Flush uses them to decide which streams to act on.
    /// </summary>
    internal sealed class TransferStream : ProgressTracker
    {
        internal ByteStream2 OutputStream = null;

        internal bool OwnsOutput = false;

        internal ByteStream2 InputStream = null;

        internal bool OwnsInput = false;

        /// <summary>
        /// Added to by both WriteData and ReadData, so one instance is expected to be used for one
        /// direction only.
        /// </summary>
        internal long BytesTransferred = 0L;

        internal string ContentType = "";

        internal string Label = "";

        internal int Sequence = 0;

        internal string FileName = "";

        internal string LastModified = "";

        internal int ChunkSize;

        internal bool IsPaused = false;

        internal TransferStream(int chunkSize)
        {
            ChunkSize = chunkSize;
        }

        /// <summary>
        /// A caller-supplied stream takes precedence and is not owned. Otherwise a file named
        /// FileName is created under localPath. If neither a stream nor both of localPath and
        /// FileName are given, OutputStream keeps its earlier value.
        /// </summary>
        public void OpenOutput(string localPath, ByteStream2 stream, bool overwrite)
        {
            if (stream != null)
            {
                OwnsOutput = false;
                OutputStream = stream;
            }
            else if (localPath != null && localPath.Length > 0 && FileName != null && FileName.Length > 0)
            {
                OwnsOutput = true;
                // A trailing '/' is added so that the folder and the file name join with a
                // separator, and so that IsInsideFolder compares against the folder itself.
                if (!localPath.EndsWith("/", StringComparison.Ordinal))
                {
                    localPath += "/";
                }

                // FileName comes from the transfer, so a name such as "../x" could leave the
                // folder. The resolved path must stay under localPath or the open is refused.
                if (!IsInsideFolder(localPath, localPath + FileName))
                {
                    throw new PgpException(new System.IO.IOException("FileName resolves to a location outside of LocalPath."));
                }

                // Existing files are refused unless overwrite is true, with error code 613. The
                // check runs before the file stream is opened.
                if (!overwrite && new FilePath(localPath + FileName).Exists())
                {
                    throw new PgpException(613, "LocalFile exists and Overwrite is set to False.");
                }

                try
                {
                    OutputStream = new BufferedStream(new FileOutputStream(localPath + FileName));
                }
                catch (System.IO.IOException ex)
                {
                    throw new PgpException(ex);
                }
            }
        }

        /// <summary>
        /// Both paths are made absolute, and the base always ends with a separator. Because of
        /// that, "/data/out" does not match "/data/outside/x". The strict length test also rejects
        /// a path that resolves to the folder itself. The comparison is ordinal and so
        /// case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string baseFull = System.IO.Path.GetFullPath(folder);
            if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) && !baseFull.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += System.IO.Path.DirectorySeparatorChar;
            }

            string full = System.IO.Path.GetFullPath(path);
            return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.Ordinal);
        }

        /// <summary>
        /// A caller stream is not owned, and it takes fileName or "unnamedfile" as its name. A
        /// local file is opened and owned, with its name and last write time taken from the file
        /// system.
        /// </summary>
        public void OpenInput(string localPath, ByteStream2 stream, string fileName)
        {
            if (stream != null)
            {
                OwnsInput = false;
                InputStream = stream;
                if (fileName != null && fileName.Length > 0)
                {
                    FileName = fileName;
                }
                else
                {
                    FileName = "unnamedfile";
                }
            }
            else if (localPath != null && localPath.Length > 0)
            {
                OwnsInput = true;
                InputStream = new DecodingStream(new FileInputStream(localPath));
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(localPath);
                FileName = fileInfo.Name;
                // The pattern puts a literal 'Z' after the time. LastModified is set only on the
                // local-file path and stays empty for caller streams.
                LastModified = SyndicationDate.FormatDate(fileInfo.LastWriteTime, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'");
            }

            // Registers a total with the inherited tracker, taken from the input stream, whenever
            // one is open.
            if (InputStream != null)
            {
                SetTotal(InputStream.op());
            }
        }

        /// <summary>
        /// The byte count rises even when no output stream is set. Null or empty data is ignored
        /// completely.
        /// </summary>
        public void WriteData(byte[] data)
        {
            if (data != null && data.Length != 0)
            {
                BytesTransferred += data.Length;
                if (OutputStream != null)
                {
                    OutputStream.kG(data);
                }
            }
        }

        /// <summary>
        /// InputStream must be open before this is called. Only positive results are added, so a
        /// zero or negative end marker leaves the count unchanged.
        /// </summary>
        public int ReadData(byte[] buffer)
        {
            int count = InputStream.qk(buffer);
            if (count > 0)
            {
                BytesTransferred += count;
            }

            return count;
        }

        /// <summary>
        /// Acts only on streams this object opened, unless force is true, in which case
        /// caller-supplied streams are included too.
        /// </summary>
        public void Flush(bool force)
        {
            if (OutputStream != null && (OwnsOutput || force))
            {
                OutputStream.ou();
            }

            if (InputStream != null && (OwnsInput || force))
            {
                InputStream.ou();
            }
        }

        /// <summary>
        /// Swallows only IOException from Flush; any other exception still propagates.
        /// </summary>
        public void FlushQuietly(bool force)
        {
            try
            {
                Flush(force);
            }
            catch (System.IO.IOException)
            {
            }
        }

        /// <summary>
        /// Despite its name, this returns the value of the inherited ComputePercent for the current
        /// byte count, not the raw count.
        /// </summary>
        public int GetBytesTransferred()
        {
            return ComputePercent(BytesTransferred);
        }
    }

    /// <summary>
    /// A roster entry. Equality follows the bare address only, so entries for the same user with
    /// different resources or display names compare equal.
    /// </summary>
    internal sealed class ContactInfo : AtomBase
    {
        internal Jid Address;

        internal string DisplayName = "";

        internal string Group = "";

        internal string StatusText = "";

        internal string Notes = "";

        /// <summary>
        /// Set from the constructor argument, and returned unchanged by GetPriority.
        /// </summary>
        internal int Priority;

        internal int SortOrder;

        /// <summary>
        /// When set, status changes are pushed back to this agent's roster.
        /// </summary>
        internal XmppAgent2 Owner;

        internal string DefaultStatus = "Available.";

        /// <summary>
        /// The argument named status is stored as DisplayName, while statusText goes to StatusText.
        /// address is parsed with no default domain or resource.
        /// </summary>
        public ContactInfo(string statusText, string address, string group, string status, int priority)
        {
            this.StatusText = statusText;
            Address = new Jid(address);
            Group = group;
            DisplayName = status;
            Priority = priority;
        }

        /// <summary>
        /// Address starts as null here, so Equals and GetFullAddress need an address to be assigned
        /// before they are called.
        /// </summary>
        public ContactInfo(XmppAgent2 pm)
        {
            this.StatusText = "";
            Address = null;
            Group = "";
            DisplayName = "";
            Priority = 0;
            Owner = pm;
        }

        public ContactInfo()
            : this((XmppAgent2)null)
        {
        }

        /// <summary>
        /// Compares bare addresses without regard to case through Jid.Equals. A Jid argument is
        /// compared directly, but a plain string returns false even though Jid itself accepts
        /// strings.
        /// </summary>
        public override bool Equals(object oObj)
        {
            if (oObj is ContactInfo)
            {
                return Address.Equals(((ContactInfo)oObj).Address);
            }

            if (oObj is Jid)
            {
                return Address.Equals(oObj);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns the same field as GetDisplayName.
        /// </summary>
        public string GetName()
        {
            return DisplayName;
        }

        public string GetNotes()
        {
            return Notes;
        }

        public string GetStatusText()
        {
            return StatusText;
        }

        public string GetFullAddress()
        {
            return Address.FullJid;
        }

        public string GetGroup()
        {
            return Group;
        }

        public string GetDisplayName()
        {
            return DisplayName;
        }

        public int GetPriority()
        {
            return Priority;
        }

        /// <summary>
        /// Only status changes are reported to the owner; SetGroup below updates the field without
        /// notifying anyone.
        /// </summary>
        public void SetStatusText(string statusText)
        {
            StatusText = statusText;
            if (Owner != null)
            {
                Owner.UpdateRosterItem(this);
            }
        }

        public void SetGroup(string group)
        {
            Group = group;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares its Jid and Owner with the original.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// A simple key and value pair. Clone is shallow, which for two strings gives an independent
    /// pair.
    /// </summary>
    internal sealed class NameValuePair2 : AtomBase
    {
        internal string Key;

        internal string Value;

        public NameValuePair2()
            : this("", "")
        {
        }

        public NameValuePair2(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string GetKey()
        {
            return Key;
        }

        public string GetValue()
        {
            return Value;
        }

        public void SetKey(string key)
        {
            Key = key;
        }

        public void SetValue(string value)
        {
            Value = value;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Stores connection and login settings with no validation. Every string starts empty, the
    /// certificate list starts as a new empty list, and retryCount and secure start at zero and
    /// false.
    /// </summary>
    internal sealed class SessionSettings
    {
        private int retryCount;

        private string userName;

        private string password;

        private string host;

        private string port;

        private string realm;

        private string serverName;

        private string language;

        private bool secure;

        private byte[] payload;

        private string resource;

        private string nonce;

        private string token;

        private string cookie;

        private string sessionId;

        private string version;

        private string authMechanism;

        private string authData;

        private ObjectList certificateStore;

        internal SessionSettings()
        {
            userName = "";
            password = "";
            host = "";
            port = "";
            realm = "";
            serverName = "";
            language = "";
            payload = SecurityProvider.EmptyBytes;
            resource = "";
            nonce = "";
            token = "";
            cookie = "";
            sessionId = "";
            version = "";
            authMechanism = "";
            authData = "";
            certificateStore = new ObjectList();
        }

        public string GetAuthMechanism()
        {
            return authMechanism;
        }

        public void SetAuthMechanism(string value)
        {
            authMechanism = value;
        }

        public string GetAuthData()
        {
            return authData;
        }

        public void SetAuthData(string value)
        {
            authData = value;
        }

        public byte[] GetPayload()
        {
            return payload;
        }

        /// <summary>
        /// Stores the result of StringHelper.Copy, and GetPayload returns that stored array.
        /// </summary>
        public void SetPayload(byte[] value)
        {
            payload = StringHelper.Copy(value);
        }

        public string GetUserName()
        {
            return userName;
        }

        public void SetUserName(string value)
        {
            userName = value;
        }

        public string GetPassword()
        {
            return password;
        }

        public void SetPassword(string value)
        {
            password = value;
        }

        public ObjectList GetCertificateStore()
        {
            return certificateStore;
        }

        /// <summary>
        /// Replaces the list instance outright, so a list obtained earlier from GetCertificateStore
        /// no longer belongs to these settings.
        /// </summary>
        public void SetCertificateStore(ObjectList value)
        {
            certificateStore = value;
        }

        public string GetHost()
        {
            return host;
        }

        public void SetHost(string value)
        {
            host = value;
        }

        public string GetPort()
        {
            return port;
        }

        public void SetPort(string value)
        {
            port = value;
        }

        public string GetRealm()
        {
            return realm;
        }

        public void SetRealm(string value)
        {
            realm = value;
        }

        public int GetRetryCount()
        {
            return retryCount;
        }

        public void SetRetryCount(int value)
        {
            retryCount = value;
        }

        public string GetServerName()
        {
            return serverName;
        }

        public void SetServerName(string value)
        {
            serverName = value;
        }

        public string GetLanguage()
        {
            return language;
        }

        public void SetLanguage(string value)
        {
            language = value;
        }

        public string GetResource()
        {
            return resource;
        }

        public void SetResource(string value)
        {
            resource = value;
        }

        public string GetNonce()
        {
            return nonce;
        }

        public void SetNonce(string value)
        {
            nonce = value;
        }

        public string GetToken()
        {
            return token;
        }

        public void SetToken(string value)
        {
            token = value;
        }

        public string GetCookie()
        {
            return cookie;
        }

        public void SetCookie(string value)
        {
            cookie = value;
        }

        public string GetVersion()
        {
            return version;
        }

        public void SetVersion(string value)
        {
            version = value;
        }

        public string GetSessionId()
        {
            return sessionId;
        }

        public void SetSessionId(string value)
        {
            sessionId = value;
        }

        public bool IsSecure()
        {
            return secure;
        }

        public void SetSecure(bool value)
        {
            secure = value;
        }
    }

    /// <summary>
    /// Appends XML elements, one per line with CRLF endings. escapeNames decides whether names and
    /// element text pass through AppendXmlAttributeValue or are written as given. Every write
    /// method returns 0.
    /// </summary>
    internal sealed class XmlWriter : TextBuffer
    {
        private bool escapeNames;

        public XmlWriter()
        {
            escapeNames = true;
        }

        public void SetEscapeNames(bool escape)
        {
            escapeNames = escape;
        }

        public int WriteStartTag(string tagName)
        {
            return WriteOpenTag(tagName, true);
        }

        /// <summary>
        /// Writes the tag name as given, whatever escapeNames says. The CRLF is added only when
        /// newLine is true.
        /// </summary>
        public int WriteOpenTag(string tagName, bool newLine)
        {
            int result = 0;
            Append('<');
            Add(tagName);
            Append('>');
            if (newLine)
            {
                Add("\r\n");
            }

            return result;
        }

        public int WriteEndTag(string tagName)
        {
            int result = 0;
            Add("</");
            if (escapeNames)
            {
                AppendXmlAttributeValue(tagName);
            }
            else
            {
                Add(tagName);
            }

            Add(">\r\n");
            return result;
        }

        public int WriteEmptyTag(string tagName)
        {
            int result = 0;
            Append('<');
            if (escapeNames)
            {
                AppendXmlAttributeValue(tagName);
            }
            else
            {
                Add(tagName);
            }

            Add(" />\r\n");
            return result;
        }

        /// <summary>
        /// Unless forceWrite is set, null or empty data writes nothing at all. Example:
        /// WriteElement("port", "5222") gives "&lt;port&gt;5222&lt;/port&gt;" followed by CRLF.
        /// Element text goes through the same escaping switch as the name.
        /// </summary>
        public int WriteElement(string tagName, string tagData, bool forceWrite)
        {
            int result = 0;
            if (!forceWrite && (tagData == null || LengthOf(tagData) == 0))
            {
                return 0;
            }

            Append('<');
            if (escapeNames)
            {
                AppendXmlAttributeValue(tagName);
            }
            else
            {
                Add(tagName);
            }

            Append('>');
            if (escapeNames)
            {
                AppendXmlAttributeValue(tagData);
            }
            else
            {
                Add(tagData);
            }

            Add("</");
            if (escapeNames)
            {
                AppendXmlAttributeValue(tagName);
            }
            else
            {
                Add(tagName);
            }

            Add(">\r\n");
            return result;
        }

        public int WriteElement(TextBuffer tagName, string tagData, bool forceWrite)
        {
            return WriteElement(tagName.GetText(), tagData, forceWrite);
        }

        public int WriteElement(TextBuffer tagName, TextBuffer tagData, bool forceWrite)
        {
            return WriteElement(tagName.GetText(), tagData.GetText(), forceWrite);
        }

        public int WriteElement(string tagName, TextBuffer tagData, bool forceWrite)
        {
            return WriteElement(tagName, tagData.GetText(), forceWrite);
        }

        /// <summary>
        /// A number always turns into non-empty text, so zero is still written as "0" even when
        /// forceWrite is false.
        /// </summary>
        public int WriteElement(string tagName, int tagData, bool forceWrite)
        {
            return WriteElement(tagName, tagData.ToString() ?? "", forceWrite);
        }

        /// <summary>
        /// Passes the long on through WriteElement2, which turns it into text and calls the string
        /// overload.
        /// </summary>
        public int WriteElement(string tagName, long tagData, bool forceWrite)
        {
            return WriteElement2(tagName, tagData, forceWrite);
        }

        /// <summary>
        /// Calls the long overload with forceWrite false, which goes on to the three-argument
        /// WriteElement2.
        /// </summary>
        public int WriteElement2(string tagName, long tagData)
        {
            return WriteElement(tagName, tagData, false);
        }

        public int WriteElement(TextBuffer tagName, int tagData, bool forceWrite)
        {
            return WriteElement(tagName.GetText(), tagData, forceWrite);
        }

        public int WriteElement(string tagName, string tagData)
        {
            return WriteElement(tagName, tagData, false);
        }

        public int WriteElement(TextBuffer tagName, string tagData)
        {
            return WriteElement(tagName, tagData, false);
        }

        public int WriteElement(TextBuffer tagName, TextBuffer tagData)
        {
            return WriteElement(tagName, tagData, false);
        }

        public int WriteElement(string tagName, TextBuffer tagData)
        {
            return WriteElement(tagName, tagData, false);
        }

        public int WriteElement(string tagName, int tagData)
        {
            return WriteElement(tagName, tagData, false);
        }

        public int WriteElement(TextBuffer tagName, int tagData)
        {
            return WriteElement(tagName, tagData, false);
        }

        /// <summary>
        /// Treats null as length zero, so the empty-data check in WriteElement does not throw.
        /// </summary>
        private static int LengthOf(string b)
        {
            if (b == null)
            {
                return 0;
            }

            return b.Length;
        }

        public int WriteElement2(string tagName, long tagData, bool forceWrite)
        {
            return WriteElement(tagName, tagData.ToString() ?? "", forceWrite);
        }

        public int WriteElement(string tagName, long tagData)
        {
            return WriteElement2(tagName, tagData, false);
        }
    }

    /// <summary>
    /// Offers one-shot static hashing, plus an instance form that hashes data fed in pieces through
    /// InitializeHash, AppendBytes and FinishHash, in that order.
    /// </summary>
    internal sealed class HashComputer
    {
        internal System.Security.Cryptography.HashAlgorithm Algorithm;

        /// <summary>
        /// Any exception is swallowed and an empty array returned, so callers cannot tell a failure
        /// apart from a result of length zero.
        /// </summary>
        public static byte[] ComputeSha1(byte[] data)
        {
            byte[] result = new byte[0];
            try
            {
                result = ComputeHash2("sha1", data);
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Returns null for a missing or empty name. The name is upper-cased with the invariant
        /// culture, so in FIPS mode "md5" becomes "MD5" and is rejected because it starts with
        /// "MD".
        /// </summary>
        public static byte[] ComputeHash2(string sAlgorithm, byte[] data)
        {
            if (sAlgorithm == null || sAlgorithm.Length <= 0)
            {
                return null;
            }

            sAlgorithm = sAlgorithm.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            if (SecurityProvider.FipsCompliantEnabled && sAlgorithm.StartsWith("MD", StringComparison.Ordinal))
            {
                throw new CryptoException2("Hash algorithm \"" + sAlgorithm + "\" is not supported in FIPS compliance mode.");
            }

            return CryptoUtilities.ComputeHashOf(sAlgorithm, data);
        }

        /// <summary>
        /// Same name handling and FIPS check as ComputeHash2, but it reads the whole input stream,
        /// and an IOException from reading is wrapped in PgpException.
        /// </summary>
        public static byte[] ComputeStreamHash(string sAlgorithm, ByteStream2 oInput)
        {
            if (sAlgorithm == null || sAlgorithm.Length <= 0)
            {
                return null;
            }

            sAlgorithm = sAlgorithm.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            if (SecurityProvider.FipsCompliantEnabled && sAlgorithm.StartsWith("MD", StringComparison.Ordinal))
            {
                throw new CryptoException2("Hash algorithm \"" + sAlgorithm + "\" is not supported in FIPS compliance mode.");
            }

            try
            {
                return CryptoUtilities.CreateHashAlgorithm(sAlgorithm).ComputeHash(oInput);
            }
            catch (System.IO.IOException ex)
            {
                throw new PgpException(ex);
            }
        }

        /// <summary>
        /// The algorithm is created and reset at once, so AppendBytes can be called right after
        /// construction.
        /// </summary>
        public HashComputer(string algorithmName)
        {
            Algorithm = CryptoUtilities.CreateHashAlgorithm(algorithmName);
            InitializeHash();
        }

        public void InitializeHash()
        {
            try
            {
                Algorithm.Initialize();
            }
            catch (CryptoException2 ex)
            {
                throw new PgpException(ex);
            }
        }

        /// <summary>
        /// Passes the same array as output at the same offset. HashAlgorithm only copies input into
        /// output, so the data is left unchanged.
        /// </summary>
        public void AppendBytes(byte[] data)
        {
            try
            {
                Algorithm.TransformBlock(data, 0, data.Length, data, 0);
            }
            catch (CryptoException2 ex)
            {
                throw new PgpException(ex);
            }
        }

        public void AppendBytes(byte[] data, int ibStart, int cbSize)
        {
            try
            {
                Algorithm.TransformBlock(data, ibStart, cbSize, data, ibStart);
            }
            catch (CryptoException2 ex)
            {
                throw new PgpException(ex);
            }
        }

        /// <summary>
        /// Closes the hash with an empty final block and returns the digest. Call InitializeHash
        /// before appending again.
        /// </summary>
        public byte[] FinishHash()
        {
            try
            {
                byte[] empty = new byte[0];
                Algorithm.TransformFinalBlock(empty, 0, 0);
                return Algorithm.Hash;
            }
            catch (CryptoException2 ex)
            {
                throw new PgpException(ex);
            }
        }
    }

    /// <summary>
    /// Every operation first refuses to run in FIPS mode, then builds a fresh LegacyCipherCore with
    /// the given key size and PKCS7 padding.
    /// </summary>
    internal sealed class Rc2Cipher
    {
        public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv, int keySize)
        {
            if (SecurityProvider.FipsCompliantEnabled)
            {
                throw new CryptoException2("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }

            LegacyCipherCore cipher = new LegacyCipherCore();
            cipher.KeySize = keySize;
            cipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            return cipher.CreateEncryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
        }

        public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv, int keySize)
        {
            if (SecurityProvider.FipsCompliantEnabled)
            {
                throw new CryptoException2("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }

            LegacyCipherCore cipher = new LegacyCipherCore();
            cipher.KeySize = keySize;
            cipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            return cipher.CreateDecryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// prefix is encrypted and hashed ahead of the stream data, and it must fit in the input
        /// buffer. Each non-null hash receives the plaintext, not the ciphertext. It is initialized
        /// first and finished together with the cipher.
        /// </summary>
        public static void EncryptStream(byte[] prefix, ByteStream2 oInput, ByteStream2 oOutput, byte[] key, byte[] iv, int keySize, System.Security.Cryptography.HashAlgorithm[] oHashAlgorithms)
        {
            if (SecurityProvider.FipsCompliantEnabled)
            {
                throw new CryptoException2("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }

            System.Security.Cryptography.ICryptoTransform cryptoTransform = null;
            LegacyCipherCore cipher = new LegacyCipherCore();
            cipher.KeySize = keySize;
            cipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            cryptoTransform = cipher.CreateEncryptor(key, iv);
            // Buffers hold 1000 blocks. For an 8-byte InputBlockSize that gives 8000 bytes, so a
            // 20000-byte input goes through two full TransformBlock calls and a final 4000-byte
            // block, which padding grows to 4008 bytes.
            byte[] inputBuffer = new byte[cryptoTransform.InputBlockSize * 1000];
            byte[] outputBuffer = new byte[cryptoTransform.OutputBlockSize * 1000];
            int count = 0;
            int written = 0;
            if (prefix.Length != 0)
            {
                Array.Copy(prefix, inputBuffer, prefix.Length);
                count = prefix.Length;
            }

            for (int i = 0; i < oHashAlgorithms.Length; i++)
            {
                if (oHashAlgorithms[i] != null)
                {
                    oHashAlgorithms[i].Initialize();
                }
            }

            // Reads append after any bytes already held, and Math.Max turns a negative end marker
            // into zero. The loop stops when nothing is buffered, and a partly filled buffer
            // leaves it for the final block.
            while ((count += Math.Max(0, oInput.Read(inputBuffer, count, inputBuffer.Length - count))) > 0)
            {
                if (count != inputBuffer.Length)
                {
                    break;
                }

                written = cryptoTransform.TransformBlock(inputBuffer, 0, count, outputBuffer, 0);
                for (int i = 0; i < oHashAlgorithms.Length; i++)
                {
                    if (oHashAlgorithms[i] != null)
                    {
                        oHashAlgorithms[i].TransformBlock(inputBuffer, 0, count, inputBuffer, 0);
                    }
                }

                oOutput.bJ(outputBuffer, 0, written);
                // Resetting the count means the next read refills the buffer from the start. After
                // an exact multiple of the buffer size, the final call receives 0 bytes and emits
                // one block of padding.
                count = 0;
            }

            oOutput.kG(cryptoTransform.TransformFinalBlock(inputBuffer, 0, count == -1 ? 0 : count));
            for (int i = 0; i < oHashAlgorithms.Length; i++)
            {
                if (oHashAlgorithms[i] != null)
                {
                    oHashAlgorithms[i].TransformFinalBlock(inputBuffer, 0, count == -1 ? 0 : count);
                }
            }
        }

        /// <summary>
        /// Only buffers filled completely by a single read go through TransformBlock. The first
        /// short read is taken as the end, and its bytes go to TransformFinalBlock, which strips
        /// the PKCS7 padding.
        /// </summary>
        public static void DecryptStream(ByteStream2 oInput, ByteStream2 oOutput, byte[] key, byte[] iv, int keySize)
        {
            if (SecurityProvider.FipsCompliantEnabled)
            {
                throw new CryptoException2("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }

            System.Security.Cryptography.ICryptoTransform cryptoTransform = null;
            LegacyCipherCore cipher = new LegacyCipherCore();
            cipher.KeySize = keySize;
            cipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            cryptoTransform = cipher.CreateDecryptor(key, iv);
            byte[] inputBuffer = new byte[cryptoTransform.InputBlockSize * 1000];
            int count;
            while ((count = oInput.qk(inputBuffer)) > 0)
            {
                byte[] outputBuffer = new byte[cryptoTransform.OutputBlockSize * 1000];
                if (count != inputBuffer.Length)
                {
                    break;
                }

                int written = cryptoTransform.TransformBlock(inputBuffer, 0, count, outputBuffer, 0);
                oOutput.bJ(outputBuffer, 0, written);
            }

            // A count of -1 from the last read is treated as zero bytes left.
            oOutput.kG(cryptoTransform.TransformFinalBlock(inputBuffer, 0, count == -1 ? 0 : count));
        }

        /// <summary>
        /// Builds an encryptor only to read its input block size, and applies the same FIPS check
        /// as the other methods.
        /// </summary>
        public static int GetBlockSize(byte[] key, byte[] iv, int keySize)
        {
            if (SecurityProvider.FipsCompliantEnabled)
            {
                throw new CryptoException2("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }

            LegacyCipherCore cipher = new LegacyCipherCore();
            cipher.KeySize = keySize;
            cipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            return cipher.CreateEncryptor(key, iv).InputBlockSize;
        }
    }

    /// <summary>
    /// Every member throws unconditionally, so no RC4 work can be done through this type.
    /// </summary>
    internal sealed class Rc4Cipher2
    {
        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        public static byte[] Decrypt(byte[] data, byte[] key)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        public static void EncryptStream(byte[] prefix, ByteStream2 oInput, ByteStream2 oOutput, byte[] key, System.Security.Cryptography.HashAlgorithm[] oHashAlgorithms)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        public static void DecryptStream(ByteStream2 oInput, ByteStream2 oOutput, byte[] key)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        public static int GetBlockSize(byte[] key, byte[] iv)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }
    }

    /// <summary>
    /// A BER SEQUENCE (tag 48) of version, content type and an optional parameters sequence. The
    /// parameters are present only when the byte after the content type is another SEQUENCE tag.
    /// </summary>
    internal sealed class EncryptedContentWithParams : Asn1Sequence
    {
        private bool parametersChecked;

        internal VersionNumber Version = new VersionNumber();

        internal ContentInfo ContentType = new ContentInfo();

        internal EncryptedContentInfo2 Parameters = new EncryptedContentInfo2();

        public EncryptedContentWithParams()
        {
            expectedTag = 48;
        }

        /// <summary>
        /// Encodes the fields into a separate codec, then tags the result and writes it into the
        /// caller's codec as one part.
        /// </summary>
        public override void WriteTo(BerCodec codec)
        {
            BerCodec content = new BerCodec();
            Version.WriteTo(content);
            ContentType.WriteTo(content);
            if (Parameters.IsIncludeHeader())
            {
                Parameters.WriteTo(content);
            }

            content.SetPendingTag(expectedTag);
            codec.WriteEncodedPart(content.EncodeToPart());
        }

        /// <summary>
        /// Decodes fields in order and returns the offset reached as soon as one is incomplete. If
        /// data ends right after the content type, it returns without deciding whether parameters
        /// are present.
        /// </summary>
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Version.DecodeFrom(data, offset);
            if (!Version.complete)
            {
                return offset;
            }

            offset = ContentType.DecodeFrom(data, offset);
            if (!ContentType.complete)
            {
                return offset;
            }

            if (!parametersChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }

                CheckParameters(data, offset);
            }

            if (Parameters.IsIncludeHeader())
            {
                offset = Parameters.DecodeFrom(data, offset);
            }

            offset = SkipEndOfContents(data, offset);
            return offset;
        }

        /// <summary>
        /// Looks at one tag byte and never consumes it. The flag makes sure the decision is made
        /// only once for each instance.
        /// </summary>
        private void CheckParameters(byte[] data, int offset)
        {
            if (ReadByte(data, offset) == 48)
            {
                Parameters.SetIncludeHeader(true);
            }

            parametersChecked = true;
        }
    }

    /// <summary>
    /// A SEQUENCE (tag 48) of an algorithm identifier, an octet string and an optional INTEGER (tag
    /// 2), which is decoded only when the next tag byte is 2.
    /// </summary>
    internal sealed class EncryptedContentInfo2 : Asn1Sequence
    {
        private bool ivChecked;

        internal DigestAlgorithmAndNull ContentTypeId = new DigestAlgorithmAndNull();

        internal Asn1OctetString Algorithm = new Asn1OctetString();

        internal Asn1Integer Iv = new Asn1Integer();

        public EncryptedContentInfo2()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec codec)
        {
            BerCodec content = new BerCodec();
            ContentTypeId.WriteTo(content);
            Algorithm.WriteTo(content);
            if (Iv.IsIncludeHeader())
            {
                Iv.WriteTo(content);
            }

            content.SetPendingTag(expectedTag);
            codec.WriteEncodedPart(content.EncodeToPart());
        }

        /// <summary>
        /// Follows the same resumable pattern as the enclosing sequence: stop at the first
        /// incomplete field, and look at the optional field's tag once.
        /// </summary>
        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = ContentTypeId.DecodeFrom(data, offset);
            if (!ContentTypeId.complete)
            {
                return offset;
            }

            offset = Algorithm.DecodeFrom(data, offset);
            if (!Algorithm.complete)
            {
                return offset;
            }

            if (!ivChecked)
            {
                if (offset >= data.Length)
                {
                    return offset;
                }

                CheckIv(data, offset);
            }

            if (Iv.IsIncludeHeader())
            {
                offset = Iv.DecodeFrom(data, offset);
            }

            offset = SkipEndOfContents(data, offset);
            return offset;
        }

        /// <summary>
        /// Sets the include flag in both directions, so a non-INTEGER byte explicitly turns the
        /// field off.
        /// </summary>
        private void CheckIv(byte[] data, int offset)
        {
            Iv.SetIncludeHeader(ReadByte(data, offset) == 2);
            ivChecked = true;
        }
    }

    /// <summary>
    /// A SEQUENCE OF ContentInfo. CreateChild supplies the element type for decoding, and WriteTo
    /// rejects any other child type with code 222 before encoding it.
    /// </summary>
    internal sealed class ContentInfoList : Asn1Constructed
    {
        public ContentInfoList()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec oEncodeBuffer)
        {
            BerCodec content = new BerCodec();
            for (int i = 0; i < children.GetCount(); i++)
            {
                if (!(children.Get(i) is ContentInfo))
                {
                    throw new PgpException(222, "Type validation error in ContentInfos.");
                }

                ((ContentInfo)children.Get(i)).WriteTo(content);
            }

            content.SetPendingTag(expectedTag);
            oEncodeBuffer.WriteEncodedPart(content.EncodeToPart());
        }

        protected internal override Asn1Sequence CreateChild()
        {
            return new ContentInfo();
        }
    }

    /// <summary>
    /// A SEQUENCE OF ContentInfo3 bags, with the same child creation and type check on write as
    /// ContentInfoList.
    /// </summary>
    internal sealed class SafeContentsList : Asn1Constructed
    {
        public SafeContentsList()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec codec)
        {
            BerCodec content = new BerCodec();
            for (int i = 0; i < children.GetCount(); i++)
            {
                if (!(children.Get(i) is ContentInfo3))
                {
                    throw new PgpException(222, "Type validation error in SafeContents.");
                }

                ((ContentInfo3)children.Get(i)).WriteTo(content);
            }

            content.SetPendingTag(expectedTag);
            codec.WriteEncodedPart(content.EncodeToPart());
        }

        protected internal override Asn1Sequence CreateChild()
        {
            return new ContentInfo3();
        }
    }

    /// <summary>
    /// One bag: an identifier, the bag value in a context tag [0] (160), and an optional attribute
    /// SET (49). The identifier decides which type decodes the tagged content.
    /// </summary>
    internal sealed class ContentInfo3 : Asn1Sequence
    {
        private bool attributesChecked;

        internal ContentTypeIdentifier ContentTypeId = new ContentTypeIdentifier();

        internal TaggedContent Content = new TaggedContent(160);

        internal AttributeList2 Attributes = new AttributeList2();

        public ContentInfo3()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec codec)
        {
            BerCodec content = new BerCodec();
            ContentTypeId.WriteTo(content);
            Content.WriteTo(content);
            if (Attributes.IsIncludeHeader())
            {
                // The tag is set to SET again just before writing, so the attributes are always
                // encoded with tag 49.
                Attributes.SetExpectedTag(49);
                Attributes.WriteTo(content);
            }

            content.SetPendingTag(expectedTag);
            codec.WriteEncodedPart(content.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = ContentTypeId.DecodeFrom(data, offset);
            if (!ContentTypeId.complete)
            {
                return offset;
            }

            // Each identifier maps to one decoder: shrouded key bag, certificate bag or plain key
            // bag.
            if (ContentTypeId.objectId.Equals("1.2.840.113549.1.12.10.1.2"))
            {
                offset = Content.DecodeInto(data, offset, new ShroudedKeyBag());
                if (!Content.complete)
                {
                    return offset;
                }
            }
            else if (ContentTypeId.objectId.Equals("1.2.840.113549.1.12.10.1.3"))
            {
                offset = Content.DecodeInto(data, offset, new CertBag());
                if (!Content.complete)
                {
                    return offset;
                }
            }
            else if (ContentTypeId.objectId.Equals("1.2.840.113549.1.12.10.1.1"))
            {
                offset = Content.DecodeInto(data, offset, new KeyBag());
                if (!Content.complete)
                {
                    return offset;
                }
            }
            else
            {
                new PgpException(224, "Unrecognized Content-Type object identifier " + ContentTypeId.objectId);
            }

            // Attributes are looked for only while bytes remain. At the end of data the include
            // flag keeps whatever value it had.
            if (offset < data.Length)
            {
                if (!attributesChecked)
                {
                    CheckAttributes(data, offset);
                }

                if (Attributes.IsIncludeHeader())
                {
                    offset = Attributes.DecodeFrom(data, offset);
                }
            }

            offset = SkipEndOfContents(data, offset);
            return offset;
        }

        /// <summary>
        /// Sets the flag in both directions, so a later WriteTo reproduces exactly what was
        /// decoded.
        /// </summary>
        private void CheckAttributes(byte[] data, int offset)
        {
            if (ReadByte(data, offset) == 49)
            {
                Attributes.SetIncludeHeader(true);
            }
            else
            {
                Attributes.SetIncludeHeader(false);
            }

            attributesChecked = true;
        }
    }

    /// <summary>
    /// A distinct object-identifier type for the bag identifier in ContentInfo3.
    /// </summary>
    internal sealed class ContentTypeIdentifier : Asn1ObjectId
    {
        public ContentTypeIdentifier()
        {
        }
    }

    internal sealed class PkcsAttribute : Attribute
    {
        public PkcsAttribute()
        {
        }
    }

    /// <summary>
    /// A SET (tag 49) of PkcsAttribute. Items exposes the child list itself, not a copy, so changes
    /// made through it affect encoding.
    /// </summary>
    internal sealed class AttributeList2 : Asn1Constructed
    {
        internal ObjectList Items { get { return children; } }

        public AttributeList2()
        {
            expectedTag = 49;
        }

        /// <summary>
        /// Children must all be PkcsAttribute, or encoding stops with code 222 before anything is
        /// written to codec.
        /// </summary>
        public override void WriteTo(BerCodec codec)
        {
            BerCodec content = new BerCodec();
            for (int i = 0; i < children.GetCount(); i++)
            {
                if (!(children.Get(i) is PkcsAttribute))
                {
                    throw new PgpException(222, "Type validation error in PKCS12AttrSet.");
                }

                ((PkcsAttribute)children.Get(i)).WriteTo(content);
            }

            content.SetPendingTag(expectedTag);
            codec.WriteEncodedPart(content.EncodeToPart());
        }

        protected internal override Asn1Sequence CreateChild()
        {
            return new PkcsAttribute();
        }
    }

    /// <summary>
    /// A bag decoded with the PrivateKeyInfo layout. ContentInfo3 creates it for the plain key bag
    /// identifier.
    /// </summary>
    internal sealed class KeyBag : PrivateKeyInfo
    {
        public KeyBag()
        {
        }
    }

    /// <summary>
    /// A bag decoded with the AlgorithmAndParameters layout. ContentInfo3 creates it for the
    /// shrouded key bag identifier.
    /// </summary>
    internal sealed class ShroudedKeyBag : AlgorithmAndParameters
    {
        public ShroudedKeyBag()
        {
        }
    }

    /// <summary>
    /// A SEQUENCE of an octet string and an INTEGER, both required. Decoding stops at the first one
    /// that is incomplete.
    /// </summary>
    internal sealed class KeyEncryptionInfo : Asn1Sequence
    {
        internal static byte[] Reserved;

        internal Asn1OctetString Identifier = new Asn1OctetString();

        internal Asn1Integer Payload = new Asn1Integer();

        public KeyEncryptionInfo()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec codec)
        {
            BerCodec content = new BerCodec();
            Identifier.WriteTo(content);
            Payload.WriteTo(content);
            content.SetPendingTag(expectedTag);
            codec.WriteEncodedPart(content.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = Identifier.DecodeFrom(data, offset);
            if (!Identifier.complete)
            {
                return offset;
            }

            offset = Payload.DecodeFrom(data, offset);
            if (!Payload.complete)
            {
                return offset;
            }

            offset = SkipEndOfContents(data, offset);
            return offset;
        }
    }

    /// <summary>
    /// A SEQUENCE of a certificate type identifier and a [0]-tagged value. Only the identifier
    /// checked below has its value decoded, into an X509Certificate octet string.
    /// </summary>
    internal sealed class CertBag : Asn1Sequence
    {
        internal CertBagTypeIdentifier ContentTypeId = new CertBagTypeIdentifier();

        internal TaggedContent Content = new TaggedContent(160);

        public CertBag()
        {
            expectedTag = 48;
        }

        public override void WriteTo(BerCodec codec)
        {
            BerCodec content = new BerCodec();
            ContentTypeId.WriteTo(content);
            Content.WriteTo(content);
            content.SetPendingTag(expectedTag);
            codec.WriteEncodedPart(content.EncodeToPart());
        }

        protected internal override int DecodeContent(byte[] data, int offset)
        {
            offset = ContentTypeId.DecodeFrom(data, offset);
            if (!ContentTypeId.complete)
            {
                return offset;
            }

            if (ContentTypeId.objectId.Equals("1.2.840.113549.1.9.22.1"))
            {
                offset = Content.DecodeInto(data, offset, new X509Certificate());
                if (!Content.complete)
                {
                    return offset;
                }
            }
            else
            {
                new PgpException(224, "Unrecognized Content-Type object identifier " + ContentTypeId.objectId);
            }

            offset = SkipEndOfContents(data, offset);
            return offset;
        }
    }

    internal sealed class CertBagTypeIdentifier : Asn1ObjectId
    {
        public CertBagTypeIdentifier()
        {
        }
    }

    /// <summary>
    /// Holds the certificate as raw octet-string content, with no further parsing in this type.
    /// </summary>
    internal sealed class X509Certificate : Asn1OctetString
    {
        public X509Certificate()
        {
        }
    }
}
