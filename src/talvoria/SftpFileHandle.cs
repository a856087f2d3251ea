/*
 * Tracks one SFTP handle: either a file read and written at offsets, or a directory whose names
 * are handed out one at a time. Open dispatches on the directory flag and the protocol version.
 * For files, OpenFile checks the open flags against the file, sets FlagRead, FlagWrite and append
 * mode, and wraps the file in File; Read and Write then seek in File, and Close drops it. For
 * directories, OpenDirectory fills Listing, and NextEntry walks it from ListingIndex using the
 * version saved by Open. SetPath must be called before Open, which reads the path.
 */
namespace talvoria
{

    using System;

    internal sealed class SftpFileHandle
    {

        /// <summary>
        /// Bits of Flags; FlagDeleted is set by MarkDeleted and makes Open and NextEntry skip file
        /// access.
        /// </summary>
        public const int FlagRead = 1;
        public const int FlagWrite = 2;
        public const int FlagDirectory = 4;
        public const int FlagDeleted = 128;

        /// <summary>
        /// Status codes returned by the open methods.
        /// </summary>
        private const int StatusOk = 0;
        private const int StatusNoSuchFile = 2;
        private const int StatusPermissionDenied = 3;
        private const int StatusFileAlreadyExists = 11;
        private const int StatusNotADirectory = 19;

        /// <summary>
        /// Open flag bits as received from the client, tested in OpenFile.
        /// </summary>
        private const int OpenRead = 1;
        private const int OpenWrite = 2;
        private const int OpenAppend = 4;
        private const int OpenCreate = 8;
        private const int OpenTruncate = 16;
        private const int OpenExclusive = 32;

        public string Tag;
        public string Handle;
        public string Path;
        /// <summary>
        /// Bit mask of the read, write, directory and deleted flags.
        /// </summary>
        public int Flags;
        public RBQ File;

        /// <summary>
        /// Directory listing.
        /// </summary>
        public string[] Listing;
        /// <summary>
        /// Position of the next name NextEntry hands out; OpenDirectory resets it to 0.
        /// </summary>
        public int ListingIndex;
        


        /// <summary>
        /// Protocol version recorded by Open and passed to ReN.T by NextEntry.
        /// </summary>
        private int version;
        /// <summary>
        /// Set by OpenFile when OpenAppend is present; makes Write ignore the requested offset.
        /// </summary>
        private bool append;
        private SftpAttributes attributes;

        /// <summary>
        /// Only the directory bit can be set here; the read and write bits come from OpenFile, and
        /// Path stays unset until SetPath.
        /// </summary>
        public SftpFileHandle(string handle, bool isDirectory)
        {
            if (isDirectory)
            {
                Flags = FlagDirectory;
            }
            Handle = handle;
        }

        public void SetFile(RBQ file)
        {
            File = file;
        }


        public int GetFlags()
        {
            return Flags;
        }

        public void SetFlags(int value)
        {
            Flags = value;
        }

        public string GetTag()
        {
            return Tag;
        }

        public void SetTag(string value)
        {
            Tag = value;
        }

        public string GetHandle()
        {
            return Handle;
        }

        public void SetHandle(string value)
        {
            Handle = value;
        }


        public string GetPath()
        {
            return Path;
        }

        public void SetPath(string value)
        {
            Path = value;
        }

        public void SetListing(string[] value)
        {
            Listing = value;
        }

        public void SetAttributes(SftpAttributes value)
        {
            attributes = value;
        }

        public SftpAttributes GetAttributes()
        {
            return attributes;
        }

        public bool IsDeleted()
        {
            return (Flags & FlagDeleted) != 0;
        }

        public void MarkDeleted()
        {
            Flags |= FlagDeleted;
        }

        public bool IsDirectory()
        {
            return (Flags & FlagDirectory) != 0;
        }

        public bool CanRead()
        {
            return (Flags & FlagRead) != 0;
        }

        public bool CanWrite()
        {
            return (Flags & FlagWrite) != 0;
        }

        /// <summary>
        /// A handle counts as closed whenever File is null, which includes directory handles and
        /// files not yet opened.
        /// </summary>
        public bool IsClosed()
        {
            return File == null;
        }

        public int Open(int desiredAccess, int flags, SftpAttributes attrs, int protocolVersion)
        {
            version = protocolVersion;
            // A deleted handle reports success without touching the file system.
            if (IsDeleted())
            {
                return StatusOk;
            }
            RBz file = new RBz(GetPath());
            if (IsDirectory())
            {
                return OpenDirectory(file, flags);
            }
            // Versions up to 4 use OpenFile; later ones go to OpenFileExtended together with the
            // desired access.
            if (protocolVersion <= SftpVersion.Version4)
            {
                return OpenFile(file, flags, attrs);
            }
            return OpenFileExtended(file, desiredAccess, flags, attrs);
        }

