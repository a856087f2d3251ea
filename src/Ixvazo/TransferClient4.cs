/*
 * Wraps many remote-storage clients behind one set of file operations, with providerType choosing
 * which client does the work. Settings such as the remote and local file, current directory,
 * overwrite flag, start byte and encryption strings live on this object. The file operations
 * (upload, download, rename and the rest) go through PerformAction. It marks the object busy, has
 * PrepareProvider create the chosen provider's client on first use and copy the settings into it,
 * then runs one Do* method that turns the request into that client's calls. Listing entries arrive
 * through AddRemoteItem, which filters them, reformats their dates and keeps them in remoteItems,
 * while the Report*, LogMessage, Notify and Notify* methods pass events on to an optional event
 * sink. ApplyConfigProperty handles a few named properties here and hands the rest to the active
 * provider's client.
 */
using Ixvazo;
using System;

namespace Ixvazo
{
    /// <summary>
    /// Derives from ExpectSession and implements the two writer interfaces itself, relaying their
    /// calls to eventSink; SyncLock, GetTimeoutSeconds, GetLength and CompareOrdinal used below are
    /// not declared in this class.
    /// </summary>
    internal sealed class TransferClient4 : ExpectSession, IRangeWriter2,
        IBaseWriter2
    {
        /// <summary>
        /// Provider numbers accepted by IntToString and stored in providerType; every per-provider
        /// switch below branches on them. Zero is what Initialize sets, so a new or reset object
        /// targets ProviderAmazonS3 until another value is set.
        /// </summary>
        internal const int ProviderAmazonS3 = 0;

        /// <summary>
        /// With ProviderBox, PrepareProvider sends remotePath as the authorization header, DoUpload
        /// honours newVersionOnOverwrite, and ConvertDateFormat skips its hour adjustment for dates
        /// ending in "Z".
        /// </summary>
        internal const int ProviderBox = 1;

        internal const int ProviderDropbox = 2;

        /// <summary>
        /// Only with this provider can ApplyConfigProperty read NormalizedFileName; with any other
        /// providerType that read throws code 601.
        /// </summary>
        internal const int ProviderGoogleDrive = 3;

        internal const int ProviderOneDrive = 4;

        /// <summary>
        /// The numbering skips 5, and IntToString rejects 5 outright.
        /// </summary>
        internal const int ProviderAzureBlob = 6;

        /// <summary>
        /// Handled like ProviderAmazonS3 and ProviderDigitalOcean: paths are split into bucket and
        /// key, and listings page through ListObjects.
        /// </summary>
        internal const int ProviderLocal = 7;

        internal const int ProviderDigitalOcean = 8;

        /// <summary>
        /// Served by the googleStorage field, the only client that receives settings.GetToken,
        /// passed as its project id.
        /// </summary>
        internal const int ProviderFtp = 9;

        /// <summary>
        /// Served by timestampClient, which also receives auth mechanism, domain, service name and
        /// locale from settings.
        /// </summary>
        internal const int ProviderSftp = 10;

        internal const int ProviderAzureFile = 11;

        internal const int ProviderBackblazeB2 = 12;

        /// <summary>
        /// Served by the ibmStorage field.
        /// </summary>
        internal const int ProviderHttp = 13;

        internal const int ProviderWebDav = 14;

        private const int ProviderCount = 15;

        /// <summary>
        /// Value of currentAction when nothing runs; IsIdle and CheckNotBusy compare against zero.
        /// </summary>
        private const int ActionNone = 0;

        /// <summary>
        /// PerformAction sends action 1 to DoMakeDirectory; SetPermissions is the public method
        /// that passes it.
        /// </summary>
        private const int ActionMakeDirectory = 1;

        /// <summary>
        /// Action 2 runs DoRemoveDirectory and is passed by ListDirectory.
        /// </summary>
        private const int ActionRemoveDirectory = 2;

        /// <summary>
        /// Action 3 runs DoUpload and is passed by UploadFile.
        /// </summary>
        private const int ActionUpload = 3;

        /// <summary>
        /// Action 4 runs DoDownload and is passed by DownloadFile.
        /// </summary>
        private const int ActionDownload = 4;

        /// <summary>
        /// Action 5 runs DoRename and is passed by RenameFile.
        /// </summary>
        private const int ActionRename = 5;

        /// <summary>
        /// Action 6 runs DoDeleteFile and is passed by CreateDirectory.
        /// </summary>
        private const int ActionDeleteFile = 6;

        /// <summary>
        /// Action 7 runs DoListDirectory and is passed by RemoveAll; AddRemoteItem keeps entries
        /// only while currentAction holds this value.
        /// </summary>
        private const int ActionListDirectory = 7;

        /// <summary>
        /// The same pattern Initialize writes into dateFormat, so listing dates come out in this
        /// form by default; the quoted T is a literal character.
        /// </summary>
        private const string DefaultDateFormat = "yyyy-MM-dd\'T\'HH:mm:ss";

        private const string RfcDateFormat = "DDD, dd MMM yyyy HH:mm:ss";

        private const string IsoZoneDateFormat = "yyyy-MM-ddTHH:mm:ssGGGG";

        private const string IsoDateFormat = "yyyy-MM-ddTHH:mm:ss";

        private const string IsoTenthsDateFormat = "yyyy-MM-ddTHH:mm:ss.x";

        private const string IsoHundredthsDateFormat = "yyyy-MM-ddTHH:mm:ss.xx";

        private const string IsoMillisDateFormat = "yyyy-MM-ddTHH:mm:ss.xxx";

        /// <summary>
        /// Connection values that PrepareProvider reads per provider: GetUsername and GetDatabase
        /// feed the key pair of ProviderAmazonS3, for example, while ProviderBackblazeB2 uses
        /// GetRealm and GetSource. SetConnectionSettings swaps in another object, and Initialize
        /// resets whichever object is current at that moment.
        /// </summary>
        private ClientSettings2 settings = new ClientSettings2();

        /// <summary>
        /// Results of the last listing; DoListDirectory clears it before asking the provider,
        /// AddRemoteItem appends one FieldDescriptor per accepted entry, and the NormalizedFileName
        /// property reads entries by index.
        /// </summary>
        private ObjectList remoteItems = new ObjectList();

        /// <summary>
        /// Never joined into remote paths: PrepareProvider passes it whole as the authorization
        /// header for Box, Dropbox, GoogleDrive and OneDrive, as the record file for Ftp and as the
        /// range spec for Sftp.
        /// </summary>
        private TextBuffer remotePath = new TextBuffer();

        /// <summary>
        /// Output pattern for ConvertDateFormat; the DateFormat property reads and sets it, and
        /// while it is empty listing dates are kept as received.
        /// </summary>
        private TextBuffer dateFormat = new TextBuffer();

        /// <summary>
        /// The three encryption strings are copied into the provider client on every
        /// PrepareProvider; DoDownload also tests whether all three are empty before its resume
        /// check.
        /// </summary>
        private TextBuffer encryptionPassword = new TextBuffer();

        private TextBuffer encryptionIv = new TextBuffer();

        /// <summary>
        /// Filled by SetEncoding and by the EncryptionKey property, and read back by
        /// GetEncryptionKey.
        /// </summary>
        private TextBuffer encryptionKey = new TextBuffer();

        /// <summary>
        /// The cell object itself, not its text, is passed to SetLocalFileTarget; SetLocalFileSpec
        /// copies into this cell instead of replacing it, so the field keeps referring to one
        /// object. Setting a non-null upload or download stream empties it.
        /// </summary>
        private StringCell localFile = new StringCell();

        /// <summary>
        /// Local address text set through ParseIntLenient; ApplyLocalHost pushes it into the client
        /// only when it differs from the client's localHost field.
        /// </summary>
        private TextBuffer localHost = new TextBuffer();

        /// <summary>
        /// Name used for download, upload and rename, and the wildcard mask while listing.
        /// ParseLong turns its backslashes into slashes, and DoMakeDirectory overwrites it with the
        /// full path it created.
        /// </summary>
        private TextBuffer remoteFile = new TextBuffer();

        /// <summary>
        /// Either empty, meaning the root, or segments each led by "/", such as "/docs/old";
        /// ChangeDirectory rebuilds it from directoryParts and BuildRemotePath joins names onto it.
        /// </summary>
        private TextBuffer currentDirectory = new TextBuffer();

        /// <summary>
        /// One entry per segment of currentDirectory, in order; ChangeDirectory edits this stack
        /// and then regenerates currentDirectory from it.
        /// </summary>
        private ValueStack directoryParts = new ValueStack();

        /// <summary>
        /// When true, DoDownload may run with neither a local file nor a stream, and ProcessChunk
        /// resets the provider's response buffers before forwarding each chunk.
        /// </summary>
        private bool allowTransferEventOnly;

        /// <summary>
        /// Handed to the client's SetEncryptionAlgorithm during PrepareProvider.
        /// </summary>
        private int transferMode;

        /// <summary>
        /// Starts true, so masks in remoteFile match names without regard to letter case until
        /// IgnoreFileMaskCasing is set false.
        /// </summary>
        private bool ignoreFileMaskCasing;

        /// <summary>
        /// Consulted only by the Box branch of DoUpload, and only when the item already exists and
        /// overwrite is true.
        /// </summary>
        private bool newVersionOnOverwrite;

        /// <summary>
        /// Checked by DoDownload against an existing local file and by DoUpload against an existing
        /// remote item; also copied into each client.
        /// </summary>
        private bool overwrite;

        /// <summary>
        /// Controls listing depth: bucket-style providers send "/" through SetEncoding only when
        /// this is false, and several other providers receive it as a call argument.
        /// </summary>
        protected internal bool recursiveDirList;

        /// <summary>
        /// One of the Provider* constants; selects the branch in every provider switch of this
        /// class.
        /// </summary>
        private int providerType;

        /// <summary>
        /// Resume offset copied into the client by PrepareProvider. A value above 0 lifts
        /// DoDownload's existing-file check and brings in its resume check, while DoUpload resets
        /// the client's copy to 0.
        /// </summary>
        private long startByte;

        /// <summary>
        /// Provider clients, one field per provider, null until ApplyConfigProperty or
        /// PrepareProvider first needs them and kept until Initialize drops them. The switches pair
        /// s3Client with ProviderAmazonS3, blobManager with ProviderAzureBlob, folderManager with
        /// ProviderAzureFile, bucketManager with ProviderBackblazeB2, entryManager with ProviderBox
        /// and s3ConfigClient with ProviderDigitalOcean.
        /// </summary>
        private S3StorageClassConfig s3Client;

        private RemoteFileManager blobManager;

        private RemoteFolderManager folderManager;

        private RemoteBucketManager bucketManager;

        private RemoteEntryManager entryManager;

        private S3Config s3ConfigClient;

        /// <summary>
        /// The switches pair treeSession with ProviderDropbox, fileIndex with ProviderGoogleDrive,
        /// googleStorage with ProviderFtp, timestampClient with ProviderSftp, ibmStorage with
        /// ProviderHttp, linodeStorage with ProviderWebDav, chunkedUpload with ProviderOneDrive and
        /// transferSession with ProviderLocal.
        /// </summary>
        private RemoteTreeSession treeSession;

        private RemoteFileIndex fileIndex;

        private GoogleStorageClient googleStorage;

        private UtcTimestampClient timestampClient;

        private IbmStorageClient ibmStorage;

        private LinodeStorageClient linodeStorage;

        private ChunkedUploadClient chunkedUpload;

        private TransferSession2 transferSession;

        /// <summary>
        /// Action code of the operation in progress, 0 when idle; PerformAction sets it before
        /// provider setup and clears it in its finally block.
        /// </summary>
        private int currentAction;

        /// <summary>
        /// Created once by the constructor and not touched by Initialize, so Reset keeps it;
        /// ApplyFirewall compares it with each client's settings and pushes it when they differ.
        /// </summary>
        private FirewallSettings firewall;

        /// <summary>
        /// Stream given to the client through SetUploadSource2 when downloading; DoDownload accepts
        /// it in place of a local file.
        /// </summary>
        private ByteStream2 downloadStream;

        /// <summary>
        /// Stream given to the client through SetDownloadTarget when uploading; DoUpload accepts a
        /// null stream only when a local file is set.
        /// </summary>
        private ByteStream2 uploadStream;

        /// <summary>
        /// Created by the constructor and kept across Reset; PrepareProvider passes it to
        /// SetProxySettings right after ApplyFirewall.
        /// </summary>
        private ProxySettings proxy;

        /// <summary>
        /// Passed to the client's SetClientCertificate on each PrepareProvider.
        /// </summary>
        private CertificateManager2 progressHandler;

        /// <summary>
        /// Passed to the client's SetServerCertificate; what the client then reports back through
        /// GetServerCertificate is stored in activeSession.
        /// </summary>
        private CertificateManager2 statusHandler;

        /// <summary>
        /// Whatever the client's GetServerCertificate returned at the end of the last setup; null
        /// until the first PrepareProvider and not cleared by Initialize.
        /// </summary>
        private CertificateManager2 activeSession;

        /// <summary>
        /// Receives every relayed event; stays null when no IRangeWriter2 was supplied, and then
        /// the Notify* methods drop their calls.
        /// </summary>
        private IRangeWriter2 eventSink;

        /// <summary>
        /// A sink that is not an IRangeWriter2 is ignored and eventSink stays null. firewall and
        /// proxy are built here, before Reset, because Initialize does not create them.
        /// </summary>
        public TransferClient4(object sink, object owner) : base(owner)
        {
            if (sink is IRangeWriter2)
            {
                this.eventSink = (IRangeWriter2)sink;
            }
            this.firewall = new FirewallSettings();
            this.proxy = new ProxySettings();
            // Reset calls Initialize, so the remaining defaults come from that one place.
            this.Reset();
        }

        /// <summary>
        /// Returns every operation setting to its default and sets all provider client fields to
        /// null, so the next operation builds and configures fresh clients. firewall, proxy,
        /// eventSink, the two certificate handlers and activeSession are left as they are.
        /// </summary>
        private void Initialize()
        {
            this.allowTransferEventOnly = false;
            this.currentAction = 0;
            this.downloadStream = null;
            this.transferMode = 0;
            // The one flag that defaults to true, making mask matching case-insensitive from the
            // start.
            this.ignoreFileMaskCasing = true;
            this.newVersionOnOverwrite = false;
            this.overwrite = false;
            this.recursiveDirList = false;
            this.directoryParts.Clear();
            this.providerType = 0;
            this.startByte = 0;
            this.uploadStream = null;
            this.s3Client = null;
            this.blobManager = null;
            this.folderManager = null;
            this.entryManager = null;
            this.bucketManager = null;
            this.s3ConfigClient = null;
            this.treeSession = null;
            this.fileIndex = null;
            this.googleStorage = null;
            this.timestampClient = null;
            this.ibmStorage = null;
            this.linodeStorage = null;
            this.chunkedUpload = null;
            this.transferSession = null;
            // settings is reset in place, so an object handed in through SetConnectionSettings is
            // reset along with it.
            this.settings.Reset();
            this.remotePath.Clear();
            this.dateFormat.SetText("yyyy-MM-dd\'T\'HH:mm:ss");
            this.remoteItems.Clear();
            this.encryptionPassword.Clear();
            this.encryptionIv.Clear();
            this.encryptionKey.Clear();
            this.localFile.Clear();
            this.localHost.Clear();
            this.remoteFile.Clear();
            this.currentDirectory.Clear();
        }

        public string GetRemotePath()
        {
            return this.remotePath.GetText();
        }

        public void SetRemotePath(string value)
        {
            this.remotePath.SetText(value);
        }

        public int GetTransferMode()
        {
            return this.transferMode;
        }

        public void SetTransferMode(int value)
        {
            this.transferMode = value;
        }

        public string GetEncryptionIv()
        {
            return this.encryptionIv.GetText();
        }

        public void SetEncryptionIv(string value)
        {
            this.encryptionIv.SetText(value);
        }

        public string GetEncryptionKey()
        {
            return this.encryptionKey.GetText();
        }

        /// <summary>
        /// Stores the text in encryptionKey, the value GetEncryptionKey and the EncryptionKey
        /// property return.
        /// </summary>
        public void SetEncoding(string value)
        {
            this.encryptionKey.SetText(value);
        }

        public string GetEncryptionPassword()
        {
            return this.encryptionPassword.GetText();
        }

        public void SetEncryptionPassword(string value)
        {
            this.encryptionPassword.SetText(value);
        }

        /// <summary>
        /// True only while currentAction is 0, that is, between operations.
        /// </summary>
        public bool IsIdle()
        {
            return this.currentAction == 0;
        }

        /// <summary>
        /// Returns the same text as GetLocalFilePath.
        /// </summary>
        public string GetLocalFile()
        {
            return this.GetLocalFilePath();
        }

        /// <summary>
        /// Sets the local file text; SetDownloadStream and SetUploadStream call it with "" to empty
        /// the local file when a stream takes its place.
        /// </summary>
        public void ApplyConfig(string value)
        {
            this.localFile.SetText(value);
        }

        public string GetLocalFilePath()
        {
            return this.localFile.GetText();
        }

        /// <summary>
        /// Returns the live cell, not a copy; text changed through it is what the next operation
        /// uses.
        /// </summary>
        public StringCell GetLocalFileSpec()
        {
            return this.localFile;
        }

        /// <summary>
        /// Copies value into the existing cell; the field keeps pointing at the same object.
        /// </summary>
        public void SetLocalFileSpec(StringCell value)
        {
            this.localFile.CopyFrom(value);
        }

        public string GetLocalHost()
        {
            return this.localHost.GetText();
        }

        /// <summary>
        /// Stores the local host text, applied to the client by ApplyLocalHost during the next
        /// PrepareProvider.
        /// </summary>
        public void ParseIntLenient(string value)
        {
            this.localHost.SetText(value);
        }

        public bool GetOverwrite()
        {
            return this.overwrite;
        }

        public void SetOverwrite(bool value)
        {
            this.overwrite = value;
        }

        public string GetRemoteFile()
        {
            return this.remoteFile.GetText();
        }

        /// <summary>
        /// Stores the remote file name and turns every backslash into a slash, so docs\a.txt
        /// becomes docs/a.txt before BuildRemotePath joins it.
        /// </summary>
        public void ParseLong(string value)
        {
            this.remoteFile.SetText(value);
            this.remoteFile.Replace("\\", "/");
        }

        public string GetCurrentDirectory()
        {
            return this.currentDirectory.GetText();
        }

        /// <summary>
        /// Relative paths move currentDirectory the way a shell cd does: "." is skipped, ".." drops
        /// the last segment and other names are pushed. Trace: from "/a/b", "../c" splits into
        /// "..", "c"; the stack goes a,b to a to a,c and currentDirectory becomes "/a/c". An
        /// absolute path replaces the stack with its segments as written, so "." and ".." inside it
        /// are kept as names.
        /// </summary>
        public void ChangeDirectory(string path)
        {
            TextBuffer buffer = new TextBuffer();
            // Refuses with code 143 while an action is running, so the directory can't change
            // during an operation.
            this.CheckNotBusy();
            buffer.SetText(path);
            // Backslashes become slashes first, so a\b is handled as "a/b" and a lone backslash
            // counts as the root.
            buffer.Replace("\\", "/");
            // An empty path or "/" means the root: currentDirectory becomes empty and the stack is
            // cleared.
            if (buffer.Length() > 0 && !buffer.IsEqualTo("/"))
            {
                ValueStack parts = new ValueStack();
                // Read before splitting, because SplitInto drops empty pieces and the split alone
                // can't tell an absolute path from a relative one.
                bool absolute = buffer.StartsWith("/");
                this.SplitInto(buffer.GetText(), "/", parts);
                if (absolute)
                {
                    // The old stack is discarded entirely; "/x/y" gives x,y whatever the current
                    // directory was.
                    this.directoryParts.Clear();
                    int i = 0;
                    while (i < parts.Count())
                    {
                        this.directoryParts.PushString(parts.ItemAsText(i));
                        i++;
                    }
                }
                else
                {
                    int j = 0;
                    while (j < parts.Count())
                    {
                        // A "." segment adds nothing and is skipped.
                        if (this.CompareOrdinal(".", parts.ItemAsText(j)) != 0)
                        {
                            if (this.CompareOrdinal("..", parts.ItemAsText(j)) == 0)
                            {
                                // Going above the root is an error rather than a no-op. The stack
                                // is rebuilt from currentDirectory before the throw, so earlier
                                // segments of this path leave no trace.
                                if (this.directoryParts.Count() > 0)
                                {
                                    this.directoryParts.Discard(this.directoryParts.Count() - 1);
                                }
                                else
                                {
                                    this.SplitInto(this.currentDirectory.GetText(), "/", this.directoryParts);
                                    throw new PgpException(604, "Cannot change to parent directory. The current directory is the root.");
                                }
                            }
                            else
                            {
                                this.directoryParts.PushString(parts.ItemAsText(j));
                            }
                        }
                        j++;
                    }
                }
                // Each segment gets a leading "/", so a,c becomes "/a/c"; an empty stack gives "",
                // the root, as happens for "a/.." entered at the root.
                this.currentDirectory.Clear();
                int k = 0;
                while (k < this.directoryParts.Count())
                {
                    this.currentDirectory.Append("/");
                    this.currentDirectory.Append(this.directoryParts.ItemAsText(k));
                    k++;
                }
            }
            else
            {
                this.currentDirectory.SetText("");
                this.directoryParts.Clear();
            }
        }

        public int GetProviderType()
        {
            return this.providerType;
        }

        /// <summary>
        /// Sets providerType after validation: 0 to 4 and 6 to 14 are accepted, while negatives, 5
        /// and anything from 15 up throw code 202 and leave providerType unchanged. A client built
        /// for the previous provider stays in its field and is reused if that provider is chosen
        /// again.
        /// </summary>
        public void IntToString(int value)
        {
            if (value < 0 || value == 5 || value >= 15)
            {
                throw new PgpException(202, "Invalid service provider.");
            }
            this.providerType = value;
        }

        public long GetStartByte()
        {
            return this.startByte;
        }

        public void SetStartByte(long value)
        {
            this.startByte = value;
        }

        public ClientSettings2 GetConnectionSettings()
        {
            return this.settings;
        }

        /// <summary>
        /// Replaces the settings object; PrepareProvider and Initialize then work on the new one.
        /// </summary>
        public void SetConnectionSettings(ClientSettings2 value)
        {
            this.settings = value;
        }

        public ObjectList GetRemoteItems()
        {
            return this.remoteItems;
        }

        /// <summary>
        /// Returns the FirewallSettings object that ApplyFirewall pushes into clients.
        /// </summary>
        public FirewallSettings GetProxyInfo()
        {
            return this.firewall;
        }

        /// <summary>
        /// Replaces that object; the change reaches a client at the next PrepareProvider.
        /// </summary>
        public void SetProxyInfo(FirewallSettings value)
        {
            this.firewall = value;
        }

        /// <summary>
        /// Returns the ProxySettings object passed to each client's SetProxySettings.
        /// </summary>
        public ProxySettings GetTransferOptions()
        {
            return this.proxy;
        }

        public void SetTransferOptions(ProxySettings value)
        {
            this.proxy = value;
        }

        /// <summary>
        /// Only an IRangeWriter2 replaces the sink; null or any other object leaves the current
        /// sink in place, so this call can't detach a sink.
        /// </summary>
        public void SetEventSink(object sink)
        {
            if (sink is IRangeWriter2)
            {
                this.eventSink = (IRangeWriter2)sink;
            }
        }

        /// <summary>
        /// Handler passed to the client's SetClientCertificate on each PrepareProvider.
        /// </summary>
        public CertificateManager2 GetProgressHandler()
        {
            return this.progressHandler;
        }

        public void SetProgressHandler(CertificateManager2 value)
        {
            this.progressHandler = value;
        }

        /// <summary>
        /// Handler passed to the client's SetServerCertificate on each PrepareProvider.
        /// </summary>
        public CertificateManager2 GetStatusHandler()
        {
            return this.statusHandler;
        }

        public void SetStatusHandler(CertificateManager2 value)
        {
            this.statusHandler = value;
        }

        /// <summary>
        /// Value captured from the client's GetServerCertificate at the last PrepareProvider; null
        /// before any operation has run.
        /// </summary>
        public CertificateManager2 GetActiveSession()
        {
            return this.activeSession;
        }

        /// <summary>
        /// Public entry to Initialize, which lists what is kept.
        /// </summary>
        public void Reset()
        {
            this.Initialize();
        }

        /// <summary>
        /// Each property handled here follows one pattern: without a value it returns the current
        /// setting as text, with a value it stores it and returns "". Other names go to the active
        /// provider's client, which is created first if missing, so a provider property can be set
        /// before any operation runs.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            ConfigProperty setting = property;
            if (setting.IsNamed("AllowTransferEventOnly"))
            {
                if (setting.IsValueless())
                {
                    // Convert.ToString of a bool gives "True" or "False", the same strings
                    // NewVersionOnOverwrite writes out by hand.
                    return Convert.ToString(allowTransferEventOnly);
                }
                allowTransferEventOnly = setting.GetBooleanValue();
                return "";
            }
            // The stored text becomes ConvertDateFormat's output pattern; setting it empty turns
            // conversion off.
            if (setting.IsNamed("DateFormat"))
            {
                if (setting.IsValueless())
                {
                    return dateFormat.GetText();
                }
                // Stored as given, without checking that it is a usable pattern.
                dateFormat.SetText(setting.GetRawValue());
                return "";
            }
            // Goes through the same accessors as the public getter and setter, so both paths share
            // one value.
            if (setting.IsNamed("EncryptionIV"))
            {
                if (setting.IsValueless())
                {
                    return GetEncryptionIv();
                }
                SetEncryptionIv(setting.GetRawValue());
                return "";
            }
            // The setter used here is SetEncoding, which writes encryptionKey.
            if (setting.IsNamed("EncryptionKey"))
            {
                if (setting.IsValueless())
                {
                    return GetEncryptionKey();
                }
                SetEncoding(setting.GetRawValue());
                return "";
            }
            if (setting.IsNamed("IgnoreFileMaskCasing"))
            {
                if (setting.IsValueless())
                {
                    return Convert.ToString(ignoreFileMaskCasing);
                }
                ignoreFileMaskCasing = setting.GetBooleanValue();
                return "";
            }
            if (setting.IsNamed("NewVersionOnOverwrite"))
            {
                if (setting.IsValueless())
                {
                    return newVersionOnOverwrite ? "True" : "False";
                }
                newVersionOnOverwrite = setting.GetBooleanValue();
                return "";
            }
            // Read-only here: a valueless read needs ProviderGoogleDrive, else code 601, and
            // returns the description of the remoteItems entry at the property's index. A call
            // with a value returns nothing in this block and falls through to the provider switch
            // below.
            if (setting.IsNamed("NormalizedFileName"))
            {
                if (setting.IsValueless())
                {
                    if (providerType != ProviderGoogleDrive)
                    {
                        throw new PgpException(601, "NormalizedFileName can only be used with the GoogleDrive provider.");
                    }
                    // An index inside remoteItems picks that entry, so index 2 of 5 items returns
                    // item 2's description; a negative index, or one at or past the count such as
                    // 5 here, returns "".
                    int index = setting.GetIndex();
                    if (index >= 0 && index < remoteItems.GetCount())
                    {
                        return ((FieldDescriptor)remoteItems.GetItem(index)).GetDescription();
                    }
                    return "";
                }
            }
            if (setting.IsNamed("RecursiveDirList"))
            {
                if (setting.IsValueless())
                {
                    return Convert.ToString(recursiveDirList);
                }
                recursiveDirList = setting.GetBooleanValue();
                return "";
            }
            // Builds the client for providerType if needed, with the same wiring PrepareProvider
            // uses, and lets it handle the property; the client is kept and reused by the next
            // operation.
            switch (providerType)
            {
                case ProviderAmazonS3:
                    {
                        if (s3Client == null)
                        {
                            // The sink is built around this object before the client exists, the
                            // client takes the sink, and only then is the client handed back to
                            // the sink, so these three steps must stay in this order.
                            PlainListingSink sink = new PlainListingSink(this);
                            s3Client = new S3StorageClassConfig(sink, SyncLock);
                            sink.SetFilter(s3Client);
                        }
                        return s3Client.ApplyConfigProperty(setting);
                    }
                case ProviderAzureBlob:
                    {
                        if (blobManager == null)
                        {
                            RemoteScanSink sink = new RemoteScanSink(this);
                            blobManager = new RemoteFileManager(sink, SyncLock);
                            sink.SetSource(blobManager);
                        }
                        return blobManager.ApplyConfigProperty(setting);
                    }
                case ProviderAzureFile:
                    {
                        if (folderManager == null)
                        {
                            FolderFilterSink sink = new FolderFilterSink(this);
                            folderManager = new RemoteFolderManager(sink, SyncLock);
                            sink.SetFolderManager(folderManager);
                        }
                        return folderManager.ApplyConfigProperty(setting);
                    }
                case ProviderBackblazeB2:
                    {
                        if (bucketManager == null)
                        {
                            EntryFilterSink sink = new EntryFilterSink(this);
                            bucketManager = new RemoteBucketManager(sink, SyncLock);
                            sink.SetBucketManager(bucketManager);
                        }
                        return bucketManager.ApplyConfigProperty(setting);
                    }
                case ProviderBox:
                    {
                        if (entryManager == null)
                        {
                            EntrySizeSink sink = new EntrySizeSink(this);
                            entryManager = new RemoteEntryManager(sink, SyncLock);
                            sink.SetEntryManager(entryManager);
                        }
                        return entryManager.ApplyConfigProperty(setting);
                    }
                case ProviderDigitalOcean:
                    {
                        if (s3ConfigClient == null)
                        {
                            ArchiveListingSink sink = new ArchiveListingSink(this);
                            s3ConfigClient = new S3Config(sink, SyncLock);
                            sink.SetFilter(s3ConfigClient);
                        }
                        return s3ConfigClient.ApplyConfigProperty(setting);
                    }
                case ProviderDropbox:
                    {
                        if (treeSession == null)
                        {
                            TimedItemSink sink = new TimedItemSink(this);
                            treeSession = new RemoteTreeSession(sink, SyncLock, this);
                            sink.SetTimeSource(treeSession);
                        }
                        return treeSession.ApplyConfigProperty(setting);
                    }
                case ProviderGoogleDrive:
                    {
                        if (fileIndex == null)
                        {
                            NormalizedNameSink sink = new NormalizedNameSink(this);
                            fileIndex = new RemoteFileIndex(sink, SyncLock, this);
                            sink.SetNameSource(fileIndex);
                        }
                        return fileIndex.ApplyConfigProperty(setting);
                    }
                case ProviderFtp:
                    {
                        if (googleStorage == null)
                        {
                            CachedListingSink sink = new CachedListingSink(this);
                            googleStorage = new GoogleStorageClient(sink, SyncLock, this);
                            sink.SetFilter(googleStorage);
                        }
                        return googleStorage.ApplyConfigProperty(setting);
                    }
                case ProviderSftp:
                    {
                        if (timestampClient == null)
                        {
                            ValueSink sink = new ValueSink(this);
                            timestampClient = new UtcTimestampClient(sink, SyncLock, this);
                            sink.SetValueSource(timestampClient);
                        }
                        return timestampClient.ApplyConfigProperty(setting);
                    }
                case ProviderHttp:
                    {
                        if (ibmStorage == null)
                        {
                            LinkListingSink sink = new LinkListingSink(this);
                            ibmStorage = new IbmStorageClient(sink, SyncLock, this);
                            sink.SetFilter(ibmStorage);
                        }
                        return ibmStorage.ApplyConfigProperty(setting);
                    }
                case ProviderWebDav:
                    {
                        if (linodeStorage == null)
                        {
                            HiddenListingSink sink = new HiddenListingSink(this);
                            linodeStorage = new LinodeStorageClient(sink, SyncLock, this);
                            sink.SetFilter(linodeStorage);
                        }
                        return linodeStorage.ApplyConfigProperty(setting);
                    }
                case ProviderOneDrive:
                    {
                        if (chunkedUpload == null)
                        {
                            SymlinkSink sink = new SymlinkSink(this);
                            chunkedUpload = new ChunkedUploadClient(sink, SyncLock, this);
                            sink.SetSymlinkSource(chunkedUpload);
                        }
                        return chunkedUpload.ApplyConfigProperty(setting);
                    }
                case ProviderLocal:
                    {
                        if (transferSession == null)
                        {
                            BufferedListingSink sink = new BufferedListingSink(this);
                            transferSession = new TransferSession2(sink, SyncLock);
                            sink.SetFilter(transferSession);
                        }
                        return transferSession.ApplyConfigProperty(setting);
                    }
            }
            // Reached only by a providerType that none of the cases above names.
            return base.ApplyConfigProperty(setting);
        }

