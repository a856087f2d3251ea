/*
 * Feeds XML text from one chosen source into the inherited parser and writes what the parser
 * reports to the configured outputs. WriteFromSources or WriteString supplies the text, CopyInput
 * may mirror it, and WriteBuffer passes the characters to WriteChars, finishing the run on a chunk
 * marked last. Parser callbacks become numbered events that pass through the overridable
 * DispatchEvent, DispatchDefault and WriteDefault to WriteToOutputs. That method writes to an
 * output stream, a config store, an output file or an in-memory buffer, and feeds the optional
 * progress sink. FinishWrite closes the output file and resets the character count, so an instance
 * can run again.
 */
using System;
using System.Text;
using System.IO;


namespace Ixvazo
{

    internal class XmlOutputWriter : XmlCryptoUtilities
    {
        /// <summary>
        /// Passed to the progress sink with each write and at finish; CloseTagNode sets it to -1.
        /// </summary>
        private int level;
        /// <summary>
        /// When false, WriteToOutputs writes nothing, though the progress sink is still fed.
        /// </summary>
        private bool enabled;
        /// <summary>
        /// When true, text sent to an output stream or file is also kept in outputText.
        /// </summary>
        private bool buffering;
        /// <summary>
        /// When true, CopyInput mirrors input even without an inputPath. It is read back through
        /// GetIgnoreBadAttributePrefixes.
        /// </summary>
        private bool streaming;
        /// <summary>
        /// Read back through GetConfiguration; when true, WriteToOutputs may open an output file
        /// that already exists.
        /// </summary>
        private bool overwrite;
        /// <summary>
        /// Counts the characters passed to WriteChars in the current run; a value of zero marks the
        /// first chunk for byte order mark removal.
        /// </summary>
        private long charCount;
        private IIndexWriter2 progressSink;
        protected internal ByteStream2 InputStream;
        protected internal ByteStream2 OutputStream;
        /// <summary>
        /// Opened on the first write to outputFile and kept open across writes until
        /// CloseOutputWriter.
        /// </summary>
        private ByteStream2 outputFileStream;
        /// <summary>
        /// Opened on the first mirrored chunk, and dropped after the last chunk or on a write
        /// error.
        /// </summary>
        private ByteStream2 copyFileStream;
        private TextBuffer inputPath = new TextBuffer();
        private TextBuffer inputFile = new TextBuffer();
        private TextBuffer outputFile = new TextBuffer();
        private TextBuffer inputText = new TextBuffer();
        private TextBuffer outputText = new TextBuffer();

        public XmlOutputWriter(object runtimeptr, object parent)
            : base(runtimeptr, parent)
        {
            try
            {
                CloseTagNode();
            }
            catch (PgpException)
            { }
        }

        public void SetInputStream(ByteStream2 stream)
        {
            InputStream = stream;
        }

        public void SetOutputStream(ByteStream2 stream)
        {
            OutputStream = stream;
        }

        private void ReadStream(ByteStream2 stream)
        {
            int count = 0;
            try
            {
                // Decodes with the encoding named by GetEncodingName and reads chunks of up to
                // 4096 characters, each mirrored by CopyInput before it is parsed.
                StreamReader reader = new StreamReader(stream, Encoding.GetEncoding(GetEncodingName()));
                char[] buffer = new char[4096];
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    CopyInput(new string(buffer, 0, count), false);
                    WriteBuffer(buffer, count, false);
                }
                // An empty final call releases the mirror file and makes WriteBuffer run
                // FinishWrite.
                CopyInput("", true);
                WriteBuffer(buffer, 0, true);
            }
            catch (IOException e)
            {
                // I/O failures surface as PgpException code 305.
                throw new PgpException(e, 305, PgpException.GetMessage(e));
            }
        }

        /// <summary>
        /// Accessors pair with fields by body rather than name: GetContext and DigestNameToIndex
        /// use inputFile, GetSyncLock and ApplyConfig use outputFile, GetPosition2 and
        /// SetBufferedOutput use inputText, GetOutputText and SetOutputText use outputText, and
        /// IsPlatformSecurityEnabled and SetInputPath use inputPath.
        /// </summary>
        public string GetContext()
        {
            return inputFile.GetText();
        }

        public string GetSyncLock()
        {
            return outputFile.GetText();
        }

        public string GetPosition2()
        {
            return inputText.GetText();
        }

        public string GetOutputText()
        {
            return outputText.GetText();
        }

        public string IsPlatformSecurityEnabled()
        {
            return inputPath.GetText();
        }

