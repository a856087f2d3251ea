namespace Ixvazo
{
	using System;
	using System.Collections;
	using System.Security.Cryptography;

	internal sealed class KeyContainer
	{
		public int KeyType;

		public RSAParameters RsaParameters;

		public DSAParameters DsaParameters;

		public CertificateKey EcParameters = new CertificateKey();

		public CertificateKey EdParameters = new CertificateKey();

		public Hashtable Properties = new Hashtable();

		public KeyContainer()
		{
			this.Reset();
		}

		/// <summary>
		/// Reports whether private material is present for the current KeyType: 1 is RSA, 2 is DSA,
		/// 3 is EC and 4 is EdDSA.
		/// </summary>
		public bool IsComplete()
		{
			switch (this.KeyType)
			{
				case 1:
					// RSA counts as private with either D or the full set P, Q, DP and DQ;
					// InverseQ is not required.
					return (RsaParameters.Modulus != null) && (RsaParameters.Modulus.Length != 0) && (((RsaParameters.D != null) && (RsaParameters.D.Length != 0)) || ((RsaParameters.P != null) && (RsaParameters.P.Length != 0) && (RsaParameters.Q != null) && (RsaParameters.Q.Length != 0) && (RsaParameters.DP != null) && (RsaParameters.DP.Length != 0) && (RsaParameters.DQ != null) && (RsaParameters.DQ.Length != 0)));
				case 2:
					// DSA needs the domain values P, Q and G plus the private value X; Y can be
					// derived.
					return (DsaParameters.P != null) && (DsaParameters.P.Length != 0) && (DsaParameters.Q != null) && (DsaParameters.Q.Length != 0) && (DsaParameters.G != null) && (DsaParameters.G.Length != 0) && (DsaParameters.X != null) && (DsaParameters.X.Length != 0);
				case 3:
					return (this.EcParameters.privateScalar != null) && (this.EcParameters.privateScalar.Length != 0);
				case 4:
					return (this.EdParameters.rawPrivateKey != null) && (this.EdParameters.rawPrivateKey.Length != 0);
				default:
					return false;
			}
		}

		public bool IsRsa()
		{
			return this.KeyType == 1;
		}

		public bool IsDsa()
		{
			return this.KeyType == 2;
		}

		public bool IsEc()
		{
			return this.KeyType == 3;
		}

		public bool IsEd()
		{
			return this.KeyType == 4;
		}

		/// <summary>
		/// Public RSA export copies only exponent and modulus.
		/// </summary>
		public RSAParameters ExportRsaPublic()
		{
			if (this.KeyType == 1)
			{
				RSAParameters result = default(RSAParameters);
				result.Exponent = this.RsaParameters.Exponent;
				result.Modulus = this.RsaParameters.Modulus;
				return result;
			}
			throw new PgpException(288, "Cannot export RSA parameters from a non-RSA key store.");
		}

		public RSAParameters ExportRsaPrivate()
		{
			if (this.KeyType == 1)
			{
				if (this.IsComplete())
				{
					RSAParameters result = default(RSAParameters);
					result.Exponent = this.RsaParameters.Exponent;
					result.Modulus = this.RsaParameters.Modulus;
					result.P = this.RsaParameters.P;
					result.Q = this.RsaParameters.Q;
					result.DP = this.RsaParameters.DP;
					result.DQ = this.RsaParameters.DQ;
					result.InverseQ = this.RsaParameters.InverseQ;
					result.D = this.RsaParameters.D;
					// Fills in any missing DP, DQ or InverseQ, but only when D, exponent, P and Q
					// are all present.
					result = this.CompleteRsaParameters(result);
					return result;
				}
				throw new PgpException(288, "Cannot export RSA private parameters.");
			}
			throw new PgpException(288, "Cannot export RSA parameters from a non-RSA key store.");
		}

		/// <summary>
		/// Public DSA export may derive Y from X and store it back in DsaParameters, so this getter
		/// can change state.
		/// </summary>
		public DSAParameters ExportDsaPublic()
		{
			if (this.KeyType == 2)
			{
				DSAParameters result = default(DSAParameters);
				result.P = this.DsaParameters.P;
				result.Q = this.DsaParameters.Q;
				result.G = this.DsaParameters.G;
				if (this.DsaParameters.Y == null)
				{
					if (this.DsaParameters.X != null)
					{
						this.DsaParameters = this.CompleteDsaParameters(this.DsaParameters);
					}
					else
					{
						throw new PgpException(280, "DSA key data contained no public or private values.");
					}
				}
				result.Y = this.DsaParameters.Y;
				return result;
			}
			throw new PgpException(288, "Cannot export DSA parameters from a non-DSA key store.");
		}

		public DSAParameters ExportDsaPrivate()
		{
			if (this.KeyType == 2)
			{
				if (this.IsComplete())
				{
					DSAParameters result = default(DSAParameters);
					// Y is derived and stored if missing before the copy.
					this.DsaParameters = this.CompleteDsaParameters(this.DsaParameters);
					result.P = this.DsaParameters.P;
					result.Q = this.DsaParameters.Q;
					result.G = this.DsaParameters.G;
					result.Y = this.DsaParameters.Y;
					result.X = this.DsaParameters.X;
					return result;
				}
				throw new PgpException(288, "Cannot export DSA private parameters.");
			}
			throw new PgpException(288, "Cannot export DSA parameters from a non-DSA key store.");
		}

		public CertificateKey ExportEcPublic()
		{
			if (this.KeyType == 3)
			{
				CertificateKey result = new CertificateKey();
				result.curveId = this.EcParameters.curveId;
				result.Algorithm = this.EcParameters.Algorithm;
				result.publicX = this.EcParameters.publicX;
				result.publicY = this.EcParameters.publicY;
				return result;
			}
			throw new PgpException(288, "Cannot export ECDSA parameters from a non-ECDSA key store.");
		}

		public CertificateKey ExportEcPrivate()
		{
			if (this.KeyType == 3)
			{
				if (this.IsComplete())
				{
					CertificateKey result = new CertificateKey();
					result.curveId = this.EcParameters.curveId;
					result.Algorithm = this.EcParameters.Algorithm;
					result.publicX = this.EcParameters.publicX;
					result.publicY = this.EcParameters.publicY;
					result.privateScalar = this.EcParameters.privateScalar;
					return result;
				}
				throw new PgpException(288, "Cannot export ECDSA private parameters.");
			}
			throw new PgpException(288, "Cannot export ECDSA parameters from a non-ECDSA key store.");
		}

		/// <summary>
		/// EdDSA export uses the CertificateKey's own checks HasPublicKey and HasPrivateKey rather than
		/// IsComplete.
		/// </summary>
		public CertificateKey ExportEdPublic()
		{
			if (this.KeyType == 4)
			{
				if (this.EdParameters.HasPublicKey())
				{
					CertificateKey result = new CertificateKey();
					result.curveId = this.EdParameters.curveId;
					result.Algorithm = this.EdParameters.Algorithm;
					result.rawPublicKey = this.EdParameters.rawPublicKey;
					return result;
				}
				throw new PgpException(288, "Cannot export EdDSA public parameters.");
			}
			throw new PgpException(288, "Cannot export EdDSA parameters from a non-EdDSA key store.");
		}

		public CertificateKey ExportEdPrivate()
		{
			if (this.KeyType == 4)
			{
				if (this.EdParameters.HasPrivateKey())
				{
					CertificateKey result = new CertificateKey();
					result.curveId = this.EdParameters.curveId;
					result.Algorithm = this.EdParameters.Algorithm;
					result.rawPublicKey = this.EdParameters.rawPublicKey;
					result.rawPrivateKey = this.EdParameters.rawPrivateKey;
					return result;
				}
				throw new PgpException(288, "Cannot export EdDSA private parameters.");
			}
			throw new PgpException(288, "Cannot export EdDSA parameters from a non-EdDSA key store.");
		}

		/// <summary>
		/// RSA and DSA sizes round the byte length to a multiple of 8, for example a 257-byte
		/// modulus gives (257+4)/8*8 = 256, so a leading sign byte is absorbed.
		/// </summary>
		public int xb()
		{
			return GetKeySize();
		}

		public int GetKeySize()
		{
			if (this.IsRsa())
			{
				return ((((this.RsaParameters.Modulus.Length + 4)) / 8) * 8);
			}
			if (this.IsDsa())
			{
				return ((((this.DsaParameters.P.Length + 4)) / 8) * 8);
			}
			if (this.IsEc())
			{
				return this.EcParameters.GetKeySize();
			}
			if (this.IsEd())
			{
				return this.EdParameters.GetKeySize();
			}
			return 0;
		}

		/// <summary>
		/// Clears all key material and the shared name table; the constructor relies on this to
		/// start empty.
		/// </summary>
		public void Reset()
		{
			this.KeyType = 0;
			this.RsaParameters = default(RSAParameters);
			this.DsaParameters = default(DSAParameters);
			this.EcParameters = new CertificateKey();
			this.EdParameters = new CertificateKey();
			// The table is cleared in place, so other holders of this same Hashtable are cleared
			// too.
			this.Properties.Clear();
		}

		private RSAParameters CompleteRsaParameters(RSAParameters keyParameters)
		{
			if (keyParameters.Modulus == null)
			{
				string message = "RSA key data contained no modulus.";
				throw new PgpException(280, message);
			}
			if ((keyParameters.Exponent == null) && (keyParameters.D == null))
			{
				string message = "RSA key data contained no public or private values.";
				throw new PgpException(280, message);
			}
			try
			{
				// Derivation needs D, exponent, P and Q; otherwise the values are returned
				// unchanged.
				if ((keyParameters.D != null) && ((keyParameters.Exponent != null) && ((keyParameters.P != null) && (keyParameters.Q != null))))
				{
					BigIntegerValue d = new BigIntegerValue(1, keyParameters.D);
					BigIntegerValue p = new BigIntegerValue(1, keyParameters.P);
					BigIntegerValue q = new BigIntegerValue(1, keyParameters.Q);
					if (keyParameters.DP == null)
					{
						keyParameters.DP = d.Mod(p.Subtract(BigIntegerValue.One)).ToByteArray();
					}
					if (keyParameters.DQ == null)
					{
						keyParameters.DQ = d.Mod(q.Subtract(BigIntegerValue.One)).ToByteArray();
					}
					if (keyParameters.InverseQ == null)
					{
						// InverseQ is q^-1 mod p, as RSAParameters expects.
						keyParameters.InverseQ = q.ModInverse(p).ToByteArray();
					}
				}
				return keyParameters;
			}
			catch (Exception)
			{
				string message = "Could not validate RSA key data.";
				throw new PgpException(280, message);
			}
		}

		/// <summary>
		/// The domain checks read this.DsaParameters and not the argument; callers always pass
		/// this.DsaParameters.
		/// </summary>
		private DSAParameters CompleteDsaParameters(DSAParameters keyParameters)
		{
			if (this.DsaParameters.P == null || this.DsaParameters.Q == null || keyParameters.G == null)
			{
				string message = "DSA key data is missing one or more parameters.";
				throw new PgpException(280, message);
			}
			if ((keyParameters.Y == null) && (keyParameters.X == null))
			{
				string message = "DSA key data contained no public or private values.";
				throw new PgpException(280, message);
			}
			if (keyParameters.Y == null)
			{
				BigIntegerValue g = new BigIntegerValue(1, keyParameters.G);
				BigIntegerValue p = new BigIntegerValue(1, keyParameters.P);
				BigIntegerValue x = new BigIntegerValue(1, keyParameters.X);
				// Y = G^X mod P.
				keyParameters.Y = g.ModPow(x, p).ToByteArray();
			}
			return keyParameters;
		}

		/// <summary>
		/// Returns an empty string when no key name has been set.
		/// </summary>
		public string GetKeyName()
		{
			if (!(this.Properties.ContainsKey("__KEY_NAME__")))
			{
				return "";
			}
			return (string)this.Properties["__KEY_NAME__"];
		}

		public void SetKeyName(string keyName)
		{
			this.Properties["__KEY_NAME__"] = keyName;
		}
	}
}
