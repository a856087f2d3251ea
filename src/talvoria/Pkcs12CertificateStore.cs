/*
 * Reads a PKCS#12 store, walks its authenticated safe, and collects certificate bags into the
 * inherited eih list and key bags into keyEntries. Encrypted safe contents and shrouded keys are
 * decrypted with the password held in base.G, using either PBES2 or the PKCS#12 PBE schemes, and
 * an empty password gets one retry in its other form. Lookups by subject, by encoding or by local
 * key id then pick a certificate, and the matching key is returned as PEM text, as a key object or
 * as a type code. EV must run first, because the other members read the lists and the password it
 * fills. r builds a new store and sends it either to an RCB writer or into base.h.
 */
using System;
using System.Security;
using System.Security.Cryptography;

namespace talvoria
{
    internal sealed class Pkcs12CertificateStore : iNm
    {
        /// <summary>
        /// When set, FindKey returns the first key entry if no entry has the requested local key
        /// id.
        /// </summary>
        public bool UseFirstKeyAsFallback;

        /// <summary>
        /// Holds the algorithm OID of the key last read by SP, NQ, Sk or DecryptPrivateKeyInfo;
        /// SP's algorithm check relies on DecryptPrivateKeyInfo having set it.
        /// </summary>
        private string keyAlgorithmOid = "";

        /// <summary>
        /// Key entries in bag order, as ParseSafeContents adds them; index 0 is the fallback key
        /// and the one NQ inspects.
        /// </summary>
        private RCi keyEntries = new RCi();

        protected internal Pkcs12CertificateStore()
        {
        }

        protected internal Pkcs12CertificateStore(bool useFirstKeyAsFallback)
        {
            this.UseFirstKeyAsFallback = useFirstKeyAsFallback;
        }

        public override void EV(int storeType, byte[] data, string password)
        {
            // The password, RHz.B(data) and storeType are recorded before any parsing. An empty
            // input, or an empty result from iTi.wg, returns with no entries and no error.
            base.G = password;
            base.h = RHz.B(data);
            eii = storeType;
            // For store type 2, the input is passed through RHz.HN and iTi.wg to obtain the bytes
            // that are parsed; r later checks the same type through eii.
            if (storeType == 2)
            {
                byte[] fileData = iTi.wg(RHz.HN(data));
                if (fileData == null || fileData.Length == 0)
                {
                    return;
                }
                data = fileData;
            }
            else if (data.Length == 0)
            {
                return;
            }
            // Input that fails the RHz.HH check is converted with RHz.g(1, ...) before parsing.
            if (!RHz.HH(data))
            {
                data = RHz.g(1, data);
            }
            // Only RBi failures are rewrapped with the format-or-password message; other exception
            // types propagate unchanged.
            try
            {
                this.ParseAuthenticatedSafe(data);
            }
            catch (RBi ex)
            {
                throw new RBi((System.Exception)ex, "Cannot open certificate store: Invalid format or the specified password is not correct.");
            }
        }

        /// <summary>
        /// Each ContentInfo in the authenticated safe is handled by content type: ieD content is
        /// parsed as safe contents directly, iUA content is decrypted first, and other types are
        /// skipped. If the outer content is not ieD, the authenticated safe is never filled from
        /// it.
        /// </summary>
        private void ParseAuthenticatedSafe(byte[] data)
        {
            iOR pfx = new iOR();
            pfx.T(data);
            iOT authenticatedSafe = new iOT();

            if (pfx.c.r.M is ieD)
            {
                authenticatedSafe.T(((ieD)pfx.c.r.M).i);
            }
            for (int index = 0; index < authenticatedSafe.c(); index++)
            {
                iel contentInfo = (iel)authenticatedSafe.J(index);
                if (contentInfo.r.M is ieD)
                {
                    ParseSafeContents(((ieD)contentInfo.r.M).i);
                }
                else if (contentInfo.r.M is iUA)
                {
                    iUA encryptedData = (iUA)contentInfo.r.M;
                    // The encryption algorithm OID and its parameters choose the scheme inside
                    // Decrypt.
                    string algorithmOid = encryptedData.i.h.X.L;
                    iGs algorithmParameters = encryptedData.i.h.I;
                    byte[] decrypted = DecryptWithPasswordFallback(encryptedData.i.L.i, algorithmOid, algorithmParameters);
                    ParseSafeContents(decrypted);
                }
            }
        }

