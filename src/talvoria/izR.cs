/*
 * Runs the client side of an OFTP session through the base class iVf. It identifies the session,
 * can perform secure authentication, sends one virtual file at a time as credit-limited data
 * packets, and receives files and answers each with an end-to-end response. Public methods start
 * work through uM, which runs one operation under a lock on base.r. Incoming bytes arrive through
 * GW, which rebuilds each message from its four-byte header into the shared message field and
 * clears waitingForMessage so that BG can return. Operation code and HandleMessage then switch on
 * message[0], so most handlers both send a command and wait for the next reply. At OFTP 2.0,
 * outgoing files pass through EncodeFile and received files through DecodeFile, and progress is
 * reported through the event wrappers at the end of the class.
 */
using System;
using System.IO;

namespace talvoria
{
	/// <summary>
	/// All per-session and per-file state lives in instance fields, so an instance carries one
	/// session at a time and tC restores the defaults before reuse.
	/// </summary>
	internal sealed class izR : iVf
	{
		public const int gzv = 7;

		// Error codes
		public const int x = 671;
		public const int A = 672;
		public const int P = 673;
		public const int gzn = 674;
		public const int V = 675;
		public const int gzo = 676;
		public const int gzp = 677;
		public const int Q = 678;
		public const int m = 679;
		public const int d = 680;
		public const int gzq = 681;
		public const int O = 682;
		public const int H = 683;
		public const int U = 684;
		public const int gzr = 685;
		public const int gzs = 686;
		public const int gzt = 687;
		public const int E = 688;
		public const int g = 689;
		public const int t = 690;
		public const int l = 691;
		/// <summary>
		/// HandleEndSession throws this code for end-session reason 9, and RunOperation checks for
		/// it after an operation has ended.
		/// </summary>
		private const int ErrorTimeout = 201;

		// OFTP commands
		private const int CmdSfpa = 50;
		/// <summary>
		/// Each value is the command byte found in message[0] of a received body, and at index 4 of
		/// a sent packet, which LogMessage reads after the four-byte header.
		/// </summary>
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

		// Operations
		private const int OpStop = 0;
		/// <summary>
		/// These are the values passed to uM; OpStop makes RunOperation call tk and return at once
		/// instead of running anything.
		/// </summary>
		private const int OpConnect = 2;
		private const int OpSendFile = 19;
		private const int OpReceiveFiles = 20;
		private const int OpSendEndResponse = 21;

		// Checks before an operation
		private const int CheckConnect = 0;
		private const int CheckSend = 1;

		// Encryption algorithms
		public const int Al = 0;  // 3DES
		/// <summary>
		/// EncodeFile and the SECD handler map Al to "3DES" and hae to "AESCBC256". Any other
		/// value, such as Ai, sets no algorithm name, and PrepareStartFile then makes no mh call.
		/// </summary>
		public const int hae = 1;  // AES
		public const int Ai = 2;

		// Protocol level of OFTP 2.0
		public const int haf = 3;

		public const int hag = 0;
		public const int AZ = 1;
		public const int Px = 2;

		// Ports
		private const int PlainPort = 3305;
		/// <summary>
		/// uA pairs TlsPort with TlsModeImplicit and PlainPort with TlsModeNone; BE treats every
		/// mode except TlsModeNone as secure.
		/// </summary>
		private const int TlsPort = 6619;

		// TLS modes
		private const int TlsModeImplicit = 1;
		private const int TlsModeNone = 3;

		public const int PR = 0;
		public const int PQ = 1;
		public const int Pm = 2;
		public const int Pd = 3;

		// Virtual file security levels
		public const int Pc = 0;  // No security
		public const int PO = 1;  // Encrypted
		public const int PH = 0;
		public const int PU = 1;
		public const int Ps = 2;
		public const int PK = 1;
		public const int Pw = 2;
		/// <summary>
		/// UseEncryption tests for PO or PE, and UseSigning tests for the value 2 or PE, so PE
		/// turns on both stages in EncodeFile and DecodeFile.
		/// </summary>
		public const int PE = 3;  // Signed and encrypted
		public const int Pg = 4;
		public const int Pt = 5;
		public const int Pl = 6;
		public const int Pf = 0;
		public const int Pi = 1;
		public const int PY = 2;
		public const int PB = 3;
		public const int PZ = 0;
		public const int nx = 1;
		public const int nA = 2;
		public const int nP = 3;
		public const int nn = 4;
		public const int nV = 10;

		// Certificate types
		public const int nJ = 0;
		public const int nR = 1;
		public const int nQ = 2;
		public const int nm = 3;
		public const int nd = 4;
		public const int nc = 10;
		/// <summary>
		/// nO is handled only for recipient certificates: the local getter v() returns null for it
		/// and the local setter ignores it.
		/// </summary>
		public const int nO = 11;

		// Message reading
		private const int HeaderLength = 4;
		/// <summary>
		/// Every message starts with a four-byte header whose bytes 1 to 3 give a length that
		/// includes the header itself; GW reads this header before the body.
		/// </summary>
		private const int ReadingHeader = 0;
		private const int ReadingBody = 1;

		// Length of the secure authentication challenge
		private const int ChallengeLength = 20;

		// Reason codes for failed incoming file processing
		private const int ReasonSignatureFailed = 31;
		/// <summary>
		/// DecodeFile stores these codes in outgoingEndResponse when a stage fails, so the next
		/// end-to-end response sent carries the failure reason.
		/// </summary>
		private const int ReasonDecompressionFailed = 32;
		private const int ReasonDecryptionFailed = 33;

		// Private members
		private int bodyBytesRead;
		/// <summary>
		/// Counters for GW's two-state reader: headerBytesRead counts toward HeaderLength and
		/// bodyBytesRead toward message.Length, and both start again for every message.
		/// </summary>
		private int headerBytesRead;
		private int readState;
		/// <summary>
		/// Zero means idle, which D() reports. RunOperation saves this value on entry and restores
		/// it in its finally block.
		/// </summary>
		private int currentOperation;
		private int certificateType;
		private int encryptionAlgorithm;
		private int receiptHashAlgorithm;
		private int recipientCertificateType;
		private int securityLevel;
		private int followRedirects;
		private bool compression;
		private bool overwrite;
		/// <summary>
		/// The receive loops keep pumping base.p() while receiving is true. HandleEndFile clears it
		/// and sets fileReceived; OpReceiveFiles, HandleStartFile or HandleEndSession can also
		/// clear it without a file having arrived.
		/// </summary>
		private bool receiving;
		private bool fileReceived;
		private bool signedReceipt;
		/// <summary>
		/// BG sets this flag and GW clears it once a complete message body has been read.
		/// </summary>
		private bool waitingForMessage;
		/// <summary>
		/// Set when a send or receive operation starts. While it is set, an ESID that arrives in GW
		/// disconnects the connection and is turned into an exception straight away.
		/// </summary>
		private bool inOperation;
		private bool sendCdAfterEfpa;
		private bool enforceProtocolVersion;
		private bool acceptAnySfidCode;
		/// <summary>
		/// Counts DATA messages received since the last credit packet; HandleData resets it after
		/// sending a credit, and HandleStartFile resets it for each new file.
		/// </summary>
		private int creditsUsed;
		private int maxRecordSize;
		private int recordCount;
		private int restartPosition;
		private int recordFormat;
		private long bytesSent;
		private long bytesReceived;
		/// <summary>
		/// WriteRecord creates this stream on the first data of a file; HandleEndFile or mZ closes
		/// it and sets it back to null.
		/// </summary>
		private RCD receiveStream; // Destination of received records
		private iTs decryptionCert; // Certificate for decryption
		private iTs alternateCertificate; // Additional certificate for decryption
		private iTs receiptSigningCert; // Certificate for signing receipts
		private iTs signingCert; // Certificate for signing files
		private iTs authenticationCert; // Certificate for secure authentication
		private iTs recipientEncryptionCert; // Recipient certificate for encryption
		private iTs recipientVerificationCert; // Recipient certificate for signature verification
		private iTs recipientReceiptCert; // Recipient certificate for receipt verification
		private iTs recipientAuthenticationCert; // Recipient certificate for secure authentication
		private iTs recipientAlternateEncryptionCert; // Additional recipient certificate for encryption
		private iTs recipientAlternateVerificationCert; // Additional recipient certificate for signature verification
		private iGj fileDateTime;
		/// <summary>
		/// Holds the body of the last received message without its header; message[0] is the
		/// command byte that every handler switches on.
		/// </summary>
		private byte[] message = RHH.kzw;
		private byte[] header = new byte[HeaderLength];
		/// <summary>
		/// LogMessage updates this marker for each command it logs, for example 3 after SFID, 5
		/// after EFID and 8 after ESID. ToggleSpeaker and the EFPA builder set it back to 2 in some
		/// cases.
		/// </summary>
		private int lastCommandState;
		/// <summary>
		/// retry is set when a refusal received from the server allows a retry. allowRetry decides
		/// the Y or N flag that this side writes into its own SFNA.
		/// </summary>
		private bool retry;
		private bool allowRetry;
		private RRT eventSink = null;
		/// <summary>
		/// This level is compared with haf (3) throughout: OFTP 2.0 features and the wider numeric
		/// packet fields are used only at level 3.
		/// </summary>
		private int protocolLevel = 3;

		// Local Variables
		private bool speaker = true;
		private bool friendlyLogFormat = true;
		private bool deleteOnError = true;
		private bool failOnUntrustedCert = true;
		private bool sendEndResponse = true;
		private bool fireEndResponseOnSend = true;
		private bool disconnectAfterEndSession = true;
		private bool allowRouting = true;

		private string virtualFileDateFormat = "MM/dd/yyyy HH:mm:ss";
		private string destination = "";
		/// <summary>
		/// encodedFileName receives the result path of an EncodeFile call with keepResult set.
		/// preparedFileName names the last intermediate file of a send, which SendFile deletes
		/// afterwards.
		/// </summary>
		private string encodedFileName = "";
		private string preparedFileName = "";
		private string originator = "";
		private string tempPath = "";
		private string trustedCertsData = "http://www.odette.org/TSL/TSL_OFTP2.XML";
		private string downloadDirectory = ".";
		/// <summary>
		/// A one-element array so that the accept event handler can replace the target path by
		/// writing to element 0.
		/// </summary>
		private string[] receivedFileName = new string[1];
		/// <summary>
		/// Non-empty only while incoming data is written to a temporary file that HandleEndFile
		/// must pass through DecodeFile.
		/// </summary>
		private string receivedTempFile = "";
		private string fileDescription = "";
		private string sendingFileName = "";
		private string virtualFileName = "";
		private string sendingFileDateTime = "";
		private izk outgoingFile = new izk();
		private izk incomingFile = new izk();
		/// <summary>
		/// localSession holds the values this side sends in its SSID. remoteSession is filled from
		/// the server's SSID in HandleSsid and is also written by the ReceivedConnectionType
		/// setting.
		/// </summary>
		private izV localSession = new izV();
		private izV remoteSession = new izV();
		/// <summary>
		/// outgoingEndResponse is built by G, by the receive loops from incomingFile, and by
		/// DecodeFile's failure codes. incomingEndResponse is parsed from received EERP and NERP
		/// messages.
		/// </summary>
		private izf outgoingEndResponse = new izf();
		private izf incomingEndResponse = new izf();
		private izx endSession = new izx();
		private RCi certValidationConfig = new RCi();
		private string serverSsidCode = "";
		private string serverPassword = "";
		private int exchangeCertStoreType = 8;
		private string exchangeCertSubject = "*";
		private string receivedFileNameFormat = "%VirtualFileName%";
		private string answerReasonCode = "";
		private string answerReasonText = "";
		/// <summary>
		/// Defaults to 1, which GetHashAlgorithmName maps to SHA256 for the signer; tC does not
		/// reset it.
		/// </summary>
		private int fileHashAlgorithm = 1;

		/// <summary>
		/// Only an owner that is an RRT becomes the event sink; with any other owner the event
		/// wrappers fire nothing. tC runs last so that every default, the port and the TLS mode are
		/// applied.
		/// </summary>
		public izR(object owner, object context) : base(owner, context)
		{
			if (owner is RRT)
			{
				eventSink = (RRT) owner;
			}
			tC();
		}

		/// <summary>
		/// Keeps eventSink in step when the owner is replaced; a value that is not an RRT leaves
		/// the previous sink in place.
		/// </summary>
		public override void kV(object value)
		{
			if (value is RRT)
			{
				eventSink = (RRT) value;
			}
			base.kV(value);
		}

		// Get the local certificate of the selected type.
		//
		public iTs v()
		{
			// nJ and nR both return the authentication certificate; nO and any unknown type return
			// null.
			switch(certificateType)
			{
				case izR.nJ:
					return authenticationCert;
				case izR.nR:
					return authenticationCert;
				case izR.nQ:
					return decryptionCert;
				case izR.nm:
					return signingCert;
				case izR.nd:
					return receiptSigningCert;
				case izR.nc:
					return alternateCertificate;
				default:
					return null;
			}
		}

		// Set the local certificate of the selected type.
		//
		public void v(iTs certificate)
		{
			// Validation runs before the type switch. With failOnUntrustedCert set, an untrusted
			// certificate throws and leaves every field unchanged; otherwise it is only reported
			// through FG and then stored.
			ValidateCertificate(certificate);
			int type = certificateType;
			switch (type)
			{
				case izR.nJ:
				{
					// nJ sets one certificate for authentication, decryption, signing and receipt
					// signing at once, and clears the alternate decryption certificate.
					authenticationCert=decryptionCert=signingCert=receiptSigningCert=certificate;
					alternateCertificate=null;
					break;
				}
				case izR.nR:
				{
					authenticationCert = certificate;
					break;
				}
				case izR.nQ:
				{
					decryptionCert = certificate;
					break;
				}
				case izR.nm:
				{
					signingCert = certificate;
					break;
				}
				case izR.nd:
				{
					receiptSigningCert = certificate;
					break;
				}
				case izR.nc:
				{
					alternateCertificate = certificate;
					break;
				}
			}
		}

