using System.Security.Cryptography;
namespace talvoria
{
/// <summary>An RSA cryptor.</summary>
internal sealed class RmU : RHH
{
  private RmD rsa;
  private int hashAlgorithm;
  private iTs certificate;
  private iTs signerCertificate;
  private iTs recipientCertificate;
  private RVO owner;
  protected internal RCD c;
  private RCD outputStream;
  private long totalBytes;
  private long processedBytes;
  private bool overwrite;
  private bool reverseByteOrder;
  private bool useOaep;
  private int keySize;
  private int saltLength;
  private bool usePss;
  private bool checkDigestInfo;
  private bool closeInput;
  private bool closeOutput;
  private bool closeInputStream;
  private bool closeOutputStream;
  private Rml key = new Rml();
  private Rml recipientKey = new Rml();
  private Rml signerKey = new Rml();
  protected internal RBf G = new RBf();
  private RBx signature = new RBx();
  private RBx hashValue = new RBx();
  private RBx inputFile = new RBx();
  private RBx outputFile = new RBx();
  private RBf inputData = new RBf();
  private RBx outputData = new RBx();
  private RBx oaepParams = new RBx();
  private RBx mgfHashAlgorithm = new RBx();

  /// <summary>Required initialization.</summary>
  /// <param name="context">Context object that this cryptor is part of.</param>
  /// <param name="cryptokiExtension">Extension object of the cryptoki library.</param>
  public RmU(object context, object cryptokiExtension) : base(cryptokiExtension)
  {
    if (context is RVO)
      owner = (RVO)context;
    keySize = 1024;
    // The provider is created at 1024 bits; Wp resizes it to keySize before generating.
    rsa = new RmD(RVi.s("rsa"), keySize);
    // A salt length of -1 is passed through to PSS unchanged; it can be replaced through the
    // SaltLength parameter.
    saltLength = -1;
    checkDigestInfo = true;
    closeInputStream = true;
    closeOutputStream = true;
    // Wz must come after the provider exists because it resets it, and it sets hashAlgorithm to 2.
    Wz();
    // Set after Wz, so a later Wg/Wz call leaves the MGF1 choice in place.
    mgfHashAlgorithm.q("SHA256");
  }

  /// <summary>Gets the hash value or message.</summary>
  /// <returns>
  /// The hash value or message.
  /// </returns>
  public byte[] Y() => hashValue.X();

  /// <summary>Sets the hash value or message.</summary>
  public void Y(byte[] value)
  {
    // Setting a hash drops every input source, so signing uses this value as given instead of
    // hashing data.
    c = null;
    inputData.a();
    inputFile.w();
    hashValue.h(value);
  }

  /// <summary>Gets the signature.</summary>
  /// <returns>
  /// The signature.
  /// </returns>
  public byte[] X() => signature.X();

  /// <summary>Sets the signature.</summary>
  public void X(byte[] value)
  {
    signature.h(value);
  }

  /// <summary>Gets the type of signing/encryption algorithm.</summary>
  /// <returns>
  /// Code for the algorithm type.
  /// </returns>
  public int D() => hashAlgorithm;

  /// <summary>Sets the type of signing/encryption algorithm.</summary>
  public void D(int value) => hashAlgorithm = value;

  /// <summary>Gets whether to use OAEP padding.</summary>
  /// <returns>
  /// True if OAEP is being used, false if it's not.
  /// </returns>
  public bool s() => useOaep;

  /// <summary>Sets whether to use OAEP padding.</summary>
  public void s(bool value) => useOaep = value;

  /// <summary>Gets whether to use PSS padding.</summary>
  /// <returns>
  /// True if PSS padding is being used, false if it's not.
  /// </returns>
  public bool T() => usePss;

  /// <summary>Sets whether to use PSS padding.</summary>
  public void T(bool value) => usePss = value;

  /// <summary>Gets the input data.</summary>
  /// <returns>
  /// The input data.
  /// </returns>
  public byte[] v() => inputData.h();

