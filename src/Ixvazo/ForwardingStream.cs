/*
 * Wraps a stream and sends every read, write, seek, length, position and flush call straight to
 * it. FlushUnderlying is a separate virtual entry point that flushes the same inner stream. This
 * class overrides neither Close nor Dispose, so closing it leaves the inner stream open.
 */
using System.IO;

namespace Ixvazo {
	internal class ForwardingStream : Stream {
		private Stream innerStream;

		public virtual void FlushUnderlying() {
			innerStream.Flush();
		}

		public ForwardingStream(Stream stream) {
			innerStream = stream;
		}

		public override bool CanRead {
			get { return innerStream.CanRead; }
		}

		public override bool CanSeek {
			get { return innerStream.CanSeek; }
		}

		public override bool CanWrite {
			get { return innerStream.CanWrite; }
		}

		public override void Flush() {
			innerStream.Flush();
		}

		public override long Length {
			get { return innerStream.Length; }
		}

		public override long Position {
			get { return innerStream.Position; }
			set { innerStream.Position = value; }
		}

		public override int Read(byte[] buffer, int offset, int count) {
			return innerStream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin) {
			return innerStream.Seek(offset, origin);
		}

		public override void SetLength(long value) {
			innerStream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count) {
			innerStream.Write(buffer, offset, count);
		}
	}
}
