/*
 * Runs CMS/S-MIME encrypt, sign, decrypt, verify, signer-info and content-extraction jobs over one
 * input and one output stream. Settings live in fields that callers change through setters or
 * through named string properties in ApplyConfigProperty. Every public operation goes through
 * RunOperation, which resolves the streams in PrepareStreams, calls the matching Do method to
 * configure an SmimeProcessor, SmimeMessageFilter or CmsMessageReader, and then releases the
 * streams in CloseStreams. Status, record and detail events go to the owner when it implements
 * IFieldWriter2, and detail lines can also be appended to a log file opened for each operation.
 * The streams, the current operation code and the verifier are instance fields, so operations on
 * one instance share them.
 */
using System;
using System.Globalization;
using System.IO;
namespace Ixvazo
{
    /// <summary>
    /// Implements IBlockWriter and IStreamBuffer and hands itself to the processors it creates
    /// (through SetDebugLog, SetLogger and their constructors), so their records, raw data and log
    /// lines come back here and are passed on to the event sink or the log file.
    /// </summary>
    internal sealed class CmsMessageProcessor : SecurityProvider, IBlockWriter, IStreamBuffer
    {
        /// <summary>
        /// Public operation codes. With the private Op constants below, they match the integer
        /// cases RunOperation switches on; the public methods pass those cases as literals.
        /// </summary>
        public const int ResetOperation = 0;
        public const int EncryptOperation = 1;
        public const int SignOperation = 2;

        /// <summary>
        /// Full set of operation codes. RunOperation and BuildInternalHeaders compare
        /// currentOperation against these same numbers written as literals.
        /// </summary>
        private const int OpNone = 0;
        private const int OpEncrypt = 1;
        private const int OpSign = 2;
        private const int OpEncryptAndSign = 3;
        private const int OpDecrypt = 4;
        private const int OpVerify = 5;
        private const int OpDecryptAndVerify = 6;
        private const int OpReadSignerInfo = 7;
        private const int OpExtractContent = 8;
        /// <summary>
        /// True when PrepareStreams opened the stream itself (from a file, keyBytes or
        /// randomKeyBytes) instead of taking a caller's stream. Owned streams are closed by
        /// CloseStreams or by the PgpException handler in RunOperation.
        /// </summary>
        private bool ownsInput;
        private bool ownsOutput;
        private bool detached;
        private bool omitCertificates;
        /// <summary>
        /// Can be read or written only through GenerateSignatureTimestamp, and only while IsReady
        /// is true. Both sign methods pass it to SetIncludeCerts.
        /// </summary>
        private bool generateTimestamp = true;
        private bool includeSignerCerts;
        private bool requireOaep;
        private bool requirePss;
        /// <summary>
        /// Passed to SetStreaming by both sign methods.
        /// </summary>
        private bool wrapDigestInfo = true;
        private bool useBase64;
        private bool includeHeaders = true;
        private bool compressBeforeSign;
        /// <summary>
        /// Recomputed by every BuildInternalHeaders call, so its value reflects only the sign
        /// operation currently running.
        /// </summary>
        private bool preserveTransferEncoding;
        private bool overwriteOutput = true;
        private bool useRandomFilling = true;
        private bool includeInternalHeaders = true;
        private bool useAlgorithmOids;
        /// <summary>
        /// Derived from outputFormat by ApplyOutputEncoding. SMIME format leaves whatever value it
        /// already had, which starts as true.
        /// </summary>
        private bool pemOutput = true;
        private CertificateManager2 contentInfo;
        /// <summary>
        /// Filled by AddRecipient. The sign methods hand this list to SetCertificates, and
        /// decryption passes its first entry to SetSigningCertificate. Encryption recipients come
        /// from certificates instead.
        /// </summary>
        private ObjectList recipients = new ObjectList();
        private ObjectList certificates = new ObjectList();
        /// <summary>
        /// Holds the certificates used for verification, added through AddSignerCertificate.
        /// Verify, DecryptAndVerify and ExtractContent replace it with the signers the filter
        /// reports. ResetState does not clear it.
        /// </summary>
        private ObjectList signerInfos = new ObjectList();
        /// <summary>
        /// Set by RunOperation before dispatch and read by BuildInternalHeaders to choose default
        /// headers. It goes back to 0 after a successful operation.
        /// </summary>
        private int currentOperation;
        private int signerInfoType;
        private int recipientInfoType;
        private string oaepHashAlgorithm = "sha256";
        private string mgf1HashAlgorithm = "";
        private string oaepParams = "";
        private string symmetricAlgorithm = "";
        private ByteStream2 inputStream;
        private ByteStream2 outputStream;
        private IFieldWriter2 eventSink;
        private string inputFileName;
        private byte[] keyBytes;
        private string outputFileName;
        private byte[] sessionKeyData;
        /// <summary>
        /// Settable through the ContentTypeOID property. The sign methods pass it to SetHashOid.
        /// </summary>
        private string contentTypeOid = "1.2.840.113549.1.7.1";
        private string signatureTimestamp = "";
        private string digestAlgorithm = "";
        private string cspName = "";
        private string recipientCert = "";
        private string recipientCertFile = "";
        private string inputMessageHeaders = "";
        private string internalHeaders = "";
        private string outputMessageHeaders = "";
        private string inputContentType = "";
        private string inputContentTransferEncoding = "";
        private string logFileName = "";
        private string logDirectory = "";
        private string logFilePath = "";
        /// <summary>
        /// 0 = SMIME, 1 = PEM, 2 = DER. The initializer says 1, but the constructor calls
        /// ResetState, which sets 0, so a new instance starts in SMIME format.
        /// </summary>
        private int outputFormat = 1;
        /// <summary>
        /// In the sign methods, values 0, 1 and 2 select a SetIncludeChain/SetOmitCerts pair. Any
        /// other value leaves the processor's own defaults.
        /// </summary>
        private int encapsulationMode = 1;
        /// <summary>
        /// The streams actually used by the running operation, chosen in PrepareStreams.
        /// DetectHeaders may replace activeInput with a buffering wrapper.
        /// </summary>
        private ByteStream2 activeInput;
        private ByteStream2 activeOutput;
        /// <summary>
        /// In detached mode with randomKeyBytes set, this holds the stream that would otherwise
        /// have been the input. Verification receives it through SetCertificateStore, and
        /// CloseStreams closes it.
        /// </summary>
        private ByteStream2 detachedContent;
        private bool closeInputAfterProcess;
        private bool closeOutputAfterProcess;
        /// <summary>
        /// Non-null only while DoVerify runs, so that AddSignerCertificate can push newly added
        /// certificates into a verification already in progress.
        /// </summary>
        private SmimeMessageFilter verifier;
        /// <summary>
        /// Threshold for Report: a message is emitted only when logLevel &gt;= its level. For
        /// example, 0 keeps all level-1 messages out.
        /// </summary>
        private int logLevel = 1;
        private byte[] randomKeyBytes = SecurityProvider.EmptyBytes;

