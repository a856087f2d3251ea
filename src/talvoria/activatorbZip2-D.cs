/*
 * Decompresses a bzip2 stream read from an RCD source, and provides an abstract base for an
 * archive component that builds, filters and extracts a list of RDP entries. RDk is read one byte
 * at a time through tm(). After X() or M() parse the header and the first block, each call returns
 * the byte already decoded and then advances a small state machine. That machine undoes the
 * run-length coding and the block transform, and it checks the per-block and combined checksums as
 * each block ends. RDV keeps the entry list G, a per-entry selection array l and an attribute mask
 * t, and several of its setters and scans refuse to run while busy. Its path matching folds case
 * unless RDf.kos is set.
 */
using System;
using System.IO;

namespace talvoria
{
    /// <summary>
    /// Decoder state is held in fields so decoding can pause between bytes. The fields cover the
    /// bit reader (bitBuffer, bitsAvailable), the current block (blockData, transform, lastIndex,
    /// originalPointer), the Huffman tables, and the output cursor and run counters used by the
    /// Setup* steps.
    /// </summary>
    internal sealed class RDk : RCD, RAG
    {
        /// <summary>
        /// Index of the last byte stored in blockData for the current block. -1 means the block is
        /// empty, and a block of n bytes ends with lastIndex n-1.
        /// </summary>
        private int lastIndex;
        /// <summary>
        /// Read as a 24-bit field for each block; SetupBlock starts output at
        /// transform[originalPointer].
        /// </summary>
        private int originalPointer;
        /// <summary>
        /// Level digit 1..9 from the stream. The arrays hold RDG.A times this value, and lastIndex
        /// must stay below that product.
        /// </summary>
        private int blockSizeLevel;
        private bool randomisedBlock;
        /// <summary>
        /// Bits are consumed from the high end: the unread bits are the low bitsAvailable bits of
        /// bitBuffer.
        /// </summary>
        private int bitBuffer;
        private int bitsAvailable;
        /// <summary>
        /// Number of byte values flagged in inUse for the current block, which is also the number
        /// of valid entries in seqToUnseq.
        /// </summary>
        private int symbolsInUse;
        /// <summary>
        /// Link array built by SetupBlock; following it from originalPointer visits the block in
        /// output order.
        /// </summary>
        private int[] transform;
        /// <summary>
        /// Decoded bytes of the current block before the transform is undone, at positions
        /// 0..lastIndex.
        /// </summary>
        private char[] blockData;
        private RCD inputStream;
        private bool endOfStream;
        /// <summary>
        /// Checksums read from the stream (stored) are compared with the ones accumulated while
        /// decoding (computed).
        /// </summary>
        private int storedBlockCrc;
        private int storedCombinedCrc;
        private int computedBlockCrc;
        private int computedCombinedCrc;
        /// <summary>
        /// Number of block positions consumed by the output steps; the block is exhausted once this
        /// exceeds lastIndex.
        /// </summary>
        internal int outputCount;
        /// <summary>
        /// Count of consecutive equal bytes. When it reaches 4, the next block byte is taken as an
        /// extra repeat count.
        /// </summary>
        internal int runLength;
        internal int previousChar;
        internal int currentChar;
        internal int position;
        internal int transformPosition;
        /// <summary>
        /// Countdown into RDG.E for randomised blocks; the byte is flipped when the countdown
        /// decrements to 1.
        /// </summary>
        internal int randomToGo;
        /// <summary>
        /// Index into RDG.E, which wraps back to 0 at 512.
        /// </summary>
        internal int randomTablePosition;
        internal int repeatCount;
        /// <summary>
        /// Repeat count read from the block after four equal bytes; it is stored as a char but
        /// compared as a number.
        /// </summary>
        internal char repeatTarget;
        /// <summary>
        /// Size figure used by QZ(): either the caller's value or the input's tS() taken at
        /// construction.
        /// </summary>
        private long totalBytes;

        /// <summary>
        /// Every decode failure in this class ends here with code 127 and the same message. Header,
        /// overrun, checksum and read failures therefore can't be told apart by their code.
        /// </summary>
        private static void ThrowChecksumError()
        {
            throw new RBi(127, "The checksum is incorrect.");
        }

        private static void ReportReadError()
        {
            ThrowChecksumError();
        }

        /// <summary>
        /// Builds both maps between byte values and compact indices. Example: if only bytes 65 and
        /// 97 are in use, seqToUnseq becomes [65, 97], unseqToSeq[65]=0, unseqToSeq[97]=1 and
        /// symbolsInUse=2.
        /// </summary>
        private void MakeMaps()
        {
            symbolsInUse = 0;
            for (int i = 0; i < 256; i++)
                if (inUse[i])
                {
                    seqToUnseq[symbolsInUse] = (char)i;
                    unseqToSeq[i] = (char)symbolsInUse;
                    symbolsInUse++;
                }
        }

        /// <summary>
        /// Passing -1 makes the other constructor take totalBytes from inStream.tS().
        /// </summary>
        public RDk(RCD inStream)
            : this(inStream, -1)
        {
        }
        /// <summary>
        /// Checksum accumulator for the current block. U() is called when a block starts, U(byte)
        /// for each output byte, and T() supplies the value compared in EndBlock.
        /// </summary>
        private RDT blockCrc = new RDT();
        /// <summary>
        /// Marks which of the 256 byte values occur in the block; filled from the bitmap in
        /// ReceiveDecodingTables.
        /// </summary>
        bool[] inUse = new bool[256];
        char[] seqToUnseq = new char[256];
        char[] unseqToSeq = new char[256];
        /// <summary>
        /// Huffman table number for each group of RDG.C symbols, decoded from selectorMtf by
        /// move-to-front.
        /// </summary>
        char[] selectors = new char[RDG.T];
        char[] selectorMtf = new char[RDG.T];
        int[] charCounts = new int[256];
        /// <summary>
        /// Per-table canonical Huffman decode arrays built by CreateDecodeTables. limit holds the
        /// largest code of each length, baseTable the offset into perm, and perm the symbols sorted
        /// by code length.
        /// </summary>
        int[][] limit = new int[RDG.s][];
        int[][] baseTable = new int[RDG.s][];
        int[][] perm = new int[RDG.s][];
        int[] minLength = new int[RDG.s];
        /// <summary>
        /// Byte that the next tm() call returns. It stays -1 until a block is set up, so tm()
        /// returns -1 before X() or M() has run.
        /// </summary>
        int currentByte = -1;
        /// <summary>
        /// The state names which Setup* step tm() runs after it returns currentByte.
        /// </summary>
        const int StateStartBlock = 1;
        int state = StateStartBlock;
        const int StateRandomPartA = 2;
        const int StateRandomPartB = 3;
        const int StateRandomPartC = 4;
        const int StatePlainPartA = 5;
        const int StatePlainPartB = 6;
        const int StatePlainPartC = 7;
        /// <summary>
        /// When false, tG() leaves the input stream open; it is set through g(bool).
        /// </summary>
        bool closeInput = true;

        /// <summary>
        /// Allocates the Huffman tables, attaches the input and records totalBytes. No header is
        /// read here, so X() or M() must be called before any bytes are read.
        /// </summary>
        public RDk(RCD inStream, long bytes)
        {
            {
                for (int i = 0; i < RDG.s; i++)
                {
                    limit[i] = new int[RDG.W];
                }
                for (int i = 0; i < RDG.s; i++)
                {
                    baseTable[i] = new int[RDG.W];
                }
                for (int i = 0; i < RDG.s; i++)
                {
                    perm[i] = new int[RDG.W];
                }
            }
            SetInput(inStream);
            // With -1 the size comes from the input. If that lookup throws IOException, totalBytes
            // becomes 0.
            if (bytes == -1)
            {
                try
                {
                    totalBytes = inStream.tS();
                }
                catch (IOException eio)
                {
                    totalBytes = 0;
                }
            }
            else
            {
                totalBytes = bytes;
            }
        }

