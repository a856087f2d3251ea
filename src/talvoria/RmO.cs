using System.Security.Cryptography;
namespace talvoria
{
/// <summary>A key derivation function.</summary>
internal sealed class RmO : RHH
{
  /// <summary>Algorithm type PBKDF1.</summary>
  public const int W = 0;

  /// <summary>Algorithm type PBKDF2.</summary>
  public const int ick = 1;

  /// <summary>Message digest HMACSHA1.</summary>
  public const int h = 0;

  /// <summary>Message digest HMACSHA224.</summary>
  public const int icl = 1;

  /// <summary>Message digest HMACSHA256.</summary>
  public const int e = 2;

  /// <summary>Message digest HMACSHA384.</summary>
  public const int f = 3;

  /// <summary>Message digest HMACSHA512.</summary>
  public const int icm = 4;

  /// <summary>Message digest HMACMD5.</summary>
  public const int l = 5;

  /// <summary>Message digest HMACRIPEMD160.</summary>
  public const int V = 6;

  /// <summary>Message digest SHA1.</summary>
  public const int icn = 7;

  /// <summary>Message digest MD5.</summary>
  public const int y = 8;

  /// <summary>Message digest MD2.</summary>
  public const int ico = 9;

  /// <summary>
  /// Holds one of the message digest codes declared above; checked against the algorithm type only
  /// when c() runs.
  /// </summary>
  private int hashAlgorithm;
  private int iterations;
  private int keyLength;
  private int algorithmType;
  private bool reverseOrder;
  protected internal RVw k;
  private bool allowEmptyPassword;
  private RBx password = new RBx();
  private RBx salt = new RBx();
  private RBx derivedKey = new RBx();

  /// <summary>Required initialization.</summary>
  /// <param name="context">Context object that this cryptor is part of.</param>
  /// <param name="cryptokiExtension">Extension object of the cryptoki library.</param>
  public RmO(object context, object cryptokiExtension) : base(cryptokiExtension)
  {
    if (context is RVw)
      this.k = (RVw)context;
    hashAlgorithm = 0;
    // Defaults are PBKDF2 with HMACSHA1, 10000 iterations and a 1024-bit key, so c() succeeds once
    // a password is set.
    iterations = 10000;
    keyLength = 1024;
    algorithmType = 1;
    allowEmptyPassword = false;
    M();
  }

  /// <summary>Sets the hash algorithm to be used.</summary>
  public void n(int value) => hashAlgorithm = value;

  /// <summary>Gets the hash algorithm to be used.</summary>
  /// <returns>
  /// Code of the hash algorithm
  /// </returns>
  public int L() => hashAlgorithm;

  /// <summary>Sets the type of the algorithm to be used.</summary>
  public void s(int value) => algorithmType = value;

  /// <summary>Gets the type of the algorithm to be used.</summary>
  public int J() => algorithmType;

  /// <summary>Sets the number of iterations to be used.</summary>
  public void q(int value) => iterations = value;

  /// <summary>Gets the number of iterations to be used.</summary>
  public int K() => iterations;

  /// <summary>Sets the length of the key to be generated in bits.</summary>
  public void L(int value) => keyLength = value;

  /// <summary>Gets the length of the key to be generated in bits.</summary>
  public int q() => keyLength;

  /// <summary>Gets the password.</summary>
  /// <returns>
  /// The password.
  /// </returns>
  public byte[] w() => password.X();

  /// <summary>Sets the password.</summary>
  public void R(byte[] value) => password.h(value);

  /// <summary>Sets the salt to be used for key generation.</summary>
  public void J(byte[] value) => salt.h(value);

  /// <summary>Gets the salt used for key generation.</summary>
  /// <returns>
  /// The salt.
  /// </returns>
  public byte[] a() => salt.X();

  /// <summary>Gets the derived key.</summary>
  /// <returns>
  /// The derived key.
  /// </returns>
  public byte[] p()
  {
    // The reversed key is built in a separate buffer, so derivedKey keeps its original order and
    // every call with reverseOrder set returns the same bytes.
    if (reverseOrder)
    {
      RBx reversed = new RBx();
      RVi.T(derivedKey.X(), derivedKey.n(), reversed);
      return reversed.X();
    }
    return derivedKey.X();
  }

  /// <summary>Gets whether to reverse the order for key components.</summary>
  /// <returns>
  /// True if the order is reversed, false if it's not.
  /// </returns>
  public bool o() => reverseOrder;