        public int Read(byte[] data, long offset)
        {
            if (File == null)
            {
                return 0;
            }
            // Returns 0 bytes when closed or when offset is not below File.L; otherwise the count
            // comes from File.v(data).
            if (offset >= File.L)
            {
                return 0;
            }
            File.e(offset);
            return File.v(data);
        }

        public void Write(byte[] data, long offset)
        {
            if (File == null)
            {
                return;
            }
            // When offset is beyond File.L, File.w(offset) runs before the seek; in append mode
            // the offset is then replaced by File.L whatever was requested.
            if (offset > File.L)
            {
                File.w(offset);
            }
            if (append)
            {
                offset = File.L;
            }
            File.e(offset);
            File.D(data);
        }

        /// <summary>
        /// Puts the next name in name[0] and returns true, or returns false once Listing is
        /// exhausted or the handle is not a directory. Names for which ReN.T returns false are
        /// skipped but still consumed. On a deleted handle every remaining name is returned without
        /// calling ReN.T.
        /// </summary>
        public bool NextEntry(string[] name, SftpAttributes attrs, bool followLinks)
        {
            if (IsDirectory() && Listing != null)
            {
                while (ListingIndex < Listing.Length)
                {
                    name[0] = Listing[ListingIndex++];
                    if (IsDeleted())
                    {
                        return true;
                    }
                    if (ReN.T(new RBz(Path, name[0]), attrs, version, followLinks))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void Close()
        {
            if (File != null)
            {
                try
                {
                    // An IOException from File.v() is ignored so File is still cleared; a second
                    // Close then does nothing.
                    File.v();
                }
                catch (System.IO.IOException)
                {

                }
                File = null;
            }
        }

        /// <summary>
        /// The read/write bits and mode are set first, then the existence checks run, then
        /// truncation, and only then is File created. Without OpenCreate, a false file.w() gives
        /// status 2; with OpenExclusive, a true one gives status 11. For example, flags 2|8 give
        /// mode "rw" and FlagWrite.
        /// </summary>
        private int OpenFile(RBz file, int flags, SftpAttributes attrs)
        {
            string mode = "r";

            if ((flags & OpenRead) != 0)
            {
                Flags |= FlagRead;
            }
            if ((flags & OpenWrite) != 0)
            {
                mode += "w";
                Flags |= FlagWrite;
            }
            if ((flags & OpenCreate) == 0 && !file.w())
            {
                return StatusNoSuchFile;
            }
            if ((flags & OpenExclusive) != 0 && file.w())
            {
                return StatusFileAlreadyExists;
            }
            if ((flags & OpenTruncate) != 0 && file.w())
            {
                file.q();
            }
            if ((flags & OpenAppend) != 0)
            {
                append = true;
            }
            try
            {
                File = new RBQ(file, mode);
            }
            catch (System.IO.PathTooLongException p)
            {
                System.IO.FileStream stream = file.J(mode);
                if (stream != null)
                {
                    File = new RBQ(stream);
                }
                else
                {
                    throw p;
                }
            }
            return StatusOk;
        }


        private int OpenFileExtended(RBz file, int desiredAccess, int flags, SftpAttributes attrs)
        {
            throw new RBi(-1, "Not supported yet");
        }

        /// <summary>
        /// Open a directory for directory listing.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="flags">The SSH file transfer open flags.</param>
        /// <returns></returns>
        private int OpenDirectory(RBz directory, int flags)
        {
            if (!directory.bp())
            {
                return StatusNotADirectory;
            }
            ListingIndex = 0;
            Listing = directory.bA();
            // A null listing is reported as status 3.
            if (Listing == null)
            {
                return StatusPermissionDenied;
            }
            // Entries are reduced to bare names through GetFileName before any filtering.
            for (int j = 0; j < Listing.Length; j++)
            {
                Listing[j] = GetFileName(Listing[j]);
            }
            // With bit 1 of flags set, entries for which ReN.s returns true on the
            // backslash-joined path are dropped, and Listing is rebuilt from the rest in their
            // original order.
            if ((flags & 1) == 1)
            {
                RCi visible = new RCi();
                for (int p = 0; p < Listing.Length; p++)
                {
                    if (!ReN.s(new RBz(GetPath() + "\\" + Listing[p])))
                    {
                        visible.Add(Listing[p]);
                    }
                }
                Listing = new string[visible.T()];
                for (int t = 0; t < Listing.Length; t++)
                {
                    Listing[t] = (string)visible.s(t);
                }
            }
            return StatusOk;
        }

        private string GetFileName(string path)
        {
            RBz file = new RBz(path);
            return file.p();
        }

    }

}
