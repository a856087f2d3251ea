/*
 * Wraps one ScpTransfer in a flat set of get and set members. Each member reaches into the
 * transfer itself, into the FirewallSettings from GetProxySettings, or into the certificate
 * objects returned by ((SshClient2)transfer).GetDataStream() and GetSshClientCertificate(), and
 * most members repackage PgpException as CryptoException. The constructor builds the transfer and
 * seeds its defaults. Callers then tune settings through the setters and drive the session through
 * members such as ConnectSession and FlushSession, while integer-coded settings also have name
 * forms that translate through fixed tables. In the other direction, the WriteBase callbacks at
 * the end pass their arguments to the current EventSink, if one is set.
 */
namespace Ixvazo
{
  /// <summary>
  /// Implements IBaseWriter and IBaseWriterD through the WriteBase methods at the end, and the
  /// constructor hands this instance to ScpTransfer as its first argument, so the transfer holds a
  /// reference back to the facade.
  /// </summary>
  internal class SshClientFacade : IBaseWriterD, IBaseWriter, System.IDisposable
  {
    public const int KindNone = 0;

    public const int KindFirst = 1;

    public const int KindSecond = 2;

    public const int KindThird = 3;

    public const int KindFourth = 4;

    public const int KindFifth = 5;

    public const int KindSixth = 6;

    /// <summary>
    /// Owned by this facade: created in the constructor, then disposed and set to null by Dispose.
    /// </summary>
    private ScpTransfer transfer;

    /// <summary>
    /// Target of the WriteBase relays; while it is null those relays do nothing. It is set by the
    /// constructor and can be replaced at any time through SetEventSink.
    /// </summary>
    private EventSink eventSink;

    /// <summary>
    /// Chains through the one-argument constructor with a null sink, ending in the three-argument
    /// constructor with a null owner as well.
    /// </summary>
    public SshClientFacade() : this((EventSink)null)
    {
    }

    public SshClientFacade(EventSink sink) : this(sink, (object)null)
    {
    }

    /// <summary>
    /// The setup calls below run in order against the new transfer, and each seeds a value that a
    /// facade setter can change later; for example SetKeyLength rewrites the local port set to 0
    /// here, and SetSessionWindowSize rewrites the 60 given to SetTimeoutSeconds.
    /// </summary>
    public SshClientFacade(EventSink sink, object owner)
    {
      eventSink = sink;
      try
      {
        // new SshClientFacade(sink) arrives here with owner == null, so both constructor arguments
        // are this; new SshClientFacade(sink, x) passes x as the second argument instead.
        transfer = new ScpTransfer(this, owner == null ? this : owner);
        transfer.ApplyConfig("0600");
        // Empty strings seed the local file, encoding, remote path, host, password and user name;
        // the facade setters bound to those transfer members replace them later.
        transfer.SetLocalFile("");
        transfer.SetLocalPort(0);
        transfer.SetOverwrite(false);
        transfer.SetEncoding("");
        transfer.SetRemotePath("");
        // 2 is the code SetAuthMethodName stores for "PASSWORD", so a new facade starts with the
        // same auth type that SetAuthMethodName("password") would set.
        transfer.SetAuthType(2);
        // Comma-separated algorithm lists. GetSessionTimeout and GetSessionHost read the
        // compression and encryption lists back, and SetSessionHostName and SetSessionUser replace
        // them.
        transfer.SetCompressionAlgorithms("none,zlib");
        // The encryption list names SSH ciphers in the order given, from the AES counter modes
        // through to the AES-GCM and ChaCha20-Poly1305 names at the end.
        transfer.ParseEncryptionAlgorithms("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com,chacha20-poly1305@openssh.com");
        transfer.SetHost("");
        transfer.SetPassword("");
        ((SshSessionBase)transfer).SetPort(22);
        transfer.SetUserName("");
        transfer.SetTimeoutSeconds(60);
      }
      catch (PgpException)
      {
      }
    }

    public void Dispose()
    {
      // The null check and the reset to null make a second Dispose call do nothing, instead of
      // disposing the transfer twice.
      if (transfer != null)
      {
        transfer.Dispose();
        transfer = null;
      }
    }

    /// <summary>
    /// The relays read the field at each call, so a new sink, or null to silence them, applies to
    /// every event raised after this returns.
    /// </summary>
    public void SetEventSink(EventSink sink)
    {
      eventSink = sink;
    }

    /// <summary>
    /// Returned without the PgpException-to-CryptoException wrapping that the setters use; getters
    /// here that have no try block let exceptions pass through unchanged.
    /// </summary>
    public bool IsConnected()
    {
      return transfer.IsConnected();
    }

