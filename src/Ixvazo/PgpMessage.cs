/*
 * Carries one message as a header string and a content byte array and transforms both in place.
 * EncryptContent and SignContent can replace them with a multipart/encrypted or multipart/signed
 * MIME body and its Content-Type line, and DecryptContent and VerifyContent unpack such bodies.
 * The cryptography goes through PgpProcessor unless _mode is ModeStandard, in which case the my_
 * methods throw. Settings arrive through SetPgpParameter and the setters and sit in fields;
 * DoPGPComSettings copies them onto a processor at the start of every operation. Callback calls
 * are forwarded to the runtime object when it implements IRecordWriter2.
 */
using System;

namespace Ixvazo
{
	internal sealed class PgpMessage : SecurityProvider, IRecordWriter2
	{
    public const int ModeStandard = 0;
    public const int MODE_PGPCOM_ACTIVEX = 1;

    /// <summary>
    /// Long-lived processor used for decryption and verification, and the one RaiseEntry and
    /// RaiseItem inspect; encryption and signing build a fresh processor per call.
    /// </summary>
    PgpProcessor _pgpcom;

		// User-settable properties.
		int _mode = MODE_PGPCOM_ACTIVEX;
		string _statusMessage = "";
		string _component = "IPWorksGISBPGPProvider";
		bool _strictParameters = true;
		byte[] _content = new byte[0];
		/// <summary>
		/// Header block paired with _content; each operation rewrites the two together.
		/// </summary>
		string _headers = "";
		bool _useContentHeader = true;
		/// <summary>
		/// When set, EncryptContent puts _headers ahead of the bytes it encrypts, and
		/// DecryptContent splits them off again.
		/// </summary>
		bool _preserveHeader = true;
		string _homeDir = "";
		string _passphrase = "";
		string _userId = "";
		string _recipientUserId = "";
		string _signingAlgorithm = "sha256";
		string _encryptingAlgorithm = "";
		string _compressionMethod = "";
		string _dsaHashAlgorithm = "";
		bool _unquotedBoundary;
		bool _wrapLines;
		/// <summary>
		/// _headerIncluded makes SignContent cover _headers, and _verifyWithHeader makes
		/// VerifyContent cover the inner part's headers, so the two must agree for the signed and
		/// verified bytes to match.
		/// </summary>
		bool _headerIncluded;
		bool _verifyWithHeader;
		byte[] _keyData;
		byte[] _signerKey;
		/// <summary>
		/// _encryptEnabled and _autoTrust reach the processor as SetAllowOldPacketType and
		/// SetForceV3Signature in DoPGPComSettings.
		/// </summary>
		bool _encryptEnabled;
		bool _autoTrust;
		int _outputFormat = 1;

		// Used for callbacks.
		IRecordWriter2 _callback;

    // Ctor
    public PgpMessage(object rtObj, object ribBase):
      base(ribBase)
    {
      _statusMessage = "";
      
      _pgpcom = new PgpProcessor(this, ribBase);

      // The callback is optional; every Raise method checks it for null before forwarding.
      if (rtObj is IRecordWriter2)
        _callback = (IRecordWriter2)rtObj;
    }

    public int GetConfiguration()
    {
      return _outputFormat;
    }

    /// <summary>
    /// Pushed to _pgpcom's log level at once; per-operation processors receive it in
    /// DoPGPComSettings.
    /// </summary>
    public void SetOutputFormat(int __val)
    {
      _outputFormat = __val;
      _pgpcom.SetLogLevel(_outputFormat);
    }

    public byte[] GetKeyData()
    {
      return _keyData;
    }
    public void SetKeyData(byte[] _val)
    {
      _keyData = _val;
    }

    public byte[] GetSignerKey()
    {
      return _signerKey;
    }
    public void SetSignerKey(byte[] _val)
    {
      _signerKey = _val;
    }

    public byte[] GetContent()
    {
      return _content;
    }

    public void SetContent(byte[] _val)
    {
      _content = _val;
    }
    public string IsPlatformSecurityEnabled()
    {
      return _headers;
    }

    public void ParseLong(string _val)
    {
      _headers = _val;
    }

    public void ParseInt(string _val)
    {
      _component = _val;
    }
    public void SetUnquotedBoundary(bool _val)
    {
      _unquotedBoundary = _val;
    }

    public void SetWrapLines(bool _val)
    {
      _wrapLines = _val;
    }
    public bool IsUseContentHeader()
    {
      return _useContentHeader;
    }

