/*
 * Ties an XmlStreamParser and an XmlStreamWriter into one session: input is fed to the parser,
 * output goes through the writer, and events are forwarded to an optional ICommandSender.
 * ParseInput takes its source from inputFile first, then a caller-set input stream, then the
 * inputData string. Writing is set up lazily: every write method first calls EnsureWriterReady,
 * which applies outputFile, outputStream, Overwrite and the declaration once, until FlushOutput
 * clears the flag. Named configuration goes through ApplyConfigProperty, where a property with no
 * value reads the setting and a property with a value changes it.
 */
using System.IO;
using System.Text;

namespace Ixvazo
{
    internal sealed class SessionCore2 : SecurityProvider, ICommandReceiver, ITraceSink
    {
        private XmlStreamParser parser;
        private XmlStreamWriter writer;
        /// <summary>
        /// When false, EnsureWriterReady refuses to start writing if outputFile already exists.
        /// </summary>
        private bool overwrite;
        /// <summary>
        /// Per-run decision in ParseInput on whether to close the input stream. A file it opened
        /// itself is always closed; a caller's stream is closed only if closeInputStream is set.
        /// </summary>
        private bool closeInput;
        private ByteStream2 inputStream;
        private ByteStream2 outputStream;
        /// <summary>
        /// Set once EnsureWriterReady has configured the writer; FlushOutput clears it so the next
        /// write configures the writer again.
        /// </summary>
        private bool writerReady;
        /// <summary>
        /// Null unless the owner passed to the constructor implements ICommandSender; every Raise
        /// method checks it before calling.
        /// </summary>
        private ICommandSender sender;
        /// <summary>
        /// Starts with version "1.0", so a declaration is written by default for as long as
        /// includeXmlDeclaration stays true.
        /// </summary>
        private Credential declaration =new Credential();
        private string inputData = "";
        private StringBuilder outputData = new StringBuilder();
        private string inputFile = "";
        private string outputFile = "";
        /// <summary>
        /// Read by ParseInput for caller-supplied input streams and exposed as
        /// CloseInputStreamAfterProcess; Reset leaves it unchanged.
        /// </summary>
        private bool closeInputStream = true;
        /// <summary>
        /// Passed to the writer on setup and exposed as CloseStream or
        /// CloseOutputStreamAfterProcess; Reset leaves it unchanged.
        /// </summary>
        private bool closeOutputStream = true;
        private bool includeXmlDeclaration = true;

        public SessionCore2(
            object owner,
            object context)
            : base(context)
        {
            // Any other owner is accepted, but then every Raise call is dropped.
            if (owner is ICommandSender)
            {
                sender = (ICommandSender)owner;
            }
            parser = new XmlStreamParser(this, context);
            writer = new XmlStreamWriter(this, context);
            // A PgpException from the initial Reset is ignored, so construction itself does not
            // fail on it.
            try
            {
                Reset();
            }
            catch (PgpException)
            {}
        }

        /// <summary>
        /// The parser and writer are created by this session, so they are disposed with it, before
        /// the base class.
        /// </summary>
        public override void DisposeManaged(bool disposing)
        {
            parser.DisposeManaged(disposing);
            writer.DisposeManaged(disposing);
            base.DisposeManaged(disposing);
        }

        /// <summary>
        /// Reports the parser's build-DOM flag, the same flag that SetBuildDom changes.
        /// </summary>
        public bool GetSyncLock()
        {
            return parser.GetBuildDom();
        }

        public void SetBuildDom(bool value)
        {
            parser.SetBuildDom(value);
        }

        public string GetInputData()
        {
            return inputData;
        }

        public void SetInputData(string value)
        {
            inputData = value;
        }

        /// <summary>
        /// Decodes the bytes the writer returns as UTF-8 text.
        /// </summary>
        public string GetOutputData()
        {
            return StringHelper.DecodeUtf8(writer.StartTimeoutClock());
        }

        public void SetOutputData(string value)
        {
            outputData = new StringBuilder();
            outputData.Append(value);
        }

        public string GetInputFile()
        {
            return inputFile;
        }

        public void SetInputFile(string value)
        {
            inputFile = value;
        }

        public string IsReady()
        {
            return outputFile;
        }

        /// <summary>
        /// Sets the output file path that EnsureWriterReady checks and hands to the writer.
        /// </summary>
        public void ParseInt(string value)
        {
            outputFile = value;
        }

        public bool GetCharsetModeValue()
        {
            return overwrite;
        }

        public void SetOverwrite(bool value)
        {
            overwrite = value;
        }

        public bool GetNestingFlag()
        {
            return parser.GetNestingFlag();
        }

