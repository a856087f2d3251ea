/*
 * Models a signature packet in either the version 3 or the version 4 layout, and both creates and
 * checks signatures over it. Version 4 keeps most attributes in two subpacket lists: a hashed list
 * that the digest covers and an unhashed list that it does not. Version 3 keeps creation time and
 * issuer key id as fixed fields, and several subpacket getters return defaults for it. The sign
 * and verify methods build a digest through ComputeDocumentHash or ComputeCertificationHash.
 * SignHash then stores the leading digest bytes and the signature parts, while VerifyHash compares
 * against them. xA writes the packet, QA parses it, and ReadSubpackets, WriteSubpackets and
 * CreateSubpacket handle the subpacket areas.
 */
namespace talvoria
{
    internal sealed class RNl : RNT
    {
        private int version;

        private int signatureType;

        private int publicKeyAlgorithm;

        private int hashAlgorithm;

        private long creationTime;

        /// <summary>
        /// Byte count of output right after the hashed subpacket area. It is assigned only in xA
        /// and QA, and the digest methods hash that many bytes of base.Y().
        /// </summary>
        private int hashedLength;

        /// <summary>
        /// Subpackets the digest covers in version 4. Anything added here after signing changes
        /// what a later verification hashes.
        /// </summary>
        private RCi hashedSubpackets = new RCi();

        /// <summary>
        /// Subpackets outside the digest. T and a add here, so the issuer key id and the type-32
        /// data can be set after the digest is computed.
        /// </summary>
        private RCi unhashedSubpackets = new RCi();

        /// <summary>
        /// Two digest bytes stored by SignHash. VerifyHash compares them before running the full
        /// signature check.
        /// </summary>
        private RBx hashLeft16 = new RBx();

        /// <summary>
        /// SignHash splits the signature between this buffer and signedData2 for algorithms 17, 19
        /// and 22, and uses only this buffer for any other algorithm.
        /// </summary>
        private RBx signedData1 = new RBx();

        private RBx signedData2 = new RBx();

        /// <summary>
        /// Fixed field of the version 3 layout; T writes it together with the issuer subpacket, so
        /// both stay in step.
        /// </summary>
        private RBx issuerKeyId = new RBx();

        public RNl()
        {
            // Like RNA.q, passes its tag, 2, to U.
            this.U(2);
            this.version = 4;
            this.signatureType = 0;
            this.publicKeyAlgorithm = 1;
            this.hashAlgorithm = 2;
            this.hashedLength = 0;
            // Only the version 3 layout uses this field; version 4 takes the creation time from
            // subpacket 2.
            this.creationTime = RwY.U();
        }

        public int L()
        {
            this.D();
            return this.version;
        }

        public void v(int value)
        {
            if (this.version != value)
            {
                // Rejects anything but 3 or 4 before the field changes, so a failed call leaves
                // the old version in place.
                this.CheckVersion(value);
                this.version = value;
                if (this.version <= 3)
                {
                    // Changing to 3 also calls base.T(false); changing to 4 calls nothing in its
                    // place.
                    base.T(false);
                }

                base.n();
            }
        }

        public int s()
        {
            this.D();
            return this.signatureType;
        }

        public void e(int value)
        {
            if (this.signatureType != value)
            {
                this.signatureType = value;
                base.n();
            }
        }

        public int B()
        {
            this.D();
            return this.publicKeyAlgorithm;
        }

        public void w(int value)
        {
            if (this.publicKeyAlgorithm != value)
            {
                this.publicKeyAlgorithm = value;
                base.n();
            }
        }

        public int T()
        {
            this.D();
            return this.hashAlgorithm;
        }

        public void c(int value)
        {
            if (this.hashAlgorithm != value)
            {
                this.hashAlgorithm = value;
                base.n();
            }
        }

        /// <summary>
        /// Returns the live list, so adding to it changes the bytes that version 4 signing and
        /// verification hash.
        /// </summary>
        public RCi n()
        {
            this.D();
            return this.hashedSubpackets;
        }

        public RCi R()
        {
            this.D();
            return this.unhashedSubpackets;
        }

        public byte[] e()
        {
            this.D();
            return this.hashLeft16.X();
        }

        public int M()
        {
            this.D();
            return this.hashLeft16.n();
        }

        public void K(byte[] data, int length)
        {
            this.hashLeft16.K(data, length);
            base.n();
        }

        public byte[] c()
        {
            this.D();
            return this.signedData1.X();
        }

        public int K()
        {
            this.D();
            return this.signedData1.n();
        }

        public byte[] Y()
        {
            this.D();
            return this.signedData2.X();
        }

        public int z()
        {
            this.D();
            return this.signedData2.n();
        }

