/*
 * Builds EDI, XML or JSON output one construct at a time through a state machine of interchange,
 * functional group and transaction. Each start call first closes any open constructs nested below
 * its own level through CloseTo, and end calls may write trailers carrying segment, transaction or
 * group counts. Segments are filled element by element through position counters, then serialized
 * in CloseSegment, encoded, written to the current stream and echoed to the listener. OpenOutput
 * creates a file or memory stream when the outermost construct opens, and CloseOutput releases it
 * when everything ends; the delimiters and the suffix can change only while nothing is open.
 */
namespace Ixvazo
{
    /// <summary>
    /// The value from GetStandard selects XML, JSON or delimited serialization in CloseSegment, and
    /// the envelope from GetValidator builds the header and trailer segments.
    /// </summary>
    internal class EdiWriter : ComponentBase
    {
        // writer states
        private const int StateNone = 0;
        /// <summary>
        /// State values are ordered by nesting depth, so CloseTo only has to keep closing while
        /// state is greater than its target.
        /// </summary>
        private const int StateInterchange = 1;
        private const int StateGroup = 2;
        private const int StateTransaction = 3;

        // output formats
        private const int FormatEdifact = 1;
        /// <summary>
        /// Format codes are compared with GetStandard and with the envelope's GetProtocolVersion;
        /// any standard other than XML or JSON takes the delimited branch of CloseSegment.
        /// </summary>
        private const int FormatXml = 2;
        private const int FormatHl7 = 5;
        private const int FormatJson = 6;

        // file write modes
        private const int FileModeCreateNew = 0;
        /// <summary>
        /// SetFileWriteMode also accepts 1, which matches neither constant: it skips the
        /// existing-file check in OpenOutput and opens the file with append off.
        /// </summary>
        private const int FileModeAppend = 2;

        /// <summary>
        /// Error codes carried by PgpException and reported to the listener: 1010 for calls made in
        /// the wrong order or state, and 306 for file and stream failures.
        /// </summary>
        private const int InvalidStateErrorCode = 1010;
        private const int IoErrorCode = 306;

        private int newlineMode; // value of the SegmentSuffix property, eg 0-none, 1-CR, 2-LF, 3-CRLF
        private int fileWriteMode; // value of the FileWriteMode property
        /// <summary>
        /// Cleared only by SetFilePath, SetOutputStream, SetUnaWritten and ResetAll.
        /// </summary>
        private bool serviceAdviceWritten; // true when the service string advice has already been written to the current output
        private int state; // state: what construct has been most recently opened
        /// <summary>
        /// Lets EndTransaction return to a group, an interchange or nothing at all, because
        /// StartTransaction closes only down to the group level.
        /// </summary>
        private int previousState; // state before the current transaction was started
        private int groupCount; // count of functional groups written
        private int transactionCount; // count of transactions written in the current functional group
        private int segmentCount; // count of segments written in the current transaction
        /// <summary>
        /// Grows across the whole output rather than per transaction; only ResetDocumentState
        /// resets it, and each BeginSegment hands out the current value and then increments it.
        /// </summary>
        private int segmentOrdinal; // ordinal position given to the next segment
        private int elementPosition; // position of last data element written to a segment
        /// <summary>
        /// The component and sub-component positions use -1 to mean that nothing has been written
        /// yet, because the writers pre-increment them; elementPosition instead points at the next
        /// element to write.
        /// </summary>
        private int componentPosition; // position of last component element written to a segment
        private int subComponentPosition; // position of last component sub element written to a segment
        private bool elementStarted; // true if a data element has been written for the current segment.
        /// <summary>
        /// Null until the first StartTransaction, which replaces it with an empty stack every time,
        /// so loops left open do not carry into the next transaction.
        /// </summary>
        private ObjectList openLoops; // stack to keep track of open loops, values are ids.

        /// <summary>
        /// Set only by StartInterchange for JSON output, and passed into the JSON Loop property
        /// written by StartLoop.
        /// </summary>
        private string messageType = "";  // the current message type
        private Segment3 currentSegment; // the current segment
        private Segment3 interchangeHeader; // the current interchange header segment.
        private Segment3 groupHeader; // the current functional group header segment.
        private Segment3 transactionHeader; // the current transaction header segment.
        private TransactionSet2 transactionSchema; // the current transaction set schema
        private ByteStream2 outputStream; // the current output stream
        private bool ownsOutputStream; // true if the current output stream was created by the component, false if passed in by application
        private ISignatureWriter listener; // the listener notified of errors and written bytes
        private string filePath = "";    // the name of the current output file
        /// <summary>
        /// Holds a snapshot taken from an owned memory stream when CloseOutput releases it, so
        /// GetOutputBytes still returns data after that stream is gone.
        /// </summary>
        private TextBuffer outputBytes = new TextBuffer();    // the bytes collected from in-memory output streams
        private JsonWriter jsonWriter;    // writes loop information for JSON output
        private bool includeServiceAdvice;   // whether to write the service string advice at the start of an interchange
        private bool transactionOnly;   // whether to close the output after every transaction, without groups or interchanges.
        private bool includeEmptyElements; // whether to include empty elements
        private bool expandQualifierValues; // whether to convert coded values to their text
        private string unhAgency; // the controlling agency
        private string encoding;   // write encoding
        private bool crossFieldValidation; // whether cross field validation is enabled
        private bool fieldDatatypeValidation; // whether to validate data elements using the EDI element data types
        private bool closeStreamAfterInterchange; // whether or not to keep the output stream in the component or close it after an interchange ends
        /// <summary>
        /// When true and no file path is set, OpenOutput leaves outputStream null, so written bytes
        /// reach only the listener; IsUseMemoryStream returns this value.
        /// </summary>
        private bool noOutputStream; // whether to skip creating an in-memory output stream when no file is set.

        /// <summary>
        /// Keeps the listener only if it implements ISignatureWriter; any other object, or null,
        /// leaves errors and written bytes unreported.
        /// </summary>
        public EdiWriter(object listenerObject, object owner) : base(owner)
        {
            if (listenerObject != null && listenerObject is ISignatureWriter) { listener = (ISignatureWriter)listenerObject; }
            // The listener must be stored before this call, because ResetAll hands it to the new
            // JsonWriter.
            this.ResetAll();
            // The option defaults are set after ResetAll, which does not touch these fields.
            encoding = "ascii";
            includeServiceAdvice = true;
            transactionOnly = false; // default to transactions processed as is
            includeEmptyElements = true;
            expandQualifierValues = false;
            unhAgency = "UN"; // UN/EDIFACT
            crossFieldValidation = false;
            fieldDatatypeValidation = false;
            closeStreamAfterInterchange = false;
            noOutputStream = false;
        }

