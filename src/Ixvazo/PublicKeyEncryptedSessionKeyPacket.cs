using System;
using System.Security.Cryptography;

namespace Ixvazo
{
	/// <summary>
	/// Public-Key Encrypted Session Key Packet (Tag 1)
	/// </summary>
	internal sealed class PublicKeyEncryptedSessionKeyPacket : Packet
	{
		private int version;
		private int publicKeyAlgorithm;
		private byte symmetricAlgorithm;
		private TextBuffer keyId = new TextBuffer();
		private TextBuffer ciphertext1 = new TextBuffer();
		private TextBuffer ciphertext2 = new TextBuffer();
		private TextBuffer sessionKey = new TextBuffer();
		
		/// <summary>
		/// Create an instance of PublicKeyEncryptedSessionKeyPacket
		/// </summary>
		public PublicKeyEncryptedSessionKeyPacket()
		{
			this.SetTag(1);
			// The defaults are version 3, public-key algorithm 1 and symmetric algorithm 3; each
			// can be replaced by a setter or by parsing.
			this.version = 3;
			this.publicKeyAlgorithm = 1;
			symmetricAlgorithm = 3;
		}

		/// <summary>
		/// Returns the version number of the packet
		/// </summary>
		/// <returns>the version number of the packet</returns>
		public int IsNeedingDecode() { base.EnsureParsed(); return this.version; }

		/// <summary>
		/// Returns the keyId of the packet
		/// </summary>
		/// <returns>the keyId of the packet</returns>
		public byte[] EnsureParsed() { base.EnsureParsed(); return this.keyId.GetBytes(); }

