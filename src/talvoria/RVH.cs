using System;
using System.Collections;

namespace talvoria
{
	internal sealed class RVH
	{
		// action kinds
		private const int ListAction = 1;
		private const int CountsAction = 2;
		private const int CodeAction = 3;
		private const int TextAction = 4;
		private const int NamesAction = 5;

		// connection
		private RVY connection;
		private object syncRoot;

		private int pendingAction;

		private String first;
		private String second;
		private String third;
		private int[] values;
		private int firstNumber;
		private int secondNumber;
		private int code;
		private String message;

		internal RVH(RVY connection)
		{
			this.connection = connection;
			// The lock is the object held by the connection, so running an action is serialised
			// with the connection's other work on that same object.
			syncRoot = ((RHH)connection).r;
		}

		/// <summary>
		/// Each setter replaces the pending action and its arguments, and none of them takes the
		/// lock. An action stored earlier that has not run yet is lost, and any field this action
		/// does not set keeps its earlier value.
		/// </summary>
		internal void q(
			System.String firstText,
			System.String secondText,
			System.String thirdText,
			int[] list)
		{
			pendingAction = ListAction;
			first = firstText;
			second = secondText;
			third = thirdText;
			values = list;
		}

		internal void K(
			System.String firstText,
			System.String secondText,
			System.String thirdText,
			int numberOne,
			int numberTwo)
		{
			pendingAction = CountsAction;
			first = firstText;
			second = secondText;
			third = thirdText;
			firstNumber = numberOne;
			secondNumber = numberTwo;
		}

		internal void Y(
			int errorCode,
			System.String text)
		{
			pendingAction = CodeAction;
			code = errorCode;
			message = text;
		}

		internal void c(
			System.String text)
		{
			pendingAction = TextAction;
			second = text;
		}

		internal void q(
			System.String firstText,
			System.String secondText,
			System.String thirdText)
		{
			pendingAction = NamesAction;
			first = firstText;
			second = secondText;
			third = thirdText;
		}

		/** Perform action. */
		internal void Y()
		{
			// The pending action is read and cleared under the connection's lock, so only one
			// caller runs a given action, and a caller of q() sees 0 only once the action has been
			// taken.
			lock (syncRoot)
			{
				int action = pendingAction;
				// 0 marks the absence of a pending action. Clearing it before the call keeps a
				// re-entrant call from running the same action twice.
				pendingAction = 0;		// no operation
				switch (action)
				{
					case ListAction:
						connection.X(first, second, third, values);
						break;
					case CountsAction:
						connection.D(first, second, third, firstNumber, secondNumber);
						break;
					case CodeAction:
						connection.FG(code, message);
						break;
					case TextAction:
						connection.TT(second);
						break;
					case NamesAction:
						connection.M(first, second, third);
						break;
				}
				// Always runs after the action, including when no action was pending, while the
				// lock is still held.
				RBR.s(syncRoot);
			}
		}

		/**
			* Checks if the event has been handled.
			*
			* @return true if the action has been performed.
			*/
		internal bool q()
		{
			return pendingAction == 0;
		}

	}

	internal sealed class RVB
	{
		private int size;
		private int dataOffset;
		private int frameType;
		private int channelNumber;
		private byte[] headerBytes;
		private Rxj frameBody;

		private byte[] payloadBytes;

		private RxA link = null;
		private RxY endpoint = null;

		private RxQ transport = null;

		private int number = 0;

		public RVB() { }

		public RVB(byte[] data)
		{
			// Parses one complete frame: a 4-byte size, a 1-byte data offset counted in 4-byte
			// words, a 1-byte type and a 2-byte channel, then the extended header, an optional
			// described body and the remaining bytes as payload.
			iTz reader = new iTz(data);
			// header
			size = reader.a();
			dataOffset = reader.p() & 0xFF;
			frameType = reader.p() & 0xFF;
			channelNumber = reader.o() & 0xFFFF;
			// extended header
			headerBytes = reader.SV(dataOffset * 4 - 8);
			// body
			if (reader.X() > 0)
			{
				frameBody = ReadBody(reader);
			}
			// payload
			payloadBytes = reader.SV(reader.F - reader.r);
		}

		public int L()
		{
			return size;
		}

		public int s()
		{
			return frameType;
		}

		public int B()
		{
			return channelNumber;
		}

		public byte[] T()
		{
			return headerBytes;
		}

		public byte[] n()
		{
			return payloadBytes;
		}

		public Rxj R()
		{
			return frameBody;
		}

		public long e()
		{
			if (frameBody == null)
				return 0;
			return frameBody.Sm();
		}

		public void h(int performative)
		{
			frameType = performative;
		}

		public void e(Rxj body)
		{
			frameBody = body;
		}

		public void v(int channel)
		{
			channelNumber = channel;
		}

		public void D(byte[] extendedHeader)
		{
			headerBytes = extendedHeader;
		}

		public void a(byte[] payload)
		{
			payloadBytes = payload;
		}

		public RxY M()
		{
			return this.endpoint;
		}

		public void M(RxY endpoint)
		{
			this.endpoint = endpoint;
		}

		public RxA c()
		{
			return link;
		}

		public void T(RxA li)
		{
			link = li;
		}

		public RxQ K()
		{
			return transport;
		}

		public void n(RxQ tp)
		{
			transport = tp;
		}

		public int Y()
		{
			return number;
		}

		public void J(int idc)
		{
			number = idc;
		}