		// Get the certificate type
		//
		public int B()
		{
			return certificateType;
		}

		// Set the certificate type
		//
		public void e(int type)
		{
			certificateType = type;
		}

		// Get the local password.
		//
		public string p()
		{
			return localSession.M();
		}

		// Set the local password.
		//
		public void w(string password)
		{
			localSession.X(password);
		}

		// Get the destination code of the virtual file.
		//
		public string K()
		{
			return destination;
		}

		// Set the destination code of the virtual file.
		//
		public void c(string code)
		{
			destination = code;
		}

		// Get the local SSID code.
		//
		public string h()
		{
			return localSession.c();
		}

		// Set the local SSID code.
		//
		public void D(string code)
		{
			localSession.K(code);
		}

		// Check if compression is requested.
		//
		public bool c()
		{
			return compression;
		}

		// Enable or disable compression.
		//
		public void R(bool enabled)
		{
			compression = enabled;
		}

		// Get the download directory.
		//
		public string n()
		{
			return downloadDirectory;
		}

		// Set the download directory.
		//
		public void o(string directory)
		{
			// A null directory is stored as an empty string. HandleStartFile then proposes an
			// empty local name, and WriteRecord creates no file unless the accept handler supplies
			// a name or a stream was set through uG.
			if (directory == null) {
				directory = "";
			}
			downloadDirectory = directory;
		}

		// Get the encryption algorithm.
		//
		public int Y()
		{
			return encryptionAlgorithm;
		}

		// Set the encryption algorithm.
		//
		public void M(int algorithm)
		{
			encryptionAlgorithm = algorithm;
		}

		// Get the receipt hash algorithm.
		//
		public int w()
		{
			return receiptHashAlgorithm;
		}