        public int sL()
        {
            this.D();
            // The result of base.Y() is discarded; hashedLength itself is set only by xA or QA.
            base.Y();
            return this.hashedLength;
        }

        /// <summary>
        /// Each call appends a new creation subpacket without looking for an existing one.
        /// FindSubpacket returns the first match, so sB keeps seeing the earlier entry.
        /// </summary>
        public void D(int certificationType)
        {
            RwR creation = (RwR)CreateSubpacket(2, false);
            creation.B(RwY.U());
            this.hashedSubpackets.Add(creation);
            // Signature types 16 through 19 also get preference, features and key-server
            // subpackets; other types get only the creation time.
            if (certificationType <= 19 && certificationType >= 16)
            {
                RNz symmetricPreferences = (RNz)CreateSubpacket(11, false);
                symmetricPreferences.f(RwY.e(), RwY.v());
                this.hashedSubpackets.Add(symmetricPreferences);
                Rws hashPreferences = (Rws)CreateSubpacket(21, false);
                hashPreferences.f(RwY.D(), RwY.a());
                this.hashedSubpackets.Add(hashPreferences);
                Rwi compressionPreferences = (Rwi)CreateSubpacket(22, false);
                compressionPreferences.f(RwY.M(), RwY.T());
                this.hashedSubpackets.Add(compressionPreferences);
                Rwl features = (Rwl)CreateSubpacket(30, false);
                byte[] flags = new byte[1];
                // The same one-byte array is used for both flag subpackets: first 1 for type 30,
                // then 128 for type 23.
                flags[0] = 1;
                features.f(flags, 1);
                this.hashedSubpackets.Add(features);
                Rww keyServerPreferences = (Rww)CreateSubpacket(23, false);
                flags[0] = 128;
                keyServerPreferences.f(flags, 1);
                this.hashedSubpackets.Add(keyServerPreferences);
            }
        }

        /// <summary>
        /// Only this packet's fields are appended to hash before it is finished, so the hash object
        /// must already hold the signed content.
        /// </summary>
        public bool s(RNO key, System.Security.Cryptography.HashAlgorithm hash)
        {
            RBx digest = new RBx();
            this.ComputeDocumentHash(hash, digest);
            return this.VerifyHash(key, digest.X(), digest.n());
        }

        /// <summary>
        /// The same key is both hashed as the certified key and used to check the signature.
        /// </summary>
        public bool e(RNO key, RNT target)
        {
            RBx digest = new RBx();
            this.ComputeCertificationHash(key, target, digest);
            return this.VerifyHash(key, digest.X(), digest.n());
        }

        /// <summary>
        /// The digest is built over signedKey, but the signature is checked with verifyingKey, so
        /// the two keys can differ.
        /// </summary>
        public bool L(RNO verifyingKey, RNO signedKey, RNT target)
        {
            RBx digest = new RBx();
            this.ComputeCertificationHash(signedKey, target, digest);
            return this.VerifyHash(verifyingKey, digest.X(), digest.n());
        }

        public void L(RNU secretKey, string passphrase, bool useVersion3, System.Security.Cryptography.HashAlgorithm hash)
        {
            RBx digest = new RBx();
            // The version is set before hashing because both hash methods branch on it.
            if (useVersion3)
            {
                this.v(3);
            }
            else
            {
                // Otherwise the signature takes its version from secretKey.L().
                this.v(secretKey.L());
            }

            this.ComputeDocumentHash(hash, digest);
            this.SignHash(secretKey, passphrase, digest.X(), digest.n());
        }

        public void M(RNU secretKey, string passphrase, RNT target)
        {
            RBx digest = new RBx();
            this.v(secretKey.L());
            // secretKey is used both as the hashed key and as the signer.
            this.ComputeCertificationHash(secretKey, target, digest);
            this.SignHash(secretKey, passphrase, digest.X(), digest.n());
        }

        public void h(RNU secretKey, RNO signedKey, string passphrase, RNT target)
        {
            RBx digest = new RBx();
            // signedKey goes into the digest, while secretKey only produces the signature.
            this.v(secretKey.L());
            this.ComputeCertificationHash(signedKey, target, digest);
            this.SignHash(secretKey, passphrase, digest.X(), digest.n());
        }

        public byte[] ss()
        {
            if (this.L() == 3)
            {
                return this.issuerKeyId.X();
            }

            RwN issuer = (RwN)this.FindSubpacket(16);
            if (issuer != null)
            {
                return issuer.n();
            }

            // Falls back to RHC.V when neither area holds subpacket 16.
            return RHC.V;
        }

