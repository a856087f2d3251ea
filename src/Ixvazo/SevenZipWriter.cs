/*
 * Builds an archive. WriteSignature reserves a 32-byte prefix, and packed folder data follows
 * through PackFolder, AddEntry or direct WriteOutput calls. WriteFinalHeader then serialises
 * fileList, folderList and packSizeList into a header appended at the end, and fills the prefix's
 * start header with that header's offset, size and CRC. All header bytes are first collected in
 * the header memory buffer by WriteByte, WriteNumber and the vector helpers, so WriteFinalHeader
 * must run before GetStartHeader. The header itself can be encoded with the LzmaEncoder, and
 * optionally an AesCoder, leaving a short header that points to it.
 */
namespace Ixvazo
{

    using System;
    using System.IO;
    using System.Text;

    internal sealed class SevenZipWriter
    {
        /// <summary>
        /// Filled directly by ExtractJob as well as by AddEntry and PackFolder. A folder's
        /// FileIndices point into fileList.
        /// </summary>
        internal FileItemList fileList = new FileItemList();
        internal FolderList folderList = new FolderList();
        /// <summary>
        /// Pack streams in write order. Their sizes add up to the header offset.
        /// </summary>
        internal StreamList packSizeList = new StreamList();
        public SevenZipWriter(FileAccessor file, IStreamSource handler, string path)
        {
            outputFile = file;
            useStream = false;
            callback = handler;
            workPath = path;
            return;
        }

        public SevenZipWriter(ByteStream2 stream, IStreamSource handler, string path)
        {
            outputStream = stream;
            useStream = true;
            callback = handler;
            workPath = path;
            return;
        }

        /// <summary>
        /// With no stream, WriteOutput writes nothing but still reports each chunk to the callback,
        /// and the start header is built but not written anywhere.
        /// </summary>
        public SevenZipWriter(IStreamSource handler, string path)
        {
            outputStream = null;
            useStream = true;
            callback = handler;
            workPath = path;
            return;
        }

        public bool IsStreamOutput()
        {
            return (useStream);
        }

        /// <summary>
        /// Writes the full header, optionally encodes it, and finally points the start header at
        /// whichever header ends up last.
        /// </summary>
        public void WriteFinalHeader(bool compressHeader, bool encryptHeader, string password)
        {
            MemoryOutputStream buffer = new MemoryOutputStream();
            UseHeaderBuffer(buffer);
            bool packHeader = false;
            // A single-file header stays plain unless encryption is asked for. For example,
            // compressHeader with one file leaves packHeader false.
            if (compressHeader && fileList.GetCount() > 1)
            {
                packHeader = true;
            }
            if (encryptHeader)
            {
                packHeader = true;
            }
            // Returns the sum of all pack sizes, which serves as the header's offset after the
            // 32-byte prefix.
            nextHeaderOffset = WriteHeader(fileList, folderList, packSizeList);
            this.nextHeaderSize = 0;
            this.nextHeaderCrc = 0;
            if (packHeader)
            {
                byte[] plainHeader = header.ToByteArray();
                header.Clear();
                StreamList packSizes = new StreamList();
                FolderList folders = new FolderList();
                CoderMethodList coders = new CoderMethodList();
                if (compressHeader | encryptHeader)
                {
                    coders.AddItem(new LzmaEncoder());
                    if (encryptHeader)
                    {
                        // Without a non-empty password, an encrypted header gets only the
                        // LzmaEncoder.
                        if (password != null && password.Length > 0)
                        {
                            AesCoder cipher = new AesCoder(true);
                            cipher.SetPassword(password);
                            try
                            {
                                cipher.OutStreamCount();
                            }
                            catch (CryptoException2 ex)
                            {
                                throw new PgpException(ex);
                            }
                            coders.AddItem(cipher);
                        }
                    }
                }
                // Encodes the plain header into the header buffer and reports the resulting folder
                // and pack streams.
                EncodeHeader(plainHeader, packSizes, folders, coders);
                if (folders.GetCount() == 0)
                {
                    throw new PgpException("encode header error");
                }
                // The encoded header is written out as pack data right after the folders' packed
                // streams. The buffer is then reused for the short header that describes it.
                byte[] packed = header.ToByteArray();
                this.WriteOutput(packed, 0, packed.Length, true);
                header.Clear();
                WriteByte(23);
                // The encoded header's pack info uses the old nextHeaderOffset as its start. The
                // loop below then moves nextHeaderOffset past it, so the start header points at
                // this short header. For example, 1000 bytes of pack data plus a 300-byte encoded
                // header put the short header at 1300.
                WritePackInfo(nextHeaderOffset, packSizes);
                this.WriteFolders(folders);
                WriteByte(0);
                for (int i = 0; i < packSizes.GetCount(); i++)
                {
                    nextHeaderOffset += packSizes.Get(i).Size;
                }
            }
            byte[] data;
            data = header.ToByteArray();
            this.WriteOutput(data, 0, data.Length, true);
            // Size and CRC cover only the header that was written last.
            this.nextHeaderSize = data.Length;
            this.nextHeaderCrc = ComputeCrc(data, 0, data.Length);
            // Fills the 24 bytes reserved by WriteSignature when the output can seek.
            WriteStartHeader(nextHeaderOffset, this.nextHeaderSize, this.nextHeaderCrc);
            return;
        }

