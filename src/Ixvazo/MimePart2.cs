/*
 * Holds one MIME body part and its headers, and serializes them again. The part's content lives in
 * one of three places: text content read as a file path, a byte array, or a stream. The setters
 * for these keep Content-Type, Content-Disposition and Content-Transfer-Encoding in step, guessing
 * them from the file extension or from the bytes when no type is set. A part built with the
 * MimeDocument constructor and a false flag starts without content, and the document fills it on
 * the first GetData or GetTextContent call. Headers are rebuilt from the fields on demand.
 */
using System.Text;


namespace Ixvazo
{

	/// <summary> A MimePart holds content and MIME headers. Any message body or body part 
	/// is a MimePart; multipart content holds inner MimePart objects.
	/// </summary>
	internal class MimePart2 : AtomBase
	{
		/// <summary>
		/// Each value is an index into transferEncodingNames and is stored in EncodingIndex; the
		/// names' order must stay in step with these numbers.
		/// </summary>
		public const int Encoding7Bit = 0;
		public const int EncodingQuotedPrintable = 1;
		public const int EncodingBase64 = 2;
		public const int Encoding8Bit = 3;
		public const int EncodingBinary = 4;
		public const int EncodingUuencode = 5;

		private static string[] transferEncodingNames = new string[] { "7bit", "quoted-printable", "base64", "8bit", "binary", "uuencode" };
		/// <summary>
		/// SanitizeFileName replaces these characters, along with control characters 0 to 31, with
		/// '_'.
		/// </summary>
		private static char[] illegalFilenameChars = new char[] { '\\', '/', '"', ':', '?', '*', '<', '>', '|', };
		/// <summary>
		/// Maps a lower-case extension without its dot to a two-element array: the content type,
		/// then the transfer encoding name.
		/// </summary>
		private static System.Collections.Hashtable extensionTypes = new System.Collections.Hashtable();

		/// <summary>
		/// ContentSink is the stream the content comes from; SaveSink only records the last stream
		/// handed to SaveTo.
		/// </summary>
		protected internal ByteStream2 ContentSink;
		protected internal ByteStream2 SaveSink;
		private MimeDocument document;
		/// <summary>
		/// When true and no charset is known, hp detects the charset from the body bytes.
		/// </summary>
		private bool charsetFromBody;

		static MimePart2()
		{
			AddExtension("avi", "video/avi", EncodingBase64);
			AddExtension("bmp", "image/bmp", EncodingQuotedPrintable);
			AddExtension("com", "application/octet-stream", EncodingBase64);
			AddExtension("css", "text/css", EncodingQuotedPrintable);
			AddExtension("doc", "application/msword", EncodingBase64);
			AddExtension("exe", "application/octet-stream", EncodingBase64);
			AddExtension("gif", "image/gif", EncodingQuotedPrintable);
			AddExtension("gz", "application/gzip", EncodingBase64);
			AddExtension("htm", "text/html", EncodingQuotedPrintable);
			AddExtension("html", "text/html", EncodingQuotedPrintable);
			AddExtension("jpg", "image/jpeg", EncodingBase64);
			AddExtension("jpeg", "image/jpeg", EncodingBase64);
			AddExtension("mid", "audio/midi", EncodingBase64);
			AddExtension("midi", "audio/midi", EncodingBase64);
			AddExtension("mjpg", "video/x-motion-jpeg", EncodingBase64);
			AddExtension("mov", "video/quicktime", EncodingBase64);
			AddExtension("mp2", "audio/mpeg", EncodingBase64);
			AddExtension("mp3", "audio/mpeg", EncodingBase64);
			AddExtension("mpeg", "video/mpeg", EncodingBase64);
			AddExtension("mpg", "video/mpeg", EncodingBase64);
			AddExtension("pdf", "application/pdf", EncodingBase64);
			AddExtension("png", "image/png", EncodingBase64);
			AddExtension("ppt", "application/mspowerpoint", EncodingBase64);
			AddExtension("sgm", "text/sgml", EncodingQuotedPrintable);
			AddExtension("sgml", "text/sgml", EncodingQuotedPrintable);
			AddExtension("swf", "application/x-shockwave-flash", EncodingBase64);
			AddExtension("tar", "application/x-tar", EncodingBase64);
			AddExtension("tif", "image/tiff", EncodingBase64);
			AddExtension("tiff", "image/tiff", EncodingBase64);
			AddExtension("txt", "text/plain", EncodingQuotedPrintable);
			AddExtension("wav", "audio/wav", EncodingBase64);
			AddExtension("wma", "audio/x-ms-wma", EncodingBase64);
			AddExtension("wmv", "video/x-ms-wmv", EncodingBase64);
			AddExtension("xml", "text/xml", EncodingQuotedPrintable);
			AddExtension("zip", "application/x-compressed", EncodingBase64);
		}

