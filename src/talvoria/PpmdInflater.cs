/*
 * Inflater step for PPMd data. State 0 reads a 16-bit header giving model order and allocation,
 * then creates an RQV model within the memory limit. Later calls pass ksq and t to model.K, and
 * its result decides whether decoding ends.
 */
using System;
namespace talvoria
{
	internal sealed class PpmdInflater : RAf
	{
		protected internal const int StateHeader = 0;

		protected internal const int StateDecoding = 1;

		protected internal const int StateFlushing = 2;

		protected internal const int MaxOrder = 16;

		protected internal const int MinAllocation = 1;

		protected internal const int MaxAllocation = 256;

		protected internal const int StateFinishing = 14;

		private long memoryLimit;

		private RQV model;

		public PpmdInflater(long memoryLimit)
		{
			this.memoryLimit = memoryLimit;
		}

		protected internal override bool kV()
		{
			try
			{
				switch (u)
				{
				case StateHeader:
				{
					int header = ksq.GetBits(PpmdInflater.MaxOrder);
					if (header == -1)
					{
						throw new RBi(130, "Out of input.");
					}
					// The low 4 bits give order 1 to 16 and the next 8 bits give allocation 1 to
					// 256; e.g. header 0x123 gives order 4 and allocation 19.
					int order = (header & 15) + 1;
					int allocation = ((header >> 4) & 255) + 1;
					if (order < 2 || order > PpmdInflater.MaxOrder)
					{
						throw new RBi(101, "Bad model order.");
					}
					if (allocation < 1 || allocation > PpmdInflater.MaxAllocation)
					{
						throw new RBi(101, "Bad allocation size.");
					}
					model = new RQV(order, allocation);
					if (!model.D(this.memoryLimit - 2L))
					{
						throw new RBi(153, "Memory allocation for PPMd failed!");
					}
					u = StateDecoding;
					break;
				}
				case StateDecoding:
					break;
				// On finish, f(0) and one more K call run before state 7, where every later call
				// returns false.
				case StateFinishing:
					model.f(0);
					model.K(ksq, t);
					u = 7;
					return true;
				case 7:
					return false;
				default:
					throw new RBi(199, "End of case statement!");
				}
				// A K result of 1 moves to state 7; any other result returns false and keeps
				// decoding state.
				switch (model.K(ksq, t))
				{
				case 0:
					return false;
				case 1:
					u = 7;
					return true;
				case 2:
					return false;
				}
				return false;
			}
			catch (RBi ex)
			{
				// Error 130, thrown above when the header bits are not in yet, returns false.
				// Since GetBits consumed nothing, the header is read again on the next call.
				if (ex.U() == 130)
				{
					return false;
				}
				throw ex;
			}
			catch (Exception)
			{
				throw new RBi(101, "Error decoding compressed data.");
			}
		}

		public override void ku()
		{
			u = StateFinishing;
		}
	}
}
