/*
 * Converts AMQP frames between bytes and objects. TryDecode cuts one complete frame off a receive
 * buffer. The byte constructor parses the 8-byte fixed header, an optional extended header, a body
 * and any trailing payload, and DecodeBody maps the body's descriptor code to a typed class.
 * Encode writes the same layout back and fills in the size last. Session, link, message and
 * priority are carried for the caller only and are not encoded.
 */
using System;

namespace Ixvazo
{
    // Implements an AMQP frame.
    //
    internal sealed class Frame
    {
        private int size;
        /// <summary>
        /// Header length in 4-byte words, so 2 means the bare 8-byte header and 3 means 4
        /// extended-header bytes.
        /// </summary>
        private int dataOffset;
        private int frameType;
        private int channel;
        private byte[] extendedHeader;
        private AmqpValue body;
        private byte[] payload;
        private LinkSendState link;
        private ChannelState session;
        private AmqpMessage message;
        private int priority;

        public Frame()
        {
        }

        // Instantiate a frame from an array of bytes.
        //
        public Frame(byte[] data)
        {
            ByteBuffer4 buffer = new ByteBuffer4(data);
            size = buffer.ReadInt32();
            // Masking keeps each header field unsigned: 0 to 255 for the bytes, 0 to 65535 for the
            // channel.
            dataOffset = buffer.ReadByte() & 255;
            frameType = buffer.ReadByte() & 255;
            channel = buffer.ReadInt16() & 65535;

            // An offset below 2 would overlap the fixed header, and one past the data would read
            // beyond the frame; a 20-byte frame allows at most 5.
            if (dataOffset < 2 || dataOffset * 4 > data.Length)
            {
                throw new PgpException(601, "Malformed frame; invalid data offset.");
            }
            extendedHeader = buffer.ReadBytes(dataOffset * 4 - 8);
            // A frame with no bytes after its headers leaves body null.
            if (buffer.GetRemaining() > 0)
            {
                body = DecodeBody(buffer);
            }
            // Whatever DecodeBody did not consume, such as the message bytes after a transfer
            // body; empty when the body filled the frame.
            payload = buffer.ReadBytes(buffer.Length - buffer.Position);
        }

        // The wire size of the frame.
        //
        public int Size() { return size; }
        public int FrameType() { return frameType; }
        public int Channel() { return channel; }
        public byte[] ExtendedHeader() { return extendedHeader; }

        // The raw payload following the body.
        //
        public byte[] Payload() { return payload; }

        // The decoded body of the frame.
        //
        public AmqpValue Body() { return body; }

        // Descriptor code of the body.
        //
        public long BodySize()
        {
            // Returns 0 when there is no body, otherwise the body's descriptor code, e.g. 20 for a
            // Transfer.
            if (body == null)
            {
                return 0L;
            }
            return body.GetDescriptorCode();
        }

        // Set Frame Type
        //
        public void SetFrameType(int i) { frameType = i; }

        // Set Body
        //
        public void SetBody(AmqpValue value) { body = value; }

        // Set Channel Number
        //
        public void SetChannel(int i) { channel = i; }

        // Set Extended Header
        //
        public void SetExtendedHeader(byte[] b) { extendedHeader = b; }

        // Set Payload
        //
        public void SetPayload(byte[] b) { payload = b; }

        // Return the associated session state, if any.
        //
        public ChannelState Session() { return session; }

        // Set the associated session state.
        //
        public void SetSession(ChannelState state) { session = state; }

        // Return the associated link state, if any.
        //
        public LinkSendState Link() { return link; }

        // Set the associated link state.
        //
        public void SetLink(LinkSendState state) { link = state; }

        // Return the associated message, if any.
        //
        public AmqpMessage Annotations() { return message; }

        // Set the associated message.
        public void SetAnnotations(AmqpMessage value) { message = value; }

        // Return the frame priority.
        //
        public int Priority() { return priority; }

