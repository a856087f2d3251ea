/*
 * Passes entry data through unchanged while feeding each read into a CRC32, then checks the total
 * against the expected value when the stream is closed.
 */
using System.IO;

namespace talvoria
{
	/// <summary>
	/// Passes the data of stored (uncompressed) entries through unchanged and, if requested,
	/// verifies the CRC32 checksum when the stream is closed.
	/// </summary>
	sealed internal class RHk : RCD
	{

		internal RCD D;
		internal ifR U;
		internal int G;

		public RHk(RCD data, int CRC32, bool verify)
		{
			this.D = data;
			if (verify)
			{
				U = new ifR();
				this.G = CRC32;
			}
		}

		public override int tS()
		{
			throw new System.IO.IOException("Method not supported");
		}

		public override int tm()
		{
			throw new System.IO.IOException("Method not supported");
		}

		public override long dP(long count)
		{
			if (U == null)
			{
				return D.dP(count);
			}
			// Skipped bytes are read through EF so the checksum still covers them; a short read
			// ends the loop early.
			byte[] buffer = new byte[4096];
			long skipped = 0;
			while (skipped < count)
			{
				int n = EF(buffer, 0, (int) System.Math.Min(buffer.Length, count - skipped));
				if (n <= 0)
				{
					break;
				}
				skipped += n;
			}
			return skipped;
		}

		public override int EF(byte[] buffer, int offset, int length)
		{
			int count = D.EF(buffer, offset, length);
			if (U != null)
			{
				U.EP(buffer, offset, count);
			}
			return count;
		}

		public override void tG()
		{
			D.tG();
			if (U != null)
			{
				// The CRC is kept in a signed int, so it is compared as unsigned; the source is
				// closed before this check.
				if ((uint) G != U.Ax())
				{
					throw new RBi(127, "The CRC checksum is incorrect.");
				}
			}
		}
	}

}