        /// <summary>
        /// Each call uses a fresh FolderCodec: the temp path is set first, ReleaseResources runs
        /// before Encode, and Reset runs after it.
        /// </summary>
        public static void EncodeFolder(Folder folder, IReadableStream source, string path, IWritableStream target)
        {
            FolderCodec encoder = new FolderCodec();
            encoder.SetTempPath(path);
            encoder.ReleaseResources();
            encoder.Encode(folder, source, target);
            encoder.Reset();
            return;
        }

        /// <summary>
        /// The handler given here goes to the chunk stream, and ExtractJob passes null. The folder
        /// and its streams are registered only after encoding and flushing. The return value is the
        /// chunk stream's GetReadPosition().
        /// </summary>
        public long PackFolder(Folder folder, IReadableStream source, string path, IStreamSource handler)
        {
            BufferedChunkStream output = null;
            if (IsStreamOutput())
            {
                output = new BufferedChunkStream(outputStream, handler);
            }
            else
            {
                output = new BufferedChunkStream(outputFile, handler);
            }
            EncodeFolder(folder, source, path, (IWritableStream)output);
            output.Flush();
            folderList.Add(folder);
            packSizeList.AddRange(folder.Streams);
            return (output.GetReadPosition());
        }

        /// <summary>
        /// Every entry is listed, but only pending entries are packed. Each of those goes into its
        /// own one-file folder, with coders set by CoderFactory.ConfigureCoders, and is read
        /// through a BlockReadStream built on the callback. The returned position is stored in
        /// entry.Offset.
        /// </summary>
        public void AddEntry(FileEntryState entry)
        {
            int index = fileList.GetCount();
            fileList.Add(entry);
            if (!entry.IsPending())
            {
                return;
            }
            Folder folder = new Folder();
            folder.FileIndices.AddItem(index);
            CoderFactory.ConfigureCoders(entry, callback, folder);
            BlockReadStream source = new BlockReadStream(folder, fileList, callback);
            try
            {
                entry.Offset = PackFolder(folder, source, workPath, callback);
            }
            finally
            {
                source.Close();
            }
            return;
        }

        /// <summary>
        /// Writes the 6 signature bytes and 2 version bytes, then 24 zero bytes that
        /// WriteStartHeader or ExtractJob later overwrite at offset 8.
        /// </summary>
        public void WriteSignature()
        {
            byte[] version = new byte[] { 0, 3 };
            byte[] startHeader = new byte[24];
            this.WriteOutput(Signature, 0, Signature.Length, true);
            this.WriteOutput(version, 0, version.Length, true);
            this.WriteOutput(startHeader, 0, 24, true);
            return;
        }

