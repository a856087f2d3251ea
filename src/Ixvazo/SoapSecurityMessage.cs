using System;
using System.Globalization;

namespace Ixvazo
{
internal sealed class SoapSecurityMessage : SecurityProvider
{
  public const string E = "yyyy-MM-ddTHH:mm:ss.fffZ";
  public const string Q = "http://schemas.xmlsoap.org/soap/envelope/";
  public const string hnq = "http://www.w3.org/2003/05/soap-envelope";
  public const string H = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
  public const string l = "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd";
  public const string WsuNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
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
  public const string DefaultSoapPrefix = "soapenv";
  public const int LogLevelInfo = 1;
  public const int LogLevelDebug = 2;
  public const int q = 1;
  public const int LogLevelError = 0;
  public const int hod = 2;
  public const int SoapVersion11 = 1;
  public const int hof = 0;
  public const string y = ".log";
  public const string F = ".in";
  public const string hog = ".out";
  public const string QE = ".ieb";
  public const string QQ = ".oeb";
  public const string Qa = ".decrypted";
  public const string DebugTargetAll = "all";
  public const string DebugTargetLog = "log";
  public const string DebugTargetOutgoing = "Outgoing";
  public const string DebugTargetIncoming = "Incoming";
  public const string DebugTargetIncomingMessage = "IncomingMessage";
  public const string DebugTargetOutgoingMessage = "OutgoingMessage";
  public const string AlgorithmAesCbc128 = "AESCBC128";
  public const string AlgorithmAesCbc192 = "AESCBC192";
  public const string AlgorithmAesCbc256 = "AESCBC256";
  public const int t = 0;
  public const int hoh = 1;
  public const int SoapVersion12 = 2;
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
  private MimePart rootPart;
  private ByteStream2 inputStream;
  private BoundaryReader partReader;
  private ByteStream2 outputStream;
  private bool encryptHeaderPayload;
  private bool transformHeaderPayload;
  private bool transformBodyPayload;
  private int logLevel = 1;
  private XmlStreamParser xmlParser;
  private XmlStreamWriter xmlWriter;
  private bool wasDecrypted;
  private bool wasVerified;
  private bool useUsernameToken;
  private int passwordType;
  private byte[] leadingBytes = SecurityProvider.EmptyBytes;
  private ByteBuffer2 rootSoap = new ByteBuffer2();
  private string encoding = "UTF-8";
  private ObjectList attachments = new ObjectList();
  private TextBuffer contentType = new TextBuffer();
  private TextBuffer startId = new TextBuffer();
  private TextBuffer boundary = new TextBuffer();
  private ByteBuffer2 headerPayload = new ByteBuffer2();
  private TextBuffer headerPayloadId = new TextBuffer();
  private bool signHeaderPayload = true;
  private ByteBuffer2 bodyPayload = new ByteBuffer2();
  private string bodyPayloadChildId = "";
  private bool encryptBodyPayload = true;
  private TextBuffer securityPath = new TextBuffer();
  private TextBuffer usernameTokenPath = new TextBuffer();
  private ObjectList encryptedKeyIds = new ObjectList();
  private ObjectList encryptedKeyPaths = new ObjectList();
  private ObjectList decryptedKeys = new ObjectList();
  private ObjectList debugKeyIds = new ObjectList();
  private ObjectList debugKeys = new ObjectList();
  private ObjectList tokenIds = new ObjectList();
  private ObjectList tokenValueTypes = new ObjectList();
  private ObjectList tokenValues = new ObjectList();
  private TextBuffer actor = new TextBuffer();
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
  private TextBuffer partOptions = new TextBuffer();
  private string userName = "";
  private string password = "";
  private string securityRole = "";
  private TextBuffer messageHeaders = new TextBuffer();
  private int signingTokenFormat;
  private int encryptionTokenFormat;
  private string inclusivePrefixes = "";
  private bool buildInclusiveNamespaces = true;
  private ObjectList extraSecurityElements = new ObjectList();
  private int rootPartEncoding = 4;
  private ObjectList signerCaCerts = new ObjectList();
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
  private CertificateManager2 signerCert;
  private ObjectList recipientCerts = new ObjectList();
  private CertificateManager2 certificate;
  private CertificateManager2 signingCert;
  private LogWriter logSink;
  private ITokenWriter eventHandler;
  private string logFilter = "all";
  private int currentOperation;
  public SoapSecurityMessage(object handler, object context) : base(context)
  {
    if (handler is ITokenWriter)
    {
      this.eventHandler = (ITokenWriter) handler;
    }
    this.xmlParser = new XmlStreamParser(handler, context);
    this.xmlWriter = new XmlStreamWriter(handler, context);
    this.xmlWriter.SetNewLine("");
    this.xmlWriter.SetRecordFile("");
  }
  public bool X()
  {
    return this.keyInfoOption;
  }
  public void SetRequiredFlag(bool value)
  {
    this.keyInfoOption = value;
  }
  public void SetSendingEnabled(bool value)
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
  public void SetRequiredElement(string value)
  {
    this.requiredElement = value;
  }
  public void SetCheckSignerChain(bool value)
  {
    this.checkSignerChain = value;
  }
  public bool I()
  {
    return this.checkSignerChain;
  }
  public void SetSignerCaCerts(ObjectList certs)
  {
    this.signerCaCerts.Clear();
    this.signerCaCerts.AddAll(certs);
  }
  public int GetRootPartEncoding()
  {
    return this.rootPartEncoding;
  }
  public void SetRootPartEncoding(int value)
  {
    this.rootPartEncoding = value;
  }
  public int GetSignedHeaderCount()
  {
    return this.extraSecurityElements.GetCount();
  }
  public void SetSignedHeaderCount(int count)
  {
    this.extraSecurityElements.SetCount(count);
  }
  public string GetSignedHeader(int index)
  {
    if (index >= 0 && index < this.extraSecurityElements.GetCount())
    {
      return (string) this.extraSecurityElements.Get(index);
    }
    return "";
  }
  public void SetSignedHeader(int index, string value)
  {
    if (index >= 0 && index < this.extraSecurityElements.GetCount())
    {
      this.extraSecurityElements.Set((object) value, index);
    }
  }
  public bool GetNormalizeIssuerSubject()
  {
    return this.normalizeIssuerSubject;
  }
  public void SetNormalizeIssuerSubject(bool value)
  {
    this.normalizeIssuerSubject = value;
  }
  public bool J()
  {
    return this.buildInclusiveNamespaces;
  }
  public void SetInclusiveNamespaces(bool value)
  {
    this.buildInclusiveNamespaces = value;
  }
  public int GetSigningFormat()
  {
    return this.signingTokenFormat;
  }
  public void SetSigningFormat(int value)
  {
    this.signingTokenFormat = value;
  }
  public int GetEncryptionFormat()
  {
    return this.encryptionTokenFormat;
  }
  public void SetEncryptionFormat(int value)
  {
    this.encryptionTokenFormat = value;
  }
  public CertificateManager2 GetSigningCert()
  {
    return this.certificate;
  }
  public void SetSigningCert(CertificateManager2 value)
  {
    this.certificate = value;
  }
  public CertificateManager2 GetEncryptionCert()
  {
    return this.signerCert;
  }
  public void SetEncryptionCert(CertificateManager2 value)
  {
    this.signerCert = value;
  }
  public ObjectList GetEncryptionCerts()
  {
    return this.recipientCerts;
  }
  public void SetEncryptionCerts(ObjectList value)
  {
    this.recipientCerts = value;
  }
  public string GetEncryptionAlgorithm()
  {
    return this.encryptionAlgorithm;
  }
  public void SetEncryptionAlgorithm(string value)
  {
    string algorithm;
    if (value.StartsWith("http://", System.StringComparison.Ordinal))
    {
      this.encryptionAlgorithm = value;
      return;
    }
    algorithm = value.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
    algorithm = StringHelper.NormalizePath(algorithm);
    if (algorithm.Equals(AlgorithmAesCbc128) || algorithm.Equals("AES") || algorithm.Equals("2.16.840.1.101.3.4.1.2"))
    {
      algorithm = "http://www.w3.org/2001/04/xmlenc#aes128-cbc";
    }
    else if (algorithm.Equals(AlgorithmAesCbc192) || algorithm.Equals("2.16.840.1.101.3.4.1.22"))
    {
      algorithm = "http://www.w3.org/2001/04/xmlenc#aes192-cbc";
    }
    else if (algorithm.Equals(AlgorithmAesCbc256) || algorithm.Equals("2.16.840.1.101.3.4.1.42"))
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
  public void SetKeyDigestAlgorithm(string value)
  {
    this.keyDigestAlgorithm = value;
  }
  public string T()
  {
    return this.mgfAlgorithm;
  }
  public void SetOaepParams(string value)
  {
    this.oaepParams = value;
  }
  public string lX()
  {
    return this.oaepParams;
  }
  public void SetMgfAlgorithm(string value)
  {
    this.mgfAlgorithm = value;
  }
  public ObjectList ll()
  {
    return this.attachments;
  }
  public void jD(ObjectList value)
  {
    this.attachments = value;
  }
  public int lK()
  {
    throw new PgpException(ErrorNotImplemented, "Not implemented.");
  }
  public void jL(int value)
  {
    throw new PgpException(ErrorNotImplemented, "Not implemented.");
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
  public string GetMessageHeaders()
  {
    if (this.messageHeaders.GetLength() == 0)
    {
      this.WriteContentType(this.messageHeaders);
    }
    return this.messageHeaders.ToString();
  }
  public void SetMessageHeaders(string value)
  {
    this.messageHeaders.SetText(value);
  }
  public bool GetUseSignerCert()
  {
    return this.requireSigningCert;
  }
  public void SetUseSignerCert(bool value)
  {
    this.requireSigningCert = value;
  }
  public string lb()
  {
    return this.keyEncryptionAlgorithm;
  }
  public void SetKeyEncryptionUri(string value)
  {
    if (!StringHelper.EqualsIgnoreCase(value, "http://www.w3.org/2001/04/xmlenc#rsa-1_5") && !StringHelper.EqualsIgnoreCase(value, "http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p") && !StringHelper.EqualsIgnoreCase(value, "http://www.w3.org/2009/xmlenc11#rsa-oaep"))
    {
      Fail(ErrorEncrypt, "Invalid KeyEncryptionAlgorithm: " + value);
    }
    this.keyEncryptionAlgorithm = value;
  }
  public int GetTimestampTtl()
  {
    return this.timestampTtl;
  }
  public void SetTimestampTtl(int value)
  {
    this.timestampTtl = value;
  }
  public bool lJ()
  {
    return this.signTimestamp;
  }
  public void SetSignTtl(bool value)
  {
    this.signTimestamp = value;
  }
  public void RunDecodeFirst()
  {
    RunOperation(OpDecodeFirst);
  }
  public void RunDecodeThird()
  {
    RunOperation(OpDecodeThird);
  }
  public void RunEncodeFirst()
  {
    RunOperation(OpEncodeFirst);
  }
  public void RunReset()
  {
    RunOperation(OpReset);
  }
  public void SetInputStream(ByteStream2 stream)
  {
    this.inputStream = stream;
  }
  public void SetOutputStream(ByteStream2 stream)
  {
    this.outputStream = stream;
  }
  public void RunEncodeSecond()
  {
    RunOperation(OpEncodeSecond);
  }
  public void RunEncodeThird()
  {
    RunOperation(OpEncodeThird);
  }
  public void RunDecodeSecond()
  {
    RunOperation(OpDecodeSecond);
  }
  protected internal override string ApplyConfigProperty(ConfigProperty config)
  {
    if (config.IsNamed("SOAPPrefix"))
    {
      if (config.IsValueless())
      {
        return GetSoapPrefix() ?? "";
      }
      SetSoapPrefix(config.GetRawValue());
    }
    else if (config.IsNamed("SignerCACert"))
    {
      if (config.IsValueless())
      {
        return "";
      }
      string cert = config.GetRawValue();
      if (cert.StartsWith("+", System.StringComparison.Ordinal))
      {
        this.signerCaCerts.Add((object) StringHelper.Substring(cert, 1));
      }
      else
      {
        this.signerCaCerts.Clear();
        this.signerCaCerts.Add((object) cert);
      }
    }
    else if (config.IsNamed("DebugSymmetricKey"))
    {
      if (config.IsValueless())
      {
        return "";
      }
      string entry = config.GetRawValue();
      int separator = entry.IndexOf("|", System.StringComparison.Ordinal);
      string keyId = StringHelper.Substring(entry, 0, separator);
      string key = StringHelper.Substring(entry, separator + 1);
      this.debugKeyIds.Add((object) keyId);
      this.debugKeys.Add((object) key);
    }
    else if (config.IsNamed("TransformSoapHeaderPayload"))
    {
      if (config.IsValueless())
      {
        return this.transformHeaderPayload.ToString() ?? "";
      }
      this.transformHeaderPayload = config.GetBooleanValue();
    }
    else if (config.IsNamed("TransformSoapBodyPayload"))
    {
      if (config.IsValueless())
      {
        return this.transformBodyPayload.ToString() ?? "";
      }
      this.transformBodyPayload = config.GetBooleanValue();
    }
    else if (config.IsNamed("SignSoapHeaderPayload"))
    {
      if (config.IsValueless())
      {
        return this.signHeaderPayload.ToString() ?? "";
      }
      this.signHeaderPayload = config.GetBooleanValue();
    }
    else if (config.IsNamed("EncryptSoapBodyPayload"))
    {
      if (config.IsValueless())
      {
        return this.encryptBodyPayload.ToString() ?? "";
      }
      this.encryptBodyPayload = config.GetBooleanValue();
    }
    else if (config.IsNamed("NormalizeIssuerSubject"))
    {
      if (config.IsValueless())
      {
        return GetNormalizeIssuerSubject().ToString() ?? "";
      }
      SetNormalizeIssuerSubject(config.GetBooleanValue());
    }
    else if (config.IsNamed("RootSoapContent"))
    {
      if (config.IsValueless())
      {
        return GetRootSoapContent() ?? "";
      }
    }
    else if (config.IsNamed("rootSoapEncoding"))
    {
      if (config.IsValueless())
      {
        return this.encoding ?? "";
      }
    }
    else if (config.IsNamed("requiredElement"))
    {
      if (config.IsValueless())
      {
        return this.requiredElement ?? "";
      }
      this.requiredElement = config.GetRawValue();
    }
    else if (config.IsNamed("SigningSecurityTokenFormat"))
    {
      if (config.IsValueless())
      {
        return GetSigningFormat().ToString() ?? "";
      }
      SetSigningFormat(config.GetIntValue());
    }
    else if (config.IsNamed("EncryptionSecurityTokenFormat"))
    {
      if (config.IsValueless())
      {
        return GetEncryptionFormat().ToString() ?? "";
      }
      this.SetEncryptionFormat(config.GetIntValue());
    }
    else if (config.IsNamed("SoapVer"))
    {
      if (config.IsValueless())
      {
        return GetSoapVersion().ToString() ?? "";
      }
      SetSoapVersion(config.GetIntValue());
    }
    else if (config.IsNamed("UsePasswordNonce"))
    {
      if (config.IsValueless())
      {
        return GetUsePasswordNonce().ToString() ?? "";
      }
      SetUsePasswordNonce(config.GetBooleanValue());
    }
    else if (config.IsNamed("SigningSoapBodyPayloadChildId"))
    {
      if (config.IsValueless())
      {
        return this.bodyPayloadChildId ?? "";
      }
      this.bodyPayloadChildId = config.GetRawValue();
    }
    else if (config.IsNamed("signTTL"))
    {
      if (config.IsValueless())
      {
        return this.signTimestamp.ToString() ?? "";
      }
      this.signTimestamp = config.GetBooleanValue();
    }
    else if (config.IsNamed("buildInclusiveNamespaces"))
    {
      if (config.IsValueless())
      {
        return this.buildInclusiveNamespaces.ToString() ?? "";
      }
      this.buildInclusiveNamespaces = config.GetBooleanValue();
    }
    else if (config.IsNamed("ExcludeBodyIdForUnsignedMsg"))
    {
      if (config.IsValueless())
      {
        return this.excludeBodyIdForUnsigned.ToString() ?? "";
      }
      this.excludeBodyIdForUnsigned = config.GetBooleanValue();
    }
    else if (config.IsNamed("EnableSendingSoap"))
    {
      if (config.IsValueless())
      {
        return this.enableSendingSoap.ToString() ?? "";
      }
      this.enableSendingSoap = config.GetBooleanValue();
    }
    else if (config.IsNamed("SkipHeadingEmptyLines"))
    {
      if (config.IsValueless())
      {
        return this.skipHeadingEmptyLines.ToString() ?? "";
      }
      this.skipHeadingEmptyLines = config.GetBooleanValue();
    }
    else
    {
      return base.ApplyConfigProperty(config);
    }
    return "";
  }
  private void EncodeMessage()
  {
    GetMessageHeaders();
    try
    {
      WriteMultipartBody();
    }
    catch (System.IO.IOException ex)
    {
      FailWith(ErrorIo, ex);
    }
  }
  private void DecodeMessage()
  {
    ReadMessageParts();
    ProcessSecurityHeader();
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
      throw new PgpException(ErrorComponentBusy, "Component is busy.");
    }
    PgpException error = null;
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
          ResetState();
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
    catch (PgpException ex)
    {
      error = ex;
    }
    finally
    {
      if (error != null)
      {
        this.ReportError(error.GetErrorCode(), error.GetErrorMessage());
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
  public ObjectList GetMimePartList()
  {
    return this.attachments;
  }
  public string GetBoundaryText()
  {
    return this.boundary.GetText();
  }
  public string lZ()
  {
    return this.logFilter;
  }
  public void SetDebugTargets(string value)
  {
    this.logFilter = value;
  }
  public void ResetState()
  {
    this.currentOperation = OpNone;
    for (int index = 0; index < this.attachments.GetCount(); index++)
    {
      ((MimePart) this.attachments.Get(index)).CloseStreams();
    }
    this.attachments.Clear();
    if (this.rootPart != null)
    {
      this.rootPart.CloseStreams();
      this.rootPart = null;
    }
    this.leadingBytes = SecurityProvider.EmptyBytes;
    this.rootSoap.Clear();
    this.encoding = DefaultEncoding;
    this.inputStream = null;
    this.partReader = null;
    this.outputStream = null;
    this.contentType.Clear();
    this.startId.Clear();
    this.boundary.Clear();
    this.headerPayload.Clear();
    this.headerPayloadId.Clear();
    this.encryptHeaderPayload = false;
    this.signHeaderPayload = true;
    this.bodyPayload.Clear();
    this.encryptBodyPayload = true;
    this.securityPath.Clear();
    this.usernameTokenPath.Clear();
    this.encryptedKeyIds.Clear();
    this.encryptedKeyPaths.Clear();
    this.decryptedKeys.Clear();
    this.tokenIds.Clear();
    this.tokenValueTypes.Clear();
    this.tokenValues.Clear();
    this.xmlParser.CloseOpenElement();
    this.logLevel = SoapSecurityMessage.LogLevelInfo;
    this.logFilter = SoapSecurityMessage.DebugTargetAll;
    this.wasDecrypted = false;
    this.wasVerified = false;
    this.userName = "";
    this.securityRole = "";
    this.inclusivePrefixes = "";
    this.useUsernameToken = false;
    this.usePasswordNonce = true;
    this.wssePrefix = "wsse";
    this.wsuPrefix = "wsu";
    this.messageHeaders.Clear();
    this.signingTokenFormat = 0;
    this.encryptionTokenFormat = 0;
    SetSoapPrefix(SoapSecurityMessage.DefaultSoapPrefix);
    this.buildInclusiveNamespaces = true;
    this.debugKeyIds.Clear();
    this.debugKeys.Clear();
    this.transformHeaderPayload = false;
    this.transformBodyPayload = false;
    this.excludeBodyIdForUnsigned = false;
    this.timestampTtl = 0;
    this.signTimestamp = false;
  }
  public string GetRootSoapContent()
  {
    return this.rootSoap.ToText();
  }
  public ObjectList GetMimePartsAlias()
  {
    return this.attachments;
  }
  public void SetDiagnosticLog(LogWriter sink)
  {
    this.logSink = sink;
  }
  private bool ReadPartHeaders(MimePart part)
  {
    return WsSecurityUtil.WriteDecodedXml(part, this.leadingBytes, base.Configuration);
  }
  public void LoadRawContent(string value)
  {
    this.contentType.SetText(value);
    this.leadingBytes = this.contentType.GetBytes();
    MimePart headerPart = null;
    try
    {
      try
      {
        headerPart = new MimePart();
        headerPart.SetSource(this.partOptions.GetText());
      }
      catch (System.IO.IOException ex)
      {
        FailWith(ErrorIo, ex);
      }
      ReadPartHeaders(headerPart);
      TextBuffer headers = new TextBuffer();
      headerPart.CopyTransferEncodingTo(headers);
      ObjectList parameters = MimeParameter.ParseParameters(headers.GetText());
      for (int index = 0; index < parameters.GetCount(); index++)
      {
        MimeParameter parameter = (MimeParameter) parameters.Get(index);
        if (parameter.MatchesName("start"))
        {
          this.startId.SetText(HeaderBlock.Unfold(parameter.GetValue()));
          if (this.startId.StartsWith("<") && this.startId.EndsWith(">"))
          {
            this.startId.RemoveStart(1);
            this.startId.SetLength(this.startId.GetLength() - 1);
          }
        }
        else if (parameter.MatchesName("boundary"))
        {
          this.boundary.SetText(parameter.GetValue());
        }
      }
    }
    finally
    {
      if (headerPart != null)
      {
        headerPart.CloseStreams();
      }
    }
  }
  public void ReadMessageParts()
  {
    ByteStream2 input = this.inputStream;
    if (IsDebugTargetEnabled(SoapSecurityMessage.DebugTargetIncoming))
    {
      input = new TapStream(input, this.logSink, ".in", this.contentType.GetText());
    }
    this.partReader = new BoundaryReader(input, SecurityProvider.DoubleCrLfBytes);
    BoundaryReader reader = this.partReader;
    if (this.leadingBytes.Length == 0)
    {
      ByteBuffer2 firstLine = new ByteBuffer2();
      firstLine.Load(reader.ReadAllBytes());
      if (this.skipHeadingEmptyLines)
      {
        while (firstLine.HasPrefix(SecurityProvider.CrLfBytes))
        {
          firstLine.Remove(0, 2);
        }
      }
      firstLine.Append(SecurityProvider.CrLfBytes);
      this.leadingBytes = firstLine.ToByteArray();
    }
    this.rootSoap.SetCharset(this.encoding);
    if (this.leadingBytes[0] == 60)
    {
      this.rootSoap.Load(this.leadingBytes);
    }
    else if (this.boundary.GetLength() == 0)
    {
      reader.SetInlineBoundary(false);
      reader.SetBoundary(SecurityProvider.EmptyBytes);
      byte[] buffer = new byte[1024];
      while (true)
      {
        try
        {
          int read = reader.Read(buffer);
          if (read <= 0)
          {
            break;
          }
          this.rootSoap.Append(buffer, 0, read);
        }
        catch (System.IO.IOException ex)
        {
          FailWith(ErrorIo, ex);
        }
      }
      this.LogInfo("Read Only one part:");
      this.LogInfo(this.rootSoap.ToText());
    }
    else
    {
      reader.SetInlineBoundary(true);
      reader.SetBoundary(StringHelper.GetBytes("--" + this.boundary.GetText()));
      reader.ReadAllText(base.Configuration);
      this.rootPart = FindOrLoadPart(this.startId.GetText());
      if (this.rootPart == null)
      {
        Fail(ErrorPartNotFound, "Cannot find body part.");
      }
      if (!this.rootPart.IsRaw())
      {
        try
        {
          ReadPartContent(this.rootPart, this.partReader, this.boundary);
        }
        catch (System.IO.IOException ex)
        {
          FailWith(ErrorIo, ex);
        }
      }
      try
      {
        this.rootPart.WriteCurrentTo(this.rootSoap);
      }
      catch (System.IO.IOException ex)
      {
        FailWith(ErrorIo, ex);
      }
    }
    ParseRootSoap();
    if (IsDebugTargetEnabled(SoapSecurityMessage.DebugTargetIncomingMessage))
    {
      this.logSink.WriteBytes(".ieb", this.rootSoap.ToByteArray());
    }
  }
  private void ParseRootSoap()
  {
    this.xmlParser.CloseOpenElement();
    this.xmlParser.SetBuildDom(true);
    try
    {
      if (this.logLevel >= LogLevelDebug)
      {
        LogDebug("Loading root soap:" + this.rootSoap.ToText());
      }
      this.xmlParser.WriteText(this.rootSoap.ToText());
    }
    catch (Exception ex)
    {
      FailWith(ErrorSoapDecode, ex);
    }
    this.xmlParser.ExpectXPath("/Envelope");
    SetSoapPrefix(this.xmlParser.GetTextContent());
    if (!StringHelper.IsEmpty(this.soapPrefix))
    {
      for (int nsIndex = 0; nsIndex < this.xmlParser.GetNamespaceList().GetCount(); nsIndex++)
      {
        XmlNamespace ns = (XmlNamespace) this.xmlParser.GetNamespaceList().Get(nsIndex);
        if (ns.GetPrefix().Equals(this.soapPrefix))
        {
          if (ns.GetValue().Equals("http://schemas.xmlsoap.org/soap/envelope/"))
          {
            this.soapVersion = SoapSecurityMessage.SoapVersion11;
          }
          else
          {
            this.soapVersion = SoapSecurityMessage.SoapVersion12;
          }
          break;
        }
      }
    }
    if (this.xmlParser.HasNode("/Envelope/Header"))
    {
      this.xmlParser.ExpectXPath("/Envelope/Header");
      string roleAttribute = this.soapVersion == SoapSecurityMessage.SoapVersion11 ? "actor" : "role";
      this.securityPath.Clear();
      this.usernameTokenPath.Clear();
      bool foundSecurity;
      if (this.securityRole.Length > 0)
      {
        string rolePath = "/Envelope/Header/Security[@" + roleAttribute + "=\"" + this.securityRole + "\"]";
        if (this.xmlParser.HasNode(rolePath + "/UsernameToken"))
        {
          this.usernameTokenPath.SetText(rolePath);
        }
      }
      if (this.usernameTokenPath.GetLength() <= 0)
      {
        string tokenPath = "/Envelope/Header/Security/UsernameToken";
        if (this.xmlParser.HasNode(tokenPath))
        {
          this.usernameTokenPath.SetText(this.xmlParser.ResolvePath(tokenPath).GetParent().GetFullPath());
        }
      }
      foundSecurity = false;
      if (this.actor.GetLength() > 0)
      {
        string actorPath = "/Envelope/Header/Security[@" + roleAttribute + "=\"" + this.actor.GetText() + "\"]";
        if (this.xmlParser.HasNode(actorPath))
        {
          this.securityPath.SetText(actorPath);
        }
      }
      else
      {
        string path = "/Envelope/Header";
        this.xmlParser.ExpectXPath(path);
        ObjectList children = this.xmlParser.GetChildNodes();
        int securityCount = 0;
        bool found = false;
        for (int childIndex = 0; childIndex < children.GetCount(); childIndex++)
        {
          XmlNode child = (XmlNode) children.Get(childIndex);
          if (child.MatchesName("Security"))
          {
            foundSecurity = true;
            securityCount++;
            if (!found && child.FindChild("UsernameToken") == null)
            {
              string role = null;
              for (int attributeIndex = 0; attributeIndex < child.attributes.GetCount(); attributeIndex++)
              {
                XmlAttribute attribute = (XmlAttribute) child.attributes.Get(attributeIndex);
                if (attribute.MatchesName(roleAttribute))
                {
                  role = attribute.GetValue();
                  this.actor.SetText(role);
                  break;
                }
              }
              if (StringHelper.IsEmpty(role))
              {
                found = true;
                path = path + "/Security[" + securityCount.ToString() + "]";
                this.securityPath.SetText(path);
              }
              else if (this.usernameTokenPath.GetLength() <= 0)
              {
                path = "/Envelope/Header/Security[@" + roleAttribute + "=\"" + this.actor.GetText() + "\"]";
                if (this.xmlParser.HasNode(path))
                {
                  this.securityPath.SetText(path);
                }
              }
            }
          }
          else
          {
            if (this.transformHeaderPayload)
            {
              string canonical = WsSecurityUtil.CanonicalizeXmlOption(this.rootSoap.ToText(), this.xmlParser.GetLastPath(), "http://www.w3.org/2001/10/xml-exc-c14n#", "", true);
              XmlStreamParser headerParser = new XmlStreamParser(null, new object());
              headerParser.SetBuildDom(true);
              headerParser.WriteText(canonical);
              headerParser.ExpectXPath("/Header/");
              SetSignedInfo(headerParser.GetContentText());
            }
            else
            {
              SetSignedInfo(this.xmlParser.GetTextRange(child.line, child.column));
            }
            this.headerPayloadId.SetText(WsSecurityUtil.GetNamespacedAttribute(child, "Id", WsuNamespace));
          }
          if (found && this.headerPayload.GetLength() > 0)
          {
            break;
          }
        }
      }
      if (foundSecurity && this.usernameTokenPath.GetLength() <= 0 && this.securityPath.GetLength() <= 0)
      {
        Fail(ErrorInvalidParameter, "Cannot find valid Securty node or UsernameToken.");
      }
    }
    if (this.xmlParser.HasNode("/Envelope/Body"))
    {
      this.xmlParser.ExpectXPath("/Envelope/Body");
      if (this.transformBodyPayload)
      {
        string canonicalBody = WsSecurityUtil.CanonicalizeXmlOption(this.rootSoap.ToText(), this.xmlParser.GetLastPath(), "http://www.w3.org/2001/10/xml-exc-c14n#", "", true);
        XmlStreamParser bodyParser = new XmlStreamParser(null, new object());
        bodyParser.SetBuildDom(true);
        bodyParser.WriteText(canonicalBody);
        bodyParser.ExpectXPath("/Body/");
        SetBodyText(bodyParser.GetContentText());
      }
      else
      {
        SetBodyText(this.xmlParser.GetContentText());
      }
    }
  }
  public static bool ReadPartContent(MimePart part, BoundaryReader reader, TextBuffer partBoundary)
  {
    reader.SetInlineBoundary(false);
    reader.SetBoundary(SecurityProvider.DoubleCrLfBytes);
    reader.SetInlineBoundary(true);
    reader.SetBoundary(StringHelper.GetBytes("--" + partBoundary.GetText()));
    byte[] buffer = new byte[4096];
    byte[] pendingLineEnd = null;
    while (true)
    {
      int read = reader.Read(buffer);
      if (read <= 0)
      {
        break;
      }
      if (pendingLineEnd != null)
      {
        part.AppendBytes(pendingLineEnd, 0, pendingLineEnd.Length);
        pendingLineEnd = null;
      }
      if (read > 1 && buffer[read - 2] == 13 && buffer[read - 1] == 10)
      {
        pendingLineEnd = SecurityProvider.CrLfBytes;
        read -= 2;
      }
      else if (read == buffer.Length && buffer[read - 1] == 13)
      {
        int next = reader.ReadByte();
        if (next == 10)
        {
          pendingLineEnd = SecurityProvider.CrLfBytes;
          read--;
        }
        else if (next >= 0)
        {
          byte[] extended = new byte[read + 1];
          SystemUtils.CopyElements(buffer, 0, extended, 0, read);
          extended[read] = (byte) (next & 0xFF);
          part.AppendBytes(extended, 0, read + 1);
          continue;
        }
      }
      part.AppendBytes(buffer, 0, read);
    }
    part.SetRaw(true);
    part.EncodeCurrent();
    return true;
  }
  private bool CanSkipEmptyLine()
  {
    return false;
  }
  private CertificateManager2 GetSigningCertificate()
  {
    CertificateManager2 cert = GetRecipientCert();
    if (cert == null && !GetUseSignerCert())
    {
      cert = GetSigningCert();
    }
    return cert;
  }
  private bool ReadNextPartHeader()
  {
    BoundaryReader reader = this.partReader;
    reader.SetInlineBoundary(false);
    reader.SetBoundary(SecurityProvider.DoubleCrLfBytes);
    byte[] line = reader.ReadAllBytes();
    if (line.Length == 0 && CanSkipEmptyLine())
    {
      line = reader.ReadAllBytes();
      if (line.Length != 0 && !ByteBuffer2.StartsWith(line, StringHelper.GetBytes("--")) && !ByteBuffer2.StartsWith(line, SecurityProvider.CrLfBytes))
      {
        ByteBuffer2 prefixed = new ByteBuffer2(SecurityProvider.CrLfBytes);
        prefixed.Append(line);
        line = prefixed.ToByteArray();
      }
    }
    if (ByteBuffer2.StartsWith(line, StringHelper.GetBytes("--")))
    {
      return false;
    }
    if (ByteBuffer2.StartsWith(line, SecurityProvider.CrLfBytes))
    {
      ByteBuffer2 header = new ByteBuffer2();
      header.WriteRange(line, 2, line.Length - 2);
      header.Append(SecurityProvider.CrLfBytes);
      this.leadingBytes = header.ToByteArray();
    }
    else
    {
      this.leadingBytes = SecurityProvider.EmptyBytes;
    }
    return this.leadingBytes.Length != 0;
  }
  private void VerifySignature(XmlNode signatureNode, string signaturePath)
  {
    XmlNode canonicalization = WsSecurityUtil.FindFirstNode(signatureNode, "CanonicalizationMethod", "http://www.w3.org/2000/09/xmldsig#");
    string canonicalizationAlgorithm = WsSecurityUtil.GetAttributeValue(canonicalization, "Algorithm");
    string signatureMethod = WsSecurityUtil.FindNodeAttributeValue(signatureNode, "SignatureMethod", "http://www.w3.org/2000/09/xmldsig#", "Algorithm");
    string signatureValue = WsSecurityUtil.FindSingleNodeText(signatureNode, "SignatureValue", "http://www.w3.org/2000/09/xmldsig#");
    string inclusivePrefixList = WsSecurityUtil.FindNodeAttributeValue(canonicalization, "InclusiveNamespaces", "http://www.w3.org/2001/10/xml-exc-c14n#", "PrefixList");
    XmlNode keyInfo = WsSecurityUtil.FindFirstNode(signatureNode, "KeyInfo", "http://www.w3.org/2000/09/xmldsig#");
    bool signerWasUnknown = GetEncryptionCert() == null;
    ReportSigner(keyInfo);
    string signedInfo = TransformSignature(canonicalizationAlgorithm, inclusivePrefixList, signaturePath, "", (CertificateManager2) null);
    try
    {
      WsSecurityUtil.VerifySignature(signedInfo, GetEncryptionCert(), signatureMethod, signatureValue);
      if (signerWasUnknown && GetEncryptionCert() != null)
      {
        VerifySignerChain();
      }
    }
    catch (Exception ex)
    {
      FailWith(ErrorVerifySignature, ex);
    }
    XmlNode envelope = this.xmlParser.ResolvePath("/Envelope");
    ObjectList references = WsSecurityUtil.FindNodes(signatureNode, "Reference", "http://www.w3.org/2000/09/xmldsig#");
    for (int referenceIndex = 0; referenceIndex < references.GetCount(); referenceIndex++)
    {
      XmlNode reference = (XmlNode) references.Get(referenceIndex);
      string uri = WsSecurityUtil.GetAttributeValue(reference, "URI");
      LogDebug("Verify ref uri=" + uri);
      string digestMethod = WsSecurityUtil.FindNodeAttributeValue(reference, "DigestMethod", "http://www.w3.org/2000/09/xmldsig#", "Algorithm");
      string expectedDigest = WsSecurityUtil.FindSingleNodeText(reference, "DigestValue", "http://www.w3.org/2000/09/xmldsig#");
      string transform = WsSecurityUtil.FindNodeAttributeValue(reference, "Transform", "http://www.w3.org/2000/09/xmldsig#", "Algorithm");
      string prefixList = WsSecurityUtil.FindNodeAttributeValue(reference, "InclusiveNamespaces", "http://www.w3.org/2001/10/xml-exc-c14n#", "PrefixList");
      MimePart part = null;
      string actualDigest = "";
      TextBuffer rawDigest = new TextBuffer();
      if (uri.StartsWith("#", System.StringComparison.Ordinal))
      {
        string referenceId = StringHelper.Substring(uri, 1);
        actualDigest = ComputeReferenceDigest(this.rootSoap.ToText(), referenceId, transform, prefixList, digestMethod, envelope.GetPrefix(), envelope.GetNamespaceName());
      }
      else if (uri.StartsWith("cid:", System.StringComparison.Ordinal))
      {
        string cid = StringHelper.Substring(uri, 4);
        part = FindOrLoadPart(cid);
        if (part == null)
        {
          Fail(ErrorPartNotFound, "Cannot find part with id: " + cid + " to verify.");
        }
        else
        {
          string digestName = StringHelper.Substring(digestMethod, digestMethod.IndexOf('#') + 1);
          part.SetHashAlgorithm(digestName);
          part.SetSignatureTransform(transform);
          TextBuffer partDigest = new TextBuffer();
          try
          {
            part.TryComputeHash(partDigest, false, rawDigest);
          }
          catch (System.IO.IOException ex)
          {
            FailWith(ErrorIo, ex);
          }
          actualDigest = StringHelper.ToBase64(partDigest.GetBytes());
        }
      }
      else
      {
        Fail(ErrorUnknownReference, "Unknown reference: " + uri);
      }
      LogDebug("Verify ref DigestValue=" + expectedDigest);
      LogDebug("Verify ref ActualDigest=" + actualDigest);
      bool matches = expectedDigest.Equals(actualDigest);
      if (!matches && rawDigest.GetLength() > 0)
      {
        LogError("ExcC14n digest match failed. Checking digest with no canonicalization.");
        matches = expectedDigest.Equals(StringHelper.ToBase64(rawDigest.GetBytes()));
      }
      if (!matches)
      {
        if (part != null)
        {
          LogError("Attachment Uri:" + uri);
          LogError("Attachment transform:" + part.GetSignatureTransform());
          TextBuffer headers = new TextBuffer();
          part.WriteHeaders(headers);
          LogError("Attachment transformed headers:" + headers.GetText());
          LogError("Attachment transformed content:");
          try
          {
            ByteBuffer2 content = new ByteBuffer2();
            LogErrorStream(part.CanonicalizeOutput(false, content));
          }
          catch (System.IO.IOException ex)
          {
            LogError("Not able to read transformed content." + PgpException.GetMessage(ex));
          }
        }
        Fail(ErrorInvalidSignature, "Digest verification failed for: " + uri + ", Expected: " + expectedDigest + ", but was: " + actualDigest);
      }
    }
  }
  private void VerifySignerChain()
  {
    ObjectList trusted = new ObjectList();
    for (int index = 0; index < this.signerCaCerts.GetCount(); index++)
    {
      string caCert = (string) this.signerCaCerts.Get(index);
      CertificateManager2 cert = new CertificateManager2(7, caCert, "", "*");
      trusted.Add((object) cert);
    }
    if (this.checkSignerChain || trusted.GetCount() > 0)
    {
      CertificateChainBuilder validator = new CertificateChainBuilder();
      validator.SetTrustedCertificates(trusted);
      int result = validator.ValidateAgainstSystemBundle(GetEncryptionCert());
      if (result != 0)
      {
        throw new PgpException(result, "The signature value is ok, but the signer cert chain is not trusted. Code: " + result.ToString());
      }
    }
  }
  private string DecryptData(XmlNode encryptedData)
  {
    string dataId = WsSecurityUtil.GetAttributeValue(encryptedData, "Id");
    string mimeType = WsSecurityUtil.GetAttributeValue(encryptedData, "MimeType");
    string dataType = WsSecurityUtil.GetAttributeValue(encryptedData, "Type");
    string algorithm = WsSecurityUtil.FindNodeAttributeValue(encryptedData, "EncryptionMethod", "http://www.w3.org/2001/04/xmlenc#", "Algorithm");
    string keyId = "";
    XmlNode keyInfo = WsSecurityUtil.FindFirstNode(encryptedData, "KeyInfo", "http://www.w3.org/2000/09/xmldsig#");
    if (keyInfo != null)
    {
      keyId = WsSecurityUtil.FindNodeAttributeValue(keyInfo, "Reference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", "URI");
      if (StringHelper.IsEmpty(keyId))
      {
        keyId = WsSecurityUtil.FindNodeAttributeValue(keyInfo, "Reference", "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd", "URI");
      }
      if (StringHelper.IsEmpty(keyId))
      {
        Fail(ErrorInvalidKey, "Could not find key id for: " + dataId);
      }
      if (!keyId.StartsWith("#", System.StringComparison.Ordinal))
      {
        Fail(ErrorInvalidKey, "Invalid key reference id: " + keyId);
      }
      keyId = StringHelper.Substring(keyId, 1);
    }
    ByteBuffer3 key = new ByteBuffer3();
    int keyIndex = -1;
    for (int index = 0; index < this.encryptedKeyIds.GetCount(); index++)
    {
      if (StringHelper.IsEmpty(keyId) || this.encryptedKeyIds.Get(index).Equals((object) keyId))
      {
        if (this.encryptedKeyIds.Get(index).Equals((object) keyId))
        {
          keyIndex = index;
        }
        key = (ByteBuffer3) this.decryptedKeys.Get(index);
        if (key == null)
        {
          LogDebug("Decrypting Key: " + keyId);
          XmlNode encryptedKeyNode = this.xmlParser.ResolvePath(this.encryptedKeyPaths.Get(index).ToString());
          XmlNode encryptionMethod = WsSecurityUtil.FindFirstNode(encryptedKeyNode, "EncryptionMethod", "http://www.w3.org/2001/04/xmlenc#");
          string keyAlgorithm = WsSecurityUtil.GetAttributeValue(encryptionMethod, "Algorithm");
          LogDebug("Algorithm: " + keyAlgorithm);
          string oaepText = WsSecurityUtil.FindSingleNodeText(encryptionMethod, "OAEPparams", "http://www.w3.org/2001/04/xmlenc#");
          TextBuffer oaepParameters = new TextBuffer();
          if (!StringHelper.IsEmpty(oaepText))
          {
            LogDebug("OAEPparaams: " + oaepText);
            oaepParameters.SetText(StringHelper.ToHex(StringHelper.DecodeBase64(oaepText)));
          }
          string mgf = WsSecurityUtil.FindNodeAttributeValue(encryptionMethod, "MGF", "http://www.w3.org/2009/xmlenc11#", "Algorithm");
          if (keyAlgorithm.Equals("http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p") || keyAlgorithm.Equals("http://www.w3.org/2009/xmlenc11#rsa-oaep"))
          {
            if (StringHelper.IsEmpty(mgf))
            {
              mgf = "http://www.w3.org/2009/xmlenc11#mgf1sha1";
            }
            LogDebug("MGF:" + mgf);
          }
          string keyDigestMethod = WsSecurityUtil.FindNodeAttributeValue(encryptionMethod, "DigestMethod", "http://www.w3.org/2000/09/xmldsig#", "Algorithm");
          LogDebug("DigestMethod: " + keyDigestMethod);
          string keyCipherValue = WsSecurityUtil.FindSingleNodeText(WsSecurityUtil.FindFirstNode(encryptedKeyNode, "CipherValue", "http://www.w3.org/2001/04/xmlenc#"), "CipherValue", "http://www.w3.org/2001/04/xmlenc#");
          LogDebug("CipherValue: " + keyCipherValue);
          ReportRecipient(index, algorithm);
          if (GetSigningCert() == null)
          {
            if (this.logLevel >= LogLevelDebug && this.debugKeys.GetCount() > 0)
            {
              LogDebug("It seems that we are debugging, Certificate is null, but we have debug symmetric key, let's continue.");
            }
            else
            {
              Fail(ErrorKeyResolution, "Cannot decrypt key. No certificate is specified.");
            }
          }
          key = new ByteBuffer3();
          try
          {
            LogDebug("doDecryptKey now");
            if (GetSigningCert() == null && this.logLevel >= LogLevelDebug && this.debugKeys.GetCount() > 0)
            {
              LogDebug("It seems that we are debugging, Certificate is null, try use debug symmetric key");
              if (this.debugKeys.GetCount() == 1)
              {
                LogDebug("There is only one debug symmetric key, just use it: " + this.debugKeys.Get(0)?.ToString());
                if (this.debugKeyIds.GetCount() == 1)
                {
                  LogDebug("There is only one debug symmetric key, its key id is: " + this.debugKeyIds.Get(0)?.ToString());
                }
                key.SetData(StringHelper.HexToBytes(this.debugKeys.Get(0).ToString()));
              }
              else
              {
                LogDebug("Try to find debug symmetric key, by key id: " + keyId);
                for (int debugIndex = 0; debugIndex < this.debugKeyIds.GetCount(); debugIndex++)
                {
                  if (StringHelper.EqualsIgnoreCase(this.debugKeyIds.Get(debugIndex).ToString(), keyId))
                  {
                    string debugKey = this.debugKeys.Get(debugIndex).ToString();
                    LogDebug("OK, found debug symmetric key: " + debugKey);
                    key.SetData(StringHelper.HexToBytes(debugKey));
                    break;
                  }
                }
              }
            }
            if (key.GetLength() == 0)
            {
              WsSecurityUtil.SetSignatureKey(keyCipherValue, keyDigestMethod, GetSigningCert(), mgf, oaepParameters.GetText(), key);
            }
            if (this.logLevel >= LogLevelDebug)
            {
              LogDebug("decrypted symmetric key:" + StringHelper.ToHex(key.GetBytes()));
              LogDebug("DebugSymmetricKey=" + keyId + "|" + StringHelper.ToHex(key.GetBytes()));
            }
            this.decryptedKeys.Set((object) key, index);
          }
          catch (PgpException ex)
          {
            string issuer = WsSecurityUtil.FindSingleNodeText(encryptedKeyNode, "X509IssuerName", "http://www.w3.org/2000/09/xmldsig#");
            string serial = WsSecurityUtil.FindSingleNodeText(encryptedKeyNode, "X509SerialNumber", "http://www.w3.org/2000/09/xmldsig#");
            string message = "Cannot decrypt key. This may indicate the incorrect certificate is specified.";
            if (!StringHelper.IsEmpty(issuer))
            {
              CertificateManager2 current = GetSigningCert();
              if (!issuer.Equals(current.GetCommonName()))
              {
                message = message + " The required certificate's issuer is: '" + issuer + "' but the specified certificate's issuer is '" + current.GetCommonName() + "'.";
              }
              if (!serial.Equals(current.GetSerialNumber()))
              {
                string hexSerial = current.GetSerialNumber();
                string decimalSerial = CertificateTrustInfo.HexToDecimal(hexSerial);
                message = message + " The required certificate's serial number is: '" + serial + "' but the specified certificate's serial number is '" + decimalSerial + "' (Hex:'" + hexSerial + "').";
              }
            }
            message = message + " Inner Exception: " + ex.GetErrorMessage();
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
      if (StringHelper.IsEmpty(keyId) && this.decryptedKeys.GetCount() > 0)
      {
        keyIndex = 0;
        key = (ByteBuffer3) this.decryptedKeys.Get(0);
      }
      else
      {
        Fail(ErrorInvalidKey, "Cannot find key for id: " + keyId);
      }
    }
    XmlNode cipherData = WsSecurityUtil.FindFirstNode(encryptedData, "CipherData", "http://www.w3.org/2001/04/xmlenc#");
    XmlNode cipherReference = WsSecurityUtil.FindFirstNode(cipherData, "CipherReference", "http://www.w3.org/2001/04/xmlenc#");
    string cipherValue = WsSecurityUtil.FindSingleNodeText(cipherData, "CipherValue", "http://www.w3.org/2001/04/xmlenc#");
    if (cipherReference == null && StringHelper.IsEmpty(cipherValue))
    {
      Fail(ErrorInvalidMessage, "No CipherReference or CipherValue node found in: " + dataId);
    }
    if (cipherReference != null)
    {
      string uri = WsSecurityUtil.GetAttributeValue(cipherReference, "URI");
      if (!uri.StartsWith("cid:", System.StringComparison.Ordinal))
      {
        Fail(ErrorUnsupportedReference, "Only cid references are supported.");
      }
      string cid = StringHelper.Substring(uri, 4);
      if (StringHelper.IsEmpty(cid))
      {
        Fail(ErrorSoapDecode, "Bad format, the cid is empty.");
      }
      WsSecurityUtil.FindNodeAttributeValue(cipherReference, "Transform", "http://www.w3.org/2000/09/xmldsig#", "Algorithm");
      MimePart part = FindOrLoadPart(cid);
      if (part == null)
      {
        Fail(ErrorPartNotFound, "Cannot find part with id: " + cid);
      }
      try
      {
        part.SetSigned(true);
        part.SetAttachmentTransform(dataType);
        part.DecryptAttachment(key, algorithm, this.boundary);
      }
      catch (System.IO.IOException ex)
      {
        FailWith(ErrorDecrypt, ex);
      }
      if (!StringHelper.IsEmpty(mimeType))
      {
        part.SetContentType(mimeType);
      }
    }
    else
    {
      return StringHelper.Decode(WsSecurityUtil.EncryptToBytes(cipherValue, algorithm, key), this.encoding);
    }
    return "";
  }
  private void VerifyUsernameToken()
  {
    if (this.usernameTokenPath.GetLength() <= 0)
    {
      return;
    }
    string wsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    XmlNode token = WsSecurityUtil.FindFirstNode(this.xmlParser.ResolvePath(this.usernameTokenPath.GetText()), "UsernameToken", wsseNamespace);
    if (token == null)
    {
      wsseNamespace = "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd";
      token = WsSecurityUtil.FindFirstNode(this.xmlParser.ResolvePath(this.usernameTokenPath.GetText()), "UsernameToken", wsseNamespace);
    }
    if (token == null)
    {
      Fail(ErrorInvalidParameter, "UsernameToken not found.");
    }
    string user = WsSecurityUtil.FindSingleNodeText(token, "Username", wsseNamespace);
    XmlNode passwordNode = WsSecurityUtil.FindFirstNode(token, "Password", wsseNamespace);
    if (passwordNode == null)
    {
      Fail(ErrorInvalidParameter, "Password node not found.");
    }
    XmlNode nonceNode = WsSecurityUtil.FindFirstNode(token, "Nonce", wsseNamespace);
    byte[] nonce = SecurityProvider.EmptyBytes;
    if (nonceNode != null)
    {
      string nonceText = WsSecurityUtil.FindSingleNodeText(token, "Nonce", wsseNamespace);
      if (!StringHelper.IsEmpty(nonceText))
      {
        string encodingType = WsSecurityUtil.GetAttributeValue(nonceNode, "EncodingType");
        if (StringHelper.EqualsIgnoreCase(encodingType, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary"))
        {
          nonce = StringHelper.DecodeBase64(nonceText);
        }
        else
        {
          Fail(ErrorInvalidParameter, "Not supported nonce encoding type:" + encodingType);
        }
      }
    }
    string tokenPasswordType = WsSecurityUtil.GetAttributeValue(passwordNode, "Type");
    string receivedPassword = WsSecurityUtil.FindSingleNodeText(token, "Password", wsseNamespace);
    string[] expectedPassword = new string[] { receivedPassword };
    bool[] accepted = new bool[1];
    AuthenticateUser(user, expectedPassword, tokenPasswordType, accepted);
    string failureMessage = "UsernameToken not accepted.";
    if (StringHelper.EqualsIgnoreCase(tokenPasswordType, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest"))
    {
      string created = WsSecurityUtil.FindSingleNodeText(token, "Created", WsuNamespace);
      TextBuffer digest = new TextBuffer();
      try
      {
        ComputePasswordDigest(nonce, created, expectedPassword[0], digest);
      }
      catch (CryptoException2)
      {
        Fail(ErrorDigest, "Cannot calculate password digest.");
      }
      accepted[0] = digest.Equal(receivedPassword);
      failureMessage = "Password digest does not match, probably the password is incorrect.";
    }
    if (!accepted[0])
    {
      Fail(ErrorInvalidUser, failureMessage);
    }
  }
  private string DecryptChildren(string path)
  {
    if (!this.xmlParser.HasNode(path))
    {
      return "";
    }
    bool decryptedAny = false;
    bool decryptedThisPass = false;
    do
    {
      decryptedThisPass = false;
      this.xmlParser.ExpectXPath(path);
      for (int childIndex = 0; childIndex < this.xmlParser.GetNodeIndex(); childIndex++)
      {
        XmlNode child = (XmlNode) this.xmlParser.GetChildNodes().Get(childIndex);
        if (child.MatchesName("EncryptedData"))
        {
          if (this.logLevel >= LogLevelDebug)
          {
            LogDebug("Found:" + child.GetFullPath());
          }
          int start = child.line;
          int end = child.column;
          if (this.logLevel >= LogLevelDebug)
          {
            LogDebug("Before decrypt:" + child.GetFullPath() + ":" + this.xmlParser.GetTextRange(start, end));
          }
          string decrypted = DecryptData(child);
          if (this.logLevel >= LogLevelDebug)
          {
            LogDebug("After decrypt:" + child.GetFullPath() + ":" + decrypted);
          }
          string soap = this.rootSoap.ToText();
          soap = soap.Replace(this.xmlParser.GetTextRange(start, end), decrypted);
          this.rootSoap.SetContent(soap);
          this.wasDecrypted = true;
          ParseRootSoap();
          decryptedThisPass = true;
          decryptedAny = true;
          break;
        }
        if (!StringHelper.IsEmpty(DecryptChildren(child.GetFullPath())))
        {
          this.wasDecrypted = true;
          decryptedThisPass = true;
          decryptedAny = true;
          break;
        }
        this.xmlParser.ExpectXPath(path);
      }
    }
    while (decryptedThisPass);
    if (decryptedAny)
    {
      this.xmlParser.ExpectXPath(path);
      return this.xmlParser.GetPrefixText();
    }
    return "";
  }
  private void DecryptAll(string path)
  {
    while (this.xmlParser.HasNode(path))
    {
      XmlNode encryptedNode = this.xmlParser.ResolvePath(path);
      LogDebug("Decrypt " + encryptedNode.GetFullPath());
      string decrypted = DecryptData(encryptedNode);
      string soap = this.rootSoap.ToText().Replace(this.xmlParser.GetTextRange(encryptedNode.line, encryptedNode.column), decrypted);
      this.rootSoap.SetContent(soap);
      this.wasDecrypted = true;
      ParseRootSoap();
    }
  }
  public void ProcessSecurityHeader()
  {
    if (this.usernameTokenPath.GetLength() > 0)
    {
      VerifyUsernameToken();
    }
    if (this.securityPath.GetLength() <= 0)
    {
      return;
    }
    this.tokenIds.Clear();
    this.tokenValueTypes.Clear();
    this.tokenValues.Clear();
    ObjectList binaryTokens = WsSecurityUtil.FindNodes(this.xmlParser.ResolvePath(this.securityPath.GetText()), "BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
    for (int tokenIndex = 0; tokenIndex < binaryTokens.GetCount(); tokenIndex++)
    {
      XmlNode tokenNode = (XmlNode) binaryTokens.Get(tokenIndex);
      this.tokenIds.Add((object) WsSecurityUtil.GetNamespacedAttribute(tokenNode, "Id", WsuNamespace));
      this.tokenValueTypes.Add((object) WsSecurityUtil.GetAttributeValue(tokenNode, "ValueType"));
      this.tokenValues.Add((object) tokenNode.GetAnnotation());
    }
    this.encryptedKeyIds.Clear();
    this.decryptedKeys.Clear();
    this.encryptedKeyPaths.Clear();
    ObjectList encryptedKeyNodes = WsSecurityUtil.FindNodes(this.xmlParser.ResolvePath(this.securityPath.GetText()), "EncryptedKey", "http://www.w3.org/2001/04/xmlenc#");
    for (int keyIndex = 0; keyIndex < encryptedKeyNodes.GetCount(); keyIndex++)
    {
      XmlNode keyNode = (XmlNode) encryptedKeyNodes.Get(keyIndex);
      string keyPath = this.securityPath.GetText() + "/EncryptedKey[" + (keyIndex + 1).ToString() + "]";
      this.encryptedKeyPaths.Add((object) keyPath);
      this.encryptedKeyIds.Add((object) WsSecurityUtil.GetAttributeValue(keyNode, "Id"));
      this.decryptedKeys.Add((object) null);
    }
    if (!StringHelper.IsEmpty(this.requiredElement))
    {
      if (!this.xmlParser.HasNode(this.requiredElement))
      {
        LogDebug("The " + this.requiredElement + "is not found, let's try decrypt it");
        string parentPath = this.requiredElement;
        int slash = parentPath.LastIndexOf("/", System.StringComparison.Ordinal);
        while (slash == parentPath.Length - 1)
        {
          parentPath = StringHelper.Substring(parentPath, 0, slash);
          slash = parentPath.LastIndexOf("/", System.StringComparison.Ordinal);
        }
        string container = "";
        if (slash >= 0)
        {
          container = StringHelper.Substring(parentPath, 0, slash);
        }
        if (!StringHelper.IsEmpty(container))
        {
          DecryptAll(container + "/EncryptedData");
          if (!this.xmlParser.HasNode(this.requiredElement))
          {
            LogDebug("Cannot decrypt for " + this.requiredElement + " node");
            throw new PgpException(ErrorInvalidParameter, "There is no " + this.requiredElement + " element.");
          }
        }
      }
      string decryptedHeader = DecryptChildren(this.requiredElement);
      if (this.logLevel >= LogLevelDebug)
      {
        LogDebug("decryptedHeader:" + decryptedHeader);
      }
    }
    DecryptAll("/Envelope/EncryptedData");
    DecryptAll("/Envelope/Body/EncryptedData");
    DecryptAll(this.securityPath.GetText() + "/EncryptedData");
    if (this.logLevel >= LogLevelDebug)
    {
      this.logSink.WriteBytes(".decrypted", this.rootSoap.ToByteArray());
    }
    this.xmlParser.ExpectXPath(this.securityPath.GetText());
    this.extraSecurityElements.Clear();
    int signatureCount = 0;
    for (int childIndex = 0; childIndex < this.xmlParser.GetNodeIndex(); childIndex++)
    {
      XmlNode child = (XmlNode) this.xmlParser.GetChildNodes().Get(childIndex);
      if (child.MatchesName("Signature"))
      {
        signatureCount++;
        string signaturePath = this.securityPath.GetText() + "/Signature[" + signatureCount.ToString() + "]";
        VerifySignature(child, signaturePath);
        this.wasVerified = true;
      }
      else if (!child.MatchesName("BinarySecurityToken") && !child.MatchesName("EncryptedKey") && !child.MatchesName("EncryptedData"))
      {
        this.extraSecurityElements.Add((object) this.xmlParser.GetTextRange(child.line, child.column));
      }
    }
  }
  public MimePart FindOrLoadPart(string contentId)
  {
    if (this.rootPart != null && this.rootPart.IsMimeTypeMatch(contentId))
    {
      return this.rootPart;
    }
    for (int index = 0; index < this.attachments.GetCount(); index++)
    {
      MimePart cached = (MimePart) this.attachments.Get(index);
      if (cached.IsMimeTypeMatch(contentId))
      {
        return cached;
      }
      if (!cached.IsRaw())
      {
        try
        {
          ReadPartContent(cached, this.partReader, this.boundary);
        }
        catch (System.IO.IOException ex)
        {
          FailWith(ErrorIo, ex);
        }
      }
    }
    MimePart part;
    do
    {
      part = null;
      try
      {
        part = new MimePart();
        part.SetSource(this.partOptions.GetText());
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
        ReadPartContent(part, this.partReader, this.boundary);
      }
      catch (System.IO.IOException ex)
      {
        FailWith(ErrorIo, ex);
      }
      if (this.rootPart != null || !part.IsMimeTypeMatch(this.startId.GetText()))
      {
        this.attachments.Add((object) part);
      }
    }
    while (!part.IsMimeTypeMatch(contentId));
    return part;
  }
  public void w(long value, int first, int second, bool[] result)
  {
  }
  public string GetHeaderPayloadText()
  {
    return this.headerPayload.ToText();
  }
  public void SetSignedInfo(string value)
  {
    this.headerPayload.SetCharset(this.encoding);
    this.headerPayload.SetContent(value);
    if (!StringHelper.IsEmpty(value))
    {
      XmlStreamParser parser = new XmlStreamParser(null, new object());
      parser.SetBuildDom(true);
      parser.WriteText(value);
      string id = WsSecurityUtil.GetAttributeValue(parser.ResolvePath("/"), "Id");
      if (StringHelper.IsEmpty(id))
      {
        id = WsSecurityUtil.GetAttributeValue(parser.ResolvePath("/"), "ID");
      }
      if (StringHelper.IsEmpty(id))
      {
        id = WsSecurityUtil.GetAttributeValue(parser.ResolvePath("/"), "id");
      }
      SetHeaderPayloadId(id);
    }
  }
  public string GetBodyText()
  {
    return this.bodyPayload.ToText();
  }
  public byte[] GetBodyBytes()
  {
    return this.bodyPayload.ToByteArray();
  }
  public void SetBodyText(string value)
  {
    this.bodyPayload.SetCharset(this.encoding);
    this.bodyPayload.SetContent(value);
  }
  public void SetBodyBytes(byte[] value)
  {
    this.bodyPayload.SetCharset(this.encoding);
    this.bodyPayload.Load(value);
  }
  public void te(TextBuffer result)
  {
    if (this.securityPath.GetLength() > 0)
    {
      this.xmlParser.ExpectXPath(this.securityPath.GetText());
      result.SetText(this.xmlParser.GetPrefixText());
    }
  }
  public void CopySecurityPaths(TextBuffer result)
  {
    result.Assign(this.securityPath);
  }
  public string Ka()
  {
    return this.partOptions.GetText();
  }
  public void SetBoundaryId(string value)
  {
    this.partOptions.SetText(value);
  }
  public void tR(TextBuffer result)
  {
    result.Assign(this.actor);
  }
  public void tn(string value)
  {
    this.actor.SetText(value);
  }
  public ByteStream2 Kp()
  {
    return this.outputStream;
  }
  public string GetHeaderPayloadId()
  {
    return this.headerPayloadId.GetText();
  }
  public void SetHeaderPayloadId(string value)
  {
    this.headerPayloadId.SetText(value);
  }
  public string GetSoapPrefix()
  {
    return this.soapPrefix;
  }
  public void SetSoapPrefix(string value)
  {
    this.soapPrefix = value;
  }
  public int GetSoapVersion()
  {
    return this.soapVersion;
  }
  public void SetSoapVersion(int value)
  {
    this.soapVersion = value;
  }
  public void SetDigestAlgorithm(string value)
  {
    TextBuffer result;
    XmlCryptoUtilities mapper;
    if (value.StartsWith("http://", System.StringComparison.Ordinal))
    {
      this.digestAlgorithm = value;
      return;
    }
    result = new TextBuffer();
    mapper = new XmlCryptoUtilities((object) null, new object());
    mapper.MapDigestNameToUri(value.ToUpper(System.Globalization.CultureInfo.InvariantCulture), result);
    this.digestAlgorithm = result.GetText();
  }
  public string GetDigestAlgorithm()
  {
    return this.digestAlgorithm;
  }
  public string GetSignatureAlgorithm()
  {
    return this.signatureAlgorithm;
  }
  public void SetSignatureAlgorithm(string value)
  {
    TextBuffer result;
    XmlCryptoUtilities mapper;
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
      throw new PgpException(ErrorUnsupportedSignatureAlgorithm, "Unsupported signature algorithm.");
    }
    result = new TextBuffer();
    mapper = new XmlCryptoUtilities((object) null, new object());
    mapper.MapDigestNameToUriCompat(value, result);
    this.signatureAlgorithm = result.GetText();
  }
  public CertificateManager2 GetRecipientCert()
  {
    return this.signingCert;
  }
  public void SetRecipientCert(CertificateManager2 value)
  {
    this.signingCert = value;
  }
  public bool GetEncryptHeaderPayload()
  {
    return this.encryptHeaderPayload;
  }
  public bool GetEncryptBodyPayload()
  {
    return this.encryptBodyPayload;
  }
  private string ComputeReferenceDigest(string xml, string referenceId, string transform, string prefixes, string digestMethod, string envelopePrefix, string envelopeNamespace)
  {
    LogDebug("RefDigest, rid=" + referenceId);
    LogDebug("RefDigest, transform=" + transform);
    LogDebug("RefDigest, pref=" + prefixes);
    string transformed = WsSecurityUtil.CanonicalizeXmlDefault(xml, "@Id=" + referenceId, transform, prefixes);
    if (StringHelper.IsEmpty(transformed))
    {
      transformed = WsSecurityUtil.CanonicalizeXmlDefault(xml, "@id=" + referenceId, transform, prefixes);
    }
    LogDebug("RefDigest, transformedref=" + transformed);
    string digest = null;
    try
    {
      digest = WsSecurityUtil.ComputeDigest(StringHelper.GetBytes(transformed, this.encoding), StringHelper.Substring(digestMethod, digestMethod.IndexOf('#') + 1));
    }
    catch (CryptoException2 ex)
    {
      FailWith(ErrorDigest, ex);
    }
    LogDebug("RefDigest, hash=" + digest);
    return digest;
  }
  private string TransformSignature(string transform, string prefixes, string signaturePath, string signatureMethod, CertificateManager2 signingCertificate)
  {
    LogDebug("TransformSignature, transform=" + transform);
    LogDebug("TransformSignature, pref=" + prefixes);
    string transformed = null;
    LogDebug("TransformSignature, path2Signature=" + signaturePath);
    LogDebug("TransformSignature, signMethod=" + signatureMethod);
    transformed = WsSecurityUtil.CanonicalizeXmlDefault(this.rootSoap.ToText(), signaturePath + "/SignedInfo", transform, prefixes);
    LogDebug("TransformSignature, tranformedSig=" + transformed);
    if (StringHelper.IsEmpty(signatureMethod))
    {
      return transformed;
    }
    try
    {
      return WsSecurityUtil.SignData(transformed, signingCertificate, signatureMethod);
    }
    catch (Exception ex)
    {
      FailWith(ErrorSignature, ex);
      return "";
    }
  }
  private static void ComputePasswordDigest(byte[] nonce, string created, string secret, TextBuffer result)
  {
    TextBuffer input = new TextBuffer();
    input.Append(nonce);
    input.Append(StringHelper.ToByteArray(created));
    input.Append(StringHelper.ToByteArray(secret));
    result.SetText(WsSecurityUtil.ComputeDigest(input.GetBytes(), "SHA1"));
  }
  private void WriteUsernameToken(TextBuffer output)
  {
    output.Add(WsSecurityUtil.ReplaceTokens("<{0}:UsernameToken {1}:Id=\"{2}\">", this.wssePrefix, this.wsuPrefix, WsSecurityUtil.CreateUniqueId()));
    if (!StringHelper.IsEmpty(GetUsername()))
    {
      output.Add(WsSecurityUtil.ReplaceTokens("<{0}:Username>{1}</{0}:Username>", this.wssePrefix, GetUsername()));
    }
    string passwordValue = GetPassword();
    string type = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText";
    if (this.passwordType == 0)
    {
      type = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest";
      byte[] nonce = SecurityProvider.EmptyBytes;
      string created;
      if (this.usePasswordNonce)
      {
        nonce = CryptoUtilities.GenerateRandomBytes(16);
        string encodedNonce = StringHelper.ToBase64(nonce);
        string encodingType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
        output.Add(WsSecurityUtil.ReplaceTokens("<{0}:Nonce EncodingType=\"{1}\">{2}</{0}:Nonce>", this.wssePrefix, encodingType, encodedNonce));
      }
      created = WsSecurityUtil.CurrentTimestamp();
      output.Add(WsSecurityUtil.ReplaceTokens("<{0}:Created>{1}</{0}:Created>", this.wsuPrefix, created));
      try
      {
        TextBuffer digest = new TextBuffer();
        ComputePasswordDigest(nonce, created, passwordValue, digest);
        passwordValue = digest.GetText();
      }
      catch (CryptoException2 ex)
      {
        FailWith(ErrorDigest, ex);
      }
    }
    output.Add(WsSecurityUtil.ReplaceTokens("<{0}:Password Type=\"{1}\">{2}</{0}:Password>", this.wssePrefix, type, passwordValue));
    output.Add(WsSecurityUtil.ReplaceTokens("</{0}:UsernameToken>", this.wssePrefix));
  }
  private void BuildEnvelope(string securityHeader, string headerContent, string bodyContent, string headerId, string bodyId)
  {
    ChannelStreams writerTarget = new ChannelStreams(this.partOptions.GetText(), "");
    this.xmlWriter.SetBaseStream(writerTarget.CreateWriteStream());
    this.xmlWriter.WriteStartDocument("1.0", true, false);
    if (StringHelper.IsEmpty(this.soapPrefix))
    {
      SetSoapPrefix("soapenv");
    }
    string mustUnderstand = "true";
    if (this.soapVersion == SoapSecurityMessage.SoapVersion11)
    {
      mustUnderstand = "1";
    }
    string securityOpen = StringHelper.IsEmpty(this.securityRole)
      ? WsSecurityUtil.ReplaceTokens("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\" >", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", WsuNamespace, this.soapPrefix, this.wssePrefix, this.wsuPrefix, mustUnderstand)
      : WsSecurityUtil.ReplaceTokens("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\" {2}:role=\"" + this.securityRole + "\">", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", WsuNamespace, this.soapPrefix, this.wssePrefix, this.wsuPrefix, mustUnderstand);
    string signedSecurityOpen = WsSecurityUtil.ReplaceTokens("<{3}:Security xmlns:{3}=\"{0}\" xmlns:{4}=\"{1}\" {2}:mustUnderstand=\"{5}\">", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", WsuNamespace, this.soapPrefix, this.wssePrefix, this.wsuPrefix, mustUnderstand);
    string securityClose = "</" + this.wssePrefix + ":Security>";
    string envelopeNamespace = this.soapVersion == SoapSecurityMessage.SoapVersion12 ? "http://www.w3.org/2003/05/soap-envelope" : "http://schemas.xmlsoap.org/soap/envelope/";
    this.xmlWriter.WriteStartElement(this.soapPrefix + ":Envelope", envelopeNamespace);
    this.xmlWriter.WriteAttributeString("xmlns:xsd", "", "http://www.w3.org/1999/XMLSchema");
    this.xmlWriter.WriteAttributeString("xmlns:xsi", "", "http://www.w3.org/1999/XMLSchema-instance");
    this.xmlWriter.WriteAttributeString("xmlns:ds", "", "http://www.w3.org/2000/09/xmldsig#");
    this.xmlWriter.WriteAttributeString("xmlns:xenc", "", "http://www.w3.org/2001/04/xmlenc#");
    this.xmlWriter.WriteStartElement(this.soapPrefix + ":Header", envelopeNamespace);
    if (StringHelper.IsEmpty(headerId))
    {
      headerId = WsSecurityUtil.CreateUniqueId();
    }
    this.xmlWriter.WriteAttributeString(this.wsuPrefix + ":Id", WsuNamespace, headerId);
    if (!StringHelper.IsEmpty(securityHeader))
    {
      this.xmlWriter.ParseIntLenient(securityHeader);
    }
    if (!StringHelper.IsEmpty(headerContent))
    {
      this.xmlWriter.ParseIntLenient(headerContent);
    }
    else if (this.headerPayload.GetLength() > 0)
    {
      this.xmlWriter.ParseIntLenient(WsSecurityUtil.ExtractXmlSegment(this.headerPayload.ToText(), "/", true));
    }
    this.xmlWriter.GetAbsoluteTimeout();
    this.xmlWriter.WriteStartElement(this.soapPrefix + ":Body", envelopeNamespace);
    bool firstPass = false;
    if (StringHelper.IsEmpty(bodyId))
    {
      bodyId = WsSecurityUtil.CreateUniqueId();
      firstPass = true;
    }
    CertificateManager2 signingCertificate = GetSigningCertificate();
    bool hasBodyChildId = !StringHelper.IsEmpty(this.bodyPayloadChildId);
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
      this.xmlWriter.WriteAttributeString(this.wsuPrefix + ":Id", WsuNamespace, bodyId);
    }
    if (!StringHelper.IsEmpty(bodyContent))
    {
      this.xmlWriter.ParseIntLenient(bodyContent);
    }
    else if (this.bodyPayload.GetLength() > 0)
    {
      this.xmlWriter.ParseIntLenient(WsSecurityUtil.ExtractXmlSegment(this.bodyPayload.ToText(), "/", true));
    }
    this.xmlWriter.GetAbsoluteTimeout();
    this.xmlWriter.GetAbsoluteTimeout();
    this.xmlWriter.IsReady();
    this.rootSoap.Clear();
    this.rootSoap.SetCharset(this.encoding);
    writerTarget.CopyTo(this.rootSoap);
    writerTarget.DiscardBuffer();
    if (!firstPass)
    {
      this.xmlParser.CloseOpenElement();
      this.xmlParser.SetBuildDom(true);
      this.xmlParser.WriteRaw(this.rootSoap.ToText());
      LogDebug("WSSE Header:");
      LogDebug(securityHeader);
      string signaturePath = "/Envelope/Header/Security/Signature";
      if (this.xmlParser.HasNode(signaturePath))
      {
        string signedInfoPrefixes = (StringHelper.IsEmpty(this.inclusivePrefixes) ? "" : this.inclusivePrefixes + " ") + this.soapPrefix + " xsd xsi";
        if (!this.buildInclusiveNamespaces)
        {
          signedInfoPrefixes = "";
        }
        string transformedSignature = TransformSignature("http://www.w3.org/2001/10/xml-exc-c14n#", signedInfoPrefixes, signaturePath, this.signatureAlgorithm, signingCertificate);
        XmlNode signatureValueNode = this.xmlParser.ResolvePath(signaturePath + "/SignatureValue");
        ByteBuffer2 signedSoap = new ByteBuffer2();
        signedSoap.SetCharset(this.encoding);
        signedSoap.SetContent(this.xmlParser.GetTextRange(0, signatureValueNode.depth));
        signedSoap.Append(transformedSignature);
        signedSoap.Append(this.xmlParser.GetTextRange(signatureValueNode.offset, this.rootSoap.ToText().Length));
        this.rootSoap = signedSoap;
        this.xmlParser.CloseOpenElement();
        this.xmlParser.SetBuildDom(true);
        this.xmlParser.WriteRaw(this.rootSoap.ToText());
      }
      this.LogInfo("Root Soap:");
      this.LogInfo(this.rootSoap.ToText());
      if (IsDebugTargetEnabled(SoapSecurityMessage.DebugTargetOutgoingMessage))
      {
        this.logSink.WriteBytes(".oeb", this.rootSoap.ToByteArray());
      }
      return;
    }
    LogDebug("Raw soap content:");
    LogDebug(this.rootSoap.ToText());
    this.tokenIds.Clear();
    this.tokenValueTypes.Clear();
    this.tokenValues.Clear();
    string timestamp = "";
    string timestampId = "";
    if (this.timestampTtl > 0)
    {
      timestampId = WsSecurityUtil.CreateUniqueId();
      timestamp = WsSecurityUtil.BuildTimestamp(this.timestampTtl, this.wsuPrefix, timestampId);
    }
    string signature = null;
    ObjectList references = new ObjectList();
    int signingTokenIndex = -1;
    if (signingCertificate != null)
    {
      string c14n = "http://www.w3.org/2001/10/xml-exc-c14n#";
      if (!StringHelper.IsEmpty(timestamp) && this.signTimestamp)
      {
        string timestampPrefixes = "xsd xsi";
        if (!this.buildInclusiveNamespaces)
        {
          timestampPrefixes = "";
        }
        string securityWithTimestamp = signedSecurityOpen + timestamp + securityClose;
        string soapWithTimestamp = WsSecurityUtil.ReplaceNodeContent(this.rootSoap.ToText(), "/Envelope/Header", securityWithTimestamp);
        string timestampDigest = ComputeReferenceDigest(soapWithTimestamp, timestampId, c14n, timestampPrefixes, this.digestAlgorithm, this.soapPrefix, envelopeNamespace);
        string timestampReference = WsSecurityUtil.BuildReferenceElement("#" + timestampId, c14n, timestampPrefixes, this.digestAlgorithm, timestampDigest);
        references.Add((object) timestampReference);
      }
      if (this.signHeaderPayload && this.headerPayload.GetLength() > 0)
      {
        string headerPrefixes = "xsd xsi";
        if (!this.buildInclusiveNamespaces)
        {
          headerPrefixes = "";
        }
        string headerReferenceId = GetHeaderPayloadId();
        string headerDigest = ComputeReferenceDigest(this.rootSoap.ToText(), headerReferenceId, c14n, headerPrefixes, this.digestAlgorithm, this.soapPrefix, envelopeNamespace);
        string headerReference = WsSecurityUtil.BuildReferenceElement("#" + headerReferenceId, c14n, headerPrefixes, this.digestAlgorithm, headerDigest);
        references.Add((object) headerReference);
      }
      string bodyPrefixes = (StringHelper.IsEmpty(this.inclusivePrefixes) ? "" : this.inclusivePrefixes + " ") + "xsd xsi";
      if (!this.buildInclusiveNamespaces)
      {
        bodyPrefixes = "";
      }
      string bodyReferenceId = this.bodyPayloadChildId;
      if (!hasBodyChildId)
      {
        bodyReferenceId = bodyId;
      }
      string bodyDigest = ComputeReferenceDigest(this.rootSoap.ToText(), bodyReferenceId, c14n, bodyPrefixes, this.digestAlgorithm, this.soapPrefix, envelopeNamespace);
      string bodyReference = WsSecurityUtil.BuildReferenceElement("#" + bodyReferenceId, c14n, bodyPrefixes, this.digestAlgorithm, bodyDigest);
      references.Add((object) bodyReference);
      for (int partIndex = 0; partIndex < this.attachments.GetCount(); partIndex++)
      {
        MimePart part = (MimePart) this.attachments.Get(partIndex);
        if (part.IsAppending())
        {
          TextBuffer partId = new TextBuffer();
          part.CopyIdTo(partId);
          part.SetHashAlgorithm(StringHelper.Substring(this.digestAlgorithm, this.digestAlgorithm.IndexOf("#", System.StringComparison.Ordinal) + 1));
          TextBuffer partDigest = new TextBuffer();
          try
          {
            part.SetSource(this.partOptions.GetText());
            part.TryComputeHash(partDigest, true, (TextBuffer) null);
          }
          catch (System.IO.IOException ex)
          {
            FailWith(ErrorIo, ex);
          }
          string partReference = WsSecurityUtil.BuildReferenceElement("cid:" + partId.GetText(), part.GetSignatureTransform(), "", this.digestAlgorithm, StringHelper.ToBase64(partDigest.GetBytes()));
          references.Add((object) partReference);
          part.SetEncrypted(true);
        }
      }
      for (int elementIndex = 0; elementIndex < this.extraSecurityElements.GetCount(); elementIndex++)
      {
        string element = (string) this.extraSecurityElements.Get(elementIndex);
        if (!StringHelper.IsEmpty(element))
        {
          XmlStreamParser elementParser = new XmlStreamParser(null, base.SyncLock);
          elementParser.SetBuildDom(true);
          elementParser.WriteText(element);
          string elementId = WsSecurityUtil.GetAttributeValue(elementParser.ResolvePath("/"), "Id");
          if (StringHelper.IsEmpty(elementId))
          {
            elementId = WsSecurityUtil.CreateUniqueId();
            element = WsSecurityUtil.InsertNamespaceDeclaration(element, "/", "Id", WsuNamespace, "wsu", elementId);
            this.extraSecurityElements.Set((object) element, elementIndex);
          }
          string elementPrefixes = "xsd xsi";
          if (!this.buildInclusiveNamespaces)
          {
            elementPrefixes = "";
          }
          string elementDigest = ComputeReferenceDigest(element, elementId, c14n, elementPrefixes, this.digestAlgorithm, this.soapPrefix, envelopeNamespace);
          string elementReference = WsSecurityUtil.BuildReferenceElement("#" + elementId, c14n, elementPrefixes, this.digestAlgorithm, elementDigest);
          references.Add((object) elementReference);
        }
      }
    }
    else
    {
      for (int attachmentIndex = 0; attachmentIndex < this.attachments.GetCount(); attachmentIndex++)
      {
        ((MimePart) this.attachments.Get(attachmentIndex)).SetEncrypted(false);
      }
    }
    if (references.GetCount() > 0)
    {
      string keyInfoId = WsSecurityUtil.CreateUniqueId();
      string tokenReferenceId = "STR-" + WsSecurityUtil.CreateUniqueId();
      string tokenId = "";
      if (GetSigningFormat() == TokenFormatX509)
      {
        tokenId = WsSecurityUtil.CreateUniqueId();
        AddBinaryToken(tokenId, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3", signingCertificate);
        signingTokenIndex = this.tokenIds.GetCount() - 1;
      }
      else if (GetSigningFormat() == TokenFormatPkiPath)
      {
        tokenId = WsSecurityUtil.CreateUniqueId();
        AddBinaryToken(tokenId, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1", signingCertificate);
        signingTokenIndex = this.tokenIds.GetCount() - 1;
      }
      string keyInfo = WsSecurityUtil.BuildKeyInfo(GetSigningFormat(), keyInfoId, tokenReferenceId, this.wssePrefix, this.wsuPrefix, signingCertificate, "#" + tokenId, this.normalizeIssuerSubject, this.keyInfoOption);
      string signatureId = WsSecurityUtil.CreateUniqueId();
      string signaturePrefixes = (StringHelper.IsEmpty(this.inclusivePrefixes) ? "" : this.inclusivePrefixes + " ") + this.soapPrefix + " xsd xsi";
      if (!this.buildInclusiveNamespaces)
      {
        signaturePrefixes = "";
      }
      signature = WsSecurityUtil.BuildSignatureElement(signatureId, "http://www.w3.org/2001/10/xml-exc-c14n#", signaturePrefixes, this.signatureAlgorithm, references, "", keyInfo);
    }
    ObjectList encryptedParts = new ObjectList();
    ObjectList keyTokenIndexes = new ObjectList();
    ObjectList encryptedKeys = new ObjectList();
    string encryptedHeader = null;
    string encryptedBody = null;
    if (this.recipientCerts != null && this.recipientCerts.GetCount() > 0)
    {
      bool encrypted = false;
      ByteBuffer3 symmetricKey = new ByteBuffer3();
      try
      {
        WsSecurityUtil.GenerateSymmetricKey(this.encryptionAlgorithm, symmetricKey);
        if (this.logLevel >= LogLevelDebug)
        {
          LogDebug("Generated symmetric key:" + StringHelper.ToHex(symmetricKey.GetBytes()));
        }
      }
      catch (Exception ex)
      {
        FailWith(ErrorEncrypt, ex);
      }
      if (this.GetEncryptHeaderPayload() && this.headerPayload.GetLength() > 0)
      {
        encryptedHeader = WsSecurityUtil.DecryptToString(StringHelper.GetBytes(WsSecurityUtil.ExtractXmlSegment(this.headerPayload.ToText(), "/", true), this.encoding), this.encryptionAlgorithm, symmetricKey);
        encrypted = true;
      }
      if (this.GetEncryptBodyPayload() && this.bodyPayload.GetLength() > 0)
      {
        encryptedBody = WsSecurityUtil.DecryptToString(StringHelper.GetBytes(WsSecurityUtil.ExtractXmlSegment(this.bodyPayload.ToText(), "/", true), this.encoding), this.encryptionAlgorithm, symmetricKey);
        encrypted = true;
      }
      for (int cryptIndex = 0; cryptIndex < this.attachments.GetCount(); cryptIndex++)
      {
        MimePart part = (MimePart) this.attachments.Get(cryptIndex);
        if (part.IsSigned())
        {
          try
          {
            part.EncryptAttachment(symmetricKey, this.encryptionAlgorithm);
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
        string encryptedKeyId = WsSecurityUtil.CreateUniqueId();
        ObjectList dataReferences = new ObjectList();
        if (!StringHelper.IsEmpty(encryptedHeader))
        {
          string headerDataId = WsSecurityUtil.CreateUniqueId();
          encryptedHeader = WsSecurityUtil.BuildEncryptedDataElement(headerDataId, this.encryptionAlgorithm, "#" + encryptedKeyId, encryptedHeader, this.wssePrefix);
          dataReferences.Add((object) ("#" + headerDataId));
        }
        if (!StringHelper.IsEmpty(encryptedBody))
        {
          string bodyDataId = WsSecurityUtil.CreateUniqueId();
          encryptedBody = WsSecurityUtil.BuildEncryptedDataElement(bodyDataId, this.encryptionAlgorithm, "#" + encryptedKeyId, encryptedBody, this.wssePrefix);
          dataReferences.Add((object) ("#" + bodyDataId));
        }
        for (int dataIndex = 0; dataIndex < this.attachments.GetCount(); dataIndex++)
        {
          MimePart part = (MimePart) this.attachments.Get(dataIndex);
          if (part.IsSigned())
          {
            TextBuffer partId = new TextBuffer();
            part.CopyIdTo(partId);
            string partDataId = WsSecurityUtil.CreateUniqueId();
            TextBuffer cipherPart = new TextBuffer();
            part.CopyContentTypeTo(cipherPart);
            string partData = WsSecurityUtil.BuildEncryptedDataAttachment(partDataId, this.encryptionAlgorithm, "#" + encryptedKeyId, cipherPart.GetText(), "cid:" + partId.GetText(), "http://docs.oasis-open.org/wss/oasis-wss-SwAProfile-1.1#Attachment-Ciphertext-Transform", this.wssePrefix);
            part.SetContentType("application/octet-stream");
            encryptedParts.Add((object) partData);
            dataReferences.Add((object) ("#" + partDataId));
          }
        }
        CertificateManager2 recipient = (CertificateManager2) this.recipientCerts.Get(0);
        TextBuffer keyDigest = new TextBuffer();
        new DataEncryptor().MapDigestNameToUri(this.keyDigestAlgorithm, keyDigest);
        if (keyDigest.GetLength() == 0)
        {
          keyDigest.SetText("");
        }
        string cipherKey = WsSecurityUtil.SignToBase64(symmetricKey, this.keyEncryptionAlgorithm, keyDigest.GetText(), this.mgfAlgorithm, recipient, this.oaepParams);
        string recipientReferenceId = "STR-" + WsSecurityUtil.CreateUniqueId();
        string recipientTokenId = "";
        if (GetEncryptionFormat() == TokenFormatX509)
        {
          recipientTokenId = WsSecurityUtil.CreateUniqueId();
          AddBinaryToken(recipientTokenId, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3", recipient);
          keyTokenIndexes.Add((object) (this.tokenIds.GetCount() - 1));
        }
        else if (GetEncryptionFormat() == TokenFormatPkiPath)
        {
          recipientTokenId = WsSecurityUtil.CreateUniqueId();
          AddBinaryToken(recipientTokenId, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1", recipient);
          keyTokenIndexes.Add((object) (this.tokenIds.GetCount() - 1));
        }
        string recipientKeyInfoId = WsSecurityUtil.CreateUniqueId();
        string recipientKeyInfo = WsSecurityUtil.BuildKeyInfo(GetEncryptionFormat(), recipientKeyInfoId, recipientReferenceId, this.wssePrefix, this.wsuPrefix, recipient, "#" + recipientTokenId, this.normalizeIssuerSubject, this.keyInfoOption);
        string encryptedKey = WsSecurityUtil.BuildEncryptedKey(encryptedKeyId, this.keyEncryptionAlgorithm, keyDigest.GetText(), this.mgfAlgorithm, cipherKey, dataReferences, this.oaepParams, recipientKeyInfo);
        encryptedKeys.Add((object) encryptedKey);
      }
    }
    TextBuffer usernameSecurity = new TextBuffer();
    if (GetUseUsernameToken() || !StringHelper.IsEmpty(GetUsername()))
    {
      if (StringHelper.IsEmpty(GetPassword()))
      {
        Fail(ErrorNoPassword, "Password is empty.");
      }
      TextBuffer token = new TextBuffer();
      WriteUsernameToken(token);
      if (token.GetLength() > 0)
      {
        usernameSecurity.Add(securityOpen);
        usernameSecurity.Add(token.GetText());
        usernameSecurity.Add(securityClose);
      }
    }
    TextBuffer security = new TextBuffer();
    bool hasSecurityContent = false;
    security.Add(signedSecurityOpen);
    if (!StringHelper.IsEmpty(timestamp))
    {
      security.Add(timestamp);
    }
    for (int extraIndex = 0; extraIndex < this.extraSecurityElements.GetCount(); extraIndex++)
    {
      string extra = (string) this.extraSecurityElements.Get(extraIndex);
      if (!StringHelper.IsEmpty(extra))
      {
        security.Add(extra);
      }
    }
    if (encryptedKeys.GetCount() > 0)
    {
      for (int keyIndex = 0; keyIndex < encryptedKeys.GetCount(); keyIndex++)
      {
        if (keyTokenIndexes.GetCount() > 0)
        {
          int tokenIndex = 0;
          if (keyIndex < keyTokenIndexes.GetCount())
          {
            tokenIndex = (int) keyTokenIndexes.Get(keyIndex);
          }
          if (tokenIndex >= 0 && tokenIndex < this.tokenIds.GetCount())
          {
            security.Add(WsSecurityUtil.BuildBinarySecurityToken((string) this.tokenIds.Get(tokenIndex), this.wssePrefix, this.wsuPrefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary", (string) this.tokenValueTypes.Get(tokenIndex), (string) this.tokenValues.Get(tokenIndex)));
          }
        }
        security.Add(encryptedKeys.Get(keyIndex).ToString());
        hasSecurityContent = true;
      }
    }
    if (encryptedParts.GetCount() > 0)
    {
      for (int encryptedPartIndex = 0; encryptedPartIndex < encryptedParts.GetCount(); encryptedPartIndex++)
      {
        security.Add(encryptedParts.Get(encryptedPartIndex).ToString());
        hasSecurityContent = true;
      }
    }
    if (!StringHelper.IsEmpty(signature))
    {
      if (signingTokenIndex >= 0 && signingTokenIndex < this.tokenIds.GetCount())
      {
        security.Add(WsSecurityUtil.BuildBinarySecurityToken((string) this.tokenIds.Get(signingTokenIndex), this.wssePrefix, this.wsuPrefix, "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary", (string) this.tokenValueTypes.Get(signingTokenIndex), (string) this.tokenValues.Get(signingTokenIndex)));
      }
      security.Add(signature);
      hasSecurityContent = true;
    }
    security.Add(securityClose);
    if (!hasSecurityContent)
    {
      security.Clear();
    }
    security.Add(usernameSecurity.GetText());
    BuildEnvelope(security.ToString(), encryptedHeader, encryptedBody, headerId, bodyId);
  }
  private void AddBinaryToken(string tokenId, string valueType, CertificateManager2 cert)
  {
    this.tokenIds.Add((object) tokenId);
    this.tokenValueTypes.Add((object) valueType);
    byte[] encoded = cert.GetRawCertBytes();
    if (valueType.Equals("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1"))
    {
      encoded = CertificateEncoding.BuildCertificateChain(cert);
    }
    this.tokenValues.Add((object) StringHelper.ToText(StringHelper.EncodeBase64(encoded, false)));
  }
  public void WriteContentType(TextBuffer headers)
  {
    if (IsMultipart())
    {
      this.startId.SetText(WsSecurityUtil.CreateUniqueId());
      if (this.boundary.GetLength() == 0)
      {
        this.boundary.SetText("NSMIMEBoundary_" + WsSecurityUtil.CreateUniqueId());
      }
      headers.Add("Content-Type: multipart/related; boundary=\"");
      headers.Add(this.boundary.GetText());
      headers.Add("\"; type=\"application/soap+xml\"; start=\"<");
      headers.Add(this.startId.GetText());
      headers.Add(">\"");
      this.contentType.Assign(headers);
    }
    else
    {
      headers.SetText("Content-Type: application/soap+xml; charset=UTF-8");
    }
  }
  private bool IsMultipart()
  {
    return this.attachments.GetCount() > 0 || !this.enableSendingSoap;
  }
  public void WriteMultipartBody()
  {
    this.rootPart = new MimePart();
    this.rootPart.SetSource(this.partOptions.GetText());
    this.rootPart.SetMimeType("<" + this.startId.GetText() + ">");
    this.rootPart.SetContentType("application/soap+xml; charset=UTF-8");
    this.rootPart.SetEncodingMode(GetRootPartEncoding());
    BuildEnvelope(null, null, null, null, null);
    this.rootPart.SetContentBytes(this.rootSoap.ToByteArray());
    string separator = "--" + this.boundary.GetText();
    ByteStream2 output = this.outputStream;
    if (IsDebugTargetEnabled(SoapSecurityMessage.DebugTargetOutgoing))
    {
      output = (ByteStream2) (System.IO.Stream) new DebugOutputStream(output, this.logSink, ".out", this.contentType.GetText());
    }
    if (!IsMultipart())
    {
      output.kG(this.rootSoap.ToByteArray());
    }
    else
    {
      output.kG(StringHelper.GetBytes(separator));
      output.kG(SecurityProvider.CrLfBytes);
      this.rootPart.SetSource(this.partOptions.GetText());
      this.rootPart.WriteEncodedTo(output);
      output.kG(SecurityProvider.CrLfBytes);
      for (int index = 0; index < this.attachments.GetCount(); index++)
      {
        MimePart part = (MimePart) this.attachments.Get(index);
        output.kG(StringHelper.GetBytes(separator));
        output.kG(SecurityProvider.CrLfBytes);
        part.SetSource(this.partOptions.GetText());
        part.WriteEncodedTo(output);
        output.kG(SecurityProvider.CrLfBytes);
      }
      output.kG(StringHelper.GetBytes(separator));
      output.kG(StringHelper.GetBytes("--"));
      output.kG(SecurityProvider.CrLfBytes);
    }
  }
  public ByteStream2 OpenMultipartStream()
  {
    this.rootPart = new MimePart();
    this.rootPart.SetSource(this.partOptions.GetText());
    this.rootPart.SetMimeType("<" + this.startId.GetText() + ">");
    this.rootPart.SetContentType("application/soap+xml; charset=UTF-8");
    this.rootPart.SetEncodingMode(GetRootPartEncoding());
    BuildEnvelope(null, null, null, null, null);
    this.rootPart.SetContentBytes(this.rootSoap.ToByteArray());
    if (IsDebugTargetEnabled(SoapSecurityMessage.DebugTargetOutgoing))
    {
      return new TapStream((ByteStream2) (System.IO.Stream) new MultipartBodyStream(this), this.logSink, ".out", this.contentType.GetText());
    }
    return (ByteStream2) (System.IO.Stream) new MultipartBodyStream(this);
  }
  public bool IsDebugTargetEnabled(string category)
  {
    if (this.logSink == null)
    {
      return false;
    }
    return this.logFilter.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(SoapSecurityMessage.DebugTargetAll.ToLower(System.Globalization.CultureInfo.InvariantCulture), System.StringComparison.Ordinal) != -1 || this.logFilter.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf(category.ToLower(System.Globalization.CultureInfo.InvariantCulture), System.StringComparison.Ordinal) != -1;
  }
  public void SetInclusivePrefixes(string value)
  {
    this.inclusivePrefixes = value;
  }
  public int Il()
  {
    return this.logLevel;
  }
  public void SetDebugLevel(int value)
  {
    this.logLevel = value;
  }
  public bool GetSignatureFound()
  {
    return this.wasVerified;
  }
  public bool GetDecryptedFlag()
  {
    return this.wasDecrypted;
  }
  public MimePart GetCurrentPart()
  {
    return this.rootPart;
  }
  public string GetUsername()
  {
    return this.userName;
  }
  public void SetUsernameValue(string value)
  {
    this.userName = value;
  }
  public string GetPassword()
  {
    return this.password;
  }
  public void SetPasswordValue(string value)
  {
    this.password = value;
  }
  public string Ib()
  {
    return this.securityRole;
  }
  public void SetSecurityRole(string value)
  {
    this.securityRole = value;
  }
  public bool GetUseUsernameToken()
  {
    return this.useUsernameToken;
  }
  public void SetUseUsernameToken(bool value)
  {
    this.useUsernameToken = value;
  }
  public int GetPasswordType()
  {
    return this.passwordType;
  }
  public void SetPasswordType(int value)
  {
    this.passwordType = value;
  }
  public bool GetUsePasswordNonce()
  {
    return this.usePasswordNonce;
  }
  public void SetUsePasswordNonce(bool value)
  {
    this.usePasswordNonce = value;
  }
  private void LogDebug(string message)
  {
    if (this.logLevel < LogLevelDebug)
    {
      return;
    }
    if (IsDebugTargetEnabled(SoapSecurityMessage.DebugTargetLog))
    {
      this.logSink.WriteText(".log", "[DEBUG]" + message + SecurityProvider.NewLine);
    }
    RaiseLog("DEBUG", message);
  }
  private void LogInfo(string message)
  {
    if (this.logLevel < SoapSecurityMessage.LogLevelInfo)
    {
      return;
    }
    if (IsDebugTargetEnabled(SoapSecurityMessage.DebugTargetLog))
    {
      this.logSink.WriteText(".log", "[INFO]" + message + SecurityProvider.NewLine);
    }
    RaiseLog("INFO", message);
  }
  private void LogError(string message)
  {
    if (this.logLevel < LogLevelError)
    {
      return;
    }
    if (IsDebugTargetEnabled(SoapSecurityMessage.DebugTargetLog))
    {
      this.logSink.WriteText(".log", "[ERROR]" + message + SecurityProvider.NewLine);
    }
    RaiseLog("ERROR", message);
  }
  private void LogErrorStream(ByteStream2 stream)
  {
    if (this.logLevel < LogLevelError)
    {
      return;
    }
    string content = "";
    if (stream != null)
    {
      byte[] buffer = new byte[3072];
      do
      {
        if (stream.qk(buffer) <= 0)
        {
          break;
        }
        content += StringHelper.ToBase64(buffer);
      }
      while (stream.Available() > 0);
    }
    if (IsDebugTargetEnabled(SoapSecurityMessage.DebugTargetLog))
    {
      this.logSink.WriteText(".log", "[ERROR]\r\n" + content + SecurityProvider.NewLine);
    }
    RaiseLog("ERROR", content);
  }
  private void Fail(int code, string message)
  {
    this.LogError(message);
    throw new PgpException(code, message);
  }
  private void FailWith(int code, System.Exception error)
  {
    Fail(code, error.Message);
  }
  public void ReportError(int code, string message)
  {
    TextBuffer text = new TextBuffer();
    text.SetText("Error[");
    text.Append(code);
    text.Add("]: ");
    text.Add(message);
    this.LogInfo(text.GetText());
    WriteTokenCode(code, message);
  }
  private string GetKeyIdentifier(XmlNode keyInfo)
  {
    string identifier = "";
    if (keyInfo == null)
    {
      return identifier;
    }
    XmlNode identifierNode = WsSecurityUtil.FindFirstNode(keyInfo, "KeyIdentifier", "http://docs.oasis-open.org/wss/oasis-wss-wssecurity-secext-1.1.xsd");
    if (identifierNode == null)
    {
      identifierNode = WsSecurityUtil.FindFirstNode(keyInfo, "KeyIdentifier", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
    }
    if (identifierNode != null)
    {
      string value = identifierNode.GetAnnotation();
      string encodingType = WsSecurityUtil.GetAttributeValue(identifierNode, "EncodingType");
      if (!encodingType.Equals("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary"))
      {
        Fail(ErrorKeyEncoding, "KeyIdentifier encoding type not supported:" + encodingType);
      }
      TextBuffer result = new TextBuffer();
      byte[] decoded = StringHelper.DecodeBase64(value);
      XmlSignatureHelper.EncodeHashBytes(decoded, decoded.Length, result);
      return result.GetText();
    }
    return identifier;
  }
  private CertificateManager2 GetReferencedCertificate(XmlNode keyInfo)
  {
    XmlNode reference = WsSecurityUtil.FindFirstNode(keyInfo, "Reference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
    if (reference == null)
    {
      return null;
    }
    string uri = WsSecurityUtil.GetAttributeValue(reference, "URI");
    string valueType = WsSecurityUtil.GetAttributeValue(reference, "ValueType");
    if (!uri.StartsWith("#", System.StringComparison.Ordinal))
    {
      Fail(ErrorKeyResolution, "The key reference URI is not supported: " + uri);
    }
    if (!StringHelper.IsEmpty(valueType) && !"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3".Equals(valueType) && !"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1".Equals(valueType))
    {
      Fail(ErrorKeyResolution, "The key reference type is not supported: " + valueType);
    }
    string tokenValue = null;
    string tokenValueType = "";
    string tokenId = StringHelper.Substring(uri, 1);
    for (int index = 0; index < this.tokenIds.GetCount(); index++)
    {
      if (this.tokenIds.Get(index).Equals((object) tokenId))
      {
        tokenValue = (string) this.tokenValues.Get(index);
        tokenValueType = (string) this.tokenValueTypes.Get(index);
        break;
      }
    }
    if (StringHelper.IsEmpty(tokenValue))
    {
      Fail(ErrorKeyResolution, "Cannot find the binary token for id: " + tokenId);
    }
    if (!StringHelper.IsEmpty(tokenValueType) && !"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3".Equals(tokenValueType) && !"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1".Equals(tokenValueType))
    {
      Fail(ErrorKeyResolution, "The key reference type is not supported: " + tokenValueType);
    }
    if (!StringHelper.IsEmpty(valueType) && !valueType.Equals(tokenValueType))
    {
      Fail(ErrorKeyResolution, "The binary token value type is not correct, expected:" + valueType + ", but was: " + tokenValueType);
    }
    if (StringHelper.IsEmpty(valueType) && StringHelper.IsEmpty(tokenValueType))
    {
      Fail(ErrorKeyResolution, "The key reference type is not specified.");
    }
    byte[] encoded = StringHelper.DecodeBase64(tokenValue);
    if ("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509PKIPathv1".Equals(tokenValueType))
    {
      return new CertificateManager2(7, CertificateEncoding.GetCertificateChainPem(encoded), "", "*");
    }
    return new CertificateManager2(encoded);
  }
  private void ReportRecipient(int keyIndex, string dataAlgorithm)
  {
    XmlNode keyInfo = WsSecurityUtil.FindFirstNode(this.xmlParser.ResolvePath(this.encryptedKeyPaths.Get(keyIndex).ToString()), "KeyInfo", "http://www.w3.org/2000/09/xmldsig#");
    LogDebug("Recipient Key info:");
    LogDebug(this.xmlParser.GetTextRange(keyInfo.line, keyInfo.column));
    CertificateManager2 recipient = GetReferencedCertificate(keyInfo);
    if (this.eventHandler != null)
    {
      string issuer = WsSecurityUtil.FindSingleNodeText(keyInfo, "X509IssuerName", "http://www.w3.org/2000/09/xmldsig#");
      string serial = WsSecurityUtil.FindSingleNodeText(keyInfo, "X509SerialNumber", "http://www.w3.org/2000/09/xmldsig#");
      if (recipient != null)
      {
        issuer = recipient.GetCommonName();
        serial = recipient.GetSerialNumber();
      }
      this.eventHandler.WriteTokenEntry(issuer, serial, GetKeyIdentifier(keyInfo), dataAlgorithm);
    }
  }
  private void ReportSigner(XmlNode keyInfo)
  {
    LogDebug("Signer Key info:");
    LogDebug(this.xmlParser.GetTextRange(keyInfo.line, keyInfo.column));
    CertificateManager2 signer = GetReferencedCertificate(keyInfo);
    if (this.eventHandler != null)
    {
      string issuer = WsSecurityUtil.FindSingleNodeText(keyInfo, "X509IssuerName", "http://www.w3.org/2000/09/xmldsig#");
      string serial = WsSecurityUtil.FindSingleNodeText(keyInfo, "X509SerialNumber", "http://www.w3.org/2000/09/xmldsig#");
      byte[] subjectKeyId = SecurityProvider.EmptyBytes;
      if (signer != null)
      {
        issuer = signer.GetCommonName();
        serial = signer.GetSerialNumber();
        subjectKeyId = signer.GetPublicBytes();
      }
      this.eventHandler.WriteTokenData(issuer, serial, GetKeyIdentifier(keyInfo), subjectKeyId);
      if (GetEncryptionCert() == null)
      {
        SetEncryptionCert(signer);
      }
    }
  }
  private void AuthenticateUser(string user, string[] expectedPassword, string tokenPasswordType, bool[] accepted)
  {
    if (this.eventHandler != null)
    {
      this.eventHandler.WriteTokenList(user, expectedPassword, tokenPasswordType, accepted);
    }
  }
  private void RaiseLog(string level, string message)
  {
    if (this.eventHandler != null)
    {
      this.eventHandler.WriteTokenPair(level, message);
    }
  }
}
}
