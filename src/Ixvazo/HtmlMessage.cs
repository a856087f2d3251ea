/*
 * Turns HTML from a string, a stream or a file into a MIME e-mail and sends it through the
 * MailSender base. ParseHtml reads the source and, in stream mode, feeds it to an XmlStreamParser
 * whose callbacks rebuild the HTML into htmlText, derive a plain-text copy in plainText, and
 * rewrite local image, stylesheet and background references to cid: links collected in images and
 * linkedFiles. IsPlatformSecurityEnabled then assembles a multipart/alternative body plus image,
 * attachment and linked-file parts into a temp file or memory. DoAction guards a send with
 * currentAction under SyncLock, builds the message unless it is already built, and clears that
 * flag after every send. The transport-event overrides forward to an optional IItemWriter sink.
 */
using System;
using System.Threading;
namespace Ixvazo
{
	internal class HtmlMessage : MailSender, ICommandReceiver
	{
		/// <summary>
		/// Control characters that RaiseListChanged writes into items[0] for the lt, gt, amp, nbsp
		/// and quot entities, so RaiseWarning and the attribute writer in RaiseStateChanged can
		/// tell an encoded character from literal text and write the entity back into the HTML.
		/// </summary>
		private const char LtMarker = '\x0001';
		private const char GtMarker = '\x0002';
		private const char AmpMarker = '\x0003';
		private const char NbspMarker = '\x0004';
		private const char QuotMarker = '\x0005';
		/// <summary>
		/// Values of currentAction and of the DoAction argument: 0 is idle, 1 is sending. Many
		/// index arguments in this class also use these constants simply as the numbers 0 and 1.
		/// </summary>
		private const int IdleAction = 0;
		private const int SendAction = 1;
		/// <summary>
		/// Nonzero while a send is running; DoAction reads and writes it only while holding
		/// SyncLock, and GetState2 exposes it.
		/// </summary>
		private int currentAction;
		private bool encodeAttachments;
		private bool htmlStreamMode;
		private bool inPre;
		private bool inStyle;
		/// <summary>
		/// Set once IsPlatformSecurityEnabled has written the MIME output; DoAction skips the build
		/// when it is set and clears it after every send, so the next send rebuilds.
		/// </summary>
		private bool messageBuilt;
		private bool convertImageDataToCid;
		private bool removeStyleContent;
		protected internal FilePath TempFile;
		/// <summary>
		/// Plain-text and HTML renderings built side by side by the parser callbacks; plainText
		/// also backs the overridden GetMessageText and SetMessageText.
		/// </summary>
		private TextBuffer2 plainText;
		private TextBuffer2 htmlText;
		private ByteStream2 htmlSource;
		private XmlStreamParser parser;
		private IItemWriter eventSink;
		private bool useTempFile = true;
		private string baseUrl = "";
		/// <summary>
		/// Embedded images, attachments and linked files such as stylesheets; each entry becomes
		/// one MIME part after the body part.
		/// </summary>
		private ObjectList images = new ObjectList();
		private ObjectList linkedFiles = new ObjectList();
		private ObjectList attachments = new ObjectList();
		/// <summary>
		/// Headers of the top-level MIME entity from the last build, appended by GetExtraHeaders.
		/// </summary>
		private string mimeHeaders = "";
		private string currentDirectory = "";
		private string htmlFile = "";
		private string htmlString = "";
		private string tempFilePath = "";
		/// <summary>
		/// Transfer-encoding code applied to the plain and HTML body parts; settable through
		/// MessageTextEncoding.
		/// </summary>
		private int messageTextEncoding = 1;
		/// <summary>
		/// When non-empty, replaces the automatic multipart/related or multipart/mixed outer
		/// content type.
		/// </summary>
		private string outerContentType = "";
		/// <summary>
		/// The listener becomes the event sink only if it implements IItemWriter; it is passed to
		/// the base either way.
		/// </summary>
		public HtmlMessage(object listener, object owner) : base(listener, owner)
		{
			if (listener is IItemWriter)
			{
				eventSink = (IItemWriter)listener;
			}
			Initialize();
		}
		/// <summary>
		/// Returns every field to its default and creates a new parser, so calling it drops loaded
		/// HTML, images, linked files and attachments as well as any partly parsed document; Reset
		/// relies on this.
		/// </summary>
		private void Initialize()
		{
			currentAction = IdleAction;
			useTempFile = true;
			encodeAttachments = false;
			htmlStreamMode = false;
			inPre = false;
			inStyle = false;
			messageBuilt = false;
			baseUrl = "";
			images = new ObjectList();
			linkedFiles = new ObjectList();
			attachments = new ObjectList();
			TempFile = null;
			plainText = null;
			htmlText = null;
			mimeHeaders = "";
			currentDirectory = "";
			htmlFile = "";
			htmlString = "";
			tempFilePath = "";
			messageTextEncoding = 1;
			removeStyleContent = false;
			outerContentType = "";
			htmlSource = null;
			parser = null;
			plainText = new TextBuffer2();
			htmlText = new TextBuffer2();
			parser = new XmlStreamParser(this, SyncLock);
			parser.ApplyConfig("HTMLComments=true");
			parser.ApplyConfig("ValidateLessThanSign=false");
		}
		public override void Reset()
		{
			Initialize();
		}
		public override void DisposeManaged(bool n)
		{
			if (parser != null)
			{
				parser.Dispose();
			}
			base.DisposeManaged(n);
		}
		/// <summary>
		/// A new sink that is not an IItemWriter leaves the previous eventSink in place while the
		/// base still receives it.
		/// </summary>
		public override void AttachSink(object n)
		{
			if (n is IItemWriter)
			{
				eventSink = (IItemWriter)n;
			}
			base.AttachSink(n);
		}
		public override void Send()
		{
			DoAction(SendAction);
		}
		public override void Interrupt()
		{
			DoAction(IdleAction);
		}
		public override int GetState2()
		{
			return currentAction;
		}
		public override string GetExtraHeaders()
		{
			return base.GetExtraHeaders() + mimeHeaders;
		}
		/// <summary>
		/// Returns the temp-file path set through ApplyConfig or the TempFilePath property.
		/// </summary>
		public string GetSyncLock()
		{
			return tempFilePath;
		}
		/// <summary>
		/// Stores the path after StringHelper.NormalizePath; FilePath.CreateTempFile uses it when a
		/// build writes to a temp file.
		/// </summary>
		public void ApplyConfig(string n)
		{
			tempFilePath = StringHelper.NormalizePath(n);
		}
		public string GetSynchronizeEvents()
		{
			return outerContentType;
		}
		/// <summary>
		/// Sets outerContentType; an empty string restores the automatic choice.
		/// </summary>
		public void SendQueuedFiles(string n)
		{
			outerContentType = n;
		}
		public bool GetRecordFile()
		{
			return useTempFile;
		}
		public void SetFlagBit(bool n)
		{
			useTempFile = n;
		}
		/// <summary>
		/// The build checks this rather than useTempFile at every point where temp-file and memory
		/// output differ, so an override changes all of them together.
		/// </summary>
		protected internal virtual bool ShouldUseTempFile()
		{
			return useTempFile;
		}
		/// <summary>
		/// Serializes the message. With no HTML and nothing to attach, the plain text becomes the
		/// body directly. Otherwise the MIME output goes to a temp file or a memory stream, its
		/// headers are kept in mimeHeaders, and the base message text becomes a short preamble;
		/// from memory the bytes are appended to that text, from a temp file SetLocalPath points
		/// the sender at it.
		/// </summary>
		protected internal void IsPlatformSecurityEnabled()
		{
			ByteStream2 n = null;
			try
			{
				if (ShouldUseTempFile())
				{
					// The temp file is created in tempFilePath; DoAction deletes it after the
					// send.
					TempFile = FilePath.CreateTempFile(tempFilePath);
					try
					{
						n = new BufferedStream(new FileOutputStream(TempFile));
					}
					catch (System.IO.IOException)
					{
						throw new PgpException(306, "Error creating temporary file.");
					}
				}
				else
				{
					n = new MemoryOutputStream();
				}
				MimeDocument aa = null;
				MimeDocument ab = new MimeDocument(null, SyncLock);
				// One part for the body plus one per image, attachment and linked file. Example: 2
				// images, 1 attachment and 1 stylesheet give 5 parts, filled in that order at
				// indexes 0 to 4.
				int ac = 1 + images.GetCount() + attachments.GetCount() + linkedFiles.GetCount();
				// Nothing to attach and no HTML: the plain text is sent as an ordinary body with
				// no MIME structure.
				if (ac == 1 && htmlText.Length == 0)
				{
					// base. is needed because this class's SetMessageText override writes to
					// plainText instead of the outgoing body.
					base.SetMessageText(plainText.ToText());
					SetExtraHeadersRaw(GetExtraHeaders());
				}
				else
				{
					ab.ApplyConfig("MaxParts=" + ac.ToString() + System.Convert.ToString(3));
					// The outer document gets exactly ac empty parts so the code below can address
					// them by index; attachments later replace their placeholder outright.
					ab.GetParts().Clear();
					for (int ae = 0; ae < ac; ae++)
					{
						ab.GetParts().Add(new MimePart2());
					}
					// With HTML, a two-part multipart/alternative entity holds the plain text at
					// index 0 and the HTML at index 1, both tagged with the configured charset
					// when one is set.
					if (htmlText.Length > 0)
					{
						aa = new MimeDocument(null, SyncLock);
						aa.GetParts().Add(new MimePart2());
						aa.GetParts().Add(new MimePart2());
						aa.SetCharsetMode(((SecurityProvider)this).GetCharsetModeValue());
						aa.SetContentType("multipart/alternative");
						aa.SetPartRawBytes(IdleAction, Configuration.GetBytes(plainText.ToText()));
						aa.SetPartContentType(IdleAction, "text/plain");
						aa.SetPartEncodingCode(IdleAction, messageTextEncoding);
						aa.SetPartRawBytes(SendAction, Configuration.GetBytes(htmlText.ToText()));
						aa.SetPartEncodingCode(SendAction, messageTextEncoding);
						aa.SetPartContentType(SendAction, "text/html");
						string af = Configuration.GetCharset();
						if (af.Length > 0)
						{
							aa.SetPartCharset(IdleAction, "charset=\"" + af + "\"");
							aa.SetPartCharset(SendAction, "charset=\"" + af + "\"");
						}
						// With other parts present, the alternative entity is rendered and nested
						// as part 0 of the outer document with encoding code 4, using as media
						// type the GetCurrentName value that would otherwise become mimeHeaders;
						// without them it is the whole message and is written straight out.
						if (ac > SendAction)
						{
							aa.GetActiveThread();
							ab.SetPartRawBytes(IdleAction, aa.GetBody());
							ab.SetPartEncodingCode(IdleAction, 4);
							ab.SetPartMediaType(IdleAction, aa.GetCurrentName());
						}
						else
						{
							aa.WriteToStream(n);
							mimeHeaders = aa.GetCurrentName();
							base.SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n");
							if (ShouldUseTempFile())
							{
								SetLocalPath(TempFile.GetPath());
							}
						}
					}
					else
					{
						// Without HTML the plain text alone fills part 0.
						if (ac > SendAction)
						{
							if (Configuration.GetCharset().Length != IdleAction)
							{
								ab.SetPartCharset(IdleAction, "charset=\"" + Configuration.GetCharset() + "\"");
							}
							ab.SetPartRawBytes(IdleAction, plainText == null ? SecurityProvider.EmptyBytes : Configuration.GetBytes(plainText.ToText()));
							ab.SetPartContentType(IdleAction, "text/plain");
							ab.SetPartEncodingCode(IdleAction, messageTextEncoding);
						}
						else
						{
							base.SetMessageText(plainText.ToText());
						}
					}
					if (ac > SendAction)
					{
						// Outer type: an explicit OuterMimeContentType wins, then
						// multipart/related when there are images, else multipart/mixed.
						if (outerContentType.Length > IdleAction)
						{
							ab.SetContentType(outerContentType);
						}
						else if (images.GetCount() > IdleAction)
						{
							ab.SetContentType("multipart/related");
						}
						else
						{
							ab.SetContentType("multipart/mixed");
						}
						// Next free part index; it advances through images, then attachments, then
						// linked files.
						int ag = SendAction;
						for (int ah = IdleAction; ah < images.GetCount(); ah++)
						{
							string ai = GetImage(ah).GetString();
							ai = ResolvePath(ai);
							byte[] aj = GetImage(ah).GetBytes();
							// Images that carry bytes, such as those from ConvertDataUriToCid, are
							// embedded with their own media type; the rest are read from a file
							// resolved against currentDirectory, which must exist or error 303 is
							// thrown.
							if (aj != null && aj.Length > IdleAction)
							{
								ab.SetPartRawBytes(ag, ((ByteContent)images.Get(ah)).GetBytes());
								ab.SetPartContentType(ag, GetImage(ah).GetContentType());
							}
							else
							{
								EnsureFileExists(ai);
								ab.SetPartFileName(ag, ai);
							}
							string ak = GetImage(ah).GetContentId();
							// The Content-ID goes in angle brackets, matching the cid: links
							// written into the HTML without them.
							ab.SetPartName(ag, "<" + ak + ">");
							ab.SetPartTransferEncoding(ag, "inline");
							ag++;
						}
						// The bound is the attachment count.
						for (int al = 0; al < IsWindowsPlatform(); al++)
						{
							ObjectList ay = ab.GetParts();
							MailAttachment am = (MailAttachment)attachments.Get(al);
							// With OverrideFilename on, each attachment's file name is replaced by
							// its GetFieldName value before it is placed.
							if (encodeAttachments)
							{
								am.SetFileName(am.GetFieldName());
							}
							ay.Set(am, ag);
							ag++;
						}
						// Linked files come from LINK HREF and non-image BODY BACKGROUND
						// references; like file images they must exist after path resolution.
						for (int an = IdleAction; an < linkedFiles.GetCount(); an++)
						{
							string ao = GetLinkedFileName(an);
							string ap = GetLinkedFileId(an, ao);
							ao = ResolvePath(ao);
							EnsureFileExists(ao);
							ab.SetPartFileName(ag, ao);
							ab.SetPartName(ag, "<" + ap + ">");
							ab.SetPartEncodingCode(ag, 2);
							string aq = "";
							// The extension runs from the last dot, so 'a.min.css' yields '.css';
							// the comparison is case-sensitive, so '.CSS' takes the generic branch
							// with encoding code 2.
							if (ao.LastIndexOf(".", StringComparison.Ordinal) >= 0)
							{
								aq = StringHelper.Substring(ao, ao.LastIndexOf(".", StringComparison.Ordinal));
							}
							if (aq.Equals(".css"))
							{
								ab.SetPartEncodingCode(ag, SendAction);
								ab.SetPartContentType(ag, "text/css");
							}
							else
							{
								ab.SetPartEncodingCode(ag, 2);
								ab.SetPartContentType(ag, GetLinkedFileContentType(an));
							}
							ag++;
						}
						ab.WriteToStream(n);
						mimeHeaders = ab.GetCurrentName();
						base.SetMessageText("\r\nThis is a message encoded in MIME format.\r\n\r\n");
						if (ShouldUseTempFile())
						{
							SetLocalPath(TempFile.GetPath());
						}
					}
				}
				// In memory mode the serialized MIME follows the preamble inside the message text
				// itself.
				if (!ShouldUseTempFile())
				{
					base.SetMessageText(base.GetMessageText() + StringHelper.GetString(((MemoryOutputStream)n).ToArray()));
				}
				messageBuilt = true;
			}
			finally
			{
				// Close errors are swallowed so they cannot replace an exception already leaving
				// the try block.
				if (n != null)
				{
					try
					{
						n.ou();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}
		/// <summary>
		/// 0 raises an interrupt, 1 runs a send, other values do nothing. The busy check and state
		/// change happen under SyncLock, but the lock is released for the build and transfer, so
		/// currentAction rather than the lock keeps a second send out, which fails with error 166.
		/// </summary>
		private void DoAction(int n)
		{
			if (n == IdleAction)
			{
				RaiseInterrupt();
				return;
			}
			if (n != SendAction)
			{
				return;
			}
			object aa = SyncLock;
			bool ab = false;
			try
			{
				System.Threading.Monitor.Enter(aa, ref ab);
				if (currentAction != IdleAction)
				{
					throw new PgpException(166, "Busy performing current action.");
				}
				ResetSession();
				currentAction = n;
			}
			finally
			{
				if (ab)
				{
					System.Threading.Monitor.Exit(aa);
				}
			}
			try
			{
				// A message built beforehand by a direct call to IsPlatformSecurityEnabled is sent
				// as it is.
				if (!messageBuilt)
				{
					this.IsPlatformSecurityEnabled();
				}
				RunAction(MailSender.ActionSend);
			}
			finally
			{
				// Cleanup runs whether or not the send failed: the flag is cleared, the temp file
				// deleted (a failed delete is reported as error 304, not thrown), and the state
				// returns to idle under the lock before ThrowPendingErrors runs.
				messageBuilt = false;
				if (TempFile != null)
				{
					try
					{
						TempFile.Delete();
					}
					catch (Exception)
					{
						ReportError(new PgpException(304, "Could not delete temporary file \"" + TempFile.GetName() + "\"."));
					}
					TempFile = null;
				}
				aa = SyncLock;
				ab = false;
				try
				{
					System.Threading.Monitor.Enter(aa, ref ab);
					currentAction = IdleAction;
					RestorePreviousThread();
					ThrowPendingErrors();
				}
				finally
				{
					if (ab)
					{
						System.Threading.Monitor.Exit(aa);
					}
				}
			}
		}
		/// <summary>
		/// The stale MIME headers are dropped too, so GetExtraHeaders does not add them to the next
		/// message.
		/// </summary>
		protected internal override void ResetMessage()
		{
			if (attachments != null)
			{
				attachments.Clear();
			}
			base.ResetMessage();
			mimeHeaders = "";
		}
		/// <summary>
		/// A property without a value reads the setting back as a string; one with a value sets it
		/// and yields an empty string. AttachmentType and AttachmentEncoding use the property's
		/// index to pick an attachment, and unknown names go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty n)
		{
			if (n.IsNamed("CurrentDirectory"))
			{
				if (n.IsValueless())
				{
					return GetCurrentDirectory();
				}
				SetCurrentDirectory(n.GetRawValue());
			}
			else if (n.IsNamed("TempFilePath"))
			{
				if (n.IsValueless())
				{
					return GetSyncLock();
				}
				ApplyConfig(n.GetRawValue());
			}
			else if (n.IsNamed("OuterMimeContentType"))
			{
				if (n.IsValueless())
				{
					return GetSynchronizeEvents();
				}
				SendQueuedFiles(n.GetRawValue());
			}
			else if (n.IsNamed("OverrideFilename"))
			{
				if (n.IsValueless())
				{
					return CleanSession().ToString();
				}
				SetEncodeAttachments(n.GetBooleanValue());
			}
			else if (n.IsNamed("AttachmentType"))
			{
				int ab = n.GetIndex();
				if (n.IsValueless())
				{
					return ((MailAttachment)attachments.Get(ab)).GetMediaType();
				}
				((MailAttachment)attachments.Get(ab)).ParseContentType(n.GetRawValue());
			}
			else if (n.IsNamed("MessageTextEncoding"))
			{
				if (n.IsValueless())
				{
					return messageTextEncoding.ToString();
				}
				messageTextEncoding = n.GetIntValue();
			}
			else if (n.IsNamed("HTMLComments"))
			{
				// HTMLComments is handled entirely by the parser, both for reading and for
				// setting.
				return parser.ApplyConfigProperty(n);
			}
			else if (n.IsNamed("UseTempFile"))
			{
				if (n.IsValueless())
				{
					return GetRecordFile().ToString();
				}
				SetFlagBit(n.GetBooleanValue());
			}
			else if (n.IsNamed("AttachmentEncoding"))
			{
				int ac = n.GetIndex();
				if (n.IsValueless())
				{
					return ((MailAttachment)attachments.Get(ac)).GetEncodingIndex().ToString();
				}
				((MailAttachment)attachments.Get(ac)).SetEncodingIndex(n.GetIntValue());
			}
			else if (n.IsNamed("ConvertImgData2CID"))
			{
				if (n.IsValueless())
				{
					return convertImageDataToCid.ToString();
				}
				convertImageDataToCid = n.GetBooleanValue();
			}
			else if (n.IsNamed("RemoveStyleContent"))
			{
				if (n.IsValueless())
				{
					return removeStyleContent.ToString();
				}
				removeStyleContent = n.GetBooleanValue();
			}
			else
			{
				return base.ApplyConfigProperty(n);
			}
			return "";
		}
		/// <summary>
		/// Each of the three source setters reparses at once, so HtmlStreamMode must be set before
		/// the source for the parser to be used.
		/// </summary>
		public void SetMessageSource(ByteStream2 n)
		{
			htmlSource = n;
			ParseHtml();
		}
		private void EnsureFileExists(string n)
		{
			FilePath aa = new FilePath(n);
			if (!aa.Exists())
			{
				throw new PgpException(303, "File '" + n + "' does not exist.");
			}
		}
		public ObjectList GetAttachments()
		{
			return attachments;
		}
		/// <summary>
		/// Returns the attachment at the index, creating it first in an empty slot; an out-of-range
		/// index throws error 202.
		/// </summary>
		public MailAttachment SetState(int n)
		{
			EnsureAttachment(n);
			return (MailAttachment)attachments.Get(n);
		}
		internal void EnsureAttachment(int n)
		{
			if (n < IdleAction || n >= attachments.GetCount())
			{
				throw new PgpException(202, "Invalid AttachmentIndex.");
			}
			if (attachments.Get(n) == null)
			{
				attachments.Set(new MailAttachment(), n);
			}
		}
		public int IsWindowsPlatform()
		{
			return attachments.GetCount();
		}
		/// <summary>
		/// Negative counts are ignored.
		/// </summary>
		private void SetAttachmentCount(int n)
		{
			if (n >= IdleAction)
			{
				attachments.SetCount(n);
			}
		}
		public bool CleanSession()
		{
			return encodeAttachments;
		}
		public void SetEncodeAttachments(bool n)
		{
			encodeAttachments = n;
		}
		/// <summary>
		/// Grows the list by one slot and names the new last attachment; with 2 attachments already
		/// present, the new one is at index 2.
		/// </summary>
		public void AddAttachment(string n)
		{
			SetAttachmentCount(IsWindowsPlatform() + SendAction);
			SetState(IsWindowsPlatform() - SendAction).SetContentName(n);
		}
		private void ClearResources()
		{
			images.Clear();
			linkedFiles.Clear();
		}
		/// <summary>
		/// Rebuilds htmlText, plainText and the image and linked-file lists, keeping attachments. A
		/// non-empty htmlString takes precedence over htmlSource, and htmlFile, when set, is read
		/// afterwards and appended. In stream mode the characters go through the parser and its
		/// callbacks; otherwise they are copied into htmlText unchanged and plainText stays empty.
		/// </summary>
		private void ParseHtml()
		{
			ClearResources();
			plainText.SetLength(IdleAction);
			htmlText.SetLength(IdleAction);
			inPre = false;
			inStyle = false;
			baseUrl = "";
			parser.CloseOpenElement();
			parser.SetEncoding(GetEncodingName());
			System.IO.TextReader n;
			int aa;
			// Sources are read in 4096-character chunks.
			char[] ab = new char[4096];
			try
			{
				if (htmlString.Length > IdleAction || htmlSource != null)
				{
					if (htmlString.Length > IdleAction)
					{
						n = new System.IO.StringReader(htmlString);
					}
					else
					{
						n = DictionaryHelper.CreateTextReader(htmlSource, Configuration.GetCharset());
					}
					while ((aa = n.Read(ab, IdleAction, ab.Length)) > 0)
					{
						if (htmlStreamMode)
						{
							parser.WriteChars(ab, IdleAction, aa);
						}
						else
						{
							htmlText.AppendChars(ab, IdleAction, aa);
						}
					}
				}
				if (htmlFile.Length > IdleAction)
				{
					ByteStream2 ac = null;
					try
					{
						// The file stream is closed in finally even if reading fails; close errors
						// are ignored.
						ac = new DecodingStream(new FileInputStream(htmlFile));
						n = DictionaryHelper.CreateTextReader(ac, Configuration.GetCharset());
						while ((aa = n.Read(ab, IdleAction, ab.Length)) > 0)
						{
							if (htmlStreamMode)
							{
								parser.WriteChars(ab, IdleAction, aa);
							}
							else
							{
								htmlText.AppendChars(ab, IdleAction, aa);
							}
						}
					}
					finally
					{
						try
						{
							if (ac != null)
							{
								ac.ou();
							}
						}
						catch (Exception)
						{
						}
					}
				}
			}
			catch (System.IO.IOException)
			{
				// A read error from any source becomes error 305.
				throw new PgpException(305, "Cannot read file.");
			}
			parser.FinishDocument(false);
		}
		public ByteContent GetImage(int n)
		{
			SetDelay(n);
			return (ByteContent)images.Get(n);
		}
		/// <summary>
		/// Same range check and lazy creation as EnsureAttachment, for the images list.
		/// </summary>
		internal void SetDelay(int n)
		{
			if (n < IdleAction || n >= images.GetCount())
			{
				throw new PgpException(202, "Inavlid ImageIndex.");
			}
			if (images.Get(n) == null)
			{
				images.Set(new ByteContent(), n);
			}
		}
		public ObjectList GetDelay()
		{
			return images;
		}
		public string OpenRecordFile()
		{
			return htmlText.ToText();
		}
		public void SetServerCaKey(string n)
		{
			htmlString = n;
			ParseHtml();
		}
		public string GetCurrentDirectory()
		{
			return currentDirectory;
		}
		/// <summary>
		/// An empty directory is stored as '.'.
		/// </summary>
		public void SetCurrentDirectory(string n)
		{
			if (n.Equals(""))
			{
				n = ".";
			}
			currentDirectory = n;
		}
		/// <summary>
		/// Trims the path; a rooted path is returned unchanged, a relative one is joined to
		/// currentDirectory.
		/// </summary>
		private string ResolvePath(string n)
		{
			n = n.Trim();
			if (System.IO.Path.IsPathRooted(n))
			{
				return n;
			}
			FilePath aa = new FilePath(this.currentDirectory, n);
			return aa.GetPath();
		}
		public string GetHtmlFilePath()
		{
			return htmlFile;
		}
		/// <summary>
		/// Sets the HTML file, reparses, then makes the file's folder the base for relative image
		/// and link paths: the text up to and including the last FilePath separator. With '/' as
		/// separator, 'mail/news.html' gives 'mail/'; a bare file name gives an empty string,
		/// stored as '.'. Setting the directory after parsing is enough because paths are resolved
		/// only when the message is built.
		/// </summary>
		public void SetUserName(string n)
		{
			htmlFile = StringHelper.NormalizePath(n);
			ParseHtml();
			if (n.Length > IdleAction)
			{
				SetCurrentDirectory(StringHelper.Substring(n, IdleAction, n.LastIndexOf(FilePath.SeparatorString, StringComparison.Ordinal) + SendAction));
			}
		}
		/// <summary>
		/// Builds a Content-ID by keeping letters and digits and replacing every other character
		/// with its decimal code, so 'logo.gif' becomes 'logo46gif'.
		/// </summary>
		private string ToContentId(string n)
		{
			TextBuffer2 aa = new TextBuffer2();
			for (int ab = IdleAction; ab < n.Length; ab++)
			{
				char ac = n[ab];
				if (char.IsLetterOrDigit(ac))
				{
					aa.AppendChar(ac);
				}
				else
				{
					aa.AppendText(((int)ac).ToString());
				}
			}
			return aa.ToText();
		}
		/// <summary>
		/// Linear search by exact, case-sensitive name; -1 when absent.
		/// </summary>
		private int FindResource(string name, ObjectList resources)
		{
			for (int ab = IdleAction; ab < resources.GetCount(); ab++)
			{
				if (((EmbeddedResource)resources.Get(ab)).GetName().Equals(name))
				{
					return ab;
				}
			}
			return -1;
		}
		/// <summary>
		/// Returns the Content-ID for a file, registering it on first use. The name first goes
		/// through StringHelper.DecodeTextByCode, and an index of -1 or at or past the list's end
		/// means look it up by name. A new entry's content type comes from the text after the first
		/// dot, compared without case: .gif, .jpg or .jpeg, .png, .bmp, anything else
		/// application/binary; so 'pic.v2.png' yields '.v2.png' and is application/binary.
		/// </summary>
		private string GetResourceId(int index, ObjectList resources, string fileName)
		{
			fileName = StringHelper.DecodeTextByCode(3, fileName);
			if (index == -1 || index >= resources.GetCount())
			{
				index = FindResource(fileName, resources);
			}
			string ac;
			if (index == -1)
			{
				string ad = fileName.IndexOf(".", StringComparison.Ordinal) >= 0 ? StringHelper.Substring(fileName, fileName.IndexOf(".", StringComparison.Ordinal)) : "";
				if (StringHelper.EqualsIgnoreCase(ad, ".GIF"))
				{
					resources.Add(new ByteContent(fileName, ToContentId(fileName), "image/gif"));
				}
				else if (StringHelper.EqualsIgnoreCase(ad, ".JPG") || StringHelper.EqualsIgnoreCase(ad, ".JPEG"))
				{
					resources.Add(new ByteContent(fileName, ToContentId(fileName), "image/jpeg"));
				}
				else if (StringHelper.EqualsIgnoreCase(ad, ".PNG"))
				{
					resources.Add(new ByteContent(fileName, ToContentId(fileName), "image/png"));
				}
				else if (StringHelper.EqualsIgnoreCase(ad, ".BMP"))
				{
					resources.Add(new ByteContent(fileName, ToContentId(fileName), "image/bmp"));
				}
				else
				{
					resources.Add(new ByteContent(fileName, ToContentId(fileName), "application/binary"));
				}
				index = resources.GetCount() - SendAction;
			}
			ac = ((ByteContent)resources.Get(index)).GetContentId();
			// An entry added without a Content-ID gets one derived from the file name.
			if (ac == null)
			{
				((ByteContent)resources.Get(index)).SetContentId(ac = ToContentId(fileName));
			}
			return ac;
		}
		/// <summary>
		/// Turns a base64 data: URI into an image entry and returns its Content-ID, or an empty
		/// string if the URI has no ';', no ',' or an encoding other than base64;
		/// 'data:image/png;charset=x;base64,...' fails because the text before the comma is
		/// 'charset=x;base64'. The ID combines the media type and the SHA-1 of the decoded bytes,
		/// so the same image embedded twice shares one part: 'data:image/png;base64,...' gives
		/// 'data-image47png-sha1-' followed by the hex digest.
		/// </summary>
		private string ConvertDataUriToCid(string n)
		{
			if (!n.StartsWith("data:", StringComparison.Ordinal))
			{
				return "";
			}
			n = StringHelper.Substring(n, "data:".Length);
			int aa = n.IndexOf(";", StringComparison.Ordinal);
			if (aa < 0)
			{
				return "";
			}
			string ab = StringHelper.Substring(n, IdleAction, aa);
			n = StringHelper.Substring(n, aa + SendAction).Trim();
			aa = n.IndexOf(",", StringComparison.Ordinal);
			if (aa < 0)
			{
				return "";
			}
			string af = StringHelper.Substring(n, IdleAction, aa).Trim();
			n = StringHelper.Substring(n, aa + SendAction).Trim();
			if (!StringHelper.EqualsIgnoreCase(af, "base64"))
			{
				return "";
			}
			byte[] ac = StringHelper.DecodeBase64(n);
			string ad = "data-" + ToContentId(ab) + "-sha1-" + StringHelper.ToHex(HashComputer.ComputeSha1(ac));
			int ae = FindResource(ad, images);
			if (ae >= 0)
			{
				return ((ByteContent)images.Get(ae)).GetContentId();
			}
			images.Add(new ByteContent(ac, ad, ab));
			return ad;
		}
		private string GetImageId(int index, string fileName)
		{
			return GetResourceId(index, images, fileName);
		}
		private string GetLinkedFileId(int index, string fileName)
		{
			return GetResourceId(index, linkedFiles, fileName);
		}
		private string GetLinkedFileName(int n)
		{
			return ((EmbeddedResource)linkedFiles.Get(n)).GetName();
		}
		private string GetLinkedFileContentType(int n)
		{
			return ((EmbeddedResource)linkedFiles.Get(n)).GetContentType();
		}
		/// <summary>
		/// Returns the plain-text rendering, not the base body, which after a MIME build holds only
		/// the preamble.
		/// </summary>
		public override string GetMessageText()
		{
			return plainText.ToText();
		}
		/// <summary>
		/// Replaces the plain text; null empties it. A later reparse clears it again.
		/// </summary>
		public override void SetMessageText(string n)
		{
			plainText.SetLength(IdleAction);
			if (n != null)
			{
				plainText.AppendText(n);
			}
		}
		public bool GetHtmlStreamMode()
		{
			return htmlStreamMode;
		}
		public void SetHtmlStreamMode(bool n)
		{
			htmlStreamMode = n;
		}
		/// <summary>
		/// Joins a base URL or path with a reference. Either one empty returns the other, and a ':'
		/// as second character marks a drive path that is kept as is. A reference starting with a
		/// slash or backslash keeps the base only up to its first slash, or first backslash if it
		/// has no slash: 'site/dir' with '/a.gif' gives 'site/a.gif'. Otherwise a separator is
		/// added when needed: 'img' with 'a.gif' gives 'img/a.gif'.
		/// </summary>
		private static string CombineUrl(string basePath, string path)
		{
			if (StringHelper.IsEmpty(basePath))
			{
				return path;
			}
			if (StringHelper.IsEmpty(path))
			{
				return basePath;
			}
			if (path.Length > SendAction && path[SendAction] == ':')
			{
				return path;
			}
			if (path.StartsWith("/", StringComparison.Ordinal) || path.StartsWith("\\", StringComparison.Ordinal))
			{
				int ab = basePath.IndexOf("/", StringComparison.Ordinal);
				if (ab < 0)
				{
					ab = basePath.IndexOf("\\", StringComparison.Ordinal);
				}
				if (ab >= 0)
				{
					basePath = StringHelper.Substring(basePath, IdleAction, ab + SendAction);
				}
				path = StringHelper.Substring(path, SendAction);
			}
			if (!basePath.EndsWith("/", StringComparison.Ordinal) && !basePath.EndsWith("\\", StringComparison.Ordinal))
			{
				basePath += "/";
			}
			return basePath + path;
		}
		/// <summary>
		/// Transport callbacks are passed to eventSink when one is attached and dropped otherwise.
		/// </summary>
		public override void OnConnectionMessage(string n, int code, string detail, string extra)
		{
			if (eventSink != null)
			{
				eventSink.OnLogMessage(n, code, detail);
			}
		}
		public override void OnReplyText(int n, string text)
		{
			if (eventSink != null)
			{
				eventSink.OnServerError(n, text);
			}
		}
		public override void ForwardLimit(int n)
		{
			if (eventSink != null)
			{
				eventSink.OnResponseCode(n);
			}
		}
		/// <summary>
		/// The block is stored in ReceivedData even with no sink; the percentage comes from the
		/// tracker for the same index n.
		/// </summary>
		public override void OnDataBlock(int n, long bytesLeft, byte[] buffer)
		{
			base.ReceivedData = buffer;
			if (eventSink != null)
			{
				eventSink.OnBytesTransferred(n, bytesLeft, ProgressTrackers[n].ComputePercent(bytesLeft));
			}
		}
		public override void ForwardCount(int n)
		{
			if (eventSink != null)
			{
				eventSink.OnProgressChanged(n);
			}
		}
		public override void WriteTokenCode(int n, string text)
		{
			if (eventSink != null)
			{
				eventSink.OnServerResponse(n, text);
			}
		}
		/// <summary>
		/// Handles a run of document text. Entity markers become the literal character in plainText
		/// and the entity in htmlText, and other characters are copied to both. Whitespace goes to
		/// htmlText as is, but outside PRE each run of spaces, tabs and line breaks becomes one
		/// space in plainText, with the last plain character carrying the run across calls, so 'a
		/// \n b' gives 'a b'; a non-breaking space counts as whitespace for the run after it. Text
		/// inside a STYLE element is dropped when RemoveStyleContent is on.
		/// </summary>
		public void RaiseWarning(string n)
		{
			bool aa = false;
			string ab;
			if (plainText.Length > IdleAction)
			{
				char ac = StringHelper.CharAt(plainText, plainText.Length - SendAction);
				if (ac == ' ' || ac == '\n')
				{
					aa = true;
				}
			}
			if (removeStyleContent && inStyle)
			{
				return;
			}
			ab = n;
			for (int ad = IdleAction; ad < ab.Length; ad++)
			{
				char ae = ab[ad];
				switch (ae)
				{
				case '\t': break;
				case '\n':break;
				case '\r':break;
				case '\x0001':
					plainText.AppendChar('<');
					aa = false;
					htmlText.AppendText("&lt;");
					continue;
				case '\x0002':
					plainText.AppendChar('>');
					aa = false;
					htmlText.AppendText("&gt;");
					continue;
				case '\x0003':
					plainText.AppendChar('&');
					aa = false;
					htmlText.AppendText("&amp;");
					continue;
				case '\x0004':
					plainText.AppendChar(' ');
					aa = true;
					htmlText.AppendText("");
					continue;
				case '\x0005':
					plainText.AppendChar('"');
					aa = false;
					htmlText.AppendText("&quot;");
					continue;
				case ' ':break;
				default:
					plainText.AppendChar(ae);
					aa = false;
					htmlText.AppendChar(ae);
					continue;
				}
				htmlText.AppendChar(ae);
				if (inPre)
				{
					plainText.AppendChar(ae);
				}
				else
				{
					if (aa)
					{
						continue;
					}
					plainText.AppendChar(' ');
				}
				aa = true;
			}
		}
		public void RaiseReset(string n, string reason)
		{
		}
		public void RaiseDebug(string n)
		{
		}
		/// <summary>
		/// Appends the given markup to htmlText unchanged and only makes sure plainText ends in a
		/// space or newline so neighbouring words stay apart; the markup itself never reaches
		/// plainText.
		/// </summary>
		public void RaiseClosed(string n)
		{
			if (plainText.Length > IdleAction)
			{
				char aa = StringHelper.CharAt(plainText, plainText.Length - SendAction);
				if (aa != ' ' && aa != '\n')
				{
					plainText.AppendChar(' ');
				}
			}
			htmlText.AppendText(n);
		}
		/// <summary>
		/// Resolves the five named entities, case-insensitively, by writing a marker into items[0];
		/// other entity names leave items untouched.
		/// </summary>
		public void RaiseListChanged(string n, string[] items)
		{
			if (StringHelper.EqualsIgnoreCase(n, "lt"))
			{
				items[IdleAction] = LtMarker.ToString();
				return;
			}
			if (StringHelper.EqualsIgnoreCase(n, "gt"))
			{
				items[IdleAction] = GtMarker.ToString();
				return;
			}
			if (StringHelper.EqualsIgnoreCase(n, "amp"))
			{
				items[IdleAction] = AmpMarker.ToString();
				return;
			}
			if (StringHelper.EqualsIgnoreCase(n, "nbsp"))
			{
				items[IdleAction] = NbspMarker.ToString();
				return;
			}
			if (StringHelper.EqualsIgnoreCase(n, "quot"))
			{
				items[IdleAction] = QuotMarker.ToString();
				return;
			}
		}
		/// <summary>
		/// Rebuilds a start tag in htmlText and updates the plain-text layout. Relative IMG SRC,
		/// LINK HREF and BODY BACKGROUND values become cid: links to registered images or linked
		/// files, and BASE HREF sets baseUrl only for attributes that come after it in the
		/// document.
		/// </summary>
		public void RaiseStateChanged(string n, string oldState, string newState, bool final)
		{
			htmlText.AppendText("<").AppendText(newState);
			bool ad = StringHelper.EqualsIgnoreCase(newState, "IMG");
			bool ae = StringHelper.EqualsIgnoreCase(newState, "LINK");
			bool af = StringHelper.EqualsIgnoreCase(newState, "BODY");
			bool ag = StringHelper.EqualsIgnoreCase(newState, "BASE");
			if (StringHelper.EqualsIgnoreCase(newState, "PRE"))
			{
				inPre = true;
			}
			if (StringHelper.EqualsIgnoreCase(newState, "Style"))
			{
				inStyle = true;
			}
			for (int ah = IdleAction; ah < parser.attributeList.GetCount(); ah++)
			{
				XmlAttribute aq = (XmlAttribute)parser.attributeList.Get(ah);
				string ai = aq.GetLocalName();
				string aj = aq.GetValue();
				if (aj.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("file:///", StringComparison.Ordinal))
				{
					aj = StringHelper.Substring(aj, "file:///".Length);
				}
				htmlText.AppendText(" " + ai);
				// An attribute with an empty value is written as a bare name.
				if (aj.Length > IdleAction)
				{
					bool ak = aj.IndexOf("://", StringComparison.Ordinal) >= 0;
					// A value counts as absolute if it contains '://' or if an absolute base URL
					// applies to it; data: values never take the base, so IMG SRC can still handle
					// them below.
					if (!ak && !StringHelper.IsEmpty(baseUrl) && !aj.StartsWith("data:", StringComparison.Ordinal))
					{
						ak = baseUrl.IndexOf("://", StringComparison.Ordinal) >= 0;
					}
					// Single quotes are chosen when the value has a double quote after its first
					// character.
					char al = aj.IndexOf("\"", StringComparison.Ordinal) > 0 ? '\'' : '"';
					htmlText.AppendText("=" + al);
					if (ad && !ak && StringHelper.EqualsIgnoreCase(ai, "SRC"))
					{
						if (aj.StartsWith("data:", StringComparison.Ordinal))
						{
							if (convertImageDataToCid)
							{
								string am = ConvertDataUriToCid(aj);
								if (StringHelper.IsEmpty(am))
								{
									// A data: URI that cannot be converted is reported through
									// WriteTokenCode with code 0, leaving the attribute value
									// empty.
									WriteTokenCode(IdleAction, "Failed to convert IMG data to CID: " + aj);
								}
								else
								{
									htmlText.AppendText("cid:" + am);
								}
							}
							else
							{
								htmlText.AppendText(aj);
							}
						}
						else
						{
							htmlText.AppendText("cid:" + GetImageId(-1, CombineUrl(baseUrl, aj)));
						}
					}
					else if (ae && !ak && StringHelper.EqualsIgnoreCase(ai, "HREF") && aj[IdleAction] != '/')
					{
						htmlText.AppendText("cid:" + GetLinkedFileId(-1, CombineUrl(baseUrl, aj)));
					}
					else if (af && !ak && StringHelper.EqualsIgnoreCase(ai, "BACKGROUND"))
					{
						// Image extensions go to the images list, anything else to linked files.
						if (IsImageFile(aj))
						{
							htmlText.AppendText("cid:" + GetImageId(-1, CombineUrl(baseUrl, aj)));
						}
						else
						{
							htmlText.AppendText("cid:" + GetLinkedFileId(-1, CombineUrl(baseUrl, aj)));
						}
					}
					else if (ag && StringHelper.EqualsIgnoreCase(ai, "HREF"))
					{
						baseUrl = aj;
						htmlText.AppendText(aj);
					}
					else
					{
						// Other values are written out with entity markers turned back into
						// entities.
						char[] an = aj.ToCharArray();
						for (int ao = IdleAction; ao < an.Length; ao++)
						{
							switch (an[ao])
							{
							case '\x0001':
								htmlText.AppendText("&lt;");
								continue;
							case '\x0002':
								htmlText.AppendText("&gt;");
								continue;
							case '\x0003':
								htmlText.AppendText("&amp;");
								continue;
							case '\x0004':
								htmlText.AppendText("");
								continue;
							case '\x0005':
								htmlText.AppendText("&quot;");
								continue;
							}
							htmlText.AppendChar(an[ao]);
						}
					}
					htmlText.AppendChar(al);
				}
			}
			htmlText.AppendText(">");
			// A paragraph starts with a blank line and the listed block tags with a line break;
			// table cells and list entries are indented by two spaces, and LI, DT and DD get both.
			if (StringHelper.EqualsIgnoreCase(newState, "P"))
			{
				plainText.AppendText("\r\n\r\n");
			}
			else if (StringHelper.EqualsIgnoreCase(newState, "BR") || StringHelper.EqualsIgnoreCase(newState, "LI") || StringHelper.EqualsIgnoreCase(newState, "DT") || StringHelper.EqualsIgnoreCase(newState, "DD") || StringHelper.EqualsIgnoreCase(newState, "UL") || StringHelper.EqualsIgnoreCase(newState, "H1") || StringHelper.EqualsIgnoreCase(newState, "H2") || StringHelper.EqualsIgnoreCase(newState, "H3") || StringHelper.EqualsIgnoreCase(newState, "H4") || StringHelper.EqualsIgnoreCase(newState, "H5") || StringHelper.EqualsIgnoreCase(newState, "H6") || StringHelper.EqualsIgnoreCase(newState, "H7") || StringHelper.EqualsIgnoreCase(newState, "H8") || StringHelper.EqualsIgnoreCase(newState, "H9") || StringHelper.EqualsIgnoreCase(newState, "DIV") || StringHelper.EqualsIgnoreCase(newState, "OL") || StringHelper.EqualsIgnoreCase(newState, "TR"))
			{
				plainText.AppendText("\r\n");
			}
			if (StringHelper.EqualsIgnoreCase(newState, "TD") || StringHelper.EqualsIgnoreCase(newState, "TH") || StringHelper.EqualsIgnoreCase(newState, "LI") || StringHelper.EqualsIgnoreCase(newState, "DT") || StringHelper.EqualsIgnoreCase(newState, "DD"))
			{
				plainText.AppendText("  ");
			}
		}
		/// <summary>
		/// Handles an end tag: PRE and STYLE states end even when done is set, but the closing tag
		/// is written to htmlText only when done is false.
		/// </summary>
		public void RaiseProgress(string n, string value, string text, bool done)
		{
			if (StringHelper.EqualsIgnoreCase(text, "PRE"))
			{
				inPre = false;
			}
			if (StringHelper.EqualsIgnoreCase(text, "Style"))
			{
				inStyle = false;
			}
			if (!done)
			{
				htmlText.AppendText("</" + text + ">");
			}
		}
		public void RaiseLoaded(string n)
		{
			htmlText.AppendText("<?" + n + ">");
		}
		public void RaiseNotice(string n)
		{
			htmlText.AppendText("<!--" + n + "-->");
		}
		/// <summary>
		/// Conditional comments whose text starts with 'if' or equals 'endif' are written as
		/// '&lt;![...]&gt;'; any other section as '&lt;![ name [content]]&gt;'.
		/// </summary>
		public void RaiseSaved(string n, string path)
		{
			if (n.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("if", StringComparison.Ordinal) || StringHelper.EqualsIgnoreCase(n, "endif"))
			{
				htmlText.AppendText("<![" + n + "]>");
				return;
			}
			htmlText.AppendText("<![ " + n + " [" + path + "]]>");
		}
		public void RaiseOpened(string n)
		{
			htmlText.AppendText("<!" + n + ">");
		}
		/// <summary>
		/// Case-insensitive extension test on the trimmed value, used to route BODY BACKGROUND.
		/// </summary>
		private bool IsImageFile(string n)
		{
			n = n.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
			if (n.EndsWith(".jpg", StringComparison.Ordinal) || n.EndsWith(".bmp", StringComparison.Ordinal) || n.EndsWith(".png", StringComparison.Ordinal) || n.EndsWith(".gif", StringComparison.Ordinal) || n.EndsWith(".jpeg", StringComparison.Ordinal))
			{
				return true;
			}
			return false;
		}
	}
}
