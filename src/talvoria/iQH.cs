/*
 * Puts several storage-provider clients behind one object, chosen by the provider number in
 * serviceProvider. Callers set account, path, encryption and transfer options, then start an
 * upload, download, listing, rename or directory change. Each action goes through RunAction: it
 * marks the object busy, PrepareProvider builds the current provider's client on first use and
 * pushes every shared option into it, and the per-action method resolves the remote path against
 * remotePath before calling that client. Clients report back through the iYl callbacks here;
 * listing entries are filtered, date-formatted and collected in directoryList, and every event
 * goes on to the optional eventSink. Named settings pass through QZ, which handles a few itself
 * and hands the rest to the current client.
 */
using System;

namespace talvoria
{
    internal sealed class iQH : iGH, iYl, iPP
    {
        /// <summary>
        /// Provider numbers that K accepts run from 0 to 14 without 5, and these constants carry
        /// exactly those numbers. The switch statements below use the bare literals, not these
        /// names.
        /// </summary>
        internal const int fqg = 0;
        internal const int b = 1;
        internal const int F = 2;
        internal const int g = 3;
        internal const int fqh = 4;
        internal const int j = 6;
        internal const int m = 7;
        internal const int d = 8;
        internal const int fqi = 9;
        internal const int S = 10;
        internal const int A = 11;
        internal const int w = 12;
        internal const int fqj = 13;
        internal const int E = 14;

        /// <summary>
        /// Equals the exclusive upper bound that K checks: any value of 15 or more is rejected
        /// there.
        /// </summary>
        private const int ProviderCount = 15;

        /// <summary>
        /// Action codes held in currentAction. RunAction, the public action methods and the listing
        /// callback h use the same numbers as literals, with 0 meaning idle.
        /// </summary>
        private const int ActionNone = 0;
        private const int ActionCreateDirectory = 1;
        private const int ActionDeleteDirectory = 2;
        private const int ActionUpload = 3;
        private const int ActionDownload = 4;
        private const int ActionRename = 5;
        private const int ActionDeleteFile = 6;
        private const int ActionListDirectory = 7;

        /// <summary>
        /// Holds the credential values that PrepareProvider reads; which getters are used depends
        /// on the provider number. h can replace the object, while Reset only calls v on it.
        /// </summary>
        private iQB account = new iQB();
        /// <summary>
        /// Filled by the h callback during a listing and cleared at the start of each
        /// ListDirectory. QZ reads entries from it for NormalizedFileName.
        /// </summary>
        private RCi directoryList = new RCi();
        /// <summary>
        /// When true, a download may run with neither a local file nor a stream, and each transfer
        /// callback in s first calls dy on the active client.
        /// </summary>
        private bool allowTransferEventOnly;
        private RBx authorization = new RBx();
        private RBx dateFormat = new RBx();
        private int encryptionAlgorithm;
        /// <summary>
        /// Passed to MatchesMask when listing entries are filtered against remoteFile. It is true
        /// after Reset.
        /// </summary>
        private bool ignoreFileMaskCasing;
        private RBx encryptionPassword = new RBx();
        private RBx encryptionIV = new RBx();
        private RBx encryptionKey = new RBx();
        /// <summary>
        /// Read only in UploadFile for provider 1. There, with overwrite set, an existing item gets
        /// a new version through X instead of being deleted and uploaded again.
        /// </summary>
        private bool newVersionOnOverwrite;
        private bool overwrite;
        /// <summary>
        /// Recursive-listing flag set through the RecursiveDirList setting. For providers 0, 7 and
        /// 8 it decides whether EL gets "/", and it goes with the path to the listing calls of
        /// providers 6, 9, 12, 13 and 14.
        /// </summary>
        protected internal bool frg;
        /// <summary>
        /// Segments of the current remote directory. v edits this list and then rebuilds remotePath
        /// from it, so the two stay in step only through v and Reset.
        /// </summary>
        private RBP remotePathParts = new RBP();
        private RBO localFile = new RBO();
        /// <summary>
        /// Selects the client in every switch. Only K changes it, and Reset sets it back to 0.
        /// </summary>
        private int serviceProvider;
        /// <summary>
        /// Handed to each client in PrepareProvider. DownloadFile also uses it to decide which
        /// local-file checks apply.
        /// </summary>
        private long startByte;
        /// <summary>
        /// Each provider number has its own client, built on first use. A client stays until Reset
        /// sets it to null, so switching provider keeps the other clients alive with their own
        /// state.
        /// </summary>
        private ilA amazonS3Client;
        private iQw azureBlobClient;
        private iQP azureFileClient;
        private iQO backblazeB2Client;
        private iQe providerClient1;
        private ijs digitalOceanClient;
        private iQU providerClient2;
        private iQD googleDriveClient;
        private iQl providerClient9;
        private iQA providerClient10;
        private iQQ providerClient13;
        private iQj providerClient14;
        private iQY providerClient4;
        private iYm providerClient7;
        /// <summary>
        /// Applied to the client through ApplyLocalHost before each action.
        /// </summary>
        private RBx localHost = new RBx();
        /// <summary>
        /// Non-zero only while RunAction runs. CheckNotBusy rejects new actions and remote
        /// directory changes in that window, and h collects list entries only when the value is 7.
        /// </summary>
        private int currentAction;
        private ime firewall;
        /// <summary>
        /// Optional streams set by qX and qF. When one is null, the client gets null through o or R
        /// and the transfer relies on localFile instead.
        /// </summary>
        private RCD downloadStream;
        private RCD uploadStream;
        /// <summary>
        /// Target item for upload, download and rename, stored with forward slashes. During a
        /// listing it is also the name mask, and CreateDirectoryAt overwrites it with the new
        /// directory's full path.
        /// </summary>
        private RBx remoteFile = new RBx();
        /// <summary>
        /// Current remote directory as a string of "/"-prefixed segments, or empty at the root.
        /// Relative names for every action are resolved against it.
        /// </summary>
        private RBx remotePath = new RBx();
        private ifi connectionSettings;
        /// <summary>
        /// clientCertificate and acceptedServerCertificate go to the client through Jy and Pj in
        /// PrepareProvider, before the client's BL value is copied.
        /// </summary>
        private iTs clientCertificate;
        private iTs acceptedServerCertificate;
        /// <summary>
        /// Copied from the client's BL in PrepareProvider before the operation starts, and not
        /// refreshed by RunAction afterwards. Bt returns this copy.
        /// </summary>
        private iTs serverCertificate;

        /// <summary>
        /// Receives every outgoing event. Each raising method checks it for null, so events are
        /// dropped while it is unset.
        /// </summary>
        private iYl eventSink;

        /// <summary>
        /// A listener that isn't an iYl is ignored and leaves eventSink null. firewall and
        /// connectionSettings are built here and not in Reset, so Br keeps them.
        /// </summary>
        public iQH(object listener, object owner)
            : base(owner)
        {
            if (listener is iYl)
            {
                eventSink = (iYl)listener;
            }
            firewall = new ime();
            connectionSettings = new ifi();
            this.Reset();
        }

        /// <summary>
        /// Returns options and paths to their starting values and drops every provider client, so
        /// the next QZ or action builds a fresh one. Reset leaves firewall, connectionSettings, the
        /// three certificates and eventSink untouched. It clears account through v instead of
        /// replacing it, and it sets dateFormat back to DefaultDateFormat instead of emptying it.
        /// </summary>
        private void Reset()
        {
            allowTransferEventOnly = false;
            this.currentAction = 0;
            downloadStream = null;
            encryptionAlgorithm = 0;
            ignoreFileMaskCasing = true;
            newVersionOnOverwrite = false;
            overwrite = false;
            frg = false;
            remotePathParts.e();
            serviceProvider = 0;
            startByte = 0;
            uploadStream = null;
            amazonS3Client = null;
            azureBlobClient = null;
            this.azureFileClient = null;
            providerClient1 = null;
            backblazeB2Client = null;
            digitalOceanClient = null;
            providerClient2 = null;
            googleDriveClient = null;
            providerClient9 = null;
            providerClient10 = null;
            this.providerClient13 = null;
            providerClient14 = null;
            providerClient4 = null;
            providerClient7 = null;
            account.v();
            authorization.w();
            dateFormat.q(DefaultDateFormat);
            directoryList.Clear();
            encryptionPassword.w();
            encryptionIV.w();
            encryptionKey.w();
            localFile.h();
            localHost.w();
            remoteFile.w();
            this.remotePath.w();
        }

        public string J()
        {
            return authorization.f();
        }

        /// <summary>
        /// Used as the credential for providers 1, 2, 3 and 4 through jS, and together with account
        /// values for providers 9 and 10.
        /// </summary>
        public void q(string value)
        {
            authorization.q(value);
        }

        public int a()
        {
            return encryptionAlgorithm;
        }

        /// <summary>
        /// The encryption values are stored here and handed to every client in PrepareProvider. If
        /// any of password, key or IV is non-empty, DownloadFile also skips its resume check on the
        /// local file.
        /// </summary>
        public void B(int value)
        {
            encryptionAlgorithm = value;
        }

        public string q()
        {
            return encryptionIV.f();
        }

        public void c(string value)
        {
            encryptionIV.q(value);
        }

        public string n()
        {
            return encryptionKey.f();
        }

        public void e(string value)
        {
            encryptionKey.q(value);
        }

        public string K()
        {
            return encryptionPassword.f();
        }

        public void J(string value)
        {
            encryptionPassword.q(value);
        }

        /// <summary>
        /// True while no action runs. RunAction keeps currentAction set for its whole duration and
        /// clears it in finally, even when the action throws.
        /// </summary>
        public bool v()
        {
            return this.currentAction == 0;
        }

        /// <summary>
        /// Returns the same value as M.
        /// </summary>
        public string o()
        {
            return M();
        }

        /// <summary>
        /// Stores the path through localFile.M; M reads it back through p.
        /// </summary>
        public void T(string value)
        {
            localFile.M(value);
        }

        public string M()
        {
            return localFile.p();
        }

        public RBO I()
        {
            return localFile;
        }

        public void X(RBO value)
        {
            localFile.T(value);
        }

        public string f()
        {
            return localHost.f();
        }

        /// <summary>
        /// Takes effect at the next action, when ApplyLocalHost compares it with the client's dea
        /// value.
        /// </summary>
        public void I(string value)
        {
            localHost.q(value);
        }

        public bool U()
        {
            return overwrite;
        }