        public void T(byte[] keyId, int length)
        {
            RwN existing = (RwN)this.FindSubpacket(16);
            if (existing == null)
            {
                RwN created = (RwN)CreateSubpacket(16, false);
                created.D(keyId, length);
                // A new issuer subpacket goes into the unhashed area, so adding it after hashing
                // leaves the digest intact. An existing one is updated in whichever area
                // FindSubpacket found it.
                this.R().Add(created);
            }
            else
            {
                existing.D(keyId, length);
            }

            // Also stored in the fixed field that the version 3 layout writes.
            this.issuerKeyId.K(keyId, length);
            base.n();
        }

        public void B(byte[] fingerprint, int length)
        {
            RNC existing = (RNC)this.FindSubpacket(33);
            if (existing == null)
            {
                RNC created = (RNC)CreateSubpacket(33, false);
                // Records the signature's current version, so any change through v should come
                // before this call.
                created.a(this.L());
                created.T(fingerprint, length);
                // Added to the hashed area, so for version 4 this must run before signing.
                this.n().Add(created);
            }
            else
            {
                existing.a(this.L());
                existing.T(fingerprint, length);
            }

            base.n();
        }

        public void a(byte[] data, int length)
        {
            Rwf existing = (Rwf)this.FindSubpacket(32);
            if (existing == null)
            {
                Rwf created = (Rwf)CreateSubpacket(32, false);
                created.f(data, length);
                // Goes into the unhashed area when new, like the issuer subpacket.
                this.R().Add(created);
            }
            else
            {
                existing.f(data, length);
            }

            base.n();
        }

        public long sB()
        {
            if (this.L() == 3)
            {
                return this.creationTime;
            }

            RwR creation = (RwR)this.FindSubpacket(2);
            if (creation != null)
            {
                return creation.p();
            }

            // Returns 0 when a version 4 signature has no creation subpacket.
            return 0L;
        }

        public uint sF()
        {
            if (this.L() == 3)
            {
                return 0u;
            }

            RwV expiration = (RwV)this.FindSubpacket(9);
            if (expiration != null)
            {
                return expiration.e();
            }

            return 0u;
        }

        public void R(uint seconds)
        {
            RwV existing = (RwV)this.FindSubpacket(9);
            // A zero never creates a subpacket, since absence already reads as 0 in sF; an
            // existing subpacket is set even to 0.
            if (existing == null && seconds != 0u)
            {
                RwV created = (RwV)CreateSubpacket(9, false);
                created.s(seconds);
                this.n().Add(created);
            }
            else if (existing != null)
            {
                existing.s(seconds);
            }

            base.n();
        }

        public bool sT()
        {
            // True only for version 4 with a key-flags subpacket in either area; whenever this is
            // false, sV returns 15.
            return this.L() != 3 && this.FindSubpacket(27) != null;
        }

        public int sV()
        {
            if (this.L() == 3)
            {
                // Returns 15, the four low bits set, when there is no key-flags data to read.
                return 15;
            }

            RwU keyFlags = (RwU)this.FindSubpacket(27);
            if (keyFlags == null)
            {
                return 15;
            }

            // Only the first byte of the flags data is returned, masked to 0–255.
            return keyFlags.c()[0] & 255;
        }

        public int su()
        {
            // Unlike its neighbours, this does not check the version; it returns 0 when there is
            // no features subpacket.
            Rwl features = (Rwl)this.FindSubpacket(30);
            if (features == null)
            {
                return 0;
            }

            return features.c()[0] & 255;
        }

        public void o(int flags)
        {
            byte[] data = new byte[1];
            // Keeps only the low 8 bits, so 0x1FF is stored as 0xFF.
            data[0] = (byte)(flags & 255);
            RwU existing = (RwU)this.FindSubpacket(27);
            if (existing == null)
            {
                RwU created = (RwU)CreateSubpacket(27, false);
                created.f(data, 1);
                this.n().Add(created);
            }
            else
            {
                existing.f(data, 1);
            }

            base.n();
        }

        public byte[] sn()
        {
            if (this.L() == 3)
            {
                return RHC.V;
            }

            RNj revocationKey = (RNj)this.FindSubpacket(12);
            if (revocationKey != null)
            {
                return revocationKey.I();
            }

            // Falls back to RHC.V for version 4 when there is no revocation-key subpacket.
            return RHC.V;
        }

        public void J(byte[] fingerprint, int length)
        {
            RNj existing = (RNj)this.FindSubpacket(12);
            if (existing == null)
            {
                RNj created = (RNj)CreateSubpacket(12, false);
                created.v(fingerprint, length);
                this.n().Add(created);
            }
            else
            {
                existing.v(fingerprint, length);
            }

            base.n();
        }