		/**
			* Gets the encoded frame.
			*
			* @return the encoded frame.
			*/
		public byte[] z()
		{
			// Builds the frame in wire order. The size slot is written as 0 first and patched at
			// the end, because the total length is only known once every part has been appended.
			iTz writer = new iTz();
			// make room for size
			writer.SF(0);
			// encode doff
			dataOffset = (8 + (headerBytes == null ? 0 : headerBytes.Length)) / 4;
			// The offset is written as one byte, so anything above 255 words (1020 bytes in total)
			// cannot be encoded.
			if (dataOffset > 0xFF)
			{
				throw new RBi(601, "Malformed frame; extended header is to large.");
			}
			writer.Sd(dataOffset);
			// encode type
			writer.Sd(frameType);
			// encode channel
			writer.ST(channelNumber & 0xFFFF);
			// encode extended header
			if (headerBytes != null)
			{
				writer.Sa(headerBytes);
			}
			// encode body
			if (frameBody != null)
			{
				writer.Sa(frameBody.Ei());
			}
			// encode payload
			if (payloadBytes != null)
			{
				writer.Sa(payloadBytes);
			}

			// write total size
			writer.g(0, writer.F);
			return writer.K();
		}

		/// <summary>
		/// Takes one whole frame off the front of the buffer. Returns null, leaving the buffer as
		/// it is, when fewer than 8 bytes are present or the declared size has not fully arrived,
		/// so the caller can retry once more data comes in.
		/// </summary>
		public static RVB U(RBV frame)
		{
			if (frame.T() < 8)
			{
				return null;
			}

			// The first 4 bytes hold the frame's total length, the size field included.
			int size = RHz.L(frame.f(0, 4), 0, 4);

			if (frame.T() < size)
			{
				return null;
			}

			RVB fr = new RVB(frame.f(0, size));
			// The frame's bytes are removed only after it has been built, so nothing is lost if
			// construction throws.
			frame.L(0, size);

			return fr;
		}

		/// <summary>
		/// Reads one described value and re-wraps it in the typed class that matches its
		/// descriptor, so that callers can use named accessors. A descriptor that is not recognised
		/// leaves the generic value unwrapped.
		/// </summary>
		private Rxj ReadBody(iTz reader)
		{
			Rxj body = new Rxj();
			body.na(reader);

			Rxj ret;

			long descriptor = body.K().Sy();
			if (descriptor == 0x10L)
			{
				ret = new RVC();
			}
			else if (descriptor == 0x11L)
			{
				ret = new RVz();
			}
			else if (descriptor == 0x12L)
			{
				ret = new Rxs();
			}
			else if (descriptor == 0x13L)
			{
				ret = new Rxi();
			}
			else if (descriptor == 0x14L)
			{
				ret = new RxR();
			}
			else if (descriptor == 0x15L)
			{
				ret = new RxG();
			}
			else if (descriptor == 0x16L)
			{
				ret = new RxT();
			}
			else if (descriptor == 0x17L)
			{
				ret = new Rxm();
			}
			else if (descriptor == 0x18L)
			{
				ret = new Rxk();
			}
			else if (descriptor == 0x40L)
			{
				ret = new Rxw();
			}
			else if (descriptor == 0x41L)
			{
				ret = new RxP();
			}
			else if (descriptor == 0x44L)
			{
				ret = new RxU();
			}
			else
			{
				return body;
			}

			// The typed instance takes its content from the generic value that was just read, and
			// that value is not read a second time.
			ret.nu(body);

			return ret;
		}
	}

	// open
	internal sealed class RVC : Rxj
	{
		private const long MaxUnsignedInt = 0xFFFFFFFFL;

		private
			const int MaxChannel = 0xFFFF;

		/**
			* Gets the container id.
			*
			* @return the container id.
			*/
		public System.String J()
		{
			return T(n(0), (string)null);
		}

		/**
			* Gets the hostname
			*
			* @return the hostname.
			*/
		public System.String T()
		{
			return T(n(1), (string)null);
		}

		/**
			* Gets the max frame size.
			*
			* @return the max frame size.
			*/
		public long a()
		{
			// An absent max frame size reads as 4294967295, and an absent channel max reads as
			// 65535.
			return p(n(2), MaxUnsignedInt);
		}

		/**
			* Gets the channel max.
			*
			* @return the channel max.
			*/
		public int c()
		{
			return v(n(3), MaxChannel);
		}

		/**
			* Gets the idle timeout in milliseconds.
			*
			* @return the idle timeout.
			*/
		public long B()
		{
			return p(n(4), 0L);
		}

		/**
			* Gets the supported outgoing locales.
			*
			* @return the outgoing locales.
			*/
		public System.String[] w()
		{
			return nP(n(5));
		}

		/**
			* Gets the preferred incoming locales.
			*
			* @return the incoming locales.
			*/
		public System.String[] h()
		{
			return nP(n(6));
		}

		/**
			* Gets the offered capabilities.
			*
			* @return the offered capabilities.
			*/
		public System.String[] e()
		{
			return nP(n(7));
		}

		/**
			* Gets the desired capabilities.
			*
			* @return the desired capabilities.
			*/
		public System.String[] K()
		{
			return nP(n(8));
		}

		/**
			* Gets the properties as a Map.
			*
			* @return the properties as a Map.
			*/
		public Hashtable q()
		{
			return nR(n(9));
		}

		/**
			* Sets the container id.
			*
			* @param container the container id string, must not be null.
			*/
		public void v(System.String container)
		{
			U(Rxj.nE(container), 0);
		}

		/**
			* Sets the hostname.
			*
			* @param hostname the hostname string, may be null.
			*/
		public void M(System.String hostname)
		{
			U(Rxj.nE(hostname), 1);
		}

