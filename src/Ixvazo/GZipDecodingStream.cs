/*
 * ReadHeader must run before data is read, because it consumes the header and installs the CRC-32
 * that decoded data updates. The base class then inflates from a pushback stream. OnStreamEnd
 * reads the trailer, and Close repeats the check against ExpectedCrc when one is known. Reset
 * hands bytes the Inflater buffered past this member back to the pushback stream and installs a
 * fresh Inflater, so a following member can be read with another ReadHeader call. ReadExpectedCrc
 * fetches the CRC from the file's last four bytes by seeking.
 */
using System;

namespace Ixvazo {
	/// <summary>
	/// Gzip reader over a pushback stream. It parses the header fields and checks the CRC-32
	/// trailer against base.Checksum.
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

		/// <summary>
		/// For example, 90 seconds from the header becomes 90000 milliseconds.
		/// </summary>
		internal long LastModifiedMillis () {
			return (long) modificationSeconds * 1000L;
		}

		/// <summary>
		/// An existing PushbackStream2 is reused as is, and size is then ignored.
		/// </summary>
		private static PushbackStream2 EnsurePushback (ByteStream2 stream, int size) {
			if (!(stream is PushbackStream2)) {
				return new PushbackStream2 (stream, size);
			}
			return (PushbackStream2) stream;
		}

		public GZipDecodingStream (ByteStream2 stream) : base (EnsurePushback (stream, 4096), new Inflater (), 4096) {
			source = stream;
			SetStopOnEmpty (true);
		}

		private string ReadZeroTerminatedString (string encoding) {
			ByteBuffer2 bytes = new ByteBuffer2();
			int value;
			int count = 0;
			while ((value = BaseStream.ReadByte ()) > 0 && count++ < 500) {
				bytes.Append ((byte) (value & 255));
			}
			// The terminating zero is counted too. For the bytes "ab" followed by 0, count is 2
			// and Position advances by 3. End of input before a terminator throws.
			Position += count + ((value > 0) ? 0 : 1);
			if (value == -1 || count == 500) {
				throw new PgpException (102, "File name unreadable.");
			}
			if (!StringHelper.IsEmpty (encoding)) {
				return StringHelper.Decode (bytes.ToByteArray (), encoding);
			}
			return StringHelper.GetString (bytes.ToByteArray ());
		}

		public bool HasMoreData () {
			try {
				return BaseStream.op () > 0;
			} catch (System.IO.IOException) {
				return false;
			}
		}

		internal long GetExpectedCrc () {
			return expectedCrc;
		}

		/// <summary>
		/// Seeks the underlying stream to its last four bytes, reads them as a little-endian CRC
		/// and restores the position. Any failure, such as a non-seekable stream, is ignored and
		/// leaves expectedCrc unchanged.
		/// </summary>
		public void ReadExpectedCrc () {
			try {
				long position = source.BaseStream.Position;
				source.BaseStream.Seek (-4L, System.IO.SeekOrigin.End);
				byte[] trailer = new byte[4];
				source.Read (trailer, 0, 4);
				expectedCrc = ReadLittleEndian (trailer, 0, 4) & 4294967295L;
				source.BaseStream.Seek (position, System.IO.SeekOrigin.Begin);
			} catch (System.Exception) {
			}
		}

		public void ReadHeader (string encoding) {
			if (BaseStream.ReadByte () != 31) {
				throw new PgpException (102, "The GZIP header is invalid.");
			}
			if (BaseStream.ReadByte () != 139) {
				throw new PgpException (102, "The GZIP header is invalid.");
			}
			if (BaseStream.ReadByte () != 8) {
				throw new PgpException (102, "The GZIP header is invalid.");
			}
			int flags = BaseStream.ReadByte ();
			// The top three flag bits are reserved in gzip and must be zero.
			if ((flags & 224) != 0) {
				throw new PgpException (102, "The GZIP header is invalid.");
			}
			Position += 4L;
			modificationSeconds = ReadTrailerInt ();
			ExpectHeaderByte ();
			ExpectHeaderByte ();
			// The extra field is a two-byte little-endian length followed by that many bytes,
			// which are skipped. A low byte of 5 and a high byte of 1 give 261 bytes.
			if ((flags & 4) != 0) {
				int low = BaseStream.ReadByte ();
				Position++;
				if (low == -1) {
					throw new PgpException (102, "The GZIP header is invalid.");
				}
				byte lowByte = (byte) (low & 255);
				int high = BaseStream.ReadByte ();
				Position++;
				if (high == -1) {
					throw new PgpException (102, "The GZIP header is invalid.");
				}
				int highByte = (byte) (high & 255);
				byte[] extra = new byte[lowByte + (highByte << 8)];
				for (int index = 0; index < extra.Length; index++) {
					ExpectHeaderByte ();
				}
			}
			if ((flags & 8) != 0) {
				fileName = ReadZeroTerminatedString (encoding);
			}
			if ((flags & 16) != 0) {
				comment = ReadZeroTerminatedString (encoding);
			}
			// The two header-CRC bytes are skipped, not verified.
			if ((flags & 2) != 0) {
				ExpectHeaderByte ();
				ExpectHeaderByte ();
			}
			// A new CRC-32 replaces any previous one here, so the running value covers only data
			// decoded after this header.
			base.Checksum = new Crc32Checksum ();
		}

		public void Reset () {
			// Pushes the Inflater's unread input back and rewinds Position by the same count, so
			// the next read sees those bytes.
			byte[] remaining = Codec.ReadRemaining ();
			((PushbackStream2) BaseStream).X (remaining, 0, remaining.Length);
			Position -= remaining.Length;
			Codec = new Inflater ();
		}

		private static int TrailerLength = 8;
		protected internal override void OnStreamEnd () {
			byte[] trailer = ReadFooterBytes (TrailerLength);
			// The trailer holds the CRC-32 followed by the uncompressed length; the length is read
			// and discarded.
			long crc = ReadLittleEndian (trailer, 0, 4) & 4294967295L;
			ReadLittleEndian (trailer, 4, 4);
			if (crc != base.Checksum.GetCrcValue ()) {
				throw new PgpException (127, "The CRC-32 checksum is incorrect.");
			}
		}

		public override void Close () {
			if (Closed) {
				return;
			}
			// Skipped when ExpectedCrc is 0 or no CRC was created. The (uint) cast makes the comparison work
			// with the unsigned 32-bit CRC.
			if (ExpectedCrc != 0 && base.Checksum != null && (long) (uint) ExpectedCrc != base.Checksum.GetCrcValue ()) {
				throw new PgpException (127, "The CRC checksum is incorrect.");
			}
			// The base stream is closed only when CloseBase is set.
			if (CloseBase) {
				BaseStream.Close ();
			}
			Closed = true;
		}
	}
}