        public bool sR()
        {
            if (this.L() == 3)
            {
                return false;
            }

            RNj revocationKey = (RNj)this.FindSubpacket(12);
            // False for version 3, or when there is no revocation-key subpacket.
            return revocationKey != null && revocationKey.X();
        }

        public void M(bool sensitive)
        {
            RNj existing = (RNj)this.FindSubpacket(12);
            if (existing == null)
            {
                RNj created = (RNj)CreateSubpacket(12, false);
                // On a new subpacket only the class byte is set; its algorithm stays 0 until set
                // separately.
                created.I(sensitive);
                this.n().Add(created);
            }
            else
            {
                existing.I(sensitive);
            }

            base.n();
        }

        public bool se()
        {
            if (this.L() == 3)
            {
                return true;
            }

            Rwk revocable = (Rwk)this.FindSubpacket(7);
            // A missing subpacket 7 reads as revocable, just as version 3 always does.
            return revocable == null || revocable.X();
        }

        public void J(bool revocable)
        {
            Rwk existing = (Rwk)this.FindSubpacket(7);
            if (existing == null)
            {
                // Creates the subpacket only for false, because absence already reads as revocable
                // in se.
                if (!revocable)
                {
                    Rwk created = (Rwk)CreateSubpacket(7, false);
                    created.J(revocable);
                    this.n().Add(created);
                }
            }
            else
            {
                existing.J(revocable);
            }

            base.n();
        }

        public int sM()
        {
            if (this.L() == 3)
            {
                // Returns 0 for version 3 or when there is no reason subpacket; sd returns "" in
                // the same cases.
                return 0;
            }

            RNH reason = (RNH)this.FindSubpacket(29);
            if (reason != null)
            {
                return reason.a();
            }

            return 0;
        }

        public void z(int code)
        {
            RNH existing = (RNH)this.FindSubpacket(29);
            if (existing == null)
            {
                RNH created = (RNH)CreateSubpacket(29, false);
                created.a(code);
                this.n().Add(created);
            }
            else
            {
                existing.a(code);
            }

            base.n();
        }

        public string sd()
        {
            if (this.L() == 3)
            {
                return "";
            }

            RNH reason = (RNH)this.FindSubpacket(29);
            if (reason != null)
            {
                return reason.e();
            }

            return "";
        }

        public void uv(string reason)
        {
            RNH existing = (RNH)this.FindSubpacket(29);
            if (existing == null)
            {
                RNH created = (RNH)CreateSubpacket(29, false);
                created.I(reason);
                this.n().Add(created);
            }
            else
            {
                existing.I(reason);
            }

            base.n();
        }

        public void ue(RBx output)
        {
            if (this.L() == 3)
            {
                // Version 3 and a missing subpacket 11 both fall back to the fixed 8-byte list
                // RfY.T.
                output.J(RfY.T, 8);
                return;
            }

            RNz preferences = (RNz)this.FindSubpacket(11);
            if (preferences == null)
            {
                output.J(RfY.T, 8);
                return;
            }

            output.J(preferences.c(), preferences.h());
        }

        public void uw(RBx output)
        {
            if (this.L() == 3)
            {
                // The fallback here is the 7-byte list RfY.U.
                output.J(RfY.U, 7);
                return;
            }

            Rws preferences = (Rws)this.FindSubpacket(21);
            if (preferences == null)
            {
                output.J(RfY.U, 7);
                return;
            }

            output.J(preferences.c(), preferences.h());
        }

        public void uc(RBx output)
        {
            if (this.L() == 3)
            {
                // The fallback here is the 4-byte list RfY.jfq.
                output.J(RfY.jfq, 4);
                return;
            }

            Rwi preferences = (Rwi)this.FindSubpacket(22);
            if (preferences == null)
            {
                output.J(RfY.jfq, 4);
                return;
            }

            output.J(preferences.c(), preferences.h());
        }

        private void CheckVersion(int versionToCheck)
        {
            if (versionToCheck != 3 && versionToCheck != 4)
            {
                RBx message = new RBx();
                message.q("Do not support version ");
                message.o(versionToCheck);
                message.f("  signature packet");
                throw new RBi(108, message.f());
            }
        }

        /// <summary>
        /// Searches the hashed area first, so a hashed subpacket takes precedence over an unhashed
        /// one of the same type. Returns null when neither area has it.
        /// </summary>
        private RNT FindSubpacket(int type)
        {
            RCi subpackets = this.n();
            for (int index = 0; index < subpackets.T(); index++)
            {
                RNT subpacket = (RNT)subpackets.s(index);
                if (subpacket.K() == type)
                {
                    return subpacket;
                }
            }

            subpackets = this.R();
            for (int index = 0; index < subpackets.T(); index++)
            {
                RNT subpacket = (RNT)subpackets.s(index);
                if (subpacket.K() == type)
                {
                    return subpacket;
                }
            }

            return null;
        }

