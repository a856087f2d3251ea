using System;
using System.IO;
namespace talvoria
{
	/// <summary>
	/// Reads zip archives, gives access to the data of their entries and rewrites archives
	/// to remove or update entries. Large archives using the Zip64 extensions are supported.
	/// </summary>

	internal class RHT
	{
        /// <summary>
        /// Largest value a 32-bit zip field can hold; a field equal to it means the real value is
        /// in the Zip64 extra data.
        /// </summary>
        internal const long u = 4294967295L;
        protected internal bool kxz;
        private bool lenient;
        internal RUC N;
        internal RQA X;
        internal RHR[] kya;
        internal long kyb;
        private bool optionFlag;
        private RAs archivingSoftware;
        internal byte[] kyh;
        private byte[] copyBuffer;
        private long savedLength;
        private bool suspended;

        /// <summary>
        /// Sets the password used to decrypt encrypted entries.
        /// </summary>
        public virtual void T(byte[] password)
        {
            t = password;
        }
        internal string kyc = "";
        internal string kyd = "";
        internal string A = "";
        protected internal byte[] t = new byte[0];
        public int kye = -1;
        private bool parseOnOpen = true;

        /// <param name="zipArchivingSoftware"> </param>
        public RHT(RAs zipArchivingSoftware) 
		{
			archivingSoftware = zipArchivingSoftware;
		}

		/// <summary>
		/// Opens the zip archive at path, using the specified charset for character encoding of paths 
		/// and comments.
		/// </summary>
		/// <param name="path"> The path to the zip archive to open. </param>
		/// <param name="charset"> The charset to use for name encoding. Empty for the system default. </param>
		/// <param name="zipArchivingSoftware"> Receives notifications about recoverable errors. </param>
		/// <param name="lenientChecks"> - if true, some consistency checks of the archive structure are skipped. </param>
		/// <exception cref="IOException"> if an io error occurs while opening the file </exception>
		/// <exception cref="RBi"> if there is an issue with the zip archive, such as unsupported features or an improper
		/// file structure </exception>
		public RHT(string path, string charset, RAs zipArchivingSoftware, bool lenientChecks) : this(zipArchivingSoftware)
		{
			lenient = lenientChecks;
			kyc = charset;
			A = path;

			RBz f = new RBz(path);
			// A file longer than 4 GiB needs Zip64 offsets, so the archive is marked as Zip64
			// before the directory is read.
			if (f.t > u)
			{
				kxz = true;
			}

			X = new RQA(f,"r");
			try
			{
				// If parsing fails the handle opened above is closed before the exception is
				// rethrown, so a bad archive leaves no open file.
				if (parseOnOpen)
				{
					this.e();
				}
			}
			catch (Exception e)
			{
				X.B();
				throw e;
			}
		}

        public RHT(byte[] bits, string charset, RAs zipArchivingSoftware, bool lenientChecks) : this(zipArchivingSoftware)
        {
            lenient = lenientChecks;
            kyc = charset;
            A = "";

            X = new RQA(bits);

            if (parseOnOpen)
            {
                this.e();
            }
        }
        public RHT(RCD repository, string charset, RAs zipArchivingSoftware, bool lenientChecks) : this(zipArchivingSoftware)
        {
            lenient = lenientChecks;
            kyc = charset;
            A = "";

            X = new RQA(repository);

            if (parseOnOpen)
            {
                this.e();
            }
        }
        public void J(bool value)
        {
            optionFlag = value;
        }

        private static long ParseLittleEndian(byte[] t, int i, int length)
        {
            if (i > t.Length - (length-1))
            {
                throw new System.IO.IOException("Internal out of bounds error in ParseLeShort.");

            }
            long x = 0;
            for (int j = length-1; j >= 0; j--)
            {
                x = (x << 8) | ((long)t[i + j] & (long)255);
            }
            return x;
        }
        public static int T(byte[] t, int i)
        {
            return (int)ParseLittleEndian(t, i, 2);
        }

        public static int J(byte[] t, int i)
        {
            return (int)ParseLittleEndian(t, i, 4);
        }

        public static long M(byte[] t, int i)
        {
            return ParseLittleEndian(t, i, 8);
        }
        internal int s()
        {
            return X.h() & 255;
        }
        internal int R()
        {
            return s() | (s() << 8);
        }

        internal int T()
        {
            return R() | (R() << 16);
        }

        internal long f()
        {
            return (T() & u) | ((T() & u) << 32);
        }

        internal string Y(int length, bool utf8)
        {
            byte[] bytes = new byte[length];
            X.a(bytes, 0, bytes.Length);
            if (utf8)
            {
                return RHz.HN(bytes);
            }
            if (!kyc.Equals(""))
            {
                return RHz.IN(bytes, kyc);
            }
            return RHz.HB(bytes);
        }
        internal void M(long location)
        {
            // The locator sits 20 bytes before the end of central directory record; starting one
            // byte later lets the loop's first decrement land exactly on it.
            long startLocation = location-20 + 1;
            do
            {
                startLocation--;
                // The search gives up once it runs before the start of the data or more than yF
                // bytes from the end, which is the farthest a record followed by a maximal comment
                // can sit.
                if (startLocation < 0 || X.W - startLocation > RHf.yF)
                {
                    throw new RBi(101, "The central directory was not found.");
                }
                X.q(startLocation);
            } while (T() != RHf.r);
            if (T() != 0)
            {
                throw new RBi(101, "Archives spanning multiple disks are not supported.");
            }

            // Offset of the Zip64 end record, read before the total disk count that follows it in
            // the locator.
            long zip64EOCDRLocation = f();


            if (!lenient && T() != 1)
            {
                throw new RBi(101, "Archives spanning multiple disks are not supported.");
            }

            X.q(zip64EOCDRLocation);

            if (T() != RHf.d)
            {
                throw new RBi(101, "The Zip64 central directory was not found.");
            }

            // Skips the record size and the "version made by" field so that the next read is the
            // version needed to extract.
            f();
            R();
            int versionToExtract = R();
            if (!lenient && versionToExtract > 45)
            {
                throw new RBi(101, "The archive was created using an unsupported version of Zip.");
            }
            if (f() != 0)
            {
                throw new RBi(101, "Archives spanning multiple disks are not supported.");
            }

            // Skips the entries-on-this-disk count; only the total count below is kept.
            f();

            long entries = f();
            //every central directory header takes at least 46 bytes of the archive
            if (entries < 0 || entries > int.MaxValue || entries > X.W / RHf.i)
            {
                throw new RBi(101, "Invalid number of entries in the Zip64 central directory.");
            }
            kye = (int)entries;

            // Skips the central directory size; only its offset is kept in kyb.
            f();

            kyb = f();
        }

