using System;

namespace Ixvazo
{
	/// <summary>
	/// Pass-through stream that copies every byte read, and the headers given at construction, to
	/// the debug buffer under its suffix.
	/// </summary>
	internal sealed class TapStream : ByteStream2
	{
		public TapStream(ByteStream2 source, IStreamBuffer buffer, string suffix, string headers)
		{
			this.source = source;
			this.buffer = buffer;
			if (suffix == null)
			{
				suffix = "";
			}
			this.suffix = suffix;
			WriteHeaders(headers);
		}

		public override int Available()
		{
			return source.Available();
		}

		public override int ReadByte()
		{
			int nextByte = source.ReadByte();
			if (nextByte != -1)
			{
				byte[] data = new byte[] { (byte)(nextByte & 255) };
				WriteData(data, 0, 1);
			}
			return nextByte;
		}

		public override int Read(byte[] data)
		{
			return Read(data, 0, data.Length);
		}

		public override int Read(byte[] data, int offset, int count)
		{
			// Only the bytes actually returned by the source are logged, not the requested count.
			count = source.Read(data, offset, count);
			if (count > 0)
			{
				WriteData(data, offset, count);
			}
			return count;
		}

		public override void Flush()
		{
			source.Flush();
		}

		private void WriteHeaders(string headers)
		{
			if (buffer != null && buffer.GetEnabled())
			{
				if (headers == null || headers.Length == 0)
				{
					return;
				}
				// Headers are normalized to end with one blank line so the logged file looks like
				// a complete MIME entity.
				if (!headers.EndsWith("\r\n\r\n", StringComparison.Ordinal))
				{
					if (headers.EndsWith("\r\n", StringComparison.Ordinal))
					{
						headers += "\r\n";
					}
					else
					{
						headers += "\r\n\r\n";
					}
				}
				byte[] headerBytes = StringHelper.GetBytes(headers);
				buffer.WriteDatFile(suffix, headerBytes, 0, headerBytes.Length);
			}
		}

		private void WriteData(byte[] data, int offset, int count)
		{
			if (buffer != null && buffer.GetEnabled())
			{
				buffer.WriteDatFile(suffix, data, offset, count);
			}
		}

		private IStreamBuffer buffer;

		private ByteStream2 source;

		private string suffix = "";
	}
}
