using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Public-key or Public-Subkey Packet (Tag 6 or 14)
	/// </summary>
	internal class PublicKeyPacket : Packet
	{
		private int version;
		private long creationTime;
		private int expirationDays;
		// 1-3: RSA, 16: ElGamal, 17: DSA, 18: ECDH, 19: ECDSA, 22: EdDSA
		protected internal byte algorithm;
		protected internal int curveId;
		private TextBuffer fingerprint = new TextBuffer();
		protected internal TextBuffer modulus = new TextBuffer();	// RSA n
		protected internal TextBuffer exponent = new TextBuffer();	// RSA e
		protected internal TextBuffer prime = new TextBuffer();	// DSA p, ELG p
		protected internal TextBuffer subprime = new TextBuffer();	// DSA q
		protected internal TextBuffer generator = new TextBuffer();	// DSA g, ELG g
		protected internal TextBuffer publicValue = new TextBuffer();	// DSA y, ELG y
		protected internal TextBuffer ecPoint = new TextBuffer();	// ECC Point for EC(DH|DSA) and EdDSA
		protected internal TextBuffer kdfParameters = new TextBuffer();	// ECDH KDF parameters
		
		/// <summary>
		/// Create an instance of PublicKeyPacket.
		/// </summary>
		public PublicKeyPacket()
		{
			this.SetTag(6);
			this.version = 4;
			this.creationTime = PgpCryptoHelper.GetCurrentTimestamp();	// Now date
			this.algorithm = 1;		// RSA
			this.expirationDays = 0;	// Expire after days
			// A curve id of -1 means the key is not an ECC key, and GetKeyBits relies on that.
			this.curveId = -1;		// Curve id for ECC, -1: none
		}

		/// <summary>
		/// Returns the packet version number
		/// </summary>
		/// <returns>the packet version number</returns>
		public int EnsureParsed() { base.EnsureParsed(); return this.version; }

		/// <summary>
		/// Set a new packet version
		/// </summary>
		/// <param name="v">the new version</param>
		public void SetVersion(int v) 
		{ 
			if (this.version != v) 
			{
				CheckVersion(v);
				this.version = v; 
				// Keys of version 3 and below force the old packet format.
				if(this.version <= 3)   
					this.SetNewFormat(false); 
				this.MarkNeedsEncode(); 
			}
		}

		/// <summary>
		/// Returns the object creation time
		/// </summary>
		/// <returns>the object creation time</returns>
		public long IsNeedingDecode() { base.EnsureParsed(); return this.creationTime; }

		/// <summary>
		/// Set a new object creation time
		/// </summary>
		/// <param name="creation">the new object creation time</param>
		public void SetCreationTime(long creation) { if (this.creationTime != creation) {this.creationTime = creation; this.MarkNeedsEncode(); }}

		/// <summary>
		/// Returns the expire time (in days)
		/// </summary>
		/// <returns>the expire time (in days)</returns>
		public int GetExpirationDays() { base.EnsureParsed(); return this.expirationDays; }

		/// <summary>
		/// Set a new expire after days
		/// </summary>
		/// <param name="expiredDays">after days</param>
		public void SetExpirationDays(int expiredDays) { if (this.expirationDays != expiredDays) {this.expirationDays = expiredDays; this.MarkNeedsEncode();}}

		/// <summary>
		/// Returns the public-key algorithm
		/// </summary>
		/// <returns>the public-key algorithm</returns>
		public byte GetBodyLength() { base.EnsureParsed(); return this.algorithm; }

		/// <summary>
		/// Set a new public-key algorithm
		/// </summary>
		/// <param name="algo">the new public-key algorithm</param>
		public void SetAlgorithm(byte algo) 
		{
			if (this.algorithm != algo)
			{
				this.algorithm = algo;
				this.MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Returns the length of the public-key in bits
		/// </summary>
		/// <returns>the length of the public-key in bits</returns>
		public int GetKeyBits() 
		{
			base.EnsureParsed();
			// For ECC keys the size comes from the curve, not from the stored point length.
			if (this.curveId != -1)
				return CertificateKey.GetFieldSizeBytes(this.curveId) * 8;

			if (this.modulus.GetLength() <= 0 && this.prime.GetLength() <= 0)
				return 0;
			TextBuffer value = (this.modulus.GetLength() > 0 ) ? this.modulus: this.prime;
			int leadingZeros = 0;
			while (value.GetBytes()[leadingZeros] == 0) leadingZeros++;
			return (value.GetLength() - leadingZeros) * 8;
		}

		/// <summary>
		/// RSA pulic-key encryption algorithm: Returns the value of RSA modulus n 
		/// </summary>
		/// <returns>a copy of the value of RSA modulus n</returns>
		public byte[] GetModulus() 
		{ 
			base.EnsureParsed(); 
			return this.modulus.GetBytes(); 
		}

		/// <summary>
		/// RSA pulic-key encryption algorithm: Returns the length of RSA modulus n 
		/// </summary>
		/// <returns>the length of RSA modulus n</returns>
		public int GetModulusLength() 
		{ 
			base.EnsureParsed(); 
			return this.modulus.GetLength(); 
		}

		/// <summary>
		/// RSA pulic-key encryption algorithm: Set a new value to RSA modulus n 
		/// </summary>
		/// <param name="bn">the value to be sets</param>
		/// <param name="length">the length of the value</param>
		public void SetModulus(byte[] bn, int length) 
		{ 
			this.modulus.Assign(bn, length); 
			this.MarkNeedsEncode(); 
		}

		/// <summary>
		/// RSA pulic-key encryption algorithm: Returns the value of RSA public exponent e
		/// </summary>
		/// <returns>a copy of the value of RSA public exponent e</returns>
		public byte[] ResetBuffer() 
		{ 
			base.EnsureParsed(); 
			return this.exponent.GetBytes(); 
		}

		/// <summary>
		/// RSA pulic-key encryption algorithm: Returns the length of RSA public exponent e 
		/// </summary>
		/// <returns>the length of RSA public exponent e</returns>
		public int MarkClean() 
		{ 
			base.EnsureParsed(); 
			return this.exponent.GetLength(); 
		}

		/// <summary>
		/// RSA pulic-key encryption algorithm: Set a new value to RSA public exponent e 
		/// </summary>
		/// <param name="be">the value to be sets</param>
		/// <param name="length">the length of the value</param>
		public void SetExponent(byte[] be, int length) 
		{ 
			this.exponent.Assign(be, length); 
			this.MarkNeedsEncode(); 
		}

		/// <summary>
		/// Returns the value of the DSA or ElGamal prime p
		/// </summary>
		/// <returns>a copy of the value of the prime p</returns>
		public byte[] GetPrime() 
		{ 
			base.EnsureParsed(); 
			return this.prime.GetBytes(); 
		}

		/// <summary>
		/// Returns the length of the DSA or ElGamal prime p
		/// </summary>
		/// <returns>the length of the prime p</returns>
		public int MarkNeedsDecode() 
		{ 
			base.EnsureParsed(); 
			return this.prime.GetLength(); 
		}

		/// <summary>
		/// Set a new value to the DSA or ElGamal prime p
		/// </summary>
		/// <param name="bp">the value to be sets</param>
		/// <param name="length">the length of the value</param>
		public void SetPrime(byte[] bp, int length) 
		{ 
			this.prime.Assign(bp, length); 
			this.MarkNeedsEncode(); 
		}

		/// <summary>
		/// Returns the value of DSA group order q
		/// </summary>
		/// <returns>a copy of the value of DSA group order q</returns>
		public byte[] GetPosition() 
		{ 
			base.EnsureParsed(); 
			return this.subprime.GetBytes(); 
		}

		/// <summary>
		/// Returns the length of DSA group order q
		/// </summary>
		/// <returns>the length of DSA group order q</returns>
		public int GetSubprimeLength() 
		{ 
			base.EnsureParsed(); 
			return this.subprime.GetLength(); 
		}

		/// <summary>
		/// Set a new value to DSA group order q
		/// </summary>
		/// <param name="bq">the value to be sets</param>
		/// <param name="length">the length of the value</param>
		public void SetSubprime(byte[] bq, int length) 
		{ 
			this.subprime.Assign(bq, length); 
			this.MarkNeedsEncode(); 
		}

		/// <summary>
		/// Returns the value of the DSA or ElGamal group generator g
		/// </summary>
		/// <returns>a copy of the value of the group generator g</returns>
		public byte[] GetGenerator() 
		{ 
			base.EnsureParsed(); return this.generator.GetBytes(); 
		}

		/// <summary>
		/// Returns the length of the DSA or ElGamal group generator g
		/// </summary>
		/// <returns>the length of the group generator g</returns>
		public int GetGeneratorLength() 
		{ 
			base.EnsureParsed(); return this.generator.GetLength(); 
		}

		/// <summary>
		/// Set a new value to the DSA or ElGamal group generator g
		/// </summary>
		/// <param name="bg">the value to be sets</param>
		/// <param name="length">the length of the value</param>
		public void SetBody(byte[] bg, int length) 
		{ 
			this.generator.Assign(bg, length); 
			this.MarkNeedsEncode(); 
		}

		/// <summary>
		/// Returns the value of the DSA or ElGamal public key value y
		/// </summary>
		/// <returns>a copy of the value of the public key value y</returns>
		public byte[] GetPublicValue() 
		{ 
			base.EnsureParsed(); 
			return this.publicValue.GetBytes(); 
		}

		/// <summary>
		/// Returns the length of the DSA or ElGamal public key value y
		/// </summary>
		/// <returns>the length of the public key value y</returns>
		public int GetPublicValueLength() 
		{ 
			base.EnsureParsed(); 
			return this.publicValue.GetLength(); 
		}

		/// <summary>
		/// Set a new value to the DSA or ElGamal public key value y
		/// </summary>
		/// <param name="by">the value to be sets</param>
		/// <param name="length">the length of the value</param>
		public void SetPublicValue(byte[] by, int length) 
		{ 
			this.publicValue.Assign(by, length); 
			this.MarkNeedsEncode(); 
		}

		/// <summary>
		/// Returns the ECC curve id
		/// </summary>
		/// <returns>the ECC curve id, -1 if none</returns>
		public int GetCurveId() 
		{ 
			base.EnsureParsed(); 
			return this.curveId; 
		}

		/// <summary>
		/// Set a new ECC curve id
		/// </summary>
		/// <param name="nid">the curve id</param>
		public void SetCurveId(int nid) 
		{ 
			this.curveId = nid; 
			this.MarkNeedsEncode(); 
		}

		/// <summary>
		/// Returns the ECC point
		/// </summary>
		/// <returns>a copy of the value of ECC Point</returns>
		public byte[] GetEcPoint() 
		{ 
			base.EnsureParsed(); 
			return this.ecPoint.GetBytes(); 
		}

		/// <summary>
		/// Returns the length of the ECC point
		/// </summary>
		/// <returns>the length of the ECC point</returns>
		public int GetEcPointLength() 
		{ 
			base.EnsureParsed(); 
			return this.ecPoint.GetLength(); 
		}

		/// <summary>
		/// Set a new value to ECC Point
		/// </summary>
		/// <param name="bg">the value to be sets</param>
		/// <param name="length">the length of the value</param>
		public void SetEcPoint(byte[] bg, int length) 
		{ 
			this.ecPoint.Assign(bg, length); 
			this.MarkNeedsEncode(); 
		}

		/// <summary>
		/// Returns the ECDH KDF parameters
		/// </summary>
		/// <returns>a copy of the ECDH KDF parameters</returns>
		public byte[] GetKdfParameters() 
		{ 
			base.EnsureParsed(); 
			return this.kdfParameters.GetBytes(); 
		}

		/// <summary>
		/// Returns the length of the ECDH KDF parameters
		/// </summary>
		/// <returns>the length of the ECDH KDF parameters</returns>
		public int GetKdfParametersLength() 
		{ 
			base.EnsureParsed(); 
			return this.kdfParameters.GetLength(); 
		}

		/// <summary>
		/// Returns the length of the packet body
		/// </summary>
		/// <returns>the length of the packet body</returns>
		public virtual int GetBodyLength2()
		{
			// Used for hashing the fingerprint; the algorithm getter hides the base body length
			// under the same name.
			return base.GetBodyLength();
		}

		/// <summary>
		/// Returns the key parameters of this packet according to its public-key algorithm
		/// </summary>
		/// <returns>RSAParameters, DSAParameters, ElGamalParameters or CertificateKey</returns>
		public object ToKeyParameters() 
		{
			// Unsupported versions are rejected before any key material is given out.
			CheckVersion(EnsureParsed());
			switch (this.GetBodyLength())
			{
				case 1:
				case 2:
				case 3: 	// RSA
					return new RSAParameters { Modulus = GetModulus(), Exponent = ResetBuffer() };
				case 17:	// DSA
					return new DSAParameters { Y = GetPublicValue(), P = GetPrime(), G = GetGenerator(), Q = GetPosition() };
				case 16:	// ElGamal
					return new ElGamalParameters { Modulus = GetPrime(), Generator = GetGenerator(), PublicValue = GetPublicValue() }; 
				case 22:	// EdDSA
				case 19:	// ECDSA	
				case 18:	// ECDH	
					CertificateKey ekey = new CertificateKey();
					ekey.CurveId = GetCurveId();
					// Curve25519 points carry a prefix byte that is removed to get the raw key.
					if (ekey.IsCurve25519Family()) 
						ekey.RawKey = PgpCryptoHelper.ExtractEdDsaPoint(GetEcPoint());
					else
						ekey.SetEncodedPoint(GetEcPoint());
					return ekey;		
				default:
				{
					TextBuffer asb = new TextBuffer();
					asb.SetText("Unsupport public-key algorithms: ");
					asb.AppendText(PgpCryptoHelper.GetPublicKeyAlgorithmName(GetBodyLength()));	
					throw new PgpException(109, asb.GetString());
				}
			}
		}
		
		/// <summary>
		/// Overwrite the public-key with the specified key parameters
		/// </summary>
		/// <param name="obj">RSAParameters, DSAParameters, ElGamalParameters or CertificateKey</param>
		public virtual void FromKeyParameters(object obj)
		{
			if (obj is RSAParameters)
			{
				RSAParameters rsa_key = (RSAParameters) obj;
				byte[] mod;
				// Strip leading zero bytes of the modulus
				while (rsa_key.Modulus[0] == 0) 
				{
					mod = new byte[rsa_key.Modulus.Length - 1];
					DictionaryHelper.Copy(rsa_key.Modulus, 1, mod, 0, mod.Length);
					rsa_key.Modulus = mod;
				}
				SetModulus(rsa_key.Modulus, rsa_key.Modulus.Length);
				SetExponent(rsa_key.Exponent, rsa_key.Exponent.Length);
				SetAlgorithm(1);
				return;
			}
			if (obj is DSAParameters)
			{
				DSAParameters dsa_key = (DSAParameters) obj;
				SetPublicValue(dsa_key.Y, dsa_key.Y.Length);
				SetPrime(dsa_key.P, dsa_key.P.Length);
				SetBody(dsa_key.G, dsa_key.G.Length);
				SetSubprime(dsa_key.Q, dsa_key.Q.Length);
				SetAlgorithm(17);
				return;
			}
			if (obj is ElGamalParameters) 
			{
				ElGamalParameters elg_pk = (ElGamalParameters) obj;                
				SetPrime(elg_pk.Modulus, elg_pk.Modulus.Length);
				SetBody(elg_pk.Generator, elg_pk.Generator.Length);
				SetPublicValue(elg_pk.PublicValue, elg_pk.PublicValue.Length);
				SetAlgorithm(16);
				return;
			}
			if (obj is CertificateKey)
			{
				CertificateKey ekey = (CertificateKey) obj;
				// Curve25519 keys are set to ECDH (18) for X25519 or EdDSA (22), and take the
				// curve id of the key.
				if (ekey.IsEd25519() || ekey.IsX25519())
				{	// Curve25519 key pair for X25519/Ed25519
					SetCurveId(ekey.CurveId);
					byte[] point = PgpCryptoHelper.EncodeEdDsaPoint(ekey.RawKey);
					SetEcPoint(point, point.Length);
					SetAlgorithm(ekey.IsX25519() ? (byte) 18 : (byte) 22);
					return;
				}
				SetCurveId(ekey.CurveId);
				byte[] mpi = ekey.GetEncodedPoint(false);
				SetEcPoint(mpi, mpi.Length);
				// All other curves are stored as ECDSA (19), even when the key is used for ECDH.
				SetAlgorithm(19);
				return;
			}
			TextBuffer asb = new TextBuffer();
			asb.SetText("Unsupport public-key algorithms: ");
			asb.AppendText(PgpCryptoHelper.GetPublicKeyAlgorithmName(GetBodyLength()));	
			throw new PgpException(109, asb.GetString());
		}
		
		/// <summary>
		/// Calculates the public-key id
		/// </summary>
		/// <param name="buf">a buffer that receives the 8-byte key id</param>
		public void WriteKeyId(TextBuffer buf)
		{
			CheckVersion(EnsureParsed());
			TextBuffer keyBody = new TextBuffer();
			if (EnsureParsed() == 4)
			{	// The key id is the low 64 bits of the fingerprint
				ComputeFingerprint(keyBody);
				keyBody.RemoveFront(keyBody.GetLength() - 8);
				buf.Append(keyBody.GetBytes(), 8);
				return;
			}
			base.EnsureParsed();
			// Version 2 and 3 key ids are the low 64 bits of the RSA modulus.
			buf.Append(this.modulus.GetBytesFrom(this.modulus.GetLength() - 8), 8);
		}

		/// <summary>
		/// Calculates the public-key fingerprint
		/// </summary>
		/// <param name="buf">a buffer that receives the fingerprint</param>
		public void ComputeFingerprint(TextBuffer buf)
		{
			CheckVersion(EnsureParsed());
			// The cached fingerprint is recomputed whenever the packet has unsaved changes.
			if (this.fingerprint.GetLength() <= 0 || this.IsDirty()) 
			{
				TextBuffer tempBuf = new TextBuffer();
				if (EnsureParsed() == 4) 
				{	// Fingerprint = SHA-1( 0x99 | length(2) | body );
					// 0x99 followed by a two-byte length is the old-format key packet header
					// hashed for version 4 fingerprints.
					tempBuf.AppendByte(0x99);
					Packet.WriteOctets(tempBuf, GetBodyLength2(), 2);
				}
				// Version 4 uses hash id 2 and versions 2 and 3 use hash id 1, hashing n and e
				// without their MPI length prefixes.
				HashAlgorithm md = PgpCryptoHelper.CreateHashAlgorithm((EnsureParsed() == 4) ? 2: 1);
				try 
				{
					if (EnsureParsed() == 4)
						tempBuf.Append(GetBody(), GetBodyLength2());
					else if (EnsureParsed() == 2 || EnsureParsed() == 3) 
					{
						tempBuf.Append(GetModulus(), GetModulusLength());
						tempBuf.Append(ResetBuffer(), MarkClean());
					}
					PgpCryptoHelper.HashFinalize(md, tempBuf.GetBytes(), tempBuf.GetLength());
					this.fingerprint.Clear();
					PgpCryptoHelper.AppendHashDigest(md, this.fingerprint);
				}
				catch(CryptoException2 e) 
				{
					throw new PgpException(e);
				}
			}
			buf.Assign(this.fingerprint.GetBytes(), this.fingerprint.GetLength());
		}

		private void CheckVersion(int version) 
		{
			if (version != 2 && version != 3 && version != 4)
			{
				TextBuffer asb = new TextBuffer();
				asb.SetText("Do not support version ");
				asb.AppendInt(version);
				asb.AppendText(" public key or public-subkey packet");
				throw new PgpException(108, asb.GetString());
			}
		}

		/// <summary>
		/// Packets this Body into the specified buffer.
		/// </summary>
		/// <param name="buf">A buffer packets into.</param>
		protected internal override void WriteBody(TextBuffer buf) 
		{
			CheckVersion(version);
			Packet.WriteOctets(buf, this.version, 1);
			Packet.WriteTimestamp(buf, this.creationTime);
			// Versions 2 and 3 store a two-byte expiry in days after the timestamp; version 4 does
			// not have this field.
			if (this.version == 2 || this.version == 3) 
			{
				// Only for version 2 and 3: Store a number of valid days after creation.
				Packet.WriteOctets(buf, this.expirationDays, 2);			
			}
			Packet.WriteOctets(buf, this.algorithm, 1);	// Public-key algorithm of the packet
			switch (this.algorithm)
			{
				case 1:
				case 2:
				case 3:		// RSA
					Packet.WriteMpi(buf, modulus.GetBytes(), modulus.GetLength());
					Packet.WriteMpi(buf, exponent.GetBytes(), exponent.GetLength());
					break;
				case 17:	// DSA
					Packet.WriteMpi(buf, prime.GetBytes(), prime.GetLength());
					Packet.WriteMpi(buf, subprime.GetBytes(), subprime.GetLength());
					Packet.WriteMpi(buf, generator.GetBytes(), generator.GetLength());
					Packet.WriteMpi(buf, publicValue.GetBytes(), publicValue.GetLength());
					break;
				case 16:
					// ElGamal, the fields are p, g, and y accordingly.
					Packet.WriteMpi(buf, prime.GetBytes(), prime.GetLength());
					Packet.WriteMpi(buf, generator.GetBytes(), generator.GetLength());
					Packet.WriteMpi(buf, publicValue.GetBytes(), publicValue.GetLength());
					break;
				case 22:	// EdDSA curve OID and EC point
				case 19:	// ECDSA curve OID and EC point
				case 18:	// ECDH curve OID, EC point and KDF parameters
					Packet.WriteLengthPrefixed(buf, PgpCryptoHelper.GetCurveOid(this.GetCurveId()));
					Packet.WriteMpi(buf, ecPoint.GetBytes(), ecPoint.GetLength());
					if (algorithm == 18 && kdfParameters.GetLength() > 0)
						buf.Append(kdfParameters.GetBytes(), kdfParameters.GetLength());
					else if (algorithm == 18)
					{
						// KDF parameters: SHA-256 and AES-256
						byte[] kdf = { 3, 1, 8, 9 };
						buf.Append(kdf, 4);
					}
					break;
				default:
				{
					TextBuffer asb = new TextBuffer();
					asb.AppendText("Unsupport public-key algorithms: ");
					asb.AppendText(PgpCryptoHelper.GetPublicKeyAlgorithmName(algorithm));	
					throw new PgpException(109, asb.GetString());
				}
			}
		}

		/// <summary>
		/// Read this packet body.
		/// </summary>
		protected internal override void ReadBody()
		{
			TextBuffer buffer;
			this.version = ReadOctets(1);
			CheckVersion(version);
			this.creationTime = ReadTimestamp();
			if (this.version == 2 || this.version == 3)
				this.expirationDays = ReadOctets(2);
			this.algorithm = (byte) ReadOctets(1);
			switch (this.algorithm) 
			{
				case 1:
				case 2:
				case 3:		// RSA
					this.modulus.Clear();
					this.exponent.Clear();
					ReadMpi(this.modulus);
					ReadMpi(this.exponent);
					break;
				case 17:	// DSA
					this.prime.Clear();
					this.subprime.Clear();
					this.generator.Clear();
					this.publicValue.Clear();
					ReadMpi(this.prime);
					ReadMpi(this.subprime);
					ReadMpi(this.generator);
					ReadMpi(this.publicValue);
					break;
				case 16:	// ElGamal
					// ElGamal, the fields are p, g, and y accordingly.
					this.prime.Clear();
					this.generator.Clear();
					this.publicValue.Clear();
					ReadMpi(this.prime);
					ReadMpi(this.generator);
					ReadMpi(this.publicValue);
					break;
				case 22:	// EdDSA curve OID and EC point
				case 19:	// ECDSA curve OID and EC point
				case 18:	// ECDH curve OID, EC point and KDF parameters
					buffer = new TextBuffer();
					ecPoint.Clear();
					ReadLengthPrefixed(buffer);	// Curve OID
					ReadMpi(ecPoint);		
					curveId = PgpCryptoHelper.GetCurveIdFromOid(buffer.GetBytes());
					if (algorithm == 18)
					{
						int kdfLength = ReadOctets(1);
						kdfParameters.Clear();
						// The length byte is stored too, so the check below means a 3-byte
						// parameter block gives 4 bytes in total.
						kdfParameters.AppendChar((char) kdfLength);
						CopyOctets(kdfParameters, kdfLength);
						if (kdfParameters.GetLength() != 4)
							throw new PgpException(145, "Invalid KDF parameters.");
					}
					break;
			}
		}

		/// <summary>
		/// Make a string that represents the current object.
		/// </summary>
		/// <returns>a string that represents the current object</returns>
		public override string ToString()
		{
			base.ToString();
			base.textBuffer.AppendText("\r\n\tKeyId: ");
			TextBuffer idx = new TextBuffer();
			WriteKeyId(idx);
			PgpCryptoHelper.AppendHexEncoded(idx.GetBytes(), idx.GetLength(), base.textBuffer);
			base.textBuffer.AppendText("\r\n\tFingerPrint: ");
			idx.Clear();
			ComputeFingerprint(idx);
			PgpCryptoHelper.AppendHexEncoded(idx.GetBytes(), idx.GetLength(), base.textBuffer);
			base.textBuffer.AppendText("\r\n\tVersion: ");
			base.textBuffer.AppendInt(EnsureParsed());
			base.textBuffer.AppendText("\r\n\tCreated Time: ");
			PgpCryptoHelper.AppendFormattedDateTime(IsNeedingDecode(), "dd-MMM-yyyy HH:mm:ss", base.textBuffer);
			if (EnsureParsed() == 2 || EnsureParsed() == 3) 
			{
				base.textBuffer.AppendText("\r\n\tExpire Days: ");
				base.textBuffer.AppendInt(GetExpirationDays());
			}
			base.textBuffer.AppendText("\r\n\tAlgorithm: ");
			base.textBuffer.AppendText(PgpCryptoHelper.GetPublicKeyAlgorithmName(GetBodyLength()));
			switch (GetBodyLength()) {
				case 1:
				case 2:
				case 3: 	// RSA
					base.textBuffer.AppendText("\r\n\tn: ");
					PgpCryptoHelper.AppendHexEncoded(GetModulus(), GetModulusLength(), base.textBuffer);
					base.textBuffer.AppendText("\r\n\te: ");
					PgpCryptoHelper.AppendHexEncoded(ResetBuffer(), MarkClean(), base.textBuffer);
					break;
				case 17:	// DSA
					base.textBuffer.AppendText("\r\n\tp: ");
					PgpCryptoHelper.AppendHexEncoded(GetPrime(), MarkNeedsDecode(), base.textBuffer);
					base.textBuffer.AppendText("\r\n\tq: ");
					PgpCryptoHelper.AppendHexEncoded(GetPosition(), GetSubprimeLength(), base.textBuffer);
					base.textBuffer.AppendText("\r\n\tg: ");
					PgpCryptoHelper.AppendHexEncoded(GetGenerator(), GetGeneratorLength(), base.textBuffer);
					base.textBuffer.AppendText("\r\n\ty: ");
					PgpCryptoHelper.AppendHexEncoded(GetPublicValue(), GetPublicValueLength(), base.textBuffer);
					break;
				case 16:	// ELG
					base.textBuffer.AppendText("\r\n\tp: ");
					PgpCryptoHelper.AppendHexEncoded(GetPrime(), MarkNeedsDecode(), base.textBuffer);
					base.textBuffer.AppendText("\r\n\tg: ");
					PgpCryptoHelper.AppendHexEncoded(GetGenerator(), GetGeneratorLength(), base.textBuffer);
					base.textBuffer.AppendText("\r\n\ty: ");
					PgpCryptoHelper.AppendHexEncoded(GetPublicValue(), GetPublicValueLength(), base.textBuffer);
					break;
				case 22:	// EdDSA
				case 19:	// ECDSA
				case 18:	// ECDH
					base.textBuffer.AppendText("\r\n\tCurve name: ");
					base.textBuffer.AppendText(PgpCryptoHelper.GetCurveName(GetCurveId()));
					base.textBuffer.AppendText("\r\n\tEC point: ");
					PgpCryptoHelper.AppendHexEncoded(GetEcPoint(), GetEcPointLength(), base.textBuffer);
					break;
				default:
					base.textBuffer.AppendText("\r\n\tUnsupported public-key algorithm!!!");
					break;
			}
			return base.textBuffer.GetString();
		}
	}
} 