        private bool VerifyHash(RNO key, byte[] digest, int length)
        {
            this.CheckVersion(this.L());
            // Rejects without calling RwY.D when the digest is shorter than two bytes or the
            // stored prefix is not exactly two bytes long.
            if (length < 2 || this.M() != 2)
            {
                return false;
            }

            // Quick rejection: both leading digest bytes must match the stored prefix before the
            // full signature check runs.
            if (digest[0] != this.e()[0] || digest[1] != this.e()[1])
            {
                return false;
            }

            // The hash algorithm is passed as the name from RwY.wu, not as its numeric id.
            return RwY.D(key.sM(), this.c(), this.K(), this.Y(), this.z(), digest, length, RwY.wu(this.T()));
        }

        private void SignHash(RNU secretKey, string passphrase, byte[] digest, int length)
        {
            this.CheckVersion(this.L());
            // Stored before the private key is unlocked, so the prefix is already replaced if
            // g(passphrase) throws.
            this.K(digest, 2);
            RBx keyIdBuffer;
            try
            {
                // A YV thrown while unlocking or signing is rethrown as RBi 120.
                object privateKey = secretKey.g(passphrase);
                int algorithm = this.B();
                RBx signature = new RBx();
                RwY.T(privateKey, digest, length, RwY.wu(this.T()), signature);
                switch (algorithm)
                {
                    case 17:
                    case 19:
                    case 22:
                    {
                        // Two-part signatures are split at half the length: 64 bytes give 32 and
                        // 32, and 65 bytes give 32 to signedData1 and 33, taken from AM(half), to
                        // signedData2.
                        int half = signature.n() / 2;
                        this.signedData1.K(signature.X(), half);
                        this.signedData2.K(signature.AM(half), signature.n() - half);
                        break;
                    }

                    default:
                        this.signedData1.K(signature.X(), signature.n());
                        this.signedData2.w();
                        break;
                }
            }
            catch (YV ex)
            {
                throw new RBi(ex, 120, RwY.It(120));
            }

            // Reached only after signing succeeds. The key id goes through T into the unhashed
            // area and the version 3 field, neither of which affects the digest.
            keyIdBuffer = new RBx();
            secretKey.D(keyIdBuffer);
            this.T(keyIdBuffer.X(), keyIdBuffer.n());
        }

        private void ComputeDocumentHash(System.Security.Cryptography.HashAlgorithm hash, RBx digest)
        {
            if (hash == null)
            {
                throw new RBi(508, "hash is null, should not happen!");
            }

            this.CheckVersion(this.L());
            byte[] trailer = new byte[2];
            try
            {
                RBx buffer = new RBx();
                // Version 4 hashes the first hashedLength bytes of base.Y(), then 0x04 0xFF, then
                // hashedLength as a 4-byte field. With a hashedLength of 30, that means bytes 0 to
                // 29, then 04 FF, then 30.
                if (this.L() == 4)
                {
                    trailer[0] = 4;
                    trailer[1] = 255;
                    RwY.s(hash, base.Y(), 0, this.sL());
                    RwY.D(hash, trailer, 2);
                    RNT.f(buffer, this.sL(), 4);
                }
                else if (this.L() == 3)
                {
                    // Version 3 appends only the signature type byte and the creation time.
                    RNT.f(buffer, this.s(), 1);
                    RNT.g(buffer, this.sB());
                }

                RwY.B(hash, buffer.X(), buffer.n());
                RwY.J(hash, digest);
            }
            catch (YV ex)
            {
                // Any YV raised while hashing is rethrown wrapped in RBi.
                throw new RBi(ex);
            }
        }