        private byte[] TakeZip64Extra()
        {
            return FindExtraData(kyh, 1, true);
        }
        /// <summary>
        /// Walks the extra data as a sequence of (2-byte id, 2-byte size, body) blocks and returns
        /// the body of the first block whose id matches dataID. Returns an empty array when there
        /// is no extra data or no match. With remove set, kyh is replaced by the extra data with
        /// that block cut out.
        /// </summary>
        private byte[] FindExtraData(byte[] extraData, int dataID, bool remove)
        {
            if (extraData.Length == 0)
            {
                return new byte[0];
            }
            if (extraData.Length < 4)
            {
                throw new RBi(101, "Invalid format for extra data.");
            }
            int index = 0; //tells where the zip64e ea starts
            int size;
            while (true)
            {
                // The walk must end exactly at the end of the data; a block running past it is a
                // format error instead of a miss.
                if (index == extraData.Length)
                {
                    return new byte[0];
                }
                if (extraData.Length < index + 4)
                {
                    throw new RBi(101, "Invalid format for extra data.");
                }
                //read id
                int dataid = T(extraData,index);
                //read in size
                size = T(extraData,index + 2);
                if (dataid == dataID)
                {
                    break;
                }
                // Step over this block's 4-byte header and its body to reach the next one. For
                // example, a block of size 8 at index 0 moves the index to 12.
                index += 4 + size;
            }

            byte[] bits = new byte[size];
            if (index + 4 + size > extraData.Length)
            {
                throw new RBi(101, "Unexpected end to extra data.");
            }
            RBH.Y(extraData,index + 4, bits, 0, bits.Length);

            if (!remove)
            {
                return bits;
            }
            else
            {
                //need to remove the ea from the large extra data
                kyh = new byte[extraData.Length - (bits.Length + 4)]; //+4 because it is the header removed
                RBH.Y(extraData,0, kyh, 0, index); //copy bytes before e2
                RBH.Y(extraData,index + 4 + bits.Length, kyh, index, kyh.Length - index); //copy bytes after e2
                return bits;
            }
        }
        /// <summary>
        /// Takes the Zip64 block out of the entry's extra data and stores the remaining bytes back
        /// on the entry. The 64-bit values in that block appear only for the fields that hold the
        /// 0xFFFFFFFF marker, and they come in a fixed order, so the read offset advances only for
        /// fields that were actually present.
        /// </summary>
        private void ReadZip64Extra(RHR entry)
        {
            byte[] raw = entry.XI();
            //remove the EA we are looking for
            kyh = raw;
            byte[] data64bit = this.TakeZip64Extra();
            raw = kyh;
            entry.TK(raw);

            if (data64bit.Length != 0)
            {
                entry.T(true);
            }
            int currentOffset = 0;
            if (entry.g() == u)
            {
                entry.f(M(data64bit,currentOffset));
                currentOffset += 8;
            }
            if (entry.U() == u)
            {
                entry.o(M(data64bit,currentOffset));
                currentOffset += 8;
            }
            if (entry.Xf() == u)
            {
                entry.TV(M(data64bit,currentOffset));
                currentOffset += 8;
            }
        }
        /// <summary>
        /// Parses the Zip64 block of a local header. The block must hold exactly the two 8-byte
        /// sizes, 16 bytes in total; any other length is rejected.
        /// </summary>
        private RHR ParseZip64LocalExtra(byte[] data)
        {
            RHR entry = new RHR("dummy");
            //remove the EA we are looking for
            kyh = data;
            byte[] data64bit = this.TakeZip64Extra();
            int currentOffset = 0;
            //there will ALWAYS be uncompressed and compressed size
            entry.f(M(data64bit,currentOffset));
            currentOffset += 8;
            entry.o(M(data64bit,currentOffset));
            currentOffset += 8;
            if (currentOffset != data64bit.Length)
            {
                throw new RBi(101, "Invalid Zip64 Local Extra Data Header. [" + Convert.ToString(currentOffset) + "]");
            }
            return entry;
        }
        /// <summary>
        /// Scans backward from startSearch one byte at a time for a central header signature.
        /// Returns its position, or -1 if none is found before the start of the data.
        /// </summary>
        internal long s(long startSearch)
        {
            //assume startSearch is not correct, attempt to search for the header
            X.o();
            //search backwards
            for (; startSearch >= 0; startSearch--)
            {
                X.q(startSearch);
                if (T() == RHf.A)
                {
                    return startSearch;
                }
            }
            //no central directory found
            return -1;
        }
        /// <summary>
        /// Scans forward from the start for local header signatures and returns the position of the
        /// one with index skipTo (counted from 0), or -1 if there are not that many.
        /// </summary>
        internal long n(int skipTo)
        {
            //look for the local file header with the given index, counted from the
            //start of the archive
            long length = X.o();
            int matches = -1;
            for (long i = 0; i < length - 4; i++)
            {
                X.q(i);
                if (T() == RHf.y)
                {
                    matches++;
                    if (matches == skipTo)
                    {
                        return i;
                    }
                    // A match cannot overlap itself, so the scan skips past the signature before
                    // continuing.
                    i += 4; //loop will ++
                }
            }
            return -1;
        }
        /// <summary>
        /// Finds the end of central directory record by scanning backward from its minimum 22-byte
        /// distance from the end, switches to Zip64 fields when they are needed, then reads every
        /// central header into kya in order.
        /// </summary>
        internal void e()
        {
            //move backwards until we find the EOCD
            //just look 22 bytes from the back, and then start moving back if nothing is there
            //22 bytes back and the minimum size since the zip comment could be 0 length
            long start = X.W - RHf.z;
            do
            {
                if (start < 0 || X.W - start > RHf.yF)
                {
                    throw new RBi(101, "The central directory was not found.");
                }
                // After the loop, start is one below the record position because of the
                // post-decrement; the fallback search from there covers only data before the
                // record.
                X.q(start--);
            } while (T() != RHf.m);
            long expectedCDLocation = X.o() - 4;
            if (R() != 0)
            {
                throw new RBi(101, "Archives spanning multiple disks are not supported.");
            }

            // The entry count is read at +10 (the total across disks), skipping the per-disk count
            // at +8.
            X.q(expectedCDLocation + 10);

            kye = R();

            X.q(expectedCDLocation + 16);

            kyb = T() & u;
            // A saturated offset or count means the real values are in the Zip64 end record, which
            // overrides kye and kyb.
            if (kyb == u || kye == 65535)
            {
                kxz = true;
                this.M(expectedCDLocation);
            }

            X.q(expectedCDLocation + 20);

            int zipCommentLength = R();
            if (zipCommentLength > 0)
            {
                kyd = Y(zipCommentLength, false);
            }
            X.q(kyb);
            kya = new RHR[kye];
            bool searchedForDirectory = false;
            for (int i = 0; i < kye; i++)
            {
                long entryStart = X.o();

                if (T() != RHf.A)
                {
                    // If the stored directory offset is wrong, search backward once for a central
                    // header; the loop index is stepped back so the entry is read again from the
                    // position that was found.
                    if (!searchedForDirectory)
                    {
                        searchedForDirectory = true;
                        long t = s(start);
                        if (t >= 0)
                        {
                            kyb = t;
                            X.q(kyb);
                            //found the central directory elsewhere, read the entries from there
                            i--;
                            continue;
                        }
                    }
                    throw new RBi(101, "Wrong central directory signature.");
                }

                X.q(entryStart + 6);
                int versionNeeded = R();

                X.q(entryStart + 8);

                int flags = R();

                bool encrypted = (flags & 1) == 1;
                bool utf8 = (flags & 2048) == 2048;

                // Despite the name, this is the compression method. The value 99 marks AES
                // encryption, so the real method is set elsewhere.
                int metaDataWasStored = R();

                int dosDate = T();

                int CRC = T();

                long cSize = T() & u;
                long ucSize = T() & u;

                int nameSize = R();
                int xtraSize = R();
                int commentSize = R();

                // Skips the disk-number-start and internal-attribute fields.
                R();
                R();

                int externalAttributes = T();

                X.q(entryStart + 42);

                long LH = T() & u;

                if (LH == u || cSize == u || ucSize == u)
                {
                    kxz = true;
                }

                if (LH==0)
                {
                    //There is a bug in Windows XPs compress to zip where the LH is set to 0, but that is 
                    //also where the first entry is.
                    if (searchedForDirectory || i > 0)
                    {
                        long avoidIts = X.o();
                        //only search for this entry after the previous entry to avoid finding the 1st again
                        long entryFound = n(i);
                        if (entryFound >= 0)
                        {
                            LH = entryFound;
                        }
                        //reset the position for reading the central directory
                        X.q(avoidIts);
                    }
                }

                RHR entry = new RHR(Y(nameSize, utf8));
                if (metaDataWasStored != 99)
                {
                    entry.n(metaDataWasStored);
                }
                else
                {
                    entry.M(true);
                }
                entry.c(CRC & u);
                entry.f(ucSize);
                entry.o(cSize);
                entry.To(dosDate);
                entry.a(encrypted);
                entry.Tg(flags);
                entry.Tu(versionNeeded);
                entry.TQ(externalAttributes);
                entry.Tl(i); //save index so we can remove it easier later
                entry.TV(LH);

                if (xtraSize > 0)
                {
                    //copy next xtraSize bytes starting at currentOffset
                    byte[] e = new byte[xtraSize];
                    X.a(e, 0, xtraSize);
                    entry.TK(e);
                    // Zip64 extra data is parsed only after the archive has been marked as Zip64,
                    // either here or by the directory fields read earlier.
                    if (kxz)
                    {
                        ReadZip64Extra(entry);
                    }
                    // Flag bit 6 (value 64) marks strong encryption, whose details sit in extra
                    // block 23 and are kept as they are.
                    if ((flags & 64) != 0)
                    {
                        //copy it for storage, do not remove
                        byte[] wX = FindExtraData(e, 23, false);
                        if (wX != null && wX.Length != 0)
                        {
                            entry.TW(wX);
                        }
                    }
                    if (entry.B())
                    {
                        byte[] extralgbytes = FindExtraData(e, 39169, false);
                        entry.Ts(extralgbytes);
                        // A single RUC instance is created on first use and shared by every entry
                        // that needs it.
                        if (N == null)
                        {
                            N = new RUC();
                        }
                    }
                }
                if (commentSize > 0)
                {
                    //copy commentSize bytes
                    entry.Tj(Y(commentSize, utf8));
                }
                kya[i] = entry;
            }
        }

