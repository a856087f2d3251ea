/*
 * Manages a multi-entry archive read through a cached RandomAccessFile opened over archiveStream,
 * archiveBytes or archiveFileName, with an ArchiveSession listing its items. BeginProcessing loads
 * the entry list from the archive; Extract selects entries for the session to extract;
 * ValidateEntries writes flagged entries through ArchiveWriterCore; Save, Remove and UpdateEntries
 * rewrite an existing archive with ExtractJob and then reload the list. reader and session are
 * shared between all of these: OpenReader caches reader, and CloseReader drops both.
 * EntryAbortException and ArchiveEntry2 support these loops.
 */
using System;
using System.IO;
namespace Ixvazo
{
internal sealed class ZipArchive:ArchiveBase
,IChunkSink
{
/// <summary>
/// Exposed only through the EnableFilter option.
/// </summary>
private bool flatten=true;
private bool encryptHeaders;
/// <summary>
/// In-memory archive that OpenReader uses when no stream is set; a non-empty array blocks Remove
/// and UpdateEntries, and SetArchiveFile clears it.
/// </summary>
private byte[]archiveBytes;
private bool preserveTimes=true;
private int archiveCompressionLevel;
private string tempPath="";
/// <summary>
/// Cached by OpenReader; CloseReader and CompleteProcessing close it and set it to null.
/// </summary>
private RandomAccessFile reader;
/// <summary>
/// Built over reader to list archive items; CloseReader sets it to null, while CompleteProcessing
/// keeps it.
/// </summary>
private ArchiveSession session;
internal const int ModeNone=0;
internal const int ModeRead=1;
internal const int ModeWrite=2;
internal const int ModeUpdate=3;
internal const int ModeDelete=4;
internal const int ModeExtract=5;
internal const int ModeTest=6;
/// <summary>
/// Passed to every session and job, and copied into each loaded entry's group name.
/// </summary>
private string comment="";

#region MemoryData methods

public void WriteChunk(byte[]data,int offset,int length)
{
// The slice is copied into a separate array of exactly length bytes; a zero length gives the
// shared empty array, and null is passed on unchanged.
if(data!=null)
{
if(length>0)
{
byte[]copy=new byte[length];
SystemUtils.CopyElements(data,offset,copy,0,length);
data=copy;
}
else
{
data=SecurityProvider.EmptyBytes;
}
}
ReportProgress(data,length,base.archiveFileName,bytesProcessed);
}

public void WriteEntry(int index,byte[]data,int offset,int length)
{
if(data!=null&&length>0)
{
byte[]copy=new byte[length];
SystemUtils.CopyElements(data,offset,copy,0,length);
data=copy;
}
// An index outside the entry list reports the data with an empty name.
string name="";
if(index>=0&&index<entries.Size())
{
name=((TarEntry2)entries.Get(index)).GetEntryName();
}
ReportProgress(data,length,name,bytesProcessed);
}
#endregion

public bool ContainsEntry(string name)
{
for(int i=0;i<entries.Size();i++)
{
// Names are compared exactly and case-sensitively.
if(((TarEntry2)entries.GetAt(i)).GetEntryName().Equals(name))
{
return true;
}
}
return false;
}

#region Options


public string GetComment()
{
return comment;
}

public void SetComment(string value)
{
comment=value==null?"":value;
}


public int GetCompressionLevel()
{
return archiveCompressionLevel;
}

public void SetArchiveCompressionLevel(int level)
{
archiveCompressionLevel=level;
}
#endregion
#region Overridden base methods

public override void SetCompressionLevel(int level)
{
compressionLevel=level;
}

public ObjectList Entries()
{
return entries;
}

protected internal override void CreateEntry()
{
// Adds a blank entry; LoadEntries then fills it in by index.
entries.Add(new ArchiveEntry2());
}

public override void SetArchiveFile(string fileName)
{
base.SetArchiveFile(fileName);
// Dropping the in-memory bytes makes OpenReader fall back to the file.
archiveBytes=null;
}

public void LoadFromBytes(byte[]data)
{
if(GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
try
{
ClearEntryTimes();
base.GetCharsetModeValue();
// OpenReader uses non-empty archiveBytes ahead of any file name, unless archiveStream is set.
archiveBytes=data;
base.archiveFileName="";
}
catch(System.IO.IOException ex)
{
HandleException(ex);
}
}

public void LoadFromBuffer(byte[]data,int offset,int length)
{
LoadFromBytes(StringHelper.CopyRange(data,offset,length));
}

/// <summary>
/// Requires an existing archive file. A second instance loads the entries already on disk. Each
/// pending entry that is not skipped and is readable is added when its name is new, or when the
/// overwrite prompt renames it or allows overwriting; otherwise error 133 is reported. Replaced
/// items are deleted first, additions are then appended, and the list is reloaded.
/// </summary>
public void Save()
{
if(GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
if(!new FilePath(base.archiveFileName).Exists())
{
ThrowError(119,"A valid archive filename must be specified.");
}
bool saved=false;
try
{
ZipArchive existing=new ZipArchive(eventHandler,new object());
existing.SetRecurseSubdirs(GetRecurseSubdirs());
existing.SetArchiveFile(GetArchiveFile());
if(GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
if(session!=null)
{
this.CloseReader();
session=null;
}
session=new ArchiveSession();
session.Open(this.OpenReader(),this.GetComment());
existing.LoadEntries(session);
// toAdd is indexed by pending entry and replaced by archive item.
bool[]toAdd=new bool[entries.Size()];
bool[]replaced=new bool[session.GetFileCount()];
bool hasReplaced=false;
int addCount=0;
for(int i=0;i<entries.Size();i++)
{
toAdd[i]=false;
if(ShouldSkipEntry(i))
{
continue;
}
TarEntry2 entry=(TarEntry2)entries.GetAt(i);
if(CheckSourceReadable(entry.GetFilePath(),i))
{
continue;
}
bool add=false;
if(!existing.ContainsEntry(entry.GetEntryName()))
{
add=true;
}
else
{
string name=entry.GetEntryName();
string[]names=new string[]
{
name
};
// The prompt starts from promptOnExists, and the handler can change the answer or the name.
bool[]overwrite=new bool[]
{
promptOnExists
};
RaiseOverwritePrompt(names,overwrite);
bool renamed=!name.Equals(names[0]);
bool overwriteExisting=overwrite[0];
if(overwriteExisting||renamed)
{
if(renamed)
{
add=true;
entry.SetEntryName(names[0]);
}
else
{
if(overwriteExisting)
{
add=true;
// Only the first archive item with a matching name is marked for deletion.
for(int k=0;k<session.GetFileCount();k++)
{
if(name.Equals(session.GetFileItem(k).Name))
{
replaced[k]=true;
break;
}
}
hasReplaced=true;
}
}
}
else
{
add=false;
}
}
if(add)
{
toAdd[i]=true;
addCount++;
}
else
{
ReportFileIssue("File already exists in the archive.",133,i,entry.GetEntryName());
}
}
existing.CloseReader();
// The reader is closed and reopened between phases, because each job rewrites the archive.
this.CloseReader();
ExtractJob job=new ExtractJob(this.OpenReader(),this.GetComment());
EntrySelection selection=new EntrySelection(existing);
selection.SetSelection(replaced);
if(hasReplaced)
{
operationState=2;
bytesProcessed=0;
totalSize=0;
job.DeleteEntries(selection,this.GetTempPath());
this.CloseReader();
operationState=1;
}
if(addCount>0)
{
operationState=2;
this.CloseReader();
bytesProcessed=0;
totalSize=0;
job=new ExtractJob(this.OpenReader(),this.GetComment());
selection=new EntrySelection(this);
job.BeginAppend(selection,this.GetTempPath());
for(int i=0;i<entries.Size();i++)
{
if(abortRequested)
{
break;
}
if(!toAdd[i])
{
continue;
}
bool[]skip=new bool[1];
ArchiveEntry2 item=(ArchiveEntry2)entries.GetAt(i);
// Resets declared size and file length to -1 before the entry is written.
item.IsDirectory();
bool isDirectory=ApplyFileInfo(item);
RaiseOperationStarting(i,skip);
if(!skip[0])
{
try
{
job.AppendEntry(isDirectory,i,item.GetEntryName(),item.GetUserId(),item.GetDataStream(),item.GetSize(),item.GetLastModifiedTime(),item.GetGroupId());
this.RaiseOperationEnded(i);
}
catch(EntryAbortException)
{
// An abort raised inside an entry stops the loop; Finish still runs unless abortRequested is set.
break;
}
}
}
if(!abortRequested)
{
job.Finish();
}
}
this.CloseReader();
saved=true;
operationState=0;
if(!abortRequested)
{
// Reloads the entry list from the saved archive.
BeginProcessing();
}
abortRequested=false;
}
catch(System.IO.IOException ex)
{
HandleException(ex);
}
finally
{
// Any state other than 1 is forced to 0 on every exit path.
if(operationState!=1)
{
operationState=0;
}
// After a failure the reader is closed so the file is not held open.
if(!saved)
{
try
{
this.CloseReader();
}
catch(System.IO.IOException ex)
{
HandleException(ex);
}
}
}
}

/// <summary>
/// Stream-backed entries keep their attributes and time and return false; file-backed entries take
/// the directory flag, attributes and modification time from the file system.
/// </summary>
private bool ApplyFileInfo(ArchiveEntry2 entry)
{
bool isDirectory=false;
long modified=entry.GetLastModifiedTime();
int attributes=entry.GetUserId();
if(entry.GetDataStream()==null)
{
isDirectory=base.PathExists(entry.GetFilePath());
attributes=GetAttributesFor(new FilePath(entry.GetFilePath()),isDirectory);
modified=TimeConverter.FromUnixMillis(new FilePath(entry.GetFilePath()).LastModified());
}
entry.SetUserId(attributes);
entry.SetLastModifiedTime(modified);
return isDirectory;
}

/// <summary>
/// Deletes entries whose names match pattern but not destinationPath, then reloads the list unless
/// the operation was aborted.
/// </summary>
public void Remove(string pattern)
{
if(GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
if(archiveBytes!=null&&archiveBytes.Length!=0)
{
ThrowError(122,"Delete not supported for in-memory archives.");
}
try
{
if(session!=null)
{
this.CloseReader();
}
// Makes sure the entry list is loaded before the selection is built from it.
if(operationState!=1)
{
BeginProcessing();
}
ExtractJob job=new ExtractJob(this.OpenReader(),this.GetComment());
operationState=2;
bytesProcessed=0;
totalSize=0;
bool[]selected=new bool[entries.Size()];
for(int i=0;i<entries.Size();i++)
{
selected[i]=MatchesFilter(((TarEntry2)entries.GetAt(i)).GetEntryName(),pattern,false)&&!MatchesFilter(((TarEntry2)entries.GetAt(i)).GetEntryName(),base.destinationPath,false);
}
EntrySelection selection=new EntrySelection(this);
selection.SetSelection(selected);
job.DeleteEntries(selection,this.GetTempPath());
operationState=1;
if(!abortRequested)
{
this.CloseReader();
BeginProcessing();
}
abortRequested=false;
}
catch(System.IO.IOException ex)
{
HandleException(ex);
}
}

/// <summary>
/// Re-adds the matching entries from their source files. The user's pending entries are cloned
/// first, because BeginProcessing replaces the list with what is on disk.
/// </summary>
public void UpdateEntries(string pattern)
{
if(GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
if(archiveBytes!=null&&archiveBytes.Length!=0)
{
ThrowError(122,"Delete not supported for in-memory archives.");
}
// If Clone fails, the original entry reference is kept in its place.
ObjectList copies=new ObjectList();
for(int i=0;i<entries.Size();i++)
{
try
{
copies.Add(((TarEntry2)entries.Get(i)).Clone());
}
catch(System.Exception)
{
copies.Add((TarEntry2)entries.Get(i));
}
}
BeginProcessing();
try
{
this.CloseReader();
}
catch(System.IO.IOException ex)
{
throw new PgpException(ex);
}
operationState=2;
// Sized from the list loaded from disk, before the swap below.
bool[]changed=new bool[entries.Size()];
ObjectList loaded=entries;
// Names from the loaded list choose which entries change, while the pending copies at the same
// index supply the data to write.
entries=copies;
for(int i=0;i<loaded.Size();i++)
{
ArchiveEntry2 loadedEntry=(ArchiveEntry2)loaded.Get(i);
changed[i]=MatchesFilter(loadedEntry.GetEntryName(),pattern,false)&&!MatchesFilter(loadedEntry.GetEntryName(),base.destinationPath,false);
if(changed[i])
{
ArchiveEntry2 entry=(ArchiveEntry2)entries.Get(i);
entry.IsDirectory();
ApplyFileInfo(entry);
if(beginFileOnUpdate)
{
// When beginFileOnUpdate is set, the handler can drop individual entries from the update.
bool[]skip=new bool[1];
RaiseOperationStarting(i,skip);
changed[i]=!skip[0];
}
}
}
bytesProcessed=0;
totalSize=0;
ExtractJob job=new ExtractJob(this.OpenReader(),this.GetComment());
EntrySelection selection=new EntrySelection(this);
selection.SetUpdateSelection(changed);
job.UpdateEntries(selection,this.GetTempPath());
try
{
this.CloseReader();
}
catch(System.IO.IOException ex)
{
throw new PgpException(ex);
}
operationState=1;
if(!abortRequested)
{
BeginProcessing();
}
abortRequested=false;
}
#region Extraction
public override void Test()
{
// Extracts every entry, with no name filter.
this.Extract(false,null);
}

public override void Update(string pattern)
{
// Extracts only entries matching pattern.
this.Extract(true,pattern);
}
#endregion

/// <summary>
/// Reloads the entry list from the archive and sets operationState to 1; on failure the list is
/// cleared.
/// </summary>
public override void BeginProcessing()
{
if(GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
operationState=1;
try
{
if(session!=null)
{
this.CloseReader();
}
session=new ArchiveSession();
session.Open(this.OpenReader(),this.GetComment());
LoadEntries(session);
CompleteProcessing();
}
catch(System.Exception ex)
{
entries.Clear();
base.GetCharsetModeValue();
HandleException(ex);
}
}

/// <summary>
/// Reuses the existing session with a freshly opened reader, or opens a new session.
/// </summary>
protected internal override void PrepareProcessing()
{
if(session==null)
{
if(reader!=null)
{
reader.Close();
reader=null;
}
session=new ArchiveSession();
session.Open(this.OpenReader(),this.GetComment());
}
else
{
session.SetStream(this.OpenReader());
}
}

/// <summary>
/// Requires session to be non-null; the reader is closed but the session is kept, so
/// PrepareProcessing can attach a new reader.
/// </summary>
protected internal override void CompleteProcessing()
{
if(reader!=null)
{
reader.Seek(0);
reader.Close();
reader=null;
}
session.FlushReader();
}

protected internal override void CloseArchive()
{
if(session!=null)
{
this.CloseReader();
}
}

public override void ResetState()
{
base.ResetState();
// Also clears the archive comment.
SetComment("");
}

public void OnFilesRead(int count,string[]names)
{
}
#endregion
#region Writing
public void SetInputStream(ByteStream2 stream)
{
archiveStream=stream;
}

public void SetOutputStream(ByteStream2 stream)
{
base.outputStream=stream;
}

/// <summary>
/// Writes every entry flagged in needsExtract through a new writer, and returns early when
/// PrepareOutput reports nothing to do. Exceptions other than IOException and PgpException are
/// rethrown as code 700 with the type name. After an abort the archive file is deleted and the
/// state is reset.
/// </summary>
public override void ValidateEntries()
{
ArchiveWriterCore writer=null;
try
{
if(!PrepareOutput())
{
return;
}
operationState=2;
UpdateCallback callback=new UpdateCallback(this);
writer=CreateWriter(callback);
writer.Begin();
for(int i=0;i<entries.Size();i++)
{
if(!needsExtract[i]||abortRequested)
{
continue;
}
AddFileToWriter(i,writer,callback);
}
if(!abortRequested)
{
writer.Finish();
}
// The writer is closed only when no caller stream is set or closeStreamAfterCompress is set.
if(base.outputStream==null||closeStreamAfterCompress)
{
writer.Close();
}
}
catch(System.Exception ex)
{
try
{
if(base.outputStream==null||closeStreamAfterCompress)
{
if(writer!=null)
{
writer.Close();
}
}
}
catch(System.Exception)
{
}
operationState=0;
if(ex is System.IO.IOException)
{
HandleException((System.IO.IOException)ex);
}
else
{
if(ex is PgpException)
{
throw (PgpException)ex;
}
else
{
string typeName=ex.GetType().Name;
string message="Unknown exception type ("+typeName+"): "+ PgpException.GetMessage(ex);
throw new PgpException(700,message);
}
}
}
operationState=0;
if(abortRequested)
{
try
{
new FilePath(base.archiveFileName).Delete();
}
catch(System.Exception)
{
}
ResetState();
}
}

private void AddFileToWriter(int index,ArchiveWriterCore writer,IStreamSource source)
{
ArchiveEntry2 entry=(ArchiveEntry2)entries.GetAt(index);
bool isDirectory=ApplyFileInfo(entry);
// The skip flag starts as the readability check's result, and the handler can override it.
bool[]skip=new bool[]
{
CheckSourceReadable(entry.GetFilePath(),index)
};
RaiseOperationStarting(index,skip);
if(skip[0])
{
return;
}
try
{
FileEntryState state=writer.WriteEntry(source,isDirectory,index,entry.GetEntryName(),entry.GetUserId(),entry.GetDataStream(),entry.GetSize(),entry.GetLastModifiedTime());
if(!abortRequested)
{
// Uses the same state-to-entry field mapping as LoadEntries, so written and loaded entries hold
// matching values.
entry.SetStartPosition(state.Attributes);
entry.SetDeclaredSize(state.Offset);
entry.SetFileLength(state.Size);
entry.SetExtendedFormat(state.IsCached);
this.RaiseOperationEnded(index);
}
}
catch(EntryAbortException)
{
}
}
#endregion

#region Misc public methods

public RandomAccessFile OpenReader()
{
// Returns the cached reader; otherwise the source is tried in order: stream, non-empty bytes, then
// file name.
if(reader!=null)
{
return reader;
}
try
{
if(archiveStream!=null)
{
reader=new RandomAccessFile(archiveStream);
}
else
{
if(archiveBytes==null||archiveBytes.Length==0)
{
if(base.archiveFileName.Equals(""))
{
ThrowError(119,"A valid archive filename must be specified.");
}
reader=new RandomAccessFile(base.archiveFileName,"r");
}
else
{
reader=new RandomAccessFile(archiveBytes);
}
}
reader.Seek(0);
}
catch(System.IO.IOException ex)
{
throw new PgpException(ex);
}
return reader;
}

public void SetFlatten(bool value)
{
flatten=value;
}

public bool GetFlatten()
{
return flatten;
}

public bool GetPreserveTimes()
{
return preserveTimes;
}

public void SetPreserveTimes(bool value)
{
preserveTimes=value;
}

public bool GetEncryptFlag()
{
return encryptHeaders;
}

public void SetEncryptFlag(bool value)
{
encryptHeaders=value;
}

public string GetTempPath()
{
return tempPath;
}

public void SetTempPath(string path)
{
tempPath=path;
}

public ArchiveWriterCore CreateWriter(IStreamSource source)
{
// A caller stream takes precedence, then the archive file opened read-write; with neither, the
// writer gets no output target.
FilePath file=base.archiveFileName.Equals("")?null:new FilePath(base.archiveFileName);
ArchiveWriterCore writer=null;
if(base.outputStream!=null)
{
writer=new ArchiveWriterCore(base.outputStream,source,this.GetTempPath());
}
else
{
if(file!=null)
{
try
{
writer=new ArchiveWriterCore(new FileAccessor(file,"rw"),source,this.GetTempPath());
}
catch(System.IO.IOException ex)
{
throw new PgpException(ex);
}
}
else
{
writer=new ArchiveWriterCore(source,this.GetTempPath());
}
}
return writer;
}

public FileInputStream OpenEntryStream(int index)
{
ArchiveEntry2 entry=(ArchiveEntry2)entries.Get(index);
try
{
return new FileInputStream(entry.GetFilePath());
}
catch(FileNotFoundException ex)
{
throw new PgpException(ex);
}
}
#endregion
#region Archive setup methods

/// <summary>
/// Rebuilds the whole list from the session items. A Start of 0 leaves the entry's time at its
/// default. U+00A0 characters in names and paths become 'á'.
/// </summary>
private void LoadEntries(ArchiveSession source)
{
entries.Clear();
for(int count=source.GetFileCount(),i=0;i<count;i++)
{
FileEntryState item=source.GetFileItem(i);
CreateEntry();
ArchiveEntry2 entry=(ArchiveEntry2)entries.Get(i);
if(item.Start!=0)
{
entry.SetLastModifiedTime(TimeConverter.FromUnixMillis(item.Start));
}
entry.SetEntryName(ToArchiveSeparators(item.Name).Replace('\u00A0','á'));
entry.SetFilePath(base.ToNativeSeparators(item.Name).Replace('\u00A0','á'));
entry.SetDeclaredSize(item.Offset);
entry.SetFileLength(item.Size);
entry.SetUserId(item.Index);
entry.SetGroupName(comment);
entry.SetExtendedFormat(item.IsCached);
entry.SetStartPosition(item.Attributes);
}
}

/// <summary>
/// With selectedOnly, entries must match pattern and not destinationPath. Entries whose attributes
/// share bits with flags are then deselected. Empty entries are extracted one at a time before
/// ExtractFolders handles the rest.
/// </summary>
private void Extract(bool selectedOnly,string pattern)
{
try
{
abortRequested=false;
if(GetConfiguration())
{
ThrowError(125,"Component is busy.");
}
if(operationState!=1)
{
BeginProcessing();
}
this.PrepareProcessing();
bytesProcessed=0;
totalSize=0;
ExtractCallback callback=new ExtractCallback(this);
IntList emptyEntries=new IntList();
if(selectedOnly)
{
for(int i=0;i<entries.Size();i++)
{
ArchiveEntry2 entry=(ArchiveEntry2)entries.Get(i);
bool selected=MatchesFilter(entry.GetEntryName(),pattern,false)&&!MatchesFilter(entry.GetEntryName(),base.destinationPath,false);
callback.SetSelected(i,selected);
if(selected&&entry.GetSize()==0)
{
emptyEntries.AddItem(i);
}
}
}
else
{
callback.SelectAll();
for(int i=0;i<entries.Size();i++)
{
if(((ArchiveEntry2)entries.Get(i)).GetSize()==0)
{
emptyEntries.AddItem(i);
}
}
}
if(flags!=0)
{
for(int i=0;i<entries.Size();i++)
{
if((((ArchiveEntry2)entries.Get(i)).GetUserId()&flags)!=0)
{
callback.SetSelected(i,false);
}
}
}
callback.ReportTotals();
try
{
if(!emptyEntries.IsEmpty())
{
for(int i=0;i<emptyEntries.GetCount();i++)
{
if(!abortRequested)
{
// When IsLegacyPlatformSecurity is true, empty entries with attribute bit 16 are not extracted
// here.
if(!this.IsLegacyPlatformSecurity()||(((ArchiveEntry2)entries.Get(emptyEntries.GetInt(i))).GetUserId()&16)!=16)
{
session.ExtractEntry(callback,emptyEntries.GetInt(i));
}
}
}
}
session.ExtractFolders(callback,this.GetTempPath(),this.OpenReader());
}
catch(EntryAbortException)
{
}
CompleteProcessing();
}
catch(System.Exception ex)
{
entries.Clear();
base.GetCharsetModeValue();
HandleException(ex);
}
}

private void CloseReader()
{
// session is cleared before the reader is closed, so a failing Close still leaves no session.
session=null;
if(reader!=null)
{
reader.Close();
reader=null;
}
}
#endregion
/// <summary>
/// Reading an option with no value returns its current setting; setting it returns "".
/// Files.CompressionLevel is indexed by entry, and an out-of-range read returns "". IsEncrypted can
/// only be read.
/// </summary>
protected internal override string ApplyConfigProperty(ConfigProperty option)
{
if(option.IsNamed("EnableFilter"))
{
if(option.IsValueless())
{
return GetFlatten().ToString();
}
else
{
SetFlatten(option.GetBooleanValue());
}
}
else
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
if(option.IsNamed("EnableHeaderCompression"))
{
if(option.IsValueless())
{
return GetPreserveTimes().ToString();
}
else
{
SetPreserveTimes(option.GetBooleanValue());
}
}
else
{
if(option.IsNamed("EnableHeaderEncryption"))
{
if(option.IsValueless())
{
return GetEncryptFlag().ToString();
}
else
{
SetEncryptFlag(option.GetBooleanValue());
}
}
else
{
if(option.IsNamed("TempPath"))
{
if(option.IsValueless())
{
return GetTempPath();
}
else
{
SetTempPath(option.GetRawValue());
}
}
else
{
if(option.IsNamed("Files.CompressionLevel"))
{
if(option.IsValueless())
{
if(option.GetIndex()<entries.Size())
{
return Convert.ToString(((TarEntry2)entries.Get(option.GetIndex())).GetGroupId());
}
}
else
{
((TarEntry2)entries.Get(option.GetIndex())).SetGroupId(option.GetIntValue());
}
}
else
{
if(option.IsNamed("InheritPermissions"))
{
if(option.IsValueless())
{
return inheritPermissions.ToString();
}
inheritPermissions=option.GetBooleanValue();
}
else
{
if(option.IsNamed("IsEncrypted"))
{
if(option.IsValueless())
{
return HasEncryptedEntries().ToString();
}
}
else
{
if(option.IsNamed("BeginFileOnUpdate"))
{
if(option.IsValueless())
{
return beginFileOnUpdate.ToString();
}
beginFileOnUpdate=option.GetBooleanValue();
}
else
{
return base.ApplyConfigProperty(option);
}
}
}
}
}
}
}
}
}
return "";
}

protected internal override void ExtractEntry(int value)
{
}

/// <summary>
/// True as soon as any entry has its extended-format flag set.
/// </summary>
private bool HasEncryptedEntries()
{
for(int i=0;i<entries.Size();i++)
{
if(((ArchiveEntry2)entries.Get(i)).IsExtendedFormat())
{
return true;
}
}
return false;
}
private bool inheritPermissions;

private bool beginFileOnUpdate;
#region Ctor

public ZipArchive(object host,object owner)
:base(owner)
{
// eventHandler is set only when host is a ZipSourceHost.
if(host is ZipSourceHost)
{
eventHandler=(ZipSourceHost)host;
}
}
#endregion
}
/// <summary>
/// Caught by the loops in Save, Extract and AddFileToWriter to stop or skip work on entries.
/// </summary>
internal sealed class EntryAbortException:PgpException
{
public EntryAbortException(string message)
:base(message)
{
}
}
/// <summary>
/// Adds an index field, which defaults to -1, and a reset of the size fields to TarEntry2.
/// </summary>
internal sealed class ArchiveEntry2:TarEntry2
{
private int entryIndex=-1;
public ArchiveEntry2()
{
}

public ArchiveEntry2(string name)
:base(name)
{
}

public ArchiveEntry2(string name,string filePath)
:base(name,filePath)
{
}

public ArchiveEntry2(string name,ByteStream2 stream)
:base(name,stream)
{
}

public void SetEntryIndex(int index)
{
entryIndex=index;
}

public int GetEntryIndex()
{
return entryIndex;
}

public void IsDirectory()
{
this.SetDeclaredSize(-1);
this.SetFileLength(-1);
}
#region Overriden methods

/// <summary>
/// MemberwiseClone is shallow, so the clone shares referenced objects such as the data stream with
/// the original.
/// </summary>
public override object Clone()
{
return MemberwiseClone();
}
#endregion
}
}
