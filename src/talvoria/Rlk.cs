/*
 * Reads, writes, appends to and deletes from tar archives, optionally wrapped in gzip or bzip2.
 * Reading goes through ReadEntries: compressed input is first expanded to a temporary file by
 * DecompressToTemp, then 512-byte headers are walked with ReadHeader and NextHeaderPosition, and
 * the parsed Rlm entries are kept in kqo and mirrored as RlV items in base.G at the same index.
 * Writing goes through kC, which wraps the output in Rlz or RDR when compression is on and calls
 * WriteEntry for each selected item; WriteEntry uses BuildHeader and pads the data to a 512-byte
 * boundary. The fields closePending, readerClosed and archiveTime coordinate kW, kt and p, so an
 * archive that has not changed is not parsed again. Rlx and Rlf forward decompression progress
 * back to ul and VZ.
 */
using System;
using System.Collections;
#pragma warning disable RECS0016
#pragma warning disable RECS0018
#pragma warning disable RCS1163
#pragma warning disable CS0109

namespace talvoria
{
	/// <summary>
	/// Adds no members; each constructor passes its arguments unchanged to RDP.
	/// </summary>
	internal sealed class RlV : RDP
	{
		public RlV()
		{
		}

		public RlV(string value) : base(value)
		{
		}

		public RlV(string value, string type) : base(value, type)
		{
		}

		public RlV(string value, RCD stream) : base(value, stream)
		{
		}
	}

	internal class Rlk : RDV, RAT, RAV, RAR
	{
		public const int kql = 0;

		public const int i = 1;

		private const int DigitZero = 48;

		private const int DigitSeven = 55;

		private const int Space = 32;

		private const int BlockLength = 512;

		private const int HeaderLength = 512;

		/// <summary>
		/// The tar name field is 100 bytes, so 99 leaves room for the terminating zero byte that
		/// ReadName looks for.
		/// </summary>
		private const int MaxNameLength = 99;

		/// <summary>
		/// Byte offsets of the standard tar header fields; the link name follows the type flag at
		/// 157.
		/// </summary>
		private const int ModeOffset = 100;

		private const int SizeOffset = 124;

		private const int TimeOffset = 136;

		private const int ChecksumOffset = 148;

		private const int TypeFlagOffset = 156;

		private const int SizeLength = 12;

		private const int TimeLength = 12;

		private const int ChecksumLength = 8;

		internal RQA H;

		/// <summary>
		/// Rlm entries in archive order, filled by ReadEntries; index i matches item i in base.G,
		/// which ir and Tj rely on.
		/// </summary>
		internal RCi kqo;

		private bool useGzip;

		private bool useBzip2;

		/// <summary>
		/// Set by kW when compression is on, so kt and ArchiveChanged keep the decompressed
		/// temporary file instead of reopening or re-reading.
		/// </summary>
		private bool closePending;

		private bool readerClosed;

		private bool setPermissions;

		/// <summary>
		/// Value of RBz(base.P).v() recorded by kW; kt and ArchiveChanged compare it with the
		/// current value to decide whether entries must be read again, and p resets it to 0.
		/// </summary>
		private long archiveTime;

		private int bzip2BlockSize = 9;

		/// <summary>
		/// Path of the temporary file holding decompressed tar data, set by DecompressToTemp.
		/// </summary>
		internal string W = "";

		private string tempPath = "";

		/// <summary>
		/// 1024 zero bytes is two empty 512-byte blocks, the usual tar end-of-archive marker; kC
		/// writes it after the last entry and the appending method o writes it after the new data.
		/// </summary>
		private int extraNullBytes = 1024;

		/// <summary>
		/// When 0, ir passes true as the last argument when reporting a symlink entry.
		/// </summary>
		private int symlinkAction;

		/// <summary>
		/// RBi caught inside VZ or ul while decompression runs; DecompressToTemp rethrows it once
		/// the decompressor has returned.
		/// </summary>
		internal RBi kqu;

		internal RDO kqv;

		internal RDx kqw;

		/// <summary>
		/// Files made by CreateTempFile; kt(bool) calls q on each and then empties the list.
		/// </summary>
		private ArrayList tempFiles = new ArrayList();

		public Rlk(object iwParam, object input) : base(input)
		{
			// kop is assigned only when iwParam is an RAY; otherwise it keeps whatever value the
			// base gives it.
			if (iwParam is RAY)
			{
				kop = (RAY) iwParam;
			}

			u = true;
			symlinkAction = 0;
		}

		/// <summary>
		/// Exceptions from iy are swallowed so that the temporary files below are still processed.
		/// </summary>
		public override void kt(bool value)
		{
			try
			{
				iy("");
			}
			catch (Exception)
			{
			}

			foreach (var cs in tempFiles)
			{
				((RBz)(cs)).q();
			}

			// Clearing the list keeps a later call from calling q on the same files again.
			tempFiles.Clear();
		}

		public void Qd(byte[] bytes, int offset, int len)
		{
			J(bytes, len, base.P, y);
		}

		/// <summary>
		/// A zero byte in the first position yields an empty name, which ReadHeader treats as an
		/// empty block.
		/// </summary>
		private string ReadName()
		{
			var sb = new RBV();
			int b;
			while ((b = H.X()) > 0)
			{
				sb.p((byte) (b & 0xFF));
			}

			// -1 means input ended before a terminating zero byte.
			if (b == -1)
			{
				throw new System.IO.IOException("Expected null character not found.");
			}

			return DecodeName(sb.h());
		}