		/// <summary>
		/// The encoding is stored by name, so a lookup feeds straight into ParseTransferEncoding.
		/// </summary>
		private static void AddExtension(string extension, string contentType, int encoding)
		{
			DictionaryHelper.SetValue(extensionTypes, extension, new string[] { contentType, transferEncodingNames[encoding] });
		}

		/// <summary>
		/// GetHeaders returns GeneratedHeaders and only rebuilds it from the fields when it is
		/// empty; BuildHeaders appends ParsedHeaders after the Content-* headers.
		/// </summary>
		protected internal ObjectList GeneratedHeaders = new ObjectList();
		protected internal ObjectList ParsedHeaders = new ObjectList();
		protected internal string MediaType = "";
		protected internal string ContentTypeParams = "";
		protected internal string ContentId = "";
		protected internal string Disposition = "";
		protected internal string DispositionParams = "";
		protected internal string TransferEncodingName = "";
		protected internal string FileName = "";
		protected internal string FieldName = "";
		protected internal string TextContent = "";
		protected internal string Boundary = "";
		protected internal string Charset = "";
		public byte[] Data = PlatformInfo.EmptyBytes;
		public int EncodingIndex = -1;
		/// <summary>
		/// False means the content has not been produced yet and must still be written by the
		/// document; GetSize then reports EncodedLength.
		/// </summary>
		protected internal bool IsEncoded = true;
		/// <summary>
		/// Set to 0 and the data length once the document has written the part.
		/// </summary>
		public long EncodedStart = -1L;
		public long EncodedLength = -1L;
		public long CachedSize = -1L;
		public long CachedOffset = -1L;

		public MimePart2(string c)
		{
			SetTextContent(c);
		}

		public MimePart2(ByteStream2 c)
		{
			this.SetSink(c);
		}

		/// <summary>
		/// The encoding is parsed before SetSink, so SetSink keeps it rather than falling back to
		/// base64.
		/// </summary>
		public MimePart2(ByteStream2 c, string d)
		{
			if (d.Length > 0)
				ParseTransferEncoding(d);
			this.SetSink(c);
		}

		public MimePart2(byte[] c) : this("", -1, c)
		{
		}

		public MimePart2(string c, byte[] d) : this(c, -1, d)
		{
		}

		/// <summary>
		/// The headers from the string are applied after the text/plain default, so a Content-Type
		/// among them replaces it; SetData then guesses a type only if both the type and the
		/// encoding are still empty.
		/// </summary>
		public MimePart2(string c, int d, byte[] f)
		{
			this.ParseContentType("text/plain");
			this.SetHeadersFromString(c);
			SetEncodingIndex(d);
			SetData(f);
		}

		public MimePart2() : this(true, (MimeDocument)null)
		{
		}

		/// <summary>
		/// Charset starts as the document's encoding name, and charset detection from the body
		/// follows the document's flag.
		/// </summary>
		public MimePart2(bool c, MimeDocument d)
		{
			IsEncoded = c;
			document = d;
			if (d != null)
			{
				SetCharsetFromBody(d.GetSyncLock());
				Charset = d.GetEncodingName();
			}
		}

