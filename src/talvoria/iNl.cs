/*
 * Represents one WebSocket frame, used both to build outgoing frames and to parse incoming ones.
 * The constructor splits data larger than maxFrameSize into a head frame plus continuation
 * fragments. B serializes one frame as header, length, mask key and masked payload. R parses step
 * by step: it keeps parseState between calls, returns the offset it reached and resumes when more
 * bytes arrive, putting continuation frames in `fragments`. Version 0 switches both directions to
 * a delimiter-based legacy format, and static helpers build close frames, name close codes and
 * test whether bytes are text.
 */
using rtcv.common.lang;
using rtcv.rpd;
using System;

namespace talvoria
{
    internal sealed class iNl : RBk
    {
        /// <summary>
        /// Error codes 4000 to 4003. The parsers here throw only P for malformed input.
        /// </summary>
        public const int N = 4000;

        public const int D = 4001;

        public const int C = 4002;

        public const int P = 4003;

        public const int O = 0;


        public const int i = 1;


        public const int f = 2;

        public const int l = 3;

        public const int m = 0;


        public const int t = 4;

        /// <summary>
        /// Protocol version 13, the value iND passes to every frame it builds.
        /// </summary>
        public const int E = 13;

        public const int eli = 0;

        public const int elj = 1;

        public const int y = 2;


        /// <summary>
        /// G, elk and u equal the close (8), ping (9) and pong (10) opcodes that iND handles.
        /// </summary>
        public const int G = 8;

        public const int elk = 9;

        public const int u = 10;



        /// <summary>
        /// j, x and a are the auto, text and binary selectors for iND's data type. x also equals
        /// the text opcode.
        /// </summary>
        public const int j = 0;


        public const int x = 1;


        public const int a = 2;


        public const int w = 101;



        public const int H = 400;


        public const int b = 405;


        public const int ell = -1;

        /// <summary>
        /// These close codes match the names returned by c.
        /// </summary>
        public const int q = 1000;

        public const int z = 1001;

        public const int DN = 1002;

        public const int DD = 1003;


        public const int DC = 1005;


        public const int DP = 1006;


        public const int DO = 1007;


        public const int Di = 1008;


        public const int Df = 1009;

        public const int Dl = 1010;

        public const int Dm = 1011;

        public const int Dt = 1015;


        /// <summary>
        /// The same GUID that ValidateHandshake appends to the handshake key.
        /// </summary>
        public const string h = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        public const int DE = 131072;



        /// <summary>
        /// Constructor flag bits: 2 forces opcode 0 on the head frame, and 4 lets the last frame
        /// carry FIN. Bit 1 is not tested here, and the default DG = 5 sets bits 1 and 4.
        /// </summary>
        public const int Dv = 1;


        public const int DR = 2;

        public const int Dy = 4;

        public const int DG = 5;



        /// <summary>
        /// Parser states for R, advanced in order. ParseLegacy uses their literal values 2, 4 and
        /// 6.
        /// </summary>
        private const int StateHeader = 0;



        private const int StateLength = 1;



        private const int StateExtendedLength = 2;



        private const int StateMaskKey = 3;




        private const int StatePayload = 4;



        private const int StateFragments = 5;



        private const int StateComplete = 6;



        private int parseState;


        private bool isFinal;


        private bool rsv1;


        private bool rsv2;


        private bool rsv3;



        private int opcode;


        private bool isMasked;




        /// <summary>
        /// The 7-bit, 16-bit or 64-bit length field. After a parse it must fit in an int.
        /// </summary>
        private long payloadLength;



        private byte[] maskKey = RHC.V;


        private byte[] payload = RHC.V;



        /// <summary>
        /// Continuation frames. On send the constructor fills them. On parse R adds them after a
        /// non-final data frame.
        /// </summary>
        private RCi fragments = new RCi();



        /// <summary>
        /// A value of 0 selects the legacy format in B and R.
        /// </summary>
        private int version = 13;



        public iNl()
    { }

        public iNl(int protocolVersion, int frameType, bool masked, byte[] data, int offset, int count, int maxFrameSize)
            : this(protocolVersion, frameType, masked, data, offset, count, maxFrameSize, 5)
        { }

