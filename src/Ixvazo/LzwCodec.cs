/*
 * CompressStream writes a three-byte header, then codes the input with an LZW dictionary held in
 * two hash-indexed arrays, packing variable-width codes low bit first through a 64-bit
 * accumulator. DecompressStream checks that header, reads codes through a BitBuffer and rebuilds
 * the dictionary as an array of byte sequences. Both report progress to an optional ISpanReader
 * with the bytes consumed so far and a percentage of the expected total f. JarArchive adds
 * META-INF/ and manifest entries to a ZipArchive2, JarEntry only forwards constructors, and
 * Pbkdf2Generator derives keys by PBKDF2 over HMAC-SHA1.
 */
using System.IO;

namespace Ixvazo
{
    /// <summary>
    /// Unix compress (".Z") LZW codec. Each compression has hash and code tables of its own.
    /// </summary>
    internal sealed class LzwCodec
    {
        /// <summary>
        /// Codes 0 to 255 are single bytes and 256 is the clear code in block mode, so new
        /// dictionary entries start at 0x101.
        /// </summary>
        private const int FirstFreeCode = 0x101;
        private const int HashSize = 69019;
        /// <summary>
        /// Largest code width; DecompressStream rejects headers asking for more.
        /// </summary>
        private const int MaxBits = 16;

