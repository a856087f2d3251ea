using System;
using System.Globalization;
using System.IO;
namespace talvoria {
	/// <summary>
	/// Represents a single MIME message.  The message can be
	/// loaded from a file, from memory or from a stream, split
	/// into its parts, and composed again from its parts.
	/// </summary>
internal class ixO : iGH {
		/// <summary>
		/// Invalid MIME version.
		/// </summary>
		public const int u = 3;
		/// <summary>
		/// Result type was inappropriate for the field.
		/// </summary>
		public const int O = 4;
		/// <summary>
		/// Bad part index.
		/// </summary>
		public const int dog = 5;
		/// <summary>
		/// No boundary found in MIME multipart message.
		/// </summary>
		public const int H = 6;
		/// <summary>
		/// Could not open for read.
		/// </summary>
		public const int W = 280;
		/// <summary>
		/// Bad MIME version.
		/// </summary>
		public const int doh = 281;
		/// <summary>
		/// MIME-part boundary not found.
		/// </summary>
		public const int doi = 282;
		/// <summary>
		/// Busy reading or writing.
		/// </summary>
		public const int t = 283;
		/// <summary>
		/// No seeking on input stream.
		/// </summary>
		public const int doj = 284;
		/// <summary>
		/// Could not open temporary file for write.
		/// </summary>
		public const int dok = 286;
		/// <summary>
		/// Could not write to temporary file.
		/// </summary>
		public const int V = 287;
		/// <summary>
		/// Could not create input stream for reading.
		/// </summary>
		public const int a = 289;
		/// <summary>
		/// InputStream must have seeking enabled.
		/// </summary>
		public const int k = 290;
		/// <summary>
		/// Not currently performing an action.
		/// </summary>
		protected internal const int e = 0;
		/// <summary>
		/// Loading from a file.
		/// </summary>
		protected internal const int G = 1;
		/// <summary>
		/// Loading from memory.
		/// </summary>
		protected internal const int dol = 2;
		/// <summary>
		/// Composing to a file.
		/// </summary>
		protected internal const int r = 3;
		/// <summary>
		/// Composing to memory.
		/// </summary>
		protected internal const int dom = 4;
		/// <summary>
		/// Resetting.
		/// </summary>
		protected internal const int don = 5;
		/// <summary>
		/// Loading from an input stream.
		/// </summary>
		protected internal const int p = 6;
		/// <summary>
		/// Composing to an output stream.
		/// </summary>
		protected internal const int l = 7;
		/// <summary>
		/// No operation - ignore size limitations when parsing
		/// MIME-encoded messages.
		/// </summary>
		public const int J = 0;
		/// <summary>
		/// Error - do not process beyond size limitations.
		/// </summary>
		public const int m = 1;
		/// <summary>
		/// This will silently discard any additional MIME
		/// parts.
		/// </summary>
		public const int x = 2;
		/// <summary>
		/// This is equivalent to IGNORE'ing size limitations for
		/// a while after a limit has been reached, but simply
		/// ignoring additional MIME parts after that period.
		/// </summary>
		public const int I = 3;
		/// <summary>
		/// This will ignore a size limitation if the message
		/// has not yet been completely processed.
		/// </summary>
		public const int z = 4;
		/// <summary>
		/// Handle ending MIME boundaries without a -- at the end
		/// of the boundary.
		/// </summary>
		public const int Ou = 5;
		private const int FoldLineLength = 76;
		private const int ReadFlag = 1;
		private const int WriteFlag = 2;
		private const int InputInProgress = 1;
		private const int OutputInProgress = 2;
		private iPG dispatcher;
		private ixQ transfer;
		private int currentAction;
		private int lastAction;
		/// <summary>
		/// When composing without a boundary, a random suffix is appended to this prefix to form
		/// the boundary.
		/// </summary>
		private string boundaryPrefix = "boundary";
		/// <summary>
		/// -1 means no limit. Parsing stops adding parts once the list holds this many, and any
		/// later parts in the input are never read.
		/// </summary>
		private int maxParts = 100;
		/// <summary>
		/// This holds the raw header block to parse next. When it is empty, Yt reads the block from
		/// the stream instead.
		/// </summary>
		private byte[] headerBytes = RHH.kzw;
		/// <summary>
		/// Before a load, this keeps the memory contents (a path for file loads, the message itself
		/// for memory loads). D can then reopen the same source later to decode a part.
		/// </summary>
		private byte[] sourceBytes = RHH.kzw;
		private bool dontQuoteBoundary;
		private bool includeHeaders;
		private bool allowBlankLineBeforeHeaders;
		/// <summary>
		/// When true, Compose writes the laf bytes before the first delimiter.
		/// </summary>
		private bool blankLineBeforeBoundary = true;
		private string tempFilePath = "";
		private RCi parts = new RCi();
		/// <summary>
		/// totalPartSize and progressOffset divide the 0 to 100 progress range among the parts by
		/// their size while composing.
		/// </summary>
		private long totalPartSize;
		private int progressOffset;
		private bool dontFoldHeaders;
		private bool ignoreInvalidQPEncoding;
		private ixl mainPart;
		private RCD inputStream;
		private RCD outputStream;
		private bool requireVersionHeader;
		private bool autoJapaneseCharset;
		private bool allowMissingBoundary;
		private bool sanitizeFilenames;
		private string alternateCharsetNames = "";
		/// <summary>
		/// Constructs a new message object
		/// and initializes its properties to defaults.
		/// </summary>
		public ixO(object dispatcherObject, object owner) : base(owner) {
			// Any other object leaves the dispatcher null, and then the v and AK notifications do
			// nothing.
			if (dispatcherObject is iPG) {
				dispatcher = (iPG)dispatcherObject;
			}
			ResetFields();
		}
		private void ResetFields() {
			// Every option returns to its default and the parts are discarded. The main part is
			// created last, through the virtual factory Es.
			transfer = new ixQ(null, new object());
			currentAction = 0;
			lastAction = 0;
			boundaryPrefix = "boundary";
			maxParts = 100;
			dontQuoteBoundary = false;
			includeHeaders = false;
			allowBlankLineBeforeHeaders = false;
			headerBytes = RHH.kzw;
			sourceBytes = RHH.kzw;
			totalPartSize = 0;
			progressOffset = 0;
			dontFoldHeaders = false;
			ignoreInvalidQPEncoding = false;
			blankLineBeforeBoundary = true;
			tempFilePath = "";
			parts = new RCi();
			inputStream = null;
			outputStream = null;
			requireVersionHeader = false;
			autoJapaneseCharset = false;
			allowMissingBoundary = false;
			sanitizeFilenames = false;
			mainPart = Es();
		}
		/// <summary>
		/// Resets all values to their defaults.
		/// </summary>
		public void L() {
			ResetFields();
		}
		/// <summary>
		/// Sets whether header folding is disabled.
		/// </summary>
		/// <param name="dontFoldHeaders">
		/// Whether folding should be disabled.
		/// </param>
		public void K(bool dontFoldHeaders) {
			this.dontFoldHeaders = dontFoldHeaders;
		}
		/// <summary>
		/// Gets whether header folding is disabled or not.
		/// </summary>
		/// <returns>
		/// Whether folding should be disabled.
		/// </returns>
		public bool Y() {
			return dontFoldHeaders;
		}
		/// <summary>
		/// Gets whether we should attempt to auto-detect Japanese text
		/// characterset and alter those charsets to more specific
		/// Japanese charsets.
		/// </summary>
		/// <returns>
		/// Whether to auto-detect Japanese text and charset.
		/// </returns>
		public bool v() {
			return autoJapaneseCharset;
		}
		/// <summary>
		/// Sets whether we should attempt to auto-detect Japanese text
		/// characterset and alter those charsets to more specific
		/// Japanese charsets.
		/// </summary>
		/// <param name="autoJapaneseCharset">
		/// Whether to auto-detect Japanese text and charset.
		/// </param>
		public void B(bool autoJapaneseCharset) {
			this.autoJapaneseCharset = autoJapaneseCharset;
		}
		/// <summary>
		/// Gets whether we should allow a MIME-Multipart message with no end
		/// boundary ("--boundary--").
		/// </summary>
		/// <returns>
		/// Whether to allow the parser to accept a message with
		/// multipart but no ending.
		/// </returns>
		public bool K() {
			return allowMissingBoundary;
		}
		/// <summary>
		/// Sets whether we should allow a MIME-Multipart message with no end
		/// boundary ("--boundary--").
		/// </summary>
		/// <param name="allowMissingBoundary">
		/// Whether to allow the parser to accept a message with
		/// multipart but no ending.
		/// </param>
		public void v(bool allowMissingBoundary) {
			this.allowMissingBoundary = allowMissingBoundary;
		}
		/// <summary>
		/// Gets whether we should attempt to sanitize filenames.
		/// </summary>
		/// <returns>
		/// Whether to sanitize filenames.
		/// </returns>
		public bool h() {
			return sanitizeFilenames;
		}
		/// <summary>
		/// Sets whether we should attempt to sanitize filenames.
		/// </summary>
		/// <param name="sanitizeFilenames">
		/// Whether to sanitize filenames.
		/// </param>
		public void T(bool sanitizeFilenames) {
			this.sanitizeFilenames = sanitizeFilenames;
		}
		/// <summary>
		/// Gets or sets a configuration setting by name.
		/// </summary>
		/// <param name="setting">
		/// The setting to get or set.
		/// </param>
		/// <returns>
		/// The setting value when getting, otherwise an empty string.
		/// </returns>
		protected internal override string QZ(RHB setting) {
			// For each name, T() selects a read that returns the value. Otherwise the value is
			// written, and the write falls through to return "".
			if (setting.w("TempFilePath")) {
				if (setting.T()) {
					return EL();
				} else {
					xx(setting.w());
				}
			} else if (setting.w("MaxParts")) {
				if (setting.T()) {
					return "" + s();
				} else {
					L(setting.D());
				}
			} else if (setting.w("IncludeHeaders")) {
				if (setting.T()) {
					return "" + includeHeaders;
				} else {
					includeHeaders = setting.U();
				}
			} else if (setting.w("RequireVersionHeader")) {
				if (setting.T()) {
					return "" + requireVersionHeader;
				} else {
					requireVersionHeader = setting.U();
				}
			} else if (setting.w("DontFoldHeaders")) {
				if (setting.T()) {
					return "" + Y();
				} else {
					K(setting.U());
				}
			} else if (setting.w("FoldHeaders")) {
				if (setting.T()) {
					return "" + !Y();
				} else {
					K(!setting.U());
				}
			} else if (setting.w("DontQuoteBoundary")) {
				if (setting.T()) {
					return "" + EO();
				} else {
					xE(setting.U());
				}
			} else if (setting.w("AllowBlankLineBeforeHeaders")) {
				if (setting.T()) {
					return "" + EC();
				} else {
					xB(setting.U());
				}
			} else if (setting.w("IgnoreInvalidQPEncoding")) {
				if (setting.T()) {
					return "" + ignoreInvalidQPEncoding;
				} else {
					ignoreInvalidQPEncoding = setting.U();
				}
			} else if (setting.w("AutoJapaneseCharset")) {
				if (setting.T()) {
					return "" + v();
				} else {
					B(setting.U());
				}
			} else if (setting.w("AllowMissingBoundary")) {
				if (setting.T()) {
					return "" + K();
				} else {
					v(setting.U());
				}
			} else if (setting.w("SanitizeFilename")) {
				if (setting.T()) {
					return "" + h();
				} else {
					T(setting.U());
				}
			} else if (setting.w("AlternateCharsetNames")) {
				if (setting.T()) {
					return alternateCharsetNames;
				} else {
					alternateCharsetNames = setting.e();
				}
			} else if (setting.w("BodyOffset") && setting.T()) {
				if (mainPart == null) {
					return "";
				} else {
					return "" + mainPart.Q;
				}
			} else if (setting.w("PartsOffset") && setting.T()) {
				// xC throws for an index outside 0 to count-1, so a bad index raises an error
				// instead of returning "".
				ixl part = xC(setting.s());
				if (part == null) {
					return "";
				} else {
					return "" + part.dqe;
				}
			} else if (setting.w("PartsLength") && setting.T()) {
				ixl part = xC(setting.s());
				if (part == null) {
					return "";
				} else {
					return "" + part.dqf;
				}
			} else {
				return base.QZ(setting);
			}
			return "";
		}
		/// <summary>
		/// Sets how many MIME parts to store.
		/// </summary>
		/// <param name="count">
		/// The maximum number of MIME parts to store, or -1 for no limit.
		/// </param>
		public void L(int count) {
			maxParts = count;
			// Lowering the limit below the stored count also shrinks the stored list. A limit of
			// -1 never shrinks it.
			if (parts.T() > count && count != -1) {
				parts.U(count);
			}
		}
		/// <summary>
		/// Returns the maximum number of MIME parts to store.
		/// </summary>
		/// <returns>
		/// The number of MIME parts to store.
		/// </returns>
		public int s() {
			return maxParts;
		}
		/// <summary>
		/// Clears the parts and the main part of the message.
		/// </summary>
		public void M() {
			// The main part is replaced, which loses the message headers, boundary and memory. The
			// loaders therefore save mainPart.H before calling this and restore it afterwards.
			parts.Clear();
			mainPart = Es();
		}
		/// <summary>
		/// Loads the MIME-encoded message from the file whose path
		/// is held in the message memory.
		/// </summary>
		public void T() {
			PL(1);
		}
		/// <summary>
		/// Loads the MIME-encoded message from the message memory.
		/// </summary>
		public void R() {
			PL(2);
		}
		/// <summary>
		/// Loads the MIME-encoded message from the specified input
		/// stream.  The stream must support seeking.
		/// </summary>
		/// <param name="stream">
		/// An input stream.
		/// </param>
		/// <exception cref="RBi">
		/// InputStream must have seeking enabled.
		/// </exception>
		public void f(RCD stream) {
			// Seeking is required because D later seeks the same stream to each part's offset.
			try {
				if (!stream.Au()) {
					throw(new RBi(k,
							"InputStream must have seeking enabled."));
				}
			} catch (System.IO.IOException ex) {
				throw(new RBi(ex, k,
						"InputStream must have seeking enabled."));
			}
			// The stream is stored only after the seek check passes, so a rejected stream is never
			// kept.
			inputStream = stream;
			PL(p);
		}
		/// <summary>
		/// Composes a new MIME-encoded message from the MIME parts and
		/// writes it to the file whose path is held in the message memory.
		/// </summary>
		public void U() {
			PL(r);
		}
		/// <summary>
		/// Composes a new MIME-encoded message into the message memory.
		/// </summary>
		public void EB() {
			PL(dom);
		}
		/// <summary>
		/// Composes a new MIME-encoded message to an output stream.
		/// </summary>
		/// <param name="stream">
		/// The stream to write to.
		/// </param>
		public void xy(RCD stream) {
			outputStream = stream;
			PL(l);
		}
		/// <summary>
		/// Resets the message.
		/// </summary>
		public void EE() {
			PL(5);
		}
		/// <summary>
		/// Sets the path used for temporary files.
		/// </summary>
		/// <param name="path">
		/// A file path.
		/// </param>
		public void xx(string path) {
			tempFilePath = RHz.L(path);
		}
		/// <summary>
		/// Returns the path used for temporary files.
		/// </summary>
		/// <returns>
		/// A file path.
		/// </returns>
		public string EL() {
			return tempFilePath;
		}
		/// <summary>
		/// Returns the action currently in progress.
		/// </summary>
		/// <returns>
		/// The current action, or 0 if no action is in progress.
		/// </returns>
		public int Ei() {
			return currentAction;
		}
		/// <summary>
		/// Gets the boundary between the parts of the message.
		/// </summary>
		/// <returns>
		/// The boundary.
		/// </returns>
		public string EY() {
			return mainPart.I();
		}
		/// <summary>
		/// Sets the boundary between the parts of the message.
		/// </summary>
		/// <param name="boundary">
		/// The boundary.
		/// </param>
		public void xP(string boundary) {
			mainPart.s(boundary);
		}
		/// <summary>
		/// Gets the content type of the message.  When composing, an
		/// empty content type becomes "multipart/mixed".
		/// </summary>
		/// <returns>
		/// A content type value.
		/// </returns>
		public string Ed() {
			return mainPart.J();
		}
		/// <summary>
		/// Sets the content type of the message.
		/// </summary>
		/// <param name="contentType">
		/// A content type value.
		/// </param>
		public void xA(string contentType) {
			// An unchanged value returns early and leaves the main part untouched.
			if (contentType.Equals(mainPart.J())) {
				return;
			}
			mainPart.M(contentType);
		}
		/// <summary>
		/// Returns the transfer encoding of the message.
		/// </summary>
		/// <returns>
		/// The transfer encoding.
		/// </returns>
		public string Ev() {
			return mainPart.o();
		}
		/// <summary>
		/// Sets the transfer encoding of the message.
		/// </summary>
		/// <param name="transferEncoding">
		/// The transfer encoding.
		/// </param>
		public void xN(string transferEncoding) {
			// An unchanged value returns early and leaves the main part untouched.
			if (transferEncoding.Equals(mainPart.o())) {
				return;
			}
			mainPart.c(transferEncoding);
		}
		/// <summary>
		/// Returns the body of the MIME message as an array of bytes.
		/// </summary>
		/// <returns>
		/// An array of bytes.
		/// </returns>
		public byte[] EG() {
			// After a file or memory load, the body is decoded from the load source on each call.
			// Any decoding error gives an empty array instead of an exception.
			if (lastAction == dol || lastAction == G) {
				try {
					D(mainPart, false);
				} catch (RBi) {
					return RHH.kzw;
				}
			}
			return mainPart.H;
		}
		/// <summary>
		/// Sets the body of the MIME message in memory from a range of
		/// an array of bytes.
		/// </summary>
		/// <param name="data">
		/// An array of bytes.
		/// </param>
		/// <param name="offset">
		/// The offset within the array to read.
		/// </param>
		/// <param name="length">
		/// The number of bytes to read.
		/// </param>
		public void q(byte[] data, int offset, int length) {
			xi(RHz.D(data, offset, length));
		}
		/// <summary>
		/// Sets the body of the MIME message in memory.
		/// </summary>
		/// <param name="data">
		/// An array of bytes
		/// </param>
		public void xi(byte[] data) {
			// A null body is stored as an empty array, so mainPart.H is not null after this call.
			mainPart.H = data != null ? data : RHH.kzw;
		}
		/// <summary>
		/// Sets the content bytes of a MIME part from a range of
		/// an array of bytes.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <param name="data">
		/// An array of bytes.
		/// </param>
		/// <param name="offset">
		/// The offset within the array to read.
		/// </param>
		/// <param name="length">
		/// The number of bytes to read.
		/// </param>
		public void o(int index, byte[] data, int offset, int length) {
			YE(index, RHz.D(data, offset, length));
		}
		public void Y(int index, byte[] data) {
			YE(index, RHz.D(data, 0, data.Length));
		}
		/// <summary>
		/// Gets the headers of the MIME message.
		/// </summary>
		/// <returns>
		/// A list of headers.
		/// </returns>
		public RCi EQ() {
			return mainPart.R();
		}
		/// <summary>
		/// Sets the headers of the MIME message.
		/// </summary>
		/// <param name="headers">
		/// A list of headers.
		/// </param>
		public void xK(RCi headers) {
			mainPart.sL(headers);
		}
		/// <summary>
		/// Gets the subject line for this MIME message.  By default,
		/// this contains an empty string.
		/// </summary>
		/// <returns>
		/// A Subject line value.
		/// </returns>
		public string EK() {
			return mainPart.v();
		}
		/// <summary>
		/// Sets the subject line for this MIME message.  By default,
		/// this contains an empty string.
		/// </summary>
		/// <param name="subject">
		/// A Subject line value.
		/// </param>
		public void xd(string subject) {
			mainPart.ss(subject);
		}
		/// <summary>
		/// Gets whether the boundary between parts should not be
		/// quoted.  By default, this is false.
		/// </summary>
		/// <returns>
		/// A boolean.
		/// </returns>
		public bool EO() {
			return dontQuoteBoundary;
		}
		/// <summary>
		/// Sets whether the boundary between parts should not be
		/// quoted.  By default, this is false.
		/// </summary>
		/// <param name="dontQuoteBoundary">
		/// Whether the boundary should not be quoted.
		/// </param>
		public void xE(bool dontQuoteBoundary) {
			this.dontQuoteBoundary = dontQuoteBoundary;
		}
		/// <summary>
		/// Gets whether an empty line is allowed before the headers
		/// of a part.
		/// </summary>
		/// <returns>
		/// Whether or not to allow this empty line.
		/// </returns>
		public bool EC() {
			return allowBlankLineBeforeHeaders;
		}
		/// <summary>
		/// Sets whether an empty line is allowed before the headers
		/// of a part.
		/// </summary>
		/// <param name="allowBlankLineBeforeHeaders">
		/// Whether or not to allow this empty line.
		/// </param>
		public void xB(bool allowBlankLineBeforeHeaders) {
			this.allowBlankLineBeforeHeaders = allowBlankLineBeforeHeaders;
		}
		/// <summary>
		/// Returns the list of MIME parts.
		/// </summary>
		public RCi EW() {
			return parts;
		}
		/// <summary>
		/// Returns the MIME Part specified by an index.  Indexes
		/// start at 0.
		/// </summary>
		/// <param name="index">
		/// An index referring to a part in a MULTIPART MIME
		/// encoding.
		/// </param>
		/// <exception cref="RBi">
		/// Bad part index.
		/// </exception>
		public ixl xC(int index) {
			// Valid indexes are 0 to count-1. Negative and too-large indexes both raise error 202.
			if (index < 0 || index >= parts.T()) {
				throw new RBi(202,
						"MIMEPart index was outside the bounds of the array.");
			}
			return (ixl) parts.s(index);
		}
		/// <summary>
		/// Returns the MIME Part headers.
		/// </summary>
		/// <param name="index">
		/// An index referring to a part in a MULTIPART MIME encoding.
		/// </param>
		/// <returns>
		/// The headers of the part.
		/// </returns>
		/// <exception cref="RBi">
		/// Bad part index.
		/// </exception>
		public string xW(int index) {
			return xC(index).n();
		}
		/// <summary>
		/// A simple accessor function which sets the headers
		/// for a specified part.
		/// </summary>
		/// <param name="index">
		/// The part.
		/// </param>
		/// <param name="headers">
		/// The headers for the part.
		/// </param>
		public void g(int index, string headers) {
			xC(index).e(headers);
		}
		/// <summary>
		/// Returns the MIME Part's Content-Type header value. Indexes start
		/// at 0.
		/// </summary>
		/// <param name="index">
		/// An index referring to a part in a MULTIPART MIME
		/// encoding.
		/// </param>
		/// <returns>
		/// A string representing Content-Type.
		/// </returns>
		/// <exception cref="RBi">
		/// Bad part index.
		/// </exception>
		public string xO(int index) {
			return xC(index).J();
		}
		/// <summary>
		/// A simple accessor function which sets the MIME Part's
		/// Content-Type header value for a specified part.
		/// </summary>
		/// <param name="index">
		/// The part.
		/// </param>
		/// <param name="contentType">
		/// The Content-Type value.
		/// </param>
		public void U(int index, string contentType) {
			xC(index).M(contentType);
		}
		/// <summary>
		/// Returns the MIME Part's transfer encoding.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <exception cref="RBi">
		/// Bad part index.
		/// </exception>
		public string xQ(int index) {
			return xC(index).o();
		}
		/// <summary>
		/// A simple accessor function which sets the transfer encoding of the
		/// MIME part.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <param name="transferEncoding">
		/// The transfer encoding.
		/// </param>
		public void K(int index, string transferEncoding) {
			xC(index).c(transferEncoding);
		}
		/// <summary>
		/// Returns the MIME Part's filename.
		/// </summary>
		/// <param name="index">
		/// The index of the MIME part.
		/// </param>
		/// <exception cref="RBi">
		/// Bad part index.
		/// </exception>
		public string xv(int index) {
			return xC(index).g();
		}
		/// <summary>
		/// A simple accessor function which sets the filename of the
		/// MIME part.  The case of the filename is not changed.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <param name="filename">
		/// The filename.
		/// </param>
		public void B(int index, string filename) {
			xC(index).B(filename);
		}
		/// <summary>
		/// Returns the MIME Part's title.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <exception cref="RBi">
		/// Bad part index.
		/// </exception>
		public string xT(int index) {
			return xC(index).D();
		}
		/// <summary>
		/// A simple accessor function which sets the content title of the
		/// MIME part.  The case of the title is not changed.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <param name="title">
		/// The content title.
		/// </param>
		public void s(int index, string title) {
			xC(index).T(title);
		}
		/// <summary>
		/// Returns the MIME Part's file operation.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <exception cref="RBi">
		/// Bad part index.
		/// </exception>
		public int xm(int index) {
			return xC(index).f();
		}
		/// <summary>
		/// A simple accessor function which sets the file operation of the
		/// MIME part.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <param name="fileOperation">
		/// The file operation.
		/// </param>
		public void c(int index, int fileOperation) {
			xC(index).K(fileOperation);
		}
		/// <summary>
		/// Decodes a part's content bytes, from part.Q for part.V bytes of the last load's source,
		/// into memory or into a temporary file. An action other than a load leaves the source
		/// null.
		/// </summary>
		public void D(ixl part, bool toTempFile) {
			RCD source = null;
			int startPosition = 0;
			try {
				bool closeSource = true;
				switch (lastAction) {
				case G:
					try {
						string path;
						// When a memory encoding is set, the stored path bytes are decoded with
						// it. Otherwise the default conversion is used.
						if (((RHH) this).u.c().Length > 0) {
							path = RHz.IN(sourceBytes, ((RHH) this).u.c());
						} else {
							path = RHz.HB(sourceBytes);
						}
						source = new RCw(new RCH(path));
					} catch (System.IO.IOException) {
						throw(new RBi(303, "Could not open file \"" +
								RHz.HB(mainPart.H) + "\"."));
					}
					break;
				case dol:
					source = new RCj(sourceBytes);
					break;
				case p:
					source = inputStream;
					try {
						// The stream's position is remembered so the finally block can adjust the
						// caller's stream after reading. A failure to read the position leaves it
						// at 0.
						startPosition = inputStream.tS();
					} catch (System.IO.IOException) {
						//ignore this
					}
					// The caller owns the input stream, so neither the capped reader nor this
					// method may close it.
					closeSource = false;
					break;
				}
				transfer.dqz = new ixD(source, part.Q, part.V, closeSource);
				RBz tempFile = null;
				if (toTempFile) {
					try {
						tempFile = RBz.c(tempFilePath);
						transfer.Q = new RCP(new RCB(tempFile));
					} catch (System.IO.IOException) {
						throw(new RBi(RHH.O,
								"Could not create temporary file."));
					}
				} else {
					transfer.Q = new RCQ();
				}
				try {
					// Operation 1 passes the invalid quoted-printable option and 5 runs two steps.
					// Any value not listed copies the raw bytes in 64 KiB chunks.
					switch (part.f()) {
					case 1:
						transfer.vk(ignoreInvalidQPEncoding);
						break;
					case 2:
						transfer.to();
						break;
					case 5:
						transfer.NC();
						transfer.mN();
						break;
					default:
						int read;
						byte[] chunk = new byte[65536];
						while ((read = transfer.dqz.kP(chunk)) > 0) {
							transfer.Q.EN(chunk, 0, read);
						}
						break;
					}
				} catch (System.IO.IOException) {
					throw(new RBi(304, "Could not write to file."));
				}
				if (toTempFile) {
					// With a temporary file, the part's content path is set to that file instead
					// of filling the part's memory.
					part.sB(tempFile.bg());
				} else {
					part.H = ((RCQ) transfer.Q).X();
				}
			} finally {
				// Streams opened here are closed. The caller's input stream is left open.
				if (transfer.dqz != null && p != lastAction) {
					try {
						transfer.dqz.tG();
					} catch (System.IO.IOException) {
						//ignore this
					}
				}
				if (transfer.Q != null) {
					try {
						transfer.Q.tG();
					} catch (System.IO.IOException) {
						//ignore this
					}
				}
				if (p == lastAction && inputStream != null) {
					try {
						inputStream.dP(inputStream.tS() - startPosition);
					} catch (System.IO.IOException) {
						//ignore this
					}
				}
				// Both transfer ends are cleared so the next operation never reuses a closed
				// stream.
				transfer.dqz = null;
				transfer.Q = null;
			}
		}
		/// <summary>
		/// Returns the MIME Part's content file path.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <exception cref="RBi">
		/// Bad part index.
		/// </exception>
		public string xH(int index) {
			return xC(index).s();
		}
		/// <summary>
		/// A simple accessor function which sets the content file path of the
		/// MIME part.  The case of the content path remains unchanged.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <param name="contentPath">
		/// The content path.
		/// </param>
		public void n(int index, string contentPath) {
			xC(index).sB(contentPath);
		}
		/// <summary>
		/// Returns the raw bytes of the MIME Part as held in the
		/// message memory.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <exception cref="RBi">
		/// Bad part index.
		/// </exception>
		public byte[] xu(int index) {
			ixl part = xC(index);
			// Slices the message memory at the part offset Q for length V. The long values are
			// cast to int, which truncates values beyond the int range.
			return RHz.D(mainPart.H, (int) part.Q, (int) part.V);
		}
		/// <summary>
		/// Returns the MIME Part's decoded content bytes.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <exception cref="RBi">
		/// Bad part index.
		/// </exception>
		public byte[] xL(int index) {
			return xC(index).T();
		}
		/// <summary>
		/// A simple accessor function which sets the content bytes of the
		/// MIME part.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <param name="contentBytes">
		/// The content bytes.
		/// </param>
		public void YE(int index, byte[] contentBytes) {
			xC(index).sF(contentBytes);
		}
		/// <summary>
		/// Returns the MIME Part's content id.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		public string xf(int index) {
			return xC(index).AG();
		}
		/// <summary>
		/// A simple accessor function which sets the content Id of the
		/// MIME part.  The case of the content id remains unchanged.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <param name="contentId">
		/// The content Id.
		/// </param>
		public void YY(int index, string contentId) {
			xC(index).dd(contentId);
		}
		/// <summary>
		/// Returns the MIME Part's content transfer encoding.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		public string xj(int index) {
			return xC(index).p();
		}
		/// <summary>
		/// An accessor function which sets the content transfer encoding of the
		/// MIME part.  The case of the encoding remains unchanged.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <param name="contentTransferEncoding">
		/// The content transfer encoding.
		/// </param>
		public void YO(int index, string contentTransferEncoding) {
			xC(index).kG(contentTransferEncoding);
		}
		/// <summary>
		/// Returns the MIME Part's subject line.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		public string xS(int index) {
			return xC(index).v();
		}
		/// <summary>
		/// An accessor function which sets the subject line of the
		/// MIME part.
		/// </summary>
		/// <param name="index">
		/// The MIME part.
		/// </param>
		/// <param name="subject">
		/// The subject line.
		/// </param>
		public void YQ(int index, string subject) {
			xC(index).ss(subject);
		}
		public int xG(int index) {
			return xC(index).lX();
		}
		/// <summary>
		/// Returns the count of all parts in the current MIME-encoded
		/// message.
		/// </summary>
		/// <returns>
		/// The number of parts in this message.
		/// </returns>
		public int Eh() {
			return parts.T();
		}
		/// <summary>
		/// Removes a part from the current MIME-encoded message.
		/// </summary>
		/// <param name="index">
		/// The part index.
		/// </param>
		/// <exception cref="RBi">
		/// Invalid PartIdx index.
		/// </exception>
		public void xr(int index) {
			if (index < 0 && index >= maxParts) {
				throw(new RBi(280, "Invalid PartIdx index."));
			}
			parts.U(index);
		}
		/// <summary>
		/// Parses the main headers, checks the version if required, then splits the body at "--"
		/// plus the boundary into parts. Each part records its body offset (Q) and length (V), and
		/// its header offset (dqe) and length (dqf).
		/// </summary>
		internal void Yt(RCD stream, long length) {
			ixU reader = new ixU(
				new ixe(stream, length, 0, 100, this, ((RHH) this).r),
						RHH.lag);
			// When the loader supplied no header block, the block is read from the stream up to
			// the first lag sequence, and laf is appended.
			if (headerBytes.Length == 0) {
				RBV headerBuffer = new RBV();
				headerBuffer.I(reader.n());
				headerBuffer.U(RHH.laf);
				headerBytes = headerBuffer.h();
			}
			ParseHeaders(mainPart);
			if (requireVersionHeader) {
				RCi headers = mainPart.R();
				string version = "";
				for (int index = 0; index < headers.T(); index++) {
					iks header = (iks) headers.v(index);
					if (header.f("MIME-Version")) {
						version = header.T();
						// Parenthesised comments are removed before the compare, so "1.0 (x)"
						// becomes "1.0".
						version = RBT.h(version, "(\\([^\\)]*\\))", "").Trim();
						break;
					}
				}
				if (!(version.Equals("1.0"))) {
					throw(new RBi(doh, "Unknown MIME Version."));
				}
			}
			mainPart.Q = reader.c();
			mainPart.dqe = reader.c();
			// Without a boundary, the whole body becomes the only part and runs from the body
			// start to the end of the input.
			if (EY().Length == 0) {
				mainPart.V = length - mainPart.Q;
				mainPart.dqf = length - mainPart.dqe;
				parts.Add(mainPart);
			} else {
				reader.L(true);
				reader.J(RHz.Hf("--" + EY()));
				reader.q(((RHH) this).u);
				// The main body length stops before the first delimiter: the boundary length plus
				// 2 for the leading "--".
				mainPart.V = reader.c()-mainPart.Q-(EY().Length + 2);
				string delimiter = "--" + EY();
				int delimiterLength = delimiter.Length + 2;
				while (maxParts == -1 || parts.T() < maxParts) {
					reader.L(false);
					reader.J(RHH.lag);
					long partStart = reader.c();
					byte[] headerBlock = reader.n();
					// With a blank line allowed, an empty block is skipped and the next block is
					// read. A real header block then gets laf put back in front, so the trimming
					// step below applies to it.
					if (headerBlock.Length == 0 && EC()) {
						headerBlock = reader.n();
						if (headerBlock.Length != 0 && !(RBV.B(headerBlock,
								RHz.Hf("--"))) && !(RBV.B(headerBlock,
								RHH.laf))) {
							RBV prefixed = new RBV(RHH.laf);
							prefixed.U(headerBlock);
							headerBlock = prefixed.h();
						}
					}
					// A block that starts with "--" follows the closing delimiter and ends
					// parsing.
					if (RBV.B(headerBlock, RHz.Hf("--"))) {
						break;
					}
					ixl part = Am();
					if (RBV.B(headerBlock, RHH.laf)) {
						RBV trimmed = new RBV();
						trimmed.c(headerBlock, 2, headerBlock.Length - 2);
						trimmed.U(RHH.laf);
						// The two leading bytes removed from the header block are skipped in the
						// part's header offset as well.
						partStart += 2;
						headerBytes = trimmed.h();
					} else {
						headerBytes = RHH.kzw;
					}
					ParseHeaders(part);
					part.dqe = partStart;
					part.Q = reader.c();
					reader.L(true);
					reader.J(RHz.Ho(delimiter));
					// If the input ends without another delimiter, the part is kept as the last
					// one only when missing boundaries are allowed. Otherwise error 282 is raised.
					if (!reader.e()) {
						if (K()) {
							part.V = reader.c() - part.Q;
							part.dqf = reader.c() - part.dqe;
							AB(part);
							break;
						}
						throw(new RBi(doi, "No MIME-boundary found."));
					}
					// The delimiter is removed from the lengths. Example: with boundary "b", the
					// delimiter is "--b", so 3 + 2 = 5 bytes are subtracted.
					part.V = reader.c() - part.Q - delimiterLength;
					part.dqf = reader.c() - part.dqe - delimiterLength;
					AB(part);
				}
			}
			try {
				stream.dP(-reader.a());
			} catch (System.IO.IOException ex) {
				throw(new RBi(ex));
			}
		}
		/// <summary>
		/// Returns a new MIME message block.
		/// </summary>
		protected internal virtual ixl Es() {
			return new ixl(false, this);
		}
		/// <summary>
		/// Returns a new MIME message block.
		/// </summary>
		protected internal virtual ixl Am() {
			return new ixl(false, this);
		}
		internal void xZ(string prefix) {
			boundaryPrefix = prefix;
		}
		string BuildHeaders(ixl part) {
			if (part == mainPart && EY().Length == 0) {
				// A boundary is generated only when none is set, so later calls reuse it.
				xP(boundaryPrefix + RHz.HD(RHz.h(1, RHz.HZ(random.Next()))));
			}
			if (part == mainPart && part.J().Equals("")) {
				part.M("multipart/mixed");
			}
			RCU builder = new RCU();
			RCi headers = part.R();
			if (part == mainPart) {
				RCi mainHeaders = part.R();
				// MIME-Version: 1.0 is inserted at index 0, and only if no such header exists yet.
				if (!ifT.T(mainHeaders, "MIME-Version")) {
					mainHeaders.Gt(new iks("MIME-Version",
							"1.0"), 0);
				}
			}
			for (int index = 0; index < headers.T(); index++) {
				iks header = (iks) headers.v(index);
				string prefix = header.U() + ": ";
				if (!(dontFoldHeaders)) {
					// With folding, lines are wrapped at width 70. Without it, the width is
					// int.MaxValue, which never wraps.
					builder.bO(base.u.n(prefix, header.T(), 70));
				} else {
					builder.bO(base.u.n(prefix, header.T(), int.MaxValue));
				}
				builder.bO(base.d);
			}
			return builder.p();
		}
		void ParseHeaders(ixl part) {
			string text = base.u.X(headerBytes);
			RCi headers = new RCi();
			ifT.U(headers, text);
			for (int index = 0; index<headers.T(); index++) {
				iks header = (iks) headers.v(index);
				header.R(((RHH) this).u.g(header.T()));
			}
			int partIndex = parts.T();
			// Headers of the message itself are reported with part index -1.
			if (part == mainPart) {
				partIndex = -1;
			}
			for (int index = 0; index < headers.T(); index++) {
				iks header = (iks) headers.v(index);
				v(partIndex, header.U(), RHz.Hf(header.T()));
			}
			part.c(headers, true, part == mainPart);
			string charset = part.AS();
			// The alternate charset setting has the form "from:to;from:to". Matching ignores case.
			// Example: "x:y" maps charset x to y. When several entries match, the last one wins.
			if (alternateCharsetNames.Length > 0 && charset.Length > 0 && alternateCharsetNames.ToLower(
					CultureInfo.InvariantCulture).Contains(
					charset.ToLower(CultureInfo.InvariantCulture) + ":")) {
				string[] mappings = RHz.NB(alternateCharsetNames, ";", true);
				for (int index = 0; index < mappings.Length; index++)
					if (mappings[index].ToLower(CultureInfo.InvariantCulture).
							StartsWith(charset.ToLower(
							CultureInfo.InvariantCulture) + ":", System.StringComparison.Ordinal)) {
						part.sR(RHz.IM(mappings[index], charset.Length + 1));
					}
			}
		}
		void WritePartAt(RCD output, int index) {
			WritePart(output, xC(index));
		}
		void WritePart(RCD output, ixl part) {
			try {
				RCD source;
				if (part.lW() != null) {
					source = part.lW();
				} else {
					// A part stream takes precedence over a content path, and a content path takes
					// precedence over memory. An empty path means the memory bytes are used.
					if (!(RHz.Lx (part.s()))) {
						try {
							source = new RCw(
									new RCH(part.s()));
						} catch (System.IO.IOException) {
							throw(new RBi(
								4, "Could not open file \"" +
								part.s() +
								"\" for read."));
						}
					} else {
						source = new RCj(part.H);
					}
				}
				int size = part.lX();
				// Long arithmetic avoids overflow. Example: sizes 300 and 700 give a total of
				// 1001, so the shares are 29 and 69.
				int share = (int) (size * 100L / totalPartSize);
				transfer.dqz = new ixe(source, size, progressOffset, progressOffset + share,
						this, ((RHH) this).r);
				transfer.Q = output;
				progressOffset += share;
				try {
					switch (part.f()) {
					case 1:
						transfer.mm();
						break;
					case 2:
						transfer.tD();
						break;
					default:
						int read;
						byte[] chunk = new byte[20000];
						while ((read = transfer.dqz.kP(chunk)) > 0) {
							transfer.Q.EN(chunk, 0, read);
						}
						break;
					}
				} catch (System.IO.IOException) {
					throw(new RBi(304, "Could not write to file."));
				}
			} finally {
				// Only the source side is closed here. The output belongs to the caller.
				if (transfer.dqz != null) {
					try {
						transfer.dqz.tG();
					} catch (System.IO.IOException) {
						//ignore this
					}
				}
				transfer.dqz = null;
				transfer.Q = null;
			}
		}
		internal void Pv(bool enabled) {
			blankLineBeforeBoundary = enabled;
		}
		static void WriteBytes(RCD output, byte[] data) {
			WriteBytes(output, data, 0, data.Length);
		}
		static void WriteBytes(RCD output, byte[] data, int offset, int count) {
			try {
				output.EN(data, offset, count);
			} catch (System.Exception ex) {
				throw(new RBi(ex, 304,
						"Could not write to file."));
			}
		}
		void Compose(RCD output) {
			string mainHeaders = BuildHeaders(mainPart);
			if (includeHeaders) {
				WriteBytes(output, RHz.Ho(mainHeaders));
			}
			// With no parts, only the headers (if included) are written, with no delimiters.
			if (parts.T() > 0) {
				if (blankLineBeforeBoundary) {
					WriteBytes(output, RHH.laf);
				}
				byte[] delimiter = RHz.Ho("--" + EY());
				WriteBytes(output, delimiter);
				progressOffset = 0;
				// The total starts at 1 so that empty parts never cause a division by zero.
				totalPartSize = 1;
				for (int index = 0; index < parts.T(); index++) {
					totalPartSize += xG(index);
				}
				for (int index = 0; index < parts.T(); index++) {
					ixl part = xC(index);
					WriteBytes(output, RHH.laf);
					WriteBytes(output, RHz.Ho(BuildHeaders(part)));
					WriteBytes(output, RHH.laf);
					WritePartAt(output, index);
					WriteBytes(output, RHH.laf);
					WriteBytes(output, delimiter);
				}
				// The final "--" turns the last delimiter into the closing one.
				WriteBytes(output, RHz.Ho("--\r\n"));
			}
		}
		/// <summary>
		/// Returns whether no parsing is being performed, thereby
		/// checking whether it is OK to set MIME contents, change
		/// information, etc.
		/// </summary>
		/// <returns>
		/// Whether no action is in progress.
		/// </returns>
		public bool EN() {
			return currentAction == e;
		}
		/// <summary>
		/// Runs a command to perform a certain action.
		/// </summary>
		/// <param name="action">
		/// Which action to perform.
		/// </param>
		public void PL(int action) {
			PerformAction(action);
		}
		void PerformAction(int action) {
			// The lock guards only the check and set of the current action. A second call made
			// while an action runs gets error 284.
			lock (((RHH) this).r) {
				if (currentAction != e) {
					throw(new RBi(284,
							"Busy performing current action."));
				}
				currentAction = action;
			}
			RCD input = null;
			RCD output = null;
			try {
				switch (action) {
				case G:
					// For file loads, the memory holds the path. It is saved here because M()
					// replaces the main part.
					sourceBytes = mainPart.H;
						string path;
					if (((RHH) this).u.c().Length > 0) {
						headerBytes = RHz.Id(EK(),
								((RHH) this).u.c());
						path = RHz.IN(sourceBytes, ((RHH) this)
								.u.c());
					} else {
						headerBytes = RHz.Hf(EK());
						path = RHz.HB(sourceBytes);
					}
					input = new RCw(new RCH(path));
					M();
					// The saved bytes are restored so that D can reopen the same source later.
					mainPart.H = sourceBytes;
					Yt(input, new RBz(path).t);
					break;
				case dol:
					sourceBytes = mainPart.H;
					if (((RHH) this).u.c().Length > 0) {
						headerBytes = RHz.Id(EK(), ((RHH) this)
								.u.c());
					} else {
						headerBytes = RHz.Hf(EK());
					}
					input = new RCj(mainPart.H);
					M();
					mainPart.H = sourceBytes;
					Yt(input, sourceBytes.Length);
					break;
				case p:
					sourceBytes = mainPart.H;
					if (((RHH) this).u.c().Length > 0) {
						headerBytes = RHz.Id(EK(), ((RHH) this)
								.u.c());
					} else {
						headerBytes = RHz.Hf(EK());
					}
					input = inputStream;
					M();
					mainPart.H = sourceBytes;
					Yt(input, input.tS());
					break;
				case r:
					output = new RCP(new RCB (RHz.HB (
							mainPart.H)));
					Compose(output);
					break;
				case dom:
					output = new RCQ();
					Compose(output);
					mainPart.H = ((RCQ) output).X();
					break;
				case l:
					output = outputStream;
					Compose(output);
					break;
				case don:
					M();
					break;
				}
			} catch (System.IO.IOException) {
				throw(new RBi(303, "Could not open file."));
			} finally {
				// The caller's input stream is left open. Every other stream opened here is
				// closed.
				if (input != null && p != action) {
					try {
						input.tG();
					} catch (System.IO.IOException) {
						//ignore this
					}
				}
				if (output != null) {
					try {
						output.tG();
					} catch (System.IO.IOException) {
						//ignore this
					}
				}
				input = null;
				output = null;
				// The last action is recorded even when the action fails, and the object is always
				// released from the busy state.
				lastAction = action;
				currentAction = e;
			}
		}
		static Random random = new Random();
		/// <summary>
		/// Called for each header parsed from the message or from
		/// one of its parts.
		/// </summary>
		/// <param name="partIndex">
		/// The index of the part, or -1 for the message itself.
		/// </param>
		/// <param name="name">
		/// The header name.
		/// </param>
		/// <param name="value">
		/// The header value.
		/// </param>
		public virtual void v(int partIndex, string name, byte[] value) {
			if (dispatcher != null) {
				dispatcher.Wl(partIndex, name, value);
			}
		}
		/// <summary>
		/// Called to report progress.
		/// </summary>
		/// <param name="progress">
		/// The progress value.
		/// </param>
		public virtual void AK(int progress) {
			if (dispatcher != null) {
				dispatcher.Wt(progress);
			}
		}
		/// <summary>
		/// Called when the message part object is added and fully
		/// parsed.
		/// </summary>
		/// <param name="part">The MIME message part that has been added and parsed.</param>
		public virtual void AB(ixl part) {
			// Overrides can filter or inspect each part. The parser relies on this hook to store
			// parts.
			parts.Add(part);
		}
	}
}
