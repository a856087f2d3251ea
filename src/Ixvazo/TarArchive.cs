/*
 * Reads, writes, appends to and deletes from tar archives, optionally wrapped in gzip or bzip2.
 * ReadHeaders walks 512-byte header blocks into a TarHeader list (Entries) and builds a parallel
 * TarEntry list at the same indexes, which ExtractEntry and DeleteEntries rely on. A compressed
 * archive is first expanded to a temporary tar, and progress from that expansion comes back
 * through the relay classes into WriteTimestamp or SetTime. ValidateEntries writes a new archive
 * through WriteEntry and BuildHeader, while AppendFile and DeleteEntries change a plain tar in
 * place or through a temp file. PrepareProcessing, CompleteProcessing and CloseStream share
 * streamClosed, skipReopen and archiveModifiedTime to decide when to reopen the stream and re-read
 * headers.
 */
using System;
using System.Collections;
using System.IO;
namespace Ixvazo
{
    #region TarArchive


    /// <summary>
    /// Header fields sit at the standard ustar offsets: name 0, mode 100, owner and group ids 108
    /// and 116, size 124, mtime 136, checksum 148, type flag 156, link target 157.
    /// </summary>
    internal class TarArchive : ArchiveBase, IChunkSink, ITimestampWriter, ITimeSetter
    {

        public const int StatusOk = 0;
        public const int StatusBusy = 1;

        /// <summary>
        /// ASCII codes of '0', '7' and space, the digit bounds and padding of octal text fields.
        /// </summary>
        private const int AsciiZero = 48;
        private const int AsciiSeven = 55;
        private const int AsciiSpace = 32;
        private const int HeaderSize = 512;
        private const int RecordSize = 512;
        /// <summary>
        /// The name field spans 100 bytes; capping at 99 leaves room for at least one NUL, which
        /// ReadNullTerminatedString needs when reading the name back.
        /// </summary>
        private const int MaxNameLength = 99;
        private const int ModeOffset = 100;
        private const int SizeOffset = 124;
        private const int MtimeOffset = 136;
        private const int ChecksumOffset = 148;
        private const int TypeFlagOffset = 156;
        private const int SizeFieldLength = 12;
        private const int MtimeFieldLength = 12;
        /// <summary>
        /// Eight bytes; also the length of the mode field read in ReadHeader.
        /// </summary>
        private const int ChecksumFieldLength = 8;



        /// <summary>
        /// Random-access view of the tar being read: the archive file, the caller's stream, or the
        /// decompressed temp tar.
        /// </summary>
        internal RandomAccessFile ArchiveStream;
        /// <summary>
        /// TarHeader list from the last header scan; index i describes the same entry as index i of
        /// base.entries.
        /// </summary>
        internal ObjectList Entries;
        private bool gzip;
        private bool bzip2;
        /// <summary>
        /// Set by CompleteProcessing for compressed archives so the next PrepareProcessing keeps
        /// the already open temp tar instead of reopening it.
        /// </summary>
        private bool skipReopen;
        private bool setPermissions;
        /// <summary>
        /// True once CompleteProcessing has closed ArchiveStream itself, so CloseStream does not
        /// close it again.
        /// </summary>
        private bool streamClosed;
        /// <summary>
        /// File timestamp recorded when CompleteProcessing closed a plain archive; compared with
        /// the file's current time to decide whether headers must be re-read.
        /// </summary>
        private long archiveModifiedTime;
        /// <summary>
        /// Passed to NotifyFileIssue as symlinkAction == 0 when a symlink entry is extracted; 0 by
        /// default.
        /// </summary>
        private int symlinkAction;
        /// <summary>
        /// Holds a PgpException raised by WaitForTimeout inside a progress callback during
        /// expansion; DecompressToTemp rethrows it once the expander returns.
        /// </summary>
        internal PgpException pendingException;
        /// <summary>
        /// Set only while DecompressToTemp runs, so RequestAbort can forward an abort to the
        /// running expander.
        /// </summary>
        internal FileCompressor gzipWriter;
        internal ArchiveProcessor bzip2Writer;
        /// <summary>
        /// Passed to Bzip2DeflateStream when writing a bzip2 archive.
        /// </summary>
        private int blockSize = 9;
        /// <summary>
        /// Path of the expanded temp tar for gzip or bzip2 archives; PrepareProcessing and
        /// ReadHeaders open this instead of archiveFileName.
        /// </summary>
        internal string TempArchiveName = "";
        private string tempDirectory = "";
        /// <summary>
        /// Zero bytes written after the last entry by ValidateEntries and AppendFile; the default
        /// 1024 equals two 512-byte blocks, the tar end marker. Settable through the extranullbytes
        /// property.
        /// </summary>
        private int extraNullBytes = 1024;
        /// <summary>
        /// Temp files created by NewTempFile, deleted in DisposeManaged.
        /// </summary>
        private System.Collections.ArrayList tempFiles = new System.Collections.ArrayList();

        /// <summary>
        /// The listener is kept as eventHandler only when it is an ArchiveReporter; any other
        /// object is ignored.
        /// </summary>
        public TarArchive(object listener, object owner) : base(owner)
        {
            if (listener is ArchiveReporter)
            {
                eventHandler = (ArchiveReporter)listener;
            }
            base.verifySize = true;
            symlinkAction = 0;
        }

        /// <summary>
        /// Releases the archive with SetArchiveFile(""), swallowing any failure so the temp files
        /// from NewTempFile are still deleted.
        /// </summary>
        public override void DisposeManaged(bool n)
        {
            try
            {
                SetArchiveFile("");
            }
            catch (Exception)
            {

            }

            foreach (object ad in tempFiles)
            {
                ((FilePath)ad).Delete();
            }
            tempFiles.Clear();

        }

        /// <summary>
        /// Sink for the gzip and bzip2 streams made in ValidateEntries when streamEnabled is on, so
        /// progress carries compressed bytes rather than raw tar bytes.
        /// </summary>
        public void WriteChunk(byte[] data, int offset, int length)
        {
            ReportProgress(data, length, archiveFileName, bytesProcessed);
        }

        /// <summary>
        /// Reads from the current stream position up to the first zero byte; reaching end of stream
        /// (-1) first raises IOException. The bytes are decoded with DecodeName.
        /// </summary>
        private string ReadNullTerminatedString()
        {
            ByteBuffer2 n = new ByteBuffer2();
            int aa;
            while ((aa = ArchiveStream.Read()) > 0)
            {
                n.AppendByte((byte)(aa & 0xFF));
            }
            if (aa == -1)
            {

                throw new System.IO.IOException("Expected null character not found.");

            }

            return DecodeName(n.ToArray());
        }

