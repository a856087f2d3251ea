/*
 * Holds the identifying details of one certificate for a certificate-exchange trust message, and
 * converts them to and from TrustRequest and TrustResponse XML. The store settings (type, name,
 * PKCS12File and subject) choose a certificate through CertificateManager2. Building a request
 * always reloads the data, issuer and serial from the store, while building a response reads the
 * store only for an issuer or serial that is still empty. Parsing fills the text buffers and the
 * usage and status values. SelectCertificateFromP7b looks up the parsed serial and issuer in a P7B
 * blob and repoints the store settings at the file it writes.
 */
using System;
using System.Globalization;

namespace Ixvazo
{
  /// 
  ///This class enables a certificate to be sent in a TrustRequest message 
  /// or to interpret a certificate in a TrustResponse message.
  ///
  internal sealed class CertificateTrustInfo : AtomBase
  {
    /// 
    /// No usage.
    /// 
    public const int UsageNone = 0;
    /// 
    /// TLS client.
    /// 
    public const int UsageTlsClient = 1;
    /// 
    /// TLS server.
    /// 
    public const int UsageTlsServer = 2;
    /// 
    /// Key encipherment.
    /// 
    public const int UsageKeyEncipherment = 4;
    /// 
    /// Digital signature.
    /// 
    public const int UsageDigitalSignature = 8;
    /// 
    /// AllUsage.
    /// 
    public const int UsageAll = 15;
    /// 
    /// No status yet.
    /// 
    public const int StatusPending = 0;
    /// 
    /// Accepted.
    /// 
    public const int StatusAccepted = 1;
    /// 
    /// Rejected.
    /// 
    public const int StatusRejected = 2;
    /// 
    /// The certificate status.
    /// 
    private int certStatus;
    /// 
    /// The type of the certificate store.
    /// 
    private int storeType;
    /// 
    /// Initializes a new instance that is used for a TrustRequest.
    /// 
    public CertificateTrustInfo()
            : this(true)
    {
    }
    /// 
    /// The IssuerName attribute of the ds:X509IssuerName element.  The IssuerName of a certificate is the same as the CertificateDN of the issuer.
    /// 
    private TextBuffer issuerName = new TextBuffer();
    /// 
    /// The SerialNumber attribute of ds:X509SerialNumber element.  The SerialNumber element is the serial number from an X.509 certificate.
    /// 
    private TextBuffer serialNumber = new TextBuffer();
    /// 
    /// The certificate contents.
    /// 
    private byte[] certificateData = new byte[0];
    /// 
    /// The CertificateContentID element.
    /// 
    private TextBuffer certificateContentId = new TextBuffer();
    /// 
    /// The RespondByDate attribute of RespondByDate element.
    /// 
    private TextBuffer respondByDate = new TextBuffer();
    /// 
    /// The ResponseURL attribute of the ResponseURL element.  
    /// 
    private TextBuffer responseUrl = new TextBuffer();
    /// 
    /// The ReasonForRejection attribute of ReasonForRejection element.
    /// 
    private TextBuffer reasonForRejection = new TextBuffer();
    /// 
    /// The CertUsage attribute of CertUsage element.
    /// 
    private int certUsage = UsageAll;
    /// 
    /// The name of the certificate store.
    /// 
    private byte[] storeName = StringHelper.GetBytes("MY");
    /// 
    /// The password for the certificate store.
    /// 
    private string PKCS12File = "";
    /// 
    /// The subject used to select the certificate in the store.
    /// 
    private string certSubject = "";
    /// 
    /// Used when creating a certificate.
    /// 
    public CertificateTrustInfo(bool bAddDefaults)
    {
      // With defaults the content ID is a new request ID plus ".p7b". Without defaults it stays
      // empty until LoadCertificateInfo or LoadCertificateReference assigns a request ID without
      // the suffix.
      if (bAddDefaults)
      {
        certificateContentId.SetText(CertificateExchange.CreateRequestId() + ".p7b");
      }
    }
    /// 
    /// Gets the IssuerName of the certificate.
    /// 
    public string GetIssuerName()
    {
      return issuerName.GetText();
    }
    /// 
    /// Gets the serial number of the certificate.
    /// 
    public string GetSerialNumber()
    {
      return serialNumber.GetText();
    }
    /// 
    /// Gets the contents of the certificate.
    /// 
    public byte[] GetCertificateData()
    {
      // Returns the field itself; it is filled by LoadCertificateInfo or SelectCertificateFromP7b
      // and is empty before either runs.
      return certificateData;
    }
    /// 
    /// Gets the content ID for the certificate.
    /// 
    public string GetCertificateContentId()
    {
      return certificateContentId.GetText();
    }
    /// 
    /// Gets the RespondByDate of the certificate.
    /// 
    public string GetRespondByDate()
    {
      return respondByDate.GetText();
    }
    /// 
    /// Gets the ResponseURL of the certificate.
    /// 
    public string GetResponseUrl()
    {
      return responseUrl.GetText();
    }
    /// 
    /// Gets the CertUsage of the certificate.
    /// 
    public int GetCertUsage()
    {
      return certUsage;
    }
    /// 
    /// Gets the OpStatus of the certificate.
    /// 
    public int GetCertStatus()
    {
      return certStatus;
    }
    /// 
    /// Gets the ReasonForRejection of the certificate.
    /// 
    public string GetReasonForRejection()
    {
      return reasonForRejection.GetText();
    }
    ////
    /// Indicates whether the certificate is accepted.
    ///
    public bool IsAccepted()
    {
      // Only StatusAccepted counts, so both pending and rejected give false.
      return this.GetCertStatus() == StatusAccepted;
    }

