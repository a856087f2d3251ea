/*
 * Compresses one file or stream into an archive with LzwCodec, or decompresses an archive back to
 * a file, reporting progress to a StreamReporter. StartTimeoutClock reads inputStream or the file
 * named by fileName and writes to outputStream or archiveFileName; GetRecordFile reads
 * archiveStream or archiveFileName and writes to fileName. Each run raises RaiseOperationStarting,
 * which can cancel it, and RaiseOperationEnded, while operationState marks compressing (2) or
 * decompressing (3). IsReady returns the fields to their defaults.
 */
using System;
using System.IO;

namespace Ixvazo
{

    #region TarStream


    internal sealed class TarStream : ArchiveComponentBase, IChunkSink
    {

        /// <summary>
        /// Compression source when set; otherwise StartTimeoutClock opens fileName.
        /// </summary>
        private ByteStream2 inputStream;
        private string fileComment = "";
        /// <summary>
        /// Path of the uncompressed file: the input when compressing, the output when
        /// decompressing.
        /// </summary>
        private string fileName = "";
        /// <summary>
        /// Bytes given to LoadStream, returned by GetCommentBytes.
        /// </summary>
        private byte[] inputData = SecurityProvider.EmptyBytes;

        /// <summary>
        /// Only a StreamReporter is kept as eventHandler; any other object is ignored.
        /// </summary>
        public TarStream(object f, object n) : base(n)
        {
            if (f is StreamReporter)
            {
                eventHandler = (StreamReporter)f;
            }
        }

        public void WriteChunk(byte[] f, int n, int t)
        {
            ReportProgress(f, t, archiveFileName, bytesProcessed);
        }

        public string GetSyncLock()
        {
            return fileName;
        }

        /// <summary>
        /// Rejected only while compressing (operationState 2); separators are converted to the
        /// native form before storing.
        /// </summary>
        public void SetHashAlgorithm(string f)
        {
            if (operationState == 2)
            {
                ThrowError(125, "Component is busy.");
            }

            fileName = ToNativeSeparators(f);
        }

        public void LoadFromBytesArchive(byte[] f)
        {
            if (GetConfiguration())
            {

                ThrowError(125, "Component is busy.");
            }

            GetCharsetModeValue();

            LoadArchiveBytes(f);
            archiveFileName = "";


        }



        /// <summary>
        /// Wraps the bytes as the compression source and keeps them for GetCommentBytes.
        /// </summary>
        public void LoadStream(byte[] f)
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            GetCharsetModeValue();

            ByteStream2 n = new ByteArrayDataSource(f);
            inputData = f;
            SetSourceStreamTarget(n);

        }

        /// <summary>
        /// Returns an empty array instead of null.
        /// </summary>
        public byte[] GetCommentBytes()
        {
            if (inputData == null)
            {
                return SecurityProvider.EmptyBytes;
            }

            return inputData;
        }

        /// <summary>
        /// A property given no value returns its current value; otherwise it is set and "" is
        /// returned. FileComment is only stored and read back here.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty f)
        {
            if (f.IsNamed("writetoprogressevent"))
            {

                if (f.IsValueless())
                {
                    return IsStreamEnabled().ToString();
                }

                SetStreamEnabled(f.GetBooleanValue());
                return "";

            }
            if (f.IsNamed("FileComment"))
            {
                if (f.IsValueless())
                {
                    return fileComment;
                }
                fileComment = f.GetRawValue();
                return "";
            }
            return base.ApplyConfigProperty(f);
        }

        /// <summary>
        /// True when the last character is '/' or '\'; an empty name returns false.
        /// </summary>
        protected internal bool IsDirectoryName(string f)
        {
            if (f.Length == 0)
            {
                return false;
            }

            char n = f[f.Length - 1];
            return n == '/' || n == '\\';
        }

        public void SetSourceStreamTarget(ByteStream2 f)
        {
            inputStream = f;
        }

        /// <summary>
        /// Sets archiveStream, which GetRecordFile reads from.
        /// </summary>
        public void SetOutputStreamTarget(ByteStream2 f)
        {
            archiveStream = f;
        }

        /// <summary>
        /// Sets outputStream, where StartTimeoutClock writes.
        /// </summary>
        public void SetBaseStream(ByteStream2 f)
        {
            outputStream = f;
        }

