using System;
using System.Globalization;

namespace talvoria
{
internal sealed class Rsk : RHH
{
  public const string E = "yyyy-MM-ddTHH:mm:ss.fffZ";
  public const string Q = "http://schemas.xmlsoap.org/soap/envelope/";
  public const string hnq = "http://www.w3.org/2003/05/soap-envelope";
  public const string H = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
  public const string l = "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd";
  public const string b = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
  public const string hnr = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
  public const string u = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0";
  public const string C = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest";
  public const string W = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText";
  public const string hns = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#UsernameToken";
  public const string hnt = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
  public const string hnu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509SubjectKeyIdentifier";
  public const string m = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1";
  public const string hnv = "http://www.w3.org/1999/XMLSchema";
  public const string O = "http://www.w3.org/1999/XMLSchema-instance";
  public const string P = "http://www.w3.org/2000/09/xmldsig#";
  public const string hnw = "http://www.w3.org/2001/04/xmlenc#";
  public const string k = "http://www.w3.org/2009/xmlenc11#";
  public const string hnx = "http://www.w3.org/2001/04/xmlenc#Content";
  public const string hny = "http://www.w3.org/2001/10/xml-exc-c14n#";
  public const string V = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
  public const string hnz = "soapenv";
  public const int hoa = 1;
  public const int hob = 2;
  public const int q = 1;
  public const int hoc = 0;
  public const int hod = 2;
  public const int hoe = 1;
  public const int hof = 0;
  public const string y = ".log";
  public const string F = ".in";
  public const string hog = ".out";
  public const string QE = ".ieb";
  public const string QQ = ".oeb";
  public const string Qa = ".decrypted";
  public const string QH = "all";
  public const string Ql = "log";
  public const string Qb = "Outgoing";
  public const string QI = "Incoming";
  public const string Qu = "IncomingMessage";
  public const string QC = "OutgoingMessage";
  public const string QW = "AESCBC128";
  public const string Qg = "AESCBC192";
  public const string Qs = "AESCBC256";
  public const int t = 0;
  public const int hoh = 1;
  public const int hoi = 2;
  public const int hoj = 3;
  private const int OpNone = 0;
  private const int OpReset = 1;
  private const int OpEncodeFirst = 2;
  private const int OpEncodeSecond = 3;
  private const int OpEncodeThird = 4;
  private const int OpDecodeFirst = 5;
  private const int OpDecodeSecond = 6;
  private const int OpDecodeThird = 7;
  private const string DefaultEncoding = "UTF-8";
  private const int TokenFormatX509 = 1;
  private const int TokenFormatPkiPath = 3;
  private const int ErrorUnsupportedSignatureAlgorithm = 601;
  private const int ErrorNotImplemented = 702;
  private const int ErrorInvalidParameter = 1201;
  private const int ErrorIo = 1224;
  private const int ErrorPartNotFound = 1225;
  private const int ErrorSoapDecode = 1226;
  private const int ErrorVerifySignature = 1227;
  private const int ErrorUnknownReference = 1228;
  private const int ErrorInvalidSignature = 1229;
  private const int ErrorInvalidKey = 1230;
  private const int ErrorInvalidMessage = 1231;
  private const int ErrorUnsupportedReference = 1232;
  private const int ErrorSignature = 1233;
  private const int ErrorEncrypt = 1235;
  private const int ErrorDecrypt = 1236;
  private const int ErrorDigest = 1237;
  private const int ErrorKeyResolution = 1238;
  private const int ErrorNoPassword = 1241;
  private const int ErrorInvalidUser = 1242;
  private const int ErrorComponentBusy = 1243;
  private const int ErrorKeyEncoding = 1244;
  private Rsi rootPart;
  private RCD inputStream;
  private ixU partReader;
  private RCD outputStream;
  private bool encryptHeaderPayload;
  private bool transformHeaderPayload;
  private bool transformBodyPayload;
  private int logLevel = 1;
  private iNz xmlParser;
  private iwG xmlWriter;
  private bool wasDecrypted;
  private bool wasVerified;
  private bool useUsernameToken;
  private int passwordType;
  private byte[] leadingBytes = RHH.kzw;
  private RBV rootSoap = new RBV();
  private string encoding = "UTF-8";
  private RCi attachments = new RCi();
  private RBx contentType = new RBx();
  private RBx startId = new RBx();
  private RBx boundary = new RBx();
  private RBV headerPayload = new RBV();
  private RBx headerPayloadId = new RBx();
  private bool signHeaderPayload = true;
  private RBV bodyPayload = new RBV();
  private string bodyPayloadChildId = "";
  private bool encryptBodyPayload = true;
  private RBx securityPath = new RBx();
  private RBx usernameTokenPath = new RBx();
  private RCi encryptedKeyIds = new RCi();
  private RCi encryptedKeyPaths = new RCi();
  private RCi decryptedKeys = new RCi();
  private RCi debugKeyIds = new RCi();
  private RCi debugKeys = new RCi();
  private RCi tokenIds = new RCi();
  private RCi tokenValueTypes = new RCi();
  private RCi tokenValues = new RCi();
  private RBx actor = new RBx();
  private int soapVersion = 2;
  private string soapPrefix = "soapenv";
  private string wssePrefix = "wsse";
  private string wsuPrefix = "wsu";
  private string encryptionAlgorithm = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
  private bool usePasswordNonce = true;
  private string keyEncryptionAlgorithm = "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p";
  private string keyDigestAlgorithm = "SHA256";
  private string mgfAlgorithm = "SHA1";
  private string oaepParams = "";
  private string digestAlgorithm = "http://www.w3.org/2001/04/xmlenc#sha256";
  private string signatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
  private RBx partOptions = new RBx();
  private string userName = "";
  private string password = "";
  private string securityRole = "";
  private RBx messageHeaders = new RBx();
  private int signingTokenFormat;
  private int encryptionTokenFormat;
  private string inclusivePrefixes = "";
  private bool buildInclusiveNamespaces = true;
  private RCi extraSecurityElements = new RCi();
  private int rootPartEncoding = 4;
  private RCi signerCaCerts = new RCi();
  private bool normalizeIssuerSubject;
  private bool checkSignerChain;
  private string requiredElement = "";
  private int timestampTtl;
  private bool signTimestamp;
  private bool excludeBodyIdForUnsigned;
  private bool enableSendingSoap;
  private bool skipHeadingEmptyLines;
  private bool keyInfoOption;
  private bool requireSigningCert = true;
  private iTs signerCert;
  private RCi recipientCerts = new RCi();
  private iTs certificate;
  private iTs signingCert;
  private iBC logSink;
  private RRN eventHandler;
  private string logFilter = "all";
  private int currentOperation;
  public Rsk(object handler, object context) : base(context)
  {
    if (handler is RRN)
    {
      this.eventHandler = (RRN) handler;
    }
    this.xmlParser = new iNz(handler, context);
    this.xmlWriter = new iwG(handler, context);
    this.xmlWriter.R("");
    this.xmlWriter.v("");
  }
  public bool X()
  {
    return this.keyInfoOption;
  }
  public void M(bool value)
  {
    this.keyInfoOption = value;
  }
  public void D(bool value)
  {
    this.enableSendingSoap = value;
  }
  public bool K()
  {
    return this.enableSendingSoap;
  }
  public void L(bool value)
  {
    this.excludeBodyIdForUnsigned = value;
  }
  public void e(string value)
  {
    this.requiredElement = value;
  }
  public void B(bool value)
  {
    this.checkSignerChain = value;
  }
  public bool I()
  {
    return this.checkSignerChain;
  }
  public void v(RCi certs)
  {
    this.signerCaCerts.Clear();
    this.signerCaCerts.p(certs);
  }
  public int g()
  {
    return this.rootPartEncoding;
  }
  public void R(int value)
  {
    this.rootPartEncoding = value;
  }
  public int D()
  {
    return this.extraSecurityElements.T();
  }
  public void n(int count)
  {
    this.extraSecurityElements.U(count);
  }
  public string K(int index)
  {
    if (index >= 0 && index < this.extraSecurityElements.T())
    {
      return (string) this.extraSecurityElements.s(index);
    }
    return "";
  }
  public void s(int index, string value)
  {
    if (index >= 0 && index < this.extraSecurityElements.T())
    {
      this.extraSecurityElements.Y((object) value, index);
    }
  }
  public bool n()
  {
    return this.normalizeIssuerSubject;
  }
  public void I(bool value)
  {
    this.normalizeIssuerSubject = value;
  }
  public bool J()
  {
    return this.buildInclusiveNamespaces;
  }
  public void o(bool value)
  {
    this.buildInclusiveNamespaces = value;
  }
  public int o()
  {
    return this.signingTokenFormat;
  }
  public void f(int value)
  {
    this.signingTokenFormat = value;
  }
  public int f()
  {
    return this.encryptionTokenFormat;
  }
  public void w(int value)
  {
    this.encryptionTokenFormat = value;
  }
  public iTs a()
  {
    return this.certificate;
  }
  public void z(iTs value)
  {
    this.certificate = value;
  }
  public iTs p()
  {
    return this.signerCert;
  }
  public void jM(iTs value)
  {
    this.signerCert = value;
  }
  public RCi R()
  {
    return this.recipientCerts;
  }
  public void jj(RCi value)
  {
    this.recipientCerts = value;
  }
  public string v()
  {
    return this.encryptionAlgorithm;
  }
  public void jt(string value)
  {
    string algorithm;
    if (value.StartsWith("http://", System.StringComparison.Ordinal))
    {
      this.encryptionAlgorithm = value;
      return;
    }
    algorithm = value.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
    algorithm = RHz.L(algorithm);
    if (algorithm.Equals(QW) || algorithm.Equals("AES") || algorithm.Equals("2.16.840.1.101.3.4.1.2"))
    {
      algorithm = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
    }
    else if (algorithm.Equals(Qg) || algorithm.Equals("2.16.840.1.101.3.4.1.22"))
    {
      algorithm = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
    }
    else if (algorithm.Equals(Qs) || algorithm.Equals("2.16.840.1.101.3.4.1.42"))
    {
      algorithm = "http://www.w3.org/2001/04/xmlenc#aes256-cbc";
    }
    else if (algorithm.Equals("3DES"))
    {
      algorithm = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
    }
    else if (algorithm.Equals("DES"))
    {
      algorithm = "http://www.w3.org/2001/04/xmlenc#des-cbc";
    }
    else if (algorithm.Equals("AESGCM128") || algorithm.Equals("AES128GCM") || algorithm.Equals("2.16.840.1.101.3.4.1.6"))
    {
      algorithm = "http://www.w3.org/2009/xmlenc11#aes128-gcm";
    }
    else if (algorithm.Equals("AESGCM192") || algorithm.Equals("AES192GCM") || algorithm.Equals("2.16.840.1.101.3.4.1.26"))
    {
      algorithm = "http://www.w3.org/2009/xmlenc11#aes192-gcm";
    }
    else if (algorithm.Equals("AESGCM256") || algorithm.Equals("AES256GCM") || algorithm.Equals("2.16.840.1.101.3.4.1.46"))
    {
      algorithm = "http://www.w3.org/2009/xmlenc11#aes256-gcm";
    }
    else
    {
      algorithm = "http://www.w3.org/2001/04/xmlenc#tripledes-cbc";
    }
    this.encryptionAlgorithm = algorithm;
  }
  public string s()
  {
    return this.keyDigestAlgorithm;
  }
  public void jx(string value)
  {
    this.keyDigestAlgorithm = value;
  }
  public string T()
  {
    return this.mgfAlgorithm;
  }
  public void jC(string value)
  {
    this.oaepParams = value;
  }
  public string lX()
  {
    return this.oaepParams;
  }
  public void ju(string value)
  {
    this.mgfAlgorithm = value;
  }
  public RCi ll()
  {
    return this.attachments;
  }
  public void jD(RCi value)
  {
    this.attachments = value;
  }
  public int lK()
  {
    throw new RBi(ErrorNotImplemented, "Not implemented.");
  }
  public void jL(int value)
  {
    throw new RBi(ErrorNotImplemented, "Not implemented.");
  }
  public string lI()
  {
    return "";
  }
  public void je(string value)
  {
  }
  public string lW()
  {
    return "";
  }
  public void jy(string value)
  {
  }
  public string lg()
  {
    if (this.messageHeaders.n() == 0)
    {
      this.xj(this.messageHeaders);
    }
    return this.messageHeaders.ToString();
  }
  public void jB(string value)
  {
    this.messageHeaders.q(value);
  }
  public bool lD()
  {
    return this.requireSigningCert;
  }
  public void jv(bool value)
  {
    this.requireSigningCert = value;
  }
  public string lb()
  {
    return this.keyEncryptionAlgorithm;
  }
  public void jG(string value)
  {
    if (!RHz.It(value, "http://www.w3.org/2001/04/xmlenc#rsa-1_5") && !RHz.It(value, "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p") && !RHz.It(value, "http://www.w3.org/2009/xmlenc11#rsa-oaep"))
    {
      Fail(ErrorEncrypt, "Invalid KeyEncryptionAlgorithm: " + value);
    }
    this.keyEncryptionAlgorithm = value;
  }
  public int ln()
  {
    return this.timestampTtl;
  }
  public void jR(int value)
  {
    this.timestampTtl = value;
  }
  public bool lJ()
  {
    return this.signTimestamp;
  }
  public void jn(bool value)
  {
    this.signTimestamp = value;
  }
  public void lE()
  {
    RunOperation(OpDecodeFirst);
  }
  public void lo()
  {
    RunOperation(OpDecodeThird);
  }
  public void lQ()
  {
    RunOperation(OpEncodeFirst);
  }
  public void lf()
  {
    RunOperation(OpReset);
  }
  public void jH(RCD stream)
  {
    this.inputStream = stream;
  }
  public void jK(RCD stream)
  {
    this.outputStream = stream;
  }
  public void la()
  {
    RunOperation(OpEncodeSecond);
  }
  public void lp()
  {
    RunOperation(OpEncodeThird);
  }
  public void ly()
  {
    RunOperation(OpDecodeSecond);
  }
  protected internal override string QZ(RHB config)
  {
    if (config.w("SOAPPrefix"))
    {
      if (config.T())
      {
        return KR() ?? "";
      }
      tI(config.e());
    }
    else if (config.w("SignerCACert"))
    {
      if (config.T())
      {
        return "";
      }
      string cert = config.w();
      if (cert.StartsWith("+", System.StringComparison.Ordinal))
      {
        this.signerCaCerts.Add((object) RHz.IM(cert, 1));
      }
      else
      {
        this.signerCaCerts.Clear();
        this.signerCaCerts.Add((object) cert);
      }
    }
    else if (config.w("DebugSymmetricKey"))
    {
      if (config.T())
      {
        return "";
      }
      string entry = config.w();
      int separator = entry.IndexOf("|", System.StringComparison.Ordinal);
      string keyId = RHz.Nv(entry, 0, separator);
      string key = RHz.IM(entry, separator + 1);
      this.debugKeyIds.Add((object) keyId);
      this.debugKeys.Add((object) key);
    }
    else if (config.w("TransformSoapHeaderPayload"))
    {
      if (config.T())
      {
        return this.transformHeaderPayload.ToString() ?? "";
      }
      this.transformHeaderPayload = config.U();
    }
    else if (config.w("TransformSoapBodyPayload"))
    {
      if (config.T())
      {
        return this.transformBodyPayload.ToString() ?? "";
      }
      this.transformBodyPayload = config.U();
    }
    else if (config.w("SignSoapHeaderPayload"))
    {
      if (config.T())
      {
        return this.signHeaderPayload.ToString() ?? "";
      }
      this.signHeaderPayload = config.U();
    }
    else if (config.w("EncryptSoapBodyPayload"))
    {
      if (config.T())
      {
        return this.encryptBodyPayload.ToString() ?? "";
      }
      this.encryptBodyPayload = config.U();
    }
    else if (config.w("NormalizeIssuerSubject"))
    {
      if (config.T())
      {
        return n().ToString() ?? "";
      }
      I(config.U());
    }
    else if (config.w("RootSoapContent"))
    {
      if (config.T())
      {
        return Kl() ?? "";
      }
    }
    else if (config.w("rootSoapEncoding"))
    {
      if (config.T())
      {
        return this.encoding ?? "";
      }
    }
    else if (config.w("requiredElement"))
    {
      if (config.T())
      {
        return this.requiredElement ?? "";
      }
      this.requiredElement = config.e();
    }
    else if (config.w("SigningSecurityTokenFormat"))
    {
      if (config.T())
      {
        return o().ToString() ?? "";
      }
      f(config.D());
    }
    else if (config.w("EncryptionSecurityTokenFormat"))
    {
      if (config.T())
      {
        return f().ToString() ?? "";
      }
      this.w(config.D());
    }
    else if (config.w("SoapVer"))
    {
      if (config.T())
      {
        return KH().ToString() ?? "";
      }
      to(config.D());
    }
    else if (config.w("UsePasswordNonce"))
    {
      if (config.T())
      {
        return IE().ToString() ?? "";
      }
      xB(config.U());
    }
    else if (config.w("SigningSoapBodyPayloadChildId"))
    {
      if (config.T())
      {
        return this.bodyPayloadChildId ?? "";
      }
      this.bodyPayloadChildId = config.e();
    }
    else if (config.w("signTTL"))
    {
      if (config.T())
      {
        return this.signTimestamp.ToString() ?? "";
      }
      this.signTimestamp = config.U();
    }
    else if (config.w("buildInclusiveNamespaces"))
    {
      if (config.T())
      {
        return this.buildInclusiveNamespaces.ToString() ?? "";
      }
      this.buildInclusiveNamespaces = config.U();
    }
    else if (config.w("ExcludeBodyIdForUnsignedMsg"))
    {
      if (config.T())
      {
        return this.excludeBodyIdForUnsigned.ToString() ?? "";
      }
      this.excludeBodyIdForUnsigned = config.U();
    }
    else if (config.w("EnableSendingSoap"))
    {
      if (config.T())
      {
        return this.enableSendingSoap.ToString() ?? "";
      }
      this.enableSendingSoap = config.U();
    }
    else if (config.w("SkipHeadingEmptyLines"))
    {
      if (config.T())
      {
        return this.skipHeadingEmptyLines.ToString() ?? "";
      }
      this.skipHeadingEmptyLines = config.U();
    }
    else
    {
      return base.QZ(config);
    }
    return "";
  }
  private void EncodeMessage()
  {
    lg();
    try
    {
      KZ();
    }
    catch (System.IO.IOException ex)
    {
      FailWith(ErrorIo, ex);
    }
  }
  private void DecodeMessage()
  {
    KI();
    KE();
  }
  private void OnOperationStart()
  {
  }
  private void OnOperationEnd()
  {
  }
  private void OnDecodeStart()
  {
  }
  private void OnEncodeStart()
  {
  }
  private void RunOperation(int operation)
  {
    if (this.currentOperation != OpNone)
    {
      throw new RBi(ErrorComponentBusy, "Component is busy.");
    }
    RBi error = null;
    try
    {
      this.currentOperation = operation;
      if (this.currentOperation != OpNone && this.currentOperation != OpReset)
      {
        OnOperationStart();
      }
      switch (this.currentOperation)
      {
        case OpNone:
        case OpReset:
          KX();
          break;
        case OpEncodeFirst:
        case OpEncodeSecond:
        case OpEncodeThird:
          this.LogInfo("Starting SOAP encoding");
          OnEncodeStart();
          EncodeMessage();
          this.LogInfo("Finished SOAP encoding");
          break;
        case OpDecodeFirst:
        case OpDecodeSecond:
        case OpDecodeThird:
          this.LogInfo("Starting SOAP decoding");
          OnDecodeStart();
          DecodeMessage();
          this.LogInfo("Finished SOAP decoding");
          break;
      }
    }
    catch (RBi ex)
    {
      error = ex;
    }
    finally
    {
      if (error != null)
      {
        this.w(error.U(), error.T());
      }
      if (this.currentOperation != OpNone && this.currentOperation != OpReset)
      {
        OnOperationEnd();
      }
      this.currentOperation = OpNone;
    }
    if (error != null)
    {
      throw error;
    }
  }
  public RCi ls()
  {
    return this.attachments;
  }
  public string lT()
  {
    return this.boundary.f();
  }
  public string lZ()
  {
    return this.logFilter;
  }
  public void jQ(string value)
  {
    this.logFilter = value;
  }
  public void KX()
  {
    this.currentOperation = OpNone;
    for (int index = 0; index < this.attachments.T(); index++)
    {
      ((Rsi) this.attachments.s(index)).md();
    }
    this.attachments.Clear();
    if (this.rootPart != null)
    {
      this.rootPart.md();
      this.rootPart = null;
    }
    this.leadingBytes = RHH.kzw;
    this.rootSoap.B();
    this.encoding = DefaultEncoding;
    this.inputStream = null;
    this.partReader = null;
    this.outputStream = null;
    this.contentType.w();
    this.startId.w();
    this.boundary.w();
    this.headerPayload.B();
    this.headerPayloadId.w();
    this.encryptHeaderPayload = false;
    this.signHeaderPayload = true;
    this.bodyPayload.B();
    this.encryptBodyPayload = true;
    this.securityPath.w();
    this.usernameTokenPath.w();
    this.encryptedKeyIds.Clear();
    this.encryptedKeyPaths.Clear();
    this.decryptedKeys.Clear();
    this.tokenIds.Clear();
    this.tokenValueTypes.Clear();
    this.tokenValues.Clear();
    this.xmlParser.Nd();
    this.logLevel = Rsk.hoa;
    this.logFilter = Rsk.QH;
    this.wasDecrypted = false;
    this.wasVerified = false;
    this.userName = "";
    this.securityRole = "";
    this.inclusivePrefixes = "";
    this.useUsernameToken = false;
    this.usePasswordNonce = true;
    this.wssePrefix = "wsse";
    this.wsuPrefix = "wsu";
    this.messageHeaders.w();
    this.signingTokenFormat = 0;
    this.encryptionTokenFormat = 0;
    tI(Rsk.hnz);
    this.buildInclusiveNamespaces = true;
    this.debugKeyIds.Clear();
    this.debugKeys.Clear();
    this.transformHeaderPayload = false;
    this.transformBodyPayload = false;
    this.excludeBodyIdForUnsigned = false;
    this.timestampTtl = 0;
    this.signTimestamp = false;
  }
  public string Kl()
  {
    return this.rootSoap.q();
  }
  public RCi KK()
  {
    return this.attachments;
  }
  public void jI(iBC sink)
  {
    this.logSink = sink;
  }
  private bool ReadPartHeaders(Rsi part)
  {
    return RsT.K(part, this.leadingBytes, base.u);
  }
  public void jo(string value)
  {
    this.contentType.q(value);
    this.leadingBytes = this.contentType.X();
    Rsi headerPart = null;
    try
    {
      try
      {
        headerPart = new Rsi();
        headerPart.p(this.partOptions.f());
      }
      catch (System.IO.IOException ex)
      {
        FailWith(ErrorIo, ex);
      }
      ReadPartHeaders(headerPart);
      RBx headers = new RBx();
      headerPart.pn(headers);
      RCi parameters = iki.f(headers.f());
      for (int index = 0; index < parameters.T(); index++)
      {
        iki parameter = (iki) parameters.v(index);
        if (parameter.o("start"))
        {
          this.startId.q(ifT.U(parameter.g()));
          if (this.startId.Af("<") && this.startId.z(">"))
          {
            this.startId.R(1);
            this.startId.Gf(this.startId.n() - 1);
          }
        }
        else if (parameter.o("boundary"))
        {
          this.boundary.q(parameter.g());
        }
      }
    }
    finally
    {
      if (headerPart != null)
      {
        headerPart.md();
      }
    }
  }
  public void KI()
  {
    RCD input = this.inputStream;
    if (xt(Rsk.QI))
    {
      input = new RPU(input, this.logSink, ".in", this.contentType.f());
    }
    this.partReader = new ixU(input, RHH.lag);
    ixU reader = this.partReader;
    if (this.leadingBytes.Length == 0)
    {
      RBV firstLine = new RBV();
      firstLine.I(reader.n());
      if (this.skipHeadingEmptyLines)
      {
        while (firstLine.n(RHH.laf))
        {
          firstLine.L(0, 2);
        }
      }
      firstLine.U(RHH.laf);
      this.leadingBytes = firstLine.h();
    }
    this.rootSoap.B(this.encoding);
    if (this.leadingBytes[0] == 60)
    {
      this.rootSoap.I(this.leadingBytes);
    }
    else if (this.boundary.n() == 0)
    {
      reader.L(false);
      reader.J(RHH.kzw);
      byte[] buffer = new byte[1024];
      while (true)
      {
        try
        {
          int read = reader.kP(buffer);
          if (read <= 0)
          {
            break;
          }
          this.rootSoap.X(buffer, 0, read);
        }
        catch (System.IO.IOException ex)
        {
          FailWith(ErrorIo, ex);
        }
      }
      this.LogInfo("Read Only one part:");
      this.LogInfo(this.rootSoap.q());
    }
    else
    {
      reader.L(true);
      reader.J(RHz.Hf("--" + this.boundary.f()));
      reader.q(base.u);
      this.rootPart = jz(this.startId.f());
      if (this.rootPart == null)
      {
        Fail(ErrorPartNotFound, "Cannot find body part.");
      }
      if (!this.rootPart.mU())
      {
        try
        {
          v(this.rootPart, this.partReader, this.boundary);
        }
        catch (System.IO.IOException ex)
        {
          FailWith(ErrorIo, ex);
        }
      }
      try
      {
        this.rootPart.pd(this.rootSoap);
      }
      catch (System.IO.IOException ex)
      {
        FailWith(ErrorIo, ex);
      }
    }
    ParseRootSoap();
    if (xt(Rsk.Qu))
    {
      this.logSink.U(".ieb", this.rootSoap.h());
    }
  }
  private void ParseRootSoap()
  {
    this.xmlParser.Nd();
    this.xmlParser.fn(true);
    try
    {
      if (this.logLevel >= hob)
      {
        LogDebug("Loading root soap:" + this.rootSoap.q());
      }
      this.xmlParser.Si(this.rootSoap.q());
    }
    catch (Exception ex)
    {
      FailWith(ErrorSoapDecode, ex);
    }
    this.xmlParser.Bj("/Envelope");
    tI(this.xmlParser.Fp());
    if (!RHz.Lx(this.soapPrefix))
    {
      for (int nsIndex = 0; nsIndex < this.xmlParser.bA().T(); nsIndex++)
      {
        iNC ns = (iNC) this.xmlParser.bA().s(nsIndex);
        if (ns.B().Equals(this.soapPrefix))
        {
          if (ns.D().Equals("http://schemas.xmlsoap.org/soap/envelope/"))
          {
            this.soapVersion = Rsk.hoe;
          }
          else
          {
            this.soapVersion = Rsk.hoi;
          }
          break;
        }
      }
    }
    if (this.xmlParser.Bo("/Envelope/Header"))
    {
      this.xmlParser.Bj("/Envelope/Header");
      string roleAttribute = this.soapVersion == Rsk.hoe ? "actor" : "role";
      this.securityPath.w();
      this.usernameTokenPath.w();
      bool foundSecurity;
      if (this.securityRole.Length > 0)
      {
        string rolePath = "/Envelope/Header/Security[@" + roleAttribute + "=\"" + this.securityRole + "\"]";
        if (this.xmlParser.Bo(rolePath + "/UsernameToken"))
        {
          this.usernameTokenPath.q(rolePath);
        }
      }
      if (this.usernameTokenPath.n() <= 0)
      {
        string tokenPath = "/Envelope/Header/Security/UsernameToken";
        if (this.xmlParser.Bo(tokenPath))
        {
          this.usernameTokenPath.q(this.xmlParser.BI(tokenPath).tg().te());
        }
      }
      foundSecurity = false;
      if (this.actor.n() > 0)
      {
        string actorPath = "/Envelope/Header/Security[@" + roleAttribute + "=\"" + this.actor.f() + "\"]";
        if (this.xmlParser.Bo(actorPath))
        {
          this.securityPath.q(actorPath);
        }
      }
      else
      {
        string path = "/Envelope/Header";
        this.xmlParser.Bj(path);
        RCi children = this.xmlParser.bY();
        int securityCount = 0;
        bool found = false;
        for (int childIndex = 0; childIndex < children.T(); childIndex++)
        {
          iNB child = (iNB) children.s(childIndex);
          if (child.D("Security"))
          {
            foundSecurity = true;
            securityCount++;
            if (!found && child.rw("UsernameToken") == null)
            {
              string role = null;
              for (int attributeIndex = 0; attributeIndex < child.j.T(); attributeIndex++)
              {
                iNQ attribute = (iNQ) child.j.s(attributeIndex);
                if (attribute.g(roleAttribute))
                {
                  role = attribute.D();
                  this.actor.q(role);
                  break;
                }
              }
              if (RHz.Lx(role))
              {
                found = true;
                path = path + "/Security[" + securityCount.ToString() + "]";
                this.securityPath.q(path);
              }
              else if (this.usernameTokenPath.n() <= 0)
              {
                path = "/Envelope/Header/Security[@" + roleAttribute + "=\"" + this.actor.f() + "\"]";
                if (this.xmlParser.Bo(path))
                {
                  this.securityPath.q(path);
                }
              }
            }
          }
          else
          {
            if (this.transformHeaderPayload)
            {
              string canonical = RsT.c(this.rootSoap.q(), this.xmlParser.Fw(), "http://www.w3.org/2001/10/xml-exc-c14n#", "", true);
              iNz headerParser = new iNz(null, new object());
              headerParser.fn(true);
              headerParser.Si(canonical);
              headerParser.Bj("/Header/");
              tM(headerParser.bo());
            }
            else
            {
              tM(this.xmlParser.g(child.emh, child.emi));
            }
            this.headerPayloadId.q(RsT.Y(child, "Id", b));
          }
          if (found && this.headerPayload.T() > 0)
          {
            break;
          }
        }
      }
      if (foundSecurity && this.usernameTokenPath.n() <= 0 && this.securityPath.n() <= 0)
      {
        Fail(ErrorInvalidParameter, "Cannot find valid Securty node or UsernameToken.");
      }
    }
    if (this.xmlParser.Bo("/Envelope/Body"))
    {
      this.xmlParser.Bj("/Envelope/Body");
      if (this.transformBodyPayload)
      {
        string canonicalBody = RsT.c(this.rootSoap.q(), this.xmlParser.Fw(), "http://www.w3.org/2001/10/xml-exc-c14n#", "", true);
        iNz bodyParser = new iNz(null, new object());
        bodyParser.fn(true);
        bodyParser.Si(canonicalBody);
        bodyParser.Bj("/Body/");
        tD(bodyParser.bo());
      }
      else
      {
        tD(this.xmlParser.bo());
      }
    }
  }
  public static bool v(Rsi part, ixU reader, RBx partBoundary)
  {
    reader.L(false);
    reader.J(RHH.lag);
    reader.L(true);
    reader.J(RHz.Hf("--" + partBoundary.f()));
    byte[] buffer = new byte[4096];
    byte[] pendingLineEnd = null;
    while (true)
    {
      int read = reader.kP(buffer);
      if (read <= 0)
      {
        break;
      }
      if (pendingLineEnd != null)
      {
        part.J(pendingLineEnd, 0, pendingLineEnd.Length);
        pendingLineEnd = null;
      }
      if (read > 1 && buffer[read - 2] == 13 && buffer[read - 1] == 10)
      {
        pendingLineEnd = RHH.laf;
        read -= 2;
      }
      else if (read == buffer.Length && buffer[read - 1] == 13)
      {
        int next = reader.tm();
        if (next == 10)
        {
          pendingLineEnd = RHH.laf;
          read--;
        }
        else if (next >= 0)
        {
          byte[] extended = new byte[read + 1];
          RBH.Y(buffer, 0, extended, 0, read);
          extended[read] = (byte) (next & 0xFF);
          part.J(extended, 0, read + 1);
          continue;
        }
      }
      part.J(buffer, 0, read);
    }
    part.pH(true);
    part.mW();
    return true;
  }
  private bool CanSkipEmptyLine()
  {
    return false;
  }
  private iTs GetSigningCertificate()
  {
    iTs cert = Ku();
    if (cert == null && !lD())
    {
      cert = a();
    }
    return cert;
  }
  private bool ReadNextPartHeader()
  {
    ixU reader = this.partReader;
    reader.L(false);
    reader.J(RHH.lag);
    byte[] line = reader.n();
    if (line.Length == 0 && CanSkipEmptyLine())
    {
      line = reader.n();
      if (line.Length != 0 && !RBV.B(line, RHz.Hf("--")) && !RBV.B(line, RHH.laf))
      {
        RBV prefixed = new RBV(RHH.laf);
        prefixed.U(line);
        line = prefixed.h();
      }
    }
    if (RBV.B(line, RHz.Hf("--")))
    {
      return false;
    }
    if (RBV.B(line, RHH.laf))
    {
      RBV header = new RBV();
      header.c(line, 2, line.Length - 2);
      header.U(RHH.laf);
      this.leadingBytes = header.h();
    }
    else
    {
      this.leadingBytes = RHH.kzw;
    }
    return this.leadingBytes.Length != 0;
  }
  private void VerifySignature(iNB signatureNode, string signaturePath)
  {
    iNB canonicalization = RsT.v(signatureNode, "CanonicalizationMethod", "http://www.w3.org/2000/09/xmldsig#");
    string canonicalizationAlgorithm = RsT.K(canonicalization, "Algorithm");
    string signatureMethod = RsT.B(signatureNode, "SignatureMethod", "http://www.w3.org/2000/09/xmldsig#", "Algorithm");
    string signatureValue = RsT.M(signatureNode, "SignatureValue", "http://www.w3.org/2000/09/xmldsig#");
    string inclusivePrefixList = RsT.B(canonicalization, "InclusiveNamespaces", "http://www.w3.org/2001/10/xml-exc-c14n#", "PrefixList");
    iNB keyInfo = RsT.v(signatureNode, "KeyInfo", "http://www.w3.org/2000/09/xmldsig#");
    bool signerWasUnknown = p() == null;
    ReportSigner(keyInfo);
    string signedInfo = TransformSignature(canonicalizationAlgorithm, inclusivePrefixList, signaturePath, "", (iTs) null);
    try
    {
      RsT.g(signedInfo, p(), signatureMethod, signatureValue);
      if (signerWasUnknown && p() != null)
      {
        VerifySignerChain();
      }
    }
    catch (Exception ex)
    {
      FailWith(ErrorVerifySignature, ex);
    }
    iNB envelope = this.xmlParser.BI("/Envelope");
    RCi references = RsT.R(signatureNode, "Reference", "http://www.w3.org/2000/09/xmldsig#");
    for (int referenceIndex = 0; referenceIndex < references.T(); referenceIndex++)
    {
      iNB reference = (iNB) references.s(referenceIndex);
      string uri = RsT.K(reference, "URI");
      LogDebug("Verify ref uri=" + uri);
      string digestMethod = RsT.B(reference, "DigestMethod", "http://www.w3.org/2000/09/xmldsig#", "Algorithm");
      string expectedDigest = RsT.M(reference, "DigestValue", "http://www.w3.org/2000/09/xmldsig#");
      string transform = RsT.B(reference, "Transform", "http://www.w3.org/2000/09/xmldsig#", "Algorithm");
      string prefixList = RsT.B(reference, "InclusiveNamespaces", "http://www.w3.org/2001/10/xml-exc-c14n#", "PrefixList");
      Rsi part = null;
      string actualDigest = "";
      RBx rawDigest = new RBx();
      if (uri.StartsWith("#", System.StringComparison.Ordinal))
      {
        string referenceId = RHz.IM(uri, 1);
        actualDigest = ComputeReferenceDigest(this.rootSoap.q(), referenceId, transform, prefixList, digestMethod, envelope.n(), envelope.g());
      }
      else if (uri.StartsWith("cid:", System.StringComparison.Ordinal))
      {
        string cid = RHz.IM(uri, 4);
        part = jz(cid);
        if (part == null)
        {
          Fail(ErrorPartNotFound, "Cannot find part with id: " + cid + " to verify.");
        }
        else
        {
          string digestName = RHz.IM(digestMethod, digestMethod.IndexOf('#') + 1);
          part.pv(digestName);
          part.pb(transform);
          RBx partDigest = new RBx();
          try
          {
            part.a(partDigest, false, rawDigest);
          }
          catch (System.IO.IOException ex)
          {
            FailWith(ErrorIo, ex);
          }
          actualDigest = RHz.xL(partDigest.X());
        }
      }
      else
      {
        Fail(ErrorUnknownReference, "Unknown reference: " + uri);
      }
      LogDebug("Verify ref DigestValue=" + expectedDigest);
      LogDebug("Verify ref ActualDigest=" + actualDigest);
      bool matches = expectedDigest.Equals(actualDigest);
      if (!matches && rawDigest.n() > 0)
      {
        LogError("ExcC14n digest match failed. Checking digest with no canonicalization.");
        matches = expectedDigest.Equals(RHz.xL(rawDigest.X()));
      }
      if (!matches)
      {
        if (part != null)
        {
          LogError("Attachment Uri:" + uri);
          LogError("Attachment transform:" + part.mm());
          RBx headers = new RBx();
          part.pq(headers);
          LogError("Attachment transformed headers:" + headers.f());
          LogError("Attachment transformed content:");
          try
          {
            RBV content = new RBV();
            LogErrorStream(part.p(false, content));
          }
          catch (System.IO.IOException ex)
          {
            LogError("Not able to read transformed content." + RBi.U(ex));
          }
        }
        Fail(ErrorInvalidSignature, "Digest verification failed for: " + uri + ", Expected: " + expectedDigest + ", but was: " + actualDigest);
      }
    }
  }
  private void VerifySignerChain()
  {
    RCi trusted = new RCi();
    for (int index = 0; index < this.signerCaCerts.T(); index++)
    {
      string caCert = (string) this.signerCaCerts.s(index);
      iTs cert = new iTs(7, caCert, "", "*");
      trusted.Add((object) cert);
    }
    if (this.checkSignerChain || trusted.T() > 0)
    {
      imP validator = new imP();
      validator.c(trusted);
      int result = validator.f(p());
      if (result != 0)
      {
        throw new RBi(result, "The signature value is ok, but the signer cert chain is not trusted. Code: " + result.ToString());
      }
    }
  }
  private string DecryptData(iNB encryptedData)
  {
    string dataId = RsT.K(encryptedData, "Id");
    string mimeType = RsT.K(encryptedData, "MimeType");
    string dataType = RsT.K(encryptedData, "Type");
    string algorithm = RsT.B(encryptedData, "EncryptionMethod", "http://www.w3.org/2001/04/xmlenc#", "Algorithm");
    string keyId = "";
    iNB keyInfo = RsT.v(encryptedData, "KeyInfo", "http://www.w3.org/2000/09/xmldsig#");
    if (keyInfo != null)
    {
      keyId = RsT.B(keyInfo, "Reference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "URI");
      if (RHz.Lx(keyId))
      {
        keyId = RsT.B(keyInfo, "Reference", "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd", "URI");
      }
      if (RHz.Lx(keyId))
      {
        Fail(ErrorInvalidKey, "Could not find key id for: " + dataId);
      }
      if (!keyId.StartsWith("#", System.StringComparison.Ordinal))
      {
        Fail(ErrorInvalidKey, "Invalid key reference id: " + keyId);
      }
      keyId = RHz.IM(keyId, 1);
    }
    RBf key = new RBf();
    int keyIndex = -1;
    for (int index = 0; index < this.encryptedKeyIds.T(); index++)
    {
      if (RHz.Lx(keyId) || this.encryptedKeyIds.s(index).Equals((object) keyId))
      {
        if (this.encryptedKeyIds.s(index).Equals((object) keyId))
        {
          keyIndex = index;
        }
        key = (RBf) this.decryptedKeys.s(index);
        if (key == null)
        {
          LogDebug("Decrypting Key: " + keyId);
          iNB encryptedKeyNode = this.xmlParser.BI(this.encryptedKeyPaths.s(index).ToString());
          iNB encryptionMethod = RsT.v(encryptedKeyNode, "EncryptionMethod", "http://www.w3.org/2001/04/xmlenc#");
          string keyAlgorithm = RsT.K(encryptionMethod, "Algorithm");
          LogDebug("Algorithm: " + keyAlgorithm);
          string oaepText = RsT.M(encryptionMethod, "OAEPparams", "http://www.w3.org/2001/04/xmlenc#");
          RBx oaepParameters = new RBx();
          if (!RHz.Lx(oaepText))
          {
            LogDebug("OAEPparaams: " + oaepText);
            oaepParameters.q(oaepText);
            oaepParameters.iE();
            oaepParameters.iX();
          }
          string mgf = RsT.B(encryptionMethod, "MGF", "http://www.w3.org/2009/xmlenc11#", "Algorithm");
          if (keyAlgorithm.Equals("http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p") || keyAlgorithm.Equals("http://www.w3.org/2009/xmlenc11#rsa-oaep"))
          {
            if (RHz.Lx(mgf))
            {
              mgf = "http://www.w3.org/2009/xmlenc11#mgf1sha1";
            }
            LogDebug("MGF:" + mgf);
          }
          string keyDigestMethod = RsT.B(encryptionMethod, "DigestMethod", "http://www.w3.org/2000/09/xmldsig#", "Algorithm");
          LogDebug("DigestMethod: " + keyDigestMethod);
          string keyCipherValue = RsT.M(RsT.v(encryptedKeyNode, "CipherValue", "http://www.w3.org/2001/04/xmlenc#"), "CipherValue", "http://www.w3.org/2001/04/xmlenc#");
          LogDebug("CipherValue: " + keyCipherValue);
          ReportRecipient(index, algorithm);
          if (a() == null)
          {
            if (this.logLevel >= hob && this.debugKeys.T() > 0)
            {
              LogDebug("It seems that we are debugging, Certificate is null, but we have debug symmetric key, let's continue.");
            }
            else
            {
              Fail(ErrorKeyResolution, "Cannot decrypt key. No certificate is specified.");
            }
          }
          key = new RBf();
          try
          {
            LogDebug("doDecryptKey now");
            if (a() == null && this.logLevel >= hob && this.debugKeys.T() > 0)
            {
              LogDebug("It seems that we are debugging, Certificate is null, try use debug symmetric key");
              if (this.debugKeys.T() == 1)
              {
                LogDebug("There is only one debug symmetric key, just use it: " + this.debugKeys.v(0)?.ToString());
                if (this.debugKeyIds.T() == 1)
                {
                  LogDebug("There is only one debug symmetric key, its key id is: " + this.debugKeyIds.v(0)?.ToString());
                }
                key.o(RHz.HC(this.debugKeys.v(0).ToString()));
              }
              else
              {
                LogDebug("Try to find debug symmetric key, by key id: " + keyId);
                for (int debugIndex = 0; debugIndex < this.debugKeyIds.T(); debugIndex++)
                {
                  if (RHz.It(this.debugKeyIds.v(debugIndex).ToString(), keyId))
                  {
                    string debugKey = this.debugKeys.v(debugIndex).ToString();
                    LogDebug("OK, found debug symmetric key: " + debugKey);
                    key.o(RHz.HC(debugKey));
                    break;
                  }
                }
              }
            }
            if (key.w() == 0)
            {
              RsT.q(keyCipherValue, keyDigestMethod, a(), mgf, oaepParameters.f(), key);
            }
            if (this.logLevel >= hob)
            {
              LogDebug("decrypted symmetric key:" + RHz.Hg(key.h()));
              LogDebug("DebugSymmetricKey=" + keyId + "|" + RHz.Hg(key.h()));
            }
            this.decryptedKeys.Y((object) key, index);
          }
          catch (RBi ex)
          {
            string issuer = RsT.M(encryptedKeyNode, "X509IssuerName", "http://www.w3.org/2000/09/xmldsig#");
            string serial = RsT.M(encryptedKeyNode, "X509SerialNumber", "http://www.w3.org/2000/09/xmldsig#");
            string message = "Cannot decrypt key. This may indicate the incorrect certificate is specified.";
            if (!RHz.Lx(issuer))
            {
              iTs current = a();
              if (!issuer.Equals(current.xO()))
              {
                message = message + " The required certificate's issuer is: '" + issuer + "' but the specified certificate's issuer is '" + current.xO() + "'.";
              }
              if (!serial.Equals(current.qb()))
              {
                string hexSerial = current.qb();
                string decimalSerial = iBT.IA(hexSerial);
                message = message + " The required certificate's serial number is: '" + serial + "' but the specified certificate's serial number is '" + decimalSerial + "' (Hex:'" + hexSerial + "').";
              }
            }
            message = message + " Inner Exception: " + ex.T();
            Fail(ErrorKeyResolution, message);
          }
        }
        if (keyIndex >= 0)
        {
          break;
        }
      }
    }
    if (keyIndex < 0)
    {
      if (RHz.Lx(keyId) && this.decryptedKeys.T() > 0)
      {
        keyIndex = 0;
        key = (RBf) this.decryptedKeys.s(0);
      }
      else
      {
        Fail(ErrorInvalidKey, "Cannot find key for id: " + keyId);
      }
    }
    iNB cipherData = RsT.v(encryptedData, "CipherData", "http://www.w3.org/2001/04/xmlenc#");
    iNB cipherReference = RsT.v(cipherData, "CipherReference", "http://www.w3.org/2001/04/xmlenc#");
    string cipherValue = RsT.M(cipherData, "CipherValue", "http://www.w3.org/2001/04/xmlenc#");
    if (cipherReference == null && RHz.Lx(cipherValue))
    {
      Fail(ErrorInvalidMessage, "No CipherReference or CipherValue node found in: " + dataId);
    }
    if (cipherReference != null)
    {
      string uri = RsT.K(cipherReference, "URI");
      if (!uri.StartsWith("cid:", System.StringComparison.Ordinal))
      {
        Fail(ErrorUnsupportedReference, "Only cid references are supported.");
      }
      string cid = RHz.IM(uri, 4);
      if (RHz.Lx(cid))
      {
        Fail(ErrorSoapDecode, "Bad format, the cid is empty.");
      }
      RsT.B(cipherReference, "Transform", "http://www.w3.org/2000/09/xmldsig#", "Algorithm");
      Rsi part = jz(cid);
      if (part == null)
      {
        Fail(ErrorPartNotFound, "Cannot find part with id: " + cid);
      }
      try
      {
        part.px(true);
        part.pk(dataType);
        part.q(key, algorithm, this.boundary);
      }
      catch (System.IO.IOException ex)
      {
        FailWith(ErrorDecrypt, ex);
      }
      if (!RHz.Lx(mimeType))
      {
        part.L(mimeType);
      }
    }
    else
    {
      return RHz.IN(RsT.B(cipherValue, algorithm, key), this.encoding);
    }
    return "";
  }
  private void VerifyUsernameToken()
  {
    if (this.usernameTokenPath.n() <= 0)
    {
      return;
    }
    string wsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    iNB token = RsT.v(this.xmlParser.BI(this.usernameTokenPath.f()), "UsernameToken", wsseNamespace);
    if (token == null)
    {
      wsseNamespace = "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd";
      token = RsT.v(this.xmlParser.BI(this.usernameTokenPath.f()), "UsernameToken", wsseNamespace);
    }
    if (token == null)
    {
      Fail(ErrorInvalidParameter, "UsernameToken not found.");
    }
    string user = RsT.M(token, "Username", wsseNamespace);
    iNB passwordNode = RsT.v(token, "Password", wsseNamespace);
    if (passwordNode == null)
    {
      Fail(ErrorInvalidParameter, "Password node not found.");
    }
    iNB nonceNode = RsT.v(token, "Nonce", wsseNamespace);
    byte[] nonce = RHH.kzw;
    if (nonceNode != null)
    {
      string nonceText = RsT.M(token, "Nonce", wsseNamespace);
      if (!RHz.Lx(nonceText))
      {
        string encodingType = RsT.K(nonceNode, "EncodingType");
        if (RHz.It(encodingType, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary"))
        {
          nonce = RHz.v(nonceText);
        }
        else
        {
          Fail(ErrorInvalidParameter, "Not supported nonce encoding type:" + encodingType);
        }
      }
    }
    string tokenPasswordType = RsT.K(passwordNode, "Type");
    string receivedPassword = RsT.M(token, "Password", wsseNamespace);
    string[] expectedPassword = new string[] { receivedPassword };
    bool[] accepted = new bool[1];
    AuthenticateUser(user, expectedPassword, tokenPasswordType, accepted);
    string failureMessage = "UsernameToken not accepted.";
    if (RHz.It(tokenPasswordType, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest"))
    {
      string created = RsT.M(token, "Created", b);
      RBx digest = new RBx();
      try
      {
        ComputePasswordDigest(nonce, created, expectedPassword[0], digest);
      }
      catch (YV)
      {
        Fail(ErrorDigest, "Cannot calculate password digest.");
      }
      accepted[0] = digest.v(receivedPassword);
      failureMessage = "Password digest does not match, probably the password is incorrect.";
    }
    if (!accepted[0])
    {
      Fail(ErrorInvalidUser, failureMessage);
    }
  }
  private string DecryptChildren(string path)
  {
    if (!this.xmlParser.Bo(path))
    {
      return "";
    }
    bool decryptedAny = false;
    bool decryptedThisPass = false;
    do
    {
      decryptedThisPass = false;
      this.xmlParser.Bj(path);
      for (int childIndex = 0; childIndex < this.xmlParser.Fg(); childIndex++)
      {
        iNB child = (iNB) this.xmlParser.bY().s(childIndex);
        if (child.D("EncryptedData"))
        {
          if (this.logLevel >= hob)
          {
            LogDebug("Found:" + child.te());
          }
          int start = child.emh;
          int end = child.emi;
          if (this.logLevel >= hob)
          {
            LogDebug("Before decrypt:" + child.te() + ":" + this.xmlParser.g(start, end));
          }
          string decrypted = DecryptData(child);
          if (this.logLevel >= hob)
          {
            LogDebug("After decrypt:" + child.te() + ":" + decrypted);
          }
          string soap = this.rootSoap.q();
          soap = soap.Replace(this.xmlParser.g(start, end), decrypted);
          this.rootSoap.c(soap);
          this.wasDecrypted = true;
          ParseRootSoap();
          decryptedThisPass = true;
          decryptedAny = true;
          break;
        }
        if (!RHz.Lx(DecryptChildren(child.te())))
        {
          this.wasDecrypted = true;
          decryptedThisPass = true;
          decryptedAny = true;
          break;
        }
        this.xmlParser.Bj(path);
      }
    }
    while (decryptedThisPass);
    if (decryptedAny)
    {
      this.xmlParser.Bj(path);
      return this.xmlParser.bc();
    }
    return "";
  }
  private void DecryptAll(string path)
  {
    while (this.xmlParser.Bo(path))
    {
      iNB encryptedNode = this.xmlParser.BI(path);
      LogDebug("Decrypt " + encryptedNode.te());
      string decrypted = DecryptData(encryptedNode);
      string soap = this.rootSoap.q().Replace(this.xmlParser.g(encryptedNode.emh, encryptedNode.emi), decrypted);
      this.rootSoap.c(soap);
      this.wasDecrypted = true;
      ParseRootSoap();
    }
  }
  public void KE()
  {
    if (this.usernameTokenPath.n() > 0)
    {
      VerifyUsernameToken();
    }
    if (this.securityPath.n() <= 0)
    {
      return;
    }
    this.tokenIds.Clear();
    this.tokenValueTypes.Clear();
    this.tokenValues.Clear();
    RCi binaryTokens = RsT.R(this.xmlParser.BI(this.securityPath.f()), "BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
    for (int tokenIndex = 0; tokenIndex < binaryTokens.T(); tokenIndex++)
    {
      iNB tokenNode = (iNB) binaryTokens.s(tokenIndex);
      this.tokenIds.Add((object) RsT.Y(tokenNode, "Id", b));
      this.tokenValueTypes.Add((object) RsT.K(tokenNode, "ValueType"));
      this.tokenValues.Add((object) tokenNode.aa());
    }
    this.encryptedKeyIds.Clear();
    this.decryptedKeys.Clear();
    this.encryptedKeyPaths.Clear();
    RCi encryptedKeyNodes = RsT.R(this.xmlParser.BI(this.securityPath.f()), "EncryptedKey", "http://www.w3.org/2001/04/xmlenc#");
    for (int keyIndex = 0; keyIndex < encryptedKeyNodes.T(); keyIndex++)
    {
      iNB keyNode = (iNB) encryptedKeyNodes.s(keyIndex);
      string keyPath = this.securityPath.f() + "/EncryptedKey[" + (keyIndex + 1).ToString() + "]";
      this.encryptedKeyPaths.Add((object) keyPath);
      this.encryptedKeyIds.Add((object) RsT.K(keyNode, "Id"));
      this.decryptedKeys.Add((object) null);
    }
    if (!RHz.Lx(this.requiredElement))
    {
      if (!this.xmlParser.Bo(this.requiredElement))
      {
        LogDebug("The " + this.requiredElement + "is not found, let's try decrypt it");
        string parentPath = this.requiredElement;
        int slash = parentPath.LastIndexOf("/", System.StringComparison.Ordinal);
        while (slash == parentPath.Length - 1)
        {
          parentPath = RHz.Nv(parentPath, 0, slash);
          slash = parentPath.LastIndexOf("/", System.StringComparison.Ordinal);
        }
        string container = "";
        if (slash >= 0)
        {
          container = RHz.Nv(parentPath, 0, slash);
        }
        if (!RHz.Lx(container))
        {
          DecryptAll(container + "/EncryptedData");
          if (!this.xmlParser.Bo(this.requiredElement))
          {
            LogDebug("Cannot decrypt for " + this.requiredElement + " node");
            throw new RBi(ErrorInvalidParameter, "There is no " + this.requiredElement + " element.");
          }
        }
      }
      string decryptedHeader = DecryptChildren(this.requiredElement);
      if (this.logLevel >= hob)
      {
        LogDebug("decryptedHeader:" + decryptedHeader);
      }
    }
    DecryptAll("/Envelope/EncryptedData");
    DecryptAll("/Envelope/Body/EncryptedData");
    DecryptAll(this.securityPath.f() + "/EncryptedData");
    if (this.logLevel >= hob)
    {
      this.logSink.U(".decrypted", this.rootSoap.h());
    }
    this.xmlParser.Bj(this.securityPath.f());
    this.extraSecurityElements.Clear();
    int signatureCount = 0;
    for (int childIndex = 0; childIndex < this.xmlParser.Fg(); childIndex++)
    {
      iNB child = (iNB) this.xmlParser.bY().s(childIndex);
      if (child.D("Signature"))
      {
        signatureCount++;
        string signaturePath = this.securityPath.f() + "/Signature[" + signatureCount.ToString() + "]";
        VerifySignature(child, signaturePath);
        this.wasVerified = true;
      }
      else if (!child.D("BinarySecurityToken") && !child.D("EncryptedKey") && !child.D("EncryptedData"))
      {
        this.extraSecurityElements.Add((object) this.xmlParser.g(child.emh, child.emi));
      }
    }
  }
  public Rsi jz(string contentId)
  {
    if (this.rootPart != null && this.rootPart.pT(contentId))
    {
      return this.rootPart;
    }
    for (int index = 0; index < this.attachments.T(); index++)
    {
      Rsi cached = (Rsi) this.attachments.s(index);
      if (cached.pT(contentId))
      {
        return cached;
      }
      if (!cached.mU())
      {
        try
        {
          v(cached, this.partReader, this.boundary);
        }
        catch (System.IO.IOException ex)
        {
          FailWith(ErrorIo, ex);
        }
      }
    }
    Rsi part;
    do
    {
      part = null;
      try
      {
        part = new Rsi();
        part.p(this.partOptions.f());
      }
      catch (System.IO.IOException ex)
      {
        FailWith(ErrorIo, ex);
      }
      if (!ReadNextPartHeader() || !ReadPartHeaders(part))
      {
        return null;
      }
      try
      {
        v(part, this.partReader, this.boundary);
      }
      catch (System.IO.IOException ex)
      {
        FailWith(ErrorIo, ex);
      }
      if (this.rootPart != null || !part.pT(this.startId.f()))
      {
        this.attachments.Add((object) part);
      }
    }
    while (!part.pT(contentId));
    return part;
  }
  public void w(long value, int first, int second, bool[] result)
  {
  }
  public string Ko()
  {
    return this.headerPayload.q();
  }
  public void tM(string value)
  {
    this.headerPayload.B(this.encoding);
    this.headerPayload.c(value);
    if (!RHz.Lx(value))
    {
      iNz parser = new iNz(null, new object());
      parser.fn(true);
      parser.Si(value);
      string id = RsT.K(parser.BI("/"), "Id");
      if (RHz.Lx(id))
      {
        id = RsT.K(parser.BI("/"), "ID");
      }
      if (RHz.Lx(id))
      {
        id = RsT.K(parser.BI("/"), "id");
      }
      tK(id);
    }
  }
  public string KQ()
  {
    return this.bodyPayload.q();
  }
  public byte[] Kf()
  {
    return this.bodyPayload.h();
  }
  public void tD(string value)
  {
    this.bodyPayload.B(this.encoding);
    this.bodyPayload.c(value);
  }
  public void tL(byte[] value)
  {
    this.bodyPayload.B(this.encoding);
    this.bodyPayload.I(value);
  }
  public void te(RBx result)
  {
    if (this.securityPath.n() > 0)
    {
      this.xmlParser.Bj(this.securityPath.f());
      result.q(this.xmlParser.bc());
    }
  }
  public void tB(RBx result)
  {
    result.Aq(this.securityPath);
  }
  public string Ka()
  {
    return this.partOptions.f();
  }
  public void tv(string value)
  {
    this.partOptions.q(value);
  }
  public void tR(RBx result)
  {
    result.Aq(this.actor);
  }
  public void tn(string value)
  {
    this.actor.q(value);
  }
  public RCD Kp()
  {
    return this.outputStream;
  }
  public string Ky()
  {
    return this.headerPayloadId.f();
  }
  public void tK(string value)
  {
    this.headerPayloadId.q(value);
  }
  public string KR()
  {
    return this.soapPrefix;
  }
  public void tI(string value)
  {
    this.soapPrefix = value;
  }
  public int KH()
  {
    return this.soapVersion;
  }
  public void to(int value)
  {
    this.soapVersion = value;
  }
  public void tf(string value)
  {
    RBx result;
    Rmz mapper;
    if (value.StartsWith("http://", System.StringComparison.Ordinal))
    {
      this.digestAlgorithm = value;
      return;
    }
    result = new RBx();
    mapper = new Rmz((object) null, new object());
    mapper.R(value, result);
    this.digestAlgorithm = result.f();
  }
  public string Km()
  {
    return this.digestAlgorithm;
  }
  public string KC()
  {
    return this.signatureAlgorithm;
  }
  public void tw(string value)
  {
    RBx result;
    Rmz mapper;
    if (value.StartsWith("http://", System.StringComparison.Ordinal))
    {
      this.signatureAlgorithm = value;
      return;
    }
    value = value.ToLower(System.Globalization.CultureInfo.InvariantCulture);
    if (value.Equals(""))
    {
      value = "";
    }
    else if (value.Equals("sha1") || value.Equals("sha-1") || value.Equals("1.3.14.3.2.26"))
    {
      value = "SHA1";
    }
    else if (value.Equals("md5") || value.Equals("1.2.840.113549.2.5"))
    {
      value = "MD5";
    }
    else if (value.Equals("sha-256") || value.Equals("sha256") || value.Equals("1.3.14.3.2.26"))
    {
      value = "SHA256";
    }
    else if (value.Equals("sha-384") || value.Equals("sha384") || value.Equals("1.3.14.3.2.26"))
    {
      value = "SHA384";
    }
    else if (value.Equals("sha-512") || value.Equals("sha512") || value.Equals("1.3.14.3.2.26"))
    {
      value = "SHA512";
    }
    else if (value.Equals("sha-224") || value.Equals("sha224") || value.Equals("1.3.14.3.2.26"))
    {
      value = "SHA224";
    }
    else
    {
      throw new RBi(ErrorUnsupportedSignatureAlgorithm, "Unsupported signature algorithm.");
    }
    result = new RBx();
    mapper = new Rmz((object) null, new object());
    mapper.n(value, result);
    this.signatureAlgorithm = result.f();
  }
  public iTs Ku()
  {
    return this.signingCert;
  }
  public void tz(iTs value)
  {
    this.signingCert = value;
  }
  public bool Kv()
  {
    return this.encryptHeaderPayload;
  }
  public bool Ks()
  {
    return this.encryptBodyPayload;
  }
  private string ComputeReferenceDigest(string xml, string referenceId, string transform, string prefixes, string digestMethod, string envelopePrefix, string envelopeNamespace)
  {
    LogDebug("RefDigest, rid=" + referenceId);
    LogDebug("RefDigest, transform=" + transform);
    LogDebug("RefDigest, pref=" + prefixes);
    string transformed = RsT.Y(xml, "@Id=" + referenceId, transform, prefixes);
    if (RHz.Lx(transformed))
    {
      transformed = RsT.Y(xml, "@id=" + referenceId, transform, prefixes);
    }
    LogDebug("RefDigest, transformedref=" + transformed);
    string digest = null;
    try
    {
      digest = RsT.Y(RHz.Id(transformed, this.encoding), RHz.IM(digestMethod, digestMethod.IndexOf('#') + 1));
    }
    catch (YV ex)
    {
      FailWith(ErrorDigest, ex);
    }
    LogDebug("RefDigest, hash=" + digest);
    return digest;
  }
  private string TransformSignature(string transform, string prefixes, string signaturePath, string signatureMethod, iTs signingCertificate)
  {
    LogDebug("TransformSignature, transform=" + transform);
    LogDebug("TransformSignature, pref=" + prefixes);
    string transformed = null;
    LogDebug("TransformSignature, path2Signature=" + signaturePath);
    LogDebug("TransformSignature, signMethod=" + signatureMethod);
    transformed = RsT.Y(this.rootSoap.q(), signaturePath + "/SignedInfo", transform, prefixes);
    LogDebug("TransformSignature, tranformedSig=" + transformed);
    if (RHz.Lx(signatureMethod))
    {
      return transformed;
    }
    try
    {
      return RsT.L(transformed, signingCertificate, signatureMethod);
    }
    catch (Exception ex)
    {
      FailWith(ErrorSignature, ex);
      return "";
    }
  }
  private static void ComputePasswordDigest(byte[] nonce, string created, string secret, RBx result)
  {
    RBx input = new RBx();
    input.X(nonce);
    input.X(RHz.Hr(created));
    input.X(RHz.Hr(secret));
    result.q(RsT.Y(input.X(), "SHA1"));
  }
  private void WriteUsernameToken(RBx output)
  {
    output.f(RsT.c("<{0}:UsernameToken {1}:Id=\"{2}\">", this.wssePrefix, this.wsuPrefix, RsT.D()));
    if (!RHz.Lx(Ig()))
    {
      output.f(RsT.w("<{0}:Username>{1}</{0}:Username>", this.wssePrefix, Ig()));
    }
    string passwordValue = ID();
    string type = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText";
    if (this.passwordType == 0)
    {
      type = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest";
      byte[] nonce = RHH.kzw;
      string created;
      if (this.usePasswordNonce)
      {
        nonce = Yx.je(16);
        string encodedNonce = RHz.xL(nonce);
        string encodingType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
        output.f(RsT.c("<{0}:Nonce EncodingType=\"{1}\">{2}</{0}:Nonce>", this.wssePrefix, encodingType, encodedNonce));
      }
      created = RsT.f();
      output.f(RsT.w("<{0}:Created>{1}</{0}:Created>", this.wsuPrefix, created));
      try
      {
        RBx digest = new RBx();
        ComputePasswordDigest(nonce, created, passwordValue, digest);
        passwordValue = digest.f();
      }
      catch (YV ex)
      {
        FailWith(ErrorDigest, ex);
      }
    }
    output.f(RsT.c("<{0}:Password Type=\"{1}\">{2}</{0}:Password>", this.wssePrefix, type, passwordValue));
    output.f(RsT.h("</{0}:UsernameToken>", this.wssePrefix));
  }
  private void BuildEnvelope(string securityHeader, string headerContent, string bodyContent, string headerId, string bodyId)
  {
    Rsm writerTarget = new Rsm(this.partOptions.f(), "");
    this.xmlWriter.w(writerTarget.g());
    this.xmlWriter.n("1.0", true, false);
    if (RHz.Lx(this.soapPrefix))
    {
      tI("soapenv");
    }
    string mustUnderstand = "true";
    if (this.soapVersion == Rsk.hoe)
    {
      mustUnderstand = "1";
    }
    string securityOpen = RHz.Lx(this.securityRole)
      ? RsT.e("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\" >", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", b, this.soapPrefix, this.wssePrefix, this.wsuPrefix, mustUnderstand)
      : RsT.e("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\" {2}:role=\"" + this.securityRole + "\">", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", b, this.soapPrefix, this.wssePrefix, this.wsuPrefix, mustUnderstand);
    string signedSecurityOpen = RsT.e("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\">", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", b, this.soapPrefix, this.wssePrefix, this.wsuPrefix, mustUnderstand);
    string securityClose = "</" + this.wssePrefix + ":Security>";
    string envelopeNamespace = this.soapVersion == Rsk.hoi ? "http://www.w3.org/2003/05/soap-envelope" : "http://schemas.xmlsoap.org/soap/envelope/";
    this.xmlWriter.D(this.soapPrefix + ":Envelope", envelopeNamespace);
    this.xmlWriter.T("xmlns:xsd", "", "http://www.w3.org/1999/XMLSchema");
    this.xmlWriter.T("xmlns:xsi", "", "http://www.w3.org/1999/XMLSchema-instance");
    this.xmlWriter.T("xmlns:ds", "", "http://www.w3.org/2000/09/xmldsig#");
    this.xmlWriter.T("xmlns:xenc", "", "http://www.w3.org/2001/04/xmlenc#");
    this.xmlWriter.D(this.soapPrefix + ":Header", envelopeNamespace);
    if (RHz.Lx(headerId))
    {
      headerId = RsT.D();
    }
    this.xmlWriter.T(this.wsuPrefix + ":Id", b, headerId);
    if (!RHz.Lx(securityHeader))
    {
      this.xmlWriter.q(securityHeader);
    }
    if (!RHz.Lx(headerContent))
    {
      this.xmlWriter.q(headerContent);
    }
    else if (this.headerPayload.T() > 0)
    {
      this.xmlWriter.q(RsT.g(this.headerPayload.q(), "/", true));
    }
    this.xmlWriter.xN();
    this.xmlWriter.D(this.soapPrefix + ":Body", envelopeNamespace);
    bool firstPass = false;
    if (RHz.Lx(bodyId))
    {
      bodyId = RsT.D();
      firstPass = true;
    }
    iTs signingCertificate = GetSigningCertificate();
    bool hasBodyChildId = !RHz.Lx(this.bodyPayloadChildId);
    bool writeBodyId = true;
    if (this.excludeBodyIdForUnsigned)
    {
      if (hasBodyChildId || signingCertificate == null)
      {
        writeBodyId = false;
      }
    }
    if (writeBodyId)
    {
      this.xmlWriter.T(this.wsuPrefix + ":Id", b, bodyId);
    }
    if (!RHz.Lx(bodyContent))
    {
      this.xmlWriter.q(bodyContent);
    }
    else if (this.bodyPayload.T() > 0)
    {
      this.xmlWriter.q(RsT.g(this.bodyPayload.q(), "/", true));
    }
    this.xmlWriter.xN();
    this.xmlWriter.xN();
    this.xmlWriter.xP();
    this.rootSoap.B();
    this.rootSoap.B(this.encoding);
    writerTarget.a(this.rootSoap);
    writerTarget.L();
    if (!firstPass)
    {
      this.xmlParser.Nd();
      this.xmlParser.fn(true);
      this.xmlParser.fI(this.rootSoap.q());
      LogDebug("WSSE Header:");
      LogDebug(securityHeader);
      string signaturePath = "/Envelope/Header/Security/Signature";
      if (this.xmlParser.Bo(signaturePath))
      {
        string signedInfoPrefixes = (RHz.Lx(this.inclusivePrefixes) ? "" : this.inclusivePrefixes + " ") + this.soapPrefix + " xsd xsi";
        if (!this.buildInclusiveNamespaces)
        {
          signedInfoPrefixes = "";
        }
        string transformedSignature = TransformSignature("http://www.w3.org/2001/10/xml-exc-c14n#", signedInfoPrefixes, signaturePath, this.signatureAlgorithm, signingCertificate);
        iNB signatureValueNode = this.xmlParser.BI(signaturePath + "/SignatureValue");
        RBV signedSoap = new RBV();
        signedSoap.B(this.encoding);
        signedSoap.c(this.xmlParser.g(0, signatureValueNode.d));
        signedSoap.q(transformedSignature);
        signedSoap.q(this.xmlParser.g(signatureValueNode.emj, this.rootSoap.q().Length));
        this.rootSoap = signedSoap;
        this.xmlParser.Nd();
        this.xmlParser.fn(true);
        this.xmlParser.fI(this.rootSoap.q());
      }
      this.LogInfo("Root Soap:");
      this.LogInfo(this.rootSoap.q());
      if (xt(Rsk.QC))
      {
        this.logSink.U(".oeb", this.rootSoap.h());
      }
      return;
    }
    LogDebug("Raw soap content:");
    LogDebug(this.rootSoap.q());
    this.tokenIds.Clear();
    this.tokenValueTypes.Clear();
    this.tokenValues.Clear();
    string timestamp = "";
    string timestampId = "";
    if (this.timestampTtl > 0)
    {
      timestampId = RsT.D();
      timestamp = RsT.h(this.timestampTtl, this.wsuPrefix, timestampId);
    }
    string signature = null;
    RCi references = new RCi();
    int signingTokenIndex = -1;
    if (signingCertificate != null)
    {
      string c14n = "http://www.w3.org/2001/10/xml-exc-c14n#";
      if (!RHz.Lx(timestamp) && this.signTimestamp)
      {
        string timestampPrefixes = "xsd xsi";
        if (!this.buildInclusiveNamespaces)
        {
          timestampPrefixes = "";
        }
        string securityWithTimestamp = signedSecurityOpen + timestamp + securityClose;
        string soapWithTimestamp = RsT.D(this.rootSoap.K(), "/Envelope/Header", securityWithTimestamp);
        string timestampDigest = ComputeReferenceDigest(soapWithTimestamp, timestampId, c14n, timestampPrefixes, this.digestAlgorithm, this.soapPrefix, envelopeNamespace);
        string timestampReference = RsT.K("#" + timestampId, c14n, timestampPrefixes, this.digestAlgorithm, timestampDigest);
        references.Add((object) timestampReference);
      }
      if (this.signHeaderPayload && this.headerPayload.T() > 0)
      {
        string headerPrefixes = "xsd xsi";
        if (!this.buildInclusiveNamespaces)
        {
          headerPrefixes = "";
        }
        string headerReferenceId = Ky();
        string headerDigest = ComputeReferenceDigest(this.rootSoap.q(), headerReferenceId, c14n, headerPrefixes, this.digestAlgorithm, this.soapPrefix, envelopeNamespace);
        string headerReference = RsT.K("#" + headerReferenceId, c14n, headerPrefixes, this.digestAlgorithm, headerDigest);
        references.Add((object) headerReference);
      }
      string bodyPrefixes = (RHz.Lx(this.inclusivePrefixes) ? "" : this.inclusivePrefixes + " ") + "xsd xsi";
      if (!this.buildInclusiveNamespaces)
      {
        bodyPrefixes = "";
      }
      string bodyReferenceId = this.bodyPayloadChildId;
      if (!hasBodyChildId)
      {
        bodyReferenceId = bodyId;
      }
      string bodyDigest = ComputeReferenceDigest(this.rootSoap.q(), bodyReferenceId, c14n, bodyPrefixes, this.digestAlgorithm, this.soapPrefix, envelopeNamespace);
      string bodyReference = RsT.K("#" + bodyReferenceId, c14n, bodyPrefixes, this.digestAlgorithm, bodyDigest);
      references.Add((object) bodyReference);
      for (int partIndex = 0; partIndex < this.attachments.T(); partIndex++)
      {
        Rsi part = (Rsi) this.attachments.s(partIndex);
        if (part.mq())
        {
          RBx partId = new RBx();
          part.f(partId);
          part.pv(RHz.IM(this.digestAlgorithm, this.digestAlgorithm.IndexOf("#", System.StringComparison.Ordinal) + 1));
          RBx partDigest = new RBx();
          try
          {
            part.p(this.partOptions.f());
            part.a(partDigest, true, (RBx) null);
          }
          catch (System.IO.IOException ex)
          {
            FailWith(ErrorIo, ex);
          }
          string partReference = RsT.K("cid:" + partId.f(), part.mm(), "", this.digestAlgorithm, RHz.xL(partDigest.X()));
          references.Add((object) partReference);
          part.pj(true);
        }
      }
      for (int elementIndex = 0; elementIndex < this.extraSecurityElements.T(); elementIndex++)
      {
        string element = (string) this.extraSecurityElements.s(elementIndex);
        if (!RHz.Lx(element))
        {
          iNz elementParser = new iNz(null, base.r);
          elementParser.fn(true);
          elementParser.Si(element);
          string elementId = RsT.K(elementParser.BI("/"), "Id");
          if (RHz.Lx(elementId))
          {
            elementId = RsT.D();
            element = RsT.U(element, "/", "Id", b, "wsu", elementId);
            this.extraSecurityElements.Y((object) element, elementIndex);
          }
          string elementPrefixes = "xsd xsi";
          if (!this.buildInclusiveNamespaces)
          {
            elementPrefixes = "";
          }
          string elementDigest = ComputeReferenceDigest(element, elementId, c14n, elementPrefixes, this.digestAlgorithm, this.soapPrefix, envelopeNamespace);
          string elementReference = RsT.K("#" + elementId, c14n, elementPrefixes, this.digestAlgorithm, elementDigest);
          references.Add((object) elementReference);
        }
      }
    }
    else
    {
      for (int attachmentIndex = 0; attachmentIndex < this.attachments.T(); attachmentIndex++)
      {
        ((Rsi) this.attachments.s(attachmentIndex)).pj(false);
      }
    }
    if (references.T() > 0)
    {
      string keyInfoId = RsT.D();
      string tokenReferenceId = "STR-" + RsT.D();
      string tokenId = "";
      if (o() == TokenFormatX509)
      {
        tokenId = RsT.D();
        AddBinaryToken(tokenId, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3", signingCertificate);
        signingTokenIndex = this.tokenIds.T() - 1;
      }
      else if (o() == TokenFormatPkiPath)
      {
        tokenId = RsT.D();
        AddBinaryToken(tokenId, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1", signingCertificate);
        signingTokenIndex = this.tokenIds.T() - 1;
      }
      string keyInfo = RsT.q(o(), keyInfoId, tokenReferenceId, this.wssePrefix, this.wsuPrefix, signingCertificate, "#" + tokenId, this.normalizeIssuerSubject, this.keyInfoOption);
      string signatureId = RsT.D();
      string signaturePrefixes = (RHz.Lx(this.inclusivePrefixes) ? "" : this.inclusivePrefixes + " ") + this.soapPrefix + " xsd xsi";
      if (!this.buildInclusiveNamespaces)
      {
        signaturePrefixes = "";
      }
      signature = RsT.v(signatureId, "http://www.w3.org/2001/10/xml-exc-c14n#", signaturePrefixes, this.signatureAlgorithm, references, "", keyInfo);
    }
    RCi encryptedParts = new RCi();
    RCi keyTokenIndexes = new RCi();
    RCi encryptedKeys = new RCi();
    string encryptedHeader = null;
    string encryptedBody = null;
    if (this.recipientCerts != null && this.recipientCerts.T() > 0)
    {
      bool encrypted = false;
      RBf symmetricKey = new RBf();
      try
      {
        RsT.v(this.encryptionAlgorithm, symmetricKey);
        if (this.logLevel >= hob)
        {
          LogDebug("Generated symmetric key:" + RHz.Hg(symmetricKey.h()));
        }
      }
      catch (Exception ex)
      {
        FailWith(ErrorEncrypt, ex);
      }
      if (this.Kv() && this.headerPayload.T() > 0)
      {
        encryptedHeader = RsT.n(RHz.Id(RsT.g(this.headerPayload.q(), "/", true), this.encoding), this.encryptionAlgorithm, symmetricKey);
        encrypted = true;
      }
      if (this.Ks() && this.bodyPayload.T() > 0)
      {
        encryptedBody = RsT.n(RHz.Id(RsT.g(this.bodyPayload.q(), "/", true), this.encoding), this.encryptionAlgorithm, symmetricKey);
        encrypted = true;
      }
      for (int cryptIndex = 0; cryptIndex < this.attachments.T(); cryptIndex++)
      {
        Rsi part = (Rsi) this.attachments.s(cryptIndex);
        if (part.mx())
        {
          try
          {
            part.J(symmetricKey, this.encryptionAlgorithm);
          }
          catch (System.IO.IOException ex)
          {
            FailWith(ErrorIo, ex);
          }
          encrypted = true;
        }
      }
      if (encrypted)
      {
        string encryptedKeyId = RsT.D();
        RCi dataReferences = new RCi();
        if (!RHz.Lx(encryptedHeader))
        {
          string headerDataId = RsT.D();
          encryptedHeader = RsT.f(headerDataId, this.encryptionAlgorithm, "#" + encryptedKeyId, encryptedHeader, this.wssePrefix);
          dataReferences.Add((object) ("#" + headerDataId));
        }
        if (!RHz.Lx(encryptedBody))
        {
          string bodyDataId = RsT.D();
          encryptedBody = RsT.f(bodyDataId, this.encryptionAlgorithm, "#" + encryptedKeyId, encryptedBody, this.wssePrefix);
          dataReferences.Add((object) ("#" + bodyDataId));
        }
        for (int dataIndex = 0; dataIndex < this.attachments.T(); dataIndex++)
        {
          Rsi part = (Rsi) this.attachments.s(dataIndex);
          if (part.mx())
          {
            RBx partId = new RBx();
            part.f(partId);
            string partDataId = RsT.D();
            RBx cipherPart = new RBx();
            part.I(cipherPart);
            string partData = RsT.g(partDataId, this.encryptionAlgorithm, "#" + encryptedKeyId, cipherPart.f(), "cid:" + partId.f(), "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Ciphertext-Transform", this.wssePrefix);
            part.L("application/octet-stream");
            encryptedParts.Add((object) partData);
            dataReferences.Add((object) ("#" + partDataId));
          }
        }
        iTs recipient = (iTs) this.recipientCerts.s(0);
        RBx keyDigest = new RBx();
        new RkU().R(this.keyDigestAlgorithm, keyDigest);
        if (keyDigest.n() == 0)
        {
          keyDigest.q("");
        }
        string cipherKey = RsT.a(symmetricKey, this.keyEncryptionAlgorithm, keyDigest.f(), this.mgfAlgorithm, recipient, this.oaepParams);
        string recipientReferenceId = "STR-" + RsT.D();
        string recipientTokenId = "";
        if (f() == TokenFormatX509)
        {
          recipientTokenId = RsT.D();
          AddBinaryToken(recipientTokenId, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3", recipient);
          keyTokenIndexes.Add((object) (this.tokenIds.T() - 1));
        }
        else if (f() == TokenFormatPkiPath)
        {
          recipientTokenId = RsT.D();
          AddBinaryToken(recipientTokenId, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1", recipient);
          keyTokenIndexes.Add((object) (this.tokenIds.T() - 1));
        }
        string recipientKeyInfoId = RsT.D();
        string recipientKeyInfo = RsT.q(f(), recipientKeyInfoId, recipientReferenceId, this.wssePrefix, this.wsuPrefix, recipient, "#" + recipientTokenId, this.normalizeIssuerSubject, this.keyInfoOption);
        string encryptedKey = RsT.B(encryptedKeyId, this.keyEncryptionAlgorithm, keyDigest.f(), this.mgfAlgorithm, cipherKey, dataReferences, this.oaepParams, recipientKeyInfo);
        encryptedKeys.Add((object) encryptedKey);
      }
    }
    RBx usernameSecurity = new RBx();
    if (In() || !RHz.Lx(Ig()))
    {
      if (RHz.Lx(ID()))
      {
        Fail(ErrorNoPassword, "Password is empty.");
      }
      RBx token = new RBx();
      WriteUsernameToken(token);
      if (token.n() > 0)
      {
        usernameSecurity.f(securityOpen);
        usernameSecurity.f(token.f());
        usernameSecurity.f(securityClose);
      }
    }
    RBx security = new RBx();
    bool hasSecurityContent = false;
    security.f(signedSecurityOpen);
    if (!RHz.Lx(timestamp))
    {
      security.f(timestamp);
    }
    for (int extraIndex = 0; extraIndex < this.extraSecurityElements.T(); extraIndex++)
    {
      string extra = (string) this.extraSecurityElements.s(extraIndex);
      if (!RHz.Lx(extra))
      {
        security.f(extra);
      }
    }
    if (encryptedKeys.T() > 0)
    {
      for (int keyIndex = 0; keyIndex < encryptedKeys.T(); keyIndex++)
      {
        if (keyTokenIndexes.T() > 0)
        {
          int tokenIndex = 0;
          if (keyIndex < keyTokenIndexes.T())
          {
            tokenIndex = (int) keyTokenIndexes.s(keyIndex);
          }
          if (tokenIndex >= 0 && tokenIndex < this.tokenIds.T())
          {
            security.f(RsT.f((string) this.tokenIds.s(tokenIndex), this.wssePrefix, this.wsuPrefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary", (string) this.tokenValueTypes.s(tokenIndex), (string) this.tokenValues.s(tokenIndex)));
          }
        }
        security.f(encryptedKeys.s(keyIndex).ToString());
        hasSecurityContent = true;
      }
    }
    if (encryptedParts.T() > 0)
    {
      for (int encryptedPartIndex = 0; encryptedPartIndex < encryptedParts.T(); encryptedPartIndex++)
      {
        security.f(encryptedParts.s(encryptedPartIndex).ToString());
        hasSecurityContent = true;
      }
    }
    if (!RHz.Lx(signature))
    {
      if (signingTokenIndex >= 0 && signingTokenIndex < this.tokenIds.T())
      {
        security.f(RsT.f((string) this.tokenIds.s(signingTokenIndex), this.wssePrefix, this.wsuPrefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary", (string) this.tokenValueTypes.s(signingTokenIndex), (string) this.tokenValues.s(signingTokenIndex)));
      }
      security.f(signature);
      hasSecurityContent = true;
    }
    security.f(securityClose);
    if (!hasSecurityContent)
    {
      security.w();
    }
    security.f(usernameSecurity.f());
    BuildEnvelope(security.ToString(), encryptedHeader, encryptedBody, headerId, bodyId);
  }
  private void AddBinaryToken(string tokenId, string valueType, iTs cert)
  {
    this.tokenIds.Add((object) tokenId);
    this.tokenValueTypes.Add((object) valueType);
    byte[] encoded = cert.xb();
    if (valueType.Equals("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1"))
    {
      encoded = iTi.cI(cert);
    }
    this.tokenValues.Add((object) RHz.HD(RHz.w(encoded, false)));
  }
  public void xj(RBx headers)
  {
    if (IsMultipart())
    {
      this.startId.q(RsT.D());
      if (this.boundary.n() == 0)
      {
        this.boundary.q("NSMIMEBoundary_" + RsT.D());
      }
      headers.f("Content-Type: multipart/related; boundary=\"");
      headers.f(this.boundary.f());
      headers.f("\"; type=\"application/soap+xml\"; start=\"<");
      headers.f(this.startId.f());
      headers.f(">\"");
      this.contentType.Aq(headers);
    }
    else
    {
      headers.q("Content-Type: application/soap+xml; charset=UTF-8");
    }
  }
  private bool IsMultipart()
  {
    return this.attachments.T() > 0 || !this.enableSendingSoap;
  }
  public void KZ()
  {
    this.rootPart = new Rsi();
    this.rootPart.p(this.partOptions.f());
    this.rootPart.a("<" + this.startId.f() + ">");
    this.rootPart.L("application/soap+xml; charset=UTF-8");
    this.rootPart.pC(g());
    BuildEnvelope(null, null, null, null, null);
    this.rootPart.pI(this.rootSoap.h());
    string separator = "--" + this.boundary.f();
    RCD output = this.outputStream;
    if (xt(Rsk.Qb))
    {
      output = (RCD) (System.IO.Stream) new Rsx(output, this.logSink, ".out", this.contentType.f());
    }
    if (!IsMultipart())
    {
      output.PC(this.rootSoap.h());
    }
    else
    {
      output.PC(RHz.Hf(separator));
      output.PC(RHH.laf);
      this.rootPart.p(this.partOptions.f());
      this.rootPart.pY(output);
      output.PC(RHH.laf);
      for (int index = 0; index < this.attachments.T(); index++)
      {
        Rsi part = (Rsi) this.attachments.s(index);
        output.PC(RHz.Hf(separator));
        output.PC(RHH.laf);
        part.p(this.partOptions.f());
        part.pY(output);
        output.PC(RHH.laf);
      }
      output.PC(RHz.Hf(separator));
      output.PC(RHz.Hf("--"));
      output.PC(RHH.laf);
    }
  }
  public RCD IX()
  {
    this.rootPart = new Rsi();
    this.rootPart.p(this.partOptions.f());
    this.rootPart.a("<" + this.startId.f() + ">");
    this.rootPart.L("application/soap+xml; charset=UTF-8");
    this.rootPart.pC(g());
    BuildEnvelope(null, null, null, null, null);
    this.rootPart.pI(this.rootSoap.h());
    if (xt(Rsk.Qb))
    {
      return new RPU((RCD) (System.IO.Stream) new RsV(this), this.logSink, ".out", this.contentType.f());
    }
    return (RCD) (System.IO.Stream) new RsV(this);
  }
  public bool xt(string category)
  {
    if (this.logSink == null)
    {
      return false;
    }
    return this.logFilter.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(Rsk.QH.ToLower(System.Globalization.CultureInfo.InvariantCulture), System.StringComparison.Ordinal) != -1 || this.logFilter.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(category.ToLower(System.Globalization.CultureInfo.InvariantCulture), System.StringComparison.Ordinal) != -1;
  }
  public void xx(string value)
  {
    this.inclusivePrefixes = value;
  }
  public int Il()
  {
    return this.logLevel;
  }
  public void xC(int value)
  {
    this.logLevel = value;
  }
  public bool IK()
  {
    return this.wasVerified;
  }
  public bool II()
  {
    return this.wasDecrypted;
  }
  public Rsi IW()
  {
    return this.rootPart;
  }
  public string Ig()
  {
    return this.userName;
  }
  public void xu(string value)
  {
    this.userName = value;
  }
  public string ID()
  {
    return this.password;
  }
  public void xD(string value)
  {
    this.password = value;
  }
  public string Ib()
  {
    return this.securityRole;
  }
  public void xL(string value)
  {
    this.securityRole = value;
  }
  public bool In()
  {
    return this.useUsernameToken;
  }
  public void xe(bool value)
  {
    this.useUsernameToken = value;
  }
  public int IJ()
  {
    return this.passwordType;
  }
  public void xy(int value)
  {
    this.passwordType = value;
  }
  public bool IE()
  {
    return this.usePasswordNonce;
  }
  public void xB(bool value)
  {
    this.usePasswordNonce = value;
  }
  private void LogDebug(string message)
  {
    if (this.logLevel < hob)
    {
      return;
    }
    if (xt(Rsk.Ql))
    {
      this.logSink.I(".log", "[DEBUG]" + message + RHH.d);
    }
    RaiseLog("DEBUG", message);
  }
  private void LogInfo(string message)
  {
    if (this.logLevel < Rsk.hoa)
    {
      return;
    }
    if (xt(Rsk.Ql))
    {
      this.logSink.I(".log", "[INFO]" + message + RHH.d);
    }
    RaiseLog("INFO", message);
  }
  private void LogError(string message)
  {
    if (this.logLevel < hoc)
    {
      return;
    }
    if (xt(Rsk.Ql))
    {
      this.logSink.I(".log", "[ERROR]" + message + RHH.d);
    }
    RaiseLog("ERROR", message);
  }
  private void LogErrorStream(RCD stream)
  {
    if (this.logLevel < hoc)
    {
      return;
    }
    string content = "";
    if (stream != null)
    {
      byte[] buffer = new byte[3072];
      do
      {
        if (stream.kP(buffer) <= 0)
        {
          break;
        }
        content += RHz.xL(buffer);
      }
      while (stream.tS() > 0);
    }
    if (xt(Rsk.Ql))
    {
      this.logSink.I(".log", "[ERROR]\r\n" + content + RHH.d);
    }
    RaiseLog("ERROR", content);
  }
  private void Fail(int code, string message)
  {
    this.LogError(message);
    throw new RBi(code, message);
  }
  private void FailWith(int code, System.Exception error)
  {
    Fail(code, error.Message);
  }
  public void w(int code, string message)
  {
    RBx text = new RBx();
    text.q("Error[");
    text.o(code);
    text.f("]: ");
    text.f(message);
    this.LogInfo(text.f());
    FG(code, message);
  }
  private string GetKeyIdentifier(iNB keyInfo)
  {
    string identifier = "";
    if (keyInfo == null)
    {
      return identifier;
    }
    iNB identifierNode = RsT.v(keyInfo, "KeyIdentifier", "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd");
    if (identifierNode == null)
    {
      identifierNode = RsT.v(keyInfo, "KeyIdentifier", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
    }
    if (identifierNode != null)
    {
      string value = identifierNode.aa();
      string encodingType = RsT.K(identifierNode, "EncodingType");
      if (!encodingType.Equals("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary"))
      {
        Fail(ErrorKeyEncoding, "KeyIdentifier encoding type not supported:" + encodingType);
      }
      RBx result = new RBx();
      byte[] decoded = RHz.v(value);
      RVi.T(decoded, decoded.Length, result);
      return result.f();
    }
    return identifier;
  }
  private iTs GetReferencedCertificate(iNB keyInfo)
  {
    iNB reference = RsT.v(keyInfo, "Reference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
    if (reference == null)
    {
      return null;
    }
    string uri = RsT.K(reference, "URI");
    string valueType = RsT.K(reference, "ValueType");
    if (!uri.StartsWith("#", System.StringComparison.Ordinal))
    {
      Fail(ErrorKeyResolution, "The key reference URI is not supported: " + uri);
    }
    if (!RHz.Lx(valueType) && !"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3".Equals(valueType) && !"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1".Equals(valueType))
    {
      Fail(ErrorKeyResolution, "The key reference type is not supported: " + valueType);
    }
    string tokenValue = null;
    string tokenValueType = "";
    string tokenId = RHz.IM(uri, 1);
    for (int index = 0; index < this.tokenIds.T(); index++)
    {
      if (this.tokenIds.s(index).Equals((object) tokenId))
      {
        tokenValue = (string) this.tokenValues.s(index);
        tokenValueType = (string) this.tokenValueTypes.s(index);
        break;
      }
    }
    if (RHz.Lx(tokenValue))
    {
      Fail(ErrorKeyResolution, "Cannot find the binary token for id: " + tokenId);
    }
    if (!RHz.Lx(tokenValueType) && !"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3".Equals(tokenValueType) && !"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1".Equals(tokenValueType))
    {
      Fail(ErrorKeyResolution, "The key reference type is not supported: " + tokenValueType);
    }
    if (!RHz.Lx(valueType) && !valueType.Equals(tokenValueType))
    {
      Fail(ErrorKeyResolution, "The binary token value type is not correct, expected:" + valueType + ", but was: " + tokenValueType);
    }
    if (RHz.Lx(valueType) && RHz.Lx(tokenValueType))
    {
      Fail(ErrorKeyResolution, "The key reference type is not specified.");
    }
    byte[] encoded = RHz.v(tokenValue);
    if ("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1".Equals(valueType))
    {
      return new iTs(7, iTi.cP(encoded), "", "*");
    }
    return new iTs(encoded);
  }
  private void ReportRecipient(int keyIndex, string dataAlgorithm)
  {
    iNB keyInfo = RsT.v(this.xmlParser.BI(this.encryptedKeyPaths.s(keyIndex).ToString()), "KeyInfo", "http://www.w3.org/2000/09/xmldsig#");
    LogDebug("Recipient Key info:");
    LogDebug(this.xmlParser.g(keyInfo.emh, keyInfo.emi));
    iTs recipient = GetReferencedCertificate(keyInfo);
    if (this.eventHandler != null)
    {
      string issuer = RsT.M(keyInfo, "X509IssuerName", "http://www.w3.org/2000/09/xmldsig#");
      string serial = RsT.M(keyInfo, "X509SerialNumber", "http://www.w3.org/2000/09/xmldsig#");
      if (recipient != null)
      {
        issuer = recipient.xO();
        serial = recipient.qb();
      }
      this.eventHandler.AP(issuer, serial, GetKeyIdentifier(keyInfo), dataAlgorithm);
    }
  }
  private void ReportSigner(iNB keyInfo)
  {
    LogDebug("Signer Key info:");
    LogDebug(this.xmlParser.g(keyInfo.emh, keyInfo.emi));
    iTs signer = GetReferencedCertificate(keyInfo);
    if (this.eventHandler != null)
    {
      string issuer = RsT.M(keyInfo, "X509IssuerName", "http://www.w3.org/2000/09/xmldsig#");
      string serial = RsT.M(keyInfo, "X509SerialNumber", "http://www.w3.org/2000/09/xmldsig#");
      byte[] subjectKeyId = RHH.kzw;
      if (signer != null)
      {
        issuer = signer.xO();
        serial = signer.qb();
        subjectKeyId = signer.xx();
      }
      this.eventHandler.Ad(issuer, serial, GetKeyIdentifier(keyInfo), subjectKeyId);
      if (p() == null)
      {
        jM(signer);
      }
    }
  }
  private void AuthenticateUser(string user, string[] expectedPassword, string tokenPasswordType, bool[] accepted)
  {
    if (this.eventHandler != null)
    {
      this.eventHandler.AS(user, expectedPassword, tokenPasswordType, accepted);
    }
  }
  private void RaiseLog(string level, string message)
  {
    if (this.eventHandler != null)
    {
      this.eventHandler.kt(level, message);
    }
  }
}
}
