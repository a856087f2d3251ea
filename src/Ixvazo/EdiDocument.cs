/*
 * Wraps an EdiComponent behind integer and string properties and relays the component's callbacks
 * to an optional ITopicSender. The constructor gives the component this object (or a supplied
 * owner) and then applies defaults. Setters that reach the component forward to a single component
 * call and rewrap PgpException as CryptoException. Most plain getters read the component directly
 * without wrapping. Each enum-like setting comes in two forms: a ...Value pair that carries the
 * integer constants, and a string pair that maps upper-cased names to those constants. Per-item
 * data is read by index from the component's node list.
 */
using System;


namespace Ixvazo
{

internal class EdiDocument : IAccountWriter, System.IDisposable
{
	/// <summary>
	/// Scope codes used by SetScopeValue and named by GetScope. Only 0 to 3 have names; any other
	/// value makes GetScope throw.
	/// </summary>
	public const int ScopeEntireDocument = 0;
	public const int ScopeInterchange = 1;
	public const int ScopeTransaction = 2;
	public const int ScopeNone = 3;

	/// <summary>
	/// Standard codes. There is no constant for 2, so GetStandard throws for it and SetStandard can
	/// never produce it. SetStandardValue still passes any integer on to the component.
	/// </summary>
	public const int StandardX12 = 0;
	public const int StandardEdifact = 1;
	public const int StandardTradacoms = 3;
	public const int StandardVda = 4;
	public const int StandardHl7 = 5;

	/// <summary>
	/// Format codes 0 to 6, which GetFormat and SetFormat convert to and from names such as
	/// BIZ_TALK.
	/// </summary>
	public const int FormatAutomatic = 0;
	public const int FormatBinary = 1;
	public const int FormatBizTalk = 2;
	public const int FormatSef = 3;
	public const int FormatBots = 4;
	public const int FormatAltova = 5;
	public const int FormatJson = 6;

	/// <summary>
	/// Segment kinds returned by GetKind. GetKindName turns 7 into TRANSACTION_SEGMENT rather than
	/// a name matching this constant.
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

	/// <summary>
	/// Created in the constructor and set to null by Dispose. It also stays null if the
	/// EdiComponent constructor threw, and then every member that reaches it fails with
	/// NullReferenceException.
	/// </summary>
	EdiComponent component;
	/// <summary>
	/// May be null. Each forwarder checks it at call time, so a listener replaced through
	/// SetListener receives the very next callback.
	/// </summary>
	ITopicSender listener;

	public EdiDocument() : this(null) {}

	public EdiDocument(ITopicSender listener) : this(listener, null) {}

	/// <summary>
	/// Unless an owner is supplied, the component gets this wrapper as both its callback target and
	/// its owner. The defaults that follow are scope 0, standard X12, an empty string for
	/// SetInputString, format AUTOMATIC and an empty path. A PgpException from any step is
	/// swallowed, which leaves the later defaults unapplied.
	/// </summary>
	public EdiDocument(ITopicSender listener, object owner)
	{
		this.listener = listener;
		try {
			component = new EdiComponent(this, owner == null ? this : owner);
				 component.SetDelimiterMode(ScopeEntireDocument);
				 component.ApplyChanges(StandardX12);
				 component.SetInputString("");
				 component.SetElementIndex(FormatAutomatic);
				 component.ValidatePath("");
		} catch (PgpException) {}
	}

	/// <summary>
	/// A second call finds the field null and does nothing. After disposal, every other member that
	/// uses the component throws.
	/// </summary>
	public void Dispose()
	{
		if (component != null) {
			component.Dispose();
			component = null;
		}
	}

	public void SetListener(ITopicSender listener)
	{
		this.listener = listener;
	}