        public RHR v(int i)
        {
            return kya[i];
        }

        /// <summary>
        /// Sends the error to the archiving software, which may change the recoverable flag through
        /// the one-element array; the error is thrown unless the flag stays true after the call.
        /// </summary>
        protected internal void c(bool recoverable, RBi error, int index)
        {
            bool[] mtrue = new bool[1];
            mtrue[0] = recoverable;
            archivingSoftware.b(error.T(), 0, index, A, mtrue);
            if (!mtrue[0])
            {
                throw error;
            }
        }
        /// <summary>
        /// Checks the local header against the central directory entry and returns the offset where
        /// the entry's data starts (header + 30 + name + extra). Bit 3 (value 8) means the sizes
        /// and CRC follow the data, so those checks are skipped for such entries.
        /// </summary>
        private long VerifyLocalHeader(RHR entry,int index)
        {
            long localHeader = entry.Xf();

            //go to the local file header
            X.q(localHeader);

            if (T() != 67324752)
            {
                c(false, new RBi(101, "Wrong local header signature"), index);
            }

            X.q(localHeader + 6);

            int flags = R();

            if (entry.q() != (((flags & 1) == 1)))
            {
                c(false,new RBi(101, "Encryption bit mismatch"),index);
            }
            if (entry.f() != R())
            {
                c(false, new RBi(101, "Compression method mismatch"), index);
            }
            long dosTime = T();
            // A zero time in the local header is accepted, and a time mismatch is reported as
            // recoverable.
            if (dosTime != 0 && entry.XW() != dosTime)
            {
                c(true, new RBi(101, "Dos time mismatch"), index);
            }

            X.q(localHeader + 26);

            int nameLength = R();
            int extraLength = R();

            long dataStart = localHeader + 30 + nameLength + extraLength;

            long sizeOfCompressed = 0;
            long sizeOfUncompressed = 0;

            if ((flags & 8) == 8)
            {
                //don't check CRC32, compressed size, or uncompressed size. 
                return dataStart;
            }

            X.q(localHeader + 14);

            if (entry.K() != (T() & u))
            {
                c(false,  new RBi(101, "CRC mismatch"), index);
            }

            long lock3 = T() & u;

            long lock4 = T() & u;

            if (lock3 != u)
            {
                sizeOfUncompressed = lock3;
            }
            if (lock4 != u)
            {
                sizeOfCompressed = lock4;
            }

            // If either local size is saturated, both come from the local Zip64 block, which must
            // then hold both sizes.
            if (lock3 == u || lock4 == u)
            {
                X.q(localHeader + 30 + nameLength);

                byte[] extra64 = new byte[extraLength];
                for (int i = 0; i < extraLength; i++)
                {
                    extra64[i] = X.h();
                }
                RHR entry2 = ParseZip64LocalExtra(extra64);

                sizeOfUncompressed = entry2.U();
                sizeOfCompressed = entry2.g();
            }

            if (sizeOfCompressed != entry.g())
            {
                c(false, new RBi(101, "Decompressed size mismatch in local header"), index);

            }

            if (sizeOfUncompressed != entry.U())
            {
                c(false, new RBi(101, "Compressed size mismatch in local header"), index);
            }
            return dataStart;
        }
        private void WriteLittleEndian(RCB raf, long j, int count)
        {
            for (int i = 0; i < count; i++)
            {
                raf.PC((int)((byte)(j >> (8 * i))));
            }
        }
        /// <summary>
        /// Copies length bytes in chunks of up to 2000 bytes. A negative length copies until a
        /// short read. The copy also stops early on a short read, or when the progress meter
        /// reports cancellation.
        /// </summary>
        private void CopyBytes(RQA mZF, RCB mRaf, long length, Rlw progressMeter)
        {
            if (copyBuffer == null)
            {
                copyBuffer = new byte[2000]; // byte buffer for copying
            }
            long remainToRead = length;
            while (remainToRead != 0)
            {
                if (progressMeter != null)
                {
                    if (progressMeter.M())
                    {
                        return; // break the copy
                    }
                    progressMeter.kk(0);
                }
                int desiredSize = remainToRead > 2000 || remainToRead <= -1 ? 2000 : (int)remainToRead;
                int readSize = mZF.a(copyBuffer, 0, desiredSize);
                mRaf.EN(copyBuffer, 0, readSize);
                // A short read means end of input, so remaining bytes are treated as zero to end
                // the loop.
                remainToRead = readSize == desiredSize ? remainToRead - desiredSize : 0;
            }
        }

