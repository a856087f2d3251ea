/*
 * Wraps a MessageSender instance behind a get/set style API and relays its IAccountWriter
 * callbacks to an optional IDispatchSender listener. Scope, format and kind are held in m_impl as
 * integer codes, and the string accessors translate between those codes and the upper-case names
 * in the constant groups declared at the top. Per-segment accessors take an index into
 * m_impl.GetNodeList() and read or write one CompositeElement, so their results depend on whatever
 * list m_impl currently holds. Setters and actions rethrow PgpException as CryptoException, while
 * plain getters let exceptions pass through.
 */
using System;
using System.IO;

namespace Ixvazo
{
	/// <summary>
	/// This is a wrapper class for the implementation class <see cref="MessageSender"/>.
	/// </summary>
	internal class EdiParser2 : EdiParserBase, IAccountWriter, IDisposable
	{
		#region Inner Types
		#region enum Scope
		/// <summary>
		/// Scope codes used by GetScope and SetScope. For example, ScopeTransaction (2) appears as
		/// "TRANSACTION" in those switches.
		/// </summary>
		public const int ScopeEntireDocument = 0;

		public const int ScopeInterchange = 1;

		public const int ScopeTransaction = 2;

		public const int ScopeNone = 3;

		#endregion enum Scope
		#endregion Inner Types
		#region enum Format
		/// <summary>
		/// Format codes stored through SetElementIndex and named by GetFormat. FormatBizTalk is
		/// spelled "BIZ_TALK" in its string form.
		/// </summary>
		public const int FormatAutomatic = 0;
		public const int FormatBinary = 1;
		public const int FormatBizTalk = 2;
		public const int FormatSef = 3;
		public const int FormatBots = 4;
		public const int FormatAltova = 5;
		public const int FormatJson = 6;

		#endregion enum Format
		#region enum Kind
		/// <summary>
		/// Kind codes are decoded only by GetKind. This class has no setter for them; the value
		/// comes from m_impl.GetCurrentType().
		/// </summary>
		public const int KindNone = 0;
		public const int KindInterchange = 1;
		public const int KindFunctionalGroup = 2;
		public const int KindTransaction = 3;
		public const int KindInterchangeHeader = 4;
		public const int KindFunctionalGroupHeader = 5;
		public const int KindTransactionHeader = 6;
		public const int KindTransactionSegment = 7;
		public const int KindTransactionLoop = 8;
		public const int KindTransactionFooter = 9;
		public const int KindFunctionalGroupFooter = 10;
		public const int KindInterchangeFooter = 11;

		#endregion enum Kind

		/// <summary>
		/// Backing object for every accessor. It is set in the constructor and cleared by Dispose,
		/// after which accessor calls throw NullReferenceException.
		/// </summary>
		private MessageSender m_impl;
		/// <summary>
		/// Receives forwarded IAccountWriter events. When it is null, events are dropped. It can be
		/// replaced at any time through SetListener.
		/// </summary>
		private IDispatchSender m_internalListener;

		#region Construction

		/// <summary>
		/// Default Construction
		/// </summary>
		public EdiParser2() : this((IDispatchSender) null)
		{
		}

		/// <summary>
		/// Construction with listener
		/// </summary>
		/// <param name="listener">An instance of a class implementing the <see cref="IDispatchSender"/> interface. </param>
        public EdiParser2(IDispatchSender listener) : this(listener, (object) null)
		{
		}