        /// <summary>
        /// Closes whichever output the constructor chose. IOException becomes PgpException.
        /// </summary>
        public void Close()
        {
            if (useStream)
            {
                if (outputStream != null)
                {
                    try
                    {
                        outputStream.Close();
                    }
                    catch (IOException ex)
                    {
                        throw new PgpException(ex);
                    }
                }
            }
            else
            {
                try
                {
                    outputFile.Close();
                }
                catch (IOException ex)
                {
                    throw new PgpException(ex);
                }
            }
            return;
        }

        /// <summary>
        /// Resets the three lists. The header buffer and the stored offsets are untouched.
        /// </summary>
        public void ClearEntries()
        {
            fileList.Clear();
            folderList.Clear();
            packSizeList.Clear();
            return;
        }

        /// <summary>
        /// Every output write passes through here. report=true also hands the bytes to the
        /// callback, where EntrySelection's WriteChunk may throw EntryAbortException. IOException
        /// is rethrown as PgpException.
        /// </summary>
        public void WriteOutput(byte[] buffer, int offset, int count, bool report)
        {
            try
            {
                if (useStream)
                {
                    if (outputStream != null)
                    {
                        outputStream.Write(buffer, offset, count);
                    }
                }
                else
                {
                    outputFile.WriteRange(buffer, offset, count);
                }
                if (report)
                {
                    if (callback != null)
                    {
                        callback.WriteChunk(buffer, offset, count);
                    }
                }
            }
            catch (IOException ex)
            {
                throw new PgpException(ex);
            }
            return;
        }

        /// <summary>
        /// Rebuilds the same 24 bytes that WriteStartHeader writes. It needs the header buffer that
        /// WriteFinalHeader creates, so call it afterwards.
        /// </summary>
        public byte[] GetStartHeader()
        {
            return (this.BuildStartHeader(nextHeaderOffset, this.nextHeaderSize, this.nextHeaderCrc));
        }

        /// <summary>
        /// Written first by WriteSignature. Together with the 2 version bytes these make up the 8
        /// bytes before the start header.
        /// </summary>
        private byte[] Signature = new byte[] { 55, 122, 188, 175, 39, 28 };
        /// <summary>
        /// Offset, size and CRC of the last header written, kept so that GetStartHeader can rebuild
        /// the start header.
        /// </summary>
        private long nextHeaderOffset;
        private long nextHeaderSize;
        private int nextHeaderCrc;
        private FileAccessor outputFile;
        private ByteStream2 outputStream;
        private bool useStream;
        /// <summary>
        /// Target of every WriteByte and WriteNumber call. It stays null until WriteFinalHeader
        /// creates it.
        /// </summary>
        private MemoryOutputStream header;
        private IStreamSource callback;
        private string workPath;

        /// <summary>
        /// Runs the header bytes through the given coders via two TempBackedStreams, then appends
        /// the encoded bytes to the header buffer. The folder gets a CRC over the plain header and
        /// a single file index 0.
        /// </summary>
        private void EncodeHeader(byte[] data, StreamList packSizes, FolderList folders, CoderMethodList coders)
        {
            TempBackedStream source = new TempBackedStream("");
            source.Write(data, 0, data.Length);
            TempBackedStream target = new TempBackedStream("");
            Folder folder = new Folder();
            folder.Methods.AddRange(coders);
            try
            {
                EncodeFolder(folder, source, "", target);
            }
            finally
            {
                source.Close();
            }
            byte[] packed = target.GetBuffer();
            this.WriteBytes(packed, 0, packed.Length);
            folder.HasCrc = true;
            folder.Crc = ComputeCrc(data, 0, data.Length);
            folders.Add(folder);
            folder.FileIndices.AddItem(0);
            packSizes.AddRange(folder.Streams);
            return;
        }

        private void UseHeaderBuffer(MemoryOutputStream buffer)
        {
            header = buffer;
            return;
        }

