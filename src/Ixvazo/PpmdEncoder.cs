/*
 * Encodes data with a PpmdModel. The first Encode in state 0 writes a two-byte parameter header,
 * creates and initializes the model, then switches to state 3. Every call in state 0 or 3 runs the
 * model's range coder into the bit buffer and copies out as much as fits. State 1 writes the
 * header and creates the model if needed, runs a final encode and moves to state 2. A model result
 * of 1 also ends in state 2.
 */
using System;

namespace Ixvazo {
	internal sealed class PpmdEncoder : EncoderBase {
		private bool headerWritten;
		private PpmdModel model;
		private int modelOrder = 16;
		private int memorySize = 64;

		public PpmdEncoder (int modelOrder, int memorySize) {
			this.modelOrder = modelOrder;
			this.memorySize = memorySize;
			bitBuffer = new BitBuffer2 ();
			state = 0;
			totalProcessed = 0L;
			scratchBuffer = new byte[65535];
			phase = 0;
			isReady = 0;
			Reset ();
		}

		public override int Encode (byte[] output, int offset, int length) {
			int header;
			PpmdModel.RangeEncoder encoder;
			try {
				switch (state) {
				case 0:
				case 3:
					if (state == 0) {
						// Order − 1 fills the low four bits and memorySize − 1 sits above them.
						// Order 6 with memory 16 gives 5 | 240 = 245, written as bytes 245 and 0.
						header = 65535 & (modelOrder - 1 | (memorySize - 1 << 4));
						bitBuffer.WriteBits (header & 255, 8);
						bitBuffer.WriteBits ((header >> 8) & 255, 8);
						model = new PpmdModel (modelOrder, memorySize);
						if (!model.Initialize (0L)) {
							throw new PgpException (153, "Memory allocation for PPMd failed!");
						}
						state = 3;
					}
					headerWritten = true;
					encoder = new PpmdModel.RangeEncoder (this);
					int result = model.Encode (encoder, bitBuffer);
					int count = CopyOutput (output, offset, length);
					// State 2 lets IsFlushed become true once the bit buffer has been drained.
					if (result == 1) {
						state = 2;
					}
					return count;
				case 1:
					if (!headerWritten) {
						header = 65535 & (modelOrder - 1 | (memorySize - 1 << 4));
						bitBuffer.WriteBits (header & 255, 8);
						bitBuffer.WriteBits ((header >> 8) & 255, 8);
					}
					if (model == null) {
						model = new PpmdModel (modelOrder, memorySize);
						if (!model.Initialize (0L)) {
							throw new PgpException (153, "Memory allocation for PPMd failed!");
						}
					}
					PpmdModel.RangeEncoder finalEncoder = new PpmdModel.RangeEncoder ();
					model.Encode (finalEncoder, bitBuffer);
					int written = CopyOutput (output, offset, length);
					state = 2;
					headerWritten = false;
					return written;
				}
				return 0;
			} catch (System.Exception) {
				throw new PgpException (101, "Error encoding data.");
			}
		}
	}
}
