using System;
using System.Runtime.CompilerServices;

namespace talvoria {

    /// <summary>
    /// Base MQTT packet: the first byte holds the type in the high 4 bits and the flags in the low
    /// 4, followed by a variable-length remaining length.
    /// </summary>
    internal class Rfs : RBk {
        /// <summary>MQTT control packet type number, CONNECT.</summary>
        public const int P = 1;
        /// <summary>MQTT control packet type number, CONNACK.</summary>
        public const int t = 2;
        /// <summary>MQTT control packet type number, PUBLISH.</summary>
        public const int izu = 3;
        /// <summary>MQTT control packet type number, PUBACK.</summary>
        public const int d = 4;
        /// <summary>MQTT control packet type number, PUBREC.</summary>
        public const int S = 5;
        /// <summary>MQTT control packet type number, PUBREL.</summary>
        public const int k = 6;
        /// <summary>MQTT control packet type number, PUBCOMP.</summary>
        public const int izv = 7;
        /// <summary>MQTT control packet type number, SUBSCRIBE.</summary>
        public const int y = 8;
        /// <summary>MQTT control packet type number, SUBACK.</summary>
        public const int L = 9;
        /// <summary>MQTT control packet type number, UNSUBSCRIBE.</summary>
        public const int izy = 10;
        /// <summary>MQTT control packet type number, UNSUBACK.</summary>
        public const int C = 11;
        /// <summary>MQTT control packet type number, PINGREQ.</summary>
        public const int jaa = 12;
        /// <summary>MQTT control packet type number, PINGRESP.</summary>
        public const int W = 13;
        /// <summary>MQTT control packet type number, DISCONNECT.</summary>
        public const int F = 14;

        /// <summary>Bit mask for duplicate-delivery flag.</summary>
        private const int DUP = 8;

        /// <summary>Bit mask for QoS enumeration value.</summary>
        private const int QOS = 6;

        // ------------------------------------------------------------------
        // fields
        // ------------------------------------------------------------------

        /// <summary>The buffer that carries the packet bytes.</summary>
        private iTz buffer;

        /// <summary>The packet type.</summary>
        private int type;

        /// <summary>The packet flags.</summary>
        private int flags;

        /// <summary>Cached remaining length of the packet; negative until the packet is encoded.</summary>
        private int vhStart = -1;

        /// <summary>The packet identifier.</summary>
        private int plStart = -1;
        /// <summary>
        /// Number of bytes used by the remaining-length field, from 1 to 4.
        /// </summary>
        private int digits;

        // ------------------------------------------------------------------
        // constructors
        // ------------------------------------------------------------------

        /// <summary>The decoding constructor; creates an instance to represent an existing packet.</summary>
        public Rfs(byte[] c) : base() {
            this.buffer = new iTz(c);
            this.type = (int)((c[0] & 0xF0) >> 4);
            this.flags = c[0] & 0x0F;
            int[] digCount = new int[1];
            this.vhStart = Rfs.ReadRemainingLength(c, digCount);
            this.digits = digCount[0];
            this.s();
            // These types carry a 2-byte packet identifier straight after the fixed header.
            if (this.type == 4 || this.type == 5 || this.type == 6 || this.type == 7 || this.type == 9 || this.type == 11) {
                this.plStart = this.DN();
                this.s();
            }
        }


        /// <summary>The encoding constructor; creates an instance to be encoded.</summary>
        public Rfs(int type) : base() {
            this.type = type;
            this.flags = 0;
            this.vhStart = -1;
            this.digits = 0;
            this.buffer = new iTz();
            this.buffer.Sd(((this.type << 4) | this.flags) & 0xFF);
        }


        /// <summary>Yields this packet's 'type' value, e.g., CONNECT, PUBLSH, etc.</summary>
        public int D() {
            return this.type;
        }


        /// <summary>Yields this packet's 'name' value, e.g., 'CONNECT', 'PUBLSH', etc.</summary>
        public string f() {
            return Rfs.h(this.type);
        }


