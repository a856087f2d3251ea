/*
 * Represents one WebSocket frame together with its continuation fragments. The larger constructor
 * copies the payload and, when a fragment size is given, splits the rest into child continuation
 * frames stored in fragments. Encode writes only this frame's own header and payload, so each
 * fragment is encoded on its own. Decode is a resumable state machine: each call consumes what it
 * can from position and returns the new position, or, when too few bytes are present, the position
 * where it stopped, so the caller can call again with more data. VersionLegacy switches both
 * directions to the older marker-delimited format.
 */
using System;

namespace Ixvazo
{
    // WebSocket frame
    internal sealed class WebSocketFrame : AtomBase
    {
        /// <summary>
        /// ErrorInvalidPacket is the code thrown below for malformed frames.
        /// </summary>
        public const int ErrorGeneral = 4000;
        public const int ErrorConnection = 4001;
        public const int ErrorHandshake = 4002;
        public const int ErrorInvalidPacket = 4003;
        public const int ReadyStattorleLixing = 0;
        public const int ReadyStateOpen = 1;
        public const int ReadyStateClosing = 2;
        public const int ReadyStateClosed = 3;
        public const int VersionLegacy = 0;
        public const int VersionDraft04 = 4;
        public const int VersionRfc6455 = 13;
        public const int OpcodeContinuation = 0;
        public const int OpcodeText = 1;
        public const int OpcodeBinary = 2;
        public const int OpcodeClose = 8;
        public const int OpcodePing = 9;
        public const int OpcodePong = 10;

        public const int RoleNone = 0;
        public const int RoleClient = 1;
        public const int RoleServer = 2;
        public const int HttpSwitchingProtocols = 101;
        public const int HttpBadRequest = 400;
        public const int HttpMethodNotAllowed = 405;
        /// <summary>
        /// A fragment size of zero or less, such as this one, keeps the whole payload in one frame.
        /// </summary>
        public const int NoFragmentation = -1;
        /// <summary>
        /// Close status codes; GetCloseReason maps each one to its text, and CreateClose puts one
        /// at the start of a close payload.
        /// </summary>
        public const int CloseNormal = 1000;
        public const int CloseGoingAway = 1001;
        public const int CloseProtocolError = 1002;
        public const int CloseUnsupportedData = 1003;
        public const int CloseNoStatus = 1005;
        public const int CloseAbnormal = 1006;
        public const int CloseInvalidPayload = 1007;
        public const int ClosePolicyViolation = 1008;
        public const int CloseMessageTooBig = 1009;
        public const int CloseMandatoryExtension = 1010;
        public const int CloseInternalError = 1011;
        public const int CloseTlsHandshake = 1015;
        public const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        public const int BufferSize = 131072;
        /// <summary>
        /// Bit flags for the options argument. OptionContinuation forces the opcode to
        /// continuation, OptionFinal lets the last frame carry the final flag, and OptionDefault is
        /// OptionBasic plus OptionFinal (1 | 4 = 5).
        /// </summary>
        public const int OptionBasic = 1;
        public const int OptionContinuation = 2;
        public const int OptionFinal = 4;
        public const int OptionDefault = 5;

        /// <summary>
        /// Decode states, in the order a frame's bytes arrive; the state persists between calls so
        /// one frame can be parsed from several partial buffers.
        /// </summary>
        private const int ParseHeader = 0;
        private const int ParseLength = 1;
        private const int ParseExtendedLength = 2;
        private const int ParseMask = 3;
        private const int ParsePayload = 4;
        private const int ParseFragments = 5;
        private const int ParseComplete = 6;

        private int state = ParseHeader;
        private bool isFinal = false;
        private bool rsv1 = false;
        private bool rsv2 = false;
        private bool rsv3 = false;
        private int opcode = OpcodeContinuation;
        private bool isMasked = false;
        private long payloadLength = 0;
        /// <summary>
        /// Empty until masking is used; Encode and Decode apply the key as payload[i] ^= maskKey[i
        /// % 4].
        /// </summary>
        private byte[] maskKey = PlatformInfo.EmptyBytes;
        private byte[] payload = PlatformInfo.EmptyBytes;
        /// <summary>
        /// Continuation frames that follow this one, either split off by the constructor or parsed
        /// in ParseFragments.
        /// </summary>
        private ObjectList fragments = new ObjectList();
        /// <summary>
        /// Frames built by the default constructor, including fragments created while decoding,
        /// parse in this format unless SetVersion changes it.
        /// </summary>
        private int version = VersionRfc6455;

