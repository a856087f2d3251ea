/*
 * Wraps an OpenLoopLevel1 translator behind get/set accessors, stream attachments and run
 * operations. Simple getters read from translator directly, while setters and operations turn a
 * PgpException into a CryptoException. Integer settings for output format, writer mode, data
 * format and line ending have name forms that match upper-cased strings against the constants
 * declared here. Close is the member that calls translator.Translate, and Open calls
 * ResetDefaults. The WriteSession* members implement ISessionWriter by forwarding each call to the
 * IRouteSender listener whenever one is set.
 */
using System;

namespace Ixvazo
{
	internal class EdiWriter2 : WriterBase, ISessionWriter, System.IDisposable
	{
		/// <summary>
		/// The Mode and Output constants share the values 0, 1 and 3. The value 2 has no name, so
		/// the name getters raise CryptoException if the translator reports it.
		/// </summary>
		public const int ModeXml = 0;

		public const int ModeJson = 1;

		public const int ModeX12 = 3;

		public const int OutputXml = 0;

		public const int OutputJson = 1;

		public const int OutputX12 = 3;

		/// <summary>
		/// Data format codes, with the same values and names as DocumentParser's Format constants.
		/// </summary>
		public const int FormatAutomatic = 0;

		public const int FormatBinary = 1;

		public const int FormatBizTalk = 2;

		public const int FormatSef = 3;

		public const int FormatBots = 4;

		public const int FormatAltova = 5;

		public const int FormatJson = 6;

		/// <summary>
		/// Line ending codes are stored through translator.RevisionIndex.
		/// </summary>
		public const int LineEndingNone = 0;

		public const int LineEndingCr = 1;

		public const int LineEndingLf = 2;

		public const int LineEndingCrlf = 3;

		/// <summary>
		/// Owned translator. The accessors and operations delegate to it, and Dispose sets it to
		/// null.
		/// </summary>
		private OpenLoopLevel1 translator;

		/// <summary>
		/// Listener for the WriteSession* forwards; when it is null, forwarded events are dropped.
		/// </summary>
		private IRouteSender eventSink;

		public EdiWriter2()
			: this((IRouteSender)null)
		{
		}

		public EdiWriter2(IRouteSender listener)
			: this(listener, null)
		{
		}

