/*
 * Keeps the state of one channel that a session object owns: local and remote ids, window sizes,
 * maximum packet sizes, a pending byte array, and flags for close, EOF and status. Incoming bytes
 * pass through D(byte[]), which buffers them and hands packetSize-sized chunks to the session's
 * Vk. Outgoing data goes to the session's Ol or w, and mq and mN send messages carrying the remote
 * channel id. Callers keep the window counters current through T, v, p and g.
 */
using System;

namespace talvoria
{
	internal class ReU : RBk
	{
		public const int u = 0;

		public const int E = 1;

		public const int V = 2;

		public const int x = 4;

		private string channelType;

		private string channelInfo = "";

		private int localChannelId;

		private int localWindowSize;

		private int localMaxPacketSize;

		private int remoteChannelId;

		private ReO session;

		private byte[] pendingData = RHH.kzw;

		private bool windowAdjustEnabled = true;

		/// <summary>
		/// Set only while D runs, so that s(int) drains the buffer itself only when D is not
		/// already looping.
		/// </summary>
		private bool processing;

		private int intTag;

		private long longTag;

		private bool eofSent;

		private long remoteWindowSize;

		private int remoteMaxPacketSize;

		private bool closed;

		private int status;

		private int packetSize;

		private RBV buffer;

		private int extendedCode;

		public bool kep;
		public long U()
		{
			return longTag;
		}

		public void Y(long value)
		{
			longTag = value;
		}

		public int T()
		{
			return intTag;
		}

		public void X(int value)
		{
			intTag = value;
		}

		/// <summary>
		/// Delivers whole chunks while the buffer holds at least packetSize bytes. With packetSize
		/// 4 and 10 buffered bytes, two 4-byte packets go out and 2 bytes stay. With packetSize 0,
		/// all 10 bytes go out as one packet.
		/// </summary>
		public void D(byte[] data)
		{
			processing = true;
			try
			{
				if (data != null && data.Length != 0)
					buffer.U(data);
				iTz packet = new iTz();
				while (buffer.T() >= packetSize && buffer.T() > 0)
				{
					if (packetSize > 0)
					{
						data = buffer.f(0, packetSize);
						buffer = buffer.L(0, packetSize);
					}
					else
					{
						data = buffer.h();
						buffer.B();
					}

					// The same iTz instance is cleared, refilled and handed to Vk for every chunk.
					packet.h();
					packet.SQ(data);
					packet.T();
					if (session != null)
						session.Vk(this, packet);
				}
			}
			finally
			{
				processing = false;
			}
		}

		public int p()
		{
			return packetSize;
		}

		/// <summary>
		/// Drains bytes already buffered at the new size. If this is called from inside D, for
		/// example from Vk, the running loop uses the new size at its next check instead.
		/// </summary>
		public void s(int size)
		{
			packetSize = size;
			if (!processing)
				this.D(null);
		}

		internal ReU(ReO owner, string type, string info) : base()
		{
			session = owner;
			channelType = type;
			channelInfo = info;
			buffer = new RBV();
		}

		public void D(int channelId, int windowSize, int maxPacketSize)
		{
			localChannelId = channelId;
			localMaxPacketSize = maxPacketSize;
			localWindowSize = windowSize;
		}

		public void Y(int channelId, long windowSize, int maxPacketSize)
		{
			remoteChannelId = channelId;
			remoteMaxPacketSize = maxPacketSize;
			remoteWindowSize = windowSize;
		}

		public byte[] v()
		{
			return pendingData;
		}

		/// <summary>
		/// Hands out the pending bytes and resets the field to its initial value, so q() then
		/// reports no pending data.
		/// </summary>
		public byte[] s()
		{
			byte[] data = pendingData;
			pendingData = RHH.kzw;
			return data;
		}

		public bool q()
		{
			return pendingData.Length != 0;
		}

		public void o(byte[] data, int offset, int length)
		{
			pendingData = RHz.D(data, offset, length);
		}

		/// <summary>
		/// Appends the slice after any existing pending bytes by copying both into a new array.
		/// With nothing pending, it just takes a copy of the slice.
		/// </summary>
		public void I(byte[] data, int offset, int length)
		{
			if (pendingData.Length != 0)
			{
				byte[] combined = new byte[pendingData.Length + length];
				RBH.Y(pendingData, 0, combined, 0, pendingData.Length);
				RBH.Y(data, offset, combined, pendingData.Length, length);
				pendingData = combined;
				return;
			}

			pendingData = RHz.D(data, offset, length);
		}

		public string Y()
		{
			return channelType;
		}

		public string h()
		{
			return channelInfo;
		}