        /// <summary>
        /// Rebuilds the archive into a temporary file, leaving out entries flagged in delete, then
        /// replaces the original file. The monitor may change each delete flag. Entry data is
        /// copied in file order, and each entry's span runs from its local header to the next local
        /// header, or to the central directory for the last entry.
        /// </summary>
        public void s(bool[] delete, Rlw monitor)
        {
            if (!X.c())
            {
                throw new System.IO.IOException("Delete is not currently supported for in-memory archives.");
            }
            RBz newZip = RBz.c("ipwz", "tmp");

            RCB ras = new RCB(newZip);

            X.q(0);
            //get the starting locations for each entry in the new zip
            long[] offsets = new long[kya.Length];
            long currentOffset = 0L; //new zip name data + extra + data

            int keep = 0;
            for (int i = 0; i < kya.Length; i++)
            {
                long nextOffset;
                if (i == kya.Length - 1)
                {
                    //bytes between last local file header and the central directory
                    nextOffset = kyb - kya[i].Xf();
                }
                else
                {
                    //bytes up to the next local header
                    nextOffset = kya[i + 1].Xf() - kya[i].Xf();
                }
                if (monitor.Y())
                {
                    bool[] mtrue = new bool[] {delete[i]};
                    monitor.B(i, mtrue);
                    delete[i] = mtrue[0];
                }
                if (!delete[i])
                {
                    keep++;
                    this.CopyBytes(X, ras, nextOffset, monitor);
                    if (monitor.M())
                    {
                        //clean up and return
                        ras.tG();
                        newZip.q();
                        return;
                    }
                    // Offsets are recorded for kept entries only. Central headers of deleted
                    // entries are skipped, so their offsets are never read.
                    offsets[i] = currentOffset;
                    currentOffset += nextOffset;
                }
                else
                {
                    long progress = nextOffset;
                    // The skip takes an int, so long spans are skipped in steps of 10^9.
                    for (int j = 1000000000; progress > j; progress -= j)
                    {
                        X.e(j);
                    }
                    X.e((int)progress);
                }
                if (monitor.Y())
                {
                    monitor.sL(i);
                }
            }

            long length = 0;
            //copy the headers
            for (int index = 0; index < kya.Length; index++)
            {
                // Reads the name, extra and comment lengths ahead, then rewinds so the header is
                // copied from its start.
                long pos = X.o();

                X.q(pos + 28);
                int nameLength = R();
                X.q(pos + 32);
                int commentLength = R();
                X.q(pos + 30);
                int extraLength = R();

                X.q(pos);

                if (delete[index])
                {
                    X.e(46);
                    X.e(nameLength + commentLength + extraLength);
                }
                else
                {
                    int ADDED_BYTES = 0;
                    //Always add the Zip64 extended local headers, some archivers don't correctly
                    //parse extra data, check this in parsing
                    if (kya[index].U() > 4294967294L) ADDED_BYTES += 8;
                    if (kya[index].g() > 4294967294L) ADDED_BYTES += 8;
                    if (offsets[index] > 4294967294L) ADDED_BYTES += 8;
                    if (ADDED_BYTES > 0)
                    {
                        ADDED_BYTES += 4; //8 + the 4 for the extra signature
                    }

                    //copy the central header up to the extra length
                    CopyBytes(X, ras, 30, null);
                    //update extra work
                    WriteLittleEndian(ras, ADDED_BYTES + kya[index].XI().Length, 2);
                    //skip over extra work
                    X.e(2);
                    //copy up to the local header offset
                    CopyBytes(X, ras, 10,null);
                    if (offsets[index] > 4294967294L)
                    {
                        // -1 written as 4 bytes is 0xFFFFFFFF, the marker that sends readers to
                        // the Zip64 offset.
                        WriteLittleEndian(ras, -1, 4);
                    }
                    else
                    {
                        WriteLittleEndian(ras, offsets[index], 4);
                    }
                    X.e(4);
                    //copy filename
                    CopyBytes(X, ras, nameLength, null);
                    // write the extra data
                    if (ADDED_BYTES > 0)
                    {
                        // Writes extra block id 1 (Zip64) with a body length excluding its 4-byte
                        // header.
                        WriteLittleEndian(ras, 1, 2); //just write zip64 extras
                        WriteLittleEndian(ras, ADDED_BYTES - 4, 2); //length is always ADDED_BYTES - 4
                        if (kya[index].g() > 4294967294L)
                        {
                            WriteLittleEndian(ras, kya[index].g(), 8);
                        }
                        if (kya[index].U() > 4294967294L)
                        {
                            WriteLittleEndian(ras, kya[index].U(), 8);
                        }
                        if (offsets[index] > 4294967294L)
                        {
                            WriteLittleEndian(ras, offsets[index], 8);
                        }
                    }
                    // After parsing, this holds only the non-Zip64 extra blocks, since the old
                    // Zip64 block was taken out and a new one written above.
                    ras.PC(kya[index].XI());

                    X.e(extraLength);
                    //copy the file comment
                    CopyBytes(X, ras, commentLength, null);

                    length += 46 + nameLength + commentLength + kya[index].XI().Length + ADDED_BYTES;
                }
            }
            //write the ending header
            //ZipItem will always be Zip64 compatible
            int SIG = T();
            if (SIG == RHf.d)
            {
                kxz = true;
            }
            if (kxz)
            {
                //zip64 end of central directory record sig - 4 bytes
                w(SIG, ras);
                //record size, versions and disk numbers - 20 bytes
                CopyBytes(X, ras, 20, null);
                //entries on this disk - 8 bytes
                WriteLittleEndian(ras, keep, 8);
                //total number of entries in central directory - 8 bytes
                WriteLittleEndian(ras, keep, 8);
                //size of the central directory - 8 bytes
                WriteLittleEndian(ras, length, 8);
                //offset of central directory - 8 bytes
                WriteLittleEndian(ras, currentOffset, 8);
                X.e(32);
                //zip64 locator sig and disk number - 8 bytes
                CopyBytes(X, ras, 8, null);
                //offset of the zip64 end record - 8 bytes
                WriteLittleEndian(ras, currentOffset + length, 8);
                X.e(8);
                //total number of disks - 4 bytes
                CopyBytes(X, ras, 4, null);
                SIG = T(); //end of central directory record sig
            }
            //end of central directory record sig - 4 bytes
            w(SIG, ras);
            //disk numbers - 4 bytes
            CopyBytes(X, ras, 4, null);
            int entries = keep;
            // The 16-bit entry counts saturate at 0xFFFF, which tells readers to use the Zip64
            // count.
            if (entries > 65534)
            {
                entries = 65535;
            }

            for (int i = 0; i < 2; i++)
            {
                WriteLittleEndian(ras, entries, 2);//write # of entries in zip
            }
            //size of the central directory - 4 bytes
            WriteLittleEndian(ras, length, 4);
            //offset of central directory - 4 bytes
            if (kxz)
            {
                WriteLittleEndian(ras, -1, 4);
            }
            else
            {
                WriteLittleEndian(ras, currentOffset, 4);
            }

            //skip the old counts, size and offset, then copy the comment
            X.e(12);
            // A length of -1 copies the rest of the file, which is the archive comment.
            CopyBytes(X, ras, -1, null);

            ras.tG();
            X.B();
            //done copying all data over
            bool deleteOriginal = monitor.g();
            RBz original = new RBz(A);

            //if we cannot delete, do a remove
            if (!deleteOriginal && !original.q())
            {
                throw new System.IO.IOException("Unable to overwrite file " + A + ".");
            }

            ReplaceFile(newZip, original, deleteOriginal);

            //open system to new archive
            X = new RQA(original, "r");
            e();
        }