        /// <summary>
        /// Compresses c into d. f is the expected input length, used only for percentages, and e
        /// may be null.
        /// </summary>
        public static void CompressStream(ByteStream2 c, ByteStream2 d, ISpanReader e, long f)
        {
            // Header: the first two bytes form the 0x1f9d value DecompressStream checks, and 0x90
            // sets the block-mode bit with a largest width of 16 in its low five bits.
            d.kG(31);
            d.kG(157);
            d.kG(0x90);

            // -1 marks an empty slot.
            var hashTable = new int[HashSize];
            // codeTable[i] holds the dictionary code for the key stored in hashTable[i].
            var codeTable = new int[HashSize];
            for (var i = 0; i < HashSize; i++)
            {
                hashTable[i] = -1;
            }

            // Codes start 9 bits wide; maxCode is the entry count at which the width grows.
            var codeBits = 9;
            var maxCode = 1 << codeBits;

            var freeEntry = FirstFreeCode;
            var tableFull = false;

            // n counts input bytes read. highBits holds pending output bits, nBits says how many
            // there are, and prefix is the code of the longest match so far.
            long n = 0;
            long hash = 0;
            long highBits = 0;

            var nBits = 0;
            var prefix = 0;

            while (true)
            {
                var readed = c.ReadByte();
                if (readed == -1)
                {
                    break;
                }

                var cc = (short)(readed & 0xff);

                n++;
                // The first byte only seeds prefix; nothing is emitted until a second byte
                // arrives.
                if (n <= 1L)
                {
                    prefix = cc;
                    continue;
                }

                // The width grows once freeEntry passes maxCode. Example: when freeEntry reaches
                // 513 the width becomes 10 and maxCode 1024. At 16 bits maxCode is 65535, and the
                // next overflow sets tableFull, after which no entries are added.
                if (!tableFull && freeEntry > maxCode)
                {
                    if (codeBits < MaxBits)
                    {
                        if ((codeBits = codeBits + 1) >= MaxBits)
                        {
                            maxCode = (1 << codeBits) - 1;
                        }
                        else
                        {
                            maxCode = 1 << codeBits;
                        }
                    }
                    else
                    {
                        tableFull = true;
                    }
                }

                // cf is the table slot and bf the key for prefix followed by cc. Example: prefix
                // 0x42 and cc 0x41 give slot 0x4142 and key 0x410042. Because prefix stays below
                // 65536, cf stays below HashSize.
                long cf = (cc << 8) ^ prefix;
                long bf = (cc << 16) | prefix;

                var xx = hashTable[cf];
                if (xx != -1)
                {
                    // On a collision the slot steps back by HashSize - cf - 1, wrapping below
                    // zero, until the key or an empty slot turns up.
                    if (xx != bf)
                    {
                        var p = HashSize - cf - 1;
                        int rv;
                        do
                        {
                            if ((cf -= p) < 0)
                            {
                                cf += HashSize;
                            }

                            rv = hashTable[cf];
                            xx = rv;
                        }
                        while (rv != bf && xx != -1);
                    }
                }

                // No entry for prefix plus cc: emit prefix's code, add the new string if room
                // remains, and restart matching from cc.
                if (xx == -1)
                {
                    // The code is placed above the nBits pending bits, so codes are packed low bit
                    // first.
                    hash = (long)prefix << nBits;
                    highBits |= hash;
                    nBits += codeBits;
                    // Past 32 pending bits the low four bytes are written and shifted out.
                    // Example: 27 pending bits plus a 9-bit code make 36, so four bytes go out and
                    // 4 bits stay. At most 48 bits are ever pending, which fits in the long.
                    if (nBits > 32)
                    {
                        const int bits = 32;
                        var writtenByte = count(highBits);
                        if (e != null)
                        {
                            var progressPct = 0;
                            if (f != 0)
                            {
                                // Percentage of the expected input read so far. Example: 500 of
                                // 2000 bytes gives 25; with f of 0 it stays 0.
                                progressPct = (int)((n * 100) / f);
                            }

                            e.ReadSpanBlock(writtenByte, "", n, progressPct);
                        }

                        d.bJ(writtenByte, 0, writtenByte.Length);

                        highBits >>= bits;
                        nBits -= bits;
                    }

                    if (!tableFull)
                    {
                        hashTable[cf] = (int)bf;
                        codeTable[cf] = freeEntry++;
                    }

                    prefix = cc;
                }
                else
                {
                    // Found: the longer string's code becomes the new prefix and matching
                    // continues.
                    prefix = codeTable[cf];
                }
            }

            // After the input ends, the last prefix code is emitted and every remaining bit
            // flushed; empty input yields the header alone.
            if (n > 0L)
            {
                hash = (long)prefix << nBits;
                highBits |= hash;
                nBits += codeBits;
                if (nBits > 32)
                {
                    const int bits = 32;
                    var writtenByte = count(highBits);
                    if (e != null)
                    {
                        var progressPct = 0;
                        if (f != 0)
                        {
                            progressPct = (int)((n * 100) / f);
                        }

                        e.ReadSpanBlock(writtenByte, "", n, progressPct);
                    }

                    d.bJ(writtenByte, 0, writtenByte.Length);

                    highBits >>= bits;
                    nBits -= bits;
                }

                // Remaining bits go out a byte at a time, with the last byte padded by zero bits.
                // At most four bytes remain after the 32-bit flush.
                for (var i = 0; nBits > 0 && i < 4; nBits -= 8, i++)
                {
                    var bb = (byte)(highBits & 0xff);
                    if (e != null)
                    {
                        var progressPct = 0;
                        if (f != 0)
                        {
                            progressPct = (int)((n * 100) / f);
                        }

                        e.ReadSpanBlock(new[] { bb }, "", n, progressPct);
                    }

                    d.kG(bb);

                    highBits >>= 8;
                }
            }
        }

        /// <summary>
        /// Returns the low four bytes of c, least significant first. Example: 0x0102030405 gives 05
        /// 04 03 02.
        /// </summary>
        private static byte[] count(long c)
        {
            var buffer = new byte[4];
            for (var i = 0; i < 4; i++)
            {
                var b = (byte)(c & 0xff);
                buffer[i] = b;
                c >>= 8;
            }

            return buffer;
        }