        /// <summary>
        /// Parses octal text at headerOffset + fieldOffset. Digits '0' to '7' accumulate, spaces
        /// and NULs are skipped wherever they appear, and any other byte raises PgpException 103.
        /// Example: "0001750 " gives 1*512 + 7*64 + 5*8 + 0 = 1000.
        /// </summary>
        private long ReadOctal(long headerOffset, long fieldOffset, int fieldLength)
        {
            long ac = 0;
            long ad = headerOffset + fieldOffset;
            ArchiveStream.Seek(ad);
            for (int ae = 0; ae < fieldLength; ae++)
            {
                byte af = (byte)ArchiveStream.Read();
                if (af >= AsciiZero && af <= AsciiSeven)
                {
                    ac = ac * 8 + af - AsciiZero;

                }
                else if (af != AsciiSpace && af != 0)
                {

                    throw new PgpException(103, "A numeric field in the header contains non-numeric data. The file entry starts at pos:" + headerOffset + ", off=" + fieldOffset);

                }

            }
            return ac;
        }

        /// <summary>
        /// Builds digits by repeated division by 8, least significant first. Example: 100 = 12*8 +
        /// 4, 12 = 1*8 + 4, then 1, giving "144"; zero returns "0".
        /// </summary>
        private String ToOctal(long n)
        {
            if (n == 0)
            {
                return "0";
            }
            String aa = "";
            while (n != 0)
            {
                long ab = n / 8;
                long ac = n - ab * 8;
                aa = ac + aa;
                n = ab;
            }
            return aa;
        }

        /// <summary>
        /// The header takes 512 bytes and the data is rounded up to a 512-byte boundary. Example: a
        /// header at 0 with 1000 data bytes gives 1512, remainder 488, so the next header is at
        /// 1536. Returns -1 once that offset reaches the stream length, which ends the scan in
        /// ReadHeaders.
        /// </summary>
        private long NextHeaderOffset(long headerOffset, long entrySize)
        {
            long ab;
            long ac = headerOffset + 512 + entrySize;
            long ad = ac % 512;
            if (ad == 0)
            {
                ab = ac;
            }
            else
            {
                ab = ac + 512 - ad;
            }
            if (ab >= ArchiveStream.Length)
            {
                return -1;
            }
            return ab;
        }

        /// <summary>
        /// Fills n bytes with spaces, puts '0' at n-3 and NUL at n-1; for n = 8 that is five
        /// spaces, '0', space, NUL, the value written into the owner and group id fields.
        /// </summary>
        private byte[] BuildZeroOctalField(int n)
        {
            byte[] aa = new byte[n];
            for (int ab = 0; ab < n; ab++)
            {
                aa[ab] = AsciiSpace;
            }
            aa[n - 3] = AsciiZero;
            aa[n - 1] = 0;

            return aa;
        }

        /// <summary>
        /// Right-aligns the octal digits so they end at fieldLength - 2 and leaves a trailing
        /// space; 1000 in 12 bytes puts "1750" at indexes 7 to 10. More than fieldLength - 1 digits
        /// raises IOException; for 12 bytes that allows 11 digits, values below 2^33, the limit
        /// BuildHeader checks before using BuildBinaryField.
        /// </summary>
        private byte[] BuildOctalField(long value, int fieldLength)
        {
            byte[] ab = new byte[fieldLength];
            for (int ad = 0; ad < fieldLength - 1; ad++)
            {
                ab[ad] = AsciiSpace;
            }

            ab[fieldLength - 1] = AsciiSpace;
            String ac = ToOctal(value);
            if (ac.Length > fieldLength - 1)
            {
                throw new System.IO.IOException("Value too large");
            }

            SystemUtils.CopyElements(StringHelper.ToBytes(ac), 0, ab, fieldLength - 1 - ac.Length, ac.Length);

            return ab;
        }

        /// <summary>
        /// Six octal digits right-aligned in bytes 0 to 5, NUL at 6, space at 7. Example: 4000 is
        /// octal 7640, stored as two spaces, "7640", NUL, space. A sum needing more than six digits
        /// raises IOException.
        /// </summary>
        private byte[] BuildChecksumField(long n)
        {
            byte[] aa = new byte[8];
            for (int ac = 0; ac < 8; ac++)
            {
                aa[ac] = AsciiSpace;
            }

            aa[6] = 0;
            String ab = ToOctal(n);
            if (ab.Length > 6)
            {
                throw new System.IO.IOException("Checksum too large");
            }
            SystemUtils.CopyElements(StringHelper.ToBytes(ab), 0, aa, 6 - ab.Length, ab.Length);

            return aa;
        }

        /// <summary>
        /// BuildHeader calls this while the checksum bytes are still zero; adding 8 * 32 counts
        /// them as spaces, as the tar checksum rule requires.
        /// </summary>
        internal long ComputeChecksum(byte[] n)
        {
            long aa = 0;
            for (int ab = 0; ab < n.Length; ab++)
            {
                aa += n[ab];

            }

            return aa + ChecksumFieldLength * AsciiSpace;
        }

        /// <summary>
        /// Base-256 form for values too large for octal text: byte 0 is 0x80, bytes 1 to 3 are
        /// zero, and bytes 4 to 11 hold the low 64 bits big-endian. IsBinaryField and
        /// ReadBinaryField read this same layout.
        /// </summary>
        private byte[] BuildBinaryField(long n)
        {
            byte[] aa = new byte[12];
            aa[0] = 0x80;
            byte[] ad = aa;
            int ae = 1;
            byte[] af = aa;
            int ag = 2;
            byte[] ah = aa;
            int ai = 3;
            int aj = 0;
            byte ab = (byte)aj;
            ah[ai] = (byte)aj;
            // ad, af and ah all refer to aa, so this only zeroes bytes 1 to 3.
            ad[ae] = af[ag] = ab;
            for (int ac = 0; ac < 8; ac++)
            {
                // The lowest byte lands at index 11 and the highest of the eight at index 4.
                aa[MtimeFieldLength - 1 - ac] = (byte)(n & 0xff);
                n >>= 8;
            }

            return aa;
        }

        /// <summary>
        /// Uses textEncoding when set, otherwise StringHelper's default; DecodeName follows the
        /// same rule, so names read back as written.
        /// </summary>
        private byte[] EncodeName(String n)
        {

            if (!StringHelper.IsNullOrEmpty(textEncoding))
            {
                return StringHelper.ToBytes(n, textEncoding);
            }

            return StringHelper.ToBytes(n);
        }

