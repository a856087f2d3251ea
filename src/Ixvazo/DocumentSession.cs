/*
 * Wraps three engine objects (a translator, a segment writer and a parser) behind code and name
 * accessors and one-call operation methods, and relays their events to an optional sink. Each
 * wrapper class builds its engine in its constructor, passing itself plus either the supplied
 * owner or itself, then applies a few default settings. Setters and operations rethrow the
 * engine's PgpException as CryptoException, while plain getters let exceptions pass through
 * unwrapped. Enum-like settings are exposed both as int codes and as upper-case names, converted
 * in both directions by switch tables. The Write*, Close and Flush event methods at the end of
 * each class forward to the current sink when one is set, and the abstract handler bases give
 * empty defaults for those events.
 */
using System;
using Ixvazo;

namespace Ixvazo
{
	/// <summary>
	/// Owns one OpenLoopLevel2 for its lifetime. Every accessor dereferences it, so after Dispose
	/// sets it to null, no member except Dispose and the event forwarders can be used.
	/// </summary>
	internal class DocumentSession : IDocumentApi, ISessionWriter, IDisposable
	{
		/// <summary>
		/// Codes accepted by SetFormatCode and returned by GetFormatCode. Values 2 and 3 have no
		/// name, so GetFormatName rejects them, yet SetFormatCode still passes them to the
		/// translator unchanged.
		/// </summary>
		public const int XmlFormat = 0;
		public const int JsonFormat = 1;
		public const int TradacomsFormat = 4;
		/// <summary>
		/// The same 0, 1, 4 scheme, used for the output side that GetFlags reads and GetFlagsName
		/// names.
		/// </summary>
		public const int XmlSyntax = 0;
		public const int JsonSyntax = 1;
		public const int TradacomsSyntax = 4;
		/// <summary>
		/// Codes for GetLineMode and SetLineMode, in the order of GetLineModeName's table: 0 is
		/// AUTOMATIC and 6 is JSON.
		/// </summary>
		public const int AutomaticStandard = 0;
		public const int BinaryStandard = 1;
		public const int BizTalkStandard = 2;
		public const int SefStandard = 3;
		public const int BotsStandard = 4;
		public const int AltovaStandard = 5;
		public const int JsonStandard = 6;
		/// <summary>
		/// Codes for GetLineEnding and SetLineEnding: 0 NONE, 1 CR, 2 LF, 3 CRLF.
		/// </summary>
		public const int LineNone = 0;
		public const int LineCr = 1;
		public const int LineLf = 2;
		public const int LineCrlf = 3;
		private OpenLoopLevel2 translator;
		/// <summary>
		/// May be null, or set to null later through SetEventSink; each forwarding method then
		/// drops its event.
		/// </summary>
		private DocumentEventSink eventSink;
		public DocumentSession() : this((DocumentEventSink)null)
		{
		}

		public DocumentSession(DocumentEventSink sink) : this(sink, (object)null)
		{
		}