        public WebSocketFrame(){}

        public WebSocketFrame(
            int protocolVersion,
            int frameOpcode,
            bool masked,
            byte[] data,
            int offset,
            int count,
            int fragmentSize)
            : this(protocolVersion, frameOpcode, masked, data, offset, count, fragmentSize, OptionDefault)
        {}

        /// <summary>
        /// Worked example with count 10, fragmentSize 4 and OptionDefault: this frame keeps 4 bytes
        /// and is not final, and two continuation fragments of 4 and 2 bytes are added, the last
        /// one marked final. With the legacy version, the whole range is copied and masking and
        /// fragmentation are skipped.
        /// </summary>
        public WebSocketFrame(
            int protocolVersion,
            int frameOpcode,
            bool masked,
            byte[] data,
            int offset,
            int count,
            int fragmentSize,
            int options)
        {
            version = protocolVersion;
            opcode = frameOpcode;
            if (version == VersionLegacy)
            {
                payload = StringHelper.CopyRange(data, offset, count);
                return;
            }
            int length = (fragmentSize > 0) ? Math.Min(count, fragmentSize) : count;
            payload = StringHelper.CopyRange(data, offset, length);
            // payloadLength is set only on this non-legacy path.
            payloadLength = length;
            offset += length;
            count -= length;
            isMasked = masked;
            if (isMasked)
            {
                // Each frame gets its own random 4-byte key, including each fragment, because
                // fragments are built through this same constructor.
                maskKey = CryptoUtilities.GenerateRandomBytes(4);
            }
            // Fragments are created with OpcodeContinuation, so this block runs only for the first
            // frame and the split does not recurse.
            if (opcode != OpcodeContinuation)
            {
                isFinal = (count <= 0);
                WebSocketFrame fragment = null;
                while (count > 0)
                {
                    length = (fragmentSize > 0) ? Math.Min(count, fragmentSize) : count;
                    // Each fragment receives at most fragmentSize bytes, so its own call takes the
                    // whole range it is given.
                    fragment = new WebSocketFrame(version, OpcodeContinuation, isMasked, data, offset, length, fragmentSize, options);
                    fragments.Add(fragment);
                    offset += length;
                    count -= length;
                }
                if (fragment != null)
                {
                    fragment.isFinal = true;
                }
                // Without OptionFinal, neither this frame nor the last fragment is final, which
                // leaves the message open for more frames; SetFinal can mark it later.
                if ((options & OptionFinal) != OptionFinal)
                {
                    if (fragment != null)
                    {
                        fragment.isFinal = false;
                    }
                    isFinal = false;
                }
            }
            // Applied after splitting, so the first frame can be sent as a continuation of an
            // earlier message while its fragments stay as they are.
            if ((options & OptionContinuation) == OptionContinuation)
            {
                opcode = OpcodeContinuation;
            }
        }

        /// <summary>
        /// Returns to ParseHeader so the same object can decode the next frame; version is kept.
        /// </summary>
        public void Reset()
        {
            state = ParseHeader;
            isFinal = false;
            rsv1 = false;
            rsv2 = false;
            rsv3 = false;
            opcode = OpcodeContinuation;
            isMasked = false;
            payloadLength = 0;
            maskKey = PlatformInfo.EmptyBytes;
            payload = PlatformInfo.EmptyBytes;
            fragments.Clear();
        }

        /// <summary>
        /// Clears this payload and, recursively, the payload of the last fragment only; earlier
        /// fragments keep theirs.
        /// </summary>
        public void ClearPayload()
        {
            payload = PlatformInfo.EmptyBytes;
            if (GetFragmentCount() > 0)
            {
                GetFragment(GetFragmentCount() - 1).ClearPayload();
            }
        }

        /// <summary>
        /// When fragments are present, the flag goes on the last fragment, which is the frame that
        /// ends the message.
        /// </summary>
        public void SetFinal(bool final)
        {
            if (fragments.GetCount() > 0)
            {
                ((WebSocketFrame)fragments.Get(fragments.GetCount() - 1)).isFinal = final;
                return;
            }
            isFinal = final;
        }

