namespace Ixvazo
{
	/// <summary>
	/// Running Adler-32 checksum, as used by the zlib format.
	/// </summary>
	internal sealed class Adler32
	{
		private const uint Modulus = 65521;
		// The largest count of bytes that can be summed before the 32-bit sums may overflow.
		private const int MaxRun = 5552;
		private uint sumA = 1;
		private uint sumB = 0;

		/// <summary>Adds length bytes of buffer, from offset.</summary>
		internal void Update(byte[] buffer, int offset, int length)
		{
			while (length > 0)
			{
				int run = length < MaxRun ? length : MaxRun;
				length -= run;
				while (run-- > 0)
				{
					sumA += buffer[offset++];
					sumB += sumA;
				}
				sumA %= Modulus;
				sumB %= Modulus;
			}
		}

		/// <summary>The checksum as four bytes, most significant first.</summary>
		internal byte[] GetChecksumBytes()
		{
			uint value = (sumB << 16) | sumA;
			return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}
	}
}
