namespace talvoria
{

    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Writes a 7z archive: signature, packed streams, the header, then the start header at offset
    /// 8.
    /// </summary>
    internal sealed class RjO
    {
        internal RQz kvs = new RQz();
        internal RQC u = new RQC();
        internal Rjs kvt = new Rjs();
        public RjO(RBQ file, RjC handler, string path)
        {
            outputFile = file;
            useStream = false;
            callback = handler;
            workPath = path;
            return;
        }

        public RjO(RCD stream, RjC handler, string path)
        {
            outputStream = stream;
            useStream = true;
            callback = handler;
            workPath = path;
            return;
        }

        public RjO(RjC handler, string path)
        {
            outputStream = null;
            useStream = true;
            callback = handler;
            workPath = path;
            return;
        }

        public bool M()
        {
            return (useStream);
        }

        public void p(bool compressHeader, bool encryptHeader, string password)
        {
            RCQ buffer = new RCQ();
            UseHeaderBuffer(buffer);
            bool packHeader = false;
            // Compression only pays off with more than one entry; encryption always packs the
            // header.
            if (compressHeader && kvs.a() > 1)
            {
                packHeader = true;
            }
            if (encryptHeader)
            {
                packHeader = true;
            }
            // The header offset is the total of all pack sizes, since packed data follows the
            // start header directly.
            nextHeaderOffset = WriteHeader(kvs, u, kvt);
            this.nextHeaderSize = 0;
            this.nextHeaderCrc = 0;
            if (packHeader)
            {
                byte[] plainHeader = header.X();
                header.h();
                Rjs packSizes = new Rjs();
                RQC folders = new RQC();
                Rjf coders = new Rjf();
                if (compressHeader | encryptHeader)
                {
                    coders.X(new RYR());
                    if (encryptHeader)
                    {
                        if (password != null && password.Length > 0)
                        {
                            RYU cipher = new RYU(true);
                            cipher.R(password);
                            try
                            {
                                cipher.v();
                            }
                            catch (YV ex)
                            {
                                throw new RBi(ex);
                            }
                            coders.X(cipher);
                        }
                    }
                }
                EncodeHeader(plainHeader, packSizes, folders, coders);
                if (folders.a() == 0)
                {
                    throw new RBi("encode header error");
                }
                byte[] packed = header.X();
                // The packed header is written as a stream and a short header describing it
                // follows; the offset moves past that stream.
                this.q(packed, 0, packed.Length, true);
                header.h();
                // 23 marks an encoded header.
                WriteByte(23);
                WritePackInfo(nextHeaderOffset, packSizes);
                this.WriteFolders(folders);
                WriteByte(0);
                for (int i = 0; i < packSizes.a(); i++)
                {
                    nextHeaderOffset += packSizes.Y(i).J;
                }
            }
            byte[] data;
            data = header.X();
            this.q(data, 0, data.Length, true);
            this.nextHeaderSize = data.Length;
            this.nextHeaderCrc = ComputeCrc(data, 0, data.Length);
            // Write the start header last, once the next header's offset, size and checksum are
            // known.
            WriteStartHeader(nextHeaderOffset, this.nextHeaderSize, this.nextHeaderCrc);
            return;
        }

        public static void L(RjP folder, RYC source, string path, RYz target)
        {
            RYx encoder = new RYx();
            encoder.n(path);
            encoder.QI();
            encoder.g(folder, source, target);
            encoder.s();
            return;
        }

        public long h(RjP folder, RYC source, string path, RjC handler)
        {
            RYB output = null;
            if (M())
            {
                output = new RYB(outputStream, handler);
            }
            else
            {
                output = new RYB(outputFile, handler);
            }
            L(folder, source, path, (RYz)output);
            output.Flush();
            u.X(folder);
            kvt.I(folder.i);
            return (output.Pl());
        }

        public void p(RYQ entry)
        {
            int index = kvs.a();
            kvs.X(entry);
            // Entries without data are only listed; those with data each get their own block.
            if (!entry.v())
            {
                return;
            }
            RjP folder = new RjP();
            folder.O.X(index);
            RjY.I(entry, callback, folder);
            RYH source = new RYH(folder, kvs, callback);
            try
            {
                entry.N = h(folder, source, workPath, callback);
            }
            finally
            {
                source.Close();
            }
            return;
        }

