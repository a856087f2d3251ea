/*
 * Wraps a SegmentLevel4 writer behind configuration and write calls, and relays its error, binary
 * and element callbacks to an optional IParseEventSink. Setters forward to the writer and rewrap
 * PgpException as CryptoException. The write-mode, indent and newline codes have upper-case string
 * forms, mapped in both directions. Each start, write or end call goes to exactly one writer
 * method, often one with a different name, so the comments below name the target so that pairs can
 * be matched. The writer holds all output and settings.
 */
using System;
using System.IO;

namespace Ixvazo
{

	internal class StreamWriterAdapter:StreamWriterAdapterBase, ISignatureWriter, IDisposable
	{
		/// <summary>
		/// These are write-mode codes. The constructor sets 0, and GetWriteModeName throws for
		/// anything outside 0 to 2.
		/// </summary>
		public const int CreateMode = 0;
		public const int OverwriteMode = 1;
		public const int AppendMode = 2;
		/// <summary>
		/// Indent codes run from 0 to 6 and have the same names as in GetIndentName.
		/// </summary>
		public const int AutomaticIndent = 0;
		public const int BinaryIndent = 1;
		public const int BizTalkIndent = 2;
		public const int SefIndent = 3;
		public const int BotsIndent = 4;
		public const int AltovaIndent = 5;
		public const int JsonIndent = 6;
		/// <summary>
		/// Newline codes run from 0 to 3. The constructor leaves this setting at the writer's own
		/// value.
		/// </summary>
		public const int NoneNewLine = 0;
		public const int CrNewLine = 1;
		public const int LfNewLine = 2;
		public const int CrLfNewLine = 3;
		/// <summary>
		/// Holds the output and every setting. Dispose sets it to null.
		/// </summary>
		private SegmentLevel4 writer;

		/// <summary>
		/// Receives the WriteSignature* callbacks. When it is null they are dropped, and SetHandler
		/// can replace it at any time.
		/// </summary>
		private IParseEventSink handler;

		public StreamWriterAdapter() : this((IParseEventSink) null)
		{
		}

		public StreamWriterAdapter(IParseEventSink eventHandler) : this(eventHandler, (object) null)
		{
		}

