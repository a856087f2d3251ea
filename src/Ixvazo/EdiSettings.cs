/*
 * Wraps one LoopLevel3 and exposes its settings, parse position and node list through get and set
 * methods, adding upper-case names for the scope, format and level codes. Setters and operations
 * forward one call to the reader and rewrap a PgpException as a CryptoException, while getters
 * forward without a try block. Per-segment accessors take an index into the reader's node list and
 * cast that element to CompositeElement. Events that reach this object through IAccountWriter are
 * relayed to an optional EdiEventSink, with one WriteAccount method for each Dial callback.
 */
using System;
using System.IO;

namespace Ixvazo
{
	internal class EdiSettings : EdiBase, IAccountWriter, System.IDisposable
	{
		/// <summary>
		/// Scope codes 0 to 3, stored through the reader's delimiter mode as SetScope shows.
		/// </summary>
		public const int ScopeEntireDocument = 0;
		public const int ScopeInterchange = 1;
		public const int ScopeTransaction = 2;
		public const int ScopeNone = 3;


		/// <summary>
		/// Format codes 0 to 6, stored through the reader's element index as SetFormat shows.
		/// </summary>
		public const int FormatAutomatic = 0;
		public const int FormatBinary = 1;
		public const int FormatBizTalk = 2;
		public const int FormatSef = 3;
		public const int FormatBots = 4;
		public const int FormatAltova = 5;
		public const int FormatJson = 6;


		/// <summary>
		/// Level codes 0 to 11, named by GetLevelName, which reads them from GetLevelCode rather
		/// than GetLevel.
		/// </summary>
		public const int LevelNone = 0;
		public const int LevelInterchange = 1;
		public const int LevelFunctionalGroup = 2;
		public const int LevelTransaction = 3;
		public const int LevelInterchangeHeader = 4;
		public const int LevelFunctionalGroupHeader = 5;
		public const int LevelTransactionHeader = 6;
		public const int LevelTransactionSegment = 7;
		public const int LevelTransactionLoop = 8;
		public const int LevelTransactionFooter = 9;
		public const int LevelFunctionalGroupFooter = 10;
		public const int LevelInterchangeFooter = 11;

		/// <summary>
		/// Every accessor dereferences this field. It is null after Dispose or if the LoopLevel3
		/// constructor threw.
		/// </summary>
		private LoopLevel3 reader;

		/// <summary>
		/// Optional sink; each WriteAccount relay checks it for null every time it runs.
		/// </summary>
		private EdiEventSink listener;
		#region Constructors

		public EdiSettings()
			: this((EdiEventSink)null, (object)null)
		{
		}

		public EdiSettings(EdiEventSink clb)
			: this(clb, (object)null)
		{
		}


		/// <summary>
		/// A null objParent makes this instance the parent passed to LoopLevel3, which also gets
		/// this instance as its first argument.
		/// </summary>
		public EdiSettings(EdiEventSink clb, object objParent)
		{
			listener = clb;

			// A PgpException from any default is swallowed, so the object is still constructed but
			// the later defaults are left unapplied.
			try
			{
				reader = new LoopLevel3(this, (objParent == null)? (object)this : objParent);

				// Defaults, each set via the call its setter uses: scope 0 (ENTIRE_DOCUMENT), an
				// empty owner, format 0 (AUTOMATIC) and an empty path.
				reader.SetDelimiterMode(0);
				reader.SetInputString("");
				reader.SetElementIndex(0);
				reader.ValidatePath("");
			}
			catch (PgpException)
			{
			}
		}

		#endregion // Constructors

		#region IDisposable implementation

		public void Dispose()
		{
			// Nulling the field makes a second Dispose a no-op.
			if (reader != null)
			{
				reader.Dispose();
				reader = null;
			}
		}

		#endregion //IDisposable implementation

		#region Client callbacks

		/// <summary>
		/// May be swapped or set to null at any time; null silences all relays.
		/// </summary>
		public void SetListener(EdiEventSink clb)
		{
			listener = clb;
		}

		#endregion // Client callbacks

		#region Propeties

		/// <summary>
		/// Returns the stored scope code unchecked; GetScopeName validates it.
		/// </summary>
		public int GetScope()
		{
			return reader.GetDelimiterMode();
		}