		/// <summary> Returns the headers that are appended after the generated ones.</summary>
		public ObjectList GetParsedHeaders()
		{
			return ParsedHeaders;
		}

		/// <summary> Tells whether the charset may be detected from the body.</summary>
		public bool GetContentType()
		{
			return charsetFromBody;
		}

		public void SetCharsetFromBody(bool value)
		{
			charsetFromBody = value;
		}

		public string GetBoundary()
		{
			return Boundary;
		}

		public void SetBoundary(string value)
		{
			Boundary = value != null ? value : "";
		}

		/// <summary> Sets the Content-Disposition value; the parameters after ';' are parsed.</summary>
		public void ParseDisposition(string c)
		{
			// The ';' must come after the first character: at index 0 or when missing, the whole
			// string, parameters included, becomes the disposition.
			int idx = c.IndexOf(";", System.StringComparison.Ordinal);
			if (idx > 0)
			{
				Disposition = StringHelper.Substring(c, 0, idx);
				ParseDispositionParams(StringHelper.Substring(c, idx + 1));
			}
			else
			{
				Disposition = c;
			}
		}

		public string GetDisposition()
		{
			return Disposition;
		}

		/// <summary> Parses Content-Disposition parameters. The filename and name parameters
		/// are kept apart, all others are kept as they are.
		/// </summary>
		public void ParseDispositionParams(string c)
		{
			// Parameters are rebuilt from scratch, but FileName and FieldName are only overwritten
			// when the new string holds them.
			DispositionParams = "";
			ObjectList al = MimeParameter.ParseParameters(c);
			for (int i = 0; i < al.GetCount(); i++)
			{
				MimeParameter param = (MimeParameter) al.Get(i);
				if (param.MatchesName("filename"))
				{
					FileName = HeaderBlock.Unfold(param.GetValue());
					FileName = getSafeFileName(FileName);
				}
				else if (param.MatchesName("name"))
				{
					FieldName = HeaderBlock.Unfold(param.GetValue());
				}
				else
				{
					if (DispositionParams.Length > 0)
						DispositionParams += "; ";
					DispositionParams += param.ToString();
				}
			}
		}

		/// <summary>
		/// File names are sanitized only while a document is attached and has platform security
		/// enabled; once the part is processed and the document is dropped, names pass through
		/// unchanged.
		/// </summary>
		private string getSafeFileName(string filename)
		{
			if (document == null || !document.IsPlatformSecurityEnabled())
				return filename; // no change
			return SanitizeFileName(filename);
		}

		/// <summary> Replaces control characters and characters not allowed in file names with '_'.</summary>
		public static string SanitizeFileName(string c)
		{
			// For example "a:b?.txt" becomes "a_b_.txt".
			TextBuffer2 sb = new TextBuffer2(c);
			for (int i = 0; i < sb.Length; i++)
			{
				char currentChar = sb[i];
				bool replace = false;

				if (currentChar >= 0 && currentChar <= 31)
				{
					replace = true;
				}

				if (!replace)
				{
					for (int j = 0; j < illegalFilenameChars.Length; j++)
					{
						if (illegalFilenameChars[j] == currentChar)
						{
							replace = true;
							break;
						}
					}
				}

				if (replace)
				{
					sb.SetCharAt(i, '_'); // replace it with _
				}
			}

			return sb.ToText();
		}

		/// <summary> Returns the Content-Disposition parameters, including name and filename.</summary>
		public string GetDispositionValue()
		{
			return BuildDispositionValue();
		}

		public void SetContentId(string value)
		{
			ContentId = value;
		}

		public string GetContentId()
		{
			return ContentId;
		}