        /// <summary>
        /// Only an owner that implements IFieldWriter2 receives events. ResetState then applies the
        /// per-operation defaults, overriding several field initializers.
        /// </summary>
        public CmsMessageProcessor(object owner, object config)
            : base(config)
        {
            if (owner is IFieldWriter2)
            { eventSink = (IFieldWriter2)owner; }
            ResetState();
        }

        /// <summary>
        /// Handles one named property. A valueless property reads the current setting back as a
        /// string; a property with a value stores it and returns an empty string. Example:
        /// IncludeHeaders with no value returns "True", and IncludeHeaders=false stores false and
        /// returns "". Names not matched here, and writes of the FIPS flag, fall through to the
        /// base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            if (property.IsNamed("GenerateSignatureTimestamp"))
            {
                // The timestamp setting can be neither read nor written unless IsReady is true,
                // because this check runs before the valueless test.
                if (!IsReady()) throw new PgpException(ErrorCodes.ErrorCode204, "Generating timestamps is not configurable when using the Crypto API.");
                if (property.IsValueless()) return generateTimestamp.ToString() ?? "";
                generateTimestamp = property.GetBooleanValue();
                return "";
            }
            if (property.IsNamed("CloseInputStreamAfterProcess"))
            {
                if (property.IsValueless()) return closeInputAfterProcess.ToString() ?? "";
                closeInputAfterProcess = property.GetBooleanValue();
                return "";
            }
            if (property.IsNamed("CloseOutputStreamAfterProcess"))
            {
                if (property.IsValueless()) return closeOutputAfterProcess.ToString() ?? "";
                closeOutputAfterProcess = property.GetBooleanValue();
                return "";
            }
            if (property.IsNamed("CompressBeforeSign"))
            {
                if (property.IsValueless()) return compressBeforeSign.ToString() ?? "";
                compressBeforeSign = property.GetBooleanValue();
                return "";
            }
            if (property.IsNamed("ContentTypeOID"))
            {
                if (property.IsValueless()) return contentTypeOid;
                contentTypeOid = property.GetRawValue();
                return "";
            }
            if (property.IsNamed("IncludeHeaders"))
            {
                if (property.IsValueless()) return includeHeaders.ToString() ?? "";
                includeHeaders = property.GetBooleanValue();
                return "";
            }
            if (property.IsNamed("IncludeInternalHeaders"))
            {
                if (property.IsValueless()) return includeInternalHeaders.ToString() ?? "";
                includeInternalHeaders = property.GetBooleanValue();
                return "";
            }
            if (property.IsNamed("InputContentType"))
            {
                if (property.IsValueless()) return inputContentType ?? "";
                inputContentType = property.GetRawValue();
                return "";
            }
            if (property.IsNamed("InputContentTransferEncoding"))
            {
                if (property.IsValueless()) return inputContentTransferEncoding ?? "";
                inputContentTransferEncoding = property.GetRawValue();
                return "";
            }
            if (property.IsNamed("InputMessageHeaders"))
            {
                if (property.IsValueless()) return inputMessageHeaders;
                inputMessageHeaders = property.GetRawValue();
                return "";
            }
            if (property.IsNamed("LogDirectory"))
            {
                if (property.IsValueless()) return logDirectory;
                logDirectory = property.GetRawValue();
                return "";
            }
            if (property.IsNamed("LogFileName"))
            {
                if (property.IsValueless()) return logFileName;
                logFileName = property.GetRawValue();
                return "";
            }
            if (property.IsNamed("LogLevel"))
            {
                if (property.IsValueless()) return logLevel.ToString() ?? "";
                logLevel = property.GetIntValue();
                return "";
            }
            if (property.IsNamed("OutputMessageHeaders"))
            {
                if (property.IsValueless()) return outputMessageHeaders;
                outputMessageHeaders = property.GetRawValue();
                return "";
            }
            if (property.IsNamed("OAEPRSAHashAlgorithm"))
            {
                if (property.IsValueless()) return GetOaepHashAlgorithm() ?? "";
                SetOaepHashAlgorithm(property.GetRawValue());
                return "";
            }
            if (property.IsNamed("OAEPMGF1HashAlgorithm"))
            {
                if (property.IsValueless()) return GetMgf1HashAlgorithm() ?? "";
                SetMgf1HashAlgorithm(property.GetRawValue());
                return "";
            }
            if (property.IsNamed("OAEPParams"))
            {
                if (property.IsValueless()) return GetOaepParams() ?? "";
                SetOaepParams(property.GetRawValue());
                return "";
            }
            if (property.IsNamed("RecipientCert"))
            {
                if (property.IsValueless()) return recipientCert;
                recipientCert = property.GetRawValue();
                return "";
            }
            if (property.IsNamed("RecipientCertFile"))
            {
                if (property.IsValueless()) return recipientCertFile;
                recipientCertFile = property.GetRawValue();
                return "";
            }
            if (property.IsNamed("RecipientInfoType"))
            {
                if (property.IsValueless()) return recipientInfoType.ToString() ?? "";
                recipientInfoType = property.GetIntValue();
                return "";
            }
            if (property.IsNamed("RequireOAEP"))
            {
                if (property.IsValueless()) return requireOaep.ToString() ?? "";
                requireOaep = property.GetBooleanValue();
                return "";
            }
            if (property.IsNamed("RequirePSS"))
            {
                if (property.IsValueless()) return requirePss.ToString() ?? "";
                requirePss = property.GetBooleanValue();
                return "";
            }
            if (property.IsNamed("SignatureTimeStamp"))
            {
                if (property.IsValueless()) return signatureTimestamp;
                signatureTimestamp = property.GetRawValue();
                return "";
            }
            if (property.IsNamed("SignerInfoType"))
            {
                if (property.IsValueless()) return signerInfoType.ToString() ?? "";
                signerInfoType = property.GetIntValue();
                return "";
            }
            if (property.IsNamed("UseAlgorithmOIDs"))
            {
                if (property.IsValueless()) return useAlgorithmOids.ToString() ?? "";
                useAlgorithmOids = property.GetBooleanValue();
                return "";
            }
            if (property.IsNamed("UseRandomFilling"))
            {
                if (property.IsValueless()) return useRandomFilling.ToString() ?? "";
                useRandomFilling = property.GetBooleanValue();
                return "";
            }
            if (property.IsNamed("WrapDigestInfo"))
            {
                if (property.IsValueless()) return wrapDigestInfo.ToString() ?? "";
                wrapDigestInfo = property.GetBooleanValue();
                return "";
            }
            // UseCryptoAPI and UseInternalSecurityAPI are two views of one flag. UseCryptoAPI
            // writes the negated value to SetFlagBit and reads back !IsReady();
            // UseInternalSecurityAPI writes and reads it unnegated.
            if (property.IsNamed("UseCryptoAPI"))
            {
                if (!property.IsValueless()) { SetFlagBit(!property.GetBooleanValue()); return ""; }
                return (!IsReady()).ToString() ?? "";
            }
            if (property.IsNamed("CSP"))
            {
                // CSP is the reverse of the timestamp case: it is available only when IsReady is
                // false. A written value is stored in cspName through ParseIntLenient.
                if (IsReady()) throw new PgpException(ErrorCodes.ErrorCode204, "Getting the CSP is not available when not using the Crypto API.");
                if (!property.IsValueless()) { ParseIntLenient(property.GetRawValue()); return ""; }
                return GetCspName();
            }
            if (property.IsNamed("UseInternalSecurityAPI"))
            {
                if (!property.IsValueless()) { SetFlagBit(property.GetBooleanValue()); return ""; }
                return IsReady().ToString() ?? "";
            }
            if (property.IsNamed("UseFIPSCompliantAPI"))
            {
                // Writing the FIPS setting is left to the base class; reading it reports the
                // shared static flag.
                if (!property.IsValueless()) return base.ApplyConfigProperty(property);
                return SecurityProvider.FipsCompliantEnabled.ToString() ?? "";
            }
            return base.ApplyConfigProperty(property);
        }

