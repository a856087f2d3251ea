/*
 * Wraps a LoopLevel0 engine behind get/set accessors and operations. Simple getters read straight
 * from component without a try, while setters and operations call it inside a try that turns a
 * PgpException into a CryptoException. Integer settings for scope, format and context have name
 * forms that translate between the numeric constants declared here and upper-case strings, and
 * names are accepted case-insensitively. The constructor hands component this parser, and also
 * passes this parser as the second argument unless another object is supplied, then applies
 * default settings. The WriteAccount* members implement IAccountWriter by forwarding each call to
 * the current ISessionEvents listener whenever one is set.
 */
using System;

namespace Ixvazo
{
	internal class DocumentParser : ParserBase, IAccountWriter, System.IDisposable
	{
		/// <summary>
		/// Scope codes are stored through component's delimiter-mode setting. GetScopeName and
		/// SetScopeName map them to and from ENTIRE_DOCUMENT, INTERCHANGE, TRANSACTION and NONE.
		/// </summary>
		public const int ScopeEntireDocument = 0;

		public const int ScopeInterchange = 1;

		public const int ScopeTransaction = 2;

		public const int ScopeNone = 3;

		/// <summary>
		/// Format codes are stored through component's element-index setting and match the names
		/// used by GetFormatName and SetFormatName, so for example 2 is BIZ_TALK.
		/// </summary>
		public const int FormatAutomatic = 0;

		public const int FormatBinary = 1;

		public const int FormatBizTalk = 2;

		public const int FormatSef = 3;

		public const int FormatBots = 4;

		public const int FormatAltova = 5;

		public const int FormatJson = 6;

		/// <summary>
		/// Context codes are returned by GetContext. GetContextName maps each of 0 through 11 to a
		/// name, for example 7 to TRANSACTION_SEGMENT, and any other value raises CryptoException.
		/// </summary>
		public const int SegmentNone = 0;

		public const int SegmentInterchange = 1;

		public const int SegmentFunctionalGroup = 2;

		public const int SegmentTransaction = 3;

		public const int SegmentInterchangeHeader = 4;

		public const int SegmentFunctionalGroupHeader = 5;

		public const int SegmentTransactionHeader = 6;

		public const int SegmentTransactionSegment = 7;

		public const int SegmentTransactionLoop = 8;

		public const int SegmentTransactionFooter = 9;

		public const int SegmentFunctionalGroupFooter = 10;

		public const int SegmentInterchangeFooter = 11;

		/// <summary>
		/// Owned engine that holds the parser's state. The accessors and operations delegate to it,
		/// and Dispose sets it to null.
		/// </summary>
		private LoopLevel0 component;

		/// <summary>
		/// Receiver for the WriteAccount* forwards. It may be null, in which case those calls are
		/// dropped.
		/// </summary>
		private ISessionEvents eventSink;

		/// <summary>
		/// Creates a parser with no listener; one can be attached later with SetEventSink.
		/// </summary>
		public DocumentParser()
			: this((ISessionEvents)null)
		{
		}

		public DocumentParser(ISessionEvents listener)
			: this(listener, null)
		{
		}

		/// <summary>
		/// When vsi is null, the parser itself is passed as both constructor arguments of
		/// LoopLevel0.
		/// </summary>
		public DocumentParser(ISessionEvents listener, object vsi)
		{
			eventSink = listener;
			// The defaults applied here are scope 0 (ENTIRE_DOCUMENT), an empty schema name,
			// format 0 (AUTOMATIC) and an empty path. A PgpException from any step is caught and
			// not rethrown, so construction completes with whatever settings were applied before
			// it. If the LoopLevel0 constructor itself throws, component stays null.
			try
			{
				component = new LoopLevel0(this, ((vsi == null) ? ((object)this) : vsi));
				component.SetDelimiterMode(0);
				component.SetInputString("");
				component.SetElementIndex(0);
				component.ValidatePath("");
			}
			catch (PgpException)
			{
			}
		}

		/// <summary>
		/// A second call finds component null and does nothing, so calling Dispose more than once
		/// is harmless.
		/// </summary>
		public void Dispose()
		{
			if (component != null)
			{
				component.Dispose();
				component = null;
			}
		}

