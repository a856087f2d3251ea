/*
 * Two classes live here: a WebDAV multistatus reader that drives a DavClient from XML parser
 * callbacks, and a WebSocket client built on an HTTP request client. The reader tracks its depth
 * with parseState (multistatus, response, propstat, prop) and counts ignored nesting in skipDepth.
 * In listing mode it gathers a fixed set of DAV properties per propstat and passes them to
 * AddResource; otherwise it records each property's raw XML in DavNamedProperty entries and stamps
 * them with the propstat status. The WebSocket client does the upgrade handshake through the base
 * request, then moves connectionState through 0 (connecting), 1 (open), 2 (closing) and 3
 * (closed). It decodes incoming frames in OnDataReceived and forwards events to an IDataWriter2
 * owner, while bytes the base cannot send at once wait in pendingOutput and go out ahead of later
 * frames.
 */
using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// Parses a WebDAV multistatus response.
	/// </summary>
	internal sealed class DavMultiStatusParser : XmlStreamParser
	{
		/// <summary>
		/// parseState values. Each recognised element moves the parser one level down, and its end
		/// tag moves it back up. The switch labels below use these names and also the bare numbers
		/// 0, 1 and 4 for the same states.
		/// </summary>
		private const int StateInitial = 0;
		private const int StateMultiStatus = 1;
		private const int StateResponse = 2;     //In <response>
		
		private const int StatePropStat = 3;    //In <propstat>
		private const int StateProp = 4;    //In <prop>
		
		/// <summary>
		/// Set when a DAV:collection element closes as a direct child of a property element in
		/// listing mode, for example inside resourcetype. It is cleared after every propstat.
		/// </summary>
		private bool isCollection = false;
		
		private DavClient      client;
		private int    parseState;
		/// <summary>
		/// Outside prop this counts open elements being ignored. Inside prop, 0 means directly
		/// under prop, 1 means inside a property element, and 2 or more means deeper.
		/// </summary>
		private int    skipDepth;
		
		/// <summary>
		/// Target of OnText and OnCData. Every start tag resets it to null, so text is gathered
		/// only between a recognised element's start tag and the next start tag.
		/// </summary>
		private TextBuffer2 currentText = null;
		
		/// <summary>
		/// Raw markup capture for non-listing mode. WriteText appends to each of these buffers
		/// while it is non-null.
		/// </summary>
		private TextBuffer2 propertyXml = null;
		private ByteBuffer2 responseXml = null;
		
		/// <summary>
		/// Values for the current response and propstat. In listing mode the end of a propstat
		/// hands them to AddResource, and then the property buffers are replaced.
		/// </summary>
		private TextBuffer2 href = new TextBuffer2();
		private TextBuffer2 status = new TextBuffer2();
		private TextBuffer2 responseDescription = new TextBuffer2();
		private TextBuffer2 displayName = new TextBuffer2();
		private TextBuffer2 contentLanguage = new TextBuffer2();
		private TextBuffer2 contentLength = new TextBuffer2();
		private TextBuffer2 contentType = new TextBuffer2();
		private TextBuffer2 lastModified = new TextBuffer2();
		
		/// <summary>
		/// Client property count when the current propstat began, so the status can be applied only
		/// to properties added inside it; -1 when no propstat is open.
		/// </summary>
		private int propertyStartIndex = -1;
		/// <summary>
		/// Parallel lists of the namespace declarations in scope: the prefix at index i belongs to
		/// the URI at the same index.
		/// </summary>
		private ObjectList namespacePrefixes = new ObjectList();
		private ObjectList namespaceUris = new ObjectList();
		
		/// <summary>
		/// Snapshot of the attributes of the element last passed through BuildNamespaceAttributes.
		/// It is read when a property ends in non-listing mode.
		/// </summary>
		private ObjectList elementAttributes = new ObjectList();

		/// <summary>
		/// Initialize a new instance of this class.
		/// </summary>
		internal DavMultiStatusParser(DavClient client, Object context) : base(null, context)
		{
			this.client = client;
			this.SetBuildDom(false);
			this.SetNestingFlag(true);
		}
		
		public override void WriteText(String text)
		{
			// Null or empty text returns without reaching base.WriteText.
			if (text == null || text.Length == 0)
			{
				return;
			}
			// Each character goes to every active capture buffer, so while a property is open
			// inside a response its text lands in both propertyXml and responseXml. Then
			// base.WriteText is called once per character with StringHelper.Substring(text, i, i +
			// 1).
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (this.propertyXml != null)
				{
					this.propertyXml.AppendChar(c);
				}
				if (this.responseXml != null)
				{
					this.responseXml.AppendByte(c);
				}
				base.WriteText(StringHelper.Substring(text, i, i + 1));
			}
		}
		
		public override void CloseOpenElement()
		{
			base.CloseOpenElement();
			// After the base closes the element, parseState returns to 0, so the next document
			// must again start with DAV:multistatus.
			this.parseState = 0;
		}
		
		private String BuildNamespaceAttributes()
		{
			// Builds the attribute text for a captured start tag. Each in-scope prefix/URI pair is
			// written as prefix="uri", then each attribute of the current element as
			// localName="value".
			TextBuffer2 result = new TextBuffer2();
			for (int i = 0; i < this.namespacePrefixes.GetCount(); i++)
			{
				try
				{
					// Any exception from one declaration is ignored, so the remaining pairs are
					// still written.
					result.AppendText("").AppendText((String) this.namespacePrefixes.Get(i)).AppendText("=\"").AppendText((String) this.namespaceUris.Get(i)).AppendText("\"");
				}
				catch (System.Exception)
				{
				}
			}
			// attributeList is inherited and holds the attributes of the element now being
			// started.
			for (int j = 0; j < this.attributeList.GetCount(); j++)
			{
				XmlAttribute attribute = (XmlAttribute) this.attributeList.Get(j);
				try
				{
					result.AppendText(attribute.GetLocalName()).AppendText("=\"").AppendText(attribute.GetValue()).AppendText("\"");
				}
				catch (PgpException ex)
				{
					// A PgpException for one attribute is passed to ReportError, and the loop goes
					// on with the next attribute.
					this.ReportError(ex);
				}
			}
			// The clone keeps this element's attributes for OnEndTag, which builds the property's
			// token from them when the property closes.
			this.elementAttributes = (ObjectList)this.attributeList.Clone();
			return result.ToText();
		}

		public override void OnStartTag(String namespaceUri, String localName, String qualifiedName, bool isEmpty)
		{
			this.currentText = null;
			// Inside an ignored subtree above prop, only the depth is counted. Inside prop (state
			// 4), the case-4 branch does its own counting.
			if (this.skipDepth > 0 && this.parseState != 4)
			{
				this.skipDepth++;
				return;
			}
			// Names are matched as URI plus local name. For example, namespace "DAV:" and local
			// name "multistatus" give "DAV:multistatus", whatever prefix the document uses.
			String name = namespaceUri + localName;
			switch (this.parseState)
			{
				case 0:
					// Any other root element is skipped with its whole subtree, and parseState
					// stays 0.
					if (name.Equals("DAV:multistatus"))
					{
						this.parseState = 1;
					}
					else
					{
						this.skipDepth++;
					}
					return;
				
				case 1:
					if (name.Equals("DAV:response"))
					{
						this.parseState = StateResponse;
						// Each response starts fresh href and responseXml buffers. The response's
						// own start tag, with the declarations and attributes in scope, is written
						// first so that responseXml holds a self-contained fragment.
						this.client.GetDelay();
						this.responseXml = new ByteBuffer2();
						this.href = new TextBuffer2();
						this.responseXml.Append("<").Append(qualifiedName).Append(this.BuildNamespaceAttributes()).Append(">");
					}
					else
					{
						this.skipDepth++;
					}
					return;
				
				case StateResponse:
					if (name.Equals("DAV:href"))
					{
						this.currentText = this.href;
					}
					else if (name.Equals("DAV:propstat"))
					{
						// Entering propstat records where this propstat's properties will start in
						// the client list and gives the status line a fresh buffer.
						this.parseState = StatePropStat;
						this.propertyStartIndex = this.client.GetPropertyCount();
						this.status = new TextBuffer2();
						return;
					}
					// DAV:href also falls through to here: it counts as a skipped element, so its
					// end tag only decrements skipDepth, while currentText still gathers its text.
					// Unknown children of a response are skipped the same way.
					this.skipDepth++;
					return;
				
				case StatePropStat:
					if (name.Equals("DAV:status"))
					{
						// As with href, DAV:status and DAV:responsedescription fall through to the
						// skipDepth increment below and are collected through currentText.
						this.currentText = this.status;
					}
					else if (name.Equals("DAV:prop"))
					{
						// prop is entered without incrementing skipDepth, so 0 in state 4 marks
						// the direct children of prop, that is, the property elements.
						this.parseState = 4;
						return;
					}
					else if (name.Equals("DAV:responsedescription"))
					{
						this.currentText = this.responseDescription;
					}
					this.skipDepth++;
					return;

				case 4:
					// Only a direct child of prop starts a property. Deeper elements just deepen
					// skipDepth.
					if (this.skipDepth == 0)
					{
						// In listing mode, the five known DAV properties and any element whose
						// local name (of any namespace) is in queriedPropertyNames get a fresh
						// text buffer. The end tag decides where that buffer is stored.
						if (this.client.isListing)
						{
							if (name.Equals("DAV:displayname"))
							{
								this.currentText = new TextBuffer2();
							}
							else if (name.Equals("DAV:getcontentlanguage"))
							{
								this.currentText = new TextBuffer2();
							}
							else if (name.Equals("DAV:getcontentlength"))
							{
								this.currentText = new TextBuffer2();
							}
							else if (name.Equals("DAV:getcontenttype"))
							{
								this.currentText = new TextBuffer2();
							}
							else if (name.Equals("DAV:getlastmodified"))
							{
								this.currentText = new TextBuffer2();
							}
							else if (this.client.queriedPropertyNames.IndexOf(localName) >= 0)
							{
								this.currentText = new TextBuffer2();
							}
						}
						else
						{
							// In non-listing mode, the property's start tag is written into
							// propertyXml with its namespace and attribute text, closed as "/>"
							// when the element is empty.
							this.propertyXml = new TextBuffer2();
							this.propertyXml.AppendText("<").AppendText(qualifiedName).AppendText(this.BuildNamespaceAttributes()).AppendText(isEmpty ? "/>" : ">");
						}
					}
					// Incrementing after the check makes skipDepth 1 for the inside of the
					// property element.
					this.skipDepth++;
					return;
			}
		}
		
		public override void OnEndTag(String namespaceUri, String localName, String qualifiedName, bool isEmpty)
		{
			// This mirrors OnStartTag: ends inside an ignored subtree above prop only unwind the
			// depth.
			if (this.skipDepth > 0 && this.parseState != 4)
			{
				this.skipDepth--;
				return;
			}
			switch (this.parseState)
			{
				case 0:
					return;
				
				case 1:
					// The end of multistatus returns to the initial state.
					this.parseState = 0;
					return;
				
				case StateResponse:
					// At the end of a response in non-listing mode, the href and the captured
					// response markup go to OnNamedAction. Both buffers are then nulled, so
					// WriteText stops capturing into responseXml.
					this.parseState = 1;
					if (!this.client.isListing)
					{
						this.client.OnNamedAction(this.href.ToText(), this.responseXml.ToText());
					}
					this.href = null;
					this.responseXml = null;
					return;
				
				case StatePropStat:
					this.parseState = StateResponse;
					if (this.client.isListing)
					{
						// AddResource is called once per propstat with the enclosing response's
						// href, so a response carrying two propstats produces two calls.
						this.client.AddResource(this.href.ToText(), this.displayName.ToText(), this.contentLanguage.ToText(), this.contentLength.ToText(), this.contentType.ToText(), this.lastModified.ToText(), this.isCollection);
					}
					else
					{
						try
						{
							// Example: if the status token is 404 in "HTTP/1.1 404 Not Found" and
							// a responsedescription "gone" was read, statusMessage becomes "Not
							// Found: gone". For code 200 the description is never appended.
							String statusCode = this.ParseStatusCode(this.status.ToText());
							String statusMessage = this.ParseStatusMessage(this.status.ToText());
							if (!statusCode.Equals("200") && this.responseDescription.Length > 0)
							{
								statusMessage = statusMessage + ": " + this.responseDescription.ToText();
							}
							// Every property added between the propstat's start and now gets
							// statusMessage through SetHref. This is skipped when no status text
							// was read.
							if (this.propertyStartIndex > -1 && this.status.Length > 0)
							{
								for (int i = this.propertyStartIndex; i < this.client.GetPropertyCount(); i++)
								{
									this.client.GetProperty(i).SetHref(statusMessage);
								}
							}
						}
						catch (PgpException)
						{
						}
					}
					// Per-propstat values are replaced with empty buffers so the next propstat
					// does not inherit them.
					this.displayName = new TextBuffer2();
					this.contentLanguage = new TextBuffer2();
					this.contentLength = new TextBuffer2();
					this.contentType = new TextBuffer2();
					this.lastModified = new TextBuffer2();
					this.isCollection = false;
					if (this.client.queriedPropertyNames.Count() > 0 && this.client.isListing)
					{
						this.client.GetDelay();
					}
					this.propertyStartIndex = -1;
					this.status = new TextBuffer2();
					return;

				case 4:
					// skipDepth 0 on an end tag in state 4 can only be </prop>, so the parser
					// steps back to propstat.
					if (this.skipDepth == 0)
					{
						this.parseState = StatePropStat;
					}
					else
					{
						this.skipDepth--;
						// Reaching 0 after the decrement means a property element itself has
						// closed, so its collected value is stored now.
						if (this.skipDepth == 0)
						{
							String name = namespaceUri + localName;
							try
							{
								if (this.client.isListing)
								{
									// Listing mode keeps the buffer reference for the known
									// properties, and AddResource reads it when the propstat ends.
									if (name.Equals("DAV:displayname"))
									{
										this.displayName = this.currentText;
									}
									else if (name.Equals("DAV:getcontentlanguage"))
									{
										this.contentLanguage = this.currentText;
									}
									else if (name.Equals("DAV:getcontentlength"))
									{
										this.contentLength = this.currentText;
									}
									else if (name.Equals("DAV:getcontenttype"))
									{
										this.contentType = this.currentText;
									}
									else if (name.Equals("DAV:getlastmodified"))
									{
										this.lastModified = this.currentText;
									}
									else if (this.client.queriedPropertyNames.IndexOf(localName) >= 0)
									{
										// A queried custom property becomes a new client entry at
										// index count, filled in after SetDelay(count + 1). A null
										// currentText, for example after a child element reset it,
										// gives an empty owner value.
										int count = this.client.GetPropertyCount();
										this.client.SetDelay(count + 1);
										DavNamedProperty property = this.client.GetProperty(count);
										property.SetName(localName);
										property.SetNamespaceUri(namespaceUri);
										property.SetOwner((this.currentText == null ? "" : this.currentText.ToText()));
									}
								}
								else
								{
									// Non-listing mode also appends a new entry, at index
									// GetPropertyCount(), and fills it from the captured markup.
									int index = this.client.GetPropertyCount();
									this.client.SetDelay(index + 1);
									DavNamedProperty property = this.client.GetProperty(index);
									String attributes = "";
									// The snapshot of the start tag's attributes becomes the token
									// text. For example, attributes a:x="1" and b:y="2" give
									// a:x="1" b:y="2".
									for (int k = 0; k < this.elementAttributes.GetCount();k++)
									{
										if (k > 0)
										{
											attributes += " ";
										}
										XmlAttribute attribute = (XmlAttribute)elementAttributes.Get(k);
										attributes += attribute.GetPrefix() + ":" + attribute.GetLocalName() + "=\"" + attribute.GetValue() + "\"";
									}
									// The snapshot is cleared so a later property without
									// attributes does not reuse these.
									this.elementAttributes.Clear();
									// The prefix is the part of the qualified name before the
									// first colon, for example "D" from "D:getetag", or "" when
									// there is no colon.
									String prefix = (qualifiedName.IndexOf(":", StringComparison.Ordinal) >= 0 ? StringHelper.Substring(qualifiedName, 0, qualifiedName.IndexOf(":", StringComparison.Ordinal)) : "");
									property.SetToken(attributes);
									property.SetName(localName);
									// The namespace is resolved from the client-wide list that
									// OnNamespace fills, not from the local in-scope lists.
									property.SetNamespaceUri(this.FindNamespaceUri(prefix));
									String xml = this.propertyXml.ToText();
									// The owner value is the text between the first '>' and the
									// last '<'. For "<D:foo a=\"1\">bar</D:foo>" that is "bar".
									// For a lone "<D:foo/>" the last '<' is at 0, so no owner is
									// set.
									int start = xml.IndexOf(">", StringComparison.Ordinal) + 1;
									int end = xml.LastIndexOf("<", StringComparison.Ordinal);
									if (start > 0 && end > start)
									{
										property.SetOwner(StringHelper.Substring(xml, start, end));
									}
									// Nulling the buffer stops WriteText from appending to this
									// property.
									this.propertyXml = null;
								}
							}
							catch (PgpException)
							{
							}
						}
						else if (this.skipDepth == 1)
						{
							// A skipDepth of 1 after the decrement means a direct child of the
							// property closed. In <resourcetype><collection/></resourcetype>,
							// collection is opened at depth 2 and its end brings the depth back to
							// 1.
							if (this.client.isListing && (namespaceUri + localName).Equals("DAV:collection"))
							{
								this.isCollection = true;
							}
						}
					}
					return;
			}
		}

		public override void OnEntity(String entityName, TextBuffer2 output)
		{
			// output is emptied first, so an empty result afterwards means the entity was not
			// resolved.
			output.SetLength(0);
			if (entityName.Equals("lt"))
			{
				output.AppendText("<");
			}
			else if (entityName.Equals("gt"))
			{
				output.AppendText(">");
			}
			else if (entityName.Equals("amp"))
			{
				output.AppendText("&");
			}
			else if (entityName.Equals("apos"))
			{
				output.AppendText("'");
			}
			else if (entityName.Equals("quot"))
			{
				output.AppendText("\"");
			}
			else if (entityName.StartsWith("#", StringComparison.Ordinal))
			{
				try
				{
					// Only decimal references resolve: "#65" parses to 65 and appends 'A'. "#x41"
					// makes int.Parse throw, and the reference is kept as literal text below.
					char c = (char) int.Parse(StringHelper.Substring(entityName, 1));
					output.AppendChar(c);
				}
				catch(System.Exception)
				{
				}
			}
			if (output.Length == 0)
			{
				// Unresolved entities are kept as written. For example, "nbsp" yields "&nbsp;".
				output.AppendText("&" + entityName + ";");
			}
		}
		
		private String FindNamespaceUri(String prefix)
		{
			// Returns the URI of the first entry in the client's namespace list with this prefix,
			// or "" when none matches.
			for (int i = 0; i < this.client.IsWindowsPlatform().GetCount(); i++)
			{
				XmlNamespace ns = (XmlNamespace) this.client.IsWindowsPlatform().Get(i);
				if (ns.GetPrefix().Equals(prefix))
				{
					return ns.GetValue();
				}
			}
			return "";
		}

		protected internal String ParseStatusCode(String statusLine)
		{
			// Returns the second token PathQuery yields from the status line. If tokenizing fails,
			// the result is "200", which counts as success in OnEndTag.
			PathQuery tokenizer = new PathQuery(statusLine);
			try
			{
				tokenizer.NextToken();
				return tokenizer.NextToken();
			}
			catch(System.Exception)
			{
				return "200";
			}
		}
		
		protected internal String ParseStatusMessage(String statusLine)
		{
			PathQuery tokenizer = new PathQuery(statusLine);
			try
			{
				tokenizer.NextToken();
				String code = tokenizer.NextToken();
				// The message is whatever follows the first occurrence of the code plus one
				// separator character. For code "404" in "HTTP/1.1 404 Not Found", the index is 9,
				// so start = 9 + 3 + 1 = 13, giving "Not Found".
				int start = statusLine.IndexOf(code, StringComparison.Ordinal) + code.Length + 1;
				if (start < statusLine.Length)
				{
					return StringHelper.Substring(statusLine, start);
				}
				// "OK" is returned when nothing follows the code, and also on any exception.
				return "OK";
			}
			catch(System.Exception)
			{
				return "OK";
			}
		}
		
		public override void OnNamespace(String prefix, String uri)
		{
			// The client-wide list keeps one entry per URI, with the prefix first seen for it. The
			// local lists follow the declarations currently in scope.
			ObjectList namespaces = this.client.IsWindowsPlatform();
			bool found = false;
			for (int i = 0; i < namespaces.GetCount(); i++)
			{
				if (((XmlNamespace)namespaces.Get(i)).GetValue().Equals(uri))
				{
					found = true;
				}
			}
			if (found == false)
			{
				this.client.IsWindowsPlatform().Add(new XmlNamespace(uri, prefix));
			}
			int index = this.namespacePrefixes.IndexOf(prefix);
			if (index < 0)
			{
				this.namespacePrefixes.AddItem(prefix);
				this.namespaceUris.AddItem(uri);
			}
			else
			{
				// Redeclaring a prefix already in scope replaces its URI in place instead of
				// adding a second entry.
				this.namespaceUris.Set(uri, index);
			}
		}
		
		public override void OnNamespaceEnd(String prefix)
		{
			// When a prefix goes out of scope, its entry is removed from both parallel lists
			// together so their indexes stay aligned.
			int index = this.namespacePrefixes.IndexOf(prefix);
			if (index > -1)
			{
				this.namespacePrefixes.RemoveIndex(index);
				this.namespaceUris.RemoveIndex(index);
			}
		}
		
		public override void OnText(String text)
		{
			// Text is kept only while a recognised element has set currentText.
			if (this.currentText != null)
			{
				this.currentText.AppendText(text);
			}
		}
		public override void OnCData(String sectionType, String text)
		{
			if (this.currentText != null)
			{
				// Only sections of type "CDATA" count as text. Other section types are dropped.
				if (sectionType.Equals("CDATA"))
				{
					this.currentText.AppendText(text);
				}
			}
		}
	}

    /// <summary>
    /// Events go to eventSink only when the owner passed to the constructor implements
    /// IDataWriter2. Otherwise the Report calls are skipped.
    /// </summary>
    internal class WebSocketClient : HttpRequestClient
    {
        /// <summary>
        /// Seconds to wait for the peer's close reply when no general timeout is configured.
        /// </summary>
        private const int DefaultDisconnectTimeout = 60;
        private IDataWriter2 eventSink;
        /// <summary>
        /// 0 picks text or binary per call from the data, 1 forces text, 2 forces binary, and
        /// SendFrames uses any other value directly as the opcode.
        /// </summary>
        private int frameMode;
        /// <summary>
        /// Held by SendFrame so that only one frame, with its fragments, is written at a time.
        /// </summary>
        private bool isSending = false;
        private ByteStream2 messageSink;
        /// <summary>
        /// When false, OnDataReceived hands on each piece of an incomplete frame as it arrives.
        /// When true, it waits for the complete frame.
        /// </summary>
        private bool bufferMessage;
        /// <summary>
        /// Bytes of the caller's data framed by the latest send. GetPendingCount returns it, and
        /// SendFrames also uses it as the read offset into the data.
        /// </summary>
        private int bytesSent;
        /// <summary>
        /// When messageLength is above 0, the non-blocking SendFrames path splits sends into one
        /// logical message of that many bytes, tracking progress in messageOffset.
        /// </summary>
        private int messageLength;
        private int messageOffset;
        /// <summary>
        /// Set on connect and after a send stalls with error 135. OnRequestComplete then calls
        /// ReportEnd once and clears it.
        /// </summary>
        private bool notifyReadyToSend;
        public bool useKeepAlive;
        /// <summary>
        /// 0 connecting, 1 open, 2 closing, 3 closed; a new client starts closed.
        /// </summary>
        protected internal int connectionState = 3;
        private String origin = "";
        private String protocol = "";
        private int maxFrameSize = 131072;
        private WebSocketFrame incomingFrame = new WebSocketFrame();
        private ByteBuffer2 receiveBuffer = new ByteBuffer2();
        /// <summary>
        /// Payload of the last pong received. IsReady compares it with the ping it sent.
        /// </summary>
        private byte[] pongPayload = SecurityProvider.EmptyBytes;
        private int closeStatusCode = 1000;
        private String closeStatusDescription = WebSocketFrame.GetCloseReason(1000);
        /// <summary>
        /// -1 means no code was configured, so Disconnect falls back to 1000. A configured value is
        /// used once and then reset.
        /// </summary>
        private int disconnectStatusCode = -1;
        private String disconnectStatusDescription = "";
        /// <summary>
        /// The key sent in the latest handshake request, needed to check the server's
        /// Sec-WebSocket-Accept value.
        /// </summary>
        private String handshakeKey = "";
        private int disconnectTimeout = DefaultDisconnectTimeout;
        /// <summary>
        /// Encoded frame bytes not yet accepted by base.SendRaw. They are sent before any new frame
        /// so the byte order on the wire is preserved.
        /// </summary>
        private TextBuffer pendingOutput = new TextBuffer();

        public WebSocketClient(Object owner, Object context)
            : base(owner, context)
        {
            if (owner is IDataWriter2)
            {
                this.eventSink = (IDataWriter2)owner;
            }
            this.InitializeState();
        }
        private void InitializeState()
        {
            // Called from the constructor and from Reset, so a reset client returns to the closed
            // state with default limits, an empty buffer and no queued output.
            this.connectionState = 3;
            this.frameMode = 0;
            this.origin = "";
            this.protocol = "";
            this.maxFrameSize = 131072;
            this.incomingFrame.Reset();
            this.receiveBuffer.Clear();
            this.pendingOutput.Clear();
            this.isSending = false;
            this.closeStatusCode = 1000;
            this.closeStatusDescription = WebSocketFrame.GetCloseReason(1000);
            this.disconnectStatusCode = -1;
            this.disconnectStatusDescription = "";
            this.handshakeKey = "";
            this.messageSink = null;
            this.bufferMessage = false;
            this.bytesSent = 0;
            this.disconnectTimeout = DefaultDisconnectTimeout;
            this.messageLength = 0;
            this.messageOffset = 0;
            this.SetFollowRedirects(1);
            this.DefaultScheme = this.HttpScheme = "WS";
            this.HttpsScheme = "WSS";
            this.SetTcpKeepAlive(true);
        }
        public override bool IsConnected()
        {
            // While connecting, the base connection alone decides. Afterwards the WebSocket must
            // also be open, so a connection that is closing reports false.
            if (this.connectionState == 0)
            {
                return base.IsConnected();
            }
            return base.IsConnected() && this.connectionState == 1;
        }
        public override void ConnectInternal(bool connect)
        {
            if (connect)
            {
                if (this.connectionState == 1)
                    throw new PgpException(104, "Already connected. If you want to rtorlelix, close the current connection first.");

                this.bytesSent = 0;
                this.connectionState = 0;
                this.notifyReadyToSend = true;
                this.SetFollowRedirects(1);
                // The HTTP upgrade request is made with the headers from AppendCustomHeaders, and
                // then the status line is read.
                this.StartRequest(1);
                int statusCode = HttpStatusParser.ParseValue(this.GetStatusCode(this.GetStatusLine()));
                String statusText = this.GetStatusMessage(this.GetStatusLine());
                if (statusCode == 101)
                {
                    // A 101 status whose headers fail ValidateHandshake is answered with a close
                    // frame carrying 1002, and the state becomes closing.
                    if (!this.ValidateHandshake())
                    {
                        statusCode = 1002;
                        statusText = WebSocketFrame.GetCloseReason(1002);
                        this.WriteTokenCode(4003, "Invalid handshake packet.");
                        this.OnConnectionMessage("Websocket connection broken.", statusCode, statusText, "");
                        this.SendFrame(WebSocketFrame.CreateClose(13, statusCode, statusText, true));
                        this.connectionState = 2;
                        return;
                    }
                    // The state is set to open before the empty OnDataReceived call. That call
                    // then decodes any frame bytes buffered alongside the handshake response
                    // instead of passing them to the HTTP handling.
                    this.SetReadMode(false, this.GetMaxLineLength());
                    this.OnConnectionMessage("Websocket connection complete.", 0, "OK", "");
                    this.connectionState = 1;
                    this.OnConnectComplete(0, "OK");
                    this.OnDataReceived(SecurityProvider.EmptyBytes, false);
                    this.SetSendEnabled(true);
                    this.OnRequestComplete();
                    return;
                }
                // Any status other than 101 leaves the client closed and reports the status
                // through OnConnectionMessage.
                this.connectionState = 3;
                this.OnConnectionMessage("Websocket connection broken.", statusCode, statusText, "");
                return;
            }
            // Disconnecting a client that is closed or already closing does nothing.
            if (this.connectionState == 3 || this.connectionState == 2)
            {
                return;
            }
            try
            {
                // A disconnect that arrives during connecting waits until the handshake leaves
                // state 0.
                while (this.connectionState == 0)
                {
                    this.UpdateDelayClock();
                }
                if (this.connectionState == 1)
                {
                    this.connectionState = 2;
                    // Example: with DisconnectStatusCode set to 4000 and no description, the close
                    // frame carries 4000 with GetCloseReason(4000). The values are reset, so the
                    // next disconnect uses 1000 again.
                    this.closeStatusCode = this.disconnectStatusCode > -1 ? this.disconnectStatusCode : 1000;
                    this.closeStatusDescription = (IsEmpty(this.disconnectStatusDescription) ? WebSocketFrame.GetCloseReason(this.closeStatusCode) : this.disconnectStatusDescription);
                    this.disconnectStatusCode = -1;
                    this.disconnectStatusDescription = "";
                    try
                    {
                        this.SendFrame(WebSocketFrame.CreateClose(13, this.closeStatusCode, this.closeStatusDescription, true));
                    }
                    catch (PgpException ex)
                    {
                        // A failure sending the close frame is rethrown as error 4002. The outer
                        // finally still marks the client closed.
                        throw new PgpException(4002, ex.GetErrorMessage());
                    }
                }
                int previousTimeout = this.GetTimeoutSeconds();
                // The disconnect timeout applies only when no general timeout is set, and the
                // previous value is restored in the finally block.
                bool useDisconnectTimeout = (previousTimeout == 0 && this.disconnectTimeout > 0);
                if (useDisconnectTimeout)
                {
                    this.SetTimeoutSeconds(this.disconnectTimeout);
                    ((ExpectSession)this).StartTimeoutClock();
                }
                try
                {
                    // The wait ends when OnDataReceived handles the peer's close reply and sets
                    // state 3, or when the base connection drops.
                    while (base.IsConnected() && this.connectionState == 2)
                    {
                        this.UpdateDelayClock();
                        this.ThrowPendingErrors();
                    }
                    return;
                }
                finally
                {
                    if (useDisconnectTimeout)
                    {
                        this.SetTimeoutSeconds(previousTimeout);
                    }
                }
            }
            finally
            {
                this.connectionState = 3;
            }
        }
        public int GetSynchronizeEvents()
        {
            return this.frameMode;
        }
        public void SetFrameMode(int mode)
        {
            this.frameMode = mode;
        }
        public override void SendRaw(byte[] data, int offset, int length)
        {
            // Data given to SendRaw is wrapped in WebSocket frames with options 5. Unframed writes
            // go through base.SendRaw.
            this.SendFrames(data, offset, length, 5);
        }
        public void SendFrames(byte[] data, int offset, int length, int options)
        {
            // Null or empty data returns silently, while sending on a connection that is not open
            // throws 1117.
            if (data == null || data.Length == 0)
            {
                return;
            }
            if (this.connectionState != 1)
            {
                throw new PgpException(1117, "Action impossible while not connected.");
            }
            lock (SyncLock)
            {
                int opcode = 2;
                switch (this.frameMode)
                {
                    case 0:
                        // In mode 0, data that passes IsValidText goes out as a text frame (opcode
                        // 1) and anything else as binary (opcode 2).
                        if (WebSocketFrame.IsValidText(data, offset, length))
                        {
                            opcode = 1;
                        }
                        else
                        {
                            opcode = 2;
                        }
                        break;
                    case 1:
                        opcode = 1;
                        break;
                    case 2:
                        opcode = 2;
                        break;
                    default:
                        opcode = this.frameMode;
                        break;
                }
                this.bytesSent = 0;
                // With a timeout set, a single frame is built with maxFrameSize as its limit, and
                // SendFrame writes it together with every fragment it reports.
                if (this.GetTimeoutSeconds() > 0)
                {
                    WebSocketFrame frame = new WebSocketFrame(13, opcode, true, data, offset, length, this.maxFrameSize, options);
                    this.SendFrame(frame);
                    this.bytesSent = length;
                    return;
                }
                // Otherwise the data is cut into chunks of at most maxFrameSize, each queued
                // through QueueAndFlush. When messageLength is set, a chunk is also cut at the
                // message's end.
                do
                {
                    int chunkLength = System.Math.Min(length, this.maxFrameSize);
                    if (this.messageLength > this.messageOffset)
                    {
                        int remaining = this.messageLength - this.messageOffset;
                        if (remaining < chunkLength)
                        {
                            chunkLength = remaining;
                        }
                    }
                    // Once part of a message has gone out (messageOffset above 0), later chunks
                    // use opcode 0, the continuation opcode.
                    WebSocketFrame chunkFrame = new WebSocketFrame(13, this.messageOffset > 0 ? 0 : opcode, true, data, this.bytesSent + offset, chunkLength, -1, options);

                    this.bytesSent += chunkLength;
                    length -= chunkLength;
                    // Example: with messageLength 10, sending 4 bytes gives a non-final frame and
                    // offset 4. Then sending 6 bytes gives a continuation frame; the offset
                    // reaches 10, the modulo resets it to 0, and that frame is final.
                    if (this.messageLength > 0)
                    {
                        chunkFrame.SetFinal(false);
                        this.messageOffset += chunkLength;
                        if (this.messageOffset >= this.messageLength)
                        {
                            this.messageOffset %= this.messageLength;
                            chunkFrame.SetFinal(true);
                        }
                    }
                    byte[] frameBytes = chunkFrame.Encode();
                    this.QueueAndFlush(frameBytes, 0, frameBytes.Length);
                } while (length > 0);
                // OnRequestComplete flushes anything still queued and may report readiness to the
                // sink.
                this.OnRequestComplete();
            }
        }
        public String AttachCurrentThread()
        {
            // origin is sent in the Origin header of the next handshake, and protocol in
            // Sec-WebSocket-Protocol.
            return this.origin;
        }
        public void ParseInt(String origin)
        {
            this.origin = origin;
        }
        public String GetActiveThread()
        {
            return this.protocol;
        }
        public void SetProtocolName(String protocol)
        {
            this.protocol = protocol;
        }
        public override int GetPendingCount()
        {
            return this.bytesSent;
        }
        public void ConnectTo(String url)
        {
            this.LogMessage("Connecting to: " + url, "Info");
            this.SetUrl(url);
            // The URL is set before ConnectInternal(true) starts the handshake.
            this.ConnectInternal(true);
        }
        public override void Disconnect()
        {
            this.ConnectInternal(false);
        }
        public void SetServerCaKey(String text)
        {
            // Empty text returns silently. Otherwise the text is sent as one text frame (opcode 1)
            // limited to maxFrameSize, and bytesSent becomes its byte length.
            if (IsEmpty(text))
            {
                return;
            }
            if (this.connectionState != 1)
            {
                throw new PgpException(1117, "Action impossible while not connected.");
            }
            this.bytesSent = 0;
            byte[] data = StringHelper.ToByteArray(text);
            this.SendFrame(new WebSocketFrame(13, 1, true, data, 0, data.Length, this.maxFrameSize));
            this.bytesSent = data.Length;
        }
        public override void SetMessageSink(ByteStream2 sink)
        {
            this.messageSink = sink;
        }
        public void IsReady()
        {
            if (this.connectionState != 1)
            {
                throw new PgpException(1117, "Action impossible while not connected.");
            }
            // Sends a ping (opcode 9) with four random bytes after clearing pongPayload, so an
            // earlier pong cannot end the wait. The loop runs until OnDataReceived records a pong
            // with the same bytes.
            byte[] payload = Ixvazo.CryptoUtilities.GenerateRandomBytes(4);
            this.pongPayload = SecurityProvider.EmptyBytes;
            this.SendFrame(new WebSocketFrame(13, 9, false, payload, 0, payload.Length, -1));
            while (!ByteBuffer2.AreEqual(payload, this.pongPayload))
            {
                this.UpdateDelayClock();
            }
        }
        public override void Reset()
        {
            base.Reset();
            this.InitializeState();
        }
        protected internal override String ApplyConfigProperty(ConfigProperty property)
        {
            // For every name here, a valueless property reads the current value. Otherwise the
            // value is stored and "" is returned. StatusLine, TransferredData and URL are
            // read-only, so setting them does nothing.
            if (property.IsNamed("StatusLine"))
            {
                if (property.IsValueless())
                {
                    return this.GetStatusLine();
                }
            }
            else if (property.IsNamed("TransferredData"))
            {
                if (property.IsValueless())
                {
                    return StringHelper.GetString(this.GetResponseBytes());
                }
            }
            else if (property.IsNamed("MaxFrameSize"))
            {
                if (property.IsValueless())
                {
                    return System.Convert.ToString(this.maxFrameSize);
                }
                this.maxFrameSize = property.GetIntValue();
            }
            else if (property.IsNamed("DisconnectStatusCode"))
            {
                if (property.IsValueless())
                {
                    return System.Convert.ToString(this.disconnectStatusCode);
                }
                this.disconnectStatusCode = property.GetIntValue();
            }
            else if (property.IsNamed("DisconnectStatusDescription"))
            {
                if (property.IsValueless())
                {
                    return this.disconnectStatusDescription;
                }
                this.disconnectStatusDescription = property.GetRawValue();
            }
            else if (property.IsNamed("BufferMessage"))
            {
                if (property.IsValueless())
                {
                    return System.Convert.ToString(this.bufferMessage);
                }
                this.bufferMessage = property.GetBooleanValue();
            }
            else if (property.IsNamed("URL"))
            {
                if (property.IsValueless())
                {
                    return this.GetRequestUrl() ?? "";
                }
            }
            else if (property.IsNamed("DisconnectTimeout"))
            {
                if (property.IsValueless())
                {
                    return System.Convert.ToString(this.disconnectTimeout);
                }
                this.disconnectTimeout = property.GetIntValue();
            }
            else if (property.IsNamed("MessageLength"))
            {
                if (property.IsValueless())
                {
                    return System.Convert.ToString(this.messageLength);
                }
                // Setting MessageLength also starts a new logical message at offset 0.
                this.messageLength = property.GetIntValue();
                this.messageOffset = 0;
            }
            else
            {
                // Names not handled here go to the base client.
                return base.ApplyConfigProperty(property);
            }
            return "";
        }
        protected internal override void ResetTransferState()
        {
            base.ResetTransferState();
        }
        protected internal override void AppendCustomHeaders(TextBuffer2 headers)
        {
            // Adds the upgrade headers. The Connection header also lists Keep-Alive when
            // useKeepAlive is set.
            headers.AppendText("Upgrade: websocket").AppendText("\r\n");
            if (this.useKeepAlive)
            {
                headers.AppendText("Connection: Upgrade,Keep-Alive").AppendText("\r\n");
            }
            else
            {
                headers.AppendText("Connection: Upgrade").AppendText("\r\n");
            }
            // Each handshake gets a fresh key from 16 random bytes, encoded in base64.
            // ValidateHandshake needs this same value afterwards.
            this.handshakeKey = StringHelper.ToBase64(Ixvazo.CryptoUtilities.GenerateRandomBytes(16));
            headers.AppendText("Sec-WebSocket-Key: " + this.handshakeKey).AppendText("\r\n");
            headers.AppendText("Sec-WebSocket-Version: " + System.Convert.ToString(13)).AppendText("\r\n");
            if (!IsEmpty(this.protocol))
            {
                headers.AppendText("Sec-WebSocket-Protocol: " + this.protocol).AppendText("\r\n");
            }
            // Without a configured origin, the header carries the literal text "null".
            headers.AppendText("Origin: " + (IsEmpty(this.origin) ? "null" : this.origin)).AppendText("\r\n");
        }
        public override void OnDataReceived(byte[] data, bool endOfLine)
        {
            try
            {
                switch (this.connectionState)
                {
                    case 0:
                        // During the handshake, once ResponseState is 3 incoming bytes are kept in
                        // receiveBuffer, with line ends restored as CRLF, for decoding as frames
                        // after the upgrade.
                        if (this.ResponseState == 3)
                        {
                            this.receiveBuffer.Append(data);
                            if (endOfLine)
                            {
                                this.receiveBuffer.Append(SecurityProvider.CrLfBytes);
                            }
                        }
                        else
                        {
                            base.OnDataReceived(data, endOfLine);
                        }
                        break;
                    case 1:
                    case 2:
                        // While open or closing, bytes are appended and complete or partial frames
                        // are decoded from the front of the buffer. The bytes each decode consumes
                        // are removed.
                        this.receiveBuffer.Append(data);
                        int consumed = 0;
                        do
                        {
                            consumed = this.incomingFrame.Decode(this.receiveBuffer.ToByteArray(), 0);
                            this.receiveBuffer.Remove(0, consumed);
                            // A frame that is neither complete nor holding new data needs more
                            // bytes, so decoding stops until the next call.
                            if (!this.incomingFrame.IsComplete() && !this.incomingFrame.HasData())
                            {
                                break;
                            }
                            if (this.incomingFrame.IsComplete() || !this.bufferMessage)
                            {
                                int opcode = this.incomingFrame.GetOpcode();
                                switch (opcode)
                                {
                                    case 8:
                                        // A close frame received while closing is the reply to our
                                        // own close. It ends the wait in ConnectInternal by
                                        // setting state 3.
                                        if (this.connectionState == 2)
                                        {
                                            this.OnDisconnected(this.closeStatusCode, this.closeStatusDescription);
                                            this.connectionState = 3;
                                            this.SetConnected(false, false);
                                        }
                                        else
                                        {
                                            // A close started by the server: the status code comes
                                            // from the first two payload bytes, and the remaining
                                            // bytes go into closeStatusDescription through
                                            // StringHelper.kj. An empty description falls back to
                                            // the standard reason for the code.
                                            this.connectionState = 2;
                                            this.closeStatusCode = 1000;
                                            this.closeStatusDescription = WebSocketFrame.GetCloseReason(this.closeStatusCode);
                                            byte[] closePayload = this.incomingFrame.GetData();
                                            if (closePayload != null && closePayload.Length != 0)
                                            {
                                                this.closeStatusCode = (int)WebSocketFrame.ReadLength(closePayload, 0, 2);
                                                this.closeStatusDescription = StringHelper.kj(closePayload, 2, closePayload.Length - 2);
                                                if (IsEmpty(this.closeStatusDescription))
                                                {
                                                    this.closeStatusDescription = WebSocketFrame.GetCloseReason(this.closeStatusCode);
                                                }
                                            }
                                            try
                                            {
                                                // The close is answered with 1000, and send errors
                                                // are ignored so the finally block still reports the
                                                // disconnect and marks the client closed.
                                                this.SendFrame(WebSocketFrame.CreateClose(13, 1000, WebSocketFrame.GetCloseReason(1000), true));
                                            }
                                            catch (System.Exception)
                                            {
                                            }
                                            finally
                                            {
                                                this.OnDisconnected(this.closeStatusCode, this.closeStatusDescription);
                                                this.connectionState = 3;
                                                this.SetConnected(false, false);
                                            }
                                        }
                                        break;
                                    case 9:
                                        // A ping is answered with a pong (opcode 10) carrying the
                                        // same payload.
                                        byte[] pingPayload = this.incomingFrame.GetData();
                                        this.SendFrame(new WebSocketFrame(13, 10, true, pingPayload, 0, pingPayload.Length, -1));
                                        break;
                                    default:
                                        byte[] payload = null;
                                        // A complete frame delivers its whole payload, and an
                                        // incomplete one delivers only its latest piece.
                                        if (this.incomingFrame.IsComplete())
                                        {
                                            payload = this.incomingFrame.GetData();
                                        }
                                        else
                                        {
                                            payload = this.incomingFrame.GetLastData();
                                        }
                                        // Payloads other than pongs also go to messageSink, and
                                        // sink errors are stored with SetLastException so decoding
                                        // goes on. A pong's payload is kept for IsReady.
                                        if (this.incomingFrame.GetOpcode() != 10)
                                        {
                                            try
                                            {
                                                if (this.messageSink != null)
                                                {
                                                    this.messageSink.kG(payload);
                                                }
                                            }
                                            catch (System.Exception sinkError)
                                            {
                                                this.SetLastException(sinkError);
                                            }
                                        }
                                        else
                                        {
                                            this.pongPayload = StringHelper.Copy(payload);
                                        }
                                        int frameOpcode = this.incomingFrame.GetOpcode();
                                        bool isFinal = this.incomingFrame.IsComplete();
                                        // Every data and pong frame, complete or partial, is
                                        // reported through OnMessageReceived with isFinal showing
                                        // completion.
                                        this.OnMessageReceived(frameOpcode, payload, isFinal);
                                        break;
                                }
                                // A finished frame is reset for the next one. A partial frame only
                                // has its delivered payload cleared, so later bytes continue the
                                // same frame.
                                if (this.incomingFrame.IsComplete())
                                {
                                    this.incomingFrame.Reset();
                                }
                                else
                                {
                                    this.incomingFrame.ClearPayload();
                                }
                            }
                            // The loop stops when decode consumes nothing or the buffer is empty.
                            if (consumed <= 0)
                            {
                                break;
                            }
                        } while (this.receiveBuffer.GetLength() > 0);
                        break;
                    default:
                        base.OnDataReceived(data, endOfLine);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // Errors are not thrown from here. They are stored through SetLastException, with
                // non-PgpException errors wrapped first.
                this.SetLastException(ex is PgpException ? (PgpException)ex : new PgpException(ex));
            }
        }
        public override void ConnectFromStreamInternal(ByteStream2 stream, bool closeStream)
        {
            // Streams data as a sequence of frames. This needs an open connection and either a
            // blocking transport or a timeout.
            if (this.connectionState != 1)
            {
                throw new PgpException(1117, "Action impossible while not connected.");
            }
            try
            {
                if (!this.Transport.GetBlocking() && this.GetTimeoutSeconds() == 0)
                {
                    throw new PgpException(SecurityProvider.PlatformUnavailableError, "This operation cannot be performed in a non-blocking manner.");
                }
                byte[] buffer = new byte[this.maxFrameSize];
                int read = -1;
                int frameLength = 0;
                WebSocketFrame frame = null;
                int opcode = 2;
                int mode = this.frameMode;
                // Modes 0 and 2 give binary (opcode 2) and mode 1 gives text. Unlike SendFrames,
                // any other mode also stays binary.
                switch (mode)
                {
                    case 0:
                    case 2:
                        opcode = 2;
                        break;
                    case 1:
                        opcode = this.frameMode;
                        break;
                }
                this.bytesSent = 0;
                // One frame is always held back, so the last one can be marked final. Example:
                // reads of 100, 100 and 50 bytes give a non-final first frame of 100, a non-final
                // continuation of 100, and a final continuation of 50.
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (SyncLock)
                    {
                        if (frame != null)
                        {
                            frame.SetFinal(false);
                            this.SendFrame(frame);
                            this.bytesSent += frameLength;
                        }
                        frame = new WebSocketFrame(13, opcode, true, buffer, 0, read, -1);
                        frameLength = read;
                        opcode = 0;
                    }
                }
                if (frame != null)
                {
                    frame.SetFinal(true);
                    this.SendFrame(frame);
                    this.bytesSent += frameLength;
                }
                return;
            }
            catch (System.IO.IOException ex)
            {
                // Read failures become error 305 with the IOException's message.
                throw new PgpException(305, "Cannot read from stream: " + PgpException.GetMessage(ex));
            }
            finally
            {
                // IOExceptions raised in this step are ignored, so they do not replace an
                // exception already leaving the method.
                try
                {
                    if (closeStream && stream != null)
                    {
                        stream.ou();
                    }
                }
                catch (System.IO.IOException)
                {
                }
            }
        }
        public override void ForwardTriple(int code, String first, String second)
        {
            // This and the other Report forwarders below do nothing when the owner is not an
            // IDataWriter2.
            if (this.eventSink != null)
            {
                this.eventSink.ReportTriple(code, first, second);
            }
        }
        private void QueueAndFlush(byte[] data, int offset, int length)
        {
            // New bytes are queued behind anything still pending, and then the whole queue is
            // offered to the base in one send.
            if (data != null && length > 0)
            {
                this.pendingOutput.Append(StringHelper.CopyRange(data, offset, length));
            }
            if (this.pendingOutput.GetLength() > 0)
            {
                try
                {
                    byte[] pending = this.pendingOutput.GetBytes();
                    // base.SendRaw is used because the overridden SendRaw would frame these
                    // already encoded bytes a second time.
                    base.SendRaw(pending, 0, pending.Length);
                    this.pendingOutput.Clear();
                }
                catch (PgpException ex)
                {
                    // On error 135 the bytes the base reports as sent, through
                    // base.GetPendingCount, are dropped from the queue front. notifyReadyToSend is
                    // set, and the error is still rethrown to the caller.
                    if (ex.GetErrorCode() == 135)
                    {
                        int sent = base.GetPendingCount();
                        if (sent > 0)
                        {
                            this.pendingOutput.RemoveStart(sent);
                        }
                        this.notifyReadyToSend = true;
                    }
                    throw ex;
                }
            }
        }
        /// <summary>
        /// The checks are case-insensitive and each is a substring match. Upgrade must contain
        /// "websocket", Connection must contain "upgrade", and Sec-WebSocket-Accept must contain
        /// the value derived from handshakeKey.
        /// </summary>
        private bool ValidateHandshake()
        {
            TextAccumulator header = HeaderBlock.FindHeader(RequestHeaders, "Upgrade");
            if (header == null)
            {
                return false;
            }
            String value = header.GetContent().ToLower(global::System.Globalization.CultureInfo.InvariantCulture);
            if (value.IndexOf("websocket", StringComparison.Ordinal) < 0)
            {
                return false;
            }
            header = HeaderBlock.FindHeader(RequestHeaders, "Connection");
            if (header == null)
            {
                return false;
            }
            value = header.GetContent().ToLower(global::System.Globalization.CultureInfo.InvariantCulture);
            if (value.IndexOf("upgrade", StringComparison.Ordinal) < 0)
            {
                return false;
            }
            // The key is joined with the fixed GUID defined by the WebSocket standard, passed
            // through StringHelper.Encode(7, ...), and base64-encoded for comparison.
            byte[] expected = StringHelper.GetBytes(this.handshakeKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11");
            expected = StringHelper.Encode(7, expected);
            header = HeaderBlock.FindHeader(RequestHeaders, "Sec-WebSocket-Accept");
            if (header == null)
            {
                return false;
            }
            value = header.GetContent().ToLower(global::System.Globalization.CultureInfo.InvariantCulture);
            if (value.IndexOf(StringHelper.ToBase64(expected).ToLower(global::System.Globalization.CultureInfo.InvariantCulture), StringComparison.Ordinal) < 0)
            {
                return false;
            }
            // A returned protocol must appear inside the requested protocol text. For example, a
            // request for "chat, superchat" with a reply of "chat" passes, and protocol becomes
            // "chat".
            header = HeaderBlock.FindHeader(RequestHeaders, "Sec-WebSocket-Protocol");
            if (header != null)
            {
                value = header.GetContent().ToLower(global::System.Globalization.CultureInfo.InvariantCulture);
                if (IsEmpty(this.protocol) || this.protocol.ToLower(global::System.Globalization.CultureInfo.InvariantCulture).IndexOf(value, StringComparison.Ordinal) < 0)
                {
                    return false;
                }
                this.protocol = header.GetContent();
            }
            return true;
        }
        private void SendFrame(WebSocketFrame frame)
        {
            if (frame == null)
            {
                return;
            }
            // Queued bytes are sent first, after waiting for IsSecurelyConnected, so this frame
            // cannot overtake them.
            if (this.pendingOutput.GetLength() > 0)
            {
                ((ExpectSession)this).StartTimeoutClock();
                while (!this.IsSecurelyConnected())
                {
                    this.UpdateDelayClock();
                }
                this.QueueAndFlush(null, 0, 0);
            }
            // Spins on UpdateDelayClock until this call holds the isSending flag, which keeps
            // frames from different threads from interleaving.
            while (true)
            {
                lock (SyncLock)
                {
                    if (!this.isSending)
                    {
                        this.isSending = true;
                        break;
                    }
                }
                this.UpdateDelayClock();
            }
            try
            {
                lock (SyncLock)
                {
                    try
                    {
                        // Any send failure marks the connection down and is rethrown as error
                        // 4001.
                        this.SendWithFlags(frame.Encode(), 1);
                    }
                    catch (System.Exception ex)
                    {
                        this.SetConnected(false, false);
                        String message = "Error sending packet: " + PgpException.GetMessage(ex);
                        throw new PgpException(ex, 4001, message);
                    }
                }
                // Fragments the frame reports are sent after its own encoded bytes, in index
                // order.
                for (int i = 0; i < frame.GetFragmentCount(); i++)
                {
                    lock (SyncLock)
                    {
                        try
                        {
                            this.SendWithFlags(frame.GetFragment(i).Encode(), 1);
                        }
                        catch (System.Exception ex)
                        {
                            this.SetConnected(false, false);
                            String message = "Error sending packet: " + PgpException.GetMessage(ex);
                            throw new PgpException(ex, 4001, message);
                        }
                    }
                }
            }
            finally
            {
                // The flag is released even when sending throws, so later frames are not blocked.
                this.isSending = false;
            }
        }
        public virtual void OnConnectComplete(int statusCode, String description)
        {
            this.LogMessage("WebSocket Connection Complete", "Info");
            if (this.eventSink != null)
            {
                this.eventSink.ReportStatus(statusCode, description);
            }
        }
        public override void OnConnectionMessage(String message, int statusCode, String description, String detail)
        {
            if (this.eventSink != null)
            {
                this.eventSink.ReportEntry(message, statusCode, description);
            }
        }
        public virtual void OnMessageReceived(int opcode, byte[] data, bool isFinal)
        {
            if (this.eventSink != null)
            {
                this.eventSink.ReportData(opcode, data, isFinal);
            }
        }
        public virtual void OnDisconnected(int statusCode, String description)
        {
            this.OnConnectionMessage("Websocket disconnected.", statusCode, description, "");
            this.LogMessage("WebSocket Connection Closed: " + description, "Info");
            if (this.eventSink != null)
            {
                this.eventSink.ReportCode(statusCode, description);
            }
        }
        public override void OnDisconnectionComplete(int code, String description)
        {
            // If the base connection ends while closing, the stored close code is reported. If it
            // ends while open or connecting, 1001 is reported. If the client is already closed,
            // nothing is reported a second time.
            if (this.connectionState == 2)
            {
                this.OnDisconnected(this.closeStatusCode, this.closeStatusDescription);
            }
            else if (this.connectionState != 3)
            {
                this.OnDisconnected(1001, WebSocketFrame.GetCloseReason(1001));
            }
            this.connectionState = 3;
        }
        public override void WriteTokenCode(int code, String text)
        {
            if (this.eventSink != null)
            {
                this.eventSink.ReportWarning(code, text);
            }
        }
        public override void ReportPair(String name, String value)
        {
            if (this.eventSink != null)
            {
                this.eventSink.ReportPair(name, value);
            }
        }
        public override void OnRequestComplete()
        {
            // Only an open connection flushes the queue or reports readiness.
            if (this.connectionState != 1)
            {
                return;
            }
            lock (SyncLock)
            {
                if (this.pendingOutput != null && this.pendingOutput.GetLength() > 0)
                {
                    try
                    {
                        this.QueueAndFlush(null, 0, 0);
                    }
                    catch (PgpException ex)
                    {
                        // When the flush stalls again with error 135, the method returns without
                        // ReportEnd, so readiness is reported only after a later flush empties the
                        // queue.
                        if (ex.GetErrorCode() == 135)
                        {
                            return;
                        }
                        throw ex;
                    }
                }
            }
            // ReportEnd fires once per setting of notifyReadyToSend: after connecting, and after
            // each stalled send that has since been flushed.
            if (this.eventSink != null && this.notifyReadyToSend == true)
            {
                this.notifyReadyToSend = false;
                this.eventSink.ReportEnd();
            }
        }
        public override void RaiseRedirect(String location, bool [] accept)
        {
            if (this.eventSink != null)
            {
                this.eventSink.ReportFlags(location, accept);
            }
        }
        public override void RaiseCookieReceived(String name, String value, String expires, String domain, String path, bool secure)
        {
            if (this.eventSink != null)
            {
                this.eventSink.ReportRecord(name, value, expires, domain, path, secure);
            }
        }
        private static bool IsEmpty(String text)
        {
            return text == null || !(text.Length > 0);
        }
    }

}
