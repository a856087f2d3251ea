/*
 * Wraps one As3Sender, built in the constructor, and exposes its settings, message parts,
 * certificate slots, proxy profile, receipt and request headers as flat getter, setter and action
 * methods. Most setters and actions catch a PgpException from the sender and rethrow it as
 * CryptoException, while most getters call straight through with no try. The certificate slots
 * share one pattern: a Reset or Add method installs null or a new CertificateManager2 in a sender
 * slot, and the accessors after it read and change whatever object that slot's getter returns.
 * Callbacks sent back to this object through the forwarding methods at the end are relayed to an
 * optional IBundleSender sink. Dispose releases the sender, and after that any member that reaches
 * through it fails.
 */
namespace Ixvazo
{
  using System;

  /// <summary>
  /// Implements the reader and writer interfaces and IDisposable by delegating to the As3Sender
  /// held in sender. Apart from SetEventSink, Dispose and the event forwarders, every public method
  /// reaches through that field, so it must be set and not yet disposed.
  /// </summary>
  internal class SecureTransferClient2 : IMessageReader, IBaseWriter2, System.IDisposable
  {
    public const int DisabledState = 0;
    public const int EnabledState = 1;
    /// <summary>
    /// TypeUser (0) and TypeMachine (1) equal the codes that the store-type name switches below map
    /// to "USER" and "MACHINE". TypeThird and TypeFourth hold 2 and 3, which those switches name
    /// "PFXFILE" and "PFXBLOB".
    /// </summary>
    public const int TypeUser = 0;
    public const int TypeMachine = 1;
    public const int TypeThird = 2;
    public const int TypeFourth = 3;
    /// <summary>
    /// The wrapped engine. It is assigned once in the constructor and set to null by Dispose, after
    /// which every member that dereferences it throws NullReferenceException.
    /// </summary>
    private As3Sender sender;
    /// <summary>
    /// Optional receiver of the forwarded callbacks. When it is null, each forwarder at the end of
    /// the class drops its event. SetEventSink can replace it at any time.
    /// </summary>
    private IBundleSender eventSink;
    /// <summary>
    /// Parameterless form: no sink and a null owner, so the three-argument constructor hands this
    /// object to As3Sender in both of its arguments.
    /// </summary>
    public SecureTransferClient2() : this((IBundleSender) null) { }
    /// <summary>
    /// Chains to the three-argument constructor with owner set to null, which makes this object the
    /// sender's second argument as well.
    /// </summary>
    public SecureTransferClient2(IBundleSender sink) : this(sink, null) { }
    /// <summary>
    /// Stores the sink first, so any callback that As3Sender raises during construction can already
    /// be forwarded. It then builds the sender and seeds its defaults in a fixed order. When owner
    /// is null the sender's second argument is this object, so new SecureTransferClient2(sink) and
    /// new SecureTransferClient2(sink, other) differ only in that argument.
    /// </summary>
    public SecureTransferClient2(IBundleSender sink, object owner)
    {
      eventSink = sink;
      // All seeding steps share one try block. A PgpException from any step skips every later step
      // and is discarded, so construction does not fail with it, but the defaults after the
      // failing call are not applied.
      try
      {
        // This object is passed as the first argument, and it is the same object whose virtual
        // forwarding methods relay events to eventSink.
        sender = new As3Sender(this, owner == null ? this : owner);
        // Seeds the encoding setting with the string "1.0". SetHeaderValue later writes through
        // this same SetEncoding member.
        sender.SetEncoding("1.0");
        // The log directory starts as an empty string. GetText33 and SetText34 read and change it
        // later.
        sender.SetLogDirectory("");
        sender.SetLocalFile("");
        // Auto-connect starts switched on. GetBoolean2 and SetBoolean2 read and change the same
        // setting.
        sender.SetAutoConnect(true);
        sender.SetSignature("");
        sender.SetEncryptionKey("");
        // ParseInt is called with an empty string here. SetText53 later calls the same member with
        // a caller-supplied value.
        sender.ParseInt("");
        // SetRequestBytes receives a zero-length array here, not null. GetBytes5 and the SetBytes5
        // family work on the same setting.
        sender.SetRequestBytes(new byte[0]);
        sender.SetRequestHeaderText("");
        // 3 is the code that GetSslModeName maps to "NONE". A new client therefore reports that
        // mode as long as GetMaxSize returns the value set here, until SetSslMode or
        // SetSslModeByName changes it.
        sender.SetMaxSize(3);
        // 60 is passed as is. GetInt19 and SetInt19 read and change the same setting through
        // GetTimeout and SetTimeout.
        sender.SetTimeout(60);
        sender.SetCertificate("");
      }
      catch (PgpException)
      {
      }
    }
    /// <summary>
    /// Disposes the sender and then clears the field. A second call finds null and does nothing, so
    /// Dispose may be called more than once. eventSink is left as it was.
    /// </summary>
    public void Dispose()
    {
      if (sender != null)
      {
        sender.Dispose();
        sender = null;
      }
    }
    /// <summary>
    /// Replaces the sink without touching the sender. Each forwarder reads eventSink at call time,
    /// so the change applies from the next event on, and passing null turns forwarding off.
    /// </summary>
    public void SetEventSink(IBundleSender sink)
    {
      eventSink = sink;
    }
    /// <summary>
    /// Returns sender.GetSynchronizeEvents(). The setter below writes through SetEncoding, a
    /// different sender member, so its argument is not necessarily what this getter returns.
    /// </summary>
    public string GetHeaderValue()
    {
      return sender.GetSynchronizeEvents();
    }
    /// <summary>
    /// Returns the string from As3Sender's own GetRecordFile. The certificate accessors further
    /// down call GetRecordFile through an AS2Receiver cast and use the returned object's members
    /// instead.
    /// </summary>
    public string GetMessageText()
    {
      return sender.GetRecordFile();
    }
    /// <summary>
    /// Returns sender.GetMessageBody() unchanged. Like most getters in this class it has no try, so
    /// any exception from the sender reaches the caller as it was thrown.
    /// </summary>
    public string GetCharset()
    {
      return sender.GetMessageBody();
    }
    /// <summary>
    /// Returns sender.GetSyncLock() directly, with no translation of exceptions.
    /// </summary>
    public string GetRawValue()
    {
      return sender.GetSyncLock();
    }
    /// <summary>
    /// Feeds value to SetEncoding, the member the constructor seeds with "1.0". As in most setters
    /// here, a PgpException is rethrown as CryptoException carrying the original exception, and
    /// other exception types pass through untouched.
    /// </summary>
    public void SetHeaderValue(string value)
    {
      try
      {
        sender.SetEncoding(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Counts the collection returned by GetMessageParts(). The item accessors below index that
    /// same collection, and none of them checks the index against this count first.
    /// </summary>
    public int GetItemCount()
    {
      return sender.GetMessageParts().Count;
    }
    /// <summary>
    /// Every item accessor fetches GetMessageParts() again and casts the indexed element to
    /// MimeAttachment. An element of another type makes the cast throw InvalidCastException, which
    /// no catch here handles. This getter returns the part's GetMediaType().
    /// </summary>
    public string GetItemText(int index)
    {
      return ((MimeAttachment) sender.GetMessageParts()[index]).GetMediaType();
    }
    /// <summary>
    /// Writes through ParseContentType, so the part parses value rather than storing it under this
    /// method's name. GetItemText reads the outcome through GetMediaType.
    /// </summary>
    public void SetItemText(int index, string value)
    {
      // Only a PgpException from the cast, the indexing or ParseContentType is translated to
      // CryptoException. Any other failure propagates as thrown.
      try
      {
        ((MimeAttachment) sender.GetMessageParts()[index]).ParseContentType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the byte array from the part's GetHeaderString(). GetItemDecoded decodes the same
    /// bytes to text.
    /// </summary>
    public byte[] GetItemBytes(int index)
    {
      return ((MimeAttachment) sender.GetMessageParts()[index]).GetHeaderString();
    }
    /// <summary>
    /// Decodes the part's bytes with TextEncoder using sender.GetEncodingName(), so the same bytes
    /// can give different text once the sender's encoding name changes.
    /// </summary>
    public string GetItemDecoded(int index)
    {
      try
      {
        // Both the read and the decode sit inside the try, so a PgpException from either becomes
        // CryptoException.
        return TextEncoder.GetString(((MimeAttachment) sender.GetMessageParts()[index]).GetHeaderString(), sender.GetEncodingName());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Stores a copy made with Clone, so later edits to the caller's array do not reach the part. A
    /// null array is passed on as null rather than cloned.
    /// </summary>
    public void SetItemBytes(int index, byte[] data)
    {
      try
      {
        ((MimeAttachment) sender.GetMessageParts()[index]).SetContent(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the result of StringHelper.Slice(data, offset, length) to SetContent. Any checks on
    /// offset and length are left to that helper.
    /// </summary>
    public void SetItemBytesRange(int index, byte[] data, int offset, int length)
    {
      try
      {
        ((MimeAttachment) sender.GetMessageParts()[index]).SetContent(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Converts with StringHelper.ToBytes, which takes no encoding name, whereas GetItemDecoded
    /// decodes with sender.GetEncodingName().
    /// </summary>
    public void SetItemEncoded(int index, string value)
    {
      try
      {
        ((MimeAttachment) sender.GetMessageParts()[index]).SetContent(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the part's GetFileName(). SetItemContentType writes through SetFileName on the same
    /// part.
    /// </summary>
    public string GetItemContentType(int index)
    {
      return ((MimeAttachment) sender.GetMessageParts()[index]).GetFileName();
    }
    /// <summary>
    /// Passes value to the part's SetFileName. Despite this method's name, the field it changes is
    /// the one GetItemContentType reads.
    /// </summary>
    public void SetItemContentType(int index, string value)
    {
      try
      {
        ((MimeAttachment) sender.GetMessageParts()[index]).SetFileName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// The extra cast to MimePart2 makes GetHeaderString bind to that type's member, which returns
    /// a string. GetItemBytes calls GetHeaderString on the MimeAttachment view and gets bytes.
    /// </summary>
    public string GetItemLabel(int index)
    {
      return ((MimePart2) (MimeAttachment) sender.GetMessageParts()[index]).GetHeaderString();
    }
    /// <summary>
    /// Replaces the part's headers by handing value to SetHeadersFromString. GetItemLabel reads the
    /// header text back through the MimePart2 view.
    /// </summary>
    public void SetItemLabel(int index, string value)
    {
      try
      {
        ((MimeAttachment) sender.GetMessageParts()[index]).SetHeadersFromString(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Casts the part's GetContentTypeParams() result to Stream. A null result stays null, and a
    /// non-Stream object makes the cast throw InvalidCastException.
    /// </summary>
    public System.IO.Stream GetItemStream(int index)
    {
      return (System.IO.Stream) ((MimeAttachment) sender.GetMessageParts()[index]).GetContentTypeParams();
    }
    /// <summary>
    /// The stream must be a ByteStream2 or null. The explicit cast throws InvalidCastException for
    /// any other Stream type, and that exception is not caught here.
    /// </summary>
    public void SetItemStream(int index, System.IO.Stream stream)
    {
      try
      {
        ((MimeAttachment) sender.GetMessageParts()[index]).SetPrimaryPayload((ByteStream2) stream);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the part's GetFieldName(). SetItemName writes the same field through SetFieldName.
    /// </summary>
    public string GetItemName(int index)
    {
      return ((MimeAttachment) sender.GetMessageParts()[index]).GetFieldName();
    }
    public void SetItemName(int index, string value)
    {
      try
      {
        ((MimeAttachment) sender.GetMessageParts()[index]).SetFieldName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the part's secondary payload cast to Stream. SetItemOutputStream installs it.
    /// </summary>
    public System.IO.Stream GetItemOutputStream(int index)
    {
      return (System.IO.Stream) ((MimeAttachment) sender.GetMessageParts()[index]).GetSecondaryPayload();
    }
    /// <summary>
    /// Has the same ByteStream2-or-null rule as SetItemStream, applied to the secondary payload
    /// through SetSecondaryPayload.
    /// </summary>
    public void SetItemOutputStream(int index, System.IO.Stream stream)
    {
      try
      {
        ((MimeAttachment) sender.GetMessageParts()[index]).SetSecondaryPayload((ByteStream2) stream);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clears the signing certificate slot by passing null through the AS2Receiver view of sender.
    /// The Add methods below fill the slot with a new CertificateManager2 instead. The accessors
    /// from GetPrimaryText to GetText16 work on the object that GetRecordFile returns from that
    /// same view.
    /// </summary>
    public void ResetEntry()
    {
      try
      {
        ((AS2Receiver) sender).SetSigningCert((CertificateManager2) null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Installs a CertificateManager2 built with no arguments through sender.SetSigningCert.
    /// </summary>
    public void AddEmptyEntry()
    {
      try
      {
        sender.SetSigningCert(new CertificateManager2());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Builds the certificate object from one string and installs it. A PgpException raised while
    /// building or installing becomes CryptoException.
    /// </summary>
    public void AddEntryFromText(string value)
    {
      try
      {
        sender.SetSigningCert(new CertificateManager2(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clones the bytes before building, so the new object does not share the caller's array. null
    /// is passed on unchanged.
    /// </summary>
    public void AddEntryFromBytes(byte[] data)
    {
      try
      {
        sender.SetSigningCert(new CertificateManager2(data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes type, store, password and subject unchanged to CertificateManager2. Nothing is
    /// validated in this method.
    /// </summary>
    public void AddEntryFields(int type, string store, string password, string subject)
    {
      try
      {
        sender.SetSigningCert(new CertificateManager2(type, store, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Same as AddEntryFields, with option passed as a fifth constructor argument.
    /// </summary>
    public void AddEntryFieldsExtended(int type, string store, string password, string subject, string option)
    {
      try
      {
        sender.SetSigningCert(new CertificateManager2(type, store, password, subject, option));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// The store is given as a string and the last argument as bytes. Only that byte array is
    /// cloned.
    /// </summary>
    public void AddEntryMixed(int type, string store, string password, byte[] data)
    {
      try
      {
        sender.SetSigningCert(new CertificateManager2(type, store, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// The store is given as bytes and cloned before use. The password and subject are passed as
    /// strings.
    /// </summary>
    public void AddEntryBytesFirst(int type, byte[] storeData, string password, string subject)
    {
      try
      {
        sender.SetSigningCert(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Like AddEntryBytesFirst, with an extra option string passed last.
    /// </summary>
    public void AddEntryBytesExtended(int type, byte[] storeData, string password, string subject, string option)
    {
      try
      {
        sender.SetSigningCert(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, subject, option));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clones both byte arrays separately, each after its own null check, so either argument may be
    /// null.
    /// </summary>
    public void AddEntryBytesPair(int type, byte[] storeData, string password, byte[] data)
    {
      try
      {
        sender.SetSigningCert(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Each signing-certificate accessor calls GetRecordFile() again through the AS2Receiver cast
    /// and reads or writes one member of the result. This one returns GetNotAfter().
    /// </summary>
    public string GetPrimaryText()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetNotAfter();
    }
    /// <summary>
    /// Returns GetPublicBytes(). The three setters that follow write through SetKeyData instead:
    /// from a cloned array, from a slice, or from a string converted with StringHelper.ToBytes.
    /// </summary>
    public byte[] GetPrimaryBytes()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetPublicBytes();
    }
    /// <summary>
    /// Clones the array so the stored key data is detached from the caller's array. null passes
    /// through.
    /// </summary>
    public void SetPrimaryBytes(byte[] data)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetKeyData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Hands the result of StringHelper.Slice to SetKeyData, so only the range from offset for
    /// length bytes is used.
    /// </summary>
    public void SetPrimaryBytesRange(byte[] data, int offset, int length)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetKeyData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Converts the string with StringHelper.ToBytes before SetKeyData, with no encoding name
    /// involved.
    /// </summary>
    public void SetPrimaryEncoded(string value)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetKeyData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetNotBefore(), the counterpart of GetPrimaryText's GetNotAfter().
    /// </summary>
    public string GetSecondaryText()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetNotBefore();
    }
    public string GetTertiaryText()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetExtKeyUsage();
    }
    /// <summary>
    /// Writes the extended key usage text. GetTertiaryText reads it back through GetExtKeyUsage.
    /// </summary>
    public void SetTertiaryText(string value)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetExtKeyUsage(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetMd5Fingerprint() of the current signing-certificate object.
    /// </summary>
    public string GetQuaternaryText()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetMd5Fingerprint();
    }
    public string GetQuinaryText()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetCommonName();
    }
    /// <summary>
    /// GetSenaryText, GetSeptText and GetOctText read three separate members: GetPrivateKeyExport,
    /// GetPrivateKeyInfo and GetPrivateKeyExportXml. GetFlag reports HasPrivateKey.
    /// </summary>
    public string GetSenaryText()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetPrivateKeyExport();
    }
    public bool GetFlag()
    {
      return ((AS2Receiver) sender).GetRecordFile().HasPrivateKey();
    }
    public string GetSeptText()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetPrivateKeyInfo();
    }
    public string GetOctText()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetPrivateKeyExportXml();
    }
    public string GetNonaText()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetKeyAlgorithmName();
    }
    /// <summary>
    /// Calls SetStorePasswordIfOpen, not SetStorePassword. SetText7 calls the latter on the same
    /// object, and GetText6 reads GetStorePassword.
    /// </summary>
    public void SetDenaryText(string value)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the integer from GetVersion() on the signing-certificate object.
    /// </summary>
    public int GetIndexValue()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetVersion();
    }
    public string GetText3()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetSerialNumber();
    }
    public string GetText4()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetSignature();
    }
    /// <summary>
    /// Returns GetCertData(). The three setters below write through SetCertData from a cloned
    /// array, a slice, or StringHelper.ToBytes of a string.
    /// </summary>
    public byte[] GetBytes2()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetCertData();
    }
    public void SetBytes2(byte[] data)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetCertData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetBytesRange2(byte[] data, int offset, int length)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetCertData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetText5(string value)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetCertData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText6()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetStorePassword();
    }
    public void SetText7(string value)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetStorePassword(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the raw store-type code. GetStoreTypeName turns it into a name.
    /// </summary>
    public int GetNumber()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetStoreType();
    }
    /// <summary>
    /// Maps the code from GetNumber to a name. Codes 0 to 22 each have a name and 99 is "AUTO". Any
    /// other code, for example 23, raises a PgpException with message "The Enum value '23' is
    /// invalid.", and the catch rethrows it as CryptoException.
    /// </summary>
    public string GetStoreTypeName()
    {
      try
      {
        int value = GetNumber();
        switch (value)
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
          // Reached by codes 23 to 98, by codes above 99 and by negative codes.
          default:
          {
            throw new PgpException("The Enum value '" +
            value.ToString() +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the raw code on with no range check here, so any validation is left to the
    /// certificate object's SetStoreType.
    /// </summary>
    public void SetStoreType(int value)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetStoreType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Turns a name into a code without regard to case. The string is upper-cased with ToUpper
    /// under the current culture's rules and matched against the names GetStoreTypeName returns.
    /// For example "pfxblob" becomes "PFXBLOB" and calls SetStoreType(3).
    /// </summary>
    public void SetStoreTypeByName(string value)
    {
      try
      {
        // Checked first because calling ToUpper on null would throw NullReferenceException, which
        // the catch below does not translate.
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (value.ToUpper())
        {
          case "USER":
          {
            SetStoreType(0);
            break;
          }
          case "MACHINE":
          {
            SetStoreType(1);
            break;
          }
          case "PFXFILE":
          {
            SetStoreType(2);
            break;
          }
          case "PFXBLOB":
          {
            SetStoreType(3);
            break;
          }
          case "JKSFILE":
          {
            SetStoreType(4);
            break;
          }
          case "JKSBLOB":
          {
            SetStoreType(5);
            break;
          }
          case "PEMKEY_FILE":
          {
            SetStoreType(6);
            break;
          }
          case "PEMKEY_BLOB":
          {
            SetStoreType(7);
            break;
          }
          case "PUBLIC_KEY_FILE":
          {
            SetStoreType(8);
            break;
          }
          case "PUBLIC_KEY_BLOB":
          {
            SetStoreType(9);
            break;
          }
          case "SSHPUBLIC_KEY_BLOB":
          {
            SetStoreType(10);
            break;
          }
          case "P7BFILE":
          {
            SetStoreType(11);
            break;
          }
          case "P7BBLOB":
          {
            SetStoreType(12);
            break;
          }
          case "SSHPUBLIC_KEY_FILE":
          {
            SetStoreType(13);
            break;
          }
          case "PPKFILE":
          {
            SetStoreType(14);
            break;
          }
          case "PPKBLOB":
          {
            SetStoreType(15);
            break;
          }
          case "XMLFILE":
          {
            SetStoreType(16);
            break;
          }
          case "XMLBLOB":
          {
            SetStoreType(17);
            break;
          }
          case "JWKFILE":
          {
            SetStoreType(18);
            break;
          }
          case "JWKBLOB":
          {
            SetStoreType(19);
            break;
          }
          case "SECURITY_KEY":
          {
            SetStoreType(20);
            break;
          }
          case "BCFKSFILE":
          {
            SetStoreType(21);
            break;
          }
          case "BCFKSBLOB":
          {
            SetStoreType(22);
            break;
          }
          case "AUTO":
          {
            SetStoreType(99);
            break;
          }
          // Unmatched names land here. The message quotes the caller's original spelling, not the
          // upper-cased one.
          default:
          {
            throw new PgpException("The Enum string value '" +
            value +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetSubjectNameText(). The setter below writes through SetKeyAlias, a different
    /// member of the same object.
    /// </summary>
    public string GetText8()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetSubjectNameText();
    }
    /// <summary>
    /// Passes value to SetKeyAlias on the signing-certificate object.
    /// </summary>
    public void SetText9(string value)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetKeyAlias(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetSubjectAltNames() of the signing-certificate object.
    /// </summary>
    public string GetText10()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetSubjectAltNames();
    }
    public string GetText11()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetSubjectKeyHash();
    }
    public string GetText12()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetSubjectText();
    }
    public string GetText13()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetIssuerHash();
    }
    /// <summary>
    /// Returns the named key usage. GetInt and SetInt handle the same object's key usage as integer
    /// flags.
    /// </summary>
    public string GetText14()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetKeyUsageName();
    }
    public void SetText15(string value)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetKeyUsageName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the integer from GetKeyUsageFlags(). SetInt writes through SetKeyUsageFlags.
    /// </summary>
    public int GetInt()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetKeyUsageFlags();
    }
    public void SetInt(int value)
    {
      try
      {
        ((AS2Receiver) sender).GetRecordFile().SetKeyUsageFlags(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetSignatureAlgorithm(), the last signing-certificate reader.
    /// </summary>
    public string GetText16()
    {
      return ((AS2Receiver) sender).GetRecordFile().GetSignatureAlgorithm();
    }
    /// <summary>
    /// A read-only code taken from sender.UpdateDelayClock(). No method in this class sets it.
    /// </summary>
    public int GetCompressionType()
    {
      return sender.UpdateDelayClock();
    }
    /// <summary>
    /// Only 0 ("NONE") and 1 ("ZLIB") have names. Any other code raises a PgpException, which is
    /// rethrown as CryptoException.
    /// </summary>
    public string GetCompressionName()
    {
      try
      {
        int value = GetCompressionType();
        switch (value)
        {
          case 0:
          {
            return "NONE";
          }
          case 1:
          {
            return "ZLIB";
          }
          default:
          {
            throw new PgpException("The Enum value '" +
            value.ToString() +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns sender.IsConnected(). SetFlag2 calls SetSecure, a separate sender member.
    /// </summary>
    public bool GetFlag2()
    {
      return sender.IsConnected();
    }
    /// <summary>
    /// Passes the flag to sender.SetSecure and translates a PgpException to CryptoException.
    /// </summary>
    public void SetFlag2(bool value)
    {
      try
      {
        sender.SetSecure(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// The record-file accessors go through OpenRecordFile on the AS2Receiver view and call it
    /// again on every access. This one returns GetData().
    /// </summary>
    public byte[] GetBytes3()
    {
      return ((AS2Receiver) sender).OpenRecordFile().GetData();
    }
    /// <summary>
    /// Clones the array before SetData, so the caller's array stays separate. null passes through.
    /// </summary>
    public void SetBytes3(byte[] data)
    {
      try
      {
        ((AS2Receiver) sender).OpenRecordFile().SetData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the slice produced by StringHelper.Slice to SetData.
    /// </summary>
    public void SetBytesRange3(byte[] data, int offset, int length)
    {
      try
      {
        ((AS2Receiver) sender).OpenRecordFile().SetData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Converts with StringHelper.ToBytes before SetData.
    /// </summary>
    public void SetText16(string value)
    {
      try
      {
        ((AS2Receiver) sender).OpenRecordFile().SetData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetContentType(). SetText18 writes through SetContentType.
    /// </summary>
    public string GetText17()
    {
      return ((AS2Receiver) sender).OpenRecordFile().GetContentType();
    }
    public void SetText18(string value)
    {
      try
      {
        ((AS2Receiver) sender).OpenRecordFile().SetContentType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// GetText19 and GetText21 both return GetName() of the opened record file. Their setters
    /// differ: SetText20 calls SetFileName and SetText22 calls SetName.
    /// </summary>
    public string GetText19()
    {
      return ((AS2Receiver) sender).OpenRecordFile().GetName();
    }
    public void SetText20(string value)
    {
      try
      {
        ((AS2Receiver) sender).OpenRecordFile().SetFileName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Casts GetInputStream() to Stream. A null result stays null, and an object that is not a
    /// Stream makes the cast throw InvalidCastException.
    /// </summary>
    public System.IO.Stream GetStream()
    {
      return (System.IO.Stream) ((AS2Receiver) sender).OpenRecordFile().GetInputStream();
    }
    /// <summary>
    /// Accepts only a ByteStream2 or null. Any other Stream makes the cast throw
    /// InvalidCastException, which is not caught.
    /// </summary>
    public void SetStream(System.IO.Stream stream)
    {
      try
      {
        ((AS2Receiver) sender).OpenRecordFile().SetInputStream((ByteStream2) stream);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText21()
    {
      return ((AS2Receiver) sender).OpenRecordFile().GetName();
    }
    public void SetText22(string value)
    {
      try
      {
        ((AS2Receiver) sender).OpenRecordFile().SetName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetOutputStream() cast to Stream. SetStream2 has the same ByteStream2-or-null rule
    /// as SetStream.
    /// </summary>
    public System.IO.Stream GetStream2()
    {
      return (System.IO.Stream) ((AS2Receiver) sender).OpenRecordFile().GetOutputStream();
    }
    public void SetStream2(System.IO.Stream stream)
    {
      try
      {
        ((AS2Receiver) sender).OpenRecordFile().SetOutputStream((ByteStream2) stream);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes null to SetProfile. The proxy accessors below call methods on GetProfile() with no
    /// null check of their own.
    /// </summary>
    public void ResetProxy()
    {
      try
      {
        sender.SetProfile(null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Installs a FirewallSettings built with no arguments as the profile.
    /// </summary>
    public void SetProxyDefault()
    {
      try
      {
        sender.SetProfile(new FirewallSettings());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns IsAutoDetect() of the current profile. SetBoolean changes it through SetAutoDetect.
    /// </summary>
    public bool GetBoolean()
    {
      return sender.GetProfile().IsAutoDetect();
    }
    public void SetBoolean(bool value)
    {
      try
      {
        sender.GetProfile().SetAutoDetect(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the raw proxy code. GetProxyTypeName turns it into a name.
    /// </summary>
    public int GetProxyType()
    {
      return sender.GetProfile().GetFirewallType();
    }
    /// <summary>
    /// Codes 0 to 3 and 10 have names. Codes 4 to 9 and any other value raise a PgpException, which
    /// is rethrown as CryptoException. A profile holding 10 therefore reads "SOCKS4A".
    /// </summary>
    public string GetProxyTypeName()
    {
      try
      {
        int value = GetProxyType();
        switch (value)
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
            throw new PgpException("The Enum value '" +
            value.ToString() +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the code on unchecked. Range checks, if any, are left to the profile's
    /// SetFirewallType.
    /// </summary>
    public void SetProxyType(int value)
    {
      try
      {
        sender.GetProfile().SetFirewallType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Uses the same upper-casing and null check as SetStoreTypeByName. For example "Socks5"
    /// becomes "SOCKS5" and calls SetProxyType(3).
    /// </summary>
    public void SetProxyTypeByName(string value)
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
            SetProxyType(0);
            break;
          }
          case "TUNNEL":
          {
            SetProxyType(1);
            break;
          }
          case "SOCKS4":
          {
            SetProxyType(2);
            break;
          }
          case "SOCKS5":
          {
            SetProxyType(3);
            break;
          }
          case "SOCKS4A":
          {
            SetProxyType(10);
            break;
          }
          // An unknown name is rejected here, and the message quotes the caller's spelling.
          default:
          {
            throw new PgpException("The Enum string value '" +
            value +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetHost() of the profile. SetText24 writes it.
    /// </summary>
    public string GetText23()
    {
      return sender.GetProfile().GetHost();
    }
    public void SetText24(string value)
    {
      try
      {
        sender.GetProfile().SetHost(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetPassword() of the profile. SetText26 writes it.
    /// </summary>
    public string GetText25()
    {
      return sender.GetProfile().GetPassword();
    }
    public void SetText26(string value)
    {
      try
      {
        sender.GetProfile().SetPassword(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetPort() of the profile as an integer. SetInt2 writes it.
    /// </summary>
    public int GetInt2()
    {
      return sender.GetProfile().GetPort();
    }
    public void SetInt2(int value)
    {
      try
      {
        sender.GetProfile().SetPort(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetUser() of the profile. SetText28 writes it.
    /// </summary>
    public string GetText27()
    {
      return sender.GetProfile().GetUser();
    }
    public void SetText28(string value)
    {
      try
      {
        sender.GetProfile().SetUser(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Forwards value to sender.SetFileName, with PgpException translated to CryptoException.
    /// </summary>
    public void SetText29(string value)
    {
      try
      {
        sender.SetFileName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns sender.GetHostName().
    /// </summary>
    public string GetText30()
    {
      return sender.GetHostName();
    }
    /// <summary>
    /// Returns sender.GetTarget(). SetText32 writes the same setting through SetTarget.
    /// </summary>
    public string GetText31()
    {
      return sender.GetTarget();
    }
    public void SetText32(string value)
    {
      try
      {
        sender.SetTarget(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the log directory, which the constructor seeds with an empty string.
    /// </summary>
    public string GetText33()
    {
      return sender.GetLogDirectory();
    }
    public void SetText34(string value)
    {
      try
      {
        sender.SetLogDirectory(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns sender.GetMessageId() directly.
    /// </summary>
    public string GetText35()
    {
      return sender.GetMessageId();
    }
    /// <summary>
    /// Passes null to SetReceipt. SetDefaultOptions installs a new DispositionReceipt, and
    /// SetNamedBlob installs one built from a name and cloned bytes. The receipt accessors below
    /// dereference GetReceipt() with no null check.
    /// </summary>
    public void ResetOptions()
    {
      try
      {
        sender.SetReceipt(null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetDefaultOptions()
    {
      try
      {
        sender.SetReceipt(new DispositionReceipt());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clones data before building the receipt, so it does not share the caller's array. The name
    /// is passed as given.
    /// </summary>
    public void SetNamedBlob(string name, byte[] data)
    {
      try
      {
        sender.SetReceipt(new DispositionReceipt(name, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetData() of the current receipt.
    /// </summary>
    public byte[] GetBytes4()
    {
      return sender.GetReceipt().GetData();
    }
    /// <summary>
    /// Clones the array before SetData. null passes through.
    /// </summary>
    public void SetBytes4(byte[] data)
    {
      try
      {
        sender.GetReceipt().SetData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the slice from StringHelper.Slice to the receipt's SetData.
    /// </summary>
    public void SetBytesRange4(byte[] data, int offset, int length)
    {
      try
      {
        sender.GetReceipt().SetData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Converts with StringHelper.ToBytes before the receipt's SetData.
    /// </summary>
    public void SetText36(string value)
    {
      try
      {
        sender.GetReceipt().SetData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the receipt's header count. GetInt4 and SetInt4 read and set its header index, and
    /// GetText37 and GetText40 return GetCurrentHeaderName and GetCurrentHeaderValue.
    /// </summary>
    public int GetInt3()
    {
      return sender.GetReceipt().GetHeaderCount();
    }
    public string GetText37()
    {
      return sender.GetReceipt().GetCurrentHeaderName();
    }
    public int GetInt4()
    {
      return sender.GetReceipt().GetHeaderIndex();
    }
    /// <summary>
    /// Passes the index to the receipt's SetHeaderIndex. Any range check is left to the receipt.
    /// </summary>
    public void SetInt4(int value)
    {
      try
      {
        sender.GetReceipt().SetHeaderIndex(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetContent() of the receipt. SetText39 writes it through SetContent.
    /// </summary>
    public string GetText38()
    {
      return sender.GetReceipt().GetContent();
    }
    public void SetText39(string value)
    {
      try
      {
        sender.GetReceipt().SetContent(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText40()
    {
      return sender.GetReceipt().GetCurrentHeaderValue();
    }
    /// <summary>
    /// GetText41 to GetText44 each return one read-only receipt member: the disposition
    /// notification, text part, received MIC and protocol name.
    /// </summary>
    public string GetText41()
    {
      return sender.GetReceipt().GetDispositionNotification();
    }
    public string GetText42()
    {
      return sender.GetReceipt().GetTextPart();
    }
    public string GetText43()
    {
      return sender.GetReceipt().GetReceivedMic();
    }
    public string GetText44()
    {
      return sender.GetReceipt().GetProtocolName();
    }
    /// <summary>
    /// Returns sender.GetDispositionNotificationTo(). The setter below writes a different member,
    /// SetLocalFile.
    /// </summary>
    public string GetText45()
    {
      return sender.GetDispositionNotificationTo();
    }
    /// <summary>
    /// Passes value to sender.SetLocalFile, which the constructor seeds with an empty string.
    /// </summary>
    public void SetText46(string value)
    {
      try
      {
        sender.SetLocalFile(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns sender.GetMdnWarning() directly.
    /// </summary>
    public string GetText47()
    {
      return sender.GetMdnWarning();
    }
    /// <summary>
    /// Returns the auto-connect flag that the constructor sets to true.
    /// </summary>
    public bool GetBoolean2()
    {
      return sender.IsAutoConnect();
    }
    public void SetBoolean2(bool value)
    {
      try
      {
        sender.SetAutoConnect(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns sender.GetSignature(). The constructor seeds it with an empty string.
    /// </summary>
    public string GetText48()
    {
      return sender.GetSignature();
    }
    public void SetText49(string value)
    {
      try
      {
        sender.SetSignature(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns sender.GetEncryptionKey(). SetText51 writes it, and the constructor seeds it with an
    /// empty string.
    /// </summary>
    public string GetText50()
    {
      return sender.GetEncryptionKey();
    }
    public void SetText51(string value)
    {
      try
      {
        sender.SetEncryptionKey(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetUserName(). SetText53 writes through ParseInt, the member the constructor calls
    /// with an empty string.
    /// </summary>
    public string GetText52()
    {
      return sender.GetUserName();
    }
    public void SetText53(string value)
    {
      try
      {
        sender.ParseInt(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns sender.GetRetryCount(). SetInt5 writes it through SetRetryCount.
    /// </summary>
    public int GetInt5()
    {
      return sender.GetRetryCount();
    }
    public void SetInt5(int value)
    {
      try
      {
        sender.SetRetryCount(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns sender.GetRequestBytes(). The constructor starts it from a zero-length array.
    /// </summary>
    public byte[] GetBytes5()
    {
      return sender.GetRequestBytes();
    }
    /// <summary>
    /// Unlike most byte setters in this class, passes the array on without Clone, so this method
    /// makes no copy of its own.
    /// </summary>
    public void SetBytes5(byte[] data)
    {
      try
      {
        sender.SetRequestBytes(data);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the slice from StringHelper.Slice to SetRequestBytes.
    /// </summary>
    public void SetBytesRange5(byte[] data, int offset, int length)
    {
      try
      {
        sender.SetRequestBytes(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Encodes with TextEncoder and sender.GetEncodingName(), whereas the other string-to-bytes
    /// setters use StringHelper.ToBytes.
    /// </summary>
    public void SetText54(string value)
    {
      try
      {
        sender.SetRequestBytes(TextEncoder.GetBytes(value, sender.GetEncodingName()));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// The request-header methods work on the collection that GetRequestHeaders() returns.
    /// RemoveAt, Clear and both Add methods have no try, so their exceptions pass through
    /// untranslated.
    /// </summary>
    public void RemoveKeyValueAt(int index)
    {
      sender.GetRequestHeaders().RemoveAt(index);
    }
    public void ClearKeyValues()
    {
      sender.GetRequestHeaders().Clear();
    }
    /// <summary>
    /// Appends a TextAccumulator built with no arguments. Its name and value can then be set with
    /// SetKeyValueName and SetKeyValueValue at index GetKeyValueCount() - 1.
    /// </summary>
    public void AddKeyValue()
    {
      sender.GetRequestHeaders().Add(new TextAccumulator());
    }
    /// <summary>
    /// Appends a TextAccumulator built from name and value in a single call.
    /// </summary>
    public void AddKeyValuePair(string name, string value)
    {
      sender.GetRequestHeaders().Add(new TextAccumulator(name, value));
    }
    public int GetKeyValueCount()
    {
      return sender.GetRequestHeaders().Count;
    }
    /// <summary>
    /// Casts the element to TextAccumulator and returns GetPrefix(). SetKeyValueName writes through
    /// SetPrefix.
    /// </summary>
    public string GetKeyValueName(int index)
    {
      return ((TextAccumulator) sender.GetRequestHeaders()[index]).GetPrefix();
    }
    public void SetKeyValueName(int index, string value)
    {
      try
      {
        ((TextAccumulator) sender.GetRequestHeaders()[index]).SetPrefix(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetContent() of the indexed TextAccumulator. SetKeyValueValue writes through
    /// SetContent.
    /// </summary>
    public string GetKeyValueValue(int index)
    {
      return ((TextAccumulator) sender.GetRequestHeaders()[index]).GetContent();
    }
    public void SetKeyValueValue(int index, string value)
    {
      try
      {
        ((TextAccumulator) sender.GetRequestHeaders()[index]).SetContent(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the request headers as one string, held apart from the list above. The constructor
    /// seeds it with an empty string.
    /// </summary>
    public string GetText55()
    {
      return sender.GetRequestHeaderText();
    }
    public void SetText56(string value)
    {
      try
      {
        sender.SetRequestHeaderText(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns sender.GetProcessingErrorFlags() as an integer.
    /// </summary>
    public int GetInt6()
    {
      return sender.GetProcessingErrorFlags();
    }
    /// <summary>
    /// Handles the receipt certificate slot with the same install pattern as the signing
    /// certificate, but through SetReceiptCertificate and GetReceiptCertificate called directly on
    /// sender, with no cast.
    /// </summary>
    public void ResetEntryDescriptor()
    {
      try
      {
        sender.SetReceiptCertificate(null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Installs a CertificateManager2 built with no arguments in the receipt certificate slot.
    /// </summary>
    public void AddEmptyDescriptor()
    {
      try
      {
        sender.SetReceiptCertificate(new CertificateManager2());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Builds the receipt certificate from one string. A PgpException from building or installing
    /// becomes CryptoException.
    /// </summary>
    public void AddDescriptorFromText(string value)
    {
      try
      {
        sender.SetReceiptCertificate(new CertificateManager2(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clones the bytes before building, and passes null on unchanged.
    /// </summary>
    public void AddDescriptorFromBytes(byte[] data)
    {
      try
      {
        sender.SetReceiptCertificate(new CertificateManager2(data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes all four values unchanged to CertificateManager2, with no validation here.
    /// </summary>
    public void AddDescriptorFields(int type, string store, string password, string subject)
    {
      try
      {
        sender.SetReceiptCertificate(new CertificateManager2(type, store, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void AddDescriptorFieldsExtended(int type, string store, string password, string subject, string option)
    {
      try
      {
        sender.SetReceiptCertificate(new CertificateManager2(type, store, password, subject, option));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// The store is a string and the last argument is bytes. Only the byte array is cloned.
    /// </summary>
    public void AddDescriptorMixed(int type, string store, string password, byte[] data)
    {
      try
      {
        sender.SetReceiptCertificate(new CertificateManager2(type, store, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void AddDescriptorBytesFirst(int type, byte[] storeData, string password, string subject)
    {
      try
      {
        sender.SetReceiptCertificate(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void AddDescriptorBytesExtended(int type, byte[] storeData, string password, string subject, string option)
    {
      try
      {
        sender.SetReceiptCertificate(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, subject, option));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clones both byte arrays, each after its own null check.
    /// </summary>
    public void AddDescriptorBytesPair(int type, byte[] storeData, string password, byte[] data)
    {
      try
      {
        sender.SetReceiptCertificate(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Each receipt-certificate accessor calls GetReceiptCertificate() again and uses one member of
    /// the result. This one returns GetNotAfter().
    /// </summary>
    public string GetText57()
    {
      return sender.GetReceiptCertificate().GetNotAfter();
    }
    public byte[] GetBytes6()
    {
      return sender.GetReceiptCertificate().GetPublicBytes();
    }
    /// <summary>
    /// Clones the array before SetKeyData, so the stored key data stays separate from the caller's
    /// array.
    /// </summary>
    public void SetBytes6(byte[] data)
    {
      try
      {
        sender.GetReceiptCertificate().SetKeyData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetBytesRange6(byte[] data, int offset, int length)
    {
      try
      {
        sender.GetReceiptCertificate().SetKeyData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Converts with StringHelper.ToBytes before SetKeyData.
    /// </summary>
    public void SetText58(string value)
    {
      try
      {
        sender.GetReceiptCertificate().SetKeyData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText59()
    {
      return sender.GetReceiptCertificate().GetNotBefore();
    }
    public string GetText60()
    {
      return sender.GetReceiptCertificate().GetExtKeyUsage();
    }
    public void SetText61(string value)
    {
      try
      {
        sender.GetReceiptCertificate().SetExtKeyUsage(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText62()
    {
      return sender.GetReceiptCertificate().GetMd5Fingerprint();
    }
    public string GetText63()
    {
      return sender.GetReceiptCertificate().GetCommonName();
    }
    public string GetText64()
    {
      return sender.GetReceiptCertificate().GetPrivateKeyExport();
    }
    public bool GetBoolean3()
    {
      return sender.GetReceiptCertificate().HasPrivateKey();
    }
    public string GetText65()
    {
      return sender.GetReceiptCertificate().GetPrivateKeyInfo();
    }
    public string GetText66()
    {
      return sender.GetReceiptCertificate().GetPrivateKeyExportXml();
    }
    public string GetText67()
    {
      return sender.GetReceiptCertificate().GetKeyAlgorithmName();
    }
    /// <summary>
    /// Calls SetStorePasswordIfOpen, while SetText73 calls SetStorePassword on the same object.
    /// </summary>
    public void SetText68(string value)
    {
      try
      {
        sender.GetReceiptCertificate().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public int GetInt7()
    {
      return sender.GetReceiptCertificate().GetVersion();
    }
    public string GetText69()
    {
      return sender.GetReceiptCertificate().GetSerialNumber();
    }
    public string GetText70()
    {
      return sender.GetReceiptCertificate().GetSignature();
    }
    /// <summary>
    /// Returns GetCertData(). The setters below write through SetCertData.
    /// </summary>
    public byte[] GetBytes7()
    {
      return sender.GetReceiptCertificate().GetCertData();
    }
    public void SetBytes7(byte[] data)
    {
      try
      {
        sender.GetReceiptCertificate().SetCertData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetBytesRange7(byte[] data, int offset, int length)
    {
      try
      {
        sender.GetReceiptCertificate().SetCertData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetText71(string value)
    {
      try
      {
        sender.GetReceiptCertificate().SetCertData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText72()
    {
      return sender.GetReceiptCertificate().GetStorePassword();
    }
    public void SetText73(string value)
    {
      try
      {
        sender.GetReceiptCertificate().SetStorePassword(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the raw store-type code of the receipt certificate.
    /// </summary>
    public int GetInt8()
    {
      return sender.GetReceiptCertificate().GetStoreType();
    }
    /// <summary>
    /// Uses the same code-to-name table as GetStoreTypeName, applied to the receipt certificate's
    /// code. For example 99 reads "AUTO", and 30 raises a PgpException that is rethrown as
    /// CryptoException.
    /// </summary>
    public string GetStoreName()
    {
      try
      {
        int value = GetInt8();
        switch (value)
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
            throw new PgpException("The Enum value '" +
            value.ToString() +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the code unchecked to the receipt certificate's SetStoreType.
    /// </summary>
    public void SetStoreTypeInt(int value)
    {
      try
      {
        sender.GetReceiptCertificate().SetStoreType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Works like SetStoreTypeByName but routes through SetStoreTypeInt. For example "jwkblob"
    /// becomes "JWKBLOB" and sets 19.
    /// </summary>
    public void SetStoreTypeByNameAlt(string value)
    {
      try
      {
        // Checked before ToUpper so that null gives a PgpException, which becomes CryptoException,
        // rather than NullReferenceException.
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (value.ToUpper())
        {
          case "USER":
          {
            SetStoreTypeInt(0);
            break;
          }
          case "MACHINE":
          {
            SetStoreTypeInt(1);
            break;
          }
          case "PFXFILE":
          {
            SetStoreTypeInt(2);
            break;
          }
          case "PFXBLOB":
          {
            SetStoreTypeInt(3);
            break;
          }
          case "JKSFILE":
          {
            SetStoreTypeInt(4);
            break;
          }
          case "JKSBLOB":
          {
            SetStoreTypeInt(5);
            break;
          }
          case "PEMKEY_FILE":
          {
            SetStoreTypeInt(6);
            break;
          }
          case "PEMKEY_BLOB":
          {
            SetStoreTypeInt(7);
            break;
          }
          case "PUBLIC_KEY_FILE":
          {
            SetStoreTypeInt(8);
            break;
          }
          case "PUBLIC_KEY_BLOB":
          {
            SetStoreTypeInt(9);
            break;
          }
          case "SSHPUBLIC_KEY_BLOB":
          {
            SetStoreTypeInt(10);
            break;
          }
          case "P7BFILE":
          {
            SetStoreTypeInt(11);
            break;
          }
          case "P7BBLOB":
          {
            SetStoreTypeInt(12);
            break;
          }
          case "SSHPUBLIC_KEY_FILE":
          {
            SetStoreTypeInt(13);
            break;
          }
          case "PPKFILE":
          {
            SetStoreTypeInt(14);
            break;
          }
          case "PPKBLOB":
          {
            SetStoreTypeInt(15);
            break;
          }
          case "XMLFILE":
          {
            SetStoreTypeInt(16);
            break;
          }
          case "XMLBLOB":
          {
            SetStoreTypeInt(17);
            break;
          }
          case "JWKFILE":
          {
            SetStoreTypeInt(18);
            break;
          }
          case "JWKBLOB":
          {
            SetStoreTypeInt(19);
            break;
          }
          case "SECURITY_KEY":
          {
            SetStoreTypeInt(20);
            break;
          }
          case "BCFKSFILE":
          {
            SetStoreTypeInt(21);
            break;
          }
          case "BCFKSBLOB":
          {
            SetStoreTypeInt(22);
            break;
          }
          case "AUTO":
          {
            SetStoreTypeInt(99);
            break;
          }
          default:
          {
            throw new PgpException("The Enum string value '" +
            value +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetSubjectNameText(). SetText75 writes SetKeyAlias instead.
    /// </summary>
    public string GetText74()
    {
      return sender.GetReceiptCertificate().GetSubjectNameText();
    }
    public void SetText75(string value)
    {
      try
      {
        sender.GetReceiptCertificate().SetKeyAlias(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText76()
    {
      return sender.GetReceiptCertificate().GetSubjectAltNames();
    }
    public string GetText77()
    {
      return sender.GetReceiptCertificate().GetSubjectKeyHash();
    }
    public string GetText78()
    {
      return sender.GetReceiptCertificate().GetSubjectText();
    }
    public string GetText79()
    {
      return sender.GetReceiptCertificate().GetIssuerHash();
    }
    public string GetText80()
    {
      return sender.GetReceiptCertificate().GetKeyUsageName();
    }
    public void SetText81(string value)
    {
      try
      {
        sender.GetReceiptCertificate().SetKeyUsageName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the receipt certificate's key usage as integer flags. GetText80 and SetText81 use
    /// the named form.
    /// </summary>
    public int GetInt9()
    {
      return sender.GetReceiptCertificate().GetKeyUsageFlags();
    }
    public void SetInt9(int value)
    {
      try
      {
        sender.GetReceiptCertificate().SetKeyUsageFlags(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText82()
    {
      return sender.GetReceiptCertificate().GetSignatureAlgorithm();
    }
    /// <summary>
    /// Passes null to SetTransport. The transport slot holds a CertificateManager2 installed by the
    /// Add methods that follow, and its accessors reach it through GetTransport().
    /// </summary>
    public void ResetProxyOptions()
    {
      try
      {
        sender.SetTransport(null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Installs a CertificateManager2 built with no arguments as the transport object.
    /// </summary>
    public void AddEmptyProxyOptions()
    {
      try
      {
        sender.SetTransport(new CertificateManager2());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Builds the transport object from one string.
    /// </summary>
    public void AddProxyOptionsFromText(string value)
    {
      try
      {
        sender.SetTransport(new CertificateManager2(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clones the bytes before building. null passes through.
    /// </summary>
    public void AddProxyOptionsFromBytes(byte[] data)
    {
      try
      {
        sender.SetTransport(new CertificateManager2(data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the four values unchanged to CertificateManager2.
    /// </summary>
    public void AddProxyOptionsFields(int type, string store, string password, string subject)
    {
      try
      {
        sender.SetTransport(new CertificateManager2(type, store, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void AddProxyOptionsFieldsExtended(int type, string store, string password, string subject, string option)
    {
      try
      {
        sender.SetTransport(new CertificateManager2(type, store, password, subject, option));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clones only the trailing byte array.
    /// </summary>
    public void AddProxyOptionsMixed(int type, string store, string password, byte[] data)
    {
      try
      {
        sender.SetTransport(new CertificateManager2(type, store, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clones only the store bytes. The password and subject stay strings.
    /// </summary>
    public void AddProxyOptionsBytesFirst(int type, byte[] storeData, string password, string subject)
    {
      try
      {
        sender.SetTransport(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void AddProxyOptionsBytesExtended(int type, byte[] storeData, string password, string subject, string option)
    {
      try
      {
        sender.SetTransport(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, subject, option));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clones both arrays, each after its own null check.
    /// </summary>
    public void AddProxyOptionsBytesPair(int type, byte[] storeData, string password, byte[] data)
    {
      try
      {
        sender.SetTransport(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Each transport accessor calls GetTransport() again. This one returns GetNotAfter().
    /// </summary>
    public string GetText83()
    {
      return sender.GetTransport().GetNotAfter();
    }
    public byte[] GetBytes8()
    {
      return sender.GetTransport().GetPublicBytes();
    }
    /// <summary>
    /// Clones the array before SetKeyData.
    /// </summary>
    public void SetBytes8(byte[] data)
    {
      try
      {
        sender.GetTransport().SetKeyData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the slice from StringHelper.Slice to SetKeyData.
    /// </summary>
    public void SetBytesRange8(byte[] data, int offset, int length)
    {
      try
      {
        sender.GetTransport().SetKeyData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetText84(string value)
    {
      try
      {
        sender.GetTransport().SetKeyData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText85()
    {
      return sender.GetTransport().GetNotBefore();
    }
    public string GetText86()
    {
      return sender.GetTransport().GetExtKeyUsage();
    }
    public void SetText87(string value)
    {
      try
      {
        sender.GetTransport().SetExtKeyUsage(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText88()
    {
      return sender.GetTransport().GetMd5Fingerprint();
    }
    public string GetText89()
    {
      return sender.GetTransport().GetCommonName();
    }
    public string GetText90()
    {
      return sender.GetTransport().GetPrivateKeyExport();
    }
    /// <summary>
    /// Returns whether the transport object has a private key, through HasPrivateKey.
    /// </summary>
    public bool GetBoolean4()
    {
      return sender.GetTransport().HasPrivateKey();
    }
    public string GetText91()
    {
      return sender.GetTransport().GetPrivateKeyInfo();
    }
    public string GetText92()
    {
      return sender.GetTransport().GetPrivateKeyExportXml();
    }
    public string GetText93()
    {
      return sender.GetTransport().GetKeyAlgorithmName();
    }
    /// <summary>
    /// Calls SetStorePasswordIfOpen, while SetText99 calls SetStorePassword.
    /// </summary>
    public void SetText94(string value)
    {
      try
      {
        sender.GetTransport().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public int GetInt10()
    {
      return sender.GetTransport().GetVersion();
    }
    public string GetText95()
    {
      return sender.GetTransport().GetSerialNumber();
    }
    public string GetText96()
    {
      return sender.GetTransport().GetSignature();
    }
    /// <summary>
    /// Returns GetCertData(). The setters below write through SetCertData.
    /// </summary>
    public byte[] GetBytes9()
    {
      return sender.GetTransport().GetCertData();
    }
    public void SetBytes9(byte[] data)
    {
      try
      {
        sender.GetTransport().SetCertData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetBytesRange9(byte[] data, int offset, int length)
    {
      try
      {
        sender.GetTransport().SetCertData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetText97(string value)
    {
      try
      {
        sender.GetTransport().SetCertData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText98()
    {
      return sender.GetTransport().GetStorePassword();
    }
    public void SetText99(string value)
    {
      try
      {
        sender.GetTransport().SetStorePassword(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the raw store-type code of the transport object.
    /// </summary>
    public int GetInt11()
    {
      return sender.GetTransport().GetStoreType();
    }
    /// <summary>
    /// Uses the same table as the other store-name getters, applied to GetInt11. For example 12
    /// reads "P7BBLOB".
    /// </summary>
    public string GetStoreName2()
    {
      try
      {
        int value = GetInt11();
        switch (value)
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
            throw new PgpException("The Enum value '" +
            value.ToString() +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the code unchecked to the transport object's SetStoreType.
    /// </summary>
    public void SetStoreTypeInt2(int value)
    {
      try
      {
        sender.GetTransport().SetStoreType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Matches names without regard to case and routes through SetStoreTypeInt2. For example
    /// "ppkfile" sets 14.
    /// </summary>
    public void SetStoreTypeByNameAlt2(string value)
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
            SetStoreTypeInt2(0);
            break;
          }
          case "MACHINE":
          {
            SetStoreTypeInt2(1);
            break;
          }
          case "PFXFILE":
          {
            SetStoreTypeInt2(2);
            break;
          }
          case "PFXBLOB":
          {
            SetStoreTypeInt2(3);
            break;
          }
          case "JKSFILE":
          {
            SetStoreTypeInt2(4);
            break;
          }
          case "JKSBLOB":
          {
            SetStoreTypeInt2(5);
            break;
          }
          case "PEMKEY_FILE":
          {
            SetStoreTypeInt2(6);
            break;
          }
          case "PEMKEY_BLOB":
          {
            SetStoreTypeInt2(7);
            break;
          }
          case "PUBLIC_KEY_FILE":
          {
            SetStoreTypeInt2(8);
            break;
          }
          case "PUBLIC_KEY_BLOB":
          {
            SetStoreTypeInt2(9);
            break;
          }
          case "SSHPUBLIC_KEY_BLOB":
          {
            SetStoreTypeInt2(10);
            break;
          }
          case "P7BFILE":
          {
            SetStoreTypeInt2(11);
            break;
          }
          case "P7BBLOB":
          {
            SetStoreTypeInt2(12);
            break;
          }
          case "SSHPUBLIC_KEY_FILE":
          {
            SetStoreTypeInt2(13);
            break;
          }
          case "PPKFILE":
          {
            SetStoreTypeInt2(14);
            break;
          }
          case "PPKBLOB":
          {
            SetStoreTypeInt2(15);
            break;
          }
          case "XMLFILE":
          {
            SetStoreTypeInt2(16);
            break;
          }
          case "XMLBLOB":
          {
            SetStoreTypeInt2(17);
            break;
          }
          case "JWKFILE":
          {
            SetStoreTypeInt2(18);
            break;
          }
          case "JWKBLOB":
          {
            SetStoreTypeInt2(19);
            break;
          }
          case "SECURITY_KEY":
          {
            SetStoreTypeInt2(20);
            break;
          }
          case "BCFKSFILE":
          {
            SetStoreTypeInt2(21);
            break;
          }
          case "BCFKSBLOB":
          {
            SetStoreTypeInt2(22);
            break;
          }
          case "AUTO":
          {
            SetStoreTypeInt2(99);
            break;
          }
          default:
          {
            throw new PgpException("The Enum string value '" +
            value +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns GetSubjectNameText(). SetText101 writes SetKeyAlias.
    /// </summary>
    public string GetText100()
    {
      return sender.GetTransport().GetSubjectNameText();
    }
    public void SetText101(string value)
    {
      try
      {
        sender.GetTransport().SetKeyAlias(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText102()
    {
      return sender.GetTransport().GetSubjectAltNames();
    }
    public string GetText103()
    {
      return sender.GetTransport().GetSubjectKeyHash();
    }
    public string GetText104()
    {
      return sender.GetTransport().GetSubjectText();
    }
    public string GetText105()
    {
      return sender.GetTransport().GetIssuerHash();
    }
    public string GetText106()
    {
      return sender.GetTransport().GetKeyUsageName();
    }
    public void SetText107(string value)
    {
      try
      {
        sender.GetTransport().SetKeyUsageName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the transport object's key usage as integer flags.
    /// </summary>
    public int GetInt12()
    {
      return sender.GetTransport().GetKeyUsageFlags();
    }
    public void SetInt12(int value)
    {
      try
      {
        sender.GetTransport().SetKeyUsageFlags(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText108()
    {
      return sender.GetTransport().GetSignatureAlgorithm();
    }
    /// <summary>
    /// Passes null to SetFallback. The readers for this slot split into two groups: GetText109 to
    /// GetText134 reach their object through sender.StartTimeoutClock(), and GetText135 to
    /// GetText160 reach theirs through sender.GetFallback().
    /// </summary>
    public void ResetProxyOptions2()
    {
      try
      {
        sender.SetFallback(null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Installs a CertificateManager2 built with no arguments through SetFallback.
    /// </summary>
    public void AddEmptyProxyOptions2()
    {
      try
      {
        sender.SetFallback(new CertificateManager2());
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Builds the fallback object from one string.
    /// </summary>
    public void AddProxyOptions2FromText(string value)
    {
      try
      {
        sender.SetFallback(new CertificateManager2(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clones the bytes before building. null passes through.
    /// </summary>
    public void AddProxyOptions2FromBytes(byte[] data)
    {
      try
      {
        sender.SetFallback(new CertificateManager2(data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the four values unchanged to CertificateManager2.
    /// </summary>
    public void AddProxyOptions2Fields(int type, string store, string password, string subject)
    {
      try
      {
        sender.SetFallback(new CertificateManager2(type, store, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void AddProxyOptions2FieldsExtended(int type, string store, string password, string subject, string option)
    {
      try
      {
        sender.SetFallback(new CertificateManager2(type, store, password, subject, option));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void AddProxyOptions2Mixed(int type, string store, string password, byte[] data)
    {
      try
      {
        sender.SetFallback(new CertificateManager2(type, store, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void AddProxyOptions2BytesFirst(int type, byte[] storeData, string password, string subject)
    {
      try
      {
        sender.SetFallback(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, subject));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void AddProxyOptions2BytesExtended(int type, byte[] storeData, string password, string subject, string option)
    {
      try
      {
        sender.SetFallback(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, subject, option));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Clones both arrays, each after its own null check.
    /// </summary>
    public void AddProxyOptions2BytesPair(int type, byte[] storeData, string password, byte[] data)
    {
      try
      {
        sender.SetFallback(new CertificateManager2(type, storeData != null ? (byte[]) storeData.Clone() : null, password, data != null ? (byte[]) data.Clone() : null));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Calls StartTimeoutClock() on every access and reads GetNotAfter() from the object it
    /// returns. The accessors down to GetText134 all follow this pattern.
    /// </summary>
    public string GetText109()
    {
      return sender.StartTimeoutClock().GetNotAfter();
    }
    public byte[] GetBytes10()
    {
      return sender.StartTimeoutClock().GetPublicBytes();
    }
    /// <summary>
    /// Clones the array before the returned object's SetKeyData.
    /// </summary>
    public void SetBytes10(byte[] data)
    {
      try
      {
        sender.StartTimeoutClock().SetKeyData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetBytesRange10(byte[] data, int offset, int length)
    {
      try
      {
        sender.StartTimeoutClock().SetKeyData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Converts with StringHelper.ToBytes before SetKeyData.
    /// </summary>
    public void SetText110(string value)
    {
      try
      {
        sender.StartTimeoutClock().SetKeyData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText111()
    {
      return sender.StartTimeoutClock().GetNotBefore();
    }
    public string GetText112()
    {
      return sender.StartTimeoutClock().GetExtKeyUsage();
    }
    public void SetText113(string value)
    {
      try
      {
        sender.StartTimeoutClock().SetExtKeyUsage(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText114()
    {
      return sender.StartTimeoutClock().GetMd5Fingerprint();
    }
    public string GetText115()
    {
      return sender.StartTimeoutClock().GetCommonName();
    }
    public string GetText116()
    {
      return sender.StartTimeoutClock().GetPrivateKeyExport();
    }
    public bool GetBoolean5()
    {
      return sender.StartTimeoutClock().HasPrivateKey();
    }
    public string GetText117()
    {
      return sender.StartTimeoutClock().GetPrivateKeyInfo();
    }
    public string GetText118()
    {
      return sender.StartTimeoutClock().GetPrivateKeyExportXml();
    }
    public string GetText119()
    {
      return sender.StartTimeoutClock().GetKeyAlgorithmName();
    }
    /// <summary>
    /// Calls SetStorePasswordIfOpen on the object from StartTimeoutClock().
    /// </summary>
    public void SetText120(string value)
    {
      try
      {
        sender.StartTimeoutClock().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public int GetInt13()
    {
      return sender.StartTimeoutClock().GetVersion();
    }
    public string GetText121()
    {
      return sender.StartTimeoutClock().GetSerialNumber();
    }
    public string GetText122()
    {
      return sender.StartTimeoutClock().GetSignature();
    }
    /// <summary>
    /// Returns GetCertData() from the object StartTimeoutClock() returns.
    /// </summary>
    public byte[] GetBytes11()
    {
      return sender.StartTimeoutClock().GetCertData();
    }
    public void SetBytes11(byte[] data)
    {
      try
      {
        sender.StartTimeoutClock().SetCertData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetBytesRange11(byte[] data, int offset, int length)
    {
      try
      {
        sender.StartTimeoutClock().SetCertData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetText123(string value)
    {
      try
      {
        sender.StartTimeoutClock().SetCertData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText124()
    {
      return sender.StartTimeoutClock().GetStorePassword();
    }
    public void SetText125(string value)
    {
      try
      {
        sender.StartTimeoutClock().SetStorePassword(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the raw store-type code of the object from StartTimeoutClock().
    /// </summary>
    public int GetInt14()
    {
      return sender.StartTimeoutClock().GetStoreType();
    }
    /// <summary>
    /// Uses the same code-to-name table as the other store-name getters, applied to GetInt14.
    /// </summary>
    public string GetStoreName3()
    {
      try
      {
        int value = GetInt14();
        switch (value)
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
            throw new PgpException("The Enum value '" +
            value.ToString() +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the code unchecked to SetStoreType on the object from StartTimeoutClock().
    /// </summary>
    public void SetStoreTypeInt3(int value)
    {
      try
      {
        sender.StartTimeoutClock().SetStoreType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Matches names without regard to case and routes through SetStoreTypeInt3. For example
    /// "bcfksfile" sets 21.
    /// </summary>
    public void SetStoreTypeByNameAlt3(string value)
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
            SetStoreTypeInt3(0);
            break;
          }
          case "MACHINE":
          {
            SetStoreTypeInt3(1);
            break;
          }
          case "PFXFILE":
          {
            SetStoreTypeInt3(2);
            break;
          }
          case "PFXBLOB":
          {
            SetStoreTypeInt3(3);
            break;
          }
          case "JKSFILE":
          {
            SetStoreTypeInt3(4);
            break;
          }
          case "JKSBLOB":
          {
            SetStoreTypeInt3(5);
            break;
          }
          case "PEMKEY_FILE":
          {
            SetStoreTypeInt3(6);
            break;
          }
          case "PEMKEY_BLOB":
          {
            SetStoreTypeInt3(7);
            break;
          }
          case "PUBLIC_KEY_FILE":
          {
            SetStoreTypeInt3(8);
            break;
          }
          case "PUBLIC_KEY_BLOB":
          {
            SetStoreTypeInt3(9);
            break;
          }
          case "SSHPUBLIC_KEY_BLOB":
          {
            SetStoreTypeInt3(10);
            break;
          }
          case "P7BFILE":
          {
            SetStoreTypeInt3(11);
            break;
          }
          case "P7BBLOB":
          {
            SetStoreTypeInt3(12);
            break;
          }
          case "SSHPUBLIC_KEY_FILE":
          {
            SetStoreTypeInt3(13);
            break;
          }
          case "PPKFILE":
          {
            SetStoreTypeInt3(14);
            break;
          }
          case "PPKBLOB":
          {
            SetStoreTypeInt3(15);
            break;
          }
          case "XMLFILE":
          {
            SetStoreTypeInt3(16);
            break;
          }
          case "XMLBLOB":
          {
            SetStoreTypeInt3(17);
            break;
          }
          case "JWKFILE":
          {
            SetStoreTypeInt3(18);
            break;
          }
          case "JWKBLOB":
          {
            SetStoreTypeInt3(19);
            break;
          }
          case "SECURITY_KEY":
          {
            SetStoreTypeInt3(20);
            break;
          }
          case "BCFKSFILE":
          {
            SetStoreTypeInt3(21);
            break;
          }
          case "BCFKSBLOB":
          {
            SetStoreTypeInt3(22);
            break;
          }
          case "AUTO":
          {
            SetStoreTypeInt3(99);
            break;
          }
          default:
          {
            throw new PgpException("The Enum string value '" +
            value +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText126()
    {
      return sender.StartTimeoutClock().GetSubjectNameText();
    }
    public void SetText127(string value)
    {
      try
      {
        sender.StartTimeoutClock().SetKeyAlias(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText128()
    {
      return sender.StartTimeoutClock().GetSubjectAltNames();
    }
    public string GetText129()
    {
      return sender.StartTimeoutClock().GetSubjectKeyHash();
    }
    public string GetText130()
    {
      return sender.StartTimeoutClock().GetSubjectText();
    }
    public string GetText131()
    {
      return sender.StartTimeoutClock().GetIssuerHash();
    }
    public string GetText132()
    {
      return sender.StartTimeoutClock().GetKeyUsageName();
    }
    public void SetText133(string value)
    {
      try
      {
        sender.StartTimeoutClock().SetKeyUsageName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns key usage flags from the object StartTimeoutClock() returns.
    /// </summary>
    public int GetInt15()
    {
      return sender.StartTimeoutClock().GetKeyUsageFlags();
    }
    public void SetInt15(int value)
    {
      try
      {
        sender.StartTimeoutClock().SetKeyUsageFlags(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText134()
    {
      return sender.StartTimeoutClock().GetSignatureAlgorithm();
    }
    /// <summary>
    /// Each accessor from here to GetText160 calls sender.GetFallback() again and uses one member
    /// of the result. This one returns GetNotAfter().
    /// </summary>
    public string GetText135()
    {
      return sender.GetFallback().GetNotAfter();
    }
    public byte[] GetBytes12()
    {
      return sender.GetFallback().GetPublicBytes();
    }
    /// <summary>
    /// Clones the array before the fallback object's SetKeyData.
    /// </summary>
    public void SetBytes12(byte[] data)
    {
      try
      {
        sender.GetFallback().SetKeyData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetBytesRange12(byte[] data, int offset, int length)
    {
      try
      {
        sender.GetFallback().SetKeyData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetText136(string value)
    {
      try
      {
        sender.GetFallback().SetKeyData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText137()
    {
      return sender.GetFallback().GetNotBefore();
    }
    public string GetText138()
    {
      return sender.GetFallback().GetExtKeyUsage();
    }
    public void SetText139(string value)
    {
      try
      {
        sender.GetFallback().SetExtKeyUsage(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText140()
    {
      return sender.GetFallback().GetMd5Fingerprint();
    }
    public string GetText141()
    {
      return sender.GetFallback().GetCommonName();
    }
    public string GetText142()
    {
      return sender.GetFallback().GetPrivateKeyExport();
    }
    public bool GetBoolean6()
    {
      return sender.GetFallback().HasPrivateKey();
    }
    public string GetText143()
    {
      return sender.GetFallback().GetPrivateKeyInfo();
    }
    public string GetText144()
    {
      return sender.GetFallback().GetPrivateKeyExportXml();
    }
    public string GetText145()
    {
      return sender.GetFallback().GetKeyAlgorithmName();
    }
    /// <summary>
    /// Calls SetStorePasswordIfOpen on the fallback object, while SetText151 calls
    /// SetStorePassword.
    /// </summary>
    public void SetText146(string value)
    {
      try
      {
        sender.GetFallback().SetStorePasswordIfOpen(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public int GetInt16()
    {
      return sender.GetFallback().GetVersion();
    }
    public string GetText147()
    {
      return sender.GetFallback().GetSerialNumber();
    }
    public string GetText148()
    {
      return sender.GetFallback().GetSignature();
    }
    /// <summary>
    /// Returns GetCertData() of the fallback object. The setters below write through SetCertData.
    /// </summary>
    public byte[] GetBytes13()
    {
      return sender.GetFallback().GetCertData();
    }
    public void SetBytes13(byte[] data)
    {
      try
      {
        sender.GetFallback().SetCertData(data != null ? (byte[]) data.Clone() : null);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetBytesRange13(byte[] data, int offset, int length)
    {
      try
      {
        sender.GetFallback().SetCertData(StringHelper.Slice(data, offset, length));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetText149(string value)
    {
      try
      {
        sender.GetFallback().SetCertData(StringHelper.ToBytes(value));
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText150()
    {
      return sender.GetFallback().GetStorePassword();
    }
    public void SetText151(string value)
    {
      try
      {
        sender.GetFallback().SetStorePassword(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the raw store-type code of the fallback object.
    /// </summary>
    public int GetInt17()
    {
      return sender.GetFallback().GetStoreType();
    }
    /// <summary>
    /// Uses the same table as the other store-name getters, applied to GetInt17. For example 0
    /// reads "USER".
    /// </summary>
    public string GetStoreName4()
    {
      try
      {
        int value = GetInt17();
        switch (value)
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
            throw new PgpException("The Enum value '" +
            value.ToString() +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the code unchecked to the fallback object's SetStoreType.
    /// </summary>
    public void SetStoreTypeInt4(int value)
    {
      try
      {
        sender.GetFallback().SetStoreType(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Matches names without regard to case and routes through SetStoreTypeInt4. For example
    /// "security_key" sets 20.
    /// </summary>
    public void SetStoreTypeByNameAlt4(string value)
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
            SetStoreTypeInt4(0);
            break;
          }
          case "MACHINE":
          {
            SetStoreTypeInt4(1);
            break;
          }
          case "PFXFILE":
          {
            SetStoreTypeInt4(2);
            break;
          }
          case "PFXBLOB":
          {
            SetStoreTypeInt4(3);
            break;
          }
          case "JKSFILE":
          {
            SetStoreTypeInt4(4);
            break;
          }
          case "JKSBLOB":
          {
            SetStoreTypeInt4(5);
            break;
          }
          case "PEMKEY_FILE":
          {
            SetStoreTypeInt4(6);
            break;
          }
          case "PEMKEY_BLOB":
          {
            SetStoreTypeInt4(7);
            break;
          }
          case "PUBLIC_KEY_FILE":
          {
            SetStoreTypeInt4(8);
            break;
          }
          case "PUBLIC_KEY_BLOB":
          {
            SetStoreTypeInt4(9);
            break;
          }
          case "SSHPUBLIC_KEY_BLOB":
          {
            SetStoreTypeInt4(10);
            break;
          }
          case "P7BFILE":
          {
            SetStoreTypeInt4(11);
            break;
          }
          case "P7BBLOB":
          {
            SetStoreTypeInt4(12);
            break;
          }
          case "SSHPUBLIC_KEY_FILE":
          {
            SetStoreTypeInt4(13);
            break;
          }
          case "PPKFILE":
          {
            SetStoreTypeInt4(14);
            break;
          }
          case "PPKBLOB":
          {
            SetStoreTypeInt4(15);
            break;
          }
          case "XMLFILE":
          {
            SetStoreTypeInt4(16);
            break;
          }
          case "XMLBLOB":
          {
            SetStoreTypeInt4(17);
            break;
          }
          case "JWKFILE":
          {
            SetStoreTypeInt4(18);
            break;
          }
          case "JWKBLOB":
          {
            SetStoreTypeInt4(19);
            break;
          }
          case "SECURITY_KEY":
          {
            SetStoreTypeInt4(20);
            break;
          }
          case "BCFKSFILE":
          {
            SetStoreTypeInt4(21);
            break;
          }
          case "BCFKSBLOB":
          {
            SetStoreTypeInt4(22);
            break;
          }
          case "AUTO":
          {
            SetStoreTypeInt4(99);
            break;
          }
          default:
          {
            throw new PgpException("The Enum string value '" +
            value +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText152()
    {
      return sender.GetFallback().GetSubjectNameText();
    }
    public void SetText153(string value)
    {
      try
      {
        sender.GetFallback().SetKeyAlias(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText154()
    {
      return sender.GetFallback().GetSubjectAltNames();
    }
    public string GetText155()
    {
      return sender.GetFallback().GetSubjectKeyHash();
    }
    public string GetText156()
    {
      return sender.GetFallback().GetSubjectText();
    }
    public string GetText157()
    {
      return sender.GetFallback().GetIssuerHash();
    }
    public string GetText158()
    {
      return sender.GetFallback().GetKeyUsageName();
    }
    public void SetText159(string value)
    {
      try
      {
        sender.GetFallback().SetKeyUsageName(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns the fallback object's key usage as integer flags.
    /// </summary>
    public int GetInt18()
    {
      return sender.GetFallback().GetKeyUsageFlags();
    }
    public void SetInt18(int value)
    {
      try
      {
        sender.GetFallback().SetKeyUsageFlags(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public string GetText160()
    {
      return sender.GetFallback().GetSignatureAlgorithm();
    }
    /// <summary>
    /// The SSL mode is read through sender.GetMaxSize() and written through SetMaxSize, so the
    /// constructor's 3 reads back as "NONE".
    /// </summary>
    public int GetSslMode()
    {
      return sender.GetMaxSize();
    }
    /// <summary>
    /// Names codes 0 to 3: "AUTOMATIC", "IMPLICIT", "EXPLICIT" and "NONE". Any other code raises a
    /// PgpException, which is rethrown as CryptoException.
    /// </summary>
    public string GetSslModeName()
    {
      try
      {
        int value = GetSslMode();
        switch (value)
        {
          case 0:
          {
            return "AUTOMATIC";
          }
          case 1:
          {
            return "IMPLICIT";
          }
          case 2:
          {
            return "EXPLICIT";
          }
          case 3:
          {
            return "NONE";
          }
          default:
          {
            throw new PgpException("The Enum value '" +
            value.ToString() +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the code to sender.SetMaxSize with no range check here.
    /// </summary>
    public void SetSslMode(int value)
    {
      try
      {
        sender.SetMaxSize(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Matches names without regard to case. For example "Explicit" becomes "EXPLICIT" and calls
    /// SetSslMode(2), while null or an unknown name ends as CryptoException.
    /// </summary>
    public void SetSslModeByName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new PgpException("The Enum string value can't be null.");
        }
        switch (value.ToUpper())
        {
          case "AUTOMATIC":
          {
            SetSslMode(0);
            break;
          }
          case "IMPLICIT":
          {
            SetSslMode(1);
            break;
          }
          case "EXPLICIT":
          {
            SetSslMode(2);
            break;
          }
          case "NONE":
          {
            SetSslMode(3);
            break;
          }
          default:
          {
            throw new PgpException("The Enum string value '" +
            value +
            "' is invalid.");
          }
        }
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns sender.GetTimeout(), which the constructor seeds with 60.
    /// </summary>
    public int GetInt19()
    {
      return sender.GetTimeout();
    }
    public void SetInt19(int value)
    {
      try
      {
        sender.SetTimeout(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Returns sender.GetCertificate(). SetText162 writes it, and the constructor seeds it with an
    /// empty string.
    /// </summary>
    public string GetText161()
    {
      return sender.GetCertificate();
    }
    public void SetText162(string value)
    {
      try
      {
        sender.SetCertificate(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Calls sender.GetAbsoluteTimeout() and ignores any return value. Only a PgpException is
    /// translated.
    /// </summary>
    public void ResetAll()
    {
      try
      {
        sender.GetAbsoluteTimeout();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// The cast to SecurityProvider makes ApplyConfig bind to that type's member, and its string
    /// result is returned. SetText164 calls ApplyConfig on sender directly and ignores the result.
    /// </summary>
    public string ResolveText(string value)
    {
      try
      {
        return ((SecurityProvider) sender).ApplyConfig(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Passes the three strings in their given order to sender.CreateReceipt.
    /// </summary>
    public void SetThreeText(string first, string second, string third)
    {
      try
      {
        sender.CreateReceipt(first, second, third);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Hands value to sender.ParseLong and ignores any return value.
    /// </summary>
    public void SetText163(string value)
    {
      try
      {
        sender.ParseLong(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    public void SetText164(string value)
    {
      try
      {
        sender.ApplyConfig(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Hands value to sender.GetLength and ignores any return value.
    /// </summary>
    public void SetText165(string value)
    {
      try
      {
        sender.GetLength(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Hands value to sender.SendCommand, with PgpException translated to CryptoException.
    /// </summary>
    public void SetText166(string value)
    {
      try
      {
        sender.SendCommand(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Hands value to sender.ProcessFile, with PgpException translated to CryptoException.
    /// </summary>
    public void SetText167(string value)
    {
      try
      {
        sender.ProcessFile(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Calls sender.GetDelay() and ignores any return value.
    /// </summary>
    public void ResetCore()
    {
      try
      {
        sender.GetDelay();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Calls sender.GetConfiguration() and ignores any return value.
    /// </summary>
    public void ResetCoreAlt()
    {
      try
      {
        sender.GetConfiguration();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Calls sender.ParseRequest() with no arguments.
    /// </summary>
    public void ClearCore()
    {
      try
      {
        sender.ParseRequest();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Calls sender.FinishReceive() with no arguments.
    /// </summary>
    public void ClearCoreAlt()
    {
      try
      {
        sender.FinishReceive();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Hands value to sender.ReadRequestFile.
    /// </summary>
    public void SetText168(string value)
    {
      try
      {
        sender.ReadRequestFile(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Calls sender.ResetState().
    /// </summary>
    public void ClearCoreFinal()
    {
      try
      {
        sender.ResetState();
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Hands value to sender.SendMdnFile, with PgpException translated to CryptoException.
    /// </summary>
    public void SetText169(string value)
    {
      try
      {
        sender.SendMdnFile(value);
      }
      catch (PgpException ex)
      {
        throw new CryptoException(ex);
      }
    }
    /// <summary>
    /// Each callback forwarder is public virtual, checks eventSink for null when called and passes
    /// its arguments unchanged to one sink method. With no sink the event is dropped, and a
    /// subclass can override a forwarder to handle the event itself. This one relays to WriteText.
    /// </summary>
    public virtual void ReadMessageText(string name, int code, string text)
    {
      if (eventSink != null)
      {
        eventSink.WriteText(name, code, text);
      }
    }
    /// <summary>
    /// Relays the five values, including the flag and the long size, to WriteRecord in the same
    /// order.
    /// </summary>
    public virtual void ReadMessageHeader(string name, string value, bool flag, long size, string text)
    {
      if (eventSink != null)
      {
        eventSink.WriteRecord(name, value, flag, size, text);
      }
    }
    /// <summary>
    /// Relays the code to the sink's SetLevel.
    /// </summary>
    public virtual void ReadMessageCode(int code)
    {
      if (eventSink != null)
      {
        eventSink.SetLevel(code);
      }
    }
    /// <summary>
    /// Relays the code and text to the sink's SetLabel.
    /// </summary>
    public virtual void ReadMessageLabel(int code, string text)
    {
      if (eventSink != null)
      {
        eventSink.SetLabel(code, text);
      }
    }
    /// <summary>
    /// Passes the byte array to WriteBlob as received, without the Clone used by the setters above.
    /// </summary>
    public virtual void ReadMessageBytes(string name, byte[] data)
    {
      if (eventSink != null)
      {
        eventSink.WriteBlob(name, data);
      }
    }
    /// <summary>
    /// Relays the code and text to the sink's SetTag.
    /// </summary>
    public virtual void ReadMessageValue(int code, string text)
    {
      if (eventSink != null)
      {
        eventSink.SetTag(code, text);
      }
    }
    /// <summary>
    /// Relays the three strings and the bytes to WriteAttachment in the same order.
    /// </summary>
    public virtual void ReadMessageBuffer(string name, string value, string text, byte[] data)
    {
      if (eventSink != null)
      {
        eventSink.WriteAttachment(name, value, text, data);
      }
    }
    /// <summary>
    /// The flags array is passed by reference, so if the sink writes into it, the change shows in
    /// the caller's array.
    /// </summary>
    public virtual void ForwardBlob(byte[] data, string name, string value, string text, bool[] flags)
    {
      if (eventSink != null)
      {
        eventSink.WriteBinaryHeader(data, name, value, text, flags);
      }
    }
    /// <summary>
    /// Relays the text to the sink's BeginSection.
    /// </summary>
    public virtual void ForwardMessage(string text)
    {
      if (eventSink != null)
      {
        eventSink.BeginSection(text);
      }
    }
    /// <summary>
    /// Relays the code to the sink's Seek.
    /// </summary>
    public virtual void ReadMessageFlag(int code)
    {
      if (eventSink != null)
      {
        eventSink.Seek(code);
      }
    }
    /// <summary>
    /// Relays the code, long position, count and data to WriteChunk unchanged, without checking
    /// count against the array's length.
    /// </summary>
    public virtual void ReadMessageBlock(int code, long position, int count, byte[] data)
    {
      if (eventSink != null)
      {
        eventSink.WriteChunk(code, position, count, data);
      }
    }
  }
}