        /// <summary>
        /// Version 0 copies all data into one frame without splitting. Otherwise the head takes
        /// min(count, maxFrameSize) bytes, with no limit when maxFrameSize is not positive. Masked
        /// frames, including each fragment, get their own 4-byte key from Yx.je(4).
        /// </summary>
        public iNl(int protocolVersion, int frameType, bool masked, byte[] data, int offset, int count, int maxFrameSize, int flags)
        {
            version = protocolVersion;
            this.opcode = frameType;
            if (version == 0)
            {
                payload = RHz.D(data, offset, count);
                return;
            }
            int chunk = ((maxFrameSize > 0) ? Math.Min(count, maxFrameSize) : count);
            payload = RHz.D(data, offset, chunk);
            payloadLength = chunk;
            offset += chunk;
            count -= chunk;
            isMasked = masked;
            if (isMasked)
            {
                maskKey = Yx.je(4);
            }

            // Fragments are built with opcode 0, so they skip this block and keep isFinal false
            // until it is set below. Example: 300000 bytes at 131072 gives a head that is not
            // final, then fragments of 131072 and 37856 with the last one final.
            if (opcode != 0)
            {
                isFinal = count <= 0;
                iNl fragment = null;
                while (count > 0)
                {
                    chunk = ((maxFrameSize > 0) ? Math.Min(count, maxFrameSize) : count);
                    fragment = new iNl(version, 0, isMasked, data, offset, chunk, maxFrameSize, flags);
                    fragments.Add(fragment);
                    offset += chunk;
                    count -= chunk;
                }
                if (fragment != null)
                {
                    fragment.isFinal = true;
                }
                // Without flag 4 no frame is final, leaving the message open for later
                // continuation frames.
                if ((flags & 4) != 4)
                {
                    if (fragment != null)
                    {
                        fragment.isFinal = false;
                    }
                    isFinal = false;
                }
            }
            if ((flags & 2) == 2)
            {
                opcode = 0;
            }
        }

        /// <summary>
        /// Clears all parse results so the next call to R starts at a new frame header.
        /// </summary>
        public void p()
        {
            parseState = StateHeader;
            isFinal = false;
            rsv1 = false;
            rsv2 = false;
            rsv3 = false;
            opcode = 0;
            isMasked = false;
            payloadLength = 0L;
            maskKey = RHC.V;
            payload = RHC.V;
            fragments.Clear();
        }

        /// <summary>
        /// Drops payload already delivered but keeps the parse state. It recurses into the last
        /// fragment, so parsing a partial message can continue.
        /// </summary>
        public void J()
        {
            payload = RHC.V;
            if (Y() > 0)
            {
                I(Y() - 1).J();
            }
        }

        /// <summary>
        /// Sets FIN on the last fragment when there is one, otherwise on this frame. The flag then
        /// marks the end of the whole message.
        /// </summary>
        public void X(bool final)
        {
            if (fragments.T() > 0)
            {
                ((iNl)fragments.v(fragments.T() - 1)).isFinal = final;
                return;
            }
            isFinal = final;
        }

        /// <summary>
        /// True for a complete frame. During fragment parsing it is also true when this frame or
        /// its last fragment still holds undelivered bytes.
        /// </summary>
        public bool R()
        {
            if (M())
            {
                return true;
            }
            if (parseState == 5)
            {
                if (payload != null && payload.Length != 0)
                {
                    return true;
                }
                if (Y() > 0)
                {
                    return I(Y() - 1).R();
                }
            }
            return false;
        }

        public bool M()
        {
            return parseState == 6;
        }

        public string g()
        {
            return RHz.HN(L());
        }

        public int v()
        {
            return opcode;
        }

        public int Y()
        {
            return fragments.T();
        }

        public iNl I(int index)
        {
            return (iNl)fragments.s(index);
        }

        public void M(int protocolVersion)
        {
            version = protocolVersion;
        }

        /// <summary>
        /// Joins this payload with every fragment's full payload, recursively.
        /// </summary>
        public byte[] L()
        {
            RBV output = new RBV();
            output.U(payload);
            for (int index = 0; index < fragments.T(); index++)
            {
                output.U(((iNl)fragments.s(index)).L());
            }
            return output.h();
        }

        /// <summary>
        /// Only the last fragment is added. Earlier ones are skipped here.
        /// </summary>
        public byte[] K()
        {
            RBV output = new RBV();
            output.U(payload);
            if (Y() > 0)
            {
                output.U(I(Y() - 1).L());
            }
            return output.h();
        }

        private byte[] BuildLegacyFrame()
        {
            if (opcode == 8)
            {
                // A legacy close is the two bytes 0xFF 0x00. Other legacy frames are 0x00, then
                // the payload, then 0xFF.
                return new byte[2] { 255, 0 };
            }
            RBV output = new RBV();
            output.p((byte)0);
            output.U(payload);
            output.p(byte.MaxValue);
            return output.h();
        }