  /// <summary>Sets the input data.</summary>
  public void v(byte[] value)
  {
    // Setting input data clears any hash, so ComputeHashIfNeeded hashes the new data.
    hashValue.w();
    inputData.o(value);
  }

  /// <summary>Gets the output data.</summary>
  /// <returns>
  /// The output data.
  /// </returns>
  public byte[] p() => outputData.X();

  /// <summary>Gets the input file containing data to encrypt/decrypt.</summary>
  /// <returns>
  /// Path and name of the input file.
  /// </returns>
  public string g() => inputFile.f();

  /// <summary>Sets the input file containing data to encrypt/decrypt.</summary>
  public void p(string value)
  {
    hashValue.w();
    inputFile.q(value);
  }

  /// <summary>Gets the output file where data will be written to.</summary>
  /// <returns>
  /// Path and name of the output file.
  /// </returns>
  public string q() => outputFile.f();

  /// <summary>Sets the output file where data will be written to.</summary>
  public void g(string value) => outputFile.q(value);

  /// <summary>Gets whether to overwrite the output file if it already exists.</summary>
  /// <returns>
  /// True if overwriting output file is enabled, false if not.
  /// </returns>
  public bool h() => overwrite;

  /// <summary>Sets whether to overwrite the output file if it already exists.</summary>
  public void q(bool value) => overwrite = value;

  /// <summary>
  /// Gets whether to use the BinaryR/NetR1 or NetR2 method of reversing byte order.
  /// </summary>
  /// <returns>
  /// True if BinaryR/NetR1 is to be used, false if NetR2 is to be used.
  /// </returns>
  public bool e() => this.reverseByteOrder;

  /// <summary>
  /// Sets whether to use the BinaryR/NetR1 or NetR2 method of reversing byte order.
  /// </summary>
  public void h(bool value) => this.reverseByteOrder = value;

  /// <summary>Gets the MGF1 hash algorithm to use.</summary>
  /// <returns>
  /// Hash algorithm.
  /// </returns>
  public string M() => mgfHashAlgorithm.f();

  /// <summary>Sets the MGF1 hash algorithm to use.</summary>
  public void e(string value) => mgfHashAlgorithm.q(value);

  /// <summary>Gets the OAEP label.</summary>
  /// <returns>
  /// The OAEP label.
  /// </returns>
  public string z() => oaepParams.f();

  /// <summary>Sets the OAEP label.</summary>
  public void M(string value) => oaepParams.q(value);

  /// <summary>Sets the X.509 certificate of the key.</summary>
  public void z(iTs value) => certificate = value;

  /// <summary>Gets the X.509 certificate of the key.</summary>
  /// <returns>
  /// X.509 certificate.
  /// </returns>
  public iTs WY() => certificate;

  /// <summary>Sets the X.509 certificate of the signer.</summary>
  public void WY(iTs value) => signerCertificate = value;

  /// <summary>Gets the X.509 certificate of the signer.</summary>
  /// <returns>
  /// X.509 certificate.
  /// </returns>
  public iTs WX() => signerCertificate;

  /// <summary>Sets the X.509 certificate of the recipient.</summary>
  public void WX(iTs value) => recipientCertificate = value;

  /// <summary>Gets the X.509 certificate of the recipient.</summary>
  /// <returns>
  /// X.509 certificate.
  /// </returns>
  public iTs WD() => recipientCertificate;

  /// <summary>Gets the blob format of the key.</summary>
  /// <returns>
  /// The blob format of the key.
  /// </returns>
  public Rml Ws() => key;

  /// <summary>Sets the blob format of the key.</summary>
  public void WD(Rml value) => key = value;

  /// <summary>Gets the blob format of the signer key.</summary>
  /// <returns>
  /// The blob format of the signer key.
  /// </returns>
  public Rml WT() => signerKey;