		/// <summary>
		/// A stored 2 gives "TRANSACTION", while 4 has no case and ends as a CryptoException.
		/// </summary>
		public string GetScopeName()
		{
			try
			{
				int _val = this.GetScope();
				switch (_val)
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
						throw new PgpException("The Enum value '" + _val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// No range check here. The reader decides whether a code is acceptable, and any
		/// PgpException it throws is rewrapped.
		/// </summary>
		public void SetScope(int intValue)
		{
			try
			{
				reader.SetDelimiterMode(intValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// ToUpper makes the match case-insensitive, so "interchange" selects 1. A null or unknown
		/// name throws a CryptoException.
		/// </summary>
		public void SetScopeName(string strValue)
		{
			try
			{
				if (strValue == null)
					throw new PgpException("The Enum string value can't be null.");

				switch (strValue.ToUpper())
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
						throw new PgpException("The Enum string value '" + strValue + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Read-only values taken straight from the reader; these have no setters.
		/// </summary>
		public string GetCharset()
		{
			return reader.GetSyncLock();
		}

		public string GetAppName()
		{
			return reader.GetPendingSegments();
		}

		/// <summary>
		/// The owner is the reader's input string and the sender its input data. The constructor
		/// resets only the owner, to empty.
		/// </summary>
		public string GetOwner()
		{
			return reader.GetInputString();
		}


		public void SetOwner(string mstr)
		{
			try
			{
				reader.SetInputString(mstr);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		public string GetSender()
		{
			return reader.GetInputData();
		}


		public void SetSender(string mstr)
		{
			try
			{
				reader.SetInputData(mstr);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Size is the reader's character count, returned as a long.
		/// </summary>
		public long GetSize()
		{
			return reader.GetCharacterCount();
		}

		public int GetFormat()
		{
			return reader.GetElementIndex();
		}


		/// <summary>
		/// BIZ_TALK keeps its underscore, so SetFormatName rejects "BIZTALK". A stored 6 gives
		/// "JSON".
		/// </summary>
		public string GetFormatName()
		{
			try
			{
				int _val = GetFormat();
				switch (_val)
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
						throw new PgpException("The Enum value '" + _val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void SetFormat(int intValue)
		{
			try
			{
				reader.SetElementIndex(intValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// "json" upper-cases to "JSON" and selects 6; null or unknown names end as a
		/// CryptoException.
		/// </summary>
		public void SetFormatName(string strValue)
		{
			try
			{
				if (strValue == null)
					throw new PgpException("The Enum string value can't be null.");

				switch (strValue.ToUpper())
				{
					case "AUTOMATIC":
						SetFormat(0);
						break;
					case "BINARY":
						SetFormat(1);
						break;
					case "BIZ_TALK":
						SetFormat(2);
						break;
					case "SEF":
						SetFormat(3);
						break;
					case "BOTS":
						SetFormat(4);
						break;
					case "ALTOVA":
						SetFormat(5);
						break;
					case "JSON":
						SetFormat(6);
						break;
					default:
						throw new PgpException("The Enum string value '" + strValue + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}

		/// <summary>
		/// Returns GetCurrentLevel; the code GetLevelName names comes from GetLevelCode instead.
		/// </summary>
		public int GetLevel()
		{
			return reader.GetCurrentLevel();
		}

		/// <summary>
		/// The node list is fetched afresh on each call, so counts and indexed reads follow the
		/// reader's current state.
		/// </summary>
		public int GetSegmentCount()
		{
			return reader.GetNodeList().Count;
		}


		/// <summary>
		/// Indexed accessors cast the element at nIndex to CompositeElement. Whatever the list's
		/// indexer or the cast throws propagates unwrapped, since these getters have no try block.
		/// </summary>
		public int GetSegmentKind(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetComponentCount();
		}


		public int GetSegmentPosition(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetComponentIndex();
		}


		/// <summary>
		/// Writes the component index, which GetSegmentPosition reads; GetSegmentKind reads the
		/// component count instead.
		/// </summary>
		public void SetSegmentKind(int nIndex, int intValue)
		{
			try
			{
				((CompositeElement)reader.GetNodeList()[nIndex]).SetComponentIndex(intValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// Tag, Name, Value, Text and Code read the element's current-component values, while
		/// Label, Note and Detail read its own type and schema values.
		/// </summary>
		public string GetSegmentTag(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetCurrentComponentValue();
		}


		public string GetSegmentName(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetCurrentTypeName();
		}


		public string GetSegmentValue(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetCurrentDisplayValue();
		}


		public string GetSegmentText(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetCurrentSchemaPattern();
		}


		public string GetSegmentCode(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetCurrentSchemaClass();
		}


		public string GetSegmentLabel(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetTypeName();
		}


		public string GetSegmentRaw(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetRepetitionValue();
		}


		public int GetSegmentWidth(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetRepeatCount();
		}


		public int GetSegmentDepth(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetSeparatorCode();
		}


		/// <summary>
		/// Writes the element's repetition index, which none of the segment getters here read back.
		/// </summary>
		public void SetSegmentPosition(int nIndex, int intValue)
		{
			try
			{
				((CompositeElement)reader.GetNodeList()[nIndex]).SetRepetitionIndex(intValue);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public string GetSegmentNote(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetSchemaClassName();
		}


		public string GetSegmentDetail(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetSchemaPattern();
		}


		public string GetSegmentExtra(int nIndex)
		{
			return ((CompositeElement)reader.GetNodeList()[nIndex]).GetCurrentSeparator();
		}


		/// <summary>
		/// Reads GetCurrentPath, while SetPath passes the string to ValidatePath, which the
		/// constructor also calls with an empty string.
		/// </summary>
		public string GetPath()
		{
			return reader.GetCurrentPath();
		}


		public void SetPath(string mstr)
		{
			try
			{
				reader.ValidatePath(mstr);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public string GetHeader()
		{
			return reader.GetElementName();
		}


		public int GetBufferSize()
		{
			return reader.GetRepetitionCount();
		}


		public int GetLevelCode()
		{
			return reader.GetCurrentType();
		}


		/// <summary>
		/// When GetLevelCode returns 8 this gives "TRANSACTION_LOOP"; a code below 0 or above 11
		/// ends as a CryptoException.
		/// </summary>
		public string GetLevelName()
		{
			try
			{
				int _val = GetLevelCode();
				switch (_val)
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
						throw new PgpException("The Enum value '" + _val.ToString() + "' is invalid.");
				}
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// Reads the reader's current value with no try block, as GetControlNumber does with the
		/// element value.
		/// </summary>
		public string GetInterchangeId()
		{
			return reader.GetCurrentValue();
		}


		public string GetControlNumber()
		{
			return reader.GetElementValue();
		}
		#endregion // Propeties

		#region Methods

		/// <summary>
		/// Each operation below forwards to one reader call and rewraps only a PgpException; other
		/// exceptions propagate as thrown.
		/// </summary>
		public void SetValuePair(string name, string value)
		{
			try
			{
				reader.WriteReport(name, value);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public string LookupValue(string name)
		{
			try
			{
				return reader.ApplyConfig(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public string GetFirstValue()
		{
			try
			{
				return reader.GetJsonOutput();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public string GetLastValue()
		{
			try
			{
				return reader.GetDocumentXml();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void ResetValues()
		{
			try
			{
				reader.ValidateCompleteness();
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
				return reader.ThrowNotImplemented();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// HasValue and ContainsKey use two separate reader checks, PathExists and HasPath
		/// respectively.
		/// </summary>
		public bool HasValue(string name)
		{
			try
			{
				return reader.PathExists(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void RemoveValue(string name)
		{
			try
			{
				reader.ApplySchema(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// The Stream is cast to ByteStream2 first, and an exception from that cast is not
		/// rewrapped.
		/// </summary>
		public void WriteToStream(System.IO.Stream outputstream)
		{
			try
			{
				reader.ApplySchemaStream((ByteStream2)outputstream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void ClearBuffer()
		{
			try
			{
				reader.ParseInput();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public void FlushBuffer()
		{
			try
			{
				reader.Reset();
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		/// <summary>
		/// Casts as WriteToStream does, then hands the stream to SetInputStream.
		/// </summary>
		public void ReadFromStream(System.IO.Stream inputstream)
		{
			try
			{
				reader.SetInputStream((ByteStream2)inputstream);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}


		public bool ContainsKey(string name)
		{
			try
			{
				return reader.HasPath(name);
			}
			catch (PgpException ex)
			{
				throw new CryptoException(ex);
			}
		}
		#endregion // Methods

		#region Messages

		#region MessageHandler methods
		/// <summary>
		/// Relays keep argument order, so tag, name, position and value reach DialNamedProgress
		/// unchanged. A null listener drops the event.
		/// </summary>
		public virtual void WriteAccountNote(string tag, string name, int position, string value)
		{
			if (listener != null)
				listener.DialNamedProgress(tag, name, position, value);
		}


		public virtual void WriteAccountTag(string tag, string name, string value)
		{
			if (listener != null)
				listener.DialTriple(tag, name, value);
		}


		public virtual void FlushAccount()
		{
			if (listener != null)
				listener.DialComplete();
		}


		public virtual void WriteAccountField(string tag, string name, int position, string value)
		{
			if (listener != null)
				listener.DialProgress(tag, name, position, value);
		}


		public virtual void WriteAccountCode(int code, string text)
		{
			if (listener != null)
				listener.DialStatus(code, text);
		}


		public virtual void WriteAccountPair(string name, string value)
		{
			if (listener != null)
				listener.DialPair(name, value);
		}


		public virtual void WriteAccountTitle(string tag, string name, string qualifier, string value)
		{
			if (listener != null)
				listener.DialQuad(tag, name, qualifier, value);
		}


		public virtual void WriteAccountLabel(string tag, string name, string value)
		{
			if (listener != null)
				listener.DialTripleAlt(tag, name, value);
		}


		public virtual void WriteAccountEntry(string tag, string name, string value)
		{
			if (listener != null)
				listener.DialTripleBeta(tag, name, value);
		}


		public virtual void WriteAccountName(string tag)
		{
			if (listener != null)
				listener.DialName(tag);
		}


		public virtual void WriteAccountDetail(string tag, string name, string qualifier, string value)
		{
			if (listener != null)
				listener.DialQuadAlt(tag, name, qualifier, value);
		}


		/// <summary>
		/// All eight arguments pass through in the same order to DialFullProgress.
		/// </summary>
		public virtual void WriteAccountRecord(int code, string tag, int position, string name, string value, string qualifier, string text, int length)
		{
			if (listener != null)
				listener.DialFullProgress(code, tag, position, name, value, qualifier, text, length);
		}


		#endregion //MessageHandler methods

		#endregion // Messages
	}

} // end namespace
