/*
 * Writes a ZIP archive to an RHl sink held in ksd. v starts an entry by writing its local header
 * with zeroed CRC and size fields. QG sends entry data through storing, chunked or base-class
 * compression. p finishes the entry and has e either patch those fields in place or append a data
 * descriptor. kd then writes a central directory record for each collected entry, optional zip64
 * end records and the end record. State shared across calls is entries (null once finished),
 * currentEntry, G (uncompressed bytes of the open entry) and kyr (running archive offset).
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

namespace talvoria
{
    internal sealed class RHP : RlY, RAT
    {
        /// <summary>
        /// Entries that receive central directory records; kd sets this to null, after which v
        /// throws and kd returns at once.
        /// </summary>
        private RCi entries = new RCi();

        // general purpose bit flags
        public const int X = 1;
        public const int l = 1 << 1;
        public const int K = 1 << 2;
        public const int I = 1 << 3;
        public const int W = 1 << 11;

        /// <summary>
        /// Twelve-byte header made by InitEncryption and written before the entry's data.
        /// </summary>
        internal byte[] t;

        private string comment = "";

        private bool zip64;

        private RUC keyGenerator;

        // The current entry being added.
        private RHR currentEntry;

        /// <summary>
        /// Name encoding; an empty value uses RHz.Hf, and anything else uses RHz.Id with this name.
        /// </summary>
        internal string E = "";

        // Number of bytes we've written.
        internal long G = 0;

        // Number of bytes when we started writing.
        internal long kyr;

        private ifR crcCalculator = new ifR();

        public void M(string comment)
        {
            this.comment = comment;
        }

        public void D(bool value)
        {
            this.zip64 = value;
        }

        /// <summary>
        /// Builds the classic encryption header from 12 random bytes. The last byte (time) or the
        /// last two bytes (CRC) are replaced by a check value, then each byte is encrypted in turn.
        /// Example: crc 0x12345678 sets t[10] = 0x34 and t[11] = 0x12.
        /// </summary>
        private void InitEncryption(byte[] password, long crc, int time, bool useTime)
        {
            base.u = new RHi(password);
            // 12 byte encryption header
            this.t = new byte[12];
            var rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            rng.GetBytes(this.t);

            // last header bytes serve as the check value
            if (useTime) // high byte of the time
                this.t[11] = (byte)((time >> 8));
            else // two high bytes of the CRC
            {
                this.t[10] = (byte)((crc >> 16));
                this.t[11] = (byte)((crc >> 24));
            }

            for (int index = 0; index < 12; index++)
            {
                // The key-stream byte is taken before g updates the keys with the plain byte; this
                // order must match the decryption side.
                byte b = (byte)(this.t[index] ^ base.u.X());
                base.u.g(this.t[index]);
                this.t[index] = b;
            }

        }
        public RHP(RHl output, string encoding)
            : base(output)
        {
            this.E = encoding;
        }

        public RHP(RHl output, RlA compressor, string encoding)
            : base(output, compressor)
        {
            this.E = encoding;
            // Registers this writer as the compressor's RAT listener, so compressor output reaches
            // Qd.
            if (compressor is RAm)
            {
                ((RAm)compressor).ik(this);
            }
        }

        /// <summary>
        /// Preloaded entries get central directory records in kd along with entries written later.
        /// </summary>
        public void L(RHR[] items)
        {
            for (int index = 0; index < items.Length; index++)
            {
                this.entries.Add((RHR)items[index]);
            }
        }

        public void e(long size)
        {
            this.kyr = size;
        }

        private int GetFlags(RHR entry)
        {

            // An explicit flag value on the entry overrides everything computed below.
            if (entry.XV() != -1)
            {
                return entry.XV();
            }

            int flags = 0;

            if (entry.q())
            {
                flags |= X;
            }

            // file data to come after local header; time-checked entries always get one
            if (ksd.Pk() || entry.o())
            {
                // Set when the sink cannot seek back or the entry is time-checked. With RHD or RHe
                // as the sink, these are also the cases in which e appends a trailing descriptor
                // instead of patching.
                flags |= I;
            }

            if (!RHz.Lx(this.E))
            {
                if (this.E.ToUpper(CultureInfo.InvariantCulture).Equals("UTF8") ||
                    this.E.ToUpper(CultureInfo.InvariantCulture).Equals("UTF-8"))
                {
                    flags |= RHP.W;
                }
            }

            // Only methods 8 and 9 carry level bits. Example: I() == 1 gives K | l = 6, 2 gives K
            // = 4, 6 gives l = 2, and other levels add none.
            if (entry.h() == 8 || entry.h() == 9)
            {
                if (entry.I() == 1)
                {
                    flags |= K | l;
                }
                else if (entry.I() == 2)
                {
                    flags |= K;
                }
                else if (entry.I() == 6)
                {
                    flags |= l;
                }
            }

            return flags;
        }


        /// <summary>
        /// Only an RHe sink can hold this restore point; with other sinks the call does nothing.
        /// </summary>
        public void s()
        {
            if (ksd is RHe)
            {
                ((RHe)ksd).by("restore");
            }
        }

        /// <summary>
        /// Drops the open entry unwritten, seeks back to the "restore" mark and calls v on the
        /// sink, which calls store.w with that position. It then writes the archive ending there.
        /// It throws RBi 199 if the sink is not an RHe or no mark exists.
        /// </summary>
        public void h()
        {
            currentEntry = null; // we trash the current one

            if (ksd is RHe)
            {
                if (!((RHe)ksd).br("restore"))
                {
                    throw new RBi(199, "Unable to restore file.");
                }
                ((RHe)ksd).v();
                this.kd(); // write ending at restore position
            }
            else
            {
                throw new RBi(199, "No restore point marked.");
            }
        }

        /// <summary>
        /// Starts a new ZIP entry. The stream will
        /// automatically close the currently open entry before
        /// creating a new one.
        /// </summary>
        /// <param name="entry">the entry to be added.</param>
        public void v(RHR entry)
        {

            if (this.entries == null)
            {
                throw new RBi(199, "Can't put another zip entry -- stream was finished!");
            }

            int method = entry.h();
            // Stored data is not compressed, so the compressed size is set to the size up front.
            if (method == 0)
            {
                // stored data keeps its size.
                entry.o(entry.g());
            }

            // Closing the previous entry first also advances kyr past it, so the offset given
            // below belongs to this entry.
            if (this.currentEntry != null)
            {
                this.p(); // automatically close for them
            }

            // Hands the entry the running offset kyr, where its local header starts.
            entry.TV(this.kyr);
            entry.n(method);
            // The local header begins with a fixed 32-bit value, followed by the version, the
            // flags, entry.f() and the time value.
            this.c(67324752);

            base.X(entry.XK());
            base.X(this.GetFlags(entry));
            base.X(entry.f());
            this.c(entry.XW());

            // Marks the position of the three placeholder fields below, so e can later seek back
            // and write the CRC value and both sizes there.
            this.ksd.by("descriptor");
            // We'll need to update these when we close the entry,
            // but we can't seek back in a forward only stream
            // until after we are done. There is a trailing data descriptor
            // to use.
            this.c(0);
            this.c(0);
            this.c(0);

            byte[] nameBytes = this.EncodeName(entry.X());
            if (entry.B())
            {
                entry.XE(); // have to initialize it as we are going aes
            }
            int commentLen = entry.XI().Length;
            // The extra length counts the entry's XI bytes plus 20 for the zip64 block written
            // below: 4 bytes for id and length, and two 8-byte values.
            int z64len = entry.c() ? 20 : 0;

            base.X(nameBytes.Length);
            base.X(commentLen + z64len);
            this.ksd.Qi(nameBytes, 0, nameBytes.Length);

            if (entry.c())
            {
                // Marks the zip64 block so e can later fill in its id, length and the two sizes.
                this.ksd.by("zip64header");
                c(0);
                o(0L);
                o(0L);
            }

            this.ksd.Qi(entry.XI(), 0, commentLen);

            // Resets the per-entry byte count and CRC; the compressor is reset only for methods 8,
            // 98 and 12.
            this.G = 0;
            this.currentEntry = entry;

            this.crcCalculator.AH();
            switch (method)
            {
                case 8:
                case 98:
                case 12:
                    this.P.kP();
                    break;
            }

            // AES entries wrap the sink in RHw, which writes salt and verifier now and encrypts
            // everything written afterwards. The classic path writes the 12-byte header here and
            // encrypts in QG instead.
            if (entry.q())
            {
                if (entry.B())
                {
                    if (this.keyGenerator == null)
                    {
                        this.keyGenerator = new RUC();
                        // The generator is created once and reused across entries; an entry
                        // carrying XX bytes replaces its key material.
                        this.keyGenerator.Y(!entry.Xc());
                    }
                    if ((entry.XX() != null) && (entry.XX().Length != 0))
                    {
                        // this is a cloning op, we have a pre-generated key
                        this.keyGenerator.p = entry.XX();
                        this.keyGenerator.Y(true);
                    }
                    // generate the key between the both of us
                    this.ksd = new RHw(this.ksd, entry.z(), entry.Xh(), this.keyGenerator);
                    // base.u is cleared because RHw does the encryption for this entry.
                    base.u = null;
                }
                else
                {
                    this.InitEncryption(entry.Xh(), entry.K(), entry.XW(), entry.o());
                    this.ksd.Qi(this.t, 0, this.t.Length);
                }
            }
            else
            {
                // No password: clears any classic key left by an earlier entry.
                base.u = null;
            }
        }

        /// <summary>
        /// Finishes the open entry. It ends compression, works out the written length, records the
        /// CRC and sizes, and advances kyr. Then e writes the descriptor or patches the header.
        /// </summary>
        public void p()
        {
            if (this.currentEntry == null)
            {
                throw new RBi(199, "current entry is null");
            }
            switch (this.currentEntry.h())
            {
                case 8:
                case 98:
                case 12:
                    base.kd();
                    break;
            }

            // For compressed methods the length comes from the compressor's count; otherwise it
            // equals the G bytes passed to QG.
            long written = this.currentEntry.h() == 8 || this.currentEntry.h() == 98 || this.currentEntry.h() == 12
                ? this.P.o()
                : this.G;

            // Classic encryption adds its 12 header bytes. AES unwraps RHw through B, which
            // finishes it and writes the 10-byte trailer. The salt, verifier and trailer count is
            // added, and the CRC is stored as 0.
            if ((this.currentEntry.Xh().Length != 0) && (this.currentEntry.q()))
            {
                if (!this.currentEntry.B())
                {
                    if (this.currentEntry.o())
                    {
                        // A time-checked entry gets the CRC computed in QG, where o() also enabled
                        // it.
                        this.currentEntry.c(this.crcCalculator.Ax());
                    }
                    written += t.Length;
                }
                else
                {
                    RHw aesO = (RHw)ksd;
                    // The unwrapped sink is back in ksd before e runs; this matters because RHw
                    // throws on named seeks.
                    ksd = aesO.B();
                    written += aesO.o();
                    this.currentEntry.c(0L);
                }
            }
            else
            {
                this.currentEntry.c(this.crcCalculator.Ax());
            }

            this.currentEntry.f(this.G);
            this.currentEntry.o(written);

            this.kyr += written;
            // Example: a 5-byte name, no extra data and 100 stored bytes make kyr grow by 100 + 30
            // + 5 = 135. e adds the descriptor's 16 or 24 bytes when it appends one.
            this.kyr += 30 + this.EncodeName(this.currentEntry.X()).Length + this.currentEntry.XI().Length +
                (this.currentEntry.c() ? 20 : 0);

            this.e();

            this.entries.Add(this.currentEntry);
            this.currentEntry = null;
        }

        /// <summary>
        /// br saves the open end and seeks to the placeholder fields when the sink allows it. When
        /// br fails, the descriptor is appended at the current end instead.
        /// </summary>
        public void e()
        {
            bool fRestoreStream = ksd.br("descriptor");

            long csize = currentEntry.U();

            // G is reloaded from entry.g() and written below as the uncompressed size.
            this.G = currentEntry.g();  // update the pointer.

            // A time-checked entry gets a trailing descriptor even when seeking works, after first
            // returning to the open end.
            if (currentEntry.o() || !fRestoreStream)
            {
                if (fRestoreStream)
                {
                    this.ksd.PQ(); // return to the open end before appending the descriptor
                }
                // The descriptor is 16 bytes (tag, CRC and two 32-bit sizes), or 24 with 64-bit
                // sizes; kyr and Ti are given these same counts.
                this.c(134695760);
                this.c((int)currentEntry.K()); // size is now known.

                if (this.zip64)
                {
                    this.o(csize); // 64bit bytes written...
                    this.o(this.G);
                }
                else
                {
                    this.c((int)csize); 	// 32bit bytes written.
                    this.c((int)this.G);
                }

                this.kyr += 16;

                if (this.zip64)
                {
                    this.kyr += 8; // change the amount we dump.
                }

                this.ksd.PO();

                this.currentEntry.Ti(this.zip64 ? 24 : 16); // change the size of the data written...
            }
            else if (fRestoreStream)
            {
                // code to update zip64 header in case were a non truncatable.
                this.c((int)currentEntry.K());
                // Patches in place over the placeholders written by v. Zip64 entries get -1 there,
                // and their real sizes go into the local zip64 block.
                if (!currentEntry.c())		// not a zip64 file... so we can seek back!
                {
                    this.c((int)csize);	// 32bit bytes written.
                    this.c((int)this.G);
                }
                else
                {
                    this.c(-1);
                    this.c(-1);
                    // Returning to the end first makes the following br save the end again, so the
                    // final PQ lands at the open end rather than at the placeholders.
                    this.ksd.PQ();
                    this.ksd.br("zip64header"); // seek to the local zip64 header
                    // Fills the 4-byte placeholder with block id 0x0001 and data length 16,
                    // followed by the two 8-byte sizes.
                    base.X(0x0001);
                    base.X(16);
                    this.o(this.G);
                    this.o(csize);
                }

                this.ksd.PQ(); // restore the open end of the 'zip' pipe...
            }
        }

        public override void QG(byte[] buffer, int offset, int count)
        {
            if (this.currentEntry == null)
            {
                throw new RBi(199, "current entry is null");
            }
            // The CRC covers plain bytes and is updated only when there is no password or the
            // entry is time-checked. Otherwise the entry keeps the CRC it was given, which
            // InitEncryption also used for its check bytes.
            if ((this.currentEntry.Xh().Length == 0) || (this.currentEntry.o()))
            {
                crcCalculator.EP(buffer, offset, count);
            }

            switch (this.currentEntry.h())
            {
                case 0:
                    // store
                    if (this.currentEntry.R())
                    {
                        // Stored encrypted data is encrypted in the caller's own buffer, so that
                        // buffer holds ciphertext after the call.
                        for (int index = offset; index < offset + count; index++)
                        {
                            byte b = (byte)(buffer[index] ^ base.u.X());
                            base.u.g(buffer[index]);
                            buffer[index] = b;
                        }
                    }
                    ksd.Qi(buffer, offset, count);
                    break;

                case 12:
                    this.WriteChunked(buffer, offset, count);
                    break;

                default:
                    base.QG(buffer, offset, count);
                    break;
            }

            // G counts the uncompressed bytes the caller passed, whatever the method.
            this.G += count;
        }

        /// <summary>
        /// Feeds at most 1000 bytes at a time and calls Qm with an empty buffer after each piece.
        /// Example: 2500 bytes go in as 1000, 1000 and 500.
        /// </summary>
        private void WriteChunked(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int size = count < 1000 ? count : 1000;
                this.P.I(buffer, offset, size);
                this.P.Qm(null, 0, 0);
                offset += size;
                count -= size;
            }
        }

        /// <summary>
        /// Listener callback: passes the buffer and count to T, ignores offset, and discards any
        /// exception.
        /// </summary>
        public void Qd(byte[] buffer, int offset, int count)
        {
            try
            {
                this.T(buffer, count);
            }
            catch (Exception)
            {
            }
        }


        private byte[] EncodeName(string name)
        {
            try
            {
                if (this.E.Equals(""))
                    return RHz.Hf(name);
                else
                    return RHz.Id(name, this.E);
            }
            catch (RBi)
            {
                // An RBi from encoding becomes an IOException naming the encoding.
                throw new IOException("Invalid encoding " + this.E + ".");
            }
        }


        /// <summary>
        /// A value too large for 32 bits needs both the entry's zip64 setting and the writer's
        /// zip64 mode.
        /// </summary>
        private void CheckZip64(RHR entry)
        {
            if (!entry.c())
            {
                throw new IOException("Expected to be writing Zip64 format archive.");
            }
            if (!this.zip64)
            {
                throw new IOException("Expected to be writing Zip64 format archive.");
            }
        }
        // Appends the zip64 end of central directory record and locator.
        public void Y(int count, int directorySize)
        {
            // The directory starts at kyr, so the locator written after this record gives kyr +
            // directorySize, which is where this record begins.
            c(101075792);
            o(44L);	// size remaining of this record, always min of 44 bytes
            base.X(45); 	// version made by 4.5
            base.X(45);	// minimum version is set to 4.5
            o(0L);      	// single volume
            o((long)count); 	// number of entries on the disk.
            o((long)count);	// all are on the same volume
            o((long)directorySize);	// size of the directory in bytes.
            o(this.kyr);
            c(117853008);
            c(0); // we are on the same volume.
            o(this.kyr + directorySize);
            c(1); // one volume
        }

        /// <summary>
        /// Closes any open entry, writes a central directory record for each entry, then writes the
        /// end records. It flushes and sets entries to null, so a second call returns at once.
        /// </summary>
        public override void kd()
        {

            if (this.entries == null)
            {
                return;
            }

            if (this.currentEntry != null)
            {
                this.p();
            }

            byte[] zipComment = this.EncodeName(this.comment);
            // Sums 46 fixed bytes per record plus the name, zip64 block, extra data and comment;
            // the total is written as the central directory size.
            int size = 0;
            for (int index = 0; index < this.entries.T(); index++)
            {
                RHR entry = (RHR)this.entries.s(index);

                int zipExtra = 0;
                int ezflen = entry.f();

                this.c(33639248);

                base.X(entry.XK());
                base.X(entry.XK());
                base.X(this.GetFlags(entry));
                base.X((short)ezflen);
                this.c(entry.XW());

                this.c((int)entry.K());

                long csize = entry.U();

                // Values above 4294967294 are written as -1 and moved into a zip64 extra block, in
                // the order size, compressed size, offset.
                if (csize > 4294967294L)
                {
                    this.CheckZip64(entry);
                    c(-1);
                    zipExtra += 8;
                }
                else
                {
                    c((int)csize);
                }

                long bytes = entry.g();

                if (bytes > 4294967294L)
                {
                    this.CheckZip64(entry);
                    c(-1);
                    zipExtra += 8;
                }
                else
                {
                    c((int)bytes);
                }

                long offset = entry.Xf();
                if (offset > 4294967294L)
                {
                    this.CheckZip64(entry);
                    zipExtra += 8;
                }

                // Adds 4 for the block's id and length. Example: when only csize is too large,
                // zipExtra becomes 12 and the block's data length 8.
                if (zipExtra > 0)
                {
                    zipExtra += 4; // add for zip64 header
                }

                byte[] nameBytes = this.EncodeName(entry.X());
                base.X(nameBytes.Length);
                byte[] extra = entry.XI();
                base.X(extra.Length + zipExtra);

                byte[] commentBytes = this.EncodeName(entry.Xn());
                base.X(commentBytes.Length);			// file comment length
                base.X(0);						// starting disk is always 0

                base.X(entry.XA() ? (short)1 : (short)0);

                // A name ending in '/' must carry the directory attribute bit 0x10.
                if ((entry.X().EndsWith("/", System.StringComparison.Ordinal)) &&
                    ((entry.XS() & 0x0010) == 0))
                {
                    throw new IOException("Mismatch in directory attribute.");
                }

                c(entry.XS());

                if (offset > 4294967294L)
                {
                    c(-1);
                }
                else
                {
                    c((int)offset);
                }

                // write out the header.
                this.ksd.Qi(nameBytes, 0, nameBytes.Length);
                if (zipExtra > 0)
                {
                    base.X(0x0001);
                    base.X(zipExtra - 4);
                    if (bytes > 4294967294L)
                    {
                        this.o(bytes);
                    }
                    if (csize > 4294967294L)
                    {
                        this.o(csize);
                    }
                    if (offset > 4294967294L)
                    {
                        this.o(offset);
                    }
                }
                this.ksd.Qi(extra, 0, extra.Length);
                this.ksd.Qi(commentBytes, 0, commentBytes.Length);

                // add the 46 bytes, comment and extra.
                size += 46 + nameBytes.Length + zipExtra + extra.Length + commentBytes.Length;
            }

            // In zip64 mode the zip64 end records go between the directory and the end record.
            if (this.zip64)
            {
                this.Y(this.entries.T(), size);
            }

            c(101010256);
            base.X((short)0);  // this disk
            base.X((short)0);  // parts are on this disk.

            // Counts of 0xFFFE and above are written as 0xFFFF.
            int numberOfEntries = this.entries.T() >= 0xFFFE ? 0xFFFF : this.entries.T();
            base.X((short)numberOfEntries);  // number of entries on this volume
            base.X((short)numberOfEntries);  // total number of entries
            c(size); // size of the central directory

            // Offsets above 4,200,000,000 are written as -1 (all bits set); smaller offsets are
            // written as their low 32 bits.
            long directoryTag = this.kyr > 4200000000L ? -1 : (uint)this.kyr;
            c((int)directoryTag);
            base.X(zipComment.Length);

            ksd.Qi(zipComment, 0, zipComment.Length);
            ksd.PO();
            this.entries = null; // we are done so null it
        }

        /// <summary>
        /// Finishes the archive and calls PE on the sink even when finishing throws.
        /// </summary>
        public override void kS()
        {
            try
            {
                this.kd();
            }
            finally
            {
                ksd.PE();
            }
        }
    }
}
