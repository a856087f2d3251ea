namespace Ixvazo
{
	using System;

	/// <summary>
	/// Key object holding a private and/or public half. KeyType is 1 for RSA, 2 for DSA, 3 for EC
	/// and 4 for EdDSA.
	/// </summary>
	internal abstract class AsymmetricKeyBase
	{
		protected internal AsymmetricKey PrivateKey;
		protected internal Certificate PublicKey;
		protected internal int KeyType;

		/// <summary>Key size, 0 when the key holds no sized value.</summary>
		public abstract int GetKeySize();

		public AsymmetricKey GetPrivateKey()
		{
			return this.PrivateKey;
		}

		public Certificate GetPublicKey()
		{
			return this.PublicKey;
		}

		public int GetKeyType()
		{
			return this.KeyType;
		}

		/// <summary>
		/// Reverses the array in place and returns that same array, so the caller's buffer is
		/// changed, for example {1,2,3} becomes {3,2,1}.
		/// </summary>
		protected static byte[] Reverse(byte[] value)
		{
			Array.Reverse(value, 0, value.Length);

			return value;
		}
	}
}