		/**
			* Sets the max frame size.
			*
			* @param maxFrameSize the max frame size.
			*/
		public void U(long maxFrameSize)
		{
			U(Rxj.B(maxFrameSize), 2);
		}

		/**
			* Sets the channel max.
			*
			* @param channelMax the channel max, max value is 65535.
			*/
		public void B(int channelMax)
		{
			U(Rxj.I(channelMax), 3);
		}

		/**
			* Sets the idle timeout.
			*
			* @param idleTimeout the idle timeout in milliseconds.
			*/
		public void L(long idleTimeout)
		{
			U(Rxj.B(idleTimeout), 4);
		}

		/**
			* Sets the outgoing locales.
			*
			* @param outgoingLocales the outgoing locales.
			*/
		public void a(System.String[] outgoingLocales)
		{
			U(Rxj.nO(outgoingLocales), 5);
		}

		/**
			* Sets the incoming locales.
			*
			* @param incomingLocales the incoming locales.
			*/
		public void h(System.String[] incomingLocales)
		{
			U(Rxj.nO(incomingLocales), 6);
		}

		/**
			* Sets the offered capabilities.
			*
			* @param offeredCapabilities the offered capabilities.
			*/
		public void q(System.String[] offeredCapabilities)
		{
			U(Rxj.nO(offeredCapabilities), 7);
		}

		/**
			* Sets the desired capabilities.
			*
			* @param desiredCapabilities the desired capabilities.
			*/
		public void e(System.String[] desiredCapabilities)
		{
			U(Rxj.nO(desiredCapabilities), 8);
		}

		/**
			* Sets the properties using a Map.
			*
			* @param properties the properties.
			*/
		public void s(Hashtable properties)
		{
			U(Rxj.nL(properties), 9);
		}

		public RVC() : base()
		{
			base.q(Rxj.T(0x10L));
			base.L(192);
		}
	}

	// begin
	internal sealed class RVz : Rxj
	{
		private const long MaxUnsignedInt = 0xFFFFFFFFL;

		/**
			* Gets the remote channel.
			*
			* @return the remote channel.
			*/
		public int I()
		{
			return v(n(0), 0);
		}

		/**
			* Gets the next outgoing id.
			*
			* @return the next outgoing id.
			*/
		public long g()
		{
			return p(n(1), 0L);
		}

		/**
			* Gets the incoming window size.
			*
			* @return the incoming window size.
			*/
		public long p()
		{
			return p(n(2), 0L);
		}

		/**
			* Gets the outgoing window size.
			*
			* @return the outgoing window size.
			*/
		public long Y()
		{
			return p(n(3), 0L);
		}

		/**
			* Gets the handle max.
			*
			* @return the handle max.
			*/
		public long w()
		{
			// An absent handle max reads as the largest unsigned 32-bit value.
			return p(n(4), MaxUnsignedInt);
		}

		/**
			* Gets the offered capabilities.
			*
			* @return the offered capabilities.
			*/
		public System.String[] q()
		{
			return nP(n(5));
		}

		/**
			* Gets the desired capabilities.
			*
			* @return the desired capabilities.
			*/
		public System.String[] R()
		{
			return nP(n(6));
		}

		/**
			* Gets the properties as a Map.
			*
			* @return the properties.
			*/
		public Hashtable v()
		{
			return nR(n(7));
		}

		/**
			* Sets the remote channel.
			*
			* @param remoteChannel the remote channel.
			*/
		public void v(int remoteChannel)
		{
			U(Rxj.I(remoteChannel), 0);
		}

		/**
			* Sets the next outgoing id.
			*
			* @param nextOutgoingId the next outgoing id.
			*/
		public void B(long nextOutgoingId)
		{
			U(Rxj.B(nextOutgoingId), 1);
		}

		/**
			* Sets the incoming window size.
			*
			* @param incomingWindow the incoming window size.
			*/
		public void p(long incomingWindow)
		{
			U(Rxj.B(incomingWindow), 2);
		}

		/**
			* Sets the outgoing window size.
			*
			* @param outgoingWindow the outgoing window size.
			*/
		public void K(long outgoingWindow)
		{
			U(Rxj.B(outgoingWindow), 3);
		}

		/**
			* Sets the handle max.
			*
			* @param handleMax the handle max.
			*/
		public void h(long handleMax)
		{
			U(Rxj.B(handleMax), 4);
		}

		/**
			* Sets the offered capabilities.
			*
			* @param offeredCapabilities the offered capabilities.
			*/
		public void c(System.String[] offeredCapabilities)
		{
			U(Rxj.nO(offeredCapabilities), 5);
		}

		/**
			* Sets the desired capabilities.
			*
			* @param desiredCapabilities the desired capabilities.
			*/
		public void n(System.String[] desiredCapabilities)
		{
			U(Rxj.nO(desiredCapabilities), 6);
		}

		/**
			* Sets the properties using a Map.
			*
			* @param properties the properties
			*/
		public void Y(Hashtable properties)
		{
			U(Rxj.nL(properties), 7);
		}

		public RVz() : base()
		{
			q(Rxj.T(0x11L));
			L(192);
		}
	}

	internal sealed class Rxs : Rxj
	{
		private const int DefaultMode = 2;
		private const int DefaultValue = 0;

		private const bool DefaultFlag = false;

		/**
			* @return the name
			*/
		public System.String T()
		{
			return T(n(0), (string)null);
		}

