using System;
using System.Globalization;
using System.IO;

namespace Ixvazo {

    /// <summary>
    /// Client for an Atom collection: retrieves, parses, edits and publishes feeds and entries.
    /// </summary>
    internal sealed class AtomCollectionClient : HttpRequestClient {

        /// <summary> Error code for an invalid property name. </summary>
        public const int InvalidRequestCode = 501;

        /// <summary> The entries of the feed. </summary>
        private EntryList entries;

        /// <summary> Parser for loaded feed documents. </summary>
        protected internal XmlStreamParser Reader;

        /// <summary> Parser for the server's reply to a published entry. </summary>
        protected internal XmlStreamParser Writer;

        /// <summary> Receiver of the forwarded events. </summary>
        private ISinkWriter sink;

        /// <summary> The namespace declarations of the feed. </summary>
        private ObjectList namespaces = new ObjectList();

        /// <summary> The feed properties. </summary>
        private FeedMetadata feed = new FeedMetadata();

        /// <summary> The current entry. </summary>
        private AtomEntry currentEntry = new AtomEntry();

        /// <summary> The raw feed data. </summary>
        private byte[] feedData = SecurityProvider.EmptyBytes;

        /// <summary> Name of the media file to upload. </summary>
        private string mediaFile = "";

        /// <summary> The slug for new entries. </summary>
        private string slug = "";

        /// <summary> Additional request headers. </summary>
        private string otherHeaders = "";

        /// <summary> The content type. </summary>
        private string contentType = "";

        /// <summary> Maximum number of entries, -1 for no limit. </summary>
        private int maxEntries = -1;

        /// <summary>	Constructor. </summary>
        /// <param name="owner">	The owner, which receives the events if it is a sink. </param>
        /// <param name="context">	The context. </param>
        public AtomCollectionClient(object owner, object context) : base(owner, context) {
            if (owner is ISinkWriter) {
                sink = (ISinkWriter) owner;
            }
            this.SetTransferLimit(0L);
            Reader = new XmlStreamParser(this, context);
            Writer = new XmlStreamParser(this, context);
            Configuration.SetCharset("UTF-8");
            try {
                this.Reset();
            } catch (PgpException) {
            }
        }

        /// <summary>	Releases the parsers. </summary>
        /// <param name="disposing">	true when disposing. </param>
        public override void DisposeManaged(bool disposing) {
            if (Reader != null) {
                Reader.Dispose();
            }
            if (Writer != null) {
                Writer.Dispose();
            }
            base.DisposeManaged(disposing);
        }

        /// <summary>	Reinitializes the feed, the entries and the parsers. </summary>
        public override void Reset() {
            feed = new FeedMetadata();
            entries = new EntryList(feed.GetRoot());
            currentEntry = new AtomEntry();
            feedData = SecurityProvider.EmptyBytes;
            namespaces.Clear();
            Reader.CloseTagNode();
            Reader.SetBuildDom(true);
            Reader.ParseLong("http://www.w3.org/2005/Atom");
            ResetWriter();
        }

        /// <summary>	Prepares the reply parser for a new document. </summary>
        private void ResetWriter() {
            Writer.CloseTagNode();
            Writer.SetBuildDom(true);
            Writer.ParseLong("http://www.w3.org/2005/Atom");
        }

        /// <summary>	Loads a feed or an entry from a byte array. </summary>
        /// <param name="data">	byte array. </param>
        public void LoadFromBytes(byte[] data) {
            this.LoadBytes(StringHelper.CopyBytes(data));
        }

        /// <summary>	Gets the feed document, rebuilt if anything changed. </summary>
        /// <returns>	The feed document. </returns>
        public byte[] GetState() {
            if (HasChanges()) {
                try {
                    this.BuildFeed();
                } catch (PgpException ex) {
                    feedData = Configuration.GetBytes(ex.GetErrorText());
                }
            }
            return feedData;
        }

