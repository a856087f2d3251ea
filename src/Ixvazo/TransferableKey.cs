/*
 * Represents one OpenPGP-style transferable key and implements the key-level operations on it. The
 * key is a primary key packet plus lists of subkeys, user ids, revocation entries and user
 * attributes. ParseKeyRing turns a packet stream into such objects with a state machine.
 * CollectPackets walks them back out in a fixed order for ExportKey and ExportKeys. Signing,
 * certifying, encrypting, decrypting and revoking find their packet through FindKeyPacket and
 * FindKeyIndex, and most operations first call CheckNotRevoked, which reads the first revocation
 * certificate in the revocations list. Many members read the first user id without checking, so
 * they need a key with at least one.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Ixvazo
{
    /// <summary>
    /// One key data includes a public key and related information or a secret key.
    /// </summary>
    internal sealed class TransferableKey : AtomBase
    {

        private const int TrustUnknown = 0;
        private const int TrustUndefined = 1;
        private const int TrustNever = 2;
        private const int TrustMarginal = 3;
        private const int TrustFull = 4;
        private const int TrustUltimate = 5;
        private const int TrustExpired = 6;
        /// <summary>
        /// Holds the primary packet: a SecretKeyPacket for a secret key (tag 5) and otherwise a
        /// PublicKeyPacket. Null marks an empty object, or one that ParseKeyRing built from data
        /// starting with a signature. IsEmpty and IsRevoked both rely on this.
        /// </summary>
        private PublicKeyPacket primaryKey;
        /// <summary>
        /// Subkeys in stream order. FindKeyIndex numbers them from 1, so position i here is key
        /// index i + 1. CopyStateFrom pairs them by position with another key's list.
        /// </summary>
        private ObjectList subkeys = new ObjectList();
        /// <summary>
        /// User id entries. GetCombinedUsageFlags, IsPrimaryKeyExpired, the WriteUserId methods and
        /// others read entry 0 without checking, so those calls need at least one user id.
        /// </summary>
        private ObjectList userIds = new ObjectList();
        /// <summary>
        /// Holds both revocation certificates and the revoker entries added by AddRevoker.
        /// FindRevocationIndex picks the first entry that reports IsRevocationCertificate, and that
        /// one entry drives IsRevoked, CheckNotRevoked and the revocation accessors.
        /// </summary>
        private ObjectList revocations = new ObjectList();
        /// <summary>
        /// User attribute groups. ParseKeyRing appends certifications to the last group, and
        /// CollectPackets writes the groups after the user ids.
        /// </summary>
        private ObjectList userAttributes = new ObjectList();

        /// <summary>
        /// Cached text of the newest user id, filled lazily. An empty buffer is read as "not built
        /// yet", so a key whose chosen text is empty rebuilds the cache on every read.
        /// </summary>
        private TextBuffer primaryUserIdText = new TextBuffer();

        /// <summary>
        /// Cached text of the remaining user ids. It is only valid once UpdateUserIdSummary has
        /// run, and it is rebuilt together with primaryUserIdText.
        /// </summary>
        private TextBuffer otherUserIdsText = new TextBuffer();

        public TransferableKey()
        {
            this.primaryKey = null;
        }

        public bool IsSecret()
        {
            // Secret only when the primary packet reports tag 5, the tag ParseKeyRing maps to
            // SecretKeyPacket; an empty key is never secret. The signing, decrypting and password
            // methods check this on this key or on the signer, and throw 508 when it fails.
            return this.primaryKey != null && this.primaryKey.GetTag() == 5;
        }

        public bool IsEmpty()
        {
            return this.primaryKey == null;
        }

        public bool IsPrimaryKeyExpired()
        {
            // The creation time is the value IsNeedingDecode returns, and it is handled as
            // milliseconds: it is compared with GetCurrentTimestamp after the expiration seconds
            // are scaled by 1000.
            long num = this.primaryKey.IsNeedingDecode();
            long num2 = (long)0;
            // EnsureParsed returns the key version here. Version 4 keys take expiration seconds
            // from the first user id. Version 3 keys store whole days in the key packet, converted
            // to seconds. Any other version leaves the expiration at 0.
            if (this.primaryKey.EnsureParsed() == 4)
            {
                num2 = ((PgpKey) (this.userIds.Get(0))).GetKeyId();
            }
            else if (this.primaryKey.EnsureParsed() == 3)
            {
                num2 = (long) PgpCryptoHelper.DaysToSeconds(this.primaryKey.GetExpirationDays());
            }
            // Zero expiration means the key never expires. Example: creation 1,000,000 ms with
            // 86,400 s gives a limit of 87,400,000 ms, and only a timestamp strictly greater than
            // that counts as expired.
            if (num2 == (long)0)
            {
                return false;
            }
            return PgpCryptoHelper.GetCurrentTimestamp() > num + num2 * (long)1000;
        }

        public bool IsKeyExpired(string keyId)
        {
            // Index 0 is the primary and n > 0 is subkey n - 1. An unknown or empty id gives -1,
            // which reports "not expired" rather than failing.
            int num = this.FindKeyIndex(keyId);
            if (num == 0)
            {
                return this.IsPrimaryKeyExpired();
            }
            if (num > 0)
            {
                return ((PgpSubkey) (this.subkeys.Get(num - 1))).IsExpired();
            }
            return false;
        }

        public bool IsRevoked()
        {
            // True only when there is no primary packet and a revocation certificate exists. That
            // is the shape ParseKeyRing builds when the data begins with a signature. A normal key
            // that carries a revocation certificate returns false here; HasRevocationKey answers
            // that case.
            return this.primaryKey == null && !(this.FindRevocationIndex() < 0);
        }

        public string GetKeyIdHex()
        {
            // Returns the name PgpCryptoHelper gives for the primary key's curve id, not a hex id.
            // CreateSubkey passes this to ResolveCurveId as the primary's curve.
            return PgpCryptoHelper.GetCurveName(this.primaryKey.GetCurveId());
        }

        public void WriteCreationTime(TextBuffer output)
        {
            // Formats the same creation value, in milliseconds, that IsPrimaryKeyExpired uses; a
            // primary packet is required.
            PgpCryptoHelper.AppendFormattedDateTime(this.primaryKey.IsNeedingDecode(), "dd-MMM-yyyy HH:mm:ss", output);
        }

        public void WriteExpirationTime(TextBuffer output)
        {
            // Takes the expiration from the same sources as IsPrimaryKeyExpired: the first user id
            // for version 4, and the packet's days converted to seconds for version 3. Both paths
            // pass the creation value so the helper can format an absolute time; any other version
            // throws 508.
            if (this.primaryKey.EnsureParsed() == 4)
            {
                PgpCryptoHelper.AppendFormattedTime(((PgpKey) (this.userIds.Get(0))).GetKeyId(), this.primaryKey.IsNeedingDecode(), output);
                return;
            }
            if (this.primaryKey.EnsureParsed() == 3)
            {
                PgpCryptoHelper.AppendFormattedTime(PgpCryptoHelper.DaysToSeconds(this.primaryKey.GetExpirationDays()), this.primaryKey.IsNeedingDecode(), output);
                return;
            }
            throw new PgpException(508, "Unknown version, should not happen!");
        }

        public void WriteFingerprint(TextBuffer output)
        {
            TextBuffer buffer = new TextBuffer();
            // A bare revocation certificate has no primary packet to hash, so the identifier from
            // WriteKeyFingerprint, which is the revocation's hex, is written instead.
            if (this.IsRevoked())
            {
                this.WriteKeyFingerprint(output);
                return;
            }
            // The fingerprint bytes are computed into a scratch buffer and then hex-encoded into
            // output, so output receives text rather than raw bytes.
            this.primaryKey.ComputeFingerprint(buffer);
            PgpCryptoHelper.AppendHexEncoded(buffer.GetBytes(), buffer.GetLength(), output);
        }

        public void WriteKeyFingerprint(TextBuffer output)
        {
            TextBuffer buffer = new TextBuffer();
            // For a bare revocation certificate, output's content is replaced by the first
            // revocation certificate's hex text. Otherwise the primary key id bytes are
            // hex-encoded into output.
            if (this.IsRevoked())
            {
                PgpRevocation revocation = (PgpRevocation) (this.revocations.Get(this.FindRevocationIndex()));
                output.SetText(revocation.GetHex());
                return;
            }
            this.primaryKey.WriteKeyId(buffer);
            PgpCryptoHelper.AppendHexEncoded(buffer.GetBytes(), buffer.GetLength(), output);
        }

        public void WriteSecondarySigners(TextBuffer output)
        {
            // The summary is built only while the cached primary text is empty. SignUserId is the
            // caller here that forces a rebuild after adding an id.
            this.UpdateUserIdSummary(false);
            output.SetFirstChars(this.otherUserIdsText.GetText(), this.otherUserIdsText.GetLength());
        }

        public string GetAlgorithmName()
        {
            // Keys of version 3 or lower always report the name for algorithm id 255. Newer keys
            // use the primary's GetBodyLength value, which this class treats as the public-key
            // algorithm id throughout: in signature setup, one-pass headers and the KDF check.
            if (this.primaryKey.EnsureParsed() <= 3)
            {
                return PgpCryptoHelper.GetPublicKeyAlgorithmName(255);
            }
            return PgpCryptoHelper.GetPublicKeyAlgorithmName(this.primaryKey.GetBodyLength());
        }

        public int GetVersion()
        {
            return this.primaryKey.GetKeyBits();
        }

        public int GetBitStrength()
        {
            // Algorithms 19 and 22 are the ones this class pairs with a curve id, so their
            // strength comes from the curve. Other keys count GetSubprimeLength as bytes times 8;
            // for example, 256 gives 2048 bits.
            if (this.primaryKey.GetBodyLength() == 19 || this.primaryKey.GetBodyLength() == 22)
            {
                return PgpCryptoHelper.GetEcdsaBitLength(this.primaryKey.GetCurveId());
            }
            return this.primaryKey.GetSubprimeLength() * 8;
        }

        public int GetUsageFlags()
        {
            // Includes subkey flags. This combined value is what SignUserId hands to AddUserId, so
            // that method's bit 2 check passes if the first user id or any subkey contributes the
            // bit.
            return this.GetCombinedUsageFlags(true);
        }

        public int GetCombinedUsageFlags(bool includeSubkeys)
        {
            // Starts from the first user id's GetKeyAlgorithm value, which FindKeyPacket also
            // passes to AreSubkeyOptionsCompatible as flags. It then ORs in each subkey's
            // GetKeyVersion value; for example, 3 from the user id and 12 from one subkey give 15.
            int usageFlags = ((PgpKey) (this.userIds.Get(0))).GetKeyAlgorithm();
            if (includeSubkeys)
            {
                for (int i = 0; i < this.subkeys.GetCount(); i++)
                {
                    PgpSubkey subkey = (PgpSubkey) (this.subkeys.Get(i));
                    usageFlags |= subkey.GetKeyVersion();
                }
            }
            return usageFlags;
        }

        public int GetPrimaryUserIdFlags()
        {
            // Reads only the first user id entry; any further user ids are ignored.
            return ((PgpKey) (this.userIds.Get(0))).GetKeyLength();
        }

        public void WritePrimarySigners(TextBuffer output)
        {
            this.UpdateUserIdSummary(false);
            // Relies on the lazily built cache, like WriteSecondarySigners, so both writers show a
            // consistent split of the user ids.
            output.SetFirstChars(this.primaryUserIdText.GetText(), this.primaryUserIdText.GetLength());
        }

        /// <summary>
        /// This writer and the two after it each delegate to the first user id entry and fail when
        /// the key has none.
        /// </summary>
        public void WriteUserIdHeader(TextBuffer output)
        {
            ((PgpKey) (this.userIds.Get(0))).WriteFingerprint(output);
        }

        public void WriteUserIdBody(TextBuffer output)
        {
            ((PgpKey) (this.userIds.Get(0))).WriteKeyMaterial(output);
        }

        public void WriteUserIdTrailer(TextBuffer output)
        {
            ((PgpKey) (this.userIds.Get(0))).WriteKeyFlags(output);
        }

        public void WriteRevocationReasons(TextBuffer output)
        {
            // Joins the GetSignatureText of every revocation entry that is not a revocation
            // certificate, each trimmed by TrimBufferToLimit. Output is appended to and not
            // cleared, so text already in it gets a ", " before the first item.
            TextBuffer reason = new TextBuffer();
            for (int i = 0; i < this.revocations.GetCount(); i++)
            {
                PgpRevocation revocation = (PgpRevocation) (this.revocations.Get(i));
                if (!revocation.IsRevocationCertificate())
                {
                    if (output.GetLength() > 0)
                    {
                        output.Add(", ");
                    }
                    reason.SetText(revocation.GetSignatureText());
                    PgpCryptoHelper.TrimBufferToLimit(reason);
                    output.Add(reason.GetText());
                }
            }
        }

        public bool HasRevocationKey()
        {
            // Unlike IsRevoked, this is true for any key holding a revocation certificate, whether
            // or not a primary packet exists.
            return this.FindRevocationIndex() >= 0;
        }

        public int GetRevocationType()
        {
            // Returns 0 when there is no certificate. Otherwise it returns the certificate's
            // GetHashAlgorithm value, which CheckNotRevoked compares with 1 and 3 to decide
            // whether older signatures stay valid.
            if (!this.HasRevocationKey())
            {
                return 0;
            }
            return ((PgpRevocation) (this.revocations.Get(this.FindRevocationIndex()))).GetHashAlgorithm();
        }

        public void WriteRevocationReason(TextBuffer output)
        {
            // Output is cleared first, so a key without a revocation certificate yields empty text
            // rather than an error.
            output.Clear();
            if (!this.HasRevocationKey())
            {
                return;
            }
            ((PgpRevocation) (this.revocations.Get(this.FindRevocationIndex()))).WriteRevocationData(output);
        }

        public ObjectList GetSubkeys()
        {
            return this.subkeys;
        }

        public ObjectList GetUserIds()
        {
            return this.userIds;
        }

        public ObjectList GetRevocations()
        {
            return this.revocations;
        }

        public void CopyTo(TransferableKey target)
        {
            // The copy's primary is always a new PublicKeyPacket made from this primary's raw
            // body, even when this key is secret. The target's lists are appended to and not
            // cleared, so the target should start empty.
            target.primaryKey = new PublicKeyPacket();
            ((Packet) target.primaryKey).SetBody(this.primaryKey.GetBody(), this.primaryKey.GetBodyLength2());
            // Subkeys are copied through CopyTo(copy, true) and the other entries through Clone.
            // Any exception is rethrown wrapped in PgpException, leaving the target partly filled.
            try
            {
                for (int i = 0; i < this.subkeys.GetCount(); i++)
                {
                    PgpSubkey subkey = (PgpSubkey) (this.subkeys.Get(i));
                    PgpSubkey copy = new PgpSubkey();
                    subkey.CopyTo(copy, true);
                    target.subkeys.Add(copy);
                }
                for (int j = 0; j < this.userIds.GetCount(); j++)
                {
                    target.userIds.Add(((PgpKey) (this.userIds.Get(j))).Clone());
                }
                for (int k = 0; k < this.revocations.GetCount(); k++)
                {
                    target.revocations.Add(((PgpRevocation) (this.revocations.Get(k))).Clone());
                }
                for (int m = 0; m < this.userAttributes.GetCount(); m++)
                {
                    target.userAttributes.Add(((UserAttributeGroup) (this.userAttributes.Get(m))).Clone());
                }
            }
            catch (Exception exception)
            {
                throw new PgpException(exception);
            }
        }

        public bool HasUserIdentity(string userId)
        {
            // FindUserIdIndex returns -1 both for null or empty text and for no match, so both
            // cases give false.
            return this.FindUserIdIndex(userId) > -1;
        }

        public bool HasKeyOrSubkey(string keyId)
        {
            // An empty id or an id matching neither the primary nor any subkey suffix gives false.
            return this.FindKeyIndex(keyId) > -1;
        }

        public void SetSecretPassword(string password)
        {
            // Only the primary packet is decrypted; subkey secrets are left as they are.
            if (!this.IsSecret())
            {
                throw new PgpException(508, "No secret key, should not happen!");
            }
            ((SecretKeyPacket) this.primaryKey).DecryptSecretData(password);
        }

        public void ChangePassword(string oldPassword, string newPassword, bool includeSubkeys)
        {
            if (!this.IsSecret())
            {
                throw new PgpException(508, "No secret key, should not happen!");
            }
            SecretKeyPacket secretKey = (SecretKeyPacket) this.primaryKey;
            // The old password must decrypt before the new one encrypts. The primary is
            // re-encrypted before any subkey, so an exception on a subkey leaves the primary and
            // earlier subkeys already under the new password.
            secretKey.DecryptSecretData(oldPassword);
            secretKey.EncryptSecretData(newPassword);
            if (includeSubkeys)
            {
                for (int i = 0; i < this.subkeys.GetCount(); i++)
                {
                    PgpSubkey subkey = (PgpSubkey) (this.subkeys.Get(i));
                    // Subkeys without a secret packet are skipped.
                    if (subkey.IsSecretKeyPacket())
                    {
                        SecretSubkeyPacket subkeySecret = (SecretSubkeyPacket)subkey.GetKeyPacket();
                        subkeySecret.DecryptSecretData(oldPassword);
                        subkeySecret.EncryptSecretData(newPassword);
                    }
                }
            }
        }

        public void SignUserId(TransferableKey signer, string password, byte hashAlgorithm, string userId)
        {
            if (signer == null || !signer.IsSecret())
            {
                throw new PgpException(508, "No secret key, should not happen!");
            }
            PgpKey firstUserId = (PgpKey) (this.userIds.Get(0));
            // Adds a new user id to this key, certified with a type 19 signature made by the
            // signer's primary secret packet. The flags are this key's combined usage flags. The
            // expiration is the first user id's value, the one IsPrimaryKeyExpired reads as
            // seconds, so the new id carries the key's current expiry.
            this.AddUserId(userId, (SecretKeyPacket) signer.primaryKey, password, this.GetUsageFlags(), hashAlgorithm, firstUserId.GetKeyId());
            // Forced, so the cached summaries include the new id, which becomes the primary text
            // if it is the newest.
            this.UpdateUserIdSummary(true);
        }

        public void CreateSubkey(string password, string algorithmName, string curveName, int keyBits, int keyFlags, uint expirationSeconds, byte hashAlgorithm, TransferableKey publicKey)
        {
            // The primary algorithm id is recovered by parsing the name from GetAlgorithmName. The
            // helper then picks the subkey algorithm from that id, the requested name and the
            // flags.
            byte primaryAlgorithm = PgpCryptoHelper.ParsePublicKeyAlgorithm(this.GetAlgorithmName());
            byte subkeyAlgorithm = PgpCryptoHelper.ResolveSubkeyAlgorithm(primaryAlgorithm, algorithmName, keyFlags);
            int curveId = -1;
            // Only algorithms 18, 19 and 22 resolve a curve; all others keep curveId at -1.
            switch (subkeyAlgorithm)
            {
                case 19:
                case 22:
                case 18:
                    curveId = PgpCryptoHelper.ResolveCurveId(primaryAlgorithm, this.GetKeyIdHex(), algorithmName, curveName);
                    break;
            }

            // The primary must be a SecretKeyPacket, and this method does not call IsSecret, so a
            // public primary makes the cast throw. GetModulusLength supplies the symmetric
            // algorithm id that encrypts the new subkey's secret.
            SecretKeyPacket secretKey = (SecretKeyPacket) this.primaryKey;
            int symmetricAlgorithm = secretKey.GetModulusLength();
            PgpSubkey subkey;
            try
            {
                subkey = TransferableKey.CreateSubkeyPacket(password, symmetricAlgorithm, subkeyAlgorithm, curveId, keyBits, expirationSeconds);
            }
            catch (CryptoException2 exception)
            {
                TextBuffer message = new TextBuffer();
                message.SetText("Cannot create subkey. ");
                message.Add(PgpException.GetMessage(exception));
                throw new PgpException(124, message.GetText());
            }
            // The binding signature is made, and the subkey is appended to this key, before the
            // optional copy is taken. The copy is therefore made from the bound subkey.
            this.AddSubkey(subkey, secretKey, password, keyFlags, hashAlgorithm, expirationSeconds);
            if (publicKey != null)
            {
                // The public key object receives a copy made with CopyTo(copy, true), the same
                // call CopyTo uses for subkeys.
                PgpSubkey copy = new PgpSubkey();
                subkey.CopyTo(copy, true);
                publicKey.subkeys.Add(copy);
            }
        }

        public void SetKeyExpiration(TransferableKey signer, string password, uint expirationSeconds)
        {
            if (signer == null || !signer.IsSecret())
            {
                throw new PgpException(508, "No secret key, should not happen!");
            }
            // Only the signer's revocation state is checked, as of now; this key's own revocation
            // entries are not consulted.
            signer.CheckNotRevoked((long)0);
            SecretKeyPacket secretKey = (SecretKeyPacket) signer.primaryKey;
            if (secretKey == null)
            {
                throw new PgpException(128, PgpCryptoHelper.GetErrorDescription(128));
            }
            // Every user id and then every subkey is re-initialized with the same signer packet,
            // password and expiration. An exception part way through leaves the earlier entries
            // updated.
            for (int i = 0; i < this.userIds.GetCount(); i++)
            {
                ((PgpKey) (this.userIds.Get(i))).InitializeKey(secretKey, password, expirationSeconds);
            }
            for (int i = 0; i < this.subkeys.GetCount(); i++)
            {
                ((PgpSubkey) (this.subkeys.Get(i))).InitializeSubkey(secretKey, password, expirationSeconds);
            }
        }

        public void ExportSecretKey(byte hashAlgorithm, OnePassSignaturePacket onePassSignature, string keyId, int usage)
        {
            if (!this.IsSecret())
            {
                throw new PgpException(508, "No secret key, should not happen!");
            }
            // Time 0 makes any revocation certificate block use, whatever its type.
            this.CheckNotRevoked((long)0);
            // Asks for a signing-capable packet. Usage 1 or 2 turns on the expiry checks in
            // FindKeyPacket's automatic branch.
            SecretKeyPacket secretKey = (SecretKeyPacket)this.FindKeyPacket(keyId, false, true, usage);
            if (secretKey == null)
            {
                throw new PgpException(128, PgpCryptoHelper.GetErrorDescription(128));
            }
            TextBuffer keyIdBuffer = new TextBuffer();
            // The one-pass header gets the hash id, the chosen packet's algorithm id (its
            // GetBodyLength value), signature type 0 and that packet's key id.
            onePassSignature.SetHashAlgorithm((int)hashAlgorithm);
            onePassSignature.SetPublicKeyAlgorithm((int)secretKey.GetBodyLength());
            onePassSignature.SetSignatureType(0);
            secretKey.WriteKeyId(keyIdBuffer);
            onePassSignature.SetKeyId(keyIdBuffer.GetBytes(), keyIdBuffer.GetLength());
        }

        public void SignData(HashAlgorithm hashAlgorithm, byte hashAlgorithmId, string password, SignaturePacket signature, string keyId, int usage, bool textMode)
        {
            if (!this.IsSecret())
            {
                throw new PgpException(508, "No secret key, should not happen!");
            }
            this.CheckNotRevoked((long)0);
            SecretKeyPacket secretKey = (SecretKeyPacket)this.FindKeyPacket(keyId, false, true, usage);
            if (secretKey == null)
            {
                throw new PgpException(128, PgpCryptoHelper.GetErrorDescription(128));
            }
            // Type 0 and its default subpackets are set first. The hash id and the key's algorithm
            // id, passed via ReadOctets, follow before the data is signed with the caller's
            // HashAlgorithm instance.
            signature.SetSignatureType(0);
            signature.AddDefaultSubpackets(0);
            signature.SetHashAlgorithm((int)hashAlgorithmId);
            signature.ReadOctets((int)secretKey.GetBodyLength());
            signature.SignWithHashAlgorithm(secretKey, password, textMode, hashAlgorithm);
        }

        public bool VerifySignature(SignaturePacket signature, string keyId, HashAlgorithm hashAlgorithm)
        {
            // Revocation is judged at the signature's creation time. For revocation types 1 and 3,
            // a signature made before the revocation still verifies; for other types, any
            // revocation rejects it.
            this.CheckNotRevoked(signature.GetCreationTime());
            // Usage 99 is neither 1 nor 2, so even a wildcard lookup skips the expiry checks, and
            // signatures from an expired key can still be verified.
            PublicKeyPacket keyPacket = this.FindKeyPacket(keyId, false, true, 99);
            if (keyPacket == null)
            {
                throw new PgpException(128, PgpCryptoHelper.GetErrorDescription(128));
            }
            return signature.VerifyWithHashAlgorithm(keyPacket, hashAlgorithm);
        }

        public void EncryptSecretKey(PublicKeyEncryptedSessionKeyPacket sessionKey, string keyId, int usage)
        {
            this.CheckNotRevoked((long) 0);
            // Asks for an encryption-capable packet. With an empty or "*" id, the first compatible
            // subkey wins over a compatible primary.
            PublicKeyPacket keyPacket = this.FindKeyPacket(keyId, true, false, usage);
            if (keyPacket == null)
            {
                throw new PgpException(128, PgpCryptoHelper.GetErrorDescription(128));
            }
            TextBuffer keyIdBuffer = new TextBuffer();
            keyPacket.WriteKeyId(keyIdBuffer);
            sessionKey.SetKeyId(keyIdBuffer.GetBytes(), keyIdBuffer.GetLength());
            sessionKey.SetPublicKeyAlgorithm((int)keyPacket.GetBodyLength());
            TextBuffer fingerprint = new TextBuffer();
            TextBuffer kdfParameters = new TextBuffer();
            // Algorithm 18 also needs the key's KDF parameters and its fingerprint; for other
            // algorithms both buffers stay empty.
            if (keyPacket.GetBodyLength() == 18)
            {
                kdfParameters.Assign(keyPacket.GetKdfParameters(), keyPacket.GetKdfParametersLength());
                keyPacket.ComputeFingerprint(fingerprint);
            }
            try
            {
                // A CryptoException2 from conversion or encryption becomes PgpException 123,
                // keeping the original exception.
                object keyParameters = keyPacket.ToKeyParameters();
                sessionKey.EncryptSessionKey(keyParameters, fingerprint, kdfParameters);
            }
            catch (CryptoException2 exception)
            {
                throw new PgpException(exception, 123, "Cannot encrypt secret key.");
            }
        }

        public void DecryptSecretKey(PublicKeyEncryptedSessionKeyPacket sessionKey, string password)
        {
            if (!this.IsSecret())
            {
                throw new PgpException(508, "No secret key, should not happen!");
            }
            TextBuffer keyIdBuffer = new TextBuffer();
            // The recipient id is the first 8 bytes from the session key packet, hex-encoded into
            // 16 characters, which FindKeyIndex matches as a suffix of fingerprints and key ids.
            PgpCryptoHelper.AppendHexEncoded(sessionKey.EnsureParsed(), 8, keyIdBuffer);
            this.CheckNotRevoked((long)0);
            // A non-empty id takes FindKeyPacket's explicit branch, which checks algorithm
            // compatibility but not expiry.
            SecretKeyPacket secretKey = (SecretKeyPacket)this.FindKeyPacket(keyIdBuffer.GetText(), true, false, 99);
            if (secretKey == null)
            {
                throw new PgpException(128, PgpCryptoHelper.GetErrorDescription(128));
            }
            TextBuffer fingerprint = new TextBuffer();
            TextBuffer kdfParameters = new TextBuffer();
            if (secretKey.GetBodyLength() == 18)
            {
                kdfParameters.Assign(secretKey.GetKdfParameters(), secretKey.GetKdfParametersLength());
                secretKey.ComputeFingerprint(fingerprint);
            }
            try
            {
                // A CryptoException2 from exporting the private parameters with the password, or
                // from decrypting the session key, becomes PgpException 130.
                object keyParameters = secretKey.ExportKeyParameters(password);
                sessionKey.DecryptSessionKey(keyParameters, fingerprint, kdfParameters);
            }
            catch (CryptoException2 exception)
            {
                throw new PgpException(exception, 130, "Cannot decrypt secret key.");
            }
        }

        public void CertifyUserIds(TransferableKey signer, string password, byte hashAlgorithm, string userId, string keyId, int usage)
        {
            if (signer == null || !signer.IsSecret())
            {
                throw new PgpException(508, "No secret key, should not happen!");
            }
            signer.CheckNotRevoked((long)0);
            int first = 0;
            int last = 0;
            TextBuffer buffer = new TextBuffer();
            buffer.SetText(userId);
            // "*" certifies every user id of this key. Any other text selects only the first entry
            // FindUserIdIndex matches, and an unmatched id throws 508.
            if (!buffer.Equal("*"))
            {
                first = this.FindUserIdIndex(userId);
                if (first <= -1)
                {
                    throw new PgpException(508, "No user id, should not happen!");
                }
                last = first + 1;
            }
            else
            {
                first = 0;
                last = this.userIds.GetCount();
            }
            signer.CheckNotRevoked((long)0);
            // The certifying packet is taken from the signer. Each signature is computed over this
            // key's primary packet and the user id packet.
            SecretKeyPacket secretKey = (SecretKeyPacket) signer.FindKeyPacket(keyId, false, true, usage);
            if (secretKey == null)
            {
                throw new PgpException(128, PgpCryptoHelper.GetErrorDescription(128));
            }
            while (first < last)
            {
                PgpKey userIdEntry = (PgpKey) (this.userIds.Get(first));
                SignaturePacket signature = new SignaturePacket();
                // Each selected user id gets its own type 16 certification. The second argument 2
                // matches the value used for signatures created in this class (AddUserId,
                // RevokeKey, AddRevoker), while parsed ones are stored with 0.
                signature.SetSignatureType(16);
                signature.AddDefaultSubpackets(16);
                signature.SetHashAlgorithm((int)hashAlgorithm);
                signature.ReadOctets((int)secretKey.GetBodyLength());
                signature.SignSignedData(secretKey, this.primaryKey, password, (Packet) (userIdEntry.GetUserId()));
                userIdEntry.AddSignature(signature, 2);
                first++;
            }
        }

        public bool IsValidCertification(TransferableKey signer, SignaturePacket signature, Packet signedPacket)
        {
            // Returns false instead of throwing in four cases: a null signature, a signer revoked
            // at the signature's creation time, an issuer key id that differs from the signer's
            // primary key id, or any exception during verification.
            if (signature == null)
            {
                return false;
            }
            try
            {
                signer.CheckNotRevoked(signature.GetCreationTime());
            }
            catch (Exception)
            {
                return false;
            }
            TextBuffer keyIdBuffer = new TextBuffer();
            signer.primaryKey.WriteKeyId(keyIdBuffer);
            // Only the signer's primary key id is compared, over its own length, so a
            // certification issued by one of the signer's subkeys is rejected.
            if (!keyIdBuffer.Equal(signature.GetIssuerKeyId(), keyIdBuffer.GetLength()))
            {
                return false;
            }
            try
            {
                return signature.VerifyData(signer.primaryKey, this.primaryKey, signedPacket);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void RebindKeys()
        {
            // Revocations, then user id signatures, then subkey bindings are each checked against
            // the current primary packet; the method has no return value.
            for (int i = 0; i < this.revocations.GetCount(); i++)
            {
                ((PgpRevocation) (this.revocations.Get(i))).VerifyRevocation(this.primaryKey);
            }
            for (int i = 0; i < this.userIds.GetCount(); i++)
            {
                ((PgpKey) (this.userIds.Get(i))).VerifyUserIdSignature(this.primaryKey);
            }
            for (int i = 0; i < this.subkeys.GetCount(); i++)
            {
                ((PgpSubkey) (this.subkeys.Get(i))).VerifySubkeyBinding(this.primaryKey);
            }
        }

        public void RevokeKey(TransferableKey signer, string password, string keyId, byte hashAlgorithm, int reasonCode, string reasonText, string signerKeyId, int usage)
        {
            // A key that already holds a revocation certificate cannot be revoked again (139).
            // This check looks at this key's list even when keyId names a subkey.
            if (this.FindRevocationIndex() >= 0)
            {
                throw new PgpException(139, "The key is revoked already.");
            }
            if (signer == null || !signer.IsSecret())
            {
                throw new PgpException(508, "No secret key, should not happen!");
            }
            signer.CheckNotRevoked((long)0);
            // When keyId is not one of the signer's own keys, the signer must be a designated
            // revoker of this key. Its hex fingerprint is compared by IsRevoker with this key's
            // revocation entries.
            if (!signer.HasKeyOrSubkey(keyId))
            {
                TextBuffer fingerprint = new TextBuffer();
                signer.WriteFingerprint(fingerprint);
                if (!this.IsRevoker(fingerprint.GetText()))
                {
                    throw new PgpException(140, "The secret key is not revoker of target key.");
                }
            }
            SecretKeyPacket secretKey = (SecretKeyPacket) signer.FindKeyPacket(signerKeyId, false, true, usage);
            if (secretKey == null)
            {
                throw new PgpException(128, PgpCryptoHelper.GetErrorDescription(128));
            }
            SignaturePacket signature = new SignaturePacket();
            // FindKeyIndex gives 1 or more for a subkey. Both 0 and -1, an id this key lacks, take
            // the primary path and produce type 32 over the primary packet.
            int keyIndex = this.FindKeyIndex(keyId);
            bool isSubkey = keyIndex >= 1;
            signature.SetSignatureType(isSubkey ? 40 : 32);
            signature.AddDefaultSubpackets(isSubkey ? 40 : 32);
            signature.SetHashAlgorithm((int)hashAlgorithm);
            signature.ReadOctets((int)secretKey.GetBodyLength());
            signature.SetReasonCode(reasonCode);
            signature.SetReasonText(reasonText);
            PublicKeyPacket targetKey = null;
            if (isSubkey)
            {
                targetKey = ((PgpSubkey) (this.subkeys.Get(keyIndex - 1))).GetKeyPacket();
            }
            else
            {
                targetKey = this.primaryKey;
            }
            // The signature always covers this key's primary packet plus the target packet. A
            // subkey revocation is stored on that subkey. A primary revocation becomes a new entry
            // initialized with the signer's primary packet, in state 2.
            signature.SignSignedData(secretKey, this.primaryKey, password, (Packet) (targetKey));
            if (isSubkey)
            {
                ((PgpSubkey) (this.subkeys.Get(keyIndex - 1))).AddBindingSignature(signature);
                return;
            }
            PgpRevocation revocation = new PgpRevocation();
            revocation.Initialize(signer.primaryKey, signature);
            revocation.SetState(2);
            this.revocations.Add(revocation);
        }

        public void WriteRevocationCertificate(string keyId, TextBuffer output)
        {
            // Unknown ids throw 508. So does a primary without a revocation certificate, or a
            // subkey whose HasEncryptionFlag is false; that flag also makes FindKeyPacket skip the
            // subkey.
            int keyIndex = this.FindKeyIndex(keyId);
            bool isSubkey = keyIndex >= 1;
            PgpSubkey subkey = null;
            if (isSubkey)
            {
                subkey = (PgpSubkey) (this.subkeys.Get(keyIndex - 1));
            }
            if (keyIndex < 0 || (!isSubkey && !this.HasRevocationKey() || isSubkey && !subkey.HasEncryptionFlag()))
            {
                throw new PgpException(508, "Cannot generate revocation cert, should not happen!");
            }
            // Subkey revocations are stored on the subkey and not in the revocations list, so for
            // them the whole key is always exported.
            bool exportWholeKey = true;
            if (!isSubkey)
            {
                PgpRevocation revocation = (PgpRevocation) (this.revocations.Get(this.FindRevocationIndex()));
                // When the revocation certificate was made by a key outside this key, the whole key is
                // exported; otherwise only that revocation signature is written.
                exportWholeKey = !this.HasKeyOrSubkey(revocation.GetHex());
            }
            if (exportWholeKey)
            {
                TransferableKey.ExportKey(this, output);
                return;
            }
            // Only the revocation signature packet is written, as a one-packet stream.
            PgpRevocation lastRevocation = (PgpRevocation) (this.revocations.Get(this.FindRevocationIndex()));
            PacketStream2.WritePackets(new ObjectList
            {
                ((Packet) (lastRevocation.GetRevocationSig()))
            }, output);
        }

        public void AddRevoker(TransferableKey signer, string password, byte hashAlgorithm, string revoker, bool sensitive, string keyId, int usage)
        {
            if (signer == null || !signer.IsSecret())
            {
                throw new PgpException(508, "No secret key, should not happen!");
            }
            // The revoker text must be non-empty and not already found by IsRevoker. It is then
            // decoded from base64 into the raw bytes stored in the signature.
            if (PgpCryptoHelper.IsNullOrEmptyText(revoker))
            {
                throw new PgpException(508, "Revoker is empty, should not happen!");
            }
            if (this.IsRevoker(revoker))
            {
                throw new PgpException(508, "Revoker already exist, should not happen!");
            }
            signer.CheckNotRevoked((long)0);
            SecretKeyPacket secretKey = (SecretKeyPacket) signer.FindKeyPacket(keyId, false, true, usage);
            if (secretKey == null)
            {
                throw new PgpException(128, PgpCryptoHelper.GetErrorDescription(128));
            }
            SignaturePacket signature = new SignaturePacket();
            TextBuffer revokerKey = new TextBuffer();
            PgpCryptoHelper.AppendBase64Decoded(revoker, revokerKey);
            // A type 31 signature over this key's primary carries the revoker bytes and the
            // sensitive flag and is marked non-exportable. It is stored as a revocation entry in
            // state 2, so CollectPackets writes it with the other revocation signatures.
            signature.SetSignatureType(31);
            signature.AddDefaultSubpackets(31);
            signature.SetHashAlgorithm((int)hashAlgorithm);
            signature.ReadOctets((int)secretKey.GetBodyLength());
            signature.SetRevocationKey(revokerKey.GetBytes(), revokerKey.GetLength());
            signature.SetRevocationKeySensitive(sensitive);
            signature.SetExportable(false);
            signature.SignPacket(secretKey, password, this.primaryKey);
            PgpRevocation revocation = new PgpRevocation();
            revocation.Initialize(this.primaryKey, signature);
            revocation.SetState(2);
            this.revocations.Add(revocation);
        }

        public bool IsRevoker(string fingerprint)
        {
            // Null or empty text never matches. Each entry's GetSignatureText is compared ignoring
            // case, so upper- and lower-case hex both match.
            if (PgpCryptoHelper.IsNullOrEmptyText(fingerprint))
            {
                return false;
            }
            TextBuffer buffer = new TextBuffer();
            for (int i = 0; i < this.revocations.GetCount(); i++)
            {
                PgpRevocation revocation = (PgpRevocation) (this.revocations.Get(i));
                buffer.SetText(revocation.GetSignatureText());
                if (buffer.EqualsIgnoreCase(fingerprint))
                {
                    return true;
                }
            }
            return false;
        }

        public void ImportRevocation(TransferableKey certificate)
        {
            // The source must hold a revocation certificate, such as a key ParseKeyRing built from
            // a bare certificate; only its first certificate is imported.
            int revocationIndex = certificate.FindRevocationIndex();
            if (revocationIndex < 0)
            {
                throw new PgpException(508, "Not revocation cert key, should not happen!");
            }
            PgpRevocation source = (PgpRevocation) (certificate.revocations.Get(revocationIndex));
            PgpRevocation revocation = null;
            revocation = new PgpRevocation();
            // The new entry joins the list before it is initialized and verified, so it stays in
            // the list if either step throws.
            this.revocations.Add(revocation);
            // For a secret key, the revocation is bound to a PublicKeyPacket rebuilt from the
            // primary's body, as CopyTo does. A public key uses its own primary packet.
            // Verification always runs against this key's primary.
            if (this.IsSecret())
            {
                PublicKeyPacket publicKey = new PublicKeyPacket();
                ((Packet) publicKey).SetBody(this.primaryKey.GetBody(), this.primaryKey.GetBodyLength2());
                revocation.Initialize(publicKey, source.GetRevocationSig());
            }
            else
            {
                revocation.Initialize(this.primaryKey, source.GetRevocationSig());
            }
            revocation.VerifyRevocation(this.primaryKey);
        }

        public void CopyStateFrom(TransferableKey target)
        {
            // Copies state from this key into the argument. The argument's revocation list is
            // cleared and refilled with this key's entries, added without Clone, unlike CopyTo.
            // Each subkey's binding signatures go to the argument's subkey at the same position,
            // so the argument needs at least as many subkeys, in the same order.
            ObjectList targetRevocations = target.GetRevocations();
            ObjectList ownRevocations = this.revocations;
            targetRevocations.Clear();
            for (int i = 0; i < ownRevocations.GetCount(); i++)
            {
                targetRevocations.Add((PgpRevocation) ownRevocations.Get(i));
            }
            ObjectList targetSubkeys = target.GetSubkeys();
            ObjectList ownSubkeys = this.subkeys;
            for(int i = 0; i < ownSubkeys.GetCount(); i++)
            {
                ((PgpSubkey) (ownSubkeys.Get(i))).CopyBindingSignatures((PgpSubkey) (targetSubkeys.Get(i)));
            }
        }

        private int FindRevocationIndex()
        {
            // Only the first revocation certificate is found; later certificates are never
            // consulted by callers in this class.
            for (int i = 0; i < this.revocations.GetCount(); i++)
            {
                if (((PgpRevocation) (this.revocations.Get(i))).IsRevocationCertificate())
                {
                    return i;
                }
            }
            return -1;
        }

        private void AddUserId(string userId, SecretKeyPacket signingKey, string password, int keyFlags, byte hashAlgorithm, uint expirationSeconds)
        {
            // Bit 2 must be set in the flags written into the signature, so CreateSecretKey and
            // SignUserId must pass flags that include it.
            if ((keyFlags & 2) == 0)
            {
                throw new PgpException(508, "The key cannot be used to signature, should not happen!");
            }
            // This key must not be revoked, checked as of now.
            this.CheckNotRevoked((long)0);


            UserIdPacket userIdPacket = new UserIdPacket();
            userIdPacket.SetString(userId);
            PgpKey userIdEntry = new PgpKey();
            userIdEntry.SetUserId(userIdPacket);
            SignaturePacket signature = new SignaturePacket();
            // A type 19 certification carries the key flags, the hash id and the expiration in
            // seconds, and is made over the new user id packet.
            signature.SetSignatureType(19);
            signature.AddDefaultSubpackets(19);
            signature.SetKeyFlags(keyFlags);
            signature.SetHashAlgorithm((int)hashAlgorithm);
            signature.SetKeyExpirationTime(expirationSeconds);
            signature.ReadOctets((int)signingKey.GetBodyLength());
            signature.SignPacket(signingKey, password, userIdPacket);
            // Stored with SetPrimaryKey and 2, whereas parsed self-signatures use 0 in
            // AddUserIdSignature.
            userIdEntry.SetPrimaryKey(signature, 2);
            this.userIds.Add(userIdEntry);
        }

        private PublicKeyPacket FindKeyPacket(string keyId, bool forEncryption, bool forSigning, int usage)
        {
            TextBuffer message = new TextBuffer();
            message.SetText(keyId);            
            // An empty id or "*" picks automatically among compatible keys. Any other text names a
            // user id or a key.
            if (message.GetLength() <= 0 || message.Equal("*"))
            {
                message.Clear();
                PgpKey firstUserId = (PgpKey) (this.userIds.Get(0));
                // Usage 2 picks the newest suitable key and enforces expiry. Usage 1 enforces
                // expiry without preferring newer keys. Any other value, such as 99, skips the
                // expiry checks.
                bool pickNewest = usage == 2;
                bool isSign = pickNewest || usage == 1;
                bool primaryExpired = this.IsPrimaryKeyExpired();
                PublicKeyPacket keyPacket = null;
                // With expiry enforced, an expired primary stops the whole search even if a subkey
                // is still valid. The message lists the fingerprint and timestamps from
                // AppendExpirationDetails.
                if (isSign && primaryExpired)
                {
                    message.SetText(PgpCryptoHelper.GetErrorDescription(128));
                    message.Add(" The primary key is expired.");
                    this.AppendExpirationDetails(message);
                    throw new PgpException(128, message.GetText());
                }
                // The primary's compatibility uses its algorithm id plus the first user id's flags
                // when that entry HasSecretMaterial, and -1 otherwise.
                if (PgpCryptoHelper.AreSubkeyOptionsCompatible((int)this.primaryKey.GetBodyLength(), firstUserId.HasSecretMaterial() ? firstUserId.GetKeyAlgorithm() : -1, forEncryption, forSigning))
                {
                    // In newest mode the primary becomes the starting candidate, which a newer
                    // compatible subkey can replace.
                    if (pickNewest)
                    {
                        if (!primaryExpired)
                        {
                            keyPacket = this.primaryKey;
                        }
                    }
                    else if (!isSign || !primaryExpired)
                    {
                        // For signing, the primary wins at once. For encryption it is only a
                        // fallback, because the subkey loop below returns the first compatible
                        // subkey.
                        if (forSigning)
                        {
                            return this.primaryKey;
                        }
                        keyPacket = this.primaryKey;
                    }
                    if (keyPacket == null)
                    {
                        message.SetText("The primary key is suitable but expired.");
                        this.AppendExpirationDetails(message);
                    }
                }
                for (int j = 0; j < this.subkeys.GetCount(); j++)
                {
                    PgpSubkey subkey = (PgpSubkey) (this.subkeys.Get(j));
                    // Subkeys whose HasEncryptionFlag is true are never chosen, here or in the
                    // explicit branch.
                    if (!subkey.HasEncryptionFlag())
                    {
                        if (PgpCryptoHelper.AreSubkeyOptionsCompatible(subkey.GetKeyBits(), subkey.HasValidKeyData() ? subkey.GetKeyVersion() : -1, forEncryption, forSigning))
                        {
                            // When expiry is enforced, an expired subkey is skipped, and its id is
                            // recorded in the message used if nothing else qualifies.
                            if (isSign && subkey.IsExpired())
                            {
                                message.Format("The subkey %s is expired.", new object[]
                                {
                                    subkey.GetKeyText()
                                });
                            }
                            else if (pickNewest)
                            {
                                PublicKeyPacket candidate = subkey.GetKeyPacket();
                                // "Newer" means a larger IsNeedingDecode value, the creation time
                                // in milliseconds. For example, a subkey at 2,000 replaces a
                                // primary at 1,000, while a tie keeps the earlier candidate.
                                if (keyPacket == null || (keyPacket != null && keyPacket.IsNeedingDecode() < candidate.IsNeedingDecode()))
                                {
                                    keyPacket = candidate;
                                }
                            }
                            else
                            {
                                return subkey.GetKeyPacket();
                            }
                        }
                    }
                }
                // If nothing qualifies, 128 is thrown with the last recorded reason. Only this
                // automatic branch throws; the explicit branch returns null.
                if (keyPacket == null)
                {
                    throw new PgpException(128, PgpCryptoHelper.GetErrorDescription(128) + " " + message.GetText());
                }
                return keyPacket;
            }
            else
            {
                // Text matching a user id selects the primary. Otherwise the text is matched
                // against the fingerprints and key ids.
                int index = this.HasUserIdentity(keyId) ? 0 : -1;
                if (index <= -1)
                {
                    index = this.FindKeyIndex(keyId);
                }
                if (index == 0)
                {
                    // Explicit primary selection passes -1 for the flags and checks no expiry.
                    if (PgpCryptoHelper.AreSubkeyOptionsCompatible((int)this.primaryKey.GetBodyLength(), -1, forEncryption, forSigning))
                    {
                        return this.primaryKey;
                    }
                }
                else if (index > 0)
                {
                    PgpSubkey subkey = (PgpSubkey) (this.subkeys.Get(index - 1));
                    if (!subkey.HasEncryptionFlag())
                    {
                        if (PgpCryptoHelper.AreSubkeyOptionsCompatible(subkey.GetKeyBits(), subkey.HasValidKeyData() ? subkey.GetKeyVersion() : -1, forEncryption, forSigning))
                        {
                            return subkey.GetKeyPacket();
                        }
                    }
                }
                // Callers treat null as "no suitable key" and throw 128.
                return null;
            }
        }

        private void CheckNotRevoked(long time)
        {
            // Without a revocation certificate the key is never treated as revoked.
            if (!this.HasRevocationKey())
            {
                return;
            }
            int revocationType = this.GetRevocationType();
            bool revoked = true;
            // With a nonzero time and type 1 or 3, the key stays usable only if the certificate's
            // IsCreatedAfter(time) is true. Time 0, or any other type, always counts as revoked
            // and throws 139.
            if (time != (long)0 && (revocationType == 1 || revocationType == 3))
            {
                revoked = !((PgpRevocation) (this.revocations.Get(this.FindRevocationIndex()))).IsCreatedAfter(time);
            }
            if (revoked)
            {
                throw new PgpException(139, "The key is revoked.");
            }
        }

        private void AddSubkey(PgpSubkey subkey, SecretKeyPacket signingKey, string password, int keyFlags, byte hashAlgorithm, uint expirationSeconds)
        {
            // A type 24 binding, made with the primary's secret packet, carries the subkey's flags
            // and expiration.
            SignaturePacket signature = new SignaturePacket();
            signature.SetSignatureType(24);
            signature.AddDefaultSubpackets(24);
            signature.SetKeyFlags(keyFlags);
            signature.SetHashAlgorithm((int)hashAlgorithm);
            signature.SetKeyExpirationTime(expirationSeconds);
            signature.ReadOctets((int)signingKey.GetBodyLength());
            // Flags with bit 2 or 32 require a back-signature. The subkey packet must be secret
            // (tag 7) and must sign a type 25 signature, which is embedded in the binding together
            // with the primary's fingerprint as issuer.
            if ((keyFlags & 2) != 0 || (keyFlags & 32) != 0)
            {
                TextBuffer buffer = new TextBuffer();
                PublicKeyPacket keyPacket = subkey.GetKeyPacket();
                if (keyPacket.GetTag() != 7)
                {
                    throw new PgpException(128, PgpCryptoHelper.GetErrorDescription(128));
                }
                SecretKeyPacket subkeySecret = (SecretKeyPacket)keyPacket;
                SignaturePacket backSignature = new SignaturePacket();
                // The back-signature takes its version from the subkey packet and uses the
                // subkey's own algorithm id. Its issuer fingerprint is the subkey as written by
                // WriteKeyPacket.
                backSignature.SetVersion(subkeySecret.EnsureParsed());
                backSignature.SetSignatureType(25);
                backSignature.AddDefaultSubpackets(25);
                backSignature.ReadOctets((int)subkeySecret.GetBodyLength());
                backSignature.SetHashAlgorithm((int)hashAlgorithm);
                buffer.Clear();
                subkey.WriteKeyPacket(buffer);
                backSignature.SetIssuerFingerprint(buffer.GetBytes(), buffer.GetLength());
                // Computed by the subkey over the primary and subkey packets with the same
                // password, so the subkey secret must open with it.
                backSignature.SignSignedData(subkeySecret, (PublicKeyPacket) (signingKey), password, (Packet) (subkeySecret));
                signature.SetEmbeddedSignature(((Packet) (backSignature)).GetBody(), backSignature.GetBodyLength());
                buffer.Clear();
                signingKey.ComputeFingerprint(buffer);
                signature.SetIssuerFingerprint(buffer.GetBytes(), buffer.GetLength());
            }
            // Signing comes last, so the embedded back-signature and the issuer fingerprint are
            // inside the signed binding. The subkey joins this key only after it is bound.
            signature.SignPacket(signingKey, password, subkey.GetKeyPacket());
            subkey.SetKeyData(signature);
            this.subkeys.Add(subkey);
        }

        /// <summary>
        /// The cached text is rebuilt only when forced or still empty. With several user ids, the
        /// newest one becomes the primary text, and all the others are joined with ", ".
        /// </summary>
        private void UpdateUserIdSummary(bool force)
        {
            // Nothing is rebuilt unless forced or the cache is still empty.
            if (!force && this.primaryUserIdText.GetLength() > 0)
            {
                return;
            }
            this.primaryUserIdText.Clear();
            this.otherUserIdsText.Clear();
            // With no user ids, both caches stay empty.
            if (this.userIds.GetCount() <= 0)
            {
                return;
            }
            PgpKey entry = null;
            // A single id fills only the primary text; the other text stays empty.
            if (this.userIds.GetCount() == 1)
            {
                entry = (PgpKey) (this.userIds.Get(0));
                this.primaryUserIdText.SetText(entry.GetUserIdText());
                return;
            }
            PgpKey newest = null;
            for (int i = 0; i < this.userIds.GetCount(); i++)
            {
                entry = (PgpKey) (this.userIds.Get(i));
                // Ties keep the earlier entry, since a later one replaces the candidate only when
                // IsNewerThan is true.
                if (newest == null || entry.IsNewerThan(newest))
                {
                    newest = entry;
                }
            }
            if (newest == null)
            {
                return;
            }
            this.primaryUserIdText.SetText(newest.GetUserIdText());
            for (int i = 0; i < this.userIds.GetCount(); i++)
            {
                entry = (PgpKey) (this.userIds.Get(i));
                // Entries are compared by reference, so a second entry with the same text as the
                // newest is still listed.
                if (entry != newest)
                {
                    if (this.otherUserIdsText.GetLength() > 0)
                    {
                        this.otherUserIdsText.Add(", ");
                    }
                    this.otherUserIdsText.Add(entry.GetUserIdText());
                }
            }
        }

        private int FindUserIdIndex(string userId)
        {
            // Null or empty text matches nothing.
            if (PgpCryptoHelper.IsNullOrEmptyText(userId))
            {
                return -1;
            }
            // The bracketed form lets an id containing "@" match entries of the form "Name <id>".
            TextBuffer bracketed = new TextBuffer();
            bracketed.Append('<');
            bracketed.Add(userId);
            bracketed.Append('>');
            TextBuffer text = new TextBuffer();
            text.SetText(userId);
            // "@" must appear after the first character; an id that starts with "@" uses only the
            // prefix test.
            bool isEmail = text.IndexOf("@") > 0;
            for (int i = 0; i < this.userIds.GetCount(); i++)
            {
                PgpKey entry = (PgpKey) (this.userIds.Get(i));
                text.SetText(entry.GetUserIdText());
                // The prefix test comes first, and the lowest matching index is returned.
                if (text.StartsWith(userId))
                {
                    return i;
                }
                // The bracketed id must start after position 0, so an entry that begins with "<"
                // is not matched by this test.
                if (isEmail && text.IndexOf(bracketed.GetText()) > 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private int FindKeyIndex(string keyId)
        {
            // Null or empty ids match nothing.
            if (PgpCryptoHelper.IsNullOrEmptyText(keyId))
            {
                return -1;
            }
            TextBuffer fingerprint = new TextBuffer();
            // The primary's full fingerprint and its key id text are both compared by suffix, so
            // both a short and a long hex id select it. For a bare revocation certificate, both
            // forms come from the revocation hex.
            this.WriteFingerprint(fingerprint);
            TextBuffer shortKeyId = new TextBuffer();
            this.WriteKeyFingerprint(shortKeyId);
            if (fingerprint.EndsWith(keyId) || shortKeyId.EndsWith(keyId))
            {
                return 0;
            }
            for (int i = 0; i < this.subkeys.GetCount(); i++)
            {
                PgpSubkey subkey = (PgpSubkey) (this.subkeys.Get(i));
                // Subkeys use their own hex and text forms. The first subkey whose forms end with
                // the id wins and is returned as its position plus 1.
                fingerprint.SetText(subkey.GetKeyHex());
                shortKeyId.SetText(subkey.GetKeyText());
                if (fingerprint.EndsWith(keyId) || shortKeyId.EndsWith(keyId))
                {
                    return i + 1;
                }
            }
            return -1;
        }

        private void AddSubkeySignature(SignaturePacket signature)
        {
            // Only types 24, 25, 32 and 40 are handled; other signatures in the subkey section are
            // dropped without error.
            if (signature.GetSignatureType() != 24 && signature.GetSignatureType() != 25 && signature.GetSignatureType() != 40 && signature.GetSignatureType() != 32)
            {
                return;
            }
            if (this.primaryKey == null)
            {
                throw new PgpException(119, "Missing Primary key packet.");
            }
            // These signatures apply to the most recent subkey, so one must already exist.
            if (this.subkeys.GetCount() <= 0)
            {
                throw new PgpException(119, "Missing User Id packet.");
            }
            PgpSubkey subkey = (PgpSubkey) (this.subkeys.Get(this.subkeys.GetCount() - 1));
            // Types 24 and 25 are passed to SetKeyData; types 32 and 40 are added as binding
            // signatures.
            if (signature.GetSignatureType() == 24 || signature.GetSignatureType() == 25)
            {
                subkey.SetKeyData(signature);
                return;
            }
            subkey.AddBindingSignature(signature);
        }

        private void AddUserIdSignature(SignaturePacket signature)
        {
            // Only types 16 through 19 are kept; other signatures after a user id are dropped.
            if (signature.GetSignatureType() < 16 || signature.GetSignatureType() > 19)
            {
                return;
            }
            if (this.primaryKey == null)
            {
                throw new PgpException(119, "Missing Primary key packet.");
            }
            if (this.userIds.GetCount() <= 0)
            {
                throw new PgpException(119, "Missing User Id packet.");
            }
            // Attaches to the user id read most recently.
            PgpKey userIdEntry = (PgpKey) (this.userIds.Get(this.userIds.GetCount() - 1));
            TextBuffer keyIdBuffer = new TextBuffer();
            this.primaryKey.WriteKeyId(keyIdBuffer);
            // A signature whose issuer matches the first 8 bytes of this primary's key id is
            // stored as the self-signature; any other becomes a certification.
            if (keyIdBuffer.Equal(signature.GetIssuerKeyId(), 8))
            {
                userIdEntry.SetPrimaryKey(signature, 0);
                return;
            }
            userIdEntry.AddSignature(signature, 0);
        }

        private void AppendExpirationDetails(TextBuffer message)
        {
            // Repeats the arithmetic of IsPrimaryKeyExpired, so the printed "Expired at" equals
            // the limit that was tested.
            message.Add("\nFingerprint: ");
            this.WriteFingerprint(message);
            long creationTime = this.primaryKey.IsNeedingDecode();
            message.Add(", CreationTime: ");
            message.Append(creationTime);
            long expiration = (long)0;
            if (this.primaryKey.EnsureParsed() == 4)
            {
                expiration = ((PgpKey) (this.userIds.Get(0))).GetKeyId();
            }
            else if (this.primaryKey.EnsureParsed() == 3)
            {
                int expireDays = this.primaryKey.GetExpirationDays();
                expiration = (long) PgpCryptoHelper.DaysToSeconds(expireDays);
                message.Add(", KeyExpireDays: ");
                message.Append(expireDays);
            }
            message.Add(", KeyExpirationTime: ");
            message.Append(expiration);
            message.Add(", Now: ");
            message.Append(PgpCryptoHelper.GetCurrentTimestamp());
            message.Add(", Expired at: ");
            message.Append(creationTime + expiration * (long) 1000);
        }

        public static void ParseKeyRing(byte[] data, int length, ObjectList keys, bool skipInvalid, ValueStack errors)
        {
            // Parser states: 0 starts a key; 1 follows a primary (revocations); 6 begins a key
            // with no primary; 2 requires a user id; 3 takes user ids and their signatures; 4
            // takes user attributes; 5 takes subkeys and their signatures.
            int state = 0;
            TransferableKey key = null;
            TextBuffer error = new TextBuffer();
            if (data == null || length <= 0)
            {
                return;
            }
            ObjectList packets = new ObjectList();
            // All packets are read up front. Setting a new state with index-- makes the loop run
            // the same packet again in that state.
            PacketStream2.ReadPackets(packets, data, length);
            if (packets.GetCount() <= 0)
            {
                return;
            }
            for (int index = 0; index < packets.GetCount(); index++)
            {
                Packet packet = (Packet) (packets.Get(index));
                // Packets with tag 12 are skipped in every state.
                if (packet.GetTag() != 12)
                {
                    try
                    {
                        switch (state)
                        {
                            case 0:
                                // Reaching state 0 finishes the previous key, which is added
                                // whatever it contains.
                                if (key != null)
                                {
                                    keys.Add(key);
                                }
                                key = new TransferableKey();
                                if (packet.GetTag() == 6 || packet.GetTag() == 5)
                                {
                                    // The primary's tag decides whether a public or a secret
                                    // packet class holds the copied body, and IsSecret later
                                    // depends on that tag.
                                    key.primaryKey = ((packet.GetTag() == 6) ? new PublicKeyPacket() : new SecretKeyPacket());
                                    ((Packet) (key.primaryKey)).SetBody(packet.GetBody(), packet.GetBodyLength());
                                    state = 1;
                                }
                                else
                                {
                                    // A leading signature starts a key without a primary packet,
                                    // and the packet is run again in state 6.
                                    if (packet.GetTag() == 2)
                                    {
                                        state = 6;
                                        index--;
                                    }
                                    else
                                    {
                                        error.SetText("Invalid key data. Unexpected packet type.");
                                        if (!skipInvalid)
                                        {
                                            throw new PgpException(117, error.GetText());
                                        }
                                    }
                                }
                                break;
                            case 1:
                            case 6:
                                if (packet.GetTag() == 2)
                                {
                                    PgpRevocation revocation = null;
                                    revocation = new PgpRevocation();
                                    // Revocations read here bind to the primary packet, which is
                                    // null in state 6.
                                    revocation.Initialize(key.primaryKey, (SignaturePacket) packet);
                                    key.revocations.Add(revocation);
                                    // In state 6 only one signature is taken here, because the
                                    // state then moves to 5. Later signatures go to
                                    // AddSubkeySignature, which drops unhandled types and throws
                                    // for handled ones when there is no primary.
                                    if (state == 6)
                                    {
                                        state = 5;
                                    }
                                }
                                else
                                {
                                    // Anything other than a signature after the primary moves to
                                    // state 2, which demands a user id.
                                    state = 2;
                                    index--;
                                }
                                break;
                            case 2:
                            case 3:
                                if (packet.GetTag() == 13)
                                {
                                    PgpKey userIdEntry = null;
                                    userIdEntry = new PgpKey();
                                    userIdEntry.SetUserId((UserIdPacket)packet);
                                    key.userIds.Add(userIdEntry);
                                    state = 3;
                                }
                                else if (state != 2 && packet.GetTag() == 2)
                                {
                                    key.AddUserIdSignature((SignaturePacket) packet);
                                }
                                else
                                {
                                    // In state 2 a non-user-id packet is an error, and that packet
                                    // is not run again.
                                    if (state == 2)
                                    {
                                        error.SetText("Invalid key data. Expected User Id packet.");
                                        if (!skipInvalid)
                                        {
                                            throw new PgpException(117, error.GetText());
                                        }
                                    }
                                    else
                                    {
                                        // After user ids, any other packet is run again in state 4
                                        // as a possible user attribute.
                                        state = 4;
                                        index--;
                                    }
                                }
                                break;
                            case 4:
                                // In state 4, a user id returns to state 3 and any other
                                // non-signature packet moves on to subkeys.
                                if (packet.GetTag() == 17)
                                {
                                    UserAttributeGroup attributeGroup = null;
                                    attributeGroup = new UserAttributeGroup();
                                    attributeGroup.SetUserAttribute((UserAttributePacket) packet);
                                    key.userAttributes.Add(attributeGroup);
                                }
                                else if (packet.GetTag() == 2)
                                {
                                    ((UserAttributeGroup) (key.userAttributes.Get(key.userAttributes.GetCount() - 1))).AddCertification((SignaturePacket) packet);
                                }
                                else if (packet.GetTag() == 13)
                                {
                                    state = 3;
                                    index--;
                                }
                                else
                                {
                                    state = 5;
                                    index--;
                                }
                                break;
                            case 5:
                                // Tags 14 and 7 start a subkey. Any other non-signature packet
                                // closes this key and restarts in state 0 with the same packet.
                                if (packet.GetTag() == 14 || packet.GetTag() == 7)
                                {
                                    PgpSubkey subkey = null;
                                    subkey = new PgpSubkey();
                                    subkey.SetKeyPacket((PublicKeyPacket) packet);
                                    key.subkeys.Add(subkey);
                                }
                                else if (packet.GetTag() == 2)
                                {
                                    key.AddSubkeySignature((SignaturePacket) packet);
                                }
                                else
                                {
                                    state = 0;
                                    index--;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    catch (PgpException exception)
                    {
                        // Without skipInvalid, the first error aborts the whole parse. With it,
                        // the message is collected and the recovery below runs.
                        if (!skipInvalid)
                        {
                            throw exception;
                        }
                        error.Add(exception.GetErrorMessage());
                    }
                    // Recovery skips forward to the next tag 6 or 5 packet, then steps back one so
                    // the loop's increment lands on it. The broken key is reported and dropped
                    // only if such a packet was found; if the data ran out, the key is left for
                    // the final check.
                    if (skipInvalid && error.GetLength() > 0)
                    {
                        index++;
                        while (index < packets.GetCount())
                        {
                            packet = (Packet) (packets.Get(index));
                            if (packet.GetTag() == 6 || packet.GetTag() == 5)
                            {
                                index--;
                                break;
                            }
                            index++;
                        }
                        if (index != packets.GetCount())
                        {
                            TransferableKey.ReportLoadFailure(key, error.GetText(), errors);
                            if (key != null)
                            {
                                key = null;
                            }
                        }
                        state = 0;
                        error.Clear();
                    }
                }
            }
            // The last key must exist and have reached at least state 2, so a primary followed
            // only by revocations fails. With skipInvalid this is reported to errors and nothing
            // more is added; otherwise 117 is thrown. Keys added earlier stay in the list either
            // way.
            if (key == null || state < 2)
            {
                if (skipInvalid)
                {
                    TransferableKey.ReportLoadFailure(key, "Invalid key data.", errors);
                    return;
                }
                else
                {
                    throw new PgpException(117, "Invalid key data.");
                }
            }
            keys.Add(key);
        }

        public static void ExportKey(TransferableKey key, TextBuffer output)
        {
            ObjectList packets = new ObjectList();
            // Validation is on, so a key without a primary or a user id throws 118 before anything
            // is written.
            TransferableKey.CollectPackets(key, true, packets);
            PacketStream2.WritePackets(packets, output);
        }

        public static void ExportKeys(ObjectList keys, TextBuffer output)
        {
            // Null or empty input writes nothing. All keys' packets go into one list and are
            // written as a single stream, so one invalid key throws before any output.
            if (keys == null || keys.GetCount() <= 0)
            {
                return;
            }
            ObjectList packets = new ObjectList();
            for (int i = 0; i < keys.GetCount(); i++)
            {
                TransferableKey.CollectPackets((TransferableKey) keys.Get(i), true, packets);
            }
            PacketStream2.WritePackets(packets, output);
        }

        public static void CollectPackets(TransferableKey key, bool validate, ObjectList packets)
        {
            // Output order: the primary, every revocation entry's signature, each user id followed
            // by its packets, each user attribute with its certifications, then each subkey with
            // its packets. With validate false, a null primary is still added to the list.
            if (validate && key.primaryKey == null)
            {
                throw new PgpException(118, "Invalid key structure. Key must has primary key packet.");
            }
            packets.Add(key.primaryKey);
            for (int i = 0; i < key.revocations.GetCount(); i++)
            {
                PgpRevocation revocation = (PgpRevocation) (key.revocations.Get(i));
                packets.Add(revocation.GetRevocationSig());
            }
            // The user id check runs after the primary and revocations are already in the list, so
            // a failure leaves the caller's list partly filled.
            if (validate && key.userIds.GetCount() <= 0)
            {
                throw new PgpException(118, "Invalid key structure. Key must has one user id packet at least.");
            }
            for (int i = 0; i < key.userIds.GetCount(); i++)
            {
                PgpKey userIdEntry = (PgpKey) (key.userIds.Get(i));
                packets.Add(userIdEntry.GetUserId());
                userIdEntry.CollectAllPackets(packets);
            }
            for (int i = 0; i < key.userAttributes.GetCount(); i++)
            {
                UserAttributeGroup attributeGroup = (UserAttributeGroup) (key.userAttributes.Get(i));
                packets.Add(attributeGroup.GetUserAttribute());
                attributeGroup.CollectCertifications(packets);
            }
            for (int i = 0; i < key.subkeys.GetCount(); i++)
            {
                PgpSubkey subkey = (PgpSubkey) (key.subkeys.Get(i));
                packets.Add(subkey.GetKeyPacket());
                subkey.CollectPackets(packets);
            }
        }

        public static TransferableKey CreateSecretKey(string userId, string password, int keyFlags, byte hashAlgorithm, byte symmetricAlgorithm, byte publicKeyAlgorithm, int curveId, byte subkeyAlgorithm, int subkeyCurveId, int keyBits, int subkeyBits, uint expirationSeconds, bool legacyVersion, bool allowSplitKey)
        {
            TransferableKey key = new TransferableKey();
            key.primaryKey = new SecretKeyPacket();
            object keyParameters = null;
            // The primary key pair is generated first. It is then stored as a secret packet with
            // the symmetric algorithm id, version 3 or 4, and, for version 3, the expiration
            // converted to days.
            keyParameters = PgpCryptoHelper.GenerateKeyPair((int)publicKeyAlgorithm, keyBits, curveId);
            ((SecretKeyPacket) key.primaryKey).FromKeyParameters(keyParameters);
            ((SecretKeyPacket) key.primaryKey).SetSymmetricAlgorithm((int)symmetricAlgorithm);
            ((SecretKeyPacket) key.primaryKey).SetVersion(legacyVersion ? 3 : 4);
            if (legacyVersion)
            {
                ((SecretKeyPacket) key.primaryKey).SetExpirationDays(PgpCryptoHelper.SecondsToDays(expirationSeconds));
            }
            // Algorithms 19 and 22 record the curve id on the primary. The secret part is then
            // encrypted with the password before any signature is made.
            if (publicKeyAlgorithm == 19 || publicKeyAlgorithm == 22)
            {
                key.primaryKey.SetCurveId(curveId);
            }
            ((SecretKeyPacket) key.primaryKey).EncryptSecretData(password);
            // The split layout applies to algorithms 17, 19 and 22, and to 1 only with
            // allowSplitKey, and only when bit 4 or 8 is requested. The user id signature then
            // gets the flags with & -13 clearing 4 and 8, and a new subkey gets just those bits;
            // flags 15 give 3 and 12. Otherwise one user id carries all flags; either way bit 2 is
            // required.
            bool canSplit = publicKeyAlgorithm == 17 || publicKeyAlgorithm == 19 || publicKeyAlgorithm == 22 || (publicKeyAlgorithm == 1 && allowSplitKey);
            if (canSplit && ((keyFlags & 4) != 0 || (keyFlags & 8) != 0))
            {
                key.AddUserId(userId, (SecretKeyPacket) (key.primaryKey), password, keyFlags & -13, hashAlgorithm, expirationSeconds);
                // The subkey uses the same password and symmetric algorithm as the primary. Since
                // its flags can hold only bits 4 and 8, AddSubkey makes no back-signature for it.
                PgpSubkey subkey = TransferableKey.CreateSubkeyPacket(password, (int)symmetricAlgorithm, subkeyAlgorithm, subkeyCurveId, subkeyBits, expirationSeconds);
                key.AddSubkey(subkey, (SecretKeyPacket) (key.primaryKey), password, keyFlags & 12, hashAlgorithm, expirationSeconds);
                return key;
            }
            key.AddUserId(userId, (SecretKeyPacket) (key.primaryKey), password, keyFlags, hashAlgorithm, expirationSeconds);
            return key;
        }

        public static PgpSubkey CreateSubkeyPacket(string password, int symmetricAlgorithm, byte algorithm, int curveId, int keyBits, uint expiration)
        {
            object keyParameters = null;
            // The curve id is set before FromKeyParameters, and the secret part is encrypted only
            // after every other field is set.
            SecretSubkeyPacket secretKey = new SecretSubkeyPacket();
            PgpSubkey subkey = new PgpSubkey();
            keyParameters = PgpCryptoHelper.GenerateKeyPair((int)algorithm, keyBits, curveId);
            ((PublicKeyPacket) (secretKey)).SetCurveId(curveId);
            secretKey.FromKeyParameters(keyParameters);
            secretKey.SetAlgorithm(algorithm);
            secretKey.SetSymmetricAlgorithm(symmetricAlgorithm);
            secretKey.SetExpirationDays((int)expiration);
            secretKey.EncryptSecretData(password);
            subkey.SetKeyPacket((PublicKeyPacket) secretKey);
            // The returned subkey has no binding signature; AddSubkey must bind it before it
            // belongs to a key.
            return subkey;
        }

        private static void ReportLoadFailure(TransferableKey key, string reason, ValueStack errors)
        {
            TextBuffer keyIdBuffer = new TextBuffer();
            TextBuffer message = new TextBuffer();
            // The key id is best effort: empty keys have none, and any exception while writing it
            // is ignored, so a failed lookup does not stop the report.
            if (key != null && !key.IsEmpty())
            {
                try
                {
                    key.WriteKeyFingerprint(keyIdBuffer);
                }
                catch (Exception)
                {
                }
            }
            message.SetText("Failed to load key. ");
            message.Add(reason);
            if (keyIdBuffer.GetLength() > 0)
            {
                message.Add(" Key Id: ");
                message.SetFirstChars(keyIdBuffer.GetText(), keyIdBuffer.GetLength());
            }
            // Each failure is pushed onto errors as one message.
            errors.PushSubstring(message.GetText(), message.GetLength());
        }
    }
}
