/*
 * Drives one-shot compression and decompression for a selected format: A picks raw (V), the
 * RHj/RHA pair (I) or GZIP (krr). Input is staged with c. M compresses it into an in-memory buffer
 * and emits the result, while v feeds it through a header detector into krv and emits the
 * decompressed chunks. Output reaches the RAC listener and, during h or mU, is also collected for
 * Y. s closes everything and restores the defaults.
 */
using System;
using System.IO;
namespace talvoria {
	internal sealed partial class RlD : iGH {
		public static int V = 0;
		public static int I = 1;
		public static int krr = 2;
		public int A;
		private byte[] pendingData;
		private RAC listener;
		private RCQ outputBuffer;
		private RCD compressor;
		private RAU decompressor;
		private bool collecting;
		private RlO headerDetector;
		private bool streamOption;
		private string encodingName = "";
		private RBV collected = new RBV();
		private int level = 4;
		public RlD(Object listenerObject, Object inner):base(inner) {
			if (listenerObject is RAC) {
				listener = (RAC)listenerObject;
			}
		}
		public int U() {
			return level;
		}
		public void L(int value) {
			level = value;
		}
		public bool T() {
			return streamOption;
		}
		public void s(bool value) {
			streamOption = value;
		}
		public int p() {
			return A;
		}
		public void B(int value) {
			A = value;
		}
		/// <summary>
		/// Returns null when A matches no known format.
		/// </summary>
		private RAU CreateDecompressor(Stream source) {
			try {
				RAU result = null;
				if ((A == krr)) {
					result = new RlC((RCD)source);
				}
				else {
					if ((A == I)) {
						result = new RHA((RCD)source, false);
						((RHA)result).f(true);
					}
					else {
						if ((A == V)) {
							result = new RAU((RCD)source);
						}
					}
				}
				if (result != null) {
					result.U(streamOption);
				}
				return result;
			}
			catch (IOException ex) {
				throw new RBi(ex);
			}
		}
		/// <summary>
		/// Header-parse IOExceptions are ignored here.
		/// </summary>
		public Stream n(Stream source) {
			RCD wrapped = new RCD(source);
			RAU reader = CreateDecompressor(wrapped);
			if (reader is RlC) {
				try {
					((RlC)reader).B(encodingName);
				}
				catch (IOException ) {
				}
			}
			else {
				if (reader is RHA) {
					try {
						((RHA)reader).Y();
					}
					catch (IOException ) {
					}
				}
			}
			return new RBj(reader);
		}
		private RCD CreateCompressor(Stream target) {
			RlH writer = null;
			if ((A == krr)) {
				writer = new Rlz((RCD)target);
			}
			else {
				if ((A == I)) {
					writer = new RHj((RCD)target);
				}
				else {
					if ((A == V)) {
						writer = new RlH((RCD)target);
					}
				}
			}
			if (writer != null) {
				writer.q(streamOption);
				writer.D(level);
			}
			// Writer settings apply only when A matches a format, otherwise RBY gets null.
			return new RBY(writer);
		}
		public Stream e(Stream target) {
			return (Stream)CreateCompressor(target);
		}
		/// <summary>
		/// Creates the buffer and compressor lazily, compresses the staged data once, and emits
		/// what the buffer holds. finish flushes, closes and drops both; otherwise the buffer is
		/// emptied for the next call.
		/// </summary>
		public void M(bool finish) {
			try {
				if (compressor == null) {
					if (outputBuffer == null) {
						outputBuffer = new RCQ();
					}
					compressor = CreateCompressor((RCD)outputBuffer);
				}
				if (pendingData != null && pendingData.Length != 0) {
					compressor.EN(pendingData, 0, pendingData.Length);
					pendingData = null;
				}
				if (finish) {
					compressor.AV();
					compressor.tG();
					compressor = null;
				}
				byte[] output = outputBuffer.X();
				EmitCompressed(output);
				if (finish) {
					outputBuffer = null;
				}
				else {
					outputBuffer.h();
				}
			}
			catch (IOException ex) {
				throw new RBi(ex);
			}
		}
		public void v() {
			try {
				if (krv == null) {
					krv = new Rll();
				}
				if (headerDetector == null) {
					if ((krr == A)) {
						headerDetector = new Rle();
					}
					else {
						if ((I == A)) {
							headerDetector = new RlU();
						}
						else {
							headerDetector = new RlO();
						}
					}
				}
				// Until the detector reports a full header, pending data goes to it. Bytes after
				// the header go to krv, and an incomplete header ends the call.
				if (!headerDetector.a()) {
					int headerLength = headerDetector.I(pendingData, 0, pendingData.Length);
					if (headerDetector.a()) {
						krv.J(pendingData, headerLength, pendingData.Length);
						pendingData = null;
					}
					else {
						pendingData = null;
						return;
					}
				}
				if (pendingData != null && pendingData.Length != 0) {
					krv.L(pendingData);
					pendingData = null;
				}
				if (decompressor == null) {
					decompressor = CreateDecompressor(krv);
					decompressor.p(true);
					decompressor.T(true);
				}
				byte[] chunk;
				chunk = new byte[1048576];
				// Reads in 1 MiB rounds while the decompressor reports data available.
				while (decompressor.tS() > 0) {
					int read = decompressor.EF(chunk, 0, chunk.Length);
					if (read <= 0) {
						break;
					}
					EmitDecompressed(chunk, 0, read);
				}
				krv.h();
			}
			catch (IOException ex) {
				throw new RBi(ex);
			}
		}
		/// <summary>
		/// Restores defaults and closes each part, ignoring close failures.
		/// </summary>
		public void s() {
			streamOption = true;
			level = 4;
			A = 0;
			if (compressor != null) {
				try {
					compressor.tG();
				}
				catch (IOException ) {
				}
				compressor = null;
			}
			if (outputBuffer != null) {
				try {
					outputBuffer.tG();
				}
				catch (IOException ) {
				}
				outputBuffer = null;
			}
			if (decompressor != null) {
				try {
					decompressor.tG();
				}
				catch (IOException ) {
				}
				decompressor = null;
			}
			if (krv != null) {
				try {
					krv.v();
				}
				catch (IOException ) {
				}
				krv = null;
			}
			pendingData = null;
			headerDetector = null;
			collected.B();
			collecting = false;
		}
		public void c(byte[] data) {
			pendingData = data;
		}
		public byte[] q() {
			return pendingData;
		}
		private void EmitCompressed(byte[] data) {
			if (data != null && data.Length != 0) {
				if (collecting) {
					collected.U(data);
				}
				if (listener != null) {
					listener.EG(data);
				}
			}
		}
		private void EmitDecompressed(byte[] data, int offset, int count) {
			if (data != null && data.Length != 0 && count > 0) {
				// The read buffer is reused each round, so a copy is emitted.
				byte[] copy = new byte[count];
				RBH.Y(data, offset, copy, 0, count);
				if (collecting) {
					collected.U(copy);
				}
				if (listener != null) {
					listener.EV(copy);
				}
			}
		}
		public override void FG(int code, string message) {
			if (listener != null) {
				listener.mu(code, message);
			}
		}
		public byte[] Y() {
			return collected.h();
		}
		/// <summary>
		/// Collects only this final compression's output for Y.
		/// </summary>
		public void h() {
			try {
				collecting = true;
				collected.B();
				M(true);
			}
			finally {
				collecting = false;
			}
		}
		public void mU() {
			try {
				collecting = true;
				collected.B();
				v();
			}
			finally {
				collecting = false;
			}
		}
	}
}
