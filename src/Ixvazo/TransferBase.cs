/*
 * Provides the shared machinery for HTTP transfer clients built on HttpRequestClient: it holds the
 * local file or stream endpoints, the range and resume settings, the encryption settings and the
 * request and response header lists, while derived classes supply sending and response handling
 * through three abstract methods. Outgoing data is pushed by ProcessTransfer in FragmentSize
 * pieces. Downloads are prepared by StartTransferInternal, which routes encrypted downloads
 * through a temporary file or a decrypting stream wrapper, and are completed by FinishTransfer,
 * which decrypts and delivers the result. Callbacks from the base class (ForwardChunk,
 * ForwardCount, ForwardLimit) are relayed to an optional listener and also drive a nesting-aware
 * progress state machine that reports percentages through ForwardRange. GetPath runs after a
 * transfer to undo append mode, the transfer limit and the attached streams.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Ixvazo
{
    /// <summary>
    /// TransferBase
    /// </summary>
    abstract class TransferBase : HttpRequestClient
    {
        public const int P = 0;
        public const int t = 1;
        public const int fno = 2;
        public const int d = 3;
        public const int FileKind4 = 4;
        public const int k = 5;
        public const string F = "/";
        public const string Backslash = "\\";
        public const string fnp = "application/json";
        public const string j = "application/octet-stream";
        public const string fnq = "application/xml";
        /// <summary>
        /// 10485760 bytes (10 MiB) is also the FragmentSize that Initialize sets. MaxFragmentSize
        /// below equals the upper bound that SetFragmentSize accepts.
        /// </summary>
        public const int fnr = 10485760;
        public const int y = 1;
        public const int MaxFragmentSize = int.MaxValue;
        public const string fns = "Content-Length";
        public const string fnt = "Content-MD5";
        public const string fnu = "ETag";
        public const string fnv = "If-Match";
        public const string fnw = "Last-Modified";
        public const string LocationHeader = "Location";
        public const string O = LocationHeader;
        public const string fnx = "Range";
        public const string Q = "x-ms-range";
        public const int fny = 7;
        public const int C = 8;
        public const string fnz = "<#[|]#>";
        /// <summary>
        /// Error codes from 600 to 612. The literal codes thrown below (602, 604, 606, 608, 609,
        /// 610, 611, 612) fall in this range, and several named aliases, such as AlreadyExistsError
        /// for 608 and ResumeError for 609, share those values.
        /// </summary>
        public const int foa = 600;
        /// <summary>
        /// Declared with new, so it hides an inherited ProtocolError member. Code that reaches the
        /// name through this class sees 600.
        /// </summary>
        public new const int ProtocolError = foa;
        public const int ServerError = 601;
        public const int fob = 602;
        public const int B = 603;
        public const int m = 604;
        public const int InvalidIndexError = 605;
        public const int s = InvalidIndexError;
        public const int x = 606;
        public const int IsFolderError = 607;
        public const int A = IsFolderError;
        public const int AlreadyExistsError = 608;
        public const int ResumeError = 609;
        public const int f = ResumeError;
        public const int foe = 610;
        public const int fof = 611;
        public const int fog = 612;
        /// <summary>
        /// Names of query parameters and resource fields, kept here so that derived clients build
        /// requests from one shared set of strings.
        /// </summary>
        public const string foh = "comp";
        public const string foi = "delimiter";
        public const string E = "description";
        public const string foj = "fields";
        public const string FileResourceType = "file";
        public const string fol = "folder";
        public const string fom = "id";
        public const string fon = "limit";
        public const string foo = "marker";
        public const string fop = "maxresults";
        public const string foq = "name";
        public const string fos = "offset";
        public const string OpName = "op";
        public const string PathName = "path";
        public const string ww = PathName;
        public const string PrefixName = "prefix";
        public const string QueryName = "query";
        public const string RecursiveName = "recursive";
        public const string ResourceTypeName = "restype";
        public const string wB = "type";
        public const string TypeName = wB;
        /// <summary>
        /// These name the literal values used further down: direction 0 for sending and 1 for
        /// receiving, progress states 0 to 4 held in progressState, and the byte-count markers -1
        /// (no count) and -2 (a pass ended) that UpdateProgress receives.
        /// </summary>
        private const int DirectionSend = 0;
        private const int DirectionReceive = 1;
        private const int UnknownValue = -1;
        private const int ProgressNoChange = -1;
        private const int ProgressFinished = -2;
        private const int ProgressIdle = 0;
        private const int ProgressSendStart = 1;
        private const int ProgressSending = 2;
        private const int ProgressReceiveStart = 3;
        private const int ProgressReceiving = 4;
        public const int tL = 0;
        public const int tv = 1;
        public const int fot = 2;
        public const long fou = -1;
        public const string wN = "/json/id";
        public const string IdXPath = wN;
        /// <summary>
        /// UTF-8 byte order mark. ReadResponseText strips it from the front of a response body
        /// before decoding.
        /// </summary>
        public static byte[] UtfByteOrderMark = new byte[] { 239, 187, 191 };
        /// <summary>
        /// Path of the temporary file that holds an encrypted download before it is decrypted.
        /// FinishTransfer clears it after use, so a value set through the DownloadTempFile option
        /// serves a single download.
        /// </summary>
        protected internal TextBuffer downloadTempFile = new TextBuffer();
        /// <summary>
        /// Read and written only through the AccumulatePages config option in this class.
        /// Initialize switches it on.
        /// </summary>
        protected internal bool AccumulatePages;
        protected internal TextBuffer encryptionIv = new TextBuffer();

        protected internal TextBuffer encryptionKey = new TextBuffer();

        protected internal TextBuffer keyPassword = new TextBuffer();

        protected internal StringCell LocalPath2 = new StringCell();

        /// <summary>
        /// Set by the AllowTransferEventOnly config option. While it is true, each ForwardChunk
        /// call first runs ResetResponseBuffers. The public AllowTransferEventOnly field that
        /// BoolToBit sets is a separate value.
        /// </summary>
        private bool allowTransferEventOnlyFlag = false;

        /// <summary>
        /// Passed to SetTransferLimit only while a transfer is active. EnableTransferLimit(true)
        /// applies it, and GetPath sets the limit back to 0.
        /// </summary>
        protected internal long transferredDataLimit;

        /// <summary>
        /// Range in "start-end" form without the "bytes=" prefix, for example "100-199" or "500-".
        /// It is read by BuildRangeHeader, and also by GetHost and ResumeIfNeeded when they decide
        /// whether a resume is under way.
        /// </summary>
        protected internal TextBuffer RangeHeader = new TextBuffer();

        /// <summary>
        /// Index from 0 to 12, checked by SetEncryptionAlgorithm. It picks the decryptor in
        /// CreateDecryptor and the key size in EncryptOrDecrypt and DeriveKeyAndIv.
        /// </summary>
        protected internal int encryptionAlgorithm;

        /// <summary>
        /// Size in bytes of each fragment that ProcessTransfer reads and hands to
        /// OnChunkTransferred. It also sets the fragment count reported through ReportBits.
        /// </summary>
        protected internal int FragmentSize;

        protected internal bool Overwrite;

        /// <summary>
        /// When true, progress counts from the start of the whole file, so a resumed transfer
        /// begins at StartByte. When false, it counts only the bytes of this transfer.
        /// </summary>
        protected internal bool progressAbsolute;

        /// <summary>
        /// Minimum change in percentage between two progress events. FireProgress always reports
        /// 100 and an unknown percentage (-1), whatever the step.
        /// </summary>
        protected internal int progressStep;

        /// <summary>
        /// Byte offset at which a transfer starts. It is skipped in the source by ProcessTransfer
        /// and added into the range by BuildRangeHeader. ProcessTransfer sets it back to 0 once its
        /// loop ends.
        /// </summary>
        protected internal long StartByte;

        protected internal bool UsePlatformHash;

        protected internal bool AllowTransferEventOnly;

        /// <summary>
        /// Raw request and response text, filled by GetAllowCompression. It accumulates across
        /// requests until GetEncodeUrl clears it.
        /// </summary>
        protected internal TextBuffer rawRequest = new TextBuffer();
        protected internal TextBuffer rawResponse = new TextBuffer();
        protected internal TextBuffer tempPath = new TextBuffer();
        /// <summary>
        /// Headers added through AddRequestHeader may repeat. Response headers replace an existing
        /// entry that has the same case-insensitive name (see SetParameter).
        /// </summary>
        protected internal ObjectList RequestHeaders2 = new ObjectList();
        protected internal ObjectList ResponseHeaders = new ObjectList();
        protected internal TextBuffer ContentHeaders = new TextBuffer();

        /// <summary>
        /// Listener that receives relayed events. It is set only when the constructor's listener
        /// implements IDataWriter, so every relay below checks it for null.
        /// </summary>
        private IDataWriter eventSink;

        /// <summary>
        /// Stream that downloaded data is attached to via SetUploadAttachment, wrapped in
        /// EncryptingStream2 when the download must be decrypted. Setting it clears the local path.
        /// </summary>
        protected internal ByteStream2 uploadSource;

        /// <summary>
        /// Stream that ProcessTransfer reads outgoing data from. GetUploadLength and the seek
        /// helpers measure and move this stream. Setting it clears the local path.
        /// </summary>
        protected internal ByteStream2 downloadTarget;

        protected internal bool verboseLogging;

        /// <summary>
        /// Number of fragments for the current ProcessTransfer run, with currentFragment as the
        /// 1-based counter reported through ReportBits. Both are 0 between runs.
        /// </summary>
        private int totalFragments;

        private int currentFragment;

        /// <summary>
        /// Set by Interrupt and consumed by IsContentLengthZero, which throws once and then clears
        /// it.
        /// </summary>
        private bool interrupted;

        /// <summary>
        /// When true, a Range value alone no longer counts as a resume in GetHost, ResumeIfNeeded
        /// and StartTransferInternal. Only a positive StartByte does.
        /// </summary>
        protected internal bool ignoreRangeForResume;

        /// <summary>
        /// 0 idle, 1 send started, 2 sending, 3 receive started, 4 receiving. UpdateProgress moves
        /// through these states and ResetProgress returns to 0.
        /// </summary>
        private int progressState;

        /// <summary>
        /// Bytes done = progressBase + progressDelta. progressBase accumulates completed send
        /// passes (or holds the StartByte offset), and progressDelta holds the count of the current
        /// pass.
        /// </summary>
        private long progressBase;

        /// <summary>
        /// Last percentage reported. ResetProgress sets it to -1, so with the default step of 1 the
        /// first 0% still fires (0 - (-1) = 1).
        /// </summary>
        private int lastPercent;

        private long progressDelta;

        /// <summary>
        /// Nesting counter, so that nested EnterProgress calls share one progress run. Only the
        /// outermost call initialises it, and ResetProgress(false) clears state only when the count
        /// drops to 0.
        /// </summary>
        private int progressDepth;

        /// <summary>
        /// -1 means the total is unknown. GetPercentDone then returns -1 and every progress call is
        /// forwarded.
        /// </summary>
        private long progressTotal;

        public TransferBase(object listener, object owner) : base(listener, owner)
        {
            // Any listener is passed to the base constructor. It is also kept here only if it can
            // receive the relayed events.
            if (listener is IDataWriter)
            {
                eventSink = (IDataWriter)listener;
            }

            // Runs after the base constructor, so the defaults here override whatever the base set
            // up.
            Initialize();
        }

        /// <summary>
        /// Called by SendRequestInternal with the body bytes encoded in the configured charset and
        /// a length of -1. The last argument is the parseResponse choice.
        /// </summary>
        protected internal abstract void SendBytes(string requestUrl, int method, byte[] data, int length, bool flag);

        /// <summary>
        /// Receives the decoded response body when ExecuteRequest fails with a body and an error
        /// code other than 301 or 201.
        /// </summary>
        protected internal abstract void HandleErrorBody(TextBuffer body);

        /// <summary>
        /// Receives the decoded response body after a successful ExecuteRequest when parseResponse
        /// is true.
        /// </summary>
        protected internal abstract void HandleResponseBody(TextBuffer body);

        /// <summary>
        /// Initialize
        /// </summary>
        private void Initialize()
        {
            // Also called by Reset, so every field here returns to these values on each reset, not
            // only at construction.
            AccumulatePages = true;
            verboseLogging = false;
            uploadSource = null;
            transferredDataLimit = 0;
            encryptionAlgorithm = 0;
            totalFragments = 0;
            currentFragment = 0;
            FragmentSize = 10485760;
            interrupted = false;
            Overwrite = false;
            progressAbsolute = true;
            progressDepth = 0;
            progressStep = 1;
            ignoreRangeForResume = false;
            StartByte = 0;
            downloadTarget = null;
            UsePlatformHash = true;
            AllowTransferEventOnly = false;
            // Resets progress to idle (depth 0, counters -1). The next call clears the raw request
            // and response text.
            GetRequestRecordingText();
            GetEncodeUrl();
            SetRetryValue(1048576);
            downloadTempFile.Clear();
            encryptionIv.Clear();
            encryptionKey.Clear();
            keyPassword.Clear();
            LocalPath2.Clear();
            RequestHeaders2.Clear();
            ResponseHeaders.Clear();
            RangeHeader.Clear();
            ContentHeaders.Clear();
            tempPath.Clear();
            // Applied as a base configuration option on every Initialize, so Reset brings it back
            // as well.
            ApplyConfig("AlwaysFireStartTransfer=True");
            allowTransferEventOnlyFlag = false;
            ((SecurityProvider)this).Configuration.SetCharset("utf-8");
            ((SecurityProvider)this).Configuration.SetCharset("utf-8");
        }

        /// <summary>
        /// Gets encryption algorithm
        /// </summary>
        /// <returns>encryption algorithm index (0 to 12)</returns>
        public int GetEncryptionAlgorithm()
        {
            return encryptionAlgorithm;
        }

        /// <summary>
        /// Sets encryption algorithm
        /// </summary>
        /// <param name="algorithm">encryption algorithm index (0 to 12)</param>
        public void SetEncryptionAlgorithm(int algorithm)
        {
            // Out-of-range indexes throw code 202 and leave the current algorithm unchanged.
            if (algorithm < 0 || algorithm > 12)
            {
                throw new PgpException(202, "Invalid encryption algorithm.");
            }
            else
            {
                encryptionAlgorithm = algorithm;
            }
        }

        /// <summary>
        /// Gets initialization vector to be used for encryption/decryption
        /// </summary>
        /// <returns>initilization vector</returns>
        public string GetEncryptionIV()
        {
            // Returned as stored text. DecodeKeyBytes turns it into raw bytes only when a
            // decryptor or cipher is built.
            return encryptionIv.GetText();
        }

        /// <summary>
        /// Sets initialization vector to be used for encryption/decryption
        /// </summary>
        /// <param name="iv">initilization vector</param>
        public void SetEncryptionIV(string iv)
        {
            encryptionIv.SetText(iv);
        }

        /// <summary>
        /// Gets key to be used for encryption/decryption
        /// </summary>
        /// <returns>key</returns>
        public string GetEncryptionKey()
        {
            return encryptionKey.GetText();
        }

        /// <summary>
        /// Sets key to be used for encryption/decryption
        /// </summary>
        /// <param name="key">key</param>
        public void SetEncryptionKey(string key)
        {
            // The key is used directly only together with an IV (see DeriveKeyAndIv). Otherwise
            // the password decides the key.
            encryptionKey.SetText(key);
        }

        /// <summary>
        /// Gets password to be used for deriving a key for encryption/decryption
        /// </summary>
        /// <returns>password</returns>
        public string GetEncryptionPassword()
        {
            return keyPassword.GetText();
        }

        /// <summary>
        /// Sets password to be used for deriving a key for encryption/decryption
        /// </summary>
        /// <param name="encryptionPassword">password</param>
        public void SetEncryptionPassword(string encryptionPassword)
        {
            // A non-empty password takes precedence over the key and IV in EncryptOrDecrypt, and
            // is the source for DeriveKeyAndIv unless both key and IV are set.
            keyPassword.SetText(encryptionPassword);
        }

        /// <summary>
        /// Gets fragment size for uploading file parts (used when streaming data to the URL; use 0 for infinity)
        /// </summary>
        /// <returns>fragment size</returns>
        public int GetFragmentSize()
        {
            return FragmentSize;
        }

        /// <summary>
        /// Sets fragment size for uploading file parts (used when streaming data to the URL; use 0 for infinity)
        /// </summary>
        /// <param name="fragmentSize">fragment size</param>
        public void SetFragmentSize(int fragmentSize)
        {
            // Values below 1 throw code 202 and keep the previous size.
            if (fragmentSize < 1 || fragmentSize > int.MaxValue)
            {
                throw new PgpException(202,
                              "Valid values for FragmentSize are 1 to 2147483647, " +
                              "inclusive.");
            }
            else
            {
                FragmentSize = fragmentSize;
            }
        }

        /// <summary>
        /// Gets local file path (cannot both specify local file and local stream)
        /// </summary>
        /// <returns>local file name</returns>
        public string GetLocalFile()
        {
            // Returns the same text as GetCharsetModeValue, which reads LocalPath2.
            return GetCharsetModeValue();
        }

        /// <summary>
        /// Sets local file path (cannot both specify local file and local stream)
        /// </summary>
        /// <param name="localFileName">local file name</param>
        public void SetLocalFile(string localFileName)
        {
            // A non-empty path detaches both streams, so a file and a stream are never configured
            // together. An empty path leaves any attached stream in place.
            LocalPath2.SetText(localFileName);
            if (LocalPath2.Length() != 0)
            {
                SetUploadSource2(null);
                SetDownloadTarget(null);
            }
        }

        /// <summary>
        /// Gets local file path (cannot both specify local file and local stream)
        /// </summary>
        /// <returns>local file name</returns>
        public string GetCharsetModeValue()
        {
            return LocalPath2.GetText();
        }

        /// <summary>
        /// Gets local file info
        /// </summary>
        /// <returns>local file info</returns>
        public StringCell GetLocalPath()
        {
            return LocalPath2;
        }

        /// <summary>
        /// Sets local file info
        /// </summary>
        /// <param name="localFileName">local file info</param>
        public void SetLocalFileTarget(StringCell localFileName)
        {
            // Same exclusivity rule as SetLocalFile, applied after copying the whole StringCell
            // rather than just its text.
            LocalPath2.CopyFrom(localFileName);
            if (LocalPath2.Length() != 0)
            {
                SetUploadSource2(null);
                SetDownloadTarget(null);
            }
        }

        protected internal virtual void ProcessItem(StringCell item)
        {
        }

        /// <summary>
        /// Gets whether to replace local file if it already exists
        /// </summary>
        /// <returns>true if to replace local file</returns>
        public bool GetOverwrite()
        {
            return Overwrite;
        }

        /// <summary>
        /// Sets whether to replace local file if it already exists
        /// </summary>
        /// <param name="overwrite">true if to replace local file</param>
        public void SetOverwrite(bool overwrite)
        {
            // Read by GetHost before a download and by EncryptOrDecrypt when it writes decrypted
            // output to the local file.
            Overwrite = overwrite;
        }

        /// <summary>
        /// Gets progress step percentage
        /// </summary>
        /// <returns>percentage of file to be transferred until OnProgressStart is fired</returns>
        public int GetProgressStep()
        {
            return progressStep;
        }

        /// <summary>
        /// Sets progress step percentage
        /// </summary>
        /// <param name="step">percentage of file to be transferred until OnProgressStart is fired</param>
        public void SetProgressStep(int step)
        {
            // 0 reports every progress change. The upper bound of 99 keeps at least the 100% event
            // apart from the start.
            if (step < 0 || step > 99)
            {
                throw new PgpException(202,
                              "Valid values for ProgressStep are 0 to 99, " +
                              "inclusive.");
            }
            else
            {
                progressStep = step;
            }
        }

        /// <summary>
        /// Gets position at which to start writing/reading data to/from a file
        /// </summary>
        /// <returns>position at which to start file transfer</returns>
        public long GetStartByte()
        {
            return StartByte;
        }

        /// <summary>
        /// Sets position at which to start writing/reading data to/from a file
        /// </summary>
        /// <param name="startByte">position at which to start file transfer</param>
        public void SetStartByte(long startByte)
        {
            // Negative offsets are stored as 0, so for example -5 behaves like "start from the
            // beginning".
            StartByte = (startByte < 0 ? 0 : startByte);
        }

        /// <summary>
        /// Gets whether to append to an existing local file
        /// </summary>
        /// <returns>true if to append to an existing local file</returns>
        public bool GetResponseState()
        {
            // Returns the public AllowTransferEventOnly field, which is separate from the private
            // flag that the AllowTransferEventOnly config option controls.
            return AllowTransferEventOnly;
        }

        /// <summary>
        /// Sets whether to append to an existing local file
        /// </summary>
        /// <param name="enabled">true if to append to an existing local file</param>
        public void BoolToBit(bool enabled)
        {
            // Writes the public AllowTransferEventOnly field only. ForwardChunk reads the private
            // flag instead.
            AllowTransferEventOnly = enabled;
        }

        /// <summary>
        /// Calls SetTransferLimit(0) to clear the data limit before everything is set back to defaults.
        /// </summary>
        public override void Reset()
        {
            // Initialize runs last, so its values, including the AlwaysFireStartTransfer option,
            // are the ones in force after base.Reset.
            base.Reset();

            SetTransferLimit(0);
            Initialize();
        }

        /// <summary>
        /// A property given without a value is a read and returns the current setting as text. A
        /// property with a value is a write and ends with an empty-string result. Names not handled
        /// here fall through to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            if (property.IsNamed("AccumulatePages"))
            {
                if (property.IsValueless())
                {
                    return (!AccumulatePages ? "False" : "True");
                }
                else
                {
                    AccumulatePages = property.GetBooleanValue();
                }
            }
            else if (property.IsNamed("AllowTransferEventOnly"))
            {
                if (property.IsValueless())
                {
                    return (!allowTransferEventOnlyFlag ? "False" : "True");
                }
                else
                {
                    allowTransferEventOnlyFlag = property.GetBooleanValue();
                }
            }
            else if (property.IsNamed("DownloadTempFile"))
            {
                if (property.IsValueless())
                {
                    return downloadTempFile.GetText();
                }
                else
                {
                    downloadTempFile.SetText(property.GetRawValue());
                }
            }
            else if (property.IsNamed("EncryptionIV"))
            {
                if (property.IsValueless())
                {
                    return GetEncryptionIV();
                }
                else
                {
                    SetEncryptionIV(property.GetRawValue());
                }
            }
            else if (property.IsNamed("EncryptionKey"))
            {
                if (property.IsValueless())
                {
                    return GetEncryptionKey();
                }
                else
                {
                    SetEncryptionKey(property.GetRawValue());
                }
            }
            else if (property.IsNamed("FragmentSize"))
            {
                if (property.IsValueless())
                {
                    return (GetFragmentSize() + "");
                }
                else
                {
                    SetFragmentSize(property.GetIntValue());
                }
            }
            else if (property.IsNamed("Interrupt"))
            {
                // Acts only when no value is given. It calls base.Interrupt directly, so this path
                // does not set the interrupted flag that the Interrupt override sets.
                if (property.IsValueless())
                {
                    base.Interrupt();
                }
            }
            else if (property.IsNamed("ProgressAbsolute"))
            {
                if (property.IsValueless())
                {
                    return (!progressAbsolute ? "False" : "True");
                }
                else
                {
                    progressAbsolute = property.GetBooleanValue();
                }
            }
            else if (property.IsNamed("ProgressStep"))
            {
                if (property.IsValueless())
                {
                    return (GetProgressStep() + "");
                }
                else
                {
                    SetProgressStep(property.GetIntValue());
                }
            }
            else if (property.IsNamed("RawRequest") || property.IsNamed("FullRequest"))
            {
                // Both the raw request and raw response options require TransferredRequest to be
                // on. Otherwise they throw 602, even for a write.
                if (!GetTransferredRequest())
                {
                    throw new PgpException(602, "You must set " +
                                     "TransferredRequest to On first.");
                }
                else if (property.IsValueless())
                {
                    return rawRequest.GetText();
                }
            }
            else if (property.IsNamed("RawResponse") || property.IsNamed("FullResponse"))
            {
                if (!GetTransferredRequest())
                {
                    throw new PgpException(602, "You must set " +
                                     "TransferredRequest to On first.");
                }
                else if (property.IsValueless())
                {
                    return rawResponse.GetText();
                }
            }
            else if (property.IsNamed("TempPath"))
            {
                if (property.IsValueless())
                {
                    return tempPath.GetText();
                }
                else
                {
                    tempPath.SetText(property.GetRawValue());
                }
            }
            else if (property.IsNamed("TransferredDataLimit"))
            {
                if (property.IsValueless())
                {
                    return transferredDataLimit + "";
                }
                else
                {
                    // Stored only. It takes effect when the next transfer calls
                    // EnableTransferLimit(true).
                    transferredDataLimit = property.GetLongValue();
                }
            }
            else if (property.IsNamed("UsePlatformHash"))
            {
                if (property.IsValueless())
                {
                    return (!UsePlatformHash ? "False" : "True");
                }
                else
                {
                    UsePlatformHash = property.GetBooleanValue();
                }
            }
            else
            {
                // Anything not matched above is handled by the base class, and its result is
                // returned unchanged.
                return base.ApplyConfigProperty(property);
            }
            return "";
        }

        public override void Interrupt()
        {
            // The flag is set before base.Interrupt so that a later IsContentLengthZero check sees
            // it even if the base stops the request at once.
            interrupted = true;
            base.Interrupt();
        }

        /// <summary>
        /// Sets an output stream to which downloaded data is to be written
        /// </summary>
        /// <param name="stream">a stream to write downloaded data to</param>
        public void SetUploadSource2(ByteStream2 stream)
        {
            uploadSource = stream;

            if (uploadSource != null)
            {
                LocalPath2.Clear();
            }
        }

        /// <summary>
        /// Sets an input stream from which to read uploaded data
        /// </summary>
        /// <param name="stream">a stream to read data from for uploading</param>
        public void SetDownloadTarget(ByteStream2 stream)
        {
            downloadTarget = stream;

            if (downloadTarget != null)
            {
                LocalPath2.Clear();
            }
        }

        /// <summary>
        /// Turns a pending interrupt into a single exception with code 301. The flag is cleared
        /// first, so the next check passes.
        /// </summary>
        protected internal void IsContentLengthZero()
        {
            if (interrupted)
            {
                interrupted = false;
                throw new PgpException(301, "Interrupted.");
            }
        }

        /// <summary>
        /// Maps a verb, compared ordinally and so case-sensitive, to an action code: GET 1, POST 2,
        /// HEAD 3, PUT 5, DELETE 6, PATCH 7, MOVE 8. Code 4 is never returned, and unknown verbs
        /// such as "get" return defaultAction.
        /// </summary>
        protected internal int ParseHttpAction(string verb, int defaultAction)
        {
            if (CompareOrdinal("GET", verb) == 0)
            {
                return 1;
            }
            else if (CompareOrdinal("POST", verb) == 0)
            {
                return 2;
            }
            else if (CompareOrdinal("HEAD", verb) == 0)
            {
                return 3;
            }
            else if (CompareOrdinal("PUT", verb) == 0)
            {
                return 5;
            }
            else if (CompareOrdinal("DELETE", verb) == 0)
            {
                return 6;
            }
            else if (CompareOrdinal("PATCH", verb) == 0)
            {
                return 7;
            }
            else if (CompareOrdinal("MOVE", verb) == 0)
            {
                return 8;
            }
            else
            {
                return defaultAction;
            }
        }

        /// <summary>
        /// Inverse of ParseHttpAction. Any code without a verb, including 4, throws 202.
        /// </summary>
        protected internal void WriteHttpAction(int action, TextBuffer verb)
        {
            switch (action)
            {
                case 1: verb.SetText("GET"); break;

                case 2: verb.SetText("POST"); break;

                case 3: verb.SetText("HEAD"); break;

                case 5: verb.SetText("PUT"); break;

                case 6: verb.SetText("DELETE"); break;

                case 7: verb.SetText("PATCH"); break;

                case 8: verb.SetText("MOVE"); break;

                default: throw new PgpException(202, "Invalid HTTP action.");
            }
        }

        /// <summary>
        /// Determines whether progress tracking is active
        /// </summary>
        /// <returns>true if progress is being tracked</returns>
        protected internal bool IsTransferring()
        {
            // True from EnterProgress or EnterReceiveProgress until ResetProgress returns the
            // state to idle.
            return (progressState != 0);
        }

        /// <summary>
        /// Seeks an arbitrary position on the stream 
        /// </summary>
        /// <param name="position">position in the stream to be sought</param>
        protected internal void SeekUploadStream(long position)
        {
            // No stream or a negative position is a silent no-op. I/O failures while seeking
            // become code 612.
            if (downloadTarget == null || position < 0)
            {
                return;
            }
            else
            {
                try
                {
                    downloadTarget.BaseStream.Seek(position, System.IO.SeekOrigin.Begin);
                }
                catch (System.IO.IOException e)
                {
                    throw new PgpException(612, PgpException.GetMessage(e));
                }
            }
        }

        /// <summary>
        ///Gets current position in the stream
        /// </summary>
        /// <returns>current position in the stream</returns>
        protected internal long GetUploadStreamPosition()
        {
            // -1 means no upload stream is attached. A stream that cannot seek throws 612 instead
            // of returning a position.
            if (downloadTarget == null)
            {
                return -1;
            }
            else if (!downloadTarget.CanSeek())
            {
                throw new PgpException(612,
                                "Upload stream must support seeking.");
            }
            else
            {
                return downloadTarget.BaseStream.Position;
            }
        }

        /// <summary>
        /// Passing 0 switches the limit off. GetPath does this after every transfer.
        /// </summary>
        protected internal void EnableTransferLimit(bool enable)
        {
            SetTransferLimit((enable ? transferredDataLimit : 0));
        }

        /// <summary>
        /// Determines whether there are encryption properties specified
        /// </summary>
        /// <returns>true, if there are encryption properties specified</returns>
        protected internal bool HasEncryptionInput()
        {
            // Any one of password, IV or key is enough to switch downloads to the decrypting path.
            return (keyPassword.GetLength() > 0 || encryptionIv.GetLength() > 0 || encryptionKey.GetLength() > 0);
        }

        /// <summary>
        /// Implements encryption/decryption
        /// </summary>
        /// <param name="filePath">path to destination file</param>
        /// <param name="encrypt">whether we are encrypting or decrypting</param>
        /// <param name="data">variable to receive output data</param>
        /// <param name="inputStream">variable to receive output stream</param>
        protected internal void EncryptOrDecrypt(string filePath, bool encrypt, ByteBuffer3 data, ByteStream2 inputStream)
        {
            // Either data or a local file must be present. An empty ByteBuffer3 is accepted here
            // and then falls through to reading the local file when encrypting.
            if (data == null && GetLength(GetCharsetModeValue()) == 0)
            {
                throw new PgpException(SecurityProvider.InvalidArgumentError,
                              "Must provide either a file or data to encrypt/decrypt.");
            }

            // A fresh cipher settings object per call, sharing the provider's SyncLock object.
            KeySizeSettings crypto = new KeySizeSettings(null, ((SecurityProvider)this).SyncLock);

            // Encrypting: the output goes to filePath (with overwrite on) and the input is a stream, the
            // buffer or the local file, in that order. Decrypting: filePath is the input, and output
            // goes to the local file if one is set, else to memory (read back below).
            if (encrypt)
            {
                crypto.SetOverwriteOutput(true);
                crypto.SetOutputFileName(filePath);

                if (inputStream != null)
                {
                    crypto.SetCloseInputAfter(IsWriterOpen());
                    crypto.SetInputSource(inputStream);
                }
                else if (data != null && data.GetLength() > 0)
                {
                    crypto.SetSalt(data.GetBytes());
                }
                else
                {
                    crypto.SetInputFileName(GetCharsetModeValue());
                }
            }
            else
            {
                crypto.SetInputFileName(filePath);

                if (GetLength(GetCharsetModeValue()) > 0)
                {
                    crypto.SetOverwriteOutput(GetOverwrite());
                    crypto.SetOutputFileName(GetCharsetModeValue());
                }
            }

            // The algorithm index decides the key size that the cipher object uses.
            crypto.SetKeySize2(encryptionAlgorithm);

            // A password, when present, takes precedence. Otherwise the stored key and IV strings
            // are decoded into bytes with DecodeKeyBytes.
            if (keyPassword.GetLength() > 0)
            {
                crypto.SetKeyPasswordString(keyPassword.GetText());
            }
            else
            {
                TextBuffer key = new TextBuffer();
                TextBuffer iv = new TextBuffer();

                DecodeKeyBytes(encryptionIv.GetBytes(), key);
                DecodeKeyBytes(encryptionKey.GetBytes(), iv);

                crypto.SetIv(key.GetBytes());
                crypto.SetKey(iv.GetBytes());
            }

            if (encrypt)
            {
                crypto.EncryptStream();
            }
            else
            {
                crypto.DecryptStream();
                // With no local file, the decrypted bytes are read back into data. With a local
                // file, they are already written there.
                if (GetLength(GetCharsetModeValue()) == 0)
                {
                    data.SetData(crypto.GetCipherOutput());
                }
            }
        }

        /// <summary>
        /// Only wrappers built by this class (EncryptingStream2) are finalized, and only when Wb() is false.
        /// Errors become decryption errors.
        /// </summary>
        private void CloseDecryptingStream(ByteStream2 stream)
        {
            if (stream != null && (stream is EncryptingStream2) && !IsWriterOpen())
            {
                try
                {
                    stream.hA();
                }
                catch (Exception e)
                {
                    throw new PgpException(e, 2801, "Error during decryption.");
                }
            }
        }

        /// <summary>
        /// Creates a decryption object
        /// </summary>
        /// <returns>decryption object</returns>
        protected internal ICryptoTransform CreateDecryptor()
        {
            // Key and IV come from DeriveKeyAndIv, so either the explicit key and IV or the
            // password-derived pair is used.
            TextBuffer key = new TextBuffer();
            TextBuffer iv = new TextBuffer();

            DeriveKeyAndIv(key, iv);

            // In the SecurityProvider.lak mode only indexes 0 and 8 are allowed, built on platform algorithms;
            // any other index fails.
            if (SecurityProvider.FipsCompliantEnabled)
            {
                try
                {
                    if (encryptionAlgorithm == 0)
                    {
                        SymmetricAlgorithm a = CryptoUtilities.CreateSymmetricAlgorithm("AES");
                        CryptoUtilities.SetCipherMode(a, CipherMode.CBC);
                        CryptoUtilities.SetPaddingMode(a, PaddingMode.PKCS7);
                        a.FeedbackSize = 128;
                        return a.CreateDecryptor(key.GetBytes(), iv.GetBytes());
                    }
                    else if (encryptionAlgorithm == 8)
                    {
                        SymmetricAlgorithm a = CryptoUtilities.CreateSymmetricAlgorithm("tripledes");
                        CryptoUtilities.SetCipherMode(a, CipherMode.CBC);
                        CryptoUtilities.SetPaddingMode(a, PaddingMode.PKCS7);
                        a.FeedbackSize = 64;
                        return a.CreateDecryptor(key.GetBytes(), iv.GetBytes());
                    }
                    else
                    {
                        throw new PgpException("FIPS does not support this algorithm.");
                    }
                }
                catch (Exception e)
                {
                    // Every failure in this mode, including the unsupported-index case above, is
                    // rethrown as a PgpException that carries only the message text.
                    throw new PgpException(e.Message);
                }
            }
            else
            {
                // Outside that mode each index 0 to 12 maps to one transform class, all in CBC
                // mode with PKCS7 padding. Indexes 0 and 10 build the same RijndaelModeTransform
                // with identical arguments.
                if (encryptionAlgorithm == 0)
                {
                    return new RijndaelModeTransform(key.GetBytes(), iv.GetBytes(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 16, 128);
                }
                else if (encryptionAlgorithm == 1)
                {
                    return new BlowfishDecryptor(key.GetBytes(), iv.GetBytes(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (encryptionAlgorithm == 2)
                {
                    return new Cast5Decryptor(key.GetBytes(), iv.GetBytes(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (encryptionAlgorithm == 3)
                {
                    return new DesModeTransform(key.GetBytes(), iv.GetBytes(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (encryptionAlgorithm == 4)
                {
                    return new IdeaModeTransform(key.GetBytes(), iv.GetBytes(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (encryptionAlgorithm == 5)
                {
                    return new KeyedModeTransform(key.GetBytes(), iv.GetBytes(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (encryptionAlgorithm == 6)
                {
                    return new LegacyModeTransform(key.GetBytes(), iv.GetBytes(), CipherMode.CBC, PaddingMode.PKCS7);
                }
                else if (encryptionAlgorithm == 7)
                {
                    return new VariableBlockModeTransform(key.GetBytes(), iv.GetBytes(), CipherMode.CBC,
                                   PaddingMode.PKCS7, 64);
                }
                else if (encryptionAlgorithm == 8)
                {
                    return new TripleDesModeTransform(key.GetBytes(), iv.GetBytes(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 64);
                }
                else if (encryptionAlgorithm == 9)
                {
                    return new Block16ModeTransform(key.GetBytes(), iv.GetBytes(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 128);
                }
                else if (encryptionAlgorithm == 10)
                {
                    return new RijndaelModeTransform(key.GetBytes(), iv.GetBytes(), CipherMode.CBC,
                                  PaddingMode.PKCS7, 16, 128);
                }
                else if (encryptionAlgorithm == 11)
                {
                    return new WideBlockDecryptor(key.GetBytes(), iv.GetBytes(), CipherMode.CBC, PaddingMode.PKCS7, 0);
                }
                else if (encryptionAlgorithm == 12)
                {
                    try
                    {
                        return new Block64ModeTransform(key.GetBytes(), iv.GetBytes(), CipherMode.CBC,
                                      PaddingMode.PKCS7, 0, 20, 1);
                    }
                    catch (CryptoException2 e)
                    {
                        // Only the CryptoException2 from this constructor is converted to code
                        // 2801. Errors from the other constructors pass through unchanged.
                        throw new PgpException(2801, PgpException.GetMessage(e));
                    }
                }
                else
                {
                    // Unreachable for values accepted by SetEncryptionAlgorithm, but still throws
                    // 2801 for any other value stored in the field.
                    throw new PgpException(2801, "Error when creating decryptor.");
                }
            }
        }

        /// <summary>
        /// Generates a Key and IV using a key derivation algorithm
        /// </summary>
        /// <param name="key">returns key</param>
        /// <param name="iv">returns iv</param>
        protected internal void DeriveKeyAndIv(TextBuffer key, TextBuffer iv)
        {
            Pbkdf1Deriver x = new Pbkdf1Deriver();
            byte[] keyBytes = null;
            byte[] ivBytes = null;

            // Only when both key and IV are set are they decoded and used directly. If just one of
            // them is set, the code falls through to derivation from the password.
            if (encryptionKey.GetLength() > 0 && encryptionIv.GetLength() > 0)
            {
                DecodeKeyBytes(encryptionKey.GetBytes(), key);
                DecodeKeyBytes(encryptionIv.GetBytes(), iv);

                return;
            }

            KeySizeSettings crypto = new KeySizeSettings(null, ((SecurityProvider)this).SyncLock);

            crypto.SetKeySize2(encryptionAlgorithm);

            // Key length is GetSyncLock() divided by 8. The IV length comes from ComputeIvLength
            // on the block size, both for the chosen algorithm index.
            keyBytes = new byte[crypto.GetSyncLock() / 8];
            ivBytes = new byte[crypto.ComputeIvLength(crypto.GetBlockSize())];

            x.SetPassword(keyPassword.GetText());

            try
            {
                // Fills both arrays from the password in one call. Any failure, whatever its type,
                // becomes code 2801.
                x.DeriveSplit(10, keyBytes, ivBytes, false);

                key.SetBytes(keyBytes);
                iv.SetBytes(ivBytes);
            }
            catch (Exception)
            {
                throw new PgpException(2801, "Error when generating Key and IV.");
            }
        }

        /// <summary>
        /// Derives key from password bytes using kdfa algorithm
        /// </summary>
        /// <param name="encoded">password bytes</param>
        /// <param name="result">returns key</param>
        protected internal void DecodeKeyBytes(byte[] encoded, TextBuffer result)
        {
            // The result always ends up holding GetDecoded(), whether or not DecodeAll threw a
            // PgpException.
            AuthEncodingStream kdfa = new AuthEncodingStream(null, ((SecurityProvider)this).SyncLock);

            kdfa.SetIgnoreInvalid(false);
            kdfa.LoadEncoded(encoded);
            kdfa.SetMode(8);

            // If derivation fails, SecurityProvider.EmptyBytes is written first and then overwritten by kdfa.X().
            try
            {
                kdfa.DecodeAll();
            }
            catch (PgpException)
            {
                result.SetBytes(SecurityProvider.EmptyBytes);
            }

            result.SetBytes(kdfa.GetDecoded());
        }

        /// <summary>
        /// Checks whether the destination file is such that it must be deleted prior to starting a download 
        /// (mainly due to irreversible encryption/decryption)
        /// </summary>
        protected internal void DeleteLocalFileIfEmpty()
        {
            // A local file is removed when the response length (ProgressTrackers[1].Total) is zero.
            if (ProgressTrackers[1].Total == 0)
            {
                try
                {
                    // When the response carried no bytes, CreateNewFile is called on the local
                    // path so that an empty file exists there. I/O errors become code 611.
                    new FilePath(GetCharsetModeValue()).CreateNewFile();
                }
                catch (IOException e)
                {
                    throw new PgpException(611, PgpException.GetMessage(e));
                }
            }
        }

        /// <summary>
        /// Attempts to delete a local file
        /// </summary>
        /// <param name="fileName">file path of local file</param>
        protected internal void DeleteLocalFile(string fileName)
        {
            // Null or empty names are ignored. Any failure to delete is swallowed, so callers
            // never see an error from this method.
            if (fileName == null || fileName.Length == 0)
            {
                return;
            }

            try
            {
                FilePath f = new FilePath(fileName);
                f.Delete();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Generates a unique file path to temporarily store a downloaded file prior to encryption/decryption
        /// </summary>
        protected internal void GetTempPathFile(TextBuffer fileName)
        {
            string f;

            // Creates the file in the directory given by the TempPath option and returns its full
            // path through fileName.
            f = FilePath.CreateTempFile(tempPath.GetText()).GetPath();

            fileName.SetText(f);
        }

        /// <summary>
        /// Determines the size of the local file upon upload
        /// </summary>
        /// <returns>file size</returns>
        protected internal long GetRemoteFileSize(string fileName)
        {
            // Returns the size of the named local file, or 0 for a null or empty name.
            if (GetLength(fileName) > 0)
            {
                return new FilePath(fileName).SizeInBytes;
            }

            return 0;
        }

        protected internal long GetUploadLength(ByteBuffer3 data)
        {
            // For a stream, only the bytes after the current position count: length 1000 at
            // position 200 gives 800. A local file comes next, then the in-memory data.
            if (downloadTarget != null)
            {
                return downloadTarget.BaseStream.Length - downloadTarget.BaseStream.Position;
            }
            else if (LocalPath2.Length() != 0)
            {
                return new FilePath(GetCharsetModeValue()).SizeInBytes;
            }
            else if (data.GetLength() != 0)
            {
                return data.GetLength();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Checks whether a local file to upload exists
        /// </summary>
        protected internal void GetRequestUrl()
        {
            // Fails with 611 before the transfer starts if a local path is set but no file exists
            // there. Streams are not checked.
            if (LocalPath2.Length() > 0 && !new FilePath(GetCharsetModeValue()).Exists())
            {
                throw new PgpException(611,
                              "Cannot open file \"" + GetCharsetModeValue() + "\" for reading.");
            }
        }

        /// <summary>
        /// Checks whether a local file exists and the local file should not be overwritten
        /// </summary>
        protected internal void GetHost()
        {
            if (LocalPath2.Length() > 0)
            {
                bool fileExists = new FilePath(GetCharsetModeValue()).Exists();

                // Throws 608 only for a fresh download over an existing file with Overwrite off. A
                // positive StartByte, or a Range such as "500-" that is counted as a resume, lets
                // the existing file stay.
                if (!Overwrite & fileExists && StartByte == 0 && ((ignoreRangeForResume ||
                                                       (RangeHeader.GetLength() == 0 ||
                                                        RangeHeader.StartsWith("0-")))))
                {
                    throw new PgpException(608,
                                  "LocalFile exists and Overwrite is " +
                                  "set to False.");
                }
            }
        }

        /// <summary>
        /// Constructs a range header value to specify a range of data to download
        /// </summary>
        /// <param name="result">returns the range header value</param>
        protected internal void BuildRangeHeader(TextBuffer result)
        {
            // Examples: StartByte 0 and Range "100-199" give "bytes=100-199". StartByte 50 with no
            // Range gives "bytes=50-". StartByte 50 and Range "100-199" give "bytes=150-199". With
            // neither set, the result stays empty.
            result.Clear();

            if (StartByte <= 0 && RangeHeader.GetLength() > 0)
            {
                result.SetText("bytes=");
                result.Add(RangeHeader.GetText());
            }
            else if (StartByte > 0)
            {
                long startOffset = StartByte;
                long endOffset = -1;

                if (RangeHeader.GetLength() > 0)
                {
                    // A missing or leading dash, as in "-500", cannot be combined with StartByte,
                    // so it throws 202.
                    int dash = RangeHeader.IndexOf('-');

                    if (dash <= 0)
                    {
                        throw new PgpException(202,
                                      "The Range property's value is not " +
                                      "formatted correctly.");
                    }
                    else
                    {
                        result.Assign(RangeHeader);
                        result.KeepRange(0, dash);
                        // StartByte is added to the range's start, so the header moves forward
                        // within the requested range.
                        startOffset += result.ToLong();

                        if (RangeHeader.GetLength() > (dash + 1))
                        {
                            result.SetText(RangeHeader.Substring(dash + 1));
                            endOffset = result.ToLong();

                            // Example: StartByte 150 with Range "100-200" gives start 250, which
                            // is past end 200, so it throws 202.
                            if (startOffset >= endOffset)
                            {
                                throw new PgpException(202,
                                              "The StartByte property must be " +
                                              "less than the size of the byte range " +
                                              "specified by the Range property.");
                            }
                        }
                    }
                }

                result.SetText("bytes=");
                result.Append(startOffset);
                result.Append('-');

                if (endOffset > -1)
                {
                    result.Append(endOffset);
                }
            }
        }

        /// <summary>
        /// Optionally renames files that already exist with new names and makes way for a new download
        /// </summary>
        /// <param name="isDownload">is it.IsDownload?</param>
        protected internal void ResumeIfNeeded(bool isDownload)
        {
            // Resume is assumed when StartByte is set or a Range not starting at "0-" is set
            // (unless fps). Only then is the existing file opened for continued writing via
            // base.SetAppendMode(true).
            if (StartByte > 0 || (!ignoreRangeForResume && RangeHeader.GetLength() > 0 && !RangeHeader.StartsWith("0-")))
            {
                // Uploads, and downloads without encryption settings, switch on append mode only
                // for a local file. An encrypted download resumes into DownloadTempFile instead,
                // and resuming one into a stream throws 609.
                if (!isDownload || !HasEncryptionInput())
                {
                    if (LocalPath2.Length() > 0)
                    {
                        base.SetAppendMode(true);
                    }
                }
                else
                {
                    if (uploadSource != null)
                    {
                        throw new PgpException(609,
                                      "Resuming a download of an encrypted file to a stream is not supported.");
                    }
                    else
                    {
                        // Without a DownloadTempFile, append mode stays off. StartTransferInternal
                        // then throws 610 for this resume case.
                        if (downloadTempFile.GetLength() > 0)
                        {
                            base.SetAppendMode(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initializes decryptor and input buffer
        /// </summary>
        /// <param name="isDownload">is it.IsDownload?</param>
        protected internal void StartDownload(bool isDownload)
        {
            // Length -1 leaves the progress total unknown until state 3 fills it in from the
            // response.
            StartDownloadFrom(isDownload, -1);
        }

        protected internal void StartDownloadFrom(bool isDownload, long length)
        {
            StartTransferInternal(isDownload, length, true);
        }

        /// <summary>
        /// Initializes decryptor and input buffer
        /// </summary>
        /// <param name="isDownload">is it.IsDownload?</param>
        /// <param name="length">length for updating progress (StartTransfer)</param>
        /// <param name="fireStartTransfer">whether to fire StartTransfer event</param>
        protected internal void StartTransferInternal(bool isDownload, long length, bool fireStartTransfer)
        {
            // The overwrite check only applies when data goes to a local file. With an output
            // stream attached, nothing is checked.
            if (uploadSource == null && LocalPath2.Length() > 0)
            {
                GetHost();
            }

            EnableTransferLimit(true);

            if (isDownload && HasEncryptionInput())
            {
                if (uploadSource != null)
                {
                    // Each downloaded chunk passes through the decryptor on its way into the
                    // caller's stream. CloseDecryptingStream later finalises this wrapper.
                    SetUploadAttachment(new EncryptingStream2(uploadSource, CreateDecryptor()));
                }
                else
                {
                    if (downloadTempFile.GetLength() == 0)
                    {
                        // A new temporary file cannot hold the earlier encrypted bytes, so
                        // resuming without an explicit DownloadTempFile throws 610 before any file
                        // is created.
                        if (StartByte > 0 || (!ignoreRangeForResume && RangeHeader.GetLength() > 0 && !RangeHeader.StartsWith("0-")))
                        {
                            throw new PgpException(610,
                                          "DownloadTempFile must be specified when " +
                                          "resuming download of an encrypted file.");
                        }

                        GetTempPathFile(downloadTempFile);
                    }

                    // The encrypted bytes land in the temporary file. FinishTransfer decrypts it
                    // into the local file or into memory.
                    SetFileName(downloadTempFile.GetText());
                }
            }
            else
            {
                if (uploadSource != null)
                {
                    SetUploadAttachment(uploadSource);
                }
                else if (LocalPath2.Length() > 0)
                {
                    SetFileName(GetLocalFile());
                }
            }

            // When the caller opts out, no progress state is entered, so UpdateProgress ignores
            // the receive callbacks.
            if (fireStartTransfer)
            {
                EnterReceiveProgress(length);
            }
        }

        /// <summary>
        /// Initializes token counting, stream disposal, progress bar disposal, and temp path
        /// </summary>
        protected internal void GetPath()
        {
            // Pops one progress level, turns append mode off, removes the transfer limit and
            // detaches files, streams and headers. Each transfer needs this call so the next one
            // starts clean.
            GetRequestRecordingText();
            base.SetAppendMode(false);
            EnableTransferLimit(false);
            ResetAfterTransfer();
        }

        /// <summary>
        /// Handles postprocessing of a download
        /// </summary>
        protected internal void FinishTransfer(ByteBuffer3 data, bool isDownload)
        {
            // When nothing needs decrypting, the data goes to the result buffer unless a file or
            // stream received it. DeleteLocalFileIfEmpty handles the local file case.
            if (!isDownload || downloadTempFile.GetLength() == 0)
            {
                // With no output stream and no local file, the response bytes are copied into
                // data. With a local file, only the empty-response case needs handling.
                if (uploadSource == null)
                {
                    // return file data
                    if (LocalPath2.Length() == 0)
                    {
                        ReadResponseBytes(data);
                    }
                    else
                    {
                        DeleteLocalFileIfEmpty();
                    }
                }
            }

            if (isDownload && downloadTempFile.GetLength() > 0)
            {
                // Decrypts the temporary file into the local file, or into data when no local file
                // is set. The temporary file is then deleted and its path cleared.
                EncryptOrDecrypt(downloadTempFile.GetText(), false, data, null);
                DeleteLocalFile(downloadTempFile.GetText());
                downloadTempFile.Clear();
            }
        }

        /// <summary>
        /// Checks whether a complete file upload
        /// </summary>
        /// <param name="fileName">local file path</param>
        /// <returns>whether complete file upload</returns>
        protected internal bool TryDeleteRemote(string fileName)
        {
            // Hands the request body source to the base class: an explicit fileName first, then
            // the attached stream, then the local path. Returns true only when none of these
            // exists.
            if (GetLength(fileName) > 0)
            {
                SetLocalPath(fileName);
            }
            else if (downloadTarget != null)
            {
                SetUploadSource(downloadTarget);
            }
            else if (LocalPath2.Length() > 0)
            {
                SetLocalPath(GetCharsetModeValue());
            }
            else
            {
                return true;
            }

            return false;
        }

        private void ReadFragment(ByteStream2 stream, ByteBuffer3 data, bool isFile, long totalLength, ByteBuffer3 fragment)
        {
            // Each read is FragmentSize bytes or whatever remains after StartByte. Example: length
            // 26214400 and StartByte 20971520 leave 5242880, which is less than 10485760.
            int size = (int)((totalLength - StartByte) > FragmentSize ? FragmentSize : (totalLength - StartByte));

            // Files and streams are read into a fresh array. In-memory data is copied out as a
            // slice starting at StartByte.
            if (downloadTarget != null | isFile)
            {
                fragment.SetData(new byte[size]);

                int remaining = size;

                while (remaining > 0)
                {
                    try
                    {
                        // Read may return fewer bytes than asked for, so the loop keeps filling
                        // from the offset already reached.
                        remaining -= stream.Read(fragment.GetBytes(), (size - remaining), remaining);
                    }
                    catch (IOException e)
                    {
                        fragment.Clear();
                        if (isFile)
                        {
                            throw new PgpException(611, "Error when reading file: " + PgpException.GetMessage(e));
                        }

                        throw new PgpException(612,
                                        "Error when reading stream: " + PgpException.GetMessage(e));
                    }
                }
            }
            else
            {
                fragment.SetRange(StringHelper.CopyRange(data.GetBytes(), (int)StartByte, size), size);
            }
        }

        protected internal void ProcessTransfer(long length, ByteBuffer3 data, string filePath)
        {
            // An empty body still produces a 0% and a 100% event on direction 0. Errors from the
            // listener are swallowed so the empty transfer completes.
            if (length == 0)
            {
                // zero bytes, no need to attempt reading anything
                try
                {
                    ForwardRange(0, 0, 0, 0);
                }
                catch (Exception)
                {
                }
                try
                {
                    ForwardRange(0, 0, 0, 100);
                }
                catch (Exception)
                {
                }

                return;
            }

            bool isFile = false;
            FileInputStream file = null;

            // A non-empty filePath argument wins over the configured local file. The local file is
            // used only when no upload stream is attached.
            if (GetLength(filePath) > 0 || (downloadTarget == null && LocalPath2.Length() > 0))
            {
                //read from file
                string fileName = GetLength(filePath) > 0 ? filePath : GetCharsetModeValue();

                try
                {
                    file = new FileInputStream(fileName);

                    if (StartByte > 0)
                    {
                        file.Skip(StartByte);
                    }
                }
                catch (Exception)
                {
                    if (file != null)
                    {
                        try
                        {
                            file.Close();
                        }
                        catch (IOException)
                        {
                        }
                    }

                    throw new PgpException(611,
                                    "Cannot open file \"" + fileName +
                                    "\" for reading.");
                }

                isFile = true;
            }
            else
            {
                // For a stream, Skip advances past StartByte. A failure becomes 612.
                if (downloadTarget != null && StartByte > 0)
                {
                    try
                    {
                        downloadTarget.Skip(StartByte);
                    }
                    catch (Exception)
                    {
                        throw new PgpException(612,
                                        "Could not seek upload stream to StartByte.");
                    }
                }
            }

            // Example: a length of 26214400 with FragmentSize 10485760 gives 2 full fragments plus
            // a partial one, so 3 in total. StartByte 10485760 starts the counter at 1.
            totalFragments = ((int)(length / FragmentSize + ((length % FragmentSize != 0) ? 1 : 0)));
            currentFragment = ((int)(StartByte / FragmentSize));

            // fpi is advanced elsewhere as fragments are sent (GZ is expected to do this); the
            // loop relies on it reaching length or it would not end.
            if (StartByte < length)
            {
                //force progress
                EnterProgress(length);

                // EnterProgress above opens one progress level. The finally block below pops it
                // whether the loop ends normally or throws.
                try
                {
                    ByteBuffer3 u = new ByteBuffer3();

                    // Nothing in this loop moves StartByte, so the loop ends only if
                    // OnChunkTransferred, or something it calls, advances StartByte towards
                    // length.
                    while (StartByte < length)
                    {
                        // The attached stream is read unless a file was opened above. ReadFragment
                        // copies from data when neither exists.
                        ReadFragment((!isFile ? downloadTarget : file), data, isFile, length, u);

                        OnChunkTransferred(u, length);

                        currentFragment++;

                        // ReportBits receives the 1-based fragment number and the total. Setting
                        // cancel[0] stops the upload with code 606.
                        bool[] cancel = new bool[1];

                        ReportBits(currentFragment, totalFragments, cancel);

                        if (cancel[0])
                        {
                            throw new PgpException(606, "Upload was aborted by user.");
                        }
                    }
                }
                catch (PgpException)
                {
                    //Don't need to wrap this
                    if (isFile)
                    {
                        // Only PgpExceptions close the file before being rethrown unchanged.
                        try
                        {
                            file.Close();
                        }
                        catch (IOException)
                        {
                        }
                    }

                    throw;
                }
                finally
                {
                    GetRequestRecordingText();
                }
            }

            // Clears the offset and counters so that the next transfer does not inherit them.
            StartByte = 0;
            currentFragment = totalFragments = 0;

            // Only when IsWriterOpen() is true is ou() called on the upload stream. Any failure
            // there becomes 612.
            if (downloadTarget != null && IsWriterOpen())
            {
                try
                {
                    downloadTarget.ou();
                }
                catch (Exception e)
                {
                    throw new PgpException(612,
                                    "Error when closing stream: " + PgpException.GetMessage(e));
                }
            }

            // Closing failures are reported as 611, unlike the swallowed close on the error path
            // above.
            if (isFile)
            {
                // File is no longer needed, so close it
                try
                {
                    file.Close();
                }
                catch (System.IO.IOException e)
                {
                    throw new PgpException(611,
                                    "Error when closing file: " + PgpException.GetMessage(e));
                }
            }
        }

        protected internal virtual void OnChunkTransferred(ByteBuffer3 chunk, long totalLength)
        {
        }

        private int GetPercentDone()
        {
            // Example: base 0 and delta 2500 of total 10000 give 25. A total of 0 with nothing
            // transferred counts as 100 only once sending or receiving is under way.
            long transferred = progressBase + progressDelta;

            if (progressTotal == -1)
            {
                // uncertain length
                return -1;
            }
            else if (transferred == 0)
            {
                if (progressTotal == 0 && (progressState == 2 || progressState == 4))
                {
                    return 100;
                }
                else
                {
                    return 0;
                }
            }
            else if (transferred == progressTotal)
            {
                return 100;
            }
            else
            {
                // Truncates rather than rounds, so 9999 of 10000 bytes report 99, not 100.
                return (((int)(transferred / (double)progressTotal * 100)));
            }
        }

        protected internal void El()
        {
            // Starts receive progress with an unknown total, which state 3 later takes from the
            // response length.
            EnterReceiveProgress(-1);
        }

        /// <summary>
        /// Unlike IQ, this always resets first and enters the receive-start state. A negative total
        /// leaves the total at -1 so that state 3 can fill it in later from the response.
        /// </summary>
        protected internal void EnterReceiveProgress(long total)
        {
            // prepare progress info
            GetRequestRecordingText();

            // Example with StartByte 4000 and total 10000: absolute mode gives base 4000 and total
            // 10000, so progress starts at 40%. Relative mode gives base 0 and total 6000.
            progressBase = (progressAbsolute ? StartByte : 0);
            progressDelta = 0;

            if (total >= 0)
            {
                progressTotal = total;

                if (!progressAbsolute)
                {
                    progressTotal -= StartByte;
                }
            }

            progressState = 3;
        }

        protected internal void EnterProgress(long total)
        {
            // Only the outermost call resets and starts a run. The reset drops the depth to 0
            // before it is raised to 1. Inner calls just deepen the nesting, so their totals are
            // ignored.
            if (progressDepth == 0)
            {
                // prepare progress info
                GetRequestRecordingText();
                progressDepth++;

                progressBase = (progressAbsolute ? StartByte : 0);
                progressDelta = 0;

                progressTotal = total;

                if (!progressAbsolute)
                {
                    progressTotal -= StartByte;
                }

                progressState = 1;
            }
            else
            {
                progressDepth++;
            }
        }

        private void FireProgress(int direction)
        {
            int percent = GetPercentDone();

            // Example with step 10: after 25% the next report comes at 35%, or at 100%, or
            // whenever the percentage is unknown.
            if (percent == -1 || percent == 100 || percent - lastPercent >= progressStep)
            {
                lastPercent = percent;
                ForwardRange(direction, (progressBase + progressDelta), progressTotal, lastPercent);
            }
        }

        protected internal void GetRequestRecordingText()
        {
            // Pops one nesting level and clears state only when the count reaches 0.
            ResetProgress(false);
        }

        /// <summary>
        /// Every call lowers the nesting depth; state is cleared only when the outermost level ends
        /// or force forces it. All counters become -1 so a later EnterReceiveProgress or IQ must set them again.
        /// </summary>
        private void ResetProgress(bool force)
        {
            // Decrementing at depth 0 gives -1, which also triggers the reset, so extra calls are
            // harmless.
            progressDepth--;

            if (force || progressDepth <= 0)
            {
                progressDepth = 0;
                progressState = 0;

                progressBase = progressDelta = progressTotal = -1;
                lastPercent = -1;
            }
        }

        private void UpdateProgress(int direction, long bytesTransferred)
        {
            // Sending states (1 and 2) accept only direction 0 and receiving states (3 and 4) only
            // direction 1. Everything else is dropped, as is every call while idle.
            if ((progressState == 0) ||
                (progressState <= 2 && direction != 0) ||
                (progressState >= 3 && direction != 1))
            {
                return;
            }

            switch (progressState)
            {
                // The first send callback reports the starting percentage, and the state then
                // moves to 2 even if the listener throws.
                case 1:
                    try
                    {
                        FireProgress(direction);
                    }
                    finally
                    {
                        progressState = 2;
                    }
                    break;

                // In the sending state, bytesTransferred of -1 means no byte count (ignored), -2 means a
                // transfer ended, and any other value is the byte count of the current pass added
                // on top of progressBase.
                case 2:
                    if (bytesTransferred != -1)
                    {
                        if (bytesTransferred == -2)
                        {
                            if ((progressBase + progressDelta) == progressTotal)
                            {
                                bytesTransferred = 0;
                            }
                            else
                            {
                                progressBase += progressDelta;
                                progressDelta = 0;
                                return;
                            }
                        }
                        else if ((progressBase + bytesTransferred) > progressTotal)
                        {
                            // Example: base 20971520, total 26214400 and a count of 6000000
                            // overshoot, so the count is cut to 5242880. Base plus delta then
                            // equals the total and the run ends.
                            bytesTransferred = progressTotal - progressBase;
                        }

                        if (bytesTransferred >= 0)
                        {
                            progressDelta = bytesTransferred;
                        }

                        try
                        {
                            FireProgress(direction);
                        }
                        finally
                        {
                            if ((progressBase + progressDelta) == progressTotal)
                            {
                                // Reaching the total ends the whole run, whatever the nesting
                                // depth.
                                ResetProgress(true);
                            }
                        }
                    }
                    break;

                case 3:
                    // A negative total in the receive-start state means no length was passed to
                    // IF, so it is filled in here from ProgressTrackers[1].Total, shifted by StartByte
                    // when progress is absolute; a response without a length leaves it unknown.
                    if (progressTotal < 0)
                    {
                        if (GetResponseContentLength() < 0)
                        {
                            progressTotal = -1;
                        }
                        else
                        {
                            // Example: a response length of 6000 with StartByte 4000 in absolute
                            // mode gives a total of 10000.
                            progressTotal = ProgressTrackers[1].Total;

                            if (progressAbsolute)
                            {
                                progressTotal += StartByte;
                            }
                        }
                    }

                    try
                    {
                        FireProgress(direction);
                    }
                    finally
                    {
                        progressState = 4;
                    }
                    break;

                case 4:
                    // A pass-end marker completes the run only when the bytes match the total.
                    // With an unknown total, the run is ended at once without a final event.
                    if (bytesTransferred == -2)
                    {
                        if ((progressBase + progressDelta) == progressTotal)
                        {
                            bytesTransferred = 0;
                        }
                        else if (progressTotal == -1)
                        {
                            ResetProgress(true);
                            return;
                        }
                    }

                    // A count of -1 keeps the current delta but still reports progress, so
                    // ForwardLimit can repeat the last percentage.
                    if (bytesTransferred >= 0)
                    {
                        progressDelta = bytesTransferred;
                    }

                    try
                    {
                        FireProgress(direction);
                    }
                    finally
                    {
                        if ((progressBase + progressDelta) == progressTotal)
                        {
                            ResetProgress(true);
                        }
                    }
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Shorthand that always asks for the response body to be parsed.
        /// </summary>
        protected internal void SendRequest(string requestUrl, int method, string body)
        {
            this.SendRequestInternal(requestUrl, method, body, true);
        }

        protected internal void SendRequestInternal(string requestUrl, int method, string body, bool parseResponse)
        {
            // The body is encoded with the configured charset, utf-8 after Initialize. Length -1
            // is passed for the byte count.
            SendBytes(requestUrl, method, ((SecurityProvider)this).Configuration.GetBytes(body), -1, parseResponse);
        }

        protected internal virtual void ResetAfterTransfer()
        {
            // Clears both header lists and the file and path names held by the base before the
            // streams are detached.
            RequestHeaders2.Clear();
            ResponseHeaders.Clear();
            SetFileName("");
            SetLocalPath("");

            // The current attachment is taken before it is detached so that a decrypting wrapper
            // can still be finalised afterwards.
            ByteStream2 s = base.AttachCurrentThread();
            SetUploadAttachment(null);
            SetUploadSource(null);
            CloseDecryptingStream(s);
        }

        protected internal void ReadResponseText(TextBuffer text)
        {
            // A body that begins with the three BOM bytes is decoded from offset 3. Other bodies
            // go through Configuration.Decode unchanged.
            byte[] data = GetResponseBytes();
            if (ByteBuffer2.StartsWith(data, UtfByteOrderMark))
            {
                text.SetText(((SecurityProvider)this).Configuration.GetString(data, UtfByteOrderMark.Length, data.Length - UtfByteOrderMark.Length));
            }
            else
            {
                text.SetText(((SecurityProvider)this).Configuration.Decode(data));
            }
        }

        protected internal virtual void OnRetry()
        {
        }

        protected internal void ReadResponseBytes(ByteBuffer3 data)
        {
            data.SetData(GetResponseBytes());
        }

        /// <summary>
        /// Errors from StartRequest are held so that the response body can be read after the method
        /// override is cleared.
        /// </summary>
        protected internal void ExecuteRequest(int action, bool parseResponse)
        {
            PgpException e = null;

            try
            {
                // PATCH and MOVE are sent as action 5 (PUT) with SetMethodOverride naming the real
                // verb.
                if (action == 7)
                {
                    SetMethodOverride("PATCH");
                    action = 5;
                }
                else if (action == 8)
                {
                    SetMethodOverride("MOVE");
                    action = 5;
                }

                StartRequest(action);
            }
            catch (PgpException ex)
            {
                e = ex;
            }
            finally
            {
                // Runs on every path, so a failed PATCH or MOVE cannot leave the override behind
                // for the next request.
                SetMethodOverride("");
            }

            TextBuffer error = new TextBuffer();
            if (e != null)
            {
                // The body is read even on failure because many servers explain errors in it.
                ReadResponseText(error);
                // A failure with a response body is passed to HandleErrorBody, except for codes 301
                // and 201 (301 is what Ex throws). HEAD failures also call OnRetry. The original
                // exception is always rethrown.
                if (error.GetLength() > 0 && e.GetErrorCode() != 301 && e.GetErrorCode() != 201)
                {
                    HandleErrorBody(error);
                    throw e;
                }
                else
                {
                    // HEAD failures, and failures without a usable body, call OnRetry only for
                    // action 3. The exception is rethrown either way.
                    if (action == 3)
                    {
                        OnRetry();
                    }

                    throw e;
                }
            }

            // On success, parseResponse controls whether the response body is decoded and handed to Gm.
            if (parseResponse)
            {
                // The same buffer serves the success path, so HandleResponseBody gets an empty
                // text when the body is empty.
                ReadResponseText(error);
                HandleResponseBody(error);
            }
        }

        private void AppendRawRequest(TextBuffer output)
        {
            if (!GetTransferredRequest())
            {
                throw new PgpException(602, "You must set TransferredRequest to ON first.");
            }
            // Header bytes as sent, or nothing if none were recorded, followed by the post data.
            output.Add((SentHeaderBytes != null ? StringHelper.GetString(SentHeaderBytes) : "") + StringHelper.GetString(GetPostData()));
        }

        private void AppendRawResponse(TextBuffer output)
        {
            if (!GetTransferredRequest())
            {
                throw new PgpException(602, "You must set TransferredRequest to ON first.");
            }
            // Status line, headers and body joined with the provider's newline.
            output.Add(GetStatusLine() + SecurityProvider.NewLine + GetResponseHeaders() + SecurityProvider.NewLine + StringHelper.ToText(GetResponseBytes()));
        }

        protected internal string GetHeaderValue(string name)
        {
            // Searches the base RequestHeaders list, not RequestHeaders2, and returns the content
            // of the first entry whose MatchesPrefix succeeds, or an empty string.
            ObjectList cookies = RequestHeaders;
            for (int z = 0; z < cookies.GetCount(); z++)
            {
                TextAccumulator ck = (TextAccumulator)(cookies.Get(z));
                if (ck.MatchesPrefix(name))
                {
                    return ck.GetContent();
                }
            }

            return "";
        }

        protected internal void GetAllowCompression()
        {
            // Does nothing unless TransferredRequest is on. Output is appended, so repeated
            // requests pile up until GetEncodeUrl runs.
            if (!GetTransferredRequest())
            {
                return;
            }

            try
            {
                if (verboseLogging)
                {
                    // Banner lines are added only with verboseLogging. Any error inside the block
                    // is swallowed and leaves partial text.
                    rawRequest.Add("*********BEGIN REQUEST*********\r\n");
                }

                AppendRawRequest(rawRequest);

                if (verboseLogging)
                {
                    rawRequest.Add("\r\n*********END REQUEST*********\r\n");
                    rawResponse.Add("*********BEGIN RESPONSE*********\r\n");
                }

                AppendRawResponse(rawResponse);

                if (verboseLogging)
                {
                    rawResponse.Add("\r\n*********END RESPONSE*********\r\n");
                }
            }
            catch (Exception)
            {
                //return nothing on error
            }
        }

        protected internal void GetEncodeUrl()
        {
            // Clear the RawTransferRequest, RawTransferResponse
            rawRequest.Clear();
            rawResponse.Clear();
        }

        protected internal void AddRequestHeader(string name, string value)
        {
            // Request headers allow duplicates, so adding "Accept" twice sends two values.
            AddHeader(RequestHeaders2, name, value, true);
        }

        protected internal void AddRequestIntHeader(string name, int value)
        {
            // Stores an int-valued header. Empty names are dropped by SetParameter.
            SortKey temp = new SortKey();
            temp.SetKeyPart(name);
            temp.SetValueIndex(value);
            SetParameter(RequestHeaders2, temp, true);
        }

        protected internal void AddRequestLongHeader(string name, long value)
        {
            SortKey temp = new SortKey();
            temp.SetKeyPart(name);
            temp.SetValueNumber(value);
            SetParameter(RequestHeaders2, temp, true);
        }

        protected internal void AddRequestHeaderIfValid(string name, string value)
        {
            // Skips null and empty values, so optional headers can be passed unconditionally.
            if (value != null && GetLength(value) > 0)
            {
                AddRequestHeader(name, value);
            }
        }

        protected internal void AddResponseIntHeader(string name, int value)
        {
            // Response headers replace an earlier entry with the same name instead of repeating
            // it.
            SortKey temp = new SortKey();
            temp.SetKeyPart(name);
            temp.SetValueIndex(value);
            SetParameter(ResponseHeaders, temp, false);
        }

        protected internal void AddResponseLongHeader(string name, long value)
        {
            SortKey temp = new SortKey();
            temp.SetKeyPart(name);
            temp.SetValueNumber(value);
            SetParameter(ResponseHeaders, temp, false);
        }

        protected internal void AddResponseHeader(string name, string value)
        {
            AddHeader(ResponseHeaders, name, value, false);
        }

        protected internal void AddHeader(ObjectList headers, string name, string value, bool allowDuplicates)
        {
            SortKey temp = new SortKey();
            temp.SetKeyPart(name);
            temp.SetValuePart(value);
            SetParameter(headers, temp, allowDuplicates);
        }

        /// <summary>
        /// Parameters with an empty name are dropped. When allowDuplicates is true duplicates are appended;
        /// otherwise a parameter with the same name (compared via q) has its value replaced.
        /// </summary>
        private void SetParameter(ObjectList headers, SortKey parameter, bool allowDuplicates)
        {
            if (GetLength(parameter.GetKeyPart()) == 0)
            {
                return;
            }

            // Example without duplicates: adding "ETag"="b" when "etag"="a" exists changes that
            // entry's value to "b" and adds nothing.
            int z = (allowDuplicates ? -1 : FindHeaderIndex(headers, parameter.GetKeyPart()));
            if (z >= 0)
            {
                ((SortKey)(headers.Get(z))).SetValuePart(parameter.GetValuePart());
            }
            else
            {
                headers.Add(parameter);
            }
        }

        protected internal void AddResponseIntHeaderIf(bool condition, string name, int value)
        {
            if (condition)
            {
                AddResponseIntHeader(name, value);
            }
        }

        /// <summary>
        /// Adds a long-valued response header only when the condition holds.
        /// </summary>
        protected internal void D(bool condition, string name, long value)
        {
            if (condition)
            {
                AddResponseLongHeader(name, value);
            }
        }

        protected internal void AddResponseHeaderIf(bool condition, string name, string value)
        {
            if (condition)
            {
                AddResponseHeader(name, value);
            }
        }

        protected internal void AddResponseHeaderIfSet(string name, string value)
        {
            // Adds the header only for a non-null, non-empty value.
            AddResponseHeaderIf((value != null && GetLength(value) > 0), name, value);
        }

        protected internal bool HasHeader(ObjectList headers, string name)
        {
            return (FindHeaderIndex(headers, name) >= 0);
        }

        /// <summary>
        /// Case-insensitive linear search that returns the first match or -1.
        /// </summary>
        protected internal int FindHeaderIndex(ObjectList headers, string name)
        {
            for (int z = 0; z < headers.GetCount(); z++)
            {
                SortKey temp = (SortKey)(headers.Get(z));
                if (CompareIgnoreCase(name, temp.GetKeyPart()) == 0)
                {
                    return z;
                }
            }

            return -1;
        }

        protected internal void RemoveHeader(ObjectList headers, string name)
        {
            // Removes only the first matching entry. Later duplicates stay.
            int z = FindHeaderIndex(headers, name);
            if (z >= 0)
            {
                headers.RemoveIndex(z);
            }
        }

        /// <summary>
        /// True only when every bit of flag is set: flags 6 with flag 2 is true, with flag 3 it is
        /// false (6 &amp; 3 = 2).
        /// </summary>
        protected internal bool HasFlag(int flags, int flag)
        {
            return ((flags & flag) == flag);
        }

        /// <summary>
        /// Replaces result with a fresh value from StringHelper.NewUniqueId.
        /// </summary>
        protected internal void Id(TextBuffer result)
        {
            result.SetText(StringHelper.NewUniqueId());
        }

        protected internal void JoinValues(ValueStack values, string separator, TextBuffer result)
        {
            // Example: values "a" and "b" with separator "," give "a,b". An empty stack leaves
            // result empty.
            result.Clear();

            if (values.Count() == 0)
            {
                return;
            }

            for (int z = 0; z < values.Count(); z++)
            {
                if (z > 0)
                {
                    result.Add(separator);
                }

                result.Add(values.ItemAsText(z));
            }
        }

        protected internal void ParseValues(string text, string delimiters, ValueStack values)
        {
            // Defaults: trim items, drop empty ones and drop duplicates.
            ParseValuesInternal(text, delimiters, values, true, false, false);
        }

        /// <summary>
        /// Splits text on delimiters into values, which is emptied first. trim trims each item; empty items are
        /// skipped unless keepEmpty keeps them; allowDuplicates allows duplicates.
        /// </summary>
        protected internal void ParseValuesInternal(string text, string delimiters, ValueStack values, bool trim, bool keepEmpty, bool allowDuplicates)
        {
            // Empty text returns before values is cleared, so earlier contents survive.
            if (GetLength(text) == 0)
            {
                return;
            }

            StringTokenizer st = new StringTokenizer(text, delimiters, false);

            // With keepEmpty off, runs of delimiters produce no empty tokens.
            st.SetSkipDelimiters(!keepEmpty);
            values.Clear();

            TextBuffer list = new TextBuffer();
            while (st.HasMoreTokens())
            {
                list.SetText(st.ReadNextToken());
                if (trim)
                {
                    list.Trim();
                    if (!keepEmpty && list.GetLength() == 0)
                        continue;
                }

                // Example with "a, b,,a" and ",": the tokens trim to "a", "b" and "a", the empty
                // piece is dropped and the repeat is skipped, giving "a" and "b".
                if (allowDuplicates || values.IndexOf(list.GetText()) < 0)
                {
                    values.PushString(list.GetText());
                }
            }
        }

        /// <summary>
        /// Normalises a delimited list, for example "a, b,,a" becomes "a,b". The whole delimiters
        /// string is used as the separator when joining.
        /// </summary>
        protected internal void ParseValueString(string text, string delimiters, TextBuffer result)
        {
            if (GetLength(text) == 0)
            {
                return;
            }

            ValueStack list = new ValueStack();
            ParseValues(text, delimiters, list);
            JoinValues(list, delimiters, result);
        }

        /// <summary>
        /// Splits a remote file path into a parent path and the file's local name
        /// </summary>
        /// <param name="filePath">file path (required)</param>
        /// <param name="parentPath">returns parent path</param>
        /// <param name="fileName">returns local file name</param>
        /// <param name="omitLeadingSlash">if true, omits a leading slash</param>
        public static void SplitPath(string filePath, TextBuffer parentPath, TextBuffer fileName, bool omitLeadingSlash)
        {
            // With omitLeadingSlash set, a leading slash is dropped and the last slash found by Ac splits the
            // path; otherwise AU is used and a path with no slash is taken as a bare file name.
            parentPath.SetText(filePath);

            if (omitLeadingSlash && parentPath.StartsWith("/"))
            {
                parentPath.RemoveStart(1);
            }

            // Example: "/dir/sub/file.txt" without omitting gives parent "/dir/sub" and name
            // "file.txt". With omitting, the text becomes "dir/sub/file.txt" and is split at its
            // first slash, giving parent "dir" and name "sub/file.txt".
            int z = (omitLeadingSlash ? parentPath.IndexOf("/") : parentPath.LastIndexOf("/"));

            if (z > -1)
            {
                // A trailing slash, as in "dir/", leaves fileName untouched and trims the parent
                // to "dir".
                if (z < parentPath.GetLength() - 1)
                {
                    fileName.SetText(parentPath.Substring(z + 1));
                }

                parentPath.KeepRange(0, z);
            }
            else if (!omitLeadingSlash)
            {
                // Without a slash, the whole text is the name. When omitting, such a path stays in
                // parentPath and fileName is not set.
                fileName.SetText(parentPath.GetText());
                parentPath.SetText("");
            }
        }

        protected internal void CheckNotEmpty(string value, string message)
        {
            // Empty values throw the general code 202.
            CheckNotEmptyOrThrow(value, message, false);
        }

        /// <summary>
        /// An empty value raises 604 when ac is set, otherwise 202, with message as the message.
        /// </summary>
        protected internal void CheckNotEmptyOrThrow(string value, string message, bool ac)
        {
            if (value == null || GetLength(value) == 0)
            {
                throw new PgpException((ac ? 604 : 202), message);
            }
        }

        /// <summary>
        /// The value is relayed, then used as the progress direction with the -2 marker, which
        /// closes a send pass or completes a run.
        /// </summary>
        public override void ForwardCount(int value)
        {
            if (eventSink != null)
            {
                eventSink.ForwardCount(value);
            }

            UpdateProgress(value, -2);

        }

        /// <summary>
        /// Relayed only. It has no effect on progress.
        /// </summary>
        public override void WriteTokenCode(int code, string message)
        {
            if (eventSink != null)
            {
                eventSink.WriteTokenCode(code, message);
            }
        }

        /// <summary>
        /// Called once per fragment by ProcessTransfer. An override can set bits[0] to cancel the
        /// upload.
        /// </summary>
        public virtual void ReportBits(int first, int second, bool[] bits)
        {
            // nothing
        }

        public override void ReportPair(string name, string value)
        {
            if (eventSink != null)
            {
                eventSink.ReportPair(name, value);
            }
        }

        public override void ForwardTriple(int level, string message, string category)
        {
            if (eventSink != null)
            {
                eventSink.ForwardTriple(level, message, category);
            }
        }

        /// <summary>
        /// Final step of every progress report from FireProgress and of the empty-transfer events
        /// in ProcessTransfer.
        /// </summary>
        public void ForwardRange(int direction, long transferred, long total, int percent)
        {
            if (eventSink != null)
            {
                eventSink.ForwardRange(direction, transferred, total, percent);
            }
        }

        public override void ForwardLimit(int value)
        {
            if (eventSink != null)
            {
                eventSink.ForwardLimit(value);
            }

            // The -1 marker means no byte count, so this can only move state 1 to 2 or 3 to 4, or
            // repeat the current percentage in state 4.
            UpdateProgress(value, -1);
        }

        /// <summary>
        /// bytesTransferred counts the bytes of the current request only (HttpRequestClient starts it afresh for
        /// each request), so progress gets the size of the current fragment, per the note below.
        /// </summary>
        public override void ForwardChunk(int direction, long bytesTransferred, int percentDone, byte[] data)
        {
            // Runs before the listener sees the chunk, so with the AllowTransferEventOnly option
            // on, the chunk is delivered only through the event.
            if (allowTransferEventOnlyFlag)
            {
                ResetResponseBuffers();
            }

            if (eventSink != null)
            {
                eventSink.ForwardChunk(direction, bytesTransferred, percentDone, data);
            }

            // Progress adds the bytes of the current fragment on top of the earlier fragments:
            UpdateProgress(direction, bytesTransferred);
        }
    }
}