		/// <summary>
		/// Spaces and zero bytes are skipped rather than ending the number. Example: "0000644"
		/// followed by a zero byte gives ((6*8)+4)*8+4 = 420.
		/// </summary>
		private long ReadOctal(long nLinePos, long nOffset, int nCount)
		{
			long val = 0;
			long pos = nLinePos + nOffset;
			H.q(pos);
			for (var i = 0; i < nCount; i++)
			{
				var ch = (byte)H.X();
				if (ch >= 48 && ch <= 55)
				{
					val = val*8 + (ch - 48);
				}
				else if (ch != 32 && ch != 0)
				{
					throw new RBi(103,
						"A numeric field in the header contains non-numeric data. The file entry starts at pos:" +
						nLinePos + ", off=" + nOffset);
				}
			}

			return val;
		}

		/// <summary>
		/// Builds digits from least significant. Example: 420 gives remainder digit 4 (rem 52),
		/// then 4 (rem 6), then 6, so "644".
		/// </summary>
		private string ToOctal(long n)
		{
			if (n == 0)
			{
				return "0";
			}

			var s = "";
			for (long rem; n != 0; n = rem)
			{
				rem = n/8;
				s = (n - rem*8) + s;
			}

			return s;
		}

		/// <summary>
		/// Rounds header plus data up to the next 512-byte boundary. Example: header at 0 with 1000
		/// data bytes gives 1512, remainder 488, so the next header is at 1536. Returns -1 when
		/// that position is not below H.W.
		/// </summary>
		private long NextHeaderPosition(long headerPos, long dataSize)
		{
			const int nTarLineLen = 512;
			long pos = headerPos + nTarLineLen + dataSize;
			var rem = pos%nTarLineLen;
			long np;
			if (rem == 0)
			{
				np = pos;
			}
			else
			{
				np = (pos) + (nTarLineLen - rem);
			}

			if (np >= H.W)
			{
				return -1;
			}

			return np;
		}

		/// <summary>
		/// For length 8 the result is five spaces, '0', a space, then a zero byte; used for the uid
		/// and gid fields.
		/// </summary>
		private byte[] EmptyIdField(int length)
		{
			var b = new byte[length];
			for (var i = 0; i < length; i++)
			{
				b[i] = 32;
			}

			b[length - 3] = 48;
			b[length - 1] = 0;
			return b;
		}

		/// <summary>
		/// Digits are right-aligned in the first length-1 bytes and the last byte stays a space.
		/// Example: 420 in 12 bytes puts "644" at bytes 8 to 10. At most 11 digits fit, so values
		/// from 8589934592 (8^11) upward throw.
		/// </summary>
		private byte[] OctalField(long value, int length)
		{
			var b = new byte[length];
			for (var i = 0; i < length - 1; i++)
			{
				b[i] = 32;
			}

			b[length - 1] = 32;
			var s = ToOctal(value);
			if (s.Length > length - 1)
			{
				throw new System.IO.IOException("Value too large");
			}

			RBH.Y(RHz.Hf(s), 0, b, length - 1 - s.Length, s.Length);
			return b;
		}

		/// <summary>
		/// Six octal digits end at byte 5, followed by a zero byte and a space. Six digits hold up
		/// to 262143, above the largest possible sum of 512 bytes of 255 (130560).
		/// </summary>
		private byte[] ChecksumField(long v)
		{
			var b = new byte[8];
			for (var i = 0; i < 8; i++)
			{
				b[i] = 32;
			}

			b[6] = 0;
			var s = ToOctal(v);
			if (s.Length > 6)
			{
				throw new System.IO.IOException("Checksum too large");
			}

			RBH.Y(RHz.Hf(s), 0, b, 6 - s.Length, s.Length);
			return b;
		}

		/// <summary>
		/// BuildHeader calls this while bytes 148 to 155 are still zero, but the tar checksum
		/// counts that field as eight spaces; 8*32 = 256 is added to make up the difference.
		/// </summary>
		internal long o(byte[] header)
		{
			long v = 0;
			for (var i = 0; i < header.Length; i++)
			{
				v += header[i];
			}

			return v + (256);
		}

		/// <summary>
		/// GNU base-256 form: byte 0 is 0x80, bytes 1 to 3 are zero, and bytes 4 to 11 hold the
		/// value big-endian. Example: 8589934592 (2^33) sets byte 7 to 2 and leaves all others
		/// zero.
		/// </summary>
		private byte[] BinaryNumberField(long value)
		{
			var b = new byte[12];
			b[0] = 128;
			b[1] = b[2] = b[3] = 0;

			for (var i = 0; i < 8; i++)
			{
				b[11 - i] = (byte) (value & 0xFF);
				value >>= 8;
			}

			return b;
		}

		/// <summary>
		/// DecodeName makes the same choice on base.x, so names read back with the same setting
		/// that wrote them.
		/// </summary>
		private byte[] EncodeName(string v)
		{
			if (!RHz.Lx(base.x))
			{
				return RHz.Id(v, base.x);
			}

			return RHz.Hf(v);
		}