    public void SetUseContentHeader(bool _val)
    {
      _useContentHeader = _val;
    }
    public bool IsWindowsPlatform()
    {
      return _preserveHeader;
    }
    public void SetPreserveHeader(bool _val)
    {
      _preserveHeader = _val;
    }
    public int GetCharsetModeValue()
    {
      return _mode;
    }

    /// <summary>
    /// ModeStandard (0) is refused; any other value is stored without a check.
    /// </summary>
    public void SetEngineMode(int __val)
    {
      if (__val == 0)
      {
        throw new PgpException(665, "It is not supported in the current platform.");
      }
      _mode = __val;
    }
    public bool IsStrictParameters()
    {
      return _strictParameters;
    }

    public void SetStrictParameters(bool _val)
    {
      _strictParameters = _val;
    }
    public bool IsLegacyPlatformSecurity()
    {
      return _headerIncluded;
    }
    public void SetHeaderIncluded(bool _val)
    {
      _headerIncluded = _val;
    }
    public bool IsReady()
    {
      return _verifyWithHeader;
    }
    public void SetVerifyWithHeader(bool _val)
    {
      _verifyWithHeader = _val;
    }

    public bool IsEncryptEnabled()
    {
      return _encryptEnabled;
    }
    public void SetEncryptEnabled(bool _val)
    {
      _encryptEnabled = _val;
    }
    public bool IsAutoTrust()
    {
      return _autoTrust;
    }
    public void SetAutoTrust(bool _val)
    {
      _autoTrust = _val;
    }
    public void SetUnsupportedValue(string _val)
    {
      throw new PgpException(665, "It is not supported in the current platform.");
    }
    public string GetStatusMessage()
    {
      return _statusMessage;
    }
		/// <summary>
		/// Names are matched after lowercasing and trimming, so " UserID " sets _userId. With
		/// _strictParameters on, names outside the list throw; with it off, unknown names are
		/// ignored. The listed names asciiarmor, signature, timeout, usetempfile and gpg-path pass
		/// the check but set no field. Both DSA hash names write _dsaHashAlgorithm, so the later
		/// call wins.
		/// </summary>
		public void SetPgpParameter(string name, string val)
		{
			if ((name == null) || (name.Trim().Length == 0))
				throw new PgpException(665, "The PGP parameter name must not be empty.");

			name = name.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
			if (_strictParameters)
			{
				if ((!name.Equals("asciiarmor")) 
					&& (!name.Equals("homedir")) 
					&& (!name.Equals("userid")) 
					&& (!name.Equals("recipient-userid")) 
					&& (!name.Equals("passphrase"))
					&& (!name.Equals("compressionmethod"))
					&& (!name.Equals("encryptingalgorithm"))
					&& (!name.Equals("signingalgorithm"))
					&& (!name.Equals("signature"))
					&& (!name.Equals("autoselectdsasignaturehashalgorithm"))
					&& (!name.Equals("ensurevaliddsasignaturehashalgorithm"))
					&& (!name.Equals("timeout"))
					&& (!name.Equals("usetempfile"))
					&& (!name.Equals("gpg-path"))
					)
				{
					throw new PgpException(665, "The PGP parameter name is invalid (" + name + ").");
				}
			}

			if (this.CompareOrdinal(name, "homedir") == 0)
				_homeDir = val;
			else if (CompareOrdinal(name, "passphrase") == 0)
				_passphrase = val;
			else if (CompareOrdinal(name, "userid") == 0)
				_userId = val;
			else if (CompareOrdinal(name, "recipient-userid") == 0)
				_recipientUserId = val;
			else if (CompareOrdinal(name, "compressionmethod") == 0)
				_compressionMethod = val;
			else if (CompareOrdinal(name, "encryptingalgorithm") == 0)
				_encryptingAlgorithm = val;
			else if (CompareOrdinal(name, "signingalgorithm") == 0)
				this.SetSigningAlgorithm(val);
			else if (CompareOrdinal(name, "autoselectdsasignaturehashalgorithm") == 0)
				_dsaHashAlgorithm = val;
			else if (CompareOrdinal(name, "ensurevaliddsasignaturehashalgorithm") == 0)
				_dsaHashAlgorithm = val;

			if (_mode == PgpMessage.ModeStandard)
				SetParameters(name, val);
		}
		/// <summary>
		/// Accepts pgp-sha1, sha1, pgp-md5, md5 and sha256 in any case; sha1 is stored as pgp-sha1,
		/// while md5 stays md5. The stored value becomes micalg in SignContent's header and, after
		/// decipher_algorithm, the processor's hash. Example: "SHA1" stores pgp-sha1, which gives
		/// micalg=pgp-sha1 and hash sha1.
		/// </summary>
		public void SetSigningAlgorithm(string _val)
		{
			_val = _val.ToLower(System.Globalization.CultureInfo.InvariantCulture);
			if (_val.Equals("pgp-sha1"))
				_signingAlgorithm = "pgp-sha1";
			else if (_val.Equals("sha1"))
				_signingAlgorithm = "pgp-sha1";
			else if (_val.Equals("pgp-md5"))
				_signingAlgorithm = "pgp-md5";
      else if (_val.Equals("md5"))
        _signingAlgorithm = "md5";
      else if (_val.Equals("sha256"))
        _signingAlgorithm = "sha256";
      else
        throw new PgpException(202, "Signing algorithm " + _val + " not recognized.");
		}
		/// <summary>
		/// Drops the pgp- form for the processor: pgp-sha1 gives sha1 and pgp-md5 gives md5.
		/// Anything else is returned with its original casing.
		/// </summary>
		private static string decipher_algorithm(string alg)
		{
      string _val = alg.ToLower(System.Globalization.CultureInfo.InvariantCulture);
      if (_val.Equals("pgp-sha1"))
				return "sha1";
      if (_val.Equals("pgp-md5"))
				return "md5";
			return alg;
		}
    /// <summary>
    /// Splits _content at the first double line break. If the separator starts at offset 10,
    /// cr_index is 14, _headers is built from SubArray(0, 12) and _content keeps the bytes from
    /// offset 14 on. Without a separator, cr_index is 0, the headers become empty and the content
    /// stays whole.
    /// </summary>
    protected internal void ExtractHeader()
		{
			ByteBuffer2 tail = new ByteBuffer2();
			tail.Load(_content);

			int cr_index = tail.IndexOf(SecurityProvider.DoubleCrLfBytes);
      cr_index = (cr_index == -1) ? 0 : cr_index + 4;
      _headers = (cr_index >= 2) ? StringHelper.ToText(tail.SubArray(0, cr_index - 2)) : "";
      _content = tail.GetTail(cr_index);
		}
    public void ResetContent()
    {
      _content = new byte[0];
      _headers = "";
    }
    /// <summary>
    /// header selects MIME output: the ciphertext becomes the second part of a two-part body whose
    /// first part carries "Version: 1", and _headers becomes the multipart/encrypted line with that
    /// body's boundary, quoted unless _unquotedBoundary. Without header, _content becomes a copy of
    /// the ciphertext and _headers is left as it was.
    /// </summary>
    public void EncryptContent(bool header, bool sign)
    {
      ByteBuffer2 val = new ByteBuffer2();
      if (_preserveHeader & header)
      {
        val.Append(StringHelper.ToBytes(_headers));
        val.Append(SecurityProvider.CrLfBytes);
      }
      val.Append(_content);
      byte[] val_bytes = val.ToArray();
      // When sign is true the engine is asked to encrypt and sign the content, as pgpcom_encrypt
      // shows.
      byte[] ct = (_mode == PgpMessage.ModeStandard) ? my_encrypt(val_bytes, sign) : pgpcom_encrypt(val_bytes, sign);
            
      if (header)
      {
        MimeDocument encrypted_msg = new MimeDocument(null, this);

        encrypted_msg.SetEmitLeadingNewline(false);
        encrypted_msg.SetDontQuoteBoundary(_unquotedBoundary);
        encrypted_msg.SetAllowBlankLineBeforeHeaders(_wrapLines);

        encrypted_msg.GetParts().AddItem(new MimePart2("Content-Type: application/pgp-encrypted",
          0,
          StringHelper.GetBytes("Version: 1\r\n")));
        
        encrypted_msg.GetParts().AddItem(new MimePart2("Content-Type: application/octet-stream",
          0,
          ct));
        

        encrypted_msg.GetActiveThread();
        _content = encrypted_msg.GetBody();
        _headers = "Content-Type: multipart/encrypted; protocol=\"application/pgp-encrypted\"; boundary=" + (!_unquotedBoundary ? "\"" : "") + encrypted_msg.GetBoundary() + (!_unquotedBoundary ? "\"" : "");
      }
      else
      {
        _content = StringHelper.Copy(ct);
      }
    }
    /// <summary>
    /// Signs _content, plus _headers when both _headerIncluded and headers are set. With headers,
    /// the body holds the original content (under _headers, or with empty headers when
    /// _useContentHeader is off) followed by the signature part. _headers then becomes a
    /// multipart/signed line with micalg and the boundary, ending in CRLF. Without headers,
    /// _content becomes a copy of the signature and the original content is not kept.
    /// </summary>
    public void SignContent(bool headers)
    {
      ByteBuffer2 val = new ByteBuffer2();
      if ((_headerIncluded & headers))
      {
        val.Append(StringHelper.ToBytes(_headers));
        val.Append(SecurityProvider.CrLfBytes);
      }
      val.Append(_content);
      byte[] msg_bytes = val.ToArray();
      byte[] signature = (_mode == PgpMessage.ModeStandard) ? my_sign(msg_bytes) : pgpcom_sign(msg_bytes);
      if (headers)
      {
        MimeDocument signed_message = new MimeDocument(null, this);
        signed_message.SetEmitLeadingNewline(false);
        signed_message.SetDontQuoteBoundary(_unquotedBoundary);
        signed_message.SetAllowBlankLineBeforeHeaders(_wrapLines);

        if (_useContentHeader)
        {
          signed_message.GetParts().AddItem(new MimePart2(_headers,
            0,
            _content));
        }
        else
        {
          MimePart2 p = new MimePart2("",
            -1,
            _content);
          p.ParseContentType("");
          signed_message.GetParts().AddItem(p);
        }
        

        signed_message.GetParts().AddItem(new MimePart2("Content-Type: application/pgp-signature", 0, signature));

        signed_message.GetActiveThread();

        _content = signed_message.GetBody();
        _headers = "Content-Type: multipart/signed; protocol=\"application/pgp-signature\"; micalg=" + _signingAlgorithm + "; boundary=" + (!_unquotedBoundary ? "\"" : "") + signed_message.GetBoundary() + (!_unquotedBoundary ? "\"" : "") + "\r\n";
      }
      else
      {
        _content = StringHelper.Copy(signature);
      }
    }
    /// <summary>
    /// Treats _headers as MIME whenever it contains "boundary" in any case, and then reads the
    /// ciphertext from part index 1, where EncryptContent places it; otherwise all of _content is
    /// decrypted.
    /// </summary>
    public void DecryptContent()
    {
      byte[] data = null;
      bool header = _headers.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("boundary", System.StringComparison.Ordinal) != -1;
      if (!header)
      {
        data = _content;
      }
      else
      {
        MimeDocument r = new MimeDocument(null, this);
        r.SetDontQuoteBoundary(_unquotedBoundary);
        r.SetAllowBlankLineBeforeHeaders(_wrapLines);
        r.SetCurrentName(_headers);
        r.SetBody(_content);
        r.IsLegacyPlatformSecurity();
        data = r.GetPart(1).GetData();
      }
      
      byte[] decrypted_data = (_mode == PgpMessage.ModeStandard) ? my_decrypt(data) : pgpcom_decrypt(data);
      
      _content = decrypted_data;
      // Decrypted output starts with headers only when EncryptContent put them there (MIME with
      // _preserveHeader), so only then are they split back out.
      if (_preserveHeader & header)
        ExtractHeader();
      else
        _headers = "";
    }
    /// <summary>
    /// Expects the layout SignContent produces: _headers naming application/pgp-signature, part 0
    /// holding the data and part 1 the signature. _content and _headers are replaced by part 0
    /// before the signature part's type is checked, so they stay replaced even when this throws.
    /// Any failure, including the checks here, is rethrown as one PgpException; success returns
    /// true and never false.
    /// </summary>
    public bool VerifyContent()
    {
      byte[] data = null;
      byte[] signature = null;

      try
      {
        MimeDocument r = new MimeDocument(null, this);
        r.SetDontQuoteBoundary(_unquotedBoundary);
        r.SetAllowBlankLineBeforeHeaders(_wrapLines);

        if (_headers.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("application/pgp-signature", System.StringComparison.Ordinal) == -1)
        {
          throw new PgpException(0, "Data is not PGP signed data.");
        }

        r.SetCurrentName(_headers);
        r.SetBody(_content);
        r.IsLegacyPlatformSecurity();

        // The 1st part should be the data.
        _content = r.GetPart(0).GetData();
        _headers = r.GetPart(0).GetHeaderString();

        // The 2nd part should be the signature.
        signature = r.GetPart(1).GetData();

        if (r.GetPart(1).GetMediaType().ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("application/pgp-signature", System.StringComparison.Ordinal) == -1)
        {
          throw new PgpException(0, "Unable to find PGP signature.");
        }

        ByteBuffer2 to_sign = new ByteBuffer2();
        if (_verifyWithHeader)
        {
          to_sign.Append(StringHelper.ToBytes(_headers));
          to_sign.Append(SecurityProvider.CrLfBytes);
        }
        to_sign.Append(_content);
        data = to_sign.ToArray();
      }
      catch (System.Exception e)
      {
        // Unwraps nested TargetInvocationExceptions so the message comes from the innermost
        // exception.
        for (;e is System.Reflection.TargetInvocationException;e = e.InnerException)
        {
          ;
        }
        string _str = "Unable to verify signature: " + PgpException.GetMessage(e);
        throw new PgpException(e, 665, _str);
      }

      return (_mode != PgpMessage.ModeStandard) ? pgpcom_verify_data(data, signature) : my_verify_data(data, signature);
    }
    private byte[] my_encrypt(byte[] data, bool sign)
    {
      throw new PgpException(665, "It is not supported in the current platform.");
    }
    private byte[] my_sign(byte[] data)
    {
      throw new PgpException(665, "It is not supported in the current platform.");
    }
    private byte[] my_decrypt(byte[] data)
    {
      throw new PgpException(665, "It is not supported in the current platform.");
    }
    private bool my_verify_data(byte[] data, byte[] signature)
    {
      throw new PgpException(665, "It is not supported in the current platform.");
    }
		private void SetParameters(string pName, string pValue)
		{
		}
		/// <summary>
		/// Resets the processor and rebuilds its keys and options from the fields, so every
		/// operation sees the current settings. Both key managers load from the same source: the
		/// key data with the signer key when _keyData is non-empty, otherwise _homeDir. The first
		/// becomes a signing key carrying _passphrase and _userId. The second, with
		/// _recipientUserId, serves as both recipient and verification key. Algorithm options are
		/// set only when non-empty, and _dsaHashAlgorithm replaces the AutoSelect value applied
		/// first.
		/// </summary>
		private void DoPGPComSettings(PgpProcessor pgp)
		{
      pgp.Reset();
      pgp.ApplyConfig("AutoSelectDSASignatureHashAlgorithm=true");
      pgp.SetLogLevel(_outputFormat);

			PgpKeyManager entry;
			PgpKeyManager secringEntry;
			if ((_keyData != null) && (_keyData.Length != 0))
			{
				entry = new PgpKeyManager(_keyData, _signerKey, "*");
				secringEntry = new PgpKeyManager(_keyData, _signerKey, "*");
			}
			else
			{
				entry = new PgpKeyManager(_homeDir);
				secringEntry = new PgpKeyManager(_homeDir);
			}

			entry.SetKeyId(_passphrase);
			entry.AddUserId(_userId); 
			pgp.GetSigningKeys().Add(entry);

			secringEntry.AddUserId(_recipientUserId);
			pgp.GetRecipientKeys().Add(secringEntry);
			pgp.GetVerificationKeys().Add(secringEntry);
			pgp.SetArmored(true);
			pgp.SetAllowOldPacketType(_encryptEnabled);
			pgp.SetForceV3Signature(_autoTrust);

			if (!StringHelper.IsNullOrEmpty(_compressionMethod))
				pgp.SetDefaultCompressionAlgorithm(_compressionMethod);
			if (!StringHelper.IsNullOrEmpty(_encryptingAlgorithm))
				pgp.SetDefaultEncryptionAlgorithm(_encryptingAlgorithm);
			if (!StringHelper.IsNullOrEmpty(_signingAlgorithm))
				pgp.SetDefaultHashAlgorithm(decipher_algorithm(_signingAlgorithm));
			if (!StringHelper.IsNullOrEmpty(_dsaHashAlgorithm))
				pgp.ApplyConfig("AutoSelectDSASignatureHashAlgorithm=" + _dsaHashAlgorithm);
		}
    /// <summary>
    /// Uses a new processor per call: with sign set it runs SignDetached, otherwise Encrypt, and
    /// returns the output bytes. Errors are wrapped with a message that names the requested action.
    /// </summary>
    private byte[] pgpcom_encrypt(byte[] data, bool sign)
    {
      try
      {
        PgpProcessor com1 = new PgpProcessor(this, SyncLock);

        DoPGPComSettings(com1);

        com1.SetInputMessage(data);
        if (sign)
          com1.SignDetached();
        else
          com1.Encrypt();

        return com1.GetOutputMessage();
      }
      catch (System.Exception e)
      {
        string _str = "Failure to " + (sign ? "sign and encrypt" : "encrypt") + " message: " + PgpException.GetMessage(e);
        throw new PgpException(e, 665, _str);
      }
    }
    /// <summary>
    /// Uses a new processor per call in detached mode, then runs EncryptAndSign; the output is what
    /// SignContent stores as the signature part.
    /// </summary>
    private byte[] pgpcom_sign(byte[] data)
    {
      try
      {

        PgpProcessor pgpcomObj = new PgpProcessor(this, SyncLock);

        DoPGPComSettings(pgpcomObj);

        pgpcomObj.SetInputMessage(data);
        pgpcomObj.SetDetached(true);
        pgpcomObj.EncryptAndSign();
        

        return pgpcomObj.GetOutputMessage();
      }
      catch (System.Exception e)
      {
        string _str = "Unable to compute signature: " + PgpException.GetMessage(e);
        throw new PgpException(e, 665, _str);
      }
    }
    /// <summary>
    /// Reuses _pgpcom, so RaiseEntry and RaiseItem callbacks during DecryptAndVerify can add user
    /// ids to its key lists.
    /// </summary>
    private byte[] pgpcom_decrypt(byte[] data)
    {
      try
      {
        DoPGPComSettings(_pgpcom);
        _pgpcom.SetInputMessage(data);
        _pgpcom.DecryptAndVerify();
        return _pgpcom.GetOutputMessage();
      }
      catch (System.Exception e)
      {
        string _str = "Unable to decrypt: " + PgpException.GetMessage(e);
        throw new PgpException(e, 665, _str);
      }
    }
    /// <summary>
    /// Passes the signature to the processor as an encoded DetachedSignatureData setting and checks
    /// data against it. Returns true whenever DecryptDetached completes without throwing.
    /// </summary>
    private bool pgpcom_verify_data(byte[] data, byte[] signature)
    {
      try
      {
        DoPGPComSettings(_pgpcom);

        string params_ = "DetachedSignatureData=" + StringHelper.BytesToText(StringHelper.Encode(8, signature));
        _pgpcom.ApplyConfig(params_);
        _pgpcom.SetDetached(true);
        _pgpcom.SetInputMessage(data);
        _pgpcom.DecryptDetached();
        return true;
      }
      catch (System.Exception e)
      {
        string _str = "Unable to decrypt: " + PgpException.GetMessage(e);
        throw new PgpException(e, 665, _str);
      }
    }