        /// <summary>
        /// The result is 24 bytes: a 4-byte CRC of the next 20 bytes, then an 8-byte offset, an
        /// 8-byte size and a 4-byte header CRC, all little-endian. The fields are built first so
        /// that their CRC can be computed, and that CRC is then written ahead of them. The shared
        /// header buffer is cleared both before and after.
        /// </summary>
        private byte[] BuildStartHeader(long offset, long size, int crc)
        {
            header.Clear();
            WriteUInt64(offset);
            WriteUInt64(size);
            WriteUInt32(crc);
            byte[] fields = header.ToByteArray();
            header.Clear();
            int fieldsCrc = ComputeCrc(fields, 0, fields.Length);
            WriteUInt32(fieldsCrc);
            try
            {
                header.Write(fields);
            }
            catch (IOException)
            {
                // Falls back to 24 zero bytes, the same size as a normal result.
                return (new byte[24]);
            }
            byte[] result = header.ToByteArray();
            header.Clear();
            return (result);
        }

        /// <summary>
        /// Skips the write on an unseekable stream or on any seek failure. ExtractJob patches
        /// memory-backed output on its own.
        /// </summary>
        private void WriteStartHeader(long offset, long size, int crc)
        {
            if (useStream && outputStream != null && !outputStream.BaseStream.CanSeek)
            {
                return;
            }
            try
            {
                if (useStream)
                {
                    if (outputStream != null)
                    {
                        outputStream.BaseStream.Seek(8, SeekOrigin.Begin);
                    }
                }
                else
                {
                    outputFile.SeekTo(8L);
                }
            }
            catch (Exception)
            {
                return;
            }
            byte[] startHeader = this.BuildStartHeader(offset, size, crc);
            // Written without reporting, so the progress callback never sees the rewritten start
            // header.
            this.WriteOutput(startHeader, 0, startHeader.Length, false);
            return;
        }

        /// <summary>
        /// Returned as an int that keeps the bits of the unsigned value.
        /// </summary>
        private static int ComputeCrc(byte[] buffer, int offset, int count)
        {
            Crc32Calculator crc = new Crc32Calculator();
            crc.Update(buffer, (uint)offset, (uint)count);
            return ((int)crc.GetValue());
        }

