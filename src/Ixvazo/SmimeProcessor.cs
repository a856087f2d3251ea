/*
 * Builds a layered S/MIME output stream. CreateOutputStream wraps the caller's input in a
 * MIC-computing stream, then adds compression, signing, compression and encryption stages as
 * requested, each optionally wrapped in base64 armor and a debug tap, and records the MIME headers
 * of the outermost stage. The setters fill the shared fields those stages read, so they must be
 * called before CreateOutputStream, and GetSyncLock resets most of them. The digest accessors read
 * the MIC stream that CreateOutputStream creates, so they work only after it. SignData gives a
 * one-shot signature over a byte array using the same certificate and hash settings.
 */
using System;
using System.Globalization;

namespace Ixvazo
{
	internal sealed class SmimeProcessor: ExpectSession
	{
		internal SmimeProcessor(object owner) : base(owner)
		{ }

		/// <summary>
		/// Restores the option fields to their defaults, with digestName back to sha256. It leaves
		/// contentTypeOid, signerName, signerVersion, encryptionFlags, attributeFlags and
		/// decodeInput as they are. recipients gets a fresh list, but certificates is cleared in
		/// place, so a list handed in through SetCertificates is emptied for its owner too.
		/// micStream becomes null, so the digest getters fail until CreateOutputStream runs again.
		/// </summary>
		public void GetSyncLock()
		{
			opaque = false;
			compress = false;
			signDetached = true;
			encrypt = false;
			paddingEnabled = false;
			includeCerts = true;
			includeChain = true;
			omitCerts = false;
			sign = false;
			compressFirst = false;
			streaming = true;
			digestName = "sha256";
			secret = "";
			certificateName = "";
			canonicalized = false;
			mimeHeaders = "";
			cipherOid = "";
			keyLength = 0;
			hashName = "";
			recipients = new ObjectList();
			certificates.Clear();
			micStream = null;
			debugLog = null;
		}

		/// <summary>
		/// Reads the current MIC stream, which is null before the first CreateOutputStream and
		/// after GetSyncLock. When compression runs first, this is the stream over the compressed
		/// layer, not the raw input.
		/// </summary>
		public byte[] GetEncoderHeader()
		{
			return micStream.GetDigestBytes();
		}

		public byte[] StartTimeoutClock()
		{
			return micStream.GetDigest();
		}

		public ObjectList GetRecordFile()
		{
			return recipients;
		}

		public void SetRecipients(ObjectList value)
		{
			recipients = value;
		}

		/// <summary>
		/// Returns slot 0 of certificates, or null for an empty list. It also returns null when
		/// slot 0 holds the null that SetSecondCertificate pads with.
		/// </summary>
		public CertificateManager2 IsReady()
		{
			if (certificates.GetCount() <= 0)
			{
				return null;
			}
			return (CertificateManager2)certificates.Get(0);
		}

		public CertificateManager2 GetCharsetModeValue()
		{
			if (certificates.GetCount() <= 1)
			{
				return null;
			}
			return (CertificateManager2)certificates.Get(1);
		}

		/// <summary>
		/// Ignores null and pads the list with nulls up to two entries so slot 1 exists. For
		/// example, on an empty list it adds null, null and then sets slot 1, leaving slot 0 null
		/// until SetFirstCertificate runs.
		/// </summary>
		public void SetSecondCertificate(CertificateManager2 certificate)
		{
			if (certificate != null)
			{
				while (certificates.GetCount() < 2)
				{
					certificates.Add(null);
				}
				certificates.Set(certificate, 1);
			}
		}

		/// <summary>
		/// Ignores null; appends on an empty list, otherwise replaces slot 0.
		/// </summary>
		public void SetFirstCertificate(CertificateManager2 certificate)
		{
			if (certificate != null)
			{
				if (certificates.GetCount() == 0)
				{
					certificates.Add(certificate);
				}
				else
				{
					certificates.Set(certificate, 0);
				}
			}
		}

		public void SetCertificates(ObjectList value)
		{
			certificates = value;
		}

		public ObjectList AttachCurrentThread()
		{
			return certificates;
		}

		public int IsLegacyPlatformSecurity()
		{
			return signerVersion;
		}

		public void SetSignerVersion(int value)
		{
			signerVersion = value;
		}

		public int GetAbsoluteTimeout()
		{
			return encryptionFlags;
		}

		public void SetEncryptionFlags(int value)
		{
			encryptionFlags = value;
		}

		public void SetHashOid(string value)
		{
			contentTypeOid = value;
		}

		public string UpdateDelayClock()
		{
			return contentTypeOid;
		}

