/*
 * Compresses one input into a gzip archive, appends a gzip member to an existing archive, or
 * extracts the members of a gzip archive, and hands both directions to LzwCodec when the method is
 * ModeLzw. Compression and Append read from sourceStream or the file localFileName and write
 * through a GZipOutputStream. Extraction lazily opens one GZipDecodingStream (gzipInput), which
 * PrepareStream, ExtractEntry, Skip and OpenRecordFile share. For each member PrepareStream reads
 * the header first and sets headerRead and the names; ExtractEntry then writes the member and
 * clears headerRead so the next header can be read.
 */
using System;
using System.IO;
using System.Text;

namespace Ixvazo
{
    /// <summary>
    /// Serves as the IChunkSink given to GZipOutputStream when streamEnabled is on, so compressed
    /// chunks come back through WriteChunk.
    /// </summary>
    internal sealed class FileCompressor : ArchiveComponentBase, IChunkSink
    {
        /// <summary>
        /// Values accepted by SetMode: ModeDefault selects the gzip streams and ModeLzw the
        /// LzwCodec path in compression, extraction and PrepareStream.
        /// </summary>
        internal const int ModeDefault = 0;
        internal const int ModeLzw = 1;

        /// <summary>
        /// Zero-based index of the gzip member being extracted. OpenInput resets it and
        /// ExtractEntry advances it after each member that was not aborted. It feeds
        /// GetDefaultDestination and the trailing-data check in OpenRecordFile.
        /// </summary>
        private int fileIndex;
        /// <summary>
        /// True once the current member's header has been read, or the LZW names derived;
        /// PrepareStream does nothing while it is set.
        /// </summary>
        private bool headerRead;
        /// <summary>
        /// Decoder over the archive source, created lazily by OpenInput. It is set back to null
        /// whenever it is closed, so the next OpenInput reopens the source from the start.
        /// </summary>
        private GZipDecodingStream gzipInput;
        private int method = ModeDefault;
        /// <summary>
        /// Optional source for compression. When it is null, compression reads the file
        /// localFileName and copies that file's modification time into the header.
        /// </summary>
        private ByteStream2 sourceStream;
        /// <summary>
        /// In-memory archive for extraction, used when neither archiveStream nor archiveFileName is
        /// set; SetArchiveFile clears it.
        /// </summary>
        private byte[] archiveData;
        /// <summary>
        /// When set, a member whose header carries no name gets one from GetBackupName instead of
        /// keeping an empty compressedName.
        /// </summary>
        private bool suggestCompressedName;
        /// <summary>
        /// Modification time taken from the last member header read, as returned by
        /// LastModifiedMillis.
        /// </summary>
        private long lastModified;

        /// <summary>
        /// Directory put in front of every extracted file name. SetPrefixPath makes a non-empty
        /// value end in a separator, so plain concatenation forms the path.
        /// </summary>
        protected internal string prefixPath = "";

        /// <summary>
        /// Bytes last passed to SetInputData, returned by IsLegacyPlatformSecurity.
        /// </summary>
        private byte[] sourceData = SecurityProvider.EmptyBytes;
        private string fileComment = "";
        /// <summary>
        /// Name stored in or read from the gzip header, whereas localFileName is the file on disk
        /// that is compressed or written during extraction.
        /// </summary>
        private string compressedName = "";
        private string localFileName = "";

        /// <summary>
        /// n goes to the base constructor; f becomes the event handler only when it is an
        /// ArchiveFileStream.
        /// </summary>
        public FileCompressor(object f, object n) : base(n)
        {
            if (f is ArchiveFileStream)
            {
                eventHandler = (ArchiveFileStream)f;
            }
        }

        /// <summary>
        /// Sink callback from GZipOutputStream: reports t bytes of output data together with the
        /// running input count. It replaces the per-read progress call that compression makes when
        /// streamEnabled is off.
        /// </summary>
        public void WriteChunk(byte[] f, int n, int t)
        {
            ReportProgress(f, t, archiveFileName, bytesProcessed);
        }

        public string GetSyncLock()
        {
            return compressedName;
        }

        /// <summary>
        /// Sets compressedName after converting separators and is refused while GetConfiguration
        /// reports the component busy. An empty value lets compression fall back to GetBackupName.
        /// </summary>
        public void SetHashAlgorithm(string f)
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            compressedName = ToArchiveSeparators(f);
        }