		/// <summary>
		/// Construction with listener
		/// </summary>
		/// <param name="listener">An instance of a class implementing the <see cref="IDispatchSender"/> interface. </param>
		/// <param name="userDefined">An optional user-defined parameter which is passed back to the listener. </param>
		public EdiParser2(IDispatchSender listener, object userDefined)
		{
			// Stored outside the try block, so the listener is kept even if building m_impl fails.
			m_internalListener = listener;
			try
			{
				// This wrapper is the first argument and also the user-defined value when none is
				// given, so the second argument is never null.
				m_impl = new MessageSender(this, userDefined == null ? this : userDefined);
				// Scope code 0 (ScopeEntireDocument), since GetScopeCode reads this same delimiter
				// mode value.
				m_impl.SetDelimiterMode(0);
				// Sets an empty segment terminator, the value SetSegmentTerminator writes.
				m_impl.SetInputString("");
				// Format code 0, FormatAutomatic, as GetFormatCode reads it back.
				m_impl.SetElementIndex(0);
				// Sets an empty document title through the same ValidatePath call that
				// SetDocumentTitle uses. A PgpException from any default is caught below and
				// discarded, so the defaults after it are not applied.
				m_impl.ValidatePath("");
			}
			catch (PgpException)
			{
			}
		}

		#endregion Construction


		#region Implementation of IDisposable

		/// <summary>
		/// Release all resources (e.g. memory) associated with this instance.
		/// </summary>
		/// <remarks>
		/// This method should be called after an instance of this class is no longer needed.
		/// </remarks>
		public void Dispose()
		{
            if (m_impl != null)
            { 
				// Clearing the field afterwards turns a second Dispose call into a no-op.
				m_impl.Dispose();
				m_impl = null;
            }
		}
		#endregion Implementation of IDisposable

		#region Methods
		/// <summary>
		///     Set a new listener for processing events.
		/// </summary>
		/// <param name="listener">An instance of a class implementing the <see cref="IDispatchSender"/> interface. </param>
		/// <remarks>
		/// Pass <see langword="null"/> to listener to turn off events.
		/// </remarks>
		public void SetListener(IDispatchSender listener)
		{
			m_internalListener = listener;
		}


		public int GetScopeCode()
		{
			return m_impl.GetDelimiterMode();
		}