        public void D()
        {
            // Version bytes 0 and 3, then 24 zero bytes kept for the start header filled in at the
            // end.
            byte[] version = new byte[] { 0, 3 };
            byte[] startHeader = new byte[24];
            this.q(Signature, 0, Signature.Length, true);
            this.q(version, 0, version.Length, true);
            this.q(startHeader, 0, 24, true);
            return;
        }

        public void L()
        {
            if (useStream)
            {
                if (outputStream != null)
                {
                    try
                    {
                        outputStream.tG();
                    }
                    catch (IOException ex)
                    {
                        throw new RBi(ex);
                    }
                }
            }
            else
            {
                try
                {
                    outputFile.v();
                }
                catch (IOException ex)
                {
                    throw new RBi(ex);
                }
            }
            return;
        }

        public void e()
        {
            kvs.I();
            u.I();
            kvt.I();
            return;
        }

        public void q(byte[] buffer, int offset, int count, bool report)
        {
            try
            {
                if (useStream)
                {
                    if (outputStream != null)
                    {
                        outputStream.EN(buffer, offset, count);
                    }
                }
                else
                {
                    outputFile.e(buffer, offset, count);
                }
                if (report)
                {
                    if (callback != null)
                    {
                        callback.QV(buffer, offset, count);
                    }
                }
            }
            catch (IOException ex)
            {
                throw new RBi(ex);
            }
            return;
        }

        public byte[] B()
        {
            return (this.BuildStartHeader(nextHeaderOffset, this.nextHeaderSize, this.nextHeaderCrc));
        }

        private byte[] Signature = new byte[] { 55, 122, 188, 175, 39, 28 };
        private long nextHeaderOffset;
        private long nextHeaderSize;
        private int nextHeaderCrc;
        private RBQ outputFile;
        private RCD outputStream;
        private bool useStream;
        private RCQ header;
        private RjC callback;
        private string workPath;

        private void EncodeHeader(byte[] data, Rjs packSizes, RQC folders, Rjf coders)
        {
            RYG source = new RYG("");
            source.Write(data, 0, data.Length);
            RYG target = new RYG("");
            RjP folder = new RjP();
            folder.t.I((RQQ)coders);
            try
            {
                L(folder, source, "", target);
            }
            finally
            {
                source.Close();
            }
            byte[] packed = target.B();
            this.WriteBytes(packed, 0, packed.Length);
            folder.c = true;
            folder.V = ComputeCrc(data, 0, data.Length);
            folders.X(folder);
            folder.O.X(0);
            packSizes.I(folder.i);
            return;
        }

        private void UseHeaderBuffer(RCQ buffer)
        {
            header = buffer;
            return;
        }

        /// <summary>
        /// Start header layout: offset and size (8 bytes each, little-endian), header checksum,
        /// then the checksum of those 20 bytes written ahead of them. Total 24 bytes.
        /// </summary>
        private byte[] BuildStartHeader(long offset, long size, int crc)
        {
            header.h();
            WriteUInt64(offset);
            WriteUInt64(size);
            WriteUInt32(crc);
            byte[] fields = header.X();
            header.h();
            int fieldsCrc = ComputeCrc(fields, 0, fields.Length);
            WriteUInt32(fieldsCrc);
            try
            {
                header.PC(fields);
            }
            catch (IOException)
            {
                return (new byte[24]);
            }
            byte[] result = header.X();
            header.h();
            return (result);
        }

        private void WriteStartHeader(long offset, long size, int crc)
        {
            // An unseekable stream keeps the zero start header, since there is no going back to
            // offset 8.
            if (useStream && outputStream != null && !outputStream.A.CanSeek)
            {
                return;
            }
            try
            {
                if (useStream)
                {
                    if (outputStream != null)
                    {
                        outputStream.A.Seek(8, SeekOrigin.Begin);
                    }
                }
                else
                {
                    outputFile.e(8L);
                }
            }
            catch (Exception)
            {
                return;
            }
            byte[] startHeader = this.BuildStartHeader(offset, size, crc);
            this.q(startHeader, 0, startHeader.Length, false);
            return;
        }

