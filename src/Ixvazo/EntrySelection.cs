/*
 * Adapts a ZipArchive to the stream, key and progress callbacks used when ExtractJob and
 * SevenZipWriter rewrite an archive. Two flag arrays hold per-entry state. Excluded entries are
 * dropped, and updated ones take their data and metadata from the archive object instead of the
 * old packed folder. ExtractJob sets output before decoding a folder so that kept entries land in
 * a temporary stream, then sets currentInput so that stream feeds the re-encoder, clearing each
 * one afterwards. Per-entry lookups fall back to archive-wide values when an entry gives none.
 */
namespace Ixvazo
{
    using System;
    using System.IO;

    internal sealed class EntrySelection : IStreamSink, IByteStore, IStreamSource
    {
        public EntrySelection(ZipArchive job)
        {
            settings = job;
            return;
        }

        /// <summary>
        /// A true flag at i excludes entry i. The array is kept by reference, so SetSelected also
        /// changes the caller's array.
        /// </summary>
        public void SetSelection(bool[] flags)
        {
            excluded = flags;
            return;
        }

        public void SetOutput(IWritableStream target)
        {
            this.output = target;
            return;
        }

        /// <summary>
        /// Returns null when skip is set or the entry is excluded or updated. Only kept, unchanged
        /// entries get a new write stream on the target given to SetOutput.
        /// </summary>
        public ByteStream2 GetStream(int index, bool skip)
        {
            if (skip)
            {
                return (null);
            }
            if (excluded != null && index >= 0 && index < excluded.Length && excluded[index])
            {
                return (null);
            }
            if (updated != null && index >= 0 && index < updated.Length && updated[index])
            {
                return (null);
            }
            if (this.output != null)
            {
                return (this.output.OpenWriteStream());
            }
            return (null);
        }

        public void WriteData(int index, byte[] data, int offset, int count)
        {
            return;
        }

        public void SetOperationResult(int index, int result)
        {
            return;
        }

        /// <summary>
        /// Out-of-range indexes and a null array are ignored, so IsSelected keeps reporting those
        /// entries as selected.
        /// </summary>
        public void SetSelected(int index, bool include)
        {
            if (excluded != null && index >= 0 && index < excluded.Length)
            {
                excluded[index] = !include;
            }
            return;
        }

        /// <summary>
        /// For example, with a 3-element array, index 5 counts as selected.
        /// </summary>
        public bool IsSelected(int index)
        {
            return (excluded == null || index < 0 || index >= excluded.Length || !excluded[index]);
        }

        /// <summary>
        /// Returns the entry's group name when it is non-empty, else the archive comment.
        /// ExtractJob looks this value up by folder index and hands it to AesCoder.SetPassword.
        /// </summary>
        public String GetItemPath(int index)
        {
            if (index >= 0 && index < settings.Entries().GetCount())
            {
                ArchiveEntry2 item = (ArchiveEntry2)settings.Entries().Get(index);
                if (item != null)
                {
                    String password = item.GetGroupName();
                    if (password != null && password.Length > 0)
                    {
                        return (password);
                    }
                }
            }
            return (settings.GetComment());
        }

        /// <summary>
        /// Group ids outside 1..5, such as 0 or 7, fall back to the base class's IsReady() value.
        /// </summary>
        public int GetCompressionLevel(int index)
        {
            if (index >= 0 && index < settings.Entries().GetCount())
            {
                ArchiveEntry2 item = (ArchiveEntry2)settings.Entries().Get(index);
                if (item != null)
                {
                    int level = item.GetGroupId();
                    if (level > 0 && level <= 5)
                    {
                        return (level);
                    }
                }
            }
            return (((ArchiveComponentBase)settings).IsReady());
        }

        /// <summary>
        /// ExtractJob calls this only after GetBinary returned null for the same password.
        /// </summary>
        public void SetBinary(String password, byte[] key)
        {
            this.keyCache.Add(password, key);
            return;
        }

        public byte[] GetBinary(string password)
        {
            return (this.keyCache.Get(password));
        }

        public void SetInput(TempBackedStream input)
        {
            currentInput = input;
            return;
        }

        public void SetUpdateSelection(bool[] flags)
        {
            updated = flags;
            return;
        }

        /// <summary>
        /// Overwrites size, name and start time only when the source entry is decoded or flagged
        /// updated. entry.Kind is used as the index into the archive's entries, with no range
        /// check.
        /// </summary>
        public void ApplyEntryInfo(FileEntryState entry)
        {
            if (settings != null)
            {
                TarEntry2 item = (TarEntry2)settings.Entries().Get(entry.Kind);
                if (item.IsDecoded() || this.IsUpdated(entry.Kind))
                {
                    entry.Size = item.GetSize();
                    entry.Name = item.GetEntryName();
                    entry.Start = TimeConverter.ToUnixMillis(item.GetLastModifiedTime());
                }
            }
            return;
        }

