/*
 * Keeps the secret half of an OpenPGP key packet on top of the public fields that PublicKeyPacket
 * handles: the S2K usage octet, the symmetric algorithm ID, an S2K specifier and the raw secret
 * blob in secretData. ReadBody and WriteBody move only that raw blob. The plaintext secret values
 * sit in separate buffers that DecryptSecretData, FromKeyParameters or the setters fill: RSA d and
 * u, one x for DSA or ElGamal, and one scalar for EC keys. EncryptSecretData turns those buffers
 * back into secretData as MPIs plus a checksum or digest, encrypted in CFB mode when a passphrase
 * is given. ExportKeyParameters decrypts on demand and adds the secret values to the parameter
 * object the base class builds. Version 3 packets use separate RSA-only routines that encrypt each
 * MPI on its own.
 */
using System;

namespace Ixvazo {
    class SecretKeyPacket : PublicKeyPacket {
        /// <summary>
        /// S2K usage octet, read by GetExpirationDays and written by SetTag. 0 means the secret is
        /// stored unencrypted, 254 and 255 mean an S2K specifier follows, and any other value is
        /// also the symmetric algorithm ID (see ReadBody).
        /// </summary>
        private int s2kUsage;
        /// <summary>
        /// Symmetric algorithm ID passed to CreateSymmetricAlgorithm and to the key-size lookup; it
        /// is read through GetModulusLength, and ReadBody sets it to 0 for usage 0.
        /// </summary>
        private int symmetricAlgorithm;
        /// <summary>
        /// Offset of the secret part inside the packet body, recorded by WriteBody and ReadBody
        /// just after the public fields; GetBodyLength2 returns it.
        /// </summary>
        private int bodyStart;
        /// <summary>
        /// Used only when the usage octet is 254 or 255, both to derive the cipher key and to be
        /// written after the algorithm octet.
        /// </summary>
        private S2kSpecifier s2k=new S2kSpecifier();
        /// <summary>
        /// The secret part exactly as it appears in the packet. With usage 0 it holds plaintext
        /// MPIs followed by a 2-byte checksum. For version 4 with encryption it holds the IV
        /// followed by the ciphertext. For version 3 it holds the IV, then a bit length and
        /// ciphertext for each MPI, then a 2-byte checksum.
        /// </summary>
        private TextBuffer secretData=new TextBuffer();
        /// <summary>
        /// RSA private exponent d, read through IsNeedingDecode and ResetBuffer and set through
        /// SetDValue.
        /// </summary>
        private TextBuffer rsaD=new TextBuffer();
        /// <summary>
        /// RSA coefficient u, read through GetKeyBits and GetPrime and set through this class's
        /// SetSubprime. FromKeyParameters computes it as prime⁻¹ mod subprime.
        /// </summary>
        private TextBuffer rsaU=new TextBuffer();
        /// <summary>
        /// DSA or ElGamal secret x, read through MarkNeedsEncode and IsSubpacket and set through
        /// SetPublicValue.
        /// </summary>
        private TextBuffer privateX=new TextBuffer();
        /// <summary>
        /// EC secret for algorithms 18, 19 and 22, read through GetSecretScalar and IsDirty and set
        /// through SetExponent.
        /// </summary>
        private TextBuffer secretScalar=new TextBuffer();
        /// <summary>
        /// Starts with usage 254 and symmetric algorithm 3. EncryptSecretData keeps that usage when
        /// a passphrase is given, and switches to 0 when the passphrase is empty.
        /// </summary>
        public SecretKeyPacket() {
            base.SetTag(5);//Packet.SECRET_KEY
            this.s2kUsage=254;
            this.symmetricAlgorithm=3;
            this.bodyStart=0;
        }
        /// <summary>
        /// Returns the S2K usage octet once the packet is parsed.
        /// </summary>
        public int GetExpirationDays() {
            ((Packet)this).EnsureParsed();
            return this.s2kUsage;
        }
        /// <summary>
        /// Sets the S2K usage octet and not the packet tag; the constructors reach the packet tag
        /// through base.SetTag or a cast to Packet. Re-encoding is requested only when the value
        /// actually changes.
        /// </summary>
        public void SetTag(int value) {
            if (this.s2kUsage!=value) {
                this.s2kUsage=value;
                base.MarkNeedsEncode();
            }
        }
        /// <summary>
        /// Returns the symmetric algorithm ID once the packet is parsed.
        /// </summary>
        public int GetModulusLength() {
            ((Packet)this).EnsureParsed();
            return this.symmetricAlgorithm;
        }
        /// <summary>
        /// Requests re-encoding only when the ID changes.
        /// </summary>
        public void SetSymmetricAlgorithm(int value) {
            if (this.symmetricAlgorithm!=value) {
                this.symmetricAlgorithm=value;
                base.MarkNeedsEncode();
            }
        }
        /// <summary>
        /// Returns the S2K specifier that DeriveKey uses for usages 254 and 255.
        /// </summary>
        public S2kSpecifier GetBody() {
            ((Packet)this).EnsureParsed();
            return this.s2k;
        }
        /// <summary>
        /// Bytes of d. ResetBuffer gives their length, and the two are always passed together as a
        /// (bytes, length) pair.
        /// </summary>
        public byte[] IsNeedingDecode() {
            ((Packet)this).EnsureParsed();
            return this.rsaD.GetBytes();
        }
        public int ResetBuffer() {
            ((Packet)this).EnsureParsed();
            return this.rsaD.GetLength();
        }
        /// <summary>
        /// Stores d from data and length, then flags the packet for re-encoding; secretData is not
        /// updated until EncryptSecretData runs.
        /// </summary>
        public void SetDValue(byte[] data, int length) {
            this.rsaD.Assign(data, length);
            base.MarkNeedsEncode();
        }
        /// <summary>
        /// Bytes of u; GetPrime gives their length.
        /// </summary>
        public byte[] GetKeyBits() {
            ((Packet)this).EnsureParsed();
            return this.rsaU.GetBytes();
        }
        public int GetPrime() {
            ((Packet)this).EnsureParsed();
            return this.rsaU.GetLength();
        }
        /// <summary>
        /// Sets u. The same name on the base class, called as base.SetSubprime in
        /// FromKeyParameters, receives Q instead.
        /// </summary>
        public void SetSubprime(byte[] data, int length) {
            this.rsaU.Assign(data, length);
            base.MarkNeedsEncode();
        }
        /// <summary>
        /// Returns x's bytes. The setters call base.MarkNeedsEncode to flag re-encoding, so the
        /// base method is not this one.
        /// </summary>
        public byte[] MarkNeedsEncode() {
            ((Packet)this).EnsureParsed();
            return this.privateX.GetBytes();
        }
        public int IsSubpacket() {
            ((Packet)this).EnsureParsed();
            return this.privateX.GetLength();
        }
        /// <summary>
        /// Stores x for DSA or ElGamal and flags the packet for re-encoding.
        /// </summary>
        public void SetPublicValue(byte[] data, int length) {
            this.privateX.Assign(data, length);
            base.MarkNeedsEncode();
        }
        public byte[] GetSecretScalar() {
            ((Packet)this).EnsureParsed();
            return this.secretScalar.GetBytes();
        }
        public int IsDirty() {
            ((Packet)this).EnsureParsed();
            return this.secretScalar.GetLength();
        }
        /// <summary>
        /// Stores the EC secret and flags the packet for re-encoding.
        /// </summary>
        public void SetExponent(byte[] data, int length) {
            this.secretScalar.Assign(data, length);
            base.MarkNeedsEncode();
        }
        /// <summary>
        /// Calls base.GetBody and EnsureParsed before it returns the offset that the most recent
        /// WriteBody or ReadBody recorded.
        /// </summary>
        public override int GetBodyLength2() {
            base.GetBody();
            ((Packet)this).EnsureParsed();
            return this.bodyStart;
        }
        /// <summary>
        /// True when d and u are both non-empty, or x is non-empty, or the EC secret is non-empty.
        /// For example, an RSA key that has d but an empty u falls through to the x and scalar
        /// checks and returns false. p and q are not checked.
        /// </summary>
        public bool HasSecretMaterial() {
            if (this.ResetBuffer()<=0||this.GetPrime()<=0) {
                if (this.IsSubpacket()<=0) {
                    return this.IsDirty()>0;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the public parameters through ToKeyParameters, decrypts secretData with the
        /// passphrase if no plaintext secret is held yet, then adds the secret values that match
        /// the algorithm ID from GetBodyLength. The object from ToKeyParameters must have the
        /// runtime type its case casts to. RSAParameters and DSAParameters are structs, so the
        /// returned box holds a modified copy.
        /// </summary>
        public object ExportKeyParameters(string passphrase) {
            object parameters=this.ToKeyParameters();
            if (!this.HasSecretMaterial()) {
                this.DecryptSecretData(passphrase);
            }
            // Accepts only versions 3 and 4. Decryption has already run at this point, and it
            // performs the same check.
            this.ValidateVersion(this.EnsureParsed());
            switch (this.GetBodyLength()) {
            case 1:
            case 2:
            case 3: {
                //RSA_PUBLIC_ENCRYPT_OR_SIGN
                //RSA_PUBLIC_ENCRYPT
                //RSA_PUBLIC_SIGN
                System.Security.Cryptography.RSAParameters rsa=(System.Security.Cryptography.RSAParameters)parameters;
                // Only D, P and Q are set here; the other RSA fields keep whatever ToKeyParameters
                // gave them. base.GetPrime supplies P and base.GetPosition supplies Q.
                rsa.D=this.IsNeedingDecode();
                rsa.P=base.GetPrime();
                rsa.Q=base.GetPosition();
                return rsa;
            }
            case 17: {
                //PKA.DSA
                System.Security.Cryptography.DSAParameters dsa=(System.Security.Cryptography.DSAParameters)parameters;
                // DSA takes x as X.
                dsa.X=this.MarkNeedsEncode();
                return dsa;
            }
            case 16: {
                //PKA.ELGAMAL_ENCRYPT_OR_SIGN || PKA.ELGAMAL
                ElGamalParameters elGamal=(ElGamalParameters)parameters;
                // ElGamal takes x as PrivateValue.
                elGamal.PrivateValue=this.MarkNeedsEncode();
                return elGamal;
            }
            case 18: {
                //PKA.ECDSA
                CertificateKey ecdsa=(CertificateKey)parameters;
                // For this kind of key, the scalar is copied and passed through StringHelper.Wipe
                // before going into rawPrivateKey, the same steps FromKeyParameters applies in the
                // other direction.
                if (ecdsa.IsX25519()) {
                    ecdsa.rawPrivateKey=StringHelper.Copy(this.GetSecretScalar());
                    StringHelper.Wipe(ecdsa.rawPrivateKey);
                } else {
                    // Curves that are not X25519 get the secret as privateScalar.
                    ecdsa.privateScalar=this.GetSecretScalar();
                }
                return ecdsa;
            }
            case 19: {
                //PKA.ECDH
                CertificateKey ecdh=(CertificateKey)parameters;
                // ECDH always receives the secret as privateScalar.
                ecdh.privateScalar=this.GetSecretScalar();
                return ecdh;
            }
            case 22: {
                //PKA.EdDSA
                CertificateKey eddsa=(CertificateKey)parameters;
                // EdDSA receives the secret as rawPrivateKey, unchanged.
                eddsa.rawPrivateKey=this.GetSecretScalar();
                return eddsa;
            }
            default:
                // The message uses the algorithm name of the ID held by this packet.
                TextBuffer message=new TextBuffer();
                message.SetText("Unsupport public-key algorithms: ");
                message.Add(PgpCryptoHelper.GetPublicKeyAlgorithmName(this.GetBodyLength()));
                throw new PgpException(109, message.GetText());
            }
        }
        /// <summary>
        /// The base stores the public part first. The runtime type of parameters then decides which
        /// secret buffer is filled and which algorithm ID is recorded. For RSA, a null D, P or Q
        /// fails on .Length.
        /// </summary>
        public override void FromKeyParameters(object parameters) {
            base.FromKeyParameters(parameters);
            if (parameters is System.Security.Cryptography.RSAParameters) {
                System.Security.Cryptography.RSAParameters rsa=(System.Security.Cryptography.RSAParameters)parameters;
                // u is not taken from the parameters. It is recomputed from the prime and subprime
                // buffers as prime⁻¹ mod subprime. For example, with 3 and 11 it is 4, because 3·4
                // = 12 ≡ 1 (mod 11). SetPrime and base.SetSubprime must run before
                // ComputeCoefficient, which reads those buffers.
                TextBuffer coefficient=new TextBuffer();
                this.SetDValue(rsa.D, rsa.D.Length);
                this.SetPrime(rsa.P, rsa.P.Length);
                base.SetSubprime(rsa.Q, rsa.Q.Length);
                this.ComputeCoefficient(this.prime, this.subprime, coefficient);
                this.SetSubprime(coefficient.GetBytes(), coefficient.GetLength());
                // Every RSA input is recorded as algorithm 1, whatever ID the packet held before.
                this.SetAlgorithm(1);
            } else if (parameters is System.Security.Cryptography.DSAParameters) {
                System.Security.Cryptography.DSAParameters dsa=(System.Security.Cryptography.DSAParameters)parameters;
                this.SetPublicValue(dsa.X, dsa.X.Length);
                this.SetAlgorithm(17);
            } else if (parameters is ElGamalParameters) {
                ElGamalParameters elGamal=(ElGamalParameters)parameters;
                this.SetPublicValue(elGamal.PrivateValue, elGamal.PrivateValue.Length);
                this.SetAlgorithm(16);
            } else if (parameters is CertificateKey) {
                CertificateKey ecKey=(CertificateKey)parameters;
                // The Edwards test comes first, so a key for which both tests are true is stored
                // as algorithm 22. A key for which neither is true is stored as algorithm 19.
                if (ecKey.IsEdwardsCurve()) {
                    //PKA.EDDSA
                    this.SetExponent(ecKey.rawPrivateKey, ecKey.rawPrivateKey.Length);
                    this.SetAlgorithm(22);
                } else if (ecKey.IsX25519()) {
                    //PKA.ECDSA
                    byte[] scalar=StringHelper.Copy(ecKey.rawPrivateKey);
                    StringHelper.Wipe(scalar);
                    this.SetExponent(scalar, scalar.Length);
                    this.SetAlgorithm(18);
                } else {
                    //PKA.ECDH
                    this.SetExponent(ecKey.privateScalar, ecKey.privateScalar.Length);
                    this.SetAlgorithm(19);
                }
            } else {
                // The message names the algorithm ID already on the packet, not the type of the
                // object that was rejected.
                TextBuffer message=new TextBuffer();
                message.SetText("Unsupport public-key algorithms: ");
                message.Add(PgpCryptoHelper.GetPublicKeyAlgorithmName(this.GetBodyLength()));
                throw new PgpException(109, message.GetText());
            }
        }
        /// <summary>
        /// Serializes the plaintext secret values into secretData. If no plaintext is held, error
        /// 508 is raised. Version 3 packets go to EncryptV3SecretData, which needs a non-empty
        /// passphrase. Version 4 chooses the usage octet from the passphrase, writes the MPIs,
        /// appends a checksum or digest, and encrypts only when the usage is non-zero.
        /// </summary>
        public void EncryptSecretData(string passphrase) {
            this.ValidateVersion(this.EnsureParsed());
            if (!this.HasSecretMaterial()) {
                throw new PgpException(508, "Have not decrypted, should not happen!");
            }
            // Version 3 packets use a separate layout that is always encrypted, so an empty
            // passphrase is refused there.
            if (this.EnsureParsed()==3) {
                //Version 3 key
                if (PgpCryptoHelper.IsNullOrEmptyText(passphrase)) {
                    throw new PgpException(122, PgpCryptoHelper.GetErrorDescription(122));
                }
                this.EncryptV3SecretData(passphrase);
            } else {
                // For example, an empty passphrase sets usage 0 and stores the secret unencrypted.
                // The passphrase "x" with usage 0 sets usage 254. The passphrase "x" with usage
                // 255 keeps 255.
                if (PgpCryptoHelper.IsNullOrEmptyText(passphrase)) {
                    this.SetTag(0);
                } else if (this.GetExpirationDays()==0) {
                    this.SetTag(254);
                }
                TextBuffer plain=new TextBuffer();
                try {
                    switch (this.GetBodyLength()) {
                    case 1:
                    case 2:
                    case 3: {
                        //RSA_PUBLIC_ENCRYPT_OR_SIGN
                        //RSA_PUBLIC_ENCRYPT
                        //RSA_PUBLIC_SIGN
                        Packet.WriteMpi(plain, this.IsNeedingDecode(), this.ResetBuffer());
                        if (this.IsPrimeLessThanSubprime()) {
                            Packet.WriteMpi(plain, base.GetPrime(), this.MarkNeedsDecode());
                            Packet.WriteMpi(plain, base.GetPosition(), this.GetSubprimeLength());
                            // In this branch u is written as it was stored, which matches the
                            // prime⁻¹ mod subprime value that FromKeyParameters computes.
                            Packet.WriteMpi(plain, this.GetKeyBits(), this.GetPrime());
                        } else {
                            TextBuffer coefficient=new TextBuffer();
                            Packet.WriteMpi(plain, base.GetPosition(), this.GetSubprimeLength());
                            Packet.WriteMpi(plain, base.GetPrime(), this.MarkNeedsDecode());
                            this.ComputeCoefficient(this.subprime, this.prime, coefficient);
                            Packet.WriteMpi(plain, coefficient.GetBytes(), coefficient.GetLength());
                        }
                        break;
                    }
                    case 16: {
                        //PKA.ELGAMAL_ENCRYPT_OR_SIGN || PKA.ELGAMAL
                        Packet.WriteMpi(plain, this.MarkNeedsEncode(), this.IsSubpacket());
                        break;
                    }
                    case 17: {
                        //PKA.DSA
                        Packet.WriteMpi(plain, this.MarkNeedsEncode(), this.IsSubpacket());
                        break;
                    }
                    case 18:
                    case 19:
                    // All three EC algorithms store one MPI, the EC secret.
                    case 22: {
                        //PKA.ECDSA || PKA.ECDH || PKA.EDDSA
                        Packet.WriteMpi(plain, this.GetSecretScalar(), this.IsDirty());
                        break;
                    }
                    default:
                        TextBuffer message=new TextBuffer();
                        message.SetText("Unsupport public-key algorithms: ");
                        message.Add(PgpCryptoHelper.GetPublicKeyAlgorithmName(this.GetBodyLength()));
                        throw new PgpException(109, message.GetText());
                    }
                    System.Security.Cryptography.HashAlgorithm hash;
                    // Usage 254 appends the digest of hash ID 2, which DecryptSecretData reads
                    // back as a 20-byte trailer. Every other usage appends the 2-byte checksum
                    // instead.
                    if (this.GetExpirationDays()==254) {
                        hash=PgpCryptoHelper.CreateHashAlgorithm(2);
                        PgpCryptoHelper.HashFinalize(hash, plain.GetBytes(), plain.GetLength());
                        PgpCryptoHelper.AppendHashDigest(hash, plain);
                    } else {
                        PgpCryptoHelper.AppendChecksum16(plain.GetBytes(), plain.GetLength(), plain);
                    }
                    // Encryption is skipped for usage 0, which leaves plaintext and checksum. The
                    // key derivation repeats exactly in DecryptSecretData: the S2K specifier for
                    // usages 254 and 255, otherwise hash ID 1 over the passphrase bytes.
                    if (this.GetExpirationDays()!=0) {
                        System.Security.Cryptography.SymmetricAlgorithm cipher=PgpCryptoHelper.CreateSymmetricAlgorithm(this.GetModulusLength());
                        TextBuffer key=new TextBuffer();
                        if (this.GetExpirationDays()==254||this.GetExpirationDays()==255) {
                            this.GetBody().DeriveKey(key, passphrase, PgpCryptoHelper.GetSymmetricKeySizeBits(this.GetModulusLength()));
                        } else {
                            TextBuffer passphraseBytes=new TextBuffer();
                            PgpCryptoHelper.AppendStringBytes(passphraseBytes, passphrase);
                            System.Security.Cryptography.HashAlgorithm keyHash=PgpCryptoHelper.CreateHashAlgorithm(1);
                            PgpCryptoHelper.HashFinalize(keyHash, passphraseBytes.GetBytes(), passphraseBytes.GetLength());
                            PgpCryptoHelper.AppendHashDigest(keyHash, key);
                        }
                        PgpCryptoHelper.SetCipherMode(cipher, System.Security.Cryptography.CipherMode.CFB);
                        PgpCryptoHelper.SetPaddingMode(cipher, System.Security.Cryptography.PaddingMode.None);
                        TextBuffer iv=new TextBuffer();
                        // The IV has GetKeySize(cipher)/8 bytes, the same length DecryptSecretData
                        // slices off the front of secretData.
                        PgpCryptoHelper.AppendFingerprintAlgorithm(iv, PgpCryptoHelper.GetKeySize(cipher)/8);
                        System.Security.Cryptography.ICryptoTransform encryptor=null;
                        encryptor=cipher.CreateEncryptor(key.GetBytes(), iv.GetBytes());
                        TextBuffer encrypted=new TextBuffer();
                        encrypted.SetBytes(encryptor.TransformFinalBlock(plain.GetBytes(), 0, plain.GetLength()));
                        // plain is reused to hold the final layout: the IV followed by the
                        // ciphertext.
                        plain.Clear();
                        plain.Append(iv.GetBytes(), iv.GetLength());
                        plain.Append(encrypted.GetBytes(), encrypted.GetLength());
                    }
                    // secretData changes only here, so any earlier failure leaves the old contents
                    // in place.
                    this.secretData.Assign(plain.GetBytes(), plain.GetLength());
                    base.MarkNeedsEncode();
                } catch (System.Exception ex) {
                    // Every failure, including the unsupported-algorithm error 109 raised inside
                    // the try, is rethrown as error 123 with the original message.
                    throw new PgpException(ex, 123, PgpCryptoHelper.FormatErrorMessage(123, PgpException.GetMessage(ex)));
                }
            }
        }
        /// <summary>
        /// Fills the plaintext secret buffers from secretData. An empty secretData gives 508. An
        /// empty passphrase gives 122 unless the usage is 0. Encrypted version 3 data goes to
        /// DecryptV3SecretData. Version 3 data with usage 0 takes the general path below.
        /// </summary>
        public void DecryptSecretData(string passphrase) {
            this.ValidateVersion(this.EnsureParsed());
            if (this.secretData.GetLength()<=0) {
                throw new PgpException(508, "No secret key data, should not happen!");
            }
            if (PgpCryptoHelper.IsNullOrEmptyText(passphrase)&&this.GetExpirationDays()!=0) {
                throw new PgpException(122, PgpCryptoHelper.GetErrorDescription(122));
            }
            if (this.EnsureParsed()==3&&this.GetExpirationDays()!=0) {
                this.DecryptV3SecretData(passphrase);
            } else {
                TextBuffer check=new TextBuffer();
                TextBuffer plain=new TextBuffer();
                try {
                    if (this.GetExpirationDays()==0) {
                        // With usage 0 the last two bytes are the checksum. For example, 130 bytes
                        // of secretData give 128 plaintext bytes and a 2-byte check.
                        plain.Assign(this.secretData.GetBytes(), this.secretData.GetLength()-2);
                        check.Assign(this.secretData.GetBytesFrom(this.secretData.GetLength()-2), 2);
                    } else {
                        System.Security.Cryptography.SymmetricAlgorithm cipher=PgpCryptoHelper.CreateSymmetricAlgorithm(this.GetModulusLength());
                        TextBuffer key=new TextBuffer();
                        if (this.GetExpirationDays()==254||this.GetExpirationDays()==255) {
                            this.GetBody().DeriveKey(key, passphrase, PgpCryptoHelper.GetSymmetricKeySizeBits(this.GetModulusLength()));
                        } else {
                            TextBuffer passphraseBytes=new TextBuffer();
                            PgpCryptoHelper.AppendStringBytes(passphraseBytes, passphrase);
                            System.Security.Cryptography.HashAlgorithm keyHash=PgpCryptoHelper.CreateHashAlgorithm(1);
                            PgpCryptoHelper.HashFinalize(keyHash, passphraseBytes.GetBytes(), passphraseBytes.GetLength());
                            PgpCryptoHelper.AppendHashDigest(keyHash, key);
                        }
                        PgpCryptoHelper.SetCipherMode(cipher, System.Security.Cryptography.CipherMode.CFB);
                        PgpCryptoHelper.SetPaddingMode(cipher, System.Security.Cryptography.PaddingMode.None);
                        // The first GetKeySize(cipher)/8 bytes are the IV and the rest is
                        // ciphertext, mirroring EncryptSecretData.
                        System.Security.Cryptography.ICryptoTransform decryptor=cipher.CreateDecryptor(key.GetBytes(), StringHelper.CopyRange(this.secretData.GetBytes(), 0, PgpCryptoHelper.GetKeySize(cipher)/8));
                        plain.SetBytes(decryptor.TransformFinalBlock(this.secretData.GetBytes(), PgpCryptoHelper.GetKeySize(cipher)/8, this.secretData.GetLength()-PgpCryptoHelper.GetKeySize(cipher)/8));
                        // The trailer is 20 bytes for usage 254 and 2 bytes otherwise, and plain
                        // is trimmed to drop it. For example, 150 decrypted bytes with usage 254
                        // leave 130 bytes of MPIs.
                        check.Assign(plain.GetBytesFrom(plain.GetLength()-(this.GetExpirationDays()==254?20:2)), this.GetExpirationDays()==254?20:2);
                        plain.SetLength(plain.GetLength()-check.GetLength());
                    }
                    // The trailer length chooses the check. A mismatch gives error 122, the same
                    // code as an empty passphrase, so a wrong passphrase shows up this way.
                    if (check.GetLength()==2) {
                        TextBuffer checksum=new TextBuffer();
                        PgpCryptoHelper.AppendChecksum16(plain.GetBytes(), plain.GetLength(), checksum);
                        if (!check.Equal(checksum.GetBytes(), checksum.GetLength())) {
                            throw new PgpException(122, PgpCryptoHelper.GetErrorDescription(122));
                        }
                    } else {
                        System.Security.Cryptography.HashAlgorithm hash=PgpCryptoHelper.CreateHashAlgorithm(2);
                        PgpCryptoHelper.HashFinalize(hash, plain.GetBytes(), plain.GetLength());
                        TextBuffer digest=new TextBuffer();
                        PgpCryptoHelper.AppendHashDigest(hash, digest);
                        if (!digest.Equal(check.GetBytes(), check.GetLength())) {
                            throw new PgpException(122, PgpCryptoHelper.GetErrorDescription(122));
                        }
                    }
                    // The MPIs are read in the order EncryptSecretData writes them. After a round
                    // trip, prime holds the smaller of the two RSA primes.
                    Packet reader=new Packet();
                    reader.SetBody(plain.GetBytes(), plain.GetLength());
                    switch (this.GetBodyLength()) {
                    case 1:
                    case 2:
                    case 3: {
                        //RSA_PUBLIC_ENCRYPT_OR_SIGN
                        //RSA_PUBLIC_ENCRYPT
                        //RSA_PUBLIC_SIGN
                        this.rsaD.Clear();
                        this.prime.Clear();
                        this.subprime.Clear();
                        this.rsaU.Clear();
                        reader.ReadMpi(this.rsaD);
                        reader.ReadMpi(this.prime);
                        reader.ReadMpi(this.subprime);
                        reader.ReadMpi(this.rsaU);
                        break;
                    }
                    case 16: {
                        //PKA.ELGAMAL_ENCRYPT_OR_SIGN || PKA.ELGAMAL
                        this.privateX.Clear();
                        reader.ReadMpi(this.privateX);
                        break;
                    }
                    case 17: {
                        //PKA.DSA
                        this.privateX.Clear();
                        reader.ReadMpi(this.privateX);
                        break;
                    }
                    case 18:
                    case 19:
                    case 22: {
                        //PKA.ECDSA || PKA.ECDH || PKA.EDDSA
                        this.secretScalar.Clear();
                        reader.ReadMpi(this.secretScalar);
                        break;
                    }
                    default:
                        TextBuffer message=new TextBuffer();
                        message.SetText("Unsupport public-key algorithms: ");
                        message.Add(PgpCryptoHelper.GetPublicKeyAlgorithmName(this.GetBodyLength()));
                        throw new PgpException(109, message.GetText());
                    }
                } catch (System.Exception ex) {
                    // Every failure, including a checksum mismatch or an unknown algorithm, is
                    // rethrown as error 122.
                    throw new PgpException(ex, 122, PgpCryptoHelper.GetErrorDescription(122));
                }
            }
        }
        /// <summary>
        /// Accepts only algorithm ID 1. secretData is laid out as the IV, then each of d, p, q and
        /// u with a plain length prefix and encrypted value bytes, then a 2-byte checksum. The key
        /// is hash ID 1 over the passphrase. Each value is decrypted on its own, and the IV for the
        /// next value is the last IV-length bytes of the previous ciphertext.
        /// </summary>
        private void DecryptV3SecretData(string passphrase) {
            if (this.GetBodyLength()!=1) {
                //ONLY RSA
                throw new PgpException(109, "Version 3 key packet only support RSA public-key algorithm.");
            }
            try {
                System.Security.Cryptography.SymmetricAlgorithm cipher=PgpCryptoHelper.CreateSymmetricAlgorithm(this.GetModulusLength());
                TextBuffer iv=new TextBuffer();
                TextBuffer body=new TextBuffer();
                TextBuffer checksum=new TextBuffer();
                // For example, an 8-byte IV and 300 bytes of secretData put the body at bytes 8 to
                // 297 and the checksum at bytes 298 and 299.
                iv.Assign(this.secretData.GetBytes(), PgpCryptoHelper.GetKeySize(cipher)/8);
                body.Assign(this.secretData.GetBytesFrom(iv.GetLength()), this.secretData.GetLength()-iv.GetLength()-2);
                checksum.Assign(this.secretData.GetBytesFrom(iv.GetLength()+body.GetLength()), 2);
                Packet reader=new Packet();
                reader.SetBody(body.GetBytes(), body.GetLength());
                TextBuffer d=new TextBuffer();
                TextBuffer p=new TextBuffer();
                TextBuffer q=new TextBuffer();
                TextBuffer u=new TextBuffer();
                TextBuffer decrypted=new TextBuffer();
                reader.ReadMpiValue(d, false);
                reader.ReadMpiValue(p, false);
                reader.ReadMpiValue(q, false);
                reader.ReadMpiValue(u, false);
                TextBuffer key=new TextBuffer();
                TextBuffer passphraseBytes=new TextBuffer();
                PgpCryptoHelper.AppendStringBytes(passphraseBytes, passphrase);
                System.Security.Cryptography.HashAlgorithm keyHash=PgpCryptoHelper.CreateHashAlgorithm(1);
                PgpCryptoHelper.HashFinalize(keyHash, passphraseBytes.GetBytes(), passphraseBytes.GetLength());
                PgpCryptoHelper.AppendHashDigest(keyHash, key);
                PgpCryptoHelper.SetCipherMode(cipher, System.Security.Cryptography.CipherMode.CFB);
                PgpCryptoHelper.SetPaddingMode(cipher, System.Security.Cryptography.PaddingMode.None);
                PgpCryptoHelper.SetKeyBytes(cipher, key.GetBytes(), key.GetLength());
                PgpCryptoHelper.SetInitializationVector(cipher, iv.GetBytes(), iv.GetLength());
                System.Security.Cryptography.ICryptoTransform decryptor=null;
                decryptor=cipher.CreateDecryptor();
                decrypted.Clear();
                decrypted.SetBytes(decryptor.TransformFinalBlock(d.GetBytes(), 0, d.GetLength()));
                // The next IV must be taken from d's ciphertext before SetContent replaces d with
                // plaintext. Reversing these two lines would chain from plaintext instead.
                PgpCryptoHelper.SetInitializationVector(cipher, d.GetBytesFrom(d.GetLength()-iv.GetLength()), iv.GetLength());
                d.Assign(decrypted);
                decryptor=cipher.CreateDecryptor();
                decrypted.Clear();
                decrypted.SetBytes(decryptor.TransformFinalBlock(p.GetBytes(), 0, p.GetLength()));
                PgpCryptoHelper.SetInitializationVector(cipher, p.GetBytesFrom(p.GetLength()-iv.GetLength()), iv.GetLength());
                p.Assign(decrypted);
                decryptor=cipher.CreateDecryptor();
                decrypted.Clear();
                decrypted.SetBytes(decryptor.TransformFinalBlock(q.GetBytes(), 0, q.GetLength()));
                PgpCryptoHelper.SetInitializationVector(cipher, q.GetBytesFrom(q.GetLength()-iv.GetLength()), iv.GetLength());
                q.Assign(decrypted);
                decryptor=cipher.CreateDecryptor();
                decrypted.Clear();
                decrypted.SetBytes(decryptor.TransformFinalBlock(u.GetBytes(), 0, u.GetLength()));
                u.Assign(decrypted);
                // The plaintext MPIs are re-encoded because the checksum covers length prefixes
                // plus plaintext values, the same bytes EncryptV3SecretData sums.
                body.Clear();
                Packet.WriteMpi(body, d.GetBytes(), d.GetLength());
                Packet.WriteMpi(body, p.GetBytes(), p.GetLength());
                Packet.WriteMpi(body, q.GetBytes(), q.GetLength());
                Packet.WriteMpi(body, u.GetBytes(), u.GetLength());
                TextBuffer computed=new TextBuffer();
                PgpCryptoHelper.AppendChecksum16(body.GetBytes(), body.GetLength(), computed);
                // On a mismatch the key is still accepted if d's length is not a multiple of 8 and
                // d passes the round trip in IsPrivateExponentValid. p, q and u are then emptied,
                // so HasSecretMaterial stays false afterwards.
                if (!checksum.Equal(computed.GetBytes(), computed.GetLength())) {
                    //Check if really error, some private key length is less than 256.
                    if (d.GetLength()%8!=0&&this.IsPrivateExponentValid(d.GetBytes())) {
                        p.Clear();
                        q.Clear();
                        u.Clear();
                    } else {
                        throw new PgpException(122, PgpCryptoHelper.GetErrorDescription(122));
                    }
                }
                // Fields are assigned only after the check passes, so a failed decryption changes
                // none of them.
                this.prime.Assign(p);
                this.subprime.Assign(q);
                this.rsaU.Assign(u);
                this.rsaD.Assign(d);
            } catch (System.Exception ex) {
                throw new PgpException(ex, 122, PgpCryptoHelper.GetErrorDescription(122));
            }
        }
        /// <summary>
        /// Builds an RSA key from the candidate d, the public exponent from base.ResetBuffer and
        /// the modulus. It encrypts and then decrypts a fixed sample with PKCS#1 and reports
        /// whether the sample comes back unchanged. CryptoException2 gives false; any other
        /// exception reaches the caller.
        /// </summary>
        private bool IsPrivateExponentValid(byte[] privateExponent) {
            try {
                RsaCipher rsa=(RsaCipher)(object)CryptoUtilities.CreateAsymmetricAlgorithm("RSA");
                rsa.ImportKeyParameters(new System.Security.Cryptography.RSAParameters() {
                    D=privateExponent, Exponent=base.ResetBuffer(), Modulus=this.GetModulus()
                });
                TextBuffer sample=new TextBuffer();
                sample.SetText("Hello Kitty");
                byte[] encrypted=rsa.EncryptPkcs1(sample.GetBytes());
                byte[] decrypted=rsa.DecryptPkcs1(encrypted);
                return sample.EqualTo(decrypted);
            } catch (CryptoException2) {
                return false;
            }
        }
        /// <summary>
        /// The inverse of DecryptV3SecretData. It encrypts each of d, p, q and u separately, chains
        /// the IV from the tail of each ciphertext, and writes the IV, then a bit length and
        /// ciphertext per value, then a checksum over the plaintext MPIs.
        /// </summary>
        private void EncryptV3SecretData(string passphrase) {
            if (this.GetBodyLength()!=1) {
                //ONLY RSA
                throw new PgpException(109, "Version 3 key packet only support RSA public-key algorithm.");
            }
            // Sets the usage octet to the symmetric algorithm ID, so ReadBody and WriteBody treat
            // it as an algorithm and not as an S2K marker. This happens before the try, so the
            // usage stays changed even if encryption fails.
            this.SetTag(this.GetModulusLength());
            try {
                TextBuffer key=new TextBuffer();
                TextBuffer passphraseBytes=new TextBuffer();
                PgpCryptoHelper.AppendStringBytes(passphraseBytes, passphrase);
                System.Security.Cryptography.HashAlgorithm keyHash=PgpCryptoHelper.CreateHashAlgorithm(1);
                PgpCryptoHelper.HashFinalize(keyHash, passphraseBytes.GetBytes(), passphraseBytes.GetLength());
                PgpCryptoHelper.AppendHashDigest(keyHash, key);
                TextBuffer iv=new TextBuffer();
                System.Security.Cryptography.SymmetricAlgorithm cipher=PgpCryptoHelper.CreateSymmetricAlgorithm(this.GetModulusLength());
                PgpCryptoHelper.AppendFingerprintAlgorithm(iv, PgpCryptoHelper.GetKeySize(cipher)/8);
                PgpCryptoHelper.SetCipherMode(cipher, System.Security.Cryptography.CipherMode.CFB);
                PgpCryptoHelper.SetPaddingMode(cipher, System.Security.Cryptography.PaddingMode.None);
                PgpCryptoHelper.SetKeyBytes(cipher, key.GetBytes(), key.GetLength());
                PgpCryptoHelper.SetInitializationVector(cipher, iv.GetBytes(), iv.GetLength());
                System.Security.Cryptography.ICryptoTransform encryptor=null;
                TextBuffer encryptedD=new TextBuffer();
                encryptor=cipher.CreateEncryptor();
                encryptedD.SetBytes(encryptor.TransformFinalBlock(this.IsNeedingDecode(), 0, this.ResetBuffer()));
                // The next value's IV is the last IV-length bytes of d's ciphertext, the same
                // chaining that DecryptV3SecretData undoes.
                PgpCryptoHelper.SetInitializationVector(cipher, encryptedD.GetBytesFrom(encryptedD.GetLength()-iv.GetLength()), iv.GetLength());
                TextBuffer encryptedP=new TextBuffer();
                encryptor=cipher.CreateEncryptor();
                encryptedP.SetBytes(encryptor.TransformFinalBlock(base.GetPrime(), 0, this.MarkNeedsDecode()));
                PgpCryptoHelper.SetInitializationVector(cipher, encryptedP.GetBytesFrom(encryptedP.GetLength()-iv.GetLength()), iv.GetLength());
                TextBuffer encryptedQ=new TextBuffer();
                encryptor=cipher.CreateEncryptor();
                encryptedQ.SetBytes(encryptor.TransformFinalBlock(base.GetPosition(), 0, this.GetSubprimeLength()));
                PgpCryptoHelper.SetInitializationVector(cipher, encryptedQ.GetBytesFrom(encryptedQ.GetLength()-iv.GetLength()), iv.GetLength());
                TextBuffer encryptedU=new TextBuffer();
                encryptor=cipher.CreateEncryptor();
                encryptedU.SetBytes(encryptor.TransformFinalBlock(this.GetKeyBits(), 0, this.GetPrime()));
                // secretData is replaced only after all four values are encrypted, so an earlier
                // exception leaves it intact.
                this.secretData.Clear();
                this.secretData.Append(iv.GetBytes(), iv.GetLength());
                // The bit-length prefixes come from the plaintext values, while the bytes that
                // follow are ciphertext.
                Packet.WriteBitLength(this.secretData, this.IsNeedingDecode(), this.ResetBuffer());
                this.secretData.Append(encryptedD.GetBytes(), encryptedD.GetLength());
                Packet.WriteBitLength(this.secretData, base.GetPrime(), this.MarkNeedsDecode());
                this.secretData.Append(encryptedP.GetBytes(), encryptedP.GetLength());
                Packet.WriteBitLength(this.secretData, base.GetPosition(), this.GetSubprimeLength());
                this.secretData.Append(encryptedQ.GetBytes(), encryptedQ.GetLength());
                Packet.WriteBitLength(this.secretData, this.GetKeyBits(), this.GetPrime());
                this.secretData.Append(encryptedU.GetBytes(), encryptedU.GetLength());
                // The checksum covers the plaintext MPI encoding and not the stored ciphertext.
                TextBuffer plain=new TextBuffer();
                Packet.WriteMpi(plain, this.IsNeedingDecode(), this.ResetBuffer());
                Packet.WriteMpi(plain, base.GetPrime(), this.MarkNeedsDecode());
                Packet.WriteMpi(plain, base.GetPosition(), this.GetSubprimeLength());
                Packet.WriteMpi(plain, this.GetKeyBits(), this.GetPrime());
                PgpCryptoHelper.AppendChecksum16(plain.GetBytes(), plain.GetLength(), this.secretData);
                base.MarkNeedsEncode();
            } catch (System.Exception ex) {
                throw new PgpException(ex, 123, PgpCryptoHelper.GetErrorDescription(123));
            }
        }
        /// <summary>
        /// Versions other than 3 and 4 give error 108, whose message includes the version number.
        /// </summary>
        private void ValidateVersion(int version) {
            if (version!=3&&version!=4) {
                TextBuffer message=new TextBuffer();
                message.SetText("Do not support version ");
                message.Append(version);
                message.Add(" secret key or secret-subkey packet");
                throw new PgpException(108, message.GetText());
            }
        }
        /// <summary>
        /// Compares the prime and subprime buffers as positive integers.
        /// </summary>
        private bool IsPrimeLessThanSubprime() {
            BigIntegerValue primeValue=new BigIntegerValue(1, this.prime.GetBytes());
            BigIntegerValue subprimeValue=new BigIntegerValue(1, this.subprime.GetBytes());
            return primeValue.CompareTo(subprimeValue)<0;
        }
        /// <summary>
        /// result receives value⁻¹ mod modulus as bytes. For example, value 3 and modulus 11 give
        /// 4.
        /// </summary>
        private void ComputeCoefficient(TextBuffer value, TextBuffer modulus, TextBuffer result) {
            result.SetBytes(PgpCryptoHelper.ExportPublicKey(new BigIntegerValue(1, value.GetBytes()).ModInverse(new BigIntegerValue(1, modulus.GetBytes()))));
        }
        /// <summary>
        /// After the public fields, records the start offset and writes the header that the usage
        /// calls for: only the usage for 0; the usage, the algorithm and the S2K specifier for 254
        /// and 255; otherwise only the algorithm octet, which ReadBody reads back as both usage and
        /// algorithm. The stored secretData follows unchanged, and if it is empty error 113 is
        /// raised.
        /// </summary>
        protected internal override void WriteBody(TextBuffer buffer) {
            base.WriteBody(buffer);
            this.bodyStart=buffer.GetLength();
            if (this.s2kUsage==0) {
                Packet.WriteOctets(buffer, this.s2kUsage, 1);
            } else if (this.s2kUsage==254||this.s2kUsage==255) {
                Packet.WriteOctets(buffer, this.s2kUsage, 1);
                Packet.WriteOctets(buffer, this.symmetricAlgorithm, 1);
                Packet.WriteField(buffer, this.s2k);
            } else {
                Packet.WriteOctets(buffer, this.symmetricAlgorithm, 1);
            }
            if (this.secretData.GetLength()<=0) {
                throw new PgpException(113, PgpCryptoHelper.GetErrorDescription(113));
            }
            buffer.Append(this.secretData.GetBytes(), this.secretData.GetLength());
        }
        /// <summary>
        /// Mirrors WriteBody. It reads the usage octet, derives the algorithm and S2K fields from
        /// it, and refills secretData through CopyOctets. The plaintext secret buffers are not
        /// touched here.
        /// </summary>
        protected internal override void ReadBody() {
            base.ReadBody();
            this.bodyStart=((Packet)this).GetPosition();
            this.s2kUsage=this.ReadOctets(1);
            if (this.s2kUsage==0) {
                this.symmetricAlgorithm=0;
            } else if (this.s2kUsage==254||this.s2kUsage==255) {
                this.symmetricAlgorithm=this.ReadOctets(1);
                base.ReadField(this.s2k);
            } else {
                // For example, a usage octet of 3 makes the symmetric algorithm 3. No S2K
                // specifier is read, so the key comes from hashing the passphrase.
                this.symmetricAlgorithm=this.s2kUsage;
            }
            this.secretData.Clear();
            this.CopyOctets(this.secretData, -1);
        }
        /// <summary>
        /// base.ToString fills textBuffer with the public part, and the secret fields are appended
        /// after it.
        /// </summary>
        public override string ToString() {
            base.ToString();
            this.textBuffer.Add("\r\n\tS2K Usage: ");
            this.textBuffer.Append(this.GetExpirationDays());
            this.textBuffer.Add("\r\n\tSecret-Key Encryption: ");
            if (this.GetExpirationDays()==0) {
                this.textBuffer.Add("Unencrypted");
            } else if (this.GetExpirationDays()==0xFE||this.GetExpirationDays()==0xFF) {
                this.textBuffer.Add("\r\n\t\tSymmetric Alg: ");
                this.textBuffer.Add(PgpCryptoHelper.GetSymmetricAlgorithmName(this.GetModulusLength()));
                this.textBuffer.Add("\r\n\t\tS2K: ");
                this.textBuffer.Add(this.s2k.ToString());
            } else {
                this.textBuffer.Add("\r\n\t\tSymmetric Alg: ");
                this.textBuffer.Add(PgpCryptoHelper.GetSymmetricAlgorithmName(this.GetModulusLength()));
            }
            // The secret values are printed in hex when d, x or the EC secret is non-empty (u is
            // not checked here). Otherwise only the length of secretData is printed.
            if (this.ResetBuffer()>0||this.IsSubpacket()>0||this.IsDirty()>0) {
                //Unencrypted Data
                switch (this.GetBodyLength()) {
                case 1: //RSA_PUBLIC_ENCRYPT_OR_SIGN
                case 2: //RSA_PUBLIC_ENCRYPT
                case 3: //RSA_PUBLIC_SIGN
                {
                    this.textBuffer.Add("\r\n\td: ");
                    PgpCryptoHelper.AppendHexEncoded(this.IsNeedingDecode(), this.ResetBuffer(), this.textBuffer);
                    this.textBuffer.Add("\r\n\tp: ");
                    PgpCryptoHelper.AppendHexEncoded(base.GetPrime(), this.MarkNeedsDecode(), this.textBuffer);
                    this.textBuffer.Add("\r\n\tq: ");
                    PgpCryptoHelper.AppendHexEncoded(base.GetPosition(), this.GetSubprimeLength(), this.textBuffer);
                    this.textBuffer.Add("\r\n\tu: ");
                    PgpCryptoHelper.AppendHexEncoded(this.GetKeyBits(), this.GetPrime(), this.textBuffer);
                    break;
                }
                case 16: //PKA.ELGAMAL_ENCRYPT_OR_SIGN || PKA.ELGAMAL
                case 17: //PKA.DSA
                {
                    this.textBuffer.Add("\r\n\tx: ");
                    PgpCryptoHelper.AppendHexEncoded(this.MarkNeedsEncode(), this.IsSubpacket(), this.textBuffer);
                    break;
                }
                case 0x12: //PKA.ECDSA
                case 0x13: //PKA.ECDH
                case 0x16: //PKA.EDDSA
                {
                    this.textBuffer.Add("\r\n\tsk: ");
                    PgpCryptoHelper.AppendHexEncoded(this.GetSecretScalar(), this.IsDirty(), this.textBuffer);
                    break;
                }
                default: {
                    this.textBuffer.Add("\r\n\tUnsupported public-key algorithm!!!");
                    break;
                }
                }
            } else {
                //Encrypted Data
                this.textBuffer.Add("\r\n\t[Encrypted Data] len: ");
                this.textBuffer.Append(this.secretData.GetLength());
            }
            return this.textBuffer.GetText();
        }
    }
}