        private void ComputeCertificationHash(RNO key, RNT target, RBx digest)
        {
            this.CheckVersion(this.L());
            RNT subject = target;
            RBx buffer = new RBx();
            try
            {
                int[] allowedTypes = new int[5];
                byte[] header = new byte[2];
                // Unlike ComputeDocumentHash, this builds its own hash object from the packet's
                // hash algorithm id, so nothing from the caller is mixed in.
                System.Security.Cryptography.HashAlgorithm hash = RwY.e(this.T());
                // Every subject except tag 11 first hashes the key as 0x99, then its length Qy()
                // in 2 bytes, then its first Qy() body bytes.
                if (subject.K() != 11)
                {
                    header[0] = 153;
                    RwY.D(hash, header, 1);
                    buffer.w();
                    RNT.f(buffer, key.Qy(), 2);
                    RwY.D(hash, buffer.X(), buffer.n());
                    RwY.D(hash, ((RNT)key).Y(), key.Qy());
                }

                // Tag 13 allows signature types 16 to 19. Version 4 puts 0xB4 and a 4-byte length
                // before the subject bytes, while version 3 hashes the subject bytes alone.
                if (subject.K() == 13)
                {
                    allowedTypes[0] = 16;
                    allowedTypes[1] = 17;
                    allowedTypes[2] = 18;
                    allowedTypes[3] = 19;
                    header[0] = 180;
                    this.CheckSignatureType(allowedTypes, 4);
                    if (this.L() == 4)
                    {
                        RwY.D(hash, header, 1);
                        buffer.w();
                        RNT.f(buffer, subject.g(), 4);
                        RwY.D(hash, buffer.X(), buffer.n());
                    }

                    RwY.D(hash, subject.Y(), subject.g());
                }
                else if (subject.K() == 6 || subject.K() == 14 || subject.K() == 5 || subject.K() == 7)
                {
                    // Tags 6, 14, 5 and 7 allow types 24, 25, 40, 32 and 31. Only 24, 25 and 40
                    // also hash the subject, framed like the key with 0x99 and a 2-byte length, so
                    // 31 and 32 cover the key alone.
                    allowedTypes[0] = 24;
                    allowedTypes[1] = 25;
                    allowedTypes[2] = 40;
                    allowedTypes[3] = 32;
                    allowedTypes[4] = 31;
                    this.CheckSignatureType(allowedTypes, 5);
                    if (this.s() == 24 || this.s() == 25 || this.s() == 40)
                    {
                        header[0] = 153;
                        RNO subkey = (RNO)subject;
                        RwY.D(hash, header, 1);
                        buffer.w();
                        RNT.f(buffer, subkey.Qy(), 2);
                        RwY.D(hash, buffer.X(), buffer.n());
                        RwY.D(hash, ((RNT)subkey).Y(), subkey.Qy());
                    }
                }
                else
                {
                    // Any tag other than 11 that reaches this branch is rejected with RBi 112.
                    if (subject.K() != 11)
                    {
                        throw new RBi(112, "Unsupported signature type.");
                    }

                    allowedTypes[0] = 0;
                    allowedTypes[1] = 1;
                    RNR literalData = (RNR)subject;
                    this.CheckSignatureType(allowedTypes, 2);
                    // Tag 11 allows types 0 and 1 and hashes only the subject's f() bytes, with no
                    // key prefix.
                    RwY.D(hash, literalData.f(), literalData.w());
                }

                // Uses the same trailer as ComputeDocumentHash, based on the same hashedLength.
                if (this.L() == 4)
                {
                    header[0] = 4;
                    header[1] = 255;
                    RwY.D(hash, base.Y(), this.sL());
                    RwY.D(hash, header, 2);
                    buffer.w();
                    RNT.f(buffer, this.sL(), 4);
                }
                else if (this.L() == 3)
                {
                    buffer.w();
                    RNT.f(buffer, this.s(), 1);
                    RNT.g(buffer, this.sB());
                }

                RwY.B(hash, buffer.X(), buffer.n());
                RwY.J(hash, digest);
            }
            catch (YV ex)
            {
                throw new RBi(ex);
            }
        }

        private void CheckSignatureType(int[] allowedTypes, int count)
        {
            if (allowedTypes != null)
            {
                for (int index = 0; index < count; index++)
                {
                    if (this.s() == allowedTypes[index])
                    {
                        return;
                    }
                }
            }

            // Reached when none of the first count entries match, or when the array is null.
            throw new RBi(111, "Unexpected signature type.");
        }

        protected internal override void xA(RBx output)
        {
            // Throws before writing anything when the version is not 3 or 4.
            this.CheckVersion(this.version);
            RNT.f(output, this.version, 1);
            if (this.version == 3)
            {
                // Version 3 writes a 5 here, and QA rejects any other value in this position.
                RNT.f(output, 5, 1);
            }

            RNT.f(output, this.signatureType, 1);
            if (this.version == 3)
            {
                RNT.g(output, this.creationTime);
                RNT.I(output, this.issuerKeyId.X(), this.issuerKeyId.n());
            }

            RNT.f(output, this.publicKeyAlgorithm, 1);
            RNT.f(output, this.hashAlgorithm, 1);
            if (this.version == 4)
            {
                WriteSubpackets(output, this.hashedSubpackets);
                // Taken right after the hashed area, so it counts every byte in output up to that
                // point.
                this.hashedLength = output.n();
                WriteSubpackets(output, this.unhashedSubpackets);
            }

            output.J(this.hashLeft16.X(), this.hashLeft16.n());
            // An empty signature part is left out completely instead of being written with zero
            // length.
            if (this.signedData1.n() > 0)
            {
                RNT.o(output, this.signedData1.X(), this.signedData1.n());
            }

            if (this.signedData2.n() > 0)
            {
                RNT.o(output, this.signedData2.X(), this.signedData2.n());
            }
        }

