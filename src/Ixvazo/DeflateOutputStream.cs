/*
 * Compresses written bytes through an EncoderDriver into a BufferedOutputStream. The overridable
 * WriteHeader runs before the first data and WriteTrailer runs at close, so subclasses can frame
 * the raw deflate data. Flush pushes out pending compressed output without ending the stream.
 * Close finishes the data, writes the trailer and closes the output, after which Write and Flush
 * throw.
 */
using System;

namespace Ixvazo {
	internal class DeflateOutputStream : ByteStream2 {
		protected internal EncoderDriver driver;
		protected internal IStreamState output;
		protected internal bool headerWritten;
		internal bool closed = true;

		/// <summary>
		/// Leaves output and driver null; a subclass constructor must assign both before anything
		/// is written.
		/// </summary>
		public DeflateOutputStream () {
			output = null;
			driver = null;
			closed = false;
		}

		public DeflateOutputStream (ByteStream2 target) {
			output = new BufferedOutputStream (target, null);
			driver = new EncoderDriver (output);
			headerWritten = false;
			closed = false;
		}

		internal void SetSyncFlush (bool value) {
			if (output != null) {
				output.SetStreamFlag (value);
			}
		}

		internal void SetLevel (int value) {
			driver.SetOption (value);
		}

		protected internal virtual void WriteHeader () {
		}

		protected internal virtual void WriteTrailer () {
		}

		public override void WriteByte (int value) {
			byte[] single = new byte[1];
			single[0] = (byte) value;
			Write (single, 0, 1);
		}

		public override void WriteByte (byte[] buffer) {
			Write (buffer, 0, buffer.Length);
		}

		public override void Write (byte[] buffer, int offset, int count) {
			if (closed) {
				throw new System.IO.IOException ("Output stream was already closed.");
			}
			if (offset < 0 || offset + count > buffer.Length) {
				throw new System.Exception ("Array index out of bounds.");
			}
			// The header is written lazily on the first Write. Close writes it for a stream that
			// never received data.
			if (!headerWritten) {
				WriteHeader ();
				headerWritten = true;
			}
			driver.Write (buffer, offset, count);
		}

		public override void Close () {
			if (closed) {
				return;
			}
			if (!headerWritten) {
				WriteHeader ();
			}
			// The encoder is driven until it reports flushed, so all compressed data precedes the
			// trailer.
			driver.Start ();
			WriteTrailer ();
			output.ResetStream ();
			output.CloseStream ();
			closed = true;
		}

		public override void Flush () {
			if (closed) {
				throw new System.IO.IOException ("Output stream was already closed.");
			}
			driver.Finish ();
			output.ResetStream ();
		}

		protected internal void WriteShort (int value) {
			driver.WriteShort (value);
		}

		protected internal void WriteInt (int value) {
			driver.WriteInt (value);
		}

		protected internal void WriteLong (int value) {
			driver.WriteLong (value);
		}
	}
}