        /// <summary>
        /// Lets a caller see data before the message is complete: in ParseFragments, this frame's
        /// payload or any data in the last fragment counts.
        /// </summary>
        public bool HasData()
        {
            if (IsComplete())
            {
                return true;
            }
            if (state == ParseFragments)
            {
                if (payload != null && payload.Length > 0)
                {
                    return true;
                }
                if (GetFragmentCount() > 0)
                {
                    return GetFragment(GetFragmentCount() - 1).HasData();
                }
            }
            return false;
        }

        public bool IsComplete()
        {
            return (state == ParseComplete);
        }

        public string GetText()
        {
            return StringHelper.DecodeUtf8(GetData());
        }

        public int GetOpcode()
        {
            return opcode;
        }

        public int GetFragmentCount()
        {
            return fragments.GetCount();
        }

        public WebSocketFrame GetFragment(int index)
        {
            return (WebSocketFrame)fragments.Get(index);
        }

        public void SetVersion(int protocolVersion)
        {
            version = protocolVersion;
        }

        /// <summary>
        /// Concatenates this payload with every fragment's data in order; each fragment's own
        /// fragments are included recursively.
        /// </summary>
        public byte[] GetData()
        {
            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.Append(payload);
            for (int index = 0; index < fragments.GetCount(); index++)
            {
                buffer.Append(((WebSocketFrame)fragments.Get(index)).GetData());
            }
            return buffer.ToByteArray();
        }

        /// <summary>
        /// Differs from GetData by taking only the last fragment, not all of them.
        /// </summary>
        public byte[] GetLastData()
        {
            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.Append(payload);
            if (GetFragmentCount() > 0)
            {
                buffer.Append(GetFragment(GetFragmentCount() - 1).GetData());
            }
            return buffer.ToByteArray();
        }

        /// <summary>
        /// Legacy framing: a close frame is the two bytes 255 and 0; any other frame is 0, then the
        /// payload, then 255.
        /// </summary>
        private byte[] EncodeLegacy()
        {
            if (opcode == OpcodeClose)
            {
                return new byte[] {(byte)255, (byte)0};
            }
            ByteBuffer2 buffer = new ByteBuffer2();
            buffer.Append(0);
            buffer.Append(payload);
            buffer.Append(255);
            return buffer.ToByteArray();
        }

        /// <summary>
        /// Header byte: bit 7 is final, bits 6 to 4 are the reserved flags, and the low 4 bits are
        /// the opcode. Second byte: bit 7 is masked, plus a length that is inline below 126, is 126
        /// followed by 2 length bytes up to 65535, or is 127 followed by 8. For example, a 300-byte
        /// payload gives 126 and two bytes, and 70000 gives 127 and eight.
        /// </summary>
        public byte[] Encode()
        {
            if (version == VersionLegacy)
            {
                return EncodeLegacy();
            }
            ByteBuffer2 buffer = new ByteBuffer2();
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
            header |= (byte)(opcode & 15);
            buffer.Append(header);
            header = 0;
            byte[] extendedLength = null;
            if (isMasked)
            {
                header |= 128;
            }
            if (payloadLength > 65535)
            {
                header |= 127;
                extendedLength = new byte[8];
                WriteLength(payloadLength, extendedLength, 0, 8);
            }
            else if (payloadLength >= 126)
            {
                header |= 126;
                extendedLength = new byte[2];
                WriteLength(payloadLength, extendedLength, 0, 2);
            }
            else
            {
                header |= (byte)(payloadLength & 127);
            }
            buffer.Append(header);
            if (extendedLength != null)
            {
                buffer.Append(extendedLength);
            }
            // The mask key precedes the payload, and the masking XOR is applied to the stored
            // payload array itself.
            if (isMasked)
            {
                buffer.Append(maskKey);
                for (int  index = 0; index < payload.Length; index++)
                {
                    payload[index] ^= maskKey[index % 4];
                }
            }
            buffer.Append(payload);
            return buffer.ToByteArray();
        }

