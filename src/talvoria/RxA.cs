/*
 * Holds the state of one link: handles, credit and delivery counters, settle modes, names,
 * addresses and size limits, plus a bitmask of reasons why a send would block. Lk recomputes one
 * bit at a time and reports when the link changes from blocked to ready. sy counts a delivery and
 * rechecks credit, and sD turns the set bits into an error text. The constructor calls sJ to set
 * the defaults, and Lg copies the protocol fields from another link.
 */
namespace talvoria
{
	internal sealed class RxA : RBk
	{
		/// <summary>
		/// Bit values of blockFlags. Lk sets and clears each bit, and the link is ready only when
		/// all of them are clear.
		/// </summary>
		private const int BlockNoCredit = 1;

		private const int BlockNoWindow = 2;

		private const int BlockPaused = 4;

		private const int BlockSending = 8;

		/// <summary>
		/// Returned by sK and set by Lu. Nothing in this class reads it.
		/// </summary>
		private bool drain;

		private int outstandingCount;

		private RxQ currentMessage;

		private RxY session;

		/// <summary>
		/// Bitmask made from the Block* values. Only Lk changes it, and sJ resets it.
		/// </summary>
		private int blockFlags;

		private int linkIndex;

		private long bufferLimit;

		/// <summary>
		/// These -1 initializers are replaced right away, because the constructor calls sJ.
		/// </summary>
		private long handle = -1L;

		private long credit = -1L;

		private long deliveryCount = -1L;

		private long remoteHandle = -1L;

		private long remoteDeliveryCount = -1L;

		private int status = -1;

		private int role = -1;

		private int receiverSettleMode = -1;

		private int senderSettleMode = -1;

		private string linkName = "";

		private long maxMessageSize = -1L;

		private string sourceAddress = "";

		private string targetAddress = "";

		private int errorCode = -1;

		private long available = -1L;

		private long initialCredit = 1024L;

		public RxA()
		{
			sJ();
		}

		public long K()
		{
			return handle;
		}

		public long s()
		{
			return credit;
		}

		public long e()
		{
			return deliveryCount;
		}

		public long T()
		{
			return remoteHandle;
		}

		public long B()
		{
			return remoteDeliveryCount;
		}

		public int a()
		{
			return status;
		}

		public int J()
		{
			return role;
		}

		public int D()
		{
			return senderSettleMode;
		}

		public int I()
		{
			return receiverSettleMode;
		}

		public string f()
		{
			return linkName;
		}

		public long n()
		{
			return maxMessageSize;
		}

		public string R()
		{
			return sourceAddress;
		}

		public string X()
		{
			return targetAddress;
		}

		public int q()
		{
			return errorCode;
		}

		public long z()
		{
			return available;
		}

		public bool sK()
		{
			return drain;
		}

		/// <summary>
		/// Ready means no block bit is set, whatever the credit or window counts are.
		/// </summary>
		public bool ss()
		{
			return blockFlags == 0;
		}

		/// <summary>
		/// Dereferences session, which sJ sets to null, so LM must be called first.
		/// </summary>
		public string se()
		{
			return session.w();
		}

		public long sT()
		{
			return initialCredit;
		}

		public long sB()
		{
			return bufferLimit;
		}

		public int sW()
		{
			return outstandingCount;
		}

		public RxQ sV()
		{
			return currentMessage;
		}

		public RxY sa()
		{
			return session;
		}

		public int sl()
		{
			return linkIndex;
		}

		public void L(long value)
		{
			handle = value;
		}

		public void M(long value)
		{
			credit = value;
		}

		public void I(long value)
		{
			deliveryCount = value;
		}

		public void g(long value)
		{
			remoteHandle = value;
		}

		public void R(long value)
		{
			remoteDeliveryCount = value;
		}

		public void B(int value)
		{
			status = value;
		}

		public void J(int value)
		{
			role = value;
		}

		public void D(int value)
		{
			senderSettleMode = value;
		}

		public void w(int value)
		{
			receiverSettleMode = value;
		}

		public void o(string value)
		{
			linkName = value;
		}

		public void f(long value)
		{
			maxMessageSize = value;
		}

		public void p(string value)
		{
			sourceAddress = value;
		}

		public void s(string value)
		{
			targetAddress = value;
		}

		public void T(int value)
		{
			errorCode = value;
		}

		public void z(long value)
		{
			available = value;
		}

		public void Lu(bool value)
		{
			drain = value;
		}

		public void LL(long value)
		{
			bufferLimit = value;
		}

		public void LC(int value)
		{
			outstandingCount = value;
		}

		public void LV(RxQ value)
		{
			currentMessage = value;
		}

		public void LM(RxY value)
		{
			session = value;
		}

		public void LI(int value)
		{
			linkIndex = value;
		}