        /// <summary>
        /// Writes the folder block when there are folders, then the per-file flag vectors, names,
        /// times and Index values into the header buffer, and returns the total pack size. With no
        /// files, nothing is written and 0 is returned.
        /// </summary>
        private long WriteHeader(FileItemList files, FolderList folders, StreamList packSizes)
        {
            if (files.GetCount() == 0)
            {
                return (0);
            }
            long total = 0;
            for (int i = 0; i < packSizes.GetCount(); i++)
            {
                total += packSizes.Get(i).Size;
            }
            long result = total;
            WriteByte(1);
            if (folders.GetCount() > 0)
            {
                WriteByte(4);
                WritePackInfo(0, packSizes);
                this.WriteFolders(folders);
                UInt64List sizes = new UInt64List();
                BoolList digestDefined = new BoolList();
                IntList digests = new IntList();
                // Collects IsLocked and Attributes for pending files only. These lists are passed
                // on as digest flags and values.
                for (int i = 0; i < files.GetCount(); i++)
                {
                    FileEntryState file = files.GetItem(i);
                    if (file.IsPending())
                    {
                        sizes.Add(file.Size);
                        digestDefined.Add(file.IsLocked);
                        digests.AddItem(file.Attributes);
                    }
                }
                this.WriteSubStreamsInfo(files, folders, digestDefined, digests);
                WriteByte(0);
            }
            if (files.GetCount() == 0)
            {
                WriteByte(0);
                return (result);
            }
            WriteByte(5);
            WriteNumber(files.GetCount());
            BoolList hasStream = new BoolList();
            int streamCount = 0;
            int index;
            // hasStream is false for pending files and true otherwise. Its bit vector, and the one
            // after it, are written only when at least one entry is true.
            for (index = 0; index < files.GetCount(); index++)
            {
                if (files.GetItem(index).IsPending())
                {
                    hasStream.Add(false);
                    continue;
                }
                hasStream.Add(true);
                streamCount++;
            }
            if (streamCount > 0)
            {
                WriteByte(14);
                WriteNumber(BitFieldSize(hasStream));
                this.WriteBoolVector(hasStream);
                BoolList emptyFile = new BoolList();
                int emptyFileCount = 0;
                for (int i = 0; i < files.GetCount(); i++)
                {
                    FileEntryState file = files.GetItem(i);
                    if (file.IsPending())
                    {
                        continue;
                    }
                    // This vector has one flag per non-pending file only, true when the file isn't
                    // deleted.
                    emptyFile.Add(!file.IsDeleted);
                    if (!file.IsDeleted)
                    {
                        emptyFileCount++;
                    }
                }
                if (emptyFileCount > 0)
                {
                    WriteByte(15);
                    WriteNumber(BitFieldSize(emptyFile));
                    this.WriteBoolVector(emptyFile);
                }
            }
            // Names are written in UTF-16LE with a terminator, two bytes per character. For
            // example, "a" and "bc" give 4 + 6 = 10 bytes, plus 1 for the 0 byte written before
            // them, so 11 is recorded.
            long namesSize = 0;
            for (int i = 0; i < files.GetCount(); i++)
            {
                String name = files.GetItem(i).Name;
                namesSize += (name.Length + 1) * 2;
            }
            if (namesSize > 0)
            {
                namesSize++;
                WriteByte(17);
                WriteNumber(namesSize);
                WriteByte(0);
                for (int i = 0; i < files.GetCount(); i++)
                {
                    String name = files.GetItem(i).Name + "\x0";
                    byte[] nameBytes = null;
                    nameBytes = System.Text.Encoding.Unicode.GetBytes(name);
                    if (nameBytes != null)
                    {
                        this.WriteBytes(nameBytes, 0, nameBytes.Length);
                    }
                }
            }
            UInt64List times = new UInt64List();
            for (int i = 0; i < files.GetCount(); i++)
            {
                FileEntryState file = files.GetItem(i);
                // A zero Start counts as no time, and WriteTimes then leaves that file out of its
                // bit vector.
                if (file.Start != 0)
                {
                    times.Add(FileEntryState.FromEpochMillis(file.Start));
                    continue;
                }
                times.Add(0L);
            }
            WriteTimes(times, 20);
            // IsActive decides which files get a 4-byte value. The value written is file.Index.
            BoolList attributeDefined = new BoolList();
            int attributeCount = 0;
            for (int i = 0; i < files.GetCount(); i++)
            {
                bool defined = files.GetItem(i).IsActive;
                attributeDefined.Add(defined);
                if (defined)
                {
                    attributeCount++;
                }
            }
            if (attributeCount > 0)
            {
                WriteVectorHeader(attributeDefined, attributeCount, 21, 4);
                for (int i = 0; i < files.GetCount(); i++)
                {
                    FileEntryState file = files.GetItem(i);
                    if (file.IsActive)
                    {
                        WriteUInt32(file.Index);
                    }
                }
            }
            WriteByte(0);
            WriteByte(0);
            return (result);
        }