		/**
			* @return the handle
			*/
		public long h()
		{
			return p(n(1), 0L);
		}

		/**
			* @return the role
			*/
		public bool n()
		{
			return this.s(n(2), false);
		}

		/**
			* @return the sndSettle
			*/
		public int g()
		{
			return nF(n(3));
		}

		/**
			* @return the rcvSettle
			*/
		public int K()
		{
			return nF(n(4));
		}

		/**
			* @return the source
			*/
		public System.String c()
		{
			// Reads the first field of the nested source (or target) list. When the field is
			// absent, n(5) or n(6) is null and the result is null.
			Rxj source = n(5);
			return T(source == null ? null : source.n(0), (string)null);
		}

		/**
			* @return the target
			*/
		public System.String s()
		{
			Rxj target = n(6);
			return T(target == null ? null : target.n(0), (string)null);
		}

		public System.Collections.Hashtable f()
		{
			throw new RBi("Not implemented.");
		}

		public bool o()
		{
			return this.s(n(8), false);
		}

		/**
			* @return the deliveryCount
			*/
		public long a()
		{
			return p(n(9), 0L);
		}

		/**
			* @return the maxMessageSize
			*/
		public long M()
		{
			// Unlike the other numeric getters here, this one reads through q() and not p().
			return q(n(10), 0L);
		}

		/**
			* @return the offerdCapabilities
			*/
		public System.String[] z()
		{
			return nP(n(11));
		}

		/**
			* @return the desiredCapabilities
			*/
		public System.String[] TE()
		{
			return nP(n(12));
		}

		/**
			* @return the receiverProperties
			*/
		public System.Collections.Hashtable TT()
		{
			return nR(n(13));
		}

		public bool Th()
		{
			return this.s(3);
		}

		public bool Tn()
		{
			return this.s(4);
		}

		/**
			* Checks if source present.
			*
			* @return true is set.
			*/
		public bool Ty()
		{
			return this.s(5);
		}

		/**
			* Checks if deliveryCount present.
			*
			* @return true if set.
			*/
		public bool Tg()
		{
			return this.s(9);
		}

		/**
			* Checks if maxMessageSize present.
			*
			* @return true is set.
			*/
		public bool TK()
		{
			return this.s(10);
		}

		// set
		public void M(System.String value)
		{
			U(Rxj.nE(value), 0);
		}

		public void D(long value)
		{
			U(Rxj.B(value), 1);
		}

		public void L(bool value)
		{
			U(Rxj.J(value), 2);
		}

		public void e(int value)
		{
			U(Rxj.w(value), 3);
		}

		public void B(int value)
		{
			U(Rxj.w(value), 4);
		}

		public void v(Rxx value)
		{
			U(value, 5);
		}

		public void R(Rxf value)
		{
			U(value, 6);
		}

		public void n(System.Collections.Hashtable value)
		{
		}

		public void K(bool value)
		{
			U(Rxj.J(value), 8);
		}

		public void I(long value)
		{
			U(Rxj.B(value), 9);
		}

		public void o(long value)
		{
			U(Rxj.T(value), 10);
		}

		public void f(System.String[] value)
		{
			U(Rxj.nO(value), 11);
		}

		public void w(System.String[] value)
		{
			U(Rxj.nO(value), 12);
		}

		public void z(System.Collections.Hashtable value)
		{
			U(Rxj.nL(value), 13);
		}

		public Rxs() : base()
		{
			q(Rxj.T(0x12L));
			base.L(192);
		}
	}

	internal sealed class Rxi : Rxj
	{
		public long K()
		{
			return p(n(0), 0L);
		}

		public long s()
		{
			return p(n(1), 0L);
		}

		public long e()
		{
			return p(n(2), 0L);
		}

		public long T()
		{
			return p(n(3), 0L);
		}

		public long B()
		{
			return p(n(4), 0L);
		}

		public long a()
		{
			return p(n(5), 0L);
		}

		public long J()
		{
			return p(n(6), 0L);
		}

		public long D()
		{
			return p(n(7), 0L);
		}

		public bool I()
		{
			return this.s(n(8), false);
		}

		public bool f()
		{
			return this.s(n(9), false);
		}

		public Hashtable n()
		{
			return nR(n(10));
		}

		public bool R()
		{
			return base.s(0);
		}

		public bool X()
		{
			return base.s(1);
		}

		public bool q()
		{
			return base.s(2);
		}

		public bool z()
		{
			return base.s(3);
		}

		public bool sK()
		{
			return base.s(5);
		}

		public bool ss()
		{
			return base.s(6);
		}

		public bool se()
		{
			return base.s(7);
		}

		public void L(long value)
		{
			U(Rxj.B(value), 0);
		}

		public void h(long value)
		{
			U(Rxj.B(value), 1);
		}

		public void q(long value)
		{
			U(Rxj.B(value), 2);
		}

		public void a(long value)
		{
			U(Rxj.B(value), 3);
		}

		public void w(long value)
		{
			U(Rxj.B(value), 4);
		}

		public void T(long value)
		{
			U(Rxj.B(value), 5);
		}

		public void B(long value)
		{
			U(Rxj.B(value), 6);
		}

		public void s(long value)
		{
			U(Rxj.B(value), 7);
		}

		public void g(bool value)
		{
			U(Rxj.J(value), 8);
		}

		public void f(bool value)
		{
			U(Rxj.J(value), 9);
		}

		public void p(Hashtable value)
		{
			U(Rxj.nL(value), 10);
		}

		public Rxi() : base()
		{
			q(Rxj.T(0x13L));
			base.L(192);
		}
	}