        /// <summary>
        /// Output is closed only on an explicit dispose, and any exception raised while closing is
        /// swallowed so that disposal itself does not throw.
        /// </summary>
        public override void DisposeManaged(bool disposing)
        {
            try
            {
                if (disposing == true) { this.CloseOutput(); }
            }
            catch (System.Exception)
            {
                // ignoring errors
            }
        }
        public bool IsCrossFieldValidationEnabled() { return crossFieldValidation; }
        public void SetCrossFieldValidation(bool value) { crossFieldValidation = value; }
        public bool IsFieldDatatypeValidationEnabled() { return fieldDatatypeValidation; }
        public void SetFieldDatatypeValidation(bool value) { fieldDatatypeValidation = value; }
        public int GetFileWriteMode() { return fileWriteMode; }
        /// <summary>
        /// Out-of-range values fall back to 0, create-new; for example, both 5 and -1 become 0.
        /// </summary>
        public void SetFileWriteMode(int value) { fileWriteMode = value; if (fileWriteMode < 0 || fileWriteMode > 2) { fileWriteMode = 0; } }
        public bool IsTransactionOnly() { return transactionOnly; }
        public void SetTransactionOnly(bool value) { transactionOnly = value; }
        public bool IsIncludeEmptyElements() { return includeEmptyElements; }
        public void SetIncludeEmptyElements(bool value) { includeEmptyElements = value; }
        public bool IsExpandQualifierValues() { return expandQualifierValues; }
        public void SetExpandQualifierValues(bool value) { expandQualifierValues = value; }
        public string GetUnhAgency() { return unhAgency; }
        public void SetUnhAgency(string value) { unhAgency = value; }
        public string GetEncoding() { return encoding; }
        public void SetEncoding(string value) { encoding = value; }
        public string GetFilePath() { return filePath; }
        /// <summary>
        /// A new path clears serviceAdviceWritten, so the next interchange writes its service
        /// string advice into the new file.
        /// </summary>
        public void SetFilePath(string value) { filePath = value; serviceAdviceWritten = false; }
        public int GetNewlineMode() { return newlineMode; }
        /// <summary>
        /// The value is ignored while any construct is open, which keeps the suffix the same for a
        /// whole document; the delimiter setters below follow the same rule.
        /// </summary>
        public void SetNewlineMode(int value) { if (state == StateNone) { newlineMode = value; } }
        /// <summary>
        /// Both of these accessors read and write includeServiceAdvice, which the IncludeUNA
        /// configuration property also maps to.
        /// </summary>
        public bool IsAutoNewline() { return includeServiceAdvice; }
        public void SetAutoNewline(bool value) { includeServiceAdvice = value; }
        /// <summary>
        /// Lets a caller mark the advice as already present on the current output, which stops
        /// StartInterchange from writing it.
        /// </summary>
        public void SetUnaWritten(bool value) { serviceAdviceWritten = value; }
        /// <summary>
        /// Passes the flag to the XML converter or the JSON handler when a validator is set; for
        /// any other standard the call has no effect.
        /// </summary>
        public void SetIncludeUnaSegment(bool value)
        {
            if (GetStandard() == FormatXml && this.GetValidator() != null) { ((EdiToXmlConverter)this.GetValidator()).SetWriteEmpty(value); }
            if (GetStandard() == FormatJson && this.GetValidator() != null) { ((EdiDocumentHandler)this.GetValidator()).SetEnding(value); }
        }
        /// <summary>
        /// While a memory stream is live, the snapshot is refreshed from it; otherwise the bytes
        /// last captured by CloseOutput are returned, and ResetAll clears them.
        /// </summary>
        public byte[] GetOutputBytes()
        {
            if (outputStream != null && outputStream is MemoryOutputStream) { outputBytes.SetBytes(((MemoryOutputStream)outputStream).ToArray()); }
            return outputBytes.GetBytes();
        }
        public bool IsCloseStreamAfterInterchange() { return closeStreamAfterInterchange; }
        public void SetCloseStreamAfterInterchange(bool value) { closeStreamAfterInterchange = value; }
        public bool IsUseMemoryStream() { return noOutputStream; }
        public void SetUseMemoryStream(bool value) { noOutputStream = value; }
        public void ResetState()
        {
            this.ResetAll();
        }
        /// <summary>
        /// Writes the open segment first so its bytes reach the stream, then calls hA on the
        /// stream; an IOException is rewrapped by Hl7Utilities.WrapException.
        /// </summary>
        public void Flush()
        {
            if (currentSegment != null) { CloseSegment(); } // close the current segment.
            if (outputStream != null)
            {
                try
                {
                    outputStream.hA();
                }
                catch (System.IO.IOException exception)
                {
                    throw Hl7Utilities.WrapException(exception);
                }
            }
        }
        /// <summary>
        /// Closes anything still open, opens output, writes the service advice once per output, and
        /// builds the interchange header only when envelope.Rz() is true; a PgpException is
        /// reported to the listener before it is rethrown.
        /// </summary>
        public void StartInterchange(string header)
        // Create an interchange with a pre-built segment.
        {
            EnvelopeBase envelope = this.GetValidator();
            PgpException error = null; // keeps the error so the listener is notified before it is rethrown
            // Closing down to StateNone ends any previous interchange, and with it runs
            // CloseOutput, so OpenOutput below starts from a fresh document state.
            CloseTo(StateNone);
            if (GetStandard() == FormatJson) { messageType = ((EdiDocumentHandler)envelope).TypeTag; }
            try
            {
                OpenOutput(); // open an output stream if necessary
                // Refuses output where segments would run together: for any non-XML standard, a
                // zero segment terminator with suffix mode 0 is rejected unless the envelope's
                // GetDepth is positive.
                if (GetStandard() != FormatXml && this.OpenRecordFile().GetSegmentTerminator() == 0 && newlineMode == 0 && envelope.GetDepth() <= 0) // no delimiter or suffix.
                {
                    throw new PgpException(InvalidStateErrorCode, "Suffix is required when segment delimiter is empty.");
                }
                envelope.SetMessageType(header);
                // The flag is set before writing, so the advice appears at most once per output
                // until something clears the flag.
                if (includeServiceAdvice == true && serviceAdviceWritten == false)
                {
                    serviceAdviceWritten = true;
                    WriteText(envelope.BuildServiceAdvice());
                }
                state = StateInterchange;
                // When Rz is false, no header segment is built and interchangeHeader stays null,
                // as ResetDocumentState left it.
                if (envelope.Rz())
                {
                    interchangeHeader = new Segment3(); envelope.WriteUnbDefinition(interchangeHeader); BeginSegment(interchangeHeader);
                }
                // Restarting groupCount lets EndInterchange choose between the group count and the
                // transaction count for its trailer.
                groupCount = 0;
            }
            catch (PgpException exception)
            {
                error = exception;
            }
            finally
            {
                if (error != null) { WriteTokenCode(error.GetErrorCode(), error.GetErrorMessage()); }
            }
            if (error != null) { throw error; }
        }
        /// <summary>
        /// Closes down to interchange level, so a previous group or a transaction opened directly
        /// in the interchange ends first; it then opens output if needed and writes a group header
        /// built by the envelope.
        /// </summary>
        public void StartFunctionalGroup()
        {
            PgpException error = null;
            EnvelopeBase envelope = this.GetValidator();
            CloseTo(StateInterchange);
            try
            {
                OpenOutput(); // open an output stream if necessary
                if (currentSegment != null)
                {
                    // Under HL7, an empty segment still open at interchange level is not closed;
                    // BeginSegment below replaces it, so it is dropped without being written. Any
                    // other current segment is written first.
                    if (state != StateInterchange || GetStandard() != FormatHl7 || currentSegment.GetFieldCount() > 0) { CloseSegment(); }
                }
                state = StateGroup;
                groupHeader = new Segment3();
                envelope.WriteUngDefinition(groupHeader);
                BeginSegment(groupHeader);
                // transactionCount restarts for each group, while groupCount accumulates for the
                // interchange trailer.
                transactionCount = 0; groupCount++;
            }
            catch (PgpException exception)
            {
                error = exception;
            }
            finally
            {
                if (error != null) { WriteTokenCode(error.GetErrorCode(), error.GetErrorMessage()); }
            }
            if (error != null) { throw error; }
        }
        /// <summary>
        /// Closes only down to group level, so an open group or interchange stays open and the new
        /// transaction nests inside whatever remains, even when nothing is open.
        /// </summary>
        public void StartTransaction(string transactionType)
        // transactionType - the transaction set or message type identifier.
        {
            PgpException error = null;
            EnvelopeBase envelope = this.GetValidator();
            CloseTo(StateGroup);
            try
            {
                OpenOutput(); // open an output stream if necessary
                if (currentSegment != null)
                {
                    if (state != StateInterchange || GetStandard() != FormatHl7 || currentSegment.GetFieldCount() > 0) { CloseSegment(); }
                }
                transactionSchema = this.FindLoop(transactionType);
                // A missing schema is reported to the listener with code 1005 instead of being
                // thrown, and transactionSchema stays null.
                if (transactionSchema == null) { string message = "Could not find schema for transaction set " + transactionType; WriteTokenCode(1005, message); }
                // Saved before the state changes, so EndTransaction can return to the group,
                // interchange or empty level in which this transaction was opened.
                previousState = state;
                state = StateTransaction;
                // With a header segment the count starts at 1 so that the trailer total includes
                // it; for example, a header, four segments and the trailer give 6.
                if (envelope.bG())
                {
                    transactionHeader = new Segment3();
                    // The EDIFACT and XML envelopes receive the UNH2ControllingAgency value, which
                    // defaults to UN, before the header is built.
                    if (envelope.GetProtocolVersion() == FormatEdifact) { ((EdifactSyntaxHandler)envelope).SetSyntaxIdentifier(this.GetUnhAgency()); }
                    else if (envelope.GetProtocolVersion() == FormatXml) { ((EdiToXmlConverter)envelope).SetFormatString(this.GetUnhAgency()); }
                    envelope.WriteElementsFor(transactionSchema, transactionType, transactionHeader);
                    BeginSegment(transactionHeader);
                    segmentCount = 1;
                }
                else
                {
                    segmentCount = 0;
                }
                transactionCount = transactionCount + 1;
                openLoops = new ObjectList();
            }
            catch (PgpException exception)
            {
                error = exception;
            }
            finally
            {
                if (error != null) { WriteTokenCode(error.GetErrorCode(), error.GetErrorMessage()); }
            }
            if (error != null) { throw error; }
        }
        public void WriteSegment(string tag)
        {
            CreateSegment(tag, null, null, false);
        }
        /// <summary>
        /// Checks nesting first: a TA1 segment needs an open interchange, and any other tag needs
        /// an open transaction unless allowOutsideTransaction is true. The previous segment is
        /// written before the new one becomes current.
        /// </summary>
        public void CreateSegment(string tag, string name, string pendingValue, bool allowOutsideTransaction)
        {
            if (tag.Equals("TA1"))
            {
                if (state != StateInterchange) { throw Hl7Utilities.MessageError("Cannot create a new TA1 segment before creating a interchange first."); }
            }
            else
            {
                if (state != StateTransaction && allowOutsideTransaction == false) { throw Hl7Utilities.MessageError("Cannot create a new segment before creating a transaction first."); }
            }
            if (currentSegment != null) { CloseSegment(); } // close the current segment.
            if (transactionSchema != null)
            {
                // The transaction schema is searched first, then the envelope's segment
                // definitions; a tag found in neither raises an undefined-segment error.
                LoopDefinition segmentSchema = transactionSchema.FindLoop(tag);
                if (segmentSchema == null) { segmentSchema = this.GetValidator().GetSegmentDefinition(tag); }
                if (segmentSchema == null) { throw Hl7Utilities.UndefinedSegmentError(tag); }
                Segment3 segment = new Segment3();
                segment.Initialize(segmentSchema);
                // With a schema, the name replaces the cached value only when it is non-empty.
                if (Hl7Utilities.IsNullOrEmpty(name) == false) { segment.SetCachedValue(name); }
                if (Hl7Utilities.IsNullOrEmpty(pendingValue) == false) { segment.SetPendingValue(pendingValue); }
                BeginSegment(segment);
            }
            else
            {
                Segment3 segment = new Segment3();
                // Without a schema, the tag becomes the cached value whenever the name is null or
                // empty.
                segment.SetCachedValue(((Hl7Utilities.IsNullOrEmpty(name) == true) ? tag : name));
                if (Hl7Utilities.IsNullOrEmpty(pendingValue) == false) { segment.SetPendingValue(pendingValue); }
                BeginSegment(segment);
            }
            // Incremented for every segment created, TA1 and segments outside a transaction
            // included; StartTransaction resets the count, so only a transaction's own segments
            // reach its trailer.
            segmentCount = segmentCount + 1;
        }
        public void FinishSegment()
        {
            CloseSegment();
        }
        /// <summary>
        /// Writes the open segment, adds a trailer when envelope.bv() is true, and then either
        /// closes output under TransactionOnly or returns to the saved outer state.
        /// </summary>
        public void EndTransaction()
        // close the current transaction
        {
            CloseSegment(); // close the current segment
            EnvelopeBase envelope = this.GetValidator();
            if (state == StateTransaction && envelope.bv()) // write a trailer control segment.
            {
                // The trailer counts itself, because segmentCount is raised before
                // WriteCompositeCount receives it.
                segmentCount = segmentCount + 1;
                currentSegment = new Segment3();
                envelope.WriteCompositeCount(transactionSchema, transactionHeader, currentSegment, segmentCount);
                CloseSegment();
            }
            transactionSchema = null;
            transactionHeader = null;
            if (IsTransactionOnly() == true)
            {
                // Setting StateNone before CloseOutput means that the CloseTo call inside
                // CloseOutput finds nothing left to close.
                state = StateNone;
                this.CloseOutput(); // if TransactionOnly = True, close the current output stream after every transaction, where functional groups are not necessary
            }
            else
            {
                state = previousState;
            }
        }
        public void EndFunctionalGroup()
        // close the current functional group
        {
            CloseSegment();
            // A transaction opened inside the group is ended first; any state other than
            // StateGroup after that fails the call, for example a transaction that was opened
            // directly in an interchange.
            if (state == StateTransaction) { EndTransaction(); } // close the transaction first.
            if (state != StateGroup) { throw Hl7Utilities.MessageError("There is no open functional group"); }
            EnvelopeBase envelope = this.GetValidator();
            // Every protocol except HL7 gets a group trailer carrying the group's transaction
            // count.
            if (envelope.GetProtocolVersion() != FormatHl7)
            {
                currentSegment = new Segment3();
                envelope.WriteSegmentCount(groupHeader, currentSegment, transactionCount);
                CloseSegment();
            }
            state = StateInterchange;
            groupHeader = null;
        }
        public void EndInterchange()
        // close the current interchange
        {
            CloseSegment(); // close the current segment
            // Constructs are closed from the inside out: a transaction whose saved state is a
            // group ends through EndFunctionalGroup, which ends the transaction first.
            if (state == StateGroup) { EndFunctionalGroup(); } // close the functional group first
            else if (state == StateTransaction)
            {
                if (previousState == StateGroup) { EndFunctionalGroup(); } else { EndTransaction(); }
            }
            EnvelopeBase envelope = this.GetValidator();
            if (state == StateInterchange && envelope.bd()) // write a trailer control segment.
            {
                // For example, three transactions and no groups give a count of 3, while two
                // groups of any size give 2.
                currentSegment = new Segment3();
                envelope.WriteRepetitionCount(interchangeHeader, currentSegment, (groupCount == 0 ? transactionCount : groupCount)); // see count of transactions or functional groups as appropriate
                CloseSegment(); // write out the segment
            }
            // The state is cleared before CloseOutput so its CloseTo finds nothing left to close;
            // a stream the writer does not own stays open.
            state = StateNone;
            interchangeHeader = null;
            CloseOutput(); // always close the current output stream.
        }
        /// <summary>
        /// With previous set to true this targets the element just finished, because EndElement has
        /// already moved elementPosition past it; a field missing at that position is created
        /// first.
        /// </summary>
        public void SetElementValue(string value, bool previous)
        {
            int position = ((previous == true) ? (elementPosition - 1) : elementPosition);
            CompositeElement field = null;
            if (position < currentSegment.GetFieldCount()) { field = currentSegment.GetField(position); }
            if (field == null) { currentSegment.EnsureField(position); field = currentSegment.GetField(position); }
            field.SetName(value);
        }
        /// <summary>
        /// An id of "*" is only tracked, with no markup written; otherwise XML opens an element
        /// tag, and JSON opens an object holding a Loop property and an array named after the id.
        /// </summary>
        public void StartLoop(string loopId)
        {
            if (state != StateTransaction) { throw Hl7Utilities.MessageError("Cannot start a loop before creating a transaction first."); }
            if (currentSegment != null) { CloseSegment(); } // close the current segment.

            // Pushes a loop onto a stack of open loops
            openLoops.Add(loopId);
            if (GetStandard() == FormatXml && this.CompareOrdinal(loopId, "*") != 0) // XML
            {
                string text = ("<" + loopId + " type=\"Loop\">");
                WriteText(text);
            }
            if (GetStandard() == FormatJson && this.CompareOrdinal(loopId, "*") != 0) // JSON
            {
                jsonWriter.WriteStartObject();
                jsonWriter.WritePropertyWithValue(messageType, "Loop", 2);
                jsonWriter.WritePropertyName(loopId);
                jsonWriter.WriteStartArray();
            }
        }
        /// <summary>
        /// Pops the most recent id and writes the matching close, so loops must end in the reverse
        /// order of their starts.
        /// </summary>
        public void EndLoop()
        {
            if (openLoops.GetCount() == 0) { throw Hl7Utilities.MessageError("No loop need to end."); }
            if (currentSegment != null) { CloseSegment(); } // close the current segment.

            // Pops a loop from a stack of open loops
            string loopId = (string)openLoops.GetLast();
            openLoops.RemoveIndex(openLoops.GetCount() - 1);
            if (GetStandard() == FormatXml && this.CompareOrdinal(loopId, "*") != 0) // XML
            {
                string text = "</" + loopId + ">";
                WriteText(text);
            }
            if (GetStandard() == FormatJson && this.CompareOrdinal(loopId, "*") != 0) // JSON
            {
                jsonWriter.WriteEndArray();
                jsonWriter.WriteEndObject();
            }
        }
        /// <summary>
        /// Example: two calls on a fresh segment fill positions 0 and 1 and leave elementPosition
        /// at 2.
        /// </summary>
        public void WriteElement(string value)
        // value - the value of a simple element
        {
            EnsureSegment();
            StartElement();
            currentSegment.SetFieldText(elementPosition, value);
            EndElement();
        }
        /// <summary>
        /// Still advances elementPosition, without setting text at the position it skips.
        /// </summary>
        public void WriteEmptyElement()
        // start a null element
        {
            EnsureSegment();
            StartElement();
            EndElement();
        }
        /// <summary>
        /// Moves to the next component and restarts the sub-components; unlike
        /// WriteComponentString, it writes nothing.
        /// </summary>
        public void StartComponent()
        // start a component element
        {
            EnsureSegment();
            componentPosition = componentPosition + 1;
            subComponentPosition = -1;
        }
        /// <summary>
        /// Advances the sub-component position without writing; WriteRepetitionString also
        /// pre-increments it, so a call here followed by one there skips a position.
        /// </summary>
        public void NextRepetition()
        // start a sub element
        {
            EnsureSegment();
            subComponentPosition = subComponentPosition + 1;
        }
        /// <summary>
        /// Ends any element still open, then rejects a position the segment schema does not define;
        /// a segment built without a schema accepts any position.
        /// </summary>
        public void StartElement()
        // start an element
        {
            EnsureSegment();
            if (elementStarted == true) { EndElement(); }

            // check for a missing occurrence of the current data element since schema permits elements to be non-mandatory.
            if (currentSegment.GetElementDefinition(elementPosition) == null && currentSegment.GetSchema() != null) { PgpException error = new PgpException(InvalidStateErrorCode, "Transaction schema does not include a data element at position " + elementPosition); throw error; }

            componentPosition = -1;
            subComponentPosition = -1;
            elementStarted = true;
        }
        /// <summary>
        /// Advances only while an element is open, so repeated calls do not skip positions.
        /// </summary>
        public void EndElement()
        // end an element
        {
            EnsureSegment();
            if (elementStarted == true) { elementPosition = elementPosition + 1; elementStarted = false; }
        }
        /// <summary>
        /// Requires envelope Rn() to be true and a non-zero repetition separator. If the previous
        /// element has already ended, elementPosition steps back so the repetition attaches to that
        /// element: after WriteElement at 3, the position goes from 4 back to 3.
        /// </summary>
        public void StartRepeatedElement()
        // force a repetition
        {
            EnsureSegment();
            if (this.GetValidator().Rn() == false)
            {
                PgpException error = new PgpException(InvalidStateErrorCode, "The current EDI standard/version does not support repeatable elements."); throw error;
            }
            if (this.OpenRecordFile().GetRepetitionSeparator() == 0)
            {
                PgpException error = new PgpException(InvalidStateErrorCode, "A RepeatDelimiter must be set before starting a new document if repeated elements are used."); throw error;
            }
            if (elementStarted != true) { elementPosition = elementPosition - 1; }
            currentSegment.GetField(elementPosition).AddRepetition();
            componentPosition = -1;
            subComponentPosition = -1;
        }
        /// <summary>
        /// componentPosition is pre-incremented from -1, so the first call after StartElement
        /// writes component 0 and the next writes component 1, each time restarting the
        /// sub-components.
        /// </summary>
        public void WriteComponentString(string value)
        {
            EnsureSegment();
            if (elementStarted != true) { PgpException error = new PgpException(InvalidStateErrorCode, "StartElement must be called before calling WriteComponentString."); throw error; }
            currentSegment.SetComponentValue(elementPosition, ++componentPosition, value);
            subComponentPosition = -1;
        }
        /// <summary>
        /// Writes into the current component: after two WriteComponentString calls, the first call
        /// here fills sub-component 0 of component 1.
        /// </summary>
        public void WriteRepetitionString(string value)
        {
            EnsureSegment();
            if (elementStarted != true) { PgpException error = new PgpException(InvalidStateErrorCode, "StartElement must be called before calling WriteComponentString."); throw error; }
            currentSegment.SetComponentText(elementPosition, componentPosition, ++subComponentPosition, value);
        }
        /// <summary>
        /// Writes the text as given, followed by the segment suffix, and counts it as one
        /// transaction; it does not open output, so with no stream the text goes only to the
        /// listener.
        /// </summary>
        public void WriteRawSegment(string text)
        {
            CloseSegment();
            if (state == StateTransaction) { throw Hl7Utilities.MessageError("Cannot write a new transaction until the previous one has been closed."); }
            transactionSchema = null;
            transactionHeader = null;

            WriteText(text);

            transactionCount = transactionCount + 1;
        }
        /// <summary>
        /// The supplied stream is used from the next OpenOutput on, and whether CloseOutput closes
        /// it depends on CloseStreamAfterInterchange; clearing serviceAdviceWritten gives the
        /// stream its own advice.
        /// </summary>
        public void SetOutputStream(ByteStream2 stream)
        {
            outputStream = stream;
            serviceAdviceWritten = false;
        }
        /// <summary>
        /// Only XML output gets FunctionalGroup tags; a current segment without fields is left open
        /// and is written after the tag.
        /// </summary>
        public void WriteFunctionalGroupMarker(bool start)
        {
            if (GetStandard() == FormatXml)
            {
                if (currentSegment != null && currentSegment.GetFieldCount() > 0) { CloseSegment(); }
                string text = ("<" + ((start == true) ? "FunctionalGroup" : "/FunctionalGroup") + ">");
                WriteText(text);
            }
        }