		public int mU()
		{
			return localChannelId;
		}

		public int mm()
		{
			return localWindowSize;
		}

		public int mT()
		{
			return localMaxPacketSize;
		}

		public int ml()
		{
			return extendedCode;
		}

		public int mE()
		{
			return remoteChannelId;
		}

		public long mb()
		{
			return remoteWindowSize;
		}

		public int mk()
		{
			return remoteMaxPacketSize;
		}

		/// <summary>
		/// Largest send allowed by both remote limits. For example, a max packet of 32768 with a
		/// window of 1000 gives 1000.
		/// </summary>
		public long mj()
		{
			return Math.Min((long) remoteMaxPacketSize, remoteWindowSize);
		}

		public void T(int amount)
		{
			localWindowSize -= amount;
		}

		public void v(int amount)
		{
			remoteWindowSize -= amount;
		}

		public void p(int amount)
		{
			localWindowSize += amount;
		}

		public void g(int amount)
		{
			remoteWindowSize = remoteWindowSize + amount;
		}

		public void mp()
		{
			session.bx(this);
		}

		/// <summary>
		/// The change is applied only when a session exists and its QE() is true. Re-enabling while
		/// the local window is zero or below calls mp at once.
		/// </summary>
		public void q(bool enabled)
		{
			if (windowAdjustEnabled == enabled)
				return;
			if (session == null)
				return;
			if (session.QE())
			{
				windowAdjustEnabled = enabled;
				if (windowAdjustEnabled && this.mm() <= 0)
					mp();
			}
		}

		public bool mW()
		{
			return windowAdjustEnabled;
		}

		public void h(byte[] data)
		{
			this.e(data, 0, data.Length);
		}

		/// <summary>
		/// Uses Ol when the session's tO() is positive and w otherwise. c and g each force one of
		/// these paths.
		/// </summary>
		public void e(byte[] data, int offset, int length)
		{
			if (session != null)
				if (session.tO() > 0)
					session.Ol(this, data, offset, length);
				else
					session.w(this, data, offset, length);
		}

		public void c(byte[] data, int offset, int length)
		{
			if (session != null)
				session.Ol(this, data, offset, length);
		}

		public void g(byte[] data, int offset, int length)
		{
			if (session != null)
				session.w(this, data, offset, length);
		}

		public bool mv()
		{
			return status == 0;
		}

		public void e(int code)
		{
			extendedCode = code;
		}

		public int mr()
		{
			return status;
		}

		public void M(int value)
		{
			status = value;
		}

		public string ms()
		{
			if (session != null)
				return session.Qd();
			else
				return "";
		}

		public bool mx()
		{
			return closed;
		}

		public void z(bool value)
		{
			closed = value;
		}

		/// <summary>
		/// The session is detached before sending, so repeated calls do nothing and later sends
		/// through this channel skip the session. Message 97 is sent only if the owner's Ay() is
		/// true.
		/// </summary>
		public void mq()
		{
			if (closed == false && session != null)
			{
				ReO owner = session;
				session = null;
				closed = true;
				iTz message = ReH.p(97);
				message.SF(remoteChannelId);
				if (owner.Ay())
					owner.bW(message);
			}
		}

		public void WY(bool value)
		{
			eofSent = value;
		}

		public bool mA()
		{
			return eofSent;
		}

		/// <summary>
		/// eofSent becomes true even when no message was sent, so later calls never send one.
		/// </summary>
		public void mN()
		{
			if (!eofSent && session != null)
			{
				iTz message = ReH.p(96);
				message.SF(remoteChannelId);
				if (session.Ay())
					session.bW(message);
			}

			eofSent = true;
		}

		public void WX(iTz message)
		{
			session.bW(message);
		}

		public void w(iTz message, bool first, bool second)
		{
			session.g(message, first, second);
		}

		public override object Clone()
		{
			throw new RBi(702, "Clone is not supported by SSHChannel.");
		}

		public string md()
		{
			return channelType;
		}

		/// <summary>
		/// For example, remote max 32768, requested 40000 and remote window 20000 give a limit of
		/// 32720, then 32720, then 20000. A remote max below 48 switches to the fallback size minus
		/// 48.
		/// </summary>
		public int I(int requested, int fallbackPacketSize)
		{
			long result = 0;
			int limit = this.mk() - 48;
			if (limit < 0)
				limit = fallbackPacketSize - 48;
			result = requested < limit ? requested : limit;
			result = result < mb() ? result : mb();
			return (int) result;
		}

		public void WD(ReO owner)
		{
			session = owner;
		}

		public ReO mF()
		{
			return session;
		}

		protected internal virtual void xP(iTz message)
		{
		}
	}
}
