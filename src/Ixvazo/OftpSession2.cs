/*
 * Runs one side of an OFTP session over the inherited connection. It negotiates the session start,
 * sends and receives virtual files as framed data packets, and exchanges end-to-end receipts,
 * optionally signing, compressing and encrypting payloads through S/MIME messages. Public calls
 * such as StartSession, CompareOrdinal, RunSessionLoop and FinishSession go through PerformAction,
 * which holds SyncLock, runs one action and then rethrows any error stored in the meantime.
 * Incoming bytes arrive in OnDataReceived, which assembles a 4-byte header and a body into
 * packetData, handles data and end-of-file packets at once, and clears waitingForResponse so that
 * WaitForResponse2 returns and the caller can switch on packetData[0]. The speaker role flips each
 * time TrackPacket sees a change-direction packet in either direction, and progress is reported to
 * the optional IMessageStoreWriter.
 */
using System;

namespace Ixvazo
{
	/// <summary>
	/// Inherits connection handling, SyncLock, LastError and the DataStream/LocalStream slots from
	/// FileTransfer. All protocol state lives in the fields below and is rebuilt by Reset.
	/// </summary>
	internal sealed class OftpSession2 : FileTransfer
	{
		/// <summary>
		/// Codes carried by the PgpException instances this class throws and by the WriteTokenCode
		/// log entries. The methods pass the literal numbers rather than these names, so changing a
		/// value here does not change what is thrown.
		/// </summary>
		public const int ProtocolError = 671;
		public const int InvalidSsidError = 672;
		public const int InvalidSfidError = 673;
		public const int InvalidPasswordError = 674;
		public const int InvalidClientSsidError = 675;
		public const int InvalidClientSfidError = 676;
		public const int InvalidClientPasswordError = 677;
		public const int PacketBuildError = 678;
		public const int FileError = 679;
		public const int GeneralError = 680;
		public const int LocalFileExistsError = 681;
		public const int InvalidHashAlgorithmError = 682;
		public const int CompressionError = 683;
		public const int EncryptionError = 684;
		public const int NoEncryptionCertError = 685;
		public const int NoSigningCertError = 686;
		public const int FileRejectedError = 687;
		public const int UnsupportedVersionError = 688;
		public const int CertificateRequiredError = 689;
		public const int SettingsError = 690;
		public const int ConfigurationError2 = 691;
		private const char PathSeparator = '/';
		public const int HeaderLength = 7;
		private const int ActionInterrupt = 0;
		private const int ActionIdle = 1;
		private const int ActionStartSession = 2;
		/// <summary>
		/// Command bytes of packet bodies. The switch statements use the literals; for example 82
		/// is the command whose body SendCommandPacket writes as "R". Each value must match byte 0
		/// of the body.
		/// </summary>
		private const int CmdSfpa = 50;
		private const int CmdSfna = 51;
		private const int CmdEfpa = 52;
		private const int CmdEfna = 53;
		private const int CmdAuch = 65;
		private const int CmdCdt = 67;
		private const int CmdData = 68;
		private const int CmdEerp = 69;
		private const int CmdEsid = 70;
		private const int CmdSfid = 72;
		private const int CmdSsrm = 73;
		private const int CmdSecd = 74;
		private const int CmdNerp = 78;
		private const int CmdRtr = 80;
		private const int CmdCd = 82;
		private const int CmdAurp = 83;
		private const int CmdEfid = 84;
		private const int CmdSsid = 88;
		private const int ActionSendFile = 19;
		private const int ActionReceiveFiles = 20;
		private const int ActionSendReceipt = 21;
		public const int EncryptionNone = 0;
		public const int EncryptOnly = 1;
		public const int SignOnly = 2;
		public const int SignAndEncrypt = 3;
		public const int ReceiptNone = 0;
		public const int ReceiptStandard = 1;
		public const int ReceiptSigned = 2;
		private const int DefaultPort = 3305;
		private const int SecurePort = 6619;
		private const int StreamModeNone = 0;
		private const int StreamModeInput = 1;
		private const int StreamModeOutput = 2;
		public const int CertStoreUnknown = 0;
		public const int CertStoreMy = 1;
		public const int CertStoreRoot = 2;
		public const int CertStoreTrusted = 3;
		public const int ModeClient = 0;
		public const int ModeServer = 1;
		public const int DirectionSend = 0;
		public const int DirectionReceive = 1;
		public const int DirectionBoth = 2;
		public const int PartyOne = 1;
		public const int PartyTwo = 2;
		public const int PartyThree = 3;
		public const int PartyFour = 4;
		public const int PartyFive = 5;
		public const int PartySix = 6;
		public const int LevelNone = 0;
		public const int LevelLow = 1;
		public const int LevelMedium = 2;
		public const int LevelHigh = 3;
		public const int HashNone = 0;
		public const int HashSha1 = 1;
		public const int HashSha256 = 2;
		public const int HashSha512 = 3;
		public const int HashReserved = 4;
		public const int HashCustom = 10;
		public const int FileHashNone = 0;
		public const int FileHashSha1 = 1;
		public const int FileHashSha256 = 2;
		public const int FileHashSha512 = 3;
		public const int FileHashReserved = 4;
		public const int FileHashCustom = 10;
		public const int FileHashExtended = 11;
		/// <summary>
		/// Byte counters for the body and the 4-byte header of the packet currently being assembled
		/// by OnDataReceived; both restart at zero when a packet is complete.
		/// </summary>
		private int packetBytesRead;
		private int headerBytesRead;
		/// <summary>
		/// 0 while OnDataReceived is collecting the 4-byte header, 1 while it is collecting the
		/// body.
		/// </summary>
		private int readPhase;
		/// <summary>
		/// Action code running inside PerformActionLocked, restored to the previous value when the
		/// action ends; IsReady reports true only at 0.
		/// </summary>
		private int currentAction;
		/// <summary>
		/// Selects which local certificate slot GetConfiguration and SetCertificate address: 0
		/// means all main slots, 1 authentication, 2 decryption, 3 file signing, 4 receipt, 10
		/// rollover.
		/// </summary>
		private int certificateType;
		private int encryptionAlgorithm;
		private int receiptHashAlgorithm;
		private int recipientCertificateType;
		private int virtualFileSecurityLevel;
		private int followRedirects;
		private bool compressFiles;
		private bool overwrite;
		/// <summary>
		/// Cleared by HandleEndFile, HandleEndFileNegative, HandleStartFile rejections, action 20
		/// and HandleEndSession; the receive loops spin on it.
		/// </summary>
		private bool receiving;
		private bool fileReceived;
		private bool signReceipt;
		/// <summary>
		/// Set by WaitForResponse2 and cleared by OnDataReceived when a complete packet has
		/// arrived. This handshake is how every send-then-wait sequence learns that packetData
		/// holds the answer.
		/// </summary>
		private bool waitingForResponse;
		private bool sessionActive;
		private bool sendCdAfterEfpa;
		private bool enforceProtocolVersion;
		private bool acceptAnySfidCode;
		/// <summary>
		/// Data packets received since the last credit packet was sent; HandleData compares it with
		/// the credit count.
		/// </summary>
		private int dataPacketCount;
		private int maxRecordSize;
		private int recordCount;
		private int restartPosition;
		private int sfidFormat;
		private long bytesSent;
		private long bytesReceived;
		private ByteStream2 receiveStream;
		private CertificateManager2 decryptionCertificate;
		private CertificateManager2 rolloverCertificate;
		private CertificateManager2 receiptCertificate;
		private CertificateManager2 fileSigningCertificate;
		private CertificateManager2 authenticationCertificate;
		private CertificateManager2 recipientEncryptionCertificate;
		private CertificateManager2 recipientSigningCertificate;
		private CertificateManager2 recipientReceiptCertificate;
		private CertificateManager2 recipientAuthenticationCertificate;
		private CertificateManager2 recipientRolloverCertificate;
		private CertificateManager2 recipientExtraCertificate;
		private SyndicationDate fileDateTime;
		/// <summary>
		/// Coarse progress marker written by TrackPacket from each logged command and reset to 2 by
		/// ToggleSpeaker and by an end-of-file answer that asks for no receipt.
		/// </summary>
		private int protocolState;
		private bool retry;
		private bool allowRetry;
		/// <summary>
		/// Body of the last complete incoming packet without its header. Byte 0 is the command that
		/// HandlePacket and the waiting callers switch on, so it is overwritten by every new
		/// packet.
		/// </summary>
		private byte[] packetData = SecurityProvider.EmptyBytes;
		/// <summary>
		/// Holds the 4 header bytes of the incoming packet; TrackPacket puts them back in front of
		/// the body when it logs incoming packets.
		/// </summary>
		private byte[] packetHeader = new byte[4];
		private int oftpVersion = 3;
		/// <summary>
		/// True while this side may send commands. It starts true, is set true again when a session
		/// starts on a fresh connection, and flips in ToggleSpeaker on each change-direction
		/// packet.
		/// </summary>
		private bool isSpeaker = true;
		private bool friendlyLogFormat = true;
		private bool deleteOnError = true;
		private bool failOnUntrustedCert = true;
		private bool sendReceipt = true;
		private bool fireEndResponseOnSend = true;
		private bool disconnectAfterEndSession = true;
		private bool allowRouting = true;
		private string virtualFileDateFormat = "MM/dd/yyyy HH:mm:ss";
		private string destination = "";
		private string encodedFileName = "";
		private string processedFilePath = "";
		private string sfid = "";
		private string tempPath = "";
		/// <summary>
		/// Source that SaveTrustedCerts passes to TrustStatusList.ImportCertificates; it can be
		/// replaced through the TrustedCertsData property.
		/// </summary>
		private string trustedCertsData = "http://www.odette.org/TSL/TSL_OFTP2.XML";
		private string downloadDirectory = ".";
		/// <summary>
		/// Always one element, shared by reference with the file-list and file-start events so that
		/// a handler can change the local path of the incoming file.
		/// </summary>
		private string[] receivedFileNames = new string[1];
		/// <summary>
		/// Temporary file that receives payloads needing decoding; HandleEndFile decodes it into
		/// receivedFileNames[0] when it is non-empty.
		/// </summary>
		private string receiveTempFile = "";
		private string fileDescription = "";
		private string sendFilePath = "";
		private string virtualFileName = "";
		private string sendingFileDateTime = "";
		private FileHeader outgoingHeader = new FileHeader();
		private FileHeader incomingHeader = new FileHeader();
		private SessionInfo localSession = new SessionInfo();
		private SessionInfo remoteSession = new SessionInfo();
		private FileRecord outgoingReceipt = new FileRecord();
		private FileRecord incomingReceipt = new FileRecord();
		private ErrorRecord endSessionRecord = new ErrorRecord();
		private ObjectList certificateStore = new ObjectList();
		private string expectedSsid = "";
		private string expectedPassword = "";
		/// <summary>
		/// Store type and subject passed to TrustStatusList.EncodeCertificate when QueueFileEncoded
		/// builds a certificate file.
		/// </summary>
		private int exchangeCertStoreType = 8;
		private string exchangeCertSubject = "*";
		private string receivedFileNameFormat = "%VirtualFileName%";
		private string answerReasonCode = "";
		private string answerReasonText = "";
		/// <summary>
		/// Index into GetHashAlgorithmName, so the default 1 selects "SHA256" for file signatures.
		/// </summary>
		private int fileHashAlgorithm = 1;
		private IMessageStoreWriter messageStoreWriter = null;

		/// <summary>
		/// An owner that implements IMessageStoreWriter becomes the event sink at once. Reset then
		/// brings every field to its start value and sets the port and connection mode through
		/// SetSecureSession(false).
		/// </summary>
		public OftpSession2(object owner, object context) : base(owner, context)
		{
			if (owner is IMessageStoreWriter)
			{
				messageStoreWriter = (IMessageStoreWriter) owner;
			}
			this.Reset();
		}

		/// <summary>
		/// Takes the sink as the event writer only when it implements IMessageStoreWriter, leaving
		/// the previous writer in place otherwise, and then always passes the sink on to the base
		/// class.
		/// </summary>
		public override void AttachSink(object sink)
		{
			if (sink is IMessageStoreWriter)
			{
				messageStoreWriter = (IMessageStoreWriter) sink;
			}
			base.AttachSink(sink);
		}

		/// <summary>
		/// Returns the local certificate in the slot chosen by certificateType. Types 0 and 1 both
		/// return the authentication certificate, and any other type returns null.
		/// </summary>
		public CertificateManager2 GetConfiguration()
		{
			switch (this.certificateType)
			{
			case 0:
				return this.authenticationCertificate;
			case 1:
				return this.authenticationCertificate;
			case 2:
				return this.decryptionCertificate;
			case 3:
				return this.fileSigningCertificate;
			case 4:
				return this.receiptCertificate;
			case 10:
				return this.rolloverCertificate;
			}
			return null;
		}

		/// <summary>
		/// The certificate is checked against certificateStore first, so with failOnUntrustedCert
		/// set an untrusted one throws before any slot changes. Type 0 copies it into four slots
		/// and clears the rollover slot; an unknown type validates it and stores nothing.
		/// </summary>
		public void SetCertificate(CertificateManager2 certificate)
		{
			this.ValidateCertificate(certificate);
			int type = this.certificateType;
			switch (type)
			{
			default:
				break;
			case 0:
				this.authenticationCertificate = this.decryptionCertificate = this.fileSigningCertificate = this.receiptCertificate = certificate;
				this.rolloverCertificate = null;
				break;
			case 1:
				this.authenticationCertificate = certificate;
				break;
			case 2:
				this.decryptionCertificate = certificate;
				break;
			case 3:
				this.fileSigningCertificate = certificate;
				break;
			case 4:
				this.receiptCertificate = certificate;
				break;
			case 10:
				this.rolloverCertificate = certificate;
				break;
			}
		}

		/// <summary>
		/// Returns certificateType, the slot selector used by GetConfiguration and SetCertificate.
		/// </summary>
		public int UpdateDelayClock()
		{
			return this.certificateType;
		}

		public void SetCertificateType(int type)
		{
			this.certificateType = type;
		}

		public string GetRecordFile()
		{
			return this.localSession.GetRemotePassword();
		}

		/// <summary>
		/// Stores the given value as the password that localSession sends in its session start
		/// packet.
		/// </summary>
		public void GetLength(string password)
		{
			this.localSession.SetRemotePassword(password);
		}

		public string GetDataStream()
		{
			return this.destination;
		}

		public void SetDestination(string value)
		{
			this.destination = value;
		}

		public string IsPlatformSecurityEnabled()
		{
			return this.localSession.GetRemoteSsidCode();
		}

		public void SetSsid(string value)
		{
			this.localSession.SetRemoteSsidCode(value);
		}

		public bool GetCompressFiles()
		{
			return this.compressFiles;
		}

		public void SetCompressFiles(bool value)
		{
			this.compressFiles = value;
		}

		public string IsWindowsPlatform()
		{
			return this.downloadDirectory;
		}

