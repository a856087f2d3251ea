/*
 * Holds the metadata and content source for one tar-style archive entry: names, paths, owner and
 * group, link name, times, size, permission and checksum bytes, type flags, and data given either
 * as a stream or as an in-memory byte array. Every constructor sets the default permissions
 * through uz("644"), so permissions is never null on a fresh entry. The size accessor and the type
 * setter depend on other fields, and DG picks between in-memory data and the source stream when
 * the content is read.
 */
using System;

namespace talvoria
{
    internal class RDP : RBk
    {
        /// <summary>
        /// Allocates the 8-byte permission field and fills it with the overload below.
        /// </summary>
        public static byte[] v(byte[] digits)
        {
            byte[] header;
            header = new byte[8];
            v(digits, header);
            return header;
        }

        /// <summary>
        /// Layout: four fixed leading bytes, the three permission digits at indexes 4 to 6, then a
        /// zero byte at index 7. Dl reads the digits back from index 4, so the two must stay in
        /// step. digits must hold at least three bytes.
        /// </summary>
        public static void v(byte[] digits, byte[] header)
        {
            header[0] = 48;
            header[1] = 49;
            header[2] = 48;
            header[3] = 48;
            header[4] = digits[0];
            header[5] = digits[1];
            header[6] = digits[2];
            header[7] = 0;
        }

        /// <summary>
        /// -1 means no index has been assigned yet.
        /// </summary>
        private int entryIndex = -1;
        private string owner = "";
        private string entryName = "";
        private string filePath = "";
        private string displayName = "";
        private string linkName = "";
        private string groupName = "";
        /// <summary>
        /// -1 is a sentinel: DD treats any other value as meaning the header was already read, so
        /// size is reliable.
        /// </summary>
        private long modifiedTime = -1;
        private long size = -1;
        private byte[] permissions;
        private byte[] checksum;
        private RCD sourceStream = null;
        private RCD dataStream = null;
        private bool selected = false;

        public const int kow = 0;
        public const int u = 1;
        public const int N = 2;
        public const int kox = 3;
        private bool headerOnly = false;
        private bool isLocked;
        private int position;

        private int fileType = kow;
        private long headerSize;
        private long contentModifiedTime = 0;
        /// <summary>
        /// Empty data makes DG fall back to the source stream.
        /// </summary>
        private byte[] data = RHC.V;
        private bool enabled = true;
        private byte[] extraField = RHC.V;

        public RDP(string name, string path)
        {
            entryName = name;
            filePath = path;
            uz("644");
        }

        public RDP(string name, RCD stream)
        {
            entryName = name;
            sourceStream = stream;
            uz("644");
        }

        /// <summary>
        /// The entry name is the last path component, e.g. "dir/x.txt" gives "x.txt".
        /// </summary>
        public RDP(string path)
        {
            filePath = path;
            entryName = ND(path);
            uz("644");
        }

        public RDP()
        {
            uz("644");
        }

        public bool D()
        {
            return enabled;
        }

        public bool f()
        {
            return selected;
        }

        public bool v()
        {
            return headerOnly;
        }

        public int R()
        {
            return position;
        }

        public string K()
        {
            return owner;
        }

        public long a()
        {
            return headerSize;
        }

        public string w()
        {
            return entryName;
        }

        // mod spec time
        public long s()
        {
            return modifiedTime;
        }

        public int q()
        {
            return entryIndex;
        }

        // mod content
        public long z()
        {
            return contentModifiedTime;
        }

        public string DN()
        {
            return filePath;
        }

        /// <summary>
        /// Returns the stored size once a modified time is set. Otherwise it uses the length of the
        /// file at filePath, or -1 if that file does not exist.
        /// </summary>
        public long DD()
        {
            // modifiedTime is not -1 when a Tar has already been read from input stream
            // because we're converting a tar header object into a file on disk
            // If the modified time is -1 then check file to see how big it is
            if (modifiedTime != -1) {
                return size;
            }
            if (new RBz(filePath).w()) {
                return new RBz(filePath).t; // new file spec is to use file path and let this class set file length
            }
            return -1;
        }

        public int DC()
        {
            return fileType;
        }

        public string DP()
        {
            return displayName;
        }

        public RCD DO()
        {
            return sourceStream;
        }

        public string Di()
        {
            return linkName;
        }

        public bool Df()
        {
            return isLocked;
        }

        /// <summary>
        /// Reads back the three digit bytes that v placed at indexes 4 to 6.
        /// </summary>
        public string Dl()
        {
            return RHz.NI(permissions, 4, 3);
        }

