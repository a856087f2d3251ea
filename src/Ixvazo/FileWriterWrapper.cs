/*
 * Exposes an EDI output engine through coded settings, name-mapped enum accessors, no-argument
 * structural steps and string-taking write methods, and each one delegates to the
 * X12FlexibleSettings field. Setters and actions wrap PgpException, while getters return engine
 * values directly. Each method's effect is the engine call it makes: Open ends a functional group,
 * Commit ends an interchange and SetCorrelationId starts one. The virtual WriteSignature* methods
 * pass errors, raw bytes and record notices to an optional IPriorityWriter listener.
 */
using System;

namespace Ixvazo
{
/// <summary>
/// Wraps the engine object X12FlexibleSettings for output files, with the same null-owner fallback and error
/// mapping.
/// </summary>
internal class FileWriterWrapper : NullSignatureWriter, ISignatureWriter, System.IDisposable
{
/// <summary>
/// Codes for the engine's file write mode; CREATE (0) is set in the constructor.
/// </summary>
public const int FileModeCreate = 0;
public const int FileModeOverwrite = 1;
public const int FileModeAppend = 2;

/// <summary>
/// Codes stored as the element index, which is 0 (AUTOMATIC) after construction.
/// </summary>
public const int LineModeAutomatic = 0;
public const int LineModeBinary = 1;
public const int LineModeBizTalk = 2;
public const int LineModeSef = 3;
public const int LineModeBots = 4;
public const int LineModeAltova = 5;
public const int LineModeJson = 6;

/// <summary>
/// Codes for the writer's newline mode.
/// </summary>
public const int NewlineNone = 0;
public const int NewlineCr = 1;
public const int NewlineLf = 2;
public const int NewlineCrlf = 3;

/// <summary>
/// Engine object; it is null if its constructor threw or after Dispose.
/// </summary>
private X12FlexibleSettings writer;
private IPriorityWriter listener;

        public FileWriterWrapper() : this(null, null)
{
}

public FileWriterWrapper(IPriorityWriter listener) : this(listener, null)
{
}

public FileWriterWrapper(IPriorityWriter listener, System.Object owner)
{
                this.listener = listener;
            try
            {
			    // Defaults are set in order: file mode 0 (CREATE), empty path, line mode 0
			    // (AUTOMATIC). A PgpException skips the remaining calls and is swallowed.
			    this.writer = new X12FlexibleSettings(this, (owner == null) ? this : owner);
			    this.writer.SetFileWriteMode(0);
			    this.writer.SetFilePath("");
			    this.writer.SetElementIndex(0);
			}
			catch (PgpException)
			{
			}
}

