/*
 * Passes a source stream through while computing a digest (MIC) over a header text followed by
 * every byte read. The constructor hashes the header and preloads it into the buffer, so readers
 * see it before the source data. FillBuffer refills from the source and hashes each chunk. At the
 * end of the source, FinishRecording finalizes the digest once and, if SetMdnData supplied a file
 * name, writes an XML record holding the MIC. GetDigest, GetDigestBytes and GetMic have a value
 * only after the stream has been read to its end.
 */
using System;
using System.IO;

namespace Ixvazo
{
    internal sealed class MicCalculatingStream : ByteStream2
    {
        /// <summary>
        /// Hash selector: 1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6 sha-512. Any other
        /// value leaves hash null, so no digest is produced.
        /// </summary>
        private int digestAlgorithm;

        /// <summary>
        /// The bytes from position up to length-1 of buffer are unread; a length of 0 or less after
        /// a refill marks the end of data.
        /// </summary>
        private int position;

        private int length;

        private bool finished;

        private byte[] digest;

        private ByteStream2 source;

        private HashComputer hash;

        private byte[] buffer = new byte[65536];

        private string mdnFileName = "";

        private string mdnOptions = "";

        private string mdnDirectory = "";

        private string customData = "";

        public MicCalculatingStream(ByteStream2 stream, string message, int algorithm)
        {
            source = stream;
            digestAlgorithm = algorithm;
            InitializeDigest();
            // Makes a non-empty header end with a blank line: "X: y" gets "\r\n\r\n" and "X:
            // y\r\n" gets one more "\r\n". Text already ending in "\r\n\r\n", and empty text, are
            // left alone.
            if (message.Length > 0 && !message.EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                message = ((!message.EndsWith("\r\n", StringComparison.Ordinal)) ? (message + "\r\n\r\n") : (message + "\r\n"));
            }

            byte[] header = StringHelper.GetBytes(message);
            UpdateDigest(header);
            // The header bytes are both hashed and served as the first bytes read.
            SystemUtils.CopyElements(header, 0, buffer, 0, header.Length);
            length = header.Length;
        }

        public void SetMdnData(string fileName, string originalMdnOptions, string directory, string data)
        {
            mdnFileName = fileName;
            mdnOptions = originalMdnOptions;
            mdnDirectory = directory;
            customData = data;
        }

        public byte[] GetDigest()
        {
            return digest;
        }

        /// <summary>
        /// Returns the Base64 form of the digest, or null while no digest exists.
        /// </summary>
        public byte[] GetDigestBytes()
        {
            if (digest != null)
            {
                return StringHelper.EncodeBase64(digest, false);
            }

            return null;
        }

        /// <summary>
        /// Refills when the window is used up and returns -1 once the source yields nothing more;
        /// later calls ask the source again.
        /// </summary>
        public override int ReadByte()
        {
            if (position >= length)
            {
                FillBuffer();
            }

            if (length <= 0)
            {
                return -1;
            }

            return buffer[position++] & 0xFF;
        }

        public override int Read(byte[] array)
        {
            return Read(array, 0, array.Length);
        }

        /// <summary>
        /// Returns -1 only if not even the first byte is available. Otherwise it returns the number
        /// copied, which can be less than count when the source ends.
        /// </summary>
        public override int Read(byte[] array, int index, int count)
        {
            int first = ReadByte();
            if (first == -1)
            {
                return -1;
            }

            array[index] = (byte)first;
            int total = 1;
            while (total < count)
            {
                if (position >= length)
                {
                    FillBuffer();
                }

                if (length <= 0)
                {
                    break;
                }

                int chunk = Math.Min(count - total, length - position);
                DictionaryHelper.Copy(buffer, position, array, index + total, chunk);
                total += chunk;
                position += chunk;
            }

            return total;
        }

        public override int Available()
        {
            return source.Available();
        }

        public override void Close()
        {
            source.Close();
        }

        private void FillBuffer()
        {
            // The whole buffer is overwritten, so a refill happens only after every earlier byte,
            // header included, has been read.
            length = source.Read(buffer, 0, buffer.Length);
            position = 0;
            // The end of the source finalizes the digest, so only bytes already passed through
            // FillBuffer are part of the MIC.
            if (length <= 0)
            {
                FinishRecording();
                return;
            }

            UpdateDigest(buffer, 0, length);
        }