        public void SetNestingFlag(bool value)
        {
            parser.SetNestingFlag(value);
        }

        public int IsLegacyPlatformSecurity()
        {
            return parser.GetNodeIndex();
        }

        public ObjectList GetChildNodes()
        {
            return parser.GetChildNodes();
        }

        /// <summary>
        /// Always returns a new empty list, unrelated to parser state.
        /// </summary>
        public ObjectList GetEmptyList()
        {
            return new ObjectList();
        }

        public string GetValueText()
        {
            return parser.GetValueText();
        }

        public void SetValueText(string value)
        {
            if (StringHelper.IsEmpty(value))
            {
                return;
            }
            throw new PgpException(PlatformUnavailableError, "Not yet implemented.");
        }

        /// <summary>
        /// Returns the parser's current node object itself, not a copy.
        /// </summary>
        public XmlNode GetCurrentNode()
        {
            return parser.currentNode;
        }

        public string GetParentName()
        {
            return parser.GetParentName();
        }

        public string GetLastPath()
        {
            return parser.GetLastPath();
        }
        
        public void ParseIntLenient(string xpath)
        {
            parser.ExpectXPath(xpath);
        }

        public string GetPrefixText()
        {
            return parser.GetPrefixText();
        }

        public string GetDomText()
        {
            return parser.GetDomText();
        }

        public void SetDomText(string value)
        {
            if (StringHelper.IsEmpty(value))
            {
                return;
            }
            throw new PgpException(PlatformUnavailableError, "Not yet implemented.");
        }

        public string GetLocalName()
        {
            return parser.GetLocalName();
        }

        public void SetLocalName(string value)
        {
            if (StringHelper.IsEmpty(value))
            {
                return;
            }
            throw new PgpException(PlatformUnavailableError, "Not yet implemented.");
        }

        public string GetTextContent()
        {
            return parser.GetTextContent();
        }

        public void SetTextContent(string value)
        {
            if (StringHelper.IsEmpty(value))
            {
                return;
            }
            throw new PgpException(PlatformUnavailableError, "Not yet implemented.");
        }

        public ObjectList GetNamespaceList()
        {
            return parser.GetNamespaceList();
        }

        public ObjectList GetAttributeList()
        {
            return parser.GetAttributeList();
        }

        /// <summary>
        /// Returns the live object, so changing it alters what the next writer setup writes.
        /// </summary>
        public Credential GetDeclaration()
        {
            return declaration;
        }

        public void SetDeclaration(
            Credential value) {
            declaration = value;
        }

        /// <summary>
        /// Clears the input and output settings, resets parser and writer, and drops writerReady so
        /// the next write reconfigures. The declaration object is reset in place, so an instance
        /// given to SetDeclaration is reset too. The input and output streams and the two
        /// stream-closing settings stay as they were.
        /// </summary>
        public void Reset()
        {
            inputData = "";
            outputData = new StringBuilder();
            inputFile = "";
            outputFile = "";
            declaration.Reset();
            overwrite = false;
            closeInput = false;
            writerReady = false;
            includeXmlDeclaration = true;
            parser.CloseTagNode();
            writer.Reset();
        }

        /// <summary>
        /// Chooses its input in this order: a non-empty inputFile, else a stream set through
        /// SetInputStream, else the inputData string. Stream input is decoded with
        /// ByteEncoding.GetCharset and handed to the parser in chunks of up to 131072 characters;
        /// string input goes in whole.
        /// </summary>
        public void ParseInput()
        {
            if (inputStream != null || this.GetLength(inputFile) > 0)
            {
                try
                {
                    // The parser is reset only on the stream path; the inputData path feeds the
                    // string without this call.
                    parser.CloseTagNode();
                    // A file name wins over a set stream: the file is opened here, replaces
                    // inputStream, and is always closed afterwards.
                    if (this.GetLength(inputFile) > 0)
                    {
                        inputStream = new FileInputStream(inputFile);
                        closeInput = true;
                    }
                    else
                    {
                        closeInput = closeInputStream;
                    }
                    TextReader reader = DictionaryHelper.CreateTextReader(inputStream, ByteEncoding.GetCharset());
                    char[] buffer = new char[131072];
                    int read = 0;
                    // Each chunk is passed to the parser as soon as it is read, so the whole input
                    // never has to be held at once.
                    while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        string chunk = new string(buffer, 0, read);
                        parser.WriteRaw(chunk);
                    }
                }
                catch (IOException ex)
                {
                    // Read errors become error 305 naming inputFile, which is empty when the input
                    // came from a caller's stream.
                    throw new PgpException(305, "Can't read file \"" + inputFile + "\": " + PgpException.GetMessage(ex));
                }
                finally
                {
                    // A stream that is left open also stays in inputStream, so a later ParseInput
                    // reads from it again.
                    if (closeInput && inputStream != null)
                    {
                        try
                        {
                            inputStream.ou();
                        }
                        catch (IOException)
                        {}
                        // Clearing the field after closing keeps a later call from reading a
                        // closed stream.
                        inputStream = null;
                    }
                }
                return;
            }
            parser.WriteRaw(inputData);
        }

