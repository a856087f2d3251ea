using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// MD5 over the platform's incremental hash, so a running digest can be copied with w().
	/// </summary>
	internal sealed class BlockHashWrapper : HashAlgorithm
	{
		private IncrementalHash hash;

		public BlockHashWrapper()
		{
			HashSizeValue = 128;
			hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
		}

		private BlockHashWrapper(IncrementalHash state)
		{
			HashSizeValue = 128;
			hash = state;
		}

		public override void Initialize()
		{
			hash.Dispose();
			hash = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
		}

		protected override void HashCore(byte[] array, int offset, int count)
		{
			hash.AppendData(array, offset, count);
		}

		protected override byte[] HashFinal()
		{
			return hash.GetHashAndReset();
		}

		/// <summary>
		/// Returns an independent copy carrying the data hashed so far.
		/// </summary>
		public object Clone()
		{
			return new BlockHashWrapper(hash.Clone());
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				hash.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
