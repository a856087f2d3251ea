using System.Security.Cryptography;
namespace Ixvazo
{
	/// <summary>
	/// A filter that computes a hash value while writing bytes.
	/// </summary>
	internal sealed class HashingWriter:ByteStream2
	{
		/// <summary>
		/// The hash algorithm.
		/// </summary>
		private HashAlgorithm hashAlgorithm;
		/// <summary>
		/// The writer.
		/// </summary>
		private ByteStream2 writer;
		/// <summary>
		/// The computed flag.
		/// </summary>
		private bool computed;
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">the hash algorithm name.</param>
		/// <param name="writer">the writer.</param>
		internal HashingWriter(string name, ByteStream2 writer):this(CryptoUtilities.CreateHashAlgorithm(name), writer)
		{
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="algorithm">the hash algorithm.</param>
		/// <param name="writer">the writer.</param>
		internal HashingWriter(HashAlgorithm algorithm, ByteStream2 writer)
		{
			hashAlgorithm = algorithm;
			this.writer = writer;
		}
		
		/// <summary>
		/// Writes a byte.
		/// </summary>
		/// <param name="value">the byte to write.</param>
		/// <exception cref="System.IO.IOException">if the stream can not be written to.</exception>
		public override void WriteByte(int value)
		{
			this.Write(new byte[]{(byte) value}, 0, 1);
		}
		
		/// <summary>
		/// Writes a byte array.
		/// </summary>
		/// <param name="buffer">the bytes to write.</param>
		/// <exception cref="System.IO.IOException">if the stream can not be written to.</exception>
		
		public override void WriteBytes(byte[] buffer)
		{
			this.Write(buffer, 0, buffer.Length);
		}
		
		/// <summary>
		/// Writes a part of a byte array and adds it to the hash.
		/// </summary>
		/// <param name="buffer">array of bytes to write from.</param>
		/// <param name="offset">index to start writing from</param>
		/// <param name="count">number of bytes to write</param>
		/// <exception cref="System.IO.IOException">if the stream can not be written to.</exception>
		
		public override void Write(byte[] buffer, int offset, int count)
		{
			// Bytes go to the underlying writer before they are hashed, so if hashing fails the
			// bytes have already been written.
			writer.Write(buffer, offset, count);
			try
			{
				// TransformBlock only feeds the hash; the output buffer is the input itself, and
				// the bytes are not changed.
				hashAlgorithm.TransformBlock(buffer, offset, count, buffer, offset);
			}
			catch (CryptoException2)
			{
				// Hash failures surface as IOException so callers of the stream need only one
				// failure type.
				throw new System.IO.IOException("Could not compute hash.");
			}
		}

		/// <summary>
		/// Finishes the hash computation.
		/// </summary>
		private void FinishHash()
		{
			
			try
			{
				// The final block is empty because all data has already been fed through
				// TransformBlock.
				hashAlgorithm.TransformFinalBlock(PlatformInfo.EmptyBytes, 0, 0);
			}
			catch (CryptoException2)
			{
				throw new PgpException(751, "Could not compute hash.");
			}
			finally
			{
				// The flag is set even when finishing fails, so a second GetHash or Close does not
				// try to finish again.
				computed = true;
			}
		}
		
		
		/// <summary>
		/// Return the hash.
		/// </summary>
		public byte[] GetHash()
		{
			if (!computed)
			{
				// The hash is finished on first request; any Write after that is not covered by
				// the returned value.
				this.FinishHash();
			}
			return CryptoUtilities.GetHashValue(hashAlgorithm);
		}
		
		/// <summary>
		/// Flushes the stream.
		/// </summary>
		/// <exception cref="System.IO.IOException">if the stream can not be written to.</exception>
		public override void Flush()
		{
			writer.Flush();
		}
		
		/// <summary>
		/// Flushes the stream and then closes the stream and the underlying stream.
		/// </summary>
		/// <exception cref="System.IO.IOException">if the stream can not be written to.</exception>
		public override void Close()
		{
			// Flush first and close the writer before the hash is finished, so a failing hash
			// never leaves the file open.
			this.Flush();
			writer.Close();
			if (!computed)
			{
				this.FinishHash();
			}
		}
	}
}