        /// <summary>
        /// Starts from 512 zero bytes, so unset fields read as NUL and a regular file keeps type
        /// flag 0. n.Mode must supply at least 8 bytes.
        /// </summary>
        private byte[] BuildHeader(TarHeader n)
        {
            byte[] aa = new byte[HeaderSize];
            for (int ae = 0; ae < HeaderSize; ae++)
            {
                aa[ae] = 0;
            }
            byte[] ab = EncodeName(n.Name);
            if (ab.Length > MaxNameLength)
            {
                ThrowError(103, "Compressed name of file is too long for tar header.");
            }
            SystemUtils.CopyElements(ab, 0, aa, 0, ab.Length);

            SystemUtils.CopyElements(n.Mode, 0, aa, ModeOffset, 8);

            SystemUtils.CopyElements(BuildZeroOctalField(8), 0, aa, 108, 8);
            SystemUtils.CopyElements(BuildZeroOctalField(8), 0, aa, 116, 8);

            // 2^33 = 8^11 is the first value needing 12 octal digits, which would leave no room
            // for the trailing space.
            if (n.Size >= (1L << 33))
            {
                SystemUtils.CopyElements(BuildBinaryField(n.Size), 0, aa, SizeOffset, 12);
            }
            else
            {
                SystemUtils.CopyElements(BuildOctalField(n.Size, 12), 0, aa, SizeOffset, 12);
            }
            // ModifiedTime is in milliseconds and tar stores seconds; 5500 ms is written as 5.
            long ac = n.ModifiedTime / 1000;

            if (ac >= (1L << 33))
            {
                SystemUtils.CopyElements(BuildBinaryField(ac), 0, aa, MtimeOffset, 12);
            }
            else
            {
                SystemUtils.CopyElements(BuildOctalField(ac, 12), 0, aa, MtimeOffset, 12);
            }

            // A symlink name takes precedence over a hardlink name, which takes precedence over
            // the directory flag; the flags are '2', '1' and '5', and the link target at 157 is
            // limited to 99 bytes like the name.
            if (!n.SymlinkName.Equals(""))
            {
                aa[TypeFlagOffset] = 0x32;
                byte[] af = EncodeName(n.SymlinkName);
                if (af.Length > MaxNameLength)
                {
                    ThrowError(103, "SymLink name of file is too long for tar header.");
                }
                SystemUtils.CopyElements(af, 0, aa, 157, af.Length);

            }
            else if (!n.HardlinkName.Equals(""))
            {
                aa[TypeFlagOffset] = 0x31;
                byte[] ag = EncodeName(n.HardlinkName);
                if (ag.Length > MaxNameLength)
                {
                    ThrowError(103, "HardLink name of file is too long for tar header.");
                }
                SystemUtils.CopyElements(ag, 0, aa, 157, ag.Length);
            }
            else if (n.IsDirectory)
            {
                aa[TypeFlagOffset] = 0x35;
            }
            // Computed last because the checksum covers every other byte of the finished header.
            long ad = ComputeChecksum(aa);


            SystemUtils.CopyElements(BuildChecksumField(ad), 0, aa, ChecksumOffset, 8);

            return aa;
        }

        public ObjectList GetEntries()
        {
            return base.entries;
        }

        /// <summary>
        /// Called after an operation. For gzip or bzip2 the temp tar stays open and skipReopen
        /// tells PrepareProcessing to reuse it. For a plain archive file the stream is closed,
        /// streamClosed is set and the file time is recorded for later change checks; a
        /// caller-supplied stream is left open.
        /// </summary>
        protected internal override void CompleteProcessing()
        {

            if (gzip || bzip2)
            {

                skipReopen = true;

                return;

            }
            if (archiveStream == null)
            {
                ArchiveStream.Close();
                streamClosed = true;
                archiveModifiedTime = new FilePath(archiveFileName).LastModified();

            }
        }

        /// <summary>
        /// When CompleteProcessing already closed the plain file and no compressed temp is pending,
        /// only the flag is cleared; otherwise ArchiveStream is closed here. The recorded file time
        /// is discarded either way.
        /// </summary>
        protected internal void CloseStream()
        {
            if (streamClosed && !skipReopen)
            {
                streamClosed = false;
            }
            else
            {
                ArchiveStream.Close();
                skipReopen = false;
            }

            archiveModifiedTime = 0;
        }

        /// <summary>
        /// Opens ArchiveStream before an operation. A pending compressed temp is reused as is and a
        /// caller stream is rewound to 0. Otherwise the temp tar or the archive file is opened
        /// read-only, and headers are re-read when the file time differs from the recorded one,
        /// unless operationState is 1.
        /// </summary>
        protected internal override void PrepareProcessing()
        {

            streamClosed = false;
            if (skipReopen)
            {

                return;
            }

            if (!(gzip || bzip2) && archiveStream != null)
            {
                ArchiveStream.Seek(0L);
                return;

            }
            FilePath n = new FilePath(gzip || bzip2 ? TempArchiveName : archiveFileName);
            ArchiveStream = new RandomAccessFile(n, "r");
            // On IOException the newly opened stream is closed before rethrowing, so its handle is
            // not left open.
            if (operationState != 1 && archiveModifiedTime != n.LastModified())
            {
                try
                {
                    ReadHeaders();

                }
                catch (System.IO.IOException ab)
                {
                    ArchiveStream.Close();
                    throw ab;
                }
            }

        }

        /// <summary>
        /// When set, ReadHeaders, PrepareProcessing and BeginProcessing use this stream instead of
        /// archiveFileName.
        /// </summary>
        public void SetSourceStream(ByteStream2 n)
        {
            archiveStream = n;

        }

        public void SetOutputStream(ByteStream2 n)
        {
            outputStream = n;

        }

        /// <summary>
        /// True when the archive file's timestamp no longer matches the one CompleteProcessing
        /// recorded; always false while a compressed temp is pending.
        /// </summary>
        private bool IsArchiveModified()
        {

            if (skipReopen)
            {
                return false;
            }

            return !(archiveModifiedTime == new FilePath(archiveFileName).LastModified());
        }

        public bool IsGzip()
        {
            return gzip;
        }

        /// <summary>
        /// Rejected while GetConfiguration reports busy. The gzip and bzip2 flags are independent,
        /// and gzip is tested first wherever a choice is made between them.
        /// </summary>
        public void SetGzip(bool n)
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            gzip = n;
        }

        public bool IsBzip2()
        {
            return bzip2;
        }

        public void SetBzip2(bool n)
        {

            if (GetConfiguration())
            {

                ThrowError(125, "Component is busy.");

            }

            bzip2 = n;
        }

        public int GetBlockSize()
        {
            return blockSize;
        }

