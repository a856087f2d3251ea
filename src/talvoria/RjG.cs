/*
 * Parses an archive's binary header from an RQA stream into folder (kvj), file (r) and pack-stream
 * (kvk) lists. T drives the parse. ReadSignatureHeader checks the fixed 32-byte start header and
 * loads the next header into headerBuffer. From then on every Read* helper pulls bytes through
 * ReadByte, which serves headerBuffer until it is used up and then falls back to the stream. An
 * encoded header is first decoded by ReadEncodedHeader, whose output replaces headerBuffer before
 * parsing goes on, and the static R and s prepare a folder's coders (passwords and keys) and run
 * its decoder for RjT.
 */
namespace talvoria
{
	using System;

	internal sealed class RjG
	{
		/// <summary>
		/// Version bytes taken from offsets 6 and 7 of the start header.
		/// </summary>
		private byte majorVersion;
		private byte minorVersion;
		private RQA stream;
		/// <summary>
		/// In-memory header bytes; headerPosition is the next index to read and headerLength caps
		/// how many are valid, and ReadByte drops the buffer once either limit is reached.
		/// </summary>
		private byte[] headerBuffer;
		private int headerPosition;
		private int headerLength;
		private string password;
		/// <summary>
		/// Set true by T when the first id is not the plain-header id; kvm then holds RjP.f of the
		/// folder that encoded the header.
		/// </summary>
		public bool kvl;
		public bool kvm;
		/// <summary>
		/// Six bytes the stream must start with, compared one by one in ReadSignatureHeader.
		/// </summary>
		private static readonly byte[] Signature = new byte[] {55, 122, 188, 175, 39, 28};
		/// <summary>
		/// Folders, files and pack streams filled by T; RjT reads them after parsing.
		/// </summary>
		public RQC kvj = new RQC();
		public RQz r = new RQz();
		public Rjs kvk = new Rjs();

		public RjG(RQA input, string archivePassword)
		{
			this.password = archivePassword;
			this.stream = input;
		}

		public string o()
		{
			return this.password;
		}

		/// <summary>
		/// Wraps the archive stream in an RYj limited to the pack stream's offset T and length J.
		/// </summary>
		public RYj X(Rjm packStream)
		{
			return new RYj(this.stream, packStream.T, packStream.J);
		}

		/// <summary>
		/// Calls B on the stream and rethrows IO failures as RBi; unlike p it does not check for a
		/// null stream.
		/// </summary>
		public void B()
		{
			try
			{
				this.stream.B();
			}
			catch (System.IO.IOException ex)
			{
				throw new RBi((Exception)ex);
			}
		}

		/// <summary>
		/// Replaces the stream, so later reads and RYj views from X use the new one.
		/// </summary>
		public void K(RQA input)
		{
			this.stream = input;
		}

		public void p()
		{
			if (this.stream != null)
			{
				try
				{
					this.stream.B();
				}
				catch (System.IO.IOException ex)
				{
					throw new RBi((Exception)ex);
				}
			}
		}

		/// <summary>
		/// Runs one folder through a new RYx decoder, calling n, QI, T and s in that order and
		/// writing to output.
		/// </summary>
		public static void s(RjP folder, Rjs packStreams, string outputName, RQA input, RYz output)
		{
			RYx decoder = new RYx();
			decoder.n(outputName);
			decoder.QI();
			decoder.T(folder, packStreams, input, output);
			decoder.s();
		}

		/// <summary>
		/// Fills folder.t with one method per coder, in coder order, from RYs.s, and an unknown
		/// coder stops with error 250. For a method whose kZ is true, the password comes from
		/// passwordProvider.iS(folderIndex) unless useGivenPassword is set or there is no provider,
		/// in which case givenPassword is used. A null or empty password stops with error 105.
		/// </summary>
		public static void R(RjP folder, int folderIndex, RjH passwordProvider, bool useGivenPassword, string givenPassword)
		{
			folder.t.I();
			for (int coderIndex = 0; coderIndex < folder.P.a(); coderIndex++)
			{
				Rjz coder = folder.P.L(coderIndex);
				RYs method = RYs.s(coder, false);
				if (method == null)
				{
					throw new RBi(250, "Unsupported method: " + coder.v);
				}
				if (method.kZ())
				{
					string folderPassword = givenPassword;
					if (!useGivenPassword && passwordProvider != null)
					{
						folderPassword = passwordProvider.iS(folderIndex);
					}
					if (folderPassword != null && folderPassword.Length > 0)
					{
						method.R(folderPassword);
						// For RYU methods a non-empty key from the provider for this password is
						// applied with f; otherwise v() computes one and the result of e() is
						// handed back to the provider through uW with the password.
						if (method is RYU)
						{
							RYU keyedMethod = (RYU) method;
							byte[] key = null;
							if (!useGivenPassword && passwordProvider != null)
							{
								key = passwordProvider.iG(folderPassword);
							}
							if (key != null && key.Length != 0)
							{
								keyedMethod.f(key);
							}
							else
							{
								try
								{
									keyedMethod.v();
								}
								catch (YV ex)
								{
									throw new RBi((Exception)ex);
								}
								if (!useGivenPassword && passwordProvider != null)
								{
									passwordProvider.uW(folderPassword, keyedMethod.e());
								}
							}
						}
					}
					else
					{
						throw new RBi(105, "A password is required, but was not supplied.");
					}
				}
				folder.t.X(method);
			}
		}