	public int GetScopeValue()
	{
		return component.GetDelimiterMode();
	}
	/// <summary>
	/// Reads the integer scope and names it; for example, 2 becomes TRANSACTION. An unknown integer
	/// raises a PgpException, which the catch rethrows as CryptoException.
	/// </summary>
	public string GetScope()
	{
		try {
			int value = this.GetScopeValue();
			switch (value) {
				case ScopeEntireDocument: return "ENTIRE_DOCUMENT";
				case ScopeInterchange: return "INTERCHANGE";
				case ScopeTransaction: return "TRANSACTION";
				case ScopeNone: return "NONE";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch(PgpException insane) { throw new CryptoException(insane); }
	}
	public void SetScopeValue(int value)
	{
		try { component.SetDelimiterMode(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}


	/// <summary>
	/// The key is matched after ToUpper, so "interchange" reaches SetScopeValue(1). A null or
	/// unrecognised key throws a PgpException, which leaves the method wrapped as CryptoException.
	/// </summary>
	public void SetScope(string key)
	{
		try {
			if (key == null) { throw new PgpException("The Enum string value can't be null."); }
			switch (key.ToUpper()) {
				case "ENTIRE_DOCUMENT": SetScopeValue(ScopeEntireDocument); break;
				case "INTERCHANGE": SetScopeValue(ScopeInterchange); break;
				case "TRANSACTION": SetScopeValue(ScopeTransaction); break;
				case "NONE": SetScopeValue(ScopeNone); break;
				default:  throw new PgpException("The Enum string value '" + key + "' is invalid.");
			}
		} catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public int GetStandardValue()
	{
		return ((ComponentBase)component).GetStandard();
	}
	public string GetStandard()
	{
		try {
			int value = GetStandardValue();
			switch (value) {
				case StandardX12: return "X12";
				case StandardEdifact: return "EDIFACT";
				case StandardTradacoms: return "TRADACOMS";
				case StandardVda: return "VDA";
				case StandardHl7: return "HL7";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch(PgpException insane) { throw new CryptoException(insane); }
	}
	/// <summary>
	/// No range check is done here; the integer goes straight to the component's ApplyChanges.
	/// </summary>
	public void SetStandardValue(int value)
	{
		try { component.ApplyChanges(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}


	/// <summary>
	/// Works like SetScope: a case-insensitive name match followed by the integer setter. For
	/// example, "edifact" becomes 1.
	/// </summary>
	public void SetStandard(string key)
	{
		try {
			if (key == null) { throw new PgpException("The Enum string value can't be null."); }
			switch (key.ToUpper()) {
				case "X12": SetStandardValue(StandardX12); break;
				case "EDIFACT": SetStandardValue(StandardEdifact); break;
				case "TRADACOMS": SetStandardValue(StandardTradacoms); break;
				case "VDA": SetStandardValue(StandardVda); break;
				case "HL7": SetStandardValue(StandardHl7); break;
				default:  throw new PgpException("The Enum string value '" + key + "' is invalid.");
			}
		} catch(PgpException insane) { throw new CryptoException(insane); }
	}
	public string GetVersion()
	{
		return component.GetSyncLock();
	}

	public string GetSenderId()
	{
		return component.GetPendingSegments();
	}

	public string GetReceiverId()
	{
		return component.GetInputString();
	}

	public void SetSenderId(string value)
	{
		try { component.SetInputString(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public string GetControlNumber()
	{
		return component.GetInputData();
	}

	public void SetControlNumber(string value)
	{
		try { component.SetInputData(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public long GetMaxLength()
	{
		return component.GetCharacterCount();
	}

	public int GetFormatValue()
	{
		return component.GetElementIndex();
	}
	public string GetFormat()
	{
		try {
			int value = GetFormatValue();
			switch (value) {
				case FormatAutomatic: return "AUTOMATIC";
				case FormatBinary: return "BINARY";
				case FormatBizTalk: return "BIZ_TALK";
				case FormatSef: return "SEF";
				case FormatBots: return "BOTS";
				case FormatAltova: return "ALTOVA";
				case FormatJson: return "JSON";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch(PgpException insane) { throw new CryptoException(insane); }
	}
	public void SetFormatValue(int value)
	{
		try { component.SetElementIndex(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}


	/// <summary>
	/// Underscores are part of the names, so only "BIZ_TALK" (in any case) selects 2, and "BIZTALK"
	/// is rejected.
	/// </summary>
	public void SetFormat(string key)
	{
		try {
			if (key == null) { throw new PgpException("The Enum string value can't be null."); }
			switch (key.ToUpper()) {
				case "AUTOMATIC": SetFormatValue(FormatAutomatic); break;
				case "BINARY": SetFormatValue(FormatBinary); break;
				case "BIZ_TALK": SetFormatValue(FormatBizTalk); break;
				case "SEF": SetFormatValue(FormatSef); break;
				case "BOTS": SetFormatValue(FormatBots); break;
				case "ALTOVA": SetFormatValue(FormatAltova); break;
				case "JSON": SetFormatValue(FormatJson); break;
				default:  throw new PgpException("The Enum string value '" + key + "' is invalid.");
			}
		} catch(PgpException insane) { throw new CryptoException(insane); }
	}

	/// <summary>
	/// Reads the component's current level. This is separate from GetItemCount, which counts the
	/// node list.
	/// </summary>
	public int GetCount()
	{
		return component.GetCurrentLevel();
	}

	/// <summary>
	/// Valid i arguments for every GetItem and SetItem method run from 0 to this count minus one.
	/// </summary>
	public int GetItemCount()
	{
		return component.GetNodeList().Count;
	}

	/// <summary>
	/// Each item accessor fetches the node list again, indexes it with i, and casts the entry to
	/// CompositeElement. An entry of another type throws InvalidCastException, and these getters do
	/// not wrap exceptions.
	/// </summary>
	public int GetItemLevel(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetComponentCount();
	}

	public int GetItemFlags(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetComponentIndex();
	}

	/// <summary>
	/// Writes the same component index that GetItemFlags reads back. Like the other setters, it
	/// wraps PgpException.
	/// </summary>
	public void SetItemValue(int i, int value)
	{
		try { ((CompositeElement)component.GetNodeList()[i]).SetComponentIndex(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public string GetItemName(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetCurrentComponentValue();
	}

	public string GetItemText(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetCurrentTypeName();
	}

	public string GetItemCode(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetCurrentDisplayValue();
	}

	public string GetItemLabel(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetCurrentSchemaPattern();
	}

	public string GetItemTitle(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetCurrentSchemaClass();
	}

	public string GetItemTag(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetTypeName();
	}

	public string GetItemKey(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetRepetitionValue();
	}

	public int GetItemOrder(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetRepeatCount();
	}

	public int GetItemType(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetSeparatorCode();
	}

	/// <summary>
	/// The only other item setter. It changes the entry's repetition index through the same
	/// node-list lookup.
	/// </summary>
	public void SetItemOrder(int i, int value)
	{
		try { ((CompositeElement)component.GetNodeList()[i]).SetRepetitionIndex(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public string GetItemData(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetSchemaClassName();
	}

	public string GetItemValueText(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetSchemaPattern();
	}

	public string GetItemRaw(int i)
	{
		return ((CompositeElement)component.GetNodeList()[i]).GetCurrentSeparator();
	}

	public string GetDocumentName()
	{
		return component.GetCurrentPath();
	}

	public void SetDocumentName(string value)
	{
		try { component.ValidatePath(value); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public string GetPath()
	{
		return component.GetElementName();
	}

	public int GetDepth()
	{
		return component.GetRepetitionCount();
	}

	public int GetKind()
	{
		return component.GetCurrentType();
	}
	public string GetKindName()
	{
		try {
			int value = GetKind();
			switch (value) {
				case SegmentNone: return "NONE";
				case SegmentInterchange: return "INTERCHANGE";
				case SegmentFunctionalGroup: return "FUNCTIONAL_GROUP";
				case SegmentTransaction: return "TRANSACTION";
				case SegmentInterchangeHeader: return "INTERCHANGE_HEADER";
				case SegmentFunctionalGroupHeader: return "FUNCTIONAL_GROUP_HEADER";
				case SegmentTransactionHeader: return "TRANSACTION_HEADER";
				case SegmentTransactionBody: return "TRANSACTION_SEGMENT";
				case SegmentTransactionLoop: return "TRANSACTION_LOOP";
				case SegmentTransactionFooter: return "TRANSACTION_FOOTER";
				case SegmentFunctionalGroupFooter: return "FUNCTIONAL_GROUP_FOOTER";
				case SegmentInterchangeFooter: return "INTERCHANGE_FOOTER";
				default: throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
			}
		} catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public string GetSource()
	{
		return component.GetCurrentValue();
	}

	public string GetTarget()
	{
		return component.GetElementValue();
	}

	/// <summary>
	/// Passes both arguments straight to the component's WriteReport. This wrapper stores nothing.
	/// </summary>
	public void SetHeader(string name, string path)
	{
		try { component.WriteReport(name, path); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	public string GetHeader(string name)
	{
		try { return component.ApplyConfig(name); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}
	/// <summary>
	/// The output getters, unlike the simple property getters, convert PgpException into
	/// CryptoException.
	/// </summary>
	public string GetBody()
	{
		try {
			return component.GetJsonOutput();
		} catch(PgpException ex) { throw new CryptoException(ex); }
	}

	public string GetRootName()
	{
		try {
			return component.GetDocumentXml();
		} catch(PgpException ex) { throw new CryptoException(ex); }
	}

	public void Validate()
	{
		try {
			component.ValidateCompleteness();
		} catch(PgpException ex) { throw new CryptoException(ex); }
	}

	public bool HasFeature(string name)
	{
		try { return component.PathExists(name); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	/// <summary>
	/// Hands the text to the component's ApplySchema. Failures reach the caller as CryptoException.
	/// </summary>
	public void Load(string text)
	{
		try {
			component.ApplySchema(text);
		} catch(PgpException ex) { throw new CryptoException(ex); }
	}

	/// <summary>
	/// The Stream is cast to ByteStream2. Any other stream type throws InvalidCastException, which
	/// the PgpException catch does not convert.
	/// </summary>
	public void LoadStream(System.IO.Stream stream)
	{
		try {
			component.ApplySchemaStream((ByteStream2)stream);
		} catch(PgpException ex) { throw new CryptoException(ex); }
	}

	/// <summary>
	/// Runs the component's ParseInput, whose callbacks come back through the forwarders below to
	/// the listener.
	/// </summary>
	public void Commit()
	{
		try {
			component.ParseInput();
		} catch(PgpException ex) { throw new CryptoException(ex); }
	}
	public void Finish()
	{
		try {
			component.Reset();
		} catch(PgpException ex) { throw new CryptoException(ex); }
	}

	/// <summary>
	/// The same ByteStream2 cast rule as LoadStream applies. The stream is handed to
	/// SetInputStream.
	/// </summary>
	public void Save(System.IO.Stream stream)
	{
		try {
			component.SetInputStream((ByteStream2)stream);
		} catch(PgpException ex) { throw new CryptoException(ex); }
	}

	public bool Exists(string name)
	{
		try { return component.HasPath(name); }
		catch(PgpException insane) { throw new CryptoException(insane); }
	}

	/// <summary>
	/// Each WriteAccount method and FlushAccount passes its arguments unchanged to one ITopicSender
	/// method; for example, this one goes to OnSegmentStart and WriteAccountCode goes to OnError.
	/// Nothing happens when no listener is set. The methods are virtual, so a subclass can
	/// intercept callbacks without a listener.
	/// </summary>
	public virtual void WriteAccountNote(string name, string path, int index, string data)
	{
		if (listener != null) { listener.OnSegmentStart(name, path, index, data); }
	}

	public virtual void WriteAccountTag(string name, string path, string value)
	{
		if (listener != null) { listener.OnElementData(name, path, value); }
	}

	/// <summary>
	/// Forwards to OnEnd, the only relay that passes no arguments.
	/// </summary>
	public virtual void FlushAccount()
	{
		if (listener != null) { listener.OnEnd(); }
	}

	public virtual void WriteAccountField(string name, string path, int index, string data)
	{
		if (listener != null) { listener.OnSegmentEnd(name, path, index, data); }
	}

	public virtual void WriteAccountCode(int index, string path)
	{
		if (listener != null) { listener.OnError(index, path); }
	}

	public virtual void WriteAccountPair(string name, string path)
	{
		if (listener != null) { listener.OnWarning(name, path); }
	}

	public virtual void WriteAccountTitle(string name, string path, string version, string data)
	{
		if (listener != null) { listener.OnEnvelopeStart(name, path, version, data); }
	}

	public virtual void WriteAccountLabel(string name, string path, string value)
	{
		if (listener != null) { listener.OnEnvelopeData(name, path, value); }
	}

	public virtual void WriteAccountEntry(string name, string path, string value)
	{
		if (listener != null) { listener.OnEnvelopeEnd(name, path, value); }
	}

	public virtual void WriteAccountName(string text)
	{
		if (listener != null) { listener.OnDocumentStart(text); }
	}

	public virtual void WriteAccountDetail(string name, string path, string value, string data)
	{
		if (listener != null) { listener.OnHeaderRead(name, path, value, data); }
	}

	/// <summary>
	/// All eight arguments are passed to OnRecordRead in the same order they arrive.
	/// </summary>
	public virtual void WriteAccountRecord(int index, string path, int position, string segment, string element, string subElement, string detail, int count)
	{
		if (listener != null) { listener.OnRecordRead(index, path, position, segment, element, subElement, detail, count); }
	}
}

}