    /// 
    /// Gets the type of the certificate store.
    /// 
    public int GetStoreType()
    {
      return storeType;
    }
    /// 
    /// Gets the name of the certificate store.
    /// 
    public byte[] GetStoreName()
    {
      return storeName;
    }
    /// 
    /// Gets the password for the certificate store.
    /// 
    public string GetPassword()
    {
      // Returns whatever SetPassword stored; this value is the third argument to every
      // CertificateManager2 built here.
      return PKCS12File;
    }
    /// 
    /// Gets the subject used to select the certificate in the store.
    /// 
    public string GetCertAlias()
    {
      return certSubject;
    }
    /// 
    /// Sets the IssuerName of the certificate.
    /// 
    public void SetIssuerName(string issuer)
    {
      issuerName.SetText(issuer);
    }
    /// 
    /// Sets the serial number of the certificate.
    /// 
    public void SetSerialNumber(string serial)
    {
      serialNumber.SetText(serial);
    }
    /// 
    /// Selects the certificate matching the serial number and issuer from P7B data
    /// and writes it to the given file.
    /// 
    public void SelectCertificateFromP7b(byte[] p7bData, string certFile)
    {
      // The P7B bytes become the store name, with store type 12, subject "*" and an empty
      // PKCS12File, and GetChainFromStore then supplies the candidates.
      certificateData = p7bData;
      certSubject = "*";
      storeName = certificateData;
      storeType = 12;
      PKCS12File = "";

      CertificateManager2 MyCert = new CertificateManager2(storeType, storeName, PKCS12File, certSubject);
      CertificateManager2[] MyCerts = MyCert.GetChainFromStore();
      bool matched = false;
      string names = "";
      for (int i = 0; i < MyCerts.Length; i++)
      {
        // Candidate serials are hex, and each is turned into decimal before the comparison. The
        // stored serial is decimal both when LoadCertificateInfo fills it and when a TrustRequest
        // carries it.
        string mySerial = HexToDecimal(MyCerts[i].GetSerialNumber());
        string myIssuer = MyCerts[i].GetCommonName();
        // Every candidate examined is listed in names, so the error message can show what the blob
        // contained.
        names += " Cert " + i.ToString() + " (Serial=\"" + mySerial + "\" Issuer=\"" + myIssuer + "\").";

        // Both the serial and the issuer must match; the first candidate that does ends the
        // search.
        if (SerialNumbersMatch(mySerial, this.GetSerialNumber()) && DistinguishedNamesMatch(myIssuer, this.GetIssuerName()))
        {
          matched = true;
          // The store is reopened with that certificate's exact subject, so GetRawCertBytes
          // returns the matched certificate rather than the "*" selection.
          certSubject = MyCerts[i].GetSubjectNameText();
          MyCert = new CertificateManager2(storeType, storeName, PKCS12File, certSubject);
          if (!this.WriteFile(certFile, MyCert.GetRawCertBytes()))
          {
            // A failed write still leaves matched true, so no exception is thrown, storeType stays
            // 12 and certSubject keeps the matched subject.
            break;
          }

          // After a successful write the settings point at the written file: store type 8, the
          // file path as store name and subject "*".
          storeType = 8;
          storeName = StringHelper.GetBytes(certFile);
          certSubject = "*";
          break;
        }
      }

      if (!matched)
      {
        string txt = "CEM Error: Cannot find the certificate (Serial=\"" + this.GetSerialNumber() + "\" Issuer=\"" + this.GetIssuerName() + "\") in P7B file. P7B contains certificates: " + names;
        // Error 508 names the wanted serial and issuer along with every candidate listed in names.
        throw new PgpException(508, txt);
      }
    }
    /// 
    /// Sets the content ID for the certificate.
    /// 
    public void SetCertificateContentId(string contentId)
    {
      certificateContentId.SetText(contentId);
    }
    /// 
    /// Sets the RespondByDate of the certificate.
    /// 
    public void SetRespondByDate(string date)
    {
      respondByDate.SetText(date);
    }
    /// 
    /// Sets the ResponseURL of the certificate.
    /// 
    public void SetResponseUrl(string url)
    {
      responseUrl.SetText(url);
    }
    /// 
    /// Sets the CertUsage of the certificate.
    /// 
    public void SetCertUsage(int usage)
    {
      certUsage = usage;
    }
    /// 
    /// Sets the OpStatus of the certificate.
    /// 
    public void SetCertStatus(int status)
    {
      certStatus = status;
    }
    /// 
    /// Sets the ReasonForRejection of the certificate.
    /// 
    public void SetReasonForRejection(string reason)
    {
      reasonForRejection.SetText(reason);
    }
    /// 
    /// Sets up the certificate OpStatus as accepted or not accepted.
    /// 
    /// 
    /// true - This certificate is accepted.
    /// false - This certificate is not accepted.
    /// 
    public void SetAccepted(bool accepted)
    {
      // false maps to StatusRejected; this method never sets StatusPending.
      if (accepted)
      {
        SetCertStatus(StatusAccepted);
      }
      else
      {
        SetCertStatus(StatusRejected);
      }
    }
    /// 
    /// Sets the type of the certificate store.
    /// 
    public void SetStoreType(int type)
    {
      storeType = type;
    }
    /// 
    /// Sets the name of the certificate store.
    /// 
    public void SetStoreName(byte[] name)
    {
      storeName = name;
    }
    /// 
    /// Sets the name of the certificate store from a part of a buffer.
    /// 
    public void SetStoreNameSegment(byte[] buffer, int offset, int length)
    {
      // Only the length bytes starting at offset are kept, taken through StringHelper.CopyRange.
      storeName = StringHelper.CopyRange(buffer, offset, length);
    }
    /// 
    /// Sets the password for the certificate store.
    /// 
    public void SetPassword(string password)
    {
      PKCS12File = password;
    }
    /// 
    /// Sets the subject used to select the certificate in the store.
    /// 
    public void SetCertAlias(string subject)
    {
      certSubject = subject;
    }
    /// 
    /// Creates a XML TrustRequest for sending a certificate.
    /// 
    public string BuildTrustRequestXml(bool normalizeNames)
    {
      // LoadCertificateInfo runs first and overwrites any issuer and serial set or parsed earlier;
      // if the store cannot be opened it throws error 508.
      LoadCertificateInfo(normalizeNames);
      TextBuffer2 xmlcert = new TextBuffer2();

      xmlcert.AppendText("  <TrustRequest>\r\n");
      xmlcert.AppendText(BuildCertUsageXml());
      xmlcert.AppendText("    <RespondByDate>" + respondByDate.GetText() + "</RespondByDate>\r\n");
      xmlcert.AppendText("    <ResponseURL>" + responseUrl.GetText() + "</ResponseURL>\r\n");
      xmlcert.AppendText("    <EndEntity>\r\n");
      xmlcert.AppendText("      <CertificateIdentifier>\r\n");
      xmlcert.AppendText("        <ds:X509IssuerName>" + issuerName.GetText() + "</ds:X509IssuerName>\r\n");
      xmlcert.AppendText("        <ds:X509SerialNumber>" + serialNumber.GetText() + "</ds:X509SerialNumber>\r\n");
      xmlcert.AppendText("      </CertificateIdentifier>\r\n");
      xmlcert.AppendText("      <CertificateContentID>\r\n");
      // The content ID sits on its own indented line between the opening and closing
      // CertificateContentID tags.
      xmlcert.AppendText("        " + certificateContentId.GetText() + "\r\n");
      xmlcert.AppendText("      </CertificateContentID>\r\n");
      xmlcert.AppendText("    </EndEntity>\r\n");
      xmlcert.AppendText("  </TrustRequest>\r\n");

      return xmlcert.ToText();
    }
    /// 
    /// Creates a XML TrustResponse for sending a certificate.
    /// 
    public string BuildTrustResponseXml(bool use_org)
    {
      TextBuffer2 xmlcert = new TextBuffer2();

      // Unlike the request path, this reads the store only for an issuer or serial that is still
      // empty, so values parsed from a TrustRequest are echoed back unchanged.
      LoadCertificateReference(use_org);
      xmlcert.AppendText("  <TrustResponse>\r\n");
      xmlcert.AppendText(BuildCertStatusXml());
      xmlcert.AppendText("    <CertificateReference>\r\n");
      xmlcert.AppendText("      <ds:X509IssuerName>" + issuerName.GetText() + "</ds:X509IssuerName>\r\n");
      xmlcert.AppendText("      <ds:X509SerialNumber>" + serialNumber.GetText() + "</ds:X509SerialNumber>\r\n");
      xmlcert.AppendText("    </CertificateReference>\r\n");
      xmlcert.AppendText("  </TrustResponse>\r\n");

      return xmlcert.ToText();
    }
    /// 
    /// Takes a TrustRequest and parses it to save its details. 
    /// The certificate itself is not read.
    ///  
    public void ParseTrustRequest(string xml)
    {
      XmlStreamParser xmlDoc = new XmlStreamParser(null, new object());
      xmlDoc.SetBuildDom(true);
      xmlDoc.WriteRaw(xml);

      // ReadCertUsage resets certUsage to 0 before reading, so a request without CertUsage
      // elements leaves 0 rather than UsageAll.
      ReadCertUsage(xmlDoc);

      // Each path fills the matching text buffer; the certificate bytes and the store settings are
      // left alone.
      xmlDoc.ReadTextInto("/TrustRequest/RespondByDate", respondByDate);
      xmlDoc.ReadTextInto("/TrustRequest/ResponseURL", responseUrl);
      xmlDoc.ReadTextInto("/TrustRequest/EndEntity/CertificateIdentifier/X509IssuerName", issuerName);
      xmlDoc.ReadTextInto("/TrustRequest/EndEntity/CertificateIdentifier/X509SerialNumber", serialNumber);
      xmlDoc.ReadTextInto("/TrustRequest/EndEntity/CertificateContentID", certificateContentId);
    }
    public void ParseTrustResponse(string xml)
    {
      XmlStreamParser xmlDoc = new XmlStreamParser(null, new object());
      xmlDoc.SetBuildDom(true);
      xmlDoc.WriteRaw(xml);

      // The status is read first; ReasonForRejection is read separately below, whatever the
      // status.
      ReadCertStatus(xmlDoc);

      xmlDoc.ReadTextInto("/TrustResponse/CertificateReference/X509IssuerName", issuerName);
      xmlDoc.ReadTextInto("/TrustResponse/CertificateReference/X509SerialNumber", serialNumber);
      xmlDoc.ReadTextInto("/TrustResponse/ReasonForRejection", reasonForRejection);
    }
    private string BuildCertUsageXml()
    {
      TextBuffer2 usageXml = new TextBuffer2();

      // One element per set bit, in the order 1, 2, 4, 8. For example, certUsage 10 (2|8) gives a
      // tlsServer line and then a digitalSignature line, 15 gives all four and 0 gives none.
      if ((certUsage & UsageTlsClient) == UsageTlsClient)
      {
        usageXml.AppendText("    <CertUsage>tlsClient</CertUsage>\r\n");
      }
      if ((certUsage & UsageTlsServer) == UsageTlsServer)
      {
        usageXml.AppendText("    <CertUsage>tlsServer</CertUsage>\r\n");
      }
      if ((certUsage & UsageKeyEncipherment) == UsageKeyEncipherment)
      {
        usageXml.AppendText("    <CertUsage>keyEncipherment</CertUsage>\r\n");
      }
      if ((certUsage & UsageDigitalSignature) == UsageDigitalSignature)
      {
        usageXml.AppendText("    <CertUsage>digitalSignature</CertUsage>\r\n");
      }

      return usageXml.ToText();
    }
    private string BuildCertStatusXml()
    {
      TextBuffer2 statusXml = new TextBuffer2();

      // Pending writes an empty element, and a status other than 0, 1 or 2 writes nothing at all.
      if (certStatus == StatusPending)
      {
        statusXml.AppendText("    <CertStatus></CertStatus>\r\n");
      }
      if (certStatus == StatusAccepted)
      {
        statusXml.AppendText("    <CertStatus>Accepted</CertStatus>\r\n");
      }
      if (certStatus == StatusRejected)
      {
        statusXml.AppendText("    <CertStatus>Rejected</CertStatus>\r\n");
        // The rejection reason is written only for a rejected status, and only when it is
        // non-empty.
        if (reasonForRejection.GetLength() > 0)
        {
          statusXml.AppendText("    <ReasonForRejection>" + reasonForRejection.GetText() + "</ReasonForRejection>\r\n");
        }
      }

      return statusXml.ToText();
    }
    private void ReadCertUsage(XmlStreamParser parser)
    {
      string xpath = "/TrustRequest";

      certUsage = 0;
      // Without a TrustRequest node, certUsage stays 0.
      if (parser.HasNode(xpath))
      {
        parser.ExpectXPath(xpath);
        // The loop bound comes from GetNodeIndex after ExpectXPath, and each child is checked by
        // local name, case-insensitively.
        int nodeCount = parser.GetNodeIndex();
        for (int i = 0; i < nodeCount; i++)
        {
          XmlNode node = (XmlNode)parser.GetChildNodes().Get(i);
          if (StringHelper.EqualsIgnoreCase(node.GetLocalName(), "CertUsage"))
          {
            string val = node.GetAnnotation();
            // Values are compared case-insensitively, unknown values are ignored, and a repeated
            // value sets the same bit again. For example, "TLSCLIENT" plus "keyEncipherment" gives
            // 1|4 = 5.
            if (StringHelper.EqualsIgnoreCase(val, "tlsClient"))
            {
              certUsage |= UsageTlsClient;
            }
            else if (StringHelper.EqualsIgnoreCase(val, "tlsServer"))
            {
              certUsage |= UsageTlsServer;
            }
            else if (StringHelper.EqualsIgnoreCase(val, "keyEncipherment"))
            {
              certUsage |= UsageKeyEncipherment;
            }
            else if (StringHelper.EqualsIgnoreCase(val, "digitalSignature"))
            {
              certUsage |= UsageDigitalSignature;
            }
          }
        }
      }
    }
    private void ReadCertStatus(XmlStreamParser parser)
    {
      TextBuffer val = new TextBuffer();

      parser.ReadTextInto("/TrustResponse/CertStatus", val);
      // Anything other than Accepted or Rejected, including a missing element, leaves the status
      // pending.
      certStatus = StatusPending;
      if (val.EqualsIgnoreCase("Accepted"))
      {
        certStatus = StatusAccepted;
      }
      else if (val.EqualsIgnoreCase("Rejected"))
      {
        certStatus = StatusRejected;
      }
    }
    private void LoadCertificateInfo(bool normalizeNames)
    {
      try
      {
        // The current store settings select the certificate, and any failure while loading is
        // rethrown as error 508 with the cause's message.
        CertificateManager2 xCert = new CertificateManager2(storeType, storeName, PKCS12File, certSubject);

        certificateData = xCert.GetChainBlob();
        issuerName.SetText(normalizeNames ? NormalizeDistinguishedName(xCert.GetCommonName()) : xCert.GetCommonName());
        // The store's hex serial is stored in decimal form, which is what the XML carries and what
        // SelectCertificateFromP7b compares against.
        serialNumber.SetText(HexToDecimal(xCert.GetSerialNumber()));
      }
      catch (Exception ex)
      {
        throw new PgpException(508, "Failed to initialize certificate information: " + PgpException.GetMessage(ex));
      }

      // The content ID is filled only when empty, so the ".p7b" ID set by the default constructor
      // is kept.
      if (certificateContentId.GetLength() == 0)
      {
        certificateContentId.SetText(CertificateExchange.CreateRequestId());
      }
    }
    private void LoadCertificateReference(bool normalizeNames)
    {
      try
      {
        CertificateManager2 xCert = null;

        // At most one CertificateManager2 is created, and only when the issuer or the serial is
        // missing.
        if (issuerName.GetLength() == 0)
        {
          xCert = new CertificateManager2(storeType, storeName, PKCS12File, certSubject);
          issuerName.SetText(normalizeNames ? NormalizeDistinguishedName(xCert.GetCommonName()) : xCert.GetCommonName());
        }

        if (serialNumber.GetLength() == 0)
        {
          if (xCert == null)
          {
            xCert = new CertificateManager2(storeType, storeName, PKCS12File, certSubject);
          }
          serialNumber.SetText(HexToDecimal(xCert.GetSerialNumber()));
        }
      }
      catch (Exception ex)
      {
        throw new PgpException(508, "Failed to initialize certificate information: " + PgpException.GetMessage(ex));
      }

      if (certificateContentId.GetLength() == 0)
      {
        certificateContentId.SetText(CertificateExchange.CreateRequestId());
      }
    }
    private string NormalizeDistinguishedName(string name)
    {
      // Rewrites the short keys E, S and T as EMAIL, ST and TITLE. For example, "E=a,CN=b" becomes
      // "EMAIL=a,CN=b".
      string[] keyValues = StringHelper.Split(name, ",", true, false);
      TextBuffer2 normalized = new TextBuffer2();

      for (int i = 0; i < keyValues.Length; i++)
      {
        if (i > 0)
        {
          normalized.AppendText(",");
        }

        string[] keyValue = StringHelper.Split(keyValues[i], "=", true, false);
        // Only parts that split into exactly a key and a value are copied.
        if (keyValue.Length == 2)
        {
          // The trimmed upper-case key is used only for the alias test; other keys are appended as
          // written in the input.
          string key = keyValue[0].Trim().ToUpper(CultureInfo.InvariantCulture);
          if (key.Equals("E"))
          {
            normalized.AppendText("EMAIL");
          }
          else if (key.Equals("S"))
          {
            normalized.AppendText("ST");
          }
          else if (key.Equals("T"))
          {
            normalized.AppendText("TITLE");
          }
          else
          {
            normalized.AppendText(keyValue[0]);
          }

          normalized.AppendText("=");
          normalized.AppendText(keyValue[1]);
        }
      }

      return normalized.ToText();
    }
    public static string HexToDecimal(string hex)
    {
      try
      {
        // Fewer than 16 hex digits fit in an Int64 and are converted directly. For example, "1F"
        // gives "31".
        if (hex.Length < 16)
        {
          long rm = StringHelper.ParseHexInt64(hex);
          return rm.ToString() ?? "";
        }

        // An odd length gets a leading "0" so the digits split evenly into byte pairs.
        if (hex.Length % 2 != 0)
        {
          hex = "0" + hex;
        }

        ByteBuffer2 Mtz = new ByteBuffer2();
        byte[] DPf = new byte[1];
        // Pairs are taken from the end of the string, so Mtz holds the bytes least significant
        // first.
        while (hex.Length > 0)
        {
          string byteHex = StringHelper.Substring(hex, hex.Length - 2);
          hex = StringHelper.Substring(hex, 0, hex.Length - 2);

          DPf[0] = (byte)StringHelper.ParseLeadingHex(byteHex);
          Mtz.Append(DPf);
        }

        // The bytes are reversed into DPf behind a leading zero byte. For example,
        // "00000000000000FF" gives Mtz = FF followed by seven 00 bytes, and DPf = 00, seven 00
        // bytes, then FF.
        DPf = new byte[Mtz.GetLength() + 1];
        DPf[0] = 0;
        for (int i = 1; i < DPf.Length; i++)
        {
          DPf[i] = Mtz.GetByte(Mtz.GetLength() - i);
        }

        BigIntegerValue bigint = new BigIntegerValue(DPf);

        return bigint.ToString();
      }
      catch (Exception)
      {
        // Any parse failure is reported as error 508.
        throw new PgpException(508, "Failed to convert hex string to decimal string (hex=" + hex + ").");
      }
    }
    private bool SerialNumbersMatch(string first, string second)
    {
      // Both serials are trimmed and the shorter is left-padded with zeros, then compared
      // case-insensitively. For example, "0123" and "123 " both become "0123" and match.
      first = first.Trim();
      second = second.Trim();

      while (first.Length < second.Length)
      {
        first = "0" + first;
      } // while

      while (second.Length < first.Length)
      {
        second = "0" + second;
      } // while

      return StringHelper.EqualsIgnoreCase(first, second);
    }
    private bool DistinguishedNamesMatch(string first, string second)
    {
      // atList2 comes from the first argument and atList1 from the second; the names are crossed.
      string[] atList2 = StringHelper.Split(first, ",", true, false);
      string[] atList1 = StringHelper.Split(second, ",", true, false);
      // A different number of comma-separated parts means no match, without any further
      // comparison.
      if (atList1.Length != atList2.Length)
      {
        return false;
      }

      string[] xAtN1 = new string[atList1.Length];
      string[] xAtV1 = new string[atList1.Length];
      string[] xAtN2 = new string[atList2.Length];
      string[] xAtV2 = new string[atList2.Length];
      for (int i = 0; i < atList1.Length; i++)
      {
        string[] xAt = StringHelper.Split(atList1[i], "=", true, false);
        xAtN1[i] = xAt[0];
        xAtV1[i] = xAt[1];
      }

      for (int i = 0; i < atList2.Length; i++)
      {
        string[] xAt = StringHelper.Split(atList2[i], "=", true, false);
        xAtN2[i] = xAt[0];
        xAtV2[i] = xAt[1];
      }

      // The order of parts does not matter: each part of the second name needs a part of the first
      // with an equal value (case-sensitive) and a matching attribute name. For example,
      // "CN=a,O=b" matches "O=b,CN=a".
      for (int i = 0; i < atList1.Length; i++)
      {
        bool matched = false;
        for (int j = 0; j < atList2.Length; j++)
        {
          if (xAtV1[i].Equals(xAtV2[j]))
          {
            if (AttributeNamesMatch(xAtN1[i], xAtN2[j]))
            {
              matched = true;
              break;
            }
          }
        } // for j
        if (matched == false)
        {
          return false;
        }
      } // for i

      return true;
    }
    private static bool AttributeNamesMatch(string xAt1, string xAt2)
    {
      // Names are upper-cased with the invariant culture, so "email" matches "E", and each alias
      // pair is accepted in both directions.
      xAt1 = xAt1.ToUpper(CultureInfo.InvariantCulture);
      xAt2 = xAt2.ToUpper(CultureInfo.InvariantCulture);
      if (xAt1.Equals(xAt2))
      {
        return true;
      }
      if (xAt1.Equals("EMAIL") && xAt2.Equals("E"))
      {
        return true;
      }
      if (xAt1.Equals("E") && xAt2.Equals("EMAIL"))
      {
        return true;
      }
      if (xAt1.Equals("S") && xAt2.Equals("ST"))
      {
        return true;
      }
      if (xAt1.Equals("ST") && xAt2.Equals("S"))
      {
        return true;
      }
      if (xAt1.Equals("T") && xAt2.Equals("TITLE"))
      {
        return true;
      }
      if (xAt1.Equals("TITLE") && xAt2.Equals("T"))
      {
        return true;
      }
      return false;
    }
    private bool WriteFile(string path, byte[] data)
    {
      // Failure is reported by returning false rather than by an exception.
      FileOutputStream kFile = null;
      try
      {
        kFile = new FileOutputStream(path);
        kFile.kG(data);
        kFile.hA();
        kFile.ou();
        kFile = null;
        return true;
      }
      catch (Exception)
      {
        // On any exception it tries kFile.ou() once more, swallows any error from it and falls
        // through to return false.
        if (kFile != null)
        {
          try
          {
            kFile.ou();
            kFile = null;
          }
          catch (Exception)
          {
            // ignore errors.
          }
        }
      }

      return false;
    }
    public bool HasCertificateData()
    {
      try
      {
        // Any failure to open the store, as well as an empty chain blob, gives false.
        CertificateManager2 xCert = new CertificateManager2(storeType, storeName, PKCS12File, certSubject);
        return xCert.GetChainBlob().Length != 0;
      }
      catch (Exception)
      {
        return false;
      }
    }
    public bool HasCertificateIdentity()
    {
      if (HasCertificateData())
      {
        return true;
      }

      // Without loadable certificate data, the issuer and serial must both be non-empty.
      return issuerName.GetLength() > 0 && serialNumber.GetLength() > 0;
    }
    public override object Clone()
    {
      try
      {
        // The no-argument constructor generates a content ID, which the copied content ID then
        // replaces.
        CertificateTrustInfo otherObj = new CertificateTrustInfo();
        otherObj.issuerName.SetText(issuerName.GetText());
        otherObj.serialNumber.SetText(serialNumber.GetText());
        otherObj.certificateContentId.SetText(certificateContentId.GetText());
        otherObj.respondByDate.SetText(respondByDate.GetText());
        otherObj.responseUrl.SetText(responseUrl.GetText());
        otherObj.reasonForRejection.SetText(reasonForRejection.GetText());
        otherObj.certUsage = certUsage;
        otherObj.certStatus = certStatus;
        otherObj.storeType = storeType;
        // storeName goes through StringHelper.Copy instead of being assigned directly like the
        // other fields.
        otherObj.storeName = StringHelper.Copy(storeName);
        otherObj.PKCS12File = PKCS12File;
        otherObj.certSubject = certSubject;

        return otherObj;
      }
      catch (Exception)
      {
        // Ignore the errors.
      }

      // If any step above throws, the result falls back to base.Clone.
      return base.Clone();
    }
  }
}
