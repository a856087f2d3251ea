/*
 * Encodes a byte stream as quoted-printable on demand. FillBuffer reads the source byte by byte,
 * collects encoded characters in line and hands each finished line to FlushLine, which copies it
 * into output. Readers drain output, and only an empty output triggers another fill.
 */
namespace Ixvazo
{
	internal sealed class QuotedPrintableEncoder : ByteStream2
	{
		private const int BufferSize = 16384;

		/// <summary>
		/// A fill stops once output passes this mark. One flush adds at most 80 bytes: 76 line
		/// bytes, two escape digits and CRLF. The 100-byte gap therefore leaves room within
		/// output's 16384 bytes.
		/// </summary>
		private const int FlushThreshold = 16284;

		public QuotedPrintableEncoder(ByteStream2 source)
		{
			this.source = source;
		}

		public override void Dispose()
		{
			source.Dispose();
		}

		public override int ReadByte()
		{
			if (bufferLength == 0) {
				this.readPosition = 0;
				FillBuffer();
				if (bufferLength == 0) {
					return -1;
				}
			}
			bufferLength--;
			return (this.output[readPosition++] & 255);
		}

		public override int Read(byte[] target)
		{
			return ReadBlock(target, 0, target.Length);
		}
		
		/// <summary>
		/// Moves one line into output and ends it with CRLF. A line over 76 bytes is split at the
		/// first "=" from index 73, so an escape starting there stays whole; if there is no such
		/// "=", the split is at 75. The first part gets "=" as a soft break, and the rest moves to
		/// the front of line. For example, with 77 bytes and "=" at 74, 74 bytes plus "=" are
		/// written and 3 bytes stay.
		/// </summary>
		private void FlushLine()
		{
			// Write line.
			int cut = 75; // Break the line at the first "=" from position 73 on, or else at 75.
			if (this.lineLength > 76) {
				for (int i = 73; i < (this.lineLength - 2); i++) {
					if (this.line[i] == 61) {
						cut = i;
						break;
					}
				}
				SystemUtils.CopyElements(this.line, 0, this.output, bufferLength, cut);
				bufferLength += cut;
				this.lineLength -= cut;
				this.output[bufferLength++] = 61;
				SystemUtils.CopyElements(this.line, cut, this.line, 0, this.lineLength);
			} else if (this.lineLength > 0) {
				SystemUtils.CopyElements(this.line, 0, this.output, bufferLength, this.lineLength);
				bufferLength += this.lineLength;
				this.lineLength = 0;
				byte last = this.output[bufferLength - 1];
				// A space or tab at the end of a line is rewritten as "=20" or "=09".
				if (last == 32 || last == 9) {
					this.output[bufferLength - 1] = 61;
					this.output[bufferLength++] = HexDigits[(last >> 4) & 0x0f];
					this.output[bufferLength++] = HexDigits[last & 0x0f];
				}
			}
			this.output[bufferLength++] = 13;
			this.output[bufferLength++] = 10;
		}
		
		private void FillBuffer()
		{
			int current = -1;
			int next = -1;
			// Fill buffer.
			if (this.pending == -1) {
				current = source.ReadByte();
			} else {
				current = this.pending;
				this.pending = -1;
			}
			while (current != -1) {
				// Only CR followed by LF is a hard line break. A lone CR is escaped, and the byte
				// read after it is kept in next for the following step.
				if (current == 13) {
					if ((next = source.ReadByte()) == 10) {
						FlushLine();
						next = -1;
						current = source.ReadByte();
						if (bufferLength > FlushThreshold) {
							// The byte already read is saved in pending, so the next FillBuffer
							// starts with it.
							this.pending = current;
							break;
						}
						continue;
					}
				}
				if ((current >= 32 && current <= 60) || (current >= 62 && current <= 126) || current == 9) { // space-<, >-~, tab
					line[this.lineLength++] = (byte)current;
				} else {
					line[this.lineLength++] = 61;
					line[this.lineLength++] = HexDigits[(current >> 4) & 0x0f];
					line[this.lineLength++] = HexDigits[current & 0x0f];
				}
				if (this.lineLength > 76) {
					FlushLine();
				}
				if (next == -1) {
					current = source.ReadByte();
				} else {
					current = next;
					next = -1;
				}
				if (bufferLength > FlushThreshold) {
					this.pending = current;
					break;
				}
			}
			// Write last of the buffer.
			if (this.pending == -1 && this.lineLength > 0) {
				SystemUtils.CopyElements(this.line, 0, this.output, bufferLength, this.lineLength);
				bufferLength += this.lineLength;
				this.lineLength = 0;
			}
		}
		
		public override int Read(byte[] target, int offset, int count)
		{
			if (bufferLength == 0) {
				this.readPosition = 0;
				FillBuffer();
				if (bufferLength == 0) {
					return -1;
				}
			}
			int length = bufferLength > count ? count : bufferLength;
			SystemUtils.CopyElements(this.output, this.readPosition, target, offset, length);
			this.readPosition += length;
			bufferLength -= length;
			return length;
		}
		
		private static byte[] HexDigits = new byte[]{48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 65, 66, 67, 68, 69, 70};

		private int readPosition = 0;

		private int bufferLength;

		private int lineLength;

		private ByteStream2 source;

		private byte[] output = new byte[16384];

		private int pending = -1;

		private byte[] line = new byte[128];
	}
}