		public int GetAttributeFlags()
		{
			return attributeFlags;
		}

		public void SetAttributeFlags(int value)
		{
			attributeFlags = value;
		}

		/// <summary>
		/// Turns the stored OID back into a name and, for AES or RC2, appends CBC and the key
		/// length. For example, if the map names the OID AES and keyLength is 256, the result is
		/// AESCBC256; other names come back as the map gives them.
		/// </summary>
		public string GetCipherSpec()
		{
			string name = AlgorithmOidMap.OidToName(cipherOid);
			if (!StringHelper.IsEmpty(name))
			{
				if (StringHelper.EqualsIgnoreCase(name, "AES") || StringHelper.EqualsIgnoreCase(name, "RC2"))
				{
					name += "CBC" + keyLength;
				}
			}
			return name;
		}

		/// <summary>
		/// Accepts either a name such as "AESCBC256" or an OID, case-insensitively. A bare RC2 OID
		/// names no key length. An unmatched cipher leaves keyLength 0, which is then raised to
		/// 128 only for the RC2 and AES-128 OIDs.
		/// </summary>
		public void ParseIntLenient(string cipher)
		{
			// A null cipher throws a NullReferenceException here, before any field changes.
			cipher = cipher.ToUpper(CultureInfo.InvariantCulture);
			cipherOid = StringHelper.NormalizePath(cipher);
			if (cipherOid.Equals("RC2CBC40"))
			{
				keyLength = 40;
			}
			else if (cipherOid.Equals("RC2CBC64"))
			{
				keyLength = 64;
			}
			else if (cipherOid.Equals("RC2CBC128"))
			{
				keyLength = 128;
			}
			else if (cipherOid.Equals("AESCBC128") || cipherOid.Equals("2.16.840.1.101.3.4.1.2"))
			{
				keyLength = 128;
			}
			else if (cipherOid.Equals("AESCBC192") || cipherOid.Equals("2.16.840.1.101.3.4.1.22"))
			{
				keyLength = 192;
			}
			else if (cipherOid.Equals("AESCBC256") || cipherOid.Equals("2.16.840.1.101.3.4.1.42"))
			{
				keyLength = 256;
			}
			else
			{
				keyLength = 0;
			}
			// From here cipherOid holds an OID rather than a name. The key length has to be chosen
			// above because the name is gone after this step; for example, AESCBC192 sets
			// keyLength 192 and is then replaced by its OID.
			cipherOid = AlgorithmOidMap.NameToOid(cipherOid);
			if (cipherOid.Equals("1.2.840.113549.3.2") || cipherOid.Equals("2.16.840.1.101.3.4.1.2"))
			{
				if (keyLength == 0)
				{
					keyLength = 128;
				}
			}
		}

		public bool IsPaddingEnabled()
		{
			return paddingEnabled;
		}

		public void SetPaddingEnabled(bool value)
		{
			paddingEnabled = value;
		}

		/// <summary>
		/// Sets decodeInput, which makes CreateOutputStream undo a base64 or quoted-printable
		/// transfer encoding named in the input headers.
		/// </summary>
		public void SetUseCustomAwtEventQueue(bool value)
		{
			decodeInput = value;
		}

		public void SetDigestName(string value)
		{
			digestName = value;
		}

		public string GetDigestName()
		{
			return digestName;
		}

		public string GetSecret()
		{
			return secret;
		}

		/// <summary>
		/// Stores the value in secret, which is later handed to EncryptingStream.
		/// </summary>
		public void SetEncoding(string value)
		{
			secret = value;
		}

		/// <summary>
		/// Stores the certificate name that is later passed to EncryptingStream.
		/// </summary>
		public void PassThrough(string value)
		{
			certificateName = value;
		}

		public string GetCertificateName()
		{
			return certificateName;
		}

		public bool IsOpaque()
		{
			return opaque;
		}

		public void SetOpaque(bool value)
		{
			opaque = value;
		}

		public void SetSignDetached(bool value)
		{
			signDetached = value;
		}

		public void SetIncludeCerts(bool value)
		{
			includeCerts = value;
		}

		public void SetIncludeChain(bool value)
		{
			includeChain = value;
		}

		public void SetOmitCerts(bool value)
		{
			omitCerts = value;
		}

		public string GetHashName()
		{
			return hashName;
		}

		public void SetHashName(string value)
		{
			hashName = value;
		}

		/// <summary>
		/// Forwards to the current MIC stream, so CreateOutputStream must have run first.
		/// </summary>
		public void SetEncoderParts(string part1, string part2, string part3, string part4)
		{
			micStream.SetMdnData(part1, part2, part3, part4);
		}

