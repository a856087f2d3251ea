/*
 * Decodes PPMd data as an Inflater step function. The first step reads a 16-bit header giving
 * model order and allocation size and builds a PpmdModel within the memory limit. Each later step
 * lets the model decode from the bit reader into the output window. After ThrowEndedEarly, one
 * last decode runs after EndInput and the decoder stops in state 7.
 */
using System;

namespace Ixvazo
{

	/// <summary>
	/// Defines the decoder for the PPMd algorithm
	/// </summary>
	internal sealed class PpmdDecoder : Inflater
	{
		public PpmdDecoder(long memoryLimit)
		{
			this.memoryLimit = memoryLimit;
		}
		

		protected internal override bool DecodeStep()
		{
			try
			{
				switch (this.blockState)
				{
				case 0:
					{
						// MaxModelOrder doubles as the header width, so 16 bits are read.
						int header = this.bitReader.ReadBits(PpmdDecoder.MaxModelOrder);
						if (header == -1)
						{
							// ReadBits consumes nothing on failure, so this 130 is swallowed below
							// and the header is read again once input arrives.
							throw new PgpException(130, "Out of input.");
						}
						// Low 4 bits plus 1 give the order and the next 8 bits plus 1 give the
						// allocation size, e.g. header 0x0035 gives order 6 and size 4. A low
						// nibble of 0 (order 1) is rejected.
						int order = (header & 15) + 1;
						int allocSize = (header >> 4 & 255) + 1;
						if (order < 2 || order > PpmdDecoder.MaxModelOrder)
						{
							throw new PgpException(101, "Bad model order.");
						}
						if (allocSize < 1 || allocSize > PpmdDecoder.MaxAllocSize)
						{
							throw new PgpException(101, "Bad allocation size.");
						}
						this.model = new PpmdModel(order, allocSize);
						// The model is given the limit minus 2.
						if (!this.model.Initialize(this.memoryLimit - 2L))
						{
							throw new PgpException(153, "Memory allocation for PPMd failed!");
						}
						this.blockState = 1;
						break;
					}
				case 1:
					break;
				case 14:
					this.model.EndInput(0);
					this.model.Decode(this.bitReader, this.window);
					this.blockState = 7;
					return true;
				case 7:
					return false;
				default:
					throw new PgpException(199, "End of case statement!");
				}
				// Only result 1 ends decoding; every other result means no end yet.
				switch (this.model.Decode(this.bitReader, this.window))
				{
				case 0:
					return false;
				case 1:
					this.blockState = 7;
					return true;
				default:
					return false;
				case 2:
					return false;
				}
			}
			catch (PgpException ex)
			{
				if (ex.GetErrorCode() == 130)
				{
					return false;
				}
				throw ex;
			}
			catch (Exception)
			{
				// Unlike the bzip2 codec, other failures are reported here as code 101.
				throw new PgpException(101, "Error decoding compressed data.");
			}
		}
		
		public override void ThrowEndedEarly()
		{
			this.blockState = PpmdDecoder.StateFinish;
		}
		
		protected internal const int StateStart = 0;
		
		protected internal const int StateDecoding = 1;
		
		protected internal const int StateReserved = 2;
		
		protected internal const int MaxModelOrder = 16;
		
		protected internal const int MinAllocSize = 1;
		
		protected internal const int MaxAllocSize = 256;
		
		protected internal const int StateFinish = 14;
		
		private long memoryLimit;
		
		private PpmdModel model;
	}
}
