/*
 * Exposes an EDI parsing engine through integer-coded settings, string properties, indexed reads
 * over the engine's node list and action methods, and each one relays to the X12DefaultSettings
 * field. The Get...Name and ...ByName methods convert codes through switches that match the
 * AckScope, Format and Kind constants. Per-element data is read by index: GetSegmentCount gives
 * the node list size, and each indexed getter casts the entry at that index to CompositeElement
 * and reads one property. Engine callbacks arrive through the virtual WriteAccount* methods, which
 * pass them on while a listener is set.
 */
using System;

namespace Ixvazo
{
/// <summary>
/// Wraps the engine object X12DefaultSettings, passes its callbacks on to an optional IGroupSender listener and
/// turns every PgpException the wrapped calls raise into a CryptoException.
/// </summary>
internal class EdiParserWrapper : AccountWriterBase, IAccountWriter, System.IDisposable
{
/// <summary>
/// Codes read by GetAckScopeValue and written by SetAckScope; the engine stores them as its
/// delimiter mode.
/// </summary>
public const int AckScopeEntireDocument = 0;
public const int AckScopeInterchange = 1;
public const int AckScopeTransaction = 2;
public const int AckScopeNone = 3;

/// <summary>
/// Codes for the element index behind GetFormatValue and SetFormatValue.
/// </summary>
public const int FormatAutomatic = 0;
public const int FormatBinary = 1;
public const int FormatBizTalk = 2;
public const int FormatSef = 3;
public const int FormatBots = 4;
public const int FormatAltova = 5;
public const int FormatJson = 6;

/// <summary>
/// Codes that GetWarningCount returns and GetTransactionKind names: 1 to 3 are the three levels, 4
/// to 6 their headers, 7 and 8 transaction segment and loop, and 9 to 11 the footers.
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

/// <summary>
/// Engine object that all members use; it is null if its constructor threw or after Dispose.
/// </summary>
private X12DefaultSettings parser;
/// <summary>
/// May be null, in which case callbacks are dropped.
/// </summary>
private IGroupSender listener;

        public EdiParserWrapper() : this(null, null)
{
}

public EdiParserWrapper(IGroupSender listener) : this(listener, null)
{
}

public EdiParserWrapper(IGroupSender listener, System.Object owner)
{
            this.listener = listener; 
            
            // Any PgpException during construction or the initial settings is swallowed, so
            // construction never fails for that reason; if the X12DefaultSettings constructor is what threw,
            // parser stays null and later calls throw NullReferenceException.
            try
            {
			    // The wrapper is always the first argument. The four calls below set, in order,
			    // ack scope 0 (ENTIRE_DOCUMENT), an empty input string, format 0 (AUTOMATIC) and
			    // an empty path, and a throw skips the calls after it.
			    this.parser = new X12DefaultSettings(this, (owner == null) ? this : owner);
			    this.parser.SetDelimiterMode(0);
			    this.parser.SetInputString("");
			    this.parser.SetElementIndex(0);
			    this.parser.ValidatePath("");
			}
			catch (PgpException)
			{
			}
}

        public void Dispose()
{
	// A second call finds parser null and does nothing.
	if (this.parser != null) { this.parser.Dispose();  this.parser = null; }
}

        public void SetListener(IGroupSender listener)
{
	this.listener = listener;
}