        /// <summary>
        /// Runs action 6, which PerformAction routes to DoDeleteFile with name.
        /// </summary>
        public void CreateDirectory(string name)
        {
            this.PerformAction(6, name);
        }

        /// <summary>
        /// Runs action 4, DoDownload, which uses remoteFile, currentDirectory and either localFile
        /// or the download stream.
        /// </summary>
        public void DownloadFile()
        {
            this.PerformAction(4, "");
        }

        /// <summary>
        /// Forwards to the current provider's client when one exists; with no client built yet
        /// nothing happens. currentAction is not touched here; PerformAction's finally clears it
        /// once the interrupted call returns or throws.
        /// </summary>
        public override void Interrupt()
        {
            switch (this.providerType)
            {
                case ProviderAmazonS3:
                    {
                        if (this.s3Client != null)
                        {
                            this.s3Client.Interrupt();
                        }
                        break;
                    }
                case ProviderAzureBlob:
                    {
                        if (this.blobManager != null)
                        {
                            this.blobManager.Interrupt();
                        }
                        break;
                    }
                case ProviderAzureFile:
                    {
                        if (this.folderManager != null)
                        {
                            this.folderManager.Interrupt();
                        }
                        break;
                    }
                case ProviderBackblazeB2:
                    {
                        if (this.bucketManager != null)
                        {
                            this.bucketManager.Interrupt();
                        }
                        break;
                    }
                case ProviderBox:
                    {
                        if (this.entryManager != null)
                        {
                            this.entryManager.Interrupt();
                        }
                        break;
                    }
                case ProviderDigitalOcean:
                    {
                        if (this.s3ConfigClient != null)
                        {
                            this.s3ConfigClient.Interrupt();
                        }
                        break;
                    }
                case ProviderDropbox:
                    {
                        if (this.treeSession != null)
                        {
                            this.treeSession.Interrupt();
                        }
                        break;
                    }
                case ProviderGoogleDrive:
                    {
                        if (this.fileIndex != null)
                        {
                            this.fileIndex.Interrupt();
                        }
                        break;
                    }
                case ProviderFtp:
                    {
                        if (this.googleStorage != null)
                        {
                            this.googleStorage.Interrupt();
                        }
                        break;
                    }
                case ProviderSftp:
                    {
                        if (this.timestampClient != null)
                        {
                            this.timestampClient.Interrupt();
                        }
                        break;
                    }
                case ProviderHttp:
                    {
                        if (this.ibmStorage != null)
                        {
                            this.ibmStorage.Interrupt();
                        }
                        break;
                    }
                case ProviderWebDav:
                    {
                        if (this.linodeStorage != null)
                        {
                            this.linodeStorage.Interrupt();
                        }
                        break;
                    }
                case ProviderOneDrive:
                    {
                        if (this.chunkedUpload != null)
                        {
                            this.chunkedUpload.Interrupt();
                        }
                        break;
                    }
                case ProviderLocal:
                    {
                        if (this.transferSession != null)
                        {
                            this.transferSession.Interrupt();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs action 7, which PerformAction routes to DoListDirectory for currentDirectory.
        /// </summary>
        public void RemoveAll()
        {
            this.PerformAction(7, "");
        }

        /// <summary>
        /// Runs action 1, which PerformAction routes to DoMakeDirectory with name.
        /// </summary>
        public void SetPermissions(string name)
        {
            this.PerformAction(1, name);
        }

        /// <summary>
        /// Runs action 2, which PerformAction routes to DoRemoveDirectory with name.
        /// </summary>
        public void ListDirectory(string name)
        {
            this.PerformAction(2, name);
        }

        /// <summary>
        /// Runs action 5, DoRename, which renames remoteFile to newName within its folder.
        /// </summary>
        public void RenameFile(string newName)
        {
            this.PerformAction(5, newName);
        }

        /// <summary>
        /// A non-null stream empties the local file, so DoDownload's local-file checks see no file;
        /// passing null leaves the local file text as it is.
        /// </summary>
        public void SetDownloadStream(ByteStream2 stream)
        {
            this.downloadStream = stream;
            if (stream != null)
            {
                this.ApplyConfig("");
            }
        }

        /// <summary>
        /// Same rule for uploads: a non-null stream empties the local file, null leaves it.
        /// </summary>
        public void SetUploadStream(ByteStream2 stream)
        {
            this.uploadStream = stream;
            if (stream != null)
            {
                this.ApplyConfig("");
            }
        }

        /// <summary>
        /// Runs action 3, DoUpload, which sends the local file or upload stream to remoteFile.
        /// </summary>
        public void UploadFile()
        {
            this.PerformAction(3, "");
        }

        /// <summary>
        /// Runs one operation at a time. CheckNotBusy comes first; currentAction is set before
        /// PrepareProvider so AddRemoteItem sees ActionListDirectory during a listing; then the Do*
        /// method runs, and the finally returns currentAction to 0 even when setup or the operation
        /// throws.
        /// </summary>
        private void PerformAction(int action, string argument)
        {
            // Outside the try, so a busy refusal leaves the running action's code in place.
            this.CheckNotBusy();
            this.currentAction = action;
            try
            {
                // Inside the try, so a code 601 for an unsupported provider still ends with
                // currentAction at 0.
                this.PrepareProvider();
                switch (this.currentAction)
                {
                    case 6:
                        {
                            this.DoDeleteFile(argument);
                            break;
                        }
                    case 4:
                        {
                            this.DoDownload();
                            break;
                        }
                    case TransferClient4.ActionListDirectory:
                        {
                            this.DoListDirectory();
                            break;
                        }
                    case 1:
                        {
                            this.DoMakeDirectory(argument);
                            break;
                        }
                    case 2:
                        {
                            this.DoRemoveDirectory(argument);
                            break;
                        }
                    case 5:
                        {
                            this.DoRename(argument);
                            break;
                        }
                    case 3:
                        {
                            this.DoUpload();
                            break;
                        }
                }
            }
            finally
            {
                this.currentAction = 0;
            }
        }

        /// <summary>
        /// Makes sure the current provider's client exists and copies the settings into it before
        /// each operation, so changes made since the last operation take effect. The branches
        /// follow roughly one order: firewall, proxy, server and client handlers, activeSession,
        /// credentials, encryption values, overwrite, local host and file, start byte, timeout.
        /// They differ mostly in which settings getters supply the credentials.
        /// </summary>
        private void PrepareProvider()
        {
            switch (this.providerType)
            {
                case ProviderAmazonS3:
                    {
                        if (this.s3Client == null)
                        {
                            PlainListingSink sink = new PlainListingSink(this);
                            s3Client = new S3StorageClassConfig(sink, SyncLock);
                            sink.SetFilter(s3Client);
                        }
                        // ApplyFirewall runs before SetProxySettings(proxy), so the proxy object
                        // is applied last.
                        this.ApplyFirewall(s3Client);
                        s3Client.SetProxySettings(this.proxy);
                        s3Client.SetServerCertificate(this.statusHandler);
                        s3Client.SetClientCertificate(this.progressHandler);
                        // Read right after the handlers are set, so activeSession reflects this
                        // client.
                        this.activeSession = this.s3Client.GetServerCertificate();
                        // GetUsername goes to ApplyConfig and GetDatabase to SetSecretAccessKey;
                        // ProviderDigitalOcean, ProviderHttp, ProviderWebDav and ProviderLocal use
                        // the same pair.
                        this.s3Client.ApplyConfig(this.settings.GetUsername());
                        this.s3Client.SetSecretAccessKey(this.settings.GetDatabase());
                        ((TransferBase)this.s3Client).SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.s3Client).SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.s3Client).SetEncryptionIV(this.encryptionIv.GetText());
                        this.s3Client.SetEncryptionKey(this.encryptionKey.GetText());
                        this.s3Client.SetOverwrite(this.overwrite);
                        this.ApplyLocalHost(this.s3Client);
                        // The cell itself is passed, so the client is given the object this class
                        // keeps.
                        this.s3Client.SetLocalFileTarget(this.localFile);
                        // startByte is copied for every operation; DoUpload later sets the
                        // client's value back to 0.
                        this.s3Client.SetStartByte(this.startByte);
                        // GetTimeoutSeconds is not declared in this class; its value is copied on
                        // every preparation.
                        this.s3Client.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderAzureBlob:
                    {
                        if (this.blobManager == null)
                        {
                            RemoteScanSink sink = new RemoteScanSink(this);
                            blobManager = new RemoteFileManager(sink, SyncLock);
                            sink.SetSource(blobManager);
                        }
                        this.ApplyFirewall(blobManager);
                        blobManager.SetProxySettings(this.proxy);
                        blobManager.SetServerCertificate(this.statusHandler);
                        blobManager.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.blobManager.GetServerCertificate();
                        // This branch takes GetUsername for SetAccessKey and GetPassword for
                        // SetEncoding.
                        this.blobManager.SetAccessKey(this.settings.GetUsername());
                        this.blobManager.SetEncoding(this.settings.GetPassword());
                        this.blobManager.SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.blobManager).SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.blobManager).SetEncryptionIV(this.encryptionIv.GetText());
                        this.blobManager.SetEncryptionKey(this.encryptionKey.GetText());
                        this.blobManager.SetOverwrite(this.overwrite);
                        this.ApplyLocalHost(blobManager);
                        this.blobManager.SetLocalFileTarget(this.localFile);
                        // The client's prefix is emptied on every preparation.
                        this.blobManager.SetPrefix("");
                        this.blobManager.SetStartByte(this.startByte);
                        this.blobManager.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderAzureFile:
                    {
                        if (this.folderManager == null)
                        {
                            FolderFilterSink sink = new FolderFilterSink(this);
                            folderManager = new RemoteFolderManager(sink, SyncLock);
                            sink.SetFolderManager(folderManager);
                        }
                        this.ApplyFirewall(folderManager);
                        folderManager.SetProxySettings(this.proxy);
                        folderManager.SetServerCertificate(this.statusHandler);
                        folderManager.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.folderManager.GetServerCertificate();
                        ((IFileShareOperations)this.folderManager).ApplyConfig(this.settings.GetUsername());
                        // GetUsername goes in through the IFileShareOperations view of
                        // ApplyConfig, and GetPassword through SetAccount.
                        this.folderManager.SetAccount(this.settings.GetPassword());
                        this.folderManager.SetEncryptionAlgorithm(this.transferMode);
                        this.folderManager.SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.folderManager).SetEncryptionIV(this.encryptionIv.GetText());
                        ((TransferBase)this.folderManager).SetEncryptionKey(this.encryptionKey.GetText());
                        this.folderManager.SetOverwrite(this.overwrite);
                        this.ApplyLocalHost(folderManager);
                        this.folderManager.SetLocalFileTarget(this.localFile);
                        ((TransferBase)this.folderManager).SetStartByte(this.startByte);
                        this.folderManager.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderBackblazeB2:
                    {
                        if (this.bucketManager == null)
                        {
                            EntryFilterSink sink = new EntryFilterSink(this);
                            bucketManager = new RemoteBucketManager(sink, SyncLock);
                            sink.SetBucketManager(bucketManager);
                        }
                        this.ApplyFirewall(bucketManager);
                        bucketManager.SetProxySettings(this.proxy);
                        bucketManager.SetServerCertificate(this.statusHandler);
                        bucketManager.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.bucketManager.GetServerCertificate();
                        // This provider reads GetRealm and GetSource instead of the username and
                        // database pair.
                        this.bucketManager.SetApplicationKeyId(this.settings.GetRealm());
                        this.bucketManager.SetApplicationKey(this.settings.GetSource());
                        this.bucketManager.SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.bucketManager).SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.bucketManager).SetEncryptionIV(this.encryptionIv.GetText());
                        ((TransferBase)this.bucketManager).SetEncryptionKey(this.encryptionKey.GetText());
                        ((TransferBase)this.bucketManager).SetOverwrite(this.overwrite);
                        this.bucketManager.SetLocalFileTarget(this.localFile);
                        this.ApplyLocalHost(bucketManager);
                        this.bucketManager.SetStartByte(this.startByte);
                        this.bucketManager.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderBox:
                    {
                        if (this.entryManager == null)
                        {
                            EntrySizeSink sink = new EntrySizeSink(this);
                            entryManager = new RemoteEntryManager(sink, SyncLock);
                            sink.SetEntryManager(entryManager);
                        }
                        this.ApplyFirewall(entryManager);
                        entryManager.SetProxySettings(this.proxy);
                        entryManager.SetServerCertificate(this.statusHandler);
                        entryManager.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.entryManager.GetServerCertificate();
                        // No credentials are read from settings here; remotePath is passed whole
                        // as the authorization header, as in the Dropbox, GoogleDrive and OneDrive
                        // branches.
                        this.entryManager.SetAuthorizationHeader(this.remotePath.GetText());
                        ((TransferBase)this.entryManager).SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.entryManager).SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.entryManager).SetEncryptionIV(this.encryptionIv.GetText());
                        this.entryManager.SetEncryptionKey(this.encryptionKey.GetText());
                        this.entryManager.SetOverwrite(this.overwrite);
                        this.entryManager.SetLocalFileTarget(this.localFile);
                        this.ApplyLocalHost(entryManager);
                        this.entryManager.SetStartByte(this.startByte);
                        this.entryManager.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderDigitalOcean:
                    {
                        if (this.s3ConfigClient == null)
                        {
                            ArchiveListingSink sink = new ArchiveListingSink(this);
                            s3ConfigClient = new S3Config(sink, SyncLock);
                            sink.SetFilter(s3ConfigClient);
                        }
                        this.ApplyFirewall(s3ConfigClient);
                        s3ConfigClient.SetProxySettings(this.proxy);
                        s3ConfigClient.SetServerCertificate(this.statusHandler);
                        s3ConfigClient.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.s3ConfigClient.GetServerCertificate();
                        this.s3ConfigClient.ApplyConfig(this.settings.GetUsername());
                        this.s3ConfigClient.SetSecretAccessKey(this.settings.GetDatabase());
                        ((TransferBase)this.s3ConfigClient).SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.s3ConfigClient).SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.s3ConfigClient).SetEncryptionIV(this.encryptionIv.GetText());
                        this.s3ConfigClient.SetEncryptionKey(this.encryptionKey.GetText());
                        this.s3ConfigClient.SetOverwrite(this.overwrite);
                        this.ApplyLocalHost(s3ConfigClient);
                        this.s3ConfigClient.SetLocalFileTarget(this.localFile);
                        this.s3ConfigClient.SetStartByte(this.startByte);
                        this.s3ConfigClient.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderDropbox:
                    {
                        if (this.treeSession == null)
                        {
                            TimedItemSink sink = new TimedItemSink(this);
                            treeSession = new RemoteTreeSession(sink, SyncLock, this);
                            sink.SetTimeSource(treeSession);
                        }
                        this.ApplyFirewall(treeSession);
                        treeSession.SetProxySettings(this.proxy);
                        treeSession.SetServerCertificate(this.statusHandler);
                        treeSession.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.treeSession.GetServerCertificate();
                        this.treeSession.SetAuthorizationHeader(this.remotePath.GetText());
                        this.treeSession.SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.treeSession).SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.treeSession).SetEncryptionIV(this.encryptionIv.GetText());
                        this.treeSession.SetEncryptionKey(this.encryptionKey.GetText());
                        this.treeSession.SetLocalFileTarget(this.localFile);
                        this.ApplyLocalHost(treeSession);
                        ((TransferBase)this.treeSession).SetOverwrite(this.overwrite);
                        ((TransferBase)this.treeSession).SetStartByte(this.startByte);
                        this.treeSession.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderGoogleDrive:
                    {
                        if (this.fileIndex == null)
                        {
                            NormalizedNameSink sink = new NormalizedNameSink(this);
                            fileIndex = new RemoteFileIndex(sink, SyncLock, this);
                            sink.SetNameSource(fileIndex);
                        }
                        this.ApplyFirewall(fileIndex);
                        fileIndex.SetProxySettings(this.proxy);
                        fileIndex.SetServerCertificate(this.statusHandler);
                        fileIndex.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.fileIndex.GetServerCertificate();
                        this.fileIndex.SetAuthorizationHeader(this.remotePath.GetText());
                        this.fileIndex.SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.fileIndex).SetEncoding(this.encryptionPassword.GetText());
                        this.fileIndex.SetEncryptionIV(this.encryptionIv.GetText());
                        this.fileIndex.SetEncryptionKey(this.encryptionKey.GetText());
                        this.fileIndex.SetLocalFileTarget(this.localFile);
                        this.ApplyLocalHost(fileIndex);
                        this.fileIndex.SetOverwrite(this.overwrite);
                        ((TransferBase)this.fileIndex).SetStartByte(this.startByte);
                        this.fileIndex.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderFtp:
                    {
                        if (this.googleStorage == null)
                        {
                            CachedListingSink sink = new CachedListingSink(this);
                            googleStorage = new GoogleStorageClient(sink, SyncLock, this);
                            sink.SetFilter(googleStorage);
                        }
                        this.ApplyFirewall(googleStorage);
                        googleStorage.SetProxySettings(this.proxy);
                        googleStorage.SetServerCertificate(this.statusHandler);
                        googleStorage.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.googleStorage.GetServerCertificate();
                        ((S3ClientBase<ConfigEntry, ConfigRecord, MessageEnvelope>)this.googleStorage).ApplyConfig(this.settings.GetUsername());
                        // Besides the username and database pair, this branch passes remotePath as
                        // the record file and, further down, GetToken as the project id.
                        this.googleStorage.SetRecordFile(this.remotePath.GetText());
                        this.googleStorage.SetSecretAccessKey(this.settings.GetDatabase());
                        ((TransferBase)this.googleStorage).SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.googleStorage).SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.googleStorage).SetEncryptionIV(this.encryptionIv.GetText());
                        ((TransferBase)this.googleStorage).SetEncryptionKey(this.encryptionKey.GetText());
                        this.googleStorage.SetOverwrite(this.overwrite);
                        this.ApplyLocalHost(googleStorage);
                        this.googleStorage.SetLocalFileTarget(this.localFile);
                        this.googleStorage.SetProjectId(this.settings.GetToken());
                        this.googleStorage.SetStartByte(this.startByte);
                        this.googleStorage.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderSftp:
                    {
                        if (this.timestampClient == null)
                        {
                            ValueSink sink = new ValueSink(this);
                            timestampClient = new UtcTimestampClient(sink, SyncLock, this);
                            sink.SetValueSource(timestampClient);
                        }
                        this.ApplyFirewall(timestampClient);
                        timestampClient.SetProxySettings(this.proxy);
                        timestampClient.SetServerCertificate(this.statusHandler);
                        timestampClient.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.timestampClient.GetServerCertificate();
                        // This branch reads the most from settings: the auth mechanism here, then
                        // domain, service name and locale below, while remotePath goes to
                        // SetRangeSpec.
                        this.timestampClient.SetEncryptionAlgorithm(this.settings.GetAuthMechanism());
                        this.timestampClient.SetRangeSpec(this.remotePath.GetText());
                        ((TransferBase)this.timestampClient).SetEncryptionAlgorithm(this.transferMode);
                        this.timestampClient.SetEncoding(this.encryptionPassword.GetText());
                        this.timestampClient.SetEncryptionIV(this.encryptionIv.GetText());
                        ((TransferBase)this.timestampClient).SetEncryptionKey(this.encryptionKey.GetText());
                        this.timestampClient.SetOverwrite(this.overwrite);
                        this.ApplyLocalHost(timestampClient);
                        this.timestampClient.SetLocalFileTarget(this.localFile);
                        // HasKey, Head and ParseIntLenient below carry GetDomain, GetServiceName
                        // and GetLocale into the client.
                        this.timestampClient.HasKey(this.settings.GetDomain());
                        this.timestampClient.SetStartByte(this.startByte);
                        this.timestampClient.Head(this.settings.GetServiceName());
                        this.timestampClient.ParseIntLenient(this.settings.GetLocale());
                        this.timestampClient.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderHttp:
                    {
                        if (this.ibmStorage == null)
                        {
                            LinkListingSink sink = new LinkListingSink(this);
                            ibmStorage = new IbmStorageClient(sink, SyncLock, this);
                            sink.SetFilter(ibmStorage);
                        }
                        this.ApplyFirewall(ibmStorage);
                        ibmStorage.SetProxySettings(this.proxy);
                        ibmStorage.SetServerCertificate(this.statusHandler);
                        ibmStorage.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.ibmStorage.GetServerCertificate();
                        this.ibmStorage.ApplyConfig(this.settings.GetUsername());
                        this.ibmStorage.SetSecretAccessKey(this.settings.GetDatabase());
                        ((TransferBase)this.ibmStorage).SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.ibmStorage).SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.ibmStorage).SetEncryptionIV(this.encryptionIv.GetText());
                        this.ibmStorage.SetEncryptionKey(this.encryptionKey.GetText());
                        this.ibmStorage.SetOverwrite(this.overwrite);
                        this.ApplyLocalHost(ibmStorage);
                        this.ibmStorage.SetLocalFileTarget(this.localFile);
                        this.ibmStorage.SetStartByte(this.startByte);
                        this.ibmStorage.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderWebDav:
                    {
                        if (this.linodeStorage == null)
                        {
                            HiddenListingSink sink = new HiddenListingSink(this);
                            linodeStorage = new LinodeStorageClient(sink, SyncLock, this);
                            sink.SetFilter(linodeStorage);
                        }
                        this.ApplyFirewall(linodeStorage);
                        linodeStorage.SetProxySettings(this.proxy);
                        linodeStorage.SetServerCertificate(this.statusHandler);
                        linodeStorage.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.linodeStorage.GetServerCertificate();
                        this.linodeStorage.ApplyConfig(this.settings.GetUsername());
                        this.linodeStorage.SetSecretAccessKey(this.settings.GetDatabase());
                        ((TransferBase)this.linodeStorage).SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.linodeStorage).SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.linodeStorage).SetEncryptionIV(this.encryptionIv.GetText());
                        ((TransferBase)this.linodeStorage).SetEncryptionKey(this.encryptionKey.GetText());
                        this.linodeStorage.SetOverwrite(this.overwrite);
                        this.ApplyLocalHost(linodeStorage);
                        this.linodeStorage.SetLocalFileTarget(this.localFile);
                        this.linodeStorage.SetStartByte(this.startByte);
                        this.linodeStorage.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderOneDrive:
                    {
                        if (this.chunkedUpload == null)
                        {
                            SymlinkSink sink = new SymlinkSink(this);
                            chunkedUpload = new ChunkedUploadClient(sink, SyncLock, this);
                            sink.SetSymlinkSource(chunkedUpload);
                        }
                        this.ApplyFirewall(chunkedUpload);
                        chunkedUpload.SetProxySettings(this.proxy);
                        chunkedUpload.SetServerCertificate(this.statusHandler);
                        chunkedUpload.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.chunkedUpload.GetServerCertificate();
                        this.chunkedUpload.SetAuthorizationHeader(this.remotePath.GetText());
                        this.chunkedUpload.SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.chunkedUpload).SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.chunkedUpload).SetEncryptionIV(this.encryptionIv.GetText());
                        ((TransferBase)this.chunkedUpload).SetEncryptionKey(this.encryptionKey.GetText());
                        this.chunkedUpload.SetLocalFileTarget(this.localFile);
                        this.ApplyLocalHost(chunkedUpload);
                        this.chunkedUpload.SetOverwrite(this.overwrite);
                        this.chunkedUpload.SetStartByte(this.startByte);
                        this.chunkedUpload.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                case ProviderLocal:
                    {
                        if (this.transferSession == null)
                        {
                            BufferedListingSink sink = new BufferedListingSink(this);
                            transferSession = new TransferSession2(sink, SyncLock);
                            sink.SetFilter(transferSession);
                        }
                        this.ApplyFirewall(transferSession);
                        transferSession.SetProxySettings(this.proxy);
                        transferSession.SetServerCertificate(this.statusHandler);
                        transferSession.SetClientCertificate(this.progressHandler);
                        this.activeSession = this.transferSession.GetServerCertificate();
                        this.transferSession.ApplyConfig(this.settings.GetUsername());
                        this.transferSession.SetSecretAccessKey(this.settings.GetDatabase());
                        ((TransferBase)this.transferSession).SetEncryptionAlgorithm(this.transferMode);
                        ((TransferBase)this.transferSession).SetEncoding(this.encryptionPassword.GetText());
                        ((TransferBase)this.transferSession).SetEncryptionIV(this.encryptionIv.GetText());
                        this.transferSession.SetEncryptionKey(this.encryptionKey.GetText());
                        this.transferSession.SetOverwrite(this.overwrite);
                        this.ApplyLocalHost(transferSession);
                        this.transferSession.SetLocalFileTarget(this.localFile);
                        this.transferSession.SetStartByte(this.startByte);
                        this.transferSession.SetTimeoutSeconds(this.GetTimeoutSeconds());
                        break;
                    }
                // A providerType with no case throws code 601 before any Do* method runs.
                default:
                    {
                        throw new PgpException(601, "The specified ServiceProvider is not supported.");
                    }
            }
        }

        /// <summary>
        /// Pushes firewall into the client only when the settings differ. The client's session tag
        /// is first set to the firewall's, so Equals compares the remaining fields. If the client
        /// refuses with code 211, an Info notice with code 1 is raised, the client disconnects and
        /// the settings are applied again.
        /// </summary>
        private void ApplyFirewall(HttpRequestClient client)
        {
            client.GetProxySettings().SetSessionTag(this.firewall.GetSessionTag());
            // Equal settings return here and the current connection is left alone.
            if (client.GetProxySettings().Equals(this.firewall))
            {
                return;
            }
            try
            {
                client.SetProxySettings(this.firewall);
            }
            catch (PgpException ex)
            {
                // A PgpException with any other code is caught and not rethrown; the retry after
                // Disconnect sits outside the try, so its failure reaches the caller.
                if (ex.GetCode() == 211)
                {
                    this.NotifyError(1, "Firewall changed, disconnect the current connection", "Info");
                    client.Disconnect();
                    client.SetProxySettings(this.firewall);
                }
            }
        }

        /// <summary>
        /// Same pattern for the local host: compare the client's localHost field with localHost,
        /// return when equal, else set it and, on code 211, notify, disconnect and set it again.
        /// </summary>
        private void ApplyLocalHost(HttpRequestClient client)
        {
            if (client.localHost.Equals(this.localHost.GetText()))
            {
                return;
            }
            try
            {
                client.SetLocalHost(this.localHost.GetText());
            }
            catch (PgpException ex)
            {
                if (ex.GetCode() == 211)
                {
                    this.NotifyError(1, "LocalHost changed, disconnect the current connection", "Info");
                    client.Disconnect();
                    client.SetLocalHost(this.localHost.GetText());
                }
            }
        }

        /// <summary>
        /// Joins name with currentDirectory through BuildRemotePath and hands the full path to the
        /// provider. The bucket-style providers (AmazonS3, DigitalOcean, Local) split it into
        /// bucket and key, require a non-empty bucket (code 604), select the bucket with
        /// SetEncryptionIV and call DeleteObject with the key; the others pass the full path to a
        /// single call.
        /// </summary>
        private void DoDeleteFile(string name)
        {
            TextBuffer fullPath = new TextBuffer();
            this.BuildRemotePath(name, this.currentDirectory.GetText(), fullPath);
            switch (this.providerType)
            {
                case ProviderAmazonS3:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        // The bucket/key splits pass true; the parent/child splits in
                        // DoMakeDirectory and DoUpload pass false.
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.RequireRemotePath(bucket);
                        // On these clients SetEncryptionIV receives the bucket name before each
                        // object call.
                        this.s3Client.SetEncryptionIV(bucket.GetText());
                        this.s3Client.DeleteObject(key.GetText());
                        break;
                    }
                case ProviderAzureBlob:
                    {
                        this.blobManager.SetRecordFile(fullPath.GetText());
                        break;
                    }
                case ProviderAzureFile:
                    {
                        this.folderManager.SetAuthorizationString(fullPath.GetText());
                        break;
                    }
                case ProviderBackblazeB2:
                    {
                        this.bucketManager.ParseIntLenient(fullPath.GetText());
                        break;
                    }
                case ProviderBox:
                    {
                        this.entryManager.SetEncoding(fullPath.GetText());
                        break;
                    }
                case ProviderDigitalOcean:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.RequireRemotePath(bucket);
                        this.s3ConfigClient.SetEncryptionIV(bucket.GetText());
                        this.s3ConfigClient.DeleteObject(key.GetText());
                        break;
                    }
                case ProviderDropbox:
                    {
                        this.treeSession.Refresh(fullPath.GetText());
                        break;
                    }
                case ProviderGoogleDrive:
                    {
                        this.fileIndex.SyncPath(fullPath.GetText());
                        break;
                    }
                case ProviderFtp:
                    {
                        this.googleStorage.SetEncryptionKey(fullPath.GetText());
                        break;
                    }
                case ProviderSftp:
                    {
                        this.timestampClient.SetThreadCulture(fullPath.GetText());
                        break;
                    }
                case ProviderHttp:
                    {
                        this.ibmStorage.RemoveFile(fullPath.GetText());
                        break;
                    }
                case ProviderWebDav:
                    {
                        this.linodeStorage.SetRecordFile(fullPath.GetText());
                        break;
                    }
                case ProviderOneDrive:
                    {
                        this.chunkedUpload.SetEncoding(fullPath.GetText());
                        break;
                    }
                case ProviderLocal:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.RequireRemotePath(bucket);
                        this.transferSession.SetEncryptionIV(bucket.GetText());
                        this.transferSession.DeleteObject(key.GetText());
                        break;
                    }
            }
        }

        /// <summary>
        /// The checks run before any network work. A remote name is always required. A local target
        /// is needed unless AllowTransferEventOnly is set or a download stream is given. An
        /// existing file is refused unless Overwrite is set or the download resumes (StartByte &gt;
        /// 0). A resume with no encryption settings needs a set local file to exist already.
        /// </summary>
        private void DoDownload()
        {
            TextBuffer fullPath = new TextBuffer();
            if (this.remoteFile.Length() == 0)
            {
                throw new PgpException(604, "Please specify a remote file for download.");
            }
            if (!this.allowTransferEventOnly && this.localFile.Length() == 0 && this.downloadStream == null)
            {
                throw new PgpException(611, "Please specify a local file for download");
            }
            // Only a fresh download (startByte 0) is tested here: an existing "out.bin" with
            // overwrite false throws 608, while with startByte 100 the same file passes this
            // check.
            if (this.startByte == 0 && this.localFile.Length() > 0 && this.LocalFileExists(this.localFile) && !this.overwrite)
            {
                throw new PgpException(608, "LocalFile already exists and Overwrite is False.");
            }
            // Trace: startByte 100, all three encryption strings empty and localFile "out.bin"
            // missing throws 611; with any one encryption string set, this check no longer
            // applies.
            if (this.startByte > 0 && this.encryptionPassword.Length() == 0 && this.encryptionKey.Length() == 0 && this.encryptionIv.Length() == 0 && this.localFile.Length() > 0 && !this.LocalFileExists(this.localFile))
            {
                throw new PgpException(611, "Local file does not exist and StartByte > 0.");
            }
            // The remote path is built only after every local check has passed.
            this.BuildRemotePath(this.remoteFile.GetText(), this.currentDirectory.GetText(), fullPath);
            switch (this.providerType)
            {
                case ProviderAmazonS3:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        // The download stream is set on the client before the call, even when
                        // null, so the client is given the current value.
                        this.s3Client.SetUploadSource2(this.downloadStream);
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.RequireRemotePath(bucket);
                        this.s3Client.SetEncryptionIV(bucket.GetText());
                        // The bucket goes in through SetEncryptionIV, and the key names the object
                        // to fetch.
                        this.s3Client.DownloadObject(key.GetText());
                        break;
                    }
                case ProviderAzureBlob:
                    {
                        this.blobManager.SetUploadSource2(this.downloadStream);
                        this.blobManager.DeleteFile(fullPath.GetText());
                        break;
                    }
                case ProviderAzureFile:
                    {
                        this.folderManager.SetUploadSource2(this.downloadStream);
                        this.folderManager.SetThreadCulture(fullPath.GetText());
                        break;
                    }
                case ProviderBackblazeB2:
                    {
                        this.bucketManager.SetUploadSource2(this.downloadStream);
                        this.bucketManager.GetLength(fullPath.GetText());
                        break;
                    }
                case ProviderBox:
                    {
                        this.entryManager.SetUploadSource2(this.downloadStream);
                        this.entryManager.PurgeEntry(fullPath.GetText());
                        break;
                    }
                case ProviderDigitalOcean:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        this.s3ConfigClient.SetUploadSource2(this.downloadStream);
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.RequireRemotePath(bucket);
                        this.s3ConfigClient.SetEncryptionIV(bucket.GetText());
                        this.s3ConfigClient.DownloadObject(key.GetText());
                        break;
                    }
                case ProviderDropbox:
                    {
                        this.treeSession.SetUploadSource2(this.downloadStream);
                        this.treeSession.ReplaceWith(fullPath.GetText());
                        break;
                    }
                case ProviderGoogleDrive:
                    {
                        this.fileIndex.SetUploadSource2(this.downloadStream);
                        this.fileIndex.Fetch(fullPath.GetText());
                        break;
                    }
                case ProviderFtp:
                    {
                        this.googleStorage.SetUploadSource2(this.downloadStream);
                        this.googleStorage.SetEncoding(fullPath.GetText());
                        break;
                    }
                case ProviderSftp:
                    {
                        this.timestampClient.SetUploadSource2(this.downloadStream);
                        this.timestampClient.SetRecordFile(fullPath.GetText());
                        break;
                    }
                case ProviderHttp:
                    {
                        this.ibmStorage.SetUploadSource2(this.downloadStream);
                        this.ibmStorage.SetThreadCulture(fullPath.GetText());
                        break;
                    }
                case ProviderWebDav:
                    {
                        this.linodeStorage.SetUploadSource2(this.downloadStream);
                        this.linodeStorage.RemoveTree(fullPath.GetText());
                        break;
                    }
                case ProviderOneDrive:
                    {
                        ((TransferBase)this.chunkedUpload).SetUploadSource2(this.downloadStream);
                        this.chunkedUpload.BeginUpload(fullPath.GetText());
                        break;
                    }
                case ProviderLocal:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        this.transferSession.SetUploadSource2(this.downloadStream);
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.RequireRemotePath(bucket);
                        this.transferSession.SetEncryptionIV(bucket.GetText());
                        this.transferSession.DownloadObject(key.GetText());
                        break;
                    }
            }
        }

        /// <summary>
        /// Lists currentDirectory only; remoteFile is not added to the path but acts as a filter in
        /// AddRemoteItem.
        /// </summary>
        private void DoListDirectory()
        {
            TextBuffer path = new TextBuffer();
            // Cleared before any provider call, so a failed listing leaves it empty instead of
            // holding the previous result.
            this.remoteItems.Clear();
            path.Append(this.currentDirectory.GetText());
            switch (this.providerType)
            {
                case ProviderAmazonS3:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer prefix = new TextBuffer();
                        TransferBase.SplitPath(path.GetText(), bucket, prefix, true);
                        // A path with no bucket part lists buckets instead of objects.
                        if (bucket.Length() == 0)
                        {
                            this.s3Client.ValidateAndListBuckets();
                            break;
                        }
                        this.s3Client.SetEncryptionIV(bucket.GetText());
                        // A non-recursive listing sends "/" through SetEncoding; the finally below
                        // sets it back to "".
                        if (!this.recursiveDirList)
                        {
                            this.s3Client.SetEncoding("/");
                        }
                        // A non-empty prefix gets a trailing slash, so "photos" is sent as
                        // "photos/" along with the prefix-list flag.
                        if (prefix.Length() > 0)
                        {
                            if (!prefix.EndsWith("/"))
                            {
                                prefix.Append("/");
                            }
                            this.s3Client.SetEncodingType(prefix.GetText());
                            this.s3Client.SetStorePrefixList(true);
                        }
                        // ListObjects repeats while GetListMarker returns a non-empty value, so a
                        // listing spread over several pages is read to the end.
                        try
                        {
                            do
                            {
                                this.s3Client.ListObjects();
                            }
                            while (this.GetLength(this.s3Client.GetListMarker()) > 0);
                        }
                        finally
                        {
                            // Clears the prefix, the prefix-list flag and the "/" so the next
                            // operation on this client starts without them, even after a failed
                            // page.
                            this.s3Client.SetEncodingType("");
                            this.s3Client.SetStorePrefixList(false);
                            this.s3Client.SetEncoding("");
                        }
                        break;
                    }
                // The other providers take the path as is, and several also take recursiveDirList
                // as an argument.
                case ProviderAzureBlob:
                    {
                        this.blobManager.ListTree(path.GetText(), this.recursiveDirList);
                        break;
                    }
                case ProviderAzureFile:
                    {
                        this.folderManager.ApplyConfig(path.GetText());
                        break;
                    }
                case ProviderBackblazeB2:
                    {
                        this.bucketManager.RemoveTree(path.GetText(), this.recursiveDirList);
                        break;
                    }
                case ProviderBox:
                    {
                        this.entryManager.SetThreadCulture(path.GetText());
                        break;
                    }
                case ProviderDigitalOcean:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer prefix = new TextBuffer();
                        TransferBase.SplitPath(path.GetText(), bucket, prefix, true);
                        if (bucket.Length() == 0)
                        {
                            this.s3ConfigClient.ValidateAndListBuckets();
                            break;
                        }
                        this.s3ConfigClient.SetEncryptionIV(bucket.GetText());
                        if (!this.recursiveDirList)
                        {
                            this.s3ConfigClient.SetEncoding("/");
                        }
                        if (prefix.Length() > 0)
                        {
                            if (!prefix.EndsWith("/"))
                            {
                                prefix.Append("/");
                            }
                            this.s3ConfigClient.SetEncodingType(prefix.GetText());
                            this.s3ConfigClient.SetStorePrefixList(true);
                        }
                        try
                        {
                            do
                            {
                                this.s3ConfigClient.ListObjects();
                            }
                            while (this.GetLength(this.s3ConfigClient.GetListMarker()) > 0);
                        }
                        finally
                        {
                            this.s3ConfigClient.SetEncodingType("");
                            this.s3ConfigClient.SetStorePrefixList(false);
                            this.s3ConfigClient.SetEncoding("");
                        }
                        break;
                    }
                case ProviderDropbox:
                    {
                        this.treeSession.DrainPending(path.GetText());
                        break;
                    }
                case ProviderGoogleDrive:
                    {
                        this.fileIndex.SyncBatch(path.GetText());
                        break;
                    }
                case ProviderFtp:
                    {
                        this.googleStorage.RemoveDirectory(path.GetText(), this.recursiveDirList);
                        break;
                    }
                case ProviderSftp:
                    {
                        this.timestampClient.ParseInt(path.GetText());
                        break;
                    }
                case ProviderHttp:
                    {
                        this.ibmStorage.RemoveDirectory(path.GetText(), this.recursiveDirList);
                        break;
                    }
                case ProviderWebDav:
                    {
                        this.linodeStorage.RemoveDirectory(path.GetText(), this.recursiveDirList);
                        break;
                    }
                case ProviderOneDrive:
                    {
                        this.chunkedUpload.SetThreadCulture(path.GetText());
                        break;
                    }
                // Same paged listing as the ProviderAmazonS3 branch, on transferSession.
                case ProviderLocal:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer prefix = new TextBuffer();
                        TransferBase.SplitPath(path.GetText(), bucket, prefix, true);
                        if (bucket.Length() == 0)
                        {
                            this.transferSession.ValidateAndListBuckets();
                            break;
                        }
                        this.transferSession.SetEncryptionIV(bucket.GetText());
                        if (!this.recursiveDirList)
                        {
                            this.transferSession.SetEncoding("/");
                        }
                        if (prefix.Length() > 0)
                        {
                            if (!prefix.EndsWith("/"))
                            {
                                prefix.Append("/");
                            }
                            this.transferSession.SetEncodingType(prefix.GetText());
                            this.transferSession.SetStorePrefixList(true);
                        }
                        try
                        {
                            do
                            {
                                this.transferSession.ListObjects();
                            }
                            while (this.GetLength(this.transferSession.GetListMarker()) > 0);
                        }
                        finally
                        {
                            this.transferSession.SetEncodingType("");
                            this.transferSession.SetStorePrefixList(false);
                            this.transferSession.SetEncoding("");
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Creates a folder at name joined with currentDirectory. Bucket-style providers create the
        /// bucket when the key is empty and otherwise put a key ending in "/", so key "a/b" is
        /// written as "a/b/". Box, GoogleDrive and OneDrive receive the path split into parent and
        /// child.
        /// </summary>
        private void DoMakeDirectory(string name)
        {
            TextBuffer fullPath = new TextBuffer();
            this.BuildRemotePath(name, this.currentDirectory.GetText(), fullPath);
            switch (this.providerType)
            {
                case ProviderAmazonS3:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.s3Client.SetEncryptionIV(bucket.GetText());
                        // An empty key leaves only the bucket, so the bucket itself is created.
                        if (key.Length() == 0)
                        {
                            this.s3Client.CreateBucket();
                        }
                        else
                        {
                            if (!key.EndsWith("/"))
                            {
                                key.Append("/");
                            }
                            this.s3Client.PutObject(key.GetText());
                        }
                        break;
                    }
                case ProviderAzureBlob:
                    {
                        this.blobManager.ParseIntLenient(fullPath.GetText());
                        break;
                    }
                case ProviderAzureFile:
                    {
                        this.folderManager.SetRangeSpec(fullPath.GetText());
                        break;
                    }
                case ProviderBackblazeB2:
                    {
                        this.bucketManager.SetEncoding(fullPath.GetText());
                        break;
                    }
                case ProviderBox:
                    {
                        TextBuffer parent = new TextBuffer();
                        TextBuffer child = new TextBuffer();
                        // Split with false into parent and child, which are passed as the two
                        // arguments.
                        TransferBase.SplitPath(fullPath.GetText(), parent, child, false);
                        this.entryManager.CopyEntryTo(parent.GetText(), child.GetText());
                        break;
                    }
                case ProviderDigitalOcean:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.s3ConfigClient.SetEncryptionIV(bucket.GetText());
                        if (key.Length() == 0)
                        {
                            this.s3ConfigClient.CreateBucket();
                        }
                        else
                        {
                            if (!key.EndsWith("/"))
                            {
                                key.Append("/");
                            }
                            this.s3ConfigClient.PutObject(key.GetText());
                        }
                        break;
                    }
                case ProviderDropbox:
                    {
                        this.treeSession.Dispatch(fullPath.GetText());
                        break;
                    }
                case ProviderGoogleDrive:
                    {
                        TextBuffer parent = new TextBuffer();
                        TextBuffer child = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), parent, child, false);
                        this.fileIndex.Relocate(parent.GetText(), child.GetText());
                        break;
                    }
                case ProviderFtp:
                    {
                        this.googleStorage.CreateDirectory(fullPath.GetText());
                        break;
                    }
                case ProviderSftp:
                    {
                        this.timestampClient.HandleStatus(fullPath.GetText());
                        break;
                    }
                case ProviderHttp:
                    {
                        this.ibmStorage.ParseIntLenient(fullPath.GetText());
                        break;
                    }
                case ProviderWebDav:
                    {
                        this.linodeStorage.ParseInt(fullPath.GetText());
                        break;
                    }
                case ProviderOneDrive:
                    {
                        TextBuffer parent = new TextBuffer();
                        TextBuffer child = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), parent, child, false);
                        this.chunkedUpload.UploadWith(parent.GetText(), child.GetText());
                        break;
                    }
                case ProviderLocal:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.transferSession.SetEncryptionIV(bucket.GetText());
                        if (key.Length() == 0)
                        {
                            this.transferSession.CreateBucket();
                        }
                        else
                        {
                            if (!key.EndsWith("/"))
                            {
                                key.Append("/");
                            }
                            this.transferSession.PutObject(key.GetText());
                        }
                        break;
                    }
            }
            // Reached only when the provider call returns; remoteFile then holds the full path,
            // such as "/docs/new" for name "new" under "/docs", and BuildRemotePath uses that
            // absolute path as is in a following upload or download.
            this.remoteFile.SetText(fullPath.GetText());
        }

        /// <summary>
        /// Removes the folder at name joined with currentDirectory. For AmazonS3 and DigitalOcean
        /// an empty key means the whole bucket: every object is deleted page by page, then the
        /// bucket; ProviderLocal calls DeleteBucket directly. A non-empty key gets a trailing "/"
        /// and that single object is deleted.
        /// </summary>
        private void DoRemoveDirectory(string name)
        {
            TextBuffer fullPath = new TextBuffer();
            this.BuildRemotePath(name, this.currentDirectory.GetText(), fullPath);
            switch (this.providerType)
            {
                case ProviderAmazonS3:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.s3Client.SetEncryptionIV(bucket.GetText());
                        // A bucket is removed by deleting the objects of every listing page and
                        // then the bucket itself.
                        if (key.Length() == 0)
                        {
                            try
                            {
                                do
                                {
                                    // Each pass lists from the start, so every page is deleted once.
                                    this.s3Client.PassThrough("");
                                    this.s3Client.ListObjects();
                                    int i = 0;
                                    while (i < this.s3Client.GetObjectEntries().GetCount())
                                    {
                                        // Each listed entry's second label is used as the object
                                        // key to delete.
                                        this.s3Client.DeleteObject(((TransferOptions)this.s3Client.GetObjectEntries().GetItem(i)).GetSecondLabel());
                                        i++;
                                    }
                                }
                                while (this.s3Client.GetListMarker().Length > 0);
                            }
                            finally
                            {
                                // Runs whether or not a delete failed, clearing what PassThrough
                                // was given during the loop.
                                this.s3Client.PassThrough("");
                            }
                            // Reached only when every page was deleted without an exception.
                            this.s3Client.DeleteBucket();
                        }
                        else
                        {
                            // Only the folder marker key, such as "a/b/", is removed here; this
                            // code deletes nothing else under it.
                            if (!key.EndsWith("/"))
                            {
                                key.Append("/");
                            }
                            this.s3Client.DeleteObject(key.GetText());
                        }
                        break;
                    }
                case ProviderAzureBlob:
                    {
                        this.blobManager.SetEncryptionIV(fullPath.GetText());
                        break;
                    }
                case ProviderAzureFile:
                    {
                        this.folderManager.SetEncryptionIV(fullPath.GetText());
                        break;
                    }
                case ProviderBackblazeB2:
                    {
                        this.bucketManager.SetRawHeaders(fullPath.GetText());
                        break;
                    }
                case ProviderBox:
                    {
                        this.entryManager.ParseIntLenient(fullPath.GetText());
                        break;
                    }
                case ProviderDigitalOcean:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.s3ConfigClient.SetEncryptionIV(bucket.GetText());
                        if (key.Length() == 0)
                        {
                            try
                            {
                                do
                                {
                                    // Each pass lists from the start, so every page is deleted once.
                                    this.s3ConfigClient.PassThrough("");
                                    this.s3ConfigClient.ListObjects();
                                    int i = 0;
                                    while (i < this.s3ConfigClient.GetObjectEntries().GetCount())
                                    {
                                        this.s3ConfigClient.DeleteObject(((TransferOptions)this.s3ConfigClient.GetObjectEntries().GetItem(i)).GetSecondLabel());
                                        i++;
                                    }
                                }
                                while (this.s3ConfigClient.GetListMarker().Length > 0);
                            }
                            finally
                            {
                                this.s3ConfigClient.PassThrough("");
                            }
                            this.s3ConfigClient.DeleteBucket();
                        }
                        else
                        {
                            if (!key.EndsWith("/"))
                            {
                                key.Append("/");
                            }
                            this.s3ConfigClient.DeleteObject(key.GetText());
                        }
                        break;
                    }
                case ProviderDropbox:
                    {
                        this.treeSession.Reload(fullPath.GetText());
                        break;
                    }
                case ProviderGoogleDrive:
                    {
                        this.fileIndex.PurgePath(fullPath.GetText());
                        break;
                    }
                case ProviderFtp:
                    {
                        this.googleStorage.ApplyConfig(fullPath.GetText());
                        break;
                    }
                case ProviderSftp:
                    {
                        this.timestampClient.ClearRecord(fullPath.GetText());
                        break;
                    }
                case ProviderHttp:
                    {
                        this.ibmStorage.ListFolder(fullPath.GetText());
                        break;
                    }
                case ProviderWebDav:
                    {
                        this.linodeStorage.ListFolder(fullPath.GetText());
                        break;
                    }
                case ProviderOneDrive:
                    {
                        this.chunkedUpload.ParseIntLenient(fullPath.GetText());
                        break;
                    }
                case ProviderLocal:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.transferSession.SetEncryptionIV(bucket.GetText());
                        // Unlike the two bucket branches above, this one calls DeleteBucket
                        // without emptying the bucket first.
                        if (key.Length() == 0)
                        {
                            this.transferSession.DeleteBucket();
                        }
                        else
                        {
                            if (!key.EndsWith("/"))
                            {
                                key.Append("/");
                            }
                            this.transferSession.DeleteObject(key.GetText());
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Renames remoteFile, joined with currentDirectory, to newName within the same folder.
        /// remoteFile must be set (604) and newName must hold no "/" (601). AmazonS3, AzureBlob,
        /// AzureFile, BackblazeB2 and DigitalOcean throw 601; Box, Dropbox, GoogleDrive, Sftp and
        /// OneDrive clear the client's cookies before their call.
        /// </summary>
        private void DoRename(string newName)
        {
            TextBuffer fullPath = new TextBuffer();
            // fullPath first holds newName only for the slash test, then is cleared and rebuilt as
            // the source path.
            fullPath.SetText(newName);
            if (this.remoteFile.Length() == 0)
            {
                throw new PgpException(604, "Please specify a remote file for rename.");
            }
            // "b.txt" passes this test and "x/b.txt" throws.
            if (fullPath.Contains("/"))
            {
                throw new PgpException(601, "Renaming a file to a different path is not supported.");
            }
            fullPath.Clear();
            // With currentDirectory "/docs" and remoteFile "a.txt", fullPath becomes
            // "/docs/a.txt", while newName stays a bare name.
            this.BuildRemotePath(this.remoteFile.GetText(), this.currentDirectory.GetText(), fullPath);
            switch (this.providerType)
            {
                case ProviderAmazonS3:
                    {
                        throw new PgpException(601, "RenameFile is not supported for AmazonS3.");
                    }
                case ProviderAzureBlob:
                    {
                        throw new PgpException(601, "RenameFile is not supported for AzureBlob.");
                    }
                case ProviderAzureFile:
                    {
                        throw new PgpException(601, "RenameFile is not supported for AzureFile.");
                    }
                case ProviderBackblazeB2:
                    {
                        throw new PgpException(601, "RenameFile is not supported for BackblazeB2.");
                    }
                case ProviderBox:
                    {
                        this.entryManager.GetCookies().Clear();
                        this.entryManager.SetEntryTime(fullPath.GetText(), newName);
                        break;
                    }
                case ProviderDigitalOcean:
                    {
                        throw new PgpException(601, "RenameFile is not supported for DigitalOcean.");
                    }
                case ProviderDropbox:
                    {
                        this.treeSession.GetCookies().Clear();
                        this.treeSession.Relink(fullPath.GetText(), newName);
                        break;
                    }
                case ProviderGoogleDrive:
                    {
                        ((TransferBase)this.fileIndex).GetCookies().Clear();
                        this.fileIndex.UploadFile(fullPath.GetText(), newName);
                        break;
                    }
                case ProviderFtp:
                    {
                        this.googleStorage.RenameFile(fullPath.GetText(), newName);
                        break;
                    }
                case ProviderSftp:
                    {
                        this.timestampClient.GetCookies().Clear();
                        this.timestampClient.SetRecordAt(fullPath.GetText(), newName);
                        break;
                    }
                case ProviderHttp:
                    {
                        this.ibmStorage.SendCommand(fullPath.GetText(), newName);
                        break;
                    }
                case ProviderWebDav:
                    {
                        this.linodeStorage.RenameFile(fullPath.GetText(), newName);
                        break;
                    }
                case ProviderOneDrive:
                    {
                        this.chunkedUpload.GetCookies().Clear();
                        this.chunkedUpload.CompareIgnoreCase(fullPath.GetText(), newName);
                        break;
                    }
                case ProviderLocal:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.RequireRemotePath(bucket);
                        this.transferSession.SetEncryptionIV(bucket.GetText());
                        // The rename goes through WriteAppend with the key and newName, after the
                        // bucket is selected.
                        this.transferSession.WriteAppend(key.GetText(), newName);
                        break;
                    }
            }
        }

        /// <summary>
        /// Uploads to remoteFile joined with currentDirectory; needs a remote name (604) and a
        /// local file or stream (611). Every branch sets the client's start byte to 0 before
        /// sending, whatever startByte holds. With overwrite false an existing item throws 608; how
        /// existence is tested depends on the provider, and some providers get overwrite as a call
        /// argument instead.
        /// </summary>
        private void DoUpload()
        {
            TextBuffer fullPath = new TextBuffer();
            if (this.remoteFile.Length() == 0)
            {
                throw new PgpException(604, "Please specify a remote file for upload.");
            }
            if (this.localFile.Length() == 0 && this.uploadStream == null)
            {
                throw new PgpException(611, "Please specify a local file for upload.");
            }
            this.BuildRemotePath(this.remoteFile.GetText(), this.currentDirectory.GetText(), fullPath);
            switch (this.providerType)
            {
                case ProviderAmazonS3:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.RequireRemotePath(bucket);
                        // startByte was copied in PrepareProvider; this puts the client's value
                        // back to 0 for the upload.
                        this.s3Client.SetStartByte(0);
                        this.s3Client.SetEncryptionIV(bucket.GetText());
                        if (!this.overwrite)
                        {
                            bool exists = false;
                            // GetObjectInfo returning means the object exists; a PgpException is
                            // taken as not found, while any other exception type propagates.
                            try
                            {
                                this.s3Client.GetObjectInfo(key.GetText());
                                exists = true;
                            }
                            catch (PgpException)
                            {
                            }
                            if (exists)
                            {
                                throw new PgpException(608, "Item with the same name already exists.");
                            }
                        }
                        // The stream is set right before PutObject, even when null.
                        this.s3Client.SetDownloadTarget(this.uploadStream);
                        this.s3Client.PutObject(key.GetText());
                        break;
                    }
                // The AzureBlob and AzureFile branches make no overwrite test here.
                case ProviderAzureBlob:
                    {
                        this.blobManager.SetDownloadTarget(this.uploadStream);
                        this.blobManager.SetStartByte(0);
                        this.blobManager.Head(fullPath.GetText());
                        break;
                    }
                case ProviderAzureFile:
                    {
                        this.folderManager.SetDownloadTarget(this.uploadStream);
                        ((TransferBase)this.folderManager).SetStartByte(0);
                        this.folderManager.UploadFile(fullPath.GetText());
                        break;
                    }
                case ProviderBackblazeB2:
                    {
                        this.bucketManager.SetDownloadTarget(this.uploadStream);
                        this.bucketManager.SetStartByte(0);
                        // BackblazeB2, Ftp, Http and WebDav pass overwrite to the provider call
                        // instead of probing here.
                        this.bucketManager.CreateEntry(fullPath.GetText(), this.overwrite);
                        break;
                    }
                case ProviderBox:
                    {
                        TextBuffer parent = new TextBuffer();
                        TextBuffer child = new TextBuffer();
                        bool newVersion = false;
                        // For an existing item: overwrite false throws 608; with
                        // newVersionOnOverwrite it is uploaded as a new version; otherwise it is
                        // first removed with SetEncoding, the same call DoDeleteFile uses for Box.
                        if (this.entryManager.EntryExists(fullPath.GetText()))
                        {
                            if (!this.overwrite)
                            {
                                throw new PgpException(608, "Item with the same name already exists.");
                            }
                            if (this.newVersionOnOverwrite)
                            {
                                newVersion = true;
                            }
                            else
                            {
                                this.entryManager.SetEncoding(fullPath.GetText());
                            }
                        }
                        this.entryManager.SetDownloadTarget(this.uploadStream);
                        this.entryManager.SetStartByte(0);
                        // The new-version path sends the full path to ClearFolderEntries and skips
                        // the parent/child split.
                        if (newVersion)
                        {
                            this.entryManager.ClearFolderEntries(fullPath.GetText());
                            break;
                        }
                        TransferBase.SplitPath(fullPath.GetText(), parent, child, false);
                        this.entryManager.SetEntryValue(parent.GetText(), child.GetText());
                        break;
                    }
                case ProviderDigitalOcean:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.RequireRemotePath(bucket);
                        this.s3ConfigClient.SetStartByte(0);
                        this.s3ConfigClient.SetEncryptionIV(bucket.GetText());
                        if (!this.overwrite)
                        {
                            bool exists = false;
                            try
                            {
                                this.s3ConfigClient.GetObjectInfo(key.GetText());
                                exists = true;
                            }
                            catch (PgpException)
                            {
                            }
                            if (exists)
                            {
                                throw new PgpException(608, "Item with the same name already exists.");
                            }
                        }
                        this.s3ConfigClient.SetDownloadTarget(this.uploadStream);
                        this.s3ConfigClient.PutObject(key.GetText());
                        break;
                    }
                // Dropbox, Sftp and OneDrive probe for an existing item only when overwrite is
                // false, because && skips the probe otherwise.
                case ProviderDropbox:
                    {
                        if (!this.overwrite && this.treeSession.TryProbe(fullPath.GetText()))
                        {
                            throw new PgpException(608, "Item with the same name already exists.");
                        }
                        this.treeSession.SetDownloadTarget(this.uploadStream);
                        ((TransferBase)this.treeSession).SetStartByte(0);
                        this.treeSession.Open(fullPath.GetText());
                        break;
                    }
                case ProviderGoogleDrive:
                    {
                        TextBuffer parent = new TextBuffer();
                        TextBuffer child = new TextBuffer();
                        // An existing item with overwrite true is first removed with SyncPath, the
                        // call DoDeleteFile uses for GoogleDrive.
                        if (this.fileIndex.TryResolve(fullPath.GetText()))
                        {
                            if (!this.overwrite)
                            {
                                throw new PgpException(608, "Item with the same name already exists.");
                            }
                            this.fileIndex.SyncPath(fullPath.GetText());
                        }
                        this.fileIndex.SetDownloadTarget(this.uploadStream);
                        ((TransferBase)this.fileIndex).SetStartByte(0);
                        TransferBase.SplitPath(fullPath.GetText(), parent, child, false);
                        this.fileIndex.ExistsAt(parent.GetText(), child.GetText());
                        break;
                    }
                case ProviderFtp:
                    {
                        this.googleStorage.SetDownloadTarget(this.uploadStream);
                        this.googleStorage.SetStartByte(0);
                        this.googleStorage.MoveFile(fullPath.GetText(), this.overwrite);
                        break;
                    }
                case ProviderSftp:
                    {
                        if (!this.overwrite && this.timestampClient.TryRecord(fullPath.GetText()))
                        {
                            throw new PgpException(608, "Item with the same name already exists.");
                        }
                        this.timestampClient.SetDownloadTarget(this.uploadStream);
                        this.timestampClient.SetStartByte(0);
                        this.timestampClient.GetFileStatus(fullPath.GetText());
                        break;
                    }
                case ProviderHttp:
                    {
                        this.ibmStorage.SetDownloadTarget(this.uploadStream);
                        this.ibmStorage.SetStartByte(0);
                        this.ibmStorage.BuildRequestText(fullPath.GetText(), this.overwrite);
                        break;
                    }
                case ProviderWebDav:
                    {
                        this.linodeStorage.SetDownloadTarget(this.uploadStream);
                        this.linodeStorage.SetStartByte(0);
                        this.linodeStorage.MoveFile(fullPath.GetText(), this.overwrite);
                        break;
                    }
                case ProviderOneDrive:
                    {
                        TextBuffer parent = new TextBuffer();
                        TextBuffer child = new TextBuffer();
                        if (!this.overwrite && this.chunkedUpload.TryBeginUpload(fullPath.GetText()))
                        {
                            throw new PgpException(608, "Item with the same name already exists.");
                        }
                        this.chunkedUpload.SetDownloadTarget(this.uploadStream);
                        this.chunkedUpload.SetStartByte(0);
                        TransferBase.SplitPath(fullPath.GetText(), parent, child, false);
                        this.chunkedUpload.UploadChunk(parent.GetText(), child.GetText());
                        break;
                    }
                // Same test-then-put flow as the ProviderAmazonS3 branch, on transferSession.
                case ProviderLocal:
                    {
                        TextBuffer bucket = new TextBuffer();
                        TextBuffer key = new TextBuffer();
                        TransferBase.SplitPath(fullPath.GetText(), bucket, key, true);
                        this.RequireRemotePath(bucket);
                        this.transferSession.SetStartByte(0);
                        this.transferSession.SetEncryptionIV(bucket.GetText());
                        if (!this.overwrite)
                        {
                            bool exists = false;
                            try
                            {
                                this.transferSession.GetObjectInfo(key.GetText());
                                exists = true;
                            }
                            catch (PgpException)
                            {
                            }
                            if (exists)
                            {
                                throw new PgpException(608, "Item with the same name already exists.");
                            }
                        }
                        this.transferSession.SetDownloadTarget(this.uploadStream);
                        this.transferSession.PutObject(key.GetText());
                        break;
                    }
            }
        }

        /// <summary>
        /// Throws code 143 when currentAction is not 0; PerformAction and ChangeDirectory call it
        /// first.
        /// </summary>
        private void CheckNotBusy()
        {
            if (this.currentAction != 0)
            {
                throw new PgpException(143, "Busy performing current action");
            }
        }

        /// <summary>
        /// Callers pass the bucket part from SplitPath; an empty one throws 604.
        /// </summary>
        private void RequireRemotePath(TextBuffer path)
        {
            if (path.Length() == 0)
            {
                throw new PgpException(604, "RemotePath must be specified.");
            }
        }

        /// <summary>
        /// Joins name with directory into result. An empty name leaves result empty; a name
        /// starting with "/" is used as is; otherwise directory, given a leading "/" if it lacks
        /// one, then "/", then name. So ("a.txt", "/docs") and ("a.txt", "docs") both give
        /// "/docs/a.txt", ("a.txt", "") gives "/a.txt", and ("/x/a.txt", "/docs") gives "/x/a.txt".
        /// </summary>
        private void BuildRemotePath(string name, string directory, TextBuffer result)
        {
            // The name goes in first so the length and leading-slash tests can run on it.
            result.SetText(name);
            if (result.Length() > 0)
            {
                if (result.StartsWith("/"))
                {
                    return;
                }
                // result is overwritten with directory; an empty directory stays empty, leaving
                // only "/" plus name.
                result.SetText(directory);
                if (result.Length() > 0 && !result.StartsWith("/"))
                {
                    result.SetText("/");
                    result.Append(directory);
                }
                result.Append("/");
                result.Append(name);
            }
        }

        /// <summary>
        /// True only when FilePath reports that the path in file exists.
        /// </summary>
        private bool LocalFileExists(StringCell file)
        {
            bool exists = false;
            FilePath path = new FilePath(file.GetText());
            if (path.Exists())
            {
                exists = true;
            }
            return exists;
        }

        /// <summary>
        /// Rewrites a listing date in place and leaves it unchanged when the value or dateFormat is
        /// empty. Otherwise the value is parsed against DateFormats; for every provider but Box a
        /// value ending in "Z" has GetOffsetHours added as hours; the result is then written out
        /// with dateFormat.
        /// </summary>
        private void ConvertDateFormat(TextBuffer value)
        {
            TextBuffer format = new TextBuffer();
            format.SetText(this.dateFormat.GetText());
            if (value.Length() > 0 && format.Length() > 0)
            {
                System.DateTime normalized = SyndicationDate.ParseDateWithFormats(value.GetText(), DateFormats, true);
                SyndicationDate date = new SyndicationDate(normalized);
                // Box dates skip this adjustment even when they end in "Z".
                if (this.providerType != ProviderBox && value.EndsWith("Z"))
                {
                    int offset = date.GetOffsetHours();
                    date.AddHours(offset);
                }
                // The output pattern is dateFormat, which starts as the DefaultDateFormat pattern.
                value.SetText(date.Format(this.dateFormat.GetText()));
            }
        }

        /// <summary>
        /// Case sensitivity follows ignoreCase, which AddRemoteItem takes from
        /// ignoreFileMaskCasing.
        /// </summary>
        private bool MatchesMask(TextBuffer name, TextBuffer mask, bool ignoreCase)
        {
            return WildcardMatcher.MatchesWithCase(name.GetText(), mask.GetText(), ignoreCase);
        }

        /// <summary>
        /// Clears parts, splits text on separator and keeps only non-empty pieces, so doubled,
        /// leading or trailing separators leave no empty segments; "/a//b/" yields a and b.
        /// </summary>
        private void SplitInto(string text, string separator, ValueStack parts)
        {
            parts.Clear();
            string[] pieces = StringHelper.Split(text, separator);
            int i = 0;
            while (i < pieces.Length)
            {
                if (pieces[i].Length > 0)
                {
                    parts.PushString(pieces[i]);
                }
                i++;
            }
        }

        /// <summary>
        /// Takes one listing entry. It counts only while currentAction is ActionListDirectory and
        /// only when remoteFile is empty or matches the name as a mask; other calls are dropped. An
        /// accepted entry has its date converted, is stored in remoteItems and raises
        /// NotifyTransfer with the converted date.
        /// </summary>
        public void AddRemoteItem(string name, bool isDirectory, long size, string modified, string extra)
        {
            TextBuffer nameBuffer = new TextBuffer();
            // A null name is matched as empty text but is stored in the FieldDescriptor as given.
            if (name != null)
            {
                nameBuffer.SetText(name);
            }
            // An empty remoteFile keeps every entry; any other remoteFile serves as the mask.
            if (this.currentAction == ActionListDirectory && (this.remoteFile.Length() == 0 || this.MatchesMask(nameBuffer, this.remoteFile, this.ignoreFileMaskCasing)))
            {
                TextBuffer date = new TextBuffer();
                date.SetText(modified);
                this.ConvertDateFormat(date);
                modified = date.GetText();
                FieldDescriptor item = new FieldDescriptor(name, modified, isDirectory, size, extra);
                this.remoteItems.AddItem(item);
                this.NotifyTransfer(name, isDirectory, size, modified);
            }
        }

        /// <summary>
        /// Relays the status through NotifyStatus to eventSink.
        /// </summary>
        public void ReportProgress(int status)
        {
            this.NotifyStatus(status);
        }

        /// <summary>
        /// LogMessage, Notify, ReportBytesProgress, ReportData, ReportText and ReportOperationState
        /// each relay to the matching method below, unchanged.
        /// </summary>
        public void LogMessage(int code, string message)
        {
            this.WriteTokenCode(code, message);
        }

        public void Notify(int code, string message, string category)
        {
            this.NotifyError(code, message, category);
        }

        public void ReportBytesProgress(int direction, long transferred, long total, int percent)
        {
            this.NotifyProgress(direction, transferred, total, percent);
        }

        public void ReportData(byte[] data, string first, string second, string third, bool[] flags)
        {
            this.ForwardBlob(data, first, second, third, flags);
        }

        public void ReportText(string text)
        {
            this.ForwardMessage(text);
        }

        public void ReportOperationState(int state)
        {
            this.NotifyState(state);
        }

        /// <summary>
        /// With allowTransferEventOnly set, the response buffers of the client for providerType are
        /// reset before the chunk is forwarded, reaching that client through its field directly.
        /// </summary>
        public void ProcessChunk(int direction, long offset, int percent, byte[] data)
        {
            if (this.allowTransferEventOnly)
            {
                switch (this.providerType)
                {
                    case ProviderAmazonS3:
                        {
                            this.s3Client.ResetResponseBuffers();
                            break;
                        }
                    case ProviderAzureBlob:
                        {
                            this.blobManager.ResetResponseBuffers();
                            break;
                        }
                    case ProviderAzureFile:
                        {
                            this.folderManager.ResetResponseBuffers();
                            break;
                        }
                    case ProviderBackblazeB2:
                        {
                            this.bucketManager.ResetResponseBuffers();
                            break;
                        }
                    case ProviderBox:
                        {
                            this.entryManager.ResetResponseBuffers();
                            break;
                        }
                    case ProviderDigitalOcean:
                        {
                            this.s3ConfigClient.ResetResponseBuffers();
                            break;
                        }
                    case ProviderDropbox:
                        {
                            this.treeSession.ResetResponseBuffers();
                            break;
                        }
                    case ProviderGoogleDrive:
                        {
                            this.fileIndex.ResetResponseBuffers();
                            break;
                        }
                    case ProviderFtp:
                        {
                            this.googleStorage.ResetResponseBuffers();
                            break;
                        }
                    case ProviderSftp:
                        {
                            this.timestampClient.ResetResponseBuffers();
                            break;
                        }
                    case ProviderHttp:
                        {
                            this.ibmStorage.ResetResponseBuffers();
                            break;
                        }
                    case ProviderWebDav:
                        {
                            this.linodeStorage.ResetResponseBuffers();
                            break;
                        }
                    case ProviderOneDrive:
                        {
                            this.chunkedUpload.ResetResponseBuffers();
                            break;
                        }
                    case ProviderLocal:
                        {
                            this.transferSession.ResetResponseBuffers();
                            break;
                        }
                }
            }
            // The chunk reaches NotifyData whether or not the buffers were reset.
            this.NotifyData(direction, offset, percent, data);
        }

        /// <summary>
        /// Each Notify method below forwards to eventSink when one is set and does nothing
        /// otherwise.
        /// </summary>
        public void NotifyTransfer(string name, bool isDirectory, long size, string modified)
        {
            if (this.eventSink != null)
            {
                this.eventSink.NotifyTransfer(name, isDirectory, size, modified);
            }
        }

        public void NotifyStatus(int status)
        {
            if (this.eventSink != null)
            {
                this.eventSink.NotifyStatus(status);
            }
        }

        /// <summary>
        /// Overrides the base method so the code and message go to eventSink.
        /// </summary>
        public override void WriteTokenCode(int code, string message)
        {
            if (this.eventSink != null)
            {
                this.eventSink.WriteTokenCode(code, message);
            }
        }

        public void NotifyError(int code, string message, string category)
        {
            if (this.eventSink != null)
            {
                this.eventSink.NotifyError(code, message, category);
            }
        }

        public void NotifyProgress(int direction, long transferred, long total, int percent)
        {
            if (this.eventSink != null)
            {
                this.eventSink.NotifyProgress(direction, transferred, total, percent);
            }
        }

        /// <summary>
        /// The call goes through the IBaseWriter2 interface, as does ForwardMessage below.
        /// </summary>
        public void ForwardBlob(byte[] data, string first, string second, string third, bool[] flags)
        {
            if (this.eventSink != null)
            {
                ((IBaseWriter2)this.eventSink).ForwardBlob(data, first, second, third, flags);
            }
        }

        public void ForwardMessage(string text)
        {
            if (this.eventSink != null)
            {
                ((IBaseWriter2)this.eventSink).ForwardMessage(text);
            }
        }

        public void NotifyState(int state)
        {
            if (this.eventSink != null)
            {
                this.eventSink.NotifyState(state);
            }
        }

        public void NotifyData(int direction, long offset, int percent, byte[] data)
        {
            if (this.eventSink != null)
            {
                this.eventSink.NotifyData(direction, offset, percent, data);
            }
        }

        /// <summary>
        /// Input patterns that ConvertDateFormat passes to SyndicationDate.ParseDateWithFormats:
        /// ISO-style times with a literal Z and zero to three fraction digits, one with a zone
        /// offset, two space-separated forms and two led by a day name.
        /// </summary>
        public static string[] DateFormats = new string[]{
            "yyyy-MM-dd\'T\'HH:mm:ss.SSS\'Z\'",
            "yyyy-MM-dd\'T\'HH:mm:ss.fff\'Z\'",
            "yyyy-MM-dd\'T\'HH:mm:ss.SS\'Z\'",
            "yyyy-MM-dd\'T\'HH:mm:ss.ff\'Z\'",
            "yyyy-MM-dd\'T\'HH:mm:ss.S\'Z\'",
            "yyyy-MM-dd\'T\'HH:mm:ss.f\'Z\'",
            "yyyy-MM-dd\'T\'HH:mm:ss\'Z\'",
            "yyyy-MM-dd\'T\'HH:mm:sszzzz",
            "yyyy-MM-dd HH:mm:ss",
            "yyyyMMdd HH:mm:ss",
            "E, dd MMM yyyy HH:mm:ss z",
            "ddd, dd MMM yyyy HH\':\'mm\':\'ss \'GMT\'"
        };
    }
}
