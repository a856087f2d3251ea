/*
 * Wraps a stream. After SetBufferSize, it records the next bytes read from that stream in a fixed
 * buffer, so the position can move back inside that window, for example with ResetBufferPosition,
 * and those bytes can be read again. The rule 0 <= bufferPosition <= bufferLength <= buffer.Length
 * always holds. With no buffer, every call goes straight through.
 */
using System;
using System.IO;

namespace Ixvazo {
	internal sealed class ReadAheadStream : Stream {
		private Stream stream;
		private byte[] buffer;
		private int bufferPosition;
		private int bufferLength;

		public ReadAheadStream(Stream stream) {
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
			get {
				if (buffer != null) {
					// The window starts at the inner position minus the filled bytes. Example:
					// size 8 is set at inner offset 100, and one Read of 3 fills all 8 bytes, so
					// 108 - 8 + 3 = 103.
					return stream.Position - bufferLength + bufferPosition;
				}
				return stream.Position;
			}
			set {
				if (buffer != null) {
					long start = stream.Position - bufferLength;
					// Inside the window, the buffer is topped up first. A target beyond the filled
					// part, as after a short fill, throws.
					if (value >= start && value < start + buffer.Length) {
						FillBuffer();
						if (value < start + bufferLength) {
							bufferPosition = (int)(value - start);
							return;
						}
						throw new Exception("Can not set position");
					}
					buffer = null;
				}
				stream.Position = value;
			}
		}

		public override int Read(byte[] buffer, int offset, int count) {
			if (this.buffer != null) {
				FillBuffer();
				int copied = Math.Min(count, bufferLength - bufferPosition);
				Array.Copy(this.buffer, bufferPosition, buffer, offset, copied);
				bufferPosition += copied;
				offset += copied;
				count -= copied;
				// A short fill returns only the buffered bytes. A request that goes past a full
				// window drops the recording and reads the rest directly.
				if (bufferLength < this.buffer.Length || count == 0) {
					return copied;
				}
				this.buffer = null;
				return stream.Read(buffer, offset, count) + copied;
			}
			return stream.Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin) {
			if (buffer != null) {
				// Relative offsets are turned into an absolute target and routed through the
				// Position setter, so the window rules apply.
				Position = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? Position + offset : Length + offset;
				return Position;
			}
			return stream.Seek(offset, origin);
		}

		public override void SetLength(long value) {
			stream.SetLength(value);
		}

		public override void Write(byte[] buffer, int offset, int count) {
			stream.Write(buffer, offset, count);
		}

		public void SetBufferSize(int size) {
			if (size <= 0) {
				return;
			}
			buffer = new byte[size];
			bufferPosition = bufferLength = 0;
		}

		public void ResetBufferPosition() {
			bufferPosition = 0;
		}

		private void FillBuffer() {
			if (buffer != null && bufferLength < buffer.Length) {
				int read = stream.Read(buffer, bufferLength, buffer.Length - bufferLength);
				bufferLength += read;
			}
		}

		public override void Close() {
			base.Close();
			if (stream != null) {
				stream.Close();
				stream = null;
			}
		}
	}
}