        /// <summary>
        /// Read by DownloadFile and UploadFile, and handed to every client through e in
        /// PrepareProvider.
        /// </summary>
        public void U(bool value)
        {
            overwrite = value;
        }

        public string Y()
        {
            return remoteFile.f();
        }

        /// <summary>
        /// Backslashes become forward slashes, so "dir\a.txt" is stored as "dir/a.txt".
        /// ResolveRemotePath and the provider path splits then see "/" as the only separator.
        /// </summary>
        public void s(string value)
        {
            remoteFile.q(value);
            remoteFile.Jl("\\", "/");
        }

        public string BG()
        {
            return this.remotePath.f();
        }

        /// <summary>
        /// Changes the current remote directory. The busy check runs first, so the directory can't
        /// change during an action. Backslashes become slashes, the value is split on "/" with
        /// empty pieces dropped, remotePathParts is updated, and remotePath is rebuilt from it.
        /// </summary>
        public void v(string value)
        {
            RBx path = new RBx();
            this.CheckNotBusy();
            path.q(value);
            path.Jl("\\", "/");
            // An empty value, or one for which path.v("/") holds, takes the else branch, which
            // empties remotePath and the segment list.
            if (path.n() > 0 && !path.v("/"))
            {
                RBP parts = new RBP();
                // A value starting with "/" replaces the whole segment list. Its pieces are copied
                // as they are, so "." and ".." are interpreted only for relative values.
                bool isAbsolute = path.Af("/");
                SplitPath(path.f(), "/", parts);
                if (isAbsolute)
                {
                    remotePathParts.e();
                    for (int i = 0; i < parts.s(); i++)
                    {
                        remotePathParts.p(parts.L(i));
                    }
                }
                else
                {
                    // Relative pieces edit the current list in order: "." is skipped, ".." drops
                    // the last segment, and anything else is appended. With parts [bucket, dir]
                    // and value "../other/./x", the list becomes [bucket, other, x]. A ".." with
                    // nothing left to drop throws 604.
                    for (int i = 0; i < parts.s(); i++)
                    {
                        if (K(".", parts.L(i)) != 0)
                        {
                            if (K("..", parts.L(i)) == 0)
                            {
                                if (remotePathParts.s() > 0)
                                {
                                    remotePathParts.f(remotePathParts.s() - 1);
                                }
                                else
                                {
                                    throw new RBi(604, "Cannot change to parent directory. The current directory is the root.");
                                }
                            }
                            else
                            {
                                remotePathParts.p(parts.L(i));
                            }
                        }
                    }
                }
                // Each segment gets a leading "/", so [bucket, other, x] becomes
                // "/bucket/other/x". An empty list after ".." pops gives an empty string.
                this.remotePath.w();
                for (int i = 0; i < remotePathParts.s(); i++)
                {
                    this.remotePath.f("/");
                    this.remotePath.f(remotePathParts.L(i));
                }
            }
            else
            {
                this.remotePath.q("");
                remotePathParts.e();
            }
        }

        public int BB()
        {
            return serviceProvider;
        }

        /// <summary>
        /// Accepts 0 to 14 except 5. For example, K(5) and K(15) throw 202 and leave
        /// serviceProvider unchanged. serviceProvider is assigned only here and in Reset, so the
        /// switches only ever see validated numbers.
        /// </summary>
        public void K(int value)
        {
            if (value < 0 || value == 5 || value >= 15)
            {
                throw new RBi(202, "Invalid service provider.");
            }
            serviceProvider = value;
        }

        public long BJ()
        {
            return startByte;
        }

        /// <summary>
        /// Any value is stored. In DownloadFile, a value above 0 skips the existing-file check and,
        /// when no encryption values are set, requires the local file to exist.
        /// </summary>
        public void p(long value)
        {
            startByte = value;
        }

        public iQB Ba()
        {
            return account;
        }

        /// <summary>
        /// Replaces the account object. The new one is read at the next PrepareProvider.
        /// </summary>
        public void h(iQB value)
        {
            account = value;
        }

        public RCi BW()
        {
            return directoryList;
        }

        public ime Bq()
        {
            return firewall;
        }

        /// <summary>
        /// Replaces the firewall reference that ApplyFirewall compares each client against before
        /// every action.
        /// </summary>
        public void M(ime value)
        {
            firewall = value;
        }

        public ifi Bn()
        {
            return connectionSettings;
        }

        /// <summary>
        /// The replaced settings reach the client at the next PrepareProvider through jX.
        /// </summary>
        public void qr(ifi value)
        {
            connectionSettings = value;
        }

        /// <summary>
        /// Only an iYl replaces eventSink. Null or any other object leaves the current sink in
        /// place, so the sink can't be cleared through this method.
        /// </summary>
        public void qq(object listener)
        {
            if (listener is iYl)
            {
                eventSink = (iYl)listener;
            }
        }

        public iTs Bl()
        {
            return clientCertificate;
        }

        public void qB(iTs value)
        {
            clientCertificate = value;
        }

        public iTs BK()
        {
            return acceptedServerCertificate;
        }

        public void qc(iTs value)
        {
            acceptedServerCertificate = value;
        }

        public iTs Bt()
        {
            return serverCertificate;
        }

        /// <summary>
        /// Public entry to Reset. It doesn't check for a running action.
        /// </summary>
        public void Br()
        {
            this.Reset();
        }

        /// <summary>
        /// Gets or sets a named setting. setting.w(name) matches the name; when setting.T() is true
        /// the current value is returned, otherwise the value from setting.U() or setting.w() is
        /// stored and "" returned. Names not handled here go to the current provider's client,
        /// which is built on demand with the same wiring as in PrepareProvider. A provider number
        /// with no case falls back to base.QZ.
        /// </summary>
        protected internal override string QZ(RHB setting)
        {
            if (setting.w("AllowTransferEventOnly"))
            {
                if (setting.T())
                {
                    return allowTransferEventOnly.ToString() ?? "";
                }
                else
                {
                    allowTransferEventOnly = setting.U();
                    return "";
                }
            }
            else if (setting.w("DateFormat"))
            {
                if (setting.T())
                {
                    return dateFormat.f();
                }
                else
                {
                    dateFormat.q(setting.w());
                    return "";
                }
            }
            else if (setting.w("EncryptionIV"))
            {
                if (setting.T())
                {
                    return q();
                }
                else
                {
                    c(setting.w());
                    return "";
                }
            }
            else if (setting.w("EncryptionKey"))
            {
                if (setting.T())
                {
                    return n();
                }
                else
                {
                    this.e(setting.w());
                    return "";
                }
            }
            else if (setting.w("IgnoreFileMaskCasing"))
            {
                if (setting.T())
                {
                    return ignoreFileMaskCasing.ToString() ?? "";
                }
                else
                {
                    ignoreFileMaskCasing = setting.U();
                    return "";
                }
            }
            else if (setting.w("NewVersionOnOverwrite"))
            {
                if (setting.T())
                {
                    if (!newVersionOnOverwrite)
                    {
                        return "False";
                    }
                    else
                    {
                        return "True";
                    }
                }
                else
                {
                    newVersionOnOverwrite = setting.U();
                    return "";
                }
            }
            else if (setting.w("NormalizedFileName"))
            {
                // Only a read is handled here. A write of NormalizedFileName falls out of this
                // if-chain and is passed to the provider client below.
                if (setting.T())
                {
                    if (serviceProvider != 3)
                    {
                        throw new RBi(601, "NormalizedFileName can only be used with the GoogleDrive provider.");
                    }
                    // Only an index within directoryList returns an entry's L value. An index of
                    // -1 or equal to the list count returns "".
                    int index = setting.s();
                    if (index >= 0 && index < directoryList.T())
                    {
                        return ((iQz)directoryList.s(index)).L();
                    }
                    return "";
                }
            }
            else if (setting.w("RecursiveDirList"))
            {
                if (setting.T())
                {
                    return frg.ToString() ?? "";
                }
                else
                {
                    frg = setting.U();
                    return "";
                }
            }
            // Building the client here means a setting applied before the first action reaches the
            // same instance that PrepareProvider configures later, because both check the field
            // for null first.
            switch (serviceProvider)
            {
                case 0:
                    if (amazonS3Client == null)
                    {
                        // Handler and client refer to each other: the handler gets this, the
                        // client gets the handler, and then the handler receives the client.
                        // Providers 2, 3, 4, 9, 10, 13 and 14 also pass this as a third
                        // constructor argument.
                        iAB amazonS3Handler = new iAB(this);
                        amazonS3Client = new ilA(amazonS3Handler, r);
                        amazonS3Handler.D(amazonS3Client);
                    }
                    return amazonS3Client.QZ(setting);
                case 6:
                    if (azureBlobClient == null)
                    {
                        iAC azureBlobHandler = new iAC(this);
                        azureBlobClient = new iQw(azureBlobHandler, r);
                        azureBlobHandler.I(azureBlobClient);
                    }
                    return azureBlobClient.QZ(setting);
                case 11:
                    if (this.azureFileClient == null)
                    {
                        iAz azureFileHandler = new iAz(this);
                        this.azureFileClient = new iQP(azureFileHandler, r);
                        azureFileHandler.J(this.azureFileClient);
                    }
                    return this.azureFileClient.QZ(setting);
                case 12:
                    if (backblazeB2Client == null)
                    {
                        iQs backblazeB2Handler = new iQs(this);
                        backblazeB2Client = new iQO(backblazeB2Handler, r);
                        backblazeB2Handler.s(backblazeB2Client);
                    }
                    return backblazeB2Client.QZ(setting);
                case 1:
                    if (providerClient1 == null)
                    {
                        iQi handler1 = new iQi(this);
                        providerClient1 = new iQe(handler1, r);
                        handler1.J(providerClient1);
                    }
                    return providerClient1.QZ(setting);
                case 8:
                    if (digitalOceanClient == null)
                    {
                        iQR digitalOceanHandler = new iQR(this);
                        digitalOceanClient = new ijs(digitalOceanHandler, r);
                        digitalOceanHandler.D(digitalOceanClient);
                    }
                    return digitalOceanClient.QZ(setting);
                case 2:
                    if (providerClient2 == null)
                    {
                        iQG handler2 = new iQG(this);
                        providerClient2 = new iQU(handler2, r, this);
                        handler2.v(providerClient2);
                    }
                    return providerClient2.QZ(setting);
                case 3:
                    if (googleDriveClient == null)
                    {
                        iQT googleDriveHandler = new iQT(this);
                        googleDriveClient = new iQD(googleDriveHandler, r, this);
                        googleDriveHandler.c(googleDriveClient);
                    }
                    return googleDriveClient.QZ(setting);
                case 9:
                    if (providerClient9 == null)
                    {
                        iQm handler9 = new iQm(this);
                        providerClient9 = new iQl(handler9, r, this);
                        handler9.D(providerClient9);
                    }
                    return providerClient9.QZ(setting);
                case 10:
                    if (providerClient10 == null)
                    {
                        iQk handler10 = new iQk(this);
                        providerClient10 = new iQA(handler10, r, this);
                        handler10.o(providerClient10);
                    }
                    return providerClient10.QZ(setting);
                case 13:
                    if (this.providerClient13 == null)
                    {
                        iQV handler13 = new iQV(this);
                        this.providerClient13 = new iQQ(handler13, r, this);
                        handler13.D(this.providerClient13);
                    }
                    return this.providerClient13.QZ(setting);
                case 14:
                    if (providerClient14 == null)
                    {
                        iQx handler14 = new iQx(this);
                        providerClient14 = new iQj(handler14, r, this);
                        handler14.D(providerClient14);
                    }
                    return providerClient14.QZ(setting);
                case 4:
                    if (providerClient4 == null)
                    {
                        iQf handler4 = new iQf(this);
                        providerClient4 = new iQY(handler4, r, this);
                        handler4.L(providerClient4);
                    }
                    return providerClient4.QZ(setting);
                case 7:
                    if (providerClient7 == null)
                    {
                        iQN handler7 = new iQN(this);
                        providerClient7 = new iYm(handler7, r);
                        handler7.D(providerClient7);
                    }
                    return providerClient7.QZ(setting);
                default:
                    return base.QZ(setting);
            }
        }