        public string GetFileName()
        {
            return localFileName;
        }

        /// <summary>
        /// Sets localFileName. This setter is refused only while operationState is 2, the value
        /// compression and Append hold while running.
        /// </summary>
        public void SetThreadCulture(string f)
        {
            if (operationState == 2)
            {
                ThrowError(125, "Component is busy.");
            }

            localFileName = ToNativeSeparators(f);
        }

        /// <summary>
        /// Reported as the FileDecompressedSize property. After a header is read it returns the
        /// decoder's GetExpectedCrc value. Before that it falls back to the size of the file named
        /// localFileName, or -1 when that file does not exist.
        /// </summary>
        public long IsStreamEnabled()
        {
            if (headerRead)
            {
                return gzipInput.GetExpectedCrc();
            }

            var file = new FilePath(GetFileName());
            if (file.Exists())
            {
                return file.SizeInBytes;
            }

            return -1L;
        }

        /// <summary>
        /// Returns the compression method, ModeDefault or ModeLzw.
        /// </summary>
        public int GetLastError()
        {
            return method;
        }

        /// <summary>
        /// Any value other than the two mode constants is ignored and the current method kept.
        /// </summary>
        public void SetMode(int f)
        {
            if (f == ModeLzw || f == ModeDefault)
            {
                method = f;
            }
        }

