/*
  Deflates the given input data and return a byte array containing the output.
*/

using System.IO;

namespace Ixvazo {
	internal sealed class ZlibDeflater {
		/// <summary>
		/// The two-byte zlib header: deflate with a 32K window and the default level flag.
		/// </summary>
		private static byte[] ZlibHeader={120, unchecked((byte)156)};
		private byte[] outputBuffer;
		private EncoderBase compressor;
		private bool headerWritten = false;
		private Adler32 adler = new Adler32();

		public ZlibDeflater() : base() {
			outputBuffer = new byte[4096];
			compressor = (EncoderBase) new RawEncoder();
		}

		/**
		  Sets the the compression level of this deflater.
		  @param level The compression level.
		*/
    
		public void SetLevel(int level) {
			if (compressor is RawEncoder) ((RawEncoder)compressor).SetLevel(level);
		}

		/**
		  Drains the contents of the internal deflater buffer
		  to the given byte buffer.
		  @param bufout The buffer to write the data to.
		  @return The number of bytes written.
		*/
		private int DrainInto(ByteBuffer2 bufout) {
			int n = compressor.Encode(outputBuffer, 0, outputBuffer.Length);

			if (n > 0) bufout.Append(outputBuffer, 0, n);

			return n;
		}

		/**
		  Deflates the given input data and returns a byte
		  array containing the output.
		  @param buffer The input data.
		  @return A byte array containing the output. 
		*/
		public byte[] Compress(byte[] buffer) {
			return Compress(buffer, 0, buffer.Length);
		}

		/**
		  Deflates the given input data and returns a byte
		  array containing the output.
		  @param bufin The input data.
		  @param off Start index into the input buffer
		  @param len Number of bytes to deflate
		  @return A byte array containing the output.
		*/
  
		public byte[] Compress(byte[] bufin, int off, int len) {
			ByteBuffer2 bufout = new ByteBuffer2();

			if (!headerWritten) {
				WriteHeader(bufout);
				headerWritten = true;
			}

			// The checksum covers the uncompressed input before it is compressed.
			adler.Update(bufin, off, len);

			// Input goes to the compressor in slices of up to 1000 bytes, each drained until
			// consumed.
			while (len>0) {
				int n = len < 1000 ? len : 1000;
				compressor.SetInput(bufin, off, n);
  
				while (!compressor.IsInputConsumed()){
					// Stops with an error if nothing is drained and the input is still not
					// consumed.
					if (DrainInto(bufout)<=0 && !compressor.IsInputConsumed()){
						throw new IOException("Failed to deflate input.");
					}
				}
				off += n;
				len -= n;
			}

			return bufout.ToByteArray();
		}
  

		/**
		  Deflates the remaining data in the compressor buffer. 
		  @return A byte array containing the output.
		*/
		public byte[] Finish() {
			ByteBuffer2 buf=new ByteBuffer2();
			// Writes the header even when Finish is called without any earlier Compress call.
			if (!headerWritten) {
				WriteHeader(buf);
			}
			buf.Append(FlushCompressor());
			compressor.StartEncoding();
			while(!compressor.IsFlushed()) {
				DrainInto(buf);
			}
			// The Adler-32 trailer comes last, after every compressed byte.
			WriteChecksum(buf);
			return buf.ToByteArray();
		}


		/**
		  Flushes the remaining input in the internal compressor buffer.
		  @return A byte array containing the output.
		*/
		public byte[] FlushCompressor() {
			ByteBuffer2 buf=new ByteBuffer2();

			// Pending input is forced out before the buffered output is drained.
			compressor.FinishEncoding();

			while(!compressor.IsIdle()){
				if (DrainInto(buf) <= 0 && !compressor.IsIdle()){
					throw new PgpException(199,"Unable to deflate all input.");
				}
			}

			int n = compressor.FlushOutput(outputBuffer, 0, outputBuffer.Length);

			buf.Append(outputBuffer, 0, n);
			return buf.ToByteArray();
		}


		/**
		  Writes header information to the output buffer.
		  @param bufout The buffer to write the data to.
		*/
		private void WriteHeader(ByteBuffer2 bufout) {
			bufout.Append(ZlibHeader, 0, 2);
		}


		/**
		  Writes the compressed data's checksum to the output buffer.
		  @param bufout The buffer to write the data to.
		*/
		private void WriteChecksum(ByteBuffer2 bufout) {
			byte[] tmpbuf=adler.GetChecksumBytes();
			bufout.Append(tmpbuf, 0, tmpbuf.Length);
		}
	}
}
