using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// The platform's cryptographic random number generator.
	/// </summary>
	internal sealed class RngAlgorithm : RandomNumberGenerator
	{
		private RandomNumberGenerator generator = RandomNumberGenerator.Create();

		public override void GetBytes(byte[] data)
		{
			generator.GetBytes(data);
		}

		public override void GetNonZeroBytes(byte[] data)
		{
			generator.GetNonZeroBytes(data);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				generator.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
