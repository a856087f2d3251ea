using System;
using System.IO;
using System.Text;
namespace talvoria
{
    // class Core implements data members and methods common
    // to the compression classes. The data members
    // are generally either properties or data used by
    // subclasses.
    internal abstract class RDf : iGH
    {
        // constants used by compress state variable
        protected internal const int W = 0;
        /// <summary>
        /// Compress states: 0 and 1 are idle, 2 is compressing and 3 is extracting.
        /// </summary>
        protected internal const int kol = 1;
        protected internal const int kom = 2;
        protected internal const int p = 3;

        protected internal long d = 0;
        protected internal int kon = 0;
        protected internal bool l = false;
        protected internal RCD E = null; // for streaming w/o temporary files
        protected internal RCD Q = null; // for streaming w/o temporary files
        protected internal bool u; // used by Tar header processing
        protected internal bool G; // checks for file locks on a file

        //events
        internal RAs kop;
        // internal utility

        protected internal abstract void kO();

        protected internal bool T()
        {
            // Busy means compressing (2) or extracting (3); methods that change settings refuse to
            // run then.
            return kon == 2 || kon == 3;
        }

        // public properties

        public bool J()
        {
            return this.V;
        }
        public bool M()
        {
            return l;
        }

        protected internal const char koq = '/';
        protected internal bool X = false; // Default answer of the error listener (B): go on past a file error?
        protected internal bool r = false; // Allow overwriting of existing readonly files?
        protected internal bool kou = false; // Write data to progress event?
        protected internal bool S = true;  // Automatically delete file on abort
        protected internal bool o = true;  // Automatically close streams after compression
        protected internal bool I = true;  // Automatically close streams after extraction
        protected internal long y; // num of current bytes uncompressed
        protected internal long U; // total num in archive
        protected internal bool koo = true; // Write files to disk?
        protected internal string x = ""; // Encoding to use when reading/writing file names
        protected internal bool V = true; // Specifies if we preserve time stamps on Extract
        protected internal string A = ""; // Digest algorithm to use when digesting zipped/extracted files
        protected internal bool kot = true; // Overwrite existing files? Default answer of the overwrite listener (Qm, RDQ, Rlw); Rfx sets it from Overwrite
        protected internal int D = 4; // COMPRESSION_LEVEL_DEFAULT
        protected internal string P = "";

        public RDf(object owner)
            : base(owner)
        {
            this.kO(0);
        }

        // method to obtain true file attributes
        protected internal int K(RBz file, bool isDirectory)
        {
            return this.QS(file, isDirectory, true);
        }

        protected internal int L(RBz file)
        {
            return this.QS(file, false, false);
        }