        /// <summary>
        /// After marker 8 come the per-folder file counts (only when some folder doesn't hold
        /// exactly one file), then the sizes of every file but the last in each folder, then the
        /// digests. For example, folders holding 3 files and 1 file give 13, 3, 1, then 9 and two
        /// sizes.
        /// </summary>
        private void WriteSubStreamsInfo(FileItemList files, FolderList folders, BoolList digestDefined, IntList digests)
        {
            WriteByte(8);
            for (int i = 0; i < folders.GetCount(); i++)
            {
                Folder folder = folders.Get(i);
                // The inner loop writes counts for all folders, so the break keeps them from being
                // written more than once.
                if (folder.FileIndices.GetCount() != 1)
                {
                    WriteByte(13);
                    for (int j = 0; j < folders.GetCount(); j++)
                    {
                        folder = folders.Get(j);
                        WriteNumber(folder.FileIndices.GetCount());
                    }
                    break;
                }
            }
            bool first = true;
            for (int i = 0; i < folders.GetCount(); i++)
            {
                Folder folder = folders.Get(i);
                for (int j = 0; j < folder.FileIndices.GetCount(); j++)
                {
                    if (j != folder.FileIndices.GetCount() - 1)
                    {
                        FileEntryState file = files.GetItem(folder.FileIndices.GetAt(j));
                        if (first)
                        {
                            WriteByte(9);
                            first = false;
                        }
                        WriteNumber(file.Size);
                    }
                }
            }
            BoolList defined = new BoolList();
            IntList values = new IntList();
            // digestIndex runs over all files in folder order. A single-file folder with a folder
            // CRC skips its entry here, because that CRC is written with the folders.
            int digestIndex = 0;
            for (int i = 0; i < folders.GetCount(); i++)
            {
                Folder folder = folders.Get(i);
                int streams = folder.FileIndices.GetCount();
                if (streams == 1 && folder.HasCrc)
                {
                    digestIndex++;
                    continue;
                }
                int k = 0;
                while (k < streams)
                {
                    defined.Add(digestDefined.Get(digestIndex));
                    values.AddItem(digests.GetAt(digestIndex));
                    k++;
                    digestIndex++;
                }
            }
            WriteDigests(defined, values);
            WriteByte(0);
            return;
        }

        /// <summary>
        /// Emits nothing at all for zero folders. Unpack sizes are written back to front per
        /// folder, which undoes the reversed order that CopyFolders stores them in.
        /// </summary>
        private void WriteFolders(FolderList folders)
        {
            if (folders.GetCount() == 0)
            {
                return;
            }
            WriteByte(7);
            WriteByte(11);
            WriteNumber(folders.GetCount());
            WriteByte(0);
            for (int i = 0; i < folders.GetCount(); i++)
            {
                WriteFolder(folders.Get(i));
            }
            WriteByte(12);
            for (int i = 0; i < folders.GetCount(); i++)
            {
                Folder folder = folders.Get(i);
                for (int j = folder.UnpackSizes.GetCount() - 1; j >= 0; j--)
                {
                    long size = folder.UnpackSizes.Get(j);
                    WriteNumber(size);
                }
            }
            BoolList defined = new BoolList();
            IntList digests = new IntList();
            for (int i = 0; i < folders.GetCount(); i++)
            {
                Folder folder = folders.Get(i);
                defined.Add(folder.HasCrc);
                digests.AddItem(folder.Crc);
            }
            WriteDigests(defined, digests);
            WriteByte(0);
            return;
        }

        /// <summary>
        /// Emits nothing when no digest is defined. A 1 means all are defined and no bit vector
        /// follows; otherwise a 0 and the vector are written. Only defined digests are written, so
        /// defined and digests must be the same length. For example, flags true, false, true give
        /// 0, one vector byte 0xA0, then two 4-byte CRCs.
        /// </summary>
        private void WriteDigests(BoolList defined, IntList digests)
        {
            int count = 0;
            for (int i = 0; i < defined.GetCount(); i++)
            {
                if (defined.Get(i))
                {
                    count++;
                }
            }
            if (count == 0)
            {
                return;
            }
            WriteByte(10);
            if (count == defined.GetCount())
            {
                WriteByte(1);
            }
            else
            {
                WriteByte(0);
                this.WriteBoolVector(defined);
            }
            for (int i = 0; i < digests.GetCount(); i++)
            {
                if (defined.Get(i))
                {
                    WriteUInt32(digests.GetAt(i));
                }
            }
            return;
        }

        /// <summary>
        /// Bytes needed for one bit per flag, rounded up; 10 flags need 2.
        /// </summary>
        private int BitFieldSize(BoolList vector)
        {
            return ((vector.GetCount() + 7) / 8);
        }

