/*
 * Runs the data connection of an FTP transfer. Start connects outward and SetListening waits for
 * an inbound socket; both copy settings from the owning session, and HandleAccepted takes the
 * first inbound socket and closes the listener. When connected, mode 2 streams _source to the peer
 * with progress reports, while other modes enable receiving. OnDataReceived routes incoming bytes
 * by mode to the sink, to the owner, or to listing-line parsing. Disconnection reports completion
 * to the owner and releases the codec.
 */
#pragma warning disable 1591

using System;
using System.IO;

namespace Ixvazo {
    /** <summary>提供文件传输模式 Deliver Info 相关功能的对象。</summary> */
    internal sealed class FileTransferSession : ListenerBase {
        /// <summary>
        /// Running byte count, seeded by SetPosition and increased by each block sent or received.
        /// </summary>
        private long _position = 0;
        /// <summary>
        /// Transfer mode: 1 passes downloaded bytes to the owner, 2 uploads from _source, 3 writes
        /// to _sink, 4 to 6 parse listing lines; 0 after a disconnect.
        /// </summary>
        private int _mode = 0;
        private ByteStream2 _source = null;
        private ByteStream2 _sink = null;
        /// <summary>
        /// Set by Start and SetListening(true) and cleared by GetSynchronizeEvents; while set,
        /// OnConnectionStateChanged spins and does not start the transfer.
        /// </summary>
        private bool _waiting = false;
        /// <summary>
        /// When present, outgoing blocks are compressed, incoming blocks decompressed, and listing
        /// lines reassembled across blocks.
        /// </summary>
        private DeflateCodec _codec = null;
        private string _partialLine = null;
        /// <summary>
        /// In follow mode an upload keeps polling its source after it runs dry, until _idleSeconds
        /// pass with no new data.
        /// </summary>
        private bool _followMode = false;
        private int _idleSeconds = 1;
        private FtpClientSession _owner;
        public FileTransferSession(FtpClientSession owner, object elm) : base(elm) {
            _owner = owner;
            SetSingleLineMode(true);
            SetRetryValue(FlagWide);
        }
        public override void DisposeManaged(bool v) {
            _owner = null;
            try {
                base.DisposeManaged(v);
            } catch (System.Exception) {
            }
        }
        public void Start() {
            SetReuseSslSession(_owner.IsReuseSslSessionInDi());
            if (_owner.GetCharsetModeValue()) SetSessionObject(((SecureTcpClient)_owner).IsReady());
            SetRequirePss(((SecureTcpClient)_owner).Address());
            if (!StringHelper.IsEmpty(_owner.localHost)) SetLocalHost(_owner.GetLocalHost());

            SetSendEnabled(false);
            _waiting = true;
            SetConnected(true, false);
        }
        public override void SetListening(bool v) {
            SetReuseSslSession(_owner.IsReuseSslSessionInDi());
            if (_owner.GetCharsetModeValue()) SetSessionObject(((SecureTcpClient)_owner).IsReady());
            SetRequirePss(((SecureTcpClient)_owner).Address());
            SetLocalHost(_owner.GetLocalHost());
            SetSendEnabled(false);
            if (v) _waiting = true;
            base.SetListening(v);
        }
        public void GetSynchronizeEvents() {
            _waiting = false;
        }
        public override void SetTimeoutSeconds(int v) {
            base.SetTimeoutSeconds(v);
        }
        public void SetSource(ByteStream2 v) {
            _source = v;
        }
        public void SetSink(ByteStream2 v) {
            _sink = v;
        }
        public void SetPosition(long v) {
            _position = v;
        }
        public override void SetLastException(Exception v) {
            if (null != v && null != _owner) {
                _owner.SetLastException(v);
            }
        }
        public int GetActiveThread() {
            return _mode;
        }
        /// <summary>
        /// Modes 1 to 3 receive raw bytes with single-line mode off; modes 4 to 6 pass CrLfBytes
        /// and turn single-line mode on; any other value only stores the mode.
        /// </summary>
        public void ApplyMode(int v) {
            _mode = v;
            switch (v) {
                case 1:
                case 2:
                case 3:
                    SetSingleLineMode(false);
                    SetRawSocketData(SecurityProvider.EmptyBytes);
                    break;
                case 4:
                case 5:
                case 6:
                    SetRawSocketData(SecurityProvider.CrLfBytes);
                    SetSingleLineMode(true);
                    break;
            }
        }
        public void ConfigureDecoder(bool v, int level) {
            if (v) {
                _codec = new DeflateCodec();
                // Maps a 0 to 9 level onto 0 to 6, truncated: 9 gives 6, 5 gives 3 (3.33), 1 gives
                // 0.
                _codec.SetCompressionLevel((int)(level / 9d * 6d));
                // Compressed data can't be split on line ends, so line mode is turned off and any
                // stale partial line is dropped.
                SetSingleLineMode(false);
                SetRawSocketData(SecurityProvider.EmptyBytes);
                _partialLine = null;
            } else {
                if (null != _codec) {
                    _codec.CloseStreams();
                    _codec = null;
                }
            }
        }
        public bool GetSharePort() {
            return _followMode;
        }
        public void SetCleanSession(bool v) {
            _followMode = v;
        }
        public int GetLocalPath() {
            return _idleSeconds;
        }
        public void SetWeight(int v) {
            _idleSeconds = v;
        }
        private void HandleListingData(byte[] v, int w) {
            _owner.rawDirListData = v;
            string line = _owner.ByteEncoding.Decode(v);

            if (null != _codec) {
                // A block not ending in CRLF keeps its last piece in _partialLine, which is
                // prefixed to the first piece of the next block: "a\r\nb" then "c\r\n" parses "a",
                // then "bc".
                string[] lines = StringHelper.Split(line, "\r\n");
                for (int i0 = 0; i0 < lines.Length; i0++) {
                    if ((i0 == lines.Length - 1) && !(line.EndsWith("\r\n", System.StringComparison.Ordinal))) {
                        _partialLine = lines[i0];
                    } else {
                        if (0 == i0 && null != _partialLine) {
                            lines[i0] = _partialLine + lines[i0];
                            _partialLine = null;
                        }
                        _owner.ParseListLine(lines[i0], w);
                    }
                }
            } else {
                _owner.ParseListLine(line, w);
            }
        }
        /// <summary>
        /// Accepts an inbound socket only while no data connection is open.
        /// </summary>
        protected internal override bool HasFreeSlot() { return !IsConnected(); }
        protected internal override bool HandleAccepted(System.Net.Sockets.Socket sok) {
            string sender = DictionaryHelper.GetRemoteAddress(sok);
            // If the sender matches the owner's remote IP but not its host string and the owner's
            // charset-mode flag is set, the owner's host name is kept instead of the bare address.
            if (sender.Equals(_owner.GetRemoteHostIp()) && !sender.Equals(_owner.GetRemoteHost()) && _owner.GetCharsetModeValue()) {
                SetRemoteHost(_owner.GetRemoteHost());
            } else {
                SetRemoteHost(sender);
            }
            SetRemotePort(DictionaryHelper.GetRemotePort(sok));
            // Closing the listener after the first accept limits the session to one data
            // connection.
            CloseListener(false);
            AttachSocket(sok);
            SetConnected(true, false);
            return true;
        }
        public override void OnConnectionStateChanged(int v, string tag) {
            while (_waiting && IsConnected()) ((ExpectSession)this).GetSyncLock();
            if (!IsConnected()) {
                if (0 != v) _mode = 0;
                return;
            }
            // In connection mode 2, the first call only starts TLS and returns. A later call with
            // sslState set goes on to the transfer.
            if (2 == GetConnectionMode() && 0 == sslState) {
                sslState = 2;
                StartSsl(0);
                return;
            }
            if (null != _owner) {
                if (_mode == 2) {
                    try {
                        // ForwardLimit(0) here and ForwardCount(0) in the finally bracket every
                        // upload, and the finally also closes the connection, even after an error.
                        _owner.ForwardLimit(0);
                        // Uses the configured out-buffer size, or FlagWide when it is 0.
                        byte[] temp = new byte[(0 == GetOutBufferSize()) ? FlagWide : GetOutBufferSize()];

                        int done_bytes = 0;
                        SyndicationDate t1 = new SyndicationDate().AddSeconds(_idleSeconds);
                        bool out3 = false;
                        do {
                            while (0 < (done_bytes = _source.Read(temp, 0, temp.Length))) {
                                if (!IsConnected()) break;

                                if (null != _codec) {
                                    byte[] compressed = _codec.CompressRange(temp, 0, done_bytes);
                                    SendSegment(compressed, 0, compressed.Length, 3);
                                } else {
                                    SendSegment(temp, 0, done_bytes, 3);
                                }
                                _position += done_bytes;
                                // Follow mode reports -1 instead of the running position.
                                _owner.OnDataBlock(0, _followMode ? (-1L) : _position, SecurityProvider.EmptyBytes);

                                // The idle deadline restarts after every block sent.
                                t1 = new SyndicationDate().AddSeconds(_idleSeconds);
                            }
                            // Repeats only in follow mode, after the source returned no bytes,
                            // while the deadline still compares later than now; with _idleSeconds
                            // 1 the source is re-polled for about a second after the last data.
                            out3 = _followMode && (0 >= done_bytes) && (0 < t1.CompareTo2(SyndicationDate.CreateNow()));
                            if (out3) ((ExpectSession)_owner).GetSyncLock();
                        } while (out3);
                        return;
                    } catch (System.IO.IOException e0) {
                        // Read failures are recorded on the owner as code 303; other exceptions
                        // are only reported through WriteTokenCode with 303.
                        string s1 = "Could not read LocalFile: " + PgpException.Describe(e0);
                        _owner.SetLastException(new PgpException(303, s1));
                        return;
                    } catch (System.Exception e2) {
                        _owner.WriteTokenCode(303, e2.Message);
                        return;
                    } finally {
                        _owner.ForwardCount(0);
                        SetConnected(false, false);
                    }
                } else {
                    // Receiving modes signal start with ForwardLimit(1) and then enable the socket
                    // to deliver data.
                    _owner.ForwardLimit(1);
                    SetSendEnabled(true);
                }
            }
        }
        public override void OnDisconnectionComplete(int v, string tag) {
            // Uploads already reported ForwardCount(0) in their finally, so only other modes
            // report ForwardCount(1) here.
            if (2 != _mode) _owner.ForwardCount(1);
            if (null != _codec) {
                _codec.CloseStreams();
                _codec = null;
            }
            _mode = 0;
        }
        public override void OnDataReceived(byte[] input, bool pushed) {
            // Decompressing first makes _position count decompressed bytes.
            if (null != _codec) input = _codec.Decompress(input, 0, input.Length);

            _position += input.Length;
            switch (_mode) {
                case 3:
                    try {
                        _sink.Write(input, 0, input.Length);
                        _owner.OnDataBlock(1, _position, SecurityProvider.EmptyBytes);
                    } catch (System.IO.IOException e0) {
                        string s1 = "Can't write to LocalFile: " + PgpException.Describe(e0);
                        // Write failures are thrown as code 304 rather than recorded on the owner.
                        throw new PgpException(304, s1);
                    }
                    break;
                case 1: // DOWNLOAD
                    // Mode 1 hands the bytes to the owner, whereas mode 3 stored them in the sink
                    // and reports only the position.
                    _owner.OnDataBlock(1, _position, input);
                    break;
                case 4:
                case 5:
                case 6:
                    HandleListingData(input, _mode);
                    break;
                case 2: // UPLOAD
                    // Incoming bytes during an upload are counted in _position but otherwise
                    // dropped.
                    break;
            }
        }
        public override void WriteTokenCode(int v, string w) {
            // Messages from this connection reach the owner tagged with "[DI] ".
            _owner.WriteTokenCode(v, "[DI] " + w);
        }
        public override void OnDataReceived(int v) {
            _owner.OnDataReceived(v);
            base.OnDataReceived(v);
        }
        public override void ForwardMessage(string v) {
            _owner.ForwardMessage("[DI] " + v);
        }
    }
}