		/// <summary>
		/// A null owner is replaced by this adapter. The defaults are write mode 0, an empty file
		/// path and indent code 0.
		/// </summary>
		public StreamWriterAdapter(IParseEventSink eventHandler, object owner)
		{
			handler = eventHandler;
			// A PgpException thrown while creating or configuring the writer is swallowed. If the
			// SegmentLevel4 constructor itself throws, writer stays null.
			try
			{
				writer = new SegmentLevel4(this, owner == null ? this : owner);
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
			// A second call finds null and does nothing. Later calls through writer throw
			// NullReferenceException.
			if (writer != null)
			{
				writer.Dispose();
				writer = null;
			}
		}

		public void SetHandler(IParseEventSink eventHandler)
		{
			handler = eventHandler;
		}

		public int GetWriteMode()
		{
			return writer.GetFileWriteMode();
		}

		/// <exception cref="CryptoException"/>
		public string GetWriteModeName()
		{
			try
			{
				int code = this.GetWriteMode();
				// For example, 2 returns "APPEND", while 3 throws "The Enum value '3' is invalid."
				// wrapped in CryptoException.
				switch (code)
				{
					case 0:
						return "CREATE";
					case 1:
						return "OVERWRITE";
					case 2:
						return "APPEND";
					default:
						throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetWriteMode(int value)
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

		/// <exception cref="CryptoException"/>
		public void SetWriteModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// Matching ignores case, so "overwrite" selects 1. A null name is rejected before
				// ToUpper.
				switch (value.ToUpper())
				{
					case "CREATE":
						this.SetWriteMode(0);
						break;

					case "OVERWRITE":
						this.SetWriteMode(1);
						break;

					case "APPEND":
						this.SetWriteMode(2);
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

		public byte[] GetContentBytes()
		{
			// Returns the bytes from GetOutputBytes.
			return writer.GetOutputBytes();
		}

		public string GetContentText()
		{
			// Reads the file path, which SetContentText writes and the constructor sets to an
			// empty string.
			return writer.GetFilePath();
		}

		/// <exception cref="CryptoException"/>
		public void SetContentText(string value)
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

		public int GetIndentCode()
		{
			// Reads the index through a ComponentBase cast, while SetIndentCode sets it directly
			// on the writer.
			return ((ComponentBase)writer).GetElementIndex();
		}

		/// <exception cref="CryptoException"/>
		public string GetIndentName()
		{
			try
			{
				int code = this.GetIndentCode();
				switch (code)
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
						throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetIndentCode(int value)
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

		/// <exception cref="CryptoException"/>
		public void SetIndentName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// Names must equal GetIndentName's output after upper-casing, so "biz_talk"
				// selects 2.
				switch (value.ToUpper())
				{
					case "AUTOMATIC":
						this.SetIndentCode(0);
						break;

					case "BINARY":
						this.SetIndentCode(1);
						break;

					case "BIZ_TALK":
						this.SetIndentCode(2);
						break;

					case "SEF":
						this.SetIndentCode(3);
						break;

					case "BOTS":
						this.SetIndentCode(4);
						break;

					case "ALTOVA":
						this.SetIndentCode(5);
						break;

					case "JSON":
						this.SetIndentCode(6);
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

		public int GetNewLineCode()
		{
			// Returns the writer's GetNewlineMode code.
			return writer.GetNewlineMode();
		}

		/// <exception cref="CryptoException"/>
		public string GetNewLineName()
		{
			try
			{
				int code = GetNewLineCode();
				switch (code)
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
						throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetNewLineCode(int value)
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

		/// <exception cref="CryptoException"/>
		public void SetNewLineName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// For example, "lf" selects 2. Any other spelling throws.
				switch (value.ToUpper())
				{
					case "NONE":
						SetNewLineCode(0);
						break;

					case "CR":
						SetNewLineCode(1);
						break;

					case "LF":
						SetNewLineCode(2);
						break;

					case "CRLF":
						SetNewLineCode(3);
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

		/// <exception cref="CryptoException"/>
		public void AddEntry(string name, string value)
		{
			try
			{
				// Passes the name and value pair to WriteReport.
				writer.WriteReport(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public string ResolveEntry(string name)
		{
			try
			{
				return writer.ApplyConfig(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void CloseWriter()
		{
			try
			{
				// Calls EndFunctionalGroup, which closes what ClearWriter opens with
				// StartFunctionalGroup.
				writer.EndFunctionalGroup();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void DisposeWriter()
		{
			try
			{
				// Calls EndInterchange, the counterpart of StartInterchange reached through
				// SetSchemaPath. It does not release the writer; Dispose does that.
				writer.EndInterchange();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void FinishWriter()
		{
			try
			{
				// Calls EndTransaction, the counterpart of StartTransaction reached through
				// SetTargetPath.
				writer.EndTransaction();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public string GetSourceText()
		{
			try
			{
				// Returns the text from the writer's GetJsonOutput.
				return writer.GetJsonOutput();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void BeginDocument()
		{
			try
			{
				// Calls EndElement, the closing counterpart of StartElement, which ResetWriter
				// calls.
				writer.EndElement();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void EndDocument()
		{
			try
			{
				// Calls FinishSegment.
				writer.FinishSegment();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void CommitWriter()
		{
			try
			{
				// Calls the writer's own Flush.
				writer.Flush();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetOutputPath(string value)
		{
			try
			{
				// Passes the value to ApplyInputSetting.
				writer.ApplyInputSetting(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void WriteStream(System.IO.Stream stream)
		{
			try
			{
				// Hands the stream to AttachStream. It must be a ByteStream2, or the cast throws
				// InvalidCastException, which is not wrapped.
				writer.AttachStream((ByteStream2) stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void Rewind()
		{
			try
			{
				// Calls StartRepeatedElement.
				writer.StartRepeatedElement();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void FlushWriter()
		{
			try
			{
				// Calls ResetState on the writer.
				writer.ResetState();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void ReadStream(System.IO.Stream stream)
		{
			try
			{
				// Passes the stream to SetOutputStream, with the same ByteStream2 requirement.
				writer.SetOutputStream((ByteStream2) stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void EndElement()
		{
			try
			{
				// Calls StartComponent.
				writer.StartComponent();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void BeginElement()
		{
			try
			{
				// Calls WriteEmptyElement.
				writer.WriteEmptyElement();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void ResetWriter()
		{
			try
			{
				// Calls StartElement, which pairs with the EndElement reached through
				// BeginDocument.
				writer.StartElement();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void ClearWriter()
		{
			try
			{
				// Calls StartFunctionalGroup, which CloseWriter ends.
				writer.StartFunctionalGroup();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetSchemaPath(string value)
		{
			try
			{
				// Passes the value to StartInterchange, which DisposeWriter ends.
				writer.StartInterchange(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetSchemaSource(string value)
		{
			try
			{
				// Passes the value to WriteSegment.
				writer.WriteSegment(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetTargetPath(string value)
		{
			try
			{
				// Passes the value to StartTransaction, which FinishWriter ends.
				writer.StartTransaction(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetBaseName(string value)
		{
			try
			{
				// Passes the value to WriteComponentString.
				writer.WriteComponentString(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetBaseText(string value)
		{
			try
			{
				// Passes the value to WriteElement.
				writer.WriteElement(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetDefaultText(string value)
		{
			try
			{
				// Passes the value to WriteRawSegment.
				writer.WriteRawSegment(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each WriteSignature* method relays to one handler callback and does nothing when no
		/// handler is set. The methods are virtual, so a subclass can react without a handler.
		/// </summary>
		public virtual void WriteSignatureCode(int code, string message)
		{
			if (handler != null)
			{
				handler.OnErrorRaised(code, message);
			}
		}

		public virtual void WriteSignatureBytes(byte[] data)
		{
			if (handler != null)
			{
				handler.OnBinaryData(data);
			}
		}

		public virtual void WriteSignatureRecord(int code, string name, int position, string path, string value, string description, int line)
		{
			if (handler != null)
			{
				// The arguments keep the same order as OnElementDeclared's parameters, ending with
				// the line number.
				handler.OnElementDeclared(code, name, position, path, value, description, line);
			}
		}
	}
}
