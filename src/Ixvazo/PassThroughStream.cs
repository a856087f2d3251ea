/*
 * A sealed wrapper that sends each stream operation unchanged to the stream it was given. Unlike a
 * plain forwarder, it owns that stream: closing the wrapper also closes it.
 */
using System.IO;

namespace Ixvazo {
	internal sealed class PassThroughStream : Stream {
		private Stream stream;

		public PassThroughStream(Stream stream) {
			this.stream = stream;
		}

		public override bool CanRead {
			get { return stream.CanRead; }
		}

		public override bool CanSeek {
			get { return stream.CanSeek; }
		}

		public override bool CanWrite {
			get { return stream.CanWrite; }
		}

		public override void Flush() {
			stream.Flush();
		}

		public override long Length {
			get { return stream.Length; }
		}

		public override long Position {
			get { return stream.Position; }
			set { stream.Position = value; }
		}

		public override int Read(byte[] buffer, int offset, int count) {
			return stream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin) {
			return stream.Seek(offset, origin);
		}

		public override void SetLength(long value) {
			stream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count) {
			stream.Write(buffer, offset, count);
		}

		/// <summary>
		/// base.Close runs first and disposes this wrapper, then the wrapped stream is closed. The
		/// field is not cleared, so a second Close closes the wrapped stream again.
		/// </summary>
		public override void Close() {
			base.Close();
			if (stream != null) {
				stream.Close();
			}
		}
	}
}
