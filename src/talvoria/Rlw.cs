/*
 * Manages a zip archive: it holds archive-wide options, loads the entry list from a path, a stream
 * or an in-memory byte array, and writes, appends to, deletes from or updates the archive. kF
 * opens an RHT reader in kqy, and LoadEntries rebuilds base.G from it with one RlP per entry. bb,
 * uR and uo rewrite the archive through that reader or through an RHx on the path. kC builds a
 * writer in krq and calls Vj per item, which hands the item's values to G to write one entry. kon
 * moves between 0, 1 and 2 around these operations, with 2 set before every write or rewrite, and
 * QZ reads or writes options by name.
 */
namespace talvoria {
    internal class Rlw : RDV, RAT {
        
        /// <summary>
        /// The constant representing the DEFLATE compression method.
        /// </summary>
        public const int C = 0;

        /// <summary>
        /// The constant representing the PPMD compression method.
        /// </summary>
        public const int kqx = 1;

        /// <summary>
        /// The constant representing the BZIP2 compression method.
        /// </summary>
        public const int W = 2;

        public const int d = 3;

        /// <summary>
        /// The object used to read and modify the zip file.
        /// </summary>
        protected internal RHT kqy;

        /// <summary>
        /// In-memory archive from uc, dropped by iy. While it is non-empty and Q is null, kF reads
        /// from it instead of P, and bb and uR report errors 121 and 122.
        /// </summary>
        private byte[] archiveBytes;

        internal bool krb;

        /// <summary>
        /// Checked in kC: with a non-empty archive password and a stream output (kou or base.E), a
        /// false value leads to error 106.
        /// </summary>
        internal bool s;

        /// <summary>
        /// uw copies it into every current item; G uses it only when the archive password is
        /// non-empty, and the per-item value otherwise.
        /// </summary>
        internal bool krc;

        private bool ignoreVersion = false;

        /// <summary>
        /// With encryption 0, true makes G call entry.s(true) instead of ComputeCrc, which would
        /// read the whole source once before writing it.
        /// </summary>
        private bool useFileModifiedByte = false;

        private bool inheritPermissions;

        /// <summary>
        /// Archive comment: J maps null to empty, kC hands it to the writer through bt, and
        /// LoadEntries replaces it with reader.kyd.
        /// </summary>
        protected internal string kra = "";

        /// <summary>
        /// Never null, because w maps null to empty; G and kC test for an empty string to decide
        /// whether the archive password applies.
        /// </summary>
        private string password = "";

        /// <summary>
        /// In G it replaces the per-item algorithm when password is non-empty; 0 selects the
        /// checksum path instead of entry.z.
        /// </summary>
        private int encryptionAlgorithm = 0;

        private int subAllocSize = 64;

        private int maximumModelOrder = 16;

        private long startingOffset = 0;

        private int blockSize = 9;

        /// <summary>
        /// When false, kC leaves krq open and sets StateOpen, so the next kC call runs mU instead
        /// of building a writer, and Pr and closing are not done yet.
        /// </summary>
        private bool closeArchiveAfterCompress = true;

        private int compressState = StateIdle;

        private int compressionMethod;

        /// <summary>
        /// When true, kC calls iZ(true) on the writer and G calls entry.T(true) on each entry,
        /// whatever the sizes.
        /// </summary>
        private bool forceZip64 = false;
        private bool useIbm437Encoding = false;
        /// <summary>
        /// Set by LoadEntries and cleared by ky; uo reports error 116 without it, and Nv runs kF
        /// first when it is false.
        /// </summary>
        private bool scanned = false;

        private bool enableDeleteFileEvents = false;

        private bool usePlatformCompressionApi = false;

        private bool alternateScan = false;

        /// <summary>
        /// Writer shared by kC and Vj; kept across kC calls while compressState is StateOpen, and
        /// set to null after closing.
        /// </summary>
        internal RHN krq;

        /// <summary>
        /// Passes this chunk, P and the running total base.y to the four-argument J, which G also
        /// calls per chunk, without data, for RHO and RHx outputs.
        /// </summary>
        public void Qd(byte[] data, int offset, int count) {
            J(data, count, this.P, base.y);
        }

        /// <summary>
        /// Sets the starting offset of the archive.
        /// </summary>
        /// <param name="offset">The offset at which to start processing.</param>
        public void v(long offset) {
            startingOffset = offset;
        }

        /// <summary>
        /// Returns the starting offset for processing.
        /// </summary>
        /// <returns></returns>
        public long I() {
            return startingOffset;
        }

        /// <summary>
        /// Gets whether permissions are inherited.
        /// </summary>
        /// <returns></returns>
        public bool g() {
            return inheritPermissions;
        }

        /// <summary>
        /// Sets whether permissions are inherited.
        /// </summary>
        /// <param name="value"></param>
        public void e(bool value) {
            inheritPermissions = value;
        }

        /// <summary>
        /// Returns the password.
        /// </summary>
        /// <returns></returns>
        public string p() {
            return password;
        }

        /// <summary>
        /// Sets the password used for all entries.
        /// </summary>
        /// <param name="str"></param>
        public virtual void w(string str) {
            // Null becomes empty, and each item already in base.G receives the value through
            // RDP.uo, so loaded items follow the archive password.
            password = str ?? "";

            // Update zip entries
            for (int i = 0; i < base.G.T(); i++) {
                ((RDP)base.G.s(i)).uo(password);
            }

        }

        /// <summary>
        /// Property to get whether we are including deletes in our progress event.
        /// </summary>
        public bool Y() {
            return enableDeleteFileEvents;
        }

        /// <summary>
        /// Gets whether we are closing the archive after compression.
        /// </summary>
        public bool w() {
            return closeArchiveAfterCompress;
        }

        /// <summary>
        /// Sets whether we are closing the archive after compression. By
        /// default, the archive will always be closed after compressing.
        /// </summary>
        public void c(bool value) {
            closeArchiveAfterCompress = value;
        }

        /// <summary>
        /// The compression method that will be used to compress zip archive files. 
        /// </summary>
        public int q() {
            return compressionMethod;
        }

