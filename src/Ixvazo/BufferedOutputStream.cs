/*
 * Collects single bytes in a 1000-byte buffer and forwards every write, in order, to a target
 * stream, a chunk sink, or both. When only a seekable target is present it also records named
 * positions, so a caller can jump back to a mark, overwrite bytes there, and return to where
 * writing stopped.
 */
using System;
using System.IO;

namespace Ixvazo {
	internal sealed class BufferedOutputStream : IStreamState {
		internal long position;
		private ByteStream2 target;
		private IChunkSink chunkSink;
		/// <summary>
		/// Number of bytes held in buffer; every path to the target or sink drains these first, so
		/// byte order is kept.
		/// </summary>
		internal int bufferCount;

		private bool closeTarget;
		public void SetStreamFlag(bool value) {
		   closeTarget=value;
		}
		
		internal ObjectList markNames = new ObjectList();
		internal ObjectList markPositions = new ObjectList();
		internal byte[] buffer = new byte[1000];

		public BufferedOutputStream(ByteStream2 stream, IChunkSink sink) {
			target = stream;
			chunkSink = sink;
		}

		/// <summary>
		/// Buffered single bytes go out first, then data is written straight through without
		/// entering the buffer; a zero length only drains the buffer.
		/// </summary>
		public void WriteStreamBuffer(byte[] data, int offset, int length) {
			if (bufferCount != 0) {
				if (target != null) {
					target.WriteStreamData(buffer, 0, bufferCount);
				}
				if (chunkSink != null) chunkSink.WriteChunk(buffer, 0, bufferCount);
				bufferCount = 0;
			}

			if (length != 0) {
				if (target != null) target.WriteStreamData(data, offset, length);
				if (chunkSink != null) chunkSink.WriteChunk(data, offset, length);
			}
		}

		public void SetStreamMode(int value) {
			if (bufferCount == buffer.Length) {
				if (target != null) target.WriteStreamData(buffer, 0, buffer.Length);
				if (chunkSink != null) chunkSink.WriteChunk(buffer, 0, buffer.Length);
				bufferCount = 0;
			}
			buffer[bufferCount++] = (byte)value;
		}

		public void ResetStream() {
			WriteStreamBuffer((byte[])null, 0, 0);
			if (target != null) {
				target.Flush();
			}
		}

		public void CloseStream() {
			WriteStreamBuffer((byte[])null, 0, 0);
			// The target is closed only after SetStreamFlag(true); otherwise it is only drained.
			if (target != null && closeTarget) {
				target.Close();
			}
		}

		public void SetStreamName(string name) {
			if (target != null && chunkSink == null && target.BaseStream.CanSeek) {
				// Draining first makes BaseStream.Position include buffered bytes, so the mark
				// points at the next byte written.
				WriteStreamBuffer((byte[])null, 0, 0);

				markNames.Add(name);
				markPositions.Add(target.BaseStream.Position);
			}
		}

		public bool HasStreamName(string name) {
			if ((chunkSink != null) || (target == null) || !target.BaseStream.CanSeek) return false;
			
			WriteStreamBuffer((byte[])null, 0, 0);
			// Saves the current end so FlushStream can return to it after the overwrite.
			position = target.BaseStream.Position;
			
			// Searches from the end, so the latest mark with a duplicate name wins.
			for (int i=markNames.GetCount()-1; i >=0 ; i--) {
				if (((string)markNames.Get(i)).Equals(name)) {
					target.BaseStream.Seek((long)markPositions.Get(i), SeekOrigin.Begin);
					return true;
				}
			}
			
			return false;
		}

		public void FlushStream() {
			if ((chunkSink != null) || (target == null) || !target.BaseStream.CanSeek) return;
			
			WriteStreamBuffer((byte[])null, 0, 0);
			target.BaseStream.Seek(position, SeekOrigin.Begin);
		}

		public bool IsStreamOpen() {
			// Returns false only when marks work (seekable target, no sink);
			// ZipOutputStream.GetFlags sets the data descriptor bit when this returns true.
			if ((chunkSink == null) && (target != null) && target.BaseStream.CanSeek) return false;
			return true;
		}
	}
}