        public void Dispose()
{
	// The null check makes a second call a no-op.
	if (this.writer != null) { this.writer.Dispose();  this.writer = null; }
}

public void SetListener(IPriorityWriter listener)
{
this.listener = listener;
}

public int GetFileMode()
{
return this.writer.GetFileWriteMode();
}

public System.String GetFileModeName()
{
try
{
// Example: 2 returns APPEND, while 3 throws and surfaces as CryptoException.
int value = this.GetFileMode();
switch (value)
{
case 0 :
return "CREATE";
case 1 :
return "OVERWRITE";
case 2 :
return "APPEND";
default :
throw new PgpException("The Enum value '" + value.ToString() + "' is invalid.");
}
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetFileMode(int value)
{
try { this.writer.SetFileWriteMode(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetFileModeByName(System.String name)
{
try
{
// Null is rejected up front; ToUpper lets append select code 2.
if (name == null) throw new PgpException("The Enum string value can't be null.");
switch (name.ToUpper())
{
case "CREATE" :
this.SetFileMode(0);
break;
case "OVERWRITE" :
this.SetFileMode(1);
break;
case "APPEND" :
this.SetFileMode(2);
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

public byte[] GetBytes()
{
// Output bytes come straight from the engine, with no exception wrapping.
return this.writer.GetOutputBytes();
}

public System.String GetOutputText()
{
return this.writer.GetFilePath();
}

public void SetOutputPath(System.String value)
{
try { this.writer.SetFilePath(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public int GetLineMode()
{
// Reads the element index through a ComponentBase cast; SetLineMode writes it on the writer
// directly.
return ((ComponentBase)this.writer).GetElementIndex();
}

public System.String GetLineModeValue()
{
try
{
// Example: 4 returns BOTS.
int value = this.GetLineMode();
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

public void SetLineMode(int value)
{
try { this.writer.SetElementIndex(value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetLineModeByName(System.String name)
{
try
{
if (name == null) throw new PgpException("The Enum string value can't be null.");
switch (name.ToUpper())
{
case "AUTOMATIC" :
this.SetLineMode(0);
break;
case "BINARY" :
this.SetLineMode(1);
break;
case "BIZ_TALK" :
this.SetLineMode(2);
break;
case "SEF" :
this.SetLineMode(3);
break;
case "BOTS" :
this.SetLineMode(4);
break;
case "ALTOVA" :
this.SetLineMode(5);
break;
case "JSON" :
this.SetLineMode(6);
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

public int GetNewlineCode()
{
return this.writer.GetNewlineMode();
}

public System.String GetNewlineName()
{
try
{
int value = this.GetNewlineCode();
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

public void SetNewlineCode(int value)
{
try { this.writer.SetNewlineMode(value);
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
if (name == null) throw new PgpException("The Enum string value can't be null.");
// CRLF in any letter case maps to 3, and unknown names throw.
switch (name.ToUpper())
{
case "NONE" :
this.SetNewlineCode(0);
break;
case "CR" :
this.SetNewlineCode(1);
break;
case "LF" :
this.SetNewlineCode(2);
break;
case "CRLF" :
this.SetNewlineCode(3);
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

public void WriteRecord(System.String name, System.String value)
{
try { this.writer.WriteReport(name, value);
return; }
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public System.String ReadRecord(System.String name)
{
try
{
return this.writer.Config(name);
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void Open()
{
try
{
// Open ends the current functional group through EndFunctionalGroup.
this.writer.EndFunctionalGroup();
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
// Commit ends the interchange.
this.writer.EndInterchange();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void Rewind()
{
try
{
// Rewind ends the transaction.
this.writer.EndTransaction();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public System.String ReadAllText()
{
try
{
return this.writer.GetJsonOutput();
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
// Seek ends the current element.
this.writer.EndElement();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void Truncate()
{
try
{
// Truncate finishes the segment.
this.writer.FinishSegment();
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
// Lock calls the engine's Flush, while this class's own Flush calls StartRepeatedElement.
this.writer.Flush();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void WriteText(System.String text)
{
try
{
this.writer.ApplySchema(text);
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
// The stream must be a ByteStream2; any other type throws InvalidCastException rather than
// CryptoException.
this.writer.ApplySchemaStream((ByteStream2)stream);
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
this.writer.StartRepeatedElement();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void Dispose2()
{
try
{
// Dispose2 resets the engine's state and keeps the engine, unlike Dispose.
this.writer.ResetState();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void ReadStream(System.IO.Stream stream)
{
try
{
this.writer.SetOutputStream((ByteStream2)stream);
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
// Skip starts a component.
this.writer.StartComponent();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void Next()
{
try
{
// Next writes an empty element.
this.writer.WriteEmptyElement();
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
// Close starts an element and does not release the engine.
this.writer.StartElement();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void Abort()
{
try
{
// Abort starts a functional group.
this.writer.StartFunctionalGroup();
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetCorrelationId(System.String value)
{
try
{
// The value is passed to StartInterchange.
this.writer.StartInterchange(value);
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetHeaderValue(System.String value)
{
try
{
// Writes the value as one segment.
this.writer.WriteSegment(value);
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetTrailerValue(System.String value)
{
try
{
// The value starts a transaction.
this.writer.StartTransaction(value);
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetFooterValue(System.String value)
{
try
{
this.writer.WriteComponentString(value);
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetBodyValue(System.String value)
{
try
{
this.writer.WriteElement(value);
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

public void SetSeparatorValue(System.String value)
{
try
{
// Passes the value to WriteRawSegment.
this.writer.WriteRawSegment(value);
}
catch (PgpException ex)
{
throw new CryptoException(ex);
}
}

        /// <summary>
        /// Relays read listener on every call; with no listener, errors, data and record notices
        /// are dropped.
        /// </summary>
        public virtual void WriteSignatureCode(int code, System.String message)
{
if (this.listener != null)
{
this.listener.OnError(code, message);
}
}
public virtual void WriteSignatureBytes(byte[] data)
{
if (this.listener != null)
{
// The byte array is passed on as received.
this.listener.OnData(data);
}
}
public virtual void WriteSignatureRecord(int code, System.String name, int index, System.String tag, System.String value, System.String text, int flags)
{
if (this.listener != null)
{
this.listener.OnRecordWritten(code, name, index, tag, value, text, flags);
}
}
}
}