        /// <summary>
        /// Builds DOS style flags: read-only 1, hidden 2, system 4, directory 16, archive 32.
        /// </summary>
        protected internal int QS(RBz file, bool isDirectory, bool directoryKnown)
        {
            int attributes = 0;
            bool directory;
            // When the caller does not know, the file itself is asked whether it is a directory.
            if (!directoryKnown) {
                isDirectory = file.bp();
            }
            directory = isDirectory;
            if (directory) {
                attributes = attributes | 16;
            }
            FileAttributes fileAttributes = new FileInfo(file.bb()).Attributes;
            if ((fileAttributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                attributes = attributes | 2;
            if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                attributes = attributes | 1;
            if ((fileAttributes & FileAttributes.Archive) == FileAttributes.Archive)
                attributes = attributes | 32;
            if ((fileAttributes & FileAttributes.System) == FileAttributes.System)
                attributes = attributes | 4;
            return attributes;
        }

        protected internal void s(RBz file, int attributes)
        {
            file.B((FileAttributes)attributes); // no translation needed AFAIK
        }

        // pseudo-properties
        public bool Y()
        {
            return koo;
        }
        public void s(bool writeToFile)
        {
            koo = writeToFile;
        }

        public string L()
        {
            return A;
        }
        public void B(string algorithm)
        {
            A = algorithm;
        }

        // methods to throw exceptions back to caller
        protected internal void e(int code, string message)
        {
            // Every thrown error passes through BeforeThrow first, so one hook sees all throws.
            BeforeThrow();
            throw new RBi(code, message);
        }

        protected internal void s()
        {
            BeforeThrow();
            throw new RBi(0, "Unspecified error.");
        }

        protected internal void T(Exception ex)
        {
            BeforeThrow();
            // Errors that are already RBi are rethrown as is, so their codes survive.
            if (ex is RBi) {
                throw (RBi)ex;
            }
            throw new RBi(ex);
        }

        protected internal void B(string message, int code, int index, string path) 
        {
            B(message, code, index, path, false);
        }

        protected internal void B(string message, int code, int index, string path, bool proceedByDefault)
        {
            bool[] proceed = new bool[1];
            // The listener starts from the global overwrite setting and may change it; a false
            // answer throws.
            proceed[0] = this.X || proceedByDefault;
            J(message, code, index, path, proceed);
            if (!proceed[0]) {
                throw new RBi(code, message);
            }
        }

        private void BeforeThrow()
        {
        }

        protected internal void n(byte[] data)
        {
            // Can't change source while busy
            if (T()) {
                this.e(125, "Component is busy.");
            }

            // Reset Archiver and make sure everything is written
            v();

            // The given bytes become the output stream and the archive path is cleared, so the two
            // are never both set.
            this.Q = new RCj(data);

            this.P = "";

        }

        // Some subclasses don't prevent the archive
        // file itself from being compressed because writing
        // hasn't actually occurred yet. However, once
        // an extraction or summarize operation has occurred,
        // do not allow it to reoccur.
        protected internal void v()
        {
            // if the source was an open archive then close
            // file before printing summary.
            if (kon != 0) {
                try {
                    kO();
                } catch (IOException) {
                }
            }
            // After a reset the state is always 0, whatever closing did.
            kon = 0;
        }

        // On .NET making sure that the destructor calls methods of embedded
        // components has no value. Those components would have been finalized
        // already and could even be null.
        public override void kt(bool disposing)
        {
            // Embedded objects are closed only on explicit dispose, not from the finalizer.
            if (disposing && !base.I) {
                try {
                    this.kO();
                } catch (Exception) {
                }
            }
            base.kt(disposing);
        }

        public long w()
        {
            return this.y;
        }

        public void R(long position)
        {
            this.y = position;
        }

        // PROPERTY
        public long h()
        {
            return U;
        }

        public void e(long value)
        {
            U = value;
        }

        public int c()
        {
            return this.D;
        }
        public virtual void iQ(int level)
        {
            this.D = level;
            // The level is clamped to 0 through 6; for example 9 becomes 6 and -1 becomes 0.
            if (this.D < 0) {
                this.D = 0; // COMPRESSION_LEVEL_NONE;
            }
            if (this.D > 6) {
                this.D = 6; // COMPRESSION_LEVEL_BEST;
            }
        }

        public bool JT()
        {
            return X;
        }

        public void M(bool overwrite)
        {
             X = overwrite;
        }

        public void c(bool writeToProgressEvent)
        {

            // Can't change write to stream while busy
            if (T()) {
                this.e(125, "Component is busy.");
            }

            kou = writeToProgressEvent;
        }

        public bool JJ()
        {

            return kou;
        }

        protected internal void K(string encoding)
        {
            x = encoding;
        }

        public virtual void iy(string archivePath)
        {
            if (T()) {
                this.e(125, "Component is busy.");
            }

            this.P = archivePath;
        }

        // method to get archive being (de)compressed
        public string Jd()
        {

            return this.P;
        }

        // method to kill compression process (asynchronous event)
        public virtual void kE()
        {
            this.l = true;
        }

        internal bool Qm(string[] path, int index, bool append)
        {
            bool write = false;
            string original = path[0];
            RBz file = new RBz(path[0]);
            // A file that does not exist is always written; overwrite rules only apply to existing
            // files.
            if (!file.w()) {
                // global overwrite doesn't apply (doesn't exist)
                write = true;
            } else {
                bool[] overwrite = new bool[1];
                // The listener's default answer is the overwrite setting kot.
                overwrite[0] = this.kot;
                this.T(path, overwrite);
                
                // A rename by the listener counts as permission to write to the new path.
                write = !original.Equals(path[0]) || overwrite[0];
            }

            // since the filename (or a create dir choice) may have been changed, check existence again
            file = new RBz(path[0]);

            // Handle existing, readonly, and timestamp stuff
            if (file.w() && write && (file.I() & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
                // With overwritereadonlyfiles set, the read-only flag is cleared and the file
                // removed before writing.
                if (this.r) {
                    // kill the readonly attribute
                    file.B(file.I() & (FileAttributes)~FileAttributes.ReadOnly);
                    file.q();
                } else {
                    write = false;
                    this.B("File " + path[0] + " exists and is readonly.", 112, index, path[0]);
                }
            }

            // Testing right before writing (i.e to a file) is necessary when 
            // overwriting readonly files
            if (write && !append) {
                try {
                    // Opening and closing the file proves it can be written before real work
                    // starts; it also empties it.
                    new RCB(path[0]).tG();
                } catch (IOException ex) {
                    this.B("Unable to write file: " + RBi.U(ex), 112, index, path[0]);
                    // A write failure the listener lets pass still gives false so no output is
                    // attempted.
                    return false; // something screwy happened and NO there isn't a callback return value
                }
            }

            return write;
        }
        protected internal virtual bool kl()
        {
            if (T()) {
                this.e(125, "Component is busy.");
            }

            this.y = 0;

            this.l = false;

            // Set this to hidden/temp?
            if (this.P.Equals("")) {
                // Without a path, either an output stream or progress event data must take the
                // output.
                if (this.E == null && !kou) {
                    // When writing to a file, a stream destination
                    // represents an already opened zip file.
                    this.e(119, "No output would be produced. Specify an archive or enable streaming.");
                }
                // Writing to a stream is valid
                return true;
            }

            try {
                string[] paths = new string[1];
                paths[0] = this.P;
                bool write = this.Qm(paths, 0, false);
                this.P = paths[0];

                // always create directories, if needed. We need to let Extract() know
                // that we were able to do that ok. Clients must achieve this for themselves
                // in all cases.
                if (write) {
                    // Missing parent folders are created only when the write was allowed.
                    this.Y(this.P);
                }

                return write;
            } catch (IOException ex) {
                this.T(ex);
                return false;
            }
        }


        protected internal void Y(string path)
        {
            // Take the path before the last / and 
            // do CreateDirectory(sPath) - got that idea from the FAQ
            string directory = this.sF(path);
            // A path with no directory part needs no folder, so nothing is done.
            if (directory == null || directory.Length == 0) {
                return;   // rather not throw
            }

            RBz directoryFile;
            directoryFile = new RBz(directory);
            if (!directoryFile.w() && !this.CreateDirectories(directory)) {
                this.e(113, "Failed to create necessary directories.");
            }
        }
        private bool CreateDirectories(string path)
        {
            try {
                // this one will create the dir, even if last char is a slash 
                System.IO.Directory.CreateDirectory(System.IO.Path.GetFullPath(new RBz(path).bb()));
            } catch (Exception) {
                return false;
            }
            return true;
        }
        internal bool L(string path, string name, RCD input, long modifiedTime, int index, bool append)
        {
            // With no path and no progress data, the entry has nowhere to go and is skipped.
            if (path.Equals("") && !kou) {
                return false;
            }
            RCD output = null;
            if (!path.Equals("") && koo) {
                // Writing onto the archive being read is refused outright.
                if (!this.P.Equals("") && new RBz(path).bb().Equals(new RBz(this.P).bb())) {
                    throw new IOException("Archive may not be overwritten when decompressing.");
                }
                string[] paths;
                paths = new string[1];
                paths[0] = path;
                if (!this.Qm(paths, index, append)) {
                    return false;
                }
                path = paths[0];
                output = new RCP(new RCB(path, append));
            }
            try {
                byte[] buffer;
                buffer = new byte[f];
                int count;
                int total = 0;
                int expected = 0;
                // Only tar header handling knows the expected length, so the EOF check runs only
                // then.
                if (this.u) {
                    expected = input.tS();
                }

                while ((count = input.EF(buffer, 0, buffer.Length)) > 0) {
                    // After an abort the input is still read to its end but nothing more is
                    // written or reported.
                    if (!this.l) {
                        if (input is RAG && !this.kr()) {
                            // Some inputs report their own position, which replaces the running
                            // byte count.
                            this.y = ((RAG)input).QZ();
                        } else {
                            this.y = this.y + count;
                        }
                        if (this.kou) {
                            this.J(buffer, count, name, this.y);
                        } else {
                            this.J(null, 0, name, this.y);
                        }
                        total = total + count;
                        if (output != null) {
                            output.EN(buffer, 0, count);
                        }
                        this.kk(0);	// allow other threads to run
                    }
                }

                // With no known total, a final 100% event is raised so listeners see completion.
                if (this.U == 0) {
                    this.rk(RHH.kzw, name, 0, 100);
                }

                if (this.u && total != expected && !this.l) {
                    bool[] proceed;
                    proceed = new bool[1];
                    string message = "Unexpected EOF in archive.";
                    this.J(message, 156, index, path, proceed);
                    if (!proceed[0]) {
                        this.e(156, message);
                    }
                }
            } catch (Exception ex) {
                try {
                    if (output != null) {
                        output.tG();
                    }
                } catch (Exception) {
                }
                this.T(ex);
            }

            // Close the stream before setting timestamps (crucial!). .NET
            // overrides the last modified time of the file on Dispose of the
            // open FileStream that writes to the file. So it must be
            // disposed *BEFORE* the last modified time is set below.
            try {
                // The archive and RlC inputs are left open because later entries still read from
                // them.
                if (!(input is RlC) && !(input is RDk)) {
                    input.tG();
                }


            }  catch (RBi error) {
                try {
                    if (output != null) {
                        output.tG();
                    }
                }  catch (Exception) {
                }

                // Code 127 marks a checksum mismatch; it is offered to the listener unless
                // aborted, other errors rethrow.
                if (error.U() == 127) {
                    if (!l) {
                        this.B("The CRC checksum is incorrect.", 127, index, path);
                    }
                } else {
                    throw error;
                }
            }
            // This code removes the last modified and possibly accessed and created
            // timestamps that were unintentionally set above merely by opening a
            // filestream for writing.
            if (!path.Equals("") && koo) {
                // The output must be closed before the date is set or closing would overwrite it.
                output.tG();
                // An aborted write removes the partial file when DeleteOnAbort is on.
                if (l && this.S) {
                    try {
                        new RBz(path).q();
                    } catch (Exception) {
                        // purposely ignore
                    }

                } else if (this.V) {
                    try {
                        if (!new RBz(path).p(modifiedTime)) {
                            this.B("Unable to set file date.", 128, index, path);
                        }
                    } catch (Exception) {
                        this.B("Unable to set file date.", 128, index, path);
                    }
                } // end preserve
            }
            return true;
        }
        // pseudo property handler
        protected internal override string QZ(RHB property)
        {
            // Pseudo property names are matched through property.w; unknown names go to the base
            // handler.
            if (property.w("encoding")) {
                if (property.T()) {
                    return this.x;
                } else {
                    this.K(property.w());
                    return "";
                }
            } else if (property.w("overwritereadonlyfiles")) {
                if (property.T()) {
                    return this.r + "";
                } else {
                    this.r = property.U();
                    return "";
                }
            } else if (property.w("DeleteOnAbort")) {
                if (property.T()) {
                    return this.S + "";
                } else {
                    this.S = property.U();
                    return "";
                }
            } else if (property.w("CloseStreamAfterCompress")) {
                if (property.T()) {
                    return this.o + "";
                } else {
                    this.o = property.U();
                    return "";
                }
            } else if (property.w("CloseStreamAfterExtract")) {
                if (property.T()) {
                    return this.I + "";
                } else {
                    this.I = property.U();
                    return "";
                }
            } else if (property.w("WriteToFile")) {
                if (property.T()) {
                    return this.koo + "";
                } else {
                    this.koo = property.U();
                    return "";
                }
            } else if (property.w("PreserveModifiedTime")) {
                if (property.T()) {
                    return this.V + "";
                } else {
                    this.V = property.U();
                    return "";
                }
            } else if (property.w("fileHashAlgorithm")) {
                if (property.T()) {
                    return "" + this.A;
                } else {
                    this.A = property.e();
                    return "";
                }
            } else if (property.w("CheckForFileLocks")) {
                if (property.T()) {
                    return this.G + "";
                } else {
                    this.G = property.U();
                    return "";
                }
            }
            return base.QZ(property);
        }

        // Converts a stream of bytes to the correct length (for compression), and calls events.
        public void J(byte[] data, int length, string name, long position)
        {
            // data may be null (when it is just meant to push the progress bar)
            long percent = 0;
            // With a zero total the percentage stays 0 rather than dividing by zero.
            if (this.U != 0) {
                // For example 512 of 2048 bytes gives 25.
                percent = (100 * position) / this.U;
            }
            // A partly filled buffer is copied so listeners get exactly length bytes; data must be
            // non-null when length is not 0.
            if (length != 0 && length < data.Length) {
                byte[] chunk;
                chunk = new byte[length];
                RBH.Y(data, 0, chunk, 0, length);
                rk(chunk, name, position, (int)percent);
            } else {
                rk(data, name, position, (int)percent);
            }
        }

        // Raises the progress event.
        protected internal virtual void rk(byte[] data, string name, long position, int percent)
        {
            if (this.kop != null) {
                this.kop.CP(data, name, position, percent);
            }
        }

        public void T(string[] path, bool[] overwrite)
        {
            if (this.kop != null) {
                this.kop.tl(path, overwrite);
            }
        }

        // Optional bool can be set for cancel
        public void J(string message, int code, int index, string path, bool[] proceed)
        {
            if (this.kop != null) {
                this.kop.b(message, code, index, path, proceed);
            }
        }

        public void B(int index, bool[] cancel)
        {
            if (this.kop != null) {
                this.kop.FZ(index, cancel);
            }
        }

        public void sL(int index)
        {
            if (this.kop != null) {
                this.kop.CV(index);
            }
        }

        protected internal string ss(string path)
        {
            return path.Replace(koq, kor);
        }

        protected internal string sB(string path)
        {
            // Everything up to the last ':' is removed, so "C:dir\a" becomes "dir/a" where the
            // separator is '\'.
            int colon = path.LastIndexOf(':');

            if (colon != -1) {
                path = RHz.IM(path, colon + 1);
            }

            path = path.Replace(kor, koq);
            return path;
        }

        protected internal string sF(string path)
        {
            int separator = this.su(path);
            // A separator at index 0 yields just that root separator.
            if (separator == 0) {
                return RHz.Nv(path, 0, 1);
            }
            if (separator == -1) {
                return "";
            }
            // handle drive specifier
            if (separator > 1 && (path[separator - 1] == ':')) {
                return RHz.Nv(path, 0, separator + 1);
            }
            return RHz.Nv(path, 0, separator);
        }

        protected internal string sT(string path)
        {
            return path.Replace("\\[", "[").Replace("\\]", "]");
        }
        protected internal string sV(string path)
        {

            // Return everything to the right of the rightmost / or \.
            int separator = this.su(path);
            return separator == -1 ? path : RHz.IM(path, separator + 1);
        }

        protected internal int su(string path)
        {
            int backslash = path.LastIndexOf('\\');
            int slash = path.LastIndexOf('/');

            // The later of '/' and '\' wins, so mixed separators are handled.
            if (backslash > slash) {
                slash = backslash;
            }
            return slash;
        }

        protected internal static int f = 4096;
        protected internal static char kor = RBz.e_;

        protected internal static bool kos = '/' == kor;

        protected internal virtual bool kr()
        {
            return false;
        }
    }

}
