/*
 * Turns EDI text into events and, optionally, a navigable node tree. Input comes from a stream,
 * from a file named by inputData, or from the inline inputString, and ParseInput picks one of
 * them. The ISecurityWriter methods receive envelope headers and trailers, loop boundaries and
 * data segments. Each records the segment, updates the openParts bit mask, may grow the EdiNode
 * tree through the buildNode cursor, and forwards an event to the owning IAccountWriter if there
 * is one. After parsing, SelectPath and FindNode move currentNode through the tree, and the Get*
 * accessors describe that node, or the last segment when delimiterMode 3 turns tree building off.
 * ApplyConfigProperty maps named string settings onto these accessors.
 */
using System;
using System.Text;

namespace Ixvazo
{
    /// <summary>
    /// Implements ISecurityWriter so the parser built in the constructor, which is handed this
    /// instance, has a target for segment and envelope notifications.
    /// </summary>
    internal class EdiComponent : ComponentBase, ISecurityWriter
    {
        /// <summary>
        /// Part identifiers 0 to 3. The openParts mask below uses the bit values 1, 2 and 4 rather
        /// than these constants.
        /// </summary>
        protected internal const int PartNone = 0;

        protected internal const int PartInterchange = 1;

        protected internal const int PartGroup = 2;

        protected internal const int PartTransaction = 3;

        /// <summary>
        /// Receives every input character through FeedChar and holds partial text, which RawText
        /// exposes.
        /// </summary>
        private EdiParser parser;

        /// <summary>
        /// Creates tree nodes by type code. The callbacks use 1 for a segment, 2 for a loop, 3 for
        /// an interchange, 4 for a group, 5 for a transaction and 6 for the root.
        /// </summary>
        private EdiNodeFactory nodeFactory = new EdiNodeFactory();

        /// <summary>
        /// Last segment handed to a callback. The accessors fall back to it only when no tree is
        /// being built.
        /// </summary>
        private Segment3 currentSegment;

        /// <summary>
        /// Created lazily by the first interchange header when building a tree. While it is null,
        /// SelectPath and ResolvesPath throw error 1013.
        /// </summary>
        private EdiNode rootNode;

        /// <summary>
        /// Node chosen by the last successful SelectPath. Relative paths in FindNode start from
        /// here.
        /// </summary>
        private EdiNode currentNode;

        /// <summary>
        /// Insertion cursor while the tree is built. Headers and loop starts descend into new
        /// nodes, and trailers and loop ends climb back out.
        /// </summary>
        private EdiNode buildNode;

        /// <summary>
        /// Encoding name passed to Encoding.GetEncoding when reading a stream, or to the reader
        /// factory when reading a file. It defaults to "ASCII".
        /// </summary>
        private string encoding;

        /// <summary>
        /// Layout mode from 0 to 3. Mode 3 disables tree building, and modes 0 to 2 choose insert
        /// positions for interchange and group nodes.
        /// </summary>
        private int delimiterMode;

        /// <summary>
        /// Characters fed since the last ResetParseState. ParseText does not reset state, so
        /// repeated ParseText calls keep adding to this count.
        /// </summary>
        private long characterCount;

        private bool useSchemaId;

        /// <summary>
        /// Bit mask of open envelope parts: 1 for an interchange, 2 for a group, 4 for a
        /// transaction set. Headers set a bit and trailers clear it.
        /// </summary>
        private int openParts;

        /// <summary>
        /// When true, SelectPath records the node's full path in currentPath instead of the path
        /// text the caller gave.
        /// </summary>
        private bool fullPathMode;

        /// <summary>
        /// Only takes effect when SetStandard runs and the validator's Ru() returns 2. Changing it
        /// afterwards has no effect until SetStandard is called again.
        /// </summary>
        private bool preserveWhitespace;

        /// <summary>
        /// Copies of parser settings kept here so ResetParseState can push them back into the
        /// parser after resetting it.
        /// </summary>
        private bool allowShortIsa;

        private string isaDelimiter;

        /// <summary>
        /// Set for the duration of a parse. EnsureNotBusy rejects a second parse call that arrives
        /// while one is running.
        /// </summary>
        private bool busy;

        /// <summary>
        /// When true, the delimiter setters throw error 1100 unless an interchange is open (bit 1
        /// of openParts).
        /// </summary>
        private bool changeDelimiterCheck;

        private string inputString;

        /// <summary>
        /// Treated as a file name: ParseString opens it with FileInputStream.
        /// </summary>
        private string inputData;

        private string currentPath;

        /// <summary>
        /// Takes priority over inputData and inputString in ParseInput.
        /// </summary>
        private ByteStream2 inputStream;

        /// <summary>
        /// Receives every forwarded event. When it is null, all Raise methods, WriteTokenCode and
        /// OnError do nothing.
        /// </summary>
        private IAccountWriter accountWriter;

        /// <summary>
        /// Static and shared by every instance. GetNodeList returns it when nothing is selected.
        /// </summary>
        private static ObjectList EmptyList = new ObjectList();

        /// <summary>
        /// Keeps the owner only if it implements IAccountWriter, so any other owner object is
        /// ignored.
        /// </summary>
        public EdiComponent(object owner, object context) : base(context)
        {
            if (owner != null && owner is IAccountWriter) {
                this.accountWriter = (IAccountWriter)owner;
            }
            // The parser must exist before ResetAll runs, because ResetParseState calls
            // parser.Reset and pushes settings into the parser.
            this.parser = new EdiParser(this);
            this.parser.ErrorSink((ILogEntryWriter)this);
            this.ResetAll();
            this.ApplyChanges(0);
        }

        /// <summary>
        /// Restores configuration defaults, such as delimiter mode, encoding, inputs and flags,
        /// then clears all parse state.
        /// </summary>
        private void ResetAll()
        {
            this.delimiterMode = 0;
            this.useSchemaId = false;
            this.preserveWhitespace = false;
            this.allowShortIsa = false;
            this.isaDelimiter = "";
            this.inputStream = null;
            this.inputString = "";
            this.inputData = "";
            this.encoding = "ASCII";
            this.changeDelimiterCheck = true;
            this.ResetParseState();
        }

