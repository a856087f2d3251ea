using System;
using System.IO;
using System.ComponentModel;
using System.Security;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Globalization;
namespace talvoria
{
    internal sealed class RDx : RDf, RAT
    {
        private int entryCount;
        private bool compressStarted;
        private bool mergeExtractedData;
        private RCD sourceStream;
        private RDk archive;
        private int blockSize = 9;
        private string fileName = "";
        private string excludedDirectory = "";
        private byte[] sourceData = RHH.kzw;

        // constructor
        public RDx(object listener, object owner) : base(owner)
        {
            // The listener is only stored when it is an RAi; any other object leaves events
            // unraised, since every event helper checks kop for null.
            if (listener is RAi) {
                base.kop = (RAi) listener;
            }
        }
        // pseudo property handler
        protected internal override string QZ(RHB property)
        {
            // Each pseudo property is read when property.T() is true and written otherwise; a
            // write returns an empty string.
            if (property.w("writetoprogressevent")) {
                if (property.T()) {
                    return JJ().ToString() + "";
                } else {
                    c(property.U());
                    return "";
                }
            } else if (property.w("BlockSize")) {
                if (property.T()) {
                    return blockSize.ToString() + "";
                } else {
                    blockSize = property.D();
                    return "";
                }
            } else if (property.w("MergeExtractedData")) {
                if (property.T()) {
                    return this.mergeExtractedData.ToString() + "";
                } else {
                    this.mergeExtractedData = property.U();
                    return "";
                }
            }
            // Names not handled here fall through to the base handler, so shared pseudo properties
            // still work on this class.
            return base.QZ(property);
        }
        // method to get file (not directory) being (de)compressed
        public string Y()
        {
            return this.fileName;
        }

        // PROPERTY
        public void c(string name)
        {
            // Can't change attribute while busy
            if (kon == 2) {
                this.e(125, "Component is busy.");
            }
            // Separators are normalised with ss, so a name with '/' is stored using the platform
            // separator.
            this.fileName = ss(name);
        }

        // PROPERTY
        public void X(RCD source)
        {
            this.sourceStream = source;
        }

        public override void iy(string archivePath)
        {
            base.iy(archivePath);
            // Changing the archive path closes any open archive so the next operation reopens it
            // on the new path.
            this.kO();
        }

        public void h(byte[] data)
        {
            // Can't change source while busy
            if (base.T()) {
                this.e(125, "Component is busy.");
            }
            // Resetting first makes sure a previous archive is closed before the source buffer
            // replaces it.
            base.v();
            n(data);
            this.P = "";
        }

        public void I(byte[] data)
        {
            // Can't change source while busy
            if (base.T()) {
                this.e(125, "Component is busy.");
            }
            base.v();
            RCD source = new RCj(data);
            // The raw array is kept so X() can hand back the same bytes that the stream reads.
            this.sourceData = data;
            X(source);
        }

        public byte[] X()
        {
            // A null source yields the shared empty array instead of null, so callers need no null
            // check.
            if (this.sourceData == null) {
                return RHH.kzw;
            }
            return this.sourceData;
        }

        // method to specify a compression output stream
        public void f(RCD output)
        {
            this.Q = output;
            // A new output stream invalidates the open archive, which is closed and dropped here.
            this.kO();
        }

        // method to specify a extraction input stream
        // (for compression, input stream is passed to Compress method)
        public void n(RCD input)
        {
            this.E = input;
        }

        // PROPERTY
        public string D()
        {
            return this.excludedDirectory;
        }

        // PROPERTY
        public void K(string directory) 
        { 
            // The stored value is normalised before the trailing separator check, which looks at
            // the raw argument.
            this.excludedDirectory = ss(directory);
            // Ensure excludedDirectory ends in a dir sep char.
            // Otherwise, it could be confused with a file or directory prefix.
            // For example, a prefix such as "dir/b" could match several
            // directories that start with those characters.
            // By adding a trailing / the exclusion is made explicit.
            if (!directory.Equals("") && !EndsWithSeparator(directory)) {
                // For example "out" becomes "out/" on a platform whose separator is '/'.
                this.excludedDirectory = this.excludedDirectory + RDf.kor;
            }
        }

        public void s()
        {
            if (base.T()) {
                this.e(125, "Component is busy.");
            }
            // The abort flag is cleared before every run, so a cancel from an earlier run does not
            // stop this one.
            this.l = false;
            Compress(false);
        }

        public void T()
        {
            if (base.T()) {
                this.e(125, "Component is busy.");
            }
            this.l = false;
            Compress(true);
        }