		private byte[] BuildHeader(Rlm entry)
		{
			var hdr = new byte[512];
			for (var i = 0; i < 512; i++)
			{
				hdr[i] = 0;
			}

			var temp = EncodeName(entry.e);
			if (temp.Length > MaxNameLength)
			{
				this.e(103, "Compressed name of file is too long for tar header.");
			}

			RBH.Y(temp, 0, hdr, 0, temp.Length);

			RBH.Y(entry.k, 0, hdr, ModeOffset, 8);
			RBH.Y(EmptyIdField(8), 0, hdr, 108, 8);
			RBH.Y(EmptyIdField(8), 0, hdr, 116, 8);

			// 8589934592 is 8^11, the first size that no longer fits the 11 octal digits of
			// OctalField, so larger sizes use the base-256 form.
			if (entry.N >= 8589934592L)
			{
				RBH.Y(BinaryNumberField(entry.N), 0, hdr, 124, 12);
			}
			else
			{
				RBH.Y(OctalField(entry.N, 12), 0, hdr, 124, 12);
			}

			// entry.t holds milliseconds while the header stores seconds; ReadEntries multiplies
			// by 1000 again.
			var ct = entry.t/1000L;
			if (ct >= 8589934592L)
			{
				RBH.Y(BinaryNumberField(ct), 0, hdr, TimeOffset, 12);
			}
			else
			{
				RBH.Y(OctalField(ct, 12), 0, hdr, TimeOffset, 12);
			}

			// Type flags: '2' (50) symlink, '1' (49) hard link, '5' (53) directory. A symlink
			// target takes precedence when both link names are set; a regular file keeps the zero
			// flag.
			if ((entry.x.Equals("") == false))
			{
				hdr[TypeFlagOffset] = 50;
				temp = EncodeName(entry.x);
				if (temp.Length > MaxNameLength)
				{
					this.e(103, "SymLink name of file is too long for tar header.");
				}

				RBH.Y(temp, 0, hdr, 157, temp.Length);
			}
			else if ((entry.H.Equals("") == false))
			{
				hdr[TypeFlagOffset] = 49;
				temp = EncodeName(entry.H);
				if (temp.Length > MaxNameLength)
				{
					this.e(103, "HardLink name of file is too long for tar header.");
				}

				RBH.Y(temp, 0, hdr, 157, temp.Length);
			}
			else if (entry.u)
			{
				hdr[TypeFlagOffset] = 53;
			}

			// The checksum is computed last, after every other field has been written.
			var nCheck = o(hdr);
			RBH.Y(ChecksumField(nCheck), 0, hdr, 148, 8);
			return hdr;
		}

		public RCi B()
		{
			return base.G;
		}

		/// <summary>
		/// With compression only closePending is set, leaving the temporary data open. For a file
		/// archive (Q null), H.B is called and archiveTime is recorded for later change checks.
		/// </summary>
		protected internal override void kW()
		{
			if (useGzip || useBzip2)
			{
				closePending = true;
				return;
			}

			if (Q == null)
			{
				H.B();
				readerClosed = true;
				archiveTime = new RBz(base.P).v();
			}
		}

		/// <summary>
		/// Skips the H.B call when kW has already done it and nothing is pending. Resetting
		/// archiveTime to 0 makes the next kt or ArchiveChanged comparison differ unless v()
		/// returns 0.
		/// </summary>
		protected internal void p()
		{
			if (readerClosed && (closePending == false))
			{
				readerClosed = false;
			}
			else
			{
				H.B();
				closePending = false;
			}

			archiveTime = 0;
		}

		/// <summary>
		/// Nothing is done while closePending is set, since H was left open by kW. Otherwise H is
		/// rebuilt from W or base.P and entries are re-read when kon is not 1 and the archive value
		/// differs from archiveTime; on IOException H.B is called before the exception propagates.
		/// </summary>
		protected internal override void kt()
		{
			readerClosed = false;
			if (closePending)
			{
				return;
			}

			if ((useGzip == false) && (useBzip2 == false) && (Q != null))
			{
				H.q(0);
			}
			else
			{
				var value = new RBz((useGzip || useBzip2) ? W : base.P);
				H = new RQA(value, "r");
				if ((kon != 1) && (archiveTime != value.v()))
				{
					try
					{
						ReadEntries();
					}
					catch (System.IO.IOException)
					{
						H.B();
						throw;
					}
				}
			}
		}

		public void a(RCD arg)
		{
			Q = arg;
		}

		public void p(RCD arg)
		{
			base.E = arg;
		}

		/// <summary>
		/// While closePending is set the decompressed temporary data is still in use, so the
		/// archive counts as unchanged.
		/// </summary>
		private bool ArchiveChanged()
		{
			if (closePending)
			{
				return false;
			}

			return !(archiveTime == new RBz(base.P).v());
		}

		public bool T()
		{
			return useGzip;
		}

		/// <summary>
		/// Like TT and Tc, this calls e with code 125 when the component is busy, before storing
		/// the value.
		/// </summary>
		public void TE(bool value)
		{
			if (((RDf) this).T())
			{
				this.e(125, "Component is busy.");
			}

			useGzip = value;
		}

		public bool h()
		{
			return useBzip2;
		}

		public void TT(bool value)
		{
			if (((RDf) this).T())
			{
				this.e(125, "Component is busy.");
			}

			useBzip2 = value;
		}

		public int v()
		{
			return bzip2BlockSize;
		}

		public void Tc(int value)
		{
			if (((RDf) this).T())
			{
				this.e(125, "Component is busy.");
			}

			bzip2BlockSize = value;
		}

		public bool w()
		{
			return setPermissions;
		}

		/// <summary>
		/// Only false can be stored; true raises RBi 131.
		/// </summary>
		public void Tb(bool value)
		{
			if (value)
			{
				throw new RBi(131, "Tar permissions not supported in .NET.");
			}

			setPermissions = value;
		}

