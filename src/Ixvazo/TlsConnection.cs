/*
 * Runs one side of an SSL 3.0 to TLS 1.3 connection over a byte transport supplied by an
 * IStreamCodec. Received bytes enter through ReceiveRecordBytes, or through
 * ProcessHandshakeFragment when they carry no record headers. They are cut into records, decrypted
 * once read keys are active, and dispatched by content type, and handshake messages go through
 * ProcessHandshakeMessage to per-message handlers that parse, check and answer through the Send
 * methods. Outgoing bytes are framed by SendRecord, encrypted by SendEncryptedRecord once write
 * keys exist, and handed to the handler by Write, optionally batched in outputBuffer.
 * pendingSession gathers parameters and keys during a handshake, activeSession holds the keys in
 * use, the integer state enforces message order, and handshakeMessages holds the transcript that
 * Finished, CertificateVerify and the TLS 1.3 secrets are computed over.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Net;

namespace Ixvazo
{
	/// <summary>
	/// Sends are serialized on sendLock, and the joining of received bytes is serialized on
	/// receiveLock. The handshake fields are read and written from both paths.
	/// </summary>
	internal sealed class TlsConnection : IConnectionState
	{
		public const int NoneValue = 0;

		public const int Value1 = 1;

		public const int Value2 = 2;

		public const int Value3 = 3;

		public const int Value4 = 4;

		public const int Value8 = 8;

		/// <summary>
		/// Value that CompleteHandshake sets as the literal 10. IsHandshakeInProgress treats it and
		/// StateClosed as the only states that are not handshaking.
		/// </summary>
		public const int StateEstablished = 10;

		/// <summary>
		/// Set after a close alert is sent or received. In this state ProcessRecord hands incoming
		/// bytes to the handler without decoding them, and SendData writes raw bytes.
		/// </summary>
		public const int StateClosed = 20;

		/// <summary>
		/// ProcessServerHello stores the literal 30 after a TLS 1.3 ServerHello that is not a
		/// retry. EncryptedExtensions is parsed from there.
		/// </summary>
		public const int StateHelloSent = 30;

		/// <summary>
		/// ProcessEncryptedExtensions stores the literal 31. A TLS 1.3 CertificateRequest is
		/// accepted only in this state, and a TLS 1.3 Certificate in this state or in state 3.
		/// </summary>
		public const int StateExtensionsParsed = 31;

		/// <summary>
		/// Largest plaintext per record. SendApplicationData splits on the literal 16384, the same
		/// size opens the output buffer, and it caps the CA name list in SendCertificateRequest.
		/// </summary>
		public const int MaxFragmentLength = 16384;

		public const int ErrorFlagsMask = 19456;

		public const int ErrorCodeHandshake = 276;

		public const int ErrorCodeProtocol = 278;

		public const int ErrorCodeCertChain = 279;

		public const int ErrorCodeCertificate = 280;

		public const int ErrorCodeRecord = 286;

		public const int ProtocolMask = 12;

		/// <summary>
		/// Each version owns two bits of protocolFlags, and the Supports methods test whether
		/// either bit is set. With the default 65535 every version is reported as enabled, while a
		/// value of exactly 12288 enables only TLS 1.3.
		/// </summary>
		public const int Ssl3Mask = 48;

		public const int Tls10Mask = 192;

		public const int Tls11Mask = 768;

		public const int Tls12Mask = 3072;

		public const int Tls13Mask = 12288;

		/// <summary>
		/// Comma list of hash-signature pairs. ParseSignatureAlgorithms turns it into two-byte
		/// codes for the TLS 1.2 signature algorithms extension, which is type 13.
		/// </summary>
		public const string DefaultTls12SignatureAlgorithms = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";

		/// <summary>
		/// Scheme names that TlsUtilities.SignatureSchemeId converts to ids.
		/// ValidateTls13SignatureAlgorithms accepts only entries found in this same list.
		/// </summary>
		public const string DefaultTls13SignatureAlgorithms = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";

		/// <summary>
		/// Groups offered and accepted for ECDHE below TLS 1.3. ValidateSupportedGroups uses the
		/// same list when tls13 is false.
		/// </summary>
		public const string DefaultEcdhGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";

		/// <summary>
		/// Complete set of TLS 1.3 group names. A group picked by a HelloRetryRequest must resolve
		/// to one of them, or the handshake fails.
		/// </summary>
		public const string AllNamedGroups = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";

		/// <summary>
		/// Groups for which BuildClientExtensions creates a key pair and sends a share in the first
		/// ClientHello. The other offered groups are only listed.
		/// </summary>
		public const string DefaultKeyShareGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";

		private const long ReservedFlag = 1073741824L;

		/// <summary>
		/// Bytes left after the last complete record or handshake message. They are put in front of
		/// the next input under receiveLock.
		/// </summary>
		private byte[] pendingInput;

		/// <summary>
		/// Session whose read and write states protect records right now. It stays null until the
		/// first switch of keys.
		/// </summary>
		private TlsSession activeSession;

		/// <summary>
		/// Session being negotiated. Handlers fill in its version, randoms, suite, key agreement
		/// and secrets before it is adopted into activeSession or copied there.
		/// </summary>
		private TlsSession pendingSession;

		/// <summary>
		/// Handshake position that each message handler checks. Besides the named constants, values
		/// 0 to 8 are set along the way, as described at each handler.
		/// </summary>
		private int state;

		/// <summary>
		/// Transcript of handshake message bytes in the order sent and received. It is hashed for
		/// Finished, CertificateVerify and the TLS 1.3 secrets, and set to null when the handshake
		/// completes.
		/// </summary>
		private ByteBuffer4 handshakeMessages;

		private bool requireClientCertificate;

		private CertificateManager2 localCertificate;

		/// <summary>
		/// Client-side cache entry written at ChangeCipherSpec. CreateSession offers its id again
		/// when it is valid, resumption is allowed and its lookup key matches serverName.
		/// </summary>
		private CacheEntry cachedSession;

		/// <summary>
		/// When false, ProcessCertificate stops after the first certificate in the received list.
		/// </summary>
		private bool keepReadingCertificates;

		private bool resumed;

		private CertificateCache sessionStore;

		private string serverName;

		/// <summary>
		/// Non-null only between BeginBuffering and FlushBuffered. Write appends to it meanwhile,
		/// so several handshake records reach the handler in one call.
		/// </summary>
		private ByteBuffer4 outputBuffer;

		/// <summary>
		/// Decrypted application data that the handler has not accepted yet. It is drained by
		/// ReadBufferedInput or by the next delivery.
		/// </summary>
		private byte[] receivedData;

		/// <summary>
		/// Raw bytes of a handshake message that runs past the end of its record, taken from the
		/// message header onward. ProcessRecord joins it with the body of the next record.
		/// </summary>
		private byte[] partialHandshake;

		/// <summary>
		/// Passed to certificate verification. When bit 0x80000000 is clear, a client also passes
		/// serverName for the check.
		/// </summary>
		private int validationFlags;

		private bool allowWeakKeys;

		private bool verboseLogging;

		private bool logPackets;

		private bool checkCrl;

		private bool isTls13;

		/// <summary>
		/// Error given to OnSslHandshakeDone when the writer is a SecureTcpClient. It is null after
		/// a successful handshake.
		/// </summary>
		protected internal PgpException LastError;

		/// <summary>
		/// Transport and event sink: it sends bytes, takes decrypted data, and receives error and
		/// completion callbacks.
		/// </summary>
		private IStreamCodec handler;

		/// <summary>
		/// Receives log lines and the final say on server certificates. Its presence also lets
		/// WaitForHandshake pump the handler loop.
		/// </summary>
		private IBaseWriter2 writer;

		/// <summary>
		/// Hook used when a ClientHello is being answered. It may replace the local certificate and
		/// has the final say on client certificates.
		/// </summary>
		private IPayloadEncoder encoder;

		/// <summary>
		/// When true, handshake messages skip record framing and are written as they are,
		/// ProcessFinished switches the read keys itself, and a ClientHello carries quicParameters.
		/// </summary>
		private bool pendingEncryption;

		/// <summary>
		/// TLS 1.3 secrets exposed through getters. DeriveHandshakeSecrets sets the two handshake
		/// secrets, and DeriveTrafficSecrets sets the two traffic secrets below.
		/// </summary>
		private byte[] clientHandshakeSecret;

		private byte[] serverHandshakeSecret;

		private byte[] clientTrafficSecret;

		private byte[] serverTrafficSecret;

		/// <summary>
		/// Raw bytes for extension 57. They are sent in a ClientHello when pendingEncryption is set
		/// and replaced by the peer's value from EncryptedExtensions.
		/// </summary>
		private byte[] quicParameters;

		/// <summary>
		/// When true, AttachHandler sends a ClientHello at once. When false, the connection waits
		/// for one in state 2.
		/// </summary>
		private bool clientMode = true;

		private object sendLock = new object();

		private object receiveLock = new object();

		private bool allowSessionResumption = true;

		/// <summary>
		/// Bit set of enabled protocol versions, tested through the masks described above.
		/// </summary>
		private int protocolFlags = 65535;

		/// <summary>
		/// Stored upper-cased by its setter and passed to suite filtering and selection.
		/// </summary>
		private string peerHostPattern = "*";

		private bool allowRenegotiation = true;

		private string tls12SignatureAlgorithms = "sha512-ecdsa,sha512-rsa,sha512-dsa,sha384-ecdsa,sha384-rsa,sha384-dsa,sha256-ecdsa,sha256-rsa,sha256-dsa,sha224-ecdsa,sha224-rsa,sha224-dsa,sha1-ecdsa,sha1-rsa,sha1-dsa";

		private string applicationProtocols = "";

		/// <summary>
		/// Application protocol names taken from extension 16 of the peer's hello or
		/// EncryptedExtensions. AttachHandler resets it to empty.
		/// </summary>
		private string negotiatedProtocol = "";

		/// <summary>
		/// Size handed to DhAgreement.InitializeGroup when the server creates finite-field DH
		/// parameters.
		/// </summary>
		private int dhKeySize = 1024;

		private string supportedGroups = "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1";

		private bool useExtendedMasterSecret = true;

		private string localCertificateSubject = "";

		private string crlPath = "";

		/// <summary>
		/// Versions listed in the last versions extension we sent. A TLS 1.3 ServerHello must pick
		/// one of them, or Fail is called.
		/// </summary>
		private ObjectList offeredVersions = new ObjectList();

		/// <summary>
		/// Suite ids sent in the last ClientHello. A TLS 1.3 ServerHello must select one of them.
		/// </summary>
		private int[] offeredCipherSuites = new int[0];

		private string tls13SignatureAlgorithms = "rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448";

		private string tls13NamedGroups = "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192";

		private string keyShareGroups = "ecdhe_x25519,ecdhe_secp256r1,ecdhe_secp384r1,ffdhe_2048,ffdhe_3072";

		/// <summary>
		/// DhAgreement objects created for the key shares we sent. ProcessServerHello keeps the one
		/// whose group matches the server's share.
		/// </summary>
		private ObjectList keyShares = new ObjectList();

		/// <summary>
		/// Group ids listed in the last TLS 1.3 groups extension we built.
		/// </summary>
		private ObjectList offeredGroups = new ObjectList();

		/// <summary>
		/// Already encoded extension bytes, appended unchanged at the end of our ClientHello
		/// extensions.
		/// </summary>
		private byte[] customExtensions = SecurityProvider.EmptyBytes;

		private string certificateStore = "";

		/// <summary>
		/// Filled by CompleteHandshake with the negotiated version, cipher, suite, key size and key
		/// exchange values.
		/// </summary>
		private Hashtable connectionInfo = new Hashtable(6);

		/// <summary>
		/// Verify data of the last Finished we sent. It becomes the body of extension 65281 in
		/// later ClientHellos when TLS 1.3 is disabled.
		/// </summary>
		private byte[] localVerifyData = SecurityProvider.EmptyBytes;

		public TlsConnection(bool clientMode, int validationFlags)
		{
			this.clientMode = clientMode;
			this.validationFlags = validationFlags;
		}

		public bool IsServer()
		{
			return clientMode;
		}

		public void SetVerboseLogging(bool value)
		{
			verboseLogging = value;
		}

		public void SetLocalCertificate(CertificateManager2 value)
		{
			localCertificate = value;
		}

		public void SetRequireClientCertificate(bool value)
		{
			requireClientCertificate = value;
		}

		public object GetSession()
		{
			return cachedSession;
		}

		/// <summary>
		/// Values of any other type are ignored, and the previous entry stays in place.
		/// </summary>
		public void SetSession(object value)
		{
			if (value is CacheEntry)
			{
				cachedSession = (CacheEntry)value;
			}
		}

		public void SetSessionStore(CertificateCache value)
		{
			sessionStore = value;
		}

		public void SetProtocolFlags(int value)
		{
			protocolFlags = value;
		}

		public void SetUseExtendedMasterSecret(bool value)
		{
			useExtendedMasterSecret = value;
		}

		public bool UseExtendedMasterSecret()
		{
			return useExtendedMasterSecret;
		}

		public string GetSupportedGroups()
		{
			return supportedGroups;
		}

		public void SetSupportedGroups(string value)
		{
			supportedGroups = value;
		}

		/// <summary>
		/// Returns the TLS 1.2 signature algorithm list held in tls12SignatureAlgorithms; the
		/// setter below writes the same field.
		/// </summary>
		public string GetDefaultCipherSuites()
		{
			return tls12SignatureAlgorithms;
		}

		public void SetDefaultCipherSuites(string value)
		{
			tls12SignatureAlgorithms = value;
		}

		public string GetTls13SignatureAlgorithms()
		{
			return tls13SignatureAlgorithms;
		}

		public void SetTls13SignatureAlgorithms(string value)
		{
			tls13SignatureAlgorithms = value;
		}

		public string GetTls13NamedGroups()
		{
			return tls13NamedGroups;
		}

		public void SetTls13NamedGroups(string value)
		{
			tls13NamedGroups = value;
		}

		public string GetKeyShareGroups()
		{
			return keyShareGroups;
		}

		public void SetKeyShareGroups(string value)
		{
			keyShareGroups = value;
		}

		public void SetLogPackets(bool value)
		{
			logPackets = value;
		}

		public void SetLocalCertificateSubject(string value)
		{
			localCertificateSubject = value;
		}

		public void SetCrlPath(string value)
		{
			crlPath = value;
		}

		public void SetCheckCrl(bool value)
		{
			checkCrl = value;
		}

		public string GetApplicationProtocols()
		{
			return applicationProtocols;
		}

		public void SetApplicationProtocols(string value)
		{
			applicationProtocols = value;
		}

		public string GetNegotiatedProtocol()
		{
			return negotiatedProtocol;
		}

		public bool AllowWeakKeys()
		{
			return allowWeakKeys;
		}

		public void SetAllowWeakKeys(bool value)
		{
			allowWeakKeys = value;
		}

		public int GetDhKeySize()
		{
			return this.dhKeySize;
		}

		public void SetDhKeySize(int value)
		{
			this.dhKeySize = value;
		}

		public string GetCertificateStore()
		{
			return certificateStore;
		}

		public void SetCertificateStore(string value)
		{
			certificateStore = value;
		}

		public bool SupportsSsl3()
		{
			return (protocolFlags & 48) != 0;
		}

		public bool SupportsTls10()
		{
			return (protocolFlags & 192) != 0;
		}

		public bool SupportsTls11()
		{
			return (protocolFlags & Tls11Mask) != 0;
		}

		public bool SupportsTls12()
		{
			return (protocolFlags & 3072) != 0;
		}

		public bool SupportsTls13()
		{
			return (protocolFlags & 12288) != 0;
		}

		public void SetServerName(string value)
		{
			serverName = value;
		}

		public string GetServerName()
		{
			return serverName;
		}

		public string GetPeerHostPattern()
		{
			return peerHostPattern;
		}

		/// <summary>
		/// Null or empty input becomes the wildcard "*". Upper-casing uses the invariant culture so
		/// the stored pattern does not depend on locale.
		/// </summary>
		public void SetPeerHostPattern(string value)
		{
			if (value == null || value.Length == 0)
			{
				value = "*";
			}
			peerHostPattern = value.ToUpper(CultureInfo.InvariantCulture);
		}

		public bool AllowSessionResumption()
		{
			return allowSessionResumption;
		}

		public void SetAllowSessionResumption(bool value)
		{
			allowSessionResumption = value;
		}

		public bool KeepReadingCertificates()
		{
			return keepReadingCertificates;
		}

		public void SetKeepReadingCertificates(bool value)
		{
			keepReadingCertificates = value;
		}

		public void SetAllowRenegotiation(bool value)
		{
			allowRenegotiation = value;
		}

		public bool AllowRenegotiation()
		{
			return allowRenegotiation;
		}

		public byte[] GetCustomExtensions()
		{
			return customExtensions;
		}

		public void SetCustomExtensions(byte[] value)
		{
			customExtensions = value;
		}

		public bool IsResumed()
		{
			return resumed;
		}

		/// <summary>
		/// True in every state except 10 and 20. A new object starts in state 0, so it counts as
		/// handshaking until CompleteHandshake runs.
		/// </summary>
		public bool IsHandshakeInProgress()
		{
			return state != 10 && !(state == 20);
		}

		public object GetRawSession()
		{
			return null;
		}

		public Hashtable GetConnectionInfo()
		{
			return connectionInfo;
		}

		/// <summary>
		/// Needs activeSession to be set, which first happens at a switch of keys.
		/// </summary>
		public CipherSuite GetReadCipher()
		{
			return activeSession.ReadState.Signer;
		}

		public byte[] GetExporterSecret()
		{
			return null;
		}

		public byte[] GetClientHandshakeSecret()
		{
			return clientHandshakeSecret;
		}

		public byte[] GetServerHandshakeSecret()
		{
			return serverHandshakeSecret;
		}

		public byte[] GetClientTrafficSecret()
		{
			return clientTrafficSecret;
		}

		public byte[] GetServerTrafficSecret()
		{
			return serverTrafficSecret;
		}

		public void SetPendingEncryption(bool value)
		{
			pendingEncryption = value;
		}

		public byte[] GetQuicParameters()
		{
			return quicParameters;
		}

		public void SetQuicParameters(byte[] value)
		{
			quicParameters = value;
		}

		/// <summary>
		/// Clears both sessions and the negotiated protocol. A client then sends its first hello at
		/// once, while a server moves to state 2 to wait for one. A failure is passed to
		/// ReportError and rethrown wrapped in a PgpException.
		/// </summary>
		public void AttachHandler(IStreamCodec value)
		{
			handler = value;
			try
			{
				activeSession = (pendingSession = null);
				negotiatedProtocol = "";
				if (clientMode)
				{
					StartHandshake();
				}
				else
				{
					state = 2;
				}
			}
			catch (Exception e)
			{
				ReportError(e);
				throw new PgpException(e);
			}
		}

		/// <summary>
		/// The first call sends a level 1 alert with description 0, which ProcessAlert treats as
		/// close notify, ignores send failures and marks the connection closed. A later call only
		/// detaches the handler.
		/// </summary>
		public void Close()
		{
			if (state != 20)
			{
				try
				{
					SendAlert(1, 0);
				}
				catch (Exception)
				{
				}
				state = 20;
			}
			else
			{
				handler = null;
			}
		}

		public bool HasPendingInput()
		{
			return receivedData != null;
		}

		/// <summary>
		/// Copies at most count bytes, limited by the room after offset, and keeps the rest.
		/// Example: with 10 bytes pending and count 4 it returns 4, and 6 bytes remain.
		/// receivedData must be non-null, which HasPendingInput reports.
		/// </summary>
		public int ReadBufferedInput(byte[] buffer, int offset, int count)
		{
			count = Math.Min(buffer.Length - offset, count);
			count = Math.Min(receivedData.Length, count);
			SystemUtils.CopyElements(receivedData, 0, buffer, offset, count);
			if (count < receivedData.Length)
			{
				receivedData = StringHelper.CopyRange(receivedData, count, receivedData.Length - count);
			}
			else
			{
				receivedData = null;
			}
			return count;
		}

		/// <summary>
		/// Joins leftover bytes with the new input under receiveLock, then parses outside the lock,
		/// where NextRecord saves any incomplete tail back into pendingInput. Failures are reported
		/// and rethrown as PgpException. An empty input returns without touching anything.
		/// </summary>
		public void ReceiveRecordBytes(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return;
			}
			Exception failure = null;
			ByteBuffer4 input = null;
			lock (receiveLock)
			{
				int pendingLength = pendingInput != null ? pendingInput.Length : 0;
				input = new ByteBuffer4(pendingLength + count);
				if (pendingLength > 0)
				{
					input.AppendBytes(pendingInput);
				}
				input.AppendSegment(buffer, offset, count);
			}
			try
			{
				ProcessRecords(input);
			}
			catch (Exception e)
			{
				failure = e;
			}
			if (failure != null)
			{
				ReportError(failure);
				if (failure is PgpException)
				{
					throw (PgpException)failure;
				}
				throw new PgpException(failure);
			}
			// Checked after the batch, so a close alert received in it makes the handler detach
			// its filter at once.
			if (state == 20 && handler != null)
			{
				handler.SetFilterDetach(true);
			}
		}

		/// <summary>
		/// After close, bytes go straight to the handler without encryption. Otherwise the caller
		/// holds sendLock and pumps until the handshake is finished, then sends the data as
		/// application records.
		/// </summary>
		public void SendData(byte[] buffer, int offset, int count, int mode)
		{
			lock (sendLock)
			{
				if (state == 20 && handler != null)
				{
					handler.SendTagged(buffer, offset, count, mode, count);
					return;
				}
				while (IsHandshakeInProgress())
				{
					WaitForHandshake();
				}
				try
				{
					SendApplicationData(buffer, offset, count, mode);
				}
				catch (Exception e)
				{
					ReportError(e);
					if (e is PgpException)
					{
						throw;
					}
					throw new PgpException(e);
				}
			}
		}

		public void SetCallbacks(object value)
		{
			if (value is IBaseWriter2)
			{
				writer = (IBaseWriter2)value;
			}
			if (value is IPayloadEncoder)
			{
				encoder = (IPayloadEncoder)value;
			}
		}

		/// <summary>
		/// Uses the provider-backed hash when a session is TLS 1.0 or later but neither SSL 3.0 nor
		/// TLS 1.2. activeSession is tested first and pendingSession only if the active one does
		/// not qualify. In every other case CryptoUtilities.CreateHashAlgorithm builds the hash.
		/// </summary>
		private System.Security.Cryptography.HashAlgorithm CreateHash(string name)
		{
			bool useProvider = activeSession != null && activeSession.IsTls10OrLater() && !activeSession.IsSsl30() && !activeSession.IsTls12();
			if (!useProvider)
			{
				useProvider = pendingSession != null && pendingSession.IsTls10OrLater() && !pendingSession.IsSsl30() && !pendingSession.IsTls12();
			}
			if (useProvider)
			{
				return CryptoUtilities.CreateHashFromProvider(name);
			}
			return CryptoUtilities.CreateHashAlgorithm(name);
		}

		/// <summary>
		/// Passes a non-fatal PgpException to the handler's OnTimeout callback, and the code and
		/// text to the writer when it is a SecurityProvider. The handshake carries on.
		/// </summary>
		private void ReportWarning(int code, string message)
		{
			if (handler != null)
			{
				handler.OnTimeout(new PgpException(code, message));
			}
			if (writer != null && writer is SecurityProvider)
			{
				((SecurityProvider)(object)writer).WriteTokenCode(code, message);
			}
		}

		/// <summary>
		/// Wraps any exception as a PgpException and notifies the handler and writer like
		/// ReportWarning does. While state is not 10 it also signals the end of the handshake with
		/// this error. It does not throw.
		/// </summary>
		private void ReportError(Exception exception)
		{
			PgpException error;
			if (exception is PgpException)
			{
				error = (PgpException)exception;
			}
			else
			{
				error = new PgpException(exception);
			}
			if (handler != null)
			{
				handler.OnTimeout(error);
			}
			if (writer != null && writer is SecurityProvider)
			{
				((SecurityProvider)(object)writer).WriteTokenCode(error.GetErrorCode(), exception.Message);
			}
			if (state != 10)
			{
				NotifyHandshakeDone(error);
			}
		}

		private void Log(string message)
		{
			if (writer != null)
			{
				writer.ForwardMessage(message);
			}
		}

		/// <summary>
		/// Lets the writer overrule validation. accept starts true only when status equals
		/// TlsUtilities.ReservedZero, and the writer may change it through the one-element array. A
		/// non-accepting status is put in front of the text: status 5 gives "[5] text". Without a
		/// writer the certificate is accepted.
		/// </summary>
		private bool ValidateServerCertificate(byte[] certificates, CertificateManager2 certificate, uint status, string description)
		{
			if (writer != null)
			{
				bool[] accept = new bool[1] { status == TlsUtilities.ReservedZero };
				if (status != TlsUtilities.ReservedZero)
				{
					description = "[" + StringHelper.ToInvariantString((int)status) + "] " + description;
				}
				writer.ForwardBlob(certificates, certificate.GetSubjectNameText(), certificate.GetCommonName(), description, accept);
				return accept[0];
			}
			return true;
		}

		/// <summary>
		/// error is null on success. The handler's OnFlushComplete runs in both cases.
		/// </summary>
		private void NotifyHandshakeDone(PgpException error)
		{
			if (writer != null && writer is SecureTcpClient)
			{
				SecureTcpClient client = (SecureTcpClient)(object)writer;
				LastError = error;
				client.OnSslHandshakeDone(error);
			}
			if (handler != null)
			{
				handler.OnFlushComplete();
			}
		}

		/// <summary>
		/// Gives the encoder the peer's suite and scheme names together with one-element
		/// certificate arrays that it may overwrite. ProcessClientHello compares the arrays
		/// afterwards to decide whether to replace the certificate.
		/// </summary>
		private void RaistorleLixionRequest(string cipherSuites, string signatureSchemes, int[] storeType, string[] certData, string[] passwords, string[] subjects)
		{
			if (encoder != null)
			{
				encoder.NotifyStrings("", cipherSuites, signatureSchemes, storeType, certData, passwords, subjects);
			}
		}

		/// <summary>
		/// Same decision flow as ValidateServerCertificate, with the encoder deciding on the
		/// client's certificate. Without an encoder the certificate is accepted.
		/// </summary>
		private bool ValidateClientCertificate(byte[] certificates, CertificateManager2 certificate, uint status, string description)
		{
			if (encoder != null)
			{
				bool[] accept = new bool[1] { status == TlsUtilities.ReservedZero };
				if (status != TlsUtilities.ReservedZero)
				{
					description = "[" + StringHelper.ToInvariantString((int)status) + "] " + description;
				}
				encoder.NotifyBlob("", certificates, certificate.GetSubjectNameText(), certificate.GetCommonName(), description, accept);
				return accept[0];
			}
			return true;
		}

		/// <summary>
		/// Runs one pass of the handler loop so that incoming handshake records get processed while
		/// a sender waits.
		/// </summary>
		private void WaitForHandshake()
		{
			if (writer != null)
			{
				handler.PumpLoop();
			}
		}

		private void BeginBuffering()
		{
			outputBuffer = new ByteBuffer4(16384);
		}

		/// <summary>
		/// outputBuffer is cleared before the call so that Write sends directly instead of
		/// appending to itself. Callers run this in finally blocks, so buffered records still go
		/// out when a step throws.
		/// </summary>
		private void FlushBuffered()
		{
			ByteBuffer4 buffered = outputBuffer;
			outputBuffer = null;
			Write(buffered);
		}

		/// <summary>
		/// Splits data into chunks of at most 16384 bytes: 40000 bytes become records of 16384,
		/// 16384 and 7232. Mode 2 also hands a copy of each chunk to handler.SendTag, mode 3 sends
		/// a null tag, and other modes add nothing. The handshake wait repeats before each chunk.
		/// </summary>
		private void SendApplicationData(byte[] buffer, int offset, int count, int mode)
		{
			int remaining = count;
			while (remaining > 0)
			{
				int chunk = Math.Min(16384, remaining);
				while (IsHandshakeInProgress())
				{
					WaitForHandshake();
				}
				SendRecord(23, activeSession.ProtocolVersion, buffer, offset, chunk);
				if (mode == 2 && handler != null)
				{
					byte[] sent = StringHelper.CopyRange(buffer, offset, chunk);
					handler.SendTag(sent);
				}
				else if (mode == 3 && handler != null)
				{
					handler.SendTag(null);
				}
				offset += chunk;
				remaining -= chunk;
			}
		}

		/// <summary>
		/// With pendingEncryption the message goes out without a record header or encryption.
		/// Otherwise it is framed and, once keys exist, encrypted.
		/// </summary>
		private void SendRecord(byte contentType, short version, ByteBuffer4 payload)
		{
			if (pendingEncryption)
			{
				Write(payload);
				if (logPackets)
				{
					LogPacket(payload, null, true);
				}
			}
			else
			{
				SendRecord(contentType, version, payload.GetData(), 0, payload.GetLength());
			}
		}

		/// <summary>
		/// TLS 1.3 records always carry 771 on the wire. The header is type, version and a 2-byte
		/// length, followed by the data. When write keys are ready, the finished plaintext record
		/// is passed to SendEncryptedRecord; otherwise it is written as it is.
		/// </summary>
		private void SendRecord(byte contentType, short version, byte[] data, int offset, int count)
		{
			if (isTls13)
			{
				version = 771;
			}
			ByteBuffer4 record = CreateRecordHeader(contentType, version);
			record.AppendUInt16(count);
			record.AppendSegment(data, offset, count);
			if (activeSession != null && activeSession.IsWriteReady())
			{
				// Rewinds the buffer so that SendEncryptedRecord can parse the header just built.
				record.ResetPosition();
				SendEncryptedRecord(record);
				return;
			}
			Write(record);
			if (logPackets)
			{
				LogPacket(record, null, true);
			}
		}

		/// <summary>
		/// Fills in the 24-bit length, then adds the message to the transcript before sending, so
		/// any hash computed afterwards covers it.
		/// </summary>
		private void SendHandshake(ByteBuffer4 message)
		{
			SetHandshakeLength(message);
			handshakeMessages.AppendBytes(message.GetData());
			SendRecord(22, pendingSession.ProtocolVersion, message);
		}

		/// <summary>
		/// The length excludes the 4-byte header: a 40-byte message gets 36 written at offset 1.
		/// </summary>
		private void SetHandshakeLength(ByteBuffer4 message)
		{
			int length = message.GetLength() - 4;
			message.WriteInt24At(1, length);
		}

		/// <summary>
		/// Sends a level 2 (fatal) alert and then throws, so code after a Fail call in a handler
		/// does not run.
		/// </summary>
		private void Fail(int alert, string message)
		{
			SendAlert(2, alert);
			throw new PgpException(message);
		}

		/// <summary>
		/// Turns a plaintext record into its protected form. TLS 1.3 appends the real content type
		/// to the data and labels the outer record 23. AEAD suites build a nonce and additional
		/// data for each record. Other suites add a MAC, an explicit IV for TLS 1.1 and later block
		/// ciphers, and block padding.
		/// </summary>
		private void SendEncryptedRecord(ByteBuffer4 record)
		{
			byte contentType = record.ReadByte();
			byte innerType = contentType;
			short version = record.ReadInt16();
			if (isTls13)
			{
				contentType = 23;
			}
			int length = record.ReadInt16();
			ByteBuffer4 plain = new ByteBuffer4();
			int ivLength = activeSession.WriteState.Signer.GetIvLength();
			byte[] data = record.ReadBytes(length);
			ByteBuffer4 output;
			if (isTls13)
			{
				LogHexDump("AEAD plainText", data);
				// paddingLength is fixed at 0, so the inner plaintext is the data followed by one
				// content type byte.
				int paddingLength = 0;
				byte[] padded = new byte[data.Length + 1 + paddingLength];
				SystemUtils.CopyElements(data, 0, padded, 0, data.Length);
				padded[data.Length] = innerType;
				for (int i = 0; i < paddingLength; i++)
				{
					padded[data.Length + i + 1] = 0;
				}
				data = padded;
				LogHexDump("AEAD plainTextWithPadding", padded);
			}
			output = CreateRecordHeader(contentType, version);
			if (activeSession.WriteState.Signer.IsAeadCipher())
			{
				ByteBuffer4 nonce = new ByteBuffer4();
				ByteBuffer4 additionalData = new ByteBuffer4();
				// NextCounter advances the write sequence, so every record gets a different nonce
				// and MAC input.
				long sequence = activeSession.WriteState.NextCounter();
				byte[] encrypted;
				if (isTls13)
				{
					// The TLS 1.3 nonce is the stored IV with the sequence XORed into its last 8
					// bytes. The additional data is the outer header with the ciphertext length,
					// which is the data length plus GetPaddingSize.
					byte[] iv = activeSession.WriteState.GetSignature();
					nonce.AppendBytes(XorSequenceNumber(iv, sequence));
					additionalData.AppendByte(contentType);
					additionalData.AppendInt16(version);
					additionalData.AppendUInt16(data.Length + activeSession.WriteState.Signer.GetPaddingSize());
				}
				else
				{
					// Below TLS 1.3 the nonce is the fixed part from GetSignature followed by the
					// 8-byte sequence. The additional data covers the sequence, type, version and
					// plaintext length.
					nonce.AppendBytes(activeSession.WriteState.GetSignature());
					nonce.AppendInt64(sequence);
					additionalData.AppendInt64(sequence);
					additionalData.AppendByte(contentType);
					additionalData.AppendInt16(version);
					additionalData.AppendUInt16(length);
				}
				activeSession.WriteState.Signer.ProcessAad(nonce.ToArray(), additionalData.ToArray(), null);
				if (verboseLogging)
				{
					LogHexDump("AEAD encrypt Nonce", nonce.ToArray());
					LogHexDump("AEAD encrypt additional_data", additionalData.ToArray());
					LogHexDump("AEAD encrypt Key", activeSession.WriteState.Signer.GetKeyBytes());
				}
				encrypted = activeSession.WriteState.Signer.EncryptBlock(data);
				LogHexDump("AEAD encrypted data+tag", encrypted);
				if (isTls13)
				{
					output.AppendUInt16(encrypted.Length);
					output.AppendBytes(encrypted);
				}
				else
				{
					// The record length counts the 8-byte explicit sequence that precedes the
					// ciphertext.
					output.AppendUInt16(8 + encrypted.Length);
					output.AppendInt64(sequence);
					output.AppendBytes(encrypted);
				}
				Write(output);
			}
			else
			{
				long sequence;
				byte[] plainBytes;
				byte[] encrypted;
				// TLS 1.1 and later block ciphers start each record with a fresh random IV of
				// block length.
				if (!activeSession.WriteState.Signer.IsStreamCipher() && activeSession.IsTls11OrLater())
				{
					byte[] explicitIv = CryptoUtilities.GenerateRandomBytes(ivLength);
					plain.AppendBytes(explicitIv);
				}
				plain.AppendBytes(data);
				sequence = activeSession.WriteState.NextCounter();
				AppendMac(data, plain, sequence, contentType);
				if (!activeSession.WriteState.Signer.IsStreamCipher())
				{
					int plainLength = plain.GetLength();
					// Padding brings the plaintext plus the final count byte to a multiple of
					// ivLength. With ivLength 16 and 37 bytes, padding = 16 - 38 % 16 = 10, giving
					// 37 + 10 + 1 = 48. A result equal to ivLength means the length already fits,
					// so it becomes 0.
					int padding = ivLength - (plainLength + 1) % ivLength;
					if (padding == ivLength)
					{
						padding = 0;
					}
					for (int i = 0; i < padding; i++)
					{
						// Every padding byte and the final count byte hold the padding count.
						plain.AppendByteInt(padding);
					}
					plain.AppendByteInt(padding);
				}
				plainBytes = plain.ToArray();
				LogHexDump("Plain", plainBytes);
				encrypted = activeSession.WriteState.Signer.EncryptBlock(plainBytes);
				LogHexDump("Encrypted", encrypted);
				output.AppendUInt16(encrypted.Length);
				output.AppendBytes(encrypted);
				Write(output);
			}
			if (logPackets)
			{
				LogPacket(record, output, true);
			}
		}

		/// <summary>
		/// Bytes are appended to outputBuffer while it exists and otherwise handed to the handler
		/// with mode 1. With neither a buffer nor a handler they are dropped.
		/// </summary>
		private void Write(ByteBuffer4 data)
		{
			byte[] bytes = data.GetData();
			int length = data.GetLength();
			if (outputBuffer == null)
			{
				if (handler != null)
				{
					handler.SendTagged(bytes, 0, length, 1, length);
				}
			}
			else
			{
				outputBuffer.AppendSegment(bytes, 0, length);
			}
		}

		private ByteBuffer4 CreateRecordHeader(byte contentType, short version)
		{
			ByteBuffer4 header = new ByteBuffer4();
			header.AppendByte(contentType);
			header.AppendInt16(version);
			return header;
		}

		/// <summary>
		/// Type byte plus a zero 24-bit length placeholder, which SetHandshakeLength patches before
		/// sending.
		/// </summary>
		private ByteBuffer4 CreateHandshakeHeader(byte messageType)
		{
			ByteBuffer4 header = new ByteBuffer4();
			header.AppendByte(messageType);
			header.AppendInt24(0);
			return header;
		}

		/// <summary>
		/// Reads a length prefix of sizeBytes bytes, then values of intSize bytes until that many
		/// bytes are consumed. It returns the bytes consumed including the prefix so callers can
		/// compare with the expected size. Example: a 2-byte prefix of 6 followed by three 2-byte
		/// values returns 8.
		/// </summary>
		private static int ReadIntList(ByteBuffer4 buffer, int sizeBytes, int intSize, ObjectList values)
		{
			int read = 0;
			int total = 0;
			switch (sizeBytes)
			{
			case 1:
				total = buffer.ReadByte();
				break;
			case 2:
				total = buffer.ReadInt16();
				break;
			case 3:
				total = buffer.ReadInt24();
				break;
			case 4:
				total = buffer.ReadInt32();
				break;
			default:
				throw new PgpException("Invalid sizeBytes=" + sizeBytes.ToString());
			}
			while (read < total)
			{
				switch (intSize)
				{
				case 1:
				{
					int value = buffer.ReadByte();
					values.Add(value);
					read += intSize;
					break;
				}
				case 2:
				{
					int value = buffer.ReadInt16();
					values.Add(value);
					read += intSize;
					break;
				}
				case 3:
				{
					int value = buffer.ReadInt24();
					values.Add(value);
					read += intSize;
					break;
				}
				case 4:
				{
					int value = buffer.ReadInt32();
					values.Add(value);
					read += intSize;
					break;
				}
				default:
					read += intSize;
					throw new PgpException("Invalid intSize=" + intSize.ToString());
				}
			}
			return read + sizeBytes;
		}

		/// <summary>
		/// Reads entries made of an optional type (typeSize 0 reads none), an item length and the
		/// item, until the prefixed total is consumed. It returns the bytes read including the
		/// prefix. Example: sizes 2, 2, 2 with a single 3-byte item give a total of 7 and a result
		/// of 9. types and items keep matching indexes.
		/// </summary>
		private static int ReadExtensionList(ByteBuffer4 buffer, int sizeBytes, int typeSize, int itemLengthSize, ObjectList types, ObjectList items)
		{
			int read = 0;
			int total = 0;
			switch (sizeBytes)
			{
			case 1:
				total = buffer.ReadByte();
				break;
			case 2:
				total = buffer.ReadInt16();
				break;
			case 3:
				total = buffer.ReadInt24();
				break;
			case 4:
				total = buffer.ReadInt32();
				break;
			default:
				throw new PgpException("Invalid sizeBytes=" + sizeBytes.ToString());
			}
			read += sizeBytes;
			while (read < total + sizeBytes)
			{
				int type = 0;
				switch (typeSize)
				{
				case 1:
					type = buffer.ReadByte();
					types.Add(type);
					break;
				case 2:
					type = buffer.ReadInt16();
					types.Add(type);
					break;
				case 3:
					type = buffer.ReadInt24();
					types.Add(type);
					break;
				case 4:
					type = buffer.ReadInt32();
					types.Add(type);
					break;
				default:
					throw new PgpException("Invalid typeSize=" + typeSize.ToString());
				case 0:
					break;
				}
				read += typeSize;
				int itemLength = 0;
				switch (itemLengthSize)
				{
				case 1:
					itemLength = buffer.ReadByte();
					break;
				case 2:
					itemLength = buffer.ReadInt16();
					break;
				case 3:
					itemLength = buffer.ReadInt24();
					break;
				case 4:
					itemLength = buffer.ReadInt32();
					break;
				default:
					throw new PgpException("Invalid itemLenSize=" + itemLengthSize.ToString());
				}
				read += itemLengthSize;
				byte[] item = buffer.ReadBytes(itemLength);
				read += itemLength;
				items.Add(item);
			}
			return read;
		}

		/// <summary>
		/// Walks the TLS 1.3 EncryptedExtensions list. Types 0, 10, 16 and 57 are accepted, and
		/// every other type ends in a fatal alert through Fail. The result is the bytes consumed
		/// plus the 2-byte list length, for the caller's length check, and the state moves to 31.
		/// </summary>
		private int ProcessEncryptedExtensions(ByteBuffer4 message)
		{
			int total = message.ReadInt16();
			int read = 0;
			while (read < total)
			{
				// Masked so that types from 0x8000 upward are compared as positive values.
				int type = message.ReadInt16() & 0xFFFF;
				int length = message.ReadInt16();
				read += 4 + length;
				switch (type)
				{
				case 0:
					message.Advance(length);
					break;
				case 1:
					message.Advance(length);
					Fail(47, "Unsupported extension: EXT_MAX_FRAGMENT_LENGTH");
					break;
				case 10:
				{
					ObjectList groups = new ObjectList();
					if (ReadIntList(message, 2, 2, groups) != length)
					{
						Fail(50, "Invalid EXT_SUPPORTED_GROUPS size.");
					}
					break;
				}
				case 14:
					message.Advance(length);
					Fail(47, "Unsupported extension: EXT_USE_SRTP");
					break;
				case 15:
					message.Advance(length);
					Fail(47, "Unsupported extension: EXT_HEARTBEAT");
					break;
				case 16:
				{
					// Skips the 2-byte list length, which offset starting at 2 accounts for. Each
					// name is a length byte followed by its bytes, so a 2-letter name uses 3
					// bytes, and names are joined with commas.
					message.ReadInt16();
					int offset = 2;
					negotiatedProtocol = "";
					while (offset < length)
					{
						int nameLength = message.ReadByte() & 0xFF;
						if (nameLength > 0 && negotiatedProtocol.Length > 0)
						{
							negotiatedProtocol += ",";
						}
						if (nameLength > 0)
						{
							negotiatedProtocol += StringHelper.ToText(message.ReadBytes(nameLength));
						}
						offset += nameLength + 1;
					}
					break;
				}
				case 19:
					message.Advance(length);
					Fail(47, "Unsupported extension: EXT_CLIENT_CERTIFICATE_TYPE");
					break;
				case 42:
					message.Advance(length);
					Fail(47, "Unsupported extension: EXT_EARLY_DATA");
					break;
				case 57:
					quicParameters = message.ReadBytes(length);
					break;
				default:
					message.Advance(length);
					Fail(47, "Unsupported extension: " + type.ToString());
					break;
				}
			}
			state = 31;
			return read + 2;
		}

		/// <summary>
		/// Reads two 4-byte fields, a nonce, the ticket and its extensions, then discards them.
		/// Only the byte count is returned, for the length check in ProcessHandshakeMessage.
		/// </summary>
		private int ProcessNewSessionTicket(ByteBuffer4 message)
		{
			int offset = 0;
			message.ReadInt32();
			offset += 4;
			message.ReadInt32();
			offset += 4;
			int nonceLength = message.ReadByte();
			offset += 1;
			message.ReadBytes(nonceLength);
			offset += nonceLength;
			int ticketLength = message.ReadInt16();
			offset += 2;
			byte[] ticket = message.ReadBytes(ticketLength);
			offset += ticket.Length;
			ObjectList types = new ObjectList();
			ObjectList items = new ObjectList();
			return offset + ReadExtensionList(message, 2, 2, 2, types, items);
		}

		/// <summary>
		/// Handles one complete record. After close it is passed on raw. With read keys ready it is
		/// decrypted first; in TLS 1.3 only type 23 records are decrypted, so cleartext records
		/// stay readable. A stored partial handshake message is joined with this record's body, and
		/// the result is treated as handshake data.
		/// </summary>
		private void ProcessRecord(ByteBuffer4 packet)
		{
			ByteBuffer4 record = packet;
			ByteBuffer4 encrypted = new ByteBuffer4();
			if (state == 20)
			{
				Deliver(record.GetData(), 0, record.GetLength());
				return;
			}
			byte contentType = record.GetByteAt(0);
			if (activeSession != null && activeSession.IsReadReady() && (!isTls13 || contentType == 23))
			{
				if (logPackets)
				{
					encrypted.AppendBytes(packet.ToArray());
				}
				record = DecryptRecord(record);
			}
			// Called only for its exception, which is thrown when no version is enabled at all.
			if (activeSession == null && pendingSession == null)
			{
				GetHighestVersion();
			}
			int length = 0;
			if (partialHandshake != null)
			{
				// CopyFrom(5) drops this record's 5-byte header. partialHandshake already starts
				// at a message header, so the joined bytes form one continuous handshake stream.
				byte[] data = TlsUtilities.Concat(partialHandshake, record.CopyFrom(5));
				record = new ByteBuffer4(data);
				contentType = 22;
				length = data.Length;
				partialHandshake = null;
			}
			else
			{
				contentType = record.ReadByte();
				record.ReadInt16();
				length = record.ReadInt16();
			}
			if (logPackets)
			{
				LogPacket(record, (encrypted.GetLength() <= 0) ? null : encrypted, false);
			}
			switch (contentType)
			{
			case 22:
				ProcessHandshakeRecord(record, length);
				break;
			case 21:
				ProcessAlert(record);
				break;
			case 20:
				// A server accepts ChangeCipherSpec only once a master secret is stored in
				// ExportContext.
				if (!clientMode && pendingSession.ExportContext == null)
				{
					UnexpectedMessage("ChangeCipherSpec");
				}
				ProcessChangeCipherSpec();
				break;
			case 23:
				DeliverApplicationData(record, length);
				break;
			default:
				// In state 2, a server still waiting for its first hello, unknown types are read
				// as an SSL 2.0-format record, whose first byte is not a content type.
				if (state == 2)
				{
					ProcessSsl2Record(packet);
					break;
				}
				throw new PgpException(278, "SSL data packet with unknown Content Type");
			}
		}

		/// <summary>
		/// Accepts only message type 1 and starts the transcript with the message bytes that follow
		/// the 2-byte length.
		/// </summary>
		private void ProcessSsl2Record(ByteBuffer4 packet)
		{
			packet.ResetPosition();
			// Masking off the high bit of the SSL 2.0 header leaves the body length: 0x8031 gives
			// 49.
			int length = packet.ReadInt16() & 0x7FFF;
			byte messageType = packet.ReadByte();
			if (messageType == 1)
			{
				handshakeMessages = new ByteBuffer4();
				AppendHandshakeMessage(messageType, packet, 2, length);
				ProcessSsl2ClientHello(packet);
				return;
			}
			throw new PgpException(278, "SSL 2.0 not supported");
		}

		/// <summary>
		/// Type 0 messages, logged as HelloRequest, are never added to the transcript.
		/// </summary>
		private void AppendHandshakeMessage(byte messageType, ByteBuffer4 message, int offset, int length)
		{
			if (messageType != 0)
			{
				handshakeMessages.AppendSegment(message.GetData(), offset, length);
			}
		}

		/// <summary>
		/// XORs the 64-bit sequence, big-endian, into the last 8 bytes of a copy of the IV.
		/// Sequence 0x0102 XORs the second-to-last byte with 0x01 and the last byte with 0x02. The
		/// IV must be at least 8 bytes long.
		/// </summary>
		internal byte[] XorSequenceNumber(byte[] iv, long sequence)
		{
			byte[] nonce = StringHelper.Copy(iv);
			for (int i = 0; i < 8; i++)
			{
				nonce[nonce.Length - i - 1] ^= (byte)((sequence >> i * 8) & 0xFF);
			}
			return nonce;
		}

		/// <summary>
		/// Returns a new plaintext record, header and data, positioned at its start. The AEAD path
		/// checks the minimum length, builds the nonce and additional data the same way
		/// SendEncryptedRecord does and separates ciphertext from tag. The block and stream path
		/// decrypts, checks padding and MAC, and strips IV, MAC and padding. Each failure sends a
		/// fatal alert and throws error 286.
		/// </summary>
		private ByteBuffer4 DecryptRecord(ByteBuffer4 record)
		{
			ByteBuffer4 result = new ByteBuffer4();
			byte contentType = record.ReadByte();
			short version = record.ReadInt16();
			int length = record.ReadInt16();
			if (activeSession.ReadState.Signer.IsAeadCipher())
			{
				ByteBuffer4 nonce = new ByteBuffer4();
				ByteBuffer4 additionalData = new ByteBuffer4();
				byte[] encrypted = SecurityProvider.EmptyBytes;
				byte[] tag = SecurityProvider.EmptyBytes;
				if (isTls13)
				{
					// GetPaddingSize serves as the tag length here, and a record no longer than
					// the tag has no room for the inner content type.
					if (length <= activeSession.ReadState.Signer.GetPaddingSize())
					{
						SendAlert(2, 50);
						throw new PgpException(286, "AEAD encrypted packet is too short.");
					}
					byte[] iv = activeSession.ReadState.GetSignature();
					long sequence = activeSession.ReadState.NextCounter();
					nonce.AppendBytes(XorSequenceNumber(iv, sequence));
					encrypted = record.ReadBytes(record.GetRemaining() - activeSession.ReadState.Signer.GetPaddingSize());
					tag = record.ReadBytes(activeSession.ReadState.Signer.GetPaddingSize());
					additionalData.AppendByte(contentType);
					additionalData.AppendInt16(version);
					additionalData.AppendUInt16(length);
				}
				else
				{
					// Records below TLS 1.3 must hold at least the 8-byte explicit nonce and the
					// tag.
					if (length < 8 + activeSession.ReadState.Signer.GetPaddingSize())
					{
						SendAlert(2, 50);
						throw new PgpException(286, "AEAD encrypted packet is too short.");
					}
					long sequence = activeSession.ReadState.NextCounter();
					byte[] explicitNonce = record.ReadBytes(8);
					// Plaintext length is the record length minus the explicit nonce and the tag:
					// a 40-byte record with GetPaddingSize 16 yields 16 bytes. The additional data
					// uses this value.
					int dataLength = length - 8 - activeSession.ReadState.Signer.GetPaddingSize();
					nonce.AppendBytes(activeSession.ReadState.Signer.GetFixedIv());
					nonce.AppendBytes(explicitNonce);
					additionalData.AppendInt64(sequence);
					additionalData.AppendByte(contentType);
					additionalData.AppendInt16(version);
					additionalData.AppendUInt16(dataLength);
					encrypted = record.ReadBytes(dataLength);
					tag = record.ReadBytes(activeSession.ReadState.Signer.GetPaddingSize());
				}
				try
				{
					activeSession.ReadState.Signer.ProcessAad(nonce.ToArray(), additionalData.ToArray(), tag);
					if (verboseLogging)
					{
						LogHexDump("AEAD decrypt Nonce", nonce.ToArray());
						LogHexDump("AEAD decrypt additional_data", additionalData.ToArray());
						LogHexDump("AEAD decrypt tag", tag);
						LogHexDump("AEAD encrypt Key", activeSession.ReadState.Signer.GetKeyBytes());
						LogHexDump("AEAD encrypted data", encrypted);
					}
					// Any exception raised while checking the tag or decrypting leads to the same
					// alert and message in the catch below.
					byte[] plain = activeSession.ReadState.Signer.DecryptBlock(encrypted);
					LogHexDump("PlainText from Decrypted", plain);
					if (isTls13)
					{
						int paddingLength = 0;
						byte realContentType;
						// TLS 1.3 inner plaintext ends with the content type followed by zero
						// bytes, so the scan skips zeros from the end. Example: 41 42 17 00 00
						// gives padding 2, type 0x17 and data 41 42.
						for (int i = plain.Length - 1; i >= 0; i--)
						{
							if (plain[i] != 0)
							{
								break;
							}
							paddingLength++;
						}
						realContentType = plain[plain.Length - paddingLength - 1];
						if (verboseLogging)
						{
							LogIfVerbose("Data realContentType:" + realContentType.ToString());
						}
						plain = StringHelper.CopyRange(plain, 0, plain.Length - paddingLength - 1);
						result.AppendByte(realContentType);
					}
					else
					{
						result.AppendByte(contentType);
					}
					result.AppendInt16(version);
					LogHexDump("AEAD decrypted plaintext", plain);
					result.AppendUInt16(plain.Length);
					result.AppendBytes(plain);
				}
				catch (Exception e)
				{
					if (verboseLogging)
					{
						LogIfVerbose("AEAD decrypt failed. (" + PgpException.GetMessage(e) + ")");
					}
					SendAlert(2, 20);
					throw new PgpException(286, "AEAD decrypt failed.");
				}
			}
			else
			{
				result.AppendByte(contentType);
				result.AppendInt16(version);
				byte[] encrypted = record.ReadBytes(length);
				LogHexDump("Encrypted data", encrypted);
				byte[] decrypted = activeSession.ReadState.Signer.DecryptBlock(encrypted);
				LogHexDump("Decrypted data", decrypted);
				int decryptedLength = decrypted.Length;
				int padding = 0;
				int dataStart = 0;
				if (!activeSession.ReadState.Signer.IsStreamCipher())
				{
					// The last byte is the padding count and must be smaller than the decrypted
					// length.
					padding = decrypted[decryptedLength - 1] & 0xFF;
					if (padding >= decryptedLength)
					{
						SendAlert(2, 20);
						throw new PgpException(286, "Invalid padding found in encrypted packet");
					}
					if (activeSession.IsTls11OrLater())
					{
						dataStart += activeSession.ReadState.Signer.GetIvLength();
					}
				}
				int macLength = activeSession.ReadState.Signer.GetHashLength();
				// The MAC sits just before the padding and its count byte. With 48 decrypted
				// bytes, a 20-byte MAC and padding 7, macStart = 48 - 20 - 8 = 20. With a 16-byte
				// explicit IV the data is bytes 16 to 19.
				int macStart = decryptedLength - macLength - (activeSession.ReadState.Signer.IsStreamCipher() ? 0 : (padding + 1));
				long sequence = activeSession.ReadState.NextCounter();
				byte[] expectedMac = ComputeMac(activeSession.ReadState, decrypted, dataStart, macStart - dataStart, sequence, contentType);
				// The padding bytes are compared only for TLS 1.0 and later; each must equal the
				// count byte.
				if (!activeSession.ReadState.Signer.IsStreamCipher() && activeSession.IsTls10OrLater())
				{
					for (int i = decryptedLength - 2; i > decryptedLength - 1 - padding; i--)
					{
						if (decrypted[i] != (byte)padding)
						{
							SendAlert(2, 20);
							throw new PgpException(286, "Invalid padding found in encrypted packet");
						}
					}
				}
				// Compares the received MAC byte by byte with the one computed over the stripped
				// data.
				for (int i = 0; i < macLength; i++)
				{
					if (decrypted[macStart + i] != expectedMac[i])
					{
						SendAlert(2, 20);
						throw new PgpException(286, "Invalid MAC found in encrypted packet");
					}
				}
				result.AppendUInt16(macStart - dataStart);
				result.AppendSegment(decrypted, dataStart, macStart - dataStart);
			}
			result.ResetPosition();
			return result;
		}

		/// <summary>
		/// Keeps the bytes from offset onward for the next input, or clears pendingInput when
		/// nothing is left.
		/// </summary>
		private void SavePendingInput(ByteBuffer4 buffer, int offset)
		{
			if (buffer.GetLength() - offset == 0)
			{
				pendingInput = null;
			}
			else
			{
				pendingInput = buffer.CopyFrom(offset);
			}
		}

		/// <summary>
		/// Returns a view of the next whole record at offset, or null after saving the incomplete
		/// rest. A known content type gives 5 plus the 2-byte length at offset 3. A client rejects
		/// anything else, while a server reads it as an SSL 2.0 record of the low 15 length bits
		/// plus 2.
		/// </summary>
		private ByteBuffer4 NextRecord(ByteBuffer4 buffer, int offset)
		{
			int available = buffer.GetLength() - offset;
			if (available < 5)
			{
				SavePendingInput(buffer, offset);
				return null;
			}
			if (TlsUtilities.IsRecordContentType(buffer.GetByteAt(offset)))
			{
				int length = buffer.ReadInt16At(offset + 3);
				// Example: the header announces 300 bytes but only 200 follow, so the whole tail
				// is kept for the next call.
				if (available < length + 5)
				{
					SavePendingInput(buffer, offset);
					return null;
				}
				int recordLength = length + 5;
				return new ByteBuffer4(buffer.GetData(), offset, recordLength);
			}
			if (clientMode)
			{
				throw new PgpException(ErrorCodeHandshake, "Unrecognized SSL packet data received.");
			}
			int ssl2Length = buffer.ReadInt16At(0) & 0x7FFF;
			if (available < ssl2Length + 2)
			{
				SavePendingInput(buffer, offset);
				return null;
			}
			return new ByteBuffer4(buffer.GetData(), offset, ssl2Length + 2);
		}

		/// <summary>
		/// Loops until no complete record remains. offset moves past each record handled, and
		/// NextRecord keeps whatever is left.
		/// </summary>
		private void ProcessRecords(ByteBuffer4 buffer)
		{
			int offset = 0;
			bool more = true;
			while (more)
			{
				ByteBuffer4 record = NextRecord(buffer, offset);
				if (record != null && record.GetLength() != 0)
				{
					offset += record.GetLength();
					ProcessRecord(record);
				}
				else
				{
					more = false;
				}
			}
		}

		/// <summary>
		/// Keeps stream order. Older undelivered bytes are offered first, and if the handler still
		/// does not take them all, the new record is queued behind them without being offered.
		/// Otherwise the new data is offered and any part not taken is kept.
		/// </summary>
		private void DeliverApplicationData(ByteBuffer4 record, int length)
		{
			if (handler != null)
			{
				int delivered = 0;
				int offset = record.GetPosition();
				byte[] data = record.GetData();
				if (receivedData != null)
				{
					delivered = Deliver(receivedData, 0, receivedData.Length);
					if (delivered < receivedData.Length)
					{
						ByteBuffer4 combined = new ByteBuffer4(receivedData.Length - delivered + length);
						combined.AppendSegment(receivedData, delivered, receivedData.Length - delivered);
						combined.AppendSegment(data, offset, length);
						receivedData = combined.GetData();
						return;
					}
				}
				delivered = Deliver(data, offset, length);
				if (delivered < length)
				{
					receivedData = StringHelper.CopyRange(data, offset + delivered, length - delivered);
				}
				else
				{
					receivedData = null;
				}
			}
		}

		/// <summary>
		/// The handler returns how many bytes it accepted. Without a handler every byte counts as
		/// taken.
		/// </summary>
		private int Deliver(byte[] data, int offset, int count)
		{
			if (handler != null)
			{
				return handler.WriteCount(data, offset, count);
			}
			return count;
		}

		/// <summary>
		/// Offers the buffered data once before closing. The count returned is ignored, so
		/// receivedData is left as it was.
		/// </summary>
		private void DeliverPending()
		{
			if (handler != null && receivedData != null)
			{
				Deliver(receivedData, 0, receivedData.Length);
			}
		}

		private void AppendAlert(ByteBuffer4 record)
		{
			AppendHandshakeMessage(21, record, 0, record.GetLength());
		}

		/// <summary>
		/// Description 0, logged as close notify, is answered with our own close alert unless
		/// already closed, and the connection is marked closed. Any other level 2 alert is reported
		/// as fatal, and the rest are logged as warnings. ReportError does not throw, so the
		/// records that follow are still processed.
		/// </summary>
		private void ProcessAlert(ByteBuffer4 record)
		{
			byte level = record.ReadByte();
			byte description = record.ReadByte();
			string alertName = TlsUtilities.AlertName(description, isTls13);
			if (isTls13 && description == 1)
			{
				AppendAlert(record);
			}
			if (description == 0)
			{
				DeliverPending();
				Log("Received ALERT_CLOSE_NOTIFY, closing SSL connection");
				if (state != 20)
				{
					try
					{
						SendAlert(1, 0);
					}
					catch (PgpException)
					{
					}
				}
				state = 20;
			}
			else if (level == 2)
			{
				ReportError(new PgpException(286, "Received fatal alert: " + alertName));
			}
			else
			{
				Log("Warning Alert: " + alertName);
			}
		}

		/// <summary>
		/// Switches only the read side. The pending read state becomes active, and if no session
		/// was active the pending one is adopted whole. The write side switches in
		/// SendChangeCipherSpec.
		/// </summary>
		private void ProcessChangeCipherSpec()
		{
			if (activeSession == null)
			{
				activeSession = pendingSession;
			}
			activeSession.ReadState = pendingSession.ReadState;
			activeSession.ReadState.Reset();
			Log("ChangeCipherSpec message received. Switching read context");
			activeSession.CopyFrom(pendingSession);
			activeSession.UpdateHashAlgorithm();
		}

		/// <summary>
		/// A record may hold several handshake messages or part of one. Each pass reads the 24-bit
		/// length and adds the 4-byte header: a size equal to what remains is processed in place, a
		/// smaller one is copied out before the loop goes on, and a larger one is kept for the next
		/// record. Example: 100 bytes holding 60 + 40 give two messages.
		/// </summary>
		private void ProcessHandshakeRecord(ByteBuffer4 record, int length)
		{
			while (length > 0)
			{
				int position = record.GetPosition();
				int messageLength = record.ReadInt24At(position + 1) + 4;
				if (messageLength == length)
				{
					ProcessHandshakeMessage(record);
					partialHandshake = null;
					length -= messageLength;
				}
				else if (messageLength < length)
				{
					ByteBuffer4 message = new ByteBuffer4(record.ReadBytes(messageLength));
					ProcessHandshakeMessage(message);
					partialHandshake = null;
					length -= messageLength;
				}
				else
				{
					partialHandshake = record.CopyFrom(position);
					length = 0;
				}
			}
		}

		/// <summary>
		/// Entry point for handshake bytes that arrive without record headers. It joins leftover
		/// bytes with the fragment under receiveLock, processes every complete message outside the
		/// lock, and stores the remainder back under the lock.
		/// </summary>
		public void ProcessHandshakeFragment(byte[] fragment)
		{
			ByteBuffer4 buffer = null;
			object syncRoot = receiveLock;
			bool lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
				int pendingLength = ((pendingInput != null) ? pendingInput.Length : 0);
				buffer = new ByteBuffer4(pendingLength + fragment.Length);
				if (pendingLength > 0)
				{
					buffer.AppendBytes(pendingInput);
				}
				buffer.AppendBytes(fragment);
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(syncRoot);
				}
			}
			buffer.ResetPosition();
			// More than the 4-byte header must be present before a message length is read. A
			// message is processed only once all of its body has arrived.
			while (buffer.GetRemaining() > 4)
			{
				int messageLength = StringHelper.BytesToInt(buffer.ExtractBytes(buffer.GetPosition() + 1, 3), 0, 3);
				if (buffer.GetRemaining() < messageLength + 4)
				{
					break;
				}
				ByteBuffer4 message = new ByteBuffer4(buffer.ReadBytes(messageLength + 4));
				ProcessHandshakeMessage(message);
			}
			syncRoot = receiveLock;
			lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
				pendingInput = buffer.ReadBytes(buffer.GetRemaining());
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(syncRoot);
				}
			}
		}

		/// <summary>
		/// Dispatches on the handshake type byte and adds most messages to the transcript.
		/// CertificateVerify and Finished are checked before they are appended, because their check
		/// covers the transcript only up to the message before them. NewSessionTicket and
		/// HelloRequest are never appended, and unknown types are only logged.
		/// </summary>
		public void ProcessHandshakeMessage(ByteBuffer4 message)
		{
			int start = message.GetPosition();
			byte messageType = message.ReadByte();
			int length = message.ReadInt24();
			int totalLength = length + 4;
			switch (messageType)
			{
			case 4:
				if (verboseLogging)
				{
					LogHexDump("NEW_SESSION_TICKET", message.ExtractBytes(start, totalLength));
				}
				if (ProcessNewSessionTicket(message) != length)
				{
					Fail(50, "Invalid NEW_SESSION_TICKET length.");
				}
				break;
			case 8:
				if (verboseLogging)
				{
					LogHexDump("EncryptedExtensions", message.ExtractBytes(start, totalLength));
				}
				AppendHandshakeMessage(messageType, message, start, totalLength);
				if (ProcessEncryptedExtensions(message) != length)
				{
					Fail(50, "Invalid Encrypted Extensions length.");
				}
				break;
			case 1:
				// After a TLS 1.3 HelloRetryRequest the transcript is kept, because it already
				// starts with the hash of the first ClientHello.
				if (!isTls13 || pendingSession == null || !pendingSession.IsResumed)
				{
					handshakeMessages = new ByteBuffer4();
				}
				AppendHandshakeMessage(messageType, message, start, totalLength);
				if (verboseLogging)
				{
					LogHexDump("ClientHello", message.ExtractBytes(start, totalLength));
				}
				ProcessClientHello(message, length);
				break;
			case 2:
				if (verboseLogging)
				{
					LogHexDump("ServerHello", message.ExtractBytes(start, totalLength));
				}
				AppendHandshakeMessage(messageType, message, start, totalLength);
				ProcessServerHello(message, length);
				break;
			case 11:
				if (verboseLogging)
				{
					LogHexDump("CERTIFICATE", message.ExtractBytes(start, totalLength));
				}
				AppendHandshakeMessage(messageType, message, start, totalLength);
				ProcessCertificate(message, length);
				break;
			case 12:
				AppendHandshakeMessage(messageType, message, start, totalLength);
				ProcessServerKeyExchange(message, length);
				break;
			case 13:
				AppendHandshakeMessage(messageType, message, start, totalLength);
				if (isTls13)
				{
					ProcessTls13CertificateRequest(message, length);
				}
				else
				{
					ProcessCertificateRequest(message, length);
				}
				break;
			case 15:
				if (verboseLogging)
				{
					LogHexDump("CERTIFICATE_VERIFY", message.ExtractBytes(start, totalLength));
				}
				ProcessCertificateVerify(message, length);
				AppendHandshakeMessage(messageType, message, start, totalLength);
				break;
			case 14:
				AppendHandshakeMessage(messageType, message, start, totalLength);
				ProcessServerHelloDone(length);
				break;
			case 16:
				AppendHandshakeMessage(messageType, message, start, totalLength);
				ProcessClientKeyExchange(message, length);
				// The server derives its record keys as soon as ProcessClientKeyExchange has set
				// the master secret.
				DeriveKeys(pendingSession);
				break;
			case 20:
				if (verboseLogging)
				{
					LogHexDump("FINISHED", message.ExtractBytes(start, totalLength));
				}
				ProcessFinished(message, length);
				AppendHandshakeMessage(messageType, message, start, totalLength);
				if (isTls13)
				{
					// pendingSession.IsServer holds the clientMode value, as CreateSession copies
					// it. When it is set, application secrets are derived, our Certificate and
					// CertificateVerify follow if a certificate was requested, and then our
					// Finished. Both sides then load their application keys.
					if (pendingSession.IsServer)
					{
						DeriveTrafficSecrets(false);
						if (pendingSession.UseExtendedMaster)
						{
							SendCertificate();
							SendCertificateVerify();
						}
						SendFinished(pendingSession);
					}
					ActivateTrafficKeys(pendingSession);
				}
				else if (clientMode && resumed || (!clientMode && !resumed))
				{
					SendChangeCipherSpec();
					SendFinished(pendingSession);
				}
				CompleteHandshake();
				break;
			case 0:
				ProcessHelloRequest(message, length);
				break;
			case 6:
				if (verboseLogging)
				{
					LogHexDump("Tls_1_3_HELLO_RETRY_REQUEST", message.ExtractBytes(start, totalLength));
				}
				AppendHandshakeMessage(messageType, message, start, totalLength);
				ProcessHelloRetryRequest(message, length);
				break;
			default:
				Log("Unexpected Handshake message: " + messageType.ToString());
				break;
			}
		}

		/// <summary>
		/// Hashes the transcript and expands the client and server application secrets and the
		/// exporter secret from ExportContext, then a key and an IV for each direction. The results
		/// are stored in the session fields ClientVerifyData, ServerVerifyData, PreMasterSecret and
		/// KeyBlock, which ActivateTrafficKeys later loads into the record states.
		/// </summary>
		private void DeriveTrafficSecrets(bool isClient)
		{
			byte[] messages = GetHandshakeMessages();
			LogHexDump("data for h4, hsMessages", messages);
			byte[] hash = activeSession.ComputeHandshakeHash(messages);
			LogHexDump("h4", hash);
			CipherSuite suite = activeSession.GetConnectionState(isClient);
			clientTrafficSecret = CipherSuite.ComputePrfDefault(suite.GetHashId(), activeSession.ExportContext, TlsUtilities.ClientAppTrafficLabel, hash, TlsUtilities.EmptyLabel);
			LogHexDump("context.Tls13_ClientTrafficSecret", clientTrafficSecret);
			serverTrafficSecret = CipherSuite.ComputePrfDefault(suite.GetHashId(), activeSession.ExportContext, TlsUtilities.ServerAppTrafficLabel, hash, TlsUtilities.EmptyLabel);
			LogHexDump("context.Tls13_ServerTrafficSecret", serverTrafficSecret);
			activeSession.HandshakeHash = CipherSuite.ComputePrfDefault(suite.GetHashId(), activeSession.ExportContext, TlsUtilities.ExporterMasterLabel, hash, TlsUtilities.EmptyLabel);
			LogHexDump("context.Tls13_ExportSecret", activeSession.HandshakeHash);
			activeSession.ClientVerifyData = CipherSuite.ComputePrf(suite.GetHashId(), clientTrafficSecret, StringHelper.FromHexString("key"), SecurityProvider.EmptyBytes, suite.GetKeyLength(), TlsUtilities.EmptyLabel);
			LogHexDump("context.Tls13_ClientTrafficKey", activeSession.ClientVerifyData);
			activeSession.ServerVerifyData = CipherSuite.ComputePrf(suite.GetHashId(), clientTrafficSecret, StringHelper.FromHexString("iv"), SecurityProvider.EmptyBytes, suite.GetIvLength(), TlsUtilities.EmptyLabel);
			LogHexDump("context.Tls13_ClientTrafficIV", activeSession.ServerVerifyData);
			activeSession.PreMasterSecret = CipherSuite.ComputePrf(suite.GetHashId(), serverTrafficSecret, StringHelper.FromHexString("key"), SecurityProvider.EmptyBytes, suite.GetKeyLength(), TlsUtilities.EmptyLabel);
			LogHexDump("context.Tls13_ServerTrafficKey", activeSession.PreMasterSecret);
			activeSession.KeyBlock = CipherSuite.ComputePrf(suite.GetHashId(), serverTrafficSecret, StringHelper.FromHexString("iv"), SecurityProvider.EmptyBytes, suite.GetIvLength(), TlsUtilities.EmptyLabel);
			LogHexDump("context.Tls13_ServerTrafficIV", activeSession.KeyBlock);
		}

		/// <summary>
		/// Ignored unless the handshake has finished. Then a warning alert 100 is sent when
		/// renegotiation is off, as the log line says, or else a new ClientHello starts it.
		/// </summary>
		private void ProcessHelloRequest(ByteBuffer4 message, int length)
		{
			Log("HelloRequest message received; server wants to renegotiate connection");
			if (state != 10)
			{
				return;
			}
			if (!AllowRenegotiation())
			{
				Log("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
				SendAlert(1, 100);
			}
			else
			{
				SendClientHello();
			}
		}

		/// <summary>
		/// IsResumed marks that a retry has already happened, and a second retry is fatal. After a
		/// 2-byte field, the extensions must fill the message exactly. The group is the first two
		/// bytes of extension 51, so 00 1D gives 29. It must appear in AllNamedGroups, and the next
		/// ClientHello then sends a share for that group only.
		/// </summary>
		private void ProcessHelloRetryRequest(ByteBuffer4 message, int length)
		{
			if (pendingSession.IsResumed)
			{
				Fail(10, "HELLO_RETRY_REQUEST can only be sent once.");
			}
			pendingSession.IsResumed = true;
			message.ReadInt16();
			int read = 2;
			ObjectList types = new ObjectList();
			ObjectList items = new ObjectList();
			if (read + ReadExtensionList(message, 2, 2, 2, types, items) != length)
			{
				Fail(50, "Invalid length of HELLO_RETRY_REQUEST");
			}
			int groupId = 0;
			for (int i = 0; i < types.GetCount(); i++)
			{
				if ((int)types.Get(i) == 51)
				{
					byte[] data = (byte[])items.Get(i);
					groupId = (data[0] & 0xFF);
					groupId <<= 8;
					groupId |= (data[1] & 0xFF);
					break;
				}
			}
			if (groupId == 0)
			{
				Fail(50, "Cannot find group id in HELLO_RETRY_REQUEST");
			}
			bool found = false;
			string[] names = StringHelper.Split(TlsConnection.AllNamedGroups, ",", true, false);
			foreach (string name in names)
			{
				if (TlsUtilities.GroupId(name) == groupId)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				Fail(50, "Cannot find a matching group id in HELLO_RETRY_REQUEST, the selected groupid is: " + groupId.ToString());
			}
			pendingSession.NamedGroup = groupId;
			SendClientHello();
		}

		/// <summary>
		/// Server side of the hello. It checks state and renegotiation, then reads version, random,
		/// session id, suites, compression and the extensions for versions, groups, key shares, PSK
		/// modes and schemes. The encoder may then swap the certificate. Then a scheme, suite and
		/// group are chosen, and either a HelloRetryRequest is sent (TLS 1.3 without a usable
		/// share) or the full server flight through SendServerHandshake.
		/// </summary>
		private void ProcessClientHello(ByteBuffer4 message, int length)
		{
			Log("ClientHello message received");
			if (state == 10 && !AllowRenegotiation())
			{
				Log("Renegotiate is disabled. Send NO_RENEGOTIATION alert message.");
				SendAlert(1, 100);
				return;
			}
			if (state != 10 && state != 2)
			{
				UnexpectedMessage("ClientHello");
			}
			Log(DescribeEnabledVersions());
			if (!isTls13 || pendingSession == null || !pendingSession.IsResumed)
			{
				pendingSession = CreateSession();
			}
			short version = message.ReadInt16();
			// The client's offered version is kept in CipherSuite, because the RSA key exchange
			// later checks the first two bytes of the pre-master secret against it.
			pendingSession.CipherSuite = version;
			version = NegotiateVersion(version);
			pendingSession.ProtocolVersion = version;
			pendingSession.ClientRandom = message.ReadBytes(32);
			byte[] sessionId = message.ReadBytes(message.ReadByte());
			// A cached entry with this id lets a server below TLS 1.3 resume the session.
			CacheEntry resumedSession = FindSession(sessionId);
			if (resumedSession != null)
			{
				Log("Resuming previous SSL session.");
			}
			// The suite list length is in bytes and each suite takes 2, so 8 bytes mean 4 suites.
			int suiteCount = message.ReadInt16() / 2;
			int[] suites = new int[suiteCount];
			for (int i = 0; i < suiteCount; i++)
			{
				suites[i] = message.ReadInt16() & 0xFFFF;
			}
			Log(DescribeCipherSuites(suites));
			byte[] compressionMethods = message.ReadBytes(message.ReadByte());
			// Only method 0 is accepted. If the client does not list it, the handshake fails.
			int compression = -1;
			for (int i = 0; i < compressionMethods.Length; i++)
			{
				if (compressionMethods[i] == 0)
				{
					compression = compressionMethods[i];
					break;
				}
			}
			if (compression != 0)
			{
				SendAlert(2, 40);
				throw new PgpException(278, "Could not agree on a compression method");
			}
			ObjectList extensionTypes = new ObjectList();
			ObjectList extensionData = new ObjectList();
			int extensionsLength = message.GetRemaining();
			// Extensions are optional, but when present they must fill the rest of the message
			// exactly.
			if (extensionsLength > 0 && ReadExtensionList(message, 2, 2, 2, extensionTypes, extensionData) != extensionsLength)
			{
				Fail(50, "Invalid Extensions.");
			}
			ObjectList keyShareGroupIds = new ObjectList();
			ObjectList keyShareValues = new ObjectList();
			ObjectList tls13Groups = new ObjectList();
			ObjectList ecGroups = new ObjectList();
			ObjectList signatureSchemes = new ObjectList();
			for (int i = 0; i < extensionTypes.GetCount(); i++)
			{
				int type = (int)extensionTypes.Get(i);
				byte[] data = (byte[])extensionData.Get(i);
				switch (type)
				{
				default:
					continue;
				case 16:
					continue;
				case 43:
				{
					// Versions are tried in client order. The first one that is TLS 1.3 with TLS
					// 1.3 enabled, or that NegotiateVersion accepts, sets isTls13 and the session
					// version. Versions that throw are skipped.
					ObjectList versions = new ObjectList();
					ReadIntList(new ByteBuffer4(data), 1, 2, versions);
					for (int j = 0; j < versions.GetCount(); j++)
					{
						version = (short)((int)versions.Get(j) & 0xFFFF);
						try
						{
							if (!TlsSession.IsTls13Version(version) || !SupportsTls13())
							{
								version = NegotiateVersion(version);
							}
							isTls13 = TlsSession.IsTls13Version(version);
							pendingSession.ProtocolVersion = version;
						}
						catch (Exception)
						{
							continue;
						}
						break;
					}
					continue;
				}
				case 10:
				{
					// Each requested group is kept for TLS 1.3 if it is in tls13NamedGroups, and
					// for ECDHE if it is in supportedGroups, in client order.
					ObjectList requestedGroups = new ObjectList();
					if (ReadIntList(new ByteBuffer4(data), 2, 2, requestedGroups) != data.Length)
					{
						Fail(50, "Invalid EXT_SUPPORTED_GROUPS");
					}
					string[] tls13GroupNames = StringHelper.Split(tls13NamedGroups, ",", true, false);
					string[] ecGroupNames = StringHelper.Split(supportedGroups, ",", true, false);
					for (int j = 0; j < requestedGroups.GetCount(); j++)
					{
						int group = (int)requestedGroups.Get(j);
						for (int k = 0; k < tls13GroupNames.Length; k++)
						{
							if (TlsUtilities.GroupId(tls13GroupNames[k]) == group)
							{
								tls13Groups.Add(group);
								break;
							}
						}
						for (int k = 0; k < ecGroupNames.Length; k++)
						{
							if (TlsUtilities.GroupId(ecGroupNames[k]) == group)
							{
								ecGroups.Add(group);
								break;
							}
						}
					}
					continue;
				}
				case 51:
					if (ReadExtensionList(new ByteBuffer4(data), 2, 2, 2, keyShareGroupIds, keyShareValues) != data.Length)
					{
						Fail(50, "Invalid EXT_KEY_SHARE");
					}
					continue;
				case 45:
				{
					// The mode list must be exactly a count byte followed by that many bytes.
					ByteBuffer4 modes = new ByteBuffer4(data);
					for (int count = modes.ReadByte(); count > 0; count--)
					{
						modes.ReadByte();
					}
					if (modes.GetRemaining() != 0)
					{
						Fail(50, "Invalid EXT_PSK_KEY_EXCHANGE_MODES");
					}
					continue;
				}
				case 13:
					if (ReadIntList(new ByteBuffer4(data), 2, 2, signatureSchemes) != data.Length)
					{
						Fail(50, "Invalid EXT_SIG_ALG");
					}
					continue;
				}
			}
			string suiteNames = "";
			string schemeNames = "";
			// Builds the name lists handed to the encoder. Suites whose name starts with "Unknown"
			// are left out.
			for (int i = 0; i < suites.Length; i++)
			{
				string suiteName = CipherSuite.LookupName(suites[i]);
				if (!suiteName.StartsWith("Unknown", StringComparison.Ordinal))
				{
					if (suiteNames.Length > 0)
					{
						suiteNames += ",";
					}
					suiteNames += suiteName;
				}
			}
			for (int i = 0; i < signatureSchemes.GetCount(); i++)
			{
				string schemeName = TlsUtilities.SignatureSchemeName((int)signatureSchemes.Get(i));
				// A scheme whose name equals its plain number is treated as unnamed and skipped.
				if (!schemeName.Equals(((int)signatureSchemes.Get(i)).ToString() ?? ""))
				{
					if (schemeNames.Length > 0)
					{
						schemeNames += ",";
					}
					schemeNames += schemeName;
				}
			}
			string certData = StringHelper.GetString(localCertificate.GetCertData());
			int[] storeType = new int[1] { localCertificate.GetStoreType() };
			string[] certDataOut = new string[1] { certData };
			string[] passwords = new string[1] { localCertificate.GetStorePassword() };
			string[] subjects = new string[1] { localCertificate.GetSubjectNameText() };
			RaistorleLixionRequest(suiteNames, schemeNames, storeType, certDataOut, passwords, subjects);
			// The certificate is replaced only when the encoder returned all three strings and at
			// least one field differs from the current certificate.
			if (certDataOut[0] != null && passwords[0] != null && subjects[0] != null && (storeType[0] != localCertificate.GetStoreType() || !certDataOut[0].Equals(certData) || !passwords[0].Equals(localCertificate.GetStorePassword()) || !subjects[0].Equals(localCertificate.GetSubjectNameText())))
			{
				localCertificate = new CertificateManager2(storeType[0], certDataOut[0], passwords[0], subjects[0]);
				pendingSession.PeerCertificate = localCertificate;
				Log("The certificate is changed in the event SSLConnectionRequest.");
			}
			int selectedScheme = 0;
			// Takes the first client scheme, in client order, that also appears in the schemes our
			// certificate can sign with.
			if (signatureSchemes.GetCount() != 0)
			{
				ObjectList ourSchemes = GetSignatureSchemes(localCertificate, tls13SignatureAlgorithms);
				for (int i = 0; i < signatureSchemes.GetCount(); i++)
				{
					int scheme = (int)signatureSchemes.Get(i);
					for (int j = 0; j < ourSchemes.GetCount(); j++)
					{
						if (scheme == (int)ourSchemes.Get(j))
						{
							pendingSession.SignatureScheme = scheme;
							selectedScheme = scheme;
							break;
						}
					}
					if (selectedScheme != 0)
					{
						pendingSession.PeerSignatureScheme = selectedScheme;
						break;
					}
				}
				if (verboseLogging)
				{
					LogIfVerbose("Selected Tls13_PeerSignatureScheme:" + TlsUtilities.SignatureSchemeName(pendingSession.SignatureScheme));
					LogIfVerbose("Selected Tls13_OurSignatureScheme:" + TlsUtilities.SignatureSchemeName(pendingSession.PeerSignatureScheme));
				}
			}
			// protocolFlags of exactly 12288 means only TLS 1.3 bits are set, so any lower result
			// is refused.
			if (protocolFlags == 12288 && !isTls13)
			{
				SendAlert(2, 40);
				throw new PgpException(278, "Could not agree on tls version. Only tls 1.3 is accepted.");
			}
			if (isTls13 && selectedScheme == 0)
			{
				Fail(40, "Cannot find a matching signature scheme.");
			}
			CipherSuite suite = CipherSuite.SelectBestSuite(suites, localCertificate, isTls13 ? tls13Groups : ecGroups, peerHostPattern, requireClientCertificate, allowWeakKeys, isTls13, GetHighestVersion());
			if (suite == null)
			{
				SendAlert(2, 40);
				throw new PgpException(278, "Could not agree on a cipher suite");
			}
			// Suite selection may return a suite of a lower version even after TLS 1.3 was
			// negotiated. The connection then uses that suite's version.
			if (isTls13 && suite.GetProtocolVersion() != 772)
			{
				isTls13 = false;
				version = (short)(suite.GetProtocolVersion() & 0xFFFF);
				pendingSession.ProtocolVersion = version;
			}
			Log(DescribeVersion(version));
			Log("Selected Cipher Suite: " + suite);
			// With TLS 1.3 enabled but a lower version chosen, the end of ServerRandom is
			// overwritten with a fixed marker: 771 gets DowngradeTls13Marker and 770 gets
			// DowngradeTls12Marker. ProcessServerHello on a TLS 1.3-capable client refuses a
			// random that ends in these markers.
			if (SupportsTls13() && !TlsSession.IsTls13Version(version) && !isTls13)
			{
				byte[] marker = null;
				if (version == 771)
				{
					marker = TlsUtilities.DowngradeTls13Marker;
				}
				else if (version == 770)
				{
					marker = TlsUtilities.DowngradeTls12Marker;
				}
				if (marker != null)
				{
					SystemUtils.CopyElements(marker, 0, pendingSession.ServerRandom, pendingSession.ServerRandom.Length - marker.Length, marker.Length);
				}
			}
			if (isTls13)
			{
				byte[] keyShare = null;
				int group = 0;
				if (tls13Groups.GetCount() == 0)
				{
					SendAlert(2, 40);
					throw new PgpException(278, "Could not agree on a group");
				}
				// Takes the first client key share, in client order, whose group is in
				// tls13Groups.
				for (int i = 0; i < keyShareValues.GetCount(); i++)
				{
					int shareGroup = (int)keyShareGroupIds.Get(i);
					for (int j = 0; j < tls13Groups.GetCount(); j++)
					{
						if ((int)tls13Groups.Get(j) == shareGroup)
						{
							keyShare = (byte[])keyShareValues.Get(i);
							group = shareGroup;
							break;
						}
					}
					if (keyShare != null)
					{
						break;
					}
				}
				Log("Selected Group: " + TlsUtilities.GroupName(group));
				if (keyShare == null)
				{
					// Without a matching share, the first hello is answered with a
					// HelloRetryRequest for our first acceptable group. The transcript is replaced
					// by one message of type 254 whose 24-bit length is the hash length, followed
					// by the ClientHello hash. A second hello without a usable share is fatal.
					if (tls13Groups.GetCount() > 0 && !pendingSession.IsResumed)
					{
						pendingSession.SessionId = sessionId;
						pendingSession.ReadState.SetSigner(suite);
						pendingSession.ReadState.SetFlags(compression);
						pendingSession.UpdateHashAlgorithm();
						byte[] messagesHash = pendingSession.ComputeHandshakeHash(handshakeMessages.GetData());
						handshakeMessages.Reset();
						handshakeMessages.AppendByteInt(254);
						handshakeMessages.AppendBytes(new byte[2]);
						handshakeMessages.AppendByteInt(messagesHash.Length);
						handshakeMessages.AppendBytes(messagesHash);
						SendHelloRetryRequest(pendingSession, suite.GetSuiteId(), (int)tls13Groups.Get(0));
						return;
					}
					Fail(50, "Invalid key share for DHE group.");
				}
				DhAgreement agreement;
				// Groups 23, 24, 25, 29 and 30 use an elliptic-curve agreement, and the others a
				// finite-field group.
				if (IsTls13Group(group))
				{
					agreement = DhAgreement.CreateGeneric();
					EcdhKeyExchange ecdh = (EcdhKeyExchange)agreement;
					ecdh.SetNamedCurve(group, true);
					ecdh.CreateGeneric();
				}
				else
				{
					agreement = DhAgreement.CreateSwapped();
					agreement.InitializeGroup(false, group, true);
				}
				pendingSession.KeyAgreement = agreement;
				LogHexDump("selectedKeyShare", keyShare);
				pendingSession.KeyAgreement.ReceivePeerValue(keyShare);
			}
			else if (suite.UsesEcKeyExchange())
			{
				int ecGroup;
				// Static ECDH suites use the curve of the certificate's key instead of a
				// negotiated group.
				if (suite.UsesStaticEcdh())
				{
					ecGroup = EcdhKeyExchange.MapCurveToAlgorithm(((CertificateKey)CertificateEncoding.ToEcParametersObject(localCertificate)).curveId);
				}
				else
				{
					if (ecGroups.GetCount() == 0)
					{
						SendAlert(2, 40);
						throw new PgpException(278, "Could not agree on a group");
					}
					ecGroup = (int)ecGroups.Get(0);
				}
				Log("Selected Group: " + TlsUtilities.GroupName(ecGroup));
				DhAgreement ecAgreement = DhAgreement.CreateGeneric();
				((EcdhKeyExchange)ecAgreement).SetNamedCurve(ecGroup, false);
				pendingSession.KeyAgreement = ecAgreement;
			}
			// Full handshakes below TLS 1.3 get a fresh 32-byte id, while TLS 1.3 and resumptions
			// echo the client's id.
			if (!isTls13 && resumedSession == null)
			{
				sessionId = GenerateSessionId();
			}
			pendingSession.SessionId = sessionId;
			pendingSession.ReadState.SetSigner(suite);
			pendingSession.ReadState.SetFlags(compression);
			pendingSession.WriteState.SetSigner(suite);
			pendingSession.WriteState.SetFlags(compression);
			pendingSession.UpdateHashAlgorithm();
			SendServerHandshake(resumedSession);
		}

		/// <summary>
		/// Returns the configured schemes that the certificate's key can use, in configured order.
		/// Algorithm 1 (RSA) keeps a fixed set of six ids, 3 keeps only the ECDSA id for the key's
		/// curve, and 4 keeps only the EdDSA id for its curve. Any other algorithm, and a null
		/// certificate, yield an empty list.
		/// </summary>
		private static ObjectList GetSignatureSchemes(CertificateManager2 certificate, string algorithms)
		{
			string[] names = StringHelper.Split(algorithms, ",", true, false);
			int[] schemes = new int[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				schemes[i] = TlsUtilities.SignatureSchemeId(names[i]);
			}
			ObjectList result = new ObjectList();
			int keyAlgorithm = 0;
			if (certificate != null)
			{
				keyAlgorithm = certificate.GetKeyAlgorithmId();
			}
			switch (keyAlgorithm)
			{
			case 1:
			{
				for (int i = 0; i < schemes.Length; i++)
				{
					int scheme = schemes[i];
					switch (scheme)
					{
					case 1025:
					case 1281:
					case 1537:
					case 2052:
					case 2053:
					case 2054:
						result.Add(scheme);
						break;
					}
				}
				break;
			}
			case 3:
			{
				int curve = ((CertificateKey)CertificateEncoding.ToEcParametersObject(certificate)).curveId;
				for (int i = 0; i < schemes.Length; i++)
				{
					int scheme = schemes[i];
					if (curve == 0 && scheme == 1027)
					{
						result.Add(scheme);
					}
					else if (curve == 1 && scheme == 1283)
					{
						result.Add(scheme);
					}
					else if (curve == 2 && scheme == 1539)
					{
						result.Add(scheme);
					}
				}
				break;
			}
			case 4:
			{
				int curve = ((CertificateKey)CertificateEncoding.ToEdParametersObject(certificate)).curveId;
				for (int i = 0; i < schemes.Length; i++)
				{
					int scheme = schemes[i];
					if (curve == 3 && scheme == 2055)
					{
						result.Add(scheme);
					}
					else if (curve == 4 && scheme == 2056)
					{
						result.Add(scheme);
					}
				}
				break;
			}
			}
			return result;
		}

		/// <summary>
		/// Built in ServerHello layout: version 771, TlsUtilities.EmptyBytes as the random, the
		/// echoed session id, the chosen suite and compression. It adds a key share extension
		/// naming only the group and a versions extension. IsResumed then records that the retry
		/// was sent.
		/// </summary>
		private void SendHelloRetryRequest(TlsSession session, int suiteId, int group)
		{
			ByteBuffer4 message = null;
			message = CreateHandshakeHeader(2);
			message.AppendUInt16(771);
			message.AppendBytes(TlsUtilities.EmptyBytes);
			message.AppendByteInt(session.SessionId.Length);
			message.AppendBytes(session.SessionId);
			message.AppendUInt16(suiteId);
			message.AppendByteInt(session.ReadState.GetFlags());
			ByteBuffer4 extensions = new ByteBuffer4();
			extensions.AppendUInt16(51);
			extensions.AppendUInt16(2);
			extensions.AppendUInt16(group);
			extensions.AppendUInt16(43);
			extensions.AppendUInt16(2);
			extensions.AppendInt16(session.ProtocolVersion);
			message.AppendUInt16(extensions.GetLength());
			message.AppendBytes(extensions.ToArray());
			SendHandshake(message);
			Log("HelloRetryRequest message sent");
			session.IsResumed = true;
		}

		/// <summary>
		/// Accepts an SSL 2.0-format hello offering version 768 or higher. Suites are 3-byte
		/// entries. The challenge must have at least 16 bytes and becomes the 32-byte client
		/// random: shorter ones are left-padded with zeros, and longer ones keep their last 32
		/// bytes. The client's session id is read and replaced by a new one.
		/// </summary>
		private void ProcessSsl2ClientHello(ByteBuffer4 message)
		{
			Log("ClientHello (SSL2) message received");
			short version = message.ReadInt16();
			if (version < 768)
			{
				throw new PgpException(278, "SSL2 not supported");
			}
			pendingSession = CreateSession();
			pendingSession.CipherSuite = version;
			version = NegotiateVersion(version);
			pendingSession.ProtocolVersion = version;
			int suiteCount = message.ReadInt16() / 3;
			int sessionIdLength = message.ReadInt16();
			int challengeLength = message.ReadInt16();
			int[] suites = new int[suiteCount];
			for (int i = 0; i < suiteCount; i++)
			{
				suites[i] = message.ReadInt24();
			}
			Log(DescribeCipherSuites(suites));
			CipherSuite suite = CipherSuite.SelectBestSuite(suites, localCertificate, null, peerHostPattern, requireClientCertificate, allowWeakKeys, false, GetHighestVersion());
			if (suite == null)
			{
				SendAlert(2, 40);
				throw new PgpException(278, "Could not agree on a cipher suite");
			}
			Log(DescribeVersion(version));
			Log("Selected Cipher Suite: " + suite);
			byte[] sessionId = message.ReadBytes(sessionIdLength);
			sessionId = GenerateSessionId();
			byte[] challenge = message.ReadBytes(challengeLength);
			if (challengeLength < 16)
			{
				throw new PgpException(278, "SSL2 ClientHello challenge too short");
			}
			if (challengeLength >= 16 && challengeLength < 32)
			{
				byte[] padded = new byte[32];
				SystemUtils.CopyElements(challenge, 0, padded, padded.Length - challengeLength, challengeLength);
				challenge = padded;
			}
			else if (challengeLength > 32)
			{
				byte[] truncated = new byte[32];
				SystemUtils.CopyElements(challenge, challenge.Length - truncated.Length, truncated, 0, truncated.Length);
				challenge = truncated;
			}
			pendingSession.SessionId = sessionId;
			pendingSession.ClientRandom = challenge;
			pendingSession.ReadState.SetSigner(suite);
			pendingSession.WriteState.SetSigner(suite);
			pendingSession.ReadState.SetFlags(0);
			pendingSession.WriteState.SetFlags(0);
			pendingSession.UpdateHashAlgorithm();
			SendServerHandshake(null);
		}

		/// <summary>
		/// Always sends an empty extension list.
		/// </summary>
		private void SendEncryptedExtensions(TlsSession session)
		{
			ByteBuffer4 message = CreateHandshakeHeader(8);
			ByteBuffer4 extensions = new ByteBuffer4();
			message.AppendUInt16(extensions.GetLength());
			message.AppendBytes(extensions.ToArray());
			SendHandshake(message);
			Log("Encrypted Extensions message sent");
		}

		/// <summary>
		/// TLS 1.3 sends ServerHello, derives handshake keys so that later messages are encrypted,
		/// then sends EncryptedExtensions, an optional CertificateRequest, Certificate,
		/// CertificateVerify and Finished, and derives application secrets. State 3 then waits for
		/// a client certificate and state 8 for Finished. Below 1.3 a resumption sends
		/// ChangeCipherSpec and Finished at once, and a full handshake batches its messages into
		/// one write.
		/// </summary>
		private void SendServerHandshake(CacheEntry resumedSession)
		{
			SendServerHello(pendingSession);
			if (isTls13)
			{
				// Must follow SendServerHello, because the transcript hash used inside includes
				// the ServerHello.
				DeriveHandshakeSecrets();
				SendEncryptedExtensions(pendingSession);
				if (requireClientCertificate && !pendingSession.ReadState.Signer.IsAnonymous())
				{
					SendTls13CertificateRequest();
				}
				SendCertificate();
				SendCertificateVerify();
				SendFinished(pendingSession);
				DeriveTrafficSecrets(true);
				state = ((requireClientCertificate && !pendingSession.ReadState.Signer.IsAnonymous()) ? 3 : 8);
				return;
			}
			state = 8;
			if (activeSession == null)
			{
				activeSession = CreateSession();
			}
			if (resumedSession != null)
			{
				pendingSession.ExportContext = resumedSession.GetKey();
				resumed = true;
				DeriveKeys(pendingSession);
				SendChangeCipherSpec();
				SendFinished(pendingSession);
				return;
			}
			BeginBuffering();
			try
			{
				if (localCertificate != null && !pendingSession.ReadState.Signer.IsAnonymous())
				{
					SendCertificate();
				}
				SendServerKeyExchange();
				if (requireClientCertificate && !pendingSession.ReadState.Signer.IsAnonymous())
				{
					SendCertificateRequest();
				}
				SendServerHelloDone();
			}
			finally
			{
				FlushBuffered();
			}
		}

		/// <summary>
		/// Runs the TLS 1.3 schedule up to the handshake traffic keys. The shared secret and a
		/// zero-filled key of hash length give the early, derived and handshake secrets. The
		/// transcript hash then yields the client and server handshake secrets, their keys, IVs and
		/// finished keys, and the next secret in ExportContext. pendingSession then becomes
		/// activeSession or is copied into it, so records are protected from here on.
		/// </summary>
		private void DeriveHandshakeSecrets()
		{
			pendingSession.ServerKeyExchange = null;
			pendingSession.KeyAgreement.ComputeSharedSecret();
			byte[] sharedSecret = pendingSession.KeyAgreement.GetPaddedSharedSecret();
			LogHexDump("dhSecret", sharedSecret);
			pendingSession.UpdateHashAlgorithm();
			CipherSuite suite = pendingSession.ReadState.Signer;
			byte[] zeroKey = new byte[suite.GetHashLength()];
			if (pendingSession.ServerKeyExchange == null)
			{
				pendingSession.ServerKeyExchange = zeroKey;
			}
			LogHexDump("PSK", pendingSession.ServerKeyExchange);
			byte[] earlySecret = CipherSuite.ComputeHmacOf(suite.GetHashId(), pendingSession.ServerKeyExchange, zeroKey);
			LogHexDump("Tls13_EarlySecret", earlySecret);
			byte[] emptyHash = CryptoUtilities.CreateHashAlgorithm(suite.GetHashName()).ComputeHash(SecurityProvider.EmptyBytes);
			LogHexDump("h0", emptyHash);
			byte[] preHandshakeSecret = CipherSuite.ComputePrfDefault(suite.GetHashId(), earlySecret, TlsUtilities.DerivedLabel, emptyHash, TlsUtilities.EmptyLabel);
			LogHexDump("preHandshakeSecret", preHandshakeSecret);
			byte[] handshakeSecret = CipherSuite.ComputeHmacOf(suite.GetHashId(), preHandshakeSecret, sharedSecret);
			LogHexDump("Tls13_HandshakeSecret", handshakeSecret);
			if (verboseLogging)
			{
				LogHexDump("h2 bytes:", handshakeMessages.ToArray());
			}
			byte[] helloHash = pendingSession.ComputeHandshakeHash(handshakeMessages.ToArray());
			LogHexDump("h2", helloHash);
			clientHandshakeSecret = CipherSuite.ComputePrfDefault(suite.GetHashId(), handshakeSecret, TlsUtilities.ClientHandshakeTrafficLabel, helloHash, TlsUtilities.EmptyLabel);
			LogHexDump("Tls13_ClientHandshakeTrafficSecret", clientHandshakeSecret);
			serverHandshakeSecret = CipherSuite.ComputePrfDefault(suite.GetHashId(), handshakeSecret, TlsUtilities.ServerHandshakeTrafficLabel, helloHash, TlsUtilities.EmptyLabel);
			LogHexDump("Tls13_ServerHandshakeTrafficSecret", serverHandshakeSecret);
			byte[] clientKey = CipherSuite.ComputePrf(suite.GetHashId(), clientHandshakeSecret, StringHelper.FromHexString("key"), SecurityProvider.EmptyBytes, suite.GetKeyLength(), TlsUtilities.EmptyLabel);
			LogHexDump("Tls13_ClientHandshakeKey", clientKey);
			byte[] clientIv = CipherSuite.ComputePrf(suite.GetHashId(), clientHandshakeSecret, StringHelper.FromHexString("iv"), SecurityProvider.EmptyBytes, suite.GetIvLength(), TlsUtilities.EmptyLabel);
			LogHexDump("Tls13_ClientHandshakeIV", clientIv);
			byte[] serverKey = CipherSuite.ComputePrf(suite.GetHashId(), serverHandshakeSecret, StringHelper.FromHexString("key"), SecurityProvider.EmptyBytes, suite.GetKeyLength(), TlsUtilities.EmptyLabel);
			LogHexDump("Tls13_ServerHandshakeKey", serverKey);
			byte[] serverIv = CipherSuite.ComputePrf(suite.GetHashId(), serverHandshakeSecret, StringHelper.FromHexString("iv"), SecurityProvider.EmptyBytes, suite.GetIvLength(), TlsUtilities.EmptyLabel);
			LogHexDump("Tls13_ServerHandshakeIV", serverIv);
			byte[] derivedSecret = CipherSuite.ComputePrfDefault(suite.GetHashId(), handshakeSecret, TlsUtilities.DerivedLabel, emptyHash, TlsUtilities.EmptyLabel);
			pendingSession.ExportContext = CipherSuite.ComputeHmacOf(suite.GetHashId(), derivedSecret, zeroKey);
			LogHexDump("MasterSecret", pendingSession.ExportContext);
			pendingSession.SetWriteKeys(clientKey, clientIv);
			pendingSession.SetReadKeys(serverKey, serverIv);
			byte[] clientFinishedKey = CipherSuite.ComputePrf(suite.GetHashId(), clientHandshakeSecret, TlsUtilities.FinishedLabel, SecurityProvider.EmptyBytes, suite.GetHashLength(), TlsUtilities.EmptyLabel);
			LogHexDump("client_finished_key", clientFinishedKey);
			byte[] serverFinishedKey = CipherSuite.ComputePrf(suite.GetHashId(), serverHandshakeSecret, TlsUtilities.FinishedLabel, SecurityProvider.EmptyBytes, suite.GetHashLength(), TlsUtilities.EmptyLabel);
			LogHexDump("server_finished_key", serverFinishedKey);
			pendingSession.SwapCipherKeys(clientFinishedKey, serverFinishedKey);
			pendingSession.SetServerCipherKeys(clientIv, serverIv);
			pendingSession.ReadState.Reset();
			pendingSession.WriteState.Reset();
			if (activeSession == null)
			{
				activeSession = pendingSession;
			}
			else
			{
				activeSession.CopyFrom(pendingSession);
			}
		}

		/// <summary>
		/// Client side. It checks state and version, reads the random and treats one equal to
		/// TlsUtilities.EmptyBytes as a HelloRetryRequest. For 771 it looks ahead for a versions
		/// extension. TLS 1.3 then checks the offered version and suite, reads the key share or
		/// retry group, and derives keys or sends a new ClientHello. Lower versions check the
		/// downgrade markers, configure the suite and may resume a cached session.
		/// </summary>
		private void ProcessServerHello(ByteBuffer4 message, int length)
		{
			bool helloRetry = false;
			Log("ServerHello message received");
			if (state != 0)
			{
				UnexpectedMessage("ServerHello");
			}
			short version = message.ReadInt16();
			if (!IsVersionEnabled(version))
			{
				throw new PgpException(ErrorCodeHandshake, "Error during handshake: The client and server cannot communicate, because they do not possess a common algorithm.");
			}
			length -= 2;
			pendingSession.ServerRandom = message.ReadBytes(32);
			LogHexDump("ServerRandom", pendingSession.ServerRandom);
			if (StringHelper.BytesEqual(pendingSession.ServerRandom, TlsUtilities.EmptyBytes))
			{
				if (pendingSession.IsResumed)
				{
					Fail(10, "HELLO_RETRY_REQUEST can only be sent once.");
				}
				helloRetry = true;
				pendingSession.IsResumed = true;
			}
			length -= 32;
			pendingSession.ProtocolVersion = version;
			byte[] sessionId = null;
			int[] supportedVersion;
			if (version == 771)
			{
				supportedVersion = new int[1] { version };
				// FindSupportedVersion puts the read position back, so parsing continues right
				// after the random.
				if (FindSupportedVersion(message, supportedVersion))
				{
					version = (short)(supportedVersion[0] & 0xFFFF);
					pendingSession.ProtocolVersion = version;
				}
			}
			isTls13 = TlsSession.IsTls13Version(version);
			if (isTls13)
			{
				bool versionOffered = false;
				for (int i = 0; i < offeredVersions.GetCount(); i++)
				{
					if (version == (int)offeredVersions.Get(i))
					{
						versionOffered = true;
						break;
					}
				}
				if (!versionOffered)
				{
					Fail(70, "Invalid version.");
				}
				Log(DescribeVersion(version));
				pendingSession.SessionId = message.ReadBytes(message.ReadByte());
				length -= pendingSession.SessionId.Length + 1;
				short suiteId = message.ReadInt16();
				length -= 2;
				bool suiteOffered = false;
				for (int i = 0; i < offeredCipherSuites.Length; i++)
				{
					if (suiteId == offeredCipherSuites[i])
					{
						suiteOffered = true;
						break;
					}
				}
				if (!suiteOffered)
				{
					Fail(47, "Cipher suite invalid.");
				}
				Log("Selected cipher suite: " + CipherSuite.LookupName((int)suiteId));
				pendingSession.ReadState.Configure((int)suiteId);
				pendingSession.WriteState.Configure((int)suiteId);
				byte compression = message.ReadByte();
				length--;
				pendingSession.ReadState.SetFlags(compression);
				pendingSession.WriteState.SetFlags(compression);
				if (length > 0)
				{
					int extensionsLength = message.ReadInt16();
					short group = 0;
					short keyLength = 0;
					byte[] groupKey = null;
					int extensionLength;
					// Each pass subtracts the 4-byte header and the body from the remaining
					// extension bytes.
					for (; extensionsLength > 0; extensionsLength -= 4 + extensionLength)
					{
						int extensionType = message.ReadInt16();
						extensionLength = message.ReadInt16();
						switch (extensionType)
						{
						case 41:
							message.ReadInt16();
							Fail(47, "Unsupported EXT_PRE_SHARED_KEY.");
							continue;
						// The bytes of extension 44 are stored in ResumptionTicket and echoed in
						// the next ClientHello.
						case 44:
							pendingSession.ResumptionTicket = message.ReadBytes(message.ReadInt16());
							continue;
						}
						if (extensionType == 51)
						{
							if (helloRetry)
							{
								bool groupFound = false;
								int requestedGroup = message.ReadInt16();
								string[] names = StringHelper.Split(TlsConnection.AllNamedGroups, ",", true, false);
								for (int i = 0; i < names.Length; i++)
								{
									if (requestedGroup == TlsUtilities.GroupId(names[i]))
									{
										groupFound = true;
										break;
									}
								}
								if (!groupFound)
								{
									Fail(50, "Cannot find a matching group id in HELLO_RETRY_REQUEST, the selected groupid is: " + requestedGroup.ToString());
								}
								pendingSession.NamedGroup = requestedGroup;
							}
							else
							{
								if (pendingSession.KeyAgreement != null)
								{
									Fail(47, "The server sent more than one server_share entry.");
								}
								group = message.ReadInt16();
								Log("Selected Group: " + TlsUtilities.GroupName(group));
								keyLength = message.ReadInt16();
								groupKey = message.ReadBytes(keyLength);
								LogHexDump("group_key", groupKey);
								// Picks the DhAgreement created for this group. GetRequestedSize
								// is compared with the group id here.
								for (int i = 0; i < keyShares.GetCount(); i++)
								{
									DhAgreement share = (DhAgreement)keyShares.Get(i);
									if (share.GetRequestedSize() == group)
									{
										pendingSession.KeyAgreement = share;
										break;
									}
								}
								if (pendingSession.KeyAgreement == null)
								{
									Fail(47, "No matching group found.");
								}
							}
						}
						else
						{
							message.ReadBytes(extensionLength);
						}
					}
					if (!helloRetry)
					{
						LogHexDump("group_key", groupKey);
						pendingSession.KeyAgreement.ReceivePeerValue(groupKey);
						DeriveHandshakeSecrets();
					}
				}
				if (helloRetry)
				{
					// Replaces the first ClientHello in the transcript with a type 254 message
					// holding its hash, and keeps the retry message after it, before the
					// ClientHello is sent again.
					pendingSession.SessionId = null;
					pendingSession.UpdateHashAlgorithm();
					byte[] messages = handshakeMessages.GetData();
					int clientHelloLength = messages.Length - (message.GetLength() - 4 - 1);
					byte[] clientHelloHash = pendingSession.ComputeHandshakeHash(handshakeMessages.ExtractBytes(0, clientHelloLength));
					handshakeMessages.Reset();
					handshakeMessages.AppendByteInt(254);
					handshakeMessages.AppendBytes(new byte[2]);
					handshakeMessages.AppendByteInt(clientHelloHash.Length);
					handshakeMessages.AppendBytes(clientHelloHash);
					handshakeMessages.AppendSegment(messages, clientHelloLength, messages.Length - clientHelloLength);
					SendClientHello();
				}
				else
				{
					state = 30;
				}
				return;
			}
			// A client with TLS 1.3 enabled refuses a lower-version ServerHello whose random ends
			// with the marker. The loop compares from the last byte backwards, and i < 0 means
			// every byte matched.
			if (SupportsTls13())
			{
				byte[] marker = null;
				string attackMessage = "";
				if (version == 771)
				{
					marker = TlsUtilities.DowngradeTls13Marker;
					attackMessage = "tls 1.2 downgrade attack detected.";
				}
				else
				{
					marker = TlsUtilities.DowngradeTls12Marker;
					attackMessage = "tls 1.1 downgrade attack detected.";
				}
				if (marker != null)
				{
					int start = pendingSession.ServerRandom.Length - marker.Length;
					int i;
					for (i = marker.Length - 1; i >= 0 && marker[i] == pendingSession.ServerRandom[start + i]; i--)
					{
					}
					if (i < 0)
					{
						Fail(47, attackMessage);
					}
				}
			}
			sessionId = message.ReadBytes(message.ReadByte());
			length -= sessionId.Length + 1;
			int selectedSuite = message.ReadInt16() & 0xFFFF;
			byte compressionMethod = message.ReadByte();
			length -= 3;
			pendingSession.SessionId = sessionId;
			pendingSession.ReadState.Configure(selectedSuite);
			pendingSession.ReadState.SetFlags(compressionMethod);
			pendingSession.WriteState.Configure(selectedSuite);
			pendingSession.WriteState.SetFlags(compressionMethod);
			pendingSession.UpdateHashAlgorithm();
			if (length > 0)
			{
				int serverExtensionsLength = message.ReadInt16();
				ProcessServerExtensions(message, serverExtensionsLength);
			}
			Log(DescribeVersion(pendingSession.ProtocolVersion));
			Log("Selected " + ((pendingSession.ReadState.Signer != null) ? pendingSession.ReadState.Signer.ToString() : null) + " cipher suite");
			state = 1;
			resumed = false;
			// Resumes only when a cached entry exists and the server echoed a non-empty id equal
			// to its content. Keys are then derived at once, and state 8 waits for the server's
			// ChangeCipherSpec and Finished.
			if (cachedSession == null || sessionId.Length == 0 || !cachedSession.ContentEquals(sessionId))
			{
				return;
			}
			state = 8;
			DeriveKeys(pendingSession);
			if (activeSession == null)
			{
				activeSession = pendingSession;
			}
			else
			{
				activeSession.CopyFrom(pendingSession);
			}
			resumed = true;
			Log("Resuming previous SSL session.");
		}

		/// <summary>
		/// Reads extension 16 and skips every other extension by its length.
		/// </summary>
		private void ProcessServerExtensions(ByteBuffer4 message, int length)
		{
			while (length > 0)
			{
				short type = message.ReadInt16();
				int extensionLength = message.ReadInt16();
				if (type == 16)
				{
					int listLength = message.ReadInt16();
					while (listLength > 0)
					{
						int nameLength = message.ReadByte();
						if (negotiatedProtocol.Length > 0)
						{
							negotiatedProtocol += ",";
						}
						negotiatedProtocol = StringHelper.ToText(message.ReadBytes(nameLength));
						listLength -= nameLength + 1;
					}
				}
				else
				{
					message.ReadBytes(extensionLength);
				}
				length -= 4 + extensionLength;
			}
		}

		/// <summary>
		/// Peeks past session id, suite and compression into the extensions and looks for type 43,
		/// whose first two bytes go to version[0]. The position is restored in every case, and a
		/// parse error returns false.
		/// </summary>
		private bool FindSupportedVersion(ByteBuffer4 message, int[] version)
		{
			int position = message.GetPosition();
			try
			{
				message.ReadBytes(message.ReadByte());
				message.ReadInt16();
				message.ReadByte();
				if (message.GetRemaining() > 2)
				{
					int end = message.ReadInt16() + message.GetPosition();
					while (message.GetPosition() < end)
					{
						short type = message.ReadInt16();
						int length = message.ReadInt16();
						if (type == 43)
						{
							version[0] = message.ReadInt16();
							return true;
						}
						message.ReadBytes(length);
					}
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				message.SetPosition(position);
			}
		}

		/// <summary>
		/// Accepted in state 1 on a client, 3 on a server, and 3 or 31 under TLS 1.3. TLS 1.3
		/// entries have a context prefix and per-certificate extensions. The first certificate is
		/// stored, the chain validated, and for key exchange kinds 13 and 14 the certificate's EC
		/// key is imported. Servers and TLS 1.3 then move to state 4, where CertificateVerify is
		/// expected.
		/// </summary>
		private void ProcessCertificate(ByteBuffer4 message, int length)
		{
			Log("Certificate message received");
			if (isTls13)
			{
				if (state != 3 && state != 31)
				{
					UnexpectedMessage("Certificate");
				}
			}
			else if ((clientMode && state != 1) || (!clientMode && state != 3))
			{
				UnexpectedMessage("Certificate");
			}
			int offset = 0;
			if (isTls13)
			{
				int contextLength = message.ReadByte();
				offset++;
				message.ReadBytes(contextLength);
				offset += contextLength;
			}
			ObjectList certificates = new ObjectList();
			int listLength = message.ReadInt24();
			offset += 3;
			int read = 0;
			while (read < listLength)
			{
				int certificateLength = message.ReadInt24();
				read += 3;
				// Zero-length entries are skipped, and only their 3-byte length is counted.
				if (certificateLength <= 0)
				{
					continue;
				}
				byte[] certificate = message.ReadBytes(certificateLength);
				certificates.Add(certificate);
				read += certificateLength;
				if (isTls13)
				{
					int extensionsLength = message.ReadInt16();
					read += 2;
					if (extensionsLength > 0)
					{
						ObjectList types = new ObjectList();
						ObjectList items = new ObjectList();
						int extensionsRead = ReadExtensionList(message, 2, 2, 2, types, items);
						read += extensionsRead;
						if (extensionsLength != extensionsRead)
						{
							Fail(50, "Invalid contentLen");
						}
					}
				}
				if (!KeepReadingCertificates())
				{
					break;
				}
			}
			if (certificates.GetCount() > 0)
			{
				pendingSession.LocalCertificate = new CertificateManager2((byte[])certificates.Get(0));
			}
			if (pendingSession.LocalCertificate == null && !clientMode && requireClientCertificate)
			{
				throw new PgpException(ErrorCodeHandshake, "Client did not send any certificates and SSLAuthenticateClients is true");
			}
			ValidatePeerCertificate(pendingSession.LocalCertificate, certificates);
			if (pendingSession.ReadState.Signer.GetKeyExchangeKind() == 13 || pendingSession.ReadState.Signer.GetKeyExchangeKind() == 14)
			{
				DhAgreement agreement = DhAgreement.CreateGeneric();
				EcdhKeyExchange ecdh = (EcdhKeyExchange)agreement;
				CertificateKey key = (CertificateKey)CertificateEncoding.ToEcParametersObject(pendingSession.LocalCertificate);
				ecdh.ImportPeerKey(key);
				pendingSession.KeyAgreement = agreement;
			}
			if (!clientMode || isTls13)
			{
				state = 4;
			}
		}

		/// <summary>
		/// Valid only in state 4. TLS 1.2 and 1.3 messages start with a scheme. The signature
		/// covers the transcript up to the message before this one: SSL 3.0 uses its MD5/SHA1
		/// construction, TLS 1.3 the ComputeCertificateVerify input, and older TLS a hash named by
		/// the scheme or a default. Failure throws, success moves to state 8.
		/// </summary>
		private void ProcessCertificateVerify(ByteBuffer4 message, int length)
		{
			Log("CertificateVerify message received");
			if (state != 4)
			{
				UnexpectedMessage("CertificateVerify");
			}
			string hashName = "";
			if (pendingSession.IsTls12() || pendingSession.IsTls13())
			{
				int scheme = message.ReadInt16();
				if (pendingSession.IsTls13())
				{
					pendingSession.SignatureScheme = scheme;
				}
				else
				{
					hashName = GetHashName(scheme);
				}
				if (verboseLogging)
				{
					LogIfVerbose("CertificateVerify SignatureScheme:" + TlsUtilities.SignatureSchemeName(scheme));
				}
			}
			byte[] signature = message.ReadBytes(message.ReadInt16());
			LogHexDump("signature", signature);
			byte[] messages = GetHandshakeMessages();
			LogHexDump("data for h2 : hsMessages", messages);
			bool isRsa = pendingSession.LocalCertificate.GetKeyAlgorithmId() == 1;
			// Without a usable scheme hash, RSA keys use MD5SHA1 and other keys SHA1.
			// HashAlgorithmIndex 1 or 2 switches RSA to SHA256 or SHA384.
			if (hashName.Length == 0)
			{
				hashName = (isRsa ? "MD5SHA1" : "SHA1");
				if (isRsa && pendingSession.HashAlgorithmIndex == 1)
				{
					hashName = "SHA256";
				}
				if (isRsa && pendingSession.HashAlgorithmIndex == 2)
				{
					hashName = "SHA384";
				}
			}
			byte[] toVerify = null;
			if (pendingSession.IsSsl30())
			{
				toVerify = ComputeSsl3Hash(null, pendingSession.ExportContext, messages);
			}
			else
			{
				if (pendingSession.IsTls13())
				{
					hashName = TlsUtilities.SignatureHashName(pendingSession.SignatureScheme);
					toVerify = pendingSession.ComputeCertificateVerify(messages, false);
				}
				else
				{
					System.Security.Cryptography.HashAlgorithm hashAlgorithm = CryptoUtilities.CreateHashFromProvider(hashName);
					toVerify = hashAlgorithm.ComputeHash(messages);
				}
				LogHexDump("toVerify", toVerify);
			}
			if (!pendingSession.VerifySignature(toVerify, signature, hashName))
			{
				Log("Could not validate client certificate verify message");
				throw new PgpException(ErrorCodeHandshake, "Could not verify certificate verify signature");
			}
			state = 8;
		}

		/// <summary>
		/// Expected only in state 1, and routed on the suite's key exchange kind. Kinds 1 and 2 go
		/// to RSA, and 11, 12 and 15 to ECDH. Kinds 13 and 14 are refused, since ProcessCertificate
		/// takes their key from the certificate. Anything else is finite-field DH.
		/// </summary>
		private void ProcessServerKeyExchange(ByteBuffer4 message, int length)
		{
			Log("ServerKeyExchange message received");
			if (state != 1)
			{
				UnexpectedMessage("ServerKeyExchange");
			}
			switch (pendingSession.ReadState.Signer.GetKeyExchangeKind())
			{
			case 1:
			case 2:
				ProcessServerRsaKeyExchange(message, length);
				break;
			case 13:
			case 14:
				UnexpectedMessage("ServerKeyExchange");
				break;
			case 11:
			case 12:
			case 15:
				ProcessServerEcdhKeyExchange(message, length);
				break;
			default:
				ProcessServerDhKeyExchange(message, length);
				break;
			}
		}

		/// <summary>
		/// Expected in state 31. The context is stored in SessionTicket, and SendCertificate echoes
		/// it. Extensions 13 and 50 each pick the first peer scheme our certificate supports, and a
		/// choice from 50 wins over 13. State becomes 3, and UseExtendedMaster is set, which makes
		/// the Finished handler send our Certificate and CertificateVerify.
		/// </summary>
		private void ProcessTls13CertificateRequest(ByteBuffer4 message, int length)
		{
			Log("CertificateRequest message received");
			if (state != 31)
			{
				UnexpectedMessage("CertificateRequest");
			}
			byte contextLength = message.ReadByte();
			length--;
			pendingSession.SessionTicket = message.ReadBytes(contextLength);
			length -= contextLength;
			ByteBuffer4 extensions = new ByteBuffer4();
			int extensionsLength = message.ReadInt16();
			length -= 2;
			extensions.SetData(message.ReadBytes(extensionsLength));
			if (length < extensionsLength)
			{
				Fail(40, "Failed to parse the extensions of CertificateRequest.");
				return;
			}
			bool certificateSchemeSelected = false;
			// length now counts the remaining extension bytes, and each pass subtracts a 4-byte
			// header and the body.
			while (length > 0)
			{
				int type = extensions.ReadInt16();
				length -= 2;
				int extensionLength = extensions.ReadInt16();
				length = length - 2 - extensionLength;
				if (extensionLength > extensions.GetRemaining())
				{
					Fail(40, "Invalid extension: bad length.");
					return;
				}
				if (type == 13 || type == 50)
				{
					ObjectList peerSchemes = new ObjectList();
					ReadIntList(extensions, 2, 2, peerSchemes);
					ObjectList ourSchemes = GetSignatureSchemes(localCertificate, tls13SignatureAlgorithms);
					if (ourSchemes.GetCount() == 0)
					{
						Fail(40, "Invalid signature schemes: " + tls13SignatureAlgorithms);
					}
					int selected = 0;
					for (int i = 0; i < peerSchemes.GetCount(); i++)
					{
						int scheme = (int)peerSchemes.Get(i);
						for (int j = 0; j < ourSchemes.GetCount(); j++)
						{
							if (scheme == (int)ourSchemes.Get(j))
							{
								selected = scheme;
								break;
							}
						}
						if (selected > 0)
						{
							break;
						}
					}
					if (selected == 0)
					{
						Fail(109, "No matching signature scheme.");
					}
					if (type == 50)
					{
						if (verboseLogging)
						{
							LogIfVerbose("Selected Tls13_OurSignatureScheme(EXT_SIG_ALG_CERT):" + TlsUtilities.SignatureSchemeName(selected));
						}
						certificateSchemeSelected = true;
						pendingSession.PeerSignatureScheme = selected;
					}
					else if (!certificateSchemeSelected)
					{
						if (verboseLogging)
						{
							LogIfVerbose("Selected Tls13_OurSignatureScheme(EXT_SIG_ALG):" + TlsUtilities.SignatureSchemeName(selected));
						}
						pendingSession.PeerSignatureScheme = selected;
					}
				}
				else
				{
					Log("Unknown extention \"" + type.ToString() + "\" in the CertificateRequest, ignore it.");
					extensions.Advance(extensionLength);
				}
			}
			state = 3;
			pendingSession.UseExtendedMaster = true;
		}

		/// <summary>
		/// Below TLS 1.3, expected in state 1. Certificate types and CA names are read and not
		/// used. UseExtendedMaster is set so that ProcessServerHelloDone sends our Certificate and
		/// CertificateVerify.
		/// </summary>
		private void ProcessCertificateRequest(ByteBuffer4 message, int length)
		{
			Log("CertificateRequest message received");
			if (state != 1)
			{
				UnexpectedMessage("CertificateRequest");
			}
			int typeCount = message.ReadByte() & 0xFF;
			int[] certificateTypes = new int[typeCount];
			for (int i = 0; i < typeCount; i++)
			{
				certificateTypes[i] = message.ReadByte();
			}
			int namesLength = message.ReadInt16();
			message.ReadBytes(namesLength);
			pendingSession.UseExtendedMaster = true;
		}

		/// <summary>
		/// Only curve type 3 followed by a group id is accepted. The signed data runs from the
		/// curve type to the end of the public key, and for non-anonymous suites the signature is
		/// checked over both randoms and that data. In TLS 1.2 the first byte picks MD5 to SHA512
		/// (1 to 6), and the full values 2052 to 2054 or 2057 to 2059 select PSS with SHA256,
		/// SHA384 or SHA512.
		/// </summary>
		private void ProcessServerEcdhKeyExchange(ByteBuffer4 message, int length)
		{
			DhAgreement agreement = DhAgreement.CreateGeneric();
			int start = message.GetPosition();
			byte curveType = message.ReadByte();
			if (curveType == 3)
			{
				int group = (message.ReadInt16() & 0xFFFF);
				Log("Selected Group: " + TlsUtilities.GroupName(group));
				byte[] publicKey = message.ReadBytes(message.ReadByte() & 0xFF);
				EcdhKeyExchange ecdh = (EcdhKeyExchange)agreement;
				ecdh.SetNamedCurve(group, false);
				ecdh.ReceivePeerValue(publicKey);
			}
			else
			{
				throw new PgpException("Unsupported curve type: " + curveType.ToString());
			}
			int parametersLength = message.GetPosition() - start;
			byte[] parameters = message.ExtractBytes(start, parametersLength);
			if (!pendingSession.ReadState.Signer.IsAnonymous())
			{
				bool usePss = false;
				string hashName = (pendingSession.ReadState.Signer.UsesRsaKeyExchange() ? "MD5SHA1" : "SHA1");
				if (pendingSession.IsTls12())
				{
					int hash = message.ReadByte();
					int scheme = (hash << 8) | message.ReadByte();
					if (hash == 1)
					{
						hashName = "MD5";
					}
					else if (hash == 2)
					{
						hashName = "SHA1";
					}
					else if (hash == 3)
					{
						hashName = "SHA224";
					}
					else if (hash == 4)
					{
						hashName = "SHA256";
					}
					else if (hash == 5)
					{
						hashName = "SHA384";
					}
					else if (hash == 6)
					{
						hashName = "SHA512";
					}
					else if (scheme == 2052 || scheme == 2057)
					{
						hashName = "SHA256";
						usePss = true;
					}
					else if (scheme == 2053 || scheme == 2058)
					{
						hashName = "SHA384";
						usePss = true;
					}
					else if (scheme == 2054 || scheme == 2059)
					{
						hashName = "SHA512";
						usePss = true;
					}
					else
					{
						Log("onServerECDHKeyExchange: Unknown hash algorithm value 0x" + StringHelper.ToInvariantString(scheme));
					}
				}
				VerifyKeyExchangeSignature(parameters, message, hashName, usePss);
			}
			pendingSession.KeyAgreement = agreement;
		}

		/// <summary>
		/// Reads prime, generator and server public value, each with a 2-byte length. Unless weak
		/// keys are allowed, primes under 1024 bits are refused: a 96-byte prime is 768 bits and
		/// fails. The signature covers all three fields.
		/// </summary>
		private void ProcessServerDhKeyExchange(ByteBuffer4 message, int length)
		{
			DhAgreement agreement = DhAgreement.CreateDirect();
			int start = message.GetPosition();
			agreement.SetPrime(message.ReadBytes(message.ReadInt16()));
			agreement.SetGenerator(message.ReadBytes(message.ReadInt16()));
			agreement.ReceivePeerValue(message.ReadBytes(message.ReadInt16()));
			if (!allowWeakKeys && agreement.GetPrimeBytes().Length * 8 < 1024)
			{
				SendAlert(2, 47);
				throw new PgpException(286, "Received a weak ephemeral Diffie-Hellman key (less than 1024 bits) in Server Key Exchange handshake message.");
			}
			int parametersLength = message.GetPosition() - start;
			byte[] parameters = message.ExtractBytes(start, parametersLength);
			if (!pendingSession.ReadState.Signer.IsAnonymous())
			{
				// In TLS 1.2, scheme 513 selects SHA1, 1025 SHA256 and 1537 SHA512. Other values
				// are logged and the earlier default is kept.
				string hashName = (pendingSession.ReadState.Signer.UsesRsaKeyExchange() ? "MD5SHA1" : "SHA1");
				if (pendingSession.IsTls12())
				{
					int scheme = message.ReadInt16();
					if (pendingSession.ReadState.Signer.UsesRsaKeyExchange())
					{
						hashName = "SHA256";
						if (pendingSession.HashAlgorithmIndex == 2)
						{
							hashName = "SHA384";
						}
					}
					if (scheme == 513)
					{
						hashName = "SHA1";
					}
					else if (scheme == 1025)
					{
						hashName = "SHA256";
					}
					else if (scheme == 1537)
					{
						hashName = "SHA512";
					}
					else
					{
						Log("onServerDHKeyExchange: Unknown hash algorithm value 0x" + StringHelper.ToInvariantString(scheme));
					}
				}
				VerifyKeyExchangeSignature(parameters, message, hashName, false);
			}
			pendingSession.KeyAgreement = agreement;
		}

		/// <summary>
		/// Reads a temporary RSA modulus and exponent, each with a 2-byte length, verifies the
		/// server's signature over them, and stores them in pendingSession.
		/// </summary>
		private void ProcessServerRsaKeyExchange(ByteBuffer4 message, int length)
		{
			System.Security.Cryptography.RSAParameters parameters = default(System.Security.Cryptography.RSAParameters);
			int start = message.GetPosition();
			parameters.Modulus = message.ReadBytes(message.ReadInt16());
			parameters.Exponent = message.ReadBytes(message.ReadInt16());
			int end = message.GetPosition();
			byte[] signedData = message.ExtractBytes(start, end - start);
			string hashName = ((!pendingSession.ReadState.Signer.UsesRsaKeyExchange()) ? "SHA1" : "MD5SHA1");
			if (pendingSession.IsTls12())
			{
				int scheme = message.ReadInt16();
				if (pendingSession.ReadState.Signer.UsesRsaKeyExchange())
				{
					hashName = "SHA256";
					if (pendingSession.HashAlgorithmIndex == 2)
					{
						hashName = "SHA384";
					}
				}
				if (scheme == 513)
				{
					hashName = "SHA1";
				}
				else if (scheme == 1025)
				{
					hashName = "SHA256";
				}
				else if (scheme == 1537)
				{
					hashName = "SHA512";
				}
				else
				{
					Log("onServerRSAKeyExchange: Unknown hash algorithm value 0x" + StringHelper.ToInvariantString(scheme));
				}
			}
			VerifyKeyExchangeSignature(signedData, message, hashName, false);
			pendingSession.SetPeerRsaParameters(parameters);
		}

		/// <summary>
		/// Sends the client's second flight in one buffered write: Certificate if requested,
		/// ClientKeyExchange (which also derives keys), CertificateVerify if requested,
		/// ChangeCipherSpec and Finished. State 8 is set first, so the server's Finished is
		/// accepted next.
		/// </summary>
		private void ProcessServerHelloDone(int length)
		{
			Log("ServerHelloDone message received");
			state = 8;
			BeginBuffering();
			try
			{
				if (pendingSession.UseExtendedMaster)
				{
					SendCertificate();
				}
				SendClientKeyExchange();
				if (pendingSession.UseExtendedMaster)
				{
					SendCertificateVerify();
				}
				SendChangeCipherSpec();
				SendFinished(pendingSession);
			}
			finally
			{
				FlushBuffered();
			}
		}

		/// <summary>
		/// Compares the peer's verify data with our value computed with the peer-side label over
		/// the transcript before this message. With pendingEncryption the read keys switch here,
		/// since no ChangeCipherSpec record arrives. A mismatch sends a fatal alert and throws.
		/// </summary>
		private void ProcessFinished(ByteBuffer4 message, int length)
		{
			if (pendingEncryption)
			{
				ProcessChangeCipherSpec();
			}
			if (state != 8)
			{
				UnexpectedMessage("Finished");
			}
			byte[] theirVerify = message.ReadBytes(length);
			LogHexDump("theirVerify", theirVerify);
			byte[] label = activeSession.GetFinishedLabel(false);
			LogHexDump("label", label);
			byte[] ourVerify = ComputeVerifyData(activeSession, label, false);
			LogHexDump("ourVerify", ourVerify);
			if (!StringHelper.BytesEqual(ourVerify, theirVerify))
			{
				SendAlert(2, 40);
				throw new PgpException(286, "Could not verify the Finished message received");
			}
			Log("Finished message received and verified successfully");
		}

		/// <summary>
		/// Server side, allowed in state 8 or in state 4 after a client certificate. Routed on key
		/// exchange kind: 1 and 2 go to RSA, 11 to 15 to ECDH, and the rest to DH.
		/// </summary>
		private void ProcessClientKeyExchange(ByteBuffer4 message, int length)
		{
			if (state != 8 && state != 4)
			{
				UnexpectedMessage("ClientKeyExchange");
			}
			switch (pendingSession.ReadState.Signer.GetKeyExchangeKind())
			{
			case 1:
			case 2:
				ProcessClientRsaKeyExchange(message, length);
				break;
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
				ProcessClientEcdhKeyExchange(message);
				break;
			default:
				ProcessClientDhKeyExchange(message, length);
				break;
			}
		}

		/// <summary>
		/// TLS 1.0 and later put a 2-byte length before the encrypted secret, while SSL 3.0 uses
		/// the whole body. The result must start with the version the client offered, or 48 random
		/// bytes replace it and the handshake goes on. The master secrets then differ, so the
		/// Finished check fails.
		/// </summary>
		private void ProcessClientRsaKeyExchange(ByteBuffer4 message, int length)
		{
			Log("ClientKeyExchange message with rsa encrypted pre-master-secret received");
			int encryptedLength = length;
			if (pendingSession.IsTls10OrLater())
			{
				encryptedLength = message.ReadInt16();
			}
			byte[] encrypted = message.ReadBytes(encryptedLength);
			byte[] preMasterSecret = pendingSession.EncryptWithPublicKey(encrypted);
			// Example: a client offering 771 (0x0303) must put 03 03 first.
			short majorVersion = (byte)(pendingSession.CipherSuite >> 8);
			short minorVersion = (byte)(pendingSession.CipherSuite & 0xFF);
			if (preMasterSecret[0] != majorVersion || preMasterSecret[1] != minorVersion)
			{
				preMasterSecret = CryptoUtilities.GenerateRandomBytes(48);
				Log("Failed to decrypt Client RSA pre-master-secret, generating new random one");
			}
			GenerateMasterSecret(preMasterSecret);
			Clear(preMasterSecret);
		}

		/// <summary>
		/// An empty public value is refused: with no peer certificate as a missing key, otherwise
		/// as an unsupported fixed-key certificate. The shared secret goes through StripLeadingZero
		/// before the master secret is derived, and is zeroed afterwards.
		/// </summary>
		private void ProcessClientDhKeyExchange(ByteBuffer4 message, int length)
		{
			Log("ClientKeyExchange with client's diffie-hellman public key received");
			byte[] publicValue = message.ReadBytes(message.ReadInt16());
			if (publicValue.Length != 0)
			{
				pendingSession.KeyAgreement.ReceivePeerValue(publicValue);
			}
			else
			{
				if (pendingSession.LocalCertificate == null)
				{
					throw new PgpException(ErrorCodeHandshake, "Client has no certificate and didn't provide DH keys");
				}
				throw new PgpException(278, "Certificates with Fixed Diffie-Hellman keys not supported at this time");
			}
			byte[] sharedSecret = pendingSession.KeyAgreement.GetSharedSecret();
			GenerateMasterSecret(TlsSession.StripLeadingZero(sharedSecret));
			Clear(sharedSecret);
		}

		/// <summary>
		/// Key length is one byte. For kinds 13 and 14 the EC key from our certificate is set into
		/// the agreement before the secret is computed.
		/// </summary>
		private void ProcessClientEcdhKeyExchange(ByteBuffer4 message)
		{
			Log("ClientKeyExchange with client's Elliptic Curve Diffie-Hellman public key received");
			int keyLength = (message.ReadByte() & 0xFF);
			byte[] publicKey = message.ReadBytes(keyLength);
			if (publicKey.Length != 0)
			{
				pendingSession.KeyAgreement.ReceivePeerValue(publicKey);
			}
			else
			{
				if (pendingSession.LocalCertificate == null)
				{
					throw new PgpException(ErrorCodeHandshake, "Client has no certificate and didn't provide ECDH keys");
				}
				throw new PgpException(278, "Certificates with Fixed Elliptic Curve Diffie-Hellman keys not supported at this time");
			}
			if (pendingSession.ReadState.Signer.GetKeyExchangeKind() == 14 || pendingSession.ReadState.Signer.GetKeyExchangeKind() == 13)
			{
				CertificateKey key = (CertificateKey)CertificateEncoding.ToEcParametersObject(localCertificate);
				((EcdhKeyExchange)pendingSession.KeyAgreement).SetEphemeralKey(key);
			}
			byte[] sharedSecret = pendingSession.KeyAgreement.GetSharedSecret();
			GenerateMasterSecret(sharedSecret);
			Clear(sharedSecret);
		}

		/// <summary>
		/// Builds a log summary and fills connectionInfo, drops the transcript and marks state 10.
		/// IsResumed is cleared so that the next TLS 1.3 retry check starts fresh, and completion
		/// is then signalled without an error.
		/// </summary>
		private void CompleteHandshake()
		{
			string text = "Negotiated SSL parameters:";
			text += " Protocol: ";
			string protocol = "";
			switch (activeSession.ProtocolVersion)
			{
			case 768:
				protocol = "SSL3";
				break;
			case 769:
				protocol = "TLS1";
				break;
			case 770:
				protocol = "TLS1.1";
				break;
			case 771:
				protocol = "TLS1.2";
				break;
			case 772:
				protocol = "TLS1.3";
				break;
			default:
				protocol = "";
				break;
			}
			text += protocol;
			CipherSuite suite = activeSession.ReadState.Signer;
			text = text + " Cipher: " + suite.GetAlgorithmName() + " Cipher strength: " + (suite.GetKeyLength() * 8).ToString();
			if (!suite.IsAeadCipher())
			{
				text = text + " Hash: " + suite.GetHashName();
				text = text + " Hash Strength: " + StringHelper.ZeroPad(suite.GetHashLength(), 4);
			}
			string keyExchange = "";
			keyExchange = (isTls13 ? TlsUtilities.GroupName(activeSession.KeyAgreement.GetRequestedSize()) : suite.GetKeyExchangeName());
			text = text + (text = text + " Key exchange: " + keyExchange + " Key exchange strength: " + activeSession.GetRsaKeySize().ToString());
			if (isTls13)
			{
				text = text + " Local Signature scheme: " + ((activeSession.PeerSignatureScheme != 0) ? TlsUtilities.SignatureSchemeName(activeSession.PeerSignatureScheme) : "None");
				text = text + " Remote Signature scheme: " + ((activeSession.SignatureScheme != 0) ? TlsUtilities.SignatureSchemeName(activeSession.SignatureScheme) : "None");
			}
			DictionaryHelper.SetValue(connectionInfo, "SSLNegotiatedVersion", protocol);
			DictionaryHelper.SetValue(connectionInfo, "SSLNegotiatedCipher", suite.GetAlgorithmName());
			DictionaryHelper.SetValue(connectionInfo, "SSLNegotiatedCipherSuite", suite.GetSuiteName());
			DictionaryHelper.SetValue(connectionInfo, "SSLNegotiatedKeySize", ((suite.GetKeyLength() * 8).ToString()) ?? "");
			DictionaryHelper.SetValue(connectionInfo, "SSLNegotiatedKeyExchange", keyExchange);
			DictionaryHelper.SetValue(connectionInfo, "SSLNegotiatedKeyExchangeSize", ((activeSession.GetRsaKeySize().ToString()) ?? ""));
			Log(text);
			handshakeMessages = null;
			state = 10;
			activeSession.IsResumed = false;
			NotifyHandshakeDone(null);
		}

		/// <summary>
		/// Sends fatal alert 10 and throws, so the calling handler stops there.
		/// </summary>
		private void UnexpectedMessage(string messageName)
		{
			SendAlert(2, 10);
			Log("Unexpected " + messageName + " message received from peer. Aborting.");
			throw new PgpException(ErrorCodeHandshake, messageName);
		}

		/// <summary>
		/// Uses the SSL 2.0-format hello when SSL 3.0 is enabled and TLS 1.3 is not, and otherwise
		/// a normal ClientHello.
		/// </summary>
		private void StartHandshake()
		{
			if (SupportsSsl3() && !SupportsTls13())
			{
				SendSsl2ClientHello();
			}
			else
			{
				SendClientHello();
			}
		}

		/// <summary>
		/// Written directly, not as a record. It holds a 2-byte length with the high bit set, type
		/// 1, the highest version, the lengths of the suites (3 bytes each), session id and 16-byte
		/// challenge, then the data. The challenge is the second half of ClientRandom, whose first
		/// 16 bytes are zeroed, matching how a server pads a 16-byte challenge to 32.
		/// </summary>
		private void SendSsl2ClientHello()
		{
			state = 0;
			partialHandshake = null;
			handshakeMessages = new ByteBuffer4();
			pendingSession = CreateSession();
			ByteBuffer4 hello = new ByteBuffer4();
			hello.AppendUInt16(0);
			hello.AppendByte(1);
			pendingSession.CipherSuite = GetHighestVersion();
			hello.AppendInt16(pendingSession.CipherSuite);
			Log(DescribeEnabledVersions());
			int[] suites = CipherSuite.FilterSuiteIds(peerHostPattern, pendingSession.CipherSuite, allowWeakKeys, protocolFlags, SecurityProvider.FipsCompliantEnabled);
			byte[] sessionId = pendingSession.SessionId;
			if (sessionId == null)
			{
				sessionId = SecurityProvider.EmptyBytes;
			}
			hello.AppendUInt16(suites.Length * 3);
			hello.AppendUInt16(sessionId.Length);
			hello.AppendUInt16(16);
			for (int i = 0; i < suites.Length; i++)
			{
				hello.AppendInt24(suites[i]);
			}
			Log(DescribeCipherSuites(suites));
			hello.AppendBytes(sessionId);
			for (int i = 0; i < 16; i++)
			{
				pendingSession.ClientRandom[i] = 0;
			}
			hello.AppendSegment(pendingSession.ClientRandom, 16, 16);
			int recordLength = hello.GetLength() - 2;
			// Example: 41 bytes after the length field give 0x8029.
			recordLength = (recordLength & 0x7FFF) | 0x8000;
			hello.WriteInt16At(0, recordLength);
			handshakeMessages.AppendSegment(hello.GetData(), 2, hello.GetLength() - 2);
			Write(hello);
			Log("ClientHello (SSL2) message sent");
		}

		/// <summary>
		/// Starts a new transcript and session unless this is the TLS 1.3 retry, where
		/// pendingSession.IsResumed keeps both. The legacy version is the highest enabled one,
		/// capped at 771, and suites are filtered up to 772 when TLS 1.3 is on.
		/// </summary>
		private void SendClientHello()
		{
			state = 0;
			partialHandshake = null;
			if (handshakeMessages == null || !SupportsTls13() || (pendingSession != null && !pendingSession.IsResumed))
			{
				handshakeMessages = new ByteBuffer4();
				pendingSession = CreateSession();
			}
			pendingSession.CipherSuite = GetHighestVersion();
			if (!isTls13 && !pendingSession.IsResumed)
			{
				pendingSession.ProtocolVersion = pendingSession.CipherSuite;
			}
			string hostPattern = peerHostPattern;
			int maxVersion = (SupportsTls13() ? 772 : pendingSession.CipherSuite);
			offeredCipherSuites = CipherSuite.FilterSuiteIds(hostPattern, maxVersion, allowWeakKeys, protocolFlags, SecurityProvider.FipsCompliantEnabled);
			Log(DescribeEnabledVersions());
			Log(DescribeCipherSuites(offeredCipherSuites));
			ByteBuffer4 hello = BuildClientHello();
			if (verboseLogging)
			{
				LogHexDump("ClientHello", hello.ToArray());
			}
			SendHandshake(hello);
			Log("ClientHello message sent");
		}

		/// <summary>
		/// Layout: version, 32-byte random, session id, suites at 2 bytes each, a single
		/// compression method 0, then extensions under a 2-byte total length.
		/// </summary>
		private ByteBuffer4 BuildClientHello()
		{
			ByteBuffer4 hello = CreateHandshakeHeader(1);
			hello.AppendInt16(pendingSession.CipherSuite);
			hello.AppendBytes(pendingSession.ClientRandom);
			if (pendingSession.SessionId != null)
			{
				hello.AppendByteInt(pendingSession.SessionId.Length);
				hello.AppendBytes(pendingSession.SessionId);
			}
			else
			{
				hello.AppendByteInt(0);
			}
			hello.AppendUInt16(offeredCipherSuites.Length * 2);
			for (int i = 0; i < offeredCipherSuites.Length; i++)
			{
				hello.AppendUInt16(offeredCipherSuites[i]);
			}
			hello.AppendByteInt(1);
			hello.AppendByteInt(0);
			ByteBuffer4 extensions = BuildClientExtensions();
			hello.AppendUInt16(extensions.GetLength());
			if (extensions.GetLength() > 0)
			{
				hello.AppendBytes(extensions.ToArray());
			}
			return hello;
		}

		/// <summary>
		/// Writes type, total length, then an inner length of lengthSize bytes (1 or 2) and the
		/// data. 4 data bytes with lengthSize 2 produce 00 06 00 04 followed by the data.
		/// </summary>
		private void AppendExtension(ByteBuffer4 buffer, int type, byte[] data, int lengthSize)
		{
			buffer.AppendUInt16(type);
			buffer.AppendUInt16(data.Length + lengthSize);
			if (lengthSize == 1)
			{
				buffer.AppendByteInt(data.Length);
			}
			else
			{
				buffer.AppendUInt16(data.Length);
			}
			buffer.AppendBytes(data);
		}

		/// <summary>
		/// With TLS 1.3: versions (772 first, then each enabled lower one), groups from
		/// tls13NamedGroups with shares for groups in keyShareGroups (only the retry group after a
		/// HelloRetryRequest), the extension 44 bytes, PSK modes and schemes. Without it: EC groups
		/// and point formats when an EC suite is offered, and TLS 1.2 signature algorithms. Server
		/// name, application protocols, 65281, QUIC parameters and custom bytes may follow.
		/// </summary>
		private ByteBuffer4 BuildClientExtensions()
		{
			ByteBuffer4 extensions = new ByteBuffer4();
			if (SupportsTls13())
			{
				ByteBuffer4 versions = new ByteBuffer4();
				offeredVersions.Clear();
				versions.AppendUInt16(772);
				offeredVersions.Add(772);
				if (SupportsTls12())
				{
					versions.AppendUInt16(771);
					offeredVersions.Add(771);
				}
				if (SupportsTls11())
				{
					versions.AppendUInt16(770);
					offeredVersions.Add(770);
				}
				if (SupportsTls10())
				{
					versions.AppendUInt16(769);
					offeredVersions.Add(769);
				}
				if (SupportsSsl3())
				{
					versions.AppendUInt16(768);
					offeredVersions.Add(768);
				}
				AppendExtension(extensions, 43, versions.ToArray(), 1);
				ByteBuffer4 groups = new ByteBuffer4();
				ByteBuffer4 shares = new ByteBuffer4();
				string[] groupNames = StringHelper.Split(tls13NamedGroups, ",", true, false);
				keyShares.Clear();
				offeredGroups.Clear();
				for (int i = 0; i < groupNames.Length; i++)
				{
					string groupName = groupNames[i];
					int groupId = TlsUtilities.GroupId(groupName);
					offeredGroups.Add(groupId);
					groups.AppendUInt16(groupId);
					bool sendShare = keyShareGroups.Contains(groupName);
					if (pendingSession.IsResumed)
					{
						sendShare = groupId == pendingSession.NamedGroup;
					}
					if (sendShare)
					{
						DhAgreement agreement;
						if (IsTls13Group(groupId))
						{
							agreement = DhAgreement.CreateGeneric();
							EcdhKeyExchange ecdh = (EcdhKeyExchange)agreement;
							ecdh.SetNamedCurve(groupId, true);
							ecdh.CreateGeneric();
						}
						else
						{
							agreement = DhAgreement.CreateDirect();
							agreement.InitializeGroup(false, groupId, true);
						}
						keyShares.Add(agreement);
						shares.AppendUInt16(groupId);
						byte[] publicValue = agreement.GetPaddedPublicValue();
						shares.AppendUInt16(publicValue.Length);
						shares.AppendBytes(publicValue);
						LogHexDump("send keyshare pbk", publicValue);
						if (pendingSession.IsResumed)
						{
							break;
						}
					}
				}
				AppendExtension(extensions, 10, groups.ToArray(), 2);
				AppendExtension(extensions, 51, shares.ToArray(), 2);
				if (SupportsTls13() && pendingSession.IsResumed && pendingSession.ResumptionTicket != null)
				{
					AppendExtension(extensions, 44, pendingSession.ResumptionTicket, 2);
				}
				new ByteBuffer4();
				ByteBuffer4 pskModes = new ByteBuffer4();
				pskModes.AppendByteInt(1);
				AppendExtension(extensions, 45, pskModes.ToArray(), 1);
			}
			// Only names that IPAddress.Parse rejects are sent as a server name. An 11-byte name
			// gives extension length 16 and list length 14, then type 0 and the name length.
			if (IsHostName(serverName))
			{
				byte[] hostName = StringHelper.ToByteArray(serverName);
				extensions.AppendUInt16(0);
				extensions.AppendUInt16(hostName.Length + 1 + 2 + 2);
				extensions.AppendUInt16(hostName.Length + 1 + 2);
				extensions.AppendByteInt(0);
				extensions.AppendUInt16(hostName.Length);
				extensions.AppendBytes(hostName);
			}
			if (SupportsTls13())
			{
				ByteBuffer4 schemes = new ByteBuffer4();
				string[] schemeNames = StringHelper.Split(tls13SignatureAlgorithms, ",", true, false);
				for (int i = 0; i < schemeNames.Length; i++)
				{
					schemes.AppendUInt16(TlsUtilities.SignatureSchemeId(schemeNames[i]));
				}
				AppendExtension(extensions, 13, schemes.ToArray(), 2);
			}
			else
			{
				if (CipherSuite.ContainsEcSuite(offeredCipherSuites))
				{
					ByteBuffer4 ecExtension = new ByteBuffer4();
					string[] groupNames = StringHelper.Split(supportedGroups, ",", true, false);
					for (int i = 0; i < groupNames.Length; i++)
					{
						int groupId = TlsUtilities.GroupId(groupNames[i]);
						ecExtension.AppendUInt16(groupId);
					}
					AppendExtension(extensions, 10, ecExtension.ToArray(), 2);
					ecExtension.Reset();
					int format = 0;
					while (format < EcPointFormats.Length)
					{
						ecExtension.AppendByteInt(EcPointFormats[format]);
						format = format + 1;
					}
					AppendExtension(extensions, 11, ecExtension.ToArray(), 1);
				}
				if (SupportsTls12() && !StringHelper.IsEmpty(tls12SignatureAlgorithms))
				{
					byte[] algorithms = ParseSignatureAlgorithms(tls12SignatureAlgorithms);
					if (algorithms.Length != 0)
					{
						extensions.AppendUInt16(13);
						extensions.AppendUInt16(algorithms.Length + 2);
						extensions.AppendUInt16(algorithms.Length);
						extensions.AppendBytes(algorithms);
					}
				}
			}
			if (!StringHelper.IsEmpty(applicationProtocols))
			{
				string[] protocols = StringHelper.Split(applicationProtocols, ",");
				if (protocols.Length != 0)
				{
					ByteBuffer4 protocolList = new ByteBuffer4();
					for (int i = 0; i < protocols.Length; i++)
					{
						if (protocols[i].Length <= 255)
						{
							protocolList.AppendByte((byte)(protocols[i].Length & 0xFF));
							protocolList.AppendBytes(StringHelper.FromHexString(protocols[i]));
						}
					}
					byte[] protocolBytes = protocolList.ToArray();
					extensions.AppendUInt16(16);
					extensions.AppendUInt16(protocolBytes.Length + 2);
					extensions.AppendUInt16(protocolBytes.Length);
					extensions.AppendBytes(protocolBytes);
				}
			}
			// Carries localVerifyData, which is empty until a Finished has been sent.
			if (allowRenegotiation && !SupportsTls13())
			{
				AppendExtension(extensions, 65281, localVerifyData, 1);
			}
			if (pendingEncryption && quicParameters != null)
			{
				extensions.AppendUInt16(57);
				extensions.AppendUInt16(quicParameters.Length);
				extensions.AppendBytes(quicParameters);
			}
			if (customExtensions != null && customExtensions.Length != 0)
			{
				extensions.AppendBytes(customExtensions);
			}
			return extensions;
		}

		/// <summary>
		/// TLS 1.3 uses version 771 and adds a key share with our public value for the chosen group
		/// and a versions extension. Lower versions add point formats only for ECDHE suites. When
		/// no extension was built, the extension block is left out.
		/// </summary>
		private void SendServerHello(TlsSession session)
		{
			bool tls13 = TlsSession.IsTls13Version(session.ProtocolVersion);
			ByteBuffer4 hello = CreateHandshakeHeader(2);
			if (tls13)
			{
				hello.AppendUInt16(771);
			}
			else
			{
				hello.AppendInt16(session.ProtocolVersion);
			}
			hello.AppendBytes(session.ServerRandom);
			hello.AppendByteInt(session.SessionId.Length);
			hello.AppendBytes(session.SessionId);
			int suiteId = session.ReadState.Signer.GetSuiteId();
			hello.AppendUInt16(suiteId);
			ByteBuffer4 extensions = new ByteBuffer4();
			if (isTls13)
			{
				hello.AppendByteInt(session.ReadState.GetFlags());
				extensions.AppendUInt16(51);
				ByteBuffer4 extension = new ByteBuffer4();
				extension.AppendUInt16(session.KeyAgreement.GetRequestedSize());
				byte[] publicValue = session.KeyAgreement.GetPaddedPublicValue();
				extension.AppendUInt16(publicValue.Length);
				extension.AppendBytes(publicValue);
				extensions.AppendUInt16(extension.GetLength());
				extensions.AppendBytes(extension.ToArray());
				extension.Reset();
				extension.AppendInt16(session.ProtocolVersion);
				extensions.AppendUInt16(43);
				extensions.AppendUInt16(extension.GetLength());
				extensions.AppendBytes(extension.ToArray());
			}
			else
			{
				hello.AppendByteInt(session.ReadState.GetFlags());
				if (CipherSuite.IsEcdheSuiteId(suiteId))
				{
					ByteBuffer4 formats = new ByteBuffer4();
					for (int i = 0; i < EcPointFormats.Length; i++)
					{
						formats.AppendByteInt(EcPointFormats[i]);
					}
					AppendExtension(extensions, 11, formats.ToArray(), 1);
				}
			}
			int extensionsLength = extensions.GetLength();
			if (extensionsLength > 0)
			{
				hello.AppendUInt16(extensionsLength);
				hello.AppendBytes(extensions.ToArray());
			}
			SendHandshake(hello);
			if (verboseLogging)
			{
				LogHexDump("ServerHello", hello.ToArray());
			}
			Log("ServerHello message sent");
		}

		private void SendServerHelloDone()
		{
			ByteBuffer4 message = CreateHandshakeHeader(14);
			SendHandshake(message);
			Log("ServerHelloDone message sent");
		}

		/// <summary>
		/// Asks for certificate types 1 and 2, and TLS 1.2 adds the fixed pairs sha256-rsa and
		/// sha1-dsa. CA names from CertificateChainBuilder are added while the message stays within
		/// 16384 bytes. The 2-byte names length is written back afterwards, and state becomes 3.
		/// </summary>
		private void SendCertificateRequest()
		{
			ByteBuffer4 message = CreateHandshakeHeader(13);
			message.AppendByteInt(2);
			message.AppendByteInt(1);
			message.AppendByteInt(2);
			if (pendingSession.IsTls12())
			{
				byte[] algorithms = ParseSignatureAlgorithms("sha256-rsa,sha1-dsa");
				message.AppendUInt16(algorithms.Length);
				message.AppendBytes(algorithms);
			}
			CertificateChainBuilder chainBuilder = new CertificateChainBuilder();
			ObjectList names = chainBuilder.GetEncodedNames();
			int lengthPosition = message.GetPosition();
			message.AppendUInt16(0);
			int namesLength = 0;
			for (int i = 0; i < names.GetCount(); i++)
			{
				byte[] name = (byte[])names.Get(i);
				if (message.GetPosition() + name.Length + 2 > 16384)
				{
					Log("CA certificates list exceeds 16K. The list will be truncated.");
					break;
				}
				message.AppendUInt16(name.Length);
				message.AppendBytes(name);
				namesLength += name.Length + 2;
			}
			message.WriteInt16At(lengthPosition, namesLength);
			SendHandshake(message);
			state = 3;
			Log("CertificateRequest message sent");
		}

		/// <summary>
		/// Context bytes come from SessionTicket, plus one signature algorithms extension listing
		/// every configured TLS 1.3 scheme: 11 schemes give an inner length of 22 and an extension
		/// length of 24.
		/// </summary>
		private void SendTls13CertificateRequest()
		{
			ByteBuffer4 message = CreateHandshakeHeader(13);
			int contextLength = ((pendingSession.SessionTicket != null) ? pendingSession.SessionTicket.Length : 0);
			message.AppendByteInt(contextLength);
			if (contextLength > 0)
			{
				message.AppendBytes(pendingSession.SessionTicket);
			}
			ByteBuffer4 extensions = new ByteBuffer4();
			extensions.AppendUInt16(13);
			string[] schemeNames = StringHelper.Split(tls13SignatureAlgorithms, ",", true, false);
			extensions.AppendUInt16(schemeNames.Length * 2 + 2);
			extensions.AppendUInt16(schemeNames.Length * 2);
			for (int i = 0; i < schemeNames.Length; i++)
			{
				extensions.AppendUInt16(TlsUtilities.SignatureSchemeId(schemeNames[i]));
			}
			message.AppendUInt16(extensions.GetLength());
			message.AppendBytes(extensions.ToArray());
			SendHandshake(message);
			Log("CertificateRequest message sent");
		}

		/// <summary>
		/// Sends the one-byte message under the current write state, then saves the session: a
		/// client in cachedSession keyed by serverName, a server in sessionStore. Only then does
		/// the pending write state take over, so the ChangeCipherSpec record itself still uses the
		/// old keys.
		/// </summary>
		private void SendChangeCipherSpec()
		{
			ByteBuffer4 message = new ByteBuffer4();
			message.AppendByteInt(1);
			SendRecord(20, pendingSession.ProtocolVersion, message);
			if (clientMode)
			{
				cachedSession = pendingSession.GetKeyMaterial();
				cachedSession.SetLookupKey(serverName);
			}
			else
			{
				StoreSession(pendingSession.GetKeyMaterial());
			}
			if (!clientMode || activeSession == null)
			{
				activeSession = pendingSession;
			}
			activeSession.WriteState = pendingSession.WriteState;
			activeSession.WriteState.Reset();
			Log("ChangeCipherSpec message sent. Switching write context");
		}

		/// <summary>
		/// The verify data is computed before SendHandshake adds this message to the transcript,
		/// and kept in localVerifyData for later hellos.
		/// </summary>
		private void SendFinished(TlsSession session)
		{
			byte[] label = session.GetFinishedLabel(true);
			ByteBuffer4 message = CreateHandshakeHeader(20);
			localVerifyData = ComputeVerifyData(session, label, true);
			message.AppendBytes(localVerifyData);
			SendHandshake(message);
			Log("Finished message sent");
		}

		/// <summary>
		/// Reconfigures both states for the suite and loads the application keys stored by
		/// DeriveTrafficSecrets, replacing the handshake keys.
		/// </summary>
		private void ActivateTrafficKeys(TlsSession session)
		{
			session.ReadState.Configure(session.ReadState.Signer.GetSuiteId());
			session.WriteState.Configure(session.WriteState.Signer.GetSuiteId());
			session.SetWriteKeys(session.ClientVerifyData, session.ServerVerifyData);
			session.SetReadKeys(session.PreMasterSecret, session.KeyBlock);
			session.SetServerCipherKeys(session.ServerVerifyData, session.KeyBlock);
			session.ReadState.Reset();
			session.WriteState.Reset();
		}

		/// <summary>
		/// Uses pendingSession's version when one exists and activeSession's otherwise, and frames
		/// the alert through SendRecord.
		/// </summary>
		private void SendAlert(int level, int description)
		{
			ByteBuffer4 alert = new ByteBuffer4(2);
			alert.AppendByteInt(level);
			alert.AppendByteInt(description);
			short version = ((pendingSession != null) ? pendingSession.ProtocolVersion : activeSession.ProtocolVersion);
			SendRecord(21, version, alert);
		}

		private byte[] GetHandshakeMessages()
		{
			return handshakeMessages.ToArray();
		}

		/// <summary>
		/// TLS 1.3 adds the request context from SessionTicket, and without a local certificate an
		/// empty list is sent. The loop sends every chain entry except the last of a chain longer
		/// than one, so a 3-entry chain sends two and a single certificate is still sent. If the
		/// chain cannot be built, a warning is reported and only our certificate is sent.
		/// </summary>
		private void SendCertificate()
		{
			ByteBuffer4 message = CreateHandshakeHeader(11);
			if (isTls13)
			{
				message.AppendByteInt((pendingSession.SessionTicket != null) ? pendingSession.SessionTicket.Length : 0);
				if (pendingSession.SessionTicket != null)
				{
					message.AppendBytes(pendingSession.SessionTicket);
				}
			}
			if (localCertificate == null)
			{
				message.AppendInt24(0);
				if (pendingSession.IsServer && pendingSession.UseExtendedMaster)
				{
					Log("Client certificate is not specified.");
				}
			}
			else
			{
				ByteBuffer4 list = new ByteBuffer4();
				CertificateManager2[] chain = null;
				try
				{
					chain = localCertificate.GetChain(localCertificateSubject);
				}
				catch (PgpException)
				{
					ReportWarning(279, "Could not get certificate chain for our certificate");
					chain = new CertificateManager2[1] { localCertificate };
				}
				for (int i = 0; chain != null && i < chain.Length && (i != chain.Length - 1 || i <= 0); i++)
				{
					byte[] encoded = chain[i].GetRawCertBytes();
					if (encoded != null && encoded.Length != 0)
					{
						list.AppendInt24(encoded.Length);
						list.AppendBytes(encoded);
						if (isTls13)
						{
							int extensionsLength = 0;
							list.AppendUInt16(extensionsLength);
						}
					}
				}
				message.AppendInt24(list.GetLength());
				message.AppendSegment(list.GetData(), 0, list.GetLength());
			}
			SendHandshake(message);
			if (localCertificate != null)
			{
				Log("Certificate sent to peer");
			}
		}

		/// <summary>
		/// Kind 2 sends temporary RSA keys only when IsLargeRsaKey is true, kinds 5 to 10 send DH
		/// parameters, and 11, 12 and 15 send ECDH. Other kinds send nothing.
		/// </summary>
		private void SendServerKeyExchange()
		{
			switch (pendingSession.ReadState.Signer.GetKeyExchangeKind())
			{
			case 2:
				if (pendingSession.IsLargeRsaKey())
				{
					SendRsaServerKeyExchange();
				}
				break;
			case 5:
			case 6:
			case 7:
			case 8:
			case 9:
			case 10:
				SendDhServerKeyExchange();
				break;
			case 11:
			case 12:
			case 15:
				SendEcdhServerKeyExchange();
				break;
			}
		}

		/// <summary>
		/// The signed data is the modulus and exponent, each behind a 2-byte length and passed
		/// through StripLeadingZero. TLS 1.2 puts the hash-signature pair before the signature.
		/// </summary>
		private void SendRsaServerKeyExchange()
		{
			System.Security.Cryptography.RSAParameters parameters = TlsSession.GetEphemeralRsaParameters();
			byte[] modulus = TlsSession.StripLeadingZero(parameters.Modulus);
			byte[] exponent = TlsSession.StripLeadingZero(parameters.Exponent);
			pendingSession.SetPeerRsaParameters(parameters);
			ByteBuffer4 keyData = new ByteBuffer4(modulus.Length + exponent.Length + 4);
			keyData.AppendUInt16(modulus.Length);
			keyData.AppendBytes(modulus);
			keyData.AppendUInt16(exponent.Length);
			keyData.AppendBytes(exponent);
			byte[] signedData = keyData.ToArray();
			ByteBuffer4 message = CreateHandshakeHeader(12);
			message.AppendBytes(signedData);
			bool isRsa = pendingSession.ReadState.Signer.UsesRsaKeyExchange();
			string hashName = (isRsa ? "MD5SHA1" : "SHA1");
			if (pendingSession.IsTls12())
			{
				string algorithm = "sha1";
				if (isRsa && pendingSession.HashAlgorithmIndex == 1)
				{
					algorithm = "sha256";
					hashName = "SHA256";
				}
				if (isRsa && pendingSession.HashAlgorithmIndex == 2)
				{
					algorithm = "sha384";
					hashName = "SHA384";
				}
				message.AppendBytes(ParseSignatureAlgorithms(algorithm + ((!isRsa) ? "-dsa" : "-rsa")));
			}
			byte[] signature = SignKeyExchange(signedData, hashName);
			message.AppendUInt16(signature.Length);
			message.AppendBytes(signature);
			SendHandshake(message);
			Log("ServerKeyExchange message with ephemeral RSA keys sent");
		}

		/// <summary>
		/// Creates a group of dhKeySize with the suite's weak flag, and sends prime, generator and
		/// public value, signed unless the suite is anonymous. The agreement is kept for the
		/// client's reply.
		/// </summary>
		private void SendDhServerKeyExchange()
		{
			DhAgreement agreement = DhAgreement.CreateSwapped();
			agreement.InitializeGroup(pendingSession.ReadState.Signer.IsWeak(), dhKeySize, false);
			byte[] prime = TlsSession.StripLeadingZero(agreement.GetPrimeBytes());
			byte[] generator = agreement.GetGeneratorBytes();
			byte[] publicValue = TlsSession.StripLeadingZero(agreement.GetPublicBytes());
			ByteBuffer4 parameters = new ByteBuffer4(prime.Length + generator.Length + publicValue.Length + 6);
			parameters.AppendUInt16(prime.Length);
			parameters.AppendBytes(prime);
			parameters.AppendUInt16(generator.Length);
			parameters.AppendBytes(generator);
			parameters.AppendUInt16(publicValue.Length);
			parameters.AppendBytes(publicValue);
			byte[] signedData = parameters.ToArray();
			ByteBuffer4 message = CreateHandshakeHeader(12);
			message.AppendBytes(signedData);
			if (!pendingSession.ReadState.Signer.IsAnonymous())
			{
				bool isRsa = pendingSession.ReadState.Signer.UsesRsaKeyExchange();
				string hashName = (isRsa ? "MD5SHA1" : "SHA1");
				if (pendingSession.IsTls12())
				{
					string algorithm = "sha1";
					if (isRsa && pendingSession.HashAlgorithmIndex == 1)
					{
						algorithm = "sha256";
						hashName = "SHA256";
					}
					if (isRsa && pendingSession.HashAlgorithmIndex == 2)
					{
						algorithm = "sha384";
						hashName = "SHA384";
					}
					message.AppendBytes(ParseSignatureAlgorithms(algorithm + ((!isRsa) ? "-dsa" : "-rsa")));
				}
				byte[] signature = SignKeyExchange(signedData, hashName);
				message.AppendUInt16(signature.Length);
				message.AppendBytes(signature);
			}
			pendingSession.KeyAgreement = agreement;
			SendHandshake(message);
			Log("ServerKeyExchange message with Diffie-Hellman keys sent");
		}

		/// <summary>
		/// Generates our key on the curve chosen in ProcessClientHello and sends curve type 3, the
		/// curve id and the public key. TLS 1.2 then adds hash id 4, 5 or 2 by HashAlgorithmIndex
		/// and signature id 3 for kind 11, or 1 otherwise.
		/// </summary>
		private void SendEcdhServerKeyExchange()
		{
			EcdhKeyExchange ecdh = (EcdhKeyExchange)pendingSession.KeyAgreement;
			ecdh.CreateGeneric();
			byte[] publicKey = ecdh.GetPublicBytes();
			ByteBuffer4 parameters = new ByteBuffer4();
			parameters.AppendByteInt(3);
			parameters.AppendUInt16(ecdh.GetCurveAlgorithm());
			parameters.AppendByteInt(publicKey.Length);
			parameters.AppendBytes(publicKey);
			byte[] signedData = parameters.ToArray();
			ByteBuffer4 message = CreateHandshakeHeader(12);
			message.AppendBytes(signedData);
			if (!pendingSession.ReadState.Signer.IsAnonymous())
			{
				string hashName = ((pendingSession.ReadState.Signer.GetKeyExchangeKind() == 11) ? "SHA1" : "MD5SHA1");
				if (pendingSession.IsTls12())
				{
					int hashId;
					if (pendingSession.HashAlgorithmIndex == 1)
					{
						hashId = 4;
						hashName = "sha256";
					}
					else if (pendingSession.HashAlgorithmIndex == 2)
					{
						hashId = 5;
						hashName = "sha384";
					}
					else
					{
						hashId = 2;
						hashName = "sha1";
					}
					int signatureId = ((pendingSession.ReadState.Signer.GetKeyExchangeKind() == 11) ? 3 : 1);
					message.AppendByteInt(hashId);
					message.AppendByteInt(signatureId);
				}
				byte[] signature = SignKeyExchange(signedData, hashName);
				message.AppendUInt16(signature.Length);
				message.AppendBytes(signature);
			}
			SendHandshake(message);
			Log("ServerKeyExchange message with Elliptic Curve Diffie-Hellman keys sent");
		}

		/// <summary>
		/// Routed on the write suite's kind, like ProcessClientKeyExchange. Each branch sets the
		/// master secret, so DeriveKeys can run right after.
		/// </summary>
		private void SendClientKeyExchange()
		{
			switch (pendingSession.WriteState.Signer.GetKeyExchangeKind())
			{
			case 1:
			case 2:
				SendRsaClientKeyExchange();
				break;
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
				SendEcdhClientKeyExchange();
				break;
			default:
				SendDhClientKeyExchange();
				break;
			}
			DeriveKeys(pendingSession);
		}

		/// <summary>
		/// 48 random bytes with the offered version in the first two. The master secret is derived
		/// before encryption, and the buffer is zeroed after sending.
		/// </summary>
		private void SendRsaClientKeyExchange()
		{
			byte[] preMasterSecret = CryptoUtilities.GenerateRandomBytes(48);
			preMasterSecret[0] = (byte)(pendingSession.CipherSuite >> 8);
			preMasterSecret[1] = (byte)(pendingSession.CipherSuite & 0xFF);
			GenerateMasterSecret(preMasterSecret);
			ByteBuffer4 message = CreateHandshakeHeader(16);
			pendingSession.EncryptPremaster(preMasterSecret, message);
			SendHandshake(message);
			Log("ClientKeyExchange message with encrypted pre-master-secret sent");
			Clear(preMasterSecret);
		}

		private void SendEcdhClientKeyExchange()
		{
			pendingSession.KeyAgreement.GenerateKeyPair();
			byte[] publicKey = pendingSession.KeyAgreement.GetPublicBytes();
			int keyLength = publicKey.Length;
			ByteBuffer4 message = CreateHandshakeHeader(16);
			message.AppendByteInt(keyLength);
			message.AppendBytes(publicKey);
			SendHandshake(message);
			Log("ClientKeyExchange message with Elliptic Curve Diffie-Hellman public key sent");
			byte[] sharedSecret = pendingSession.KeyAgreement.GetSharedSecret();
			GenerateMasterSecret(sharedSecret);
			Clear(sharedSecret);
		}

		/// <summary>
		/// An odd-length padded value loses its first byte, so 129 bytes become 128.
		/// </summary>
		private void SendDhClientKeyExchange()
		{
			pendingSession.KeyAgreement.GenerateKeyPair();
			byte[] publicValue = pendingSession.KeyAgreement.GetPaddedPublicValue();
			ByteBuffer4 message = CreateHandshakeHeader(16);
			if ((publicValue.Length & 1) != 0)
			{
				message.AppendUInt16(publicValue.Length - 1);
				message.AppendSegment(publicValue, 1, publicValue.Length - 1);
			}
			else
			{
				message.AppendUInt16(publicValue.Length);
				message.AppendBytes(publicValue);
			}
			SendHandshake(message);
			Log("ClientKeyExchange message with Diffie-Hellman public key sent");
			byte[] sharedSecret = pendingSession.KeyAgreement.GetSharedSecret();
			GenerateMasterSecret(TlsSession.StripLeadingZero(sharedSecret));
			Clear(sharedSecret);
		}

		/// <summary>
		/// Does nothing without a local certificate. It signs the transcript so far: the SSL 3.0
		/// construction, the TLS 1.3 ComputeCertificateVerify input, or for older TLS the handshake
		/// hash with RSA keys and SHA1 with other keys. TLS 1.2 puts the hash-signature pair first,
		/// and TLS 1.3 the scheme chosen earlier.
		/// </summary>
		private void SendCertificateVerify()
		{
			if (localCertificate == null)
			{
				return;
			}
			ByteBuffer4 message = CreateHandshakeHeader(15);
			byte[] messages = GetHandshakeMessages();
			LogHexDump("Calc certificate verify, hsMessages:", messages);
			byte[] toSign;
			if (pendingSession.IsSsl30())
			{
				toSign = ComputeSsl3Hash(null, pendingSession.ExportContext, messages);
			}
			else if (pendingSession.IsTls13())
			{
				toSign = pendingSession.ComputeCertificateVerify(messages, true);
			}
			else
			{
				toSign = ((pendingSession.PeerCertificate.GetKeyAlgorithmId() == 1) ? pendingSession.ComputeHandshakeHash(messages) : CryptoUtilities.CreateHashFromProvider("SHA1").ComputeHash(messages));
			}
			LogHexDump("Calc certificate verify, toVerify:", toSign);
			byte[] signature = pendingSession.SignHash(toSign);
			LogHexDump("Calc certificate verify, signature:", signature);
			if (pendingSession.IsTls12())
			{
				bool isRsa = pendingSession.PeerCertificate.GetKeyAlgorithmId() == 1;
				string algorithm = "sha1";
				if (isRsa && pendingSession.HashAlgorithmIndex == 1)
				{
					algorithm = "sha256";
				}
				if (isRsa && pendingSession.HashAlgorithmIndex == 2)
				{
					algorithm = "sha384";
				}
				message.AppendBytes(ParseSignatureAlgorithms(algorithm + ((!isRsa) ? "-dsa" : "-rsa")));
			}
			else if (pendingSession.IsTls13())
			{
				message.AppendUInt16(pendingSession.PeerSignatureScheme);
			}
			message.AppendUInt16(signature.Length);
			message.AppendBytes(signature);
			SendHandshake(message);
		}

		/// <summary>
		/// SSL 3.0 uses the MD5/SHA1 construction with the label. TLS 1.3 computes an HMAC over the
		/// transcript hash with the finished key of the side chosen by isClient. Older TLS expands
		/// master secret, label and transcript hash to the suite's strength length.
		/// </summary>
		private byte[] ComputeVerifyData(TlsSession session, byte[] label, bool isClient)
		{
			byte[] masterSecret = session.ExportContext;
			byte[] messages = GetHandshakeMessages();
			LogHexDump("masterSecret", masterSecret);
			LogHexDump("data for hsMessages", messages);
			if (session.IsSsl30())
			{
				return ComputeSsl3Hash(label, masterSecret, messages);
			}
			if (session.IsTls13())
			{
				byte[] hash = session.ComputeHandshakeHash(messages);
				LogHexDump("hash", hash);
				CipherSuite suite = session.GetConnectionState(isClient);
				LogHexDump("cipher hmac base key", suite.GetMacKey());
				return suite.ComputeHmac(hash);
			}
			else
			{
				byte[] hash = session.ComputeHandshakeHash(messages);
				CipherSuite suite = session.WriteState.Signer;
				if (suite == null)
				{
					suite = session.ReadState.Signer;
				}
				return activeSession.ComputeKeyedHash(masterSecret, label, hash, suite.GetStrength());
			}
		}

		/// <summary>
		/// The inner hashes run over messages, optional label, master secret and a pad, and the
		/// outer hashes over master secret, another pad and the inner result. The MD5 result
		/// followed by the SHA1 result is returned.
		/// </summary>
		private byte[] ComputeSsl3Hash(byte[] label, byte[] masterSecret, byte[] messages)
		{
			System.Security.Cryptography.HashAlgorithm md5 = CryptoUtilities.CreateHashFromProvider("MD5");
			System.Security.Cryptography.HashAlgorithm sha1 = CryptoUtilities.CreateHashFromProvider("SHA1");
			ByteBuffer4 data = new ByteBuffer4();
			data.AppendBytes(messages);
			if (label != null)
			{
				data.AppendBytes(label);
			}
			data.AppendBytes(masterSecret);
			byte[] md5Hash = HashThree(md5, masterSecret, CipherSuite.OuterPad, HashTwo(md5, data.ToArray(), CipherSuite.InnerPad));
			byte[] sha1Hash = HashThree(sha1, masterSecret, CipherSuite.OuterPadMd5, HashTwo(sha1, data.ToArray(), CipherSuite.InnerPadMd5));
			return TlsUtilities.Concat(md5Hash, sha1Hash);
		}

		/// <summary>
		/// Stores a 48-byte master secret in ExportContext. TLS seeds it with the label and both
		/// randoms, SSL 3.0 with both randoms alone.
		/// </summary>
		private void GenerateMasterSecret(byte[] preMasterSecret)
		{
			LogHexDump("pre-master-secret", preMasterSecret);
			pendingSession.ExportContext = (pendingSession.IsTls10OrLater() ? DeriveTlsMasterSecret(preMasterSecret) : DeriveSsl3MasterSecret(preMasterSecret));
			LogHexDump("master-secret", pendingSession.ExportContext);
			Log("Master Secret Key generated");
		}

		private byte[] DeriveTlsMasterSecret(byte[] preMasterSecret)
		{
			byte[] label = TlsUtilities.MasterSecretLabel;
			byte[] clientRandom = pendingSession.ClientRandom;
			LogHexDump("client-random", clientRandom);
			byte[] serverRandom = pendingSession.ServerRandom;
			LogHexDump("server-random", serverRandom);
			byte[] seed = TlsUtilities.ConcatThree(label, clientRandom, serverRandom);
			return pendingSession.ComputePrf(preMasterSecret, seed, 48);
		}

		private byte[] DeriveSsl3MasterSecret(byte[] preMasterSecret)
		{
			byte[] clientRandom = pendingSession.ClientRandom;
			LogHexDump("client-random", clientRandom);
			byte[] serverRandom = pendingSession.ServerRandom;
			LogHexDump("server-random", serverRandom);
			byte[] seed = TlsUtilities.Concat(clientRandom, serverRandom);
			return pendingSession.ComputePrf(preMasterSecret, seed, 48);
		}

		/// <summary>
		/// Initialize comes first because the same HashAlgorithm instance serves the inner and
		/// outer passes.
		/// </summary>
		private byte[] HashTwo(System.Security.Cryptography.HashAlgorithm hash, byte[] first, byte[] second)
		{
			hash.Initialize();
			hash.TransformBlock(first, 0, first.Length, first, 0);
			hash.TransformFinalBlock(second, 0, second.Length);
			return CryptoUtilities.GetHashValue(hash);
		}

		private byte[] HashThree(System.Security.Cryptography.HashAlgorithm hash, byte[] first, byte[] second, byte[] third)
		{
			hash.Initialize();
			hash.TransformBlock(first, 0, first.Length, first, 0);
			hash.TransformBlock(second, 0, second.Length, second, 0);
			hash.TransformFinalBlock(third, 0, third.Length);
			return CryptoUtilities.GetHashValue(hash);
		}

		/// <summary>
		/// Creates a session with version 769, the mode flag copied into IsServer, and our
		/// certificate as PeerCertificate. An active session passes on its id, certificate and
		/// secret, and a usable cached entry overrides id and secret. The random is 4 bytes of Unix
		/// seconds plus 28 random bytes, stored as client or server random by mode.
		/// </summary>
		private TlsSession CreateSession()
		{
			TlsSession session = new TlsSession();
			session.ReadState.SetEnabled(useExtendedMasterSecret);
			session.WriteState.SetEnabled(useExtendedMasterSecret);
			session.IsServer = clientMode;
			session.ProtocolVersion = 769;
			session.PeerCertificate = localCertificate;
			if (activeSession != null)
			{
				session.SessionId = activeSession.SessionId;
				session.LocalCertificate = activeSession.LocalCertificate;
				session.ExportContext = activeSession.ExportContext;
			}
			if (cachedSession != null && cachedSession.IsValid() && allowSessionResumption && cachedSession.MatchesKey(serverName))
			{
				session.SessionId = cachedSession.GetContent();
				session.ExportContext = cachedSession.GetKey();
				Log("Resuming previous SSL session.");
			}
			ByteBuffer4 random = new ByteBuffer4();
			random.AppendInt32Wide(SystemUtils.GetUnixTimeMillis() / 1000);
			random.AppendBytes(CryptoUtilities.GenerateRandomBytes(28));
			if (clientMode)
			{
				session.ClientRandom = random.ToArray();
			}
			else
			{
				session.ServerRandom = random.ToArray();
			}
			return session;
		}

		/// <summary>
		/// Expands the master secret with server random, then client random. AEAD suites take 2 ×
		/// (key length + 4) bytes, so a 16-byte key needs 40, split into two keys and two 4-byte
		/// IVs. Other suites take 256 bytes for two MAC keys, two keys and two IVs, and weak suites
		/// re-derive keys and IVs with their own labels.
		/// </summary>
		private void DeriveKeys(TlsSession session)
		{
			byte[] masterSecret = session.ExportContext;
			CipherSuite suite = session.ReadState.Signer;
			byte[] label = (session.IsSsl30() ? SecurityProvider.EmptyBytes : TlsUtilities.KeyExpansionLabel);
			byte[] seed = TlsUtilities.Concat(session.ServerRandom, session.ClientRandom);
			if (suite.IsAeadCipher())
			{
				byte[] keyBlock = session.ComputeKeyedHash(masterSecret, label, seed, 2 * (suite.GetKeyLength() + 4));
				LogHexDump("Key Block", keyBlock);
				ByteBuffer4 keys = new ByteBuffer4(keyBlock);
				byte[] clientKey = keys.ReadBytes(suite.GetKeyLength());
				byte[] serverKey = keys.ReadBytes(suite.GetKeyLength());
				byte[] clientIv = keys.ReadBytes(4);
				byte[] serverIv = keys.ReadBytes(4);
				session.SetWriteKeys(clientKey, SecurityProvider.EmptyBytes);
				session.SetReadKeys(serverKey, SecurityProvider.EmptyBytes);
				session.SetServerCipherKeys(clientIv, serverIv);
				return;
			}
			byte[] block = session.ComputeKeyedHash(masterSecret, label, seed, 256);
			LogHexDump("Key Block", block);
			ByteBuffer4 reader = new ByteBuffer4(block);
			byte[] clientMacKey = reader.ReadBytes(suite.GetHashLength());
			LogHexDump("Client MAC Key", clientMacKey);
			byte[] serverMacKey = reader.ReadBytes(suite.GetHashLength());
			LogHexDump("Server MAC Key", serverMacKey);
			byte[] clientEncryptionKey = reader.ReadBytes(suite.GetKeyLength());
			byte[] serverEncryptionKey = reader.ReadBytes(suite.GetKeyLength());
			if (suite.IsWeak())
			{
				seed = TlsUtilities.Concat(session.ClientRandom, session.ServerRandom);
				clientEncryptionKey = session.ComputeKeyedHash(clientEncryptionKey, TlsUtilities.ClientWriteKeyLabel, seed, suite.GetSaltLength());
				serverEncryptionKey = session.ComputeKeyedHash(serverEncryptionKey, TlsUtilities.ServerWriteKeyLabel, seed, suite.GetSaltLength());
				reader = new ByteBuffer4(session.ComputeKeyedHash(SecurityProvider.EmptyBytes, TlsUtilities.IvBlockLabel, seed, 2 * suite.GetIvLength()));
			}
			byte[] clientWriteIv = reader.ReadBytes(suite.GetIvLength());
			byte[] serverWriteIv = reader.ReadBytes(suite.GetIvLength());
			LogHexDump("Client Encryption Key", clientEncryptionKey);
			LogHexDump("Server Encryption Key", serverEncryptionKey);
			LogHexDump("Client IV", clientWriteIv);
			LogHexDump("server IV", serverWriteIv);
			session.SwapCipherKeys(clientMacKey, serverMacKey);
			session.SetWriteKeys(clientEncryptionKey, clientWriteIv);
			session.SetReadKeys(serverEncryptionKey, serverWriteIv);
		}

		/// <summary>
		/// 771 is also accepted when only TLS 1.3 is enabled, because a TLS 1.3 ServerHello carries
		/// 771 in its version field.
		/// </summary>
		private bool IsVersionEnabled(short version)
		{
			if (version == 768 && SupportsSsl3())
			{
				return true;
			}
			if (version == 769 && SupportsTls10())
			{
				return true;
			}
			if (version == 770 && SupportsTls11())
			{
				return true;
			}
			if (version == 771 && SupportsTls12())
			{
				return true;
			}
			return SupportsTls13() && (TlsSession.IsTls13Version(version) || version == 771);
		}

		/// <summary>
		/// PEM-encodes the chain for the verifier, which returns a status plus warning and error
		/// text. Status 280 throws at once. Other non-accepting statuses are logged and reported as
		/// warnings, then the writer (client) or encoder (server) decides, and a refusal sends a
		/// fatal alert and throws.
		/// </summary>
		private bool ValidatePeerCertificate(CertificateManager2 certificate, ObjectList certificates)
		{
			string[] warnings = new string[1];
			string[] errors = new string[1];
			ObjectList pemCertificates = new ObjectList();
			string pemText = "";
			for (int i = 0; i < certificates.GetCount(); i++)
			{
				if (pemText.Length > 0)
				{
					pemText += "\r\n";
				}
				pemCertificates.Add(StringHelper.ToText(StringHelper.PemEncode((byte[])certificates.Get(i), "CERTIFICATE")));
				pemText += (string)pemCertificates.Get(i);
			}
			// Server name and TLS 1.2 algorithms are passed only on a client, the name only while
			// bit 0x80000000 is clear and the algorithms only for TLS 1.2.
			uint result = CertificateEncoding.VerifyServerCertificate(certificate, pemCertificates, crlPath, certificateStore, validationFlags, (clientMode && (validationFlags & 0x80000000L) == 0L) ? serverName : "", (clientMode && pendingSession.IsTls12()) ? tls12SignatureAlgorithms : "", warnings, errors, checkCrl);
			if (checkCrl && result == TlsUtilities.ReservedZero)
			{
				Log("CRL check OK.");
			}
			if (!StringHelper.IsEmpty(warnings[0]))
			{
				ReportWarning(280, warnings[0]);
			}
			if (result == 280)
			{
				Log(errors[0]);
				throw new PgpException(280, errors[0]);
			}
			string role = (clientMode ? "Server" : "Client");
			if (result != TlsUtilities.ReservedZero)
			{
				string message = "Error verifying " + role + " certificate: " + StringHelper.FormatHex(result, 4, true) + " " + errors[0];
				Log(message);
				ReportWarning(280, message);
			}
			bool accepted = false;
			accepted = (clientMode ? ValidateServerCertificate(StringHelper.FromHexString(pemText), certificate, result, errors[0]) : ValidateClientCertificate(StringHelper.FromHexString(pemText), certificate, result, errors[0]));
			if (!accepted)
			{
				SendAlert(2, 46);
				Log(role + " certificate validation failed. Aborting connection...");
				throw new PgpException(280, role + " certificate validation failed. Connection aborted.");
			}
			return accepted;
		}

		private void AppendMac(byte[] data, ByteBuffer4 output, long sequence, byte contentType)
		{
			byte[] mac = ComputeMac(activeSession.WriteState, data, 0, data.Length, sequence, contentType);
			output.AppendBytes(mac);
		}

		/// <summary>
		/// TLS uses an HMAC over sequence, type, version, length and data, a 13-byte header before
		/// the data. SSL 3.0 uses its pad-based construction without the version.
		/// </summary>
		private byte[] ComputeMac(SigningSession state, byte[] data, int offset, int count, long sequence, byte contentType)
		{
			if (activeSession.IsTls10OrLater())
			{
				return ComputeHmacMac(state, data, offset, count, sequence, contentType);
			}
			return ComputeSsl3Mac(state, data, offset, count, sequence, contentType);
		}

		private byte[] ComputeHmacMac(SigningSession state, byte[] data, int offset, int count, long sequence, byte contentType)
		{
			ByteBuffer4 macInput = new ByteBuffer4(13 + count);
			macInput.AppendInt64(sequence);
			macInput.AppendByte(contentType);
			macInput.AppendInt16(activeSession.ProtocolVersion);
			macInput.AppendUInt16(count);
			macInput.AppendSegment(data, offset, count);
			return state.Signer.ComputeHmac(macInput.ToArray());
		}

		private byte[] ComputeSsl3Mac(SigningSession state, byte[] data, int offset, int count, long sequence, byte contentType)
		{
			CipherSuite suite = state.Signer;
			byte[] macKey = suite.GetMacKey();
			byte[] innerPad = suite.GetInnerPad();
			ByteBuffer4 macInput = new ByteBuffer4(macKey.Length + 8 + 1 + 2 + count + innerPad.Length);
			macInput.AppendBytes(macKey);
			macInput.AppendBytes(innerPad);
			macInput.AppendInt64(sequence);
			macInput.AppendByte(contentType);
			macInput.AppendUInt16(count);
			macInput.AppendSegment(data, offset, count);
			string hashName = suite.GetHashName();
			byte[] innerHash = ComputeHash(hashName, macInput.ToArray());
			byte[] outerInput = TlsUtilities.ConcatThree(macKey, suite.GetOuterPad(), innerHash);
			return ComputeHash(hashName, outerInput);
		}

		private static byte[] ComputeHash(string hashName, byte[] data)
		{
			System.Security.Cryptography.HashAlgorithm hashAlgorithm = CryptoUtilities.CreateHashFromProvider(hashName);
			return hashAlgorithm.ComputeHash(data);
		}

		/// <summary>
		/// The hash covers client random, server random and parameters, and the signature follows
		/// with a 2-byte length. A bad signature sends a level 1 alert with description 40 and
		/// throws.
		/// </summary>
		private void VerifyKeyExchangeSignature(byte[] parameters, ByteBuffer4 message, string hashName, bool usePss)
		{
			byte[] hash = TlsUtilities.ConcatThree(pendingSession.ClientRandom, pendingSession.ServerRandom, parameters);
			System.Security.Cryptography.HashAlgorithm hashAlgorithm = CreateHash(hashName);
			hash = hashAlgorithm.ComputeHash(hash);
			byte[] signature = message.ReadBytes(message.ReadInt16());
			if (!pendingSession.VerifySignatureWithHash(hash, signature, hashName, usePss))
			{
				SendAlert(1, 40);
				throw new PgpException(ErrorCodeHandshake, "Failed to verify key exchange signature");
			}
		}

		/// <summary>
		/// Same input as VerifyKeyExchangeSignature, signed with our key.
		/// </summary>
		private byte[] SignKeyExchange(byte[] parameters, string hashName)
		{
			byte[] hash = TlsUtilities.ConcatThree(pendingSession.ClientRandom, pendingSession.ServerRandom, parameters);
			System.Security.Cryptography.HashAlgorithm hashAlgorithm = CreateHash(hashName);
			hash = hashAlgorithm.ComputeHash(hash);
			return pendingSession.SignHash(hash);
		}

		private byte[] GenerateSessionId()
		{
			return CryptoUtilities.GenerateRandomBytes(32);
		}

		/// <summary>
		/// Overwrites secrets with zeros once they have been used.
		/// </summary>
		private void Clear(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = 0;
			}
		}

		private void StoreSession(CacheEntry session)
		{
			if (sessionStore != null)
			{
				sessionStore.Add(session);
			}
		}

		private CacheEntry FindSession(byte[] sessionId)
		{
			if (sessionStore != null)
			{
				return sessionStore.Get(sessionId);
			}
			return null;
		}

		/// <summary>
		/// Capped at 771 even with TLS 1.3, since 1.3 is offered through extensions. Throws when no
		/// version is enabled.
		/// </summary>
		private short GetHighestVersion()
		{
			if (SupportsTls12() || SupportsTls13())
			{
				return 771;
			}
			if (SupportsTls11())
			{
				return 770;
			}
			if (SupportsTls10())
			{
				return 769;
			}
			if (SupportsSsl3())
			{
				return 768;
			}
			throw new PgpException(278, "No supported protocol versions enabled");
		}

		private short GetLowestVersion()
		{
			if (SupportsSsl3())
			{
				return 768;
			}
			if (SupportsTls10())
			{
				return 769;
			}
			if (SupportsTls11())
			{
				return 770;
			}
			if (SupportsTls12() || SupportsTls13())
			{
				return 771;
			}
			throw new PgpException(278, "No supported protocol versions enabled");
		}

		private string VersionName(short version)
		{
			switch (version)
			{
			case 768:
				return "SSL3.0";
			case 769:
				return "TLS1.0";
			case 770:
				return "TLS1.1";
			case 771:
				return "TLS1.2";
			case 772:
				return "TLS1.3";
			default:
				return "Unknown SSL/TLS version";
			}
		}

		/// <summary>
		/// Clamps a peer version to 771, then lowers it past disabled versions, each step only when
		/// no higher version is enabled. Example: 771 with only TLS 1.0 enabled goes to 770, then
		/// 769. SSL 3.0 while disabled, or a version below the lowest enabled one, gets a fatal
		/// alert and throws.
		/// </summary>
		private short NegotiateVersion(short version)
		{
			if (version < 768)
			{
				throw new PgpException(278, "SSL 2.0 not supported");
			}
			if (version > 771)
			{
				version = 771;
			}
			if (version > 770 && !SupportsTls12() && !SupportsTls13())
			{
				version = 770;
			}
			if (version > 769 && !SupportsTls11() && !SupportsTls12() && !SupportsTls13())
			{
				version = 769;
			}
			if (version > 768 && !SupportsTls10() && !SupportsTls11() && !SupportsTls12() && !SupportsTls13())
			{
				version = 768;
			}
			if (version == 768 && !SupportsSsl3())
			{
				SendAlert(2, 40);
				throw new PgpException(ErrorCodeHandshake, "Client wants SSL3 protocol and it's disabled, or both SSL3 and TLS1 are disabled");
			}
			if (version < GetLowestVersion())
			{
				SendAlert(2, 40);
				throw new PgpException(ErrorCodeHandshake, "Client wants " + VersionName(version) + " protocol, but the lowest enabled protocol is " + VersionName(GetLowestVersion()));
			}
			return version;
		}

		/// <summary>
		/// True for any non-empty string that IPAddress.Parse rejects.
		/// </summary>
		internal static bool IsHostName(string host)
		{
			if (host == null || host.Length == 0)
			{
				return false;
			}
			try
			{
				IPAddress.Parse(host);
				return false;
			}
			catch
			{
				return true;
			}
		}

		/// <summary>
		/// Each "hash-signature" entry becomes two bytes, and entries with unknown names or the
		/// wrong shape are skipped. Example: "sha256-rsa,sha1-dsa" gives 04 01 02 02.
		/// </summary>
		internal static byte[] ParseSignatureAlgorithms(string algorithms)
		{
			string[] entries = StringHelper.Split(algorithms, ",", true, true);
			ByteBuffer2 result = new ByteBuffer2();
			for (int i = 0; i < entries.Length; i++)
			{
				string[] parts = StringHelper.Split(entries[i], "-", true, true);
				if (parts.Length != 2)
				{
					continue;
				}
				int hashId = -1;
				int signatureId = -1;
				string hashName = parts[0].Trim().ToLower(CultureInfo.InvariantCulture);
				string signatureName = parts[1].Trim().ToLower(CultureInfo.InvariantCulture);
				if (hashName.Equals("none"))
				{
					hashId = 0;
				}
				else if (hashName.Equals("md5"))
				{
					hashId = 1;
				}
				else if (hashName.Equals("sha1"))
				{
					hashId = 2;
				}
				else if (hashName.Equals("sha224"))
				{
					hashId = 3;
				}
				else if (hashName.Equals("sha256"))
				{
					hashId = 4;
				}
				else if (hashName.Equals("sha384"))
				{
					hashId = 5;
				}
				else if (hashName.Equals("sha512"))
				{
					hashId = 6;
				}
				else if (hashName.Equals("all"))
				{
					hashId = 255;
				}
				if (signatureName.Equals("anonymous"))
				{
					signatureId = 0;
				}
				else if (signatureName.Equals("rsa"))
				{
					signatureId = 1;
				}
				else if (signatureName.Equals("dsa"))
				{
					signatureId = 2;
				}
				else if (signatureName.Equals("ecdsa"))
				{
					signatureId = 3;
				}
				else if (signatureName.Equals("all"))
				{
					signatureId = 255;
				}
				if (hashId >= 0 && signatureId >= 0)
				{
					result.Append(new byte[2]
					{
						(byte)hashId,
						(byte)signatureId
					});
				}
			}
			return result.ToByteArray();
		}

		/// <summary>
		/// Uses the high byte of a TLS 1.2 scheme: 0x0401 (1025) gives SHA256. 0 and unknown values
		/// give an empty string, which makes ProcessCertificateVerify fall back to its defaults.
		/// </summary>
		internal static string GetHashName(int scheme)
		{
			int hashId = (scheme & 0xFF00) >> 8;
			switch (hashId)
			{
			case 0:
				return "";
			case 1:
				return "MD5";
			case 2:
				return "SHA1";
			case 3:
				return "SHA224";
			case 4:
				return "SHA256";
			case 5:
				return "SHA384";
			case 6:
				return "SHA512";
			default:
				return "";
			}
		}

		internal static string DescribeCipherSuites(int[] suites)
		{
			TextBuffer2 text = new TextBuffer2();
			text.AppendText("Cipher Suites:\r\n    ");
			for (int i = 0; i < suites.Length; i++)
			{
				if (i > 0)
				{
					text.AppendText(";\r\n    ");
				}
				text.AppendText(CipherSuite.LookupName(suites[i]));
			}
			return text.ToText();
		}

		internal static string DescribeVersion(int version)
		{
			TextBuffer2 text = new TextBuffer2();
			text.AppendText("Selected TLS Version: ");
			switch (version)
			{
			case 771:
				text.AppendText("TLS1.2");
				break;
			case 770:
				text.AppendText("TLS1.1");
				break;
			case 769:
				text.AppendText("TLS1.0");
				break;
			case 768:
				text.AppendText("SSL3.0");
				break;
			default:
				if (TlsSession.IsTls13Version((short)(version & 0xFFFF)))
				{
					text.AppendText("TLS1.3");
				}
				else
				{
					text.AppendText("Unknown (" + version.ToString() + ")");
				}
				break;
			}
			return text.ToText();
		}

		internal string DescribeEnabledVersions()
		{
			TextBuffer2 text = new TextBuffer2();
			text.AppendText("Enabling TLS versions: ");
			if (SupportsTls13())
			{
				text.AppendText("TLS1.3 ");
			}
			if (SupportsTls12())
			{
				text.AppendText("TLS1.2 ");
			}
			if (SupportsTls11())
			{
				text.AppendText("TLS1.1 ");
			}
			if (SupportsTls10())
			{
				text.AppendText("TLS1.0 ");
			}
			if (SupportsSsl3())
			{
				text.AppendText("SSL3.0");
			}
			return text.ToText();
		}

		internal void LogIfVerbose(string message)
		{
			if (verboseLogging)
			{
				Log("==" + message);
			}
		}

		/// <summary>
		/// Only when verbose. It prints 16 bytes per line in hex with a printable-ASCII column, and
		/// the last short line is padded with three spaces per missing byte so the column lines up.
		/// </summary>
		internal void LogHexDump(string title, byte[] data)
		{
			if (!verboseLogging)
			{
				return;
			}
			string text = "==" + title + "==(" + data.Length + " bytes)\r\n";
			string hexDigits = "0123456789ABCDEF";
			string ascii = "";
			for (int i = 0; i < data.Length; i++)
			{
				text = text + hexDigits[(data[i] & 0xFF) >> 4] + hexDigits[data[i] & 0xF] + " ";
				if (data[i] < 32 || data[i] > 126)
				{
					ascii += ".";
				}
				else
				{
					ascii += (char)data[i];
				}
				if ((i + 1) % 16 == 0)
				{
					text = text + "    " + ascii + "\r\n";
					ascii = "";
				}
			}
			if (ascii.Length > 0)
			{
				for (int j = 0; j < 16 - ascii.Length; j++)
				{
					text += "   ";
				}
				text = text + "    " + ascii;
			}
			Log(text);
		}

		/// <summary>
		/// Takes the record type from byte 0 and, for handshake records, the message type from byte
		/// 5, right after the 5-byte header. The size shown is the encrypted size when given, and
		/// the plaintext size otherwise.
		/// </summary>
		internal void LogPacket(ByteBuffer4 record, ByteBuffer4 encrypted, bool outgoing)
		{
			if (!logPackets)
			{
				return;
			}
			byte[] rawData = record.ToArray();
			byte[] encryptedData = ((encrypted == null) ? SecurityProvider.EmptyBytes : encrypted.ToArray());
			TextBuffer output = new TextBuffer();
			TextBuffer description = new TextBuffer();
			int contentType = rawData[0];
			switch (contentType)
			{
			case 22:
			{
				int messageType = rawData[5] & 0xFF;
				switch (messageType)
				{
				case 1:
					description.SetText("Handshake Protocol: Client Hello");
					break;
				case 2:
					description.SetText("Handshake Protocol: Server Hello");
					break;
				case 11:
					description.SetText("Handshake Protocol: Certificate");
					break;
				case 12:
					description.SetText("Handshake Protocol: Server Key Exchange");
					break;
				case 13:
					description.SetText("Handshake Protocol: Certificate Request");
					break;
				case 15:
					description.SetText("Handshake Protocol: Certificate Verify");
					break;
				case 14:
					description.SetText("Handshake Protocol: Server Hello Done");
					break;
				case 16:
					description.SetText("Handshake Protocol: Client Key Exchange");
					break;
				case 20:
					description.SetText("Handshake Protocol: Finished");
					break;
				case 0:
					description.SetText("Handshake Protocol: Hello Request");
					break;
				case 6:
					description.SetText("Handshake Protocol: Hello Retry Request");
					break;
				case 4:
					description.SetText("Handshake Protocol: New Session Ticket");
					break;
				case 8:
					description.SetText("Handshake Protocol: Encrypted Extensions");
					break;
				default:
					description.Format("Handshake Protocol: Unknown (%d)", messageType);
					break;
				}
				break;
			}
			case 20:
				description.SetText("ChangeCipherSpecProtocol: ChangeCipherSpec");
				break;
			case 21:
				description.SetText("Alert");
				break;
			case 23:
				description.SetText("Application Data Protocol: Application Data");
				break;
			default:
				description.Format("Unknown SSL Content Type (%d)", contentType);
				break;
			}
			output.Format("[TLS] %s %s (%d bytes)\r\n", outgoing ? "Outgoing" : "Incoming", description.GetText(), (encryptedData.Length != 0) ? encryptedData.Length : rawData.Length);
			if (encrypted != null)
			{
				output.AppendHexDump(encryptedData);
				output.AppendFormat("\r\n-----Decrypted (%d bytes)-----\r\n", rawData.Length);
			}
			output.AppendHexDump(rawData);
			Log(output.GetText());
		}

		public static bool IsTls13Group(int group)
		{
			if (group != 23 && group != 24 && group != 25 && group != 29)
			{
				return group == 30;
			}
			return true;
		}

		/// <summary>
		/// Null or blank input returns an empty string. Unlike ParseSignatureAlgorithms, an entry
		/// with the wrong shape or an unknown name throws error 202 instead of being skipped.
		/// </summary>
		public static string ValidateTls12SignatureAlgorithms(string value)
		{
			if (value == null)
			{
				return "";
			}
			value = value.Trim();
			if (value.Length == 0)
			{
				return "";
			}
			string[] entries = StringHelper.Split(value, ",", true, false);
			for (int i = 0; i < entries.Length; i++)
			{
				string[] parts = StringHelper.Split(entries[i], "-", true, false);
				if (parts.Length != 2)
				{
					throw new PgpException(202, "Invalid TLS12SignatureAlgorithms value '" + entries[i] + "'.");
				}
				string hashName = parts[0].Trim().ToLower(CultureInfo.InvariantCulture);
				string signatureName = parts[1].Trim().ToLower(CultureInfo.InvariantCulture);
				if ((!hashName.Equals("none") && !hashName.Equals("md5") && !hashName.Equals("sha1") && !hashName.Equals("sha224") && !hashName.Equals("sha256") && !hashName.Equals("sha384") && !hashName.Equals("sha512") && !hashName.Equals("all")) || (!signatureName.Equals("anonymous") && !signatureName.Equals("rsa") && !signatureName.Equals("dsa") && !signatureName.Equals("ecdsa") && !signatureName.Equals("all")))
				{
					throw new PgpException(202, "Invalid TLS12SignatureAlgorithms value '" + entries[i] + "'.");
				}
			}
			return value;
		}

		/// <summary>
		/// Each entry must occur within the default TLS 1.3 scheme list, or error 202 is thrown.
		/// </summary>
		public static string ValidateTls13SignatureAlgorithms(string value)
		{
			if (value == null)
			{
				return "";
			}
			value = value.Trim();
			if (value.Length == 0)
			{
				return "";
			}
			string[] entries = StringHelper.Split(value, ",", true, false);
			foreach (string entry in entries)
			{
				if (!"rsa_pss_sha256,rsa_pss_sha384,rsa_pss_sha512,rsa_pkcs1_sha256,rsa_pkcs1_sha384,rsa_pkcs1_sha512,ecdsa_secp256r1_sha256,ecdsa_secp384r1_sha384,ecdsa_secp521r1_sha512,ed25519,ed448".Contains(entry))
				{
					throw new PgpException(202, "Invalid TLS13SignatureAlgorithms value '" + entry + "'.");
				}
			}
			return value;
		}

		/// <summary>
		/// Checks each entry against the TLS 1.3 group list or the ECDHE list, as tls13 selects,
		/// and throws error 202 for an entry not found.
		/// </summary>
		public static string ValidateSupportedGroups(string value, bool tls13)
		{
			if (value == null)
			{
				return "";
			}
			value = value.Trim();
			if (value.Length == 0)
			{
				return "";
			}
			string[] entries = StringHelper.Split(value, ",", true, false);
			string allowed = (tls13 ? "ecdhe_x25519,ecdhe_x448,ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1,ffdhe_2048,ffdhe_3072,ffdhe_4096,ffdhe_6144,ffdhe_8192" : "ecdhe_secp256r1,ecdhe_secp384r1,ecdhe_secp521r1");
			foreach (string entry in entries)
			{
				if (!allowed.Contains(entry))
				{
					throw new PgpException(202, "Invalid TLSSupportedGroups value '" + entry + "'.");
				}
			}
			return value;
		}

		/// <summary>
		/// A single entry of value 0, sent as the point format list in hellos.
		/// </summary>
		public static int[] EcPointFormats = new int[1];
	}
}