        /// <summary>
        /// Decompresses c into d; d may be null, leaving only the progress callback. n counts input
        /// bytes consumed, for the percentage against f.
        /// </summary>
        public static void DecompressStream(ByteStream2 c, ByteStream2 d, ISpanReader e, long f)
        {
            long n = 1;
            var readByte = c.ReadByte();
            if (readByte < 0)
            {
                throw new PgpException(102, "Unable to read magic number");
            }

            n++;

            // The first two bytes, read big-endian, must equal 0x1f9d. Example: bytes 31 and 157
            // give 0x1F00 + 0x9D.
            var magic = (readByte & 0xff) << 8;
            readByte = c.ReadByte();

            if (readByte < 0)
            {
                throw new PgpException(102, "Unable to read magic number");
            }

            if (magic + (readByte & 0xff) != 0x1f9d)
            {
                throw new PgpException(102, "Invalid input magic number.");
            }

            n += 1;

            var headerByte = c.ReadByte();
            if (headerByte < 0)
            {
                throw new PgpException(102, "Unable to read header");
            }

            // Header bits: 0x80 turns on the clear code 256, the low five bits give the largest
            // width, and a header with 0x20 or 0x40 set is rejected. Example: 0x90, as
            // CompressStream writes it, means block mode with 16 bits.
            var blockMode = (headerByte & 0x80) > 0; // high bit

            var maxBits = headerByte & 0x1f; // lower 5 bits

            if (maxBits > MaxBits)
            {
                throw new PgpException(102, "Data compressed with " + maxBits + " but can only handle 16.");
            }

            if ((headerByte & 0x20) > 0) // 6th bit is high
            {
                throw new PgpException(102, "Header extension bit set");
            }

            if ((headerByte & 0x40) > 0) // 7th bit is high
            {
                throw new PgpException(102, "Header bit 6 set");
            }

            var nBits = 9;
            var maxEntry = (1 << 9) - 1;
            // Without block mode 256 is an ordinary code, so the dictionary starts there.
            var freeEntry = blockMode ? 0x101 : 0x100;

            // stack is indexed by code and holds each dictionary entry as a byte array; literal
            // bytes below 256 are never stored in it.
            var stack = new byte[(1 << maxBits)][];
            byte[] priorSequence = null;
            var nextAvailable = true;
            var readedNow = 0;

            var hash = new BitBuffer();
            // Runs while input remains or the buffer still holds a full code.
            while (nextAvailable || hash.GetAvailableBits() >= nBits)
            {
                // When the dictionary fills the current width, the read position skips to the end
                // of the current code group, consumed bytes are dropped and the width grows. For
                // example, maxEntry goes from 511 to 1023 for 10 bits. At maxBits the width stays.
                if (freeEntry > maxEntry)
                {
                    if (nBits < maxBits)
                    {
                        hash.AlignTo(nBits);
                        hash.ShiftBuffer();
                        nBits++;
                        maxEntry = (1 + maxEntry) * 2 - 1;
                    }
                }

                if (nextAvailable)
                {
                    // Refills only after the reader has passed the last whole group of nBits bytes
                    // in the buffer.
                    if (hash.HasEnoughBits(nBits))
                    {
                        readedNow = hash.FillFrom(c);
                        n += readedNow > 0 ? readedNow : 0;
                        nextAvailable = readedNow > 0;
                    }
                }

                if (!nextAvailable)
                {
                    if (hash.GetAvailableBits() < nBits)
                    {
                        break;
                    }
                }

                var contentRead = hash.ReadBits(nBits);

                // Clear code: skip to the next code-group boundary, drop the dictionary and return
                // to 9-bit codes with the first free entry at 0x101.
                if (blockMode && contentRead == 256)
                {
                    hash.AlignTo(nBits);
                    hash.ShiftBuffer();
                    stack = new byte[1 << maxBits][];
                    freeEntry = 0x101;
                    nBits = 9;
                    maxEntry = (1 << 9) - 1;
                    priorSequence = null;
                }
                else
                {
                    byte[] toWrite;
                    // A code above 255 is looked up. A code not yet in the dictionary is the entry
                    // about to be made: the previous string plus that string's first byte.
                    // Anything else is a literal byte. Example: codes 65, 66, 257, 259 decode to
                    // A, B, AB, ABA and create 257=AB, 258=BA, 259=ABA.
                    if (contentRead > 255 && stack[contentRead] != null && stack[contentRead].Length > 0)
                    {
                        toWrite = stack[contentRead];
                    }
                    else if (priorSequence != null && contentRead > 255)
                    {
                        toWrite = duplicate(priorSequence, priorSequence[0]);
                    }
                    else
                    {
                        toWrite = new[] { (byte)contentRead };
                    }

                    if (e != null)
                    {
                        var progressPct = 0;
                        if (f != 0)
                        {
                            progressPct = (int)((n * 100L) / f);
                        }

                        e.ReadSpanBlock(toWrite, "", n, progressPct);
                    }

                    if (d != null)
                    {
                        d.kG(toWrite);
                    }

                    // Each decoded string after the first adds the previous string plus this
                    // string's first byte, while the table has room.
                    if (priorSequence != null && freeEntry < stack.Length)
                    {
                        stack[freeEntry++] = duplicate(priorSequence, toWrite[0]);
                    }

                    priorSequence = toWrite;
                }
            }
        }