        public byte[] B()
        {
            if (version == 0)
            {
                return BuildLegacyFrame();
            }
            RBV output = new RBV();
            // First byte: FIN is 0x80, RSV1 to RSV3 are 0x40, 0x20 and 0x10, and the opcode fills
            // the low 4 bits.
            byte header = 0;
            if (isFinal)
            {
                header |= 128;
            }
            if (rsv1)
            {
                header |= 64;
            }
            if (rsv2)
            {
                header |= 32;
            }
            if (rsv3)
            {
                header |= 16;
            }
            header = (byte)(header | (opcode & 15));
            output.p(header);
            header = 0;
            byte[] extendedLength = null;
            if (isMasked)
            {
                header |= 128;
            }
            // Example: a length of 300 writes 126 plus a 2-byte length, and 70000 writes 127 plus
            // 8 bytes. A length of 125 or less fits in the 7 bits. A mask adds 0x80.
            if (payloadLength > 65535)
            {
                header |= 127;
                extendedLength = new byte[8];
                J(payloadLength, extendedLength, 0, 8);
            }
            else if (payloadLength >= 126)
            {
                header |= 126;
                extendedLength = new byte[2];
                J(payloadLength, extendedLength, 0, 2);
            }
            else
            {
                header = (byte)(header | (payloadLength & 0x7F));
            }
            output.p(header);
            if (extendedLength != null)
            {
                output.U(extendedLength);
            }
            if (isMasked)
            {
                output.U(maskKey);
                // Masking XORs payload bytes in place with key byte index % 4.
                for (int index = 0; index < payload.Length; index++)
                {
                    payload[index] ^= maskKey[index % 4];
                }
            }
            output.U(payload);
            return output.h();
        }

        private int ParseLegacy(byte[] data, int offset)
        {
            byte current;
            // A first byte of 0x00 starts text ending in 0xFF. A byte with the high bit set must
            // be exactly 0xFF and starts a length-prefixed frame. Anything else throws P.
            if (parseState == StateHeader)
            {
                if (data.Length - offset < 1)
                {
                    return offset;
                }
                current = data[offset++];
                isFinal = !IsBitSet(current, 7);
                if ((isFinal && current != 0) || (!isFinal && current != byte.MaxValue))
                {
                    throw new RBi(P, "Invalid data packet.");
                }
                opcode = 1;
                isMasked = false;
                parseState = isFinal ? 4 : 2;
            }
            if (parseState == 2)
            {
                if (data.Length - offset < 1)
                {
                    return offset;
                }
                current = data[offset++];
                payloadLength = 0L;
                if (current != 0)
                {
                    int position = offset;
                    // The length uses 7-bit groups with the high bit meaning more follows: 0x81
                    // 0x00 gives 1*128+0 = 128. Values above int.MaxValue throw.
                    do
                    {
                        payloadLength = payloadLength * 128 + (current & 0x7F);
                        if (payloadLength > int.MaxValue)
                        {
                            throw new RBi(P, "Invalid data packet.");
                        }
                        if (!IsBitSet(current, 7))
                        {
                            break;
                        }
                        if (position >= data.Length)
                        {
                            // Running out of bytes returns to the first length byte, and the state
                            // stays 2, so the next call reads the length again from the start.
                            return offset - 1;
                        }
                        current = data[position++];
                    }
                    while (true);
                    offset = position;
                }
                parseState = 4;
            }
            if (parseState == 4)
            {
                if (payloadLength > 0)
                {
                    if (data.Length - offset < payloadLength)
                    {
                        return offset;
                    }
                    payload = RHz.D(data, offset, (int)payloadLength);
                    offset += (int)payloadLength;
                    parseState = 6;
                }
                else
                {
                    RBV collected = new RBV();
                    collected.U(payload);
                    // Collects bytes until 0xFF, across calls if needed. The loop increment also
                    // steps past the terminator.
                    for (; offset < data.Length && parseState == 4; offset++)
                    {
                        if ((data[offset] & 0xFF) != 255)
                        {
                            collected.p(data[offset]);
                        }
                        else
                        {
                            parseState = 6;
                        }
                    }
                    payload = collected.h();
                    payloadLength = collected.T();
                }
            }
            return offset;
        }

