/*
 * Receives one MIME body part through writes and stores its decoded content in a file, a
 * caller-supplied stream or memory. The constructor parses the part's header text and chooses a
 * base64 or quoted-printable decoder from Content-Transfer-Encoding. It then works out a file name
 * from several headers depending on filenameMode, reserves a unique file when writing to a
 * directory, and reports the result to an optional header writer. Writes collect in a 64 KiB
 * chunk; each flush sends the raw chunk to the echo stream and the decoded chunk to the output.
 * After Close, output held in memory is returned by GetResultBytes.
 */
using System;
using System.IO;

namespace Ixvazo
{

    internal sealed class MimePartStream : ByteStream2
    {

        /// <summary>
        /// Optional copy of the bytes exactly as written, before any decoding.
        /// </summary>
        private ByteStream2 echoStream;
        private ByteStream2 output;
        /// <summary>
        /// Write buffer; count is how many of its bytes are waiting for FlushBuffer.
        /// </summary>
        private byte[] chunk = new byte[65536];
        private int count;
        private String contentType = "";
        private String partFileName = "";
        private String uniquePath = "";
        /// <summary>
        /// Filled only by Close, and only when the output is in memory; otherwise it stays empty.
        /// </summary>
        private byte[] result = new byte[0];
        /// <summary>
        /// At most one decoder is set; when both are null, bytes pass to the output unchanged.
        /// </summary>
        private Base64Decoder base64Decoder;
        private QuotedPrintableDecoder qpDecoder;

        /// <summary>
        /// The shorter overloads pass a null inmesageID and filenameMode 0; mode 0 skips both
        /// fallback lookups, so only Content-Disposition can supply a name.
        /// </summary>
        public MimePartStream(String tdir,
            String stream,
            bool decodeQP,
            ByteStream2 outstream,
            ByteStream2 fstream,
            IBlockWriter cdh
            ) : this(tdir, stream, decodeQP, outstream, fstream, cdh, null)
        {
        }

        public MimePartStream(String tdir,
            String stream,
            bool decodeQP,
            ByteStream2 outstream,
            ByteStream2 fstream,
            IBlockWriter cdh,
            String inmesageID
            ) : this(tdir, stream, decodeQP, outstream, fstream, cdh, inmesageID, 0)
        {
        }

