/*
 * Wraps at most one public and one secret TransferableKey, reads details from them and runs
 * key-editing operations on them. Every loading path follows the same steps: store the default
 * user ID, build a fresh KeyringManager, feed it files or bytes, look up the user ID, and take the
 * two ring references from the match. If nothing matches, PgpException 114 is thrown. Read
 * accessors go through SelectKey, and most of them return empty text, zero or nothing written when
 * both rings are null. Editing operations first rebind both rings and require a secret ring. They
 * get unlock text from WriteSecretSnapshot, change the secret ring, then either apply the same
 * change to the public ring or build a public ring by copying the secret one. An optional monitor
 * receives progress text, user IDs and per-subkey and per-signature reports.
 */
namespace Ixvazo
{
    using System;

    /// <summary>
    /// IsEmpty is true only when both rings are null. Methods that call SelectKey without an
    /// IsEmpty guard throw PgpException 508 in that state.
    /// </summary>
    internal sealed class PgpKeyManager : AtomBase
    {
        /// <summary>
        /// Public ring. GetPublicKeyRing fills it from the secret ring on demand when it is null
        /// and a secret ring exists, so it can appear without being loaded.
        /// </summary>
        private TransferableKey publicKey = null;
        /// <summary>
        /// Secret ring. Signing, subkey, expiration, trust, revoker and passphrase operations throw
        /// PgpException 114 when it is null.
        /// </summary>
        private TransferableKey secretKey = null;

        /// <summary>
        /// Replaced by CreateKeyring on every load. FindKeyById throws 508 while it is null,
        /// whereas AddUserId and FindUserIdKey simply skip the lookup.
        /// </summary>
        private KeyringManager keyring = null;
        /// <summary>
        /// Optional handler. CreateKeyring passes it to each new KeyringManager as listener, so it
        /// must be set before a load for that keyring to see it. RefreshUserIds and
        /// RefreshSignatures throw 508 without it.
        /// </summary>
        private PgpPacketHandler monitor = null;
        /// <summary>
        /// When set, WriteSecretSnapshot lets it supply the unlock text through ReadSubpackets
        /// instead of using the stored buffer directly.
        /// </summary>
        private PgpHandlerBase passphraseProvider = null;

        /// <summary>
        /// Read by GetKeyIdText and written by SetKeyId and CreateKeyPair. WriteSecretSnapshot
        /// hands this text to SetSecretPassword. Clear empties it.
        /// </summary>
        private TextBuffer passphrase = new TextBuffer();
        /// <summary>
        /// Set by every load, by AddKeyBytesRange and by AddUserId. ResolveUserId returns it only
        /// for mode 99. Clear does not reset it.
        /// </summary>
        private TextBuffer defaultUserId = new TextBuffer();
        /// <summary>
        /// Scratch buffer reused by Describe, which clears and refills it on each call.
        /// </summary>
        private TextBuffer description = new TextBuffer();

        /// <summary>
        /// Leaves both rings and the keyring null, so the instance stays empty until a load method
        /// runs or CreateKeyPair builds it.
        /// </summary>
        public PgpKeyManager()
        {
        }

        /// <summary>
        /// Loads the default ring file names from directory and matches the pattern "*", the same
        /// pattern AddKeyBytesRange uses.
        /// </summary>
        public PgpKeyManager(string directory)
            : this(directory, "*")
        {
            return;
        }

        /// <summary>
        /// keyData must not be null, because its Length is read before anything else runs.
        /// </summary>
        public PgpKeyManager(byte[] keyData)
            : this(keyData, "*")
        {
            return;
        }

        public PgpKeyManager(string directory, string userId)
        {
            // Uses the fixed file names pubring.gpg and secring.gpg inside directory.
            this.LoadFromFiles(directory, "pubring.gpg", "secring.gpg", userId);
        }

        public PgpKeyManager(string directory, string publicRing, string secretRing, string userId)
        {
            this.LoadFromFiles(directory, publicRing, secretRing, userId);
        }

        public PgpKeyManager(byte[] keyData, string userId)
        {
            // A null keyData fails here on reading Length, before any keyring is created.
            this.LoadFromBytes(keyData, keyData.Length, userId);
        }

        public PgpKeyManager(byte[] publicData, byte[] secretData, string userId)
        {
            // A null array is passed on with length 0, so either ring may be absent from the
            // input.
            this.LoadFromByteArrays(publicData, publicData == null ? 0 : publicData.Length, secretData, secretData == null ? 0 : secretData.Length, userId);
        }

        /// <summary>
        /// Order matters: the default user ID is stored, a new keyring replaces any earlier one,
        /// the files are checked and loaded, and only then is the keyring searched. When the search
        /// fails, 114 is thrown and the old rings stay in place, but the keyring and default user
        /// ID have already been replaced.
        /// </summary>
        public void LoadFromFiles(string directory, string publicRing, string secretRing, string userId)
        {
            this.defaultUserId.SetText(userId);
            this.CreateKeyring();
            this.AddKeyringFiles(directory, publicRing, secretRing);
            PgpKeyManager found = this.FindKeyById(userId);
            if (found == null)
            {
                throw new PgpException(114, PgpCryptoHelper.GetErrorDescription(114));
            }
            // Only the two ring references are taken from the match. Its passphrase, monitor and
            // provider are not carried over.
            this.CopyKeysFrom(found);
        }

        /// <summary>
        /// Same sequence as LoadFromFiles, except that data and length go to the keyring's
        /// LoadKeyBytes.
        /// </summary>
        public void LoadFromBytes(byte[] data, int length, string userId)
        {
            this.defaultUserId.SetText(userId);
            this.CreateKeyring();
            this.AddKeyringBytes(data, length);
            PgpKeyManager found = this.FindKeyById(userId);
            if (found == null)
            {
                throw new PgpException(114, PgpCryptoHelper.GetErrorDescription(114));
            }
            this.CopyKeysFrom(found);
        }

        /// <summary>
        /// Same sequence as LoadFromFiles, with both arrays and their lengths handed to the
        /// keyring's LoadKeyData.
        /// </summary>
        public void LoadFromByteArrays(byte[] publicData, int publicLength, byte[] secretData, int secretLength, string userId)
        {
            this.defaultUserId.SetText(userId);
            this.CreateKeyring();
            this.AddKeyringByteArrays(publicData, publicLength, secretData, secretLength);
            PgpKeyManager found = this.FindKeyById(userId);
            if (found == null)
            {
                throw new PgpException(114, PgpCryptoHelper.GetErrorDescription(114));
            }
            this.CopyKeysFrom(found);
        }

        public string GetDefaultUserId()
        {
            return this.defaultUserId.GetText();
        }