		/// <summary>
		/// Tests the BlockSending bit, which Lk sets with reason 4 and clears with reason 5.
		/// </summary>
		public bool sO()
		{
			return (blockFlags & 8) == 8;
		}

		/// <summary>
		/// Records one delivery and then recomputes the credit bit. For example, credit 1 drops to
		/// 0, Lk(0) sets bit 1, and ss() turns false.
		/// </summary>
		public void sy()
		{
			deliveryCount++;
			credit--;
			Lk(0);
		}

		/// <summary>
		/// Same counting as sy, but blockFlags is left unchanged until the caller runs Lk(0).
		/// </summary>
		public void su()
		{
			deliveryCount++;
			credit--;
		}

		/// <summary>
		/// Reason 0 checks credit, 1 checks the session window through session.e(), 2 and 3 set and
		/// clear the pause bit, and 4 and 5 set and clear the sending bit. Any other reason changes
		/// nothing. The method returns true only on a change from blocked to ready. For example,
		/// flags 8 with Lk(5) becomes 0 and returns true, and a second Lk(5) returns false.
		/// </summary>
		public bool Lk(int reason)
		{
			// A link with role 1 is never blocked here, and its flags stay untouched.
			if (role == 1)
			{
				return false;
			}
			bool wasReady = ss();
			if (reason == 0)
			{
				if (credit <= 0)
				{
					blockFlags |= 1;
				}
				else
				{
					// -2 is ~1, so this clears only BlockNoCredit. The -3, -5 and -9 masks below
					// clear bits 2, 4 and 8 the same way.
					blockFlags &= -2;
				}
			}
			else if (reason == 1)
			{
				// Needs a session. A zero or negative window blocks the link.
				if (session.e() <= 0)
				{
					blockFlags |= 2;
				}
				else
				{
					blockFlags &= -3;
				}
			}
			else if (reason == 2)
			{
				blockFlags |= 4;
			}
			else if (reason == 3)
			{
				blockFlags &= -5;
			}
			else if (reason == 4)
			{
				blockFlags |= 8;
			}
			else if (reason == 5)
			{
				blockFlags &= -9;
			}
			return ss() && !wasReady;
		}

		/// <summary>
		/// Copies protocol and flow fields. initialCredit takes the other link's current credit,
		/// not its initialCredit. Session, currentMessage, blockFlags and linkIndex are not copied.
		/// </summary>
		public void Lg(RxA other)
		{
			handle = other.handle;
			credit = other.credit;
			deliveryCount = other.deliveryCount;
			remoteHandle = other.remoteHandle;
			remoteDeliveryCount = other.remoteDeliveryCount;
			status = other.status;
			role = other.role;
			receiverSettleMode = other.receiverSettleMode;
			senderSettleMode = other.senderSettleMode;
			linkName = other.linkName;
			maxMessageSize = other.maxMessageSize;
			sourceAddress = other.sourceAddress;
			targetAddress = other.targetAddress;
			errorCode = other.errorCode;
			available = other.available;
			drain = other.drain;
			initialCredit = other.credit;
			bufferLimit = other.bufferLimit;
			outstandingCount = other.outstandingCount;
		}

		/// <summary>
		/// Defaults: 1024 credit, a 256 buffer limit and a 1073741824 (2^30) maximum message size.
		/// Role 0 makes Lk apply its checks. All block bits are cleared, and the session and
		/// message references are dropped.
		/// </summary>
		public void sJ()
		{
			handle = -1L;
			credit = 1024L;
			deliveryCount = 0L;
			remoteHandle = -1L;
			remoteDeliveryCount = -1L;
			status = -1;
			role = 0;
			receiverSettleMode = 0;
			senderSettleMode = 2;
			linkName = "";
			maxMessageSize = 1073741824L;
			sourceAddress = "";
			targetAddress = "";
			errorCode = -1;
			available = 0L;
			drain = false;
			session = null;
			currentMessage = null;
			blockFlags = 0;
			linkIndex = 0;
			initialCredit = 1024L;
			bufferLimit = 256L;
			outstandingCount = 0;
		}

		/// <summary>
		/// Adds one sentence for each window, credit or sending bit, in that order. The pause bit
		/// adds no text, so a link that is only paused gets the bare first sentence.
		/// </summary>
		public string sD()
		{
			string message = "Operation would block.";
			if ((blockFlags & 2) == 2)
			{
				message = message + " The outgoing window for session '" + session.w() + "' has been consumed.";
			}
			if ((blockFlags & 1) == 1)
			{
				message = message + " All credit for link '" + linkName + "' has been consumed.";
			}
			if ((blockFlags & 8) == 8)
			{
				message = message + " A message is already being sent (or has not yet been settled) on link '" + linkName + "'.";
			}
			return message;
		}
	}
}
