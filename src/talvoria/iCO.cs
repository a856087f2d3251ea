/*
 * Writes an envelope-structured EDI document one segment at a time. v opens an interchange, Jx an
 * optional group and M a transaction; z and D then start segments, and AX, Ac, Ao and related
 * calls fill the elements, components and sub-components of currentSegment. Each start call first
 * closes any deeper open levels through CloseUntil. FlushSegment renders the pending segment
 * through the envelope from No(), in a form chosen by B(), writes the bytes to output and hands
 * them to the listener. streamState tracks the open level, JG, JA and JL end levels and add the
 * trailers the envelope asks for, and delimiter setters only take effect while no interchange is
 * open.
 */
using System;
using System.IO;
using System.Text;

namespace talvoria
{
    internal class iCO : iBU
    {
		private const int WriterUndefined = 0;
		private const int WriterStartElement = 1;
		private const int WriterEndElement = 2;
		private const int WriterError = 3;
        /// <summary>
        /// Stream is in an undefined state.
        /// </summary>
		private const int StreamUndefined = 0;
        /// <summary>
        /// An interchange has been started.
        /// </summary>
		private const int InterchangeStarted = 1;
        /// <summary>
        /// A functional group has been started.
        /// </summary>
		private const int GroupStarted = 2;
        /// <summary>
        /// Selects what follows each written piece: 0 adds nothing, 1 a carriage return, 2 a line
        /// feed and any other value RHH.d, as mapped in WriteSuffix and in the mode 2 branch of
        /// FlushSegment.
        /// </summary>
        private int segmentSuffix;
        /// <summary>
        /// Kept within 0 to 2 by c. With 0, OpenOutput refuses a file that already exists, and only
        /// the value 2 is passed to RCB as true.
        /// </summary>
        private int fileWriteMode;
        /// <summary>
        /// Set once the envelope's Ox text has been written, so v emits that text only once per
        /// target. AU and J clear it so that a new target gets the text again.
        /// </summary>
        private bool unaWritten;
        /// <summary>
        /// Open level: 0 none, 1 interchange, 2 group, 3 transaction, where 3 has no named
        /// constant. CloseUntil relies on this order and keeps closing while the value is above its
        /// target.
        /// </summary>
        private int streamState;
        /// <summary>
        /// Level that was open when M ran: 0, 1 or 2. JG restores it, and JL reads it to decide
        /// whether a group must also be ended.
        /// </summary>
        private int stateBeforeTransaction;
        /// <summary>
        /// Groups in the current interchange. It is reset by v and passed by JL to the interchange
        /// trailer.
        /// </summary>
        private int groupCount;
        /// <summary>
        /// Transactions in the current group, or in the interchange when no group exists. It is
        /// reset by Jx, and counted by M and AI.
        /// </summary>
        private int transactionCount;
        /// <summary>
        /// Segments in the current transaction. It starts at 1 when a header exists, so the count
        /// JG passes to the trailer includes both the header and the trailer.
        /// </summary>
        private int segmentCount;
        /// <summary>
        /// Running index stamped on each segment by BeginSegment. Only ResetStreamState clears it,
        /// so the numbering runs across a whole stream rather than restarting for each transaction.
        /// </summary>
        private int segmentNumber;
        /// <summary>
        /// Write cursor inside currentSegment. The component and sub-component positions sit at -1
        /// before their first write because Ac and Ao pre-increment them, and elementStarted says
        /// whether the element at elementPosition is still open.
        /// </summary>
        private int elementPosition;
        private int componentPosition;
        private int subComponentPosition;
        private bool elementStarted;
        /// <summary>
        /// IDs of open loops, newest last. M creates a new stack for every transaction, and the
        /// field is null before the first one.
        /// </summary>
        private RCi loopStack;
        /// <summary>
        /// Segment being built, or null between segments. The three header references let
        /// RegisterEnvelopeSegment recognise envelope headers by identity, and they are passed back
        /// to the envelope to build the matching trailers.
        /// </summary>
        private iCN currentSegment;
        private iCN interchangeHeader;
        private iCN groupHeader;
        private iCN transactionHeader;
        private RTf transactionSchema;
        private RCD output;
        /// <summary>
        /// True when OpenOutput created output itself, or when closeStreamAfterInterchange was set
        /// for a target supplied by the caller. CloseOutput only closes and drops output when this
        /// is true.
        /// </summary>
        private bool closeOutputOnEnd;
        private RiY listener;
        private string loopNamespace = "";
        private string fileName = "";
        /// <summary>
        /// Receives the bytes of in-memory RCQ outputs through h, both when CloseOutput closes them
        /// and when JT is called.
        /// </summary>
        private RBx outputBuffer = new RBx();
        /// <summary>
        /// Used only in mode 6, for loop elements and segment rendering. Each Reset builds a new
        /// one.
        /// </summary>
        private iVe xmlWriter;
        private bool includeUna;
        private bool transactionOnly;
        private bool includeEmptyElements;
        private bool expandQualifierValues;
        private string controllingAgency;
        private string encoding;
        private bool crossFieldValidation;
        private bool fieldDatatypeValidation;
        private bool closeStreamAfterInterchange;
        /// <summary>
        /// When set and neither a file name nor a target is given, OpenOutput creates no output, so
        /// bytes reach only the listener through AM.
        /// </summary>
        private bool discardOutput;

