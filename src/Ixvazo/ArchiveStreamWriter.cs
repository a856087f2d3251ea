/*
 * Compresses one file, byte array or stream into bzip2 output, and extracts entries from a bzip2
 * archive into files or progress events. Compression reads sourceStream, or sourceFile when no
 * stream is set, and writes to outputStream or to a file named by archiveFileName. Extraction
 * lazily builds a BZip2InputStream in decompressor and keeps it between calls, so repeated
 * extractions continue on the same decompressor while entryCount numbers their output names.
 * GetCharsetModeValue must read the stream header before DecompressEntry runs. Each operation
 * returns operationState to 1 when it finishes.
 */
using System;
using System.IO;
namespace Ixvazo
{
internal sealed class ArchiveStreamWriter:ArchiveComponentBase
,IChunkSink
{
/// <summary>
/// Counts entries handled since the current decompressor was created; OpenDecompressor resets it,
/// and BuildOutputName prefixes later output names with it.
/// </summary>
private int entryCount;
/// <summary>
/// Set once StartWithHeader succeeds, and cleared after every DecompressEntry so that the next
/// extraction reads a header again.
/// </summary>
private bool readerOpen;
/// <summary>
/// When mergeExtractedData is true, entries after the first get no number prefix and are passed to
/// CopyEntryData with its last flag set; level is handed to Bzip2DeflateStream.
/// </summary>
private bool mergeExtractedData;private int level;
private ByteStream2 sourceStream;
/// <summary>
/// Shared by the extraction methods; stays null until OpenDecompressor succeeds, and CloseArchive
/// sets it back to null.
/// </summary>
private BZip2InputStream decompressor;
public const int ModeNone2=0;
public const int ModeRead=1;
public const int ModeWrite=0;
/// <summary>
/// While DecompressEntry runs, this holds the output name so event handlers can read or change it,
/// and it is restored afterwards.
/// </summary>
private string sourceFile="";
private string targetDirectory="";
/// <summary>
/// Keeps the last array passed to SetBytes so GetRecordFile can return it.
/// </summary>
private byte[]sourceBytes=SecurityProvider.EmptyBytes;
#region Overriden methods

public void SetState(int value)
{
level=value;
}

public int GetConfiguration()
{
return level;
}

/// <summary>
/// Reading an option with no value returns its current setting as text, setting it returns an empty
/// string, and any other option name goes to the base class.
/// </summary>
protected internal override string ApplyConfigProperty(ConfigProperty option)
{
if(option.IsNamed("writetoprogressevent"))
{
if(option.IsValueless())
{
return IsStreamEnabled().ToString();
}
else
{
base.SetStreamEnabled(option.GetBooleanValue());
}
}
else
{
if(option.IsNamed("MergeExtractedData"))
{
if(option.IsValueless())
{
return mergeExtractedData.ToString();
}
mergeExtractedData=option.GetBooleanValue();
}
else
{
return base.ApplyConfigProperty(option);
}
}
return "";
}
#endregion
#region CreateFile methods
public string UpdateDelayClock()
{
return sourceFile;
}

public void SetThreadCulture(string fileName)
{
// Renaming the source is refused only while a compression (state 2) is running.
if (operationState == 2)
{
ThrowError(125, "Component is busy.");
}
sourceFile = ToNativeSeparators(fileName);
}

public void SetSource(ByteStream2 stream)
{
sourceStream=stream;
}

public override void SetArchiveFile(string fileName)
{
base.SetArchiveFile(fileName);
// Closes any open decompressor so that the next extraction opens the new file instead of reading
// the old one.
CloseArchive();
}

public void LoadBytes(byte[]data)
{
if(base.GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
base.GetCharsetModeValue();
LoadArchiveBytes(data);
archiveFileName="";
}

public void SetBytes(byte[]data)
{
if(base.GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
base.GetCharsetModeValue();
// Compression reads the array through a stream wrapper set as sourceStream, which takes precedence
// over sourceFile.
ByteStream2 stream=new ByteArrayDataSource(data);
sourceBytes=data;
SetSource(stream);
}

public byte[]GetRecordFile()
{
if(sourceBytes==null)
{
// A null array is returned as the shared empty array, never as null.
return SecurityProvider.EmptyBytes;
}
return sourceBytes;
}

public void SetSourceStream(ByteStream2 stream)
{
archiveStream=stream;
// A decompressor built over the previous source is closed, so the next extraction reads from this
// stream.
CloseArchive();
}

public void SetTargetStream(ByteStream2 stream)
{
base.outputStream=stream;
}

public string IsWriteToFile()
{
return targetDirectory;
}

public void SetDirectory(string directory)
{
targetDirectory=ToNativeSeparators(directory);
// Appends a separator so BuildOutputName can join file names directly; "out" becomes "out" plus
// PathSeparator, while "" stays empty.
if(!directory.Equals("")&&!this.EndsWithSeparator(directory))
{
targetDirectory+=ArchiveComponentBase.PathSeparator;
}
}

public void WriteChunk(byte[]data,int offset,int length)
{
// Sink callback used when progress-event output is enabled; each chunk is reported with the
// running byte count and the archive name.
ReportProgress(data,length,archiveFileName,bytesProcessed);
}

/// <summary>
/// Runs a non-appending compression; any failure, including component errors, is rethrown wrapped
/// in PgpException.
/// </summary>
public void IsPlatformSecurityEnabled()
{
if(base.GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
abortRequested=false;
try
{
CompressFile(false);
}
catch(System.Exception ex)
{
throw new PgpException(ex);
}
}

public void ThrowUnspecifiedError()
{
if(base.GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
abortRequested=false;
// Opens the decompressor and reads the header, then extracts one entry; operationState ends at 0,
// overriding the 1 set by DecompressEntry.
this.GetCharsetModeValue();
DecompressEntry();
operationState=0;
}

public void IsWindowsPlatform()
{
// SetArchiveFile("") also closes any open decompressor before the remaining options and fields
// return to their defaults.
SetArchiveFile("");
base.SetOverwriteAll(false);
base.SetStreamEnabled(false);
SetDirectory("");
this.ParseLong("");
abortRequested=false;
readerOpen=false;
entryCount=0;
sourceStream=null;
sourceFile="";
sourceBytes=SecurityProvider.EmptyBytes;
}

protected internal override void CloseArchive()
{
if(decompressor!=null)
{
try
{
decompressor.Close();
}
catch(System.Exception ex)
{
throw new PgpException(ex);
}
finally
{
// Cleared even when Close throws, so the next OpenDecompressor builds a new one.
decompressor=null;
}
}
}

public void GetCharsetModeValue()
{
if(base.GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
if(archiveStream==null&&archiveFileName.Equals(""))
{
ThrowError(119,"A valid archive filename must be specified.");
}
// On failure, a decompressor built from a file name is closed; one over a caller-supplied
// archiveStream is left open. The reference is then dropped and the error rethrown.
if(!readerOpen)
{
try
{
OpenDecompressor();
try
{
decompressor.StartWithHeader();
}
catch(System.Exception ex)
{
throw new PgpException(ex);
}
readerOpen=true;
}
catch(PgpException)
{
if(decompressor!=null)
{
if(archiveStream==null)
{
try
{
decompressor.Close();
}
catch(System.Exception closeError)
{
throw new PgpException(closeError);
}
}
decompressor=null;
}
throw;
}
}
}

private void CompressFile(bool append)
{
// A handler can cancel through skip before anything is opened; the finally block still sets
// operationState to 1.
bytesProcessed=0;
ByteStream2 input=sourceStream;
ByteStream2 output=base.outputStream;
Bzip2DeflateStream compressor=null;
long length=0;
if(input!=null)
{
// For a stream the total comes from Available; for a file it is the file length.
length=input.Available();
}
try
{
bool[]skip=new bool[1];
RaiseOperationStarting(0,skip);
if(skip[0])
{
return;
}
ValidateTarget(append);
if(input==null)
{
input=new FileInputStream(sourceFile);
length=new FilePath(sourceFile).Length;
}
totalSize=length;
operationState=2;
if(output==null)
{
// With no output stream and no file name, output is null and the compressed data reaches only the
// sink.
output=archiveFileName.Equals("")?null:new FileOutputStream(archiveFileName,append);
}
// The component is passed as the sink only when progress-event output is enabled.
compressor=new Bzip2DeflateStream(output,level,streamEnabled?this:null);
byte[]buffer=new byte[BufferSize2];
int read;
while((read=input.Read(buffer,0,BufferSize2))>0&&!abortRequested)
{
bytesProcessed+=read;
if(!streamEnabled)
{
// Without streaming, each progress report carries only the running count and no data.
ReportProgress(null,0,archiveFileName,bytesProcessed);
}
compressor.Write(buffer,0,read);
this.WaitForTimeout(0);
}
input.Close();
compressor.Close();
// A stream supplied by the caller is left open unless closeStreamAfterCompress is set; a stream
// opened here is always closed.
if(base.outputStream==null||closeStreamAfterCompress)
{
if(output!=null)
{
output.Close();
}
}
if(abortRequested&&base.deleteOnAbort)
{
// After an abort, the partial archive file is deleted when deleteOnAbort is set.
new FilePath(archiveFileName).Delete();
abortRequested=false;
}
this.RaiseOperationEnded(0);
this.WaitForTimeout(0);
}
catch(System.Exception ex)
{
// Errors raised during cleanup are ignored so that HandleException receives the original
// exception.
try
{
if(input!=null)
{
input.Close();
}
if(output!=null)
{
output.Close();
}
if(compressor!=null)
{
compressor.Close();
}
}
catch(System.Exception)
{
}
HandleException(ex);
}
finally
{
operationState=1;
}
}

private void DecompressEntry()
{
if(archiveStream==null&&archiveFileName.Equals(""))
{
ThrowError(119,"A valid archive stream or filename must be specified.");
}
string savedSource=sourceFile;
string outputName=this.BuildOutputName();
sourceFile=outputName;
try
{
bytesProcessed=0;
OpenDecompressor();
totalSize=decompressor.GetTotalLength();
operationState=3;
bool[]skip=new bool[1];
string previous=sourceFile;
// A handler may change sourceFile here; in that case the output name is rebuilt from the new
// value.
RaiseOperationStarting(this.entryCount,skip);
if(!StringHelper.AreEqual(sourceFile,previous))
{
outputName=this.BuildOutputName();
}
bool skipped=skip[0];
if(skipped)
{
// A skipped entry is still read to its end so the decompressor is past it.
this.DrainInput();
}
else
{
long now=TimeConverter.ToUnixMillis(System.DateTime.Now.Ticks);
// When CopyEntryData returns false, the rest of the entry is drained. The merge flag is set only
// for the second and later entries.
if(!this.CopyEntryData(outputName,outputName,decompressor,now,0,this.entryCount!=0&&mergeExtractedData))
{
this.DrainInput();
}
}
if(!abortRequested&&!skipped)
{
this.RaiseOperationEnded(this.entryCount);
this.WaitForTimeout(0);
}
// Incremented for skipped and aborted entries as well, so the numbering of names keeps advancing.
this.entryCount++;
return;
}
catch(System.Exception ex)
{
try
{
if(decompressor!=null)
{
decompressor.Close();
}
decompressor=null;
}
catch(System.Exception)
{
}
HandleException(ex);
}
finally
{
sourceFile=savedSource;
operationState=1;
readerOpen=false;
}
}

private bool EndsWithSeparator(string path)
{
if(path.Length==0)
{
return false;
}
char last=path[path.Length-1];
// Both '/' and '\\' count as separators on every platform.
if(last!='/'&&last!='\\')
{
return false;
}
return true;
}
#endregion
#region Private CreateFile methods

private void ValidateTarget(bool append)
{
if(!archiveFileName.Equals(""))
{
// When not appending, ConfirmOverwrite can change the target name through the array. The
// canonical-path comparison then rejects output equal to the input file; with a source stream the
// source path is "", so that check does not match.
if(!append)
{
string[]names=new string[1];
names[0]=archiveFileName;
this.ConfirmOverwrite(names,0,false);
archiveFileName=names[0];
}
string target=new FilePath(archiveFileName).GetCanonicalPath();
string source;
if(sourceStream==null)
{
source=new FilePath(sourceFile).GetCanonicalPath();
}
else
{
source="";
}
if(target.Equals(source))
{
ThrowError(112,"File cannot be compressed to itself.");
}
}
}

private void DrainInput()
{
if(decompressor!=null)
{
do
{
}
while(decompressor.ReadByte()!=-1);
}
}

private void OpenDecompressor()
{
if(decompressor==null)
{
try
{
// archiveStream takes precedence over the file name, and closeStreamAfterExtract decides whether
// closing the decompressor closes it too. With neither source set, decompressor stays null.
if(archiveStream!=null)
{
decompressor=new BZip2InputStream(archiveStream);
decompressor.SetCloseSource(closeStreamAfterExtract);
}
else
{
if(archiveFileName.Length>0)
{
new FilePath(archiveFileName);
decompressor=new BZip2InputStream(new FileInputStream(archiveFileName));
}
}
}
catch(System.IO.IOException ex)
{
try
{
if(decompressor!=null)
{
decompressor.Close();
}
}
catch(System.Exception)
{
}
throw new PgpException(ex);
}
// These fields are reset only when a new decompressor is created here.
entryCount=0;
readerOpen=false;
}
}

/// <summary>
/// Example: targetDirectory "out/", sourceFile "", entryCount 2, no merge, and GetFileNameOnly
/// giving "data.txt.bz2" produce "out/2_data.txt". With no target directory the result is just
/// sourceFile.
/// </summary>
private string BuildOutputName()
{
if(targetDirectory.Length==0&&sourceFile.Length==0)
{
return "";
}
string name="";
if(targetDirectory.Length>0)
{
this.EnsureDirectory(targetDirectory);
name=targetDirectory;
}
string directory=GetDirectoryName(sourceFile);
if(targetDirectory.Length==0&&sourceFile.Length>0)
{
name+=sourceFile;
}
else
{
bool useSource=directory.Length==0&&sourceFile.Length>0;
string fileName=GetFileNameOnly(useSource?sourceFile:archiveFileName);
// The suffix check ignores case, so ".BZ2" is also stripped.
if(fileName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".bz2",System.StringComparison.Ordinal))
{
fileName=StringHelper.Substring(fileName,0,fileName.Length-4);
}
if(entryCount>0&&!useSource&&!mergeExtractedData)
{
name=name+entryCount.ToString()+"_";
}
name+=fileName;
}
if(name.Length==0)
{
name="noname";
}
return name;
}
#endregion
#region Ctor

public ArchiveStreamWriter(object host,object owner)
:base(owner)
{
if(host is StreamSourceHost)
{
// eventHandler is set only when host is a StreamSourceHost; any other host leaves it unchanged.
eventHandler=(StreamSourceHost)host;
}
}
#endregion
}
}
