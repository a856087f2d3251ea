namespace Ixvazo
{
	/// <summary>
	/// Curve code of an EdDSA-family key: 3 Ed25519, 4 Ed448, 5 X25519, 6 X448.
	/// </summary>
	internal sealed class EdAlgorithm
	{
		private int algorithm;

		/// <summary>
		/// Only algorithm codes 3 to 6 are accepted; anything else throws 280.
		/// </summary>
		public EdAlgorithm(int algorithm)
		{
			if ((algorithm != 3) && (algorithm != 4) && (algorithm != 5) && (algorithm != 6))
			{
				throw new PgpException(280, "Invalid EdDSA algorithm.");
			}
			this.algorithm = algorithm;
		}

		public int GetAlgorithm()
		{
			return this.algorithm;
		}

		public int a()
		{
			return this.GetAlgorithm();
		}
	}
}
