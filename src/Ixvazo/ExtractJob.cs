/*
 * Rebuilds an archive read through ArchiveReader into a new one inside a temporary stream, then
 * copies the result to the file the EntrySelection names. A folder whose entries are all kept and
 * unchanged has its packed bytes copied verbatim. A folder with excluded or updated entries is
 * decoded and re-encoded, and a folder with every entry excluded is dropped. UpdateEntries runs
 * the whole sequence. BeginAppend, any number of AppendEntry calls, then Finish split it, so that
 * new entries go in after the copied folders and before the remaining entries. FinishArchive
 * closes and releases the shared writer and temporary stream.
 */
namespace Ixvazo
{
    using System;
    using System.IO;

    internal sealed class ExtractJob
    {
        /// <summary>
        /// The archive database is read here, so its read errors surface at construction.
        /// </summary>
        public ExtractJob(RandomAccessFile source, string path)
        {
            input = source;
            reader = new ArchiveReader(source, path);
            reader.ReadArchiveDatabase();
            return;
        }

        public void UpdateEntries(EntrySelection settings, string path)
        {
            options = settings;
            workPath = path;
            this.OpenOutput();
            this.CopyFolders();
            AddFiles();
            this.FinishArchive();
            return;
        }

        /// <summary>
        /// Needs the writer created by BeginAppend, so call it before Finish.
        /// </summary>
        public FileEntryState AppendEntry(bool isDirectory, int index, string name, int attributes, ByteStream2 stream, long size, long time,
            int reserved)
        {
            return (ArchiveWriterCore.AddEntry(writer, workPath, options, isDirectory, index, name, attributes, stream, size, time));
        }

        /// <summary>
        /// Split form of the run: call this, add new entries through AppendEntry, then call Finish.
        /// </summary>
        public void BeginAppend(EntrySelection settings, string path)
        {
            options = settings;
            workPath = path;
            this.OpenOutput();
            this.CopyFolders();
            return;
        }

        public void Finish()
        {
            AddFiles();
            this.FinishArchive();
            return;
        }

        /// <summary>
        /// Uses the same path as updating. Which entries disappear depends only on the exclusion
        /// flags in settings.
        /// </summary>
        public void DeleteEntries(EntrySelection settings, string path)
        {
            UpdateEntries(settings, path);
            return;
        }

        /// <summary>
        /// Writes straight to the temporary file when TempBackedStream provides one, otherwise to
        /// its write stream. FinishArchive checks outputFile to decide whether the start header
        /// must be patched into memory.
        /// </summary>
        private void OpenOutput()
        {
            tempOutput = new TempBackedStream(workPath);
            outputFile = tempOutput.GetTempFile();
            if (outputFile != null)
            {
                writer = new SevenZipWriter(outputFile, (IStreamSource)options, workPath);
            }
            else
            {
                writer = new SevenZipWriter(tempOutput.OpenWriteStream(), (IStreamSource)options, workPath);
            }
            writer.WriteSignature();
            return;
        }