  /// <summary>Sets the blob format of the signer key.</summary>
  public void Ws(Rml value) => signerKey = value;

  /// <summary>Gets the blob format of the recipient key.</summary>
  /// <returns>
  /// The blob format of the recipient key.
  /// </returns>
  public Rml Wv() => recipientKey;

  /// <summary>Sets the blob format of the recipient key.</summary>
  public void WT(Rml value) => recipientKey = value;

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
    if (p.w("UseOAEP"))
    {
      if (p.T())
        return useOaep.ToString();
      useOaep = p.U();
    }
    else if (p.w("UsePSS"))
    {
      if (p.T())
        return usePss.ToString();
      usePss = p.U();
    }
    else if (p.w("SaltLength"))
    {
      if (p.T())
        return saltLength.ToString();
      saltLength = p.D();
    }
    else if (p.w("KeySize"))
    {
      if (p.T())
        return keySize.ToString();
      keySize = p.D();
    }
    else if (p.w("ExchangeAlgorithm") && p.T())
      return "RSA-PKCS1-KeyEx";
    else if (p.w("SignatureAlgorithm") && p.T())
      return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
    else if (p.w("CloseInputStreamAfterProcessing"))
    {
      if (p.T())
        return this.closeInputStream.ToString();
      this.closeInputStream = p.U();
    }
    else if (p.w("CloseOutputStreamAfterProcessing"))
    {
      if (p.T())
        return closeOutputStream.ToString();
      closeOutputStream = p.U();
    }
    else if (p.w("KeyFormat"))
    {
      // KeyFormat applies to all three key blobs at once, but a query reports only the main key's
      // format.
      if (p.T())
        return key.f().ToString();
      key.z(p.D());
      signerKey.z(p.D());
      recipientKey.z(p.D());
    }
    else if (p.w("UseFIPSCompliantAPI"))
    {
      if (p.T())
        return base.QZ(p);
      // The provider is rebuilt only when the FIPS setting actually changes, using the current
      // keySize; any loaded key is lost.
      if (RHH.lak != p.U())
      {
        base.QZ(p);
        rsa = new RmD(RVi.s("rsa"), keySize);
      }
    }
    else if (p.w("MGF1HashAlgorithm"))
    {
      if (p.T())
        return M();
      this.e(p.w());
    }
    else if (p.w("OAEPparams"))
    {
      if (p.T())
        return this.z();
      M(p.w());
    }
    else if (p.w("CheckDigestInfo"))
    {
      if (p.T())
        return checkDigestInfo.ToString();
      checkDigestInfo = p.U();
    }
    else
      return base.QZ(p);
    return "";
  }

  /// <summary>Generates an RSA key pair.</summary>
  public void Wp()
  {
    try
    {
      // Applies the configured size so a KeySize parameter set earlier takes effect on generation.
      SetKeySize(keySize);
      rsa.T();
      // The exported parameters include the private part, so the stored key can both sign and
      // decrypt.
      System.Security.Cryptography.RSAParameters parameters = rsa.Vy(true, false);
      key.ic(parameters);
    }
    catch (YV e)
    {
      throw new RBi(e);
    }
  }

  /// <summary>Performs the required common operations before a new operation is started.</summary>
  public void Wg() => Wz();

