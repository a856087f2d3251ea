/*
 * Runs one OFTP connection over a socket, for both the sending and the receiving side. Incoming
 * bytes arrive through GW, which assembles a four-byte header and its body into packet, passes it
 * to TrackPacket to update protocolState and the speaker flag, and then to ProcessPacket, which
 * dispatches on the command byte at offset 4. Outgoing work goes through az and RunAction, which
 * hold the lock on r and often keep calling p() until a reply changes shared flags such as
 * isSpeaker, receiving or readyToReceive. Outgoing content is signed, compressed and encrypted
 * through temporary files, received content is undone in reverse order, and owner hears of each
 * step through the forwarding methods at the end.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
namespace talvoria
{
	/// <summary>
	/// Extends iTC; the constructor hands session, socket, state and name to the base and keeps the
	/// session as owner, which every forwarding method calls and which supplies certificates when
	/// no local slot is set.
	/// </summary>
	internal sealed class izT: iTC
	{
		/// <summary>
		/// Numeric codes from 671 to 691; the RBi exceptions and FG calls in this class use codes
		/// from this block, such as 671 for most protocol and authentication failures and 679 for
		/// file errors, apart from the 201 passed when an end session gives reason 9.
		/// </summary>
		public const int E = 671;
		public const int Q = 672;
		public const int hcn = 673;
		public const int H = 674;
		public const int l = 675;
		public const int b = 676;
		public const int hco = 677;
		public const int u = 678;
		public const int C = 679;
		public const int W = 680;
		public const int hcp = 681;
		public const int hcq = 682;
		public const int hcr = 683;
		public const int m = 684;
		public const int hcs = 685;
		public const int O = 686;
		public const int P = 687;
		public const int hct = 688;
		public const int k = 689;
		public const int hcu = 690;
		public const int hcv = 691;

		/// <summary>
		/// Compared with RBz.e_ to set unixPathSeparator, which selects case-sensitive or
		/// case-insensitive prefix matching in DownloadPath.
		/// </summary>
		private const char PathSeparator = '/';

		// Actions
		private const int ActionNone = 0;
		/// <summary>
		/// Values passed to az; currentAction holds the one running and q() is true only while it
		/// is ActionNone. Passing ActionNone itself does not run anything directly: RunAction calls
		/// tk(), which runs ActionInterrupt.
		/// </summary>
		private const int ActionIdle = 1;
		private const int ActionStartFile = 2;
		private const int ActionWaitChangeDirection = 3;
		private const int ActionSendReceipt = 4;
		private const int ActionSendReadyMessage = 5;
		private const int ActionInterrupt = 6;
		private const int ActionSendFile = 7;
		private const int ActionEndSession = 8;

		// Commands
		private const int CmdReadyMessage = 22;
		/// <summary>
		/// Command codes compared with the byte at offset 4 of every packet, the first byte after
		/// the four-byte header; SendCommand builds the outgoing packet for each, ProcessPacket
		/// handles the incoming ones, and TrackPacket maps them to protocolState.
		/// </summary>
		private const int CmdStartFileAccepted = 50;
		private const int CmdStartFileRejected = 51;
		private const int CmdEndFileAccepted = 52;
		private const int CmdEndFileRejected = 53;
		private const int CmdAuthChallenge = 65;
		private const int CmdCredit = 67;
		private const int CmdData = 68;
		private const int CmdEndToEndResponse = 69;
		private const int CmdEndSession = 70;
		private const int CmdStartFile = 72;
		private const int CmdStartSessionReady = 73;
		private const int CmdSecurityChange = 74;
		private const int CmdNegativeResponse = 78;
		private const int CmdReadyToReceive = 80;
		private const int CmdChangeDirection = 82;
		private const int CmdAuthResponse = 83;
		private const int CmdEndFile = 84;
		private const int CmdStartSession = 88;

		public const int Qy = 0;
		public const int QF = 1;
		public const int hdk = 2;
		public const int hdl = 3;
		public const int hdm = 0;
		public const int hdn = 1;
		public const int hdo = 2;
		/// <summary>
		/// aO chooses between these: PortSecure when a secure connection is requested, PortPlain
		/// otherwise; the constructor starts from the plain value.
		/// </summary>
		private const int PortPlain = 3305;
		private const int PortSecure = 6619;
		private const int TransferModeBoth = 0;
		private const int TransferModeSend = 1;
		private const int TransferModeReceive = 2;
		public const int hdu = 0;
		public const int hdv = 1;
		public const int hdw = 2;
		public const int hdx = 3;
		public const int hdy = 0;
		public const int hdz = 1;
		public const int hea = 0;
		public const int heb = 1;
		public const int hec = 2;
		public const int hed = 0;
		public const int hee = 1;
		public const int hef = 2;
		public const int heg = 3;
		public const int heh = 999;

		/// <summary>
		/// Session passed to the constructor; the forwarding methods at the end of the class call
		/// into it, and certificate lookup in s(int) falls back to it.
		/// </summary>
		private izU owner;
		/// <summary>
		/// Receive framing for GW: readState 0 while header fills and headerReceived counts its
		/// bytes, 1 while the body fills and packetReceived counts bytes of packet, the copied
		/// header included.
		/// </summary>
		private int packetReceived;
		private int headerReceived;
		private int readState;
		/// <summary>
		/// Action being run by RunAction; it is saved on entry and restored in the finally block,
		/// so nested az calls made from handlers do not overwrite the outer action.
		/// </summary>
		private int currentAction;
		private int cipherSuite;
		private int receiptHashAlgorithm;
		private int fileSecurityLevel;
		private bool compress;
		private bool overwrite;
		/// <summary>
		/// Loop flags shared between action loops and packet handlers: receiving keeps GD's inner
		/// loop going, fileReceived marks an incoming file finished by ReadEndFile, and
		/// readyToReceive ends the wait in the receipt-sending L after a CmdReadyToReceive.
		/// </summary>
		private bool receiving;
		private bool fileReceived;
		private bool signedReceipt;
		/// <summary>
		/// Flipped by ToggleSpeaker each time a CmdChangeDirection is sent or received; together
		/// with protocolState 2 it forms the readiness test Y().
		/// </summary>
		private bool isSpeaker;
		/// <summary>
		/// receivingFile is set by ReadStartFile and gates ReadData; transferActive is true for the
		/// duration of ActionSendFile, is checked before each chunk in SendFileData, and
		/// ActionInterrupt clears it to stop a send.
		/// </summary>
		private bool receivingFile;
		private bool transferActive;
		private bool readyToReceive;
		/// <summary>
		/// Data packets received since the last credit packet; ReadData sends a credit and resets
		/// it once the count reaches Av(), the credit count exposed as CreditCount.
		/// </summary>
		private int creditCounter;
		private int maxRecordSize;
		private int recordCount;
		/// <summary>
		/// Sent in the start-file header and read back from an incoming one; it is only stored and
		/// reported, no data is skipped by it here.
		/// </summary>
		private int restartPosition;
		private int fileFormat;
		private long bytesSent;
		private long bytesReceived;
		/// <summary>
		/// Opened by the first WriteReceivedData call of a file, either as an izG around a decoder
		/// on downloadStream or as a file, and set back to null in ReadEndFile and mZ.
		/// </summary>
		private RCD receiveStream;
		/// <summary>
		/// Partner certificates chosen through QT by the owner.f() value; the second encryption and
		/// signing entries are added alongside the first when encrypting a file or checking its
		/// signature.
		/// </summary>
		private iTs partnerEncryptionCert;
		private iTs partnerSigningCert;
		private iTs partnerReceiptCert;
		private iTs partnerSessionCert;
		private iTs partnerEncryptionCert2;
		private iTs partnerSigningCert2;
		/// <summary>
		/// Local certificate settings, four fields per slot, written by X, D, T and J according to
		/// certUsage; a null store means the slot is unset and s(int) then asks owner instead.
		/// </summary>
		private string decryptCertStore;
		private int decryptCertType;
		private string decryptCertPassword;
		private string decryptCertSubject;
		private string extraCertStore;
		private int extraCertType;
		private string extraCertPassword;
		private string extraCertSubject;
		private string receiptCertStore;
		private int receiptCertType;
		private string receiptCertPassword;
		private string receiptCertSubject;
		private string signCertStore;
		private int signCertType;
		private string signCertPassword;
		private string signCertSubject;
		private string sessionCertStore;
		private int sessionCertType;
		private string sessionCertPassword;
		private string sessionCertSubject;
		private int certUsage;
		private iGj fileDateTime;
		private bool retryLater;
		private bool retryAllowed;
		/// <summary>
		/// Set by TrackPacket: 1 after CmdStartSessionReady, 2 after sending CmdStartSession, 3
		/// start file, 4 accepted, 5 end file, 6 end file answered, 7 after a receipt, 8 end
		/// session, 9 start file rejected; ToggleSpeaker and SendCommand return some of these to 2.
		/// </summary>
		private int protocolState;
		/// <summary>
		/// Possible sources for the outgoing file; SendFileData prefers uploadStream, then
		/// uploadData, and otherwise opens sendFilePath.
		/// </summary>
		private RCD uploadStream;
		private byte[] uploadData;
		private RCD downloadStream;
		private int certificateType;
		private string subscriberId;
		/// <summary>
		/// Last received packet including its four-byte header, so the command is packet[4] and
		/// fields begin at offset 5; GW allocates a new array for each packet with a body.
		/// </summary>
		private byte[] packet = RHH.kzw;
		private byte[] header = new byte[4];
		/// <summary>
		/// Plain challenge bytes sent while handling CmdSecurityChange, kept to compare with the
		/// twenty bytes at offset 5 of the later CmdAuthResponse.
		/// </summary>
		private byte[] challenge = RHH.kzw;
		/// <summary>
		/// Protocol level; the code treats 3 as the level whose error messages name OFTP 2.0 and
		/// gates compression, file security, signed receipts and secure authentication on it. aP
		/// keeps localSession in step.
		/// </summary>
		private int version = 3;
		/// <summary>
		/// Result of the end-of-file callback in ReadEndFile; it picks the Y or N in
		/// CmdEndFileAccepted and decides whether a receipt is queued after a change of direction.
		/// </summary>
		private bool acceptFile = true;
		private bool requireReceipt = true;
		/// <summary>
		/// encodedFileName is the result of the EncodeFile tag; processedFile is the last
		/// intermediate written by ProcessOutgoingFile, shown in progress callbacks and cleaned up
		/// after sending.
		/// </summary>
		private string encodedFileName = "";
		private string processedFile = "";
		private string fileOriginator = "";
		private string fileDestination = "";
		private string tempPath = "";
		private string downloadDirectory = ".";
		/// <summary>
		/// One-element array so the start-file callback in ReadStartFile can replace the local
		/// path; an empty entry means data is not written to a local file.
		/// </summary>
		private string[] localFile = new string[1];
		/// <summary>
		/// Temporary file that receives raw data when security or compression is in use;
		/// ReadEndFile decodes it into localFile[0], and mZ calls RBz.q() on it when the connection
		/// ends.
		/// </summary>
		private string tempReceiveFile = "";
		private string fileDescription = "";
		private string sendFilePath = "";
		private string virtualFileName = "";
		private string sendingFileDateTime = "";
		private izk outgoingFileHeader = new izk();
		private izk incomingFileHeader = new izk();
		private izV localSession = new izV();
		private izV remoteSession = new izV();
		private izf receipt = new izf();
		private izf incomingReceipt = new izf();
		private izx endSession = new izx();
		private string remoteSsidCode = "";
		private string remotePassword = "";
		private string rejectCode = "";
		private string rejectReason = "";
		/// <summary>
		/// Index into HashAlgorithmName, so the default 1 selects SHA256 for file signing.
		/// </summary>
		private int fileHashAlgorithm = 1;
		private byte[] certificateData = RHH.kzw;
		private string certificatePassword = "";
		private string certificateSubject = "";

		/// <summary>
		/// hp is first called with 4, the header size GW starts from; the port starts at the
		/// PortPlain value and tC clears the per-file send fields.
		/// </summary>
		internal izT(izU session, System.Net.Sockets.Socket socket, object state, string name) : base(session, socket, state, name)
		{
			owner = session;
			hp(4);
			hK(3305);
			tC();
		}

		public override void kS(RCD stream)
		{
			uploadStream = stream;
		}
		public void a(RCD stream)
		{
			downloadStream = stream;
		}
		/// <summary>
		/// The array passed is handed to RHz.B and the result stored; SendFileData uses it only
		/// when no uploadStream is set.
		/// </summary>
		public void I(byte[] data)
		{
			uploadData = RHz.B(data);
		}

		#region Properties

		public izk f()
		{
			return incomingFileHeader;
		}
		
		public izV X()
		{
			return localSession;
		}
		
		public izV c()
		{
			return remoteSession;
		}
		public int o()
		{
			return certUsage;
		}
		public void g(int Value)
		{
			certUsage = Value;
		}
		/// <summary>
		/// Builds an iTs for the local slot PartnerIDs; 0 and 1 both give the session certificate,
		/// and numbers without a case, such as 11, build none. A built iTs is also passed to
		/// owner.bM; with no local store set, owner.M(PartnerIDs) supplies the result, and with no
		/// owner a missing slot returns null.
		/// </summary>
		public iTs s(int PartnerIDs)
		{
			iTs tempResult = null;
			switch (PartnerIDs)
			{
				case 0:
					if (sessionCertStore != null)
					{
						tempResult = new iTs(sessionCertType, sessionCertStore, sessionCertPassword, sessionCertSubject);
					}
					break;
				case 1:
					if (sessionCertStore != null)
					{
						tempResult = new iTs(sessionCertType, sessionCertStore, sessionCertPassword, sessionCertSubject);
					}
					break;
				case 2:
					if (decryptCertStore != null)
					{
						tempResult = new iTs(decryptCertType, decryptCertStore, decryptCertPassword, decryptCertSubject);
					}
					break;
				case 3:
					if (signCertStore != null)
					{
						tempResult = new iTs(signCertType, signCertStore, signCertPassword, signCertSubject);
					}
					break;
				case 4:
					if (receiptCertStore != null)
					{
						tempResult = new iTs(receiptCertType, receiptCertStore, receiptCertPassword, receiptCertSubject);
					}
					break;
				case 10:
					if (extraCertStore != null)
					{
						tempResult = new iTs(extraCertType, extraCertStore, extraCertPassword, extraCertSubject);
					}
					break;
			}
			if (owner != null)
			{
				if (tempResult == null)
				{
					tempResult = owner.M(PartnerIDs);
				}
				else
				{
					owner.bM(tempResult);
				}
			}
			return tempResult;
		}
		/// <summary>
		/// Stores a certificate store for the slot in certUsage; usage 0 writes the session,
		/// decrypt, sign and receipt slots at once and clears the extra slot, while unknown usages
		/// change nothing. D, T and J route their values the same way.
		/// </summary>
		public void X(string Value)
		{
			switch (certUsage)
			{
				case 0:
					sessionCertStore = decryptCertStore = signCertStore = receiptCertStore = Value;
					extraCertStore = null;
					break;
				case 1:
					sessionCertStore = Value;
					break;
				case 2:
					decryptCertStore = Value;
					break;
				case 3:
					signCertStore = Value;
					break;
				case 4:
					receiptCertStore = Value;
					break;
				case 10:
					extraCertStore = Value;
					break;
				default:
					return;
			}
		}
		/// <summary>
		/// Same routing as X; usage 0 resets the extra slot's type to 0 where the string setters
		/// use null.
		/// </summary>
		public void D(int Value)
		{
			switch (certUsage)
			{
				case 0:
					sessionCertType = decryptCertType = signCertType = receiptCertType = Value;
					extraCertType = 0;
					break;
				case 1:
					sessionCertType = Value;
					break;
				case 2:
					decryptCertType = Value;
					break;
				case 3:
					signCertType = Value;
					break;
				case 4:
					receiptCertType = Value;
					break;
				case 10:
					extraCertType = Value;
					break;
				default:
					return;
			}
		}
		public void T(string Value)
		{
			switch (certUsage)
			{
				case 0:
					sessionCertPassword = decryptCertPassword = signCertPassword = receiptCertPassword = Value;
					extraCertPassword = null;
					break;
				case 1:
					sessionCertPassword = Value;
					break;
				case 2:
					decryptCertPassword = Value;
					break;
				case 3:
					signCertPassword = Value;
					break;
				case 4:
					receiptCertPassword = Value;
					break;
				case 10:
					extraCertPassword = Value;
					break;
				default:
					return;
			}
		}
		public void J(string Value)
		{
			switch (certUsage)
			{
				case 0:
					sessionCertSubject = decryptCertSubject = signCertSubject = receiptCertSubject = Value;
					extraCertSubject = null;
					break;
				case 1:
					sessionCertSubject = Value;
					break;
				case 2:
					decryptCertSubject = Value;
					break;
				case 3:
					signCertSubject = Value;
					break;
				case 4:
					receiptCertSubject = Value;
					break;
				case 10:
					extraCertSubject = Value;
					break;
				default:
					return;
			}
		}
		public bool I()
		{
			return compress;
		}
		public void n(bool Value)
		{
			compress = Value;
		}
		public string U()
		{
			return downloadDirectory;
		}
		/// <summary>
		/// A null directory is stored as an empty string, which ReadStartFile treats as no local
		/// file path.
		/// </summary>
		public void R(string Value)
		{
			if (Value == null)
			{
				Value = "";
			}
			downloadDirectory = Value;
		}
		public int D()
		{
			return cipherSuite;
		}
		public void z(int Value)
		{
			cipherSuite = Value;
		}
		/// <summary>
		/// Sets the receipt hash algorithm when in OFTP2 mode. Default value is SHA1.
		/// </summary>
		public int L()
		{
			return receiptHashAlgorithm;
		}
		/// <summary>
		/// Accepts 0 to 2 only; BuildStartFile combines this value with cipherSuite into the single
		/// hash code written to the start-file header.
		/// </summary>
		public void Qa(int Value)
		{
			if (Value < 0 || Value > 2)
			{
				throw new RBi(682, "Invalid receipt hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
			}
			receiptHashAlgorithm = Value;
		}
		/// <summary>
		/// Sets the file hash algorithm. Default value is SHA256.
		/// </summary>
		public int J()
		{
			return fileHashAlgorithm;
		}
		public void QI(int Value)
		{
			if (Value < 0 || Value > 2)
			{
				throw new RBi(682, "Invalid file hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
			}
			fileHashAlgorithm = Value;
		}
		/// <summary>
		/// Name handed to ROG.Gp when signing; values outside 0 to 2 give an empty string, though
		/// QI rejects such values before they are stored.
		/// </summary>
		private string HashAlgorithmName(int Value)
		{
			if (Value == 0)
			{
				return "SHA1";
			}
			else if (Value == 1)
			{
				return "SHA256";
			}
			else if (Value == 2)
			{
				return "SHA512";
			}
			return "";
		}
		/// <summary>
		/// True only when no action runs; because RunAction restores the previous action in its
		/// finally block, it turns true again once the outermost action returns.
		/// </summary>
		public bool q()
		{
			return currentAction == ActionNone;
		}
		public int h()
		{
			return maxRecordSize;
		}
		public void Qs(int Value)
		{
			maxRecordSize = Value;
		}
		public bool s()
		{
			return overwrite;
		}
		public void QX(bool Value)
		{
			overwrite = Value;
		}
		public string w()
		{
			return fileDescription;
		}
		public void QD(string Value)
		{
			fileDescription = Value;
		}
		/// <summary>
		/// Ready to start a file: this side holds the turn and the protocol is back in state 2,
		/// which TrackPacket sets after CmdStartSession is sent and ToggleSpeaker restores after a
		/// finished exchange.
		/// </summary>
		public bool Y()
		{
			return isSpeaker && protocolState == 2;
		}
		/// <summary>
		/// Returns the partner certificate for the owner.f() value; 0 and 1 both map to the session
		/// certificate, 10 and 11 to the second encryption and signing entries, and other values or
		/// a missing owner give null.
		/// </summary>
		public iTs R()
		{
			if (owner == null)
			{
				return null;
			}
			switch (owner.f())
			{
				case 0:
					return partnerSessionCert;
				case 1:
					return partnerSessionCert;
				case 2:
					return partnerEncryptionCert;
				case 3:
					return partnerSigningCert;
				case 4:
					return partnerReceiptCert;
				case 10:
					return partnerEncryptionCert2;
				case 11:
					return partnerSigningCert2;
				default:
					return null;
			}
		}
		/// <summary>
		/// Does nothing without an owner; value 0 assigns the same certificate to the session,
		/// encryption, signing and receipt entries and clears both second entries.
		/// </summary>
		public void QT(iTs Value)
		{
			if (owner == null)
			{
				return;
			}
			owner.bM(Value);
			switch (owner.f())
			{
				case 0:
					partnerSessionCert = partnerEncryptionCert = partnerSigningCert = partnerReceiptCert = Value;
					partnerSigningCert2 = partnerEncryptionCert2 = null;
					break;
				case 1:
					partnerSessionCert = Value;
					break;
				case 2:
					partnerEncryptionCert = Value;
					break;
				case 3:
					partnerSigningCert = Value;
					break;
				case 4:
					partnerReceiptCert = Value;
					break;
				case 11:
					partnerSigningCert2 = Value;
					break;
				case 10:
					partnerEncryptionCert2 = Value;
					break;
			}
		}
		public string v()
		{
			return certificateSubject;
		}
		/// <summary>
		/// Builds an iTs from the stored type, data, password and the new subject, installs it
		/// through QT, and then replaces certificateSubject with the value from
		/// tempGetCredentials.xC().
		/// </summary>
		public void QJ(string Value)
		{
			certificateSubject = Value;
			iTs tempGetCredentials = new iTs(certificateType, certificateData, certificatePassword, certificateSubject);
			QT(tempGetCredentials);
			certificateSubject = tempGetCredentials.xC();
		}
		public byte[] M()
		{
			return certificateData;
		}
		public void Qn(byte[] value)
		{
			certificateData = RHz.B(value);
		}
		/// <summary>
		/// Keeps only length bytes of securityCertificate starting at offset, through RHz.D.
		/// </summary>
		public void U(byte[] securityCertificate, int offset, int length)
		{
			certificateData = RHz.D(securityCertificate, offset, length);
		}
		public int z()
		{
			return certificateType;
		}
		public void QR(int Value)
		{
			certificateType = Value;
		}
		public string Af()
		{
			return certificatePassword;
		}
		public void Qz(string Value)
		{
			certificatePassword = Value;
		}
		public bool AX()
		{
			return requireReceipt;
		}
		public void aE(bool Value)
		{
			requireReceipt = Value;
		}
		public bool Ac()
		{
			return retryLater;
		}
		public void aQ(bool Value)
		{
			retryLater = Value;
		}
		public bool Ao()
		{
			return retryAllowed;
		}
		public void aa(bool Value)
		{
			retryAllowed = Value;
		}
		public void AI()
		{
			SendCommand(CmdChangeDirection);
		}
		public bool AU()
		{
			return localSession.EV();
		}
		public void aH(bool Value)
		{
			localSession.T(Value);
		}
		public string AD()
		{
			return localSession.M();
		}
		public void al(string Value)
		{
			localSession.X(Value);
		}
		public string AL()
		{
			return fileDestination;
		}
		public void ab(string Value)
		{
			fileDestination = Value;
		}
		public string AJ()
		{
			return localSession.c();
		}
		public void aI(string Value)
		{
			localSession.K(Value);
		}
		public bool Aq()
		{
			return signedReceipt;
		}
		public void au(bool Value)
		{
			signedReceipt = Value;
		}
		/// <summary>
		/// Specifies the path and name of a working directory for performing encodings.
		/// </summary>
		public string Ah()
		{
			return tempPath;
		}
		public void aC(string Value)
		{
			tempPath = Value;
		}
		public string As()
		{
			return remotePassword;
		}
		public void aW(string Value)
		{
			remotePassword = Value;
		}
		public string Aw()
		{
			return AY();
		}
		public void ag(string Value)
		{
			@as(Value);
		}
		public string AY()
		{
			return fileOriginator;
		}
		public void @as(string Value)
		{
			fileOriginator = Value;
		}
		public string AR()
		{
			return remoteSsidCode;
		}
		public void aX(string Value)
		{
			remoteSsidCode = Value;
		}
		public int Av()
		{
			return localSession.Eu();
		}
		public void am(int Value)
		{
			localSession.w(Value);
		}
		public void aD(string Value)
		{
			localSession.J(Value);
		}
		public bool AM()
		{
			return !(sx() == 3);
		}
		/// <summary>
		/// Secure mode pairs PortSecure with Jm(1) and plain mode pairs PortPlain with Jm(3); AM()
		/// reports secure while sx() is anything other than 3.
		/// </summary>
		public void aO(bool Value)
		{
			hK(Value ? PortSecure : PortPlain);
			Jm(Value ? 1 : 3);
		}
		public int Az()
		{
			return version;
		}
		/// <summary>
		/// Also copied into localSession so the start-session packet carries the same level.
		/// </summary>
		public void aP(int Value)
		{
			version = Value;
			localSession.g(Value);
		}
		/// <summary>
		/// Empty when no date is set; below version 2 the date is written with the pattern
		/// MM/dd/yyyy HH:mm:ss and parsed back before formatting with owner.s().
		/// </summary>
		public string Gf()
		{
			if (fileDateTime == null)
			{
				return "";
			}
			if (version < 2)
			{
				return new iGj(iGj.o(fileDateTime.Y("MM/dd/yyyy HH:mm:ss"), false)).Y(owner.s());
			}
			return fileDateTime.Y(owner.s());
		}
		/// <summary>
		/// An empty string clears the date; T() later fills a cleared date with a new iGj before
		/// sending.
		/// </summary>
		public void aT(string Value)
		{
			fileDateTime = Value.Length == 0 ? null : new iGj(iGj.o(Value, false));
		}
		public int GA()
		{
			return fileFormat;
		}
		/// <summary>
		/// Values outside 0 to 3 fall back to 0, so ak(7) stores 0; QZ maps the letters U, T, F and
		/// V to 0 to 3 through this setter.
		/// </summary>
		public void ak(int Value)
		{
			if (Value < 0 || Value > 3)
			{
				Value = 0;
			}
			fileFormat = Value;
		}
		public int GG()
		{
			return fileSecurityLevel;
		}
		public void aJ(int Value)
		{
			fileSecurityLevel = Value;
		}
		public bool GX()
		{
			return receipt.Sa();
		}
		public void an(bool Value)
		{
			receipt.dR(Value);
			incomingReceipt.dR(Value);
		}
		public string Gc()
		{
			if (localFile.Length == 0)
			{
				return "";
			}
			return localFile[0];
		}
		public string Go()
		{
			return subscriberId;
		}
		public void aV(string Value)
		{
			subscriberId = Value;
		}
		public int GI()
		{
			return receipt.B();
		}
		/// <summary>
		/// receipt and incomingReceipt are created at construction, so the null tests here only
		/// matter if the field is replaced.
		/// </summary>
		public void aR(int Value)
		{
			if (receipt != null)
			{
				receipt.@do(Value);
			}
		}
		public string GU()
		{
			return receipt.c();
		}
		public void ay(string Value)
		{
			if (receipt != null)
			{
				receipt.df(Value);
			}
		}
#endregion
		/// <summary>
		/// Mode 0 checks secure authentication on the connecting side: it needs version 3, a local
		/// certificate in slot 1 or 10, and a partner session certificate. Mode 1 checks sending:
		/// signed receipts and file security need version 3, and the matching certificates, unless
		/// the file is relayed.
		/// </summary>
		private void ValidateSecurity(int mode)
		{
			if (mode == 0 && AU())
			{ // Client
				if (version < 3)
				{
					throw new RBi(688, "SecureAuthentication is only supported when using OFTP version 2.0.");
				}
				if (s(1) == null && s(10) == null)
				{
					throw new RBi(689, "Certificate must be set for secure authentication.");
				}
				if (partnerSessionCert == null)
				{
					throw new RBi(689, "RecipientCert must be set for secure authentication.");
				}
			}
			if (mode == 1)
			{ // Send
				if (signedReceipt && !IsRelayed())
				{
					if (version < 3)
					{
						throw new RBi(688, "SignedReceipt is only supported when using OFTP version 2.0.");
					}
					if (partnerReceiptCert == null)
					{
						throw new RBi(689, "RecipientCert must be set for receipt signature verification.");
					}
				}
				if (fileSecurityLevel != 0 && !IsRelayed())
				{
					if (version < 3)
					{
						throw new RBi(688, "VirtualFileSecurityLevel is only supported when using OFTP version 2.0.");
					}
					if (UseSigning() && s(3) == null)
					{
						throw new RBi(689, "Certificate must be set in order to sign the file.");
					}
					if (UseEncryption() && partnerEncryptionCert == null && partnerEncryptionCert2 == null)
					{
						throw new RBi(689, "RecipientCert must be set in order to encrypt the file.");
					}
				}
			}
		}
		/// <summary>
		/// Send a file.
		/// </summary>
		public void T(string originator, string fileName, string LogicalFileName)
		{
			// Validation runs before the readiness test, so a missing certificate is reported even
			// when the connection could not send yet.
			ValidateSecurity(1);
			// When this side does not hold the turn and the protocol has left state 0, td() runs
			// before Y() is tested.
			if (!isSpeaker && protocolState != 0)
			{
				td();
			}
			if (!Y())
			{
				throw new RBi(687, "The client is not ready to receive files.");
			}
			fileOriginator = originator;
			sendFilePath = fileName == null ? "" : fileName;
			// With no LogicalFileName the virtual name comes from RBz(fileName).p(); with no
			// fileName as well it stays empty.
			string tempAttribute2 = fileName == null || fileName.Length == 0 ? "" : new RBz(fileName).p();
			virtualFileName = LogicalFileName.Length == 0 ? tempAttribute2 : LogicalFileName;
			if (fileDateTime == null)
			{
				fileDateTime = new iGj();
			}
			// Cleared before each send; ReadStartFileRejected sets it again when the partner's
			// retry flag matches y.
			retryAllowed = false;
			az(ActionSendFile);
		}
		/// <summary>
		/// Fills receipt from the arguments, sends it through ActionSendReceipt, then keeps calling
		/// p() until a received CmdReadyToReceive sets readyToReceive, so the call returns only
		/// after the partner acknowledges the receipt.
		/// </summary>
		public void L(string virtualFile, string dateTime, string destination, string originator, string creator, int reasonCode, string reasonText, string fileHash, string signature)
		{
			receipt.c(virtualFile);
			receipt.f(dateTime, version);
			receipt.R(destination);
			receipt.M(originator);
			receipt.a(creator);
			receipt.dc(reasonCode);
			receipt.g(reasonText);
			receipt.K(fileHash);
			receipt.L(signature);
			readyToReceive = false;
			az(ActionSendReceipt);
			while (!readyToReceive)
			{
				p();
			}
		}
		public void Gb()
		{
			az(ActionEndSession);
		}
		/// <summary>
		/// Receives files until a turn passes without one: each round hands over the turn, waits
		/// while receiving is true, and if a file arrived answers it and queues a receipt when
		/// acceptFile is true.
		/// </summary>
		public void GD()
		{
			while (true)
			{
				receiving = true;
				fileReceived = false;
				az(ActionWaitChangeDirection);
				dA(true);
				while (receiving)
				{
					p();
				}
				dA(false);
				if (!fileReceived)
				{
					break;
				}
				SendCommand(CmdEndFileAccepted);
				if (acceptFile)
				{
					receipt.dp(incomingFileHeader);
					az(ActionSendReceipt);
				}
			}
		}
		/// <summary>
		/// Clears the per-file send settings: path, virtual name and both date fields.
		/// </summary>
		public override void tC()
		{
			sendFilePath = virtualFileName = "";
			fileDateTime = null;
			sendingFileDateTime = "";
		}
		/// <summary>
		/// Every interrupt request, including az(ActionNone), ends up running ActionInterrupt.
		/// </summary>
		internal override void tk()
		{
			az(ActionInterrupt);
		}
		/// <summary>
		/// Reads or writes one named setting: when tag.T() is true a branch returns the current
		/// value, otherwise it stores the value from tag and the method returns an empty string.
		/// Names not handled here go to base.QZ.
		/// </summary>
		protected internal override string QZ(RHB tag)
		{
			int tempVar;
			string tempVar2;
			if (tag.w("SFIDFormat"))
			{ // Server
				// File format is exchanged as a letter: 0 U, 1 T, 2 F, 3 V; an unknown letter on
				// write leaves the format unchanged.
				if (tag.T())
				{
					tempVar = fileFormat;
					switch (tempVar)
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
				tempVar2 = tag.w();
				if (tempVar2.Equals("U"))
				{
					ak(0);
				}
				else if (tempVar2.Equals("T"))
				{
					ak(1);
				}
				else if (tempVar2.Equals("V"))
				{
					ak(3);
				}
				else if (tempVar2.Equals("F"))
				{
					ak(2);
				}
			}
			else if (tag.w("RestartSupported"))
			{ // Server
				if (tag.T())
				{
					return localSession.J();
				}
				localSession.f(tag.w());
			}
			else if (tag.w("RestartPosition"))
			{ // Server
				if (tag.T())
				{
					return restartPosition.ToString();
				}
				restartPosition = tag.D();
			}
			else if (tag.w("MaxRecordSize"))
			{ // Server
				if (tag.T())
				{
					return maxRecordSize.ToString();
				}
				maxRecordSize = tag.D();
			}
			else if (tag.w("RecordCount"))
			{ // Server
				if (tag.T())
				{
					return recordCount.ToString();
				}
				recordCount = tag.D();
			}
			else if (tag.w("CreditCount"))
			{ // Server
				if (tag.T())
				{
					tempVar = Av();
					return tempVar.ToString();
				}
				am(tag.D());
			}
			else if (tag.w("FileDescription"))
			{ // Server
				if (tag.T())
				{
					return fileDescription;
				}
				fileDescription = tag.e();
			}
			else if (tag.w("TempPath"))
			{ // Server
				if (tag.T())
				{
					return tempPath;
				}
				tempPath = tag.e();
			}
			else if (tag.w("EncodeFile"))
			{ // Client
				// Runs the outgoing processing chain on the named file with encoding requested,
				// calls tG() on the input stream in finally while ignoring errors from that call,
				// and returns encodedFileName; any failure becomes RBi 679.
				if (!tag.T())
				{
					string tempVar3 = tag.e();
					RCD tempVar4 = null;
					try
					{
						tempVar4 = new RCH(tempVar3);
						ProcessOutgoingFile(tempVar4, tempVar3, true);
					}
					catch (System.Exception ex)
					{
						throw new RBi(679, "Error encoding file: " + RBi.U(ex));
					}
					finally
					{
						if (tempVar4 != null)
						{
							try
							{
								tempVar4.tG();
							}
							catch (System.Exception)
							{
							}
							tempVar4 = null;
						}
					}
					return encodedFileName;
				}
			}
			else if (tag.w("DecodeFile"))
			{ // Client, server
				// The same name is given as target and source, so the decoded result takes the
				// place of the given file.
				if (!tag.T())
				{
					string tempVar5 = tag.e();
					return DecodeFile(tempVar5, tempVar5);
				}
			}
			else if (tag.w("ConnectionType"))
			{ // Server
				if (tag.T())
				{
					tempVar = localSession.q();
					return tempVar.ToString();
				}
				localSession.L(tag.D());
			}
			else if (tag.w("SendingFileDateTime"))
			{ // Client
				if (tag.T())
				{
					return sendingFileDateTime;
				}
				sendingFileDateTime = tag.w();
			}
			else
			{
				// Read-only; the two incoming header values are joined without a separator.
				if (tag.w("ReceivedFileDateTime") && tag.T())
				{
					return incomingFileHeader.M() + incomingFileHeader.Y();
				}
				return base.QZ(tag);
			}
			return "";
		}
		public void az(int nextAction)
		{
			RunAction(nextAction);
		}
		/// <summary>
		/// Runs one action under the lock on r. Nothing runs if Ay() is false after tE(). RBi
		/// failures from the action go to kZ instead of propagating, and the finally block restores
		/// the previous action and calls tr().
		/// </summary>
		private void RunAction(int nextAction)
		{
			int savedAction = currentAction;
			lock (((RHH)this).r)
			{
				// ActionNone is treated as an interrupt request through tk().
				if (nextAction == ActionNone)
				{
					tk();
					return;
				}
				tE();
				// Returning here leaves currentAction unchanged and skips tr(), since the try
				// block has not been entered.
				if (!Ay())
				{
					return;
				}
				currentAction = nextAction;
				try
				{
					switch (nextAction)
					{
						case ActionSendReadyMessage:
							SendCommand(CmdReadyMessage);
							break;
						case ActionStartFile:
							// After the start file is sent, packet[4] of the latest received
							// packet picks the next step: acceptance starts the data transfer at
							// once, rejection goes through ReadStartFileRejected, and any other
							// command is handled as a normal packet.
							BuildStartFile(); // Build Start File buffer
							SendCommand(CmdStartFile); // Send the Start File buffer
							// We now got a packet, see what it is.
							switch (packet[4])
							{
								case CmdStartFileAccepted:
									ReadStartFileAccepted();
									SendFileData(); // Start sending data...
									break;
								case CmdStartFileRejected:
									ReadStartFileRejected();
									az(ActionStartFile);
									break;
								default:
									ProcessPacket();
									break;
							}
							break;
						case ActionWaitChangeDirection:
							// The speaker hands over the turn; receiving is cleared, ending GD's
							// inner loop, only when Ay() is false or the latest packet is a change
							// of direction.
							if (isSpeaker)
							{
								SendCommand(CmdChangeDirection);
							}
							if (Ay() && packet[4] != CmdChangeDirection)
							{
								break;
							}
							receiving = false;
							break;
						case ActionSendReceipt:
							// A receipt can only be sent while holding the turn, so p() is called
							// until a change of direction makes this side the speaker.
							while (!isSpeaker)
							{
								p();
							}
							// A nonzero receipt.B() selects a negative response; SendCommand
							// refuses that below version 2.
							if (receipt.B() != 0)
							{
								SendCommand(CmdNegativeResponse);
							}
							else
							{
								SendCommand(CmdEndToEndResponse);
							}
							// When owner.o() is true the sent receipt is also reported through the
							// receipt callback, with 1 as the last argument where incoming
							// receipts pass 0.
							if (owner != null && owner.o())
							{
								a(receipt.p(), receipt.f(owner.s()), receipt.J(), receipt.L(), receipt.n(), receipt.B(), receipt.c(), new string[]{receipt.h()}, receipt.R(), 1);
							}
							break;
						case ActionInterrupt:
							// An incoming file is cut off with end-session reason 99; an outgoing
							// send is stopped by clearing transferActive, which SendFileData
							// checks before each chunk.
							if (receivingFile)
							{
								SendEndSession(99, "Server interrupt.");
								receivingFile = false;
							}
							else if (transferActive)
							{
								transferActive = false;
							}
							break;
						case ActionSendFile:
							// SendFileData runs inside the p() calls below when
							// CmdStartFileAccepted arrives; the wait ends once Y() is true again,
							// and an interrupt during it turns into RBi 671.
							transferActive = true;
							BuildStartFile(); // Build Start File buffer
							SendCommand(CmdStartFile); // Send the Start File buffer
							// Wait for server to acknowledge
							try
							{
								while (!Y())
								{
									p();
								}
								if (!transferActive)
								{
									throw new RBi(671, "Unspecified OFTP protocol error. (Server interrupt.)");
								}
							}
							finally
							{
								transferActive = false;
							}
							break;
						case ActionEndSession:
							// The speaker ends the session and may close the connection if
							// owner.R() is true; a non-speaker can only hand over the turn.
							if (isSpeaker)
							{
								SendCommand(CmdEndSession);
								if (owner != null && owner.R())
								{
									ClostorleLixion();
								}
							}
							else
							{
								SendCommand(CmdChangeDirection);
							}
							break;
					}
				}
				catch (RBi ex)
				{
					// RBi failures are passed to kZ rather than rethrown, so az callers see no
					// exception from them.
					kZ(ex);
				}
				try
				{
					if (lan != null)
					{
						if (lan.U() == 201)
						{
							try
							{
								L(false, true);
							}
							catch (RBi)
							{
							}
						}
						((RHH)this).c();
					}
				}
				finally
				{
					currentAction = savedAction;
					tr();
				}
			}
		}
		/// <summary>
		/// Handles one complete received packet by its command byte; by now TrackPacket has already
		/// updated protocolState and, for a change of direction, flipped isSpeaker.
		/// </summary>
		private void ProcessPacket()
		{
			int command = packet[4];
			switch (command)
			{
				case CmdStartSession:
				{
					ReadStartSession();
					// At version 3 an owner.Ji() value other than 2 must match the partner's
					// secure-authentication flag (1 for on, 0 for off); a mismatch ends the
					// session with reason 12.
					if (version == 3 && owner.Ji() != 2 && (AU() ? 1 : 0) != owner.Ji())
					{
						SendEndSession(12, "Secure authentication requirements incompatible");
						return;
					}
					int[] acceptedVersion = new int[]{Az()};
					bool[] accept = new bool[]{true};
					int[] errorCode = new int[1];
					string[] errorText = new string[]{""};
					// The callback may change the accepted version, refuse the session and give an
					// error code and text; the version is applied before the refusal is checked,
					// and an accepted session is answered with this side's own start session.
					L(remoteSsidCode, remotePassword, Az(), acceptedVersion, accept, errorCode, errorText);
					aP(acceptedVersion[0]);
					if (!accept[0])
					{
						SendEndSession(errorCode[0], errorText[0]);
						return;
					}
					SendCommand(CmdStartSession);
					return;
				}
				case CmdStartFile:
					ReadStartFile();
					return;
				case CmdStartFileAccepted:
					ReadStartFileAccepted();
					SendFileData();
					return;
				case CmdStartFileRejected:
					ReadStartFileRejected();
					return;
				case CmdEndFileAccepted:
					ReadEndFileAccepted();
					return;
				case CmdEndFileRejected:
					// A refused end of file stops the receive loop, ends the session if this side
					// is speaker, closes the connection when Ay() is true, and then reports the
					// reason.
					receiving = false;
					if (Ay())
					{
						if (isSpeaker)
						{
							SendCommand(CmdEndSession);
						}
						ClostorleLixion();
					}
					ReadEndFileRejected();
					return;
				case CmdAuthChallenge:
					AnswerChallenge();
					return;
				case CmdEndToEndResponse:
					ReadEndToEndResponse();
					SendCommand(CmdReadyToReceive);
					return;
				case CmdSecurityChange:
				{
					// The partner session certificate is required; ROG is given the random
					// challenge, that certificate and a cipher name from cipherSuite (0 gives
					// 3DES, 1 gives AESCBC256, other values set none).
					if (partnerSessionCert == null)
					{
						throw new RBi(671, "Authentication failed: session authentication certificate is not set.");
					}
					// Generate 20 bytes of random data
					byte[] authenticationChallenge = new byte[20];
					Yx.ji(authenticationChallenge);

					ROG tempVar10 = new ROG(new izN(this), new object());
					tempVar10.eh(false);
					tempVar10.M("IncludeHeaders=false");
					tempVar10.M("IncludeInternalHeaders=false");
					tempVar10.ei(authenticationChallenge);
					tempVar10.bx().Add((object)partnerSessionCert);

					switch (cipherSuite)
					{
						case 0:
							tempVar10.f("3DES");
							break;
						case 1:
							tempVar10.f("AESCBC256");
							break;
					}
					tempVar10.I();
					byte[] encryptedChallenge = tempVar10.gE();
					izm tempVar12 = new izm(true);
					tempVar12.f("A");
					// The output length is written as two bytes, high byte first: a 1000-byte
					// result gives 3 and 232.
					tempVar12.p(encryptedChallenge.Length >> 8 & 255);
					tempVar12.p(encryptedChallenge.Length & 255);
					tempVar12.L(encryptedChallenge);
					SendPacket(tempVar12);
					// Only the plain challenge is kept, for comparison when CmdAuthResponse
					// arrives.
					challenge = authenticationChallenge;
					return;
				}
				case CmdNegativeResponse:
					ReadNegativeResponse();
					SendCommand(CmdReadyToReceive);
					return;
				case CmdChangeDirection:
					// A change of direction after a finished incoming file queues its receipt,
					// when acceptFile allows, and clears fileReceived so it is answered once.
					if (fileReceived)
					{
						if (acceptFile)
						{
							receipt.dp(incomingFileHeader);
							az(ActionSendReceipt);
						}
						fileReceived = false;
					}
					return;
				case CmdReadyToReceive:
					// After the partner confirms a receipt, the speaker hands the turn back when
					// requireReceipt is set; readyToReceive ends the wait in the receipt-sending
					// L.
					if (isSpeaker && requireReceipt)
					{
						SendCommand(CmdChangeDirection);
					}
					readyToReceive = true;
					return;
				case CmdEndSession:
					receiving = false;
					ClostorleLixion();
					ReadEndSession();
					return;
				case CmdEndFile:
					ReadEndFile();
					SendCommand(CmdEndFileAccepted);
					return;
				case CmdData:
					ReadData();
					return;
				case CmdAuthResponse:
					// The twenty bytes at offset 5 must equal the challenge sent earlier; a match
					// is answered with CmdSecurityChange, a mismatch throws RBi 671.
					if (!RBV.w(RHz.D(packet, 5, 20), challenge))
					{
						throw new RBi(671, "Authentication failed: Incorrect response data, possible incorrect session authentication certificate.");
					}
					SendCommand(CmdSecurityChange);
					return;
			}
		}
		/// <summary>
		/// Called for every change of direction sent or received. States 7 and 9, and state 6 when
		/// the file was refused, go back to 2; if this side is then ready to send, XL notifies
		/// owner.
		/// </summary>
		private void ToggleSpeaker()
		{
			isSpeaker = !isSpeaker;
			if (protocolState == 7)
			{
				protocolState = 2;
			}
			if ((protocolState == 6 && !acceptFile) || protocolState == 9)
			{
				protocolState = 2;
			}
			if (Y())
			{
				XL();
			}
		}
		/// <summary>
		/// These gates all require version 3, so below it compression and every kind of file
		/// security are off whatever the settings say.
		/// </summary>
		private bool UseCompression()
		{
			return compress && !(version < 3);
		}
		private bool UseSecureAuthentication()
		{
			return AU() && !(version < 3);
		}
		private bool UseSignedReceipt()
		{
			return signedReceipt && !(version < 3);
		}
		/// <summary>
		/// Security level 3 satisfies both UseSigning and UseEncryption.
		/// </summary>
		private bool UseSigning()
		{
			// Sign, or sign and encrypt
			return (fileSecurityLevel == 2 || fileSecurityLevel == 3) && !(version < 3);
		}
		private bool UseEncryption()
		{
			// Encrypt, or sign and encrypt
			return (fileSecurityLevel == 1 || fileSecurityLevel == 3) && !(version < 3);
		}
		private bool UseFileSecurity()
		{
			return fileSecurityLevel != 0 && !(version < 3);
		}
		/// <summary>
		/// Relayed means owner.a() is true and the local session value from AJ() differs from the
		/// file destination; relayed files skip local checksums, signing, encryption and receipt
		/// checks.
		/// </summary>
		private bool IsRelayed()
		{
			return owner != null && owner.a() && !AJ().Equals(AL());
		}
		private bool ProgressPerPacket()
		{
			return owner != null && owner.JB();
		}
		/// <summary>
		/// Size in whole kilobytes by integer division, with 0 reported after FG if the size cannot
		/// be read: 1500 bytes give 1, and BuildStartFile then sends 2.
		/// </summary>
		private int GetFileSizeKB()
		{
			int fileSizeKB;
			if (uploadStream != null)
			{
				try
				{
					fileSizeKB = (int)(uploadStream.tS() / 1024);
				}
				catch (System.Exception ex)
				{
					FG(688, "Failed to get the size of upload stream.(" + RBi.U(ex) + ")");
					fileSizeKB = 0;
				}
			}
			else
			{
				try
				{
					fileSizeKB = (int)(new RBz(sendFilePath).t / 1024L);
				}
				catch (System.Exception ex)
				{
					FG(688, "Failed to get the size of sending file.(" + RBi.U(ex) + ")");
					fileSizeKB = 0;
				}
			}
			return fileSizeKB;
		}

		// Build Start File packet
		private void BuildStartFile()
		{
			// The header is rebuilt from the current settings for each file; version 3 adds size,
			// security, hash, compression, signed-receipt and description fields after the early
			// return for other versions.
			outgoingFileHeader.T();
			outgoingFileHeader.U(virtualFileName);
			outgoingFileHeader.e(fileDateTime, version);
			outgoingFileHeader.s(fileDestination);
			outgoingFileHeader.q(fileOriginator);
			// Processed content is sent with format 0 and with the record size ize.T returns for
			// processed content.
			outgoingFileHeader.mT(UseFileSecurity() || UseCompression() ? 0 : fileFormat);
			outgoingFileHeader.mp(ize.T(fileFormat, UseCompression() || UseFileSecurity(), maxRecordSize));
			if (sendingFileDateTime.Length > 0)
			{
				outgoingFileHeader.f(sendingFileDateTime, version);
			}
			// Versions other than 3 send only the size in kilobytes plus one and the restart
			// position.
			if (version != 3)
			{
				outgoingFileHeader.mv(GetFileSizeKB() + 1);
				outgoingFileHeader.mq(restartPosition);
				return;
			}
			outgoingFileHeader.mv(GetFileSizeKB() + 1);
			outgoingFileHeader.ms(GetFileSizeKB() + 1);
			outgoingFileHeader.mq(restartPosition);
			outgoingFileHeader.mY(fileSecurityLevel);
			if (UseFileSecurity() || UseSignedReceipt())
			{
				// The hash code combines cipherSuite and receiptHashAlgorithm: suite 0 gives 1, 3
				// or 5 and suite 1 gives 2, 4 or 6 for algorithms 0, 1 or 2, so suite 1 with
				// SHA256 writes 4; other suites write nothing here.
				switch (cipherSuite)
				{
					case 0:
						if (receiptHashAlgorithm == 0)
						{
							outgoingFileHeader.mh(1);
						}
						else if (receiptHashAlgorithm == 1)
						{
							outgoingFileHeader.mh(3);
						}
						else if (receiptHashAlgorithm == 2)
						{
							outgoingFileHeader.mh(5);
						}
						else
						{
							throw new RBi(682, "Invalid receipt hash algorithm.");
						}
						break;
					case 1:
						if (receiptHashAlgorithm == 0)
						{
							outgoingFileHeader.mh(2);
						}
						else if (receiptHashAlgorithm == 1)
						{
							outgoingFileHeader.mh(4);
						}
						else if (receiptHashAlgorithm == 2)
						{
							outgoingFileHeader.mh(6);
						}
						else
						{
							throw new RBi(682, "Invalid receipt hash algorithm.");
						}
						break;
				}
			}
			else
			{
				outgoingFileHeader.mh(0);
			}
			outgoingFileHeader.TU(UseCompression() ? 1 : 0);
			// The second flag is 1 whenever the content is processed by security or compression.
			if (!UseFileSecurity() && !UseCompression())
			{
				outgoingFileHeader.Tm(0);
			}
			else
			{
				outgoingFileHeader.Tm(1);
			}
			outgoingFileHeader.mU(UseSignedReceipt() ? "Y" : "N");
			outgoingFileHeader.h(fileDescription);
		}

		/// <summary>
		/// The packet goes to Gr before TrackPacket, so state changes and logging happen only after
		/// the send call returns.
		/// </summary>
		private void SendPacket(izm data)
		{
			data.D();
			Gr(data.s(), 1);
			TrackPacket(1, data.s());
		}
		/// <summary>
		/// Relayed files pass through unchanged; others go through ProcessOutgoingFile with no
		/// display name and no encoding.
		/// </summary>
		private RCD PrepareOutgoingStream(RCD sourceFile)
		{
			if (IsRelayed())
			{
				return sourceFile;
			}
			return ProcessOutgoingFile(sourceFile, "", false);
		}
		/// <summary>
		/// Applies signing, then compression, then encryption, each writing filePath with its own
		/// suffix; every stage calls tG() on both streams, calls RBz.q() on the previous
		/// intermediate, and reopens its output as the next input. Since processed starts empty,
		/// the original input is never passed to RBz.q().
		/// </summary>
		private RCD ProcessOutgoingFile(RCD sourceFile, string actualFileName, bool encodeFileWithUUE)
		{
			string filePath = "";
			string processed = "";
			// filePath is only built when processing is in use, and every stage below requires it,
			// since signing and encryption imply file security.
			if (UseFileSecurity() || UseCompression())
			{
				filePath = ize.J(tempPath, actualFileName, ((RHH)this).r);
			}
			if (UseSigning())
			{
				if (s(3) == null)
				{
					throw new RBi(686, "No certificate was specified.");
				}
				RCB destFile = new RCB(filePath + ".signed");
				ROG tempVar = new ROG(new izN(this), new object());
				tempVar.Gp(HashAlgorithmName(fileHashAlgorithm));
				tempVar.eh(false);
				tempVar.M("IncludeHeaders=false");
				tempVar.M("IncludeInternalHeaders=false");
				tempVar.p(false);
				tempVar.M(s(3));
				tempVar.e(sourceFile);
				tempVar.v(destFile);
				tempVar.g();
				sourceFile.tG();
				destFile.tG();
				if (processed.Length > 0)
				{
					new RBz(processed).q();
				}
				processed = filePath + ".signed";
				sourceFile = new RCH(processed);
			}
			if (UseCompression())
			{
				RCD destFile = new RCB(filePath + ".compressed");
				sourceFile = new RPm(sourceFile, "", null);
				int temp = 0;
				byte[] buffer = new byte[65536];
				while ((temp = sourceFile.EF(buffer, 0, buffer.Length)) > 0)
				{
					destFile.EN(buffer, 0, temp);
				}
				sourceFile.tG();
				destFile.tG();
				if (processed.Length > 0)
				{
					new RBz(processed).q();
				}
				processed = filePath + ".compressed";
				sourceFile = new RCH(processed);
			}
			if (UseEncryption())
			{
				if (partnerEncryptionCert == null && partnerEncryptionCert2 == null)
				{
					throw new RBi(685, "No certificate was specified.");
				}
				RCB destFile = new RCB(filePath + ".encrypted");
				ROG tempVar2 = new ROG(new izN(this), new object());
				tempVar2.eh(false);
				tempVar2.M("IncludeHeaders=false");
				tempVar2.M("IncludeInternalHeaders=false");
				tempVar2.e(sourceFile);
				tempVar2.v(destFile);
				if (partnerEncryptionCert != null)
				{
					tempVar2.bx().Add((object)partnerEncryptionCert);
				}
				if (partnerEncryptionCert2 != null)
				{
					tempVar2.bx().Add((object)partnerEncryptionCert2);
				}
				switch (cipherSuite)
				{
					case 0:
						tempVar2.f("3DES");
						break;
					case 1:
						tempVar2.f("AESCBC256");
						break;
				}
				tempVar2.I();
				sourceFile.tG();
				destFile.tG();
				if (processed.Length > 0)
				{
					new RBz(processed).q();
				}
				processed = filePath + ".encrypted";
				sourceFile = new RCH(processed);
			}
			// When encoding, the last intermediate is passed to RBR.o with actualFileName plus
			// .processed in the same directory, its name is kept in encodedFileName, and null is
			// returned instead of a stream.
			if (encodeFileWithUUE)
			{
				sourceFile.tG();
				RBz tempFile = new RBz(processed);
				RBR.o(processed, System.IO.Path.Combine(tempFile.g(), actualFileName + ".processed"));
				encodedFileName = tempFile.bg();
				sourceFile = null;
			}
			else
			{
				processedFile = processed;
			}
			return sourceFile;
		}
		// Build data packets and send
		private void SendFileData()
		{
			// Sends the accepted file: picks a source stream, processes it, splits it into data
			// packets sized by the session, reports progress, and ends with the end-of-file
			// callback and CmdEndFile.
			bytesSent = 0;
			string tempAttibute2 = Gf();
			a(1, new string[]{sendFilePath}, virtualFileName, tempAttibute2, outgoingFileHeader.n(), outgoingFileHeader.s());
			RCD sendFileStream = uploadStream;
			try
			{
				// An upload stream wins over upload data, which wins over opening sendFilePath.
				if (sendFileStream == null && uploadData != null)
				{
					sendFileStream = new RCj(uploadData);
				}
				else if (sendFileStream == null && uploadData == null)
				{
					sendFileStream = new RCH(sendFilePath);
				}
				// Js here, TE for each chunk and Jn in finally bracket the data so every chunk
				// sent passes through the header's checksum calls.
				if (UseSignedReceipt() && !IsRelayed())
				{ // Checksum
					outgoingFileHeader.Js();
				}
				// Encoding will process to a separate file.
				processedFile = "";
				// If we are using compression or signing or encryption we need to create an extra file with the proper content.
				sendFileStream = PrepareOutgoingStream(sendFileStream);
				string tempAttribute3 = processedFile.Length > 0 ? processedFile : sendFilePath;
				int recordId = 1;
				int tempSize = 0;
				bytesSent = recordCount = 0;
				// A record size of 0 uses a 4096-byte buffer; records are then marked last only at
				// the real end of data.
				int recordSize = ize.T(fileFormat, UseCompression() || UseFileSecurity(), maxRecordSize);
				byte[] tempBuffer = recordSize > 0 ? new byte[recordSize] : new byte[4096];
				sendFileStream = new iGC(sendFileStream);
				izm dataPacket = new izm(true);
				dataPacket.f("D");
				// The loop continues while kP returns zero or more, so tempSize is the count of
				// bytes taken as filled in tempBuffer.
				while ((tempSize = sendFileStream.kP(tempBuffer)) >= 0)
				{
					int localOffset = 0;
					int maxPacketSize = localSession.h();
					bytesSent += tempSize;
					while (localOffset < tempSize)
					{
						if (!transferActive)
						{
							// The transfer was interrupted.
							SendCommand(CmdEndFile);
							return;
						}
						// We are sending in small chunks.
						int localLength = System.Math.Min(63, tempSize - localOffset);
						// Each chunk is capped at 63 bytes, the most the six length bits of its
						// header byte hold, and at the room left under maxPacketSize after one
						// header byte: 100 buffered bytes go out as 63 and 37.
						localLength = System.Math.Min(localLength, maxPacketSize - (dataPacket.p() + 1));
						// With fixed records, the chunk that ends the buffer closes a record and
						// recordCount grows by one.
						bool lastInLogical = (recordSize != 0) && (!((localOffset + localLength) < tempSize));
						if (lastInLogical)
						{
							recordCount += 1;
						}
						if (recordSize == 0)
						{
							// Without fixed records only the last chunk of the last read is
							// marked, when iGC.v() is false.
							lastInLogical = (localOffset + localLength) >= tempSize && ((iGC)sendFileStream).v() == false;
						}
						// RecordHeader builds the one-byte record header placed before the chunk.
						dataPacket.n(RecordHeader(lastInLogical, false, localLength));
						if (UseSignedReceipt() && !IsRelayed())
						{
							outgoingFileHeader.TE(RHz.D(tempBuffer, localOffset, localLength));
						}
						// Append the actual data.
						dataPacket.Y(tempBuffer, localOffset, localLength);
						// Advance offset for next turn.
						localOffset += localLength;
						// Flush the packet to server if the buffer is now full.
						if (dataPacket.p() >= maxPacketSize)
						{
							// A full packet is sent under the lock, and progress reports the bytes
							// already packed: bytesSent minus what remains in the buffer.
							lock (((RHH)this).r)
							{
								SendPacket(dataPacket);
							}
							int bytesNotSent = tempSize - localOffset;
							B(1, tempAttribute3, virtualFileName, tempAttibute2, outgoingFileHeader.n(), outgoingFileHeader.s(), bytesSent - bytesNotSent, RHH.kzw);
							// recordId cycles from 1 to Av(): with a credit count of 3 it runs 1,
							// 2, 3, 1.
							if (recordId == Av())
							{
								recordId = 1;
							}
							else
							{
								recordId += 1;
							}
							dataPacket = new izm(true);
							dataPacket.f("D");
						}
					}
				}
				// The trailing packet is sent only if it holds more than the command letter.
				if (dataPacket.p() > 1)
				{ // Make sure there is payload in it.
					SendPacket(dataPacket);
					B(1, tempAttribute3, virtualFileName, tempAttibute2, outgoingFileHeader.n(), outgoingFileHeader.s(), bytesSent, RHH.kzw);
					if (recordId == Av())
					{
						recordId = 1;
					}
					else
					{
						recordId += 1;
					}
				}
			}
			catch (System.Exception ex)
			{
				throw new RBi(679, "Error sending files specified: " + RBi.U(ex));
			}
			finally
			{
				// The stream and the processed intermediate are cleaned up only when owner.Wb() is
				// true; I/O errors during that cleanup are ignored.
				if (sendFileStream != null && owner.Wb())
				{
					try
					{
						sendFileStream.tG();
						if (base.T(processedFile) > 0)
						{
							new RBz(processedFile).q();
						}
					}
					catch (System.IO.IOException)
					{
					}
					sendFileStream = null;
				}
				if (UseSignedReceipt() && !IsRelayed())
				{ // Checksum
					outgoingFileHeader.Jn();
				}
			}
			// Tell side we are done sending file.
			s(1, sendFilePath, virtualFileName, tempAttibute2, outgoingFileHeader.n(), outgoingFileHeader.s(), 0, "", bytesSent, outgoingFileHeader.JT(), new bool[]{true});
			// The end-of-file callback runs only after a complete send; an interrupted send
			// returns earlier with CmdEndFile and without it.
			SendCommand(CmdEndFile);
		}
		/// <summary>
		/// Bit 128 marks the end of a record, bit 64 compression, and the low six bits the length:
		/// last true, compressed false and length 40 give 168.
		/// </summary>
		private byte RecordHeader(bool lastInRecord, bool compressed, int length)
		{
			return (byte)((lastInRecord ? 128 : 0) + (compressed ? 64 : 0) + (length & 63));
		}
		/// <summary>
		/// Writes the code and message into endSession, sends it, and calls endSession.c()
		/// afterwards.
		/// </summary>
		private void SendEndSession(int Code, string Message)
		{
			izm tempDirectSend = new izm(true);
			endSession.M(Code);
			endSession.D(Message);
			endSession.p(tempDirectSend, version);
			SendPacket(tempDirectSend);
			endSession.c();
		}
		/// <summary>
		/// Builds and sends one command packet; any failure while building or sending becomes RBi
		/// 678, while the version check below throws its own RBi 688 first.
		/// </summary>
		private void SendCommand(int command)
		{
			if (command == CmdNegativeResponse && version < 2)
			{
				throw new RBi(688, "NERPs are unsupported in protocol version 1.2 and 1.3.");
			}
			izm buffer = new izm(true);
			try
			{
				switch (command)
				{
					case CmdReadyMessage:
						buffer.f("IODETTE FTP READY ");
						buffer.L(RHH.lad);
						buffer.D();
						break;
					case CmdStartSession:
						localSession.z(buffer);
						break;
					case CmdStartFile:
						outgoingFileHeader.I(buffer, version);
						break;
					case CmdChangeDirection:
						buffer.f("R");
						break;
					case CmdCredit:
						buffer.f("C");
						buffer.a("", 2, "Reserved");
						break;
					case CmdStartFileAccepted:
						buffer.f("2");
						// Version 3 uses a 17-character field where older versions use 9.
						if (version == 3)
						{
							buffer.I(0L, 17, "");
						}
						else
						{
							buffer.I(0L, 9, "");
						}
						break;
					case CmdStartFileRejected:
						buffer.f("3");
						buffer.f(rejectCode);
						buffer.f(retryLater ? "Y" : "N");
						if (version == 3)
						{
							buffer.I((long)rejectReason.Length, 3, "Answer Reason Length");
							buffer.f(rejectReason);
						}
						break;
					case CmdEndFileRejected:
						buffer.f("5");
						buffer.I(99L, 2, "");
						break;
					case CmdEndFileAccepted:
						buffer.f("4");
						buffer.f(acceptFile ? "Y" : "N");
						// Refusing the file returns the protocol to state 2 so the next exchange
						// can start.
						if (!acceptFile)
						{
							protocolState = 2;
						}
						break;
					case CmdEndFile:
						// The record count and byte total are 17 characters wide at version 3 and
						// 9 and 12 wide below it.
						if (version == 3)
						{
							buffer.f("T");
							buffer.I((long)recordCount, 17, "");
							buffer.I(bytesSent, 17, "Total Sent");
						}
						else
						{
							buffer.f("T");
							buffer.I((long)recordCount, 9, "");
							buffer.I(bytesSent, 12, "Total Sent");
						}
						break;
					case CmdReadyToReceive:
						buffer.f("P");
						break;
					case CmdEndSession:
						endSession.p(buffer, version);
						endSession.c();
						break;
					case CmdEndToEndResponse:
						// With signed receipts the receipt slot certificate from s(4) is handed to
						// the receipt writer.
						iTs tempGetCredentials = UseSignedReceipt() ? s(4) : null;
						receipt.q(buffer, version, tempGetCredentials, ((RHH)this).r, IsRelayed());
						break;
					case CmdNegativeResponse:
						iTs tempGetCredentials2 = UseSignedReceipt() ? s(4) : null;
						receipt.D(buffer, version, tempGetCredentials2, ((RHH)this).r, IsRelayed());
						break;
					case CmdSecurityChange:
						buffer.f("J");
						break;
				}
				SendPacket(buffer);
			}
			catch (System.Exception ex)
			{
				throw new RBi(678, "Error building packet to send: " + RBi.U(ex));
			}
		}
		/// <summary>
		/// sG() runs first only when AM() reports secure mode; base.WP() always runs.
		/// </summary>
		private void ClostorleLixion()
		{
			if (AM())
			{
				sG();
			}
			base.WP();
		}
		/// <summary>
		/// Adopts the partner's version, identity and password, copies two settings into the local
		/// session, and takes the partner's credit count, which must not exceed 999.
		/// </summary>
		private void ReadStartSession()
		{
			remoteSession.L(packet, 4);
			aP(remoteSession.EE());
			remoteSsidCode = remoteSession.c();
			remotePassword = remoteSession.M();
			localSession.q(remoteSession.h());
			localSession.f(remoteSession.J());
			if (remoteSession.Eu() > 999)
			{
				throw new RBi(671, "OFTP protocol error.");
			}
			am(remoteSession.Eu());
			if (version == 3)
			{
				// Secure authentication is taken from the partner only at version 3.
				aH(remoteSession.EV());
			}
		}
		/// <summary>
		/// Reads the challenge length from the two bytes at offsets 5 and 6 and the challenge from
		/// offset 7, runs it through ROG with the slot 1 and slot 10 certificates, and answers with
		/// S followed by the result.
		/// </summary>
		private void AnswerChallenge()
		{
			int ChallengeLength = izm.M(packet[5], packet[6]);
			byte[] tempChallenge = RHz.D(packet, 7, ChallengeLength);
			ROG tempEncompassCMS = new ROG(new izN(this), new object());
			try
			{
				tempEncompassCMS.ei(tempChallenge);
				tempEncompassCMS.M(s(1));
				tempEncompassCMS.n(s(10));
				tempEncompassCMS.M("parseInternalHeaders=false");
				tempEncompassCMS.Y();
			}
			catch (System.Exception ex)
			{
				// On failure the session is ended with reason 12, FG is given 671, and no response
				// is sent.
				string errorMessage = "Authentication failed: " + RBi.U(ex);
				SendEndSession(12, errorMessage);
				FG(671, errorMessage);
				return;
			}
			izm response = new izm(true);
			response.f("S");
			response.L(tempEncompassCMS.gE());
			SendPacket(response);
		}
		private void ReadStartFile()
		{
			// We got a start file.
			receivingFile = true;
			// Parses the incoming start file, adopts its format, record size and version 3
			// options, lets the callback accept or rename it, and answers with acceptance or
			// rejection.
			fileReceived = false;
			incomingFileHeader.c(packet, 4, version);
			fileOriginator = incomingFileHeader.s();
			fileDestination = incomingFileHeader.n();
			fileFormat = incomingFileHeader.JJ();
			// Formats 2 and 3 count records on receipt, so the count restarts here.
			if (fileFormat == 2 || fileFormat == 3)
			{
				recordCount = 0;
			}
			maxRecordSize = incomingFileHeader.Jd();
			if (version == 3)
			{
				restartPosition = incomingFileHeader.Jx();
				fileSecurityLevel = incomingFileHeader.JO();
				compress = incomingFileHeader.JL() == 1;
				signedReceipt = RHz.It(incomingFileHeader.h(), "Y"); // Signing request
				fileDescription = incomingFileHeader.w();
			}
			else
			{
				restartPosition = incomingFileHeader.Jx();
			}
			// Check filename and overwrite properties.
			localFile[0] = downloadDirectory.Length > 0 ? DownloadPath(incomingFileHeader.Tl(subscriberId)) : "";
			// The local path is the download directory joined with the header's file name, checked
			// by DownloadPath; the callback can then refuse, rename, change overwrite, and give a
			// reason code and text.
			bool[] ok = new bool[]{true};
			bool[] toverwrite = new bool[]{overwrite};
			int[] reason = new int[1];
			string[] rejectreason = new string[]{""};
			s(incomingFileHeader.J(), incomingFileHeader.TT(owner.s()), incomingFileHeader.n(), incomingFileHeader.s(), ok, localFile, toverwrite, reason, rejectreason);
			// Js starts the checksum even if the file is refused below.
			if (UseSignedReceipt() && !IsRelayed())
			{ // Checksum
				incomingFileHeader.Js();
			}
			overwrite = toverwrite[0];
			rejectCode = "";
			// A refusal takes its code from ize.J and, when no text was given, text from ize.K;
			// with a download stream the local path is cleared; an existing file without overwrite
			// is refused with code 13.
			if (!ok[0])
			{
				rejectCode = ize.J(reason[0]);
				rejectReason = rejectreason[0];
				if (rejectReason == null || rejectReason.Length == 0)
				{
					rejectReason = ize.K(rejectCode);
				}
			}
			else if (downloadStream != null)
			{
				localFile[0] = "";
			}
			else if (!toverwrite[0] && new RBz(localFile[0]).w())
			{
				rejectCode = "13";
				rejectReason = "File exists and overwrite is set to false.";
			}
			if (rejectCode.Length > 0)
			{
				SendCommand(CmdStartFileRejected);
				return;
			}
			// Accepted files are announced through the start callback, and credits start counting
			// from zero.
			a(0, localFile, incomingFileHeader.J(), incomingFileHeader.TT(owner.s()), incomingFileHeader.n(), incomingFileHeader.s());
			creditCounter = 0;
			SendCommand(CmdStartFileAccepted);
		}
		/// <summary>
		/// The acceptance body is read but not used.
		/// </summary>
		private void ReadStartFileAccepted()
		{
			RHz.NL(packet, 5, packet.Length - 5);
		}
		/// <summary>
		/// Every path throws RBi 671: at version 3 with reason text, the message is the two-digit
		/// reason, a colon and that text; otherwise ize.q text, with a fixed message for reason 13.
		/// </summary>
		private void ReadStartFileRejected()
		{
			int reason = int.Parse(RHz.NL(packet, 5, 2));
			if (RHz.It(RHz.NL(packet, 7, 1), "y"))
			{
				retryAllowed = true;
			}
			string msg;
			if (version == 3)
			{
				int len = int.Parse(RHz.NL(packet, 8, 3));
				if (len > 0)
				{
					string reasonText = RHz.NL(packet, 11, len);
					throw new RBi(671, reason + ": " + reasonText);
				}
			}
			msg = ize.q(reason);
			if (reason == 13)
			{
				msg = "File exists and overwrite is set to false.";
			}
			// Just abort since we got a fatal error
			throw new RBi(671, msg);
		}
		/// <summary>
		/// Y at offset 5, or an owner.JJ() value of true, hands over the turn; otherwise the
		/// protocol returns to state 2.
		/// </summary>
		private void ReadEndFileAccepted()
		{
			string code5 = RHz.NL(packet, 5, 1);
			bool asyncReceive = owner != null && owner.JJ();
			if (code5.Equals("Y") | asyncReceive)
			{
				SendCommand(CmdChangeDirection);
				return;
			}
			protocolState = 2;
		}
		/// <summary>
		/// Parses the receipt, updates destination and originator from it, and reports it; the
		/// callback can supply the expected hash in chash.
		/// </summary>
		private void ReadEndToEndResponse()
		{
			incomingReceipt.Y(packet, 4, version);
			ab(incomingReceipt.J());
			@as(incomingReceipt.L());
			string[] chash = new string[]{incomingReceipt.h()};
			a(incomingReceipt.p(), incomingReceipt.f(owner.s()), incomingReceipt.J(), incomingReceipt.L(), incomingReceipt.n(), incomingReceipt.B(), incomingReceipt.c(), chash, incomingReceipt.R(), 0);
			// Compare computed hash to the hash in the packet.
			byte[] currentHash = RHz.v(chash[0]);
			byte[] recHash = incomingReceipt.K();
			// An empty expected hash or a relayed file skips checking; a mismatch goes to FG with
			// 682 and a failed check of the receipt data against partnerReceiptCert goes to FG
			// with 683.
			if (currentHash.Length != 0 && !IsRelayed())
			{
				if (!RBV.w(currentHash, incomingReceipt.w()))
				{
					FG(682, "Invalid hash.");
				}
				try
				{
					ROG tempCMS = new ROG(new izN(this), new object());
					tempCMS.eh(false);
					tempCMS.ei(recHash);
					tempCMS.J(partnerReceiptCert);
					tempCMS.M("parseInternalHeaders=false");
					tempCMS.w();
				}
				catch (System.Exception ex)
				{
					FG(683, RBi.U(ex));
				}
			}
		}
		/// <summary>
		/// Handled like a positive receipt, then, for files not relayed, the reason text from ize.a
		/// is passed to FG with 671.
		/// </summary>
		private void ReadNegativeResponse()
		{
			incomingReceipt.h(packet, 4, version);
			ab(incomingReceipt.J());
			@as(incomingReceipt.L());
			string[] chash = new string[]{incomingReceipt.h()};
			a(incomingReceipt.p(), incomingReceipt.f(owner.s()), incomingReceipt.J(), incomingReceipt.L(), incomingReceipt.n(), incomingReceipt.B(), incomingReceipt.c(), chash, incomingReceipt.R(), 0);
			// Compare computed hash to the hash in the packet.
			byte[] currentHash = RHz.v(chash[0]);
			byte[] recHash = incomingReceipt.K();
			if (currentHash.Length != 0 && !IsRelayed())
			{
				if (!RBV.w(currentHash, incomingReceipt.w()))
				{
					FG(682, "Invalid hash.");
				}
				try
				{
					ROG tempCMS = new ROG(new izN(this), new object());
					tempCMS.eh(false);
					tempCMS.ei(recHash);
					tempCMS.J(partnerReceiptCert);
					tempCMS.M("parseInternalHeaders=false");
					tempCMS.w();
				}
				catch (System.Exception ex)
				{
					FG(683, RBi.U(ex));
				}
			}
			if (!IsRelayed())
			{ // "nerp" packet
				string tempMsg = ize.a(incomingReceipt.B());
				FG(671, tempMsg);
			}
		}
		/// <summary>
		/// The two-digit reason at offset 5 selects a message; reasons outside the table give an
		/// empty message and no FG call, and receiving is cleared in every case.
		/// </summary>
		private void ReadEndSession()
		{
			int reason = int.Parse(RHz.NL(packet, 5, 2));

			string tmpMsg = "";

			switch (reason)
			{
				case 1:
					tmpMsg += "Command not recognized.";
					break;
				case 2:
					tmpMsg += "Protocol violation.";
					break;
				case 3:
					tmpMsg += "Invalid client SSID code.";
					break;
				case 4:
					tmpMsg += "Invalid client password.";
					break;
				case 5:
					tmpMsg += "Local site emergency close down.";
					break;
				case 6:
					tmpMsg += "Command contained invalid data.";
					break;
				case 7:
					tmpMsg += "Exchange Buffer size error.";
					break;
				case 8:
					tmpMsg += "Resources not available.";
					break;
				case 9:
					tmpMsg += "Timeout.";
					break;
				case 10:
					tmpMsg += "Mode or capabilities incompatible.";
					break;
				case 11:
					tmpMsg += "Invalid challenge response.";
					break;
				case 12:
					tmpMsg += "Secure authentication requirements incompatible";
					break;
				case 99:
					tmpMsg += "Unspecified OFTP protocol error.";
					break;
			}
			// At version 3 a three-digit length at offset 7 gives partner text starting at offset
			// 10, appended in parentheses.
			if (version == 3 && packet.Length > 10)
			{
				int reasonTextLength = int.Parse(RHz.NL(packet, 7, 3));
				string reasonText = RHz.NL(packet, 10, reasonTextLength);
				if (reasonText.Length > 0)
				{
					tmpMsg = tmpMsg + " (" + reasonText + ")";
				}
			}

			// Reason 3 maps to 675, reason 4 to 677, reason 9 to 201, and the other listed reasons
			// to 671.
			switch (reason)
			{ // Error code
				case 1: // Command not recognized.
					FG(671, tmpMsg);
					break;
				case 2: // Protocol violation.
					FG(671, tmpMsg);
					break;
				case 3: // Invalid client SSID code.
					FG(675, tmpMsg);
					break;
				case 4: // Invalid client password.
					FG(677, tmpMsg);
					break;
				case 5: // Local site emergency close down.
					FG(671, tmpMsg);
					break;
				case 6: // Command contained invalid data.
					FG(671, tmpMsg);
					break;
				case 7: // Exchange Buffer size error.
					FG(671, tmpMsg);
					break;
				case 8: // Resources not available.
					FG(671, tmpMsg);
					break;
				case 9: // Timeout.
					FG(201, tmpMsg);
					break;
				case 10: // Mode or capabilities incompatible.
					FG(671, tmpMsg);
					break;
				case 11:
					FG(671, tmpMsg);
					break;
				case 12:
					FG(671, tmpMsg);
					break;
				case 99: // Unspecified OFTP protocol error.
					FG(671, tmpMsg);
					break;
			}
			receiving = false;
		}
		/// <summary>
		/// The message starts with the reason in brackets, for example [EFNA:5], followed by ize.w
		/// text and, at version 3, any partner text.
		/// </summary>
		private void ReadEndFileRejected()
		{
			int reason = int.Parse(RHz.NL(packet, 5, 2));

			string tmpMsg = "[EFNA:" + reason + "] ";
			tmpMsg += ize.w(reason);

			if (version == 3 && packet.Length > 10)
			{
				int reasonTextLength = int.Parse(RHz.NL(packet, 7, 3));
				string reasonText = RHz.NL(packet, 10, reasonTextLength);
				if (reasonText.Length > 0)
				{
					tmpMsg = tmpMsg + " (" + reasonText + ")";
				}
			}

			FG(671, tmpMsg);
			receiving = false;
		}

		// Utils

		private string DownloadPath(string name)
		{
			// Joins the name to the download directory and throws RBi 679 unless the full path
			// lies inside it: with directory /data, the name ../etc/x resolves to /etc/x, which
			// does not start with /data/, so it is refused.
			string path = System.IO.Path.Combine(downloadDirectory, name);
			string root = System.IO.Path.GetFullPath(downloadDirectory);
			// A trailing separator is added so /data does not match a sibling such as /database.
			if (root.Length > 0 && root[root.Length - 1] != System.IO.Path.DirectorySeparatorChar && root[root.Length - 1] != System.IO.Path.AltDirectorySeparatorChar)
			{
				root += System.IO.Path.DirectorySeparatorChar;
			}
			string full = System.IO.Path.GetFullPath(path);
			StringComparison comparison = unixPathSeparator ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			// The second test allows a name that resolves to the directory itself.
			if (!full.StartsWith(root, comparison) && !(full + System.IO.Path.DirectorySeparatorChar).Equals(root, comparison))
			{
				throw new RBi(679, "Invalid virtual file name: " + name);
			}
			return path;
		}

		/// <summary>
		/// Low six bits of the header byte: 168 gives 40, and IsEndOfRecord is true for 168 because
		/// bit 128 is set.
		/// </summary>
		private static int RecordLength(byte[] temp)
		{
			return (byte)((temp[0] & 0xFF) & 0x3F); // Mask off the first two bits.
		}
		private static bool IsEndOfRecord(byte[] temp)
		{
			return ((temp[0] & 0xFF) & 0x80) == 0x80;
		}
		private static bool IsCompressed(byte[] temp)
		{
			return ((temp[0] & 0xFF) & 0x40) == 0x40;
		}
		/// <summary>
		/// A data packet holds repeated records from offset 5, each a header byte with its length
		/// in the low six bits followed by that many bytes.
		/// </summary>
		private void ReadData()
		{
			if (!receivingFile)
			{
				if (!fileReceived)
				{
					ReadEndFile();
				}
				return;
			}
			// A local file that exists without overwrite is refused before anything is written,
			// unless output goes to a stream.
			if (receiveStream == null && downloadStream == null && !overwrite && localFile[0].Length > 0 && new RBz(localFile[0]).w())
			{
				// The file must not exist, or the Overwrite property needs to have been set to true.
				throw new RBi(681, "Local file exists and overwrite is set to false.");
			}
			creditCounter += 1;
			int idx = 5;
			while (idx < packet.Length)
			{ // Start of parsing logical records
				if (!receivingFile)
				{
					if (!fileReceived)
					{
						ReadEndFile();
					}
					return;
				}
				int recordLength = RecordLength(RHz.D(packet, idx, 1));
				idx += 1;
				if (UseSignedReceipt() && !IsRelayed())
				{ // Checksum
					incomingFileHeader.TE(RHz.D(packet, idx, recordLength));
				}
				WriteReceivedData(packet, idx, recordLength);
				idx = idx + recordLength;
				// Records are counted here only for formats 2 and 3 without processing, matching
				// the reset in ReadStartFile.
				if (!UseFileSecurity() && !UseCompression())
				{
					if (fileFormat == 2 || fileFormat == 3)
					{
						recordCount += 1;
					}
				}
			}
			// Progress is reported once per packet here when ProgressPerPacket is on, and once per
			// record in WriteReceivedData otherwise.
			if (ProgressPerPacket())
			{
				B(0, localFile[0], incomingFileHeader.J(), incomingFileHeader.TT(owner.s()), incomingFileHeader.n(), incomingFileHeader.s(), bytesReceived, RHH.kzw);
			}
			// Time to send a credit.
			if (creditCounter >= Av())
			{
				// A credit packet is sent after every Av() data packets: with a credit count of 5,
				// after the fifth, tenth and so on; failures become RBi 678.
				try
				{
					izm creditPacket = new izm(true);
					creditPacket.f("C");
					creditPacket.a("", 2, "Reserved");
					SendPacket(creditPacket);
					creditCounter = 0;
				}
				catch (System.Exception ex)
				{
					throw new RBi(678, "Error sending packet: " + RBi.U(ex));
				}
			}
		}
		/// <summary>
		/// Finishes an incoming file: ends the checksum, calls tG() on the output, decodes any
		/// temporary file into the local path, and asks the callback whether to accept the file.
		/// </summary>
		private void ReadEndFile()
		{
			// All file content is passed.
			if (UseSignedReceipt() && !IsRelayed())
			{ // Checksum
				incomingFileHeader.Jn();
			}
			bool[] returnValue;
			try
			{
				// A downloadStream gets tG() here only when det is true.
				if (receiveStream != null)
				{
					receiveStream.tG();
				}
				else if (downloadStream != null && det)
				{
					downloadStream.tG();
				}
				receiveStream = null;
				if (tempReceiveFile.Length > 0)
				{
					DecodeFile(localFile[0], tempReceiveFile);
				}
			}
			catch (System.Exception ex)
			{
				FG(679, "Error closing file: " + RBi.U(ex));
				throw new RBi(679, "Error closing file: " + RBi.U(ex));
			}
			acceptFile = true;
			returnValue = new bool[]{acceptFile};
			// The callback sees the receipt code, which DecodeFile may have set after a failure,
			// and returns the acceptance in returnValue.
			s(0, localFile[0], incomingFileHeader.J(), incomingFileHeader.TT(owner.s()), incomingFileHeader.n(), incomingFileHeader.s(), receipt.B(), receipt.c(), bytesReceived, incomingFileHeader.JT(), returnValue);
			acceptFile = returnValue[0];
			if (incomingFileHeader.JP() && incomingFileHeader.n().Equals(localSession.c()))
			{
				I(localFile[0], incomingFileHeader.Jr());
			}

			fileReceived = true;
			receiving = false;
			// Clean up
			RBR.s(((RHH)this).r);
		}
		/// <summary>
		/// Undoes the sender's chain in reverse: decrypt, decompress, then check the signature.
		/// Each stage writes a temporary file, calls RBz.q() on its input on success and continues
		/// from its output; a failure sets receipt code 33, 32 or 31, passes it to FG and skips the
		/// remaining stages.
		/// </summary>
		private string DecodeFile(string localFileName, string relativeFileName)
		{
			RCH localFileStream = null;
			RCB destFile = null;
			bool decodeerror = false;
			string decryptedFile = "";
			string decompressedFile = "";
			string verifiedFile = "";
			try
			{
				// Process to temp file: decrypt, decompress, check signature, then move to the correct filename.
				if (UseEncryption())
				{
					try
					{
						// Decryption uses the slot 2 and slot 10 certificates.
						decryptedFile = ize.J(tempPath, localFileName + ".decrypted", ((RHH)this).r);
						ROG tempVar = new ROG(new izN(this), new object());
						tempVar.M(s(2));
						tempVar.n(s(10));
						tempVar.M("parseInternalHeaders=false");
						tempVar.en(relativeFileName);
						tempVar.ey(decryptedFile);
						tempVar.Y();
						new RBz(relativeFileName).q();
						relativeFileName = decryptedFile;
					}
					catch (System.Exception ex)
					{
						receipt.dc(33);
						receipt.g(ize.a(33));
						FG(671, 33 + ":" + ize.a(33) + " (" + RBi.U(ex) + ")");
						decodeerror = true;
					}
					finally
					{
						// ize.D is called on the stage output whenever the chain did not move on
						// to it, which happens only after a failure.
						if (!relativeFileName.Equals(decryptedFile))
						{
							ize.D(decryptedFile);
						}
					}
				}
				// Now we can decompress
				if (!decodeerror && UseCompression())
				{
					try
					{
						decompressedFile = ize.J(tempPath, localFileName + ".decompressed", ((RHH)this).r);
						localFileStream = new RCH(relativeFileName);
						destFile = new RCB(decompressedFile);
						RPD tempZip = new RPD((ROl)null, ((RHH)this).r, destFile);
						tempZip.kE(tP());
						tempZip.w(false);
						tempZip.Jx(false);
						tempZip.JJ(false);
						tempZip.L("Content-Type: application/pkcs7-mime; smime-type=compressed-data;", localFileStream);
						localFileStream.tG();
						localFileStream = null;
						destFile.tG();
						destFile = null;
						new RBz(relativeFileName).q();
						relativeFileName = decompressedFile;
					}
					catch (System.Exception ex)
					{
						receipt.dc(32);
						receipt.g(ize.a(32));
						FG(671, 32 + ":" + ize.a(32) + " (" + RBi.U(ex) + ")");
						decodeerror = true;
					}
					finally
					{
						if (localFileStream != null)
						{
							try
							{
								localFileStream.tG();
								localFileStream = null;
							}
							catch (System.IO.IOException)
							{
							}
						}
						if (destFile != null)
						{
							try
							{
								destFile.tG();
								destFile = null;
							}
							catch (System.IO.IOException)
							{
							}
						}
						if (!relativeFileName.Equals(decompressedFile))
						{
							ize.D(decompressedFile);
						}
					}
				}
				// Check signature
				if (!decodeerror && UseSigning())
				{
					try
					{
						verifiedFile = ize.J(tempPath, localFileName + ".verified", ((RHH)this).r);
						localFileStream = new RCH(relativeFileName);
						destFile = new RCB(verifiedFile);
						ROG tempVar4 = new ROG(new izN(this), new object());
						if (partnerSigningCert2 != null)
						{
							tempVar4.L().Add((object)partnerSigningCert2);
						}
						if (partnerSigningCert != null)
						{
							tempVar4.L().Add((object)partnerSigningCert);
						}
						tempVar4.e(localFileStream);
						tempVar4.v(destFile);
						tempVar4.M("parseInternalHeaders=false");
						tempVar4.w();
						localFileStream.tG();
						localFileStream = null;
						destFile.tG();
						destFile = null;
						new RBz(relativeFileName).q();
						relativeFileName = verifiedFile;
					}
					catch (System.Exception ex)
					{
						receipt.dc(31);
						receipt.g(ize.a(31));
						FG(671, 31 + ":" + ize.a(31) + " (" + RBi.U(ex) + ")");
						decodeerror = true;
					}
					finally
					{
						if (localFileStream != null)
						{
							try
							{
								localFileStream.tG();
								localFileStream = null;
							}
							catch (System.IO.IOException)
							{
							}
						}
						if (destFile != null)
						{
							try
							{
								destFile.tG();
								destFile = null;
							}
							catch (System.IO.IOException)
							{
							}
						}
						if (!relativeFileName.Equals(verifiedFile))
						{
							ize.D(verifiedFile);
						}
					}
				}
				// On success the result replaces localFileName, passed to RBz.q() first when
				// overwrite is set; a false result from RBR.o becomes RBi 679. After a failure the
				// intermediate is passed to RBz.q() only when owner.JT() is true.
				if (UseFileSecurity() || UseCompression())
				{
					if (decodeerror)
					{
						if (owner.JT())
						{
							new RBz(relativeFileName).q();
						}
					}
					else
					{
						if (overwrite)
						{
							new RBz(localFileName).q();
						}
						if (!RBR.o(relativeFileName, localFileName))
						{
							FG(679, "Error processing file: Failed to move the result file from '" + relativeFileName + "' to '" + localFileName + "'.");
							throw new RBi(679, "Error processing file: Failed to move the result file from '" + relativeFileName + "' to '" + localFileName + "'.");
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				FG(679, "Error processing file: " + RBi.U(ex));
				throw new RBi(679, "Error processing file: " + RBi.U(ex));
			}
			return localFileName;
		}

		// Write out received data.
		private void WriteReceivedData(byte[] line, int startoffset, int lineLength)
		{
			// Opens the output on the first record and writes each record; any failure is passed
			// to FG and rethrown as RBi 679.
			try
			{
				// With a download stream, an RPD decoder applies decryption, decompression and
				// signature checking as the header requires, unless the file is relayed.
				if (receiveStream == null && downloadStream != null)
				{
					RPD decoder = new RPD((ROl)new izN(this), ((RHH)this).r, downloadStream);
					decoder.kE(tP());
					decoder.w(!IsRelayed() && UseEncryption());
					decoder.h(!IsRelayed() && UseCompression());
					decoder.Jx(!IsRelayed() && UseSigning());
					decoder.Y(s(2));
					decoder.L(s(10));
					if (partnerSigningCert2 != null)
					{
						decoder.JG(partnerSigningCert2);
					}
					if (partnerSigningCert != null)
					{
						decoder.JG(partnerSigningCert);
					}
					decoder.JJ(false);
					receiveStream = new izG(decoder, det);
				}
				// Open local file if required.
				if (receiveStream == null && localFile[0].Length > 0)
				{
					// Processed content that is not relayed goes to a temporary .tmp file that
					// ReadEndFile decodes; otherwise data is written straight to the local path.
					bytesReceived = 0;
					string saveTo = localFile[0];
					if ((UseFileSecurity() || UseCompression()) && !IsRelayed())
					{
						saveTo = ize.J(tempPath, saveTo + ".tmp", ((RHH)this).r);
						tempReceiveFile = saveTo;
					}
					else
					{
						tempReceiveFile = "";
					}
					receiveStream = new RCB(saveTo);
				}
				// Now write out.
				bytesReceived += lineLength;
				string tempFile = tempReceiveFile.Length > 0 ? tempReceiveFile : localFile[0];
				// The per-record progress call receives a copy of the record bytes.
				if (!ProgressPerPacket())
				{
					B(0, tempFile, incomingFileHeader.J(), incomingFileHeader.TT(owner.s()), incomingFileHeader.n(), incomingFileHeader.s(), bytesReceived, RHz.D(line, startoffset, lineLength));
				}
				if (receiveStream != null)
				{
					receiveStream.EN(line, startoffset, lineLength);
				}
			}
			catch (System.Exception ex)
			{
				FG(679, "Error writing data to file: " + RBi.U(ex));
				throw new RBi(679, "Error writing data to file: " + RBi.U(ex));
			}
		}
		/// <summary>
		/// Assembles packets from incoming bytes: first the four-byte header, then the body, with
		/// hp asked for the exact number of bytes still missing at each step.
		/// </summary>
		public override void GW(byte[] value, bool ok)
		{
			try
			{
				switch (readState)
				{
					case 0:
						RBH.Y(value, 0, header, headerReceived, value.Length);
						headerReceived += value.Length;
						if (headerReceived < header.Length)
						{
							hp(header.Length - headerReceived);
						}
						else
						{
							// tempLength from RHz.L(header, 1, 3) is the whole packet length
							// including the header: a value of 4 means a packet with no body,
							// while 30 gives a 30-byte packet whose first 4 bytes come from the
							// header, and hp is asked for 26.
							int tempLength = RHz.L(header, 1, 3);
							if (tempLength - headerReceived == 0)
							{
								hp(4);
								headerReceived = 0;
							}
							else
							{
								packet = new byte[tempLength];
								RBH.Y(header, 0, packet, 0, header.Length);
								hp(tempLength - headerReceived);
								packetReceived = 4;
								readState = 1;
							}
						}
						break;
					case 1:
						RBH.Y(value, 0, packet, packetReceived, value.Length);
						packetReceived += value.Length;
						if (packetReceived < packet.Length)
						{
							hp(packet.Length - packetReceived);
						}
						else
						{
							// TrackPacket runs before ProcessPacket, so state and speaker changes
							// are in place when the handler runs; framing is reset first so the
							// handler's own calls start from a clean header.
							TrackPacket(0, packet);
							hp(4);
							readState = 0;
							headerReceived = 0;
							// Process one transaction.
							ProcessPacket();
						}
						break;
				}
			}
			catch (System.Exception ex)
			{
				// Failures go to kZ, and an end session with reason 99 and the exception message
				// is attempted; an error from that attempt is ignored.
				kZ(ex is RBi ? (RBi)ex : new RBi(ex));
				string tempMess = ex.Message;
				try
				{
					SendEndSession(99, tempMess);
				}
				catch (System.Exception)
				{
				}
			}
			RBR.s(((RHH)this).r);
			base.GW(value, ok);
		}
		/// <summary>
		/// On shutdown the output gets tG() and any temporary receive file is passed to RBz.q();
		/// failures are passed to FG and rethrown as RBi 679 before base.mZ runs.
		/// </summary>
		public override void mZ(int lastPhase, string lastMessage)
		{
			try
			{
				if (receiveStream != null)
				{
					receiveStream.tG();
				}
				else if (downloadStream != null && det)
				{
					downloadStream.tG();
				}
				receiveStream = null;
				if (tempReceiveFile.Length > 0)
				{
					new RBz(tempReceiveFile).q();
				}
			}
			catch (System.Exception ex)
			{
				FG(679, "Error closing file: " + RBi.U(ex));
				throw new RBi(679, "Error closing file: " + RBi.U(ex));
			}
			base.mZ(lastPhase, lastMessage);
		}
		/// <summary>
		/// line is 0 for received packets and 1 for sent ones; CmdStartSession moves to state 2
		/// only when sent, and a negative response is passed to FG only when received.
		/// </summary>
		private void TrackPacket(int line, byte[] content)
		{
			int command = content[4];
			bool received = line == 0;
			switch (command)
			{
				case CmdStartSessionReady:
					protocolState = 1;
					break;
				case CmdStartSession:
					if (!received)
					{
						protocolState = 2;
					}
					break;
				case CmdStartFile:
					protocolState = 3;
					break;
				case CmdStartFileAccepted:
					protocolState = 4;
					break;
				case CmdStartFileRejected:
					protocolState = 9;
					FG(687, "File was not accepted by the destination.");
					break;
				case CmdEndFile:
					protocolState = 5;
					break;
				case CmdEndFileAccepted:
					protocolState = 6;
					break;
				case CmdEndFileRejected:
					protocolState = 6;
					FG(687, "File was not successfully received by the destination.");
					break;
				case CmdEndSession:
					protocolState = 8;
					break;
				case CmdEndToEndResponse:
					protocolState = 7;
					break;
				case CmdNegativeResponse:
					protocolState = 7;
					if (received)
					{
						FG(687, "The file was not processed successfully by the destination.");
					}
					break;
			}
			// The izR transforms are applied to content only on the way to the L callback, after
			// the packet has already been handled or sent.
			if (owner.Wi() && command == CmdStartSession)
			{
				content = izR.NR(content);
			}
			if (owner != null && owner.Jh())
			{
				content = izR.No(content);
			}
			L(line, content, command, ize.U(command));
			// The speaker change comes last, after logging.
			if (command == CmdChangeDirection)
			{
				ToggleSpeaker();
			}
		}
		/// <summary>
		/// hp is called with 4 again so framing starts at a header, then the ready message is sent.
		/// </summary>
		public override void ti()
		{
			hp(4);
			SendCommand(CmdReadyMessage);
		}

		public void XL()
		{
			owner.Pi(base.k);
		}
		/// <summary>
		/// This and the following methods forward to owner with base.k added in front; array
		/// parameters let the callee return values, which callers read back after the call, as
		/// ReadStartFile does.
		/// </summary>
		public void L(string S, string F, int CompressedSize, int[] UncompressedSize, bool[] Cancel, int[] ErrorCancel, string[] Description)
		{
			owner.v(base.k, S, F, CompressedSize, UncompressedSize, Cancel, ErrorCancel, Description);
		}
		public void s(string Subscriber, string RestartPositionLength, string SubscriberID, string Description, bool[] Cancel, string[] LogicalName, bool[] Overwrite, int[] ErrorCancel, string[] RejectReason)
		{
			owner.K(base.k, Subscriber, RestartPositionLength, SubscriberID, Description, Cancel, LogicalName, Overwrite, ErrorCancel, RejectReason);
		}
		public void L(int line, byte[] content, int which, string Description)
		{
			owner.o(base.k, line, content, which, Description);
		}
		public void a(int mode, string[] S, string F, string UserTimeStamp, string UserMessageInt, string UserMessageExt)
		{
			owner.v(base.k, mode, S, F, UserTimeStamp, UserMessageInt, UserMessageExt);
		}
		public void B(int line, string S, string F, string UserTimeStamp, string UserMessageInt, string UserMessageExt, long ByteCount, byte[] BytesActuallySent)
		{
			owner.I(base.k, line, S, F, UserTimeStamp, UserMessageInt, UserMessageExt, ByteCount, BytesActuallySent);
		}
		public void s(int mode, string S, string F, string UserTimeStamp, string UserMessageInt, string UserMessageExt, int Hash, string ReceiptHash, long CompressedSize, string UncompressedSize, bool[] Cancel)
		{
			owner.X(base.k, mode, S, F, UserTimeStamp, UserMessageInt, UserMessageExt, Hash, ReceiptHash, CompressedSize, UncompressedSize, Cancel);
		}
		public void a(string S, string F, string Password, string Hash, string ReceiptHash, int CompressedSize, string UncompressedSize, string[] NerpHash, string ReceiptHashEncoding, int Signed)
		{
			owner.U(base.k, S, F, Password, Hash, ReceiptHash, CompressedSize, UncompressedSize, NerpHash, ReceiptHashEncoding, Signed);
		}
		public void I(string sfidWithPathAndExtension, int progress)
		{
			owner.c(base.k, sfidWithPathAndExtension, progress);
		}


		/// <summary>
		/// True when RBz.e_ equals the forward slash, which makes DownloadPath compare paths with
		/// case.
		/// </summary>
		private static bool unixPathSeparator = PathSeparator == RBz.e_;

	}
}