        /// <summary>
        /// Little-endian, and WriteByte keeps only the low 8 bits. For example, 0x01020304 gives 04
        /// 03 02 01.
        /// </summary>
        private void WriteUInt32(int value)
        {
            for (int i = 0; i < 4; i++)
            {
                WriteByte(value);
                value >>= 8;
            }
            return;
        }

        private void WriteUInt64(long value)
        {
            for (int i = 0; i < 8; i++)
            {
                WriteByte((int)(255 & value));
                value >>= 8;
            }
            return;
        }

        /// <summary>
        /// A zero time counts as undefined, and with none defined nothing is written. Each defined
        /// time takes 8 bytes after the vector header.
        /// </summary>
        private void WriteTimes(UInt64List times, int id)
        {
            int count = 0;
            BoolList defined = new BoolList();
            for (int i = 0; i < times.GetCount(); i++)
            {
                if (times.Get(i) != 0)
                {
                    count++;
                    defined.Add(true);
                }
                else
                {
                    defined.Add(false);
                }
            }
            if (count == 0)
            {
                return;
            }
            WriteVectorHeader(defined, count, id, 8);
            for (int i = 0; i < defined.GetCount(); i++)
            {
                if (defined.Get(i))
                {
                    WriteUInt64(times.Get(i));
                }
            }
            return;
        }

        /// <summary>
        /// size counts everything after the size number: the all-defined flag, the optional bit
        /// vector, the trailing 0, and the count items the caller writes next. For example, 3
        /// defined 8-byte times give 3*8 + 0 + 2 = 26; with 2 of 3 defined, 16 + 1 + 2 = 19.
        /// </summary>
        private void WriteVectorHeader(BoolList defined, int count, int id, int itemSize)
        {
            int bitsSize = count == defined.GetCount() ? 0 : BitFieldSize(defined);
            long size = (long)count * itemSize + bitsSize + 2;
            Reserve(3 + bitsSize + NumberSize(size), itemSize);
            WriteByte(id);
            WriteNumber(size);
            if (count == defined.GetCount())
            {
                WriteByte(1);
            }
            else
            {
                WriteByte(0);
                this.WriteBoolVector(defined);
            }
            WriteByte(0);
            return;
        }

        /// <summary>
        /// Number of bytes WriteNumber emits for a non-negative value, from 1 to 9. For example,
        /// 300 needs 2 because 128 ≤ 300 &lt; 16384.
        /// </summary>
        private static int NumberSize(long value)
        {
            int size = 1;
            for (; size < 9; size++)
            {
                if (value < 1L << (size * 7))
                {
                    break;
                }
            }
            return (size);
        }

        private void Reserve(int size, int itemSize)
        {
            return;
        }

        /// <summary>
        /// Packs flags most significant bit first and pads the last byte with zeros. For example,
        /// true, false, true gives 0xA0.
        /// </summary>
        private void WriteBoolVector(BoolList vector)
        {
            int current = 0;
            int mask = 128;
            for (int i = 0; i < vector.GetCount(); i++)
            {
                if (vector.Get(i))
                {
                    current |= mask;
                }
                mask >>= 1;
                if (mask == 0)
                {
                    WriteByte(current);
                    mask = 128;
                    current = 0;
                }
            }
            if (mask != 128)
            {
                WriteByte(current);
            }
            return;
        }