		// Set the receipt hash algorithm.
		//
		public void J(int algorithm)
		{
			// Only 0, 1 and 2 are accepted; PrepareStartFile relies on this range when it turns
			// the value and the encryption algorithm into an mh value.
			if (algorithm < 0 || algorithm > 2)
			{
				throw new RBi(izR.O, "Invalid receipt hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
			}
			receiptHashAlgorithm = algorithm;
		}

		// Get the file hash algorithm.
		//
		public int J()
		{
			return fileHashAlgorithm;
		}

		// Set the file hash algorithm.
		//
		public void z(int algorithm)
		{
			if (algorithm < 0 || algorithm > 2)
			{
				throw new RBi(izR.O, "Invalid file hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
			}
			fileHashAlgorithm = algorithm;
		}

		/// <summary>
		/// Turns the 0 to 2 values accepted by J and z into the hash names passed to the signer;
		/// any other value gives an empty string.
		/// </summary>
		private String GetHashAlgorithmName(int algorithm)
		{
			if (algorithm == 0)
			{
				return "SHA1";
			}
			else if (algorithm == 1)
			{
				return "SHA256";
			}
			else if (algorithm == 2)
			{
				return "SHA512";
			}
			else
			{
				return "";
			}
		}

		// Check if no operation is in progress.
		//
		public bool D()
		{
			return currentOperation == 0;
		}

		// Get the maximum record size.
		//
		public int T()
		{
			return maxRecordSize;
		}

		// Set the maximum record size.
		//
		public void uu(int size)
		{
			maxRecordSize = size;
		}

		// Check if existing local files are overwritten.
		//
		public bool L()
		{
			return overwrite;
		}

		// Enable or disable overwriting of existing local files.
		//
		public void uN(bool enabled)
		{
			overwrite = enabled;
		}

		// Get the recipient certificate of the selected type.
		//
		public iTs R()
		{
			switch(recipientCertificateType)
			{
				case izR.nJ:
					return recipientAuthenticationCert;
				case izR.nR:
					return recipientAuthenticationCert;
				case izR.nQ:
					return recipientEncryptionCert;
				case izR.nm:
					return recipientVerificationCert;
				case izR.nd:
					return recipientReceiptCert;
				case izR.nc:
					return recipientAlternateEncryptionCert;
				case izR.nO:
					return recipientAlternateVerificationCert;
				default:
					return null;
			}
		}

		// Set the recipient certificate of the selected type.
		//
		public void ue(iTs certificate)
		{
			ValidateCertificate(certificate);
			int type = recipientCertificateType;
			switch (type)
			{
				case izR.nJ:
				{
					recipientAuthenticationCert = recipientEncryptionCert = recipientVerificationCert = recipientReceiptCert = certificate;
					recipientAlternateEncryptionCert = null;
					recipientAlternateVerificationCert = null;
					break;
				}
				case izR.nR:
				{
					recipientAuthenticationCert = certificate;
					break;
				}
				case izR.nQ:
				{
					recipientEncryptionCert = certificate;
					break;
				}
				case izR.nm:
				{
					recipientVerificationCert = certificate;
					break;
				}
				case izR.nd:
				{
					recipientReceiptCert = certificate;
					break;
				}
				case izR.nc:
				{
					recipientAlternateEncryptionCert = certificate;
					break;
				}
				case izR.nO:
				{
					recipientAlternateVerificationCert = certificate;
					break;
				}
			}
		}

		// Get the recipient certificate type
		//
		public int f()
		{
			return recipientCertificateType;
		}

		// Set the recipient certificate type
		//
		public void ut(int type)
		{
			recipientCertificateType = type;
		}

		// Check if secure authentication is requested.
		//
		public bool z()
		{
			return localSession.EV();
		}

		// Enable or disable secure authentication.
		//
		public void uF(bool enabled)
		{
			localSession.T(enabled);
		}

		// Get the expected server password.
		//
		public string Bv()
		{
			return serverPassword;
		}

		// Set the expected server password.
		//
		public void uQ(string password)
		{
			serverPassword = password;
		}

		// Get the originator code.
		//
		public string BB()
		{
			return originator;
		}

		// Set the originator code.
		//
		public void ul(string code)
		{
			originator = code;
		}

		// Get the expected server SSID code.
		//
		public string BA()
		{
			return serverSsidCode;
		}

		// Set the expected server SSID code.
		//
		public void uw(string code)
		{
			serverSsidCode = code;
		}

		// Check if a signed receipt is requested with the next send operation.
		//
		public bool Bp()
		{
			return signedReceipt;
		}

		// Request a signed receipt with the next send operation.
		//
		public void uc(bool enabled)
		{
			signedReceipt = enabled;
		}

		// Get the temporary directory.
		//
		public string BK()
		{
			return tempPath;
		}

		// Set the temporary directory.
		//
		public void uS(string path)
		{
			tempPath = path;
		}

		// Get the outgoing credit count.
		//
		public int Bh()
		{
			return localSession.Eu();
		}

		// Set the outgoing credit count.
		//
		public void uP(int count)
		{
			localSession.w(count);
		}

		// Get the text timestamp format.
		//
		public string BS()
		{
			return localSession.f();
		}

		// Set the text timestamp format.
		//
		public void uD(string format)
		{
			localSession.J(format);
		}

		// Check if a secure connection is used.
		//
		public bool BE()
		{
			// Reports secure for every TLS mode except TlsModeNone, so a mode set by another route
			// also counts.
			return sx() == TlsModeNone ? false : true;
		}

		// Switch between a secure/unsecure connection.
		//
		public void uA(bool secure)
		{
			// Sets the port and the TLS mode together: true gives 6619 with implicit TLS, and
			// false gives 3305 with no TLS.
			hK(secure ? TlsPort : PlainPort);
			Jm(secure ? TlsModeImplicit : TlsModeNone);
		}

		// Get the OFTP protocol level.
		//
		public int BO()
		{
			return protocolLevel;
		}

		// Set the supported OFTP protocol level.
		//
		public void uR(int level)
		{
			// Also copies the level into localSession so the next SSID advertises it; HandleSsid
			// calls this with the level the server announced.
			protocolLevel = level;
			localSession.g(level);
		}

		// Get the outgoing file timestamp.
		//
		public string Bx()
		{
			if (fileDateTime == null) {
				return "";
			}
			// Levels below 2 round-trip the timestamp through the fixed "MM/dd/yyyy HH:mm:ss" text
			// before formatting; higher levels format fileDateTime directly. Both paths write
			// their output in virtualFileDateFormat.
			if (protocolLevel < 2) {
				return ((new iGj(iGj.o(fileDateTime.Y("MM/dd/yyyy HH:mm:ss"),false)).Y(virtualFileDateFormat)));
			} else {
				return ((fileDateTime.Y(virtualFileDateFormat)));
			}
		}

		// Set the outgoing file timestamp.
		//
		public void ub(string dateTime)
		{
			// An empty string clears the timestamp; f then creates a new iGj before the next send.
			fileDateTime = dateTime.Length == 0 ? null : new iGj(iGj.o(dateTime, false));
		}

		// Get the virtual file record format.
		//
		public int Bc()
		{
			return recordFormat;
		}

		// Set the virtual file record format.
		//
		public void ui(int format)
		{
			// Values outside PZ..PB fall back to PZ; for example, 7 is stored as 0.
			if (format < izR.PZ || format > izR.PB)
			{
				format = izR.PZ;
			}
			recordFormat = format;
		}

		// Get the virtual file security level.
		//
		public int Bi()
		{
			return securityLevel;
		}

		// Set the virtual file security level.
		//
		public void uH(int level)
		{
			securityLevel = level;
		}

		// Get the certificate validation configuration
		//
		public RCi Bn()
		{
			return certValidationConfig;
		}

		// Check if the outgoing NERP is signed.
		//
		public bool Bu() {
			return outgoingEndResponse.Sa();
		}

		// Sign or don't sign the NERP.
		//
		public void uo(bool enabled) {
			// The flag is set on both the outgoing and the incoming response, and Bu reads it back
			// from the outgoing one only.
			outgoingEndResponse.dR(enabled);
			incomingEndResponse.dR(enabled);
		}

		// Verify that the requested operations are possible.
		//
		private void CheckOperation(int kind)
		{
			// Check that security features are supported
			if (kind == CheckConnect && z())
			{
				// Secure authentication needs level 3 plus both the local and the recipient
				// authentication certificates; these are checked before any connection is
				// attempted.
				if (protocolLevel < izR.haf)
				{
					throw new RBi(izR.E, "SecureAuthentication is only supported when using OFTP version 2.0.");
				}
				if (authenticationCert == null)
				{
					throw new RBi(izR.g, "Certificate must be set for secure authentication.");
				}
				if (recipientAuthenticationCert == null)
				{
					throw new RBi(izR.g, "RecipientCert must be set for secure authentication.");
				}
			}
			if (kind == CheckSend)
			{
				// Receipt and file-security checks are skipped for routed files, which
				// PrepareOutgoingStream passes on without signing or encrypting them.
				if (signedReceipt && !IsRouted())
				{
					if (protocolLevel < izR.haf)
					{
						throw new RBi(izR.E, "SignedReceipt is only supported when using OFTP version 2.0.");
					}
					if (recipientReceiptCert == null)
					{
						throw new RBi(izR.g, "RecipientCert must be set for receipt signature verification.");
					}
				}
				if (securityLevel != izR.Pc && !IsRouted())
				{
					if (protocolLevel < izR.haf)
					{
						throw new RBi(izR.E, "VirtualFileSecurityLevel is only supported when using OFTP version 2.0.");
					}
					if (UseSigning() && signingCert == null)
					{
						throw new RBi(izR.g, "Certificate must be set in order to sign the file.");
					}
					// Either recipient encryption certificate is enough, because EncodeFile adds
					// whichever of the two is set.
					if (UseEncryption() && recipientEncryptionCert == null && recipientAlternateEncryptionCert == null)
					{
						throw new RBi(izR.g, "RecipientCert must be set in order to encrypt the file.");
					}
				}
			}
		}

		// Change direction.
		//
		public void BY()
		{
			// Sends CD without waiting for an answer; speaker flips when LogMessage logs the
			// packet.
			SendCommand(CmdCd, false);
		}

		// Set a source for sending file records.
		//
		public void ux(RCD stream)
		{
			dcv = stream;
		}

		// Set a destination for received file records.
		//
		public void uG(RCD stream)
		{
			base.l = stream;
		}

		// Start sending a file.
		//
		public void f(string fileName, string virtualFile)
		{
			CheckOperation(CheckSend);
			// A null file name becomes an empty string. An empty virtual name falls back to the
			// name RBz derives from fileName, or to an empty string when fileName is empty.
			sendingFileName = fileName == null ? "" : fileName;
			string defaultName = (fileName == null || fileName.Length == 0) ? "" : (new RBz(fileName)).p();
			virtualFileName = virtualFile.Length == 0 ? defaultName : virtualFile;
			if (fileDateTime == null) {
				fileDateTime = new iGj();
			}
			// Cleared before each send so that the Retry setting reflects only the answer to this
			// file.
			retry = false;
			uM(OpSendFile);
		}

		// Send an exchange certificate file.
		//
		public void B(string fileName, int virtualFileKind)
		{
			bool created = false;
			try
			{
				// The temporary certificate file is deleted in finally only if izO.L returned,
				// because created is set only after that call succeeds.
				fileName =  izO.L(fileName, exchangeCertStoreType, exchangeCertSubject, tempPath, base.r);
				created = true;
				f(fileName, ize.o(virtualFileKind));
			}
			finally
			{
				if (created)
				{
					RBz file = new RBz(fileName);
					file.q();
				}
			}
		}

		// Send an end-to-end response.
		//
		public void G(string virtualFile, string dateTime, string destinationCode, string originatorCode, string creator, int reasonCode, string reasonText, string fileHash, string signature)
		{
			// Every field of the outgoing response is replaced before OpSendEndResponse runs; BG
			// then waits for the server's reply to it.
			outgoingEndResponse.c(virtualFile);
			outgoingEndResponse.f(dateTime, protocolLevel);
			outgoingEndResponse.R(destinationCode);
			outgoingEndResponse.M(originatorCode);
			outgoingEndResponse.a(creator);
			outgoingEndResponse.dc(reasonCode);
			outgoingEndResponse.g(reasonText);
			outgoingEndResponse.K(fileHash);
			outgoingEndResponse.L(signature);
			uM(OpSendEndResponse);
			BG();
		}

		// Load the trusted certificate list.
		//
		public void Bw()
		{
			izO.B(trustedCertsData,certValidationConfig,Ad(),followRedirects);
		}

		// Connect and start a session.
		//
		public void BJ()
		{
			CheckOperation(CheckConnect);
			uM(OpConnect);
		}

		// End the session.
		//
		public void Bm()
		{
			// Only acts while Ay() is true. As speaker, it sends ESID and then either disconnects
			// or pumps base.p() until Ay() turns false.
			if (Ay())
			{
				if (speaker)
				{
					SendCommand(CmdEsid, false);
					if (disconnectAfterEndSession)
					{
						Disconnect();
						return;
					}
					while (Ay())
					{
						base.p();
					}
					return;
				}
				// As non-speaker, no ESID is sent, and the connection is only closed when
				// disconnectAfterEndSession is set.
				if (disconnectAfterEndSession)
				{
					Disconnect();
				}
			}
		}

		//  Receive files until the session ends or the direction changes.
		//
		public void BD()
		{
			// Each round starts a receive operation and then pumps base.p() until HandleEndFile or
			// another handler clears receiving.
			while (true)
			{
				receiving = true;
				fileReceived = false;
				uM(OpReceiveFiles);
				dA(true);
				while (receiving)
				{
					base.p();
				}
				dA(false);
				// Without a file, the round ended on a CD, a refused start or an end of session,
				// so receiving stops.
				if (!fileReceived)
				{
					break;
				}
				// A received file is confirmed with EFPA, whose answer HandleMessage processes
				// before the end-to-end response is built from incomingFile.
				SendAndWait(CmdEfpa);
				if(sendEndResponse)
				{
					outgoingEndResponse.dp(incomingFile);
					uM(OpSendEndResponse);
					BG();
					// After the response, the next message decides: a CD from the server ends
					// receiving, and anything else starts another round.
					if (message[0] != CmdCd)
					{
						continue;
					}
					break;
				}
				// When no response is sent, receiving stops on a CD or an ESID and otherwise
				// loops.
				if (message[0] == CmdCd || message[0] == CmdEsid)
				{
					break;
				}
			}
		}

		// Reset all settings to their default values.
		//
		public override void tC()
		{
			// Resets the header read length, the plain port, TLS off and all per-session state.
			// Fields not assigned here, such as allowRouting, acceptAnySfidCode, followRedirects,
			// fileHashAlgorithm, disconnectAfterEndSession and the exchange-certificate settings,
			// keep their current values.
			hp(HeaderLength);
			hK(PlainPort);
			uA(false);
			message = RHH.kzw;
			header = new byte[HeaderLength];
			bodyBytesRead = 0;
			headerBytesRead = 0;
			readState = ReadingHeader;
			currentOperation = 0;
			certificateType = izR.nJ;
			encryptionAlgorithm = izR.Al;
			receiptHashAlgorithm = izR.Pf;
			recipientCertificateType = izR.nJ;
			securityLevel = izR.Pc;
			protocolLevel = izR.haf;
			compression = false;
			overwrite = false;
			receiving = false;
			fileReceived = false;
			signedReceipt = false;
			waitingForMessage = false;
			inOperation = false;
			speaker = true;
			friendlyLogFormat = true;
			deleteOnError = true;
			failOnUntrustedCert = true;
			sendEndResponse = true;
			virtualFileDateFormat = "MM/dd/yyyy HH:mm:ss";
			destination = "";
			encodedFileName = "";
			preparedFileName = "";
			originator = "";
			tempPath = "";
			trustedCertsData = "http://www.odette.org/TSL/TSL_OFTP2.XML";
			downloadDirectory = ".";
			receivedFileName = new string[1];
			base.l = null;
			fileDescription = "";
			sendingFileName = "";
			virtualFileName = "";
			creditsUsed = 0;
			maxRecordSize = 0;
			recordCount = 0;
			restartPosition = 0;
			recordFormat = izR.PZ;
			bytesSent = 0;
			bytesReceived = 0;
			receiveStream = null;
			decryptionCert = null;
			alternateCertificate = null;
			receiptSigningCert = null;
			signingCert = null;
			authenticationCert = null;
			recipientEncryptionCert = null;
			recipientVerificationCert = null;
			recipientReceiptCert = null;
			recipientAuthenticationCert = null;
			recipientAlternateVerificationCert = null;
			recipientAlternateEncryptionCert = null;
			fileDateTime = null;
			sendingFileDateTime = "";
			outgoingFile = new izk();
			incomingFile = new izk();
			localSession = new izV();
			remoteSession = new izV();
			outgoingEndResponse = new izf();
			incomingEndResponse = new izf();
			certValidationConfig = new RCi();
			serverSsidCode = "";
			serverPassword = "";
			lastCommandState = 0;
		}

		// Stop the current operation.
		//
		public override void tQ()
		{
			uM(OpStop);
		}

		// Get or set configuration settings.
		//
		protected internal override string QZ(RHB setting)
		{
			// Get or set the record format.
			if (setting.w("SFIDFormat"))
			{
				// Each branch returns the current value when setting.T() is true and otherwise
				// stores the new one. A recognized set falls through to return an empty string,
				// and unknown names go to base.QZ.
				if (setting.T())
				{
					// The record formats map to letters as PZ "U", nx "T", PY "F" and PB "V". On
					// set, an unrecognized letter is ignored.
					switch(recordFormat)
					{
						case izR.PZ:
							return "U";
						case izR.nx:
							return "T";
						case izR.PY:
							return "F";
						case izR.PB:
							return "V";
					}
				}
				string format = setting.w();
				if (format.Equals("U"))
				{
					ui(izR.PZ);
				}
				else if (format.Equals("T"))
				{
					ui(izR.nx);
				}
				else if (format.Equals("V"))
				{
					ui(izR.PB);
				}
				else if (format.Equals("F"))
				{
					ui(izR.PY);
				}
			}
			// Get or set the restart supported status.
			else if (setting.w("RestartSupported"))
			{
				if (setting.T())
				{
					return (localSession.J());
				}
				localSession.f(setting.w());
			}
			// Get or set the restart position to use on send.
			else if (setting.w("RestartPosition"))
			{
				if (setting.T())
				{
					return ((restartPosition.ToString())??"");
				}
				restartPosition = setting.D();
			}
			// Get or set the size of the largest record.
			else if (setting.w("MaxRecordSize"))
			{
				if (setting.T())
				{
					return ((maxRecordSize.ToString())??"");
				}
				maxRecordSize = setting.D();
			}
			// Get or set the number of records in the file.
			else if (setting.w("RecordCount"))
			{
				if (setting.T())
				{
					return ((recordCount.ToString())??"");
				}
				recordCount = setting.D();
			}
			// Get or set the credits.
			else if (setting.w("CreditCount"))
			{
				if (setting.T())
				{
					int credits = Bh();
					return ((credits.ToString())??"");
				}
				uP(setting.D());
			}
			// Get or set the file description
			else if(setting.w("FileDescription"))
			{
				if (setting.T()) {
					return fileDescription;
				}
				fileDescription = setting.e();
			}
			// Get or set the temporary directory.
			else if ( setting.w("TempPath"))
			{
				if (setting.T())
				{
					return tempPath;
				}
				tempPath = setting.e();
			}
			// Get or set the trusted certificate list.
			else if ( setting.w("TrustedCertsData"))
			{
				if (setting.T())
				{
					return trustedCertsData;
				}
				trustedCertsData = setting.e();
			} 
			// Encode a file.
			else if (setting.w("EncodeFile"))
			{
				// Works only as a set: it opens the named file, encodes it with keepResult true
				// and returns encodedFileName. Any failure is rethrown with code m, and the input
				// is closed again in finally with close errors ignored.
				if (!setting.T())
				{
					string fileName = setting.e();
					RCD input = null;
					try
					{
						input = new RCH(fileName);
						EncodeFile(input, fileName, true);
					}
					catch(Exception ex)
					{
						throw new RBi(m, "Error encoding file: " + RBi.U(ex));
					}
					finally
					{
						if (input != null)
						{
							try
							{
								input.tG();
							}
							catch(Exception)
							{
							}
							input = null;
						}
					}
					return encodedFileName;
				}
			} 
			// Decode a file.
			else if (setting.w("DecodeFile"))
			{
				if (!setting.T())
				{
					string fileName = setting.e();
					// Passes the same path as both target and source, so the decoded result
					// replaces the given file whenever a security or compression stage applies.
					return DecodeFile(fileName, fileName);
				}
			} 
			// Get or set the connection type for sending.
			else if (setting.w("ConnectionType"))
			{
				if (setting.T())
				{
					int type = localSession.q();
					return ((type.ToString())??"");
				}
				localSession.L(setting.D());
			}
			// Get or set the connection type for receiving.
			else if (setting.w("ReceivedConnectionType"))
			{
				if (setting.T())
				{
					int type = remoteSession.q();
					return ((type.ToString())??"");
				}
				remoteSession.L(setting.D());
			}
			// Get or set friendly log format status.
			else if (setting.w("FriendlyLogFormat"))
			{
				if (setting.T())
				{
					if (!friendlyLogFormat)
					{
						return "False";
					}
					return "True";
				}
				friendlyLogFormat = setting.U();
			}
			// Get or set temporary file delete on error status.
			else if (setting.w("DeleteOnError"))
			{
				if (setting.T())
				{
					if (!deleteOnError)
					{
						return "False";
					}
					return "True";
				}
				deleteOnError = setting.U();
			}
			// Get or set redirect follow status.
			else if (setting.w("FollowRedirects"))
			{
				if (setting.T())
				{
					return ((followRedirects.ToString())??"");
				}
				followRedirects = setting.D();
			}
			// Get or set the certificate type.
			else if (setting.w("CertificateType"))
			{
				if (setting.T())
				{
					int type = B();
					return ((type.ToString())??"");
				}
				e(setting.D());
			}
			// Get or set the recipient certificate type.
			else if (setting.w("RecipientCertificateType"))
			{
				if (setting.T())
				{
					int type = f();
					return ((type.ToString())??"");
				}
				ut(setting.D());
			}
			// Get or set the untrusted certificate status.
			else if (setting.w("FailOnUntrustedCert"))
			{
				if (setting.T())
				{
					if (!failOnUntrustedCert)
					{
						return "False";
					}
					return "True";
				}
				failOnUntrustedCert = setting.U();
			}
			// Get or set the routing status.
			else if (setting.w("AllowRouting"))
			{
				if (setting.T())
				{
					if (!allowRouting)
					{
						return "False";
					}
					return "True";
				}
				allowRouting = setting.U();
			}
			// Get or set SFID checking status.
			else if (setting.w("AcceptAnySFIDCode"))
			{
				if (setting.T())
				{
					if (!acceptAnySfidCode)
					{
						return "False";
					}
					return "True";
				}
				acceptAnySfidCode = setting.U();
			}
			// Get or set the virtual file timestamp format.
			else if (setting.w("VirtualFileDateFormat"))
			{
				if (setting.T())
				{
					return virtualFileDateFormat;
				}
				virtualFileDateFormat = setting.w();
			}
			// Change direction
			else if (setting.w("ChangeDirection") && setting.T())
			{
				BY();
			}
			// Get or set the signature status for outgoing NERP messages.
			else if (setting.w("SignNERPCreator"))
			{
				if (setting.T())
				{
					if(!Bu())
					{
						return "False";
					}
					return "True";
				}
				uo(setting.U());
			}
			// Get or set the end response event status.
			else if (setting.w("FireEndResponseOnSend"))
			{
				if (setting.T())
				{
					if (!fireEndResponseOnSend)
					{
						return "False";
					}
					return "True";
				}
				fireEndResponseOnSend = setting.U();
			}
			// Get or set whether or not the session should be disconnected after the EndSession is invoked.
			else if (setting.w("DisconnectAfterEndSession"))
			{
				if (setting.T())
				{
					if (!disconnectAfterEndSession)
					{
						return "False";
					}
					return "True";
				}
				disconnectAfterEndSession = setting.U();
			}
			// Get or set the protocol version check.
			else if (setting.w("EnforceProtocolVersion"))
			{
				if (setting.T())
				{
					if (!enforceProtocolVersion)
					{
						return "False";
					}
					return "True";
				}
				enforceProtocolVersion = setting.U();
			}
			// Get or set the exchange buffer size.
			else if (setting.w("ExchangeBufferSize"))
			{
				if (setting.T())
				{
					int size = localSession.h();
					return ((size.ToString())??"");
				}
				localSession.q(setting.D());
			}
			// The type of certificate store
			else if (setting.w("ExchangeCertStoreType"))
			{
				if (setting.T())
				{
					return ((exchangeCertStoreType.ToString())??"");
				}
				exchangeCertStoreType = setting.D();
			}
			// The subject of the exchange certificate
			else if ( setting.w("ExchangeCertSubject"))
			{
				if (setting.T())
				{
					return exchangeCertSubject;
				}
				exchangeCertSubject = setting.w();
			}
			// Get the description of the received file.
			else if (setting.w("ReceivedFileDescription") && setting.T())
			{
				return incomingFile.w();
			}
			// Get the encryption algorithm of the received file.
			else if (setting.w("ReceivedFileEncryptionAlg") && setting.T())
			{
				int algorithm = incomingFile.JG();
				return ((algorithm.ToString())??"");
			}
			// Get or set the received file name format.
			else if (setting.w("ReceivedFileNameFormat"))
			{
				if (setting.T())
				{
					return receivedFileNameFormat;
				}
				receivedFileNameFormat = setting.w();
			}
			// Get the name of the received file.
			else if (setting.w("ReceivedFileName") && setting.T())
			{
				// Returns the path chosen for the last received file; it is empty when data went
				// to a stream set through uG.
				if (receivedFileName.Length == 0) {
					return "";
				}
				return receivedFileName[0];
			}
			// Get or set the outgoing file timestamp.
			else if (setting.w("SendingFileDateTime"))
			{
				if (setting.T())
				{
					return sendingFileDateTime;
				}
				sendingFileDateTime = setting.w();
			}
			// Get the date and time of the received file.
			else if (setting.w("ReceivedFileDateTime") && setting.T())
			{
				return (incomingFile.M() + incomingFile.Y());
			}
			// Get or set whether a change direction is sent after a positive end file answer.
			else if (setting.w("SendCDAfterEFPA"))
			{
				if (setting.T())
				{
					return ((sendCdAfterEfpa.ToString())??"");
				}
				sendCdAfterEfpa = setting.U();
			}
			// The retry flag of a refused file.
			else if (setting.w("Retry"))
			{
				if (setting.T())
				{
					return ((retry.ToString())??"");
				}
				retry = setting.U();
			}
			// The retry flag for outgoing refusals.
			else if (setting.w("AllowRetry"))
			{
				if (setting.T())
				{
					return ((allowRetry.ToString())??"");
				}
				allowRetry = setting.U();
			}
			// Get or set the reason code for outgoing NERP.
			else if (setting.w("OutgoingERPReasonCode"))
			{
				if (setting.T())
				{
					int code = outgoingEndResponse.B();
					return ((code.ToString())??"");
				}
				if (outgoingEndResponse != null) {
					outgoingEndResponse.@do(setting.D());
				}
			}
			// Get or set the reason text for outgoing NERP.
			else if (setting.w("OutgoingERPReasonText"))
			{
				if (setting.T())
				{
					return outgoingEndResponse.c();
				}
				if (outgoingEndResponse != null) {
					outgoingEndResponse.df(setting.w());
				}
			}
			// Get or set the receipt hash algorithm.
			else if (setting.w("ReceiptHashAlgorithm"))
			{
				if (setting.T())
				{
					int algorithm = w();
					return ((algorithm.ToString())??"");
				}
				J(setting.D());
			}
			else if (setting.w("FileHashAlgorithm"))
			{
				if (setting.T())
				{
					int algorithm = J();
					return ((algorithm.ToString())??"");
				}
				z(setting.D());
			}
			else
			{
				// Names not matched above are handled by the base class, and its result is
				// returned unchanged.
				return (base.QZ(setting));
			}
			return "";
		}

		// Start an operation.
		//
		public void uM(int operation)
		{
			// All operations go through RunOperation, so they share its lock, its connect-first
			// rule and its error handling.
			RunOperation(operation);
		}

		// Run an operation.
		//
		private void RunOperation(int operation)
		{
			// Restored in finally, so a nested call such as the connect started below leaves
			// currentOperation as the caller had it.
			int previousOperation = currentOperation;
			// The lock on base.r is held for the whole operation. C# locks are re-entrant, so
			// nested uM calls from handlers on the same thread do not block.
			lock(base.r)
			{
				if (operation == OpStop)
				{
					tk();
					return;
				}
				tE();
				// Connect first if there is no connection yet
				if (operation != OpConnect && !Ay())
				{
					uM(OpConnect);
				}
				else
				{
					currentOperation = operation;
				}
				try
				{
					switch(operation)
					{
						// Connect and identify the session
						case OpConnect:
						{
							// WG and the speaker reset run only when Ay() is false. BG then waits
							// for the first incoming message before the SSID is sent, and
							// SendAndWait passes the reply to HandleMessage, which checks it in
							// HandleSsid.
							if (!Ay())
							{
								WG();
								speaker = true;
							}
							BG();
							SendAndWait(CmdSsid);
							// SECD is sent only when secure authentication is requested and the
							// level is 3; the reply's challenge exchange happens inside
							// HandleMessage.
							if(UseSecureAuthentication()) {
								SendAndWait(CmdSecd);
							}
							break;
						}
						// Send a file
						case OpSendFile:
						{
							// PrepareStartFile fills outgoingFile, the SFID goes out without
							// automatic handling, and the answer is dispatched here: SFPA leads to
							// SendFile, SFNA to HandleStartFileRefused, and anything else to
							// HandleMessage.
							inOperation = true;
							PrepareStartFile();
							SendCommand(CmdSfid, false);
							BG();
							switch(message[0])
							{
								case CmdSfpa:
								{
									HandleStartFileAccepted();
									SendFile();
									break;
								}
								case CmdSfna:
								{
									HandleStartFileRefused();
									uM(OpSendFile);
									break;
								}
								default:
								{
									HandleMessage();
									break;
								}
							}
							break;
						}
						// Receive files
						case OpReceiveFiles:
						{
							// As speaker, this side first hands over the direction with CD. If the
							// connection is still up and the last message is not a CD, receiving
							// stays true so the caller keeps pumping; otherwise it ends with no
							// file.
							inOperation = true;
							if (speaker)
							{
								SendAndWait(CmdCd);
							}
							if (Ay() && message[0] != CmdCd)
							{
								break;
							}
							receiving = false;
							break;
						}
						// Send an end-to-end response
						case OpSendEndResponse:
						{
							// Waits until this side holds the speaker role, pumping base.p() so
							// that a CD from the server can flip it. A nonzero reason code selects
							// NERP and zero selects EERP; the T event then reports the sent
							// response with direction 1.
							while (!speaker)
							{
								base.p();
							}
							if (outgoingEndResponse.B() != 0)
							{
								SendCommand(CmdNerp, false);
							}
							else
							{
								SendCommand(CmdEerp, false);
							}
							if(fireEndResponseOnSend) {
								T(outgoingEndResponse.p(), outgoingEndResponse.f(virtualFileDateFormat), outgoingEndResponse.J(), outgoingEndResponse.L(), outgoingEndResponse.n(), outgoingEndResponse.B(), outgoingEndResponse.c(), new string[1] {outgoingEndResponse.h()}, outgoingEndResponse.R(), 1);
							}
							break;
						}
					}
				}
				catch(RBi ex)
				{
					// Protocol errors inside the operation go to kZ instead of propagating, and
					// inOperation is cleared so that GW no longer treats a later ESID as part of
					// this operation.
					inOperation = false;
					this.kZ(ex);
				}
				try
				{
					if (lan != null) {
						// An error carrying ErrorTimeout, the code HandleEndSession uses for
						// reason 9, triggers L(false,true), and any RBi that call throws is
						// ignored.
						if (lan.U() == ErrorTimeout) {
							try {
								L(false,true);
							} catch (RBi) {
							}
						}
						base.c();
					}
				}
				finally
				{
					currentOperation = previousOperation;
					tr();
				}
			}
		}

		// Wait for the next OFTP message.
		//
		protected internal void BG()
		{
			// Marks that a message is awaited, then pumps base.p() under the lock until GW clears
			// waitingForMessage. If Ay() turns false first, it throws 1120. The flag is cleared in
			// finally on both paths.
			waitingForMessage = true;
			dA(true);
			this.kk(0);
			lock(base.r)
			{
				try
				{
					while (waitingForMessage)
					{
						if (!Ay())
						{
							throw new RBi(1120, "Connection dropped by remote host.");
						}
						base.p();
					}
				}
				finally
				{
					waitingForMessage = false;
					RBR.s(base.r);
				}
			}
		}

		// Send a prepared packet.
		//
		private void SendRaw(byte[] packet)
		{
			// Used for packets built outside SendCommand (authentication, data, credit) so that
			// they are still logged; LogMessage expects sent packets to carry the four-byte header
			// before the command byte.
			base.D(packet);
			LogMessage(0, packet);
		}

		// Act upon the last received OFTP message.
		//
		private void HandleMessage()
		{
			switch(message[0])
			{
				// Start file
				case CmdSfid:
					// An SFID is handled directly while speaker or receiving. Otherwise
					// ProcessIncomingFiles sets receiving and comes back here, so the same SFID
					// then reaches HandleStartFile.
					if(speaker || receiving)
					{
						HandleStartFile();
					}
					else
					{
						ProcessIncomingFiles();
					}
					break;

				// Start file positive answer
				case CmdSfpa:
					HandleStartFileAccepted();
					break;

				// Start file negative answer
				case CmdSfna:
					HandleStartFileRefused();
					break;

				// End file positive answer
				case CmdEfpa:
					HandleEndFileAccepted();
					break;

				// End file negative answer
				case CmdEfna:
					// A refused end file ends the session: ESID is sent only as speaker, the
					// connection is closed, and HandleEndFileRefused then throws the reason.
					if (Ay())
					{
						if (speaker)
						{
							SendCommand(CmdEsid, false);
						}
						Disconnect();
					}
					HandleEndFileRefused();
					break;

				// Authentication challenge
				case CmdAuch:
					HandleAuthenticationChallenge();
					break;

				// End-to-end response
				case CmdEerp:
					// After an end-to-end response is processed, RTR is sent and the server's next
					// message is handled, which may start new incoming files.
					HandleEndToEndResponse();
					SendReadyToReceive();
					break;

				// Start of secure authentication
				case CmdSecd:
				{
					// Secure authentication: a 20-byte challenge is encrypted for
					// recipientAuthenticationCert with the configured algorithm and sent in an "A"
					// packet. The server must answer with AURP whose bytes 1 to 20 equal the
					// challenge.
					byte[] challenge = new byte[ChallengeLength];
					Yx.ji(challenge);
					
					ROG encryptor = new ROG(new izN(this), new object());
					encryptor.eh(false);
					encryptor.M("IncludeHeaders=false");
					encryptor.M("IncludeInternalHeaders=false");
					encryptor.ei(challenge);
					encryptor.bx().Add(recipientAuthenticationCert);
					switch(encryptionAlgorithm)
					{
						case Al:
							encryptor.f("3DES");
							break;
						case hae:
							encryptor.f("AESCBC256");
							break;
						default:
							break;
					}
					encryptor.I();
					byte[] encrypted = encryptor.gE();
					izm packet = new izm(true);
					packet.f("A");
					// The encrypted length is written as two big-endian bytes; for 300 bytes these
					// are 300>>8&255 = 1 and 300&255 = 44.
					packet.p(encrypted.Length >> 8 & 255);
					packet.p(encrypted.Length & 255);
					packet.L(encrypted);
					packet.D();
					SendRaw(packet.s());
					BG();
					// An ESID here is turned into an exception by HandleEndSession; any other
					// command besides AURP, or an AURP with different challenge bytes, fails
					// authentication with code x.
					if (message[0] == CmdEsid)
					{
						HandleEndSession();
					}
					else if (message[0] != CmdAurp)
					{
						throw new RBi(izR.x, "Authentication failed: Incorrect response packet type (" + ize.U(message[0]) + ").");
					}
					else if (!RBV.w(RHz.D(message, 1, ChallengeLength), challenge))
					{
						throw new RBi(izR.x, "Authentication failed: Incorrect response data, possible incorrect session authentication certificate.");
					}
					break;
				}

				// Negative end response
				case CmdNerp:
					HandleNegativeEndResponse();
					SendReadyToReceive();
					break;

				// End session
				case CmdEsid:
					// The connection is closed before HandleEndSession, which throws for every
					// known reason and otherwise only clears receiving.
					Disconnect();
					HandleEndSession();
					break;

				// Start session
				case CmdSsid:
					HandleSsid();
					break;

				default:
					break;
			}
		}

		// Signal readiness to receive.
		//
		private void SendReadyToReceive()
		{
			// The reply to RTR is either the SFID of a new file, which starts the receive loop, or
			// any other message for the general handler.
			SendCommand(CmdRtr, false);
			BG();
			if (message[0] == CmdSfid)
			{
				ProcessIncomingFiles();
			}
			else
			{
				HandleMessage();
			}
		}

		// Receive files starting with the current message.
		//
		private void ProcessIncomingFiles()
		{
			// Follows the same loop as BD, except that the first round handles the SFID already in
			// message instead of starting a receive operation.
			bool first = true;
			while (true)
			{
				receiving = true;
				fileReceived = false;
				if(first)
				{
					HandleMessage();
					first = false;
				}
				else
				{
					uM(OpReceiveFiles);
				}
				while (receiving)
				{
					base.p();
				}
				if (!fileReceived)
				{
					break;
				}
				SendAndWait(CmdEfpa);
				if(sendEndResponse)
				{
					outgoingEndResponse.dp(incomingFile);
					uM(OpSendEndResponse);
					BG();
					if (message[0] != CmdCd)
					{
						continue;
					}
					break;
				}
				if (message[0] == CmdCd || message[0] == CmdEsid)
				{
					break;
				}
			}
		}

		// Switch between sending and receiving files
		//
		private void ToggleSpeaker()
		{
			// A CD changes which side may speak; a state of 7, set after an EERP or NERP, is also
			// turned back to 2.
			speaker = !speaker;
		    if (lastCommandState == 7) {
		        lastCommandState = 2;
		    }
		}

		// Check if the file is compressed
		//
		private bool UseCompression()
		{
			// Each Use* check also requires level 3, so at older levels these settings are ignored
			// here, although CheckOperation rejects some of them before a send.
			return (compression && !(protocolLevel < izR.haf));
		}

		// Check if secure authentication is used
		//
		private bool UseSecureAuthentication()
		{
			return z() && !(protocolLevel < izR.haf);
		}

		// Check if the signed receipt should be requested
		//
		private bool UseSignedReceipt()
		{
			return (signedReceipt && !(protocolLevel < izR.haf));
		}

		// Check if the file is to be signed
		//
		private bool UseSigning()
		{
			// Signing applies to security level 2 or PE (3), and only at level 3.
			return ((securityLevel == 2 || securityLevel == izR.PE) && !(protocolLevel < izR.haf));
		}

		// Check if the file is to be encrypted
		//
		private bool UseEncryption()
		{
			return ((securityLevel == izR.PO || securityLevel == izR.PE) && !(protocolLevel < izR.haf));
		}

		// Check if the file is routed to another destination
		//
		private bool IsRouted()
		{
			// Routing applies when it is allowed and the local SSID code differs from the
			// destination; with SSID "A" and destination "B", the file is routed and is sent
			// without signing or encryption.
			return (allowRouting && !h().Equals(K()));
		}

		// Check if file is being signed or encrypted
		//
		private bool UseSecurity()
		{
			// True only at level 3 with a security level other than Pc.
			return (protocolLevel < izR.haf ? false : (securityLevel != izR.Pc ? true : false));
		}

		// Get the size of the outgoing data in kilobytes
		//
		private int GetFileSizeInKilobytes()
		{
			// The size is truncated to whole kilobytes: 5000 bytes gives 4, and PrepareStartFile
			// adds 1 to send 5. A failure to read the size is reported through FG and yields 0.
			int size;
			if (dcv != null) {
				try {
					size = (dcv.tS() / 1024);
				} catch (Exception ex) {
					FG(izR.E, "Failed to get the size of upload stream."+("(" + RBi.U(ex) + ")"));
					size = 0;
				}
			} else {
				try {
					RBz file = new RBz(sendingFileName);
					size = (int)(file.t / 1024);
				} catch (Exception ex) {
					FG(izR.E, "Failed to get the size of sending file."+("(" + RBi.U(ex) + ")"));
					size = 0;
				}
			}
			return size;
		}

		// Prepare the start file message
		//
		private void PrepareStartFile()
		{
			// Fields are reset with T and then refilled from the current settings, so values from
			// a previous file never carry over.
			outgoingFile.T();
			outgoingFile.U(virtualFileName);
			outgoingFile.e(fileDateTime, protocolLevel);
			outgoingFile.s(destination);
			outgoingFile.q(originator);
			// When data is transformed by security or compression, the format is forced to PZ, and
			// ize.T receives the same flag when computing the record length.
			outgoingFile.mT(UseSecurity() || UseCompression()?izR.PZ:recordFormat);
			outgoingFile.mp(ize.T(recordFormat, UseCompression() || UseSecurity(), maxRecordSize));
			if(sendingFileDateTime.Length > 0) outgoingFile.f(sendingFileDateTime, protocolLevel);
			// Levels other than 3 send only the size and the restart position. Level 3 also sends
			// a second size field, the security level, an mh value, the compression and Tm flags,
			// the signed-receipt request and the description.
			if(protocolLevel != haf)
			{
				outgoingFile.mv(GetFileSizeInKilobytes() + 1);
				outgoingFile.mq(restartPosition);
			}
			else
			{
				outgoingFile.mv(GetFileSizeInKilobytes() + 1);
				outgoingFile.ms(GetFileSizeInKilobytes() + 1);
				outgoingFile.mq(restartPosition);
				outgoingFile.mY(securityLevel);
				if(UseSecurity() || UseSignedReceipt())
				{
					// The mh value equals 2 times the receipt hash value plus the algorithm value
					// plus 1: 3DES gives 1, 3 or 5 and AES gives 2, 4 or 6, so AES with SHA256
					// gives 4.
					switch(encryptionAlgorithm)
					{
						case izR.Al:
						{
							if (receiptHashAlgorithm == izR.Pf)
							{
								outgoingFile.mh(1);
							}
							else if(receiptHashAlgorithm == izR.Pi)
							{
								outgoingFile.mh(3);
							}
							else if (receiptHashAlgorithm == izR.PY)
							{
								outgoingFile.mh(5);
							}
							else
							{
								throw new RBi(O, "Invalid receipt hash algorithm.");
							}
							break;
						}
						case izR.hae:
						{
							if(receiptHashAlgorithm == izR.Pf) {
								outgoingFile.mh(2);
							}
							else if(receiptHashAlgorithm == izR.Pi) {
								outgoingFile.mh(4);
							}
							else if(receiptHashAlgorithm == izR.PY) {
								outgoingFile.mh(6);
							}
							else {
								throw new RBi(O, "Invalid receipt hash algorithm.");
							}
							break;
						}
					}
				}
				else
				{
					outgoingFile.mh(0);
				}
				outgoingFile.TU(UseCompression()?1:0);
				if (UseSecurity() || UseCompression())
				{
					outgoingFile.Tm(1);
				}
				else
				{
					outgoingFile.Tm(0);
				}
				// The receipt request flag is "Y" only when UseSignedReceipt holds, that is, with
				// signedReceipt set at level 3.
				outgoingFile.mU(UseSignedReceipt()?"Y":"N");
				outgoingFile.h(fileDescription);
			}
		}

		// Validate a certificate.
		//
		private void ValidateCertificate(iTs certificate)
		{
			try
			{
				izO.h(certificate, certValidationConfig);
			}
			catch(Exception ex)
			{
				string error = RBi.U(ex);
				// With failOnUntrustedCert set, a validation error becomes an RBi with code t;
				// otherwise it is only reported through FG with the same code and the caller
				// continues.
				if(failOnUntrustedCert)
				{
					throw new RBi(t, error);
				}
				FG(t, error);
			}
		}

		// Prepare the outgoing data for sending.
		//
		private RCD PrepareOutgoingStream(RCD source)
		{
			// Routed files are sent unchanged; all other files go through EncodeFile without
			// keeping the result, so SendFile can delete the intermediate file afterwards.
			if(IsRouted())
			{
				return source;
			}
			return EncodeFile(source, "", false);
		}

		// Sign, compress and encrypt the outgoing data.
		//
		private RCD EncodeFile(RCD source, string fileName, bool keepResult)
		{
			// Applies signing, compression and encryption in that order. Each stage writes
			// basePath plus its own suffix, closes its input, deletes the previous intermediate
			// file and reopens the new one as the next source. DecodeFile reverses the order.
			string basePath = "";
			string currentFile = "";
			if( UseSecurity() || UseCompression())
			{
				// basePath is computed only when a stage will run; with no stage, currentFile
				// stays empty and the source is returned as it was.
				basePath = ize.J(tempPath, fileName, base.r);
			}
			if(UseSigning())
			{
				if(signingCert == null)
				{
					throw new RBi(izR.gzs, "No certificate was specified.");
				}
				// The signature uses the hash named by fileHashAlgorithm and the local signing
				// certificate, and it is written to the ".signed" file.
				RCB signedOutput = new RCB(basePath + ".signed");
				ROG signer = new ROG(new izN(this), new object());
				signer.Gp(GetHashAlgorithmName(fileHashAlgorithm));
				signer.eh(false);
				signer.M("IncludeHeaders=false");
				signer.M("IncludeInternalHeaders=false");
				signer.p(false);
				signer.M(signingCert);
				signer.e(source);
				signer.v((RCD) signedOutput);
				signer.g();
				// The first stage finds currentFile empty and so deletes nothing; only files this
				// method created are removed.
				source.tG();
				signedOutput.tG();
				if(currentFile.Length > 0)
				{
					RBz previous = new RBz(currentFile);
					previous.q();
				}
				currentFile = basePath + ".signed";
				source = new RCH(currentFile);
			}
			if(UseCompression())
			{
				RCD compressedOutput = new RCB(basePath + ".compressed");
				// The source is wrapped in RPm and copied in 65536-byte blocks until EF returns 0
				// or less.
				source = new RPm(source, "", null);
				int count = 0;
				byte[] buffer = new byte[65536];
				while ((count = source.EF(buffer, 0, buffer.Length)) > 0)
				{
					compressedOutput.EN(buffer, 0, count);
				}
				source.tG();
				compressedOutput.tG();
				if (currentFile.Length > 0)
				{
					RBz previous = new RBz(currentFile);
					previous.q();
				}
				currentFile = basePath + ".compressed";
				source = new RCH(currentFile);
			}
			if(UseEncryption())
			{
				if(recipientEncryptionCert == null && recipientAlternateEncryptionCert == null) {
					throw new RBi(izR.gzr, "No certificate was specified.");
				}
				RCB encryptedOutput = new RCB(basePath + ".encrypted");
				ROG encryptor = new ROG(new izN(this), new object());
				encryptor.eh(false);
				encryptor.M("IncludeHeaders=false");
				encryptor.M("IncludeInternalHeaders=false");
				encryptor.e(source);
				encryptor.v((RCD) encryptedOutput);
				// Both recipient encryption certificates are added when set, so either recipient
				// key can decrypt the result.
				if(recipientEncryptionCert != null)	encryptor.bx().Add(recipientEncryptionCert);
				if(recipientAlternateEncryptionCert != null) encryptor.bx().Add(recipientAlternateEncryptionCert);
				switch(encryptionAlgorithm)
				{
					case izR.Al:
						encryptor.f("3DES");
						break;
					case izR.hae:
						encryptor.f("AESCBC256");
						break;
					default:
						break;
				}
				encryptor.I();
				source.tG();
				encryptedOutput.tG();
				if(currentFile.Length > 0)
				{
					RBz previous = new RBz(currentFile);
					previous.q();
				}
				currentFile = basePath + ".encrypted";
				source = new RCH(currentFile);
			}
			// With keepResult, the last file is moved into its own directory as fileName plus
			// ".processed", and null is returned. Otherwise the path is recorded in
			// preparedFileName and the open stream is returned.
			if(keepResult)
			{
				source.tG();
				RBz result = new RBz(currentFile);
				RBR.o(currentFile, Path.Combine(result.g(), fileName + ".processed") );
				encodedFileName = result.bg();
				source = null;
			}
			else
			{
				preparedFileName = currentFile;
			}
			return source;
		}

		// Send a file
		//
		private void SendFile()
		{
			// Fires the start event, transforms the data, splits it into subrecords of at most 63
			// bytes inside exchange-buffer-sized "D" packets, waits for a credit message after
			// each credit window, and ends with the end event and EFID.
			bytesSent = 0;
			string dateTime = Bx();
			q(0, new string[] { sendingFileName }, virtualFileName, dateTime, outgoingFile.n(), outgoingFile.s());
			RCD source = dcv;
			try
			{
				if (source == null)
				{
					source = new RCH(sendingFileName);
				}
				// Js, TE and Jn on outgoingFile bracket the data when a signed receipt is
				// requested for a file that is not routed: every chunk placed in a packet is also
				// passed to TE.
				if (UseSignedReceipt() && !IsRouted())
				{
					outgoingFile.Js();
				}
				preparedFileName = "";
				source = PrepareOutgoingStream(source);
				// Progress events name the prepared intermediate file when one exists, and the
				// original file otherwise.
				string localFile = preparedFileName.Length > 0 ? preparedFileName : sendingFileName;
				int buffersSent = 1;
				int count = 0;
				bytesSent = recordCount = 0;
				// A record length of 0 means no fixed record size, so a 4096-byte read buffer is
				// used instead.
				int recordLength = ize.T(recordFormat, UseCompression() || UseSecurity(), maxRecordSize);
				byte[] buffer = recordLength > 0 ? new byte[recordLength] : new byte[4096];
				source = new iGC(source);
				izm packet = new izm(true);
				packet.f("D");
				while (true)
				{
					// Reading stops when kP returns a negative count; each count read is one
					// record when recordLength is nonzero.
					count = source.kP(buffer);
					if (count < 0) {
						break;
					}
					int offset = 0;
					int bufferSize = localSession.h();
					bytesSent += count;
					while (offset < count)
					{
						// A subrecord is limited both to 63 bytes and to the space left in the
						// packet; for a 100-byte read with room to spare, the subrecords are 63
						// and then 37 bytes.
						int length = Math.Min(63, count - offset);
						length = Math.Min(length, bufferSize - (packet.p() + 1));
						// With fixed records, the subrecord that reaches the end of the read
						// buffer closes the record. Without them, only the end of the last read
						// does, as reported by the iGC wrapper's v().
						bool endOfRecord = recordLength != 0 && !(offset + length < count);
						if (endOfRecord)
						{
							recordCount++;
						}
						if (recordLength == 0) {
							endOfRecord = offset + length >= count && !((iGC) source).v();
						}
						packet.n(BuildRecordHeader(endOfRecord, false, length));
						if (UseSignedReceipt() && !IsRouted()) {
							outgoingFile.TE(RHz.D(buffer, offset, length));
						}
						packet.Y(buffer, offset, length);
						offset += length;
						// A full packet is sent under the lock, the progress event reports the
						// bytes actually sent, and after every Bh() packets BG waits for a credit.
						// With 3 credits, the wait comes after packets 3, 6, 9 and so on.
						if (packet.p() >= bufferSize)
						{
							packet.D();
							lock(base.r)
							{
								SendRaw(packet.s());
							}
							int remaining = count - offset;
							this.D(0, localFile, virtualFileName, dateTime, outgoingFile.n(), outgoingFile.s(), bytesSent - remaining, RHH.kzw);
							if (buffersSent == Bh())
							{
								BG();
								buffersSent = 1;
							}
							else
							{
								buffersSent++;
							}
							packet = new izm(true);
							packet.f("D");
						}
					}
				}
				// The final partial packet goes through the same credit counting, so a credit that
				// falls due on it is also waited for.
				if(packet.p() > 1)
				{
					packet.D();
					SendRaw(packet.s());
					this.D(0, localFile, virtualFileName, dateTime, outgoingFile.n(), outgoingFile.s(), bytesSent, RHH.kzw);
					if (buffersSent == Bh())
					{
						BG();
						buffersSent = 1;
					}
					else
					{
						buffersSent++;
					}
				}
				base.p();
			}
			catch(Exception ex)
			{
				throw new RBi(m, "Error sending files specified: " + RBi.U(ex));
			}
			finally
			{
				// The source is closed and the prepared intermediate file deleted only when det is
				// set; IO errors during this cleanup are ignored.
				if (source != null && det)
				{
					try
					{
						source.tG();
						if (base.T(preparedFileName) > 0)
						{
							RBz prepared = new RBz(preparedFileName);
							prepared.q();
						}
					}
					catch (System.IO.IOException)
					{
					}
					source = null;
				}
				if (UseSignedReceipt() && !IsRouted())
				{
					outgoingFile.Jn();
				}
			}
			// The end event reports the total bytes and the JT value of outgoingFile. EFID then
			// carries recordCount and bytesSent, and its answer is handled through HandleMessage.
			f(0, sendingFileName, virtualFileName, dateTime, outgoingFile.n(), outgoingFile.s(), 0, "", bytesSent, outgoingFile.JT(), new bool[]{ true });
			SendAndWait(CmdEfid);
		}

		// Combine the record header bits
		//
		private byte BuildRecordHeader(bool endOfRecord, bool compressed, int length)
		{
			// Bit 128 marks the end of a record, bit 64 compression, and the low 6 bits the
			// length; an end-of-record subrecord of 63 bytes gives 128 + 63 = 191.
			return (byte)((endOfRecord ? 128 : 0) + (compressed ? 64 : 0) + (length & 63));
		}

		// Send a command and handle the answer
		//
		private void SendAndWait(int command)
		{
			SendCommand(command, true);
		}

		// Send a command
		//
		private void SendCommand(int command, bool waitForAnswer)
		{
			// NERP is rejected below level 2 before any packet is built.
			if(command == CmdNerp && protocolLevel < 2)
			{
				throw new RBi(izR.E, "NERPs are unsupported in protocol version 1.2 and 1.3.");
			}
			izm packet = new izm(true);
			try
			{
				switch(command)
				{
					// Start session
					case CmdSsid:
					{
						localSession.z(packet);
						break;
					}

					// Start file
					case CmdSfid:
					{
						outgoingFile.I(packet, protocolLevel);
						break;
					}

					// Change direction
					case CmdCd:
					{
						packet.f("R");
						break;
					}

					// Set credit
					case CmdCdt:
					{
						packet.f("C");
						// This CDT layout matches the credit packet HandleData builds by hand.
						packet.a("", 2, "Reserved");
						break;
					}

					// Start file positive answer
					case CmdSfpa:
					{
						// Level 3 writes a 17-digit zero field; older levels write 9 digits.
						if (protocolLevel == izR.haf) {
							packet.f("2");
							packet.I(0, 17, "");
						}
						else {
							packet.f("2");
							packet.I(0, 9, "");
						}
						break;
					}

					// Start file negative answer
					case CmdSfna:
					{
						// SFNA carries the two-character reason code, the Y or N retry flag from
						// allowRetry, and at level 3 a three-digit text length followed by the
						// text.
						packet.f("3");
						packet.f(answerReasonCode);
						packet.f(allowRetry ? "Y" : "N");
						if (protocolLevel == izR.haf)
						{
							packet.I(answerReasonText.Length, 3, "Answer Reason Length");
							packet.f(answerReasonText);
						}
						break;
					}

					// End file negative answer
					case CmdEfna:
					{
						packet.f("5");
						packet.I(99, 2, "");
						break;
					}

					// End file positive answer
					case CmdEfpa:
					{
						packet.f("4");
						packet.f(sendEndResponse ? "Y" : "N");
						// Without an end-to-end response to follow, the state marker goes straight
						// back to 2.
						if (!sendEndResponse) {
							lastCommandState = 2;
						}
						break;
					}

					// End file
					case CmdEfid:
					{
						// The record and byte counts use 17 digits each at level 3; older levels
						// use 9 and 12.
						if (protocolLevel == izR.haf) {
							packet.f("T");
							packet.I(recordCount, 17, "");
							packet.I(bytesSent, 17, "Total Sent");
						}
						else {
							packet.f("T");
							packet.I(recordCount, 9, "");
							packet.I(bytesSent, 12, "Total Sent");
						}
						break;
					}

					// Ready to receive
					case CmdRtr:
					{
						packet.f("P");
						break;
					}

					// End session
					case CmdEsid:
					{
						endSession.p(packet, protocolLevel);
						endSession.c();
						break;
					}

					// End-to-end response
					case CmdEerp:
					{
						// The receipt signing certificate is passed only when a signed receipt is
						// in use; routed files are passed as such to the builder.
						outgoingEndResponse.q(packet, protocolLevel, UseSignedReceipt()?receiptSigningCert:null, base.r, IsRouted());
						break;
					}

					// Negative end response
					case CmdNerp:
					{
						outgoingEndResponse.D(packet, protocolLevel, UseSignedReceipt()?receiptSigningCert:null, base.r, IsRouted());
						break;
					}

					// Start of secure authentication
					case CmdSecd:
					{
						packet.f("J");
						break;
					}
				}
				packet.D();
				hf(packet.s());
				LogMessage(0, packet.s());
			}
			catch(Exception ex)
			{
				// Any failure while building or sending is rethrown with code Q, which includes
				// errors from the builders above.
				throw new RBi(izR.Q, "Error building packet to send: " + RBi.U(ex));
			}
			// With waitForAnswer, the reply is awaited and dispatched through HandleMessage, so a
			// single call can run a whole exchange.
			if(waitForAnswer)
			{
				BG();
				HandleMessage();
			}
		}

		// Close the connection
		//
		private void Disconnect()
		{
			// sG runs only when a TLS mode is set; WP runs in every case.
			if(BE()) {
				sG();
			}
			WP();
		}

		// Check the start session message of the server.
		//
		private void HandleSsid()
		{
			// The server's SSID is checked in order: protocol level (only with
			// enforceProtocolVersion), SSID code, password, credits, exchange buffer and secure
			// authentication. Any mismatch throws.
			remoteSession.L(message, 0);
			if(remoteSession.EE() != BO() && enforceProtocolVersion)
			{
				// On a level mismatch, ESID reason 10 is sent before throwing; otherwise the local
				// level is lowered or raised to the server's through uR.
				endSession.M(10);
				SendCommand(CmdEsid, false);
				throw new RBi(izR.x, "Server does not support current OFTP version.");
			}
			uR(remoteSession.EE());
			if (!remoteSession.c().Equals(serverSsidCode)) {
				throw new RBi(izR.A, "Server supplied an invalid SSID code.");
			}
			if (!remoteSession.M().Equals(serverPassword)) {
				throw new RBi(izR.gzn, "Server supplied an invalid password.");
			}
			// The server may offer fewer credits than configured but not more, and its value is
			// then adopted. With 10 local credits, a server offer of 5 gives 5, while 20 throws.
			if(Bh() < remoteSession.Eu())
			{
				throw new RBi(izR.x, "OFTP protocol error.");
			}
			uP(remoteSession.Eu());
			// A smaller exchange buffer of the server is used
			if (remoteSession.h() < localSession.h()) {
				localSession.q(remoteSession.h());
			}
			// At level 3 both sides must agree on secure authentication; the message depends on
			// whether this side requested it.
			if(protocolLevel == izR.haf && z() != remoteSession.EV())
			{
				if(this.UseSecureAuthentication())
				{
					throw new RBi(izR.x, "Server does not support secure authorization.");
				}
				else
				{
					throw new RBi(izR.x, "Server requires secure authorization.");
				}
			}
		}

		// Answer an authentication challenge.
		//
		private void HandleAuthenticationChallenge()
		{
			// The challenge length comes from bytes 1 and 2, and the challenge starts at byte 3.
			// It is decrypted with the authentication certificate, with the alternate certificate
			// as a second option.
			int length = izm.M(message[1], message[2]);
			byte[] challenge = RHz.D(message, 3, length);
			ROG decryptor = new ROG(new izN(this), new object());
			try
			{
				decryptor.ei(challenge);
				decryptor.M(authenticationCert);
				decryptor.n(alternateCertificate);
				decryptor.Y();
			}
			catch (Exception ex)
			{
				string error = "Authentication failed: " + RBi.U(ex);
				// A failed decryption ends the session with ESID reason 12 and the error text,
				// then throws with code x.
				endSession.M(12);
				endSession.D(error);
				SendCommand(CmdEsid, false);
				throw new RBi(izR.x, error);
			}
			izm packet = new izm(true);
			packet.f("S");
			packet.L(decryptor.gE());
			packet.D();
			SendRaw(packet.s());
			BG();
			HandleMessage();
		}

		// Handle an incoming start file message
		//
		private void HandleStartFile()
		{
			// Parses the SFID and decides whether to accept the file: it checks the receive
			// capability, the destination and originator codes and an existing target file, and
			// offers the choice to the accept event before answering with SFPA or SFNA.
			incomingFile.c(message, 0, protocolLevel);
			answerReasonCode = "";
			answerReasonText = "";
			// When the local session cannot receive, SFNA reason 14 is sent and receiving ends
			// without a file.
			if (!localSession.Ec())
			{
				answerReasonCode = "14";
				answerReasonText = "The client cannot receive files (SSIDSR=S).";
				SendCommand(CmdSfna, true);
				receiving = false;
				return;
			}
			else if(acceptAnySfidCode)
			{
				destination = incomingFile.n();
				originator = incomingFile.s();
			}
			else
			{
				// The destination must match either the configured destination or the local SSID
				// code. A mismatch sends SFNA reason 02, ends the session and throws, while an
				// originator mismatch throws without any SFNA.
				if (!destination.Equals(incomingFile.n())	&& !localSession.c().Equals(incomingFile.n()))
				{
					answerReasonCode = "02";
					answerReasonText = "Unexpected destination.";
					SendCommand(CmdSfna, true);
					Bm();
					throw new RBi(izR.gzo, "Server returned an invalid client SFID code.");
				}
				else if(!originator.Equals(incomingFile.s()))
				{
					throw new RBi(izR.P, "Server supplied an invalid SFID code.");
				}
			}
			// Record format, size, restart position and, at level 3, the security, compression,
			// signed-receipt and description settings are copied from the SFID. They then steer
			// how WriteRecord and DecodeFile treat the data.
			recordFormat = incomingFile.JJ();
			if (recordFormat == PY || recordFormat == PB) {
				recordCount = 0;
			}
			maxRecordSize = incomingFile.Jd();
			if(protocolLevel == izR.haf)
			{
				restartPosition = incomingFile.Jx();
				securityLevel = incomingFile.JO();
				compression = incomingFile.JL() == 1;
				signedReceipt = RHz.It(incomingFile.h(), "Y");
				fileDescription = incomingFile.w();
			}
			else
			{
				restartPosition = incomingFile.Jx();
			}
			// The proposed local name joins downloadDirectory with
			// incomingFile.Tl(receivedFileNameFormat); an empty directory gives an empty name.
			receivedFileName[0] = (downloadDirectory.Length > 0 ? Path.Combine(downloadDirectory, incomingFile.Tl(receivedFileNameFormat)) : "");
			bool[] accept = { true };
			bool[] overwriteFile = { overwrite };
			int[] reasonCode = new int[1];
			string[] reasonText = { "" };
			// The accept event gets arrays, so its handler can refuse the file with a reason,
			// change the local path or change the overwrite choice.
			s(incomingFile.J(), incomingFile.TT(virtualFileDateFormat), incomingFile.n(), incomingFile.s(), accept, receivedFileName, overwriteFile, reasonCode, reasonText);
			if(UseSignedReceipt() && !IsRouted())
			{
				incomingFile.Js();
			}
			answerReasonCode = "";
			// A refusal with empty text takes the standard text for its code from ize.K.
			if (!accept[0])
			{
				answerReasonCode = ize.J(reasonCode[0]);
				answerReasonText = reasonText[0];
				if(answerReasonText == null || answerReasonText.Length == 0)
				{
					answerReasonText = ize.K(answerReasonCode);
				}
			}
			else if(base.l != null)
			{
				receivedFileName[0] = "";
			}
			else if (!(overwriteFile[0]) && (new RBz(receivedFileName[0])).w())
			{
				answerReasonCode = "13";
				answerReasonText = "File exists and overwrite is set to false.";
			}
			else if(overwriteFile[0] && (new RBz(receivedFileName[0])).w()) {
		        (new RBz(receivedFileName[0])).q();
		    }
			// A non-empty reason code sends SFNA and handles the reply; otherwise the start event
			// fires, the credit count restarts and SFPA is sent without waiting.
			if (answerReasonCode.Length > 0)
			{
				SendAndWait(CmdSfna);
				return;
			}
			q(1,receivedFileName,incomingFile.J(), incomingFile.TT(virtualFileDateFormat),incomingFile.n(),incomingFile.s());
			creditsUsed = 0;
			SendCommand(CmdSfpa, false);
		}

		// Handle a start file positive answer
		//
		private void HandleStartFileAccepted()
		{
			RHz.NL(message, 1, message.Length - 2);
		}

		// Handle a start file negative answer
		//
		private void HandleStartFileRefused()
		{
			// Bytes 1 and 2 hold the reason and byte 3 the retry flag; at level 3, bytes 4 to 6
			// give a text length followed by the text. A refusal always ends in an exception, and
			// reason 13 gets the overwrite message.
			int reason = int.Parse(RHz.NL(message, 1, 2));
			if (RHz.It(RHz.NL(message, 3, 1), "y"))
			{
				retry = true;
			}
		    if (protocolLevel == izR.haf) {
		        int reasonLength = int.Parse(RHz.NL(message, 4, 3));
		        if (reasonLength > 0)  {
		            string reasonText = RHz.NL(message, 7, reasonLength);
		            throw new RBi(izR.x, reason + ": " + reasonText);
		        }
		    }
			string error = ize.q(reason);
			if (reason == 13) {
				error = "File exists and overwrite is set to false.";
			}
			throw new RBi(izR.x, error);
		}

		// Handle an end file positive answer
		//
		private void HandleEndFileAccepted()
		{
			// A "Y" in byte 1, or the SendCDAfterEFPA setting, makes this side send a CD and
			// handle the reply.
			if (RHz.NL(message, 1, 1).Equals("Y") || sendCdAfterEfpa)  {
				SendAndWait(CmdCd);
		    }
		}

		// Handle an end-to-end response
		//
		private void HandleEndToEndResponse()
		{
			// The response's destination and originator replace the configured codes, and the T
			// event reports it with direction 0.
			incomingEndResponse.Y(message, 0, protocolLevel);
			c(incomingEndResponse.J());
			ul(incomingEndResponse.L());
		    // The hash is passed in an array, so the event handler can replace it before it is
		    // decoded and compared.
		    string[] fileHash = {incomingEndResponse.h()};
			T(incomingEndResponse.p(), incomingEndResponse.f(virtualFileDateFormat), incomingEndResponse.J(), incomingEndResponse.L(), incomingEndResponse.n(), incomingEndResponse.B(), incomingEndResponse.c(), fileHash, incomingEndResponse.R(), 0);
		    byte[] hash = RHz.v(fileHash[0]);
		    byte[] signature = incomingEndResponse.K();
			// An empty hash or a routed file skips checking. Otherwise the hash must equal
			// incomingEndResponse.w(), and the signature is verified against the recipient receipt
			// certificate.
			if (hash.Length != 0 && !IsRouted()) {
				if (!RBV.w(hash,incomingEndResponse.w())) {
					throw new RBi(O, "Received hash did not match original hash.");
				}
				ROG verifier = new ROG(new izN(this),new object());
				verifier.eh(false);
				verifier.ei(signature);
				verifier.J(recipientReceiptCert);
				verifier.w();
			}
		}

		// Handle a negative end response
		//
		private void HandleNegativeEndResponse()
		{
			incomingEndResponse.h(message, 0, protocolLevel);
			c(incomingEndResponse.J());
			ul(incomingEndResponse.L());
		    string[] fileHash = { incomingEndResponse.h() };
			T(incomingEndResponse.p(), incomingEndResponse.f(virtualFileDateFormat), incomingEndResponse.J(), incomingEndResponse.L(), incomingEndResponse.n(), incomingEndResponse.B(), incomingEndResponse.c(), fileHash, incomingEndResponse.R(), 0);
		    byte[] hash = RHz.v(fileHash[0]);
		    byte[] signature = incomingEndResponse.K();
			if (hash.Length != 0 && !IsRouted()) {
				if (!RBV.w(hash,incomingEndResponse.w())) {
					throw new RBi(O, "Received hash did not match original hash.");
				}
				ROG verifier = new ROG(new izN(this),new object());
				verifier.eh(false);
				verifier.ei(signature);
				verifier.J(recipientReceiptCert);
				verifier.w();
			}
		    if (!IsRouted()) {
				// For files that are not routed, the negative response is also reported through FG
				// with the text for its reason code.
				string error = ize.a(incomingEndResponse.B());
				FG(izR.x, error);
		    }
		}

		// Handle an end session message.
		//
		private void HandleEndSession()
		{
			// The reason sits in bytes 1 and 2. At level 3, a message longer than 6 bytes also
			// carries a three-digit length at bytes 3 to 5 and detail text from byte 6, which is
			// added in brackets.
			int reason = int.Parse(RHz.NL(message, 1, 2));
			string error = "";
			switch(reason)
			{
				case 1:
					error += "Command not recognized.";
					break;
				case 2:
					error += "Protocol violation.";
					break;
				case 3:
					error += "Invalid client SSID code.";
					break;
				case 4:
					error += "Invalid client password.";
					break;
				case 5:
					error += "Local site emergency close down.";
					break;
				case 6:
					error += "Command contained invalid data.";
					break;
				case 7:
					error += "Exchange Buffer size error.";
					break;
				case 8:
					error += "Resources not available.";
					break;
				case 9:
					error += "Timeout.";
					break;
				case 10:
					error += "Mode or capabilities incompatible.";
					break;
				case 11:
					error += "Invalid challenge response.";
					break;
				case 12:
					error += "Secure authentication requirements incompatible";
					break;
				case 99:
					error += "Unspecified OFTP protocol error.";
					break;
			}
			if (protocolLevel == izR.haf && message.Length > 6) {
				int length = int.Parse(RHz.NL(message, 3, 3));
				string detail = RHz.NL(message, 6, length);
				if (detail.Length > 0) {
					error = error + " (" + detail + ")";
				}
			}
			// Every known reason throws: 3 and 4 with their own codes, 9 with ErrorTimeout and the
			// rest with x. An unknown reason only clears receiving.
			switch(reason)
			{
				case 1:
					throw new RBi(izR.x, error);
				case 2:
					throw new RBi(izR.x, error);
				case 3:
					throw new RBi(izR.V, error);
				case 4:
					throw new RBi(izR.gzp, error);
				case 5:
					throw new RBi(izR.x, error);
				case 6:
					throw new RBi(izR.x, error);
				case 7:
					throw new RBi(izR.x, error);
				case 8:
					throw new RBi(izR.x, error);
				case 9:
					throw new RBi(ErrorTimeout, error);
				case 10:
					throw new RBi(izR.x, error);
				case 11:
					throw new RBi(izR.x, error);
				case 12:
					throw new RBi(izR.x, error);
				case 99:
					throw new RBi(izR.x, error);
				default:
					receiving = false;
					break;
			}
		}

		// Handle an end file negative answer.
		//
		private void HandleEndFileRefused()
		{
			// The text starts with the reason, for example "[EFNA:4] ", followed by the standard
			// text for that code and, at level 3, any detail. The method always throws after
			// clearing receiving.
			int reason = int.Parse(RHz.NL(message, 1, 2));
			string error = "[EFNA:" + reason.ToString() + "] ";
			error += ize.w(reason);
			if (protocolLevel == izR.haf && message.Length > 6) {
				int length = int.Parse(RHz.NL(message, 3, 3));
				string detail = RHz.NL(message, 6, length);
				if (detail.Length > 0) {
					error = error + " (" + detail + ")";
				}
			}
			receiving = false;
			throw new RBi(izR.x, error);
		}

		// Get the length of a subrecord
		//
		private static int GetRecordLength(byte[] header)
		{
			// Keeps the low six bits of a subrecord header byte; 191 (end-of-record flag plus 63)
			// gives 63 and 133 gives 5.
			return ((short) (header[0] & 255) & 63);
		}

		// Process incoming file data
		//
		private void HandleData()
		{
			// Writing into an existing local file is refused when no stream is involved and
			// overwrite is off.
			if(receiveStream == null && base.l == null && receiveStream == null && !overwrite && receivedFileName[0].Length > 0 && (new RBz(receivedFileName[0])).w() ) {
				throw new RBi(izR.gzq, "Local file exists and overwrite is set to false.");
			}

			creditsUsed++;
			int position = 1;
			// Each subrecord is a header byte followed by its data, so position moves by 1 plus
			// the length until the body ends.
			while (position < message.Length)
			{
				int length = GetRecordLength(RHz.D(message,position,1));
				position++;
				if(UseSignedReceipt() && !IsRouted())
				{
					incomingFile.TE(RHz.D(message, position, length));
				}
				WriteRecord(message, position, length);
				position += length;

				// Count the records of fixed and variable formats
				if (!UseSecurity() && !UseCompression()) {
					if (recordFormat == PY || recordFormat == PB) {
						recordCount++;
					}
				}
			}
			// After Bh() DATA messages, a credit packet is sent and the count starts again, which
			// lets the sender continue.
			if(creditsUsed >= Bh())
			{
				try
				{
					izm packet = new izm(true);
					packet.f("C");
					packet.a("",2,"Reserved");
					packet.D();
					SendRaw(packet.s());
					creditsUsed = 0;
				}
				catch(Exception ex)
				{
					throw new RBi(izR.Q, "Error sending packet: " + RBi.U(ex));
				}
			}
		}

		// Process end of incoming file
		//
		private void HandleEndFile()
		{
			// Finishes a received file: closes the stream, decodes a temporary file, fires the end
			// event, and sets fileReceived while clearing receiving so that the receive loop can
			// respond.
			if(UseSignedReceipt() && !IsRouted())
			{
				incomingFile.Jn();
			}
			try {
		        if (receiveStream != null)
		        {
		            receiveStream.tG();
		        } else if (base.l != null && det) {
		            base.l.tG();
		        }
		        receiveStream = null;

		        if (receivedTempFile.Length > 0)
				{
		            DecodeFile(receivedFileName[0], receivedTempFile);
				}
			}
			catch (Exception ex) {
				FG(izR.m, "Error closing file: " + RBi.U(ex));
				throw new RBi(izR.m, "Error closing file: " + RBi.U(ex));
		    }
			// Reset to true before the event, so each file answers with an end-to-end response
			// unless the handler clears respond[0].
			sendEndResponse = true;
			bool[] respond = {sendEndResponse};
			f(1, receivedFileName[0], incomingFile.J(), incomingFile.TT(virtualFileDateFormat), incomingFile.n(), incomingFile.s(), outgoingEndResponse.B(), outgoingEndResponse.c(), bytesReceived, incomingFile.JT(), respond);
			
			sendEndResponse = respond[0];
			// The X event fires only when incomingFile.JP() is true and the file was addressed to
			// the local SSID code.
			if(incomingFile.JP() && incomingFile.n().Equals(localSession.c()))
			{
				X(receivedFileName[0], incomingFile.Jr());
			}	
			fileReceived = true;
			receiving = false;
			RBR.s(base.r);
		}

		// Decrypt, decompress and verify a received file
		//
		private string DecodeFile(string fileName, string sourceFile)
		{
			// Reverses EncodeFile: decrypt, then decompress, then verify, each into a new
			// temporary file. A failed stage stores a reason code in outgoingEndResponse and sets
			// failed so that later stages are skipped.
			RCH input = null;
			RCB output = null;
			bool failed = false;
			string decryptedFile = "";
			string decompressedFile = "";
			string verifiedFile = "";
			try
			{
				if (UseEncryption())
				{
					try
					{
						// On success the source file is deleted and the stage output becomes the
						// new source.
						decryptedFile = ize.J(tempPath, fileName + ".decrypted", base.r);
						ROG decryptor = new ROG(new izN(this), new object());
						decryptor.M(decryptionCert);
						decryptor.n(alternateCertificate);
						decryptor.en(sourceFile);
						decryptor.ey(decryptedFile);
						decryptor.Y();
						RBz source = new RBz(sourceFile);
						source.q();
						sourceFile = decryptedFile;
					}
					catch (Exception ex)
					{
						outgoingEndResponse.dc(ReasonDecryptionFailed);
						outgoingEndResponse.g(ize.a(ReasonDecryptionFailed));
						FG(izR.x, ReasonDecryptionFailed + ":" + ize.a(ReasonDecryptionFailed) + " (" + RBi.U(ex) + ")");
						failed = true;
					}
					finally
					{
						// An output that was not adopted as the new source is deleted here, which
						// covers failed stages.
						if (!(sourceFile.Equals(decryptedFile)))
						{
							ize.D(decryptedFile);
						}
					}
				}
				if (!failed && UseCompression())
				{
					try
					{
						decompressedFile = ize.J(tempPath, fileName + ".decompressed", base.r);
						input = new RCH(sourceFile);
						output = new RCB(decompressedFile);
						RPD decoder = new RPD(null, base.r, output, true);
						decoder.kE(tP());
						decoder.w(false);
						decoder.Jx(false);
						decoder.L("Content-Type: application/pkcs7-mime; smime-type=compressed-data;", input);
						input.tG();
						input = null;
						output.tG();
						output = null;
						RBz source = new RBz(sourceFile);
						source.q();
						sourceFile = decompressedFile;
					}
					catch(Exception ex)
					{
						outgoingEndResponse.dc(ReasonDecompressionFailed);
						outgoingEndResponse.g(ize.a(ReasonDecompressionFailed));
						FG(izR.x, ReasonDecompressionFailed + ":" + ize.a(ReasonDecompressionFailed) + " (" + RBi.U(ex) + ")");
						failed = true;
					}
					finally
					{
						if (input != null)
						{
							try
							{
								input.tG();
								input = null;
							}
							catch(System.IO.IOException)
							{
							}
						}
						if (output != null)
						{
							try
							{
								output.tG();
								output = null;
							}
							catch(System.IO.IOException)
							{
							}
						}
						if (!(sourceFile.Equals(decompressedFile)))
						{
							ize.D(decompressedFile);
						}
					}
				}
				// Both recipient verification certificates are offered when set, so a signature
				// from either key is accepted.
				if (!failed && UseSigning())
				{
					try
					{
						verifiedFile = ize.J(tempPath, fileName + ".verified", base.r);
						input = new RCH(sourceFile);
						output = new RCB(verifiedFile);
						ROG verifier = new ROG(new izN(this), new object());
						if(recipientAlternateVerificationCert != null) verifier.L().Add(recipientAlternateVerificationCert);
						if(recipientVerificationCert != null) verifier.L().Add(recipientVerificationCert);
						verifier.e(input);
						verifier.v((RCD)output);
						verifier.w();
						input.tG();
						input = null;
						output.tG();
						output = null;
						RBz source = new RBz(sourceFile);
						source.q();
						sourceFile = verifiedFile;
					}
					catch(Exception ex)
					{
						outgoingEndResponse.dc(ReasonSignatureFailed);
						outgoingEndResponse.g(ize.a(ReasonSignatureFailed));
						FG(izR.x, ReasonSignatureFailed + ":" + ize.a(ReasonSignatureFailed) + " (" + RBi.U(ex) + ")");
						failed = true;
					}
					finally
					{
						if (input != null)
						{
							try
							{
								input.tG();
								input = null;
							}
							catch(System.IO.IOException)
							{
							}
						}
						if (output != null)
						{
							try
							{
								output.tG();
								output = null;
							}
							catch(System.IO.IOException)
							{
							}
						}
						if (!(sourceFile.Equals(verifiedFile)))
						{
							ize.D(verifiedFile);
						}
					}
				}
				// With a failed stage, the remaining file is deleted only under DeleteOnError.
				// Otherwise the result is moved to fileName, after deleting any existing file when
				// overwrite is set, and a failed move throws with code m.
				if( UseSecurity() || UseCompression())
				{
					if(failed)
					{
						if(deleteOnError)
						{
							RBz source = new RBz(sourceFile);
							source.q();
						}
					}
					else
					{
						if(overwrite)
						{
							RBz existing = new RBz(fileName);
							existing.q();
						}
						if(!RBR.o(sourceFile, fileName))
						{
							FG(izR.m, "Error processing file: Failed to move the result file from '" + sourceFile + "' to '" + fileName + "'.");
							throw new RBi(izR.m, "Error processing file: Failed to move the result file from '" + sourceFile + "' to '" + fileName + "'.");
						}
					}
				}
			}
			catch(Exception ex)
			{
				FG(izR.m, "Error processing file: " + RBi.U(ex));
				throw new RBi(izR.m, "Error processing file: " + RBi.U(ex));
			}
			return fileName;
		}

		// Write record data to the destination
		//
		private void WriteRecord(byte[] data, int offset, int length)
		{
			try
			{
				// On the first write of a file, a stream set through uG is wrapped in an RPD
				// decoder that decrypts, decompresses and verifies only for files that are not
				// routed.
				if(receiveStream == null && base.l != null)
				{
					RPD decoder = new RPD(new izN(this), base.r, base.l);
					decoder.kE(tP());
					decoder.w(!IsRouted() && UseEncryption());
					decoder.h(!IsRouted() && UseCompression());
					decoder.Jx(!IsRouted() && UseSigning());
					decoder.Y(decryptionCert);
					decoder.L(alternateCertificate);
					if(recipientAlternateVerificationCert != null) decoder.JG(recipientAlternateVerificationCert);
					if(recipientVerificationCert != null) decoder.JG(recipientVerificationCert);
					decoder.JJ(false);
					receiveStream = new izG(decoder, det);
				}
				// Without a stream, data goes to receivedFileName[0], or to a ".tmp" file when it
				// still needs decoding; bytesReceived restarts here for each file.
				if (receiveStream == null && receivedFileName[0].Length > 0)
				{
					bytesReceived = 0;
					string targetFile = receivedFileName[0];
					if ((UseSecurity() || UseCompression()) && !IsRouted())
					{
						targetFile = ize.J(tempPath, targetFile + ".tmp", base.r);
						receivedTempFile = targetFile;
					}
					else
					{
						receivedTempFile = "";
					}
					receiveStream = new RCB(targetFile);
				}
				// The progress event reports the running byte count together with a copy of this
				// subrecord's data.
				bytesReceived += length;
				string localFile = receivedTempFile.Length > 0 ? receivedTempFile : receivedFileName[0];
				D(1, localFile, incomingFile.J(), incomingFile.TT(virtualFileDateFormat), incomingFile.n(), incomingFile.s(), bytesReceived, RHz.D(data,offset,length));
				if (receiveStream != null)
				{
					receiveStream.EN(data, offset, length);
				}
			}
			catch (Exception ex)
			{
				FG(izR.m, "Error writing data to file: " + RBi.U(ex));
				throw new RBi(izR.m, "Error writing data to file: " + RBi.U(ex));
			}
		}

		// Receive incoming OFTP messages.
		//
		public override void GW(byte[] data, bool last)
		{
			try
			{
				// GW is fed chunks whose size it asked for through hp. A header value of 10
				// creates a 6-byte body array and asks for 6 more bytes, while a value of 4 means
				// an empty body and starts a new header.
				switch(readState)
				{
					case ReadingHeader:
					{
						RBH.Y(data, 0, header, headerBytesRead, data.Length);
						headerBytesRead += data.Length;
						if(headerBytesRead < header.Length)
						{
							hp(header.Length - headerBytesRead);
						}
						else
						{
							int length = RHz.L(header, 1, 3);
							if (!(length - headerBytesRead == 0))
							{
								message = new byte[length - headerBytesRead];
								hp(length - headerBytesRead);
								bodyBytesRead = 0;
								readState = ReadingBody;
							}
							else
							{
								hp(HeaderLength);
								headerBytesRead = 0;
							}
						}
						break;
					}
					case ReadingBody:
					{
						RBH.Y(data, 0, message, bodyBytesRead, data.Length);
						bodyBytesRead += data.Length;
						if(bodyBytesRead < message.Length)
						{
							hp(message.Length - bodyBytesRead);
						}
						else
						{
							// DATA is handled before the message is logged, EFID after it, and
							// waitingForMessage is cleared only after both, so BG resumes with
							// their effects done.
							if (message[0] == CmdData)
							{
								HandleData();
							}
							hp(HeaderLength);
							readState = ReadingHeader;
							LogMessage(1, message);

							// Process end of file immediately
							if (message[0] == CmdEfid)
							{
								HandleEndFile();
							}

							headerBytesRead = 0;
							waitingForMessage = false;
							// During an operation, an ESID is handled here and not by the
							// operation's code; the exception from HandleEndSession goes to kZ.
							if(inOperation && message[0] == CmdEsid)
							{
								Disconnect();
								HandleEndSession();
							}
						}
						break;
					}
				}
			}
			catch(Exception ex)
			{
				// Exceptions are not allowed to leave GW; they are wrapped as RBi when needed and
				// passed to kZ.
				this.kZ(ex is RBi ? (RBi) ex : new RBi(ex) );
			}
			RBR.s(base.r);
		}

		// Abort operation.
		//
		public override void mZ(int code, string description)
		{
			// An open receive stream is closed quietly before the base class handles the abort; a
			// stream set through uG is closed only when det is set.
			if (receiveStream != null)
			{
				try
				{
					receiveStream.tG();
				}
				catch (Exception)
				{
				}
				receiveStream = null;
			}
			else if (base.l != null && det)
			{
				try
				{
					base.l.tG();
				}
				catch (Exception)
				{
				}
			}
			base.mZ(code, description);
		}

		// Log a sent or received message.
		//
		private void LogMessage(int direction, byte[] data)
		{
		    
			// Get the command
			int command = direction == 0 ? data[4] : data[0];
		    
		    // Check if the message was received
		    bool received = (direction == 1);
		    
		    // Sent packets carry the command at index 4 after their header, received bodies at
		    // index 0. Commands not listed below are neither logged nor used to update
		    // lastCommandState.
		    switch(command)
		    {
				case CmdSsrm:
		            lastCommandState = 1;
		            break;

				case CmdSsid:
					if (received)
					{
						lastCommandState = 2;
					}
		            break;

				case CmdSfid:
					lastCommandState = 3;
		            break;

				case CmdSfpa:
					lastCommandState = 4;
		            break;

				case CmdSfna:
					lastCommandState = 9;
					FG(izR.gzt, "File was not accepted by the destination.");
		            break;

				case CmdEfid:
					lastCommandState = 5;
		            break;

				case CmdEfpa:
					lastCommandState = 6;
		            break;

				case CmdEfna:
					lastCommandState = 6;
					FG(izR.gzt, "File was not successfully received by the destination.");
		            break;

				case CmdEsid:
					lastCommandState = 8;
		            break;

				case CmdEerp:
					lastCommandState = 7;
		            break;

				case CmdNerp:
					lastCommandState = 7;
					if (received)
					{
						FG(izR.gzt, "The file was not processed successfully by the destination.");
					}
		            break;

				case CmdAuch:
				case CmdCdt:
				case CmdData:
				case CmdSecd:
				case CmdRtr:
				case CmdCd:
				case CmdAurp:
					break;

				// Not logged
		        default:
		            return;
			}
			// Received bodies get the stored header put back in front, so both directions are
			// logged in the same layout.
			byte[] logData = data;
			if (direction == 1) {
				logData = new byte[data.Length + header.Length];
				RBH.Y(header, 0, logData, 0, header.Length);
				RBH.Y(data, 0, logData, header.Length, data.Length);
			}
			// When Wi() holds, the logged SSID is masked by NR before it is formatted.
			if(Wi() && command == CmdSsid)
			{
				logData = NR(logData);
			}
			if(friendlyLogFormat)
			{
				logData = No(logData);
			}
			D(direction, logData, command, ize.U(command));
			// The speaker toggle happens after logging, so a CD flips the role whether it was sent
			// or received.
			if(command == CmdCd)
			{
				ToggleSpeaker();
			}
		}

		/// <summary>
		/// This wrapper, like FG, f, q and the eight-argument D, fires nothing while lan is set. X,
		/// s and the four-argument D do not check lan.
		/// </summary>
		public void T(string virtualFile, string dateTime, string destinationCode, string originatorCode, string creator, int reasonCode, string reasonText, string[] fileHash, string signature, int direction)
		{
			if(lan != null)
				return;
			if(eventSink != null)
			{
				eventSink.O(virtualFile, dateTime, destinationCode, originatorCode, creator, reasonCode, reasonText, fileHash, signature, direction);
			}
		}

		public override void FG(int code, string description)
		{
			if(lan != null)
				return;
			if(eventSink != null)
			{
				eventSink.rO(code, description);
			}
		}

		public void f(int direction, string localFile, string virtualFile, string dateTime, string destinationCode, string originatorCode, int reasonCode, string reasonText, long bytes, string fileHash, bool[] respond)
		{
			if(lan != null)
				return;
			if(eventSink != null)
			{
				eventSink.C(direction, localFile, virtualFile, dateTime, destinationCode, originatorCode, reasonCode, reasonText, bytes, fileHash, respond);
			}
		}

		public void q(int direction, string[] localFile, string virtualFile, string dateTime, string destinationCode, string originatorCode)
		{
			if(lan != null)
				return;
			if(eventSink != null)
			{
				eventSink.CP(direction, localFile, virtualFile, dateTime, destinationCode, originatorCode);
			}
		}

		public void D(int direction, string localFile, string virtualFile, string dateTime, string destinationCode, string originatorCode, long bytesTransferred, byte[] data)
		{
			if(lan != null)
				return;
			if(eventSink != null)
			{
				eventSink.k(direction, localFile, virtualFile, dateTime, destinationCode, originatorCode, bytesTransferred, data);
			}
		}

		public void X(string localFile, int value)
		{
		    if (eventSink != null) {
				eventSink.rr(localFile,value);
		    }
		}

		public void s(string virtualFile, string dateTime, string destinationCode, string originatorCode, bool[] accept, string[] localFile, bool[] overwriteFile, int[] reasonCode, string[] reasonText)
		{
		    if (eventSink != null) {
				eventSink.A(virtualFile, dateTime, destinationCode, originatorCode, accept, localFile, overwriteFile, reasonCode, reasonText);
		    }
		}

		public void D(int direction, byte[] data, int command, string commandName)
		{
			if(eventSink != null)
			{
				eventSink.Wt(direction, data, command, commandName);
			}
		}

		// Mask the password of a start session message.
		//
		public static byte[] NR(byte[] data) {
		    // Works on a copy and overwrites bytes 31 to 38 with '*'; data shorter than 39 bytes
		    // throws an index exception.
		    byte[] masked = new byte[data.Length];
			RBH.Y(data, 0, masked, 0, masked.Length);
		    for (int index = 0; index < 8; index++) {
		        masked[31 + index] = (byte)'*';
		    }
		    return masked;
		}

		public static byte[] No(byte[] data)
		{
			// Formats the raw bytes through RBx for the friendly log format; the input array is
			// not changed here.
			RBx formatter = new RBx();
			formatter.GJ(data);
			return formatter.X();
		}
	}
}