        public bool IsUpdated(int index)
        {
            return (updated != null && index >= 0 && index < updated.Length && updated[index]);
        }

        public void SetUpdated(int index, bool value)
        {
            if (updated != null && index >= 0 && index < updated.Length)
            {
                updated[index] = value;
            }
            return;
        }

        /// <summary>
        /// An out-of-range index, or an entry index of -1, falls back to
        /// settings.GetCompressionLevel(). A missing settings object yields 0.
        /// </summary>
        public int GetItemIndex(int index)
        {
            if (settings != null)
            {
                if (index >= 0 && index < settings.Entries().GetCount())
                {
                    int value = ((ArchiveEntry2)settings.Entries().Get(index)).GetEntryIndex();
                    if (value != -1)
                    {
                        return (value);
                    }
                }
                return (settings.GetCompressionLevel());
            }
            return (0);
        }

        public bool IsCreatingArchive()
        {
            return (settings == null || settings.GetFlatten());
        }

        public bool IsAborted()
        {
            return (settings == null || settings.GetPreserveTimes());
        }

        public bool IsNewArchive()
        {
            return (settings != null && settings.GetEncryptFlag());
        }

        /// <summary>
        /// The data arguments are ignored. Each call pumps settings.WriteChunk with an empty chunk,
        /// waits with a zero timeout, and throws EntryAbortException once GetRecordFile() is true.
        /// When this object is the writer's callback, SevenZipWriter.WriteOutput calls this on
        /// every reported write.
        /// </summary>
        public void WriteChunk(byte[] data, int offset, int count)
        {
            if (settings != null)
            {
                settings.WriteChunk(null, 0, 0);
                settings.WaitForTimeout(0);
                if (((ArchiveComponentBase)settings).GetRecordFile())
                {
                    throw new EntryAbortException("User aborted.");
                }
            }
            return;
        }

        public void ReportProgress(byte[] data, int offset, int count)
        {
            if (settings != null)
            {
                settings.WriteChunk(null, 0, 0);
                settings.WaitForTimeout(0);
                if (((ArchiveComponentBase)settings).GetRecordFile())
                {
                    throw new EntryAbortException("User aborted.");
                }
            }
            return;
        }

        /// <summary>
        /// An updated entry always reads fresh data from the archive object. Otherwise the repacked
        /// temporary stream wins while it is set, and the archive stream comes last.
        /// </summary>
        public ByteStream2 GetStream(int index)
        {
            if (updated != null && index >= 0 && index < updated.Length && updated[index] && settings != null)
            {
                return (settings.OpenEntryStream(index));
            }
            if (currentInput != null)
            {
                return (currentInput.OpenReadStream());
            }
            if (settings != null)
            {
                return (settings.OpenEntryStream(index));
            }
            return (null);
        }

        /// <summary>
        /// Also true when the entry has no group name but the archive comment is non-empty, because
        /// GetItemPath falls back to it.
        /// </summary>
        public bool HasName(int index)
        {
            string password = GetItemPath(index);
            return (password != null && password.Length > 0);
        }

        /// <summary>
        /// Does nothing when GetArchiveFile is null or empty. Progress restarts at zero with the
        /// source length as the total. For example, a 5000-byte source is copied in chunks of 2048,
        /// 2048 and 904 bytes.
        /// </summary>
        public void CopyToTarget(IReadableStream source)
        {
            string path = settings.GetArchiveFile();
            if (path == null || path.Length == 0)
            {
                return;
            }
            ((ArchiveComponentBase)settings).SetTotalSize(source.GetReadLength());
            ((ArchiveComponentBase)settings).SetBytesProcessed(0);
            byte[] buffer = new byte[2048];
            try
            {
                FileOutputStream copy = new FileOutputStream(path);
                while (true)
                {
                    int count = source.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                    {
                        break;
                    }
                    copy.Write(buffer, 0, count);
                    ((ArchiveComponentBase)settings).SetBytesProcessed(settings.GetBytesProcessed() + count);
                    // When streaming is off, the callback still gets an empty chunk, so the wait
                    // and the abort check run once per chunk.
                    if (((ArchiveComponentBase)settings).IsStreamEnabled())
                    {
                        settings.WriteChunk(buffer, 0, count);
                    }
                    else
                    {
                        settings.WriteChunk(null, 0, 0);
                    }
                    settings.WaitForTimeout(0);
                    if (((ArchiveComponentBase)settings).GetRecordFile())
                    {
                        throw new EntryAbortException("User aborted.");
                    }
                }
                copy.Close();
            }
            catch (IOException ex)
            {
                throw new PgpException(ex);
            }
            return;
        }
        private ZipArchive settings;
        /// <summary>
        /// Null means no entry is excluded.
        /// </summary>
        private bool[] excluded;
        private IWritableStream output;
        private bool[] updated;
        private BinaryDictionary keyCache = new BinaryDictionary();
        private TempBackedStream currentInput;
    }
}