        /// <summary>
        /// Deletes one remote file. A relative name is resolved against remotePath.
        /// </summary>
        public void qe(string fileName)
        {
            this.RunAction(6, fileName);
        }

        /// <summary>
        /// Downloads remoteFile into localFile or downloadStream.
        /// </summary>
        public void Bv()
        {
            this.RunAction(4, "");
        }

        /// <summary>
        /// Forwards to the current provider's client only if that client has been built. Clients of
        /// other providers are left alone, and with no client built this does nothing.
        /// </summary>
        public override void tQ()
        {
            switch (serviceProvider)
            {
                case 0:
                    if (amazonS3Client != null)
                    {
                        amazonS3Client.tQ();
                    }
                    break;
                case 6:
                    if (azureBlobClient != null)
                    {
                        azureBlobClient.tQ();
                    }
                    break;
                case 11:
                    if (this.azureFileClient != null)
                    {
                        this.azureFileClient.tQ();
                    }
                    break;
                case 12:
                    if (backblazeB2Client != null)
                    {
                        backblazeB2Client.tQ();
                    }
                    break;
                case 1:
                    if (providerClient1 != null)
                    {
                        providerClient1.tQ();
                    }
                    break;
                case 8:
                    if (digitalOceanClient != null)
                    {
                        digitalOceanClient.tQ();
                    }
                    break;
                case 2:
                    if (providerClient2 != null)
                    {
                        providerClient2.tQ();
                    }
                    break;
                case 3:
                    if (googleDriveClient != null)
                    {
                        googleDriveClient.tQ();
                    }
                    break;
                case 9:
                    if (providerClient9 != null)
                    {
                        providerClient9.tQ();
                    }
                    break;
                case 10:
                    if (providerClient10 != null)
                    {
                        providerClient10.tQ();
                    }
                    break;
                case 13:
                    if (this.providerClient13 != null)
                    {
                        this.providerClient13.tQ();
                    }
                    break;
                case 14:
                    if (providerClient14 != null)
                    {
                        providerClient14.tQ();
                    }
                    break;
                case 4:
                    if (providerClient4 != null)
                    {
                        providerClient4.tQ();
                    }
                    break;
                case 7:
                    if (providerClient7 != null)
                    {
                        providerClient7.tQ();
                    }
                    break;
            }
        }

        /// <summary>
        /// Lists remotePath. The results arrive through h and end up in directoryList.
        /// </summary>
        public void Bx()
        {
            this.RunAction(7, "");
        }

        /// <summary>
        /// Creates a directory named relative to remotePath, or at an absolute path, and afterwards
        /// leaves its full path in remoteFile.
        /// </summary>
        public void qW(string directoryName)
        {
            this.RunAction(1, directoryName);
        }

        /// <summary>
        /// Deletes a remote directory. For providers 0 and 8, a path that is only a bucket is
        /// emptied first.
        /// </summary>
        public void qJ(string directoryName)
        {
            this.RunAction(2, directoryName);
        }

        /// <summary>
        /// Renames remoteFile to newName within its own directory.
        /// </summary>
        public void qT(string newName)
        {
            this.RunAction(5, newName);
        }

        /// <summary>
        /// Stores the stream that DownloadFile hands to the client through o. A non-null stream
        /// also meets DownloadFile's local-file requirement.
        /// </summary>
        public void qX(RCD stream)
        {
            downloadStream = stream;
            if (stream != null)
            {
                T("");
            }
        }

        /// <summary>
        /// Stores the stream that UploadFile hands to the client through R. A non-null stream meets
        /// UploadFile's local-file requirement.
        /// </summary>
        public void qF(RCD stream)
        {
            uploadStream = stream;
            if (stream != null)
            {
                T("");
            }
        }

        /// <summary>
        /// Uploads localFile or uploadStream to remoteFile.
        /// </summary>
        public void BH()
        {
            this.RunAction(3, "");
        }

        /// <summary>
        /// Runs one action: busy check, mark currentAction, configure the client, dispatch. A
        /// second call made while this one runs, for instance from an event handler, fails in
        /// CheckNotBusy with 143.
        /// </summary>
        private void RunAction(int action, string argument)
        {
            this.CheckNotBusy();
            this.currentAction = action;
            // PrepareProvider runs inside the busy window and inside the try block. If it throws,
            // for example on an unsupported provider, the finally block still clears
            // currentAction.
            try
            {
                PrepareProvider();
                switch (this.currentAction)
                {
                    case 6:
                        DeleteFileAt(argument);
                        break;
                    case 4:
                        DownloadFile();
                        break;
                    case 7:
                        this.ListDirectory();
                        break;
                    case 1:
                        CreateDirectoryAt(argument);
                        break;
                    case 2:
                        DeleteDirectoryAt(argument);
                        break;
                    case 5:
                        RenameFileTo(argument);
                        break;
                    case 3:
                        UploadFile();
                        break;
                }
            }
            finally
            {
                this.currentAction = 0;
            }
        }

