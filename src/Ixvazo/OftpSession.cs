/*
 * Runs one OFTP (Odette File Transfer Protocol) connection for a server. It assembles incoming
 * bytes into packets, dispatches each one on its command byte, and sends the matching replies for
 * session start, authentication challenges, file headers, data, end of file, receipts and session
 * end. OnDataReceived feeds HandlePacket, while public calls such as BeginSendFile, RunReceiveLoop
 * and SendReceiptAndWait drive outgoing work through RequestState and ProcessState under the
 * shared SyncLock. TrackPacket sees every packet sent or received: it updates protocolPhase and
 * flips isSpeaker on each CD, and IsReadyToReceive (speaker and phase 2) gates new sends. Outgoing
 * files pass through EncodeStream (sign, compress, encrypt), incoming ones through
 * DecodeReceivedFile in the reverse order, and each visible step is reported to the server through
 * the Raise methods, tagged with this connection's id.
 */
namespace Ixvazo {
internal sealed class OftpSession : SocketConnection {
    /// <summary>
    /// Error codes carried by PgpException and WriteTokenCode. Several throw sites below pass the
    /// literal numbers (671, 679, 687, 688, 689) rather than these names, so changing a constant's
    /// value does not change those sites.
    /// </summary>
    public const int ProtocolErrorCode = 671;
    public const int SessionErrorCode = 672;
    public const int TimeoutErrorCode = 673;
    public const int AuthErrorCode = 674;
    public const int SsidErrorCode = 675;
    public const int ResourceErrorCode = 676;
    public const int PasswordErrorCode = 677;
    public const int PacketErrorCode = 678;
    public const int FileIoErrorCode = 679;
    public const int FileEncodeErrorCode = 680;
    public const int LocalFileExistsCode = 681;
    public const int ArgumentErrorCode = 682;
    public const int HashErrorCode = 683;
    public const int CompressErrorCode = 684;
    public const int NoEncryptCertCode = 685;
    public const int NoCertificateCode = 686;
    public const int NotReadyCode = 687;
    public const int ProtocolVersionCode = 688;
    public const int SecurityCertCode = 689;
    public const int ReceiptErrorCode = 690;
    public const int FileSizeErrorCode = 691;
    /// <summary>
    /// Values for currentState, passed to RequestState. ProcessState sets the requested value and
    /// restores the previous one in its finally block, so the field is non-zero only while a
    /// request is running; IsIdle tests exactly that.
    /// </summary>
    private const int StateNone = 0;
    private const int StateIdle = 1;
    private const int StateSendHeader = 2;
    private const int StateListen = 3;
    private const int StateSendReceipt = 4;
    private const int StateReady = 5;
    private const int StateInterrupt = 6;
    private const int StateSendFile = 7;
    private const int StateEndSession = 8;
    /// <summary>
    /// Command values compared with packet[4], the byte after the 4-byte length header, and passed
    /// to SendCommand. Where SendCommand writes the command letter itself, the value is that
    /// letter's ASCII code: CommandCd 82 is 'R', CommandRtr 80 is 'P', CommandEfid 84 is 'T'.
    /// CommandReadyMessage is only a selector, and the ready text starts with 'I' (73), which
    /// TrackPacket reads as CommandSsrm.
    /// </summary>
    private const int CommandReadyMessage = 22;
    private const int CommandSfpa = 50;
    private const int CommandSfna = 51;
    private const int CommandEfpa = 52;
    private const int CommandEfna = 53;
    private const int CommandAuch = 65;
    private const int CommandCdt = 67;
    private const int CommandData = 68;
    private const int CommandEerp = 69;
    private const int CommandEsid = 70;
    private const int CommandSfid = 72;
    private const int CommandSsrm = 73;
    private const int CommandSecd = 74;
    private const int CommandNerp = 78;
    private const int CommandRtr = 80;
    private const int CommandCd = 82;
    private const int CommandAurp = 83;
    private const int CommandEfid = 84;
    private const int CommandSsid = 88;
    public const int ResultOk = 0;
    public const int ResultFailed = 1;
    public const int ResultPending = 2;
    public const int ResultWarning = 3;
    /// <summary>
    /// Hash ids accepted by SetReceiptHashAlgorithm and SetFileHashAlgorithm (range 0 to 2) and
    /// turned into names by GetHashAlgorithmName.
    /// </summary>
    public const int HashSha1 = 0;
    public const int HashSha256 = 1;
    public const int HashSha512 = 2;
    /// <summary>
    /// SetSecureMode picks one of these ports; the constructor starts with the plain one.
    /// </summary>
    private const int DefaultPort = 3305;
    private const int SecurePort = 6619;
    /// <summary>
    /// securityLevel values as the Is*Active helpers read them: 1 and 3 turn on encryption, 2 and 3
    /// turn on signing, 0 turns on neither.
    /// </summary>
    public const int SecurityModeNone = 0;
    public const int SecurityModeSign = 1;
    public const int SecurityModeEncrypt = 2;
    public const int SecurityModeSignEncrypt = 3;
    public const int DirectionSend = 0;
    public const int DirectionReceive = 1;
    public const int ReceiptTypeNone = 0;
    public const int ReceiptTypeSent = 1;
    public const int ReceiptTypeSigned = 2;
    /// <summary>
    /// recordFormat values; ApplyConfigProperty maps them to the letters U, T, F and V, and formats
    /// 2 and 3 are the ones for which records are counted.
    /// </summary>
    public const int RecordFormatUnstructured = 0;
    public const int RecordFormatText = 1;
    public const int RecordFormatFixed = 2;
    public const int RecordFormatVariable = 3;
    /// <summary>
    /// ProcessStartSession rejects a remote credit above this with a protocol error.
    /// </summary>
    public const int MaxCreditCount = 999;
    /// <summary>
    /// Owning server, used for settings and events. The certificate-role helpers, IsRouting and
    /// IsSimplifiedTransferEvent return fallback values when it is null.
    /// </summary>
    private OftpServer server;
    /// <summary>
    /// packetOffset, headerOffset and readPhase hold the framing state of OnDataReceived: phase 0
    /// fills header at headerOffset, phase 1 fills packet at packetOffset.
    /// </summary>
    private int packetOffset;
    private int headerOffset;
    private int readPhase;
    /// <summary>
    /// Last complete received packet, 4-byte length header included, with the command byte at index
    /// 4. The Process* parsers read fixed offsets from it, and ProcessState reads packet[4] right
    /// after sending to see the latest received command.
    /// </summary>
    private byte[] packet = SecurityProvider.EmptyBytes;
    private byte[] header = new byte[4];
    /// <summary>
    /// The random bytes sent in the last authentication challenge; the AURP case compares the
    /// peer's answer with them.
    /// </summary>
    private byte[] challenge = SecurityProvider.EmptyBytes;
    /// <summary>
    /// Level 3 is the only one the checks treat as OFTP 2.0: below 3, compression, signing,
    /// encryption and signed receipts stay off and the extended packet fields are left out; below
    /// 2, SendCommand refuses NERP.
    /// </summary>
    private int protocolVersion = 3;
    private int currentState;
    private int encryptionAlgorithm;
    private int receiptHashAlgorithm;
    private int securityLevel;
    private bool compress;
    private bool overwrite;
    /// <summary>
    /// Cleared by packet handlers to end the wait in RunReceiveLoop and in the StateListen case.
    /// </summary>
    private bool receiving;
    private bool fileReceived;
    private bool signedReceipt;
    /// <summary>
    /// Flipped by ToggleSpeaker each time a CD is sent or received, so it tracks which side may
    /// send commands.
    /// </summary>
    private bool isSpeaker;
    /// <summary>
    /// receivingFile and sendingFile mark a transfer in progress; StateInterrupt clears one of them
    /// to stop it.
    /// </summary>
    private bool receivingFile;
    private bool sendingFile;
    /// <summary>
    /// Starts true and is reset to true before each FileComplete event, whose handler may set it
    /// false; it chooses the Y or N of EFPA and whether a receipt is sent after the file.
    /// </summary>
    private bool fileAccepted = true;
    private bool ackEnabled = true;
    /// <summary>
    /// Set by the RTR case of HandlePacket; SendReceiptAndWait waits for it.
    /// </summary>
    private bool rtrReceived;
    private string encodedFilePath = "";
    private string processedFilePath = "";
    private string virtualFileName = "";
    private string originator = "";
    private string tempPath = "";
    private string receiveDirectory = ".";
    /// <summary>
    /// One-element array passed to event handlers so they can replace the local target path;
    /// element 0 is the file written for the current incoming transfer, or empty when no file is
    /// written.
    /// </summary>
    private string[] receiveFilePaths = new string[1];
    /// <summary>
    /// Non-empty while incoming data is written to a temporary file that FinishReceivedFile must
    /// decode into receiveFilePaths[0].
    /// </summary>
    private string tempReceiveFile = "";
    private string fileDescription = "";
    private string sendFilePath = "";
    private string sendFileName = "";
    /// <summary>
    /// Data packets received since the last CDT credit packet; ProcessData compares it with the
    /// credit count.
    /// </summary>
    private int dataBufferCount;
    private int maxRecordSize;
    private int recordCount;
    private int restartPosition;
    private int recordFormat;
    private long bytesSent;
    private long bytesReceived;
    private ByteStream2 receiveStream;
    private CertificateManager2 encryptCertificate;
    private CertificateManager2 verifyCertificate;
    private CertificateManager2 receiptCertificate;
    private CertificateManager2 authCertificate;
    private CertificateManager2 rolloverEncryptCertificate;
    private CertificateManager2 rolloverVerifyCertificate;
    private string sendingFileDateTime = "";
    private FileHeader outgoingHeader = new FileHeader();
    private FileHeader incomingHeader = new FileHeader();
    private SessionInfo localSession = new SessionInfo();
    private SessionInfo remoteSession = new SessionInfo();
    private FileRecord outgoingReceipt = new FileRecord();
    private FileRecord incomingReceipt = new FileRecord();
    private ErrorRecord endSessionRecord = new ErrorRecord();
    /// <summary>
    /// Store, store type, password and subject for each certificate role, written by the SetTarget*
    /// methods through targetIndex and read by GetTargetCertificate; a null store means the role
    /// has no local setting.
    /// </summary>
    private string decryptStore;
    private int decryptStoreType;
    private string decryptStorePassword;
    private string decryptSubject;
    private string rolloverStore;
    private int rolloverStoreType;
    private string rolloverStorePassword;
    private string rolloverSubject;
    private string receiptStore;
    private int receiptStoreType;
    private string receiptStorePassword;
    private string receiptSubject;
    private string signStore;
    private int signStoreType;
    private string signStorePassword;
    private string signSubject;
    private string authStore;
    private int authStoreType;
    private string authStorePassword;
    private string authSubject;
    /// <summary>
    /// Role selected for the SetTarget* setters: 0 sets the auth, decrypt, sign and receipt roles
    /// together, 1 to 4 set one of them, 10 sets the rollover role.
    /// </summary>
    private int targetIndex;
    private SyndicationDate fileDateTime;
    private string remoteSsid = "";
    private string remotePassword = "";
    private string answerReasonCode = "";
    private string answerReasonText = "";
    private int fileHashAlgorithm = 1;
    private bool answerRetry;
    private bool retryRequested;
    /// <summary>
    /// Set by TrackPacket from the commands seen: 1 after the ready message, 2 after this side
    /// sends SSID, 3 SFID, 4 SFPA, 5 EFID, 6 EFPA or EFNA, 7 EERP or NERP, 8 ESID, 9 SFNA.
    /// ToggleSpeaker and an EFPA with N put it back to 2.
    /// </summary>
    private int protocolPhase;
    /// <summary>
    /// Outgoing data comes from uploadStream, else uploadData, else the file at sendFilePath;
    /// incoming data goes to downloadStream when it is set instead of to a file.
    /// </summary>
    private ByteStream2 uploadStream;
    private byte[] uploadData;
    private ByteStream2 downloadStream;
    /// <summary>
    /// Raw certificate bytes, password, store type and subject that SetCertificateSubject loads
    /// into a certificate.
    /// </summary>
    private byte[] certificateBytes = SecurityProvider.EmptyBytes;
    private string certificatePassword = "";
    private int certificateStoreType;
    private string certificateSubject = "";
    private string receiveFileTemplate;
    /// <summary>
    /// The reader starts by asking for 4 bytes, the length header of the first packet, and the
    /// remote port starts at 3305.
    /// </summary>
    internal OftpSession(OftpServer oftpServer, System.Net.Sockets.Socket socket, object syncLock, string id) : base(oftpServer, socket, syncLock, id) {
        server = oftpServer;
        SetMaxLineLength(4);
        this.SetRemotePort(DefaultPort);
        this.Reset();
    }
    public override void SetStream(ByteStream2 value) {
        uploadStream = value;
    }
    public void SetSourceStream(ByteStream2 stream) {
        downloadStream = stream;
    }
    public void SetUploadData(byte[] bytes) {
        uploadData = StringHelper.CopyBytes(bytes);
    }
    public FileHeader GetIncomingHeader() {
        return incomingHeader;
    }
    public SessionInfo GetLocalSession() {
        return localSession;
    }
    public SessionInfo GetRemoteSession() {
        return remoteSession;
    }
    public int GetTargetIndex() {
        return targetIndex;
    }
    public void SetTargetIndex(int index) {
        targetIndex = index;
    }
    /// <summary>
    /// Builds a new certificate from the stored settings of a role each time it is called: 0 and 1
    /// both read the auth store, 2 decrypt, 3 sign, 4 receipt, 10 rollover. When no store is set it
    /// falls back to server.GetFileBySlot(role); a built one is passed to
    /// server.ApplyTransferRecord. With no server and no store the result is null.
    /// </summary>
    public CertificateManager2 GetTargetCertificate(int role) {
        CertificateManager2 ao = null;
        switch (role) {
            case 0:
                if (authStore != null) {
                    ao = new CertificateManager2(authStoreType, authStore, authStorePassword, authSubject);
                }
                break;
            case 1:
                if (authStore != null) {
                    ao = new CertificateManager2(authStoreType, authStore, authStorePassword, authSubject);
                }
                break;
            case 2:
                if (decryptStore != null) {
                    ao = new CertificateManager2(decryptStoreType, decryptStore, decryptStorePassword, decryptSubject);
                }
                break;
            case 3:
                if (signStore != null) {
                    ao = new CertificateManager2(signStoreType, signStore, signStorePassword, signSubject);
                }
                break;
            case 4:
                if (receiptStore != null) {
                    ao = new CertificateManager2(receiptStoreType, receiptStore, receiptStorePassword, receiptSubject);
                }
                break;
            case 10:
                if (rolloverStore != null) {
                    ao = new CertificateManager2(rolloverStoreType, rolloverStore, rolloverStorePassword, rolloverSubject);
                }
                break;
        }
        if (server != null) {
            if (ao == null) {
                ao = server.GetFileBySlot(role);
            } else {
                server.ApplyTransferRecord(ao);
            }
        }
        return ao;
    }
    /// <summary>
    /// Stores the value for the role chosen by targetIndex. Index 0 writes the auth, decrypt, sign
    /// and receipt settings at once and clears the rollover one; an index not listed changes
    /// nothing. The next three setters follow the same pattern.
    /// </summary>
    public void SetTargetStore(string store) {
        switch (targetIndex) {
            case 0:
                authStore = decryptStore = signStore = receiptStore = store;
                rolloverStore = null;
                break;
            case 1:
                authStore = store;
                break;
            case 2:
                decryptStore = store;
                break;
            case 3:
                signStore = store;
                break;
            case 4:
                receiptStore = store;
                break;
            case 10:
                rolloverStore = store;
                break;
        }
    }
    public void SetTargetStoreType(int storeType) {
        switch (targetIndex) {
            case 0:
                authStoreType = decryptStoreType = signStoreType = receiptStoreType = storeType;
                rolloverStoreType = 0;
                break;
            case 1:
                authStoreType = storeType;
                break;
            case 2:
                decryptStoreType = storeType;
                break;
            case 3:
                signStoreType = storeType;
                break;
            case 4:
                receiptStoreType = storeType;
                break;
            case 10:
                rolloverStoreType = storeType;
                break;
        }
    }
    public void SetTargetStorePassword(string password) {
        switch (targetIndex) {
            case 0:
                authStorePassword = decryptStorePassword = signStorePassword = receiptStorePassword = password;
                rolloverStorePassword = null;
                break;
            case 1:
                authStorePassword = password;
                break;
            case 2:
                decryptStorePassword = password;
                break;
            case 3:
                signStorePassword = password;
                break;
            case 4:
                receiptStorePassword = password;
                break;
            case 10:
                rolloverStorePassword = password;
                break;
        }
    }
    public void SetTargetSubject(string subject) {
        switch (targetIndex) {
            case 0:
                authSubject = decryptSubject = signSubject = receiptSubject = subject;
                rolloverSubject = null;
                break;
            case 1:
                authSubject = subject;
                break;
            case 2:
                decryptSubject = subject;
                break;
            case 3:
                signSubject = subject;
                break;
            case 4:
                receiptSubject = subject;
                break;
            case 10:
                rolloverSubject = subject;
                break;
        }
    }
    public bool IsCompressEnabled() {
        return compress;
    }
    public void SetCompressEnabled(bool enabled) {
        compress = enabled;
    }
    public string GetReceiveDirectory() {
        return receiveDirectory;
    }
    /// <summary>
    /// A null directory becomes empty. With an empty directory ProcessStartFile leaves the target
    /// path empty, so no file is written unless a handler supplies a path.
    /// </summary>
    public void SetReceiveDirectory(string directory) {
        if (directory == null) {
            directory = "";
        }
        receiveDirectory = directory;
    }
    public int GetEncryptionAlgorithm() {
        return encryptionAlgorithm;
    }
    public void SetEncryptionAlgorithm(int algorithm) {
        encryptionAlgorithm = algorithm;
    }
    public int GetReceiptHashAlgorithm() {
        return receiptHashAlgorithm;
    }
    /// <summary>
    /// Only 0, 1 and 2 are accepted; BuildOutgoingHeader maps the value to a digest code.
    /// </summary>
    public void SetReceiptHashAlgorithm(int algorithm) {
        if (algorithm < 0 || algorithm > 2) {
            throw new PgpException(ArgumentErrorCode, "Invalid receipt hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
        }
        receiptHashAlgorithm = algorithm;
    }
    public int GetFileHashAlgorithm() {
        return fileHashAlgorithm;
    }
    public void SetFileHashAlgorithm(int algorithm) {
        if (algorithm < 0 || algorithm > 2) {
            throw new PgpException(ArgumentErrorCode, "Invalid file hash algorithm value. Valid values are 0 (SHA1), 1 (SHA256) and 2 (SHA512).");
        }
        fileHashAlgorithm = algorithm;
    }
    /// <summary>
    /// Produces the digest name handed to SmimeMessage when signing; ids outside 0 to 2 give an
    /// empty string.
    /// </summary>
    private string GetHashAlgorithmName(int algorithm) {
        if (algorithm == 0) {
            return "SHA1";
        }
        if (algorithm == 1) {
            return "SHA256";
        }
        if (algorithm == 2) {
            return "SHA512";
        }
        return "";
    }
    public bool IsIdle() {
        return currentState == 0;
    }
    public int GetMaxRecordSize() {
        return maxRecordSize;
    }
    public void SetMaxRecordSize(int size) {
        maxRecordSize = size;
    }
    public bool IsOverwriteEnabled() {
        return overwrite;
    }
    public void SetOverwriteEnabled(bool enabled) {
        overwrite = enabled;
    }
    public string GetFileDescription() {
        return fileDescription;
    }
    public void SetFileDescription(string description) {
        fileDescription = description;
    }
    /// <summary>
    /// True only while this side holds the turn and the session sits between files (phase 2);
    /// BeginSendFile and the StateSendFile wait depend on it.
    /// </summary>
    public bool IsReadyToReceive() {
        return isSpeaker && protocolPhase == 2;
    }
    /// <summary>
    /// The slot is chosen by the int that server.IsLegacyPlatformSecurity() returns: 0 and 1 give
    /// the auth certificate, 2 encrypt, 3 verify, 4 receipt, 10 and 11 the two rollover ones,
    /// anything else null.
    /// </summary>
    public CertificateManager2 GetCertificateByRole() {
        if (server == null) {
            return null;
        }
        switch (server.IsLegacyPlatformSecurity()) {
            case 0:
                return authCertificate;
            case 1:
                return authCertificate;
            case 2:
                return encryptCertificate;
            case 3:
                return verifyCertificate;
            case 4:
                return receiptCertificate;
            case 10:
                return rolloverEncryptCertificate;
            case 11:
                return rolloverVerifyCertificate;
            default:
                return null;
        }
    }
    /// <summary>
    /// Passes the certificate to server.ApplyTransferRecord, then stores it in the slot chosen the
    /// same way as in GetCertificateByRole; slot 0 fills the four main slots and clears both
    /// rollover slots. Without a server nothing is stored.
    /// </summary>
    public void SetCertificateByRole(CertificateManager2 certificate) {
        if (server == null) {
            return;
        }
        server.ApplyTransferRecord(certificate);
        switch (server.IsLegacyPlatformSecurity()) {
            case 0:
                authCertificate = encryptCertificate = verifyCertificate = receiptCertificate = certificate;
                rolloverEncryptCertificate = rolloverVerifyCertificate = null;
                break;
            case 1:
                authCertificate = certificate;
                break;
            case 2:
                encryptCertificate = certificate;
                break;
            case 3:
                verifyCertificate = certificate;
                break;
            case 4:
                receiptCertificate = certificate;
                break;
            case 10:
                rolloverEncryptCertificate = certificate;
                break;
            case 11:
                rolloverVerifyCertificate = certificate;
                break;
        }
    }
    public string GetCertificateSubject() {
        return certificateSubject;
    }
    /// <summary>
    /// Loads a certificate from certificateBytes, certificateStoreType and certificatePassword, so
    /// those must be set before this call, stores it through SetCertificateByRole, then replaces
    /// the subject with the one the loaded certificate reports.
    /// </summary>
    public void SetCertificateSubject(string subject) {
        certificateSubject = subject;
        CertificateManager2 ao = new CertificateManager2(certificateStoreType, certificateBytes, certificatePassword, certificateSubject);
        SetCertificateByRole(ao);
        certificateSubject = ao.GetSubjectNameText();
    }
    public byte[] GetCertificateBytes() {
        return certificateBytes;
    }
    public void SetCertificateBytes(byte[] certificateData) {
        certificateBytes = StringHelper.CopyBytes(certificateData);
    }
    public void SetCertificateBytesRange(byte[] buffer, int offset, int length) {
        certificateBytes = StringHelper.CopyRange(buffer, offset, length);
    }
    public int GetCertificateStoreType() {
        return certificateStoreType;
    }
    public void SetCertificateStoreType(int storeType) {
        certificateStoreType = storeType;
    }
    public string GetCertificatePassword() {
        return certificatePassword;
    }
    public void SetCertificatePassword(string password) {
        certificatePassword = password;
    }
    public bool IsAckEnabled() {
        return ackEnabled;
    }
    public void SetAckEnabled(bool enabled) {
        ackEnabled = enabled;
    }
    /// <summary>
    /// answerRetry supplies the Y or N retry flag of the SFNA this side sends; retryRequested is
    /// set when the peer's SFNA asks for a retry and cleared by BeginSendFile.
    /// </summary>
    public bool IsAccepted() {
        return answerRetry;
    }
    public void SetAccepted(bool allowRetry) {
        answerRetry = allowRetry;
    }
    public bool IsFlagged() {
        return retryRequested;
    }
    public void SetFlagged(bool retry) {
        retryRequested = retry;
    }
    /// <summary>
    /// Sends CD ('R'), which hands the turn to the peer; TrackPacket flips isSpeaker when it goes
    /// out.
    /// </summary>
    public void SendReceipt() {
        SendCommand(CommandCd);
    }
    public bool IsSecureAuthentication() {
        return localSession.IsSecure();
    }
    public void SetSecureAuthentication(bool secure) {
        localSession.SetSecureFlagFromBool(secure);
    }
    /// <summary>
    /// GetSessionId reads the local session's password field, and GetSessionPassword below reads
    /// its SSID code; IsRouting compares the latter with the sender code.
    /// </summary>
    public string GetSessionId() {
        return localSession.GetRemotePassword();
    }
    public void SetSessionId(string password) {
        localSession.SetRemotePassword(password);
    }
    public string GetSenderCode() {
        return originator;
    }
    public void SetSenderCode(string sfidCode) {
        originator = sfidCode;
    }
    public string GetSessionPassword() {
        return localSession.GetRemoteSsidCode();
    }
    public void SetSessionPassword(string ssidCode) {
        localSession.SetRemoteSsidCode(ssidCode);
    }
    public bool IsSignedReceiptRequested() {
        return signedReceipt;
    }
    public void SetSignedReceiptRequested(bool requested) {
        signedReceipt = requested;
    }
    public string GetTempPath() {
        return tempPath;
    }
    public void SetTempPath(string path) {
        tempPath = path;
    }
    public string GetRemotePassword() {
        return remotePassword;
    }
    public void SetRemotePassword(string password) {
        remotePassword = password;
    }
    public string GetOriginalFileName() {
        return GetSendFileName();
    }
    public void SetOriginalFileName(string fileName) {
        SetSendFileName(fileName);
    }
    public string GetSendFileName() {
        return virtualFileName;
    }
    public void SetSendFileName(string fileName) {
        virtualFileName = fileName;
    }
    public string GetRemoteSsid() {
        return remoteSsid;
    }
    public void SetRemoteSsid(string ssid) {
        remoteSsid = ssid;
    }
    public int GetCreditCount() {
        return localSession.GetCredit();
    }
    public void SetCreditCount(int count) {
        localSession.SetCredit(count);
    }
    public void SetUserData(string userData) {
        localSession.SetUserData(userData);
    }
    /// <summary>
    /// Connection mode 3 is what SetSecureMode sets for a plain connection; EndSession detaches SSL
    /// only in other modes.
    /// </summary>
    public bool CanEndSession() {
        return !(this.GetConnectionMode() == 3);
    }
    /// <summary>
    /// Secure mode uses port 6619 and connection mode 1; otherwise port 3305 and mode 3.
    /// </summary>
    public void SetSecureMode(bool secure) {
        this.SetRemotePort(secure ? SecurePort : DefaultPort);
        SetConnectionMode(secure ? 1 : 3);
    }
    public int GetProtocolVersion() {
        return protocolVersion;
    }
    /// <summary>
    /// Also copied into the local session so the next SSID sent advertises this level.
    /// </summary>
    public void SetProtocolVersion(int version) {
        protocolVersion = version;
        localSession.SetProtocolLevel(version);
    }
    /// <summary>
    /// Empty when no date is set. Below protocol level 2 the date is printed with the pattern
    /// MM/dd/yyyy HH:mm:ss, parsed again and then formatted, so anything finer than that pattern is
    /// dropped.
    /// </summary>
    public string GetFormattedFileDateTime() {
        if (fileDateTime == null) {
            return "";
        }
        if (protocolVersion < 2) {
            return new SyndicationDate(SyndicationDate.ParseDateLenient(fileDateTime.Format("MM/dd/yyyy HH:mm:ss"), false)).Format(server.GetCharsetModeValue());
        }
        return fileDateTime.Format(server.GetCharsetModeValue());
    }
    /// <summary>
    /// An empty string clears the date; BeginSendFile then substitutes a new SyndicationDate.
    /// </summary>
    public void SetFileDateTime(string dateTime) {
        fileDateTime = dateTime.Length == 0 ? null : new SyndicationDate(SyndicationDate.ParseDateLenient(dateTime, false));
    }
    public int GetRecordFormat() {
        return recordFormat;
    }
    /// <summary>
    /// Out-of-range values fall back to 0, so 7 becomes unstructured.
    /// </summary>
    public void SetRecordFormat(int format) {
        if (format < 0 || format > 3) {
            format = 0;
        }
        recordFormat = format;
    }
    public int GetSecurityLevel() {
        return securityLevel;
    }
    public void SetSecurityLevel(int level) {
        securityLevel = level;
    }
    /// <summary>
    /// The include-creator flag of the outgoing receipt; SetReceiptRequested sets it on both
    /// receipt records.
    /// </summary>
    public bool HasPendingReceipt() {
        return outgoingReceipt.GetIncludeCreator();
    }
    public void SetReceiptRequested(bool requested) {
        outgoingReceipt.SetIncludeCreator(requested);
        incomingReceipt.SetIncludeCreator(requested);
    }
    /// <summary>
    /// Element 0 of the one-element path array, or empty if the array has been replaced with an
    /// empty one.
    /// </summary>
    public string GetReceiveFilePath() {
        if (receiveFilePaths.Length == 0) {
            return "";
        }
        return receiveFilePaths[0];
    }
    public string GetReceiveFileTarget() {
        return receiveFileTemplate;
    }
    public void SetReceiveFileTargetName(string fileNameFormat) {
        receiveFileTemplate = fileNameFormat;
    }
    public int GetReceiptCode() {
        return outgoingReceipt.GetReasonCodeValue();
    }
    public void SetReceiptCode(int reasonCode) {
        if (outgoingReceipt != null) {
            outgoingReceipt.SetReasonCode(reasonCode);
        }
    }
    public string GetReceiptText() {
        return outgoingReceipt.GetReasonTextValue();
    }
    public void SetReceiptText(string reasonText) {
        if (outgoingReceipt != null) {
            outgoingReceipt.SetReasonText(reasonText);
        }
    }
    /// <summary>
    /// Stage 0 checks secure authentication before a session and stage 1 checks receipt and file
    /// security before a send. Each feature requires protocol level 3 and the matching certificate,
    /// and the stage 1 checks are skipped while routing, since routed files are not signed or
    /// encrypted here.
    /// </summary>
    private void ValidateSettings(int stage) {
        if (stage == 0 && IsSecureAuthentication()) {
            if (protocolVersion < 3) {
                throw new PgpException(688, "SecureAuthentication is only supported when using OFTP version 2.0.");
            }
            if (GetTargetCertificate(1) == null && GetTargetCertificate(10) == null) {
                throw new PgpException(689, "Certificate must be set for secure authentication.");
            }
            if (authCertificate == null) {
                throw new PgpException(689, "RecipientCert must be set for secure authentication.");
            }
        }
        if (stage == 1) {
            if (signedReceipt && !IsRouting()) {
                if (protocolVersion < 3) {
                    throw new PgpException(688, "SignedReceipt is only supported when using OFTP version 2.0.");
                }
                if (receiptCertificate == null) {
                    throw new PgpException(689, "RecipientCert must be set for receipt signature verification.");
                }
            }
            if (securityLevel != 0 && !IsRouting()) {
                if (protocolVersion < 3) {
                    throw new PgpException(688, "VirtualFileSecurityLevel is only supported when using OFTP version 2.0.");
                }
                if (IsSigningActive() && GetTargetCertificate(3) == null) {
                    throw new PgpException(689, "Certificate must be set in order to sign the file.");
                }
                if (IsEncryptionActive() && encryptCertificate == null && rolloverEncryptCertificate == null) {
                    throw new PgpException(689, "RecipientCert must be set in order to encrypt the file.");
                }
            }
        }
    }
    /// <summary>
    /// Only starts when this side is ready (speaker, phase 2), else throws 687; a listener that is
    /// past phase 0 pauses briefly first. destination becomes the header destination, and the
    /// header's virtual name is virtualName or, if that is empty, the name part of fileName.
    /// retryRequested is cleared so IsFlagged reflects only this send.
    /// </summary>
    public void BeginSendFile(string destination, string fileName, string virtualName) {
        ValidateSettings(1);
        if (!isSpeaker && protocolPhase != 0) {
            this.PauseBriefly();
        }
        if (!IsReadyToReceive()) {
            throw new PgpException(687, "The client is not ready to receive files.");
        }
        virtualFileName = destination;
        sendFilePath = fileName == null ? "" : fileName;
        string ar = fileName == null || fileName.Length == 0 ? "" : new FilePath(fileName).GetName();
        sendFileName = virtualName.Length == 0 ? ar : virtualName;
        if (fileDateTime == null) {
            fileDateTime = new SyndicationDate();
        }
        retryRequested = false;
        RequestState(StateSendFile);
    }
    /// <summary>
    /// Fills the outgoing receipt (the reason code and reasonText only if none are set yet), sends
    /// it through StateSendReceipt, then calls GetSyncLock repeatedly until HandlePacket sees the
    /// peer's RTR.
    /// </summary>
    public void SendReceiptAndWait(string fileName, string dateTime, string receiptDestination, string receiptOriginator, string creator, int reasonCode, string reasonText, string hashText, string signatureText) {
        outgoingReceipt.SetVirtualFileName(fileName);
        outgoingReceipt.ParseDate(dateTime, protocolVersion);
        outgoingReceipt.SetDestination(receiptDestination);
        outgoingReceipt.SetOriginator(receiptOriginator);
        outgoingReceipt.SetCreator(creator);
        outgoingReceipt.SetReasonCodeIfEmpty(reasonCode);
        outgoingReceipt.SetCreatorIfEmpty(reasonText);
        outgoingReceipt.SetDataFromText(hashText);
        outgoingReceipt.SetExtraDataFromText(signatureText);
        rtrReceived = false;
        RequestState(StateSendReceipt);
        while (!rtrReceived) {
            ((ExpectSession)this).GetSyncLock();
        }
    }
    public void CancelSession() {
        RequestState(StateEndSession);
    }
    /// <summary>
    /// Each round listens until a handler clears receiving. A round that received a file and
    /// accepted it sends the receipt built from the incoming header and listens again; a round with
    /// no file ends the loop.
    /// </summary>
    public void RunReceiveLoop() {
        while (true) {
            receiving = true;
            fileReceived = false;
            RequestState(StateListen);
            this.SetSendEnabled(true);
            while (receiving) {
                ((ExpectSession)this).GetSyncLock();
            }
            this.SetSendEnabled(false);
            if (!fileReceived) {
                break;
            }
            if (fileAccepted) {
                outgoingReceipt.CopyFromHeader(incomingHeader);
                RequestState(StateSendReceipt);
            }
        }
    }
    /// <summary>
    /// Clears only the per-file send settings: path, name and both date values.
    /// </summary>
    public override void Reset() {
        sendFilePath = sendFileName = "";
        fileDateTime = null;
        sendingFileDateTime = "";
    }
    internal override void RaiseInterrupt() {
        RequestState(StateInterrupt);
    }
    /// <summary>
    /// A valueless property reads the setting back as text; a property with a value sets it and
    /// returns an empty string. Names not handled here go to the base class.
    /// </summary>
    protected internal override string ApplyConfigProperty(ConfigProperty property) {
        string ao;
        int aq;
        if (property.IsNamed("SFIDFormat")) {
            if (property.IsValueless()) {
                switch (recordFormat) {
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
            ao = property.GetRawValue();
            // Letters other than U, T, V and F leave the record format unchanged.
            if (ao.Equals("U")) {
                SetRecordFormat(0);
            } else if (ao.Equals("T")) {
                SetRecordFormat(1);
            } else if (ao.Equals("V")) {
                SetRecordFormat(3);
            } else if (ao.Equals("F")) {
                SetRecordFormat(2);
            }
        } else if (property.IsNamed("RestartSupported")) {
            if (property.IsValueless()) {
                return localSession.GetExchangeFlag();
            }
            localSession.SetExchangeFlag(property.GetRawValue());
        } else if (property.IsNamed("RestartPosition")) {
            if (property.IsValueless()) {
                return restartPosition.ToString();
            }
            restartPosition = property.GetIntValue();
        } else if (property.IsNamed("MaxRecordSize")) {
            if (property.IsValueless()) {
                return maxRecordSize.ToString();
            }
            maxRecordSize = property.GetIntValue();
        } else if (property.IsNamed("RecordCount")) {
            if (property.IsValueless()) {
                return recordCount.ToString();
            }
            recordCount = property.GetIntValue();
        } else if (property.IsNamed("CreditCount")) {
            if (property.IsValueless()) {
                aq = this.GetCreditCount();
                return aq.ToString();
            }
            this.SetCreditCount(property.GetIntValue());
        } else if (property.IsNamed("FileDescription")) {
            if (property.IsValueless()) {
                return fileDescription;
            }
            fileDescription = property.GetRawValue();
        } else if (property.IsNamed("TempPath")) {
            if (property.IsValueless()) {
                return tempPath;
            }
            tempPath = property.GetRawValue();
        } else if (property.IsNamed("EncodeFile")) {
            if (!property.IsValueless()) {
                string ar = property.GetRawValue();
                ByteStream2 ba = null;
                try {
                    ba = new FileInputStream(ar);
                    EncodeStream(ba, ar, true);
                } catch (System.Exception bb) {
                    throw new PgpException(679, "Error encoding file: " + PgpException.GetMessage(bb));
                } finally {
                    if (ba != null) {
                        try {
                            ba.Close();
                        } catch (System.Exception) {
                        }
                        ba = null;
                    }
                }
                return encodedFilePath;
            }
        } else if (property.IsNamed("DecodeFile")) {
            if (!property.IsValueless()) {
                // The file is decoded in place: the same path is both source and target.
                string bc = property.GetRawValue();
                return DecodeReceivedFile(bc, bc);
            }
        } else if (property.IsNamed("ConnectionType")) {
            if (property.IsValueless()) {
                aq = localSession.GetSendReceiveCode();
                return aq.ToString();
            }
            localSession.SetSendReceiveCode(property.GetIntValue());
        } else if (property.IsNamed("SendingFileDateTime")) {
            if (property.IsValueless()) {
                return sendingFileDateTime;
            }
            sendingFileDateTime = property.GetRawValue();
        } else {
            // Read-only: the incoming header's date and time joined without a separator.
            if (property.IsNamed("ReceivedFileDateTime") && property.IsValueless()) {
                return incomingHeader.GetFileDate() + incomingHeader.GetFileTime();
            }
            return base.ApplyConfigProperty(property);
        }
        return "";
    }
    /// <summary>
    /// Runs the request synchronously on the calling thread through ProcessState.
    /// </summary>
    public void RequestState(int state) {
        ProcessState(state);
    }
    /// <summary>
    /// Runs one state request under SyncLock. currentState holds the requested value for the
    /// duration and the previous value is restored in finally. An error thrown by a step is stored
    /// through SetLastException and later rethrown through ThrowPendingErrors, so a caller of
    /// RequestState still sees it.
    /// </summary>
    private void ProcessState(int state) {
        int ao = currentState;
        lock (SyncLock) {
            // State 0 is turned into an interrupt request, which calls back into this method with
            // StateInterrupt.
            if (state == StateNone) {
                this.RaiseInterrupt();
                return;
            }
            ResetSession();
            // Nothing is sent on a closed connection, and currentState is not touched.
            if (!IsConnected()) {
                return;
            }
            currentState = state;
            try {
                switch (state) {
                    case StateReady:
                        SendCommand(CommandReadyMessage);
                        break;
                    case StateSendHeader:
                        BuildOutgoingHeader();
                        SendCommand(CommandSfid);
                        // packet[4] is the latest received command, read straight after the SFID
                        // has gone out: SFPA starts the data, SFNA is parsed, anything else goes
                        // to HandlePacket.
                        switch (packet[4]) {
                            case CommandSfpa:
                                ProcessPositiveAnswer();
                                SendFileData();
                                break;
                            case CommandSfna:
                                ProcessNegativeAnswer();
                                RequestState(StateSendHeader);
                                break;
                            default:
                                HandlePacket();
                                break;
                        }
                        break;
                    case StateListen:
                        if (isSpeaker) {
                            SendCommand(CommandCd);
                        }
                        // Listening ends at once when the connection is gone or the latest
                        // received packet was a CD, which means the peer gave up its turn.
                        if (!IsConnected() || packet[4] == CommandCd) {
                            receiving = false;
                        }
                        break;
                    case StateSendReceipt:
                        // A receipt can only go out while this side holds the turn, so this waits
                        // until a CD from the peer flips isSpeaker.
                        while (!isSpeaker) {
                            ((ExpectSession)this).GetSyncLock();
                        }
                        // Any non-zero reason code turns the receipt into a NERP; code 0 sends a
                        // positive EERP.
                        if (outgoingReceipt.GetReasonCodeValue() != 0) {
                            SendCommand(CommandNerp);
                        } else {
                            SendCommand(CommandEerp);
                        }
                        // Direction 1 marks the event as a receipt this side sent;
                        // ProcessEndToEndResponse raises the same event with 0 for received ones.
                        if (server != null && server.GetFireEndResponseOnSend()) {
                            RaiseFileSend(outgoingReceipt.GetVirtualFileName(), outgoingReceipt.GetFormattedDate(server.GetCharsetModeValue()), outgoingReceipt.GetDestination(), outgoingReceipt.GetOriginator(), outgoingReceipt.GetCreator(), outgoingReceipt.GetReasonCodeValue(), outgoingReceipt.GetReasonTextValue(), new string[]{
                                outgoingReceipt.GetDataText()
                            }, outgoingReceipt.GetExtraDataText(), 1);
                        }
                        break;
                    case StateInterrupt:
                        // While receiving, the peer is told to end the session with reason 99.
                        // While sending, clearing sendingFile makes SendFileData stop and send
                        // EFID, and the StateSendFile wait then throws 671.
                        if (receivingFile) {
                            SendEndSession(99, "Server interrupt.");
                            receivingFile = false;
                        } else {
                            sendingFile = false;
                        }
                        break;
                    case StateSendFile:
                        // The SFID goes out and the wait lasts until the peer's answer, the data,
                        // EFID, EFPA and CD have brought the session back to ready; sendingFile is
                        // cleared in finally on every path.
                        sendingFile = true;
                        BuildOutgoingHeader();
                        SendCommand(CommandSfid);
                        try {
                            while (!IsReadyToReceive()) {
                                ((ExpectSession)this).GetSyncLock();
                            }
                            if (!sendingFile) {
                                throw new PgpException(671, "Unspecified OFTP protocol error. (Server interrupt.)");
                            }
                        } finally {
                            sendingFile = false;
                        }
                        break;
                    case StateEndSession:
                        // The speaker ends the session with ESID and disconnects only when the
                        // server shares its port; a listener sends CD to take the turn first.
                        if (isSpeaker) {
                            SendCommand(CommandEsid);
                            if (server != null && server.GetSharePort()) {
                                EndSession();
                            }
                        } else {
                            SendCommand(CommandCd);
                        }
                        break;
                }
            } catch (PgpException bb) {
                SetLastException(bb);
            }
            try {
                if (LastError != null) {
                    // Code 201 is what ProcessEndSession logs for the peer's timeout reason (9);
                    // in that case ChangtorleLixionState(false, true) is tried, ignoring its own
                    // errors, before the pending errors are thrown.
                    if (LastError.GetCode() == 201) {
                        try {
                            ChangtorleLixionState(false, true);
                        } catch (PgpException) {
                        }
                    }
                    ThrowPendingErrors();
                }
            } finally {
                currentState = ao;
                this.RestorePreviousThread();
            }
        }
    }
    /// <summary>
    /// Dispatches a complete received packet on its command byte at index 4; commands not listed
    /// are ignored. Each case both parses the packet and sends whatever reply the exchange
    /// requires.
    /// </summary>
    private void HandlePacket() {
        int ad = packet[4];
        switch (ad) {
            case CommandSsid:
                ProcessStartSession();
                // At level 3 the session's secure-authentication flag must match the server
                // setting unless that setting is 2; a mismatch ends the session with reason 12.
                if (protocolVersion == 3 && server.GetSecureAuthentication() != 2) {
                    if ((IsSecureAuthentication() ? 1 : 0) != server.GetSecureAuthentication()) {
                        SendEndSession(12, "Secure authentication requirements incompatible");
                        return;
                    }
                }
                // One-element arrays act as out parameters for the authentication event: the
                // protocol level to use, accept, reason code and reason text. The handler's level
                // is applied before the reply, so the answering SSID carries it.
                int[] ao = new int[]{
                    this.GetProtocolVersion()
                };
                bool[] aq = new bool[]{
                    true
                };
                int[] ar = new int[1];
                string[] ba = new string[]{
                    ""
                };
                RaiseAuthentication(remoteSsid, remotePassword, this.GetProtocolVersion(), ao, aq, ar, ba);
                this.SetProtocolVersion(ao[0]);
                if (!aq[0]) {
                    SendEndSession(ar[0], ba[0]);
                    return;
                }
                SendCommand(CommandSsid);
                return;
            case CommandSfid:
                ProcessStartFile();
                return;
            case CommandSfpa:
                ProcessPositiveAnswer();
                SendFileData();
                return;
            case CommandSfna:
                ProcessNegativeAnswer();
                return;
            case CommandEfpa:
                ProcessEndFileAnswer();
                return;
            case CommandEfna:
                receiving = false;
                if (IsConnected()) {
                    if (isSpeaker) {
                        SendCommand(CommandEsid);
                    }
                    EndSession();
                }
                ProcessEndFileNegativeAnswer();
                return;
            case CommandAuch:
                ProcessAuthenticationChallenge();
                return;
            case CommandEerp:
                ProcessEndToEndResponse();
                SendCommand(CommandRtr);
                return;
            case CommandSecd:
                // Sends an authentication challenge: 20 random bytes encrypted to the auth
                // certificate with 3DES (algorithm 0) or AES-256-CBC (1), framed as 'A', a
                // two-byte big-endian length and the encrypted bytes. For 300 encrypted bytes the
                // length bytes are 1 and 44.
                if (authCertificate == null) {
                    throw new PgpException(671, "Authentication failed: session authentication certificate is not set.");
                }
                byte[] bb = new byte[20];
                CryptoUtilities.FillRandomBytes(bb);
                SmimeMessage bc = new SmimeMessage(new SmimeLogger(this), new object());
                bc.SetApplyBase64Encoding(false);
                bc.ApplyConfig("IncludeHeaders=false");
                bc.ApplyConfig("IncludeInternalHeaders=false");
                bc.SetInputBytes(bb);
                bc.GetEncryptionCertificates().Add(authCertificate);
                switch (encryptionAlgorithm) {
                    case 0:
                        bc.ParseLong("3DES");
                        break;
                    case 1:
                        bc.ParseLong("AESCBC256");
                        break;
                }
                bc.EncryptMessage();
                byte[] bd = bc.GetOutputBytes();
                PacketBuffer be = new PacketBuffer(true);
                be.WriteString("A");
                be.WriteUnsignedByte(bd.Length >> 8 & 255);
                be.WriteUnsignedByte(bd.Length & 255);
                be.WriteBytes(bd);
                SendPacket(be);
                // Kept so the AURP case can compare the peer's decrypted answer with it.
                challenge = bb;
                return;
            case CommandNerp:
                ProcessNegativeResponse();
                SendCommand(CommandRtr);
                return;
            case CommandCd:
                // A CD after a received file means the turn has come back to this side, so the
                // receipt for an accepted file is sent now; fileReceived is cleared either way so
                // the receipt is not sent twice.
                if (fileReceived) {
                    if (fileAccepted) {
                        outgoingReceipt.CopyFromHeader(incomingHeader);
                        RequestState(StateSendReceipt);
                    }
                    fileReceived = false;
                }
                return;
            case CommandRtr:
                // When acknowledgement is enabled the speaker answers RTR by handing over the turn
                // with CD.
                if (isSpeaker && ackEnabled) {
                    SendCommand(CommandCd);
                }
                rtrReceived = true;
                return;
            case CommandEsid:
                receiving = false;
                EndSession();
                ProcessEndSession();
                return;
            // The file is closed and decoded before EFPA is sent, because FinishReceivedFile
            // settles fileAccepted, which picks the Y or N of the answer.
            case CommandEfid:
                FinishReceivedFile();
                SendCommand(CommandEfpa);
                return;
            case CommandData:
                ProcessData();
                return;
            case CommandAurp:
                // The answer's bytes from offset 5 are compared with the 20-byte challenge; a
                // match is confirmed with SECD, a mismatch ends the exchange with 671.
                if (!ByteBuffer2.AreEqual(StringHelper.CopyRange(packet, 5, 20), challenge)) {
                    throw new PgpException(671, "Authentication failed: Incorrect response data, possible incorrect session authentication certificate.");
                }
                SendCommand(CommandSecd);
                return;
        }
    }
    /// <summary>
    /// Runs on every CD in either direction. Phase 7 (after a receipt), phase 6 with a rejected
    /// file and phase 9 (after SFNA) return to 2 so the next file can start, and reaching the ready
    /// state is reported to the server.
    /// </summary>
    private void ToggleSpeaker() {
        isSpeaker = !isSpeaker;
        if (protocolPhase == 7) {
            protocolPhase = 2;
        }
        if (protocolPhase == 6 && !fileAccepted || protocolPhase == 9) {
            protocolPhase = 2;
        }
        if (IsReadyToReceive()) {
            NotifyReadyToTransfer();
        }
    }
    /// <summary>
    /// Compression, signed receipts, signing, encryption and security in general need protocol
    /// level 3; below it these helpers return false whatever the settings say.
    /// </summary>
    private bool IsCompressionActive() {
        return compress && !(protocolVersion < 3);
    }
    private bool IsSignedReceiptActive() {
        return signedReceipt && !(protocolVersion < 3);
    }
    private bool IsSigningActive() {
        return (securityLevel == 2 || securityLevel == 3) && !(protocolVersion < 3);
    }
    private bool IsEncryptionActive() {
        return (securityLevel == 1 || securityLevel == 3) && !(protocolVersion < 3);
    }
    private bool IsSecurityActive() {
        return securityLevel != 0 && !(protocolVersion < 3);
    }
    /// <summary>
    /// Routing applies when the server allows it and the local SSID code differs from the sender
    /// code. Routed files are passed on without encoding, decoding, hashing or signature checks.
    /// </summary>
    private bool IsRouting() {
        return server != null && server.GetAllowRouting() && !GetSessionPassword().Equals(GetSenderCode());
    }
    private bool IsSimplifiedTransferEvent() {
        return server != null && server.GetSimplifyTransferEvent();
    }
    /// <summary>
    /// Size in whole kilobytes of the upload stream's available bytes or of the send file. A
    /// failure is logged as 688 and counts as 0, so BuildOutgoingHeader, which adds 1, still
    /// reports 1.
    /// </summary>
    private int GetUploadSizeKb() {
        int ad;
        if (uploadStream != null) {
            try {
                ad = uploadStream.Available() / 1024;
            } catch (System.Exception ao) {
                WriteTokenCode(688, "Failed to get the size of upload stream.(" + PgpException.GetMessage(ao) + ")");
                ad = 0;
            }
        } else {
            try {
                ad = (int)(new FilePath(sendFilePath).Length / 1024L);
            } catch (System.Exception aq) {
                WriteTokenCode(688, "Failed to get the size of sending file.(" + PgpException.GetMessage(aq) + ")");
                ad = 0;
            }
        }
        return ad;
    }
    /// <summary>
    /// Rebuilds the SFID header from the current send settings; the SFID case of SendCommand writes
    /// it. Size is kilobytes rounded down plus one: 2500 bytes gives 2 + 1 = 3.
    /// </summary>
    private void BuildOutgoingHeader() {
        outgoingHeader.Reset();
        outgoingHeader.SetVirtualFileName(sendFileName);
        outgoingHeader.ParseDateFromReader(fileDateTime, protocolVersion);
        outgoingHeader.SetOriginator(originator);
        outgoingHeader.SetDestination(virtualFileName);
        // Signed, encrypted or compressed data is sent as unstructured (format code 0), whatever
        // recordFormat is set to.
        outgoingHeader.SetFileFormatCode(IsSecurityActive() || IsCompressionActive() ? 0 : recordFormat);
        outgoingHeader.SetMaxRecordSize(OdetteMessages.ResolveBufferSize(recordFormat, IsCompressionActive() || IsSecurityActive(), maxRecordSize));
        if (sendingFileDateTime.Length > 0) {
            outgoingHeader.ParseDateString(sendingFileDateTime, protocolVersion);
        }
        // Below level 3 the header ends after the file size and restart position.
        if (protocolVersion != 3) {
            outgoingHeader.SetFileSize(GetUploadSizeKb() + 1);
            outgoingHeader.SetRestartPosition(restartPosition);
            return;
        }
        outgoingHeader.SetFileSize(GetUploadSizeKb() + 1);
        outgoingHeader.SetOriginalFileSize(GetUploadSizeKb() + 1);
        outgoingHeader.SetRestartPosition(restartPosition);
        outgoingHeader.SetSecurityLevel(securityLevel);
        // The digest code combines cipher and receipt hash: 3DES gives 1, 3, 5 and AES gives 2, 4,
        // 6 for SHA1, SHA256, SHA512, so AES with SHA256 gives 4. Without security or signed
        // receipts it is 0.
        if (IsSecurityActive() || IsSignedReceiptActive()) {
            switch (encryptionAlgorithm) {
                case 0:
                    if (receiptHashAlgorithm == 0) {
                        outgoingHeader.SetDigestCode(1);
                    } else if (receiptHashAlgorithm == 1) {
                        outgoingHeader.SetDigestCode(3);
                    } else if (receiptHashAlgorithm == 2) {
                        outgoingHeader.SetDigestCode(5);
                    } else {
                        throw new PgpException(ArgumentErrorCode, "Invalid receipt hash algorithm.");
                    }
                    break;
                case 1:
                    if (receiptHashAlgorithm == 0) {
                        outgoingHeader.SetDigestCode(2);
                    } else if (receiptHashAlgorithm == 1) {
                        outgoingHeader.SetDigestCode(4);
                    } else if (receiptHashAlgorithm == 2) {
                        outgoingHeader.SetDigestCode(6);
                    } else {
                        throw new PgpException(ArgumentErrorCode, "Invalid receipt hash algorithm.");
                    }
                    break;
            }
        } else {
            outgoingHeader.SetDigestCode(0);
        }
        outgoingHeader.SetCompressionAlgorithm(IsCompressionActive() ? 1 : 0);
        // Enveloping format 1 marks data that is signed, encrypted or compressed; 0 marks plain
        // data.
        if (!IsSecurityActive() && !IsCompressionActive()) {
            outgoingHeader.SetEnvelopingFormat(0);
        } else {
            outgoingHeader.SetEnvelopingFormat(1);
        }
        outgoingHeader.SetSignedEerpRequest(IsSignedReceiptActive() ? "Y" : "N");
        outgoingHeader.SetDescription(fileDescription);
    }
    /// <summary>
    /// Adds the length header, sends the bytes, then reports the packet to TrackPacket as outgoing
    /// (direction 1), which updates the phase and flips the turn on CD.
    /// </summary>
    private void SendPacket(PacketBuffer packetBuffer) {
        packetBuffer.WriteLengthHeader();
        SendWithFlags(packetBuffer.GetData(), 1);
        TrackPacket(1, packetBuffer.GetData());
    }
    /// <summary>
    /// Routed files go out unchanged; others go through EncodeStream, which records the temporary
    /// result in processedFilePath.
    /// </summary>
    private ByteStream2 PrepareOutgoingStream(ByteStream2 stream) {
        if (IsRouting()) {
            return stream;
        }
        return EncodeStream(stream, "", false);
    }
    /// <summary>
    /// Applies the active steps in order: sign, then compress, then encrypt. Each step writes a
    /// temporary file next to a path from GenerateTempPath with its own suffix, closes the input,
    /// deletes the previous step's file (tracked in ba) and reopens its own output as the next
    /// input. With none active the input stream is returned unchanged.
    /// </summary>
    private ByteStream2 EncodeStream(ByteStream2 stream, string fileName, bool keepResult) {
        string ar = "";
        string ba = "";
        if (IsSecurityActive() || IsCompressionActive()) {
            ar = OdetteMessages.GenerateTempPath(tempPath, fileName, SyncLock);
        }
        if (IsSigningActive()) {
            // Signing uses the file hash algorithm, not the receipt hash algorithm.
            if (GetTargetCertificate(3) == null) {
                throw new PgpException(686, "No certificate was specified.");
            }
            FileOutputStream bb = new FileOutputStream(ar + ".signed");
            SmimeMessage bk = new SmimeMessage(new SmimeLogger(this), new object());
            bk.SetDigestAlgorithmName(this.GetHashAlgorithmName(fileHashAlgorithm));
            bk.SetApplyBase64Encoding(false);
            bk.ApplyConfig("IncludeHeaders=false");
            bk.ApplyConfig("IncludeInternalHeaders=false");
            bk.BoolToBit(false);
            bk.SetSigningIdentity(GetTargetCertificate(3));
            bk.SetInputStream(stream);
            bk.SetOutputStream(bb);
            bk.SignMessage();
            stream.Close();
            bb.Close();
            if (ba.Length > 0) {
                new FilePath(ba).Delete();
            }
            ba = ar + ".signed";
            stream = new FileInputStream(ba);
        }
        if (IsCompressionActive()) {
            ByteStream2 bc = new FileOutputStream(ar + ".compressed");
            stream = new CompressionStream(stream, "", null);
            int bd = 0;
            byte[] be = new byte[SecurityProvider.FlagWide];
            while ((bd = stream.ReadBlock(be, 0, be.Length)) > 0) {
                bc.Write(be, 0, bd);
            }
            stream.Close();
            bc.Close();
            if (ba.Length > 0) {
                new FilePath(ba).Delete();
            }
            ba = ar + ".compressed";
            stream = new FileInputStream(ba);
        }
        if (IsEncryptionActive()) {
            // Both the main and the rollover encryption certificates are added when present, so
            // either matching key can decrypt the file.
            if (encryptCertificate == null && rolloverEncryptCertificate == null) {
                throw new PgpException(685, "No certificate was specified.");
            }
            FileOutputStream bf = new FileOutputStream(ar + ".encrypted");
            SmimeMessage bh = new SmimeMessage(new SmimeLogger(this), new object());
            bh.SetApplyBase64Encoding(false);
            bh.ApplyConfig("IncludeHeaders=false");
            bh.ApplyConfig("IncludeInternalHeaders=false");
            bh.SetInputStream(stream);
            bh.SetOutputStream(bf);
            if (encryptCertificate != null) {
                bh.GetEncryptionCertificates().Add(encryptCertificate);
            }
            if (rolloverEncryptCertificate != null) {
                bh.GetEncryptionCertificates().Add(rolloverEncryptCertificate);
            }
            switch (encryptionAlgorithm) {
                case 0:
                    bh.ParseLong("3DES");
                    break;
                case 1:
                    bh.ParseLong("AESCBC256");
                    break;
            }
            bh.EncryptMessage();
            stream.Close();
            bf.Close();
            if (ba.Length > 0) {
                new FilePath(ba).Delete();
            }
            ba = ar + ".encrypted";
            stream = new FileInputStream(ba);
        }
        // keepResult moves the last step's file to fileName + ".processed" in the same folder and
        // returns null; otherwise the temporary path is kept for SendFileData to delete after
        // sending.
        if (keepResult) {
            stream.Close();
            FilePath bj = new FilePath(ba);
            DictionaryHelper.MoveFile(ba, System.IO.Path.Combine(bj.GetParent(), fileName + ".processed"));
            encodedFilePath = System.IO.Path.Combine(bj.GetParent(), fileName + ".processed");
            stream = null;
        } else {
            processedFilePath = ba;
        }
        return stream;
    }
    /// <summary>
    /// Sends the file as D packets of subrecords, each at most 63 bytes and each packet limited to
    /// the negotiated buffer size. Signed-receipt hashing sees the same bytes that go out, the
    /// server gets progress and completion events, and EFID closes the transfer. An interrupt
    /// clearing sendingFile stops it early with EFID.
    /// </summary>
    private void SendFileData() {
        bytesSent = 0L;
        string ad = GetFormattedFileDateTime();
        RaiseFileStart(1, new string[]{
            sendFilePath
        }, sendFileName, ad, outgoingHeader.GetDestination(), outgoingHeader.GetOriginator());
        ByteStream2 ao = uploadStream;
        try {
            // Source order: an explicit stream, then the in-memory bytes, then the file at
            // sendFilePath.
            if (ao == null && uploadData != null) {
                ao = new ByteArrayDataSource(uploadData);
            } else if (ao == null && uploadData == null) {
                ao = new FileInputStream(sendFilePath);
            }
            if (IsSignedReceiptActive() && !IsRouting()) {
                outgoingHeader.InitCrypto();
            }
            processedFilePath = "";
            ao = PrepareOutgoingStream(ao);
            string aq = processedFilePath.Length > 0 ? processedFilePath : sendFilePath;
            int ar = 1;
            int ba = 0;
            bytesSent = recordCount = 0;
            // A non-zero resolved record size makes each read one record; 0 means unstructured
            // data read in 4096-byte blocks.
            int bb = OdetteMessages.ResolveBufferSize(recordFormat, IsCompressionActive() || IsSecurityActive(), maxRecordSize);
            byte[] bc = bb > 0 ? new byte[bb] : new byte[4096];
            ao = new BufferedReadStream2(ao);
            PacketBuffer bd = new PacketBuffer(true);
            bd.WriteString("D");
            while (true) {
                // A read result below 0 ends the loop.
                ba = ao.Read(bc);
                if (ba < 0) {
                    break;
                }
                int bf = 0;
                int bh = localSession.GetBufferSize();
                bytesSent += ba;
                while (bf < ba) {
                    if (!sendingFile) {
                        SendCommand(CommandEfid);
                        return;
                    }
                    // A subrecord holds at most 63 bytes, the limit of its 6-bit length field, and
                    // must fit in the packet with its header byte. With buffer size 128 and only
                    // "D" written (payload 1): min(63, 128 - 2) = 63, payload 65; next min(63, 128
                    // - 66) = 62, payload 128, so the packet is sent.
                    int bi = System.Math.Min(63, ba - bf);
                    bi = System.Math.Min(bi, bh - (bd.PayloadLength() + 1));
                    // With fixed-size reads, the subrecord that finishes the read block closes a
                    // record and is counted. For unstructured data the end flag is set only on the
                    // last piece when EnsureBuffered reports false.
                    bool bj = bb != 0 && !(bf + bi < ba);
                    if (bj) {
                        recordCount++;
                    }
                    if (bb == 0) {
                        bj = bf + bi >= ba && !((BufferedReadStream2)ao).EnsureBuffered();
                    }
                    bd.WriteByte(BuildSubrecordHeader(bj, false, bi));
                    if (IsSignedReceiptActive() && !IsRouting()) {
                        outgoingHeader.ProcessCipherInput(StringHelper.CopyRange(bc, bf, bi));
                    }
                    bd.WriteRange(bc, bf, bi);
                    bf += bi;
                    // Sent under SyncLock, and the progress count excludes the bytes of this read
                    // block not yet packed.
                    if (bd.PayloadLength() >= bh) {
                        lock (SyncLock) {
                            SendPacket(bd);
                        }
                        int bk = ba - bf;
                        RaiseFileProgress(1, aq, sendFileName, ad, outgoingHeader.GetDestination(), outgoingHeader.GetOriginator(), bytesSent - bk, SecurityProvider.EmptyBytes);
                        // ar counts packets in a cycle from 1 up to the credit count and back to
                        // 1; nothing here waits on it.
                        if (ar == this.GetCreditCount()) {
                            ar = 1;
                        } else {
                            ar++;
                        }
                        bd = new PacketBuffer(true);
                        bd.WriteString("D");
                    }
                }
            }
            // Flushes a final packet holding more than the 'D' byte.
            if (bd.PayloadLength() > 1) {
                SendPacket(bd);
                RaiseFileProgress(1, aq, sendFileName, ad, outgoingHeader.GetDestination(), outgoingHeader.GetOriginator(), bytesSent, SecurityProvider.EmptyBytes);
                if (ar == this.GetCreditCount()) {
                    ar = 1;
                } else {
                    ar++;
                }
            }
        } catch (System.Exception bn) {
            throw new PgpException(679, "Error sending files specified: " + PgpException.GetMessage(bn));
        } finally {
            // Closes the source and deletes the temporary encoded file once sending ends, only
            // while server.IsWriterOpen() is true.
            if (ao != null && server.IsWriterOpen()) {
                try {
                    ao.Close();
                    if (this.GetLength(processedFilePath) > 0) {
                        new FilePath(processedFilePath).Delete();
                    }
                } catch (System.IO.IOException) {
                }
                ao = null;
            }
            if (IsSignedReceiptActive() && !IsRouting()) {
                outgoingHeader.FinishCipher();
            }
        }
        RaiseFileComplete(1, sendFilePath, sendFileName, ad, outgoingHeader.GetDestination(), outgoingHeader.GetOriginator(), 0, "", bytesSent, outgoingHeader.GetCipherDataText(), new bool[]{
            true
        });
        SendCommand(CommandEfid);
    }
    /// <summary>
    /// Bit 7 marks end of record, bit 6 compression, bits 0 to 5 the length. End of record with 40
    /// bytes gives 128 + 40 = 168.
    /// </summary>
    private byte BuildSubrecordHeader(bool endOfRecord, bool compressed, int length) {
        return (byte)(0 + (endOfRecord ? 128 : 0) + (compressed ? 64 : 0) + (length & 63));
    }
    /// <summary>
    /// Writes an ESID with the given reason and resets the record afterwards, so a later plain
    /// CommandEsid does not repeat the reason.
    /// </summary>
    private void SendEndSession(int reasonCode, string reasonText) {
        PacketBuffer aq = new PacketBuffer(true);
        endSessionRecord.SetReasonCode(reasonCode);
        endSessionRecord.SetReasonText(reasonText);
        endSessionRecord.WriteTo(aq, protocolVersion);
        SendPacket(aq);
        endSessionRecord.Reset();
    }
    /// <summary>
    /// Builds the packet for one command and sends it; any failure while building or sending
    /// becomes error 678.
    /// </summary>
    private void SendCommand(int command) {
        if (command == CommandNerp && protocolVersion < 2) {
            throw new PgpException(688, "NERPs are unsupported in protocol version 1.2 and 1.3.");
        }
        PacketBuffer ao = new PacketBuffer(true);
        try {
            switch (command) {
                case CommandReadyMessage:
                    ao.WriteString("IODETTE FTP READY ");
                    ao.WriteBytes(SecurityProvider.CarriageReturnBytes);
                    ao.WriteLengthHeader();
                    break;
                case CommandSsid:
                    localSession.WriteTo(ao);
                    break;
                case CommandSfid:
                    outgoingHeader.WriteTo(ao, protocolVersion);
                    break;
                case CommandCd:
                    ao.WriteString("R");
                    break;
                case CommandCdt:
                    ao.WriteString("C");
                    ao.WriteFixedString("", 2, "Reserved");
                    break;
                // SFPA is '2' with a zero restart position, 17 digits at level 3 and 9 below.
                case CommandSfpa:
                    if (protocolVersion == 3) {
                        ao.WriteString("2");
                        ao.WriteFixedNumber(0L, 17, "");
                    } else {
                        ao.WriteString("2");
                        ao.WriteFixedNumber(0L, 9, "");
                    }
                    break;
                // SFNA is '3', the reason code, the Y or N retry flag from answerRetry and, at
                // level 3 only, a 3-digit text length followed by the text.
                case CommandSfna:
                    ao.WriteString("3");
                    ao.WriteString(answerReasonCode);
                    ao.WriteString(answerRetry ? "Y" : "N");
                    if (protocolVersion == 3) {
                        ao.WriteFixedNumber((long)answerReasonText.Length, 3, "Answer Reason Length");
                        ao.WriteString(answerReasonText);
                    }
                    break;
                case CommandEfna:
                    ao.WriteString("5");
                    ao.WriteFixedNumber(99L, 2, "");
                    break;
                // EFPA is '4' with Y or N; a rejection also puts the phase back to 2.
                case CommandEfpa:
                    ao.WriteString("4");
                    ao.WriteString(fileAccepted ? "Y" : "N");
                    if (!fileAccepted) {
                        protocolPhase = 2;
                    }
                    break;
                // EFID is 'T' with the record count and byte count: 17 and 17 digits at level 3, 9
                // and 12 below.
                case CommandEfid:
                    if (protocolVersion == 3) {
                        ao.WriteString("T");
                        ao.WriteFixedNumber((long)recordCount, 17, "");
                        ao.WriteFixedNumber(bytesSent, 17, "Total Sent");
                    } else {
                        ao.WriteString("T");
                        ao.WriteFixedNumber((long)recordCount, 9, "");
                        ao.WriteFixedNumber(bytesSent, 12, "Total Sent");
                    }
                    break;
                case CommandRtr:
                    ao.WriteString("P");
                    break;
                case CommandEsid:
                    endSessionRecord.WriteTo(ao, protocolVersion);
                    endSessionRecord.Reset();
                    break;
                // Positive and negative receipts are signed with the receipt-role certificate only
                // when signed receipts are active; otherwise no certificate is passed.
                case CommandEerp:
                    CertificateManager2 aq = IsSignedReceiptActive() ? GetTargetCertificate(4) : null;
                    outgoingReceipt.WriteTo(ao, protocolVersion, aq, SyncLock, IsRouting());
                    break;
                case CommandNerp:
                    CertificateManager2 ar = IsSignedReceiptActive() ? GetTargetCertificate(4) : null;
                    outgoingReceipt.WriteReasonTo(ao, protocolVersion, ar, SyncLock, IsRouting());
                    break;
                case CommandSecd:
                    ao.WriteString("J");
                    break;
            }
            SendPacket(ao);
        } catch (System.Exception ba) {
            throw new PgpException(678, "Error building packet to send: " + PgpException.GetMessage(ba));
        }
    }
    /// <summary>
    /// SSL is detached only in a secure connection mode before the base disconnect.
    /// </summary>
    private void EndSession() {
        if (CanEndSession()) {
            DetachSsl();
        }
        base.Disconnect();
    }
    /// <summary>
    /// Adopts the peer's SSID values: protocol level, SSID code, password, buffer size, exchange
    /// flag, credit and, at level 3, the secure-authentication flag. A credit above 999 aborts with
    /// 671.
    /// </summary>
    private void ProcessStartSession() {
        remoteSession.ReadFrom(packet, 4);
        this.SetProtocolVersion(remoteSession.GetProtocolLevelCode());
        remoteSsid = remoteSession.GetRemoteSsidCode();
        remotePassword = remoteSession.GetRemotePassword();
        localSession.SetBufferSize(remoteSession.GetBufferSize());
        localSession.SetExchangeFlag(remoteSession.GetExchangeFlag());
        if (remoteSession.GetCredit() > MaxCreditCount) {
            throw new PgpException(671, "OFTP protocol error.");
        }
        this.SetCreditCount(remoteSession.GetCredit());
        if (protocolVersion == 3) {
            SetSecureAuthentication(remoteSession.IsSecure());
        }
    }
    /// <summary>
    /// Answers an authentication challenge: the 2-byte length at offsets 5 and 6 gives the size of
    /// the encrypted data at offset 7, which is decrypted with the auth and rollover identities and
    /// returned as an 'S' packet. A decryption failure ends the session with reason 12 and is
    /// logged, not thrown.
    /// </summary>
    private void ProcessAuthenticationChallenge() {
        int ad = PacketBuffer.JoinBytes(packet[5], packet[6]);
        byte[] ao = StringHelper.CopyRange(packet, 7, ad);
        SmimeMessage aq = new SmimeMessage(new SmimeLogger(this), new object());
        PacketBuffer ar;
        try {
            aq.SetInputBytes(ao);
            aq.SetSigningIdentity(GetTargetCertificate(1));
            aq.SetDecryptionIdentity(GetTargetCertificate(10));
            aq.ApplyConfig("parseInternalHeaders=false");
            aq.DecryptMessage();
        } catch (System.Exception ba) {
            string bb = "Authentication failed: " + PgpException.GetMessage(ba);
            SendEndSession(12, bb);
            WriteTokenCode(671, bb);
            return;
        }
        ar = new PacketBuffer(true);
        ar.WriteString("S");
        ar.WriteBytes(aq.GetOutputBytes());
        SendPacket(ar);
    }
    /// <summary>
    /// Handles an incoming SFID: reads the header, swaps the names so replies are addressed back to
    /// the sender, adopts format and security settings, asks the server whether to accept, then
    /// answers with SFPA or SFNA.
    /// </summary>
    private void ProcessStartFile() {
        receivingFile = true;
        fileReceived = false;
        incomingHeader.ReadFromBytes(packet, 4, protocolVersion);
        virtualFileName = incomingHeader.GetOriginator();
        originator = incomingHeader.GetDestination();
        recordFormat = incomingHeader.GetFileFormatCode();
        if (recordFormat == 2 || recordFormat == 3) {
            recordCount = 0;
        }
        maxRecordSize = incomingHeader.GetMaxRecordSize();
        if (protocolVersion == 3) {
            restartPosition = incomingHeader.GetRestartPosition();
            securityLevel = incomingHeader.GetSecurityLevel();
            compress = incomingHeader.GetCompressionAlgorithm() == 1;
            signedReceipt = StringHelper.EqualsIgnoreCase(incomingHeader.GetSignedEerpRequest(), "Y");
            fileDescription = incomingHeader.GetDescription();
        } else {
            restartPosition = incomingHeader.GetRestartPosition();
        }
        // The target path is the header's expansion of the template inside receiveDirectory;
        // ResolveReceivePath throws if it would land outside, e.g. "../x" from directory "in".
        receiveFilePaths[0] = receiveDirectory.Length > 0 ? ResolveReceivePath(receiveDirectory, incomingHeader.ExpandTemplate(receiveFileTemplate)) : "";
        bool[] ad = new bool[]{
            true
        };
        bool[] ao = new bool[]{
            overwrite
        };
        int[] aq = new int[1];
        string[] ar = new string[]{
            ""
        };
        // The handler may change accept, the target path in receiveFilePaths, overwrite, and the
        // rejection code and text.
        RaiseFileAccept(incomingHeader.GetVirtualFileName(), incomingHeader.GetFormattedDate(server.GetCharsetModeValue()), incomingHeader.GetDestination(), incomingHeader.GetOriginator(), ad, receiveFilePaths, ao, aq, ar);
        if (IsSignedReceiptActive() && !IsRouting()) {
            incomingHeader.InitCrypto();
        }
        overwrite = ao[0];
        answerReasonCode = "";
        // A rejection without text gets the standard text for its code. Accepting into
        // downloadStream clears the file path, and a refused overwrite of an existing file gives
        // reason 13.
        if (!ad[0]) {
            answerReasonCode = OdetteMessages.FormatCodeSafely(aq[0]);
            answerReasonText = ar[0];
            if (answerReasonText == null || answerReasonText.Length == 0) {
                answerReasonText = OdetteMessages.ParseFileReason(answerReasonCode);
            }
        } else if (downloadStream != null) {
            receiveFilePaths[0] = "";
        } else if (!ao[0] && new FilePath(receiveFilePaths[0]).Exists()) {
            answerReasonCode = 13.ToString();
            answerReasonText = "File exists and overwrite is set to false.";
        }
        // Any reason code means SFNA; the file start event and SFPA happen only for an accepted
        // file.
        if (answerReasonCode.Length > 0) {
            SendCommand(CommandSfna);
            return;
        }
        RaiseFileStart(0, receiveFilePaths, incomingHeader.GetVirtualFileName(), incomingHeader.GetFormattedDate(server.GetCharsetModeValue()), incomingHeader.GetDestination(), incomingHeader.GetOriginator());
        dataBufferCount = 0;
        SendCommand(CommandSfpa);
    }
    /// <summary>
    /// Resolves both paths fully and requires the file path to start with the directory path plus a
    /// separator, so a name may not leave the directory; the returned path is the
    /// uncombined-but-unresolved form.
    /// </summary>
    private static string ResolveReceivePath(string directory, string fileName) {
        string aq = System.IO.Path.Combine(directory, fileName);
        string ar = System.IO.Path.GetFullPath(directory);
        if (!ar.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !ar.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString())) {
            ar += System.IO.Path.DirectorySeparatorChar;
        }
        string ba = System.IO.Path.GetFullPath(aq);
        if (!ba.StartsWith(ar, System.StringComparison.Ordinal)) {
            throw new PgpException(FileIoErrorCode, "Invalid receive file name: the file must be stored inside the receive directory.");
        }
        return aq;
    }
    private void ProcessPositiveAnswer() {
        StringHelper.ToText(packet, 5, packet.Length - 5);
    }
    /// <summary>
    /// Reads the SFNA reason (2 digits at offset 5) and retry flag (offset 7); at level 3 a
    /// non-empty text (length at 8, text at 11) is thrown with the code. Every path ends in a 671
    /// exception; reason 13 gets the overwrite message.
    /// </summary>
    private void ProcessNegativeAnswer() {
        int ad = int.Parse(StringHelper.ToText(packet, 5, 2));
        if (StringHelper.EqualsIgnoreCase(StringHelper.ToText(packet, 7, 1), "y")) {
            retryRequested = true;
        }
        string ao;
        if (protocolVersion == 3) {
            int aq = int.Parse(StringHelper.ToText(packet, 8, 3));
            if (aq > 0) {
                string ar = aq > 0 ? StringHelper.ToText(packet, 11, aq) : "";
                throw new PgpException(671, ad.ToString() + ": " + ar);
            }
        }
        ao = OdetteMessages.GetFileReasonMessage(ad);
        if (ad == 13) {
            ao = "File exists and overwrite is set to false.";
        }
        throw new PgpException(671, ao);
    }
    /// <summary>
    /// An EFPA with Y, or the server's SendCdAfterEfpa setting, hands the turn over with CD;
    /// otherwise the session returns to phase 2 for the next file.
    /// </summary>
    private void ProcessEndFileAnswer() {
        string ao = StringHelper.ToText(packet, 5, 1);
        bool ad = server != null && server.GetSendCdAfterEfpa();
        if (ao.Equals("Y") | ad) {
            SendCommand(CommandCd);
        } else {
            protocolPhase = 2;
        }
    }
    /// <summary>
    /// Parses a received EERP, takes its destination and originator as sender code and send file
    /// name, and raises the receipt event with direction 0. If the handler's hash text is non-empty
    /// and not routing, a hash mismatch is logged as 682 and a signature check against
    /// receiptCertificate is logged as 683; neither throws.
    /// </summary>
    private void ProcessEndToEndResponse() {
        incomingReceipt.ReadFromBytes(packet, 4, protocolVersion);
        SetSenderCode(incomingReceipt.GetDestination());
        SetSendFileName(incomingReceipt.GetOriginator());
        string[] ad = new string[]{
            incomingReceipt.GetDataText()
        };
        RaiseFileSend(incomingReceipt.GetVirtualFileName(), incomingReceipt.GetFormattedDate(server.GetCharsetModeValue()), incomingReceipt.GetDestination(), incomingReceipt.GetOriginator(), incomingReceipt.GetCreator(), incomingReceipt.GetReasonCodeValue(), incomingReceipt.GetReasonTextValue(), ad, incomingReceipt.GetExtraDataText(), 0);
        byte[] ao = StringHelper.ToBytes(ad[0]);
        byte[] aq = incomingReceipt.GetExtraData();
        if (ao.Length != 0 && !IsRouting()) {
            if (!ByteBuffer2.AreEqual(ao, incomingReceipt.GetData())) {
                WriteTokenCode(ArgumentErrorCode, "Invalid hash.");
            }
            try {
                SmimeMessage ba = new SmimeMessage(new SmimeLogger(this), new object());
                ba.SetApplyBase64Encoding(false);
                ba.SetInputBytes(aq);
                ba.SetVerifiedSigner(receiptCertificate);
                ba.ApplyConfig("parseInternalHeaders=false");
                ba.VerifySignature();
            } catch (System.Exception ar) {
                WriteTokenCode(HashErrorCode, PgpException.GetMessage(ar));
            }
        }
    }
    /// <summary>
    /// Same checks as ProcessEndToEndResponse for a NERP, then, unless routing, logs the abort
    /// reason for its code as 671.
    /// </summary>
    private void ProcessNegativeResponse() {
        incomingReceipt.ReadExtended(packet, 4, protocolVersion);
        SetSenderCode(incomingReceipt.GetDestination());
        SetSendFileName(incomingReceipt.GetOriginator());
        string[] ad = new string[]{
            incomingReceipt.GetDataText()
        };
        RaiseFileSend(incomingReceipt.GetVirtualFileName(), incomingReceipt.GetFormattedDate(server.GetCharsetModeValue()), incomingReceipt.GetDestination(), incomingReceipt.GetOriginator(), incomingReceipt.GetCreator(), incomingReceipt.GetReasonCodeValue(), incomingReceipt.GetReasonTextValue(), ad, incomingReceipt.GetExtraDataText(), 0);
        byte[] ao = StringHelper.ToBytes(ad[0]);
        byte[] aq = incomingReceipt.GetExtraData();
        if (ao.Length != 0 && !IsRouting()) {
            if (!ByteBuffer2.AreEqual(ao, incomingReceipt.GetData())) {
                WriteTokenCode(ArgumentErrorCode, "Invalid hash.");
            }
            try {
                SmimeMessage bb = new SmimeMessage(new SmimeLogger(this), new object());
                bb.SetApplyBase64Encoding(false);
                bb.SetInputBytes(aq);
                bb.SetVerifiedSigner(receiptCertificate);
                bb.ApplyConfig("parseInternalHeaders=false");
                bb.VerifySignature();
            } catch (System.Exception ar) {
                WriteTokenCode(HashErrorCode, PgpException.GetMessage(ar));
            }
        }
        if (!IsRouting()) {
            string ba = OdetteMessages.GetAbortReasonText(incomingReceipt.GetReasonCodeValue());
            WriteTokenCode(671, ba);
        }
    }
    /// <summary>
    /// Reads the 2-digit ESID reason at offset 5; at level 3 with more than 10 bytes a 3-digit
    /// length at offset 7 and text at offset 10 are added in brackets. Reason 3 maps to the SSID
    /// code, 4 to the password code, 9 to 201, listed others to 671; receiving is cleared.
    /// </summary>
    private void ProcessEndSession() {
        int ad = int.Parse(StringHelper.ToText(packet, 5, 2));
        string ao = "";
        switch (ad) {
            case 1:
                ao += "Command not recognized.";
                break;
            case 2:
                ao += "Protocol violation.";
                break;
            case 3:
                ao += "Invalid client SSID code.";
                break;
            case 4:
                ao += "Invalid client password.";
                break;
            case 5:
                ao += "Local site emergency close down.";
                break;
            case 6:
                ao += "Command contained invalid data.";
                break;
            case 7:
                ao += "Exchange Buffer size error.";
                break;
            case 8:
                ao += "Resources not available.";
                break;
            case 9:
                ao += "Timeout.";
                break;
            case 10:
                ao += "Mode or capabilities incompatible.";
                break;
            case 11:
                ao += "Invalid challenge response.";
                break;
            case 12:
                ao += "Secure authentication requirements incompatible";
                break;
            case 99:
                ao += "Unspecified OFTP protocol error.";
                break;
        }
        if (protocolVersion == 3 && packet.Length > 10) {
            int aq = int.Parse(StringHelper.ToText(packet, 7, 3));
            string ar = StringHelper.ToText(packet, 10, aq);
            if (ar.Length > 0) {
                ao = ao + " (" + ar + ")";
            }
        }
        switch (ad) {
            case 1:
                WriteTokenCode(671, ao);
                break;
            case 2:
                WriteTokenCode(671, ao);
                break;
            case 3:
                WriteTokenCode(SsidErrorCode, ao);
                break;
            case 4:
                WriteTokenCode(677, ao);
                break;
            case 5:
                WriteTokenCode(671, ao);
                break;
            case 6:
                WriteTokenCode(671, ao);
                break;
            case 7:
                WriteTokenCode(671, ao);
                break;
            case 8:
                WriteTokenCode(671, ao);
                break;
            case 9:
                WriteTokenCode(201, ao);
                break;
            case 10:
                WriteTokenCode(671, ao);
                break;
            case 11:
                WriteTokenCode(671, ao);
                break;
            case 12:
                WriteTokenCode(671, ao);
                break;
            case 99:
                WriteTokenCode(671, ao);
                break;
        }
        receiving = false;
    }
    /// <summary>
    /// Logs the EFNA reason as "[EFNA:n]" plus its text and any level-3 detail, then clears
    /// receiving.
    /// </summary>
    private void ProcessEndFileNegativeAnswer() {
        int ad = int.Parse(StringHelper.ToText(packet, 5, 2));
        string ao = "[EFNA:" + ad.ToString() + "] ";
        ao += OdetteMessages.GetExtendedFileReasonMessage(ad);
        if (protocolVersion == 3 && packet.Length > 10) {
            int aq = int.Parse(StringHelper.ToText(packet, 7, 3));
            string ar = StringHelper.ToText(packet, 10, aq);
            if (ar.Length > 0) {
                ao = ao + " (" + ar + ")";
            }
        }
        WriteTokenCode(671, ao);
        receiving = false;
    }
    /// <summary>
    /// The low 6 bits of the subrecord header byte are its length, 0 to 63.
    /// </summary>
    private static int GetSubrecordLength(byte[] subrecord) {
        return subrecord[0] & 63;
    }
    /// <summary>
    /// Unpacks one D packet into its subrecords and writes them out. Data arriving after the
    /// transfer ended only triggers a one-time finish. After each packet it may return credit to
    /// the sender.
    /// </summary>
    private void ProcessData() {
        if (!receivingFile) {
            if (!fileReceived) {
                FinishReceivedFile();
            }
            return;
        }
        // Checked only before the first write, while no stream is open.
        if (receiveStream == null && downloadStream == null && !overwrite && receiveFilePaths[0].Length > 0 && new FilePath(receiveFilePaths[0]).Exists()) {
            throw new PgpException(681, "Local file exists and overwrite is set to false.");
        }
        dataBufferCount++;
        // Subrecords start at offset 5, after the length header and the 'D' byte; each is one
        // header byte followed by its length in data.
        int ad = 5;
        while (ad < packet.Length) {
            if (!receivingFile) {
                if (!fileReceived) {
                    FinishReceivedFile();
                }
                return;
            }
            int ao = GetSubrecordLength(StringHelper.CopyRange(packet, ad, 1));
            ad++;
            if (IsSignedReceiptActive() && !IsRouting()) {
                incomingHeader.ProcessCipherInput(StringHelper.CopyRange(packet, ad, ao));
            }
            this.WriteReceivedData(packet, ad, ao);
            ad += ao;
            // Records are counted per subrecord only for plain fixed or variable data.
            if (!IsSecurityActive() && !IsCompressionActive()) {
                if (recordFormat == 2 || recordFormat == 3) {
                    recordCount++;
                }
            }
        }
        if (IsSimplifiedTransferEvent()) {
            RaiseFileProgress(0, receiveFilePaths[0], incomingHeader.GetVirtualFileName(), incomingHeader.GetFormattedDate(server.GetCharsetModeValue()), incomingHeader.GetDestination(), incomingHeader.GetOriginator(), bytesReceived, SecurityProvider.EmptyBytes);
        }
        // After as many packets as the credit allows, a CDT ('C' and two reserved bytes) lets the
        // sender continue and the counter starts again; with credit 5, every fifth packet triggers
        // it.
        if (dataBufferCount >= this.GetCreditCount()) {
            try {
                PacketBuffer aq = new PacketBuffer(true);
                aq.WriteString("C");
                aq.WriteFixedString("", 2, "Reserved");
                SendPacket(aq);
                dataBufferCount = 0;
            } catch (System.Exception ar) {
                throw new PgpException(678, "Error sending packet: " + PgpException.GetMessage(ar));
            }
        }
    }
    /// <summary>
    /// Closes the incoming stream, decodes a temporary file into the target, and asks the server
    /// through the completion event whether the file is accepted. It then marks the file received,
    /// clears receiving and wakes waiters on SyncLock such as RunReceiveLoop.
    /// </summary>
    private void FinishReceivedFile() {
        if (IsSignedReceiptActive() && !IsRouting()) {
            incomingHeader.FinishCipher();
        }
        bool[] ad;
        try {
            if (receiveStream != null) {
                receiveStream.Close();
            } else if (downloadStream != null && closeStreamAfterTransfer) {
                downloadStream.Close();
            }
            receiveStream = null;
            if (tempReceiveFile.Length > 0) {
                DecodeReceivedFile(receiveFilePaths[0], tempReceiveFile);
            }
        } catch (System.Exception ao) {
            WriteTokenCode(679, "Error closing file: " + PgpException.GetMessage(ao));
            throw new PgpException(679, "Error closing file: " + PgpException.GetMessage(ao));
        }
        fileAccepted = true;
        ad = new bool[]{
            fileAccepted
        };
        RaiseFileComplete(0, receiveFilePaths[0], incomingHeader.GetVirtualFileName(), incomingHeader.GetFormattedDate(server.GetCharsetModeValue()), incomingHeader.GetDestination(), incomingHeader.GetOriginator(), outgoingReceipt.GetReasonCodeValue(), outgoingReceipt.GetReasonTextValue(), bytesReceived, incomingHeader.GetCipherDataText(), ad);
        // The handler's answer decides the Y or N of the EFPA that follows and whether a receipt
        // is sent.
        fileAccepted = ad[0];
        // The file error event is raised only for a header with a valid file date addressed to the
        // local SSID code, passing its Julian day.
        if (incomingHeader.HasValidFileDate() && incomingHeader.GetDestination().Equals(localSession.GetRemoteSsidCode())) {
            RaiseFileError(receiveFilePaths[0], incomingHeader.GetJulianDay());
        }
        fileReceived = true;
        receiving = false;
        DictionaryHelper.PulseAll(SyncLock);
    }
    /// <summary>
    /// Reverses EncodeStream: decrypt, then decompress, then verify, each into a temporary file
    /// that replaces the previous one. A failing step sets the receipt reason (33, 32 or 31) and
    /// text when none is set, logs it, and skips the remaining steps.
    /// </summary>
    private string DecodeReceivedFile(string targetPath, string sourcePath) {
        FileInputStream aq = null;
        FileOutputStream ar = null;
        bool ba = false;
        string bb = "";
        string bc = "";
        string bd = "";
        try {
            if (IsEncryptionActive()) {
                try {
                    try {
                        bb = OdetteMessages.GenerateTempPath(tempPath, targetPath + ".decrypted", SyncLock);
                        SmimeMessage bl = new SmimeMessage(new SmimeLogger(this), new object());
                        bl.SetSigningIdentity(GetTargetCertificate(2));
                        bl.SetDecryptionIdentity(GetTargetCertificate(10));
                        bl.ApplyConfig("parseInternalHeaders=false");
                        bl.SetInputFilePath(sourcePath);
                        bl.SetOutputFilePath(bb);
                        bl.DecryptMessage();
                        new FilePath(sourcePath).Delete();
                        sourcePath = bb;
                    } catch (System.Exception be) {
                        outgoingReceipt.SetReasonCodeIfEmpty(33);
                        outgoingReceipt.SetCreatorIfEmpty(OdetteMessages.GetAbortReasonText(33));
                        WriteTokenCode(671, 33.ToString() + ":" + OdetteMessages.GetAbortReasonText(33) + " (" + PgpException.GetMessage(be) + ")");
                        ba = true;
                    }
                } finally {
                    // A step's temporary output is removed unless it became the new source.
                    if (!sourcePath.Equals(bb)) {
                        OdetteMessages.DeleteFileQuietly(bb);
                    }
                }
            }
            if (!ba && IsCompressionActive()) {
                try {
                    try {
                        bc = OdetteMessages.GenerateTempPath(tempPath, targetPath + ".decompressed", SyncLock);
                        aq = new FileInputStream(sourcePath);
                        ar = new FileOutputStream(bc);
                        SmimeMessageFilter bu = new SmimeMessageFilter((IBlockWriter)null, SyncLock, ar);
                        bu.SetDisposeFlag(this.HasPendingWork());
                        bu.SetEncrypted(false);
                        bu.SetIsSigned(false);
                        bu.SetAutoFlushInput(false);
                        bu.ProcessMessage("Content-Type: application/pkcs7-mime; smime-type=compressed-data;", aq);
                        aq.Close();
                        aq = null;
                        ar.Close();
                        ar = null;
                        new FilePath(sourcePath).Delete();
                        sourcePath = bc;
                    } catch (System.Exception bh) {
                        outgoingReceipt.SetReasonCodeIfEmpty(32);
                        outgoingReceipt.SetCreatorIfEmpty(OdetteMessages.GetAbortReasonText(32));
                        WriteTokenCode(671, 32.ToString() + ":" + OdetteMessages.GetAbortReasonText(32) + " (" + PgpException.GetMessage(bh) + ")");
                        ba = true;
                    }
                } finally {
                    if (aq != null) {
                        try {
                            aq.Close();
                            aq = null;
                        } catch (System.IO.IOException) {
                        }
                    }
                    if (ar != null) {
                        try {
                            ar.Close();
                            ar = null;
                        } catch (System.IO.IOException) {
                        }
                    }
                    if (!sourcePath.Equals(bc)) {
                        OdetteMessages.DeleteFileQuietly(bc);
                    }
                }
            }
            if (!ba && IsSigningActive()) {
                try {
                    try {
                        bd = OdetteMessages.GenerateTempPath(tempPath, targetPath + ".verified", SyncLock);
                        aq = new FileInputStream(sourcePath);
                        ar = new FileOutputStream(bd);
                        SmimeMessage bi = new SmimeMessage(new SmimeLogger(this), new object());
                        // Both the verify and rollover verify certificates are offered, so a
                        // signature by either one is accepted.
                        if (rolloverVerifyCertificate != null) {
                            bi.GetAdditionalCertificates().Add(rolloverVerifyCertificate);
                        }
                        if (verifyCertificate != null) {
                            bi.GetAdditionalCertificates().Add(verifyCertificate);
                        }
                        bi.SetInputStream(aq);
                        bi.SetOutputStream(ar);
                        bi.ApplyConfig("parseInternalHeaders=false");
                        bi.VerifySignature();
                        aq.Close();
                        aq = null;
                        ar.Close();
                        ar = null;
                        new FilePath(sourcePath).Delete();
                        sourcePath = bd;
                    } catch (System.Exception bj) {
                        outgoingReceipt.SetReasonCodeIfEmpty(31);
                        outgoingReceipt.SetCreatorIfEmpty(OdetteMessages.GetAbortReasonText(31));
                        WriteTokenCode(671, 31.ToString() + ":" + OdetteMessages.GetAbortReasonText(31) + " (" + PgpException.GetMessage(bj) + ")");
                        ba = true;
                    }
                } finally {
                    if (aq != null) {
                        try {
                            aq.Close();
                            aq = null;
                        } catch (System.IO.IOException) {
                        }
                    }
                    if (ar != null) {
                        try {
                            ar.Close();
                            ar = null;
                        } catch (System.IO.IOException) {
                        }
                    }
                    if (!sourcePath.Equals(bd)) {
                        OdetteMessages.DeleteFileQuietly(bd);
                    }
                }
            }
            // On failure the partial result is deleted only when the server asks for it; on
            // success an existing target is deleted first when overwriting, and a failed move
            // throws 679.
            if (IsSecurityActive() || IsCompressionActive()) {
                if (ba) {
                    if (server.GetDeleteOnError()) {
                        new FilePath(sourcePath).Delete();
                    }
                } else {
                    if (overwrite) {
                        new FilePath(targetPath).Delete();
                    }
                    if (!DictionaryHelper.MoveFile(sourcePath, targetPath)) {
                        WriteTokenCode(679, "Error processing file: Failed to move the result file from '" + sourcePath + "' to '" + targetPath + "'.");
                        throw new PgpException(679, "Error processing file: Failed to move the result file from '" + sourcePath + "' to '" + targetPath + "'.");
                    }
                }
            }
        } catch (System.Exception bk) {
            WriteTokenCode(679, "Error processing file: " + PgpException.GetMessage(bk));
            throw new PgpException(679, "Error processing file: " + PgpException.GetMessage(bk));
        }
        return targetPath;
    }
    /// <summary>
    /// Opens the incoming stream on the first write. A download stream is wrapped in a filter that
    /// decrypts, decompresses and verifies as configured, unless routing; otherwise a file is
    /// opened, a temporary .tmp one when decoding is needed.
    /// </summary>
    private void WriteReceivedData(byte[] buffer, int offset, int length) {
        try {
            string ar;
            if (receiveStream == null && downloadStream != null) {
                SmimeMessageFilter ba = new SmimeMessageFilter((IBlockWriter)new SmimeLogger(this), SyncLock, downloadStream);
                ba.SetDisposeFlag(this.HasPendingWork());
                ba.SetEncrypted(!IsRouting() && IsEncryptionActive());
                ba.SetEmptyHeadersAllowed(!IsRouting() && IsCompressionActive());
                ba.SetIsSigned(!IsRouting() && IsSigningActive());
                ba.SetSigningCertificate(GetTargetCertificate(2));
                ba.SetRolloverCertificate(GetTargetCertificate(10));
                if (rolloverVerifyCertificate != null) {
                    ba.AddRecipientCertificate(rolloverVerifyCertificate);
                }
                if (verifyCertificate != null) {
                    ba.AddRecipientCertificate(verifyCertificate);
                }
                ba.SetAutoFlushInput(false);
                receiveStream = new ChunkedOutputStream(ba, closeStreamAfterTransfer);
            }
            if (receiveStream == null && receiveFilePaths[0].Length > 0) {
                // The byte count restarts only when a file is opened; the download stream path
                // does not reset it.
                bytesReceived = 0L;
                string bb = receiveFilePaths[0];
                if ((IsSecurityActive() || IsCompressionActive()) && !IsRouting()) {
                    bb = OdetteMessages.GenerateTempPath(tempPath, bb + ".tmp", SyncLock);
                    tempReceiveFile = bb;
                } else {
                    tempReceiveFile = "";
                }
                receiveStream = new FileOutputStream(bb);
            }
            // Progress is raised per subrecord with its bytes unless the server uses simplified
            // events, which ProcessData raises once per packet instead.
            bytesReceived += length;
            ar = tempReceiveFile.Length > 0 ? tempReceiveFile : receiveFilePaths[0];
            if (!IsSimplifiedTransferEvent()) {
                RaiseFileProgress(0, ar, incomingHeader.GetVirtualFileName(), incomingHeader.GetFormattedDate(server.GetCharsetModeValue()), incomingHeader.GetDestination(), incomingHeader.GetOriginator(), bytesReceived, StringHelper.CopyRange(buffer, offset, length));
            }
            if (receiveStream != null) {
                receiveStream.Write(buffer, offset, length);
            }
        } catch (System.Exception bc) {
            WriteTokenCode(679, "Error writing data to file: " + PgpException.GetMessage(bc));
            throw new PgpException(679, "Error writing data to file: " + PgpException.GetMessage(bc));
        }
    }
    /// <summary>
    /// Reads packets in two phases: 4 header bytes, then the rest. Bytes 1 to 3 of the header give
    /// the total length, header included; a length of 4 has no body. For length 10 the header is
    /// copied into a 10-byte packet and 6 more bytes are requested.
    /// </summary>
    public override void OnDataReceived(byte[] buffer, bool endOfLine) {
        try {
            switch (readPhase) {
                case 0:
                    SystemUtils.CopyElements(buffer, 0, header, headerOffset, buffer.Length);
                    headerOffset += buffer.Length;
                    if (headerOffset < header.Length) {
                        SetMaxLineLength(header.Length - headerOffset);
                    } else {
                        int aq = StringHelper.ReadNumber(header, 1, 3);
                        if (aq - headerOffset == 0) {
                            SetMaxLineLength(4);
                            headerOffset = 0;
                        } else {
                            packet = new byte[aq];
                            SystemUtils.CopyElements(header, 0, packet, 0, header.Length);
                            SetMaxLineLength(aq - headerOffset);
                            packetOffset = 4;
                            readPhase = 1;
                        }
                    }
                    break;
                case 1:
                    SystemUtils.CopyElements(buffer, 0, packet, packetOffset, buffer.Length);
                    packetOffset += buffer.Length;
                    if (packetOffset < packet.Length) {
                        SetMaxLineLength(packet.Length - packetOffset);
                    } else {
                        // A complete packet is logged as incoming, the reader is reset for the
                        // next header, and then it is handled.
                        TrackPacket(0, packet);
                        SetMaxLineLength(4);
                        readPhase = 0;
                        headerOffset = 0;
                        HandlePacket();
                    }
                    break;
            }
        } catch (System.Exception ba) {
            // Any failure while handling is stored and the peer is sent ESID reason 99; errors
            // from that send are ignored.
            SetLastException(ba as PgpException ?? new PgpException(ba));
            string bb = ba.Message;
            try {
                SendEndSession(99, bb);
            } catch (System.Exception) {
            }
        }
        // Waiters on SyncLock are woken after every chunk so their loop conditions are checked
        // again.
        DictionaryHelper.PulseAll(SyncLock);
        base.OnDataReceived(buffer, endOfLine);
    }
    /// <summary>
    /// On disconnect the incoming stream is closed and any temporary receive file deleted, so a
    /// half-received encoded file is not left behind.
    /// </summary>
    public override void OnDisconnectionComplete(int code, string description) {
        try {
            if (receiveStream != null) {
                receiveStream.Close();
            } else if (downloadStream != null && closeStreamAfterTransfer) {
                downloadStream.Close();
            }
            receiveStream = null;
            if (tempReceiveFile.Length > 0) {
                new FilePath(tempReceiveFile).Delete();
            }
        } catch (System.Exception aq) {
            WriteTokenCode(679, "Error closing file: " + PgpException.GetMessage(aq));
            throw new PgpException(679, "Error closing file: " + PgpException.GetMessage(aq));
        }
        base.OnDisconnectionComplete(code, description);
    }
    /// <summary>
    /// Runs for each packet in either direction (0 received, 1 sent): updates protocolPhase, logs
    /// rejections, adjusts the logged copy for SSID and the friendly format, raises the data event
    /// and flips the turn on CD.
    /// </summary>
    private void TrackPacket(int direction, byte[] packetData) {
        int aq = packetData[4];
        bool ar = direction == 0;
        switch (aq) {
            case CommandSsrm:
                protocolPhase = 1;
                break;
            case CommandSsid:
                // Phase 2 is set only when this side sends SSID.
                if (!ar) {
                    protocolPhase = 2;
                }
                break;
            case CommandSfid:
                protocolPhase = 3;
                break;
            case CommandSfpa:
                protocolPhase = 4;
                break;
            case CommandSfna:
                protocolPhase = 9;
                WriteTokenCode(687, "File was not accepted by the destination.");
                break;
            case CommandEfid:
                protocolPhase = 5;
                break;
            case CommandEfpa:
                protocolPhase = 6;
                break;
            case CommandEfna:
                protocolPhase = 6;
                WriteTokenCode(687, "File was not successfully received by the destination.");
                break;
            case CommandEsid:
                protocolPhase = 8;
                break;
            case CommandEerp:
                protocolPhase = 7;
                break;
            case CommandNerp:
                protocolPhase = 7;
                if (ar) {
                    WriteTokenCode(687, "The file was not processed successfully by the destination.");
                }
                break;
        }
        if (server.IsTransportEncrypted() && aq == CommandSsid) {
            packetData = OftpSession2.ApplyPadding(packetData);
        }
        if (server != null && server.GetFriendlyLogFormat()) {
            packetData = OftpSession2.ComputeDigest(packetData);
        }
        RaiseDataRecord(direction, packetData, aq, OdetteMessages.GetCommandDescription(aq));
        if (aq == CommandCd) {
            ToggleSpeaker();
        }
    }
    /// <summary>
    /// Restarts framing at a 4-byte header and sends the ready message.
    /// </summary>
    public override void OnRequestComplete() {
        SetMaxLineLength(4);
        SendCommand(CommandReadyMessage);
    }
    /// <summary>
    /// The Raise methods and NotifyReadyToTransfer forward to the server's event methods with this
    /// connection's id; array arguments let handlers pass values back.
    /// </summary>
    public void NotifyReadyToTransfer() {
        server.NotifyClientClosed(connectionId);
    }
    public void RaiseAuthentication(string ssid, string password, int version, int[] selectedVersion, bool[] accept, int[] reasonCode, string[] reasonText) {
        server.RaiseSessionEvent(connectionId, ssid, password, version, selectedVersion, accept, reasonCode, reasonText);
    }
    public void RaiseFileAccept(string fileName, string dateTime, string fileDestination, string fileOriginator, bool[] accept, string[] localFiles, bool[] overwriteFile, int[] reasonCode, string[] reasonText) {
        server.RaiseFileStatusChanged(connectionId, fileName, dateTime, fileDestination, fileOriginator, accept, localFiles, overwriteFile, reasonCode, reasonText);
    }
    public void RaiseDataRecord(int direction, byte[] packetData, int command, string description) {
        server.RaiseDataReceived(connectionId, direction, packetData, command, description);
    }
    public void RaiseFileStart(int direction, string[] localFiles, string fileName, string dateTime, string fileDestination, string fileOriginator) {
        server.RaiseReceiptEvent(connectionId, direction, localFiles, fileName, dateTime, fileDestination, fileOriginator);
    }
    public void RaiseFileProgress(int direction, string localFile, string fileName, string dateTime, string fileDestination, string fileOriginator, long byteCount, byte[] chunk) {
        server.RaiseFileCompleted(connectionId, direction, localFile, fileName, dateTime, fileDestination, fileOriginator, byteCount, chunk);
    }
    public void RaiseFileComplete(int direction, string localFile, string fileName, string dateTime, string fileDestination, string fileOriginator, int reasonCode, string reasonText, long byteCount, string cipherData, bool[] accept) {
        server.RaiseFileTransferred(connectionId, direction, localFile, fileName, dateTime, fileDestination, fileOriginator, reasonCode, reasonText, byteCount, cipherData, accept);
    }
    public void RaiseFileSend(string fileName, string dateTime, string receiptDestination, string receiptOriginator, string creator, int reasonCode, string reasonText, string[] hashText, string signatureText, int direction) {
        server.RaiseSessionAlert(connectionId, fileName, dateTime, receiptDestination, receiptOriginator, creator, reasonCode, reasonText, hashText, signatureText, direction);
    }
    public void RaiseFileError(string localFile, int julianDay) {
        server.RaiseNotification(connectionId, localFile, julianDay);
    }
}
}