        /// <summary>
        /// Returns a new array holding s followed by c. Example: {1, 2} with 3 gives {1, 2, 3}.
        /// </summary>
        private static byte[] duplicate(byte[] s, byte c)
        {
            var b = new byte[s.Length + 1];
            for (var ll = 0; ll < s.Length; ll++)
            {
                b[ll] = s[ll];
            }

            b[s.Length] = c;

            return b;
        }
    }

    /// <summary>
    /// Input window for DecompressStream: bitPosition is the read offset in bits from the start of
    /// bitBuffer, and byteCount the number of valid bytes.
    /// </summary>
    internal sealed class BitBuffer
    {
        internal int bitPosition = 0;
        internal int byteCount = 0;
        internal byte[] bitBuffer = new byte[0x10000];

        /// <summary>
        /// Drops the fully consumed bytes and moves the rest to the front, keeping the offset
        /// within the first byte. Example: bitPosition 21 and byteCount 10 become 5 and 8.
        /// </summary>
        public void ShiftBuffer()
        {
            var dr = bitPosition / 8;

            byteCount -= dr;

            SystemUtils.CopyElements(bitBuffer, dr, bitBuffer, 0, byteCount);

            bitPosition %= 8;
        }

        /// <summary>
        /// True once bitPosition reaches the end of the last whole group of b bytes. Example:
        /// byteCount 20 and b 9 give 144 bits, the end of 18 bytes.
        /// </summary>
        public bool HasEnoughBits(int b)
        {
            var c = (byteCount - (byteCount % b)) << 3;

            return bitPosition >= c;
        }

        /// <summary>
        /// Compacts first, then reads into the free space while keeping one byte spare. It returns
        /// the stream's count unchanged, and byteCount grows only on a positive count.
        /// </summary>
        public int FillFrom(ByteStream2 b)
        {
            ShiftBuffer();

            var c = b.Read(bitBuffer, byteCount, bitBuffer.Length - byteCount - 1);

            if (c <= 0)
            {
                return c;
            }

            byteCount += c;

            return c;
        }

        /// <summary>
        /// Unread bits. Example: byteCount 8 with bitPosition 5 leaves 59.
        /// </summary>
        public int GetAvailableBits()
        {
            return ((byteCount - (bitPosition / 8)) * 8) - (bitPosition % 8);
        }

        /// <summary>
        /// Assembles three bytes least significant first, shifts away the bit offset and keeps the
        /// low b bits, so a 16-bit code at any offset fits. Example: bitPosition 9 and b 9 read
        /// from byte 1, shifted by 1, with mask 0x1FF.
        /// </summary>
        public int ReadBits(int b)
        {
            var c = bitPosition / 8;

            var i = (((bitBuffer[c] & 0xff) | ((bitBuffer[c + 1] & 0xff) << 8) | ((bitBuffer[c + 2] & 0xff) << 16)) >> (bitPosition % 8) & (~(-1 << b)));

            bitPosition += b;

            return i;
        }

        /// <summary>
        /// Rounds bitPosition up to a multiple of b * 8 bits, that is b bytes or eight codes of
        /// width b. Example: with b 9, 100 becomes 144, while 0 and 72 are unchanged.
        /// </summary>
        public void AlignTo(int b)
        {
            var c = b * 8;
            bitPosition = (bitPosition - 1 + c) - ((bitPosition - 1 + c) % c);
        }
    }