        /// <summary>
        /// The compression method that will be used to compress zip archive files. 
        /// </summary>
        public void D(int value) {
            compressionMethod = value;
        }

        /// <summary>
        /// The value of the SubAllocSize parameter for the PPMd compression method.
        /// </summary>
        public int R() {
            return subAllocSize;
        }

        /// <summary>
        /// Sets the value of the SubAllocSize for the PPMd compression method.
        /// </summary>
        public void R(int value) {
            subAllocSize = value;
        }

        /// <summary>
        /// The value of the MaximumModelOrder parameter for the PPMd compression method.
        /// </summary>
        public int v() {
            return maximumModelOrder;
        }

        /// <summary>
        /// The value of the MaximumModelOrder parameter for the PPMd compression method.
        /// </summary>
        public void o(int value) {
            maximumModelOrder = value;
        }

        /// <summary>
        /// Gets the encryption algorithm used with the password.
        /// </summary>
        public int c() {
            return encryptionAlgorithm;
        }

        /// <summary>
        /// Sets the encryption algorithm used with the password.
        /// </summary>
        public void M(int value) {
            encryptionAlgorithm = value;
        }

        /// <summary>
        /// The comment for the zip archive.
        /// </summary>
        public string o() {
            return kra;
        }

        /// <summary>
        /// The comment for the zip archive.
        /// </summary>
        public void J(string comment) {
            // Null is stored as empty, so kC and bb can pass the comment to bt without a null
            // check.
            if (comment == null) {
                comment = "";
            }

            kra = comment;
        }

        public RCi L() {
            return base.G;
        }

        protected internal override void kN() {
            // LoadEntries calls this once per entry after clearing base.G and then fills the new
            // item by the loop index.
            base.G.Add(new RlP());
        }

        /// <summary>
        /// Encodes the password with the specified encoding.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private byte[] EncodePassword(string text) {
            // Empty text gives an empty array; otherwise RHz.Hf is used when x is empty and RHz.Id
            // with x when it is not. iO sends the result to the reader.
            if (text.Equals("")) {
                return new byte[0];
            }
            if (x.Equals("")) {
                return RHz.Hf(text);
            }
            return RHz.Id(text, x);
        }

        /// <summary>
        /// This property specifies whether the file being archived will
        /// be taken as text.
        /// </summary>
        public void uv(bool value) {
            krb = value;
        }

        /// <summary>
        /// This property specifies whether the file being archived will
        /// be taken as text.
        /// </summary>
        public bool T() {
            return krb;
        }

        public void ue(bool value) {
            this.s = value;
        }

        public bool K() {
            return this.s;
        }

        /// <summary>
        /// Option to automatically generate a unique key for
        /// each aes-encrypted zip entry.
        /// </summary>
        public void uw(bool value) {
            // Every current item gets the value through RDP.c; items added afterwards do not
            // receive it from here.
            krc = value;
            for (int index = 0; index < base.G.T(); index++) {
                ((RDP)base.G.s(index)).c(value);
            }
        }

        /// <summary>
        /// Option to automatically generate a unique key for
        /// each aes-encrypted zip entry.
        /// </summary>
        public bool z() {
            return krc;
        }

        /// <summary>
        /// This method wraps the base method to clear out the cached data.
        /// </summary>
        public override void iy(string str) {
            // Dropping the bytes makes kF, when Q is null, read from the path again rather than
            // from an older in-memory archive.
            base.iy(str);
            archiveBytes = null;
        }

        /// <summary>
        /// Sets the contents of an in-memory archive to scan.
        /// </summary>
        public void uc(byte[] data) {
            // Error 125 is reported while busy. After base.T() and RDf.v() the bytes are kept and
            // P is emptied, so kC finds no archive file and kF, while Q is null, reads these bytes
            // if they are non-empty.
            if (((RDf)this).T()) {
                e(125, "Component is busy.");
            }
            try {
                base.T();
                ((RDf)this).v();
                archiveBytes = data;
                this.P = "";
            } catch (System.IO.IOException ioe) {
                T(ioe);
            }
        }

        /// <summary>
        /// Sets a part of the given bytes as the contents of an in-memory archive to scan.
        /// </summary>
        public void B(byte[] data, int offset, int count) {
            uc(RHz.D(data, offset, count));
        }

        public byte[] bI() {
            if (archiveBytes == null) {
                return RHH.kzw;
            }
            return archiveBytes;
        }

