/*
 * Writes the gzip format around the base deflate stream. WriteHeader, which the base calls on the
 * first Write or at Close, emits the ID bytes, method 8, name and comment flags, a four-byte
 * modification time, extra flags 0 and OS byte 255, then the name and comment, each followed by a
 * zero byte. Each Write updates a CRC-32 and a byte count, and WriteTrailer appends both
 * little-endian. Name, comment and time must be set before the first Write, because the header is
 * emitted then.
 */
namespace Ixvazo {
	internal sealed class GZipOutputStream : DeflateOutputStream {
		private string comment = "";
		private string fileName = "";
		private string charset = "";
		private Crc32Checksum crc = new Crc32Checksum ();
		internal long uncompressedLength;
		internal long modificationSeconds;

		internal void SetModificationTime (long millis) {
			modificationSeconds = millis / 1000L;
		}

		public void SetComment (string value) {
			comment = value;
		}

		public string GetComment () {
			return comment;
		}

		public void SetFileName (string value) {
			this.fileName = value;
		}

		public string GetFileName () {
			return this.fileName;
		}

		private static byte[] GzipMagic = new byte[]{31, 139};

		internal GZipOutputStream (ByteStream2 target, string charset, IChunkSink sink) {
			output = new BufferedOutputStream (target, sink);
			driver = new EncoderDriver (output);
			headerWritten = false;
			uncompressedLength = 0L;
			this.charset = charset;
		}

		public GZipOutputStream (ByteStream2 target) : this (target, "", null) {
		}

		protected internal override void WriteHeader () {
			output.WriteStreamBuffer (GzipMagic, 0, 2);
			output.SetStreamMode (8);
			int flags = 0;
			if (comment.Length > 0) {
				flags |= 16;
			}
			if (fileName.Length > 0) {
				flags |= 8;
			}
			output.SetStreamMode (flags);
			// Zero means no time was set, so the current time is used.
			if (modificationSeconds == 0L) {
				SetModificationTime (TimeConverter.ToUnixMillis (System.DateTime.Now.Ticks));
			}
			WriteInt ((int) (modificationSeconds & 4294967295L));
			output.SetStreamMode (0);
			output.SetStreamMode (255);
			if (fileName.Length > 0) {
				// Uses charset when one was given, otherwise StringHelper's default encoding.
				byte[] encodedName = StringHelper.IsEmpty (charset) ? StringHelper.GetBytes (fileName) : StringHelper.GetBytes (fileName, charset);
				output.WriteStreamBuffer (encodedName, 0, encodedName.Length);
				output.SetStreamMode (0);
			}
			if (comment.Length > 0) {
				byte[] encodedComment = StringHelper.IsEmpty (charset) ? StringHelper.GetBytes (comment) : StringHelper.GetBytes (comment, charset);
				output.WriteStreamBuffer (encodedComment, 0, encodedComment.Length);
				output.SetStreamMode (0);
			}
		}

		/// <summary>
		/// The CRC and length are updated only after base.Write succeeds, so a rejected write
		/// leaves them unchanged.
		/// </summary>
		public override void Write (byte[] buffer, int offset, int count) {
			base.Write (buffer, offset, count);
			crc.UpdateRange (buffer, offset, count);
			uncompressedLength += count;
		}

		protected internal override void WriteTrailer () {
			WriteInt ((int) (crc.GetCrcValue () & 4294967295L));
			// Only the low 32 bits are kept; a total of 4294967301 bytes is stored as 5.
			WriteInt ((int) (uncompressedLength & 4294967295L));
		}
	}
}
