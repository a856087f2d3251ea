/*
 * Wraps an OpenLoopLevel3 translator behind a settings-and-run API and relays session callbacks to
 * an optional ValidationEventSink. Plain getters read a translator value directly, and setters
 * that reach the translator forward the value and rewrap any PgpException as CryptoException. The
 * format, indent and newline settings are integer codes that also have string forms: the
 * Get...Name methods map a code to an upper-case name, and the Set...Name methods upper-case a
 * name and map it back to a code. The translator holds all configuration, and Flush runs its
 * Translate with whatever was set before.
 */
using System;
using System.IO;

namespace Ixvazo
{

	/// <summary>
	/// The processor passes itself as the first argument to the translator's constructor, and
	/// implements ISessionWriter through the WriteSession* methods at the end.
	/// </summary>
	internal class DocumentProcessor2:DocumentProcessorBase, ISessionWriter, IDisposable
	{
		/// <summary>
		/// These are input and output format codes. Only 0, 1 and 5 have names, so GetFormatName
		/// and GetLayoutName throw for codes 2 to 4.
		/// </summary>
		public const int XmlFormat = 0;
		public const int JsonFormat = 1;
		public const int VdaFormat = 5;
		/// <summary>
		/// These use the same values as the format codes above.
		/// </summary>
		public const int XmlMode = 0;
		public const int JsonMode = 1;
		public const int VdaMode = 5;
		/// <summary>
		/// Indent codes run from 0 to 6 and match the names GetIndentName returns. The constructor
		/// sets code 0.
		/// </summary>
		public const int AutomaticIndent = 0;
		public const int BinaryIndent = 1;
		public const int BizTalkIndent = 2;
		public const int SefIndent = 3;
		public const int BotsIndent = 4;
		public const int AltovaIndent = 5;
		public const int JsonIndent = 6;
		/// <summary>
		/// Newline codes run from 0 to 3 and match GetNewLineName. The constructor does not set
		/// this one, so it starts at the translator's own value.
		/// </summary>
		public const int NoneNewLine = 0;
		public const int CrNewLine = 1;
		public const int LfNewLine = 2;
		public const int CrLfNewLine = 3;

		/// <summary>
		/// Holds every setting and does the translation. Dispose sets it to null.
		/// </summary>
		private OpenLoopLevel3 translator;

		/// <summary>
		/// Receives the relayed session callbacks. When it is null those callbacks are dropped, and
		/// SetEventSink can replace it at any time.
		/// </summary>
		private ValidationEventSink sink;

		/// <summary>
		/// With no sink, every WriteSession* call does nothing until SetEventSink supplies one.
		/// </summary>
		public DocumentProcessor2() : this((ValidationEventSink) null)
		{
		}

		public DocumentProcessor2(ValidationEventSink eventSink) : this(eventSink, (object) null)
		{
		}

		/// <summary>
		/// A null owner is replaced by this processor, so the translator never gets a null second
		/// argument. The defaults applied are overwrite off, indent code 0 and schema-id use off.
		/// </summary>
		public DocumentProcessor2(ValidationEventSink eventSink, object owner)
		{
			sink = eventSink;
			// A PgpException thrown while creating or configuring the translator is caught here
			// and not passed on. If the OpenLoopLevel3 constructor itself throws, translator stays
			// null.
			try
			{
				translator = new OpenLoopLevel3(this, owner == null ? this : owner);
				translator.Overwrite(false);
				translator.SetElementIndex(0);
				translator.UseSchemaId(false);
			}
			catch (PgpException)
			{
			}
		}

		public void Dispose()
		{
			// A second Dispose finds null and does nothing. Any later accessor that goes through
			// translator throws NullReferenceException.
			if (translator != null)
			{
				translator.Dispose();
				translator = null;
			}
		}

		public void SetEventSink(ValidationEventSink eventSink)
		{
			sink = eventSink;
		}

		public string DisplayLabel()
		{
			// Reads InputText, the same value SetRootName writes.
			return translator.InputText();
		}

		/// <exception cref="CryptoException"/>
		public void SetRootName(string value)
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

		public string GetRootName()
		{
			// Reads InputFileName, which SetRootNamespace writes.
			return translator.InputFileName();
		}

		/// <exception cref="CryptoException"/>
		public void SetRootNamespace(string value)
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

		public int GetRootNamespaceIndex()
		{
			// Returns the raw input-format code, which GetFormatName turns into a name.
			return translator.InputFormat();
		}