    /// <summary>
    /// ZIP-based archive that ensures a META-INF/ directory entry and a META-INF/MANIFEST.MF entry,
    /// writing a default manifest when no manifest file is given.
    /// </summary>
    internal sealed class JarArchive : ZipArchive2
    {
        /// <summary>
        /// Extra data attached to the META-INF/ entry when SaveEntry writes it.
        /// </summary>
        private byte[] jarMagic;
        /// <summary>
        /// Set by ValidateEntries so SaveEntry handles the first matching entry itself; SaveEntry
        /// clears each flag after use.
        /// </summary>
        private bool writeMetaDirectory;
        private bool writeManifest;

        /// <summary>
        /// Path of the manifest file: its content source when saving and its destination when
        /// extracting.
        /// </summary>
        private string manifest = "";

        /// <summary>
        /// "UTF-8" goes to ParseLong after base construction, as ResetState does again; f becomes
        /// the event handler when it is an IValueWriter.
        /// </summary>
        public JarArchive(object f, object n) : base(f, n)
        {
            initializeMagic();
            ((ArchiveComponentBase)this).ParseLong("UTF-8");

            if (f is IValueWriter)
            {
                eventHandler = (IValueWriter)f;
            }
        }

        private void initializeMagic()
        {
            jarMagic = new byte[4];
            jarMagic[0] = 0xfe;
            jarMagic[1] = 0xca;
            jarMagic[2] = 0;
            jarMagic[3] = 0;
        }

        /// <summary>
        /// Minimal manifest: the version header followed by an empty line.
        /// </summary>
        private byte[] GetDefaultManifest()
        {
            return StringHelper.GetBytes("Manifest-Version: 1.0\n\n");
        }

        public string GetManifest()
        {
            return manifest;
        }

        /// <summary>
        /// Refused only while operationState is 2; separators are converted with
        /// ToArchiveSeparators.
        /// </summary>
        public void SetManifest(string f)
        {
            if (operationState == 2)
            {
                ThrowError(125, "Component is busy.");
            }

            manifest = ToArchiveSeparators(f);
        }

        /// <summary>
        /// New entries are JarEntry objects, which the casts throughout this class rely on.
        /// </summary>
        protected internal override void CreateEntry()
        {
            ((ArchiveBase)this).entries.Add(new JarEntry());
        }

        /// <summary>
        /// Before the base validation, ensures that a manifest and a META-INF/ directory entry
        /// exist. Names match case-insensitively with or without a leading slash, and scanning
        /// stops once both are found.
        /// </summary>
        public override void ValidateEntries()
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            var directoryEntry = -1;
            var manifestEntry = -1;

            var len = ((ArchiveBase)this).entries.GetCount();

            for (var i = 0; i < len && (directoryEntry == -1 || manifestEntry == -1); i++)
            {
                string fileName = ((JarEntry)((ArchiveBase)this).entries.Get(i)).GetEntryName();
                if (fileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("META-INF/"))
                {
                    directoryEntry = i;
                }
                else if (fileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("/META-INF/"))
                {
                    directoryEntry = i;
                }
                else if (fileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("META-INF/MANIFEST.MF") ||
                         fileName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals("/META-INF/MANIFEST.MF"))
                {
                    manifestEntry = i;
                }
            }

            // A missing manifest is inserted at index 0 with manifest as its file path.
            if (manifestEntry == -1)
            {
                ((ArchiveBase)this).entries.InsertItem(0, new JarEntry());
                ((JarEntry)((ArchiveBase)this).entries.Get(0)).SetEntryName("META-INF/MANIFEST.MF");
                ((JarEntry)((ArchiveBase)this).entries.Get(0)).SetFilePath(manifest);
                ((JarEntry)((ArchiveBase)this).entries.Get(0)).SetUserId(0x20);
                ((JarEntry)((ArchiveBase)this).entries.Get(0)).SetUserName("");
                manifestEntry = 0;
            }

