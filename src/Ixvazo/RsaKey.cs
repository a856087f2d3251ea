namespace Ixvazo
{
	using System;

	/// <summary>
	/// RSA key object built from its BigIntegerValue parts by Load.
	/// </summary>
	internal sealed class RsaKey : AsymmetricKeyBase
	{
		public BigIntegerValue Modulus;

		public BigIntegerValue PublicExponent;

		public BigIntegerValue PrivateExponent;

		public BigIntegerValue Prime1;

		public BigIntegerValue Prime2;

		public BigIntegerValue Exponent1;

		public BigIntegerValue Exponent2;

		public BigIntegerValue Coefficient;

		public RsaKey()
		{
			this.KeyType = 1;
		}

		/// <summary>
		/// Needs the Modulus and at least one of PublicExponent or PrivateExponent; every later
		/// failure becomes error 280.
		/// </summary>
		public void Load(string password)
		{
			if (this.Modulus == null)
			{
				string message = "RSA key data contained no modulus.";
				throw new PgpException(280, message);
			}
			if ((this.PublicExponent == null) && (this.PrivateExponent == null))
			{
				string message = "RSA key data contained no public or private values.";
				throw new PgpException(280, message);
			}
			try
			{
				AsymmetricKeyFactory factory = CreateFactory("RSA", password);
				if (this.PublicExponent != null)
				{
					this.PublicKey = factory.CreatePublicKey(new RsaPublicKeySpec(this.Modulus, this.PublicExponent));
				}
				if (this.PrivateExponent != null)
				{
					// The CRT form is built only when e, p and q are all present. Missing dP, dQ
					// and qInv are derived: d mod (p-1), d mod (q-1), and q^-1 mod p.
					if (((this.PublicExponent != null) && (this.Prime1 != null)) && (this.Prime2 != null))
					{
						if (this.Exponent1 == null)
						{
							this.Exponent1 = this.PrivateExponent.Mod(this.Prime1.Subtract(BigIntegerValue.One));
						}
						if (this.Exponent2 == null)
						{
							this.Exponent2 = this.PrivateExponent.Mod(this.Prime2.Subtract(BigIntegerValue.One));
						}
						if (this.Coefficient == null)
						{
							this.Coefficient = this.Prime2.ModInverse(this.Prime1);
						}
						this.PrivateKey = factory.CreatePrivateKey(new RsaCrtPrivateKeySpec(this.Modulus, this.PublicExponent, this.PrivateExponent, this.Prime1, this.Prime2, this.Exponent1, this.Exponent2, this.Coefficient));
					}
					else
					{
						// Without the primes, the private key is built from modulus and exponent
						// only.
						this.PrivateKey = factory.CreatePrivateKey(new RsaPrivateKeySpec(this.Modulus, this.PrivateExponent));
					}
				}
			}
			catch (Exception)
			{
				string message = "Could not validate RSA key data.";
				throw new PgpException(280, message);
			}
		}

		/// <summary>
		/// The size is taken from the modulus and is 0 when no modulus is set.
		/// </summary>
		public override int GetKeySize()
		{
			if (this.Modulus == null)
			{
				return 0;
			}
			return this.Modulus.BitLength();
		}

		/// <summary>
		/// An empty password is treated the same as a null one and takes the factory without a
		/// password.
		/// </summary>
		internal static AsymmetricKeyFactory CreateFactory(string keyType, string keyPassword)
		{
			if ((keyPassword != null) && keyPassword.Length > 0)
			{
				return AsymmetricKeyFactory.Create(keyType, keyPassword);
			}
			return AsymmetricKeyFactory.CreateForAlgorithm(keyType);
		}
	}
}
