using System;
using System.IO;
namespace talvoria {
	/// <summary>
	/// Base for encoders driven by repeated Qm calls. l holds the phase: Q before the first call,
	/// krz while consuming input, A once T has asked to finish, Y when finished. Pending input is G
	/// between O and m, and f counts output bytes handed out.
	/// </summary>
	internal abstract class RlA {
		internal const int Q = 0;
		internal const int A = 1;
		internal const int Y = 2;
		internal const int krz = 3;
		/// <summary>
		/// 65535 serves both as the complement written by M and as the 16-bit mask for RlB's
		/// header.
		/// </summary>
		internal const int V = 65535;
		internal const int s = 257;
		public const int J = 1000;
		internal static short ksa = (short)-1;
		internal byte[] ksb;
		internal int R;
		internal int X;
		internal byte[] G;
		internal int O;
		internal int m;
		internal long f;
		internal Rlj t;
		internal int l;
		public abstract int Qm(byte[] buffer, int offset, int count);
		/// <summary>
		/// Resets the phase to Q, the byte counter and the output queue, so the engine can be
		/// driven again from the start.
		/// </summary>
		public virtual void kP() {
			l = 0;
			f = 0L;
			t.K();
			R = 1;
			X = 1;
		}
		public long o() {
			return f;
		}
		/// <summary>
		/// True when all attached input is consumed and the queue holds no whole bytes. RlY keeps
		/// calling Qm until this holds.
		/// </summary>
		public bool B() {
			return O == m && t.T();
		}
		public bool p() {
			return l == Y && t.T();
		}
		public bool q() {
			return l == Q && t.T();
		}
		/// <summary>
		/// Copies queued bytes out and adds the amount to f, so f tracks what the caller actually
		/// received.
		/// </summary>
		public int L(byte[] buffer, int offset, int count) {
			int written = t.L(buffer, offset, count);
			f += written;
			return written;
		}
		/// <summary>
		/// Used only when bits are pending. It writes a 3-bit zero header, pads to a byte boundary
		/// with e, then a 16-bit length of 0 and its complement 65535. This is an empty stored
		/// block, which RAf's stored-block path accepts, and it leaves the output byte-aligned.
		/// </summary>
		public int M(byte[] buffer, int offset, int count) {
			if (t.t > 0) {
				t.I(0, 3);
				t.e();
				t.I(0, 16);
				t.I(V, 16);
			}
			return t.L(buffer, offset, count);
		}
		public void o(byte[] input) {
			I(input, 0, input.Length);
		}
		/// <summary>
		/// Keeps a reference to the array rather than a copy, so the caller must leave it unchanged
		/// until B reports the input consumed.
		/// </summary>
		public void I(byte[] input, int offset, int count) {
			G = input;
			O = offset;
			m = offset + count;
		}
		public void T() {
			l = 1;
		}
		public void h() {
			l = krz;
		}
		/// <summary>
		/// Returns the next input byte as 0–255, or -1 once O reaches m.
		/// </summary>
		internal int v() {
			if (O < m) {
				return G[O++] & 255;
			}
			return -1;
		}
		protected RlA() {
		}
	}
	/// <summary>
	/// Encoder that hands each input byte to an RDm and receives RDm's output through its own Qd
	/// callback rather than through the Rlj queue. For that reason Qm always returns 0 and f grows
	/// inside Qd instead.
	/// </summary>
	internal sealed class RlQ : RlA , RAm, RAT {
		private int bits = 16;
		private RDm encoder;
		private RAT listener;
		public RlQ(int bitsValue) {
			bits = bitsValue;
			l = Q;
			t = new Rlj();
			kP();
		}
		public override int Qm(byte[] buffer, int offset, int count) {
			try {
				switch (l) {
				case Q:
				{
					l = krz;
					// The first call sizes the RDm from count, falling back to 4096 when count is
					// 0 or less, then falls through to feed input.
					encoder = new RDm(null, bits, this, count > 0 ? count : 4096);
					break;
				}

				case krz:
				{
					break;
				}

				// Finishing creates the encoder if no data call ever ran, flushes it with o, and
				// moves to Y. Later calls hit default and return 0.
				case A:
				{
					if (encoder == null) {
						encoder = new RDm(null, bits, this, count);
					}
					encoder.o();
					l = Y;
					return 0;
				}

				default:
				{
					return 0;
				}

				}
				int value;
				// Drains every pending input byte into the encoder one at a time.
				if (!B()) {
					for (; ; ) {
						value = v();
						if (value == -1) {
							break;
						}
						encoder.s(value);
					}
				}
				return 0;
			}
			catch (Exception ) {
				throw new RBi(104, "Error encoding data.");
			}
		}
		public void ik(RAT target) {
			listener = target;
		}
		/// <summary>
		/// Output is forwarded to the listener set by ik, if any, and is counted in f either way.
		/// </summary>
		public void Qd(byte[] buffer, int offset, int count) {
			if (listener != null) {
				try {
					listener.Qd(buffer, offset, count);
				}
				catch (Exception ) {
					throw;
				}
			}
			f += count;
		}
	}
	/// <summary>
	/// Bits are packed least-significant first into ksc, which holds t bits, and move into D two
	/// bytes at a time. u is the read index and N the write index.
	/// </summary>
	internal sealed class Rlj {
		public const int v = 33068;
		internal int u;
		internal int N;
		internal int ksc;
		internal int t;
		internal int F;
		protected internal byte[] D;
		public Rlj() {
			D = new byte[v];
			F = v - 20;
		}
		public void K() {
			u = N = 0;
			t = 0;
		}
		/// <summary>
		/// Doubles the capacity and keeps the existing bytes in place.
		/// </summary>
		public void s() {
			byte[] grown;
			grown = new byte[D.Length * 2];
			RBH.Y(D, 0, grown, 0, D.Length);
			D = grown;
			F = D.Length - 20;
		}
		/// <summary>
		/// Pads pending bits to whole bytes: 1–8 bits produce one byte, 9–15 produce two. The
		/// accumulator is then cleared.
		/// </summary>
		public void e() {
			if (N == D.Length) {
				s();
			}
			if (t > 0) {
				D[N++] = (byte)ksc;
			}
			if (t > 8) {
				D[N++] = (byte)(ksc >> 8);
			}
			ksc = t = 0;
		}
		/// <summary>
		/// Example: after I(1,3), ksc=1 and t=3. I(0,16) makes t=19, which emits bytes 0x01 and
		/// 0x00, shifts ksc to 0 and leaves t=3.
		/// </summary>
		public void I(int value, int bitCount) {
			ksc |= value << t;
			t += bitCount;
			if (t >= 16) {
				if (N > F) {
					s();
				}
				D[N++] = (byte)ksc;
				D[N++] = (byte)(ksc >> 8);
				ksc >>= 16;
				t -= 16;
			}
		}
		/// <summary>
		/// Counts only whole bytes in D. Bits still in ksc are not included.
		/// </summary>
		public bool T() {
			return N == 0;
		}
		/// <summary>
		/// First moves one full byte out of the accumulator if 8 or more bits are waiting. It then
		/// copies at most N-u bytes, and resets both indices once drained so D is reused from the
		/// start.
		/// </summary>
		public int L(byte[] buffer, int offset, int count) {
			if (t >= 8) {
				D[N++] = (byte)ksc;
				ksc >>= 8;
				t -= 8;
			}
			count = System.Math.Min(count, N - u);
			RBH.Y(D, u, buffer, offset, count);
			u += count;
			if (u == N) {
				N = u = 0;
			}
			return count;
		}
	}
	/// <summary>
	/// Pumps an RlA engine: input goes in through QG, each Qm result passes through T, and the
	/// result reaches ksd.
	/// </summary>
	internal class RlY {
		protected internal RHi u;
		protected internal RlA P;
		protected internal RHl ksd;
		private byte[] buffer;
		public RlY(RHl output, RlA engine) {
			ksd = output;
			buffer = new byte[4096];
			P = engine;
		}
		public RlY(RHl output):this(output, new RQs()) {
		}
		public RHl h() {
			return ksd;
		}
		/// <summary>
		/// The level takes effect only when the engine is an RQs. Other engines ignore it.
		/// </summary>
		public void f(int level) {
			if (P is RQs) {
				((RQs)P).c(level);
			}
		}
		private int DeflateBlock() {
			int produced = P.Qm(buffer, 0, buffer.Length);
			T(buffer, produced);
			return produced;
		}
		/// <summary>
		/// For each byte, the key byte u.X() is taken before u.g is fed the plain byte, and the
		/// stored value is their XOR. Swapping the two calls would change every following key byte.
		/// </summary>
		public void T(byte[] data, int length) {
			if (u != null) {
				for (int index = 0; index < length; index++) {
					byte encrypted = (byte)(data[index] ^ u.X());
					u.g(data[index]);
					data[index] = encrypted;
				}
			}
			if (length > 0) {
				ksd.Qi(data, 0, length);
			}
		}
		/// <summary>
		/// Example: count 2500 is handed over as chunks of 1000, 1000 and 500, each pumped until
		/// the engine has consumed it.
		/// </summary>
		public virtual void QG(byte[] input, int offset, int count) {
			while (count > 0) {
				int chunk = count < 1000 ? count : 1000;
				P.I(input, offset, chunk);
				while (!P.B()) {
					// Raises an error when a round yields nothing while input is still pending,
					// instead of looping forever.
					if (DeflateBlock() <= 0 && !P.B()) {
						throw new IOException("Failed to deflate input.");
					}
				}
				offset += chunk;
				count -= chunk;
			}
		}
		/// <summary>
		/// Asks the engine to finish and pumps until it reports Y with an empty queue, then flushes
		/// the sink.
		/// </summary>
		public virtual void kd() {
			P.T();
			while (!P.p()) {
				DeflateBlock();
			}
			ksd.PO();
		}
		/// <summary>
		/// Puts the engine back into running mode and pumps until q holds. The marker bytes from M
		/// are written straight to ksd rather than through T.
		/// </summary>
		public virtual void o() {
			P.h();
			while (!P.q()) {
				if (DeflateBlock() <= 0 && !P.q()) {
					throw new RBi(199, "Unable to deflate all input.");
				}
			}
			int remaining = P.M(buffer, 0, buffer.Length);
			if (remaining > 0) {
				ksd.Qi(buffer, 0, remaining);
			}
			ksd.PO();
		}
		public virtual void kS() {
			ksd.PE();
		}
		/// <summary>
		/// Writes the low 16 bits little-endian: 0x1234 becomes 0x34 then 0x12.
		/// </summary>
		protected internal void X(int value) {
			ksd.bN((byte)value);
			ksd.bN((byte)(value >> 8));
		}
		/// <summary>
		/// Four bytes little-endian: 0x12345678 becomes 78 56 34 12.
		/// </summary>
		protected internal void c(int value) {
			X(value);
			X(value >> 16);
		}
		protected internal void o(long value) {
			c((int)value);
			c((int)(value >> 32));
		}
	}
	/// <summary>
	/// Write-only compressing stream over RlY. Subclasses emit a header in QH, written before the
	/// first data, and a trailer in Qj, written after the engine finishes. kse records that the
	/// header was written and j that the stream is closed.
	/// </summary>
	internal class RlH : RCD {
		protected internal RlY N;
		protected internal RHl i;
		protected internal bool kse;
		internal bool j = true;
		/// <summary>
		/// Leaves N and i null, so a subclass using this constructor must assign both before any
		/// write.
		/// </summary>
		public RlH():base() {
			i = null;
			N = null;
			j = false;
		}
		public RlH(RCD target) {
			i = new RHD(target, null);
			N = new RlY(i);
			kse = false;
			j = false;
		}
		internal void q(bool enabled) {
			if (i != null) {
				i.bA(enabled);
			}
		}
		internal void D(int level) {
			N.f(level);
		}
		protected internal virtual void QH() {
		}
		protected internal virtual void Qj() {
		}
		public override void PC(int value) {
			byte[] single = new byte[1];
			single[0] = (byte)value;
			EN(single, 0, 1);
		}
		public override void PC(byte[] buffer) {
			EN(buffer, 0, buffer.Length);
		}
		/// <summary>
		/// The header hook runs once, on the first write, before any compressed data.
		/// </summary>
		public override void EN(byte[] buffer, int offset, int count) {
			if (j) {
				throw new IOException("Output stream was already closed.");
			}
			if (offset < 0 || offset + count > buffer.Length) {
				throw new Exception("Array index out of bounds.");
			}
			if (!kse) {
				QH();
				kse = true;
			}
			N.QG(buffer, offset, count);
		}
		/// <summary>
		/// Closing runs in a fixed order: header (so even an empty stream gets one), engine finish,
		/// trailer, flush, then closing the sink. A second close does nothing.
		/// </summary>
		public override void tG() {
			if (j) {
				return;
			}
			if (!kse) {
				QH();
			}
			N.kd();
			Qj();
			i.PO();
			i.PE();
			j = true;
		}
		/// <summary>
		/// Flushes compressed data so far without ending the stream, so more writes may follow.
		/// </summary>
		public override void AV() {
			if (j) {
				throw new IOException("Output stream was already closed.");
			}
			N.o();
			i.PO();
		}
		protected internal void f(int value) {
			N.X(value);
		}
		protected internal void n(int value) {
			N.c(value);
		}
		/// <summary>
		/// The int is widened to long, so eight bytes are written.
		/// </summary>
		protected internal void c(int value) {
			N.o(value);
		}
	}
	/// <summary>
	/// Encoder that codes input through an RQV model. Its output is a two-byte parameter header
	/// followed by the model's output in the Rlj queue, and Qm returns the bytes copied out on each
	/// call.
	/// </summary>
	internal sealed class RlB : RlA {
		private int order = 16;
		private int memorySize = 64;
		private RQV model;
		private bool headerWritten;
		public RlB(int maxOrder, int memory) {
			order = maxOrder;
			memorySize = memory;
			t = new Rlj();
			l = Q;
			f = 0L;
			ksb = new byte[RlA.V];
			R = X = 0;
			kP();
		}
		public override int Qm(byte[] buffer, int offset, int count) {
			try {
				int header;
				switch (l) {
				case Q:
				{
					// Example: order 16 and memory 64 give 15 | 63<<4 = 1023, written as bytes
					// 0xFF then 0x03.
					header = RlA.V & (order - 1 | (memorySize - 1) << 4);
					t.I(header & 255, 8);
					t.I((header >> 8) & 255, 8);
					model = new RQV(order, memorySize);
					// The model must allocate with D(0L), otherwise encoding stops with RBi 153.
					if (!model.D(0L)) {
						throw new RBi(153, "Memory allocation for PPMd failed!");
					}
					l = krz;
					break;
				}

				case krz:
				{
					break;
				}

				case A:
				{
					// The header is still missing only when no data call ever ran, so an empty
					// input still yields header plus model end.
					if (!headerWritten) {
						header = RlA.V & (order - 1 | (memorySize - 1) << 4);
						t.I(header & 255, 8);
						t.I((header >> 8) & 255, 8);
					}
					if (model == null) {
						model = new RQV(order, memorySize);
						if (!model.D(0L)) {
							throw new RBi(153, "Memory allocation for PPMd failed!");
						}
					}
					// An empty dc state tells the model to finish, and whatever it produced is
					// copied out before moving to Y.
					RQV.dc finalState = new RQV.dc();
					model.X(finalState, t);
					int produced = L(buffer, offset, count);
					l = Y;
					headerWritten = false;
					return produced;
				}

				default:
				{
					return 0;
				}

				}
				headerWritten = true;
				RQV.dc state;
				state = new RQV.dc(this);
				int result = model.X(state, t);
				int written = L(buffer, offset, count);
				// A model result of 1 marks the data path as finished.
				if (result == 1) {
					l = Y;
				}
				return written;
			}
			catch (Exception ) {
				throw new RBi(101, "Error encoding data.");
			}
		}
	}
	/// <summary>
	/// GZIP member reader over RAU with an RAf inflater. B parses the header, km checks the trailer
	/// CRC, and f prepares the reader for a following member.
	/// </summary>
	internal sealed class RlC : RAU {
		private static int trailerLength = 8;
		/// <summary>
		/// Reuses the input when it is already an RCY, so it is not buffered twice.
		/// </summary>
		private static RCY Wrap(RCD input, int bufferSize) {
			if (!(input is RCY)) {
				return new RCY(input, bufferSize);
			}
			return (RCY)input;
		}
		private string comment = "";
		private string fileName = "";
		private long originalSize = -1L;
		private int modificationTime;
		private RCD source;
		private const int BufferSize = 1024 * 4;
		private long restartPosition;
		internal string T() {
			return comment;
		}
		internal string h() {
			return fileName;
		}
		internal long n() {
			// The header stores seconds; multiplying gives milliseconds.
			return modificationTime * 1000L;
		}
		public RlC(RCD input):base(Wrap(input, BufferSize), new RAf(), BufferSize) {
			source = input;
			U(true);
		}
		/// <summary>
		/// Reads bytes up to a zero terminator and decodes them with the given encoding, or with
		/// RHz.HB when RHz.Lx reports true for the name.
		/// </summary>
		private string ReadString(string encoding) {
			RBV bytes = new RBV();
			int value;
			int count = 0;
			while ((value = kta.tm()) > 0 && count++ < 500) {
				bytes.p((byte)(value & byte.MaxValue));
			}
			// u counts consumed header bytes, including the terminator when one was read.
			u += count + (value <= 0 ? 1 : 0);
			if (value == -1 || count == 500) {
				throw new RBi(102, "File name unreadable.");
			}
			if (!RHz.Lx(encoding)) {
				return RHz.IN(bytes.h(), encoding);
			}
			return RHz.HB(bytes.h());
		}
		public bool g() {
			try {
				return kta.tS() > 0;
			}
			catch (IOException ) {
				return false;
			}
		}
		private void Rewind() {
			kta.dP(restartPosition);
		}
		internal long c() {
			return originalSize;
		}
		/// <summary>
		/// Takes the original size from the last four bytes of the source, then restores the
		/// position. Any failure is swallowed and leaves -1.
		/// </summary>
		public void s() {
			try {
				long position = source.A.Position;
				source.A.Seek(-4L, SeekOrigin.End);
				byte[] trailer = new byte[4];
				source.EF(trailer, 0, 4);
				originalSize = U(trailer, 0, 4) & ((long)uint.MaxValue);
				source.A.Seek(position, SeekOrigin.Begin);
			}
			catch (Exception ) {
			}
		}
		/// <summary>
		/// Checks the GZIP ID bytes 31 and 139 and method 8, then reads the flags byte.
		/// </summary>
		public void B(string encoding) {
			if (kta.tm() != 31) {
				throw new RBi(102, "The GZIP header is invalid.");
			}
			if (kta.tm() != 139) {
				throw new RBi(102, "The GZIP header is invalid.");
			}
			if (kta.tm() != 8) {
				throw new RBi(102, "The GZIP header is invalid.");
			}
			int flags = kta.tm();
			// The top three flag bits (224) are reserved and must be zero.
			if ((flags & 224) != 0) {
				throw new RBi(102, "The GZIP header is invalid.");
			}
			// Accounts for the four bytes just read.
			u += 4;
			modificationTime = v();
			// D is called once per byte to be skipped, here for the extra-flags and OS bytes after
			// the time field.
			D();
			D();
			// The extra field's length is little-endian: low 6 and high 0 skip 6 bytes.
			if ((flags & 4) != 0) {
				int low = kta.tm();
				u++;
				if (low == -1) {
					throw new RBi(102, "The GZIP header is invalid.");
				}
				byte lowPart = (byte)(low & byte.MaxValue);
				int high = kta.tm();
				u++;
				if (high == -1) {
					throw new RBi(102, "The GZIP header is invalid.");
				}
				int highPart = (byte)(high & byte.MaxValue);
				byte[] extra;
				extra = new byte[lowPart + (highPart << 8)];
				for (int index = 0; index < extra.Length; index++) {
					D();
				}
			}
			if ((flags & 8) != 0) {
				fileName = ReadString(encoding);
			}
			if ((flags & 16) != 0) {
				comment = ReadString(encoding);
			}
			// The header CRC is skipped, not checked.
			if ((flags & 2) != 0) {
				D();
				D();
			}
			// Starts a fresh CRC for the member's data.
			ksy = new ifR();
		}
		/// <summary>
		/// Returns input the inflater had buffered but not used to the RCY, adjusts u, and starts a
		/// new inflater so the next bytes are read again from the stream.
		/// </summary>
		public void f() {
			byte[] remaining = t.g();
			((RCY)kta).K(remaining, 0, remaining.Length);
			u -= remaining.Length;
			t = new RAf();
		}
		protected internal override void km() {
			// The trailer is the data CRC followed by the size. Only the CRC is compared.
			byte[] trailer = v(trailerLength);
			long expected = U(trailer, 0, 4) & ((long)uint.MaxValue);
			U(trailer, 4, 4);
			if (expected != ksy.Ax()) {
				throw new RBi(127, "The CRC-32 checksum is incorrect.");
			}
		}
		public override void tG() {
			if (L) {
				return;
			}
			// A CRC is checked on close only when ksz is nonzero.
			if (ksz != 0 && ksy != null && (long)(uint)ksz != ksy.Ax()) {
				throw new RBi(127, "The CRC checksum is incorrect.");
			}
			if (b) {
				kta.tG();
			}
			L = true;
		}
	}
	/// <summary>
	/// GZIP writer: QH writes the header, EN tracks the CRC and size of uncompressed data, and Qj
	/// appends them as the trailer.
	/// </summary>
	internal sealed class Rlz : RlH {
		private string comment = "";
		private string fileName = "";
		private string encodingName = "";
		internal long r;
		private ifR checksum = new ifR();
		internal long q;
		internal Rlz(RCD target, string encoding, RAT progress) {
			i = new RHD(target, progress);
			N = new RlY(i);
			kse = false;
			r = 0L;
			encodingName = encoding;
		}
		public Rlz(RCD target):this(target, "", null) {
		}
		/// <summary>
		/// Writes ID bytes, method 8 and flags, then the time, the extra-flags byte 0 and the OS
		/// byte 255, then the zero-terminated name and comment. Name, comment and time must be set
		/// before the first write, because this runs then.
		/// </summary>
		protected internal override void QH() {
			i.Qi(signature, 0, signature.Length);
			i.bN(8);
			int flags = 0;
			if (comment.Length > 0) {
				flags |= 16;
			}
			if (fileName.Length > 0) {
				flags |= 8;
			}
			i.bN(flags);
			// Without an explicit time, the current time is taken via RBB.D and stored in seconds.
			if (q == 0L) {
				L(RBB.D(DateTime.Now.Ticks));
			}
			n((int)(q & uint.MaxValue));
			i.bN(0);
			i.bN(255);
			if (fileName.Length > 0) {
				byte[] nameBytes = RHz.Lx(encodingName) ? RHz.Hf(fileName) : RHz.Id(fileName, encodingName);
				i.Qi(nameBytes, 0, nameBytes.Length);
				i.bN(0);
			}
			if (comment.Length > 0) {
				byte[] commentBytes = RHz.Lx(encodingName) ? RHz.Hf(comment) : RHz.Id(comment, encodingName);
				i.Qi(commentBytes, 0, commentBytes.Length);
				i.bN(0);
			}
		}
		public override void EN(byte[] buffer, int offset, int count) {
			base.EN(buffer, offset, count);
			// The CRC and size cover the uncompressed bytes the caller passed in.
			checksum.EP(buffer, offset, count);
			r += count;
		}
		protected internal override void Qj() {
			n((int)(checksum.Ax() & uint.MaxValue));
			// Both values are reduced modulo 2^32, so 5 GiB of input records a size of 1 GiB.
			n((int)(r & uint.MaxValue));
		}
		public void s(string value) {
			comment = value;
		}
		public string c() {
			return comment;
		}
		public void B(string value) {
			fileName = value;
		}
		public string X() {
			return fileName;
		}
		internal void L(long milliseconds) {
			q = milliseconds / 1000;
		}
		private static byte[] signature = new byte[2] {31, 139};
	}
	/// <summary>
	/// Resumable Deflate inflater. u is the block state (0 header, N/V stored length and
	/// complement, m stored copy, 6 dynamic header, 8 Huffman data, E end), and ksn is the position
	/// inside a Huffman-coded symbol, so decoding resumes where input ran out. ksq supplies bits
	/// and t is the 32768-byte output window.
	/// </summary>
	internal class RAf {
		protected internal int u;
		protected internal const int Y = 0;
		protected internal const int N = 1;
		protected internal const int V = 2;
		protected internal const int m = 3;
		private const int DynamicHeaderState = 6;
		protected internal const int E = 7;
		private const int HuffmanState = 8;
		private const int LiteralState = 10;
		private const int LengthBitsState = 11;
		private const int DistanceState = 12;
		private const int DistanceBitsState = 13;
		/// <summary>
		/// Length base and extra-bit tables for symbols 257–285, and distance base and extra-bit
		/// tables for codes 0–29.
		/// </summary>
		protected internal static int[] ksj = new int[29];
		protected internal static int[] ksk = new int[29];
		protected internal static int[] ksl = new int[32];
		protected internal static int[] ksm = new int[32];
		internal int ksn;
		internal int L;
		internal int W;
		internal int k;
		internal int ksp;
		protected internal RAe ksq;
		private bool lastBlock;
		protected internal RAl t;
		protected internal int j;
		protected internal int kss;
		private RAP dynamicHeader;
		private RAO literalTree;
		private RAO distanceTree;
		/// <summary>
		/// Refills the shared static tables on every construction.
		/// </summary>
		protected internal virtual void kG() {
			int index = 0;
			ksj[index++] = 3;
			ksj[index++] = 4;
			ksj[index++] = 5;
			ksj[index++] = 6;
			ksj[index++] = 7;
			ksj[index++] = 8;
			ksj[index++] = 9;
			ksj[index++] = 10;
			ksj[index++] = 11;
			ksj[index++] = 13;
			ksj[index++] = 15;
			ksj[index++] = 17;
			ksj[index++] = 19;
			ksj[index++] = 23;
			ksj[index++] = 27;
			ksj[index++] = 31;
			ksj[index++] = 35;
			ksj[index++] = 43;
			ksj[index++] = 51;
			ksj[index++] = 59;
			ksj[index++] = 67;
			ksj[index++] = 83;
			ksj[index++] = 99;
			ksj[index++] = 115;
			ksj[index++] = 131;
			ksj[index++] = 163;
			ksj[index++] = 195;
			ksj[index++] = 227;
			ksj[index++] = 258;
			index = 0;
			ksk[index++] = 0;
			ksk[index++] = 0;
			ksk[index++] = 0;
			ksk[index++] = 0;
			ksk[index++] = 0;
			ksk[index++] = 0;
			ksk[index++] = 0;
			ksk[index++] = 0;
			ksk[index++] = 1;
			ksk[index++] = 1;
			ksk[index++] = 1;
			ksk[index++] = 1;
			ksk[index++] = 2;
			ksk[index++] = 2;
			ksk[index++] = 2;
			ksk[index++] = 2;
			ksk[index++] = 3;
			ksk[index++] = 3;
			ksk[index++] = 3;
			ksk[index++] = 3;
			ksk[index++] = 4;
			ksk[index++] = 4;
			ksk[index++] = 4;
			ksk[index++] = 4;
			ksk[index++] = 5;
			ksk[index++] = 5;
			ksk[index++] = 5;
			ksk[index++] = 5;
			ksk[index++] = 0;
			index = 0;
			ksl[index++] = 1;
			ksl[index++] = 2;
			ksl[index++] = 3;
			ksl[index++] = 4;
			ksl[index++] = 5;
			ksl[index++] = 7;
			ksl[index++] = 9;
			ksl[index++] = 13;
			ksl[index++] = 17;
			ksl[index++] = 25;
			ksl[index++] = 33;
			ksl[index++] = 49;
			ksl[index++] = 65;
			ksl[index++] = 97;
			ksl[index++] = 129;
			ksl[index++] = 193;
			ksl[index++] = 257;
			ksl[index++] = 385;
			ksl[index++] = 513;
			ksl[index++] = 769;
			ksl[index++] = 1025;
			ksl[index++] = 1537;
			ksl[index++] = 2049;
			ksl[index++] = 3073;
			ksl[index++] = 4097;
			ksl[index++] = 6145;
			ksl[index++] = 8193;
			ksl[index++] = 12289;
			ksl[index++] = 16385;
			ksl[index++] = 24577;
			index = 0;
			ksm[index++] = 0;
			ksm[index++] = 0;
			ksm[index++] = 0;
			ksm[index++] = 0;
			ksm[index++] = 1;
			ksm[index++] = 1;
			ksm[index++] = 2;
			ksm[index++] = 2;
			ksm[index++] = 3;
			ksm[index++] = 3;
			ksm[index++] = 4;
			ksm[index++] = 4;
			ksm[index++] = 5;
			ksm[index++] = 5;
			ksm[index++] = 6;
			ksm[index++] = 6;
			ksm[index++] = 7;
			ksm[index++] = 7;
			ksm[index++] = 8;
			ksm[index++] = 8;
			ksm[index++] = 9;
			ksm[index++] = 9;
			ksm[index++] = 10;
			ksm[index++] = 10;
			ksm[index++] = 11;
			ksm[index++] = 11;
			ksm[index++] = 12;
			ksm[index++] = 12;
			ksm[index++] = 13;
			ksm[index++] = 13;
		}
		public RAf() {
			kG();
			j = kss = 0;
			ksq = new RAe();
			t = new RAl(32768);
			u = 0;
		}
		public bool n() {
			return u == 7 && t.g() == 0;
		}
		public int h() {
			return t.g();
		}
		public bool B() {
			return ksq.v();
		}
		/// <summary>
		/// Decodes symbols while at least 258 bytes of window space remain, so the longest match
		/// always fits. It returns false when bits run out, with ksn kept so the next call resumes
		/// at the same step.
		/// </summary>
		private bool DecodeBlock() {
			int symbol;
			int free = t.M();
			while (free >= 258) {
				switch (ksn) {
				case LiteralState:
				{
					// A symbol in 0–255 is a literal byte.
					if (((symbol = literalTree.J(ksq)) & -256) == 0) {
						t.Y(symbol);
						if (--free < 258) {
							return true;
						}
						break;
					}
					if (symbol == -1) {
						return false;
					}
					else {
						// Symbol 256 ends the block and returns to header parsing.
						if (symbol == 256) {
							u = 0;
							return true;
						}
					}
					// Example: symbol 266 gives base 13 with 1 extra bit, so lengths 13–14.
					W = ksj[symbol - 257];
					L = ksk[symbol - 257];
					ksn = LengthBitsState;
					goto case LengthBitsState;
				}

				case LengthBitsState:
				{
					if (L > 0) {
						// Peeks the extra bits and drops them only once they are all available.
						int extra = ksq.v(L);
						if (extra < 0) {
							return false;
						}
						W += extra;
						ksq.e(L);
					}
					ksn = DistanceState;
					goto case DistanceState;
				}

				case DistanceState:
				{
					symbol = distanceTree.J(ksq);
					if (symbol == -1) {
						return false;
					}
					// Example: distance code 4 gives base 5 with 1 extra bit, so distances 5–6.
					k = ksl[symbol];
					L = ksm[symbol];
					ksn = DistanceBitsState;
					goto case DistanceBitsState;
				}

				case DistanceBitsState:
				{
					// The match waits until the caller frees enough window space.
					if (W > free) {
						return true;
					}
					if (L > 0) {
						int extraDistance = ksq.v(L);
						if (extraDistance < 0) {
							return false;
						}
						k += extraDistance;
						ksq.e(L);
					}
					t.g(W, k);
					free -= W;
					ksn = LiteralState;
					break;
				}
				}
			}
			return true;
		}
		/// <summary>
		/// Advances the state machine by one step. It returns false when more input is needed or
		/// the stream has ended.
		/// </summary>
		protected internal virtual bool kV() {
			try {
				int header;
				int blockType;
				switch (u) {
				case E:
				{
					return false;
				}

				case 0:
				{
					if (lastBlock) {
						u = E;
						return false;
					}
					// Bit 0 is the final-block flag and bits 1–2 give the block type.
					header = ksq.w(3);
					if (header == -1) {
						return false;
					}
					lastBlock = (header & 1) == 1;
					blockType = (header >> 1);
					switch (blockType) {
					case 0:
					{
						// Stored blocks start on a byte boundary.
						ksq.p();
						u = N;
						break;
					}

					case 1:
					{
						literalTree = RAO.I();
						distanceTree = RAO.U();
						ksn = LiteralState;
						u = HuffmanState;
						break;
					}

					case 2:
					{
						u = 6;
						dynamicHeader = new RAP();
						break;
					}

					default:
					{
						throw new RBi(101, "Unknown block type.");
					}

					}
					return true;
				}

				case N:
				{
					ksp = ksq.w(16);
					if (ksp == -1) {
						return false;
					}
					u = V;
					goto case V;
				}

				case V:
				{
					int complement = ksq.w(16);
					if (complement == -1) {
						return false;
					}
					// Example: length 5 requires complement 65530.
					if (complement != (ksp ^ 65535)) {
						throw new RBi(101, "Bad length.");
					}
					u = m;
					goto case m;
				}

				case m:
				{
					// Copies as much stored data as input and window allow, and continues while
					// input remains.
					int copied = t.s(ksq, ksp);
					ksp -= copied;
					if (ksp == 0) {
						u = 0;
						return true;
					}
					return !ksq.v();
				}

				case 6:
				{
					if (!dynamicHeader.D(ksq)) {
						return false;
					}
					literalTree = dynamicHeader.Y();
					distanceTree = dynamicHeader.o();
					u = HuffmanState;
					ksn = LiteralState;
					goto case HuffmanState;
				}

				case HuffmanState:
				{
					return DecodeBlock();
				}

				default:
				{
					throw new RBi(199, "End of case statement!");
				}

				}
			}
			catch (Exception ) {
				// Every failure, including a bad length or unknown block type, becomes RBi 101.
				throw new RBi(101, "Error decoding compressed data.");
			}
		}
		public void T(byte[] input) {
			U(input, 0, input.Length);
		}
		public void U(byte[] input, int offset, int count) {
			ksq.e(input, offset, count);
			j += count;
		}
		/// <summary>
		/// Fills the buffer from the window and decodes more as needed. Once the request is met, it
		/// decodes ahead until output is pending or no progress is possible.
		/// </summary>
		public int T(byte[] buffer, int offset, int count) {
			if (count <= 0) {
				throw new RBi(199, "Can't inflate <= 0 bytes of input!");
			}
			int total = 0;
			do {
				int copied = t.I(buffer, offset, count);
				offset += copied;
				total += copied;
				kss += copied;
				count -= copied;
				if (count == 0) {
					while (t.g() <= 0) {
						if (!kV()) {
							break;
						}
					}
					return total;
				}
			}
			while (kV() || t.g() > 0);
			return total;
		}
		public int U() {
			return ksq.T();
		}
		/// <summary>
		/// Returns every input byte not yet consumed, after aligning to a byte boundary.
		/// </summary>
		public byte[] g() {
			byte[] remaining = new byte[ksq.T()];
			ksq.p();
			ksq.v(remaining, 0, remaining.Length);
			return remaining;
		}
		/// <summary>
		/// Same as g, but limited to count bytes.
		/// </summary>
		public byte[] J(int count) {
			if (count > U()) {
				count = U();
			}
			byte[] remaining = new byte[count];
			ksq.p();
			ksq.v(remaining, 0, remaining.Length);
			return remaining;
		}
		public virtual void ku() {
			throw new RBi(150, "Deflated stream ends early.");
		}
	}
}