		/// <summary>
		/// Link items get a header with size 0 and no data. Other items are offered to K and B
		/// first, then written as header, data and zero padding to the next 512-byte boundary, to
		/// stm and, for uncompressed output, to J.
		/// </summary>
		private void WriteEntry(int index, RCD stm)
		{
			var item = ((RlV) base.G.v(index));
			var sInputFile = item.DN();

			var entry = new Rlm();
			entry.e = sB(item.w());
			if ((!item.DE().Equals("")) || (!item.DP().Equals("")))
			{
				/* Symlink or hard link */
				entry.N = 0;
				entry.t = RBH.B();
				entry.x = item.DE();
				entry.H = item.DP();
				var buff = BuildHeader(entry);
				if (stm != null)
				{
					((RCD) stm).PC(buff);
				}

				if (kou)
				{
					J(buff, buff.Length, base.P, y);
				}

				return;
			}

			// K's result is wrapped in a one-element array that is handed to B and then checked;
			// true skips the item.
			var abort = new bool[] {K(sInputFile, index)};
			B(index, abort);
			if (abort[0])
			{
				return;
			}

			var F = new RBz(sInputFile);

			// A stream from DG takes precedence over the file on disk for the size and the time.
			RCD inputStm = ((RlV) base.G.v(index)).DG();
			var sCAttrs = ((RlV) base.G.v(index)).Dm();
			if (sCAttrs != null)
			{
				entry.k = sCAttrs;
			}

			// When F.bp() is true the entry is written with size 0 and u set, which gives
			// BuildHeader's directory flag '5'.
			if ((F.bp() == true))
			{
				entry.N = 0;
				entry.s();
				entry.u = true;
				entry.t = F.v();
			}
			else
			{
				if (inputStm != null)
				{
					entry.N = inputStm.tS();
					entry.t = RBB.D(((RlV) item).a());
				}
				else
				{
					entry.N = F.t;
					entry.t = F.v();
				}
			}

			// Negative times are clamped to 0 so the time field receives an ordinary octal value.
			if (entry.t < 0)
			{
				entry.t = 0;
			}

			((RlV) item).J(entry.N);
			((RlV) item).uw(entry.N);

			// Checked only when there is no input stream, after the size and time have been taken.
			if ((inputStm == null) && (F.w() == false))
			{
				throw new RBi(111, "File not found: " + sInputFile);
			}

			var nextLines = BuildHeader(entry);

			if (stm != null)
			{
				((RCD) stm).PC(nextLines);
			}

			if (useGzip == false && useBzip2 == false)
			{
				if (kou)
				{
					J(nextLines, nextLines.Length, base.P, y);
				}
			}

			if ((F.bp() == true))
			{
				return;
			}

			var buffer = new byte[RDf.f];
			var bytes = 0;
			if (inputStm == null)
			{
				inputStm = new RCH(sInputFile);
			}

			var written = 0;
			// The loop ends when EF returns -1 or when l is set; y accumulates bytes read for
			// progress reporting.
			while ((((bytes = inputStm.EF(buffer, 0, RDf.f)) != -1)) && (((RDf) this).l == false))
			{
				y += bytes;
				if (!kou)
				{
					J((byte[]) null, 0, base.P, y);
				}
				else if ((useGzip || useBzip2) == false)
				{
					J(buffer, bytes, base.P, y);
				}

				if (stm != null)
				{
					((RCD) stm).EN(buffer, 0, bytes);
				}

				written = (512 - ((written + bytes)%512));

				kk(0);
			}

			inputStm.tG();

			// A value of 512 means the data already ends on a boundary, so no padding is written.
			var pad = ((written == 512) ? 0 : written);

			var pa = new byte[pad];
			for (var j = 0; j < pad; j++)
			{
				pa[j] = 0;
			}

			if (stm != null)
			{
				((RCD) stm).PC(pa);
			}

			if (useGzip == false && (useBzip2 == false))
			{
				if (kou)
				{
					J(pa, pad, base.P, y);
				}
			}

			sL(index);
		}

		/// <summary>
		/// Examples: "" gives "temp.tar"; "a.tar.gz" gives "a.tar"; "a.tgz" gives "a.tar"; "a.gz"
		/// gives "a.gz.temp.tar". kC passes the result to the Rlz it creates for gzip output.
		/// </summary>
		private string GetTarName(string archivePath)
		{
			if (archivePath.Equals(""))
			{
				return "temp.tar";
			}

			archivePath = sV(archivePath);
			if (archivePath.EndsWith(".tar.gz", StringComparison.Ordinal))
			{
				return RHz.Nv(archivePath, 0, archivePath.Length - 3);
			}

			if (archivePath.EndsWith(".tgz", StringComparison.Ordinal))
			{
				return RHz.Nv(archivePath, 0, archivePath.Length - 4) + ".tar";
			}

			return archivePath + ".temp.tar";
		}

		/// <summary>
		/// Rewrites the archive into a temporary file, leaving out entries whose names match
		/// ACollToRemove and not koe, then puts the temporary file in place at base.P and reads
		/// entries again. Compressed archives are refused.
		/// </summary>
		public void Tj(string ACollToRemove)
		{
			if (((RDf) this).T())
			{
				this.e(125, "Component is busy.");
			}

			if (useGzip)
			{
				this.e(122, ".tar.gz files cannot be deleted from.");
			}

			if (useBzip2)
			{
				this.e(122, ".bz2 files cannot be deleted from.");
			}

			try
			{
				((RDf) this).l = false;
				kF();
				kt();

				kon = 2;
				var tempDir = RBz.c("ipwz", "tmp");
				var tempFile = new RCB(tempDir);
				H.q(0);

				var bytes = new byte[1024];
				for (var i = 0; i < base.G.T(); i++)
				{
					var bytesToCopy = 0L;
					// Each span runs from one entry's data offset to the next one's, which,
					// reading from position 0, covers the current entry's header, data and
					// padding. Example: headers at 0 and 1536 give kqk 512 and 2048, a span of
					// 1536. The last span runs to H.W.
					if (i == kqo.T() - 1)
					{
						bytesToCopy = (H.W - ((Rlm) kqo.s(i)).kqk + 512);
					}
					else
					{
						bytesToCopy = (((Rlm) kqo.s(i + 1)).kqk - ((Rlm) kqo.s(i)).kqk);
					}

					var item = ((RlV) base.G.v(i));
					var s = item.w();
					// For a removed entry its span is passed to H.e and nothing goes to the
					// temporary file.
					if ((I(s, ACollToRemove, false) && (I(s, koe, false) == false)))
					{
						H.e((int) bytesToCopy);
					}
					else
					{
						var remaining = (int) bytesToCopy;
						while ((remaining > 0) && (((RDf) this).l == false))
						{
							var bytesRead = ((remaining < 1024) ? remaining : 1024);
							H.a(bytes, 0, bytesRead);
							tempFile.EN(bytes, 0, bytesRead);
							remaining -= bytesRead;
							kk(0);
						}

						// On cancel the partial temporary file is closed, q is called on it and
						// kon returns to 1, leaving base.P as it was.
						if (((RDf) this).l)
						{
							tempFile.tG();
							tempDir.q();
							((RDf) this).l = false;
							kon = 1;
							return;
						}
					}
				}

				tempFile.tG();
				p();
				new RBz(base.P).q();

				tempDir.n(new RBz(base.P));
				H = new RQA(base.P, "r");
				kon = 1;
				kF();
			}
			catch (System.IO.IOException ex)
			{
				T(ex);
			}
		}