        /// <summary>
        /// Returns GetKeyIdHex of the secret ring when one exists, otherwise of the public ring,
        /// and an empty string when no ring is loaded. RefreshSignatures uses it as the signer text
        /// of a found signer.
        /// </summary>
        public string GetArmoredPublicKey()
        {
            if (this.IsEmpty())
            {
                return "";
            }
            return this.SelectKey(true).GetKeyIdHex();
        }

        /// <summary>
        /// Each Get...Text method creates a fresh buffer, calls its matching Write method and
        /// returns the buffer's text. An empty key therefore yields whatever an untouched buffer
        /// holds.
        /// </summary>
        public string GetPublicKeyText()
        {
            TextBuffer buffer = new TextBuffer();
            this.WritePublicKey(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// Writes the selected ring's WriteCreationTime output. SelectKey(true) prefers the secret
        /// ring.
        /// </summary>
        public void WritePublicKey(TextBuffer output)
        {
            if (this.IsEmpty())
            {
                return;
            }
            this.SelectKey(true).WriteCreationTime(output);
        }

        public string GetSubkeyText()
        {
            TextBuffer buffer = new TextBuffer();
            this.WriteSubkeys(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// Writes WriteExpirationTime of the secret-preferred ring.
        /// </summary>
        public void WriteSubkeys(TextBuffer output)
        {
            if (this.IsEmpty())
            {
                return;
            }
            this.SelectKey(true).WriteExpirationTime(output);
        }

        public string GetPrimaryText()
        {
            TextBuffer buffer = new TextBuffer();
            this.WritePrimary(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// Writes WriteFingerprint of the secret-preferred ring. AddRevoker uses this output as the
        /// revoker's identifying text, and RefreshSignatures uses it as a found signer's key ID
        /// text.
        /// </summary>
        public void WritePrimary(TextBuffer output)
        {
            if (this.IsEmpty())
            {
                return;
            }
            this.SelectKey(true).WriteFingerprint(output);
        }

        public string GetSecretKeyText()
        {
            TextBuffer buffer = new TextBuffer();
            this.WriteSecretKey(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// The key fingerprint is built in a scratch buffer and trimmed by TrimBufferToLimit.
        /// Output then gets only that many leading characters through SetFirstChars. Describe,
        /// WriteSecretSnapshot and RefreshSignatures all use this trimmed text as the key ID.
        /// </summary>
        public void WriteSecretKey(TextBuffer output)
        {
            if (this.IsEmpty())
            {
                return;
            }
            TextBuffer buffer = new TextBuffer();
            this.SelectKey(true).WriteKeyFingerprint(buffer);
            PgpCryptoHelper.TrimBufferToLimit(buffer);
            output.SetFirstChars(buffer.GetText(), buffer.GetLength());
        }

        /// <summary>
        /// Returns the text stored in the passphrase buffer.
        /// </summary>
        public string GetKeyIdText()
        {
            return this.passphrase.GetText();
        }

        /// <summary>
        /// Stores value in the passphrase buffer, from which WriteSecretSnapshot later passes it to
        /// SetSecretPassword.
        /// </summary>
        public void SetKeyId(string value)
        {
            this.passphrase.SetText(value);
            return;
        }

        public string GetSignatureText()
        {
            TextBuffer buffer = new TextBuffer();
            this.WriteSignatures(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// Writes WriteSecondarySigners of the secret-preferred ring.
        /// </summary>
        public void WriteSignatures(TextBuffer output)
        {
            if (this.IsEmpty())
            {
                return;
            }
            this.SelectKey(true).WriteSecondarySigners(output);
        }

        /// <summary>
        /// Returns GetAlgorithmName of the secret-preferred ring.
        /// </summary>
        public string GetUserIdsText()
        {
            if (this.IsEmpty())
            {
                return "";
            }
            return this.SelectKey(true).GetAlgorithmName();
        }

        /// <summary>
        /// Returns GetVersion of the secret-preferred ring.
        /// </summary>
        public int GetUserIdCount()
        {
            if (this.IsEmpty())
            {
                return 0;
            }
            return this.SelectKey(true).GetVersion();
        }

        /// <summary>
        /// Returns GetBitStrength of the secret-preferred ring.
        /// </summary>
        public int GetSubkeyCount()
        {
            if (this.IsEmpty())
            {
                return 0;
            }
            return this.SelectKey(true).GetBitStrength();
        }

        public bool HasSecretKey()
        {
            return this.secretKey != null;
        }

        public bool HasPublicKey()
        {
            return this.publicKey != null;
        }

        /// <summary>
        /// True only when a public ring exists and reports IsRevoked. A secret ring alone never
        /// counts. RemoveRevocation requires this of its argument.
        /// </summary>
        public bool IsRevocationKey()
        {
            return this.publicKey != null && this.publicKey.IsRevoked();
        }

        public string GetTrustText()
        {
            TextBuffer buffer = new TextBuffer();
            this.WriteTrust(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// Formats the integer from GetCreationTime, which is the selected ring's GetUsageFlags,
        /// through AppendKeyUsageFlags.
        /// </summary>
        public void WriteTrust(TextBuffer output)
        {
            if (this.IsEmpty())
            {
                return;
            }
            PgpCryptoHelper.AppendKeyUsageFlags(this.GetCreationTime(), output);
        }

        public int GetTrustLevel()
        {
            if (this.IsEmpty())
            {
                return 0;
            }
            // GetCombinedUsageFlags is called with false on the secret-preferred ring.
            return this.SelectKey(true).GetCombinedUsageFlags(false);
        }

        public int GetCreationTime()
        {
            if (this.IsEmpty())
            {
                return 0;
            }
            // Returns GetUsageFlags of the secret-preferred ring, and 0 when empty. WriteTrust
            // formats this value.
            return this.SelectKey(true).GetUsageFlags();
        }

        /// <summary>
        /// Unlike most readers, this uses SelectKey(false), which checks the public ring first and
        /// falls back to the secret one.
        /// </summary>
        public int GetEncryptionCount()
        {
            if (this.IsEmpty())
            {
                return 0;
            }
            return this.SelectKey(false).GetPrimaryUserIdFlags();
        }

        public string GetFingerprintText()
        {
            TextBuffer buffer = new TextBuffer();
            this.WriteFingerprint(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// Writes WritePrimarySigners of the secret-preferred ring. WriteSecretSnapshot passes this
        /// output to the passphrase provider.
        /// </summary>
        public void WriteFingerprint(TextBuffer output)
        {
            if (this.IsEmpty())
            {
                return;
            }
            this.SelectKey(true).WritePrimarySigners(output);
        }

        /// <summary>
        /// With a monitor set, the user ID is only forwarded to it, and no lookup or ring change
        /// happens. Without a monitor but with a keyring, the ID becomes the default and the rings
        /// of its match replace the current ones, or 114 is thrown. With neither, the call does
        /// nothing.
        /// </summary>
        public void AddUserId(string userId)
        {
            if (this.monitor != null)
            {
                this.monitor.ProcessUserIdData(userId);
                return;
            }
            if (this.keyring != null)
            {
                this.defaultUserId.SetText(userId);
                PgpKeyManager found = this.FindKeyById(userId);
                if (found == null)
                {
                    throw new PgpException(114, PgpCryptoHelper.GetErrorDescription(114));
                }
                this.CopyKeysFrom(found);
            }
        }

        public string GetSignerText()
        {
            TextBuffer buffer = new TextBuffer();
            this.WriteSigner(buffer);
            return buffer.GetText();
        }

        public void WriteSigner(TextBuffer output)
        {
            // Proceeds when at least one ring exists.
            if (!(this.HasPublicKey() || this.HasSecretKey()))
            {
                return;
            }
            TextBuffer buffer = new TextBuffer();
            // GetPublicKeyRing may create and keep a public ring copied from the secret one as a
            // side effect of this export.
            TransferableKey.ExportKey(this.GetPublicKeyRing(), buffer);
            // The exported bytes are encoded into output with block type 1. WriteRevoker uses type
            // 2 for the secret ring.
            ArmoredStream.EncodeBlock(output, buffer.GetBytes(), buffer.GetLength(), 1);
        }

        public string GetRevokerText()
        {
            TextBuffer buffer = new TextBuffer();
            this.WriteRevoker(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// Writes nothing without a secret ring. Otherwise it exports the secret ring and encodes
        /// it with EncodeBlock type 2.
        /// </summary>
        public void WriteRevoker(TextBuffer output)
        {
            if (!this.HasSecretKey())
            {
                return;
            }
            TextBuffer buffer = new TextBuffer();
            TransferableKey.ExportKey(this.GetSecretKeyRing(), buffer);
            ArmoredStream.EncodeBlock(output, buffer.GetBytes(), buffer.GetLength(), 2);
        }

        public byte[] GetKeyBytes()
        {
            TextBuffer buffer = new TextBuffer();
            this.WriteKeyBytes(buffer);
            return buffer.GetBytes();
        }

        /// <summary>
        /// Public ring first, then secret, exported together through ExportKeys. Nothing is written
        /// when neither ring exists. Unlike WriteSigner and WriteRevoker, the result does not go
        /// through EncodeBlock.
        /// </summary>
        public void WriteKeyBytes(TextBuffer output)
        {
            ObjectList keys = new ObjectList();
            if (this.HasPublicKey())
            {
                keys.Add(this.GetPublicKeyRing());
            }
            if (this.HasSecretKey())
            {
                keys.Add(this.GetSecretKeyRing());
            }
            if (keys.GetCount() <= 0)
            {
                return;
            }
            TransferableKey.ExportKeys(keys, output);
        }

        public void AddKeyBytes(byte[] data)
        {
            // data must not be null, because Length is read here before AddKeyBytesRange's null
            // check runs.
            this.AddKeyBytesRange(data, 0, data.Length);
        }

        /// <summary>
        /// Returns silently for null data or a length of zero or less. Otherwise the keyring is
        /// replaced by one loaded from the given range, and the rings of the match for "*"
        /// overwrite both current rings. Earlier rings are dropped even if the match holds only one
        /// ring.
        /// </summary>
        public void AddKeyBytesRange(byte[] data, int offset, int length)
        {
            if (data == null || length <= 0)
            {
                return;
            }
            this.defaultUserId.SetText("*");
            this.CreateKeyring();
            // The range is taken through StringHelper.CopyRange, so the keyring receives an array
            // starting at index 0 whose useful length is length.
            this.AddKeyringBytes(StringHelper.CopyRange(data, offset, length), length);
            PgpKeyManager found = this.FindKeyById("*");
            if (found == null)
            {
                throw new PgpException(114, PgpCryptoHelper.GetErrorDescription(114));
            }
            this.CopyKeysFrom(found);
        }

        /// <summary>
        /// No IsEmpty guard here or in the next two methods, so on an empty instance SelectKey
        /// throws PgpException 508.
        /// </summary>
        public void WriteOwnerTrust(TextBuffer output)
        {
            this.SelectKey(true).WriteUserIdHeader(output);
        }

        /// <summary>
        /// Writes WriteUserIdBody of the secret-preferred ring.
        /// </summary>
        public void WriteRevocation(TextBuffer output)
        {
            this.SelectKey(true).WriteUserIdBody(output);
        }

        /// <summary>
        /// Writes WriteUserIdTrailer of the secret-preferred ring.
        /// </summary>
        public void WriteExpiration(TextBuffer output)
        {
            this.SelectKey(true).WriteUserIdTrailer(output);
        }

        /// <summary>
        /// Returns HasRevocationKey of the public-preferred ring, and throws 508 when no ring is
        /// loaded.
        /// </summary>
        public bool IsEncryptionCapable()
        {
            return this.SelectKey(false).HasRevocationKey();
        }

        public string GetPassphraseText()
        {
            TextBuffer buffer = new TextBuffer();
            this.WritePassphrase(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// Writes WriteRevocationReasons of the public-preferred ring.
        /// </summary>
        public void WritePassphrase(TextBuffer output)
        {
            if (this.IsEmpty())
            {
                return;
            }
            this.SelectKey(false).WriteRevocationReasons(output);
        }

        /// <summary>
        /// Returns GetRevocationType of the public-preferred ring, and 0 when empty.
        /// </summary>
        public int GetSubkeyFlags()
        {
            if (this.IsEmpty())
            {
                return 0;
            }
            return this.SelectKey(false).GetRevocationType();
        }

        public string GetIssuerText()
        {
            TextBuffer buffer = new TextBuffer();
            this.WriteIssuer(buffer);
            return buffer.GetText();
        }

        /// <summary>
        /// Writes WriteRevocationReason of the public-preferred ring.
        /// </summary>
        public void WriteIssuer(TextBuffer output)
        {
            if (this.IsEmpty())
            {
                return;
            }
            this.SelectKey(false).WriteRevocationReason(output);
        }

        public bool IsEmpty()
        {
            return this.secretKey == null && this.publicKey == null;
        }

        /// <summary>
        /// Drops both rings, the keyring, the monitor and the provider, and empties the passphrase
        /// and description. defaultUserId survives, so GetDefaultUserId still returns the last ID.
        /// Afterwards FindUserIdKey returns null and AddUserId does nothing.
        /// </summary>
        public void Clear()
        {
            this.publicKey = null;
            this.secretKey = null;
            this.keyring = null;
            this.monitor = null;
            this.passphraseProvider = null;
            this.passphrase.Clear();
            this.description.Clear();
        }

        /// <summary>
        /// Rebinds first, then requires a secret ring and hands ExportSecretKey the ID chosen by
        /// ResolveUserId. Unlike SignKey, no WriteSecretSnapshot call is made here.
        /// </summary>
        public void AddSignature(byte hashAlgorithm, OnePassSignaturePacket onePassSignature, int userIdMode)
        {
            this.RebindAll();
            if (!this.HasSecretKey())
            {
                throw new PgpException(114, "The secret key is not available in the current key.");
            }
            this.GetSecretKeyRing().ExportSecretKey(hashAlgorithm, onePassSignature, this.ResolveUserId(userIdMode), userIdMode);
        }

        /// <summary>
        /// A null hash returns without signing, but only after both rings are rebound. The unlock
        /// text from WriteSecretSnapshot is set on the secret ring and also passed to SignData,
        /// together with the resolved user ID and the detached flag.
        /// </summary>
        public void SignKey(System.Security.Cryptography.HashAlgorithm hash, byte signatureType, SignaturePacket signature, int userIdMode, bool detached)
        {
            this.RebindAll();
            if (hash == null)
            {
                return;
            }
            if (!this.HasSecretKey())
            {
                throw new PgpException(114, "The secret key is not available in the current key.");
            }
            TextBuffer secret = new TextBuffer();
            this.WriteSecretSnapshot(secret);
            this.GetSecretKeyRing().SignData(hash, signatureType, secret.GetText(), signature, this.ResolveUserId(userIdMode), userIdMode, detached);
        }

        /// <summary>
        /// Returns false for a null signature or hash, and throws 114 when no ring exists.
        /// Verification runs on GetPublicKeyRing, which builds a public ring from the secret one
        /// when only that ring is loaded.
        /// </summary>
        public bool VerifySignature(SignaturePacket signature, string userId, System.Security.Cryptography.HashAlgorithm hash)
        {
            this.RebindAll();
            if (signature == null || hash == null)
            {
                return (false);
            }
            if (!(this.HasPublicKey() || this.HasSecretKey()))
            {
                throw new PgpException(114, "The public key is not available in the current key.");
            }
            return this.GetPublicKeyRing().VerifySignature(signature, userId, hash);
        }

        /// <summary>
        /// Returns null rather than throwing when no keyring has been created, for example after
        /// Clear or CreateKeyPair.
        /// </summary>
        internal PgpKeyManager FindUserIdKey(string userId)
        {
            if (this.keyring == null)
            {
                return null;
            }
            return this.FindKeyById(userId);
        }

        /// <summary>
        /// Returns for a null packet. Otherwise it requires a secret ring, unlocks it through
        /// WriteSecretSnapshot, and passes the packet with that text to DecryptSecretKey.
        /// </summary>
        internal void SignWithInfo(PublicKeyEncryptedSessionKeyPacket packet)
        {
            this.RebindAll();
            if (packet == null)
            {
                return;
            }
            if (!this.HasSecretKey())
            {
                throw new PgpException(114, "The secret key is not available in the current key.");
            }
            TextBuffer secret = new TextBuffer();
            this.WriteSecretSnapshot(secret);
            this.GetSecretKeyRing().DecryptSecretKey(packet, secret.GetText());
        }

        /// <summary>
        /// Returns for a null packet. Otherwise EncryptSecretKey runs on the public ring, which may
        /// be derived from the secret one, with the resolved user ID.
        /// </summary>
        internal void EncryptWithInfo(PublicKeyEncryptedSessionKeyPacket packet, int userIdMode)
        {
            this.RebindAll();
            if (packet == null)
            {
                return;
            }
            if (!(this.HasPublicKey() || this.HasSecretKey()))
            {
                throw new PgpException(114, "The public key is not available in the current key.");
            }
            this.GetPublicKeyRing().EncryptSecretKey(packet, this.ResolveUserId(userIdMode), userIdMode);
        }

        /// <summary>
        /// The issuer must hold a secret ring, and its own passphrase buffer or provider supplies
        /// the unlock text. Each of this instance's existing rings receives the same CertifyUserIds
        /// call. When only a secret ring exists, a public ring is then built by copying it.
        /// </summary>
        internal void CertifyUserId(string userId, PgpKeyManager issuer, byte level, int userIdMode)
        {
            this.RebindAll();
            if (!issuer.HasSecretKey())
            {
                throw new PgpException(114, "The secret key is not available in the issuer key.");
            }
            TextBuffer secret = new TextBuffer();
            issuer.WriteSecretSnapshot(secret);
            // muserId is "*" unless userIdMode is 99, in which case it is this instance's default
            // user ID.
            string muserId = this.ResolveUserId(userIdMode);
            if (this.HasPublicKey())
            {
                this.GetPublicKeyRing().CertifyUserIds(issuer.GetSecretKeyRing(), secret.GetText(), level, userId, muserId, userIdMode);
            }
            if (this.HasSecretKey())
            {
                this.GetSecretKeyRing().CertifyUserIds(issuer.GetSecretKeyRing(), secret.GetText(), level, userId, muserId, userIdMode);
                if (!this.HasPublicKey())
                {
                    TransferableKey publicRing = new TransferableKey();
                    this.SetPublicKeyRing(publicRing);
                    this.GetSecretKeyRing().CopyTo(this.GetPublicKeyRing());
                }
            }
        }

        /// <summary>
        /// Requires the monitor, otherwise throws 508. For each subkey of the secret-preferred
        /// ring, the three scratch buffers are cleared and refilled, then one WriteKeyDetails call
        /// reports that subkey. No subkeys means no calls.
        /// </summary>
        internal void RefreshUserIds()
        {
            this.RebindAll();
            if (this.monitor == null)
            {
                throw new PgpException(508, "No UserIdSetMonitor, should not happen!");
            }
            TextBuffer created = new TextBuffer();
            TextBuffer expires = new TextBuffer();
            TextBuffer usage = new TextBuffer();
            ObjectList subkeys = this.SelectKey(true).GetSubkeys();
            for (int i = 0; i < subkeys.GetCount(); i++)
            {
                PgpSubkey subkey = (PgpSubkey)subkeys.Get(i);
                long creationTime = subkey.GetSubkeyCreationTime();
                created.Clear();
                expires.Clear();
                usage.Clear();
                // The usage text is built from the subkey's GetKeyVersion value through
                // AppendKeyUsageFlags.
                PgpCryptoHelper.AppendKeyUsageFlags(subkey.GetKeyVersion(), usage);
                // Creation time uses the dd-MMM-yyyy HH:mm:ss pattern, the same pattern
                // RefreshSignatures uses for its dates.
                PgpCryptoHelper.AppendFormattedDateTime(creationTime, "dd-MMM-yyyy HH:mm:ss", created);
                // The expiry text is derived from the subkey's key ID value and its creation time.
                PgpCryptoHelper.AppendFormattedTime(subkey.GetKeyId(), creationTime, expires);
                this.monitor.WriteKeyDetails(subkey.GetKeyText(), subkey.GetKeyHex(), PgpCryptoHelper.GetPublicKeyAlgorithmName(subkey.GetKeyBits()), subkey.GetKeyIdLength(), subkey.GetCurveName(), subkey.GetKeyVersion(), usage.GetText(), created.GetText(), expires.GetText(), subkey.HasEncryptionFlag());
            }
        }

        /// <summary>
        /// Requires the monitor, otherwise throws 508. It makes two passes over the
        /// public-preferred ring: first its revocations, then each user ID with its signatures.
        /// Every entry produces one WriteSignatureDetails call. Signers are looked up through the
        /// monitor first, then in the keyring if one exists.
        /// </summary>
        internal void RefreshSignatures()
        {
            this.RebindAll();
            if (this.monitor == null)
            {
                throw new PgpException(508, "No UserIdSetMonitor, should not happen!");
            }
            TextBuffer date = new TextBuffer();
            TextBuffer fingerprint = new TextBuffer();
            TextBuffer keyIdText = new TextBuffer();
            // signerText is set only when a signer is found and is not cleared between entries. An
            // entry without a signer therefore reports the text left over from an earlier entry.
            TextBuffer signerText = new TextBuffer();
            TransferableKey key = this.SelectKey(false);
            ObjectList revocations = key.GetRevocations();
            for (int i = 0; i < revocations.GetCount(); i++)
            {
                fingerprint.Clear();
                keyIdText.Clear();
                PgpRevocation revocation = (PgpRevocation)revocations.Get(i);
                PgpKeyManager signer = this.monitor.FindKey(revocation.GetHex());
                if (signer == null && this.keyring != null)
                {
                    signer = this.FindKeyById(revocation.GetHex());
                }
                // Unknown signer: the revocation's own hex becomes the key ID text and its state
                // is set to 3.
                if (signer == null)
                {
                    keyIdText.SetText(revocation.GetHex());
                    revocation.SetState(3);
                }
                else
                {
                    signer.WriteFingerprint(fingerprint);
                    signer.WritePrimary(keyIdText);
                    signerText.SetText(signer.GetArmoredPublicKey());
                    // States 2 and 4 are kept. Any other state is recomputed by checking the
                    // revocation signature against the signing key packet, so state 0 with a valid
                    // check becomes 2 and with a failing check becomes 1.
                    if ((revocation.GetState() != 2) && (revocation.GetState() != 4))
                    {
                        SignaturePacket signature = revocation.GetRevocationSig();
                        PublicKeyPacket signingKey = revocation.GetSigningKey();
                        if (this.GetPublicKeyRing().IsValidCertification(signer.GetPublicKeyRing(), signature, (Packet)signingKey))
                        {
                            revocation.SetState(2);
                        } else
                        {
                            revocation.SetState(1);
                        }
                    }
                }
                date.Clear();
                PgpCryptoHelper.AppendFormattedDateTime(revocation.GetRevocationTime(), "dd-MMM-yyyy HH:mm:ss", date);
                this.WriteFingerprint(fingerprint);
                this.monitor.WriteSignatureDetails(fingerprint.GetText(), keyIdText.GetText(), fingerprint.GetText(), PgpCryptoHelper.GetPublicKeyAlgorithmName(revocation.GetVersion()), signerText.GetText(), PgpCryptoHelper.GetHashAlgorithmName(revocation.GetAlgorithm()), date.GetText(), revocation.GetSignatureType(), revocation.GetState());
            }
            ObjectList userIds = key.GetUserIds();
            for (int i = 0; i < userIds.GetCount(); i++)
            {
                PgpKey userIdKey = (PgpKey)userIds.Get(i);
                string userIdText = userIdKey.GetUserIdText();
                // An initialized user ID first gets a line about this key itself: its trimmed key
                // ID, its fingerprint, key.GetKeyIdHex as signer text, and the fixed values 19 for
                // signature type and 2 for state.
                if (userIdKey.IsInitialized())
                {
                    keyIdText.Clear();
                    this.WriteSecretKey(keyIdText);
                    fingerprint.Clear();
                    this.WriteFingerprint(fingerprint);
                    date.Clear();
                    PgpCryptoHelper.AppendFormattedDateTime(userIdKey.GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", date);
                    this.monitor.WriteSignatureDetails(userIdText, keyIdText.GetText(), fingerprint.GetText(), PgpCryptoHelper.GetPublicKeyAlgorithmName(userIdKey.GetVersion()), key.GetKeyIdHex(), PgpCryptoHelper.GetHashAlgorithmName(userIdKey.GetAlgorithmCode()), date.GetText(), 19, 2);
                }
                for (int i1 = 0; i1 < userIdKey.GetSignatureCount(); i1++)
                {
                    // Only signatures flagged 0 are resolved and checked. Entries already flagged
                    // keep their flag and their stored preferred-server text. Unknown signer gives
                    // 3, a valid certification over the user ID packet gives 2, and a failing one
                    // gives 1.
                    if (userIdKey.GetKeyFlagAt(i1) == 0)
                    {
                        PgpKeyManager signer = this.monitor.FindKey(userIdKey.GetSignatureHex(i1));
                        if (signer == null && this.keyring != null)
                        {
                            signer = this.FindKeyById(userIdKey.GetSignatureHex(i1));
                        }
                        if (signer == null)
                        {
                            userIdKey.SetKeyFlagAt(i1, 3);
                        }
                        else
                        {
                            SignaturePacket signature = userIdKey.GetSignature(i1);
                            UserIdPacket userIdPacket = userIdKey.GetUserId();
                            if (this.GetPublicKeyRing().IsValidCertification(signer.GetPublicKeyRing(), signature, (Packet)userIdPacket))
                            {
                                userIdKey.SetKeyFlagAt(i1, 2);
                            } else
                            {
                                userIdKey.SetKeyFlagAt(i1, 1);
                            }
                            signerText.SetText(signer.GetArmoredPublicKey());
                            fingerprint.Clear();
                            signer.WriteFingerprint(fingerprint);
                            // The signer's fingerprint is stored per signature, so later reports
                            // of this entry show it even after the flag stops being 0.
                            userIdKey.SetPreferredServer(i1, fingerprint.GetText());
                        }
                    }
                    date.Clear();
                    PgpCryptoHelper.AppendFormattedDateTime(userIdKey.GetSignatureTime(i1), "dd-MMM-yyyy HH:mm:ss", date);
                    // Every signature is reported, checked or not, with its flag value after any
                    // update in this pass.
                    this.monitor.WriteSignatureDetails(userIdText, userIdKey.GetSignatureHex(i1), userIdKey.GetPreferredServer(i1), PgpCryptoHelper.GetPublicKeyAlgorithmName(userIdKey.GetSignatureVersion(i1)), signerText.GetText(), PgpCryptoHelper.GetHashAlgorithmName(userIdKey.GetSignatureAlgorithm(i1)), date.GetText(), userIdKey.GetSignatureType(i1), userIdKey.GetKeyFlagAt(i1));
                }
            }
        }

        /// <summary>
        /// Requires a secret ring and unlocks it. CreateSubkey receives the publicKey field as it
        /// stands, possibly null, not the result of GetPublicKeyRing. Afterwards a missing public
        /// ring is built from the secret one.
        /// </summary>
        internal void AddSubkey(string algorithm, string curveName, int keyBits, int usageFlags, uint expiration, byte hashAlgorithm)
        {
            this.RebindAll();
            if (!this.HasSecretKey())
            {
                throw new PgpException(114, "The secret key is not available in the current key.");
            }
            TextBuffer secret = new TextBuffer();
            this.WriteSecretSnapshot(secret);
            this.GetSecretKeyRing().CreateSubkey(secret.GetText(), algorithm, curveName, keyBits, usageFlags, expiration, hashAlgorithm, this.publicKey);
            if (!this.HasPublicKey())
            {
                TransferableKey publicRing = new TransferableKey();
                this.SetPublicKeyRing(publicRing);
                this.GetSecretKeyRing().CopyTo(this.GetPublicKeyRing());
            }
        }

        /// <summary>
        /// The progress message is sent before the secret-key check, so it also goes out when the
        /// call then throws. For example, 86400 produces Changing expiration time to "86400 sec".
        /// The secret ring is updated first, with itself as signer. Then the public ring gets the
        /// same update, or is created by copying the secret ring.
        /// </summary>
        internal void ChangeExpiration(uint seconds)
        {
            TextBuffer message = new TextBuffer();
            this.RebindAll();
            message.SetText("Changing expiration time to \"");
            message.AppendNumber((long)seconds);
            message.Add(" sec\"");
            this.NotifyProgress(message.GetText());
            if (!this.HasSecretKey())
            {
                throw new PgpException(114, "The secret key is not available in the current key.");
            }
            TextBuffer secret = new TextBuffer();
            this.WriteSecretSnapshot(secret);
            this.GetSecretKeyRing().SetKeyExpiration(this.GetSecretKeyRing(), secret.GetText(), seconds);
            if (this.HasPublicKey())
            {
                this.GetPublicKeyRing().SetKeyExpiration(this.GetSecretKeyRing(), secret.GetText(), seconds);
            }
            else
            {
                TransferableKey publicRing = new TransferableKey();
                this.SetPublicKeyRing(publicRing);
                this.GetSecretKeyRing().CopyTo(this.GetPublicKeyRing());
            }
            this.NotifyProgress("The expiration time is changed");
        }

        /// <summary>
        /// The secret-key check comes before the pattern check, which throws 121 when
        /// MatchesUserIdPattern rejects userId. SignUserId runs on the secret ring, then on the
        /// public ring; if there is no public ring, one is copied from the secret ring.
        /// </summary>
        internal void ChangeOwnerTrust(string userId, byte trust)
        {
            this.RebindAll();
            if (!this.HasSecretKey())
            {
                throw new PgpException(114, "The secret key is not available in the current key.");
            }
            if (!PgpCryptoHelper.MatchesUserIdPattern(userId))
            {
                throw new PgpException(121, PgpCryptoHelper.GetErrorDescription(121));
            }
            TextBuffer secret = new TextBuffer();
            this.WriteSecretSnapshot(secret);
            this.GetSecretKeyRing().SignUserId(this.GetSecretKeyRing(), secret.GetText(), trust, userId);
            if (this.HasPublicKey())
            {
                this.GetPublicKeyRing().SignUserId(this.GetSecretKeyRing(), secret.GetText(), trust, userId);
                return;
            }
            TransferableKey publicRing = new TransferableKey();
            this.SetPublicKeyRing(publicRing);
            this.GetSecretKeyRing().CopyTo(this.GetPublicKeyRing());
        }

        /// <summary>
        /// Both keys are rebound, and the revoker's text is taken from its WritePrimary output
        /// before any check. If the secret ring already lists that text through IsRevoker, 114 is
        /// thrown before any unlock. Otherwise the same AddRevoker call goes to the secret ring and
        /// then to the public ring, or a public ring is copied.
        /// </summary>
        internal void AddRevoker(PgpKeyManager revoker, bool sensitive, byte hashAlgorithm, int userIdMode)
        {
            TextBuffer revokerFingerprint = new TextBuffer();
            this.RebindAll();
            revoker.RebindAll();
            revoker.WritePrimary(revokerFingerprint);
            if (!this.HasSecretKey())
            {
                throw new PgpException(114, "The secret key is not available in the current key.");
            }
            if (this.GetSecretKeyRing().IsRevoker(revokerFingerprint.GetText()))
            {
                throw new PgpException(114, "This key has already been designated as a revoker");
            }
            TextBuffer secret = new TextBuffer();
            string fingerPrint = this.ResolveUserId(userIdMode);
            this.WriteSecretSnapshot(secret);
            this.GetSecretKeyRing().AddRevoker(this.GetSecretKeyRing(), secret.GetText(), hashAlgorithm, revokerFingerprint.GetText(), sensitive, fingerPrint, userIdMode);
            if (this.HasPublicKey())
            {
                this.GetPublicKeyRing().AddRevoker(this.GetSecretKeyRing(), secret.GetText(), hashAlgorithm, revokerFingerprint.GetText(), sensitive, fingerPrint, userIdMode);
                return;
            }
            TransferableKey publicRing = new TransferableKey();
            this.SetPublicKeyRing(publicRing);
            this.GetSecretKeyRing().CopyTo(this.GetPublicKeyRing());
        }

        /// <summary>
        /// The argument must be a key whose public ring reports IsRevoked, otherwise 508 is thrown.
        /// Its public ring is imported into each ring this instance holds. Nothing is rebound or
        /// unlocked here.
        /// </summary>
        internal void RemoveRevocation(PgpKeyManager revocationKey)
        {
            if (!revocationKey.IsRevocationKey() || !revocationKey.HasPublicKey())
            {
                throw new PgpException(508, "Not revocation cert key, should not happen!");
            }
            if (this.HasPublicKey())
            {
                this.publicKey.ImportRevocation(revocationKey.GetPublicKeyRing());
            }
            if (this.HasSecretKey())
            {
                this.secretKey.ImportRevocation(revocationKey.GetPublicKeyRing());
            }
        }

        /// <summary>
        /// Both keys are rebound, and the issuer must hold a secret ring. Each existing ring of
        /// this instance receives the same RevokeKey call with the issuer's ring, the unlock text,
        /// the user ID, the hash, and the reason code and text. A secret-only key then gets a
        /// copied public ring.
        /// </summary>
        internal void CertifyKey(PgpKeyManager issuer, string userId, byte hashAlgorithm, int reasonCode, string reasonText, int userIdMode)
        {
            this.RebindAll();
            issuer.RebindAll();
            if (!issuer.HasSecretKey())
            {
                throw new PgpException(114, "The secret key is not available in the current key.");
            }
            TextBuffer secret = new TextBuffer();
            issuer.WriteSecretSnapshot(secret);
            string muserId = this.ResolveUserId(userIdMode);
            if (this.HasPublicKey())
            {
                this.GetPublicKeyRing().RevokeKey(issuer.GetSecretKeyRing(), secret.GetText(), userId, hashAlgorithm, reasonCode, reasonText, muserId, userIdMode);
            }
            if (this.HasSecretKey())
            {
                this.GetSecretKeyRing().RevokeKey(issuer.GetSecretKeyRing(), secret.GetText(), userId, hashAlgorithm, reasonCode, reasonText, muserId, userIdMode);
                if (!this.HasPublicKey())
                {
                    TransferableKey publicRing = new TransferableKey();
                    this.SetPublicKeyRing(publicRing);
                    this.GetSecretKeyRing().CopyTo(this.GetPublicKeyRing());
                }
            }
        }

        /// <summary>
        /// keyId must be accepted by HasUserId, that is by HasKeyOrSubkey on either ring, otherwise
        /// 508 is thrown. The certificate then comes from GetPublicKeyRing, which may build a
        /// public ring first.
        /// </summary>
        internal void WriteRevocationCert(string keyId, TextBuffer output)
        {
            if (!this.HasUserId(keyId))
            {
                throw new PgpException(508, "Cannot generate revocation cert, should not happen!");
            }
            this.GetPublicKeyRing().WriteRevocationCertificate(keyId, output);
        }

        /// <summary>
        /// Two progress messages surround the change, and the first one goes out before the
        /// secret-key check. The current unlock text and newPassphrase go to ChangePassword. The
        /// passphrase buffer keeps the old text, so later snapshots use it unless SetKeyId is
        /// called.
        /// </summary>
        internal void ChangePassphrase(string newPassphrase, bool protect)
        {
            this.RebindAll();
            this.NotifyProgress("Changing passphrase");
            if (!this.HasSecretKey())
            {
                throw new PgpException(114, "The secret key is not available in the current key.");
            }
            TextBuffer secret = new TextBuffer();
            this.WriteSecretSnapshot(secret);
            this.GetSecretKeyRing().ChangePassword(secret.GetText(), newPassphrase, protect);
            this.NotifyProgress("The passphrase is changed");
        }

        /// <summary>
        /// Produces the unlock text and sets it on the secret ring. Callers check HasSecretKey
        /// first, because GetSecretKeyRing returns null otherwise.
        /// </summary>
        internal void WriteSecretSnapshot(TextBuffer output)
        {
            this.RebindAll();
            if (this.passphraseProvider != null)
            {
                output.SetText(this.GetKeyIdText());
                // The provider receives this key's WriteFingerprint output, its trimmed key ID
                // text and a one-element array holding the stored text. Whatever element 0 holds
                // afterwards is set on the ring and written to output.
                string[] strArray = new string[]{output.GetText()};
                TextBuffer fingerprint = new TextBuffer();
                TextBuffer keyIdText = new TextBuffer();
                this.WriteFingerprint(fingerprint);
                this.WriteSecretKey(keyIdText);
                this.passphraseProvider.ReadSubpackets(fingerprint.GetText(), keyIdText.GetText(), strArray);
                this.GetSecretKeyRing().SetSecretPassword(strArray[0]);
                output.SetText(strArray[0]);
                return;
            }
            // Without a provider, the stored text is used as is.
            this.GetSecretKeyRing().SetSecretPassword(this.GetKeyIdText());
            output.SetText(this.GetKeyIdText());
        }

        /// <summary>
        /// Returns false when there is no secret ring or when SetSecretPassword throws any
        /// exception. A candidate that does not throw stays set on the ring. The passphrase buffer
        /// is left unchanged.
        /// </summary>
        internal bool TryUnlock(string candidate)
        {
            this.RebindAll();
            if (this.GetSecretKeyRing() == null)
            {
                return (false);
            }
            try
            {
                this.GetSecretKeyRing().SetSecretPassword(candidate);
            }
            catch (System.Exception)
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Builds and keeps a public ring copied from the secret one on first use. After such a
        /// call HasPublicKey is true even though no public ring was loaded. Returns null when
        /// neither ring exists.
        /// </summary>
        internal TransferableKey GetPublicKeyRing()
        {
            if (this.publicKey == null && this.HasSecretKey())
            {
                this.publicKey = new TransferableKey();
                // The new ring is assigned to the field before the copy, so it is kept even if
                // CopyTo throws.
                this.GetSecretKeyRing().CopyTo(this.publicKey);
            }
            return this.publicKey;
        }

        internal void SetPublicKeyRing(TransferableKey key)
        {
            this.publicKey = key;
        }

        internal TransferableKey GetSecretKeyRing()
        {
            return this.secretKey;
        }

        internal void SetSecretKeyRing(TransferableKey key)
        {
            this.secretKey = key;
        }

        /// <summary>
        /// Only keyrings created after this call get the handler, because CreateKeyring reads the
        /// field at creation time.
        /// </summary>
        internal void SetMonitor(PgpPacketHandler handler)
        {
            this.monitor = handler;
        }

        internal void SetPassphraseProvider(PgpHandlerBase provider)
        {
            this.passphraseProvider = provider;
        }

        /// <summary>
        /// Tests HasUserIdentity on the secret ring first, then on the public ring. False when
        /// neither ring exists.
        /// </summary>
        internal bool HasKeyId(string keyId)
        {
            if (this.secretKey != null && this.secretKey.HasUserIdentity(keyId))
            {
                return (true);
            }
            if (this.publicKey != null && this.publicKey.HasUserIdentity(keyId))
            {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Tests HasKeyOrSubkey on the secret ring first, then on the public ring.
        /// WriteRevocationCert depends on this check.
        /// </summary>
        internal bool HasUserId(string userId)
        {
            if (this.secretKey != null && this.secretKey.HasKeyOrSubkey(userId))
            {
                return (true);
            }
            if (this.publicKey != null && this.publicKey.HasKeyOrSubkey(userId))
            {
                return (true);
            }
            return (false);
        }

        /// <summary>
        /// Acts only when both rings exist. Direction 1 copies state from the secret ring into the
        /// public ring, direction 2 copies it the other way, and any other value does nothing.
        /// </summary>
        internal void MergeKeyRings(int direction)
        {
            if (this.HasPublicKey() && this.HasSecretKey())
            {
                if (direction == 1)
                {
                    this.publicKey.CopyStateFrom(this.secretKey);
                    return;
                }
                if (direction == 2)
                {
                    this.secretKey.CopyStateFrom(this.publicKey);
                    return;
                }
            }
        }

        /// <summary>
        /// With preferSecret, the order is secret then public; without it, public then secret. For
        /// example, a key holding only a secret ring returns it either way. With neither ring, 508
        /// is thrown, which is why the public readers check IsEmpty first.
        /// </summary>
        private TransferableKey SelectKey(bool preferSecret)
        {
            if (preferSecret && (this.secretKey != null))
            {
                return this.secretKey;
            }
            if (this.publicKey != null)
            {
                return this.publicKey;
            }
            if (this.secretKey != null)
            {
                return this.secretKey;
            }
            throw new PgpException(508, "No PGPKey, should not happen!");
        }

        /// <summary>
        /// Mode 99 returns the stored default user ID, and any other mode returns "*". For example,
        /// after LoadFromFiles(dir, "Key A"), mode 99 yields "Key A" and mode 0 yields "*".
        /// </summary>
        private string ResolveUserId(int userIdMode)
        {
            if (userIdMode != 99)
            {
                return "*";
            }
            return this.GetDefaultUserId();
        }

        /// <summary>
        /// Both references are shared with the other instance, so method calls that change a ring
        /// act on the same object seen through either instance.
        /// </summary>
        private void CopyKeysFrom(PgpKeyManager other)
        {
            this.SetSecretKeyRing(other.secretKey);
            this.SetPublicKeyRing(other.publicKey);
        }

        /// <summary>
        /// Calls RebindKeys on each ring that exists. Most editing and verifying methods call this
        /// first.
        /// </summary>
        private void RebindAll()
        {
            if (this.publicKey != null)
            {
                this.publicKey.RebindKeys();
            }
            if (this.secretKey != null)
            {
                this.secretKey.RebindKeys();
            }
        }

        /// <summary>
        /// Sends the text to the monitor's ProcessKeyUserId, and does nothing without a monitor.
        /// </summary>
        private void NotifyProgress(string message)
        {
            if (this.monitor != null)
            {
                this.monitor.ProcessKeyUserId(message);
            }
        }

        /// <summary>
        /// Replaces any earlier keyring, so keys from previous loads can no longer be found through
        /// FindKeyById.
        /// </summary>
        internal void CreateKeyring()
        {
            this.keyring = new KeyringManager();
            this.keyring.SetListener(this.monitor);
        }

        internal void AddKeyringFiles(string directory, string publicRing, string secretRing)
        {
            if (this.keyring == null)
            {
                throw new PgpException(508, "keyring is null, should not happen!");
            }
            // The files are checked before they are loaded, so a failing check stops the load.
            this.keyring.CheckKeyringFiles(directory, publicRing, secretRing);
            this.keyring.LoadKeyFiles(directory, publicRing, secretRing);
        }

        internal void AddKeyringBytes(byte[] data, int length)
        {
            if (this.keyring == null)
            {
                throw new PgpException(508, "keyring is null, should not happen!");
            }
            this.keyring.LoadKeyBytes(data, length);
        }

        internal void AddKeyringByteArrays(byte[] publicData, int publicLength, byte[] secretData, int secretLength)
        {
            if (this.keyring == null)
            {
                throw new PgpException(508, "keyring is null, should not happen!");
            }
            this.keyring.LoadKeyData(publicData, publicLength, secretData, secretLength);
        }

        /// <summary>
        /// Throws 508 when no keyring exists. Otherwise it returns what the keyring's FindKey
        /// returns, which the callers treat as null when nothing matches.
        /// </summary>
        internal PgpKeyManager FindKeyById(string userId)
        {
            if (this.keyring == null)
            {
                throw new PgpException(508, "keyring is null, should not happen!");
            }
            return this.keyring.FindKey(userId);
        }

        /// <summary>
        /// Rebuilds the description buffer. It writes a key ID header from WriteSecretKey, then an
        /// optional secret packet dump and an optional public packet dump, each replaced by a
        /// placeholder line when its ring is missing, all with CRLF line ends. The public check
        /// reads the field directly, so a secret-only key reports No Public Key. For example, with
        /// only includePublic and no public ring, the text is the header followed by "&gt;No Public
        /// Key".
        /// </summary>
        public string Describe(bool verbose, bool includePublic, bool includeSecret)
        {
            this.description.Clear();
            this.description.Add("[KeyId: ");
            this.WriteSecretKey(this.description);
            this.description.Add("]\r\n");
            if (includeSecret)
            {
                if (this.secretKey != null)
                {
                    this.description.Add(">Secret Key:\r\n");
                    ObjectList packets = new ObjectList();
                    TransferableKey.CollectPackets(this.secretKey, false, packets);
                    Packet.WritePackets(this.description, packets, verbose);
                }
                else
                {
                    this.description.Add(">No Secret Key\r\n");
                }
            }
            if (includePublic)
            {
                if (this.publicKey != null && includePublic)
                {
                    this.description.Add(">Public Key:\r\n");
                    ObjectList publicPackets = new ObjectList();
                    TransferableKey.CollectPackets(this.publicKey, false, publicPackets);
                    Packet.WritePackets(this.description, publicPackets, verbose);
                }
                else
                {
                    this.description.Add(">No Public Key\r\n");
                }
            }
            return (this.description.GetText());
        }

        public override string ToString()
        {
            // Uses the most detailed form: verbose, with both the public and the secret sections.
            return this.Describe(true, true, true);
        }

        /// <summary>
        /// Builds the secret ring with CreateSecretKey, stores the passphrase so later snapshots
        /// can unlock it, then copies the secret ring into a fresh public ring. No keyring or
        /// monitor is set, so AddUserId does nothing and FindUserIdKey returns null until a load
        /// method runs.
        /// </summary>
        public static PgpKeyManager CreateKeyPair(string userId, string passphrase, int keyBits, byte keyAlgorithm, byte symmetricAlgorithm, byte hashAlgorithm, int subkeyBits, byte subkeyAlgorithm, int curve, int subkeyCurve, int usageFlags, uint expiration, bool includeSubkey, bool exportable)
        {
            PgpKeyManager key = new PgpKeyManager();
            key.publicKey = new TransferableKey();
            key.secretKey = TransferableKey.CreateSecretKey(userId, passphrase, keyBits, keyAlgorithm, symmetricAlgorithm, hashAlgorithm, subkeyBits, subkeyAlgorithm, curve, subkeyCurve, usageFlags, expiration, includeSubkey, exportable);
            key.passphrase.SetText(passphrase);
            key.secretKey.CopyTo(key.publicKey);
            return key;
        }
    }
}
