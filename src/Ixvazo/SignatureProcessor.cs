using System;

namespace Ixvazo {
  /// <summary>
  /// S/MIME POP3 client: the Pop3Session members plus decryption and signature verification of
  /// the retrieved message through an SmimeMessage.
  /// </summary>
  internal sealed class SignatureProcessor : Pop3Session {
    internal SmimeMessage signer;


    public SignatureProcessor(Object first, Object second)
      : base(first, second) {
      // Every accessor below forwards to this SmimeMessage, which is built from the same two
      // arguments as the base.
      signer = new SmimeMessage(first, second);
    }

    public void SetKey(CertificateManager2 value) {
      signer.SetSigningIdentity(value);
    }

    public new CertificateManager2 GetState() {
      return signer.GetSigningIdentity();
    }

    public void SetPublicKey(CertificateManager2 value) {
      signer.SetVerifiedSigner(value);
    }

    public new CertificateManager2 GetRecordFile() {
      return signer.GetVerifiedSigner();
    }

    public new ObjectList AttachCurrentThread() {
      return signer.GetVerifiedCertificates();
    }

    public new void SetThreadCulture(String value) {
      signer.SetDigestAlgorithmName(value);
    }

    public new String GetLocalPath() {
      return signer.GetDigestAlgorithmName();
    }

    public void SetMimeHeaderText(String value) {
      signer.SetMimeHeaderText(value);
    }

    public String GetMimeHeaderText() {
      return signer.GetMimeHeaderText();
    }

    public void SetDecryptionIdentity(CertificateManager2 value) {
      signer.SetDecryptionIdentity(value);
    }

    public new bool StartTimeoutClock() {
      try {
        // If the headers are empty, they are retrieved once and then read again.
        String headers = GetHeadersText();
        if (headers.Length == 0) {
          base.GetDataStream();
          headers = GetHeadersText();
        }

        signer.SetResultHeaderText(headers);

        return signer.IsEnvelopedResult();
      }
      catch (PgpException error) {
        // Failures are reported through ReportError and turned into false instead of propagating.
        ReportError(error);
        return false;
      }
    }


    public new bool CleanSession() {
      try {
        String headers = GetHeadersText();
        // This uses the same header fallback as StartTimeoutClock.
        if (headers.Length == 0) {
          base.GetDataStream();
          headers = GetHeadersText();
        }

        signer.SetResultHeaderText(headers);

        return signer.IsSignedResult();
      }
      catch (PgpException error) {
        ReportError(error);
        return false;
      }
    }


    public new void Address() {
      // The inputs must be pushed into the signer before the operation, and the results are read
      // back only afterwards.
      signer.SetInputBytes(GetBodyBytes());

      signer.SetInputHeaderText(GetHeadersText());

      signer.DecryptMessage();

      // Set Return Values
      SetBodyBytes(signer.GetOutputBytes());
      SetHeaderText(signer.GetResultHeaderText());
    }


    public new void IsReady() {
      signer.SetInputBytes(GetBodyBytes());

      signer.SetInputHeaderText(GetHeadersText());

      signer.VerifySignature();

      // Set Return Values
      SetBodyBytes(signer.GetOutputBytes());
      SetHeaderText(signer.GetResultHeaderText());
    }


    public new void GetDelay() {
      signer.SetInputBytes(GetBodyBytes());

      signer.SetInputHeaderText(GetHeadersText());

      signer.UnwrapMessage();

      // Set Return Values
      SetBodyBytes(signer.GetOutputBytes());
      SetHeaderText(signer.GetResultHeaderText());
    }


    protected internal override String ApplyConfigProperty(ConfigProperty property) {
      // When the property carries a value, the CryptoAPI flags go to the signer and the base, so
      // each side sees the setting.
      if (!property.IsValueless()) {
          if ((property.IsNamed("UseCryptoAPI")) || (property.IsNamed("UseInternalSecurityAPI"))) {
          signer.ReadSetting(property);
          return base.ApplyConfigProperty(property);
        }
      }

      // Any RSA padding or provider option is handled by the signer alone, and its result is
      // returned.
      if ((property.IsNamed("UseCryptoAPI")) || (property.IsNamed("UseInternalSecurityAPI")) || (property.IsNamed("UsePSS")) || (property.IsNamed("UseOAEP")) || (property.IsNamed("RequirePSS")) || (property.IsNamed("RequireOAEP")) || (property.IsNamed("OAEPRSAHashAlgorithm")) || (property.IsNamed("OAEPMGF1HashAlgorithm")) || (property.IsNamed("OAEPParams")))
        return signer.ReadSetting(property);

      // LocalFile is handled here and is not passed to the base.
      if (property.IsNamed("LocalFile")) {
        if (property.IsValueless())
          return GetFileName();

        SetFileName(property.GetRawValue());
      }
      else
        return base.ApplyConfigProperty(property);

      // This is reached only after SetFileName handles a LocalFile setting with a value.
      return "";
    }
  } // ends Class SignatureProcessor
} // ends Namespace