	internal sealed class RxR : Rxj
	{

		public long s()
		{
			return p(base.n(0), 0L);
		}

		public long h()
		{
			return p(base.n(1), 0L);
		}

		public byte[] p()
		{
			return nw(base.n(2));
		}

		public long e()
		{
			return p(base.n(3), 0L);
		}

		public bool f()
		{
			return this.s(base.n(4), false);
		}

		public bool D()
		{
			return this.s(base.n(5), false);
		}

		public int J()
		{
			return nF(base.n(6));
		}

		public System.String B()
		{
			throw new RBi("Not implemented.");
		}

		public bool n()
		{
			return this.s(base.n(8), false);
		}

		public bool M()
		{
			return this.s(base.n(9), false);
		}

		public bool a()
		{
			return this.s(base.n(10), false);
		}

		public bool I()
		{
			return this.s(1);
		}

		public void h(long value)
		{
			U(Rxj.B(value), 0);
		}

		public void J(long value)
		{
			U(Rxj.B(value), 1);
		}

		public void o(byte[] value)
		{
			U(Rxj.ns(value), 2);
		}

		public void p(long value)
		{
			U(Rxj.B(value), 3);
		}

		public void B(bool value)
		{
			U(Rxj.J(value), 4);
		}

		public void Y(bool value)
		{
			U(Rxj.J(value), 5);
		}

		public void T(int value)
		{
			U(Rxj.w(value), 6);
		}

		public void T()
		{
			throw new RBi("Not implemented.");
		}

		public void c(bool value)
		{
			U(Rxj.J(value), 8);
		}

		public void n(bool value)
		{
			U(Rxj.J(value), 9);
		}

		public void M(bool value)
		{
			U(Rxj.J(value), 10);
		}

		public RxR() : base()
		{
			q(Rxj.T(0x14L));
			L(192);

			// New instances always carry field 10 set to true and field 3 set to 0, even if the
			// caller never sets them.
			M(true);
			p(0L);
		}
	}

	internal sealed class RxG : Rxj
	{
		public bool n()
		{
			return this.s(n(0), false);
		}

		public long s()
		{
			return p(n(1), 0L);
		}

		public long q()
		{
			return p(n(2), 0L);
		}

		public bool L()
		{
			return this.s(n(3), false);
		}

		public bool R()
		{
			return this.s(n(5), false);
		}

		public RxN J()
		{
			RxN tOut = new RxN();
			tOut.nu(n(4));
			return tOut;
		}

		public bool w()
		{
			return base.s(2);
		}

		public void Y(bool value)
		{
			U(Rxj.J(value), 0);
		}

		public void B(long value)
		{
			U(Rxj.B(value), 1);
		}

		public void s(long value)
		{
			U(Rxj.B(value), 2);
		}

		public void J(bool value)
		{
			U(Rxj.J(value), 3);
		}

		public void R(RxN value)
		{
			U(value, 4);
		}

		public void X(bool value)
		{
			U(Rxj.J(value), 5);
		}

		public RxG() : base()
		{
			q(Rxj.T(0x15L));
			L(192);

			// Field 5 is set to true by default on every new instance.
			X(true);
		}
	}

	internal sealed class RxT : Rxj
	{
		public long q()
		{
			return p(n(0), 0L);
		}

		public bool D()
		{
			return this.s(n(1), false);
		}

		public RxV f()
		{
			return RxV.Y(n(2));
		}

		public bool n()
		{
			return this.s(0);
		}

		public void T(long value)
		{
			U(Rxj.B(value), 0);
		}

		public void J(bool value)
		{
			U(Rxj.J(value), 1);
		}

		public void M(RxV value)
		{
			U(value, 2);
		}

		public RxT() : base()
		{
			q(Rxj.T(0x16L));
			L(192);
		}
	}

	internal sealed class Rxm : Rxj
	{
		public void J(RxV value)
		{
			U(value, 0);
		}

		public RxV q()
		{
			return RxV.Y(n(0));
		}

		public bool B()
		{
			return this.s(0);
		}

		public Rxm() : base()
		{
			q(Rxj.T(0x17L));
			L(192);
		}
	}

	internal sealed class Rxk : Rxj
	{
		public void s(RxV value)
		{
			U(value, 0);
		}

		public RxV c()
		{
			return RxV.Y(n(0));
		}

		public bool f()
		{
			return this.s(0);
		}

		public Rxk() : base()
		{
			q(Rxj.T(0x18L));
			L(192);
		}
	}

	internal sealed class RxV : Rxj
	{
		public const long E = 0x1DL;

		public const System.String B = "amqp:error:list";

		public RxV() : base()
		{
			q(Rxj.T(0x1DL));
			L(192);
		}

		// error([condition][, description[, info]])
		public RxV(
			System.String condition,
			System.String description) : base()
		{
			q(Rxj.T(0x1DL));
			L(192);

			// set
			T(condition);
			J(description);
		}

		/**
			* Gets the condition.
			*
			* @return the condition.
			*/
		public System.String q()
		{
			return this.Y(n(0), null);
		}

		/**
			* Gets the description.
			*
			* @return the description.
			*/
		public System.String D()
		{
			// An absent description reads as "", while an absent condition reads as null.
			return T(n(1), "");
		}

		/**
			* Gets the info as a Map.
			*
			* @return the info.
			*/
		public System.Collections.Hashtable f()
		{
			return nJ(n(2));
		}

		/**
			* Checks if the description is set.
			*
			* @return true if it is set.
			*/
		public bool n()
		{
			return this.s(1);
		}