		/// <summary> Sets the Content-Type value; the parameters after ';' are parsed.</summary>
		public virtual void ParseContentType(string c)
		{
			// As in ParseDisposition, a ';' at index 0 leaves the whole string as the media type.
			int idx = c.IndexOf(";", System.StringComparison.Ordinal);
			if (idx > 0)
			{
				MediaType = StringHelper.Substring(c, 0, idx);
				ParseContentTypeParams(StringHelper.Substring(c, idx + 1));
			}
			else
			{
				MediaType = c;
			}
		}

		public string GetMediaType()
		{
			return MediaType;
		}

		/// <summary> Returns the Content-Type parameters.</summary>
		public string GetContentTypeParams()
		{
			return BuildContentTypeValue();
		}

		/// <summary> Parses Content-Type parameters. The name and boundary parameters are
		/// kept apart; the charset is remembered as well.
		/// </summary>
		public void ParseContentTypeParams(string c)
		{
			// Charset is cleared even when the new parameters carry none, while name and boundary
			// stay in their own fields and never reach ContentTypeParams.
			ContentTypeParams = "";
			Charset = "";
			ObjectList al = MimeParameter.ParseParameters(c);
			for (int i = 0; i < al.GetCount(); i++)
			{
				MimeParameter param = (MimeParameter) al.Get(i);
				if (param.MatchesName("name"))
				{
					FieldName = HeaderBlock.Unfold(param.GetValue());
				}
				else if (param.MatchesName("boundary"))
				{
					Boundary = param.GetValue();
				}
				else
				{
					if (ContentTypeParams.Length > 0)
						ContentTypeParams += "; ";
					ContentTypeParams += param.ToString();
					if (param.MatchesName("charset"))
						Charset = param.GetValue();
				}
			}
		}

		public void SetEncodingIndex(int c)
		{
			EncodingIndex = c;
			// An index outside 0 to 5, such as -1, gives an empty encoding name, so BuildHeaders
			// writes no Content-Transfer-Encoding header.
			TransferEncodingName = c >= 0 && c < transferEncodingNames.Length ? transferEncodingNames[c] : "";
		}

		public int GetEncodingIndex()
		{
			return EncodingIndex;
		}

		/// <summary> Sets the Content-Transfer-Encoding value and finds the matching encoding index.</summary>
		public void ParseTransferEncoding(string c)
		{
			// The given spelling is kept as the header value even when it matches a known name
			// only case-insensitively; an unknown name leaves EncodingIndex at -1.
			TransferEncodingName = c;
			EncodingIndex = -1;
			if (StringHelper.EqualsIgnoreCase("x-uuencode", c) || StringHelper.EqualsIgnoreCase("x-uue", c))
			{
				EncodingIndex = EncodingUuencode;
				return;
			}
			for (int i = 0; i < transferEncodingNames.Length; i++)
			{
				if (StringHelper.EqualsIgnoreCase(transferEncodingNames[i], c))
				{
					EncodingIndex = i;
					return;
				}
			}
		}

		public string GetTransferEncodingName()
		{
			return TransferEncodingName;
		}

		public virtual void SetFileName(string value)
		{
			this.ApplyFileName(value);
		}

		private void ApplyFileName(string value)
		{
			FileName = value;
			int pos = value.LastIndexOf('.');
			// The type is taken from the extension only when no media type is set. For example
			// "notes.txt" gives text/plain and quoted-printable, and an unknown extension gives
			// application/octet-stream with the encoding unchanged.
			if (MediaType.Length == 0 && pos > -1)
			{
				try
				{
					string ext =
						StringHelper.Substring(value, pos + 1).ToLower(System.Globalization.CultureInfo.InvariantCulture);
					string[] ct;
					if ((ct = (string[])DictionaryHelper.Get(extensionTypes, ext)) != null)
					{
						this.ParseContentType(ct[0]);
						ParseTransferEncoding(ct[1]);
					}
					else
					{
						this.ParseContentType("application/octet-stream");
					}
				}
				catch (System.Exception)
				{
				}
			}
			// Clearing the parameters here means a later header build writes only name and
			// filename parameters.
			DispositionParams = "";
		}