        public void SetInputStream(ByteStream2 stream)
        {
            inputStream = stream;
        }

        public void SetOutputStream(ByteStream2 stream)
        {
            outputStream = stream;
        }

        /// <summary>
        /// Builds a certificate from store type, store, password and subject, and appends it to
        /// recipients, the list the sign and decrypt operations use.
        /// </summary>
        public void AddRecipient(int storeType, string store, string password, string subject)
        {
            CertificateManager2 certificate = new CertificateManager2(storeType, store, password, subject);
            recipients.Add((object)certificate);
        }

        /// <summary>
        /// Adds the certificate to signerInfos. When a verification is running, the whole list is
        /// sent again so the filter sees the new certificate.
        /// </summary>
        public void AddSignerCertificate(byte[] encoded)
        {
            CertificateManager2 certificate = new CertificateManager2(encoded);
            signerInfos.Add((object)certificate);
            if (verifier != null)
            {
                verifier.SetRecipientCertificates(signerInfos);
            }
        }

        /// <summary>
        /// Each public operation method only forwards its code to RunOperation, which does the
        /// stream setup and cleanup around the work.
        /// </summary>
        public void Encrypt()
        {
            RunOperation(1);
        }

        public void Sign()
        {
            RunOperation(2);
        }

        public void EncryptAndSign()
        {
            RunOperation(3);
        }

        public void Decrypt()
        {
            RunOperation(4);
        }

        public void DecryptAndVerify()
        {
            RunOperation(6);
        }

        public void Verify()
        {
            RunOperation(5);
        }

        /// <summary>
        /// Code 0 makes RunOperation call ResetState without opening or closing any stream.
        /// </summary>
        public void Reset()
        {
            RunOperation(0);
        }

        public void ReadSignerInfo()
        {
            RunOperation(7);
        }

        public void ExtractContent()
        {
            RunOperation(8);
        }

        public void SetDetached(bool value)
        {
            detached = value;
        }

        public bool IsDetached()
        {
            return detached;
        }

        /// <summary>
        /// When no input stream is set and detached mode is on, a non-empty value becomes the
        /// operation input, and the normally resolved input moves to detachedContent (see
        /// PrepareStreams).
        /// </summary>
        public void SetRandomKeyBytes(byte[] value)
        {
            randomKeyBytes = value;
        }

        public byte[] GetRandomKeyBytes()
        {
            return randomKeyBytes;
        }

        public void SetSymmetricAlgorithm(string value)
        {
            symmetricAlgorithm = value;
        }

        public string GetSymmetricAlgorithm()
        {
            return symmetricAlgorithm;
        }

        public void SetRecipients(ObjectList value)
        {
            recipients = value;
        }

        public ObjectList GetRecipients()
        {
            return recipients;
        }

        public void SetCertificates(ObjectList value)
        {
            certificates = value;
        }

        public ObjectList GetCertificates()
        {
            return certificates;
        }

        public void SetSignerInfos(ObjectList value)
        {
            signerInfos = value;
        }

        public ObjectList GetSignerInfos()
        {
            return signerInfos;
        }

        /// <summary>
        /// Stores the OID for a digest name. The name is upper-cased with the invariant culture,
        /// passed through NormalizePath and mapped by AlgorithmOidMap, so "sha256" and "SHA256"
        /// give the same result. A null name throws NullReferenceException.
        /// </summary>
        public void ParseLong(string name)
        {
            digestAlgorithm = AlgorithmOidMap.NameToOid(StringHelper.NormalizePath(name.ToUpper(CultureInfo.InvariantCulture)));
        }

        public string GetDigestAlgorithm()
        {
            return digestAlgorithm;
        }

        protected internal string GetCspName()
        {
            return cspName;
        }

        /// <summary>
        /// Stores the value unchanged as cspName, which GetCspName returns.
        /// </summary>
        protected internal void ParseIntLenient(string value)
        {
            cspName = value;
        }

        public bool GetIncludeSignerCerts()
        {
            return includeSignerCerts;
        }

        public void SetIncludeSignerCerts(bool value)
        {
            includeSignerCerts = value;
        }

        public bool GetOmitCertificates()
        {
            return omitCertificates;
        }

        public void SetOmitCertificates(bool value)
        {
            omitCertificates = value;
        }

        public void SetOaepHashAlgorithm(string value)
        {
            oaepHashAlgorithm = value;
        }

        public string GetOaepHashAlgorithm()
        {
            return oaepHashAlgorithm;
        }

        public void SetMgf1HashAlgorithm(string value)
        {
            mgf1HashAlgorithm = value;
        }

        public string GetMgf1HashAlgorithm()
        {
            return mgf1HashAlgorithm;
        }

        public void SetOaepParams(string value)
        {
            oaepParams = value;
        }

        public string GetOaepParams()
        {
            return oaepParams;
        }

        public void SetUseBase64(bool value)
        {
            useBase64 = value;
        }

        public bool GetUseBase64()
        {
            return useBase64;
        }

        public void SetEncapsulationMode(int value)
        {
            encapsulationMode = value;
        }

        public int GetEncapsulationMode()
        {
            return encapsulationMode;
        }

        public void SetOverwriteOutput(bool value)
        {
            this.overwriteOutput = value;
        }

        public bool GetOverwriteOutput()
        {
            return this.overwriteOutput;
        }