		/// <summary>
		/// Stores the receive directory, turning null into an empty string; with an empty directory
		/// HandleStartFile leaves receivedFileNames[0] empty.
		/// </summary>
		public void ParseIntLenient(string directory)
		{
			if (directory == null)
			{
				directory = "";
			}
			this.downloadDirectory = directory;
		}

		public int GetCharsetModeValue()
		{
			return this.encryptionAlgorithm;
		}

		public void SetDelay(int algorithm)
		{
			this.encryptionAlgorithm = algorithm;
		}

		public int CleanSession()
		{
			return this.receiptHashAlgorithm;
		}

		/// <summary>
		/// Accepts 0 to 2 only and throws 682 otherwise. BuildFileHeader combines this value with
		/// encryptionAlgorithm to pick the digest code of the outgoing header.
		/// </summary>
		public void SetReceiptHashAlgorithm(int algorithm)
		{
			if ((algorithm < 0) || (algorithm > 2))
			{
				throw new PgpException(682, "Invalid receipt hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
			}
			this.receiptHashAlgorithm = algorithm;
		}

		public int IsLegacyPlatformSecurity()
		{
			return this.fileHashAlgorithm;
		}

		public void SetFileHashAlgorithm(int algorithm)
		{
			if ((algorithm < 0) || (algorithm > 2))
			{
				throw new PgpException(682, "Invalid file hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
			}
			this.fileHashAlgorithm = algorithm;
		}

		/// <summary>
		/// Maps 0, 1 and 2 to "SHA1", "SHA256" and "SHA512"; any other value gives an empty name.
		/// </summary>
		private string GetHashAlgorithmName(int algorithm)
		{
			if (algorithm == 0)
			{
				return "SHA1";
			}
			if (algorithm == 1)
			{
				return "SHA256";
			}
			if (algorithm == 2)
			{
				return "SHA512";
			}
			return "";
		}

		/// <summary>
		/// True only when no action is running inside PerformActionLocked.
		/// </summary>
		public bool IsReady()
		{
			return this.currentAction == 0;
		}

		public int GetMaxRecordSize()
		{
			return this.maxRecordSize;
		}

		public void SetMaxRecordSize(int size)
		{
			this.maxRecordSize = size;
		}

		public bool GetOverwrite()
		{
			return this.overwrite;
		}

		public void SetOverwrite(bool value)
		{
			this.overwrite = value;
		}

		public CertificateManager2 GetRecipientCertificate()
		{
			switch (this.recipientCertificateType)
			{
			case 0:
				return this.recipientAuthenticationCertificate;
			case 1:
				return this.recipientAuthenticationCertificate;
			case 2:
				return this.recipientEncryptionCertificate;
			case 3:
				return this.recipientSigningCertificate;
			case 4:
				return this.recipientReceiptCertificate;
			case 10:
				return this.recipientRolloverCertificate;
			case 11:
				return this.recipientExtraCertificate;
			}
			return null;
		}

		/// <summary>
		/// Same rules as SetCertificate for the partner's certificates. Type 0 fills four slots and
		/// clears both the rollover and the extra slot, and type 11 is accepted here but not in
		/// SetCertificate.
		/// </summary>
		public void SetRecipientCertificate(CertificateManager2 certificate)
		{
			this.ValidateCertificate(certificate);
			int type = this.recipientCertificateType;
			switch (type)
			{
			default:
				break;
			case 0:
				this.recipientAuthenticationCertificate = this.recipientEncryptionCertificate = this.recipientSigningCertificate = this.recipientReceiptCertificate = certificate;
				this.recipientRolloverCertificate = null;
				this.recipientExtraCertificate = null;
				break;
			case 1:
				this.recipientAuthenticationCertificate = certificate;
				break;
			case 2:
				this.recipientEncryptionCertificate = certificate;
				break;
			case 3:
				this.recipientSigningCertificate = certificate;
				break;
			case 4:
				this.recipientReceiptCertificate = certificate;
				break;
			case 11:
				this.recipientExtraCertificate = certificate;
				break;
			case 10:
				this.recipientRolloverCertificate = certificate;
				break;
			}
		}

		public int GetRecipientCertificateType()
		{
			return this.recipientCertificateType;
		}

		public void SetRecipientCertificateType(int type)
		{
			this.recipientCertificateType = type;
		}

		public bool GetSecureAuthentication()
		{
			return this.localSession.IsSecure();
		}

		public void SetSecureAuthentication(bool value)
		{
			this.localSession.SetSecureFlagFromBool(value);
		}

		public string GetExpectedPassword()
		{
			return this.expectedPassword;
		}

		public void SetExpectedPassword(string value)
		{
			this.expectedPassword = value;
		}

		public string GetSfid()
		{
			return this.sfid;
		}

		public void SetSfid(string value)
		{
			this.sfid = value;
		}

		public string GetExpectedSsid()
		{
			return this.expectedSsid;
		}

		public void SetExpectedSsid(string value)
		{
			this.expectedSsid = value;
		}

		public bool GetSignReceipt()
		{
			return this.signReceipt;
		}

		public void SetSignReceipt(bool value)
		{
			this.signReceipt = value;
		}

		public string GetTempPath()
		{
			return this.tempPath;
		}

		public void SetTempPath(string value)
		{
			this.tempPath = value;
		}

		public int GetCreditCount()
		{
			return this.localSession.GetCredit();
		}

		public void SetCreditCount(int value)
		{
			this.localSession.SetCredit(value);
		}

		public string GetSessionName()
		{
			return this.localSession.GetUserData();
		}

		public void SetSessionName(string value)
		{
			this.localSession.SetUserData(value);
		}

		/// <summary>
		/// The connection counts as open for every mode except 3, which SetSecureSession(false)
		/// selects.
		/// </summary>
		public bool IsConnectionOpen()
		{
			return !(this.GetConnectionMode() == 3);
		}

		/// <summary>
		/// Secure sessions use port 6619 with connection mode 1; otherwise the port is 3305 and the
		/// mode 3, which IsConnectionOpen treats as not open.
		/// </summary>
		public void SetSecureSession(bool secure)
		{
			this.SetRemotePort(secure ? 6619 : 3305);
			this.SetConnectionMode(secure ? 1 : 3);
		}

		public int GetOftpVersion()
		{
			return this.oftpVersion;
		}

		/// <summary>
		/// Keeps the level in two places: oftpVersion drives the packet layouts here, and
		/// localSession writes the level into the session start packet.
		/// </summary>
		public void SetOftpVersion(int version)
		{
			this.oftpVersion = version;
			this.localSession.SetProtocolLevel(version);
		}

		/// <summary>
		/// Below version 2 the date is printed in the fixed "MM/dd/yyyy HH:mm:ss" form, parsed back
		/// and only then formatted with virtualFileDateFormat; later versions format the stored
		/// date directly. Without a date the result is an empty string.
		/// </summary>
		public string GetFileDateTime()
		{
			if (this.fileDateTime == null)
			{
				return "";
			}
			if (this.oftpVersion < 2)
			{
				return new SyndicationDate(SyndicationDate.ParseDateLenient(this.fileDateTime.Format("MM/dd/yyyy HH:mm:ss"), false)).Format(this.virtualFileDateFormat);
			}
			return this.fileDateTime.Format(this.virtualFileDateFormat);
		}

		public void SetFileDateTime(string value)
		{
			// An empty value clears the date, so CompareOrdinal later stamps the file with a newly
			// created SyndicationDate.
			this.fileDateTime = (value.Length == 0 ? null : new SyndicationDate(SyndicationDate.ParseDateLenient(value, false)));
		}

		public int GetSfidFormat()
		{
			return this.sfidFormat;
		}

		/// <summary>
		/// Values outside 0 to 3 fall back to 0 instead of failing.
		/// </summary>
		public void SetSfidFormat(int format)
		{
			if ((format < 0) || (format > 3))
			{
				format = 0;
			}
			this.sfidFormat = format;
		}

		public int GetVirtualFileSecurityLevel()
		{
			return this.virtualFileSecurityLevel;
		}

		public void SetVirtualFileSecurityLevel(int level)
		{
			this.virtualFileSecurityLevel = level;
		}

		public ObjectList GetCertificateStore()
		{
			return this.certificateStore;
		}

		public bool GetSignNerp()
		{
			return this.outgoingReceipt.GetIncludeCreator();
		}

		/// <summary>
		/// Sets the same flag on both the outgoing and incoming receipt records, so the getter
		/// reads only the outgoing one.
		/// </summary>
		public void SetSignNerp(bool value)
		{
			this.outgoingReceipt.SetIncludeCreator(value);
			this.incomingReceipt.SetIncludeCreator(value);
		}

		/// <summary>
		/// Stage 0 runs before a session starts and checks secure authentication; stage 1 runs
		/// before a file is sent and checks the signed-receipt and security-level settings. Stage 1
		/// checks are skipped when IsRouted is true, and every failure throws 688 for a version
		/// below 3 or 689 for a missing certificate.
		/// </summary>
		private void ValidateSettings(int stage)
		{
			if ((stage == 0) && this.GetSecureAuthentication())
			{
				if (this.oftpVersion < 3)
				{
					throw new PgpException(688, "SecureAuthentication is only supported when using OFTP version 2.0.");
				}
				if (this.authenticationCertificate == null)
				{
					throw new PgpException(689, "Certificate must be set for secure authentication.");
				}
				if (this.recipientAuthenticationCertificate == null)
				{
					throw new PgpException(689, "RecipientCert must be set for secure authentication.");
				}
			}
			if (stage == 1)
			{
				if (this.signReceipt && (!this.IsRouted()))
				{
					if (this.oftpVersion < 3)
					{
						throw new PgpException(688, "SignedReceipt is only supported when using OFTP version 2.0.");
					}
					if (this.recipientReceiptCertificate == null)
					{
						throw new PgpException(689, "RecipientCert must be set for receipt signature verification.");
					}
				}
				if (this.virtualFileSecurityLevel != 0 && (!this.IsRouted()))
				{
					if (this.oftpVersion < 3)
					{
						throw new PgpException(688, "VirtualFileSecurityLevel is only supported when using OFTP version 2.0.");
					}
					if (this.IsSigningActive() && this.fileSigningCertificate == null)
					{
						throw new PgpException(689, "Certificate must be set in order to sign the file.");
					}
					if (this.IsEncryptionActive() && (this.recipientEncryptionCertificate == null) && (this.recipientRolloverCertificate == null))
					{
						throw new PgpException(689, "RecipientCert must be set in order to encrypt the file.");
					}
				}
			}
		}

		/// <summary>
		/// Sends a change-direction packet without waiting; TrackPacket then flips isSpeaker.
		/// </summary>
		public void ChangeDirection()
		{
			this.SendCommandPacket(82, false);
		}

		public void SetIncomingStream(ByteStream2 stream)
		{
			this.DataStream = stream;
		}

		public void SetOutgoingStream(ByteStream2 stream)
		{
			this.LocalStream = stream;
		}

		/// <summary>
		/// Queues a file send. A null file name becomes an empty path, and an empty virtual name
		/// falls back to the file's own name, for example "C:\out\a.txt" becomes "a.txt". The
		/// settings are validated before anything is stored, and retry is cleared because
		/// HandleStartFileNegative sets it from the partner's answer.
		/// </summary>
		public void CompareOrdinal(string fileName, string virtualName)
		{
			this.ValidateSettings(1);
			this.sendFilePath = (fileName == null ? "" : fileName);
			string name = (fileName == null || fileName.Length == 0 ? "" : (new FilePath(fileName)).GetName());
			this.virtualFileName = (virtualName.Length == 0 ? name : virtualName);
			if (this.fileDateTime == null)
			{
				this.fileDateTime = new SyndicationDate();
			}
			this.retry = false;
			this.PerformAction(19);
		}

		/// <summary>
		/// The finally block deletes the encoded file only when EncodeCertificate returned, so a
		/// failed encoding leaves the original path untouched while a failed send still removes the
		/// temporary file.
		/// </summary>
		public void QueueFileEncoded(string fileName, int requestKind)
		{
			bool encoded = false;
			try
			{
				fileName = TrustStatusList.EncodeCertificate(fileName, this.exchangeCertStoreType, this.exchangeCertSubject, this.tempPath, this.SyncLock);
				encoded = true;
				this.CompareOrdinal(fileName, OdetteMessages.GetCertificateRequestName(requestKind));
			}
			finally
			{
				if (encoded)
				{
					(new FilePath(fileName)).Delete();
				}
			}
		}

		/// <summary>
		/// Fills the outgoing receipt and sends it at once through action 21, then waits for the
		/// partner's next packet. The reason code and reason text are set only if the record does
		/// not already hold them.
		/// </summary>
		public void SetOutgoingErpDetails(string fileName, string dateTime, string receiptDestination, string originator, string creator, int reasonCode, string reasonText, string hashText, string signatureText)
		{
			this.outgoingReceipt.SetVirtualFileName(fileName);
			this.outgoingReceipt.ParseDate(dateTime, this.oftpVersion);
			this.outgoingReceipt.SetDestination(receiptDestination);
			this.outgoingReceipt.SetOriginator(originator);
			this.outgoingReceipt.SetCreator(creator);
			this.outgoingReceipt.SetReasonCodeIfEmpty(reasonCode);
			this.outgoingReceipt.SetCreatorIfEmpty(reasonText);
			this.outgoingReceipt.SetDataFromText(hashText);
			this.outgoingReceipt.SetExtraDataFromText(signatureText);
			this.PerformAction(21);
			this.WaitForResponse2();
		}

		/// <summary>
		/// Imports the trusted certificate list into certificateStore, the store against which
		/// ValidateCertificate checks every certificate set later.
		/// </summary>
		public void SaveTrustedCerts()
		{
			TrustStatusList.ImportCertificates(this.trustedCertsData, this.certificateStore, this.GetEncodingName(), this.followRedirects);
		}

		/// <summary>
		/// Checks the secure-authentication settings before action 2 opens the session, so a
		/// missing certificate fails before any packet is sent.
		/// </summary>
		public void StartSession()
		{
			this.ValidateSettings(0);
			this.PerformAction(2);
		}

		/// <summary>
		/// Only the speaker sends the end-session packet. It then either disconnects or, with
		/// disconnectAfterEndSession off, keeps calling GetSyncLock until the partner drops the
		/// connection. A listener never sends the packet and disconnects only when the flag is set.
		/// </summary>
		public void FinishSession()
		{
			if (this.IsConnected())
			{
				if (this.isSpeaker)
				{
					this.SendCommandPacket(70, false);
					if (this.disconnectAfterEndSession)
					{
						this.ClostorleLixion();
						return;
					}
					while (this.IsConnected())
					{
						((ExpectSession)this).GetSyncLock();
					}
					return;
				}
				if (this.disconnectAfterEndSession)
				{
					this.ClostorleLixion();
				}
			}
		}

		/// <summary>
		/// Receives files until none arrives. Each round starts action 20, waits while receiving is
		/// set, acknowledges the file with an end-file-positive packet and then sends a receipt
		/// through action 21. After the receipt, a change-direction answer ends the loop and any
		/// other answer starts another round; without receipts a change-direction or end-session
		/// answer ends it.
		/// </summary>
		public void RunSessionLoop()
		{
			while (true)
			{
				this.receiving = true;
				this.fileReceived = false;
				this.PerformAction(20);
				this.SetSendEnabled(true);
				while (this.receiving)
				{
					((ExpectSession)this).GetSyncLock();
				}
				this.SetSendEnabled(false);
				if (!this.fileReceived)
				{
					break;
				}
				this.SendCommandAndWait(52);
				if (this.sendReceipt)
				{
					this.outgoingReceipt.CopyFromHeader(this.incomingHeader);
					this.PerformAction(21);
					this.WaitForResponse2();
					if (this.packetData[0] != 82)
					{
						continue;
					}
					return;
				}
				else
				{
					if (this.packetData[0] == 82)
					{
						break;
					}
					if (this.packetData[0] == 70)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Restores defaults for protocol, certificate and stream state, and sets port 3305 and
		/// connection mode 3 through SetSecureSession(false). SetMaxLineLength(4) makes the next
		/// read deliver a packet header.
		/// </summary>
		public override void Reset()
		{
			this.SetMaxLineLength(4);
			this.SetRemotePort(3305);
			this.SetSecureSession(false);
			this.packetData = SecurityProvider.EmptyBytes;
			this.packetHeader = new byte[4];
			this.packetBytesRead = 0;
			this.headerBytesRead = 0;
			this.readPhase = 0;
			this.currentAction = 0;
			this.certificateType = 0;
			this.encryptionAlgorithm = 0;
			this.receiptHashAlgorithm = 0;
			this.recipientCertificateType = 0;
			this.virtualFileSecurityLevel = 0;
			this.oftpVersion = 3;
			this.compressFiles = false;
			this.overwrite = false;
			this.receiving = false;
			this.fileReceived = false;
			this.signReceipt = false;
			this.waitingForResponse = false;
			this.sessionActive = false;
			this.isSpeaker = true;
			this.friendlyLogFormat = true;
			this.deleteOnError = true;
			this.failOnUntrustedCert = true;
			this.sendReceipt = true;
			this.virtualFileDateFormat = "MM/dd/yyyy HH:mm:ss";
			this.destination = "";
			this.encodedFileName = "";
			this.processedFilePath = "";
			this.sfid = "";
			this.tempPath = "";
			this.trustedCertsData = "http://www.odette.org/TSL/TSL_OFTP2.XML";
			this.downloadDirectory = ".";
			this.receivedFileNames = new string[1];
			this.LocalStream = null;
			this.fileDescription = "";
			this.sendFilePath = "";
			this.virtualFileName = "";
			this.dataPacketCount = 0;
			this.maxRecordSize = 0;
			this.recordCount = 0;
			this.restartPosition = 0;
			this.sfidFormat = 0;
			this.bytesSent = 0L;
			this.bytesReceived = 0L;
			this.receiveStream = null;
			this.decryptionCertificate = null;
			this.rolloverCertificate = null;
			this.receiptCertificate = null;
			this.fileSigningCertificate = null;
			this.authenticationCertificate = null;
			this.recipientEncryptionCertificate = null;
			this.recipientSigningCertificate = null;
			this.recipientReceiptCertificate = null;
			this.recipientAuthenticationCertificate = null;
			this.recipientExtraCertificate = null;
			this.recipientRolloverCertificate = null;
			this.fileDateTime = null;
			this.sendingFileDateTime = "";
			this.outgoingHeader = new FileHeader();
			this.incomingHeader = new FileHeader();
			this.localSession = new SessionInfo();
			this.remoteSession = new SessionInfo();
			this.outgoingReceipt = new FileRecord();
			this.incomingReceipt = new FileRecord();
			this.certificateStore = new ObjectList();
			this.expectedSsid = "";
			this.expectedPassword = "";
			this.protocolState = 0;
		}

		public override void Interrupt()
		{
			this.PerformAction(0);
		}

		/// <summary>
		/// A valueless property reads a setting and returns it as text; a property with a value
		/// writes the setting and the method returns an empty string. Booleans read back as "True"
		/// or "False", and names not handled here go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigProperty property)
		{
			string text;
			int number;
			if (property.IsNamed("SFIDFormat"))
			{
				// Reading maps formats 0 to 3 to the letters U, T, F and V; writing accepts the
				// same letters and ignores any other text, leaving the format unchanged.
				if (property.IsValueless())
				{
					number = this.sfidFormat;
					switch (number)
					{
						case 0:
							return "U";
						case 1:
							return "T";
						case 2:
							return "F";
						case 3:
							return "V";
					}
				}
				text = property.GetRawValue();
				if (text.Equals("U"))
				{
					this.SetSfidFormat(0);
				}
				else if (text.Equals("T"))
				{
					this.SetSfidFormat(1);
				}
				else if (text.Equals("V"))
				{
					this.SetSfidFormat(3);
				}
				else if (text.Equals("F"))
				{
					this.SetSfidFormat(2);
				}
			}
			else if (property.IsNamed("RestartSupported"))
			{
				if (property.IsValueless())
				{
					return this.localSession.GetExchangeFlag();
				}
				this.localSession.SetExchangeFlag(property.GetRawValue());
			}
			else if (property.IsNamed("RestartPosition"))
			{
				if (property.IsValueless())
				{
					return "" + this.restartPosition;
				}
				this.restartPosition = property.GetIntValue();
			}
			else if (property.IsNamed("MaxRecordSize"))
			{
				if (property.IsValueless())
				{
					return "" + this.maxRecordSize;
				}
				this.maxRecordSize = property.GetIntValue();
			}
			else if (property.IsNamed("RecordCount"))
			{
				if (property.IsValueless())
				{
					return "" + this.recordCount;
				}
				this.recordCount = property.GetIntValue();
			}
			else if (property.IsNamed("CreditCount"))
			{
				if (property.IsValueless())
				{
					number = this.GetCreditCount();
					return "" + number;
				}
				this.SetCreditCount(property.GetIntValue());
			}
			else if (property.IsNamed("FileDescription"))
			{
				if (property.IsValueless())
				{
					return this.fileDescription;
				}
				this.fileDescription = property.GetRawValue();
			}
			else if (property.IsNamed("TempPath"))
			{
				if (property.IsValueless())
				{
					return this.tempPath;
				}
				this.tempPath = property.GetRawValue();
			}
			else if (property.IsNamed("TrustedCertsData"))
			{
				if (property.IsValueless())
				{
					return this.trustedCertsData;
				}
				this.trustedCertsData = property.GetRawValue();
			}
			else if (property.IsNamed("EncodeFile"))
			{
				// Runs the configured sign, compress and encrypt steps on a local file without
				// sending it and returns the absolute path of the resulting ".processed" file.
				if (!property.IsValueless())
				{
					string path = property.GetRawValue();
					ByteStream2 stream = null;
					try
					{
						stream = new FileInputStream(path);
						this.EncodeStream(stream, path, true);
					}
					catch (Exception ex)
					{
						throw new PgpException(679, "Error encoding file: " + PgpException.GetMessage(ex));
					}
					finally
					{
						if (stream != null)
						{
							try
							{
								stream.Close();
							}
							catch (Exception)
							{
							}
							stream = null;
						}
					}
					return this.encodedFileName;
				}
			}
			else if (property.IsNamed("DecodeFile"))
			{
				if (!property.IsValueless())
				{
					string path = property.GetRawValue();
					// Decodes a file in place: the same path is both source and target for
					// DecodeFile.
					return this.DecodeFile(path, path);
				}
			}
			else if (property.IsNamed("ConnectionType"))
			{
				if (property.IsValueless())
				{
					number = this.localSession.GetSendReceiveCode();
					return "" + number;
				}
				this.localSession.SetSendReceiveCode(property.GetIntValue());
			}
			else if (property.IsNamed("ReceivedConnectionType"))
			{
				if (property.IsValueless())
				{
					number = this.remoteSession.GetSendReceiveCode();
					return "" + number;
				}
				this.remoteSession.SetSendReceiveCode(property.GetIntValue());
			}
			else if (property.IsNamed("FriendlyLogFormat"))
			{
				if (property.IsValueless())
				{
					if (!this.friendlyLogFormat)
					{
						return "False";
					}
					return "True";
				}
				this.friendlyLogFormat = property.GetBooleanValue();
			}
			else if (property.IsNamed("DeleteOnError"))
			{
				if (property.IsValueless())
				{
					if (!this.deleteOnError)
					{
						return "False";
					}
					return "True";
				}
				this.deleteOnError = property.GetBooleanValue();
			}
			else if (property.IsNamed("FollowRedirects"))
			{
				if (property.IsValueless())
				{
					return "" + this.followRedirects;
				}
				this.followRedirects = property.GetIntValue();
			}
			else if (property.IsNamed("CertificateType"))
			{
				if (property.IsValueless())
				{
					number = this.UpdateDelayClock();
					return "" + number;
				}
				this.SetCertificateType(property.GetIntValue());
			}
			else if (property.IsNamed("RecipientCertificateType"))
			{
				if (property.IsValueless())
				{
					number = this.GetRecipientCertificateType();
					return "" + number;
				}
				this.SetRecipientCertificateType(property.GetIntValue());
			}
			else if (property.IsNamed("FailOnUntrustedCert"))
			{
				if (property.IsValueless())
				{
					if (!this.failOnUntrustedCert)
					{
						return "False";
					}
					return "True";
				}
				this.failOnUntrustedCert = property.GetBooleanValue();
			}
			else if (property.IsNamed("AllowRouting"))
			{
				if (property.IsValueless())
				{
					if (!this.allowRouting)
					{
						return "False";
					}
					return "True";
				}
				this.allowRouting = property.GetBooleanValue();
			}
			else if (property.IsNamed("AcceptAnySFIDCode"))
			{
				if (property.IsValueless())
				{
					if (!this.acceptAnySfidCode)
					{
						return "False";
					}
					return "True";
				}
				this.acceptAnySfidCode = property.GetBooleanValue();
			}
			else if (property.IsNamed("VirtualFileDateFormat"))
			{
				if (property.IsValueless())
				{
					return this.virtualFileDateFormat;
				}
				this.virtualFileDateFormat = property.GetRawValue();
			}
			else if (property.IsNamed("ChangeDirection") && property.IsValueless())
			{
				this.ChangeDirection();
			}
			else if (property.IsNamed("SignNERPCreator"))
			{
				if (property.IsValueless())
				{
					if (!this.GetSignNerp())
					{
						return "False";
					}
					return "True";
				}
				this.SetSignNerp(property.GetBooleanValue());
			}
			else if (property.IsNamed("FireEndResponseOnSend"))
			{
				if (property.IsValueless())
				{
					if (!this.fireEndResponseOnSend)
					{
						return "False";
					}
					return "True";
				}
				this.fireEndResponseOnSend = property.GetBooleanValue();
			}
			else if (property.IsNamed("DisconnectAfterEndSession"))
			{
				if (property.IsValueless())
				{
					if (!this.disconnectAfterEndSession)
					{
						return "False";
					}
					return "True";
				}
				this.disconnectAfterEndSession = property.GetBooleanValue();
			}
			else if (property.IsNamed("EnforceProtocolVersion"))
			{
				if (property.IsValueless())
				{
					if (!this.enforceProtocolVersion)
					{
						return "False";
					}
					return "True";
				}
				this.enforceProtocolVersion = property.GetBooleanValue();
			}
			else if (property.IsNamed("ExchangeBufferSize"))
			{
				if (property.IsValueless())
				{
					number = this.localSession.GetBufferSize();
					return "" + number;
				}
				this.localSession.SetBufferSize(property.GetIntValue());
			}
			else if (property.IsNamed("ExchangeCertStoreType"))
			{
				if (property.IsValueless())
				{
					return "" + this.exchangeCertStoreType;
				}
				this.exchangeCertStoreType = property.GetIntValue();
			}
			else if (property.IsNamed("ExchangeCertSubject"))
			{
				if (property.IsValueless())
				{
					return this.exchangeCertSubject;
				}
				this.exchangeCertSubject = property.GetRawValue();
			}
			else if (property.IsNamed("ReceivedFileDescription") && property.IsValueless())
			{
				return this.incomingHeader.GetDescription();
			}
			else if (property.IsNamed("ReceivedFileEncryptionAlg") && property.IsValueless())
			{
				number = this.incomingHeader.GetDigestCode();
				return "" + number;
			}
			else if (property.IsNamed("ReceivedFileNameFormat"))
			{
				if (property.IsValueless())
				{
					return this.receivedFileNameFormat;
				}
				this.receivedFileNameFormat = property.GetRawValue();
			}
			else if (property.IsNamed("ReceivedFileName") && property.IsValueless())
			{
				// Returns the local path chosen for the last incoming file, which may be empty
				// when the file went to LocalStream or no directory was set.
				if (this.receivedFileNames.Length == 0)
				{
					return "";
				}
				return this.receivedFileNames[0];
			}
			else if (property.IsNamed("SendingFileDateTime"))
			{
				if (property.IsValueless())
				{
					return this.sendingFileDateTime;
				}
				this.sendingFileDateTime = property.GetRawValue();
			}
			else if (property.IsNamed("ReceivedFileDateTime") && property.IsValueless())
			{
				// Returns the received date and time fields joined without a separator.
				return this.incomingHeader.GetFileDate() + this.incomingHeader.GetFileTime();
			}
			else if (property.IsNamed("SendCDAfterEFPA"))
			{
				if (property.IsValueless())
				{
					return "" + this.sendCdAfterEfpa;
				}
				this.sendCdAfterEfpa = property.GetBooleanValue();
			}
			else if (property.IsNamed("Retry"))
			{
				if (property.IsValueless())
				{
					return "" + this.retry;
				}
				this.retry = property.GetBooleanValue();
			}
			else if (property.IsNamed("AllowRetry"))
			{
				if (property.IsValueless())
				{
					return "" + this.allowRetry;
				}
				this.allowRetry = property.GetBooleanValue();
			}
			else if (property.IsNamed("OutgoingERPReasonCode"))
			{
				if (property.IsValueless())
				{
					number = this.outgoingReceipt.GetReasonCodeValue();
					return "" + number;
				}
				if (this.outgoingReceipt != null)
				{
					this.outgoingReceipt.SetReasonCode(property.GetIntValue());
				}
			}
			else if (property.IsNamed("OutgoingERPReasonText"))
			{
				if (property.IsValueless())
				{
					return this.outgoingReceipt.GetReasonTextValue();
				}
				if (this.outgoingReceipt != null)
				{
					this.outgoingReceipt.SetReasonText(property.GetRawValue());
				}
			}
			else if (property.IsNamed("ReceiptHashAlgorithm"))
			{
				if (property.IsValueless())
				{
					number = this.CleanSession();
					return "" + number;
				}
				this.SetReceiptHashAlgorithm(property.GetIntValue());
			}
			else if (property.IsNamed("FileHashAlgorithm"))
			{
				if (property.IsValueless())
				{
					number = this.IsLegacyPlatformSecurity();
					return "" + number;
				}
				this.SetFileHashAlgorithm(property.GetIntValue());
			}
			else
			{
				return base.ApplyConfigProperty(property);
			}
			// Reached after every setter branch and after reading names that have no getter, such
			// as ChangeDirection.
			return "";
		}

		public void PerformAction(int action)
		{
			this.PerformActionLocked(action);
		}

		/// <summary>
		/// Every action runs under SyncLock. Action 0 only raises an interrupt; any other action
		/// first resets the session state and, when the connection is down, runs action 2 first to
		/// open a session. Errors are stored instead of thrown, so that the end of the method can
		/// react to a timeout and then rethrow through ThrowPendingErrors.
		/// </summary>
		private void PerformActionLocked(int action)
		{
			// Saved so that nested calls, such as action 2 started from a send, restore the outer
			// action in the finally block.
			int previousAction = this.currentAction;
			lock (this.SyncLock)
			{
				if (action == 0)
				{
					this.RaiseInterrupt();
					return;
				}
				this.ResetSession();
				if (action != 2 && !this.IsConnected())
				{
					this.PerformAction(2);
				}
				else
				{
					this.currentAction = action;
				}
				try
				{
					switch (action)
					{
					case 2:
						// On a fresh connection the old receive state is ended and this side
						// becomes speaker. The first wait takes the partner's opening packet; the
						// session start packet follows, and a secure-authentication request when
						// that is enabled.
						if (!this.IsConnected())
						{
							this.EndReceive();
							this.isSpeaker = true;
						}
						this.WaitForResponse2();
						this.SendCommandAndWait(88);
						if (this.IsSecureAuthenticationActive())
						{
							this.SendCommandAndWait(74);
						}
						break;
					case 19:
						this.sessionActive = true;
						this.BuildFileHeader();
						this.SendCommandPacket(72, false);
						this.WaitForResponse2();
						// The answer to the start-file packet decides the path: a positive answer
						// streams the data, a negative answer goes to HandleStartFileNegative, and
						// any other packet goes to the general handler.
						switch (this.packetData[0])
						{
						case 50:
							this.ReadStartFileAnswer();
							this.SendFileData();
							break;
						case 51:
							this.HandleStartFileNegative();
							this.PerformAction(19);
							break;
						default:
							this.HandlePacket();
							break;
						}
						break;
					case 20:
						this.sessionActive = true;
						// Only the speaker hands over the turn with a change-direction packet. If
						// the answer is anything but a change-direction packet while still
						// connected, receiving stays set and the receive loop keeps waiting;
						// otherwise it is cleared so the loop ends.
						if (this.isSpeaker)
						{
							this.SendCommandAndWait(82);
						}
						if (this.IsConnected() && this.packetData[0] != 82)
						{
							break;
						}
						this.receiving = false;
						break;
					case 21:
						// A receipt may only be sent while speaking, so the action keeps calling
						// GetSyncLock until the turn comes back. A non-zero reason code in the
						// outgoing receipt selects the negative receipt command 78, and otherwise
						// command 69 is sent.
						while (!this.isSpeaker)
						{
							((ExpectSession)this).GetSyncLock();
						}
						if (this.outgoingReceipt.GetReasonCodeValue() != 0)
						{
							this.SendCommandPacket(78, false);
						}
						else
						{
							this.SendCommandPacket(69, false);
						}
						if (this.fireEndResponseOnSend)
						{
							this.RaiseSendFileEvent(this.outgoingReceipt.GetVirtualFileName(), this.outgoingReceipt.GetFormattedDate(this.virtualFileDateFormat), this.outgoingReceipt.GetDestination(), this.outgoingReceipt.GetOriginator(), this.outgoingReceipt.GetCreator(), this.outgoingReceipt.GetReasonCodeValue(), this.outgoingReceipt.GetReasonTextValue(), new string[]{ this.outgoingReceipt.GetDataText()}, this.outgoingReceipt.GetExtraDataText(), 1);
						}
						break;
					}
				}
				catch (PgpException ex)
				{
					this.sessionActive = false;
					this.SetLastException(ex);
				}
				try
				{
					if (this.LastError != null)
					{
						// Code 201 is what HandleEndSession throws for a timeout reason. In that
						// case the connection state is changed first, ignoring failures, and then
						// the stored error is rethrown.
						if (this.LastError.GetCode() == 201)
						{
							try
							{
								this.ChangtorleLixionState(false, true);
							}
							catch (PgpException)
							{
							}
						}
						this.ThrowPendingErrors();
					}
				}
				finally
				{
					this.currentAction = previousAction;
					this.RestorePreviousThread();
				}
			}
		}

		/// <summary>
		/// Marks a response as pending, enables sending, then calls GetSyncLock under SyncLock
		/// until OnDataReceived clears the flag. A dropped connection throws 1120. The flag is
		/// always cleared and waiters notified, even on failure, so that a later wait is not
		/// satisfied by stale state.
		/// </summary>
		protected internal void WaitForResponse2()
		{
			this.waitingForResponse = true;
			this.SetSendEnabled(true);
			this.WaitForTimeout(0);
			lock (this.SyncLock)
			{
				try
				{
					while (this.waitingForResponse)
					{
						if (!this.IsConnected())
						{
							throw new PgpException(1120, "Connection dropped by remote host.");
						}
						((ExpectSession)this).GetSyncLock();
					}
				}
				finally
				{
					this.waitingForResponse = false;
					DictionaryHelper.Notify(this.SyncLock);
				}
			}
		}

		/// <summary>
		/// Sends a packet that already carries its length header and passes it to TrackPacket as
		/// outgoing, where the command sits at byte 4.
		/// </summary>
		private void SendPacket(byte[] packet)
		{
			this.SendRaw(packet);
			this.TrackPacket(0, packet);
		}

		/// <summary>
		/// Dispatches on the command byte of the last packet. Several branches send a reply and
		/// wait again, so one call can walk through a whole exchange, for example a receipt
		/// followed by a ready-to-receive packet and the start of the next incoming file.
		/// </summary>
		private void HandlePacket()
		{
			int command = this.packetData[0];
			switch (command)
			{
				case 72:
					{
						// A start-file packet is handled directly while speaking or already
						// receiving; otherwise it begins the ReceiveFiles loop, whose first round
						// handles this same packet.
						if (this.isSpeaker || this.receiving)
						{
							this.HandleStartFile();
						}
						else
						{
							this.ReceiveFiles();
						}
					}
					break;
				case 50:
					this.ReadStartFileAnswer();
					break;
				case 51:
					this.HandleStartFileNegative();
					break;
				case 52:
					this.HandleEndFilePositive();
					break;
				case 53:
					// An end-file-negative packet ends the session: the speaker first sends an
					// end-session packet, the connection is closed, and HandleEndFileNegative then
					// throws with the partner's reason.
					if (this.IsConnected())
					{
						if (this.isSpeaker)
						{
							this.SendCommandPacket(70, false);
						}
						this.ClostorleLixion();
					}
					this.HandleEndFileNegative();
					break;
				case 65:
					this.HandleAuthChallenge();
					break;
				case 69:
					this.HandleEerp();
					this.SendReadyToReceive();
					break;
				case 74:
				{
					// Answers a secure-authentication request with a 20-byte random challenge
					// encrypted to the partner's authentication certificate, using 3DES for
					// algorithm 0 and AES-CBC-256 for 1. The reply must be command 83 whose bytes
					// 1 to 20 equal the challenge; an end-session packet is reported through
					// HandleEndSession instead.
					byte[] challenge = new byte[20];
					CryptoUtilities.FillRandomBytes(challenge);
						SmimeMessage message = new SmimeMessage(new SmimeLogger(this), new object());
						message.SetApplyBase64Encoding(false);
						message.ApplyConfig("IncludeHeaders=false");
						message.ApplyConfig("IncludeInternalHeaders=false");
						message.SetInputBytes(challenge);
						message.GetEncryptionCertificates().Add(this.recipientAuthenticationCertificate);
						switch (this.encryptionAlgorithm)
						{
						case 0:
							message.ParseLong("3DES");
							break;
						case 1:
							message.ParseLong("AESCBC256");
							break;
						}
						message.EncryptMessage();
						byte[] encrypted = message.GetOutputBytes();
						PacketBuffer packet = new PacketBuffer(true);
						packet.WriteString("A");
						// The encrypted length goes out as two big-endian bytes: 300 bytes become
						// 1 and 44.
						packet.WriteUnsignedByte((encrypted.Length >> 8) & 255);
						packet.WriteUnsignedByte(encrypted.Length & 255);
						packet.WriteBytes(encrypted);
						packet.WriteLengthHeader();
						this.SendPacket(packet.GetData());
						this.WaitForResponse2();
						if (this.packetData[0] == 70)
						{
							this.HandleEndSession();
							return;
						}
						if (this.packetData[0] != 83)
						{
							throw new PgpException(671, "Authentication failed: Incorrect response packet type (" + OdetteMessages.GetCommandDescription(this.packetData[0]) + ").");
						}
						if (!ByteBuffer2.AreEqual(StringHelper.CopyRange(this.packetData, 1, 20), challenge))
						{
							throw new PgpException(671, "Authentication failed: Incorrect response data, possible incorrect session authentication certificate.");
						}
					break;
				}
				case 78:
					this.HandleNerp();
					this.SendReadyToReceive();
					break;
				case 70:
					this.ClostorleLixion();
					this.HandleEndSession();
					break;
				case 88:
					this.HandleSsid();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Sends a ready-to-receive packet after a receipt has been handled. A start-file answer
		/// begins receiving; anything else goes back through HandlePacket.
		/// </summary>
		private void SendReadyToReceive()
		{
			this.SendCommandPacket(80, false);
			this.WaitForResponse2();
			if (this.packetData[0] == 72)
			{
				this.ReceiveFiles();
			}
			else
			{
				this.HandlePacket();
			}
		}

		/// <summary>
		/// Same loop as RunSessionLoop except that the first round handles the start-file packet
		/// already in packetData instead of starting action 20.
		/// </summary>
		private void ReceiveFiles()
		{
			bool first = true;
			while (true)
			{
				this.receiving = true;
				this.fileReceived = false;
				if (first)
				{
					this.HandlePacket();
					first = false;
				}
				else
				{
					this.PerformAction(20);
				}
				while (this.receiving)
				{
					((ExpectSession)this).GetSyncLock();
				}
				if (!this.fileReceived)
				{
					break;
				}
				this.SendCommandAndWait(52);
				if (this.sendReceipt)
				{
					this.outgoingReceipt.CopyFromHeader(this.incomingHeader);
					this.PerformAction(21);
					this.WaitForResponse2();
					if (this.packetData[0] != 82)
					{
						continue;
					}
					return;
				}
				else
				{
					if (this.packetData[0] == 82)
					{
						break;
					}
					if (this.packetData[0] == 70)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Called for every change-direction packet, sent or received. A state of 7, set after a
		/// receipt, goes back to 2 so that the next file exchange starts from the session-ready
		/// state.
		/// </summary>
		private void ToggleSpeaker()
		{
			this.isSpeaker = !this.isSpeaker;
			if (this.protocolState == 7)
			{
				this.protocolState = 2;
			}
		}

		/// <summary>
		/// This check and the four below only report a feature as active at version 3 or above, so
		/// lower versions send and receive plain payloads even when the settings ask for more.
		/// </summary>
		private bool IsCompressionActive()
		{
			return this.compressFiles && !(this.oftpVersion < 3);
		}

		private bool IsSecureAuthenticationActive()
		{
			return (this.GetSecureAuthentication() && !(this.oftpVersion < 3));
		}

		private bool IsSignedReceiptActive()
		{
			return (this.signReceipt && !(this.oftpVersion < 3));
		}

		private bool IsSigningActive()
		{
			return (((this.virtualFileSecurityLevel == 2) || (this.virtualFileSecurityLevel == 3)) && !(this.oftpVersion < 3));
		}

		private bool IsEncryptionActive()
		{
			return (((this.virtualFileSecurityLevel == 1) || (this.virtualFileSecurityLevel == 3)) && !(this.oftpVersion < 3));
		}

        /// <summary>
        /// Routing applies when allowRouting is set and the local SSID code differs from
        /// destination. When routed, payload encoding, receipt hashing and signature checks are
        /// skipped.
        /// </summary>
        private bool IsRouted()
        {
            return this.allowRouting && !this.IsPlatformSecurityEnabled().Equals(this.GetDataStream());
        }

		private bool IsSecurityActive()
		{
			return (this.virtualFileSecurityLevel != 0 && !(this.oftpVersion < 3));
		}

		/// <summary>
		/// Reports whole kilobytes, rounded down, from the upload stream or else from the file at
		/// sendFilePath. Failures are logged with 688 and give 0 instead of stopping the send.
		/// </summary>
		private int GetFileSizeInKilobytes()
		{
			int size;
			if (this.DataStream != null)
			{
				try
				{
					size = this.DataStream.Available() / 1024;
				}
				catch (Exception ex)
				{
					this.WriteTokenCode(688, "Failed to get the size of upload stream.(" + PgpException.GetMessage(ex) + ")");
					size = 0;
				}
            }
			else
			{
				try
				{
					size = (int) ((new FilePath(this.sendFilePath)).Length / 1024L);
				}
				catch (Exception ex)
				{
					this.WriteTokenCode(688, "Failed to get the size of sending file.(" + PgpException.GetMessage(ex) + ")");
					size = 0;
				}
			}
			return size;
		}

		/// <summary>
		/// Fills the outgoing start-file header from the current settings. Version 3 also writes
		/// the original size, security level, digest code, compression, enveloping format and the
		/// signed-receipt request; other versions stop after size and restart position.
		/// </summary>
		private void BuildFileHeader()
		{
            this.outgoingHeader.Reset();
			this.outgoingHeader.SetVirtualFileName(this.virtualFileName);
			this.outgoingHeader.ParseDateFromReader(this.fileDateTime, this.oftpVersion);
			this.outgoingHeader.SetOriginator(this.destination);
			this.outgoingHeader.SetDestination(this.sfid);
			// Signed, encrypted or compressed payloads are sent with format code 0 instead of the
			// configured format, and the same condition feeds the record size calculation.
			this.outgoingHeader.SetFileFormatCode((this.IsSecurityActive() || this.IsCompressionActive()) ? 0 : this.sfidFormat);
			this.outgoingHeader.SetMaxRecordSize(OdetteMessages.ResolveBufferSize(this.sfidFormat, this.IsCompressionActive() || this.IsSecurityActive(), this.maxRecordSize));
			if (this.sendingFileDateTime.Length > 0)
			{
				this.outgoingHeader.ParseDateString(this.sendingFileDateTime, this.oftpVersion);
			}
			if (this.oftpVersion != 3)
			{
                // One is added to the rounded-down kilobyte count: a 5000-byte file gives 4 and
                // the header states 5.
                this.outgoingHeader.SetFileSize(this.GetFileSizeInKilobytes() + 1);
				this.outgoingHeader.SetRestartPosition(this.restartPosition);
				return;
			}
			else
			{
                this.outgoingHeader.SetFileSize(this.GetFileSizeInKilobytes() + 1);
				this.outgoingHeader.SetOriginalFileSize(this.GetFileSizeInKilobytes() + 1);
				this.outgoingHeader.SetRestartPosition(this.restartPosition);
				this.outgoingHeader.SetSecurityLevel(this.virtualFileSecurityLevel);
				if (this.IsSecurityActive() || this.IsSignedReceiptActive())
				{
					// The digest code combines both settings: encryption algorithm 0 gives 1, 3 or
					// 5 for receipt hash 0, 1 or 2, and algorithm 1 gives 2, 4 or 6; for example
					// algorithm 1 with hash 2 writes 6. Any other encryption algorithm leaves the
					// code as Reset left it.
					switch (this.encryptionAlgorithm)
					{
					case 0:
						if (this.receiptHashAlgorithm == 0)
						{
							this.outgoingHeader.SetDigestCode(1);
						}
						else if (this.receiptHashAlgorithm == 1)
						{
							this.outgoingHeader.SetDigestCode(3);
						}
						else
						{
							if (this.receiptHashAlgorithm != 2)
							{
								throw new PgpException(682, "Invalid receipt hash algorithm.");
							}
							this.outgoingHeader.SetDigestCode(5);
						}
						break;
					case 1:
						if (this.receiptHashAlgorithm == 0)
						{
							this.outgoingHeader.SetDigestCode(2);
						}
						else if (this.receiptHashAlgorithm == 1)
						{
							this.outgoingHeader.SetDigestCode(4);
						}
						else
						{
							if (this.receiptHashAlgorithm != 2)
							{
								throw new PgpException(682, "Invalid receipt hash algorithm.");
							}
							this.outgoingHeader.SetDigestCode(6);
						}
						break;
					}
				}
				else
				{
					this.outgoingHeader.SetDigestCode(0);
				}
				this.outgoingHeader.SetCompressionAlgorithm(this.IsCompressionActive() ? 1 : 0);
				if (!this.IsSecurityActive() && !this.IsCompressionActive())
				{
					this.outgoingHeader.SetEnvelopingFormat(0);
				}
				else
				{
					this.outgoingHeader.SetEnvelopingFormat(1);
				}
				this.outgoingHeader.SetSignedEerpRequest(this.IsSignedReceiptActive() ? "Y" : "N");
			}
			this.outgoingHeader.SetDescription(this.fileDescription);
		}

        /// <summary>
        /// Checks a certificate against certificateStore. With failOnUntrustedCert set a failure
        /// throws 690; otherwise the message is only logged and the certificate is still used.
        /// </summary>
        private void ValidateCertificate(CertificateManager2 certificate)
        {
            try
            {
                TrustStatusList.ValidateCertificate(certificate, this.certificateStore);
            }
            catch (Exception ex)
            {
                string message = PgpException.GetMessage(ex);
                if (this.failOnUntrustedCert)
                {
                    throw new PgpException(690, message);
                }
                this.WriteTokenCode(690, message);
            }
        }

		/// <summary>
		/// Routed files pass through unchanged; all others are signed, compressed and encrypted as
		/// configured, with the temporary result recorded in processedFilePath.
		/// </summary>
		private ByteStream2 PrepareOutgoingStream(ByteStream2 stream)
		{
			if (this.IsRouted())
			{
				return stream;
			}
			return this.EncodeStream(stream, "", false);
		}

		/// <summary>
		/// Applies up to three stages in the order sign, compress, encrypt, which DecodeFile undoes
		/// in reverse. Each stage writes to tempBase plus a suffix, closes its input, deletes the
		/// previous intermediate file and reopens the new one as input. With keepResult the last
		/// file is renamed to fileName plus ".processed" beside it and null is returned; otherwise
		/// an open stream on it is returned.
		/// </summary>
		private ByteStream2 EncodeStream(ByteStream2 stream, string fileName, bool keepResult)
		{
			string tempBase = "";
			string currentPath = "";
			// A temporary base name is only created when some stage will run; with no stage, the
			// input stream is returned as it came.
			if (this.IsSecurityActive() || this.IsCompressionActive())
			{
				tempBase = OdetteMessages.GenerateTempPath(this.tempPath, fileName, this.SyncLock);
			}
			if (this.IsSigningActive())
			{
				if (this.fileSigningCertificate == null)
				{
					throw new PgpException(686, "No certificate was specified.");
				}
				FileOutputStream signedOutput = new FileOutputStream(tempBase + ".signed");
				SmimeMessage signer = new SmimeMessage(new SmimeLogger(this), new object());
				signer.SetDigestAlgorithmName(this.GetHashAlgorithmName(this.fileHashAlgorithm));
				signer.SetApplyBase64Encoding(false);
				signer.ApplyConfig("IncludeHeaders=false");
				signer.ApplyConfig("IncludeInternalHeaders=false");
				signer.BoolToBit(false);
				signer.SetSigningIdentity(this.fileSigningCertificate);
				signer.SetInputStream(stream);
				signer.SetOutputStream(signedOutput);
				signer.SignMessage();
				stream.Close();
				signedOutput.Close();
				if (currentPath.Length > 0)
				{
					(new FilePath(currentPath)).Delete();
				}
				currentPath = tempBase + ".signed";
				stream = new FileInputStream(currentPath);
			}
			if (this.IsCompressionActive())
			{
				ByteStream2 compressedOutput = new FileOutputStream(tempBase + ".compressed");
				stream = new CompressionStream(stream, "", null);
				int count = 0;
				byte[] buffer = new byte[SecurityProvider.FlagWide];
				while ((count = stream.ReadBlock(buffer, 0, buffer.Length)) > 0)
				{
					compressedOutput.Write(buffer, 0, count);
				}
				stream.Close();
				compressedOutput.Close();
				if (currentPath.Length > 0)
				{
					(new FilePath(currentPath)).Delete();
				}
				currentPath = tempBase + ".compressed";
				stream = new FileInputStream(currentPath);
			}
			if (this.IsEncryptionActive())
			{
				if (this.recipientEncryptionCertificate == null && this.recipientRolloverCertificate == null)
				{
					throw new PgpException(685, "No certificate was specified.");
				}
				FileOutputStream encryptedOutput = new FileOutputStream(tempBase + ".encrypted");
				SmimeMessage encryptor = new SmimeMessage(new SmimeLogger(this), new object());
				encryptor.SetApplyBase64Encoding(false);
				encryptor.ApplyConfig("IncludeHeaders=false");
				encryptor.ApplyConfig("IncludeInternalHeaders=false");
				encryptor.SetInputStream(stream);
				encryptor.SetOutputStream(encryptedOutput);
				if (this.recipientEncryptionCertificate != null)
				{
					encryptor.GetEncryptionCertificates().Add(this.recipientEncryptionCertificate);
				}
				if (this.recipientRolloverCertificate != null)
				{
					encryptor.GetEncryptionCertificates().Add(this.recipientRolloverCertificate);
				}
				switch (this.encryptionAlgorithm)
				{
				case 0:
					encryptor.ParseLong("3DES");
					break;
				case 1:
					encryptor.ParseLong("AESCBC256");
					break;
				}
				encryptor.EncryptMessage();
				stream.Close();
				encryptedOutput.Close();
				if (currentPath.Length > 0)
				{
					(new FilePath(currentPath)).Delete();
				}
				currentPath = tempBase + ".encrypted";
				stream = new FileInputStream(currentPath);
			}
			// currentPath is still empty when no stage ran, so keeping the result relies on at
			// least one stage having written a file.
			if (keepResult)
			{
				stream.Close();
				FilePath result = new FilePath(currentPath);
				string processedPath = System.IO.Path.Combine(result.GetParent(), fileName + ".processed");
				DictionaryHelper.MoveFile(currentPath, processedPath);
				this.encodedFileName = (new FilePath(processedPath)).GetAbsolutePath();
				stream = null;
			}
			else
			{
				this.processedFilePath = currentPath;
			}
			return stream;
		}

        /// <summary>
        /// Streams the prepared file as data packets. Each buffer read is cut into sub-records of
        /// at most 63 bytes, each preceded by a one-byte header, and a packet is sent once its
        /// payload reaches the negotiated buffer size. After credit-count packets the sender waits
        /// for the partner's credit packet. Finally the end-file packet with record and byte counts
        /// is sent and its answer handled.
        /// </summary>
        private void SendFileData()
        {
            this.bytesSent = 0L;
            string dateText = this.GetFileDateTime();
            this.RaiseFileStartEvent(0, new string[] { this.sendFilePath }, this.virtualFileName, dateText, this.outgoingHeader.GetDestination(), this.outgoingHeader.GetOriginator());
            ByteStream2 stream = this.DataStream;
            try
            {
                if (stream == null)
                {
                    stream = new FileInputStream(this.sendFilePath);
                }
                // With signed receipts the plain bytes are hashed as they are sent, so the receipt
                // returned later can be compared with this hash.
                if (this.IsSignedReceiptActive() && !this.IsRouted())
                {
                    this.outgoingHeader.InitCrypto();
                }
                this.processedFilePath = "";
                stream = this.PrepareOutgoingStream(stream);
                string reportedPath = this.processedFilePath.Length > 0 ? this.processedFilePath : this.sendFilePath;
                int credit = 1;
                int read = 0;
                this.bytesSent = this.recordCount = 0;
                // The record size comes from the format and the encoding flags; 0 means no fixed
                // records, and then a 4096-byte buffer is used.
                int recordSize = OdetteMessages.ResolveBufferSize(this.sfidFormat, this.IsCompressionActive() || this.IsSecurityActive(), this.maxRecordSize);
                byte[] buffer = recordSize > 0 ? new byte[recordSize] : new byte[4096];
                stream = new BufferedReadStream2(stream);
                PacketBuffer packet = new PacketBuffer(true);
                packet.WriteString("D");
                while ((read = stream.Read(buffer)) >= 0)
                {
                    int offset = 0;
                    int bufferSize = this.localSession.GetBufferSize();
                    this.bytesSent += read;
                    while (offset < read)
                    {
                        // A sub-record is capped at 63 bytes and by the space left in the packet,
                        // counting its header byte. With a 128-byte buffer and 100 bytes already
                        // in the packet, at most 27 bytes fit.
                        int count = Math.Min(63, read - offset);
                        count = Math.Min(count, bufferSize - (packet.PayloadLength() + 1));
                        // With fixed records the last piece of each buffer ends a record and is
                        // counted. Without fixed records only the piece that empties the stream is
                        // flagged.
                        bool endOfRecord = recordSize != 0 && !(offset + count < read);
                        if (endOfRecord)
                        {
                            this.recordCount++;
                        }
                        if (recordSize == 0)
                        {
                            endOfRecord = offset + count >= read && !((BufferedReadStream2)stream).EnsureBuffered();
                        }
                        packet.WriteByte(this.BuildRecordHeader(endOfRecord, false, count));
                        if (this.IsSignedReceiptActive() && !this.IsRouted())
                        {
                            this.outgoingHeader.ProcessCipherInput(StringHelper.CopyRange(buffer, offset, count));
                        }
                        packet.WriteRange(buffer, offset, count);
                        offset += count;
                        if (packet.PayloadLength() >= bufferSize)
                        {
                            packet.WriteLengthHeader();
                            lock (this.SyncLock)
                            {
                                this.SendPacket(packet.GetData());
                            }
                            int remaining = read - offset;
                            this.RaiseFileDataEvent(0, reportedPath, this.virtualFileName, dateText, this.outgoingHeader.GetDestination(), this.outgoingHeader.GetOriginator(), this.bytesSent - remaining, SecurityProvider.EmptyBytes);
                            // Credit accounting: with a credit count of 3, the first two packets
                            // only increase the counter and the third waits for a credit packet
                            // before the counter restarts at 1.
                            if (credit == this.GetCreditCount())
                            {
                                this.WaitForResponse2();
                                credit = 1;
                            }
                            else
                            {
                                credit++;
                            }
                            packet = new PacketBuffer(true);
                            packet.WriteString("D");
                        }
                    }
                }
                // A packet holding only the leading "D" is not sent, so a stream that ends on a
                // packet boundary sends no empty data packet.
                if (packet.PayloadLength() > 1)
                {
                    packet.WriteLengthHeader();
                    this.SendPacket(packet.GetData());
                    this.RaiseFileDataEvent(0, reportedPath, this.virtualFileName, dateText, this.outgoingHeader.GetDestination(), this.outgoingHeader.GetOriginator(), this.bytesSent, SecurityProvider.EmptyBytes);
                    if (credit == this.GetCreditCount())
                    {
                        this.WaitForResponse2();
                        credit = 1;
                    }
                    else
                    {
                        credit++;
                    }
                }
                ((ExpectSession)this).GetSyncLock();
            }
            catch (Exception ex)
            {
                throw new PgpException(679, "Error sending files specified: " + PgpException.GetMessage(ex));
            }
            finally
            {
                // The stream, and with it any temporary encoded file, is closed only when
                // closeStreamAfterTransfer is set; the receipt hash is finished either way.
                if (stream != null && this.closeStreamAfterTransfer)
                {
                    try
                    {
                        stream.Close();
                        if (base.GetLength(this.processedFilePath) > 0L)
                        {
                            (new FilePath(this.processedFilePath)).Delete();
                        }
                    }
                    catch (System.IO.IOException)
                    {
                    }
                    stream = null;
                }
                if (this.IsSignedReceiptActive() && !this.IsRouted())
                {
                    this.outgoingHeader.FinishCipher();
                }
            }
            this.RaiseFileEvent(0, this.sendFilePath, this.virtualFileName, dateText, this.outgoingHeader.GetDestination(), this.outgoingHeader.GetOriginator(), 0, "", this.bytesSent, this.outgoingHeader.GetCipherDataText(), new bool[] { true });
            this.SendCommandAndWait(84);
        }

        /// <summary>
        /// Packs a sub-record header: 128 marks end of record, 64 marks compression and the low six
        /// bits carry the length. An end-of-record piece of 40 bytes gives 168.
        /// </summary>
        private byte BuildRecordHeader(bool endOfRecord, bool compressed, int length)
		{
			return (byte) (0 + (endOfRecord ? 128 : 0) + (compressed ? 64 : 0) + (length & 63));
		}

		private void SendCommandAndWait(int command)
		{
			this.SendCommandPacket(command, true);
		}

		/// <summary>
		/// Builds the body for the given command, adds the length header and sends it. Any failure
		/// while building or sending becomes a 678 error. With waitForAnswer the method then waits
		/// for and dispatches the reply, so callers can chain whole exchanges.
		/// </summary>
		private void SendCommandPacket(int command, bool waitForAnswer)
		{
			// Negative receipts are refused below protocol level 2 before anything is sent.
			if (command == 78 && this.oftpVersion < 2)
			{
				throw new PgpException(688, "NERPs are unsupported in protocol version 1.2 and 1.3.");
			}
			PacketBuffer packet = new PacketBuffer(true);
			try
			{
				switch (command)
				{
				case 88:
					this.localSession.WriteTo(packet);
					break;
				case 72:
					this.outgoingHeader.WriteTo(packet, this.oftpVersion);
					break;
				case 82:
					packet.WriteString("R");
					break;
				case 67:
					packet.WriteString("C");
					packet.WriteFixedString("", 2, "Reserved");
					break;
				case 50:
					// Version 3 writes 17-digit counter fields where older versions use 9 digits,
					// and 17 instead of 12 digits for the byte total in the end-file packet.
					if (this.oftpVersion == 3)
					{
						packet.WriteString("2");
						packet.WriteFixedNumber(0L, 17, "");
					}
					else
					{
						packet.WriteString("2");
						packet.WriteFixedNumber(0L, 9, "");
					}
					break;
				case 51:
					packet.WriteString("3");
					packet.WriteString(this.answerReasonCode);
					packet.WriteString(this.allowRetry ? "Y" : "N");
					if (this.oftpVersion == 3)
					{
						packet.WriteFixedNumber(this.answerReasonText.Length, 3, "Answer Reason Length");
						packet.WriteString(this.answerReasonText);
					}
					break;
				case 53:
					packet.WriteString("5");
					packet.WriteFixedNumber(99L, 2, "");
					break;
				case 52:
					packet.WriteString("4");
					packet.WriteString(this.sendReceipt ? "Y" : "N");
					// When no receipt will follow the end-file answer, the progress marker goes
					// straight back to 2.
					if (!this.sendReceipt)
					{
						this.protocolState = 2;
					}
					break;
				case 84:
					if (this.oftpVersion == 3)
					{
						packet.WriteString("T");
						packet.WriteFixedNumber((long) this.recordCount, 17, "");
						packet.WriteFixedNumber(this.bytesSent, 17, "Total Sent");
					}
					else
					{
						packet.WriteString("T");
						packet.WriteFixedNumber((long) this.recordCount, 9, "");
						packet.WriteFixedNumber(this.bytesSent, 12, "Total Sent");
					}
					break;
				case 80:
					packet.WriteString("P");
					break;
				case 70:
					// The end-session record is cleared right after it is written, so a reason
					// code set for one packet is not sent again.
					this.endSessionRecord.WriteTo(packet, this.oftpVersion);
					this.endSessionRecord.Reset();
					break;
				case 69:
					this.outgoingReceipt.WriteTo(packet, this.oftpVersion, this.IsSignedReceiptActive() ? this.receiptCertificate : null, this.SyncLock, this.IsRouted());
					break;
				case 78:
					this.outgoingReceipt.WriteReasonTo(packet, this.oftpVersion, this.IsSignedReceiptActive() ? this.receiptCertificate : null, this.SyncLock, this.IsRouted());
					break;
				case 74:
					packet.WriteString("J");
					break;
				}
				packet.WriteLengthHeader();
				this.SendBytesChecked(packet.GetData());
				this.TrackPacket(0, packet.GetData());
			}
			catch (Exception ex)
			{
				throw new PgpException(678, "Error building packet to send: " + PgpException.GetMessage(ex));
			}
			if (waitForAnswer)
			{
				this.WaitForResponse2();
				this.HandlePacket();
			}
		}

		/// <summary>
		/// Detaches the SSL layer first when the connection mode is not 3, then always disconnects
		/// through the base class.
		/// </summary>
		private void ClostorleLixion()
		{
			if (this.IsConnectionOpen())
			{
				this.DetachSsl();
			}
			base.Disconnect();
		}

		/// <summary>
		/// Checks the partner's session start packet. With enforceProtocolVersion set, a differing
		/// level sends an end-session packet with reason 10 and throws; otherwise the partner's
		/// level is adopted. SSID and password must equal the expected values exactly.
		/// </summary>
		private void HandleSsid()
		{
			this.remoteSession.ReadFrom(this.packetData, 0);
			if (!(this.remoteSession.GetProtocolLevelCode() == this.GetOftpVersion() || !this.enforceProtocolVersion))
			{
				this.endSessionRecord.SetReasonCode(10);
				this.SendCommandPacket(70, false);
				throw new PgpException(671, "Server does not support current OFTP version.");
			}
			this.SetOftpVersion(this.remoteSession.GetProtocolLevelCode());
			if (!this.remoteSession.GetRemoteSsidCode().Equals(this.expectedSsid))
			{
				throw new PgpException(672, "Server supplied an invalid SSID code.");
			}
			if (!this.remoteSession.GetRemotePassword().Equals(this.expectedPassword))
			{
				throw new PgpException(674, "Server supplied an invalid password.");
			}
			// The partner may not offer more credit than configured locally; a smaller value is
			// adopted, for example 10 locally and 5 offered gives 5.
			if (this.GetCreditCount() < this.remoteSession.GetCredit())
			{
				throw new PgpException(671, "OFTP protocol error.");
			}
			this.SetCreditCount(this.remoteSession.GetCredit());
			// The buffer size drops to the smaller of the two sides: 4096 locally and 2048 offered
			// gives 2048.
			if (this.remoteSession.GetBufferSize() < this.localSession.GetBufferSize())
			{
				this.localSession.SetBufferSize(this.remoteSession.GetBufferSize());
			}
			// At version 3 both sides must agree on secure authentication; the message tells which
			// side asked for it.
			if (this.oftpVersion == 3 && this.GetSecureAuthentication() != this.remoteSession.IsSecure())
			{
				if (this.IsSecureAuthenticationActive())
				{
					throw new PgpException(671, "Server does not support secure authorization.");
				}
				throw new PgpException(671, "Server requires secure authorization.");
			}
		}

		/// <summary>
		/// Handles the partner's challenge: bytes 1 and 2 give the length of the encrypted
		/// challenge starting at byte 3. It is decrypted with the local certificates and sent back
		/// as an "S" packet; a decryption failure sends an end-session packet with reason 12 and
		/// throws.
		/// </summary>
		private void HandleAuthChallenge()
		{
			int length = PacketBuffer.JoinBytes(this.packetData[1], this.packetData[2]);
			byte[] challenge = StringHelper.CopyRange(this.packetData, 3, length);
            SmimeMessage message = new SmimeMessage(new SmimeLogger(this), new object());
			try
			{
				message.SetInputBytes(challenge);
				message.SetSigningIdentity(this.authenticationCertificate);
				message.SetDecryptionIdentity(this.rolloverCertificate);
				message.DecryptMessage();
			}
			catch (Exception ex)
			{
				string error = "Authentication failed: " + PgpException.GetMessage(ex);
				this.endSessionRecord.SetReasonCode(12);
				this.endSessionRecord.SetReasonText(error);
				this.SendCommandPacket(70, false);
				throw new PgpException(671, error);
			}
			PacketBuffer response = new PacketBuffer(true);
			response.WriteString("S");
			response.WriteBytes(message.GetOutputBytes());
			response.WriteLengthHeader();
			this.SendPacket(response.GetData());
			this.WaitForResponse2();
			this.HandlePacket();
		}

		/// <summary>
		/// Decides whether to accept an incoming file. A refusal sends a start-file-negative packet
		/// with a reason code and text; acceptance raises the file-start event and sends a positive
		/// answer without waiting, after which data packets follow.
		/// </summary>
		private void HandleStartFile()
		{
			this.incomingHeader.ReadFromBytes(this.packetData, 0, this.oftpVersion);
			this.answerReasonCode = "";
			this.answerReasonText = "";
			// A local session that does not allow receiving refuses with reason 14 and stops
			// receiving.
			if (!this.localSession.AllowsReceive())
			{
				this.answerReasonCode = (14) + "";
				this.answerReasonText = "The client cannot receive files (SSIDSR=S).";
				this.SendCommandPacket(51, true);
				this.receiving = false;
				return;
			}
			// With acceptAnySfidCode the header's destination and originator are adopted as
			// destination and sfid. Otherwise the destination must match either destination or the
			// local SSID code, and the originator must equal sfid.
			if (this.acceptAnySfidCode)
			{
				this.destination = this.incomingHeader.GetDestination();
				this.sfid = this.incomingHeader.GetOriginator();
			}
			else
			{
				if (!(this.destination).Equals(this.incomingHeader.GetDestination()) && !(this.localSession.GetRemoteSsidCode()).Equals(this.incomingHeader.GetDestination()))
				{
					this.answerReasonCode = "0" + (2) + "";
					this.answerReasonText = "Unexpected destination.";
					this.SendCommandPacket(51, true);
					this.FinishSession();
					throw new PgpException(676, "Server returned an invalid client SFID code.");
				}
				if (!(this.sfid).Equals(this.incomingHeader.GetOriginator()))
				{
					throw new PgpException(673, "Server supplied an invalid SFID code.");
				}
			}
			// The receiver adopts the sender's format, record size and restart position, and at
			// version 3 also its security, compression, signed-receipt and description settings,
			// so the decoding checks below follow the incoming header.
			this.sfidFormat = this.incomingHeader.GetFileFormatCode();
			if (this.sfidFormat == 2 || this.sfidFormat == 3)
			{
				this.recordCount = 0;
			}
			this.maxRecordSize = this.incomingHeader.GetMaxRecordSize();
			if (this.oftpVersion == 3)
			{
				this.restartPosition = this.incomingHeader.GetRestartPosition();
				this.virtualFileSecurityLevel = this.incomingHeader.GetSecurityLevel();
				this.compressFiles = (this.incomingHeader.GetCompressionAlgorithm() == 1);
				this.signReceipt = (StringHelper.EqualsIgnoreCase(this.incomingHeader.GetSignedEerpRequest(), "Y"));
				this.fileDescription = this.incomingHeader.GetDescription();
			}
			else
			{
				this.restartPosition = this.incomingHeader.GetRestartPosition();
			}
			// The file name is built from receivedFileNameFormat and must stay inside the download
			// directory; a name leading elsewhere is refused with reason "01".
			if (this.downloadDirectory.Length > 0)
			{
				string receivedPath = System.IO.Path.Combine(this.downloadDirectory, this.incomingHeader.ExpandTemplate(this.receivedFileNameFormat));
				if (!OftpSession2.IsWithinDirectory(this.downloadDirectory, receivedPath))
				{
					this.answerReasonCode = "01";
					this.answerReasonText = "Invalid filename.";
					this.SendCommandPacket(51, true);
					this.receiving = false;
					return;
				}
				this.receivedFileNames[0] = receivedPath;
			}
			else
			{
				this.receivedFileNames[0] = "";
			}
			// One-element arrays let the file-list event handler change acceptance, the local
			// path, overwrite, the reason code and the reason text.
			bool[] accept = new bool[] {true};
			bool[] overwriteFile = new bool[] {this.overwrite};
			int[] reasonCode = new int[1];
			string[] reasonText = new string[] {""};
			this.RaiseFileListEvent(this.incomingHeader.GetVirtualFileName(), this.incomingHeader.GetFormattedDate(this.virtualFileDateFormat), this.incomingHeader.GetDestination(), this.incomingHeader.GetOriginator(), accept, this.receivedFileNames, overwriteFile, reasonCode, reasonText);
			if (this.IsSignedReceiptActive() && !this.IsRouted())
			{
				this.incomingHeader.InitCrypto();
			}
			this.answerReasonCode = "";
			// A refusal takes its code from the handler and, when the handler gave no text, a text
			// looked up from that code.
			if (!accept[0])
			{
				this.answerReasonCode = OdetteMessages.FormatCodeSafely(reasonCode[0]);
				this.answerReasonText = reasonText[0];
				if (this.answerReasonText == null || this.answerReasonText.Length == 0)
				{
					this.answerReasonText = OdetteMessages.ParseFileReason(this.answerReasonCode);
				}
			}
			else if (this.LocalStream != null)
			{
				this.receivedFileNames[0] = "";
			}
			else if (!overwriteFile[0] && (new FilePath(this.receivedFileNames[0])).Exists())
			{
				this.answerReasonCode = (13) + "";
				this.answerReasonText = "File exists and overwrite is set to false.";
			}
			else if (overwriteFile[0] && (new FilePath(this.receivedFileNames[0])).Exists())
			{
				(new FilePath(this.receivedFileNames[0])).Delete();
			}
			// Any reason code set above refuses the file and waits for the partner's reply.
			if (this.answerReasonCode.Length > 0)
			{
				this.SendCommandAndWait(51);
				return;
			}
			this.RaiseFileStartEvent(1, this.receivedFileNames, this.incomingHeader.GetVirtualFileName(), this.incomingHeader.GetFormattedDate(this.virtualFileDateFormat), this.incomingHeader.GetDestination(), this.incomingHeader.GetOriginator());
			this.dataPacketCount = 0;
			this.SendCommandPacket(50, false);
		}

		/// <summary>
		/// Resolves both paths and requires the full path to start with the base path plus a
		/// separator and to be longer. Base "/in" rejects "/in/../etc/x" and "/inbox/a", and
		/// rejects "/in" itself. Any resolution error gives false.
		/// </summary>
		private static bool IsWithinDirectory(string baseDirectory, string path)
		{
			try
			{
				string basePath = System.IO.Path.GetFullPath(baseDirectory);
				if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
				{
					basePath = basePath + System.IO.Path.DirectorySeparatorChar;
				}
				string fullPath = System.IO.Path.GetFullPath(path);
				return fullPath.StartsWith(basePath, StringComparison.Ordinal) && fullPath.Length > basePath.Length;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void ReadStartFileAnswer()
		{
			StringHelper.GetString(this.packetData, 1, this.packetData.Length - 2);
		}

		/// <summary>
		/// Parses a start-file-negative packet: bytes 1 and 2 hold the reason, byte 3 the retry
		/// flag, and at version 3 bytes 4 to 6 the text length with the text from byte 7. It always
		/// throws 671, with the partner's text when present and otherwise a message looked up from
		/// the reason.
		/// </summary>
		private void HandleStartFileNegative()
		{
			int reason = int.Parse(StringHelper.GetString(this.packetData, 1, 2));
			if (StringHelper.EqualsIgnoreCase(StringHelper.GetString(this.packetData, 3, 1), "y"))
			{
				this.retry = true;
			}
			if (this.oftpVersion == 3)
			{
				int textLength = int.Parse(StringHelper.GetString(this.packetData, 4, 3));
				if (textLength > 0)
				{
					string text = textLength > 0 ? StringHelper.GetString(this.packetData, 7, textLength) : "";
					throw new PgpException(671, reason + ": " + text);
				}
			}
			string message = OdetteMessages.GetFileReasonMessage(reason);
			if (reason == 13)
			{
				message = "File exists and overwrite is set to false.";
			}
			throw new PgpException(671, message);
		}

		/// <summary>
		/// Byte 1 of the end-file-positive answer asks for a change of direction; sendCdAfterEfpa
		/// forces one even when the partner did not ask.
		/// </summary>
		private void HandleEndFilePositive()
		{
			if (StringHelper.GetString(this.packetData, 1, 1).Equals("Y") || this.sendCdAfterEfpa)
			{
				this.SendCommandAndWait(82);
			}
		}

		/// <summary>
		/// Reads an incoming receipt and swaps the session's destination and sfid to its values
		/// before raising the event. The hash text comes back from the event array, and unless it
		/// is empty or the session is routed it must equal the receipt's data, after which the
		/// signature is verified with the partner's receipt certificate.
		/// </summary>
		private void HandleEerp()
		{
			this.incomingReceipt.ReadFromBytes(this.packetData, 0, this.oftpVersion);
			this.SetDestination(this.incomingReceipt.GetDestination());
			this.SetSfid(this.incomingReceipt.GetOriginator());
			string[] hashText = new string[]{ this.incomingReceipt.GetDataText()};
			this.RaiseSendFileEvent(this.incomingReceipt.GetVirtualFileName(), this.incomingReceipt.GetFormattedDate(this.virtualFileDateFormat), this.incomingReceipt.GetDestination(), this.incomingReceipt.GetOriginator(), this.incomingReceipt.GetCreator(), this.incomingReceipt.GetReasonCodeValue(), this.incomingReceipt.GetReasonTextValue(), hashText, this.incomingReceipt.GetExtraDataText(), 0);
			byte[] hash = StringHelper.ToBytes(hashText[0]);
			byte[] signature = this.incomingReceipt.GetExtraData();
			if (!(hash.Length == 0 || this.IsRouted()))
			{
				if (!ByteBuffer2.AreEqual(hash, this.incomingReceipt.GetData()))
				{
					throw new PgpException(682, "Received hash did not match original hash.");
				}
				SmimeMessage verifier = new SmimeMessage(new SmimeLogger(this), new object());
				verifier.SetApplyBase64Encoding(false);
				verifier.SetInputBytes(signature);
				verifier.SetVerifiedSigner(this.recipientReceiptCertificate);
				verifier.VerifySignature();
			}
		}

		/// <summary>
		/// Same checks as HandleEerp for a negative receipt; when not routed, the abort reason text
		/// is also logged with code 671.
		/// </summary>
		private void HandleNerp()
		{
			this.incomingReceipt.ReadExtended(this.packetData, 0, this.oftpVersion);
			this.SetDestination(this.incomingReceipt.GetDestination());
			this.SetSfid(this.incomingReceipt.GetOriginator());
			string[] hashText = new string[]{ this.incomingReceipt.GetDataText()};
			this.RaiseSendFileEvent(this.incomingReceipt.GetVirtualFileName(), this.incomingReceipt.GetFormattedDate(this.virtualFileDateFormat), this.incomingReceipt.GetDestination(), this.incomingReceipt.GetOriginator(), this.incomingReceipt.GetCreator(), this.incomingReceipt.GetReasonCodeValue(), this.incomingReceipt.GetReasonTextValue(), hashText, this.incomingReceipt.GetExtraDataText(), 0);
			byte[] hash = StringHelper.ToBytes(hashText[0]);
			byte[] signature = this.incomingReceipt.GetExtraData();
			if (!(hash.Length == 0 || this.IsRouted()))
			{
				if (!ByteBuffer2.AreEqual(hash, this.incomingReceipt.GetData()))
				{
					throw new PgpException(682, "Received hash did not match original hash.");
				}
				SmimeMessage verifier = new SmimeMessage(new SmimeLogger(this), new object());
				verifier.SetApplyBase64Encoding(false);
				verifier.SetInputBytes(signature);
				verifier.SetVerifiedSigner(this.recipientReceiptCertificate);
				verifier.VerifySignature();
			}
			if (!this.IsRouted())
			{
				string reason = OdetteMessages.GetAbortReasonText(this.incomingReceipt.GetReasonCodeValue());
				this.WriteTokenCode(671, reason);
			}
		}

		/// <summary>
		/// Builds a message from the two-digit reason and, at version 3 when the packet is longer
		/// than 6 bytes, the text whose length sits in bytes 3 to 5. Every listed reason throws: 3
		/// and 4 use codes 675 and 677, 9 uses 201, which PerformActionLocked treats as a timeout,
		/// and the rest use 671. An unlisted reason only clears receiving.
		/// </summary>
		private void HandleEndSession()
		{
			int reason = int.Parse(StringHelper.GetString(this.packetData, 1, 2));
			string message = "";
			switch (reason)
			{
			case 1:
				message = message + "Command not recognized.";
				break;
			case 2:
				message = message + "Protocol violation.";
				break;
			case 3:
				message = message + "Invalid client SSID code.";
				break;
			case 4:
				message = message + "Invalid client password.";
				break;
			case 5:
				message = message + "Local site emergency close down.";
				break;
			case 6:
				message = message + "Command contained invalid data.";
				break;
			case 7:
				message = message + "Exchange Buffer size error.";
				break;
			case 8:
				message = message + "Resources not available.";
				break;
			case 9:
				message = message + "Timeout.";
				break;
			case 10:
				message = message + "Mode or capabilities incompatible.";
				break;
			case 11:
				message = message + "Invalid challenge response.";
				break;
			case 12:
				message = message + "Secure authentication requirements incompatible";
				break;
			case 99:
				message = message + "Unspecified OFTP protocol error.";
				break;
			}
            if (this.oftpVersion == 3 && this.packetData.Length > 6)
            {
                int textLength = int.Parse(StringHelper.GetString(this.packetData, 3, 3));
                string text = StringHelper.GetString(this.packetData, 6, textLength);
                if (text.Length > 0)
                {
                    message = message + " (" + text + ")";
                }
            }

			switch (reason)
			{
			case 1:
				throw new PgpException(671, message);
			case 2:
				throw new PgpException(671, message);
			case 3:
				throw new PgpException(675, message);
			case 4:
				throw new PgpException(677, message);
			case 5:
				throw new PgpException(671, message);
			case 6:
				throw new PgpException(671, message);
			case 7:
				throw new PgpException(671, message);
			case 8:
				throw new PgpException(671, message);
			case 9:
				throw new PgpException(201, message);
			case 10:
				throw new PgpException(671, message);
			case 11:
				throw new PgpException(671, message);
			case 12:
				throw new PgpException(671, message);
			case 99:
				throw new PgpException(671, message);
			}
			this.receiving = false;
		}

		/// <summary>
		/// Always throws 671 after clearing receiving, so a waiting receive loop can end; the
		/// message starts with "[EFNA:" and the reason number.
		/// </summary>
		private void HandleEndFileNegative()
		{
			int reason = int.Parse(StringHelper.GetString(this.packetData, 1, 2));
			string message = "[EFNA:" + reason + "] ";
			message = message + OdetteMessages.GetExtendedFileReasonMessage(reason);
			if (this.oftpVersion == 3 && this.packetData.Length > 6)
			{
                int textLength = int.Parse(StringHelper.GetString(this.packetData, 3, 3));
                string text = StringHelper.GetString(this.packetData, 6, textLength);
				if (text.Length > 0)
				{
					message = message + " (" + text + ")";
				}
			}
			this.receiving = false;
			throw new PgpException(671, message);
		}

		/// <summary>
		/// Keeps the low six bits of a sub-record header: 168 gives 40.
		/// </summary>
		private static int GetRecordLength(byte[] header)
		{
			return (byte) ((short) (header[0] & 255) & 63);
		}

		/// <summary>
		/// Handles one data packet: after the command byte, each sub-record is a header byte
		/// followed by that many data bytes, written through WriteReceivedData. Receiving into an
		/// existing file without overwrite fails with 681 before anything is written. After
		/// credit-count packets a credit packet is returned.
		/// </summary>
		private void HandleData()
		{
			if (this.receiveStream == null && this.LocalStream == null && this.receiveStream == null && !this.overwrite && this.receivedFileNames[0].Length > 0 && (new FilePath(this.receivedFileNames[0])).Exists())
			{
				throw new PgpException(681, "Local file exists and overwrite is set to false.");
			}
			this.dataPacketCount++;
			int offset = 1;
			while (offset < this.packetData.Length)
			{
				int length = OftpSession2.GetRecordLength(StringHelper.CopyRange(this.packetData, offset, 1));
                offset++;
				if (this.IsSignedReceiptActive() && !this.IsRouted())
				{
					this.incomingHeader.ProcessCipherInput(StringHelper.CopyRange(this.packetData, offset, length));
				}
				this.WriteReceivedData(this.packetData, offset, length);
				offset += length;
				// Records are counted per sub-record, and only for formats 2 and 3 with plain
				// payloads.
				if (!this.IsSecurityActive() && !this.IsCompressionActive())
				{
					if (this.sfidFormat == 2 || this.sfidFormat == 3)
					{
						this.recordCount++;
					}
				}
			}
			// With a credit count of 5, the fifth data packet triggers a "C" packet with two blank
			// reserved characters and the counter restarts at zero.
			if (this.dataPacketCount >= this.GetCreditCount())
			{
				try
				{
					PacketBuffer creditPacket = new PacketBuffer(true);
					creditPacket.WriteString("C");
					creditPacket.WriteFixedString("", 2, "Reserved");
					creditPacket.WriteLengthHeader();
					this.SendPacket(creditPacket.GetData());
					this.dataPacketCount = 0;
				}
				catch (Exception ex)
				{
					throw new PgpException(678, "Error sending packet: " + PgpException.GetMessage(ex));
				}
			}
		}

		/// <summary>
		/// Finishes a received file: completes the receipt hash, closes the output, decodes a
		/// temporary file into the final path, and then lets the file event veto the receipt
		/// through accept[0]. Setting fileReceived and clearing receiving before the notify is what
		/// lets the receive loops continue.
		/// </summary>
		private void HandleEndFile()
		{
			if (this.IsSignedReceiptActive() && !this.IsRouted())
			{
				this.incomingHeader.FinishCipher();
			}
			try
			{
				if (this.receiveStream != null)
				{
					this.receiveStream.Close();
				}
				else if (this.LocalStream != null && this.closeStreamAfterTransfer)
				{
					this.LocalStream.Close();
				}
				this.receiveStream = null;
				if (this.receiveTempFile.Length > 0)
				{
					this.DecodeFile(this.receivedFileNames[0], this.receiveTempFile);
				}
			}
			catch (Exception ex)
			{
				this.WriteTokenCode(679, "Error closing file: " + PgpException.GetMessage(ex));
				throw new PgpException(679, "Error closing file: " + PgpException.GetMessage(ex));
			}
			this.sendReceipt = true;
			bool[] accept = new bool[] {this.sendReceipt};
			this.RaiseFileEvent(1, this.receivedFileNames[0], this.incomingHeader.GetVirtualFileName(), this.incomingHeader.GetFormattedDate(this.virtualFileDateFormat), this.incomingHeader.GetDestination(), this.incomingHeader.GetOriginator(), this.outgoingReceipt.GetReasonCodeValue(), this.outgoingReceipt.GetReasonTextValue(), this.bytesReceived, this.incomingHeader.GetCipherDataText(), accept);
			this.sendReceipt = accept[0];
			// The completion event fires only when the header date is valid and the file is
			// addressed to the local SSID code.
			if (this.incomingHeader.HasValidFileDate() && (this.incomingHeader.GetDestination()).Equals(this.localSession.GetRemoteSsidCode()))
			{
				this.RaiseFileCompleted(this.receivedFileNames[0], this.incomingHeader.GetJulianDay());
			}
			this.fileReceived = true;
			this.receiving = false;
			DictionaryHelper.Notify(this.SyncLock);
		}

		/// <summary>
		/// Undoes EncodeStream in reverse order: decrypt, decompress, verify, each into a new
		/// temporary file that replaces the previous one. A failing stage stores reason 33, 32 or
		/// 31 in the outgoing receipt when none is set yet, logs it and skips the later stages. The
		/// result is moved to targetPath, while a failed file is deleted only with deleteOnError.
		/// </summary>
		private string DecodeFile(string targetPath, string sourcePath)
		{
			FileInputStream input = null;
			FileOutputStream output = null;
			bool failed = false;
			string decryptedPath = "";
			string decompressedPath = "";
			string verifiedPath = "";
			try
			{
				if (this.IsEncryptionActive())
				{
					try
					{
						decryptedPath = OdetteMessages.GenerateTempPath(this.tempPath, targetPath + ".decrypted", this.SyncLock);
						SmimeMessage decryptor = new SmimeMessage(new SmimeLogger(this), new object());
						decryptor.SetSigningIdentity(this.decryptionCertificate);
						decryptor.SetDecryptionIdentity(this.rolloverCertificate);
						decryptor.SetInputFilePath(sourcePath);
						decryptor.SetOutputFilePath(decryptedPath);
						decryptor.DecryptMessage();
						(new FilePath(sourcePath)).Delete();
						sourcePath = decryptedPath;
					}
					catch (Exception ex)
					{
						this.outgoingReceipt.SetReasonCodeIfEmpty(33);
						this.outgoingReceipt.SetCreatorIfEmpty(OdetteMessages.GetAbortReasonText(33));
						this.WriteTokenCode(671, (33) + ":" + OdetteMessages.GetAbortReasonText(33) + " (" + PgpException.GetMessage(ex) + ")");
						failed = true;
					}
					finally
					{
						// A stage that failed leaves sourcePath unchanged, so its half-written
						// temporary file is removed here.
						if (!sourcePath.Equals(decryptedPath))
						{
							OdetteMessages.DeleteFileQuietly(decryptedPath);
						}
					}
				}
				if (!failed && this.IsCompressionActive())
				{
					try
					{
						decompressedPath = OdetteMessages.GenerateTempPath(this.tempPath, targetPath + ".decompressed", this.SyncLock);
						input = new FileInputStream(sourcePath);
						output = new FileOutputStream(decompressedPath);
						SmimeMessageFilter filter = new SmimeMessageFilter((IBlockWriter) null, this.SyncLock, output, true);
						filter.SetDisposeFlag(this.HasPendingWork());
						filter.SetEncrypted(false);
						filter.SetIsSigned(false);
						filter.ProcessMessage("Content-Type: application/pkcs7-mime; smime-type=compressed-data;", input);
						input.Close();
						input = null;
						output.Close();
						output = null;
						(new FilePath(sourcePath)).Delete();
						sourcePath = decompressedPath;
					}
					catch (Exception ex)
					{
						this.outgoingReceipt.SetReasonCodeIfEmpty(32);
						this.outgoingReceipt.SetCreatorIfEmpty(OdetteMessages.GetAbortReasonText(32));
						this.WriteTokenCode(671, (32) + ":" + OdetteMessages.GetAbortReasonText(32) + " (" + PgpException.GetMessage(ex) + ")");
						failed = true;
					}
					finally
					{
						if (input != null)
						{
							try
							{
								input.Close();
								input = null;
							}
							catch (System.IO.IOException)
							{
							}
						}
						if (output != null)
						{
							try
							{
								output.Close();
								output = null;
							}
							catch (System.IO.IOException)
							{
							}
						}
						if (!sourcePath.Equals(decompressedPath))
						{
							OdetteMessages.DeleteFileQuietly(decompressedPath);
						}
					}
				}
				if (!failed && this.IsSigningActive())
				{
					try
					{
						verifiedPath = OdetteMessages.GenerateTempPath(this.tempPath, targetPath + ".verified", this.SyncLock);
						input = new FileInputStream(sourcePath);
						output = new FileOutputStream(verifiedPath);
						SmimeMessage verifier = new SmimeMessage(new SmimeLogger(this), new object());
						if (this.recipientExtraCertificate != null)
						{
							verifier.GetAdditionalCertificates().Add(this.recipientExtraCertificate);
						}
						if (this.recipientSigningCertificate != null)
						{
							verifier.GetAdditionalCertificates().Add(this.recipientSigningCertificate);
						}
						verifier.SetInputStream(input);
						verifier.SetOutputStream(output);
						verifier.VerifySignature();
						input.Close();
						input = null;
						output.Close();
						output = null;
						(new FilePath(sourcePath)).Delete();
						sourcePath = verifiedPath;
					}
					catch (Exception ex)
					{
						this.outgoingReceipt.SetReasonCodeIfEmpty(31);
						this.outgoingReceipt.SetCreatorIfEmpty(OdetteMessages.GetAbortReasonText(31));
						this.WriteTokenCode(671, (31) + ":" + OdetteMessages.GetAbortReasonText(31) + " (" + PgpException.GetMessage(ex) + ")");
						failed = true;
					}
					finally
					{
						if (input != null)
						{
							try
							{
								input.Close();
								input = null;
							}
							catch (System.IO.IOException)
							{
							}
						}
						if (output != null)
						{
							try
							{
								output.Close();
								output = null;
							}
							catch (System.IO.IOException)
							{
							}
						}
						if (!sourcePath.Equals(verifiedPath))
						{
							OdetteMessages.DeleteFileQuietly(verifiedPath);
						}
					}
				}
				if (this.IsSecurityActive() || this.IsCompressionActive())
				{
					if (failed)
					{
						if (this.deleteOnError)
						{
							(new FilePath(sourcePath)).Delete();
						}
					}
					else
					{
						// With overwrite set the existing target is deleted first; a failed move
						// throws 679.
						if (this.overwrite)
						{
							(new FilePath(targetPath)).Delete();
						}
						if (!DictionaryHelper.MoveFile(sourcePath, targetPath))
						{
							this.WriteTokenCode(679, "Error processing file: Failed to move the result file from '" + sourcePath + "' to '" + targetPath + "'.");
							throw new PgpException(679, "Error processing file: Failed to move the result file from '" + sourcePath + "' to '" + targetPath + "'.");
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.WriteTokenCode(679, "Error processing file: " + PgpException.GetMessage(ex));
				throw new PgpException(679, "Error processing file: " + PgpException.GetMessage(ex));
			}
			return targetPath;
		}

		/// <summary>
		/// Creates the output lazily on the first data. With LocalStream set the data flows through
		/// a filter that decrypts, decompresses and verifies on the fly; otherwise a file is
		/// opened, a temporary one when the payload needs decoding and the session is not routed.
		/// Every chunk raises the data event, even when no output exists.
		/// </summary>
		private void WriteReceivedData(byte[] data, int offset, int length)
		{
			try
			{
				if (this.receiveStream == null && this.LocalStream != null)
				{
					SmimeMessageFilter filter = new SmimeMessageFilter(new SmimeLogger(this), this.SyncLock, this.LocalStream);
					filter.SetDisposeFlag(this.HasPendingWork());
					filter.SetEncrypted(!this.IsRouted() && this.IsEncryptionActive());
					filter.SetEmptyHeadersAllowed(!this.IsRouted() && this.IsCompressionActive());
					filter.SetIsSigned(!this.IsRouted() && this.IsSigningActive());
					filter.SetSigningCertificate(this.decryptionCertificate);
					filter.SetRolloverCertificate(this.rolloverCertificate);
					if (this.recipientExtraCertificate != null)
					{
						filter.AddRecipientCertificate(this.recipientExtraCertificate);
					}
					if (this.recipientSigningCertificate != null)
					{
						filter.AddRecipientCertificate(this.recipientSigningCertificate);
					}
					filter.SetAutoFlushInput(false);
					this.receiveStream = new ChunkedOutputStream(filter, this.closeStreamAfterTransfer);
				}
				if (this.receiveStream == null && this.receivedFileNames[0].Length > 0)
				{
					// The byte total restarts only when a file output is created, so with
					// LocalStream it keeps counting across files.
					this.bytesReceived = 0L;
					string outputPath = this.receivedFileNames[0];
					if (this.IsSecurityActive() || this.IsCompressionActive())
					{
						if (!this.IsRouted())
						{
							outputPath = OdetteMessages.GenerateTempPath(this.tempPath, outputPath + ".tmp", this.SyncLock);
							this.receiveTempFile = outputPath;
						}
						else
						{
							this.receiveTempFile = "";
						}
					}
					else
					{
						this.receiveTempFile = "";
					}
					this.receiveStream = new FileOutputStream(outputPath);
				}
				this.bytesReceived += length;
				string reportedPath = this.receiveTempFile.Length > 0 ? this.receiveTempFile : this.receivedFileNames[0];
				this.RaiseFileDataEvent(1, reportedPath, this.incomingHeader.GetVirtualFileName(), this.incomingHeader.GetFormattedDate(this.virtualFileDateFormat), this.incomingHeader.GetDestination(), this.incomingHeader.GetOriginator(), this.bytesReceived, StringHelper.CopyRange(data, offset, length));
				if (this.receiveStream != null)
				{
					this.receiveStream.Write(data, offset, length);
				}
			}
			catch (Exception ex)
			{
				this.WriteTokenCode(679, "Error writing data to file: " + PgpException.GetMessage(ex));
				throw new PgpException(679, "Error writing data to file: " + PgpException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Assembles packets from the connection. Phase 0 collects the 4 header bytes, then phase 1
		/// collects the body, and SetMaxLineLength is always given the number of bytes still
		/// missing. Data and end-file packets are handled here at once, and errors are stored
		/// instead of thrown so that the waiting thread sees them after the notify.
		/// </summary>
		public override void OnDataReceived(byte[] data, bool last)
		{
			try
			{
				switch (this.readPhase)
				{
				case 0:
					SystemUtils.CopyElements(data, 0, this.packetHeader, this.headerBytesRead, data.Length);
					this.headerBytesRead += data.Length;
					if (this.headerBytesRead < this.packetHeader.Length)
					{
						this.SetMaxLineLength(this.packetHeader.Length - this.headerBytesRead);
					}
					else
					{
						// Header bytes 1 to 3 give the packet length including the header: 12
						// means an 8-byte body, and exactly 4 means there is no body and the next
						// header is read.
						int packetLength = StringHelper.ReadInt(this.packetHeader, 1, 3);
						if (packetLength - this.headerBytesRead == 0)
						{
							this.SetMaxLineLength(4);
							this.headerBytesRead = 0;
						}
						else
						{
							this.packetData = new byte[packetLength - this.headerBytesRead];
							this.SetMaxLineLength(packetLength - this.headerBytesRead);
							this.packetBytesRead = 0;
							this.readPhase = 1;
						}
					}
					break;
				case 1:
					SystemUtils.CopyElements(data, 0, this.packetData, this.packetBytesRead, data.Length);
					this.packetBytesRead += data.Length;
					if (this.packetBytesRead < this.packetData.Length)
					{
						this.SetMaxLineLength(this.packetData.Length - this.packetBytesRead);
					}
					else
					{
						if (this.packetData[0] == 68)
						{
							this.HandleData();
						}
						this.SetMaxLineLength(4);
						this.readPhase = 0;
						this.TrackPacket(1, this.packetData);
						if (this.packetData[0] == 84)
						{
							this.HandleEndFile();
						}
						this.headerBytesRead = 0;
						// Clearing the flag ends the pending WaitForResponse2 for any command; the
						// waiter then reads packetData.
						this.waitingForResponse = false;
						// During an active session an incoming end-session packet closes the
						// connection and raises its reason as an error.
						if (this.sessionActive && this.packetData[0] == 70)
						{
							this.ClostorleLixion();
							this.HandleEndSession();
						}
					}
					break;
				}
			}
			catch (Exception ex)
			{
				this.SetLastException(ex is PgpException ? (PgpException) ex : new PgpException(ex));
			}
			DictionaryHelper.Notify(this.SyncLock);
		}

		/// <summary>
		/// Closes the receive output, or else LocalStream when closeStreamAfterTransfer is set,
		/// swallowing errors so that the base disconnection handling always runs.
		/// </summary>
		public override void OnDisconnectionComplete(int code, string description)
		{
			if (this.receiveStream != null)
			{
				try
				{
					this.receiveStream.Close();
				}
				catch (Exception)
				{
				}
				this.receiveStream = null;
			}
			else
			{
				if (this.LocalStream != null && this.closeStreamAfterTransfer)
				{
					try
					{
						this.LocalStream.Close();
					}
					catch (Exception)
					{
					}
				}
			}
			base.OnDisconnectionComplete(code, description);
		}

		/// <summary>
		/// Logs a packet and updates protocolState. Outgoing packets still carry their header, so
		/// the command is at byte 4; incoming bodies have it at byte 0, and their header is copied
		/// back in front for the log. Commands not listed are neither logged nor tracked, and a
		/// change-direction packet flips the speaker role only after it has been logged.
		/// </summary>
		private void TrackPacket(int direction, byte[] packet)
		{
			int command = direction == 0 ? packet[4] : packet[0];
			bool incoming = direction == 1;
			bool logPacket = true;
			switch (command)
			{
			case 73:
				this.protocolState = 1;
				break;
			case 88:
				if (incoming)
				{
					this.protocolState = 2;
				}
				break;
			case 72:
				this.protocolState = 3;
				break;
			case 50:
				this.protocolState = 4;
				break;
			case 51:
				this.protocolState = 9;
				this.WriteTokenCode(687, "File was not accepted by the destination.");
				break;
			case 84:
				this.protocolState = 5;
				break;
			case 52:
				this.protocolState = 6;
				break;
			case 53:
				this.protocolState = 6;
				this.WriteTokenCode(687, "File was not successfully received by the destination.");
				break;
			case 70:
				this.protocolState = 8;
				break;
			case 69:
				this.protocolState = 7;
				break;
			case 78:
				this.protocolState = 7;
				if (incoming)
				{
					this.WriteTokenCode(687, "The file was not processed successfully by the destination.");
				}
				break;
			case 65:
			case 67:
			case 68:
			case 74:
			case 80:
			case 82:
			case 83:
				break;
			default:
				logPacket = false;
				break;
			}
			if (!logPacket)
			{
				return;
			}
			byte[] logged = packet;
			if (direction == 1)
			{
				logged = new byte[packet.Length + this.packetHeader.Length];
				SystemUtils.CopyElements(this.packetHeader, 0, logged, 0, this.packetHeader.Length);
				SystemUtils.CopyElements(packet, 0, logged, this.packetHeader.Length, packet.Length);
			}
			// For session start packets on an encrypted transport, the logged copy has eight bytes
			// replaced; the packet that was sent is unchanged.
			if (this.IsTransportEncrypted() && command == 88)
			{
				logged = OftpSession2.ApplyPadding(logged);
			}
			if (this.friendlyLogFormat)
			{
				logged = OftpSession2.ComputeDigest(logged);
			}
			this.RaisePacketEvent(direction, logged, command, OdetteMessages.GetCommandDescription(command));
			if (command == 82)
			{
				this.ToggleSpeaker();
			}
		}

		/// <summary>
		/// This event and the next three are suppressed once LastError is set; RaiseFileCompleted,
		/// RaiseFileListEvent and RaisePacketEvent forward regardless.
		/// </summary>
		public void RaiseSendFileEvent(string fileName, string dateTime, string receiptDestination, string originator, string creator, int reasonCode, string reasonText, string[] hashText, string signatureText, int direction)
		{
			if (this.LastError == null && this.messageStoreWriter != null)
			{
				this.messageStoreWriter.WriteStoredMessage(fileName, dateTime, receiptDestination, originator, creator, reasonCode, reasonText, hashText, signatureText, direction);
			}
		}

		public override void WriteTokenCode(int code, string message)
		{
			if (this.LastError == null && this.messageStoreWriter != null)
			{
				this.messageStoreWriter.WriteStoredCode(code, message);
			}
		}

		public void RaiseFileEvent(int direction, string localFile, string fileName, string dateTime, string fileDestination, string originator, int reasonCode, string reasonText, long byteCount, string cipherData, bool[] accept)
		{
			if (this.LastError == null && this.messageStoreWriter != null)
			{
				this.messageStoreWriter.WriteStoredDetail(direction, localFile, fileName, dateTime, fileDestination, originator, reasonCode, reasonText, byteCount, cipherData, accept);
			}
		}

		public void RaiseFileStartEvent(int direction, string[] localFiles, string fileName, string dateTime, string fileDestination, string originator)
		{
			if (this.LastError == null && this.messageStoreWriter != null)
			{
				this.messageStoreWriter.WriteStoredList(direction, localFiles, fileName, dateTime, fileDestination, originator);
			}
		}

		public void RaiseFileDataEvent(int direction, string localFile, string fileName, string dateTime, string fileDestination, string originator, long byteCount, byte[] data)
        {
            if (this.LastError == null && this.messageStoreWriter != null)
            {
                this.messageStoreWriter.WriteStoredBuffer(direction, localFile, fileName, dateTime, fileDestination, originator, byteCount, data);
            }
        }

		public void RaiseFileCompleted(string localFile, int julianDay)
		{
			if (this.messageStoreWriter != null)
			{
				this.messageStoreWriter.WriteStoredNumber(localFile, julianDay);
			}
		}

		public void RaiseFileListEvent(string fileName, string dateTime, string fileDestination, string originator, bool[] accept, string[] localFiles, bool[] overwriteFile, int[] reasonCode, string[] reasonText)
		{
			if (this.messageStoreWriter != null)
			{
				this.messageStoreWriter.WriteStoredGroup(fileName, dateTime, fileDestination, originator, accept, localFiles, overwriteFile, reasonCode, reasonText);
			}
		}

		public void RaisePacketEvent(int direction, byte[] packet, int command, string description)
		{
			if (this.messageStoreWriter != null)
			{
				this.messageStoreWriter.WriteStoredBlock(direction, packet, command, description);
			}
		}

		/// <summary>
		/// Copies the packet and writes '*' into the eight bytes starting at offset 31, so it needs
		/// at least 39 bytes.
		/// </summary>
		public static byte[] ApplyPadding(byte[] packet)
		{
			byte[] masked = new byte[packet.Length];
			SystemUtils.CopyElements(packet, 0, masked, 0, masked.Length);
			for (int index = 0; index < 8; index++)
			{
				masked[31 + index] = (byte) '*';
			}
			return masked;
		}

		/// <summary>
		/// Appends the bytes to a TextBuffer and returns its array form; used for the log when
		/// friendlyLogFormat is set.
		/// </summary>
		public static byte[] ComputeDigest(byte[] packet)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.Append(packet);
			return buffer.ToArray();
		}
	}

}