  /// <summary>Performs the RSA encryption with the parameters specified.</summary>
  public void Wq()
  {
    RBx input = new RBx();
    RBx output = new RBx();
    string hashName = RVi.n(hashAlgorithm);
    RBx label = new RBx();
    // The label is used only with OAEP and a non-empty value; otherwise an empty label buffer is
    // passed.
    if (useOaep && oaepParams.n() > 0)
      RVi.T(oaepParams.f(), label);
    // Encryption uses the main key (or its certificate); decryption below uses the recipient key
    // instead.
    this.LoadKey();
    this.OpenStreams();
    try
    {
      ReadInput(input);
      // Input is reversed before encrypting here, while decryption reverses after, so the two
      // remain mirror images.
      if (this.reverseByteOrder)
      {
        RVi.T(input.f(), output);
        input.K(output.X(), output.n());
        output.w();
      }
      output.X(rsa.h(input.X(), useOaep, label.X(), hashName, mgfHashAlgorithm.f()));
      outputStream.PC(output.X());
    }
    catch (System.IO.IOException e)
    {
      throw new RBi(104, "An I/O exception has occurred: " + RBi.U(e));
    }
    catch (YV e)
    {
      throw new RBi(e);
    }
    finally
    {
      // Streams are closed on success and failure; for an in-memory sink this is also when
      // outputData gets the result.
      CloseStreams();
    }
  }

  /// <summary>Performs the RSA decryption with the parameters specified.</summary>
  public void Wh()
  {
    RBx input = new RBx();
    RBx output = new RBx();
    string hashName = RVi.n(hashAlgorithm);
    RBx label = new RBx();
    if (useOaep && oaepParams.n() > 0)
      RVi.T(oaepParams.f(), label);
    // Decryption loads the recipient key with private parts; the certificate path, if used, gives
    // only the public part.
    LoadPeerKey(true);
    this.OpenStreams();
    try
    {
      ReadInput(input);
      output.X(rsa.L(input.X(), useOaep, label.X(), hashName, mgfHashAlgorithm.f()));
      if (this.reverseByteOrder)
      {
        input.K(output.X(), output.n());
        output.w();
        RVi.T(input.X(), input.n(), output);
      }
      outputStream.PC(output.X());
    }
    catch (System.IO.IOException e)
    {
      throw new RBi(104, "An I/O exception has occurred: " + RBi.U(e));
    }
    catch (YV e)
    {
      throw new RBi(e);
    }
    finally
    {
      CloseStreams();
    }
  }

  /// <summary>Performs RSA signature generation with the parameters specified.</summary>
  public void We()
  {
    ComputeHashIfNeeded();
    this.Sign();
  }

  /// <summary>Performs RSA signature verification with the parameters specified.</summary>
  public bool WM()
  {
    ComputeHashIfNeeded();
    return this.VerifySignature();
  }

  /// <summary>Sets an alternative source for key data.</summary>
  public void Wv(RCD value) { hashValue.w(); c=value; }
  
  /// <summary>Sets an alternative output stream for the result.</summary>
  public void Wp(RCD value) => outputStream = value;
  
  /// <summary>
  /// Resets to a fresh operation: clears keys, data and certificates-free state, closes streams and
  /// restores hash code 2; certificates, key size, salt length and MGF1 hash are left as set.
  /// </summary>
  protected internal void Wz()
  {
    rsa.T();
    this.G.a();
    key.R();
    recipientKey.R();
    signerKey.R();
    hashValue.w();
    signature.w();
    inputData.a();
    outputData.w();
    inputFile.w();
    outputFile.w();
    CloseStreams();
    hashAlgorithm = 2;
    useOaep = false;
    overwrite = false;
    this.reverseByteOrder = false;
    usePss = false;
    totalBytes = 0L;
    processedBytes = 0L;
  }

  private void LoadKey()
  {
    bool hasCertificate = certificate != null;
    // A certificate is used only when the key blob is empty; an explicitly set key always takes
    // priority.
    if (key.v() && !hasCertificate)
      throw new RBi(102, "No Key specified.");
    System.Security.Cryptography.RSAParameters parameters;
    parameters = default(System.Security.Cryptography.RSAParameters);
    if (hasCertificate && key.v())
      parameters = GetCertificateKey(certificate, false);
    else
      key.iE(ref parameters);
    try
    {
      rsa.I(parameters);
    }
    catch (YV e)
    {
      throw new RBi(e);
    }
    // keySize follows the loaded key, so a later Wp regenerates at that size unless KeySize is set
    // again.
    keySize = rsa.R();
  }

