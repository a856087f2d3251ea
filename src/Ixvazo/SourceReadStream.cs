/*
 * Adapts a ByteStream2 to the Stream reading API. Read maps onto ReadRange, and ReadByte is passed
 * through. Close and Dispose each close the wrapped ByteStream2 and clear the field, so whichever
 * runs first does the work and the other leaves it alone.
 */
using System;
using System.IO;

namespace Ixvazo {
	/// <summary>
	/// Read-only view over a ByteStream2. Length, Position, Seek and writes throw, matching
	/// CanSeek and CanWrite.
	/// </summary>
	internal class SourceReadStream : Stream {
		private ByteStream2 stream;

		internal SourceReadStream(ByteStream2 stream) {
			this.stream = stream;
		}

		public override bool CanRead {
			get { return true; }
		}

		public override bool CanSeek {
			get { return false; }
		}

		public override bool CanWrite {
			get { return false; }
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
			int read = stream.ReadRange(buffer, offset, count);
			// A -1 from ReadRange becomes 0, the value Stream.Read uses to signal that no more
			// data is available.
			if (read == -1) {
				return 0;
			}
			return read;
		}

		public override int ReadByte() {
			return stream.ReadByte();
		}

		public override long Seek(long offset, SeekOrigin origin) {
			throw new NotSupportedException("Seeking not supported.");
		}

		public override void SetLength(long value) {
			throw new NotSupportedException("SetLength not supported.");
		}

		public override void Write(byte[] buffer, int offset, int count) {
			throw new NotSupportedException("Write not supported.");
		}

		public override void WriteByte(byte value) {
			throw new NotSupportedException("Write not supported.");
		}
	}
}
