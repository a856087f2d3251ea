/*
 * Wraps an asymmetric algorithm object to query or change its key size, generate or import keys,
 * export parameters, encrypt, decrypt, sign and verify. The key-size calls go through Yx and turn
 * YV exceptions into RBi. The other operations cast the held object to CA and delegate to it, so
 * they need that object to be a CA.
 */
using System.Security.Cryptography;
namespace talvoria
{
/// <summary>Provides a context management wrapper for RSA algorithm instances.</summary>
internal sealed class RmD
{
  private System.Security.Cryptography.AsymmetricAlgorithm algorithm;
  private int keySize;

  internal RmD(System.Security.Cryptography.AsymmetricAlgorithm context) => algorithm = context;

  internal RmD(System.Security.Cryptography.AsymmetricAlgorithm context, int keySize)
  {
    algorithm = context;
    this.keySize = keySize;
  }

  /// <summary>Gets the internal RSA provider object.</summary>
  /// <returns>
  /// Internal RSA provider.
  /// </returns>
  protected internal System.Security.Cryptography.AsymmetricAlgorithm p() => algorithm;

  public int R()
  {
    try
    {
      // The size is read from the algorithm through Yx, not from the keySize field.
      return Yx.c(algorithm);
    }
    catch (YV e)
    {
      throw new RBi(e);
    }
  }

  public void X(int size)
  {
    try
    {
      // The stored keySize changes only after Yx.J returns, so a failed resize leaves the field
      // unchanged.
      Yx.J(algorithm, size);
      this.keySize = size;
    }
    catch (YV e)
    {
      throw new RBi(e);
    }
  }

  public void T()
  {
    ((CA)algorithm).s();
  }

  public void I(System.Security.Cryptography.RSAParameters parameters)
  {
    ((CA)algorithm).Qi(parameters);
  }

  public System.Security.Cryptography.RSAParameters M(bool includePrivate)
  {
    // Same as Vy with the second flag fixed to true.
    return Vy(includePrivate, true);
  }

  public System.Security.Cryptography.RSAParameters Vy(bool includePrivate, bool flag)
  {
    return ((CA)algorithm).h(includePrivate, flag);
  }

  public byte[] L(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashAlgorithm)
  {
    return ((CA)algorithm).o(data, useOaep, label, hashAlgorithm, mgfHashAlgorithm);
  }

  public byte[] h(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashAlgorithm)
  {
    return ((CA)algorithm).f(data, useOaep, label, hashAlgorithm, mgfHashAlgorithm);
  }

  public byte[] I(byte[] hash, string hashAlgorithm, bool usePss, int saltLength)
  {
    // The one hashAlgorithm argument is passed to CA.M in two positions; K does the same with
    // CA.U.
    return ((CA)algorithm).M(hash, hashAlgorithm, usePss, hashAlgorithm, saltLength);
  }

  public bool K(byte[] hash, string hashAlgorithm, byte[] signature, bool usePss, int saltLength, bool checkDigestInfo)
  {
    return ((CA)algorithm).U(hash, hashAlgorithm, signature, usePss, hashAlgorithm, saltLength, checkDigestInfo);
  }
}
}