  private void LoadPeerKey(bool decrypt)
  {
    bool hasSignerCertificate = signerCertificate != null;
    bool hasRecipientCertificate = recipientCertificate != null;
    // Each direction needs either its key blob or its certificate; the other peer's absence is not
    // checked.
    if (decrypt && recipientKey.v() && !hasRecipientCertificate)
      throw new RBi(102, "No RecipientKey specified.");
    if (!decrypt && signerKey.v() && !hasSignerCertificate)
      throw new RBi(102, "No SignerKey specified.");
    System.Security.Cryptography.RSAParameters parameters;
    parameters = default(System.Security.Cryptography.RSAParameters);
    if (decrypt)
    {
      if (hasRecipientCertificate && recipientKey.v())
        parameters = GetCertificateKey(recipientCertificate, true);
      else
        recipientKey.iE(ref parameters);
    }
    else if (hasSignerCertificate && signerKey.v())
      parameters = GetCertificateKey(signerCertificate, true);
    else
      signerKey.iE(ref parameters);
    try
    {
      rsa.I(parameters);
    }
    catch (YV e)
    {
      throw new RBi(e);
    }
    keySize = rsa.R();
  }

  private void ComputeHashIfNeeded()
  {
    // Any input source causes hashing, which overwrites a hash set earlier; with none, a preset
    // hash must exist or code 113 is raised.
    if (inputFile.n() > 0 || inputData.w() > 0 || c != null)
    {
      ComputeHash(hashValue);
      if (this.reverseByteOrder)
      {
        RBx reversed = new RBx();
        RVi.T(hashValue.X(), hashValue.n(), reversed);
        hashValue.K(reversed.X(), reversed.n());
      }
    }
    else if (hashValue.n() <= 0)
      throw new RBi(113, "Input data or HashValue must be specified.");
  }

  private System.Security.Cryptography.RSAParameters GetCertificateKey(iTs source, bool publicOnly)
  {
    try
    {
      // Any failure, including a non-RSA certificate, is reported as code 121.
      System.Security.Cryptography.RSAParameters parameters = (System.Security.Cryptography.RSAParameters)iTi.M(source, publicOnly);
      Yx.jt(ref parameters);
      return parameters;
    }
    catch (System.Exception)
    {
      throw new RBi(121, "The specified certificate is not suitable for this operation.");
    }
  }

  private void OpenStreams()
  {
    totalBytes = processedBytes = 0L;
    // The existence check applies only when writing to a file this class opens itself.
    if (outputStream == null && outputFile.n() > 0 && !overwrite && RVi.h(outputFile.f()))
      throw new RBi(111, "OutputFile already exists and Overwrite is False.");
    // Streams passed in by the caller are closed only if the matching close setting is on; ones
    // opened here are always closed.
    closeInput = closeOutput = false;
    if (c == null)
    {
      closeInput = true;
      if (inputFile.n() > 0)
      {
        try
        {
          c = new RCH(inputFile.f());
        }
        catch (System.IO.FileNotFoundException e)
        {
          throw new RBi(RHH.X, "An I/O exception has occurred: " + RBi.U(e));
        }
      }
      else
        c = new RCj(inputData.h());
    }
    else
      closeInput = this.closeInputStream;
    try
    {
      totalBytes = c.tS();
    }
    catch (System.Exception)
    {
      // An unknown length disables the percentage, so progress reports -1.
      totalBytes = -1L;
    }
    if (outputStream == null)
    {
      closeOutput = true;
      if (outputFile.n() > 0)
      {
        try
        {
          outputStream = new RCB(outputFile.f());
        }
        catch (System.IO.FileNotFoundException e)
        {
          throw new RBi(O, "An I/O exception has occurred: " + RBi.U(e));
        }
      }
      else
        outputStream = new RCQ();
    }
    else
      closeOutput = closeOutputStream;
  }