		/// <summary>
		/// Appends one file. The archive is read first if needed, the new header goes on the
		/// 512-byte boundary after the last nonzero byte, and the data is followed by padding plus
		/// extraNullBytes zeros.
		/// </summary>
		public void o(string sInputFile, string sStoredFilename)
		{
			if (((RDf) this).T())
			{
				this.e(125, "Component is busy.");
			}

			if (useGzip)
			{
				this.e(121, ".tar.gz files cannot be appended to.");
			}

			if (useBzip2)
			{
				this.e(121, ".bz2 files cannot be appended to.");
			}

			((RDf) this).l = false;
			try
			{
				y = 0;
				((RDf) this).U = new RBz(sInputFile).t;
				if ((kon != 1) || ArchiveChanged())
				{
					kF();
				}

				kon = 2;
				H = new RQA(base.P, "rw");

				{
					var entry = new Rlm();
					entry.e = sStoredFilename;

					var F = new RBz(sInputFile);
					entry.t = F.v();
					if (entry.t < 0)
					{
						entry.t = 0;
					}

					if (iR(sInputFile))
					{
						entry.N = 0;
					}
					else
					{
						entry.N = F.t;
					}

					if (new RBz(sInputFile).w() == false)
					{
						throw new RBi(111, "File not found: " + sInputFile);
					}

					var nextLines = BuildHeader(entry);

					var curPos = H.W;
					// Scans backward from the end for the last nonzero byte, so the old trailing
					// zero blocks get overwritten.
					while (curPos-- >= 0)
					{
						H.q(curPos);
						if (H.h() != 0)
						{
							break;
						}
					}

					// Example: a last nonzero byte at 1300 gives (1300/512 + 1)*512 = 1536.
					curPos = (curPos/512 + 1)*512;
					H.B(curPos);
					H.q(curPos);
					H.v(nextLines);

					if (kou)
					{
						J(nextLines, nextLines.Length, base.P, y);
					}

					if (iR(sInputFile))
					{
						return;
					}

					var inputFile = new RCH(sInputFile);
					var buffer = new byte[RDf.f];
					var bytes = 0;
					while ((((bytes = inputFile.EF(buffer, 0, RDf.f)) != -1)) && (((RDf) this).l == false))
					{
						y += bytes;
						if (kou)
						{
							J(buffer, bytes, base.P, y);
						}
						else
						{
							J((byte[]) null, 0, base.P, y);
						}

						H.e(buffer, 0, bytes);

						kk(0);
					}

					inputFile.tG();

					// On cancel H.B receives the boundary where the new header began.
					if (((RDf) this).l)
					{
						H.B(curPos);
						p();
						kon = 0;
						return;
					}


					// Example: a 1000-byte file gives 1000 % 512 = 488, so 24 padding bytes bring
					// it to 1024.
					var pad = (512 - (int) (F.t%512));

					if (pad == 512)
					{
						pad = 0;
					}

					var pa = new byte[pad + extraNullBytes];
					for (var i = 0; i < (pad + extraNullBytes); i++)
					{
						pa[i] = 0;
					}

					H.v(pa);
					if (kou)
					{
						J(pa, pad, base.P, y);
					}

					p();
					kon = 0;
					kF();
					return;
				}
			}
			catch (System.IO.IOException ex)
			{
				T(ex);
				return;
			}
			finally
			{
				// Any state other than 1 ends as 0, whether the method returned, failed or was
				// cancelled.
				if (kon != 1)
				{
					kon = 0;
				}
			}
		}