        /// <summary>
        /// Clears only the per-parse state (tree, cursors, open parts, counters, busy flag) and
        /// leaves configuration alone. This lets a component be reparsed with the same settings.
        /// </summary>
        private void ResetParseState()
        {
            this.characterCount = 0;
            this.fullPathMode = false;
            this.busy = false;
            this.openParts = 0;
            this.currentSegment = null;
            this.currentNode = null;
            this.rootNode = null;
            this.buildNode = null;
            this.parser.Reset();
            this.currentPath = "";
            // Reapplied after parser.Reset so the stored short-ISA and ISA delimiter settings
            // carry over to the next parse.
            this.parser.AllowEmptySegment(this.allowShortIsa);
            this.parser.SegmentTerminator(this.isaDelimiter);
        }

        /// <summary>
        /// After the base changes the standard, the new validator is configured and then handed to
        /// the parser. The parser therefore always uses the validator that matches the current
        /// standard.
        /// </summary>
        public override void SetStandard(int kind)
        {
            base.SetStandard(kind);
            EnvelopeBase envelope = this.GetValidator();
            if (envelope.Ru() == 2) {
                ((EdiToXmlConverter)(object)envelope).SetStrictMode(this.preserveWhitespace);
            }
            this.parser.Dialect(this.GetValidator());
        }

        public string GetEncoding()
        {
            return this.encoding;
        }

        public void SetEncoding(string value)
        {
            this.encoding = value;
        }

        public int GetDelimiterMode()
        {
            return this.delimiterMode;
        }

        /// <summary>
        /// Out-of-range values clamp to 3 rather than failing. For example, -1 or 7 both become 3,
        /// which switches tree building off.
        /// </summary>
        public void SetDelimiterMode(int value)
        {
            this.delimiterMode = value;
            if (this.delimiterMode < 0 || this.delimiterMode > 3) {
                this.delimiterMode = 3;
            }
        }

        public long GetCharacterCount()
        {
            return this.characterCount;
        }

        public string GetInputString()
        {
            return this.inputString;
        }

        public void SetInputString(string value)
        {
            this.inputString = value;
        }

        public string GetInputData()
        {
            return this.inputData;
        }

        public void SetInputData(string value)
        {
            this.inputData = value;
        }

        private bool IsFullPathMode()
        {
            return this.fullPathMode;
        }

        public void SetFullPathMode(bool value)
        {
            this.fullPathMode = value;
        }

        /// <summary>
        /// Raw text the parser holds but has not yet completed into a segment. ValidateCompleteness
        /// treats any non-blank content here as an error.
        /// </summary>
        public string GetPendingSegments()
        {
            return this.parser.RawText();
        }