        // Close the open archive (finalize the file if output was an archive file).
        // This does not close the output stream provided in CompressStreamStart.
        public void v()
        {
            ((RHH)this).c();
            // Opening first guarantees q() below sees an archive when a path or stream is set.
            this.OpenArchive();
            ((RHH)this).c();
            this.l = false;

            // close all open entrys
            while (q()) {
                h();
                p();
            }

            // close the archive
            try {
                if (this.archive != null) {
                    this.archive.tG();
                }
            } catch (Exception) {
            }
        }

        // Writes the current archive entry to its destination.
        public void p()
        {	
            // Can't change properties while compressing; Check state
            if (base.T()) {
                this.e(125, "Component is busy.");
            }

            this.l = false;

            h();
            this.ExtractEntry();

            // State 0 means more entries remain; state 1 means the archive is exhausted and is
            // closed right away.
            if (q()) {
                this.kon = 0;
            } else {
                this.kon = 1;

                if (this.archive != null) {
                    this.archive.tG();
                }
            }
        }

        /// <summary>
        /// Restores every setting to its default, including block size 9 and an empty source
        /// buffer.
        /// </summary>
        public void g()
        {   
            // set pseudo-properties to default values
            iy("");
            M(false);
            c(false);
            K("");
            base.K("");

            // set properties to default values            
            this.l = false;
            this.compressStarted = false;
            this.entryCount = 0;
            this.sourceStream = null;
            this.fileName = "";
            this.blockSize = 9;
            this.sourceData = RHH.kzw;
        }

        // either closes the entire open archive file or just
        // a single entry if Compress was used.
        protected internal override void kO()
        {			
            if (this.archive != null) {
                try {
                    this.archive.tG();
                } catch (Exception ex) {
                    throw new RBi(ex);
                } finally {
                    // The reference is cleared even when closing fails, so a later open always
                    // builds a fresh archive.
                    this.archive = null;
                }
            }
        }

        // Check to see if Tar object is using an output stream
        public bool q()
        {
            // Check for reset
            try {
                // An open failure is ignored here; the method then just reports false.
                this.OpenArchive();
            } catch (RBi) {
            }

            // Stream is being used only if there is an open archive
            // object. Compress* methods reset stream to null whenever
            // archive is closed
            if (this.archive == null) {
                return false;
            }
            return this.archive.L();
        }

        // Starts the three-step compression process for a single archive entry.
        // Data is then streamed in using CompressStreamData.
        // In most cases the three steps can simply be encapsulated
        // into a single "Compress" or "CompressMemory.
        public void h()
        {
            // Check state
            if (base.T()) {
                this.e(125, "Component is busy.");
            }
            // Make sure either a...
            // 1 - filename (or filename pattern) or
            // 2 - output stream have been set.
            if (this.Q == null && this.P.Equals("")) {
                this.e(119, "A valid archive filename must be specified.");
            }

            // A second start before extraction does nothing, so repeated calls do not reset the
            // archive twice.
            if (!this.compressStarted) {
                try {
                    // Check for reset
                    this.OpenArchive();

                    // reset the archive to set up for this entry.
                    if (q()) {
                        this.archive.v();
                    }

                    // Components can overwrite the Tar destination as they
                    // want to do extraction in particular ways. Therefore,
                    // we just maintain this variable to show we're expecting
                    // compressed data. - this is "cstart called"
                    this.compressStarted = true;
                } catch (RBi ex) {
                    if (this.archive != null) {
                        // A caller-supplied stream is left open; only an archive opened from a
                        // path is closed here.
                        if (this.Q == null) {
                            this.archive.tG();
                        }
                        this.archive = null;
                    }
                    throw ex;
                }
            }
        }

        // Write compressed data (the body of the Zip entry)
        // when compressing using streams. 
        public void Qd(byte[] data, int offset, int count)
        {
            base.J(data, count, this.P, base.y);
        }