    /// <summary>
    /// Passes value straight to ConnectInternal. Like the other wrapped members, it catches only
    /// PgpException and rethrows it as a CryptoException built from that exception, so callers need
    /// to catch CryptoException; other exception types escape unchanged.
    /// </summary>
    public void SetSessionFlag(bool value)
    {
      try
      {
        transfer.ConnectInternal(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads transfer.GetDelay(); SetSessionText below writes through ApplyConfig, the first call
    /// the constructor makes.
    /// </summary>
    public string GetSessionText()
    {
      return transfer.GetDelay();
    }

    public void SetSessionText(string value)
    {
      try
      {
        transfer.ApplyConfig(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Passes a null FirewallSettings, dropping the proxy settings, while ResetSessionStateWithData
    /// installs a freshly constructed one. The proxy accessors below call GetProxySettings() on
    /// every call, so they act on whichever FirewallSettings was set last.
    /// </summary>
    public void ResetSessionState()
    {
      try
      {
        transfer.SetProxySettings((FirewallSettings)null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Installs a new FirewallSettings built with its parameterless constructor, so the proxy
    /// getters then read that object's initial values until the setters change them.
    /// </summary>
    public void ResetSessionStateWithData()
    {
      try
      {
        transfer.SetProxySettings(new FirewallSettings());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// GetSessionFlag and SetChannelFlag form one pair over the auto-detect value of the current
    /// FirewallSettings.
    /// </summary>
    public bool GetSessionFlag()
    {
      return transfer.GetProxySettings().IsAutoDetect();
    }

    /// <summary>
    /// Writes the auto-detect value that GetSessionFlag reads.
    /// </summary>
    public void SetChannelFlag(bool value)
    {
      try
      {
        transfer.GetProxySettings().SetAutoDetect(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Raw firewall type code; GetProxyTypeName translates the same value into a name.
    /// </summary>
    public int GetProxyTypeCode()
    {
      return transfer.GetProxySettings().GetFirewallType();
    }

    /// <summary>
    /// Only 0, 1, 2, 3 and 10 have names. Codes 4 through 9, and any other value such as 5, reach
    /// the default branch and end as a CryptoException.
    /// </summary>
    public string GetProxyTypeName()
    {
      try
      {
        int code = GetProxyTypeCode();
        switch (code)
        {
          case 0:
          {
            return "NONE";
          }

          case 1:
          {
            return "TUNNEL";
          }

          case 2:
          {
            return "SOCKS4";
          }

          case 3:
          {
            return "SOCKS5";
          }

          case 10:
          {
            return "SOCKS4A";
          }

          default:
          {
            // Thrown inside the try, so the catch below turns it into a CryptoException; with code
            // 5 the inner message reads The Enum value '5' is invalid.
            throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Stores the integer as given, with no table check in this method, so a code such as 7 is
    /// handed to SetFirewallType here and GetProxyTypeName would then reject it.
    /// </summary>
    public void SetProxyTypeCode(int code)
    {
      try
      {
        transfer.GetProxySettings().SetFirewallType(code);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Inverse of GetProxyTypeName. The input is upper-cased before matching, so "socks4a" and
    /// "Socks4A" both map to code 10, which SetProxyTypeCode then stores.
    /// </summary>
    public void SetProxyTypeName(string value)
    {
      try
      {
        // Checked first because value.ToUpper() on null would throw NullReferenceException, which
        // the PgpException catch would not convert.
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }

        switch (value.ToUpper())
        {
          case "NONE":
          {
            this.SetProxyTypeCode(0);
            break;
          }

          case "TUNNEL":
          {
            this.SetProxyTypeCode(1);
            break;
          }

          case "SOCKS4":
          {
            this.SetProxyTypeCode(2);
            break;
          }

          case "SOCKS5":
          {
            this.SetProxyTypeCode(3);
            break;
          }

          case "SOCKS4A":
          {
            this.SetProxyTypeCode(10);
            break;
          }

          default:
          {
            // Unknown names such as "HTTP" fail here and leave the current firewall type
            // unchanged, because SetProxyTypeCode is called only on a match.
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Each call reads from the FirewallSettings that GetProxySettings() returns at that moment.
    /// </summary>
    public string GetProxyHost()
    {
      return transfer.GetProxySettings().GetHost();
    }

    public void SetProxyHost(string value)
    {
      try
      {
        transfer.GetProxySettings().SetHost(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads the FirewallSettings password member, the same member that SetProxyUser writes through
    /// SetPassword.
    /// </summary>
    public string GetProxyUser()
    {
      return transfer.GetProxySettings().GetPassword();
    }

    public void SetProxyUser(string value)
    {
      try
      {
        transfer.GetProxySettings().SetPassword(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public int GetProxyPort()
    {
      return transfer.GetProxySettings().GetPort();
    }

    /// <summary>
    /// Passes the int to the FirewallSettings SetPort, with no range check in this method.
    /// </summary>
    public void SetProxyPort(int value)
    {
      try
      {
        transfer.GetProxySettings().SetPort(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads the FirewallSettings user member, which SetProxyPassword writes through SetUser.
    /// </summary>
    public string GetProxyPassword()
    {
      return transfer.GetProxySettings().GetUser();
    }

    public void SetProxyPassword(string value)
    {
      try
      {
        transfer.GetProxySettings().SetUser(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// This group pairs facade names with differently named transfer members: GetCompressionOption
    /// reads GetLastError, while SetCompressionOption writes SetLocalFile, which the constructor
    /// seeds with the empty string.
    /// </summary>
    public string GetCompressionOption()
    {
      return transfer.GetLastError();
    }

    public void SetCompressionOption(string value)
    {
      try
      {
        transfer.SetLocalFile(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads and writes the transfer's local host through GetLocalHost and SetLocalHost; the
    /// constructor does not set this one.
    /// </summary>
    public string GetCipherList()
    {
      return transfer.GetLocalHost();
    }

    public void SetCipherList(string value)
    {
      try
      {
        transfer.SetLocalHost(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Backed by the transfer's local port, which the constructor sets to 0.
    /// </summary>
    public int GetKeyLength()
    {
      return transfer.GetLocalPort();
    }

    public void SetKeyLength(int value)
    {
      try
      {
        transfer.SetLocalPort(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetActiveThread; SetKeyEnabled writes SetOverwrite, which the constructor sets to
    /// false.
    /// </summary>
    public bool IsKeyEnabled()
    {
      return transfer.GetActiveThread();
    }

    public void SetKeyEnabled(bool value)
    {
      try
      {
        transfer.SetOverwrite(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls GetDataStream on transfer without a cast and returns its result as a string. The key
    /// accessors further down cast to SshClient2 first and get a certificate object from the
    /// GetDataStream bound that way.
    /// </summary>
    public string GetHostKeyList()
    {
      return transfer.GetDataStream();
    }

    /// <summary>
    /// Writes SetEncoding, which the constructor seeds with the empty string.
    /// </summary>
    public void SetHostKeyList(string value)
    {
      try
      {
        transfer.SetEncoding(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads the string-valued IsLegacyPlatformSecurity; SetHostKeyAlgorithms writes SetRemotePath.
    /// </summary>
    public string GetHostKeyAlgorithms()
    {
      return transfer.IsLegacyPlatformSecurity();
    }

    public void SetHostKeyAlgorithms(string value)
    {
      try
      {
        transfer.SetRemotePath(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Passes a typed null through the SshClient2 view of transfer. The cast on null selects the
    /// SetHostKey that takes a CertificateManager2, whereas the setters below pass instances
    /// through transfer directly.
    /// </summary>
    public void ClearAuthKey()
    {
      try
      {
        ((SshClient2)transfer).SetHostKey((CertificateManager2)null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Installs a CertificateManager2 built with its parameterless constructor, unlike
    /// ClearAuthKey, which passes null.
    /// </summary>
    public void SetEmptyAuthKey()
    {
      try
      {
        transfer.SetHostKey(new CertificateManager2());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthKeyText(string value)
    {
      try
      {
        transfer.SetHostKey(new CertificateManager2(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The array is cloned first, so the CertificateManager2 never receives the caller's own array;
    /// a null array is passed on as null.
    /// </summary>
    public void SetAuthKeyBytes(byte[] data)
    {
      try
      {
        transfer.SetHostKey(new CertificateManager2(data != null ? (byte[])data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Four-argument form, with store and subject as strings. The other FromParts variants differ
    /// only in adding extra, or in taking store or the last argument as a byte array, which they
    /// clone first.
    /// </summary>
    public void SetAuthKeyFromParts(int storeType, string store, string password, string subject)
    {
      try
      {
        transfer.SetHostKey(new CertificateManager2(storeType, store, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthKeyFromFiveParts(int storeType, string store, string password, string subject, string extra)
    {
      try
      {
        transfer.SetHostKey(new CertificateManager2(storeType, store, password, subject, extra));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthKeyFromBytes(int storeType, string store, string password, byte[] data)
    {
      try
      {
        transfer.SetHostKey(new CertificateManager2(storeType, store, password, data != null ? (byte[])data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Same as SetAuthKeyFromParts, except that store arrives as bytes and is cloned before
    /// construction.
    /// </summary>
    public void SetAuthKeyFromBytesFirst(int storeType, byte[] store, string password, string subject)
    {
      try
      {
        transfer.SetHostKey(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthKeyFromBytesAll(int storeType, byte[] store, string password, string subject, string extra)
    {
      try
      {
        transfer.SetHostKey(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject, extra));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Both byte arrays are cloned independently, and either may be null.
    /// </summary>
    public void SetAuthKeyFromTwoBlobs(int storeType, byte[] store, string password, byte[] data)
    {
      try
      {
        transfer.SetHostKey(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, data != null ? (byte[])data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The key accessors from here to GetKeyStorageSource cast transfer to SshClient2, call
    /// GetDataStream() afresh on each call, then read or write one member of the returned
    /// certificate object; this one, for instance, returns its GetNotAfter value.
    /// </summary>
    public string GetKeyText()
    {
      return ((SshClient2)transfer).GetDataStream().GetNotAfter();
    }

    public byte[] GetKeyBytes()
    {
      return ((SshClient2)transfer).GetDataStream().GetPublicBytes();
    }

    /// <summary>
    /// Clones data, as the AuthKey setters do, before handing it to SetKeyData.
    /// </summary>
    public void SetKeyBytes(byte[] data)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetKeyData(data != null ? (byte[])data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Passes the result of StringHelper.CopyRange for the given offset and length instead of data
    /// itself; no bounds are checked in this method.
    /// </summary>
    public void SetKeyBytesSegment(byte[] data, int offset, int length)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetKeyData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Converts value with StringHelper.GetBytes and stores the bytes through SetKeyData, the same
    /// member SetKeyBytes uses.
    /// </summary>
    public void SetKeyFromText(string value)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetKeyData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetKeyFormat()
    {
      return ((SshClient2)transfer).GetDataStream().GetNotBefore();
    }

    public string GetKeyComment()
    {
      return ((SshClient2)transfer).GetDataStream().GetExtKeyUsage();
    }

    public void SetKeyComment(string value)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetExtKeyUsage(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetKeyFingerprint()
    {
      return ((SshClient2)transfer).GetDataStream().GetMd5Fingerprint();
    }

    public string GetKeyAlgorithm()
    {
      return ((SshClient2)transfer).GetDataStream().GetCommonName();
    }

    /// <summary>
    /// Reads GetPrivateKeyExport; the getters after IsKeyPublic read GetPrivateKeyInfo and
    /// GetPrivateKeyExportXml of the same object.
    /// </summary>
    public string GetKeyPath()
    {
      return ((SshClient2)transfer).GetDataStream().GetPrivateKeyExport();
    }

    public bool IsKeyPublic()
    {
      return ((SshClient2)transfer).GetDataStream().HasPrivateKey();
    }

    public string GetKeyPassword()
    {
      return ((SshClient2)transfer).GetDataStream().GetPrivateKeyInfo();
    }

    public string GetKeyPassphrase()
    {
      return ((SshClient2)transfer).GetDataStream().GetPrivateKeyExportXml();
    }

    public string GetKeyIdentifier()
    {
      return ((SshClient2)transfer).GetDataStream().GetKeyAlgorithmName();
    }

    /// <summary>
    /// Writes through SetStorePasswordIfOpen, while GetKeyIdentifier reads GetKeyAlgorithmName.
    /// </summary>
    public void SetKeyIdentifier(string value)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public int GetKeyKind()
    {
      return ((SshClient2)transfer).GetDataStream().GetVersion();
    }

    public string GetKeyHash()
    {
      return ((SshClient2)transfer).GetDataStream().GetSerialNumber();
    }

    public string GetKeyDigest()
    {
      return ((SshClient2)transfer).GetDataStream().GetSignature();
    }

    public byte[] GetKeyBlob()
    {
      return ((SshClient2)transfer).GetDataStream().GetCertData();
    }

    /// <summary>
    /// The KeyBlob setters write SetCertData, which GetKeyBlob reads back through GetCertData; the
    /// KeyBytes setters write SetKeyData instead.
    /// </summary>
    public void SetKeyBlob(byte[] data)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetCertData(data != null ? (byte[])data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetKeyBlobSegment(byte[] data, int offset, int length)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetCertData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetKeyBlobText(string value)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetCertData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Backed by the certificate object's store password.
    /// </summary>
    public string GetKeyEncoding()
    {
      return ((SshClient2)transfer).GetDataStream().GetStorePassword();
    }

    public void SetKeyEncoding(string value)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetStorePassword(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public int GetKeyStorageCode()
    {
      return ((SshClient2)transfer).GetDataStream().GetStoreType();
    }

    /// <summary>
    /// Names exist for codes 0 through 22 and for 99, which maps to AUTO; a code such as 23 or 50
    /// reaches the default branch and surfaces as a CryptoException.
    /// </summary>
    public string GetKeyStorageName()
    {
      try
      {
        int code = this.GetKeyStorageCode();
        switch (code)
        {
          case 0:
          {
            return "USER";
          }

          case 1:
          {
            return "MACHINE";
          }

          case 2:
          {
            return "PFXFILE";
          }

          case 3:
          {
            return "PFXBLOB";
          }

          case 4:
          {
            return "JKSFILE";
          }

          case 5:
          {
            return "JKSBLOB";
          }

          case 6:
          {
            return "PEMKEY_FILE";
          }

          case 7:
          {
            return "PEMKEY_BLOB";
          }

          case 8:
          {
            return "PUBLIC_KEY_FILE";
          }

          case 9:
          {
            return "PUBLIC_KEY_BLOB";
          }

          case 10:
          {
            return "SSHPUBLIC_KEY_BLOB";
          }

          case 11:
          {
            return "P7BFILE";
          }

          case 12:
          {
            return "P7BBLOB";
          }

          case 13:
          {
            return "SSHPUBLIC_KEY_FILE";
          }

          case 14:
          {
            return "PPKFILE";
          }

          case 15:
          {
            return "PPKBLOB";
          }

          case 16:
          {
            return "XMLFILE";
          }

          case 17:
          {
            return "XMLBLOB";
          }

          case 18:
          {
            return "JWKFILE";
          }

          case 19:
          {
            return "JWKBLOB";
          }

          case 20:
          {
            return "SECURITY_KEY";
          }

          case 21:
          {
            return "BCFKSFILE";
          }

          case 22:
          {
            return "BCFKSBLOB";
          }

          case 99:
          {
            return "AUTO";
          }

          default:
          {
            throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Takes the raw code without checking it against the GetKeyStorageName table, so
    /// SetKeyStorageName is the checked way in.
    /// </summary>
    public void SetKeyStorageCode(int code)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetStoreType(code);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Upper-cases value and maps it back to a code, so "pemkey_file" stores 6 and "auto" stores
    /// 99. This table is the exact inverse of GetKeyStorageName, and the AuthStorage pair repeats
    /// both tables, so a change to a code has to be made in all four places.
    /// </summary>
    public void SetKeyStorageName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }

        switch (value.ToUpper())
        {
          case "USER":
          {
            SetKeyStorageCode(0);
            break;
          }

          case "MACHINE":
          {
            SetKeyStorageCode(1);
            break;
          }

          case "PFXFILE":
          {
            SetKeyStorageCode(2);
            break;
          }

          case "PFXBLOB":
          {
            SetKeyStorageCode(3);
            break;
          }

          case "JKSFILE":
          {
            SetKeyStorageCode(4);
            break;
          }

          case "JKSBLOB":
          {
            SetKeyStorageCode(5);
            break;
          }

          case "PEMKEY_FILE":
          {
            SetKeyStorageCode(6);
            break;
          }

          case "PEMKEY_BLOB":
          {
            SetKeyStorageCode(7);
            break;
          }

          case "PUBLIC_KEY_FILE":
          {
            SetKeyStorageCode(8);
            break;
          }

          case "PUBLIC_KEY_BLOB":
          {
            SetKeyStorageCode(9);
            break;
          }

          case "SSHPUBLIC_KEY_BLOB":
          {
            SetKeyStorageCode(10);
            break;
          }

          case "P7BFILE":
          {
            SetKeyStorageCode(11);
            break;
          }

          case "P7BBLOB":
          {
            SetKeyStorageCode(12);
            break;
          }

          case "SSHPUBLIC_KEY_FILE":
          {
            SetKeyStorageCode(13);
            break;
          }

          case "PPKFILE":
          {
            SetKeyStorageCode(14);
            break;
          }

          case "PPKBLOB":
          {
            SetKeyStorageCode(15);
            break;
          }

          case "XMLFILE":
          {
            SetKeyStorageCode(16);
            break;
          }

          case "XMLBLOB":
          {
            SetKeyStorageCode(17);
            break;
          }

          case "JWKFILE":
          {
            SetKeyStorageCode(18);
            break;
          }

          case "JWKBLOB":
          {
            SetKeyStorageCode(19);
            break;
          }

          case "SECURITY_KEY":
          {
            SetKeyStorageCode(20);
            break;
          }

          case "BCFKSFILE":
          {
            SetKeyStorageCode(21);
            break;
          }

          case "BCFKSBLOB":
          {
            SetKeyStorageCode(22);
            break;
          }

          case "AUTO":
          {
            SetKeyStorageCode(99);
            break;
          }

          default:
          {
            // Reached for unknown names; SetKeyStorageCode is then not called, so the stored store
            // type stays as it was.
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetSubjectNameText; SetKeyStorageLabel writes SetKeyAlias.
    /// </summary>
    public string GetKeyStorageLabel()
    {
      return ((SshClient2)transfer).GetDataStream().GetSubjectNameText();
    }

    public void SetKeyStorageLabel(string value)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetKeyAlias(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The next getters have no setters here; they read subject and issuer members of the same
    /// certificate object.
    /// </summary>
    public string GetKeyStorageOwner()
    {
      return ((SshClient2)transfer).GetDataStream().GetSubjectAltNames();
    }

    public string GetKeyStorageUser()
    {
      return ((SshClient2)transfer).GetDataStream().GetSubjectKeyHash();
    }

    public string GetKeyStorageHost()
    {
      return ((SshClient2)transfer).GetDataStream().GetSubjectText();
    }

    public string GetKeyStorageTarget()
    {
      return ((SshClient2)transfer).GetDataStream().GetIssuerHash();
    }

    public string GetKeyStorageScope()
    {
      return ((SshClient2)transfer).GetDataStream().GetKeyUsageName();
    }

    /// <summary>
    /// Writes the key-usage name through SetKeyUsageName; GetKeyStorageScope reads it back through
    /// GetKeyUsageName.
    /// </summary>
    public void SetKeyStorageScope(string value)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetKeyUsageName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads the integer GetKeyUsageFlags value that SetKeyStorageLevel writes.
    /// </summary>
    public int GetKeyStorageLevel()
    {
      return ((SshClient2)transfer).GetDataStream().GetKeyUsageFlags();
    }

    public void SetKeyStorageLevel(int value)
    {
      try
      {
        ((SshClient2)transfer).GetDataStream().SetKeyUsageFlags(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetKeyStorageSource()
    {
      return ((SshClient2)transfer).GetDataStream().GetSignatureAlgorithm();
    }

    public int GetAuthMethodCode()
    {
      return ((SshClient2)transfer).GetAbsoluteTimeout();
    }

    /// <summary>
    /// Names exist for codes 0 through 6 only; for example 4 gives KEYBOARD_INTERACTIVE, and 7 ends
    /// in a CryptoException.
    /// </summary>
    public string GetAuthMethodName()
    {
      try
      {
        int code = this.GetAuthMethodCode();
        switch (code)
        {
          case 0:
          {
            return "NONE";
          }

          case 1:
          {
            return "MULTI_FACTOR";
          }

          case 2:
          {
            return "PASSWORD";
          }

          case 3:
          {
            return "PUBLIC_KEY";
          }

          case 4:
          {
            return "KEYBOARD_INTERACTIVE";
          }

          case 5:
          {
            return "GSSAPIWITH_MIC";
          }

          case 6:
          {
            return "CUSTOM";
          }

          default:
          {
            throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// SetAuthType is the member the constructor seeds with 2.
    /// </summary>
    public void SetAuthMethodCode(int code)
    {
      try
      {
        transfer.SetAuthType(code);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Upper-cased before matching, so "public_key" stores 3 through SetAuthMethodCode; null and
    /// unknown names throw before any code is stored.
    /// </summary>
    public void SetAuthMethodName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }

        switch (value.ToUpper())
        {
          case "NONE":
          {
            SetAuthMethodCode(0);
            break;
          }

          case "MULTI_FACTOR":
          {
            SetAuthMethodCode(1);
            break;
          }

          case "PASSWORD":
          {
            SetAuthMethodCode(2);
            break;
          }

          case "PUBLIC_KEY":
          {
            SetAuthMethodCode(3);
            break;
          }

          case "KEYBOARD_INTERACTIVE":
          {
            SetAuthMethodCode(4);
            break;
          }

          case "GSSAPIWITH_MIC":
          {
            SetAuthMethodCode(5);
            break;
          }

          case "CUSTOM":
          {
            SetAuthMethodCode(6);
            break;
          }

          default:
          {
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The methods named AuthData set the client's own certificate through SetClientCertificate.
    /// This is a separate object from the host key that the methods named AuthKey set.
    /// </summary>
    public void ClearAuthData()
    {
      try
      {
        // A typed null, as in ClearAuthKey, which selects the SetClientCertificate that takes a
        // CertificateManager2.
        transfer.SetClientCertificate((CertificateManager2)null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetEmptyAuthData()
    {
      try
      {
        transfer.SetClientCertificate(new CertificateManager2());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthDataText(string value)
    {
      try
      {
        transfer.SetClientCertificate(new CertificateManager2(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthDataBytes(byte[] data)
    {
      try
      {
        // Cloned so the certificate object never receives the caller's array; null stays null.
        transfer.SetClientCertificate(new CertificateManager2(data != null ? (byte[])data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// storeType uses the same codes as GetAuthStorageName; the store, password and subject strings
    /// are passed on unchanged.
    /// </summary>
    public void SetAuthDataFromParts(int storeType, string store, string password, string subject)
    {
      try
      {
        transfer.SetClientCertificate(new CertificateManager2(storeType, store, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthDataFromFiveParts(int storeType, string store, string password, string subject, string extra)
    {
      try
      {
        transfer.SetClientCertificate(new CertificateManager2(storeType, store, password, subject, extra));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthDataFromBytes(int storeType, string store, string password, byte[] data)
    {
      try
      {
        transfer.SetClientCertificate(new CertificateManager2(storeType, store, password, data != null ? (byte[])data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthDataFromBytesFirst(int storeType, byte[] store, string password, string subject)
    {
      try
      {
        transfer.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthDataFromBytesAll(int storeType, byte[] store, string password, string subject, string extra)
    {
      try
      {
        transfer.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, subject, extra));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthDataFromTwoBlobs(int storeType, byte[] store, string password, byte[] data)
    {
      try
      {
        // Clones store and data separately; each may be null regardless of the other.
        transfer.SetClientCertificate(new CertificateManager2(storeType, store != null ? (byte[])store.Clone() : null, password, data != null ? (byte[])data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// All the AuthData and AuthStorage accessors below work on the certificate that
    /// SetClientCertificate installed, and they read it through GetSshClientCertificate.
    /// </summary>
    public string GetAuthDataText()
    {
      return transfer.GetSshClientCertificate().GetNotAfter();
    }

    /// <summary>
    /// Returns the byte array that GetPublicBytes gives, with no clone on the way out, unlike the
    /// setters that clone their input.
    /// </summary>
    public byte[] GetAuthDataBytes()
    {
      return transfer.GetSshClientCertificate().GetPublicBytes();
    }

    public void SetAuthDataBlob(byte[] data)
    {
      try
      {
        // Same clone-before-store rule as SetKeyBytes, but applied to the client certificate from
        // GetSshClientCertificate.
        transfer.GetSshClientCertificate().SetKeyData(data != null ? (byte[])data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthDataSegment(byte[] data, int offset, int length)
    {
      try
      {
        // Like SetKeyBytesSegment, takes the result of StringHelper.CopyRange; offset and length
        // are not checked here.
        transfer.GetSshClientCertificate().SetKeyData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthDataFromText(string value)
    {
      try
      {
        // StringHelper.GetBytes converts the text, and the result goes to SetKeyData, like the
        // array passed to SetAuthDataBlob.
        transfer.GetSshClientCertificate().SetKeyData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetAuthDataFormat()
    {
      return transfer.GetSshClientCertificate().GetNotBefore();
    }

    public string GetAuthDataComment()
    {
      return transfer.GetSshClientCertificate().GetExtKeyUsage();
    }

    public void SetAuthDataComment(string value)
    {
      try
      {
        transfer.GetSshClientCertificate().SetExtKeyUsage(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetAuthDataFingerprint()
    {
      return transfer.GetSshClientCertificate().GetMd5Fingerprint();
    }

    public string GetAuthDataAlgorithm()
    {
      return transfer.GetSshClientCertificate().GetCommonName();
    }

    public string GetAuthDataPath()
    {
      return transfer.GetSshClientCertificate().GetPrivateKeyExport();
    }

    public bool IsAuthDataPublic()
    {
      return transfer.GetSshClientCertificate().HasPrivateKey();
    }

    public string GetAuthDataPassword()
    {
      return transfer.GetSshClientCertificate().GetPrivateKeyInfo();
    }

    public string GetAuthDataPassphrase()
    {
      return transfer.GetSshClientCertificate().GetPrivateKeyExportXml();
    }

    public string GetAuthDataIdentifier()
    {
      return transfer.GetSshClientCertificate().GetKeyAlgorithmName();
    }

    public void SetAuthDataIdentifier(string value)
    {
      try
      {
        // Writes through SetStorePasswordIfOpen; GetAuthDataIdentifier reads GetKeyAlgorithmName.
        transfer.GetSshClientCertificate().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public int GetAuthDataKind()
    {
      return transfer.GetSshClientCertificate().GetVersion();
    }

    public string GetAuthDataHash()
    {
      return transfer.GetSshClientCertificate().GetSerialNumber();
    }

    public string GetAuthDataDigest()
    {
      return transfer.GetSshClientCertificate().GetSignature();
    }

    public byte[] GetAuthDataBlob()
    {
      return transfer.GetSshClientCertificate().GetCertData();
    }

    public void SetAuthDataBlobBytes(byte[] data)
    {
      try
      {
        // SetCertData, read back by GetAuthDataBlob, is separate from the SetKeyData member that
        // SetAuthDataBlob uses.
        transfer.GetSshClientCertificate().SetCertData(data != null ? (byte[])data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthDataBlobSegment(byte[] data, int offset, int length)
    {
      try
      {
        transfer.GetSshClientCertificate().SetCertData(StringHelper.CopyRange(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void SetAuthDataBlobText(string value)
    {
      try
      {
        transfer.GetSshClientCertificate().SetCertData(StringHelper.GetBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Backed by the client certificate's store password, read through GetStorePassword and written
    /// through SetStorePassword.
    /// </summary>
    public string GetAuthDataEncoding()
    {
      return transfer.GetSshClientCertificate().GetStorePassword();
    }

    public void SetAuthDataEncoding(string value)
    {
      try
      {
        transfer.GetSshClientCertificate().SetStorePassword(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public int GetAuthStorageCode()
    {
      return transfer.GetSshClientCertificate().GetStoreType();
    }

    /// <summary>
    /// Same table as GetKeyStorageName, 0 to 22 plus 99 for AUTO, so 9 gives PUBLIC_KEY_BLOB and 30
    /// ends in a CryptoException.
    /// </summary>
    public string GetAuthStorageName()
    {
      try
      {
        int code = this.GetAuthStorageCode();
        switch (code)
        {
          case 0:
          {
            return "USER";
          }

          case 1:
          {
            return "MACHINE";
          }

          case 2:
          {
            return "PFXFILE";
          }

          case 3:
          {
            return "PFXBLOB";
          }

          case 4:
          {
            return "JKSFILE";
          }

          case 5:
          {
            return "JKSBLOB";
          }

          case 6:
          {
            return "PEMKEY_FILE";
          }

          case 7:
          {
            return "PEMKEY_BLOB";
          }

          case 8:
          {
            return "PUBLIC_KEY_FILE";
          }

          case 9:
          {
            return "PUBLIC_KEY_BLOB";
          }

          case 10:
          {
            return "SSHPUBLIC_KEY_BLOB";
          }

          case 11:
          {
            return "P7BFILE";
          }

          case 12:
          {
            return "P7BBLOB";
          }

          case 13:
          {
            return "SSHPUBLIC_KEY_FILE";
          }

          case 14:
          {
            return "PPKFILE";
          }

          case 15:
          {
            return "PPKBLOB";
          }

          case 16:
          {
            return "XMLFILE";
          }

          case 17:
          {
            return "XMLBLOB";
          }

          case 18:
          {
            return "JWKFILE";
          }

          case 19:
          {
            return "JWKBLOB";
          }

          case 20:
          {
            return "SECURITY_KEY";
          }

          case 21:
          {
            return "BCFKSFILE";
          }

          case 22:
          {
            return "BCFKSBLOB";
          }

          case 99:
          {
            return "AUTO";
          }

          default:
          {
            throw new PgpException("The Enum value '" + code.ToString() + "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Like SetKeyStorageCode, forwards the raw code unchecked, here to the client certificate's
    /// SetStoreType.
    /// </summary>
    public void SetAuthStorageCode(int code)
    {
      try
      {
        transfer.GetSshClientCertificate().SetStoreType(code);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Inverse of GetAuthStorageName, with upper-casing first; for example "jwkblob" stores 19,
    /// while null and unknown names throw before anything is stored.
    /// </summary>
    public void SetAuthStorageName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }

        switch (value.ToUpper())
        {
          case "USER":
          {
            this.SetAuthStorageCode(0);
            break;
          }

          case "MACHINE":
          {
            this.SetAuthStorageCode(1);
            break;
          }

          case "PFXFILE":
          {
            this.SetAuthStorageCode(2);
            break;
          }

          case "PFXBLOB":
          {
            this.SetAuthStorageCode(3);
            break;
          }

          case "JKSFILE":
          {
            this.SetAuthStorageCode(4);
            break;
          }

          case "JKSBLOB":
          {
            this.SetAuthStorageCode(5);
            break;
          }

          case "PEMKEY_FILE":
          {
            this.SetAuthStorageCode(6);
            break;
          }

          case "PEMKEY_BLOB":
          {
            this.SetAuthStorageCode(7);
            break;
          }

          case "PUBLIC_KEY_FILE":
          {
            this.SetAuthStorageCode(8);
            break;
          }

          case "PUBLIC_KEY_BLOB":
          {
            this.SetAuthStorageCode(9);
            break;
          }

          case "SSHPUBLIC_KEY_BLOB":
          {
            this.SetAuthStorageCode(10);
            break;
          }

          case "P7BFILE":
          {
            this.SetAuthStorageCode(11);
            break;
          }

          case "P7BBLOB":
          {
            this.SetAuthStorageCode(12);
            break;
          }

          case "SSHPUBLIC_KEY_FILE":
          {
            this.SetAuthStorageCode(13);
            break;
          }

          case "PPKFILE":
          {
            this.SetAuthStorageCode(14);
            break;
          }

          case "PPKBLOB":
          {
            this.SetAuthStorageCode(15);
            break;
          }

          case "XMLFILE":
          {
            this.SetAuthStorageCode(16);
            break;
          }

          case "XMLBLOB":
          {
            this.SetAuthStorageCode(17);
            break;
          }

          case "JWKFILE":
          {
            this.SetAuthStorageCode(18);
            break;
          }

          case "JWKBLOB":
          {
            this.SetAuthStorageCode(19);
            break;
          }

          case "SECURITY_KEY":
          {
            this.SetAuthStorageCode(20);
            break;
          }

          case "BCFKSFILE":
          {
            this.SetAuthStorageCode(21);
            break;
          }

          case "BCFKSBLOB":
          {
            this.SetAuthStorageCode(22);
            break;
          }

          case "AUTO":
          {
            this.SetAuthStorageCode(99);
            break;
          }

          default:
          {
            throw new PgpException("The Enum string value '" + value + "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetSubjectNameText, while SetAuthStorageLabel writes SetKeyAlias.
    /// </summary>
    public string GetAuthStorageLabel()
    {
      return transfer.GetSshClientCertificate().GetSubjectNameText();
    }

    public void SetAuthStorageLabel(string value)
    {
      try
      {
        transfer.GetSshClientCertificate().SetKeyAlias(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Read-only: this getter and the three after it each return one subject or issuer member of
    /// the client certificate, with no matching setter here.
    /// </summary>
    public string GetAuthStorageOwner()
    {
      return transfer.GetSshClientCertificate().GetSubjectAltNames();
    }

    public string GetAuthStorageUser()
    {
      return transfer.GetSshClientCertificate().GetSubjectKeyHash();
    }

    public string GetAuthStorageHost()
    {
      return transfer.GetSshClientCertificate().GetSubjectText();
    }

    public string GetAuthStorageTarget()
    {
      return transfer.GetSshClientCertificate().GetIssuerHash();
    }

    public string GetAuthStorageScope()
    {
      return transfer.GetSshClientCertificate().GetKeyUsageName();
    }

    public void SetAuthStorageScope(string value)
    {
      try
      {
        transfer.GetSshClientCertificate().SetKeyUsageName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Integer form, read through GetKeyUsageFlags and written by SetAuthStorageLevel.
    /// </summary>
    public int GetAuthStorageLevel()
    {
      return transfer.GetSshClientCertificate().GetKeyUsageFlags();
    }

    public void SetAuthStorageLevel(int value)
    {
      try
      {
        transfer.GetSshClientCertificate().SetKeyUsageFlags(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public string GetAuthStorageSource()
    {
      return transfer.GetSshClientCertificate().GetSignatureAlgorithm();
    }

    /// <summary>
    /// The session accessors bind to transfer members under other names. This one returns the
    /// compression list seeded with "none,zlib", read through the SshSessionBase cast, and
    /// SetSessionHostName replaces it.
    /// </summary>
    public string GetSessionTimeout()
    {
      return ((SshSessionBase)transfer).GetCompressionAlgorithms();
    }

    public void SetSessionHostName(string value)
    {
      try
      {
        transfer.SetCompressionAlgorithms(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the encryption list seeded by the constructor; SetSessionUser replaces it through
    /// ParseEncryptionAlgorithms.
    /// </summary>
    public string GetSessionHost()
    {
      return ((SshSessionBase)transfer).GetEncryptionAlgorithms();
    }

    public void SetSessionUser(string value)
    {
      try
      {
        transfer.ParseEncryptionAlgorithms(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the transfer's host, which SetSessionPassword writes through SetHost.
    /// </summary>
    public string GetSessionUser()
    {
      return transfer.GetHost();
    }

    public void SetSessionPassword(string value)
    {
      try
      {
        transfer.SetHost(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetLocalPath through the SshClient2 cast; SetSessionLabel, next, writes the transfer's
    /// password through SetPassword.
    /// </summary>
    public string GetSessionPort()
    {
      return ((SshClient2)transfer).GetLocalPath();
    }

    public void SetSessionLabel(string value)
    {
      try
      {
        transfer.SetPassword(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the port that the constructor sets to 22 and that SetSessionPortNumber changes.
    /// </summary>
    public int GetSessionRetryCount()
    {
      return transfer.GetPort();
    }

    public void SetSessionPortNumber(int value)
    {
      try
      {
        ((SshSessionBase)transfer).SetPort(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Reads GetDelay through the SshClient2 view, whereas GetSessionText calls it on transfer
    /// directly; SetSessionTarget writes the user name.
    /// </summary>
    public string GetSessionTarget()
    {
      return ((SshClient2)transfer).GetDelay();
    }

    public void SetSessionTarget(string value)
    {
      try
      {
        transfer.SetUserName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Backed by the timeout value, which is 60 after construction.
    /// </summary>
    public int GetSessionWindowSize()
    {
      return transfer.GetTimeoutSeconds();
    }

    public void SetSessionWindowSize(int value)
    {
      try
      {
        transfer.SetTimeoutSeconds(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The cast binds to the ApplyConfig that SecurityProvider declares, and its string result is
    /// returned to the caller.
    /// </summary>
    public string GetSessionSignature(string value)
    {
      try
      {
        return ((SecurityProvider)transfer).ApplyConfig(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns DecodeStringToBytes(value); GetSessionSignatureText converts the other way, through
    /// EncodeBytesToString.
    /// </summary>
    public byte[] GetSessionKeyBytes(string value)
    {
      try
      {
        return transfer.DecodeStringToBytes(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls PauseBriefly on the transfer, wrapped in the same way as the setters.
    /// </summary>
    public void StartSession()
    {
      try
      {
        transfer.PauseBriefly();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void StopSession()
    {
      try
      {
        transfer.GetAbsoluteTimeout();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Converts bytes to text through EncodeBytesToString, the opposite direction of
    /// GetSessionKeyBytes.
    /// </summary>
    public string GetSessionSignatureText(byte[] data)
    {
      try
      {
        return transfer.EncodeBytesToString(data);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Passes data and value to DecodeText and returns its string; the next method passes the same
    /// pair to ReadFieldBytes for a byte result.
    /// </summary>
    public string GetSessionSignatureFor(byte[] data, string value)
    {
      try
      {
        return transfer.DecodeText(data, value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public byte[] GetSessionDecryptedBytes(byte[] data, string value)
    {
      try
      {
        return transfer.ReadFieldBytes(data, value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// OpenSessionChannel calls Interrupt on the transfer, and CloseSessionChannel calls Reset.
    /// </summary>
    public void OpenSessionChannel()
    {
      try
      {
        transfer.Interrupt();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void CloseSessionChannel()
    {
      try
      {
        transfer.Reset();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The cast to ByteStream2 requires stream to be that type or null; any other Stream throws
    /// InvalidCastException, which the PgpException catch does not convert.
    /// </summary>
    public void SetSessionStream(System.IO.Stream stream)
    {
      try
      {
        transfer.SetDownloadStream((ByteStream2)stream);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Returns the byte array from AppendField for data and the two strings; like the other
    /// wrappers, it converts only PgpException.
    /// </summary>
    public byte[] GetSessionEncryptedBytes(byte[] data, string first, string second)
    {
      try
      {
        return transfer.AppendField(data, first, second);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Same ByteStream2 requirement as SetSessionStream, this time for the stream set through
    /// SetUploadStream.
    /// </summary>
    public void SetSessionOutputStream(System.IO.Stream stream)
    {
      try
      {
        transfer.SetUploadStream((ByteStream2)stream);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Calls Disconnect2 on the transfer.
    /// </summary>
    public void FlushSession()
    {
      try
      {
        transfer.Disconnect2();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// Host and port are passed straight to ConnectTo without checks here; a PgpException from the
    /// connect surfaces as a CryptoException.
    /// </summary>
    public void ConnectSession(string host, int port)
    {
      try
      {
        transfer.ConnectTo(host, port);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    public void DisconnectSession()
    {
      try
      {
        transfer.GetGssapiMechanisms();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }

    /// <summary>
    /// The relays from here on implement the writer callbacks. Each forwards its arguments,
    /// unchanged and in the same order, to the matching EventSink member, and does nothing while
    /// eventSink is null. They are virtual, so a subclass can intercept an event before the sink
    /// sees it, or instead of it.
    /// </summary>
    public virtual void WriteBaseCodeD(int code, string description)
    {
      if (eventSink != null) {
        eventSink.StatusCode(code, description);
      }

    }

    public virtual void WriteBaseEntryD(string name, int code, string text)
    {
      if (eventSink != null) {
        eventSink.StatusNamedEvent(name, code, text);
      }

    }

    public virtual void WriteBaseValueD(int code, string description)
    {
      if (eventSink != null) {
        eventSink.StatusMessage(code, description);
      }

    }

    /// <summary>
    /// StatusQuad receives the code and three strings; WriteBaseRecordD below does the same with
    /// four strings through StatusFivefold.
    /// </summary>
    public virtual void WriteBaseTagD(int code, string first, string second, string third)
    {
      if (eventSink != null) {
        eventSink.StatusQuad(code, first, second, third);
      }

    }

    public virtual void WriteBaseRecordD(int code, string first, string second, string third, string fourth)
    {
      if (eventSink != null) {
        eventSink.StatusFivefold(code, first, second, third, fourth);
      }

    }

    public virtual void WriteBaseLabel(int code, string first, string second)
    {
      if (eventSink != null) {
        eventSink.StatusTriple(code, first, second);
      }

    }

    /// <summary>
    /// The sink receives the same array object the caller passed.
    /// </summary>
    public virtual void WriteBaseList(string[] names)
    {
      if (eventSink != null) {
        eventSink.StatusNames(names);
      }

    }

    /// <summary>
    /// Forwards three strings, the items array and the flag to StatusNameList in that order.
    /// </summary>
    public virtual void WriteBaseEntry(string first, string second, string third, string[] items, bool flag)
    {
      if (eventSink != null) {
        eventSink.StatusNameList(first, second, third, items, flag);
      }

    }

    /// <summary>
    /// StatusBlob receives data and flags as the same array objects; nothing is cloned on this
    /// path, unlike the key setters above.
    /// </summary>
    public virtual void WriteBaseSegment(byte[] data, string first, string second, string third, string fourth, string fifth, bool[] flags)
    {
      if (eventSink != null) {
        eventSink.StatusBlob(data, first, second, third, fourth, fifth, flags);
      }

    }

    public virtual void WriteBaseName(string message)
    {
      if (eventSink != null) {
        eventSink.StatusText(message);
      }

    }

    /// <summary>
    /// StatusListed gets the code, three strings and the items array.
    /// </summary>
    public virtual void WriteBaseListD(int code, string first, string second, string third, string[] items)
    {
      if (eventSink != null) {
        eventSink.StatusListed(code, first, second, third, items);
      }

    }

    /// <summary>
    /// The size is a long and the count an int; both are handed to StatusPayload unchanged, along
    /// with the code, the three strings and data.
    /// </summary>
    public virtual void WriteBaseBufferD(int code, string first, string second, string third, long size, int count, byte[] data)
    {
      if (eventSink != null) {
        eventSink.StatusPayload(code, first, second, third, size, count, data);
      }

    }
  }
}
