using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace Ixvazo {
	#region "Class ZipOutputStream"
	/**
	 * A special class for writing Zip files. These can contain multiple
	 * entries (files)
	 * 
	 * References:
	 * (a) General Format of a .ZIP file
	 *    http://www.pkware.com/documents/casestudies/APPNOTE.TXT
	 * (b) Deflate compression algorithm
	 *    ftp://ftp.uu.net/graphics/png/documents/zlib/zdoc-index.html
	 */
	internal sealed class ZipOutputStream : EncoderDriver, IChunkSink {
		#region "Member Data"
		/// <summary>
		/// The flag values are bits of the ZIP general purpose flag word written into both the
		/// local and central headers.
		/// </summary>
		public const int FlagEncrypted = 0x0001;
		public const int FlagCompressionOptionHigh = 0x0002;
		public const int FlagCompressionOptionFast = 0x0004;
		public const int FlagDataDescriptor = 0x0008;
		public const int FlagUtf8 = 0x0800;

		/// <summary>
		/// When set, data descriptors carry 8-byte sizes and a Zip64 end record is written before
		/// the ordinary end record.
		/// </summary>
		private bool zip64 = false;
		private AesExtraData aesData = null;

		/* This is used for encrypting files output into the ZIP stream */
		internal byte[] encryptionHeader;

		private ZipEntry currentEntry = null;
		internal long entryBytesWritten = 0;
		internal long archiveOffset = 0;

		public void SetPassword(string comment)
		{
			this.comment = comment;
		}

		public void SetZip64(bool zip64)
		{
			this.zip64 = zip64;
		}
		#endregion
		#region "Encryption methods"

		/* ---------------------------------------------------------------------------
		 * Method: InitEncryptionHeader
		 * Purpose: This creates a random 12-byte header and initializes an encrypter.
		 * Notes: This is meant to be used when writing a zip file: each time an
		 * encrypted entry is written, this header is written before its data.
		 * ---------------------------------------------------------------------------
		 */
		private void InitEncryptionHeader(byte[] password, long checkValue, int dosTime, bool useTime)
		{
			// The keys are seeded from the password before the header is encrypted, so each entry
			// restarts the key stream.
			base.rollingHash = new ZipCryptoKeys(password);
			encryptionHeader = new byte[12];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create()) {
				random.GetBytes(encryptionHeader);
			}

			/* Now set the last header bytes from the CRC or mtime:
			* this is used to quickly confirm the password.
			*/
			if (useTime) {
				// With time checking, only the last byte is fixed; readers compare it with the
				// high byte of the DOS time.
				encryptionHeader[11] = (byte)((dosTime >> 8)&(0xff));
			} else {
				encryptionHeader[10] = (byte)((checkValue >> 16)&(0xff));
				encryptionHeader[11] = (byte)((checkValue >> 24)&(0xff));
			}

			// Each plaintext byte updates the keys after its key-stream byte is taken, so the data
			// that follows depends on the whole header.
			for (int n = 0; n < 12; n++) {
				byte enc = (byte)(encryptionHeader[n] ^ base.rollingHash.GetKeyStreamByte());
				base.rollingHash.UpdateKeys(encryptionHeader[n]);
				encryptionHeader[n] = enc;
			}
		}
		#endregion
		#region "Class Data"
		private string comment = "";
		private ObjectList entries = new ObjectList(); /* list of the written entries. */
		private Crc32Checksum crc = new Crc32Checksum();
		internal String encodingName = "";
		#endregion
		#region "Methods"

		//@param o  The output stream
		//@param encoding The encoding to use for parsing the files.
		public ZipOutputStream(IStreamState o, string encoding) : base(o){
			encodingName = encoding;
		}

		public ZipOutputStream(IStreamState o, EncoderBase comp, string encoding) : base(o, comp) {
			encodingName = encoding;
			// A chunk-copying encoder hands its compressed chunks back through WriteChunk on this
			// stream.
			if (comp is IChunkCopier) {
				((IChunkCopier)comp).CopyChunks(this);
			}
		}

		public void AddEntries(ZipEntry[] newEntries) {
			for (int i = 0; i < newEntries.Length; i++) {
				entries.Add(newEntries[i]);
			}
		}

		public void SetOffset(long offset) {
			archiveOffset = offset;
		}

		/* ---------------------------------------------------------------------------
		 * Method: GetFlags
		 * Purpose: Helper method to calculate the flags
		 * Parameters: entry
		 * Returns: flags word
		 * Notes: Bit 0:   if the file is encrypted.
		 *  Bit 1-2:  compression option, set from the compression level
		 *        when using Deflate.
		 *  Bit3:   This is set because we will only know the CRC to write into
		 *        the compressed stream after we've completed it. So *we* will
		 *        set the extended-local-header.
		 *  Bit 11: Language Encoding flag (EFS).  If this bit is set,
		 *          the filename and comment fields for this
		 *          file MUST be encoded using UTF-8.
		 * --------------------------------------------------------------------------
		 */
		private int GetFlags(ZipEntry entry)
		{
			// A stored value other than -1 is returned as the flag word unchanged, and the bits
			// below are skipped.
			if (entry.GetCrc() != -1) return entry.GetCrc();
		int flags = 0;
			if (entry.IsIncluded()) flags |= FlagEncrypted;

			// Bit 3 is set when the output cannot seek back to patch the local header, and for
			// time-checked entries, whose descriptor always follows the data.
			if(output.IsStreamOpen() || entry.IsTemporary())
				flags |= FlagDataDescriptor;

			if(!StringHelper.IsEmpty(this.encodingName)) {
				// Only the names "UTF8" and "UTF-8", in any case, set the UTF-8 name flag.
				if (this.encodingName.ToUpper(CultureInfo.InvariantCulture).Equals("UTF8") || 
				    this.encodingName.ToUpper(CultureInfo.InvariantCulture).Equals("UTF-8")) 
				{
					flags |= ZipOutputStream.FlagUtf8;
				}
			}

			// For methods 8 and 9, level 1 sets bits 1-2 (0x06), level 2 sets 0x04 and level 6
			// sets 0x02; other levels leave them clear.
			if ((entry.GetCompressionMethod() == 8) || (entry.GetCompressionMethod() == 9)) {
				if (entry.GetCompressionLevel() == 1) flags |= 0x06;
				else if (entry.GetCompressionLevel() == 2) flags |= 0x04;
				else if (entry.GetCompressionLevel() == 6) flags |= 0x02;
			}

			return flags;
		}

		public void MarkRestorePoint() {
			if (output is MarkableStreamSink) {
				((MarkableStreamSink)output).SetStreamName("restore");
			}
		}

		/// <summary>
		/// The current entry is dropped, the output is cut back at the "restore" mark and the
		/// archive is finished from the entries already closed.
		/// </summary>
		public void RestoreToMark() {
			currentEntry = null;
			if (output is MarkableStreamSink) {
				if (!((MarkableStreamSink)output).HasStreamName("restore")) {
					throw new PgpException(199,"Unable to restore file.");
				} else {
					((MarkableStreamSink)output).Commit();
					Start(); /* finish writing last record */
				}
			} else {
				throw new PgpException(199,"No restore point marked.");
			}
		}

		public void PutNextEntry(ZipEntry entry)
		{
			// Start sets the list to null after writing the end record, so null means the archive
			// is closed.
			if (entries == null) {
				/* Then the end central directory has been written already */
				throw new PgpException(199,"Can't put another zip entry -- stream was finished!");
			}
			int method = entry.GetCompressionMethod();
			/* setting default (not given) values */
			if (method == 0) {
				entry.SetHeaderOffset(entry.GetCompressedSize());
			}

			/* Finish previous entry. */
			if (currentEntry != null) CloseEntry();

			// The offset of this local header is recorded here before any of its bytes are
			// written.
			entry.SetArchiveLength(archiveOffset);
			entry.SetCompressionMethod(method);

			WriteInt(0x04034b50); /* Local File Header (LFH) Signature */
			this.WriteShort(entry.GetVersionNeeded());
			this.WriteShort(GetFlags(entry));
			this.WriteShort(entry.GetEffectiveMethod());
			WriteInt(entry.GetDosTime()); // write time and date
			// Marks the position of the CRC and size fields, so CloseEntry can seek back and fill
			// them in on seekable outputs.
			output.SetStreamName("descriptor");
			WriteInt(0); /* CRC-32 of uncompressed data */
			WriteInt(0); /* compressed size */
			WriteInt(0); /* uncompressed size */
			byte[] entryname = this.EncodeString(entry.GetFileName());
			if (entry.IsAesEncrypted()) {
				entry.AppendAesExtraField();
			}

			int ln = entry.GetExtraData().Length;
			// The Zip64 field takes 20 bytes: a 4-byte header and two 8-byte sizes, written as
			// zeros for now.
			int z64 = entry.UsesZip64() ? 20: 0; /* Zip64 extended information extra field's length */
			z64 += ln;

			this.WriteShort(entryname.Length);
			this.WriteShort(z64);
			output.WriteStreamBuffer(entryname, 0, entryname.Length);

			if ( entry.UsesZip64() ) {
				// Marks the zero-filled Zip64 sizes so they can be patched once the real sizes are
				// known.
				output.SetStreamName("zip64header");
				WriteInt(0);
				this.WriteLong((long)0);
				this.WriteLong((long)0);
			}

			output.WriteStreamBuffer(entry.GetExtraData(), 0, ln); 

			// Per-entry counters must be reset before any data is written, or the sizes of the
			// previous entry would carry over.
			entryBytesWritten = 0;
			/* Initialize. */
			currentEntry = entry;
			crc.ResetCrc();

			// Method 8 (Deflate), 98 (PPMd) or 12 (BZIP2)
			switch (method) {
			case 8: // DEFLATED
			case 98:
			case 12:
				// Only streaming encoders keep state between entries, so only they are reset.
				encoder.Reset();
				break;
			}

			if (entry.IsIncluded()) {
				if (entry.IsAesEncrypted()) {
					if (aesData == null) {
						aesData = new AesExtraData();
						aesData.SetFixedSalt(!entry.IsUtf8Name());
					}
					if (entry.GetPasswordVerifier()!=null && entry.GetPasswordVerifier().Length != 0) {
						aesData.salt = entry.GetPasswordVerifier();
						aesData.SetFixedSalt(true);
					}
					// From here on, all entry data goes through the AES stream; CloseEntry unwraps
					// it again.
					output = new ZipAesWriteStream(output, entry.GetEncryptionStrength(), entry.GetPassword(), aesData);
					/* AES encrypter writes the salt and password verifier here. */
					base.rollingHash = null;
				} else { /* Strong encryption not being used, but Zip 1.x is. */
					InitEncryptionHeader(entry.GetPassword(), entry.GetUncompressedSize(), entry.GetDosTime(), entry.IsTemporary());
					output.WriteStreamBuffer(encryptionHeader, 0, encryptionHeader.Length);
				}
			} else {
				base.rollingHash = null; // if crypto was previously initialized,
				// it must be set back to null here for unencrypted entries.
			}
		}

		public void CloseEntry()
		{
			if (currentEntry == null) throw new PgpException(199,"current entry is null");

			/* Obtain entry size and CRC-32 - write to local header and/or data descriptor */

			if (currentEntry.GetCompressionMethod() == 8 || currentEntry.GetCompressionMethod() == 98 || currentEntry.GetCompressionMethod() == 12) {
				// Flushes the streaming encoder so its processed total below covers all of the
				// compressed output.
				base.Start();
			}

            long entrySize = (currentEntry.GetCompressionMethod() == 8 || currentEntry.GetCompressionMethod() == 98 || currentEntry.GetCompressionMethod() == 12) ? encoder.GetTotalProcessed() : entryBytesWritten;
            /* Encrypted zip entries have IV written before compressed stream. */
			if ((currentEntry.GetPassword().Length != 0) && (currentEntry.IsIncluded())) {
				/* Check if AES. Write sizes differently */
				if (!currentEntry.IsAesEncrypted()) { /* Traditional (not AES) */
					// For time-checked entries the CRC was computed during Write and is stored
					// here.
					if (currentEntry.IsTemporary()) {
						currentEntry.SetUncompressedSize(crc.GetCrcValue());
					}
					/* Add the 12-byte IV at the beginning of the encrypted entry */
					entrySize += (encryptionHeader.Length);
				} else {
					ZipAesWriteStream aes = (ZipAesWriteStream)output;
					output = aes.GetInnerStream();
					// AES adds the salt, the verifier and a 10-byte authentication code on top of
					// the compressed bytes.
					entrySize += aes.GetBytesWritten();
					// For AES entries the CRC field is written as zero.
					currentEntry.SetUncompressedSize(0L);
				}
			} else {
				currentEntry.SetUncompressedSize(crc.GetCrcValue());
			}
			// These setters store the byte count written and the on-disk entry size;
			// WriteDataDescriptor and Start read them back through the getters in the same
			// pairing.
			currentEntry.SetCompressedSize(entryBytesWritten);
			currentEntry.SetHeaderOffset(entrySize);
			archiveOffset += entrySize;
			// 30 bytes is the fixed part of a local header; the name, extra data and the 20-byte
			// Zip64 field follow it.
			archiveOffset += (30 + this.EncodeString(currentEntry.GetFileName()).Length + currentEntry.GetExtraData().Length
					+ (currentEntry.UsesZip64() ? 20: 0)
			);
			WriteDataDescriptor();
			entries.Add(currentEntry);
			currentEntry = null;
		}

		public void WriteDataDescriptor() 
		{
			// On a seekable sink this also seeks back to the "descriptor" mark.
			bool htdescrp = !currentEntry.IsTemporary() && output.HasStreamName("descriptor");

			long usize = currentEntry.GetHeaderOffset();
			entryBytesWritten = currentEntry.GetCompressedSize();

            // A separate descriptor is written when the header cannot be patched or when time
            // checking is used.
            if (currentEntry.IsTemporary() || !htdescrp) {
				WriteInt(0x08074b50);
				WriteInt((int)currentEntry.GetUncompressedSize()); /* CRC-32 checksum */

				//writing csize and usize
				if (zip64) {
					WriteLong(usize);
					WriteLong(entryBytesWritten);
				} else {
					WriteInt((int)usize);
					WriteInt((int)entryBytesWritten);
				}

				// The descriptor is 16 bytes (signature, CRC and two 4-byte sizes), or 24 bytes
				// with 8-byte sizes.
				archiveOffset += 16;
				if (zip64) archiveOffset += 8;
				output.ResetStream();
				currentEntry.SetVersionMadeBy(zip64?24:16);
			} else {
				if (htdescrp) {
					WriteInt((int)currentEntry.GetUncompressedSize()); /* CRC-32 checksum */
					if (!currentEntry.UsesZip64()) {
						WriteInt((int)usize);
						WriteInt((int)entryBytesWritten);
					} else {
						// -1 in both 4-byte size fields tells readers to use the Zip64 extra
						// field.
						WriteInt(-1);
						WriteInt(-1);
						// Returns to the end of the data before the "zip64header" mark is looked
						// up.
						output.FlushStream();
						output.HasStreamName("zip64header");
						WriteShort(0x0001);
						WriteShort(16);
						WriteLong(entryBytesWritten);
						WriteLong(usize);
					}
					// Returns the file position to the end of the entry data so writing can
					// continue.
					output.FlushStream();
				}
			}
		}

		/* ---------------------------------------------------------------------------
		 * Method: Write()
		 * Purpose: Write the compressed or uncompressed data into the output stream.
		 * Parameters: buffer - the bytes to write
		 *             offset - Offset into the byte stream
		 *             length - number of bytes to write.
		 * Returns: None, throws exception in case of errors.
		 * ---------------------------------------------------------------------------
		 */
		public override void Write(byte[] buffer, int offset, int length) {
			if (currentEntry == null) throw new PgpException(199,"current entry is null");

			/* Calculate the CRC-32 only if its not encrypted */
			if (currentEntry.GetPassword().Length == 0) {
				// Entries without a password always add to the CRC; with a password, only
				// time-checked entries do.
				crc.UpdateRange(buffer, offset, length);
			} else {
				if (currentEntry.IsTemporary()) {
					crc.UpdateRange(buffer, offset, length);
				}
			}

			if (currentEntry.GetCompressionMethod() == 0) { // STORED = 0
				if(currentEntry.IsIncludedUnencrypted()) {
					for (int n = offset; n < (offset + length); ++n) {
						// Stored data is enciphered in place, so the caller's buffer is
						// overwritten.
						byte enc = (byte)(buffer[n] ^ base.rollingHash.GetKeyStreamByte());
						base.rollingHash.UpdateKeys(buffer[n]);
						buffer[n] = enc;
					}
				}
				output.WriteStreamBuffer(buffer, offset, length);
			} else if (currentEntry.GetCompressionMethod() == 12) {
				WriteInChunks(buffer, offset, length); // Compress method 12 BZIP2
			} else {
				base.Write(buffer, offset, length); /* method 8 (deflate), 95 (xz) or 98 (ppmd) */
			}

			// This counts uncompressed input bytes, whatever the method.
			entryBytesWritten += length; /* increment pointer to bytes written */
		}
        void WriteInChunks(byte[] bytes, int off, int len) {
            while (len > 0) {
                // Input goes to the encoder in slices of at most 1000 bytes; for example, 2500
                // bytes become 1000, 1000 and 500.
                int n = len < 1000 ? len : 1000;

                encoder.SetInput( bytes, off, n);
                encoder.Encode( null, 0, 0);

                off += n;
                len -= n;
            }
        }

		public void WriteChunk(byte[] buffer, int offset, int length)
		{
			// Exceptions raised while copying a chunk are passed on to the caller.
			ProcessOutput(buffer, length);
		}

		/* ---------------------------------------------------------------------------
		 * Method: String encoder
		 * ---------------------------------------------------------------------------
		 */
		private byte[] EncodeString(string text) {
			try {
				// An empty encoding name selects the default conversion.
				if (this.encodingName.Equals("")) {
					return StringHelper.GetBytes(text);
				} else {
					return StringHelper.GetBytes(text, this.encodingName);
				}
			} catch (PgpException) {
				throw new IOException("Invalid encoding " + this.encodingName + ".");
			}
		}

		
		/* ---------------------------------------------------------------------------
		 * Method: EnsureZip64
		 * Purpose: Checks that the archive is being written in Zip64 format.
		 * Parameters: The entry.
		 * Returns: None.
		 * ---------------------------------------------------------------------------
		 */
		private void EnsureZip64(ZipEntry entry){
			if (!entry.UsesZip64()) throw new IOException("Expected to be writing Zip64 format archive.");
			if (!zip64) throw new IOException("Expected to be writing Zip64 format archive.");
		}

		/* ---------------------------------------------------------------------------
		 * Method: WriteZip64EndRecord
		 * Purpose: write the Zip 64 end of central directory record and its locator.
		 * Parameters: Number of entries, length of the central directory.
		 * Returns: None.
		 * ---------------------------------------------------------------------------
		 */
		public void WriteZip64EndRecord(int count, int cdLength) {
			// The Zip64 end record: its size after the first 12 bytes (44), made-by and needed
			// versions 45, disk numbers, entry counts, directory size and directory offset.
			WriteInt(0x06064b50);
			WriteLong((long)44);
			this.WriteShort((short)45);
			this.WriteShort((short)45);
			WriteLong((long)0);
			WriteLong((long)count);
			WriteLong((long)count);
			WriteLong(cdLength);
			WriteLong(archiveOffset);
			WriteInt(0x07064b50);	/* Zip64 End of central dir locator signature */
			WriteInt(0);	/* number of the disk with the start of the zip64 end of central dir */
			// The locator points just past the central directory, which is where the Zip64 end
			// record starts.
			WriteLong(archiveOffset + cdLength);	/* relative offest of the zip64 end of central directory record */
			WriteInt(1);	/* total number of disks */
		}

		/* ---------------------------------------------------------------------------
		 * Method: Start
		 * Purpose: Finish the last entry and write the central directory and the
		 *          end of central directory record into the output stream.
		 * Parameters: None
		 * Returns: None
		 * ---------------------------------------------------------------------------
		 */
		public override void Start() {
			// The method can be called more than once; only the first call writes the directory.
			if (entries == null) {
				return; // already finished...
			}

			/* finish last entry */
			if (currentEntry != null) {
				CloseEntry();
			}

			/* Write the Central directory. */
			byte[] comment = this.EncodeString(this.comment);

			int cd_length = 0;
			int shortsize, intsize;
			for(int i=0; i<entries.GetCount(); i++) {
				ZipEntry ze = (ZipEntry) entries.Get(i);

				int z64_localsize = 0;

				int method = ze.GetEffectiveMethod();
				WriteInt(0x02014b50); /* Central File Header signature */
				this.WriteShort( ze.GetVersionNeeded() ); /* Version made by */
				this.WriteShort( ze.GetVersionNeeded() ); /* Version needed to extract */
				this.WriteShort( GetFlags(ze));//flags

				this.WriteShort((short)method);

				WriteInt(ze.GetDosTime()); /* DOS Date & time) */

				WriteInt((int)ze.GetUncompressedSize());

				long csize = ze.GetHeaderOffset();
				// Values above 0xFFFFFFFE are written as -1 with the real value in the Zip64
				// field, which requires Zip64 mode.
				if (csize > 4294967294L) {
					EnsureZip64(ze);
					WriteInt(-1);
					z64_localsize += 8;
				} else {
					WriteInt((int)csize);
				}

				long ucsize = ze.GetCompressedSize();
				if (ucsize > 4294967294L) {
					EnsureZip64(ze);
					WriteInt(-1);
					z64_localsize += 8;
				} else {
					WriteInt((int)ucsize);
				}

				long lhpos = ze.GetArchiveLength();
				if (lhpos > 4294967294L) {
					EnsureZip64(ze);
					z64_localsize += 8;
				}

				// The 4 bytes are the Zip64 field's tag and length; for example, one large size
				// gives 8 + 4 = 12.
				if (z64_localsize > 0) z64_localsize += 4;

				byte[] entryname = EncodeString(ze.GetFileName());

				this.WriteShort(entryname.Length);
				byte[] extra = ze.GetExtraData();
				this.WriteShort(extra.Length + z64_localsize);

				//user comment
				byte[] myComment = EncodeString(ze.GetComment());
				this.WriteShort(myComment.Length);

				this.WriteShort(0); // disk number start
				this.WriteShort(ze.IsDirectory() ? 1 : 0);// internal file attributes

				// Names ending in "/" must carry the directory attribute bit 0x10.
				if (ze.GetFileName().EndsWith("/", StringComparison.Ordinal) && ((ze.GetAttributes() & 0x10) == 0))
					throw new IOException("Mismatch in directory attribute.");

				WriteInt(ze.GetAttributes()); /* External file attributes */

				if (lhpos > 4294967294L) {
					WriteInt(-1);
				} else {
					WriteInt((int)lhpos);
				}

				output.WriteStreamBuffer(entryname, 0, entryname.Length);
				if (z64_localsize > 0) {
					this.WriteShort(0x0001);
					this.WriteShort(z64_localsize-4);
					if (ucsize > 4294967294L) {
						WriteLong(ucsize);
					}
					if (csize > 4294967294L) {
						WriteLong(csize);
					}
					if (lhpos > 4294967294L) {
						WriteLong(lhpos);
					}
				}
				output.WriteStreamBuffer(extra, 0, extra.Length);
				output.WriteStreamBuffer(myComment, 0, myComment.Length);
				// 46 bytes is the fixed part of a central directory header.
				cd_length += 46 + entryname.Length + z64_localsize + extra.Length +  myComment.Length;
			}
			if (zip64) {
				WriteZip64EndRecord(entries.GetCount(), cd_length);
			}

			/* EOCD */
			WriteInt(0x06054b50);
			this.WriteShort(0); /* Zip Disk number */
			this.WriteShort(0); /* Number of the disk with the start of the central directory */
			// 0xFFFE entries or more are written as 0xFFFF, leaving the true count to the Zip64
			// record.
			shortsize = (entries.GetCount() >= 0xfffe) ? -1 : entries.GetCount();
			this.WriteShort((short)shortsize);
			this.WriteShort((short)shortsize);

			WriteInt(cd_length);

			// Offsets above 4,200,000,000 are written as -1.
			intsize = (archiveOffset > 4200000000L) ? -1 : (int)archiveOffset;
			WriteInt(intsize);

			this.WriteShort(comment.Length);
			output.WriteStreamBuffer(comment, 0, comment.Length);

			output.ResetStream();
			// Setting this to null blocks any further entries and repeated finishing.
			entries = null;
		}

		/* ---------------------------------------------------------------------------
		 * Method: FlushOutput()
		 * Purpose: Finish processing any pending data and close the output.
		 * Parameters: none.
		 * Returns: none.
		 * ---------------------------------------------------------------------------
		 */
		public override void FlushOutput() {
			try {
				Start();
			} finally {
				// The output is closed even if finishing the archive throws.
				output.CloseStream();
			}
		}
		#endregion
	}
	#endregion
}