        protected internal override void QA()
        {
            this.version = p(1);
            this.CheckVersion(this.version);
            // The version is checked before any other field is read, so only the 3 and 4 layouts
            // are parsed.
            if (this.version == 3 && p(1) != 5)
            {
                throw new RBi(105, "Unexpected data.");
            }

            this.signatureType = p(1);
            if (this.version == 3)
            {
                this.creationTime = this.YU();
                this.issuerKeyId.w();
                this.q(this.issuerKeyId);
            }

            this.publicKeyAlgorithm = p(1);
            this.hashAlgorithm = p(1);
            if (this.version == 4)
            {
                this.hashedSubpackets.Clear();
                this.ReadSubpackets(this.hashedSubpackets);
                // On read, Yt() supplies the hashed span that output.n() supplies on write.
                this.hashedLength = this.Yt();
                this.unhashedSubpackets.Clear();
                this.ReadSubpackets(this.unhashedSubpackets);
            }

            this.hashLeft16.w();
            this.D(this.hashLeft16, 2);
            this.signedData1.w();
            // Each part is read only while Ym() reports true, so a packet may end right after the
            // two prefix bytes.
            if (this.Ym())
            {
                this.s(this.signedData1);
            }

            this.signedData2.w();
            if (this.Ym())
            {
                this.s(this.signedData2);
            }
        }

        private void ReadSubpackets(RCi subpackets)
        {
            this.h(2);
            // Reads the 2-byte total size of the area; 0 skips the loop, leaving the list empty.
            int totalLength = this.p(2);
            if (totalLength > 0)
            {
                this.h(totalLength);
                // end marks where this area stops, and every subpacket, including its length
                // bytes, must fit before it.
                int end = this.jgt + totalLength;
                while (this.jgt < end)
                {
                    int length = base.Y()[this.jgt++] & 255;
                    // A first byte from 192 to 223 starts a two-byte length; 224 to 254 are taken
                    // as plain one-byte lengths here, like 0 to 191.
                    if (length >= 192 && length <= 223)
                    {
                        if (this.jgt >= end)
                        {
                            throw new RBi(105, "Unexpected data.");
                        }

                        // Subtraction binds tighter than the shift: bytes 0xC5 0x10 give ((197 -
                        // 192) << 8) + 16 + 192 = 1488.
                        length = ((length - 192 << 8) + (base.Y()[this.jgt++] & 255)) + 192;
                    }
                    else if (length == 255)
                    {
                        if (end - this.jgt < 4)
                        {
                            throw new RBi(105, "Unexpected data.");
                        }

                        // A first byte of 255 introduces a 4-byte length, read by RwY.No.
                        length = RwY.No(base.Y(), this.jgt, 4);
                        this.jgt = this.jgt + 4;
                    }

                    // The length includes the type byte, so 0 is rejected, and it may not run past
                    // end.
                    if (length < 1 || length > end - this.jgt)
                    {
                        throw new RBi(105, "Unexpected data.");
                    }

                    byte typeByte = base.Y()[this.jgt++];
                    // The low 7 bits select the class, and RwY.IP(typeByte, 7) supplies the
                    // critical argument.
                    RNT subpacket = CreateSubpacket(typeByte & 127, RwY.IP(typeByte, 7));
                    // Removes the type byte from the count, leaving the body length.
                    length--;
                    subpacket.I(RHz.D(base.Y(), this.jgt, length), length);
                    this.jgt = this.jgt + length;
                    subpackets.Add(subpacket);
                }
            }
        }

        private static void WriteSubpackets(RBx output, RCi subpackets)
        {
            RBx encoded = new RBx();
            RBx body = new RBx();
            for (int index = 0; subpackets != null && index < subpackets.T(); index++)
            {
                RNT subpacket = (RNT)subpackets.s(index);
                // Each subpacket must report B() as true, or RBi 106 aborts writing the whole
                // area.
                if (!subpacket.B())
                {
                    throw new RBi(106, RwY.It(106));
                }

                body.K(subpacket.Y(), subpacket.g());
                // The +1 counts the type byte written after the length.
                int length = body.n() + 1;
                byte type;
                // Lengths above 8383 use 255 plus a 4-byte value. 8383 is the largest two-byte
                // length: its rest of 8191 gives the bytes 223 and 255.
                if (length > 8383)
                {
                    encoded.Y(255);
                    RwY.NB(encoded, length, 4);
                }
                else if (length >= 192)
                {
                    // A length of 300 gives a rest of 108 and the bytes 192 and 108, which
                    // ReadSubpackets turns back into 300.
                    int rest = length - 192;
                    encoded.Y((byte)((rest >> 8) + 192));
                    encoded.Y((byte)(rest & 255));
                }
                else
                {
                    encoded.Y((byte)(length & 255));
                }

                type = (byte)(((int)subpacket.K()) & 255);
                // When s() holds, the top bit is set, the counterpart of ReadSubpackets masking
                // the type with 127.
                if (subpacket.s())
                {
                    type |= 128;
                }

                encoded.Y(type);
                encoded.J(body.X(), body.n());
            }

            // The area starts with its 2-byte total, which is what ReadSubpackets reads first.
            RNT.f(output, encoded.n(), 2);
            output.J(encoded.X(), encoded.n());
        }