        /// <summary>
        /// Legacy parsing: a first byte of 0 starts a text frame that ends at a 255 byte; a first
        /// byte of 255 is followed by a base-128 length and then that many payload bytes. Both
        /// kinds report OpcodeText.
        /// </summary>
        private int DecodeLegacy(
            byte[] data,
            int position)
        {
            byte current;
            if (state == ParseHeader)
            {
                if (data.Length - position < 1)
                {
                    return position;
                }
                current = data[position++];
                // Bit 7 clear means the delimited kind; any first byte other than exactly 0 or 255
                // is rejected.
                isFinal = !IsBitSet(current, 7);
                if ((isFinal && current != 0) || (!isFinal && current != 255))
                {
                    throw new PgpException(ErrorInvalidPacket, "Invalid data packet.");
                }
                opcode = OpcodeText;
                isMasked = false;
                // Here isFinal marks the delimited kind, which skips straight to payload scanning.
                state = isFinal ? ParsePayload : ParseExtendedLength;
            }
            if (state == ParseExtendedLength)
            {
                if (data.Length - position < 1)
                {
                    return position;
                }
                current = data[position++];
                payloadLength = 0;
                if (current != 0)
                {
                    int  next = position;
                    do
                    {
                        // Each byte adds 7 bits, and a set high bit means more bytes follow. For
                        // example, 0x81 then 0x05 gives 1 * 128 + 5 = 133. Values over
                        // int.MaxValue are rejected.
                        payloadLength = payloadLength * 128 + (current & 127);
                        if (payloadLength > int.MaxValue)
                        {
                            throw new PgpException(ErrorInvalidPacket, "Invalid data packet.");
                        }
                        if (!IsBitSet(current, 7))
                        {
                            break;
                        }
                        if (next < data.Length)
                        {
                            current = data[next++];
                        }
                        else
                        {
                            // If the length bytes run out, this returns the first length byte's
                            // position, so the next call rereads the whole length from there.
                            return position - 1;
                        }
                    } while (true);
                    position = next;
                }
                state = ParsePayload;
            }
            if (state == ParsePayload)
            {
                // A length-prefixed block waits until all its bytes are present, then takes them
                // in one copy.
                if (payloadLength > 0)
                {
                    if (data.Length - position < payloadLength)
                    {
                        return position;
                    }
                    payload = StringHelper.CopyRange(data, position, (int)payloadLength);
                    position += (int)payloadLength;
                    state = ParseComplete;
                }
                else
                {
                    // With no length, bytes are added to what earlier calls collected until a 255
                    // byte arrives; the 255 is consumed but not kept.
                    ByteBuffer2 buffer = new ByteBuffer2();
                    buffer.Append(payload);
                    for (; position < data.Length && state == ParsePayload; position++)
                    {
                        if ((data[position] & 255) != 255)
                        {
                            buffer.Append(data[position]);
                        }
                        else
                        {
                            state = ParseComplete;
                        }
                    }
                    payload = buffer.ToByteArray();
                    payloadLength = buffer.GetLength();
                }
            }
            return position;
        }

        public int Decode(
            byte[] data,
            int position)
        {
            // Empty input returns 0, not position.
            if (data == null || data.Length == 0)
            {
                return 0;
            }
            if (version == VersionLegacy)
            {
                return this.DecodeLegacy(data, position);
            }
            byte current;
            if (state == ParseHeader)
            {
                if (data.Length - position < 1)
                {
                    return position;
                }
                // Bit 7 is the final flag, bits 6 to 4 are the reserved flags, and the low 4 bits
                // are the opcode.
                current = data[position++];
                isFinal = IsBitSet(current, 7);
                rsv1 = IsBitSet(current, 6);
                rsv2 = IsBitSet(current, 5);
                rsv3 = IsBitSet(current, 4);
                opcode = current & 15;
                state = ParseLength;
            }
            if (state == ParseLength)
            {
                if (data.Length - position < 1)
                {
                    return position;
                }
                current = data[position++];
                isMasked = IsBitSet(current, 7);
                // The 7-bit length, where 126 and 127 mean a 2- or 8-byte extended length follows.
                // For example, 0x85 means masked with 5 payload bytes.
                payloadLength = current & 127;
                state = ParseExtendedLength;
            }
            if (state == ParseExtendedLength)
            {
                if (payloadLength >= 126)
                {
                    int size = (payloadLength >= 127) ? 8 : 2;
                    if (data.Length - position < size)
                    {
                        return position;
                    }
                    // Lengths outside 0 to int.MaxValue are rejected, since the payload is later
                    // cast to int for a single array copy.
                    payloadLength = ReadLength(data, position, size);
                    if (payloadLength < 0 || payloadLength > int.MaxValue)
                    {
                        throw new PgpException(ErrorInvalidPacket, "Invalid data packet.");
                    }
                    position += size;
                }
                if (isMasked)
                {
                    state = ParseMask;
                }
                else
                {
                    state = ParsePayload;
                }
            }
            if (state == ParseMask)
            {
                if (data.Length - position < 4)
                {
                    return position;
                }
                maskKey = StringHelper.CopyRange(data, position, 4);
                position += 4;
                state = ParsePayload;
            }
            if (state == ParsePayload)
            {
                // The payload is taken only once all of it is present; until then each call
                // returns here and resumes in this state.
                if (data.Length - position < payloadLength)
                {
                    return position;
                }
                payload = StringHelper.CopyRange(data, position, (int)payloadLength);
                position += (int)payloadLength;
                if (isMasked)
                {
                    for (int index = 0; index < payload.Length; index++)
                    {
                        payload[index] ^= maskKey[index % 4];
                    }
                }
                // A continuation frame always completes here whatever its final bit, leaving the
                // parent to check isFinal; a non-final frame of any other opcode moves on to
                // collect fragments.
                if (isFinal || opcode == OpcodeContinuation)
                {
                    state = ParseComplete;
                }
                else
                {
                    state = ParseFragments;
                }
            }
            if (state == ParseFragments)
            {
                // One continuation frame is decoded per pass: the last fragment is resumed if it
                // is unfinished, otherwise a new one is started.
                WebSocketFrame fragment = null;
                if (fragments.GetCount() <= 0)
                {
                    fragment = new WebSocketFrame();
                    fragments.Add(fragment);
                }
                else
                {
                    fragment = (WebSocketFrame)fragments.Get(fragments.GetCount() - 1);
                    if (fragment.IsComplete())
                    {
                        fragment = new WebSocketFrame();
                        fragments.Add(fragment);
                    }
                }
                position = fragment.Decode(data, position);
                // The message completes only when a fragment is both complete and final; otherwise
                // the position is returned and the caller must call again, even if unparsed bytes
                // remain.
                if (fragment.IsComplete() && fragment.isFinal)
                {
                    state = ParseComplete;
                }
                else
                {
                    return position;
                }
            }
            return position;
        }