        /// <summary>
        /// Each branch matches a name with setting.w; when setting.T() holds it returns the value
        /// as text, otherwise it stores a value from setting.U(), D(), Y() or e(). Unlisted names
        /// go to base.QZ, and stores return an empty string.
        /// </summary>
        protected internal override string QZ(RHB setting) {
            if (setting.w("StartingOffset")) {
                if (setting.T()) {
                    return I() + "";
                } else {
                    v(setting.Y());
                }

            } else if (setting.w("markastext")) {
                if (setting.T()) {
                    return T() + "";
                } else {
                    uv(setting.U());
                }
            } else if (setting.w("writetoprogressevent")) {
                if (setting.T()) {
                    return JJ() + "";
                } else {
                    base.c(setting.U());
                }
            } else if (setting.w("enablestreamingencryption")) {
                if (setting.T()) {
                    return K() + "";
                }
                ue(setting.U());
            } else if (setting.w("aesgenerateuniquekeys")) {
                if (setting.T()) {
                    return z() + "";
                } else {
                    uw(setting.U());
                }
            } else if (setting.w("ignoreversion")) {
                if (setting.T()) {
                    return ignoreVersion + "";
                } else {
                    ignoreVersion = setting.U();
                }
            } else if (setting.w("Files.CompressionLevel")) {
                // Files.* names act on one item: setting.s() gives its position in base.G, and the
                // item is cast to RlP.
                if (setting.T() && setting.s() < base.G.T()) {
                    return ((RlP)base.G.s(setting.s())).q() + "";
                } else {
                    ((RlP)base.G.s(setting.s())).z(setting.D());
                }
            } else if (setting.w("Files.Salt")) {
                if (setting.T() && setting.s() < base.G.T()) {
                    byte[] salt = ((RlP)base.G.s(setting.s())).Dt();
                    // Reading returns the item's Dt() through RHz.HD(RHz.h(8, ...)); Dt() is also
                    // the salt Vj and bb pass to G. Writing hands RHz.g(8, RHz.Ho(text)) to the
                    // item's Nv.
                    return RHz.HD(RHz.h(8, salt));
                } else {
                    byte[] newSalt = RHz.g(8, RHz.Ho(setting.e()));
                    ((RlP)base.G.s(setting.s())).Nv(newSalt);
                }
            } else if (setting.w("UseFileModifiedByte")) {
                if (setting.T()) {
                    return useFileModifiedByte + "";
                } else {
                    useFileModifiedByte = setting.U();
                }
            } else if (setting.w("InheritPermissions")) {
                if (setting.T()) {
                    return inheritPermissions + "";
                } else {
                    inheritPermissions = setting.U();
                }
            } else if (setting.w("CompressionMethod")) {
                if (setting.T()) {
                    return q() + "";
                } else {
                    this.D(setting.D());
                }
            } else if (setting.w("SubAllocSize")) {
                if (setting.T()) {
                    return this.R() + "";
                } else {
                    this.R(setting.D());
                }
            } else if (setting.w("MaximumModelOrder")) {
                if (setting.T()) {
                    return v() + "";
                } else {
                    o(setting.D());
                }
            } else if (setting.w("BlockSize")) {
                if (setting.T()) {
                    return blockSize + "";
                } else {
                    blockSize = setting.D();
                }
            } else if (setting.w("CloseArchiveAfterCompress")) {
                if (setting.T()) {
                    return w() + "";
                } else {
                    c(setting.U());
                }
            } else if (setting.w("Files.FileHash")) {
                if (setting.T() && setting.s() < base.G.T()) {
                    // Read-only: a write, or a read with an out-of-range position, returns an
                    // empty string.
                    return ((RlP)base.G.s(setting.s())).Dy();
                }
            } else if (setting.w("forceZip64Format")) {
                if (setting.T()) {
                    return forceZip64 + "";
                } else {
                    forceZip64 = setting.U();
                }
            } else if (setting.w("usePlatformCompressionApi")) {
                if (setting.T()) {
                    return usePlatformCompressionApi + "";
                } else {
                    usePlatformCompressionApi = setting.U();
                }
            } else if (setting.w("EnableDeleteFileEvents")) {
                if (setting.T()) {
                    return enableDeleteFileEvents + "";
                } else {
                    enableDeleteFileEvents = setting.U();
                }
            } else if (setting.w("VerifyPassword")) {
                // Read-only; the position goes to Nv, where a negative value checks every entry.
                if (setting.T()) {
                    int index = setting.s();
                    return Nv(index) + "";
                }
            } else if (setting.w("UseIBM437AsDefaultEncoding")) {
                if (setting.T()) {
                    return useIbm437Encoding + "";
                } else {
                    useIbm437Encoding = setting.U();
                }
            } else {
                return base.QZ(setting);
            }
            return "";
        }
        
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Rlw(object caller, object setting) : base(setting) {
            // The caller is kept in kop only when it is an RAB; X asks it for passwords through
            // mG, and bb gives the same kop to its temporary instance.
            if (caller is RAB) {
                kop = (RAB)caller;
            }
        }
        
        /// <summary>
        /// Returns the CRC of the data at the indicated location.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        private long ComputeCrc(string filePath, RCD inputStream) {
            // Reads RDf.f-byte chunks until EF returns -1 and returns the Ax() of an ifR fed with
            // them. A path is opened with RCH and closed with tG; a passed stream is moved back
            // with dP(-total) so G can read it again for the data, e.g. dP(-10000) after 10,000
            // bytes. A stream whose Au() is false gives RBi 106.
            byte[] buffer = new byte[RDf.f];
            int read = 0;
            ifR crc = new ifR();
            
            if (inputStream == null) {
                RCH file = new RCH(filePath);
                while ((read = file.EF(buffer, 0, RDf.f)) != -1) {
                    crc.EP(buffer, 0, read);
                }
                file.tG();
            } else {
                long total = 0;
                while ((read = inputStream.EF(buffer, 0, RDf.f)) != -1) {
                    total += read;
                    crc.EP(buffer, 0, read);
                }
                inputStream.dP(-total);
                if (!inputStream.Au()) {
                    throw new RBi(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
                }
            }
            
            return crc.Ax();
        }

