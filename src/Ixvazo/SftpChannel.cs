namespace Ixvazo
{
    using System;
    using System.Collections;

    /// <summary>
    /// Its state falls into three groups: configuration fields that InitializeRequest copies into
    /// each request, the reassembly fields used by ProcessPacket, and the handle cache with its
    /// cleanup schedule.
    /// </summary>
    internal sealed class SftpChannel : SessionChannel
    {
        /// <summary>
        /// Several of these names share a value (3 is both PacketOpen and StateOpening2, and 5
        /// appears under four names). The state machines below compare Flags and Position against
        /// literal numbers, so match these constants to them by value only.
        /// </summary>
        public const int StateNew = 0;
        public const int StateDone2 = 99;
        public const int PacketInit = 1;
        public const int PacketVersion = 2;
        public const int PacketOpen = 3;
        public const int StateOpening2 = 3;
        public const int PacketClose = 4;
        public const int StateClosing2 = 4;
        public const int StateSubmitted = 1;
        public const int StateHandleReady = 2;
        public const int StateReadPending = 1;
        public const int StateReadSent = 2;
        public const int StateWriteNext = 3;
        public const int StateWriteSent = 4;
        public const int StateStatReady = 1;
        public const int StateStatSent = 2;
        public const int StatePathPending = 3;
        public const int StatePathSent = 4;
        public const int StateReadLinkPending = 5;
        public const int StateReadLinkSent = 5;
        public const int StateListingReady = 5;
        public const int StateListingDone = 6;
        public const int StateCheckPending = 6;
        public const int StateCheckDone = 6;
        public const int PacketLinkStat = 7;
        public const int PacketLinkRead = 8;
        public const int PacketDirOpen = 9;
        public const int PacketSetStat = 10;
        public const int PacketDirRead = 11;
        public const int LegacyVersionLimit = 5;
        /// <summary>
        /// Cache size at which CollectExpiredHandles runs even before nextCleanupTime, and the
        /// ceiling it trims the cache down to by widening its expiry margin.
        /// </summary>
        public const int MaxCachedResponses = 500;
        public const int CacheLifetimeMs = 2000;
        private bool overwrite;
        private bool windowsPaths;
        /// <summary>
        /// Set by InitializeSftpSubsystem to the smaller of requestedVersion and the server's
        /// VERSION reply. It selects packet layouts: version 4 and up adds attribute flags to STAT,
        /// version 3 and below adds a long name to each directory entry, and versions above 2 read
        /// the server's own status text.
        /// </summary>
        private int negotiatedVersion;
        private int transferMode;
        /// <summary>
        /// Version sent in INIT as a client, and the cap applied to the client's version in
        /// HandleInit as a server.
        /// </summary>
        private int requestedVersion = 3;
        /// <summary>
        /// Kept between 4096 and 131072 by SetReadChunkSize. It is the chunk size for block reads
        /// and writes and is copied into each request's MinLevel for whole-file transfers.
        /// </summary>
        private int readChunkSize;
        /// <summary>
        /// When false, SendRequest leaves request IDs alone, logging goes to indexWriter, and
        /// ProcessPacket dispatches every completed packet straight to ProcessServerPackets.
        /// </summary>
        private bool isClient = true;
        /// <summary>
        /// Reentrancy guard for Pump: a second caller that finds it set waits briefly and returns
        /// instead of draining the queue twice.
        /// </summary>
        private bool pumping;
        /// <summary>
        /// Incremented before each stamped client packet, so the first request ID sent is 1; INIT
        /// is excluded and carries no ID.
        /// </summary>
        private int lastRequestId;
        /// <summary>
        /// Must be set, by the session constructor or by Open, before anything locks on it; the
        /// single-argument constructor leaves it unset.
        /// </summary>
        private object syncLock;
        /// <summary>
        /// Pending EvalState requests. New ones are inserted at index 0, so the list runs newest to
        /// oldest, and Pump walks it from the last index to visit the oldest first.
        /// </summary>
        private ObjectList requests = new ObjectList();
        /// <summary>
        /// Reassembled packets waiting to be consumed, first in first out; ProcessPacket adds at
        /// the end and consumers take index 0.
        /// </summary>
        private ObjectList incomingPackets = new ObjectList();
        /// <summary>
        /// Sliding lifetime, in milliseconds, of a cached handle; each lookup through
        /// GetCachedHandle pushes the expiry forward by this amount.
        /// </summary>
        private int handleCacheLifetime = 5000;
        /// <summary>
        /// Maps path text plus "True" (read) or "False" (write) to a Chunk whose Data is the remote
        /// handle and whose Length holds the expiry time in Unix milliseconds.
        /// </summary>
        private Hashtable handleCache = new Hashtable();
        /// <summary>
        /// Unix-millisecond time before which CollectExpiredHandles skips its scan unless the cache
        /// has reached MaxCachedResponses.
        /// </summary>
        private long nextCleanupTime;
        /// <summary>
        /// Sent as the language tag of every STATUS reply built by SendStatus.
        /// </summary>
        private string statusLanguageTag = "";
        /// <summary>
        /// Reassembly state for ProcessPacket: the length bytes gathered so far, how many of them
        /// there are, the decoded body length, the body buffer and its fill level, and the stage (0
        /// while reading the length, 1 while reading the body).
        /// </summary>
        private byte[] lengthBuffer;
        private int lengthBytesRead;
        private int packetLength;
        private byte[] packetBuffer;
        private int packetBytesRead;
        private int receiveStage;
        /// <summary>
        /// Reentrancy guard so that only one thread dispatches server-side packets at a time.
        /// </summary>
        private bool processingServerPackets;
        /// <summary>
        /// Version agreed with a client in HandleInit, used to parse version-dependent request
        /// fields in server mode.
        /// </summary>
        private int serverModeVersion;
        private bool canonicalizePaths = true;
        private bool ignoreCase = true;
        /// <summary>
        /// Copied into MaxLevel; ProcessRealPath appends a control byte only for 2 or 3, so the
        /// default of 1 sends a plain REALPATH.
        /// </summary>
        private int realPathControl = 1;
        private int parallelism = 1;
        /// <summary>
        /// Largest number of READ or WRITE packets a whole-file transfer keeps outstanding at once
        /// (copied into ThreadCount).
        /// </summary>
        private int pipelineDepth = 8;
        /// <summary>
        /// Start offset for the next transfer (copied into EndOffset). ProcessDownload and
        /// ProcessUpload reset it to 0 once started, so a resume offset applies to one transfer
        /// only.
        /// </summary>
        private long resumeOffset;
        private string remoteDirectory = "";
        private string remoteFileName = "";
        /// <summary>
        /// Download byte cap copied into StartOffset; 0 means no cap.
        /// </summary>
        private long maxTransferBytes;
        /// <summary>
        /// Filled by ProcessSpaceQuery from the server's statvfs or space-available reply, and
        /// zeroed when both queries fail.
        /// </summary>
        private long availableSpace;
        private long totalSpace;
        private string localPath = "";
        private string includePattern = "";
        private string dateFormat = "";
        private string subsystemCommand = "";
        /// <summary>
        /// Line-ending pair used by text-mode transfers; remoteNewline is replaced when a
        /// version-4-or-later server advertises a "newline" extension.
        /// </summary>
        private byte[] localNewline = SecurityProvider.NewLineBytes;
        private byte[] remoteNewline = SecurityProvider.CrLfBytes;
        /// <summary>
        /// Receives progress, completion and error events. Every request error path calls it, so it
        /// must be set (by the constructor or Open) before any request runs.
        /// </summary>
        private IFullWriter writer;
        /// <summary>
        /// Server-side backend that answers filesystem requests; null on the client side.
        /// </summary>
        private IIndexWriter indexWriter;
        private bool progressTracking;
        private bool preserveTimestamps;
        private bool followSymbolicLinks;
        /// <summary>
        /// When non-null, GetFileAttributes returns it without contacting the server;
        /// SetCurrentFileName and ClearCachedFileInfo reset it.
        /// </summary>
        private SftpFileAttributes cachedFileInfo;
        private int cleanupIntervalMs = 2000;
        private ByteStream2 downloadStream;
        private ByteStream2 uploadStream;
        /// <summary>
        /// Holds the attributes of the listing entry being reported and returns to null after each
        /// one, so GetCurrentListingEntry is non-null only while the writer handles an entry.
        /// </summary>
        private SftpFileAttributes currentListingEntry;
        /// <summary>
        /// Directory handle from OpenDirectoryForListing, kept until CloseOpenDirectory sends CLOSE
        /// for it.
        /// </summary>
        private byte[] openDirectoryHandle;

        /// <summary>
        /// Builds a channel without a session; syncLock, writer and indexWriter remain unset until
        /// Open supplies the session.
        /// </summary>
        internal SftpChannel(string channelType)
            : base(channelType)
        {
            this.requests.Clear();
            this.incomingPackets.Clear();
            this.handleCache.Clear();

            this.IsActive = true;

            this.lengthBuffer = new byte[4];
            // Also allocates packetBuffer, which ProcessPacket requires before the first body byte
            // arrives.
            this.SetReadChunkSize(32768);

            this.isClient = true;

            // Relative start directory; Open resolves it through REALPATH when canonicalizePaths
            // is set, so it becomes the server's absolute form.
            this.remoteDirectory = ".";
        }
        /// <summary>
        /// Builds a channel bound to an existing session, taking its lock and deciding from the
        /// session's interfaces whether this end is the client or the server.
        /// </summary>
        internal SftpChannel(SshSessionBase session, string channelType, string channelName)
            : base(session, channelType, channelName)
        {
            this.requests.Clear();
            this.incomingPackets.Clear();
            this.handleCache.Clear();

            this.IsActive = true;

            this.lengthBuffer = new byte[4];
            this.syncLock = session.SyncLock;
            this.SetReadChunkSize(32768);

            // setting access methods
            this.isClient = !(session is IIndexWriter);
            if (session is IFullWriter) this.writer = (IFullWriter)session;
            if (session is IIndexWriter) this.indexWriter = (IIndexWriter)session;
        }

        public void SetOverwriteEnabled(bool value) { this.overwrite = value; }
        public void SetWindowsPaths(bool value) { this.windowsPaths = value; }
        /// <summary>
        /// Sets requestedVersion, the version offered in INIT and the cap applied in server mode.
        /// </summary>
        public void RestoreWindow(int value) { this.requestedVersion = value; }
        /// <summary>
        /// Stored as transferMode and copied into each request's WindowSize; the value 1 turns on
        /// newline conversion when downloaded data is written.
        /// </summary>
        public void SetExtendedDataMode(int value) { this.transferMode = value; }

        /// <summary>
        /// Clamps the chunk size and sizes the receive buffer to hold one chunk plus 256 bytes of
        /// packet overhead, at least 32768. Example: 1000 becomes 4096 with a 32768 buffer; 200000
        /// becomes 131072 with a 131328 buffer. Replacing the buffer discards any partly received
        /// packet, so call it between packets.
        /// </summary>
        public void SetReadChunkSize(int size)
        {
            this.readChunkSize = Math.Max(4096, Math.Min(size, 131072));

            int bufferSize = Math.Max(this.readChunkSize + 256, 32768);
            this.packetBuffer = new byte[bufferSize];
        }
        /// <summary>
        /// Both this and SetRemoteEncoding replace localNewline; this one takes raw bytes, the
        /// other converts a string.
        /// </summary>
        public void ProcessInput(byte[] value) { this.localNewline = value; }
        public void SetRemoteEncoding(string value) { this.localNewline = StringHelper.GetBytes(value); }
        public void SetNewlineSequenceBytes(byte[] value) { this.remoteNewline = value; }
        public void SetNewlineSequence(string value) { this.remoteNewline = StringHelper.GetBytes(value); }
        public void SetResumeOffset(long value) { this.resumeOffset = value; }
        public void SetRemoteDirectory(string value) { this.remoteDirectory = value; }
        /// <summary>
        /// Dropping cachedFileInfo makes the next GetFileAttributes query the new file instead of
        /// returning the previous file's attributes.
        /// </summary>
        public void SetCurrentFileName(string value) { this.remoteFileName = value; this.cachedFileInfo = null; }
        public void SetLocalPath(string value) { this.localPath = value; }
        public void SetSubsystemCommand(string value) { this.subsystemCommand = value; }
        public void SetProgressTrackingEnabled(bool value) { this.progressTracking = value; }
        public void SetPreserveTimestamps(bool value) { this.preserveTimestamps = value; }
        public void SetFollowSymbolicLinks(bool value) { this.followSymbolicLinks = value; }
        public void SetCanonicalizePaths(bool value) { this.canonicalizePaths = value; }
        public void SetIgnoreCase(bool value) { this.ignoreCase = value; }
        public void SetIncludePattern(string value) { this.includePattern = value; }
        public void SetDateFormat(string value) { this.dateFormat = value; }
        public void SetDownloadStream(ByteStream2 value) { this.downloadStream = value; }
        public void SetUploadStream(ByteStream2 value) { this.uploadStream = value; }
        public void SetPipelineDepth(int value) { this.pipelineDepth = value; }
        public void SetMaxTransferBytes(long value) { this.maxTransferBytes = value; }
        public void SetParallelism(int value) { this.parallelism = value; }
        public void SetCleanupIntervalMs(int value) { this.cleanupIntervalMs = value; }

        /// <summary>
        /// Each getter returns the field named in its body, whatever its own name; for example
        /// GetBufferLimit returns the overwrite flag and GetFrameSize returns nextCleanupTime.
        /// </summary>
        public bool GetBufferLimit() { return this.overwrite; }
        public bool GetMaxPacketSize() { return this.windowsPaths; }
        public long GetResumeOffset() { return this.resumeOffset; }
        public string GetRemoteDirectory() { return this.remoteDirectory; }
        public string GetLocalWindow() { return this.remoteFileName; }
        public string GetLocalPath() { return this.localPath; }
        public long GetFrameSize() { return this.nextCleanupTime; }
        public bool GetInitialWindow() { return this.progressTracking; }
        public bool IsPreserveTimestamps() { return this.preserveTimestamps; }
        public bool GetRemoteChannelId() { return this.followSymbolicLinks; }
        public bool HasData() { return this.canonicalizePaths; }
        public bool GetRemoteWindow() { return this.ignoreCase; }
        /// <summary>
        /// Decodes the localNewline bytes back into text through StringHelper.
        /// </summary>
        public string GetState() { return StringHelper.GetString(this.localNewline); }
        public string GetNewlineSequence() { return StringHelper.GetString(this.remoteNewline); }
        public string GetIncludePattern() { return this.includePattern; }
        public string GetDateFormat() { return this.dateFormat; }
        public string GetSubsystemCommand() { return this.subsystemCommand; }
        public ByteStream2 GetDownloadStream() { return this.downloadStream; }
        public ByteStream2 GetUploadStream() { return this.uploadStream; }
        public int GetTransferMode() { return this.transferMode; }
        public int GetPipelineDepth() { return this.pipelineDepth; }
        public long GetMaxTransferBytes() { return this.maxTransferBytes; }
        public long GetAvailableSpace() { return this.availableSpace; }
        public long GetTotalSpace() { return this.totalSpace; }
        public int GetParallelism() { return this.parallelism; }
        public int GetReadChunkSize() { return this.readChunkSize; }
        public int GetRequestedVersion() { return this.requestedVersion; }
        public int GetNegotiatedVersion() { return this.negotiatedVersion; }
        public SftpFileAttributes GetCurrentListingEntry() { return this.currentListingEntry; }
        public int GetCleanupIntervalMs() { return this.cleanupIntervalMs; }

        /// <summary>
        /// Drops any partly received packet and starts the next read at the length prefix.
        /// packetBuffer is cleared before SetReadChunkSize allocates a fresh one, which also
        /// restores the chunk size to 32768 and discards any size set earlier.
        /// </summary>
        public void ResetReceiveState()
        {
            this.receiveStage = 0;
            this.lengthBuffer = new byte[4];
            this.lengthBytesRead = 0;
            this.packetLength = 0;
            this.packetBuffer = null;

            this.SetReadChunkSize(32768);
        }
        public void ClearCachedFileInfo() { this.cachedFileInfo = null; }

        /// <summary>
        /// Locks because the receiving thread adds packets here while Pump or ProcessServerPackets
        /// removes them.
        /// </summary>
        public void EnqueueIncomingPacket(ByteBuffer4 packet)
        { lock (this.syncLock) { this.incomingPackets.AddItem((object)packet); } }

        /// <summary>
        /// Closes and forgets the cached handle for a path, checking the read entry first and the
        /// write entry only if no read entry exists, so at most one handle is closed per call. The
        /// CLOSE is tracked by a request that Pump finishes when its acknowledgement arrives.
        /// </summary>
        public void RemoveCachedResponse(string path)
        {
            // An empty cache needs no lookup and sends nothing.
            if (this.handleCache.Count == 0) return;

            bool forRead = true;
            byte[] handle = this.GetCachedHandle(path, forRead);
            if (handle == null) { forRead = false; handle = this.GetCachedHandle(path, forRead); }

            if (handle == null) return;

            // The key is rebuilt exactly as CacheHandle built it, path text followed by "True" or
            // "False".
            this.handleCache.Remove(path + forRead.ToString());
            lock (this.syncLock) { this.SendCloseHandle(handle); }
        }
        /// <summary>
        /// Turns a directory and file name into the key text RemoveCachedResponse expects and drops
        /// that cached handle.
        /// </summary>
        public void InvalidateCachedPath(string directory, string fileName)
        {
            string path = fileName;
            // A name that starts with the separator NormalizeSeparator returns for the current
            // path style counts as absolute and is used as given; anything else is joined to the
            // directory.
            if (!path.StartsWith(SftpHelper.NormalizeSeparator(this.windowsPaths, "\\"), System.StringComparison.Ordinal)) path = SftpHelper.CombineRemotePath(this.windowsPaths, directory, fileName);

            this.RemoveCachedResponse(path);
        }

        /// <summary>
        /// The queue is read with PeekIncoming and then trimmed here in two separate steps; this
        /// relies on one consumer at a time, which the pumping and processingServerPackets flags
        /// arrange.
        /// </summary>
        private void RemoveFirstIncoming()
        { lock (this.syncLock) { this.incomingPackets.RemoveIndex(0); } }
        private ByteBuffer4 PeekIncoming()
        { return (ByteBuffer4)this.incomingPackets.Get(0); }
        private int IncomingCount()
        { return this.incomingPackets.GetCount(); }

        /// <summary>
        /// Stores a handle with an expiry time kept in the Chunk's Length field. Example: at Unix
        /// time 10000 ms the entry expires at 15000 ms, and the key for "/home/a.txt" opened for
        /// writing is "/home/a.txtFalse".
        /// </summary>
        private void CacheHandle(string path, bool forRead, byte[] handle)
        {
            Chunk entry = new Chunk(handle);
            entry.Length = SystemUtils.GetUnixTimeMillis() + this.handleCacheLifetime;
            DictionaryHelper.SetValue(this.handleCache, (path + forRead.ToString()), entry);
        }
        /// <summary>
        /// Returns the cached handle or null, refreshing the expiry on every hit so that a handle
        /// in steady use does not time out.
        /// </summary>
        private byte[] GetCachedHandle(string path, bool forRead)
        {
            Chunk entry = (Chunk)DictionaryHelper.Get(this.handleCache, (path + forRead.ToString()));
            if (entry == null) return null;

            entry.Length = SystemUtils.GetUnixTimeMillis() + this.handleCacheLifetime;
            return entry.Data;
        }
        /// <summary>
        /// Removes expired entries and returns their handles for closing, or returns null when the
        /// scan is not due. The scan runs once nextCleanupTime has passed or the cache holds at
        /// least MaxCachedResponses entries.
        /// </summary>
        private ObjectList CollectExpiredHandles()
        {
            // Skips only while both hold: the interval has not elapsed and the cache is below its
            // ceiling.
            if ((SystemUtils.GetUnixTimeMillis() < this.nextCleanupTime) && (this.handleCache.Count < MaxCachedResponses)) return null;

            long margin = 0;
            ObjectList expired = new ObjectList();
            do
            {
                IEnumerator keys = DictionaryHelper.GetKeys(this.handleCache);
                while (keys.MoveNext())
                {
                    string key = (string)keys.Current;
                    Chunk entry = (Chunk)DictionaryHelper.Get(this.handleCache, key);

                    // An entry is dropped when its expiry falls before now plus the margin. The
                    // first pass uses margin 0 and removes only entries already expired.
                    if (SystemUtils.GetUnixTimeMillis() + margin > entry.Length)
                    {
                        this.handleCache.Remove(key);
                        expired.Add(entry.Data);
                    }
                }

                // If more than 500 entries remain, each further pass evicts entries due within
                // another 500 ms. The sliding lifetime is 5000 ms, so after about ten widenings
                // the margin covers every entry and the loop ends.
                margin += 500;
            } while (this.handleCache.Count > MaxCachedResponses);

            // Schedules the next routine scan cleanupIntervalMs after this one.
            this.nextCleanupTime = SystemUtils.GetUnixTimeMillis() + this.cleanupIntervalMs;
            return expired;
        }

        /// <summary>
        /// Inserting at index 0 keeps the newest request first; GetRequest and RequestCount read
        /// without the lock, so callers hold it or run as the single Pump thread.
        /// </summary>
        private void AddRequest(EvalState request) { lock (this.syncLock) { this.requests.InsertItem(0, request); } }
        private EvalState GetRequest(int index) { return (EvalState)this.requests.Get(index); }
        private void RemoveRequest(EvalState request) { lock (this.syncLock) { this.requests.RemoveFirstMatch(request); } }
        private int RequestCount() { return this.requests.GetCount(); }

        /// <summary>
        /// Sends CLOSE for each handle evicted from the cache; the acknowledgements are collected
        /// later through the requests that SendCloseHandle registers.
        /// </summary>
        private void CloseExpiredHandles()
        {
            ObjectList expired = this.CollectExpiredHandles();
            for (int i = 0; expired != null && i < expired.GetCount(); i++) this.SendCloseHandle((byte[])expired.Get(i));
        }

        /// <summary>
        /// Sends a CLOSE (type 4) for a handle and registers a Position 19 request already at Flags
        /// 2, since the packet has gone out. Pump's switch has no case 19; the matching loop in
        /// Pump completes these requests through ProcessCloseAck as soon as a reply arrives.
        /// </summary>
        private void SendCloseHandle(byte[] handle)
        {
            EvalState request = new EvalState();
            request.Position = 19;
            ByteBuffer4 packet = SftpHelper.CreateTypedPacket((byte)4);
            packet.AppendPrefixed(handle);
            int requestId = this.SendRequest(packet);
            request.PushMark(requestId);

            request.Flags = 2;
            this.AddRequest(request);
        }

        /// <summary>
        /// Reassembles SFTP packets from channel data that may split or join them arbitrarily. The
        /// incoming buffer starts with a 32-bit count of the data bytes that follow, and the loop
        /// alternates between filling the 4-byte length and filling the body. Example: 6 bytes
        /// arrive while the body length is 9; 4 bytes complete the length and 2 start the body, and
        /// a later 7-byte call finishes it.
        /// </summary>
        protected internal override void ProcessPacket(ByteBuffer4 packet)
        {
            int remaining = packet.ReadInt32();
            int count = 0;
            while (remaining > 0)
            {
                if (this.receiveStage == 0)
                {
                    count = Math.Min(remaining, 4 - this.lengthBytesRead);
                    packet.ReadInto(this.lengthBuffer, this.lengthBytesRead, count);
                    this.lengthBytesRead += count;
                    remaining -= count;
                    if (this.lengthBytesRead >= 4)
                    {
                        this.packetLength = StringHelper.ReadInt32BigEndian(this.lengthBuffer, 0);
                        // A length of 2^31 or more decodes as negative here and is rejected with
                        // code 1105 before any buffer is sized from it.
                        if (this.packetLength < 0) throw new PgpException(1105, "Received invalid SFTP packet length " + this.packetLength.ToString() + ".");

                        this.packetBytesRead = 0;
                        this.receiveStage = 1;
                    }
                }
                else
                {
                    count = Math.Min(remaining, this.packetLength - this.packetBytesRead);
                    // Grows the buffer only as far as the bytes about to be copied need.
                    this.EnsurePacketCapacity(this.packetBytesRead + count);
                    packet.ReadInto(this.packetBuffer, this.packetBytesRead, count);
                    this.packetBytesRead += count;
                    remaining -= count;

                    if (this.packetBytesRead == this.packetLength)
                    {
                        // The wrapper covers exactly one packet starting at its type byte;
                        // ReadByte moves past that byte so the next read is the request ID, while
                        // GetByteAt(0) still returns the type.
                        ByteBuffer4 received = new ByteBuffer4(this.packetBuffer, 0, this.packetLength);
                        received.ReadByte();
                        this.EnqueueIncomingPacket(received);

                        // Server mode answers each request as soon as it is complete instead of
                        // waiting for a Pump call.
                        if (this.isClient == false) this.ProcessServerPackets();

                        // Resets only the length state; packetBytesRead is zeroed once the next
                        // length is read.
                        this.lengthBytesRead = 0;
                        this.receiveStage = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Grows the body buffer to twice its size or to the required size, whichever is larger,
        /// but not beyond the packet length, and keeps the bytes received so far. The long
        /// arithmetic keeps the doubling from overflowing int. Example: with a 32768 buffer, a
        /// 100000-byte packet and 40000 required, it becomes 65536; at 70000 required it becomes
        /// 100000.
        /// </summary>
        private void EnsurePacketCapacity(int required)
        {
            if (required <= this.packetBuffer.Length) return;

            int size = (int)Math.Min((long)this.packetLength, Math.Max((long)required, (long)this.packetBuffer.Length * 2));
            byte[] grown = new byte[size];
            Buffer.BlockCopy(this.packetBuffer, 0, grown, 0, this.packetBytesRead);
            this.packetBuffer = grown;
        }
        /// <summary>
        /// Drains the incoming queue in server mode and dispatches each request by its SFTP type
        /// byte. The flag set under the lock turns away a second caller while one is already
        /// dispatching, and the finally block clears it even when a handler throws.
        /// </summary>
        private void ProcessServerPackets()
        {
            lock (this.syncLock) { if (this.processingServerPackets) return; this.processingServerPackets = true; }

            try
            {
                while (this.IncomingCount() > 0)
                {
                    ByteBuffer4 packet = this.PeekIncoming();
                    this.RemoveFirstIncoming();

                    // Mirrors SendRequest, which reports outgoing packets to the same writer with
                    // true; incoming packets are reported with false.
                    if (this.indexWriter != null) this.indexWriter.WriteIndexFlag(packet, false);

                    switch (this.GetPacketType(packet))
                    {
                        // Types follow the SFTP numbering: 1 INIT, 3 OPEN, 4 CLOSE, 5 READ, 6
                        // WRITE, 7 to 10 the stat and setstat family, 11 OPENDIR, 12 READDIR, 13
                        // REMOVE, 14 MKDIR, 15 RMDIR, 16 REALPATH, 17 STAT, 18 RENAME, 200
                        // EXTENDED.
                        case 1:
                            this.HandleInit(packet);
                            break;

                        // HandleRealPath, HandleReadDirectory and HandleExtended have empty
                        // bodies, so these three request types get no reply at all.
                        case 16:
                            this.HandleRealPath(packet);
                            break;

                        case 11:
                            this.HandleOpenDirectory(packet);
                            break;

                        case 12:
                            this.HandleReadDirectory(packet);
                            break;

                        case 4:
                            this.HandleClose(packet);
                            break;

                        case 7:
                        case 8:
                        case 17:
                            this.HandleStat(packet);
                            break;

                        case 13:
                            this.HandleRemove(packet);
                            break;

                        case 18:
                            this.HandleRename(packet);
                            break;

                        case 15:
                            this.HandleRemoveDirectory(packet);
                            break;

                        case 14:
                            this.HandleMakeDirectory(packet);
                            break;

                        case 9:
                        case 10:
                            this.HandleSetStat(packet);
                            break;

                        case 3:
                            this.HandleOpen(packet);
                            break;

                        case 5:
                            this.HandleRead(packet);
                            break;

                        case 6:
                            this.HandleWrite(packet);
                            break;

                        case 200:
                            this.HandleExtended(packet);
                            break;

                        default:
                            this.GetSession().LogInfo("Received unsupported SFTP packet type: " + this.GetPacketType(packet).ToString() + ".");
                            // The request ID is the next field after the type byte that
                            // ProcessPacket already consumed; status 8 reports the operation as
                            // unsupported.
                            this.SendStatus(packet.ReadInt32(), 8);
                            break;
                    }
                }
            }
            finally
            {
                lock (this.syncLock) { this.processingServerPackets = false; }
            }
        }

        /// <summary>
        /// Client event loop, in two stages. First it moves each incoming packet onto the request
        /// whose marks contain its request ID. Then, under the lock, it advances every pending
        /// request's state machine by one step or more. Only block reads and writes report a stall,
        /// which makes the caller pause before pumping again.
        /// </summary>
        public override void Pump()
        {
            // Without a session nothing can be sent or received, so the call does nothing.
            if (this.GetSession() == null) return;

            lock (this.syncLock)
            {
                // Another thread is already pumping; this caller pauses briefly through
                // DictionaryHelper.Wait and returns, and its own wait loop calls Pump again.
                if (this.pumping)
                { DictionaryHelper.Wait(this.syncLock, 20); return; }
                else
                { this.pumping = true; }
            }

            bool completed = true;
            try
            {
                while (this.IncomingCount() > 0)
                {
                    ByteBuffer4 packet = this.PeekIncoming();
                    this.RemoveFirstIncoming();

                    // The request ID sits right after the type byte in a received packet. A packet
                    // that matches no pending request is dropped.
                    int requestId = packet.ReadInt32At(1);
                    for (int i = 0; i < this.RequestCount(); i++)
                    {
                        EvalState pending = this.GetRequest(i);
                        if (pending.IsMarked(requestId))
                        {
                            pending.PushFrame(packet);
                            // Background CLOSE requests finish here, because the dispatch switch
                            // below has no case for Position 19.
                            if (pending.Position == 19) this.ProcessCloseAck(pending);
                            break;
                        }
                    }
                }

                lock (this.syncLock)
                {
                    // Walking from the last index visits the oldest requests first, and a request
                    // removing itself at index i leaves the lower indexes unchanged for the rest
                    // of the loop.
                    for (int i = this.RequestCount() - 1; i >= 0; i--)
                    {
                        EvalState request = this.GetRequest(i);
                        // A channel error is copied onto every pending request; state machines
                        // that test Checksummer first then fail with it, and the error is cleared
                        // after this pass.
                        if (base.Error != null) request.Checksummer = base.Error;

                        // Position codes: 18 block write, 17 block read, 4 and 5 upload, 3
                        // download, 14 open-and-close, 6 delete, 8 list, 9 make directory, 10
                        // remove directory, 7 rename, 12 set attributes, 20 exists, 13 get
                        // attributes, 21 read link, 22 real path, 16 space query, 23 open
                        // directory, 24 open handle, 25 close handle.
                        switch (request.Position)
                        {
                            case 18:
                                if (this.ProcessWriteBlock(request) == false) completed = false;
                                break;

                            case 17:
                                if (this.ProcessReadBlock(request) == false) completed = false;
                                break;

                            case 4:
                            case 5:
                                this.ProcessUpload(request);
                                break;

                            case 3:
                                this.ProcessDownload(request);
                                break;

                            case 14:
                                this.ProcessOpenFile(request);
                                break;

                            case 6:
                                this.ProcessDeleteFile(request);
                                break;

                            case 8:
                                this.ProcessListDirectory(request);
                                break;

                            case 9:
                                this.ProcessMakeDirectory(request);
                                break;

                            case 10:
                                this.ProcessRemoveDirectory(request);
                                break;

                            case 7:
                                this.ProcessRename(request);
                                break;

                            case 12:
                                this.ProcessSetAttributes(request);
                                break;

                            case 20:
                                this.ProcessExists(request);
                                break;

                            case 13:
                                this.ProcessGetAttributes(request);
                                break;

                            case 21:
                                this.ProcessReadLink(request);
                                break;

                            case 22:
                                this.ProcessRealPath(request);
                                break;

                            case 16:
                                this.ProcessSpaceQuery(request);
                                break;

                            case 23:
                                this.ProcessOpenDirectory(request);
                                break;

                            case 24:
                                this.ProcessOpenHandle(request);
                                break;

                            case 25:
                                this.ProcessCloseHandle(request);
                                break;
                        }
                    }
                    // Cleared after every request has seen it, so one error is applied to one pass
                    // only.
                    base.Error = null;

                    // Runs once per pass, under the lock, so cached-handle expiry needs no thread
                    // of its own.
                    this.CloseExpiredHandles();
                }
            }
            finally { this.pumping = false; }

            // Pauses only when a block request was waiting for a reply, so that tight blocking
            // loops do not spin while the server answers.
            if (completed == false) { lock (this.syncLock) { DictionaryHelper.Wait(this.syncLock, 20); } }
        }

        /// <summary>
        /// Queues a block write and pumps until it reaches state 99. Server failures thrown inside
        /// the block state machine leave Pump as PgpException too, so this catch removes the
        /// request for those as well as for a closed channel or a lost connection.
        /// </summary>
        public void WriteFileBlocking(string directory, string fileName, long offset, int length, byte[] buffer)
        {
            EvalState request = this.CreateWriteRequest(directory, fileName, offset, length, buffer);
            try
            { while (request.Flags != 99) { if (this.IsCloseSent()) throw new PgpException("Channel is closed."); if (!this.GetSession().IsConnected()) throw new PgpException("Connection disconnected."); Pump(); } }
            catch (PgpException err)
            { this.RemoveRequest(request); throw err; }
        }
        /// <summary>
        /// Builds a block-write request without waiting, so callers can pump it themselves.
        /// TotalSize records the starting remote offset, BytesRead advances as the remote write
        /// offset, and BytesWritten counts bytes taken from the buffer. A cached write handle lets
        /// the request skip OPEN.
        /// </summary>
        public EvalState CreateWriteRequest(string directory, string fileName, long offset, int length, byte[] buffer)
        {
            EvalState request = new EvalState();
            request.Position = 18;
            request.InputPath = directory;
            request.OutputPath = fileName;
            request.TotalSize = offset;
            request.BytesRead = offset;
            request.BlockSize = length;
            request.Buffer = buffer;
            request.Checksum = this.GetCachedHandle(directory + fileName, false);
            request.Flags = 0;

            this.AddRequest(request);

            return request;
        }

        /// <summary>
        /// Returns BlockCount, the bytes actually stored in the buffer, which is smaller than
        /// length when the file ends before the requested range.
        /// </summary>
        public int ReadFileBlocking(string directory, string fileName, long offset, int length, byte[] buffer)
        {
            EvalState request = this.CreateReadRequest(directory, fileName, offset, length, buffer);
            try
            { while (request.Flags != 99) { if (this.IsCloseSent()) throw new PgpException("Channel is closed."); if (!this.GetSession().IsConnected()) throw new PgpException("Connection disconnected."); Pump(); } }
            catch (PgpException err) { this.RemoveRequest(request); throw err; }
            return request.BlockCount;
        }
        /// <summary>
        /// Same layout as CreateWriteRequest, but the handle is looked up in the read half of the
        /// cache.
        /// </summary>
        public EvalState CreateReadRequest(string directory, string fileName, long offset, int length, byte[] buffer)
        {
            EvalState request = new EvalState();
            request.Position = 17;
            request.InputPath = directory;
            request.OutputPath = fileName;
            request.TotalSize = offset;
            request.BytesRead = offset;
            request.BlockSize = length;
            request.Buffer = buffer;
            request.Checksum = this.GetCachedHandle(directory + fileName, true);
            request.Flags = 0;

            this.AddRequest(request);

            return request;
        }

        /// <summary>
        /// Joins path to the current remote directory and, when connected with canonicalizePaths
        /// set, replaces the result by the server's REALPATH answer. Example: "/home/u/" plus
        /// "docs" becomes ".../docs/" before resolving. When disconnected, the joined text is
        /// stored unresolved.
        /// </summary>
        public void ChangeRemoteDirectory(string path)
        {
            if (path == null || path.Length == 0) path = ".";

            // building full path
            if (StringHelper.IsEmpty(this.remoteDirectory) == false) path = SftpHelper.CombineRemotePath(this.windowsPaths, this.remoteDirectory, path);

            if (this.GetSession() != null && this.GetSession().IsConnected() && this.canonicalizePaths) path = this.ResolvePath(this.EnsureTrailingSlash(path));

            this.SetRemoteDirectory(path);
        }
        /// <summary>
        /// Marks the oldest pending request carrying the label with error 1040 and stops at the
        /// first match. Only state machines that test Checksummer at the top of a step react to it,
        /// on the next Pump pass.
        /// </summary>
        public void CancelRequest(string label)
        {
            lock (this.syncLock)
            {
                for (int i = this.RequestCount() - 1; i >= 0; i--)
                {
                    EvalState request = this.GetRequest(i);
                    if (label.Equals(request.Label))
                    {
                        request.Checksummer = new PgpException(1040, "Operation has been canceled.");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the remote file and closes it again without transferring data. A non-blocking call
        /// returns the request's label, which later writer events carry; a blocking call waits and
        /// returns an empty string.
        /// </summary>
        public string OpenRemoteFile(bool nonBlocking)
        {
            EvalState request = this.CreateRequest(14);
            if (nonBlocking == true) return request.Label;

            this.WaitForRequest(request);
            return "";
        }
        /// <summary>
        /// Steps Flags 0, 2, 7, 8 and 11, then 99. The request's Position, 14, is passed as the
        /// open mode argument, and the handle from the HANDLE reply is closed at once.
        /// </summary>
        private void ProcessOpenFile(EvalState request)
        {
            try
            {
                if (request.Checksummer != null) throw request.Checksummer;

                // send command
                switch (request.Flags)
                {
                    case 0:
                        string path = request.OutputPath;
                        if (!request.OutputPath.StartsWith(SftpHelper.NormalizeSeparator(request.IsFinal, "\\"), System.StringComparison.Ordinal)) path = SftpHelper.CombineRemotePath(request.IsFinal, request.InputPath, request.OutputPath);

                        ByteBuffer4 openPacket = SftpHelper.BuildOpenPacketBool(request.InputPath, path, request.Position, (long)0, this.negotiatedVersion, request.WindowSize, request.HasHeader, request.IsFinal, "\\", this.GetSession().GetEncodingName());
                        int openId = this.SendRequest(openPacket);
                        request.PushMark(openId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        // No reply yet: the state is kept, so the next Pump pass resumes at this
                        // case after the session's GetSyncLock call.
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int openResponseId = request.PeekMark();
                        ByteBuffer4 openResponse = request.PeekFrame();
                        // Only a HANDLE reply (102) is accepted; any failing STATUS throws, and
                        // the catch below records it.
                        this.CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");

                        request.Checksum = openResponse.ReadLengthPrefixed();

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 7;
                        goto case 7;

                    // close file
                    case 7:
                        ByteBuffer4 closePacket = SftpHelper.CreateTypedPacket((byte)4);
                        closePacket.AppendPrefixed(request.Checksum);
                        int closeId = this.SendRequest(closePacket);
                        request.PushMark(closeId);

                        request.Flags = 8;
                        goto case 8;

                    // waiting for ack
                    case 8:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int closeResponseId = request.PeekMark();
                        ByteBuffer4 closeResponse = request.PeekFrame();
                        this.CheckResponse(closeResponse, 101, 0, closeResponseId, "Close file handle");

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Every failure is reported to the writer, even for a blocking request with an
                // empty label, and then takes the same completion path as success.
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            // Completion is reported only for labelled (non-blocking) requests; a blocking caller
            // learns the result from WaitForRequest instead.
            if (request.Flags == 11)
            {
                if (StringHelper.IsEmpty(request.Label) == false)
                {
                    int errorCode = request.Checksummer == null ? 0 : request.Checksummer.GetErrorCode();
                    string errorText = request.Checksummer == null ? "" : request.Checksummer.GetErrorMessage();
                    this.writer.WriteFullHeader(request.Label, errorCode, errorText, request.OutputPath, request.InputPath);
                }

                request.Flags = 99;
                this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Deletes the remote file named by the current directory and file name; returns the label
        /// when non-blocking, otherwise waits and returns an empty string.
        /// </summary>
        public string DeleteRemoteFile(bool nonBlocking)
        {
            EvalState request = this.CreateRequest(6);
            if (nonBlocking == true) return request.Label;

            this.WaitForRequest(request);
            return "";
        }
        /// <summary>
        /// Sends REMOVE (type 13) for the resolved path and waits for a STATUS reply of OK, which
        /// completes the request.
        /// </summary>
        private void ProcessDeleteFile(EvalState request)
        {
            try
            {
                if (request.Checksummer != null) throw request.Checksummer;

                // send command
                switch (request.Flags)
                {
                    case 0:
                        string path = request.OutputPath;
                        if (!request.OutputPath.StartsWith(SftpHelper.NormalizeSeparator(request.IsFinal, "\\"), System.StringComparison.Ordinal)) path = SftpHelper.CombineRemotePath(request.IsFinal, request.InputPath, request.OutputPath);

                        ByteBuffer4 removePacket = SftpHelper.CreateTypedPacket((byte)13);
                        removePacket.AppendNamedString(path, this.GetSession().GetEncodingName());

                        int removeId = this.SendRequest(removePacket);
                        request.PushMark(removeId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int responseId = request.PeekMark();
                        ByteBuffer4 response = request.PeekFrame();
                        this.CheckResponse(response, 101, 0, responseId, "File delete");

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {

                int errorCode = request.Checksummer == null ? 0 : request.Checksummer.GetErrorCode();
                string errorText = request.Checksummer == null ? "" : request.Checksummer.GetErrorMessage();
                if (StringHelper.IsEmpty(request.Label) == false)
                    this.writer.WriteFullFooter(request.Label, errorCode, errorText, request.OutputPath, request.InputPath);

                request.Flags = 99; this.RemoveRequest(request);
            }
        }
        /// <summary>
        /// Renames the current remote file to newName, which is kept in Extension and resolved
        /// against the directory in the same way as the old name.
        /// </summary>
        public string RenameRemoteFile(string newName, bool nonBlocking)
        {
            EvalState request = this.CreateRequest(7);
            request.Extension = newName;

            if (nonBlocking == true) return request.Label;

            this.WaitForRequest(request);
            return "";
        }
        /// <summary>
        /// Sends RENAME (type 18) with the old path and then the new path, each made absolute
        /// against InputPath unless it starts with the separator.
        /// </summary>
        private void ProcessRename(EvalState request)
        {
            try
            {
                if (request.Checksummer != null) throw request.Checksummer;

                // send command
                switch (request.Flags)
                {
                    case 0:
                        string newPath = request.Extension;
                        if (!request.Extension.StartsWith(SftpHelper.NormalizeSeparator(request.IsFinal, "\\"), System.StringComparison.Ordinal)) newPath = SftpHelper.CombineRemotePath(request.IsFinal, request.InputPath, request.Extension);

                        string oldPath = request.OutputPath;
                        if (!request.OutputPath.StartsWith(SftpHelper.NormalizeSeparator(request.IsFinal, "\\"), System.StringComparison.Ordinal)) oldPath = SftpHelper.CombineRemotePath(request.IsFinal, request.InputPath, request.OutputPath);

                        ByteBuffer4 renamePacket = SftpHelper.CreateTypedPacket((byte)18);
                        renamePacket.AppendNamedString(oldPath, this.GetSession().GetEncodingName());
                        renamePacket.AppendNamedString(newPath, this.GetSession().GetEncodingName());

                        int renameId = this.SendRequest(renamePacket);
                        request.PushMark(renameId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int responseId = request.PeekMark();
                        ByteBuffer4 response = request.PeekFrame();
                        this.CheckResponse(response, 101, 0, responseId, "File rename");

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {

                int errorCode = request.Checksummer == null ? 0 : request.Checksummer.GetErrorCode();
                string errorText = request.Checksummer == null ? "" : request.Checksummer.GetErrorMessage();
                if (StringHelper.IsEmpty(request.Label) == false)
                    this.writer.WriteFullValue(request.Label, errorCode, errorText, request.OutputPath, request.InputPath, request.Extension);

                request.Flags = 99; this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Reports whether the current remote path exists. A non-blocking call returns false at
        /// once; the answer is only available after waiting.
        /// </summary>
        public bool RemotePathExists(bool nonBlocking)
        {
            EvalState request = this.CreateRequest(20);
            if (nonBlocking == true) return false;

            this.WaitForRequest(request);
            return request.IsCompressed;
        }
        /// <summary>
        /// Asks the server with STAT and does not test Checksummer, so a cancellation does not stop
        /// it. Status 2 is accepted by CheckResponse, so a missing file is an answer rather than an
        /// error.
        /// </summary>
        private void ProcessExists(EvalState request)
        {
            try
            {
                // send command
                switch (request.Flags)
                {
                    case 0:
                        string path = request.OutputPath;
                        if (!path.StartsWith(SftpHelper.NormalizeSeparator(request.IsFinal, "\\"), System.StringComparison.Ordinal)) path = SftpHelper.CombineRemotePath(request.IsFinal, request.InputPath, path);

                        ByteBuffer4 statPacket = SftpHelper.CreateTypedPacket((byte)17);
                        statPacket.AppendNamedString(path, this.GetSession().GetEncodingName());
                        // From version 4 on, STAT carries an attribute-flags field; 0 asks for no
                        // attributes, since only existence matters.
                        if (this.negotiatedVersion >= 4) statPacket.AppendInt32(0);

                        int statId = this.SendRequest(statPacket);
                        request.PushMark(statId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int responseId = request.PeekMark();
                        ByteBuffer4 response = request.PeekFrame();
                        this.CheckResponse(response, 105, 2, responseId, "Get file properties");

                        // A STATUS reply carries its code at offset 5, after the type byte and
                        // request ID. Status 2 means the path is missing; the only other status
                        // that reaches this line is 0, which counts as present, and an ATTRS reply
                        // also counts as present.
                        if (this.GetPacketType(response) == 101)
                            request.IsCompressed = ((response.ReadInt32At(5) != 2) ? true : false);
                        else
                            request.IsCompressed = (this.GetPacketType(response) == 105 ? true : false);

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11) {

                request.Flags = 99; this.RemoveRequest(request); }
        }

        /// <summary>
        /// Returns the cached attributes when present; otherwise queries the server. Non-blocking
        /// returns null, and the attributes land in the request's BlockTable.
        /// </summary>
        public SftpFileAttributes GetFileAttributes(bool nonBlocking)
        {
            if (this.cachedFileInfo != null) return this.cachedFileInfo;

            EvalState request = this.CreateRequest(13);
            if (nonBlocking == true) return null;

            this.WaitForRequest(request);
            return request.BlockTable;
        }
        /// <summary>
        /// IsDirty mirrors followSymbolicLinks, so with that flag set the query uses type 7 and
        /// otherwise type 17.
        /// </summary>
        private void ProcessGetAttributes(EvalState request)
        {
            try
            {
                // send command
                switch (request.Flags)
                {
                    case 0:
                        string path = request.OutputPath;
                        if (!path.StartsWith(SftpHelper.NormalizeSeparator(request.IsFinal, "\\"), System.StringComparison.Ordinal)) path = SftpHelper.CombineRemotePath(request.IsFinal, request.InputPath, path);

                        // 17 = stat, 7 = lstat
                        ByteBuffer4 statPacket = SftpHelper.CreateTypedPacket((byte)(request.IsDirty ? 7 : 17));
                        statPacket.AppendNamedString(path, this.GetSession().GetEncodingName());
                        // 65535 requests every attribute field that version 4 and later can
                        // return.
                        if (this.negotiatedVersion >= 4) statPacket.AppendInt32(65535);

                        int statId = this.SendRequest(statPacket);
                        request.PushMark(statId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int responseId = request.PeekMark();
                        ByteBuffer4 response = request.PeekFrame();
                        this.CheckResponse(response, 105, 0, responseId, "Get file properties");

                        request.BlockTable = new SftpFileAttributes(response, this.negotiatedVersion);

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {
                request.Flags = 99; this.RemoveRequest(request);
            }
        }
        /// <summary>
        /// The attributes travel in BlockTable; the target is the channel's current directory and
        /// file name as they stand when the request is processed.
        /// </summary>
        public string SetFileAttributes(SftpFileAttributes attributes, bool nonBlocking)
        {
            EvalState request = this.CreateRequest(12);
            request.BlockTable = attributes;

            if (nonBlocking == true) return request.Label;

            this.WaitForRequest(request);
            return "";
        }
        /// <summary>
        /// From version 4 on, the file is opened, changed by handle with FSETSTAT (10) and closed;
        /// earlier versions send SETSTAT (9) by path, with no handle. Paths and open options come
        /// from the channel's fields when the step runs, not from the request's copied values.
        /// </summary>
        private void ProcessSetAttributes(EvalState request)
        {
            try
            {
                if (request.Checksummer != null) throw request.Checksummer;

                switch (request.Flags)
                {
                    case 0:
                        if (this.negotiatedVersion >= 4) { request.Flags = 3; goto case 3; }
                        else { request.Flags = 9; goto case 9; }

                    case 3:
                        ByteBuffer4 openPacket = SftpHelper.BuildOpenPacketBool(this.remoteDirectory, this.remoteFileName, 14, this.resumeOffset, this.negotiatedVersion, this.transferMode, this.overwrite, this.windowsPaths, "\\", this.GetSession().GetEncodingName());
                        int openId = this.SendRequest(openPacket);
                        request.PushMark(openId);

                        request.Flags = 4;
                        goto case 4;

                    case 4:
                        // waiting for ack
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int openResponseId = request.PeekMark();
                        ByteBuffer4 openResponse = request.PeekFrame();
                        this.CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");

                        request.Checksum = openResponse.ReadLengthPrefixed();

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 9;
                        goto case 9;

                    case 9:
                        ByteBuffer4 setPacket = null;
                        // A handle exists only on the version-4 path, so its presence selects
                        // between the by-handle and the by-path packet.
                        if (request.Checksum != null) { setPacket = SftpHelper.CreateTypedPacket((byte)10); setPacket.AppendPrefixed(request.Checksum); }
                        else
                        {
                            string path = SftpHelper.CombineRemotePath(this.windowsPaths, this.remoteDirectory, this.remoteFileName);

                            setPacket = SftpHelper.CreateTypedPacket((byte)9);
                            setPacket.AppendNamedString(path, this.hp());
                        }
                        request.BlockTable.WriteAttributes(setPacket, this.negotiatedVersion);
                        int setId = this.SendRequest(setPacket);
                        request.PushMark(setId);

                        request.Flags = 10;
                        goto case 10;

                    // waiting for ack
                    case 10:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int setResponseId = request.PeekMark();
                        ByteBuffer4 setResponse = request.PeekFrame();
                        this.CheckResponse(setResponse, 101, 0, setResponseId, "Set file properties");

                        request.ClearMarks();
                        request.ClearFrames();

                        // Without a handle there is nothing to close, so the request completes
                        // here.
                        if (request.Checksum != null) request.Flags = 7;
                        else { request.Flags = 11; break; }
                        goto case 7;

                    case 7:
                        ByteBuffer4 closePacket = SftpHelper.CreateTypedPacket((byte)4);
                        closePacket.AppendPrefixed(request.Checksum);
                        int closeId = this.SendRequest(closePacket);
                        request.PushMark(closeId);

                        request.Flags = 8;
                        goto case 8;

                    // waiting for ack
                    case 8:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int closeResponseId = request.PeekMark();
                        ByteBuffer4 closeResponse = request.PeekFrame();
                        this.CheckResponse(closeResponse, 101, 0, closeResponseId, "Close file handle");
                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {
                if (StringHelper.IsEmpty(request.Label) == false)
                {
                    int errorCode = request.Checksummer == null ? 0 : request.Checksummer.GetErrorCode();
                    string errorText = request.Checksummer == null ? "" : request.Checksummer.GetErrorMessage();
                    this.writer.WriteFullItem(request.Label, errorCode, errorText, request.OutputPath, request.InputPath);
                }

                request.Flags = 99; this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Creates every missing directory along path, one segment at a time. A path beginning with
        /// the separator starts from the root; otherwise the path is taken relative to the current
        /// remote directory.
        /// </summary>
        public string CreateRemoteDirectory(string path, bool nonBlocking)
        {
            EvalState request = this.CreateRequest(9);
            request.Tag = path;

            if (nonBlocking == true) return request.Label;

            this.WaitForRequest(request);
            return "";
        }
        /// <summary>
        /// For each segment it sends STAT and, only if the server reports status 2, MKDIR; then it
        /// moves to the next segment. The list of remaining segments is kept in Settings and the
        /// path built so far in Tag. Example: "a/b" under "/home/u/" checks "/home/u/a", creates it
        /// if missing, then does the same for ".../a/b".
        /// </summary>
        private void ProcessMakeDirectory(EvalState request)
        {
            try
            {
                if (request.Checksummer != null) throw request.Checksummer;

                // send command
                switch (request.Flags)
                {
                    case 0:
                        string basePath = "";
                        if (request.Tag.StartsWith(KeyExchangeAlgorithms.PathSeparator, System.StringComparison.Ordinal)) basePath = "/";
                        else basePath = request.InputPath;

                        string[] segments = StringHelper.Split(request.Tag, KeyExchangeAlgorithms.PathSeparator);
                        request.Tag = basePath;

                        for (int i = 0; i < segments.Length; i++) request.Settings.Add(segments[i]);

                        request.Flags = 1;
                        goto case 1;

                    case 1:
                        // An empty segment list means every level exists or was created, so the
                        // request completes.
                        if (request.Settings.GetCount() == 0) { request.Flags = 11; break; }
                        request.Tag = SftpHelper.CombineRemotePath(request.IsFinal, request.Tag, (string)request.Settings.Get(0));
                        request.Settings.RemoveIndex(0);
                        if (!request.Tag.StartsWith(SftpHelper.NormalizeSeparator(request.IsFinal, "\\"), System.StringComparison.Ordinal)) request.Tag = SftpHelper.CombineRemotePath(request.IsFinal, request.InputPath, request.Tag);

                        ByteBuffer4 statPacket = SftpHelper.CreateTypedPacket((byte)17);
                        statPacket.AppendNamedString(request.Tag, this.GetSession().GetEncodingName());
                        if (this.negotiatedVersion >= 4) statPacket.AppendInt32(0);

                        int statId = this.SendRequest(statPacket);
                        request.PushMark(statId);

                        request.Flags = 2;
                        goto case 2;

                    // checking result
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int statResponseId = request.PeekMark();
                        ByteBuffer4 statResponse = request.PeekFrame();
                        this.CheckResponse(statResponse, 105, 2, statResponseId, "Get file properties");

                        request.ClearMarks();
                        request.ClearFrames();

                        // A STATUS reply other than code 2 (including OK) and an ATTRS reply both
                        // mean the directory is already there, so the loop moves on to the next
                        // segment.
                        if (this.GetPacketType(statResponse) == 101)
                        {
                            if (statResponse.ReadInt32At(5) != 2) { request.Flags = 1; goto case 1; }
                            else request.Flags = 5;
                        }
                        else
                        {
                            if (this.GetPacketType(statResponse) == 105) { request.Flags = 1; goto case 1; }
                            else request.Flags = 5;
                        }
                        goto case 5;

                    // create new one
                    case 5:
                        ByteBuffer4 mkdirPacket = SftpHelper.CreateTypedPacket((byte)14);
                        mkdirPacket.AppendNamedString(request.Tag, this.GetSession().GetEncodingName());
                        // Attribute flags 0 send no attributes; when requestedVersion is 4 or
                        // more, a type byte of 2 follows, as the later attribute layouts require.
                        mkdirPacket.AppendInt32(0);
                        if (this.requestedVersion >= 4) mkdirPacket.AppendByteInt(2);

                        int mkdirId = this.SendRequest(mkdirPacket);
                        request.PushMark(mkdirId);

                        request.Flags = 6;
                        goto case 6;

                    // waiting for ack
                    case 6:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int mkdirResponseId = request.PeekMark();
                        ByteBuffer4 mkdirResponse = request.PeekFrame();
                        this.CheckResponse(mkdirResponse, 101, 0, mkdirResponseId, "Make directory");
                        request.ClearMarks();
                        request.ClearFrames();

                        // After a successful MKDIR the loop goes back to case 1 for the next
                        // segment.
                        request.Flags = 1;
                        goto case 1;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {
                if (StringHelper.IsEmpty(request.Label) == false) {
                    int errorCode = request.Checksummer == null ? 0 : request.Checksummer.GetErrorCode();
                    string errorText = request.Checksummer == null ? "" : request.Checksummer.GetErrorMessage();
                    this.writer.WriteFullTitle(request.Label, errorCode, errorText, request.InputPath);
                }

                request.Flags = 99;
                this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Removes one remote directory; nested contents are not handled here.
        /// </summary>
        public string RemoveRemoteDirectory(string path, bool nonBlocking)
        {
            EvalState request = this.CreateRequest(10);
            request.Tag = path;

            if (nonBlocking == true) return request.Label;

            this.WaitForRequest(request);
            return "";
        }
        /// <summary>
        /// A Tag starting with the separator is used as is; otherwise it is joined to InputPath.
        /// The RMDIR (type 15) reply must be STATUS OK.
        /// </summary>
        private void ProcessRemoveDirectory(EvalState request)
        {
            try
            {
                if (request.Checksummer != null) throw request.Checksummer;

                // send command
                switch (request.Flags)
                {
                    case 0:
                        string path = "";
                        if (request.Tag.StartsWith(KeyExchangeAlgorithms.PathSeparator, System.StringComparison.Ordinal)) path = request.Tag;
                        else path = SftpHelper.CombineRemotePath(request.IsFinal, request.InputPath, request.Tag);

                        ByteBuffer4 rmdirPacket = SftpHelper.CreateTypedPacket((byte)15);
                        rmdirPacket.AppendNamedString(path, this.GetSession().GetEncodingName());

                        int rmdirId = this.SendRequest(rmdirPacket);
                        request.PushMark(rmdirId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int responseId = request.PeekMark();
                        ByteBuffer4 response = request.PeekFrame();
                        this.CheckResponse(response, 101, 0, responseId, "Remove directory");

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {
                if (StringHelper.IsEmpty(request.Label) == false)
                {
                    int errorCode = request.Checksummer == null ? 0 : request.Checksummer.GetErrorCode();
                    string errorText = request.Checksummer == null ? "" : request.Checksummer.GetErrorMessage();
                    this.writer.WriteFullLabel(request.Label, errorCode, errorText, request.Tag, request.InputPath);
                }

                request.Flags = 99;
                this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Lists the current remote directory, reporting each matching entry to the writer;
        /// non-blocking returns the label.
        /// </summary>
        public string ListRemoteDirectory(bool nonBlocking)
        {
            EvalState request = this.CreateRequest(8);
            if (nonBlocking == true) return request.Label;

            this.WaitForRequest(request);
            return "";
        }
        /// <summary>
        /// Opens the directory (OPENDIR, type 11), sends READDIR (type 12) until the server answers
        /// with a STATUS, then closes the handle. Each READDIR goes out only after the previous
        /// reply is handled, so the listing is not pipelined.
        /// </summary>
        private void ProcessListDirectory(EvalState request)
        {
            try
            {
                if (request.Checksummer != null) throw request.Checksummer;

                // send command
                switch (request.Flags)
                {
                    case 0:
                        request.Flags = 3;
                        goto case 3;

                    // open directory
                    case 3:
                        ByteBuffer4 openPacket = SftpHelper.CreateTypedPacket((byte)11);
                        openPacket.AppendNamedString(request.InputPath, this.GetSession().GetEncodingName());

                        int openId = this.SendRequest(openPacket);
                        request.PushMark(openId);

                        request.Flags = 4;
                        goto case 4;

                    // waiting for ack
                    case 4:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int openResponseId = request.PeekMark();
                        ByteBuffer4 openResponse = request.PeekFrame();
                        this.CheckResponse(openResponse, 102, 0, openResponseId, "Open remote directory");
                        request.Checksum = openResponse.ReadLengthPrefixed();

                        request.ClearMarks();
                        request.ClearFrames();

                        // Start-of-listing event, sent once the directory has opened.
                        this.writer.WriteFullList(request.Label, 1, "", request.OutputPath, request.InputPath, new string[] { "" });

                        request.Flags = 1;
                        goto case 1;

                    // send list command
                    case 1:
                        ByteBuffer4 readPacket = SftpHelper.CreateTypedPacket((byte)12);
                        readPacket.AppendPrefixed(request.Checksum);

                        int readId = this.SendRequest(readPacket);
                        request.PushMark(readId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int readResponseId = request.PeekMark();
                        ByteBuffer4 readResponse = request.PeekFrame();
                        // Status 1 is accepted here because it ends a listing rather than
                        // signalling a failure.
                        this.CheckResponse(readResponse, 104, 1, readResponseId, "Read remote directory");

                        request.ClearMarks();
                        request.ClearFrames();

                        // filling data
                        if (this.GetPacketType(readResponse) == 104)
                        {
                            // fill all objects
                            int entryCount = readResponse.ReadInt32();
                            for (int i = 0; i < entryCount; i++)
                            {
                                string fileName = readResponse.ReadEncoded(this.GetSession().GetEncodingName());
                                string longName = fileName;

                                // Versions 3 and below send a long display name after the file
                                // name; later versions do not, and the file name then serves as
                                // both.
                                if (this.negotiatedVersion <= 3) longName = readResponse.ReadEncoded(this.GetSession().GetEncodingName());

                                SftpFileAttributes attributes = new SftpFileAttributes(readResponse, this.negotiatedVersion);
                                this.currentListingEntry = attributes;

                                DavFileInfo entry = new DavFileInfo(longName, fileName, attributes.isVersion2, attributes.isVersion3, attributes.size, SftpHelper.FormatTimestamp(attributes.createTime, request.Comment, "MM/dd/yyyy HH:mm:ss"));

                                // An empty remote file name lists everything. Otherwise it is a
                                // wildcard mask; when includePattern (copied into Password) is
                                // set, it is the separator between several masks. Example:
                                // "*.txt;*.log" with ";" tests both masks, and the case rule comes
                                // from ignoreCase.
                                bool matches = request.OutputPath == null || request.OutputPath.Length == 0;
                                if (matches == false)
                                {
                                    if (StringHelper.IsEmpty(request.Password) == false)
                                    {
                                        string[] masks = StringHelper.Tokenize(request.OutputPath, request.Password, true);
                                        for (int j = 0; j < masks.Length && matches == false; j++)
                                            matches = WildcardMatcher.MatchesWithCase(fileName, masks[j], request.KeepTemp);
                                    }
                                    else matches = WildcardMatcher.MatchesWithCase(fileName, request.OutputPath, request.KeepTemp);
                                }
                                if (matches == true) this.writer.WriteFullXml(request.Label, entry);
                                this.currentListingEntry = null;
                            }
                        }
                        else if (this.GetPacketType(readResponse) == 101)
                        {
                            // end of list
                            request.Flags = 7;
                            goto case 7;
                        }

                        // next command
                        request.Flags = 1;
                        goto case 1;

                    // closing file handle
                    case 7:
                        ByteBuffer4 closePacket = SftpHelper.CreateTypedPacket((byte)4);
                        closePacket.AppendPrefixed(request.Checksum);

                        int closeId = this.SendRequest(closePacket);
                        request.PushMark(closeId);

                        request.Flags = 8;
                        goto case 8;

                    // waiting for ack
                    case 8:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int closeResponseId = request.PeekMark();
                        ByteBuffer4 closeResponse = request.PeekFrame();
                        this.CheckResponse(closeResponse, 101, 0, closeResponseId, "Close file handle");

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            // The end-of-transfer event is sent even for unlabelled requests; the labelled
            // completion event follows only when a label is present.
            if (request.Flags == 11)
            {
                int errorCode = request.Checksummer == null ? 0 : request.Checksummer.GetErrorCode();
                string errorText = request.Checksummer == null ? "" : request.Checksummer.GetErrorMessage();
                this.writer.WriteFullPair(request.Label, 1, "", request.OutputPath, request.InputPath);

                if (StringHelper.IsEmpty(request.Label) == false)
                    this.writer.WriteFullTag(request.Label, errorCode, errorText, request.InputPath);

                request.Flags = 99;
                this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Reads a link target. The path is sent as given, not joined to the current directory;
        /// non-blocking returns an empty string and the target lands in Tag.
        /// </summary>
        public string ReadSymbolicLink(string path, bool nonBlocking)
        {
            EvalState request = this.CreateRequest(21);
            request.InputPath = path;

            if (nonBlocking == true) return "";

            this.WaitForRequest(request);
            return request.Tag;
        }
        /// <summary>
        /// Does not test Checksummer. READLINK (type 19) needs version 3 or later and fails
        /// otherwise with code 1103.
        /// </summary>
        private void ProcessReadLink(EvalState request)
        {
            try
            {
                // send command
                switch (request.Flags)
                {
                    case 0:
                        if (this.negotiatedVersion < 3) throw new PgpException(1103, "Not supported for SFTP version " + this.negotiatedVersion.ToString());

                        ByteBuffer4 linkPacket = SftpHelper.CreateTypedPacket((byte)19);
                        linkPacket.AppendNamedString(request.InputPath, this.hp());

                        int linkId = this.SendRequest(linkPacket);
                        request.PushMark(linkId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int responseId = request.PeekMark();
                        ByteBuffer4 response = request.PeekFrame();
                        this.CheckResponse(response, 104, 5, responseId, "Read link.");

                        // Status 5 gets past CheckResponse and is turned into error 1106 here,
                        // naming the link that could not be resolved.
                        if (response.ReadInt32At(5) == 5)
                        {
                            string message = "Cannot resolve symbol link \"" + request.InputPath + "\": link target does not exist.";
                            throw new PgpException(1106, message);
                        }

                        response.ReadInt32(); // always 1
                        request.Tag = response.ReadEncoded(this.hp());

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {
                request.Flags = 99;
                this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Opens a directory and keeps its handle in openDirectoryHandle; it waits for the reply
        /// and has no non-blocking form.
        /// </summary>
        public void OpenDirectoryForListing(string path)
        {
            EvalState request = this.CreateRequest(23);
            request.InputPath = path;

            this.WaitForRequest(request);
        }
        private void ProcessOpenDirectory(EvalState request)
        {
            try
            {
                // send command
                switch (request.Flags)
                {
                    case 0:
                        ByteBuffer4 openPacket = SftpHelper.CreateTypedPacket((byte)11);
                        openPacket.AppendNamedString(request.InputPath, this.hp());

                        int openId = this.SendRequest(openPacket);
                        request.PushMark(openId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int responseId = request.PeekMark();
                        ByteBuffer4 response = request.PeekFrame();
                        this.CheckResponse(response, 102, 0, responseId, "Open remote directory");
                        this.openDirectoryHandle = response.ReadLengthPrefixed();

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {
                request.Flags = 99;
                this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Opens a remote file and returns its raw handle for the caller to use and later pass to
        /// CloseFileHandle. forWrite selects open code 4, the resume-upload code, and reading
        /// selects 3, the download code.
        /// </summary>
        public byte[] OpenRemoteFileHandle(string directory, string fileName, bool forWrite)
        {
            EvalState request = this.CreateRequest(24);
            request.InputPath = directory;
            request.OutputPath = fileName;
            request.IsOpen = forWrite;

            this.WaitForRequest(request);
            return request.FooterBytes;
        }
        private void ProcessOpenHandle(EvalState request)
        {
            try
            {
                // send command
                switch (request.Flags)
                {
                    case 0:
                        ByteBuffer4 openPacket = SftpHelper.BuildOpenPacketBool(request.InputPath, request.OutputPath, request.IsOpen ? 4 : 3, 0, this.negotiatedVersion, request.WindowSize, request.HasHeader, request.IsFinal, "\\", this.GetSession().GetEncodingName());
                        int openId = this.SendRequest(openPacket);
                        request.PushMark(openId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int responseId = request.PeekMark();
                        ByteBuffer4 response = request.PeekFrame();
                        this.CheckResponse(response, 102, 0, responseId, "Open remote file");

                        request.FooterBytes = response.ReadLengthPrefixed();

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {
                request.Flags = 99;
                this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// The field is cleared only after the CLOSE is acknowledged; if the wait throws, the
        /// handle stays recorded.
        /// </summary>
        public void CloseOpenDirectory()
        { EvalState request = this.CreateRequest(25); request.FooterBytes = this.openDirectoryHandle; this.WaitForRequest(request); this.openDirectoryHandle = null; }
        public void CloseFileHandle(byte[] handle)
        { EvalState request = this.CreateRequest(25); request.FooterBytes = handle; this.WaitForRequest(request); }

        /// <summary>
        /// Sends CLOSE (type 4) for the handle in FooterBytes and waits for STATUS OK.
        /// </summary>
        private void ProcessCloseHandle(EvalState request)
        {
            try
            {
                // close handle
                switch (request.Flags)
                {
                    case 0:
                        ByteBuffer4 closePacket = SftpHelper.CreateTypedPacket((byte)4);
                        closePacket.AppendPrefixed(request.FooterBytes);
                        int closeId = this.SendRequest(closePacket);
                        request.PushMark(closeId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int responseId = request.PeekMark();
                        ByteBuffer4 response = request.PeekFrame();
                        this.CheckResponse(response, 101, 0, responseId, "Close Handle");
                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {
                request.Flags = 99; this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Creates a Position 16 request, which Pump routes to ProcessSpaceQuery, so this queries
        /// free and total space for the current remote directory; results land in availableSpace
        /// and totalSpace.
        /// </summary>
        public string CanonicalizeRemotePath(bool nonBlocking)
        {
            EvalState request = this.CreateRequest(16);
            request.InputPath = this.remoteDirectory;

            if (nonBlocking == true) return request.Label;

            this.WaitForRequest(request);
            return "";
        }

        private void ProcessSpaceQuery(EvalState request)
        {
            try
            {
                // send command
                switch (request.Flags)
                {
                    case 0:
                        ByteBuffer4 statvfsPacket = SftpHelper.CreateTypedPacket((byte)200);
                        statvfsPacket.AppendString("statvfs@openssh.com");
                        statvfsPacket.AppendNamedString(request.InputPath, this.hp());

                        int statvfsId = this.SendRequest(statvfsPacket);
                        request.PushMark(statvfsId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int statvfsResponseId = request.PeekMark();
                        ByteBuffer4 statvfsResponse = request.PeekFrame();
                        try
                        {
                            this.CheckResponse(statvfsResponse, 201, 0, statvfsResponseId, "Statvfs");

                            long blockSize = 0;
                            long totalBlocks = 0;
                            long freeBlocks = 0;

                            blockSize = statvfsResponse.ReadInt64(); // bsize
                            statvfsResponse.ReadInt64(); // frsize
                            totalBlocks = statvfsResponse.ReadInt64(); // blocks
                            freeBlocks = statvfsResponse.ReadInt64(); // bfree

                            statvfsResponse.ReadInt64(); // bavail
                            statvfsResponse.ReadInt64(); // files
                            statvfsResponse.ReadInt64(); // ffree
                            statvfsResponse.ReadInt64(); // favail
                            statvfsResponse.ReadInt64(); // fsid
                            statvfsResponse.ReadInt64(); // flag
                            statvfsResponse.ReadInt64(); // namemax

                            // Free and total sizes are block counts times block size. Example:
                            // bsize 4096, 1000000 blocks and 250000 free give a total of
                            // 4096000000 and 1024000000 free.
                            this.availableSpace = freeBlocks * blockSize;
                            this.totalSpace = totalBlocks * blockSize;

                            request.Flags = 11;
                            goto case 11;
                        }
                        catch (PgpException statvfsError)
                        {
                            this.totalSpace = this.availableSpace = 0;
                            this.writer.WriteTokenCode(statvfsError.GetHashCode(), statvfsError.GetErrorMessage());

                            request.Checksummer = statvfsError;
                        }

                        request.ClearMarks();
                        request.ClearFrames();

                        // A statvfs error moves on to the fallback query; success jumps straight
                        // to completion.
                        if (request.Checksummer != null) request.Flags = 3;
                        else { request.Flags = 11; goto case 11; }
                        goto case 3;

                    case 3:
                        ByteBuffer4 spacePacket = SftpHelper.CreateTypedPacket((byte)200);
                        spacePacket.AppendString("space-available");
                        spacePacket.AppendNamedString(request.InputPath, this.hp());

                        int spaceId = this.SendRequest(spacePacket);
                        request.PushMark(spaceId);

                        request.Flags = 4;
                        goto case 4;

                    // waiting for ack
                    case 4:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int spaceResponseId = request.PeekMark();
                        ByteBuffer4 spaceResponse = request.PeekFrame();
                        try
                        {
                            this.CheckResponse(spaceResponse, 201, 0, spaceResponseId, "Query avaliable space");

                            long deviceBytes = 0;
                            long unusedDeviceBytes = 0;
                            long userBytes = 0;
                            long unusedUserBytes = 0;

                            deviceBytes = spaceResponse.ReadInt64();
                            unusedDeviceBytes = spaceResponse.ReadInt64();
                            userBytes = spaceResponse.ReadInt64();
                            unusedUserBytes = spaceResponse.ReadInt64();
                            spaceResponse.ReadInt32();

                            // Device-level figures are preferred and user-level ones used when the
                            // device value is zero. Example: device totals 0 with user totals 8000
                            // and 3000 give total 8000 and free 3000.
                            this.availableSpace = (unusedDeviceBytes > 0 ? unusedDeviceBytes : unusedUserBytes);
                            this.totalSpace = (deviceBytes > 0 ? deviceBytes : userBytes);

                            // A successful fallback clears the statvfs error, so the request
                            // completes without one.
                            request.Checksummer = null;
                        }
                        catch (PgpException spaceError)
                        {
                            this.totalSpace = this.availableSpace = 0;

                            request.Checksummer = spaceError;
                        }

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        goto case 11;

                    case 11:
                        if (request.Checksummer != null) throw request.Checksummer;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {
                request.Flags = 99;
                this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Downloads the current remote file into localPath or the download stream; non-blocking
        /// returns the label.
        /// </summary>
        public string DownloadFile(bool nonBlocking)
        {
            EvalState request = this.CreateRequest(3);
            if (nonBlocking == true) return request.Label;

            this.WaitForRequest(request);
            return "";
        }
        /// <summary>
        /// resume chooses Position 4 and otherwise 5; ProcessUpload branches on that code at
        /// several steps.
        /// </summary>
        public string UploadFile(bool resume, bool nonBlocking)
        {
            EvalState request = this.CreateRequest(resume == true ? 4 : 5);
            if (nonBlocking == true) return request.Label;

            this.WaitForRequest(request);
            return "";
        }
        /// <summary>
        /// Prepares the local output, STATs the remote file for its size, opens it with code 3,
        /// pipelines READ requests, writes each DATA block locally, and closes the handle. On
        /// completion it may delete a partial file and restore timestamps.
        /// </summary>
        private void ProcessDownload(EvalState request)
        {
            try
            {
                if (request.Checksummer != null) throw request.Checksummer;

                // send command
                switch (request.Flags)
                {
                    case 0:
                        try
                        {
                            // Reading starts at the resume offset (EndOffset).
                            request.BytesRead = request.EndOffset;

                            // opening local file
                            if (request.InputStream != null) request.DeleteOnClose = this.writer.IsWriterOpen();
                            else if (request.Name.Length > 0)
                            {
                                FilePath localFile = new FilePath(request.Name);
                                // Refuses to replace an existing local file unless overwrite
                                // (HasHeader) is set, and refuses a resume offset when there is no
                                // local file to append to.
                                if (request.HasHeader == false && localFile.Exists() == true && request.EndOffset == 0)
                                {
                                    string existsMessage = "Cannot download file: LocalFile exists and Overwrite is set to false.";
                                    throw new PgpException(1108, existsMessage);
                                }

                                if (request.EndOffset > 0 && localFile.Exists() == false)
                                {
                                    string missingMessage = "Cannot download file: LocalFile does not exist and StartByte > 0";
                                    throw new PgpException(1107, missingMessage);
                                }

                                // The second argument is true unless overwriting from offset 0.
                                // Example: overwrite with offset 0 passes false; a resume at 1000
                                // passes true.
                                try
                                { request.InputStream = new FileOutputStream(request.Name, !request.HasHeader || request.EndOffset > 0); }
                                catch (System.IO.IOException ioError) { string createMessage = "Cannot create file: " + PgpException.GetMessage(ioError); throw new PgpException(306, createMessage); }
                            }
                        }
                        catch (PgpException openError)
                        {
                            // Releases whatever was opened before passing the error on, so a
                            // failed start leaves no stream open.
                            try { request.CloseStreams(); }
                            catch (PgpException) { }
                            throw openError;
                        }

                        string[] startTags = new string[] { "" };
                        this.writer.WriteFullList(request.Label, 1, request.Name, request.OutputPath, request.InputPath, startTags);

                        // The resume offset applies to this transfer only.
                        this.resumeOffset = 0;

                        request.Flags = 1;
                        goto case 1;

                    case 1:
                        string path = request.OutputPath;
                        if (!path.StartsWith(SftpHelper.NormalizeSeparator(request.IsFinal, "\\"), System.StringComparison.Ordinal)) path = SftpHelper.CombineRemotePath(request.IsFinal, request.InputPath, path);

                        // 17 = stat, 7 = lstat
                        ByteBuffer4 statPacket = SftpHelper.CreateTypedPacket((byte)(request.IsDirty ? 7 : 17));
                        statPacket.AppendNamedString(path, this.GetSession().GetEncodingName());
                        if (this.negotiatedVersion >= 4) statPacket.AppendInt32(65535);

                        int statId = this.SendRequest(statPacket);
                        request.PushMark(statId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int statResponseId = request.PeekMark();
                        ByteBuffer4 statResponse = request.PeekFrame();
                        this.CheckResponse(statResponse, 105, 0, statResponseId, "Get file properties");

                        request.BlockTable = new SftpFileAttributes(statResponse, this.negotiatedVersion);

                        // setting total length
                        if (request.BlockTable != null) request.Offset = request.BlockTable.size;

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 3;
                        goto case 3;

                    case 3:
                        ByteBuffer4 openPacket = SftpHelper.BuildOpenPacketBool(request.InputPath, request.OutputPath, 3, request.EndOffset, this.negotiatedVersion, request.WindowSize, request.HasHeader, request.IsFinal, "\\", this.GetSession().GetEncodingName());
                        int openId = this.SendRequest(openPacket);
                        request.PushMark(openId);

                        request.Flags = 4;
                        goto case 4;

                    // waiting for ack
                    case 4:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int openResponseId = request.PeekMark();
                        ByteBuffer4 openResponse = request.PeekFrame();
                        this.CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");

                        request.Checksum = openResponse.ReadLengthPrefixed();

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 5;
                        goto case 5;

                    // reading remote file
                    case 5:
                        // Keeps up to ThreadCount reads in flight while bytes remain, each of
                        // min(MinLevel, remaining) bytes. Example: a 100000-byte file with
                        // 32768-byte chunks and depth 8 sends reads at 0, 32768, 65536 and 98304,
                        // the last of 1696 bytes. With Offset 0, one read per pass is sent and the
                        // loop does not repeat.
                        if ((request.MarkCount() < request.ThreadCount && request.BytesRead < request.Offset) || request.Offset == 0)
                        {
                            int readSize = (int)(request.MinLevel < (request.Offset - request.BytesRead) ? request.MinLevel : request.Offset - request.BytesRead);

                            ByteBuffer4 readPacket = SftpHelper.BuildWritePacket(request.Checksum, request.BytesRead, readSize);
                            int readId = this.SendRequest(readPacket);

                            request.BytesRead += readSize;
                            request.PushMark(readId);

                            if (request.Offset != 0) goto case 5;
                        }

                        request.Flags = 6;
                        goto case 6;

                    // waiting for ack
                    case 6:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int dataResponseId = request.PeekMark();
                        ByteBuffer4 dataResponse = request.PeekFrame();
                        this.CheckResponse(dataResponse, 103, 1, dataResponseId, "Read remote file");

                        request.ClearMarks();
                        request.ClearFrames();

                        bool[] cancel = null;
                        if (dataResponse.GetByteAt(0) == 103)
                        {
                            bool limitReached = false;

                            int dataLength = dataResponse.ReadInt32();
                            byte[] data = dataResponse.ReadBytes(dataLength);

                            // Enforces the byte cap from maxTransferBytes. Example: cap 50000,
                            // 32768 already stored and a 32768-byte block: only 17232 bytes are
                            // kept and the transfer is flagged to stop.
                            if (request.StartOffset > 0 && (data.Length + request.BlockCount) > request.StartOffset)
                            {
                                data = StringHelper.CopyRange(data, 0, (int)(request.StartOffset - request.BlockCount));
                                limitReached = true;
                            }

                            request.BlockCount += data.Length;

                            // write to local stream
                            ByteStream2 output = request.InputStream;
                            if (output != null)
                            {
                                try
                                {
                                    // With transferMode 1 and different local and remote newline
                                    // sequences, the data goes through ReplaceStream with both
                                    // sequences; otherwise it is passed to the stream unchanged.
                                    if (request.WindowSize == 1 && SftpHelper.BytesDiffer(request.WorkBuffer, request.HeaderBytes)) SftpHelper.ReplaceStream(output, data, request.HeaderBytes, request.WorkBuffer);
                                    else output.kG(data);
                                }
                                catch (System.IO.IOException writeError) { throw new PgpException(writeError); }
                            }

                            // Percentage of the remote size received so far, or -1 when the size
                            // is unknown. Example: 50000 of 200000 bytes gives 25.
                            int percent = request.Offset != 0L ? (int)(((double)request.BlockCount / (double)request.Offset) * 100) : -1;
                            // The writer receives this array and can set its element to true to
                            // stop the download; a reached cap presets it.
                            cancel = new bool[] { limitReached };
                            this.writer.WriteFullSegment(request.Label, 1, request.Name, request.OutputPath, request.InputPath, request.BlockCount, percent, data, cancel);
                        }
                        else if (this.GetPacketType(dataResponse) == 101 && dataResponse.ReadInt32At(5) == 1)
                        {
                            // end of file
                            request.Flags = 7;
                            goto case 7;
                        }

                        // Decisions wait until every outstanding read has been answered.
                        if (request.MarkCount() != 0) break;

                        if (cancel[0] == true || request.BytesRead == request.Offset) { request.Flags = 7; goto case 7; }

                        // send more requests
                        request.Flags = 5;
                        goto case 5;

                    // closing file handle
                    case 7:
                        ByteBuffer4 closePacket = SftpHelper.CreateTypedPacket((byte)4);
                        closePacket.AppendPrefixed(request.Checksum);

                        int closeId = this.SendRequest(closePacket);
                        request.PushMark(closeId);

                        request.Flags = 8;
                        goto case 8;

                    // waiting for ack
                    case 8:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int closeResponseId = request.PeekMark();
                        ByteBuffer4 closeResponse = request.PeekFrame();
                        this.CheckResponse(closeResponse, 101, 0, closeResponseId, "Close file handle");

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            // Completion: streams are closed first, and a server-reported failure (code 1103)
            // deletes the local file at Name. Other errors, such as local write failures, leave
            // the partial file in place.
            if (request.Flags == 11)
            {
                request.CloseStreams();

                if (request.Checksummer != null && request.Checksummer.GetErrorCode() == 1103)
                {
                    FilePath partialFile = new FilePath(request.Name);

                    partialFile.Delete();
                }

                this.writer.WriteFullPair(request.Label, 1, request.Name, request.OutputPath, request.InputPath);

                // Timestamps are restored only when preserveTimestamps was set and the STAT step
                // produced attributes.
                if (request.HasFooter && request.BlockTable != null)
                    this.SetLocalFileTimes(request.Name, request.BlockTable.createTime, request.BlockTable.accessTime, request.BlockTable.modifyTime);

                if (StringHelper.IsEmpty(request.Label) == false)
                {
                    int errorCode = request.Checksummer == null ? 0 : request.Checksummer.GetErrorCode();
                    string errorText = request.Checksummer == null ? "" : request.Checksummer.GetErrorMessage();
                    this.writer.WriteFullRecord(request.Label, errorCode, errorText, request.Name, request.OutputPath, request.InputPath);
                }

                request.Flags = 99; this.RemoveRequest(request);
            }
        }
        /// <summary>
        /// Prepares a local source, optionally STATs the remote file, opens it with the request's
        /// Position as the open code, pipelines WRITE packets, closes the handle, and with
        /// preserveTimestamps set sends the local times. Case 0 ends the pass with a break, so
        /// sending begins on the next Pump pass.
        /// </summary>
        private void ProcessUpload(EvalState request)
        {
            try
            {
                if (request.Checksummer != null) throw request.Checksummer;

                // send command
                switch (request.Flags)
                {
                    case 0:
                        long[] fileSize = new long[1];
                        ByteStream2 fileStream = null;

                        // Opens the local file only when no upload stream was given; fileSize
                        // receives its length.
                        try { if (request.OutputStream == null) fileStream = TransferSession.OpenUpload(request.Name, fileSize, request.EndOffset); }
                        catch (PgpException openError) { if (fileStream != null) { try { fileStream.ou(); } catch (System.IO.IOException) { } } throw openError; }

                        // setting file last written position
                        request.BytesRead = request.EndOffset;

                        // Position 4 skips the STAT and goes straight to opening; Position 5
                        // checks the remote file first.
                        if (request.Position == 4) { request.Flags = 3; }
                        else if (request.Position == 5) { request.Flags = 1; }

                        try
                        {
                            if (request.OutputStream != null)
                            {
                                // skipping some bytes
                                try
                                {
                                    // A failed skip is only reported as warning 305 and the upload
                                    // continues.
                                    if (request.EndOffset > 0) request.OutputStream.SeekRelative(request.EndOffset);
                                }
                                catch (System.IO.IOException) { this.writer.WriteTokenCode(305, "Failed to skip '" + request.EndOffset.ToString() + "' bytes for upload stream."); }

                                request.DeleteOnClose = this.writer.IsWriterOpen();

                                // setting file size
                                try { request.Offset = request.OutputStream.op() + (request.Position == 4 ? request.EndOffset : 0); } catch (Exception) { }
                            }
                            else
                            {
                                request.OutputStream = fileStream;
                                request.DeleteOnClose = true;
                                // Offset is the number of bytes this upload is expected to send,
                                // counted the same way as BytesWritten. Example: a 10000-byte file
                                // with EndOffset 4000 gives 10000 under Position 4, where
                                // BytesWritten starts at 4000, and 6000 under Position 5.
                                request.Offset = fileSize[0] - (request.Position == 4 ? 0 : request.EndOffset);
                            }

                            if (request.Position == 4) request.BytesWritten = request.EndOffset;
                        }
                        catch (PgpException prepareError)
                        {
                            try { request.CloseStreams(); }
                            catch (PgpException) { }
                            throw prepareError;
                        }

                        string[] startTags = new string[] { "" };
                        this.writer.WriteFullList(request.Label, 0, request.Name, request.OutputPath, request.InputPath, startTags);
                        break;

                    case 1:
                        // send command
                        string path = request.OutputPath;
                        if (!path.StartsWith(SftpHelper.NormalizeSeparator(request.IsFinal, "\\"), System.StringComparison.Ordinal)) path = SftpHelper.CombineRemotePath(request.IsFinal, request.InputPath, request.OutputPath);

                        // sending attribute request
                        ByteBuffer4 statPacket = SftpHelper.CreateTypedPacket((byte)17);
                        statPacket.AppendNamedString(path, this.GetSession().GetEncodingName());
                        if (this.negotiatedVersion >= 4) statPacket.AppendInt32(65535);

                        int statId = this.SendRequest(statPacket);
                        request.PushMark(statId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int statResponseId = request.PeekMark();
                        ByteBuffer4 statResponse = request.PeekFrame();

                        try
                        {
                            this.CheckResponse(statResponse, 105, 0, statResponseId, "Get file properties");

                            request.BlockTable = new SftpFileAttributes(statResponse, this.negotiatedVersion);
                        }
                        catch (PgpException) { }  // may the file do not exist

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 3;
                        goto case 3;

                    case 3:
                        // opening remote file
                        ByteBuffer4 openPacket = SftpHelper.BuildOpenPacketBool(request.InputPath, request.OutputPath, request.Position, request.EndOffset, this.negotiatedVersion, request.WindowSize, request.HasHeader, request.IsFinal, "\\", this.GetSession().GetEncodingName());
                        int openId = this.SendRequest(openPacket);
                        request.PushMark(openId);

                        request.Flags = 4;
                        goto case 4;

                    // waiting for ack
                    case 4:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int openResponseId = request.PeekMark();
                        ByteBuffer4 openResponse = request.PeekFrame();
                        this.CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");

                        request.Checksum = openResponse.ReadLengthPrefixed();
                        // For Position 5, writing starts at the remote file's current size when
                        // the STAT succeeded. Example: an existing 2048-byte remote file gets its
                        // first WRITE at offset 2048.
                        if (request.Position == 5 && request.BlockTable != null) request.BytesRead = request.BlockTable.size;

                        this.resumeOffset = 0;
                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 5;
                        goto case 5;

                    // sending file data
                    case 5:
                        // Reads the next MinLevel bytes from the source into a fresh buffer and
                        // sends them while fewer than ThreadCount writes are outstanding.
                        if (request.MarkCount() < request.ThreadCount)
                        {
                            // With progress tracking (IsEncoded), a deadline DictionarySize
                            // seconds ahead is set; it is pushed forward after each acknowledged
                            // write.
                            if (request.IsEncoded && request.RecordHeader == null) request.RecordHeader = new SyndicationDate().AddSeconds(request.DictionarySize);

                            request.Buffer = new byte[request.MinLevel];
                            try
                            {
                                int bytesRead = request.OutputStream.Read(request.Buffer, 0, request.Buffer.Length);
                                if (bytesRead <= 0)
                                {
                                    // In that mode an empty read before the deadline goes straight
                                    // back to reading, so the upload waits for the source to grow
                                    // instead of finishing.
                                    if (request.IsEncoded == true && request.RecordHeader.CompareTo2(SyndicationDate.CreateNow()) > 0) goto case 5;

                                    // With the source exhausted and nothing outstanding, the
                                    // handle is closed; otherwise the remaining acknowledgements
                                    // are collected first.
                                    if (request.MarkCount() == 0) { request.Flags = 7; goto case 7; }

                                    request.Flags = 6;
                                    goto case 6;
                                }

                                ByteBuffer4 dataPacket = SftpHelper.BuildDataPacket(request.Checksum, request.BytesRead, request.Buffer, 0, bytesRead, request.WindowSize, request.WorkBuffer, request.HeaderBytes);
                                int dataId = this.SendRequest(dataPacket);
                                request.PushMark(dataId);

                                request.BytesRead += bytesRead;

                                request.BytesWritten += bytesRead;
                            }
                            catch (System.IO.IOException readError) { throw new PgpException(readError); }

                            goto case 5;
                        }

                        request.Flags = 6;
                        goto case 6;

                    // waiting for ack
                    case 6:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int writeResponseId = request.PeekMark();
                        ByteBuffer4 writeResponse = request.PeekFrame();
                        this.CheckResponse(writeResponse, 101, 0, writeResponseId, "Write remote file");

                        request.ClearMarks();
                        request.ClearFrames();

                        // Percentage of Offset written so far; -1 when the size is 0 or in
                        // progress-tracking mode, where the end is unknown.
                        int percent = (request.Offset != 0 && !request.IsEncoded ? (int)((request.BytesWritten / (double)request.Offset) * 100) : -1);
                        bool[] cancel = new bool[] { false };
                        this.writer.WriteFullSegment(request.Label, 0, request.Name, request.OutputPath, request.InputPath, request.BytesWritten, percent, request.Buffer, cancel);

                        if (request.IsEncoded) request.RecordHeader = new SyndicationDate().AddSeconds(request.DictionarySize);

                        if (request.MarkCount() != 0) break;

                        // Ends on a writer cancel, or, outside progress-tracking mode, once
                        // BytesWritten reaches Offset.
                        if (cancel[0] == true || (request.BytesWritten == request.Offset && request.IsEncoded == false)) { request.Flags = 7; goto case 7; }

                        // send more requests
                        request.Flags = 5;
                        goto case 5;

                    // closing file handle
                    case 7:
                        ByteBuffer4 closePacket = SftpHelper.CreateTypedPacket((byte)4);
                        closePacket.AppendPrefixed(request.Checksum);

                        int closeId = this.SendRequest(closePacket);
                        request.PushMark(closeId);

                        request.Flags = 8;
                        goto case 8;

                    // waiting for ack
                    case 8:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int closeResponseId = request.PeekMark();
                        ByteBuffer4 closeResponse = request.PeekFrame();
                        this.CheckResponse(closeResponse, 101, 0, closeResponseId, "Close file handle");

                        request.ClearMarks();
                        request.ClearFrames();

                        if (this.GetPacketType(closeResponse) != 101) break;

                        // With preserveTimestamps set, the local file times are sent after the
                        // handle is closed.
                        if (request.HasFooter) request.Flags = 9;
                        else { request.Flags = 11; break; }
                        goto case 9;

                    // change file attributes
                    case 9:
                        ByteBuffer4 timesPacket = this.BuildSetTimesPacket(request);

                        int timesId = this.SendRequest(timesPacket);
                        request.PushMark(timesId);

                        request.Flags = 10;
                        goto case 10;

                    // waiting for ack
                    case 10:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int timesResponseId = request.PeekMark();
                        ByteBuffer4 timesResponse = request.PeekFrame();
                        this.CheckResponse(timesResponse, 101, 0, timesResponseId, "Set file properties");

                        request.ClearMarks();
                        request.ClearFrames();

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            // Completion sends the end-of-transfer event and then, for labelled requests, a
            // completion event that differs between Position 5 and Position 4.
            if (request.Flags == 11)
            {
                request.CloseStreams();

                this.writer.WriteFullPair(request.Label, 1, request.Name, request.OutputPath, request.InputPath);

                if (StringHelper.IsEmpty(request.Label) == false)
                {
                    int errorCode = request.Checksummer == null ? 0 : request.Checksummer.GetErrorCode();
                    string errorText = request.Checksummer == null ? "" : request.Checksummer.GetErrorMessage();

                    if (request.Position == 5) this.writer.WriteFullNote(request.Label, errorCode, errorText, request.Name, request.OutputPath, request.InputPath);

                    if (request.Position == 4)
                        this.writer.WriteFullDetail(request.Label, errorCode, errorText, request.Name, request.OutputPath, request.InputPath);
                }

                request.Flags = 99;
                this.RemoveRequest(request);
            }
        }

        // auxiliar functions ----------------------------------
        protected internal byte GetPacketType(ByteBuffer4 packet)
        { return packet.GetByteAt(0); }

        /// <summary>
        /// Sends STATUS (101) with the code, a message for it from SftpHelper in UTF-8 and the
        /// language tag. The request ID goes at offset 5, after the 4-byte length and the type byte
        /// of the outgoing layout.
        /// </summary>
        private void SendStatus(int requestId, int status)
        {
            string message = SftpHelper.GetErrorMessage(status);

            ByteBuffer4 packet = SftpHelper.CreateTypedPacket((byte)101);
            packet.WriteInt32At(5, requestId);
            packet.AppendInt32(status);
            packet.AppendNamedString(message, "UTF-8");
            packet.AppendString(this.statusLanguageTag);
            this.SendRequest(packet);
        }
        /// <summary>
        /// Answers INIT with the smaller of the client's version and requestedVersion, treating
        /// zero or negative client versions as 1. Example: a client asking for 6 against a
        /// requested 3 agrees on 3.
        /// </summary>
        private void HandleInit(ByteBuffer4 packet)
        {
            int clientVersion = packet.ReadInt32();
            if (clientVersion <= 0) clientVersion = 1;

            this.serverModeVersion = Math.Min(clientVersion, this.requestedVersion);
            this.GetSession().LogInfo("Negotiated SFTP protocol draft version: " + this.serverModeVersion.ToString());

            packet = SftpHelper.CreateTypedPacket((byte)2);
            packet.AppendInt32(this.serverModeVersion);

            // Versions above 3 announce this side's newline sequence as a "newline" extension in
            // the VERSION reply.
            if (this.serverModeVersion > 3) { packet.AppendString("newline"); packet.AppendString(StringHelper.ToText(this.remoteNewline)); }

            this.SendRequest(packet);
        }
        private void HandleRealPath(ByteBuffer4 packet)
        {
            // accepted by default
        }
        /// <summary>
        /// Asks the backend for a directory handle; status 0 returns a HANDLE reply, and any other
        /// code becomes a STATUS reply. Without a backend, the status stays 0 and an empty handle
        /// is returned.
        /// </summary>
        private void HandleOpenDirectory(ByteBuffer4 packet)
        {
            int requestId = packet.ReadInt32();
            string path = packet.ReadEncoded("UTF-8");
            string[] handle = new string[] { "" };
            int[] status = new int[1];

            if (this.indexWriter != null) this.indexWriter.WriteIndexNames(path, handle, status);

            if (status[0] == 0)
            {
                ByteBuffer4 reply = SftpHelper.CreateTypedPacket((byte)102);
                reply.WriteInt32At(5, requestId);
                reply.AppendString(handle[0]);
                this.SendRequest(reply);
                return;
            }

            this.SendStatus(requestId, status[0]);
        }
        private void HandleReadDirectory(ByteBuffer4 packet)
        {
            // accepted by default
        }
        /// <summary>
        /// The handle is read as a plain string and the backend's status is returned, 0 when there
        /// is no backend.
        /// </summary>
        private void HandleClose(ByteBuffer4 packet)
        {
            int requestId = packet.ReadInt32();
            string handle = packet.ReadString();
            int[] status = new int[1];

            if (this.indexWriter != null) this.indexWriter.WriteIndexSize(handle, status);

            this.SendStatus(requestId, status[0]);
        }
        /// <summary>
        /// Serves STAT, LSTAT and FSTAT. The attribute-flags field exists only above version 3,
        /// with 65535 as the default, and the boolean passed to the backend is true only for type
        /// 8.
        /// </summary>
        private void HandleStat(ByteBuffer4 packet)
        {
            int requestId = packet.ReadInt32();
            string path = packet.ReadEncoded("UTF-8");
            int flags = 65535;
            if (this.serverModeVersion > 3) flags = packet.ReadInt32();
            bool linkStat = this.GetPacketType(packet) == 8;

            int[] status = new int[1];
            SftpFileAttributes attributes = new SftpFileAttributes();

            if (this.indexWriter != null) this.indexWriter.WriteIndexEntry(path, linkStat, flags, attributes, status);

            if (status[0] == 0)
            {
                ByteBuffer4 reply = SftpHelper.CreateTypedPacket((byte)105);
                reply.WriteInt32At(5, requestId);
                attributes.WriteAttributes(reply, this.serverModeVersion);
                this.SendRequest(reply);
                return;
            }

            this.SendStatus(requestId, status[0]);
        }
        private void HandleRemove(ByteBuffer4 packet)
        {
            int requestId = packet.ReadInt32();
            string path = packet.ReadEncoded("UTF-8");
            int[] status = new int[1];

            if (this.indexWriter != null) this.indexWriter.WriteIndexOffset(path, status);

            this.SendStatus(requestId, status[0]);
        }
        /// <summary>
        /// The rename flags field exists only above version 3 and otherwise stays 0.
        /// </summary>
        private void HandleRename(ByteBuffer4 packet)
        {
            int requestId = packet.ReadInt32();
            string oldPath = packet.ReadEncoded("UTF-8");
            string newPath = packet.ReadEncoded("UTF-8");
            int flags = 0;
            if (this.serverModeVersion > 3)
                flags = packet.ReadInt32();

            int[] status = new int[1];
            if (this.indexWriter != null) this.indexWriter.WriteIndexPair(oldPath, newPath, flags, status);

            this.SendStatus(requestId, status[0]);
        }
        private void HandleRemoveDirectory(ByteBuffer4 packet)
        {
            int requestId = packet.ReadInt32();
            string path = packet.ReadEncoded("UTF-8");
            int[] status = new int[1];

            if (this.indexWriter != null) this.indexWriter.WriteIndexCount(path, status);

            this.SendStatus(requestId, status[0]);
        }
        /// <summary>
        /// Parses the attributes that follow the path, using the agreed version, before calling the
        /// backend.
        /// </summary>
        private void HandleMakeDirectory(ByteBuffer4 packet)
        {
            int requestId = packet.ReadInt32();
            string path = packet.ReadEncoded("UTF-8");

            SftpFileAttributes attributes = new SftpFileAttributes(packet, this.serverModeVersion);

            int[] status = new int[1];

            if (this.indexWriter != null) this.indexWriter.WriteIndexRange(path, attributes, status);

            this.SendStatus(requestId, status[0]);
        }
        /// <summary>
        /// Type 10 passes true so the backend treats the string as a handle rather than a path.
        /// </summary>
        private void HandleSetStat(ByteBuffer4 packet)
        {
            int requestId = packet.ReadInt32();
            string path = packet.ReadEncoded("UTF-8");
            bool byHandle = this.GetPacketType(packet) == 10;
            SftpFileAttributes attributes = new SftpFileAttributes(packet, this.serverModeVersion);
            int[] status = new int[1];

            if (this.indexWriter != null) this.indexWriter.WriteIndexKey(path, byHandle, attributes, status);

            this.SendStatus(requestId, status[0]);
        }
        /// <summary>
        /// From version 5 on, an access mask precedes the open flags; earlier versions leave it 0.
        /// </summary>
        private void HandleOpen(ByteBuffer4 packet)
        {
            int requestId = packet.ReadInt32();
            string path = packet.ReadEncoded("UTF-8");
            int access = 0;
            if (this.serverModeVersion >= 5) access = packet.ReadInt32();
            int flags = packet.ReadInt32();
            SftpFileAttributes attributes = new SftpFileAttributes(packet, this.serverModeVersion);

            int[] status = new int[1];
            string[] handle = new string[] { "" };
            if (this.indexWriter != null) this.indexWriter.WriteIndexMap(path, access, flags, attributes, handle, status);

            if (status[0] == 0)
            {
                ByteBuffer4 reply = SftpHelper.CreateTypedPacket((byte)102);
                reply.WriteInt32At(5, requestId);
                reply.AppendString(handle[0]);
                this.SendRequest(reply);
                return;
            }

            this.SendStatus(requestId, status[0]);
        }
        /// <summary>
        /// Caps the read at 131072 bytes and rejects a negative length with status 4. Example: a
        /// request for 1000000 bytes is served as at most 131072. The DATA reply carries only the
        /// bytes the backend reported reading.
        /// </summary>
        private void HandleRead(ByteBuffer4 packet)
        {
            int requestId = packet.ReadInt32();
            string handle = packet.ReadString();
            long offset = packet.ReadInt64();
            int length = Math.Min(packet.ReadInt32(), 131072);

            int[] status = new int[1];
            if (length < 0)
            {
                this.SendStatus(requestId, 4);
                return;
            }
            byte[] data = new byte[length];

            int bytesRead = 0;
            if (this.indexWriter != null) bytesRead = this.indexWriter.ReadIndexBlock(handle, offset, length, data, status);

            if (status[0] == 0)
            {
                ByteBuffer4 reply = SftpHelper.CreateTypedPacket((byte)103);
                reply.WriteInt32At(5, requestId);
                reply.AppendLengthPrefixed(data, 0, bytesRead);
                this.SendRequest(reply);
                return;
            }

            this.SendStatus(requestId, status[0]);
        }
        private void HandleWrite(ByteBuffer4 packet)
        {
            int requestId = packet.ReadInt32();
            string handle = packet.ReadString();
            long offset = packet.ReadInt64();
            byte[] data = packet.ReadLengthPrefixed();
            int[] status = new int[1];

            if (this.indexWriter != null) this.indexWriter.WriteIndexBlock(handle, data, offset, status);

            this.SendStatus(requestId, status[0]);
        }
        private void HandleExtended(ByteBuffer4 packet)
        {
            // no explicit extensions supported
        }
        /// <summary>
        /// Advances a block write by at most one network step per Pump pass, using a cached handle
        /// or opening the file. Errors from CheckResponse leave through Pump to the blocking
        /// caller. The returned flag tells Pump whether a reply was waiting.
        /// </summary>
        private bool ProcessWriteBlock(EvalState request)
        {
            bool progressed = true;

            switch (request.Flags)
            {
                case 0:
                    if (request.Checksum == null)
                    {
                        request.Flags = 1;
                        goto case 1;
                    }

                    request.Flags = 3;
                    goto case 3;

                case 1:
                    // Passes the request's Position (18) as the open code and the current remote
                    // offset, with a fixed 2 where the other open builder takes the overwrite
                    // flag.
                    ByteBuffer4 openPacket = SftpHelper.BuildOpenPacket(request.InputPath, request.OutputPath, request.Position, request.BytesRead, this.negotiatedVersion, this.transferMode, 2, this.windowsPaths, "\\", this.GetSession().GetEncodingName());
                    int openId = this.SendRequest(openPacket);
                    request.PushMark(openId);

                    request.Flags = 2;
                    break;

                case 2:
                    if (request.FrameCount() == 0) { progressed = false; break; }

                    int openResponseId = request.PeekMark();

                    bool opened = true;
                    ByteBuffer4 openResponse = request.PeekFrame();

                    try
                    {
                        this.CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");
                    }
                    catch (PgpException er)
                    {
                        opened = false;

                        // A failed open drops any cached handle for the path and tries again on
                        // the next pass; the sixth failure in a row throws, and a success resets
                        // the counter.
                        request.Version++;
                        this.InvalidateCachedPath(request.InputPath, request.OutputPath);

                        if (request.Version > 5) throw er;
                    }

                    if (opened == true)
                    {
                        request.Version = 0;
                        request.Checksum = openResponse.ReadLengthPrefixed();
                    }

                    request.ClearMarks();
                    request.ClearFrames();

                    if (opened == true) request.Flags = 3;
                    else request.Flags = 1;

                    if (opened == false) break;

                    // The new handle is cached under the directory-plus-name key for later block
                    // writes. It is not closed when this request finishes; CloseExpiredHandles or
                    // RemoveCachedResponse closes it.
                    this.CacheHandle((request.InputPath + request.OutputPath), false, request.Checksum);
                    break;

                case 3:
                    // Up to five writes are kept outstanding, each of min(readChunkSize, bytes
                    // left in the block). Example: a 100000-byte block with 32768-byte chunks goes
                    // out as 32768, 32768, 32768 and 1696 bytes.
                    while (request.MarkCount() < 5 && request.BytesWritten < request.BlockSize)
                    {
                        try
                        {
                            int chunkSize = ((request.BlockSize - (int)request.BytesWritten) > this.readChunkSize ? this.readChunkSize : (request.BlockSize - (int)request.BytesWritten));
                            ByteBuffer4 dataPacket = SftpHelper.BuildDataPacket(request.Checksum, request.BytesRead, request.Buffer, (int)request.BytesWritten, chunkSize, this.transferMode, this.localNewline, this.remoteNewline);
                            int dataId = this.SendRequest(dataPacket);

                            request.BytesRead += chunkSize;
                            request.BytesWritten += chunkSize;

                            request.PushMark(dataId);
                        }
                        catch (System.IO.IOException) { }
                    }

                    request.Flags = 4;
                    break;

                case 4:
                    if (request.FrameCount() == 0) { progressed = false; }
                    else
                    {
                        int ackId = request.PeekMark();

                        // A reply whose request ID is greater than the ID at the head of the marks
                        // is left for a later pass, and the pass counts as a stall.
                        if (ackId < request.PeekFrame().ReadInt32At(1)) { progressed = false; }
                        else
                        {
                            ByteBuffer4 ackResponse = request.PeekFrame();
                            this.CheckResponse(ackResponse, 101, 0, ackId, "Write remote file");

                            request.ClearMarks();
                            request.ClearFrames();

                            if (request.MarkCount() == 0)
                            {
                                // With every write acknowledged, the request is done once the
                                // whole block has gone out; otherwise more chunks are sent.
                                if (request.BytesWritten == request.BlockSize) { request.Flags = 99; this.RemoveRequest(request); }
                                else { request.Flags = 3; }
                            }
                        }
                    }
                    break;
            }

            return progressed;
        }
        /// <summary>
        /// Same open, retry and cache pattern as ProcessWriteBlock, but issuing READs and copying
        /// each DATA reply into the caller's buffer at BlockCount. This relies on the replies
        /// arriving in request order.
        /// </summary>
        private bool ProcessReadBlock(EvalState request)
        {
            bool progressed = true;

            switch (request.Flags)
            {
                case 0:
                    if (request.Checksum == null)
                    {
                        request.Flags = 1;
                        goto case 1;
                    }

                    request.Flags = 3;
                    goto case 3;

                case 1:
                    ByteBuffer4 openPacket = SftpHelper.BuildOpenPacketBool(request.InputPath, request.OutputPath, request.Position, request.BytesRead, this.negotiatedVersion, this.transferMode, this.overwrite, this.windowsPaths, "\\", this.GetSession().GetEncodingName());
                    int openId = this.SendRequest(openPacket);
                    request.PushMark(openId);

                    request.Flags = 2;
                    break;

                case 2:
                    if (request.FrameCount() == 0) { progressed = false; break; }

                    int openResponseId = request.PeekMark();

                    bool opened = true;
                    ByteBuffer4 openResponse = request.PeekFrame();

                    try
                    {
                        this.CheckResponse(openResponse, 102, 0, openResponseId, "Open remote file");
                    }
                    catch (PgpException er)
                    {
                        opened = false;

                        this.InvalidateCachedPath(request.InputPath, request.OutputPath);

                        request.Version++;
                        if (request.Version > 5) throw er;
                    }

                    if (opened == true)
                    {
                        request.Version = 0;
                        request.Checksum = openResponse.ReadLengthPrefixed();
                    }

                    request.ClearMarks();
                    request.ClearFrames();

                    if (opened == true) request.Flags = 3;
                    else request.Flags = 1;

                    if (opened == false) break;

                    this.CacheHandle((request.InputPath + request.OutputPath), true, request.Checksum);
                    break;

                case 3:
                    // BytesRead - TotalSize is how much of the block has been requested. Example:
                    // offset 1000000 and length 50000 with 32768-byte chunks request 32768 bytes
                    // at 1000000 and 17232 at 1032768.
                    while (request.MarkCount() < 5 && (request.BytesRead - request.TotalSize) < request.BlockSize)
                    {
                        int chunkSize = (int)(this.readChunkSize < (request.BlockSize + request.TotalSize - request.BytesRead) ? this.readChunkSize : (request.BlockSize + request.TotalSize - request.BytesRead));
                        ByteBuffer4 readPacket = SftpHelper.BuildWritePacket(request.Checksum, request.BytesRead, chunkSize);
                        int readId = this.SendRequest(readPacket);

                        request.BytesRead += chunkSize;
                        request.PushMark(readId);
                    }

                    request.Flags = 4;
                    break;

                case 4:
                    if (request.FrameCount() == 0) { progressed = false; }
                    else
                    {
                        int ackId = request.PeekMark();

                        if (ackId < request.PeekFrame().ReadInt32At(1)) { progressed = false; }
                        else
                        {
                            ByteBuffer4 dataResponse = request.PeekFrame();
                            // Status 1 is accepted, so end of file arrives as a STATUS with no
                            // data rather than an error.
                            this.CheckResponse(dataResponse, 103, 1, ackId, "Read remote file");

                            if (dataResponse.GetByteAt(0) == 103)
                            {
                                int dataLength = dataResponse.ReadInt32();
                                dataResponse.ReadInto(request.Buffer, request.BlockCount, dataLength);
                                request.BlockCount += dataLength;
                            }

                            request.ClearFrames();
                            request.ClearMarks();

                            if (request.MarkCount() == 0)
                            {
                                // Ends when the block is full, or when every requested byte has
                                // been answered even if fewer arrived, as at end of file;
                                // BlockCount then holds the shorter length.
                                if (request.BlockCount == request.BlockSize || (request.BytesRead - request.TotalSize == request.BlockSize))
                                {
                                    request.Flags = 99; this.RemoveRequest(request);
                                }
                                else request.Flags = 3;
                            }
                        }
                    }
                    break;
            }

            return progressed;
        }

        /// <summary>
        /// Appends "/" unless the text is empty or already ends with it. Example: "docs" becomes
        /// "docs/".
        /// </summary>
        private string EnsureTrailingSlash(string path)
        {
            if (StringHelper.IsEmpty(path) == false && path.EndsWith("/", System.StringComparison.Ordinal) == false) return (path + "/");
            else return path;
        }
        /// <summary>
        /// Blocking REALPATH: the request's InputPath is replaced by the server's answer, which is
        /// returned.
        /// </summary>
        private string ResolvePath(string path)
        {
            EvalState request = this.CreateRequest(22);
            request.InputPath = path;
            this.WaitForRequest(request);

            return request.InputPath;
        }
        /// <summary>
        /// Sends REALPATH (type 16), adding a control byte only when MaxLevel is 2 or 3. Status 2
        /// gets past CheckResponse and becomes error 1106. The answer always leaves here ending
        /// with the path separator.
        /// </summary>
        private void ProcessRealPath(EvalState request)
        {
            try
            {
                switch (request.Flags)
                {
                    case 0:
                        ByteBuffer4 pathPacket = SftpHelper.CreateTypedPacket((byte)16);
                        pathPacket.AppendNamedString(request.InputPath, this.GetSession().GetEncodingName());
                        if (request.MaxLevel == 2 || request.MaxLevel == 3) pathPacket.AppendByte((byte)request.MaxLevel);

                        int pathId = this.SendRequest(pathPacket);
                        request.PushMark(pathId);

                        request.Flags = 2;
                        goto case 2;

                    // waiting for ack
                    case 2:
                        if (request.FrameCount() == 0) { ((ExpectSession)this.GetSession()).GetSyncLock(); break; }

                        int responseId = request.PeekMark();
                        ByteBuffer4 response = request.PeekFrame();
                        this.CheckResponse(response, 104, 2, responseId, "Canonicalize path");
                        request.ClearMarks();
                        request.ClearFrames();

                        if (response.ReadInt32At(5) == 2)
                        {
                            string message = "Cannot resolve path \"" + request.InputPath + "\": path does not exist.";
                            throw new PgpException(1106, message);
                        }

                        response.ReadInt32(); // always 1
                        request.InputPath = response.ReadEncoded(this.GetSession().GetEncodingName());

                        if (!request.InputPath.EndsWith(KeyExchangeAlgorithms.PathSeparator, System.StringComparison.Ordinal)) request.InputPath = request.InputPath + KeyExchangeAlgorithms.PathSeparator;

                        request.Flags = 11;
                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is PgpException) request.Checksummer = (PgpException)ex; else request.Checksummer = new PgpException(ex);
                this.writer.WriteFullEntry(request.Label, request.Checksummer.GetErrorCode(), request.Checksummer.GetErrorMessage(), request.Name, request.OutputPath);
                request.Flags = 11;
            }

            if (request.Flags == 11)
            {
                request.Flags = 99;
                this.RemoveRequest(request);
            }
        }

        /// <summary>
        /// Completes a background CLOSE once its reply arrives; a failing status throws out of Pump
        /// to whoever is pumping.
        /// </summary>
        private void ProcessCloseAck(EvalState request)
        {
            if (request.Flags == 2 && request.FrameCount() != 0)
            {
                ByteBuffer4 response = request.PeekFrame();
                this.CheckResponse(response, 101, 0, request.PeekMark(), "Close file handle");
                request.ClearMarks();
                request.ClearFrames();
                this.RemoveRequest(request);
            }
        }
        /// <summary>
        /// Builds the packet that sends local file times after an upload: FSETSTAT by handle from
        /// version 4 on, otherwise SETSTAT by the channel's remote directory joined with the
        /// request's file name. A failure is only reported as warning 1100, and the packet as far
        /// as it was built is returned.
        /// </summary>
        private ByteBuffer4 BuildSetTimesPacket(EvalState request)
        {
            ByteBuffer4 packet = null;

            try
            {
                if (this.negotiatedVersion >= 4)
                {
                    packet = SftpHelper.CreateTypedPacket((byte)10);
                    packet.AppendPrefixed(request.Checksum);
                }
                else
                {
                    string path = SftpHelper.CombineRemotePath(this.windowsPaths, this.remoteDirectory, request.OutputPath);
                    packet = SftpHelper.CreateTypedPacket((byte)9);
                    packet.AppendNamedString(path, this.GetSession().GetEncodingName());
                }

                SftpFileAttributes attributes = new SftpFileAttributes();
                attributes.SetFlags(56);

                FilePath localFile = new FilePath(request.Name);

                attributes.SetCreateTime(localFile.LastModified());
                attributes.SetSize(localFile.GetLastAccessTime());
                attributes.SetModifyTime(localFile.GetCreationTime());

                attributes.WriteAttributes(packet, this.negotiatedVersion);
            }
            catch (Exception ex)
            { this.writer.WriteTokenCode(1100, "Failed to set remote file times. (" + PgpException.GetMessage(ex) + ")"); }

            return packet;
        }
        /// <summary>
        /// Each time is applied only when positive, and a failure for one is reported as warning
        /// 1100 without stopping the others.
        /// </summary>
        private void SetLocalFileTimes(string path, long modifiedTime, long accessedTime, long creationTime)
        {
            // setting its attributes
            FilePath localFile = new FilePath(path);
            if (modifiedTime > 0) { try { localFile.SetLastModified(modifiedTime); }  catch (Exception) { this.writer.WriteTokenCode(1100, "Failed to set last modified time. (file: " + path + ")"); } }
            if (accessedTime > 0) { try { localFile.SetLastAccessTime(accessedTime); }  catch (Exception) { this.writer.WriteTokenCode(1100, "Failed to set last accessed time. (file: " + path + ")"); } }
            if (creationTime > 0) { try { localFile.SetCreationTime(creationTime); }  catch (Exception) { this.writer.WriteTokenCode(1100, "Failed to set creation time. (file: " + path + ")"); } }
        }

        /// <summary>
        /// Finishes and sends one packet, returning the request ID it stamped, or 0 for INIT and
        /// for server-side packets. The outgoing buffer has a 4-byte length at offset 0, the type
        /// at 4 and the ID at 5. Example: a 19-byte buffer gets 15 as its length.
        /// </summary>
        private int SendRequest(ByteBuffer4 packet)
        {
            // Sending waits until key exchange has finished, repeatedly calling the session's
            // GetSyncLock.
            lock (this.syncLock) { while (this.GetSession().IsKeyExchangeDone() == false) { if (this.GetSession() != null) { ((ExpectSession)this.GetSession()).GetSyncLock(); } } }

            int requestId = 0;

            // send request
            try
            {
                packet.WriteInt32At(0, (packet.GetLength() - 4));
                // INIT carries the protocol version where other packets carry the ID, so it is not
                // stamped; the server side echoes client IDs written earlier.
                if (this.isClient == true && packet.GetByteAt(4) != 1) { this.lastRequestId++; requestId = this.lastRequestId; packet.WriteInt32At(5, requestId); }

                this.SendExtended(packet.GetData(), 0, packet.GetLength());

                return requestId;
            }
            finally
            {
                // Logging runs in the finally block, so a packet is logged even when sending it
                // throws. A client session that is not a ScpSftpSession is handled as SftpClient.
                if (this.isClient == true) { if (this.GetSession() as ScpSftpSession != null) ((ScpSftpSession)this.GetSession()).LogDiagnostics(packet, true); else ((SftpClient)this.GetSession()).LogPacket(packet, true); }
                else if (this.indexWriter != null) this.indexWriter.WriteIndexFlag(packet, true);
                // Signals the lock after each send through DictionaryHelper.Commit.
                lock (this.syncLock) { DictionaryHelper.Commit(this.syncLock); }
            }
        }
        /// <summary>
        /// Validates a reply against the expected request ID, type and tolerated status, leaving
        /// the read position after the status code (for STATUS) or after the ID, where callers
        /// continue reading. A STATUS with code 0 or acceptedStatus returns normally, so callers
        /// still test the type. VERSION (2) has no request ID to compare.
        /// </summary>
        private void CheckResponse(ByteBuffer4 packet, int expectedType, int acceptedStatus, int requestId, string operation)
        {
            packet.ResetPosition();
            int operationQ = packet.ReadByte();

            try
            {
                // acquiring status
                if (operationQ != 2)
                {
                    int operationS = packet.ReadInt32();
                    if (operationS != requestId) { string idMessage = operation + " failed: received invalid response from server (expected response id " + requestId.ToString() + "; received " + operationS.ToString() + ")."; throw new PgpException(1105, idMessage); }
                }

                if (acceptedStatus != -1)
                {
                    if (operationQ == 101)
                    {
                        int operationD = packet.ReadInt32();
                        // Other codes fail with 1103, using the server's text above version 2 and
                        // SftpHelper's table below it. Example: status 3 on a delete with text
                        // "Permission denied" gives "File delete failed [3]: Permission denied."
                        if (operationD != 0 && operationD != acceptedStatus)
                        {
                            string serverMessage = null;
                            if (this.negotiatedVersion > 2) serverMessage = packet.ReadEncoded(this.GetSession().GetEncodingName());
                            else serverMessage = SftpHelper.GetErrorMessage(operationD);
                            string statusMessage = operation + " failed [" + operationD.ToString() + "]";

                            if (serverMessage != null && serverMessage.Length > 0) statusMessage = statusMessage + ": " + serverMessage;
                            if (!statusMessage.EndsWith(".", System.StringComparison.Ordinal)) statusMessage = statusMessage + ".";

                            throw new PgpException(1103, statusMessage);
                        }
                    }
                    else if (operationQ != expectedType)
                    {
                        string typeMessage = operation + " failed: received invalid response from server (expected response type " + expectedType.ToString() + "; received " + operationQ.ToString() + ").";
                        throw new PgpException(1105, typeMessage);
                    }
                }

                // Before returning, waits while the base channel's remote window is not positive,
                // calling the session's GetSyncLock.
                while (base.GetRemoteWindow() <= 0L) { if (this.GetSession() != null) ((ExpectSession)this.GetSession()).GetSyncLock(); }
            }
            finally { if (this.isClient == true) { if (this.GetSession() as ScpSftpSession != null) ((ScpSftpSession)this.GetSession()).LogDiagnostics(packet, false); else ((SftpClient)this.GetSession()).LogPacket(packet, false); } else if (this.indexWriter != null) this.indexWriter.WriteIndexFlag(packet, false); }
        }

        /// <summary>
        /// Client start-up: takes the session as writer and lock, forces UTF-8, empties all queues
        /// and the cache, negotiates the protocol, and resolves the starting directory.
        /// </summary>
        public override void Open(ScpSftpSession session)
        {
            base.Open(session);
            this.writer = session;
            this.syncLock = session.SyncLock;

            session.SetEncoding("UTF-8");

            // cleanning buffer
            this.requests.Clear();
            this.incomingPackets.Clear();
            this.handleCache.Clear();

            // 1 = SSH_FXP_INIT
            this.InitializeSftpSubsystem(session);
            if (this.canonicalizePaths)
            {
                // A resolution failure keeps its error code but adds the directory that was being
                // resolved to the message.
                try { this.remoteDirectory = this.ResolvePath(this.EnsureTrailingSlash(this.remoteDirectory)); }
                catch (PgpException er) { string message = "Could not resolve initial remote path \"" + this.remoteDirectory + "\": " + er.GetErrorMessage(); throw new PgpException(er.GetErrorCode(), message); }
            }
        }
        /// <summary>
        /// Creates a request for the given Position, copies the current settings into it and queues
        /// it; Pump picks it up on its next pass.
        /// </summary>
        public EvalState CreateRequest(int operation)
        {
            EvalState request = new EvalState();
            request.Position = operation;
            this.InitializeRequest(request);

            this.AddRequest(request);

            return request;
        }
        /// <summary>
        /// Clearing the label makes the state machines skip their labelled writer events, so a
        /// blocking caller gets errors as exceptions instead. A closed channel or lost connection
        /// removes the request and throws; a stored error is thrown after the request finishes.
        /// </summary>
        public void WaitForRequest(EvalState request)
        {
            request.Label = "";

            try
            { while (request.Flags != 99) { if (this.IsCloseSent()) throw new PgpException("Channel is closed."); if (!this.GetSession().IsConnected()) throw new PgpException("Connection disconnected."); Pump(); } }
            catch (PgpException er) { this.RemoveRequest(request); throw er; }

            if (request.Checksummer != null) { this.RemoveRequest(request); throw request.Checksummer; }
        }
        /// <summary>
        /// Copies the settings into the request so later setter calls do not change a transfer in
        /// progress. Mappings to note: progressTracking to IsEncoded, ignoreCase to KeepTemp,
        /// overwrite to HasHeader, preserveTimestamps to HasFooter, windowsPaths to IsFinal,
        /// followSymbolicLinks to IsDirty.
        /// </summary>
        public void InitializeRequest(EvalState request)
        {
            request.IsEncoded = this.progressTracking;
            request.KeepTemp = this.ignoreCase;
            request.HasHeader = this.overwrite;
            request.HasFooter = this.preserveTimestamps;

            request.IsFinal = this.windowsPaths;
            request.IsDirty = this.followSymbolicLinks;

            request.RetryCount = this.requestedVersion;
            // readChunkSize to MinLevel, pipelineDepth to ThreadCount, parallelism to
            // DictionarySize, transferMode to WindowSize, maxTransferBytes to StartOffset.
            request.MinLevel = this.readChunkSize;
            request.ThreadCount = this.pipelineDepth;
            request.DictionarySize = this.parallelism;
            request.WindowSize = this.transferMode;

            request.StartOffset = this.maxTransferBytes;

            // includePattern to Password and dateFormat to Comment; below, localPath becomes Name
            // and resumeOffset becomes EndOffset.
            request.Password = this.includePattern;
            request.Comment = this.dateFormat;

            request.Name = this.localPath;
            request.EndOffset = this.resumeOffset;
            request.MaxLevel = this.realPathControl;
            request.InputPath = this.remoteDirectory;
            request.OutputPath = this.remoteFileName;
            request.InputStream = this.downloadStream;
            request.OutputStream = this.uploadStream;
            request.WorkBuffer = this.localNewline;
            request.HeaderBytes = this.remoteNewline;
            request.Flags = 0;

            // A non-empty writer name makes this a labelled request whose progress and completion
            // are reported through the writer.
            request.Label = this.writer.GetWriterName();
        }

        /// <summary>
        /// Opens the channel, starts the sftp subsystem (or the configured exec command, falling
        /// back to a shell on failure), sends INIT with requestedVersion, and reads the VERSION
        /// reply. From the reply it takes the agreed version and, above version 3, the server's
        /// newline extension.
        /// </summary>
        protected internal void InitializeSftpSubsystem(SshClient2 client)
        {
            client.SendChannelOpen(this, null);

            // send subsystem request
            try
            {
                if (!StringHelper.IsEmpty(this.subsystemCommand)) client.RequestService(this, "exec", this.subsystemCommand);
                else client.RequestService(this, "subsystem", "sftp");
            }
            catch (PgpException) { client.LogInfo("Request for sftp subsystem failed; attempting fallback."); client.RequestService(this, "shell", null); }

            // 1 = SSH_FXP_INIT
            ByteBuffer4 initPacket = SftpHelper.CreateTypedPacket((byte)1);
            initPacket.AppendInt32(this.requestedVersion);
            int initId = this.SendRequest(initPacket);

            // waiting for response
            while (this.IncomingCount() == 0) { ((ExpectSession)client).GetSyncLock(); }

            ByteBuffer4 versionPacket = this.PeekIncoming();
            this.RemoveFirstIncoming();

            // 2 = SSH_FXP_VERSION
            this.CheckResponse(versionPacket, 2, 0, initId, "FXP initialization");

            this.negotiatedVersion = versionPacket.ReadInt32();
            // The agreed version is the lower of the two sides. Example: the server answering 6 to
            // a request for 3 gives 3.
            this.negotiatedVersion = Math.Min(this.requestedVersion, this.negotiatedVersion);

            // load additional info
            if (this.negotiatedVersion > 3)
            {
                // Extensions follow the version as name and data string pairs; the scan stops at
                // the first "newline" entry.
                while (versionPacket.GetPosition() < versionPacket.GetLength())
                {
                    string extensionName = versionPacket.ReadString();
                    string extensionData = versionPacket.ReadString();

                    // new line convention
                    if (extensionName.Equals("newline"))
                    {
                        this.remoteNewline = StringHelper.GetBytes(extensionData);
                        break;
                    }
                }
            }

            // connection was successful
            client.LogInfo("Negotiated SFTP protocol draft version: " + this.negotiatedVersion.ToString());
            base.Opened = true;
        }
    }
}