        /// <summary>
        /// Fills sink[offs..offs+len) one byte at a time from tm() and returns the number written.
        /// That number is below len only when the stream has ended. Example: with 3 bytes left and
        /// len 10, it writes 3 and returns 3, and the next call returns 0.
        /// </summary>
        public override int EF(byte[] sink, int offs, int len)
        {
            for (int i = 0; i < len; i++)
            {
                int c = tm();
                if (c == -1)
                {
                    return i;
                }
                sink[i + offs] = (byte)c;
            }
            return len;
        }

        /// <summary>
        /// Returns the byte prepared by the previous step and only then advances, so decoding
        /// always runs one byte ahead. A B state checks for runs and a C state emits repeats.
        /// StateStartBlock and StateRandomPartA do no work here.
        /// </summary>
        public override int tm()
        {
            {
                // Once the end marker, a bad header or a bad level digit has set endOfStream,
                // every call returns -1.
                if (endOfStream)
                {
                    return -1;
                }
                int c = currentByte;
                switch (state)
                {
                    case StateRandomPartB:
                        SetupRandomPartB();
                        break;
                    case StateRandomPartC:
                        SetupRandomPartC();
                        break;
                    case StatePlainPartB:
                        SetupPlainPartB();
                        break;
                    case StatePlainPartC:
                        SetupPlainPartC();
                        break;
                    case StateStartBlock:
                        break;
                    case StateRandomPartA:
                        break;
                }
                return c;
            }
        }

        /// <summary>
        /// Closes the input only when closeInput is set, then drops the reference so a second call
        /// does nothing. IOException from the close is swallowed.
        /// </summary>
        public override void tG()
        {
            try
            {
                if (inputStream != null)
                {
                    if (closeInput)
                    {
                        inputStream.tG();
                        inputStream = null;
                    }
                }
            }
            catch (IOException e)
            {
            }
        }

        /// <summary>
        /// Resets the bit reader and the block arrays, then requires the three bytes 'B','Z','h';
        /// anything else throws code 104. M(true) calls this.
        /// </summary>
        public void v()
        {
            {
                blockData = null;
                transform = null;
                endOfStream = false;
                bitsAvailable = 0;
                bitBuffer = 0;
                char magic1 = ReadChar();
                char magic2 = ReadChar();
                char magic3 = ReadChar();
                if (magic1 != 'B' || magic2 != 'Z' || magic3 != 'h')
                {
                    throw new RBi(104, "The BZIP2 header is invalid.");
                }
            }
        }

        /// <summary>
        /// Delegates to the input's tS(), and gives 0 once tG() has closed and dropped the input.
        /// </summary>
        public  override int tS() 
        {
            return (inputStream != null ? ((RCD)inputStream).tS() : 0);
        }

        public long I() 
        {
            return this.totalBytes;
        }