        /// <summary>
        /// Matching trims the value and ignores case, so " pem " selects 1. Any other text throws
        /// ErrorCode220 and leaves the format unchanged.
        /// </summary>
        public void SetOutputFormat(string value)
        {
            value = value.Trim();
            if (StringHelper.EqualsIgnoreCase(value, "SMIME")) { outputFormat = 0; return; }
            if (StringHelper.EqualsIgnoreCase(value, "PEM")) { outputFormat = 1; return; }
            if (StringHelper.EqualsIgnoreCase(value, "DER")) { outputFormat = 2; return; }
            throw new PgpException(ErrorCodes.ErrorCode220, "invalid format,  it should be in the format of 'SMIME', 'PEM' or 'DER' ");
        }

        /// <summary>
        /// Returns an empty string for codes outside 0–2, which SetOutputFormat never stores.
        /// </summary>
        public string GetOutputFormat()
        {
            if (outputFormat == 0) return "SMIME";
            if (outputFormat == 1) return "PEM";
            if (outputFormat == 2) return "DER";
            return "";
        }

        public void SetWrapDigestInfo(bool value)
        {
            wrapDigestInfo = value;
        }

        public bool GetWrapDigestInfo()
        {
            return wrapDigestInfo;
        }

        public void SetContentInfo(CertificateManager2 value)
        {
            contentInfo = value;
        }

        public CertificateManager2 GetContentInfo()
        {
            return contentInfo;
        }

        /// <summary>
        /// Status events are dropped when no event sink was supplied. AppendLogFile uses this
        /// method with code 304 to report its own write failures.
        /// </summary>
        public override void WriteTokenCode(int code, string message)
        {
            if (eventSink != null)
            {
                eventSink.RaiseStatusEvent(code, message);
            }
        }

        /// <summary>
        /// Record events, like status events, reach only an owner that implements IFieldWriter2;
        /// otherwise they are dropped.
        /// </summary>
        public void WriteBlockEntry(string first, string second, string third, string fourth)
        {
            if (eventSink != null)
            {
                eventSink.RaiseRecordEvent(first, second, third, fourth);
            }
        }

        public void WriteBlockBuffer(string first, string second, string third, byte[] data)
        {
            if (eventSink != null)
            {
                eventSink.RaiseRecordBytesEvent(first, second, third, data);
            }
        }

        /// <summary>
        /// Exposes the log level so that IStreamBuffer users, such as CompressionStream's
        /// LogMessage, can skip messages Report would discard.
        /// </summary>
        public int GetStatus()
        {
            return logLevel;
        }

        /// <summary>
        /// Sends a message to the event sink and, when a log directory is configured, appends a
        /// line such as "[time] [2] [INFO] text\r\n" to logFilePath + ".log". Both outputs use the
        /// same level test; for example, level 2 with logLevel 1 goes nowhere.
        /// </summary>
        public void Report(int level, string message, string category)
        {
            if (logLevel >= level && eventSink != null)
            {
                eventSink.RaiseDetailEvent(level, message, category);
            }
            if (logLevel >= level && !StringHelper.IsEmpty(logDirectory))
            {
                byte[] line = StringHelper.ToByteArray(TextBuffer.Sprintf("[%s] [%d] [%s] %s\r\n", new object[]
                {
                    SyndicationDate.FormatDefaultNow(),
                    level,
                    category,
                    message
                }));
                AppendLogFile(".log", line, 0, line.Length);
            }
        }

        /// <summary>
        /// Raw data goes to a file beside the log that shares logFilePath and differs only in
        /// suffix, for example ".dat" next to the ".log" file. Nothing is written when no log
        /// directory is set.
        /// </summary>
        public void WriteRaw(string suffix, byte[] data, int offset, int count)
        {
            AppendLogFile(suffix, data, offset, count);
        }

        public void WriteDatFile(string suffix, byte[] data, int offset, int count)
        {
            WriteRaw(suffix, data, offset, count);
        }

        /// <summary>
        /// Always reports enabled, so filtering depends only on the level check.
        /// </summary>
        public bool GetEnabled()
        {
            return true;
        }