		/**
			* Checks if the info is set.
			*
			* @return true if it is set.
			*/
		public bool c()
		{
			return this.s(2);
		}

		/**
			* Sets the condition.
			*
			* @param condition the condition.
			*/
		public void T(System.String condition)
		{
			U(Rxj.nq(condition), 0);
		}

		/**
			* Sets the description.
			*
			* @param description the description.
			*/
		public void J(System.String description)
		{
			U(Rxj.nE(description), 1);
		}

		public void M(Hashtable info)
		{
		}

		/**
			* Wraps an Rxj in an RxV, handling if the Rxj is NULL.
			*
			* @return the RxV, if Rxj is NULL then returns NULL.
			*/
		public static RxV Y(Rxj value)
		{
			// Both a missing field and an encoded null map to a null result, so callers need only
			// check for null.
			if (value == null || value.n())
				return null;

			RxV ret = new RxV();

			ret.nu(value);

			return ret;
		}
	}

	internal sealed class Rxx :
		Rxj
	{
		public const long C = 0x28L;

		private const int DefaultValue = 0;

		private const System.String DefaultExpiryPolicy = "session-end";

		public Rxx() : base()
		{
			base.q(Rxj.T(C));
			L(192);
		}

		public System.String s()
		{
			return T(n(0), (string)null);
		}

		public long R()
		{
			return p(n(1), 0L);
		}

		public System.String T()
		{
			return Y(n(2), DefaultExpiryPolicy);
		}

		public long f()
		{
			return p(n(3), 0L);
		}

		public bool w()
		{
			return this.s(n(4), false);
		}

		public Hashtable e()
		{
			throw new RBi("Not implemented.");
		}

		public System.String U()
		{
			return Y(n(6), null);
		}

		public Hashtable D()
		{
			throw new RBi("Not implemented.");
		}

		public RxN Y()
		{
			throw new RBi("Not implemented.");
		}

		public System.String[] B()
		{
			return nP(n(9));
		}

		public System.String[] z()
		{
			return nP(n(10));
		}

		public void w(System.String value)
		{
			U(Rxj.nE(value), 0);
		}

		public void c(long value)
		{
			U(Rxj.B(value), 1);
		}

		public void M(System.String value)
		{
			U(Rxj.nq(value), 2);
		}

		public void J(long value)
		{
			U(Rxj.B(value), 3);
		}

		public void I(bool value)
		{
			U(Rxj.J(value), 4);
		}

		public void @is()
		{
			throw new RBi("Not implemented.");
		}

		public void p(System.String value)
		{
			U(Rxj.nq(value), 6);
		}

		public void n(Hashtable value)
		{
			throw new RBi("Not implemented.");
		}

		public void f(RxN value)
		{
			throw new RBi("Not implemented.");
		}

		public void q(System.String[] value)
		{
			U(Rxj.nO(value), 9);
		}

		public void h(System.String[] value)
		{
			U(Rxj.nO(value), 10);
		}
	}

	internal sealed class Rxf : Rxj
	{
		public const long L = 0x29L;

		private const int DefaultValue = 0;

		private const System.String DefaultExpiryPolicy = "session-end";

		public Rxf() : base()
		{
			q(Rxj.T(L));
			base.L(192);
		}

		public System.String f()
		{
			return this.T(base.n(0), (string)null);
		}

		public long B()
		{
			return p(base.n(1), 0L);
		}

		public System.String o()
		{
			return Y(base.n(2), "session-end");
		}

		public long I()
		{
			return p(base.n(3), 0L);
		}

		public bool c()
		{
			return this.s(base.n(4), false);
		}

		public Hashtable X()
		{
			throw new RBi("Not implemented.");
		}

		public System.String[] a()
		{
			return nP(base.n(6));
		}

		public void c(System.String value)
		{
			U(Rxj.nE(value), 0);
		}

		public void f(long value)
		{
			U(Rxj.B(value), 1);
		}

		public void X(System.String value)
		{
			U(Rxj.nq(value), 2);
		}

		public void w(long value)
		{
			U(Rxj.B(value), 3);
		}

		public void n(bool value)
		{
			U(Rxj.J(value), 4);
		}

		public void q()
		{
			throw new RBi("Not implemented.");
		}

		public void Y(System.String[] value)
		{
			U(Rxj.nO(value), 6);
		}
	}

	internal sealed class RxN : Rxj
	{
		private const int ReceivedDescriptor = 0x23;
		private const int AcceptedDescriptor = 0x24;
		private const int RejectedDescriptor = 0x25;
		private const int ReleasedDescriptor = 0x26;
		private const int ModifiedDescriptor = 0x27;

		private System.String rejectCondition = "";
		private System.String rejectDescription = "";

		private bool deliveryFailed = false;
		private bool undeliverableHere = false;
		private System.String messageAnnotations = "";

		private int outcomeType = 0;
		private bool insideHandler = false;

		/// <summary>
		/// Converts the descriptor into an outcome index: accepted 0, rejected 1, released 2,
		/// modified 3, received 4, and -1 for any other. Ei() writes using the same numbering for 0
		/// to 3.
		/// </summary>
		public int B()
		{
			switch ((int)Sm())
			{
				case 0x24:
					return 0;
				case 0x25:
					return 1;
				case 0x26:
					return 2;
				case 0x27:
					return 3;
				case 0x23:
					return 4;
				default:
					return -1;
			}
		}

