/*
 * Reads a ZIP archive's central directory into a ZipEntry array, opens entry data as decrypting
 * and decompressing streams, and rewrites the archive on disk to delete or replace entries.
 * Constructors wrap a path, byte array or stream in a RandomAccessFile Source and call
 * ReadCentralDirectory, which finds the end record, follows the Zip64 records when 32-bit fields
 * are saturated and parses each central header. OpenEntry checks the local header and stacks
 * SegmentStream, an optional decryptor and a CRC-checking decoder. DeleteEntries and UpdateEntries
 * stream the file front to back into a temp file, write new directory and end records, swap the
 * file in and parse it again. Most readers depend on the file position that the previous read
 * left.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Ixvazo
{
    internal class ZipArchive3
    {
        //==========================================================================================
        // Fields
        //==========================================================================================
        //------------------------------------------------------------------------------------------
        // Constants
        //------------------------------------------------------------------------------------------
        internal const long Mask32 = 4294967295L;
        //------------------------------------------------------------------------------------------
        // Variables
        //------------------------------------------------------------------------------------------
        internal string Charset = "";
        /// <summary>
        /// Set when the file exceeds 0xFFFFFFFF bytes, when any directory field is saturated or
        /// when a Zip64 end record is found. It makes ReadCentralDirectory parse Zip64 extras and
        /// makes the rewrite methods emit Zip64 end records.
        /// </summary>
        protected internal bool Zip64Required = false;
        internal string Comment = "";
        /// <summary>
        /// When true, LoadZip64Directory skips its total-disk and version-needed checks.
        /// </summary>
        private bool relaxedChecks;
        /// <summary>
        /// Created on the first AES entry and passed to each ZipAesReadStream that OpenEntry
        /// builds.
        /// </summary>
        internal AesExtraData AesData;
        internal RandomAccessFile Source;
        internal string ArchivePath = "";
        /// <summary>
        /// Indexed in central directory order, which OpenEntry, GetEntry and both rewrite methods
        /// rely on. Close sets it to null, and so does RefreshIfModified when the file has changed.
        /// </summary>
        internal ZipEntry[] Entries;
        /// <summary>
        /// Start of the central directory; the rewrite methods also treat it as the end of the last
        /// entry's local data.
        /// </summary>
        internal long CentralDirOffset;
        private bool extractionFlag = false;
        /// <summary>
        /// -1 until a directory has been read.
        /// </summary>
        public int EntryCount = -1;
        /// <summary>
        /// Receives each validation error through HandleError and decides whether processing goes
        /// on.
        /// </summary>
        private ISpanReader spanReader;
        /// <summary>
        /// Constructors parse the directory at once only while this is true.
        /// </summary>
        private bool readOnOpen = true;
        /// <summary>
        /// Working buffer: FindExtraField leaves the extra data with one record removed here, and
        /// ApplyZip64Extra takes the shortened copy back.
        /// </summary>
        internal byte[] ExtraBuffer;
        /// <summary>
        /// Allocated with 2000 bytes on the first copy and reused afterwards.
        /// </summary>
        private byte[] copyBuffer;
        /// <summary>
        /// Modification time recorded by SuspendChanges; RefreshIfModified and HasChangedOnDisk
        /// compare against it.
        /// </summary>
        private long lastModifiedAtSuspend;
        /// <summary>
        /// While true, Source is already closed, so Close must not close it again.
        /// </summary>
        private bool suspended;
        /// <summary>
        /// Empty means no password; OpenEntry refuses encrypted entries in that case.
        /// </summary>
        protected internal byte[] Password = new byte[0];

        //==============================================================================================
        // Constructor
        //==============================================================================================
        public ZipArchive3(ISpanReader reader)
        {
            spanReader = reader;
        }

        public virtual void SetPassword(byte[] password)
        {
            Password = password;
        }

        public ZipArchive3(string path, string charset, ISpanReader reader, bool relaxed) : this(reader)
        {
            relaxedChecks = relaxed;
            Charset = charset;
            ArchivePath = path;
            FilePath file = new FilePath(path);
            // A file longer than 0xFFFFFFFF bytes is treated as Zip64 before parsing, since its
            // offsets may need more than 32 bits.
            if (file.Length > Mask32)
            {
                Zip64Required = true;
            }
            Source = new RandomAccessFile(file, "r");
            try
            {
                if (readOnOpen)
                {
                    this.ReadCentralDirectory();
                }
            }
            catch (Exception ex)
            {
                // A parse failure closes the file handle before the exception leaves the
                // constructor.
                Source.Close();
                throw ex;
            }
        }

        public ZipArchive3(byte[] data, string charset, ISpanReader reader, bool relaxed) : this(reader)
        {
            relaxedChecks = relaxed;
            Charset = charset;
            // ArchivePath stays empty because the archive comes from a byte array rather than a
            // path.
            ArchivePath = "";
            Source = new RandomAccessFile(data);
            if (readOnOpen)
            {
                this.ReadCentralDirectory();
            }
        }

        public ZipArchive3(ByteStream2 stream, string charset, ISpanReader reader, bool relaxed) : this(reader)
        {
            relaxedChecks = relaxed;
            Charset = charset;
            // ArchivePath stays empty because the archive comes from a stream rather than a path.
            ArchivePath = "";
            Source = new RandomAccessFile(stream);
            if (readOnOpen)
            {
                this.ReadCentralDirectory();
            }
        }

        //==============================================================================================
        // Public methods
        //==============================================================================================
        public void SetExtractionFlag(bool value)
        {
            extractionFlag = value;
        }

        //==============================================================================================
        // Private methods
        //==============================================================================================
        private static long ParseLittleEndian(byte[] data, int offset, int size)
        {
            if (offset > data.Length - (size - 1))
            {
                throw new IOException("Internal out of bounds error in ParseLeShort.");
            }
            long result = 0;
            // Works from the last byte down, shifting left each time, so the first byte ends up
            // least significant: the bytes 0x34 0x12 give 0x1234 (4660).
            for (int index = size - 1; index >= 0; index--)
            {
                result = result << 8 | ((long)data[offset + index] & 0xFF);
            }
            return result;
        }

        public static int ReadInt16(byte[] data, int offset)
        {
            return (int)ParseLittleEndian(data, offset, 2);
        }

        public static int ReadInt32(byte[] data, int offset)
        {
            // The cast keeps the low 32 bits, so 0xFFFFFFFF comes back as -1.
            return (int)ParseLittleEndian(data, offset, 4);
        }

        public static long ReadInt64(byte[] data, int offset)
        {
            return ParseLittleEndian(data, offset, 8);
        }

        internal int ReadByte()
        {
            // Masking turns the signed byte result into 0 to 255.
            return Source.ReadByte() & 0xFF;
        }

        internal int ReadUInt16()
        {
            // C# evaluates the left operand first, so the first byte read becomes the low byte.
            // Swapping the operands would reverse the byte order.
            return ReadByte() | ReadByte() << 8;
        }

        internal int ReadUInt32()
        {
            // The result is a signed int, so values of 2^31 and above come out negative, and
            // callers mask with Mask32: FF FF FF FF reads as -1 and masks to 4294967295.
            return ReadUInt16() | ReadUInt16() << 16;
        }

        internal long ReadUInt64()
        {
            // The low half is read first. Both halves are masked so that a negative low half does
            // not spill into the upper 32 bits.
            return ReadUInt32() & Mask32 | (ReadUInt32() & Mask32) << 32;
        }

        /// <summary>
        /// Uses UTF-8 when the entry's UTF-8 flag is set, otherwise the configured Charset, or the
        /// platform default when Charset is empty.
        /// </summary>
        internal string ReadString(int length, bool utf8)
        {
            byte[] buffer = new byte[length];
            Source.Read(buffer, 0, buffer.Length);
            if (utf8)
            {
                return StringHelper.DecodeUtf8(buffer);
            }
            if (!Charset.Equals(""))
            {
                return StringHelper.Decode(buffer, Charset);
            }
            return StringHelper.DecodeDefault(buffer);
        }

        /// <summary>
        /// Reads the Zip64 locator, which sits just before the end record, and then the Zip64 end
        /// record it points to. The 64-bit entry count and directory offset found there replace the
        /// saturated values from the end record.
        /// </summary>
        internal void LoadZip64Directory(long endRecordPosition)
        {
            // Check for the Zip64 signature
            long position = endRecordPosition - 20L + 1L;
            // The first probe lands exactly 20 bytes (the locator's size) before the end record.
            // If the signature is not there, the search walks back one byte at a time.
            do
            {
                position--;
                // Stops at the file start or 65557 bytes from the end, the same window used to
                // find the end record.
                if ((position < 0L) || (Source.Length - position > 65557L))
                {
                    throw new PgpException(101, "The central directory was not found.");
                }
                Source.Seek(position);
            } while (ReadUInt32() != 117853008);
            // The locator's own disk number must be 0.
            if (ReadUInt32() != 0)
            {
                throw new PgpException(101, "Archives spanning multiple disks are not supported.");
            }
            // Get the Zip64 end of central directory offset
            long zip64EndOffset = ReadUInt64();
            // NumberOfDisks
            if ((!relaxedChecks) && (ReadUInt32() != 1))
            {
                // Raised when the locator's total disk count is not 1; relaxedChecks skips this
                // test.
                throw new PgpException(101, "Archives spanning multiple disks are not supported.");
            }
            // Jumps to the Zip64 end record using the 64-bit offset held in the locator.
            Source.Seek(zip64EndOffset);
            if (ReadUInt32() != 101075792)
            {
                throw new PgpException(101, "The Zip64 central directory was not found.");
            }
            // Skips the record size and then the version made by; the version needed comes next.
            ReadUInt64();
            ReadUInt16();
            int versionNeeded = ReadUInt16();
            if ((!relaxedChecks) && (versionNeeded > 45))
            {
                throw new PgpException(101, "The archive was created using an unsupported version of Zip.");
            }
            // One 8-byte read covers the two 4-byte disk number fields, which must both be zero.
            if (ReadUInt64() != 0L)
            {
                throw new PgpException(101, "Archives spanning multiple disks are not supported.");
            }
            // Skips the entries-on-this-disk count; the total count comes next.
            ReadUInt64();
            long totalEntries = ReadUInt64();
            // Each central header takes at least 46 bytes, so a larger count cannot fit in the
            // file: a 1 MiB file allows at most 22795 entries.
            if ((totalEntries < 0L) || (totalEntries > Source.Length / ZipConstants.CentralHeaderSize))
            {
                throw new PgpException(101, "Invalid number of entries in the Zip64 central directory.");
            }
            EntryCount = (int)totalEntries;
            // Skips the directory size; the directory offset comes last.
            ReadUInt64();
            CentralDirOffset = ReadUInt64();
        }

        private byte[] ExtractZip64Extra()
        {
            // Removes the Zip64 record (ID 1) from ExtraBuffer while returning its data.
            return FindExtraField(this.ExtraBuffer, 1, true);
        }

        /// <summary>
        /// Walks extra data as records, each a 2-byte ID, a 2-byte length and that many data bytes,
        /// and returns the first record with headerId, or an empty array. Example: 20 bytes holding
        /// an ID 0x000A record with 4 data bytes, then an ID 1 record with 8. A search for 1 skips
        /// to offset 8 and returns bytes 12 to 19. With removeField set, ExtraBuffer is left with
        /// only the first 8 bytes.
        /// </summary>
        private byte[] FindExtraField(byte[] extra, int headerId, bool removeField)
        {
            if (extra.Length == 0)
            {
                return new byte[0];
            }
            // Data that is present but shorter than one record header is malformed.
            if (extra.Length < 4)
            {
                throw new PgpException(101, "Invalid format for extra data.");
            }
            int offset = 0;
            int fieldLength;
            while (true)
            {
                // Landing exactly on the end means the ID is absent. Overshooting the end is
                // caught by the next check instead.
                if (offset == extra.Length)
                {
                    return new byte[0];
                }
                if (extra.Length < (offset + 4))
                {
                    throw new PgpException(101, "Invalid format for extra data.");
                }
                int id = ReadInt16(extra, offset);
                fieldLength = ReadInt16(extra, offset + 2);
                if (id == headerId)
                {
                    break;
                }
                offset += 4 + fieldLength;
            }
            byte[] field = new byte[fieldLength];
            // The record's data must lie wholly inside the buffer.
            if ((offset + 4 + fieldLength) > extra.Length)
            {
                throw new PgpException(101, "Unexpected end to extra data.");
            }
            SystemUtils.CopyElements(extra, offset + 4, field, 0, field.Length);
            if (!removeField)
            {
                return field;
            }
            // The removed record takes 4 header bytes plus its data; the bytes before and after it
            // are joined.
            ExtraBuffer = new byte[extra.Length - (field.Length + 4)];
            SystemUtils.CopyElements(extra, 0, ExtraBuffer, 0, offset);
            SystemUtils.CopyElements(extra, offset + 4 + field.Length, ExtraBuffer, offset, ExtraBuffer.Length - offset);
            return field;
        }

        /// <summary>
        /// Removes the Zip64 record from an entry's extra data and uses it to fill in each
        /// saturated field. The extra data without that record is stored back, so the rewrite
        /// methods, which emit a freshly built Zip64 record ahead of the stored extra data, do not
        /// carry the old one along.
        /// </summary>
        private void ApplyZip64Extra(ZipEntry entry)
        {
            byte[] extra = entry.GetExtraData();
            ExtraBuffer = extra;
            byte[] zip64 = this.ExtractZip64Extra();
            extra = ExtraBuffer;
            entry.SetExtraData(extra);
            // Marks the entry as Zip64 only when a record was actually found.
            if (zip64.Length != 0)
            {
                entry.SetZip64(true);
            }
            // Process Zip64 fields
            int offset = 0;
            // Only saturated fields take a value, in fixed order, each consuming the next 8 bytes:
            // first the GetCompressedSize slot (the uncompressed size), then GetHeaderOffset (the
            // compressed size), then GetArchiveLength (the local header offset). A record that is
            // missing or too short makes the read throw.
            if (entry.GetCompressedSize() == Mask32)
            {
                entry.SetCompressedSize(ReadInt64(zip64, offset));
                offset += 8;
            }
            if (entry.GetHeaderOffset() == Mask32)
            {
                entry.SetHeaderOffset(ReadInt64(zip64, offset));
                offset += 8;
            }
            if (entry.GetArchiveLength() == Mask32)
            {
                entry.SetArchiveLength(ReadInt64(zip64, offset));
                offset += 8;
            }
        }

        /// <summary>
        /// A local header's Zip64 record must hold exactly two 8-byte values, the uncompressed size
        /// and then the compressed size. They are parked in the GetCompressedSize and
        /// GetHeaderOffset slots of a throwaway entry, matching how those slots are used elsewhere.
        /// Any other length throws with the offset reached, 16.
        /// </summary>
        private ZipEntry ParseLocalZip64Extra(byte[] extra)
        {
            ZipEntry entry = new ZipEntry("dummy");
            ExtraBuffer = extra;
            byte[] zip64 = this.ExtractZip64Extra();
            int offset = 0;
            entry.SetCompressedSize(ReadInt64(zip64, offset));
            offset += 8;
            entry.SetHeaderOffset(ReadInt64(zip64, offset));
            offset += 8;
            if (offset != zip64.Length)
            {
                throw new PgpException(101, "Invalid Zip64 Local Extra Data Header. [" + offset + "]");
            }
            return entry;
        }

        /// <summary>
        /// Scans backward one byte at a time from position for a central header signature and
        /// returns its offset, or -1 once it passes the file start. ReadCentralDirectory calls it
        /// at most once per parse, when the recorded directory offset does not point at a header.
        /// </summary>
        internal long FindCentralHeader(long position)
        {
            Source.GetFilePointer();
            for (; 0L <= position; position--)
            {
                Source.Seek(position);
                if (ReadUInt32() == 33639248)
                {
                    return position;
                }
            }
            return -1L;
        }

        /// <summary>
        /// Scans forward from offset 0 up to the current file pointer, counting local header
        /// signatures, and returns the offset of the match numbered index (counting from 0), or -1.
        /// After a match the scan jumps ahead 5 bytes. The file pointer moves, so the caller saves
        /// and restores it.
        /// </summary>
        internal long FindLocalHeader(int index)
        {
            long limit = Source.GetFilePointer();
            int found = -1;
            for (long position = 0; position < limit - 4; position++)
            {
                Source.Seek(position);
                if (ReadUInt32() == 67324752)
                {
                    found++;
                    if (found == index)
                    {
                        return position;
                    }
                    position += 4;
                    continue;
                }
            }
            return -1L;
        }

        /// <summary>
        /// Finds the end record, reads the entry count, directory offset and archive comment, then
        /// parses one central header per entry into Entries. If a header signature is wrong, one
        /// backward rescan is tried before giving up.
        /// </summary>
        internal void ReadCentralDirectory()
        {
            // Find the end of central directory record
            long searchPosition = Source.Length - 22L;
            // Starts 22 bytes from the end, where a record with no comment would sit, and moves
            // back one byte per probe: a 100-byte archive without a comment matches on the first
            // probe, at offset 78. searchPosition is decremented after each seek, so it ends one
            // byte before the record found.
            do
            {
                // 0x10015 is 65557: the 22-byte record plus the largest 16-bit comment length. No
                // valid end record can start further from the end.
                if ((0L <= searchPosition) && (Source.Length - searchPosition <= 0x10015L))
                {
                    Source.Seek(searchPosition--);
                }
                else
                {
                    throw new PgpException(101, "The central directory was not found.");
                }
            } while (ReadUInt32() != 101010256);
            // Reading the signature left the pointer 4 bytes past the record start.
            long endRecord = Source.GetFilePointer() - 4L;
            // This record's disk number must be 0.
            if (ReadUInt16() != 0)
            {
                throw new PgpException(101, "Archives spanning multiple disks are not supported.");
            }
            Source.Seek(endRecord + 10L);
            // The total entry count is at offset 10 and the directory offset at 16.
            EntryCount = ReadUInt16();
            Source.Seek(endRecord + 16L);
            // Mask32 is 0xFFFFFFFF. It serves both as the mask that keeps an offset at or above
            // 2^31 positive and as the saturated value meaning the real number is stored in a
            // Zip64 record.
            CentralDirOffset = (ReadUInt32() & Mask32);
            // A field at its 32-bit or 16-bit ceiling means the real values are in the Zip64
            // records, which overwrite both.
            if ((CentralDirOffset == Mask32) || (EntryCount == 65535))
            {
                Zip64Required = true;
                this.LoadZip64Directory(endRecord);
            }
            // The comment length sits at offset 20 whether or not the Zip64 records were read, so
            // the position is set explicitly.
            Source.Seek(endRecord + 20L);
            int commentLength = ReadUInt16();
            if (commentLength > 0)
            {
                Comment = ReadString(commentLength, false);
            }
            Source.Seek(CentralDirOffset);
            // Sized from the count, so every slot is filled only if every header parses.
            Entries = new ZipEntry[EntryCount];
            // Allows one recovery per parse.
            bool rescanned = false;
            for (int index = 0; index < EntryCount; index++)
            {
                long headerStart = Source.GetFilePointer();
                if (ReadUInt32() != 33639248)
                {
                    if (!rescanned)
                    {
                        rescanned = true;
                        // Searches backward from just before the end record. On success the same
                        // index is retried at the new offset.
                        long found = FindCentralHeader(searchPosition);
                        if ((found >= 0L))
                        {
                            CentralDirOffset = found;
                            Source.Seek(CentralDirOffset);
                            index--;
                            continue;
                        }
                    }
                    throw new PgpException(101, "Wrong central directory signature.");
                }
                // A central header holds the version needed at offset 6, followed by the flag
                // word, method, DOS time and date as one 32-bit value, CRC, both sizes and the
                // three lengths, all read in sequence.
                Source.Seek(headerStart + 6L);
                int versionNeeded = ReadUInt16();
                Source.Seek(headerStart + 8L);
                int flags = ReadUInt16();
                // Bit 0 marks encryption, and bit 11 marks UTF-8 names and comments.
                bool encrypted = ((flags & 1) == 1);
                bool utf8 = ((flags & 0x800) == 0x800);
                int method = ReadUInt16();
                int dosTime = ReadUInt32();
                int crc = ReadUInt32();
                long compressedSize = ReadUInt32() & Mask32;
                long uncompressedSize = ReadUInt32() & Mask32;
                int nameLength = ReadUInt16();
                int extraLength = ReadUInt16();
                int entryCommentLength = ReadUInt16();
                // Skips the disk-start and internal-attribute fields; the external attributes
                // follow.
                ReadUInt16();
                ReadUInt16();
                int attributes = ReadUInt32();
                Source.Seek(headerStart + 42L);
                long localOffset = ReadUInt32() & Mask32;
                // Once set, Zip64Required stays on, so this entry and every later one with extra
                // data goes through ApplyZip64Extra.
                if ((localOffset == Mask32) || (compressedSize == Mask32) || (uncompressedSize == Mask32))
                {
                    Zip64Required = true;
                }
                // A zero local offset is normal for the first entry. For later entries, or after a
                // rescan, the offset is recovered by counting local header signatures from the
                // file start, and stays zero if none is found.
                if (localOffset == 0L)
                {
                    if (rescanned || (index > 0))
                    {
                        long savedPosition = Source.GetFilePointer();
                        long headerOffset = this.FindLocalHeader(index);
                        if (-1 < headerOffset)
                        {
                            localOffset = headerOffset;
                        }
                        Source.Seek(savedPosition);
                    }
                }
                // The name bytes follow the fixed 46-byte header directly.
                string name = ReadString(nameLength, utf8);
                ZipEntry entry = new ZipEntry(name);
                // Method 99 marks AES, and the compression method is left unset here.
                if (method != 99)
                {
                    entry.SetCompressionMethod(method);
                }
                else
                {
                    entry.SetAesEncryption(true);
                }
                // Values go into slots whose names differ from what they hold: SetUncompressedSize
                // gets the CRC, SetCompressedSize the uncompressed size, SetHeaderOffset the
                // compressed size, SetIncluded the encryption bit, SetCrc the raw flag word,
                // SetDiskNumber the index and SetArchiveLength the local header offset. The rest
                // of this class reads them back through the same getters, so both sides must
                // change together.
                entry.SetUncompressedSize(crc & Mask32);
                entry.SetCompressedSize(uncompressedSize);
                entry.SetHeaderOffset(compressedSize);
                entry.SetDosTime(dosTime);
                entry.SetIncluded(encrypted);
                entry.SetCrc(flags);
                entry.SetVersionNeeded(versionNeeded);
                entry.SetAttributes(attributes);
                entry.SetDiskNumber(index);
                entry.SetArchiveLength(localOffset);
                if (extraLength > 0)
                {
                    byte[] extra = new byte[extraLength];
                    Source.Read(extra, 0, extra.Length);
                    // The extra data, which follows the name, is stored first; ApplyZip64Extra
                    // then replaces it with a copy that has no Zip64 record.
                    entry.SetExtraData(extra);
                    if (Zip64Required)
                    {
                        this.ApplyZip64Extra(entry);
                    }
                    // With flag bit 6 (64) set, the record with ID 23 goes to ReadAeVendorField.
                    // The lookup uses the original extra bytes, not the stripped copy.
                    if ((flags & 64) != 0)
                    {
                        byte[] vendorField = this.FindExtraField(extra, 23, false);
                        if ((vendorField != null) && (vendorField.Length != 0))
                        {
                            entry.ReadAeVendorField(vendorField);
                        }
                    }
                    if (entry.IsAesEncrypted())
                    {
                        // AES entries read their record with ID 39169, also from the original
                        // bytes.
                        byte[] aesField = this.FindExtraField(extra, 39169, false);
                        entry.ReadAesExtraField(aesField);
                        if (AesData == null)
                        {
                            AesData = new AesExtraData();
                        }
                    }
                }
                // The entry comment follows the extra data and is decoded the same way as the
                // name.
                if (entryCommentLength > 0)
                {
                    entry.SetComment(ReadString(entryCommentLength, utf8));
                }
                Entries[index] = entry;
            }
        }

        public ZipEntry GetEntry(int index)
        {
            return Entries[index];
        }

        /// <summary>
        /// canContinue is only the default answer. The span reader receives the message, index and
        /// path, and may change the one-element array. Mismatches reported with false throw unless
        /// the reader sets it; the DOS time mismatch is reported with true and is ignored unless
        /// the reader clears it.
        /// </summary>
        protected internal void HandleError(bool canContinue, PgpException error, int index)
        {
            bool[] proceed = new bool[1] { canContinue };
            spanReader.ReadSpanEntry(error.GetMessageText(), 0, index, ArchivePath, proceed);
            if (!proceed[0])
            {
                throw error;
            }
        }

        /// <summary>
        /// Compares an entry's local header with its directory values and returns the offset where
        /// the entry's data begins. Each mismatch goes through HandleError, so a span reader that
        /// allows continuing lets the remaining checks run.
        /// </summary>
        private long ValidateLocalHeader(ZipEntry entry, int index)
        {
            long headerStart = entry.GetArchiveLength();
            Source.Seek(headerStart);
            if (ReadUInt32() != 67324752)
            {
                this.HandleError(false, new PgpException(101, "Wrong local header signature"), index);
            }
            // In the local header the flag word is at offset 6, followed by the method, DOS time
            // and date, CRC and both sizes.
            Source.Seek(headerStart + 6L);
            int flags = ReadUInt16();
            if (entry.IsIncluded() != ((flags & 1) == 1))
            {
                this.HandleError(false, new PgpException(101, "Encryption bit mismatch"), index);
            }
            if (entry.GetEffectiveMethod() != ReadUInt16())
            {
                this.HandleError(false, new PgpException(101, "Compression method mismatch"), index);
            }
            long dosTime = ReadUInt32();
            // A zero time in the local header skips the comparison.
            if (dosTime != 0L)
            {
                if (entry.GetDosTime() != dosTime)
                {
                    this.HandleError(true, new PgpException(101, "Dos time mismatch"), index);
                }
            }
            Source.Seek(headerStart + 26L);
            int nameLength = ReadUInt16();
            int extraLength = ReadUInt16();
            // Example: a header at 1000 with an 8-byte name and 20 bytes of extra data puts the
            // data at 1058.
            long dataStart = headerStart + 30L + nameLength + extraLength;
            long uncompressedSize = 0L;
            long compressedSize = 0L;
            // With flag bit 3 set, the CRC and sizes come after the data, so the local fields are
            // not compared.
            if ((flags & 8) == 8)
            {
                return dataStart;
            }
            Source.Seek(headerStart + 14L);
            // GetUncompressedSize holds the CRC.
            if (entry.GetUncompressedSize() != (ReadUInt32() & Mask32))
            {
                HandleError(false, new PgpException(101, "CRC mismatch"), index);
            }
            long storedCompressed = ReadUInt32() & Mask32;
            long storedUncompressed = ReadUInt32() & Mask32;
            if (storedCompressed != Mask32)
            {
                compressedSize = storedCompressed;
            }
            if (storedUncompressed != Mask32)
            {
                uncompressedSize = storedUncompressed;
            }
            // If either size is saturated, both are taken from the local Zip64 record, because
            // ParseLocalZip64Extra requires both values.
            if (storedCompressed == Mask32 || storedUncompressed == Mask32)
            {
                Source.Seek(headerStart + 30L + nameLength);
                byte[] extra = new byte[extraLength];
                for (int position = 0; position < extraLength; position++)
                {
                    extra[position] = Source.ReadByte();
                }
                ZipEntry zip64 = this.ParseLocalZip64Extra(extra);
                compressedSize = zip64.GetHeaderOffset();
                uncompressedSize = zip64.GetCompressedSize();
            }
            // Compared against the GetCompressedSize slot (uncompressed) and the GetHeaderOffset
            // slot (compressed).
            if (uncompressedSize != entry.GetCompressedSize())
            {
                this.HandleError(false, new PgpException(101, "Decompressed size mismatch in local header"), index);
            }
            if (compressedSize != entry.GetHeaderOffset())
            {
                this.HandleError(false, new PgpException(101, "Compressed size mismatch in local header"), index);
            }
            return dataStart;
        }

        /// <summary>
        /// Writes byteCount bytes, low byte first: -1 with 4 bytes writes FF FF FF FF, the
        /// saturated marker.
        /// </summary>
        private void WriteLittleEndian(FileOutputStream output, long value, int byteCount)
        {
            for (int index = 0; index < byteCount; index++)
            {
                output.Write((int)(byte)(value >> (8 * index)));
            }
        }

        /// <summary>
        /// Copies count bytes from the source's current position in chunks of up to 2000. A
        /// negative count copies until a read comes back short.
        /// </summary>
        private void CopyBytes(RandomAccessFile input, FileOutputStream output, long count, ZipArchive2 archive)
        {
            if (copyBuffer == null)
            {
                copyBuffer = new byte[2000];
            }
            long remaining = count;
            int read = 0;
            long next;
            for (; remaining != 0L; remaining = next)
            {
                // With an archive given, a true GetRecordFile stops the copy before the next chunk
                // and leaves the output partial; WaitForTimeout(0) runs between chunks.
                if (archive != null)
                {
                    if (archive.GetRecordFile())
                    {
                        return;
                    }
                    archive.WaitForTimeout(0);
                }
                // Example: a count of 4500 is copied as 2000, 2000 and 500.
                int chunk = (remaining > 2000) || (remaining <= -1L) ? 2000 : (int)remaining;
                read = input.Read(copyBuffer, 0, chunk);
                output.Write(copyBuffer, 0, read);
                // A short read ends the loop even when bytes remain.
                next = (read == chunk) ? remaining - chunk : 0L;
            }
        }

        //==============================================================================================
        // Public methods
        //==============================================================================================
        public void DeleteEntries(bool[] deleted, ZipArchive2 archive)
        {
            // Rebuilds the archive in a temp file without the entries marked in deleted, then
            // swaps it in and parses it again. Source is read strictly front to back: local
            // records, then central headers, then the Zip64 and end records, and each step relies
            // on the position the previous step left.
            if (!Source.IsFileBacked())
            {
                throw new IOException("Delete is not currently supported for in-memory archives.");
            }
            FilePath tempFile = FilePath.CreateTempFile("ipwz", "tmp");
            FileOutputStream output = new FileOutputStream(tempFile);
            Source.Seek(0L);
            long[] newOffsets = new long[Entries.Length];
            long dataSize = 0L;
            int keptCount = 0;
            for (int index = 0; index < Entries.Length; index++)
            {
                long entrySize;
                // A record's size is the next record's offset minus its own, and for the last
                // record the directory offset minus its own. This holds only when records lie back
                // to back, in directory order, from offset 0.
                if (index == Entries.Length - 1)
                {
                    entrySize = CentralDirOffset - Entries[index].GetArchiveLength();
                }
                else
                {
                    entrySize = Entries[index + 1].GetArchiveLength() - Entries[index].GetArchiveLength();
                }
                // With delete events enabled, the handler may change each entry's flag before it
                // is acted on.
                if (archive.IsDeleteEventsEnabled())
                {
                    bool[] deleteFlag = new bool[] { deleted[index] };
                    archive.RaiseOperationStarting(index, deleteFlag);
                    deleted[index] = deleteFlag[0];
                }
                if (!deleted[index])
                {
                    keptCount++;
                    CopyBytes(Source, output, entrySize, archive);
                    // A stop request deletes the temp file and returns, leaving the original
                    // archive untouched.
                    if (archive.GetRecordFile())
                    {
                        output.Close();
                        tempFile.Delete();
                        return;
                    }
                    // The new offset is the total size of the kept records before this one: with
                    // sizes 100, 50 and 70 and the middle one deleted, the offsets are 0 and 100
                    // and dataSize ends at 170.
                    newOffsets[index] = dataSize;
                    dataSize += entrySize;
                }
                else
                {
                    long remaining = entrySize;
                    int step;
                    // SkipBytes takes an int, so big records are skipped in steps of
                    // 1,000,000,000: 2,500,000,000 becomes two full steps and then 500,000,000.
                    for (step = 1000000000; remaining > step; remaining -= step)
                    {
                        Source.SkipBytes(step);
                    }
                    Source.SkipBytes((int)remaining);
                }
                if (archive.IsDeleteEventsEnabled())
                {
                    archive.RaiseOperationEnded(index);
                }
            }
            // Second pass: each kept central header is copied with a new extra length and local
            // offset, and deleted headers are skipped whole.
            int centralSize = 0;
            for (int index = 0; index < Entries.Length; index++)
            {
                long headerStart = Source.GetFilePointer();
                Source.Seek(headerStart + 28L);
                int nameLength = ReadUInt16();
                Source.Seek(headerStart + 32L);
                int commentLength = ReadUInt16();
                Source.Seek(headerStart + 30L);
                int extraLength = ReadUInt16();
                Source.Seek(headerStart);
                if (deleted[index])
                {
                    Source.SkipBytes(46);
                    Source.SkipBytes(nameLength + commentLength + extraLength);
                    continue;
                }
                int zip64Length = 0;
                // Each value at or above 0xFFFFFFFF needs 8 bytes in the rebuilt Zip64 record,
                // plus a 4-byte record header: an entry whose only large value is its new offset
                // gets 12.
                if (Entries[index].GetHeaderOffset() > 4294967294L)
                {
                    zip64Length += 8;
                }
                if (Entries[index].GetCompressedSize() > 4294967294L)
                {
                    zip64Length += 8;
                }
                if (newOffsets[index] > 4294967294L)
                {
                    zip64Length += 8;
                }
                if (zip64Length > 0)
                {
                    zip64Length += 4;
                }
                // The first 30 bytes run through the name length. The old extra length is then
                // replaced, 10 bytes are copied (comment length, disk start, internal and external
                // attributes), and the old local offset is replaced.
                CopyBytes(Source, output, 30L, null);
                WriteLittleEndian(output, zip64Length + Entries[index].GetExtraData().Length, 2);
                Source.SkipBytes(2);
                CopyBytes(Source, output, 10L, null);
                if (newOffsets[index] > 4294967294L)
                {
                    WriteLittleEndian(output, -1L, 4);
                }
                else
                {
                    WriteLittleEndian(output, newOffsets[index], 4);
                }
                Source.SkipBytes(4);
                CopyBytes(Source, output, (long)nameLength, null);
                if (zip64Length > 0)
                {
                    // The record is ID 1, its data length, then the uncompressed size, compressed
                    // size and offset, each present only when large.
                    WriteLittleEndian(output, 1L, 2);
                    WriteLittleEndian(output, zip64Length - 4, 2);
                    if (Entries[index].GetCompressedSize() > 4294967294L)
                    {
                        WriteLittleEndian(output, Entries[index].GetCompressedSize(), 8);
                    }
                    if (Entries[index].GetHeaderOffset() > 4294967294L)
                    {
                        WriteLittleEndian(output, Entries[index].GetHeaderOffset(), 8);
                    }
                    if (newOffsets[index] > 4294967294L)
                    {
                        WriteLittleEndian(output, newOffsets[index], 8);
                    }
                }
                output.Write(Entries[index].GetExtraData());
                Source.SkipBytes(extraLength);
                CopyBytes(Source, output, (long)commentLength, null);
                // 46 fixed bytes plus the variable parts actually written.
                centralSize += 46 + nameLength + commentLength + Entries[index].GetExtraData().Length + zip64Length;
            }
            // After the last central header comes either a Zip64 end record or the end record;
            // finding the Zip64 one turns on Zip64 output.
            int signature = ReadUInt32();
            if (signature == 101075792)
            {
                Zip64Required = true;
            }
            if (this.Zip64Required)
            {
                // The Zip64 end record's signature and the 20 bytes before its counts are copied,
                // and the counts, directory size and offset are rewritten. The locator's signature
                // and disk field are copied next. Its record offset becomes dataSize +
                // centralSize, where the new Zip64 end record starts, and its disk total is
                // copied.
                WriteUInt32(signature, output);
                CopyBytes(Source, output, 20L, null);
                WriteLittleEndian(output, keptCount, 8);
                WriteLittleEndian(output, keptCount, 8);
                WriteLittleEndian(output, centralSize, 8);
                WriteLittleEndian(output, dataSize, 8);
                Source.SkipBytes(32);
                CopyBytes(Source, output, 8L, null);
                WriteLittleEndian(output, dataSize + centralSize, 8);
                Source.SkipBytes(8);
                CopyBytes(Source, output, 4L, null);
                signature = ReadUInt32();
            }
            // The end record's signature and disk numbers are copied. The counts are capped at
            // 65535, the directory size written, and the offset saturated under Zip64, otherwise
            // set to dataSize. The comment length and comment are then copied to the end.
            WriteUInt32(signature, output);
            CopyBytes(Source, output, 4L, null);
            int recordCount = keptCount;
            if ((recordCount > 65534))
            {
                recordCount = 65535;
            }
            for (int repeat = 0; repeat < 2; repeat++)
            {
                WriteLittleEndian(output, recordCount, 2);
            }
            WriteLittleEndian(output, centralSize, 4);
            if (Zip64Required)
            {
                WriteLittleEndian(output, -1L, 4);
            }
            else
            {
                WriteLittleEndian(output, dataSize, 4);
            }
            Source.SkipBytes(12);
            CopyBytes(Source, output, -1L, null);
            output.Close();
            Source.Close();
            // With inherited permissions, the temp file is copied over the original file and then
            // removed. Otherwise the original is deleted and the temp file renamed into its place.
            bool copyFile = archive.IsInheritPermissions();
            FilePath archiveFile = new FilePath(ArchivePath);
            if (!copyFile && !archiveFile.Delete())
            {
                throw new IOException("Unable to overwrite file " + ArchivePath + ".");
            }
            ReplaceFile(tempFile, archiveFile, copyFile);
            // Reopened read-only and parsed again so Entries and offsets match the new file.
            Source = new RandomAccessFile(archiveFile, "r");
            this.ReadCentralDirectory();
        }

        /// <summary>
        /// Rebuilds the archive, replacing the entries marked in replaced with the matching items
        /// from the list, and swaps the file in as DeleteEntries does. Here the central directory
        /// is written fresh from Entries, and the old directory is only stepped over to reach the
        /// end records.
        /// </summary>
        public void UpdateEntries(bool[] replaced, ObjectList items, ZipArchive2 archive)
        {
            if (!Source.IsFileBacked())
            {
                throw new IOException("Delete is not currently supported for in-memory archives.");
            }
            FilePath tempFile = FilePath.CreateTempFile("ipwz", "tmp");
            FileOutputStream output = new FileOutputStream(tempFile);
            Source.Seek(0L);
            long[] newOffsets = new long[Entries.Length];
            long dataSize = 0L;
            // Incremented for every entry, replaced or not, so it ends equal to Entries.Length.
            int entryCount = 0;
            for (int index = 0; index < Entries.Length; index++)
            {
                long entrySize;
                if (index == Entries.Length - 1)
                {
                    entrySize = CentralDirOffset - Entries[index].GetArchiveLength();
                }
                else
                {
                    entrySize = Entries[index + 1].GetArchiveLength() - Entries[index].GetArchiveLength();
                }
                if (!replaced[index])
                {
                    entryCount++;
                    CopyBytes(Source, output, entrySize, archive);
                    if (archive.GetRecordFile())
                    {
                        output.Close();
                        tempFile.Delete();
                        return;
                    }
                    newOffsets[index] = dataSize;
                    dataSize += entrySize;
                }
                else
                {
                    entryCount++;
                    long remaining = entrySize;
                    int step;
                    // Old records are skipped in steps of 100,000,000.
                    for (step = 100000000; remaining > step; remaining -= step)
                    {
                        Source.SkipBytes(step);
                    }
                    Source.SkipBytes((int)remaining);
                    // Each replaced entry gets its own writer over the temp output, using the
                    // archive's compressor.
                    ZipOutputWrapper writer = new ZipOutputWrapper(output, archive.CreateCompressor(), Charset);
                    writer.SetStreamBlocking(false);
                    // Auto flush is turned on when IsLegacyPlatformSecurity exceeds 4,200,000,000
                    // or when the archive holds at least 65534 entries.
                    if (((ArchiveComponentBase)archive).IsLegacyPlatformSecurity() > 4200000000L)
                    {
                        writer.SetAutoFlush(true);
                    }
                    if (archive.Entries().Size() >= 65534)
                    {
                        writer.SetAutoFlush(true);
                    }
                    bool renamed = false;
                    // If the item's file path equals the stored name, the old stored bytes are
                    // reused with the item's settings. Otherwise the item is written anew through
                    // archive.WriteEntry.
                    if (!((TarEntry2)items.Get(index)).GetFilePath().Equals(Entries[index].GetFileName()))
                    {
                        renamed = true;
                    }
                    ZipEntry newEntry = null;
                    if (!renamed)
                    {
                        ArchiveEntry item = (ArchiveEntry)items.Get(index);
                        newEntry = (ZipEntry)Entries[index].Clone();
                        ApplyEntrySettings(item, newEntry);
                        long headerStart = Entries[index].GetArchiveLength();
                        long storedSize = Entries[index].GetHeaderOffset();
                        // The data starts after the 30-byte local header, the name and the extra
                        // data, whose lengths are read from the local header.
                        Source.Seek(headerStart + 26L);
                        int localNameLength = ReadUInt16();
                        int localExtraLength = ReadUInt16();
                        long dataStart = headerStart + 30L + localNameLength + localExtraLength;
                        // The writer emits the header for the updated entry, then the old stored
                        // bytes (the compressed size, from the GetHeaderOffset slot) are copied
                        // verbatim and a data descriptor is added. Source is moved to the start of
                        // the next old record.
                        writer.SetStreamOptions(newEntry);
                        Source.Seek(dataStart);
                        CopyBytes(Source, output, storedSize, archive);
                        Source.Seek(headerStart + entrySize);
                        writer.WriteDataDescriptor();
                    }
                    else
                    {
                        // Afterwards the new entry's GetUncompressedSize slot, which holds the CRC
                        // in this class, is copied back to the archive's item as its start
                        // position.
                        newEntry = archive.WriteEntry(((TarEntry2)items.Get(index)).GetEntryName(), ((TarEntry2)items.Get(index)).GetFilePath(), ((TarEntry2)items.Get(index)).GetUserId(), ((TarEntry2)items.Get(index)).GetUserName(), ((TarEntry2)items.Get(index)).GetDataStream(), TimeConverter.ToUnixMillis(((TarEntry2)items.Get(index)).GetLastModifiedTime()), writer, ((TarEntry2)items.Get(index)).GetEntryType(), ((TarEntry2)items.Get(index)).GetGroupName(), ((TarEntry2)items.Get(index)).IsDirectory(), ((TarEntry2)items.Get(index)).GetGroupId(), ((TarEntry2)items.Get(index)).IsEnabled(), ((TarEntry2)items.Get(index)).GetPaxHeader());
                        ((TarEntry2)archive.Entries().Get(index)).SetStartPosition(newEntry.GetUncompressedSize());
                    }
                    if (!archive.GetRecordFile())
                    {
                        // Replacing the parsed entry makes the central directory below reflect the
                        // new values.
                        Entries[index] = newEntry;
                        newOffsets[index] = dataSize;
                        dataSize += newEntry.GetHeaderOffset();
                        // dataSize grows by the compressed size, the 30-byte local header with the
                        // encoded name and extra data (plus 20 when the entry uses Zip64), and the
                        // values GetArchiveLength and GetVersionMadeBy return for the new entry.
                        dataSize += 30 + this.EncodeString(Entries[index].GetFileName()).Length + Entries[index].GetExtraData().Length + (Entries[index].UsesZip64() ? 20 : 0);
                        dataSize += newEntry.GetArchiveLength();
                        dataSize += newEntry.GetVersionMadeBy();
                    }
                    else
                    {
                        output.Close();
                        tempFile.Delete();
                        return;
                    }
                }
            }
            int centralSize = 0;
            for (int index = 0; index < Entries.Length; index++)
            {
                ZipEntry entry = Entries[index];
                int zip64Length = 0;
                int method = entry.GetEffectiveMethod();
                // Each header is built field by field: the version needed fills both version
                // slots, the flags come from GetGeneralFlags and the CRC from GetUncompressedSize.
                WriteUInt32(33639248, output);
                WriteUInt16(entry.GetVersionNeeded(), output);
                WriteUInt16(entry.GetVersionNeeded(), output);
                WriteUInt16(this.GetGeneralFlags(entry), output);
                WriteUInt16((short)method, output);
                WriteUInt32(entry.GetDosTime(), output);
                WriteUInt32((int)entry.GetUncompressedSize(), output);
                long compressedSize = entry.GetHeaderOffset();
                // Sizes above 4294967294 are written saturated and counted toward the Zip64
                // record.
                if (compressedSize > 4294967294L)
                {
                    WriteUInt32(-1, output);
                    zip64Length += 8;
                }
                else
                {
                    WriteUInt32((int)compressedSize, output);
                }
                long uncompressedSize = entry.GetCompressedSize();
                if (uncompressedSize > 4294967294L)
                {
                    WriteUInt32(-1, output);
                    zip64Length += 8;
                }
                else
                {
                    WriteUInt32((int)uncompressedSize, output);
                }
                if (newOffsets[index] > 4294967294L)
                {
                    zip64Length += 8;
                }
                if (zip64Length > 0)
                {
                    zip64Length += 4;
                }
                byte[] name = this.EncodeString(entry.GetFileName());
                WriteUInt16(name.Length, output);
                byte[] extra = entry.GetExtraData();
                WriteUInt16(extra.Length + zip64Length, output);
                byte[] comment = this.EncodeString(entry.GetComment());
                WriteUInt16(comment.Length, output);
                WriteUInt16(0, output);
                // The internal attributes get 1 for directories and 0 otherwise.
                WriteUInt16(entry.IsDirectory() ? 1 : 0, output);
                // A name ending in "/" must carry the directory bit (16) in its attributes, or an
                // IOException is thrown.
                if (entry.GetFileName().EndsWith("/", StringComparison.Ordinal) && ((entry.GetAttributes() & 16) == 0))
                {
                    throw new IOException("Mismatch in directory attribute.");
                }
                WriteUInt32(entry.GetAttributes(), output);
                if (newOffsets[index] > 4294967294L)
                {
                    WriteUInt32(-1, output);
                }
                else
                {
                    WriteUInt32((int)newOffsets[index], output);
                }
                output.Write(name, 0, name.Length);
                // The old central header is stepped over (46 bytes plus its name, extra data and
                // comment) so Source ends at the records after the directory.
                long headerStart = Source.GetFilePointer();
                Source.Seek(headerStart + 28L);
                int nameLength = ReadUInt16();
                Source.Seek(headerStart + 32L);
                int commentLength = ReadUInt16();
                Source.Seek(headerStart + 30L);
                int extraLength = ReadUInt16();
                Source.Seek(headerStart + 42L);
                Source.SkipBytes(4);
                Source.SkipBytes(nameLength);
                if (zip64Length > 0)
                {
                    WriteLittleEndian(output, 1L, 2);
                    WriteLittleEndian(output, zip64Length - 4, 2);
                    if (Entries[index].GetCompressedSize() > 4294967294L)
                    {
                        WriteLittleEndian(output, Entries[index].GetCompressedSize(), 8);
                    }
                    if (Entries[index].GetHeaderOffset() > 4294967294L)
                    {
                        WriteLittleEndian(output, Entries[index].GetHeaderOffset(), 8);
                    }
                    if (newOffsets[index] > 4294967294L)
                    {
                        WriteLittleEndian(output, newOffsets[index], 8);
                    }
                }
                output.Write(Entries[index].GetExtraData());
                Source.SkipBytes(extraLength);
                Source.SkipBytes(commentLength);
                output.Write(comment);
                centralSize += 46 + name.Length + comment.Length + Entries[index].GetExtraData().Length + zip64Length;
            }
            if (Zip64Required)
            {
                // The 24 bytes copied are the Zip64 end record's signature and the fields before
                // its counts; the rest mirrors DeleteEntries. Zip64Required is not re-derived from
                // the signature here.
                this.CopyBytes(Source, output, 24L, null);
                WriteLittleEndian(output, entryCount, 8);
                WriteLittleEndian(output, entryCount, 8);
                WriteLittleEndian(output, centralSize, 8);
                WriteLittleEndian(output, dataSize, 8);
                Source.SkipBytes(32);
                CopyBytes(Source, output, 8L, null);
                WriteLittleEndian(output, dataSize + centralSize, 8);
                Source.SkipBytes(8);
                CopyBytes(Source, output, 4L, null);
            }
            // The end record's signature and its two disk numbers.
            CopyBytes(Source, output, 8L, null);
            int recordCount = entryCount;
            if ((recordCount > 65534))
            {
                recordCount = 65535;
            }
            for (int repeat = 0; repeat < 2; repeat++)
            {
                WriteLittleEndian(output, recordCount, 2);
            }
            WriteLittleEndian(output, centralSize, 4);
            if (Zip64Required)
            {
                WriteLittleEndian(output, -1L, 4);
            }
            else
            {
                WriteLittleEndian(output, dataSize, 4);
            }
            Source.SkipBytes(12);
            CopyBytes(Source, output, -1L, null);
            output.Close();
            Source.Close();
            FilePath archiveFile = new FilePath(ArchivePath);
            bool copyFile = archive.IsInheritPermissions();
            if (!copyFile && !archiveFile.Delete())
            {
                throw new IOException("Unable to overwrite file " + ArchivePath + ".");
            }
            this.ReplaceFile(tempFile, archiveFile, copyFile);
            Source = new RandomAccessFile(archiveFile, "r");
            this.ReadCentralDirectory();
        }

        /// <summary>
        /// Copies item settings into the cloned entry through the same slots ReadCentralDirectory
        /// fills. GetStartPosition becomes the CRC, GetSize the uncompressed size and
        /// GetDeclaredSize the compressed size. The user ID goes to the attributes, the user name
        /// to the comment, the group ID to the compression level and the entry type to the
        /// encryption strength.
        /// </summary>
        private void ApplyEntrySettings(ArchiveEntry item, ZipEntry entry)
        {
            entry.SetUncompressedSize(item.GetStartPosition());
            entry.SetCompressedSize(item.GetSize());
            entry.SetHeaderOffset(item.GetDeclaredSize());
            entry.SetLastModified(TimeConverter.ToUnixMillis(item.GetLastModifiedTime()));
            entry.SetFileName(item.GetEntryName());
            entry.SetAttributes(item.GetUserId());
            entry.SetComment(item.GetUserName());
            entry.SetCompressionLevel(item.GetGroupId());
            entry.SetEncryptionStrength(item.GetEntryType());
        }

        //==============================================================================================
        // Private methods
        //==============================================================================================
        private void ReplaceFile(FilePath source, FilePath target, bool copy)
        {
            // Copy mode overwrites the target in place and then removes the temp file.
            if (copy)
            {
                System.IO.File.Copy(source.GetPath(), target.GetPath(), true);
                System.IO.File.Delete(source.GetPath());
                return;
            }
            source.RenameTo(target);
        }

        /// <summary>
        /// Entries read from a directory carry their original flag word, stored through SetCrc, and
        /// get it back unchanged, for example 0x0809. -1 means no word is stored, and then only bit
        /// 0 is derived from IsIncluded.
        /// </summary>
        private int GetGeneralFlags(ZipEntry entry)
        {
            if (entry.GetCrc() != -1)
            {
                return entry.GetCrc();
            }
            int flags = 0;
            if (entry.IsIncluded())
            {
                flags |= 1;
            }
            return flags;
        }

        protected internal void WriteUInt16(int value, FileOutputStream output)
        {
            // Low byte first, so WriteUInt32(-1) writes FF FF FF FF.
            output.Write((int)(byte)value);
            output.Write((int)(byte)(value >> 8));
        }

        protected internal void WriteUInt32(int value, FileOutputStream output)
        {
            this.WriteUInt16(value, output);
            this.WriteUInt16(value >> 16, output);
        }

        protected internal void WriteUInt64(long value, FileOutputStream output)
        {
            this.WriteUInt32((int)value, output);
            this.WriteUInt32((int)(value >> 32), output);
        }

        /// <summary>
        /// Uses the platform default when Charset is empty. An encoding failure is reported as an
        /// IOException that names the charset.
        /// </summary>
        private byte[] EncodeString(string text)
        {
            try
            {
                if (Charset.Equals(""))
                {
                    return StringHelper.EncodeDefault(text);
                }
                return StringHelper.Encode(text, Charset);
            }
            catch (PgpException)
            {
                throw new IOException("Invalid encoding " + Charset + ".");
            }
        }

        public ByteStream2 OpenEntry(int index)
        {
            // Entries is null after Close.
            if (Entries == null)
            {
                throw new PgpException(199, "Zip file has closed");
            }
            ZipEntry entry = GetEntry(index);
            // The local header is checked first, and the offset it returns places the data
            // segment.
            long dataStart = ValidateLocalHeader(entry, index);
            int method = entry.GetCompressionMethod();
            // The segment length is the compressed size, held in the GetHeaderOffset slot.
            ByteStream2 stream = new SegmentStream(Source, dataStart, entry.GetHeaderOffset());
            if (entry.IsIncluded())
            {
                if (this.Password.Length == 0)
                {
                    throw new PgpException(105, "A password is required, but was not supplied.");
                }
                // The decryptor is chosen as AES, legacy AES or traditional.
                // TraditionalDecryptStream checks its 12-byte header while it is built, so a wrong
                // password fails here, before the method switch.
                if (entry.IsAesEncrypted())
                {
                    stream = new ZipAesReadStream(stream, Password, entry.GetEncryptionStrength(), entry.GetHeaderOffset(), AesData);
                }
                else if (entry.IsAesLegacy())
                {
                    stream = new AesDecryptStream(stream, Password, entry.GetHeaderOffset(), entry.GetUncompressedSize(), entry.GetCompressedSize());
                }
                else
                {
                    stream = new TraditionalDecryptStream(stream, Password, entry.GetUncompressedSize(), entry.GetDosTime());
                }
            }
            // Every decoder checks the CRC from the GetUncompressedSize slot when the stream ends,
            // except for AES version 2 entries, where verification is switched off.
            switch (method)
            {
                case 0:
                    {
                        return new CrcCheckStream(stream, (int)(entry.GetUncompressedSize() & Mask32), !entry.IsAesVersion2());
                    }
                case 8:
                    {
                        return new DecodingStream2(stream, new Inflater(), 4096, (int)(entry.GetUncompressedSize() & Mask32), !entry.IsAesVersion2());
                    }
                case 9:
                    {
                        return new DecodingStream2(stream, new Deflate64Decoder(), 4096, (int)(entry.GetUncompressedSize() & Mask32), !entry.IsAesVersion2());
                    }
                case 98:
                    {
                        return new DecodingStream2(stream, new PpmdDecoder(entry.GetHeaderOffset()), 4096, (int)(entry.GetUncompressedSize() & Mask32), !entry.IsAesVersion2());
                    }
                case 12:
                    {
                        return new Bzip2InflateStream(stream, new Bzip2Options(), 4096, (int)(entry.GetUncompressedSize() & Mask32), !entry.IsAesVersion2());
                    }
            }
            // Reached for any other method, after any decryptor has already been built.
            throw new PgpException(199, "Unsupported compression method");
        }

        public virtual void Close()
        {
            // After SuspendChanges the file is already closed.
            if (!suspended)
            {
                Source.Close();
            }
            Entries = null;
        }

        public void SuspendChanges()
        {
            // Only a file can be opened again, so a buffer or stream source stays open.
            if (!Source.IsFileBacked())
            {
                return;
            }
            // The modification time is recorded right after closing, so RefreshIfModified can tell
            // whether anything touched the file in between.
            Source.Close();
            suspended = true;
            FilePath file = new FilePath(ArchivePath);
            lastModifiedAtSuspend = file.LastModified();
        }

        public void ResumeChanges()
        {
            // In both branches Source ends up closed: a suspended source was closed by
            // SuspendChanges. The timestamp is then cleared.
            if (suspended)
            {
                suspended = false;
            }
            else
            {
                Source.Close();
            }
            lastModifiedAtSuspend = 0L;
        }

        /// <summary>
        /// Reopens the file read-only. If the modification time matches the recorded one, the
        /// parsed entries are kept. Otherwise Entries is cleared and the directory parsed again,
        /// and an IOException during that parse closes the file before it is rethrown.
        /// </summary>
        public void RefreshIfModified()
        {
            if (!Source.IsFileBacked())
            {
                return;
            }
            suspended = false;
            FilePath file = new FilePath(ArchivePath);
            Source = new RandomAccessFile(file, "r");
            if (lastModifiedAtSuspend == new FilePath(ArchivePath).LastModified())
            {
                return;
            }
            // The file has been changed on us since we closed.  Make sure all our stale
            // data is tossed out
            Entries = null;
            try
            {
                this.ReadCentralDirectory();
            }
            catch (IOException)
            {
                Source.Close();
                throw;
            }
        }

        public bool HasChangedOnDisk()
        {
            // Sources that are not file-backed are never reported as changed.
            if (!Source.IsFileBacked())
            {
                return false;
            }
            return !(lastModifiedAtSuspend == new FilePath(ArchivePath).LastModified());
        }
    }
}