        /// <summary>
        /// Builds the client for serviceProvider if needed and pushes every shared option into it
        /// before each action, so changes made between actions take effect. Each case applies the
        /// firewall, connection settings and certificates, copies serverCertificate, then sets
        /// credentials, encryption, overwrite, local host, local file and start byte, and ends with
        /// kO(tO()). The order of the last few steps differs slightly between cases. Credentials
        /// come from account getters for providers 0, 6, 7, 8, 11, 12, 13 and 14, from
        /// authorization for 1, 2, 3 and 4, and from both for 9 and 10.
        /// </summary>
        private void PrepareProvider()
        {
            switch (serviceProvider)
            {
                case 0:
                    if (amazonS3Client == null)
                    {
                        iAB amazonS3Handler = new iAB(this);
                        amazonS3Client = new ilA(amazonS3Handler, r);
                        amazonS3Handler.D(amazonS3Client);
                    }
                    ApplyFirewall(amazonS3Client);
                    amazonS3Client.jX(connectionSettings);
                    amazonS3Client.Pj(acceptedServerCertificate);
                    amazonS3Client.Jy(clientCertificate);
                    // Read after Pj and Jy have received the certificates and before the
                    // operation, so Bt shows what the client reports at this point.
                    serverCertificate = amazonS3Client.BL();
                    amazonS3Client.B(account.B());
                    amazonS3Client.LE(account.J());
                    amazonS3Client.I(encryptionAlgorithm);
                    amazonS3Client.J(encryptionPassword.f());
                    amazonS3Client.w(encryptionIV.f());
                    amazonS3Client.c(encryptionKey.f());
                    amazonS3Client.e(overwrite);
                    ApplyLocalHost(amazonS3Client);
                    amazonS3Client.M(localFile);
                    amazonS3Client.h(startByte);
                    amazonS3Client.kO(tO());
                    break;
                case 6:
                    if (azureBlobClient == null)
                    {
                        iAC azureBlobHandler = new iAC(this);
                        azureBlobClient = new iQw(azureBlobHandler, r);
                        azureBlobHandler.I(azureBlobClient);
                    }
                    ApplyFirewall(azureBlobClient);
                    azureBlobClient.jX(connectionSettings);
                    azureBlobClient.Pj(acceptedServerCertificate);
                    azureBlobClient.Jy(clientCertificate);
                    serverCertificate = azureBlobClient.BL();
                    azureBlobClient.U(account.B());
                    azureBlobClient.p(account.p());
                    azureBlobClient.I(encryptionAlgorithm);
                    azureBlobClient.J(encryptionPassword.f());
                    azureBlobClient.w(encryptionIV.f());
                    azureBlobClient.c(encryptionKey.f());
                    azureBlobClient.e(overwrite);
                    ApplyLocalHost(azureBlobClient);
                    azureBlobClient.M(localFile);
                    // Only provider 6 gets yL("") before each action.
                    azureBlobClient.yL("");
                    azureBlobClient.h(startByte);
                    azureBlobClient.kO(tO());
                    break;
                case 11:
                    if (this.azureFileClient == null)
                    {
                        iAz azureFileHandler = new iAz(this);
                        this.azureFileClient = new iQP(azureFileHandler, r);
                        azureFileHandler.J(this.azureFileClient);
                    }
                    ApplyFirewall(this.azureFileClient);
                    this.azureFileClient.jX(connectionSettings);
                    this.azureFileClient.Pj(acceptedServerCertificate);
                    this.azureFileClient.Jy(clientCertificate);
                    serverCertificate = this.azureFileClient.BL();
                    this.azureFileClient.L(account.B());
                    this.azureFileClient.h(account.p());
                    this.azureFileClient.I(encryptionAlgorithm);
                    this.azureFileClient.J(encryptionPassword.f());
                    this.azureFileClient.w(encryptionIV.f());
                    this.azureFileClient.c(encryptionKey.f());
                    this.azureFileClient.e(overwrite);
                    ApplyLocalHost(this.azureFileClient);
                    this.azureFileClient.M(localFile);
                    this.azureFileClient.h(startByte);
                    this.azureFileClient.kO(tO());
                    break;
                case 12:
                    if (backblazeB2Client == null)
                    {
                        iQs backblazeB2Handler = new iQs(this);
                        backblazeB2Client = new iQO(backblazeB2Handler, r);
                        backblazeB2Handler.s(backblazeB2Client);
                    }
                    ApplyFirewall(backblazeB2Client);
                    backblazeB2Client.jX(connectionSettings);
                    backblazeB2Client.Pj(acceptedServerCertificate);
                    backblazeB2Client.Jy(clientCertificate);
                    serverCertificate = backblazeB2Client.BL();
                    // Provider 12 takes its two credentials from account.h and account.K, not the
                    // B and J pair that providers 0, 7, 8, 13 and 14 use.
                    backblazeB2Client.X(account.h());
                    backblazeB2Client.f(account.K());
                    backblazeB2Client.I(encryptionAlgorithm);
                    backblazeB2Client.J(encryptionPassword.f());
                    backblazeB2Client.w(encryptionIV.f());
                    backblazeB2Client.c(encryptionKey.f());
                    backblazeB2Client.e(overwrite);
                    backblazeB2Client.M(localFile);
                    ApplyLocalHost(backblazeB2Client);
                    backblazeB2Client.h(startByte);
                    backblazeB2Client.kO(tO());
                    break;
                case 1:
                    if (providerClient1 == null)
                    {
                        iQi handler1 = new iQi(this);
                        providerClient1 = new iQe(handler1, r);
                        handler1.J(providerClient1);
                    }
                    ApplyFirewall(providerClient1);
                    providerClient1.jX(connectionSettings);
                    providerClient1.Pj(acceptedServerCertificate);
                    providerClient1.Jy(clientCertificate);
                    serverCertificate = providerClient1.BL();
                    // Providers 1, 2, 3 and 4 get only authorization as their credential, through
                    // jS.
                    providerClient1.jS(authorization.f());
                    providerClient1.I(encryptionAlgorithm);
                    providerClient1.J(encryptionPassword.f());
                    providerClient1.w(encryptionIV.f());
                    providerClient1.c(encryptionKey.f());
                    providerClient1.e(overwrite);
                    providerClient1.M(localFile);
                    ApplyLocalHost(providerClient1);
                    providerClient1.h(startByte);
                    providerClient1.kO(tO());
                    break;
                case 8:
                    if (digitalOceanClient == null)
                    {
                        iQR digitalOceanHandler = new iQR(this);
                        digitalOceanClient = new ijs(digitalOceanHandler, r);
                        digitalOceanHandler.D(digitalOceanClient);
                    }
                    ApplyFirewall(digitalOceanClient);
                    digitalOceanClient.jX(connectionSettings);
                    digitalOceanClient.Pj(acceptedServerCertificate);
                    digitalOceanClient.Jy(clientCertificate);
                    serverCertificate = digitalOceanClient.BL();
                    digitalOceanClient.B(account.B());
                    digitalOceanClient.LE(account.J());
                    digitalOceanClient.I(encryptionAlgorithm);
                    digitalOceanClient.J(encryptionPassword.f());
                    digitalOceanClient.w(encryptionIV.f());
                    digitalOceanClient.c(encryptionKey.f());
                    digitalOceanClient.e(overwrite);
                    ApplyLocalHost(digitalOceanClient);
                    digitalOceanClient.M(localFile);
                    digitalOceanClient.h(startByte);
                    digitalOceanClient.kO(tO());
                    break;
                case 2:
                    if (providerClient2 == null)
                    {
                        iQG handler2 = new iQG(this);
                        providerClient2 = new iQU(handler2, r, this);
                        handler2.v(providerClient2);
                    }
                    ApplyFirewall(providerClient2);
                    providerClient2.jX(connectionSettings);
                    providerClient2.Pj(acceptedServerCertificate);
                    providerClient2.Jy(clientCertificate);
                    serverCertificate = providerClient2.BL();
                    providerClient2.jS(authorization.f());
                    providerClient2.I(encryptionAlgorithm);
                    providerClient2.J(encryptionPassword.f());
                    providerClient2.w(encryptionIV.f());
                    providerClient2.c(encryptionKey.f());
                    providerClient2.M(localFile);
                    ApplyLocalHost(providerClient2);
                    providerClient2.e(overwrite);
                    providerClient2.h(startByte);
                    providerClient2.kO(tO());
                    break;
                case 3:
                    if (googleDriveClient == null)
                    {
                        iQT googleDriveHandler = new iQT(this);
                        googleDriveClient = new iQD(googleDriveHandler, r, this);
                        googleDriveHandler.c(googleDriveClient);
                    }
                    ApplyFirewall(googleDriveClient);
                    googleDriveClient.jX(connectionSettings);
                    googleDriveClient.Pj(acceptedServerCertificate);
                    googleDriveClient.Jy(clientCertificate);
                    serverCertificate = googleDriveClient.BL();
                    googleDriveClient.jS(authorization.f());
                    googleDriveClient.I(encryptionAlgorithm);
                    googleDriveClient.J(encryptionPassword.f());
                    googleDriveClient.w(encryptionIV.f());
                    googleDriveClient.c(encryptionKey.f());
                    googleDriveClient.M(localFile);
                    ApplyLocalHost(googleDriveClient);
                    googleDriveClient.e(overwrite);
                    googleDriveClient.h(startByte);
                    googleDriveClient.kO(tO());
                    break;
                case 9:
                    if (providerClient9 == null)
                    {
                        iQm handler9 = new iQm(this);
                        providerClient9 = new iQl(handler9, r, this);
                        handler9.D(providerClient9);
                    }
                    ApplyFirewall(providerClient9);
                    providerClient9.jX(connectionSettings);
                    providerClient9.Pj(acceptedServerCertificate);
                    providerClient9.Jy(clientCertificate);
                    serverCertificate = providerClient9.BL();
                    providerClient9.B(account.B());
                    providerClient9.Y(authorization.f());
                    providerClient9.LE(account.J());
                    providerClient9.I(encryptionAlgorithm);
                    providerClient9.J(encryptionPassword.f());
                    providerClient9.w(encryptionIV.f());
                    providerClient9.c(encryptionKey.f());
                    providerClient9.e(overwrite);
                    ApplyLocalHost(providerClient9);
                    providerClient9.M(localFile);
                    // Provider 9 also receives account.w through EM, on top of B, J and
                    // authorization.
                    providerClient9.EM(account.w());
                    providerClient9.h(startByte);
                    providerClient9.kO(tO());
                    break;
                case 10:
                    if (providerClient10 == null)
                    {
                        iQk handler10 = new iQk(this);
                        providerClient10 = new iQA(handler10, r, this);
                        handler10.o(providerClient10);
                    }
                    ApplyFirewall(providerClient10);
                    providerClient10.jX(connectionSettings);
                    providerClient10.Pj(acceptedServerCertificate);
                    providerClient10.Jy(clientCertificate);
                    serverCertificate = providerClient10.BL();
                    // Provider 10 uses account.c, Y, n and D together with authorization, and no B
                    // or J values.
                    providerClient10.I(account.c());
                    providerClient10.a(authorization.f());
                    providerClient10.I(encryptionAlgorithm);
                    providerClient10.J(encryptionPassword.f());
                    providerClient10.w(encryptionIV.f());
                    providerClient10.c(encryptionKey.f());
                    providerClient10.e(overwrite);
                    ApplyLocalHost(providerClient10);
                    providerClient10.M(localFile);
                    providerClient10.g(account.Y());
                    providerClient10.h(startByte);
                    providerClient10.D(account.n());
                    providerClient10.T(account.D());
                    providerClient10.kO(tO());
                    break;
                case 13:
                    if (this.providerClient13 == null)
                    {
                        iQV handler13 = new iQV(this);
                        this.providerClient13 = new iQQ(handler13, r, this);
                        handler13.D(this.providerClient13);
                    }
                    ApplyFirewall(this.providerClient13);
                    this.providerClient13.jX(connectionSettings);
                    this.providerClient13.Pj(acceptedServerCertificate);
                    this.providerClient13.Jy(clientCertificate);
                    serverCertificate = this.providerClient13.BL();
                    this.providerClient13.B(account.B());
                    this.providerClient13.LE(account.J());
                    this.providerClient13.I(encryptionAlgorithm);
                    this.providerClient13.J(encryptionPassword.f());
                    this.providerClient13.w(encryptionIV.f());
                    this.providerClient13.c(encryptionKey.f());
                    this.providerClient13.e(overwrite);
                    ApplyLocalHost(this.providerClient13);
                    this.providerClient13.M(localFile);
                    this.providerClient13.h(startByte);
                    this.providerClient13.kO(tO());
                    break;
                case 14:
                    if (providerClient14 == null)
                    {
                        iQx handler14 = new iQx(this);
                        providerClient14 = new iQj(handler14, r, this);
                        handler14.D(providerClient14);
                    }
                    ApplyFirewall(providerClient14);
                    providerClient14.jX(connectionSettings);
                    providerClient14.Pj(acceptedServerCertificate);
                    providerClient14.Jy(clientCertificate);
                    serverCertificate = providerClient14.BL();
                    providerClient14.B(account.B());
                    providerClient14.LE(account.J());
                    providerClient14.I(encryptionAlgorithm);
                    providerClient14.J(encryptionPassword.f());
                    providerClient14.w(encryptionIV.f());
                    providerClient14.c(encryptionKey.f());
                    providerClient14.e(overwrite);
                    ApplyLocalHost(providerClient14);
                    providerClient14.M(localFile);
                    providerClient14.h(startByte);
                    providerClient14.kO(tO());
                    break;
                case 4:
                    if (providerClient4 == null)
                    {
                        iQf handler4 = new iQf(this);
                        providerClient4 = new iQY(handler4, r, this);
                        handler4.L(providerClient4);
                    }
                    ApplyFirewall(providerClient4);
                    providerClient4.jX(connectionSettings);
                    providerClient4.Pj(acceptedServerCertificate);
                    providerClient4.Jy(clientCertificate);
                    serverCertificate = providerClient4.BL();
                    providerClient4.jS(authorization.f());
                    providerClient4.I(encryptionAlgorithm);
                    providerClient4.J(encryptionPassword.f());
                    providerClient4.w(encryptionIV.f());
                    providerClient4.c(encryptionKey.f());
                    providerClient4.M(localFile);
                    ApplyLocalHost(providerClient4);
                    providerClient4.e(overwrite);
                    providerClient4.h(startByte);
                    providerClient4.kO(tO());
                    break;
                case 7:
                    if (providerClient7 == null)
                    {
                        iQN handler7 = new iQN(this);
                        providerClient7 = new iYm(handler7, r);
                        handler7.D(providerClient7);
                    }
                    ApplyFirewall(providerClient7);
                    providerClient7.jX(connectionSettings);
                    providerClient7.Pj(acceptedServerCertificate);
                    providerClient7.Jy(clientCertificate);
                    serverCertificate = providerClient7.BL();
                    providerClient7.B(account.B());
                    providerClient7.LE(account.J());
                    providerClient7.I(encryptionAlgorithm);
                    providerClient7.J(encryptionPassword.f());
                    providerClient7.w(encryptionIV.f());
                    providerClient7.c(encryptionKey.f());
                    providerClient7.e(overwrite);
                    ApplyLocalHost(providerClient7);
                    providerClient7.M(localFile);
                    providerClient7.h(startByte);
                    providerClient7.kO(tO());
                    break;
                default:
                    throw new RBi(601, "The specified ServiceProvider is not supported.");
            }
        }

