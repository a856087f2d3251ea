/*
 * Exposes a ZipOutputStream through IStreamOperations, choosing the output layer by target type: a
 * FileAccessor gets a MarkableStreamSink, which supports restore points and header patching, and a
 * ByteStream2 gets a BufferedOutputStream without a chunk sink. Callers start an entry with
 * SetStreamOptions, write data, close it with RewindStream, and finish with DisposeStream or
 * Close.
 */
using System.Security.Cryptography;

namespace Ixvazo {
	internal sealed class ZipOutputWrapper : IStreamOperations {
		private ZipOutputStream zipStream;

		public void AddEntries(ZipEntry[] entries) {
			zipStream.AddEntries(entries);
		}

		public void SetAutoFlush(bool value) {
			zipStream.SetZip64(value);
		}

		public void SetStreamLength(long value) {
			zipStream.SetOffset(value);
		}

		public void SeekStream(int value) {
			zipStream.SetOption(value);
		}


		public void SetStreamBlocking(bool value) {
			// Passes the flag to the current output layer, which decides whether the target is
			// closed on CloseStream; during an AES entry that layer ignores it.
			zipStream.GetOutput().SetStreamFlag(value);
		}

		public ZipOutputWrapper(FileAccessor stream, EncoderBase comp, string encoding) {
			zipStream = new ZipOutputStream((IStreamState) new MarkableStreamSink(stream), comp, encoding);
		}

		public ZipOutputWrapper(ByteStream2 stream, EncoderBase comp, string encoding) {
			zipStream = new ZipOutputStream(new BufferedOutputStream(stream, null), comp, encoding);
		}
		/* ---------------------------------------------------------------------------
		 * Method: SetStreamOptions
		 * Purpose: Start an entry inside the archive
		 * Parameters: The entry
		 * Returns: 
		 * ---------------------------------------------------------------------------
		 */

		public void SetStreamOptions(ZipEntry entry) {
			zipStream.PutNextEntry(entry);
		}

		public void WriteDataDescriptor() {
			zipStream.WriteDataDescriptor();
		}
		public void RewindStream() {
			zipStream.CloseEntry();
		}
		public void WriteStreamData(byte[] data, int offset, int length) {
			zipStream.Write(data, offset, length);
		}

		public void SkipStream(int value) {
			byte[] abyte0 = new byte[1];
			abyte0[0] = (byte) value;
			WriteStreamData(abyte0, 0, 1);
		}

		public void DisposeStream() {
			zipStream.Start();
		}

		public void Close() {
			zipStream.FlushOutput();
		}

		public void SetStreamLabel(string label) {
			zipStream.SetPassword(label);
		}

		public void MarkRestorePoint() {
			zipStream.MarkRestorePoint();
		}

		public void RestoreToMark() {
			// Throws unless the output is a MarkableStreamSink with a restore mark, that is, only
			// with the FileAccessor constructor.
			zipStream.RestoreToMark();
		}
	} // class ZipOutputWrapper
}