		/// <summary>
		/// Builds a new archive from the items in base.G whose flag in base.l is set, stopping
		/// early when l becomes true.
		/// </summary>
		public override void kC()
		{
			if (((RDf) this).T())
			{
				this.e(125, "Component is busy.");
			}

			RCD stm = null;
			try
			{
				if (!kl())
				{
					return;
				}

				kon = 2;

				RCD savedStm;
				// A caller-supplied base.E takes precedence; with no base.E and an empty base.P
				// there is no output stream, and data reaches only J.
				if (base.E != null)
				{
					savedStm = base.E;
				}
				else
				{
					savedStm = ((base.P.Equals("")) ? null : new RCB(base.P));
				}

				if (useGzip)
				{
					stm = new Rlz(savedStm, base.x, (kou ? this : null));
					((Rlz) stm).B(GetTarName(base.P));
					((Rlz) stm).D(c());
					((Rlz) stm).q(base.E == null || base.o);
				}
				else if (useBzip2)
				{
					stm = new RDR(savedStm, bzip2BlockSize, (kou ? this : null));
					((RDR) stm).q(base.E == null || base.o);
				}
				else
				{
					stm = savedStm;
				}

				for (int i = 0; (i < base.G.T()) && (!((RDf) this).l); i++)
				{
					if (base.l[i])
					{
						WriteEntry(i, stm);
					}
				}

				if (extraNullBytes > 0)
				{
					var endpad = new byte[extraNullBytes];

					for (var i = 0; i < extraNullBytes; i++)
					{
						endpad[i] = 0;
					}

					if (stm != null)
					{
						((RCD) stm).EN(endpad, 0, extraNullBytes);
					}

					if (useGzip == false && useBzip2 == false)
					{
						if (kou)
						{
							J(endpad, extraNullBytes, Jd(), y);
						}
					}
				}

				// The stream is closed when compression is on, when it was opened here, or when
				// base.o is set; otherwise a caller-supplied base.E stays open.
				if (useGzip || useBzip2 || base.E == null || base.o)
				{
					if (stm != null)
					{
						((RCD) stm).tG();
					}
				}
			}
			catch (Exception ex)
			{
				try
				{
					if (useGzip || useBzip2 || base.E == null || base.o)
					{
						if (stm != null)
						{
							((RCD) stm).tG();
						}
					}
				}
				catch (Exception)
				{
				}

				T(ex);
			}
			finally
			{
				kon = 0;
			}

			// After a cancel, q is called on RBz(base.P) with errors ignored, and ky is called.
			if (((RDf) this).l)
			{
				try
				{
					new RBz(base.P).q();
				}
				catch (Exception)
				{
				}

				ky();
			}
		}

		/// <summary>
		/// Called through Rlf during gzip decompression. An RBi from kk is stored in kqu rather
		/// than thrown through the decompressor; DecompressToTemp rethrows it.
		/// </summary>
		public void VZ(long bytes_so_far, int percent_done)
		{
			if ((kop != null))
			{
				kop.CP(null, "", bytes_so_far, percent_done);
			}

			try
			{
				kk(0);
			}
			catch (RBi ex)
			{
				kqu = ex;
			}
		}

		/// <summary>
		/// Same as VZ, but called through Rlx during bzip2 decompression.
		/// </summary>
		public void ul(long bytes_so_far, int percent_done)
		{
			if ((kop != null))
			{
				kop.CP(null, "", bytes_so_far, percent_done);
			}

			try
			{
				kk(0);
			}
			catch (RBi ex)
			{
				kqu = ex;
			}
		}

		/// <summary>
		/// When RHz.Lx(z()) is false the file is made in the tempPath directory. Every file is
		/// recorded for kt(bool).
		/// </summary>
		private RBz CreateTempFile(string prefix, string suffix)
		{
			RBz file = null;
			if (RHz.Lx((this.z())))
			{
				file = RBz.c(prefix, suffix);
			}
			else
			{
				var dir = new RBz(this.z());
				file = RBz.s(prefix, suffix, dir);
			}

			tempFiles.Add(file);
			return file;
		}

		protected internal override void kN()
		{
			base.G.Add(new RlV());
		}

		/// <summary>
		/// Decompresses Q, or the file at base.P, into a new temporary file whose path goes to W.
		/// </summary>
		private void DecompressToTemp()
		{
			RBz tempFile = CreateTempFile("tmp", ".tmp");

			W = tempFile.bb();

			// Cleared first so that only an error from this run is rethrown at the end.
			kqu = null;

			RCD source = Q;
			if (source == null)
			{
				source = new RCH(base.P);
			}

			if (useGzip)
			{
				var enumHandler = new Rlf(this);
				// kqv and kqw are held only while decompression runs, so kE can forward to the
				// active one.
				kqv = new RDO(enumHandler, this);
				kqv.p(source);
				kqv.TT();
				kqv.s(W);
				kqv.TE();
				kqv.iy("");
				kqv = null;
			}
			else if (useBzip2)
			{
				var enumHandler1 = new Rlx(this);
				kqw = new RDx(enumHandler1, this);
				kqw.f(source);
				kqw.h();
				kqw.c(W);
				kqw.p();
				kqw.iy("");
				kqw = null;
			}

			if (kqu != null)
			{
				throw kqu;
			}
		}

		public void TY(byte[] value)
		{
			if (((RDf) this).T())
			{
				this.e(125, "Component is busy.");
			}

			try
			{
				base.T();
				((RDf) this).v();
				n(value);
				base.P = "";
			}
			catch (System.IO.IOException ex)
			{
				T(ex);
			}
		}

		/// <summary>
		/// Forwards kE to a decompressor still running inside DecompressToTemp.
		/// </summary>
		public override void kE()
		{
			base.kE();

			if (kqv != null)
			{
				kqv.kE();
			}

			if (kqw != null)
			{
				kqw.kE();
			}
		}

