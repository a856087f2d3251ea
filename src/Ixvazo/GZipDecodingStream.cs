using System;

namespace Ixvazo {
	/// <summary>
	/// Gzip reader over a pushback stream. It parses the header fields and checks the CRC-32
	/// trailer against base.y.
	/// </summary>
	internal sealed class GZipDecodingStream : DecodingStream2 {
		private int modificationSeconds;
		private ByteStream2 source;
		private string comment = "";
		private string fileName = "";
		private long expectedCrc = -1L;

		internal string GetComment () {
			return comment;
		}

		internal string GetFileName () {
			return fileName;
		}

		internal long LastModifiedMillis () {
			// The gzip header stores seconds. This value is in milliseconds, for example 1000 s
			// becomes 1000000 ms.
			return (long) modificationSeconds * 1000L;
		}

		private static PushbackStream2 EnsurePushback (ByteStream2 stream, int size) {
			if (!(stream is PushbackStream2)) {
				return new PushbackStream2 (stream, size);
			}
			return (PushbackStream2) stream;
		}

		public GZipDecodingStream (ByteStream2 stream) : base (EnsurePushback (stream, 4096), new Inflater (), 4096) {
			source = stream;
			r (true);
		}

		private string ReadZeroTerminatedString (string encoding) {
			ByteBuffer2 bytes = new ByteBuffer2();
			int value;
			int count = 0;
			// Reads up to 500 non-zero bytes. Running out of input (-1) or reaching the limit
			// throws, so names and comments are capped at 500 bytes.
			while ((value = base.a.os ()) > 0 && count++ < 500) {
				bytes.ba ((byte) (value & 255));
			}
			// The terminating zero is counted only when one was read.
			l += count + ((value > 0) ? 0 : 1);
			if (value == -1 || count == 500) {
				throw new PgpException (102, "File name unreadable.");
			}
			if (!StringHelper.Ht (encoding)) {
				return StringHelper.Di (bytes.r (), encoding);
			}
			return StringHelper.wx (bytes.r ());
		}

		public bool HasMoreData () {
			try {
				return base.a.op () > 0;
			} catch (System.IO.IOException) {
				return false;
			}
		}

		internal long GetExpectedCrc () {
			return expectedCrc;
		}

		/// <summary>
		/// Reads the last 4 bytes of the seekable source as the expected CRC and then restores the
		/// position. Any failure leaves the value at -1.
		/// </summary>
		public void ReadExpectedCrc () {
			try {
				long position = source.l.Position;
				source.l.Seek (-4L, System.IO.SeekOrigin.End);
				byte[] trailer = new byte[4];
				source.Read (trailer, 0, 4);
				expectedCrc = D (trailer, 0, 4) & 4294967295L;
				source.l.Seek (position, System.IO.SeekOrigin.Begin);
			} catch (System.Exception) {
			}
		}

		public void ReadHeader (string encoding) {
			if (base.a.os () != 31) {
				throw new PgpException (102, "The GZIP header is invalid.");
			}
			if (base.a.os () != 139) {
				throw new PgpException (102, "The GZIP header is invalid.");
			}
			if (base.a.os () != 8) {
				throw new PgpException (102, "The GZIP header is invalid.");
			}
			int flags = base.a.os ();
			// Flag bits 5 to 7 are reserved and must be zero.
			if ((flags & 224) != 0) {
				throw new PgpException (102, "The GZIP header is invalid.");
			}
			l += 4L;
			modificationSeconds = F ();
			B ();
			B ();
			// FEXTRA: a two-byte little-endian length followed by that many bytes, which are
			// skipped. For example, the bytes 4 and 1 give 4 + 256 = 260.
			if ((flags & 4) != 0) {
				int low = base.a.os ();
				l++;
				if (low == -1) {
					throw new PgpException (102, "The GZIP header is invalid.");
				}
				byte lowByte = (byte) (low & 255);
				int high = base.a.os ();
				l++;
				if (high == -1) {
					throw new PgpException (102, "The GZIP header is invalid.");
				}
				int highByte = (byte) (high & 255);
				byte[] extra = new byte[lowByte + (highByte << 8)];
				for (int index = 0; index < extra.Length; index++) {
					B ();
				}
			}
			if ((flags & 8) != 0) {
				fileName = ReadZeroTerminatedString (encoding);
			}
			if ((flags & 16) != 0) {
				comment = ReadZeroTerminatedString (encoding);
			}
			// FHCRC: the two-byte header CRC is skipped without being checked.
			if ((flags & 2) != 0) {
				B ();
				B ();
			}
			// The data CRC starts fresh only after the header, so header bytes never enter it.
			base.y = new Crc32Checksum ();
		}

		/// <summary>
		/// Pushes unconsumed inflater input back and starts a new inflater, so that a following
		/// gzip member can be read.
		/// </summary>
		public void Reset () {
			byte[] remaining = lvk.ReadRemaining ();
			((PushbackStream2) base.a).X (remaining, 0, remaining.Length);
			l -= remaining.Length;
			lvk = new Inflater ();
		}

		private static int TrailerLength = 8;
		protected internal override void VerifyChecksum () {
			// The trailer is 8 bytes: CRC-32 and then the size, both little-endian. The size is
			// read but not compared.
			byte[] trailer = X (TrailerLength);
			long crc = D (trailer, 0, 4) & 4294967295L;
			D (trailer, 4, 4);
			if (crc != base.y.GetCrcValue ()) {
				throw new PgpException (127, "The CRC-32 checksum is incorrect.");
			}
		}

		public override void Close () {
			if (e) {
				return;
			}
			// Skipped when x is 0 or no CRC was created. The (uint) cast makes the comparison work
			// with the unsigned 32-bit CRC.
			if (x != 0 && base.y != null && (long) (uint) x != base.y.GetCrcValue ()) {
				throw new PgpException (127, "The CRC checksum is incorrect.");
			}
			if (Y) {
				base.a.Close ();
			}
			e = true;
		}
	}
}
