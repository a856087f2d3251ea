using System.Security.Cryptography;
namespace talvoria
{
/// <summary>Provides the RSA BLOB.</summary>
internal sealed class Rml : RBk
{
  private int keyFormat;
  private RBx exponent = new RBx();
  private RBx modulus = new RBx();
  private RBx primeP = new RBx();
  private RBx primeQ = new RBx();
  private RBx dp = new RBx();
  private RBx dq = new RBx();
  private RBx inverseQ = new RBx();
  private RBx privateExponent = new RBx();
  private RBx publicKeyText = new RBx();
  private RBx privateKeyText = new RBx();

  /// <summary>Required initialization.</summary>
  public Rml()
  {
    this.R();
    // Format 0 writes PKCS1 PEM, 2 writes PKCS8 PEM, and any other value writes XML.
    this.keyFormat = 0;
  }

  /// <summary>Required initialization.</summary>
  public Rml(byte[] modulus, byte[] exponent) : this()
  {
    this.modulus.h(modulus);
    this.exponent.h(exponent);
  }

  /// <summary>Required initialization.</summary>
  public Rml(byte[] modulus, byte[] exponent, byte[] p, byte[] q, byte[] d, byte[] invQ) : this()
  {
    this.modulus.h(modulus);
    privateExponent.h(exponent);
    primeP.h(p);
    this.primeQ.h(q);
    dp.h(d);
    // The last two arguments go into DP and DQ; the public exponent and InverseQ stay empty with
    // this overload.
    dq.h(invQ);
  }

  /// <summary>Gets the value of the public exponent.</summary>
  public byte[] X() => this.GetBytes(exponent);

  /// <summary>Sets the value of the public exponent.</summary>
  public void c(byte[] value) => SetBytes(exponent, value, 0, value == null ? 0 : value.Length);

  /// <summary>Sets the value of the public exponent.</summary>
  public void T(byte[] value, int offset, int count) => SetBytes(exponent, value, offset, count);

  /// <summary>Gets the modulus value of the public key.</summary>
  public byte[] K() => this.GetBytes(modulus);

  /// <summary>Sets the modulus value of the public key.</summary>
  public void f(byte[] value) => SetBytes(modulus, value, 0, value == null ? 0 : value.Length);

  /// <summary>Sets the modulus value of the public key.</summary>
  public void J(byte[] value, int offset, int count) => SetBytes(modulus, value, offset, count);

  /// <summary>Gets the value of the prime parameter Q.</summary>
  public byte[] I() => this.GetBytes(this.primeQ);

  /// <summary>Sets the value of the prime parameter Q.</summary>
  public void X(byte[] value) => SetBytes(this.primeQ, value, 0, value == null ? 0 : value.Length);

  /// <summary>Sets the value of the prime parameter Q.</summary>
  public void M(byte[] value, int offset, int count) => SetBytes(this.primeQ, value, offset, count);

  /// <summary>Gets the value of the prime parameter P.</summary>
  public byte[] g() => this.GetBytes(primeP);

  /// <summary>Sets the value of the prime parameter P.</summary>
  public void w(byte[] value) => SetBytes(primeP, value, 0, value == null ? 0 : value.Length);

  /// <summary>Sets the value of the prime parameter P.</summary>
  public void Y(byte[] value, int offset, int count) => SetBytes(primeP, value, offset, count);

  /// <summary>Gets the value of the exponent parameter DP.</summary>
  public byte[] D() => this.GetBytes(dp);

  /// <summary>Sets the value of the exponent parameter DP.</summary>
  public void n(byte[] value) => SetBytes(dp, value, 0, value == null ? 0 : value.Length);

  /// <summary>Sets the value of the exponent parameter DP.</summary>
  public void L(byte[] value, int offset, int count) => SetBytes(dp, value, offset, count);

  /// <summary>Gets the value of the exponent parameter DQ.</summary>
  public byte[] n() => this.GetBytes(dq);

  /// <summary>Sets the value of the exponent parameter DQ.</summary>
  public void Y(byte[] value) => SetBytes(dq, value, 0, value == null ? 0 : value.Length);

  
  /// <summary>Sets the value of the exponent parameter DQ.</summary>
  public void s(byte[] value, int offset, int count) => SetBytes(dq, value, offset, count);

  /// <summary>Gets the value of the coefficient parameter iQ.</summary>
  public byte[] J() => this.GetBytes(inverseQ);

  /// <summary>Sets the value of the coefficient parameter iQ.</summary>
  public void s(byte[] value) => SetBytes(inverseQ, value, 0, value == null ? 0 : value.Length);

  /// <summary>Sets the value of the coefficient parameter iQ.</summary>
  public void n(byte[] value, int offset, int count) => SetBytes(inverseQ, value, offset, count);

