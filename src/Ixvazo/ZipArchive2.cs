/*
 * Drives ZIP archive work for a component: listing an archive into base.entries, extracting
 * entries, writing a new archive from the entry list, and appending, deleting or updating entries
 * in an archive file. BeginProcessing picks the source (custom stream first, then loaded bytes,
 * otherwise the file name), opens it as ActiveArchive and rebuilds the list through LoadEntries,
 * so list index i matches archive entry i. Writing runs through ValidateEntries, SaveEntry and
 * WriteEntry, which copy the resulting sizes back onto the list entries. Settings arrive through
 * setters or ApplyConfigProperty, and operationState is 1 while reading, 2 while writing and 0
 * when idle.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Security.Cryptography;

namespace Ixvazo {

internal class ZipArchive2 : ArchiveBase, IChunkSink
{

public const int ModeNone = 0;

public const int ModeOpen = 1;

public const int ModeWrite = 2;

public const int ModeSave = 3;

/// <summary>
/// The archive currently open; BeginProcessing and Append replace it, and CloseWriter releases it.
/// </summary>
protected internal ZipArchive3 ActiveArchive;

/// <summary>
/// In-memory archive set by LoadArchiveBytes and dropped by SetArchiveFile; while non-empty it is
/// the source BeginProcessing reads, and Append, RemoveEntries and UpdateFiles refuse to run.
/// </summary>
private byte[] archiveData;

internal bool MarkAsText;

internal bool EncryptStreaming;

internal bool AesUniqueKeys;

/// <summary>
/// Passed to every ZipArchive3 that BeginProcessing opens.
/// </summary>
private bool ignoreVersion;

private bool useFileModifiedByte;

private bool inheritPermissions;

/// <summary>
/// AES strength used for every entry when an archive-wide password is set; otherwise each entry's
/// own strength applies.
/// </summary>
private int keyStrength;

private long startingOffset;

private const int OperationIdle = 0;

private const int OperationReading = 1;

private const int OperationWriting = 2;

/// <summary>
/// Read both by WriteEntry, for the method number in each header, and by CreateCompressor, for the
/// encoder.
/// </summary>
private int compressionMethod;

private bool forceZip64;

private bool useIbm437Encoding;

/// <summary>
/// Set by LoadEntries and cleared by ResetState. UpdateFiles refuses to run without it, and
/// VerifyEntries scans first when it is false.
/// </summary>
private bool archiveScanned;

private bool deleteEventsEnabled;

/// <summary>
/// Handed to the opened archive through SetExtractionFlag on each scan.
/// </summary>
private bool usePlatformCompressionApi;

private bool forceDirectoryRead;

/// <summary>
/// Writer used by ValidateEntries. It stays open across calls while saveState is SaveStateContinue
/// and is set back to null once closed.
/// </summary>
internal IStreamOperations ActiveWriter;

/// <summary>
/// Chunk callback for the writers that ValidateEntries builds with this instance as their last
/// argument. Each chunk goes to ReportProgress along with the archive name and the running
/// bytesProcessed total.
/// </summary>
public void WriteChunk(byte[] data, int offset, int length)
{
ReportProgress(data, length, archiveFileName, bytesProcessed);
}

/// <summary>
/// Becomes the writer's initial length through SetStreamLength when ValidateEntries opens a new
/// archive; ResetState sets it back to 0.
/// </summary>
public void SetStartingOffset(long offset)
{
startingOffset = offset;
}

public long GetStartingOffset()
{
return startingOffset;
}

///<summary>
///a boolean that describes whether to permit fresh archives to inherit permissions
///</summary>
public bool IsInheritPermissions()
{
return inheritPermissions;
}

///<summary>
///a boolean that describes whether to permit fresh archives to inherit permissions
///</summary>
public void SetInheritPermissions(bool value)
{
inheritPermissions = value;
}

public string GetPassword()
{
return password;
}

/// <summary>
/// A null value is stored as an empty string, which WriteEntry treats as no archive-wide password.
/// The value is also copied to every listed entry through SetGroupName, the field SaveEntry and
/// OnEntryStart read as the entry's password, so it overrides any per-entry password set earlier.
/// </summary>
public virtual void SetPassword(string value)
{
password = value == null ? "" : value;
for (int i = 0; i < base.entries.Size(); i++)
{
((TarEntry2)base.entries.ElementAt(i)).SetGroupName(password);
}
}

public bool IsDeleteEventsEnabled()
{
return deleteEventsEnabled;
}

///<summary>
///Specifies whether to close the archive after doing a Compress or DeCompress.
///</summary>
public bool IsCloseAfterCompress()
{
return closeAfterCompress;
}

///<summary>
///Specifies whether to close the archive after doing a Compress or DeCompress.
///</summary>
public void SetCloseAfterCompress(bool value)
{
closeAfterCompress = value;
}

///<summary>
///Specifies what compression algorithm to use when compressing the archive.
///</summary>
public int GetCompressionMethod()
{
return compressionMethod;
}

///<summary>
///Specifies what compression algorithm to use when compressing the archive.
///</summary>
public void SetCompressionMethod(int method)
{
compressionMethod = method;
}

///<summary>
///Determines the size of the SubAllocator's suballocation sequence.
///</summary>
public int GetSubAllocationSize()
{
return subAllocationSize;
}

///<summary>
///Determines the size of the SubAllocator's suballocation sequence.
///</summary>
public void SetSubAllocationSize(int size)
{
subAllocationSize = size;
}

///<summary>
///Maximum order of the PPM model.
///</summary>
public int GetModelOrder()
{
return this.maxModelOrder;
}

///<summary>
///Maximum order of the PPM model.
///</summary>
public void SetModelOrder(int order)
{
this.maxModelOrder = order;
}

public int GetKeyStrength()
{
return keyStrength;
}

public void SetKeyStrength(int strength)
{
keyStrength = strength;
}

///<summary>
///Comment associated with the Archive.
///</summary>
public string GetComment()
{
return ArchiveComment;
}

///<summary>
///Comment associated with the Archive.
///</summary>
public void SetComment(string comment)
{
if (comment == null)
{
comment = "";
}

ArchiveComment = comment;
}

///<summary>
///A collection of archived files.
///</summary>
public ObjectList Entries()
{
return base.entries;
}

///<summary>
///adds an archived file object to the collection.
///</summary>
protected internal override void CreateEntry()
{
base.entries.Add(new ArchiveEntry());
}

/// <summary>
/// Turns a password into bytes for ActiveArchive.SetPassword. An empty password gives an empty
/// array, and an empty textEncoding falls back to StringHelper's default encoding instead of a
/// named one.
/// </summary>
private byte[] EncodePassword(string value)
{
if (value.Equals(""))
{
return new byte[0];
}

if (textEncoding.Equals(""))
{
return StringHelper.GetBytes(value);
}

return StringHelper.GetBytes(value, textEncoding);
}

///<summary>
///Specifies whether to mark files which are archived as text or binary.
///</summary>
public void SetMarkAsText(bool value)
{
MarkAsText = value;
}

///<summary>
///Specifies whether to mark files which are archived as text or binary.
///</summary>
public bool IsMarkedAsText()
{
return MarkAsText;
}

public void SetEncryptStreaming(bool value)
{
EncryptStreaming = value;
}

public bool IsEncryptStreaming()
{
return EncryptStreaming;
}

/// <summary>
/// The archive-wide flag is used by WriteEntry only when an archive password is set. The value is
/// also pushed onto every listed entry through SetDirectory, the per-entry flag WriteEntry reads
/// otherwise.
/// </summary>
public void SetAesUniqueKeys(bool value)
{
AesUniqueKeys = value;
for (int i = 0; i < base.entries.Size(); i++)
{
((TarEntry2)base.entries.ElementAt(i)).SetDirectory(value);
}
}

public bool GetAesUniqueKeys()
{
return AesUniqueKeys;
}

/// <summary>
/// Choosing a file drops any bytes from LoadArchiveBytes, so later scans and appends use the file.
/// </summary>
public override void SetArchiveFile(string fileName)
{
base.SetArchiveFile(fileName);
archiveData = null;
}

/// <summary>
/// Makes the given array the archive source and clears archiveFileName. The array reference is kept
/// as given; LoadArchiveSegment copies its range first.
/// </summary>
public void LoadArchiveBytes(byte[] data)
{
if (this.GetConfiguration())
{
ThrowError(125, "Component is busy.");
}

try
{
base.ClearEntryTimes();
this.GetCharsetModeValue();
archiveData = data;
archiveFileName = "";
}
catch (System.IO.IOException ex)
{
HandleException(ex);
}

}

public void LoadArchiveSegment(byte[] data, int offset, int length)
{
LoadArchiveBytes(StringHelper.CopyRange(data, offset, length));
}

/// <summary>
/// Never returns null: with no loaded bytes it returns SecurityProvider.EmptyBytes.
/// </summary>
public byte[] GetArchiveBytes()
{
if (archiveData == null)
{
return SecurityProvider.EmptyBytes;
}
else
{
return archiveData;
}

}

/// <summary>
/// Handles one named setting. A property without a value is a query and returns the current value
/// as text, while one with a value updates the setting and returns an empty string. Names not
/// listed here go to the base class. For example, a valueless BlockSize returns "9" on a fresh
/// instance, while giving BlockSize the value 5 makes CreateCompressor build BlockEncoder(5).
/// </summary>
protected internal override string ApplyConfigProperty(ConfigProperty property)
{
if (property.IsNamed("StartingOffset"))
{
if (property.IsValueless())
{
return GetStartingOffset().ToString() + "";
}

this.SetStartingOffset(property.GetLongValue());
}
else if (property.IsNamed("markastext"))
{
if (property.IsValueless())
{
return this.IsMarkedAsText().ToString() + "";
}

SetMarkAsText(property.GetBooleanValue());
}
else if (property.IsNamed("writetoprogressevent"))
{
if (property.IsValueless())
{
return IsStreamEnabled().ToString() + "";
}

SetStreamEnabled(property.GetBooleanValue());
}
else if (property.IsNamed("enablestreamingencryption"))
{
if (property.IsValueless())
{
return this.IsEncryptStreaming().ToString() + "";
}

this.SetEncryptStreaming(property.GetBooleanValue());
}
else if (property.IsNamed("aesgenerateuniquekeys"))
{
if (property.IsValueless())
{
return this.GetAesUniqueKeys().ToString() + "";
}

SetAesUniqueKeys(property.GetBooleanValue());
}
else if (property.IsNamed("ignoreversion"))
{
if (property.IsValueless())
{
return ignoreVersion.ToString() + "";
}

ignoreVersion = property.GetBooleanValue();
}
else if (property.IsNamed("Files.CompressionLevel"))
{
// Per-entry settings use the property's index into base.entries. This one reads and writes the
// value kept through GetGroupId/SetGroupId, which SaveEntry and Append pass to WriteEntry as the
// level; a negative level means the component default.
if (property.IsValueless() && property.GetIndex() < base.entries.Size())
{
return ((ArchiveEntry)base.entries.ElementAt(property.GetIndex())).GetGroupId().ToString() + "";
}

((ArchiveEntry)base.entries.ElementAt(property.GetIndex())).SetGroupId(property.GetIntValue());
}
else if (property.IsNamed("Files.Salt"))
{
byte[] salt;
// Reading passes the stored bytes through TrimToLength with length 8 before hex-encoding them.
// Writing hex-decodes the value and passes it through PadToLength with length 8. The stored bytes
// reach WriteEntry as its salt, which goes to SetPasswordVerifierBytes.
if (property.IsValueless() && property.GetIndex() < base.entries.Size())
{
salt = ((ArchiveEntry)base.entries.ElementAt(property.GetIndex())).GetPaxHeader();
return StringHelper.ToHexString(StringHelper.TrimToLength(8, salt));
}

byte[] newSalt = StringHelper.PadToLength(8, StringHelper.FromHexString(property.GetRawValue()));
((ArchiveEntry)base.entries.ElementAt(property.GetIndex())).SetPaxHeader(newSalt);
}
else if (property.IsNamed("UseFileModifiedByte"))
{
if (property.IsValueless())
{
return useFileModifiedByte.ToString() + "";
}

useFileModifiedByte = property.GetBooleanValue();
}
else if (property.IsNamed("InheritPermissions"))
{
if (property.IsValueless())
{
return inheritPermissions.ToString() + "";
}

inheritPermissions = property.GetBooleanValue();
}
else if (property.IsNamed("CompressionMethod"))
{
if (property.IsValueless())
{
return GetCompressionMethod().ToString() + "";
}

this.SetCompressionMethod(property.GetIntValue());
}
else if (property.IsNamed("SubAllocSize"))
{
if (property.IsValueless())
{
return this.GetSubAllocationSize().ToString() + "";
}

SetSubAllocationSize(property.GetIntValue());
}
else if (property.IsNamed("MaximumModelOrder"))
{
if (property.IsValueless())
{
return this.GetModelOrder().ToString() + "";
}

SetModelOrder(property.GetIntValue());
}
else if (property.IsNamed("BlockSize"))
{
if (property.IsValueless())
{
return blockSize.ToString() + "";
}

blockSize = property.GetIntValue();
}
else if (property.IsNamed("CloseArchiveAfterCompress"))
{
if (property.IsValueless())
{
return this.IsCloseAfterCompress().ToString() + "";
}

SetCloseAfterCompress(property.GetBooleanValue());
}
else if (property.IsNamed("Files.FileHash"))
{
// Query only; a value given with this name is ignored and an empty string is returned.
if (property.IsValueless() && property.GetIndex() < base.entries.Size())
{
return ((ArchiveEntry)base.entries.ElementAt(property.GetIndex())).GetChecksum();
}

}
else if (property.IsNamed("forceZip64Format"))
{
if (property.IsValueless())
{
return forceZip64.ToString() + "";
}

forceZip64 = property.GetBooleanValue();
}
else if (property.IsNamed("usePlatformCompressionApi"))
{
if (property.IsValueless())
{
return usePlatformCompressionApi.ToString() + "";
}

usePlatformCompressionApi = property.GetBooleanValue();
}
else if (property.IsNamed("EnableDeleteFileEvents"))
{
if (property.IsValueless())
{
return deleteEventsEnabled.ToString() + "";
}

deleteEventsEnabled = property.GetBooleanValue();
}
else if (property.IsNamed("VerifyPassword"))
{
if (property.IsValueless())
{
// The index selects the entry to check, and a negative index makes VerifyEntries check every
// entry; the boolean result is returned as text.
int index = property.GetIndex();
return VerifyEntries(index) + "";
}

}
else if (property.IsNamed("UseIBM437AsDefaultEncoding"))
{
if (property.IsValueless())
{
return useIbm437Encoding.ToString() + "";
}

useIbm437Encoding = property.GetBooleanValue();
}
else
{
return base.ApplyConfigProperty(property);
}

return "";
}

///<summary>
///Comment associated with the Archive.
///</summary>
protected internal string ArchiveComment = "";

///<summary>
///Password used for encryption, if entries are to be encrypted
///</summary>
private string password = "";

///<summary>
///Determines the size of the SubAllocator's suballocation sequence.
///</summary>
private int subAllocationSize = 64;

///<summary>
///Maximum order of the PPM model.
///</summary>
private int maxModelOrder = 16;

///<summary>
///size of the solid block for archiving
///</summary>
private int blockSize = 9;

///<summary>
///Specifies whether to close the archive after doing a Compress or DeCompress.
///</summary>
private bool closeAfterCompress = true;

///<summary>
///private variable to specify add/append operation
///</summary>
private int saveState = SaveStateNew;

/// <summary>
/// The handler is kept only when it implements IArchiveReader; otherwise eventHandler is not
/// assigned here.
/// </summary>
public ZipArchive2(object handler, object owner) : base(owner)
{
if (handler is IArchiveReader)
{
eventHandler = (IArchiveReader)handler;
}

}

/// <summary>
/// Computes a CRC-32 over the whole input ahead of writing. Without a stream it reads the file at
/// filePath; with one, it reads the stream and then moves back by the number of bytes read, so
/// WriteEntry can read the same data again.
/// </summary>
private long ComputeCrc(string filePath, ByteStream2 source)
{
if (source == null)
{
FileInputStream fileStream = new FileInputStream(filePath);
byte[] fileBuffer = new byte[ArchiveComponentBase.BufferSize2];
int fileRead = 0;
Crc32Checksum fileCrc = new Crc32Checksum();
while ((fileRead = fileStream.Read(fileBuffer, 0, ArchiveComponentBase.BufferSize2)) != -1)
{
fileCrc.UpdateRange(fileBuffer, 0, fileRead);
}

fileStream.Close();
return fileCrc.GetCrcValue();
}

long total = 0L;
byte[] buffer = new byte[ArchiveComponentBase.BufferSize2];
int read = 0;
Crc32Checksum crc = new Crc32Checksum();
while ((read = source.Read(buffer, 0, ArchiveComponentBase.BufferSize2)) != -1)
{
total += read;
crc.UpdateRange(buffer, 0, read);
}

source.Skip(-total);
// A stream that reports it cannot seek ends with error 106 instead of a CRC.
if (!source.CanSeek())
{
throw new PgpException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
}

return crc.GetCrcValue();
}

/// <summary>
/// Builds the ZipEntry header for one item, hands it to writer through SetStreamOptions, then
/// copies the data with writer.WriteStreamData. Items for which PathExists is true, or with
/// attribute bit 16, are recorded without data. The result feeds SaveEntry's size bookkeeping; it
/// is null when abortRequested is set after the data copy.
/// </summary>
public ZipEntry WriteEntry(string entryName, string filePath, int attributes, string comment, ByteStream2 source, long modifiedTime, IStreamOperations writer, int encryptionStrength, string entryPassword, bool entryAesUniqueKeys, int level, bool readFile, byte[] salt)
{
// Only these two writer types trigger a ReportProgress call for every buffer read below.
bool reportsProgress = writer is ZipOutputWrapper || writer is FileZipArchive;
ZipEntry entry = new ZipEntry(entryName);
// A caller-supplied time is used when data comes from a stream or no file is read; otherwise the
// time comes from the file on disk.
if (source != null || !readFile)
{
entry.SetLastModified(modifiedTime);
}
else
{
entry.SetLastModified(new FilePath(filePath).LastModified());
}

entry.SetAttributes(attributes);
entry.SetComment(comment);
entry.SetDirectory(this.IsMarkedAsText());
// Bit 16 is the bit Append sets for names ending in a slash. Such items get method 0, version
// needed 10, and zero offset and compressed size, and nothing is read or written for them.
if (this.PathExists(filePath) || ((attributes & 16) == 16))
{
entry.SetCompressionMethod(0);
entry.SetVersionNeeded(10);
entry.SetHeaderOffset(0L);
entry.SetCompressedSize(0L);
writer.SetStreamOptions(entry);
}
else
{
// A negative level means no per-entry level, so the component-wide compressionLevel applies. Level
// 0 always stores without compression, whatever compressionMethod is.
if (level < 0)
{
level = compressionLevel;
}

entry.SetCompressionLevel(level);
if (level == 0)
{
entry.SetCompressionMethod(0);
entry.SetVersionNeeded(10);
}
else
{
// Maps compressionMethod to the ZIP method number: 0 to 8 (Deflate, with the level passed to
// writer.SeekStream), 1 to 98 (PPMd) and 2 to 12 (BZIP2). Any other value sets no method here, and
// CreateCompressor picks its encoder from the same field.
switch (compressionMethod)
{
case 0:
entry.SetCompressionMethod(8);
writer.SeekStream(level);
break;
case 1:
entry.SetCompressionMethod(98);
break;
case 2:
entry.SetCompressionMethod(12);
break;
}
}

// The archive-wide password takes priority: when it is set, it and the archive's AesUniqueKeys and
// keyStrength are used. Otherwise the per-entry password, flag and strength apply. For example,
// password "" with entryPassword "x" and strength 256 gives "x" and 256, while password "a" gives
// "a" and keyStrength.
if (!password.Equals("") || !entryPassword.Equals(""))
{
entry.SetPasswordEncoding(textEncoding);
entry.SetEncodedPassword(password.Equals("") ? entryPassword : password);
entry.SetIncluded(true);
entry.SetUtf8Name(password.Equals("") ? entryAesUniqueKeys : AesUniqueKeys);
entry.SetPasswordVerifierBytes(salt);
encryptionStrength = password.Equals("") ? encryptionStrength : keyStrength;
// Strength 0 takes the non-AES path. Unless UseFileModifiedByte is on, ComputeCrc reads the data
// once more up front and its CRC is passed through SetUncompressedSize. With that option on,
// SetTemporary(true) is called instead and no extra pass is made.
if (encryptionStrength == 0)
{
if (!useFileModifiedByte)
{
entry.SetUncompressedSize(this.ComputeCrc(filePath, source));
}
else
{
entry.SetTemporary(true);
}
}
else
{
entry.SetAesStrength(encryptionStrength);
}
}

// 4,200,000,000 bytes lies below the 4,294,967,295-byte limit of 32-bit ZIP sizes. A larger stream
// or file, or forceZip64Format, turns on Zip64 for this entry.
if (source != null && source.BaseStream.Length > 4200000000L)
{
entry.SetZip64(true);
}
else if (new FilePath(filePath).Length > 4200000000L)
{
entry.SetZip64(true);
}

if (forceZip64)
{
entry.SetZip64(true);
}

writer.SetStreamOptions(entry);
// With no stream and readFile set, the file is opened here. The finally block below closes it, and
// it also closes a stream passed in by the caller.
if (source == null & readFile)
{
source = new FileInputStream(filePath);
}

if (source != null)
{
System.Security.Cryptography.HashAlgorithm hash = null;
// When not empty, the string returned by IsPlatformSecurityEnabled names a hash algorithm to run
// over the raw data; an unknown name fails with error 300.
if (!StringHelper.IsNullOrEmpty(this.IsPlatformSecurityEnabled()))
{
try
{
hash = Ixvazo.CryptoUtilities.CreateHashAlgorithm(this.IsPlatformSecurityEnabled());
}
catch (CryptoException2)
{
throw new PgpException(300, "Not supported hash algorithm:" + this.IsPlatformSecurityEnabled());
}
}

byte[] buffer = new byte[ArchiveComponentBase.BufferSize2];
int read = 0;
try
{
byte[] hashOutput = new byte[ArchiveComponentBase.BufferSize2];
// Reads until end of input (-1) or until abortRequested is set. Each buffer adds to
// bytesProcessed, feeds the hash when one is active and is passed to writer.WriteStreamData.
while ((read = source.Read(buffer, 0, ArchiveComponentBase.BufferSize2)) != -1 && !abortRequested)
{
bytesProcessed += read;
if (reportsProgress)
{
ReportProgress(null, 0, archiveFileName, bytesProcessed);
}

if (read > 0 && hash != null)
{
try
{
hash.TransformBlock(buffer, 0, read, hashOutput, 0);
}
catch (CryptoException2 blockEx)
{
throw new PgpException(SecurityProvider.ProcessingError, "Error computing hash:" + PgpException.FormatMessage(blockEx));
}
}

writer.WriteStreamData(buffer, 0, read);
WaitForTimeout(0);
}

if (hash != null)
{
try
{
hash.TransformFinalBlock(SecurityProvider.EmptyBytes, 0, 0);
}
catch (CryptoException2 finalEx)
{
throw new PgpException(SecurityProvider.ProcessingError, "Error computing hash:" + PgpException.FormatMessage(finalEx));
}

// The finished digest is kept through SetDefaultBytes, and SaveEntry copies it onto the list entry
// as its checksum bytes.
entry.SetDefaultBytes(hash.Hash);
}

}

finally
{
source.Close();
}

}

if (abortRequested)
{
return null;
}

writer.RewindStream();
}

return entry;
}

/// <summary>
/// Writes list entry index through WriteEntry and copies the results back onto it. The skip flag
/// starts from CheckSourceReadable and may be changed by RaiseOperationStarting handlers; a skipped
/// entry is left untouched.
/// </summary>
protected internal virtual void SaveEntry(int index, IStreamOperations writer)
{
bool[] skip = new bool[] {CheckSourceReadable(((TarEntry2)base.entries.Get(index)).GetFilePath(), index)};
RaiseOperationStarting(index, skip);
if (skip[0])
{
return;
}

// For an entry backed by a path rather than a stream, when PathExists is true the attributes are
// re-read from disk and stored through SetUserId first.
if (((TarEntry2)base.entries.Get(index)).GetDataStream() == null && this.PathExists(((TarEntry2)base.entries.Get(index)).GetFilePath()))
{
int directoryAttributes = GetAttributesFor(new FilePath(((TarEntry2)base.entries.Get(index)).GetFilePath()), true);
((TarEntry2)base.entries.Get(index)).SetUserId(directoryAttributes);
}

int attributes = ((TarEntry2)base.entries.Get(index)).GetUserId();

string entryPassword = ((TarEntry2)base.entries.Get(index)).GetGroupName();
if (entryPassword == null)
{
entryPassword = "";
}

// The password handler gets the current value in a one-element array and may replace it. The value
// it leaves is used for this write only and is not stored on the entry.
string[] passwordHolder = new string[] {entryPassword};

RequestPassword(index, passwordHolder);
if (entryPassword.Equals(passwordHolder[0]) == false)
{
entryPassword = passwordHolder[0];
}

// List fields map to WriteEntry arguments as follows: GetUserId gives attributes, GetUserName the
// comment, GetEntryType the strength, IsDirectory the unique-keys flag, GetGroupId the level,
// IsEnabled readFile and GetPaxHeader the salt.
ZipEntry entry = WriteEntry(((TarEntry2)base.entries.Get(index)).GetEntryName(), ((TarEntry2)base.entries.Get(index)).GetFilePath(), attributes, ((TarEntry2)base.entries.Get(index)).GetUserName(), ((TarEntry2)base.entries.Get(index)).GetDataStream(), TimeConverter.ToUnixMillis(((TarEntry2)base.entries.Get(index)).GetLastModifiedTime()), writer, ((TarEntry2)base.entries.Get(index)).GetEntryType(), entryPassword, ((TarEntry2)base.entries.ElementAt(index)).IsDirectory(), ((TarEntry2)base.entries.ElementAt(index)).GetGroupId(), ((TarEntry2)base.entries.ElementAt(index)).IsEnabled(), ((TarEntry2)base.entries.ElementAt(index)).GetPaxHeader());
// WriteEntry returns null after an abort, so results are read only when no abort was requested.
// Sizes go back with the mapping LoadEntries uses: uncompressed size to SetStartPosition, header
// offset to SetDeclaredSize and compressed size to SetFileLength.
if (!abortRequested)
{
((TarEntry2)base.entries.ElementAt(index)).SetStartPosition(entry.GetUncompressedSize());
((TarEntry2)base.entries.Get(index)).SetDeclaredSize(entry.GetHeaderOffset());
((TarEntry2)base.entries.Get(index)).SetFileLength(entry.GetCompressedSize());
((TarEntry2)base.entries.Get(index)).SetDecoded(true);
((TarEntry2)base.entries.Get(index)).SetChecksumBytes(entry.GetDefaultBytes());
RaiseOperationEnded(index);
}

}

///<summary>
///Checks for existence of a file in an archive.
///</summary>
public bool ContainsEntry(string name)
{
// Linear scan using exact, case-sensitive comparison of entry names.
for (int i = 0; i < base.entries.Size(); i++)
{
if (((TarEntry2)base.entries.Get(i)).GetEntryName().Equals(name))
{
return true;
}
}

return false;
}

///<summary>
///Append a zip archive.
///</summary>
public void Append()
{
// Adds this instance's listed entries to an existing archive file. Each entry is classified and
// checked for name clashes, clashes go through the overwrite prompt, entries marked for
// replacement are deleted first, and the rest are written through WriteEntry. Unless aborted, the
// archive is then scanned again with BeginProcessing.
if (this.GetConfiguration())
{
ThrowError(125, "Component is busy.");
}

// Loaded bytes, a custom stream, an empty file name or a missing file each stop the call before
// anything is opened.
if (archiveData != null && (archiveData.Length > 0))
{
ThrowError(121, "Append not supported for in-memory archives.");
}
else if (archiveStream != null)
{
ThrowError(121, "Append not supported for streamed archives.");
}
else if (archiveFileName.Length == 0)
{
ThrowError(121, "Append not supported for in-memory archives.");
}
else if (!new FilePath(archiveFileName).Exists())
{
ThrowError(119, "A valid archive filename must be specified.");
}

bool completed = false;

try
{
// existing is a separate instance that only lists the archive's current entries, for name checks
// and as the owner passed to DeleteEntries; this instance's entries stay the ones to add.
ZipArchive2 existing = new ZipArchive2(eventHandler, new object());

existing.SetInheritPermissions(IsInheritPermissions());
existing.SetRecurseSubdirs(base.GetRecurseSubdirs());

existing.SetArchiveFile(GetArchiveFile());

if (this.GetConfiguration())
{
ThrowError(125, "Component is busy.");
}

// Both branches open a new FileZipArchive on the file and list it into existing; only the second
// also sets the reading state.
if ((operationState == 1) && !ActiveArchive.HasChangedOnDisk())
{
ActiveArchive = new FileZipArchive(archiveFileName, CreateCompressor(), textEncoding, eventHandler);
existing.LoadEntries(ActiveArchive);
}
else
{
operationState = 1;
ActiveArchive = new FileZipArchive(archiveFileName, CreateCompressor(), textEncoding, eventHandler);
existing.LoadEntries(ActiveArchive);
}

// toAdd is indexed like this instance's entries, and toReplace like the entries of the opened
// archive.
bool[] toAdd = new bool[base.entries.Size()];
bool[] toReplace = new bool[ActiveArchive.EntryCount];
bool replacing = false;
int addCount = 0;
totalSize = 0;
bytesProcessed = 0;
for (int i = 0; i < base.entries.Size(); i++)
{
toAdd[i] = false;
if (!ShouldSkipEntry(i))
{
TarEntry2 entry = (TarEntry2)base.entries.Get(i);

bool add;
// An entry with no decoded flag, no path and no stream is treated as name-only. It is disabled so
// WriteEntry reads no file, gets bit 16 when its name ends in '/' or '\', and gets the current
// time when it has none; for example, "docs/" becomes a directory entry dated now.
if (!entry.IsDecoded() && StringHelper.IsNullOrEmpty(entry.GetFilePath()) && entry.GetDataStream() == null)
{
entry.SetEnabled(false);
if (entry.GetEntryName().EndsWith("/", System.StringComparison.Ordinal) || entry.GetEntryName().EndsWith("\\", System.StringComparison.Ordinal))
{
entry.SetUserId(entry.GetUserId() | 16);
}

if (entry.GetLastModifiedTime() == 0L)
{
long now = SystemUtils.GetUnixTimeMillis();
now = TimeConverter.FromUnixMillis(now);
entry.SetLastModifiedTime(now);
}

}
else
{
entry.SetEnabled(true);
}

// Disabled, name-only entries are always added; other entries are added only when the check below
// sets add.
add = !entry.IsEnabled();
// The clash check runs for entries not yet written whose source CheckSourceReadable does not flag
// for skipping; when the archive has no entry of that name, the entry is simply added.
if (!entry.IsDecoded() && !CheckSourceReadable(entry.GetFilePath(), i))
{
if (!existing.ContainsEntry(entry.GetEntryName()))
{
add = true;
}
else
{
string originalName = entry.GetEntryName();
string[] nameHolder = new string[]{originalName};
bool[] overwriteHolder = new bool[] {base.promptOnExists};
// The prompt may change the name or the overwrite flag, which starts from promptOnExists. A new
// name adds the entry under that name; overwrite without renaming adds it and marks the first
// archive entry with the old name for deletion.
RaiseOverwritePrompt(nameHolder, overwriteHolder);
bool renamed = !originalName.Equals(nameHolder[0]);
bool overwrite = overwriteHolder[0];
if (overwrite || renamed)
{
if (renamed)
{
add = true;
entry.SetEntryName(nameHolder[0]);
}
else if (overwrite)
{
add = true;
for (int j = 0; j < ActiveArchive.EntryCount; j++)
{
if (originalName.Equals(ActiveArchive.GetEntry(j).GetFileName()))
{
toReplace[j] = true;
break;
}

}

replacing = true;
}

}

}

if (!add)
{
// An entry left unadded is reported with code 133 and not written.
ReportFileIssue("File already exists in the archive.", 133, i, entry.GetEntryName());
}

}

if (add)
{
toAdd[i] = true;
if (entry.GetDataStream() != null)
{
totalSize += entry.GetDataStream().BaseStream.Length;
}
else
{
// totalSize sums the stream length, or GetSize for file entries, and later decides the Zip64
// switch.
totalSize = totalSize + entry.GetSize();
}

addCount++;
}

}

}

// Replaced entries are removed through DeleteEntries, then a new FileZipArchive is opened on the
// resulting file before anything is added.
if (replacing)
{
operationState = 2;
ActiveArchive.DeleteEntries(toReplace, existing);
CloseWriter();

ActiveArchive = new FileZipArchive(archiveFileName, CreateCompressor(), textEncoding, eventHandler);
operationState = 1;
}

if (addCount > 0)
{
((FileZipArchive)ActiveArchive).SetStreamLabel(GetComment());
// Uses the same margin as WriteEntry, applied to the whole file. A 4,000,000,000-byte archive plus
// 300,000,000 new bytes gives 4,300,000,000, which passes 4,200,000,000 and calls
// SetAutoFlush(true); a total entry count above 65,534 does the same.
if (new FilePath(archiveFileName).Length + totalSize > 4200000000L)
{
((FileZipArchive)ActiveArchive).SetAutoFlush(true);
}

if ((existing.Entries().Size() + addCount) > 65534)
{
((FileZipArchive)ActiveArchive).SetAutoFlush(true);
}

operationState = 2;
for (int i = 0; i < base.entries.Size(); i++)
{
if (toAdd[i])
{
bool[] skip = new bool[1];
RaiseOperationStarting(i, skip);
if (!skip[0])
{
TarEntry2 entry = (TarEntry2)base.entries.Get(i);
int attributes = entry.GetUserId();
// Appended entries are written with an empty comment and with the entry's own GetGroupName
// password; the password handler is not asked.
WriteEntry(entry.GetEntryName(), entry.GetFilePath(), attributes, "", entry.GetDataStream(), TimeConverter.ToUnixMillis(entry.GetLastModifiedTime()), (FileZipArchive)ActiveArchive, entry.GetEntryType(), entry.GetGroupName(), entry.IsDirectory(), entry.GetGroupId(), entry.IsEnabled(), entry.GetPaxHeader());
if (!abortRequested)
{
entry.SetDecoded(true);
RaiseOperationEnded(i);
}

}

}

}

if (abortRequested)
{
((FileZipArchive)ActiveArchive).CommitEntry();
}
else
{
((FileZipArchive)ActiveArchive).DisposeStream();
}

}

CloseWriter();

completed = true;
operationState = 0;
if (!abortRequested)
{
BeginProcessing();
}

abortRequested = false;
return;
}
catch (System.IO.IOException ex)
{
HandleException(ex);
}

finally
{
// After a failure the state returns to idle unless it is reading, and the archive is released
// through CloseWriter if the normal path did not get there.
if (operationState != 1)
{
operationState = 0;
}

if (!completed)
{
try
{
CloseWriter();
}
catch (System.IO.IOException closeEx)
{
HandleException(closeEx);
}

}

}

}

///<summary>
///Delete files from an archive.
///</summary>
public void RemoveEntries(string filter)
{
// Deletes every listed entry whose name matches filter, except those that also match
// destinationPath. Scanning first makes the flag array line up with the archive's own entries, and
// the archive is scanned again afterwards unless aborted.
if (this.GetConfiguration())
{
ThrowError(125, "Component is busy.");
}

if (archiveData != null && (archiveData.Length > 0))
{
ThrowError(122, "Delete not supported for in-memory archives.");
}

try
{
BeginProcessing();
ActiveArchive.RefreshIfModified();
operationState = 2;
bool[] toDelete = new bool[base.entries.Size()];
for (int i = 0; i < base.entries.Size(); i++)
{
toDelete[i] = ((MatchesFilter(((TarEntry2)base.entries.Get(i)).GetEntryName(), filter, false)) && !MatchesFilter(((TarEntry2)base.entries.Get(i)).GetEntryName(), base.destinationPath, false));
}

ActiveArchive.DeleteEntries(toDelete, this);
operationState = 1;
if (!abortRequested)
{
BeginProcessing();
}

abortRequested = false;
}
catch (System.IO.IOException ex)
{
HandleException(ex);
}

}

/// <summary>
/// Requires a prior scan. The copy of the entry list is taken before BeginProcessing, because
/// LoadEntries inside it clears base.entries and refills it from the archive. An entry whose Clone
/// throws is kept by reference. Entries matching filter but not destinationPath are flagged, and
/// UpdateEntries receives the flags together with the copy.
/// </summary>
public void UpdateFiles(string filter)
{
if (this.GetConfiguration())
{
ThrowError(125, "Component is busy.");
}

if (archiveData != null && (archiveData.Length > 0))
{
ThrowError(122, "Delete not supported for in-memory archives.");
}

if (archiveScanned == false)
{
ThrowError(116, "Please scan the archive first before updating.");
}

try
{
ObjectList snapshot = new ObjectList();
for (int i = 0; i < base.entries.Size(); i++)
{
try
{
snapshot.Add(((TarEntry2)base.entries.ElementAt(i)).Clone());
}
catch (System.Exception)
{
snapshot.Add((TarEntry2)base.entries.ElementAt(i));
}

}

BeginProcessing();
ActiveArchive.RefreshIfModified();
operationState = 2;
bool[] toUpdate = new bool[base.entries.Size()];
for (int i = 0; i < base.entries.Size(); i++)
{
toUpdate[i] = ((MatchesFilter(((TarEntry2)base.entries.Get(i)).GetEntryName(), filter, false)) && !MatchesFilter(((TarEntry2)base.entries.Get(i)).GetEntryName(), base.destinationPath, false));
}

ActiveArchive.UpdateEntries(toUpdate, snapshot, this);
operationState = 1;
if (!abortRequested)
{
BeginProcessing();
}

abortRequested = false;
}
catch (System.IO.IOException ex)
{
HandleException(ex);
}

}

///<summary>
///A custom source stream to read the archive from.
///</summary>
public void SetInputStream(ByteStream2 stream)
{
// BeginProcessing prefers a stream set here over both loaded bytes and the file name, and Append
// refuses to run while one is set.
archiveStream = stream;
}

///<summary>
///A custom source stream to read the archive from.
///</summary>
public ByteStream2 GetInputStream()
{
return archiveStream;
}

///<summary>
///The destination/output stream to use for writing the archive. Applicable when adding files only.
///</summary>
public void SetOutputStream(ByteStream2 stream)
{
// When set, ValidateEntries writes the new archive to this stream rather than to the archive file.
base.outputStream = stream;
}

/// <summary>
/// Chooses the encoder from compressionMethod: 1 gives PpmdEncoder with the model order (default
/// 16) and sub-allocation size (default 64), 2 gives BlockEncoder with blockSize (default 9), and 0
/// or any other value gives RawEncoder. Each call builds a new encoder.
/// </summary>
public EncoderBase CreateCompressor()
{
EncoderBase encoder;

switch (compressionMethod)
{
case 0:
encoder = new RawEncoder();
break;
case 1:
encoder = new PpmdEncoder(this.GetModelOrder(), GetSubAllocationSize());
break;
case 2:
encoder = new BlockEncoder(blockSize);
break;
default:
encoder = new RawEncoder();
break;
}

return encoder;
}

/// <summary>
/// Writes the entries flagged in needsExtract to a new archive. With saveState at SaveStateNew it
/// first builds ActiveWriter. With CloseArchiveAfterCompress off, it leaves the writer open and
/// sets SaveStateContinue, so the next call skips setup and adds entries to the same writer, which
/// is finished only on a call with that setting on.
/// </summary>
public override void ValidateEntries()
{
try
{
if (saveState == SaveStateNew)
{
if (!PrepareOutput())
{
return;
}

operationState = 2;
FilePath file = archiveFileName.Equals("") ? null : new FilePath(archiveFileName);
EncoderBase encoder = CreateCompressor();
// An output stream takes precedence over the file. In streaming mode this instance is passed as
// the sink, and with neither an output stream nor a file name the writer gets a null stream.
// Without streaming or an output stream, the file is opened "rw" through ZipOutputWrapper.
if (streamEnabled && base.outputStream != null)
{
ActiveWriter = new ZipDeflateOutputStream(base.outputStream, encoder, textEncoding, this);
}
else if (base.outputStream != null)
{
ActiveWriter = new ZipDeflateOutputStream(base.outputStream, encoder, textEncoding, null);
}
else if (streamEnabled && file == null)
{
ActiveWriter = new ZipDeflateOutputStream(null, encoder, textEncoding, this);
}
else if (streamEnabled)
{
ActiveWriter = new ZipDeflateOutputStream(new FileOutputStream(file), encoder, textEncoding, this);
}
else
{
ActiveWriter = new ZipOutputWrapper(new FileAccessor(file, "rw"), encoder, textEncoding);
}

// The starting offset becomes the writer's initial length, and the archive comment is passed
// through SetStreamLabel.
ActiveWriter.SetStreamLength(GetStartingOffset());
ActiveWriter.SetStreamBlocking(true);
ActiveWriter.SetStreamLabel(ArchiveComment);
// totalSize above 4,200,000,000, forceZip64Format, or 65,534 or more entries each call
// SetAutoFlush(true).
if ((totalSize > 4200000000L) || forceZip64)
{
ActiveWriter.SetAutoFlush(true);
}

if ((base.entries.Size()) >= 65534)
{
ActiveWriter.SetAutoFlush(true);
}

// A password combined with streaming or an output stream fails with error 106 unless
// enablestreamingencryption is on.
if (!password.Equals(""))
{
if (streamEnabled || base.outputStream != null)
{
if (!EncryptStreaming)
{
ThrowError(106, "Streaming not supported while encrypting zip files.");
}

}

}

if (!IsCloseAfterCompress())
{
saveState = SaveStateContinue;
}

}
else
{
base.PrepareEntries();
}

// needsExtract is indexed like base.entries; once abortRequested is set, the loop still runs to
// the end but writes nothing more.
for (int i = 0; i < base.entries.Size(); i++)
{
if (needsExtract[i] && !abortRequested)
{
SaveEntry(i, ActiveWriter);
}

}

if (IsCloseAfterCompress())
{
if (!abortRequested)
{
ActiveWriter.DisposeStream();
}

// The writer is closed when it writes to the file, or when closeStreamAfterCompress allows closing
// a caller's stream; otherwise the caller's stream stays open.
if ((base.outputStream == null) || closeStreamAfterCompress)
{
ActiveWriter.Close();
}

ActiveWriter = null;
saveState = SaveStateNew;
}

}
catch (System.Exception ex)
{
// Any failure resets saveState, so the next call starts a new archive. IOExceptions go to
// HandleException, PgpExceptions are rethrown unchanged, and all others become error 700 with the
// exception type in the message.
saveState = SaveStateNew;
try
{
if ((base.outputStream == null) || closeStreamAfterCompress)
{
if (ActiveWriter != null)
{
ActiveWriter.Close();
}
}
}
catch (System.Exception)
{
}

operationState = 0;
if (ex is System.IO.IOException)
{
HandleException(ex);
}
else if (ex is PgpException)
{
throw (PgpException)ex;
}
else
{
string typeName = ex.GetType().Name;
string message = "Unknown exception type (" + typeName + "): " + PgpException.FormatMessage(ex);
throw new PgpException(700, message);
}

}

operationState = 0;
// After an aborted write, the file at archiveFileName is deleted with errors ignored, and
// ResetState restores the defaults.
if (abortRequested)
{
try
{
new FilePath(archiveFileName).Delete();
}
catch (System.Exception)
{
}

ResetState();
}

}

/// <summary>
/// An explicit textEncoding always wins, and IBM437 is used only when none is set and
/// UseIBM437AsDefaultEncoding is on. Otherwise the empty or null textEncoding is passed on as it
/// is.
/// </summary>
private string GetEntryEncoding()
{
if (!StringHelper.IsNullOrEmpty(textEncoding))
{
return textEncoding;
}
else if (useIbm437Encoding)
{
return "IBM437";
}
else
{
return textEncoding;
}

}

/// <summary>
/// Rebuilds base.entries from an opened archive, one entry per archive entry in the same order, so
/// indices match. Each U+00A0 in a stored name becomes 'á' in both the converted entry name and the
/// native path. Every entry gets the archive password and the decoded flag, plus its encryption
/// strength through SetEntryType, or 0 when not encrypted.
/// </summary>
private void LoadEntries(ZipArchive3 archive)
{
base.entries.Clear();
for (int i = 0; i < archive.EntryCount; i++)
{
ZipEntry entry = archive.GetEntry(i);
CreateEntry();
((TarEntry2)base.entries.Get(i)).SetLastModifiedTime(TimeConverter.FromUnixMillis(entry.GetLastModified()));
((TarEntry2)base.entries.Get(i)).SetEntryName(ToArchiveSeparators(entry.GetFileName()).Replace('\u00A0', 'á'));
((TarEntry2)base.entries.Get(i)).SetFilePath(ToNativeSeparators(entry.GetFileName()).Replace('\u00A0', 'á'));
((TarEntry2)base.entries.Get(i)).SetDeclaredSize(entry.GetHeaderOffset());
((TarEntry2)base.entries.Get(i)).SetFileLength(entry.GetCompressedSize());
((TarEntry2)base.entries.Get(i)).SetUserId(entry.GetAttributes());
((TarEntry2)base.entries.Get(i)).SetUserName(entry.GetComment());
((TarEntry2)base.entries.Get(i)).SetGroupName(password);
((TarEntry2)base.entries.Get(i)).SetExtendedFormat(entry.IsIncluded());
((TarEntry2)base.entries.Get(i)).SetStartPosition(entry.GetUncompressedSize());
((TarEntry2)base.entries.Get(i)).SetEntryType(entry.IsEncrypted() ? entry.GetEncryptionStrength() : 0);
((TarEntry2)base.entries.Get(i)).SetDecoded(true);
}

ArchiveComment = archive.Comment;
archiveScanned = true;
}

///<summary>
///Scans an archive and loads the listing of its files.
///</summary>
public override void BeginProcessing()
{
if (this.GetConfiguration())
{
ThrowError(125, "Component is busy.");
}

// Sets the reading state and releases any previously opened archive through CloseWriter before
// opening the new source.
operationState = 1;
try
{
if (ActiveArchive != null)
{
CloseWriter();
}

// Source order: a custom stream first; otherwise the file name when no bytes are loaded, which
// must then be non-empty; otherwise the loaded bytes.
if (archiveStream != null)
{
ActiveArchive = new ZipArchive3(archiveStream, this.GetEntryEncoding(), eventHandler, ignoreVersion);
}
else if (archiveData == null || (archiveData.Length == 0))
{
if (archiveFileName.Equals(""))
{
ThrowError(119, "A valid archive filename must be specified.");
}

ActiveArchive = new ZipArchive3(archiveFileName, this.GetEntryEncoding(), eventHandler, ignoreVersion);
}
else
{
ActiveArchive = new ZipArchive3(archiveData, this.GetEntryEncoding(), eventHandler, ignoreVersion);
}

if (forceDirectoryRead)
{
ActiveArchive.ReadCentralDirectory();
}

ActiveArchive.SetExtractionFlag(usePlatformCompressionApi);
LoadEntries(ActiveArchive);
// The listing ends with SuspendChanges. PrepareProcessing calls RefreshIfModified before later
// operations, and CompleteProcessing calls SuspendChanges again.
ActiveArchive.SuspendChanges();
}

catch (System.Exception ex)
{
// On failure the listing is emptied, so entries from an earlier source do not remain.
base.entries.Clear();
this.GetCharsetModeValue();
HandleException(ex);
}

}

/// <summary>
/// Pushes the entry's password, encoded by EncodePassword, to the open archive. An empty password
/// sends nothing, so the password last given to ActiveArchive stays in effect.
/// </summary>
protected internal override void OnEntryStart(int index)
{
string entryPassword = ((TarEntry2)base.entries.ElementAt(index)).GetGroupName();
if (entryPassword.Equals("") == false)
{
ActiveArchive.SetPassword(EncodePassword(entryPassword));
}

}

protected internal override void PrepareProcessing()
{
ActiveArchive.RefreshIfModified();
}

protected internal override void CompleteProcessing()
{
ActiveArchive.SuspendChanges();
}

///<summary>
///Destroys/releases the archive.
///</summary>
protected internal void CloseWriter()
{
if (ActiveArchive != null)
{
ActiveArchive.ResumeChanges();
}

}

protected internal override void ExtractEntry(int index)
{
try
{
// Archive entries whose attributes carry bit 16 become directories under baseDirectory. Other
// entries go through ExtractFile and, when written to disk, get their stored attributes applied
// afterwards.
if ((ActiveArchive.GetEntry(index).GetAttributes() & 16) != 0)
{
if (((TarEntry2)base.entries.Get(index)).GetFilePath().Length > 0)
{
if (writeToFile)
{
string directory = base.baseDirectory + ((TarEntry2)base.entries.Get(index)).GetFilePath();
// A directory path that IsWithinBaseDirectory rejects fails with error 112 before any directory is
// created.
if (!IsWithinBaseDirectory(directory))
{
ThrowError(112, "Can't create directory " + directory + ": the path is outside the base directory.");
}
if ((!new FilePath(directory).Exists() && !new FilePath(directory).MakeDirectories()))
{
ThrowError(113, "Failed to create necessary directories.");
}

}

}

}

else if (ExtractFile(((TarEntry2)base.entries.Get(index)).GetFilePath(), ((TarEntry2)base.entries.Get(index)).GetEntryName(), ActiveArchive.OpenEntry(index), ActiveArchive.GetEntry(index).GetLastModified(), index))
{
if ((!abortRequested) && writeToFile == true)
{
if (!((TarEntry2)base.entries.Get(index)).GetFilePath().Equals(""))
{
SetFileAttributes(new FilePath(base.baseDirectory + ((TarEntry2)base.entries.Get(index)).GetFilePath()), ((TarEntry2)base.entries.Get(index)).GetUserId());
}

}

}

}

catch (System.IO.IOException ex)
{
HandleException(ex);
}

catch (PgpException ex)
{
// Error 105 triggers a password request, and an empty answer rethrows the original error.
// Otherwise the password is stored on the entry, pushed to the archive and extraction is retried
// by recursion, so each further 105 asks again.
if (ex.GetErrorCode() == 105)
{
string[] passwordHolder = new string[]{""};
RequestPassword(index, passwordHolder);
if (passwordHolder[0].Length == 0)
{
throw ex;
}

((TarEntry2)base.entries.ElementAt(index)).SetGroupName(passwordHolder[0]);
OnEntryStart(index);
ExtractEntry(index);
}
else
{
throw ex;
}

}

}

protected internal override void CloseArchive()
{
if (ActiveArchive != null)
{
CloseWriter();
}

}

///<summary>
///Clears/resets the object.
///</summary>
public override void ResetState()
{
// After the base reset, the ZIP settings return to their defaults. SetPassword("") also clears the
// password on any entries still listed, and clearing archiveScanned makes UpdateFiles need a new
// scan.
base.ResetState();

SetPassword("");
SetComment("");
SetMarkAsText(false);

startingOffset = 0L;
archiveScanned = false;
usePlatformCompressionApi = false;

forceZip64 = false;
deleteEventsEnabled = false;

saveState = SaveStateNew;
}

///<summary>
///verifies the password with the particular archive at the given index
///</summary>
public bool VerifyEntries(int index)
{
// Tries to open each selected entry flagged IsIncluded (set by WriteEntry when a password applies)
// using the password from OnEntryStart; the first failure returns false. A negative index selects
// every entry. Other exceptions are caught and leave the result unchanged, and SuspendChanges is
// called at the end.
bool valid = true;
if (!archiveScanned)
{
BeginProcessing();
}

try
{
ActiveArchive.RefreshIfModified();
for (int i = 0; i < ActiveArchive.Entries.Length; i++)
{
if (index < 0 || index == i)
{
ZipEntry entry = ActiveArchive.Entries[i];
OnEntryStart(i);
if (entry.IsIncluded())
{
ByteStream2 stream = null;
try
{
stream = ActiveArchive.OpenEntry(i);
}
catch (System.Exception)
{
valid = false;
break;
}

finally
{
if (stream != null)
{
try
{
stream.Close();
}
catch (System.Exception)
{
}

}

}

}

}

}

}
catch (System.Exception)
{
}

finally
{
try
{
ActiveArchive.SuspendChanges();
}
catch (System.Exception)
{
}

}

return valid;
}

/// <summary>
/// Asks the IArchiveReader handler, through ReadSpanNames, for a password for entry index. The
/// handler answers by replacing passwordHolder[0]; without a handler the holder is left unchanged.
/// </summary>
public void RequestPassword(int index, string[] passwordHolder)
{
if (eventHandler != null && eventHandler is IArchiveReader)
{
((IArchiveReader)eventHandler).ReadSpanNames(index, passwordHolder);
}

}

/// <summary>
/// SaveStateNew makes ValidateEntries build a new writer, while SaveStateContinue makes it reuse
/// the open one.
/// </summary>
private static int SaveStateNew = 0;

private static int SaveStateContinue = 1;

}

}
