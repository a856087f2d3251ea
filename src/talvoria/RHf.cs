/*
 * Holds the record signatures, header field offsets, extra-field ids and size limits that the
 * archive reader and rewriter use to find and check records.
 */
namespace talvoria
{
	/// <summary>
	/// Constants of the zip file format.
	/// </summary>
	sealed internal class RHf
	{
        public const int G = 30;
        /// <summary>
        /// The signature of the local file header; the central header (A), end record (m), Zip64
        /// end record (d) and its locator (r) follow below.
        /// </summary>
        public const int y = 0x04034b50;
        public const int o = 4;
        public const int B = 6;
        public const int F = 14;
        public const int p = 26;
        public const int q = 30;

        public const int T = 1;
        public const int h = 39169;
        public const int E = 23;

        public const int u = 0x08074b50;
        public const int v = 16;

        public const int d = 0x06064b50;
        public const int r = 0x07064b50;

        public const int w = 20;

        public const int A = 0x02014b50;
        public const int i = 46;
        public const int L = 6;
        public const int k = 8;
        public const int x = 10;
        public const int N = 28;
        public const int s = 30;
        public const int C = 32;
        public const int j = 42;

        public const int m = 0x06054b50;

        public const int z = 22;
        public const int yG = 10;

        public const int yy = 16;
        public const int yo = 20;
        public const int yB = 2048;
        /// <summary>
        /// The backward search for the end record stops here: its 22-byte minimum (z) plus the
        /// largest archive comment of 65535 bytes.
        /// </summary>
        public const int yF = 65557;
        public const long K = 4200000000L;
        public const long kyk = 4294967294L;
        public const int yp = 65534;

        public RHf()
		{
		}
	}

}