        /// <summary>
        /// Makes the byte array the compression source by wrapping it in a ByteArrayDataSource,
        /// which replaces sourceStream. The array itself is kept for IsLegacyPlatformSecurity.
        /// </summary>
        public void SetInputData(byte[] f)
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            GetCharsetModeValue();
            ByteStream2 stream = new ByteArrayDataSource(f);
            sourceData = f;
            SetInputStream(stream);
        }

        /// <summary>
        /// Does not return null: when no array is set, the shared empty array comes back.
        /// </summary>
        public byte[] IsLegacyPlatformSecurity()
        {
            if (sourceData == null)
            {
                return SecurityProvider.EmptyBytes;
            }

            return sourceData;
        }

        /// <summary>
        /// Creates gzipInput on first use from archiveStream, else the file archiveFileName, else a
        /// non-empty archiveData; with none of these gzipInput stays null. Whenever gzipInput was
        /// null on entry, fileIndex and headerRead are reset, even if no source was found.
        /// </summary>
        private void OpenInput()
        {
            if (gzipInput == null)
            {
                try
                {
                    if (archiveStream != null)
                    {
                        gzipInput = new GZipDecodingStream(archiveStream);
                        // For a caller-supplied stream, closeStreamAfterExtract is passed to the
                        // decoder through SetStopOnEmpty.
                        gzipInput.SetStopOnEmpty(closeStreamAfterExtract);
                    }
                    else if (archiveFileName.Length > 0)
                    {
                        gzipInput = new GZipDecodingStream(new FileInputStream(archiveFileName));
                    }
                    else if (archiveData != null && archiveData.Length != 0)
                    {
                        gzipInput = new GZipDecodingStream(new ByteArrayDataSource(archiveData));
                    }
                }
                catch (IOException e)
                {
                    // A half-built decoder is closed before the IOException is rethrown wrapped in
                    // PgpException. A failure while closing is dropped so the original error
                    // surfaces.
                    try
                    {
                        gzipInput?.Close();
                    }
                    catch (IOException)
                    {
                    }

                    throw new PgpException(e);
                }

                fileIndex = 0;
                headerRead = false;
            }
        }

        /// <summary>
        /// Tells whether another gzip member can be read. It opens the input if needed, treats an
        /// open failure as no data, and requires a decoder that is open and has data left.
        /// OpenRecordFile loops on it.
        /// </summary>
        public bool GetActiveThread()
        {
            try
            {
                OpenInput();
            }
            catch (PgpException)
            {
            }

            return gzipInput != null && !gzipInput.IsClosed() && gzipInput.HasMoreData();
        }

        /// <summary>
        /// Handles writetoprogressevent, FileComment, FileDecompressedSize (read only) and
        /// SuggestCompressedName. A property without a value is a read and returns the current
        /// value as a string; one with a value is a write and returns an empty string. Other names,
        /// and a write to FileDecompressedSize, go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            if (property.IsNamed("writetoprogressevent"))
            {
                if (property.IsValueless())
                {
                    return base.IsStreamEnabled().ToString();
                }

                base.SetStreamEnabled(property.GetBooleanValue());
            }
            else if (property.IsNamed("FileComment"))
            {
                if (property.IsValueless())
                {
                    return fileComment;
                }

                fileComment = property.GetRawValue();
            }
            else if (property.IsNamed("FileDecompressedSize") && property.IsValueless())
            {
                return IsStreamEnabled().ToString();
            }
            else if (property.IsNamed("SuggestCompressedName"))
            {
                if (property.IsValueless())
                {
                    return suggestCompressedName.ToString();
                }

                suggestCompressedName = property.GetBooleanValue();
            }
            else
            {
                return base.ApplyConfigProperty(property);
            }

            return "";
        }

        /// <summary>
        /// Changing the archive file drops any in-memory archive and closes the current decoder, so
        /// extraction reopens from the new source. gzipInput is cleared even when closing fails,
        /// and that failure is rethrown as PgpException.
        /// </summary>
        public override void SetArchiveFile(string f)
        {
            base.SetArchiveFile(f);

            archiveData = null;

            if (gzipInput != null)
            {
                try
                {
                    gzipInput.Close();
                }
                catch (IOException e)
                {
                    throw new PgpException(e);
                }
                finally
                {
                    gzipInput = null;
                }
            }
        }

        /// <summary>
        /// Selects an in-memory archive and clears archiveFileName. OpenInput still prefers
        /// archiveStream when one is set.
        /// </summary>
        public void SetInputBuffer(byte[] f)
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            GetCharsetModeValue();

            archiveData = f;
            archiveFileName = "";
        }

        /// <summary>
        /// Example: "out" becomes "out" plus PathSeparator, while "out/" and "" stay as they are
        /// after separator conversion. The test looks at the unconverted argument.
        /// </summary>
        public void SetPrefixPath(string f)
        {
            prefixPath = ToNativeSeparators(f);
            if (!f.Equals("") && !IsDirectoryPath(f))
            {
                prefixPath += ArchiveComponentBase.PathSeparator.ToString();
            }
        }

        public string GetDelay()
        {
            return prefixPath;
        }

        /// <summary>
        /// Either slash counts as a trailing separator; an empty string is not a directory path.
        /// </summary>
        protected internal bool IsDirectoryPath(string f)
        {
            if (f.Length == 0)
            {
                return false;
            }

            char lastchar = f[f.Length - 1];
            return lastchar == '/' || lastchar == '\\';
        }

        /// <summary>
        /// Converts lastModified, the header time of the last member read, through
        /// TimeConverter.FromUnixMillis.
        /// </summary>
        public long GetArchiveSize()
        {
            return TimeConverter.FromUnixMillis(lastModified);
        }

        public void SetInputStream(ByteStream2 f)
        {
            sourceStream = f;
        }

        /// <summary>
        /// archiveStream is the compressed side read by OpenInput, whereas outputStream, set by
        /// SetTargetStream, is the destination for compression.
        /// </summary>
        public void SetOutputStream(ByteStream2 f)
        {
            archiveStream = f;
        }

        public void SetTargetStream(ByteStream2 f)
        {
            outputStream = f;
        }

        /// <summary>
        /// Compresses sourceStream, or the file localFileName, into outputStream or the file
        /// archiveFileName as one gzip member. The LZW method is handed to CompressLzw before the
        /// busy check.
        /// </summary>
        public void GetAbsoluteTimeout()
        {
            if (method == ModeLzw)
            {
                CompressLzw();
                return;
            }

            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            // streamIn is the compressed destination despite its name, and @in is the uncompressed
            // source.
            var streamIn = outputStream;
            GZipOutputStream gzipOut = null;
            var @in = sourceStream;
            try
            {
                // When the base class's PrepareOutput returns false, the method returns without
                // opening anything here.
                var isPrepared = PrepareOutput();
                if (!isPrepared)
                {
                    return;
                }

                // Matching absolute paths for the archive and the source file are rejected with
                // error 112. With a source stream the source path is empty, so this check does not
                // match.
                if (!archiveFileName.Equals(""))
                {
                    string archiveCanonicalPath = new FilePath(archiveFileName).GetAbsolutePath();
                    string sourceCanonicalPath = @in == null ? new FilePath(localFileName).GetAbsolutePath() : "";
                    if (archiveCanonicalPath.Equals(sourceCanonicalPath))
                    {
                        ThrowError(112, "File cannot be compressed to itself.");
                    }
                }

                // The one-element array lets the OperationStarting handler cancel. A cancelled
                // call returns before any stream is opened here.
                var downloadCancelled = new bool[1];
                RaiseOperationStarting(0, downloadCancelled);

                if (downloadCancelled[0])
                {
                    return;
                }

                // totalSize is the uncompressed size used for progress. When the source stream's
                // op() throws, progress runs against 0.
                if (@in == null)
                {
                    totalSize = new FilePath(localFileName).SizeInBytes;
                }
                else
                {
                    try
                    {
                        totalSize = @in.op();
                    }
                    catch (Exception)
                    {
                        totalSize = 0L;
                    }
                }

                // State 2 marks compression in progress; SetThreadCulture refuses changes while it
                // holds. The finally block sets it back to 1.
                operationState = 2;
                // Without a target stream the archive file is opened here. Later that stream is
                // passed to ou whatever closeStreamAfterCompress says.
                if (streamIn == null)
                {
                    streamIn = archiveFileName.Equals("") ? null : new FileOutputStream(archiveFileName);
                }

                // With streamEnabled this object is the chunk sink, so compressed data is reported
                // through WriteChunk; otherwise the loop below reports only counts.
                gzipOut = new GZipOutputStream(streamIn, textEncoding, streamEnabled ? this : null);

                if (@in == null)
                {
                    @in = new FileInputStream(localFileName);
                }

                // An unset header name is filled from GetBackupName and stays in compressedName
                // afterwards.
                if (compressedName.Equals(""))
                {
                    compressedName = GetBackupName();
                }

                gzipOut.SetComment(fileComment);
                gzipOut.SetFileName(compressedName);
                // Only a file source has a modification time to copy; with a stream source the
                // header time is left to GZipOutputStream.
                if (sourceStream == null)
                {
                    gzipOut.SetModificationTime(new FilePath(localFileName).LastModified());
                }

                gzipOut.SetLevel(compressionLevel);

                var s = new byte[ArchiveComponentBase.BufferSize2];
                while (true)
                {
                    // Reading stops at end of input or once abortRequested is set, which can leave
                    // a partial member. WaitForTimeout(0) runs after every chunk.
                    var read = @in.Read(s, 0, ArchiveComponentBase.BufferSize2);
                    if (read <= 0 || abortRequested)
                    {
                        break;
                    }

                    bytesProcessed += read;

                    if (!streamEnabled)
                    {
                        ReportProgress(null, 0, archiveFileName, bytesProcessed);
                    }

                    gzipOut.Write(s, 0, read);
                    WaitForTimeout(0);
                }

                @in.ou();
                gzipOut.Close();

                // A destination the caller supplied is left open for the caller unless
                // closeStreamAfterCompress is set.
                if (outputStream == null || closeStreamAfterCompress)
                {
                    streamIn.ou();
                }

                // On abort with deleteOnAbort the partial archive file is deleted and the abort
                // flag cleared, so the next operation starts normally.
                if (abortRequested && deleteOnAbort)
                {
                    new FilePath(archiveFileName).Delete();
                    abortRequested = false;
                }

                operationState = 1;

                RaiseOperationEnded(0);
                WaitForTimeout(0);
            }
            catch (Exception e)
            {
                // On failure every stream that may be open, including a leftover extraction
                // decoder, is passed to ou or Close with errors ignored. HandleException then gets
                // the original exception.
                try
                {
                    @in?.ou();
                    gzipOut?.Close();
                    streamIn?.ou();
                    gzipInput?.Close();
                }
                catch (Exception)
                {
                }

                HandleException(e);
            }
            finally
            {
                operationState = 1;
            }
        }

        /// <summary>
        /// LZW counterpart of the gzip path. It opens the destination (outputStream or
        /// archiveFileName) and the source (sourceStream or localFileName); each open failure
        /// becomes a PgpException with its own code. All bytes then stream through
        /// LzwCodec.CompressStream with eventHandler for progress. It neither checks nor changes
        /// operationState.
        /// </summary>
        private void CompressLzw()
        {
            var streamIn = outputStream;

            if (streamIn == null)
            {
                try
                {
                    streamIn = new FileOutputStream(archiveFileName);
                }
                catch (IOException)
                {
                    throw new PgpException(112, "Unable to write to specified archive file.");
                }
            }

            var streamOut = sourceStream;

            if (streamOut == null)
            {
                try
                {
                    streamOut = new FileInputStream(localFileName);
                }
                catch (IOException)
                {
                    var sb = new StringBuilder("File ");
                    sb.Append(localFileName);
                    sb.Append(" not found.");
                    throw new PgpException(111, sb.ToString());
                }
            }

            try
            {
                try
                {
                    // totalSize is the percentage base inside CompressStream; a value of 0 there
                    // keeps the percentage at 0.
                    totalSize = streamOut.op();
                }
                catch (Exception)
                {
                    totalSize = 0L;
                }

                LzwCodec.CompressStream(streamOut, streamIn, eventHandler, totalSize);
            }
            catch (IOException ex)
            {
                // Codec I/O failures become error 150 carrying the original message.
                throw new PgpException(150, ex.Message);
            }
            finally
            {
                // Both streams are passed to ou here even when they came from the caller.
                try
                {
                    streamIn?.ou();

                    streamOut?.ou();
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Extracts every member of a gzip archive, or the single LZW stream. Each loop pass reads
        /// the next header and writes that member until GetActiveThread reports no more data.
        /// </summary>
        public void OpenRecordFile()
        {
            ThrowPendingErrors();

            if (method == ModeLzw)
            {
                decompressUncompressedFile();
                return;
            }

            OpenInput();
            ThrowPendingErrors();

            try
            {
                while (GetActiveThread())
                {
                    PrepareStream();
                    ExtractEntry();
                }
            }
            catch (PgpException e)
            {
                // Error 102 after at least one member was extracted is reported through
                // ReportFileIssue with code 154 as trailing data, instead of failing the call. The
                // same error before any member was extracted, and any other error, is rethrown.
                if (fileIndex > 0 && e.GetErrorCode() == 102)
                {
                    ReportFileIssue("Trailing garbage data detected.", 154, fileIndex, "");
                }
                else
                {
                    throw;
                }
            }

            // The decoder is closed and dropped either way, so a later call reopens the archive
            // from the start.
            try
            {
                gzipInput?.Close();
            }
            catch (IOException)
            {
            }
            gzipInput = null;
        }

        /// <summary>
        /// Extracts the current gzip member to prefixPath plus localFileName, reading its header
        /// first if PrepareStream has not. On success fileIndex advances and headerRead is cleared,
        /// so the decoder is ready for the next member.
        /// </summary>
        public void ExtractEntry()
        {
            abortRequested = false;

            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            if (archiveStream == null && archiveFileName.Equals(""))
            {
                if (archiveData == null || archiveData.Length == 0)
                {
                    ThrowError(119, "A valid archive stream or filename must be specified.");
                }
            }

            if (method == ModeLzw)
            {
                decompressUncompressedFile();
                return;
            }

            try
            {
                bytesProcessed = 0L;
                // Progress is measured against the archive file's size rather than the
                // uncompressed size.
                totalSize = new FilePath(archiveFileName).SizeInBytes;
                OpenInput();

                PrepareStream();

                // State 3 marks extraction; the finally block sets state 0.
                operationState = 3;

                var downloadCancelled = new bool[1];
                RaiseOperationStarting(fileIndex, downloadCancelled);

                // A cancelled member, or one for which CopyEntryData returns false, is still read
                // through by Skip so the decoder moves past it.
                if (downloadCancelled[0])
                {
                    Skip(gzipInput, 0);
                }
                else
                {
                    if (!prefixPath.Equals(""))
                    {
                        new FilePath(prefixPath).CreateDirectories();
                    }

                    string filename = prefixPath.Length > 0 ? prefixPath + localFileName : localFileName;
                    if (!CopyEntryData(filename, compressedName, gzipInput, gzipInput.LastModifiedMillis(), 0, false))
                    {
                        Skip(gzipInput, 0);
                    }
                }

                // After an abort the member-end handling and the index increment are skipped, but
                // headerRead is still cleared below.
                if (!abortRequested)
                {
                    // OnStreamEnd and Reset finish this member inside the decoder before the ended
                    // event reports its index; fileIndex is incremented after being passed.
                    gzipInput.OnStreamEnd();
                    gzipInput.Reset();

                    RaiseOperationEnded(fileIndex++);
                    WaitForTimeout(0);
                }

                operationState = 1;

                headerRead = false;
            }
            catch (Exception e)
            {
                try
                {
                    gzipInput?.Close();
                }
                catch (Exception)
                {
                }

                HandleException(e);
            }
            finally
            {
                operationState = 0;
            }
        }

        /// <summary>
        /// Drains the rest of the current member from aIn and stops early on abort. aIn must be a
        /// GZipDecodingStream because of the cast, and bytesProcessed is updated from its
        /// NextCount.
        /// </summary>
        private void Skip(ByteStream2 aIn, int length)
        {
            var s = new byte[ArchiveComponentBase.BufferSize2];
            while (aIn.Read(s, 0, s.Length) > 0 && !abortRequested)
            {
                bytesProcessed = ((GZipDecodingStream)aIn).NextCount();
                WaitForTimeout(0);
            }
        }

        /// <summary>
        /// Reads the header of the next member once per member and derives the names used for
        /// extraction. For LZW there is no header, so the names come from the archive file name.
        /// </summary>
        public void PrepareStream()
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            if (archiveStream == null && archiveFileName.Equals(""))
            {
                if (archiveData == null || archiveData.Length == 0)
                {
                    ThrowError(119, "A valid archive filename must be specified.");
                }
            }

            try
            {
                if (!headerRead)
                {
                    if (method == ModeLzw)
                    {
                        // Example: "data.txt.Z" gives "data.txt", "data.bin" gives
                        // "data.bin.uncompressed", and an in-memory archive gives
                        // "temp.uncompressed". With only a stream as source it returns without
                        // setting headerRead.
                        var backupName = "";
                        if (archiveFileName.Equals(""))
                        {
                            if (archiveData == null || archiveData.Length == 0)
                            {
                                return;
                            }

                            backupName = "temp.uncompressed";
                        }
                        else
                        {
                            backupName = GetFileNameOnly(archiveFileName);

                            if (backupName.EndsWith(".Z", StringComparison.Ordinal))
                            {
                                backupName = backupName.Substring(0, backupName.LastIndexOf(".Z", StringComparison.Ordinal));
                            }
                            else
                            {
                                backupName += ".uncompressed";
                            }
                        }

                        // The same name goes to compressedName and localFileName, so the output
                        // file is the derived name under prefixPath.
                        compressedName = backupName;

                        localFileName = backupName;
                        headerRead = true;
                        return;
                    }

                    OpenInput();

                    // With no data left the names are kept, but headerRead is still set below.
                    if (GetActiveThread())
                    {
                        gzipInput.ReadHeader(textEncoding);
                        gzipInput.ReadExpectedCrc();
                        fileComment = gzipInput.GetComment();
                        compressedName = gzipInput.GetFileName();

                        // A nameless member gets a GetBackupName name only when
                        // suggestCompressedName is on; localFileName then follows from
                        // GetDefaultDestination.
                        if (StringHelper.IsEmpty(compressedName) && suggestCompressedName)
                        {
                            compressedName = GetBackupName();
                        }

                        localFileName = GetDefaultDestination();

                        lastModified = gzipInput.LastModifiedMillis();
                    }

                    headerRead = true;
                }
            }
            catch (IOException e)
            {
                // An unreadable header discards the decoder so the next attempt reopens the
                // source, and the IOException is rethrown wrapped.
                try
                {
                    gzipInput?.Close();
                }
                catch (IOException)
                {
                }

                gzipInput = null;

                throw new PgpException(e);
            }
        }

        /// <summary>
        /// Returns the component to its initial settings. SetArchiveFile("") also closes any open
        /// decoder and drops archiveData, and the method goes back to ModeDefault.
        /// </summary>
        public void Reset()
        {
            SetArchiveFile("");

            SetOverwriteAll(false);
            base.SetStreamEnabled(false);
            SetPrefixPath("");
            ParseLong("");
            abortRequested = false;
            method = 0;

            sourceStream = null;
            archiveData = null;
            sourceData = SecurityProvider.EmptyBytes;
            fileComment = "";
            localFileName = "";
            compressedName = "";
            lastModified = 0L;

            headerRead = false;
        }

        /// <summary>
        /// Name stored in the gzip header when compressing: localFileName if set, else the archive
        /// name without a ".gz" suffix, else the archive name plus ".zipped", passed through
        /// GetFileNameOnly. Example: "logs.GZ" gives "logs", but "a.gz" fails the length test and
        /// gives "a.gz.zipped".
        /// </summary>
        private string GetBackupName()
        {
            var name = archiveFileName + ".zipped";
            if (!localFileName.Equals(""))
            {
                name = localFileName;
            }
            else if (archiveFileName.Length > 4 && archiveFileName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".gz", StringComparison.Ordinal))
            {
                name = archiveFileName.Substring(0, archiveFileName.Length - 3);
            }

            return GetFileNameOnly(name);
        }

        /// <summary>
        /// Output name for an extracted member. A header name wins; otherwise the ".gz" suffix is
        /// dropped and later members get their index appended. Example: for "logs.gz", member 0
        /// gives "logs" and member 2 gives "logs.2"; for "data.bin", member 0 gives
        /// "data.bin.0.unzipped".
        /// </summary>
        private string GetDefaultDestination()
        {
            var name = archiveFileName + "." + fileIndex.ToString() + ".unzipped";
            if (!compressedName.Equals(""))
            {
                name = compressedName;
            }
            else if (archiveFileName.Length > 4 && archiveFileName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".gz", StringComparison.Ordinal))
            {
                name = archiveFileName.Substring(0, archiveFileName.Length - 3) + (fileIndex > 0 ? "." + fileIndex.ToString() : "");
            }

            name = GetFileNameOnly(name);

            return name;
        }

        /// <summary>
        /// Decompresses the LZW stream from archiveStream, the file archiveFileName or archiveData,
        /// in that order, to prefixPath plus localFileName. PrepareStream runs first when
        /// operationState is not 1, to derive localFileName.
        /// </summary>
        private void decompressUncompressedFile()
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            if (archiveFileName.Equals(""))
            {
                if (archiveData == null || archiveData.Length == 0)
                {
                    ThrowError(119, "A valid archive filename must be specified.");
                }
            }

            if (operationState != 1)
            {
                PrepareStream();
            }

            ByteStream2 inStream = null;
            ByteStream2 outStream = null;
            var closeIn = true;

            try
            {
                // A caller-supplied stream is passed to ou afterwards only if
                // closeStreamAfterExtract is set, whereas streams opened here always are.
                if (archiveStream != null)
                {
                    inStream = archiveStream;
                    closeIn = closeStreamAfterExtract;
                }
                else if (!archiveFileName.Equals(""))
                {
                    inStream = new FileInputStream(archiveFileName);
                }
                else
                {
                    inStream = new ByteArrayDataSource(archiveData);
                }

                outStream = new FileOutputStream(prefixPath + localFileName);
            }
            catch (IOException)
            {
                // Any failure opening either side, including the output file, is reported as error
                // 119 naming the archive.
                var message = "Archive file ";
                throw new PgpException(119, message + archiveFileName + " was not found.");
            }

            try
            {
                try
                {
                    totalSize = inStream.op();
                }
                catch (Exception)
                {
                    totalSize = 0L;
                }

                LzwCodec.DecompressStream(inStream, outStream, eventHandler, totalSize);
            }
            catch (IOException ex)
            {
                throw new PgpException(ex);
            }
            finally
            {
                try
                {
                    if (closeIn && inStream != null)
                    {
                        inStream.ou();
                    }

                    outStream?.ou();
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Adds one more gzip member at the end of the archive file, or creates the file. Only the
        /// gzip method and file archives are accepted, and the OperationStarting handler can cancel
        /// before anything is opened.
        /// </summary>
        public void Append()
        {
            if (method == ModeLzw)
            {
                throw new PgpException(SecurityProvider.PlatformUnavailableError, "Append is not supported by the UnixCompress compression method.");
            }

            if (archiveData != null && archiveData.Length != 0)
            {
                ThrowError(121, "Append not supported for in-memory archives.");
            }

            if (archiveFileName.Length == 0)
            {
                ThrowError(119, "A valid archive filename must be specified.");
            }

            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            var somethingIsWrong = new bool[1];
            RaiseOperationStarting(0, somethingIsWrong);
            if (somethingIsWrong[0])
            {
                return;
            }

            ByteStream2 archiveOut = null;
            GZipOutputStream gzipOut = null;
            var @in = sourceStream;
            try
            {
                bytesProcessed = 0L;

                if (!archiveFileName.Equals(""))
                {
                    string archiveCanonicalPath = new FilePath(archiveFileName).GetAbsolutePath();
                    string sourceCanonicalPath = @in == null ? new FilePath(localFileName).GetAbsolutePath() : "";
                    if (archiveCanonicalPath.Equals(sourceCanonicalPath))
                    {
                        ThrowError(112, "File cannot be compressed to itself.");
                    }
                }

                if (@in == null)
                {
                    totalSize = new FilePath(localFileName).SizeInBytes;
                }
                else
                {
                    try
                    {
                        totalSize = @in.op();
                    }
                    catch (Exception)
                    {
                        totalSize = 0L;
                    }
                }

                operationState = 2;

                // The archive's existence and length are captured before it is opened, so an abort
                // can restore the earlier size. Example: a 1000-byte archive aborted mid-append is
                // cut back to 1000 bytes.
                var archiveFile = new FilePath(archiveFileName);
                var archiveExisted = archiveFile.Exists();
                var archiveLength = archiveExisted ? archiveFile.SizeInBytes : 0L;

                archiveOut = archiveFileName.Equals("") ? null : new FileOutputStream(archiveFileName, true);

                gzipOut = new GZipOutputStream(archiveOut, textEncoding, streamEnabled ? this : null);

                if (@in == null)
                {
                    @in = new FileInputStream(localFileName);
                }

                if (compressedName.Equals(""))
                {
                    compressedName = GetBackupName();
                }

                gzipOut.SetComment(fileComment);
                gzipOut.SetFileName(compressedName);

                if (sourceStream == null)
                {
                    gzipOut.SetModificationTime(new FilePath(localFileName).LastModified());
                }

                gzipOut.SetLevel(compressionLevel);

                var s = new byte[ArchiveComponentBase.BufferSize2];
                while (true)
                {
                    int read = @in.Read(s, 0, ArchiveComponentBase.BufferSize2);
                    if (read <= 0 || abortRequested)
                    {
                        break;
                    }

                    bytesProcessed += read;

                    if (!streamEnabled)
                    {
                        ReportProgress(null, 0, archiveFileName, bytesProcessed);
                    }

                    gzipOut.Write(s, 0, read);
                    WaitForTimeout(0);
                }

                @in.ou();
                gzipOut.Close();
                // archiveFileName is known to be non-empty here, so archiveOut is not null.
                archiveOut.ou();

                // Only the partial new member is removed; earlier members are kept.
                if (abortRequested && deleteOnAbort)
                {
                    if (archiveExisted)
                    {
                        using (var truncate = new System.IO.FileStream(archiveFileName, System.IO.FileMode.Open, System.IO.FileAccess.Write))
                        {
                            truncate.SetLength(archiveLength);
                        }
                    }
                    else
                    {
                        new FilePath(archiveFileName).Delete();
                    }

                    abortRequested = false;
                }

                operationState = 1;

                RaiseOperationEnded(0);
            }
            catch (Exception e)
            {
                try
                {
                    @in?.ou();
                    gzipOut?.Close();
                    archiveOut?.ou();
                    gzipInput?.Close();
                }
                catch (Exception)
                {
                }

                HandleException(e);
            }
            finally
            {
                operationState = 1;
            }
        }

        /// <summary>
        /// Closes and forgets the extraction decoder. gzipInput is null afterwards even when Close
        /// throws, and that failure is rethrown as PgpException.
        /// </summary>
        protected internal override void CloseArchive()
        {
            try
            {
                gzipInput?.Close();
            }
            catch (Exception e)
            {
                throw new PgpException(e);
            }
            finally
            {
                gzipInput = null;
            }
        }
    }
}