        public void SetBlockSize(int n)
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            blockSize = n;
        }

        public bool GetPermissions()
        {
            return setPermissions;
        }

        /// <summary>
        /// Only false is accepted; true always raises PgpException 131.
        /// </summary>
        public void SetPermissions(bool n)
        {

            if (n)
            {

                throw new PgpException(131, "Tar permissions not supported in .NET.");

            }

            setPermissions = n;
        }

        /// <summary>
        /// Writes entry index to output as header, data and zero padding; output is null when
        /// neither outputStream nor archiveFileName is set, and then only progress is produced.
        /// </summary>
        private void WriteEntry(int index, ByteStream2 output)
        {
            TarEntry ab = (TarEntry)base.entries.Get(index);

            String ac = ab.GetFilePath();
            TarHeader ad = new TarHeader();
            ad.Name = ToArchiveSeparators(ab.GetEntryName());
            // Entries carrying a symlink name (GetMagic) or a hardlink name get a header only,
            // with size 0 and the current time.
            if (!ab.GetMagic().Equals("") || !ab.GetLinkName().Equals(""))
            {
                ad.Size = 0;
                ad.ModifiedTime = SystemUtils.GetUnixTimeMillis();
                ad.SymlinkName = ab.GetMagic();
                ad.HardlinkName = ab.GetLinkName();
                byte[] an = BuildHeader(ad);
                if (output != null)
                {
                    output.WriteByte(an);
                }
                if (streamEnabled)
                {
                    ReportProgress(an, an.Length, archiveFileName, bytesProcessed);
                }
                return;
            }
            // CheckSourceReadable gives the initial skip value. RaiseOperationStarting receives it
            // in an array so the value can be changed, and true skips the entry.
            bool[] ae = new[] { CheckSourceReadable(ac, index) };
            RaiseOperationStarting(index, ae);
            if (ae[0])
            {
                return;
            }
            FilePath af = new FilePath(ac);
            ByteStream2 ag = ab.GetDataStream();
            // Stored header bytes, when present, replace the TarHeader's default mode bytes.
            byte[] ah = ab.GetHeaderBytes();

            if (ah != null)
            {
                ad.Mode = ah;
            }
            // Size is 0 for directories, Available() for stream-backed entries, and the file
            // length otherwise; a negative time is clamped to 0 below.
            if (af.IsDirectory())
            {
                ad.Size = 0;
                ad.SetDirectoryMode();
                ad.IsDirectory = true;
                ad.ModifiedTime = af.LastModified();
            }
            else if (ag != null)
            {
                ad.Size = ag.Available();
                ad.ModifiedTime = TimeConverter.ToUnixMillis(ab.GetLastModifiedTime());
            }
            else
            {
                ad.Size = af.Length;
                ad.ModifiedTime = af.LastModified();
            }
            if (ad.ModifiedTime < 0)
            {
                ad.ModifiedTime = 0;
            }

            ab.SetDeclaredSize(ad.Size);

            ab.SetFileLength(ad.Size);
            // The existence check applies only to file-backed entries and runs after the sizes
            // have been stored on the entry.
            if (ag == null && !af.Exists())
            {

                throw new PgpException(111, "File not found: " + ac);
            }
            byte[] ai = BuildHeader(ad);
            if (output != null)
            {
                output.WriteByte(ai);
            }

            // For gzip and bzip2 the raw tar bytes are not reported here; the compressed bytes
            // reach progress through WriteChunk instead.
            if (!gzip && !bzip2 && streamEnabled)
            {

                ReportProgress(ai, ai.Length, archiveFileName, bytesProcessed);
            }

            if (af.IsDirectory())
            {

                return;
            }

            byte[] aj = new byte[ArchiveComponentBase.BufferSize2];
            int ak = 0;

            if (ag == null)
            {
                ag = new FileInputStream(ac);
            }

            int al = 0;
            // Copying stops at end of stream or on abort. Without streamEnabled, progress carries
            // only the running byte count.
            while ((ak = ag.Read(aj, 0, ArchiveComponentBase.BufferSize2)) != -1 && !abortRequested)
            {
                bytesProcessed += ak;
                if (!streamEnabled)
                {
                    ReportProgress(null, 0, archiveFileName, bytesProcessed);
                }
                else if (!gzip && !bzip2)
                {
                    ReportProgress(aj, ak, archiveFileName, bytesProcessed);
                }
                if (output != null)
                {
                    output.Write(aj, 0, ak);
                }

                // al is the count of zero bytes written after the data; a result of 512 is turned
                // into 0 below.
                al = 512 - (al + ak) % 512;
                WaitForTimeout(0);

            }


            ag.Close();
            if (al == 512)
            {
                al = 0;

            }

            byte[] am = new byte[al];
            for (int ao = 0; ao < al; ao++)
            {
                am[ao] = 0;
            }

            if (output != null)
            {
                output.WriteByte(am);

            }
            if (!gzip && !bzip2 && streamEnabled)
            {

                ReportProgress(am, al, archiveFileName, bytesProcessed);
            }

            base.RaiseOperationEnded(index);
        }

        /// <summary>
        /// Name stored for the tar inside a gzip stream; only the file-name part is used. Examples:
        /// "" gives "temp.tar", "a.tar.gz" gives "a.tar", "a.tgz" gives "a.tar", "a.gz" gives
        /// "a.gz.temp.tar".
        /// </summary>
        private String GetInnerTarName(String n)
        {
            if (n.Equals(""))
            {
                return "temp.tar";
            }
            n = GetFileNameOnly(n);

            if (n.EndsWith(".tar.gz", StringComparison.Ordinal))
            {

                return StringHelper.Substring(n, 0, n.Length - 3);

            }
            if (n.EndsWith(".tgz", StringComparison.Ordinal))
            {
                return StringHelper.Substring(n, 0, n.Length - 4) + ".tar";
            }
            return n + ".temp.tar";
        }

        /// <summary>
        /// Rewrites a plain tar without the entries whose names match n, unless they also match
        /// destinationPath. BeginProcessing reloads headers and PrepareProcessing reopens the
        /// archive; kept entries are then copied in 1024-byte pieces into a temp file that replaces
        /// the original.
        /// </summary>
        public void DeleteEntries(String n)
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            if (gzip)
            {
                ThrowError(122, ".tar.gz files cannot be deleted from.");
            }

            if (bzip2)
            {

                ThrowError(122, ".bz2 files cannot be deleted from.");
            }
            try
            {
                abortRequested = false;
                BeginProcessing();
                PrepareProcessing();
                operationState = 2;
                FilePath aa = FilePath.CreateTempFile("ipwz", "tmp");

                FileOutputStream ab = new FileOutputStream(aa);
                ArchiveStream.Seek(0L);
                byte[] ac = new byte[1024];
                // Each entry's span runs from its header to the next entry's header, since both
                // DataOffsets sit 512 bytes past their headers; the last entry runs to end of
                // file. Entries and base.entries must share indexes for this.
                for (int ad = 0; ad < base.entries.Size(); ad++)
                {
                    long ae;
                    if (ad == Entries.Size() - 1)
                    {

                        ae = ArchiveStream.Length - ((TarHeader)Entries.ElementAt(ad)).DataOffset + 512;
                    }
                    else
                    {
                        ae = ((TarHeader)Entries.ElementAt(ad + 1)).DataOffset - ((TarHeader)Entries.ElementAt(ad)).DataOffset;

                    }

                    String af = ((TarEntry)base.entries.Get(ad)).GetEntryName();
                    if (MatchesFilter(af, n, false) && !MatchesFilter(af, destinationPath, false))
                    {
                        ArchiveStream.SkipBytes((int)ae);
                    }
                    else
                    {
                        int ag = (int)ae;
                        while (ag > 0 && !abortRequested)
                        {
                            int ah = ag < 1024 ? ag : 1024;
                            ArchiveStream.Read(ac, 0, ah);
                            ab.Write(ac, 0, ah);
                            ag -= ah;
                            WaitForTimeout(0);

                        }
                        // On abort the partial temp file is removed and the original archive is
                        // left as it was.
                        if (abortRequested)
                        {
                            ab.Close();
                            aa.Delete();
                            abortRequested = false;

                            operationState = 1;
                            return;
                        }

                    }
                }
                ab.Close();
                // The source is closed before the original file is deleted and the temp file
                // renamed onto its name.
                CloseStream();


                new FilePath(archiveFileName).Delete();
                aa.RenameTo(new FilePath(archiveFileName));

                ArchiveStream = new RandomAccessFile(archiveFileName, "r");


                operationState = 1;
                // Reloads headers from the rewritten file so the entry list reflects the deletion.
                BeginProcessing();
            }

            catch (System.IO.IOException ai)
            {
                HandleException(ai);

            }
        }

        /// <summary>
        /// Appends filePath under entryName to the end of a plain tar file in place. Headers are
        /// reloaded first when none are loaded or the file has changed on disk.
        /// </summary>
        public void AppendFile(String filePath, String entryName)
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            if (gzip)
            {
                ThrowError(121, ".tar.gz files cannot be appended to.");
            }

            if (bzip2)
            {
                ThrowError(121, ".bz2 files cannot be appended to.");
            }
            abortRequested = false;
            try
            {
                bytesProcessed = 0;
                totalSize = new FilePath(filePath).Length;

                if (operationState != 1 || IsArchiveModified())
                {
                    BeginProcessing();
                }
                operationState = 2;
                ArchiveStream = new RandomAccessFile(archiveFileName, "rw");
                TarHeader ab = new TarHeader();
                ab.Name = entryName;
                FilePath ac = new FilePath(filePath);

                ab.ModifiedTime = ac.LastModified();
                if (ab.ModifiedTime < 0)
                {
                    ab.ModifiedTime = 0;
                }
                // When PathExists reports true, the header gets size 0 and no data is copied after
                // it.
                if (PathExists(filePath))
                {
                    ab.Size = 0L;
                }
                else
                {
                    ab.Size = ac.Length;
                }
                if (!new FilePath(filePath).Exists())
                {
                    throw new PgpException(111, "File not found: " + filePath);
                }

                byte[] ad = BuildHeader(ab);
                long ae = ArchiveStream.Length;
                // Scans backward to the last non-zero byte p and starts the new header at the next
                // 512 boundary: p = 1000 gives (1 + 1) * 512 = 1024. The file is cut there,
                // dropping the old trailing zeros.
                while (ae-- >= 0)
                {
                    ArchiveStream.Seek(ae);
                    if (ArchiveStream.ReadByte() != 0)
                    {
                        break;

                    }
                }

                ae = (ae / 512L + 1L) * 512L;


                ArchiveStream.SetLength(ae);
                ArchiveStream.Seek(ae);
                ArchiveStream.Write(ad);

                if (streamEnabled)
                {
                    ReportProgress(ad, ad.Length, archiveFileName, bytesProcessed);

                }
                if (PathExists(filePath))
                {

                    return;

                }

                byte[] af = new byte[ArchiveComponentBase.BufferSize2];
                int ag = 0;
                FileInputStream ah = new FileInputStream(filePath);
                while ((ag = ah.Read(af, 0, ArchiveComponentBase.BufferSize2)) != -1 && !abortRequested)
                {
                    bytesProcessed += ag;

                    if (streamEnabled)
                    {
                        ReportProgress(af, ag, archiveFileName, bytesProcessed);
                    }
                    else
                    {
                        ReportProgress(null, 0, archiveFileName, bytesProcessed);
                    }
                    ArchiveStream.Write(af, 0, ag);
                    WaitForTimeout(0);
                }
                ah.Close();

                // Truncating to ae removes the new header and any data already written after it.
                if (abortRequested)
                {

                    ArchiveStream.SetLength(ae);

                    CloseStream();

                    operationState = 0;
                    return;
                }
                // Padding up to the next 512 boundary: a 1000-byte file gets 512 - 488 = 24 zeros
                // and a 1024-byte file gets none; extraNullBytes more zeros follow as the new end
                // marker.
                int ai = (int)(512 - ac.Length % 512);
                if (ai == 512)
                {
                    ai = 0;
                }
                byte[] aj = new byte[ai + extraNullBytes];
                for (int ak = 0; ak < ai + extraNullBytes; ak++)
                {
                    aj[ak] = 0;
                }
                ArchiveStream.Write(aj);
                if (streamEnabled)
                {
                    ReportProgress(aj, ai, archiveFileName, bytesProcessed);
                }

                CloseStream();

                operationState = 0;
                // BeginProcessing reloads the headers so the appended entry shows up.
                BeginProcessing();
            }
            catch (System.IO.IOException al)
            {
                HandleException(al);

            }
            finally
            {

                // An exit that did not end with headers loaded (state 1) resets the state to 0.
                if (operationState != 1)
                {
                    operationState = 0;
                }

            }

        }
        /// <summary>
        /// Creates a new archive from the entries flagged in needsExtract, writing to outputStream,
        /// to a new file at archiveFileName, or nowhere when neither is set, optionally through
        /// gzip or bzip2.
        /// </summary>
        public override void ValidateEntries()
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            ByteStream2 n = null;
            try
            {

                if (!PrepareOutput())
                {

                    return;

                }



                operationState = 2;
                ByteStream2 aa;
                if (base.outputStream != null)
                {
                    aa = base.outputStream;
                }

                else
                {
                    aa = archiveFileName.Equals("") ? null : new FileOutputStream(archiveFileName);
                }

                if (gzip)
                {
                    // Passing this as sink routes compressed output to WriteChunk when
                    // streamEnabled is on; the stored inner name comes from GetInnerTarName.
                    n = new GZipOutputStream(aa, textEncoding, streamEnabled ? this : null);
                    ((GZipOutputStream)n).SetFileName(GetInnerTarName(archiveFileName));
                    ((GZipOutputStream)n).SetLevel(base.IsReady());
                    ((GZipOutputStream)n).SetSyncFlush(base.outputStream == null || base.closeStreamAfterCompress);

                }
                else if (bzip2)
                {
                    n = new Bzip2DeflateStream(aa, blockSize, streamEnabled ? this : null);
                    ((Bzip2DeflateStream)n).SetSyncFlush(base.outputStream == null || base.closeStreamAfterCompress);

                }
                else
                {
                    n = aa;

                }
                for (int ab = 0; ab < base.entries.Size(); ab++)
                {
                    if (needsExtract[ab] && !abortRequested)
                    {
                        WriteEntry(ab, n);

                    }
                }
                // Zero bytes after the last entry; the default 1024 forms the end-of-archive
                // blocks.
                if (extraNullBytes > 0)
                {

                    byte[] ac = new byte[extraNullBytes];
                    for (int ad = 0; ad < extraNullBytes; ad++)
                    {
                        ac[ad] = 0;
                    }

                    if (n != null)
                    {
                        n.Write(ac, 0, extraNullBytes);
                    }
                    if (!gzip && !bzip2 && streamEnabled)
                    {

                        ReportProgress(ac, extraNullBytes, GetArchiveFile(), bytesProcessed);

                    }

                }

                // A caller-supplied stream stays open for a plain tar unless
                // closeStreamAfterCompress is set; streams opened or wrapped here are closed.
                if (gzip || bzip2 || base.outputStream == null || base.closeStreamAfterCompress)

            {

                if (n != null)

                    {
                        n.Close();

                    }

                }

            }
            catch (Exception ae)
            {
                // Closing follows the same rule, and an error while closing is swallowed so
                // HandleException receives the original exception.
                try
                {

                    if (gzip || bzip2 || base.outputStream == null || base.closeStreamAfterCompress)

                {

                    if (n != null)

                        {
                            n.Close();

                        }

                    }

                }
                catch (Exception)
                {

                }

                HandleException(ae);

            }
            finally
            {
                operationState = 0;

            }
            // An aborted write deletes the partial archive file and resets the component.
            if (abortRequested)
            {
                try
                {
                    new FilePath(archiveFileName).Delete();

                }
                catch (Exception)
                {

                }

                ResetState();

            }
        }

        /// <summary>
        /// Progress callback from ExpandProgressRelay during gzip expansion, forwarded to the
        /// reporter with no data. A PgpException from WaitForTimeout is stored rather than thrown,
        /// so it does not unwind through the expander; DecompressToTemp rethrows it afterwards.
        /// </summary>
        public void WriteTimestamp(long processedBytes, int percent)
        {
            if (eventHandler != null)
            {
                eventHandler.ReadSpanBlock(null, "", processedBytes, percent);

            }
            try
            {
                WaitForTimeout(0);

            }
            catch (PgpException ab)
            {
                pendingException = ab;

            }
        }

        /// <summary>
        /// Same as WriteTimestamp, reached through CompressProgressRelay during bzip2 expansion.
        /// </summary>
        public void SetTime(long processedBytes, int percent)
        {
            if (eventHandler != null)
            {
                eventHandler.ReadSpanBlock(null, "", processedBytes, percent);

            }
            try
            {
                WaitForTimeout(0);

            }
            catch (PgpException ab)
            {
                pendingException = ab;

            }
        }

        /// <summary>
        /// Creates the file in tempDirectory when set, otherwise in the system default location,
        /// and records it for deletion in DisposeManaged.
        /// </summary>
        private FilePath NewTempFile(String prefix, String suffix)
        {
            FilePath ab = null;

            if (StringHelper.IsNullOrEmpty(GetTempDirectory()))
            {
                ab = FilePath.CreateTempFile(prefix, suffix);

            }
            else
            {
                FilePath ac = new FilePath(GetTempDirectory());
                ab = FilePath.CreateTempFile(prefix, suffix, ac);

            }
            tempFiles.Add(ab);
            return ab;
        }

        protected internal override void CreateEntry()
        {
            base.entries.Add(new TarEntry());
        }

        /// <summary>
        /// Expands a gzip or bzip2 archive into a new temp tar whose path goes into
        /// TempArchiveName, reading from archiveStream or, when that is null, the archive file.
        /// </summary>
        private void DecompressToTemp()
        {
            FilePath n = NewTempFile("tmp", ".tmp");
            TempArchiveName = n.GetPath();

            pendingException = null;
            ByteStream2 aa = archiveStream;
            if (aa == null)
            {
                aa = new FileInputStream(archiveFileName);

            }
            if (gzip)
            {
                ExpandProgressRelay ab = new ExpandProgressRelay(this);
                gzipWriter = new FileCompressor(ab, this);
                gzipWriter.SetOutputStream(aa);
                gzipWriter.PrepareStream();
                gzipWriter.SetThreadCulture(TempArchiveName);
                gzipWriter.ExtractEntry();
                gzipWriter.SetArchiveFile("");
                // Clearing the field stops RequestAbort from forwarding to a finished expander.
                gzipWriter = null;
            }
            else if (bzip2)
            {
                CompressProgressRelay ac = new CompressProgressRelay(this);
                bzip2Writer = new ArchiveProcessor(ac, this);
                bzip2Writer.SetArchiveStream(aa);
                bzip2Writer.GetDelay();
                bzip2Writer.SetArchivePath(TempArchiveName);
                bzip2Writer.GetBytesProcessed();
                bzip2Writer.SetArchiveFile("");
                bzip2Writer = null;

            }

            // Rethrows an error captured by WriteTimestamp or SetTime during expansion.
            if (pendingException != null)
            {
                throw pendingException;
            }

        }

        /// <summary>
        /// Loads the bytes with LoadArchiveBytes and clears archiveFileName, so later operations do
        /// not fall back to an earlier file name.
        /// </summary>
        public void LoadFromBytes(byte[] n)
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            try
            {
                base.ClearEntryTimes();
                base.GetCharsetModeValue();
                LoadArchiveBytes(n);
                archiveFileName = "";
            }
            catch (System.IO.IOException aa)
            {
                HandleException(aa);

            }
        }

        /// <summary>
        /// Also aborts an expansion in progress, since gzipWriter and bzip2Writer are set only
        /// while DecompressToTemp runs.
        /// </summary>
        public override void RequestAbort()
        {

            base.RequestAbort();

            if (gzipWriter != null)
            {
                gzipWriter.RequestAbort();


            }

            if (bzip2Writer != null)
            {

                bzip2Writer.RequestAbort();
            }

        }

        /// <summary>
        /// Builds Entries and base.entries from the archive, expanding a compressed archive into
        /// the temp tar first; an abort during expansion leaves both lists untouched.
        /// </summary>
        private void ReadHeaders()
        {

            long n = 0;
            String aa = null;
            if (gzip || bzip2)
            {
                DecompressToTemp();
                if (abortRequested)
                {
                    return;
                }

                ArchiveStream = new RandomAccessFile(TempArchiveName, "r");

            }
            else if (archiveStream != null)
            {
                ArchiveStream = new RandomAccessFile(archiveStream);

            }
            else
            {
                ArchiveStream = new RandomAccessFile(archiveFileName, "r");
            }

            Entries = new ObjectList();
            // An empty stream yields no entries.
            if (ArchiveStream.Length == 0)
            {
                n = -1;
            }

            while (n != -1)
            {
                TarHeader ab = null;
                // A header error is reported with the current entry count as the index, and the
                // scan continues.
                try
                {
                    ab = ReadHeader(n);
                }
                catch (PgpException ac)
                {
                    ReportFileIssue(ac.GetErrorMessage(), ac.GetErrorCode(), Entries.Size(), "");
                }
                // A failed or empty-name header triggers one retry at the next 512-byte block; a
                // second miss ends the scan, so two empty blocks, the tar end marker, stop it.
                if (ab == null)
                {
                    if ((n = NextHeaderOffset(n, 0L)) != -1)
                    {
                        try
                        {
                            ab = ReadHeader(n);
                        }
                        catch (PgpException ad)
                        {
                            ReportFileIssue(ad.GetErrorMessage(), ad.GetErrorCode(), Entries.Size(), "");
                        }
                    }
                }

                if (ab == null)
                {
                    break;


                }

                // A GNU 'L' header carries the long name of the following entry; the name is held
                // in aa, applied to that entry, and the 'L' header itself is never added to
                // Entries.
                if (ab.IsLongName)
                {
                    aa = ab.Name;
                }
                else
                {

                    if (!StringHelper.IsNullOrEmpty(aa))
                    {

                        ab.Name = aa;
                        aa = null;
                    }
                    Entries.Add(ab);
                }
                n = NextHeaderOffset(n, ab.Size);
            }

            // Rebuilds base.entries in the same order as Entries; tar times in seconds are
            // multiplied by 1000 to get milliseconds.
            base.entries.Clear();
            for (int ae = 0; ae < Entries.Size(); ae++)
            {
                TarHeader af = (TarHeader)Entries.Get(ae);

                base.entries.Add(new TarEntry());
                ((TarEntry)base.entries.Get(ae)).SetLastModifiedTime(TimeConverter.FromUnixMillis(af.ModifiedTime * 1000));
                ((TarEntry)base.entries.Get(ae)).SetEntryName(ToArchiveSeparators(af.Name));

                ((TarEntry)base.entries.Get(ae)).SetFilePath(ToNativeSeparators(af.Name));

                ((TarEntry)base.entries.Get(ae)).SetDeclaredSize(af.Size);
                ((TarEntry)base.entries.Get(ae)).SetFileLength(((TarEntry)base.entries.Get(ae)).GetDeclaredSize());
                ((TarEntry)base.entries.Get(ae)).SetUserId(0);
                ((TarEntry)base.entries.Get(ae)).SetHeaderBytes(af.Mode);
                ((TarEntry)base.entries.Get(ae)).SetMagic(af.SymlinkName);
                ((TarEntry)base.entries.Get(ae)).SetLinkName(af.HardlinkName);
            }

        }

        /// <summary>
        /// Checks for the base-256 marker BuildBinaryField writes: 0x80 followed by three zero
        /// bytes.
        /// </summary>
        private bool IsBinaryField(long n)
        {

            ArchiveStream.Seek(n);
            if (ArchiveStream.Read() == 0x80 && (byte)ArchiveStream.Read() == 0 && (byte)ArchiveStream.Read() == 0 && (byte)ArchiveStream.Read() == 0)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Reads eight bytes big-endian starting at n; callers pass the field start plus 4 to skip
        /// the marker.
        /// </summary>
        private long ReadBinaryField(long n)
        {
            ArchiveStream.Seek(n);
            long aa = 0L;
            for (int ab = 0; ab < 8; ab++)
            {
                aa <<= 8;
                aa |= ArchiveStream.Read();
            }

            return aa;
        }


        private String DecodeName(byte[] n)
        {
            if (!StringHelper.IsNullOrEmpty(textEncoding))
            {
                return StringHelper.FromBytes(n, textEncoding);
            }

            return StringHelper.FromBytes(n);
        }


        /// <summary>
        /// Parses the header at offset n and returns null when the name is empty, as in a zero
        /// block. For link types only the link target is read; for other types the mode is read,
        /// and an 'L' header's data block replaces its name.
        /// </summary>
        private TarHeader ReadHeader(long n)
        {
            ArchiveStream.Seek(n);
            TarHeader aa = new TarHeader();


            // Data starts right after the 512-byte header; DeleteEntries and ExtractEntry depend
            // on this offset.
            aa.DataOffset = n + HeaderSize;

            aa.Name = ReadNullTerminatedString();
            if (aa.Name.Equals(""))
            {
                return null;
            }
            if (IsBinaryField(n + SizeOffset))
            {
                aa.Size = ReadBinaryField(n + SizeOffset + 4L);

            }

            else
            {

                aa.Size = ReadOctal(n, SizeOffset, SizeFieldLength);

            }

            if (IsBinaryField(n + MtimeOffset))
            {
                aa.ModifiedTime = ReadBinaryField(n + MtimeOffset + 4L);

            }

            else
            {

                aa.ModifiedTime = ReadOctal(n, MtimeOffset, MtimeFieldLength);

            }

            aa.Checksum = ReadOctal(n, ChecksumOffset, 8);

            ArchiveStream.Seek(n + TypeFlagOffset);
            // Type flag: '2' symlink, '1' hardlink, '5' directory, 'L' long name; link targets are
            // read from 157 up to the first zero byte.
            byte ab = ArchiveStream.ReadByte();

            if (ab == 0x32)
            {
                ByteBuffer2 ac = new ByteBuffer2();
                while ((ab = ArchiveStream.ReadByte()) > 0)
                {
                    ac.Append(ab);

                }

                aa.SymlinkName = DecodeName(ac.ToArray());

            }
            else if (ab == 0x31)
            {
                ByteBuffer2 ad = new ByteBuffer2();
                while ((ab = ArchiveStream.ReadByte()) > 0)
                {
                    ad.Append(ab);

                }
                aa.HardlinkName = DecodeName(ad.ToArray());
            }
            else
            {
                aa.IsDirectory = ab == 0x35;
                aa.IsLongName = ab == 0x4c;

                ArchiveStream.Seek(n + ModeOffset);
                if (ArchiveStream.Read(aa.Mode, 0, ChecksumFieldLength) < ChecksumFieldLength)
                {
                    throw new PgpException(103, "Unable to read Tar headers.");

                }
                if (ab == 0x4c)
                {
                    ArchiveStream.Seek(aa.DataOffset);
                    // The long-name data ends with its NUL, so Size - 1 bytes are read: a 150-byte
                    // name stored with its NUL has Size 151.
                    byte[] ae = new byte[(int)aa.Size - 1];
                    if (ArchiveStream.Read(ae) > 0)
                    {
                        aa.Name = DecodeName(ae);
                    }

                }

            }

            return aa;
        }

        /// <summary>
        /// Requires a source stream or an existing archive file, closes any open stream, then scans
        /// headers with operationState 1 and closes the stream again. On IOException the entry list
        /// is cleared before HandleException.
        /// </summary>
        public override void BeginProcessing()
        {
            abortRequested = false;

            if (GetConfiguration())
            {

                ThrowError(125, "Component is busy.");
            }

            if (archiveStream == null && archiveFileName.Equals(""))
            {
                ThrowError(119, "A valid archive filename must be specified.");
            }

            if ((archiveStream == null) && !new FilePath(archiveFileName).Exists())
            {
                ThrowError(119, "Archive does not exist. Please specify a valid archive filename.");
            }

            try
            {
                if (ArchiveStream != null)
                {
                    CloseStream();

                }

                operationState = 1;
                abortRequested = false;
                ReadHeaders();
                CloseStream();
            }
            catch (System.IO.IOException n)
            {
                base.entries.Clear();

                base.GetCharsetModeValue();

                HandleException(n);

            }
        }

        /// <summary>
        /// Each known property returns its current value as text when given no value, otherwise
        /// sets it and returns ""; unknown names go to the base class. setfilepermissions with true
        /// raises the same error as SetPermissions.
        /// </summary>
        protected internal override String ApplyConfigProperty(ConfigProperty n)
        {
            if (n.IsNamed("setfilepermissions"))
            {

                if (n.IsValueless())
                {
                    return GetPermissions().ToString();
                }
                SetPermissions(n.GetBooleanValue());

                return "";
            }
            if (n.IsNamed("writetoprogressevent"))
            {

                if (n.IsValueless())
                {
                    return IsStreamEnabled().ToString();
                }
                SetStreamEnabled(n.GetBooleanValue());

                return "";
            }
            if (n.IsNamed("extranullbytes"))
            {

                if (n.IsValueless())
                {
                    return extraNullBytes.ToString();



                }
                extraNullBytes = n.GetIntValue();

                return "";
            }
            if (n.IsNamed("UseBzip2Compression"))
            {

                if (n.IsValueless())
                {
                    return IsBzip2().ToString();
                }
                SetBzip2(n.GetBooleanValue());

                return "";
            }
            if (n.IsNamed("BlockSize"))
            {
                if (n.IsValueless())
                {
                    return GetBlockSize().ToString();

                }

                SetBlockSize(n.GetIntValue());
                return "";

            }
            if (n.IsNamed("TempPath"))
            {
                if (n.IsValueless())
                {
                    return GetTempDirectory();
                }
                SetTempDirectory(n.GetRawValue());
                return "";

            }

            if (n.IsNamed("SymlinkAction"))
            {
                if (n.IsValueless())
                {
                    return GetSymlinkAction().ToString();
                }
                SetSymlinkAction(n.GetIntValue());
                return "";

            }


            if (n.IsNamed("CompressionLevel"))
            {
                if (n.IsValueless())
                {
                    // CompressionLevel reads back base.IsReady().
                    return base.IsReady().ToString();
                }

                SetCompressionLevel(n.GetIntValue());
                return "";
            }
            return base.ApplyConfigProperty(n);
        }

        /// <summary>
        /// Always raises PgpException 131.
        /// </summary>
        private void ApplyPermissions(int n)
        {

            throw new PgpException(131, "Tar permissions are not supported in .NET.");

        }

        /// <summary>
        /// Extracts entry n using the TarHeader at the same index in Entries.
        /// </summary>
        protected internal override void ExtractEntry(int n)
        {
            TarHeader aa = (TarHeader)Entries.ElementAt(n);

            if (aa.IsDirectory)
            {
                string directory = baseDirectory + ((TarEntry)base.entries.Get(n)).GetFilePath();
                FilePath ac = new FilePath(directory);
                // A directory is created only when IsWithinBaseDirectory accepts the path joined
                // to baseDirectory, otherwise error 112; error 113 follows when it still is not a
                // directory after MakeDirectories.
                if (!IsWithinBaseDirectory(directory))
                {
                    ThrowError(112, "Can't create directory " + directory + ": the path is outside the base directory.");
                }
                ac.MakeDirectories();
                if (!ac.IsDirectory())
                {

                    ThrowError(113, "Failed to create necessary directories.");

                }

            }
            else if (aa.SymlinkName.Length > 0)
            {
                // Symlinks are not extracted; the last argument is true when symlinkAction is 0.
                NotifyFileIssue("The current file is a symlink, and extracting symlinked files is not supported on the current platform.", 134, n, aa.Name, symlinkAction == 0);


            }
            else if (aa.HardlinkName.Length > 0)
            {

                ReportFileIssue("The current file is a hardlink, and extracting hardlinked files is not supported on the current platform.", 135, n, aa.Name);

            }
            else
            {
                // SegmentStream exposes Size bytes from DataOffset, so padding and following
                // headers are not read; the time is converted from seconds to milliseconds.
                ByteStream2 ab = new SegmentStream(ArchiveStream, aa.DataOffset, aa.Size);

                ExtractFile(((TarEntry)base.entries.Get(n)).GetFilePath(), ((TarEntry)base.entries.Get(n)).GetEntryName(), ab, aa.ModifiedTime * 1000, n);

            }

            if (setPermissions)
            {

                ApplyPermissions(n);

            }
        }

        /// <summary>
        /// Closes through CloseStream so the streamClosed and skipReopen flags are honoured, then
        /// drops the header list.
        /// </summary>
        protected internal override void CloseArchive()
        {
            if (ArchiveStream != null)
            {
                CloseStream();
            }
            Entries = null;
        }

        public String GetTempDirectory()
        {
            return tempDirectory;
        }

        public void SetTempDirectory(String n)
        {
            tempDirectory = n;

        }

        public void SetSymlinkAction(int n)
        {
            symlinkAction = n;
        }

        public int GetSymlinkAction()
        {
            return symlinkAction;
        }
    }
    #endregion
}