        private void InitializeDigest()
        {
            try
            {
                // MD5 is chosen only when FIPS-compliant mode is off; under FIPS, value 2 leaves
                // hash null. Errors while creating the hash become code 220.
                if (digestAlgorithm == 2 && !SecurityProvider.FipsCompliantEnabled)
                {
                    hash = new HashComputer("md5");
                }
                else if (digestAlgorithm == 1)
                {
                    hash = new HashComputer("sha1");
                }
                else if (digestAlgorithm == 4)
                {
                    hash = new HashComputer("sha-256");
                }
                else if (digestAlgorithm == 5)
                {
                    hash = new HashComputer("sha-384");
                }
                else if (digestAlgorithm == 6)
                {
                    hash = new HashComputer("sha-512");
                }
                else if (digestAlgorithm == 3)
                {
                    hash = new HashComputer("sha-224");
                }

                if (hash != null)
                {
                    hash.InitializeHash();
                }
            }
            catch (Exception ex)
            {
                throw new PgpException(ErrorCodes.ErrorCode220, "Unknown crypto error: " + PgpException.GetMessage(ex));
            }
        }

        private void UpdateDigest(byte[] data)
        {
            if (hash != null)
            {
                hash.AppendBytes(data);
            }
        }

        private void UpdateDigest(byte[] buf, int ofs, int cnt)
        {
            if (hash != null)
            {
                hash.AppendBytes(buf, ofs, cnt);
            }
        }

        private void FinishRecording()
        {
            // Guarded by finished, so repeated end-of-stream reads finalize the digest and write
            // the file only once.
            if (!finished)
            {
                finished = true;
                if (hash != null)
                {
                    digest = hash.FinishHash();
                }

                // The record is written only when SetMdnData gave a non-empty file name. The MIC
                // comes from GetMic and so includes its algorithm suffix and trailing CRLF. The
                // option and custom text are inserted as given.
                if (!mdnFileName.Equals(""))
                {
                    TextBuffer2 text = new TextBuffer2();
                    text.AppendText("<AsyncMDNVerificationData>\n");
                    text.AppendText("<OriginalContentMIC>" + GetMic() + "</OriginalContentMIC>\n");
                    text.AppendText("<OriginalMDNOptions>" + mdnOptions + "</OriginalMDNOptions>\n");
                    if (!StringHelper.IsEmpty(customData))
                    {
                        text.AppendText("<CustomData>" + customData + "</CustomData>\n");
                    }

                    text.AppendText("</AsyncMDNVerificationData>\n");
                    FilePath path = new FilePath(mdnFileName, mdnDirectory);
                    byte[] bytes = StringHelper.GetBytes(text.ToText());
                    FileOutputStream output = null;
                    try
                    {
                        output = new FileOutputStream(path);
                        output.bJ(bytes, 0, bytes.Length);
                    }
                    catch (IOException ex)
                    {
                        // Write errors become PgpException code 614; IOExceptions raised in the
                        // finally block are ignored.
                        throw new PgpException(ex, ErrorCodes.ErrorCode614, PgpException.GetMessage(ex));
                    }
                    finally
                    {
                        try
                        {
                            if (output != null)
                            {
                                output.ou();
                            }
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the Base64 digest followed by ", ", the algorithm name and CRLF, for example
        /// "&lt;base64&gt;, sha-256\r\n". Returns an empty string while no digest exists.
        /// </summary>
        public string GetMic()
        {
            string text = "";
            if (digest != null)
            {
                text += StringHelper.GetString(GetDigestBytes());
                if (digestAlgorithm == 2)
                {
                    text += ", md5\r\n";
                }
                else if (digestAlgorithm == 1)
                {
                    text += ", sha1\r\n";
                }
                else if (digestAlgorithm == 4)
                {
                    text += ", sha-256\r\n";
                }
                else if (digestAlgorithm == 5)
                {
                    text += ", sha-384\r\n";
                }
                else if (digestAlgorithm == 6)
                {
                    text += ", sha-512\r\n";
                }
                else if (digestAlgorithm == 3)
                {
                    text += ", sha-224\r\n";
                }
            }

            return text;
        }
    }
}