        private void Compress(bool append)
        {
            // The byte counter restarts so progress percentages apply to this source only.
            base.y = 0;

            RCD source = this.sourceStream;
            RCD output = this.E;
            RDm compressor = null;
            try {
                bool[] cancel = new bool[1];
                // Index 0 is offered to the listener, which may cancel before any file is touched.
                base.B(0, cancel);
                if (cancel[0]) {
                    return;
                }

                // Also resolves overwrite and read-only rules for the archive path when not
                // appending.
                this.CheckNotCompressingToItself(append);

                if (source == null) {
                    source = new RCH(this.fileName);
                }
                // The source length becomes the total used for percentages in J.
                base.U = source.tS();

                kon = 2;

                if (output == null) {
                    // With no stream and no path, output stays null and the data only goes to
                    // progress events.
                    output = this.P.Equals("") ? null : new RCB(this.P, append);
                }
                // The compressor gets this object as a listener only when data is written to the
                // progress event.
                compressor = new RDm(output, blockSize, kou ? this : null);

                byte[] buffer = new byte[RDf.f];

                int count;
                // The loop stops at end of input or as soon as an abort sets l.
                while ((count = source.EF(buffer, 0, RDf.f)) > 0 && !l) {
                    base.y += count;

                    if (!kou) {
                        // Without streaming data to the event, progress is still reported with a
                        // null buffer.
                        base.J(null, 0, this.P, base.y);
                    }

                    compressor.D(buffer, 0, count);
                    this.kk(0); // allow other threads to run
                }

                source.tG();

                compressor.o();

                // A caller's stream stays open unless CloseStreamAfterCompress is set; a file
                // opened here is always closed.
                if (this.E == null || base.o) {
                    if (output != null) {
                        output.tG();
                    }
                }

                // On abort with DeleteOnAbort, the partial archive file is removed and the abort
                // flag cleared.
                if (l && base.S) {
                    new RBz(this.P).q();
                    l = false;
                }

                this.sL(0);
                this.kk(0);	// allow other threads to run
            } catch (Exception ex) {
                // Dispose of output stream
                try {
                    if (source != null) {
                        source.tG();
                    }
                    if (output != null) {
                        output.tG();
                    }
                    if (compressor != null) {
                        compressor.o();
                    }
                } catch (Exception) {
                }
                this.T(ex);
            } finally {
                // The state always goes back to idle, even after an error or cancel.
                kon = 1;
            }
        }

        // method to write the current archive entry to its destination.
        // The compression state machine is then closed.
        private void ExtractEntry()
        {
            if (this.Q == null && this.P.Equals("")) {
                this.e(119, "A valid archive stream or filename must be specified.");
            }

            // save destination
            string savedName = this.fileName;			
            string destination = this.GetEntryDestination();
            this.fileName = destination;

            try {
                base.y = 0;
                this.OpenArchive();
                base.U = this.archive.I();

                // Check that the archive hasn't become closed.
                if (q()) {
                    // Runs only while the archive still reports open data.
                    this.archive.M(false);
                }
                kon = 3;

                bool[] cancel = new bool[1];
                string previousName = this.fileName;
                // is this a second (or more) file for a single archive?
                // if so, don't raise error for exists setting (only raise
                // if equality is found to use -k switch).
                base.B(this.entryCount, cancel);

                // Need to re-obtain full path if the user changed the destination file
                //  name (via the pseudo property, ArchiveFileToExtractTo)
                if (!RHz.It(this.fileName, previousName)) {
                    destination = this.GetEntryDestination();
                }

                bool cancelled = cancel[0];

                // If the event handler set Cancel to true then
                // we don't want to write the file. If source is
                // an output stream then there is no reason to
                // if for zipping as you don't know if the output
                // stream has other files packaged into it already.
                // For tar this could actually be valid.
                if (cancelled) {
                    // A skipped entry must still be read to its end so the next entry starts at
                    // the right place.
                    this.DrainEntry();
                } else {
                    // store time to pass along to the entry
                    long modifiedTime = RBB.D(DateTime.Now.Ticks);
                    // Later entries append to the same file only when MergeExtractedData is on.
                    if (!this.L(destination, destination, this.archive, modifiedTime, 0, this.entryCount != 0 && this.mergeExtractedData)) {
                        this.DrainEntry();
                    }
                }

                // passes back final count to give completion status (100%)
                // Checking RetVal would skip this when a file failed to write.
                if (!l && !cancelled) {
                    // Completion is reported only when the entry was neither aborted nor
                    // cancelled.
                    this.sL(this.entryCount);
                    this.kk(0);	// allow other threads to run
                }

                // The count rises even for cancelled entries, so numbering of later entries stays
                // stable.
                this.entryCount = this.entryCount + 1;

            } catch (Exception ex) {
                try {
                    if (this.archive != null) {
                        this.archive.tG();
                    }
                    this.archive = null;
                } catch (Exception) {
                }
                this.T(ex);
            } finally {
                this.fileName = savedName;
                kon = 1;
                // Clearing the flag lets the next start call reset the archive for another entry.
                this.compressStarted = false;
            }
        }