		/// <summary>
		/// CRC from lz over length bytes starting at offset, returned as a signed int so it
		/// compares directly with ReadUInt32 values.
		/// </summary>
		private static int ComputeCrc(byte[] data, int offset, int length)
		{
			lz crc = new lz();
			crc.T(data, (uint) offset, (uint) length);
			return (int) crc.w();
		}

		private static int ComputeCrc(byte[] data)
		{
			return RjG.ComputeCrc(data, 0, data.Length);
		}

		/// <summary>
		/// After the six signature bytes the start header holds major and minor version, a 4-byte
		/// CRC, an 8-byte next-header offset, an 8-byte next-header size and a 4-byte next-header
		/// CRC, all little-endian, 32 bytes in total.
		/// </summary>
		private void ReadSignatureHeader()
		{
			byte[] header = new byte[32];
			if (this.ReadBytes(header, 0, 32) != 32)
			{
				throw new RBi("Stream length is too short");
			}
			int offset = 0;
			while (offset < RjG.Signature.Length)
			{
				if (header[offset] != RjG.Signature[offset])
				{
					throw new RBi("Invalid signature");
				}
				++offset;
			}
			this.majorVersion = header[offset];
			++offset;
			this.minorVersion = header[offset];
			++offset;
			int startHeaderCrc = RjG.ReadUInt32(header, offset);
			offset += 4;
			long nextHeaderOffset = RjG.ReadUInt64(header, offset);
			offset += 8;
			long nextHeaderSize = RjG.ReadUInt64(header, offset);
			offset += 8;
			int nextHeaderCrc = RjG.ReadUInt32(header, offset);
			offset += 4;
			// When all four fields are zero the start header was never filled in, so the next
			// header is found by scanning the last (up to) 500 bytes of the stream.
			if (startHeaderCrc == 0 && nextHeaderOffset == 0L && nextHeaderSize == 0L && nextHeaderCrc == 0)
			{
				try
				{
					long remaining = this.stream.W - this.stream.o();
					int tailSize = 500;
					if (remaining < tailSize)
					{
						tailSize = (int) remaining;
					}
					byte[] tail = new byte[tailSize];
					this.stream.q(this.stream.W - tailSize);
					this.stream.a(tail, 0, tailSize);
					int position = 0;
					// Scan backward for either of two byte pairs; the match nearest the end is
					// taken as the start of the next header, which then runs to the end of the
					// stream.
					position = tailSize - 2;
					while (position >= 0)
					{
						if (tail[position] == 23 && tail[position + 1] == 6 || tail[position] == 1 && tail[position + 1] == 4)
						{
							break;
						}
						--position;
					}
					if (position < 0)
					{
						// A stream of exactly 32 bytes has no next header; return without setting
						// headerBuffer.
						if (this.stream.W == 32)
						{
							return;
						}
						this.ThrowFormatInvalid("Cannot find next header.");
					}
					// Example: stream length 1032 leaves remaining 1000; a match at position 480
					// of the 500-byte tail gives size 20 and offset 980, so the seek below lands
					// on 32 + 980 = 1012, the last 20 bytes. The CRC is taken from those same
					// bytes, so the later check matches.
					nextHeaderSize = tailSize - position;
					nextHeaderOffset = remaining - nextHeaderSize;
					nextHeaderCrc = RjG.ComputeCrc(tail, position, (int) nextHeaderSize);
				}
				catch (System.IO.IOException ex)
				{
					throw new RBi((Exception)ex);
				}
			}
			else if (RjG.ComputeCrc(header, 12, 20) != startHeaderCrc)
			{
				// The start-header CRC covers bytes 12 to 31, that is the offset, size and
				// next-CRC fields.
				this.ThrowFormatInvalid("Header invalid");
			}
			try
			{
				// The offset counts from the end of the 32-byte start header; both the start and
				// the end of the next header must fall within the stream.
				if (nextHeaderOffset < 0L || nextHeaderSize < 0L || nextHeaderOffset > this.stream.W - header.Length || nextHeaderSize > this.stream.W - header.Length - nextHeaderOffset)
				{
					this.ThrowFormatInvalid("Next header invalid");
				}
				this.stream.q((long) header.Length + nextHeaderOffset);
			}
			catch (System.IO.IOException ex)
			{
				throw new RBi((Exception)ex);
			}
			// The whole next header is held in one byte array, so sizes above int.MaxValue are
			// rejected.
			if (nextHeaderSize > 2147483647)
			{
				throw new RBi("The header size is:" + System.Convert.ToString(nextHeaderSize) + ",This version does not support huge array.");
			}
			byte[] nextHeader = new byte[(int) nextHeaderSize];
			this.ReadBytes(nextHeader, 0, (int) nextHeaderSize);
			if (RjG.ComputeCrc(nextHeader) != nextHeaderCrc)
			{
				this.ThrowFormatInvalid("Next header invalid");
			}
			// From here ReadByte serves these bytes.
			this.SetHeaderBuffer(nextHeader, (int) nextHeaderSize);
		}

		private void SetHeaderBuffer(byte[] buffer, int length)
		{
			this.headerPosition = 0;
			this.headerLength = length;
			this.headerBuffer = buffer;
		}

