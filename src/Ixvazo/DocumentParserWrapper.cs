/*
 * Exposes a conversion engine as get/set pairs, name-based enum accessors and action methods, and
 * each one relays to the single X12ResettingSettings field created in the constructor. Settings
 * travel as raw integer codes. The Get...Name methods turn a code into an uppercase name through a
 * switch, and the ...ByName setters run the reverse switch before calling the integer setter.
 * Setters and actions catch PgpException and rethrow it wrapped in CryptoException, while plain
 * getters call the engine with no such wrapping. The engine receives this wrapper as its first
 * argument, and the wrapper's virtual Write* methods relay to an optional IPublishSender listener
 * that SetListener can replace at any time.
 */
using System;

namespace Ixvazo
{
/// <summary>
/// Wraps the engine object X12ResettingSettings for format conversion, with the same listener forwarding and the
/// same PgpException to CryptoException mapping.
/// </summary>
internal class DocumentParserWrapper : SessionWriterBase, ISessionWriter, System.IDisposable
{
/// <summary>
/// Codes read by GetDocumentFormat and written by SetDocumentFormat; GetDocumentFormatName and
/// SetDocumentFormatByName map them to XML, JSON and EDIFACT.
/// </summary>
public const int DocumentFormatXml = 0;
public const int DocumentFormatJson = 1;
public const int DocumentFormatEdifact = 2;

/// <summary>
/// The same three codes, used by the engine's OutputFormat value, which GetLineEndingValue reads
/// and SetTokenCount writes, and by their name forms.
/// </summary>
public const int OutputFormatXml = 0;
public const int OutputFormatJson = 1;
public const int OutputFormatEdifact = 2;

/// <summary>
/// Codes for the element index behind GetColumn and SetColumn; GetSyntaxName and SetSyntaxName map
/// 0 to 6 onto AUTOMATIC through JSON, with 2 spelled BIZ_TALK.
/// </summary>
public const int SchemaFormatAutomatic = 0;
public const int SchemaFormatBinary = 1;
public const int SchemaFormatBizTalk = 2;
public const int SchemaFormatSef = 3;
public const int SchemaFormatBots = 4;
public const int SchemaFormatAltova = 5;
public const int SchemaFormatJson = 6;

/// <summary>
/// Codes for the RevisionIndex value behind GetNewlineMode and SetNewlineMode, named NONE, CR, LF
/// and CRLF.
/// </summary>
public const int NewlineNone = 0;
public const int NewlineCr = 1;
public const int NewlineLf = 2;
public const int NewlineCrlf = 3;

/// <summary>
/// Engine object that every member delegates to; it is null if its constructor threw and null again
/// after Dispose, and from then on members that use it throw NullReferenceException.
/// </summary>
private X12ResettingSettings parser;
/// <summary>
/// Optional receiver of the relayed callbacks; while it is null, callbacks are dropped.
/// </summary>
private IPublishSender listener;

        /// <summary>
        /// Both shorter constructors chain to the three-argument one with nulls, so no listener is
        /// set and the owner falls back to this wrapper.
        /// </summary>
        public DocumentParserWrapper() : this(null, null)
{
}

public DocumentParserWrapper(IPublishSender listener) : this(listener, null)
{
}

/// <summary>
/// A null owner falls back to this wrapper; a failing X12ResettingSettings constructor is swallowed and leaves
/// parser null.
/// </summary>
public DocumentParserWrapper(IPublishSender listener, System.Object owner)
{
                this.listener = listener;
            try
            {
			    // The wrapper itself is the first argument in every case; if one of the three
			    // setup calls below throws PgpException, parser stays assigned but the remaining
			    // calls are skipped.
			    this.parser = new X12ResettingSettings(this, (owner == null) ? this : owner);
			    // Sets X12ResettingSettings through Z(false), H(0) and ka(false), the calls made by SetStrict,
			    // SetColumn and SetIndented.
			    this.parser.Overwrite(false);
			    this.parser.SetElementIndex(0);
			    this.parser.UseSchemaId(false);
			}
			catch (PgpException)
			{
			}
}