        /// <summary>
        /// Rebuilds the archive with the entries flagged in delete replaced by new versions.
        /// Unflagged entries are copied as they are. A flagged entry whose name is unchanged gets
        /// new metadata written with its old compressed bytes; a renamed one is written again
        /// through the monitor. The central directory is then written again from kya.
        /// </summary>
        public void J(bool[] delete, RCi rarchiveEntry, Rlw monitor)
        {
            if (!X.c())
            {
                throw new System.IO.IOException("Delete is not currently supported for in-memory archives.");
            }
            RBz newZip = RBz.c("ipwz", "tmp");

            RCB bos = new RCB(newZip);

            X.q(0);
            //get the starting locations for each entry in the new zip
            long[] offsets = new long[kya.Length];
            long currentOffset = 0L; //new zip name data + extra + data
            int keep = 0;
            for (int i = 0; i < kya.Length; i++)
            {
                long nextOffset;

                if (i == kya.Length - 1)
                {
                    //bytes between last local file header and the central directory
                    nextOffset = kyb - kya[i].Xf();
                }
                else
                {
                    //bytes up to the next local header
                    nextOffset = kya[i + 1].Xf() - kya[i].Xf();
                }

                if (!delete[i])
                {
                    keep++;
                    this.CopyBytes(X, bos, nextOffset, monitor);
                    if (monitor.M())
                    {
                        //clean up and return
                        bos.tG();
                        newZip.q();
                        return;
                    }
                    offsets[i] = currentOffset;
                    currentOffset += nextOffset;
                }
                else
                {
                    // Replaced entries still remain in the archive, so they count toward the kept
                    // total.
                    keep++;
                    long progress = nextOffset;
                    //skip the old entry data
                    for (int j = 100000000; progress > j; progress -= j)
                    {
                        X.e(j);
                    }
                    X.e((int)progress);
                    RHO writeData = new RHO(bos,monitor.bg(),kyc);
                    writeData.bl(false);
                    //use zip64 for large archives or many entries
                    if (((RDf)monitor).h() > RHf.K){
                        writeData.iZ(true);
                    }
                    if (monitor.L().T() >= RHf.yp){
                        writeData.iZ(true);
                    }
                    //are the names the same? Reuse the stored data only if they are
                    bool nameChanged = false;
                    if (!((RDP)rarchiveEntry.s(i)).DN().Equals(kya[i].X()))
                    {
                        nameChanged = true;
                    }
                    RHR q = null;
                    if (!nameChanged)
                    {
                        //same name: write a new local header and copy the compressed data
                        RlP rrz = (RlP)rarchiveEntry.s(i);
                        q = (RHR)kya[i].XU();
                        CopyMetadata(rrz, q);
                        //from the entry CRC in the local file header, start copying data (CRC + rest of bit from header
                        long start = kya[i].Xf();
                        long cSize = kya[i].U();
                        // The compressed data ends where the entry's span ends, so its start is
                        // the span end minus the compressed size.
                        long shift = (start + nextOffset) - cSize;
                        writeData.bC(q);
                        X.q(shift);
                        this.CopyBytes(X, bos, cSize, monitor);
                        writeData.c();
                    }
                    else
                    {
                        RDP changed = (RDP)rarchiveEntry.s(i);
                        q = monitor.G(changed.w(), changed.DN(), changed.R(), changed.K(), changed.DG(), RBB.D(changed.a()), writeData, changed.DC(), changed.Di(), changed.v(), changed.q(), changed.D(), changed.Dt());
                        ((RDP)monitor.L().s(i)).uv(q.K());
                    }
                    if (!monitor.M())
                    {
                        kya[i] = q;
                        offsets[i] = currentOffset;
                        currentOffset += q.U();
                        // Advances past the new local header (30 bytes + name + extra, plus 20
                        // bytes when c() is set), then adds the values returned by Xf() and Xo().
                        currentOffset += 30 + EncodeString(kya[i].X()).Length + kya[i].XI().Length + (kya[i].c() ? 20 : 0);
                        currentOffset += q.Xf();
                        currentOffset += q.Xo();
                    }
                    else
                    {
                        //clean up and return
                        bos.tG();
                        newZip.q();
                        return;
                    }
                }
            }

            int centralLength = 0;
            //write the central directory
            for (int index = 0; index < kya.Length; index++)
            {
                RHR entry = kya[index];
                int ADDED_BYTES = 0;
                int method = entry.f();
                w(RHf.A, bos);
                // Writes both "version made by" and "version needed" from the same value.
                v(entry.XK(), bos);
                v(entry.XK(), bos);
                v(GeneralPurposeFlags(entry), bos); //generalPurposeFlags
                v((short)method, bos); //compression method
                w(entry.XW(), bos); //dosTime
                w((int)(entry.K()), bos); //crc32
                long sizeOfCompressed = entry.U();
                if (sizeOfCompressed > 4294967294L)
                {
                    w(-1, bos);
                    ADDED_BYTES += 8;
                }
                else
                {
                    w((int)sizeOfCompressed, bos);
                }
                long sizeOfUncompressed = entry.g();
                if (sizeOfUncompressed > 4294967294L)
                {
                    w(-1, bos);
                    ADDED_BYTES += 8;
                }
                else
                {
                    w((int)sizeOfUncompressed, bos);
                }

                //add room for the local header offset
                if (offsets[index] > 4294967294L)
                {
                    ADDED_BYTES += 8;
                }
                if (ADDED_BYTES > 0)
                {
                    ADDED_BYTES += 4; //8 + the 4 for the extra signature
                }

                byte[] eBytes = EncodeString(entry.X());
                v(eBytes.Length, bos);
                byte[] bytes2 = entry.XI();
                v(bytes2.Length + ADDED_BYTES, bos); // extra length
                byte[] bytes = EncodeString(entry.Xn());
                v(bytes.Length, bos); // file comment length
                v(0, bos); //disk number start
                v(((entry.XA() == true) ? 1 : 0), bos); // internal attributes
                // A name ending in "/" is a directory and must carry the DOS directory attribute
                // (0x10).
                if (entry.X().EndsWith(@"/",System.StringComparison.Ordinal) && (entry.XS() & 0x10) == 0)
                {
                    throw new IOException("Mismatch in directory attribute.");
                }
                w(entry.XS(), bos); //EA
                if (offsets[index] > 4294967294L)
                {
                    w(-1, bos);
                }
                else
                {
                    w((int)offsets[index], bos); // local header offset
                }
                bos.EN(eBytes, 0, eBytes.Length);

                // The old central header is read only to advance X past it, so that the end
                // records which follow can be copied.
                long position = X.o();
                //set the position to the current entry header
                X.q(position + 28);
                int lengthO = R();
                X.q(position + 32);
                int commentLength = R();
                X.q(position + 30);
                int extraLength = R();
                X.q(position + 42);
                X.e(4);
                X.e(lengthO);
                if (ADDED_BYTES > 0)
                {
                    WriteLittleEndian(bos, 1, 2); //just write zip64 extras
                    WriteLittleEndian(bos, ADDED_BYTES - 4, 2); //length is always ADDED_BYTES - 4
                    if (kya[index].g() > 4294967294L)
                    {
                        WriteLittleEndian(bos, kya[index].g(), 8);
                    }
                    if (kya[index].U() > 4294967294L)
                    {
                        WriteLittleEndian(bos, kya[index].U(), 8);
                    }
                    if (offsets[index] > 4294967294L)
                    {
                        WriteLittleEndian(bos, offsets[index], 8);
                    }
                }
                bos.PC(kya[index].XI());
                X.e(extraLength);
                X.e(commentLength);
                bos.PC(bytes);
                centralLength += 46 + eBytes.Length + bytes.Length + kya[index].XI().Length + ADDED_BYTES;
            }

            if (kxz)
            {
                //zip64 end record sig, size, versions and disk numbers - 24 bytes
                CopyBytes(X, bos, 24, null);
                //entries on this disk - 8 bytes
                WriteLittleEndian(bos, keep, 8);
                //total number of entries in central directory - 8 bytes
                WriteLittleEndian(bos, keep, 8);
                //size of the central directory - 8 bytes
                WriteLittleEndian(bos, centralLength, 8);
                //offset of central directory - 8 bytes
                WriteLittleEndian(bos, currentOffset, 8);
                X.e(32);
                //zip64 locator sig and disk number - 8 bytes
                CopyBytes(X, bos, 8, null);
                //offset of the zip64 end record - 8 bytes
                WriteLittleEndian(bos, currentOffset + centralLength, 8);
                X.e(8);
                //total number of disks - 4 bytes
                CopyBytes(X, bos, 4, null);
            }
            //end of central directory record sig and disk numbers - 8 bytes
            CopyBytes(X, bos, 8, null);
            int entries = keep;
            if (entries > 65534)
            {
                entries = 65535;
            }
            for (int i = 0; i < 2; i++)
            {
                WriteLittleEndian(bos, entries, 2);//write # of entries in zip
            }
            //size of the central directory - 4 bytes
            WriteLittleEndian(bos, centralLength, 4);
            //offset of central directory - 4 bytes
            if (kxz)
            {
                WriteLittleEndian(bos, -1, 4);
            }
            else
            {
                WriteLittleEndian(bos, currentOffset, 4);
            }

            //skip the old counts, size and offset, then copy the comment
            X.e(12);
            CopyBytes(X, bos, -1, null);

            bos.tG();
            X.B();
            //done copying all data over
            bool deleteOriginal = monitor.g();
            RBz original = new RBz(A);
            //if we cannot delete, do a remove
            if (!deleteOriginal && !original.q())
            {
                throw new System.IO.IOException("Unable to overwrite file " + A + ".");
            }
            ReplaceFile(newZip, original, deleteOriginal);

            //open system to new archive
            X = new RQA(original, "r");
            e();
        }

