/*
 * Presents a ZipOutputStream as a ByteStream2, wrapping the target and optional chunk sink in a
 * BufferedOutputStream. Entry data goes through WriteStreamData, while other members map onto zip
 * settings: SetAutoFlush toggles Zip64 sizes in descriptors and the Zip64 end record,
 * SetStreamLabel sets the archive comment, and DisposeStream writes the central directory.
 */
namespace Ixvazo {
	internal sealed class ZipDeflateOutputStream : ByteStream2, IStreamOperations
	{
		/// <summary>
		/// Null when built with the parameterless constructor; every other member then fails until
		/// it is set.
		/// </summary>
		protected internal ZipOutputStream zipStream;

		public ZipDeflateOutputStream() : base() {
		}

		public void SetStreamLength(long value) {
			zipStream.SetOffset(value);
		}

		public ZipDeflateOutputStream(ByteStream2 stream, EncoderBase comp, string encoding, IChunkSink sink) : base() {
			zipStream = new ZipOutputStream(new BufferedOutputStream(stream, sink), comp, encoding);
		}

		public ZipDeflateOutputStream(ByteStream2 stream, string encoding, IChunkSink sink) : base() {
			zipStream = new ZipOutputStream(new BufferedOutputStream(stream, sink), encoding);
		}

		public void SetAutoFlush(bool value) {
			zipStream.SetZip64(value);
		}

		public void SeekStream(int value) {
			zipStream.SetOption(value);
		}


		public void SetStreamBlocking(bool value) {
			zipStream.GetOutput().SetStreamFlag(value);
		}

		public void SetStreamOptions(ZipEntry entry) {
			zipStream.PutNextEntry(entry);
		}

		public void RewindStream() {
			zipStream.CloseEntry();
		}

		public override void WriteStreamData(byte[] data, int offset, int length) {
			zipStream.Write(data, offset, length);
		}

		public void SkipStream(int value) {
			byte[] abyte0 = new byte[1];
			abyte0[0] = (byte) value;
			WriteStreamData(abyte0, 0, 1);
		}

		public void DisposeStream() {
			zipStream.Start(); // finish
		}

		/// <summary>
		/// Writes the central directory if not yet done, then closes the buffered output.
		/// </summary>
		public override void Close() { // close
			zipStream.FlushOutput();
		}

		public void SetStreamLabel(string label) {
			zipStream.SetPassword(label);
		}
	} // class ZipDeflateOutputStream
}