        public int GetAckScopeValue()
{
// Ack scope is held as the engine's delimiter mode; getters like this one are not wrapped, so
// engine exceptions pass through unchanged.
return this.parser.GetDelimiterMode();
}

public System.String GetAckScopeName()
{
try
{
	// Example: 2 returns TRANSACTION, while 4 throws PgpException and is rethrown as
	// CryptoException.
	int value = this.GetAckScopeValue();
	switch (value)
	{
	case 0 :
			return "ENTIRE_DOCUMENT";
	case 1 :
			return "INTERCHANGE";
	case 2 :
			return "TRANSACTION";
	case 3 :
			return "NONE";
			default :
			throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
	}
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

        public void SetAckScope(int value)
{
try { this.parser.SetDelimiterMode(value);
			return; }
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public void SetAckScopeByName(System.String name)
{
try
{
	// Null is turned into a CryptoException before ToUpper runs; upper-casing lets interchange
	// select code 1.
	if (name == null) throw new PgpException("The Enum string value can't be null.");
	switch (name.ToUpper())
	{
	case "ENTIRE_DOCUMENT" :
			this.SetAckScope(0);
			break;
	case "INTERCHANGE" :
			this.SetAckScope(1);
			break;
	case "TRANSACTION" :
			this.SetAckScope(2);
			break;
	case "NONE" :
			this.SetAckScope(3);
			break;
			default :
			throw new PgpException("The Enum string value '" + name + "' is invalid.");
	}
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

        public System.String GetSyntaxVersion()
{
// The version string comes from the engine's GetSyncLock.
return this.parser.GetSyncLock();
}

        public System.String GetStandardName()
{
return this.parser.GetPendingSegments();
}

        public System.String GetControlNumber()
{
// Reads the input string, which SetSenderId writes and the constructor sets to empty.
return this.parser.GetInputString();
}

        public void SetSenderId(System.String value)
{
try { this.parser.SetInputString(value);
			return; }
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

        public System.String GetRecipientId()
{
// Value that SetReceiverId writes through SetInputData.
return this.parser.GetInputData();
}

        public void SetReceiverId(System.String value)
{
try { this.parser.SetInputData(value);
			return; }
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

        public long GetMessageLength()
{
// The character count is a long, so values beyond int range are kept.
return this.parser.GetCharacterCount();
}

        public int GetFormatValue()
{
return this.parser.GetElementIndex();
}

public System.String GetFormatName()
{
try
{
	int value = this.GetFormatValue();
	switch (value)
	{
	case 0 :
			return "AUTOMATIC";
	case 1 :
			return "BINARY";
	case 2 :
			return "BIZ_TALK";
	case 3 :
			return "SEF";
	case 4 :
			return "BOTS";
	case 5 :
			return "ALTOVA";
	case 6 :
			return "JSON";
			default :
			throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
	}
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

        public void SetFormatValue(int value)
{
try { this.parser.SetElementIndex(value);
			return; }
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public void SetFormatByName(System.String name)
{
try
{
	if (name == null) throw new PgpException("The Enum string value can't be null.");
	switch (name.ToUpper())
	{
	case "AUTOMATIC" :
			this.SetFormatValue(0);
			break;
	case "BINARY" :
			this.SetFormatValue(1);
			break;
	case "BIZ_TALK" :
			this.SetFormatValue(2);
			break;
	case "SEF" :
			this.SetFormatValue(3);
			break;
	case "BOTS" :
			this.SetFormatValue(4);
			break;
	case "ALTOVA" :
			this.SetFormatValue(5);
			break;
	case "JSON" :
			this.SetFormatValue(6);
			break;
			default :
			throw new PgpException("The Enum string value '" + name + "' is invalid.");
	}
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

        public int GetDecimalMark()
{
return this.parser.GetCurrentLevel();
}

        public int GetSegmentCount()
{
// Size of the node list; valid indices for the indexed methods below run from 0 to this count
// minus 1.
return this.parser.GetNodeList().Count;
}

        public int GetSegmentLength(int index)
{
// Each indexed getter fetches the node list again and casts the entry at index to
// CompositeElement; an entry of another type throws InvalidCastException, which is not mapped.
return ((CompositeElement)this.parser.GetNodeList()[index]).GetComponentCount();
}

        public int GetSegmentFlags(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetComponentIndex();
}

        public void SetSegmentFlags(int index, int flags)
{
            // Unlike the indexed getters, this setter maps an engine PgpException to
            // CryptoException.
            try
            {
                ((CompositeElement)this.parser.GetNodeList()[index]).SetComponentIndex(flags);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
}

        public System.String GetSegmentTag(int index)
{
// Returns the entry's current component value, while GetSegmentName returns its current type name.
return ((CompositeElement)this.parser.GetNodeList()[index]).GetCurrentComponentValue();
}

        public System.String GetSegmentName(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetCurrentTypeName();
}

        public System.String GetElementValue(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetCurrentDisplayValue();
}

        public System.String GetElementText(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetCurrentSchemaPattern();
}

        public System.String GetElementType(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetCurrentSchemaClass();
}

        public System.String GetElementFormat(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetTypeName();
}

        public System.String GetElementCode(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetRepetitionValue();
}

        public int GetElementLength(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetRepeatCount();
}

        public int GetElementIndex(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetSeparatorCode();
}

        public void SetElementValue(int index, int value)
{
            // The int is passed to the entry as its repetition index; GetElementCode reads the
            // repetition value and GetElementLength reads the repeat count.
            try
            {
                ((CompositeElement)this.parser.GetNodeList()[index]).SetRepetitionIndex(value);
            }
            catch (PgpException ex)
            {
                throw new CryptoException(ex);
            }
}

        public System.String GetComponentValue(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetSchemaClassName();
}

        public System.String GetComponentName(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetSchemaPattern();
}

        public System.String GetComponentType(int index)
{
return ((CompositeElement)this.parser.GetNodeList()[index]).GetCurrentSeparator();
}

        public System.String GetDelimiterSet()
{
// Current path; SetDelimiterSet writes it through ValidatePath, which the constructor calls with
// an empty string.
return this.parser.GetCurrentPath();
}

        public void SetDelimiterSet(System.String value)
{
try { this.parser.ValidatePath(value);
			return; }
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

        public System.String GetLastError()
{
// The text comes from the engine's GetElementName.
return this.parser.GetElementName();
}

        public int GetErrorCount()
{
// The count comes from GetRepetitionCount.
return this.parser.GetRepetitionCount();
}

        public int GetWarningCount()
{
// Returns the engine's current type code, the value that GetTransactionKind names.
return this.parser.GetCurrentType();
}

public System.String GetTransactionKind()
{
try
{
	// Example: 5 returns FUNCTIONAL_GROUP_HEADER and 11 returns INTERCHANGE_FOOTER; 12 throws.
	int value = this.GetWarningCount();
	switch (value)
	{
	case 0 :
			return "NONE";
	case 1 :
			return "INTERCHANGE";
	case 2 :
			return "FUNCTIONAL_GROUP";
	case 3 :
			return "TRANSACTION";
	case 4 :
			return "INTERCHANGE_HEADER";
	case 5 :
			return "FUNCTIONAL_GROUP_HEADER";
	case 6 :
			return "TRANSACTION_HEADER";
	case 7 :
			return "TRANSACTION_SEGMENT";
	case 8 :
			return "TRANSACTION_LOOP";
	case 9 :
			return "TRANSACTION_FOOTER";
	case 10 :
			return "FUNCTIONAL_GROUP_FOOTER";
	case 11 :
			return "INTERCHANGE_FOOTER";
			default :
			throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
	}
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

        public System.String GetEnvelopeName()
{
return this.parser.GetCurrentValue();
}

        public System.String GetRawContent()
{
return this.parser.GetElementValue();
}

public void SetHeaderPair(System.String name, System.String value)
{
// The name and value pair goes to the engine's WriteReport.
try { this.parser.WriteReport(name, value);
			return; }
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public System.String FindSegment(System.String name)
{
try
{
	// Engine Config lookup by name, with errors mapped.
	return this.parser.Config(name);
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public System.String ReadAll()
{
try
{
	return this.parser.GetJsonOutput();
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public System.String ReadNext()
{
try
{
	// Returns the engine's document XML.
	return this.parser.GetDocumentXml();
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
	// Reset runs the engine's ValidateCompleteness and does not restore the constructor defaults.
	this.parser.ValidateCompleteness();
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public System.String ReadRemaining()
{
try
{
	// Returns the result of the engine's ThrowNotImplemented; any PgpException it raises reaches
	// the caller as CryptoException.
	return this.parser.ThrowNotImplemented();
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public bool HasSegment(System.String name)
{
try
{
	// True when the engine's PathExists accepts the name; IsValidName asks HasPath instead.
	return this.parser.PathExists(name);
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public void LoadFromString(System.String text)
{
try
{
	this.parser.ApplySchema(text);
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public void LoadFromStream(System.IO.Stream stream)
{
try
{
	this.parser.ApplySchemaStream((ByteStream2)stream);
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
	// Validate starts the engine's ParseInput.
	this.parser.ParseInput();
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public void Close()
{
try
{
	// Close calls the engine's Reset but keeps the engine, unlike Dispose.
	this.parser.Reset();
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public void WriteToStream(System.IO.Stream stream)
{
try
{
	// Gives the engine its input stream; a stream that is not a ByteStream2 fails the cast with
	// InvalidCastException.
	this.parser.SetInputStream((ByteStream2)stream);
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

public bool IsValidName(System.String name)
{
try
{
	return this.parser.HasPath(name);
}
catch (PgpException ex)
{
	throw new CryptoException(ex);
}
}

        /// <summary>
        /// Relays read listener on each call, so SetListener can change the target between
        /// callbacks; because they are virtual, a subclass can handle a callback itself.
        /// </summary>
        public virtual void WriteAccountNote(System.String name, System.String tag, int index, System.String value)
{
if (this.listener != null)
{
this.listener.OnRecordStarted(name, tag, index, value);
}
}
public virtual void WriteAccountTag(System.String name, System.String tag, System.String value)
{
if (this.listener != null)
{
this.listener.OnRecordChanged(name, tag, value);
}
}

        public virtual void FlushAccount()
{
if (this.listener != null)
{
this.listener.OnReset();
}
}
public virtual void WriteAccountField(System.String name, System.String tag, int index, System.String value)
{
if (this.listener != null)
{
this.listener.OnRecordFinished(name, tag, index, value);
}
}
/// <summary>
/// The code and message go to the listener's OnWarning.
/// </summary>
public virtual void WriteAccountCode(int code, System.String message)
{
if (this.listener != null)
{
this.listener.OnWarning(code, message);
}
}
public virtual void WriteAccountPair(System.String name, System.String value)
{
if (this.listener != null)
{
this.listener.OnInfo(name, value);
}
}
public virtual void WriteAccountTitle(System.String name, System.String tag, System.String type, System.String value)
{
if (this.listener != null)
{
this.listener.OnDetailsRead(name, tag, type, value);
}
}
public virtual void WriteAccountLabel(System.String name, System.String tag, System.String value)
{
if (this.listener != null)
{
this.listener.OnKeyChanged(name, tag, value);
}
}
public virtual void WriteAccountEntry(System.String name, System.String tag, System.String value)
{
if (this.listener != null)
{
this.listener.OnKeyRemoved(name, tag, value);
}
}
public virtual void WriteAccountName(System.String name)
{
if (this.listener != null)
{
this.listener.OnNameResolved(name);
}
}
public virtual void WriteAccountDetail(System.String name, System.String tag, System.String type, System.String value)
{
if (this.listener != null)
{
this.listener.OnDataReceived(name, tag, type, value);
}
}
/// <summary>
/// All eight arguments pass through to OnExtendedEvent in the same order.
/// </summary>
public virtual void WriteAccountRecord(int code, System.String name, int index, System.String tag, System.String value, System.String type, System.String text, int flags)
{
if (this.listener != null)
{
this.listener.OnExtendedEvent(code, name, index, tag, value, type, text, flags);
}
}
}
}