        public int GetLevel()
        {
            return level;
        }

        public bool IsWindowsPlatform()
        {
            return enabled;
        }

        public bool IsBuffering()
        {
            return buffering;
        }

        public bool GetIgnoreBadAttributePrefixes()
        {
            return streaming;
        }

        public bool GetConfiguration()
        {
            return overwrite;
        }

        public long GetCharCount()
        {
            return charCount;
        }

        public void DigestNameToIndex(string value)
        {
            inputFile.SetText(value);
        }

        public void ApplyConfig(string value)
        {
            outputFile.SetText(value);
        }

        public void SetBufferedOutput(string value)
        {
            inputText.SetText(value);
        }

        public void SetOutputText(string value)
        {
            outputText.SetText(value);
        }

        public void SetInputPath(string value)
        {
            inputPath.SetText(value);
        }

        public void SetLevel(int value)
        {
            level = value;
        }

        public void SetEnabled(bool value)
        {
            enabled = value;
        }

        public void SetBuffering(bool value)
        {
            buffering = value;
        }

        public void SetStreaming(bool value)
        {
            streaming = value;
        }

        public void SetOverwrite(bool value)
        {
            overwrite = value;
        }

        public void SetProgressSink(IIndexWriter2 sink)
        {
            progressSink = sink;
        }

        public void WriteString(string text, bool last)
        {
            // The caller marks the final chunk with last; until then the run stays open.
            CopyInput(text, last);
            ParseText(text, GetLength(text), last);
        }

        public void WriteFromSources()
        {
            IConfigStore config;
            // Only the first available source is read: a stream with data, then the config store,
            // then inputPath, inputFile and finally inputText. When none is available, nothing is
            // parsed and FinishWrite is not reached.
            if (InputStream != null)
            {
                int available = -1;
                try
                {
                    // If op throws an IOException, available stays at -1 and the stream is
                    // skipped.
                    available = InputStream.op();
                }
                catch (IOException)
                { }
                if (available > 0)
                {
                    ReadStream(InputStream);
                    return;
                }
            }

            config = base.GetContext();
            // Reads from the config store only while its cache flag is off. ReadFromConfig turns
            // the flag on, so a later call moves on to the file and text sources.
            if (config != null && config.GetReadProgressEvent() && !config.GetCacheEnabled())
            {
                ReadFromConfig();
                return;
            }

            if (inputPath.GetLength() > 0)
            {
                ParseFile(inputPath.GetText());
                return;
            }

            if (inputFile.GetLength() > 0)
            {
                ParseFile(inputFile.GetText());
                return;
            }

            if (inputText.GetLength() > 0)
                ParseText(inputText.GetText(), inputText.GetLength(), true);
        }

        public void CopySettingsFrom(XmlOutputWriter other)
        {
            // other is typed as XmlOutputWriter, so these non-virtual calls read its input stream,
            // inputPath, inputFile and inputText even when other is a NamespaceWriter with members
            // of the same names. Output settings are not copied.
            SetInputStream(other.InputStream);
            SetInputPath(other.IsPlatformSecurityEnabled());
            DigestNameToIndex(other.GetContext());
            SetBufferedOutput(other.GetPosition2());
        }

        public override void CloseTagNode()
        {
            // Only parser options and run state are reset; streams, file names, streaming and
            // overwrite keep their values. base.SetBuffering calls the inherited method, not this
            // class's setter for the buffering field, which is cleared below.
            base.CloseTagNode();
            SetTreatEntityAsText(true);
            base.SetBuffering(true);
            SetCacheContent(true);
            level = -1;
            enabled = true;
            buffering = false;
            charCount = 0L;
            progressSink = null;
            Context = null;
        }

        private void ParseText(string text, int length, bool last)
        {
            WriteBuffer(text.ToCharArray(), length, last);
        }

