/*
 * Parses an archive's signature header and header database from a RandomAccessFile into Folders,
 * PackStreams and FileItems, and provides static helpers that decrypt and decode one folder.
 * ReadArchiveDatabase drives the parse: ReadSignatureHeader locates the next header, checks its
 * CRC and loads it into headerBuffer, and the Read* methods then walk its property ids. Every
 * parsed byte comes through ReadByte, which drains headerBuffer and then falls back to the file
 * stream. Because of this, SetHeaderBuffer calls from ReadExternalSwitch and ReadEncodedHeader
 * redirect all later parsing. An encoded header is decrypted and decoded with DecryptFolderCoders
 * and DecodeFolder, and its output becomes the new parse buffer.
 */
using System;
using System.IO;
namespace Ixvazo
{
    internal sealed class ArchiveReader
    {
        private byte majorVersion;
        private byte minorVersion;
        /// <summary>
        /// Source for reads once headerBuffer is used up, and the file that ReadSignatureHeader and
        /// ReadEncodedHeader seek in; SetStream can swap it after parsing.
        /// </summary>
        private RandomAccessFile stream;
        /// <summary>
        /// Bytes of the header being parsed; ReadByte sets this to null once headerPosition reaches
        /// the array end or headerLength, and later reads then come from stream.
        /// </summary>
        private byte[] headerBuffer;
        /// <summary>
        /// Index of the next byte ReadByte hands out from headerBuffer; SetHeaderBuffer resets it
        /// to 0.
        /// </summary>
        private int headerPosition;
        /// <summary>
        /// Logical length of headerBuffer; ReadByte and GetRemainingHeaderBytes stop at whichever
        /// of this and the array length is smaller.
        /// </summary>
        private int headerLength;
        /// <summary>
        /// Compared byte by byte with the first six bytes of the 32-byte signature header; any
        /// mismatch aborts with "Invalid signature".
        /// </summary>
        private byte[] signature = new byte[] { 55, 122, 188, 175, 39, 28 };
        /// <summary>
        /// Password handed to DecryptFolderCoders for an encoded header's coders; item folders get
        /// theirs from the IByteStore that ArchiveSession passes.
        /// </summary>
        private string password;
        public FolderList Folders = new FolderList();
        /// <summary>
        /// One entry per file, created by ReadFilesInfo in header order; ReadArchiveDatabase later
        /// sets each entry's Kind to its own index.
        /// </summary>
        public FileItemList FileItems = new FileItemList();
        /// <summary>
        /// One PackedStreamInfo per pack size, with offsets accumulated from byte 32 of the file.
        /// </summary>
        public StreamList PackStreams = new StreamList();
        /// <summary>
        /// Set when the first id after the signature header is not 1, so ReadEncodedHeader decoded
        /// the header before the rest of the parse.
        /// </summary>
        public bool HasEncodedHeader;
        /// <summary>
        /// Taken from folder 0 of a decoded header in ReadEncodedHeader, and cleared when the
        /// header is plain.
        /// </summary>
        public bool IsAesEncrypted;
        public ArchiveReader(RandomAccessFile file, string password)
        {
            this.password = password;
            this.stream = file;
        }
        public string GetFileName()
        {
            return this.password;
        }
        /// <summary>
        /// Wraps the archive file in a BindingInStream over info.Offset and info.Size; PackStreams
        /// offsets already include the 32-byte signature header, so no base is added here.
        /// </summary>
        public BindingInStream OpenStream(PackedStreamInfo info)
        {
            return new BindingInStream(this.stream, info.Offset, info.Size);
        }
        /// <summary>
        /// Closes the archive file and rethrows an IOException as PgpException; unlike
        /// FlushIfPresent it does not check stream for null.
        /// </summary>
        public void FlushStream()
        {
            try
            {
                this.stream.Close();
            }
            catch (System.IO.IOException ex)
            {
                throw new PgpException(ex);
            }
        }
        public void SetStream(RandomAccessFile file)
        {
            this.stream = file;
        }
        /// <summary>
        /// Same as FlushStream, but does nothing when stream is null.
        /// </summary>
        public void FlushIfPresent()
        {
            if (this.stream != null)
            {
                try
                {
                    this.stream.Close();
                }
                catch (System.IO.IOException ex)
                {
                    throw new PgpException(ex);
                }
            }
        }
        /// <summary>
        /// Runs one FolderCodec over a folder: the temp path is set first, ReleaseResources runs
        /// before Decode and Reset after it. Pack streams are located through packStreams and read
        /// from input. ArchiveSession passes folder.Streams with the archive file.
        /// ReadEncodedHeader passes offsets starting at 0 with a file built over just the packed
        /// header bytes.
        /// </summary>
        public static void DecodeFolder(Folder folder, StreamList packStreams, string tempPath, RandomAccessFile input, IWritableStream output)
        {
            FolderCodec codec = new FolderCodec();
            codec.SetTempPath(tempPath);
            codec.ReleaseResources();
            codec.Decode(folder, packStreams, input, output);
            codec.Reset();
        }
        /// <summary>
        /// Rebuilds folder.Methods from folder.Coders in the same order, so Methods index i is the
        /// CoderBase for CoderInfo i. For the header (isHeader true or store null), coders that
        /// need a password use defaultPassword. Item folders use store.GetItemPath(folderIndex)
        /// instead. A null or empty password raises error 105. Methods is cleared first, so an
        /// exception leaves it holding only the coders built so far.
        /// </summary>
        public static void DecryptFolderCoders(Folder folder, int folderIndex, IByteStore store, bool isHeader, string defaultPassword)
        {
            folder.Methods.Clear();
            for (int index = 0; index < folder.Coders.GetCount(); index++)
            {
                CoderInfo info = folder.Coders.Get(index);
                // Create gives null for a method it cannot build, which becomes error 250 naming
                // the method.
                CoderBase coder = CoderBase.Create(info, false);
                if (coder == null)
                {
                    throw new PgpException(250, "Unsupported method: " + info.MethodName);
                }
                if (coder.NeedsPassword())
                {
                    string itemPassword = defaultPassword;
                    // Header coders never consult the store; for item folders the store's value
                    // replaces defaultPassword even when it is empty, which then leads to error
                    // 105 below.
                    if (!isHeader && store != null)
                    {
                        itemPassword = store.GetItemPath(folderIndex);
                    }
                    if (itemPassword != null && itemPassword.Length > 0)
                    {
                        coder.SetPassword(itemPassword);
                        // For AesCoder the store is keyed by the password string: non-empty bytes
                        // found there go to SetIv. Otherwise OutStreamCount runs, and for item
                        // folders the bytes from ValidateOutputs are saved under that password,
                        // where a later GetBinary with the same password can find them.
                        if (coder is AesCoder)
                        {
                            AesCoder aes = (AesCoder)coder;
                            byte[] key = null;
                            if (!isHeader && store != null)
                            {
                                key = store.GetBinary(itemPassword);
                            }
                            if (key != null && key.Length != 0)
                            {
                                aes.SetIv(key);
                            }
                            else
                            {
                                try
                                {
                                    // A CryptoException2 is wrapped in PgpException, like the
                                    // IOExceptions elsewhere in this class.
                                    aes.OutStreamCount();
                                }
                                catch (CryptoException2 ex)
                                {
                                    throw new PgpException(ex);
                                }
                                if (!isHeader && store != null)
                                {
                                    store.SetBinary(itemPassword, aes.ValidateOutputs());
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new PgpException(105, "A password is required, but was not supplied.");
                    }
                }
                folder.Methods.AddItem(coder);
            }
        }
        /// <summary>
        /// CRC-32 over data from offset for length bytes. The calculator's unsigned value is cast
        /// to int, so it compares directly with the CRC fields ReadInt32LE returns.
        /// </summary>
        private static int ComputeCrc(byte[] data, int offset, int length)
        {
            Crc32Calculator crc = new Crc32Calculator();
            crc.Update(data, (uint)offset, (uint)length);
            return (int)crc.GetValue();
        }
        private static int ComputeCrc(byte[] data)
        {
            return Ixvazo.ArchiveReader.ComputeCrc(data, 0, data.Length);
        }
        /// <summary>
        /// Reads the 32-byte signature header at the current stream position and loads the next
        /// header into headerBuffer. After the 6-byte signature come the major and minor version
        /// bytes at 6 and 7 and a start-header CRC at 8. Then come little-endian next-header offset
        /// at 12, size at 20 and CRC at 28. The start-header CRC covers bytes 12 through 31.
        /// </summary>
        private void ReadSignatureHeader()
        {
            byte[] header = new byte[32];
            if (this.ReadBytes(header, 0, 32) != 32)
            {
                throw new PgpException("Stream length is too short");
            }
            int position = 0;
            while (position < this.signature.Length)
            {
                if (header[position] != this.signature[position])
                {
                    throw new PgpException("Invalid signature");
                }
                position++;
            }
            this.majorVersion = header[position];
            position++;
            this.minorVersion = header[position];
            position++;
            int startHeaderCrc = Ixvazo.ArchiveReader.ReadInt32LE(header, position);
            position += 4;
            long nextHeaderOffset = Ixvazo.ArchiveReader.ReadInt64LE(header, position);
            position += 8;
            long nextHeaderSize = Ixvazo.ArchiveReader.ReadInt64LE(header, position);
            position += 8;
            int nextHeaderCrc = Ixvazo.ArchiveReader.ReadInt32LE(header, position);
            position += 4;
            // When all four fields are zero, the next header's location, size and CRC are
            // recovered from the last bytes of the file instead of from these fields.
            if (startHeaderCrc == 0 && nextHeaderOffset == 0L && nextHeaderSize == 0L && nextHeaderCrc == 0)
            {
                try
                {
                    // remaining counts the bytes after the 32 already read; at most the last 500
                    // of them are loaded into tail.
                    long remaining = this.stream.Length - this.stream.GetPosition();
                    int tailSize = 500;
                    if (remaining < tailSize)
                    {
                        tailSize = (int)remaining;
                    }
                    byte[] tail = new byte[tailSize];
                    this.stream.Seek(this.stream.Length - tailSize);
                    this.stream.Read(tail, 0, tailSize);
                    int marker = 0;
                    // The scan runs backward from the second-to-last byte so marker + 1 stays in
                    // range. It stops at the last position holding the byte pair 23,6 or 1,4, and
                    // that position is taken as the start of the next header.
                    marker = tailSize - 2;
                    while (marker >= 0)
                    {
                        if (tail[marker] == 23 && tail[marker + 1] == 6 || tail[marker] == 1 && tail[marker + 1] == 4)
                        {
                            break;
                        }
                        marker--;
                    }
                    // No marker found: a file of exactly 32 bytes returns with no header buffer,
                    // and any longer file is rejected.
                    if (marker < 0)
                    {
                        if (this.stream.Length == 32L)
                        {
                            return;
                        }
                        this.ThrowFormatInvalid("Cannot find next header.");
                    }
                    // Example: a 1,032-byte file gives remaining 1,000 and tailSize 500. A marker
                    // at 480 yields size 20 and offset 980, so the seek below lands on 32 + 980 =
                    // 1,012, the last 20 bytes. The CRC is computed from the same tail bytes that
                    // are read again below.
                    nextHeaderSize = tailSize - marker;
                    nextHeaderOffset = remaining - nextHeaderSize;
                    nextHeaderCrc = Ixvazo.ArchiveReader.ComputeCrc(tail, marker, (int)nextHeaderSize);
                }
                catch (System.IO.IOException ex)
                {
                    throw new PgpException(ex);
                }
            }
            else if (Ixvazo.ArchiveReader.ComputeCrc(header, 12, 20) != startHeaderCrc)
            {
                // Reached when bytes 12 through 31 do not hash to the stored start-header CRC.
                this.ThrowFormatInvalid("Header invalid");
            }
            try
            {
                // The stored offset counts from the end of the 32-byte signature header, hence the
                // added header.Length.
                this.stream.Seek(header.Length + nextHeaderOffset);
            }
            catch (System.IO.IOException ex)
            {
                throw new PgpException(ex);
            }
            // Sizes above int.MaxValue cannot back one byte array and are refused before
            // allocation; negative sizes and sizes beyond the file length are refused next.
            if (nextHeaderSize > 2147483647L)
            {
                throw new PgpException("The header size is:" + nextHeaderSize.ToString() + ",This version does not support huge array.");
            }
            if (nextHeaderSize < 0L || nextHeaderSize > this.stream.Length)
            {
                this.ThrowFormatInvalid("Next header size invalid");
            }
            byte[] nextHeader = new byte[(int)nextHeaderSize];
            this.ReadBytes(nextHeader, 0, (int)nextHeaderSize);
            // The loaded header must match nextHeaderCrc before it becomes the parse buffer.
            if (Ixvazo.ArchiveReader.ComputeCrc(nextHeader) != nextHeaderCrc)
            {
                this.ThrowFormatInvalid("Next header invalid");
            }
            this.SetHeaderBuffer(nextHeader, (int)nextHeaderSize);
        }
        /// <summary>
        /// Points ReadByte at buffer from its first byte; length may be smaller than buffer.Length,
        /// and reading stops at whichever limit is reached first.
        /// </summary>
        private void SetHeaderBuffer(byte[] buffer, int length)
        {
            this.headerPosition = 0;
            this.headerLength = length;
            this.headerBuffer = buffer;
        }
        /// <summary>
        /// Top-level parse that fills Folders, PackStreams and FileItems. It expects id 1 or an
        /// encoded header first. Then come optional ids 2 (properties), 3 (another encoded header),
        /// 4 (streams info) and 5 (files info); id 0 ends the database early. After files are read,
        /// each folder's FileIndices are assigned by walking FileItems in order.
        /// </summary>
        public void ReadArchiveDatabase()
        {
            this.ReadSignatureHeader();
            int id = this.ReadId();
            // An id of -1 ends parsing with nothing loaded.
            if (id == -1)
            {
                return;
            }
            ExternalDataList externals = new ExternalDataList();
            // Any first id other than 1 starts an encoded header: the bytes that follow are read
            // as its streams info, and decoding replaces headerBuffer before parsing continues.
            if (id != 1)
            {
                this.HasEncodedHeader = true;
                // Base 32 places the packed header after the 32-byte signature header, the same
                // base used for PackStreams offsets below.
                this.ReadEncodedHeader(32L, 0L, externals);
                id = this.ReadId();
            }
            else
            {
                this.HasEncodedHeader = false;
                this.IsAesEncrypted = false;
            }
            id = this.ReadId();
            if (id == 2)
            {
                this.ReadArchiveProperties();
                id = this.ReadId();
            }
            if (id == 3)
            {
                this.ReadEncodedHeader(0L, 0L, externals);
                id = this.ReadId();
            }
            // Lists shared by ReadStreamsInfo and ReadFilesInfo: unpack sizes and digests are
            // indexed in stream order, pack sizes and pack CRCs by pack stream.
            UInt64List unpackSizes = new UInt64List();
            BoolList digestsDefined = new BoolList();
            IntList digests = new IntList();
            UInt64List packSizes = new UInt64List();
            BoolList packCrcsDefined = new BoolList();
            IntList packCrcs = new IntList();
            IntList numUnpackStreams = new IntList();
            if (id == 4)
            {
                this.ReadStreamsInfo(externals, 0L, packSizes, packCrcsDefined, packCrcs, this.Folders, numUnpackStreams, unpackSizes, digestsDefined, digests);
                // Pack streams lie back to back after the signature header; for example, pack
                // sizes 100 and 50 give offsets 32 and 132.
                long offset = 32L;
                for (int packIndex = 0; packIndex < packSizes.GetCount(); packIndex++)
                {
                    PackedStreamInfo info = new PackedStreamInfo();
                    info.Offset = offset;
                    info.Size = packSizes.Get(packIndex);
                    info.Crc = packCrcs.GetAt(packIndex);
                    offset += info.Size;
                    this.PackStreams.AddItem(info);
                }
                // Folders claim consecutive pack streams in folder order: a folder with two packed
                // streams after a folder with one takes PackStreams 1 and 2.
                int packStreamIndex = 0;
                for (int folderIndex = 0; folderIndex < this.Folders.GetCount(); folderIndex++)
                {
                    Folder folder = this.Folders.Get(folderIndex);
                    folder.NumUnpackStreams = numUnpackStreams.GetAt(folderIndex);
                    folder.Streams = new StreamList();
                    for (int streamIndex = 0; streamIndex < folder.PackedStreams.GetCount(); streamIndex++)
                    {
                        folder.Streams.AddItem(this.PackStreams.Get(packStreamIndex + streamIndex));
                    }
                    packStreamIndex += folder.PackedStreams.GetCount();
                }
                id = this.ReadId();
            }
            IntList skippedIds = new IntList();
            // Id 0 here means there is no files section, so FileItems stays empty.
            if (id == 0)
            {
                return;
            }
            if (id != 5)
            {
                this.ThrowFormatInvalid();
            }
            if (!packSizes.IsEmpty())
            {
                skippedIds.AddItem(6);
            }
            if (!digests.D())
            {
                skippedIds.AddItem(10);
            }
            this.ReadFilesInfo(this.FileItems, skippedIds, unpackSizes, digests, digestsDefined, externals);
            // Files are walked in order. Each entry's Kind is set to its index and IsCached to the
            // current folder's IsAesEncrypted. Only entries whose IsPending is true count toward
            // NumUnpackStreams and go into FileIndices. Example: a folder with two unpack streams
            // over files pending, not pending, pending gets FileIndices 0 and 2, and the next
            // folder starts at file 3.
            int fileIndex = 0;
            for (int folderIndex = 0; folderIndex < this.Folders.GetCount(); folderIndex++)
            {
                Folder folder = this.Folders.Get(folderIndex);
                int found = 0;
                while (found < folder.NumUnpackStreams)
                {
                    FileEntryState entry = this.FileItems.GetItem(fileIndex);
                    entry.Kind = fileIndex;
                    entry.IsCached = folder.IsAesEncrypted();
                    if (entry.IsPending())
                    {
                        folder.FileIndices.AddItem(fileIndex);
                        found++;
                        fileIndex++;
                    }
                    else
                    {
                        fileIndex++;
                    }
                }
            }
        }
        private void ReadArchiveProperties()
        {
            while (this.ReadId() != 0)
            {
                this.SkipData();
            }
        }
        /// <summary>
        /// Reads the external flag byte. When it is non-zero, the number that follows selects a
        /// block from externals, which replaces headerBuffer from its first byte. Index 0 and
        /// indexes at or past the list count are rejected.
        /// </summary>
        private void ReadExternalSwitch(ExternalDataList externals)
        {
            if (this.ReadByte() != 0)
            {
                int dataIndex = this.ReadNumberAsInt();
                if (dataIndex <= 0 || dataIndex >= externals.GetCount())
                {
                    this.ThrowFormatInvalid("Read External part data error");
                }
                this.SetHeaderBuffer(externals.Get(dataIndex), externals.Get(dataIndex).Length);
            }
        }
        /// <summary>
        /// Creates fileCount FileEntryState objects and fills them from properties, each an id
        /// followed by a byte size. Id 14 must come before 15 and 16, because it sets
        /// emptyStreamCount and sizes the emptyFiles and antiFiles lists. Ids above 1073741824 and
        /// unrecognized ids are skipped by their size. Unpack sizes and digests are then handed to
        /// files in order, passing over files flagged by id 14.
        /// </summary>
        private void ReadFilesInfo(FileItemList files, IntList skippedIds, UInt64List unpackSizes, IntList digests, BoolList digestsDefined, ExternalDataList externals)
        {
            files.Clear();
            int fileCount = this.ReadNumberAsInt();
            // Caps fileCount before any entries are allocated: at most the unpack size count plus
            // eight per remaining header byte, so 3 sizes and 10 bytes left allow up to 83 files.
            if (fileCount < 0 || fileCount > unpackSizes.GetCount() + 8L * this.GetRemainingHeaderBytes())
            {
                this.ThrowFormatInvalid();
            }
            for (int index = 0; index < fileCount; index++)
            {
                FileEntryState entry = new FileEntryState();
                files.Add(entry);
            }
            skippedIds.AddItem(9);
            BoolList emptyStreams = new BoolList();
            // Defaults to no empty streams, so if id 14 never appears every file takes an unpack
            // size.
            Ixvazo.ArchiveReader.FillBoolList(emptyStreams, fileCount, false);
            BoolList emptyFiles = new BoolList();
            BoolList antiFiles = new BoolList();
            int emptyStreamCount = 0;
            while (true)
            {
                int propertyId = this.ReadId();
                if (propertyId == 0)
                {
                    break;
                }
                // size is the property's byte length; it is used to skip unknown properties and to
                // count the zero bytes of id 25.
                long size = this.ReadNumber();
                bool addToList = true;
                bool known = true;
                if (propertyId <= 1073741824)
                {
                    switch (propertyId)
                    {
                        case 14:
                            {
                                // One bit per file, most significant bit first; set bits are
                                // counted to size the vectors that ids 15 and 16 read.
                                this.ReadBoolVector(fileCount, emptyStreams);
                                for (int index = 0; index < emptyStreams.GetCount(); index++)
                                {
                                    if (emptyStreams.Get(index))
                                    {
                                        emptyStreamCount++;
                                    }
                                }
                                Ixvazo.ArchiveReader.FillBoolList(emptyFiles, emptyStreamCount, false);
                                Ixvazo.ArchiveReader.FillBoolList(antiFiles, emptyStreamCount, false);
                                break;
                            }
                        case 15:
                            this.ReadBoolVector(emptyStreamCount, emptyFiles);
                            break;
                        case 16:
                            this.ReadBoolVector(emptyStreamCount, antiFiles);
                            break;
                        case 17:
                            {
                                // Names may come from an external block; each name is read by
                                // ReadName as zero-terminated 16-bit units.
                                this.ReadExternalSwitch(externals);
                                for (int index = 0; index < files.GetCount(); index++)
                                {
                                    files.GetItem(index).Name = this.ReadName();
                                }
                                break;
                            }
                        case 18:
                            {
                                // Ids 18, 19 and 20 share the layout read by ReadUInt64Values, and
                                // each value is converted with ToEpochMillis before it is stored.
                                UInt64List times = new UInt64List();
                                this.ReadUInt64Values(externals, times, fileCount);
                                for (int index = 0; index < fileCount; index++)
                                {
                                    files.GetItem(index).Length = FileEntryState.ToEpochMillis(times.Get(index));
                                }
                                break;
                            }
                        case 19:
                            {
                                UInt64List times = new UInt64List();
                                this.ReadUInt64Values(externals, times, fileCount);
                                for (int index = 0; index < fileCount; index++)
                                {
                                    files.GetItem(index).End = FileEntryState.ToEpochMillis(times.Get(index));
                                }
                                break;
                            }
                        case 20:
                            {
                                UInt64List times = new UInt64List();
                                this.ReadUInt64Values(externals, times, fileCount);
                                for (int index = 0; index < fileCount; index++)
                                {
                                    files.GetItem(index).Start = FileEntryState.ToEpochMillis(times.Get(index));
                                }
                                break;
                            }
                        case 21:
                            {
                                // Reads a defined vector, an external switch, then a 32-bit value
                                // only for defined files. IsActive records whether a file had one;
                                // undefined files keep their Index unchanged.
                                BoolList attributesDefined = new BoolList();
                                this.ReadBoolVectorOrAll(files.GetCount(), attributesDefined);
                                this.ReadExternalSwitch(externals);
                                for (int index = 0; index < fileCount; index++)
                                {
                                    FileEntryState entry = files.GetItem(index);
                                    entry.IsActive = attributesDefined.Get(index);
                                    if (entry.IsActive)
                                    {
                                        entry.Index = this.ReadUInt32();
                                    }
                                }
                                break;
                            }
                        case 24:
                            {
                                // Same layout as the time properties, but values go to Time
                                // unconverted.
                                UInt64List values = new UInt64List();
                                this.ReadUInt64Values(externals, values, fileCount);
                                for (int index = 0; index < fileCount; index++)
                                {
                                    files.GetItem(index).Time = values.Get(index);
                                }
                                break;
                            }
                        case 25:
                            // Every byte of this property must be zero; it is consumed here and
                            // not added to skippedIds.
                            for (long skipped = 0L; skipped < size; skipped++)
                            {
                                if (this.ReadByte() != 0)
                                {
                                    this.ThrowFormatInvalid();
                                }
                            }
                            addToList = false;
                            break;
                        default:
                            addToList = (known = false);
                            break;
                    }
                }
                else
                {
                    known = false;
                }
                // Unknown properties are skipped by their declared size so the next ReadId lands
                // on a property id; handled ids other than 25 are recorded in skippedIds.
                if (!known)
                {
                    this.SkipBytes(size);
                }
                else if (addToList)
                {
                    skippedIds.AddItem(propertyId);
                }
            }
            // sizeIndex walks unpack sizes and digests, and emptyIndex walks the empty-file
            // vector. Example: empty-stream flags false, true, false with unpack sizes 10 and 20
            // give file sizes 10, 0 and 20. The middle file's IsDeleted is the inverse of
            // emptyFiles[0].
            int sizeIndex = 0;
            int emptyIndex = 0;
            for (int index = 0; index < fileCount; index++)
            {
                FileEntryState entry = files.GetItem(index);
                if (!emptyStreams.Get(index))
                {
                    entry.IsDeleted = false;
                    entry.Size = unpackSizes.Get(sizeIndex);
                    // Attributes receives the stream digest, and IsLocked records whether that
                    // digest is defined.
                    entry.Attributes = digests.GetAt(sizeIndex);
                    entry.IsLocked = digestsDefined.Get(sizeIndex);
                    sizeIndex++;
                }
                else
                {
                    entry.IsDeleted = !emptyFiles.Get(emptyIndex);
                    emptyIndex++;
                    entry.Size = 0L;
                    entry.IsLocked = false;
                }
            }
        }
        private void ThrowFormatInvalid()
        {
            throw new PgpException("Format invalid");
        }
        private void ThrowFormatInvalid(string detail)
        {
            throw new PgpException("Format invalid:" + detail);
        }
        /// <summary>
        /// Dispatches stream-info sections until id 0: 6 reads pack info, 7 reads folders, 8 reads
        /// substreams. Any other id, including those above 1073741824, is rejected. Returns the
        /// data offset from the last pack-info section, or 0 if there was none.
        /// </summary>
        private long ReadStreamsInfo(ExternalDataList externals, long dataOffset, UInt64List packSizes, BoolList packCrcsDefined, IntList packCrcs, FolderList folders, IntList numUnpackStreams, UInt64List unpackSizes, BoolList digestsDefined, IntList digests)
        {
            long packPosition = 0L;
            while (true)
            {
                int id = this.ReadId();
                if (id > 1073741824)
                {
                    this.ThrowFormatInvalid();
                }
                switch (id)
                {
                    case 0:
                        return packPosition;
                    case 6:
                        packPosition = this.ReadPackInfo(dataOffset, packSizes, packCrcsDefined, packCrcs);
                        break;
                    case 7:
                        this.ReadUnpackInfo(externals, folders);
                        break;
                    case 8:
                        this.ReadSubStreamsInfo(folders, numUnpackStreams, unpackSizes, digestsDefined, digests);
                        break;
                    default:
                        this.ThrowFormatInvalid();
                        break;
                }
            }
        }
        /// <summary>
        /// Fills numUnpackStreams, unpackSizes and digests per folder. Id 13 gives a stream count
        /// per folder; the scan stops at 9 (sizes), 10 (digests) or 0. With sizes present, each
        /// folder lists all but its last stream size, and the last is the folder's final unpack
        /// size minus their sum.
        /// </summary>
        private void ReadSubStreamsInfo(FolderList folders, IntList numUnpackStreams, UInt64List unpackSizes, BoolList digestsDefined, IntList digests)
        {
            numUnpackStreams.Reset();
            int id;
            while (true)
            {
                id = this.ReadId();
                if (id == 13)
                {
                    for (int folderIndex = 0; folderIndex < folders.GetCount(); folderIndex++)
                    {
                        numUnpackStreams.AddItem(this.ReadNumberAsInt());
                    }
                }
                else
                {
                    if (id == 10 || id == 9 || id == 0)
                    {
                        break;
                    }
                    this.SkipData();
                }
            }
            if (numUnpackStreams.D())
            {
                for (int folderIndex = 0; folderIndex < folders.GetCount(); folderIndex++)
                {
                    numUnpackStreams.AddItem(1);
                }
            }
            for (int folderIndex = 0; folderIndex < numUnpackStreams.GetCount(); folderIndex++)
            {
                int streamCount = numUnpackStreams.GetAt(folderIndex);
                if (streamCount != 0)
                {
                    long sum = 0L;
                    // Example: a folder with final unpack size 1000 and three streams reads 300
                    // and 200 and derives 500 for the last.
                    for (int streamIndex = 1; streamIndex < streamCount; streamIndex++)
                    {
                        if (id == 9)
                        {
                            long streamSize = this.ReadNumber();
                            unpackSizes.Add(streamSize);
                            sum += streamSize;
                        }
                    }
                    unpackSizes.Add(folders.Get(folderIndex).GetFinalUnpackSize() - sum);
                }
            }
            if (id == 9)
            {
                id = this.ReadId();
            }
            // Folders with exactly one stream and a folder CRC reuse that CRC; every stream of
            // other folders takes an entry from the id 10 digest list. Example: folder A with one
            // stream and a CRC plus folder B with two streams gives missingDigestCount 2. The
            // digests become A.Crc followed by two values from the list.
            int missingDigestCount = 0;
            int totalStreamCount = 0;
            for (int folderIndex = 0; folderIndex < folders.GetCount(); folderIndex++)
            {
                int streamCount = numUnpackStreams.GetAt(folderIndex);
                if (streamCount != 1 || !folders.Get(folderIndex).HasCrc)
                {
                    missingDigestCount += streamCount;
                }
                totalStreamCount += streamCount;
            }
            while (true)
            {
                if (id == 10)
                {
                    BoolList definedList = new BoolList();
                    IntList digestList = new IntList();
                    this.ReadHashDigests(missingDigestCount, definedList, digestList);
                    int digestIndex = 0;
                    for (int folderIndex = 0; folderIndex < folders.GetCount(); folderIndex++)
                    {
                        int streamCount = numUnpackStreams.GetAt(folderIndex);
                        Folder folder = folders.Get(folderIndex);
                        if (streamCount == 1 && folder.HasCrc)
                        {
                            digestsDefined.Add(true);
                            digests.AddItem(folder.Crc);
                        }
                        else
                        {
                            for (int streamIndex = 0; streamIndex < streamCount; streamIndex++)
                            {
                                digestsDefined.Add(definedList.Get(digestIndex));
                                digests.AddItem(digestList.GetAt(digestIndex));
                                digestIndex++;
                            }
                        }
                    }
                }
                else
                {
                    if (id == 0)
                    {
                        break;
                    }
                    this.SkipData();
                }
                id = this.ReadId();
            }
            // With no digests read, every stream gets an undefined digest of 0, so both lists
            // match the stream count.
            if (!digestsDefined.IsEmpty())
            {
                return;
            }
            Ixvazo.ArchiveReader.FillBoolList(digestsDefined, totalStreamCount, false);
            digests.Reset();
            for (int index = 0; index < totalStreamCount; index++)
            {
                digests.AddItem(0);
            }
        }
        /// <summary>
        /// Reads the pack data offset and count, then, after skipping to id 9, one size per pack
        /// stream, with optional CRCs under id 10. Without CRCs every pack stream gets defined
        /// false and CRC 0. Returns the offset read from the header.
        /// </summary>
        private long ReadPackInfo(long dataOffset, UInt64List packSizes, BoolList packCrcsDefined, IntList packCrcs)
        {
            dataOffset = this.ReadNumber();
            int packCount = this.ReadNumberAsInt();
            this.SkipToAttribute(9);
            packSizes.Clear();
            for (int index = 0; index < packCount; index++)
            {
                packSizes.Add(this.ReadNumber());
            }
            while (true)
            {
                int id = this.ReadId();
                if (id == 0)
                {
                    break;
                }
                if (id == 10)
                {
                    this.ReadHashDigests(packCount, packCrcsDefined, packCrcs);
                }
                else
                {
                    this.SkipData();
                }
            }
            if (packCrcsDefined.IsEmpty())
            {
                Ixvazo.ArchiveReader.FillBoolList(packCrcsDefined, packCount, false);
                packCrcs.Reset();
                for (int index = 0; index < packCount; index++)
                {
                    packCrcs.AddItem(0);
                }
            }
            return dataOffset;
        }
        /// <summary>
        /// Reads a defined vector, or all-defined when its leading byte is non-zero. A 4-byte
        /// little-endian digest follows for each defined entry, and undefined entries get 0, so
        /// digests always ends with count values.
        /// </summary>
        private void ReadHashDigests(int count, BoolList defined, IntList digests)
        {
            this.ReadBoolVectorOrAll(count, defined);
            digests.Reset();
            for (int index = 0; index < count; index++)
            {
                int digest = 0;
                if (defined.Get(index))
                {
                    digest = this.ReadUInt32();
                }
                digests.AddItem(digest);
            }
        }
        /// <summary>
        /// Reads the folder count after id 11, an external switch, and each folder's coders. After
        /// id 12 come unpack sizes, as many per folder as GetTotalInStreamCount returns. An
        /// optional id 10 section then sets every folder's HasCrc and Crc.
        /// </summary>
        private void ReadUnpackInfo(ExternalDataList externals, FolderList folders)
        {
            this.SkipToAttribute(11);
            int folderCount = this.ReadNumberAsInt();
            this.ReadExternalSwitch(externals);
            folders.Clear();
            for (int index = 0; index < folderCount; index++)
            {
                Folder folder = new Folder();
                folders.Add(folder);
                this.ReadFolder(folder);
            }
            this.SkipToAttribute(12);
            for (int index = 0; index < folderCount; index++)
            {
                Folder folder = folders.Get(index);
                int sizeCount = folder.GetTotalInStreamCount();
                for (int sizeIndex = 0; sizeIndex < sizeCount; sizeIndex++)
                {
                    folder.UnpackSizes.Add(this.ReadNumber());
                }
            }
            while (true)
            {
                int id = this.ReadId();
                if (id == 0)
                {
                    break;
                }
                if (id == 10)
                {
                    BoolList crcDefined = new BoolList();
                    IntList crcs = new IntList();
                    this.ReadHashDigests(folderCount, crcDefined, crcs);
                    for (int index = 0; index < folderCount; index++)
                    {
                        Folder folder = folders.Get(index);
                        folder.HasCrc = crcDefined.Get(index);
                        folder.Crc = crcs.GetAt(index);
                    }
                }
                else
                {
                    this.SkipData();
                }
            }
        }
        /// <summary>
        /// Decodes a packed header and makes it the parse buffer. Its streams info is read with no
        /// externals, and only folder 0 and the first pack stream are used. The packed bytes are
        /// read from baseOffset plus the header's pack position, so base 32 and position 1000 read
        /// from file offset 1032. Returns that pack position.
        /// </summary>
        private long ReadEncodedHeader(long baseOffset, long dataOffset, ExternalDataList externals)
        {
            UInt64List packSizes = new UInt64List();
            BoolList packCrcsDefined = new BoolList();
            IntList packCrcs = new IntList();
            FolderList folders = new FolderList();
            IntList numUnpackStreams = new IntList();
            UInt64List unpackSizes = new UInt64List();
            BoolList digestsDefined = new BoolList();
            IntList digests = new IntList();
            long packPosition = this.ReadStreamsInfo(null, dataOffset, packSizes, packCrcsDefined, packCrcs, folders, numUnpackStreams, unpackSizes, digestsDefined, digests);
            Folder folder = folders.Get(0);
            StreamList packStreams = new StreamList();
            long offset = 0L;
            // Offsets start at 0 because decoding reads from input, a RandomAccessFile built over
            // just the packed bytes.
            for (int packIndex = 0; packIndex < packSizes.GetCount(); packIndex++)
            {
                PackedStreamInfo info = new PackedStreamInfo();
                info.Offset = offset;
                info.Size = packSizes.Get(packIndex);
                info.Crc = packCrcs.GetAt(packIndex);
                offset += info.Size;
                packStreams.AddItem(info);
            }
            // The decoded output is treated as a single stream: the header itself.
            this.IsAesEncrypted = folder.IsAesEncrypted();
            folder.NumUnpackStreams = 1;
            long packedSize = packSizes.Get(0);
            // The packed size must fit an int-indexed array and the file length, checked before
            // allocating.
            if (packedSize < 0L || packedSize > 2147483647L || packedSize > this.stream.Length)
            {
                this.ThrowFormatInvalid("Packed header size invalid");
            }
            byte[] packed = new byte[(int)packedSize];
            new BindingInStream(this.stream, baseOffset + packPosition, packedSize).Read(packed, 0, packed.Length);
            RandomAccessFile input = null;
            try
            {
                input = new RandomAccessFile(packed);
            }
            catch (System.IO.IOException ex)
            {
                throw new PgpException(ex);
            }
            // A null store makes every password-requiring coder use this.password.
            Ixvazo.ArchiveReader.DecryptFolderCoders(folder, 0, null, true, this.password);
            // Empty temp path for both the output stream and DecodeFolder; the decoded bytes come
            // back through GetBuffer.
            TempBackedStream output = new TempBackedStream("");
            Ixvazo.ArchiveReader.DecodeFolder(folder, packStreams, "", input, (IWritableStream)output);
            byte[] header = output.GetBuffer();
            this.SetHeaderBuffer(header, header.Length);
            return packPosition;
        }
        /// <summary>
        /// Reads a folder's coders, bind pairs and packed-stream indexes. Each coder starts with a
        /// flags byte. Its low four bits give the method id length, 16 marks explicit in/out stream
        /// counts (otherwise 1 and 1), and 32 marks a properties block. 128 is rejected.
        /// </summary>
        private void ReadFolder(Folder folder)
        {
            int coderCount = this.ReadNumberAsInt();
            folder.Coders.Clear();
            int totalInStreams = 0;
            int totalOutStreams = 0;
            for (int index = 0; index < coderCount; index++)
            {
                int flags = this.ReadByte();
                // idBytes holds 15 bytes, room for any 4-bit length, so the id bytes are consumed
                // before lengths over 8 are rejected.
                int idSize = flags & 15;
                byte[] idBytes = new byte[15];
                this.ReadBytes(idBytes, 0, idSize);
                if (idSize > 8)
                {
                    this.ThrowFormatInvalid();
                }
                long methodId = 0L;
                // The id is big-endian, with the last byte read least significant; bytes 0x12,
                // 0x34 give 0x1234.
                for (int byteIndex = 0; byteIndex < idSize; byteIndex++)
                {
                    long value = (long)(idBytes[idSize - 1 - byteIndex] & 255);
                    methodId |= value << 8 * byteIndex;
                }
                CoderInfo coder = CoderInfo.FromId(methodId);
                folder.Coders.Add(coder);
                if ((flags & 16) != 0)
                {
                    coder.NumInStreams = this.ReadNumberAsInt();
                    coder.NumOutStreams = this.ReadNumberAsInt();
                }
                else
                {
                    coder.NumInStreams = 1;
                    coder.NumOutStreams = 1;
                }
                if ((flags & 32) != 0)
                {
                    int propertiesSize = this.ReadNumberAsInt();
                    // A properties block may not exceed the bytes left in the header.
                    if (propertiesSize < 0 || propertiesSize > this.GetRemainingHeaderBytes())
                    {
                        this.ThrowFormatInvalid();
                    }
                    coder.Properties = new byte[propertiesSize];
                    this.ReadBytes(coder.Properties, 0, propertiesSize);
                }
                if ((flags & 128) != 0)
                {
                    this.ThrowFormatInvalid();
                }
                totalInStreams += coder.NumInStreams;
                totalOutStreams += coder.NumOutStreams;
            }
            // All outputs but one are bound, giving totalOutStreams - 1 bind pairs, each read as
            // an input index then an output index.
            int bindPairCount = totalOutStreams - 1;
            folder.BindPairs.Clear();
            for (int index = 0; index < bindPairCount; index++)
            {
                BindPair pair = new BindPair();
                pair.InIndex = this.ReadNumberAsInt();
                pair.OutIndex = this.ReadNumberAsInt();
                folder.BindPairs.AddItem(pair);
            }
            if (totalInStreams < bindPairCount)
            {
                this.ThrowFormatInvalid();
            }
            // Inputs without a bind pair are fed from pack streams. With one such input, its index
            // is found as the first input lacking a pair; with several, their indexes are read
            // explicitly. Example: one 1-in/1-out coder has no bind pairs, so input 0 is the only
            // packed stream.
            int packedCount = totalInStreams - bindPairCount;
            folder.PackedStreams.Reset();
            if (packedCount == 1)
            {
                for (int index = 0; index < totalInStreams; index++)
                {
                    if (folder.FindBindPairByInIndex(index) < 0)
                    {
                        folder.PackedStreams.AddItem(index);
                        break;
                    }
                }
                if (folder.PackedStreams.GetCount() != 1)
                {
                    this.ThrowFormatInvalid();
                    return;
                }
            }
            else
            {
                for (int index = 0; index < packedCount; index++)
                {
                    folder.PackedStreams.AddItem(this.ReadNumberAsInt());
                }
            }
        }
        /// <summary>
        /// Replaces the list contents with count copies of value; count 0 leaves it empty.
        /// </summary>
        private static void FillBoolList(BoolList list, int count, bool value)
        {
            list.Clear();
            for (int index = 0; index < count; index++)
            {
                list.Add(value);
            }
        }
        /// <summary>
        /// Little-endian: the byte at offset supplies the lowest 8 bits, so 0x34, 0x12 give 0x1234.
        /// </summary>
        private static int ReadUInt16LE(byte[] data, int offset)
        {
            int result = 0;
            for (int index = 0; index < 2; index++)
            {
                int value = (int)data[offset + index];
                result |= (value & 255) << index * 8;
            }
            return result;
        }
        /// <summary>
        /// Four little-endian bytes into an int; a set top bit gives a negative value, the same bit
        /// pattern ComputeCrc produces by casting.
        /// </summary>
        private static int ReadInt32LE(byte[] data, int offset)
        {
            int result = 0;
            for (int index = 0; index < 4; index++)
            {
                int value = (int)data[offset + index];
                result |= (value & 255) << index * 8;
            }
            return result;
        }
        /// <summary>
        /// Each half is masked to 32 unsigned bits, so a negative low word does not sign-extend
        /// into the high word; the high word comes from offset + 4.
        /// </summary>
        private static long ReadInt64LE(byte[] data, int offset)
        {
            return (long)(4294967295u & (uint)Ixvazo.ArchiveReader.ReadInt32LE(data, offset + 4)) << 32 | (long)(4294967295u & (uint)Ixvazo.ArchiveReader.ReadInt32LE(data, offset));
        }
        /// <summary>
        /// Layout for 64-bit per-file values: a defined vector (or all-defined), an external
        /// switch, then 8 bytes per defined file. Undefined entries get 0, so values gains exactly
        /// count entries.
        /// </summary>
        private void ReadUInt64Values(ExternalDataList externals, UInt64List values, int count)
        {
            BoolList defined = new BoolList();
            this.ReadBoolVectorOrAll(count, defined);
            this.ReadExternalSwitch(externals);
            for (int index = 0; index < count; index++)
            {
                long value = 0L;
                if (defined.Get(index))
                {
                    value = this.ReadUInt64();
                }
                values.Add(value);
            }
        }
        /// <summary>
        /// Unpacks count bits, most significant first, reading a new byte every 8. Count 3 over
        /// byte 0xA0 gives true, false, true. Count 0 reads nothing and leaves the list empty.
        /// </summary>
        private void ReadBoolVector(int count, BoolList list)
        {
            list.Clear();
            int current = 0;
            int mask = 0;
            for (int index = 0; index < count; index++)
            {
                if (mask == 0)
                {
                    current = this.ReadByte();
                    mask = 128;
                }
                list.Add((current & mask) != 0);
                mask >>= 1;
            }
        }
        /// <summary>
        /// A non-zero leading byte means all count entries are true and no bit vector follows; zero
        /// means a bit vector follows.
        /// </summary>
        private void ReadBoolVectorOrAll(int count, BoolList list)
        {
            if (this.ReadByte() == 0)
            {
                this.ReadBoolVector(count, list);
                return;
            }
            list.Clear();
            for (int index = 0; index < count; index++)
            {
                list.Add(true);
            }
        }
        /// <summary>
        /// Reads ids until one equals attribute, and id 0 before that is a format error. For each
        /// other id, one more byte is read and dropped.
        /// </summary>
        private void SkipToAttribute(int attribute)
        {
            while (true)
            {
                int id = this.ReadId();
                if (id == attribute)
                {
                    break;
                }
                if (id == 0)
                {
                    this.ThrowFormatInvalid();
                }
                this.ReadByte();
            }
        }
        private void SkipData()
        {
        }
        /// <summary>
        /// Bytes left to parse: within headerBuffer when one is active, otherwise from the file
        /// position to its end. Used to bound counts and sizes before allocating.
        /// </summary>
        private long GetRemainingHeaderBytes()
        {
            if (this.headerBuffer != null && this.headerBuffer.Length != 0)
            {
                return Math.Min(this.headerBuffer.Length, this.headerLength) - this.headerPosition;
            }
            try
            {
                return this.stream.Length - this.stream.GetPosition();
            }
            catch (System.IO.IOException ex)
            {
                throw new PgpException(ex);
            }
        }
        /// <summary>
        /// Skips one byte at a time through ReadByte, so a skip may run from headerBuffer on into
        /// the stream like any other read.
        /// </summary>
        private void SkipBytes(long count)
        {
            for (long index = 0L; index < count; index++)
            {
                this.ReadByte();
            }
        }
        /// <summary>
        /// Reads 16-bit little-endian units until a zero unit, which is not appended; bytes 0x41,
        /// 0x00, 0x00, 0x00 give "A".
        /// </summary>
        private string ReadName()
        {
            TextBuffer2 builder = new TextBuffer2();
            byte[] pair = new byte[2];
            while (true)
            {
                this.ReadBytes(pair, 0, 2);
                int character = Ixvazo.ArchiveReader.ReadUInt16LE(pair, 0);
                if (character == 0)
                {
                    break;
                }
                builder.AppendChar((char)character);
            }
            return builder.ToText();
        }
        /// <summary>
        /// Ids use the same variable-length encoding as numbers, truncated to int.
        /// </summary>
        private int ReadId()
        {
            return (int)this.ReadNumber();
        }
        private int ReadNumberAsInt()
        {
            return (int)this.ReadNumber();
        }
        /// <summary>
        /// Each leading one bit of the first byte adds one little-endian byte, and the first zero
        /// bit ends the number; the first byte's remaining low bits become its top part. Example:
        /// 0x05 is 5. For 0x81, 0x10, the value 0x10 is read, then (0x81 &amp; 0x3F) &lt;&lt; 8 =
        /// 256 is added, giving 272. A first byte of 0xFF takes eight full bytes.
        /// </summary>
        private long ReadNumber()
        {
            int first = this.ReadByte();
            int mask = 128;
            long value = 0L;
            for (int index = 0; index < 8; index++)
            {
                if ((first & mask) == 0)
                {
                    long high = (long)(first & mask - 1);
                    value += high << index * 8;
                    break;
                }
                value |= (long)this.ReadByte() << 8 * index;
                mask >>= 1;
            }
            return value;
        }
        private int ReadUInt32()
        {
            byte[] data = new byte[4];
            this.ReadBytes(data, 0, 4);
            return Ixvazo.ArchiveReader.ReadInt32LE(data, 0);
        }
        private long ReadUInt64()
        {
            byte[] data = new byte[8];
            this.ReadBytes(data, 0, 8);
            return Ixvazo.ArchiveReader.ReadInt64LE(data, 0);
        }
        /// <summary>
        /// Fills up to count slots from ReadByte and returns how many were filled; it stops early
        /// only at the end of buffer.
        /// </summary>
        private int ReadBytes(byte[] buffer, int offset, int count)
        {
            int read = 0;
            for (int index = 0; index < count; index++)
            {
                int position = offset + index;
                if (position >= buffer.Length)
                {
                    break;
                }
                buffer[position] = (byte)this.ReadByte();
                read++;
            }
            return read;
        }
        /// <summary>
        /// Single byte source for parsing. While headerBuffer is active, it returns the next
        /// buffered byte and drops the buffer once headerPosition reaches its end or headerLength.
        /// After that, bytes come from stream, with IOException wrapped in PgpException. Results
        /// are masked to 0 through 255.
        /// </summary>
        private int ReadByte()
        {
            if (this.headerBuffer != null && this.headerBuffer.Length != 0)
            {
                byte value = this.headerBuffer[this.headerPosition];
                this.headerPosition++;
                if (this.headerPosition >= this.headerBuffer.Length || this.headerPosition >= this.headerLength)
                {
                    this.headerBuffer = null;
                    this.headerPosition = 0;
                    this.headerLength = 0;
                }
                return (int)value & 255;
            }
            try
            {
                return this.stream.Read() & 255;
            }
            catch (System.IO.IOException ex)
            {
                throw new PgpException(ex);
            }
        }
    }
}
