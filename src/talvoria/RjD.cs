namespace talvoria
{
    using System;
    using System.IO;

    /// <summary>
    /// Rebuilds an archive from an existing one: keeps, repacks or drops each source block, then
    /// appends new entries and the header.
    /// </summary>
    internal sealed class RjD
    {
        public RjD(RQA source, string path)
        {
            input = source;
            reader = new RjG(source, path);
            reader.T();
            return;
        }

        /// <summary>
        /// Order matters: the output and signature must exist before blocks are copied, and the
        /// header can only be written after all entries are known.
        /// </summary>
        public void I(RjA settings, string path)
        {
            options = settings;
            workPath = path;
            this.OpenOutput();
            this.CopyFolders();
            AddFiles();
            this.FinishArchive();
            return;
        }

        public RYQ D(bool isDirectory, int index, string name, int attributes, RCD stream, long size, long time,
            int reserved)
        {
            return (Rje.T(writer, workPath, options, isDirectory, index, name, attributes, stream, size, time));
        }

        /// <summary>
        /// Split form of the run: call this, add new entries through D, then call v.
        /// </summary>
        public void w(RjA settings, string path)
        {
            options = settings;
            workPath = path;
            this.OpenOutput();
            this.CopyFolders();
            return;
        }

        public void v()
        {
            AddFiles();
            this.FinishArchive();
            return;
        }

        public void c(RjA settings, string path)
        {
            I(settings, path);
            return;
        }

        private void OpenOutput()
        {
            // Output goes to a file when the buffer exposes one, otherwise to its in-memory
            // stream; the 32-byte signature area is written first.
            tempOutput = new RYG(workPath);
            outputFile = tempOutput.L();
            if (outputFile != null)
            {
                writer = new RjO(outputFile, (RjC)options, workPath);
            }
            else
            {
                writer = new RjO(tempOutput.PW(), (RjC)options, workPath);
            }
            writer.D();
            return;
        }

        private void CopyFolders()
        {
            // Entries are added to the new list in block order, so block entry indexes stay
            // consistent with the rebuilt entry list.
            for (int folderIndex = 0; folderIndex < reader.kvj.a(); folderIndex++)
            {
                RjP newFolder = new RjP();
                RjP folder = reader.kvj.a(folderIndex);
                int skipped = 0;
                int updated = 0;
                long updatedSize = 0;
                for (int i = 0; i < folder.O.a(); i++)
                {
                    int fileIndex = folder.O.s(i);
                    if (!(options).id(fileIndex))
                    {
                        skipped++;
                        continue;
                    }
                    RYQ file = (RYQ)reader.r.h(fileIndex).e();
                    writer.kvs.X(file);
                    newFolder.O.X(writer.kvs.a() - 1);
                    if ((options).w(fileIndex))
                    {
                        updated++;
                        (options).B(file);
                        updatedSize += file.u;
                    }
                }
                // A block whose entries are all excluded is left out completely.
                if (skipped == folder.O.a())
                {
                    continue;
                }
                // Coders and size lists are copied in reverse because they are stored
                // last-to-first.
                for (int coderIndex = folder.P.a() - 1; coderIndex >= 0; coderIndex--)
                {
                    newFolder.P.X(folder.P.L(coderIndex));
                }
                newFolder.L.I(folder.L);
                // Any removed or replaced entry forces the block to be unpacked and packed again;
                // otherwise the packed bytes are copied as they are.
                if (skipped != 0 || updated != 0)
                {
                    RYG repacked = new RYG(workPath);
                    (options).T(repacked);
                    RYY unpacker = new RYY(folder, reader.r, options);
                    // Unpacks the whole source block into the repack buffer; excluded and replaced
                    // entries are dropped by the per-entry output choice.
                    RjG.R(folder, folderIndex, options, false, "");
                    RjG.s(folder, folder.i, workPath, input, unpacker);
                    (options).T(null);
                    // The buffer is lengthened by the size of the replacement data, which is read
                    // from the job while packing.
                    repacked.ib(repacked.PF() + updatedSize);
                    // Nothing is packed when the new block ends up empty.
                    if (repacked.PF() != 0)
                    {
                        for (int i = 0; i < newFolder.P.a(); i++)
                        {
                            RYs coder = RYs.s(newFolder.P.L(i), true);
                            newFolder.t.X(coder);
                            if (!(coder is RYU))
                            {
                                continue;
                            }
                            RYU cipher = (RYU)coder;
                            String password = (options).iS(folderIndex);
                            cipher.R(password);
                            // Key derivation is costly, so a key already derived for this password
                            // is reused.
                            byte[] key = (options).iG(password);
                            if (key == null)
                            {
                                try
                                {
                                    cipher.v();
                                }
                                catch (YV ex)
                                {
                                    throw new RBi(ex);
                                }
                                (options).uW(password, cipher.e());
                            }
                            else
                            {
                                cipher.f(key);
                            }
                        }
                        (options).a(repacked);
                        RYH source = new RYH(newFolder, writer.kvs, options);
                        try
                        {
                            writer.h(newFolder, source, workPath, null);
                        }
                        finally
                        {
                            // The source is closed even if packing fails.
                            source.Close();
                        }
                        (options).a(null);
                    }
                    continue;
                }
                try
                {
                    CopyPackedStreams(reader, writer, folder.i);
                }
                catch (IOException ex)
                {
                    throw new RBi(ex);
                }
                // Untouched block: its sizes, checksum and packed stream lists carry over
                // unchanged.
                for (int sizeIndex = folder.J.a() - 1; sizeIndex >= 0; sizeIndex--)
                {
                    newFolder.J.X(folder.J.L(sizeIndex));
                }
                newFolder.V = folder.V;
                newFolder.c = folder.c;
                newFolder.i.I(folder.i);
                writer.u.X(newFolder);
                writer.kvt.I(newFolder.i);
            }
            return;
        }

        private void AddFiles()
        {
            for (int i = 0; i < reader.r.a(); i++)
            {
                RYQ entry = reader.r.h(i);
                // Entries with data were already handled with their block; only entries without
                // data, such as directories, are added here.
                if (entry.v() || !(options).id(i))
                {
                    continue;
                }
                RYQ copy = (RYQ)entry.e();
                (options).B(copy);
                writer.p(copy);
            }
            return;
        }

        private void FinishArchive()
        {
            // The header has to be written before the start header can be built, as it holds the
            // header offset, size and checksum.
            writer.p(reader.kvl, reader.kvm, reader.o());
            reader.p();
            // In memory the start header goes straight into the buffer at offset 8, right after
            // the signature and version bytes.
            if (outputFile == null)
            {
                byte[] data = tempOutput.T();
                byte[] startHeader = writer.B();
                RBH.Y(startHeader, 0, data, 8, startHeader.Length);
            }
            if (outputFile != null)
            {
                try
                {
                    tempOutput.ib((int)outputFile.L);
                }
                catch (IOException ex)
                {
                    throw new RBi(ex);
                }
                outputFile = null;
            }
            (options).h(tempOutput);
            tempOutput.Close();
            tempOutput = null;
            writer.L();
            writer = null;
            return;
        }

        private static void CopyPackedStreams(RjG source, RjO target, Rjs packStreams)
        {
            byte[] buffer = new byte[1024];
            for (int i = 0; i < packStreams.a(); i++)
            {
                Rjm packStream = packStreams.Y(i);
                RYj stream = source.X(packStream);
                while (true)
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                    {
                        break;
                    }
                    target.q(buffer, 0, count, false);
                }
            }
            return;
        }
        private RQA input;
        private RjG reader;
        private RjA options;
        private RjO writer;
        private RYG tempOutput;
        private RBQ outputFile;
        private string workPath = "";
    }
}