		//
		// Callback handling.
		//
		public void RaiseFiles(string str, string sConversation, string[] fingerprint)
    {
			if (_callback != null)
        _callback.RaiseFiles(str, sConversation, fingerprint);
		}
		/// <summary>
		/// When no user id was configured, the reported name is added to _pgpcom's first signing
		/// key before the call is forwarded.
		/// </summary>
		public void RaiseEntry(string recipientName, string type)
		{
			if (StringHelper.IsNullOrEmpty(_userId)
				&& _pgpcom.GetSigningKeys().GetCount() > 0)
        ((PgpKeyManager)_pgpcom.GetSigningKeys().ItemAt(0)).AddUserId(recipientName);
			if (_callback != null)
        _callback.RaiseEntry(recipientName, type);
		}
		/// <summary>
		/// When no recipient user id was configured, the key name is added to _pgpcom's first
		/// verification key before the call is forwarded.
		/// </summary>
		public void RaiseItem(string keyName, string type, string detail)
		{
			if (StringHelper.IsNullOrEmpty(_recipientUserId) 
				&& _pgpcom.GetVerificationKeys().GetCount() > 0)
        ((PgpKeyManager)_pgpcom.GetVerificationKeys().ItemAt(0)).AddUserId(keyName);
			if (_callback != null)
        _callback.RaiseItem(keyName, type, detail);
		}
		public void RaiseWarning(string description, int code)
		{
			if (_callback != null)
        _callback.RaiseWarning(description, code);
		}
		public void RaiseError(string description)
		{
			if (_callback != null)
        _callback.RaiseError(description);
		}
		public void RaiseBytes(long progressId, int progressType, int callback, bool[] success)
		{
			if (_callback != null)
        _callback.RaiseBytes(progressId, progressType, callback, success);
		}
	}
}