        /// <summary>
        /// After the writer finishes, the next write call runs EnsureWriterReady's checks and
        /// writes the declaration again.
        /// </summary>
        public void FlushOutput()
        {
            writer.IsReady();
            writerReady = false;
        }

        /// <summary>
        /// Each write method below calls EnsureWriterReady first, so whichever write comes first in
        /// a session triggers the Overwrite check and the declaration.
        /// </summary>
        public void WriteStartElement(
            string name,
            string namespaceUri)
        {
            EnsureWriterReady();
            writer.WriteStartElement(name, namespaceUri);
        }

        public void WriteEndElement()
        {
            EnsureWriterReady();
            writer.GetAbsoluteTimeout();
        }

        public void WriteAttribute(
            string name,
            string value,
            string namespaceUri)
        {
            EnsureWriterReady();
            writer.WriteAttributeString(name, value, namespaceUri);
        }

        public void PassThrough(
            string text)
        {
            EnsureWriterReady();
            writer.WriteCData(text);
        }

        public void WriteComment(
            string text)
        {
            EnsureWriterReady();
            writer.WriteComment(text);
        }

        public void WriteElement(
            string name,
            string namespaceUri,
            string value)
        {
            EnsureWriterReady();
            writer.WriteElementString(name, namespaceUri, value);
        }

        public void WriteRaw(
            string text)
        {
            EnsureWriterReady();
            writer.ParseIntLenient(text);
        }

        public void WriteString(
            string text)
        {
            EnsureWriterReady();
            writer.WriteString(text);
        }

        public void RemoveNode(
            string xpath)
        {
            throw new PgpException(PlatformUnavailableError, "Not yet implemented.");
        }

        /// <summary>
        /// CloseNode and SkipNode differ only in the flag they pass to the parser's ExitNode.
        /// </summary>
        public void CloseNode()
        {
            parser.ExitNode(true);
        }

        public void SkipNode()
        {
            parser.ExitNode(false);
        }

        public void ReplaceNode(
            string xpath)
        {
            throw new PgpException(PlatformUnavailableError, "Not yet implemented.");
        }

        public void ParseWithReader(
            string text)
        {
            parser.ParseWithReader(text);
        }

        public void BuildDomFrom(
            string text)
        {
            parser.BuildDomFrom(text);
        }

        /// <summary>
        /// Used only when inputFile is empty; whether ParseInput closes it depends on
        /// CloseInputStreamAfterProcess.
        /// </summary>
        public void SetInputStream(
            ByteStream2 stream)
        {
            inputStream = stream;
        }

        /// <summary>
        /// Takes effect at the next writer setup, so changing it after writing has started needs
        /// FlushOutput first.
        /// </summary>
        public void SetOutputStream(
            ByteStream2 stream)
        {
            outputStream = stream;
        }

        public bool HasNode(string xpath)
        {
            return parser.HasNode(xpath);
        }

        public bool IsXPathValid(string xpath)
        {
            return parser.IsXPathValid(xpath);
        }

        public string GetAttribute(string name)
        {
            return parser.GetAttribute(name);
        }

        public void FinishParsing()
        {
            parser.FinishParsing();
        }