        /// <summary>
        /// Certificate bags of X.509 type become CertificateEntry items in eih. Bags holding iOw or
        /// iON become KeyEntry items with EncryptedKey or PlainKey set. Other bag types, and
        /// certificate bags of other certificate types, are ignored.
        /// </summary>
        private void ParseSafeContents(byte[] data)
        {
            iOm safeContents = new iOm();
            safeContents.T(data);
            for (int index = 0; index < safeContents.c(); index++)
            {
                iOk bag = (iOk)safeContents.J(index);
                if (bag.P.M is iOO)
                {
                    iOO certBag = (iOO)bag.P.M;
                    // 1.2.840.113549.1.9.22.1 is the PKCS#9 x509Certificate type, and only that
                    // type is decoded.
                    if (certBag.h.L.Equals("1.2.840.113549.1.9.22.1"))
                    {
                        iUm certificate = new iUm();
                        certificate.T(((iOU)certBag.P.M).i);
                        CertificateEntry entry = new CertificateEntry();
                        // The local key id (PKCS#9 9.21) links a certificate to its key in
                        // FindKey, and 9.20 is the friendly name; an absent attribute gives an
                        // empty string.
                        entry.LocalKeyId = GetBagAttribute(bag.esu.W, "1.2.840.113549.1.9.21");
                        entry.FriendlyName = GetBagAttribute(bag.esu.W, "1.2.840.113549.1.9.20");
                        entry.Certificate = certificate;
                        eih.Add(entry);
                    }
                }
                else if (bag.P.M is iOw)
                {
                    KeyEntry encryptedKeyEntry = new KeyEntry();
                    encryptedKeyEntry.LocalKeyId = GetBagAttribute(bag.esu.W, "1.2.840.113549.1.9.21");
                    encryptedKeyEntry.FriendlyName = GetBagAttribute(bag.esu.W, "1.2.840.113549.1.9.20");
                    encryptedKeyEntry.EncryptedKey = (iOw)bag.P.M;
                    keyEntries.Add(encryptedKeyEntry);
                }
                else if (bag.P.M is iON)
                {
                    KeyEntry plainKeyEntry = new KeyEntry();
                    plainKeyEntry.LocalKeyId = GetBagAttribute(bag.esu.W, "1.2.840.113549.1.9.21");
                    plainKeyEntry.FriendlyName = GetBagAttribute(bag.esu.W, "1.2.840.113549.1.9.20");
                    plainKeyEntry.PlainKey = (iON)bag.P.M;
                    keyEntries.Add(plainKeyEntry);
                }
            }
        }
        /// <summary>
        /// Scans for an attribute with the given OID whose first value has the expected tag. Tag 4
        /// (OCTET STRING) is accepted for the local key id and turned into text through
        /// RHz.L(...).ToString(); tag 30 (BMPString) is accepted for the friendly name and decoded
        /// as UTF-16BE. A matching OID with any other tag does not stop the scan, and no match
        /// yields an empty string.
        /// </summary>
        private string GetBagAttribute(RCi attributes, string oid)
        {
            for (int index = 0; index < attributes.T(); index++)
            {
                iOx attribute = (iOx)attributes.s(index);
                if (attribute.t.L.Equals(oid))
                {
                    iGs value = attribute.r.J(0);
                    byte[] valueBytes = value.i;
                    if (oid.Equals("1.2.840.113549.1.9.21") && value.cgg == 4)
                    {
                        return RHz.L(valueBytes, 0, valueBytes.Length).ToString() ?? "";
                    }
                    if (oid.Equals("1.2.840.113549.1.9.20") && value.cgg == 30)
                    {
                        string name = RHz.IN(valueBytes, "UTF-16BE");
                        // Trailing NUL characters are stripped one at a time, so "key\0\0" becomes
                        // "key" and an all-NUL name ends up empty.
                        for (; name.Length > 0 && name[name.Length - 1] == 0; name = RHz.Nv(name, 0, name.Length - 1))
                        {
                        }
                        return name;
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Later matches override earlier ones, so the last matching entry wins; with no match
        /// an empty string is returned.
        /// </summary>
        public override string GS(string subject, byte[] encoded)
        {
            CertificateEntry found = null;
            for (int index = 0; index < eih.T(); index++)
            {
                CertificateEntry entry = (CertificateEntry)eih.s(index);
                // A subject of "*" selects every entry in turn. Any other subject is matched as an
                // ordinal substring after both sides pass through iTi.IA. The encoded check runs
                // independently, so an entry whose encoding equals encoded is chosen even when its
                // subject does not match.
                if (subject.Equals("*"))
                {
                    found = entry;
                }
                else if (iTi.IA(iNm.iX(entry.Certificate)).IndexOf(iTi.IA(subject), System.StringComparison.Ordinal) > -1)
                {
                    found = entry;
                }
                if (RHz.Iw(encoded, this.w(entry.Certificate)))
                {
                    found = entry;
                }
            }
            if (found == null)
            {
                return "";
            }
            return iNm.ir(found.Certificate);
        }

        /// <summary>
        /// Decrypts once with base.G. A failure is rethrown at once unless the password is "" or
        /// "\0"; for those two, the other one is also tried, so "" retries with "\0" and "\0"
        /// retries with "".
        /// </summary>
        private byte[] DecryptWithPasswordFallback(byte[] data, string algorithmOid, iGs parameters)
        {
            byte[] result = null;
            RBi firstError = null;
            try
            {
                result = Decrypt(data, algorithmOid, parameters);
            }
            catch (RBi ex)
            {
                if (!base.G.Equals("") && !base.G.Equals("\0"))
                {
                    throw;
                }
                firstError = ex;
            }
            if (base.G.Equals("") || base.G.Equals("\0"))
            {
                // The retry happens only when the first decryption fails or its result does not
                // pass the structure check; a failing retry is ignored and the first outcome kept.
                if (firstError != null || !iGe.Sm(result))
                {
                    // base.G is swapped because Decrypt reads the password from it, and the
                    // finally block puts the original back even when Decrypt throws.
                    string password = base.G;
                    try
                    {
                        base.G = base.G.Equals("") ? "\0" : "";
                        byte[] retried = Decrypt(data, algorithmOid, parameters);
                        if (iGe.Sm(retried))
                        {
                            result = retried;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    finally
                    {
                        base.G = password;
                    }
                }
            }
            // result is null here only when the first attempt threw and no retried result passed
            // iGe.Sm.
            if (firstError != null && result == null)
            {
                throw firstError;
            }
            return result;
        }

        /// <summary>
        /// For PBES2 (1.2.840.113549.1.5.13), salt, iteration count, PRF and cipher are read from
        /// the parameters and passed to iTi.D. For the PKCS#12 PBE OIDs 1.2.840.113549.1.12.1.1 to
        /// .6, a key and IV are derived with SHA-1 through Bz and decryption uses RC4, 3DES or RC2.
        /// </summary>
        private byte[] Decrypt(byte[] data, string algorithmOid, iGs parameters)
        {
            int keyBits;
            byte[] parameterBytes;
            iOP pbeParameters;
            Bz keyDerivation;
            if (algorithmOid.Equals("1.2.840.113549.1.5.13"))
            {
                iGe pbes2Parameters = new iGe(parameters.i);
                // Element 0 of the PBES2 parameters holds the key derivation function, and its
                // element 1 holds the salt, iteration count, optional key length and PRF; element
                // 1 holds the encryption scheme and its IV.
                iGe kdfParameters = pbes2Parameters.T(0).T(1);
                byte[] salt = kdfParameters.JJ();
                int iterations = kdfParameters.R();
                // When JC() reports 2, one integer is read and discarded before the PRF OID, which
                // skips an optional key length field.
                if (kdfParameters.JC() == 2)
                {
                    kdfParameters.R();
                }
                string prfOid = kdfParameters.o().JT();
                iGe encryptionScheme = pbes2Parameters.T(1);
                string encryptionOid = encryptionScheme.JT();
                byte[] pbes2Iv = encryptionScheme.JJ();
                // HMAC-SHA256 (1.2.840.113549.2.9) is the only accepted PRF; any other raises RBi
                // 271.
                if (prfOid.Equals("1.2.840.113549.2.9"))
                {
                    prfOid = "hmacsha256";
                }
                else
                {
                    throw new RBi(271, "Cannot open certificate store: The specified hash algorithm is not supported for PBES2, oid=" + prfOid);
                }
                // Cipher OIDs are mapped to the names iTi.D takes: AES-256-CBC, AES-128-CBC or
                // DES-EDE3-CBC. Any other cipher raises RBi 271.
                if (encryptionOid.Equals("2.16.840.1.101.3.4.1.42"))
                {
                    encryptionOid = "AES-256-CBC";
                }
                else if (encryptionOid.Equals("2.16.840.1.101.3.4.1.2"))
                {
                    encryptionOid = "AES-128-CBC";
                }
                else if (encryptionOid.Equals("1.2.840.113549.3.7"))
                {
                    encryptionOid = "DES-EDE3-CBC";
                }
                else
                {
                    throw new RBi(271, "Cannot open certificate store: The specified encryption algorithm is not supported for PBES2, oid=" + encryptionOid);
                }
                return iTi.D(data, base.G, encryptionOid, salt, false, prfOid, iterations, pbes2Iv);
            }
            // keyBits is 128 for OIDs .1, .4 and .5, 40 for .2 and .6, and 192 for .3. The derived
            // key is keyBits / 8 bytes long, so 192 bits gives a 24-byte key and 40 bits gives 5
            // bytes.
            keyBits = 0;
            if (algorithmOid.Equals("1.2.840.113549.1.12.1.1"))
            {
                keyBits = 128;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
            {
                keyBits = 40;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.3"))
            {
                keyBits = 192;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
            {
                keyBits = 128;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.5"))
            {
                keyBits = 128;
            }
            else if (algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
            {
                keyBits = 40;
            }
            parameterBytes = parameters.v();
            pbeParameters = new iOP();
            pbeParameters.T(parameterBytes);
            keyDerivation = new Bz();
            // The KDF takes the PBE salt, SHA-1 and the password; mH and mj then each take the
            // iteration count, with an IV length of 8 bytes, which is the block size of both 3DES
            // and RC2.
            keyDerivation.M(pbeParameters.U.i);
            keyDerivation.X("SHA1");
            keyDerivation.I(base.G);
            // Any exception in this block, including the FIPS refusal below and padding errors
            // from a wrong password, surfaces as RBi 271 with the password message.
            try
            {
                byte[] derivedKey = keyDerivation.mH(pbeParameters.L.s, keyBits / 8);
                byte[] derivedIv = keyDerivation.mj(pbeParameters.L.s, 8);
                if (algorithmOid.Equals("1.2.840.113549.1.12.1.1") || algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
                {
                    // The RC4 OIDs (.1 and .2) are refused while RHH.lak is set.
                    if (RHH.lak)
                    {
                        throw new YV("Error decrypting. RC4 is not supported in FIPS compliance mode.");
                    }
                    return iOi.a(data, derivedKey);
                }
                if (algorithmOid.Equals("1.2.840.113549.1.12.1.3") || algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
                {
                    System.Security.Cryptography.SymmetricAlgorithm tripleDes = Yx.jY("3des");
                    Yx.w(tripleDes, System.Security.Cryptography.PaddingMode.PKCS7);
                    Yx.X(tripleDes, System.Security.Cryptography.CipherMode.CBC);
                    return tripleDes.CreateDecryptor(derivedKey, derivedIv).TransformFinalBlock(data, 0, data.Length);
                }
                if (algorithmOid.Equals("1.2.840.113549.1.12.1.5") || algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
                {
                    System.Security.Cryptography.SymmetricAlgorithm rc2 = Yx.jY("rc2");
                    Yx.w(rc2, System.Security.Cryptography.PaddingMode.PKCS7);
                    Yx.X(rc2, System.Security.Cryptography.CipherMode.CBC);
                    // The RC2 effective key size is set to keyBits, which is 128 for OID .5 and 40
                    // for .6.
                    Yx.s(rc2, keyBits);
                    return rc2.CreateDecryptor(derivedKey, derivedIv).TransformFinalBlock(data, 0, data.Length);
                }
                return RHH.kzw;
            }
            catch (System.Exception ex)
            {
                throw new RBi(ex, 271, "Cannot open certificate store: The specified password is not correct.");
            }
        }

        /// <summary>
        /// Always throws RBi 702.
        /// </summary>
        public override void SQ(string name)
        {
            throw new RBi(702, "Not implemented.");
        }

        /// <summary>
        /// Matches local key ids exactly and returns the first entry that matches. With no match,
        /// it returns the first entry when UseFirstKeyAsFallback is set, and null otherwise. Sd,
        /// SS, SP and Sk all resolve keys through this method.
        /// </summary>
        private KeyEntry FindKey(string localKeyId)
        {
            for (int index = 0; index < keyEntries.T(); index++)
            {
                KeyEntry entry = (KeyEntry)keyEntries.s(index);
                if (entry.LocalKeyId.Equals(localKeyId))
                {
                    return entry;
                }
            }
            if (this.UseFirstKeyAsFallback && keyEntries.T() > 0)
            {
                return (KeyEntry)keyEntries.s(0);
            }
            return null;
        }
        /// <summary>
        /// Returns the key as PEM text with the label PRIVATE KEY for RSA, DSA, EC, Ed25519 or
        /// Ed448, and an empty string for other algorithms. A missing key and any failure both end
        /// as RBi 289.
        /// </summary>
        public override string SP(string localKeyId)
        {
            KeyEntry entry = FindKey(localKeyId);
            if (entry == null)
            {
                throw new RBi(289, "Unable to parse private key");
            }
            try
            {
                byte[] privateKey;
                if (entry.EncryptedKey != null)
                {
                    // DecryptPrivateKeyInfo sets keyAlgorithmOid, which the check below reads; for
                    // a plain key it is set in the else branch instead.
                    privateKey = this.DecryptPrivateKeyInfo(entry.EncryptedKey);
                }
                else
                {
                    iDi plainKeyInfo = entry.PlainKey;
                    keyAlgorithmOid = plainKeyInfo.U.X.L;
                    privateKey = RHz.B(plainKeyInfo.v());
                }
                if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1") || keyAlgorithmOid.Equals("1.2.840.10040.4.1") || keyAlgorithmOid.Equals("1.2.840.10045.2.1") || keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
                {
                    return RHz.HB(RHz.R(privateKey, "PRIVATE KEY"));
                }
                return "";
            }
            catch (System.Exception )
            {
                throw new RBi(289, "Unable to parse private key");
            }
        }

        /// <summary>
        /// Decrypts a shrouded key to its PrivateKeyInfo, then re-encodes it by algorithm. RSA
        /// keeps only the algorithm OID; DSA and EC keep the whole algorithm identifier; all three
        /// get version 0 with the same private key octets. Ed25519 and Ed448 get version 1 plus a
        /// public key, and unknown algorithms give null.
        /// </summary>
        private byte[] DecryptPrivateKeyInfo(iOw encryptedKey)
        {
            byte[] keyInfoBytes = null;
            iDi keyInfo;
            if (encryptedKey != null)
            {
                string algorithmOid = encryptedKey.i.X.L;
                iGs algorithmParameters = encryptedKey.i.I;
                keyInfoBytes = DecryptWithPasswordFallback(encryptedKey.y.i, algorithmOid, algorithmParameters);
            }
            keyInfo = new iDi();
            keyInfo.T(keyInfoBytes);
            keyAlgorithmOid = keyInfo.U.X.L;
            if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
            {
                byte[] rsaKey = RHz.B(keyInfo.h.i);
                keyInfo = new iDi();
                keyInfo.L.s = 0;
                keyInfo.U.X.L = keyAlgorithmOid;
                keyInfo.h.i = rsaKey;
                return RHz.B(keyInfo.v());
            }
            if (keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
            {
                byte[] dsaKey = RHz.B(keyInfo.h.i);
                return RHz.B(new iDi(){L = { s = 0 }, U = keyInfo.U, h = { i = dsaKey }}.v());
            }
            if (keyAlgorithmOid.Equals("1.2.840.10045.2.1"))
            {
                byte[] ecKey = RHz.B(keyInfo.h.i);
                return RHz.B(new iDi(){L = { s = 0 }, U = keyInfo.U, h = { i = ecKey }}.v());
            }
            if (keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
            {
                byte[] edKey = RHz.B(keyInfo.h.i);
                iDi outputKeyInfo = new iDi(){L = { s = 1 }, U = keyInfo.U, h = { i = edKey }};
                // If the key carries no public key, one is derived: the private key octets are
                // unwrapped, YY computes the public key, and it is stored under tag 129
                // (context-specific [1], the publicKey field of version 1 key info) before being
                // copied to the output.
                if (keyInfo.B == null || keyInfo.B.Length == 0)
                {
                    YY edwardsKey = new YY();
                    edwardsKey.f(keyInfo.U.X.L);
                    iGe privateKeyOctets = new iGe(edKey);
                    edwardsKey.bnz = privateKeyOctets.JJ();
                    edwardsKey.B();
                    iGe publicKeyField = new iGe();
                    publicKeyField.v(edwardsKey.H, 129);
                    keyInfo.B = publicKeyField.Jm();
                }
                outputKeyInfo.B = keyInfo.B;
                return RHz.B(outputKeyInfo.v());
            }
            return null;
        }

        /// <summary>
        /// With UseFirstKeyAsFallback set, this is true for any id once at least one key exists.
        /// </summary>
        public override bool Sd(string localKeyId)
        {
            return FindKey(localKeyId) != null;
        }

        public override string SS(string localKeyId)
        {
            KeyEntry entry = FindKey(localKeyId);
            if (entry != null)
            {
                return entry.FriendlyName;
            }
            return "";
        }

        /// <summary>
        /// Reports the algorithm of the first key entry, whatever local key id is asked for: 1 for
        /// RSA, 2 for DSA, 3 for EC, 4 for Ed25519 or Ed448, and -1 for no key or another
        /// algorithm. An encrypted first key is decrypted only to read its algorithm, so a wrong
        /// password raises an error here.
        /// </summary>
        public override int NQ()
        {
            if (keyEntries.T() > 0)
            {
                KeyEntry firstEntry = (KeyEntry)keyEntries.s(0);
                iOw encryptedKey = firstEntry.EncryptedKey;
                byte[] keyInfoBytes = null;
                iDi keyInfo = firstEntry.PlainKey;
                if (encryptedKey != null)
                {
                    string algorithmOid = encryptedKey.i.X.L;
                    iGs algorithmParameters = encryptedKey.i.I;
                    keyInfoBytes = DecryptWithPasswordFallback(encryptedKey.y.i, algorithmOid, algorithmParameters);
                    keyInfo = new iDi();
                    keyInfo.T(keyInfoBytes);
                }
                keyAlgorithmOid = keyInfo.U.X.L;
                if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
                {
                    return 1;
                }
                if (keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
                {
                    return 2;
                }
                if (keyAlgorithmOid.Equals("1.2.840.10045.2.1"))
                {
                    return 3;
                }
                if (keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
                {
                    return 4;
                }
            }
            return -1;
        }

        /// <summary>
        /// RSA is built from the eight integers of the RSA private key. DSA takes its private value
        /// from the key octets and p, q and g from the algorithm parameters. EC and Edwards keys go
        /// through iTi.ND with codes 3 and 4 and then iTi.Ih with eig. Unknown algorithms return
        /// null, and any failure becomes RBi 289.
        /// </summary>
        public override isC Sk(string localKeyId)
        {
            KeyEntry entry = FindKey(localKeyId);
            if (entry == null)
            {
                throw new RBi(289, "Unable to parse private key");
            }
            try
            {
                byte[] keyInfoBytes = null;
                iDi keyInfo = null;
                if (entry.EncryptedKey != null)
                {
                    string algorithmOid = entry.EncryptedKey.i.X.L;
                    iGs algorithmParameters = entry.EncryptedKey.i.I;
                    keyInfoBytes = DecryptWithPasswordFallback(entry.EncryptedKey.y.i, algorithmOid, algorithmParameters);
                }
                else if (entry.PlainKey != null)
                {
                    keyInfo = entry.PlainKey;
                    keyInfoBytes = keyInfo.v();
                }
                // A decrypted key arrives only as bytes and is parsed here, while a plain key is
                // already parsed.
                if (keyInfo == null)
                {
                    keyInfo = new iDi();
                    keyInfo.T(keyInfoBytes);
                }
                keyAlgorithmOid = keyInfo.U.X.L;
                if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
                {
                    iDm rsaKey = new iDm();
                    rsaKey.T(keyInfo.h.i);
                    isV modulus = new isV(1, rsaKey.etf.i);
                    isV publicExponent = new isV(1, rsaKey.s.i);
                    isV privateExponent = new isV(1, rsaKey.B.i);
                    isV prime1 = new isV(1, rsaKey.F.i);
                    isV prime2 = new isV(1, rsaKey.T.i);
                    isV exponent1 = new isV(1, rsaKey.V.i);
                    isV exponent2 = new isV(1, rsaKey.u.i);
                    isV coefficient = new isV(1, rsaKey.n.i);
                    isz rsaParameters = new iiV(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
                    return iTi.Io("RSA").QH(rsaParameters);
                }
                if (keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
                {
                    iDN dsaDomain = new iDN();
                    dsaDomain.T(keyInfo.U.I.v());
                    iDx dsaKey = new iDx();
                    dsaKey.T(keyInfo.h.i);
                    isV privateValue = new isV(1, dsaKey.i);
                    isV primeP = new isV(1, dsaDomain.u.i);
                    isV primeQ = new isV(1, dsaDomain.Y.i);
                    isV generator = new isV(1, dsaDomain.N.i);
                    isz dsaParameters = new iie(privateValue, primeP, primeQ, generator);
                    return iTi.Io("DSA").QH(dsaParameters);
                }
                if (keyAlgorithmOid.Equals("1.2.840.10045.2.1"))
                {
                    iTH ecKey = new iTH();
                    // EC and Edwards keys are rebuilt from the decrypted or plain key bytes.
                    iTi.ND(ecKey, 3, keyInfoBytes);
                    return iTi.Ih(ecKey, eig).f();
                }
                if (keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
                {
                    iTH edKey = new iTH();
                    iTi.ND(edKey, 4, keyInfoBytes);
                    return iTi.Ih(edKey, eig).f();
                }
                return null;
            }
            catch (System.Exception )
            {
                throw new RBi(289, "Unable to parse private key");
            }
        }

        /// <summary>
        /// Adds each certificate to certificateList as PEM, together with the iNm.iX text, the
        /// results of J and iE, and whether a key resolves for its local key id. With
        /// UseFirstKeyAsFallback set, that flag is true for every certificate once any key exists.
        /// </summary>
        public override void SG(iDl certificateList)
        {
            for (int index = 0; index < eih.T(); index++)
            {
                iUm certificate = ((CertificateEntry)eih.s(index)).Certificate;
                certificateList.f(RHz.R(this.w(certificate), "CERTIFICATE"), iNm.iX(certificate), J(certificate), iE(certificate), Sd(((CertificateEntry)eih.s(index)).LocalKeyId));
            }
        }

        /// <summary>
        /// Uses the same last-match rule as GS, but compares the subject without iTi.IA, passes eih
        /// to iTi.cF before the scan, and returns null when nothing matches.
        /// </summary>
        public override isB Gd(string subject, byte[] encoded)
        {
            CertificateEntry found = null;
            iTi.cF(eih);
            for (int index = 0; index < eih.T(); index++)
            {
                CertificateEntry entry = (CertificateEntry)eih.s(index);
                if (subject.Equals("*"))
                {
                    found = entry;
                }
                else if (iNm.iX(entry.Certificate).IndexOf(subject, System.StringComparison.Ordinal) > -1)
                {
                    found = entry;
                }
                if (RHz.Iw(encoded, this.w(entry.Certificate)))
                {
                    found = entry;
                }
            }
            if (found == null)
            {
                return null;
            }
            return @in(found.Certificate);
        }

        /// <summary>
        /// Builds new store bytes with iTi.i using the current password in base.G. For store type 2
        /// (eii, set by EV), the bytes go to an RCB writer built from base.h; otherwise they
        /// replace base.h. Any error is rethrown as RBi 291 with the message from RBi.U.
        /// </summary>
        public override void r(string firstText, int firstOption, int secondOption, int thirdOption, iTs algorithm, iwN settings, RCi attributes, string label, int count, string secondText, string thirdText)
        {
            try
            {
                byte[] storeData = iTi.i(firstText, firstOption, base.G, secondOption, thirdOption, algorithm, settings, attributes, count, secondText, thirdText);
                if (eii == 2)
                {
                    RCB writer = new RCB(RHz.HN(base.h));
                    writer.PC(storeData);
                    writer.tG();
                }
                else
                {
                    base.h = RHz.B(storeData);
                }
            }
            catch (System.Exception ex)
            {
                throw new RBi(291, RBi.U(ex));
            }
        }
    }
}