        /// <summary>Accessor to this packet's 'DUP' flag.</summary>
        public bool v() {
            return (this.flags & DUP) != 0;
        }


        /// <summary>Accessor to this packet's 'RETAIN' flag.</summary>
        public bool R() {
            return (this.flags & 0x01) != 0;
        }

        /// <summary>Accessor to this packet's 'QOS' flag.</summary>
        public int K() {
            return ((this.flags & QOS) >> 1);
        }


        /// <summary>Yields the remaining length of the packet; negative until the packet is encoded.</summary>
        public int a() {
            return this.vhStart;
        }


        /// <summary>Yields the packet identifier.</summary>
        public int w() {
            return this.plStart;
        }

        public void Y(bool first) {
            if (first) {
                this.flags |= DUP;
            }
            else {
                this.flags &= ~DUP;
            }
            // The header byte is rewritten at once so that the buffer always matches the flags.
            this.buffer.h(0, unchecked((byte)(((this.type << 4) | this.flags) & 0xFF)));
        }


        /// <summary>Sets the 'retain' flag.</summary>
        public void X(bool retain) {
            if (retain) {
                this.flags |= 0x01;
            }
            else {
                this.flags &= ~0x01;
            }
            this.buffer.h(0, unchecked((byte)(((this.type << 4) | this.flags) & 0xFF)));
        }

        /// <summary>Sets the 'QOS' flag.</summary>
        public void D(int qos) {
            this.flags &= ~QOS;
            if (qos > 0) {
                // The QoS value goes into bits 1 and 2; for example, qos 2 gives flags | 4.
                this.flags |= (qos << 1);
            }
            this.buffer.h(0, unchecked((byte)(((this.type << 4) | this.flags) & 0xFF)));
        }


        /// <summary>Sets the packet identifier.</summary>
        public void s(int c) {
            this.plStart = c;
        }


        /// <summary>Appends raw bytes to the packet.</summary>
        public void T(byte[] c) {
            this.buffer.Sa(c);
        }

        /// <summary>Encodes a string and appends it to the packet.</summary>
        public void v(string c) {
            byte[] u8 = RHz.Hr(c);
            this.buffer.ST(u8.Length);
            this.buffer.Sa(u8);
        }

        /// <summary>Appends a single byte to the packet buffer.</summary>
        public void p(int c) {
            this.buffer.Sd(c);
        }


        /// <summary>Appends a value to the packet buffer, encoded as a 16-bit value.</summary>
        public void g(int c) {
            this.buffer.ST(c);
        }

        /// <summary>Returns the constructed packet as an array of bytes.</summary>
        public virtual byte[] EH() {
            if (this.vhStart < 0) {
                this.DP();
            }
            return this.buffer.K();
        }


        /// <summary>Skips past the fixed header in the reader.</summary>
        public void s() {
            // Steps over the type byte and the length digits.
            this.buffer.R(this.digits + 1);
        }

        /// <summary>Reads the next byte-encoded value.</summary>
        public byte q() {
            return this.buffer.p();
        }


        /// <summary>Reads a UTF-8 encoded string.</summary>
        public string z() {
            int c = this.buffer.o();
            return RHz.HN(this.buffer.SV(c));
        }

        /// <summary>Reads the next two-byte integer value.</summary>
        public int DN() {
            return this.buffer.o() & 0xFFFF;
        }


        /// <summary>Reads at most the next specified number of bytes.</summary>
        public byte[] q(int c) {
            return this.buffer.SV(c);
        }


        /// <summary>Yields the next read position within this packet. Can be used to start a secondary 'property' parser.</summary>
        public int DD() {
            return this.buffer.r;
        }


        /// <summary>Starts at present position and parses the following unsigned base-128 value; see mqttv5 properties.</summary>
        public int DC() {
            return Rfs.v(this.buffer, null);
        }