        #region constructor
        public iCO(object listenerObject, object settings)
            : base(settings)
        {
            // The listener is kept only when it is an RiY. Otherwise the events from FG, o and AM
            // go nowhere.
            if (listenerObject != null && listenerObject is RiY)
            {
                listener = (RiY)listenerObject;
            }

            // Reset clears the stream state and builds xmlWriter. The defaults after it set option
            // fields that Reset does not touch.
            Reset();
            encoding = "ascii";
            includeUna = true;
            transactionOnly = false;
            includeEmptyElements = true;
            expandQualifierValues = false;
            controllingAgency = "UN";
            crossFieldValidation = false;
            fieldDatatypeValidation = false;
            closeStreamAfterInterchange = false;
            discardOutput = false;
        }

        #endregion
        #region virtual property
        /// <summary>
        /// On dispose, CloseOutput ends every open level, writes its trailers and closes the
        /// output. Any exception it throws is swallowed so that disposal still completes.
        /// </summary>
        public override void kt(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    CloseOutput();
                }
                catch (System.Exception)
                {
                    //do nothing, we can't do anyway. Just close
                }
            }
        }

        #endregion
        public bool T()
        {
            return crossFieldValidation;
        }

        public void f(bool value)
        {
            crossFieldValidation = value;
        }

        public bool J()
        {
            return fieldDatatypeValidation;
        }

        public void X(bool value)
        {
            fieldDatatypeValidation = value;
        }

        public int M()
        {
            return fileWriteMode;
        }

        /// <summary>
        /// Values outside 0 to 2 fall back to 0; for example, 3 or -1 both become 0.
        /// </summary>
        public void c(int value)
        {
            fileWriteMode = value;
            if (fileWriteMode < 0 || fileWriteMode > 2)
            {
                fileWriteMode = 0;
            }
        }

        public bool Y()
        {
            return transactionOnly;
        }

        public void o(bool value)
        {
            transactionOnly = value;
        }

        public bool L()
        {
            return includeEmptyElements;
        }

        public void I(bool value)
        {
            includeEmptyElements = value;
        }

        public bool s()
        {
            return expandQualifierValues;
        }

        public void U(bool value)
        {
            expandQualifierValues = value;
        }

        public string n()
        {
            return controllingAgency;
        }

        public void D(string value)
        {
            controllingAgency = value;
        }

        public string v()
        {
            return encoding;
        }

        public void L(string value)
        {
            encoding = value;
        }

        public string w()
        {
            return fileName;
        }

        public void J(string value)
        {
            // Clearing unaWritten makes the next interchange write the Ox text again, for the new
            // file.
            fileName = value;
            unaWritten = false;
        }

        public int h()
        {
            return segmentSuffix;
        }

        public void q(int value)
        {
            // Ignored once an interchange is open, so the suffix cannot change in the middle of a
            // stream.
            if (streamState == 0)
            {
                segmentSuffix = value;
            }
        }

        public bool c()
        {
            return includeUna;
        }

        public void h(bool value)
        {
            includeUna = value;
        }

        public void s(bool value)
        {
            // Setting this to true stops the next v from writing the Ox text.
            this.unaWritten = value;
        }

        public void w(bool value)
        {
            // Forwarded to the envelope only in modes 2 and 6, each through its own envelope type.
            // All other modes ignore the flag.
            if (this.B() == 2 && No() != null)
            {
                ((RiT)No()).D(value);
            }

            if (this.B() == 6 && No() != null)
            {
                ((Rsz)No()).L(value);
            }
        }

        public byte[] JT()
        {
            // When output is an in-memory RCQ, its X() is first passed to outputBuffer.h. The
            // method then returns outputBuffer.X().
            if (output != null && output is RCQ)
            {
                outputBuffer.h(((RCQ)output).X());
            }

            return outputBuffer.X();
        }

        public bool JJ()
        {
            return closeStreamAfterInterchange;
        }

        public void Y(bool value)
        {
            closeStreamAfterInterchange = value;
        }

        public bool Jd()
        {
            return discardOutput;
        }

        public void R(bool value)
        {
            discardOutput = value;
        }

        public void JM()
        {
            Reset();
        }

        public void JY()
        {
            // Writes the pending segment and then calls AV on output, leaving all levels open. An
            // IOException is rethrown through Rim.Oe.
            if (currentSegment != null)
            {
                FlushSegment();
            }

            if (output != null)
            {
                try
                {
                    output.AV();
                }
                catch (IOException ex)
                {
                    throw Rim.Oe(ex);
                }
            }
        }

        #region "Public createXXX" utility methods
        /// <summary>
        /// Starts an interchange. At least one interchange is required per
        /// file.
        /// </summary>
        /// <param name="standardId">the EDI standard ID</param>
        public void v(string standardId)
        {
            RiR envelope = No();
            RBi error = null;

            // Ends any interchange still open, with its trailers, before the new one starts.
            this.CloseUntil(StreamUndefined);

            if (this.B() == 6)
            {
                // In mode 6, the namespace for later Loop elements is taken from the envelope.
                loopNamespace = ((Rsz)envelope).j;
            }

            try
            {
                OpenOutput();

                // Outside mode 2, when the segment delimiter is zero, a nonzero suffix or a
                // positive envelope Et() is required to separate segments. Without either, the
                // call fails with error 1010.
                if ((this.B() != 2) && this.NB().T() == 0 && segmentSuffix == 0
                    && envelope.Et() <= 0)
                {
                    throw new RBi(1010, "Suffix is required when segment delimiter is empty.");
                }

                envelope.Vj(standardId);
                if (includeUna && !unaWritten)
                {
                    unaWritten = true;
                    WriteText(envelope.Ox());
                }

                streamState = InterchangeStarted;
                // A header segment is built only when the envelope's OZ is true. It becomes
                // currentSegment, so the caller can fill it before the next start call writes it.
                if (envelope.OZ())
                {
                    interchangeHeader = new iCN();
                    envelope.Vu(interchangeHeader);
                    BeginSegment(interchangeHeader);
                }

                groupCount = 0;
            }
            catch (RBi ex)
            {
                // The error is reported to the listener through FG in finally and then rethrown,
                // so both the listener and the caller see it.
                error = ex;
            }
            finally
            {
                if (error != null)
                {
                    FG(error.U(), error.T());
                }
            }

            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Starts a functional group for the current interchange. A functional
        /// group is optional, but if it exists, it must be within the
        /// interchange.
        /// </summary>
        public void Jx()
        {
            RBi error = null;
            RiR envelope = No();

            // Ends an open transaction or group but keeps the interchange open.
            this.CloseUntil(InterchangeStarted);

            try
            {
                OpenOutput();

                if (currentSegment != null)
                {
                    //check for non terminated interchange with no segments.
                    if (streamState != InterchangeStarted || this.B() != 5 || currentSegment.M() > 0)
                    {
                        FlushSegment();
                    }
                }

                streamState = GroupStarted;
                groupHeader = new iCN();
                envelope.Vx(groupHeader);
                BeginSegment(groupHeader);
                // Transactions are counted per group, and JA passes this count to the group
                // trailer.
                transactionCount = 0;
                groupCount++;
            }
            catch (RBi ex)
            {
                error = ex;
            }
            finally
            {
                if (error != null)
                {
                    FG(error.U(), error.T());
                }
            }

            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Starts one new transaction.
        /// </summary>
        /// <param name="transactionId">the transaction ID</param>
        public void M(string transactionId)
        {
            RBi error = null;
            RiR envelope = No();

            // Ends an open transaction but keeps any group and interchange open.
            CloseUntil(GroupStarted);

            try
            {
                OpenOutput();

                if (currentSegment != null)
                {
                    //check for non terminated functional group with no segments.
                    if (streamState != InterchangeStarted || this.B() != 5 || currentSegment.M() > 0)
                    {
                        FlushSegment();
                    }
                }

                transactionSchema = X(transactionId);
                // A missing schema is reported to the listener as 1005 but does not stop the
                // transaction. D then builds segments from their tags alone.
                if (transactionSchema == null)
                {
                    string message = "Could not find schema for transaction set " + transactionId;
                    FG(1005, message);
                }

                // JG restores this level when the transaction ends; for example, it returns to 2
                // inside a group.
                stateBeforeTransaction = streamState;
                streamState = 3;
                if (envelope.EC())
                {
                    transactionHeader = new iCN();

                    // When the envelope's OG is 1 or 2, the controlling agency from n() is handed
                    // to the envelope before the header is built.
                    if (envelope.OG() == 1)
                    {
                        ((RsC)envelope).e(n());
                    }
                    else if (envelope.OG() == 2)
                    {
                        ((RiT)envelope).p(n());
                    }

                    envelope.Ql(transactionSchema, transactionId, transactionHeader);
                    BeginSegment(transactionHeader);
                    // Counting starts at 1 so that the header is included in the trailer count.
                    segmentCount = 1;
                }
                else
                {
                    segmentCount = 0;
                }

                transactionCount++;
                // Each transaction gets a new loop stack, so loops left open in an earlier
                // transaction do not carry over.
                loopStack = new RCi();
            }

            catch (RBi ex)
            {
                error = ex;
            }
            finally
            {
                if (error != null)
                {
                    FG(error.U(), error.T());
                }
            }

            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Starts a new segment with the given tag only.
        /// </summary>
        /// <param name="tagName">the segment tag (e.g. ISA)</param>
        public void z(string tagName)
        {
            // Short form of D with no segment name, no value and the transaction check kept.
            D(tagName, null, null, false);
        }
        #endregion
        #region startXXX methods

        /// <summary>
        /// Starts a new segment.
        /// </summary>
        /// <param name="tagName">the segment tag (e.g. ISA)</param>
        /// <param name="skipTransactionCheck">When true, the segment may be started
        /// without an open transaction.</param>
        public void D(string tagName, string segmentName, string segmentValue, bool skipTransactionCheck)
        {
            // TA1 is the only tag allowed directly under an interchange. Every other tag needs an
            // open transaction unless skipTransactionCheck is true.
            if (tagName.Equals("TA1"))
            {
                if (streamState != InterchangeStarted)
                {
                    throw Rim.Oq("Cannot create a new TA1 segment before creating a interchange first.");
                }
            }
            else if (streamState != 3 && !skipTransactionCheck)
            {
                throw Rim.Oq("Cannot create a new segment before creating a transaction first.");
            }

            if (currentSegment != null)
            {
                FlushSegment();
            }

            // With a transaction schema, the tag is looked up first in that schema and then in the
            // envelope, and a tag found in neither throws. Without a schema, the segment is built
            // from the tag alone.
            if (transactionSchema != null)
            {
                RTk segmentSchema = transactionSchema.J(tagName);
                if (segmentSchema == null)
                {
                    segmentSchema = No().VV(tagName);
                }

                if (segmentSchema == null)
                {
                    throw Rim.z(tagName);
                }

                iCN segment = new iCN();
                segment.J(segmentSchema);

                if (!Rim.q(segmentName))
                {
                    segment.n(segmentName);
                }

                if (!Rim.q(segmentValue))
                {
                    segment.c(segmentValue);
                }

                BeginSegment(segment);
            }
            else
            {
                iCN segment = new iCN();
                // Without a schema the name defaults to the tag; for example, D("XYZ", null, null,
                // true) names the segment XYZ.
                segment.n(Rim.q(segmentName) ? tagName : segmentName);

                if (!Rim.q(segmentValue))
                {
                    segment.c(segmentValue);
                }

                BeginSegment(segment);
            }

            // Counted even when the segment is started outside a transaction. M resets the count.
            segmentCount++;
        }

        /// <summary>
        /// Closes the current segment and outputs it
        /// </summary>
        public void JO()
        {
            FlushSegment();
        }

        #endregion
        #region endXXX methods
        /// <summary>
        /// Ends the current transaction. Closes the segment first.
        /// </summary>
        public void JG()
        {
            FlushSegment();

            RiR envelope = No();
            // A trailer is added only while a transaction is open and the envelope's EF is true.
            // Its count includes the trailer: a header, three segments and the trailer give 5.
            if (streamState == 3 && envelope.EF())
            {
                segmentCount++;
                currentSegment = new iCN();
                envelope.rE(transactionSchema, transactionHeader, currentSegment, segmentCount);
                FlushSegment();
            }

            //make sure you can't call end twice...
            transactionSchema = null;
            transactionHeader = null;

            // In transaction-only mode the whole output ends with the transaction. The state drops
            // to 0 and CloseOutput closes the target if closeOutputOnEnd allows it.
            if (Y())
            {
                streamState = StreamUndefined;
                CloseOutput();
            }
            else
            {
                // Otherwise the level that was open before M is restored.
                streamState = stateBeforeTransaction;
            }
        }

        /// <summary>
        /// Ends the current functional group. Closes the segment and transaction
        /// first, if any are open.
        /// </summary>
        public void JA()
        {
            FlushSegment();
            // An open transaction is ended first. If no group was open when that transaction
            // began, JG returns to the interchange level and the check below throws.
            if (streamState == 3)
            {
                JG();
            }

            if (streamState != GroupStarted)
            {
                throw Rim.Oq("There is no open functional group");
            }

            RiR envelope = No();
            // Envelopes whose OG is 5 get no group trailer.
            if (envelope.OG() != 5)
            {
                currentSegment = new iCN();
                envelope.QC(groupHeader, currentSegment, transactionCount);
                FlushSegment();
            }

            streamState = InterchangeStarted;
            groupHeader = null;
        }

        /// <summary>
        /// Ends the current interchange. Closes the segment, functional group and
        /// transaction first, if any are open.
        /// </summary>
        public void JL()
        {
            FlushSegment();
            // A transaction opened inside a group is closed by JA, which ends both the transaction
            // and the group. A transaction opened with no group only needs JG.
            if (streamState == GroupStarted)
            {
                JA();
            }
            else if (streamState == 3)
            {
                if (stateBeforeTransaction == GroupStarted)
                {
                    JA();
                }
                else
                {
                    JG();
                }
            }

            RiR envelope = No();
            if (streamState == InterchangeStarted && envelope.El())
            {
                currentSegment = new iCN();
                // The trailer counts groups, or transactions when no group was opened; for
                // example, 0 groups and 4 transactions gives 4.
                envelope.EZ(interchangeHeader, currentSegment, groupCount == 0 ? transactionCount : groupCount);
                FlushSegment();
            }

            streamState = StreamUndefined;
            interchangeHeader = null;

            //close the output stream...
            CloseOutput();
        }
        #endregion
        /// <summary>
        /// Stores value in the element at elementPosition, or in the one before it when previous is
        /// true, adding that element through As first if it is missing. B(iBQ, string) calls this
        /// with previous set after it has advanced past the element it wrote.
        /// </summary>
        public void D(string value, bool previous)
        {
            int position = previous ? elementPosition - 1 : elementPosition;
            iBQ element = null;

            if (position < currentSegment.M())
            {
                element = currentSegment.s(position);
            }

            if (element == null)
            {
                //need to add element
                currentSegment.As(position);
                element = currentSegment.s(position);
            }

            element.B(value);
        }

        /// <summary>
        /// Starts a loop with the given loop ID. A transaction must be open.
        /// </summary>
        /// <param name="loopId">the loop ID</param>
        public void Af(string loopId)
        {
            // Records the loop ID. In mode 2 a Loop start tag is written as text, and in mode 6
            // xmlWriter opens a Loop element carrying the ID, each only when K(loopId, "*") is
            // nonzero.
            if (streamState != 3)
            {
                throw Rim.Oq("Cannot start a loop before creating a transaction first.");
            }

            if (currentSegment != null)
            {
                FlushSegment();
            }

            loopStack.Add(loopId);
            if (B() == 2 && K(loopId, "*") != 0)
            {
                string startTag = "<" + loopId + " type=\"Loop\">";
                WriteText(startTag);
            }

            if (B() == 6 && K(loopId, "*") != 0)
            {
                xmlWriter.Me();
                xmlWriter.J(loopNamespace, "Loop", 2);
                xmlWriter.jK(loopId);
                xmlWriter.Mv();
            }
        }

        /// <summary>
        /// Ends the most recently started loop.
        /// </summary>
        public void JE()
        {
            // Ending a loop with none open throws. Otherwise the pending segment is written so
            // that it lands inside the loop before the closing tag.
            if (loopStack.T() == 0)
            {
                throw Rim.Oq("No loop need to end.");
            }

            if (currentSegment != null)
            {
                FlushSegment();
            }
            // c() supplies the ID and the entry at T() - 1 is then removed. The closing tag uses
            // the same K check as in Af, so start and end tags stay paired.
            string loopId = (string)loopStack.c();

            loopStack.ky(loopStack.T() - 1);

            if (B() == 2 && K(loopId, "*") != 0)
            {
                WriteText("</" + loopId + ">");
            }

            if (B() == 6 && K(loopId, "*") != 0)
            {
                xmlWriter.Ma();
                xmlWriter.MN();
            }
        }

        #region component writing method stubs
        /// <summary>
        /// Writes a data element value and moves to the next element position.
        /// </summary>
        /// <param name="data">the data to write</param>
        public void AX(string data)
        {
            // Opens the element, ending any element already open, stores data at its position and
            // then advances elementPosition.
            RequireSegment();
            Jn();
            currentSegment.q(elementPosition, data);
            JP();
        }

        /// <summary>
        /// Writes an empty data element and moves to the next element position.
        /// </summary>
        public void Jk()
        {
            // Opens and closes an element without a value, which only advances elementPosition by
            // one.
            RequireSegment();
            Jn();
            JP();
        }

        /// <summary>
        /// Does not write anything; moves to the next component of the current
        /// composite data element.
        /// </summary>
        public void Ju()
        {
            // Only moves the cursor. Because Ac pre-increments, Ac("A"), Ju(), Ac("B") puts A at
            // component 0 and B at component 2.
            RequireSegment();
            this.componentPosition++;
            subComponentPosition = -1;
        }

        /// <summary>
        /// Does not write anything; moves to the next sub-component of the current
        /// component.
        /// </summary>
        public void Js()
        {
            // Moves the sub-component cursor the same way within the current component.
            RequireSegment();
            subComponentPosition++;
        }

        /// <summary>
        /// Starts a data element so that components can be written to it.
        /// </summary>
        public void Jn()
        {
            // Starting an element while another is open ends the old one first. If the segment has
            // a schema (p non-null) and Ae finds no element at this position, error 1010 is
            // thrown.
            RequireSegment();
            if (elementStarted)
            {
                JP();
            }

            if (currentSegment.Ae(elementPosition) == null && currentSegment.p() != null)
            {
                throw new RBi(1010, "Transaction schema does not include a data element at position " + elementPosition);
            }

            componentPosition = -1;
            subComponentPosition = -1;
            elementStarted = true;
        }

        /// <summary>
        /// Ends the current data element and moves to the next element position.
        /// </summary>
        public void JP()
        {
            // Only advances when an element is open, so extra calls do not skip positions.
            RequireSegment();
            if (elementStarted)
            {
                elementPosition++;
                elementStarted = false;
            }
        }
        #endregion

        /// <summary>
        /// Starts a repetition of the current data element.
        /// </summary>
        public void Jr()
        {
            // Requires envelope support (Ou) and a nonzero repeat delimiter. If the element has
            // already been ended, elementPosition steps back so jp adds the repetition to it, and
            // the component cursors restart.
            RequireSegment();
            if (!No().Ou())
            {
                throw new RBi(1010, "The current EDI standard/version does not support repeatable elements.");
            }

            if (NB().v() == 0)
            {
                throw new RBi(1010, "A RepeatDelimiter must be set before starting a new document if repeated elements are used.");
            }

            //if the element has already been ended, move back to it.
            if (!elementStarted)
            {
                elementPosition--;
            }

            currentSegment.s(elementPosition).jp();
            componentPosition = -1;
            subComponentPosition = -1;
        }

        /// <summary>
        /// Writes the next component of the current data element.
        /// </summary>
        public void Ac(string data)
        {
            // Pre-increments componentPosition, so the first call after Jn or Jr writes component
            // 0, and restarts the sub-component cursor.
            RequireSegment();
            if (!elementStarted)
            {
                throw new RBi(1010, "StartElement must be called before calling WriteComponentString.");
            }

            currentSegment.q(elementPosition, ++componentPosition, data);
            subComponentPosition = -1;
        }

        /// <summary>
        /// Writes the next sub-component of the current component.
        /// </summary>
        public void Ao(string data)
        {
            // Writes into the component last reached by Ac or Ju. The first call after Ac writes
            // sub-component 0.
            RequireSegment();
            if (!elementStarted)
            {
                throw new RBi(1010, "StartElement must be called before calling WriteComponentString.");
            }

            currentSegment.c(elementPosition, componentPosition, ++subComponentPosition, data);
        }

        /// <summary>
        /// Writes prebuilt transaction text directly to the output.
        /// </summary>
        public void AI(string text)
        {
            // Writes any pending segment first and refuses the text while a transaction is open.
            // The text counts as one transaction for the trailers, and WriteBytes adds the suffix
            // after it.
            FlushSegment();
            if (streamState == 3)
            {
                throw Rim.Oq("Cannot write a new transaction until the previous one has been closed.");
            }

            transactionSchema = null;
            transactionHeader = null;

            WriteText(text);
            transactionCount++;
        }

        /// <summary>
        /// Sets the output to write to.
        /// </summary>
        public void AU(RCD target)
        {
            // Replaces the target without closing the previous one. Clearing unaWritten makes the
            // next interchange write the Ox text to the new target.
            output = target;
            unaWritten = false;
        }

        /// <summary>
        /// Writes a functional group start or end tag when the output format is XML.
        /// </summary>
        public void AD(bool start)
        {
            // Only mode 2 writes these tags. A pending segment is written first only if it has
            // elements; otherwise it stays pending.
            if (this.B() == 2)
            {
                if (currentSegment != null && currentSegment.M() > 0)
                {
                    FlushSegment();
                }

                WriteText("<" + (start ? "FunctionalGroup" : "/FunctionalGroup") + ">");
            }
        }

        protected internal override string QZ(RHB property)
        {
            // Dispatches on the property name. When T() is true the current value is returned as a
            // string; otherwise the value is stored and "" is returned. Unknown names go to the
            // base class, and the delimiter setters only apply while no interchange is open.
            if (property.w("ElementDelimiter"))
            {
                if (property.T())
                {
                    return JF() + "";
                }

                AJ(M(property));
            }
            else if (property.w("SegmentDelimiter"))
            {
                if (property.T())
                {
                    return JQ() + "";
                }

                // The segment delimiter is read through e(property, true), while the other
                // delimiters use M(property).
                Aq(e(property, true));
            }
            else if (property.w("ComponentDelimiter"))
            {
                if (property.T())
                {
                    return Jw() + "";
                }

                AL(M(property));
            }
            else if (property.w("ReleaseChar"))
            {
                if (property.T())
                {
                    return Jh() + "";
                }

				As(M(property));
            }
            else if (property.w("RepetitionChar"))
            {
                if (property.T())
                {
                    return Jb() + "";
                }

                Ah(M(property));
            }
            else if (property.w("IncludeUNA"))
            {
                if (property.T())
                {
                    return c() + "";
                }

                h(property.U());
            }
            else if (property.w("EdifactSyntaxVersion"))
            {
                if (property.T())
                {
                    return GetSyntaxVersion() + "";
                }

                SetSyntaxVersion(property.D());
            }
            else if (property.w("SegmentSuffix"))
            {
                if (property.T())
                {
                    return h() + "";
                }

                // Goes through q, so this setting is ignored once an interchange is open.
                q(property.D());
            }
            else if (property.w("encoding"))
            {
                if (property.T())
                {
                    return v();
                }

                L(property.w());
            }
            else if (property.w("CloseStreamAfterInterchange"))
            {
                if (property.T())
                {
                    return JJ() + "";
                }

                Y(property.U());
            }
            else if (property.w("CrossFieldValidationEnabled"))
            {
                if (property.T())
                {
                    return T() + "";
                }

                f(property.U());
            }
            else if (property.w("FieldDatatypeValidationEnabled"))
            {
                if (property.T())
                {
                    return J() + "";
                }

                X(property.U());
            }
            else if (property.w("TransactionOnly"))
            {
                if (property.T())
                {
                    return Y() + "";
                }

                o(property.U());
            }
            else if (property.w("IncludeEmptyElements"))
            {
                if (property.T())
                {
                    return L() + "";
                }

                I(property.U());
            }
            else if (property.w("ExpandQualifierValues"))
            {
                if (property.T())
                {
                    return s() + "";
                }

                U(property.U());
            }
            else if (property.w("UNH2ControllingAgency"))
            {
                if (property.T())
                {
                    return n();
                }

                D(property.w());
            }
            else
            {
                return base.QZ(property);
            }

            return "";
        }

        /// <summary>
        /// Writes a whole element object into the current segment. Simple elements go through AX,
        /// composites through Jn, Ac, Ao and JP, and each repetition after the first through Jr. At
        /// the end, value is stored into the element just written.
        /// </summary>
        public void B(iBQ element, string value)
        {
            RTk segmentSchema = currentSegment.p();
            RsQ elementSchema = element.w();
            if (elementSchema != null && segmentSchema != null)
            {
                RsQ positionSchema = currentSegment.Ae(elementPosition);
                // Skips forward to the position whose schema matches the element (Gu); for
                // example, at position 1 with a match at 3, it moves to 2 and then 3. Reaching the
                // segment's B() count throws, naming the element.
                while (!positionSchema.Gu(elementSchema))
                {
                    elementPosition++;
                    if (elementPosition >= segmentSchema.B())
                    {
                        throw Rim.z(element.c());
                    }

                    positionSchema = currentSegment.Ae(elementPosition);
                }
            }

            if (element.D())
            {
                // For repeated composites, I(repeat) is called before each repetition's components
                // are read, and Jr attaches the second and later repetitions to the still-open
                // element.
                int repeatCount = element.p();
                if (repeatCount > 0)
                {
                    Jn();
                    for (int repeat = 0; repeat < repeatCount; repeat++)
                    {
                        element.I(repeat);
                        if (repeat > 0)
                        {
                            Jr();
                        }

                        iBl components = element.a();
                        // A composite with no components writes its own value as component 0.
                        if (components == null || components.p() <= 0)
                        {
                            Ac(element.B());
                        }
                        else
                        {
                            for (int index = 0; index < components.p(); index++)
                            {
                                iBD component = components.T(index);
                                bool hasSubComponents = component.g();
                                // A component that has sub-components gets an empty component
                                // slot, and its parts follow through Ao. If its q() is not
                                // positive, its own value is written as the only sub-component.
                                Ac(hasSubComponents ? "" : component.s());

                                if (hasSubComponents)
                                {
                                    if (component.q() <= 0)
                                    {
                                        Ao(component.s());
                                    }
                                    else
                                    {
                                        for (int subIndex = 0; subIndex < ((iBl)component).p(); subIndex++)
                                        {
                                            iBD subComponent = component.T(subIndex);
                                            Ao(subComponent.s());
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A single JP ends the element after all repetitions, because Jr keeps reusing
                    // the open element.
                    JP();
                }
                else
                {
                    Jn();
                    iBl components = element.a();
                    if (components == null || components.p() <= 0)
                    {
                        Ac(element.B());
                    }
                    else
                    {
                        for (int index = 0; index < components.p(); index++)
                        {
                            iBD component = components.T(index);
                            bool hasSubComponents = component.g();
                            Ac(hasSubComponents ? "" : component.s());

                            if (hasSubComponents)
                            {
                                if (component.q() <= 0)
                                {
                                    Ao(component.s());
                                }
                                else
                                {
                                    for (int subIndex = 0; subIndex < ((iBl)component).p(); subIndex++)
                                    {
                                        iBD subComponent = component.T(subIndex);
                                        Ao(subComponent.s());
                                    }
                                }
                            }
                        }
                    }

                    JP();
                }
            }
            else
            {
                // Each simple repetition goes through AX, which ends the element, so Jr steps
                // elementPosition back before the next one is written.
                int repeatCount = element.p();
                if (repeatCount > 0)
                {
                    for (int repeat = 0; repeat < repeatCount; repeat++)
                    {
                        element.I(repeat);
                        if (repeat > 0)
                        {
                            Jr();
                        }

                        AX(element.B());
                    }
                }
                else
                {
                    AX(element.B());
                }
            }

            // previous is true because the writes above have already advanced elementPosition past
            // this element.
            D(value, true);
        }

        #region private methods
        private void Reset()
        {
            // Clears the file name, the suffix, the write mode and all counters, calls w on
            // outputBuffer and K(0), then closes and drops any output, ignoring an IOException.
            // Flags such as includeUna, encoding and the validation switches are left as they are.
            segmentSuffix = 0;
            fileWriteMode = 0;
            unaWritten = false;
            stateBeforeTransaction = 0;
            transactionSchema = null;
            loopStack = null;
            fileName = "";
            outputBuffer.w();

            K(0);
            ResetStreamState();

            if (output != null)
            {
                try
                {
                    output.tG();
                }
                catch (IOException)
                {
                }

                output = null;
            }

            xmlWriter = new iVe(listener, r);
        }

        /// <summary>
        /// Clears only the per-stream state. Reset calls it, and so does OpenOutput whenever a new
        /// stream begins. The cursors are set to 0 here, and BeginSegment later sets the component
        /// cursors to -1.
        /// </summary>
        private void ResetStreamState()
        {
            streamState = StreamUndefined;
            segmentNumber = 0;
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

        protected internal char Jw()
        {
            return NB().D();
        }

        protected internal void AL(char value)
        {
            // Each delimiter setter in this group changes NB() only while no interchange is open.
            // Later calls are ignored without an error.
            if (streamState == StreamUndefined)
            {
                NB().o(value);
            }
        }

        protected internal char JF()
        {
            return NB().M();
        }

        protected internal void AJ(char value)
        {
            if (streamState == StreamUndefined)
            {
                NB().c(value);
            }
        }

        protected internal char JQ()
        {
            return NB().T();
        }

        protected internal void Aq(char value)
        {
            if (streamState == StreamUndefined)
            {
                NB().X(value);
            }
        }

        protected internal char Jb()
        {
            return NB().v();
        }

        protected internal void Ah(char value)
        {
            if (streamState == StreamUndefined)
            {
                NB().B(value);
            }
        }

        protected internal char Jh()
        {
            return NB().e();
        }

        protected internal void As(char value)
        {
            if (streamState == StreamUndefined)
            {
                NB().f(value);
            }
        }

        private int GetSyntaxVersion()
        {
            // Only mode 1 has a syntax version. Other modes report 0, and SetSyntaxVersion does
            // nothing for them.
            if (B() == 1)
            {
                return ((RsC)No()).q();
            }

            return 0;
        }

        private void SetSyntaxVersion(int version)
        {
            if (B() == 1)
            {
                ((RsC)No()).a(version);
            }
        }

        private void OpenOutput()
        {
            // Does nothing once an interchange is open, so Jx and M reuse the current output.
            if (streamState != StreamUndefined)
            {
                return;
            }

            // Mode 0 refuses to write over a file that already exists.
            if (fileName.Length > 0 && M() == 0 && Rim.Of(fileName))
            {
                throw new RBi(
                    RHH.O,
                    "File \"" + fileName + "\" exists and FileWriteMode is not set to overwrite or append.");
            }

            ResetStreamState();
            closeOutputOnEnd = false;
            // An output created here is closed at the end of the interchange. A caller's target is
            // closed only when closeStreamAfterInterchange is set.
            if (output == null)
            {
                if (fileName.Length > 0)
                {
                    try
                    {
                        // Passes M() == 2 as RCB's second argument. A FileNotFoundException
                        // becomes the library's I/O error.
                        output = new RCB(fileName, M() == 2);
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw new RBi(
                            RHH.O,
                            "An I/O exception has occurred: " + RBi.U(ex));
                    }
                }
                else if (!discardOutput)
                {
                    // With no file and no request to discard, output goes to an in-memory RCQ
                    // whose bytes CloseOutput later passes to outputBuffer.
                    output = new RCQ();
                }

                closeOutputOnEnd = true;
            }
            else
            {
                closeOutputOnEnd = closeStreamAfterInterchange;
            }
        }

        private void CloseOutput()
        {
            // Ends the open levels first so their trailers are written before AV is called on
            // output.
            CloseUntil(StreamUndefined);

            try
            {
                if (output != null)
                {
                    output.AV();

                    if (closeOutputOnEnd)
                    {
                        // In-memory bytes are passed to outputBuffer before the output is closed
                        // and dropped. An IOException becomes a generic write error.
                        if (output is RCQ)
                        {
                            outputBuffer.h(((RCQ)output).X());
                        }

                        output.tG();
                        output = null;
                    }
                }
            }
            catch (IOException)
            {
                throw new RBi(RHH.O, "Error writing data.");
            }
        }

        private void CloseUntil(int state)
        {
            // Each pass lowers streamState; for example, from 3 with target 1, JG returns to 2 and
            // then JA to 1. In transaction-only mode JG drops straight to 0.
            while (streamState > state)
            {
                CloseCurrentLevel();
            }
        }

        private void RequireSegment()
        {
            if (currentSegment == null)
            {
                throw new RBi(1010, "A new segment must be started before writing elements or components to it.");
            }
        }

        private void CloseCurrentLevel()
        {
            FlushSegment();
            switch (streamState)
            {
                case InterchangeStarted:
                    JL();
                    break;
                case GroupStarted:
                    JA();
                    break;
                case 3:
                    JG();
                    break;
            }
        }

        /// <summary>
        /// Renders and writes currentSegment. With no pending segment, only the cursor reset in
        /// finally runs.
        /// </summary>
        private void FlushSegment()
        {
            StringBuilder text = new StringBuilder();
            string suffix = "";
            int headerMode = 0;
            try
            {
                if (currentSegment != null)
                {
                    // Envelope headers are handed to the envelope before they are rendered.
                    RegisterEnvelopeSegment();

                    // When R() is nonzero the segment is validated with v(this, true), receiving
                    // the datatype flag through X beforehand. Aw is added when cross-field
                    // validation is on.
                    if(R() != 0)
                    {
                        currentSegment.X(J());
                        currentSegment.v(this, true);

                        if (T())
                        {
                            currentSegment.Aw(this);
                        }
                    }

                    // Mode 2 renders through RiT with the suffix passed in, mode 6 through Rsz and
                    // xmlWriter, and every other mode through the segment itself using the
                    // delimiters from NB().
                    if (B() == 2)
                    {
                        if (segmentSuffix == 1)
                        {
                            suffix = "\r";
                        }
                        else if (segmentSuffix == 2)
                        {
                            suffix = "\n";
                        }
                        else if (segmentSuffix != 0)
                        {
                            suffix = RHH.d;
                        }

                        RiT xmlEnvelope = (RiT)No();
                        xmlEnvelope.g(X());
                        xmlEnvelope.g(currentSegment, suffix, L(), s(), text);
                    }
                    else if (B() == 6)
                    {
                        ((Rsz)No()).s(currentSegment, L(), s(), text, xmlWriter);
                    }
                    else
                    {
                        if (B() == 5)
                        {
                            // In mode 5, FHS at interchange level, BHS at group level and MSH at
                            // transaction level are rendered with headerMode 1.
                            if ((streamState == InterchangeStarted && Rim.U(currentSegment.D(), "FHS")) ||
                                (streamState == GroupStarted && Rim.U(currentSegment.D(), "BHS")) ||
                                (streamState == 3 && Rim.U(currentSegment.D(), "MSH")))
                            {
                                headerMode = 1;
                            }
                        }

                        currentSegment.f(NB(), headerMode, L(), text);
                    }

                    // Encoded with the name from v(), which is "ascii" unless it has been changed.
                    byte[] bytes = RHz.Id(text.ToString(), v());
                    if (output != null)
                    {
                        output.PC(bytes);
                    }

                    AM(bytes);

                    currentSegment = null;

                    // Mode 6 output gets no suffix after its segments.
                    if (B() != 6)
                    {
                        WriteSuffix();
                    }
                }
            }
            catch (IOException ex)
            {
                throw Rim.Oe(ex);
            }
            finally
            {
                // Runs even when writing fails, so the next start call always begins with no
                // pending segment and fresh cursors.
                currentSegment = null;
                elementPosition = 0;
                componentPosition = -1;
                subComponentPosition = -1;
            }
        }

        private void RegisterEnvelopeSegment()
        {
            // Compares by identity, so only the header objects created by v, Jx and M are passed
            // to Vi.
            if (currentSegment == interchangeHeader || currentSegment == groupHeader || currentSegment == transactionHeader)
            {
                No().Vi(currentSegment);
            }
        }

        private void BeginSegment(iCN segment)
        {
            // Any segment still in currentSegment is replaced without being written. Callers flush
            // first when the old segment must be kept.
            currentSegment = segment;
            subComponentPosition = -1;
            componentPosition = -1;
            elementPosition = 0;
            elementStarted = false;

            // Post-increment, so the first segment of a stream gets 0.
            segment.p(segmentNumber++);
        }

        private void WriteText(string text)
        {
            // Text written this way is followed by the suffix, like a segment.
            byte[] bytes = RHz.Id(text, v());

            WriteBytes(bytes, 0, bytes.Length);
        }

        private void WriteBytes(byte[] data, int offset, int length)
        {
            try
            {
                // Null or empty data writes nothing, not even the suffix. Otherwise the bytes go
                // to output if one exists and always to the listener.
                if (data != null && length > 0)
                {
                    if (output != null)
                    {
                        output.EN(data, offset, length);
                    }

                    AM(data);
                    WriteSuffix();
                }
            }
            catch (IOException ex)
            {
                throw Rim.Oe(ex);
            }
        }

        private void WriteSuffix()
        {
            byte[] bytes;
            // Uses the same mapping as FlushSegment's mode 2 branch, and suffix 0 writes nothing.
            if (segmentSuffix == 1)
            {
                bytes = RHz.Id("\r", v());
            }
            else if (segmentSuffix == 2)
            {
                bytes = RHz.Id("\n", v());
            }
            else if (segmentSuffix != 0)
            {
                bytes = RHz.Id(RHH.d, v());
            }
            else
            {
                return;
            }

            if (output != null)
            {
                output.PC(bytes);
            }

            AM(bytes);
        }
        #endregion
        #region public follow methods to client interface
        public override void FG(int code, string description)
        {
            // Errors reach only the listener. Without one they are dropped.
            if (listener != null)
            {
                listener.FG(code, description);
            }
        }

        public override void j(int code, string description, int segmentIndex, string segmentTag, string elementName, string dataValue, string detail, int position, int line, int column)
        {
            // Drops elementName, line and column, and forwards the other values to o.
            o(code, description, segmentIndex, segmentTag, dataValue, detail, position);
        }

        public virtual void o(int code, string description, int segmentIndex, string segmentTag, string dataValue, string detail, int position)
        {
            if (listener != null)
            {
                listener.O(code, description, segmentIndex, segmentTag, dataValue, detail, position);
            }
        }

        public virtual void AM(byte[] data)
        {
            // Every written chunk, suffixes included, is passed to the listener, even when no
            // output exists.
            if (listener != null)
            {
                listener.Fr(data);
            }
        }
        #endregion
    }
}
