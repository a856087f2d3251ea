/*
 * Inflater input stream for DecoderStreamInflater. It registers itself as the inflater's owner and
 * exposes the protected Fill as FillInput.
 */
using System.IO;
namespace talvoria
{
	internal sealed class DecoderInputStream : InflaterInputStream
	{
		public DecoderInputStream(RCD baseStream, DecoderStreamInflater inflater, int bufferSize, int expectedCrc, bool checkCrc) : base(baseStream, inflater, bufferSize, expectedCrc, checkCrc)
		{
			inflater.SetOwner(this);
		}

		public void FillInput()
		{
			try
			{
				base.Fill();
			}
			catch (IOException)
			{
				throw;
			}
		}
	}
}