		public void T()
		{
			this.ReadSignatureHeader();
			int propertyId = this.ReadId();
			// An id of -1 ends parsing with nothing filled in.
			if (propertyId == -1)
			{
				return;
			}
			RQB external = new RQB();
			// Id 1 marks a plain header; any other id is treated as an encoded header, which
			// ReadEncodedHeader decodes into headerBuffer. The decoded bytes begin with their own
			// id, consumed next, so both branches reach the following ReadId at the same point.
			if (propertyId != 1)
			{
				this.kvl = true;
				this.ReadEncodedHeader(32L, 0L, external);
				propertyId = this.ReadId();
			}
			else
			{
				this.kvl = false;
				this.kvm = false;
			}
			propertyId = this.ReadId();
			// Id 2 lists archive properties, which are read past; id 3 holds additional streams,
			// read through ReadEncodedHeader with base offset 0.
			if (propertyId == 2)
			{
				this.SkipArchiveProperties();
				propertyId = this.ReadId();
			}
			if (propertyId == 3)
			{
				this.ReadEncodedHeader(0L, 0L, external);
				propertyId = this.ReadId();
			}
			RQY unpackSizes = new RQY();
			RQH digestsDefined = new RQH();
			RQj digests = new RQj();
			RQY packSizes = new RQY();
			RQH packDigestsDefined = new RQH();
			RQj packDigests = new RQj();
			RQj unpackStreamCounts = new RQj();
			// Id 4 is the main streams info; pack streams are laid out back to back from byte 32,
			// so sizes 100 and 50 give offsets 32 and 132.
			if (propertyId == 4)
			{
				this.ReadStreamsInfo(external, 0L, packSizes, packDigestsDefined, packDigests, this.kvj, unpackStreamCounts, unpackSizes, digestsDefined, digests);
				long packOffset = 32;
				for (int packIndex = 0; packIndex < packSizes.a(); packIndex++)
				{
					Rjm packStream = new Rjm();
					packStream.T = packOffset;
					packStream.J = packSizes.L(packIndex);
					packStream.G = packDigests.s(packIndex);
					packOffset += packStream.J;
					this.kvk.X(packStream);
				}
				// Each folder takes the next folder.B.a() pack streams in order: with two folders
				// using 1 and 2 streams, the first gets stream 0 and the second gets streams 1 and
				// 2. folder.Q is set to its unpack stream count.
				int firstPackStream = 0;
				for (int folderIndex = 0; folderIndex < this.kvj.a(); folderIndex++)
				{
					RjP folder = this.kvj.a(folderIndex);
					folder.Q = unpackStreamCounts.s(folderIndex);
					folder.i = new Rjs();
					for (int streamIndex = 0; streamIndex < folder.B.a(); streamIndex++)
					{
						folder.i.X(this.kvk.Y(firstPackStream + streamIndex));
					}
					firstPackStream += folder.B.a();
				}
				propertyId = this.ReadId();
			}
			RQj fileProperties = new RQj();
			// Id 0 ends the header with no files info; any id other than 5 is invalid.
			if (propertyId == 0)
			{
				return;
			}
			if (propertyId != 5)
			{
				this.ThrowFormatInvalid();
			}
			if (!packSizes.Y())
			{
				fileProperties.X(6);
			}
			if (!digests.Y())
			{
				fileProperties.X(10);
			}
			this.ReadFilesInfo(this.r, fileProperties, unpackSizes, digests, digestsDefined, external);
			// Files are assigned to folders in order. Each file's index goes into kwr and H gets
			// the folder's f() result, but only files whose v() is true are added to folder.O and
			// counted toward folder.Q, so other files fall between them without using up a folder
			// slot.
			int fileIndex = 0;
			for (int folderIndex = 0; folderIndex < this.kvj.a(); folderIndex++)
			{
				RjP folder = this.kvj.a(folderIndex);
				for (int assigned = 0; assigned < folder.Q; )
				{
					RYQ file = this.r.h(fileIndex);
					file.kwr = fileIndex;
					file.H = folder.f();
					if (file.v())
					{
						folder.O.X(fileIndex);
						assigned++;
					}
					fileIndex++;
				}
			}
		}

		private void SkipArchiveProperties()
		{
			while (this.ReadId() != 0)
			{
				this.SkipData();
			}
		}

		/// <summary>
		/// A nonzero flag byte switches reading to external data: the next count picks an entry of
		/// external, which must be between 1 and its count minus one, and that entry replaces
		/// headerBuffer, so the caller's following reads come from it.
		/// </summary>
		private void ReadExternal(RQB external)
		{
			if (this.ReadByte() != 0)
			{
				int dataIndex = this.ReadCount();
				if (dataIndex <= 0 || dataIndex >= external.a())
				{
					this.ThrowFormatInvalid("Read External part data error");
				}
				this.SetHeaderBuffer(external.f(dataIndex), external.f(dataIndex).Length);
			}
		}