        /// <summary>
        /// A property without a value reads the current setting back as a string; a property with a
        /// value applies it and returns an empty string. Unknown names go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ConfigProperty property)
        {
            // Delimiter properties go through ReadSingleChar, except SegmentDelimiter, which uses
            // ReadChar with true; as with the setters, new values are ignored while a construct is
            // open.
            if (property.IsNamed("ElementDelimiter")) { if (property.IsValueless() == true) { return this.GetElementDelimiter().ToString() ?? ""; } else { SetElementDelimiter(this.ReadSingleChar(property)); } }
            else if (property.IsNamed("SegmentDelimiter")) { if (property.IsValueless() == true) { return GetSegmentDelimiter().ToString() ?? ""; } else { SetSegmentDelimiter(ReadChar(property, true)); } }
            else if (property.IsNamed("ComponentDelimiter")) { if (property.IsValueless() == true) { return GetComponentDelimiter().ToString() ?? ""; } else { SetComponentDelimiter(this.ReadSingleChar(property)); } }
            else if (property.IsNamed("ReleaseChar")) { if (property.IsValueless() == true) { return GetReleaseChar().ToString() ?? ""; } else { SetReleaseChar(this.ReadSingleChar(property)); } }
            else if (property.IsNamed("RepetitionChar")) { if (property.IsValueless() == true) { return GetRepetitionChar().ToString() ?? ""; } else { SetRepetitionChar(this.ReadSingleChar(property)); } }
            else if (property.IsNamed("IncludeUNA")) { if (property.IsValueless() == true) { return IsAutoNewline().ToString() ?? ""; } else { SetAutoNewline(property.GetBooleanValue()); } }
            else if (property.IsNamed("EdifactSyntaxVersion")) { if (property.IsValueless() == true) { return this.GetSyntaxVersion().ToString() ?? ""; } else { SetSyntaxVersion(property.GetIntValue()); } }
            else if (property.IsNamed("SegmentSuffix")) { if (property.IsValueless() == true) { return this.GetNewlineMode().ToString() ?? ""; } else { SetNewlineMode(property.GetIntValue()); } }
            else if (property.IsNamed("encoding")) { if (property.IsValueless() == true) { return this.GetEncoding(); } else { this.SetEncoding(property.GetRawValue()); } }
            else if (property.IsNamed("CloseStreamAfterInterchange")) { if (property.IsValueless() == true) { return IsCloseStreamAfterInterchange().ToString() ?? ""; } else { this.SetCloseStreamAfterInterchange(property.GetBooleanValue()); } }
            else if (property.IsNamed("CrossFieldValidationEnabled")) { if (property.IsValueless() == true) { return this.IsCrossFieldValidationEnabled().ToString() ?? ""; } else { SetCrossFieldValidation(property.GetBooleanValue()); } }
            else if (property.IsNamed("FieldDatatypeValidationEnabled")) { if (property.IsValueless() == true) { return this.IsFieldDatatypeValidationEnabled().ToString() ?? ""; } else { SetFieldDatatypeValidation(property.GetBooleanValue()); } }
            else if (property.IsNamed("TransactionOnly")) { if (property.IsValueless() == true) { return IsTransactionOnly().ToString() ?? ""; } else { SetTransactionOnly(property.GetBooleanValue()); } }
            else if (property.IsNamed("IncludeEmptyElements")) { if (property.IsValueless() == true) { return this.IsIncludeEmptyElements().ToString() ?? ""; } else { this.SetIncludeEmptyElements(property.GetBooleanValue()); } }
            else if (property.IsNamed("ExpandQualifierValues")) { if (property.IsValueless() == true) { return IsExpandQualifierValues().ToString() ?? ""; } else { SetExpandQualifierValues(property.GetBooleanValue()); } }
            else if (property.IsNamed("UNH2ControllingAgency")) { if (property.IsValueless() == true) { return this.GetUnhAgency(); } else { this.SetUnhAgency(property.GetRawValue()); } }
            else { return base.ApplyConfigProperty(property); }
            return "";
        }

