/*
 * Reads a BCFKS key store from its binary BER form into lists of certificates and private keys.
 * LoadStore checks the outer structure and verifies an HMAC over the protected part. It then
 * decrypts the content with a key derived from the password and a purpose string, and hands each
 * entry to ReadEntry. ReadPrivateKey and ReadSecretKey decrypt single entries the same way through
 * DecryptData. Every key comes from DeriveKey, which reads the storePassword field, so that field
 * must be set before any of them runs. After loading, the first certificate and the first private
 * key become FirstCertificate and PrimaryKey.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo {
    /// <summary>
    /// BCFKS-Identitätsspeicher
    /// </summary>
    internal sealed class BcfksKeyStoreReader {
        /// <summary>
        /// Entry type codes carried in the first field of each entry; ReadEntry tests the same
        /// values: 0 for a certificate, 1 and 3 for a private key with its chain, 2 and 4 for a
        /// secret key.
        /// </summary>
        private const System.Int32 TypeCertificate = 0;
        private const System.Int32 TypePrivateKey = 1;
        private const System.Int32 TypeSecretKey = 2;
        private const System.Int32 TypeProtectedPrivateKey = 3;
        private const System.Int32 TypeProtectedSecretKey = 4;

        /// <summary>
        /// Every certificate from entries of types 0, 1 and 3, in the order they are read; index i
        /// here matches index i in CertificateKeyIndexes.
        /// </summary>
        public ObjectList Certificates = new ObjectList();

        /// <summary>
        /// PEM text ("PRIVATE KEY") of each private key, one per entry of type 1 or 3, in read
        /// order.
        /// </summary>
        public ObjectList PrivateKeys = new ObjectList();
        /// <summary>
        /// For each certificate, the index of its key in PrivateKeys, or -1 when it has none.
        /// </summary>
        public ObjectList CertificateKeyIndexes = new ObjectList();
        /// <summary>
        /// Set to the first certificate when loading finishes; CertificateStore2.SelectBySubject
        /// can replace it with the certificate that matches a subject.
        /// </summary>
        public CertificateWrapper FirstCertificate;
        /// <summary>
        /// Takes the input only after every entry was read without error, so a load that throws
        /// leaves the earlier value.
        /// </summary>
        public byte[] rawStoreBytes = SecurityProvider.EmptyBytes;
        /// <summary>
        /// Loaded from PrivateKeys[0] at the end of LoadStore; SelectBySubject may reload it with
        /// the key of another certificate.
        /// </summary>
        public KeyContainer PrimaryKey;
        /// <summary>
        /// Read by DeriveKey for the MAC key and every decryption key, so LoadStore assigns it
        /// before the MAC check.
        /// </summary>
        private System.String storePassword = "";
        /// <summary>
        /// Algorithm OID of the most recently decrypted private key; each key entry overwrites it.
        /// </summary>
        private System.String keyAlgorithmOid = "";
        /// <summary>
        /// The outer layout must have two elements. The first holds the protection algorithm and
        /// the ciphertext. The second holds the MAC algorithm, the key derivation algorithm and the
        /// stored MAC. The MAC is checked before anything is decrypted. In the decrypted content,
        /// element 0 is a version, elements 2 and 3 are dates and element 4 is the list of entries.
        /// </summary>
        public void LoadStore(byte[] data, System.String password) {
            /*Binäre Daten im BCFKS-Format laden*/
            if (data == null || data.Length == 0) {
                // Null or empty input returns without touching any field or raising an error.
                return;
            }
            storePassword = password;
            BerCodec store = new BerCodec(data);
            store.ParseChildren();
            if (store.GetChildCount() < 2) {
                // With fewer than two outer elements the MAC part is absent, so loading stops
                // before any key derivation.
                throw new PgpException(447, "No more data.");
            }
            store.GetChild(0).ParseChildren();
            if (store.GetChild(0).GetChildCount() != 2) {
                throw new PgpException(447, "No more data.");
            }
            /*Überprüfen Sie den Schutzalgorithmus*/
            AlgorithmIdentifier2 protection = new AlgorithmIdentifier2();
            // The parameters of this algorithm identifier are kept and later drive the decryption
            // of the store content.
            protection.DecodeComplete(store.GetChild(0).GetChild(0).GetData());
            // Only PBES2 (1.2.840.113549.1.5.13) is accepted as content protection.
            if (!protection.Oid.Value.Equals("1.2.840.113549.1.5.13")) {
                throw new PgpException("BCFKS KeyStore cannot recognize protection algorithm.");
            }
            store.GetChild(0).GetChild(1).ParseChildren();
            // This raw value is the encrypted store content, with its authentication tag at the
            // end.
            byte[] encryptedContent = store.GetChild(0).GetChild(1).ReadRawValue();
            store.GetChild(1).ParseChildren();
            if (store.GetChild(1).GetChildCount() != 3) {
                throw new PgpException(447, "No more data.");
            }
            /*Überprüfen Sie den Prüfsummenerkennungsalgorithmus.*/
            AlgorithmIdentifier2 macAlgorithm = new AlgorithmIdentifier2(); 
            macAlgorithm.DecodeComplete(store.GetChild(1).GetChild(0).GetData());
            // The first element names the HMAC; its OID is saved before the variable is reused for
            // the second element, the key derivation algorithm whose parameters go to ComputeMac.
            System.String macOid = macAlgorithm.Oid.Value;
            macAlgorithm = new AlgorithmIdentifier2();
            macAlgorithm.DecodeComplete(store.GetChild(1).GetChild(1).GetData());
            store.GetChild(1).GetChild(2).ParseChildren();
            byte[] storedMac = store.GetChild(1).GetChild(2).ReadRawValue();
            /*Prüfsummenwert berechnen*/
            byte[] computedMac = ComputeMac(store.GetChild(0).data, macOid, macAlgorithm);
            if (!StringHelper.BytesEqual(storedMac, computedMac)) {
                // A wrong password is detected here, before any decryption, because the MAC key is
                // derived from it.
                throw new PgpException("BCFKS KeyStore corrupted: MAC calculation failed.");
            }
            /*Entschlüsseln Sie den Speicherinhalt mit dem Zweck STORE_ENCRYPTION.*/ 
            byte[] decrypted = DecryptData(encryptedContent, "STORE_ENCRYPTION", protection.Parameters);
            if (decrypted == null) {
                // DecryptData turns every failure, including a tag mismatch, into null, which is
                // reported here.
                throw new PgpException("Decrypted failed.");
            }
            store = new BerCodec(decrypted);
            store.ParseChildren();
            // The version, creation date and modification date are read and discarded; element 1
            // is not read at all.
            store.GetChild(0).ReadInteger();
            StringHelper.GetString(store.GetChild(2).ReadRawValue()); /*Erstellungsdatum*/
            StringHelper.GetString(store.GetChild(3).ReadRawValue()); /*Änderungsdatum*/
            store.GetChild(4).ParseChildren();
            // Each entry is split into its fields before ReadEntry indexes them by position.
            for (System.Int32 entryIndex = 0; entryIndex < store.GetChild(4).GetChildCount(); entryIndex++) {
                store.GetChild(4).GetChild(entryIndex).ParseChildren();
                ReadEntry(store.GetChild(4).GetChild(entryIndex));
            }
            rawStoreBytes = data;
            // A store that holds only secret keys has no certificate and therefore fails to load.
            FirstCertificate = Certificates.GetCount() == 0 ? null : new CertificateWrapper((CertificateChoice)Certificates.Get(0));
            if (FirstCertificate == null) {
                throw new PgpException("error");
            }
            else {
                PrimaryKey = new KeyContainer();
                // The primary key is always the first private key read, whichever certificate is
                // first.
                CertificateEncoding.LoadPemKey(PrimaryKey, (System.String)PrivateKeys.Get(0));
            }
        }

        /// <summary>
        /// Entry fields are type, name, creation date, modification date, payload and an optional
        /// sixth text field. Only the type and the payload affect the result, and an unknown type
        /// aborts the whole load.
        /// </summary>
        private void ReadEntry(BerCodec entry) {
            System.Int32 type = entry.GetChild(0).ReadInteger(); /*Typkennung*/
            StringHelper.DecodeUtf8(entry.GetChild(1).ReadRawValue());/*Name*/
            StringHelper.GetString(entry.GetChild(2).ReadRawValue());/*Erstellungsdatum*/
            StringHelper.GetString(entry.GetChild(3).ReadRawValue());/*Änderungsdatum*/
            byte[] entryData = entry.GetChild(4).ReadRawValue(); /*Aktuelle Dateninformationen*/
            if (entry.GetChildCount() == 6) {
                StringHelper.DecodeUtf8(entry.GetChild(5).ReadRawValue());
            }
            // Types 1 and 3 hold a private key and its chain; the key is added once and every
            // certificate in the chain is added, so both lists can differ in length. The key
            // belongs to the chain's first certificate.
            if (type == 1 || type == 3) {
                /*privater Schlüssel mit Zertifikatskette*/
                BerCodec keyData = new BerCodec(entryData);
                keyData.ParseChildren();
                keyData.GetChild(0).ParseChildren();
                ReadPrivateKey(keyData.GetChild(0));
                keyData.GetChild(1).ParseChildren();
                for (System.Int32 certIndex = 0; certIndex < keyData.GetChild(1).GetChildCount(); certIndex++) {
                    CertificateChoice certificate = new CertificateChoice();
                    certificate.DecodeComplete(keyData.GetChild(1).GetChild(certIndex).GetData());
                    Certificates.Add(certificate);
                    // ReadPrivateKey has just appended the key, so its index is count minus one,
                    // and only the chain's first certificate points to it. Example: a second key
                    // entry with a three-certificate chain adds the indexes 1, -1, -1.
                    CertificateKeyIndexes.Add(certIndex == 0 ? PrivateKeys.GetCount() - 1 : -1);
                }
            }
            else if (type == 0) {
                /*vertrauenswürdiges Zertifikat*/
                CertificateChoice certificate = new CertificateChoice();
                certificate.DecodeComplete(entryData);
                Certificates.Add(certificate);
                // A trusted certificate has no key, which -1 marks.
                CertificateKeyIndexes.Add(-1);
            }
            else if (type == 2 || type == 4) {
                BerCodec secretData = new BerCodec(entryData);
                secretData.ParseChildren();
                // Secret keys are decrypted and parsed, so a wrong password or damaged data still
                // fails the load, but nothing from them is stored.
                ReadSecretKey(secretData);
            }
            else {
                throw new PgpException("BCFKS KeyStore unable to recover secret key: type not recognized");
            }
        }
        
        /// <summary>
        /// Expects the protection algorithm in element 0 and the ciphertext in element 1; the
        /// decrypted key type and value are read and discarded.
        /// </summary>
        private void ReadSecretKey(BerCodec secret) {
            AlgorithmIdentifier2 protection = new AlgorithmIdentifier2();
            protection.DecodeComplete(secret.GetChild(0).GetData());
            if (!protection.Oid.Value.Equals("1.2.840.113549.1.5.13")) {
                throw new PgpException("BCFKS KeyStore cannot recognize protection algorithm.");
            }
            byte[] encrypted = secret.GetChild(1).ReadRawValue();
            // Uses the purpose SECRET_KEY_ENCRYPTION, so this key differs from the ones for the
            // store content and for private keys.
            BerCodec keyData = new BerCodec(DecryptData(encrypted, "SECRET_KEY_ENCRYPTION", protection.Parameters));
            keyData.ParseRecursively();
            keyData.GetChild(0).ReadObjectIdString();/*Schlüsseltyp*/
            keyData.GetChild(1).ReadRawValue();
        }
        /// <summary>
        /// Decrypts with the purpose PRIVATE_KEY_ENCRYPTION, parses the result as PrivateKeyInfo
        /// and stores its re-encoding as PEM text, the form CertificateEncoding.LoadPemKey reads.
        /// </summary>
        private void ReadPrivateKey(BerCodec privateKey) {
            AlgorithmIdentifier2 protection = new AlgorithmIdentifier2();
            protection.DecodeComplete(privateKey.GetChild(0).GetData());
            if (!protection.Oid.Value.Equals("1.2.840.113549.1.5.13")) {
                throw new PgpException("BCFKS KeyStore cannot recognize protection algorithm.");
            }
            byte[] encrypted = privateKey.GetChild(1).ReadRawValue();
            /*Daten entschlüsseln*/
            byte[] decrypted = DecryptData(encrypted, "PRIVATE_KEY_ENCRYPTION", protection.Parameters);
            PrivateKeyInfo keyInfo = new PrivateKeyInfo();
            keyInfo.DecodeComplete(decrypted);
            keyAlgorithmOid = keyInfo.PrivateKeyAlgorithm.Oid.Value;
            PrivateKeys.Add(StringHelper.ToText(StringHelper.PemEncode(keyInfo.GetEncoded(), "PRIVATE KEY")));
        }
        ///<summary>
        /// Berechnet den Prüfsummenwert über die Speicherdaten.
        /// </summary>
        /// <param name="data"> Binärdaten zur Prüfsummenberechnung </param> 
        /// <param name="macOid"> OID des HMAC-Algorithmus</param> 
        /// <param name="pbkdAlgorithm"> Schlüsselableitungsalgorithmus</param>
        /// <returns></returns>
        private byte[] ComputeMac(byte[] data, System.String macOid, AlgorithmIdentifier2 pbkdAlgorithm) {
            byte[] salt = null;
            System.Int32 iterations = 0;
            System.Int32 keyLength = 0;
            AlgorithmIdentifier2 prf = new AlgorithmIdentifier2(); /*PBKDF2-PRF*/
            if (!pbkdAlgorithm.Oid.Value.Equals("1.2.840.113549.1.5.12")) {
                throw new PgpException("BCFKS KeyStore: unrecognized MAC PBKD.");
            }
            BerCodec parameters = new BerCodec(pbkdAlgorithm.Parameters.GetEncoded());
            parameters.ParseRecursively();
            salt = parameters.GetChild(0).ReadRawValue();
            iterations = parameters.GetChild(1).ReadInteger();
            // Three parameters mean there is no key length, so keyLength stays 0; four mean
            // element 2 is the key length and element 3 the PRF. With any other count the PRF is
            // left undecoded.
            if (parameters.GetChildCount() == 3) {
                prf.DecodeComplete(parameters.GetChild(2).GetData());
            }
            else if (parameters.GetChildCount() == 4) {
                keyLength = parameters.GetChild(2).ReadInteger();
                prf.DecodeComplete(parameters.GetChild(3).GetData());
            }
            // The unsupported-MAC exception is thrown inside this try, so it ends in a null return
            // like any other failure here.
            try {
                if (!macOid.Equals("1.2.840.113549.2.11")) {
                    throw new PgpException("HMAC algorithm \"" + macOid + "\" is not supported.");
                }
                KeyedHashAlgorithm hmac = CryptoUtilities.CreateKeyedHashAlgorithm("HMACSHA512");
                // The HMAC key is derived with the purpose INTEGRITY_CHECK, which keeps it apart
                // from every decryption key.
                CryptoUtilities.SetHmacKey(hmac, DeriveKey("INTEGRITY_CHECK", salt, iterations, keyLength, prf.Oid.Value));
                return hmac.ComputeHash(data);
            }
            catch (Exception) {
            }
            return null;
        }

        /// <summary>
        /// parameters is the PBES2 parameter sequence. Element 0 is the key derivation function;
        /// element 1 is the encryption scheme with its nonce and tag length. keyLength 32 and
        /// tagLength 12 apply when the parameters don't set them.
        /// </summary>
        private byte[] DecryptData(byte[] encrypted, System.String purpose, Asn1Sequence parameters) {
            byte[] salt = null;
            System.Int32 iterations = 0;
            System.Int32 keyLength = 32;
            AlgorithmIdentifier2 prf = new AlgorithmIdentifier2();
            byte[] nonce = null;
            System.Int32 tagLength = 12;
            BerCodec scheme = new BerCodec(parameters.GetEncoded());
            scheme.ParseRecursively();
            if (scheme.GetChild(0).GetChild(0).ReadObjectIdString().Equals("1.2.840.113549.1.5.12")) {
                salt = scheme.GetChild(0).GetChild(1).GetChild(0).ReadRawValue();
                iterations = scheme.GetChild(0).GetChild(1).GetChild(1).ReadInteger();
                // Same optional key length rule as in ComputeMac: three elements keep the default
                // 32, four take the length from element 2.
                if (scheme.GetChild(0).GetChild(1).GetChildCount() == 3) {
                    prf.DecodeComplete(scheme.GetChild(0).GetChild(1).GetChild(2).GetData());
                }
                else if (scheme.GetChild(0).GetChild(1).GetChildCount() == 4) {
                    keyLength = scheme.GetChild(0).GetChild(1).GetChild(2).ReadInteger();
                    prf.DecodeComplete(scheme.GetChild(0).GetChild(1).GetChild(3).GetData());
                }
            }
            // This is the AES-CCM scheme OID; for any other scheme the nonce stays null and the
            // tag length stays 12.
            if (scheme.GetChild(1).GetChild(0).ReadObjectIdString().Equals("2.16.840.1.101.3.4.1.47")) {
                nonce = scheme.GetChild(1).GetChild(1).GetChild(0).ReadRawValue();
                tagLength = scheme.GetChild(1).GetChild(1).GetChild(1).ReadInteger();
            }
            byte[] key = DeriveKey(purpose, salt, iterations, keyLength, prf.Oid.Value);
            try {
                AeadAlgorithm cipher = (AeadAlgorithm)CryptoUtilities.CreateSymmetricAlgorithm("AES-CCM");
                // tagLength counts bytes but the cipher takes bits: 12 bytes give 96.
                cipher.SetTagLength(8 * tagLength);
                byte[] tag = new byte[tagLength];
                // The tag is the last tagLength bytes of the input. Example: 60 input bytes with a
                // 12-byte tag give ciphertext bytes 0 to 47 and tag bytes 48 to 59.
                SystemUtils.CopyElements(encrypted, encrypted.Length - tagLength, tag, 0, tag.Length);
                return cipher.CreateGcmDecryptor(key, nonce, null, tag).TransformFinalBlock(encrypted, 0, encrypted.Length - tagLength);
            }
            catch (Exception) {
            }
            // Any failure in cipher setup or decryption, including a tag that does not match,
            // yields null.
            return null;
        }

        /// <summary>
        /// Berechnen Sie den Schlüssel
        /// </summary>
        /// <param name="purpose">Verwendungszweck des Schlüssels</param>
        /// <param name="salt">Salt</param>
        /// <param name="iterations">Iterationsanzahl</param>
        /// <param name="keyLength">Schlüssellänge</param>
        /// <param name="prfOid">Hash-Algorithmus</param>
        /// <returns></returns>
        private byte[] DeriveKey(System.String purpose, byte[] salt, System.Int32 iterations, System.Int32 keyLength, System.String prfOid) {
            byte[] passwordBytes = ToUtf16Bytes(storePassword);
            byte[] purposeBytes = ToUtf16Bytes(purpose);
            byte[] secret = new byte[passwordBytes.Length + purposeBytes.Length];
            SystemUtils.CopyElements(passwordBytes, 0, secret, 0, passwordBytes.Length);
            SystemUtils.CopyElements(purposeBytes, 0, secret, passwordBytes.Length, purposeBytes.Length);
            if (prfOid.Equals("1.2.840.113549.2.11")) {
                try {
                    return CryptoUtilities.DeriveKeyBytes(iterations, "HMACSHA512", secret, salt, keyLength);
                }
                catch (Exception) {
                }
            }
            else if (prfOid.Equals("2.16.840.1.101.3.4.2.16")) {
                try {
                    return CryptoUtilities.DeriveKeyBytes(iterations, "HMACSHA3_512", secret, salt, keyLength);
                }
                catch (Exception) {
                }
            }
            return null;
        }

        /// <summary>
        /// Writes each char high byte first (big-endian UTF-16) and ends with two zero bytes left
        /// at their default. Example: "ab" gives 00 61 00 62 00 00. An empty string gives an empty
        /// array with no terminator, and null throws when Length is read.
        /// </summary>
        public static byte[] ToUtf16Bytes(System.String stringToConvert) {
            if (stringToConvert.Length > 0) {
                byte[] strBytes = new byte[(stringToConvert.Length + 1) * 2];
                for (System.Int32 i = 0; i != stringToConvert.Length; i++) {
                    strBytes[i * 2] = (byte)(stringToConvert[i] >> 8);
                    strBytes[i * 2 + 1] = (byte)stringToConvert[i];
                }
                return strBytes;
            }
            return new byte[0];
        }
    }
}