		/// <summary>
		/// Reads the file count, creates that many RYQ entries, then handles property records, each
		/// an id and a size, until id 0.
		/// </summary>
		private void ReadFilesInfo(RQz files, RQj propertyIds, RQY unpackSizes, RQj digests, RQH digestsDefined, RQB external)
		{
			files.I();
			int fileCount = this.ReadCount();
			for (int fileIndex = 0; fileIndex < fileCount; fileIndex++)
			{
				RYQ file = new RYQ();
				files.X(file);
			}
			propertyIds.X(9);
			RQH emptyStreams = new RQH();
			// Every file starts out as having a stream; id 14 can mark some as empty.
			RjG.FillBits(emptyStreams, fileCount, false);
			RQH emptyFiles = new RQH();
			RQH antiFiles = new RQH();
			int emptyStreamCount = 0;
			while (true)
			{
				int propertyType = this.ReadId();
				if (propertyType == 0)
				{
					break;
				}
				long size = this.ReadNumber();
				bool addProperty = true;
				bool known = true;
				// Ids above 2^30 and ids not handled below are skipped by their size in bytes and
				// are not recorded in propertyIds.
				if (propertyType > 1073741824)
				{
					known = false;
				}
				else
				{
					switch (propertyType)
					{
						case 17:
							this.ReadExternal(external);
							for (int index = 0; index < files.a(); index++)
							{
								files.h(index).E = this.ReadName();
							}
							break;
						case 21:
						{
							// Attributes: defined bits, then a 4-byte value for each defined file.
							RQH attributesDefined = new RQH();
							this.ReadAllOrBits(files.a(), attributesDefined);
							this.ReadExternal(external);
							for (int index = 0; index < fileCount; index++)
							{
								RYQ file = files.h(index);
								file.kwo = attributesDefined.p(index);
								if (file.kwo)
								{
									file.kwp = this.ReadInt32();
								}
							}
							break;
						}
						// Id 14 marks files without streams; emptyFiles and antiFiles are reset to
						// the number of marked files, so ids 15 and 16 read that many bits and
						// keep them only if they come after 14.
						case 14:
							this.ReadBits(fileCount, emptyStreams);
							for (int index = 0; index < emptyStreams.a(); index++)
							{
								if (emptyStreams.p(index))
								{
									emptyStreamCount++;
								}
							}
							RjG.FillBits(emptyFiles, emptyStreamCount, false);
							RjG.FillBits(antiFiles, emptyStreamCount, false);
							break;
						case 15:
							this.ReadBits(emptyStreamCount, emptyFiles);
							break;
						case 16:
							this.ReadBits(emptyStreamCount, antiFiles);
							break;
						// Ids 24, 18, 19 and 20 each read one optional 8-byte value per file, 0
						// where undefined; the three time values are converted through RYQ.e.
						case 24:
						{
							RQY startPositions = new RQY();
							this.ReadDefinedLongs(external, startPositions, fileCount);
							for (int index = 0; index < fileCount; index++)
							{
								files.h(index).kwt = startPositions.L(index);
							}
							break;
						}
						case 18:
						{
							RQY creationTimes = new RQY();
							this.ReadDefinedLongs(external, creationTimes, fileCount);
							for (int index = 0; index < fileCount; index++)
							{
								files.h(index).F = RYQ.e(creationTimes.L(index));
							}
							break;
						}
						case 19:
						{
							RQY accessTimes = new RQY();
							this.ReadDefinedLongs(external, accessTimes, fileCount);
							for (int index = 0; index < fileCount; index++)
							{
								files.h(index).t = RYQ.e(accessTimes.L(index));
							}
							break;
						}
						case 20:
						{
							RQY writeTimes = new RQY();
							this.ReadDefinedLongs(external, writeTimes, fileCount);
							for (int index = 0; index < fileCount; index++)
							{
								files.h(index).kws = RYQ.e(writeTimes.L(index));
							}
							break;
						}
						// Id 25 is padding: size bytes that must all be zero, and it is not
						// recorded in propertyIds.
						case 25:
							for (long position = 0L; position < size; position++)
							{
								if (this.ReadByte() != 0)
								{
									this.ThrowFormatInvalid();
								}
							}
							addProperty = false;
							break;
						default:
							addProperty = (known = false);
							break;
					}
				}
				if (known)
				{
					if (addProperty)
					{
						propertyIds.X(propertyType);
					}
				}
				else
				{
					this.SkipBytes(size);
				}
			}
			int emptyIndex = 0;
			int sizeIndex = 0;
			int antiCount = 0;
			for (int index = 0; index < emptyStreamCount; index++)
			{
				if (antiFiles.p(index))
				{
					antiCount++;
				}
			}
			// Files with streams take the next unpack size, digest and digest flag in order, so
			// sizeIndex counts only files with streams. Empty-stream files get size 0, no digest,
			// and Q true unless flagged in emptyFiles.
			for (int index = 0; index < fileCount; index++)
			{
				RYQ file = files.h(index);
				if (!emptyStreams.p(index))
				{
					file.Q = false;
					file.u = unpackSizes.L(sizeIndex);
					file.kwq = digests.s(sizeIndex);
					file.a = digestsDefined.p(sizeIndex);
					sizeIndex++;
				}
				else
				{
					file.Q = !emptyFiles.p(emptyIndex);
					antiFiles.p(emptyIndex);
					emptyIndex++;
					file.u = 0L;
					file.a = false;
				}
			}
		}

		private void ThrowFormatInvalid()
		{
			throw new RBi("Format invalid");
		}

