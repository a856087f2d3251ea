/*
 * Adapts a ByteStream2 to the Stream writing API. Write maps onto WriteRange, WriteByte onto
 * ByteStream2.WriteByte, and Flush is passed through. Close and Dispose each close the wrapped
 * ByteStream2 once and clear the field, so a later call of either does nothing to it.
 */
using System;
using System.IO;

namespace Ixvazo {
	/// <summary>
	/// Write-only view over a ByteStream2. Reads, Seek, Length and Position throw, matching
	/// CanRead and CanSeek.
	/// </summary>
	internal class SourceWriteStream : Stream {
		private ByteStream2 stream;

		internal SourceWriteStream(ByteStream2 stream) {
			this.stream = stream;
		}

		public override bool CanRead {
			get { return false; }
		}

		public override bool CanSeek {
			get { return false; }
		}

		public override bool CanWrite {
			get { return true; }
		}

		public override long Length {
			get { throw new NotSupportedException("Length property not supported."); }
		}

		public override long Position {
			get { throw new NotSupportedException("Position property not supported."); }
			set { throw new NotSupportedException("Position property not supported."); }
		}

		/// <summary>
		/// Close does not call base.Close. It closes the wrapped stream directly.
		/// </summary>
		public override void Close() {
			if (stream != null) {
				stream.Close();
				stream = null;
			}
		}

		protected override void Dispose(bool disposing) {
			if (stream != null) {
				stream.Close();
				stream = null;
			}
			base.Dispose(disposing);
		}

		public override void Flush() {
			stream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count) {
			throw new NotSupportedException("Reading not supported.");
		}

		public override int ReadByte() {
			throw new NotSupportedException("Reading not supported.");
		}

		public override long Seek(long offset, SeekOrigin origin) {
			throw new NotSupportedException("Seeking not supported.");
		}

		public override void SetLength(long value) {
			throw new NotSupportedException("SetLength not supported.");
		}

		public override void Write(byte[] buffer, int offset, int count) {
			stream.WriteRange(buffer, offset, count);
		}

		/// <summary>
		/// The byte is widened to int for ByteStream2.WriteByte.
		/// </summary>
		public override void WriteByte(byte value) {
			stream.WriteByte((int)value);
		}
	}
}
