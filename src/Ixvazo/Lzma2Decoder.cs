/*
 * Decompresses an LZMA2 stream to the output in 1 MiB chunks, taking the dictionary size from the
 * single property byte. SetProperties, SetInStream and SetOutStream must all run before Execute,
 * because it uses the fields they fill.
 */
using System;
using System.IO;

namespace Ixvazo
{

	/// <summary>
	/// LZMA2 decoder for 7z.
	/// </summary>
	internal sealed class Lzma2Decoder : CoderBase
	{
		private ByteStream2 input;
		private ByteStream2 output;
		private byte[] properties;

		public Lzma2Decoder() : base(33L)
		{

		}

		public override void Execute()
		{
			try
			{
				if (properties.Length != 1 || ((properties[0] & 0xFF) > 37))
				{
					throw new UnsupportedException("Unsupported LZMA2 properties");
				}

				// The size is 2 or 3, depending on the low bit, shifted left by half the byte plus
				// 11. Byte 0 gives 4096, byte 1 gives 6144, and the limit 37 gives 3 << 29, which
				// still fits an int.
				int dictionarySize = 2 | ((properties[0] & 1));
				dictionarySize <<= ((properties[0] >> 1) + 11);

				Lzma2InputStream decoderStream = new Lzma2InputStream(input, dictionarySize);

				int initialInputBufferSize = 1024 * 1024;
				byte[] outBuffer = new byte[initialInputBufferSize];
				while (true)
				{
					int n = decoderStream.Read(outBuffer, 0, initialInputBufferSize);
					if (n <= 0)
                        break;
					output.bJ(outBuffer, 0, n);
				}
				output.hA();
			}
			catch (IOException ex)
			{
				throw new PgpException((Exception)ex);
			}
		}

		public override void SetProperties(byte[] value)
		{
			properties = value;
		}

		public override void SetInStream(int memoryLimit, IReadableStream stream)
		{
			base.SetInStream(memoryLimit, stream);
			input = stream.OpenReadStream();
		}

		public override void SetOutStream(int coderIndex, IWritableStream stream)
		{
			base.SetOutStream(coderIndex, stream);
			output = stream.OpenWriteStream();
		}
	}

}