		/// <summary>
		/// Opens H on the decompressed temporary file, on stream Q, or on the file at base.P,
		/// parses every header into kqo, then rebuilds base.G with one RlV per entry.
		/// </summary>
		private void ReadEntries()
		{
			long curPos = 0;
			string savedLongFilename = null;

			if (useGzip || useBzip2)
			{
				DecompressToTemp();
				if (((RDf) this).l)
				{
					return;
				}

				H = new RQA(W, "r");
			}
			else if (Q != null)
			{
				H = new RQA(Q);
			}
			else
			{
				H = new RQA(base.P, "r");
			}

			kqo = new RCi();

			// An empty source skips the loop and leaves both lists empty.
			if (H.W == 0)
			{
				curPos = -1;
			}

			while (curPos != -1)
			{
				Rlm entry = null;

				try
				{
					entry = ReadHeader(curPos);
				}
				catch (RBi ex)
				{
					// RBi header errors are reported through B with the count of entries read so
					// far, not thrown.
					B(ex.T(), ex.U(), kqo.T(), "");
				}

				// A failed or empty block is followed by one more try at the next 512-byte block;
				// two in a row end the scan, matching tar's two zero end blocks.
				if (entry == null)
				{
					curPos = NextHeaderPosition(curPos, 0);
					if (curPos != -1)
					{
						try
						{
							entry = ReadHeader(curPos);
						}
						catch (RBi ex)
						{
							B(ex.T(), ex.U(), kqo.T(), "");
						}
					}
				}

				if (entry == null)
				{
					break;
				}

				// A GNU 'L' entry is not listed; its name, taken from its data, replaces the name
				// of the following entry.
				if (entry.O)
				{
					savedLongFilename = entry.e;
				}
				else
				{
					if (!RHz.Lx(savedLongFilename))
					{
						entry.e = savedLongFilename;
						savedLongFilename = null;
					}

					kqo.Add(entry);
				}

				curPos = NextHeaderPosition(curPos, entry.N);
			}

			base.G.Clear();

			for (var i = 0; i < kqo.T(); i++)
			{
				var entry = ((Rlm) kqo.v(i));

				base.G.Add(new RlV());

				((RlV) base.G.v(i)).o(RBB.B(entry.t*1000));
				((RlV) base.G.v(i)).M(sB(entry.e));
				((RlV) base.G.v(i)).ue(ss(entry.e));
				((RlV) base.G.v(i)).J(entry.N);
				((RlV) base.G.v(i)).uw(((RlV) base.G.v(i)).s());
				((RlV) base.G.v(i)).D(0);

				(((RlV) base.G.v(i))).uJ(entry.k);
				(((RlV) base.G.v(i))).Ne(entry.x);
				(((RlV) base.G.v(i))).uD(entry.H);
			}
		}