		/// <summary>
		/// When owner is null, the session itself goes in as the second argument, so the translator
		/// never receives a null owner. The three setup calls leave IsWellFormed false, the line
		/// mode at code 0 (AUTOMATIC) and IsEnabled false. A PgpException during setup is caught
		/// and dropped, so construction still succeeds. If the exception comes from the
		/// OpenLoopLevel2 constructor call itself, translator stays null and later accessors throw
		/// NullReferenceException.
		/// </summary>
		public DocumentSession(DocumentEventSink sink, object owner)
		{
			eventSink = sink;
			try
			{
				translator = new OpenLoopLevel2(this, ((owner == null) ? ((object)this) : owner));
				translator.Overwrite(false);
				translator.SetElementIndex(0);
				translator.UseSchemaId(false);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// The null check and reset make a second call do nothing.
		/// </summary>
		public void Dispose()
		{
			if (translator != null)
			{
				translator.Dispose();
				translator = (OpenLoopLevel2)null;
			}
		}

		/// <summary>
		/// Replaces the sink that all forwarding methods read; passing null silences them. The
		/// translator is not touched.
		/// </summary>
		public void SetEventSink(DocumentEventSink sink)
		{
			eventSink = sink;
		}

		/// <summary>
		/// Getters like this one call the translator outside any try block, so a PgpException from
		/// them reaches the caller unwrapped, unlike the setters.
		/// </summary>
		public string GetText()
		{
			return translator.InputText();
		}

		/// <summary>
		/// This is the setter pattern used throughout: the value goes to the translator unchanged,
		/// and a PgpException is rethrown as a CryptoException wrapping it. Callers of setters
		/// therefore catch CryptoException for engine errors.
		/// </summary>
		public void SetText(string value)
		{
			try
			{
				translator.InputText(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the translator's input file name, the same property SetSchema writes.
		/// </summary>
		public string GetSchema()
		{
			return translator.InputFileName();
		}

		public void SetSchema(string value)
		{
			try
			{
				translator.InputFileName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Raw code, not checked here; GetFormatName shows which codes have names.
		/// </summary>
		public int GetFormatCode()
		{
			return translator.InputFormat();
		}

		/// <summary>
		/// The PgpException for an unnamed code is thrown inside the try, so the catch turns it
		/// into CryptoException, the same type callers get for engine errors. Example: code 4
		/// returns TRADACOMS, and code 2 throws.
		/// </summary>
		public string GetFormatName()
		{
			try
			{
				int formatCode = GetFormatCode();
				switch (formatCode)
				{
				case 0:
					return "XML";
				case 1:
					return "JSON";
				case 4:
					return "TRADACOMS";
				default:
					throw new PgpException("The Enum value '" + formatCode + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// No range check here: any int, including 2 or 3, goes to the translator as is.
		/// </summary>
		public void SetFormatCode(int value)
		{
			try
			{
				translator.InputFormat(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Matching ignores case by calling ToUpper under the current culture. For example, "json"
		/// becomes JSON and leads to SetFormatCode(1). A null or unknown name is thrown as
		/// PgpException inside the try and leaves as CryptoException.
		/// </summary>
		public void SetFormatName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "XML":
					SetFormatCode(0);
					break;
				case "JSON":
					SetFormatCode(1);
					break;
				case "TRADACOMS":
					SetFormatCode(4);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the translator's OutputText, the same property SetEncoding writes.
		/// </summary>
		public string GetEncoding()
		{
			return translator.OutputText();
		}

		public void SetEncoding(string value)
		{
			try
			{
				translator.OutputText(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads OutputFileName, the same property SetNamespace writes.
		/// </summary>
		public string GetNamespace()
		{
			return translator.OutputFileName();
		}

		public void SetNamespace(string value)
		{
			try
			{
				translator.OutputFileName(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Output format code, read from the translator's OutputFormat, in the same 0, 1, 4 scheme
		/// that XmlSyntax, JsonSyntax and TradacomsSyntax name.
		/// </summary>
		public int GetFlags()
		{
			return translator.OutputFormat();
		}

		/// <summary>
		/// Uses the same table as GetFormatName but reads the output code, so the two names differ
		/// whenever the input and output codes differ.
		/// </summary>
		public string GetFlagsName()
		{
			try
			{
				int flags = GetFlags();
				switch (flags)
				{
				case 0:
					return "XML";
				case 1:
					return "JSON";
				case 4:
					return "TRADACOMS";
				default:
					throw new PgpException("The Enum value '" + flags + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetFlags(int value)
		{
			try
			{
				translator.OutputFormat(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Example: "Tradacoms" upper-cases to TRADACOMS and calls SetFlags(4).
		/// </summary>
		public void SetFlagsName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "XML":
					SetFlags(0);
					break;
				case "JSON":
					SetFlags(1);
					break;
				case "TRADACOMS":
					SetFlags(4);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the translator's Overwrite flag, which the constructor sets to false; SetFlag
		/// writes the same flag.
		/// </summary>
		public bool IsWellFormed()
		{
			return translator.Overwrite();
		}

		public void SetFlag(bool value)
		{
			try
			{
				translator.Overwrite(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns the translator's current renaming rule, the property SetDtd assigns through
		/// SetRenamingRule.
		/// </summary>
		public string GetDtdName()
		{
			return translator.CurrentRenamingRule();
		}

		public void SetDtd(string value)
		{
			try
			{
				translator.SetRenamingRule(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads the translator's renaming count. GetPosition reads through ClampRenamingIndex
		/// rather than a plain getter, and SetPosition writes through SelectRenamingIndex.
		/// </summary>
		public int GetDepth()
		{
			return translator.RenamingCount();
		}

		public int GetPosition()
		{
			return translator.ClampRenamingIndex();
		}

		public void SetPosition(int value)
		{
			try
			{
				translator.SelectRenamingIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Despite the name, this reads the translator's element index, which the constructor sets
		/// to 0. GetLineModeName names the value using the AutomaticStandard to JsonStandard
		/// scheme.
		/// </summary>
		public int GetLineMode()
		{
			return translator.GetElementIndex();
		}

		/// <summary>
		/// Seven named codes, 0 through 6; any other value leaves as CryptoException. Example: 2
		/// returns BIZ_TALK.
		/// </summary>
		public string GetLineModeName()
		{
			try
			{
				int lineMode = GetLineMode();
				switch (lineMode)
				{
				case 0:
					return "AUTOMATIC";
				case 1:
					return "BINARY";
				case 2:
					return "BIZ_TALK";
				case 3:
					return "SEF";
				case 4:
					return "BOTS";
				case 5:
					return "ALTOVA";
				case 6:
					return "JSON";
				default:
					throw new PgpException("The Enum value '" + lineMode + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetLineMode(int value)
		{
			try
			{
				translator.SetElementIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Names must keep the underscores that GetLineModeName returns, so "biz_talk" maps to 2
		/// but "BizTalk" is rejected.
		/// </summary>
		public void SetLineModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "AUTOMATIC":
					SetLineMode(0);
					break;
				case "BINARY":
					SetLineMode(1);
					break;
				case "BIZ_TALK":
					SetLineMode(2);
					break;
				case "SEF":
					SetLineMode(3);
					break;
				case "BOTS":
					SetLineMode(4);
					break;
				case "ALTOVA":
					SetLineMode(5);
					break;
				case "JSON":
					SetLineMode(6);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The line ending code lives in the translator's RevisionIndex, not in a separate
		/// line-ending property.
		/// </summary>
		public int GetLineEnding()
		{
			return translator.RevisionIndex();
		}

		public string GetLineEndingName()
		{
			try
			{
				int lineEnding = GetLineEnding();
				switch (lineEnding)
				{
				case 0:
					return "NONE";
				case 1:
					return "CR";
				case 2:
					return "LF";
				case 3:
					return "CRLF";
				default:
					throw new PgpException("The Enum value '" + lineEnding + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetLineEnding(int value)
		{
			try
			{
				translator.RevisionIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Example: "crlf" upper-cases to CRLF and calls SetLineEnding(3).
		/// </summary>
		public void SetLineEndingName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "NONE":
					SetLineEnding(0);
					break;
				case "CR":
					SetLineEnding(1);
					break;
				case "LF":
					SetLineEnding(2);
					break;
				case "CRLF":
					SetLineEnding(3);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reads UseSchemaId, which is false after construction.
		/// </summary>
		public bool IsEnabled()
		{
			return translator.UseSchemaId();
		}

		public void SetEnabled(bool value)
		{
			try
			{
				translator.UseSchemaId(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The members from here down to Flush are one-call operations. Each passes its argument to
		/// the translator method named in its body, and that method may not match the wrapper's
		/// name. Each also wraps PgpException as CryptoException.
		/// </summary>
		public void SetHeader(string value)
		{
			try
			{
				translator.AddRenamingRuleLine(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string ResolvePath(string path)
		{
			try
			{
				return translator.Config(path);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string ReadBuffer()
		{
			try
			{
				return translator.GetJsonOutput();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void WriteBuffer(string value)
		{
			try
			{
				translator.GenerateSchemaFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetBookmark()
		{
			try
			{
				return translator.ReservedFeature();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetBookmark(string value)
		{
			try
			{
				translator.LoadRenamingRules(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void AppendText(string value)
		{
			try
			{
				translator.ApplyInputSetting(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The stream must be a ByteStream2. For any other Stream the explicit cast throws
		/// InvalidCastException, which the PgpException handler does not convert. A null stream
		/// casts to null and reaches the translator as null.
		/// </summary>
		public void LoadStream(System.IO.Stream stream)
		{
			try
			{
				translator.AttachStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Reset()
		{
			try
			{
				translator.ResetDefaults();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ProcessString(string value)
		{
			try
			{
				translator.SaveRenamingRules(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// SaveStream sets the translator's input stream, and WriteStream below sets its output
		/// stream. Both have the same ByteStream2 requirement as LoadStream.
		/// </summary>
		public void SaveStream(System.IO.Stream stream)
		{
			try
			{
				translator.SetInputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void WriteStream(System.IO.Stream stream)
		{
			try
			{
				translator.SetOutputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The only member here that calls Translate; engine failures during it surface as
		/// CryptoException.
		/// </summary>
		public void Flush()
		{
			try
			{
				translator.Translate();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each forwarding method reads eventSink into a local once. A concurrent
		/// SetEventSink(null) between the test and the call therefore cannot cause a
		/// NullReferenceException. The arguments pass to the matching sink method unchanged, and
		/// the event is dropped when there is no sink. The methods are virtual, so a subclass can
		/// handle events without any sink.
		/// </summary>
		public virtual void WriteSessionNote(string name, string path, int index, string value)
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorNamed(name, path, index, value);
			}
		}

		public virtual void WriteSessionTag(string name, string path, string value)
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorTriple(name, path, value);
			}
		}

		/// <summary>
		/// Takes no arguments and maps to DialErrorComplete.
		/// </summary>
		public virtual void CloseSession()
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorComplete();
			}
		}

		public virtual void WriteSessionField(string name, string path, int index, string value)
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorProgress(name, path, index, value);
			}
		}

		public virtual void WriteSessionCode(int code, string message)
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorStatus(code, message);
			}
		}

		public virtual void WriteSessionPair(string name, string value)
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorPair(name, value);
			}
		}

		public virtual void WriteSessionTitle(string name, string path, string type, string value)
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorQuad(name, path, type, value);
			}
		}

		public virtual void WriteSessionLabel(string name, string path, string value)
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorTripleAlt(name, path, value);
			}
		}

		public virtual void WriteSessionEntry(string name, string path, string value)
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorTripleBeta(name, path, value);
			}
		}

		public virtual void WriteSessionName(string text)
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorName(text);
			}
		}

		public virtual void WriteSessionDetail(string name, string path, string type, string value)
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorQuadAlt(name, path, type, value);
			}
		}

		/// <summary>
		/// All eight arguments keep their order (code, name, index, path, type, text, value,
		/// flags), so they must line up with DialErrorFull's parameters.
		/// </summary>
		public virtual void WriteSessionRecord(int code, string name, int index, string path, string type, string text, string value, int flags)
		{
			DocumentEventSink sink = eventSink;
			if (sink != null)
			{
				sink.DialErrorFull(code, name, index, path, type, text, value, flags);
			}
		}
	}
	/// <summary>
	/// Every event method is an empty virtual, so a subclass overrides only the events it needs and
	/// the rest do nothing. OutputWriter casts its sink to this type before each event, so any sink
	/// given to OutputWriter must derive from it.
	/// </summary>
	internal abstract class SessionEventHandlerBase : EventSinkBase12
	{
		public virtual void StateCode(int code, string message)
		{
		}

		public virtual void StateBlob(byte[] data)
		{
		}

		public virtual void StateFull(int code, string name, int index, string path, string type, string value, int flags)
		{
		}

		protected SessionEventHandlerBase()
		{
		}
	}
	/// <summary>
	/// Wraps one SegmentLevel3 the same way DocumentSession wraps its translator: getters read
	/// through unwrapped, while setters and operations rethrow PgpException as CryptoException.
	/// </summary>
	internal class OutputWriter : IWriterApi, ISignatureWriter, IDisposable
	{
		/// <summary>
		/// Codes for GetMode and SetMode, matching CREATE, OVERWRITE and APPEND in GetModeName.
		/// </summary>
		public const int CreateMode = 0;
		public const int OverwriteMode = 1;
		public const int AppendMode = 2;
		/// <summary>
		/// The same seven-code scheme as DocumentSession's line mode, used here for the writer's
		/// element index through GetFormatCode.
		/// </summary>
		public const int AutomaticFormat = 0;
		public const int BinaryFormat = 1;
		public const int BizTalkFormat = 2;
		public const int SefFormat = 3;
		public const int BotsFormat = 4;
		public const int AltovaFormat = 5;
		public const int JsonFormat = 6;
		/// <summary>
		/// Codes for GetLineMode and SetLineMode, read from the writer's newline mode.
		/// </summary>
		public const int LineNone = 0;
		public const int LineCr = 1;
		public const int LineLf = 2;
		public const int LineCrlf = 3;
		private SegmentLevel3 writer;
		private EventSinkBase12 eventSink;
		public OutputWriter() : this((EventSinkBase12)null)
		{
		}

		public OutputWriter(EventSinkBase12 sink) : this(sink, (object)null)
		{
		}

		/// <summary>
		/// Defaults are write mode 0 (CREATE), an empty file path and format code 0 (AUTOMATIC). A
		/// null owner and a PgpException during setup are handled as in DocumentSession's
		/// constructor.
		/// </summary>
		public OutputWriter(EventSinkBase12 sink, object owner)
		{
			eventSink = sink;
			try
			{
				writer = new SegmentLevel3(this, ((owner == null) ? ((object)this) : owner));
				writer.SetFileWriteMode(0);
				writer.SetFilePath("");
				writer.SetElementIndex(0);
			}
			catch (PgpException)
			{
			}
		}

		public void Dispose()
		{
			if (writer != null)
			{
				writer.Dispose();
				writer = (SegmentLevel3)null;
			}
		}

		public void SetEventSink(EventSinkBase12 sink)
		{
			eventSink = sink;
		}

		public int GetMode()
		{
			return writer.GetFileWriteMode();
		}

		public string GetModeName()
		{
			try
			{
				int mode = GetMode();
				switch (mode)
				{
				case 0:
					return "CREATE";
				case 1:
					return "OVERWRITE";
				case 2:
					return "APPEND";
				default:
					throw new PgpException("The Enum value '" + mode + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetMode(int value)
		{
			try
			{
				writer.SetFileWriteMode(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "CREATE":
					SetMode(0);
					break;
				case "OVERWRITE":
					SetMode(1);
					break;
				case "APPEND":
					SetMode(2);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns what GetOutputBytes yields; there is no try block, so a PgpException is not
		/// converted.
		/// </summary>
		public byte[] GetBytes()
		{
			return writer.GetOutputBytes();
		}

		/// <summary>
		/// Content maps to the writer's file path, which the constructor sets to the empty string.
		/// </summary>
		public string GetContent()
		{
			return writer.GetFilePath();
		}

		public void SetContent(string value)
		{
			try
			{
				writer.SetFilePath(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The upcast to ComponentBase selects that type's GetElementIndex. It matters only if
		/// SegmentLevel3 declares a hiding member of the same name.
		/// </summary>
		public int GetFormatCode()
		{
			return ((ComponentBase)writer).GetElementIndex();
		}

		/// <summary>
		/// Example: after SetFormatName("sef") the code is 3 and this returns SEF.
		/// </summary>
		public string GetFormatName()
		{
			try
			{
				int formatCode = GetFormatCode();
				switch (formatCode)
				{
				case 0:
					return "AUTOMATIC";
				case 1:
					return "BINARY";
				case 2:
					return "BIZ_TALK";
				case 3:
					return "SEF";
				case 4:
					return "BOTS";
				case 5:
					return "ALTOVA";
				case 6:
					return "JSON";
				default:
					throw new PgpException("The Enum value '" + formatCode + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetFormatCode(int value)
		{
			try
			{
				writer.SetElementIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetFormatName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "AUTOMATIC":
					SetFormatCode(0);
					break;
				case "BINARY":
					SetFormatCode(1);
					break;
				case "BIZ_TALK":
					SetFormatCode(2);
					break;
				case "SEF":
					SetFormatCode(3);
					break;
				case "BOTS":
					SetFormatCode(4);
					break;
				case "ALTOVA":
					SetFormatCode(5);
					break;
				case "JSON":
					SetFormatCode(6);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetLineMode()
		{
			return writer.GetNewlineMode();
		}

		/// <summary>
		/// The same NONE, CR, LF, CRLF table as DocumentSession.GetLineEndingName, here applied to
		/// the writer's newline mode.
		/// </summary>
		public string GetLineModeName()
		{
			try
			{
				int lineMode = GetLineMode();
				switch (lineMode)
				{
				case 0:
					return "NONE";
				case 1:
					return "CR";
				case 2:
					return "LF";
				case 3:
					return "CRLF";
				default:
					throw new PgpException("The Enum value '" + lineMode + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetLineMode(int value)
		{
			try
			{
				writer.SetNewlineMode(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetLineModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "NONE":
					SetLineMode(0);
					break;
				case "CR":
					SetLineMode(1);
					break;
				case "LF":
					SetLineMode(2);
					break;
				case "CRLF":
					SetLineMode(3);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// From here on, each operation calls one writer method whose name can differ from the
		/// wrapper's. For example, Begin ends a functional group, Flush starts one, and Skip is
		/// what calls writer.Flush. Check the body before relying on a wrapper's name.
		/// </summary>
		public void WriteEntry(string name, string value)
		{
			try
			{
				writer.WriteReport(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string ReadValue(string name)
		{
			try
			{
				return writer.Config(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls EndFunctionalGroup; the matching StartFunctionalGroup is reached through Flush.
		/// </summary>
		public void Begin()
		{
			try
			{
				writer.EndFunctionalGroup();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls EndInterchange; the matching StartInterchange is reached through SetPath.
		/// </summary>
		public void Finish()
		{
			try
			{
				writer.EndInterchange();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls EndTransaction; the matching StartTransaction is reached through WriteLine.
		/// </summary>
		public void Abort()
		{
			try
			{
				writer.EndTransaction();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetBuffer()
		{
			try
			{
				return writer.GetJsonOutput();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls EndElement; StartElement is reached through Unlock, and WriteEmptyElement through
		/// Lock.
		/// </summary>
		public void Commit()
		{
			try
			{
				writer.EndElement();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls FinishSegment, while WriteSegment and WriteRawSegment are reached through
		/// ProcessLine and ValidateText.
		/// </summary>
		public void Rewind()
		{
			try
			{
				writer.FinishSegment();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Skip()
		{
			try
			{
				writer.Flush();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void AppendText(string value)
		{
			try
			{
				writer.ApplySchema(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The stream must be a ByteStream2, or the cast throws an unconverted
		/// InvalidCastException; Store below has the same requirement.
		/// </summary>
		public void Load(System.IO.Stream stream)
		{
			try
			{
				writer.ApplySchemaStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls StartRepeatedElement, not any close operation.
		/// </summary>
		public void Close()
		{
			try
			{
				writer.StartRepeatedElement();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Seek()
		{
			try
			{
				writer.ResetState();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Store(System.IO.Stream stream)
		{
			try
			{
				writer.SetOutputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Calls StartComponent; component text is written through EncodeText.
		/// </summary>
		public void Truncate()
		{
			try
			{
				writer.StartComponent();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Lock()
		{
			try
			{
				writer.WriteEmptyElement();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Unlock()
		{
			try
			{
				writer.StartElement();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Flush()
		{
			try
			{
				writer.StartFunctionalGroup();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetPath(string value)
		{
			try
			{
				writer.StartInterchange(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ProcessLine(string value)
		{
			try
			{
				writer.WriteSegment(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void WriteLine(string value)
		{
			try
			{
				writer.StartTransaction(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void EncodeText(string value)
		{
			try
			{
				writer.WriteComponentString(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ParseText(string value)
		{
			try
			{
				writer.WriteElement(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void ValidateText(string value)
		{
			try
			{
				writer.WriteRawSegment(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The sink field is typed EventSinkBase12, but each event casts it to
		/// SessionEventHandlerBase. A sink of another EventSinkBase12 subtype makes the event throw
		/// InvalidCastException instead of being skipped, while a null sink drops the event.
		/// </summary>
		public virtual void WriteSignatureCode(int code, string message)
		{
			EventSinkBase12 sink = eventSink;
			if (sink != null)
			{
				((SessionEventHandlerBase)sink).StateCode(code, message);
			}
		}

		/// <summary>
		/// The byte array passes to StateBlob as the same reference; this method copies nothing.
		/// </summary>
		public virtual void WriteSignatureBytes(byte[] data)
		{
			EventSinkBase12 sink = eventSink;
			if (sink != null)
			{
				((SessionEventHandlerBase)sink).StateBlob(data);
			}
		}

		public virtual void WriteSignatureRecord(int code, string name, int index, string path, string type, string value, int flags)
		{
			EventSinkBase12 sink = eventSink;
			if (sink != null)
			{
				((SessionEventHandlerBase)sink).StateFull(code, name, index, path, type, value, flags);
			}
		}
	}
	/// <summary>
	/// Do-nothing defaults for EdiInterchange's events. EdiInterchange casts its sink to this type
	/// before each event, so sinks given to it must derive from here.
	/// </summary>
	internal abstract class EdiEventHandlerBase : EdiEventSink
	{
		public virtual void DialNamedProgress(string name, string path, int index, string value)
		{
		}

		public virtual void DialTriple(string name, string path, string value)
		{
		}

		public virtual void DialComplete()
		{
		}

		public virtual void DialProgress(string name, string path, int index, string value)
		{
		}

		public virtual void DialStatus(int code, string message)
		{
		}

		public virtual void DialPair(string name, string value)
		{
		}

		public virtual void DialQuad(string name, string path, string type, string value)
		{
		}

		public virtual void DialTripleAlt(string name, string path, string value)
		{
		}

		public virtual void DialTripleBeta(string name, string path, string value)
		{
		}

		public virtual void DialName(string text)
		{
		}

		public virtual void DialQuadAlt(string name, string path, string type, string value)
		{
		}

		public virtual void DialFullProgress(int code, string name, int index, string path, string type, string text, string value, int flags)
		{
		}

		protected EdiEventHandlerBase()
		{
		}
	}
	/// <summary>
	/// Wraps one LoopLevel4 parser. Besides settings and operations, it exposes the parser's node
	/// list through index-based GetSegment accessors.
	/// </summary>
	internal class EdiInterchange : IEdiApi, IAccountWriter, IDisposable
	{
		/// <summary>
		/// Codes for GetScope and SetScope, stored in the parser's delimiter mode.
		/// </summary>
		public const int EntireDocumentScope = 0;
		public const int InterchangeScope = 1;
		public const int TransactionScope = 2;
		public const int NoneScope = 3;
		public const int AutomaticFormat = 0;
		public const int BinaryFormat = 1;
		public const int BizTalkFormat = 2;
		public const int SefFormat = 3;
		public const int BotsFormat = 4;
		public const int AltovaFormat = 5;
		public const int JsonFormat = 6;
		/// <summary>
		/// Codes returned by GetSegmentKind. GetSegmentKindName follows the same order, but its
		/// name for 7 is TRANSACTION_SEGMENT, not a body name.
		/// </summary>
		public const int SegmentNone = 0;
		public const int SegmentInterchange = 1;
		public const int SegmentFunctionalGroup = 2;
		public const int SegmentTransaction = 3;
		public const int SegmentInterchangeHeader = 4;
		public const int SegmentFunctionalGroupHeader = 5;
		public const int SegmentTransactionHeader = 6;
		public const int SegmentTransactionBody = 7;
		public const int SegmentTransactionLoop = 8;
		public const int SegmentTransactionFooter = 9;
		public const int SegmentFunctionalGroupFooter = 10;
		public const int SegmentInterchangeFooter = 11;
		private LoopLevel4 parser;
		private EdiEventSink eventSink;
		public EdiInterchange() : this((EdiEventSink)null)
		{
		}

		public EdiInterchange(EdiEventSink sink) : this(sink, (object)null)
		{
		}

		/// <summary>
		/// Defaults are scope 0 (ENTIRE_DOCUMENT), an empty input string and format 0 (AUTOMATIC).
		/// The setup also calls ValidatePath with an empty string, the same call SetHeaderValue
		/// makes. A null owner and a setup PgpException are handled as in the other wrappers.
		/// </summary>
		public EdiInterchange(EdiEventSink sink, object owner)
		{
			eventSink = sink;
			try
			{
				parser = new LoopLevel4(this, ((owner == null) ? ((object)this) : owner));
				parser.SetDelimiterMode(0);
				parser.SetInputString("");
				parser.SetElementIndex(0);
				parser.ValidatePath("");
			}
			catch (PgpException)
			{
			}
		}

		public void Dispose()
		{
			if (parser != null)
			{
				parser.Dispose();
				parser = (LoopLevel4)null;
			}
		}

		public void SetEventSink(EdiEventSink sink)
		{
			eventSink = sink;
		}

		public int GetScope()
		{
			return parser.GetDelimiterMode();
		}

		public string GetScopeName()
		{
			try
			{
				int scope = GetScope();
				switch (scope)
				{
				case 0:
					return "ENTIRE_DOCUMENT";
				case 1:
					return "INTERCHANGE";
				case 2:
					return "TRANSACTION";
				case 3:
					return "NONE";
				default:
					throw new PgpException("The Enum value '" + scope + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetScope(int value)
		{
			try
			{
				parser.SetDelimiterMode(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetScopeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "ENTIRE_DOCUMENT":
					SetScope(0);
					break;
				case "INTERCHANGE":
					SetScope(1);
					break;
				case "TRANSACTION":
					SetScope(2);
					break;
				case "NONE":
					SetScope(3);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// No member of this class sets this value.
		/// </summary>
		public string GetControlChar()
		{
			return parser.GetSyncLock();
		}

		/// <summary>
		/// SetSeparator writes the parser's input string, which GetTerminator reads back.
		/// GetSeparator reads the pending segments instead, so it does not return a value set
		/// through SetSeparator.
		/// </summary>
		public string GetSeparator()
		{
			return parser.GetPendingSegments();
		}

		public string GetTerminator()
		{
			return parser.GetInputString();
		}

		public void SetSeparator(string value)
		{
			try
			{
				parser.SetInputString(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// GetRepeatChar and SetRepeatChar use the same parser input data.
		/// </summary>
		public string GetRepeatChar()
		{
			return parser.GetInputData();
		}

		public void SetRepeatChar(string value)
		{
			try
			{
				parser.SetInputData(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns a long character count; the class has no setter for it.
		/// </summary>
		public long GetMaxSize()
		{
			return parser.GetCharacterCount();
		}

		public int GetFormatCode()
		{
			return parser.GetElementIndex();
		}

		public string GetFormatName()
		{
			try
			{
				int formatCode = GetFormatCode();
				switch (formatCode)
				{
				case 0:
					return "AUTOMATIC";
				case 1:
					return "BINARY";
				case 2:
					return "BIZ_TALK";
				case 3:
					return "SEF";
				case 4:
					return "BOTS";
				case 5:
					return "ALTOVA";
				case 6:
					return "JSON";
				default:
					throw new PgpException("The Enum value '" + formatCode + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetFormatCode(int value)
		{
			try
			{
				parser.SetElementIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void SetFormatName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (value.ToUpper())
				{
				case "AUTOMATIC":
					SetFormatCode(0);
					break;
				case "BINARY":
					SetFormatCode(1);
					break;
				case "BIZ_TALK":
					SetFormatCode(2);
					break;
				case "SEF":
					SetFormatCode(3);
					break;
				case "BOTS":
					SetFormatCode(4);
					break;
				case "ALTOVA":
					SetFormatCode(5);
					break;
				case "JSON":
					SetFormatCode(6);
					break;
				default:
					throw new PgpException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public int GetVersion()
		{
			return parser.GetCurrentLevel();
		}

		/// <summary>
		/// Valid indexes for the indexed segment members are 0 through this count minus one, and
		/// those members do no bounds checks of their own. Each call fetches the node list again.
		/// </summary>
		public int GetSegmentCount()
		{
			return parser.GetNodeList().Count;
		}

		/// <summary>
		/// Each indexed accessor casts the node to CompositeElement, so a node of another type
		/// throws InvalidCastException. Like the other indexed getters, this one does not wrap
		/// exceptions.
		/// </summary>
		public int GetSegmentLevel(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetComponentCount();
		}

		public int GetSegmentFlag(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetComponentIndex();
		}

		/// <summary>
		/// Writes the component index that GetSegmentFlag reads, on the same node.
		/// </summary>
		public void SetSegmentFlag(int index, int value)
		{
			try
			{
				((CompositeElement)parser.GetNodeList()[index]).SetComponentIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSegmentName(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetCurrentComponentValue();
		}

		public string GetSegmentValue(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetCurrentTypeName();
		}

		public string GetSegmentData(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetCurrentDisplayValue();
		}

		public string GetSegmentType(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetCurrentSchemaPattern();
		}

		public string GetSegmentCode(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetCurrentSchemaClass();
		}

		public string GetSegmentPath(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetTypeName();
		}

		public string GetSegmentId(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetRepetitionValue();
		}

		public int GetSegmentPosition(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetRepeatCount();
		}

		/// <summary>
		/// GetSegmentLength reads the separator code, but SetSegmentLength sets the repetition
		/// index. A value set through SetSegmentLength is therefore not what this returns.
		/// </summary>
		public int GetSegmentLength(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetSeparatorCode();
		}

		public void SetSegmentLength(int index, int value)
		{
			try
			{
				((CompositeElement)parser.GetNodeList()[index]).SetRepetitionIndex(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSegmentText(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetSchemaClassName();
		}

		public string GetSegmentRaw(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetSchemaPattern();
		}

		public string GetSegmentLabel(int index)
		{
			return ((CompositeElement)parser.GetNodeList()[index]).GetCurrentSeparator();
		}

		/// <summary>
		/// Reads the parser's current path; SetHeaderValue passes its value to ValidatePath.
		/// </summary>
		public string GetHeaderValue()
		{
			return parser.GetCurrentPath();
		}

		public void SetHeaderValue(string value)
		{
			try
			{
				parser.ValidatePath(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSender()
		{
			return parser.GetElementName();
		}

		public int GetIndex()
		{
			return parser.GetRepetitionCount();
		}

		public int GetSegmentKind()
		{
			return parser.GetCurrentType();
		}

		/// <summary>
		/// Example: code 5 returns FUNCTIONAL_GROUP_HEADER, and a code of 12 or a negative code
		/// leaves as CryptoException.
		/// </summary>
		public string GetSegmentKindName()
		{
			try
			{
				int segmentKind = GetSegmentKind();
				switch (segmentKind)
				{
				case 0:
					return "NONE";
				case 1:
					return "INTERCHANGE";
				case 2:
					return "FUNCTIONAL_GROUP";
				case 3:
					return "TRANSACTION";
				case 4:
					return "INTERCHANGE_HEADER";
				case 5:
					return "FUNCTIONAL_GROUP_HEADER";
				case 6:
					return "TRANSACTION_HEADER";
				case 7:
					return "TRANSACTION_SEGMENT";
				case 8:
					return "TRANSACTION_LOOP";
				case 9:
					return "TRANSACTION_FOOTER";
				case 10:
					return "FUNCTIONAL_GROUP_FOOTER";
				case 11:
					return "INTERCHANGE_FOOTER";
				default:
					throw new PgpException("The Enum value '" + segmentKind + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetGroupName()
		{
			return parser.GetCurrentValue();
		}

		public string GetToken()
		{
			return parser.GetElementValue();
		}

		/// <summary>
		/// Passes the pair to WriteReport, the same call OutputWriter.WriteEntry makes on its
		/// writer.
		/// </summary>
		public void SetPair(string name, string value)
		{
			try
			{
				parser.WriteReport(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string ResolveName(string name)
		{
			try
			{
				return parser.Config(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string ReadAll()
		{
			try
			{
				return parser.GetJsonOutput();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetNextValue()
		{
			try
			{
				return parser.GetDocumentXml();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Reset calls ValidateCompleteness, while Commit below calls parser.Reset and Validate
		/// runs ParseInput. Go by the bodies, not the names.
		/// </summary>
		public void Reset()
		{
			try
			{
				parser.ValidateCompleteness();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetStatus()
		{
			try
			{
				return parser.ThrowNotImplemented();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// HasValue uses PathExists and Contains uses HasPath, two separate parser checks.
		/// </summary>
		public bool HasValue(string path)
		{
			try
			{
				return parser.PathExists(path);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void LoadText(string value)
		{
			try
			{
				parser.ApplySchema(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// The stream must be a ByteStream2; the cast's InvalidCastException is not converted to
		/// CryptoException.
		/// </summary>
		public void LoadStream(System.IO.Stream stream)
		{
			try
			{
				parser.ApplySchemaStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Validate()
		{
			try
			{
				parser.ParseInput();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public void Commit()
		{
			try
			{
				parser.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Sets the stream as the parser's input through SetInputStream, with the same ByteStream2
		/// cast rule.
		/// </summary>
		public void Write(System.IO.Stream stream)
		{
			try
			{
				parser.SetInputStream((ByteStream2)stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public bool Contains(string path)
		{
			try
			{
				return parser.HasPath(path);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// As in OutputWriter, each event casts the sink, here to EdiEventHandlerBase. A null sink
		/// drops the event, and a sink of another EdiEventSink subtype throws InvalidCastException.
		/// </summary>
		public virtual void WriteAccountNote(string name, string path, int index, string value)
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialNamedProgress(name, path, index, value);
			}
		}

		public virtual void WriteAccountTag(string name, string path, string value)
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialTriple(name, path, value);
			}
		}

		public virtual void FlushAccount()
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialComplete();
			}
		}

		public virtual void WriteAccountField(string name, string path, int index, string value)
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialProgress(name, path, index, value);
			}
		}

		public virtual void WriteAccountCode(int code, string message)
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialStatus(code, message);
			}
		}

		public virtual void WriteAccountPair(string name, string value)
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialPair(name, value);
			}
		}

		public virtual void WriteAccountTitle(string name, string path, string type, string value)
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialQuad(name, path, type, value);
			}
		}

		public virtual void WriteAccountLabel(string name, string path, string value)
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialTripleAlt(name, path, value);
			}
		}

		public virtual void WriteAccountEntry(string name, string path, string value)
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialTripleBeta(name, path, value);
			}
		}

		public virtual void WriteAccountName(string text)
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialName(text);
			}
		}

		public virtual void WriteAccountDetail(string name, string path, string type, string value)
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialQuadAlt(name, path, type, value);
			}
		}

		/// <summary>
		/// Passes all eight arguments to DialFullProgress in their original order.
		/// </summary>
		public virtual void WriteAccountRecord(int code, string name, int index, string path, string type, string text, string value, int flags)
		{
			EdiEventSink sink = eventSink;
			if (sink != null)
			{
				((EdiEventHandlerBase)sink).DialFullProgress(code, name, index, path, type, text, value, flags);
			}
		}
	}
	/// <summary>
	/// Empty virtual defaults for validation events, so subclasses override only what they handle;
	/// none of the wrappers here cast to this type.
	/// </summary>
	internal abstract class ValidationEventHandlerBase : ValidationEventSink
	{
		public virtual void ScriptNamedProgress(string name, string path, int index, string value)
		{
		}

		public virtual void ScriptTriple(string name, string path, string value)
		{
		}

		public virtual void ScriptComplete()
		{
		}

		public virtual void ScriptProgress(string name, string path, int index, string value)
		{
		}

		public virtual void ScriptStatus(int code, string message)
		{
		}

		public virtual void ScriptPair(string name, string value)
		{
		}

		public virtual void ScriptQuad(string name, string path, string type, string value)
		{
		}

		public virtual void ScriptTripleAlt(string name, string path, string value)
		{
		}

		public virtual void ScriptTripleBeta(string name, string path, string value)
		{
		}

		public virtual void ScriptName(string text)
		{
		}

		public virtual void ScriptQuadAlt(string name, string path, string type, string value)
		{
		}

		/// <summary>
		/// Eight-argument record event with the same parameter order as DialFullProgress.
		/// </summary>
		public virtual void ScriptFull(int code, string name, int index, string path, string type, string text, string value, int flags)
		{
		}

		protected ValidationEventHandlerBase()
		{
		}
	}
}