		/// <exception cref="CryptoException"/>
		public string GetFormatName()
		{
			try
			{
				int code = GetRootNamespaceIndex();
				// For example, code 5 returns "VDA". Code 2 matches no case, so a PgpException
				// with message "The Enum value '2' is invalid." leaves wrapped in a
				// CryptoException.
				switch (code)
				{
					case 0:
						return "XML";
					case 1:
						return "JSON";
					case 5:
						return "VDA";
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
		public void SetFormatCode(int value)
		{
			try
			{
				// No range check happens here, so a code such as 3 reaches the translator
				// unchanged.
				translator.InputFormat(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetFormatName(string value)
		{
			try
			{
				// Null is rejected before ToUpper, which would otherwise throw
				// NullReferenceException instead of the wrapped PgpException.
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// Upper-casing makes the match ignore case, so "json" and "Json" both select code
				// 1. SetFormatCode does its own wrapping of translator errors.
				switch (value.ToUpper())
				{
					case "XML":
						this.SetFormatCode(0);
						break;

					case "JSON":
						this.SetFormatCode(1);
						break;

					case "VDA":
						this.SetFormatCode(5);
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

		public string GetCaseLabel()
		{
			// Reads OutputText, the output-side value that SetTextLabel writes.
			return translator.OutputText();
		}

		/// <exception cref="CryptoException"/>
		public void SetTextLabel(string value)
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

		public string GetTextLabel()
		{
			// Reads OutputFileName, which SetTagName writes.
			return translator.OutputFileName();
		}

		/// <exception cref="CryptoException"/>
		public void SetTagName(string value)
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

		public int GetTagCode()
		{
			// Returns the raw output-format code, which GetLayoutName maps using the same three
			// names as the input side.
			return translator.OutputFormat();
		}

		/// <exception cref="CryptoException"/>
		public string GetLayoutName()
		{
			try
			{
				int code = GetTagCode();
				switch (code)
				{
					case 0:
						return "XML";
					case 1:
						return "JSON";
					case 5:
						return "VDA";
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
		public void SetLayoutCode(int value)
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

		/// <exception cref="CryptoException"/>
		public void SetLayoutKind(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// Uses the same name table as SetFormatName, but the code goes to the output
				// format through SetLayoutCode.
				switch (value.ToUpper())
				{
					case "XML":
						this.SetLayoutCode(0);
						break;

					case "JSON":
						this.SetLayoutCode(1);
						break;

					case "VDA":
						this.SetLayoutCode(5);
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

		public bool IsEnabled()
		{
			// Reads the Overwrite flag, which the constructor sets to false and SetFlag changes.
			return translator.Overwrite();
		}

		/// <exception cref="CryptoException"/>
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

		public string GetSecondaryLabel()
		{
			// Returns the current renaming rule as the translator reports it. SetSecondaryText
			// replaces it through SetRenamingRule.
			return translator.CurrentRenamingRule();
		}

		/// <exception cref="CryptoException"/>
		public void SetSecondaryText(string value)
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

		public int GetPrimaryCount()
		{
			return translator.RenamingCount();
		}

		public int GetDepth()
		{
			// Reads the index through ClampRenamingIndex, while SetDepth chooses it through
			// SelectRenamingIndex.
			return translator.ClampRenamingIndex();
		}

		/// <exception cref="CryptoException"/>
		public void SetDepth(int value)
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

		public int GetIndentMode()
		{
			// Returns the indent code held as the translator's element index. It is 0 right after
			// construction.
			return translator.GetElementIndex();
		}

		/// <exception cref="CryptoException"/>
		public string GetIndentName()
		{
			try
			{
				int code = this.GetIndentMode();
				// For example, code 2 returns "BIZ_TALK" and code 7 throws a wrapped PgpException.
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
		public void SetIndentMode(int value)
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

		/// <exception cref="CryptoException"/>
		public void SetIndentName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// Names must equal GetIndentName's output after upper-casing, underscore included.
				// So "biz_talk" selects 2, while "BizTalk" throws.
				switch (value.ToUpper())
				{
					case "AUTOMATIC":
						this.SetIndentMode(0);
						break;

					case "BINARY":
						this.SetIndentMode(1);
						break;

					case "BIZ_TALK":
						this.SetIndentMode(2);
						break;

					case "SEF":
						this.SetIndentMode(3);
						break;

					case "BOTS":
						this.SetIndentMode(4);
						break;

					case "ALTOVA":
						this.SetIndentMode(5);
						break;

					case "JSON":
						this.SetIndentMode(6);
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

		public int GetNewLineMode()
		{
			// The newline code is stored in the translator's RevisionIndex.
			return translator.RevisionIndex();
		}

		/// <exception cref="CryptoException"/>
		public string GetNewLineName()
		{
			try
			{
				int code = GetNewLineMode();
				// For example, code 3 returns "CRLF".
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
		public void SetNewLineMode(int value)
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

		/// <exception cref="CryptoException"/>
		public void SetNewLineName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				// For example, "crlf" selects 3, while "CR LF" with a space matches nothing and
				// throws.
				switch (value.ToUpper())
				{
					case "NONE":
						SetNewLineMode(0);
						break;

					case "CR":
						SetNewLineMode(1);
						break;

					case "LF":
						SetNewLineMode(2);
						break;

					case "CRLF":
						SetNewLineMode(3);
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

		public bool HasFeature()
		{
			// Reads UseSchemaId, which is off after construction.
			return translator.UseSchemaId();
		}

		/// <exception cref="CryptoException"/>
		public void SetFeature(bool value)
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

		/// <exception cref="CryptoException"/>
		public void SetSchemaPath(string value)
		{
			try
			{
				// Hands the value to the translator's AddRenamingRuleLine.
				translator.AddRenamingRuleLine(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public string ResolveAlias(string value)
		{
			try
			{
				// Returns whatever the translator's ApplyConfig produces for the value.
				return translator.ApplyConfig(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public string GetSchemaSource()
		{
			try
			{
				// Returns the text from the translator's GetJsonOutput.
				return translator.GetJsonOutput();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void LoadSchema(string value)
		{
			try
			{
				// Passes the value to GenerateSchemaFile.
				translator.GenerateSchemaFile(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public string GetOutputPath()
		{
			try
			{
				// Returns the translator's ReservedFeature value.
				return translator.ReservedFeature();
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
				// Passes the value to LoadRenamingRules. AppendText calls the matching
				// SaveRenamingRules.
				translator.LoadRenamingRules(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void SetFilePath(string value)
		{
			try
			{
				// Passes the value to ApplyInputSetting.
				translator.ApplyInputSetting(value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void LoadFromStream(System.IO.Stream stream)
		{
			try
			{
				// The stream must be a ByteStream2. Any other Stream fails the cast with
				// InvalidCastException, which is not turned into CryptoException because only
				// PgpException is caught.
				translator.AttachStream((ByteStream2) stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void Reset()
		{
			try
			{
				// Calls ResetDefaults on the translator.
				translator.ResetDefaults();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void AppendText(string value)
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

		/// <exception cref="CryptoException"/>
		public void WriteToStream(System.IO.Stream stream)
		{
			try
			{
				// Passes the stream to SetInputStream, with the same ByteStream2 requirement as
				// LoadFromStream.
				translator.SetInputStream((ByteStream2) stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void ReadFromStream(System.IO.Stream stream)
		{
			try
			{
				// Passes the stream to SetOutputStream, again as a ByteStream2.
				translator.SetOutputStream((ByteStream2) stream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <exception cref="CryptoException"/>
		public void Flush()
		{
			try
			{
				// Runs Translate with the input, output and options set before this call.
				translator.Translate();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Each WriteSession* method relays its arguments unchanged to one sink method and does
		/// nothing when no sink is set. The methods are virtual, so a subclass can handle events
		/// without a sink.
		/// </summary>
		public virtual void WriteSessionNote(string name, string value, int position, string text)
		{
			if (sink != null)
			{
				sink.ScriptNamedProgress(name, value, position, text);
			}
		}

		public virtual void WriteSessionTag(string name, string value, string text)
		{
			if (sink != null)
			{
				sink.ScriptTriple(name, value, text);
			}
		}

		public virtual void CloseSession()
		{
			if (sink != null)
			{
				// Signals the end through ScriptComplete.
				sink.ScriptComplete();
			}
		}

		public virtual void WriteSessionField(string name, string value, int position, string text)
		{
			if (sink != null)
			{
				sink.ScriptProgress(name, value, position, text);
			}
		}

		public virtual void WriteSessionCode(int code, string text)
		{
			if (sink != null)
			{
				sink.ScriptStatus(code, text);
			}
		}

		public virtual void WriteSessionPair(string name, string value)
		{
			if (sink != null)
			{
				sink.ScriptPair(name, value);
			}
		}

		public virtual void WriteSessionTitle(string name, string value, string kind, string text)
		{
			if (sink != null)
			{
				sink.ScriptQuad(name, value, kind, text);
			}
		}

		public virtual void WriteSessionLabel(string name, string value, string text)
		{
			if (sink != null)
			{
				sink.ScriptTripleAlt(name, value, text);
			}
		}

		public virtual void WriteSessionEntry(string name, string value, string text)
		{
			if (sink != null)
			{
				sink.ScriptTripleBeta(name, value, text);
			}
		}

		public virtual void WriteSessionName(string name)
		{
			if (sink != null)
			{
				sink.ScriptName(name);
			}
		}

		public virtual void WriteSessionDetail(string name, string value, string kind, string text)
		{
			if (sink != null)
			{
				sink.ScriptQuadAlt(name, value, kind, text);
			}
		}

		public virtual void WriteSessionRecord(int code, string name, int position, string path, string value, string description, string text, int line)
		{
			if (sink != null)
			{
				// This has the most fields of any callback, and the argument order matches
				// ScriptFull's parameters exactly.
				sink.ScriptFull(code, name, position, path, value, description, text, line);
			}
		}
	}
}
