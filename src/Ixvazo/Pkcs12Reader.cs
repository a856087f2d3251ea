/*
 * Loads a PKCS#12 store. The PFX is decoded, and each safe-contents block, plain or
 * password-encrypted, is walked. Certificate bags and shrouded key bags become parallel lists of
 * certificates and PEM keys, each with its localKeyId and friendlyName attributes. Decryption goes
 * through DecryptWithPasswordFallback, which tries both encodings of an empty password, and
 * through DecryptContent, which handles PBES2 and the legacy PKCS#12 schemes; both read the
 * password field set by LoadPkcs12. The first certificate becomes PrimaryCertificate, and the key
 * of the first certificate whose localKeyId finds a key becomes PrivateKey, with EnsureKey as the
 * fallback.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo {
    /// <summary>
    /// PKCS12-Identitätsspeicher
    /// </summary>
    internal sealed class Pkcs12Reader {
        /// <summary>
        /// The first certificate after loading; CertificateStore2.SelectBySubject may replace it
        /// with the one that matches a subject.
        /// </summary>
        public CertificateWrapper PrimaryCertificate;

        /// <summary>
        /// Certificates in bag order; index i matches CertificateLocalKeyIds and
        /// CertificateFriendlyNames, since all three are appended together.
        /// </summary>
        public ObjectList Certificates = new ObjectList();

        /// <summary>
        /// localKeyId as text from ReadAttribute, or "" when absent, matched against KeyLocalKeyIds
        /// by GetAttributeValue.
        /// </summary>
        public ObjectList CertificateLocalKeyIds = new ObjectList();

        public ObjectList CertificateFriendlyNames = new ObjectList();

        /// <summary>
        /// PEM text of each decrypted shrouded key; index i matches KeyLocalKeyIds and
        /// KeyFriendlyNames.
        /// </summary>
        public ObjectList PrivateKeys = new ObjectList();

        public ObjectList KeyLocalKeyIds = new ObjectList();
        public ObjectList KeyFriendlyNames = new ObjectList();
        public byte[] RawData = SecurityProvider.EmptyBytes;

        /// <summary>
        /// Stays null when no certificate's localKeyId finds a key; EnsureKey fills it later.
        /// </summary>
        public KeyContainer PrivateKey;
        /// <summary>
        /// Read by DecryptContent for every decryption; DecryptWithPasswordFallback swaps it
        /// briefly and restores it.
        /// </summary>
        private System.String password = "";
        /// <summary>
        /// Algorithm OID of the most recently decrypted key; each shrouded key overwrites it.
        /// </summary>
        private System.String keyAlgorithmOid = "";
        public void LoadPkcs12(byte[] data, System.String storePassword) {
            /*Die PKCS12-Identität laden*/
            if (data == null || data.Length == 0) {
                // Null or empty input returns without error, leaving the lists empty and
                // PrimaryCertificate null.
                return;
            }
            // Input that fails the StringHelper.IsBinary check is first converted with
            // StringHelper.DecodeByCode, so both binary and text-encoded stores are accepted.
            if (!StringHelper.IsBinaryEncoding(data)) {
                data = StringHelper.DecodeText(1, data);
            }
            // Must be assigned before any block is decrypted.
            password = storePassword;
            EncryptedContentWithParams pfx = new EncryptedContentWithParams();
            pfx.DecodeComplete(data);
            ContentInfoList contents = new ContentInfoList();
            // Only an octet-string body is read. Otherwise contents stays empty, no certificate is
            // found and the load fails with the "error" exception.
            if (pfx.ContentType.Body.Value is BerOctetString) {
                contents.DecodeComplete(((BerOctetString)pfx.ContentType.Body.Value).content);
            }
            for (System.Int32 index = 0; index < contents.ChildCount(); index++) {
                ContentInfo info = (ContentInfo)contents.GetChild(index);
                if (info.Body.Value is BerOctetString) {
                    // An unencrypted safe-contents block is parsed directly.
                    ParseSafeContents(((BerOctetString)info.Body.Value).content);
                }
                else if (info.Body.Value is VersionAndKey) {
                    VersionAndKey encrypted = (VersionAndKey)info.Body.Value;
                    System.String algorithmOid = encrypted.Key.EncryptionAlgorithm.Oid.Value;
                    Asn1Sequence parameters = encrypted.Key.EncryptionAlgorithm.Parameters;
                    // An encrypted block takes its algorithm OID and parameters from its own
                    // algorithm identifier, so blocks in one store may use different schemes.
                    byte[] decrypted = this.DecryptWithPasswordFallback(encrypted.Key.EncryptedData.content, algorithmOid, parameters);
                    ParseSafeContents(decrypted);
                }
            }
            // Assigned only after every block was parsed, so it holds the bytes actually decoded,
            // after any text conversion.
            RawData = data;
            PrimaryCertificate = Certificates.GetCount() == 0 ? null : new CertificateWrapper((CertificateChoice)Certificates.Get(0));
            if (PrimaryCertificate == null) {
                // A store with keys but no certificate fails here.
                throw new PgpException("error");
            }
            //Den ersten passenden privaten Schlüssel verwenden.
            for (System.Int32 keyIndex = 0; keyIndex < CertificateLocalKeyIds.GetCount(); keyIndex++) {
                if (!StringHelper.IsEmpty(GetAttributeValue((System.String)CertificateLocalKeyIds.Get(keyIndex)))) {
                    PrivateKey = new KeyContainer();
                    CertificateEncoding.LoadPemKey(PrivateKey, GetAttributeValue((System.String)CertificateLocalKeyIds.Get(keyIndex)));
                    return;
                }
            }
        }
        /// <summary>
        /// Lädt bei Bedarf den ersten privaten Schlüssel.
        /// </summary>
        public void EnsureKey() {
            // Acts only when no key was paired and at least one exists, and takes the first key in
            // bag order; later calls keep the key already loaded.
            if (PrivateKey == null && PrivateKeys.GetCount() > 0) {
                PrivateKey = new KeyContainer();
                CertificateEncoding.LoadPemKey(PrivateKey, (System.String)PrivateKeys.Get(0));
            }
        }

        /// <summary>
        /// Only certificate bags of type 1.2.840.113549.1.9.22.1 and shrouded key bags are read;
        /// bags and certificate types of any other kind are skipped.
        /// </summary>
        private void ParseSafeContents(byte[] data) {
            /*Zertifikate und verschlüsselte private Schlüssel auslesen */
            SafeContentsList safeContents = new SafeContentsList();
            safeContents.DecodeComplete(data);
            for (System.Int32 index = 0; index < safeContents.ChildCount(); index++) {
                ContentInfo3 bag = (ContentInfo3)safeContents.GetChild(index);
                if (bag.Content.Value is CertBag) {
                    CertBag certBag = (CertBag)bag.Content.Value;
                    if ("1.2.840.113549.1.9.22.1".Equals(certBag.ContentTypeId.Value)) {
                        //Extrahieren Sie das X.509-Zertifikat
                        CertificateChoice certificate = new CertificateChoice();
                        certificate.DecodeComplete(((X509Certificate)certBag.Content.Value).content);
                        // The three lists grow together, and ReadAttribute gives "" for a missing
                        // attribute, so the indexes stay aligned.
                        CertificateLocalKeyIds.Add(ReadAttribute(bag.Attributes.Items, "1.2.840.113549.1.9.21"));
                        CertificateFriendlyNames.Add(ReadAttribute(bag.Attributes.Items, "1.2.840.113549.1.9.20"));
                        Certificates.Add(certificate);
                    }
                } /*Entschlüsseln der privaten Schlüsselinformationen*/
                else if (bag.Content.Value is ShroudedKeyBag) {
                    System.String localKeyId = ReadAttribute(bag.Attributes.Items, "1.2.840.113549.1.9.21");
                    System.String friendlyName = ReadAttribute(bag.Attributes.Items, "1.2.840.113549.1.9.20"); /*Erhalten Sie den friendlyName*/
                    KeyLocalKeyIds.Add(localKeyId);
                    this.KeyFriendlyNames.Add(friendlyName);
                    // DecryptShroudedKey decrypts and rebuilds the key, and it is stored as PEM
                    // "PRIVATE KEY" text, the form LoadPemKey reads.
                    PrivateKeys.Add(StringHelper.ToText(StringHelper.PemEncode(DecryptShroudedKey((ShroudedKeyBag)bag.Content.Value), "PRIVATE KEY")));
                }
            }
        }
        ///<summary>
        ///Hilfemethode, aus dem Attributset das angegebene Attribut extrahieren.
        /// </summary>
        /// <param name="attributes">Attribut satz</param>
        /// <param name="attributeOid">zu extrahierendes Attribut</param>
        /// <returns></returns>
        private System.String ReadAttribute(ObjectList attributes, System.String attributeOid) {
            for (System.Int32 index = 0; index < attributes.GetCount(); index++) {
                PkcsAttribute attribute = (PkcsAttribute)attributes.Get(index);
                if (attribute.AttributeType.Value.Equals(attributeOid)) {
                    Asn1Sequence value = attribute.Values.GetChild(0);
                    byte[] valueBytes = value.content;
                    if (attributeOid.Equals("1.2.840.113549.1.9.21") && value.expectedTag == 4) {
                        return StringHelper.ToInt32(valueBytes, 0, valueBytes.Length) + "";
                    }
                    else if (attributeOid.Equals("1.2.840.113549.1.9.20") && value.expectedTag == 30) {
                        System.String text = StringHelper.Decode(valueBytes, "UTF-16BE");
                        while (text.Length > 0 && text[text.Length - 1] == '\u0000') {
                            text = StringHelper.Substring(text, 0, text.Length - 1);
                        }
                        return text;
                    }
                }
            }
            return "";
        }
        /*
         * Leeres Passwort: schlägt die Entschlüsselung fehl, wird zwischen leerem Passwort
         * und Nullzeichen gewechselt.
         */
        private byte[] DecryptWithPasswordFallback(byte[] data, System.String algorithmOid, Asn1Sequence parameters) {
            // An empty password can be encoded by tools either as no bytes or as a single NUL
            // character; the other form is tried only when the first attempt fails or its result
            // is not a complete BER encoding.
            byte[] decrypted = null;
            try {
                decrypted = this.DecryptContent(data, algorithmOid, parameters);
            }
            catch (Exception) {
                // With a real password the first failure propagates unchanged; only the two empty
                // forms may swallow it so the retry can run.
                if (!"".Equals(password) && !"\0".Equals(password)) {
                    throw;
                }
            }
            if ("".Equals(password) || "\0".Equals(password)) {
                // The retry also runs when the first attempt returned bytes without error that are
                // not a complete BER encoding.
                if (decrypted == null || !BerCodec.IsCompleteEncoding(decrypted)) {
                    System.String originalPassword = password;
                    try {
                        password = "\0".Equals(password) ? "" : "\0"; /* wechseln Sie das Passwort*/
                        byte[] retried = this.DecryptContent(data, algorithmOid, parameters);
                        // The retried result replaces the first one only when it is a complete
                        // encoding.
                        if (BerCodec.IsCompleteEncoding(retried)) {
                            decrypted = retried;
                        }
                    }
                    catch (Exception) {
                        // If the retry throws, any earlier output is returned even when it is
                        // incomplete; with no earlier output, the retry's exception propagates.
                        if (decrypted == null) {
                            throw;
                        }
                    }
                    finally {
                        // The finally block restores the password, so later decryptions use the
                        // caller's password even after a failed retry.
                        password = originalPassword;
                    }
                }
            }
            return decrypted;
        }

        ///<summary>
        /// Eine Untermethode, die von der Entschlüsselungsfunktion verwendet wird.
        ///</summary>
        /// <param name="data">verschlüsselte Daten</param>
        /// <param name="algorithmOid">Verschlüsselungsalgorithmus</param>
        /// <param name="parameters">Verschlüsselungsanwendungsparameter</param>
        /// <returns></returns>
        private byte[] DecryptContent(byte[] data, System.String algorithmOid, Asn1Sequence parameters) {

            if (algorithmOid.Equals("1.2.840.113549.1.5.13")) {
                /*PBES2 Algorithmus*/
                BerCodec pbes2 = new BerCodec(parameters.content);
                BerCodec kdfParameters = pbes2.ReadNestedAt(0).ReadNestedAt(1);
                byte[] salt = kdfParameters.ReadRawValue();/*saltValue*/
                System.Int32 iterations = kdfParameters.ReadInteger(); /*-Iteration-Anzahl*/
                /*keyLength, optional*/
                if (kdfParameters.PeekByte() == 2) {
                    kdfParameters.ReadInteger();
                }
                System.String hashName = kdfParameters.ReadNestedBuffer().ReadObjectIdString(); /*Digest-Algorithmus*/

                BerCodec scheme = pbes2.ReadNestedAt(1);
                System.String cipherName = scheme.ReadObjectIdString(); /*-Verschlüsselungsalgorithmus*/
                byte[] iv = scheme.ReadRawValue(); /*Verschlüsselungsalgorithmus-Parameter, iv*/
                if ("1.2.840.113549.2.9".Equals(hashName)) {
                    /*SHA-256-Digest*/
                    hashName = "hmacsha256";
                }
                else {
                    throw new PgpException(271, "Cannot open certificate store: The specified hash algorithm is not supported for PBES2, oid=" + hashName);
                }
                if ("2.16.840.1.101.3.4.1.42".Equals(cipherName)) {
                    cipherName = "AES-256-CBC";
                }
                else if ("2.16.840.1.101.3.4.1.2".Equals(cipherName)) {
                    cipherName = "AES-128-CBC";
                }
                else if ("1.2.840.113549.3.7".Equals(cipherName)) {
                    cipherName = "DES-EDE3-CBC";
                }
                else {
                    throw new PgpException(271, "Cannot open certificate store: The specified encryption algorithm is not supported for PBES2, oid=" + cipherName);
                }
                // Exceptions from DecryptWithAlgorithm pass through unwrapped here, unlike in the
                // legacy branch.
                return CertificateEncoding.DecryptWithAlgorithm(data, password, cipherName, salt, false, hashName, iterations, iv);
            }
            else {
                // Key sizes in bits: the OIDs ending in .1, .4 and .5 give 128, those ending in .2
                // and .6 give 40, and .3 gives 192. Example: 1.2.840.113549.1.12.1.3 derives a
                // 24-byte key for 3DES. Any other OID leaves keyBits at 0.
                System.Int32 keyBits = 0;
                if (algorithmOid.Equals("1.2.840.113549.1.12.1.1")) {
                    keyBits = 128;
                }
                else if (algorithmOid.Equals("1.2.840.113549.1.12.1.2")) {
                    keyBits = 40;
                }
                else if (algorithmOid.Equals("1.2.840.113549.1.12.1.3")) {
                    keyBits = 192;
                }
                else if (algorithmOid.Equals("1.2.840.113549.1.12.1.4")) {
                    keyBits = 128;
                }
                else if (algorithmOid.Equals("1.2.840.113549.1.12.1.5")) {
                    keyBits = 128;
                }
                else if (algorithmOid.Equals("1.2.840.113549.1.12.1.6")) {
                    keyBits = 40;
                }
                byte[] parameterBytes = parameters.GetEncoded();
                KeyEncryptionInfo pbeParameters = new KeyEncryptionInfo();
                pbeParameters.DecodeComplete(parameterBytes);
                Pkcs12KeyGenerator generator = new Pkcs12KeyGenerator();
                // Identifier.content serves as the salt, and the same Payload value is passed to
                // both the key and the IV derivation, with SHA1 as the hash.
                generator.SetSalt(pbeParameters.Identifier.content);
                generator.SetHashName("SHA1");
                generator.SetPassword(password);
                try {
                    byte[] key = generator.DeriveKey(pbeParameters.Payload.Value, keyBits / 8);
                    // The 8-byte IV fits the 64-bit blocks of 3DES and RC2; the RC4 path does not
                    // use it.
                    byte[] iv = generator.DeriveIv(pbeParameters.Payload.Value, 8);
                    if (algorithmOid.Equals("1.2.840.113549.1.12.1.1") || algorithmOid.Equals("1.2.840.113549.1.12.1.2")) {
                        // RC4 is a stream cipher, so no IV or padding applies.
                        return Rc4Cipher2.Decrypt(data, key);
                    }
                    else if (algorithmOid.Equals("1.2.840.113549.1.12.1.3") || algorithmOid.Equals("1.2.840.113549.1.12.1.4")) {
                        SymmetricAlgorithm algorithm = CryptoUtilities.CreateSymmetricAlgorithm("3des");
                        CryptoUtilities.SetPaddingMode(algorithm, PaddingMode.PKCS7);
                        CryptoUtilities.SetCipherMode(algorithm, CipherMode.CBC);
                        return algorithm.CreateDecryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
                    }
                    else if (algorithmOid.Equals("1.2.840.113549.1.12.1.5") || algorithmOid.Equals("1.2.840.113549.1.12.1.6")) {
                        SymmetricAlgorithm algorithm = CryptoUtilities.CreateSymmetricAlgorithm("rc2");
                        CryptoUtilities.SetPaddingMode(algorithm, PaddingMode.PKCS7);
                        CryptoUtilities.SetCipherMode(algorithm, CipherMode.CBC);
                        // The RC2 key size is set from keyBits (40 or 128) so it matches the
                        // derived key.
                        CryptoUtilities.SetKeySize(algorithm, keyBits);
                        return algorithm.CreateDecryptor(key, iv).TransformFinalBlock(data, 0, data.Length);
                    }
                    // Reached only for an OID outside the six legacy ones, where keyBits is 0.
                    return SecurityProvider.EmptyBytes;
                }
                catch (Exception ex) {
                    // Any failure in derivation or decryption, such as bad padding, is reported as
                    // a wrong password with code 271.
                    throw new PgpException(ex, 271, "Cannot open certificate store: The specified password is not correct.");
                }
            }
        }
        /// <summary>
        /// Holen Sie sich den privaten Schlüssel zur angegebenen lokalen Schlüsselkennung.
        /// </summary> 
        /// <param name="localKeyId">lokale Schlüsselkennung</param>
        /// <returns></returns>
        public System.String GetAttributeValue(System.String localKeyId) {
            for (System.Int32 index  = 0; index < KeyLocalKeyIds.GetCount(); index++) {
                if (((System.String)KeyLocalKeyIds.Get(index)).Equals(localKeyId)) {
                    return (System.String)PrivateKeys.Get(index);
                }
            }
            return "";
        }
        /// <summary>
        /// Privater Schlüssel zur Entschlüsselung.
        /// </summary>
        /// <param name="bag">verschlüsselte Daten</param>
        /// <returns></returns>
        private byte[] DecryptShroudedKey(ShroudedKeyBag bag) {
            byte[] decrypted = null;
            if (bag != null) {
                System.String algorithmOid = bag.Algorithm.Oid.Value;
                Asn1Sequence parameters = bag.Algorithm.Parameters;
                decrypted = this.DecryptWithPasswordFallback(bag.Parameters.content, algorithmOid, parameters);
            }
            PrivateKeyInfo keyInfo = new PrivateKeyInfo();
            try {
                keyInfo.DecodeComplete(decrypted);
            }
            catch (Exception) {
                // Any parse failure of the decrypted bytes, such as one caused by a wrong
                // password, becomes PgpException 500.
                throw new PgpException(500, "Private key could not be parsed.");

            }
            keyAlgorithmOid = keyInfo.PrivateKeyAlgorithm.Oid.Value;
            /*RSA*/
            if ("1.2.840.113549.1.1.1".Equals(keyAlgorithmOid)) {
                // For RSA the new structure gets only the algorithm OID, so any algorithm
                // parameters of the input are not copied.
                byte[] rsaKey = StringHelper.Copy(keyInfo.PrivateKey.content);
                keyInfo = new PrivateKeyInfo();
                keyInfo.Version.Value = (0);
                keyInfo.PrivateKeyAlgorithm.Oid.Value = keyAlgorithmOid;
                keyInfo.PrivateKey.content = rsaKey;
                return StringHelper.Copy(keyInfo.GetEncoded());
            }
            /*DSA*/
            if ("1.2.840.10040.4.1".Equals(keyAlgorithmOid)) {
                byte[] dsaKey = StringHelper.Copy(keyInfo.PrivateKey.content);
                PrivateKeyInfo dsaInfo = new PrivateKeyInfo();
                dsaInfo.Version.Value = (0);
                dsaInfo.PrivateKeyAlgorithm = keyInfo.PrivateKeyAlgorithm;/* Die Keyalgorithmus-Informationen müssen beibehalten werden.*/
                dsaInfo.PrivateKey.content=dsaKey;
                return StringHelper.Copy(dsaInfo.GetEncoded());
            }
            /*ECDSA*/
            if ("1.2.840.10045.2.1".Equals(keyAlgorithmOid)) {
                byte[] ecKey = StringHelper.Copy(keyInfo.PrivateKey.content);
                PrivateKeyInfo ecInfo = new PrivateKeyInfo();
                ecInfo.Version.Value = (0);
                // EC keeps the whole algorithm identifier, including the curve parameters, as the
                // DSA case does.
                ecInfo.PrivateKeyAlgorithm = keyInfo.PrivateKeyAlgorithm;
                ecInfo.PrivateKey.content=ecKey;
                return StringHelper.Copy(ecInfo.GetEncoded());
            }
            // The Ed25519 and Ed448 OIDs; the output uses version 1 so it can carry the public
            // key.
            if ("1.3.101.112".Equals(keyAlgorithmOid) || "1.3.101.113".Equals(keyAlgorithmOid)) { /* EdDSA */
                byte[] edKeyBytes = StringHelper.Copy(keyInfo.PrivateKey.content);
                PrivateKeyInfo edInfo = new PrivateKeyInfo();
                edInfo.Version.Value = 1;
                edInfo.PrivateKeyAlgorithm = keyInfo.PrivateKeyAlgorithm;
                edInfo.PrivateKey.content=edKeyBytes;
                // When the input has no trailing public key, it is computed from the private key
                // and written with tag 0x81, the implicit [1] publicKey field of a version-1
                // OneAsymmetricKey.
                if (keyInfo.trailingBytes == null || keyInfo.trailingBytes.Length == 0) {
                    CertificateKey edKey = new CertificateKey();
                    edKey.SetAlgorithm(keyInfo.PrivateKeyAlgorithm.Oid.Value);
                    BerCodec reader = new BerCodec(edKeyBytes);
                    // The private key content is itself an OCTET STRING; ReadRawValue unwraps the
                    // raw key bytes that ComputePublicKey needs.
                    edKey.rawPrivateKey = reader.ReadRawValue();
                    edKey.ComputePublicKey();

                    BerCodec writer = new BerCodec();
                    writer.WriteBytesWithTag(edKey.rawPublicKey, 0x81);
                    keyInfo.trailingBytes = writer.GetEncodedBytes();
                }
                edInfo.trailingBytes = keyInfo.trailingBytes;
                return StringHelper.Copy(edInfo.GetEncoded());
            }
            return null;
        }
    }
}