		private void ThrowFormatInvalid(string detail)
		{
			throw new RBi("Format invalid:" + detail);
		}

		/// <summary>
		/// Reads id-tagged sections until id 0 and returns the pack position from ReadPackInfo, or
		/// 0 if no pack info came. Ids 6, 7 and 8 may appear in any order; any other id is invalid.
		/// </summary>
		private long ReadStreamsInfo(RQB external, long dataOffset, RQY packSizes, RQH packDigestsDefined, RQj packDigests, RQC folders, RQj unpackStreamCounts, RQY unpackSizes, RQH digestsDefined, RQj digests)
		{
			long packPosition = 0L;
			while (true)
			{
				int propertyType = this.ReadId();
				if (propertyType > 1073741824)
				{
					this.ThrowFormatInvalid();
				}
				switch (propertyType)
				{
					case 0:
						return packPosition;
					case 6:
						packPosition = this.ReadPackInfo(dataOffset, packSizes, packDigestsDefined, packDigests);
						break;
					case 7:
						this.ReadFolders(external, folders);
						break;
					case 8:
						this.ReadSubStreamsInfo(folders, unpackStreamCounts, unpackSizes, digestsDefined, digests);
						break;
					default:
						this.ThrowFormatInvalid();
						break;
				}
			}
		}

		/// <summary>
		/// Reads unpack stream counts per folder (id 13), defaulting to one each, then per-stream
		/// sizes (id 9) and digests (id 10) until id 0.
		/// </summary>
		private void ReadSubStreamsInfo(RQC folders, RQj unpackStreamCounts, RQY unpackSizes, RQH digestsDefined, RQj digests)
		{
			unpackStreamCounts.I();
			int propertyType;
			while (true)
			{
				propertyType = this.ReadId();
				if (propertyType == 13)
				{
					for (int folderIndex = 0; folderIndex < folders.a(); folderIndex++)
					{
						unpackStreamCounts.X(this.ReadCount());
					}
				}
				else
				{
					if (propertyType == 10 || propertyType == 9 || propertyType == 0)
					{
						break;
					}
					this.SkipData();
				}
			}
			if (unpackStreamCounts.Y())
			{
				for (int folderIndex = 0; folderIndex < folders.a(); folderIndex++)
				{
					unpackStreamCounts.X(1);
				}
			}
			// For a folder with n streams, n - 1 sizes are read and the last is the folder's
			// unpack size minus their sum: a 1000-byte folder with sizes 300 and 200 gives 300,
			// 200, 500. Folders with zero streams add nothing.
			for (int folderIndex = 0; folderIndex < unpackStreamCounts.a(); folderIndex++)
			{
				int streamCount = unpackStreamCounts.s(folderIndex);
				if (streamCount != 0)
				{
					long sum = 0L;
					for (int streamIndex = 1; streamIndex < streamCount; streamIndex++)
					{
						if (propertyType == 9)
						{
							long size = this.ReadNumber();
							unpackSizes.X(size);
							sum += size;
						}
					}
					unpackSizes.X(folders.a(folderIndex).X() - sum);
				}
			}
			if (propertyType == 9)
			{
				propertyType = this.ReadId();
			}
			// A folder with exactly one stream and a defined folder CRC reuses that CRC and takes
			// no entry from the digest list, so digestCount counts only the other streams.
			int digestCount = 0;
			int totalStreams = 0;
			for (int folderIndex = 0; folderIndex < folders.a(); folderIndex++)
			{
				int streamCount = unpackStreamCounts.s(folderIndex);
				if (streamCount != 1 || !folders.a(folderIndex).c)
				{
					digestCount += streamCount;
				}
				totalStreams += streamCount;
			}
			while (true)
			{
				if (propertyType == 10)
				{
					RQH readDefined = new RQH();
					RQj readDigests = new RQj();
					this.ReadDigests(digestCount, readDefined, readDigests);
					int digestIndex = 0;
					for (int folderIndex = 0; folderIndex < folders.a(); folderIndex++)
					{
						int streamCount = unpackStreamCounts.s(folderIndex);
						RjP folder = folders.a(folderIndex);
						if (streamCount == 1 && folder.c)
						{
							digestsDefined.X(true);
							digests.X(folder.V);
						}
						else
						{
							for (int streamIndex = 0; streamIndex < streamCount; )
							{
								digestsDefined.X(readDefined.p(digestIndex));
								digests.X(readDigests.s(digestIndex));
								streamIndex++;
								digestIndex++;
							}
						}
					}
				}
				else
				{
					if (propertyType == 0)
					{
						// Without any digest record, every stream gets an undefined digest of 0.
						if (digestsDefined.Y())
						{
							RjG.FillBits(digestsDefined, totalStreams, false);
							digests.I();
							for (int streamIndex = 0; streamIndex < totalStreams; streamIndex++)
							{
								digests.X(0);
							}
						}
						return;
					}
					this.SkipData();
				}
				propertyType = this.ReadId();
			}
		}