        /// <summary>
        /// Each recognized name follows one pattern: with no value it returns the current setting
        /// as text; with a value it applies the change and the method returns an empty string.
        /// Names that match no branch fall through to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(
            ConfigProperty property)
        {
            // These six names are handled entirely by the parser, for both reads and writes.
            if (property.IsNamed("HTMLComments") || property.IsNamed("ErrorOnEmptyAttr") || property.IsNamed("CheckPendingException") || property.IsNamed("CurrentElementOffset") || property.IsNamed("ValidateLessThanSign") || property.IsNamed("AllowReservedCharacters"))
            {
                return parser.ApplyConfigProperty(property);
            }
            if (property.IsNamed("IgnoreBadAttributePrefixes"))
            {
                if (property.IsValueless())
                {
                    return parser.GetIgnoreBadAttributePrefixes().ToString() ?? "";
                }
                parser.SetIgnoreBadAttributePrefixes(property.GetBooleanValue());
            }
            else if (property.IsNamed("IgnoreBadElementPrefixes"))
            {
                if (property.IsValueless())
                {
                    return parser.GetCharsetModeValue().ToString() ?? "";
                }
                parser.SetIgnoreBadElementPrefixes(property.GetBooleanValue());
            }
            else if (property.IsNamed("CacheContent"))
            {
                if (property.IsValueless())
                {
                    return parser.GetCacheContent().ToString() ?? "";
                }
                parser.SetCacheContent(property.GetBooleanValue());
            }
            else if (property.IsNamed("ResolveXPathOnSet"))
            {
                if (property.IsValueless())
                {
                    return parser.GetCharCount().ToString() ?? "";
                }
                parser.SetEnabled(property.GetBooleanValue());
            }
            else if (property.IsNamed("CustomNamespace"))
            {
                if (property.IsValueless())
                {
                    return "";
                }
                parser.SetFromRole(property.GetRawValue());
            }
            else if (property.IsNamed("PreserveWhitespace"))
            {
                if (property.IsValueless())
                {
                    return parser.PopDepth().ToString() ?? "";
                }
                parser.SetBuffering(property.GetBooleanValue());
            }
            else if (property.IsNamed("HasXPath") && !property.IsValueless())
            {
                // HasXPath only answers queries, and the value is the XPath tested; without a
                // value the name matches no branch and goes to the base class.
                return parser.HasNode(property.GetRawValue()).ToString() ?? "";
            }
            else if (property.IsNamed("AllowLeadingDigit"))
            {
                if (property.IsValueless())
                {
                    return parser.GetAllowLeadingDigit().ToString() ?? "";
                }
                parser.SetAllowLeadingDigit(property.GetBooleanValue());
            }
            else if (property.IsNamed("FlushOnEOL"))
            {
                if (property.IsValueless())
                {
                    return parser.GetDefaultFlag().ToString() ?? "";
                }
                parser.SetDefaultFlag(property.GetBooleanValue());
            }
            else if (property.IsNamed("XContents") && property.IsValueless())
            {
                // XContents, and RawText further down, are read-only; given a value, they fall
                // through to the base class.
                return parser.GetContentText();
            }
            else if (property.IsNamed("CloseInputStreamAfterProcess"))
            {
                if (property.IsValueless())
                {
                    return closeInputStream.ToString() ?? "";
                }
                closeInputStream = property.GetBooleanValue();
            }
            else if (property.IsNamed("CloseStream") || property.IsNamed("CloseOutputStreamAfterProcess"))
            {
                // Both names read and set the same closeOutputStream flag.
                if (property.IsValueless())
                {
                    return closeOutputStream.ToString() ?? "";
                }
                closeOutputStream = property.GetBooleanValue();
            }
            else if (property.IsNamed("QuoteChar"))
            {
                if (property.IsValueless())
                {
                    return writer.GetQuoteChar().ToString() ?? "";
                }
                // Only the first character of the value is used as the quote character.
                writer.SetQuoteChar(property.GetRawValue()[0]);
            }
            else if (property.IsNamed("EOL"))
            {
                if (property.IsValueless())
                {
                    return writer.AttachCurrentThread() ?? "";
                }
                writer.SetNewLine(property.GetRawValue());
            }
            else if (property.IsNamed("IncludeXMLDeclaration"))
            {
                if (property.IsValueless())
                {
                    return includeXmlDeclaration.ToString() ?? "";
                }
                includeXmlDeclaration = property.GetBooleanValue();
            }
            else if (property.IsNamed("Indent"))
            {
                if (property.IsValueless())
                {
                    return writer.GetRecordFile() ?? "";
                }
                writer.SetRecordFile(property.GetRawValue());
            }
            else if (property.IsNamed("ExtraSpaceChars"))
            {
                if (property.IsValueless())
                {
                    return parser.GetExtraStartChars() ?? "";
                }
                parser.SetExtraStartChars(property.GetRawValue());
            }
            else if (property.IsNamed("ExtraNameChars"))
            {
                if (property.IsValueless())
                {
                    return parser.GetExtraNameChars() ?? "";
                }
                parser.SetExtraNameChars(property.GetRawValue());
            }
            else if (property.IsNamed("Offset"))
            {
                // Offset is read-only; a value is accepted and ignored, and an empty string is
                // returned.
                if (property.IsValueless())
                {
                    return parser.GetPosition().ToString() ?? "";
                }
            }
            else if (property.IsNamed("IncludeElementPrefix"))
            {
                if (property.IsValueless())
                {
                    return parser.GetCurrentProgress().ToString() ?? "";
                }
                parser.SetPreserveWhitespace(property.GetBooleanValue());
            }
            else if (property.IsNamed("DisableEvalEntityEvent"))
            {
                if (property.IsValueless())
                {
                    return parser.IsBuffering().ToString() ?? "";
                }
                parser.SetSecureTransportRequired(property.GetBooleanValue());
            }
            else if (property.IsNamed("FireAttributeEvent"))
            {
                if (property.IsValueless())
                {
                    return parser.GetContext().ToString() ?? "";
                }
                parser.SetEmitNamespaces(property.GetBooleanValue());
            }
            else if (property.IsNamed("StringProcessingOptions"))
            {
                if (property.IsValueless())
                {
                    return parser.IsReady().ToString() ?? "";
                }
                parser.SetStringProcessingOptions(property.GetIntValue());
            }
            else if (property.IsNamed("RawText") && property.IsValueless())
            {
                return parser.GetSyncLock();
            }
            else
            {
                return base.ApplyConfigProperty(property);
            }
            return "";
        }

        /// <summary>
        /// Configures the writer once per output run. The existence check comes first, so an
        /// existing file is rejected with error 304 before the writer is pointed at it; with
        /// Overwrite true the file is handed over as it is.
        /// </summary>
        private void EnsureWriterReady()
        {
            if (!writerReady)
            {
                if (this.GetLength(outputFile) > 0)
                {
                    FilePath file = new FilePath(outputFile);
                    if (!overwrite && file.Exists())
                    {
                        throw new PgpException(304, "OutputFile already exists and Overwrite is False.");
                    }
                }
                // Path, stream and close flag are applied on every setup, each taken from the
                // session's current fields.
                writer.SetThreadCulture(outputFile);
                writer.SetBaseStream(outputStream);
                writer.SetCloseStream(closeOutputStream);
                // A declaration is written only if its version is non-empty and
                // IncludeXMLDeclaration is true. The encoding is passed only as whether it is
                // non-empty, and standalone is passed as it is.
                if (!declaration.IsEmpty() && includeXmlDeclaration)
                {
                    writer.WriteStartDocument(declaration.GetVersion(), !StringHelper.IsEmpty(declaration.GetEncoding()), declaration.GetStandalone());
                }
                // Set last, so a failure above leaves the flag false and the next write retries
                // the whole setup.
                writerReady = true;
            }
        }

        /// <summary>
        /// Each Raise method forwards its arguments unchanged to the sender and does nothing when
        /// no sender was given.
        /// </summary>
        public void RaiseWarning(
            string text)
        {
            if (sender != null)
            {
                sender.OnWarning(text);
            }
        }

        public void RaiseReset(
            string name,
            string value)
        {
            if (sender != null)
            {
                sender.OnReset(name, value);
            }
        }

        public void RaiseDebug(
            string text)
        {
            if (sender != null)
            {
                sender.OnDebug(text);
            }
        }

        public void RaiseClosed(
            string name)
        {
            if (sender != null)
            {
                sender.OnClosed(name);
            }
        }

        public void RaiseListChanged(
            string name,
            string[] values)
        {
            if (sender != null)
            {
                sender.OnListChanged(name, values);
            }
        }

        public void RaiseStateChanged(
            string name,
            string namespaceUri,
            string value,
            bool flag)
        {
            if (sender != null)
            {
                sender.OnStateChanged(name, namespaceUri, value, flag);
            }
        }

        public void RaiseProgress(
            string name,
            string namespaceUri,
            string value,
            bool flag)
        {
            if (sender != null)
            {
                sender.OnProgress(name, namespaceUri, value, flag);
            }
        }

        public void RaiseLoaded(
            string text)
        {
            if (sender != null)
            {
                sender.OnLoaded(text);
            }
        }

        public void RaiseNotice(
            string text)
        {
            if (sender != null)
            {
                sender.OnNotice(text);
            }
        }

        public void RaiseSaved(
            string name,
            string data)
        {
            if (sender != null)
            {
                sender.OnSaved(name, data);
            }
        }

        public void RaiseOpened(
            string text)
        {
            if (sender != null)
            {
                sender.OnOpened(text);
            }
        }

        /// <summary>
        /// Overrides the base hook so that item-change codes also reach the sender, as
        /// OnItemChanged.
        /// </summary>
        public override void WriteTokenCode(int code, string text)
        {
            if (sender != null)
            {
                sender.OnItemChanged(code, text);
            }
        }

        public void RaiseCompleted(
            string text)
        {
            if (sender != null)
            {
                sender.OnCompleted(text);
            }
        }
    }
}
