/*
 * Forwards byte writes to an RPD as non-final chunks, then on tG sends a final zero-length chunk.
 */
namespace talvoria
{
	internal sealed class izG : RCD
	{
		private RPD processor;

		private bool ownsProcessor;

		public izG(RPD processor, bool ownsProcessor)
		{
			this.processor = processor;
			this.ownsProcessor = ownsProcessor;
		}

		public override void PC(int value)
		{
			this.EN(new byte[]
			{
				(byte)value
			}, 0, 1);
		}

		public override void EN(byte[] buffer, int offset, int count)
		{
			this.processor.I(buffer, offset, count, false);
		}

		public override void tG()
		{
			// The final flag goes with zero bytes; sY follows only when this instance was given
			// ownership.
			this.processor.I(RHH.kzw, 0, 0, true);
			if (this.ownsProcessor)
			{
				this.processor.sY();
			}
		}
	}
}