        /// <summary>
        /// Opens the file in append mode on every call and closes it in finally, so no handle is
        /// kept between messages. Write failures are not thrown: they become a status event with
        /// code 304, and the operation continues. Close failures are ignored.
        /// </summary>
        private void AppendLogFile(string suffix, byte[] data, int offset, int count)
        {
            if (StringHelper.IsEmpty(logDirectory))
            {
                return;
            }
            FileOutputStream file = null;
            try
            {
                file = new FileOutputStream(logFilePath + suffix, true);
                file.bJ(data, offset, count);
                file.hA();
                return;
            }
            catch (System.Exception ex)
            {
                string message = "Unable to write log file " + logFilePath + ": " + PgpException.GetMessage(ex);
                WriteTokenCode(304, message);
                return;
            }
            finally
            {
                if (file != null)
                {
                    try
                    {
                        file.Close();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Called by PrepareStreams for every operation except Reset. When a log directory is set,
        /// it picks a log file name that does not yet exist.
        /// </summary>
        private void OpenLogFile()
        {
            if (StringHelper.IsEmpty(logDirectory))
            {
                return;
            }
            string directory = "";
            try
            {
                // The directory is made absolute and given a trailing separator so the file name
                // can be appended directly. If it cannot be created, the operation is aborted with
                // code 306.
                directory = new FilePath(logDirectory).GetAbsolutePath();
                if (!directory.EndsWith(FilePath.DirSeparatorChar.ToString() ?? "", System.StringComparison.Ordinal))
                {
                    directory += FilePath.DirSeparatorChar.ToString();
                }
                FilePath folder = new FilePath(directory);
                folder.CreateDirectories();
            }
            catch (System.Exception ex)
            {
                string message = "Cannot create log directory \"" + directory + "\": " + PgpException.GetMessage(ex);
                throw new PgpException(306, message);
            }
            // Without a configured LogFileName, the base name is the current time in this format.
            // Two operations in the same millisecond therefore fall through to the numbered names
            // below.
            string path = logFileName;
            string format = "yyyy-MM-dd-HH-mm-ss-fff";
            if (StringHelper.IsEmpty(path))
            {
                path = SyndicationDate.FormatNow(format);
            }
            path = directory + path;
            // The existence check and file creation run under SyncLock. Example: with "run.log"
            // already present, "run-2.log" is tried next, then "run-3.log", up to "run-2000.log",
            // after which the method gives up with code 306.
            lock (SyncLock)
            {
                FilePath file = new FilePath(path + ".log");
                try
                {
                    if (file.Exists() || !file.CreateNewFile())
                    {
                        int suffix = 2;
                        bool created = false;
                        while (suffix <= 2000)
                        {
                            file = new FilePath(path + "-" + suffix.ToString() + ".log");
                            if (!file.Exists() && file.CreateNewFile())
                            {
                                created = true;
                                break;
                            }
                            suffix++;
                        }
                        if (!created)
                        {
                            string message = "Cannot create log file in directory \"" + directory + "\": access denied or too many duplicate logs detected.";
                            throw new PgpException(306, message);
                        }
                        path = path + "-" + suffix.ToString();
                    }
                }
                catch (IOException ex)
                {
                    string message = "Cannot create log file in directory \"" + directory + "\": " + PgpException.GetMessage(ex);
                    throw new PgpException(306, message);
                }
            }
            // Stored without the ".log" extension; AppendLogFile adds the suffix on each write,
            // for example ".../run-2" + ".log".
            logFilePath = path;
        }

        public void SetInputFileName(string value)
        {
            inputFileName = value;
        }

        public string GetInputFileName()
        {
            return inputFileName;
        }

        public void SetKeyBytes(byte[] value)
        {
            keyBytes = value;
        }

        public byte[] GetKeyBytes()
        {
            return keyBytes;
        }

        public void SetOutputFileName(string value)
        {
            outputFileName = value;
        }

        public string GetOutputFileName()
        {
            return outputFileName;
        }

        public void SetSessionKeyData(byte[] value)
        {
            sessionKeyData = value;
        }

        public byte[] GetSessionKeyData()
        {
            return sessionKeyData;
        }

        /// <summary>
        /// Restores the per-operation defaults: no detach, empty key buffers, cleared certificates
        /// and recipients, 3DES, the SHA256 digest, empty file names and SMIME format. signerInfos,
        /// log settings, OAEP options, streams set through SetInputStream/SetOutputStream and most
        /// property values keep their current values.
        /// </summary>
        public void ResetState()
        {
            currentOperation = 0;
            detached = false;
            randomKeyBytes = SecurityProvider.EmptyBytes;
            keyBytes = SecurityProvider.EmptyBytes;
            sessionKeyData = SecurityProvider.EmptyBytes;
            certificates.Clear();
            recipients.Clear();
            SetFlagBit(true);
            SetSymmetricAlgorithm("3DES");
            ParseLong("SHA256");
            inputFileName = "";
            outputFileName = "";
            internalHeaders = "";
            closeOutputAfterProcess = false;
            closeInputAfterProcess = false;
            useRandomFilling = true;
            overwriteOutput = true;
            outputFormat = 0;
            detachedContent = null;
        }

        /// <summary>
        /// Sets currentOperation first because BuildInternalHeaders reads it during the Do method.
        /// Reset (0) skips stream preparation and returns before CloseStreams.
        /// </summary>
        private void RunOperation(int operation)
        {
            currentOperation = operation;
            if (operation != 0)
            {
                PrepareStreams();
            }
            try
            {
                switch (operation)
                {
                    case 0:
                        ResetState();
                        return;
                    case 1:
                        DoEncrypt();
                        break;
                    case 2:
                        DoSign();
                        break;
                    case 3:
                        DoEncryptAndSign();
                        break;
                    case 4:
                        DoDecrypt();
                        break;
                    case 5:
                        DoVerify();
                        break;
                    case 6:
                        DoDecryptAndVerify();
                        break;
                    case 7:
                        DoReadSignerInfo();
                        break;
                    case 8:
                        DoExtractContent();
                        break;
                }
            }
            catch (PgpException)
            {
                // On a PgpException, the owned streams are closed and cleared. Close errors are
                // ignored so that the original exception is the one rethrown. CloseStreams is not
                // reached, so sessionKeyData is not updated.
                try
                {
                    if (ownsInput)
                    {
                        activeInput.Close();
                        activeInput = null;
                    }
                    if (ownsOutput)
                    {
                        activeOutput.Close();
                        activeOutput = null;
                    }
                }
                catch (Exception)
                {
                }
                throw;
            }
            // On success, CloseStreams copies any in-memory output into sessionKeyData before
            // closing.
            CloseStreams();
            currentOperation = 0;
        }

        /// <summary>
        /// Called at the start of each producing operation. Format 0 (SMIME) leaves pemOutput as
        /// the previous operation or the initializer set it.
        /// </summary>
        private void ApplyOutputEncoding()
        {
            if (outputFormat == 1)
            {
                pemOutput = true;
                return;
            }
            if (outputFormat == 2)
            {
                pemOutput = false;
            }
        }

        /// <summary>
        /// Copies the processor's output stream to the target, framed by format. SMIME writes the
        /// MIME headers in front when includeHeaders is set and then clears outputMessageHeaders.
        /// PEM surrounds the body with BEGIN/END CMS lines. DER writes the body alone. When the
        /// headers are not written, they remain in outputMessageHeaders for the caller.
        /// </summary>
        private void WriteOutput(ByteStream2 source, ByteStream2 target, int format, string headers)
        {
            outputMessageHeaders = headers;
            Report(1, "Using format: " + GetOutputFormat(), "INFO");
            if (includeHeaders && format == 0)
            {
                target.kG(StringHelper.FromHexString(headers));
                outputMessageHeaders = "";
            }
            else if (format == 1)
            {
                target.kG(StringHelper.FromHexString("-----BEGIN CMS-----\r\n"));
            }
            int count = 0;
            byte[] buffer = new byte[SecurityProvider.FlagWide];
            // Copies in FlagWide-sized chunks until Read returns 0 or -1.
            while ((count = source.Read(buffer)) > 0)
            {
                target.bJ(buffer, 0, count);
            }
            if (format == 1)
            {
                target.kG(StringHelper.FromHexString("\r\n-----END CMS-----\r\n"));
            }
        }

        /// <summary>
        /// Encrypts to the certificates list (not recipients), which must contain at least one
        /// entry with public bytes. Headers are built before the processor is created so that
        /// internalHeaders is current when it is passed in.
        /// </summary>
        private void DoEncrypt()
        {
            ApplyOutputEncoding();
            // When IsReady is false, nothing further is done here, and RunOperation goes straight
            // to closing the streams.
            if (IsUsingCryptoApi())
            {
                return;
            }
            ValidateCertificates(certificates);
            BuildInternalHeaders();
            SmimeProcessor processor = new SmimeProcessor(SyncLock);
            processor.ParseIntLenient(symmetricAlgorithm);
            processor.SetRecipients(certificates);
            processor.SetPaddingEnabled(omitCertificates);
            processor.SetDigestName(GetOaepHashAlgorithm());
            processor.SetEncoding(GetMgf1HashAlgorithm());
            processor.PassThrough(GetOaepParams());
            processor.SetDebugLog(this);
            processor.SetEncryptionFlags(recipientInfoType);
            // The second and fourth arguments are (true, false) here, (false, true) in DoSign and
            // (true, true) in DoEncryptAndSign. Internal headers are passed only when
            // IncludeInternalHeaders is on.
            ByteStream2 result = processor.CreateOutputStream(activeInput, true, useBase64, false, includeInternalHeaders ? internalHeaders : "", pemOutput, 0);
            try
            {
                WriteOutput(result, activeOutput, outputFormat, processor.GetMimeHeaders());
            }
            catch (System.IO.IOException ex)
            {
                throw new PgpException(ErrorCodes.ErrorCode220, "Unable to encrypt stream(" + PgpException.Describe(ex, true) + ").");
            }
        }

        private void DoSign()
        {
            ApplyOutputEncoding();
            if (IsUsingCryptoApi())
            {
                return;
            }
            // Signing requires at least one certificate with public bytes in recipients, the list
            // passed to SetCertificates below.
            ValidateCertificates(recipients);
            BuildInternalHeaders();
            SmimeProcessor processor = new SmimeProcessor(SyncLock);
            processor.SetOpaque(!pemOutput);
            processor.SetSignerVersion(signerInfoType);
            processor.SetCertificates(recipients);
            processor.SetSecondCertificate(contentInfo);
            processor.SetSignDetached(detached);
            processor.SetIncludeCerts(generateTimestamp);
            processor.SetHashName(digestAlgorithm);
            processor.SetHashOid(contentTypeOid);
            processor.SetAttributeFlags(outputFormat);
            // encapsulationMode 0 gives SetIncludeChain(false)/SetOmitCerts(false), 1 gives (true,
            // false) and 2 gives (true, true).
            if (encapsulationMode == 0)
            {
                processor.SetIncludeChain(false);
                processor.SetOmitCerts(false);
            }
            else if (encapsulationMode == 1)
            {
                processor.SetIncludeChain(true);
                processor.SetOmitCerts(false);
            }
            else if (encapsulationMode == 2)
            {
                processor.SetIncludeChain(true);
                processor.SetOmitCerts(true);
            }
            processor.SetStreaming(wrapDigestInfo);
            processor.SetCanonicalized(includeSignerCerts);
            processor.SetPaddingEnabled(omitCertificates);
            processor.SetUseCustomAwtEventQueue(preserveTransferEncoding);
            processor.SetCompressFirst(compressBeforeSign);
            processor.SetDebugLog(this);
            ByteStream2 result = processor.CreateOutputStream(activeInput, false, useBase64, true, includeInternalHeaders ? internalHeaders : "", pemOutput, 0);
            try
            {
                WriteOutput(result, activeOutput, outputFormat, processor.GetMimeHeaders());
            }
            catch (System.IO.IOException ex)
            {
                throw new PgpException(ErrorCodes.ErrorCode220, "Unable to sign stream(" + PgpException.Describe(ex, true) + ").");
            }
        }

        /// <summary>
        /// Combines both configurations on one processor: recipients goes to SetCertificates as in
        /// DoSign, and certificates goes to SetRecipients as in DoEncrypt. Only certificates is
        /// checked by ValidateCertificates.
        /// </summary>
        private void DoEncryptAndSign()
        {
            ApplyOutputEncoding();
            if (IsUsingCryptoApi())
            {
                return;
            }
            ValidateCertificates(certificates);
            BuildInternalHeaders();
            SmimeProcessor processor = new SmimeProcessor(SyncLock);
            processor.SetOpaque(!pemOutput);
            processor.SetCertificates(recipients);
            processor.SetSecondCertificate(contentInfo);
            processor.SetSignDetached(detached);
            processor.ParseIntLenient(symmetricAlgorithm);
            processor.SetIncludeCerts(generateTimestamp);
            processor.SetHashName(digestAlgorithm);
            processor.SetHashOid(contentTypeOid);
            processor.SetAttributeFlags(outputFormat);
            if (encapsulationMode == 0)
            {
                processor.SetIncludeChain(false);
                processor.SetOmitCerts(false);
            }
            else if (encapsulationMode == 1)
            {
                processor.SetIncludeChain(true);
                processor.SetOmitCerts(false);
            }
            else if (encapsulationMode == 2)
            {
                processor.SetIncludeChain(true);
                processor.SetOmitCerts(true);
            }
            processor.SetRecipients(certificates);
            processor.SetPaddingEnabled(omitCertificates);
            processor.SetDigestName(GetOaepHashAlgorithm());
            processor.SetEncoding(GetMgf1HashAlgorithm());
            processor.PassThrough(GetOaepParams());
            processor.SetStreaming(wrapDigestInfo);
            processor.SetCanonicalized(includeSignerCerts);
            processor.SetUseCustomAwtEventQueue(preserveTransferEncoding);
            processor.SetCompressFirst(compressBeforeSign);
            processor.SetDebugLog(this);
            processor.SetEncryptionFlags(recipientInfoType);
            ByteStream2 result = processor.CreateOutputStream(activeInput, true, useBase64, true, includeInternalHeaders ? internalHeaders : "", pemOutput, 0);
            try
            {
                WriteOutput(result, activeOutput, outputFormat, processor.GetMimeHeaders());
            }
            catch (System.IO.IOException ex)
            {
                throw new PgpException(ErrorCodes.ErrorCode220, "Unable to encrypt stream (" + PgpException.Describe(ex, true) + ").");
            }
        }

        /// <summary>
        /// Headers come from InputMessageHeaders unless the input itself starts with a header
        /// block. In that case the block is read off the stream, so the filter sees only the body
        /// after it.
        /// </summary>
        private void DoDecrypt()
        {
            string headers = inputMessageHeaders;
            if (DetectHeaders())
            {
                headers = ReadHeaderBlock(activeInput);
            }
            // Validation runs before recipients.Get(0), so the list has at least one entry when
            // its first item is taken below.
            ValidateCertificates(recipients);
            if (IsUsingCryptoApi())
            {
                return;
            }
            SmimeMessageFilter filter = new SmimeMessageFilter(this, SyncLock, activeOutput);
            filter.SetUseStrongKeys(useRandomFilling);
            filter.SetEncrypted(true);
            filter.SetPreferStrongCipher(requireOaep);
            filter.SetIncludeCertsOnly(requirePss);
            filter.SetSigningCertificate((CertificateManager2)recipients.Get(0));
            filter.SetRecipientCert(recipientCert);
            filter.PassThrough(recipientCertFile);
            filter.SetLogger(this);
            filter.ProcessMessage(headers, activeInput);
            // The filter's reported value replaces symmetricAlgorithm, so GetSymmetricAlgorithm
            // returns it after decryption.
            SetSymmetricAlgorithm(filter.GetCharsetModeValue());
            if (filter.HasValidEncryption())
            {
                throw new PgpException(ErrorCodes.ErrorCode192, "Unable to decrypt message.");
            }
        }

        /// <summary>
        /// Unlike DoDecrypt, the headers default to empty rather than InputMessageHeaders. The
        /// headers, timestamp and signer list the verifier reports are copied into fields for the
        /// getters and properties.
        /// </summary>
        private void DoVerify()
        {
            string headers = "";
            if (DetectHeaders())
            {
                headers = ReadHeaderBlock(activeInput);
            }
            if (IsUsingCryptoApi())
            {
                return;
            }
            try
            {
                verifier = new SmimeMessageFilter(this, SyncLock, activeOutput);
                verifier.SetIsSigned(true);
                verifier.SetPreferStrongCipher(requireOaep);
                verifier.SetIncludeCertsOnly(requirePss);
                verifier.SetRecipientCertificates(signerInfos);
                verifier.SetCertificateStore(detachedContent);
                verifier.SetLogger(this);
                verifier.SetEmptyHeadersAllowed(useBase64);
                verifier.ProcessMessage(headers, activeInput);
                outputMessageHeaders = verifier.GetCurrentHeaders();
                signatureTimestamp = verifier.GetSignatureParameters();
                signerInfos = verifier.GetVerifierSigners();
            }
            catch (System.Exception ex)
            {
                // Every failure is rethrown as a PgpException with an "Unable to verify signature"
                // message. ErrorCode201 keeps its code; any other code or exception type becomes
                // ErrorCode196.
                if (ex is PgpException)
                {
                    int code = ((PgpException)ex).GetErrorCode();
                    if (code != ErrorCodes.ErrorCode201)
                    {
                        code = ErrorCodes.ErrorCode196;
                    }
                    throw new PgpException(code, "Unable to verify signature: " + PgpException.GetMessage(ex));
                }
                throw new PgpException(ErrorCodes.ErrorCode196, "Unable to verify signature: " + PgpException.GetMessage(ex));
            }
            finally
            {
                // Cleared even on failure, so AddSignerCertificate stops forwarding to a finished
                // filter.
                verifier = null;
            }
        }

        /// <summary>
        /// Sets both encrypted and signed modes on one filter and applies the decryption and
        /// verification inputs together. The symmetric algorithm and the signer list are read back
        /// afterwards.
        /// </summary>
        private void DoDecryptAndVerify()
        {
            string headers = "";
            if (DetectHeaders())
            {
                headers = ReadHeaderBlock(activeInput);
            }
            if (IsUsingCryptoApi())
            {
                return;
            }
            // Validation runs before recipients.Get(0) below, so that call always has an entry to
            // return.
            ValidateCertificates(recipients);
            SmimeMessageFilter filter = new SmimeMessageFilter(this, SyncLock, activeOutput);
            filter.SetUseStrongKeys(useRandomFilling);
            filter.SetEncrypted(true);
            filter.SetIsSigned(true);
            filter.SetPreferStrongCipher(requireOaep);
            filter.SetIncludeCertsOnly(requirePss);
            filter.SetSigningCertificate((CertificateManager2)recipients.Get(0));
            filter.SetRecipientCert(recipientCert);
            filter.PassThrough(recipientCertFile);
            filter.SetRecipientCertificates(signerInfos);
            filter.SetLogger(this);
            filter.SetEmptyHeadersAllowed(useBase64);
            filter.ProcessMessage(headers, activeInput);
            SetSymmetricAlgorithm(filter.GetCharsetModeValue());
            signerInfos = filter.GetVerifierSigners();
            if (filter.HasValidEncryption())
            {
                throw new PgpException(ErrorCodes.ErrorCode192, "Unable to decrypt message.");
            }
        }

        /// <summary>
        /// Reads the message through CmsMessageReader, which receives this object. The
        /// UseAlgorithmOIDs setting is passed to it as SetUnwrapKeys.
        /// </summary>
        private void DoReadSignerInfo()
        {
            string headers = "";
            if (DetectHeaders())
            {
                headers = ReadHeaderBlock(activeInput);
            }
            CmsMessageReader reader = new CmsMessageReader(this);
            reader.SetUnwrapKeys(useAlgorithmOids);
            reader.Decrypt(headers, activeInput);
        }

        /// <summary>
        /// Runs the filter in signed mode with BoolToBit(true) and no certificate or key options,
        /// then keeps the signer list it reports.
        /// </summary>
        private void DoExtractContent()
        {
            string headers = inputMessageHeaders;
            if (DetectHeaders())
            {
                headers = ReadHeaderBlock(activeInput);
            }
            SmimeMessageFilter filter = new SmimeMessageFilter(this, SyncLock, activeOutput);
            filter.SetIsSigned(true);
            filter.SetLogger(this);
            filter.SetEmptyHeadersAllowed(useBase64);
            filter.BoolToBit(true);
            filter.ProcessMessage(headers, activeInput);
            signerInfos = filter.GetVerifierSigners();
        }

        /// <summary>
        /// True when IsReady is false; the Do methods stop early on this path.
        /// </summary>
        private bool IsUsingCryptoApi()
        {
            return !IsReady();
        }

        /// <summary>
        /// Resolves streams in priority order. Input comes from SetInputStream, else the input file
        /// (wrapped in DecodingStream), else keyBytes. Output goes to SetOutputStream, else the
        /// output file (buffered), else memory. File names must be non-null; ResetState sets them
        /// to empty strings.
        /// </summary>
        protected internal void PrepareStreams()
        {
            // Overwrite protection applies only when output goes to a named file; a
            // caller-supplied output stream is not checked.
            if (outputStream == null && outputFileName.Length > 0 && !overwriteOutput && new FilePath(outputFileName).Exists())
            {
                throw new PgpException(10289, "OutputFile already exists and Overwrite is False.");
            }
            ownsInput = (ownsOutput = false);
            activeInput = inputStream;
            if (activeInput == null)
            {
                if (inputFileName.Length > 0)
                {
                    try
                    {
                        // A missing input file becomes a PgpException wrapping the
                        // FileNotFoundException.
                        activeInput = new DecodingStream(new FileInputStream(inputFileName));
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw new PgpException(ex);
                    }
                }
                else
                {
                    // With neither a stream nor a file name, the bytes set through SetKeyBytes are
                    // the input.
                    activeInput = new ByteArrayDataSource(keyBytes);
                }
                // The detached swap happens only when this method created the input, so a stream
                // given through SetInputStream is never moved to detachedContent.
                if (detached && randomKeyBytes.Length != 0)
                {
                    detachedContent = activeInput;
                    activeInput = new ByteArrayDataSource(randomKeyBytes);
                }
                ownsInput = true;
            }
            activeOutput = outputStream;
            if (activeOutput == null)
            {
                if (outputFileName.Length > 0)
                {
                    try
                    {
                        activeOutput = new BufferedStream(new FileOutputStream(outputFileName));
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw new PgpException(ex);
                    }
                }
                else
                {
                    // Without a stream or a file name, the output is collected in memory and later
                    // exposed through GetSessionKeyData.
                    activeOutput = new MemoryOutputStream();
                }
                ownsOutput = true;
            }
            // Each operation opens a fresh log file when logging to a directory is configured.
            OpenLogFile();
        }

        /// <summary>
        /// Caller streams are closed only when CloseInputStreamAfterProcess or
        /// CloseOutputStreamAfterProcess is set; owned streams are always closed. In-memory output
        /// is copied to sessionKeyData before the output is closed. An IOException anywhere here
        /// becomes a PgpException with code 0.
        /// </summary>
        protected internal void CloseStreams()
        {
            try
            {
                if (ownsInput || closeInputAfterProcess)
                {
                    activeInput.Close();
                    activeInput = null;
                }
                if (ownsOutput && activeOutput is MemoryOutputStream)
                {
                    sessionKeyData = ((MemoryOutputStream)activeOutput).ToArray();
                }
                if (detachedContent != null)
                {
                    detachedContent.Close();
                    detachedContent = null;
                }
                if (ownsOutput || closeOutputAfterProcess)
                {
                    activeOutput.Close();
                    activeOutput = null;
                }
            }
            catch (IOException ex)
            {
                throw new PgpException(0, "Error writing data (" + PgpException.Describe(ex, true) + ").");
            }
        }

        /// <summary>
        /// Requires at least one entry whose public bytes are non-empty. An empty list, or one
        /// holding only blank certificates, throws ErrorCode199. Every entry must be a
        /// CertificateManager2, or the cast throws.
        /// </summary>
        protected internal void ValidateCertificates(ObjectList list)
        {
            int count = 0;
            for (int index = 0; index < list.GetCount(); index++)
            {
                if (((CertificateManager2)list.Get(index)).GetPublicBytes().Length != 0)
                {
                    count++;
                }
            }
            if (count == 0)
            {
                throw new PgpException(ErrorCodes.ErrorCode199, "An encryption certificate was not specified.");
            }
        }

        /// <summary>
        /// Reads up to 4096 bytes and looks for a double CRLF preceded by a valid header block. It
        /// then pushes back every byte it read, so the next reader still starts at the first byte.
        /// A header block longer than that first read is not detected.
        /// </summary>
        private bool DetectHeaders()
        {
            try
            {
                bool result = false;
                BufferedReadStream reader = new BufferedReadStream(activeInput);
                byte[] head = new byte[4096];
                int count = reader.Read(head);
                if (count > 0)
                {
                    ByteBuffer2 buffer = new ByteBuffer2(head, 0, count);
                    int end = buffer.IndexOf(SecurityProvider.DoubleCrLfBytes);
                    if (end >= 0 && SmimeMessageFilter.IsValidHeaderBlock(buffer.Slice(0, end), true))
                    {
                        result = true;
                    }
                    reader.Unread(buffer.ToByteArray());
                }
                // The swap is needed even when nothing was found, because the peeked bytes now
                // live only in the reader's push-back buffer.
                activeInput = reader;
                return result;
            }
            catch (IOException ex)
            {
                throw new PgpException(0, "Error reading data:" + PgpException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Consumes bytes up to and including the blank line that ends the header block, leaving
        /// the source at the body. The text is then normalised by parsing and re-serializing it
        /// with HeaderBlock.
        /// </summary>
        public static string ReadHeaderBlock(ByteStream2 source)
        {
            try
            {
                ByteBuffer2 buffer = new ByteBuffer2();
                int value;
                while ((value = source.ReadByte()) > -1)
                {
                    buffer.AppendByte((byte)value);
                    // After a LF, the next byte decides: another LF ends the block, CR followed by
                    // LF ends it, and anything else continues. Example: "A: b\r\n\r\nbody" stops
                    // after the second \n and leaves "body" unread.
                    if (value == 10)
                    {
                        value = source.ReadByte();
                        buffer.AppendByte((byte)value);
                        if (value == 13)
                        {
                            value = source.ReadByte();
                            buffer.AppendByte((byte)value);
                            if (value != 10)
                            {
                                continue;
                            }
                            break;
                        }
                        if (value == 10)
                        {
                            break;
                        }
                    }
                }
                ObjectList headers = new ObjectList();
                HeaderBlock.ParseInto(headers, buffer.ToText());
                return HeaderBlock.Serialize(headers);
            }
            catch (IOException ex)
            {
                throw new PgpException(0, "Error reading data:" + PgpException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Produces default MIME headers for the wrapped content, but only in SMIME format with
        /// IncludeInternalHeaders on; PEM and DER output never gets them. preserveTransferEncoding
        /// is reset first, so an early return leaves it false.
        /// </summary>
        private void BuildInternalHeaders()
        {
            preserveTransferEncoding = false;
            if (outputFormat == 0 && !includeInternalHeaders)
            {
                return;
            }
            if (outputFormat == 1 || outputFormat == 2)
            {
                return;
            }
            ObjectList headers = new ObjectList();
            switch (currentOperation)
            {
                // Encryption adds text/plain and 8bit only when the caller supplied no input
                // headers.
                case 1:
                    {
                        if (inputMessageHeaders.Length != 0)
                        {
                            break;
                        }
                        headers.Add(new TextAccumulator("Content-Type", "text/plain; charset=\"iso-8859-1\""));
                        headers.Add(new TextAccumulator("Content-Transfer-Encoding", "8bit"));
                        break;
                    }
                case 2:
                case 3:
                    {
                        // A detached sign that reads from a named file rather than a stream takes
                        // its content type and transfer encoding from the file-extension lookup.
                        string[] contentType = null;
                        if (detached && inputStream == null && !StringHelper.IsEmpty(inputFileName))
                        {
                            contentType = MimePart2.LookupExtensionType(inputFileName);
                        }
                        // Detached signing keeps the transfer encoding when it is known from the
                        // extension lookup, the InputContentTransferEncoding property or the input
                        // headers.
                        if (detached && (contentType != null || !StringHelper.IsEmpty(inputContentTransferEncoding) || inputMessageHeaders.Contains("Content-Transfer-Encoding")))
                        {
                            preserveTransferEncoding = true;
                        }
                        // With no input headers, both headers are supplied; with input headers,
                        // only the missing ones are added. Example: not detached, with input
                        // headers holding only Content-Type, the result is a single
                        // "Content-Transfer-Encoding: 8bit".
                        if (StringHelper.IsEmpty(inputMessageHeaders))
                        {
                            headers.Add(new TextAccumulator("Content-Type", (contentType == null) ? "text/plain; charset=\"iso-8859-1\"" : contentType[0]));
                            headers.Add(new TextAccumulator("Content-Transfer-Encoding", (contentType == null) ? "7bit" : contentType[1]));
                        }
                        else
                        {
                            if (!inputMessageHeaders.Contains("Content-Transfer-Encoding"))
                            {
                                headers.Add(new TextAccumulator("Content-Transfer-Encoding", (contentType == null) ? "8bit" : contentType[1]));
                            }
                            if (contentType != null && !inputMessageHeaders.Contains("Content-Type"))
                            {
                                headers.Add(new TextAccumulator("Content-Type", contentType[0]));
                            }
                        }
                        break;
                    }
            }
            // When nothing was added, internalHeaders keeps its previous value; ResetState is what
            // sets it to empty.
            if (headers.GetCount() > 0)
            {
                internalHeaders = HeaderBlock.Serialize(headers);
            }
        }
    }
}