		/// <summary>
		/// Set a new keyId
		/// </summary>
		/// <param name="index">the KeyId bytes array</param>
		/// <param name="destPos">the KeyId length</param>
		public void SetKeyId(byte[] index, int destPos) 
		{
			// The packet is only marked for re-encoding when the key id really changes.
			if (!this.keyId.ContentEquals(index, destPos))
			{
				this.keyId.Assign(index, destPos);
				this.MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Returns the public-key encryption algorithm used.
		/// </summary>
		/// <returns>the public-key encryption algorithm used.</returns>
		public int GetPublicKeyAlgorithm() { base.EnsureParsed(); return this.publicKeyAlgorithm; }

		/// <summary>
		/// Set a new public-key encryption algorithm
		/// </summary>
		/// <param name="alg">the new public-key encryption algorithm to use</param>
		public void SetPublicKeyAlgorithm(int alg) 
		{
			if (this.publicKeyAlgorithm != alg)
			{
				this.publicKeyAlgorithm = alg;
				this.MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Returns a copy of the first MPI field of the encrypted session key.
		/// </summary>
		/// <returns>an array of the first MPI field of the encrypted session key.</returns>
		public byte[] GetCiphertext1() { base.EnsureParsed(); return this.ciphertext1.GetBytes(); }

		/// <summary>
		/// Returns a length of the first MPI field of the encrypted session key.
		/// </summary>
		/// <returns>a length of the first MPI field of the encrypted session key.</returns>
		public int GetCiphertext1Length() { base.EnsureParsed(); return this.ciphertext1.GetLength(); }

		/// <summary>
		/// Set a new value for the first MPI field of the encrypted session key
		/// </summary>
		/// <param name="mpi">the MPI value</param>
		/// <param name="length">the MPI value length</param>
		public void SetCiphertext1(byte[] mpi, int length) 
		{
			this.ciphertext1.Assign(mpi, length);
			this.MarkNeedsEncode();
		}

		/// <summary>
		/// Returns a copy of the second field of the encrypted session key.
		/// </summary>
		/// <returns>an array of the second field of the encrypted session key.</returns>
		public byte[] IsSubpacket() { base.EnsureParsed(); return this.ciphertext2.GetBytes(); }

		/// <summary>
		/// Returns a length of the second field of the encrypted session key.
		/// </summary>
		/// <returns>a length of the second field of the encrypted session key.</returns>
		public int GetCiphertext2Length() { base.EnsureParsed(); return this.ciphertext2.GetLength(); }

		/// <summary>
		/// Set a new value for the second field of the encrypted session key
		/// </summary>
		/// <param name="mpi">the field value</param>
		/// <param name="length">the field value length</param>
		public void SetCiphertext2(byte[] mpi, int length) 
		{
			this.ciphertext2.Assign(mpi, length);
			this.MarkNeedsEncode();
		}

		/// <summary>
		/// Returns the symmetrical encryption algorithm of the session key.
		/// </summary>
		/// <returns>the symmetrical encryption algorithm of the session key.</returns>
		public byte MarkNeedsDecode() 
		{ 
			// This getter does not call EnsureParsed, because the symmetric algorithm is not in
			// the packet body and is only set by decryption or a setter.
			return this.symmetricAlgorithm; 
		}

		/// <summary>
		/// Set a new symmetrical encryption algorithm for the session key
		/// </summary>
		/// <param name="alg">the new symmetrical encryption algorithm</param>
		public void SetSymmetricAlgorithm(byte alg) 
		{
			if (this.symmetricAlgorithm != alg)
			{
				this.symmetricAlgorithm = alg;
				this.MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Returns a copy of the plain session key.
		/// </summary>
		/// <returns>an array of the plain session key.</returns>
		public byte[] GetTag()    { return this.sessionKey.GetBytes(); }

		/// <summary>
		/// Returns a length of the plain session key.
		/// </summary>
		/// <returns>a length of the plain session key.</returns>
		public int MarkClean() { return this.sessionKey.GetLength(); }

		/// <summary>
		/// Set a new plain session key
		/// </summary>
		/// <param name="mpi">the session key</param>
		/// <param name="length">the session key length</param>
		public void SetSessionKey(byte[] mpi, int length) 
		{
			if (!this.sessionKey.ContentEquals(mpi, length))
			{
				this.sessionKey.Assign(mpi, length);
				this.MarkNeedsEncode();
			}
		}

		/// <summary>
		/// Decrypts the session key field for this public-key encrypted session key packet
		/// </summary>
		/// <param name="obj">the private-key parameters</param>
		/// <param name="aSesKeyBuf">the recipient fingerprint used by the ECDH key derivation</param>
		/// <param name="aTempBuf">the ECDH KDF parameters of the recipient key</param>
		public void DecryptSessionKey(Object obj, TextBuffer aSesKeyBuf, TextBuffer aTempBuf)
		{
			// Decrypt session key
			TextBuffer sesKeyBuf = new TextBuffer();
			// Algorithm 16 is ElGamal with two ciphertext MPIs, RSA uses one MPI, and 18 is ECDH
			// with an ephemeral point plus a wrapped key.
			if (this.GetPublicKeyAlgorithm() == 16)
			{	// ElGamal
				if (PgpCryptoHelper.IsFipsMode())
					throw new PgpException(109, "ElGamal is not a FIPS compliant algorithm.");
				if (!(obj is ElGamalParameters))
					throw new PgpException(508, "Mismatch key and algorithm, should not happen!");
	
				ElGamalAlgorithm asymAlg = (ElGamalAlgorithm) CryptoUtilities.CreateAsymmetricAlgorithm("ElGamal");
				asymAlg.ImportParameters((ElGamalParameters) obj);
				sesKeyBuf.Assign(asymAlg.Decrypt(new byte[][] {this.GetCiphertext1(), this.IsSubpacket()}));
			}
			else if (PgpCryptoHelper.IsRsaAlgorithm(this.GetPublicKeyAlgorithm()))
			{	// RSA
				if (!(obj is RSAParameters))
					throw new PgpException(508, "Mismatch key and algorithm, should not happen!");
	
				RsaCipher rsaCipher = (RsaCipher) CryptoUtilities.CreateAsymmetricAlgorithm("RSA");
				rsaCipher.ImportParameters((RSAParameters) obj);
				sesKeyBuf.Assign(rsaCipher.Decrypt(this.GetCiphertext1()));
			}
			else if (this.GetPublicKeyAlgorithm() == 18)
			{	// ECDH
				if (!(obj is CertificateKey))
					throw new PgpException(508, "Mismatch key and algorithm, should not happen!");

				CertificateKey key = (CertificateKey) obj;
				CertificateKey ephemeralKey = new CertificateKey();
				ephemeralKey.CurveId = key.CurveId;
				// X25519 points use a prefixed encoding, so the raw key is taken out; other curves
				// use the standard encoded point.
				if (ephemeralKey.IsX25519())
					ephemeralKey.RawKey = PgpCryptoHelper.ExtractEdDsaPoint(this.GetCiphertext1());
				else
					ephemeralKey.SetEncodedPoint(this.GetCiphertext1());
				TextBuffer wrappedKey = new TextBuffer();
				wrappedKey.Assign(this.ciphertext2.GetBytesFrom(1), this.GetCiphertext2Length() - 1);
				PublicKeyEncryptedSessionKeyPacket.WrapOrUnwrapSessionKey(sesKeyBuf, false, wrappedKey.GetBytes(), key, ephemeralKey, aSesKeyBuf, aTempBuf);
			}
			else
				throw new PgpException(508, "Unsupported asymmetric algorithm, should not happen!");

			// The decrypted data is one algorithm byte, the key, then a two-byte checksum, so
			// fewer than 3 bytes cannot be valid.
			if (sesKeyBuf.GetLength() < 3)
				throw new PgpException(508, "Invalid session key data, should not happen!");

			// Return session key and algorithm
			this.symmetricAlgorithm = sesKeyBuf.GetBytes()[0];
			TextBuffer ChecksumBuf = new TextBuffer();
			TextBuffer TempBuf = new TextBuffer();
			TextBuffer DecData = new TextBuffer();

			// Get the checksum and check it
			ChecksumBuf.Assign(sesKeyBuf.GetBytesFrom(sesKeyBuf.GetLength() - 2), 2);
			// The key bytes lie between the algorithm byte and the checksum. For example, 35 bytes
			// hold a 32-byte key.
			TempBuf.Assign(sesKeyBuf.GetBytesFrom(1), sesKeyBuf.GetLength() - 3);
			PgpCryptoHelper.AppendChecksum16(TempBuf.GetBytes(), TempBuf.GetLength(), DecData);
			// A checksum mismatch usually means the wrong private key or damaged ciphertext.
			if (!DecData.ContentEquals(ChecksumBuf.GetBytes(), ChecksumBuf.GetLength()))
				throw new PgpException(130, "Invalid public key session key.");

			this.sessionKey.Assign(TempBuf);
		}

		/// <summary>
		/// Encrypts the session key for this public-key encrypted session key packet
		/// </summary>
		/// <param name="obj">the public-key parameters to encrypt the session key with</param>
		/// <param name="aSesKeyBuf">the recipient fingerprint used by the ECDH key derivation</param>
		/// <param name="aTempBuf">the ECDH KDF parameters of the recipient key</param>
		public void EncryptSessionKey(Object obj, TextBuffer aSesKeyBuf, TextBuffer aTempBuf)
		{
			// Make two octets checksum of the session key field data
			TextBuffer TempBuf = new TextBuffer();
			// Plaintext layout: the symmetric algorithm byte, the session key, then a 16-bit
			// checksum over the key only.
			TempBuf.AppendByte(this.MarkNeedsDecode());
			TempBuf.Append(this.sessionKey.GetBytes(), this.sessionKey.GetLength());
			PgpCryptoHelper.AppendChecksum16(this.sessionKey.GetBytes(), this.sessionKey.GetLength(), TempBuf);

			if (this.GetPublicKeyAlgorithm() == 16) 
			{	// ElGamal
				if (PgpCryptoHelper.IsFipsMode())
					throw new PgpException(109, "ElGamal is not a FIPS compliant algorithm.");
				if (!(obj is ElGamalParameters))
					throw new PgpException(508, "Mismatch key and algorithm, should not happen!");

				// Overwrite encrypted session key
				ElGamalAlgorithm ca = (ElGamalAlgorithm) CryptoUtilities.CreateAsymmetricAlgorithm("ElGamal");
				ca.ImportParameters((ElGamalParameters) obj);
				byte [][] c_m = ca.Encrypt(TempBuf.GetBytes());
				this.SetCiphertext1(c_m[0], c_m[0].Length);
				this.SetCiphertext2(c_m[1], c_m[1].Length);
			}
			else if (PgpCryptoHelper.IsRsaAlgorithm(this.GetPublicKeyAlgorithm()))
			{	// RSA
				if (!(obj is RSAParameters))
					throw new PgpException(508, "Mismatch key and algorithm, should not happen!");

				// Overwrite encrypted session key
				RsaCipher cat = (RsaCipher) CryptoUtilities.CreateAsymmetricAlgorithm("RSA");
				cat.ImportParameters((RSAParameters) obj);
				TextBuffer cB = new TextBuffer();
				cB.Assign(cat.Encrypt(TempBuf.GetBytes()));
				this.SetCiphertext1(cB.GetBytes(), cB.GetLength());
				// RSA has no second field; it is cleared so that a value left from an earlier
				// ElGamal or ECDH use is not written.
				this.SetCiphertext2(PlatformInfo.EmptyBytes, 0);
			}
			else if (this.GetPublicKeyAlgorithm() == 18)
			{	// ECDH
				if (!(obj is CertificateKey))
					throw new PgpException(508, "Mismatch key and algorithm, should not happen!");

				CertificateKey key = (CertificateKey) obj;
				CngEcdsa AsymCipher = (CngEcdsa) CryptoUtilities.CreateAsymmetricAlgorithm("ECDH");	
				CertificateKey VKey;
				TextBuffer SAF = new TextBuffer();
		
				// Overwrite encrypted session key with an ephemeral key
				AsymCipher.SetCurveId(key.CurveId);
				// A new ephemeral key pair is made on the recipient's curve; its public point is
				// sent as the first field.
				VKey = AsymCipher.ExportParameters(true);
				PublicKeyEncryptedSessionKeyPacket.WrapOrUnwrapSessionKey(SAF, true, TempBuf.GetBytes(), VKey, key, aSesKeyBuf, aTempBuf);
				byte[] bytes_;
				if (VKey.IsX25519())
					bytes_ = PgpCryptoHelper.EncodeEdDsaPoint(VKey.RawKey);
				else
					bytes_ = VKey.GetEncodedPoint(false);
				this.SetCiphertext1(bytes_, bytes_.Length);
				TempBuf.Clear();
				// The second ECDH field is a one-byte length followed by the wrapped key, and this
				// layout is what ReadBody expects.
				Packet.WriteOctets(TempBuf, SAF.GetLength(), 1);
				TempBuf.Append(SAF.GetBytes(), SAF.GetLength());
				this.SetCiphertext2(TempBuf.GetBytes(), TempBuf.GetLength());
			}
			else
				throw new PgpException(508, "Unsupported asymmetric algorithm, should not happen!");
		}

		/// <summary>
		/// Packets this Body into the specified buffer.
		/// </summary>
		/// <param name="buf">a buffer packets into.</param>
		protected internal override void WriteBody(TextBuffer buf)
		{
			Packet.WriteOctets(buf, this.version, 1);
			Packet.WriteKeyId(buf, this.keyId.GetBytes(), this.keyId.GetLength());
			Packet.WriteOctets(buf, this.publicKeyAlgorithm, 1);	
			// Writing is refused until the first field has been filled, either by encryption or by
			// parsing.
			if (this.ciphertext1.GetLength() <= 0) 
				throw new PgpException(113, PgpCryptoHelper.GetErrorDescription(113));	// Null pointer exception detected
			if (PgpCryptoHelper.IsRsaAlgorithm(this.publicKeyAlgorithm))	// RSA
				Packet.WriteMpi(buf, this.ciphertext1.GetBytes(), this.ciphertext1.GetLength());
			else if (publicKeyAlgorithm == 16)	// ElGamal
			{
				Packet.WriteMpi(buf, this.ciphertext1.GetBytes(), this.ciphertext1.GetLength());
				Packet.WriteMpi(buf, this.ciphertext2.GetBytes(), this.ciphertext2.GetLength());
			}
			else if (publicKeyAlgorithm == 18)	// ECDH
			{
				Packet.WriteMpi(buf, this.ciphertext1.GetBytes(), this.ciphertext1.GetLength());
				// The ECDH second field already holds its own length prefix, so it is appended raw
				// and not as an MPI.
				buf.Append(this.ciphertext2.GetBytes(), this.ciphertext2.GetLength());
			}
			else 
			{
				TextBuffer asb = new TextBuffer();
				asb.SetText("Unsupport public-key algorithms: ");
				asb.AppendText(PgpCryptoHelper.GetPublicKeyAlgorithmName(publicKeyAlgorithm));
				throw new PgpException(109, asb.GetString());
			}
		}
		
		/// <summary>
		/// Read this packet body.
		/// </summary>
		protected internal override void ReadBody()
		{
			this.version = this.ReadOctets(1);
			// Only version 3 is parsed; any other version throws before the rest of the body is
			// read.
			if (this.version != 3)
				throw new PgpException(108, "Unsupport version of Public-Key Encrypted Session Key Packet.");
			this.keyId.Clear();
			this.ReadKeyId(this.keyId);
			this.publicKeyAlgorithm = this.ReadOctets(1);
			this.ciphertext1.Clear();
			this.ciphertext2.Clear();

			if (PgpCryptoHelper.IsRsaAlgorithm(this.publicKeyAlgorithm))	// RSA
				this.ReadMpi(this.ciphertext1); 
			else if (publicKeyAlgorithm == 16)	// ElGamal 
			{
				this.ReadMpi(this.ciphertext1);
				this.ReadMpi(this.ciphertext2);
			}
			else if (publicKeyAlgorithm == 18)	// ECDH  
			{
				this.ReadMpi(this.ciphertext1);
				// Reads the one-byte length and then that many wrapped-key bytes. The length byte
				// is kept, as EncryptSessionKey stores it.
				int wrappedLen = this.ReadOctets(1);
				TextBuffer wrappedBuf = new TextBuffer();
				this.CopyOctets(wrappedBuf, wrappedLen);
				Packet.WriteOctets(this.ciphertext2, wrappedLen, 1);
				this.ciphertext2.Append(wrappedBuf.GetBytes(), wrappedBuf.GetLength());
			}
		}

		/// <summary>
		/// Make a string that represents the current object.
		/// </summary>
		/// <returns>a string that represents the current object</returns>
		public override string ToString()
		{
			// The base call fills textBuffer with the common packet header text, and the fields
			// below are appended to it.
			base.ToString();
			
			this.textBuffer.AppendText("\r\n\tVersion: ");
			this.textBuffer.AppendInt(this.IsNeedingDecode());
			this.textBuffer.AppendText("\r\n\tKeyId: ");
			PgpCryptoHelper.AppendHexEncoded(this.EnsureParsed(), 8, this.textBuffer);
			this.textBuffer.AppendText("\r\n\tPublic-key algorithm: ");
			this.textBuffer.AppendText(PgpCryptoHelper.GetPublicKeyAlgorithmName(this.GetPublicKeyAlgorithm()));
			this.textBuffer.AppendText("\r\n\tSymmetric algorithm: ");
			this.textBuffer.AppendText(PgpCryptoHelper.GetSymmetricAlgorithmName(this.MarkNeedsDecode()));
			if (PgpCryptoHelper.IsRsaAlgorithm(this.GetPublicKeyAlgorithm()))		// RSA
			{
				this.textBuffer.AppendText("\r\n\tField1: ");
				PgpCryptoHelper.AppendHexEncoded(this.GetCiphertext1(), this.GetCiphertext1Length(), this.textBuffer);
			} 
			else if (this.GetPublicKeyAlgorithm() == 16)	// ElGamal
			{
				this.textBuffer.AppendText("\r\n\tField1: ");
				PgpCryptoHelper.AppendHexEncoded(this.GetCiphertext1(), this.GetCiphertext1Length(), this.textBuffer);				
				this.textBuffer.AppendText("\r\n\tField2: ");
				PgpCryptoHelper.AppendHexEncoded(this.IsSubpacket(), this.GetCiphertext2Length(), this.textBuffer);
			}
			else
				this.textBuffer.AppendText("\r\nUnsupported public-key algorithm!!!");
			return this.textBuffer.GetString();
		}

		/// <summary>
		/// Wraps or unwraps the session key of an ECDH public-key encrypted session key packet
		/// with an AES key derived from the ECDH shared secret (RFC 6637).
		/// </summary>
		/// <param name="retBuf">output result</param>
		/// <param name="enc">true to wrap, false to unwrap</param>
		/// <param name="keyBytes">the data to wrap or unwrap</param>
		/// <param name="localKey">the own ECDH key pair</param>
		/// <param name="ukey">the peer ECDH public key</param>
		/// <param name="sesKeyBuf">the recipient fingerprint</param>
		/// <param name="tmpBuf">the KDF parameters</param>
		public static void WrapOrUnwrapSessionKey(TextBuffer retBuf, bool enc, byte[] keyBytes, CertificateKey localKey, CertificateKey ukey, TextBuffer sesKeyBuf, TextBuffer tmpBuf)
		{
			TextBuffer KEKBuf = new TextBuffer();
			int cnt = keyBytes.Length;
			int ex = (enc)? 123: 130;

			// tmpBuf is the KDF parameter block: a length byte, a reserved byte, the hash id and
			// then the symmetric algorithm id.
			int hashAlg = tmpBuf.GetByteAt(2);
			int symmAlg = tmpBuf.GetByteAt(3);
			if (symmAlg != 7 && symmAlg != 8 && symmAlg != 9) 	// AES-128/AES-192/AES-256
				throw new PgpException(ex, "Unsupported KDF symmetric algorithm.");
			if (hashAlg != 8 && hashAlg != 9 && hashAlg != 10)	// SHA256/SHA384/SHA512
				throw new PgpException(ex, "Unsupported KDF Hash algorithm.");
			
			// The KDF input starts with the curve OID, length-prefixed, taken from the peer key's
			// curve.
			Packet.WriteLengthPrefixed(KEKBuf, PgpCryptoHelper.GetCurveOid(ukey.CurveId));
			byte[] algId = {18};	// ECDH public-key algorithm id
			byte[] recipient = StringHelper.ToBytes("Anonymous Sender    ");
			string KDFAlg = PgpCryptoHelper.GetHashAlgorithmName(hashAlg);
			TextBuffer KDFBuf = new TextBuffer();
			CngEcdsa AsymCipher = (CngEcdsa) CryptoUtilities.CreateAsymmetricAlgorithm("ECDH");	
			AsymCipher.ImportParameters(localKey);
			KDFBuf.Assign(AsymCipher.DeriveKeyMaterial(ukey, KDFAlg, KEKBuf.GetBytes(), algId, tmpBuf.GetBytes(), recipient, sesKeyBuf.GetBytes()));
			// The derived material is cut to the AES key size. For example, AES-256 gives 256 / 8
			// = 32 bytes.
			KDFBuf.SetLength(PgpCryptoHelper.GetSymmetricKeySizeBits(symmAlg) / 8);

			AesKeyWrap AESKWCipher;
			TextBuffer ReturnBuf;
			if (enc)
			{	// Pad the input data to a multiple of 8 bytes
				// PKCS#5-style padding: even a multiple of 8 gets a full 8-byte block. For
				// example, 35 bytes get 5 padding bytes of value 5, making 40.
				int padLen = 8 - cnt % 8;
				KEKBuf.Assign(keyBytes, cnt);
				for(int i = 0; i < padLen; i++)
					KEKBuf.AppendChar((char) padLen);
				keyBytes = KEKBuf.GetBytes();
				cnt = KEKBuf.GetLength();
			}
			
			// Wrap/unwrap the session key with the derived key
			AESKWCipher = new AesKeyWrap();
			ReturnBuf = new TextBuffer();
			try
			{
				if (enc)
					ReturnBuf.Assign(AESKWCipher.Wrap(KDFBuf.GetBytes(), keyBytes, 0, cnt));
				else	// Unwrap
					ReturnBuf.Assign(AESKWCipher.Unwrap(KDFBuf.GetBytes(), keyBytes, 0, cnt));
			}
			catch (Exception)
			{
				KEKBuf.Clear();
				KEKBuf.AppendFormat("Failed to %s AES cipher", new object[] { (enc)? "wrap": "unwrap" });
				throw new PgpException(ex, KEKBuf.GetString());
			}
			
			int unwrapLen = ReturnBuf.GetLength();
			if (!enc)
			{	// Remove the padding of the unwrapped data
				// The last byte gives the padding length; values above 16 or above the data length
				// are rejected before trimming.
				if (unwrapLen <= 8 ||
						ReturnBuf.GetByteAt(unwrapLen - 1) > 16 ||	// The padLen bytes <= 16 bytes
						ReturnBuf.GetByteAt(unwrapLen - 1) > unwrapLen)	// The buffer size > padLen bytes
					throw new PgpException(508, "Invalid padded session key, should not happen!");
				unwrapLen -= ReturnBuf.GetByteAt(unwrapLen - 1);
			}
			retBuf.Assign(ReturnBuf.GetBytes(), unwrapLen);
		}
	}
} 