        /// <summary>
        /// Unknown codes give an empty string.
        /// </summary>
        public static string GetCloseReason(int code)
        {
            switch (code)
            {
                case CloseNormal:
                    return "Normal Closure";
                case CloseGoingAway:
                    return "Going Away";
                case CloseProtocolError:
                    return "Protocol Error";
                case CloseUnsupportedData:
                    return "Unsupported Data";
                case CloseNoStatus:
                    return "No Status Received";
                case CloseAbnormal:
                    return "Abnormal Closure";
                case CloseInvalidPayload:
                    return "Invalid Frame Payload Data";
                case ClosePolicyViolation:
                    return "Policy Violation";
                case CloseMessageTooBig:
                    return "Message Too Big";
                case CloseMandatoryExtension:
                    return "Mandatory Extension Missing";
                case CloseInternalError:
                    return "Internal Server Error";
                case CloseTlsHandshake:
                    return "TLS Handshake Error";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The payload is the 2-byte code followed by the reason's bytes, built as one
        /// unfragmented, final frame.
        /// </summary>
        public static WebSocketFrame CreateClose(
            int protocolVersion,
            int code,
            string reason,
            bool masked)
        {
            ByteBuffer2 buffer = new ByteBuffer2();
            byte[] codeBytes = new byte[2];
            WriteLength(code, codeBytes, 0, codeBytes.Length);
            buffer.Append(codeBytes);
            buffer.Append(StringHelper.ToByteArray(reason));
            return new WebSocketFrame(protocolVersion, OpcodeClose, masked, buffer.ToByteArray(), 0, buffer.GetLength(), NoFragmentation);
        }

        public static void WriteLength(
            long value,
            byte[] target,
            int offset,
            int count)
        {
            StringHelper.PutBytes(value, target, offset, count);
        }

        public static long ReadLength(
            byte[] data,
            int offset,
            int count)
        {
            return StringHelper.ke(data, offset, count);
        }

        /// <summary>
        /// Bits count from 0 at the low end, so bit 7 tests 0x80.
        /// </summary>
        private static bool IsBitSet(
            byte value,
            int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// Passes the range through StringHelper.kj and then StringHelper.ToByteArray, and reports
        /// whether the result matches the input range byte for byte from offset.
        /// </summary>
        public static bool IsValidText(
            byte[] data,
            int offset,
            int count)
        {
            byte[] encoded = StringHelper.ToByteArray(StringHelper.kj(data, offset, count));
            return ByteBuffer2.RegionMatches(data, offset, encoded, 0, count);
        }
    }
}
