namespace Ixvazo {
	/** This FilterOutputStream deflates the data written to it using the deflate
	  compression method, encapsulated with the zlib format information. */
	internal sealed class ZlibDeflateStream : DeflateOutputStream {
		/* To compute the Adler-32 checksum */
		private Adler32 adler = new Adler32();

		private static byte[] ZlibHeader={120, unchecked((byte) 156)};

		public ZlibDeflateStream(ByteStream2 stream) :base(stream) {
		}

		public ZlibDeflateStream(ByteStream2 stream, bool syncFlush) :base(stream) {
			SetSyncFlush(syncFlush);
		}

		public override void Write(byte[] buffer, int offset, int length) {
			base.Write(buffer, offset, length);
			// The checksum is updated only after the base write returns, so a failed write leaves
			// it unchanged.
			adler.Update(buffer, offset, length);
		}

        protected internal override void WriteHeader() {
			output.WriteStreamBuffer(ZlibHeader, 0, 2);
		}

		protected internal override void WriteTrailer() {
			byte[] checksum=adler.GetChecksumBytes();
			output.WriteStreamBuffer(checksum, 0, checksum.Length);
		}
	} //ZlibDeflateStream
}