  private void CloseStreams()
  {
    try
    {
      if (closeInput && c != null)
      {
        c.tG();
        c = null;
      }
      if (closeOutput && outputStream != null)
      {
        // The in-memory result is copied out before closing, since closing releases the buffer.
        if (outputStream is RCQ)
          outputData.h(((RCQ)outputStream).X());
        outputStream.tG();
        outputStream = null;
      }
    }
    catch (System.IO.IOException)
    {
      throw new RBi(304, "Error writing data.");
    }
  }

  private void ComputeHash(RBx result)
  {
    string hashName = RVi.n(hashAlgorithm);
    byte[] buffer = new byte[RHH.W];
    int count = 0;
    this.OpenStreams();
    try
    {
      System.Security.Cryptography.HashAlgorithm hash = Yx.jU(hashName);
      do
      {
        count = c.kP(buffer);
        if (count > 0)
          RVi.c(hash, buffer, count, false, result);
        WM(count);
      }
      while (count > 0);
      // The final call with zero bytes finishes the digest and writes the result.
      RVi.c(hash, RHH.kzw, 0, true, result);
    }
    catch (System.IO.IOException e)
    {
      throw new RBi(104, "An I/O exception has occurred: " + RBi.U(e));
    }
    catch (YV e)
    {
      throw new RBi(106, RBi.U(e));
    }
    finally
    {
      CloseStreams();
    }
  }

  private void Sign()
  {
    string hashName = RVi.n(hashAlgorithm);
    this.LoadKey();
    // Cleared first so a failed signing leaves no stale signature.
    signature.w();
    try
    {
      if (this.reverseByteOrder)
      {
        RBx reversedSignature = new RBx();
        RBx reversedHash = new RBx();
        RVi.T(hashValue.f(), reversedHash);
        reversedSignature.h(rsa.I(reversedHash.X(), hashName, usePss, saltLength));
        RVi.T(reversedSignature.X(), reversedSignature.n(), signature);
      }
      else
        signature.h(rsa.I(hashValue.X(), hashName, usePss, saltLength));
    }
    catch (YV e)
    {
      throw new RBi(e);
    }
  }

  private bool VerifySignature()
  {
    string hashName = RVi.n(hashAlgorithm);
    RBx hash = new RBx();
    RBx signatureData = new RBx();
    LoadPeerKey(false);
    // Checked after loading the key, so a missing key is reported before a missing signature.
    if (signature.n() <= 0)
      throw new RBi(124, "HashSignature must be specified.");
    if (this.reverseByteOrder)
    {
      RVi.T(signature.f(), signatureData);
      RVi.T(hashValue.f(), hash);
    }
    else
    {
      hash.K(hashValue.X(), hashValue.n());
      signatureData.K(signature.X(), signature.n());
    }
    try
    {
      return rsa.K(hash.X(), hashName, signatureData.X(), usePss, saltLength, checkDigestInfo);
    }
    catch (YV e)
    {
      throw new RBi(e);
    }
  }

  private void ReadInput(RBx data)
  {
    byte[] buffer = new byte[RHH.W];
    int count = 0;
    do
    {
      count = c.kP(buffer);
      if (count > 0)
        data.J(buffer, count);
    }
    while (count > 0);
  }

  private void SetKeySize(int size) { rsa.X(size); }
  
  public void WM(long count)
  {
    if (count <= 0L)
      return;
    processedBytes += count;
    int percent = -1;
    if (totalBytes > 0L)
    {
      // Multiplies before dividing to keep integer precision; 512 of 2048 bytes gives 25, capped
      // at 100 if more was read than reported.
      percent = (int)(processedBytes * 100L / totalBytes);
      if (percent > 100)
        percent = 100;
    }
    J(processedBytes, percent);
  }
  
  public override void FG(int code, string message) { if (owner != null) owner.OE(code, message); }
  
  public void J(long bytes, int percent) { if (owner != null) owner.OQ(bytes, percent); }
}
}