        /// <summary>
        /// Compresses the input into the archive; a handler can cancel before any stream is opened.
        /// </summary>
        public void StartTimeoutClock()
        {
            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            bool[] f = new[] { false };
            RaiseOperationStarting(0, f);
            if (f[0])
            {
                return;
            }



            ByteStream2 n = outputStream;
            if (n == null)
            {
                try
                {
                    n = new FileOutputStream(archiveFileName);
                }
                catch (IOException)
                {
                    // Open failures become PgpException 112 for the archive and 111 for the
                    // source.
                    throw new PgpException(112, "Unable to write to specified archive file.");
                }
            }

            ByteStream2 t = inputStream;
            if (t == null)
            {
                try
                {
                    t = new FileInputStream(fileName);
                }
                catch (IOException)
                {
                    throw new PgpException(111, "File " + fileName + " not found.");
                }
            }

            try
            {
                operationState = 2;
                // Available() of the input supplies totalSize for progress.
                totalSize = t.Available();







                LzwCodec.CompressStream(t, n, eventHandler, totalSize);


                RaiseOperationEnded(0);

                WaitForTimeout(0);

                return;
            }
            catch (IOException aa)
            {
                throw new PgpException(150, aa.Message);
            }
            finally
            {
                operationState = 1;
                try
                {
                    // The output is closed when it was opened here or closeStreamAfterCompress is
                    // set; the input is always closed, close errors are ignored, and
                    // operationState returns to 1.
                    if (closeStreamAfterCompress || outputStream == null)
                    {
                        if (n != null)
                        {
                            n.Close();
                        }
                    }
                    if (t != null)
                    {
                        t.Close();
                    }

                }
                catch (IOException)
                {
                }


            }
        }

        /// <summary>
        /// Decompresses the archive. With writeToFile on and no fileName, the output name comes
        /// from the archive name: "data.Z" gives "data", any other name gains ".uncompressed".
        /// </summary>
        public void GetRecordFile()
        {

            abortRequested = false;

            if (GetConfiguration())
            {
                ThrowError(125, "Component is busy.");
            }

            if (archiveStream == null && archiveFileName.Equals(""))
            {
                ThrowError(119, "A valid archive stream or filename must be specified.");
            }

            if (writeToFile && fileName.Length == 0)
            {

                string t = GetFileNameOnly(archiveFileName);
                if (t.EndsWith(".Z", StringComparison.Ordinal))
                {
                    t = StringHelper.Substring(t, 0, t.LastIndexOf(".Z", StringComparison.Ordinal));
                }
                else
                {
                    t += ".uncompressed";
                }
                fileName = fileName.Length == 0 ? t : fileName;

            }




            ByteStream2 f = archiveStream;
            // n stays null when writeToFile is off, so LzwCodec receives no output stream.
            ByteStream2 n = null;

            try
            {
                if (f == null)
                {
                    f = new FileInputStream(archiveFileName);
                }
                if (writeToFile)
                {
                    // EnsureDirectory runs before the output file is opened.
                    EnsureDirectory(fileName);

                    n = new FileOutputStream(fileName);

                }



            }
            catch (IOException ad)
            {
                throw new PgpException(ad);
            }

            try
            {
                operationState = 3;
                bool[] aa = new[] { false };
                // The streams are already open here, so a cancelled run still closes them in
                // finally.
                RaiseOperationStarting(0, aa);
                if (aa[0])
                {
                    return;
                }
                totalSize = f.Available();





                LzwCodec.DecompressStream(f, n, eventHandler, totalSize);

                RaiseOperationEnded(0);

                WaitForTimeout(0);

                return;
            }
            catch (IOException ae)
            {
                throw new PgpException(ae);
            }
            finally
            {
                // Both streams are closed, including a caller-supplied archiveStream, and
                // operationState returns to 0.
                operationState = 0;
                try
                {
                    if (f != null)
                    {
                        f.Close();
                    }
                    if (n != null)
                    {
                        n.Close();
                    }

                }
                catch (IOException)
                {
                }

            }
        }

        /// <summary>
        /// Resets file names, flags and loaded data to their defaults; ParseLong("") is called as
        /// part of the reset.
        /// </summary>
        public void IsReady()
        {
            SetArchiveFile("");
            SetOverwriteAll(false);
            SetStreamEnabled(false);
            ParseLong("");
            abortRequested = false;
            inputStream = null;
            inputData = SecurityProvider.EmptyBytes;
            fileName = "";
            fileComment = "";
        }


        protected internal override void CloseArchive()
        {
        }
    }


    #endregion
}