        public void Dispose()
{
	// The null check turns a second Dispose into a no-op, and clearing the field drops the
	// reference to the released engine.
	if (this.parser != null) { this.parser.Dispose();  this.parser = null; }
}

public void SetListener(IPublishSender listener)
{
this.listener = listener;
}

public System.String GetInputPath()
{
// Getters like this one are not wrapped, so a PgpException from the engine reaches the caller
// unchanged.
return this.parser.InputText();
}

public void SetInputPath(System.String value)
{
// Pattern of every plain setter: delegate, return, and on PgpException throw a CryptoException
// built from the original exception.
try { this.parser.InputText(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public System.String GetOutputPath()
{
// Reads the engine's InputFileName value, the same value SetOutputPath writes.
return this.parser.InputFileName();
}

public void SetOutputPath(System.String value)
{
try { this.parser.InputFileName(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public int GetDocumentFormat()
{
return this.parser.InputFormat();
}

public System.String GetDocumentFormatName()
{
try
{
// The code comes from GetDocumentFormat; a code outside 0 to 2, such as 5, throws PgpException
// with the message The Enum value '5' is invalid., which the catch below rethrows as
// CryptoException.
int value = this.GetDocumentFormat();
switch (value)
{
case 0 :
return "XML";
case 1 :
return "JSON";
case 2 :
return "EDIFACT";
default :
throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
}
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetDocumentFormat(int value)
{
try { this.parser.InputFormat(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetDocumentFormatByName(System.String name)
{
try
{
// Checked first so that a null name becomes a CryptoException rather than a NullReferenceException
// from ToUpper.
if (name == null) throw new PgpException("The Enum string value can't be null.");
// ToUpper makes the match case-insensitive: json becomes JSON and sets code 1 through
// SetDocumentFormat, which already wraps engine errors, so the catch below mainly covers the null
// and unknown-name cases raised here.
switch (name.ToUpper())
{
case "XML" :
this.SetDocumentFormat(0);
break;
case "JSON" :
this.SetDocumentFormat(1);
break;
case "EDIFACT" :
this.SetDocumentFormat(2);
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

public System.String GetEncodingName()
{
return this.parser.OutputText();
}

public void SetEncoding(System.String value)
{
try { this.parser.OutputText(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public System.String GetLineEnding()
{
// Returns the engine's OutputFileName, the value SetEncodingName writes.
return this.parser.OutputFileName();
}

public void SetEncodingName(System.String value)
{
try { this.parser.OutputFileName(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public int GetLineEndingValue()
{
// Code held in the engine's OutputFormat; SetTokenCount writes it.
return this.parser.OutputFormat();
}

public System.String GetLineEndingValueName()
{
try
{
// Uses the output codes, so 1 reads as JSON; any value outside 0 to 2 ends as CryptoException.
int value = this.GetLineEndingValue();
switch (value)
{
case 0 :
return "XML";
case 1 :
return "JSON";
case 2 :
return "EDIFACT";
default :
throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
}
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetTokenCount(int value)
{
try { this.parser.OutputFormat(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetTokenCountByName(System.String name)
{
try
{
// Same rules as SetDocumentFormatByName: null is rejected here, and EDIFACT, edifact or Edifact
// all set output code 2 through SetTokenCount.
if (name == null) throw new PgpException("The Enum string value can't be null.");
switch (name.ToUpper())
{
case "XML" :
this.SetTokenCount(0);
break;
case "JSON" :
this.SetTokenCount(1);
break;
case "EDIFACT" :
this.SetTokenCount(2);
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

public bool IsStrict()
{
// Overwrite flag, false after construction.
return this.parser.Overwrite();
}

public void SetStrict(bool value)
{
try { this.parser.Overwrite(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public System.String GetRootName()
{
// Current renaming rule; SetRootName writes it through SetRenamingRule.
return this.parser.CurrentRenamingRule();
}

public void SetRootName(System.String value)
{
try { this.parser.SetRenamingRule(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public int GetDepth()
{
return this.parser.RenamingCount();
}

public int GetLineNumber()
{
// The value comes from ClampRenamingIndex, not from the RenamingCount that GetDepth returns.
return this.parser.ClampRenamingIndex();
}

public void SetDepth(int value)
{
// Writes through SelectRenamingIndex; GetLineNumber reads the clamped index and GetDepth reads the
// count.
try { this.parser.SelectRenamingIndex(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public int GetColumn()
{
// Element index code, which is 0 (AUTOMATIC) after construction.
return this.parser.GetElementIndex();
}

public System.String GetSyntaxName()
{
try
{
// Example: a code of 3 returns SEF, while 7 or -1 throws and surfaces as CryptoException.
int value = this.GetColumn();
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

public void SetColumn(int value)
{
try { this.parser.SetElementIndex(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetSyntaxName(System.String name)
{
try
{
// The accepted names mirror the ones GetSyntaxName returns, so any name it produces can be passed
// back here; BIZ_TALK needs its underscore.
if (name == null) throw new PgpException("The Enum string value can't be null.");
switch (name.ToUpper())
{
case "AUTOMATIC" :
this.SetColumn(0);
break;
case "BINARY" :
this.SetColumn(1);
break;
case "BIZ_TALK" :
this.SetColumn(2);
break;
case "SEF" :
this.SetColumn(3);
break;
case "BOTS" :
this.SetColumn(4);
break;
case "ALTOVA" :
this.SetColumn(5);
break;
case "JSON" :
this.SetColumn(6);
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

public int GetNewlineMode()
{
// The newline code is stored in the engine's RevisionIndex.
return this.parser.RevisionIndex();
}

public System.String GetNewlineName()
{
try
{
// Example: 3 returns CRLF and 4 throws.
int value = this.GetNewlineMode();
switch (value)
{
case 0 :
return "NONE";
case 1 :
return "CR";
case 2 :
return "LF";
case 3 :
return "CRLF";
default :
throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
}
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetNewlineMode(int value)
{
try { this.parser.RevisionIndex(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetNewlineByName(System.String name)
{
try
{
// CRLF and crlf both map to 3; an empty string reaches the default branch and throws.
if (name == null) throw new PgpException("The Enum string value can't be null.");
switch (name.ToUpper())
{
case "NONE" :
this.SetNewlineMode(0);
break;
case "CR" :
this.SetNewlineMode(1);
break;
case "LF" :
this.SetNewlineMode(2);
break;
case "CRLF" :
this.SetNewlineMode(3);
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

public bool IsIndented()
{
// UseSchemaId flag, false after construction.
return this.parser.UseSchemaId();
}

public void SetIndented(bool value)
{
try { this.parser.UseSchemaId(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void LoadSchema(System.String value)
{
// Each call passes one line to the engine's AddRenamingRuleLine.
try { this.parser.AddRenamingRuleLine(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public System.String ResolveName(System.String name)
{
try
{
// Returns the engine's Config result for the given name, with engine errors mapped.
return this.parser.Config(name);
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public System.String GetNextToken()
{
try
{
// Returns the engine's JSON output string.
return this.parser.GetJsonOutput();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetInputData(System.String value)
{
try { this.parser.GenerateSchemaFile(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public System.String GetTokenCount()
{
try
{
// Returns the ReservedFeature string; it takes no argument, unlike SetTokenCount(int).
return this.parser.ReservedFeature();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetOutputFile(System.String value)
{
try { this.parser.LoadRenamingRules(value);
return; }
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
// The stream must be a ByteStream2; any other type throws InvalidCastException before the call,
// and the PgpException catch does not map that.
this.parser.ApplySchemaStream((ByteStream2)stream);
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void Finish()
{
try
{
// Finish restores the engine's defaults through ResetDefaults.
this.parser.ResetDefaults();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void WriteToFile(System.String path)
{
try
{
this.parser.SaveRenamingRules(path);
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
// Gives the stream to the engine as its input stream, with the same ByteStream2 cast.
this.parser.SetInputStream((ByteStream2)stream);
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetOutputStream(System.IO.Stream stream)
{
try
{
// The stream becomes the engine's output stream and must also be a ByteStream2.
this.parser.SetOutputStream((ByteStream2)stream);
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
// Flush runs the engine's Translate step; any engine failure surfaces as CryptoException.
this.parser.Translate();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

/// <summary>
/// Each Write* relay reads listener at call time, so a listener set or cleared with SetListener
/// applies from the next callback; because the methods are virtual, a subclass can handle a
/// callback itself.
/// </summary>
public virtual void WriteSessionNote(System.String name, System.String tag, int index, System.String value)
{
if (this.listener != null)
{
this.listener.OnSegmentStart(name, tag, index, value);
}
}
public virtual void WriteSessionTag(System.String name, System.String tag, System.String value)
{
if (this.listener != null)
{
this.listener.OnElementData(name, tag, value);
}
}

public virtual void CloseSession()
{
if (this.listener != null)
{
this.listener.OnEnd();
}
}
public virtual void WriteSessionField(System.String name, System.String tag, int index, System.String value)
{
if (this.listener != null)
{
this.listener.OnSegmentEnd(name, tag, index, value);
}
}
/// <summary>
/// Passes the code and message to OnError; with no listener they are dropped silently.
/// </summary>
public virtual void WriteSessionCode(int code, System.String message)
{
if (this.listener != null)
{
this.listener.OnError(code, message);
}
}
public virtual void WriteSessionPair(System.String name, System.String message)
{
if (this.listener != null)
{
this.listener.OnWarning(name, message);
}
}
public virtual void WriteSessionTitle(System.String name, System.String tag, System.String type, System.String value)
{
if (this.listener != null)
{
this.listener.OnEnvelopeStart(name, tag, type, value);
}
}
public virtual void WriteSessionLabel(System.String name, System.String tag, System.String value)
{
if (this.listener != null)
{
this.listener.OnEnvelopeData(name, tag, value);
}
}
public virtual void WriteSessionEntry(System.String name, System.String tag, System.String value)
{
if (this.listener != null)
{
this.listener.OnEnvelopeEnd(name, tag, value);
}
}
public virtual void WriteSessionName(System.String name)
{
if (this.listener != null)
{
this.listener.OnDocumentStart(name);
}
}
public virtual void WriteSessionDetail(System.String name, System.String tag, System.String type, System.String value)
{
if (this.listener != null)
{
this.listener.OnHeaderRead(name, tag, type, value);
}
}
/// <summary>
/// All eight arguments pass through to OnRecordRead in the same order.
/// </summary>
public virtual void WriteSessionRecord(int code, System.String name, int index, System.String tag, System.String value, System.String type, System.String text, int flags)
{
if (this.listener != null)
{
this.listener.OnRecordRead(code, name, index, tag, value, type, text, flags);
}
}
}
}
