/*
 * Inflater step that waits until input is present, then wraps it with its owner stream in an RDk
 * decoder. It moves the decoded values into t one at a time until t has no free space or the
 * decoder returns -1.
 */
using System;
namespace talvoria
{
	internal sealed class DecoderStreamInflater : RAf
	{
		private RDk decoder;

		private DecoderInputStream owner;

		private RDi source;

		protected internal const int StateReading = 1;

		protected internal const int StateFinishing = 14;

		public DecoderStreamInflater()
		{
		}

		protected internal override bool kV()
		{
			try
			{
				switch (u)
				{
				case 0:
					// The decoder is created only once at least one input byte is available; until
					// then state 0 keeps returning false.
					if (ksq.AvailableBytes() < 1)
					{
						return false;
					}
					this.source = new RDi(ksq, this.owner);
					decoder = new RDk(this.source);
					decoder.X();
					u = StateReading;
					break;
				case StateReading:
					break;
				case StateFinishing:
					u = 7;
					return true;
				case 7:
					return false;
				default:
					throw new RBi(199, "End of case statement!");
				}
				while (t.GetFreeSpace() > 0)
				{
					int value = decoder.tm();
					// A -1 from the decoder ends decoding: the state moves to 7, where every later
					// call returns false.
					if (value == -1)
					{
						u = 7;
						return true;
					}
					t.Write(value);
				}
				return false;
			}
			catch (RBi ex)
			{
				// Error code 130 returns false instead of failing; any other error is rethrown.
				if (ex.U() == 130)
				{
					return false;
				}
				throw ex;
			}
			catch (Exception)
			{
				throw new RBi(104, "Error decoding compressed data.");
			}
		}

		public override void ku()
		{
			u = StateFinishing;
		}

		public void SetOwner(DecoderInputStream stream)
		{
			this.owner = stream;
		}
	}
}