		public string GetMimeHeaders()
		{
			return mimeHeaders;
		}

		public bool IsCompressFirst()
		{
			return compressFirst;
		}

		public void SetCompressFirst(bool value)
		{
			compressFirst = value;
		}

		public void SetDebugLog(IStreamBuffer value)
		{
			debugLog = value;
		}

		/// <summary>
		/// Tap streams are added only when this holds; a log that is set but disabled adds no taps.
		/// </summary>
		public bool IsLogging()
		{
			return debugLog != null && debugLog.GetEnabled();
		}

		public bool IsStreaming()
		{
			return streaming;
		}

		public void SetStreaming(bool value)
		{
			streaming = value;
		}

		public void SetCanonicalized(bool value)
		{
			canonicalized = value;
		}

		public bool IsCanonicalized()
		{
			return canonicalized;
		}

		public void SetSignerName(string value)
		{
			signerName = value;
		}

		/// <summary>
		/// Each stage wraps the one before it, so the returned stream is the outermost layer. The
		/// armor flag is recomputed per stage so base64 is applied only to the outermost layer.
		/// </summary>
		public ByteStream2 CreateOutputStream(ByteStream2 input, bool doEncrypt, bool doCompress, bool doSign, string headers, bool base64, int hashAlgorithm)
		{
			if (!StringHelper.IsEmpty(headers))
			{
				Log(debugLog, 2, "Input headers: " + headers);
			}
			bool armor = base64;
			encrypt = doEncrypt;
			compress = doCompress;
			sign = doSign;
			// A hashAlgorithm of 0 means use hashName. An empty or unrecognized name throws before
			// any stream is built.
			if (doSign && hashAlgorithm == 0)
			{
				hashAlgorithm = GetHashAlgorithmId(hashName);
			}
			if (IsLogging())
			{
				input = new TapStream(input, debugLog, ".input", headers);
			}
			// Matching is a lower-case substring test with exactly one space after the colon.
			// headers must not be null here, since ToLower is called on it.
			if (decodeInput)
			{
				if (headers.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: base64"))
				{
					input = new Base64ArmorStream(input);
				}
				else if (headers.ToLower(CultureInfo.InvariantCulture).Contains("content-transfer-encoding: quoted-printable"))
				{
					input = new QuotedPrintableEncoder(input);
				}
			}
			// The MIC stream sits directly over the possibly decoded input, so its digest covers
			// content after transfer decoding.
			micStream = new MicCalculatingStream(input, headers, hashAlgorithm);
			ByteStream2 output = micStream;
			// Cleared so each call reports only the headers of the stages it builds;
			// compression-first therefore receives empty headers.
			mimeHeaders = "";
			if (doCompress && compressFirst)
			{
				Log(debugLog, 2, "Compression enabled");
				Log(debugLog, 1, "Beginning compression");
				output = new CompressionStream(output, mimeHeaders, debugLog);
				// Armor is applied only when this is the outermost layer, that is, when neither
				// signing nor encryption follows.
				armor = base64 && !doSign && !doEncrypt;
				mimeHeaders = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				mimeHeaders += "Content-Disposition: attachment; filename=smime.p7z\r\n";
				mimeHeaders = mimeHeaders + "Content-Transfer-Encoding: " + (armor ? "base64" : "binary") + "\r\n\r\n";
				if (armor)
				{
					output = new Base64ArmorStream(output);
				}
				if (IsLogging())
				{
					output = new TapStream(output, debugLog, ".compress", mimeHeaders);
				}
				// The MIC stream is rebuilt over the compressed layer, so signing below reads and
				// digests the compressed form, and the digest getters then report that digest.
				micStream = new MicCalculatingStream(output, mimeHeaders, hashAlgorithm);
			}
			if (doSign)
			{
				string micAlgorithm = GetHashAlgorithmName(hashAlgorithm);
				// The non-detached branch armors when nothing wraps the signature: no encryption
				// and no compression afterwards.
				armor = base64 && !doEncrypt && (!doCompress || compressFirst);
				Log(debugLog, 1, "Beginning signing");
				if (signDetached)
				{
					Log(debugLog, 2, "Signature detached");
					// The same boundary value goes into both SigningStream and the multipart
					// header.
					string boundary = GenerateBoundary();
					Log(debugLog, 2, "Generated boundary: " + boundary);
					// Reads from micStream, which is either the raw-input MIC stream or, after
					// compression first, the one over the compressed layer.
					output = new SigningStream(micStream, boundary, opaque, includeCerts, includeChain, omitCerts, hashAlgorithm, certificates, streaming, canonicalized, signerVersion);
					((SigningStream)output).SetContentType(contentTypeOid);
					((SigningStream)output).SetStreaming(attributeFlags != 0);
					((SigningStream)output).SetSmimeCapabilities(signerName);
					mimeHeaders = "MIME-Version: 1.0\r\n";
					// micalg comes from GetHashAlgorithmName, so for example id 4 gives sha-256;
					// an id outside 1 to 6 leaves it empty.
					mimeHeaders = mimeHeaders + "Content-Type: multipart/signed; protocol=\"application/pkcs7-signature\"; micalg=" + micAlgorithm + "; boundary=\"" + boundary + "\"\r\n\r\n";
				}
				else
				{
					Log(debugLog, 2, "Signature non-detached");
					output = new CmsSigningStream(micStream, includeCerts, includeChain, omitCerts, hashAlgorithm, certificates, streaming, canonicalized, signerVersion, contentTypeOid, debugLog);
					mimeHeaders = "Mime-Version: 1.0\r\n";
					mimeHeaders += "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n";
					if (armor)
					{
						mimeHeaders += "Content-Transfer-Encoding: base64\r\n";
					}
					mimeHeaders += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
					if (armor)
					{
						output = new Base64ArmorStream(output);
					}
				}
				if (IsLogging())
				{
					output = new TapStream(output, debugLog, ".sign", mimeHeaders);
				}
			}
			if (doCompress && !compressFirst)
			{
				Log(debugLog, 2, "Compression enabled");
				Log(debugLog, 1, "Beginning compression");
				// Hands the compression stream the headers of the stage it wraps: the signing
				// headers, or empty ones when signing is off.
				output = new CompressionStream(output, mimeHeaders, debugLog);
				armor = base64 && !doEncrypt;
				mimeHeaders = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				mimeHeaders += "Content-Disposition: attachment; filename=smime.p7z\r\n";
				mimeHeaders = mimeHeaders + "Content-Transfer-Encoding: " + (armor ? "base64" : "binary") + "\r\n\r\n";
				if (armor)
				{
					output = new Base64ArmorStream(output);
				}
				if (IsLogging())
				{
					output = new TapStream(output, debugLog, ".compress", mimeHeaders);
				}
			}
			if (doEncrypt)
			{
				Log(debugLog, 1, "Beginning encryption");
				// The recipient count comes from the list itself. cipherOid and keyLength are
				// whatever ParseIntLenient last set, which are empty and 0 by default or after
				// GetSyncLock.
				output = new EncryptingStream(output, mimeHeaders, recipients, recipients.GetCount(), cipherOid, keyLength, paddingEnabled, digestName, secret, certificateName, encryptionFlags, debugLog);
				mimeHeaders = "Mime-Version: 1.0\r\n";
				mimeHeaders += "Content-Type: application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\"\r\n";
				// Armor follows base64 directly here because encryption is always the outermost
				// stage.
				if (base64)
				{
					mimeHeaders += "Content-Transfer-Encoding: base64\r\n";
				}
				mimeHeaders += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
				if (base64)
				{
					output = new Base64ArmorStream(output);
				}
				if (IsLogging())
				{
					output = new TapStream(output, debugLog, ".encrypt", mimeHeaders);
				}
			}
			return output;
		}

		/// <summary>
		/// Hashes the data first and passes only the digest to CreateSignedData, with the same
		/// certificate and signer settings as the streaming path. hashName must be a recognized
		/// name or OID, or a PgpException is thrown before signing; crypto failures are rewrapped
		/// as PgpException.
		/// </summary>
		public byte[] SignData(byte[] data)
		{
			try
			{
				int algorithm = GetHashAlgorithmId(hashName);
				return SigningStream.CreateSignedData(HashComputer.ComputeHash2(GetHashAlgorithmName(algorithm), data), certificates, algorithm, includeCerts, includeChain, omitCerts, streaming, canonicalized, signerVersion, contentTypeOid, debugLog, "");
			}
			catch (CryptoException2 ex)
			{
				throw new PgpException(ex);
			}
		}

		/// <summary>
		/// Maps a name or OID to the numeric id the streams use: 1 sha1, 2 md5, 3 sha-224, 4
		/// sha-256, 5 sha-384, 6 sha-512. Names match ignoring case but only in the listed
		/// spellings, so sha256 without the hyphen is rejected, while OIDs must match exactly. A
		/// null name throws a NullReferenceException at the first OID check.
		/// </summary>
		private static int GetHashAlgorithmId(string algorithm)
		{
			int n = 0;
			if (string.Compare(algorithm, "sha1", true) == 0 || string.Compare(algorithm, "sha-1", true) == 0 || algorithm.Equals("1.3.14.3.2.26"))
			{
				n = 1;
			}
			else if (string.Compare(algorithm, "md5", true) == 0 || algorithm.Equals("1.2.840.113549.2.5"))
			{
				n = 2;
			}
			else if (string.Compare(algorithm, "sha-256", true) == 0 || algorithm.Equals("2.16.840.1.101.3.4.2.1"))
			{
				n = 4;
			}
			else if (string.Compare(algorithm, "sha-384", true) == 0 || algorithm.Equals("2.16.840.1.101.3.4.2.2"))
			{
				n = 5;
			}
			else if (string.Compare(algorithm, "sha-512", true) == 0 || algorithm.Equals("2.16.840.1.101.3.4.2.3"))
			{
				n = 6;
			}
			else if (string.Compare(algorithm, "sha-224", true) == 0 || algorithm.Equals("2.16.840.1.101.3.4.2.4"))
			{
				n = 3;
			}
			else
			{
				throw new PgpException(ErrorCodes.ErrorCode194, "Unrecognized hash algorithm.");
			}
			return n;
		}

		/// <summary>
		/// Inverse of GetHashAlgorithmId for ids 1 to 6. It returns the hyphenated names that both
		/// the micalg header and HashComputer receive; any other id yields an empty string.
		/// </summary>
		private static string GetHashAlgorithmName(int algorithm)
		{
			string result = "";
			if (algorithm == 1)
			{
				result = "sha1";
			}
			else if (algorithm == 2)
			{
				result = "md5";
			}
			else if (algorithm == 4)
			{
				result = "sha-256";
			}
			else if (algorithm == 5)
			{
				result = "sha-384";
			}
			else if (algorithm == 6)
			{
				result = "sha-512";
			}
			else if (algorithm == 3)
			{
				result = "sha-224";
			}
			return result;
		}

		/// <summary>
		/// The boundary is derived from this instance's hash code, so repeated calls on one
		/// processor give the same boundary. A PgpException from setting the mode or encoding is
		/// caught, and the text is still built from whatever the encoder then holds.
		/// </summary>
		private string GenerateBoundary()
		{
			byte[] bytes = StringHelper.wN(GetHashCode());
			AuthEncodingStream encoder = new AuthEncodingStream(null, new object());
			encoder.SetInput(bytes);
			try
			{
				encoder.SetMode(1);
				encoder.Encode(2);
			}
			catch (PgpException)
			{
			}
			return "boundary" + StringHelper.ToText(encoder.GetEncoded());
		}

		/// <summary>
		/// Reports only when a log is set and enabled and its status is at least the message level.
		/// With LevelBasic 1 and LevelDetailed 2, a status of 1 shows the Beginning messages but
		/// not the detail lines.
		/// </summary>
		private static void Log(IStreamBuffer log, int level, string message)
		{
			if (log != null && log.GetStatus() >= level && log.GetEnabled())
			{
				log.Report(level, message, "INFO");
			}
		}
		/// <summary>
		/// Suffixes passed to TapStream to tag each stage's logged data.
		/// </summary>
		public const string InputSuffix = ".input";
		public const string EncryptSuffix = ".encrypt";
		public const string CompressSuffix = ".compress";
		public const string SignSuffix = ".sign";
		public const int LevelOff = 0;
		public const int LevelBasic = 1;
		public const int LevelDetailed = 2;
		private bool signDetached = true;
		private bool opaque;
		private bool includeCerts = true;
		private bool includeChain = true;
		private bool compress;
		private bool streaming = true;
		private bool encrypt;
		private bool paddingEnabled;
		private bool omitCerts;
		private bool sign;
		private bool compressFirst;
		private bool decodeInput;
		private string digestName = "sha256";
		private string secret = "";
		private string certificateName = "";
		/// <summary>
		/// Passed to both signing streams and to SignData; GetSyncLock does not reset it.
		/// </summary>
		private string contentTypeOid = "1.2.840.113549.1.7.1";
		private bool canonicalized;
		private string signerName = "";
		private string mimeHeaders = "";
		private string cipherOid = "";
		private int keyLength;
		private string hashName = "";
		private ObjectList recipients = new ObjectList();
		private ObjectList certificates = new ObjectList();
		private int signerVersion;
		private int encryptionFlags;
		private int attributeFlags;
		/// <summary>
		/// Set by CreateOutputStream to the stream the signer reads, and reset to null by
		/// GetSyncLock.
		/// </summary>
		private MicCalculatingStream micStream;
		private IStreamBuffer debugLog;
	}
}
