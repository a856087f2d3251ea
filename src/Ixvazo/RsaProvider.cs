/*
 * Implements RSA over BigIntegerValue arithmetic: making or importing a key, PKCS#1 v1.5 and OAEP
 * encryption padding, and PKCS#1 v1.5 and PSS signatures. Each padding routine builds a block as
 * wide as the modulus. It then hands that block to EncryptKeyData for the public-key power or to
 * DecryptKeyData for the private-key power. Signing uses the private operation and verification
 * uses the public one. The key lives in the BigIntegerValue fields, which ImportKeyParameters, the
 * two key generators and ClearKeys replace as a set. A hash is given either as a name or as a
 * HashAlgorithm object; GetHashAlgorithm resolves it, and the GetOID overloads supply the
 * DigestInfo prefix for v1.5 signatures.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ixvazo
{
    /// <summary>
    /// A null m_modulus means no key is loaded. Most operations test it first and throw
    /// CryptoException2 in that case, while the export methods create a new key pair instead.
    /// </summary>
    internal sealed class RsaProvider : RsaCipher
    {
        /// <summary>Initializes a new instance of the RSA provider.</summary>
        public RsaProvider() : this(false) { }

        /// <summary>Initializes a new instance of the RSA provider.</summary>
        public RsaProvider(bool fOAEP)
        {
            // m_fOAEP is read only in ImportKeyParameters, where it switches on the check of the
            // imported modulus size against LegalKeySizesValue.
            m_fOAEP = fOAEP;
            // Legal sizes run from 384 to 4096 bits in steps of 8. KeySizeValue 1024 is the size
            // the key generators aim for when no key has been imported.
            LegalKeySizesValue = new KeySizes[] { new KeySizes(384, 4096, 8) };
            KeySizeValue = 1024;
        }

        /// <summary>Encrypts data with the public key.</summary>
        private byte[] EncryptKeyData(byte[] rgb)
        {
            // The public operation needs both the modulus and the public exponent. A key imported
            // with D but no Exponent leaves m_exponent null and is rejected here.
            if (m_modulus == null || m_exponent == null)
                throw new CryptoException2("RSA parameters not set (public key data missing).");
            // The block is read as an integer, raised to the public exponent and reduced modulo
            // the modulus.
            BigIntegerValue m1 = new BigIntegerValue(1, rgb);
            // The trimmed result can be shorter than the key when the value has leading zero
            // bytes. The block below left-pads it to KeySizeValue / 8 bytes, so a 126-byte result
            // under a 1024-bit key becomes 128 bytes with two leading zeros.
            byte[] ret = CryptoUtilities.GetTrimmedBytes(m1.ModPow(m_exponent, m_modulus));
            if (ret.Length < (KeySizeValue / 8))
            {
                byte[] ret2 = new byte[(KeySizeValue / 8)];
                DictionaryHelper.Copy(ret, 0, ret2, ret2.Length - ret.Length, ret.Length);
                ret = ret2;
            }
            return ret;
        }

        /// <summary>Decrypts data with the private key.</summary>
        private byte[] DecryptKeyData(byte[] rgb)
        {
            // This first test passes when either d with the modulus is present, or p, q and
            // inverseQ are present. The choice between the CRT path and the direct path is made
            // below.
            if ((m_privateExponent == null || m_modulus == null) &&
                (m_p == null || m_q == null || m_inverseQ == null))
            {
                throw new CryptoException2("RSA parameters not set (private key data missing).");
            }

            BigIntegerValue c = new BigIntegerValue(1, rgb);

            byte[] decryptedData = null;

            // The CRT path needs all five values. ImportKeyParameters derives dp and dq from d
            // when they are missing, so a key imported with d, p and q normally takes this path.
            if (m_dp != null && m_dq != null && m_p != null && m_q != null && m_inverseQ != null)
            {
                // Compute the result using the Chinese Remainder Theorem.
                BigIntegerValue m1 = c.ModPow(m_dp, m_p);
                // m1 = c^dp mod p and m2 = c^dq mod q are two exponentiations with half-size
                // moduli in place of one full-size one.
                BigIntegerValue m2 = c.ModPow(m_dq, m_q);
                // Recombination: h = (m1 - m2) * qInv mod p. The result m2 + q*h is then the value
                // modulo n = p*q.
                BigIntegerValue h = m1.Subtract(m2).Multiply(m_inverseQ).Mod(m_p);
                BigIntegerValue m = m_q.Multiply(h);
                decryptedData = m2.Add(m).ToByteArray();
            }
            else if (m_privateExponent != null && m_modulus != null)
            {
                // Compute the result directly.
                decryptedData = c.ModPow(m_privateExponent, m_modulus).ToByteArray();
            }
            else
            {
                throw new CryptoException2("RSA parameters not set (private key data missing).");
            }

            // Remove leading zero if needed.
            if (decryptedData[0] == 0)
            {
                // Only one leading zero byte is removed. Callers that need a fixed width re-align
                // the result: UnpadOaep right-aligns it into keyLength bytes, and the signers and
                // verifiers use correctLength.
                byte[] ret = new byte[decryptedData.Length - 1];
                Array.Copy(decryptedData, 1, ret, 0, ret.Length);
                decryptedData = ret;
            }

            return decryptedData;
        }

        // From PKCS#1 v2.0 section 7.1.2 RSA decryption operation
        internal byte[] UnpadOaep(byte[] rgb, byte[] rgbOAEPParam, object halg, string mgf1HashAlg)
        {
            if (rgb == null)
                throw new ArgumentNullException("rgb");
            if (m_modulus == null)
                throw new CryptoException2("RSA parameters not set.");

            // determine the hLen
            int hLen = 20;
            // Without a hash argument hLen stays 20, which matches the 20-byte empty-label digest
            // chosen below.
            HashAlgorithm hAlg = null;
            if (halg != null)
            {
                // halg may be a name or a HashAlgorithm instance. hLen is its output size in
                // bytes, for example 32 for a 256-bit hash.
                hAlg = GetHashAlgorithm(halg);
                hLen = CryptoUtilities.GetHashSize(hAlg) / 8;
            }

            // calculate the length of the key modulus, in bytes, rounded up to a whole number
            int keyLength = (m_modulus.BitLength() + 7) / 8;

            // see rfc 2437 section 9.1.1.2, step 1.b (NOTE: public key operations SKIP step a and b)
            if (keyLength < (2 * hLen + 2))
                throw new CryptoException2("RSA key too short.");

            // The size test above runs before any exponentiation. A 1024-bit key has keyLength
            // 128, and with hLen 20 it must be at least 42 bytes.
            byte[] encodedData = DecryptKeyData(rgb);

            // see rfc 2437 section 9.1.1.2, step 3.f
            if (encodedData.Length > keyLength)
                throw new CryptoException2("Invalid cipher text length.");

            byte[] maskedMaskedDB = new byte[keyLength];
            // Right-aligning into keyLength bytes restores any leading zeros that DecryptKeyData
            // dropped. Index 0 then holds the Y byte and indices 1..hLen hold the masked seed.
            Array.Copy(encodedData, 0, maskedMaskedDB, keyLength - encodedData.Length, encodedData.Length);

            #region EME-OEAP decoding

            // initialize the random number generator that MGF1 uses
            HashCounterDeriver gen = new HashCounterDeriver();
            // Without an MGF1 hash name the deriver keeps its own setting. Any exception from
            // SetHashName is rethrown as CryptoException2 with the same message.
            if (!StringHelper.IsEmpty(mgf1HashAlg))
            {
                try
                {
                    gen.SetHashName(mgf1HashAlg);
                }
                catch (Exception e)
                {
                    throw new CryptoException2(e.Message);
                }
            }

            // maskedseedmask is rgb[1..hLen]
            // maskeddb is rgb[hLen + 1 .. rgb.Length - 1]

            byte[] maskedDB = new byte[keyLength - hLen - 1];
            // maskedDB takes everything after Y and the masked seed, keyLength - hLen - 1 bytes.
            // That is 107 bytes for keyLength 128 and hLen 20.
            Array.Copy(maskedMaskedDB, hLen + 1, maskedDB, 0, keyLength - hLen - 1);

            // step 3.g -- generate the seedMask -- mgf1(maskedDB)
            byte[] seedMask = gen.Transform(maskedDB, hLen);

            // The seed must be recovered before maskedDB is unmasked, because its mask is MGF1 of
            // the still-masked DB bytes.
            byte[] seed = new byte[hLen];

            // step 3.h -- seedmask xor maskedseedmask
            int i = 0;
            for (; i < hLen; i++)
            {
                // Index i + 1 skips the Y byte at position 0 of the padded block.
                seed[i] = (byte)(maskedMaskedDB[i + 1] ^ seedMask[i]);
            }

            // step 3.i -- generate dbmask -- mgf1(seed)
            byte[] dbMask = gen.Transform(seed, maskedDB.Length);

            // step 3.j -- db = maskeddb xor dbmask
            for (i = 0; i < maskedDB.Length; i++)
            {
                // After this loop maskedDB holds DB itself, laid out as lHash' | PS | 01 | M.
                maskedDB[i] ^= dbMask[i];
            }

            // now H(lPrime) == DB[0 .. (hLen - 1)]
            // maskedDB = seed | db

            // step 3.b -- lHash^prime/halg with rgbOAEPParam (NOTE: default to SHA1 if nothing is provided)
            int result = (int)maskedMaskedDB[0];

            // result starts as the Y byte and every later check ORs a difference into it. Any
            // nonzero bit at the end rejects the block, and one message covers every failure.
            byte[] lHash = null;
            // With no label, lHash is a stored digest chosen by hLen. With a label, it is the
            // caller's hash of that label.
            if (rgbOAEPParam == null || rgbOAEPParam.Length == 0)
            {
                // this is empty SHA1
                if (hLen == 20)
                    lHash = SHA1_EMPTY_HASH;
                else if (hLen == 28)
                    lHash = SHA224_EMPTY_HASH;
                else if (hLen == 32)
                    lHash = SHA256_EMPTY_HASH;
                else if (hLen == 48)
                    lHash = SHA384_EMPTY_HASH;
                else if (hLen == 64)
                    lHash = SHA512_EMPTY_HASH;
                else
                    lHash = SHA1_EMPTY_HASH;
            }
            else
            {
                // this is the hash of the OEAP params
                if (hAlg != null)
                    lHash = hAlg.ComputeHash(rgbOAEPParam);
                else
                    lHash = SHA1_EMPTY_HASH;
            }

            // verify the Y, seed, and lHash check out in light of the current implicit and explicit params
            for (i = 0; i < hLen; i++)
            {
                // This compares the first hLen bytes of DB with lHash without leaving the loop
                // early.
                result |= (maskedDB[i] ^ lHash[i]);
            }

            // step 3.c -- (DB = PS | 00000001 | M) -- PS is of length k - mLen - 2hlen -2
            // verify that PSPad is 0 filled
            for (i = hLen; i < keyLength - hLen - 2; i++)
            {
                // The scan stops at the first nonzero byte or at the last index of DB. With
                // keyLength 128 and hLen 20, i goes from 20 up to at most 106, the final index of
                // the 107-byte DB, so an empty message ends with 01 at 106.
                if (maskedDB[i] != 0x00)
                    break;
            }

            // AND the result
            result |= maskedDB[i] ^ 0x01;
            // The byte where the scan stopped must be exactly 0x01, and the Y byte and lHash must
            // also have matched.
            if (result != 0)
                throw new CryptoException2("Invalid cipher text length.");

            // i now points just after the 0x01 marker. The message is the rest of DB and may be
            // empty.
            i++;	// skip padding

            // all tests passed so grab the encoded message
            byte[] encodedMessage = new byte[maskedDB.Length - i];
            Array.Copy(maskedDB, i, encodedMessage, 0, maskedDB.Length - i);

            return encodedMessage;
            #endregion
        }

        /// <summary>Decrypts data with the private key and removes the PKCS#1 v1.5 padding.</summary>
        internal byte[] UnpadPkcs1(byte[] rgb)
        {
            if (rgb == null)
                throw new ArgumentNullException("rgb");
            if (m_modulus == null)
                throw new CryptoException2("RSA parameters not set.");

            // calculate the length of the key modulus, in bytes, rounded up to a whole number
            int keyLength = (m_modulus.BitLength() + 7) / 8;
            // Eleven bytes is the smallest valid block: a leading zero, the type byte, eight
            // padding bytes and a zero separator.
            if (keyLength < 11)
                throw new CryptoException2("RSA key too short to decrypt message.");
            // The ciphertext length is not checked against keyLength before the private operation.
            // Only the decrypted block is bounded, just below.
            byte[] encodedData = DecryptKeyData(rgb);

            // see rfc 2437 section 9.1.1.2, step 3.f
            if (encodedData.Length > keyLength)
                throw new CryptoException2("Invalid cipher text length.");

            // do minimal testing
            if ((encodedData[0] & 0xFF) > 2)
                throw new CryptoException2(INVALID_CIPHER_TEXT);

            // search for id2
            int pos = 1;
            // DecryptKeyData drops a leading zero, so encodedData[0] normally holds the block
            // type, and a type above 2 was already rejected. The loop finds the first zero byte at
            // index 1 or later.
            for (; pos < encodedData.Length; pos++)
                if (encodedData[pos] == 0)
                    break;
            // fail if none
            if (pos < 9)
                throw new CryptoException2(INVALID_CIPHER_TEXT);
            // A separator before index 9 means fewer than eight nonzero padding bytes and is
            // rejected. A scan that runs to the end means there was no separator at all.
            if (pos == encodedData.Length)
                throw new CryptoException2(INVALID_CIPHER_TEXT);

            // and remove
            byte[] decodedData = new byte[encodedData.Length - pos - 1];
            // The output is everything after the separator. A 127-byte block with its separator at
            // 106 yields 20 bytes.
            Array.Copy(encodedData, pos + 1, decodedData, 0, decodedData.Length);
            return decodedData;
        }

        /// <summary>
        /// There is no label, hash or MGF1 name, so an OAEP call uses hLen 20 and the 20-byte
        /// empty-label digest.
        /// </summary>
        public byte[] DecryptWithPadding(byte[] rgb, bool fOAEP)
        {
            return DecryptWithOaepParameters(rgb, fOAEP, null, null, null);
        }

        public byte[] DecryptWithOaepParameters(byte[] rgb, bool fOAEP, byte[] rgbOAEPParam, object hash, string mgf1HashAlg)
        {
            // The scheme is chosen for each call by this argument and does not depend on the
            // m_fOAEP field.
            if (fOAEP)
                return UnpadOaep(rgb, rgbOAEPParam, hash, mgf1HashAlg);
            else
                return UnpadPkcs1(rgb);
        }

        /// <summary>Recovers the session key from encrypted session key data.</summary>
        public override byte[] DecryptPkcs1(byte[] rgbData)
        {
            // This key-exchange entry point always uses v1.5 padding.
            return UnpadPkcs1(rgbData);
        }


        // From PKCS#1 v2.0 section 7.1.1 RSA encryption operation
        internal byte[] PadOaep(byte[] rgb, byte[] rgbOAEPRandom, byte[] rgbOAEPParam, object halg, string mgf1HashAlg)
        {
            if (rgb == null)
                throw new ArgumentNullException("rgb");
            if (m_modulus == null)
                throw new CryptoException2("RSA parameters not set.");

            // determine the hLen
            int hLen = 20;
            // hLen is worked out as in UnpadOaep. The message limit below is keyLength - 2*hLen -
            // 2, which is 86 bytes for a 1024-bit key with a 20-byte hash.
            HashAlgorithm hAlg = null;
            if (halg != null)
            {
                hAlg = GetHashAlgorithm(halg);
                hLen = CryptoUtilities.GetHashSize(hAlg) / 8;
            }

            // calculate the length of the key modulus, in bytes, rounded up to a whole number
            int keyLength = (m_modulus.BitLength() + 7) / 8;

            // see rfc 2437 section 9.1.1.2, step 1.b (NOTE: public key operations SKIP step a and b)
            if (rgb.Length > (keyLength - (2 * hLen) - 2))
                throw new CryptoException2("Message too long.");

            // maskeddb = DB ^ dbMask  ::  db[0..hlen-1] = hash(empty string) || 000...|01 || M (the message to encrypt)
            byte[] maskedDB = new byte[keyLength - hLen - 1];

            // seedmask = MGF1(dbMask, mdLen)
            byte[] seedMask = null;

            // step 2.b -- lHash thing
            if (rgbOAEPParam == null || rgbOAEPParam.Length == 0)
            {
                // this is empty SHA1
                if (hLen == 20)
                    seedMask = SHA1_EMPTY_HASH;
                else if (hLen == 28)
                    seedMask = SHA224_EMPTY_HASH;
                else if (hLen == 32)
                    seedMask = SHA256_EMPTY_HASH;
                else if (hLen == 48)
                    seedMask = SHA384_EMPTY_HASH;
                else if (hLen == 64)
                    seedMask = SHA512_EMPTY_HASH;
                else
                    seedMask = SHA1_EMPTY_HASH;
            }
            else
            {
                // this is the hash of the OEAP params
                if (hAlg != null)
                    seedMask = hAlg.ComputeHash(rgbOAEPParam);
                else
                    seedMask = SHA1_EMPTY_HASH;
            }

            // At this point seedMask holds lHash, not a mask. It is copied into the first hLen
            // bytes of DB, and the variable is reused later for the real seed mask.
            int iBeginMessage = 0;
            // step 2.e -- db = db || payload
            Array.Copy(seedMask, 0, maskedDB, iBeginMessage, seedMask.Length);
            iBeginMessage += hLen;

            // step 2.c -- construct 000...|01
            int i = keyLength - rgb.Length - (2 * hLen) - 2;
            // step 2.d -- the padding string is zero filled unless the caller supplies bytes for it
            if (i > 0 && rgbOAEPRandom != null)
            {
                // The PS length i is keyLength - mLen - 2*hLen - 2. For keyLength 128, hLen 20 and
                // a 16-byte message that is 70, so DB has 20 + 70 + 1 + 16 = 107 bytes. Caller
                // bytes for PS are cut to i, and shorter input leaves the rest of PS zero.
                if (rgbOAEPRandom.Length <= i)
                    Array.Copy(rgbOAEPRandom, 0, maskedDB, iBeginMessage, rgbOAEPRandom.Length);
                else
                    Array.Copy(rgbOAEPRandom, 0, maskedDB, iBeginMessage, i);
            }
            // iBeginMessage skips all of PS whether or not it was filled. In the example the 0x01
            // lands at index 90 and the message fills 91..106.
            iBeginMessage += i;
            maskedDB[iBeginMessage++] = 0x01;

            // step 2.e -- append the message
            Array.Copy(rgb, 0, maskedDB, iBeginMessage, rgb.Length);

            #region EME-OEAP encoding

            // initialize the random number generator that MGF1 uses
            HashCounterDeriver gen = new HashCounterDeriver();
            // The MGF1 hash is set the same way as in UnpadOaep, so both sides derive the same
            // masks for the same name.
            if (!StringHelper.IsEmpty(mgf1HashAlg))
            {
                try
                {
                    gen.SetHashName(mgf1HashAlg);
                }
                catch (Exception e)
                {
                    throw new CryptoException2(e.Message);
                }
            }


            // step 2.f -- get seed Mask = mgf1(maskedDB)
            byte[] seed = CryptoUtilities.GenerateRandomBytes(hLen);
            // A new random seed of hLen bytes is drawn on every call, so the same message encrypts
            // differently each time. dbMask covers the whole DB.
            byte[] dbMask = gen.Transform(seed, maskedDB.Length);

            // step 2.g
            for (i = 0; i < maskedDB.Length; i++)
            {
                maskedDB[i] ^= dbMask[i];
            }

            // step 2.h
            seedMask = gen.Transform(maskedDB, hLen);

            // step 2.i
            for (i = 0; i < hLen; i++)
            {
                // The seed is masked with MGF1 of the already-masked DB, which is the reverse of
                // the order UnpadOaep uses to undo it.
                seed[i] ^= seedMask[i];
            }

            // step 2.j -- construct EM from seed and maskedDB
            byte[] EM = new byte[keyLength];
            // EM[0] stays zero, so the encoded integer is smaller than the modulus. The masked
            // seed fills indices 1..hLen and the masked DB follows.
            Array.Copy(seed, 0, EM, 1, hLen);
            Array.Copy(maskedDB, 0, EM, hLen + 1, maskedDB.Length);
            #endregion

            // The OAEP block is finished with the public-key operation and padded to the key
            // width.
            return EncryptKeyData(EM);
        }
        /// <summary>Pads data for encryption with the public key.</summary>
        internal byte[] PadPkcs1(byte[] rgb)
        {
            if (rgb == null)
                throw new ArgumentNullException("rgb");
            if (m_modulus == null)
                throw new CryptoException2("RSA parameters not set.");
            // calculate the length of the key modulus, in bytes, rounded up to a whole number
            int keyLength = (m_modulus.BitLength() + 7) / 8;
            // At most keyLength - 11 bytes fit, which is 117 for a 1024-bit key, leaving at least
            // eight padding bytes.
            if (rgb.Length > keyLength - 11)
                throw new CryptoException2("Message too long.");
            byte[] encodedData = new byte[keyLength];
            // The block is 00 02 PS 00 M. Index 0 stays zero from the array allocation.
            encodedData[1] = 0x02;
            // For keyLength 128 and a 20-byte message, PS covers indices 2..106 (105 bytes, the
            // value of the third argument) and index 107 stays zero as the separator. The loop
            // turns every zero in PS into 0x01, because UnpadPkcs1 would read a zero there as the
            // separator.
            CryptoUtilities.FillRandomRange(encodedData, 2, keyLength - rgb.Length - 3);
            for (int i = 2; i < keyLength - rgb.Length - 1; i++)
                if (encodedData[i] == 0x00)
                    encodedData[i] = 0x01;
            // construct encoded block
            Array.Copy(rgb, 0, encodedData, keyLength - rgb.Length, rgb.Length);

            // The v1.5 block goes through the same public operation as the OAEP one.
            return EncryptKeyData(encodedData);
        }

        public byte[] EncryptWithPadding(byte[] rgb, bool fOAEP)
        {
            // With null label, hash and MGF1 name, an OAEP call falls back to the 20-byte hash
            // length and its stored empty-label digest.
            return EncryptWithOaepParameters(rgb, fOAEP, null, null, null);
        }

        public byte[] EncryptWithOaepParameters(byte[] rgb, bool fOAEP, byte[] rgbOAEPParam, object hash, string mgf1HashAlg)
        {
            // PadOaep gets null random bytes here, so PS stays zero-filled.
            if (fOAEP)
                return PadOaep(rgb, null, rgbOAEPParam, hash, mgf1HashAlg);
            else
                return PadPkcs1(rgb);
        }

        /// <summary>Encrypts the session key for transmission using the public key.</summary>
        public override byte[] EncryptPkcs1(byte[] rgbData)
        {
            // This key-exchange entry point always uses v1.5 padding.
            return PadPkcs1(rgbData);
        }

        /// <summary>Returns an RSAParameters structure associated with the RSA provider.</summary>
        public RSAParameters ExportOrGenerateKey(bool includePrivateParameters, bool isOeapFormatter)
        {
            // When no key is loaded and isOeapFormatter is false, createKeyPair makes the key.
            // Otherwise ExportKeyParameters below finds no modulus and calls generateKeyPair, so
            // the flag decides which generator makes a new key.
            if ((m_modulus == null) && (!isOeapFormatter))
            {
                createKeyPair();
            }
            return ExportKeyParameters(includePrivateParameters);
        }

        /// <summary>Returns an RSAParameters structure associated with the RSA provider.</summary>
        public override RSAParameters ExportKeyParameters(bool includePrivateParameters)
        {
            // Exporting with no key loaded creates one, so this call can change the provider's
            // state.
            if (m_modulus == null)
            {
                generateKeyPair();	// create a new random pair
            }
            RSAParameters param = new RSAParameters();
            param.Modulus = m_modulus.ToByteArray();
            param.Exponent = CryptoUtilities.GetTrimmedBytes(m_exponent);
            // Private values are filled in only when asked for. Otherwise P, Q, DP, DQ, InverseQ
            // and D stay null in the returned structure.
            if (includePrivateParameters)
            {
                param.P = CryptoUtilities.GetTrimmedBytes(m_p);
                param.Q = CryptoUtilities.GetTrimmedBytes(m_q);
                param.DP = CryptoUtilities.GetTrimmedBytes(m_dp);
                param.DQ = CryptoUtilities.GetTrimmedBytes(m_dq);
                param.InverseQ = CryptoUtilities.GetTrimmedBytes(m_inverseQ);
                param.D = CryptoUtilities.GetTrimmedBytes(m_privateExponent);
            }
            return param;
        }

        // don't want people accidentaly filling the key with zero bytes!
        /// <summary>Imports an RSAParameters structure into the RSA provider.</summary>
        public override void ImportKeyParameters(RSAParameters parameters)
        {
            // n and e are require parameters
            BigIntegerValue n = null;
            BigIntegerValue e = null;
            BigIntegerValue d = null;

            // The modulus is required and must be nonzero.
            if (parameters.Modulus == null)
                throw new CryptoException2("Missing RSA parameter: Modulus.");
            n = new BigIntegerValue(1, parameters.Modulus);
            if (n.Equals(BigIntegerValue.Zero))
                throw new CryptoException2("Invalid RSA parameter: Modulus cannot be zero.");
            // At least one exponent must be given. A key with only D can decrypt and sign, but
            // EncryptKeyData rejects it, so it can neither encrypt nor verify.
            if ((parameters.Exponent == null) && (parameters.D == null))
                throw new CryptoException2("Missing RSA parameters: Public or Private exponent must be present.");
            if (parameters.Exponent != null)
            {
                e = new BigIntegerValue(1, parameters.Exponent);
                if (e.Equals(BigIntegerValue.Zero))
                    throw new CryptoException2("Invalid RSA parameter: Exponent cannot be zero.");
            }
            if (parameters.D != null)
            {
                d = new BigIntegerValue(1, parameters.D);
                if (d.Equals(BigIntegerValue.Zero))
                    throw new CryptoException2("Invalid RSA paramete: D cannot be zero.");
            }

            // The size check runs only for a provider built with fOAEP true. Otherwise any modulus
            // size is accepted.
            if ((m_fOAEP) && (!CryptoUtilities.IsValidKeySize(LegalKeySizesValue, n.BitLength())))
            {
                CryptoUtilities.ThrowInvalidKeySize(LegalKeySizesValue);
            }

            // KeySizeValue follows the imported modulus, so EncryptKeyData pads to that key's
            // width and not to the previous one.
            KeySizeValue = n.BitLength();
            m_modulus = n;
            m_exponent = e;
            m_privateExponent = d;
            // The CRT fields are cleared before the optional values are read, so values from an
            // earlier key cannot mix with this one.
            m_p = null;
            m_q = null;
            m_dp = null;
            m_dq = null;
            m_inverseQ = null;
            // import all the CRT parameters as they are all optional.
            // optimized ops will be used if supplied and fallback to regular ones
            if (parameters.P != null && parameters.P.Length != 0)
                m_p = new BigIntegerValue(1, parameters.P);
            if (parameters.Q != null && parameters.Q.Length != 0)
                m_q = new BigIntegerValue(1, parameters.Q);
            // A missing or empty DP is derived as d mod (p-1) when d and p exist. DQ is filled in
            // the same way.
            if (parameters.DP != null && parameters.DP.Length != 0)
                m_dp = new BigIntegerValue(1, parameters.DP);
            else if ((m_privateExponent != null) && (m_p != null))
				this.m_dp = m_privateExponent.Mod(m_p.Subtract(BigIntegerValue.One));
			// DQ follows the same rule as DP, but with q.
			if ((parameters.DQ != null) && (parameters.DQ.Length != 0))
				this.m_dq = new BigIntegerValue(1, parameters.DQ);
			else if ((m_privateExponent != null) && (m_q != null))
				this.m_dq = m_privateExponent.Mod(m_q.Subtract(BigIntegerValue.One));
			// A missing InverseQ is computed as q^-1 mod p when both primes are present, which
			// lets DecryptKeyData use CRT.
			if ((parameters.InverseQ != null) && (parameters.InverseQ.Length != 0))
				this.m_inverseQ = new BigIntegerValue(1, parameters.InverseQ);
			else if ((m_p != null) && (m_q != null))
				this.m_inverseQ = m_q.ModInverse(m_p);
		}

        /// <summary>Signs a hash code with the private key.</summary>
        private byte[] SignPKCS1(byte[] rgbHash, byte[] rgbOID)
        {
            if (rgbHash == null)
                throw new ArgumentNullException("rgbHash");
            // The last byte of each DigestInfo prefix is its DER length byte for the digest and
            // must equal the hash length. The empty RAW_OID skips this check.
            if ((rgbOID.Length != 0) && (rgbHash.Length != rgbOID[rgbOID.Length - 1]))
                throw new CryptoException2("Hash size invalid.");
            if (m_modulus == null)
                throw new CryptoException2("RSA parameters not set.");

            int keyLength = (m_modulus.BitLength() + 7) / 8;
            // The key must hold the prefix, the hash and 11 bytes for 00 01, at least eight 0xFF
            // bytes and the zero separator.
            if (keyLength < (rgbOID.Length + rgbHash.Length + 11))
                throw new CryptoException2("RSA key too short to sign message.");
            byte[] DER = new byte[keyLength];
            // The block starts 00 01, with index 0 left zero.
            DER[1] = 0x01;
            // This is a reference comparison, so only the MD5SHA1_OID instance returned by GetOID
            // takes the second branch.
            if (rgbOID != MD5SHA1_OID)
            {
                // PKCS #1 v1.5 adds an identifier OID to the hash for signing purpose
                int count = (keyLength - rgbOID.Length - rgbHash.Length);
                // With SHA-1 and a 128-byte key, count = 128 - 15 - 20 = 93: 0xFF fills 2..91,
                // DER[92] stays zero as the separator, the prefix sits at 93..107 and the hash at
                // 108..127. With the empty RAW_OID the hash sits straight after the zero at count
                // - 1.
                for (int i = 2; i < count - 1; i++)
                    DER[i] = 0xFF;
                // construct encoded block
                Array.Copy(rgbOID, 0, DER, count, rgbOID.Length);
                Array.Copy(rgbHash, 0, DER, count + rgbOID.Length, rgbHash.Length);
            }
            else
            {
                // MD5SHA1 signing skips the OID altogether
                int count = (keyLength - rgbHash.Length - 3);
                // With MD5SHA1, count = keyLength - hashLen - 3. A 36-byte hash under a 128-byte
                // key gives count 89: 0xFF fills 2..90, index 91 is zero and the hash sits at
                // 92..127.
                for (int i = 2; i < (count + 2); i++)
                    DER[i] = 0xFF;
                // construct encoded block
                Array.Copy(rgbHash, 0, DER, count + 3, rgbHash.Length);
            }
            // Signing applies the private-key power to the padded block. correctLength then
            // restores the full key width that DecryptKeyData may have shortened.
            byte[] encodedData = DecryptKeyData(DER);
            return correctLength(encodedData, keyLength);
        }

        private byte[] correctLength(byte[] buffer, int keyLength)
        {
            // A shorter buffer is right-aligned into keyLength zero bytes. A buffer of equal or
            // greater length is returned as it is.
            if (buffer.Length < keyLength)
            {
                byte[] b = new byte[keyLength];
                Array.Copy(buffer, 0, b, keyLength - buffer.Length, buffer.Length);
                buffer = b;
            }
            return buffer;
        }

        // From PKCS#1 v2.1 section 8.1.1 RSASSA-PSS signature generation
        private byte[] signOaep(byte[] hash, object halg, string mgf1HashAlg, int saltLength)
        {
            // PSS signing requires an MGF1 hash name, unlike OAEP encryption where the name is
            // optional.
            if (mgf1HashAlg == null || mgf1HashAlg.Length == 0)
                throw new ArgumentNullException("mgf1HashAlg");
            if (hash == null)
                throw new ArgumentNullException("rgbHash");
            if (m_modulus == null)
                throw new CryptoException2("RSA parameters not set.");

            // emBits is the modulus bit length minus one, for example 1023 for a 1024-bit key,
            // which gives emLen 128.
            byte[] encodedMessage = encodeEmsaPss(hash, halg, mgf1HashAlg, m_modulus.BitLength() - 1, saltLength);
            // The encoded message gets the private-key power and is padded to keyLength bytes.
            byte[] signature = DecryptKeyData(encodedMessage);
            int keyLength = (m_modulus.BitLength() + 7) / 8;
            return correctLength(signature, keyLength);
        }

        // From PKCS#1 v2.1 section 9.1.1 EMSA-PSS encoding operation
        private byte[] encodeEmsaPss(byte[] mHash, object halg, string mgf1HashAlg, int emBits, int saltLength)
        {
            // halg is resolved again here. mHash.Length, not the resolved hash's size, sets the
            // layout.
            HashAlgorithm hashAlgorithm = GetHashAlgorithm(halg);
            int emLen = (emBits + 7) / 8;
            // A negative salt length means a salt as long as the hash output.
            if (saltLength < 0)
                saltLength = CryptoUtilities.GetHashSize(hashAlgorithm) / 8;
            // emLen must be at least hLen + sLen + 2. For a 2048-bit key with SHA-256 and a
            // 32-byte salt that is 256 >= 66.
            if (emLen < mHash.Length + saltLength + 2)
                throw new CryptoException2("RSA key too short to sign message.");

            // A salt length of zero leaves an empty salt, which hashes and copies as nothing.
            byte[] salt = new byte[0];
            if (saltLength > 0)
                salt = CryptoUtilities.GenerateRandomBytes(saltLength);

            // H = Hash(00 00 00 00 00 00 00 00 || mHash || salt)
            byte[] h = new byte[mHash.Length];
            // h serves only as the output buffer that TransformBlock copies its input into. The
            // real digest H is read from Hash after TransformFinalBlock.
            byte[] padding = new byte[8];
            hashAlgorithm.TransformBlock(padding, 0, padding.Length, h, 0);
            hashAlgorithm.TransformBlock(mHash, 0, mHash.Length, h, 0);
            hashAlgorithm.TransformFinalBlock(salt, 0, salt.Length);
            h = hashAlgorithm.Hash;

            // dbLen = emLen - hLen - 1, which is 223 for a 2048-bit key with SHA-256.
            int dbLen = emLen - mHash.Length - 1;
            HashCounterDeriver gen = new HashCounterDeriver();
            try
            {
                gen.SetHashName(mgf1HashAlg);
            }
            catch (Exception e)
            {
                throw new CryptoException2(e.Message);
            }
            // The mask is MGF1 of H stretched to dbLen bytes, which the verifier can rebuild from
            // the H it reads out of the signature.
            byte[] dbMask = gen.Transform(h, dbLen);

            // DB = PS || 01 || salt
            byte[] db = new byte[dbLen];
            // DB is zeros, then 0x01, then the salt. In the 2048-bit SHA-256 example the 0x01 sits
            // at 190 and the salt at 191..222.
            db[dbLen - saltLength - 1] = 0x01;
            Array.Copy(salt, 0, db, dbLen - saltLength, saltLength);
            for (int i = 0; i < dbLen; i++)
            {
                db[i] ^= dbMask[i];
            }

            // topBits is (modulus bits - 1) & 7. For a 1024-bit key that is 7, so db[0] &= 0x7F
            // clears the one bit above emBits. When modulus bits - 1 is a multiple of 8 no bits
            // are cleared.
            int topBits = (m_modulus.BitLength() - 1) & 7;
            if (topBits > 0)
                db[0] &= (byte)(0xFF >> (8 - topBits));

            // EM = maskedDB || H || BC
            byte[] em = new byte[dbLen + h.Length + 1];
            Array.Copy(db, 0, em, 0, dbLen);
            Array.Copy(h, 0, em, dbLen, h.Length);
            // The trailer byte 0xBC closes EM, whose length is dbLen + hLen + 1 = emLen.
            em[em.Length - 1] = 0xBC;
            return em;
        }

        // some initial masks needed for MGF1
        private static byte[] SHA1_EMPTY_HASH = new byte[] {
		(byte) 0xda, (byte) 0x39, (byte) 0xa3, (byte) 0xee, (byte) 0x5e, (byte) 0x6b, (byte) 0x4b, (byte) 0x0d,
		(byte) 0x32, (byte) 0x55, (byte) 0xbf, (byte) 0xef, (byte) 0x95, (byte) 0x60, (byte) 0x18, (byte) 0x90,
		(byte) 0xaf, (byte) 0xd8, (byte) 0x07, (byte) 0x09};

        private static byte[] SHA224_EMPTY_HASH = new byte[] {
		(byte) 0xd1, (byte) 0x4a, (byte) 0x02, (byte) 0x8c, (byte) 0x2a, (byte) 0x3a, (byte) 0x2b, (byte) 0xc9,
		(byte) 0x47, (byte) 0x61, (byte) 0x02, (byte) 0xbb, (byte) 0x28, (byte) 0x82, (byte) 0x34, (byte) 0xc4,
		(byte) 0x15, (byte) 0xa2, (byte) 0xb0, (byte) 0x1f, (byte) 0x82, (byte) 0x8e, (byte) 0xa6, (byte) 0x2a,
		(byte) 0xc5, (byte) 0xb3, (byte) 0xe4, (byte) 0x2f};

        private static byte[] SHA256_EMPTY_HASH = new byte[] {
		(byte) 0xe3, (byte) 0xb0, (byte) 0xc4, (byte) 0x42, (byte) 0x98, (byte) 0xfc, (byte) 0x1c, (byte) 0x14,
		(byte) 0x9a, (byte) 0xfb, (byte) 0xf4, (byte) 0xc8, (byte) 0x99, (byte) 0x6f, (byte) 0xb9, (byte) 0x24,
		(byte) 0x27, (byte) 0xae, (byte) 0x41, (byte) 0xe4, (byte) 0x64, (byte) 0x9b, (byte) 0x93, (byte) 0x4c,
		(byte) 0xa4, (byte) 0x95, (byte) 0x99, (byte) 0x1b, (byte) 0x78, (byte) 0x52, (byte) 0xb8, (byte) 0x55};

        private static byte[] SHA384_EMPTY_HASH = new byte[] {
		(byte) 0x38, (byte) 0xb0, (byte) 0x60, (byte) 0xa7, (byte) 0x51, (byte) 0xac, (byte) 0x96, (byte) 0x38,
		(byte) 0x4c, (byte) 0xd9, (byte) 0x32, (byte) 0x7e, (byte) 0xb1, (byte) 0xb1, (byte) 0xe3, (byte) 0x6a,
		(byte) 0x21, (byte) 0xfd, (byte) 0xb7, (byte) 0x11, (byte) 0x14, (byte) 0xbe, (byte) 0x07, (byte) 0x43,
		(byte) 0x4c, (byte) 0x0c, (byte) 0xc7, (byte) 0xbf, (byte) 0x63, (byte) 0xf6, (byte) 0xe1, (byte) 0xda,
		(byte) 0x27, (byte) 0x4e, (byte) 0xde, (byte) 0xbf, (byte) 0xe7, (byte) 0x6f, (byte) 0x65, (byte) 0xfb,
		(byte) 0xd5, (byte) 0x1a, (byte) 0xd2, (byte) 0xf1, (byte) 0x48, (byte) 0x98, (byte) 0xb9, (byte) 0x5b};

        private static byte[] SHA512_EMPTY_HASH = new byte[] {
		(byte) 0xcf, (byte) 0x83, (byte) 0xe1, (byte) 0x35, (byte) 0x7e, (byte) 0xef, (byte) 0xb8, (byte) 0xbd,
		(byte) 0xf1, (byte) 0x54, (byte) 0x28, (byte) 0x50, (byte) 0xd6, (byte) 0x6d, (byte) 0x80, (byte) 0x07,
		(byte) 0xd6, (byte) 0x20, (byte) 0xe4, (byte) 0x05, (byte) 0x0b, (byte) 0x57, (byte) 0x15, (byte) 0xdc,
		(byte) 0x83, (byte) 0xf4, (byte) 0xa9, (byte) 0x21, (byte) 0xd3, (byte) 0x6c, (byte) 0xe9, (byte) 0xce,
		(byte) 0x47, (byte) 0xd0, (byte) 0xd1, (byte) 0x3c, (byte) 0x5d, (byte) 0x85, (byte) 0xf2, (byte) 0xb0,
		(byte) 0xff, (byte) 0x83, (byte) 0x18, (byte) 0xd2, (byte) 0x87, (byte) 0x7e, (byte) 0xec, (byte) 0x2f,
		(byte) 0x63, (byte) 0xb9, (byte) 0x31, (byte) 0xbd, (byte) 0x47, (byte) 0x41, (byte) 0x7a, (byte) 0x81,
		(byte) 0xa5, (byte) 0x38, (byte) 0x32, (byte) 0x7a, (byte) 0xf9, (byte) 0x27, (byte) 0xda, (byte) 0x3e};

        // Section 9.2 Notes #1
        // See ftp://ftp.rsasecurity.com/pub/pkcs/pkcs-1/pkcs-1v2-1.asn
        // See ftp://ftp.rsasecurity.com/pub/pkcs/pkcs-1/pkcs-1v1_5.asn
        // See ftp://ftp.rsasecurity.com/pub/pkcs/pkcs-1/pkcs-1v2-1.vsd (Oid Tree)
        // See http://oid-info.com/get/1.2.840.113549
        private static byte[] MD2_OID = new byte[] {
            0x30, 0x20,	// SEQUENCE + LENGTH
            0x30, 0x0C,	// SEQUENCE + LENGTH
            0x06, 0x08,	// OBJECT IDENTIFIER + LENGTH -- See Note #1
            0x2A, 0x86,	// OID -- See Note #1
            0x48, 0x86,	// OID -- See Note #1
            0xF7, 0x0D,	// OID -- See Note #1
            0x02, 0x02, // OID -- See Note #1
            0x05, 0x00,	// NULL + LENGTH
            0x04, 0x10	// OCTET STRING + LENGTH
        };

        private static byte[] MD5_OID = new byte[] {
            0x30, 0x20, // SEQUENCE + LENGTH
            0x30, 0x0C, // SEQUENCE + LENGTH
            0x06, 0x08, // OBJECT IDENTIFIER + LENGTH
            0x2A, 0x86,	// OID -- See Note #1
            0x48, 0x86,	// OID -- See Note #1
            0xF7, 0x0D,	// OID -- See Note #1
            0x02, 0x05,	// OID -- See Note #1
            0x05, 0x00, // NULL + LENGTH
            0x04, 0x10  // OCTET STRING
        };

        // X.509 Section B.1 Part IV
        private static byte[] SHA1_OID = new byte[] {
            0x30, 0x21, // SEQUENCE + LENGTH
            0x30, 0x09, // SEQUENCE + LENGTH
            0x06, 0x05, // OBJECT IDENTIFIER + LENGTH
            0x2B, 0x0E, 0x03, 0x02, 0x1A,
            0x05, 0x00, // NULL + LENGTH
            0x04, 0x14  // OCTET STRING
        };

        private static byte[] SHA256_OID = new byte[] {
            0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01,
            0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20
        };

        // PKCS #1 v2.0 defines a new identifier for SHA-384/512 See ftp://ftp.rsasecurity.com/pub/pkcs/pkcs-1/pkcs-1v2-1.vsd (Oid Tree)
        // SHA-384 : 2	16	840	1	101	3	4	2	2
        // SHA-512 : 2	16	840	1	101	3	4	2	3
        private static byte[] SHA384_OID = new byte[] {
            0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01,
            0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30
        };

        private static byte[] SHA512_OID = new byte[] {
            0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01,
            0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40
        };

        private static byte[] SHA224_OID = new byte[] {
            0x30, 0x2D, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01,
            0x65, 0x03, 0x04, 0x02, 0x04, 0x05, 0x00, 0x04, 0x1C
        };

        private static byte[] RIPEMD160_OID = new byte[] {
            0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2B, 0x24, 0x03, 0x02,
            0x01, 0x05, 0x00, 0x04, 0x14
        };

        // marker for MD5SHA1, whose last byte is the combined hash length
        private static byte[] MD5SHA1_OID = new byte[] { 0x24 };

        // in this case the OID is not included
        private static byte[] RAW_OID = new byte[0];

        /// <summary>
        /// This message is shared by the v1.5 decoding checks in UnpadPkcs1.
        /// </summary>
        private static string INVALID_CIPHER_TEXT = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";

        /// <summary>
        /// The constructor sets this field, and only ImportKeyParameters reads it.
        /// </summary>
        private bool m_fOAEP;
        /// <summary>
        /// RSA modulus.
        /// </summary>
        private BigIntegerValue m_modulus;
        /// <summary>
        /// RSA exponent.
        /// </summary>
        private BigIntegerValue m_exponent;
        /// <summary>
        /// RSA private key.
        /// </summary>
        private BigIntegerValue m_privateExponent;
        /// <summary>
        /// One prime factor of the modulus.
        /// </summary>
        private BigIntegerValue m_p;
        /// <summary>
        /// Prime factor complementary to 'p'.
        /// </summary>
        private BigIntegerValue m_q;
        /// <summary>
        /// d mod (p-1)
        /// </summary>
        private BigIntegerValue m_dp;
        /// <summary>
        /// d mod (q-1)
        /// </summary>
        private BigIntegerValue m_dq;
        /// <summary>
        /// (inverse of q) mod p.
        /// </summary>
        private BigIntegerValue m_inverseQ;

        /// <summary>Calculates the hash of the specified data and then signs the hash value with the private key and hash algorithm.</summary>
        public byte[] SignData(byte[] rgbData, object halg)
        {
            // The prefix comes from the runtime type of the resolved hash object, not from halg as
            // given.
            HashAlgorithm hashAlgorithm = GetHashAlgorithm(halg);
            return SignPKCS1(hashAlgorithm.ComputeHash(rgbData), GetOID(hashAlgorithm));
        }

        public byte[] SignBytesSegment(byte[] buffer, int offset, int count, object halg)
        {
            // This is the v1.5 path; the empty MGF1 name and salt length 0 are unused there.
            return SignSegmentCore(buffer, offset, count, halg, false, "", 0);
        }

        public byte[] SignSegmentPss(byte[] buffer, int offset, int count, object halg, bool fOAEP, string mgf1HashAlg)
        {
            // The caller chooses PSS or v1.5. A salt length of -1 means a salt as long as the
            // hash.
            return SignSegmentCore(buffer, offset, count, halg, fOAEP, mgf1HashAlg, -1);
        }

        public byte[] SignSegmentCore(byte[] buffer, int offset, int count, object halg, bool fOAEP, string mgf1HashAlg, int maskLength)
        {
            HashAlgorithm hashAlgorithm = GetHashAlgorithm(halg);
            if (fOAEP)
            {
                // The PSS path passes halg on again. A HashAlgorithm instance is the same object
                // that just hashed the data and is reused for H, while a name creates a new hash
                // object.
                return signOaep(hashAlgorithm.ComputeHash(buffer, offset, count), halg, mgf1HashAlg, maskLength);
            }
            else
                return SignPKCS1(hashAlgorithm.ComputeHash(buffer, offset, count), GetOID(hashAlgorithm));
        }


        public byte[] SignStream(Stream stream, object halg)
        {
            HashAlgorithm hashAlgorithm = GetHashAlgorithm(halg);
            try
            {
                // An IOException raised while the stream is hashed is rethrown as
                // CryptoException2.
                return SignPKCS1(hashAlgorithm.ComputeHash(stream), GetOID(hashAlgorithm));
            }
            catch (IOException)
            {
                throw new CryptoException2("Cannot read from input stream.");
            }
        }

        // StringAlgorithmName should be one of the following: "SHA1", "SHA224", "SHA256", "SHA384", "SHA512", "MD5", "MD2", "RIPEMD160" or "MD5SHA1"
        public byte[] SignWithHashName(byte[] rgbHash, string strOidHashAlgorithm)
        {
            // rgbHash is already a digest; the name only chooses the DigestInfo prefix. A null
            // name gets the SHA-1 prefix.
            return SignPKCS1(rgbHash, GetOID(strOidHashAlgorithm));
        }

        public byte[] SignWithOptions(byte[] hash, string input, bool fOaep, string mgf1HashAlg, int maskLength)
        {
            if (fOaep)
            {
                // On the PSS path the name string serves as halg, which GetHashAlgorithm turns
                // into a hash object through CryptoUtilities.CreateHashAlgorithm.
                return signOaep(hash, input, mgf1HashAlg, maskLength);
            }
            else
                return SignPKCS1(hash, GetOID(input));
        }

        // Signs a raw hash, so no OID is used
        public byte[] SignPrehashed(byte[] rgbHash, bool fOaep, string mgf1HashAlg, int maskLength)
        {
            // On the v1.5 path the empty RAW_OID means no prefix and no hash size check. A 20-byte
            // digest under a 128-byte key sits at 108..127, straight after the zero at 107.
            if (fOaep)
            {
                return signOaep(rgbHash, RAW_OID, mgf1HashAlg, maskLength);
            }
            else
                return SignPKCS1(rgbHash, RAW_OID);
        }

        public byte[] SignPrehashedPkcs1(byte[] input)
        {
            // This is a v1.5 signature with no prefix; the empty MGF1 name and salt length -1 are
            // unused on that path.
            return SignPrehashed(input, false, "", -1);
        }

        // From PKCS#1 v2.1 section 8.1.2 RSASSA-PSS signature verification
        private bool verifyOaepSignature(byte[] hash, object halg, string mgf1HashAlg, byte[] rgbSignature, int saltLength)
        {
            if (hash == null)
                throw new ArgumentNullException("rgbHash");
            if (rgbSignature == null)
                throw new ArgumentNullException("rgbSignature");
            if (mgf1HashAlg == null || mgf1HashAlg.Length == 0)
                throw new ArgumentNullException("mgf1HashAlg");
            if (m_modulus == null)
                throw new CryptoException2("RSA parameters not set.");

            // calculate the length of the key modulus, in bytes, rounded up to a whole number
            int keyLength = (m_modulus.BitLength() + 7) / 8;

            // check the length of the signature is equal to the length of the modulus
            if (rgbSignature.Length != keyLength)
                throw new CryptoException2("Invalid signature.");

            // A signature must be exactly keyLength bytes. The public operation recovers EM, which
            // is then padded back to keyLength before the PSS check.
            byte[] decryptedSignature = EncryptKeyData(rgbSignature);

            // emBits = modBits - 1
            return verifyEmsaPss(hash, correctLength(decryptedSignature, keyLength), halg, mgf1HashAlg, m_modulus.BitLength() - 1, saltLength);
        }

        // From PKCS#1 v2.1 section 9.1.2 EMSA-PSS verification operation
        private bool verifyEmsaPss(byte[] mHash, byte[] em, object halg, string mgf1HashAlg, int emBits, int saltLength)
        {
            HashAlgorithm hashAlgorithm = GetHashAlgorithm(halg);
            // hLen comes from the supplied digest, which must match what encodeEmsaPss used when
            // signing.
            int hLen = mHash.Length;
            int emLen = (emBits + 7) / 8;
            if (saltLength < 0)
                saltLength = CryptoUtilities.GetHashSize(hashAlgorithm) / 8;
            // Too small an EM for the hash and salt, or a last byte other than 0xBC, gives false
            // rather than an exception.
            if (emLen < mHash.Length + saltLength + 2)
                return false;
            if (em[em.Length - 1] != 0xBC)
                return false;

            int topBits = (m_modulus.BitLength() - 1) & 7;
            // The bits above emBits in em[0] must be zero. For a 1024-bit key topBits is 7, so
            // 0xFF << 7 tests only the top bit.
            if ((em[0] & (0xFF << topBits)) != 0)
                return false;

            // maskedDB is the first dbLen bytes and H the next hLen bytes, the reverse of the
            // layout built in encodeEmsaPss.
            int dbLen = emLen - hLen - 1;
            byte[] maskedDB = new byte[dbLen];
            byte[] h = new byte[hLen];
            Array.Copy(em, 0, maskedDB, 0, maskedDB.Length);
            Array.Copy(em, maskedDB.Length, h, 0, hLen);

            HashCounterDeriver gen = new HashCounterDeriver();
            try
            {
                gen.SetHashName(mgf1HashAlg);
            }
            catch (Exception e)
            {
                throw new CryptoException2(e.Message);
            }
            // The mask is rebuilt from H taken out of the signature and must use the same MGF1
            // hash name as the signer.
            byte[] dbMask = gen.Transform(h, dbLen);

            byte[] db = new byte[dbLen];
            for (int i = 0; i < dbLen; i++)
            {
                db[i] = (byte)(maskedDB[i] ^ dbMask[i]);
            }
            // The same top bits are cleared as in encodeEmsaPss, so any bits the signer masked do
            // not affect the zero scan.
            if (topBits > 0)
                db[0] &= (byte)(0xFF >> (8 - topBits));

            // DB = PS || 01 || salt
            int pos = 0;
            // The scan skips zero bytes but never goes past dbLen - 1. The byte it stops on must
            // be 0x01.
            for (; db[pos] == 0 && pos < dbLen - 1; pos++)
            {
            }
            if (db[pos++] != 0x01)
                return false;
            // With a positive salt length, exactly that many bytes must follow the 0x01. With
            // length zero the salt is empty.
            if (saltLength > 0 && dbLen - pos != saltLength)
                return false;

            byte[] salt = new byte[saltLength];
            Array.Copy(db, dbLen - saltLength, salt, 0, saltLength);

            // H' = Hash(00 00 00 00 00 00 00 00 || mHash || salt)
            byte[] padding = new byte[8];
            byte[] hPrime = new byte[hLen];
            // Initialize resets the hash object, which may hold state from the ComputeHash in
            // VerifyDataCore when an instance was passed in.
            hashAlgorithm.Initialize();
            hashAlgorithm.TransformBlock(padding, 0, padding.Length, hPrime, 0);
            hashAlgorithm.TransformBlock(mHash, 0, mHash.Length, hPrime, 0);
            hashAlgorithm.TransformFinalBlock(salt, 0, salt.Length);
            hPrime = hashAlgorithm.Hash;

            // The rebuilt H' is compared with H one byte at a time, and false comes back at the
            // first difference.
            for (pos = 0; pos < h.Length; pos++)
            {
                if (h[pos] != hPrime[pos])
                    return false;
            }
            return true;
        }

        // From PKCS#1 v1.5 signature verification
        private bool verifyPkcs1Signature(byte[] rgbHash, byte[] rgbOID, byte[] rgbSignature, bool checkOid)
        {
            if (rgbHash == null)
                throw new ArgumentNullException("rgbHash");
            if (rgbSignature == null)
                throw new ArgumentNullException("rgbSignature");
            // As in SignPKCS1, the last byte of the prefix must equal the digest length.
            if (rgbHash.Length != rgbOID[rgbOID.Length - 1])
                throw new CryptoException2("Invalid hash size.");
            if (m_modulus == null)
                throw new CryptoException2("RSA parameters not set.");

            int keyLength = (m_modulus.BitLength() + 7) / 8;
            if (keyLength < (rgbOID.Length + rgbHash.Length + 11))
                throw new CryptoException2("RSA key too short to decrypt message.");

            // The public operation recovers the padded block, and correctLength restores any
            // leading zero bytes that were dropped.
            byte[] decryptedSignature = EncryptKeyData(rgbSignature);
            decryptedSignature = correctLength(decryptedSignature, keyLength);

            if (decryptedSignature[0] != 0x00 || decryptedSignature[1] != 0x01)
                return false;

            // pos is the index of the zero separator. With SHA-1 and a 128-byte key it is 128 - 15
            // - 20 - 1 = 92, so 0xFF is required at 2..91.
            int pos = keyLength - rgbOID.Length - rgbHash.Length - 1;
            for (int i = 2; i < pos; i++)
            {
                if (decryptedSignature[i] != 0xFF)
                    return false;
            }

            // When checkOid is set and the prefix is not MD5SHA1, the separator must be zero and
            // the prefix bytes must match from pos onward. pos itself is not moved by the loop.
            if (checkOid && rgbOID != MD5SHA1_OID)
            {
                if (decryptedSignature[pos++] != 0x00)
                    return false;
                for (int i = 0; i < rgbOID.Length; i++)
                {
                    if (rgbOID[i] != decryptedSignature[pos + i])
                        return false;
                }
            }
            else
            {
                // Otherwise pos just moves past the separator index.
                pos++;
            }

            // This moves past the prefix. For MD5SHA1 the one-byte marker takes pos to keyLength -
            // 36, where SignPKCS1 placed the 36-byte hash.
            pos += rgbOID.Length;
            for (int i = 0; i < rgbHash.Length; i++, pos++)
            {
                if (decryptedSignature[pos] != rgbHash[i])
                    return false;
            }
            return true;
        }

        private static HashAlgorithm GetHashAlgorithm(object halg)
        {
            if (halg == null)
                throw new ArgumentNullException("halg");

            HashAlgorithm hashAlgorithm;
            // A name makes a new hash object on each call. A HashAlgorithm instance is returned as
            // it is, so its state is shared with the caller.
            if (halg is string)
                hashAlgorithm = CryptoUtilities.CreateHashAlgorithm((string)halg);
            else if (halg is HashAlgorithm)
                hashAlgorithm = (HashAlgorithm)halg;
            else
                throw new ArgumentException("RSA requires a hash.");
            return hashAlgorithm;
        }

        private static byte[] GetOID(HashAlgorithm hash)
        {
            // The is-tests also match subclasses, so the order of these checks matters and the
            // first match wins. A type that matches none of them throws.
            if (hash is BlockHashWrapper)
                return MD5_OID;
            if (hash is Md2Algorithm)
                return MD2_OID;
            if (hash is Sha1Hasher)
                return SHA1_OID;
            if (hash is Sha224Hasher)
                return SHA224_OID;
            if (hash is Sha256Base)
                return SHA256_OID;
            if (hash is Sha384Hasher)
                return SHA384_OID;
            if (hash is Sha512Base)
                return SHA512_OID;
            if (hash is Md5Sha1Algorithm)
                return MD5SHA1_OID;
            if (hash is LegacyHashWrapper)
                return RIPEMD160_OID;
            throw new CryptoException2("Unsupported hash.");
        }

        private static byte[] GetOID(string hashAlgName)
        {
            string upper = hashAlgName;
            if (hashAlgName != null)
            {
                // Upper-casing with the invariant culture makes the match ignore case, so "sha256"
                // works. A null name gets the SHA-1 prefix.
                upper = hashAlgName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            }
            // This is easier than returning OIDs. Developers getting PKCS#1 messages need to understand these values
            if ((upper == null) || (upper.Equals("SHA1")))
                return SHA1_OID;
            else if (upper.Equals("MD5"))
                return MD5_OID;
            else if (upper.Equals("MD2"))
                return MD2_OID;
            else if (upper.Equals("SHA256"))
                return SHA256_OID;
            else if (upper.Equals("SHA384"))
                return SHA384_OID;
            else if (upper.Equals("SHA512"))
                return SHA512_OID;
            else if (upper.Equals("SHA224"))
                return SHA224_OID;
            else if (upper.Equals("RIPEMD160") || upper.Equals("RIPEMD-160"))
                return RIPEMD160_OID;
            else if (upper.Equals("MD5SHA1"))
                return MD5SHA1_OID;

            // An unknown name throws rather than falling back to a default prefix.
            throw new CryptoException2("Unsupported hash.");
        }

        /// <summary>Removes all key data.</summary>
        public void ClearKeys()
        {
            // After clearing, the export methods create a new key pair, while the padding and
            // signing methods throw "RSA parameters not set".
            m_modulus = null;
            m_exponent = null;
            m_privateExponent = null;
            m_p = null;
            m_q = null;
            m_inverseQ = null;
            m_dp = null;
            m_dq = null;
        }

        /// <summary>Creates a key pair whose first prime is taken from a fixed range.</summary>
        private void createKeyPair()
        {
            // The public exponent is fixed for generated keys.
            m_exponent = new BigIntegerValue("65537");
            PlaceholderDigest random = new PlaceholderDigest();
            BigIntegerValue two = BigIntegerValue.ValueOf(2L);
            BigIntegerValue lower = BigIntegerValue.ValueOf(182L).ShiftLeft(KeySizeValue / 2 - 8);
            BigIntegerValue upper = two.Pow(KeySizeValue / 2).Subtract(BigIntegerValue.One);
            // The first factor comes from CryptoUtilities.ModularSqrt between lower = 182 *
            // 2^(KeySizeValue/2 - 8) and upper = 2^(KeySizeValue/2) - 1. For 1024 bits those
            // bounds are 182 * 2^504 and 2^512 - 1.
            m_p = CryptoUtilities.ModularSqrt(lower, upper, BigIntegerValue.Zero, BigIntegerValue.One, random);
            BigIntegerValue pMinus1, qMinus1, phi;
            while (true)
            {
                m_q = new BigIntegerValue(KeySizeValue / 2, 100, random);
                // The swap keeps m_p the larger factor, so inverseQ = q^-1 mod p is taken modulo
                // the larger prime.
                if (m_p.CompareTo(m_q) < 0)
                {
                    BigIntegerValue swap = m_p;
                    m_p = m_q;
                    m_q = swap;
                }
                m_modulus = m_p.Multiply(m_q);
                // A pair is kept only when the modulus has exactly KeySizeValue bits and gcd(e,
                // phi) = 1, which is needed for the inverses below to exist.
                if (m_modulus.BitLength() == KeySizeValue)
                {
                    pMinus1 = m_p.Subtract(BigIntegerValue.One);
                    qMinus1 = m_q.Subtract(BigIntegerValue.One);
                    phi = pMinus1.Multiply(qMinus1);
                    if (m_exponent.Gcd(phi).Equals(BigIntegerValue.One))
                        break;
                }
            }
            // d = e^-1 mod phi. dp and dq are the inverses of e modulo p-1 and q-1, which equal d
            // mod (p-1) and d mod (q-1).
            m_privateExponent = m_exponent.ModInverse(phi);
            m_dp = m_exponent.ModInverse(pMinus1);
            m_dq = m_exponent.ModInverse(qMinus1);
            m_inverseQ = m_q.ModInverse(m_p);
        }

        /// <summary>Generates a new random key pair.</summary>
        private void generateKeyPair()
        {
            m_exponent = new BigIntegerValue("65537");
            PlaceholderDigest random = new PlaceholderDigest();
            while (true)
            {
                // Both factors are drawn anew on every pass of the loop.
                m_p = new BigIntegerValue(KeySizeValue / 2, 100, random);
                m_q = new BigIntegerValue(KeySizeValue / 2, 100, random);
                BigIntegerValue pMinus1, qMinus1, phi;
                if (m_p.CompareTo(m_q) < 0)
                {
                    BigIntegerValue swap = m_p;
                    m_p = m_q;
                    m_q = swap;
                }
                m_modulus = m_p.Multiply(m_q);
                if (m_modulus.BitLength() == KeySizeValue)
                {
                    pMinus1 = m_p.Subtract(BigIntegerValue.One);
                    qMinus1 = m_q.Subtract(BigIntegerValue.One);
                    phi = pMinus1.Multiply(qMinus1);
                    if (m_exponent.Gcd(phi).Equals(BigIntegerValue.One))
                    {
                        m_privateExponent = m_exponent.ModInverse(phi);
                        m_dp = m_exponent.ModInverse(pMinus1);
                        m_dq = m_exponent.ModInverse(qMinus1);
                        m_inverseQ = m_q.ModInverse(m_p);
                        // There is one more condition beyond those in createKeyPair: d must fill
                        // KeySizeValue / 8 bytes. For 1024 bits its bit length must be at least
                        // 1017, or the loop draws again.
                        if ((m_privateExponent.BitLength() + 7) / 8 == KeySizeValue / 8)
                            break;
                    }
                }
            }
        }

        public override string KeyExchangeAlgorithmName
        {
            // This name is fixed and does not depend on the key or the hash used.
            get { return "RSA-PKCS1-KeyEx"; }
        }

        public override string SignatureAlgorithmUri
        {
            // This URI is fixed whatever hash is later chosen for signing.
            get { return "http://www.w3.org/2000/09/xmldsig#rsa-sha1"; }
        }

        /// <summary>Finalizes the RSA provider.</summary>
        ~RsaProvider()
        {
            // The finalizer calls Dispose(false), whose body is empty.
            Dispose(false);
        }

        /// <summary>Releases the resources used by the RSA provider.</summary>
        protected override void Dispose(bool disposing)
        {
        }




        /// <summary>Determines whether the signature matches the one computed for the specified data with the specified hash algorithm.</summary>
        public bool VerifyData(byte[] rgbData, object halg, byte[] rgbSignature)
        {
            // This is v1.5 verification with the prefix checked; salt length 0 and the null MGF1
            // name are unused.
            return VerifyDataCore(rgbData, halg, rgbSignature, false, null, 0, true);
        }

        public bool VerifyDataWithOptions(byte[] rgbData, object halg, byte[] rgbSignature, bool fOaep, string mgf1HashAlg)
        {
            // A salt length of -1 makes a PSS check expect a salt as long as the hash.
            return VerifyDataCore(rgbData, halg, rgbSignature, fOaep, mgf1HashAlg, -1, true);
        }

        public bool VerifyDataWithSaltLength(byte[] rgbData, object halg, byte[] rgbSignature, bool fOaep, string mgf1HashAlg, int maskLength)
        {
            // The caller's salt length goes straight to verifyEmsaPss, where a negative value
            // means the hash length.
            return VerifyDataCore(rgbData, halg, rgbSignature, fOaep, mgf1HashAlg, maskLength, true);
        }

        public bool VerifyDataCore(byte[] rgbData, object halg, byte[] rgbSignature, bool fOaep, string mgf1HashAlg, int maskLength, bool checkOid)
        {
            // The digest is computed here with the resolved hash. PSS then resolves halg again
            // from the original argument.
            HashAlgorithm hashAlgorithm = GetHashAlgorithm(halg);
            if (fOaep)
                return verifyOaepSignature(hashAlgorithm.ComputeHash(rgbData), halg, mgf1HashAlg, rgbSignature, maskLength);
            else
                return verifyPkcs1Signature(hashAlgorithm.ComputeHash(rgbData), GetOID(hashAlgorithm), rgbSignature, checkOid);
        }

        public bool VerifyHashName(byte[] rgbHash, string strOidHashAlgorithm, byte[] rgbSignature)
        {
            // The name is also passed as the MGF1 hash, but with fOaep false only the prefix
            // lookup uses it.
            return VerifyHashWithOptions(rgbHash, strOidHashAlgorithm, rgbSignature, false, strOidHashAlgorithm, 0);
        }

        // StringAlgorithmName should be one of the following: "SHA1", "SHA224", "SHA256", "SHA384", "SHA512", "MD5", "MD2", "RIPEMD160" or "MD5SHA1"
        public bool VerifyHashWithOptions(byte[] rgbHash, string strOidHashAlgorithm, byte[] rgbSignature, bool fOaep, string mgf1HashAlg, int maskLength)
        {
            // This always checks the prefix bytes; VerifyHashCore lets a caller turn that off.
            return VerifyHashCore(rgbHash, strOidHashAlgorithm, rgbSignature, fOaep, mgf1HashAlg, maskLength, true);
        }

        public bool VerifyHashCore(byte[] rgbHash, string strOidHashAlgorithm, byte[] rgbSignature, bool fOaep, string mgf1HashAlg, int maskLength, bool checkOid)
        {
            // On the PSS path the name string serves as halg and is resolved to a hash object
            // inside verifyEmsaPss.
            if (fOaep)
                return verifyOaepSignature(rgbHash, strOidHashAlgorithm, mgf1HashAlg, rgbSignature, maskLength);
            else
                return verifyPkcs1Signature(rgbHash, GetOID(strOidHashAlgorithm), rgbSignature, checkOid);
        }
    }
}