        public MimePartStream(String tdir,
            String stream,
            bool decodeQP,
            ByteStream2 outstream,
            ByteStream2 fstream,
            IBlockWriter cdh,
            String inmesageID,
            int filenameMode
            )
        {

            echoStream = outstream;

            // Process headers to get the necessary info.
            ObjectList headers = new ObjectList();
            // stream holds header text rather than body data; it is parsed into the header list
            // read by the lookups below.
            HeaderBlock.ParseInto(headers, stream);

            // Determine encoding of this MIME body part message.
            String encoding = (SmimeMessage.FormatHeaderCollection(headers, "Content-Transfer-Encoding")).ToLower(
                System.Globalization.CultureInfo.InvariantCulture);
            // Base64 is always decoded, and quoted-printable only when decodeQP is set; any other
            // encoding passes through as written.
            if (encoding.Equals("base64"))
            {
                base64Decoder = new Base64Decoder();
            }
            else if (decodeQP && encoding.Equals("quoted-printable"))
            {
                qpDecoder = new QuotedPrintableDecoder();
            }

            // Process content-type header to see if we are suppose to extract the file.
            contentType = SmimeMessage.FormatHeaderCollection(headers, "Content-Type");

            // Step 1: Check Content-Disposition header for the original filename for backwards
            // compatibility with as2.
            bool anon_or_orig = false;
            // hnf means a name was found but sanitizing changed it, and renamed means a duplicate
            // suffix was needed; both go to the header writer together with anon_or_orig.
            bool hnf = false;
            bool renamed = false;

            String fileName = GetFileNameParameter(SmimeMessage.FormatHeaderCollection(headers, "Content-Disposition"));
            // anon_or_orig stays true while no name has been found, and each later step runs only
            // while it is true.
            anon_or_orig = StringHelper.IsEmpty(fileName);

            // Step 2: If the filenameMode says MIME body (2), then process the MIME headers at the
            // root to pull out the filename. If the filenameMode is say EDIINT (1), this entire call
            // is a no-op, as we will process the filename of the EDIINT body part.
            if (anon_or_orig)
            {
                // Mode -1 turns on both this step and step 3.
                if (filenameMode == 2 || filenameMode == -1)
                {
                    // Exceptions in this lookup are ignored, and the next step still runs if no
                    // name was found.
                    try
                    {
                        fileName = GetFileNameParameter(SmimeMessage.FormatHeaderCollection(headers,
                            "Content-Type"));

                        if (StringHelper.IsEmpty(fileName))
                        {
                            fileName = GetHeaderParameter(SmimeMessage.FormatHeaderCollection(headers, "Content-Type"), "name");
                        }

                        anon_or_orig = StringHelper.IsEmpty(fileName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Step 3: If we have a messageID (meaning its a multipart/report within a
            // multipart/signed or something equivalent) and the filenameMode says EDIINT (1), then
            // process the MIME headers to pull out the filename.
            if (anon_or_orig)
            {
                if (!StringHelper.IsEmpty(inmesageID))
                {
                    if (filenameMode == 1 || filenameMode == -1)
                    {
                        try
                        {
                            ObjectList max_parent_headers = new ObjectList();
                            // inmesageID is parsed as header text of the enclosing part, the same
                            // way as stream.
                            HeaderBlock.ParseInto(max_parent_headers, inmesageID);

                            fileName = GetFileNameParameter(SmimeMessage.FormatHeaderCollection(max_parent_headers,
                                "Content-Disposition"));

                            if (StringHelper.IsEmpty(fileName))
                            {
                                fileName =
                                    GetHeaderParameter(SmimeMessage.FormatHeaderCollection(max_parent_headers, "Content-Type"), "name");
                            }

                            anon_or_orig = StringHelper.IsEmpty(fileName);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // Step 4: Strip the path and invalid characters from the filename.
            String tempfileName = fileName;
            fileName = SanitizeFileName(fileName);
            if (!anon_or_orig)
            {
                // Compared with the name before sanitizing, e.g. dir/a?.edi becomes a.edi and sets
                // hnf.
                hnf = !tempfileName.Equals(fileName);
            }

            // An empty tdir means no directory is used; a non-empty one is created before a file
            // is reserved in it.
            if (tdir.Length != 0)
            {
                FilePath tdirDir = new FilePath(tdir);
                tdirDir.CreateDirectories();
            }

            // If we didn't get a file name, lets make one up!
            // Extension based on content type

            String ext = "";
            String fnameBase;
            // The content-type extension counts only when no name was found. The checks are
            // case-insensitive and run in this order, so a type containing both x12 and xml gets
            // .x12.
            if (contentType.ToLower(
                System.Globalization.CultureInfo.InvariantCulture).IndexOf("x12",
                StringComparison.Ordinal) > -1)
            {
                ext = ".x12";
            }
            else if (contentType.ToLower(
                System.Globalization.CultureInfo.InvariantCulture).IndexOf("edifact",
                StringComparison.Ordinal) > -1)
            {
                ext = ".edifact";
            }
            else if (contentType.ToLower(
                System.Globalization.CultureInfo.InvariantCulture).IndexOf("xml",
                StringComparison.Ordinal) > -1)
            {
                ext = ".xml";
            }
            else
            {
                ext = ".edi";
            }

            // A found name supplies its own extension, replacing the content-type one; without a
            // name, the base is SyndicationDate.FormatNow inside tdir and the content-type
            // extension stays.
            if (fileName != null && !fileName.Equals(""))
            {
                int index = 0;
                // Splits at the first dot, so data.tar.gz gives the base data and the extension
                // .tar.gz; a name without a dot gets no extension.
                if ((index = fileName.IndexOf(".", StringComparison.Ordinal)) !=
                    -1)
                {
                    fnameBase = Path.Combine(tdir, StringHelper.Substring(fileName, 0, index));
                    ext = StringHelper.Substring(fileName, index);
                }
                else
                {
                    fnameBase = Path.Combine(tdir, fileName);
                    ext = "";
                }
            }
            else
                fnameBase = Path.Combine(tdir,
                    SyndicationDate.FormatNow(""));

            // partFileName is the sanitized name, empty when none was found, not the reserved
            // path.
            partFileName = fileName;

            // For this content type every routing input is cleared, so output always goes to
            // memory and no header writer is called.
            if (contentType.ToLower(System.Globalization.CultureInfo.InvariantCulture).
                    IndexOf("application/ediint-cert-exchange+xml",
                    StringComparison.Ordinal) > -1)
            {
                // This is a certificate exchange message.. set up to just pipe bytes to the outstream
                partFileName = "";
                tdir = "";
                cdh = null;
                fstream = null;
            }

            // create our output stream
            if (fstream != null)
            {
                // use whatever was passed
                output = fstream;
            }
            else if (!tdir.Equals(""))
            {
                // else write it to a file.
                try
                {
                    // Reserve a file name that does not exist yet.
                    uniquePath = ReserveUniquePath(fnameBase, ext);
                    // ReserveUniquePath has already created the file at this path, and the output
                    // opens it.
                    output = new FileOutputStream(uniquePath);


                    // True when a -duplicate- suffix had to be added.
                    renamed = !uniquePath.Equals(fnameBase + ext);
                }
                catch (Exception e)
                {
                    // Any failure reserving or opening the file becomes a PgpException with code
                    // 304.
                    throw new PgpException(304, PgpException.GetMessage(e));
                }
            }
            else
            {
                // else funnel it to memory.
                output = new MemoryOutputStream();
            }

            // Set up the handler- this may result in an exception.
            try
            {
                // Only an IBlockWriter that also implements IHeaderWriter is given the name, the
                // content type and the three flags.
                if (cdh != null && cdh is IHeaderWriter)
                {
                        ((IHeaderWriter)cdh).WriteHeaderFlags(partFileName, contentType, anon_or_orig, hnf, renamed);
                }
            }
            catch (PgpException ex)
            {
                // Clean up and proceed.
                try { output.Close(); } catch (IOException) {}
                // When the header writer rejects the part, the output is closed and any file
                // reserved for it is deleted before the same exception is rethrown; failures
                // during this cleanup are ignored.
                try
                {
                    if (!StringHelper.IsEmpty(uniquePath))
                    {
                        FilePath toDel = new FilePath(uniquePath);
                        if (toDel.Exists())
                            toDel.Delete();
                    }
                }
                catch (Exception)
                { }

                throw ex;
            }
        }

        /// <summary>
        /// Flushes before storing when the chunk is full, so a flush happens only once 64 KiB has
        /// collected, or on Flush or Close.
        /// </summary>
        public override void WriteByte(int b)
        {
            if (count >= chunk.Length)
            {
                FlushBuffer();
            }

            chunk[count++] = (byte)b;
        }

        public override void Write(byte[] b)
        {
            Write(b, 0, b.Length);
        }

        /// <summary>
        /// Copies in pieces that fit the free chunk space and flushes each time the chunk fills;
        /// from an empty chunk, a 100000-byte write flushes 65536 bytes once and leaves 34464
        /// buffered.
        /// </summary>
        public override void Write(byte[] b, int off, int len)
        {
            int i = 0;
            while (i < len)
            {
                if (count >= chunk.Length)
                    FlushBuffer();
                int size = Math.Min(chunk.Length - count, len - i);
                SystemUtils.CopyElements(b, off, chunk, count, size);
                count += size;
                off += size;
                i += size;
            }
        }

        /// <summary>
        /// The echo stream gets the raw bytes and the output gets the decoded form; each chunk goes
        /// to the decoder in a separate call, and count is reset afterwards.
        /// </summary>
        private void FlushBuffer()
        {
            if (echoStream != null)
            {
                echoStream.Write(chunk, 0, count);
            }
            if (base64Decoder != null)
            {
                output.Write(base64Decoder.Decode(chunk, 0, count));
            }
            else if (qpDecoder != null)
            {
                output.Write(qpDecoder.Decode(chunk, 0, count));
            }
            else
            {
                output.Write(chunk, 0, count);
            }
            count = 0;
        }

        public override void Flush()
        {
            FlushBuffer();
            if (echoStream != null)
                echoStream.Flush();
            output.Flush();
        }

        /// <summary>
        /// Flush errors are swallowed so both streams still get closed; memory contents are
        /// captured before the output is closed.
        /// </summary>
        public override void Close()
        {
            try
            {
                Flush();
            }
            catch (Exception)
            {
            }
            if (output is MemoryOutputStream)
            {
                result = ((MemoryOutputStream)output).ToArray();
            }
            if (echoStream != null)
                echoStream.Close();
            output.Close();
        }

        public byte[] GetResultBytes()
        {
            return result;
        }

        public String GetContentType()
        {
            return contentType;
        }

        public String GetFileName()
        {
            return partFileName;
        }

        public String GetUniquePath()
        {
            return this.uniquePath;
        }

        private String GetFileNameParameter(String str)
        {
            return GetHeaderParameter(str, "filename");
        }

        /// <summary>
        /// Drops everything through the first semicolon when one appears after position 0 and
        /// parses the rest as parameters, so attachment; filename=a.edi is searched for the named
        /// attribute; a value without a semicolon is parsed whole.
        /// </summary>
        private String GetHeaderParameter(String str, String attribute)
        {
            int semi = str.IndexOf(";", StringComparison.Ordinal);
            if (semi > 0)
            {
                str = StringHelper.Substring(str, semi + 1);
            }
            return MimeParameter.GetParameterValue(MimeParameter.ParseParameters(str), attribute);
        }

        /// <summary>
        /// Tries the plain name first, then -duplicate-1, -duplicate-2 and so on before the
        /// extension, e.g. inv.x12 then inv-duplicate-1.x12; a name counts as taken if it exists or
        /// CreateNewFile fails.
        /// </summary>
        private String ReserveUniquePath(String nameBase, String ext)
        {
            String tname = nameBase + ext;
            FilePath df = new FilePath(tname);
            if (!df.Exists() && df.CreateNewFile())
                return tname;
            for (int i = 1; i <= int.MaxValue; ++i)
            {
                tname = nameBase + "-duplicate-" + i + ext;
                df = new FilePath(tname);
                if (!df.Exists() && df.CreateNewFile())
                    break;
            }
            return tname;
        }

        /// <summary>
        /// Keeps only the text after the last slash or backslash and deletes the characters ? &lt;
        /// &gt; : * | and the double quote, e.g. C:\in\a?b.edi becomes ab.edi.
        /// </summary>
        private String SanitizeFileName(String os)
        {
            TextBuffer gfb = new TextBuffer();
            gfb.SetText(os);
            int lastBackSlash = gfb.LastIndexOf('\\');
            int lastSlash = gfb.LastIndexOf('/');
            int lastPath = lastBackSlash > lastSlash ? lastBackSlash : lastSlash;
            if (lastPath >= 0)
            {
                gfb.RemoveStart(lastPath + 1);
            }
            gfb.Replace("?", "");
            gfb.Replace("<", "");
            gfb.Replace(">", "");
            gfb.Replace(":", "");
            gfb.Replace("*", "");
            gfb.Replace("|", "");
            gfb.Replace("\"", "");
            return gfb.GetText();
        }


    }
}