		/// <summary>
		/// The descriptor and fields are chosen from outcomeType only at encode time, so the
		/// setters may be called in any order before encoding. Types 0 and 2 pass 69 to L(), while
		/// the others pass 192.
		/// </summary>
		public override byte[] Ei()
		{
			switch (outcomeType)
			{
				case 0:
					q(Rxj.T(0x24L));
					L(69);
					break;
				case 1:
					q(Rxj.T(0x25L));
					L(192);

					{
						U(new RxV(this.rejectCondition, this.rejectDescription), 0);
					}
					break;
				case 2:
					q(Rxj.T(0x26L));
					L(69);
					break;
				case 3:
					q(Rxj.T(0x27L));
					L(192);
					{
						U(Rxj.J(deliveryFailed), 0);
						U(Rxj.J(undeliverableHere), 1);

						// Annotations are only added when text is present. Text that does not
						// parse fails the whole encode with code 202.
						if (!RHz.Lx(messageAnnotations))
						{
							Rxj Modified_Annotations = new Rxj();
							Modified_Annotations.nB(messageAnnotations);
							if (Modified_Annotations.J() == true)
							{
								U(Modified_Annotations, 2);
							}
							else
							{
								throw new RBi(202,	"Invalid JSON supplied for modified message annotations.");
							}
						}
					}
					break;
				default:
					break;
			}

			return base.Ei();
		}

		/// <summary>
		/// The reset also clears insideHandler, so after a reset the setters throw until X(true) is
		/// called again.
		/// </summary>
		public override void Eb()
		{
			base.Eb();

			this.rejectCondition = "";
			this.rejectDescription = "";
			deliveryFailed = false;
			undeliverableHere = false;
			messageAnnotations = "";
			outcomeType = 0;
			insideHandler = false;
		}

		public void f(System.String value)
		{
			CheckInsideHandler("RejectErrorCondition");
			this.rejectCondition = value;
		}

		public void c(System.String value)
		{
			CheckInsideHandler("RejectErrorDescription");
			this.rejectDescription = value;
		}

		public void o(bool value)
		{
			CheckInsideHandler("ModifiedDeliveryFailed");
			deliveryFailed = value;
		}

		public void R(bool value)
		{
			CheckInsideHandler("ModifiedUndeliverableHere");
			undeliverableHere = value;
		}

		public void M(System.String value)
		{
			CheckInsideHandler("ModifiedMessageAnnotations");
			messageAnnotations = value;
		}

		public void p(int value)
		{
			outcomeType = value;
		}

		/// <summary>
		/// Gives "" whenever the outcome is not rejected or the rejected outcome has no error, so
		/// callers never get null from this path.
		/// </summary>
		public System.String J()
		{
			if (B() != 1)
			{
				return "";
			}

			RxV error = RxV.Y(n(0));

			if (error == null)
			{
				return "";
			}

			return error.q();
		}

		public System.String h()
		{
			if (B() != 1)
			{
				return "";
			}

			RxV error = RxV.Y(n(0));

			if (error == null)
			{
				return "";
			}

			return error.D();
		}

		public bool T()
		{
			if (B() != 3)
			{
				return false;
			}

			// An absent field 0 on a modified outcome reads as false.
			Rxj failed = n(0);
			return failed != null && failed.c();
		}

		public bool X()
		{
			if (B() != 3)
			{
				return false;
			}

			Rxj undeliverable = n(1);
			return undeliverable != null && undeliverable.c();
		}

		public System.String K(bool value)
		{
			if (B() != 3)
			{
				return "";
			}

			Rxj annotations = n(2);
			if (annotations == null)
			{
				return "";
			}

			return annotations.nV(value);
		}

		public void X(bool value)
		{
			insideHandler = value;
		}

		// Not allow to set values anywhere outside MessageIn event handler
		private void CheckInsideHandler(System.String fieldName)
		{
			if (!insideHandler)
			{
				throw new RBi(606, fieldName + " cannot be set outside of the MessageIn event handler.");
			}
		}
	}

	internal sealed class Rxw : Rxj
	{

		public System.String[] o()
		{
			return nP(n(0));
		}
	}

	internal sealed class RxP : Rxj
	{
		public RxP() : base()
		{
			q(Rxj.T(0x41L));
			L(192);
		}

		public System.String v()
		{
			return Y(n(0), null);
		}

		public byte[] e()
		{
			return nw(n(1));
		}

		public System.String w()
		{
			return this.T(n(2), (string)null);
		}

		public void v(System.String value)
		{
			U(Rxj.nq(value), 0);
		}

		public void e(byte[] value)
		{
			U(Rxj.ns(value), 1);
		}

		public void w(System.String value)
		{
			U(Rxj.nE(value), 2);
		}

	}

	internal sealed class RxO : Rxj
	{

		public byte[] Y()
		{
			return nw(n(0));
		}
	}

	internal sealed class Rxe : Rxj
	{
		public byte[] L()
		{
			return nw(n(0));
		}
	}

	internal sealed class RxU : Rxj
	{
		public int J()
		{
			int tOut = nF(n(0));

			// Only codes 0 to 4 are accepted. Any other value throws code 600 instead of being
			// passed on.
			if ((tOut >= 0) && (tOut <= 4))
			{
				return tOut;
			}
			throw new RBi(600, "Invalid SASL Code.");
		}

		public byte[] T()
		{
			return nw(n(1));
		}
	}

	internal sealed class RxD : Rxj
	{
		public const long u = 0x70L;

		public RxD() : base()
		{
			q(Rxj.T(u));
			L(192);
		}

		public bool I()
		{
			return this.s(n(0), false);
		}