		public virtual string GetFileName()
		{
			return FileName;
		}

		public virtual void SetFieldName(string c)
		{
			FieldName = c;
		}
        
		public string GetFieldName()
		{
			return FieldName;
		}

		public void SetHeaders(ObjectList c)
		{
			ApplyHeaders(c, true);
		}

		public void ApplyHeaders(ObjectList c, bool d)
		{
			ApplyHeaderList(c, d, false);
		}

		/// <summary>
		/// The list is cleared first; the d flag decides whether the Content-* headers also update
		/// this part's fields.
		/// </summary>
		public void ApplyHeaderList(ObjectList c, bool d, bool f)
		{
			ParsedHeaders.Clear();
			GeneratedHeaders.Clear();
			for (int i = 0; i < c.GetCount(); i++)
			{
				TextAccumulator n = (TextAccumulator) c.Get(i);
				bool userHeader = true;
				if (n.MatchesPrefix("Content-Type"))
				{
					if (d)
						this.ParseContentType(n.GetContent());
				}
				else if (n.MatchesPrefix("Content-ID"))
				{
					if (d)
						this.SetContentId(n.GetContent());
				}
				else if (n.MatchesPrefix("Content-Disposition"))
				{
					if (d)
						this.ParseDisposition(n.GetContent());
				}
				else if (n.MatchesPrefix("Content-Transfer-Encoding"))
				{
					if (d)
						ParseTransferEncoding(n.GetContent());
				}
				else if (!n.MatchesPrefix("MIME-Version") || f)
				{
					userHeader = true;
				}

				if (userHeader)
					GeneratedHeaders.Add(n);
				else
					ParsedHeaders.AddItem(n);
			}
		}

		public ObjectList GetHeaders()
		{
			// Headers set through SetHeaders are returned as given; field changes made after that
			// don't show until the list is empty again.
			if (GeneratedHeaders.GetCount() == 0)
				BuildHeaders();
			return GeneratedHeaders;
		}

		public ObjectList r()
		{
			return GetHeaders();
		}

		public string GetCharsetName()
		{
			return hp();
		}

		public void SetHeadersFromString(string c)
		{
			ObjectList headers = new ObjectList();
			HeaderBlock.ParseInto(headers, c);
			SetHeaders(headers);
		}

		public string GetHeaderString()
		{
			return HeaderBlock.Serialize(this.GetHeaders());
		}

		public void SetTextContent(string c)
		{
			SetTextWithFlags(c, false);
		}

		public void SetTextWithFlags(string c, bool d)
		{
			if (c == null)
			{
				TextContent = "";
				return;
			}
			TextContent = c;
			// Text and byte content are exclusive: switching from bytes to text drops the data and
			// the type and encoding guessed for it.
			if (Data.Length != 0)
			{
				Data = PlatformInfo.EmptyBytes;
				TransferEncodingName = "";
				MediaType = "";
			}
			// The text is treated as a file path: its file name becomes the field name and the
			// filename, the part becomes a base64 attachment, and ApplyFileName may replace that
			// encoding with one looked up from the extension.
			if (d || (TransferEncodingName.Length == 0 && MediaType.Length == 0))
			{
				string fn = new FilePath(c).GetName();
				SetEncodingIndex(EncodingBase64);
				SetFieldName(fn);
				this.ParseDisposition("attachment");
				this.ApplyFileName(fn);
			}
		}

		public string GetTextContent()
		{
			updateFromContentStream(true);
			return TextContent;
		}

		public void SetDataRange(byte[] c, int d, int f)
		{
			SetData(StringHelper.CopyRange(c, d, f));
		}