        /// <summary>
        /// Gives the client the current firewall only when its own differs. c(firewall.D()) runs on
        /// every call, before the comparison, including calls that then return early.
        /// </summary>
        private void ApplyFirewall(ikk client)
        {
            // Runs before the Equals check on every call.
            client.BT().c(firewall.D());
            if (client.BT().Equals(firewall))
            {
                return;
            }
            // On RBi code 211, an Info log is raised, WP is called as the log text announces, and
            // hi is retried outside any try, so a failure on the retry propagates. An RBi with any
            // other code is caught and not rethrown.
            try
            {
                client.hi(firewall);
            }
            catch (RBi ex)
            {
                if (ex.U() == 211)
                {
                    this.CA(1, "Firewall changed, disconnect the current connection", "Info");
                    client.WP();
                    client.hi(firewall);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as ApplyFirewall for localHost. Nothing happens when client.dea
        /// already equals it. Code 211 leads to a log, WP and a retry whose failure propagates, and
        /// other RBi codes are caught without rethrow.
        /// </summary>
        private void ApplyLocalHost(ikk client)
        {
            if (client.dea.Equals(localHost.f()))
            {
                return;
            }
            try
            {
                client.dt(localHost.f());
            }
            catch (RBi ex)
            {
                if (ex.U() == 211)
                {
                    this.CA(1, "LocalHost changed, disconnect the current connection", "Info");
                    client.WP();
                    client.dt(localHost.f());
                }
            }
        }

        /// <summary>
        /// Resolves fileName against remotePath, so "a.txt" with remotePath "/bucket/dir" becomes
        /// "/bucket/dir/a.txt". Providers 0, 7 and 8 split that path into bucket and key, require a
        /// non-empty bucket (604 otherwise), select the bucket through h and delete the key with
        /// Lh. The other providers take the full path.
        /// </summary>
        private void DeleteFileAt(string fileName)
        {
            RBx fullPath = new RBx();
            ResolveRemotePath(fileName, this.remotePath.f(), fullPath);
            switch (serviceProvider)
            {
                case 0:
                    RBx bucket0 = new RBx();
                    RBx key0 = new RBx();
                    // The true flag here gives the bucket-and-key form of the split. Elsewhere,
                    // false gives the parent-and-name form for providers 1, 3 and 4.
                    iAD.D(fullPath.f(), bucket0, key0, true);
                    RequireRemotePath(bucket0);
                    amazonS3Client.h(bucket0.f());
                    amazonS3Client.Lh(key0.f());
                    break;
                case 6:
                    azureBlobClient.f(fullPath.f());
                    break;
                case 11:
                    this.azureFileClient.K(fullPath.f());
                    break;
                case 12:
                    backblazeB2Client.q(fullPath.f());
                    break;
                case 1:
                    providerClient1.f(fullPath.f());
                    break;
                case 8:
                    RBx bucket8 = new RBx();
                    RBx key8 = new RBx();
                    iAD.D(fullPath.f(), bucket8, key8, true);
                    RequireRemotePath(bucket8);
                    digitalOceanClient.h(bucket8.f());
                    digitalOceanClient.Lh(key8.f());
                    break;
                case 2:
                    providerClient2.p(fullPath.f());
                    break;
                case 3:
                    googleDriveClient.p(fullPath.f());
                    break;
                case 9:
                    providerClient9.f(fullPath.f());
                    break;
                case 10:
                    providerClient10.e(fullPath.f());
                    break;
                case 13:
                    this.providerClient13.U(fullPath.f());
                    break;
                case 14:
                    providerClient14.p(fullPath.f());
                    break;
                case 4:
                    providerClient4.M(fullPath.f());
                    break;
                case 7:
                    RBx bucket7 = new RBx();
                    RBx key7 = new RBx();
                    iAD.D(fullPath.f(), bucket7, key7, true);
                    RequireRemotePath(bucket7);
                    providerClient7.h(bucket7.f());
                    providerClient7.Lh(key7.f());
                    break;
            }
        }

        /// <summary>
        /// These checks run before any path work. remoteFile must be set (604). A local file or
        /// stream is needed unless allowTransferEventOnly is true (611). With startByte 0, an
        /// existing local file needs overwrite (608).
        /// </summary>
        private void DownloadFile()
        {
            RBx fullPath = new RBx();
            if (remoteFile.n() == 0)
            {
                throw new RBi(604, "Please specify a remote file for download.");
            }
            if (!allowTransferEventOnly && localFile.s() == 0 && downloadStream == null)
            {
                throw new RBi(611, "Please specify a local file for download");
            }
            if (startByte == 0 && localFile.s() > 0 && LocalFileExists(localFile) && !overwrite)
            {
                throw new RBi(608, "LocalFile already exists and Overwrite is False.");
            }
            // A resume with StartByte greater than 0 needs the partial local file to exist. When
            // any encryption setting is non-empty this check is skipped. The same happens when no
            // local file is set.
            if (startByte > 0 && encryptionPassword.n() == 0 && encryptionKey.n() == 0 && encryptionIV.n() == 0 && localFile.s() > 0 && !LocalFileExists(localFile))
            {
                throw new RBi(611, "Local file does not exist and StartByte > 0.");
            }
            // Every provider first gets the stream, which may be null, through o and then the
            // download call with the resolved path.
            ResolveRemotePath(remoteFile.f(), this.remotePath.f(), fullPath);
            switch (serviceProvider)
            {
                case 0:
                    RBx bucket0 = new RBx();
                    RBx key0 = new RBx();
                    amazonS3Client.o(downloadStream);
                    iAD.D(fullPath.f(), bucket0, key0, true);
                    RequireRemotePath(bucket0);
                    amazonS3Client.h(bucket0.f());
                    amazonS3Client.LN(key0.f());
                    break;
                case 6:
                    azureBlobClient.o(downloadStream);
                    azureBlobClient.w(fullPath.f());
                    break;
                case 11:
                    this.azureFileClient.o(downloadStream);
                    this.azureFileClient.q(fullPath.f());
                    break;
                case 12:
                    backblazeB2Client.o(downloadStream);
                    backblazeB2Client.v(fullPath.f());
                    break;
                case 1:
                    providerClient1.o(downloadStream);
                    providerClient1.B(fullPath.f());
                    break;
                case 8:
                    RBx bucket8 = new RBx();
                    RBx key8 = new RBx();
                    digitalOceanClient.o(downloadStream);
                    iAD.D(fullPath.f(), bucket8, key8, true);
                    RequireRemotePath(bucket8);
                    digitalOceanClient.h(bucket8.f());
                    digitalOceanClient.LN(key8.f());
                    break;
                case 2:
                    providerClient2.o(downloadStream);
                    providerClient2.J(fullPath.f());
                    break;
                case 3:
                    googleDriveClient.o(downloadStream);
                    googleDriveClient.R(fullPath.f());
                    break;
                case 9:
                    providerClient9.o(downloadStream);
                    providerClient9.a(fullPath.f());
                    break;
                case 10:
                    providerClient10.o(downloadStream);
                    providerClient10.v(fullPath.f());
                    break;
                case 13:
                    this.providerClient13.o(downloadStream);
                    this.providerClient13.B(fullPath.f());
                    break;
                case 14:
                    providerClient14.o(downloadStream);
                    providerClient14.K(fullPath.f());
                    break;
                case 4:
                    providerClient4.o(downloadStream);
                    providerClient4.D(fullPath.f());
                    break;
                case 7:
                    RBx bucket7 = new RBx();
                    RBx key7 = new RBx();
                    providerClient7.o(downloadStream);
                    iAD.D(fullPath.f(), bucket7, key7, true);
                    RequireRemotePath(bucket7);
                    providerClient7.h(bucket7.f());
                    providerClient7.LN(key7.f());
                    break;
            }
        }

        /// <summary>
        /// Lists remotePath itself. Entries come back through the h callback, which collects only
        /// while currentAction is 7, so directoryList is cleared first to drop the previous
        /// listing.
        /// </summary>
        private void ListDirectory()
        {
            RBx path = new RBx();
            directoryList.Clear();
            path.f(this.remotePath.f());
            switch (serviceProvider)
            {
                case 0:
                    RBx bucket0 = new RBx();
                    RBx prefix0 = new RBx();
                    // For providers 0, 7 and 8, the path splits into bucket and prefix. An empty
                    // bucket, as with an empty remotePath at the root, calls RN instead of an
                    // object listing. Otherwise EL gets "/" only when frg is false, and a
                    // non-empty prefix gets a trailing "/", so "/bucket/dir" lists under "dir/".
                    iAD.D(path.f(), bucket0, prefix0, true);
                    if (bucket0.n() == 0)
                    {
                        amazonS3Client.RN();
                    }
                    else
                    {
                        amazonS3Client.h(bucket0.f());
                        if (!frg)
                        {
                            amazonS3Client.EL("/");
                        }
                        if (prefix0.n() > 0)
                        {
                            if (!prefix0.z("/"))
                            {
                                prefix0.f("/");
                            }
                            amazonS3Client.Ev(prefix0.f());
                            amazonS3Client.Li(true);
                        }
                        // RP runs at least once and repeats while base.T(ik()) is above 0. The
                        // finally block resets Ev, Li and EL, even when RP throws, so a later call
                        // on this client, such as the listing in DeleteDirectoryAt, doesn't
                        // inherit the prefix or "/" value.
                        try
                        {
                            do
                            {
                                amazonS3Client.RP();
                            }
                            while (base.T(amazonS3Client.ik()) > 0);
                        }
                        finally
                        {
                            amazonS3Client.Ev("");
                            amazonS3Client.Li(false);
                            amazonS3Client.EL("");
                        }
                    }
                    break;
                case 6:
                    // Providers 6, 9, 12, 13 and 14 take frg with the path. Providers 1, 2, 3, 4,
                    // 10 and 11 get only the path.
                    azureBlobClient.X(path.f(), frg);
                    break;
                case 11:
                    this.azureFileClient.w(path.f());
                    break;
                case 12:
                    backblazeB2Client.Vt(path.f(), frg);
                    break;
                case 1:
                    providerClient1.I(path.f());
                    break;
                case 8:
                    // Same bucket-and-prefix flow as provider 0, including the cleanup in finally.
                    RBx bucket8 = new RBx();
                    RBx prefix8 = new RBx();
                    iAD.D(path.f(), bucket8, prefix8, true);
                    if (bucket8.n() == 0)
                    {
                        digitalOceanClient.RN();
                    }
                    else
                    {
                        digitalOceanClient.h(bucket8.f());
                        if (!frg)
                        {
                            digitalOceanClient.EL("/");
                        }
                        if (prefix8.n() > 0)
                        {
                            if (!prefix8.z("/"))
                            {
                                prefix8.f("/");
                            }
                            digitalOceanClient.Ev(prefix8.f());
                            digitalOceanClient.Li(true);
                        }
                        try
                        {
                            do
                            {
                                digitalOceanClient.RP();
                            }
                            while (base.T(digitalOceanClient.ik()) > 0);
                        }
                        finally
                        {
                            digitalOceanClient.Ev("");
                            digitalOceanClient.Li(false);
                            digitalOceanClient.EL("");
                        }
                    }
                    break;
                case 2:
                    providerClient2.M(path.f());
                    break;
                case 3:
                    googleDriveClient.q(path.f());
                    break;
                case 9:
                    providerClient9.o(path.f(), frg);
                    break;
                case 10:
                    providerClient10.a(path.f());
                    break;
                case 13:
                    this.providerClient13.K(path.f(), frg);
                    break;
                case 14:
                    providerClient14.U(path.f(), frg);
                    break;
                case 4:
                    providerClient4.e(path.f());
                    break;
                case 7:
                    // Same bucket-and-prefix flow as provider 0, including the cleanup in finally.
                    RBx bucket7 = new RBx();
                    RBx prefix7 = new RBx();
                    iAD.D(path.f(), bucket7, prefix7, true);
                    if (bucket7.n() == 0)
                    {
                        providerClient7.RN();
                    }
                    else
                    {
                        providerClient7.h(bucket7.f());
                        if (!frg)
                        {
                            providerClient7.EL("/");
                        }
                        if (prefix7.n() > 0)
                        {
                            if (!prefix7.z("/"))
                            {
                                prefix7.f("/");
                            }
                            providerClient7.Ev(prefix7.f());
                            providerClient7.Li(true);
                        }
                        try
                        {
                            do
                            {
                                providerClient7.RP();
                            }
                            while (base.T(providerClient7.ik()) > 0);
                        }
                        finally
                        {
                            providerClient7.Ev("");
                            providerClient7.Li(false);
                            providerClient7.EL("");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Providers 0, 7 and 8 split the resolved path into bucket and key without requiring a
        /// bucket. An empty key calls Rk. Otherwise the key gets a trailing "/" and is written with
        /// LW, so "/bucket/new" writes key "new/" in bucket "bucket". Providers 1, 3 and 4 split
        /// into parent and name instead; the rest take the full path.
        /// </summary>
        private void CreateDirectoryAt(string directoryName)
        {
            RBx fullPath = new RBx();
            ResolveRemotePath(directoryName, this.remotePath.f(), fullPath);
            int provider = serviceProvider;
            switch (provider)
            {
                case 0:
                    RBx bucket0 = new RBx();
                    RBx key0 = new RBx();
                    iAD.D(fullPath.f(), bucket0, key0, true);
                    amazonS3Client.h(bucket0.f());
                    // An empty key means the path named only a bucket, so Rk is called on the
                    // bucket itself rather than LW on a key.
                    if (key0.n() == 0)
                    {
                        amazonS3Client.Rk();
                    }
                    else
                    {
                        if (!key0.z("/"))
                        {
                            key0.f("/");
                        }
                        amazonS3Client.LW(key0.f());
                    }
                    break;
                case 6:
                    azureBlobClient.I(fullPath.f());
                    break;
                case 11:
                    this.azureFileClient.a(fullPath.f());
                    break;
                case 12:
                    backblazeB2Client.e(fullPath.f());
                    break;
                case 1:
                    RBx parent1 = new RBx();
                    RBx name1 = new RBx();
                    // Providers 1, 3 and 4 split with false and pass parent and name separately.
                    iAD.D(fullPath.f(), parent1, name1, false);
                    providerClient1.Y(parent1.f(), name1.f());
                    break;
                case 8:
                    RBx bucket8 = new RBx();
                    RBx key8 = new RBx();
                    iAD.D(fullPath.f(), bucket8, key8, true);
                    digitalOceanClient.h(bucket8.f());
                    if (key8.n() == 0)
                    {
                        digitalOceanClient.Rk();
                    }
                    else
                    {
                        if (!key8.z("/"))
                        {
                            key8.f("/");
                        }
                        digitalOceanClient.LW(key8.f());
                    }
                    break;
                case 2:
                    providerClient2.g(fullPath.f());
                    break;
                case 3:
                    RBx parent3 = new RBx();
                    RBx name3 = new RBx();
                    iAD.D(fullPath.f(), parent3, name3, false);
                    googleDriveClient.J(parent3.f(), name3.f());
                    break;
                case 9:
                    providerClient9.h(fullPath.f());
                    break;
                case 10:
                    providerClient10.M(fullPath.f());
                    break;
                case 13:
                    this.providerClient13.L(fullPath.f());
                    break;
                case 14:
                    providerClient14.h(fullPath.f());
                    break;
                case 4:
                    RBx parent4 = new RBx();
                    RBx name4 = new RBx();
                    iAD.D(fullPath.f(), parent4, name4, false);
                    providerClient4.T(parent4.f(), name4.f());
                    break;
                case 7:
                    RBx bucket7 = new RBx();
                    RBx key7 = new RBx();
                    iAD.D(fullPath.f(), bucket7, key7, true);
                    providerClient7.h(bucket7.f());
                    if (key7.n() == 0)
                    {
                        providerClient7.Rk();
                    }
                    else
                    {
                        if (!key7.z("/"))
                        {
                            key7.f("/");
                        }
                        providerClient7.LW(key7.f());
                    }
                    break;
            }
            // remoteFile now holds the new directory's full path and stays set afterwards. A
            // following Bx uses it as the name mask, and an upload or download that doesn't set
            // remoteFile again targets it.
            remoteFile.q(fullPath.f());
        }

        /// <summary>
        /// For providers 0 and 8, an empty key empties the bucket page by page and then calls RV. A
        /// non-empty key gets a trailing "/", and only that single key goes to Lh. Provider 7 calls
        /// RV directly when the key is empty. The other providers take the full path.
        /// </summary>
        private void DeleteDirectoryAt(string directoryName)
        {
            RBx fullPath = new RBx();
            ResolveRemotePath(directoryName, this.remotePath.f(), fullPath);
            switch (serviceProvider)
            {
                case 0:
                    RBx bucket0 = new RBx();
                    RBx key0 = new RBx();
                    iAD.D(fullPath.f(), bucket0, key0, true);
                    amazonS3Client.h(bucket0.f());
                    // Deleting a bare bucket first lists it page by page, deletes each object
                    // listed, and then deletes the bucket.
                    if (key0.n() == 0)
                    {
                        // Each listed item's D value is passed to Lh, and listing repeats while
                        // base.T(ik()) is above 0.
                        try
                        {
                            do
                            {
                                // Each pass lists from the start, so every page is deleted once.
                                amazonS3Client.EY("");
                                amazonS3Client.RP();
                                for (int i = 0; i < amazonS3Client.iG().T(); i++)
                                {
                                    amazonS3Client.Lh(((iYG)amazonS3Client.iG().s(i)).D());
                                }
                            }
                            while (base.T(amazonS3Client.ik()) > 0);
                        }
                        finally
                        {
                            // Clearing EY again in finally leaves it empty after the loop, whether
                            // the loop ended normally or threw.
                            amazonS3Client.EY("");
                        }
                        // Runs only after the loop has finished without throwing.
                        amazonS3Client.RV();
                    }
                    else
                    {
                        // "/bucket/dir" becomes key "dir/" here, the same form that
                        // CreateDirectoryAt writes.
                        if (!key0.z("/"))
                        {
                            key0.f("/");
                        }
                        amazonS3Client.Lh(key0.f());
                    }
                    break;
                case 6:
                    azureBlobClient.p(fullPath.f());
                    break;
                case 11:
                    this.azureFileClient.p(fullPath.f());
                    break;
                case 12:
                    backblazeB2Client.n(fullPath.f());
                    break;
                case 1:
                    providerClient1.c(fullPath.f());
                    break;
                case 8:
                    RBx bucket8 = new RBx();
                    RBx key8 = new RBx();
                    iAD.D(fullPath.f(), bucket8, key8, true);
                    digitalOceanClient.h(bucket8.f());
                    if (key8.n() == 0)
                    {
                        try
                        {
                            do
                            {
                                // Each pass lists from the start, so every page is deleted once.
                                digitalOceanClient.EY("");
                                digitalOceanClient.RP();
                                for (int i = 0; i < digitalOceanClient.iG().T(); i++)
                                {
                                    digitalOceanClient.Lh(((iYG)digitalOceanClient.iG().s(i)).D());
                                }
                            }
                            while (base.T(digitalOceanClient.ik()) > 0);
                        }
                        finally
                        {
                            digitalOceanClient.EY("");
                        }
                        digitalOceanClient.RV();
                    }
                    else
                    {
                        if (!key8.z("/"))
                        {
                            key8.f("/");
                        }
                        digitalOceanClient.Lh(key8.f());
                    }
                    break;
                case 2:
                    providerClient2.v(fullPath.f());
                    break;
                case 3:
                    googleDriveClient.v(fullPath.f());
                    break;
                case 9:
                    providerClient9.U(fullPath.f());
                    break;
                case 10:
                    providerClient10.T(fullPath.f());
                    break;
                case 13:
                    this.providerClient13.a(fullPath.f());
                    break;
                case 14:
                    providerClient14.c(fullPath.f());
                    break;
                case 4:
                    providerClient4.B(fullPath.f());
                    break;
                case 7:
                    RBx bucket7 = new RBx();
                    RBx key7 = new RBx();
                    iAD.D(fullPath.f(), bucket7, key7, true);
                    providerClient7.h(bucket7.f());
                    if (key7.n() == 0)
                    {
                        // Provider 7 has no emptying loop before RV.
                        providerClient7.RV();
                    }
                    else
                    {
                        if (!key7.z("/"))
                        {
                            key7.f("/");
                        }
                        providerClient7.Lh(key7.f());
                    }
                    break;
            }
        }

        /// <summary>
        /// Renames remoteFile, resolved against remotePath, to newName. newName goes to the client
        /// unchanged and is never resolved against a path. Providers 0, 6, 8, 11 and 12 reject the
        /// call with 601.
        /// </summary>
        private void RenameFileTo(string newName)
        {
            RBx fullPath = new RBx();
            fullPath.q(newName);
            if (remoteFile.n() == 0)
            {
                throw new RBi(604, "Please specify a remote file for rename.");
            }
            // fullPath holds newName only for this check and is then cleared and refilled with the
            // resolved source path.
            if (fullPath.Ah("/"))
            {
                throw new RBi(601, "Renaming a file to a different path is not supported.");
            }
            fullPath.w();
            ResolveRemotePath(remoteFile.f(), this.remotePath.f(), fullPath);
            switch (serviceProvider)
            {
                case 0:
                    // The provider checks come after both precondition checks, so an empty
                    // remoteFile reports 604 even on these providers.
                    throw new RBi(601, "RenameFile is not supported for AmazonS3.");
                case 6:
                    throw new RBi(601, "RenameFile is not supported for AzureBlob.");
                case 11:
                    throw new RBi(601, "RenameFile is not supported for AzureFile.");
                case 12:
                    throw new RBi(601, "RenameFile is not supported for BackblazeB2.");
                case 1:
                    // Providers 1, 2, 3, 4 and 10 call q().h() on the client before renaming;
                    // providers 7, 9, 13 and 14 don't.
                    providerClient1.q().h();
                    providerClient1.L(fullPath.f(), newName);
                    break;
                case 8:
                    throw new RBi(601, "RenameFile is not supported for DigitalOcean.");
                case 2:
                    providerClient2.q().h();
                    providerClient2.a(fullPath.f(), newName);
                    break;
                case 3:
                    googleDriveClient.q().h();
                    googleDriveClient.g(fullPath.f(), newName);
                    break;
                case 9:
                    providerClient9.X(fullPath.f(), newName);
                    break;
                case 10:
                    providerClient10.q().h();
                    providerClient10.s(fullPath.f(), newName);
                    break;
                case 13:
                    this.providerClient13.q(fullPath.f(), newName);
                    break;
                case 14:
                    providerClient14.T(fullPath.f(), newName);
                    break;
                case 4:
                    providerClient4.q().h();
                    providerClient4.h(fullPath.f(), newName);
                    break;
                case 7:
                    RBx bucket7 = new RBx();
                    RBx key7 = new RBx();
                    // Provider 7 splits the source into bucket and key and needs a non-empty
                    // bucket, like its delete and download paths.
                    iAD.D(fullPath.f(), bucket7, key7, true);
                    RequireRemotePath(bucket7);
                    providerClient7.h(bucket7.f());
                    providerClient7.v(key7.f(), newName);
                    break;
            }
        }

        /// <summary>
        /// Requires remoteFile (604) and either a local file or uploadStream (611), then resolves
        /// remoteFile against remotePath. Every provider gets the stream through R and the value 0
        /// through h, the method that received startByte in PrepareProvider. How an existing item
        /// is handled differs per case.
        /// </summary>
        private void UploadFile()
        {
            RBx fullPath = new RBx();
            if (remoteFile.n() == 0)
            {
                throw new RBi(604, "Please specify a remote file for upload.");
            }
            if (localFile.s() == 0 && uploadStream == null)
            {
                throw new RBi(611, "Please specify a local file for upload.");
            }
            ResolveRemotePath(remoteFile.f(), this.remotePath.f(), fullPath);
            switch (serviceProvider)
            {
                case 0:
                    RBx bucket0 = new RBx();
                    RBx key0 = new RBx();
                    iAD.D(fullPath.f(), bucket0, key0, true);
                    RequireRemotePath(bucket0);
                    // h(0) comes before h(bucket), and the existence probe runs after both.
                    amazonS3Client.h(0);
                    amazonS3Client.h(bucket0.f());
                    // With overwrite false, a successful LM on the key counts as an existing item
                    // and fails with 608.
                    if (!overwrite)
                    {
                        bool exists0 = false;
                        try
                        {
                            // Any RBi from LM is taken to mean the item is absent, so the upload
                            // goes on.
                            amazonS3Client.LM(key0.f());
                            exists0 = true;
                        }
                        catch (RBi)
                        {
                        }
                        if (exists0)
                        {
                            throw new RBi(608, "Item with the same name already exists.");
                        }
                    }
                    amazonS3Client.R(uploadStream);
                    amazonS3Client.LW(key0.f());
                    break;
                // Providers 6 and 11 make no existence check here; they received overwrite through
                // e in PrepareProvider, like every client.
                case 6:
                    azureBlobClient.R(uploadStream);
                    azureBlobClient.h(0);
                    azureBlobClient.K(fullPath.f());
                    break;
                case 11:
                    this.azureFileClient.R(uploadStream);
                    this.azureFileClient.h(0);
                    this.azureFileClient.o(fullPath.f());
                    break;
                case 12:
                    backblazeB2Client.R(uploadStream);
                    backblazeB2Client.h(0);
                    // Providers 12, 9, 13 and 14 pass overwrite with the upload call itself.
                    backblazeB2Client.VW(fullPath.f(), overwrite);
                    break;
                case 1:
                    RBx parent1 = new RBx();
                    RBx name1 = new RBx();
                    // Provider 1 checks for the item with o. If it exists and overwrite is true,
                    // newVersionOnOverwrite chooses between a new version through X on the same
                    // path and deleting with f before uploading by parent and name. With overwrite
                    // false it fails with 608.
                    bool uploadNewVersion = false;
                    if (providerClient1.o(fullPath.f()))
                    {
                        if (overwrite)
                        {
                            if (newVersionOnOverwrite)
                            {
                                uploadNewVersion = true;
                            }
                            else
                            {
                                providerClient1.f(fullPath.f());
                            }
                        }
                        else
                        {
                            throw new RBi(608, "Item with the same name already exists.");
                        }
                    }
                    providerClient1.R(uploadStream);
                    providerClient1.h(0);
                    if (uploadNewVersion)
                    {
                        providerClient1.X(fullPath.f());
                    }
                    else
                    {
                        iAD.D(fullPath.f(), parent1, name1, false);
                        providerClient1.s(parent1.f(), name1.f());
                    }
                    break;
                case 8:
                    RBx bucket8 = new RBx();
                    RBx key8 = new RBx();
                    iAD.D(fullPath.f(), bucket8, key8, true);
                    RequireRemotePath(bucket8);
                    digitalOceanClient.h(0);
                    digitalOceanClient.h(bucket8.f());
                    if (!overwrite)
                    {
                        bool exists8 = false;
                        try
                        {
                            digitalOceanClient.LM(key8.f());
                            exists8 = true;
                        }
                        catch (RBi)
                        {
                        }
                        if (exists8)
                        {
                            throw new RBi(608, "Item with the same name already exists.");
                        }
                    }
                    digitalOceanClient.R(uploadStream);
                    digitalOceanClient.LW(key8.f());
                    break;
                // Providers 2, 10 and 4 probe only when overwrite is false; with overwrite true
                // they upload directly.
                case 2:
                    if (!overwrite)
                    {
                        if (providerClient2.R(fullPath.f()))
                        {
                            throw new RBi(608, "Item with the same name already exists.");
                        }
                    }
                    providerClient2.R(uploadStream);
                    providerClient2.h(0);
                    providerClient2.Y(fullPath.f());
                    break;
                case 3:
                    RBx parent3 = new RBx();
                    RBx name3 = new RBx();
                    // Provider 3 always probes with T. An existing item is deleted with p before
                    // upload when overwrite is true and fails with 608 otherwise.
                    if (googleDriveClient.T(fullPath.f()))
                    {
                        if (overwrite)
                        {
                            googleDriveClient.p(fullPath.f());
                        }
                        else
                        {
                            throw new RBi(608, "Item with the same name already exists.");
                        }
                    }
                    googleDriveClient.R(uploadStream);
                    googleDriveClient.h(0);
                    iAD.D(fullPath.f(), parent3, name3, false);
                    googleDriveClient.v(parent3.f(), name3.f());
                    break;
                case 9:
                    providerClient9.R(uploadStream);
                    providerClient9.h(0);
                    providerClient9.e(fullPath.f(), overwrite);
                    break;
                case 10:
                    if (!overwrite)
                    {
                        if (providerClient10.D(fullPath.f()))
                        {
                            throw new RBi(608, "Item with the same name already exists.");
                        }
                    }
                    providerClient10.R(uploadStream);
                    providerClient10.h(0);
                    providerClient10.n(fullPath.f());
                    break;
                case 13:
                    this.providerClient13.R(uploadStream);
                    this.providerClient13.h(0);
                    this.providerClient13.s(fullPath.f(), overwrite);
                    break;
                case 14:
                    providerClient14.R(uploadStream);
                    providerClient14.h(0);
                    providerClient14.p(fullPath.f(), overwrite);
                    break;
                case 4:
                    RBx parent4 = new RBx();
                    RBx name4 = new RBx();
                    if (!overwrite)
                    {
                        if (providerClient4.L(fullPath.f()))
                        {
                            throw new RBi(608, "Item with the same name already exists.");
                        }
                    }
                    providerClient4.R(uploadStream);
                    providerClient4.h(0);
                    iAD.D(fullPath.f(), parent4, name4, false);
                    providerClient4.n(parent4.f(), name4.f());
                    break;
                case 7:
                    RBx bucket7 = new RBx();
                    RBx key7 = new RBx();
                    iAD.D(fullPath.f(), bucket7, key7, true);
                    RequireRemotePath(bucket7);
                    providerClient7.h(0);
                    providerClient7.h(bucket7.f());
                    if (!overwrite)
                    {
                        bool exists7 = false;
                        try
                        {
                            providerClient7.LM(key7.f());
                            exists7 = true;
                        }
                        catch (RBi)
                        {
                        }
                        if (exists7)
                        {
                            throw new RBi(608, "Item with the same name already exists.");
                        }
                    }
                    providerClient7.R(uploadStream);
                    providerClient7.LW(key7.f());
                    break;
            }
        }

        /// <summary>
        /// Guards RunAction and v(value). It throws 143 whenever currentAction isn't 0.
        /// </summary>
        private void CheckNotBusy()
        {
            if (this.currentAction != 0)
            {
                throw new RBi(143, "Busy performing current action");
            }
        }

        /// <summary>
        /// Applied to the bucket piece from iAD.D on providers 0, 7 and 8 for delete, download,
        /// rename and upload. CreateDirectoryAt, DeleteDirectoryAt and ListDirectory don't call it.
        /// </summary>
        private void RequireRemotePath(RBx path)
        {
            if (path.n() == 0)
            {
                throw new RBi(604, "RemotePath must be specified.");
            }
        }

        /// <summary>
        /// Builds the full remote path into result. An empty name leaves result empty, and a name
        /// starting with "/" is kept as it is. Otherwise basePath gets a leading "/" if it lacks
        /// one, then "/" and the name follow. For example, name "a.txt" with basePath "bucket/dir"
        /// gives "/bucket/dir/a.txt", and with an empty basePath gives "/a.txt".
        /// </summary>
        private void ResolveRemotePath(string name, string basePath, RBx result)
        {
            result.q(name);
            if (result.n() > 0)
            {
                if (result.Af("/"))
                {
                    return;
                }
                result.q(basePath);
                if (result.n() > 0 && !result.Af("/"))
                {
                    result.q("/");
                    result.f(basePath);
                }
                result.f("/");
                result.f(name);
            }
        }

        /// <summary>
        /// True only when w() is true on an RBz built from the file's p() value.
        /// </summary>
        private bool LocalFileExists(RBO file)
        {
            bool exists = false;
            if (new RBz(file.p()).w())
            {
                exists = true;
            }
            return exists;
        }

        /// <summary>
        /// Rewrites value in place using dateFormat. An empty value or an empty dateFormat leaves
        /// it unchanged. Otherwise the text is parsed with iGj.D against the patterns in fqs and
        /// then formatted with dateFormat.
        /// </summary>
        private void FormatDate(RBx value)
        {
            RBx format = new RBx();
            format.q(dateFormat.f());
            if (value.n() > 0 && format.n() > 0)
            {
                iGj date = new iGj(iGj.D(value.f(), fqs, true));
                // For every provider except 1, a value ending in "Z" has date.L() passed to date.z
                // before formatting.
                if (serviceProvider != 1 && value.z("Z"))
                {
                    int offset = date.L();
                    date.z(offset);
                }
                value.q(date.Y(dateFormat.f()));
            }
        }

        /// <summary>
        /// Compares a listing name with the mask in remoteFile through RBU.f; ignoreCase comes from
        /// ignoreFileMaskCasing.
        /// </summary>
        private bool MatchesMask(RBx name, RBx mask, bool ignoreCase)
        {
            return RBU.f(name.f(), mask.f(), ignoreCase);
        }

        /// <summary>
        /// Clears parts before filling it and skips empty pieces, so "/a//b/" yields [a, b].
        /// Leading, trailing and doubled separators leave no empty segments.
        /// </summary>
        private void SplitPath(string path, string separator, RBP parts)
        {
            parts.e();
            string[] pieces = RHz.IJ(path, separator);
            for (int i = 0; i < pieces.Length; i++)
            {
                if (pieces[i].Length > 0)
                {
                    parts.p(pieces[i]);
                }
            }
        }

        /// <summary>
        /// Listing callback from the clients. A null fileName is matched as empty text but stored
        /// and raised as null.
        /// </summary>
        public void h(string fileName, bool isDirectory, long size, string modifiedTime, string fileId)
        {
            RBx name = new RBx();
            if (fileName != null)
            {
                name.q(fileName);
            }
            // Entries are kept only during a listing. Each is checked against remoteFile as a mask
            // unless remoteFile is empty, gets its time passed through FormatDate, is added to
            // directoryList as an iQz with fileId, and is then raised through Cu with the
            // formatted time.
            if (this.currentAction == 7)
            {
                if (remoteFile.n() == 0 || MatchesMask(name, remoteFile, ignoreFileMaskCasing))
                {
                    RBx formattedTime = new RBx();
                    formattedTime.q(modifiedTime);
                    FormatDate(formattedTime);
                    modifiedTime = formattedTime.f();
                    iQz entry = new iQz(fileName, modifiedTime, isDirectory, size, fileId);
                    directoryList.T(entry);
                    Cu(fileName, isDirectory, size, modifiedTime);
                }
            }
        }

        /// <summary>
        /// These iYl callbacks from the clients forward to this object's own raising methods, which
        /// pass them on to eventSink.
        /// </summary>
        public void qK(int value)
        {
            this.Cj(value);
        }

        public void R(int errorCode, string description)
        {
            FG(errorCode, description);
        }

        public void v(int logLevel, string message, string logType)
        {
            this.CA(logLevel, message, logType);
        }

        public void n(int direction, long bytesTransferred, long totalBytes, int percentDone)
        {
            Cx(direction, bytesTransferred, totalBytes, percentDone);
        }

        /// <summary>
        /// The accept array is passed on as the same reference, so a value the sink writes into it
        /// is visible to the calling client.
        /// </summary>
        public void e(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
            t(certEncoded, certSubject, certIssuer, status, accept);
        }

        public void qp(string message)
        {
            t(message);
        }

        public void qA(int value)
        {
            CZ(value);
        }

        /// <summary>
        /// When allowTransferEventOnly is set, dy is called on the current provider's client before
        /// the transfer event is raised; otherwise only Ci runs.
        /// </summary>
        public void s(int direction, long bytesTransferred, int percentDone, byte[] text)
        {
            if (allowTransferEventOnly)
            {
                switch (serviceProvider)
                {
                    case 0:
                        amazonS3Client.dy();
                        break;
                    case 6:
                        azureBlobClient.dy();
                        break;
                    case 11:
                        this.azureFileClient.dy();
                        break;
                    case 12:
                        backblazeB2Client.dy();
                        break;
                    case 1:
                        providerClient1.dy();
                        break;
                    case 8:
                        digitalOceanClient.dy();
                        break;
                    case 2:
                        providerClient2.dy();
                        break;
                    case 3:
                        googleDriveClient.dy();
                        break;
                    case 9:
                        providerClient9.dy();
                        break;
                    case 10:
                        providerClient10.dy();
                        break;
                    case 13:
                        this.providerClient13.dy();
                        break;
                    case 14:
                        providerClient14.dy();
                        break;
                    case 4:
                        providerClient4.dy();
                        break;
                    case 7:
                        providerClient7.dy();
                        break;
                }
            }
            Ci(direction, bytesTransferred, percentDone, text);
        }

        /// <summary>
        /// Raising methods: each forwards to eventSink when one is set and does nothing otherwise.
        /// </summary>
        public void Cu(string fileName, bool isDirectory, long size, string modifiedTime)
        {
            if (eventSink != null)
            {
                eventSink.Cu(fileName, isDirectory, size, modifiedTime);
            }
        }

        public void Cj(int value)
        {
            if (eventSink != null)
            {
                eventSink.Cj(value);
            }
        }

        /// <summary>
        /// Overrides the base FG without calling it, so errors go only to eventSink.
        /// </summary>
        public override void FG(int errorCode, string description)
        {
            if (eventSink != null)
            {
                eventSink.FG(errorCode, description);
            }
        }

        public void CA(int logLevel, string message, string logType)
        {
            if (eventSink != null)
            {
                eventSink.CA(logLevel, message, logType);
            }
        }

        public void Cx(int direction, long bytesTransferred, long totalBytes, int percentDone)
        {
            if (eventSink != null)
            {
                eventSink.Cx(direction, bytesTransferred, totalBytes, percentDone);
            }
        }

        public void t(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
            if (eventSink != null)
            {
                eventSink.t(certEncoded, certSubject, certIssuer, status, accept);
            }
        }

        public void t(string message)
        {
            if (eventSink != null)
            {
                eventSink.t(message);
            }
        }

        public void CZ(int value)
        {
            if (eventSink != null)
            {
                eventSink.CZ(value);
            }
        }

        public void Ci(int direction, long bytesTransferred, int percentDone, byte[] text)
        {
            if (eventSink != null)
            {
                eventSink.Ci(direction, bytesTransferred, percentDone, text);
            }
        }

        /// <summary>
        /// Input patterns that FormatDate passes to iGj.D when parsing times reported by the
        /// clients. The array is static, so all instances share it.
        /// </summary>
        public static string[] fqs = new string[]
        {
            "yyyy-MM-dd'T'HH:mm:ss.SSS'Z'",
            "yyyy-MM-dd'T'HH:mm:ss.fff'Z'",
            "yyyy-MM-dd'T'HH:mm:ss.SS'Z'",
            "yyyy-MM-dd'T'HH:mm:ss.ff'Z'",
            "yyyy-MM-dd'T'HH:mm:ss.S'Z'",
            "yyyy-MM-dd'T'HH:mm:ss.f'Z'",
            "yyyy-MM-dd'T'HH:mm:ss'Z'",
            "yyyy-MM-dd'T'HH:mm:sszzzz",
            "yyyy-MM-dd HH:mm:ss",
            "yyyyMMdd HH:mm:ss",
            "E, dd MMM yyyy HH:mm:ss z",
            "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'"
        };

        /// <summary>
        /// Reset puts this value into dateFormat, so listing times are reformatted unless the
        /// DateFormat setting is emptied.
        /// </summary>
        private const string DefaultDateFormat = "yyyy-MM-dd'T'HH:mm:ss";

        private const string RfcDateFormat = "DDD, dd MMM yyyy HH:mm:ss";

        private const string ZonedDateFormat = "yyyy-MM-ddTHH:mm:ssGGGG";

        private const string IsoDateFormat = "yyyy-MM-ddTHH:mm:ss";

        private const string IsoDateFormatTenths = "yyyy-MM-ddTHH:mm:ss.x";

        private const string IsoDateFormatHundredths = "yyyy-MM-ddTHH:mm:ss.xx";

        private const string IsoDateFormatMillis = "yyyy-MM-ddTHH:mm:ss.xxx";
    }
}