        public byte[] Dm()
        {
            return permissions;
        }

        public byte[] Dt()
        {
            return checksum;
        }

        public string DE()
        {
            return groupName;
        }

        public byte[] Dv()
        {
            return data;
        }

        public byte[] DR()
        {
            return extraField;
        }

        public void e(bool value)
        {
            enabled = value;
        }

        public void w(bool value)
        {
            selected = value;
        }

        public void c(bool value)
        {
            headerOnly = value;
        }

        public void D(int value)
        {
            position = value;
        }

        public void R(string value)
        {
            owner = value;
        }

        // This is the number of bytes sent to the file header 
        public void o(long value)
        {
            headerSize = value;
        }

        public void M(string value)
        {
            entryName = value;
        }

        // mod spec
        public void J(long value)
        {
            modifiedTime = value;
        }

        public void z(int value)
        {
            entryIndex = value;
        }

        // mod content
        public void uv(long value)
        {
            contentModifiedTime = value;
        }

        public void ue(string value)
        {
            filePath = value;
        }

        public void uw(long value)
        {
            size = value;
        }

        // If adding a file to a tar archive, the file type determines
        // whether or not to write out the contents of the filename.
        // Directories will only contain the entry header.
        public void uc(int type)
        {
            // Type u forces content to be written, while N and kox mark the entry as header only.
            // Type kow leaves headerOnly as it was.
            fileType = type;
            if (fileType == u) {
                headerOnly = false;
            }
            if (fileType == N) {
                headerOnly = true;
            }
            if (fileType == kox) {
                headerOnly = true;
            }
        }

        // Usually equal to filename
        public void uD(string value)
        {
            displayName = value;
        }

        // Can be used to create a TAR from another source that is a stream instead of a file
        public void uR(RCD stream)
        {
            sourceStream = stream;
        }

        public void uo(string value)
        {
            // null is stored as "" so callers can compare the link name without a null check.
            linkName = value == null ? "" : value;
        }

        public void uM(bool value)
        {
            isLocked = value;
        }

        public void uJ(byte[] value)
        {
            permissions = value;
        }

        /// <summary>
        /// Throws error 129 unless the converted value is exactly three bytes, each from '0' to
        /// '7'. Then it replaces the whole permission field.
        /// </summary>
        public void uz(string value)
        {
            byte[] digits = RHz.Hf(value);
            if (digits.Length != 3) {
                throw new RBi(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
            }
            for (int index = 0; index < 3; index++) {
                if (digits[index] < '0' || digits[index] > '7') {
                    throw new RBi(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
                }
            }
            permissions = v(digits);
        }

        public void Nv(byte[] value)
        {
            checksum = value;
        }

        public void Ne(string value)
        {
            groupName = value;
        }

        public void Nw(byte[] value)
        {
            data = value;
        }

        /// <summary>
        /// Replaces data with a new count-length array filled from source at offset, instead of
        /// keeping source itself.
        /// </summary>
        public void v(byte[] source, int offset, int count)
        {
            data = new byte[count];
            RBH.Y(source, offset, data, 0, count);
        }

        public void Nc(byte[] value)
        {
            // null is ignored, so the previous extra field stays in place.
            if (value != null) {
                extraField = value;
            }
        }

        public static string ND(string path)
        {
            // Both separator kinds count. For "a/b\c.txt", '/' is at 1 and '\' at 3, so NR gives 3
            // and the name is "c.txt". With no separator, the whole path is returned.
            int separator = NR(path);
            if (separator == -1) {
                return path;
            }
            return RHz.IM(path, separator + 1);
        }

        protected internal static int NR(string path)
        {
            int backslash = path.LastIndexOf('\\');
            // Taking the larger index picks whichever separator occurs last; -1 results only when
            // neither is present.
            return System.Math.Max(path.LastIndexOf('/'), backslash);
        }

        // Note: needs to be no more than 12 bytes
        // Not octal, not null terminate
        public string Dy()
        {
            return RHz.HD(RHz.h(8, extraField));
        }

        public override object Clone()
        {
            // The copy is shallow, so the clone shares the permission, checksum, data and extra
            // arrays and both streams with the original.
            return MemberwiseClone();
        }

        internal RCD DG()
        {
            // The stream over data is created once and cached, so repeated calls continue reading
            // from the same position rather than starting over.
            if (data != null && data.Length != 0) {
                if (this.dataStream == null) {
                    this.dataStream = new RCj(data);
                }
                return dataStream;
            }
            // With no in-memory data, content comes from the stream given in the constructor or
            // uR. That stream may be null.
            return this.DO();
        }
    }
}
