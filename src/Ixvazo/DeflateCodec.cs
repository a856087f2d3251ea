/*
 * Compresses and decompresses in chunks over memory buffers. CompressRange writes into one
 * long-lived ZlibDeflateStream with sync flush and returns only the bytes that call produced, so
 * the returned pieces join into one stream that FinishCompression ends. FeedDecompressor adds
 * input to a ByteBufferStream that the inflater reads from. Decompress feeds, then reads until
 * Read returns 0.
 */
namespace Ixvazo
{
	internal sealed class DeflateCodec
	{
		public DeflateCodec()
		{
		}

		private System.IO.MemoryStream compressedOutput;
		private ByteBufferStream inputBuffer;
		private ZlibDeflateStream deflater;
		private ZlibInflateStream inflater;

		/// <summary>
		/// Applied only when CompressRange creates the deflater on its first call; later changes do
		/// not reach an existing deflater.
		/// </summary>
		private int level = 4;

		public byte[] Compress(byte[] b)
		{
			return CompressRange(b, 0, b.Length);
		}

		public byte[] CompressRange(byte[] b, int c, int d)
		{
			try
			{
				if (compressedOutput == null)
				{
					compressedOutput = new System.IO.MemoryStream();
					deflater = new ZlibDeflateStream(compressedOutput);
					deflater.SetSyncFlush(true);
					deflater.SetLevel(level);
				}
				deflater.Write(b, c, d);
				deflater.Flush();
				var compressed = compressedOutput.ToArray();
				// Emptying the MemoryStream makes the next call return only its own new bytes.
				compressedOutput.SetLength(0);
				return compressed;
			}
			catch (System.IO.IOException f)
			{
				throw new PgpException(f);
			}
		}

		/// <summary>
		/// Needs an earlier CompressRange, because the deflater is created there.
		/// </summary>
		public byte[] FinishCompression()
		{
			try
			{
				deflater.Close();
			}
			catch (System.IO.IOException f)
			{
				throw new PgpException(f);
			}
			return compressedOutput.ToArray();
		}

		public byte[] Decompress(byte[] b, int c, int d)
		{
			FeedDecompressor(b, c, d);
			byte[] chunk = new byte[2000];
			ByteBuffer2 buffer = new ByteBuffer2();
			int bytesRead;
			while ((bytesRead = ReadDecompressed(chunk, 0, chunk.Length)) > 0)
			{
				buffer.Append(chunk, 0, bytesRead);
			}
			return buffer.ToByteArray();
		}

		public void FeedDecompressor(byte[] b, int c, int d)
		{
			try
			{
				if (inputBuffer == null)
				{
					// A copy of the input range is taken, so the caller may reuse its array; later
					// calls append to the same buffer.
					inputBuffer = new ByteBufferStream(StringHelper.CopyRange(b, c, d));
					inflater = new ZlibInflateStream(inputBuffer);
					inflater.SetFinalFlush(true);
					inflater.SetStopOnEmpty(true);
				}
				else
				{
					inputBuffer.bJ(b, c, d);
				}
			}
			catch (System.IO.IOException f)
			{
				throw new PgpException(f);
			}
		}

		public int ReadDecompressed(byte[] b, int c, int d)
		{
			try
			{
				return inflater.Read(b, c, d);
			}
			catch (System.IO.IOException f)
			{
				throw new PgpException(f);
			}
		}

		public void CloseStreams()
		{
			try
			{
				if (deflater != null)
				{
					deflater.Close();
				}
				if (inflater != null)
				{
					inflater.ou();
				}
			}
			catch (System.IO.IOException f)
			{
				throw new PgpException(f);
			}
		}

		public void SetCompressionLevel(int b)
		{
			level = b;
		}
	}
}