            // A missing directory is inserted in front of everything, which pushes the manifest
            // one slot down, hence the increment. With both missing, the order becomes META-INF/
            // then MANIFEST.MF.
            if (directoryEntry == -1)
            {
                ((ArchiveBase)this).entries.InsertItem(0, new JarEntry());
                ((JarEntry)((ArchiveBase)this).entries.Get(0)).SetEntryName("META-INF/");
                ((JarEntry)((ArchiveBase)this).entries.Get(0)).SetFilePath("");
                ((JarEntry)((ArchiveBase)this).entries.Get(0)).SetUserId(0x10);
                ((JarEntry)((ArchiveBase)this).entries.Get(0)).SetUserName("");
                manifestEntry++;
            }

            // A non-empty manifest path also replaces the file path of an existing manifest entry.
            if (!manifest.Equals(""))
            {
                ((JarEntry)((ArchiveBase)this).entries.Get(manifestEntry)).SetFilePath(manifest);
            }

            writeMetaDirectory = true;
            // An empty file path on the manifest entry means SaveEntry writes GetDefaultManifest
            // instead of a file.
            writeManifest = ((JarEntry)((ArchiveBase)this).entries.Get(manifestEntry)).GetFilePath().Equals("");

            base.ValidateEntries();
        }

        /// <summary>
        /// After the base has loaded the entries, manifest takes the file path of the first
        /// manifest entry, or stays empty when there is none.
        /// </summary>
        public override void BeginProcessing()
        {
            base.BeginProcessing();
            manifest = "";

            var totalEntries = ((ArchiveBase)this).entries.GetCount();

            for (var i = 0; i < totalEntries; i++)
            {
                var fileName = ((JarEntry)((ArchiveBase)this).entries.Get(i)).GetEntryName().ToUpper(
                    System.Globalization.CultureInfo.InvariantCulture);

                if (fileName.Equals("META-INF/MANIFEST.MF") || fileName.Equals("/META-INF/MANIFEST.MF"))
                {
                    manifest = ((JarEntry)((ArchiveBase)this).entries.Get(i)).GetFilePath();
                    return;
                }
            }
        }

        /// <summary>
        /// Writes META-INF/ and a generated manifest itself the first time each is met, comparing
        /// names against the upper-case forms without a leading slash. Every other entry, and a
        /// manifest with a file path, goes to the base.
        /// </summary>
        protected internal override void SaveEntry(int f, IStreamOperations n)
        {
            var fileName = ((JarEntry)((ArchiveBase)this).entries.Get(f)).GetEntryName().ToUpper(
                System.Globalization.CultureInfo.InvariantCulture);

            if (writeMetaDirectory && fileName.Equals("META-INF/"))
            {
                // A throwaway array is passed, so a cancel from the handler has no effect on this
                // entry.
                RaiseOperationStarting(f, new bool[1]);

                writeMetaDirectory = false;

                // The directory entry carries jarMagic as extra data and no content.
                var z1 = new ZipEntry("META-INF/");
                z1.SetExtraData(jarMagic);
                z1.SetCompressionMethod(0x0008);
                z1.SetLastModifiedNow();
                z1.SetAttributes(0x0010);

                n.SetStreamOptions(z1);
                n.RewindStream();

                RaiseOperationEnded(f);
                return;
            }

            if (writeManifest && fileName.Equals("META-INF/MANIFEST.MF"))
            {
                RaiseOperationStarting(f, new bool[1]);

                writeManifest = false;

                var z1 = new ZipEntry("META-INF/MANIFEST.MF");
                z1.SetCompressionMethod(0x0008);
                z1.SetLastModifiedNow();

                n.SetStreamOptions(z1);

                var buffer = GetDefaultManifest();
                n.WriteStreamData(buffer, 0, buffer.Length);
                n.RewindStream();

                RaiseOperationEnded(f);
                return;
            }

            base.SaveEntry(f, n);
        }