        // Checks to see if a string ends in a path separator.
        private bool EndsWithSeparator(string path)
        {
            // An empty path has no last character, so it counts as having no separator.
            if (path.Length == 0) {
                return false;
            }
            char last = path[path.Length - 1];
            return last == '/' || last == '\\';
        }
        // If the destination is the same as the 
        // archive being extracted from, raise an exception. The IO would 
        // fail anyway, but an exception + proper message is nicer.
        private void CheckNotCompressingToItself(bool append)
        {
            if (!this.P.Equals("")) {
                // When appending, the archive is expected to exist, so the overwrite check is
                // skipped.
                if (!append) {
                    string[] paths;
                    paths = new string[1];
                    paths[0] = this.P;
                    this.Qm(paths, 0, false);
                    this.P = paths[0];
                }
                string archivePath = new RBz(this.P).bb();
                string sourcePath;
                if (this.sourceStream == null) {					
                    sourcePath = new RBz(this.fileName).bb();
                } else {
                    // A stream source has no path; an empty string cannot match a non-empty
                    // archive path.
                    sourcePath = "";
                }
                if (archivePath.Equals(sourcePath)) {
                    this.e(112, "File cannot be compressed to itself.");
                }
            }
        }

        // Method drains archived entry that hasn't been read to the end.
        // If we don't do this then some extraction methods to subdirectories
        // might return an EOF error because the buffer they're reading from 
        // doesn't get cleared out.
        // For example a first entry in a GZip TGZ might work because if you
        // don't read until the end of an extracted entry the operator probably
        // just terminates without needing EOF. But if there is a second compressed
        // file it is read from the input buffer of the input stream and it won't
        // know it needs to advance to the next stream in the CoreCompression object.
        private void DrainEntry()
        {
            if (this.archive != null) {
                do {
                    // Call read until the archive reports the end of the entry.
                    // Note the return is never checked because we don't go back and write
                    // to this file. Drainage should always occur regardless of whether we
                    // want to write the file.
                } while (this.archive.tm() != -1);
            }
        }

        // Opens the archive on the output stream or the archive file
        // if no archive is open yet, and resets the entry state.
        private void OpenArchive()
        {
            if (this.archive == null) {
                try {
                    if (this.Q != null) {
                        this.archive = new RDk(this.Q);
                        // A stream archive follows the CloseStreamAfterExtract setting.
                        this.archive.g(base.I);
                    } else if (this.P.Length > 0) {
                        RBz archiveFile = new RBz(this.P);
                        this.archive = new RDk(new RCH(this.P), archiveFile.t);
                    }
                } catch (IOException ex) {
                    try {
                        if (this.archive != null) {
                            this.archive.tG();
                        }
                    } catch (Exception) {
                    }
                    throw new RBi(ex);
                }
                // Any fresh open restarts entry numbering and the started flag.
                this.entryCount = 0;
                this.compressStarted = false;
            }
        }

        private string GetEntryDestination()
        {
            // With neither a directory nor a file name there is no destination.
            if (this.excludedDirectory.Length == 0 && this.fileName.Length == 0) {
                return "";
            }
            string destination = "";
            if (this.excludedDirectory.Length > 0) {
                this.Y(this.excludedDirectory);
                destination = this.excludedDirectory;
            }
            string directory;
            directory = this.sF(this.fileName);
            if (this.excludedDirectory.Length == 0 && this.fileName.Length > 0) {
                destination = destination + this.fileName;
            } else {
                bool nameOnly = directory.Length == 0 && this.fileName.Length > 0;
                string entryName;
                if (nameOnly) {
                    entryName = this.sV(this.fileName);
                } else {
                    entryName = this.sV(this.P);
                }
                // For example "data.txt.bz2" gives the entry name "data.txt"; the match ignores
                // case.
                if (entryName.ToLower(CultureInfo.InvariantCulture).EndsWith(".bz2", StringComparison.Ordinal))
                    entryName = RHz.Nv(entryName, 0, entryName.Length - 4);

                // From the second entry on, unless merging, a prefix keeps names distinct; the
                // third entry of "a.bz2" becomes "2_a".
                if (this.entryCount > 0 && !nameOnly && !this.mergeExtractedData) {
                    destination = destination + this.entryCount.ToString() + "_";
                }

                destination = destination + entryName;
            }
            if (destination.Length == 0) {
                // An empty result falls back to "noname" so there is always a file to write.
                destination = "noname";
            }
            return destination;
        }
    }
}