        private void CopyMetadata(RlP src, RHR dest)
        {
            dest.c(src.z());
            dest.f(src.DD());
            dest.o(src.s());
            dest.Tf(RBB.D(src.a()));
            dest.h(src.w());
            dest.TQ(src.R());
            dest.Tj(src.K());
            dest.g(src.q());
            dest.TE(src.DC());
        }
        /// <summary>
        /// With overwrite set, the file is copied over the destination and the temporary file is
        /// then deleted; otherwise the temporary file is renamed to the destination, which must
        /// have been removed beforehand.
        /// </summary>
        private void ReplaceFile(RBz src, RBz dest, bool overwrite)
        {
            if (overwrite)
            {
                System.IO.File.Copy(src.bg(), dest.bg(), true);
                System.IO.File.Delete(src.bg());
            }
            else
            {//destination File already exists			
                src.n(dest); //does a rename
            }
        }
        /// <summary>
        /// Uses the entry's stored flags when they are set (-1 means unset); otherwise only bit 0
        /// (encrypted) is derived.
        /// </summary>
        private int GeneralPurposeFlags(RHR e)
        {
            if (e.XV() != -1)
            {
                return e.XV();
            }
            int s = 0;
            if (e.q())
            {
                s |= 1;
            }
            return s;
        }
        protected internal void v(int s, RCB d)
        {
            d.PC((int)((byte)s));
            d.PC((int)((byte)(s >> 8)));
        }
        protected internal void w(int si, RCB d)
        {
            v(si, d);
            v(si >> 16, d);
        }
        protected internal void h(long l, RCB d)
        {
            w((int)l, d);
            w((int)(l >> 32), d);
        }
        private byte[] EncodeString(string s)
        {//if the encoding fails, it is either a programming error or 
            //the encoding is not supported.
            try
            {
                if (kyc.Equals(""))
                {
                    return RHz.Hf(s);
                }
                return RHz.Id(s, kyc);
            }
            catch (RBi)
            {
                throw new System.IO.IOException("Invalid encoding " + kyc + ".");
            }
        }