        protected internal override void ExtractEntry(int f)
        {
            string fileName = ((JarEntry)((ArchiveBase)this).entries.Get(f)).GetEntryName().ToUpper(
                System.Globalization.CultureInfo.InvariantCulture);

            // With a manifest path set, the manifest entry is extracted to that path instead of
            // its own name. An IOException goes to HandleException, and the base extraction is
            // skipped.
            if (fileName.Equals("META-INF/MANIFEST.MF") || fileName.Equals("/META-INF/MANIFEST.MF"))
            {
                if (!manifest.Equals("") && !abortRequested)
                {
                    try
                    {
                        var sfname = ((JarEntry)((ArchiveBase)this).entries.Get(f)).GetFilePath();
                        ExtractFile(sfname, manifest, ActiveArchive.OpenEntry(f),
                            ActiveArchive.GetEntry(f).GetLastModified(), f);
                    }
                    catch (IOException e)
                    {
                        HandleException(e);
                    }
                    return;
                }
            }

            base.ExtractEntry(f);
        }

        /// <summary>
        /// Clears the manifest path and passes "UTF-8" to ParseLong again, as the constructor does.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            SetManifest("");
            ((ArchiveComponentBase)this).ParseLong("UTF-8");
        }

        public void WriteRaw(byte[] f)
        {
            LoadArchiveBytes(f);
        }
    }

    /// <summary>
    /// Adds no behaviour: each constructor forwards to TarEntry2.
    /// </summary>
    internal sealed class JarEntry : TarEntry2
    {
        public JarEntry() : base()
        {
        }

        public JarEntry(string c) : base(c)
        {
        }

        public JarEntry(string c, string d) : base(c, d)
        {
        }

        public JarEntry(string c, ByteStream2 d) : base(c, d)
        {
        }
    }

    /// <summary>
    /// Derives key bytes from password and salt with PBKDF2 over HMAC-SHA1, whose 20-byte output
    /// sets the block size. iterations must be set before DeriveKey.
    /// </summary>
    internal sealed class Pbkdf2Generator
    {
        internal byte[] password;
        internal byte[] salt;
        internal int iterations = 0;

        public Pbkdf2Generator()
        {
        }

        public Pbkdf2Generator(byte[] a, byte[] b, int c)
        {
            password = a;
            salt = b;
            iterations = c;
        }

        public void SetPassword(byte[] a)
        {
            password = a;
        }

        public void SetSalt(byte[] a)
        {
            salt = a;
        }

        public void SetIterations(int a)
        {
            iterations = a;
        }

        private byte[] Hmac(byte[] a, byte[] b)
        {
            return CryptoUtilities.ComputeHmac("hmacsha1", a, b);
        }

        /// <summary>
        /// Computes one 20-byte block. The first HMAC input is the salt plus four bytes whose last
        /// holds the low byte of c, each later HMAC input is the previous output, and all outputs
        /// are XORed together. With iterations 0 the block stays all zeros.
        /// </summary>
        private byte[] ComputeBlock(byte[] a, byte[] b, int c)
        {
            const int hash = 20;

            var buffer = new byte[b.Length + 4];

            var saltLength = b.Length;

            SystemUtils.CopyElements(b, 0, buffer, 0, saltLength);

            var zz = buffer;
            zz[b.Length + 3] = (byte)c;

            var result = new byte[hash];

            for (var i = 1; i <= iterations; i++)
            {
                zz = Hmac(a, zz);

                for (var jj = 0; jj < zz.Length; jj++)
                {
                    result[jj] ^= zz[jj];
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a bytes built from blocks 1, 2 and so on, using only part of the last block.
        /// Example: a 50 needs 3 blocks with balance 10, so the last block contributes 10 bytes; a
        /// 40 gives 2 full blocks.
        /// </summary>
        public byte[] DeriveKey(int a)
        {
            const int hash = 20;

            // An a of 0 gives one block with balanceLast 0 and an empty result.
            var blocks = 1 + ((a - 1) / hash);
            var balance = (hash * blocks) - a;
            var balanceLast = hash - balance;

            var result = new byte[a];

            for (var i = 0; i < blocks; i++)
            {
                var buffer = ComputeBlock(password, salt, i + 1);

                var hashSize = hash;

                if (i + 1 == blocks)
                {
                    hashSize = balanceLast;
                }

                SystemUtils.CopyElements(buffer, 0, result, hash * i, hashSize);
            }

            return result;
        }
    }
}