		public string GetScope()
		{
			try
			{
				// Example: SetScope("interchange") stores code 1, so this returns "INTERCHANGE". A
				// code outside 0..3 throws PgpException, which is rewrapped below as
				// CryptoException.
				int value = GetScopeCode();
				switch(value)
				{
					case ScopeEntireDocument:
						return "ENTIRE_DOCUMENT";
					case ScopeInterchange:
						return "INTERCHANGE";
					case ScopeTransaction:
						return "TRANSACTION";
					case ScopeNone:
						return "NONE";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}	
		}

		public void SetScopeCode(int value)
		{
			try
			{
				m_impl.SetDelimiterMode(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetScope(string value)
		{
			try
			{
				// Null is rejected first because ToUpper would otherwise throw
				// NullReferenceException, which the PgpException handler does not wrap.
				if(value == null)
				{
					throw new PgpException ("The Enum string value can't be null.");
				}

				// Case-insensitive, so "Transaction" and "TRANSACTION" both select code 2. Names
				// must match the labels exactly after upper-casing, including underscores such as
				// the one in "ENTIRE_DOCUMENT".
				switch(value.ToUpper())
				{
					case "ENTIRE_DOCUMENT":
						this.SetScopeCode(ScopeEntireDocument);
						break;
					case "INTERCHANGE":
						this.SetScopeCode(ScopeInterchange);
						break;
					case "TRANSACTION":
						this.SetScopeCode(ScopeTransaction);
						break;
					case "NONE":
						this.SetScopeCode(ScopeNone);
						break;
					default:
						throw new PgpException ("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetSyntaxVersion()
		{
			// The syntax version is whatever m_impl.GetSyncLock() returns. This class offers no
			// setter for it.
			return m_impl.GetSyncLock();
		}

		public string GetDecimalMark()
		{
			// The decimal mark comes from m_impl.GetPendingSegments(), and there is no matching
			// setter.
			return m_impl.GetPendingSegments();
		}

		public string GetSegmentTerminator()
		{
			return m_impl.GetInputString();
		}

		public void SetSegmentTerminator(string value)
		{
			try
			{
				m_impl.SetInputString(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetComponentSeparator()
		{
			// Reads the value that SetComponentSeparator writes through SetInputData.
			return m_impl.GetInputData();
		}

		public void SetComponentSeparator(string value)
		{
			try
			{
				m_impl.SetInputData(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public long GetPositionOffset()
		{
			// The position offset is the count that m_impl.GetCharacterCount() reports.
			return m_impl.GetCharacterCount();
		}

		public int GetFormatCode()
		{
			return m_impl.GetElementIndex();
		}

		public string GetFormat()
		{
			try
			{
				// Example: code 5 returns "ALTOVA". A code of 7 or higher, or any negative code,
				// throws PgpException, which is rewrapped below.
				int value = this.GetFormatCode();
				switch(value)
				{
					case FormatAutomatic:
						return "AUTOMATIC";
					case FormatBinary:
						return "BINARY";
					case FormatBizTalk:
						return "BIZ_TALK";
					case FormatSef:
						return "SEF";
					case FormatBots:
						return "BOTS";
					case FormatAltova:
						return "ALTOVA";
					case FormatJson:
						return "JSON";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}	
		}

		public void SetFormatCode(int value)
		{
			try
			{
				m_impl.SetElementIndex(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SetFormat(string value)
		{
			try
			{
				if(value == null)
				{
					throw new PgpException ("The Enum string value can't be null.");
				}

				// "BIZTALK" without the underscore does not match "BIZ_TALK", falls to the default
				// branch and fails.
				switch(value.ToUpper())
				{
					case "AUTOMATIC":
						this.SetFormatCode(FormatAutomatic);
						break;
					case "BINARY":
						this.SetFormatCode(FormatBinary);
						break;
					case "BIZ_TALK":
						this.SetFormatCode(FormatBizTalk);
						break;
					case "SEF":
						this.SetFormatCode(FormatSef);
						break;
					case "BOTS":
						this.SetFormatCode(FormatBots);
						break;
					case "ALTOVA":
						this.SetFormatCode(FormatAltova);
						break;
					case "JSON":
						this.SetFormatCode(FormatJson);
						break;
					default:
						throw new PgpException ("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public int GetLineCount()
		{
			// The line count is taken from m_impl.GetCurrentLevel().
			return m_impl.GetCurrentLevel();
		}

		public int GetSegmentCount()
		{
			// Number of nodes in m_impl's current list. Index arguments for the segment accessors
			// below are valid from 0 to this value minus 1.
			return m_impl.GetNodeList().Count;
		}

		public int GetSegmentLength(int index)
		{
			// Every segment accessor fetches the node list again and casts the entry at index to
			// CompositeElement. An entry of another type raises InvalidCastException, and no
			// segment getter wraps exceptions.
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetComponentCount();
		}

		public int GetSegmentRepeat(int index)
		{
			// The repeat value is read from GetComponentIndex, the same field that SetSegmentFlag
			// writes through SetComponentIndex.
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetComponentIndex();
		}

		public void SetSegmentFlag(int index, int value)
		{
			// Only a PgpException from SetComponentIndex is wrapped; a failed cast propagates as
			// InvalidCastException.
			try
			{
				((CompositeElement) (m_impl.GetNodeList()[index])).SetComponentIndex(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetSegmentTag(int index)
		{
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetCurrentComponentValue();
		}

		public string GetSegmentName(int index)
		{
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetCurrentTypeName();
		}

		public string GetSegmentValue(int index)
		{
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetCurrentDisplayValue();
		}

		public string GetSegmentText(int index)
		{
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetCurrentSchemaPattern();
		}

		public string GetSegmentCode(int index)
		{
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetCurrentSchemaClass();
		}

		public string GetSegmentLabel(int index)
		{
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetTypeName();
		}

		public string GetSegmentId(int index)
		{
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetRepetitionValue();
		}

		public int GetSegmentIndex(int index)
		{
			// GetSegmentIndex reads GetRepeatCount, while SetSegmentIndex writes through
			// SetRepetitionIndex.
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetRepeatCount();
		}

		public int GetSegmentOffset(int index)
		{
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetSeparatorCode();
		}

		public void SetSegmentIndex(int index, int value)
		{
			// As in SetSegmentFlag, only PgpException from SetRepetitionIndex becomes
			// CryptoException, and cast failures pass through unchanged.
			try
			{
				((CompositeElement) (m_impl.GetNodeList()[index])).SetRepetitionIndex(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetSegmentTitle(int index)
		{
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetSchemaClassName();
		}

		public string GetSegmentNote(int index)
		{
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetSchemaPattern();
		}

		public string GetSegmentData(int index)
		{
			return ((CompositeElement) (m_impl.GetNodeList()[index])).GetCurrentSeparator();
		}

		public string GetDocumentTitle()
		{
			// The title is read from GetCurrentPath, while SetDocumentTitle writes through
			// ValidatePath.
			return m_impl.GetCurrentPath();
		}

		public void SetDocumentTitle(string value)
		{
			try
			{
				m_impl.ValidatePath(value);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetDocumentId()
		{
			return m_impl.GetElementName();
		}

		public int GetDocumentCount()
		{
			return m_impl.GetRepetitionCount();
		}

		public int GetKindCode()
		{
			return m_impl.GetCurrentType();
		}

		public string GetKind()
		{
			try
			{
				// Example: code 7 returns "TRANSACTION_SEGMENT". Codes outside 0..11 throw
				// PgpException, which is rewrapped below as CryptoException.
				int value = this.GetKindCode();
				switch(value)
				{
					case KindNone:
						return "NONE";
					case KindInterchange:
						return "INTERCHANGE";
					case KindFunctionalGroup:
						return "FUNCTIONAL_GROUP";
					case KindTransaction:
						return "TRANSACTION";
					case KindInterchangeHeader:
						return "INTERCHANGE_HEADER";
					case KindFunctionalGroupHeader:
						return "FUNCTIONAL_GROUP_HEADER";
					case KindTransactionHeader:
						return "TRANSACTION_HEADER";
					case KindTransactionSegment:
						return "TRANSACTION_SEGMENT";
					case KindTransactionLoop:
						return "TRANSACTION_LOOP";
					case KindTransactionFooter:
						return "TRANSACTION_FOOTER";
					case KindFunctionalGroupFooter:
						return "FUNCTIONAL_GROUP_FOOTER";
					case KindInterchangeFooter:
						return "INTERCHANGE_FOOTER";
					default:
						throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
				}
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}	
		}

		public string GetNamespace()
		{
			return m_impl.GetCurrentValue();
		}

		public string GetRevision()
		{
			return m_impl.GetElementValue();
		}

		public void AddAttribute(string uri, string localName)
		{
			try
			{
				// Forwards uri and localName to m_impl.WriteReport.
				m_impl.WriteReport(uri, localName);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string GetAttribute(string xml)
		{
			try
			{
				// Returns the result of m_impl.Config for the given string, wrapping any
				// PgpException.
				return m_impl.Config(xml);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string ReadToken()
		{
			try
			{
				return m_impl.GetJsonOutput();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string ReadText()
		{
			try
			{
				return m_impl.GetDocumentXml();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SkipToEnd()
		{
			try
			{
				m_impl.ValidateCompleteness();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public string ReadName()
		{
			try
			{
				return m_impl.ThrowNotImplemented();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public bool HasAttribute(string name)
		{
			try
			{
				// The answer comes from m_impl.PathExists for the given name.
				return m_impl.PathExists(name);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		public void RemoveAttribute(string pszXSDText)
		{
			try
			{
				// RemoveAttribute passes its argument to m_impl.ApplySchema.
				m_impl.ApplySchema(pszXSDText);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}
		public void ReadFrom(Stream stream)
		{
			try
			{
				// The stream is cast to ByteStream2. Any other type raises InvalidCastException,
				// which escapes unwrapped.
				m_impl.ApplySchemaStream((ByteStream2) stream);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void MoveNext()
		{
			try
			{
				// MoveNext runs m_impl.ParseInput.
				m_impl.ParseInput();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void SkipSegment()
		{
			try
			{
				m_impl.Reset();
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public void WriteTo(Stream stream)
		{
			try
			{
				// WriteTo hands the stream to m_impl.SetInputStream after the same ByteStream2
				// cast as ReadFrom.
				m_impl.SetInputStream((ByteStream2) stream);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		public bool IsDefined(string pszXML)
		{
			try
			{
				// The answer comes from m_impl.HasPath for the given text.
				return m_impl.HasPath(pszXML);
			}
			catch (PgpException e)
			{
				throw new CryptoException(e);
			}
		}

		#endregion Methods
		#region IAccountWriter Members

		/// <summary>
		/// Each IAccountWriter callback forwards its arguments unchanged to one IDispatchSender
		/// method and does nothing when no listener is set. For example, WriteAccountNote calls
		/// OnSegment and WriteAccountField calls OnSegmentEnd. The methods are virtual, so a
		/// subclass can intercept events.
		/// </summary>
		public virtual void WriteAccountNote(string i_zEncoder, string i_zLexiconPrefix, int nOptions, string i_zOptionValue)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnSegment(i_zEncoder, i_zLexiconPrefix, nOptions, i_zOptionValue);
			}
		}

		public virtual void WriteAccountTag(string i_zEncoder, string i_zEncodingRules, string i_zOptions)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnElement(i_zEncoder, i_zEncodingRules, i_zOptions);
			}
		}

		/// <summary>
		/// FlushAccount takes no arguments and maps to OnEndOfData.
		/// </summary>
		public virtual void FlushAccount()
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnEndOfData();
			}
		}

		public virtual void WriteAccountField(string i_zDecoder, string i_zDecoderPrefix, int nOptions, string i_zOptionValue)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnSegmentEnd(i_zDecoder, i_zDecoderPrefix, nOptions, i_zOptionValue);
			}
		}

		public virtual void WriteAccountCode(int nCodeType, string i_zCodeValue)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnNumber(nCodeType, i_zCodeValue);
			}
		}

		public virtual void WriteAccountPair(string i_zURI, string i_zLocalName)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnPair(i_zURI, i_zLocalName);
			}
		}

		public virtual void WriteAccountTitle(string i_zID, string i_zConstantName, string i_zParentName, string i_zValue)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnGroup(i_zID, i_zConstantName, i_zParentName, i_zValue);
			}
		}

		public virtual void WriteAccountLabel(string i_zDecodingRules, string i_zDecodedSchemaURI, string i_zOptions)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnLoop(i_zDecodingRules, i_zDecodedSchemaURI, i_zOptions);
			}
		}

		public virtual void WriteAccountEntry(string i_zDecoder, string i_zCDXFile, string i_zOptions)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnField(i_zDecoder, i_zCDXFile, i_zOptions);
			}
		}

		public virtual void WriteAccountName(string i_zNamespaceURI)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnComment(i_zNamespaceURI);
			}
		}

		public virtual void WriteAccountDetail(string i_zEncoder, string i_zEncodedSchemaURI, string i_zEncodingRules, string i_zOptions)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnError(i_zEncoder, i_zEncodedSchemaURI, i_zEncodingRules, i_zOptions);
			}
		}

		/// <summary>
		/// All eight values, including the int i_bAttribute, go straight to OnInterchangeHeader.
		/// </summary>
		public virtual void WriteAccountRecord(int i_nType, string i_zType, int i_nAssociation, string i_zAssociation, string i_zValue, string i_zChildType, string i_zChildValue, int i_bAttribute)
		{
			if (m_internalListener != null)
			{
				m_internalListener.OnInterchangeHeader(i_nType, i_zType, i_nAssociation, i_zAssociation, i_zValue, i_zChildType, i_zChildValue, i_bAttribute);
			}
		}

		#endregion IAccountWriter Members
	}
}