		/// <summary>
		/// Replaces the listener at any time; passing null stops forwarding.
		/// </summary>
		public void SetEventSink(ISessionEvents listener)
		{
			eventSink = listener;
		}

		/// <summary>
		/// Returns the raw scope code unchecked; GetScopeName is the form that rejects unknown
		/// codes.
		/// </summary>
		public int GetScope()
		{
			return component.GetDelimiterMode();
		}

		/// <summary>
		/// An unknown code raises PgpException inside the try, which is rethrown as a
		/// CryptoException wrapping it.
		/// </summary>
		public string GetScopeName()
		{
			try
			{
				int value = GetScope();
				switch (value)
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
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Passes the code to component without validation, so any range check happens inside
		/// component, and a PgpException it raises becomes a CryptoException.
		/// </summary>
		public void SetScope(int newVal)
		{
			try
			{
				component.SetDelimiterMode(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// The input is upper-cased before matching, so "transaction" selects 2. Both null and
		/// unknown names raise PgpException, which surfaces as CryptoException.
		/// </summary>
		public void SetScopeName(string newVal)
		{
			try
			{
				if (newVal == null)
				{
					throw new PgpException("The Enum string value can't be null.");
				}
				switch (newVal.ToUpper())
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
					throw new PgpException("The Enum string value '" + newVal + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetDelimiter()
		{
			return component.GetSyncLock();
		}

		public string GetSchemaName()
		{
			return component.GetPendingSegments();
		}

		public string GetSchemaPath()
		{
			return component.GetInputString();
		}

		public void SetSchemaName(string newVal)
		{
			try
			{
				component.SetInputString(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetEncoding()
		{
			return component.GetInputData();
		}

		/// <summary>
		/// The encoding string goes to component.SetInputData, and GetEncoding reads it through
		/// GetInputData.
		/// </summary>
		public void SetEncoding(string newVal)
		{
			try
			{
				component.SetInputData(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public long GetFileSize()
		{
			return component.GetCharacterCount();
		}

		public int GetFormat()
		{
			return component.GetElementIndex();
		}

		/// <summary>
		/// Maps 0 through 6 to the format names; for example, a stored 5 returns ALTOVA, and a
		/// value of 7 or more raises CryptoException.
		/// </summary>
		public string GetFormatName()
		{
			try
			{
				int value = this.GetFormat();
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

		public void SetFormat(int newVal)
		{
			try
			{
				component.SetElementIndex(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Case-insensitive: "biz_talk" upper-cases to BIZ_TALK and stores 2. Any other spelling,
		/// such as "BIZTALK", is rejected.
		/// </summary>
		public void SetFormatName(string newVal)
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
					this.SetFormat(0);
					break;
				case "BINARY":
					this.SetFormat(1);
					break;
				case "BIZ_TALK":
					this.SetFormat(2);
					break;
				case "SEF":
					this.SetFormat(3);
					break;
				case "BOTS":
					this.SetFormat(4);
					break;
				case "ALTOVA":
					this.SetFormat(5);
					break;
				case "JSON":
					this.SetFormat(6);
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

		public int GetVersion()
		{
			return component.GetCurrentLevel();
		}

		/// <summary>
		/// Counts component's node list, the same list that the element accessors below index into.
		/// </summary>
		public int GetElementCount()
		{
			return component.GetNodeList().Count;
		}

		/// <summary>
		/// Each element accessor indexes component's node list and casts the entry to
		/// CompositeElement. An entry of another type throws InvalidCastException, and these
		/// getters do not convert exceptions.
		/// </summary>
		public int GetElementMaxLength(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetComponentCount();
		}

		public int GetElementMinLength(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetComponentIndex();
		}

		/// <summary>
		/// Writes through SetComponentIndex on the indexed element. The cast happens inside the
		/// try, but only a PgpException is converted.
		/// </summary>
		public void SetElementMaxLength(int index, int newVal)
		{
			try
			{
				((CompositeElement)component.GetNodeList()[index]).SetComponentIndex(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetElementName(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetCurrentComponentValue();
		}

		public string GetElementValue(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetCurrentTypeName();
		}

		public string GetElementText(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetCurrentDisplayValue();
		}

		public string GetElementLabel(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetCurrentSchemaPattern();
		}

		public string GetElementTag(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetCurrentSchemaClass();
		}

		public string GetElementDescription(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetTypeName();
		}

		public string GetElementCode(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetRepetitionValue();
		}

		public int GetElementPosition(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetRepeatCount();
		}

		public int GetElementKind(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetSeparatorCode();
		}

		/// <summary>
		/// Sets the indexed element's repetition index; a PgpException becomes a CryptoException.
		/// </summary>
		public void SetElementPosition(int index, int newVal)
		{
			try
			{
				((CompositeElement)component.GetNodeList()[index]).SetRepetitionIndex(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetElementDefault(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetSchemaClassName();
		}

		public string GetElementFormat(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetSchemaPattern();
		}

		public string GetElementNote(int index)
		{
			return ((CompositeElement)component.GetNodeList()[index]).GetCurrentSeparator();
		}

		public string GetPath()
		{
			return component.GetCurrentPath();
		}

		/// <summary>
		/// Applies the path through component.ValidatePath; the constructor makes the same call
		/// with an empty string.
		/// </summary>
		public void SetPath(string newVal)
		{
			try
			{
				component.ValidatePath(newVal);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetTag()
		{
			return component.GetElementName();
		}

		public int GetDepth()
		{
			return component.GetRepetitionCount();
		}

		public int GetContext()
		{
			return component.GetCurrentType();
		}

		/// <summary>
		/// Decodes the context code using the same numbering as the Segment constants; for example,
		/// a code of 10 gives FUNCTIONAL_GROUP_FOOTER.
		/// </summary>
		public string GetContextName()
		{
			try
			{
				int value = GetContext();
				switch (value)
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
					throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetSource()
		{
			return component.GetCurrentValue();
		}

		public string GetSourceText()
		{
			return component.GetElementValue();
		}

		/// <summary>
		/// Named options are passed to component.WriteReport, and GetOption reads options through
		/// component.Config.
		/// </summary>
		public void SetOption(string name, string val)
		{
			try
			{
				component.WriteReport(name, val);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetOption(string name)
		{
			try
			{
				return component.Config(name);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetRawText()
		{
			try
			{
				return component.GetJsonOutput();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetNextItem()
		{
			try
			{
				return component.GetDocumentXml();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public void Reset()
		{
			try
			{
				component.ValidateCompleteness();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		public string GetPrevious()
		{
			try
			{
				return component.ThrowNotImplemented();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Asks component.PathExists about the given path; a PgpException becomes a
		/// CryptoException.
		/// </summary>
		public bool HasOption(string sPath)
		{
			try
			{
				return component.PathExists(sPath);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Applies a schema from a path through component.ApplySchema, while LoadFrom takes the
		/// schema from a stream instead.
		/// </summary>
		public void ApplyOption(string sPath)
		{
			try
			{
				component.ApplySchema(sPath);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// The stream must be a ByteStream2 or a subclass of it. For any other stream the explicit
		/// cast throws InvalidCastException, which is not converted, while a null stream is passed
		/// on as null.
		/// </summary>
		public void LoadFrom(System.IO.Stream ous)
		{
			try
			{
				component.ApplySchemaStream((ByteStream2)ous);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Runs component.ParseInput; a PgpException it raises is reported as CryptoException.
		/// </summary>
		public void Flush()
		{
			try
			{
				component.ParseInput();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Calls component.Reset and does not dispose it, so Dispose is still needed to release
		/// component.
		/// </summary>
		public void Close()
		{
			try
			{
				component.Reset();
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Hands the stream to component.SetInputStream, subject to the same ByteStream2 cast as
		/// LoadFrom.
		/// </summary>
		public void SaveTo(System.IO.Stream s)
		{
			try
			{
				component.SetInputStream((ByteStream2)s);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Returns component.HasPath for the path, while HasOption uses component.PathExists.
		/// </summary>
		public bool IsValid(string sPath)
		{
			try
			{
				return component.HasPath(sPath);
			}
			catch (PgpException vse)
			{
				throw new CryptoException(vse);
			}
		}

		/// <summary>
		/// Each IAccountWriter callback forwards its arguments unchanged to one ISessionEvents
		/// method (this one to OnInterchangeStart) and does nothing while no listener is set. They
		/// are virtual, so a subclass can intercept them.
		/// </summary>
		public virtual void WriteAccountNote(string sScriptPath, string sDataPath, int iErrorCol, string sProcessErrorText)
		{
			if (eventSink != null)
			{
				eventSink.OnInterchangeStart(sScriptPath, sDataPath, iErrorCol, sProcessErrorText);
			}
		}

		/// <summary>
		/// Forwards to OnGroupStart with the three strings in order.
		/// </summary>
		public virtual void WriteAccountTag(string sScriptPath, string sDataInput, string sProcessErrorText)
		{
			if (eventSink != null)
			{
				eventSink.OnGroupStart(sScriptPath, sDataInput, sProcessErrorText);
			}
		}

		/// <summary>
		/// Forwards to OnEnd, which takes no arguments.
		/// </summary>
		public virtual void FlushAccount()
		{
			if (eventSink != null)
			{
				eventSink.OnEnd();
			}
		}

		/// <summary>
		/// Forwards to OnTransactionStart.
		/// </summary>
		public virtual void WriteAccountField(string sScriptPath, string sDataOutput, int iErrorCol, string sMapError)
		{
			if (eventSink != null)
			{
				eventSink.OnTransactionStart(sScriptPath, sDataOutput, iErrorCol, sMapError);
			}
		}

		/// <summary>
		/// Forwards the numeric id and data to OnSegmentStart.
		/// </summary>
		public virtual void WriteAccountCode(int iID, string sData)
		{
			if (eventSink != null)
			{
				eventSink.OnSegmentStart(iID, sData);
			}
		}

		public virtual void WriteAccountPair(string sData1, string sData2)
		{
			if (eventSink != null)
			{
				eventSink.OnElement(sData1, sData2);
			}
		}

		/// <summary>
		/// Forwards to OnSegmentEnd with the four strings kept in order.
		/// </summary>
		public virtual void WriteAccountTitle(string bsmessageText, string sSeverity, string sScriptPath, string sCol)
		{
			if (eventSink != null)
			{
				eventSink.OnSegmentEnd(bsmessageText, sSeverity, sScriptPath, sCol);
			}
		}

		/// <summary>
		/// Forwards to OnGroupEnd.
		/// </summary>
		public virtual void WriteAccountLabel(string bsmessageText, string sSeverity, string sDataPath)
		{
			if (eventSink != null)
			{
				eventSink.OnGroupEnd(bsmessageText, sSeverity, sDataPath);
			}
		}

		/// <summary>
		/// Forwards to OnTransactionEnd.
		/// </summary>
		public virtual void WriteAccountEntry(string bsmessageText, string sSeverity, string sScriptPath)
		{
			if (eventSink != null)
			{
				eventSink.OnTransactionEnd(bsmessageText, sSeverity, sScriptPath);
			}
		}

		/// <summary>
		/// Forwards the single message to OnError.
		/// </summary>
		public virtual void WriteAccountName(string sMessageText)
		{
			if (eventSink != null)
			{
				eventSink.OnError(sMessageText);
			}
		}

		/// <summary>
		/// Forwards to OnWarning.
		/// </summary>
		public virtual void WriteAccountDetail(string bsMessageText, string sSeverity, string sScriptPath, string sCol)
		{
			if (eventSink != null)
			{
				eventSink.OnWarning(bsMessageText, sSeverity, sScriptPath, sCol);
			}
		}

		/// <summary>
		/// Forwards all eight arguments to OnDetail in the same order.
		/// </summary>
		public virtual void WriteAccountRecord(int eMessageType, string sMessage, int bIsValid, string sScriptFile, string sScriptPath, string sDataFile, string sDataPath, int iContext)
		{
			if (eventSink != null)
			{
				eventSink.OnDetail(eMessageType, sMessage, bIsValid, sScriptFile, sScriptPath, sDataFile, sDataPath, iContext);
			}
		}
	}
}