        /// <summary>Interprets the next unsigned base-128 integer directly from the specified data array.</summary>
        public static int v(iTz c, int[] j) {
            byte ch;
            int n = 0;
            int i = 0;
            int shifter = 1;
            do {
                ch = c.p();
                i++;
                n += ((int)(ch & 0x7F)) * shifter;
                shifter *= 128;
            }
            while ((ch & 0x80) != 0);
            if (j != null) {
                j[0] = (int)(i);
            }
            return n;
        }

        /// <summary>Interprets a packet-type value based on known types.</summary>
        public static string h(int c) {
            if (c < 1 || c > 14) {
                return "UNKNOWN";
            }
            return Rfs.trio[c];
        }
        /// <summary>
        /// Returns null, and consumes nothing, while the reader holds less than one complete
        /// packet.
        /// </summary>
        public static Rfs e(RBV r) {
            if (r.T() < 2) {
                return null;
            }
            // At most 5 bytes are enough to hold the type byte and a length of up to 4 digits.
            byte[] raw = r.T() > 5 ? r.f(0, 5) : r.h();
            int[] digCount = new int[1];
            int remLen = Rfs.ReadRemainingLength(raw, digCount);
            if (remLen == -1) {
                return null;
            }
            // Example: a remaining length of 200 takes 2 digits, so the size is 1 + 2 + 200 = 203.
            int size = 1 + digCount[0] + remLen;
            if (size > r.T()) {
                return null;
            }
            int type = ((int)raw[0] >> 4);
            Rfs packet = null;
            if (type == 3) {
                packet = new Rxz(r.f(0, size));
            }
            else {
                packet = new Rfs(r.f(0, size));
            }
            // The packet's bytes are removed from the reader only after it has been built.
            r.L(0, size);
            return packet;
        }


        /// <summary>Interprets the length of the packet from a raw block of bytes.</summary>
        private static int ReadRemainingLength(byte[] c, int[] j) {
            byte ch;
            int n = 0;
            int shifter = 1;
            int digits = 1;

            do {
                // Gives -1 when the bytes run out before the last length digit, which means the
                // packet is still incomplete.
                if (digits >= c.Length) {
                    return (-1);
                }
                ch = c[digits];
                digits++;
                n += ((int)(ch & 0x7F)) * shifter;
                shifter *= 128;
            }
            while ((ch & 0x80) != 0);
            if (j != null) {
                j[0] = (int)(digits - 1);
            }
            return n;
        }


        /// <summary>Encodes the remaining length into the packet header.</summary>
        protected internal void DP() {

            // calculate the number of remaining bytes
            this.vhStart = this.buffer.B() - 1;

            // now re-write the packet
            byte type = this.buffer.p(0);             // first byte is type/flags
            // Takes everything after the placeholder type byte; the buffer then holds no length
            // yet.
            byte[] ptr = this.buffer.c(1, this.vhStart);  // pull 'variable header/payload' part                       

            // encode the size
            this.digits = 0;
            long x = this.vhStart;
            byte[] encodedBytes = new byte[4];
            do {
                byte digit = (byte)(x % 128); x /= 128;
                if (x > 0) {
                    digit |= 0x80; // set the 'more data to come' bit
                }
                encodedBytes[this.digits++] = unchecked((byte)(digit & 0xFF));
            }
            while (x > 0 && this.digits < 4);

            // now re-encode the packet
            this.buffer.h();
            this.buffer.Sp(type);
            this.buffer.c(encodedBytes, 0, this.digits);
            this.buffer.Sa(ptr);
        }

        private static String[] trio = { "", "CONNECT", "CONNACK", "PUBLISH", "PUBACK", "PUBREC",
                "PUBREL", "PUBCOMP", "SUBSCRIBE", "SUBACK", "UNSUBSCRIBE", "UNSUBACK", "PINGREQ",
                "PINGRESP", "DISCONNECT" };
    }

}
