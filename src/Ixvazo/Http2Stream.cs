using System;
using System.IO;

namespace Ixvazo
{
    /// <summary>
    /// The one open stream of an Http2Connection: sends its HEADERS and DATA frames and splits
    /// the bytes received into frames, answering SETTINGS and PING and handing each frame's
    /// content to the host as SendHostMessage(frame type, content).
    /// </summary>
    internal sealed class Http2Stream
    {
        public ObjectList Headers;
        private Http2Connection connection;
        private int streamId;
        private MemoryStream pending = new MemoryStream();

        internal Http2Stream(Http2Connection owner)
        {
            connection = owner;
        }

        public Http2Connection GetConnection()
        {
            return connection;
        }

        public void SetStreamId(int value)
        {
            streamId = value;
        }

        public void SendHeaders(ObjectList headers, bool endStream)
        {
            Headers = headers;
            HeadersFrame frame = new HeadersFrame(this);
            frame.SetStreamId(streamId);
            frame.SetEndStream(endStream);
            frame.GetPayload(); // sets END_HEADERS
            if (endStream)
            {
                frame.SetEndStreamFlag();
            }
            SendFrame(frame);
        }

        public void SendData(byte[] data, int offset, int length, bool endStream)
        {
            int chunk = connection.GetMaxPayloadSize();
            do
            {
                int count = Math.Min(chunk, length);
                DataFrame frame = new DataFrame();
                frame.SetStreamId(streamId);
                frame.LoadData(data, offset, count);
                offset += count;
                length -= count;
                if (endStream && length == 0)
                {
                    frame.SetEndStream();
                }
                SendFrame(frame);
                connection.connectionWindow -= count;
            }
            while (length > 0);
        }

        public void HandleTimeout()
        {
            RstStreamFrame frame = new RstStreamFrame();
            frame.SetStreamId(streamId);
            frame.SetErrorCode(Http2Frame.Cancel);
            SendFrame(frame);
            Close();
            throw new PgpException(201, "Timeout.");
        }

        public void Close()
        {
            connection = null;
            pending.SetLength(0);
        }

        public void ReceiveData(byte[] data, int length, bool endStream)
        {
            pending.Write(data, 0, length);
            byte[] buffer = pending.ToArray();
            int position = 0;
            while (connection != null && buffer.Length - position >= 9)
            {
                int payloadLength = ((buffer[position] & 0xff) << 16) | ((buffer[position + 1] & 0xff) << 8) | (buffer[position + 2] & 0xff);
                if (buffer.Length - position < 9 + payloadLength)
                {
                    break;
                }
                byte[] frame = new byte[9 + payloadLength];
                Array.Copy(buffer, position, frame, 0, frame.Length);
                position += frame.Length;
                HandleFrame(frame);
            }
            pending = new MemoryStream();
            pending.Write(buffer, position, buffer.Length - position);
            if (endStream && connection != null)
            {
                Close();
            }
        }

        private void HandleFrame(byte[] frame)
        {
            int type = frame[3] & 0xff;
            object content = null;
            switch (type)
            {
                case Http2Frame.FrameTypeData:
                {
                    DataFrame data = new DataFrame();
                    data.Deserialize(frame);
                    content = data.GetPayloadLength();
                    int received = ((byte[])content).Length;
                    if (received > 0)
                    {
                        WindowUpdateFrame update = new WindowUpdateFrame();
                        update.SetFlags(received);
                        SendFrame(update);
                        WindowUpdateFrame streamUpdate = new WindowUpdateFrame();
                        streamUpdate.SetStreamId(streamId);
                        streamUpdate.SetFlags(received);
                        SendFrame(streamUpdate);
                    }
                    break;
                }
                case Http2Frame.FrameTypeHeaders:
                {
                    HeadersFrame headers = new HeadersFrame(this);
                    headers.Deserialize(frame);
                    content = headers.GetHeaders();
                    break;
                }
                case Http2Frame.FrameTypeContinuation:
                {
                    ContinuationFrame continuation = new ContinuationFrame(this);
                    continuation.Deserialize(frame);
                    content = continuation.GetHeaders();
                    break;
                }
                case Http2Frame.FrameTypePushPromise:
                {
                    PushPromiseFrame promise = new PushPromiseFrame(this);
                    promise.Deserialize(frame);
                    content = promise.GetHeaders();
                    break;
                }
                case Http2Frame.FrameTypeSettings:
                {
                    SettingsFrame settings = new SettingsFrame();
                    settings.Deserialize(frame);
                    if (!settings.IsAck())
                    {
                        if (settings.GetMaxConcurrentStreams() != SettingsFrame.UnsetValue)
                            connection.SetMaxConcurrentStreams(settings.GetMaxConcurrentStreams());
                        if (settings.GetInitialWindowSize() != SettingsFrame.UnsetValue)
                            connection.SetWindowSize(settings.GetInitialWindowSize());
                        if (settings.GetMaxFrameSize() != SettingsFrame.UnsetValue)
                            connection.SetMaxPayloadSize(settings.GetMaxFrameSize());
                        if (settings.GetMaxHeaderListSize() != SettingsFrame.UnsetValue)
                            connection.SetHeaderListLimit(settings.GetMaxHeaderListSize());
                        SettingsFrame ack = new SettingsFrame();
                        ack.GetFrameType(); // sets ACK
                        connection.SendBytes(ack.Serialize());
                    }
                    content = settings;
                    break;
                }
                case Http2Frame.FrameTypePing:
                {
                    PingFrame ping = new PingFrame();
                    ping.Deserialize(frame);
                    if (!ping.IsAck())
                    {
                        PingFrame reply = new PingFrame();
                        reply.SetOpaqueData(ping.GetOpaqueData());
                        reply.SetAck();
                        connection.SendBytes(reply.Serialize());
                    }
                    content = ping.GetOpaqueData();
                    break;
                }
                case Http2Frame.FrameTypeWindowUpdate:
                {
                    WindowUpdateFrame update = new WindowUpdateFrame();
                    update.Deserialize(frame);
                    connection.connectionWindow += update.GetFrameType();
                    content = update.GetFrameType();
                    break;
                }
                case Http2Frame.FrameTypeRstStream:
                {
                    RstStreamFrame reset = new RstStreamFrame();
                    reset.Deserialize(frame);
                    Close();
                    throw new PgpException(reset.GetPayloadLength(), "HTTP/2 stream reset by peer, error code " + reset.GetPayloadLength().ToString() + ".");
                }
                case Http2Frame.FrameTypeGoAway:
                {
                    GoAwayFrame goAway = new GoAwayFrame();
                    goAway.Deserialize(frame);
                    connection.SetLastStreamId(goAway.GetLastStreamId());
                    Close();
                    throw new PgpException(goAway.GetErrorCode(), "HTTP/2 connection closed by peer (GOAWAY), error code " + goAway.GetErrorCode().ToString() + ".");
                }
                default:
                {
                    Http2Frame other = new Http2Frame();
                    other.Deserialize(frame);
                    content = other.GetPayload();
                    break;
                }
            }
            connection.SendHostMessage(type, content);
        }

        private void SendFrame(Http2Frame frame)
        {
            connection.SendBytes(frame.Serialize());
            connection.LogFrameSent("Send HTTP/2 Frame type is " + frame.GetType().Name + "(" + frame.GetFrameType().ToString() + ").", "HTTP2");
        }
    }
}
