using System.IO;
using Org.BouncyCastle.Utilities.Bzip2;

namespace Ixvazo
{
	/// <summary>
	/// Bzip2 writer: bytes written are compressed in blocks of blockSize * 100000 bytes (1 to 9;
	/// BouncyCastle clamps other values), and the compressed stream, header "BZh" included, goes to
	/// the target and to the chunk sink.
	/// Close writes the last block and the stream trailer; the target is closed only when
	/// SetSyncFlush(true) was called.
	/// </summary>
	internal sealed class Bzip2DeflateStream : ByteStream2
	{
		private BufferedOutputStream output;
		private Stream chunks;
		private bool closed;

		internal Bzip2DeflateStream(ByteStream2 target, int blockSize, IChunkSink sink)
			: this(target, blockSize, sink, 4096)
		{
		}

		/// <param name="bufferSize">Compressed bytes are handed on in pieces of up to this size.</param>
		internal Bzip2DeflateStream(ByteStream2 target, int blockSize, IChunkSink sink, int bufferSize)
			: base((Stream)null)
		{
			output = new BufferedOutputStream(target, sink);
			chunks = new BufferedStream(new ChunkStream(output), bufferSize > 0 ? bufferSize : 4096);
			stream = new CBZip2OutputStreamLeaveOpen(chunks, blockSize);
		}

		internal void SetSyncFlush(bool value)
		{
			output.SetStreamFlag(value);
		}

		public override void Close()
		{
			if (closed)
			{
				return;
			}
			closed = true;
			stream.Close();
			chunks.Flush();
			output.CloseStream();
		}

		/// <summary>Hands each write of the compressor on to the target and the chunk sink.</summary>
		private sealed class ChunkStream : Stream
		{
			private readonly BufferedOutputStream target;

			internal ChunkStream(BufferedOutputStream target)
			{
				this.target = target;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				target.WriteStreamBuffer(buffer, offset, count);
			}

			public override void Flush()
			{
			}

			public override bool CanRead { get { return false; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new System.NotSupportedException(); } }
			public override long Position { get { throw new System.NotSupportedException(); } set { throw new System.NotSupportedException(); } }
			public override int Read(byte[] buffer, int offset, int count) { throw new System.NotSupportedException(); }
			public override long Seek(long offset, SeekOrigin origin) { throw new System.NotSupportedException(); }
			public override void SetLength(long value) { throw new System.NotSupportedException(); }
		}
	}
}
