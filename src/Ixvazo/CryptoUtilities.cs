/*
 * Static helpers that connect the rest of the library to .NET's System.Security.Cryptography types
 * and to the library's own cipher, hash and key classes. Many calls resolve an algorithm name
 * through CryptoProvider and then configure or run the returned object. The provider is either the
 * default one from GetProvider or one picked by a kind number through CreateProvider. For signing,
 * verification and RSA encryption, the runtime type of the key object (RSAParameters,
 * DSAParameters or CertificateKey) chooses the algorithm. Platform CryptoServiceProvider instances
 * first get their parameter arrays resized to fixed lengths. Every random-fill helper passes
 * through ReplaceZeroBytes, so the bytes it returns contain no zeros.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ixvazo
{
  internal sealed class CryptoUtilities
  {
    internal const int KindOne = 1;

    internal const int KindTwo = 2;

    internal const int KindThree = 3;

    internal const int KindFour = 4;

    /// <summary>
    /// Only capture group 1, the bare algorithm token, is used by the factory methods. Key-size,
    /// "-ede" and mode suffixes may be matched, but they never reach the provider. For example,
    /// "aes256-cbc" gives "aes" and "3des-ede-cbc" gives "3des".
    /// </summary>
    private static PatternMatcher SymmetricAlgorithmPattern = new PatternMatcher(
      "((?:3|triple)?des|aes-gcm$|aes-ccm$|aes|rijndael|rc2|cast5|cast128|" +
      "(?:blow|two)fish|rc4|chacha20-poly1305|chacha20|idea|salsa20|arcfour|" +
      "(?:xx|x)?tea)" +
      "((?<=aes)128|192|256)?((?<=arcfour)[128|256])?" +
      "(?:(?<=(?:3|triple)des)-ede)?" +
      "(?:-(cbc|ecb))?", 4);

    /// <summary>
    /// Logical right shift: the value is reinterpreted as unsigned, so zeros fill from the left.
    /// For example, -16 (0xFFFFFFF0) shifted by 28 gives 15, where the signed &gt;&gt; operator
    /// would give -1.
    /// </summary>
    internal static int UnsignedShiftInt(int value, int shift)
    {
      return (int)((uint)value >> shift);
    }

    /// <summary>
    /// 64-bit form of the logical shift; for example, -1 shifted by 60 gives 15.
    /// </summary>
    internal static long UnsignedShiftLong(long value, int shift)
    {
      return (long)((ulong)value >> shift);
    }

    internal static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode)
    {
      algorithm.Mode = mode;
    }

    internal static CipherMode GetCipherMode(SymmetricAlgorithm algorithm)
    {
      return algorithm.Mode;
    }

    internal static void SetPaddingMode(SymmetricAlgorithm algorithm, PaddingMode padding)
    {
      algorithm.Padding = padding;
    }

    internal static PaddingMode GetPaddingMode(SymmetricAlgorithm algorithm)
    {
      return algorithm.Padding;
    }

    /// <summary>
    /// Library ciphers derived from SymmetricCipherBase get the IV through their own SetIV method.
    /// All other algorithms use the standard IV property.
    /// </summary>
    internal static void SetIV(SymmetricAlgorithm algorithm, byte[] iv)
    {
      if(algorithm is SymmetricCipherBase)
      {
        ((SymmetricCipherBase)algorithm).SetIV(iv);
      }
      else
      {
        algorithm.IV = iv;
      }
    }

    internal static byte[] GetIV(SymmetricAlgorithm algorithm)
    {
      return algorithm.IV;
    }

    internal static void SetKey(SymmetricAlgorithm algorithm, byte[] key)
    {
      // Library ciphers derived from SymmetricCipherBase take the key through SetKeyBytes instead of the
      // Key property.
      if(algorithm is SymmetricCipherBase)
      {
        ((SymmetricCipherBase)algorithm).SetKeyBytes(key);
      }
      else
      {
        algorithm.Key = key;
      }
    }

    internal static byte[] GetKey(SymmetricAlgorithm algorithm)
    {
      return algorithm.Key;
    }

    internal static void SetKeySize(SymmetricAlgorithm algorithm, int keySize)
    {
      algorithm.KeySize = keySize;
    }

    internal static int GetKeySize(SymmetricAlgorithm algorithm)
    {
      return algorithm.KeySize;
    }

    internal static int GetBlockSize(SymmetricAlgorithm algorithm)
    {
      return algorithm.BlockSize;
    }

    internal static int GetFeedbackSize(SymmetricAlgorithm algorithm)
    {
      return algorithm.FeedbackSize;
    }

    internal static void SetAsymmetricKeySize(AsymmetricAlgorithm algorithm, int keySize)
    {
      algorithm.KeySize = keySize;
    }

    internal static int GetAsymmetricKeySize(AsymmetricAlgorithm algorithm)
    {
      return algorithm.KeySize;
    }

    /// <summary>
    /// The first type test that matches decides how the key is imported. The boxed parameters must
    /// be the struct or class that this branch casts to; a mismatch throws InvalidCastException
    /// from the cast. An algorithm of none of these types raises CryptoException2.
    /// </summary>
    internal static void ImportAsymmetricKey(AsymmetricAlgorithm algorithm, object parameters)
    {
      if(algorithm is RSACryptoServiceProvider)
      {
        ((RSACryptoServiceProvider)algorithm).ImportParameters((RSAParameters)parameters);
      }
      else if(algorithm is DSACryptoServiceProvider)
      {
        ((DSACryptoServiceProvider)algorithm).ImportParameters((DSAParameters)parameters);
      }
      else if(algorithm is RsaProvider)
      {
        ((RsaProvider)algorithm).ImportKeyParameters((RSAParameters)parameters);
      }
      else if(algorithm is IDsaAlgorithm)
      {
        ((IDsaAlgorithm)algorithm).ImportParameters((DSAParameters)parameters);
      }
      else if(algorithm is ElGamalCipher)
      {
        ((ElGamalCipher)algorithm).ImportParameters((ElGamalParameters)parameters);
      }
      else if(algorithm is CngEcdsa)
      {
        ((CngEcdsa)algorithm).ImportParameters((CertificateKey)parameters);
      }
      else
      {
        throw new CryptoException2("Invalid asymmetric algorithm");
      }
    }

    /// <summary>
    /// Mirror of ImportAsymmetricKey: returns the boxed parameter object of the matching kind, and
    /// includes private fields only when includePrivate is true.
    /// </summary>
    internal static object ExportAsymmetricKey(AsymmetricAlgorithm algorithm, bool includePrivate)
    {
      if(algorithm is RSACryptoServiceProvider)
      {
        return ((RSACryptoServiceProvider)algorithm).ExportParameters(includePrivate);
      }
      else if(algorithm is DSACryptoServiceProvider)
      {
        return ((DSACryptoServiceProvider)algorithm).ExportParameters(includePrivate);
      }
      else if(algorithm is RsaProvider)
      {
        return ((RsaProvider)algorithm).ExportKeyParameters(includePrivate);
      }
      else if(algorithm is IDsaAlgorithm)
      {
        return ((IDsaAlgorithm)algorithm).ExportParameters(includePrivate);
      }
      else if(algorithm is ElGamalCipher)
      {
        return ((ElGamalCipher)algorithm).ExportParameters(includePrivate);
      }
      else if(algorithm is CngEcdsa)
      {
        return ((CngEcdsa)algorithm).ExportParameters(includePrivate);
      }
      else
      {
        throw new CryptoException2("Invalid asymmetric algorithm");
      }
    }

    internal static int GetOutputBlockSize(ICryptoTransform transform)
    {
      return transform.OutputBlockSize;
    }

    internal static int GetInputBlockSize(ICryptoTransform transform)
    {
      return transform.InputBlockSize;
    }

    internal static int GetHashSize(HashAlgorithm algorithm)
    {
      return algorithm.HashSize;
    }

    /// <summary>
    /// The size is in bits for a hash name matched by StringHelper.EqualsIgnoringCase; -1 means the
    /// name is not listed.
    /// </summary>
    internal static int GetHashSizeByName(string name)
    {
      // Only the SHA-2 names also accept a hyphenated spelling; "sha1" and "md5" must match
      // exactly, apart from case.
      if(StringHelper.EqualsIgnoreCase(name, "sha1")) return 160;
      if(StringHelper.EqualsIgnoreCase(name, "sha256") || StringHelper.EqualsIgnoreCase(name, "sha-256")) return 256;
      if(StringHelper.EqualsIgnoreCase(name, "sha224") || StringHelper.EqualsIgnoreCase(name, "sha-224")) return 224;
      if(StringHelper.EqualsIgnoreCase(name, "sha384") || StringHelper.EqualsIgnoreCase(name, "sha-384")) return 384;
      if(StringHelper.EqualsIgnoreCase(name, "sha512") || StringHelper.EqualsIgnoreCase(name, "sha-512")) return 512;
      if(StringHelper.EqualsIgnoreCase(name, "md5")) return 128;
      return -1;
    }

    internal static byte[] GetHashValue(HashAlgorithm algorithm)
    {
      return algorithm.Hash;
    }

    internal static void SetHmacKey(KeyedHashAlgorithm algorithm, byte[] key)
    {
      algorithm.Key = key;
    }

    internal static byte[] GetHmacKey(KeyedHashAlgorithm algorithm)
    {
      return algorithm.Key;
    }

    /// <summary>
    /// The argument is handed to CngEcdsa.SetCurveId unchanged. Any algorithm that is not a
    /// CngEcdsa fails the cast with InvalidCastException.
    /// </summary>
    internal static void SetCurveSize(AsymmetricAlgorithm algorithm, int curveId)
    {
      ((CngEcdsa)algorithm).SetCurveId(curveId);
    }

    internal static bool NamesEqualIgnoreCase(string first, string second)
    {
      // Ordinal, culture-independent comparison; two null strings compare equal.
      return string.Compare(first, second, StringComparison.OrdinalIgnoreCase) == 0;
    }

    internal static Type GetAesProviderType()
    {
      // Type.GetType with an assembly-qualified name returns null, rather than throwing, when that
      // assembly or type cannot be loaded. Callers must check the result.
      return Type.GetType(
        "System.Security.Cryptography.AesCryptoServiceProvider, System.Core, " +
        "Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
    }

    internal static SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
    {
      MatchResult match = SymmetricAlgorithmPattern.Match(name);
      if(match.HasMatch())
      {
        // Only the bare algorithm token from group 1 reaches the default provider. A name the
        // pattern does not match is rejected before any provider is consulted.
        return CryptoProvider.GetProvider().CreateSymmetricAlgorithm(match.GetGroup(1));
      }
      else
      {
        throw new CryptoException2("Symmetric algorithm \"" + name + "\" is not supported.");
      }
    }

    internal static SymmetricAlgorithm CreateSymmetricAlgorithmOfBits(string name, int kind)
    {
      MatchResult match = SymmetricAlgorithmPattern.Match(name);
      if(match.HasMatch())
      {
        // Same as CreateSymmetricAlgorithm, except the kind number chooses the provider through
        // CryptoProvider.CreateProvider instead of using the default provider.
        return CryptoProvider.CreateProvider(kind).CreateSymmetricAlgorithm(match.GetGroup(1));
      }
      else
      {
        throw new CryptoException2("Symmetric algorithm \"" + name + "\" is not supported.");
      }
    }

    internal static ICryptoTransform CreateCipherTransform(
      string      name,
      byte[]      key,
      byte[]      iv,
      CipherMode  mode,
      PaddingMode padding,
      int         feedbackSize,
      bool        encrypt)
    {
      // A new algorithm instance is created on every call, and the key is set before the IV. A
      // feedbackSize of zero or less keeps the algorithm's default feedback size. The mode and
      // padding are applied last, just before the encryptor or decryptor is created.
      SymmetricAlgorithm algorithm = CreateSymmetricAlgorithm(name);
      SetKey(algorithm, key);
      SetIV(algorithm, iv);
      if(feedbackSize > 0) algorithm.FeedbackSize = feedbackSize;
      SetCipherMode(algorithm, mode);
      SetPaddingMode(algorithm, padding);
      return encrypt ? algorithm.CreateEncryptor() : algorithm.CreateDecryptor();
    }

    internal static RandomNumberGenerator CreateRandomNumberGenerator()
    {
      // The provider is asked for "hash_drbg" when SecurityProvider.RngAlgorithm is 2, and for
      // "RNG" for every other value.
      return CryptoProvider.GetProvider().CreateRandomNumberGenerator(
        SecurityProvider.RngAlgorithm == 2 ? "hash_drbg" : "RNG");
    }

    internal static RandomNumberGenerator TryCreateRandomNumberGenerator()
    {
      RandomNumberGenerator generator = null;
      // Only CryptoException2 is swallowed, and then the method returns null; any other exception
      // propagates. Callers passing the result on must be ready for null.
      try { generator = CreateRandomNumberGenerator(); }
      catch(CryptoException2)
      {
        /* Ignore */
      }

      return generator;
    }

    internal static PlaceholderDigest CreateUnsupportedHash(string name)
    {
      // The name argument is ignored; every call returns a new PlaceholderDigest.
      return new PlaceholderDigest();
    }

    internal static HashAlgorithm CreateHashAlgorithm(string name)
    {
      return CryptoProvider.GetProvider().CreateHashAlgorithm(name);
    }

    internal static HashAlgorithm CreateHashAlgorithmOfSize(string name, int kind)
    {
      return CryptoProvider.CreateProvider(kind).CreateHashAlgorithm(name);
    }

    internal static HashAlgorithm CreateHashFromProvider(string name)
    {
      return CryptoProvider.GetProvider().CreateTlsHashAlgorithm(name);
    }

    internal static byte[] ComputeHashBytes(string name, byte[] data, int offset, int count)
    {
      // Creates a new hash object per call and hashes only data[offset .. offset + count).
      return CreateHashAlgorithm(name).ComputeHash(data, offset, count);
    }

    internal static byte[] ComputeHashOf(string name, byte[] data)
    {
      return ComputeHashBytes(name, data, 0, data.Length);
    }

    internal static KeyedHashAlgorithm CreateKeyedHashAlgorithm(string name)
    {
      return CryptoProvider.GetProvider().CreateKeyedHashAlgorithm(name);
    }

    internal static KeyedHashAlgorithm CreateKeyedHashAlgorithmOfKind(string name, bool alternate)
    {
      // The flag picks provider kind 2 when true and kind 1 when false. These are the values of
      // KindTwo and KindOne.
      return CryptoProvider.CreateProvider(alternate ? 2 : 1).CreateKeyedHashAlgorithm(name);
    }

    internal static byte[] ComputeHmac(string name, byte[] key, byte[] data)
    {
      return ComputeHmacRange(name, key, data, 0, data.Length);
    }

    internal static byte[] ComputeHmacRange(string name, byte[] key, byte[] data, int offset, int count)
    {
      // Each call builds a new keyed hash and sets its key before hashing, so no state carries
      // over between calls.
      KeyedHashAlgorithm hmac = CreateKeyedHashAlgorithm(name);
      SetHmacKey(hmac, key);
      return hmac.ComputeHash(data, offset, count);
    }

    internal static AsymmetricAlgorithm CreateAsymmetricAlgorithm(string name)
    {
      return CryptoProvider.GetProvider().CreateAsymmetricAlgorithm(name);
    }

    internal static byte[] GenerateRandomBytes(int count)
    {
      byte[] buffer = new byte[count];
      FillRandomRange(buffer, 0, count);
      return buffer;
    }

    internal static byte[] GenerateRandomBytesFrom(RandomNumberGenerator generator, int count)
    {
      byte[] buffer = new byte[count];
      FillRandomRangeFrom(generator, buffer, 0, count);
      return buffer;
    }

    internal static void FillRandomBytes(byte[] buffer)
    {
      FillRandomRange(buffer, 0, buffer.Length);
    }

    internal static void FillRandomBytesFrom(RandomNumberGenerator generator, byte[] buffer)
    {
      FillRandomRangeFrom(generator, buffer, 0, buffer.Length);
    }

    internal static void FillRandomRange(byte[] buffer, int offset, int count)
    {
      // Uses a newly created generator for each call rather than a shared one.
      FillRandomRangeFrom(TryCreateRandomNumberGenerator(), buffer, offset, count);
    }

    internal static void FillRandomRangeFrom(
      RandomNumberGenerator generator,
      byte[]                buffer,
      int                   offset,
      int                   count)
    {
      // The count is clipped so that the write never runs past the end of the buffer. For example,
      // a 10-byte buffer with offset 4 and count 10 gets 6 bytes. The bytes come from a temporary
      // array, and zeros are replaced there before the copy, so the target range never holds zero
      // bytes.
      count = Math.Min(count, buffer.Length - offset);
      byte[] random = new byte[count];
      generator.GetBytes(random);
      ReplaceZeroBytes(generator, random);
      Array.Copy(random, 0, buffer, offset, count);
    }

    /// <summary>
    /// Replaces every zero byte in the buffer with nonzero bytes drawn from the generator, keeping
    /// the other bytes in place. Each round asks for three spare bytes per remaining zero. If the
    /// spares run out before all zeros are filled, another round is drawn. The loop ends only when
    /// zeroCount reaches 0.
    /// </summary>
    internal static void ReplaceZeroBytes(RandomNumberGenerator generator, byte[] buffer)
    {
      int zeroCount = 0;
      for(int index = 0; index < buffer.Length; index++)
      {
        if(buffer[index] == 0) zeroCount++;
      }

      int position, extraPosition;
      position = 0;
      extraPosition = 0;
      while(zeroCount > 0)
      {
        byte[] extra = new byte[zeroCount * 3];
        generator.GetBytes(extra);
        extraPosition = 0;
        // The variable position is not reset between batches. Filled slots are
        // not scanned again, and the scan resumes at the zero that was still unfilled.
        for(; position < buffer.Length; position++)
        {
          if(buffer[position] == 0)
          {
            // Walks the spare bytes for the next nonzero one. The post-increment on the used index
            // means that a spare byte is never used twice. For example, buffer {5,0,7,0} with
            // spares {0,9,3,...} becomes {5,9,7,3}.
            for(; extraPosition < extra.Length; extraPosition++)
            {
              if(extra[extraPosition] != 0)
              {
                buffer[position] = extra[extraPosition++];
                zeroCount--;
                break;
              }
            }

            // A zero is left here only when the spares ran out. Leaving the scan then makes the
            // outer loop draw a new batch. Once zeroCount reaches 0, the rest of the buffer is
            // skipped.
            if(buffer[position] == 0 || zeroCount <= 0) break;
          }
        }
      }
    }

    internal static byte[] SignData(object key, byte[] data, string hashAlgorithm)
    {
      return SignDataInternal(key, data, hashAlgorithm, false);
    }

    internal static byte[] SignDataInternal(object key, byte[] data, string hashAlgorithm, bool usePss)
    {
      if(key is CertificateKey)
      {
        CertificateKey certificateKey = (CertificateKey)key;
        // An Edwards-curve key with an empty hash name is signed over the whole message with EdDSA
        // in non-CNG mode. It never reaches the prehash path below.
        if(certificateKey.IsEdwardsCurve() && StringHelper.IsEmpty(hashAlgorithm))
        {
          CngEcdsa edDsa = (CngEcdsa)CreateAsymmetricAlgorithm("EdDSA");
          edDsa.SetCngMode(false);
          edDsa.ImportParameters(certificateKey);
          return edDsa.SignDataSha256(data);
        }
      }

      // Other keys are hashed with the named algorithm first, and the digest is then signed. The
      // same name also serves as the MGF hash, and a salt length of -1 is passed on.
      byte[] hash = CreateHashAlgorithm(hashAlgorithm).ComputeHash(data);
      return SignDigestCore(key, hash, hashAlgorithm, usePss);
    }

    internal static byte[] SignDigest(object key, byte[] hash, string hashAlgorithm)
    {
      return SignDigestCore(key, hash, hashAlgorithm, false);
    }

    internal static byte[] SignDigestCore(object key, byte[] hash, string hashAlgorithm, bool usePss)
    {
      // Default options: the signing hash doubles as the MGF hash, the salt length is -1, no
      // alternate signature format is used, and useOptions is true.
      return SignWithKey(key, hash, hashAlgorithm, usePss, hashAlgorithm, -1, false, true);
    }

    internal static byte[] SignDigestAdvanced(
      object key,
      byte[] hash,
      string hashAlgorithm,
      bool   usePss,
      string mgfHashAlgorithm,
      int    saltLength,
      bool   useAlternateFormat)
    {
      return SignWithKey(key, hash, hashAlgorithm, usePss, mgfHashAlgorithm, saltLength, useAlternateFormat, true);
    }

    internal static byte[] SignWithKey(
      object key,
      byte[] hash,
      string hashAlgorithm,
      bool   usePss,
      string mgfHashAlgorithm,
      int    saltLength,
      bool   useAlternateFormat,
      bool   useOptions)
    {
      // The key's runtime type chooses the algorithm. On the platform CryptoServiceProvider paths,
      // only the hash and its name are used. usePss, the MGF hash, the salt length and the format
      // flag have effect only with the library's own RsaProvider, IDsaAlgorithm and CngEcdsa
      // objects.
      if(key is RSAParameters)
      {
        AsymmetricAlgorithm algorithm = CreateAsymmetricAlgorithm("RSA");
        if(algorithm is RSACryptoServiceProvider)
        {
          RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)algorithm;
          RSAParameters rsaParameters = (RSAParameters)key;
          // RSAParameters is a struct passed by ref here. Only the local copy is resized; the
          // caller's key is left unchanged.
          NormalizeRsaParameters(ref rsaParameters);
          rsaProvider.ImportParameters(rsaParameters);
          return rsaProvider.SignHash(hash, hashAlgorithm);
        }
        else
        {
          RsaProvider rsa = (RsaProvider)algorithm;
          rsa.ImportKeyParameters((RSAParameters)key);
          // Selects between the two RsaProvider signing calls. Both callers in this class pass
          // true, so SignWithOptions is the one they reach.
          return useOptions
            ? rsa.SignWithOptions(hash, hashAlgorithm, usePss, mgfHashAlgorithm, saltLength)
            : rsa.SignPrehashed(hash, usePss, mgfHashAlgorithm, saltLength);
        }
      }
      else if(key is DSAParameters)
      {
        AsymmetricAlgorithm algorithm = CreateAsymmetricAlgorithm("DSA");
        if(algorithm is DSACryptoServiceProvider)
        {
          DSACryptoServiceProvider dsaProvider = (DSACryptoServiceProvider)algorithm;
          DSAParameters dsaParameters = (DSAParameters)key;
          NormalizeDsaParameters(ref dsaParameters);
          dsaProvider.ImportParameters(dsaParameters);
          return dsaProvider.SignHash(hash, hashAlgorithm);
        }
        else
        {
          IDsaAlgorithm dsa = (IDsaAlgorithm)algorithm;
          dsa.ImportParameters((DSAParameters)key);
          // Format value 1 is set only on request; otherwise the IDsaAlgorithm keeps its default
          // signature format.
          if(useAlternateFormat) dsa.SetSignatureFormat(1);
          return dsa.CreateSignature(hash, hashAlgorithm);
        }
      }
      else if(key is CertificateKey)
      {
        CertificateKey certificateKey = (CertificateKey)key;
        CngEcdsa ecdsa;
        // Edwards-curve keys go through EdDSA and all others through ECDSA; both are created as
        // CngEcdsa instances.
        if(certificateKey.IsEdwardsCurve())
        {
          ecdsa = (CngEcdsa)CreateAsymmetricAlgorithm("EdDSA");
        }
        else
        {
          ecdsa = (CngEcdsa)CreateAsymmetricAlgorithm("ECDSA");
        }

        ecdsa.ImportParameters(certificateKey);
        if(useAlternateFormat) ecdsa.SetSignatureFormat(1);
        return ecdsa.SignHash(hash);
      }

      throw new CryptoException2(
        "Cannot use \"" + key.ToString() + "\" algorithm for data signing.");
    }

    internal static bool VerifyData(object key, byte[] signature, byte[] data, string hashAlgorithm)
    {
      return VerifyDataInternal(key, signature, data, hashAlgorithm, false);
    }

    internal static bool VerifyDataInternal(object key, byte[] signature, byte[] data, string hashAlgorithm, bool usePss)
    {
      try
      {
        if(key is CertificateKey)
        {
          CertificateKey certificateKey = (CertificateKey)key;
          // Mirrors SignDataInternal: an Edwards key with an empty hash name is verified over the
          // raw data, with no prehash.
          if(certificateKey.IsEdwardsCurve() && StringHelper.IsEmpty(hashAlgorithm))
          {
            CngEcdsa edDsa = (CngEcdsa)CreateAsymmetricAlgorithm("EdDSA");
            edDsa.SetCngMode(false);
            edDsa.ImportParameters(certificateKey);
            return edDsa.VerifyData(data, signature);
          }
        }

        byte[] hash = CreateHashAlgorithm(hashAlgorithm).ComputeHash(data);
        // A CryptoException2 anywhere in verification yields false. Other exceptions, such as a
        // failed cast, still propagate to the caller.
        return VerifyDigestAdvanced(key, signature, hash, hashAlgorithm, usePss, hashAlgorithm, -1);
      }
      catch(CryptoException2)
      {
        /* Fall through */
      }

      return false;
    }

    internal static bool VerifyDigest(object key, byte[] signature, byte[] hash, string hashAlgorithm)
    {
      return VerifyWithKey(key, signature, hash, hashAlgorithm, false, hashAlgorithm, -1, true);
    }

    internal static bool VerifyDigestAdvanced(
      object key,
      byte[] signature,
      byte[] hash,
      string hashAlgorithm,
      bool   usePss,
      string mgfHashAlgorithm,
      int    saltLength)
    {
      return VerifyWithKey(key, signature, hash, hashAlgorithm, usePss, mgfHashAlgorithm, saltLength, true);
    }

    internal static bool VerifyWithKey(
      object key,
      byte[] signature,
      byte[] hash,
      string hashAlgorithm,
      bool   usePss,
      string mgfHashAlgorithm,
      int    saltLength,
      bool   useOptions)
    {
      try
      {
        // Any key that is neither RSAParameters nor CertificateKey falls into the DSA branch. A
        // key of some other type fails the DSAParameters cast there, and the resulting
        // InvalidCastException is not caught below.
        if(key is RSAParameters)
        {
          AsymmetricAlgorithm algorithm = CreateAsymmetricAlgorithm("RSA");
          if(algorithm is RSACryptoServiceProvider)
          {
            RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)algorithm;
            RSAParameters rsaParameters = (RSAParameters)key;
            NormalizeRsaParameters(ref rsaParameters);
            rsaProvider.ImportParameters(rsaParameters);
            return rsaProvider.VerifyHash(hash, hashAlgorithm, signature);
          }
          else
          {
            RsaProvider rsa = (RsaProvider)algorithm;
            rsa.ImportKeyParameters((RSAParameters)key);
            // useOptions is passed through, so RsaProvider itself chooses between its
            // option-driven check and its plain prehashed check.
            return rsa.VerifyHashCore(hash, hashAlgorithm, signature, usePss, mgfHashAlgorithm, saltLength, useOptions);
          }
        }
        else if(key is CertificateKey)
        {
          CertificateKey certificateKey = (CertificateKey)key;
          CngEcdsa ecdsa = (CngEcdsa)CreateAsymmetricAlgorithm(certificateKey.IsEdwardsCurve() ? "EdDSA" : "ECDSA");
          ecdsa.ImportParameters(certificateKey);
          return ecdsa.VerifyHash(hash, signature);
        }
        else
        {
          AsymmetricAlgorithm algorithm = CreateAsymmetricAlgorithm("DSA");
          if(algorithm is DSACryptoServiceProvider)
          {
            DSACryptoServiceProvider dsaProvider = (DSACryptoServiceProvider)algorithm;
            DSAParameters dsaParameters = (DSAParameters)key;
            NormalizeDsaParameters(ref dsaParameters);
            dsaProvider.ImportParameters(dsaParameters);
            return dsaProvider.VerifyHash(hash, hashAlgorithm, signature);
          }
          else
          {
            IDsaAlgorithm dsa = (IDsaAlgorithm)algorithm;
            dsa.ImportParameters((DSAParameters)key);
            return dsa.VerifySignature(hash, hashAlgorithm, signature);
          }
        }
      }
      catch(CryptoException2)
      {
        /* Ignore */
      }

      return false;
    }

    internal static byte[] EncryptWithKey(object key, byte[] data, bool useOaep)
    {
      return EncryptWithKeyAdvanced(key, data, useOaep, null, null, null);
    }

    internal static byte[] EncryptWithKeyAdvanced(
      object key, byte[] data, bool useOaep, byte[] label, object options, string hashAlgorithm)
    {
      // Only RSA keys can encrypt. A DSA key changes just the name shown in the error, and any
      // other key type is reported as "UNKNOWN".
      string algorithmName = "UNKNOWN";
      if(key is RSAParameters)
      {
        algorithmName = "RSA";
        AsymmetricAlgorithm algorithm = CreateAsymmetricAlgorithm(algorithmName);
        if(algorithm is RSACryptoServiceProvider)
        {
          RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)algorithm;
          RSAParameters rsaParameters = (RSAParameters)key;
          NormalizeRsaParameters(ref rsaParameters);
          rsaProvider.ImportParameters(rsaParameters);
          return rsaProvider.Encrypt(data, useOaep);
        }
        else
        {
          RsaProvider rsa = (RsaProvider)algorithm;
          rsa.ImportKeyParameters((RSAParameters)key);
          // The label, options and hash name reach only the library RsaProvider. On the platform
          // path, useOaep alone chooses the padding.
          return rsa.EncryptWithOaepParameters(data, useOaep, label, options, hashAlgorithm);
        }
      }
      else if(key is DSAParameters)
      {
        algorithmName = "DSA";
      }

      throw new CryptoException2(
        "Algorithm \"" + algorithmName + "\" cannot be used to for public-key data " +
        "encryption.");
    }

    internal static byte[] DecryptWithKey(object key, byte[] data, bool useOaep)
    {
      return DecryptWithKeyAdvanced(key, data, useOaep, null, null, null);
    }

    internal static byte[] DecryptWithKeyAdvanced(
      object key, byte[] data, bool useOaep, byte[] label, object options, string hashAlgorithm)
    {
      // Same dispatch as EncryptWithKeyAdvanced: only RSA keys decrypt, and other key types end in
      // CryptoException2.
      string algorithmName = "UNKNOWN";
      if(key is RSAParameters)
      {
        algorithmName = "RSA";
        AsymmetricAlgorithm algorithm = CreateAsymmetricAlgorithm(algorithmName);
        if(algorithm is RSACryptoServiceProvider)
        {
          RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)algorithm;
          RSAParameters rsaParameters = (RSAParameters)key;
          NormalizeRsaParameters(ref rsaParameters);
          rsaProvider.ImportParameters(rsaParameters);
          return rsaProvider.Decrypt(data, useOaep);
        }
        else
        {
          RsaProvider rsa = (RsaProvider)algorithm;
          rsa.ImportKeyParameters((RSAParameters)key);
          return rsa.DecryptWithOaepParameters(data, useOaep, label, options, hashAlgorithm);
        }
      }
      else if(key is DSAParameters)
      {
        algorithmName = "DSA";
      }

      throw new CryptoException2(
        "Algorithm \"" + algorithmName + "\" cannot be used to for public-key data " +
        "decryption.");
    }

    internal static byte[] DeriveKeyFromHex(
      int iterations, string prfName, string password, byte[] salt, int keyLength)
    {
      // The password string becomes bytes through StringHelper.ToByteArray before the shared
      // PBKDF2 routine runs.
      return DeriveKeyCore(iterations, prfName, StringHelper.ToByteArray(password), salt, keyLength);
    }

    internal static byte[] DeriveKeyBytes(
      int iterations, string prfName, byte[] password, byte[] salt, int keyLength)
    {
      return DeriveKeyCore(iterations, prfName, password, salt, keyLength);
    }

    internal static byte[] DeriveKeyCore(
      int iterations, string prfName, byte[] password, byte[] salt, int keyLength)
    {
      Pbkdf2KeyDerivation derivation = new Pbkdf2KeyDerivation();
      derivation.SetPrfName(prfName);
      // keyLength is in bytes and is handed on in bits. For example, 32 becomes 256.
      derivation.SetKeyLength(keyLength * 8);
      derivation.SetPassword(password);
      derivation.SetIterationCount(iterations);
      derivation.SetSalt(salt);
      return derivation.DeriveKey();
    }

    internal static byte[] ComputeSharedSecret(CertificateKey privateKey, CertificateKey publicKey)
    {
      // Both keys must be on the same curve. The public key is read without a null check, so only
      // the private key is tested for null.
      if(privateKey == null)
      {
        throw new CryptoException2("Private key is missing. Should not happen.");
      }
      else if(privateKey.curveId != publicKey.curveId)
      {
        throw new CryptoException2("Not on the same curve. Should not happen.");
      }
      else if(SecurityProvider.FipsCompliantEnabled)
      {
        CngEcdsa ecdh = new CngEcdsa();
        ecdh.SetCngMode(true);
        ecdh.ImportParameters(privateKey);
        return ecdh.DeriveSharedSecret(publicKey, 99, null, null, null);
      }

      // Weierstrass curves supply the private scalar, and other curve kinds supply the raw private
      // key bytes.
      return CngEcdsa.ComputeSharedSecret(privateKey.IsWeierstrassCurve() ? privateKey.privateScalar : privateKey.rawPrivateKey, publicKey, false);
    }

    internal static object CreateEcdhKey(int curveId)
    {
      // The curve ID is set in non-CNG mode, and then the key pair is exported with its private
      // part. The result is the parameters object, not the algorithm instance.
      CngEcdsa ecdh = (CngEcdsa)CreateAsymmetricAlgorithm("ecdh");
      ecdh.SetCngMode(false);
      ecdh.SetCurveId(curveId);
      return ecdh.ExportParameters(true);
    }

    internal static byte[] GetTrimmedBytes(BigIntegerValue value)
    {
      return TrimLeadingZero(value.ToByteArray());
    }

    internal static byte[] TrimLeadingZero(byte[] bytes)
    {
      // Drops at most one leading zero byte; {0,0,5} becomes {0,5}. An empty array fails on the
      // index.
      if(bytes[0] == 0)
      {
        byte[] trimmed = new byte[bytes.Length - 1];
        Array.Copy(bytes, 1, trimmed, 0, trimmed.Length);
        bytes = trimmed;
      }

      return bytes;
    }

    internal static byte[] GetPaddedBytes(BigIntegerValue value)
    {
      return AddLeadingZero(value.ToByteArray());
    }

    internal static byte[] AddLeadingZero(byte[] bytes)
    {
      // Adds a zero byte when the first byte has its high bit set, so that byte reads as
      // non-negative. For example, {0x80,0x01} becomes {0x00,0x80,0x01}.
      if(bytes[0] > 0x7F)
      {
        byte[] padded = new byte[bytes.Length + 1];
        Array.Copy(bytes, 0, padded, 1, bytes.Length);
        padded[0] = 0;
        bytes = padded;
      }

      return bytes;
    }

    internal static void NormalizeDsaParameters(ref DSAParameters parameters)
    {
      // Rounds the bit length of P to a multiple of 64, allowing one extra sign byte. For example,
      // P of 128 bytes gives (1024 + 8) / 64 * 64 = 1024, and P of 129 bytes gives (1032 + 8) / 64
      // * 64 = 1024 as well. Y, G and P are then fitted to 128 bytes.
      int keyBits = (((parameters.P.Length * 8) + 8) / 64) * 64;
      parameters.Y = PadToLength(keyBits / 8, parameters.Y);
      parameters.G = PadToLength(keyBits / 8, parameters.G);
      parameters.P = PadToLength(keyBits / 8, parameters.P);

      int subgroupBits;
      // The length of Q and X follows from the key size. Below 2048 bits it is 160 bits. From 2048
      // up to 3071 bits it is 256 bits when Q already has 31 to 33 bytes, and 224 bits otherwise.
      // At 3072 bits and above it is 256 bits.
      if(keyBits < 2048)
      {
        subgroupBits = 160;
      }
      else if(keyBits < 3072)
      {
        if(parameters.Q.Length <= 33 && parameters.Q.Length >= 31)
        {
          subgroupBits = 256;
        }
        else
        {
          subgroupBits = 224;
        }
      }
      else
      {
        subgroupBits = 256;
      }

      parameters.Q = PadToLength(subgroupBits / 8, parameters.Q);
      parameters.X = PadToLength(subgroupBits / 8, parameters.X);
    }

    internal static void NormalizeRsaParameters(ref RSAParameters parameters)
    {
      if(parameters.Modulus == null) return;
      // Rounds the byte length of the modulus to the nearest multiple of 8, where a remainder of 4
      // or more rounds up. So 127, 129 and 131 bytes give 128 bytes (1024 bits), and 132 bytes
      // gives 136. Modulus and D are fitted to the full length, and the CRT components to half of
      // it. Exponent is left as it is.
      int keyBits = (parameters.Modulus.Length - parameters.Modulus.Length % 8 +
        (parameters.Modulus.Length % 8 < 4 ? 0 : 8)) * 8;
      parameters.Modulus = PadToLength(keyBits / 8, parameters.Modulus);
      parameters.D = PadToLength(keyBits / 8, parameters.D);
      parameters.P = PadToLength(keyBits / 16, parameters.P);
      parameters.Q = PadToLength(keyBits / 16, parameters.Q);
      parameters.DQ = PadToLength(keyBits / 16, parameters.DQ);
      parameters.InverseQ = PadToLength(keyBits / 16, parameters.InverseQ);
      parameters.DP = PadToLength(keyBits / 16, parameters.DP);
    }

    internal static byte[] PadToLength(int length, byte[] bytes)
    {
      // A null component stays null, so partial public-only parameters pass through. A shorter
      // array is left-padded with zeros; a longer one loses bytes from the front. For example,
      // length 4 turns {1,2} into {0,0,1,2}, and turns {9,1,2,3,4} into {1,2,3,4}.
      if(bytes == null) return null;
      int difference = length - bytes.Length;
      if(difference != 0)
      {
        byte[] result = new byte[bytes.Length + difference];
        if(difference > 0)
        {
          Array.Copy(bytes, 0, result, difference, bytes.Length);
        }
        else
        {
          Array.Copy(bytes, -difference, result, 0, result.Length);
        }

        return result;
      }

      return bytes;
    }

    internal static int GetMinSize(KeySizes sizes)
    {
      return sizes.MinSize;
    }

    internal static int GetMaxSize(KeySizes sizes)
    {
      return sizes.MaxSize;
    }

    internal static int GetSkipSize(KeySizes sizes)
    {
      return sizes.SkipSize;
    }

    internal static bool IsValidKeySize(KeySizes[] legalSizes, int keySize)
    {
      // A size is legal when it lies within some entry's range and sits on that entry's step from
      // MinSize; a step of 0 allows any size in the range. For example, with 128–256 step 64, 192
      // passes because (192 - 128) % 64 == 0, but 160 fails.
      for(int index = 0; index < legalSizes.Length; index++)
      {
        KeySizes sizes = legalSizes[index];
        if(keySize >= GetMinSize(sizes) && keySize <= GetMaxSize(sizes))
        {
          if (GetSkipSize(sizes) == 0 || (keySize - GetMinSize(sizes)) % GetSkipSize(sizes) == 0) return true;
        }
      }

      return false;
    }

    internal static void ThrowInvalidKeySize(KeySizes[] legalSizes)
    {
      int minSize = 0;
      int maxSize = 0;
      int skipSize = 0;

      // The message combines all entries: the smallest minimum, the largest maximum and the first
      // nonzero step. For example, {64–64 step 0, 128–256 step 64} reports multiples of 64 between
      // 64 and 256. This method always throws.
      for(int index = 0; index < legalSizes.Length; index++)
      {
        KeySizes sizes = legalSizes[index];
        if(minSize == 0 || GetMinSize(sizes) < minSize) minSize = GetMinSize(sizes);
        if(maxSize == 0 || GetMaxSize(sizes) > maxSize) maxSize = GetMaxSize(sizes);
        if(skipSize == 0) skipSize = GetSkipSize(sizes);
      }

      throw new CryptoException2(
        "Invalid key size: must be a multiple of " + skipSize.ToString() + " bits " +
        "between " + minSize.ToString() + " and " + maxSize.ToString() + ".");
    }

    internal static int TransformStream(
      ICryptoTransform transform, Stream input, Stream output)
    {
      // Processes the input in chunks of up to 1000 blocks. The last whole or partial block is
      // always held back in pending, so that it can go through TransformFinalBlock once the stream
      // ends. The return value is the total number of bytes written.
      int blockSize = GetInputBlockSize(transform);
      byte[] buffer = new byte[1000 * blockSize];
      byte[] pending = new byte[blockSize];
      bool hasPending = false;
      int read, offset;
      int total = 0;
      int written = 0;
      int pendingLength = pending.Length;
      offset = 0;

      while((read = input.Read(buffer, offset, buffer.Length - offset)) > 0)
      {
        int available = offset + read;
        offset = 0;
        if(hasPending)
        {
          // A short pending block left by the previous read is topped up from the start of the new
          // data. If that uses up the whole read, the loop waits for more input before
          // transforming anything.
          if(pendingLength < blockSize)
          {
            int copied = Math.Min(available, blockSize - pendingLength);
            Array.Copy(buffer, 0, pending, pendingLength, copied);
            available -= copied;
            pendingLength += copied;
            if(available == 0) continue;
            offset = copied;
          }

          written = transform.TransformBlock(pending, 0, pendingLength, pending, 0);
          output.Write(pending, 0, written);
          total += written;
          hasPending = false;
        }

        // Holds back the tail: the partial last block, or a whole block when the data ends on a
        // block boundary. For example, with 16-byte blocks, 40 bytes keep 8 back and transform 32,
        // while 32 bytes keep 16 back and transform 16.
        pendingLength = available % blockSize;
        if(pendingLength == 0) pendingLength = Math.Min(available, pending.Length);
        Array.Copy(buffer, offset + available - pendingLength, pending, 0, pendingLength);
        available -= pendingLength;
        hasPending = true;
        written = transform.TransformBlock(buffer, offset, available, buffer, 0);
        output.Write(buffer, 0, written);
        total += written;
        // Any input bytes beyond the number written are moved to the front of the buffer, and the
        // next read appends after them.
        Array.Copy(buffer, offset + available - written, buffer, 0, available - written);
        offset = available - written;
      }

      if(hasPending)
      {
        // Only the held-back tail goes through TransformFinalBlock, which lets padding be added or
        // removed at the end.
        byte[] finalBlock = transform.TransformFinalBlock(pending, 0, pendingLength);
        output.Write(finalBlock, 0, finalBlock.Length);
        total += finalBlock.Length;
      }

      return total;
    }

    private static BigIntegerValue FindRootInRange(
      BigIntegerValue lower, BigIntegerValue upper, BigIntegerValue value, BigIntegerValue modulus)
    {
      BigIntegerValue remainder, two;
      // When value and modulus share a factor other than 1, that gcd itself is the only answer,
      // and it is returned only if it lies within [lower, upper].
      remainder = value.Gcd(modulus);
      two = BigIntegerValue.ValueOf(2);
      if (!remainder.Equals(BigIntegerValue.One))
      {
        if (lower.CompareTo(remainder) <= 0 && remainder.CompareTo(upper) <= 0)
        {
          return remainder;
        }
        else
        {
          return null;
        }
      }
      else if(modulus.TestBit(0))
      {
        // An odd modulus is doubled, and the value is adjusted by ((1 - value) * modulus) mod 2.
        // For an odd value, 1 - value is even, so the term is 0 and the search goes on with the
        // same value.
        return FindRootInRange(
          lower, upper, BigIntegerValue.One.Subtract(value).Multiply(modulus).Mod(two).Add(value), modulus.Multiply(two));
      }

      // Moves lower up to lower + (value - lower) mod modulus, the first number at or above lower
      // that is congruent to value. For example, with value 23, lower 10 and modulus 4, lower
      // becomes 10 + 1 = 11, and 11 ≡ 23 (mod 4).
      lower = value.Subtract(lower).Mod(modulus).Add(lower);
      if(lower.CompareTo(upper) == 1)
      {
        return null;
      }
      else
      {
        BigIntegerValue candidate;
        // The first candidate from DiscreteLogSearch that passes a 20-round probable-prime test is
        // returned. The result is null when the search runs out.
        DiscreteLogSearch search = new DiscreteLogSearch(lower, upper, modulus);
        lower = search.Next();
        while(lower != null)
        {
          candidate = lower;
          if(candidate.IsProbablePrime(20)) return candidate;
          lower = search.Next();
        }

        return null;
      }
    }

    internal static BigIntegerValue ModularSqrt(
      BigIntegerValue lower, BigIntegerValue upper, BigIntegerValue value, BigIntegerValue modulus, Random random)
    {
      BigIntegerValue result;
      int attempts;
      attempts = 0;
      do
      {
        // A full-range search over [lower, upper] is made only on the sixteenth pass. Its result
        // is accepted when a second search starting at that result finds nothing; if the first
        // search finds nothing, the method returns null.
        if((attempts = attempts + 1) == 16)
        {
          result = FindRootInRange(lower, upper, value, modulus);
          if(result != null)
          {
            if(FindRootInRange(result, upper, value, modulus) == null)
            {
              return result;
            }
          }
          else
          {
            return null;
          }
        }

        BigIntegerValue range = upper.Subtract(lower);
        do
        {
          // Draws uniformly from [0, upper - lower] by rejection: numbers with the same bit length
          // as the range are drawn again while they exceed it.
          result = new BigIntegerValue(range.BitLength(), random);
        }
        while(result.CompareTo(range) > 0);

        result = result.Add(lower);
        // The random start is searched only in a window of modulus times the bit length of upper,
        // capped at upper. Each pass therefore costs a bounded amount, and a miss just leads to
        // another random start.
        BigIntegerValue limit = result.Add(modulus.Multiply(BigIntegerValue.ValueOf(upper.BitLength())));
        if(limit.CompareTo(upper) > 0) limit = upper;
        result = FindRootInRange(result, limit, value, modulus);
      }
      while(result == null);

      return result;
    }

    internal static bool TryParseDerSignature(byte[] encoded, BlockPair result)
    {
      int length = encoded == null ? 0 : encoded.Length;
      // Expects 0x30 (SEQUENCE) holding two 0x02 (INTEGER) elements. The sequence length may be
      // short or long form, with up to 4 length bytes. Each integer length must fit in one byte.
      // For example, 30 06 02 01 05 02 01 07 gives First {05} and Second {07}. result.First may
      // already be set when false is returned.
      if(length < 6) return false;
      int position = 0;
      int itemLength, sequenceLength;
      sequenceLength = 0;
      if(encoded[position++] != 48) return false;
      itemLength = encoded[position++] & 0xFF;
      if((itemLength & 0x80) > 0)
      {
        itemLength &= ~0x80;
        if(itemLength > 4) return false;
        for(int index = 0; index < itemLength; index++)
        {
          if(position >= length) return false;
          sequenceLength = (sequenceLength << 8) | (encoded[position++] & 0xFF);
        }
      }
      else
      {
        sequenceLength = itemLength;
      }

      // Each length is checked against the real array size before any copy, so a truncated
      // encoding returns false rather than throwing.
      if(position + sequenceLength > length) return false;
      if(encoded[position++] != 0x2) return false;
      itemLength = encoded[position++] & 0xFF;
      if(position + itemLength > length) return false;
      result.First = new byte[itemLength];
      Array.Copy(encoded, position, result.First, 0, itemLength);
      position += itemLength;
      if(position >= length) return false;
      if(encoded[position++] != 0x2) return false;
      itemLength = encoded[position++] & 0xFF;
      if(position + itemLength > length) return false;
      result.Second = new byte[itemLength];
      Array.Copy(encoded, position, result.Second, 0, itemLength);
      return true;
    }

    internal static byte[] NormalizeSignedInteger(byte[] value)
    {
      byte[] result = value;
      int length = value.Length;
      // Gives the minimal signed form: a zero is prepended when the high bit is set, and one
      // redundant leading zero is removed. For example, {0x80,0x01} becomes {0x00,0x80,0x01}, and
      // {0,0,5} becomes {0,5}. Single-byte values are never changed.
      if(length > 1 && (value[0] & 0xFF) >= 0x80)
      {
        result = new byte[length + 1];
        Array.Copy(value, 0, result, 1, length);
        return result;
      }

      if(length > 2 && value[0] == 0 && (value[1] & 0xFF) < 0x80)
      {
        result = new byte[length - 1];
        Array.Copy(value, 1, result, 0, result.Length);
      }

      return result;
    }

    internal static byte[] EncodeDerSignature(byte[] first, byte[] second)
    {
      int position = 0;
      first = NormalizeSignedInteger(first);
      second = NormalizeSignedInteger(second);
      // The 4 extra bytes are the tag and length byte of each integer. When bit 0x80 of the
      // content length is set, the 0x81 long form is used. For example, two 33-byte integers give
      // 70 content bytes and a 72-byte result, while two 66-byte integers give 136 and a 139-byte
      // result.
      int contentLength = first.Length + second.Length + 4;
      byte[] encoded;
      if((contentLength & 0x80) > 0)
      {
        encoded = new byte[contentLength + 3];
        encoded[position++] = 48;
        encoded[position++] = unchecked((byte)0x81);
      }
      else
      {
        encoded = new byte[contentLength + 2];
        encoded[position++] = 48;
      }

      encoded[position++] = unchecked((byte)(contentLength & 0xFF));
      encoded[position++] = 2;
      encoded[position++] = unchecked((byte)(first.Length & 0xFF));
      Array.Copy(first, 0, encoded, position, first.Length);
      position += first.Length;
      encoded[position++] = 2;
      encoded[position++] = unchecked((byte)(second.Length & 0xFF));
      Array.Copy(second, 0, encoded, position, second.Length);
      return encoded;
    }
  }
}
