/*
 * Runs an EncoderBase and sends its output to an IStreamState. Write feeds input in slices of at
 * most 1000 bytes and calls Encode until each slice is consumed. Finish drains the encoder to idle
 * and then appends its sync-flush bytes; Start runs the encoder until it reports flushed. Every
 * output chunk passes through ProcessOutput. When rollingHash is set, ProcessOutput XORs each byte
 * with the key stream and then updates the keys with the unencrypted byte.
 */
namespace Ixvazo {
	internal class EncoderDriver {
		protected internal ZipCryptoKeys rollingHash;
		private byte[] outputBuffer;
		protected internal EncoderBase encoder;
		protected internal IStreamState output;

		public EncoderDriver (IStreamState stream, EncoderBase encoder) {
			output = stream;
			outputBuffer = new byte[4096];
			this.encoder = encoder;
		}

		/// <summary>
		/// RawEncoder is the default, and SetOption changes the level only for that encoder type.
		/// </summary>
		public EncoderDriver (IStreamState stream) : this (stream, new RawEncoder ()) {
		}

		public IStreamState GetOutput () {
			return output;
		}

		public void SetOption (int value) {
			if (encoder is RawEncoder) {
				((RawEncoder) encoder).SetLevel (value);
			}
		}

		private int EncodeChunk () {
			int count = encoder.Encode (outputBuffer, 0, outputBuffer.Length);
			ProcessOutput (outputBuffer, count);
			return count;
		}

		public void ProcessOutput (byte[] data, int count) {
			if (rollingHash != null) {
				for (int index = 0; index < count; index++) {
					byte encrypted = (byte) (data[index] ^ rollingHash.GetKeyStreamByte ());
					rollingHash.UpdateKeys (data[index]);
					data[index] = encrypted;
				}
			}
			if (count > 0) {
				output.WriteStreamBuffer (data, 0, count);
			}
		}

		public virtual void Write (byte[] data, int offset, int count) {
			while (count > 0) {
				int chunk = count < 1000 ? count : 1000;
				encoder.SetInput (data, offset, chunk);
				while (!encoder.IsInputConsumed ()) {
					// Zero output while input remains means no progress, so the loop throws
					// instead of spinning.
					if (EncodeChunk () <= 0 && !encoder.IsInputConsumed ()) {
						throw new System.IO.IOException ("Failed to deflate input.");
					}
				}
				offset += chunk;
				count -= chunk;
			}
		}

		public virtual void Start () {
			encoder.StartEncoding ();
			while (!encoder.IsFlushed ()) {
				EncodeChunk ();
			}
			output.ResetStream ();
		}

		public virtual void Finish () {
			encoder.FinishEncoding ();
			while (!encoder.IsIdle ()) {
				// Same no-progress guard as Write, applied while draining to idle.
				if (EncodeChunk () <= 0 && !encoder.IsIdle ()) {
					throw new PgpException (199, "Unable to deflate all input.");
				}
			}
			int count = encoder.FlushOutput (outputBuffer, 0, outputBuffer.Length);
			if (count > 0) {
				output.WriteStreamBuffer (outputBuffer, 0, count);
			}
			output.ResetStream ();
		}

		public virtual void FlushOutput () {
			output.CloseStream ();
		}

		/// <summary>
		/// Little-endian: 0x1234 is written as 0x34 then 0x12. WriteInt and WriteLong stack this
		/// the same way, low half first.
		/// </summary>
		protected internal void WriteShort (int value) {
			output.SetStreamMode ((byte) value);
			output.SetStreamMode ((byte) (value >> 8));
		}

		protected internal void WriteInt (int value) {
			WriteShort (value);
			WriteShort (value >> 16);
		}

		protected internal void WriteLong (long value) {
			WriteInt ((int) value);
			WriteInt ((int) (value >> 32));
		}
	}
}