  /// <summary>Sets whether to reverse the order for key components.</summary>
  public void w(bool value) => reverseOrder = value;

  /// <summary>Gets whether to allow a null/empty password.</summary>
  /// <returns>
  /// True if null/empty passwords are enabled, false if not.
  /// </returns>
  public bool U() => allowEmptyPassword;

  /// <summary>Sets whether to allow a null/empty password.</summary>
  public void I(bool value) => allowEmptyPassword = value;

  /// <summary>
  /// Performs the required common operations before a new operation is started.
  /// </summary>
  public void D() => M();

  /// <summary>Derives a key using the specifed parameters.</summary>
  public void c()
  {
    // Validation runs before any derivation, so a bad combination fails with its own code instead
    // of a library error.
    this.ValidateParameters();
    try
    {
      // Only type 1 goes through the HMAC-based path; any other type value, not just 0, takes the
      // second branch.
      if (algorithmType == 1)
      {
        BY kdf = new BY();
        derivedKey.h(kdf.f(Yx.jg(GetHashAlgorithmName(hashAlgorithm)), password.X(), salt.X(), iterations, keyLength));
      }
      else
        derivedKey.h(Ci.a(iterations, GetHashAlgorithmName(hashAlgorithm), password.f(), salt.X(), keyLength / 8, false));
    }
    catch (YV e)
    {
      // Library failures surface as code 117 with the inner message; the original exception type
      // is not kept.
      throw new RBi(117, e.Message);
    }
  }

  /// <summary>
  /// Sets/gets the specified extension parameter data.
  /// Unknown parameter names are ignored (if setting) and an empty string
  /// is returned (if querying) instead of throwing an exception.
  /// </summary>
  /// <param name="p">Parameter data to get/set.</param>
  /// <returns>
  /// Parameter value in case of queries.
  /// </returns>
  protected internal override string QZ(RHB p)
  {
    if (p.w("AllowEmptyPassword"))
    {
      if (p.T())
        return U().ToString();
      I(p.U());
    }
    else
      return base.QZ(p);
    return "";
  }

  protected internal void M()
  {
    // Clears password, salt and key but keeps hash, iterations, key length and algorithm type, so
    // those survive between operations.
    password.w();
    salt.w();
    derivedKey.w();
    reverseOrder = false;
  }

  private void ValidateParameters()
  {
    if (!allowEmptyPassword && password.n() <= 0)
      throw new RBi(116, "No password specified.");
    // Rejects zero, negative and non-byte lengths; 1024 passes, 1020 and 0 fail with code 108.
    if (keyLength % 8 != 0 || keyLength < 1)
      throw new RBi(108, "Invalid key length, the value must be divisible by 8.");
    if (algorithmType == 0)
    {
      // PBKDF1 accepts only the plain digests 7, 8 and 9; its output cannot exceed one digest,
      // hence the caps below.
      if (hashAlgorithm != 7 && hashAlgorithm != 8 && hashAlgorithm != 9)
        throw new RBi(118, "Invalid hash algorithm for PBKDF1.");
      if (hashAlgorithm == 8 || hashAlgorithm == 9)
      {
        // MD5 and MD2 digests are 128 bits, so longer keys are refused.
        if (keyLength > 128)
          throw new RBi(108, "Invalid key length, the maximum value is 128.");
      }
      // A SHA1 digest is 160 bits, which bounds the PBKDF1 key length.
      if (hashAlgorithm == 7 && keyLength > 160)
        throw new RBi(108, "Invalid key length, the maximum value is 160.");
    }
    else if (algorithmType == 1)
    {
      // PBKDF2 needs an HMAC, so the plain digests are refused; codes 0 to 6 pass unchecked here.
      if (hashAlgorithm == 7 || hashAlgorithm == 8 || hashAlgorithm == 9)
        throw new RBi(118, "Invalid hash algorithm for PBKDF2.");
    }
  }

  private string GetHashAlgorithmName(int algorithm)
  {
    switch (algorithm)
    {
    case 0:
      return "HMACSHA1";
    case 1:
      return "HMACSHA224";
    case 2:
      return "HMACSHA256";
    case 3:
      return "HMACSHA384";
    case 4:
      return "HMACSHA512";
    case 5:
      return "HMACMD5";
    case 6:
      return "HMACRIPEMD160";
    case 7:
      return "SHA1";
    case 8:
      return "MD5";
    case 9:
      return "MD2";
    }
    // Codes outside 0 to 9 map to an empty name, which reaches the derivation call unchanged.
    return "";
  }
}
}