        // Set the frame priority.
        //
        public void SetPriority(int i) { priority = i; }

        // Write an AMQP frame to an array of bytes.
        //
        public byte[] Encode()
        {
            ByteBuffer4 buffer = new ByteBuffer4();
            // Placeholder for the size, overwritten at the end once the total length is known.
            buffer.AppendInt32(0);
            // Integer division: a 4-byte extended header gives (8 + 4) / 4 = 3.
            this.dataOffset = (8 + (extendedHeader == null ? 0 : extendedHeader.Length)) / 4;
            // The offset is written as one byte, so an extended header of 1016 bytes or more,
            // giving 256 or above, is rejected.
            if (dataOffset > 255)
            {
                throw new PgpException(601, "Malformed frame; extended header is to large.");
            }
            buffer.AppendByteInt(dataOffset);
            buffer.AppendByteInt(frameType);
            buffer.AppendUInt16(channel & 65535);
            if (extendedHeader != null)
            {
                buffer.AppendBytes(extendedHeader);
            }
            if (body != null)
            {
                // NextIncomingId returns the body's encoded bytes; DeliveryOutcome overrides it to
                // set its descriptor and elements first.
                buffer.AppendBytes(body.NextIncomingId());
            }
            if (payload != null)
            {
                buffer.AppendBytes(payload);
            }
            buffer.WriteInt32At(0, (long)buffer.Length);
            return buffer.ToArray();
        }

        // Deframe from a raw stream.
        //
        public static Frame TryDecode(ByteBuffer2 stream)
        {
            // Fewer than 8 bytes cannot hold the fixed header, so null tells the caller to wait
            // for more data.
            if (stream.GetLength() < 8)
            {
                return null;
            }
            int frameSize = StringHelper.BytesToInt(stream.ExtractBytes(0, 4), 0, 4);
            // The size counts the 8-byte header itself, so any smaller value cannot be a frame.
            if (frameSize < 8)
            {
                throw new PgpException(601, "Malformed frame; invalid frame size.");
            }
            if (stream.GetLength() < frameSize)
            {
                // Partial frame: the buffer stays untouched until the rest arrives.
                return null;
            }
            Frame frame = new Frame(stream.ExtractBytes(0, frameSize));
            // Bytes are removed only after the constructor returns, so a frame whose parsing
            // throws stays in the stream.
            stream.RemoveRange(0, frameSize);
            return frame;
        }

        // Decode a frame body.
        //
        private AmqpValue DecodeBody(ByteBuffer4 b)
        {
            AmqpValue value = new AmqpValue();
            value.Deserialize(b);

            AmqpValue result;
            // The descriptor selects the class: 16 to 24 map to Open2 through Close, and 64, 65
            // and 68 to the SASL classes.
            long descriptor = value.Source().GetUlong();
            if (descriptor == 16L)
            {
                result = new Open2();
            }
            else if (descriptor == 17L)
            {
                result = new Begin2();
            }
            else if (descriptor == 18L)
            {
                result = new Attach();
            }
            else if (descriptor == 19L)
            {
                result = new Flow();
            }
            else if (descriptor == 20L)
            {
                result = new Transfer();
            }
            else if (descriptor == 21L)
            {
                result = new Disposition();
            }
            else if (descriptor == 22L)
            {
                result = new Detach();
            }
            else if (descriptor == 23L)
            {
                result = new End2();
            }
            else if (descriptor == 24L)
            {
                result = new Close();
            }
            else if (descriptor == 64L)
            {
                result = new SaslMechanisms();
            }
            else if (descriptor == 65L)
            {
                result = new SaslInit();
            }
            else if (descriptor == 68L)
            {
                result = new SaslOutcome();
            }
            else
            {
                // Any other descriptor, such as 66, returns the generic value without a typed
                // wrapper.
                return value;
            }
            // Copies the decoded contents into the typed instance so its accessors read the same
            // elements.
            result.CopyFrom(value);
            return result;
        }
    }
}
