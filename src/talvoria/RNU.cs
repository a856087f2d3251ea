/*
 * Holds the private half of a key packet whose public fields come from RNO, and moves it between
 * three forms. The first is the raw secretData bytes that QA reads and xA writes. The second is
 * the decrypted fields: exponentD, coefficientU, privateX and secretKey, plus the base primes. The
 * third is the parameter objects exchanged through g(string) and xN. X(passphrase) turns
 * secretData into fields and checks a trailing checksum, while s(passphrase) rebuilds secretData
 * from the fields, encrypting in CFB mode when s2kUsage is nonzero. Version 3 packets take a
 * separate RSA-only path that encrypts each value on its own; algorithm ids 1 to 3 select
 * RSAParameters, 17 DSAParameters, 16 Hj, and 18, 19 and 22 YY.
 */
using System;

namespace talvoria
{
 internal class RNU :  RNO
 {
  /// <summary>
  /// Defaults to 254. 0 means unencrypted, 254 and 255 mean the key is derived through s2k, and QA
  /// reads any other value back as the symmetric algorithm itself.
  /// </summary>
  private int s2kUsage;
  /// <summary>
  /// Defaults to 3; passed to RwY.h to create the cipher, and set to 0 by QA when the data is
  /// unencrypted.
  /// </summary>
  private int symmetricAlgorithm;
  /// <summary>
  /// Set to output.n() when xA starts the secret fields, or to Yt() when QA parses them; returned
  /// by Qy.
  /// </summary>
  private int secretDataOffset;
  private RPs s2k = new RPs();
  /// <summary>
  /// Stored secret bytes: an IV when encrypted, then the field data, then a trailing checksum.
  /// </summary>
  private RBx secretData = new RBx();
  private RBx exponentD = new RBx();
  private RBx coefficientU = new RBx();
  private RBx privateX = new RBx();
  private RBx secretKey = new RBx();
  public RNU() : base()
  {
   U(5);
   this.s2kUsage = 254;
   symmetricAlgorithm = 3;
   secretDataOffset = 0;
  }
  public int Y()
  {
   // Every getter here calls base.D() before reading its field; the setters do not.
   base.D();
   return this.s2kUsage;
  }
  public void a(int value)
  {
   // RNT.n is reached only when the value actually changes, whereas the byte-array setters below
   // call it every time.
   if (this.s2kUsage != value)
   {
    this.s2kUsage = value;
    ((RNT)this).n();
   }
  }
  public int X()
  {
   base.D();
   return symmetricAlgorithm;
  }
  public void I(int value)
  {
   if (symmetricAlgorithm != value)
   {
    symmetricAlgorithm = value;
    ((RNT)this).n();
   }
  }
  public RPs D()
  {
   base.D();
   return this.s2k;
  }
  public byte[] s()
  {
   base.D();
   return exponentD.X();
  }
  public int T()
  {
   base.D();
   return exponentD.n();
  }
  public void o(byte[] data, int length)
  {
   exponentD.K(data, length);
   ((RNT)this).n();
  }
  public byte[] v()
  {
   base.D();
   return coefficientU.X();
  }
  public int p()
  {
   base.D();
   return coefficientU.n();
  }
  public void B(byte[] data, int length)
  {
   coefficientU.K(data, length);
   ((RNT)this).n();
  }
  public byte[] g()
  {
   base.D();
   return privateX.X();
  }
  public int q()
  {
   base.D();
   return privateX.n();
  }
  public void p(byte[] data, int length)
  {
   privateX.K(data, length);
   ((RNT)this).n();
  }
  public byte[] h()
  {
   base.D();
   return secretKey.X();
  }
  public int e()
  {
   base.D();
   return secretKey.n();
  }
  public void q(byte[] data, int length)
  {
   secretKey.K(data, length);
   ((RNT)this).n();
  }
  public override int Qy()
  {
   ((RNT)this).Y();
   base.D();
   return secretDataOffset;
  }
  /// <summary>
  /// True when decrypted material is present: both d and u, or x, or secretKey. A parsed but still
  /// encrypted packet has all of these empty, so g(string) uses this to decide whether X must run
  /// first, and s(string) refuses to run without it.
  /// </summary>
  public bool M()
  {
   if (T() <= 0 || p() <= 0)
   {
    if (q() <= 0)
    {
     return this.e() > 0;
    }
   }
   return true;
  }
  /// <summary>
  /// Returns the public parameter object from sM with its private parts filled in, decrypting with
  /// passphrase first when M finds nothing. The object is cast to the type the algorithm id
  /// implies, so a mismatched object fails the cast.
  /// </summary>
  public object g(string passphrase)
  {
   object keyParameters = sM();
   if (!M())
   {
    X(passphrase);
   }
   CheckVersion(L());
   byte algorithm = base.T();
   // The unsigned subtraction folds ids 1, 2 and 3 into one test: id 0 wraps to a huge value and
   // id 4 gives 3, so both fail.
   if ((uint)(algorithm - 1) <= 2u)
   {
    System.Security.Cryptography.RSAParameters rsaParameters = (System.Security.Cryptography.RSAParameters)keyParameters;
    rsaParameters.D = this.s();
    rsaParameters.P = K();
    rsaParameters.Q = base.z();
    return rsaParameters;
   }
   switch (algorithm)
   {
    case 17:
    {
     System.Security.Cryptography.DSAParameters dsaParameters = (System.Security.Cryptography.DSAParameters)keyParameters;
     dsaParameters.X = this.g();
     return dsaParameters;
    }
    case 16:
    {
     Hj elGamalParameters = (Hj)keyParameters;
     elGamalParameters.l = this.g();
     return elGamalParameters;
    }
    case 18:
    {
     YY eccParameters = (YY)keyParameters;
     // When YY.n() holds, the stored bytes go through RHz.B and RHz.Lu before use, the same calls
     // xN makes when it stores id 18.
     if (eccParameters.n())
     {
      eccParameters.bnz = RHz.B(this.h());
      RHz.Lu(eccParameters.bnz);
     }
     else
     {
      eccParameters.bnw = this.h();
     }
     return eccParameters;
    }
    case 19:
    {
     YY eccParameters = (YY)keyParameters;
     eccParameters.bnw = this.h();
     return eccParameters;
    }
    case 22:
    {
     YY eccParameters = (YY)keyParameters;
     eccParameters.bnz = this.h();
     return eccParameters;
    }
    default:
    {
     RBx message = new RBx();
     message.q("Unsupport public-key algorithms: ");
     message.f(RwY.wJ(base.T()));
     throw new RBi(109, message.f());
    }
   }
  }
  /// <summary>
  /// Stores the private parts of keyParameters after base.xN has handled the public ones, and picks
  /// the algorithm id from the object's type. Any RSAParameters object becomes id 1, whatever id
  /// was set before.
  /// </summary>
  public override void xN(object keyParameters)
  {
   base.xN(keyParameters);
   if (keyParameters is System.Security.Cryptography.RSAParameters)
   {
    System.Security.Cryptography.RSAParameters rsaParameters = (System.Security.Cryptography.RSAParameters)keyParameters;
    RBx coefficient = new RBx();
    o(rsaParameters.D, rsaParameters.D.Length);
    T(rsaParameters.P, rsaParameters.P.Length);
    f(rsaParameters.Q, rsaParameters.Q.Length);
    // u is not taken from the parameters but derived from this.P and jhk by ComputeModInverse.
    ComputeModInverse(this.P, jhk, coefficient);
    B(coefficient.X(), coefficient.n());
    this.s((byte)1);
   }
   else
   {
    if (keyParameters is System.Security.Cryptography.DSAParameters)
    {
     System.Security.Cryptography.DSAParameters dsaParameters = (System.Security.Cryptography.DSAParameters)keyParameters;
     p(dsaParameters.X, dsaParameters.X.Length);
     this.s((byte)17);
    }
    else
    {
     if (keyParameters is Hj)
     {
      Hj elGamalParameters = (Hj)keyParameters;
      p(elGamalParameters.l, elGamalParameters.l.Length);
      this.s((byte)16);
     }
     else
     {
      if (keyParameters is YY)
      {
       YY eccParameters = (YY)keyParameters;
       // YY is tested as T, then n, then neither, giving ids 22, 18 and 19; g(string) maps the ids
       // back the same way.
       if (eccParameters.T())
       {
        q(eccParameters.bnz, eccParameters.bnz.Length);
        this.s((byte)22);
       }
       else if (eccParameters.n())
       {
        byte[] secret = RHz.B(eccParameters.bnz);
        RHz.Lu(secret);
        q(secret, secret.Length);
        this.s((byte)18);
       }
       else
       {
        q(eccParameters.bnw, eccParameters.bnw.Length);
        this.s((byte)19);
       }
      }
      else
      {
       RBx message = new RBx();
       message.q("Unsupport public-key algorithms: ");
       // The message shows the currently stored id, not one taken from keyParameters.
       message.f(RwY.wJ(base.T()));
       throw new RBi(109, message.f());
      }
     }
    }
   }
  }
  /// <summary>
  /// Rebuilds secretData from the decrypted fields under passphrase and then calls RNT.n. Any
  /// failure inside the try, including an unsupported id, is rethrown as RBi 123 wrapping the
  /// cause.
  /// </summary>
  public void s(string passphrase)
  {
   CheckVersion(L());
   if (!M())
   {
    throw new RBi(508, "Have not decrypted, should not happen!");
   }
   // Version 3 needs a passphrase unless the key is already unencrypted; given one, EncryptV3 does
   // all the work. An empty passphrase on an unencrypted version 3 key falls through to the layout
   // below.
   if (L() == 3)
   {
    if (RwY.IM(passphrase) && this.Y() != 0)
    {
     throw new RBi(122, RwY.It(122));
    }
    if (!RwY.IM(passphrase))
    {
     EncryptV3(passphrase);
     return;
    }
   }
   // An empty passphrase forces usage 0. A passphrase on an unencrypted key switches the usage to
   // 254, while 255 and other nonzero usages are kept.
   if (RwY.IM(passphrase))
   {
    a(0);
   }
   else if (this.Y() == 0)
   {
    a(254);
   }
   RBx plainData = new RBx();
   try
   {
    byte algorithm = base.T();
    if ((uint)(algorithm - 1) <= 2u)
    {
     RNT.o(plainData, this.s(), T());
     // Fields are written with the smaller prime first. When p is not less than q the primes are
     // swapped and u is recomputed for the swapped pair, so the stored coefficient always matches
     // the written order.
     if (this.IsPLessThanQ())
     {
      RNT.o(plainData, K(), base.Y());
      RNT.o(plainData, base.z(), sL());
      RNT.o(plainData, v(), p());
     }
     else
     {
      RBx coefficient = new RBx();
      RNT.o(plainData, base.z(), sL());
      RNT.o(plainData, K(), base.Y());
      ComputeModInverse(jhk, this.P, coefficient);
      RNT.o(plainData, coefficient.X(), coefficient.n());
     }
    }
    else
    {
     switch (algorithm)
     {
      case 17:
      {
       RNT.o(plainData, this.g(), q());
      }
      break;
      case 16:
      {
       RNT.o(plainData, this.g(), q());
      }
      break;
      case 18:
      {
       RNT.o(plainData, this.h(), this.e());
      }
      break;
      case 19:
      {
       RNT.o(plainData, this.h(), this.e());
      }
      break;
      case 22:
      {
       RNT.o(plainData, this.h(), this.e());
      }
      break;
      default:
      {
       RBx message = new RBx();
       message.q("Unsupport public-key algorithms: ");
       message.f(RwY.wJ(base.T()));
       throw new RBi(109, message.f());
      }
     }
    }
    // Usage 254 appends the digest from RwY.e(2), which X reads back as 20 bytes. Every other
    // usage, including 0, appends the 2-byte value from RwY.I.
    if (this.Y() == 254)
    {
     System.Security.Cryptography.HashAlgorithm sha1 = RwY.e(2);
     RwY.B(sha1, plainData.X(), plainData.n());
     RwY.J(sha1, plainData);
    }
    else
    {
     RwY.I(plainData.X(), plainData.n(), plainData);
    }
    if (this.Y() != 0)
    {
     System.Security.Cryptography.SymmetricAlgorithm cipher = RwY.h(X());
     RBx key = new RBx();
     // Usages 254 and 255 derive the key through s2k, using a length from RwY.Ie. Any other
     // nonzero usage hashes the passphrase bytes once with RwY.e(1).
     if (this.Y() == 254 || this.Y() == 255)
     {
      this.D().Y(key, passphrase, RwY.Ie(X()));
     }
     else
     {
      RBx passphraseBytes = new RBx();
      RwY.o(passphraseBytes, passphrase);
      System.Security.Cryptography.HashAlgorithm hash = RwY.e(1);
      RwY.B(hash, passphraseBytes.X(), passphraseBytes.n());
      RwY.J(hash, key);
     }
     RwY.g(cipher, System.Security.Cryptography.CipherMode.CFB);
     RwY.v(cipher, System.Security.Cryptography.PaddingMode.None);
     RBx iv = new RBx();
     // The IV is RwY.K(cipher)/8 bytes, for example 16 when K gives 128. It is stored in clear
     // ahead of the ciphertext, which is where X reads it from.
     RwY.M(iv, RwY.K(cipher) / 8);
     System.Security.Cryptography.ICryptoTransform encryptor = cipher.CreateEncryptor(key.X(), iv.X());
     RBx encrypted = new RBx();
     encrypted.h(encryptor.TransformFinalBlock(plainData.X(), 0, plainData.n()));
     // plainData is reused as the output buffer: it is cleared, then filled with the IV followed
     // by the ciphertext.
     plainData.w();
     plainData.J(iv.X(), iv.n());
     plainData.J(encrypted.X(), encrypted.n());
    }
    secretData.K(plainData.X(), plainData.n());
    ((RNT)this).n();
   }
   catch (System.Exception ex)
   {
    throw new RBi(ex, 123, RwY.K(123, RBi.U(ex)));
   }
  }
  /// <summary>
  /// Inverse of s: splits secretData into IV, ciphertext and checksum, verifies the checksum, then
  /// parses the fields. Any failure inside the try, including a failed checksum or an unsupported
  /// id, surfaces as RBi 122 wrapping the cause.
  /// </summary>
  public void X(string passphrase)
  {
   CheckVersion(L());
   if (secretData.n() <= 0)
   {
    throw new RBi(508, "No secret key data, should not happen!");
   }
   // An empty passphrase is rejected only for encrypted data; unencrypted data never uses the
   // passphrase.
   if (RwY.IM(passphrase) && this.Y() != 0)
   {
    throw new RBi(122, RwY.It(122));
   }
   if (L() == 3 && this.Y() != 0)
   {
    this.DecryptV3(passphrase);
    return;
   }
   RBx checksum = new RBx();
   RBx plainData = new RBx();
   try
   {
    RNT reader;
    if (this.Y() == 0)
    {
     // Unencrypted layout is the fields followed by a 2-byte checksum, so 70 stored bytes give 68
     // bytes of fields.
     plainData.K(secretData.X(), secretData.n() - 2);
     checksum.K(secretData.AM(secretData.n() - 2), 2);
    }
    else
    {
     System.Security.Cryptography.SymmetricAlgorithm cipher = RwY.h(X());
     RBx key = new RBx();
     if (this.Y() == 254 || this.Y() == 255)
     {
      this.D().Y(key, passphrase, RwY.Ie(X()));
     }
     else
     {
      RBx passphraseBytes = new RBx();
      RwY.o(passphraseBytes, passphrase);
      System.Security.Cryptography.HashAlgorithm hash = RwY.e(1);
      RwY.B(hash, passphraseBytes.X(), passphraseBytes.n());
      RwY.J(hash, key);
     }
     RwY.g(cipher, System.Security.Cryptography.CipherMode.CFB);
     RwY.v(cipher, System.Security.Cryptography.PaddingMode.None);
     // With a 16-byte IV, 100 stored bytes give 84 bytes of ciphertext. Under usage 254 the last
     // 20 plaintext bytes are the digest, leaving 64 bytes of fields; other usages leave 82.
     System.Security.Cryptography.ICryptoTransform decryptor = cipher.CreateDecryptor(key.X(), RHz.D(secretData.X(), 0, RwY.K(cipher) / 8));
     plainData.h(decryptor.TransformFinalBlock(secretData.X(), RwY.K(cipher) / 8, secretData.n() - RwY.K(cipher) / 8));
     checksum.K(plainData.AM(plainData.n() - (this.Y() == 254 ? 20 : 2)), this.Y() == 254 ? 20 : 2);
     plainData.Gf(plainData.n() - checksum.n());
    }
    // The checksum length chooses the test: 2 bytes are compared against a recomputed RwY.I value,
    // 20 bytes against a fresh RwY.e(2) digest.
    if (checksum.n() == 2)
    {
     RBx computed = new RBx();
     RwY.I(plainData.X(), plainData.n(), computed);
     if (!checksum.o(computed.X(), computed.n()))
     {
      throw new RBi(122, RwY.It(122));
     }
    }
    else
    {
     System.Security.Cryptography.HashAlgorithm sha1 = RwY.e(2);
     RwY.B(sha1, plainData.X(), plainData.n());
     RBx digest = new RBx();
     RwY.J(sha1, digest);
     if (!digest.o(checksum.X(), checksum.n()))
     {
      throw new RBi(122, RwY.It(122));
     }
    }
    // Each target is cleared before RNT.s reads into it, so a repeated decryption replaces the old
    // values rather than appending to them. The read order must match the write order in s.
    reader = new RNT();
    reader.I(plainData.X(), plainData.n());
    byte algorithm = base.T();
    if ((uint)(algorithm - 1) <= 2u)
    {
     exponentD.w();
     this.P.w();
     jhk.w();
     coefficientU.w();
     reader.s(exponentD);
     reader.s(this.P);
     reader.s(jhk);
     reader.s(coefficientU);
    }
    else
    {
     switch (algorithm)
     {
      case 17:
      {
       privateX.w();
       reader.s(privateX);
      }
      break;
      case 16:
      {
       privateX.w();
       reader.s(privateX);
      }
      break;
      case 18:
      {
       secretKey.w();
       reader.s(secretKey);
      }
      break;
      case 19:
      {
       secretKey.w();
       reader.s(secretKey);
      }
      break;
      case 22:
      {
       secretKey.w();
       reader.s(secretKey);
      }
      break;
      default:
      {
       RBx message = new RBx();
       message.q("Unsupport public-key algorithms: ");
       message.f(RwY.wJ(base.T()));
       throw new RBi(109, message.f());
      }
     }
    }
   }
   catch (System.Exception ex)
   {
    throw new RBi(ex, 122, RwY.It(122));
   }
  }
  /// <summary>
  /// RSA-only reader for version 3 data laid out as IV, four values each read by reader.X(value,
  /// false), then a 2-byte checksum. The key is a single hash of the passphrase, with no s2k.
  /// </summary>
  private void DecryptV3(string passphrase)
  {
   if (base.T() != 1)
   {
    throw new RBi(109, "Version 3 key packet only support RSA public-key algorithm.");
   }
   try
   {
    System.Security.Cryptography.SymmetricAlgorithm cipher = RwY.h(X());
    RBx iv = new RBx();
    RBx encryptedData = new RBx();
    RBx checksum = new RBx();
    iv.K(secretData.X(), RwY.K(cipher) / 8);
    // For example, a 16-byte IV and 120 stored bytes leave 102 bytes of value data and a 2-byte
    // checksum.
    encryptedData.K(secretData.AM(iv.n()), secretData.n() - iv.n() - 2);
    checksum.K(secretData.AM(iv.n() + encryptedData.n()), 2);
    RNT reader = new RNT();
    reader.I(encryptedData.X(), encryptedData.n());
    RBx exponent = new RBx();
    RBx primeP = new RBx();
    RBx primeQ = new RBx();
    RBx coefficient = new RBx();
    RBx decrypted = new RBx();
    reader.X(exponent, false);
    reader.X(primeP, false);
    reader.X(primeQ, false);
    reader.X(coefficient, false);
    RBx key = new RBx();
    RBx passphraseBytes = new RBx();
    RwY.o(passphraseBytes, passphrase);
    System.Security.Cryptography.HashAlgorithm hash = RwY.e(1);
    RwY.B(hash, passphraseBytes.X(), passphraseBytes.n());
    RwY.J(hash, key);
    RwY.g(cipher, System.Security.Cryptography.CipherMode.CFB);
    RwY.v(cipher, System.Security.Cryptography.PaddingMode.None);
    RwY.R(cipher, key.X(), key.n());
    RwY.h(cipher, iv.X(), iv.n());
    System.Security.Cryptography.ICryptoTransform decryptor = null;
    decryptor = cipher.CreateDecryptor();
    decrypted.w();
    // Each value gets a fresh decryptor. The IV for the next value is the last IV-length bytes of
    // this value's ciphertext, so it must be taken before Aq overwrites the buffer with plaintext.
    decrypted.h(decryptor.TransformFinalBlock(exponent.X(), 0, exponent.n()));
    RwY.h(cipher, exponent.AM(exponent.n() - iv.n()), iv.n());
    exponent.Aq(decrypted);
    decryptor = cipher.CreateDecryptor();
    decrypted.w();
    decrypted.h(decryptor.TransformFinalBlock(primeP.X(), 0, primeP.n()));
    RwY.h(cipher, primeP.AM(primeP.n() - iv.n()), iv.n());
    primeP.Aq(decrypted);
    decryptor = cipher.CreateDecryptor();
    decrypted.w();
    decrypted.h(decryptor.TransformFinalBlock(primeQ.X(), 0, primeQ.n()));
    RwY.h(cipher, primeQ.AM(primeQ.n() - iv.n()), iv.n());
    primeQ.Aq(decrypted);
    decryptor = cipher.CreateDecryptor();
    decrypted.w();
    decrypted.h(decryptor.TransformFinalBlock(coefficient.X(), 0, coefficient.n()));
    // The coefficient comes last, so no IV is taken from it.
    coefficient.Aq(decrypted);
    // The checksum covers the plaintext values as re-serialized with RNT.o, not the stored bytes.
    encryptedData.w();
    RNT.o(encryptedData, exponent.X(), exponent.n());
    RNT.o(encryptedData, primeP.X(), primeP.n());
    RNT.o(encryptedData, primeQ.X(), primeQ.n());
    RNT.o(encryptedData, coefficient.X(), coefficient.n());
    RBx computed = new RBx();
    RwY.I(encryptedData.X(), encryptedData.n(), computed);
    if (!checksum.o(computed.X(), computed.n()))
    {
     // On a checksum mismatch the key is still accepted when the exponent's byte length is not a
     // multiple of 8 and IsValidPrivateExponent passes. In that case only d is kept, and p, q and
     // u are emptied.
     if (exponent.n() % 8 != 0 && IsValidPrivateExponent(exponent.X()))
     {
      primeP.w();
      primeQ.w();
      coefficient.w();
     }
     else
     {
      throw new RBi(122, RwY.It(122));
     }
    }
    this.P.Aq(primeP);
    jhk.Aq(primeQ);
    coefficientU.Aq(coefficient);
    exponentD.Aq(exponent);
   }
   catch (System.Exception ex)
   {
    throw new RBi(ex, 122, RwY.It(122));
   }
  }
  /// <summary>
  /// Tests d by loading it with the public exponent from base.M() and modulus R(), encrypting a
  /// fixed sample, decrypting it and comparing. Only YV is turned into false; other exceptions
  /// reach DecryptV3's handler.
  /// </summary>
  private bool IsValidPrivateExponent(byte[] exponent)
  {
   try
   {
    Cl rsa = (Cl) Yx.jP("RSA");
    rsa.Qi(new System.Security.Cryptography.RSAParameters {D = exponent, Exponent = base.M(), Modulus = this.R()});
    {
     RBx sample = new RBx();
     sample.q("Hello Kitty");
     {
      byte[] encrypted = rsa.Qu(sample.X());
      {
       byte[] decrypted = rsa.QV(encrypted);
       return sample.AX(decrypted);
      }
     }
    }
   }
   catch(YV)
   {
    return false;
   }
  }
  /// <summary>
  /// Writes version 3 RSA data that DecryptV3 can read: the IV, then an RNT.B header and the
  /// ciphertext for each of d, p, q and u, then a 2-byte checksum over the plaintext values.
  /// </summary>
  private void EncryptV3(string passphrase)
  {
   if (base.T() != 1)
   {
    throw new RBi(109, "Version 3 key packet only support RSA public-key algorithm.");
   }
   // Usage takes the symmetric algorithm id, so xA writes one algorithm byte and QA reads it back
   // as both usage and algorithm.
   a(X());
   try
   {
    RBx key = new RBx();
    RBx passphraseBytes = new RBx();
    RwY.o(passphraseBytes, passphrase);
    System.Security.Cryptography.HashAlgorithm hash = RwY.e(1);
    RwY.B(hash, passphraseBytes.X(), passphraseBytes.n());
    RwY.J(hash, key);
    RBx iv = new RBx();
    System.Security.Cryptography.SymmetricAlgorithm cipher = RwY.h(X());
    RwY.M(iv, RwY.K(cipher) / 8);
    RwY.g(cipher, System.Security.Cryptography.CipherMode.CFB);
    RwY.v(cipher, System.Security.Cryptography.PaddingMode.None);
    RwY.R(cipher, key.X(), key.n());
    RwY.h(cipher, iv.X(), iv.n());
    System.Security.Cryptography.ICryptoTransform encryptor = null;
    RBx encryptedD = new RBx();
    encryptor = cipher.CreateEncryptor();
    encryptedD.h(encryptor.TransformFinalBlock(this.s(), 0, T()));
    // The chaining mirrors DecryptV3: the next IV is the tail of the previous ciphertext.
    RwY.h(cipher, encryptedD.AM(encryptedD.n() - iv.n()), iv.n());
    RBx encryptedP = new RBx();
    encryptor = cipher.CreateEncryptor();
    encryptedP.h(encryptor.TransformFinalBlock(K(), 0, base.Y()));
    RwY.h(cipher, encryptedP.AM(encryptedP.n() - iv.n()), iv.n());
    RBx encryptedQ = new RBx();
    encryptor = cipher.CreateEncryptor();
    encryptedQ.h(encryptor.TransformFinalBlock(base.z(), 0, sL()));
    RwY.h(cipher, encryptedQ.AM(encryptedQ.n() - iv.n()), iv.n());
    RBx encryptedU = new RBx();
    encryptor = cipher.CreateEncryptor();
    encryptedU.h(encryptor.TransformFinalBlock(v(), 0, p()));
    secretData.w();
    secretData.J(iv.X(), iv.n());
    RNT.B(secretData, this.s(), T());
    secretData.J(encryptedD.X(), encryptedD.n());
    RNT.B(secretData, K(), base.Y());
    secretData.J(encryptedP.X(), encryptedP.n());
    RNT.B(secretData, base.z(), sL());
    secretData.J(encryptedQ.X(), encryptedQ.n());
    RNT.B(secretData, v(), p());
    secretData.J(encryptedU.X(), encryptedU.n());
    RBx plainData = new RBx();
    RNT.o(plainData, this.s(), T());
    RNT.o(plainData, K(), base.Y());
    RNT.o(plainData, base.z(), sL());
    RNT.o(plainData, v(), p());
    // RwY.I writes its checksum straight onto the end of secretData.
    RwY.I(plainData.X(), plainData.n(), secretData);
    ((RNT)this).n();
   }
   catch (System.Exception ex)
   {
    throw new RBi(ex, 123, RwY.It(123));
   }
  }
  /// <summary>
  /// Only versions 3 and 4 pass; anything else throws RBi 108 naming the version.
  /// </summary>
  private void CheckVersion(int version)
  {
   if (version != 3 && version != 4)
   {
    RBx message = new RBx();
    message.q("Do not support version ");
    message.o(version);
    message.f(" secret key or secret-subkey packet");
    throw new RBi(108, message.f());
   }
  }
  /// <summary>
  /// Compares isV values built as isV(1, bytes) from this.P and jhk.
  /// </summary>
  private bool IsPLessThanQ()
  {
   isV primeP = new isV(1, this.P.X());
   isV primeQ = new isV(1, jhk.X());
   return primeP.Bn(primeQ) < 0;
  }
  /// <summary>
  /// Writes into result the bytes RwY.o produces from isV.L applied to value and modulus. s and xN
  /// pass the two primes in opposite orders.
  /// </summary>
  private void ComputeModInverse(RBx value, RBx modulus, RBx result)
  {
   result.h(RwY.o(new isV(1, value.X()).L(new isV(1, modulus.X()))));
  }
  /// <summary>
  /// Writes the base packet, then the usage-dependent header, then secretData. Throws RBi 113 when
  /// secretData is empty, so s or QA must have filled it first.
  /// </summary>
  protected internal override void xA(RBx output)
  {
   base.xA(output);
   // The offset is recorded before the usage byte is written.
   secretDataOffset = output.n();
   if (this.s2kUsage == 0)
   {
    RNT.f(output, this.s2kUsage, 1);
   }
   else if (this.s2kUsage == 254 || this.s2kUsage == 255)
   {
    RNT.f(output, this.s2kUsage, 1);
    RNT.f(output, symmetricAlgorithm, 1);
    RNT.n(output, this.s2k);
   }
   else
   {
    // For other usages only the algorithm byte is written, and QA reads it back as the usage.
    RNT.f(output, symmetricAlgorithm, 1);
   }
   if (secretData.n() <= 0)
   {
    throw new RBi(113, RwY.It(113));
   }
   output.J(secretData.X(), secretData.n());
  }
  /// <summary>
  /// Mirrors xA: reads the usage byte, then the algorithm byte and s2k for usage 254 or 255, and
  /// keeps the rest as secretData without decrypting it.
  /// </summary>
  protected internal override void QA()
  {
   base.QA();
   secretDataOffset = Yt();
   this.s2kUsage = p(1);
   if (this.s2kUsage == 0)
   {
    symmetricAlgorithm = 0;
   }
   else if (this.s2kUsage == 254 || this.s2kUsage == 255)
   {
    symmetricAlgorithm = p(1);
    Y(this.s2k);
   }
   else
   {
    // A lone byte serves as both the usage and the algorithm id.
    symmetricAlgorithm = this.s2kUsage;
   }
   secretData.w();
   this.D(secretData, - 1);
  }
  /// <summary>
  /// Appends to the shared jgs builder after base.ToString has written the public part; the base
  /// method's return value is not used.
  /// </summary>
  public override string ToString()
  {
   base.ToString();
   jgs.f("\r\n\tS2K Usage: ");
   jgs.o(this.Y());
   jgs.f("\r\n\tSecret-Key Encryption: ");
   if (this.Y() == 0)
   {
    jgs.f("Unencrypted");
   }
   else if (this.Y() == 254 || this.Y() == 255)
   {
    jgs.f("\r\n\t\tSymmetric Alg: ");
    jgs.f(RwY.wA(X()));
    jgs.f("\r\n\t\tS2K: ");
    jgs.f(this.s2k.ToString());
   }
   else
   {
    jgs.f("\r\n\t\tSymmetric Alg: ");
    jgs.f(RwY.wA(X()));
   }
   // Private values are printed only after decryption; otherwise only the stored byte count is
   // shown.
   if (T() > 0 || q() > 0 || this.e() > 0)
   {
    byte algorithm = base.T();
    if ((uint)(algorithm - 1) <= 2u)
    {
     jgs.f("\r\n\td: ");
     RwY.NX(this.s(), T(), jgs);
     jgs.f("\r\n\tp: ");
     RwY.NX(K(), base.Y(), jgs);
     jgs.f("\r\n\tq: ");
     RwY.NX(base.z(), sL(), jgs);
     jgs.f("\r\n\tu: ");
     RwY.NX(v(), p(), jgs);
    }
    else
    {
     switch (algorithm)
     {
      case 17:
      {
       jgs.f("\r\n\tx: ");
       RwY.NX(this.g(), q(), jgs);
      }
      break;
      case 16:
      {
       jgs.f("\r\n\tx: ");
       RwY.NX(this.g(), q(), jgs);
      }
      break;
      case 18:
      {
       jgs.f("\r\n\tsk: ");
       RwY.NX(this.h(), this.e(), jgs);
      }
      break;
      case 19:
      {
       jgs.f("\r\n\tsk: ");
       RwY.NX(this.h(), this.e(), jgs);
      }
      break;
      case 22:
      {
       jgs.f("\r\n\tsk: ");
       RwY.NX(this.h(), this.e(), jgs);
      }
      break;
      default:
      {
       jgs.f("\r\n\tUnsupported public-key algorithm!!!");
      }
      break;
     }
    }
   }
   else
   {
    jgs.f("\r\n\t[Encrypted Data] len: ");
    jgs.o(secretData.n());
   }
   return jgs.f();
  }
 }
}
