/*
 * Presents a list of streams as one forward-only, read-only stream that yields each stream's bytes
 * in turn. Streams come from the constructor or from Append. The first Read creates a lazy
 * iterator that pulls one byte at a time with ReadByte, skips null entries and counts every byte
 * in position. Disposing this stream also disposes each non-null inner stream.
 */
using System.Collections.Generic;
using System.IO;

namespace Ixvazo {
	internal sealed class ConcatenatedStream2 : Stream {
		private List<Stream> streams;
		private IEnumerator<int> enumerator;
		private long position;

		public ConcatenatedStream2(params Stream[] streams) {
			this.streams = new List<Stream>(streams);
		}

		public ConcatenatedStream2() {
			streams = new List<Stream>();
		}

		public void Append(Stream stream) {
			if (streams == null) {
				streams = new List<Stream>();
			}
			streams.Add(stream);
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

		public override void Flush() {
		}

		public override long Length {
			get {
				long length = 0L;
				if (streams != null) {
					for (int i = 0; i < streams.Count; i++) {
						Stream stream = streams[i];
						length += stream.Length;
					}
				}
				return length;
			}
		}

		public override long Position {
			get { return position; }
			set { }
		}

		private IEnumerator<int> GetByteEnumerator() {
			// streams.Count is read again on every pass, so a stream appended before the iterator
			// finishes will still be read.
			for (int i = 0; i < streams.Count; i++) {
				Stream current = streams[i];
				if (current == null) {
					continue;
				}
				int value;
				while ((value = current.ReadByte()) != -1) {
					position++;
					yield return value;
				}
			}
		}

		/// <summary>
		/// Bytes are copied one at a time. An index outside buffer is tested before MoveNext, so no
		/// byte is used up for it. Example: with streams of 2, 0 and 3 bytes, Read(buf, 0, 4)
		/// returns 4 (both bytes of the first stream, the empty one skipped, two bytes of the
		/// third). The next Read returns 1, and later reads return 0.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count) {
			if (enumerator == null) {
				enumerator = GetByteEnumerator();
			}
			int read = 0;
			if (buffer != null) {
				for (int i = 0; i < count; i++) {
					int index = offset + i;
					if (index >= 0 && index < buffer.Length && enumerator.MoveNext()) {
						read++;
						buffer[index] = (byte)enumerator.Current;
					}
				}
			}
			return read;
		}

		public override long Seek(long offset, SeekOrigin origin) {
			return 0L;
		}

		public override void SetLength(long value) {
		}

		public override void Write(byte[] buffer, int offset, int count) {
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if (streams != null) {
				for (int i = 0; i < streams.Count; i++) {
					Stream stream = streams[i];
					if (stream != null) {
						stream.Dispose();
					}
				}
			}
		}
	}
}