		public void SetData(byte[] c)
		{
			Data = c != null ? c : PlatformInfo.EmptyBytes;
			if (TextContent.Length != 0)
			{
				TextContent = "";
				SetFieldName("");
				ParseDisposition("");
				this.SetFileName("");
				TransferEncodingName = "";
				MediaType = "";
			}
			if (TransferEncodingName.Length == 0 && MediaType.Length == 0)
			{
				// control characters mark the content as binary,
				// characters above '~' choose quoted-printable
				bool bit8 = false;
				bool isBinary = false;
				// The scan runs from the end and stops at the first control character other than
				// CR, LF or tab. For example, bytes "abc" followed by 0x01 stop at once, so bit8
				// stays false and the part becomes base64 and application/octet-stream.
				for (int i = Data.Length - 1; i >= 0; i--)
				{
					char chr = (char) Data[i];
					if (chr < ' ' && chr != '\r' && chr != '\n' && chr != '\t')
					{
						bit8 = false;
						isBinary = true;
						break;
					}
					if (chr > '~')
						bit8 = true;
				}

				SetEncodingIndex(bit8 ? EncodingQuotedPrintable : EncodingBase64);

				MediaType = isBinary ? "application/octet-stream" : "text/plain";
			}
			// Data set directly counts as already produced, so the document will not overwrite it.
			IsEncoded = true;
		}

		public byte[] GetData()
		{
			updateFromContentStream(false);
			return Data;
		}

		private void updateFromContentStream(bool replaceCurrent)
		{
			// Runs at most once: the document is dropped afterwards. This also means boundary
			// quoting and file name sanitizing no longer consult the document.
			if (!IsEncoded && document != null)
			{
				document.WritePart(this, replaceCurrent);
				IsEncoded = true;
				if (StringHelper.IsEmpty(Charset))
					Charset = document.GetEncodingName();
				document = null; // Processed
				EncodedStart = 0L;
				EncodedLength = Data.Length;
			}
		}

		/// <summary>
		/// When text content is set, it is read as a file path and the file's size is reported;
		/// with a content stream, that stream's result is used and any exception there gives 0.
		/// </summary>
		public int GetSize()
		{
			if (!IsEncoded)
				return (int)EncodedLength;
			int len;
			if (ContentSink != null)
			{
				try
				{
					len = ContentSink.op();
				}
				catch (System.Exception)
				{
					len = 0;
				}
			}
			else
			{
				if (TextContent.Length > 0)
					return (int)new FilePath(TextContent).SizeInBytes;
				if (Data != null && Data.Length != 0)
					return Data.Length;
				if (EncodedLength > 0L)
					return (int)EncodedLength;
				return 0;
			}
			return len;
		}

		public void SetSource(ByteStream2 c)
		{
			ContentSink = c;
		}

		public void SetSink(ByteStream2 c)
		{
			ContentSink = c;
			if (TransferEncodingName.Length == 0)
				SetEncodingIndex(EncodingBase64);
		}

		public void SaveTo(ByteStream2 c)
		{
			SaveSink = c;
			try
			{
				// GetData may first make the document write this part; only IO errors are turned
				// into error 304.
				c.kG(GetData());
			}
			catch (System.IO.IOException e)
			{
				throw new PgpException(304, "Cannot write to file: " + PgpException.GetMessage(e));
			}
		}

		/// <summary>For 
		///   internal use 
		/// </summary>
		protected internal virtual string BuildContentTypeValue()
		{
			TextBuffer2 s = new TextBuffer2();
			// The boundary is quoted unless the document asks otherwise; for example, boundary
			// "b1" and field name "x" give boundary="b1"; name="x".
			if (Boundary.Length > 0)
			{
				if (document != null && document.GetDontQuoteBoundary())
				{
					s.AppendText("boundary=" + Boundary);
				}
				else
				{
					s.AppendText("boundary=\"" + Boundary + "\"");
				}
			}
			if (FieldName.Length > 0)
			{
				if (s.Length > 0)
					s.AppendText("; ");
				s.AppendText("name=\"" + FieldName + "\"");
			}
			if (ContentTypeParams.Length > 0)
			{
				if (s.Length > 0)
					s.AppendText("; ");
				s.AppendText(ContentTypeParams);
			}
			return s.ToText();
		}

