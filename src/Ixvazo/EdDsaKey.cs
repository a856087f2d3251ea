namespace Ixvazo
{
	using System;

	/// <summary>
	/// EdDSA-family key object. PrivateData holds the public key bytes and PublicData the private
	/// key bytes (the names are the callers'); Curve is the curve code (3 to 6).
	/// </summary>
	internal sealed class EdDsaKey : AsymmetricKeyBase
	{
		public int Curve;
		public byte[] PrivateData;
		public byte[] PublicData;
		public string Comment;

		public EdDsaKey()
		{
		}

		public EdDsaKey(int algorithm, byte[] publicData, byte[] privateData, string comment, string keyPassword)
		{
			this.Curve = algorithm;
			this.PrivateData = publicData;
			this.PublicData = privateData;
			this.Comment = comment;
			this.Load(keyPassword);
		}

		/// <summary>
		/// Size is the byte length of the public data, preferring the public key object over the
		/// private one.
		/// </summary>
		public override int GetKeySize()
		{
			if (this.PublicKey != null)
			{
				return ((EdPublicKey)this.PublicKey).GetSize();
			}
			if (this.PrivateKey != null)
			{
				return ((EdPrivateKey)this.PrivateKey).GetSize();
			}
			return 0;
		}

		public void Load(string keyPassword)
		{
			if ((this.PublicData == null) && (this.PrivateData == null))
			{
				throw new PgpException("EdDsa key data contained no public or private values.");
			}
			// The key type is set before validation, so it is 4 even if construction then throws.
			this.KeyType = 4;
			// Built outside the try, so an unknown algorithm code surfaces as "Invalid EdDSA
			// algorithm" rather than the generic message.
			EdAlgorithm algorithm = new EdAlgorithm(this.Curve);
			try
			{
				if (this.PrivateData != null)
				{
					this.PublicKey = new EdPublicKey(this.PrivateData, algorithm);
				}
				if (this.PublicData != null)
				{
					this.PrivateKey = new EdPrivateKey(this.PublicData, this.PrivateData, this.Comment, algorithm);
				}
			}
			catch (Exception)
			{
				throw new PgpException(280, "Could not validate EdDSA key data.");
			}
		}

		/// <summary>
		/// Algorithm OID of a curve code: Ed25519, Ed448, X25519 or X448.
		/// </summary>
		public static string GetAlgorithmOid(int algorithm)
		{
			string oid = CertificateKey.OidFromCurveId(algorithm);
			if (algorithm < 3 || algorithm > 6 || oid == null)
			{
				return "";
			}
			return oid;
		}
	}
}
