using System.IO;
namespace talvoria {
internal sealed class ixD : RCD {
		RCD inner;
		long remaining;
		System.IO.IOException pendingError;
		/// <summary>
		/// Creates a capped stream.
		/// </summary>
		/// <param name="wrappedStream">
		/// The wrapped InputStream to cap.
		/// </param>
		/// <param name="startPos">
		/// The start position of the capped stream.
		/// </param>
		/// <param name="length">
		/// The number of bytes to let through from the wrapped
		/// stream.
		/// </param>
		internal ixD(
				RCD wrappedStream, long startPos, long length)
				: this(wrappedStream, startPos, length, true) {
		}
		bool closeInner = true;
		/// <summary>
		/// Creates a capped stream.
		/// </summary>
		/// <param name="wrappedStream">
		/// The wrapped InputStream to cap.
		/// </param>
		/// <param name="startPos">
		/// The start position of the capped stream.
		/// </param>
		/// <param name="length">
		/// The number of bytes to let through from the wrapped
		/// stream.
		/// </param>
		/// <param name="closeWrappedStream">
		/// Whether to close the wrapped stream when this
		/// stream is closed.
		/// </param>
		internal ixD(
				RCD wrappedStream, long startPos, long length, bool closeWrappedStream) {
			inner = wrappedStream;
			try {
				// A failed or short seek is stored and thrown on the first read, not in the
				// constructor.
				if (wrappedStream.dP(startPos) != startPos) {
					pendingError = new IOException();
				}
			} catch (IOException ex) {
				pendingError = ex;
			}
			remaining = length;
			this.closeInner = closeWrappedStream;
		}
		/// <summary>
		/// Creates a capped stream at the current position of the
		/// wrapped stream.
		/// </summary>
		/// <param name="wrappedStream">
		/// The wrapped InputStream to cap.
		/// </param>
		/// <param name="length">
		/// The number of bytes to let through from the wrapped
		/// stream.
		/// </param>
		internal ixD(RCD wrappedStream, long length) {
			// This constructor does not seek, and it keeps the default of closing the wrapped
			// stream.
			inner = wrappedStream;
			remaining = length;
		}
		/// <summary>
		/// Reads count bytes from the capped stream.
		/// </summary>
		/// <param name="target">
		/// The byte buffer to read into.
		/// </param>
		/// <param name="offset">
		/// The starting index in the buffer to write bytes
		/// to.
		/// </param>
		/// <param name="count">
		/// The number of bytes to read.
		/// </param>
		/// <returns>
		/// The number of bytes read.
		/// </returns>
		public override int EF(byte[] target, int offset, int count) {
			// The count is clamped to the space left in the target.
			if (offset + count>target.Length) {
				count = target.Length - offset;
			}
			int read = 0;
			for (; read < count; read++) {
				int value = tm();
				// At the cap this returns 0, not -1, so callers must stop on 0.
				if (value == -1) {
					break;
				}
				target[offset++] = (byte)value;
			}
			return read;
		}
		/// <summary>
		/// Reads a byte.
		/// </summary>
		/// <returns>
		/// The next byte from the input stream, or -1 when the cap
		/// has been reached.
		/// </returns>
		public override int tm() {
			if (pendingError != null) {
				throw(pendingError);
			}
			// A length of -1 means no cap, so every read is passed through.
			if (remaining == -1) {
				return inner.tm();
			}
			if (remaining > 0) {
				remaining--;
				return inner.tm();
			} else {
				return -1;
			}
		}
		/// <summary>
		/// Closes the stream and releases system resources associated with
		/// the stream.
		/// </summary>
		public override void tG() {
			// Only streams this reader was told to own are closed.
			if (this.closeInner) {
				inner.tG();
			}
		}
	}
}
