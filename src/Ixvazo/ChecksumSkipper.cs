/*
 * Decoder that asks for 2 bytes and finishes as soon as they arrive, without looking at them.
 */
namespace Ixvazo {
	internal sealed class ChecksumSkipper : StreamDecoder
	{
		public ChecksumSkipper()
		{
			SetRemainingCount(2);
		}

		public override void ProcessInput(byte[] data, int start, int length)
		{
			SetRemainingCount(0);
		}

	}
}