		/// <summary>For 
		///   internal use 
		/// </summary>
		protected internal virtual string BuildDispositionValue()
		{
			string fn = FieldName;
			string fname = FileName;
			TextBuffer2 buf = new TextBuffer2();
			if (fn.Length > 0)
				buf.AppendText("name=\"" + fn + "\"");
			if (fname.Length > 0)
			{
				if (buf.Length > 0)
					buf.AppendText("; ");
				buf.AppendText("filename=\"" + fname + "\"");
			}
			if (DispositionParams.Length > 0)
			{
				if (buf.Length > 0)
					buf.AppendText("; ");
				buf.AppendText(DispositionParams);
			}
			return buf.ToText();
		}

		/// <summary>For 
		///   internal use 
		/// </summary>
		protected internal virtual void BuildHeaders()
		{
			// Headers are emitted in a fixed order, Content-Id, Content-Disposition, Content-Type
			// and Content-Transfer-Encoding, each only when its value is not empty. For example,
			// disposition "attachment" with FileName "a.pdf" gives Content-Disposition:
			// attachment; filename="a.pdf".
			GeneratedHeaders.Clear();
			string cid = this.GetContentId();
			if (cid.Length > 0)
			{
				GeneratedHeaders.AddItem(new TextAccumulator("Content-Id", cid));
			}
			string cd;
			cd = GetDisposition();
			if (cd.Length > 0)
			{
				string dparams = this.GetDispositionValue();
				if (dparams.Length > 0)
					cd = cd + "; " + dparams;
				GeneratedHeaders.AddItem(new TextAccumulator("Content-Disposition", cd));
			}
			string ct;
			ct = GetMediaType();
			if (ct.Length > 0)
			{
				string cparams = GetContentTypeParams();
				if (cparams.Length > 0)
					ct = ct + "; " + cparams;
				GeneratedHeaders.AddItem(new TextAccumulator("Content-Type", ct));
			}
			string ce;
			ce = this.GetTransferEncodingName();
			if (ce.Length > 0)
			{
				GeneratedHeaders.AddItem(new TextAccumulator("Content-Transfer-Encoding", ce));
			}
			for (int i = 0; i < ParsedHeaders.GetCount(); i++)
			{
				TextAccumulator nv = (TextAccumulator) ParsedHeaders.Get(i);
				GeneratedHeaders.AddItem(nv);
			}
		}

		public ByteStream2 GetSource()
		{
			return ContentSink;
		}

		public ByteStream2 GetSaveSink()
		{
			return SaveSink;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares the Data array, the header
		/// lists and the streams with this part.
		/// </summary>
		public override object Clone()
		{
			return this.MemberwiseClone();
		}

		/// <summary>For 
		///   internal use 
		/// </summary>
		public override string hp()
		{
			// Reading the body for detection calls GetData, which may make the document write the
			// part first.
			if (StringHelper.IsEmpty(Charset) && GetContentType())
			{
				byte[] body = GetData();
				if (body != null && body.Length != 0)
				{
					return StringHelper.DetectCharset(body);
				}
			}
			return Charset;
		}

		public void SetCharset(string c)
		{
			Charset = c;
		}

		/// <summary> Returns the content type in the first element and the transfer encoding
		/// in the second element for the extension of the given file name.</summary>
		public static string[] LookupExtensionType(string c)
		{
			if (StringHelper.IsEmpty(c))
				return null;
			int pos = c.LastIndexOf(".", System.StringComparison.Ordinal);
			// Without a dot, pos is -1 and the whole string serves as the key, so "pdf" alone also
			// matches; the key is not lower-cased here.
			string ext = StringHelper.Substring(c, pos + 1);
			return (string[])DictionaryHelper.Get(extensionTypes, ext);
		}
	}
}