		/// <summary>
		/// Reads the pack position and pack count, skips to id 9, reads one size per pack stream,
		/// then optional digests (id 10) until id 0. The incoming dataOffset is overwritten by the
		/// value read.
		/// </summary>
		private long ReadPackInfo(long dataOffset, RQY packSizes, RQH digestsDefined, RQj digests)
		{
			dataOffset = this.ReadNumber();
			int packCount = this.ReadCount();
			this.SkipUntil(9);
			packSizes.I();
			for (int packIndex = 0; packIndex < packCount; packIndex++)
			{
				packSizes.X(this.ReadNumber());
			}
			int propertyType;
			while (true)
			{
				propertyType = this.ReadId();
				if (propertyType == 0)
				{
					break;
				}
				if (propertyType == 10)
				{
					this.ReadDigests(packCount, digestsDefined, digests);
				}
				else
				{
					this.SkipData();
				}
			}
			if (digestsDefined.Y())
			{
				RjG.FillBits(digestsDefined, packCount, false);
				digests.I();
				for (int packIndex = 0; packIndex < packCount; packIndex++)
				{
					digests.X(0);
				}
			}
			return dataOffset;
		}

		/// <summary>
		/// Reads defined flags through ReadAllOrBits, then a 4-byte little-endian value for each
		/// defined entry; undefined entries get 0, so values ends with exactly count entries.
		/// </summary>
		private void ReadDigests(int count, RQH defined, RQj values)
		{
			this.ReadAllOrBits(count, defined);
			values.I();
			for (int index = 0; index < count; index++)
			{
				int value = 0;
				if (defined.p(index))
				{
					value = this.ReadInt32();
				}
				values.X(value);
			}
		}

		/// <summary>
		/// Layout: id 11, folder count, external flag, each folder's coders, id 12, one size per
		/// coder output stream of each folder, then optional folder CRCs under id 10, ended by id
		/// 0.
		/// </summary>
		private void ReadFolders(RQB external, RQC folders)
		{
			this.SkipUntil(11);
			int folderCount = this.ReadCount();
			this.ReadExternal(external);
			folders.I();
			for (int folderIndex = 0; folderIndex < folderCount; folderIndex++)
			{
				RjP folder = new RjP();
				folders.X(folder);
				this.ReadFolder(folder);
			}
			this.SkipUntil(12);
			for (int folderIndex = 0; folderIndex < folderCount; folderIndex++)
			{
				RjP folder = folders.a(folderIndex);
				int outStreamCount = folder.K();
				for (int streamIndex = 0; streamIndex < outStreamCount; streamIndex++)
				{
					folder.J.X(this.ReadNumber());
				}
			}
			while (true)
			{
				int propertyType = this.ReadId();
				if (propertyType == 0)
				{
					break;
				}
				if (propertyType == 10)
				{
					RQH crcDefined = new RQH();
					RQj crcs = new RQj();
					this.ReadDigests(folderCount, crcDefined, crcs);
					for (int folderIndex = 0; folderIndex < folderCount; folderIndex++)
					{
						RjP folder = folders.a(folderIndex);
						folder.c = crcDefined.p(folderIndex);
						folder.V = crcs.s(folderIndex);
					}
				}
				else
				{
					this.SkipData();
				}
			}
		}

		/// <summary>
		/// Decodes a header stored in packed form. It reads the streams info, copies the first
		/// folder's first pack stream from baseOffset plus the pack position into memory, and
		/// decodes it with the archive password. The decoded bytes become the new headerBuffer, and
		/// the pack position is returned.
		/// </summary>
		private long ReadEncodedHeader(long baseOffset, long dataOffset, RQB external)
		{
			RQY packSizes = new RQY();
			RQH packDigestsDefined = new RQH();
			RQj packDigests = new RQj();
			RQC folders = new RQC();
			RQj unpackStreamCounts = new RQj();
			RQY unpackSizes = new RQY();
			RQH digestsDefined = new RQH();
			RQj digests = new RQj();
			long packPosition = this.ReadStreamsInfo(null, dataOffset, packSizes, packDigestsDefined, packDigests, folders, unpackStreamCounts, unpackSizes, digestsDefined, digests);
			if (folders.a() == 0 || packSizes.a() == 0)
			{
				this.ThrowFormatInvalid();
			}
			RjP folder = folders.a(0);
			Rjs packStreams = new Rjs();
			long streamOffset = 0L;
			for (int packIndex = 0; packIndex < packSizes.a(); packIndex++)
			{
				Rjm packStream = new Rjm();
				packStream.T = streamOffset;
				packStream.J = packSizes.L(packIndex);
				packStream.G = packDigests.s(packIndex);
				streamOffset += packStream.J;
				packStreams.X(packStream);
			}
			// Only folder 0 and pack size 0 are used; Q = 1 treats the folder's output as a single
			// stream.
			this.kvm = folder.f();
			folder.Q = 1;
			long packedSize = packSizes.L(0);
			long packedLimit;
			try
			{
				packedLimit = this.stream.W - baseOffset - packPosition;
			}
			catch (System.IO.IOException ex)
			{
				throw new RBi((Exception)ex);
			}
			// The packed size must fit between the pack position and the stream end, and in one
			// array.
			if (packPosition < 0L || packedSize < 0L || packedSize > packedLimit || packedSize > int.MaxValue)
			{
				this.ThrowFormatInvalid();
			}
			byte[] packedData = new byte[(int) packedSize];
			new RYj(this.stream, baseOffset + packPosition, packedSize).Read(packedData, 0, packedData.Length);
			RQA packedInput = null;
			try
			{
				packedInput = new RQA(packedData);
			}
			catch (System.IO.IOException ex)
			{
				throw new RBi((Exception)ex);
			}
			// Coders get the stored password directly with no provider; if one needs a password
			// and it is empty, error 105 is raised.
			RjG.R(folder, 0, null, true, this.password);
			RYG output = new RYG("");
			RjG.s(folder, packStreams, "", packedInput, (RYz) output);
			byte[] header = output.B();
			this.SetHeaderBuffer(header, header.Length);
			return packPosition;
		}

