/*
 * Writes straight to a FileAccessor and supports named marks and truncation, letting a zip writer
 * seek back to patch earlier bytes or roll the file back to a saved mark.
 */
using System;


namespace Ixvazo {
	internal sealed class MarkableStreamSink : IStreamState {
		private bool closeOnFinish;
		// initially false, can be changed 
		// through SetStreamFlag.
		internal long savedPosition;
		private FileAccessor file;
		public void SetStreamFlag(bool value) {
		   closeOnFinish=value;
		}
		
		internal ObjectList markNames = new ObjectList();
		internal ObjectList markPositions = new ObjectList();

		public MarkableStreamSink(FileAccessor accessor) {
			file = accessor;
		}

		public void WriteStreamBuffer(byte[] data, int offset, int length) {
			file.WriteRange(data, offset, length);
		}

		public void SetStreamMode(int value) {
			file.WriteSingleByte(value);
		}

		public void ResetStream() {
		}

		public void CloseStream() {
			try {
				// Truncates the file at the current position, dropping anything past it; the
				// finally block still closes it when SetStreamFlag(true) was set.
				file.SetLength(file.GetPosition());
			} finally {
				if (closeOnFinish) file.Close();
			}
		}

		public void SetStreamName(string name) {
			markNames.Add(name);
			markPositions.Add(file.GetPosition());
		}

		public bool HasStreamName(string name) {
			// Remembered for FlushStream, which seeks back here; the newest mark with a matching
			// name is used.
			savedPosition = file.GetPosition();
			for (int i=markNames.GetCount() -1; i >=0 ; i--) {
				if (((String)markNames.Get(i)).Equals(name)) {
					file.SeekTo((long)markPositions.Get(i));
					return true;
				}
			}
			return false;
		}

		public void Commit() {
			file.SetLength(file.GetPosition());
		}

		public void FlushStream() {
			file.SeekTo(savedPosition);
		}

		public bool IsStreamOpen() {
			return false;
		}
	}
}
