namespace Ixvazo
{
	using System;

	/// <summary>
	/// DSA key object built from its BigIntegerValue parts by Load.
	/// </summary>
	internal sealed class DsaKey : AsymmetricKeyBase
	{
		public BigIntegerValue PrivateValue;

		public BigIntegerValue Prime;

		public BigIntegerValue Subprime;

		public BigIntegerValue Generator;

		public BigIntegerValue PublicValue;

		public DsaKey()
		{
			this.KeyType = 2;
		}

		/// <summary>
		/// Needs all three domain values Prime, Subprime and Generator, plus a PublicValue or a
		/// PrivateValue.
		/// </summary>
		public void Load(string password)
		{
			if ((this.Prime == null) || (this.Subprime == null) || (this.Generator == null))
			{
				string message = "DSA key data is missing one or more parameters.";
				throw new PgpException(280, message);
			}
			if ((this.PublicValue == null) && (this.PrivateValue == null))
			{
				string message = "DSA key data contained no public or private values.";
				throw new PgpException(280, message);
			}
			if (this.PublicValue == null)
			{
				// A missing public value is derived from the private one as
				// Generator^PrivateValue mod Prime, so PublicValue is non-null from here on.
				this.PublicValue = this.Generator.ModPow(this.PrivateValue, this.Prime);
			}
			try
			{
				AsymmetricKeyFactory factory = RsaKey.CreateFactory("DSA", password);
				if (this.PublicValue != null)
				{
					this.PublicKey = factory.CreatePublicKey(new DsaPublicKeySpec(this.PublicValue, this.Prime, this.Subprime, this.Generator));
				}
				if (this.PrivateValue != null)
				{
					this.PrivateKey = factory.CreatePrivateKey(new DsaPrivateKeySpec(this.PrivateValue, this.Prime, this.Subprime, this.Generator));
				}
			}
			catch (Exception)
			{
				string message = "Could not validate DSA key data.";
				throw new PgpException(280, message);
			}
		}

		public override int GetKeySize()
		{
			if (this.Prime == null)
			{
				return 0;
			}
			return this.Prime.BitLength();
		}
	}
}