		private void ReadFolder(RjP folder)
		{
			int coderCount = this.ReadCount();
			folder.P.I();
			int totalInStreams = 0;
			int totalOutStreams = 0;
			for (int coderIndex = 0; coderIndex < coderCount; coderIndex++)
			{
				// Each coder starts with a flags byte: the low four bits give the method id
				// length, 0x10 means explicit in and out stream counts follow (else 1 and 1), 0x20
				// means a properties block follows, and 0x80 is rejected.
				int flags = this.ReadByte();
				int idSize = flags & 15;
				byte[] idBytes = new byte[15];
				this.ReadBytes(idBytes, 0, idSize);
				if (idSize > 8)
				{
					this.ThrowFormatInvalid();
				}
				// The id is big-endian: bytes 03 01 01 give 0x030101.
				long methodId = 0L;
				for (int byteIndex = 0; byteIndex < idSize; byteIndex++)
				{
					long byteValue = (long) idBytes[idSize - 1 - byteIndex] & 255L;
					methodId |= byteValue << 8 * byteIndex;
				}
				Rjz coder = Rjz.f(methodId);
				folder.P.X(coder);
				if ((flags & 16) != 0)
				{
					coder.X = this.ReadCount();
					coder.l = this.ReadCount();
				}
				else
				{
					coder.X = 1;
					coder.l = 1;
				}
				if ((flags & 32) != 0)
				{
					int propertiesSize = this.ReadCount();
					// A properties block larger than the bytes left is rejected before it is
					// allocated.
					if (propertiesSize > this.AvailableBytes())
					{
						this.ThrowFormatInvalid();
					}
					coder.kwa = new byte[propertiesSize];
					this.ReadBytes(coder.kwa, 0, propertiesSize);
				}
				if ((flags & 128) != 0)
				{
					this.ThrowFormatInvalid();
				}
				totalInStreams += coder.X;
				totalOutStreams += coder.l;
			}
			// Coders are chained by totalOut - 1 bind pairs, each an in-stream index and an
			// out-stream index; in-streams left unbound are fed from pack streams.
			int bindPairCount = totalOutStreams - 1;
			folder.L.I();
			for (int pairIndex = 0; pairIndex < bindPairCount; pairIndex++)
			{
				Rjk bindPair = new Rjk();
				bindPair.H = this.ReadCount();
				bindPair.f = this.ReadCount();
				folder.L.X(bindPair);
			}
			if (totalInStreams < bindPairCount)
			{
				this.ThrowFormatInvalid();
			}
			int packedStreamCount = totalInStreams - bindPairCount;
			folder.B.I();
			// With one packed stream its index is implied: the first in-stream that no bind pair
			// uses. Otherwise the indices are listed explicitly.
			if (packedStreamCount == 1)
			{
				for (int streamIndex = 0; streamIndex < totalInStreams; streamIndex++)
				{
					if (folder.h(streamIndex) < 0)
					{
						folder.B.X(streamIndex);
						break;
					}
				}
				if (folder.B.a() != 1)
				{
					this.ThrowFormatInvalid();
				}
			}
			else
			{
				for (int streamIndex = 0; streamIndex < packedStreamCount; streamIndex++)
				{
					folder.B.X(this.ReadCount());
				}
			}
		}

		private static void FillBits(RQH bits, int count, bool value)
		{
			bits.I();
			for (int index = 0; index < count; index++)
			{
				bits.X(value);
			}
		}

		/// <summary>
		/// Little-endian: bytes 34 12 give 0x1234.
		/// </summary>
		private static int ReadUInt16(byte[] data, int offset)
		{
			int result = 0;
			for (int index = 0; index < 2; index++)
			{
				int value = (int) data[offset + index];
				result |= (value & 255) << index * 8;
			}
			return result;
		}

		private static int ReadUInt32(byte[] data, int offset)
		{
			int result = 0;
			for (int index = 0; index < 4; index++)
			{
				int value = (int) data[offset + index];
				result |= (value & 255) << index * 8;
			}
			return result;
		}

		private static long ReadUInt64(byte[] data, int offset)
		{
			// Each half is masked as unsigned so a set high bit in the low half does not
			// sign-extend over the high half.
			return (long) (4294967295u & (uint) RjG.ReadUInt32(data, offset + 4)) << 32 | (long) (4294967295u & (uint) RjG.ReadUInt32(data, offset));
		}

		/// <summary>
		/// Like ReadDigests, but an external flag sits between the defined bits and the 8-byte
		/// values, so only the values can come from external data.
		/// </summary>
		private void ReadDefinedLongs(RQB external, RQY values, int count)
		{
			RQH defined = new RQH();
			this.ReadAllOrBits(count, defined);
			this.ReadExternal(external);
			for (int index = 0; index < count; index++)
			{
				long value = 0L;
				if (defined.p(index))
				{
					value = this.ReadInt64();
				}
				values.X(value);
			}
		}