        /// <summary>	Checks whether the feed or one of its entries changed. </summary>
        /// <returns>	true if something changed. </returns>
        private bool HasChanges() {
            if (feed.PendingChanges) {
                return true;
            }
            for (int i = 0; i < entries.Size(); i++) {
                if (((AtomEntry) entries.ItemAt(i)).IsDirty) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>	Sets the changed flag of the feed and of all entries. </summary>
        /// <param name="changed">	true to mark as changed. </param>
        private void SetChanged(bool changed) {
            feed.PendingChanges = changed;
            for (int i = 0; i < entries.Size(); i++) {
                ((AtomEntry) entries.ItemAt(i)).IsDirty = changed;
            }
        }

        /// <summary>	Gets the namespace declarations of the feed. </summary>
        /// <returns>	The namespace declarations. </returns>
        public ObjectList AttachCurrentThread() {
            return namespaces;
        }

        /// <summary>	Gets the number of namespace declarations. </summary>
        /// <returns>	Number of namespace declarations. </returns>
        public int GetLocalPath() {
            return namespaces.Size();
        }

        /// <summary>	Gets the feed properties. </summary>
        /// <returns>	The feed properties. </returns>
        public FeedMetadata GetDataStream() {
            return feed;
        }

        /// <summary>	Sets the feed properties. </summary>
        /// <param name="value">	The feed properties. </param>
        public void SetFeed(FeedMetadata value) {
            feed = value;
            feed.PendingChanges = true;
        }

        public CertificateManager2 GetAcceptedServerCertificate() { return GetTrustedCertificate(); }
        public void SetAcceptedServerCertificate(CertificateManager2 value) { SetTrustedCertificate(value); }

        /// <summary>	Sets the content type. </summary>
        /// <param name="value">	the content type. </param>
        public override void SetContentType(string value) {
            contentType = value;
        }

        /// <summary>	Gets the content type. </summary>
        /// <returns>	The content type. </returns>
        public override string GetContentType() {
            return contentType;
        }

        /// <summary>	Sets the content type of the underlying request. </summary>
        /// <param name="value">	the content type. </param>
        protected internal void SetContentTypeBase(string value) {
            base.SetContentType(value);
        }

        /// <summary>	Gets the content type of the underlying request. </summary>
        /// <returns>	The content type. </returns>
        protected internal string StartTimeoutClock() {
            return base.GetContentType();
        }

        /// <summary>	Gets the entries. </summary>
        /// <returns>	The entries. </returns>
        public ObjectList CleanSession() {
            return entries;
        }

        /// <summary>	Gets the number of entries. </summary>
        /// <returns>	Number of entries. </returns>
        public int Address() {
            return entries.Size();
        }

        /// <summary>	Sets additional request headers. </summary>
        /// <param name="value">	the headers. </param>
        public override void SetOtherHeaders(string value) {
            otherHeaders = StringHelper.NormalizeHeaders(value);
        }

        /// <summary>	Gets additional request headers. </summary>
        /// <returns>	The headers. </returns>
        public override string GetOtherHeaders() {
            return otherHeaders;
        }

        /// <summary>	Sets the headers of the underlying request. </summary>
        /// <param name="value">	the headers. </param>
        protected internal void SetEditUriBase(string value) {
            base.SetOtherHeaders(value);
        }

        /// <summary>	Gets the headers of the underlying request. </summary>
        /// <returns>	The headers. </returns>
        protected internal string IsReady() {
            return base.GetOtherHeaders();
        }

        /// <summary>	Gets the slug for new entries. </summary>
        /// <returns>	The slug. </returns>
        public string GetDelay() {
            return slug;
        }

        /// <summary>	Sets the slug for new entries. </summary>
        /// <param name="value">	The slug. </param>
        public void ParseIntLenient(string value) {
            slug = value;
        }

        /// <summary>	Gets the current entry. </summary>
        /// <returns>	The current entry. </returns>
        public AtomEntry GetAbsoluteTimeout() {
            return currentEntry;
        }

        /// <summary>	Sets the current entry. </summary>
        /// <param name="entry">	The entry. </param>
        public void SetCurrentEntry(AtomEntry entry) {
            currentEntry = entry;
        }

        /// <summary>	Gets the media file to upload. </summary>
        /// <returns>	The file name. </returns>
        public string GetCharsetModeValue() {
            return this.mediaFile;
        }

        /// <summary>	Sets the media file to upload. </summary>
        /// <param name="value">	The file name. </param>
        public void SetFileName3(string value) {
            this.mediaFile = value;
        }

        /// <summary>	Reads or sets the maximum number of entries. </summary>
        /// <param name="property">	The configuration property. </param>
        /// <returns>	The current value when read. </returns>
        protected internal override string ApplyConfigProperty(ConfigProperty property) {
            if (property.IsNamed("MaxEntries")) {
                if (property.IsValueless()) {
                    return maxEntries.ToString() ?? "";
                }
                maxEntries = property.GetIntValue();
            } else {
                return base.ApplyConfigProperty(property);
            }
            return "";
        }

        /// <summary>	Adds a namespace declaration to the feed. </summary>
        /// <param name="prefix">	the prefix. </param>
        /// <param name="uri">	the namespace. </param>
        public void AddHeader(string prefix, string uri) {
            namespaces.Add((object) new XmlNamespace(uri, prefix));
        }

        /// <summary>	Sends a request without body to the given URL. </summary>
        /// <param name="url">	the URL. </param>
        public void PostEntry(string url) {
            ApplyHeaders();
            base.SetContentType(contentType);
            SetPostData(SecurityProvider.EmptyBytes);
            Delete(url);
        }

        /// <summary>	Sets the request headers, including the slug. </summary>
        private void ApplyHeaders() {
            TextBuffer2 headers = new TextBuffer2(otherHeaders);
            if (slug.Length > 0) {
                headers.Append("Slug: " + slug + "\r\n");
            }
            base.SetOtherHeaders(headers.GetText());
        }

        /// <summary>	Gets a property of the loaded document. </summary>
        /// <param name="path">	the path. </param>
        /// <returns>	The property. </returns>
        public string GetPropertyValue(string path) {
            if (Reader.rootNode == null) {
                Reader.SetRootNode(feed.GetRoot());
            }
            if (path.StartsWith("/", StringComparison.Ordinal) && !path.StartsWith("/feed/", StringComparison.Ordinal) && !path.StartsWith("/entry/", StringComparison.Ordinal)) {
                throw new PgpException(501, "Invalid property name");
            }
            string attributeName = "";
            string result;
            if (path.IndexOf("@", StringComparison.Ordinal) > 0) {
                int at = path.IndexOf("@", StringComparison.Ordinal);
                if (StringHelper.SubstringRange(path, at - 1, at) == "[") {
                    if (path.IndexOf("@", at + 1, StringComparison.Ordinal) > at) {
                        at = path.IndexOf("@", at + 1, StringComparison.Ordinal);
                        attributeName = StringHelper.SubstringFrom(path, at + 1);
                        path = StringHelper.SubstringRange(path, 0, at);
                    }
                } else {
                    attributeName = StringHelper.SubstringFrom(path, at + 1);
                    path = StringHelper.SubstringRange(path, 0, at);
                }
            }
            try {
                Reader.ExpectXPath(path);
            } catch (Exception) {
                throw new PgpException(501, "Invalid property name");
            }
            result = "";
            if (attributeName.Length > 0) {
                XmlAttribute attribute = FindAttribute(Reader.attributeList, attributeName);
                if (attribute == null) {
                    throw new PgpException(501, "Invalid property name");
                }
                result = attribute.GetValue();
            } else {
                result = Reader.GetDomText();
            }
            Reader.ExpectXPath("/"); 
            return result;
        }
        
        /// <summary> Returns the attribute with the given name, or null. </summary>
        private XmlAttribute FindAttribute(ObjectList attributes, string name) {
            for (int i = 0; i < attributes.Size(); i++) {
                if (((XmlAttribute) attributes.ItemAt(i)).GetName().Equals(name)) {
                    return (XmlAttribute) attributes.ItemAt(i);
                }
            }
            return null;
        }

        /// <summary>	Retrieves the given URL and loads the reply if it is an Atom document. </summary>
        /// <param name="url">	the URL. </param>
        public void PostMedia(string url) {
            ApplyHeaders();
            base.SetContentType(contentType);
            this.Get(url);
            feedData = this.GetResponseBytes();
            for (int i = 0; i < RequestHeaders.Size(); i++) {
                TextAccumulator header = (TextAccumulator) RequestHeaders.ItemAt(i);
                if (header != null && StringHelper.EqualsIgnoreCase(header.GetPrefix(), "content-type")) {
                    if (StringHelper.EqualsIgnoreCase(header.GetContent(), "application/atom+xml")) {
                        this.LoadBytes(this.GetResponseBytes());
                    }
                }
            }
        }
        
        /// <summary> Sets the content type of the request from the settings or the media file. </summary>
        private void ApplyContentType() {
            if (contentType.Length > 0) {
                base.SetContentType(contentType);
                return;
            }
            if (this.mediaFile.Length > 0 && new FilePath(this.mediaFile).Exists()) {
                string extension = StringHelper.SubstringFrom(this.mediaFile, this.mediaFile.LastIndexOf('.') + 1).ToLower(CultureInfo.InvariantCulture);
                if (extension.Equals("htm")) {
                    base.SetContentType("text/html");
                } else {
                    if (extension.Equals("txt")) {
                        base.SetContentType("text/plain");
                    } else {
                        if (extension.Equals("jpg")) {
                            base.SetContentType("image/jpg");
                        } else {
                            if (extension.Equals("gif")) {
                                base.SetContentType("image/gif");
                            } else {
                                if (extension.Equals("bmp")) {
                                    base.SetContentType("image/bmp");
                                } else {
                                    if (extension.Equals("png")) {
                                        base.SetContentType("image/png");
                                    } else {
                                        if (extension.Equals("exe")) {
                                            base.SetContentType("application/stream");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } else {
                if (this.mediaFile.Length > 0) {
                    base.SetContentType(contentType);
                } else {
                    base.SetContentType("application/atom+xml");
                }
            }
        }

        /// <summary> Sends the media file or the current entry to the given URL. </summary>
        public void GetLength(string url) {
            ApplyHeaders();
            this.ApplyContentType();
            if (this.mediaFile.Length > 0) {
                if (!new FilePath(this.mediaFile).Exists()) {
                    throw new PgpException(303, "Cannot find file \"" + this.mediaFile + "\".");
                }
                SetLocalPath(this.mediaFile);
                SetPostData(SecurityProvider.EmptyBytes);
                base.Post(url);
                SetLocalPath("");
            } else {
                EnsureAtomNamespace();
                currentEntry.SetNamespaces((ObjectList) namespaces.Clone());
                ByteBuffer2 body = new ByteBuffer2();
                currentEntry.WriteXml(body);
                SetPostData(body.ToArray());
                base.Post(url);
                ResetWriter();
                Writer.WriteRaw(Configuration.Decode(this.GetResponseBytes()));
                currentEntry = new AtomEntry(Writer.rootNode, Writer.rootNode.GetParent(), -1, Writer.GetContentText());
                entries.Clear();
                entries.Add(new AtomEntry(Writer.rootNode, Writer.rootNode.GetParent(), -1, Writer.GetContentText()));
            }
            feedData = this.GetResponseBytes();
        }

        /// <summary> Replaces the resource at the given URL with the media file or the current entry. </summary>
        public void ParseLong(string url) {
            ApplyHeaders();
            this.ApplyContentType();
            if (this.mediaFile.Length > 0) {
                if (!new FilePath(this.mediaFile).Exists()) {
                    throw new PgpException(303, "Cannot find file \"" + this.mediaFile + "\".");
                }
                SetLocalPath(this.mediaFile);
                SetPostData(SecurityProvider.EmptyBytes);
                this.Put(url);
                SetLocalPath("");
            } else {
                EnsureAtomNamespace();
                currentEntry.SetNamespaces((ObjectList) namespaces.Clone());
                ByteBuffer2 body = new ByteBuffer2();
                currentEntry.WriteXml(body);
                SetPostData(body.ToArray());
                this.Put(url);
                ResetWriter();
                Writer.WriteRaw(Configuration.Decode(this.GetResponseBytes()));
                currentEntry = new AtomEntry(Writer.rootNode, Writer.rootNode.GetParent(), -1, Writer.GetContentText());
                entries.Clear();
                entries.Add(new AtomEntry(Writer.rootNode, Writer.rootNode.GetParent(), -1, Writer.GetContentText()));
            }
            feedData = this.GetResponseBytes();
        }

        /// <summary>	Sets a feed property. </summary>
        /// <param name="path">	the path. </param>
        /// <param name="value">	the value. </param>
        public void AddCookie(string path, string value) {
            if (path.StartsWith("/", StringComparison.Ordinal)) {
                if (!path.StartsWith("/feed/", StringComparison.Ordinal)) {
                    throw new PgpException(501, "Invalid property name");
                }
                path = StringHelper.SubstringFrom(path, "/feed/".Length);
            }
            feed.SetPathValue(path, value);
        }

        /// <summary>	Saves the feed to a file. </summary>
        /// <param name="file">	the path. </param>
        public void SetServerCaKey(string file) {
            this.BuildFeed();
            try {
                ByteStream2 output = new BufferedStream(new FileOutputStream(file));
                byte[] bytes = GetState();
                output.WriteBytes(bytes, 0, bytes.Length);
                output.CloseStream();
            } catch (IOException) {
                throw new PgpException(304, "Can't write to file \"" + file + "\".");
            }
        }

        /// <summary>	Loads a feed from a file. </summary>
        /// <param name="file">	the path. </param>
        public void LoadFromUrl(string file) {
            this.Reset();
            SetChanged(false);
            Reader.ReadFromFile(file);
            Reader.ExpectXPath("/");
            namespaces = Reader.GetNamespaceList();
            Reader.ExpectXPath("/feed");
            feed.SetRoot(Reader.rootNode);
            entries = new EntryList(Reader.rootNode);
            XmlNode node = Reader.rootNode.GetFirstChild();
            int index = 0;
            for (; node != null; node = node.GetNextSibling()) {
                if (StringHelper.EqualsIgnoreCase(AtomCollectionClient.EntryElement, node.GetLocalName())) {
                    if (maxEntries == -1 || entries.Size() < maxEntries) {
                        entries.AppendEntry(new AtomEntry(node, Reader.rootNode, index, ""));
                    }
                }
                index++;
            }
            SetChanged(false);
        }

        /// <summary>	Retrieves the given URL and loads the reply. </summary>
        /// <param name="url">	the URL. </param>
        public void PassThrough(string url) {
            ApplyHeaders();
            base.SetContentType(contentType);
            this.Get(url);
            feedData = this.GetResponseBytes();
            if (feedData != null && feedData.Length != 0) {
                this.LoadBytes(feedData);
            }
        }

        /// <summary>	Loads a feed or an entry from bytes, skipping a UTF-8 byte order mark. </summary>
        /// <param name="data">	byte array. </param>
        protected internal void LoadBytes(byte[] data) {
            this.Reset();
            feedData = data;
            if (ByteBuffer2.StartsWith(data, AtomCollectionClient.Utf8Bom)) {
                this.ParseFeedXml(Configuration.GetString(data, 3, data.Length - AtomCollectionClient.Utf8Bom.Length));
            } else {
                this.ParseFeedXml(Configuration.Decode(data));
            }
        }

        /// <summary>	Parses a feed or an entry from XML text. </summary>
        /// <param name="xml">	the XML. </param>
        private void ParseFeedXml(string xml) {
            SetChanged(false);
            Reader.WriteRaw(xml);
            Reader.ExpectXPath("/");
            namespaces = Reader.GetNamespaceList();
            if (Reader.GetValueText().Equals(AtomCollectionClient.EntryElement)) {
                Reader.ExpectXPath("/entry");
                entries = new EntryList(Reader.rootNode);
                entries.AppendEntry(new AtomEntry(Reader.rootNode, Reader.rootNode, 0, ""));
            } else {
                try {
                    Reader.ExpectXPath("/feed");
                } catch (Exception) {
                    throw new PgpException("Invalid feed: feed element not found.");
                }
                feed.SetRoot(Reader.rootNode);
                entries = new EntryList(Reader.rootNode);
                XmlNode node = Reader.rootNode.GetFirstChild();
                int index = 0;
                for (; node != null; node = node.GetNextSibling()) {
                    if (StringHelper.EqualsIgnoreCase(AtomCollectionClient.EntryElement, node.GetLocalName())) {
                        if (maxEntries == -1 || entries.Size() < maxEntries) {
                            entries.AppendEntry(new AtomEntry(node, Reader.rootNode, index, ""));
                        }
                    }
                    index++;
                }
            }
            SetChanged(false);
        }

        /// <summary>	Adds the Atom namespace declaration unless it is already present. </summary>
        private void EnsureAtomNamespace() {
            for (int i = 0; i < namespaces.Size(); i++) {
                if (AtomCollectionClient.AtomNamespace.Equals(((XmlNamespace) namespaces.Get(i)).GetValue()) || AtomCollectionClient.XmlnsPrefix.Equals(((XmlNamespace) namespaces.Get(i)).GetPrefix())) {
                    return;
                }
            }
            namespaces.Add(new XmlNamespace(AtomCollectionClient.AtomNamespace, AtomCollectionClient.XmlnsPrefix));
        }

        /// <summary>	Builds the feed document from the namespaces and the feed properties. </summary>
        private void BuildFeed() {
            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<feed");
            EnsureAtomNamespace();
            for (int i = 0; i < namespaces.Size(); i++) {
                XmlNamespace declaration = (XmlNamespace) namespaces.Get(i);
                buffer.Append(" xmlns");
                if (declaration.GetPrefix().Length > 0 && !declaration.GetPrefix().Equals(AtomCollectionClient.XmlnsPrefix)) {
                    buffer.Append(":");
                    buffer.Append(declaration.GetPrefix());
                }
                buffer.Append("=\"");
                buffer.Append(declaration.GetValue());
                buffer.Append("\"");
            }
            buffer.Append(">");
            feed.WriteFeed(buffer);
            buffer.Append("\r\n</feed>");
            feedData = buffer.ToArray();
            SetChanged(false);
        }

        /// <summary>	Forwards a connection state change to the sink. </summary>
        public override void OnConnectionStateChanged(int code, string text) {
            if (sink != null) {
                sink.RaiseHeaderEvent(code, text);
            }
        }

        /// <summary>	Forwards a connection message to the sink. </summary>
        public override void OnConnectionMessage(string host, int port, string text, string extra) {
            if (sink != null) {
                sink.RaiseStatusEvent(host, port, text);
            }
        }

        /// <summary>	Forwards the end of a disconnection to the sink. </summary>
        public override void OnDisconnectionComplete(int code, string text) {
            base.OnDisconnectionComplete(code, text);
            if (sink != null) {
                sink.RaiseMessageEvent(code, text);
            }
        }

        /// <summary>	Forwards the start of a transfer to the sink. </summary>
        public override void ForwardLimit(int direction) {
            if (sink != null) {
                sink.RaiseCodeEvent(direction);
            }
        }

        /// <summary>	Forwards a received data block with its progress to the sink. </summary>
        public override void OnDataBlock(int direction, long count, byte[] data) {
            if (sink != null) {
                sink.RaiseBlockEvent(direction, count, ProgressTrackers[direction].ComputePercent(count), data);
            }
        }

        /// <summary>	Forwards the end of a transfer to the sink. </summary>
        public override void ForwardCount(int direction) {
            if (sink != null) {
                sink.RaiseProgressEvent(direction);
            }
        }

        /// <summary>	Forwards an error to the sink. </summary>
        public override void WriteTokenCode(int code, string text) {
            if (sink != null) {
                sink.RaiseErrorEvent(code, text);
            }
        }

        /// <summary>	Forwards a received header to the sink. </summary>
        public override void ReportPair(string name, string value) {
            if (sink != null) {
                sink.RaiseLogEvent(name, value);
            }
        }

        /// <summary>	Forwards a redirect to the sink. </summary>
        public override void RaiseRedirect(string location, bool[] accept) {
            if (sink != null) {
                sink.RaiseFlagsEvent(location, accept);
            }
        }

        /// <summary>	Forwards a received cookie to the sink. </summary>
        public override void RaiseCookieReceived(string name, string value, string expires, string domain, string path, bool secure) {
            if (sink != null) {
                sink.RaiseDetailsEvent(name, value, expires, domain, path, secure);
            }
        }

        /// <summary>	Forwards the response status line to the sink. </summary>
        public override void RaiseStatusLine(string version, int code, string description) {
            if (sink != null) {
                sink.RaiseNumberEvent(version, code, description);
            }
        }

        /// <summary>	Forwards a log entry to the sink. </summary>
        public override void ForwardTriple(int level, string message, string type) {
            if (sink != null) {
                sink.RaiseDataEvent(level, message, type);
            }
        }

        /// <summary> UTF-8 byte order mark. </summary>
        private static byte[] Utf8Bom = new byte[] {239, 187, 191};

        /// <summary> The atom namespace. </summary>
        private const string AtomNamespace = "http://www.w3.org/2005/Atom";

        /// <summary> Xml namespace </summary>
        private static string XmlnsPrefix = "xmlns";

        /// <summary> Name of the entry element. </summary>
        private const string EntryElement = "entry";
    }
}