        /// <summary>
        /// Each stage returns the current offset when its bytes are missing. The state is kept, so
        /// a later call with more data resumes there. Null or empty data returns 0.
        /// </summary>
        public int R(byte[] data, int offset)
        {
            if (data == null || data.Length == 0)
            {
                return 0;
            }
            if (version == 0)
            {
                return ParseLegacy(data, offset);
            }
            if (parseState == StateHeader)
            {
                if (data.Length - offset < 1)
                {
                    return offset;
                }
                byte current = data[offset++];
                isFinal = IsBitSet(current, 7);
                rsv1 = IsBitSet(current, 6);
                rsv2 = IsBitSet(current, 5);
                rsv3 = IsBitSet(current, 4);
                opcode = current & 0xF;
                parseState = StateLength;
            }
            if (parseState == StateLength)
            {
                if (data.Length - offset < 1)
                {
                    return offset;
                }
                byte current = data[offset++];
                isMasked = IsBitSet(current, 7);
                payloadLength = current & 0x7F;
                parseState = StateExtendedLength;
            }
            if (parseState == StateExtendedLength)
            {
                if (payloadLength >= 126)
                {
                    int size = ((payloadLength >= 127) ? 8 : 2);
                    if (data.Length - offset < size)
                    {
                        return offset;
                    }
                    // Lengths read as negative or above int.MaxValue are rejected, because
                    // payloads are copied as int-sized arrays.
                    payloadLength = K(data, offset, size);
                    if (payloadLength < 0 || payloadLength > int.MaxValue)
                    {
                        throw new RBi(P, "Invalid data packet.");
                    }
                    offset += size;
                }
                parseState = ((!isMasked) ? StatePayload : StateMaskKey);
            }
            if (parseState == StateMaskKey)
            {
                if (data.Length - offset < 4)
                {
                    return offset;
                }
                maskKey = RHz.D(data, offset, 4);
                offset += 4;
                parseState = StatePayload;
            }
            if (parseState == StatePayload)
            {
                if (data.Length - offset < payloadLength)
                {
                    return offset;
                }
                payload = RHz.D(data, offset, (int)payloadLength);
                offset += (int)payloadLength;
                if (isMasked)
                {
                    for (int index = 0; index < payload.Length; index++)
                    {
                        payload[index] ^= maskKey[index % 4];
                    }
                }
                // Final frames and continuation frames complete here. A non-final data frame goes
                // on to collect continuations in `fragments`.
                parseState = ((isFinal || opcode == 0) ? StateComplete : StateFragments);
            }
            if (parseState == StateFragments)
            {
                iNl fragment = null;
                // An unfinished last fragment keeps parsing. Otherwise a new child frame is
                // started.
                if (fragments.T() > 0)
                {
                    fragment = (iNl)fragments.s(fragments.T() - 1);
                    if (fragment.M())
                    {
                        fragment = new iNl();
                        fragments.Add(fragment);
                    }
                }
                else
                {
                    fragment = new iNl();
                    fragments.Add(fragment);
                }
                offset = fragment.R(data, offset);
                // The message completes only when a child frame completes with FIN set.
                if (fragment.M() && fragment.isFinal)
                {
                    parseState = StateComplete;
                }
                else
                {
                    return offset;
                }
            }
            return offset;
        }

        public static string c(int code)
        {
            switch (code)
            {
                case 1000:
                    return "Normal Closure";
                case 1001:
                    return "Going Away";
                case 1002:
                    return "Protocol Error";
                case 1003:
                    return "Unsupported Data";
                case 1005:
                    return "No Status Received";
                case 1006:
                    return "Abnormal Closure";
                case 1007:
                    return "Invalid Frame Payload Data";
                case 1008:
                    return "Policy Violation";
                case 1009:
                    return "Message Too Big";
                case 1010:
                    return "Mandatory Extension Missing";
                case 1011:
                    return "Internal Server Error";
                case 1015:
                    return "TLS Handshake Error";
                default:
                    // Unknown codes get an empty name, and callers then fall back to another text.
                    return "";
            }
        }

        /// <summary>
        /// A close payload is the 2-byte code followed by the reason encoded by RHz.Hr. The -1
        /// keeps it unsplit.
        /// </summary>
        public static iNl B(int protocolVersion, int code, string reason, bool masked)
        {
            RBV output = new RBV();
            byte[] codeBytes = new byte[2];
            J(code, codeBytes, 0, codeBytes.Length);
            output.U(codeBytes);
            output.U(RHz.Hr(reason));
            return new iNl(protocolVersion, 8, masked, output.h(), 0, output.T(), -1);
        }

        public static void J(long value, byte[] buffer, int offset, int count)
        {
            RHz.X(value, buffer, offset, count);
        }

        public static long K(byte[] buffer, int offset, int count)
        {
            return RHz.Nz(buffer, offset, count);
        }

        /// <summary>
        /// Bit 7 is the most significant, so IsBitSet(0x81, 7) is true.
        /// </summary>
        private static bool IsBitSet(byte value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// True when decoding the bytes to a string and encoding them again gives the same bytes.
        /// iND uses this to choose text or binary.
        /// </summary>
        public static bool s(byte[] data, int offset, int count)
        {
            byte[] roundTrip = RHz.Hr(RHz.NX(data, offset, count));
            return RBV.p(data, offset, roundTrip, 0, count);
        }
    }

}