        /// <summary>
        /// Coders are written back to front. Each gets a flags byte (low 4 bits for the id length,
        /// 16 for a complex coder, 32 when properties follow), then the id big-endian, the stream
        /// counts for complex coders, and the properties. Bind pairs follow, and packed stream
        /// indexes only when there is more than one. For example, id 0x0401 with properties gives
        /// length 2 and flags 34.
        /// </summary>
        private void WriteFolder(Folder folder)
        {
            // A folder built from coder objects alone gets its Coders list filled from Methods
            // first.
            if (folder.Coders.GetCount() == 0)
            {
                for (int i = 0; i < folder.Methods.GetCount(); i++)
                {
                    CoderInfo coder = folder.Methods.GetMethod(i).GetInfo();
                    coder.Properties = folder.Methods.GetMethod(i).GetProperties();
                    folder.Coders.Add(coder);
                }
            }
            WriteNumber(folder.Coders.GetCount());
            for (int i = folder.Coders.GetCount() - 1; i >= 0; i--)
            {
                CoderInfo coder = folder.Coders.Get(i);
                byte[] props = coder.Properties;
                long propsSize = props.Length;
                long id = coder.MethodId;
                int idSize = 1;
                // Smallest byte count that holds the id, at most 8; for example, 0x0401 needs 2.
                for (; idSize < 8; idSize++)
                {
                    if ((id >> (8 * idSize)) == 0)
                    {
                        break;
                    }
                }
                byte[] idBytes = new byte[15];
                byte flags;
                bool complex;
                int k = idSize - 1;
                while (k >= 0)
                {
                    idBytes[k] = (byte)(id & 255);
                    k--;
                    id >>= 8;
                }
                flags = (byte)(idSize & 15);
                complex = !coder.IsSimple();
                flags = (byte)(flags | (complex ? 16 : 0));
                flags = (byte)(flags | (propsSize != 0 ? 32 : 0));
                WriteByte(flags);
                this.WriteBytes(idBytes, 0, idSize);
                if (complex)
                {
                    WriteNumber(coder.NumInStreams);
                    WriteNumber(coder.NumOutStreams);
                }
                if (propsSize != 0)
                {
                    WriteNumber(propsSize);
                    this.WriteBytes(props, 0, (int)propsSize);
                }
            }
            for (int i = 0; i < folder.BindPairs.GetCount(); i++)
            {
                BindPair pair = folder.BindPairs.Get(i);
                WriteNumber(pair.InIndex);
                WriteNumber(pair.OutIndex);
            }
            if (folder.PackedStreams.GetCount() <= 1)
            {
                return;
            }
            for (int i = 0; i < folder.PackedStreams.GetCount(); i++)
            {
                WriteNumber(folder.PackedStreams.GetAt(i));
            }
            return;
        }

        /// <summary>
        /// Skipped for an empty list. Otherwise the offset, the count and each size follow as
        /// WriteNumber values.
        /// </summary>
        private void WritePackInfo(long offset, StreamList packSizes)
        {
            if (packSizes.IsEmpty())
            {
                return;
            }
            WriteByte(6);
            WriteNumber(offset);
            WriteNumber(packSizes.GetCount());
            WriteByte(9);
            for (int i = 0; i < packSizes.GetCount(); i++)
            {
                WriteNumber(packSizes.Get(i).Size);
            }
            WriteByte(0);
            return;
        }

        /// <summary>
        /// Variable-length encoding. The first byte carries one high 1-bit per extra byte plus the
        /// value's top bits, and the extra bytes hold the low bytes little-endian. For example, 100
        /// is the single byte 0x64, while 300 (0x12C) gives 0x81 then 0x2C.
        /// </summary>
        private void WriteNumber(long value)
        {
            int first = 0;
            int mask = 128;
            int i = 0;
            for (; i < 8; i++)
            {
                if (value < 1L << (7 * (i + 1)))
                {
                    first |= (int)(value >> (8 * i)) & 255;
                    break;
                }
                first |= mask;
                mask >>= 1;
            }
            WriteByte(first);
            for (; i > 0; i--)
            {
                WriteByte((int)(value & 255));
                value >>= 8;
            }
            return;
        }

        /// <summary>
        /// Every header byte passes through here into the header buffer, so header must be set
        /// first.
        /// </summary>
        private void WriteByte(int value)
        {
            header.WriteByte(value & 255);
            return;
        }

        private void WriteBytes(byte[] buffer, int offset, int count)
        {
            header.Write(buffer, offset, count);
            return;
        }
    }
}