        /// <summary>
        /// Returns a stream of the entry's decoded bytes after checking its local header. The
        /// layering is: raw section, then decryption if the entry is encrypted, then decompression
        /// chosen by method. Throws once the archive has been closed.
        /// </summary>
        public RCD c(int i)
        {
            if (kya == null)
            {
                throw new RBi(199, "Zip file has closed");
            }
            RHR entry = v(i);

            //verify the local header matches the central directory
            long baseOffset = VerifyLocalHeader(entry,i);

            int method = entry.h();
            RCD data = new RHV(X, baseOffset, entry.U());

            // if the file is encrypted, decrypt it
            if (entry.q())
            {
                if (t.Length == 0)
                {
                    throw new RBi(105, "A password is required, but was not supplied.");
                }
                if (entry.B())
                {//WzAES
                    data = new RDs(data, t, entry.z(), entry.U(), N);
                }
                else if (entry.L())
                {
                    data = new RQk(data, t, entry.U(), entry.K(), entry.g());
                }
                else //standard
                {
                    data = new RHm(data, t, entry.K(), entry.XW());
                }
            }
            // CRC checking is turned off when Y() is set on the entry.
            bool verify = !entry.Y();
            switch (method)
            {
                case 0://stored
                    return new RHk(data, (int)(entry.K() & u), verify);
                case 8://deflate
                    return new RAU(data, new RAf(), 4096, (int)(entry.K() & u), verify);
                case 9:
                    return new RAU(data, new RAN(), 4096, (int)(entry.K() & u), verify);
                case 98:
                    return new RAU(data, new RAA(entry.U()), 4096, (int)(entry.K() & u), verify);
                case 12:
                    return new RAD(data, new RAw(), 4096, (int)(entry.K() & u), verify);
                default:
                    throw new RBi(199, "Unsupported compression method");
            }
        }