        private static int ComputeCrc(byte[] buffer, int offset, int count)
        {
            lz crc = new lz();
            crc.T(buffer, (uint)offset, (uint)count);
            return ((int)crc.w());
        }

        /// <summary>
        /// Returns the offset of the header relative to the end of the start header; an empty entry
        /// list writes nothing and returns 0.
        /// </summary>
        private long WriteHeader(RQz files, RQC folders, Rjs packSizes)
        {
            if (files.a() == 0)
            {
                return (0);
            }
            long total = 0;
            for (int i = 0; i < packSizes.a(); i++)
            {
                total += packSizes.Y(i).J;
            }
            long result = total;
            WriteByte(1);
            if (folders.a() > 0)
            {
                WriteByte(4);
                WritePackInfo(0, packSizes);
                this.WriteFolders(folders);
                RQY sizes = new RQY();
                RQH digestDefined = new RQH();
                RQj digests = new RQj();
                for (int i = 0; i < files.a(); i++)
                {
                    RYQ file = files.h(i);
                    if (file.v())
                    {
                        sizes.X(file.u);
                        digestDefined.X(file.a);
                        digests.X(file.kwq);
                    }
                }
                this.WriteSubStreamsInfo(files, folders, digestDefined, digests);
                WriteByte(0);
            }
            // Never true here, because an empty list returned earlier.
            if (files.a() == 0)
            {
                WriteByte(0);
                return (result);
            }
            WriteByte(5);
            WriteNumber(files.a());
            RQH hasStream = new RQH();
            int streamCount = 0;
            int index;
            for (index = 0; index < files.a(); index++)
            {
                if (files.h(index).v())
                {
                    hasStream.X(false);
                    continue;
                }
                hasStream.X(true);
                streamCount++;
            }
            if (streamCount > 0)
            {
                WriteByte(14);
                WriteNumber(BitFieldSize(hasStream));
                this.WriteBoolVector(hasStream);
                RQH emptyFile = new RQH();
                int emptyFileCount = 0;
                for (int i = 0; i < files.a(); i++)
                {
                    RYQ file = files.h(i);
                    if (file.v())
                    {
                        continue;
                    }
                    // The empty-file bit is set for data-less entries that are not directories.
                    emptyFile.X(!file.Q);
                    if (!file.Q)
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
            long namesSize = 0;
            for (int i = 0; i < files.a(); i++)
            {
                String name = files.h(i).E;
                // UTF-16 names with a terminator: "ab" takes (2+1)*2 = 6 bytes; one more byte is
                // counted for the external flag written just before them.
                namesSize += (name.Length + 1) * 2;
            }
            if (namesSize > 0)
            {
                namesSize++;
                WriteByte(17);
                WriteNumber(namesSize);
                WriteByte(0);
                for (int i = 0; i < files.a(); i++)
                {
                    String name = files.h(i).E + "\x0";
                    byte[] nameBytes = null;
                    nameBytes = System.Text.Encoding.Unicode.GetBytes(name);
                    if (nameBytes != null)
                    {
                        this.WriteBytes(nameBytes, 0, nameBytes.Length);
                    }
                }
            }
            RQY times = new RQY();
            for (int i = 0; i < files.a(); i++)
            {
                RYQ file = files.h(i);
                if (file.kws != 0)
                {
                    times.X(RYQ.v(file.kws));
                    continue;
                }
                times.X(0L);
            }
            WriteTimes(times, 20);
            RQH attributeDefined = new RQH();
            int attributeCount = 0;
            for (int i = 0; i < files.a(); i++)
            {
                bool defined = files.h(i).kwo;
                attributeDefined.X(defined);
                if (defined)
                {
                    attributeCount++;
                }
            }
            if (attributeCount > 0)
            {
                WriteVectorHeader(attributeDefined, attributeCount, 21, 4);
                for (int i = 0; i < files.a(); i++)
                {
                    RYQ file = files.h(i);
                    if (file.kwo)
                    {
                        WriteUInt32(file.kwp);
                    }
                }
            }
            WriteByte(0);
            WriteByte(0);
            return (result);
        }

        private void WriteSubStreamsInfo(RQz files, RQC folders, RQH digestDefined, RQj digests)
        {
            WriteByte(8);
            for (int i = 0; i < folders.a(); i++)
            {
                RjP folder = folders.a(i);
                // Per-block entry counts are written only when some block holds other than one
                // entry.
                if (folder.O.a() != 1)
                {
                    WriteByte(13);
                    for (int j = 0; j < folders.a(); j++)
                    {
                        folder = folders.a(j);
                        WriteNumber(folder.O.a());
                    }
                    break;
                }
            }
            bool first = true;
            for (int i = 0; i < folders.a(); i++)
            {
                RjP folder = folders.a(i);
                for (int j = 0; j < folder.O.a(); j++)
                {
                    // The last entry size in each block is left out, as readers work it out from
                    // the block size.
                    if (j != folder.O.a() - 1)
                    {
                        RYQ file = files.h(folder.O.s(j));
                        if (first)
                        {
                            WriteByte(9);
                            first = false;
                        }
                        WriteNumber(file.u);
                    }
                }
            }
            RQH defined = new RQH();
            RQj values = new RQj();
            int digestIndex = 0;
            for (int i = 0; i < folders.a(); i++)
            {
                RjP folder = folders.a(i);
                int streams = folder.O.a();
                // A single-entry block that already has a block checksum needs no separate entry
                // checksum.
                if (streams == 1 && folder.c)
                {
                    digestIndex++;
                    continue;
                }
                int k = 0;
                while (k < streams)
                {
                    defined.X(digestDefined.p(digestIndex));
                    values.X(digests.s(digestIndex));
                    k++;
                    digestIndex++;
                }
            }
            WriteDigests(defined, values);
            WriteByte(0);
            return;
        }

        private void WriteFolders(RQC folders)
        {
            if (folders.a() == 0)
            {
                return;
            }
            WriteByte(7);
            WriteByte(11);
            WriteNumber(folders.a());
            WriteByte(0);
            for (int i = 0; i < folders.a(); i++)
            {
                WriteFolder(folders.a(i));
            }
            WriteByte(12);
            for (int i = 0; i < folders.a(); i++)
            {
                RjP folder = folders.a(i);
                // Sizes are stored last-to-first and written in reverse to restore stream order.
                for (int j = folder.J.a() - 1; j >= 0; j--)
                {
                    long size = folder.J.L(j);
                    WriteNumber(size);
                }
            }
            RQH defined = new RQH();
            RQj digests = new RQj();
            for (int i = 0; i < folders.a(); i++)
            {
                RjP folder = folders.a(i);
                defined.X(folder.c);
                digests.X(folder.V);
            }
            WriteDigests(defined, digests);
            WriteByte(0);
            return;
        }

        private void WriteDigests(RQH defined, RQj digests)
        {
            int count = 0;
            for (int i = 0; i < defined.a(); i++)
            {
                if (defined.p(i))
                {
                    count++;
                }
            }
            if (count == 0)
            {
                return;
            }
            WriteByte(10);
            if (count == defined.a())
            {
                WriteByte(1);
            }
            else
            {
                WriteByte(0);
                this.WriteBoolVector(defined);
            }
            for (int i = 0; i < digests.a(); i++)
            {
                if (defined.p(i))
                {
                    WriteUInt32(digests.s(i));
                }
            }
            return;
        }

        private int BitFieldSize(RQH vector)
        {
            return ((vector.a() + 7) / 8);
        }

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

        private void WriteTimes(RQY times, int id)
        {
            int count = 0;
            RQH defined = new RQH();
            for (int i = 0; i < times.a(); i++)
            {
                if (times.L(i) != 0)
                {
                    count++;
                    defined.X(true);
                }
                else
                {
                    defined.X(false);
                }
            }
            if (count == 0)
            {
                return;
            }
            WriteVectorHeader(defined, count, id, 8);
            for (int i = 0; i < defined.a(); i++)
            {
                if (defined.p(i))
                {
                    WriteUInt64(times.L(i));
                }
            }
            return;
        }

        private void WriteVectorHeader(RQH defined, int count, int id, int itemSize)
        {
            // The size field counts the items, the bit field when not all items are defined, and
            // the all-defined and external bytes. For example 3 times out of 3 gives 3*8+0+2 = 26.
            int bitsSize = count == defined.a() ? 0 : BitFieldSize(defined);
            long size = (long)count * itemSize + bitsSize + 2;
            Reserve(3 + bitsSize + NumberSize(size), itemSize);
            WriteByte(id);
            WriteNumber(size);
            if (count == defined.a())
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
        /// Bytes a 7z variable-length number needs: values under 128 take 1 byte, under 16384 take
        /// 2, and so on up to 9.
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
        /// Bits are packed most significant first; a last byte that is only partly used is still
        /// written.
        /// </summary>
        private void WriteBoolVector(RQH vector)
        {
            int current = 0;
            int mask = 128;
            for (int i = 0; i < vector.a(); i++)
            {
                if (vector.p(i))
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

        private void WriteFolder(RjP folder)
        {
            if (folder.P.a() == 0)
            {
                for (int i = 0; i < folder.t.a(); i++)
                {
                    Rjz coder = folder.t.c(i).D();
                    coder.kwa = folder.t.c(i).kj();
                    folder.P.X(coder);
                }
            }
            WriteNumber(folder.P.a());
            for (int i = folder.P.a() - 1; i >= 0; i--)
            {
                Rjz coder = folder.P.L(i);
                byte[] props = coder.kwa;
                long propsSize = props.Length;
                long id = coder.U;
                int idSize = 1;
                // Shortest big-endian length of the coder id, from 1 to 8 bytes.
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
                // Flag byte: low 4 bits give the id length, 16 marks a coder with more than one
                // stream in or out, and 32 marks attached properties.
                flags = (byte)(idSize & 15);
                complex = !coder.h();
                flags = (byte)(flags | (complex ? 16 : 0));
                flags = (byte)(flags | (propsSize != 0 ? 32 : 0));
                WriteByte(flags);
                this.WriteBytes(idBytes, 0, idSize);
                if (complex)
                {
                    WriteNumber(coder.l);
                    WriteNumber(coder.X);
                }
                if (propsSize != 0)
                {
                    WriteNumber(propsSize);
                    this.WriteBytes(props, 0, (int)propsSize);
                }
            }
            for (int i = 0; i < folder.L.a(); i++)
            {
                Rjk pair = folder.L.T(i);
                WriteNumber(pair.H);
                WriteNumber(pair.f);
            }
            // Packed stream indexes are written only when a block has more than one packed stream.
            if (folder.B.a() <= 1)
            {
                return;
            }
            for (int i = 0; i < folder.B.a(); i++)
            {
                WriteNumber(folder.B.s(i));
            }
            return;
        }

        private void WritePackInfo(long offset, Rjs packSizes)
        {
            // Nothing is written when there are no pack sizes.
            if (packSizes.Y())
            {
                return;
            }
            WriteByte(6);
            WriteNumber(offset);
            WriteNumber(packSizes.a());
            WriteByte(9);
            for (int i = 0; i < packSizes.a(); i++)
            {
                WriteNumber(packSizes.Y(i).J);
            }
            WriteByte(0);
            return;
        }

        /// <summary>
        /// 7z number: the first byte holds one leading 1-bit for each extra byte, plus the high
        /// bits; the extra bytes are little-endian. For example 300 is 0x81 0x2C. Values of 2^56 or
        /// more get 0xFF and 8 bytes.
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

        private void WriteByte(int value)
        {
            header.PC(value & 255);
            return;
        }

        private void WriteBytes(byte[] buffer, int offset, int count)
        {
            header.EN(buffer, offset, count);
            return;
        }
    }
}