		/// <summary>
		/// Bits are taken most significant first, one byte per eight: count 10 with bytes 0xA0 0x40
		/// gives 1,0,1,0,0,0,0,0 then 0,1.
		/// </summary>
		private void ReadBits(int count, RQH bits)
		{
			bits.I();
			int current = 0;
			int mask = 0;
			for (int index = 0; index < count; index++)
			{
				if (mask == 0)
				{
					current = this.ReadByte();
					mask = 128;
				}
				bits.X((current & mask) != 0);
				mask >>= 1;
			}
		}

		/// <summary>
		/// A nonzero first byte means all count entries are defined and no bit vector follows.
		/// </summary>
		private void ReadAllOrBits(int count, RQH bits)
		{
			if (this.ReadByte() == 0)
			{
				this.ReadBits(count, bits);
			}
			else
			{
				bits.I();
				for (int index = 0; index < count; index++)
				{
					bits.X(true);
				}
			}
		}

		/// <summary>
		/// Reads ids until the wanted one; each other id has one more byte consumed after it, and
		/// id 0 is invalid.
		/// </summary>
		private void SkipUntil(int propertyType)
		{
			while (true)
			{
				int current = this.ReadId();
				if (current == propertyType)
				{
					break;
				}
				if (current == 0)
				{
					this.ThrowFormatInvalid();
				}
				this.ReadByte();
			}
		}

		private void SkipData()
		{
		}

		private void SkipBytes(long count)
		{
			for (long index = 0L; index < count; index++)
			{
				this.ReadByte();
			}
		}

		/// <summary>
		/// Reads 2-byte little-endian code units until a zero unit, which is not included.
		/// </summary>
		private string ReadName()
		{
			RCU builder = new RCU();
			byte[] buffer = new byte[2];
			while (true)
			{
				this.ReadBytes(buffer, 0, 2);
				int character = RjG.ReadUInt16(buffer, 0);
				if (character == 0)
				{
					break;
				}
				builder.bO((char) character);
			}
			return builder.p();
		}

		/// <summary>
		/// Truncates the number to int.
		/// </summary>
		private int ReadId()
		{
			return (int) this.ReadNumber();
		}

		/// <summary>
		/// Rejects values that do not fit a non-negative int.
		/// </summary>
		private int ReadCount()
		{
			long count = this.ReadNumber();
			if (count < 0L || count > int.MaxValue)
			{
				this.ThrowFormatInvalid();
			}
			return (int) count;
		}

		/// <summary>
		/// Bytes left in headerBuffer while it is active, otherwise bytes left in the stream.
		/// </summary>
		private long AvailableBytes()
		{
			if (this.headerBuffer != null && this.headerBuffer.Length != 0)
			{
				int end = this.headerLength < this.headerBuffer.Length ? this.headerLength : this.headerBuffer.Length;
				return end - this.headerPosition;
			}
			try
			{
				return this.stream.W - this.stream.o();
			}
			catch (System.IO.IOException ex)
			{
				throw new RBi((Exception)ex);
			}
		}

		/// <summary>
		/// Variable-length number: each leading 1 bit of the first byte adds one little-endian
		/// byte, and the first byte's bits below its first 0 bit form the top part. Bytes 0x81 0x05
		/// give 5 + (1 &lt;&lt; 8) = 261; a first byte below 0x80 is the value itself, and 0xFF
		/// means eight full bytes follow.
		/// </summary>
		private long ReadNumber()
		{
			int first = this.ReadByte();
			int mask = 128;
			long result = 0L;
			for (int index = 0; index < 8; index++)
			{
				if ((first & mask) == 0)
				{
					long high = (long) first & (long) (mask - 1);
					result += high << index * 8;
					break;
				}
				result |= (long) this.ReadByte() << 8 * index;
				mask >>= 1;
			}
			return result;
		}

		private int ReadInt32()
		{
			byte[] buffer = new byte[4];
			this.ReadBytes(buffer, 0, 4);
			return RjG.ReadUInt32(buffer, 0);
		}

		private long ReadInt64()
		{
			byte[] buffer = new byte[8];
			this.ReadBytes(buffer, 0, 8);
			return RjG.ReadUInt64(buffer, 0);
		}

		/// <summary>
		/// Stops at the end of buffer and returns how many bytes were stored; bytes past that point
		/// are not read.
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
				buffer[position] = (byte) this.ReadByte();
				++read;
			}
			return read;
		}

		/// <summary>
		/// Serves headerBuffer first; reaching its length or headerLength drops it, so the next
		/// call reads from the stream.
		/// </summary>
		private int ReadByte()
		{
			if (this.headerBuffer != null && this.headerBuffer.Length != 0)
			{
				byte value = this.headerBuffer[this.headerPosition];
				++this.headerPosition;
				if (this.headerPosition >= this.headerBuffer.Length || this.headerPosition >= this.headerLength)
				{
					this.headerBuffer = null;
					this.headerPosition = 0;
					this.headerLength = 0;
				}
				return value & 255;
			}
			try
			{
				return this.stream.X() & 255;
			}
			catch (System.IO.IOException ex)
			{
				throw new RBi((Exception)ex);
			}
		}
	}
}