  /// <summary>Gets the value of the private exponent parameter D.</summary>
  public byte[] o() => this.GetBytes(privateExponent);

  /// <summary>Sets the value of the private exponent parameter D.</summary>
  public void J(byte[] value) => SetBytes(privateExponent, value, 0, value == null ? 0 : value.Length);

  /// <summary>Sets the value of the private exponent parameter D.</summary>
  public void v(byte[] value, int offset, int count) => SetBytes(privateExponent, value, offset, count);

  /// <summary>Gets the blob structure of the key in use.</summary>
  public int f() => this.keyFormat;

  /// <summary>Sets the blob structure of the key in use.</summary>
  public void z(int value) => this.keyFormat = value;

  /// <summary>Gets the public key in text format.</summary>
  public string a()
  {
    // An empty blob gives an empty string instead of an error; XML export of an empty key would
    // throw.
    if (v())
      return "";
    publicKeyText.w();
    if (this.keyFormat == 0)
      this.WriteKey(false, true, publicKeyText);
    else if (this.keyFormat == 2)
      this.WriteKey(false, false, publicKeyText);
    else
      I(false, publicKeyText);
    return publicKeyText.f();
  }

  /// <summary>Sets the public key from text format.</summary>
  public void ir(string value)
  {
    if (value == null || value.Length <= 0)
      return;
    ValidateKeyText(value, false);
    // Text recognised as XML takes the XML path; anything else is parsed as PEM.
    if (RVi.c(value))
      c(value, false);
    else
      ReadKey(value, false);
  }

  /// <summary>Gets the private key in text format.</summary>
  public string p()
  {
    if (this.s())
      return "";
    privateKeyText.w();
    if (this.keyFormat == 0)
      this.WriteKey(true, true, privateKeyText);
    else if (this.keyFormat == 2)
      this.WriteKey(true, false, privateKeyText);
    else
      I(true, privateKeyText);
    return privateKeyText.f();
  }

  /// <summary>Sets the private key from text format.</summary>
  public void ii(string value)
  {
    if (value == null || value.Length <= 0)
      return;
    ValidateKeyText(value, true);
    if (RVi.c(value))
      c(value, true);
    else
      ReadKey(value, true);
  }

  /// <summary>Takes the key information from the specified RSA parameters.</summary>
  public void ic(System.Security.Cryptography.RSAParameters parameters)
  {
    f(parameters, true);
  }

  /// <summary>Takes the key information from the specified RSA parameters.</summary>
  public void f(System.Security.Cryptography.RSAParameters parameters, bool includePrivate)
  {
    c(parameters.Exponent);
    f(parameters.Modulus);
    if (includePrivate)
    {
      J(parameters.D);
      this.w(parameters.P);
      X(parameters.Q);
      n(parameters.DP);
      Y(parameters.DQ);
      this.s(parameters.InverseQ);
    }
  }

  /// <summary>Retrieves key information from this RSA key.</summary>
  public void iE(ref System.Security.Cryptography.RSAParameters parameters)
  {
    B(ref parameters, true);
  }

  /// <summary>Retrieves key information from this RSA key.</summary>
  public void B(ref System.Security.Cryptography.RSAParameters parameters, bool includePrivate)
  {
    // Only non-empty components are written, so fields already set in the caller's parameters are
    // kept when the blob lacks them.
    if (exponent.n() > 0)
      parameters.Exponent = X();
    if (modulus.n() > 0)
      parameters.Modulus = K();
    if (includePrivate)
    {
      if (privateExponent.n() > 0)
        parameters.D = o();
      if (primeP.n() > 0)
        parameters.P = this.g();
      if (this.primeQ.n() > 0)
        parameters.Q = I();
      if (dp.n() > 0)
        parameters.DP = this.D();
      if (dq.n() > 0)
        parameters.DQ = n();
      if (inverseQ.n() > 0)
        parameters.InverseQ = J();
    }
    Yx.jt(ref parameters);
  }

  /// <summary>Initialization.</summary>
  public void R()
  {
    exponent.w();
    modulus.w();
    primeP.w();
    this.primeQ.w();
    dp.w();
    dq.w();
    inverseQ.w();
    privateExponent.w();
    publicKeyText.w();
    privateKeyText.w();
  }

  /// <summary>Returns whether this instance holds no key data.</summary>
  /// <returns>
  /// True if no key component is set, false otherwise.
  /// </returns>
  public bool v()
  {
    if (modulus.n() <= 0 && exponent.n() <= 0 && primeP.n() <= 0 && this.primeQ.n() <= 0 && dp.n() <= 0 && dq.n() <= 0 && inverseQ.n() <= 0 && privateExponent.n() <= 0)
      return true;
    return false;
  }