        /// <summary>
        /// Closes the archive and releases the entry table.
        /// </summary>
        public virtual void tG()
        {
            if (!suspended)
            {
                X.B();
            }
            kya = null;
        }

        /// <summary>
        /// Closes the file while keeping the entry table, and records the file length so that Y can
        /// detect a change on reopening.
        /// </summary>
        public void U()
        {
            X.B();
            this.suspended = true;
            if (!X.c())
            {
                return;
            }
            //calculate file size
            savedLength = new RBz(A).v();
        }

        public void D()
        {
            if (suspended)
            {
                suspended = false;
            }
            else
            {
                X.B();
            }
            savedLength = 0;
        }

        /// <summary>
        /// Reopens a suspended file-backed archive and parses it again if its length has changed
        /// since suspension.
        /// </summary>
        public void Y()
        {
            if (!X.c())
            {
                return;
            }
            this.suspended = false;
            RBz f = new RBz(A);
            X = new RQA(f, "r");
            if (savedLength != new RBz(A).v())
            {
                kya = null;
                try
                {
                    this.e();
                }
                catch (System.IO.IOException e)
                {
                    X.B();
                    throw e;
                }
            }
        }

        public bool B()
        {
            if (!X.c())
            {
                return false;
            }
            return !(savedLength == new RBz(A).v());
        }
	}
}