        public RHR G(string entryName, string filePath, int attributes, string entryComment, RCD inputStream, long modifiedTime, RHN output, int encryption, string entryPassword, bool uniqueKeys, int level, bool readFromFile, byte[] salt) {
            // Only RHO and RHx outputs get a progress call per chunk; the RHU writers from kC get
            // none.
            bool reportProgress = ((output is RHO) || (output is RHx));
            
            // Get zip entry of file
            RHR entry = new RHR(entryName);
            
            // Get Modified Data and time
            if (inputStream != null || (!readFromFile)) {
                // A passed stream, or readFromFile false, uses modifiedTime; otherwise RBz.v() of
                // the file supplies the time.
                entry.Tf(modifiedTime);
            } else {
                entry.Tf(new RBz(filePath).v());
            }
                
            // Get Attributes
            entry.TQ(attributes);
            
            entry.Tj(entryComment);
            
            entry.Tc(T());
            
            // Setup compress method
            if (iR(filePath) || ((attributes & 16) == 16)) {
                // This is a directory, just set up zero length
                entry.n(0);
                // Directory branch, taken when iR holds for the path or attribute bit 16 is set:
                // method 0, zero sizes and a header only; nothing is read, hashed or encrypted,
                // and output.Py is not called.
                entry.Tu(10);
                entry.o(0L);
                entry.f(0L);
                // Write Header
                output.bC(entry);
            } else {
            
                if (level < 0) {
                    level = ((RDf)this).D;
                }
                entry.g(level);
                
                
                // Level 0 stores with method 0 whatever compressionMethod is. Otherwise zip method
                // ids are used: 8 for Deflate, the only one that also passes the level to
                // output.bF, 98 for PPMd and 12 for BZip2; level 6 with kqx gives 98 and no bF
                // call.
                if (level == 0) {
                    entry.n(0);
                    entry.Tu(10);
                } else {
                    if (compressionMethod == C) {
                        // Set Compress method to Deflate in CompressHeader
                        entry.n(8);
                        output.bF(level);
                    } else if (compressionMethod == kqx) {
                        // Set Compress method to PPMd in CompressHeader
                        entry.n(98);
                    } else if (compressionMethod == W) {
                        // Set Compress method to BZip2 in CompressHeader
                        entry.n(12);
                    }
                }
                
                // Either password turns encryption on, and the archive password wins: with
                // password empty and entryPassword "k1", the entry uses "k1", uniqueKeys and
                // encryption; with password set it uses password, krc and encryptionAlgorithm.
                // entry.Tn(x) and the salt are applied in both cases.
                if ((password.Equals("") == false) || (entryPassword.Equals("") == false)) {
                    entry.Tn(x);
                    entry.Ty(password.Equals("") ? entryPassword : password);
                    entry.a(true);
                    entry.TT(password.Equals("") ? uniqueKeys : krc);
                    entry.Th(salt);
                    // Other settings
                    encryption = password.Equals("") ? encryption : encryptionAlgorithm;
                    // Algorithm 0 takes the checksum path: ComputeCrc reads the whole source
                    // before any data is written, unless useFileModifiedByte sets entry.s(true)
                    // instead. Other values go to entry.z.
                    if (encryption == 0) {
                        if (!useFileModifiedByte) {
                            entry.c(ComputeCrc(filePath, inputStream));
                        } else {
                            entry.s(true);
                        }
                    } else {
                        entry.z(encryption);
                    }
                }
                
                // Sources above 4,200,000,000 bytes, a margin under the 4 GiB (4,294,967,296-byte)
                // classic limit, get entry.T(true); a 4,300,000,000-byte file sets it, a
                // 4,100,000,000-byte one only with forceZip64. The file-length test also runs when
                // a passed stream is smaller.
                if (inputStream != null && inputStream.A.Length > 4200000000L) {
                    entry.T(true);
                } else if (new RBz(filePath).t > 4200000000L) {
                    entry.T(true);
                }
                
                if (forceZip64) {
                    entry.T(true);
                }
                
                // Write compress header
                output.bC(entry);
                
                // With no stream and readFromFile true the file is opened here; with neither, only
                // the header is written.
                if (inputStream == null && readFromFile) {
                    inputStream = new RCH(filePath);
                }
                
                if (inputStream != null) {
                    System.Security.Cryptography.HashAlgorithm hash = null;
                    
                    // Unless RHz.Lx(base.L()) holds, Yx.jU builds a HashAlgorithm from that text;
                    // a YV there becomes RBi 300.
                    if (!RHz.Lx(base.L())) {
                        try {
                            hash = Yx.jU(base.L());
                        } catch (YV) {
                            throw new RBi(300, "Not supported hash algorithm:" + base.L());
                        }
                    }
                    
                    byte[] buffer = new byte[RDf.f];
                    int read = 0;
                    
                    try {
                        byte[] hashOutput = new byte[RDf.f];
                        // Reads RDf.f-byte chunks until EF returns -1 or ((RDf)this).l is set.
                        // Each chunk adds to base.y, which runs across entries and which bb resets
                        // to 0, and is hashed, written through output.EN and followed by kk(0).
                        while (((read = inputStream.EF(buffer, 0, RDf.f)) != -1) && !((RDf)this).l) {
                            base.y = base.y + read;
        
                            if (reportProgress) {
                                J(null, 0, P, base.y);
                            }
                            
                            if ((read > 0) && (hash != null)) {
                                try {
                                    hash.TransformBlock(buffer, 0, read, hashOutput, 0);
                                } catch (YV ex) {
                                    throw new RBi(301, "Error computing hash:" + RBi.U(ex));
                                }
                            }
                            output.EN(buffer, 0, read);
                            kk(0);
                        }
                        
                        // The empty final block completes the hash so hash.Hash can be stored on
                        // the entry; YV errors here or in TransformBlock become RBi 301.
                        if (hash != null) {
                            try {
                                hash.TransformFinalBlock(RHH.kzw, 0, 0);
                            } catch (YV ex) {
                                throw new RBi(301, "Error computing hash:" + RBi.U(ex));
                            }
                            
                            entry.K(hash.Hash);
                        }
                    } finally {
                        // The source is closed here whether the caller passed it or it was opened
                        // above, so a caller cannot reuse it afterwards.
                        inputStream.tG();
                    }
                }
                
                // Returns null when l is set, before output.Py; Vj and bb test the same flag
                // before using the result.
                if (((RDf)this).l) {
                    return null;
                }
                // Close current file
                output.Py();
            }
            return entry;
        }
        
        /// <summary>
        /// Before G writes item index into output, the caller may skip the item or replace its
        /// password, and a directory path gets its attributes; afterwards the entry results go back
        /// into the item.
        /// </summary>
        protected internal virtual void Vj(int index, RHN output) {
            
            // K(path, index) gives the first decision; B gets it in a one-element array and may
            // change it, and true skips the item entirely.
            bool[] skip = new bool[]{K(((RDP)base.G.v(index)).DN(), index)};
            B(index, skip);
            if (skip[0]) {
                // The user ignored an error on a bad file,
                // so continue with the next one.
                return;
            }
            
            if ((((RDP)base.G.v(index)).DG() == null) && iR(((RDP)base.G.v(index)).DN())) {
                int directoryAttributes = K(new RBz(((RDP)base.G.v(index)).DN()), true);
                ((RDP)base.G.v(index)).D(directoryAttributes);
            }
            
            int attributes = ((RDP)base.G.v(index)).R();
            string entryPassword = ((RDP)base.G.v(index)).Di();
            
            // Null becomes empty so the comparison after X works; a password from X is used for
            // this call and not stored on the item.
            if (entryPassword == null) {
                entryPassword = "";
            }
            
            string[] passwords = new string[]{entryPassword};
            X(index, passwords);
            if (!entryPassword.Equals(passwords[0])) {
                entryPassword = passwords[0];
            }
            
            // Arguments follow G's parameter order from the item's own values, with the time
            // passed through RBB.D.
            RHR entry = G(((RDP)base.G.v(index)).w(), ((RDP)base.G.v(index)).DN(), attributes, ((RDP)base.G.v(index)).K(), ((RDP)base.G.v(index)).DG(), RBB.D(((RDP)base.G.v(index)).a()), output, ((RDP)base.G.v(index)).DC(), entryPassword, ((RDP)base.G.s(index)).v(), ((RDP)base.G.s(index)).q(), ((RDP)base.G.s(index)).D(), ((RDP)base.G.s(index)).Dt());
            
            // G returns null when l is set, so results are copied back, and sL called, only
            // otherwise.
            if (!((RDf)this).l) {
                ((RDP)base.G.s(index)).uv(entry.K());
                ((RDP)base.G.v(index)).J(entry.U());
                ((RDP)base.G.v(index)).uw(entry.g());
                ((RDP)base.G.v(index)).w(true);
                ((RDP)base.G.v(index)).Nc(entry.n());
                sL(index);
            }
        }
        