		public int g()
		{
			if (n(1) != null)
				return nF(n(1));
			// A missing priority reads as 4.
			return 4;
		}

		public long p()
		{
			return p(n(2), -1L);
		}

		public bool Y()
		{
			return this.s(n(3), false);
		}

		public long w()
		{
			return p(n(4), -1L);
		}

		public void v(bool value)
		{
			U(Rxj.J(value), 0);
		}

		/// <summary>
		/// A negative value clears the field, which then reads back as 4. Values from 0 to 255 are
		/// stored, and anything above 255 throws code 202.
		/// </summary>
		public void B(int value)
		{
			if (value > 255)
			{
				throw new RBi(202, "The maximum valid priority is 255.");
			}
			else if (value < 0) // null
			{
				U(null, 1);
			}
			else
			{
				U(Rxj.w(value), 1);
			}
		}

		/// <summary>
		/// A negative value clears the field, so it reads back as -1. Values above the unsigned
		/// 32-bit maximum throw code 202.
		/// </summary>
		public void p(long value)
		{
			if (value > 4294967295L)
			{
				throw new RBi(202, "The maximum valid TTL is 4294967295.");
			}
			else if (value < 0) // null
			{
				U(null, 2);
			}
			else
			{
				U(Rxj.B(value), 2);
			}
		}

		public void K(bool value)
		{
			U(Rxj.J(value), 3);
		}

		public void h(long value)
		{
			U(Rxj.B(value), 4);
		}
	}

	// message
	internal sealed class Rxl : Rxj
	{
		public const long H = 0x73L;

		public Rxl() : base()
		{
			q(Rxj.T(Rxl.H));
			L(192);
		}

		/**
			* Gets the message id. Does not check field.
			*
			* @param stringAllowed where a string id is allowed
			* @return the message id.
			*/
		public System.String M(bool stringAllowed)
		{
			Rxj message_id = n(0);

			// An absent id or an encoded null (0x40) reads as "". The 0xA1 and 0xB1 codes are
			// returned directly as string text, and any other type is formatted by nV with
			// stringAllowed passed through.
			if ((message_id == null) || (message_id.w() == 0x40))
			{
				return "";
			}
			else if ((message_id.w() == 0xA1) || (message_id.w() == 0xB1))
			{
				return message_id.SQ();
			}
			else
			{
				return message_id.nV(stringAllowed);
			}
		}

		public System.String T()
		{
			return T(n(2), "");
		}

		public System.String h()
		{
			return T(n(3), "");
		}

		public System.String n()
		{
			return T(n(4), "");
		}

		public System.String g()
		{
			return T(n(5), "");
		}

		public System.String K()
		{
			return Y(n(6), "");
		}

		public System.String c()
		{
			return Y(n(7), "");
		}

		/// <summary>
		/// Absent time fields read as -1, and negative inputs to the matching setters clear the
		/// field, so -1 round-trips as "not set".
		/// </summary>
		public long s()
		{
			return h(n(8), -1L);
		}

		public long f()
		{
			return h(n(9), -1L);
		}

		public System.String o()
		{
			return T(n(10), "");
		}

		public long a()
		{
			return p(n(11), -1L);
		}

		public System.String M()
		{
			return T(n(12), "");
		}

		public System.String z()
		{
			if ((n(1) == null) || (n(1).w() == 0x40))
			{
				return "";
			}
			// Field 1 is read as binary and converted to a string by RHz.HD, and an absent or null
			// field gives "".
			return RHz.HD(nw(n(1)));
		}

		public void D(System.String value)
		{
			// Empty input, as RHz.Lx judges it, clears the field rather than encoding an empty
			// string.
			U(RHz.Lx(value) ? null : Rxj.nE(value), 0);
		}

		public void L(System.String value)
		{
			U(RHz.Lx(value) ? null : Rxj.ns(RHz.Hf(value)), 1);
		}

		public void e(System.String value)
		{
			U(RHz.Lx(value) ? null : Rxj.nE(value), 2);
		}

		public void B(System.String value)
		{
			U(RHz.Lx(value) ? null : Rxj.nE(value), 3);
		}

		public void v(System.String value)
		{
			U(RHz.Lx(value) ? null : Rxj.nE(value), 4);
		}

		public void R(System.String value)
		{
			U(RHz.Lx(value) ? null : Rxj.nE(value), 5);
		}

		/// <summary>
		/// These two fields are encoded with nq instead of nE, and they are read back through Y().
		/// </summary>
		public void n(System.String value)
		{
			U(RHz.Lx(value) ? null : Rxj.nq(value), 6);
		}

		public void K(System.String value)
		{
			U(RHz.Lx(value) ? null : Rxj.nq(value), 7);
		}

		public void I(long value)
		{
			U((value < 0) ? null : Rxj.nH(value), 8);
		}

		public void o(long value)
		{
			U((value < 0) ? null : Rxj.nH(value), 9);
		}

		public void f(System.String value)
		{
			U(RHz.Lx(value) ? null : Rxj.nE(value), 10);
		}

		public void w(long value)
		{
			// Same rule as the other unsigned 32-bit setters: a negative value clears the field,
			// and a value above 4294967295 throws code 202.
			if (value > 0xFFFFFFFFL)
			{
				throw new RBi(202,	"The maximum valid GroupSequence is 4294967295.");
			}
			else if (value < 0)
			{	// null
				U(null, 11);
			}
			else
			{
				U(Rxj.B(value), 11);
			}
		}

		public void z(System.String value)
		{
			U(RHz.Lx(value) ? null : Rxj.nE(value), 12);
		}
	}
}