        /// <summary>
        /// Aligns elementPosition with the field's schema definition, writes the field's
        /// repetitions and components through the element methods above, and then names the written
        /// element with value.
        /// </summary>
        public void WriteField(CompositeElement field, string value)
        {
            LoopDefinition segmentSchema = currentSegment.GetSchema();
            FieldDefinitionBase definition = field.GetSchemaElement();
            if (definition != null && segmentSchema != null) // skip the positions before the field's definition
            {
                FieldDefinitionBase current = currentSegment.GetElementDefinition(elementPosition);
                // Each step skips a schema position that the field does not fill; reaching
                // segmentSchema.GetKind() means the definition is not in this segment, which
                // raises an undefined-segment error.
                while (current.IsEqualTo(definition) == false)
                {
                    elementPosition = elementPosition + 1;
                    if (elementPosition >= segmentSchema.GetKind())
                    {
                        throw Hl7Utilities.UndefinedSegmentError(field.GetRepetitionValue());
                    }
                    current = currentSegment.GetElementDefinition(elementPosition);
                }
            }
            if (field.IsComposite())
            {
                int componentArrayLength = field.GetRepeatCount();
                // A repeatable composite shares one StartElement; the repetitions after the first
                // call StartRepeatedElement while the element is still open, so the position does
                // not step back.
                if (componentArrayLength > 0) // repeatable composite
                {
                    StartElement();
                    for (int repetition = 0; repetition < componentArrayLength; repetition++)
                    {
                        field.SetRepetitionIndex(repetition);
                        if (repetition > 0) { StartRepeatedElement(); }
                        ComponentList list = field.GetCurrentComponents();
                        // When there are no components, the value from GetCurrentSeparator is
                        // written as the only component.
                        if (list == null || list.GetCount() <= 0) { this.WriteComponentString(field.GetCurrentSeparator()); }
                        else
                        {
                            for (int index = 0; index < list.GetCount(); index++)
                            {
                                Component2 component = list.GetAt(index);
                                // A component with children is written as an empty component
                                // followed by its children as sub-components; when it has no
                                // children, its own value becomes the only sub-component.
                                bool nested = component.HasChildren();
                                this.WriteComponentString(nested ? "" : component.GetValue());
                                if (nested)
                                {
                                    if (component.GetChildCount() <= 0) { WriteRepetitionString(component.GetValue()); }
                                    else
                                    {
                                        for (int subIndex = 0; subIndex < ((ComponentList)component).GetCount(); subIndex++)
                                        {
                                            Component2 child = ((ComponentList)component).GetAt(subIndex);
                                            WriteRepetitionString(child.GetValue());
                                        }
                                    }
                                }
                            }
                        }
                    }
                    EndElement();
                }
                else
                {
                    StartElement();
                    ComponentList list = field.GetCurrentComponents();
                    if (list == null || list.GetCount() <= 0) { this.WriteComponentString(field.GetCurrentSeparator()); }
                    else
                    {
                        for (int index = 0; index < list.GetCount(); index++)
                        {
                            Component2 component = list.GetAt(index);
                            bool nested = component.HasChildren();
                            this.WriteComponentString(nested ? "" : component.GetValue());
                            if (nested)
                            {
                                if (component.GetChildCount() <= 0) { WriteRepetitionString(component.GetValue()); }
                                else
                                {
                                    for (int subIndex = 0; subIndex < ((ComponentList)component).GetCount(); subIndex++)
                                    {
                                        Component2 child = ((ComponentList)component).GetAt(subIndex);
                                        WriteRepetitionString(child.GetValue());
                                    }
                                }
                            }
                        }
                    }
                    EndElement();
                }
            }
            else
            {
                // Each repetition of a simple field is written as a full element: the first
                // advances the position, and StartRepeatedElement steps it back before the next
                // WriteElement.
                int repeat = field.GetRepeatCount();
                if (repeat > 0)
                {
                    for (int repetition = 0; repetition < repeat; repetition++)
                    {
                        field.SetRepetitionIndex(repetition);
                        if (repetition > 0) { StartRepeatedElement(); }
                        this.WriteElement(field.GetCurrentSeparator());
                    }
                }
                else
                {
                    this.WriteElement(field.GetCurrentSeparator());
                }
            }
            // previous is true because the last EndElement has already advanced past this field.
            SetElementValue(value, true);
        }
        /// <summary>
        /// Returns all settings and counters reset here to their starting values, including the
        /// file write mode and the suffix mode, and calls ou on any stream, including one the
        /// application supplied, before dropping it.
        /// </summary>
        private void ResetAll()
        {
            newlineMode = 0;
            fileWriteMode = 0;
            serviceAdviceWritten = false;
            previousState = StateNone;
            transactionSchema = null;
            openLoops = null;
            filePath = ""; // reset the filename in case it is reused
            outputBytes.Clear();
            SetElementIndex(0);
            this.ResetDocumentState();
            if (outputStream != null)
            {
                try { outputStream.ou(); } catch (System.IO.IOException) { } // already closed or would have been caught earlier
                outputStream = null;
            }
            // Creates a new JsonWriter with the current listener and SyncLock.
            jsonWriter = new JsonWriter(listener, SyncLock);
        }
        /// <summary>
        /// Resets only per-document counters and segment references; OpenOutput calls it before
        /// each new output and leaves the settings and the stream alone.
        /// </summary>
        private void ResetDocumentState()
        {
            state = StateNone;
            segmentOrdinal = 0;
            segmentCount = 0;
            groupCount = 0;
            transactionCount = 0;
            currentSegment = null;
            groupHeader = null;
            interchangeHeader = null;
            transactionHeader = null;
            elementPosition = 0;
            componentPosition = 0;
            subComponentPosition = 0;
            elementStarted = false;
        }
        protected internal char GetComponentDelimiter()
        {
            return this.OpenRecordFile().GetSubElementSeparator();
        }
        /// <summary>
        /// The delimiter accessors work on the record settings from OpenRecordFile, and each setter
        /// applies only while no construct is open.
        /// </summary>
        protected internal void SetComponentDelimiter(char value)
        {
            if (state == StateNone) { this.OpenRecordFile().SetSubElementSeparator(value); }
        }
        protected internal char GetElementDelimiter()
        {
            return this.OpenRecordFile().GetElementSeparator();
        }
        protected internal void SetElementDelimiter(char value)
        {
            if (state == StateNone) { this.OpenRecordFile().SetElementSeparator(value); }
        }
        protected internal char GetSegmentDelimiter()
        {
            return this.OpenRecordFile().GetSegmentTerminator();
        }
        protected internal void SetSegmentDelimiter(char value)
        {
            if (state == StateNone) { this.OpenRecordFile().SetSegmentTerminator(value); }
        }
        protected internal char GetRepetitionChar()
        {
            return this.OpenRecordFile().GetRepetitionSeparator();
        }
        protected internal void SetRepetitionChar(char value)
        {
            if (state == StateNone) { this.OpenRecordFile().SetRepetitionSeparator(value); }
        }
        protected internal char GetReleaseChar()
        {
            return this.OpenRecordFile().GetReleaseCharacter();
        }
        protected internal void SetReleaseChar(char value)
        {
            if (state == StateNone) { this.OpenRecordFile().SetReleaseCharacter(value); }
        }
        /// <summary>
        /// Standards other than EDIFACT report 0, and the setter ignores them.
        /// </summary>
        private int GetSyntaxVersion()
        {
            if (GetStandard() == FormatEdifact) { return ((EdifactSyntaxHandler)this.GetValidator()).GetVersion(); }
            return 0;
        }
        private void SetSyntaxVersion(int value)
        {
            if (GetStandard() == FormatEdifact) { ((EdifactSyntaxHandler)this.GetValidator()).SetVersion(value); }
        }
        /// <summary>
        /// Does nothing while a construct is open, so only the outermost start call creates output.
        /// </summary>
        private void OpenOutput()
        {
            if (state != StateNone) { return; } // already open
            // In create-new mode, an existing file with content stops the start call with code 306
            // before any state is reset.
            if (filePath.Length > 0 && (GetFileWriteMode() == FileModeCreateNew && Hl7Utilities.HasValidContent(filePath) == true))
            {
                PgpException error = new PgpException(IoErrorCode, "File \"" + filePath + "\" exists and FileWriteMode is not set to overwrite or append.");
                throw error;
            }
            this.ResetDocumentState(); // initialize the document variables

            ownsOutputStream = false;
            // A stream created here is owned; with no file path and noOutputStream true, none is
            // created, but ownsOutputStream is still set to true.
            if (outputStream == null)
            {
                if (filePath.Length > 0)
                {
                    try
                    {
                        // Append is used only for mode 2.
                        outputStream = new FileOutputStream(filePath, GetFileWriteMode() == FileModeAppend);
                    }
                    catch (System.IO.FileNotFoundException exception)
                    {
                        PgpException error = new PgpException(IoErrorCode, "An I/O exception has occurred: " + PgpException.GetMessage(exception)); throw error;
                    }
                }
                else if (noOutputStream == false)
                {
                    outputStream = new MemoryOutputStream();
                }
                ownsOutputStream = true;
            }
            else
            {
                ownsOutputStream = closeStreamAfterInterchange; // allows the application to have the stream closed also
            }
        }
        /// <summary>
        /// Ends open constructs and calls hA; for an owned stream, it first keeps a memory stream's
        /// bytes in outputBytes, then calls ou and drops the stream. An IOException becomes code
        /// 306.
        /// </summary>
        private void CloseOutput()
        {
            CloseTo(StateNone);
            try
            {
                if (outputStream != null)
                {
                    outputStream.hA();
                    if (ownsOutputStream == true) // opened internally
                    {
                        if (outputStream is MemoryOutputStream) { outputBytes.SetBytes(((MemoryOutputStream)outputStream).ToArray()); }
                        outputStream.ou(); outputStream = null;
                    }
                }
            }
            catch (System.IO.IOException)
            {
                PgpException error = new PgpException(IoErrorCode, "Error writing data."); throw error;
            }
        }
        /// <summary>
        /// Closes one level per pass: a transaction inside a group goes to group, then to
        /// interchange, then to none.
        /// </summary>
        private void CloseTo(int targetState)
        {
            while (state > targetState) { this.CloseCurrent(); }
        }
        private void EnsureSegment()
        {
            if (currentSegment == null) { PgpException error = new PgpException(InvalidStateErrorCode, "A new segment must be started before writing elements or components to it."); throw error; }
        }
        private void CloseCurrent()
        // Close the current transaction, group or interchange.
        {
            CloseSegment(); // close the current segment.
            switch (state)
            {
                case StateInterchange: EndInterchange(); break;
                case StateGroup: EndFunctionalGroup(); break;
                case StateTransaction: EndTransaction(); break;
            }
        }
        /// <summary>
        /// Validates when the error level is non-zero, serializes by standard into text, encodes
        /// it, writes it to any stream and notifies the listener, then appends the suffix except
        /// for JSON. The finally block resets the positions even after a failure.
        /// </summary>
        private void CloseSegment()
        // Close the current segment.
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            string suffix = "";
            int headerFlag = 0;
            try
            {
                // With no current segment, only the position reset in the finally block happens,
                // so callers can invoke this at any time.
                if (currentSegment != null)
                {
                    RegisterControlSegment();
                    if (GetErrorLevel() != 0)
                    {
                        // Datatype validation is switched through SetModified before
                        // ValidateSegment, and structure checks run only when cross-field
                        // validation is on.
                        currentSegment.SetModified(this.IsFieldDatatypeValidationEnabled());
                        currentSegment.ValidateSegment(this, true);
                        if (this.IsCrossFieldValidationEnabled() == true) { currentSegment.ValidateStructure(this); }
                    }
                    if (GetStandard() == FormatXml) // XML
                    {
                        // The XML converter receives a suffix chosen from newlineMode: 1 gives CR,
                        // 2 gives LF, and any other non-zero value gives CRLF.
                        if (newlineMode == 1) { suffix = "\r"; }
                        else if (newlineMode == 2) { suffix = "\n"; }
                        else if (newlineMode != 0) { suffix = "\r\n"; }
                        ((EdiToXmlConverter)this.GetValidator()).SetXmlStyle(GetUseXmlComments());
                        ((EdiToXmlConverter)this.GetValidator()).WriteSegment(currentSegment, suffix, this.IsIncludeEmptyElements(), this.IsExpandQualifierValues(), text);
                    }
                    else if (GetStandard() == FormatJson) // JSON
                    {
                        ((EdiDocumentHandler)this.GetValidator()).WriteSegment(currentSegment, this.IsIncludeEmptyElements(), this.IsExpandQualifierValues(), text, jsonWriter);
                    }
                    else
                    {
                        if (GetStandard() == FormatHl7) // HL7 batch headers
                        {
                            // headerFlag 1 marks FHS at interchange level, BHS at group level or
                            // MSH at transaction level.
                            if (state == StateInterchange && (Hl7Utilities.EqualsNullSafe(currentSegment.GetCachedValue(), "FHS") == true) || (state == StateGroup && (Hl7Utilities.EqualsNullSafe(currentSegment.GetCachedValue(), "BHS") == true)) || (state == StateTransaction && (Hl7Utilities.EqualsNullSafe(currentSegment.GetCachedValue(), "MSH") == true)))
                            {
                                headerFlag = 1;
                            }
                        }
                        currentSegment.WriteSegment(this.OpenRecordFile(), headerFlag, this.IsIncludeEmptyElements(), text);
                    }
                    // Encoded with the encoding setting, which defaults to ascii.
                    byte[] data = StringHelper.GetBytes(text.ToString(), this.GetEncoding());
                    if (outputStream != null) { outputStream.kG(data); }
                    OnBytesWritten(data); // raise the event late so people can change the segment.
                    currentSegment = null;
                    if (GetStandard() != FormatJson)
                    {
                        WriteSuffix();
                    }
                }
                return;
            }
            catch (System.IO.IOException exception)
            {
                throw Hl7Utilities.WrapException(exception);
            }
            finally
            {
                currentSegment = null;
                elementPosition = 0;
                componentPosition = -1; // ensures no components get written because this class does not start a new segment
                subComponentPosition = -1; // ensures no arrays get written because this class does not start a new segment
            }
        }
        /// <summary>
        /// Compares by reference against the three stored headers, and sends only those to
        /// ValidateControlNumber.
        /// </summary>
        private void RegisterControlSegment()
        // let the envelope check the control headers
        {
            if (currentSegment == interchangeHeader || currentSegment == groupHeader || currentSegment == transactionHeader)
            {
                this.GetValidator().ValidateControlNumber(currentSegment);
                return;
            }
        }
        /// <summary>
        /// Resets the positions for the new segment and gives it the next ordinal; segmentCount is
        /// kept by the callers, not here.
        /// </summary>
        private void BeginSegment(Segment3 segment)
        {
            currentSegment = segment; // make this the current segment
            subComponentPosition = -1;
            componentPosition = -1;
            elementPosition = 0;
            elementStarted = false;
            segment.SetPosition(segmentOrdinal++); // increment the segment count and tell this segment its ordinal position
        }
        private void WriteText(string text)
        {
            byte[] input = StringHelper.GetBytes(text, this.GetEncoding());
            WriteBytes(input, 0, input.Length);
        }
        /// <summary>
        /// The listener receives the whole data array rather than the offset and count range; null
        /// or empty data writes nothing, not even a suffix.
        /// </summary>
        private void WriteBytes(byte[] data, int offset, int count)
        {
            try
            {
                if (data != null && count > 0) // nothing to write
                {
                    if (outputStream != null) { outputStream.bJ(data, offset, count); }
                    OnBytesWritten(data); // raise event
                    WriteSuffix();
                }
            }
            catch (System.IO.IOException exception)
            {
                throw Hl7Utilities.WrapException(exception);
            }
        }
        /// <summary>
        /// Mode 0 writes nothing; 1 writes CR, 2 writes LF, and any other value writes CRLF, each
        /// encoded like the segment text.
        /// </summary>
        private void WriteSuffix()
        // output segment suffix
        {
            byte[] suffix;
            if (newlineMode == 1) { suffix = StringHelper.GetBytes("\r", this.GetEncoding()); }
            else if (newlineMode == 2) { suffix = StringHelper.GetBytes("\n", this.GetEncoding()); }
            else if (newlineMode != 0) { suffix = StringHelper.GetBytes("\r\n", this.GetEncoding()); }
            else { return; }
            if (outputStream != null) { outputStream.kG(suffix); }

            OnBytesWritten(suffix);
        }
        /// <summary>
        /// Without a listener, the code and the message are dropped.
        /// </summary>
        public override void WriteTokenCode(int code, string message)
        {
            if (listener != null) { listener.WriteSignatureCode(code, message); }
        }
        /// <summary>
        /// Row, column and the ignored name are dropped; fieldName goes through as the source
        /// argument and fieldValue as the field name, the order the parse path reports them in.
        /// </summary>
        public override void OnError(int code, string message, int segmentNumber, string segmentTag, string ignoredName, string fieldName, string fieldValue, int position, int ignoredRow, int ignoredColumn)
        {
            NotifyValidationError(code, message, segmentNumber, segmentTag, fieldName, fieldValue, position);
        }
        /// <summary>
        /// Forwards to listener.WriteSignatureRecord when a listener exists; otherwise the error is
        /// dropped.
        /// </summary>
        public virtual void NotifyValidationError(int code, string message, int segmentNumber, string segmentTag, string source, string fieldName, int position)
        {
            if (listener != null) { listener.WriteSignatureRecord(code, message, segmentNumber, segmentTag, source, fieldName, position); }
        }
        /// <summary>
        /// Called for every segment, raw text and suffix written, even when outputStream is null.
        /// </summary>
        public virtual void OnBytesWritten(byte[] data)
        {
            if (listener != null) { listener.WriteSignatureBytes(data); }
        }
    }
}