        /// <summary>
        /// Climbs from the selected node through its parents to the nearest node of type 5
        /// (transaction), including the node itself. It returns the validator's value for that
        /// node's segment, or "" when nothing is selected or there is no transaction ancestor.
        /// </summary>
        public string GetElementValue()
        {
            if (this.currentNode != null) {
                EdiNode node = this.currentNode;
                EnvelopeBase envelope = this.GetValidator();
                for (; node != null; node = node.GetParent()) {
                    if (node.GetNodeType() == 5) {
                        return envelope.GetElementValue(node.GetEdiElement());
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Prefers the selected tree node. The last segment is used only in mode 3, so in tree mode
        /// with nothing selected the result is "".
        /// </summary>
        public string GetElementName()
        {
            if (this.currentNode != null) {
                return this.currentNode.GetName();
            }
            if (!this.IsBuildingTree() && this.currentSegment != null) {
                return this.currentSegment.GetValue();
            }
            return "";
        }

        /// <summary>
        /// Returns the position of the selected node's segment. A node without a segment, or no
        /// selection in tree mode, gives 0.
        /// </summary>
        public int GetRepetitionCount()
        {
            if (this.currentNode != null) {
                Segment3 segment = this.currentNode.GetEdiElement();
                if (segment != null) {
                    return segment.GetPosition();
                }
            } else if (!this.IsBuildingTree() && this.currentSegment != null) {
                return this.currentSegment.GetPosition();
            }
            return 0;
        }

        public string GetCurrentValue()
        {
            if (this.currentNode != null) {
                return this.currentNode.GetValue();
            }
            if (!this.IsBuildingTree() && this.currentSegment != null) {
                return this.currentSegment.GetCachedValue();
            }
            return "";
        }

        /// <summary>
        /// Reports the selected node's GetMaxOccurs, or 0 when no node is selected. The last
        /// segment is not consulted here.
        /// </summary>
        public int GetCurrentLevel()
        {
            if (this.currentNode != null) {
                return this.currentNode.GetMaxOccurs();
            }
            return 0;
        }

        /// <summary>
        /// A selected node is classified by node type and a lone segment by its tag; see
        /// GetNodeElementType and GetSegmentElementType for the codes.
        /// </summary>
        public int GetCurrentType()
        {
            if (this.currentNode != null) {
                return this.GetNodeElementType(this.currentNode);
            }
            if (!this.IsBuildingTree() && this.currentSegment != null) {
                return this.GetSegmentElementType(this.currentSegment);
            }
            return 0;
        }

        public string GetCurrentPath()
        {
            return this.currentPath;
        }

        /// <summary>
        /// Null, empty and "." are accepted without changing the selection. Any other path must
        /// resolve, otherwise error 1012 is thrown and the selection stays where it was.
        /// </summary>
        public void ValidatePath(string path)
        {
            if (path == null || path.Length == 0 || path.Equals(".")) {
                return;
            }
            if (!this.SelectPath(path)) {
                throw new PgpException(1012, "Invalid XPath.");
            }
        }

        /// <summary>
        /// Sets useSchemaId on every element of the returned list, so the elements of the selected
        /// segment are modified as a side effect. Each item is cast to CompositeElement.
        /// </summary>
        public ObjectList GetNodeList()
        {
            ObjectList list = null;
            if (this.GetCurrentControl() != null) {
                list = this.GetCurrentControl().GetElementList();
            } else if (!this.IsBuildingTree() && this.currentSegment != null) {
                list = this.currentSegment.GetElementList();
            }
            if (list == null) {
                list = Ixvazo.EdiComponent.EmptyList;
            }
            for (int i = 0; i < list.GetCount(); i++) {
                ((CompositeElement)list.Get(i)).SetUseDefaults(this.useSchemaId);
            }
            return list;
        }

        /// <summary>
        /// Checks run innermost first. Leftover raw text is reported before open parts, and for
        /// openParts 6 (group plus transaction) the open transaction set is reported.
        /// </summary>
        public void ValidateCompleteness()
        {
            this.EnsureNotBusy();
            if (this.parser.RawText().Trim().Length > 0) {
                throw new PgpException(1014, "Invalid input: Document contains incomplete segments.");
            }
            if ((this.openParts & 4) != 0) {
                throw new PgpException(1015, "Invalid input: Document contains an open transaction set.");
            }
            if ((this.openParts & 2) != 0) {
                throw new PgpException(1015, "Invalid input: Document contains an open functional group.");
            }
            if ((this.openParts & 1) != 0) {
                throw new PgpException(1015, "Invalid input: Document contains an open interchange.");
            }
        }

        public void SetInputStream(ByteStream2 stream)
        {
            this.inputStream = stream;
        }

        /// <summary>
        /// Source priority: the stream if set, then the file named by non-empty inputData, then
        /// inputString as inline text.
        /// </summary>
        public void ParseInput()
        {
            if (this.inputStream != null) {
                this.ParseStream(this.inputStream);
                return;
            }
            if (this.inputData != null && this.inputData.Length > 0) {
                this.ParseString(this.inputData);
                return;
            }
            this.ParseText(this.inputString);
        }

        public void Reset()
        {
            this.ResetAll();
        }

        /// <summary>
        /// Unlike ValidatePath, this returns false instead of throwing, including when no tree
        /// exists. On success it still moves the selection, because it goes through SelectPath.
        /// </summary>
        public bool HasPath(string path)
        {
            if (path == null || Hl7Utilities.EqualsNullSafe(path, "") || Hl7Utilities.EqualsNullSafe(path, ".")) {
                return false;
            }
            if (this.rootNode == null) {
                return false;
            }
            return this.SelectPath(path);
        }

        /// <summary>
        /// Resolves the path without moving the selection. Unlike HasPath, it throws 1013 when no
        /// tree has been built.
        /// </summary>
        public bool PathExists(string path)
        {
            return this.ResolvesPath(path);
        }

        /// <summary>
        /// Emits each top-level child of the root at depth 0. The root node itself is not written,
        /// and the result is "" when there is no tree.
        /// </summary>
        public string GetDocumentXml()
        {
            string xml = "";
            if (this.rootNode != null) {
                EdiNode node = this.rootNode.GetFirstChild();
                for (; node != null; node = node.GetNextSibling()) {
                    xml += this.FormatNode(node, 0);
                }
            }
            return xml;
        }

        public string ThrowNotImplemented()
        {
            throw new PgpException(SecurityProvider.PlatformUnavailableError, "This functionality is not yet implemented.");
        }

        /// <summary>
        /// For most names, a property without a value returns the current setting as text, and one
        /// with a value applies it and returns "". Names not handled here are passed to the base
        /// class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            if (property.IsNamed("Encoding")) {
                if (property.IsValueless()) {
                    return this.GetEncoding();
                }
                // The encoding name is not checked here. An unknown name fails only when a parse
                // calls Encoding.GetEncoding or the reader factory.
                this.SetEncoding(property.GetRawValue());
            } else if (property.IsNamed("CrossFieldValidationEnabled")) {
                if (property.IsValueless()) {
                    return this.IsCrossFieldValidationEnabled().ToString() ?? "";
                }
                this.SetCrossFieldValidation(property.GetBooleanValue());
            } else if (property.IsNamed("FieldDatatypeValidationEnabled")) {
                if (property.IsValueless()) {
                    return this.IsFieldDatatypeValidationEnabled().ToString() ?? "";
                }
                this.SetFieldDatatypeValidation(property.GetBooleanValue());
            } else if (property.IsNamed("ResolveXPathOnSet")) {
                if (property.IsValueless()) {
                    return this.IsFullPathMode().ToString() ?? "";
                }
                this.SetFullPathMode(property.GetBooleanValue());
            } else if (property.IsNamed("ElementDelimiter")) {
                if (property.IsValueless()) {
                    return this.GetElementDelimiter().ToString() ?? "";
                }
                // The delimiter setters can throw error 1100 when changeDelimiterCheck is on and
                // no interchange is open.
                this.SetElementDelimiter(this.ReadSingleChar(property));
            } else if (property.IsNamed("SegmentDelimiter")) {
                if (property.IsValueless()) {
                    return this.GetSegmentDelimiter().ToString() ?? "";
                }
                this.SetSegmentDelimiter(this.ReadSingleChar(property));
            } else if (property.IsNamed("ComponentDelimiter")) {
                if (property.IsValueless()) {
                    return this.GetComponentDelimiter().ToString() ?? "";
                }
                this.SetComponentDelimiter(this.ReadSingleChar(property));
            } else if (property.IsNamed("ChangeDelimiterCheck")) {
                if (property.IsValueless()) {
                    return this.changeDelimiterCheck.ToString() ?? "";
                }
                this.changeDelimiterCheck = property.GetBooleanValue();
            } else if (property.IsNamed("ReleaseChar")) {
                if (property.IsValueless()) {
                    return this.GetReleaseChar().ToString() ?? "";
                }
                this.SetReleaseChar(this.ReadSingleChar(property));
            } else {
                // In this branch some names only answer queries. If such a name arrives with a
                // value, or without the value it needs, it falls through to the base class.
                if (property.IsNamed("ConvertToXML")) {
                    if (property.IsValueless()) {
                        return "";
                    }
                    // The value is used as the translator's input file name, and the translated
                    // text is returned.
                    return this.ConvertToXml(property.GetRawValue());
                }
                if (property.IsNamed("HasXPath") && !property.IsValueless()) {
                    return this.ResolvesPath(property.GetRawValue()).ToString() ?? "";
                }
                // With a value, these names match nothing below and go to the base class.
                if (property.IsNamed("PrintXElements") || property.IsNamed("PrintXML")) {
                    if (property.IsValueless()) {
                        return this.GetDocumentXml();
                    }
                }
                if (property.IsNamed("AllowShortISA")) {
                    if (property.IsValueless()) {
                        return this.IsShortIsaAllowed().ToString() ?? "";
                    }
                    this.SetShortIsaAllowed(property.GetBooleanValue());
                } else if (property.IsNamed("ISADelimiter")) {
                    if (property.IsValueless()) {
                        return this.GetIsaDelimiter() ?? "";
                    }
                    this.SetIsaDelimiter(property.GetRawValue());
                } else if (property.IsNamed("AllowTrailingSeparator")) {
                    if (property.IsValueless()) {
                        return this.IsTrailingSeparatorAllowed().ToString() ?? "";
                    }
                    this.SetTrailingSeparatorAllowed(property.GetBooleanValue());
                } else if (property.IsNamed("UseSchemaId")) {
                    if (property.IsValueless()) {
                        return this.useSchemaId.ToString() ?? "";
                    }
                    this.useSchemaId = property.GetBooleanValue();
                } else if (property.IsNamed("PreserveWhitespace")) {
                    if (property.IsValueless()) {
                        return this.preserveWhitespace.ToString() ?? "";
                    }
                    this.preserveWhitespace = property.GetBooleanValue();
                } else {
                    // ExtraData returns the parser's pending raw text. Given a value, it goes to
                    // the base class.
                    if (property.IsNamed("ExtraData") && property.IsValueless()) {
                        return this.GetPendingSegments();
                    }
                    return base.ApplyConfigProperty(property);
                }
            }
            return "";
        }

        /// <summary>
        /// Incremental feed. It neither resets parse state nor calls StartMessage or FlushPending,
        /// so it continues from whatever the parser already holds. The busy flag is cleared in
        /// finally even if feeding throws.
        /// </summary>
        protected internal void ParseText(string text)
        {
            this.EnsureNotBusy();
            this.busy = true;
            try {
                int length = text.Length;
                for (int i = 0; i < length; i++) {
                    this.parser.FeedChar(text[i]);
                    this.characterCount += 1L;
                }
            } finally {
                this.busy = false;
            }
        }

        /// <summary>
        /// EnsureNotBusy must come before ResetParseState, because the reset sets busy to false and
        /// would hide a running parse. The reset must also come before busy is set, or the reset
        /// would clear it.
        /// </summary>
        protected internal void ParseString(string fileName)
        {
            System.IO.TextReader sourceTextReader = null;
            this.EnsureNotBusy();
            this.ResetParseState();
            this.busy = true;
            try {
                sourceTextReader = DictionaryHelper.CreateTextReader(new FileInputStream(fileName), this.encoding);
                char[] buffer = new char[10000];
                int count = 0;
                this.parser.StartMessage();
                // Reads in 10000-character chunks. For example, a 25000-character file takes three
                // reads (10000, 10000 and 5000), and each read is followed by WaitForTimeout(0).
                while ((count = sourceTextReader.Read(buffer, 0, 10000)) > 0) {
                    for (int i = 0; i < count; i++) {
                        this.characterCount += 1L;
                        this.parser.FeedChar(buffer[i]);
                    }
                    this.WaitForTimeout(0);
                }
                // Flushes what the parser still holds, then selects the absolute path "/" in tree
                // mode. If that path does not resolve, ValidatePath throws 1012.
                this.parser.FlushPending();
                if (this.IsBuildingTree()) {
                    this.ValidatePath("/");
                }
            } catch (System.IO.IOException ex) {
                // Only IOException is wrapped as error 303. Exceptions from callbacks or
                // validation pass through unchanged.
                throw new PgpException((System.Exception)ex, 303, "Could not parse EDI file: " + PgpException.GetMessage((System.Exception)ex));
            } finally {
                this.busy = false;
                // The reader is closed even after a failure, and any IOException from closing is
                // swallowed so it cannot replace the original error.
                if (sourceTextReader != null) {
                    try {
                        sourceTextReader.Close();
                    } catch (System.IO.IOException) {
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as ParseString, but for a caller-supplied stream. This method does not close
        /// the stream.
        /// </summary>
        public void ParseStream(ByteStream2 stream)
        {
            this.EnsureNotBusy();
            this.ResetParseState();
            this.busy = true;
            System.IO.StreamReader streamReader = null;
            try {
                // Encoding.GetEncoding throws ArgumentException for an unknown name. That is not
                // an IOException, so it propagates without being wrapped as 303.
                streamReader = new System.IO.StreamReader((System.IO.Stream)stream, System.Text.Encoding.GetEncoding(this.encoding));
                char[] buffer = new char[10000];
                int count = 0;
                this.parser.StartMessage();
                while ((count = streamReader.Read(buffer, 0, buffer.Length)) > 0) {
                    for (int i = 0; i < count; i++) {
                        this.characterCount += 1L;
                        this.parser.FeedChar(buffer[i]);
                    }
                    this.WaitForTimeout(0);
                }
                this.parser.FlushPending();
                if (this.IsBuildingTree()) {
                    this.ValidatePath("/");
                }
            } catch (System.IO.IOException ex) {
                throw new PgpException((System.Exception)ex, 303, PgpException.GetMessage((System.Exception)ex));
            } finally {
                this.busy = false;
            }
        }

        /// <summary>
        /// All four delimiters are read from and written to the record file returned by the base
        /// class's OpenRecordFile.
        /// </summary>
        private char GetComponentDelimiter()
        {
            return base.OpenRecordFile().GetSubElementSeparator();
        }

        private void SetComponentDelimiter(char value)
        {
            // Bit 1 means an interchange header has been seen and its trailer has not. Outside
            // that window, the change is rejected unless changeDelimiterCheck is false.
            if (this.changeDelimiterCheck && (this.openParts & 1) == 0) {
                throw new PgpException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
            }
            base.OpenRecordFile().SetSubElementSeparator(value);
        }

        private char GetElementDelimiter()
        {
            return base.OpenRecordFile().GetElementSeparator();
        }

        private void SetElementDelimiter(char value)
        {
            if (this.changeDelimiterCheck && (this.openParts & 1) == 0) {
                throw new PgpException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
            }
            base.OpenRecordFile().SetElementSeparator(value);
        }

        private char GetSegmentDelimiter()
        {
            return base.OpenRecordFile().GetSegmentTerminator();
        }

        private void SetSegmentDelimiter(char value)
        {
            if (this.changeDelimiterCheck && (this.openParts & 1) == 0) {
                throw new PgpException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
            }
            base.OpenRecordFile().SetSegmentTerminator(value);
        }

        private char GetReleaseChar()
        {
            return base.OpenRecordFile().GetReleaseCharacter();
        }

        private void SetReleaseChar(char value)
        {
            if (this.changeDelimiterCheck && (this.openParts & 1) == 0) {
                throw new PgpException(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
            }
            base.OpenRecordFile().SetReleaseCharacter(value);
        }

        /// <summary>
        /// Returns the selected node's segment, which can be null for nodes that carry none.
        /// Otherwise, in mode 3 only, it returns the last segment. GetNodeList relies on this
        /// choice.
        /// </summary>
        protected internal Segment3 GetCurrentControl()
        {
            if (this.currentNode != null) {
                return this.currentNode.GetEdiElement();
            }
            if (!this.IsBuildingTree() && this.currentSegment != null) {
                return this.currentSegment;
            }
            return null;
        }

        /// <summary>
        /// These validation settings live only in the parser, under the parser's own method names.
        /// Unlike allowShortIsa and isaDelimiter, ResetParseState does not reapply them.
        /// </summary>
        public bool IsCrossFieldValidationEnabled()
        {
            return this.parser.ReportDetails();
        }

        public void SetCrossFieldValidation(bool value)
        {
            this.parser.ReportDetails(value);
        }

        private bool IsFieldDatatypeValidationEnabled()
        {
            return this.parser.IsValidated();
        }

        protected internal void SetFieldDatatypeValidation(bool value)
        {
            this.parser.IsValidated(value);
        }

        private bool IsTrailingSeparatorAllowed()
        {
            return this.parser.TrackPositions();
        }

        protected internal void SetTrailingSeparatorAllowed(bool value)
        {
            this.parser.TrackPositions(value);
        }

        private bool IsShortIsaAllowed()
        {
            return this.parser.AllowEmptySegment();
        }

        /// <summary>
        /// Stored here as well as in the parser so ResetParseState can restore it.
        /// </summary>
        protected internal void SetShortIsaAllowed(bool value)
        {
            this.allowShortIsa = value;
            this.parser.AllowEmptySegment(value);
        }

        private string GetIsaDelimiter()
        {
            return this.parser.SegmentTerminator();
        }

        private void SetIsaDelimiter(string value)
        {
            this.isaDelimiter = value;
            this.parser.SegmentTerminator(value);
        }

        /// <summary>
        /// Null, empty or "." returns false without touching the selection. If no tree exists it
        /// throws 1013. On success it moves currentNode, calls ResetFields on that node's segment,
        /// and updates currentPath; on failure nothing changes.
        /// </summary>
        private bool SelectPath(string path)
        {
            if (path == null || path.Length == 0 || path.Equals(".")) {
                return false;
            }
            if (this.rootNode == null) {
                throw new PgpException(1013, "DOM tree unavailable (set BuildDOM and reparse).");
            }
            EdiNode node = this.FindNode(path);
            if (node != null) {
                this.currentNode = node;
                Segment3 segment = this.currentNode.GetEdiElement();
                if (segment != null) {
                    segment.ResetFields();
                }
                this.currentPath = path;
                // With fullPathMode, a relative selection such as "GS" is recorded as the node's
                // full path rather than the short text.
                if (this.fullPathMode) {
                    this.currentPath = node.GetPath();
                }
            }
            return node != null;
        }

        /// <summary>
        /// Same guards and lookup as SelectPath, but the selection and currentPath are left
        /// unchanged.
        /// </summary>
        private bool ResolvesPath(string path)
        {
            if (path == null || path.Length == 0 || path.Equals(".")) {
                return false;
            }
            if (this.rootNode == null) {
                throw new PgpException(1013, "DOM tree unavailable (set BuildDOM and reparse).");
            }
            return this.FindNode(path) != null;
        }

        /// <summary>
        /// Position passed to InsertChild for group and transaction nodes. Mode 2 gives 1, and
        /// modes 0, 1 and 3 give 0.
        /// </summary>
        private int GetGroupInsertIndex()
        {
            int mode = this.GetDelimiterMode();
            if (mode == 0 || mode == 1) {
                return 0;
            }
            if (mode == 2) {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Position passed to InsertChild for interchange nodes under the root. Mode 0 gives 0,
        /// modes 1 and 2 give 1, and mode 3 gives 0, though mode 3 builds no tree.
        /// </summary>
        private int GetInterchangeInsertIndex()
        {
            int mode = this.GetDelimiterMode();
            if (mode == 0) {
                return 0;
            }
            if (mode == 1 || mode == 2) {
                return 1;
            }
            return 0;
        }

        private bool IsBuildingTree()
        {
            int mode = this.GetDelimiterMode();
            return mode != 3;
        }

        /// <summary>
        /// The three MoveTo helpers climb buildNode until it reaches a node of the given type (3
        /// interchange, 5 transaction, 4 group). If no such ancestor exists, buildNode ends up
        /// null.
        /// </summary>
        private void MoveToInterchangeNode()
        {
            while (this.buildNode != null) {
                if (this.buildNode.GetNodeType() == 3) {
                    break;
                }
                this.buildNode = this.buildNode.GetParent();
            }
        }

        private void MoveToTransactionNode()
        {
            while (this.buildNode != null) {
                if (this.buildNode.GetNodeType() == 5) {
                    break;
                }
                this.buildNode = this.buildNode.GetParent();
            }
        }

        private void MoveToGroupNode()
        {
            while (this.buildNode != null) {
                if (this.buildNode.GetNodeType() == 4) {
                    break;
                }
                this.buildNode = this.buildNode.GetParent();
            }
        }

        /// <summary>
        /// Parses the first field's value as an integer for the trailer events. A trailer whose
        /// first field holds "12" yields 12, and a segment with no fields yields 0.
        /// </summary>
        private int GetSegmentCount(Segment3 segment)
        {
            if (segment.GetFieldCount() <= 0) {
                return 0;
            }
            return Hl7Utilities.ParseInt(segment.GetField(0).GetCurrentSeparator());
        }

        /// <summary>
        /// An absolute path is prefixed with "root" and resolved from the root node, so "/ISA"
        /// becomes "root/ISA". A relative path starts at the selected node, or at the root if
        /// nothing is selected.
        /// </summary>
        private EdiNode FindNode(string path)
        {
            bool absolute = false;
            if (path.StartsWith("/", System.StringComparison.Ordinal)) {
                absolute = true;
                path = "root" + path;
            }
            EdiNode node;
            if (absolute || this.currentNode == null) {
                node = this.rootNode;
            } else {
                node = this.currentNode;
            }
            StringTokenizer tokenizer = new StringTokenizer(path, "/");
            tokenizer.SetTreatQuotes(true);
            // If there are no tokens, or the start node is null, that start node is returned
            // unchanged.
            if (tokenizer.HasMoreTokens() && node != null) {
                node = node.Select(tokenizer, absolute);
            }
            return node;
        }

        private void EnsureNotBusy()
        {
            if (this.busy) {
                throw new PgpException(1100, "Component is busy.");
            }
        }

        /// <summary>
        /// Maps node type to element type: segment 1 gives 7, interchange 3 gives 1, group 4 gives
        /// 2, transaction 5 gives 3, loop 2 gives 8, and any other type, including the root 6,
        /// gives 0.
        /// </summary>
        private int GetNodeElementType(EdiNode node)
        {
            if (node.GetNodeType() == 1) {
                return 7;
            }
            if (node.GetNodeType() == 3) {
                return 1;
            }
            if (node.GetNodeType() == 4) {
                return 2;
            }
            if (node.GetNodeType() == 5) {
                return 3;
            }
            if (node.GetNodeType() == 2) {
                return 8;
            }
            return 0;
        }

        /// <summary>
        /// Classifies a lone segment by its tag using the current validator. A missing validator,
        /// or a tag matching none of the checks below, gives 7.
        /// </summary>
        private int GetSegmentElementType(Segment3 segment)
        {
            string tag = segment.GetCachedValue();
            EnvelopeBase envelope = this.GetValidator();
            if (envelope == null) {
                return 7;
            }
            if (envelope.IsInterchangeHeader(tag)) {
                return 4;
            }
            if (envelope.IsGroupHeader(tag)) {
                return 11;
            }
            if (envelope.IsGroupHeader(tag)) {
                return 5;
            }
            if (envelope.IsGroupTrailer(tag)) {
                return 10;
            }
            if (envelope.IsTransactionHeader(tag)) {
                return 6;
            }
            if (envelope.IsTransactionTrailer(tag)) {
                return 9;
            }
            return 7;
        }

        /// <summary>
        /// Runs a separate translator on the named input, using this component's schema set. The
        /// translator's component type depends on the standard: 0 gives 1, 1 gives 0, 3 gives 2, 4
        /// gives 3, 5 gives 4. Other standards keep the translator's defaults.
        /// </summary>
        private string ConvertToXml(string data)
        {
            EdiTranslator translator = new EdiTranslator(null, new object());
            translator.ApplyOutputSetting(this.GetSchemaSet());
            translator.InputFileName(data);
            if (base.GetStandard() == 0) {
                translator.ComponentType(1);
                translator.InputFormat(0);
            } else if (base.GetStandard() == 1) {
                translator.ComponentType(0);
                translator.InputFormat(0);
            } else if (base.GetStandard() == 3) {
                translator.ComponentType(2);
                translator.InputFormat(0);
            } else if (base.GetStandard() == 4) {
                translator.ComponentType(3);
                translator.InputFormat(0);
            } else if (base.GetStandard() == 5) {
                translator.ComponentType(4);
                translator.InputFormat(0);
            }
            translator.Translate();
            return translator.OutputText();
        }

        /// <summary>
        /// Writes one node as an XML-like element indented two spaces per level, so depth 2 gives
        /// four spaces. Each field becomes an attribute with an escaped value, child nodes recurse
        /// one level deeper, and every line ends in CRLF.
        /// </summary>
        private string FormatNode(EdiNode node, int depth)
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            string text = "";
            for (int i = 0; i < depth; i++) {
                text += "  ";
            }
            stringBuilder.Append(text);
            stringBuilder.Append("<");
            stringBuilder.Append(node.GetName());
            if (!Hl7Utilities.IsNullOrEmpty(node.GetValue())) {
                stringBuilder.Append(" tag=\"");
                stringBuilder.Append(node.GetValue());
                stringBuilder.Append("\"");
            }
            Segment3 segment = node.GetEdiElement();
            if (segment != null) {
                for (int i = 0; i < segment.GetFieldCount(); i++) {
                    CompositeElement field = segment.GetField(i);
                    stringBuilder.Append(" ");
                    stringBuilder.Append(field.GetRepetitionValue());
                    stringBuilder.Append("=\"");
                    EdiToXmlConverter.EscapeXmlText(field.GetCurrentSeparator(), stringBuilder);
                    stringBuilder.Append("\"");
                }
            }
            // A node without children is closed inline with "/>". Otherwise its children are
            // written between an opening and a closing tag at the same indentation.
            EdiNode child = node.GetFirstChild();
            if (child == null) {
                stringBuilder.Append("/>\r\n");
            } else {
                stringBuilder.Append(">\r\n");
                while (child != null) {
                    stringBuilder.Append(this.FormatNode(child, depth + 1));
                    child = child.GetNextSibling();
                }
                stringBuilder.Append(text);
                stringBuilder.Append("</");
                stringBuilder.Append(node.GetName());
                stringBuilder.Append(">\r\n");
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Interchange header: opens bit 1 and, in tree mode, creates the root on first use. It
        /// adds an interchange node that becomes the insertion cursor.
        /// </summary>
        public void WriteSecurityToken(Segment3 segment)
        {
            this.currentSegment = segment;
            this.openParts |= 1;
            if (this.IsBuildingTree()) {
                this.buildNode = this.nodeFactory.CreateNodeWithElement(3, segment);
                if (this.rootNode == null) {
                    this.rootNode = this.nodeFactory.CreateNode(6);
                }
                this.rootNode.InsertChild(this.buildNode, this.GetInterchangeInsertIndex());
            }
            string text = "";
            EnvelopeBase envelope = this.GetValidator();
            // Any exception while reading the control number is reported as error 10, placed just
            // past the last field (field count + 1), and the event is still raised with an empty
            // control number.
            try {
                text = envelope.Ak(segment);
            } catch (System.Exception) {
                this.Report(10, "IX Control Number is missing.", segment.GetPosition(), segment.GetCachedValue(), "000", "8", "1", segment.GetFieldCount() + 1, segment.GetStartPosition(segment.GetFieldCount() + 1), segment.GetStartOffset(segment.GetFieldCount() + 1));
            }
            this.RaiseInterchangeStart(segment.GetCachedValue(), text, this.parser.RawText());
        }

        /// <summary>
        /// Interchange trailer: clears bit 1 (-2 is every bit except 1). In tree mode it climbs to
        /// the interchange node and then to its parent, so the next interchange is inserted under
        /// the root.
        /// </summary>
        public void WriteSecurityKey(Segment3 segment)
        {
            this.currentSegment = segment;
            this.openParts &= -2;
            if (this.IsBuildingTree()) {
                this.MoveToInterchangeNode();
                this.buildNode = this.buildNode.GetParent();
            }
            string text = "";
            EnvelopeBase envelope = this.GetValidator();
            try {
                text = envelope.Az(segment);
            } catch (PgpException) {
                this.Report(10, "IX End Control Number is missing.", segment.GetPosition(), segment.GetCachedValue(), "000", "8", "1", segment.GetFieldCount() + 1, segment.GetStartPosition(segment.GetFieldCount() + 1), segment.GetStartOffset(segment.GetFieldCount() + 1));
            }
            this.RaiseTransactionEnd(segment.GetCachedValue(), text, this.parser.RawText());
        }

        /// <summary>
        /// Group header: opens bit 2 and inserts a group node under the current interchange cursor,
        /// then descends into it.
        /// </summary>
        public void WriteSecurityCert(Segment3 segment)
        {
            this.currentSegment = segment;
            this.openParts |= 2;
            if (this.IsBuildingTree()) {
                EdiNode groupNode = this.nodeFactory.CreateNodeWithElement(4, segment);
                this.buildNode.InsertChild(groupNode, this.GetGroupInsertIndex());
                this.buildNode = groupNode;
            }
            string text = "";
            EnvelopeBase envelope = this.GetValidator();
            try {
                text = envelope.At(segment);
            } catch (PgpException ex) {
                // Only error 1011 is reported, with code "024", and parsing continues. Any other
                // PgpException is rethrown and ends the parse.
                if (ex.GetErrorCode() == 1011) {
                    this.Report(10, PgpException.GetMessage((System.Exception)ex), segment.GetPosition(), segment.GetCachedValue(), "024", "8", "1", segment.GetFieldCount() + 1, segment.GetStartPosition(segment.GetFieldCount() + 1), segment.GetStartOffset(segment.GetFieldCount() + 1));
                } else {
                    throw ex;
                }
            }
            this.RaiseInterchangeEnd(segment.GetCachedValue(), text, this.parser.RawText());
        }

        /// <summary>
        /// Group trailer: clears bit 2 and climbs back out of the group node. The count from the
        /// first field is passed on with the event.
        /// </summary>
        public void WriteSecurityHash(Segment3 segment)
        {
            this.currentSegment = segment;
            this.openParts &= -3;
            if (this.IsBuildingTree()) {
                this.MoveToGroupNode();
                this.buildNode = this.buildNode.GetParent();
            }
            string text = "";
            EnvelopeBase envelope = this.GetValidator();
            try {
                text = envelope.Az(segment);
            } catch (PgpException) {
                this.Report(10, "GS End Control Number is missing.", segment.GetPosition(), segment.GetCachedValue(), "000", "8", "1", segment.GetFieldCount() + 1, segment.GetStartPosition(segment.GetFieldCount() + 1), segment.GetStartOffset(segment.GetFieldCount() + 1));
            }
            this.RaiseGroupStart(segment.GetCachedValue(), text, this.GetSegmentCount(segment), this.parser.RawText());
        }

        /// <summary>
        /// Transaction header: opens bit 4 and inserts a transaction node under the group cursor.
        /// Validator failures here are not caught, so they propagate to the caller.
        /// </summary>
        public void WriteSecuritySignature(Segment3 segment)
        {
            this.currentSegment = segment;
            this.openParts |= 4;
            if (this.IsBuildingTree()) {
                EdiNode transactionNode = this.nodeFactory.CreateNodeWithElement(5, segment);
                this.buildNode.InsertChild(transactionNode, this.GetGroupInsertIndex());
                this.buildNode = transactionNode;
            }
            EnvelopeBase envelope = this.GetValidator();
            string text = envelope.Ap(segment);
            string elementValue = envelope.GetElementValue(segment);
            this.RaiseSegmentData(segment.GetCachedValue(), text, elementValue, this.parser.RawText());
        }

        /// <summary>
        /// Transaction trailer: clears bit 4, climbs out of the transaction node, and forwards the
        /// control number and the count from the first field.
        /// </summary>
        public void WriteSecurityPolicy(Segment3 segment)
        {
            this.currentSegment = segment;
            this.openParts &= -5;
            if (this.IsBuildingTree()) {
                this.MoveToTransactionNode();
                this.buildNode = this.buildNode.GetParent();
            }
            string text = "";
            EnvelopeBase envelope = this.GetValidator();
            try {
                text = envelope.Az(segment);
            } catch (PgpException) {
                this.Report(10, "TX End Control Number is missing.", segment.GetPosition(), segment.GetCachedValue(), "000", "8", "1", segment.GetFieldCount() + 1, segment.GetStartPosition(segment.GetFieldCount() + 1), segment.GetStartOffset(segment.GetFieldCount() + 1));
            }
            this.RaiseGroupEnd(segment.GetCachedValue(), text, this.GetSegmentCount(segment), this.parser.RawText());
        }

        /// <summary>
        /// Loop start: appends a loop node named by the argument and descends into it. Every call
        /// must be paired with a later ResetSecurity, or the cursor is left one level too deep.
        /// </summary>
        public void WriteSecurityName(string name)
        {
            if (this.IsBuildingTree()) {
                EdiNode loopNode = this.nodeFactory.CreateNodeWithValue(2, name);
                this.buildNode.AppendChild(loopNode);
                this.buildNode = loopNode;
            }
            this.RaiseSegmentStart(name);
        }

        /// <summary>
        /// Loop end: climbs exactly one level, returning the cursor to the node that was current
        /// before the matching WriteSecurityName.
        /// </summary>
        public void ResetSecurity()
        {
            if (this.IsBuildingTree()) {
                this.buildNode = this.buildNode.GetParent();
            }
            this.RaiseSegmentEnd();
        }

        /// <summary>
        /// Data segment: appended as a leaf under the cursor. The cursor does not move, so the
        /// following segments become its siblings.
        /// </summary>
        public void WriteSecurityAccess(Segment3 segment)
        {
            this.currentSegment = segment;
            if (this.IsBuildingTree()) {
                EdiNode segmentNode = this.nodeFactory.CreateNodeWithElement(1, segment);
                this.buildNode.AppendChild(segmentNode);
            }
            this.RaiseTransactionStart(segment.GetCachedValue(), segment.GetValue(), segment.GetCompositeValue(), this.parser.RawText());
        }

        public void WriteSecurityLabel(string label)
        {
        }

        public void WriteSecurityTicket(Segment3 segment)
        {
        }

        /// <summary>
        /// Looks up the schema for the transaction set. If it is missing, the owner is asked for it
        /// and the lookup is retried once. If it is still missing, error 1005 is reported and the
        /// parser receives null.
        /// </summary>
        public void WriteSecurityPair(EnvelopeBase envelope, string transactionSet)
        {
            TransactionSet2 schema = base.FindLoop(transactionSet);
            if (schema == null) {
                this.RaiseSchemaRequest(transactionSet, this.GetSyncLock());
                schema = base.FindLoop(transactionSet);
            }
            if (schema == null) {
                string message = "Could not find schema for transaction set " + transactionSet;
                this.WriteTokenCode(1005, message);
            }
            this.parser.Schema(schema);
        }

        public override void WriteTokenCode(int code, string message)
        {
            if (this.accountWriter != null) {
                this.accountWriter.WriteAccountCode(code, message);
            }
        }

        public virtual void RaiseSchemaRequest(string transactionSet, string path)
        {
            if (this.accountWriter != null) {
                this.accountWriter.WriteAccountPair(transactionSet, path);
            }
        }

        /// <summary>
        /// Forwards the error to the owner. startPosition and startOffset are not forwarded.
        /// </summary>
        public override void OnError(int code, string message, int segmentPosition, string segmentTag, string errorCode, string errorLevel, string componentIndex, int elementIndex, int startPosition, int startOffset)
        {
            if (this.accountWriter != null) {
                this.accountWriter.WriteAccountRecord(code, message, segmentPosition, segmentTag, errorCode, errorLevel, componentIndex, elementIndex);
            }
        }

        /// <summary>
        /// Each Raise method forwards to a single owner method. They are virtual so a subclass can
        /// handle events directly instead of through an owner.
        /// </summary>
        public virtual void RaiseInterchangeStart(string tag, string controlNumber, string rawText)
        {
            if (this.accountWriter != null) {
                this.accountWriter.WriteAccountEntry(tag, controlNumber, rawText);
            }
        }

        public virtual void RaiseInterchangeEnd(string tag, string controlNumber, string rawText)
        {
            if (this.accountWriter != null) {
                this.accountWriter.WriteAccountLabel(tag, controlNumber, rawText);
            }
        }

        /// <summary>
        /// Carries the transaction header's validator value and element value together with the raw
        /// text.
        /// </summary>
        public virtual void RaiseSegmentData(string tag, string controlNumber, string code, string rawText)
        {
            if (this.accountWriter != null) {
                this.accountWriter.WriteAccountDetail(tag, controlNumber, code, rawText);
            }
        }

        public virtual void RaiseSegmentStart(string name)
        {
            if (this.accountWriter != null) {
                this.accountWriter.WriteAccountName(name);
            }
        }

        public virtual void RaiseSegmentEnd()
        {
            if (this.accountWriter != null) {
                this.accountWriter.FlushAccount();
            }
        }

        /// <summary>
        /// These two carry the count parsed from the trailer's first field, in addition to the tag
        /// and control number.
        /// </summary>
        public virtual void RaiseGroupEnd(string tag, string controlNumber, int count, string rawText)
        {
            if (this.accountWriter != null) {
                this.accountWriter.WriteAccountField(tag, controlNumber, count, rawText);
            }
        }

        public virtual void RaiseGroupStart(string tag, string controlNumber, int count, string rawText)
        {
            if (this.accountWriter != null) {
                this.accountWriter.WriteAccountNote(tag, controlNumber, count, rawText);
            }
        }

        public virtual void RaiseTransactionEnd(string tag, string controlNumber, string rawText)
        {
            if (this.accountWriter != null) {
                this.accountWriter.WriteAccountTag(tag, controlNumber, rawText);
            }
        }

        /// <summary>
        /// Carries the data segment's tag, value and composite value together with the parser's raw
        /// text.
        /// </summary>
        public virtual void RaiseTransactionStart(string tag, string name, string value, string rawText)
        {
            if (this.accountWriter != null) {
                this.accountWriter.WriteAccountTitle(tag, name, value, rawText);
            }
        }
    }
}