        private void CopyFolders()
        {
            for (int folderIndex = 0; folderIndex < reader.Folders.GetCount(); folderIndex++)
            {
                Folder newFolder = new Folder();
                Folder folder = reader.Folders.Get(folderIndex);
                int skipped = 0;
                int updated = 0;
                long updatedSize = 0;
                for (int i = 0; i < folder.FileIndices.GetCount(); i++)
                {
                    int fileIndex = folder.FileIndices.GetAt(i);
                    if (!(options).IsSelected(fileIndex))
                    {
                        skipped++;
                        continue;
                    }
                    // The reader's entry is cloned so that ApplyEntryInfo changes only the copy.
                    // The new folder records the entry's position in writer.fileList, not its old
                    // index.
                    FileEntryState file = (FileEntryState)reader.FileItems.GetItem(fileIndex).Clone();
                    writer.fileList.Add(file);
                    newFolder.FileIndices.AddItem(writer.fileList.GetCount() - 1);
                    if ((options).IsUpdated(fileIndex))
                    {
                        updated++;
                        (options).ApplyEntryInfo(file);
                        updatedSize += file.Size;
                    }
                }
                // With every entry deselected, the folder is dropped and none of its packed data
                // is copied.
                if (skipped == folder.FileIndices.GetCount())
                {
                    continue;
                }
                // Coders are stored in reverse. WriteFolder writes them back to front, so the
                // output keeps the source order.
                for (int coderIndex = folder.Coders.GetCount() - 1; coderIndex >= 0; coderIndex--)
                {
                    newFolder.Coders.Add(folder.Coders.Get(coderIndex));
                }
                newFolder.BindPairs.AddRange(folder.BindPairs);
                // Any deselected or updated entry forces the folder to be decoded and re-encoded.
                if (skipped != 0 || updated != 0)
                {
                    TempBackedStream repacked = new TempBackedStream(workPath);
                    (options).SetOutput(repacked);
                    // With repacked set as the output, EntrySelection.GetStream(int, bool) gives
                    // write streams only to kept, unchanged entries.
                    BlockWriteStream unpacker = new BlockWriteStream(folder, reader.FileItems, options);
                    ArchiveReader.DecryptFolderCoders(folder, folderIndex, options, false, "");
                    ArchiveReader.DecodeFolder(folder, folder.Streams, workPath, input, unpacker);
                    (options).SetOutput(null);
                    // Adds the updated entries' new sizes to the decoded length.
                    repacked.SetWriteLength(repacked.GetReadLength() + updatedSize);
                    if (repacked.GetReadLength() != 0)
                    {
                        for (int i = 0; i < newFolder.Coders.GetCount(); i++)
                        {
                            CoderBase coder = CoderBase.Create(newFolder.Coders.Get(i), true);
                            newFolder.Methods.AddItem(coder);
                            // Only AES coders need setup, with GetItemPath(folderIndex) as the
                            // password. The first folder using a password derives a key and caches
                            // ValidateOutputs() under that password. Later folders with the same
                            // password reuse it through SetIv.
                            if (!(coder is AesCoder))
                            {
                                continue;
                            }
                            AesCoder cipher = (AesCoder)coder;
                            String password = (options).GetItemPath(folderIndex);
                            cipher.SetPassword(password);
                            byte[] key = (options).GetBinary(password);
                            if (key == null)
                            {
                                try
                                {
                                    cipher.OutStreamCount();
                                }
                                catch (CryptoException2 ex)
                                {
                                    throw new PgpException(ex);
                                }
                                (options).SetBinary(password, cipher.ValidateOutputs());
                            }
                            else
                            {
                                cipher.SetIv(key);
                            }
                        }
                        (options).SetInput(repacked);
                        // With repacked set as the input, EntrySelection.GetStream(int) serves
                        // updated entries from the archive object and all others from repacked.
                        // PackFolder registers the folder and its pack streams with the writer.
                        BlockReadStream source = new BlockReadStream(newFolder, writer.fileList, options);
                        try
                        {
                            writer.PackFolder(newFolder, source, workPath, null);
                        }
                        finally
                        {
                            source.Close();
                        }
                        (options).SetInput(null);
                    }
                    continue;
                }
                try
                {
                    // For an unchanged folder, the packed bytes are copied as they are. Sizes, CRC
                    // and streams are carried over so that the header still describes them.
                    CopyPackedStreams(reader, writer, folder.Streams);
                }
                catch (IOException ex)
                {
                    throw new PgpException(ex);
                }
                // Reversed like the coders. WriteFolders writes unpack sizes back to front, which
                // restores the source order.
                for (int sizeIndex = folder.UnpackSizes.GetCount() - 1; sizeIndex >= 0; sizeIndex--)
                {
                    newFolder.UnpackSizes.Add(folder.UnpackSizes.Get(sizeIndex));
                }
                newFolder.Crc = folder.Crc;
                newFolder.HasCrc = folder.HasCrc;
                newFolder.Streams.AddRange(folder.Streams);
                writer.folderList.Add(newFolder);
                writer.packSizeList.AddRange(newFolder.Streams);
            }
            return;
        }

        /// <summary>
        /// Appends clones of the selected entries that aren't pending, after ApplyEntryInfo. In the
        /// split form this runs after the AppendEntry calls, so these entries follow the new ones
        /// in the file list.
        /// </summary>
        private void AddFiles()
        {
            for (int i = 0; i < reader.FileItems.GetCount(); i++)
            {
                FileEntryState entry = reader.FileItems.GetItem(i);
                if (entry.IsPending() || !(options).IsSelected(i))
                {
                    continue;
                }
                FileEntryState copy = (FileEntryState)entry.Clone();
                (options).ApplyEntryInfo(copy);
                writer.AddEntry(copy);
            }
            return;
        }

        private void FinishArchive()
        {
            // Reuses the old archive's encoded-header and AES flags, and passes GetFileName() as
            // the header password.
            writer.WriteFinalHeader(reader.HasEncodedHeader, reader.IsAesEncrypted, reader.GetFileName());
            reader.FlushIfPresent();
            // Without a temp file the output sits in tempOutput's memory bytes. The 24-byte start
            // header is therefore copied into them at offset 8, just after the signature and
            // version.
            if (outputFile == null)
            {
                byte[] data = tempOutput.GetMemoryBytes();
                byte[] startHeader = writer.GetStartHeader();
                Array.Copy(startHeader, 0, data, 8, startHeader.Length);
            }
            if (outputFile != null)
            {
                try
                {
                    tempOutput.SetWriteLength((int)outputFile.Length);
                }
                catch (IOException ex)
                {
                    throw new PgpException(ex);
                }
                outputFile = null;
            }
            (options).CopyToTarget(tempOutput);
            tempOutput.Close();
            tempOutput = null;
            writer.Close();
            writer = null;
            return;
        }

        private static void CopyPackedStreams(ArchiveReader source, SevenZipWriter target, StreamList packStreams)
        {
            byte[] buffer = new byte[1024];
            for (int i = 0; i < packStreams.GetCount(); i++)
            {
                PackedStreamInfo packStream = packStreams.Get(i);
                BindingInStream stream = source.OpenStream(packStream);
                while (true)
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                    {
                        break;
                    }
                    // report is false, so verbatim copies don't go through the progress callback.
                    target.WriteOutput(buffer, 0, count, false);
                }
            }
            return;
        }
        private RandomAccessFile input;
        private ArchiveReader reader;
        private EntrySelection options;
        private SevenZipWriter writer;
        private TempBackedStream tempOutput;
        private FileAccessor outputFile;
        private string workPath = "";
    }
}