        /// <summary>
        /// True when tS() is positive; any exception from the input counts as false.
        /// </summary>
        public bool L()
        {
            try
            {
                return tS() > 0;
            }
            catch (System.Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Full start: reads the stream header and then the first block.
        /// </summary>
        public void X()
        {
            {
                M(true);
            }
        }

        /// <summary>
        /// Reads the level digit and the first block, and prepares the first output byte. Pass
        /// false when the 'BZh' bytes have already been consumed; otherwise v() would read past
        /// them.
        /// </summary>
        public void M(bool includeMagic)
        {
            blockData = null;
            transform = null;
            endOfStream = false;
            bitsAvailable = 0;
            bitBuffer = 0;
            if (includeMagic)
            {
                v();
            }
            ReadBlockSize();
            InitBlock();
            SetupBlock();
        }

        /// <summary>
        /// Returns totalBytes minus the input's current tS(). If tS() throws IOException, the whole
        /// totalBytes is returned.
        /// </summary>
        public long QZ()
        {
            try
            {
                return totalBytes - tS();
            }
            catch (IOException ie)
            {
                return totalBytes;
            }
        }

        internal void g(bool b)
        {
            closeInput = b;
        }

        /// <summary>
        /// Reads the level digit. A byte outside '1'..'9' sets endOfStream; otherwise the arrays
        /// are allocated for that level and the combined checksum restarts at 0.
        /// </summary>
        private void ReadBlockSize()
        {
            {
                char blockSizeChar = ReadChar();
                if (blockSizeChar < '1' || blockSizeChar > '9')
                {
                    OnStreamEnd();
                    endOfStream = true;
                    return;
                }
                // Example: '9' minus '0' gives level 9.
                SetBlockSize(blockSizeChar - '0');
                computedCombinedCrc = 0;
            }
        }

        /// <summary>
        /// Reads a six-byte marker. One marker value means the stream trailer follows, another
        /// starts a block, and any other sequence throws through ReportBadBlockHeader. For a block,
        /// it reads the stored checksum, the randomised flag and all Huffman and MTF data into
        /// blockData, then resets the block checksum.
        /// </summary>
        private void InitBlock()
        {
            char h1 = ReadChar();
            char h2 = ReadChar();
            char h3 = ReadChar();
            char h4 = ReadChar();
            char h5 = ReadChar();
            char h6 = ReadChar();
            if (h1 == (char)(0x17) && h2 == (char)(0x72) && h3 == (char)(0x45) && h4 == (char)(0x38) && h5 == (char)(0x50) && h6 == (char)(0x90))
            {
                ReadStreamTrailer();
                return;
            }
            if (h1 != (char)(0x31) || h2 != (char)(0x41) || h3 != (char)(0x59) || h4 != (char)(0x26) || h5 != (char)(0x53) || h6 != (char)(0x59))
            {
                ReportBadBlockHeader();
                endOfStream = true;
                return;
            }
            storedBlockCrc = ReadStoredCrc();
            int randomised = ReadBits(1);
            if (randomised == 1)
            {
                randomisedBlock = true;
            }
            else
            {
                randomisedBlock = false;
            }
            try
            {
                GetAndMoveToFrontDecode();
            }
            catch (IOException e)
            {
                // IOException during decoding becomes the same code-127 error.
                ReportReadError();
            }
            blockCrc.U();
            state = StateStartBlock;
        }

        /// <summary>
        /// Runs once every byte of a block has been emitted. It compares the block checksum, then
        /// folds it into the combined one by rotating left one bit and XORing. Example: combined
        /// 0x80000001 rotates to 0x00000003 before the XOR.
        /// </summary>
        private void EndBlock()
        {
            computedBlockCrc = blockCrc.T();
            if (storedBlockCrc != computedBlockCrc)
            {
                ReportCrcMismatch();
            }
            // The unsigned casts make the right shift logical, so the top bit wraps round to bit 0
            // instead of being sign-filled.
            computedCombinedCrc = (int)(((uint)(computedCombinedCrc) << 1) | ((uint)(computedCombinedCrc) >> 31));
            computedCombinedCrc ^= computedBlockCrc;
        }

        /// <summary>
        /// Reached when InitBlock sees the end marker. The next 32 bits are the stored combined
        /// checksum, which must equal the value accumulated over all blocks.
        /// </summary>
        private void ReadStreamTrailer()
        {
            storedCombinedCrc = ReadStoredCrc();
            if (storedCombinedCrc != computedCombinedCrc)
            {
                ReportCrcMismatch();
            }
            OnStreamEnd();
            endOfStream = true;
        }

        private static void ReportBlockOverrun()
        {
            {
                ThrowChecksumError();
            }
        }

        private static void ReportBadBlockHeader()
        {
            {
                ThrowChecksumError();
            }
        }

        private static void ReportCrcMismatch()
        {
            {
                ThrowChecksumError();
            }
        }

        private void OnStreamEnd()
        {
        }

        /// <summary>
        /// The bit buffer is cleared because any bits still held belonged to the previous input.
        /// </summary>
        private void SetInput(RCD inStream)
        {
            {
                inputStream = inStream;
                bitsAvailable = 0;
                bitBuffer = 0;
            }
        }

        /// <summary>
        /// Returns the next n bits, most significant first, appending whole input bytes below the
        /// buffered bits until at least n are held. Example: with 3 bits buffered and n=5, one byte
        /// is appended (11 bits), the top 5 are returned and 6 remain. End of input throws code
        /// 127.
        /// </summary>
        private int ReadBits(int n)
        {
            {
                while (bitsAvailable < n)
                {
                    int inByte = 0;
                    try
                    {
                        inByte = inputStream.tm();
                    }
                    catch (IOException e)
                    {
                        ReportReadError();
                    }
                    if (inByte == -1)
                    {
                        ReportReadError();
                    }
                    // High bits can fall off the int when shifted, but only the low bitsAvailable
                    // bits are ever read. For n up to 24 that count stays at most 31.
                    bitBuffer = (bitBuffer << 8) | (inByte & 0xff);
                    bitsAvailable += 8;
                }
                // The mask keeps exactly n bits; for example, n=3 uses mask 7.
                int result = (bitBuffer >> (bitsAvailable - n)) & ((1 << n) - 1);
                bitsAvailable -= n;
                return result;
            }
        }

        private char ReadChar()
        {
            return (char)ReadBits(8);
        }

        /// <summary>
        /// Assembles four bytes big-endian into 32 bits; for example, bytes 01 02 03 04 give
        /// 0x01020304.
        /// </summary>
        private int ReadInt()
        {
            return (((((((0 << 8) | ReadBits(8)) << 8) | ReadBits(8)) << 8) | ReadBits(8)) << 8) | ReadBits(8);
        }

        private int ReadBitField(int n)
        {
            return ReadBits(n);
        }

        private int ReadStoredCrc()
        {
            return ReadInt();
        }

        /// <summary>
        /// Builds canonical Huffman decode tables for one group. perm lists symbols by increasing
        /// code length (ties in symbol order), limit[len] is the largest code of that length, and
        /// baseArray[len] turns a code into a perm index. Example: lengths [1,2,2] give perm
        /// [0,1,2], limit[1]=0, limit[2]=3, base[1]=0 and base[2]=1. Code 0 then maps to symbol 0,
        /// code 2 to perm[1] and code 3 to perm[2].
        /// </summary>
        private void CreateDecodeTables(int[] limit, int[] baseArray, int[] perm, char[] length, int minLen, int maxLen, int alphaSize)
        {
            int pp = 0;
            {
                for (int i = minLen; i <= maxLen; i++)
                    for (int j = 0; j < alphaSize; j++)
                        if (length[j] == i)
                        {
                            perm[pp] = j;
                            pp++;
                        }
            }
            {
                int i = 0;
                for (; i < RDG.Y; i++)
                {
                    baseArray[i] = 0;
                }
            }
            {
                int i = 0;
                for (; i < alphaSize; i++)
                {
                    // Counts are stored one slot up, so after the prefix sum baseArray[len] equals
                    // the number of symbols shorter than len.
                    baseArray[length[i] + 1]++;
                }
            }
            {
                int i = 1;
                for (; i < RDG.Y; i++)
                {
                    baseArray[i] += baseArray[i - 1];
                }
            }
            {
                int i = 0;
                for (; i < RDG.Y; i++)
                {
                    limit[i] = 0;
                }
            }
            int vec = 0;
            {
                int i = minLen;
                for (; i <= maxLen; i++)
                {
                    // vec walks the code space: it adds the count of codes of this length, records
                    // the last code as the limit, then doubles for the next length.
                    vec += (baseArray[i + 1] - baseArray[i]);
                    limit[i] = vec - 1;
                    vec <<= 1;
                }
            }
            {
                int i = minLen + 1;
                for (; i <= maxLen; i++)
                {
                    // Rewrites baseArray[i] from the count of shorter symbols into the first code
                    // of length i minus that count. code - baseArray[i] then indexes perm.
                    baseArray[i] = ((limit[i - 1] + 1) << 1) - baseArray[i];
                }
            }
        }

        /// <summary>
        /// Reads the symbol bitmap, the selectors and the code lengths for the block, in that fixed
        /// order, and builds one decode table per group.
        /// </summary>
        private void ReceiveDecodingTables()
        {
            char[][] len = new char[RDG.s][];
            int i;
            for (i = 0; i < RDG.s; i++)
            {
                len[i] = new char[RDG.W];
            }
            bool[] inuse16 = new bool[16];
            {
                // First level of the bitmap: one bit per range of 16 byte values. Only ranges
                // flagged here have their 16 detail bits present.
                i = 0;
                for (; i < 16; i++)
                {
                    if (ReadBits(1) == 1)
                    {
                        inuse16[i] = true;
                    }
                    else
                    {
                        inuse16[i] = false;
                    }
                }
            }
            {
                i = 0;
                for (; i < 256; i++)
                {
                    inUse[i] = false;
                }
            }
            {
                i = 0;
                for (; i < 16; i++)
                {
                    if (inuse16[i])
                    {
                        for (int j = 0; j < 16; j++)
                        {
                            if (ReadBits(1) == 1)
                            {
                                // Example: range 4 with detail bit 1 marks byte 65.
                                inUse[i * 16 + j] = true;
                            }
                        }
                    }
                }
            }
            MakeMaps();
            // The alphabet holds two values beyond the used bytes; the top one, symbolsInUse+1,
            // serves as the end-of-block symbol in GetAndMoveToFrontDecode.
            int alphaSize = symbolsInUse + 2;
            int nGroups = ReadBits(3);
            int nSelectors = ReadBits(15);
            {
                i = 0;
                for (; i < nSelectors; i++)
                {
                    int j = 0;
                    // Each selector is unary-coded: the count of 1 bits before a 0.
                    while (ReadBits(1) == 1)
                    {
                        j++;
                    }
                    selectorMtf[i] = (char)j;
                }
            }
            char[] pos = new char[RDG.s];
            char tmp;
            {
                char v = (char)(0);
                for (; v < nGroups; v++)
                {
                    pos[v] = v;
                }
            }
            {
                // Undoes move-to-front: the index picks an entry, and that entry moves to the
                // front. Example: with pos [0,1,2], index 2 yields table 2 and pos becomes
                // [2,0,1].
                i = 0;
                for (; i < nSelectors; i++)
                {
                    char v = selectorMtf[i];
                    tmp = pos[v];
                    for (; v > 0; v--)
                    {
                        pos[v] = pos[v - 1];
                    }
                    pos[0] = tmp;
                    selectors[i] = tmp;
                }
            }
            int t;
            for (t = 0; t < nGroups; t++)
            {
                // Code lengths are delta-coded from a 5-bit start. For each symbol, a 1 bit
                // followed by 0 adds one and followed by 1 subtracts one, until a 0 bit ends that
                // symbol. The running value carries over to the next symbol.
                int curr = ReadBits(5);
                for (i = 0; i < alphaSize; i++)
                {
                    while (ReadBits(1) == 1)
                    {
                        if (ReadBits(1) == 0)
                        {
                            curr++;
                        }
                        else
                        {
                            curr--;
                        }
                    }
                    len[t][i] = (char)curr;
                }
            }
            for (t = 0; t < nGroups; t++)
            {
                // The shortest and longest lengths bound the decode loop, and minLength[t] is
                // where every lookup starts.
                int minLen = 32;
                int maxLen = 0;
                for (i = 0; i < alphaSize; i++)
                {
                    if (len[t][i] > maxLen)
                    {
                        maxLen = len[t][i];
                    }
                    if (len[t][i] < minLen)
                    {
                        minLen = len[t][i];
                    }
                }
                CreateDecodeTables(limit[t], baseTable[t], perm[t], len[t], minLen, maxLen, alphaSize);
                minLength[t] = minLen;
            }
        }

        /// <summary>
        /// Decodes the block's symbol stream into blockData and counts each byte value in
        /// charCounts. Symbols switch table every RDG.C symbols by way of selectors. Each symbol is
        /// read at the minimum length and extended one bit at a time until it fits under limit. Run
        /// symbols expand to repeats of the front MTF byte; other symbols are MTF indices.
        /// </summary>
        private void GetAndMoveToFrontDecode()
        {
            // Upper bound on block positions; reaching it throws code 127.
            int lastShadow = RDG.A * blockSizeLevel;
            int i;
            int j;
            int nextSym;
            int[] mtf = new int[256];
            originalPointer = ReadBitField(24);
            ReceiveDecodingTables();
            int EOB = symbolsInUse + 1;
            int groupCount = -1;
            int groupPos2 = 0;
            for (i = 0; i <= 255; i++)
            {
                charCounts[i] = 0;
                mtf[i] = i;
            }
            lastIndex = -1;
            // groupPos2 is 0 here, so the first symbol always opens group 0 (groupCount goes from
            // -1 to 0).
            if (groupPos2 == 0)
            {
                groupCount++;
                groupPos2 = RDG.C;
            }
            groupPos2--;
            int zt = selectors[groupCount];
            int zn = minLength[zt];
            int zvec = ReadBits(zn);
            // Grows the code one bit at a time until it is at most the largest code of its length.
            // The inner fetch is ReadBits(1) written out.
            while (zvec > limit[zt][zn])
            {
                zn++;
                while (bitsAvailable < 1)
                {
                    int inByte = 0;
                    try
                    {
                        inByte = inputStream.tm();
                    }
                    catch (IOException e)
                    {
                        ReportReadError();
                    }
                    if (inByte == -1)
                    {
                        ReportReadError();
                    }
                    bitBuffer = (bitBuffer << 8) | (inByte & 0xff);
                    bitsAvailable += 8;
                }
                int zj = (bitBuffer >> (bitsAvailable - 1)) & 1;
                bitsAvailable--;
                zvec = (zvec << 1) | zj;
            }
            // The code minus its length's base gives the symbol's index in perm.
            nextSym = perm[zt][zvec - baseTable[zt][zn]];
            while (true)
            {
                if (nextSym == EOB)
                {
                    break;
                }
                // Collects a run of RDG.X and RDG.D symbols into one count. Starting from es=-1
                // and N=1, RDG.X adds N and RDG.D adds 2N, N doubles each step, and es is
                // incremented at the end. Example: X then D gives 0, then 4, then 5.
                if (nextSym == RDG.X || nextSym == RDG.D)
                {
                    char ch;
                    int es = -1;
                    int N = 1;
                    do
                    {
                        if (nextSym == RDG.X)
                        {
                            es += N;
                        }
                        else
                        {
                            if (nextSym == RDG.D)
                            {
                                es += N << 1;
                            }
                        }
                        N <<= 1;
                        if (groupPos2 == 0)
                        {
                            groupCount++;
                            groupPos2 = RDG.C;
                        }
                        groupPos2--;
                        zt = selectors[groupCount];
                        zn = minLength[zt];
                        zvec = ReadBits(zn);
                        while (zvec > limit[zt][zn])
                        {
                            zn++;
                            while (bitsAvailable < 1)
                            {
                                int inByte = this.inputStream.tm();
                                if (inByte == -1)
                                {
                                    ReportReadError();
                                }
                                bitBuffer = (bitBuffer << 8) | (inByte & unchecked((int)0xff));
                                bitsAvailable += 8;
                            }
                            int zj = (bitBuffer >> (bitsAvailable - 1)) & 1;
                            bitsAvailable--;
                            zvec = (zvec << 1) | zj;
                        }
                        nextSym = perm[zt][zvec - baseTable[zt][zn]];
                    }
                    while (nextSym == RDG.X || nextSym == RDG.D);
                    es++;
                    // The run repeats whatever byte is at the front of the MTF list, and the list
                    // is left unchanged.
                    ch = seqToUnseq[mtf[0]];
                    charCounts[ch] += es;
                    // RCO.v receives blockData, the start lastIndex+1, the end lastIndex+es+1 and
                    // the byte; charCounts was already raised by es.
                    RCO.v(blockData, lastIndex + 1, (lastIndex + es + 1), ch);
                    lastIndex += es;
                    es = 0;
                    if (lastIndex >= lastShadow)
                    {
                        ReportBlockOverrun();
                    }
                    continue;
                }
                else
                {
                    // Any other symbol s selects MTF entry s-1 and emits its byte. RBH.Y is then
                    // called on mtf with offsets 0 and 1 and length s-1, and the chosen entry is
                    // placed at mtf[0].
                    lastIndex++;
                    if (lastIndex >= lastShadow)
                    {
                        ReportBlockOverrun();
                    }
                    int v = nextSym - 1;
                    int tmp = mtf[v];
                    charCounts[seqToUnseq[tmp]]++;
                    blockData[lastIndex] = seqToUnseq[tmp];
                    j = nextSym - 1;
                    RBH.Y(mtf, 0, mtf, 1, j);
                    mtf[0] = tmp;
                    if (groupPos2 == 0)
                    {
                        groupCount++;
                        groupPos2 = RDG.C;
                    }
                    groupPos2--;
                    zt = selectors[groupCount];
                    zn = minLength[zt];
                    zvec = ReadBits(zn);
                    while (zvec > limit[zt][zn])
                    {
                        zn++;
                        while (bitsAvailable < 1)
                        {
                            int inByte = inputStream.tm();
                            if (inByte == -1)
                            {
                                ReportReadError();
                            }
                            bitBuffer = (bitBuffer << 8) | (inByte & unchecked((int)0xff));
                            bitsAvailable += 8;
                        }
                        int zj = (bitBuffer >> (bitsAvailable - 1)) & 1;
                        bitsAvailable--;
                        zvec = (zvec << 1) | zj;
                    }
                    nextSym = perm[zt][zvec - baseTable[zt][zn]];
                    continue;
                }
            }
        }

        /// <summary>
        /// Inverts the block transform. cftab becomes, for each byte value, the count of smaller
        /// bytes in the block, and each position is then linked into transform by stable counting.
        /// Example: block 'b','a','b' gives cftab a→0 and b→1, and transform [1,0,2].
        /// </summary>
        private void SetupBlock()
        {
            int[] cftab = new int[257];
            cftab[0] = 0;
            for (position = 1; position <= 256; position++)
            {
                cftab[position] = charCounts[position - 1];
            }
            for (position = 1; position <= 256; position++)
            {
                cftab[position] += cftab[position - 1];
            }
            for (position = 0; position <= lastIndex; position++)
            {
                char r;
                r = blockData[position];
                transform[cftab[r]] = position;
                cftab[r]++;
            }
            cftab = null;
            transformPosition = transform[originalPointer];
            runLength = 0;
            outputCount = 0;
            // 256 matches no byte value, so the first emitted byte is never taken as a repeat.
            currentChar = 256;
            if (randomisedBlock)
            {
                // Randomisation restarts at the beginning of RDG.E for each block.
                randomToGo = 0;
                randomTablePosition = 0;
                SetupRandomPartA();
            }
            else
            {
                SetupPlainPartA();
            }
        }

        /// <summary>
        /// Emits the next byte of a randomised block: it takes blockData at the current link,
        /// follows transform, and flips the low bit where the RDG.E countdown hits 1. When
        /// outputCount passes lastIndex the block is finished: its checksum is checked and the next
        /// block is read and set up.
        /// </summary>
        private void SetupRandomPartA()
        {
            if (outputCount <= lastIndex)
            {
                previousChar = currentChar;
                currentChar = blockData[transformPosition];
                transformPosition = transform[transformPosition];
                if ((randomToGo) == 0)
                {
                    randomToGo = RDG.E[randomTablePosition];
                    randomTablePosition++;
                    if (randomTablePosition == 512)
                    {
                        randomTablePosition = 0;
                    }
                }
                randomToGo--;
                // XOR with 1 happens only when the countdown is exactly 1 after the decrement.
                currentChar ^= (randomToGo == 1) ? 1 : 0;
                outputCount++;
                currentByte = currentChar;
                state = StateRandomPartB;
                // The checksum is updated as the byte is produced, before tm() returns it.
                blockCrc.U(currentChar);
            }
            else
            {
                // The end of a block leads straight into the next, so the trailer check in
                // InitBlock is also reached from here.
                EndBlock();
                InitBlock();
                SetupBlock();
            }
        }

        /// <summary>
        /// Same step as SetupRandomPartA without the RDG.E bit flip.
        /// </summary>
        private void SetupPlainPartA()
        {
            if (outputCount <= lastIndex)
            {
                previousChar = currentChar;
                currentChar = blockData[transformPosition];
                transformPosition = transform[transformPosition];
                outputCount++;
                currentByte = currentChar;
                state = StatePlainPartB;
                blockCrc.U(currentChar);
            }
            else
            {
                EndBlock();
                InitBlock();
                SetupBlock();
            }
        }

        /// <summary>
        /// Handles runs. A different byte resets runLength to 1, and the 2nd and 3rd equal bytes
        /// pass through. On the 4th, the next block byte is read as a repeat count instead of being
        /// output. Example: block bytes A A A A 3 produce seven A's.
        /// </summary>
        private void SetupRandomPartB()
        {
            if (currentChar != previousChar)
            {
                state = StateRandomPartA;
                runLength = 1;
                SetupRandomPartA();
            }
            else
            {
                runLength++;
                if (runLength < 4)
                {
                    state = StateRandomPartA;
                    SetupRandomPartA();
                }
                else
                {
                    // This read consumes a block position without output; the outputCount++ in the
                    // C step accounts for it.
                    repeatTarget = blockData[transformPosition];
                    transformPosition = transform[transformPosition];
                    if ((randomToGo) == 0)
                    {
                        randomToGo = RDG.E[randomTablePosition];
                        randomTablePosition++;
                        if (randomTablePosition == 512)
                        {
                            randomTablePosition = 0;
                        }
                    }
                    randomToGo--;
                    repeatTarget = (char)(repeatTarget ^ ((randomToGo == 1) ? 1 : 0));
                    repeatCount = 0;
                    state = StateRandomPartC;
                    SetupRandomPartC();
                }
            }
        }

        /// <summary>
        /// Emits currentChar repeatTarget more times, one per tm() call, then counts the consumed
        /// count byte and moves on. A count of 0 adds nothing.
        /// </summary>
        private void SetupRandomPartC()
        {
            if (repeatCount < repeatTarget)
            {
                currentByte = currentChar;
                blockCrc.U(currentChar);
                repeatCount++;
            }
            else
            {
                state = StateRandomPartA;
                outputCount++;
                // With runLength 0, a following equal byte counts as 1, the same as a new run, so
                // another four equal bytes are needed before the next count.
                runLength = 0;
                SetupRandomPartA();
            }
        }

        /// <summary>
        /// Same run handling as SetupRandomPartB; the count byte is not flipped.
        /// </summary>
        private void SetupPlainPartB()
        {
            if (currentChar != previousChar)
            {
                state = StatePlainPartA;
                runLength = 1;
                SetupPlainPartA();
            }
            else
            {
                runLength++;
                if (runLength < 4)
                {
                    state = StatePlainPartA;
                    SetupPlainPartA();
                }
                else
                {
                    repeatTarget = blockData[transformPosition];
                    transformPosition = transform[transformPosition];
                    state = StatePlainPartC;
                    repeatCount = 0;
                    SetupPlainPartC();
                }
            }
        }

        private void SetupPlainPartC()
        {
            if (repeatCount < repeatTarget)
            {
                currentByte = currentChar;
                blockCrc.U(currentChar);
                repeatCount++;
            }
            else
            {
                state = StatePlainPartA;
                outputCount++;
                runLength = 0;
                SetupPlainPartA();
            }
        }

        /// <summary>
        /// Level 0 leaves the arrays as they are; otherwise both are reallocated with RDG.A times
        /// the level entries.
        /// </summary>
        private void SetBlockSize(int s)
        {
            blockSizeLevel = s;
            if (s == 0)
            {
                return;
            }
            int size = RDG.A * s;
            blockData = new char[size];
            transform = new int[size];
        }
    }

    /// <summary>
    /// Keeps the entry list G and its options. Subclasses supply the per-entry work (ir) and the
    /// start, end and close hooks, while the scanning, filtering and extraction loop live here. kon
    /// is compared against the three state constants.
    /// </summary>
    internal abstract class RDV : RDf
    {
        private const int StateIdle = 1;
        private const int StateScanned = 2;
        private const int StateBusy = 3;

        /// <summary>
        /// Excluded-attribute bit mask: an entry whose R() shares any bit with it is passed over.
        /// </summary>
        protected internal int t;

        /// <summary>
        /// Target directory prefix, ending with a separator when non-empty (see U(string)).
        /// </summary>
        protected internal string W = "";
        protected internal RCi G = new RCi();
        /// <summary>
        /// Per-entry selection flags parallel to G; the array is grown when shorter than G but
        /// never shrunk.
        /// </summary>
        protected internal bool[] l = new bool[0];

        private bool extractFilesOnly;
        protected internal bool O;

        /// <summary>
        /// Set by s(string) and read by p(). D(int) and ExtractEntries also match entry names
        /// against it as a '|' list and leave matches out.
        /// </summary>
        protected internal string koe = "";

        protected internal abstract void ir(int file);

        public abstract void kC();

        public abstract void kF();

        protected internal abstract void kt();

        protected internal abstract void kW();

        /// <summary>
        /// kot and O both start true, the same values ky() restores.
        /// </summary>
        public RDV(object parentComponent) : base(parentComponent)
        {
            kot = true;
            O = true;
        }

        public RCi U()
        {
            return G;
        }

        /// <summary>
        /// Refuses with code 125 while busy. Otherwise it resets every entry's J/uw values and the
        /// base state, then forwards the name. IOException is reported through T(Exception).
        /// </summary>
        public override void iy(string newFile)
        {
            if (base.T())
            {
                e(125, "Component is busy.");
            }
            try
            {
                T();
                base.v();
                base.iy(newFile);
            }
            catch (IOException e)
            {
                T((System.Exception)e);
            }

        }

        /// <summary>
        /// Sets J(-1) and uw(-1) on every entry in G.
        /// </summary>
        protected internal void T()
        {

            for (int i = 0; i < G.T(); i++)
            {
                ((RDP)G.v(i)).J(-1);
                ((RDP)G.v(i)).uw(-1);
            }
        }

        /// <summary>
        /// Renames entry index to sB(stri). Unless kon is the scanned state, the base and entry
        /// state are reset first. An index outside 0..G.T()-1 raises code 117.
        /// </summary>
        public void X(int index, string stri)
        {

            if (kon == StateBusy)
            {
                e(125, "Component is busy.");
            }
            try
            {
                if (kon != StateScanned)
                {
                    base.v();
                    T();
                }
                if (index < 0 || index >= G.T())
                {
                    e(117, "Index out of range.");
                }
                ((RDP)G.v(index)).M(sB(stri));
            }
            catch (IOException e)
            {
                T((System.Exception)e);
            }
        }

        public void s(string password)
        {

            if (base.T())
            {
                e(125, "Component is busy.");
            }
            koe = password;
        }

        public string p()
        {
            return koe;
        }

        private void SetExcludedAttributes(int attribute)
        {

            if (base.T())
            {
                e(125, "Component is busy.");
            }
            t = attribute;
        }

        /// <summary>
        /// Tries RAz.K first. If it throws, each letter present adds a bit, case-insensitively:
        /// H=2, S=4, A=32, R=1. Example: 'hr' becomes 3, which v() renders back as 'HR'.
        /// </summary>
        private void ParseExcludedAttributes(string list)
        {
            try
            {
                int attributes = RAz.K(list);
                SetExcludedAttributes(attributes);
                return;
            }
            catch (System.Exception e)
            {
            }
            int attrib = 0;
            // The invariant culture keeps the letter test independent of the current locale.
            list = list.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            if (list.IndexOf('H') != -1)
            {
                attrib |= 2;
            }
            if (list.IndexOf('S') != -1)
            {
                attrib |= 4;
            }
            if (list.IndexOf('A') != -1)
            {
                attrib |= 32;
            }
            if (list.IndexOf('R') != -1)
            {
                attrib |= 1;
            }
            SetExcludedAttributes(attrib);
        }

        /// <summary>
        /// Renders t as letters in the fixed order H, S, A, R; bits other than these four are not
        /// shown.
        /// </summary>
        public string v()
        {

            string list = "";
            if ((t & 2) == 2)
            {
                list += "H";
            }
            if ((t & 4) == 4)
            {
                list += "S";
            }
            if ((t & 32) == 32)
            {
                list += "A";
            }
            if ((t & 1) == 1)
            {
                list += "R";
            }
            return list;
        }

        public bool s()
        {
            return extractFilesOnly;
        }

        /// <summary>
        /// Sets the flag read by s(). When set, ProcessEntries passes sV(DN()) to each entry's ue
        /// before ir runs.
        /// </summary>
        public void f(bool guiAvailable)
        {
            extractFilesOnly = guiAvailable;
        }

        public void w(bool allowMkdirs)
        {
            kot = allowMkdirs;
        }

        public bool q()
        {
            return kot;
        }

        public void e(bool informalMode)
        {

            if (base.T())
            {
                e(125, "Component is busy.");
            }
            O = informalMode;
        }

        public bool Y()
        {
            return O;
        }

        /// <summary>
        /// Stores ss(targetDir) in W, and appends kor when targetDir is non-empty and doesn't end
        /// in '/' or '\\'.
        /// </summary>
        public virtual void U(string targetDir)
        {
            W = ss(targetDir);
            if (!targetDir.Equals("") && !iG(targetDir))
            {
                W += kor;
            }
        }

        public string h()
        {
            return W;
        }

        /// <summary>
        /// Named-property access. When tag.T() is true the current value is returned as text;
        /// otherwise the tag's value is applied and an empty string returned. Unknown names go to
        /// the base class.
        /// </summary>
        protected internal override string QZ(RHB tag)
        {
            if (tag.w("excludedattributes"))
            {
                if (tag.T())
                {
                    return v() ?? "";
                }
                ParseExcludedAttributes(tag.e());
                return "";
            }
            if (tag.w("GuiAvailable"))
            {
                if (tag.T())
                {
                    return tP().ToString();
                }
                kE(tag.U());
                return "";
            }
            if (tag.w("ExtractFilesOnly"))
            {
                if (tag.T()) return s().ToString();
                f(tag.U());
                return "";
            }
            return base.QZ (tag) ;
        }

        /// <summary>
        /// Writes one extracted entry. When outFile is non-empty and koo holds, W is prefixed, and
        /// the result must stay inside the target directory or code 112 is raised. An existing
        /// directory at that path needs an entry name ending in '/' (else code 112) and then
        /// returns true. Otherwise L does the write; IOException is reported and false returned.
        /// </summary>
        protected internal bool v(string outFile, string filename, RCD source, long bytes, int sourceFilter)
        {
            if (!outFile.Equals("") && koo)
            {
                outFile = W + outFile;
                if (!IsInsideTarget(outFile))
                {
                    throw new RBi(112, "Can't write file " + outFile + ": the path lies outside the target directory.");
                }
                Y(outFile);
                if (iR(outFile))
                {
                    if (!filename.EndsWith(@"/", StringComparison.Ordinal))
                    {
                        throw new RBi(112, "Can't write file " + outFile + ": a directory of that name already exists.");
                    }
                    // With V set, bytes is passed to p on an RBz for the existing directory.
                    if (this.V)
                    {
                        RBz dir = new RBz(outFile);
                        dir.p(bytes);
                    }
                    return true;
                }
            }
            try
            {
                return L(outFile, filename, source, bytes, sourceFilter, false);
            }
            catch (IOException e)
            {
                T((System.Exception)e);
            }
            return false;
        }

        /// <summary>
        /// Compares the bb() forms of the target directory ('.' when W is empty) and path, each
        /// forced to end with a separator before the prefix test. Example: base '/out/' accepts
        /// '/out/a/' but rejects '/outside/x/', which a bare '/out' prefix would have matched.
        /// </summary>
        protected internal bool IsInsideTarget(string path)
        {
            string basePath = new RBz(W.Length == 0 ? "." : W).bb();
            string target = new RBz(path).bb();
            if (!iG(basePath))
            {
                basePath += kor;
            }
            if (!iG(target))
            {
                target += kor;
            }
            return n(target, basePath);
        }

        /// <summary>
        /// True means leave entry file out. That happens when it has no DN, when its attributes
        /// overlap t, when it is the archive P itself (compared by bb()), or when its DN matches
        /// the koe list exactly.
        /// </summary>
        protected internal bool D(int file)
        {
            if (((RDP)G.v(file)).DN().Equals(""))
                return false;
            if ((t & ((RDP)G.v(file)).R()) != 0)
                return true;
            if (!P.Equals(""))
            {
                string file1 = new RBz(((RDP)G.v(file)).DN()).bb();
                string file2 = new RBz(P).bb();
                if (file1.Equals(file2))
                    return true;
            }
            return I(((RDP)G.v(file)).DN(), koe, true);
        }

        /// <summary>
        /// True means skip entry i. Entries with a DG() stream need a w() name (else code 124) and
        /// are never skipped here. For files, an empty name is skipped and an existing directory is
        /// kept. A file that can't be opened for reading is reported with code 111 and skipped.
        /// </summary>
        protected internal bool K(string file, int i)
        {

            if (((RDP)G.v(i)).DG() != null)
            {
                if (((RDP)G.v(i)).w().Length == 0)
                {
                    throw new RBi(124, "Must specify a compressed name when using the InputStream functionality.");
                }
                return false;
            }
            else
            {
                if (file.Equals(""))
                    return true;
                RBz tmp = new RBz(file);
                if (tmp.bp())
                    return false;

                try
                {
                    // The open is only a probe and the stream is closed at once; base.G chooses
                    // FileStream or RCH.
                    if (base.G)
                        new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read).Close();
                    else
                        new RCH(file).tG();
                }
                catch (IOException e)
                {
                    B("Could not open file for read.", 111, i, file);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds selection and totals. Every entry missing w() gets sV(DN()), and l[i] marks the
        /// entries D(i) does not exclude. base.U sums their sizes, using DG().A.Length for stream
        /// entries and DD() otherwise; y is cleared as well.
        /// </summary>
        protected internal bool mU()
        {

            if (base.T())
            {
                e(125, "Component is busy.");
            }
            base.v();
            y = 0;
            base.U = 0;
            if (l.Length < G.T())
            {
                l = new bool[G.T()];
            }
            for (int i = 0; i < G.T(); i++)
            {
                // Entries lacking a w() name get one derived from DN() before filtering.
                if (((RDP)G.v(i)).w().Equals(""))
                {
                    ((RDP)G.v(i)).M(sV(((RDP)G.v(i)).DN()));
                }
                bool ignore = D(i);
                l[i] = !ignore;
                if (!ignore)
                {
                    if (((RDP)G.v(i)).DG() != null)
                    {
                        base.U += ((RDP)G.v(i)).DG().A.Length;
                    }
                    else
                    {
                        base.U += ((RDP)G.v(i)).DD();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The base kl() runs first, and a false result skips the rebuild.
        /// </summary>
        protected internal override bool kl()
        {
            if (base.T())
            {
                e(125, "Component is busy.");
            }
            base.v();

            if (!base.kl())
            {
                return false;
            }
            return mU();
        }

        /// <summary>
        /// Runs ir on each entry until base.l stops the loop; entries whose R() overlaps t are
        /// passed over. An RBi from one entry is reported through B with kon briefly idle, and the
        /// loop then continues. sL(e) runs for every processed entry, failed or not.
        /// </summary>
        private void ProcessEntries(bool onlyUnignored)
        {

            kon = StateBusy;
            for (int e = 0; e < G.T() && !base.l; e++)
            {
                // The one-element array lets B change the skip decision for this entry; with
                // onlyUnignored it starts as !l[e].
                bool[] skip = new bool[] { onlyUnignored ? !l[e] : false };
                B(e, skip);
                if (!skip[0] && (((RDP)G.v(e)).R() & t) == 0)
                {
                    iO(e);

                    try
                    {
                        if (s())
                        {
                            ((RDP)G.v(e)).ue(sV(((RDP)G.v(e)).DN()));
                        }
                        ir(e);
                    }
                    catch (RBi aee)
                    {
                        kon = StateIdle;
                        B(aee.T(), aee.U(), e, ((RDP)G.v(e)).DN());
                        kon = StateBusy;
                    }

                    sL(e);
                }
            }
            kon = StateIdle;
        }

        protected internal virtual void iO(int file)
        {
        }

        /// <summary>
        /// Prepares and runs extraction. For a specific request, l[i] is true when w() matches
        /// inFile and not koe, using non-exact matching, and only those sizes count. Otherwise all
        /// sizes count and l skips nothing. kt() runs before the loop and kW() after. Any exception
        /// clears G, resets the base state and goes to T.
        /// </summary>
        private void ExtractEntries(bool specific, string inFile)
        {

            try
            {
                base.l = false;
                if (base.T())
                {
                    e(125, "Component is busy.");
                }
                // A state other than idle is closed with kF() before starting.
                if (kon != StateIdle)
                {
                    kF();
                }
                kt();
                y = 0;
                base.U = 0;
                if (specific)
                {
                    if (l.Length < G.T())
                    {
                        l = new bool[G.T()];
                    }
                    for (int i = 0; i < G.T(); i++)
                    {
                        // Non-exact matching compares the names as given, without bb() rewriting.
                        l[i] = I(((RDP)G.v(i)).w(), inFile, false) && !I(((RDP)G.v(i)).w(), koe, false);
                        if (l[i])
                        {
                            base.U += ((RDP)G.v(i)).DD();
                        }
                    }
                }
                else
                {
                    for (int e = 0; e < G.T(); e++)
                    {
                        base.U += ((RDP)G.v(e)).DD();
                    }
                }
                ProcessEntries(specific);
                kW();
            }
            catch (System.Exception ex)
            {
                G.Clear();
                base.v();
                T(ex);
            }
        }

        public virtual void kA()
        {
            ExtractEntries(false, "");
        }

        public virtual void iE(string filename)
        {
            ExtractEntries(true, filename);
        }

        /// <summary>
        /// Adds inFile to G under entryName unless it is the archive P or is already in hatch
        /// (compared by bb()). Directory entries get a trailing '/', and a directory with an empty
        /// entryName is not added itself. With propIsRecursive, each child from bF().bA() is added
        /// in turn, joined with WithSeparator; a null listing stops the walk.
        /// </summary>
        protected internal void I(string inFile, string entryName, RCi hatch, RBz propMyFile, bool propIsDir, bool propIsRecursive)
        {

            if (propMyFile == null)
            {
                propMyFile = new RBz(inFile);
                propIsDir = propMyFile.bp();
            }
            string propMyCanonicalPath = propMyFile.bb();
            if (!P.Equals(""))
            {
                string archiveFile = new RBz(P).bb();
                if (propMyCanonicalPath.Equals(archiveFile))
                {
                    return;
                }
            }
            if (hatch.Contains(propMyCanonicalPath))
            {
                return;
            }
            if (!propIsDir || entryName.Length > 0)
            {
                kN();
                if (propIsDir && !iG(entryName))
                {
                    entryName += "/";
                }
                ((RDP)G.v(G.T() - 1)).M(entryName);
                ((RDP)G.v(G.T() - 1)).ue(inFile);
                // Attribute bits from K(file, isDir) are stored on the new entry through RAz.
                int attributes = K (propMyFile, propIsDir);
                ((RDP)G.v(G.T() - 1)).D(new RAz(attributes).w());
            }
            if (propIsDir && propIsRecursive)
            {
                string[] list = propMyFile.bF().bA();
                if (list == null)
                {
                    return;
                }
                for (int i = 0; i < list.Length; i++)
                {
                    string currFile = WithSeparator(inFile) + list[i];
                    string currEntryName = WithSeparator(entryName) + list[i];
                    I(currFile, currEntryName, hatch, null, false, propIsRecursive);
                }
            }
        }

        /// <summary>
        /// Appends an empty RDP; I(...) always fills the last entry of G, so an override must
        /// append exactly one entry.
        /// </summary>
        protected internal virtual void kN()
        {
            G.Add(new RDP());
        }

        /// <summary>
        /// Appends kor unless s already ends in kor or '/'. An empty string stays empty, so
        /// top-level children get bare names. Example: 'docs' becomes 'docs' followed by kor.
        /// </summary>
        private static string WithSeparator(string s)
        {
            if (s.Length == 0)
            {
                return "";
            }
            char last = s[s.Length - 1];
            if (last == kor || last == '/')
            {
                return s;
            }
            return s + kor;
        }

        /// <summary>
        /// Walks directory ('.' when empty) and adds each file whose name matches the wildcard file
        /// through J. Subdirectories are used only when O is set: a matching one is added with a
        /// trailing '/', and every one is descended into with relative extended by its name and
        /// '/'. The walk stops once base.l is set.
        /// </summary>
        protected internal void c(string file, string directory, string relative, RCi hatch)
        {

            if (directory.Equals(""))
            {
                directory = ".";
            }
            string[] dirList = new RBz(directory).bF().bA();
            string newFile = "";
            if (dirList == null)
            {
                return;
            }
            for (int i = 0; i < dirList.Length; i++)
            {
                if (base.l)
                {
                    return;
                }
                kk(0);
                newFile = directory;
                char last = directory[directory.Length - 1];
                if (last != kor && last != '/')
                {
                    newFile += kor;
                }
                newFile += dirList[i];
                RBz tmp = new RBz(newFile);
                bool isdir = tmp.bp();
                if (isdir)
                {
                    if (O)
                    {
                        if (J(dirList[i], file))
                        {
                            I(newFile, relative + dirList[i] + "/", hatch, tmp, isdir, false);
                        }
                        c(file, newFile, relative + dirList[i] + "/", hatch);
                    }
                }
                else
                if (J(dirList[i], file))
                {
                    I(newFile, relative + dirList[i], hatch, tmp, isdir, false);
                }
            }
        }

        /// <summary>
        /// Without wildcards, adds sT(file) as one entry named sV(sT(file)) and recurses into it
        /// when O is set. With wildcards, it matches sV(file) inside the directory sF(file).
        /// </summary>
        protected internal void g(string file, RCi hatch)
        {
            if (!ii(file))
            {
                I(sT(file), sV(sT(file)), hatch, null, false, O);
                return;
            }
            c(sV(file), sF(file), "", hatch);
        }

        /// <summary>
        /// Collects the bb() forms of every current entry's DN. They are used as hatch so that
        /// files already listed are not added twice.
        /// </summary>
        private RCi CollectCanonicalPaths()
        {
            RCi missingFilter = new RCi();
            for (int i = 0; i < G.T(); i++)
            {
                missingFilter.Add(new RBz(((RDP)G.v(i)).DN()).bb());
            }
            return missingFilter;
        }

        /// <summary>
        /// Adds every trimmed, '|'-separated pattern in list. If base.l is set afterwards, the
        /// whole component is reset through ky().
        /// </summary>
        public void z(string list)
        {
            if (base.T())
            {
                e(125, "Component is busy.");
            }

            try
            {
                base.v();
                RCi missingFilter = CollectCanonicalPaths();
                RCk listTokenizer = new RCk(list, "|");
                while (listTokenizer.e() && !base.l)
                {
                    g(listTokenizer.v().Trim(), missingFilter);
                }
                if (base.l)
                {
                    ky();
                }
            }
            catch (System.IO.IOException e)
            {
                T((System.Exception)e);
            }

        }

        /// <summary>
        /// Restores defaults: clears the name and G, sets the attribute mask to 0, and blanks the
        /// password and target directory. kot and O go back to true and base.l to false, and
        /// M(false), c(false) and K("") are called as well.
        /// </summary>
        public virtual void ky()
        {
            iy("");
            G.Clear();
            SetExcludedAttributes(0);
            M(false);
            c(false);
            s("");
            U("");
            w(true);
            e(true);
            K("");
            base.l = false;
        }

        public override void kt(bool force)
        {
            ky();
            base.kt(force);
        }

        /// <summary>
        /// True if directoryForCompare matches any '|'-separated token. With exact, the directory
        /// parts of both are first rewritten in bb() form, and a token that fails this is skipped.
        /// A token matches by equality, and a token ending in a separator also matches as a
        /// directory prefix. Example: token 'docs/' matches 'docs/a.txt' because the first five
        /// characters are equal.
        /// </summary>
        protected internal bool I(string directoryForCompare, string list, bool exact)
        {

            RCk fileTokenizer = new RCk(list, "|");
            while (fileTokenizer.e())
            {
                string tmp = (string)fileTokenizer.v().Trim();
                if (tmp.Length == 0)
                    continue;
                if (exact)
                {
                    if (!sF(tmp).Equals(""))
                    {
                        try
                        {
                            string rel = new RBz(sF(tmp)).bb();
                            if (!iG(rel))
                            {
                                rel += kor;
                            }
                            tmp = rel + sV(tmp);
                        }
                        catch (IOException e)
                        {
                            continue;
                        }
                    }
                    if (!sF(directoryForCompare).Equals(""))
                    {
                        try
                        {
                            string rel = new RBz(sF(directoryForCompare)).bb();
                            if (!iG(rel))
                            {
                                rel += kor;
                            }
                            directoryForCompare = rel + sV(directoryForCompare);
                        }
                        catch (IOException e)
                        {
                            continue;
                        }
                    }
                }
                if (D(directoryForCompare, tmp))
                {
                    return true;
                }
                if (iG(tmp))
                {
                    if (tmp.Length <= directoryForCompare.Length)
                    {
                        if (D(directoryForCompare.Substring(0, tmp.Length), tmp))
                            return true;
                    }
                    else if (!iG(directoryForCompare))
                    {
                        // A directory name without its trailing separator still matches its own
                        // token; for example, 'docs' matches 'docs/'.
                        if (D(directoryForCompare + "\\", tmp) || D(directoryForCompare + "/", tmp))
                            return true;
                    }
                }
                string name1 = sV(tmp);
                // A token with a directory part matches by name through J when its directory
                // equals the compared one. With O set, a wildcard token also matches when the
                // compared directory starts with the token's directory. A token without a
                // directory part matches only as a wildcard against the name.
                if (!name1.Equals(tmp))
                {
                    if (D(sF(tmp), sF(directoryForCompare)) || (O && n(sF(directoryForCompare), sF(tmp)) && ii(tmp)))
                    {
                        string name2 = sV(directoryForCompare);
                        if (name2.Length > 0 && J(name2, name1))
                            return true;
                    }
                }
                else if (ii(tmp) && J(sV(directoryForCompare), tmp))
                    return true;
            }
            return false;

        }

        /// <summary>
        /// Path equality with kor replaced by '/' and, unless RDf.kos is set, with case folded.
        /// Example: if kor is '\\' and kos is false, 'A\\b.txt' equals 'a/B.TXT'.
        /// </summary>
        protected internal bool D(string s1, string s2)
        {
            s1 = s1.Replace(RDf.kor, '/');
            s2 = s2.Replace(RDf.kor, '/');
            if (!RDf.kos)
            {
                s1 = s1.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                s2 = s2.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            }
            return s1.Equals(s2);
        }

        /// <summary>
        /// Tests whether s1 starts with s2, folding case unless RDf.kos is set; separators are not
        /// normalised here.
        /// </summary>
        protected internal bool n(string s1, string s2)
        {
            if (!RDf.kos)
            {
                s1 = s1.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                s2 = s2.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            }
            return s1.StartsWith(s2, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Wildcard comparison done by RBU.s after the same optional case folding.
        /// </summary>
        protected internal bool J(string name, string wildcard)
        {
            if (!RDf.kos)
            {
                name = name.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                wildcard = wildcard.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            }
            return RBU.s(name, wildcard);

        }

        /// <summary>
        /// True when file contains '?' or '*' anywhere, or a '[' not preceded by a backslash.
        /// Example: 'a[1]' counts as a wildcard, 'a\\[1]' does not.
        /// </summary>
        protected internal bool ii(string file)
        {

            for (int i = 0; i < file.Length; i++)
            {
                char c = file[i];
                if (c == '?' || c == '*')
                {
                    return true;
                }
                if (c == '[')
                {
                    if (i == 0 || file[i - 1] != '\\')
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected internal bool iR(string file)
        {
            RBz t = new RBz(file);
            return t.bp();
        }

        /// <summary>
        /// True for a trailing '/' or '\\'; an empty string is not treated as a directory name.
        /// </summary>
        protected internal bool iG(string file)
        {
            if (file.Length == 0)
            {
                return false;
            }
            char lastChar = file[file.Length - 1];
            return lastChar == '/' || lastChar == '\\';
        }

        protected internal bool iT(string file)
        {
            if (file.Length < 2)
            {
                return false;
            }
            char lastChar = file[file.Length - 1];
            char secondToLastChar = file[file.Length - 2];
            return lastChar == '*' && (secondToLastChar == '/' || secondToLastChar == '\\');
        }

        protected internal override bool kr()
        {
            return true;
        }

        protected internal static int kof = 256;
    }
}