        /// <summary>
        /// Maps a type number to its subpacket class. The critical argument reaches only the RNT
        /// fallback; the mapped classes shown here set their own tags in their constructors,
        /// passing false.
        /// </summary>
        private static RNT CreateSubpacket(int type, bool critical)
        {
            RNT subpacket = null;
            switch (type)
            {
                case 2:
                    subpacket = new RwR();
                    break;
                case 3:
                    subpacket = new RwG();
                    break;
                case 4:
                    subpacket = new RwT();
                    break;
                case 5:
                    subpacket = new RNQ();
                    break;
                case 6:
                    subpacket = new Rwm();
                    break;
                case 7:
                    subpacket = new Rwk();
                    break;
                case 9:
                    subpacket = new RwV();
                    break;
                case 10:
                    subpacket = new Rwx();
                    break;
                case 11:
                    subpacket = new RNz();
                    break;
                case 12:
                    subpacket = new RNj();
                    break;
                case 16:
                    subpacket = new RwN();
                    break;
                case 20:
                    subpacket = new RNY();
                    break;
                case 21:
                    subpacket = new Rws();
                    break;
                case 22:
                    subpacket = new Rwi();
                    break;
                case 23:
                    subpacket = new Rww();
                    break;
                case 24:
                    subpacket = new RwP();
                    break;
                case 25:
                    subpacket = new RwO();
                    break;
                case 26:
                    subpacket = new Rwe();
                    break;
                case 27:
                    subpacket = new RwU();
                    break;
                case 28:
                    subpacket = new RwD();
                    break;
                case 29:
                    subpacket = new RNH();
                    break;
                case 30:
                    subpacket = new Rwl();
                    break;
                case 31:
                    subpacket = new RNB();
                    break;
                case 32:
                    subpacket = new Rwf();
                    break;
                case 33:
                    subpacket = new RNC();
                    break;
                default:
                    // An unmapped type becomes a plain RNT carrying the given number and critical
                    // flag.
                    subpacket = new RNT();
                    subpacket.a(type, critical);
                    break;
            }

            return subpacket;
        }

        public override string ToString()
        {
            base.ToString();
            this.jgs.f("\r\n\tVersion: ");
            this.jgs.o(this.L());
            this.jgs.f("\r\n\tSignature Type: ");
            this.jgs.o(this.s());
            this.jgs.f(", ");
            this.jgs.f(RwY.Id(this.s()));
            this.jgs.f("\r\n\tPublic-key Algorithm: ");
            this.jgs.f(RwY.wJ(this.B()));
            this.jgs.f("\r\n\tHash Algorithm: ");
            this.jgs.f(RwY.wu(this.T()));
            if (this.L() == 4)
            {
                // Version 4 lists both subpacket areas; version 3 prints its fixed fields, always
                // showing 8 bytes of the key id.
                RNT.q("Hashed Subpacket", this.n(), this.jgs);
                RNT.q("Unhashed Subpacket", this.R(), this.jgs);
            }
            else if (this.L() == 3)
            {
                this.jgs.f("\r\n\tCreation Time: ");
                RwY.NL(this.sB(), "dd-MMM-yyyy HH:mm:ss", this.jgs);
                this.jgs.f("\r\n\tIssuer KeyId: ");
                RwY.NX(this.ss(), 8, this.jgs);
            }

            this.jgs.f("\r\n\tLeft 16 bits Hash: ");
            RwY.NX(this.e(), this.M(), this.jgs);
            if (this.K() > 0)
            {
                this.jgs.f("\r\n\tSigned Data1: ");
                RwY.NX(this.c(), this.K(), this.jgs);
            }

            if (this.z() > 0)
            {
                this.jgs.f("\r\n\tSigned Data2: ");
                RwY.NX(this.Y(), this.z(), this.jgs);
            }

            return this.jgs.f();
        }
    }
}