		/// <summary>
		/// When vsi is null, the translator receives this writer in both arguments.
		/// </summary>
		public EdiWriter2(IRouteSender listener, object vsi)
		{
			eventSink = listener;
			// The initial settings are Overwrite false (so IsIndented is false), data format 0
			// (AUTOMATIC) and UseSchemaId false (so HasBom is false). A PgpException here is
			// caught and not rethrown, leaving earlier settings in place. If OpenLoopLevel1's
			// constructor throws, translator stays null.
			try
			{
				translator = new OpenLoopLevel1(this, ((vsi == null) ? ((object)this) : vsi));
				translator.Overwrite(false);
				translator.SetElementIndex(0);
				translator.UseSchemaId(false);
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// Calling Dispose again finds translator null and does nothing.
		/// </summary>
		public void Dispose()
		{
			if (translator != null)
			{
				translator.Dispose();
				translator = null;
			}
		}

		public void SetEventSink(IRouteSender listener)
		{
			eventSink = listener;
		}

		/// <summary>
		/// Getter and setter pairs use the translator's overloads: the no-argument form reads and
		/// the one-argument form writes, as with InputText() and InputText(value).
		/// </summary>
		public string GetFilePath()
		{
			return translator.InputText();
		}

		public void SetFilePath(string newVal)
		{
			try
			{
				translator.InputText(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetFileName()
		{
			return translator.InputFileName();
		}

		public void SetSourceFile(string newVal)
		{
			try
			{
				translator.InputFileName(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Returns translator.InputFormat(), the code that GetOutputFormatName decodes.
		/// </summary>
		public int GetOutputFormat()
		{
			return translator.InputFormat();
		}

		/// <summary>
		/// Decodes 0 to XML, 1 to JSON and 3 to X12. A code of 2 or any other code raises
		/// CryptoException.
		/// </summary>
		public string GetOutputFormatName()
		{
			try
			{
				int value = GetOutputFormat();
				switch (value)
				{
				case 0:
					return "XML";
				case 1:
					return "JSON";
				case 3:
					return "X12";
				default:
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Passes any integer through to the translator; only the name form limits input to the
		/// three named values.
		/// </summary>
		public void SetOutputFormat(int newVal)
		{
			try
			{
				translator.InputFormat(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Case-insensitive: "json" becomes 1, and null or an unknown name raises CryptoException.
		/// </summary>
		public void SetOutputFormatName(string newVal)
		{
			try
			{
				if (newVal == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (newVal.ToUpper())
				{
				case "XML":
					this.SetOutputFormat(0);
					break;
				case "JSON":
					this.SetOutputFormat(1);
					break;
				case "X12":
					this.SetOutputFormat(3);
					break;
				default:
					throw new PgpException("The Enum string value '" + newVal + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetHeader()
		{
			return translator.OutputText();
		}

		public void SetHeader(string newVal)
		{
			try
			{
				translator.OutputText(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetFooter()
		{
			return translator.OutputFileName();
		}

		public void SetFooter(string newVal)
		{
			try
			{
				translator.OutputFileName(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Writer mode is read through translator.OutputFormat and uses the same three names as the
		/// output format.
		/// </summary>
		public int GetWriterMode()
		{
			return translator.OutputFormat();
		}

		public string GetWriterModeName()
		{
			try
			{
				int value = GetWriterMode();
				switch (value)
				{
				case 0:
					return "XML";
				case 1:
					return "JSON";
				case 3:
					return "X12";
				default:
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetWriterMode(int newVal)
		{
			try
			{
				translator.OutputFormat(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// For example, "x12" upper-cases to X12 and stores 3 through SetWriterMode.
		/// </summary>
		public void SetWriterModeName(string newVal)
		{
			try
			{
				if (newVal == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (newVal.ToUpper())
				{
				case "XML":
					this.SetWriterMode(0);
					break;
				case "JSON":
					this.SetWriterMode(1);
					break;
				case "X12":
					this.SetWriterMode(3);
					break;
				default:
					throw new PgpException("The Enum string value '" + newVal + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Reads translator.Overwrite(), which is false after construction.
		/// </summary>
		public bool IsIndented()
		{
			return translator.Overwrite();
		}

		public void SetIndented(bool newVal)
		{
			try
			{
				translator.Overwrite(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Reads the translator's current renaming rule, while SetPrefix writes it through
		/// SetRenamingRule.
		/// </summary>
		public string GetPrefix()
		{
			return translator.CurrentRenamingRule();
		}

		public void SetPrefix(string newVal)
		{
			try
			{
				translator.SetRenamingRule(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Returns the count of renaming entries reported by translator.RenamingCount.
		/// </summary>
		public int GetBufferSize()
		{
			return translator.RenamingCount();
		}

		/// <summary>
		/// Returns translator.ClampRenamingIndex(); SetColumn selects an index through
		/// SelectRenamingIndex.
		/// </summary>
		public int GetColumn()
		{
			return translator.ClampRenamingIndex();
		}

		public void SetColumn(int newVal)
		{
			try
			{
				translator.SelectRenamingIndex(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public int GetDataFormat()
		{
			return translator.GetElementIndex();
		}

		/// <summary>
		/// Maps 0 through 6 to AUTOMATIC, BINARY, BIZ_TALK, SEF, BOTS, ALTOVA and JSON; any other
		/// code raises CryptoException.
		/// </summary>
		public string GetDataFormatName()
		{
			try
			{
				int value = GetDataFormat();
				switch (value)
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
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetDataFormat(int newVal)
		{
			try
			{
				translator.SetElementIndex(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetDataFormatName(string newVal)
		{
			try
			{
				if (newVal == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (newVal.ToUpper())
				{
				case "AUTOMATIC":
					this.SetDataFormat(0);
					break;
				case "BINARY":
					this.SetDataFormat(1);
					break;
				case "BIZ_TALK":
					this.SetDataFormat(2);
					break;
				case "SEF":
					this.SetDataFormat(3);
					break;
				case "BOTS":
					this.SetDataFormat(4);
					break;
				case "ALTOVA":
					this.SetDataFormat(5);
					break;
				case "JSON":
					this.SetDataFormat(6);
					break;
				default:
					throw new PgpException("The Enum string value '" + newVal + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public int GetLineEnding()
		{
			return translator.RevisionIndex();
		}

		/// <summary>
		/// Decodes 0 to NONE, 1 to CR, 2 to LF and 3 to CRLF. For example,
		/// SetLineEndingName("crlf") stores 3.
		/// </summary>
		public string GetLineEndingName()
		{
			try
			{
				int value = GetLineEnding();
				switch (value)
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
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetLineEnding(int newVal)
		{
			try
			{
				translator.RevisionIndex(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetLineEndingName(string newVal)
		{
			try
			{
				if (newVal == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (newVal.ToUpper())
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
					throw new PgpException("The Enum string value '" + newVal + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Reads translator.UseSchemaId(), which is false after construction.
		/// </summary>
		public bool HasBom()
		{
			return translator.UseSchemaId();
		}

		public void SetBom(bool newVal)
		{
			try
			{
				translator.UseSchemaId(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Each call passes one line to translator.AddRenamingRuleLine.
		/// </summary>
		public void SetComment(string newVal)
		{
			try
			{
				translator.AddRenamingRuleLine(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetValueOf(string name)
		{
			try
			{
				return translator.Config(name);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Returns translator.GetJsonOutput(); a PgpException becomes a CryptoException.
		/// </summary>
		public string GetBuffer()
		{
			try
			{
				return translator.GetJsonOutput();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls translator.GenerateSchemaFile with the given identifier.
		/// </summary>
		public void SetSeparator(string SID)
		{
			try
			{
				translator.GenerateSchemaFile(SID);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetSeparator()
		{
			try
			{
				return translator.ReservedFeature();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Passes the value to translator.LoadRenamingRules, and SetFileName passes its value to
		/// SaveRenamingRules.
		/// </summary>
		public void SetGroupName(string inVal)
		{
			try
			{
				translator.LoadRenamingRules(inVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Passes the value to translator.ApplyInputSetting.
		/// </summary>
		public void SetFileAlias(string newVal)
		{
			try
			{
				translator.ApplyInputSetting(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// The stream methods cast to ByteStream2, so a stream of another type throws
		/// InvalidCastException, which is not converted to CryptoException. WriteTo attaches the
		/// stream through AttachStream.
		/// </summary>
		public void WriteTo(System.IO.Stream ous)
		{
			try
			{
				translator.AttachStream((ByteStream2)ous);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls translator.ResetDefaults.
		/// </summary>
		public void Open()
		{
			try
			{
				translator.ResetDefaults();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void SetFileName(string inVal)
		{
			try
			{
				translator.SaveRenamingRules(inVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Sets the translator's input stream, while AppendTo sets its output stream.
		/// </summary>
		public void ReadFrom(System.IO.Stream ous)
		{
			try
			{
				translator.SetInputStream((ByteStream2)ous);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void AppendTo(System.IO.Stream ous)
		{
			try
			{
				translator.SetOutputStream((ByteStream2)ous);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Runs translator.Translate rather than releasing resources; Dispose is what releases the
		/// translator.
		/// </summary>
		public void Close()
		{
			try
			{
				translator.Translate();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Each ISessionWriter callback forwards its arguments unchanged to the matching
		/// IRouteSender method (this one to OnDocumentStart) and does nothing without a listener.
		/// They are virtual, so subclasses can intercept them.
		/// </summary>
		public virtual void WriteSessionNote(string sScriptPath, string sDataPath, int iErrorCol, string sProcessErrorText)
		{
			if (eventSink != null)
			{
				eventSink.OnDocumentStart(sScriptPath, sDataPath, iErrorCol, sProcessErrorText);
			}
		}

		public virtual void WriteSessionTag(string sScriptPath, string sDataInput, string sProcessErrorText)
		{
			if (eventSink != null)
			{
				eventSink.OnGroupStart(sScriptPath, sDataInput, sProcessErrorText);
			}
		}

		/// <summary>
		/// Forwards to OnEnd, which takes no arguments.
		/// </summary>
		public virtual void CloseSession()
		{
			if (eventSink != null)
			{
				eventSink.OnEnd();
			}
		}

		public virtual void WriteSessionField(string sScriptPath, string sDataOutput, int iErrorCol, string sMapError)
		{
			if (eventSink != null)
			{
				eventSink.OnTransactionStart(sScriptPath, sDataOutput, iErrorCol, sMapError);
			}
		}

		/// <summary>
		/// Forwards the numeric id and data to OnSegmentStart.
		/// </summary>
		public virtual void WriteSessionCode(int iID, string sData)
		{
			if (eventSink != null)
			{
				eventSink.OnSegmentStart(iID, sData);
			}
		}

		public virtual void WriteSessionPair(string sData1, string sData2)
		{
			if (eventSink != null)
			{
				eventSink.OnElement(sData1, sData2);
			}
		}

		public virtual void WriteSessionTitle(string bsmessageText, string sSeverity, string sScriptPath, string sCol)
		{
			if (eventSink != null)
			{
				eventSink.OnSegmentEnd(bsmessageText, sSeverity, sScriptPath, sCol);
			}
		}

		public virtual void WriteSessionLabel(string bsmessageText, string sSeverity, string sDataPath)
		{
			if (eventSink != null)
			{
				eventSink.OnGroupEnd(bsmessageText, sSeverity, sDataPath);
			}
		}

		public virtual void WriteSessionEntry(string bsmessageText, string sSeverity, string sScriptPath)
		{
			if (eventSink != null)
			{
				eventSink.OnTransactionEnd(bsmessageText, sSeverity, sScriptPath);
			}
		}

		/// <summary>
		/// Forwards the single message to OnError.
		/// </summary>
		public virtual void WriteSessionName(string sMessageText)
		{
			if (eventSink != null)
			{
				eventSink.OnError(sMessageText);
			}
		}

		public virtual void WriteSessionDetail(string bsMessageText, string sSeverity, string sScriptPath, string sCol)
		{
			if (eventSink != null)
			{
				eventSink.OnWarning(bsMessageText, sSeverity, sScriptPath, sCol);
			}
		}

		/// <summary>
		/// Forwards all eight arguments to OnDetail in the same order.
		/// </summary>
		public virtual void WriteSessionRecord(int eMessageType, string sMessage, int bIsValid, string sScriptFile, string sScriptPath, string sDataFile, string sDataPath, int iContext)
		{
			if (eventSink != null)
			{
				eventSink.OnDetail(eMessageType, sMessage, bIsValid, sScriptFile, sScriptPath, sDataFile, sDataPath, iContext);
			}
		}
	}
}