		/// <summary>
		/// Recognises the four leading bytes 0x80, 0, 0, 0 that BinaryNumberField writes; any other
		/// start is parsed as octal.
		/// </summary>
		private bool IsBinaryNumber(long j)
		{
			var f = false;

			H.q(j);
			if ((H.X() == 128))
			{
				if ((H.X() == 0) && (H.X() == 0) && (H.X() == 0))
				{
					f = true;
				}
			}

			if (f)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reads eight bytes big-endian. ReadHeader starts 4 bytes into the field (128 = 124 + 4,
		/// 140 = 136 + 4), past the marker bytes.
		/// </summary>
		private long ReadBinaryNumber(long j)
		{
			H.q(j);
			long v = 0;
			for (var i = 0; i < 8; i++)
			{
				v <<= 8;
				v |= H.X();
			}

			return v;
		}

		private string DecodeName(byte[] v)
		{
			if (!RHz.Lx(base.x))
			{
				return RHz.IN(v, base.x);
			}

			return RHz.HB(v);
		}

		/// <summary>
		/// kqk is the data offset, 512 bytes after the header. An empty name returns null, which
		/// ReadEntries treats as an empty block.
		/// </summary>
		private Rlm ReadHeader(long nFirstPos)
		{
			H.q(nFirstPos);
			var entry = new Rlm();
			entry.kqk = nFirstPos + 512;

			entry.e = ReadName();
			if (entry.e.Equals("") == true)
			{
				return null;
			}

			if (IsBinaryNumber(nFirstPos + 124))
			{
				entry.N = ReadBinaryNumber((nFirstPos) + 128);
			}
			else
			{
				entry.N = ReadOctal(nFirstPos, 124, 12);
			}

			if (IsBinaryNumber(nFirstPos + 136))
			{
				entry.t = ReadBinaryNumber((nFirstPos) + 140);
			}
			else
			{
				entry.t = ReadOctal(nFirstPos, 136, 12);
			}

			// The stored checksum is kept in entry.m.
			entry.m = ReadOctal(nFirstPos, 148, 8);

			H.q(nFirstPos + 156);
			var nTagType = H.h();

			// For both link types the link name is read from byte 157 up to the first zero byte.
			if (nTagType == 50) /* 2 - symlink */
			{
				var sb = new RBV();
				while ((nTagType = H.h()) > 0)
				{
					sb.w(nTagType);
				}

				entry.x = DecodeName(sb.h());
			}
			else if (nTagType == 49) /* 1 - hardlink */
			{
				var sb = new RBV();
				while ((nTagType = H.h()) > 0)
				{
					sb.w(nTagType);
				}

				entry.H = DecodeName(sb.h());
			}
			else
			{
				entry.u = nTagType == 53;
				entry.O = (nTagType == 76);

				H.q(nFirstPos + 100);
				// Mode bytes are copied into entry.k, which BuildHeader writes back at offset 100.
				if (H.a(entry.k, 0, 8) < 8)
				{
					throw new RBi(103, "Unable to read Tar headers.");
				}

				/* check for a GNU tar long filename */
				if (nTagType == 76)
				{
					H.q(entry.kqk);
					// N - 1 bytes are read so the trailing zero byte of the GNU long name is left
					// out.
					var szLongName = new byte[(int) (entry.N - 1)];
					if (H.a(szLongName) > 0)
					{
						entry.e = DecodeName(szLongName);
					}
				}
			}

			return entry;
		}

		/// <summary>
		/// Validates the archive source, closes any open H through p, then reads entries with kon
		/// set to 1. On IOException the item list is cleared before the error is reported through
		/// T.
		/// </summary>
		public override void kF()
		{
			((RDf) this).l = false;

			if (((RDf) this).T())
			{
				this.e(125, "Component is busy.");
			}

			if (Q == null && (base.P.Equals("")))
			{
				this.e(119, "A valid archive filename must be specified.");
			}

			if (Q == null && new RBz(base.P).w() == false)
			{
				this.e(119, "Archive does not exist. Please specify a valid archive filename.");
			}

			try
			{
				if (H != null)
				{
					p();
				}

				kon = 1;
				((RDf) this).l = false;
				ReadEntries();
				p();
			}
			catch (System.IO.IOException ex)
			{
				base.G.Clear();

				((RDf) this).v();

				T(ex);
			}
		}

		/// <summary>
		/// For each known setting name, value.T() true returns the current value as a string;
		/// otherwise the value is stored and "" is returned. Unknown names go to the base.
		/// </summary>
		protected internal override string QZ(RHB value)
		{
			if (value.w("setfilepermissions"))
			{
				if (value.T())
				{
					return w().ToString();
				}

				Tb(value.U());
				return "";
			}

			if (value.w("writetoprogressevent"))
			{
				if (value.T())
				{
					return JJ().ToString();
				}

				base.c(value.U());
				return "";
			}

			if (value.w("extranullbytes"))
			{
				if (value.T())
				{
					return extraNullBytes.ToString();
				}

				extraNullBytes = value.D();
				return "";
			}

			if (value.w("UseBzip2Compression"))
			{
				if (value.T())
				{
					return h().ToString();
				}

				TT(value.U());
				return "";
			}

			if (value.w("BlockSize"))
			{
				if (value.T())
				{
					return v().ToString();
				}

				Tc(value.D());
				return "";
			}

			if (value.w("TempPath"))
			{
				if (value.T())
				{
					return z() ?? "";
				}

				To(value.e());
				return "";
			}

			if (value.w("SymlinkAction"))
			{
				if (value.T())
				{
					return yo().ToString();
				}

				Tu(value.D());
				return "";
			}

			if (value.w("CompressionLevel"))
			{
				if (value.T())
				{
					return c().ToString();
				}

				iQ(value.D());
				return "";
			}

			return base.QZ(value);
		}

		/// <summary>
		/// Raises RBi 131 on every call.
		/// </summary>
		private void ApplyPermissions(int index)
		{
			throw new RBi(131, "Tar permissions are not supported in .NET.");
		}

		/// <summary>
		/// Extracts entry i. Directories are created under base.W after IsInsideTarget accepts the
		/// path; links are reported through B with codes 134 and 135 instead of being created;
		/// regular files are read through an RHV covering N bytes from the entry's data offset,
		/// with the time converted back to milliseconds.
		/// </summary>
		protected internal override void ir(int i)
		{
			var entry = ((Rlm) kqo.s(i));

			if (entry.u)
			{
				string directory = base.W + ((RlV) base.G.v(i)).DN();
				var targetDir = new RBz(directory);
				if (!IsInsideTarget(directory))
				{
					this.e(112, "Can't create directory " + directory + ": the path lies outside the target directory.");
				}
				targetDir.bS();
				if (targetDir.bp() == false)
				{
					this.e(113, "Failed to create necessary directories.");
				}
			}
			else if (entry.x.Length > 0)
			{
				/* The file is a symlink */
				B("The current file is a symlink, and extracting symlinked files is not supported on the current platform.", 134, i, entry.e, symlinkAction == 0);
			}
			else if (entry.H.Length > 0)
			{
				/* The file is a hardlink */
				B("The current file is a hardlink, and extracting hardlinked files is not supported on the current platform.", 135, i, entry.e);
			}
			else
			{
				RCD targetFile = new RHV(H, entry.kqk, entry.N);

				v(((RlV) base.G.v(i)).DN(), ((RlV) base.G.v(i)).w(), targetFile, entry.t*1000, i);
			}

			if (setPermissions)
			{
				ApplyPermissions(i);
			}
		}

		/// <summary>
		/// Dropping kqo means ir needs ReadEntries to run again before it can be used.
		/// </summary>
		protected internal override void kO()
		{
			if (H != null)
			{
				p();
			}

			kqo = null;
		}

		public string z()
		{
			return tempPath;
		}

		public void To(string value)
		{
			tempPath = value;
		}

		public void Tu(int value)
		{
			symlinkAction = value;
		}

		public int yo()
		{
			return symlinkAction;
		}
	}

	/// <summary>
	/// Passes bzip2 progress to the handler's ul; the other callbacks do nothing.
	/// </summary>
	internal sealed class Rlx : RAi, RAs
	{
		internal RAR c;

		public Rlx(RAR handler)
		{
			this.c = handler;
		}

		public void CP(byte[] data, string text, long bytesSoFar, int percentDone)
		{
			if (this.c != null)
			{
				this.c.ul(bytesSoFar, percentDone);
			}
		}

		public void tl(string[] names, bool[] flags)
		{
		}

		public void b(string text, int code, int index, string name, bool[] flags)
		{
		}

		public void FZ(int index, bool[] flags)
		{
		}

		public void CV(int index)
		{
		}
	}

	/// <summary>
	/// Passes gzip progress to the handler's VZ; the other callbacks do nothing.
	/// </summary>
	internal sealed class Rlf : RAk, RAs
	{
		internal RAV E;

		public Rlf(RAV handler)
		{
			this.E = handler;
		}

		public void CP(byte[] data, string text, long bytesSoFar, int percentDone)
		{
			if (this.E != null)
			{
				this.E.VZ(bytesSoFar, percentDone);
			}
		}

		public void tl(string[] names, bool[] flags)
		{
		}

		public void b(string text, int code, int index, string name, bool[] flags)
		{
		}

		public void FZ(int index, bool[] flags)
		{
		}

		public void CV(int index)
		{
		}
	}
}