  /// <summary>Returns whether this instance lacks private key data.</summary>
  /// <returns>
  /// True if no private key is available, false if it holds a private key.
  /// </returns>
  public bool s()
  {
    if (!v())
    {
      // A private key counts if D is present, or if P, Q, DP and DQ all are; InverseQ is not
      // required.
      if (privateExponent.n() > 0 || primeP.n() > 0 && this.primeQ.n() > 0 && dp.n() > 0 && dq.n() > 0)
        return false;
    }
    return true;
  }

  
  /// <summary>Assigns key content of the specified key information.</summary>
  public void @if(Rml other)
  {
    // Copies only the public part; iX adds the private components before this.
    modulus.K(other.modulus.X(), other.modulus.n());
    exponent.K(other.exponent.X(), other.exponent.n());
  }

  
  /// <summary>Assigns key content of the specified key information.</summary>
  public void iX(Rml other)
  {
    privateExponent.Aq(other.privateExponent);
    primeP.Aq(other.primeP);
    this.primeQ.Aq(other.primeQ);
    dp.Aq(other.dp);
    dq.Aq(other.dq);
    inverseQ.Aq(other.inverseQ);
    this.@if(other);
  }

  private byte[] GetBytes(RBx field)
  {
    return field.X();
  }

  private void SetBytes(RBx field, byte[] data, int offset, int count)
  {
    if (data == null || count <= 0)
    {
      field.w();
      return;
    }
    // Bounds are checked before copying; a null or zero-count input clears the field instead of
    // failing.
    if (offset + count > data.Length)
      throw new RBi(105, "RSA key parameters incorrect.");
    field.h(RHz.D(data, offset, count));
  }

  private void WriteKey(bool includePrivate, bool pkcs1, RBx output)
  {
    iTH container = new iTH();
    B(ref container.cmo, includePrivate);
    container.h = 1;
    output.q(iTi.Ib(container, pkcs1 ? "PKCS1" : "PKCS8"));
  }

  private void ReadKey(string text, bool includePrivate)
  {
    iTH container = new iTH();
    iTi.wx(container, text);
    // Only a container of type 1 is accepted; any other parsed key is rejected with code 122.
    if (container.h != 1)
      throw new RBi(122, "The specified key is invalid.");
    f(container.cmo, includePrivate);
  }

  /// <summary>Writes the key into the specified buffer.</summary>
  public void I(bool includePrivate, RBx output)
  {
    if (v())
      throw new RBi(102, "No Key specified.");
    System.Security.Cryptography.RSAParameters parameters;
    parameters = default(System.Security.Cryptography.RSAParameters);
    B(ref parameters, includePrivate);
    output.q(iTi.R(parameters, includePrivate));
  }

  /// <summary>Sets info from the specified XML data.</summary>
  public void c(string xml, bool includePrivate)
  {
    System.Security.Cryptography.RSAParameters parameters = (System.Security.Cryptography.RSAParameters)iTi.v(new iTs(17, xml, "", "*"));
    f(parameters, includePrivate);
  }

  private void ValidateKeyText(string text, bool isPrivate)
  {
    bool found = false;
    string rsaHeader, genericHeader, xmlHeader;
    RBx buffer = new RBx();
    buffer.q(text);
    buffer.s();
    if (isPrivate)
    {
      rsaHeader = "-----BEGIN RSA PRIVATE";
      genericHeader = "-----BEGIN PRIVATE";
      xmlHeader = "<RSAKeyValue>";
      found = buffer.Af(rsaHeader) || buffer.Af(genericHeader);
      // An XML private key must contain a D element; the check only requires it to appear after
      // the start.
      if (!found && buffer.Af(xmlHeader))
        found = buffer.Ac("<D>") > 0 || buffer.Ac("<d>") > 0;
    }
    else
    {
      rsaHeader = "-----BEGIN RSA";
      genericHeader = "-----BEGIN PUBLIC";
      xmlHeader = "<RSAKeyValue>";
      found = buffer.Af(rsaHeader) || buffer.Af(genericHeader) || buffer.Af(xmlHeader);
    }
    if (!found)
      throw new RBi(122, "The specified key is invalid.");
  }

  /// <summary>
  /// The copy holds its own component buffers, so changing one does not change the other.
  /// </summary>
  public override object Clone()
  {
    Rml copy = (Rml)MemberwiseClone();
    copy.exponent = new RBx();
    copy.modulus = new RBx();
    copy.primeP = new RBx();
    copy.primeQ = new RBx();
    copy.dp = new RBx();
    copy.dq = new RBx();
    copy.inverseQ = new RBx();
    copy.privateExponent = new RBx();
    copy.publicKeyText = new RBx();
    copy.privateKeyText = new RBx();
    copy.iX(this);
    return copy;
  }
}
}