        private void ParseFile(string path)
        {
            int count = 0;
            TextReader reader = null;
            try
            {
                // File input is not mirrored through CopyInput, unlike stream and config input.
                // The reader is closed in the finally block, and errors from closing it are
                // ignored.
                reader = DictionaryHelper.CreateTextReader((ByteStream2)new DecodingStream(new FileInputStream(path)), GetEncodingName());
                char[] buffer = new char[10000];
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    WriteBuffer(buffer, count, false);
                    ThrowPendingErrors();
                }
                WriteBuffer(buffer, 0, true);
            }
            catch (IOException e)
            {
                // Read failures become PgpException code 303.
                throw new PgpException(e, 303, "Could not parse XML file: " + PgpException.GetMessage(e));
            }
            finally
            {
                if (reader != null)
                {
                    try
                    {
                        reader.Close();
                    }
                    catch (IOException)
                    { }
                }
            }
        }

        private void ReadFromConfig()
        {
            IConfigStore config = base.GetContext();
            if (config == null)
                return;

            bool[] done = new bool[2];
            done[0] = false;
            // done is local and only passed to ReportCurrentProgress, so the loop ends only after
            // that call sets done[0]. The chunk fetched in that same pass is still parsed.
            while (!done[0])
            {
                config.WriteOutput("");
                config.ReportCurrentProgress(-1, 1, done);
                string chunk = config.GetOutputText2();
                CopyInput(chunk, false);
                ParseText(chunk, GetLength(chunk), false);
            }
            // Marks the config input as consumed so WriteFromSources does not read it again; the
            // empty last call then finishes the run.
            config.SetCacheEnabled(true);
            CopyInput("", true);
            ParseText("", 0, true);
        }

        private void CopyInput(string text, bool last)
        {
            // Mirroring happens only when streaming is on or inputPath is set. The target is
            // inputPath, else inputFile; when neither is named, the text is appended to inputText
            // instead.
            if (streaming || inputPath.GetLength() > 0)
            {
                string path = inputPath.GetLength() > 0 ? inputPath.GetText() : inputFile.GetText();
                if (GetLength(path) > 0)
                {
                    try
                    {
                        if (copyFileStream == null)
                            copyFileStream = new FileOutputStream(path);

                        copyFileStream.kG(StringHelper.ToByteArray(text));
                        copyFileStream.hA();
                        // After the last chunk the stream is dropped, so a new run creates a fresh
                        // one; exceptions from ou are ignored.
                        if (last && copyFileStream != null)
                        {
                            try
                            {
                                copyFileStream.ou();
                            }
                            catch (Exception)
                            { }
                            copyFileStream = null;
                        }
                    }
                    catch (Exception e)
                    {
                        // On a write error the stream is dropped and the error is rethrown as
                        // PgpException code 607, naming the path.
                        try
                        {
                            copyFileStream.ou();
                        }
                        catch (Exception)
                        { }
                        copyFileStream = null;
                        throw new PgpException(607, FormatTwo("Failed to write XML to file \"{0}\": {1}.", path, PgpException.GetMessage(e)));
                    }
                }
                else
                {
                    inputText.Add(text);
                }
            }
        }

        public override void OnText(string text)
        {
            // The cast binds the call to XmlStreamParser's GetSyncLock rather than this class's
            // accessor of the same name, which returns the output file name.
            DispatchEvent(0, ((XmlStreamParser)this).GetSyncLock(), text, null, null);
        }

        /// <summary>
        /// The namespace, entity and token callbacks produce no output events.
        /// </summary>
        public override void OnNamespace(string prefix, string uri)
        {
        }

        public override void OnNamespaceEnd(string prefix)
        {
        }

        public override void OnWhitespace(string text)
        {
            DispatchEvent(4, ((XmlStreamParser)this).GetSyncLock(), text, null, null);
        }

        public override void OnEntity(string name, TextBuffer2 value)
        {
        }

        public override void OnStartTag(string name, string szarg1, string szarg2, bool isEmpty)
        {
            DispatchEvent(1, ((XmlStreamParser)this).GetSyncLock(), name, szarg1, szarg2);
        }

        public override void OnEndTag(string name, string szarg1, string szarg2, bool isEmpty)
        {
            DispatchEvent(2, ((XmlStreamParser)this).GetSyncLock(), name, szarg1, szarg2);
        }

        public override void OnDeclaration(string text)
        {
            DispatchEvent(5, ((XmlStreamParser)this).GetSyncLock(), text, null, null);
        }

        public override void OnComment(string text)
        {
            DispatchEvent(3, ((XmlStreamParser)this).GetSyncLock(), text, null, null);
        }

        public override void OnCData(string name, string text)
        {
            DispatchEvent(6, ((XmlStreamParser)this).GetSyncLock(), name, text, null);
        }

        public override void OnDocType(string text)
        {
            DispatchEvent(7, ((XmlStreamParser)this).GetSyncLock(), text, null, null);
        }

        public override void WriteTokenCode(int code, string text)
        {
        }

        /// <summary>
        /// Subclasses override this to filter events; here every event is passed on unchanged.
        /// </summary>
        protected internal virtual void DispatchEvent(int nCase, string szOutLine, string szName, string szarg1, string szarg2)
        {
            DispatchDefault(nCase, szOutLine, szName, szarg1, szarg2);
        }

        protected internal virtual void DispatchDefault(int nCase, string szOutLine, string szName, string szarg1, string szarg2)
        {
            // Only szOutLine is written, so the output text does not depend on the event code or
            // the other arguments.
            WriteDefault(nCase, szOutLine);
        }

        protected internal virtual void WriteBuffer(char[] buffer, int length, bool last)
        {
            int offset = 0;
            // A byte order mark is stripped only from the first chunk of a run, while charCount is
            // still 0. For example, a first chunk of 5 characters starting with U+FEFF is written
            // from offset 1 with length 4, leaving charCount at 4. The length check keeps
            // buffer[0] from being read for an empty chunk.
            if (charCount == 0L && length > 0 && buffer[0] == '\uFEFF')
            {
                offset++;
                length--;
            }
            charCount += length;
            WriteChars(buffer, offset, length);
            if (last)
                FinishWrite();
        }

        protected internal virtual void WriteDefault(int nCase, string text)
        {
            WriteToOutputs(text);
        }

        protected internal virtual void FinishWrite()
        {
            FinishParsing();
            // Closing the output also resets charCount, so the next run strips a byte order mark
            // again.
            CloseOutputWriter();
            IConfigStore config = base.GetContext();
            // The end of output is reported once, with done true and empty text. Clearing the
            // validate flag makes later runs skip this report until the flag is set again.
            if (config != null && config.GetWriteProgressEvent() && config.GetValidateInput())
            {
                bool[] done = new bool[2];
                done[0] = true;
                config.SetInputText("");
                config.ReportCurrentProgress(-1, 2, done);
                config.SetValidateInput(false);
            }
            if (progressSink != null)
                progressSink.FinishProcessor(level);
        }

        protected internal void CloseOutputWriter()
        {
            // Exceptions from ou are ignored; charCount is reset even when no file is open.
            if (outputFileStream != null)
            {
                try
                {
                    outputFileStream.ou();
                }
                catch (Exception)
                { }
                outputFileStream = null;
            }
            charCount = 0L;
        }

        protected internal void WriteToOutputs(string text)
        {
            if (enabled)
            {
                IConfigStore config;
                // An OutputStream takes all text and returns early, skipping the config report,
                // the file and the progress sink. Otherwise the config store is told of each
                // piece, and the text goes to outputFile if one is named, or to outputText.
                if (OutputStream != null)
                {
                    try
                    {
                        OutputStream.kG(StringHelper.ToByteArray(text));
                        OutputStream.hA();
                    }
                    catch (Exception e)
                    {
                        // Stream write failures become PgpException code 607.
                        throw new PgpException(607, FormatOne("Failed to write XML to output stream \"{0}\".", PgpException.GetMessage(e)));
                    }
                    if (buffering)
                        outputText.Add(text);
                    return;
                }

                config = base.GetContext();
                if (config != null && config.GetWriteProgressEvent() && config.GetValidateInput())
                {
                    bool[] done = new bool[2];
                    done[0] = false;
                    config.SetInputText(text);
                    config.ReportCurrentProgress(-1, 2, done);
                }

                if (outputFile.GetLength() > 0)
                {
                    // The existence check runs only before the file is opened, so later pieces of
                    // the same run go to the stream already open. With overwrite off, an existing
                    // file stops the first write with code 111.
                    if (outputFileStream == null && !GetConfiguration() && new FilePath(outputFile.GetText()).Exists())
                        throw new PgpException(111, "OutputFile already exists and Overwrite is False.");

                    try
                    {
                        if (outputFileStream == null)
                            outputFileStream = new FileOutputStream(outputFile.GetText());

                        outputFileStream.kG(StringHelper.ToByteArray(text));
                        outputFileStream.hA();
                    }
                    catch (Exception e)
                    {
                        // Closes and drops the file stream before rethrowing as code 607, so the
                        // next write opens it again and repeats the existence check.
                        CloseOutputWriter();
                        throw new PgpException(607, FormatTwo("Failed to write XML to file \"{0}\": {1}.", outputFile.GetText(), PgpException.GetMessage(e)));
                    }
                    if (buffering)
                        outputText.Add(text);
                }
                else
                {
                    // With no stream or file, the text always accumulates in outputText, whatever
                    // buffering says.
                    outputText.Add(text);
                }
            }

            // Reached whenever no OutputStream is set, even with enabled false.
            if (progressSink != null)
                progressSink.FeedProcessor(level, text);
        }
    }

}