        /// <summary>
        /// This method determines whether or not the input entryName is
        /// the name of an entry in the archive.
        /// </summary>
        /// <param name="entryName"></param>
        /// <returns></returns>
        public bool uD(string entryName) {
            // string.Equals makes the match exact and case-sensitive; bb calls this on an instance
            // loaded from the existing archive.
            for (int index = 0; index < base.G.T(); index++) {
                if (((RDP)base.G.v(index)).w().Equals(entryName)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method appends the specified files to the end of the archive.
        /// </summary>
        public void bb() {
            // Appends items of base.G to the archive at P. Errors are reported for a busy
            // component, an in-memory or streamed archive, an empty path, or a path whose RBz.w()
            // is false.
            if (((RDf)this).T()) {
                e(125, "Component is busy.");
            }
            if (archiveBytes != null && archiveBytes.Length > 0) {
                e(121, "Append not supported for in-memory archives.");
            } else if (Q != null) {
                e(121, "Append not supported for streamed archives.");
            } else if (P.Length == 0) {
                e(121, "Append not supported for in-memory archives.");
            } else if (new RBz(P).w() == false) {
                e(119, "A valid archive filename must be specified.");
            }
            bool closed = false;
            try {
            
                // A separate Rlw sharing kop loads the archive's current entries, so name checks
                // below compare against the archive while base.G keeps the items to add.
                Rlw existing = new Rlw(kop, new object());
                existing.e(g());
                ((RDV)existing).e(base.Y());
                existing.iy(Jd());
                
                if (((RDf)this).T()) {
                    e(125, "Component is busy.");
                }
                
                // Both branches open an RHx on P with a compressor from bg and load it into
                // existing; the second also sets kon to 1.
                if (kon == 1 && !kqy.B()) {
                    kqy = new RHx(P, bg(), x, kop);
                    existing.LoadEntries(kqy);
                } else {
                    kon = 1;
                    kqy = new RHx(P, bg(), x, kop);
                    existing.LoadEntries(kqy);
                }
                
                // added holds one flag per item and replaced one per archive entry (kqy.kye); U
                // and base.y restart at 0.
                bool[] added = new bool[base.G.T()];
                bool[] replaced = new bool[kqy.kye];
                bool hasReplaced = false;
                int addCount = 0;
                ((RDf)this).U = 0L;
                base.y = 0L;
                for (int index = 0; index < base.G.T(); index++) {
                    added[index] = false;
                    if (base.D(index)) {
                        continue;
                    }
                    RDP file = (RDP)base.G.v(index);
                    
                    bool include;
                    // An item with f() false, no stream and RHz.Lx true for its path gets
                    // e(false); a name ending in / or \ then gains attribute bit 16, which G
                    // treats as a directory, and a time of 0 becomes RBB.B(RBH.B()). Other items
                    // get e(true).
                    if (!file.f() && RHz.Lx(file.DN()) && file.DG() == null) {
                        file.e(false);
                        if (file.w().EndsWith("/", System.StringComparison.Ordinal) || file.w().EndsWith("\\", System.StringComparison.Ordinal)) {
                            file.D(file.R() | 16);
                        }
                        if (file.a() == 0L) {
                            long time = RBH.B();
                            time = RBB.B(time);
                            file.o(time);
                        }
                    } else {
                        file.e(true);
                    }
                    include = !file.D();
                    // When f() is false and K(path, index) is false, a name absent from the
                    // archive is included; a clash goes to T, which may rename it through newName
                    // or allow overwriting, starting from kot.
                    if (!file.f() && !K(file.DN(), index)) {
                        if (existing.uD(file.w()) == false) {
                            include = true;
                        } else {
                            string name = file.w();
                            string[] newName = new string[]{
                                    name
                            };
                            bool[] overwrite = new bool[]{
                                    kot
                            };
                            
                            T(newName, overwrite);
                            bool renamed = !(name.Equals(newName[0]));
                            bool overwriteFile = overwrite[0];
                            if (overwriteFile || renamed) {
                                // A rename wins over overwriting, and overwriting flags only the
                                // first archive entry with that name.
                                if (renamed) {
                                    include = true;
                                    file.M(newName[0]);
                                } else if (overwriteFile) {
                                    include = true;
                                    for (int entryIndex = 0; entryIndex < kqy.kye; entryIndex++) {
                                        if (name.Equals(kqy.v(entryIndex).X())) {
                                            replaced[entryIndex] = true;
                                            break;
                                        }
                                    }
                                    hasReplaced = true;
                                }
                            }
                        }
                        if (!include) {
                            B("File already exists in the archive.", 133, index, file.w());
                        }
                    }
                    
                    if (include) {
                        // Each included item adds its size to U, from its stream's A.Length or
                        // DD(), for the 4,200,000,000-byte test below.
                        added[index] = true;
                        if (file.DG() != null) {
                            ((RDf)this).U = ((RDf)this).U + file.DG().A.Length;
                        } else {
                            ((RDf)this).U = ((RDf)this).U + file.DD();
                        }
                        addCount++;
                    }
                }
                
                // Flagged entries go through kqy.s with kon at 2, as uR does with its selection;
                // the reader is then closed and an RHx reopened on P so appending works on the
                // rewritten file.
                if (hasReplaced) {
                    kon = 2;
                    kqy.s(replaced, existing);
                    bj();
                    kqy = new RHx(P, bg(), x, kop);
                    kon = 1;
                }
                
                if (addCount > 0) {
                    // Update the archive comment
                    ((RHx)kqy).bt(o());
                    // The large-archive format is switched on when the file plus the new data
                    // could pass about 4 GiB. It is also switched on when the existing entries plus
                    // the new ones pass 65534, which is near the 65535-entry limit of the classic
                    // format.
                    if (new RBz(P).t + ((RDf)this).U > 4200000000L) {
                        ((RHx)kqy).iZ(true);
                    }
                    if (existing.L().T() + addCount > 65534) {
                        ((RHx)kqy).iZ(true);
                    }
                    kon = 2;
                    for (int index = 0; index < base.G.T(); index++) {
                        if (!added[index]) {
                            continue;
                        }
                        bool[] skip = new bool[1];
                        B(index, skip);
                        if (skip[0]) {
                            continue;
                        }
                        RDP file = (RDP)base.G.v(index);
                        int attributes = file.R();
                        
                        // Appended entries get an empty comment, unlike Vj, which passes the
                        // item's K(); the result is not used.
                        G(file.w(), file.DN(), attributes, "", file.DG(), RBB.D(file.a()), (RHx)kqy, file.DC(), file.Di(), file.v(), file.q(), file.D(), file.Dt());
                        
                        if (!((RDf)this).l) {
                            file.w(true);
                            sL(index);
                        }
                    }
                    
                    if (((RDf)this).l) {
                        ((RHx)kqy).B();
                    } else {
                        ((RHx)kqy).Pr();
                    }
                }
                
                bj();
                closed = true;
                kon = 0;
                
                // kF reloads the entries so base.G reflects the archive after the append, unless l
                // is set.
                if (!((RDf)this).l) {
                    kF();
                }
                
                ((RDf)this).l = false;
                return;
            } catch (System.IO.IOException ioe) {
                T(ioe);
                return;
            } finally {
                // A kon of 2 left by an exit during a rewrite returns to 0; a 1 from reopening the
                // reader is kept.
                if (kon != 1) {
                    kon = 0;
                }
                if (closed == false) {
                    try {
                        bj();
                    } catch (System.IO.IOException ioe) {
                        T(ioe);
                    }
                }
            }
        }

        /// <summary>
        /// Delete files from the archive.
        /// </summary>
        /// <param name="filter"></param>
        public void uR(string filter) {
            // Reloads the entries, then marks each item whose name passes I(name, filter, false)
            // and fails I(name, koe, false), and hands the marks to kqy.s with kon at 2. The marks
            // are indexed like base.G, which is why kF runs first.
            if (((RDf)this).T()) {
                e(125, "Component is busy.");
            }
            if (archiveBytes != null && archiveBytes.Length > 0) {
                e(122, "Delete not supported for in-memory archives.");
            }
            try {
                kF();
                // Reopen the archive for delete
                kqy.Y();
                kon = 2;
                bool[] selected = new bool[base.G.T()];
                for (int index = 0; index < base.G.T(); index++) {
                    selected[index] = I(((RDP)base.G.v(index)).w(), filter, false) && !I(((RDP)base.G.v(index)).w(), koe, false);
                }
                kqy.s(selected, this);
                kon = 1;
                if (!((RDf)this).l) {
                    kF();
                }
                
                ((RDf)this).l = false;
            } catch (System.IO.IOException ioe) {
                T(ioe);
            }
        }
        
        /// <summary>
        /// Update files in the archive.
        /// </summary>
        public void uo(string filter) {
            // Items are cloned before kF because LoadEntries clears and rebuilds base.G, which
            // would drop pending item values; kqy.J gets the copies with a selection built as in
            // uR.
            if (((RDf)this).T()) {
                e(125, "Component is busy.");
            }
            if (archiveBytes != null && archiveBytes.Length > 0) {
                e(122, "Delete not supported for in-memory archives.");
            }
            if (scanned == false) {
                e(116, "Please scan the archive first before updating.");
            }
            try {
                RCi files = new RCi();
                for (int index = 0; index < base.G.T(); index++) {
                    try {
                        // For RlP items Clone is MemberwiseClone, a shallow copy; if Clone throws,
                        // the item itself is kept.
                        files.Add(((RDP)base.G.s(index)).Clone());
                    } catch (System.Exception) {
                        files.Add(((RDP)base.G.s(index)));
                    }
                }
                kF();
                // Reopen the archive for update
                kqy.Y();
                kon = 2;
                bool[] selected = new bool[base.G.T()];

                for (int index = 0; index < base.G.T(); index++) {
                    selected[index] = I(((RDP)base.G.v(index)).w(), filter, false) && !I(((RDP)base.G.v(index)).w(), koe, false);
                }
                kqy.J(selected, files, this);
                kon = 1;
                if (!((RDf)this).l) {
                    kF();
                }
                
                ((RDf)this).l = false;
            } catch (System.IO.IOException ioe) {
                T(ioe);
            }
        }
        
        /// <summary>
        /// Sets the stream holding the archive.
        /// </summary>
        /// <param name="stream"></param>
        public void uM(RCD stream) {
            // kF reads from this stream ahead of archiveBytes and P; bb reports error 121 while it
            // is set.
            Q = stream;
        }
        
        /// <summary>
        /// This method returns the stream holding the archive. If an archive
        /// is not streamed, the method will return null.
        /// </summary>
        public RCD bF() {
            return Q;
        }
        
        /// <summary>
        /// Sets the output stream used instead of the archive file.
        /// </summary>
        public void uJ(RCD stream) {
            base.E = stream;
        }

        /// <summary>
        /// This method returns a compressor for the selected compression method.
        /// </summary>
        public RlA bg() {
            // PPMd gets RlB(maximumModelOrder, subAllocSize), BZip2 gets RlQ(blockSize), and C or
            // any other value gets RQs. bb passes the result to each RHx and kC to its writer.
            RlA compressor;
            switch (compressionMethod) {
                case C:
                    compressor = new RQs();
                    break;
                case kqx:
                    compressor = new RlB(v(), R());
                    break;
                case W:
                    compressor = new RlQ(blockSize);
                    break;
                default:
                    compressor = new RQs();
                    break;
            }

            return compressor;
        }
        
        /// <summary>
        /// In the idle state kC needs kl() to be true, builds the writer and applies the offset,
        /// comment and large-format flags; in StateOpen it calls mU and reuses krq. Then Vj runs
        /// for each item flagged in base.l.
        /// </summary>
        public override void kC() {
            try {
                if (compressState == StateIdle) {
                    if (kl() == false) {
                        return;
                    }
                
                    kon = 2;
                    RBz archiveFile = P.Equals("") ? null : new RBz(P);

                    RlA compressor = bg();
                
                    // With base.E set, the writer is an RHU over it, getting this only when kou
                    // holds; without it, kou gives an RHU over nothing when P is empty or over an
                    // RCB on the file, and otherwise an RHO over an RBQ opened "rw".
                    if (kou && base.E != null)  {
                        krq = new RHU(base.E, compressor, x, this);
                    } else if (base.E != null) {
                        krq = new RHU(base.E, compressor, x, null);
                    } else if (kou && archiveFile == null) {
                        krq = new RHU(null, compressor, x, this);
                    } else if (kou) {
                        krq = new RHU(new RCB(archiveFile), compressor, x, this);
                    } else {
                        krq = new RHO(new RBQ(archiveFile, "rw"), compressor, x);
                    }
                
                    krq.bW(I());
                    krq.bl(true);
                    krq.bt(kra);
                
                    // The large format is requested when U passes 4,200,000,000 bytes, when
                    // forceZip64 is on, or with 65,534 or more items.
                    if (((RDf)this).U > 4200000000L || forceZip64) {
                        krq.iZ(true);
                    }
                
                    if (base.G.T() >= 65534) {
                        krq.iZ(true);
                    }
                
                    // An archive password with a stream output (kou or base.E) needs s, or error
                    // 106 is reported.
                    if (password.Equals("") == false) {
                        if (kou || base.E != null) {
                            if (s == false) {
                                this.e(106, "Streaming not supported while encrypting zip files.");
                            }
                        }
                    }
                    
                    if (w() == false) {
                        compressState = StateOpen;
                    }
                
                } else {
                    mU();
                }
                
                for (int index = 0; index < base.G.T(); index++) {
                    // Unflagged items are skipped, and once ((RDf)this).l is set the rest are
                    // skipped too.
                    if (!base.l[index] || ((RDf)this).l) {
                        continue;
                    }
                    Vj(index, krq);
                }
                
                // Pr runs unless l is set; the writer is closed only when base.E is null or base.o
                // holds, so a caller's stream otherwise stays open.
                if (w()) {
                    if (!((RDf)this).l) {
                        krq.Pr();
                    }
                    if (base.E == null || base.o) {
                        krq.tG();
                    }
                    krq = null;
                    compressState = StateIdle;
                }
            } catch (System.Exception ex) {
                // A failure resets compressState, closes the writer under the same rule while
                // ignoring errors, and sets kon to 0. IOException goes to T, RBi is rethrown, and
                // anything else becomes RBi 700, e.g. "Unknown exception type
                // (InvalidOperationException): " plus RBi.U of it.
                compressState = StateIdle;
                try {
                    if (base.E == null || base.o) {
                        if (krq != null) {
                            krq.tG();
                        }
                    }
                } catch (System.Exception) {
                }
                kon = 0;
                if (ex is System.IO.IOException) {
                    T((System.IO.IOException)ex);
                } else {
                    if (ex is RBi) {
                        throw ((RBi)ex);
                    }
                    string typeName = ex.GetType().Name;
                    string message = "Unknown exception type (" + typeName + "): " + RBi.U(ex);
                    throw new RBi(700, message);
                }
            }
            kon = 0;
            // With l set, new RBz(P).q() is called with its errors ignored, and ky resets the
            // options.
            if (((RDf)this).l) {
                try {
                    new RBz(P).q();
                } catch (System.Exception) {
                }
                ky();
            }
        }
        
        /// <summary>
        /// When RHz.Lx(x) is false, x is returned unchanged; otherwise IBM437 is chosen if
        /// useIbm437Encoding is on, else x. Every RHT in kF gets this name.
        /// </summary>
        private string GetEncodingName() {
            if (!RHz.Lx(x)) {
                return x;
            }
            if (useIbm437Encoding) {
                return "IBM437";
            }
            return x;
        }
        
        /// <summary>
        /// Replaces base.G with one RlP per reader entry, in reader order, filled from the entry
        /// and the archive password, then takes kyd as the comment and sets scanned. bb calls it on
        /// a separate instance, leaving this one's list alone.
        /// </summary>
        private void LoadEntries(RHT reader) {
            base.G.Clear();
            for (int index = 0; index < reader.kye; index++) {
                RHR entry = reader.v(index);
                kN();
                ((RDP)base.G.v(index)).o(RBB.B(entry.Xg()));
                ((RDP)base.G.v(index)).M(sB(entry.X()).Replace('\u00A0', '\u00E1'));
                ((RDP)base.G.v(index)).ue(ss(entry.X()).Replace('\u00A0', '\u00E1'));
                ((RDP)base.G.v(index)).J(entry.U());
                ((RDP)base.G.v(index)).uw(entry.g());
                ((RDP)base.G.v(index)).D(entry.XS());
                ((RDP)base.G.v(index)).R(entry.Xn());
                ((RDP)base.G.v(index)).uo(password);
                ((RDP)base.G.v(index)).uM(entry.q());
                ((RDP)base.G.v(index)).uv(entry.K());
                if (entry.T()) {
                    ((RDP)base.G.v(index)).uc(entry.z());
                } else {
                    ((RDP)base.G.v(index)).uc(0);
                }
                ((RDP)base.G.v(index)).w(true);
            }
            kra = reader.kyd;
            scanned = true;
        }
        
        /**
         * Opens the zip file and reads its entries.
         */
        public override void kF() {
            // The old reader is closed first. The source is Q if set, else non-empty archiveBytes,
            // else P, where empty gives error 119. Any exception empties base.G, calls RDf.v() and
            // goes to T.
            if (((RDf)this).T()) {
                e(125, "Component is busy.");
            }
        
            kon = 1;
            
            try {
                if (kqy != null) bj();
                
                if (Q != null) {
                    kqy = new RHT(Q, GetEncodingName(), kop, ignoreVersion);
                } else if (archiveBytes == null || archiveBytes.Length == 0) {
                    if (P.Equals("")) {
                        e(119, "A valid archive filename must be specified.");
                    }
                    kqy = new RHT(P, GetEncodingName(), kop, ignoreVersion);
                } else {
                    kqy = new RHT(archiveBytes, GetEncodingName(), kop, ignoreVersion);
                }
                
                if (alternateScan) {
                    kqy.e();
                }
                
                kqy.J(usePlatformCompressionApi);
                LoadEntries(kqy);
                kqy.U();
            } catch (System.Exception exc) {
                base.G.Clear();
                ((RDf)this).v();
                T(exc);
            }
        }
        
        /// <summary>
        /// An item's non-empty password is encoded and sent through kqy.T; ir and Nv call this
        /// before opening entry data.
        /// </summary>
        protected internal override void iO(int index) {
            string entryPassword = ((RDP)base.G.s(index)).Di();
            if (!entryPassword.Equals("")) {
                kqy.T(EncodePassword(entryPassword));
            }
        }

        protected internal override void kt() {
            kqy.Y();
        }

        /// <summary>
        /// Reads the archive into memory.
        /// </summary>
        protected internal override void kW() {
            kqy.U();
        }
        
        protected internal void bj() {
            if (kqy != null) {
                kqy.D();
            }
        }
        
        /// <summary>
        /// Directory entries (attribute bit 16) only create their folder, and only with koo and a
        /// non-empty item path. File entries go through v with the stream from kqy.c(index); then,
        /// with koo and a path, base.s gets the target and the item's attributes.
        /// </summary>
        protected internal override void ir(int index) {
            try {
                if ((kqy.v(index).XS() & 16) != 0) {
                    if ((((RDP)base.G.v(index)).DN().Length > 0) && koo) {
                        // this is a subdirectory.
                        string path = base.W + ((RDP)base.G.v(index)).DN();
                        // A path outside the target reports error 112 before anything is created;
                        // a path for which both RBz.w() and bS() return false reports 113.
                        if (!IsInsideTarget(path)) {
                            e(112, "Can't create directory " + path + ": the path lies outside the target directory.");
                        }
                        if (!new RBz(path).w() && !new RBz(path).bS()) {
                            e(113, "Failed to create necessary directories.");
                        }
                    }
                } else {
                    if (v(((RDP)base.G.v(index)).DN(), ((RDP)base.G.v(index)).w(), kqy.c(index), kqy.v(index).Xg(), index)) {
                        if (!((RDf)this).l) {
                            if (koo) {
                                if (!((RDP)base.G.v(index)).DN().Equals("")) {
                                    RBz target = new RBz(base.W + ((RDP)base.G.v(index)).DN());
                                    base.s(target, ((RDP)base.G.v(index)).R());
                                }
                            }
                        }
                    }
                }
            } catch (System.IO.IOException ioe) {
                T(ioe);
            } catch (RBi ex) {
                // RBi 105 asks the caller through X: an empty answer rethrows, while a non-empty
                // one is stored on the item, sent by iO and retried through ir, so each further
                // 105 asks again.
                if (ex.U() == 105) {
                    // A password is required
                    string[] passwords = new string[]{""};
                    X(index, passwords);
                    if (passwords[0].Length == 0) {
                        // No password was supplied
                        throw ex;
                    } else {
                        // Retry with the supplied password.
                        // If the password is incorrect an exception will be raised.
                        ((RDP)base.G.s(index)).uo(passwords[0]);
                        iO(index);
                        ir(index);
                    }
                } else {
                    throw ex;
                }
            }
        }
        
        protected internal override void kO() {
            if (kqy != null) {
                bj();
            }
        }

        /// <summary>
        /// After base.ky, w("") also clears every loaded item's password; comment, text flag,
        /// offset, scan state, platform option, forceZip64, delete events and writer state reset,
        /// while options such as compressionMethod and the PPMd values stay.
        /// </summary>
        public override void ky() {
            base.ky();
            w("");
            J("");
            uv(false);
            startingOffset = 0;
            scanned = false;
            usePlatformCompressionApi = false;
            forceZip64 = false;
            enableDeleteFileEvents = false;
            compressState = StateIdle;
        }
        
        /// <summary>
        /// A negative index checks every entry, otherwise only that one, e.g. 3 checks entry 3. For
        /// each entry where entry.q() holds, iO sends its password and kqy.c is called; the first
        /// exception makes the result false and ends the loop. Streams are closed ignoring errors,
        /// and kqy.U() runs at the end.
        /// </summary>
        public bool Nv(int index) {
            bool valid = true;
            if (!scanned) {
                kF();
            }
            try {
                kqy.Y();
                for (int entryIndex = 0; entryIndex < kqy.kya.Length; entryIndex++) {
                    if (index < 0 || index == entryIndex) {
                        iO(entryIndex);
                        RHR entry = kqy.kya[entryIndex];
                        
                        if (entry.q()) {
                            RCD stream = null;
                            try {
                                try {
                                    stream = kqy.c(entryIndex);
                                } catch (System.Exception) {
                                    valid = false;
                                    break;
                                }
                            } finally {
                                if (stream != null) {
                                    try {
                                        stream.tG();
                                    } catch (System.Exception) {
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (System.Exception) {
            } finally {
                try {
                    kqy.U();
                } catch (System.Exception) {
                }
            }
            return valid;
        }
        
        /// <summary>
        /// With no RAB caller, passwords is left as it was.
        /// </summary>
        public void X(int index, string[] passwords) {
            if (kop != null && (kop is RAB)) {
                ((RAB)kop).mG(index, passwords);
            }
        }
        
        private static int StateIdle = 0;
        private static int StateOpen = 1;
    }
}
